/*
 * Maps the column names of the SMAP "#h" header line to positions so that SVMap can read each
 * field by name. Names are upper-cased both when stored and when looked up, so matching ignores
 * case. Every column is required except LinkID, which reads as -1 when absent.
 */
using System;
using System.Collections.Generic;
namespace Models
{
    public class SVMapHeaderIndex
    {
        public Dictionary<string, int> headerIndices;

        /// <summary>
        /// Builds no dictionary. SVMap holds one of these before the header line arrives, and any
        /// property read on it throws.
        /// </summary>
        public SVMapHeaderIndex() { }

        public SVMapHeaderIndex(string headers)
        {
            char[] delimiters = new char[] { '\t' };

            // Empty fields are removed, so positions count only non-empty names.
            string[] arrheaders = headers.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            headerIndices = new Dictionary<string, int>();

            for (int i = 0; i < arrheaders.Length; i++)
            {
                // A duplicated column name makes the constructor throw.
                headerIndices.Add(arrheaders[i].ToUpper(), i);
            }
        }

        public int SmapEntryID
        {
            // The first name keeps its "#h " prefix: in "#h SmapEntryID\tQryContigID", the entry
            // id is column 0 and the contig id is column 1.
            get { return headerIndices["#h SmapEntryID".ToUpper()]; }
        }

        public int QryContigID
        {
            get { return headerIndices["QryContigID".ToUpper()]; }
        }

        public int RefcontigID1
        {
            get { return headerIndices["RefcontigID1".ToUpper()]; }
        }

        public int RefcontigID2
        {
            get { return headerIndices["RefcontigID2".ToUpper()]; }
        }

        public int QryStartPos
        {
            get { return headerIndices["QryStartPos".ToUpper()]; }
        }

        public int QryEndPos
        {
            get { return headerIndices["QryEndPos".ToUpper()]; }
        }

        public int RefStartPos
        {
            get { return headerIndices["RefStartPos".ToUpper()]; }
        }

        public int RefEndPos
        {
            get { return headerIndices["RefEndPos".ToUpper()]; }
        }

        public int Confidence
        {
            get { return headerIndices["Confidence".ToUpper()]; }
        }

        public int Type
        {
            get { return headerIndices["Type".ToUpper()]; }
        }

        public int XmapID1
        {
            get { return headerIndices["XmapID1".ToUpper()]; }
        }

        public int XmapID2
        {
            get { return headerIndices["XmapID2".ToUpper()]; }
        }

        public int LinkID
        {
            // Optional column: files without it yield -1, which SVMap stores as the LinkID.
            get { return (headerIndices.ContainsKey("LinkID".ToUpper()) ? headerIndices["LinkID".ToUpper()] : -1); }
        }

        public int QryStartIdx
        {
            // Reading a required name that is missing throws KeyNotFoundException.
            get { return headerIndices["QryStartIdx".ToUpper()]; }
        }

        public int QryEndIdx
        {
            get { return headerIndices["QryEndIdx".ToUpper()]; }
        }

        public int RefStartIdx
        {
            get { return headerIndices["RefStartIdx".ToUpper()]; }
        }

        public int RefEndIdx
        {
            get { return headerIndices["RefEndIdx".ToUpper()]; }
        }
    }
}
