/*
 * Holds one gap between an upstream and a downstream map on a reference map, with its size and
 * anchor coordinates, and writes it as a tab-separated row whose columns line up with Header.
 */
using System;
using System.Windows.Media;
using System.Globalization;

using Models;
using Utility;

namespace ViewModels {
    public class AssemblyGapViewModel {
        #region Members
        public int Index { get; set; }
        public int GapId { get; set; }
        public long RefMapId { get; set; }
        public long UpMapId { get; set; }
        public long DownMapId { get; set; }
        public double Size { get; set; }
        public double StartCoordinate { get; set; }
        public double EndCoordinate { get; set; }
        public DrawingVisual Visual { get; set; }
        /// <summary>
        /// Column names for the rows written by ToString; both must change together to stay
        /// aligned.
        /// </summary>
        public static string Header {
            get {
                return "GapId\tUpMapId\tDownMapId\tSize\tAnchor.StartCoordinate\tAnchor.EndCoordinate";
            }
        }
        #endregion
        #region Method
        /// <summary>
        /// Size and coordinates use invariant N0, so 1234567.8 becomes 1,234,568 whatever the
        /// user's locale.
        /// </summary>
        public override string ToString() {
            return String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}",
                GapId,
                UpMapId,
                DownMapId,
                Size.ToString("N0", CultureInfo.InvariantCulture),
                StartCoordinate.ToString("N0", CultureInfo.InvariantCulture),
                EndCoordinate.ToString("N0", CultureInfo.InvariantCulture));
        }
        #endregion
    }
}
