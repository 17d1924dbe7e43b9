// Stand-in for the TAS system's native live-data access (Alien): the values and the error list of
// the running test, in one store shared by all instances. The host fills it through SetData.
using BigDataClientLib;
using SpaceElevatorTypeWrap;
using System;
using System.Collections.Generic;

namespace SpaceElevatorIOWrap
{
    public class Alien : IDisposable
    {
        private static readonly List<MasterValueClass> values = new List<MasterValueClass>();
        private static List<string> errors = new List<string>();
        private static readonly object store = new object();

        public bool FetchData(QuinterRequest quinterRequest, Mastervalue mastervalue)
        {
            lock (store)
            {
                mastervalue.Value = values.Find(value => value.Clavis.CompareQuinter(quinterRequest.Quinter));
            }
            return mastervalue.Value != null;
        }

        /// <summary>
        /// Stores the value, replacing the one with the same clavis.
        /// </summary>
        public void SetData(Mastervalue mastervalue)
        {
            lock (store)
            {
                values.RemoveAll(value => value.Clavis.CompareQuinter(mastervalue.Value.Clavis));
                values.Add(mastervalue.Value);
            }
        }

        public void GetErrorList(SpaceElevatorTypeWrap.ErrorList errorList)
        {
            lock (store)
            {
                errorList.Errors = new List<string>(errors);
            }
        }

        public void SetErrorList(SpaceElevatorTypeWrap.ErrorList errorList)
        {
            lock (store)
            {
                errors = new List<string>(errorList.Errors);
            }
        }

        public void Dispose()
        {
        }
    }
}
