/*
 * Describes a request for one data channel: the six-field Quinter key, how values are to be
 * transformed, whether limits are wanted and which encodings apply. The request itself is sent
 * with Encoding, while ValuesEncoding travels inside the JSON for the responder to use. Quinter
 * offers two kinds of matching: CompareQuinter treats "*" or "?" in the argument's fields as
 * match-anything, while Equals, GetHashCode and == require all six fields to be equal.
 */
using Newtonsoft.Json;
using System;
using System.Text;

namespace BigDataClientLib
{
    public class QuinterRequest
    {
        /// <summary>
        /// Requested clavis
        /// </summary>
        public Quinter Quinter { get; set; }

        /// <summary>
        /// Data Field is in which format the data oriented field values should be encoded
        /// Note: "https://en.wikipedia.org/wiki/Signal-to-noise_ratio#Outlook:_digital_signals_and_AD_conversion"
        /// </summary>
        public DataTransformation DataTransformation { get; set; }

        /// <summary>
        /// Should mispointing boundaries be provided also
        /// </summary>
        public Boolean ExportLimits { get; set; }

        public eObjectEncoding ValuesEncoding { get; set; }

        public eObjectEncoding Encoding { get; set; }

        public QuinterRequest()
        {
            this.Quinter = new Quinter();
            this.DataTransformation = new DataTransformation();
            Encoding = eObjectEncoding.JSON;
            // By default the request goes as plain JSON and the values as JSONARY, which
            // Message.Send uses to append raw value bytes after a MasterValueClass body.
            ValuesEncoding = eObjectEncoding.JSONARY;
        }
        public QuinterRequest(Quinter quinter, eObjectEncoding encoding = eObjectEncoding.JSON, eObjectEncoding valuesEncoding = eObjectEncoding.JSONARY)
        {
            this.Quinter = quinter;
            this.DataTransformation = new DataTransformation();
            Encoding = encoding;
            ValuesEncoding = valuesEncoding;
        }

        public QuinterRequest(Quinter quinter, 
            DataTransformation dataTransformation = null, 
            bool exportLimits = false,
            eObjectEncoding encoding = eObjectEncoding.JSON,
            eObjectEncoding valuesEncoding = eObjectEncoding.JSONARY)
        {
            this.Quinter = quinter;
            // A null transformation is replaced by a default one, so DataTransformation is never
            // null after construction.
            if (dataTransformation == null)
                this.DataTransformation = new DataTransformation();
            else
                this.DataTransformation = dataTransformation;
            ExportLimits = exportLimits;
            Encoding = encoding;
            ValuesEncoding = valuesEncoding;
        }

        public static QuinterRequest Read(Message.ReadBytes ReadBytes, MessageHeader mh)
        {
            return Message.Read<QuinterRequest>(ReadBytes, mh);
        }

        public void Send(Message.SendBytes SendBytes)
        {
            Message.Send(this, SendBytes, Encoding);
        }

    }

    public class DataTransformation
    {
        /// <summary>
        /// DefaultValue true
        /// </summary>
        public bool Original_Data { get; set; }
        public uint Len { get; set; }
        public float Delta { get; set; }
        /// <summary>
        /// Default 0
        /// </summary>
        public float Zero { get; set; }

        public DataTransformation()
        {
            // Len, Delta and Zero keep their zero defaults.
            Original_Data = true;
        }
    }

    /// <summary>
    /// Contains the five tuples to uniquely identify data channels
    /// </summary>
    public class Quinter
    {
        /// <summary>
        /// Every field starts as "", so CompareQuinter and GetHashCode can call string methods on a
        /// default-built Quinter.
        /// </summary>
        public string Mode { get; set; } = "";

        public string Instrument { get; set; } = "";

        public string InstrumentParam { get; set; } = "";

        public string Channel { get; set; } = "";

        public string Signal { get; set; } = "";

        public string Location { get; set; } = "";

        public Quinter()
        {

        }

        public Quinter(string mode, string instrument, string instrumentParam, string channel, string signal, string location)
        {
            Mode = mode;
            Instrument = instrument;
            InstrumentParam = instrumentParam;
            Channel = channel;
            Signal = signal;
            Location = location;
        }
        public string QuinterText()
        {
            // Example: Quinter("M","I","P","C","S","L") gives
            // "Mode:M;Instrument:I;InstrumentParam:P;Channel:C;Signal:S;Location:L".
            return "Mode:" + Mode + ";Instrument:" + Instrument + ";InstrumentParam:" + InstrumentParam + ";Channel:" + Channel + ";Signal:" + Signal + ";Location:" + Location;
        }

        /// <summary>
        /// Wildcards count only on the argument's side and match a whole field: with Channel "Ch1"
        /// here, an argument Channel of "C*", "?" or "X*" matches, while "Ch2" does not, so the
        /// call is not symmetric.
        /// </summary>
        public bool CompareQuinter(Quinter quinter)
        {
            if (quinter == null)
                return false;

            // Careful with this match for star (*) need to handle wildcard match separately
            if ((quinter.Channel.Contains("*") || quinter.Channel.Contains("?") || Channel == quinter.Channel) &&
                (quinter.Instrument.Contains("*") || quinter.Instrument.Contains("?") || Instrument == quinter.Instrument) &&
                (quinter.InstrumentParam.Contains("*") || quinter.InstrumentParam.Contains("?") || InstrumentParam == quinter.InstrumentParam) &&
                (quinter.Location.Contains("*") || quinter.Location.Contains("?") || Location == quinter.Location) &&
                (quinter.Mode.Contains("*") || quinter.Mode.Contains("?") || Mode == quinter.Mode) &&
                (quinter.Signal.Contains("*") || quinter.Signal.Contains("?") || Signal == quinter.Signal))
                return true;
            return false;
        }

        /// <summary>
        /// All six fields alike, as GetHashCode needs; the wildcard match is CompareQuinter.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Quinter quinter && Mode == quinter.Mode && Instrument == quinter.Instrument &&
                InstrumentParam == quinter.InstrumentParam && Channel == quinter.Channel &&
                Signal == quinter.Signal && Location == quinter.Location;
        }

        public override int GetHashCode()
        {
            // Adding the six hashes makes the result independent of field order, which is allowed
            // because Equals still compares each field with its own counterpart.
            return Channel.GetHashCode() +
                   Instrument.GetHashCode() +
                   InstrumentParam.GetHashCode() +
                   Location.GetHashCode() +
                   Mode.GetHashCode() +
                   Signal.GetHashCode();
        }

        public static bool operator ==(Quinter lhs, Quinter rhs)
        {
            // Two nulls are equal, and a null left side never equals a non-null right side; a null
            // right side reaches Equals, whose type test returns false.
            if (lhs is null)
            {
                if (rhs is null)
                {
                    return true;
                }
                return false;
            }
            return lhs.Equals(rhs);
        }
        public static bool operator !=(Quinter lhs, Quinter rhs)
        {
            return !(lhs == rhs);
        }

    }
}
