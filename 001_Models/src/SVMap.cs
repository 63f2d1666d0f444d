/*
 * Parses an SMAP structural-variant file into SVModel records and keeps its comment header for
 * rewriting. ReadSVMapFile walks the lines in order until the first blank one. Comment lines feed
 * Comments and Header, and three of them name the companion reference, query and alignment files.
 * A version line and the "#h" column header set how later rows are read, and every other line
 * becomes a record unless its type is on a skip list. Kept records get a running per-type number
 * through setSVIndex, and UpdateHeader later reuses the collected Comments with new companion
 * paths.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Models
{
    public class SVMap
    {
        /// <summary>
        /// Holds every '#' line from the last read. LoadHeader resets it to empty, and UpdateHeader
        /// reads it.
        /// </summary>
        public StringBuilder Comments;
        public string QryCmapFile;
        public string RefCmapFile;
        public List<SVModel> SVModels = new List<SVModel>();
        public string XmapFile;
        /// <summary>
        /// Never cleared: LoadHeader and each read append to it, so calling both, or loading twice,
        /// repeats lines.
        /// </summary>
        public StringBuilder Header = new StringBuilder();

        /// <summary>
        /// Per-type counters start at 1 and live on the instance, so a second Load continues
        /// numbering where the first stopped.
        /// </summary>
        private int insertionIndex = 1;
        private int deletionIndex = 1;
        private int translocationIndex = 1;
        private int inversionIndex = 1;

        /// <summary>
        /// When the file is missing, returns 0 and leaves the records unchanged. After a failed
        /// parse the list is empty and 0 is returned.
        /// </summary>
        public int Load(string filename)
        {
            if (!File.Exists(filename))
                return 0;

            SVModels = ReadSVMapFile(filename).ToList();
            return SVModels.Count;
        }

        /// <summary>
        /// Scans only up to the first blank line and returns the text after the first tab of the
        /// version line, trimmed. Returns an empty string when no version line is found.
        /// </summary>
        public static string Version(string smapFile)
        {
            using (TextReader tr = File.OpenText(smapFile))
            {
                while (tr.Peek() > 0)
                {
                    var line = tr.ReadLine();
                    if (string.IsNullOrEmpty(line))
                        break;
                    if (line.Contains("# SMAP File Version"))
                        return line.Substring(line.IndexOf("\t") + 1).Trim();
                }
            }
            return "";
        }

        /// <summary>
        /// Appends every '#' line before the first blank line to Header and returns all of Header,
        /// including anything added earlier.
        /// </summary>
        public string LoadHeader(string smapFile)
        {
            Comments = new StringBuilder();
            using (TextReader tr = File.OpenText(smapFile))
            {
                while (tr.Peek() > 0)
                {
                    var line = tr.ReadLine();
                    if (string.IsNullOrEmpty(line))
                        break;
                    if (line[0] == '#')
                        Header.AppendLine(line);
                }
            }
            return Header.ToString();
        }

        private IEnumerable<SVModel> ReadSVMapFile(string smapFile)
        {
            var svModels = new List<SVModel>();

            SVModel svModel;

            // Used when the file has no version line. This value is not below 0.4, so inversions
            // and translocations are kept.
            var svMapVersion = "0.4";
            var path = new FileInfo(smapFile).DirectoryName;
            // Rows are split on tabs and spaces with empty fields removed, while the header is
            // split on tabs only. A data field containing a space would therefore shift all later
            // columns.
            char[] delimiters = {'\t', ' '};
            Comments = new StringBuilder();
            // This object has no dictionary until the "#h SmapEntryID" line arrives. A data row
            // before that line throws, and the catch then empties the result.
            var headerIndex = new SVMapHeaderIndex();

            try
            {
                using (TextReader tr = File.OpenText(smapFile))
                {
                    while (tr.Peek() > 0)
                    {
                        var line = tr.ReadLine();
                        // Reading stops at the first empty line, and anything after it is ignored.
                        if (string.IsNullOrEmpty(line))
                            break;
                        svModel = new SVModel();
                        if (line[0] == '#')
                            Comments.AppendLine(line);
                        if (line.Contains("# hostname") || line.Contains("# $") || line.Contains("# CompileDir") ||
                            line.Contains("$Header") || line.Contains("# FLAGS") || line.Contains("# SMAP File") ||
                            line.Contains("# Smap"))
                        {
                            Header.AppendLine(line);
                        }
                        if (line.Contains("# Reference Maps From:"))
                        {
                            // Only the file name is kept, resolved next to the SMAP file: "#
                            // Reference Maps From:\t/other/dir/ref.cmap" read from a file in /data
                            // gives /data/ref.cmap.
                            RefCmapFile = line.Substring(line.IndexOf("\t") + 1).Trim();
                            RefCmapFile = Path.GetFullPath(Path.Combine(path, new FileInfo(RefCmapFile).Name));
                        }
                        else if (line.Contains("# Query Maps From:"))
                        {
                            QryCmapFile = line.Substring(line.IndexOf("\t") + 1).Trim();
                            QryCmapFile = Path.GetFullPath(Path.Combine(path, new FileInfo(QryCmapFile).Name));
                        }
                        else if (line.Contains("# Xmap Entries From:"))
                        {
                            XmapFile = line.Substring(line.IndexOf("\t") + 1).Trim();
                            XmapFile = Path.GetFullPath(Path.Combine(path, new FileInfo(XmapFile).Name));
                        }
                        else
                        {
                            if (line.Contains("# SMAP File Version"))
                                svMapVersion = line.Substring(line.IndexOf("\t") + 1).Trim();
                            if (line.Contains("#h SmapEntryID"))
                                headerIndex = new SVMapHeaderIndex(line);
                            // A line of only whitespace also ends the read.
                            if (line[0] != '#')
                            {
                                if (string.IsNullOrEmpty(line.Trim()))
                                    break;
                                var values = line.Split(delimiters);
                                values = values.Where(i => i.Length > 0).ToArray();
                                svModel.Type = values[headerIndex.Type];
                                // These types are skipped before any numeric field is parsed, so
                                // they never get a number or appear in the result.
                                if (svModel.Type == "complex" ||
                                    svModel.Type == "end" ||
                                    svModel.Type == "inversion_repeat" ||
                                    svModel.Type.Contains("_duplicate") ||
                                    svModel.Type.Contains("_overlap") ||
                                    svModel.Type.Contains("_tiny") ||
                                    svModel.Type.Contains("trans_repeat") ||
                                    svModel.Type.Contains("nbaseerror") ||
                                    IgnorePre04TranslocationInversion(svMapVersion, svModel.Type)
                                    )
                                    continue;
                                svModel.SmapEntryID = Convert.ToInt32(values[headerIndex.SmapEntryID]);
                                svModel.QryContigID = Convert.ToInt64(values[headerIndex.QryContigID]);
                                svModel.RefcontigID1 = Convert.ToInt64(values[headerIndex.RefcontigID1]);
                                svModel.RefcontigID2 = Convert.ToInt64(values[headerIndex.RefcontigID2]);
                                svModel.QryStartPos = Convert.ToDouble(values[headerIndex.QryStartPos], CultureInfo.InvariantCulture);
                                svModel.QryEndPos = Convert.ToDouble(values[headerIndex.QryEndPos], CultureInfo.InvariantCulture);
                                svModel.RefStartPos = Convert.ToDouble(values[headerIndex.RefStartPos], CultureInfo.InvariantCulture);
                                svModel.RefEndPos = Convert.ToDouble(values[headerIndex.RefEndPos], CultureInfo.InvariantCulture);
                                // Size is the query span minus the reference span. Query
                                // 1000..6000 and reference 2000..4000 give 5000 - 2000 = 3000, so
                                // a positive size means the query is longer.
                                svModel.Size = svModel.QryEndPos - svModel.QryStartPos -
                                               (svModel.RefEndPos - svModel.RefStartPos);
                                float fResult;
                                // A confidence that does not parse becomes 0 instead of failing
                                // the row.
                                svModel.Confidence = (float.TryParse(values[headerIndex.Confidence], NumberStyles.Float, CultureInfo.InvariantCulture, out fResult)
                                    ? fResult
                                    : 0);
                                svModel.XmapID1 = Convert.ToInt32(values[headerIndex.XmapID1]);
                                svModel.XmapID2 = Convert.ToInt32(values[headerIndex.XmapID2]);
                                // Version "0.2" files lack these columns, so LinkID and the four
                                // index fields stay 0. Later versions read them, with LinkID set
                                // to -1 when its column is absent.
                                if (svMapVersion != "0.2")
                                {
                                    svModel.LinkID = headerIndex.LinkID == -1
                                        ? -1
                                        : Convert.ToInt32(values[headerIndex.LinkID]);
                                    svModel.QryStartIdx = Convert.ToInt32(values[headerIndex.QryStartIdx]);
                                    svModel.QryEndIdx = Convert.ToInt32(values[headerIndex.QryEndIdx]);
                                    svModel.RefStartIdx = Convert.ToInt32(values[headerIndex.RefStartIdx]);
                                    svModel.RefEndIdx = Convert.ToInt32(values[headerIndex.RefEndIdx]);
                                }
                                svModels.Add(svModel);
                                // Called after Add, so the model itself is already in the list
                                // when inversions look for links.
                                setSVIndex(svModels, svModel);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure discards every record, so the load succeeds fully or returns
                // nothing.
                MessageBox.Show(e.ToString());
                svModels.Clear();
            }
            return svModels;
        }

        /// <summary>
        /// Returns true for every type when the version does not parse, which drops all rows. With
        /// "0.3", only inversion and translocation types are dropped. With "0.4", the float 0.4f
        /// widened to double is not below .4, so nothing is dropped.
        /// </summary>
        private bool IgnorePre04TranslocationInversion(string svMapVersion, string type)
        {
            float result;
            if(!float.TryParse(svMapVersion, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                return true;
            return result < .4 && (type.Contains("inversion") || type.Contains("translocation"));
        }

        /// <summary>
        /// The substring tests run in this order, so a type containing both "insertion" and
        /// "deletion" counts as an insertion. An inversion stays unnumbered when some loaded
        /// record's LinkID equals its SmapEntryID. For example, with entry 5 linked to 6 and entry
        /// 6 linked to 5, entry 5 gets the next number and entry 6 gets none. Types matching none
        /// of the four keep a null Index.
        /// </summary>
        private void setSVIndex(List<SVModel> svModels, SVModel svModel)
        {       
            if (svModel.Type.Contains("insertion"))
            {
                svModel.Index = (insertionIndex++).ToString();
            }
            else if (svModel.Type.Contains("deletion"))
            {
                svModel.Index = (deletionIndex++).ToString();
            }
            else if (svModel.Type.Contains("translocation"))
            {
                svModel.Index = (translocationIndex++).ToString();
            }
            else if (svModel.Type.Contains("inversion") && !svModels.Exists(s => s.LinkID == svModel.SmapEntryID))
            {
                svModel.Index = (inversionIndex++).ToString();
            }
        }

        /// <summary>
        /// Each record writes its own column header line, so the header repeats before every
        /// record.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var svModel in SVModels)
                sb.AppendLine(svModel.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// Rewrites the three source lines in the collected comments with the given paths, keeps
        /// other lines as they were and drops blank lines. Comments is null until a read or
        /// LoadHeader sets it, and after LoadHeader alone it is empty, so the result is empty too.
        /// </summary>
        public string UpdateHeader(string refFile, string qryFile, string xmapFile)
        {
            var lines = Comments.ToString().Split(new[] { "\r\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);  
            var sb = new StringBuilder();
            foreach (var line in lines)
            {
                var newLine = line;
                if (line.Contains("Reference Maps From"))
                    newLine = "# Reference Maps From:\t" + refFile;
                if (line.Contains("Query Maps From"))
                    newLine = "# Query Maps From:\t" + qryFile;
                if (line.Contains("Xmap Entries From"))
                    newLine = "# Xmap Entries From:\t" + xmapFile;
                sb.AppendLine(newLine);
            }
            return sb.ToString();
        }
    }

    public class SVModel
    {
        /// <summary>
        /// Backing field only. The getter recomputes the value from Type each time, so a value set
        /// here is not what the getter returns.
        /// </summary>
        private string superType;
        
        public string Index { get; set; }

        public Int32 SmapEntryID { get; set; }

        public Int64 QryContigID { get; set; }

        public Int64 RefcontigID1 { get; set; }

        public Int64 RefcontigID2 { get; set; }

        public double QryStartPos { get; set; }

        public double QryEndPos { get; set; }

        public double Size { get; set; }

        public double RefStartPos { get; set; }

        public double RefEndPos { get; set; }

        public float Confidence { get; set; }

        public string Type { get; set; }

        public string SuperType
        {
            get {
                // Takes the first run of letters in Type and title-cases it with en-US rules:
                // "deletion_nbase" gives "Deletion". A leading word containing "translocation"
                // gives "Putative_Translocation", and a null Type throws.
                var re = new Regex("([A-Za-z]+)_*");
                string superTypeTemp = re.Match(Type).Groups[1].Value;
                TextInfo textInfo = new CultureInfo("en-US", false).TextInfo;
                superType = superTypeTemp.Contains("translocation") ? "Putative_Translocation" : textInfo.ToTitleCase(superTypeTemp);
                return superType;
            }
            set { this.superType = value; }
        }

        public Int32 XmapID1 { get; set; }

        public Int32 XmapID2 { get; set; }

        public Int32 LinkID { get; set; }

        public Int32 QryStartIdx { get; set; }

        public Int32 QryEndIdx { get; set; }

        public Int32 RefStartIdx { get; set; }

        public Int32 RefEndIdx { get; set; }

        /// <summary>
        /// Compares six identifying fields and ignores positions, confidence and type. It is an
        /// overload taking SVModel rather than an override, so it runs only where called directly
        /// with an SVModel argument.
        /// </summary>
        public bool Equals(SVModel sv)
        {
            return SmapEntryID == sv.SmapEntryID && QryContigID == sv.QryContigID && RefcontigID1 == sv.RefcontigID1 &&
                   RefcontigID2 == sv.RefcontigID2 && RefStartIdx == sv.RefStartIdx && RefEndIdx == sv.RefEndIdx;
        }

        /// <summary>
        /// Produces two lines, a column header and then the values. Numbers are formatted with the
        /// current culture.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("SmapEntryID\tQryContigID\tRefcontigID1\tRefcontigID2\tQryStartPos\tQryEndPos\tRefStartPos\tRefEndPos\tConfidence\tType\tXmapID1\tXmapID2");
            sb.AppendLine(SmapEntryID + "\t" + QryContigID + "\t" + RefcontigID1 + "\t" + RefcontigID2 + "\t" + QryStartPos + "\t" + QryEndPos + "\t" + RefStartPos + "\t" + RefEndPos + "\t" + Confidence + "\t" + Type + "\t" + XmapID1 + "\t" + XmapID2);
            return sb.ToString();
        }
    }
}
