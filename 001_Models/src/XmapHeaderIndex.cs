/*
 * Maps the column names of an XMAP "#h" header line to their positions so that rows can be read by
 * name. The constructor upper-cases each tab-separated name and records its index, and every
 * property looks up one fixed name the same way. Case therefore does not matter, and reading the
 * property for an absent column throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
namespace Models
{
    public class XmapHeaderIndex
    {
        public Dictionary<string, int> headerIndices;

        /// <summary>
        /// Leaves headerIndices null, so any property read throws until the map is built from a
        /// header.
        /// </summary>
        public XmapHeaderIndex() { }

        public XmapHeaderIndex(string headers)
        {
            char[] delimiters = new char[] { '\t' };

            // Dropping empty fields keeps indices aligned only with rows that are split the same
            // way.
            string[] arrheaders = headers.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            headerIndices = new Dictionary<string, int>();

            for (int i = 0; i < arrheaders.Length; i++)
            {
                // A repeated column name makes Add throw.
                headerIndices.Add(arrheaders[i].ToUpper(), i);
            }
        }

        public Int32 XmapEntryID
        {
            // "#h XmapEntryID\tQryContigID\tRefContigID" maps the entry id to 0, the query contig
            // to 1 and the reference contig to 2.
            get { return headerIndices["#h XmapEntryID".ToUpper()]; }
        }

        public Int32 QryContigID
        {
            get { return headerIndices["QryContigID".ToUpper()]; }
        }

        public Int32 RefContigID
        {
            get { return headerIndices["RefContigID".ToUpper()]; }
        }

        public Int32 QryStartPos
        {
            get { return headerIndices["QryStartPos".ToUpper()]; }
        }

        public Int32 QryEndPos
        {
            get { return headerIndices["QryEndPos".ToUpper()]; }
        }

        public Int32 RefStartPos
        {
            get { return headerIndices["RefStartPos".ToUpper()]; }
        }

        public Int32 RefEndPos
        {
            get { return headerIndices["RefEndPos".ToUpper()]; }
        }

        public Int32 Orientation
        {
            get { return headerIndices["Orientation".ToUpper()]; }
        }

        public Int32 Confidence
        {
            get { return headerIndices["Confidence".ToUpper()]; }
        }

        public Int32 HitEnum
        {
            get { return headerIndices["HitEnum".ToUpper()]; }
        }

        public Int32 Allele
        {
            get { return headerIndices["Allele".ToUpper()]; }
        }

        public Int32 QryLen
        {
            get { return headerIndices["QryLen".ToUpper()]; }
        }

        public Int32 RefLen
        {
            get { return headerIndices["RefLen".ToUpper()]; }
        }

        public Int32 LabelChannel
        {
            get { return headerIndices["LabelChannel".ToUpper()]; }
        }

        public int Alignment
        {
            get { return headerIndices["Alignment".ToUpper()]; }
        }
    }
}
