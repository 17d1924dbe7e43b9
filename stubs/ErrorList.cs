// Stand-in for the TAS system's native error list wrapper: it wraps a BigDataClientLib.ErrorList.
using System;
using System.Collections.Generic;

namespace SpaceElevatorTypeWrap
{
    public class ErrorList : IDisposable
    {
        internal List<string> Errors { get; set; } = new List<string>();

        public ErrorList()
        {
        }

        public ErrorList(BigDataClientLib.ErrorList errorList)
        {
            Errors = new List<string>(errorList.Errors);
        }

        public BigDataClientLib.ErrorList ReturnErrorList()
        {
            return new BigDataClientLib.ErrorList { Errors = new List<string>(Errors) };
        }

        public void Dispose()
        {
        }
    }
}
