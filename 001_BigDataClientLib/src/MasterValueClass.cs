using Newtonsoft.Json;
using System;

namespace BigDataClientLib
{
    /// <summary>
    /// The values of one clavis. With JSONARY encoding and ByteValues set, Values and TimeStamps
    /// travel as float32 bytes after the JSON part instead of inside it.
    /// </summary>
    public class MasterValueClass
    {
        public Quinter Clavis { get; set; }
        public unit_t Unit { get; set; }
        public float? SingleValue { get; set; }
        public float[] Values { get; set; } = new float[0];
        public float[] TimeStamps { get; set; } = new float[0];
        public float? LowerLimit { get; set; }
        public float? UpperLimit { get; set; }
        public eObjectEncoding Encoding { get; set; } = eObjectEncoding.JSON;

        [JsonIgnore]
        public ByteBufferManager ByteValues { get; set; }

        public MasterValueClass()
        {
        }

        public bool ShouldSerializeValues()
        {
            return ByteValues == null;
        }

        public bool ShouldSerializeTimeStamps()
        {
            return ByteValues == null;
        }

        public void PropagateEncoding(eObjectEncoding encoding)
        {
            Encoding = encoding;
        }

        /// <summary>
        /// The bytes hold Values, then TimeStamps, both float32 and of the same length.
        /// </summary>
        public void FillFloatArrays(byte[] bytes)
        {
            int count = bytes.Length / sizeof(float) / 2;
            Values = new float[count];
            TimeStamps = new float[count];
            Buffer.BlockCopy(bytes, 0, Values, 0, count * sizeof(float));
            Buffer.BlockCopy(bytes, count * sizeof(float), TimeStamps, 0, count * sizeof(float));
        }

        public static MasterValueClass Read(Message.ReadBytes ReadBytes, MessageHeader mh,
            bool writeToFile = false, bool returnObject = true, string writePath = "")
        {
            return Message.Read<MasterValueClass>(ReadBytes, mh, writeToFile, returnObject, writePath);
        }

        public void Send(Message.SendBytes SendBytes, string additionalInfo)
        {
            Message.Send(this, SendBytes, Encoding, additionalInfo);
        }
    }
}
