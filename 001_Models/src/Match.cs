/*
 * One aligned label pair between a query map and a reference map, with its positions and the
 * differences between them, copyable and printable as a tab-separated line.
 */
using System;

namespace Models
{
    [Serializable]
    public class Match : ICloneable
    {
        public long MatchId;

        public long QryMapId;

        public long RefMapId;

        public long XMapId;

        public long QryLabelId;

        public long RefLabelId;

        public double QryLabelPosition;

        public double RefLabelPosition;

        public string Orientation;

        public double DifferenceQryPosition;

        public double DifferenceRefPosition;

        public double DifferencePercent;

        /// <summary>
        /// Every field is a number or a string, so the memberwise copy shares nothing that can be
        /// changed.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Eleven tab-separated fields; XMapId is not among them.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}",
                MatchId, QryMapId, RefMapId, QryLabelId, RefLabelId, QryLabelPosition, RefLabelPosition, Orientation,
                DifferenceQryPosition, DifferenceRefPosition, DifferencePercent);
        }
    }
}
