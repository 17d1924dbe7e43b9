/*
 * Holds one measurement's data in memory: the MasterValueClass items, per-key offsets, the keys a
 * client asked for and the errors. Lookups scan the lists one item at a time and match keys on six
 * Quinter fields. GetQuinterOffset and GetMasterValueClass need exact equality, while
 * ClavisGotRequested goes through CompareQuinter and so honours wildcards in the key passed in.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BigDataClientLib
{
    /// <summary>
    /// Pairs a Quinter key with an integer offset; GetAvailableClavisList reports these keys
    /// alongside those in Data.
    /// </summary>
    public class QuinterArchiveOffset
    {
        public int Offset { get; set; }
        public Quinter QuinterRequest { get; set; }

        public QuinterArchiveOffset()
        {
        }
    }

    public class Archive
    {
        #region Properties

        public int Id { get; set; }
        public MeasurementInfo Info { get; set; }

        public ErrorList Errors { get; set; }

        public List<QuinterArchiveOffset> QuinterOffsets { get; set; }

        public List<Quinter> QuinterRequests { get; set; }

        public List<MasterValueClass> Data { get; set; }

        #endregion

        #region Default constructor

        /// <summary>
        /// Info and Errors stay null here, so code reading a fresh Archive must check them.
        /// </summary>
        public Archive()
        {
            Data = new List<MasterValueClass>();
            QuinterOffsets = new List<QuinterArchiveOffset>();
            QuinterRequests = new List<Quinter>();
        }

        /// <summary>
        /// The given data list is stored by reference, so later changes by the caller show up in
        /// Data.
        /// </summary>
        public Archive(MeasurementInfo measurementInfo, List<MasterValueClass> data, ErrorList errorList)
        {
            Data = data;
            Info = measurementInfo;
            Errors = errorList;
            QuinterOffsets = new List<QuinterArchiveOffset>();
            QuinterRequests = new List<Quinter>();
        }

        #endregion

        /// <summary>
        /// Returns the first entry whose key equals q field by field, or null when none does; a "*"
        /// in q is compared literally here, not as a wildcard.
        /// </summary>
        public QuinterArchiveOffset GetQuinterOffset(Quinter q)
        {
            foreach(QuinterArchiveOffset offs in QuinterOffsets)
            {
                if ((offs.QuinterRequest.Instrument == q.Instrument) &&
                   (offs.QuinterRequest.InstrumentParam == q.InstrumentParam) &&
                   (offs.QuinterRequest.Location == q.Location) &&
                   (offs.QuinterRequest.Mode == q.Mode) &&
                   (offs.QuinterRequest.Channel == q.Channel) &&
                   (offs.QuinterRequest.Signal == q.Signal))
                   return offs;
            }
            return null;
        }

        /// <summary>
        /// Check if the quinter is contained in the Data list
        /// </summary>
        /// <param name="q">The quinter to look for</param>
        /// <returns></returns>
        public MasterValueClass GetMasterValueClass(Quinter q)
        {
            // Same exact six-field match as GetQuinterOffset, applied to each item's Clavis; the
            // first hit wins.
            foreach (MasterValueClass mvc in Data)
            {
                if ((mvc.Clavis.Instrument == q.Instrument) &&
                   (mvc.Clavis.InstrumentParam == q.InstrumentParam) &&
                   (mvc.Clavis.Location == q.Location) &&
                   (mvc.Clavis.Mode == q.Mode) &&
                   (mvc.Clavis.Channel == q.Channel) &&
                   (mvc.Clavis.Signal == q.Signal))
                    return mvc;
            }
            return null;
        }

        public bool ClavisGotRequested(Quinter q)
        {
            // q is the argument of CompareQuinter, so a q with Channel "*" matches a request for
            // any channel, while a "*" stored in a request only matches a literal "*" in q.
            foreach(Quinter quinter in QuinterRequests)
            {
                if (quinter.CompareQuinter(q))
                    return true;
            }
            return false;
        }

        public List<Quinter> GetAvailableClavisList()
        {
            // Keys from Data come first, then keys from the offsets; nothing is deduplicated, so a
            // key present in both appears twice.
            List<Quinter> clavisList = new List<Quinter>();
            foreach(MasterValueClass mvc in Data)
            {
                clavisList.Add(mvc.Clavis);
            }
            foreach(QuinterArchiveOffset off in QuinterOffsets)
            {
                clavisList.Add(off.QuinterRequest);
            }
            return clavisList;
        }
    }
}
