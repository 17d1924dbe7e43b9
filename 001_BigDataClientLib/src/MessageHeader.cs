/*
 * Encodes and decodes the ASCII header that precedes every message: version, object name,
 * encoding, body length, total length and a free text field, with each count written as
 * fixed-width uppercase hex. Send, ToBytes and WriteToFile build the identical string and Read
 * parses it field by field, so all four must change together. ReadMessageHeaderListFromFile walks
 * a file of back-to-back header-plus-payload records and returns where each payload starts.
 * CommunicationSquenceViolation reports a header naming a different type than the reader expected.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace BigDataClientLib
{
    public class MessageHeader
    {
        /// <summary>
        /// Written as the first four hex digits, "0002"; Read throws DifferentMessageHeaderVersion
        /// for any other value.
        /// </summary>
        public const int Version = 2;

        public string MessageObjectName { get; set; }
        public eObjectEncoding ObjectEncoding { get; set; }
        /// <summary>
        /// Length in bytes of the JSON body alone.
        /// </summary>
        public int NrBytesOfFollowingMessage { get; set; }
        /// <summary>
        /// Body length plus any raw value block; equals NrBytesOfFollowingMessage when there is
        /// none.
        /// </summary>
        public int TotalNrBytesOfFollowingMessage { get; set; }
        public string AdditionalInfo { get; set; }

        public MessageHeader()
        {
        }

        public MessageHeader(int nrBytesOfMessage, int totalNrBytesOfMessage, string messageObjectName, eObjectEncoding enc, string additionalInfo = "")
        {
            NrBytesOfFollowingMessage = nrBytesOfMessage;
            TotalNrBytesOfFollowingMessage = totalNrBytesOfMessage;
            MessageObjectName = messageObjectName;
            ObjectEncoding = enc;
            AdditionalInfo = additionalInfo;
        }

        public void Send(Message.SendBytes SendBytes)
        {
            // getting the bytes used for the encoding of the binary export
            string con = Version.ToString("X4") +
                MessageObjectName.Length.ToString("X4") +
                MessageObjectName +
                ((int)ObjectEncoding).ToString("X4") +
                NrBytesOfFollowingMessage.ToString("X8") +
                TotalNrBytesOfFollowingMessage.ToString("X8") +
                AdditionalInfo.Length.ToString("X4") +
                AdditionalInfo;

            SendBytes(Encoding.ASCII.GetBytes(con));
        }

        public byte[] ToBytes()
        {
            // getting the bytes used for the encoding of the binary export
            string con = MessageHeader.Version.ToString("X4") +
                        this.MessageObjectName.Length.ToString("X4") +
                        this.MessageObjectName +
                        ((int)this.ObjectEncoding).ToString("X4") +
                        this.NrBytesOfFollowingMessage.ToString("X8") +
                        this.TotalNrBytesOfFollowingMessage.ToString("X8") +
                        this.AdditionalInfo.Length.ToString("X4") +
                        this.AdditionalInfo;

            return Encoding.ASCII.GetBytes(con);
        }

        public void WriteToFile(string fileName)
        {
            // getting the bytes used for the encoding of the binary export
            string con = MessageHeader.Version.ToString("X4") +
                        this.MessageObjectName.Length.ToString("X4") +
                        this.MessageObjectName +
                        ((int)this.ObjectEncoding).ToString("X4") +
                        this.NrBytesOfFollowingMessage.ToString("X8") +
                        this.TotalNrBytesOfFollowingMessage.ToString("X8") +
                        this.AdditionalInfo.Length.ToString("X4") +
                        this.AdditionalInfo;

            byte[] s = Encoding.ASCII.GetBytes(con);
            
            UtilFunctions.WriteToFile(s, null, fileName);
        }

        public static MessageHeader Read(Message.ReadBytes ByteReader)
        {
            MessageHeader mh = new MessageHeader();
            byte[] s;

            // A null from the reader at this point returns an empty header (null name, zero
            // lengths) instead of throwing.
            s = ByteReader(4);
            if (s == null)
                return mh;
            int versionRead = int.Parse(Encoding.ASCII.GetString(s, 0, 4), System.Globalization.NumberStyles.HexNumber);
            if (versionRead != Version)
                throw new DifferentMessageHeaderVersion(Version, versionRead);

            s = ByteReader(4);
            // The name has variable length, so its 4-digit length is read first and then exactly
            // that many bytes.
            int nrBytesObjectName = int.Parse(Encoding.ASCII.GetString(s, 0, 4), System.Globalization.NumberStyles.HexNumber);
            s = ByteReader(nrBytesObjectName);
            mh.MessageObjectName = Encoding.ASCII.GetString(s, 0, nrBytesObjectName);

            s = ByteReader(4);
            int iObjEncoding = int.Parse(Encoding.ASCII.GetString(s, 0, 4), System.Globalization.NumberStyles.HexNumber);
            // Any integer is accepted here; Message.Read handles values outside its listed cases
            // in its default branch.
            mh.ObjectEncoding = (eObjectEncoding)iObjEncoding;

            s = ByteReader(8);
            string numberText = Encoding.ASCII.GetString(s, 0, 8);
            mh.NrBytesOfFollowingMessage = int.Parse(numberText, System.Globalization.NumberStyles.HexNumber);

            s = ByteReader(8);
            string numberTextTotal = Encoding.ASCII.GetString(s, 0, 8);
            mh.TotalNrBytesOfFollowingMessage = int.Parse(numberTextTotal, System.Globalization.NumberStyles.HexNumber);
            // Eight hex digits such as "FFFFFFFF" parse to a negative int, and a total smaller
            // than the body would make Message.Read ask for a negative count, so both are rejected
            // before the remaining fields are read.
            CheckMessageSizes(mh);

            s = ByteReader(4);
            int nrBytesAdditionalInfo = int.Parse(Encoding.ASCII.GetString(s, 0, 4), System.Globalization.NumberStyles.HexNumber);
            s = ByteReader(nrBytesAdditionalInfo);
            mh.AdditionalInfo = Encoding.ASCII.GetString(s, 0, nrBytesAdditionalInfo);
            
            return mh;
        }

        private static void CheckMessageSizes(MessageHeader mh)
        {
            if (mh.NrBytesOfFollowingMessage < 0 ||
                mh.TotalNrBytesOfFollowingMessage < mh.NrBytesOfFollowingMessage)
                throw new InvalidDataException("Invalid message size in message header.");
        }

        /// <summary>
        /// Each record is taken as a header followed by TotalNrBytesOfFollowingMessage payload
        /// bytes; for each record the list holds the AdditionalInfo, the payload start and both
        /// lengths.
        /// </summary>
        public static List<FileQuinterOffset> ReadMessageHeaderListFromFile(string fileName)
        {
            List<FileQuinterOffset> messageHeaders = new List<FileQuinterOffset>();
            using (BinaryReader reader = new BinaryReader(new FileStream(fileName, FileMode.Open, FileAccess.Read)))
            {
                // One header object is reused for every record; only its field values are passed
                // on to each FileQuinterOffset.
                MessageHeader mh = new MessageHeader();

                long lastReadPosition = 0;
                long messageHeaderSize = 0;
                long dataOffset = 0;

                while (reader.BaseStream.Position != reader.BaseStream.Length)
                {
                    // Seeking to the computed record start skips the payload without reading it.
                    reader.BaseStream.Seek(lastReadPosition, SeekOrigin.Begin);
                    
                    byte[] s = reader.ReadBytes(4);
                    int versionRead = int.Parse(Encoding.ASCII.GetString(s, 0, 4), System.Globalization.NumberStyles.HexNumber);
                    if (versionRead != Version)
                        throw new DifferentMessageHeaderVersion(Version, versionRead);

                    s = reader.ReadBytes(4);
                    int nrBytesObjectName = int.Parse(Encoding.ASCII.GetString(s, 0, 4), System.Globalization.NumberStyles.HexNumber);
                    s = reader.ReadBytes(nrBytesObjectName);
                    mh.MessageObjectName = Encoding.ASCII.GetString(s, 0, nrBytesObjectName);

                    s = reader.ReadBytes(4);
                    int iObjEncoding = int.Parse(Encoding.ASCII.GetString(s, 0, 4), System.Globalization.NumberStyles.HexNumber);
                    mh.ObjectEncoding = (eObjectEncoding)iObjEncoding;

                    s = reader.ReadBytes(8);
                    string numberText = Encoding.ASCII.GetString(s, 0, 8);
                    mh.NrBytesOfFollowingMessage = int.Parse(numberText, System.Globalization.NumberStyles.HexNumber);

                    s = reader.ReadBytes(8);
                    string numberTextTotal = Encoding.ASCII.GetString(s, 0, 8);
                    mh.TotalNrBytesOfFollowingMessage = int.Parse(numberTextTotal, System.Globalization.NumberStyles.HexNumber);
                    CheckMessageSizes(mh);

                    s = reader.ReadBytes(4);
                    int nrBytesAdditionalInfo = int.Parse(Encoding.ASCII.GetString(s, 0, 4), System.Globalization.NumberStyles.HexNumber);
                    s = reader.ReadBytes(nrBytesAdditionalInfo);
                    mh.AdditionalInfo = Encoding.ASCII.GetString(s, 0, nrBytesAdditionalInfo);

                    // The payload starts at the record start plus the fixed 32 header bytes plus
                    // the name and info lengths; for example, the name "MasterValueClass" (16) and
                    // a 10-character info give start + 58.
                    dataOffset = lastReadPosition + 4 + 4 + nrBytesObjectName + 4 + 8 + 8 + 4 + nrBytesAdditionalInfo;

                    messageHeaders.Add(new FileQuinterOffset(mh.AdditionalInfo, dataOffset, mh.NrBytesOfFollowingMessage, mh.TotalNrBytesOfFollowingMessage));

                    // The record size adds the whole payload to that header size; with a total of
                    // 4120, the next record begins 58 + 4120 = 4178 bytes after this one.
                    messageHeaderSize = 8 + //4 + 4 
                                        nrBytesObjectName +
                                        4 + //objectEncoding
                                        8 + //nrBytesOfFollowingMessage
                                        8 + //totalnrBytesOfFollowingMessage
                                        mh.TotalNrBytesOfFollowingMessage + // nrOfFollowingBytes
                                        4 + //nrAdditionalInfoBytes
                                        nrBytesAdditionalInfo; //additionalInfoBytes

                    lastReadPosition += messageHeaderSize;

                    // Ends the scan when the next record would start exactly at the end of the
                    // file.
                    if (lastReadPosition == reader.BaseStream.Length)
                        break;
                }
            }
            return messageHeaders;
        }
    }

    /// <summary>
    /// Thrown by Message.Read when the header's object name differs from the requested type's name;
    /// both names are kept for the handler.
    /// </summary>
    public class CommunicationSquenceViolation : Exception
    {
        public string ExpectedObject { get; }
        public string MessageHeaderIntroductionObject { get; }

        private static string MessageText(string expectedObject, string messageHeaderIntroductionObject)
        {
            return "Violation of Communication Sequence. Expected Object: " + expectedObject + "; Received Object: " + messageHeaderIntroductionObject;
        }

        public CommunicationSquenceViolation(string expectedObject, string messageHeaderIntroductionObject) : base(MessageText(expectedObject, messageHeaderIntroductionObject))
        {
            ExpectedObject = expectedObject;
            MessageHeaderIntroductionObject = messageHeaderIntroductionObject;
        }
    }
}
