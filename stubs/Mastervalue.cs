// Stand-in for the TAS system's native Mastervalue wrapper: it holds one MasterValueClass.
using BigDataClientLib;
using System;

namespace SpaceElevatorTypeWrap
{
    public class Mastervalue : IDisposable
    {
        internal MasterValueClass Value { get; set; }

        public Mastervalue()
        {
        }

        public Mastervalue(MasterValueClass value)
        {
            Value = value;
        }

        /// <summary>
        /// A copy of the held value, without its limits unless they are asked for; null when empty.
        /// </summary>
        public MasterValueClass ReturnMasterValueClass(bool exportLimits)
        {
            if (Value == null)
                return null;
            return new MasterValueClass
            {
                Clavis = Value.Clavis,
                Unit = Value.Unit,
                SingleValue = Value.SingleValue,
                Values = Value.Values,
                TimeStamps = Value.TimeStamps,
                LowerLimit = exportLimits ? Value.LowerLimit : null,
                UpperLimit = exportLimits ? Value.UpperLimit : null,
            };
        }

        public void Dispose()
        {
            Value = null;
        }
    }
}
