/*
 * Describes one measurement: identifiers, timestamps, file location and offset, test
 * classification and result, plus free-form key/value pairs. It has no Send of its own; it is
 * embedded in NewTest and Archive, and Read decodes it when it arrives as a standalone message.
 */
using System;
using System.Collections.Generic;

namespace BigDataClientLib
{
    public class MeasurementInfo
    {
        #region Properties
        public int PkIdent { get; set; }

        public DateTime TimeOfNextMeasurement { get; set; }

        public DateTime TimeStamp { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public int FileOffset { get; set; }

        public string StoragePath { get; set; }

        public string Serial { get; set; }

        public string Type { get; set; }

        public string TestBench { get; set; }

        public string BaseType { get; set; }

        public string Result { get; set; }

        public int ResultId { get; set; }

        public string TestProperty { get; set; }

        public string TestKind { get; set; }

        /// <summary>
        /// Starts as an empty dictionary, so adding entries needs no null check unless a caller
        /// assigns null.
        /// </summary>
        public Dictionary<string, string> AdditionalInfo { get; set; } = new Dictionary<string, string>();

        public int Ordinal { get; set; }

        public bool ThisLast { get; set; }

        #endregion

        public static MeasurementInfo Read(Message.ReadBytes ReadBytes, MessageHeader mh)
        {
            return Message.Read<MeasurementInfo>(ReadBytes, mh);
        }
    }
}
