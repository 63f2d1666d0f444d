/*
 * Maps the column names of a tab-separated CMap header line to their positions so that rows can be
 * read by name. The constructor upper-cases each name and stores its index, and each property
 * looks up one fixed name the same way, so matching ignores case.
 */
using System;
using System.Collections.Generic;
namespace Models
{
    public class CmapHeaderIndex
    {
        public Dictionary<string, int> headerIndices;

        /// <summary>
        /// Leaves headerIndices null, so any property read throws until the map is built from a
        /// header.
        /// </summary>
        public CmapHeaderIndex() { }

        public CmapHeaderIndex(string headers)
        {
            char[] delimiters = new char[] { '\t' };
            // Empty fields from doubled tabs are dropped, so indices count only non-empty names.
            // Rows must be split the same way for the columns to line up.
            string[] arrheaders = headers.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

            headerIndices = new Dictionary<string, int>();
            for (int i = 0; i < arrheaders.Length; i++)
            {
                // A repeated column name makes Add throw.
                headerIndices.Add(arrheaders[i].ToUpper(), i);
            }
        }

        public int CMapId
        {
            // The first header name keeps its "#h " prefix, so "#h CMapId\tContigLength" maps "#H
            // CMAPID" to 0 and "CONTIGLENGTH" to 1. Reading a property whose column is missing
            // from the header throws KeyNotFoundException.
            get { return headerIndices["#h CMapId".ToUpper()]; }
        }

        public int ContigLength
        {
            get { return headerIndices["ContigLength".ToUpper()]; }
        }

        public int NumSites
        {
            get { return headerIndices["NumSites".ToUpper()]; }
        }

        public int SiteID
        {
            get { return headerIndices["SiteID".ToUpper()]; }
        }

        public int LabelChannel
        {
            get { return headerIndices["LabelChannel".ToUpper()]; }
        }

        public int Position
        {
            get { return headerIndices["Position".ToUpper()]; }
        }

        public int StdDev
        {
            get { return headerIndices["StdDev".ToUpper()]; }
        }

        public int Coverage
        { 
            get { return headerIndices["Coverage".ToUpper()]; }
        }

        public int Occurrence
        {
            get { return headerIndices["Occurrence".ToUpper()]; }
        }


        public int GmeanSNR
        {
            get { return headerIndices["GmeanSNR".ToUpper()]; }
        }

        public int lnSNRsd
        {
            get { return headerIndices["lnSNRsd".ToUpper()]; }
        }

        public int SNRCount
        {
            // Names containing spaces, such as "SNR count", stay whole because only tabs separate
            // columns.
            get { return headerIndices["SNR count".ToUpper()]; }
        }
        public int SNRDotDotDot
        {
            get { return headerIndices["SNR ...".ToUpper()]; }
        }

        public int HapSite
        {
            get { return headerIndices["HapSite".ToUpper()]; }
        }
    }
}
