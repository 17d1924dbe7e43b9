/*
 * Frames a message as a header followed by a UTF-8 JSON body and, for a MasterValueClass sent as
 * JSONARY, a trailing block of raw value bytes. Send computes both byte counts, then writes the
 * header, the body and the raw block. Read checks the announced type name, pulls exactly the body
 * length and then the remainder, and rebuilds the object. The two byte delegates let the same code
 * run over any transport.
 */
using Newtonsoft.Json;
using System.Text;

namespace BigDataClientLib
{
    public class Message
    {
        // the Delegates are used for reading and writing different data format
        public delegate int SendBytes(byte[] byteArray, int nrBytes = 0);
        /// <summary>
        /// Read and MessageHeader.Read decode the result from index 0 up to the requested count, so
        /// a shorter array makes them fail; MessageHeader.Read also treats a null first result as
        /// no header.
        /// </summary>
        public delegate byte[] ReadBytes(int nrBytes);

        #region Methods

        public Message()
        {
        }

        #endregion

        #region Static Methods

        public static void Send<T>(T obj, 
            SendBytes SendBytes, 
            eObjectEncoding encoding = eObjectEncoding.JSON,
            string additionalInfo = "")
        {
            // serializes to json for sending more than just bytes of information
            string json = null;
            byte[] data = null;

            // this implementation is preliminary
            switch (encoding)
            {
                case eObjectEncoding.JSON:
                    json = obj.Serialize();
                    data = Encoding.UTF8.GetBytes(json);
                    break;
                case eObjectEncoding.JSONARY:
                    json = obj.Serialize();
                    data = Encoding.UTF8.GetBytes(json);
                    break;
                default:
                    json = obj.Serialize();
                    data = Encoding.UTF8.GetBytes(json);
                    break;
            }

            if (data == null)
                throw new System.Exception("Object was not properly serialized.");

            // prepare for transmission      
            MessageHeader mh = new MessageHeader(data.Length, data.Length, typeof(T).Name, encoding, additionalInfo);
            
            // finding out if the float arrays are passed
            if (encoding == eObjectEncoding.JSONARY && mh.MessageObjectName == "MasterValueClass")
            {
                MasterValueClass mvcObj = obj as MasterValueClass;
                if (mvcObj.ByteValues != null)
                {
                    // Example: a 120-byte JSON body with a 4000-byte buffer gives NrBytes 120 and
                    // Total 4120; the receiver uses the 4000 difference to read the raw block.
                    mh.TotalNrBytesOfFollowingMessage = mh.NrBytesOfFollowingMessage + mvcObj.ByteValues.BufferCount;
                }
            }

            // The header must go out before the body, because the receiver learns the body length
            // from it.
            mh.Send(SendBytes);
            SendBytes(data);

            // here the float arrays are passed if they are available
            if (encoding == eObjectEncoding.JSONARY && mh.MessageObjectName == "MasterValueClass")
            {
                MasterValueClass mvcObj = obj as MasterValueClass;
                if (mvcObj.ByteValues != null)
                {
                    SendBytes(mvcObj.ByteValues.Buffer, mvcObj.ByteValues.BufferCount);
                }
            }
        }
        public static T Read<T>(ReadBytes ReadBytes, MessageHeader mh, 
            bool writeToFile = false, bool returnObject = true, string writePath = "")
        {
            // The header's object name must equal T's simple class name, such as "Abort" for
            // Read<Abort>; anything else throws before any body bytes are consumed.
            if (!typeof(T).Name.Equals(mh.MessageObjectName))
            {
                throw new CommunicationSquenceViolation(typeof(T).Name, mh.MessageObjectName);
            }

            byte[] objectBytes = ReadBytes(mh.NrBytesOfFollowingMessage);
            byte[] valueBytes = null;
            // Extra bytes exist only when the sender added a raw block; for plain JSON both counts
            // are equal and valueBytes stays null.
            if (mh.TotalNrBytesOfFollowingMessage != mh.NrBytesOfFollowingMessage)
            {
                valueBytes = ReadBytes(mh.TotalNrBytesOfFollowingMessage - mh.NrBytesOfFollowingMessage);
            }

            T obj = default(T);

            // The header is written before the body bytes, matching the header-then-payload order
            // that ReadMessageHeaderListFromFile expects.
            if (writeToFile && !string.IsNullOrEmpty(writePath))
            {
                mh.WriteToFile(writePath);
                UtilFunctions.WriteToFile(objectBytes, valueBytes, writePath);
            }

            // When returnObject is false the bytes are still consumed from the stream, keeping it
            // aligned for the next header, and default(T) is returned.
            if (returnObject)
            { 
                switch (mh.ObjectEncoding)
                {
                    case eObjectEncoding.JSON:
                        obj = Encoding.UTF8.GetString(objectBytes, 0, mh.NrBytesOfFollowingMessage).Deserialize<T>();
                        break;
                    case eObjectEncoding.JSONARY:
                        obj = Encoding.UTF8.GetString(objectBytes, 0, mh.NrBytesOfFollowingMessage).Deserialize<T>();
                        // Raw values are attached only to a MasterValueClass; for other types the
                        // extra bytes are read and dropped.
                        if (obj is MasterValueClass && valueBytes != null)
                            (obj as MasterValueClass).FillFloatArrays(valueBytes);
                        break;
                    default:
                        obj = Encoding.UTF8.GetString(objectBytes, 0, mh.NrBytesOfFollowingMessage).Deserialize<T>();
                        break;
                }
            }
            return obj;
        }
        #endregion

    }
}
