/*
 * Holds one query map placed on a reference map, with its orientation, reference and query
 * coordinates, length and confidences, and writes it as a tab-separated row matching Header.
 */
using System;
using System.Windows.Media;
using System.Globalization;
using Utility;
using Models;

namespace ViewModels {
    public class ScaffoldViewModel {
        #region Members

        public int Index { get; set; }
        public long RefMapId { get; set; }
        public long QryMapId { get; set; }
        public string Orientation { get; set; }
        public double RefStartCoordinate { get; set; }
        public double RefEndCoordinate { get; set; }
        public double Length { get; set; }
        public double QryStartCoordinate { get; set; }
        public double QryEndCoordinate { get; set; }
        public string Confidences { get; set; }
        public DrawingVisual Visual { get; set; }
        /// <summary>
        /// Column order here must match ToString; the Anchor_ columns carry the reference
        /// coordinates.
        /// </summary>
        public static string Header {
            get {
                return "RefMapId\tQryMapId\tOrientation\tAnchor_StartCoord\tAnchor_EndCoord\tLength\tQryStartCoord\tQryEndCoord\tConfidences";
            }
        }
        #endregion
        #region Method

        /// <summary>
        /// Index and Visual are left out of the row. Numbers use invariant N0, so 12345.6 prints as
        /// 12,346, while Confidences is written as stored.
        /// </summary>
        public override string ToString() {
            return String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}",
                RefMapId,
                QryMapId,
                Orientation,
                RefStartCoordinate.ToString("N0", CultureInfo.InvariantCulture),
                RefEndCoordinate.ToString("N0", CultureInfo.InvariantCulture),
                Length.ToString("N0", CultureInfo.InvariantCulture),
                QryStartCoordinate.ToString("N0", CultureInfo.InvariantCulture),
                QryEndCoordinate.ToString("N0", CultureInfo.InvariantCulture),
                Confidences);
        }

        #endregion
    }
}
