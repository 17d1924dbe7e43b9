/*
 * Holds a Quinter string, a long Offset and two int lengths, set one by one through properties or
 * all at once by the four-argument constructor.
 */
namespace BigDataClientLib
{
    public class FileQuinterOffset
    {
        public long Offset { get; set; }
        public int InfoLength { get; set; }
        public int TotalLength { get; set; }
        public string Quinter { get; set; }

        public FileQuinterOffset()
        { 

        }

        public FileQuinterOffset(string quinter, long offset, int infoLength, int totalLength)
        {
            Quinter = quinter;
            Offset = offset;
            InfoLength = infoLength;
            TotalLength = totalLength;
        }
    }
}
