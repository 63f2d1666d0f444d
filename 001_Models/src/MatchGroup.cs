/*
 * One alignment between a query map and a reference map: its coordinates, orientation, confidence
 * and run-length hit string, plus the individual label matches. HitEnum is expanded on demand into
 * one letter per step, and the Matches list is exposed both directly and as query/reference
 * position pairs. Output comes in three forms: a tab line whose columns follow Header, an xmap
 * line, and one line per match whose columns follow MatchesHeader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Models
{
    [Serializable]
    public class MatchGroup : ICloneable
    {
        private readonly List<string> matchEnums = new List<string>();

        public long XMapId { get; set; }

        public long QryMapId
        {
            get;
            set;
        }

        public long RefMapId
        {
            get;
            set;
        }

        public double ImmutableQryStartPos { get; set; }

        public double ImmutableQryEndPos { get; set; }

        public double QryStartPos
        {
            get;
            set;
        }

        public double QryEndPos
        {
            get;
            set;
        }

        public double RefStartPos
        {
            get;
            set;
        }

        public double RefEndPos
        {
            get;
            set;
        }

        public double RefSize
        {
            get
            {
                return RefEndPos - RefStartPos;
            }
        }

        public string Orientation
        {
            get;
            set;
        }

        public short Allele { get; set; }

        public float Confidence { get; set; }

        public string HitEnum { get; set; }

        public double QryLen { get; set; }

        public double RefLen { get; set; }

        public int LabelChannel { get; set; }

        public string Alignment { get; set; }

        /// <summary>
        /// Query span over reference span, made positive by Math.Abs so reversed alignments give
        /// the same ratio. Example: query 1000 to 3000 against reference 2000 to 3000 gives 2.0. A
        /// zero-length reference span returns 1.0 instead of dividing by zero.
        /// </summary>
        public double QryToRefStretch
        {
            get
            {
                if (RefEndPos != RefStartPos)
                {
                    return Math.Abs((QryEndPos - QryStartPos) / (RefEndPos - RefStartPos));
                }
                return 1.0; //perfect 
            }
        }

        /// <summary>
        /// Expands the run-length string once and caches the result in matchEnums. Each
        /// digits-then-letter item is repeated: "3M1I2M" gives M, M, M, I, M, M. If the expansion
        /// yields nothing, the list stays empty and the parse runs again on the next read. After
        /// the first non-empty result, later changes to HitEnum are not reflected.
        /// </summary>
        public List<string> MatchEnums
        {
            get
            {
                if (matchEnums.Count == 0)
                {

                    //expand hitEnums to Cigar
                    Regex rgx1 = new Regex(@"\d+\D");
                    MatchCollection cigarItems = rgx1.Matches(HitEnum);

                    Regex rgx2 = new Regex(@"\d+");
                    Regex rgx3 = new Regex(@"\D");
                    foreach (var cigarItem in cigarItems)
                    {
                        int times = Int32.Parse(rgx2.Matches(cigarItem.ToString())[0].ToString());
                        string t = rgx3.Matches(cigarItem.ToString())[0].ToString();
                        for (int j = 0; j < times; j++)
                        {
                            matchEnums.Add(t);
                        }
                    }
                }
                return matchEnums;
            }
        }

        /// <summary>
        /// Builds a new list of new Pair objects on every read, so changing the returned pairs does
        /// not touch the matches.
        /// </summary>
        public List<Pair> MatchPositions
        {
            get
            {
                var matchesPairs = new List<Pair>();

                foreach (Match match in Matches.ToList())
                {
                    matchesPairs.Add(new Pair { QryPosition = match.QryLabelPosition, RefPosition = match.RefLabelPosition });
                }

                return matchesPairs;
            }
        }


        List<Match> matches;

        public List<Match> Matches
        {
            get
            {
                // The getter never returns null: an empty list is created when none is held,
                // including after null is assigned.
                return matches ?? (matches = new List<Match>());
            }
            set
            {
                matches = value;
            }
        }

        /// <summary>
        /// Export header
        /// </summary>
        public static string Header
        {
            get
            {
                return
                     "xMapId\tRefMapId\tAnchor_Start\tAnchor_End\tQryMapId\tQryStart\tQryEnd\tOrientation\tConfidence\tHitEnum";
            }
        }

        /// <summary>
        /// The hit column is the expanded MatchEnums joined without separators, so "2M1I" prints as
        /// "MMI".
        /// </summary>
        public override string ToString()
        {
            string hits = "";

            foreach (string t in MatchEnums)
            {
                hits += t;
            }

            return string.Format(
                "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}",
                XMapId, RefMapId, RefStartPos, RefEndPos, QryMapId, QryStartPos, QryEndPos, Orientation, Confidence, hits);
        }


        /// <summary>
        /// Example: with Orientation "-", QryStartPos 100 and QryEndPos 500, the line carries 500
        /// then 100; any value other than "+" takes the swapped branch. HitEnum is written in its
        /// compressed form.
        /// </summary>
        public string ToXmapLine()
        {
            // But in xmap Qry_Start always comes before Qry_End. OutMap signals orientation by
            // swapping the values of Qry_Start and Qry_End. The Orientation field is redundant
            return string.Format(
                "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}",
                XMapId, QryMapId, RefMapId, Orientation == "+" ? QryStartPos : QryEndPos, Orientation == "+" ? QryEndPos : QryStartPos, 
                RefStartPos, RefEndPos, Orientation, Confidence, HitEnum);
        }


        public static string MatchesHeader
        {
            get
            {
                return
                     "Index\txMapId\tRefMapId\tQryMapId\tRefLabelPosition\tQryLabelPosition";
            }
        }


        /// <summary>
        /// Each entry already ends in CR LF; columns match MatchesHeader without its Index column.
        /// </summary>
        public List<string> MatchToString()
        {
            var matchesText = new List<string>();

            foreach (Match match in Matches)
            {
                matchesText.Add(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\r\n", XMapId, RefMapId, QryMapId, match.RefLabelPosition, match.QryLabelPosition));
            }
            return matchesText;
        }

        /// <summary>
        /// Shallow Copy
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The copy shares the Matches list and the cached matchEnums list with the original,
            // so adding to one shows in the other.
            return MemberwiseClone();
        }
    }
}
