using System;
using System.IO;

namespace BigDataClientLib
{
    public static class UtilFunctions
    {
        /// <summary>appends given bytes to file. For detailed information
        /// see https://docs.microsoft.com/en-us/dotnet/api/system.io.filemode </summary>
        /// <param name="info"> bytes which are to be written </param>
        /// <param name="data"> further bytes which are to be written </param>
        /// <param name="filePath"> path of the file </param>
        public static void WriteToFile(byte[] info, byte[] data = null, string filePath = null)
        {
            try
            {
                // Append creates the file if it is missing and always writes at the end; a null
                // path fails and is wrapped.
                using (BinaryWriter fileStreamOut = new BinaryWriter(File.Open(filePath, FileMode.Append, FileAccess.Write)))
                {
                    fileStreamOut.Write(info);
                    if (data != null)
                        fileStreamOut.Write(data);
                }
            }
            catch (Exception e)
            {
                throw new Exception("An error occurred trying to write the data to file.", e);
            }
        }
    }
}
