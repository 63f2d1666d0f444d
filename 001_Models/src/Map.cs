/*
 * Describes one map's id, length, site count and label collections, and writes its labels as
 * tab-separated text. Both text methods read only LabelsByPosition, so a label appears in the
 * output only if it is stored there. SamplingRate is an independent static helper.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Models
{
    public class Map
    {
        public string FileName; //not used for BNX files
        public int CmapNumLines; //not used for BNX files

        public long CMapId;
        public double Length; //Not used for BNX files

        public int NumSites; //Not used for BNX files
        public double ImmutableLength;
        public List<Label> ImmutableLabels = new List<Label>();
        public List<Label> MutableLabels = new List<Label>();
        public Dictionary<double, Label> LabelsByPosition = new Dictionary<double, Label>();

        public bool ReverseOrientation;

        #region Training/store mode related functions

        public static int SamplingRate(int itemCount, double lengthPxl, double textXScale)
        {
            // Items per pixel is scaled by textXScale and rounded half away from zero.
            var rate = itemCount/lengthPxl;
            var samplingRate = Math.Round(textXScale*rate, MidpointRounding.AwayFromZero);
            // For example, 100 items over 1000 pixels gives a rate of 0.1. A scale of 50 gives 5.
            // A scale of 400 gives 40, which exceeds 30, so the result becomes 0.2 and casts to 0.
            samplingRate = samplingRate > 30 ? rate*2 : samplingRate;

            return (int) samplingRate;
        }

        #endregion
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("cId\tlabelId\trelPosition\tMatchType");
            // Rows follow dictionary enumeration order, which is not guaranteed to be sorted by
            // position.
            foreach (var label in LabelsByPosition.Values)
            {
                sb.AppendLine(CMapId + "\t" + label.LabelId + "\t" + label.RelPosition + "\t" + label.MatchType);
            }
            return sb.ToString();
        }

        public string Labels()
        {
            var sb = new StringBuilder();
            foreach (var label in LabelsByPosition.Values)
            {
                sb.AppendLine(CMapId + "\t" + Length + "\t" + NumSites + "\t" +  label.LabelId + "\t" + label.Channel + 
                    "\t" + label.RelPosition + "\t" + label.Stdev + "\t" + label.Coverage + "\t" + label.Occurence);

            }
            return sb.ToString();
        }
    }
}
