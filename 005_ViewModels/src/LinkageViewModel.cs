/*
 * Records, for one map, the maps linked upstream and downstream with their distances, and writes
 * them as a tab-separated row.
 */
using System;
using System.Globalization;
using Utility;

namespace ViewModels {
    public class LinkageViewModel {
        public int Index { get; set; }
        public long MapId { get; set; }
        public long UpMapId { get; set; }
        public double UpDistance { get; set; }
        public long DownMapId { get; set; }
        public double DownDistance { get; set; }

        #region Methods
        /// <summary>
        /// Distances are rounded by invariant N0, so 2500.4 prints as 2,500.
        /// </summary>
        public override string ToString() {
            return String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}",
                Index,
                MapId,
                UpMapId,
                UpDistance.ToString("N0", CultureInfo.InvariantCulture),
                DownMapId,
                DownDistance.ToString("N0", CultureInfo.InvariantCulture));
        }
        #endregion
    }
}
