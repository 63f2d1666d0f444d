/*
 * Holds one structural variant between a reference and a query map, with its interval and range,
 * and writes it as a tab-separated row matching Header.
 */
using System;
using System.Windows.Media;
using Utility;
using Models;

namespace ViewModels {
    public class StructVariantViewModel {
        #region Members

        public int Index { get; set; }
        public long XMapId { get; set; }
        public long RefMapId { get; set; }
        public long QryMapId { get; set; }
        public QueryReferenceType QryRefType { get; set; }
        public StructVariantType StructVariant { get; set; }
        public IntervalViewModel Interval { get; set; }
        public double Range { get; set; }
        public DrawingVisual Visual { get; set; }
        public static string Header {
            get {
                return "XMapId\tAnchor_MapId\tQry_MapId\tQryRefType\tStructVariant\tQuery.StartCoordinate\tQuery.EndCoordinate\tRange";
            }
        }
        #endregion
        #region Method

        /// <summary>
        /// Unlike the other rows, coordinates and Range use the current culture's default
        /// formatting and enums print by name; Interval must be set or this throws
        /// NullReferenceException.
        /// </summary>
        public override string ToString() {
            return string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}", 
                XMapId, 
                RefMapId,
                QryMapId,
                QryRefType,
                StructVariant,
                Interval.StartCoordinate,
                Interval.EndCoordinate,
                Range);
        }

        #endregion
    }
}
