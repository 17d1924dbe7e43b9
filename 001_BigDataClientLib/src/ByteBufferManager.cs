namespace BigDataClientLib
{
    /// <summary>
    /// Holds a MasterValueClass's Values then TimeStamps as float32 bytes. The buffer is reused
    /// and grown only when it is too short, so only the first BufferCount bytes are valid.
    /// </summary>
    public class ByteBufferManager
    {
        public byte[] Buffer { get; set; } = new byte[0];
        public int BufferCount { get; set; }

        public void FillByteBuffer(MasterValueClass mvc)
        {
            int valueBytes = mvc.Values.Length * sizeof(float);
            BufferCount = valueBytes + mvc.TimeStamps.Length * sizeof(float);
            if (Buffer.Length < BufferCount)
                Buffer = new byte[BufferCount];
            System.Buffer.BlockCopy(mvc.Values, 0, Buffer, 0, valueBytes);
            System.Buffer.BlockCopy(mvc.TimeStamps, 0, Buffer, valueBytes, BufferCount - valueBytes);
        }
    }
}
