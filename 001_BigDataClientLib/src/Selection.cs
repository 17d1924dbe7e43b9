using System;
using System.Collections.Generic;

namespace BigDataClientLib
{
    /// <summary>
    /// Which measurements a historical query asks for: the given PkIdents, or else those of the
    /// time window; TopN above 0 limits their count.
    /// </summary>
    public class Selection
    {
        public DateTime DateFrom { get; set; }
        public DateTime DateUntil { get; set; }
        public List<int> PkIdents { get; set; } = new List<int>();
        public int TopN { get; set; }
        public List<QuinterRequest> QuinterRequests { get; set; } = new List<QuinterRequest>();
        public bool ExportErrors { get; set; }
    }
}
