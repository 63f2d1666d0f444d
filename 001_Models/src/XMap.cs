/*
 * Reads an alignment file made of '#' header lines and tab- or space-separated rows. Each row
 * becomes a MatchGroup, and the header's reference, query and smap paths are resolved against the
 * file's folder; encrypted input is decrypted to a copy that is deleted after reading. Load fills
 * UnFilteredMatchGroups and appends clones to MatchGroups, which are the lists the filters,
 * SortedMatchgroups, the writers and SwapQryAnchor use. FindHitPairs walks each group's HitEnum to
 * pair labels of a query and a reference CMap. The static and instance helpers rewrite header
 * lines of files on disk. An "Expiration:" date in the past stops reading at that line.
 */
#region Using Directives

using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using Utility;
using System.Text.RegularExpressions;

#endregion

namespace Models
{
  /// <summary>
  /// Holds the state of one loaded alignment file. Reading methods overwrite the paths and Comments
  /// but append to Header, SMapFiles and MatchGroups, so reusing an instance for a second file
  /// mixes the results.
  /// </summary>
  [Serializable]
  public class XMap
    {
        #region Private Fields 

        /// <summary>
        /// Set by Load to the resolved query path before any swap. SwapQryAnchor(false) restores
        /// QryCmapFile from it, so Load has to run first or the path becomes null.
        /// </summary>
        private string unswappedQryCmapFile;
        private string unswappedRefCmapFile;
        #endregion 

        #region Public Fields 
        /// <summary>
        /// Set by ReadXMapFile to the path it was given, before any decryption, so it names the
        /// original file and not the decrypted copy.
        /// </summary>
        public string FileName;

        /// <summary>
        /// Selected header lines from every read of this instance. It is never cleared, so a second
        /// read appends a second copy of those lines.
        /// </summary>
        public StringBuilder Header = new StringBuilder();

        /// <summary>
        /// Every line starting with '#' from the last read, replaced on each read. WriteXmap and
        /// UpdateHeader call ToString on it, so they need a read first.
        /// </summary>
        public StringBuilder Comments;
        /// <summary>
        /// True when the parsed "Expiration:" date is before today. In that case reading stopped at
        /// that line and no later rows were taken.
        /// </summary>
        public bool Expired { get; set; }
        public bool Encrypted { get; set; }
        /// <summary>
        /// Resolved path of the query map file. SwapQryAnchor exchanges it with RefCmapFile.
        /// </summary>
        public string QryCmapFile;

        public string RefCmapFile;

        /// <summary>
        /// Filled by Load with Clone results of UnFilteredMatchGroups. SortedMatchgroups, ToString,
        /// ToXmapText and typically SwapQryAnchor work on this list, whereas WriteXmap writes
        /// UnFilteredMatchGroups.
        /// </summary>
        public List<MatchGroup> MatchGroups = new List<MatchGroup>();

        /// <summary>
        /// Resolved smap paths that exist on disk. A new path is skipped when an existing entry
        /// contains it as a substring.
        /// </summary>
        public List<string> SMapFiles = new List<string>();

        public DateTime Expiration;

        /// <summary>
        /// Rows as parsed by the last Load, after its confidence and chimeric filters. The first
        /// FilterMatchgroups overload and WriteXmap read this list.
        /// </summary>
        public List<MatchGroup> UnFilteredMatchGroups = new List<MatchGroup>();

        #endregion 

        #region Private Fields 

        List<MatchGroup> rawMatchgroups = new List<MatchGroup>();
        #endregion 
        #region Public Methods 
        /// <summary>
        /// Reads only the header of the alignment file to learn the reference path, then reads that
        /// CMap's header and reports whether it lists any bed files.
        /// </summary>
        public static bool BedExists(string xmap1)
        {
            XMap xmap = new XMap();
            xmap.LoadXMapFileHeader(xmap1);
            var cmap = new CMap();
            cmap.LoadCMapFileHeader(xmap.RefCmapFile);
            return cmap.BedFiles.Any();
        }

        /// <summary>
        /// Returns 0 without touching any list when the file is missing. Otherwise it replaces
        /// UnFilteredMatchGroups but adds to MatchGroups, so the count returned includes groups
        /// from earlier Loads on this instance.
        /// </summary>
        public int Load(string filename, float confidence = 0f, bool allowChimeric = false)
        {
            if (!File.Exists(filename))
            {
                return 0;
            }

            UnFilteredMatchGroups = ReadXMapFile(filename, confidence, allowChimeric).ToList();

            // Saves the paths as read, before any swap, so that SwapQryAnchor(false) can put them
            // back.
            unswappedRefCmapFile = RefCmapFile;
            unswappedQryCmapFile = QryCmapFile;

            foreach (var mg in UnFilteredMatchGroups)
                MatchGroups.Add((MatchGroup)mg.Clone());

            return MatchGroups.Count;
        }

        /// <summary>
        /// Returns the path unchanged if it already contains "_contig", or if its rows span zero or
        /// several reference ids. When all rows share one reference id, for example 7, the file is
        /// copied over "Analyst_contig7.xmap" in the same folder and that path is returned. The
        /// read also sets FileName, Comments and Header on this instance.
        /// </summary>
        public string ExtractSingleContigN(string xmapFile)
        {
            if (xmapFile.Contains("_contig"))
                return xmapFile;

            var matchgroups = ReadXMapFile(xmapFile, 0f, false).ToList();
            var matchgroupids = matchgroups.Select(mg => mg.RefMapId).Distinct().ToList();

            long n = 0;
            // Every row is counted here, because ReadXMapFile is called with confidence 0 and
            // allowChimeric false and so keeps rows of any confidence. An empty file yields no ids
            // and falls to the else branch.
            if (matchgroupids.Count == 1)
                n = matchgroupids.FirstOrDefault();
            else
                return xmapFile;

            var newFile = string.Format("Analyst_contig{0}.xmap", n);
            var fileDir = Path.GetDirectoryName(xmapFile);
            var newFilePath = Path.Combine(fileDir, newFile);
            // Overwrites an earlier copy with the same name.
            File.Copy(xmapFile, newFilePath, true);
            return newFilePath;
        }

        /// <param name="confidence">a confidence greater than or equal to this parameter to be included in the list</param>
        /// <param name="start">match group start position has to be in between the start and end paramter</param>
        /// <param name="end">match group end position has to be in between the start and end paramter</param>
        /// <param name="refId">RefMapId must be equal to this parameter or its value is 0</param>
        public List<MatchGroup> FilterMatchgroups(float confidence, double start, double end, long refId = 0, List<long> layoutRefIds = null)
        {
            // An entry passes the position test when its reference start lies in [start, end], its
            // end lies in [start, end], or it spans the whole window, such as 100..900 against
            // 200..300.
            if (refId != 0)
                if (confidence != 0)
                    return UnFilteredMatchGroups.Where(mg => mg.RefMapId == refId && mg.Confidence >= confidence &&
                                                             (mg.RefStartPos >= start && mg.RefStartPos <= end
                                                              || mg.RefEndPos >= start && mg.RefEndPos <= end
                                                              || mg.RefStartPos <= start && end <= mg.RefEndPos)).
                        ToList();
                else  // if (refId != 0 && confidence == 0)
                    return UnFilteredMatchGroups.Where(mg => mg.RefMapId == refId &&
                                                             (mg.RefStartPos >= start && mg.RefStartPos <= end
                                                              || mg.RefEndPos >= start && mg.RefEndPos <= end
                                                              || mg.RefStartPos <= start && end <= mg.RefEndPos)).
                        ToList();

            // Reached only when refId is 0, so layoutRefIds affects the result only in that case.
            // A confidence of 0 removes the confidence test instead of requiring >= 0. Example:
            // confidence 10, layoutRefIds {1, 2}, window 0..500 keeps a row on reference 1 with
            // confidence 12 at 450..800, because its start is inside the window, and drops any row
            // on reference 3.
            if (confidence != 0)
                if (layoutRefIds == null || layoutRefIds.Count <= 0)
                     return UnFilteredMatchGroups.Where(
                         mg => mg.Confidence >= confidence
                               && (mg.RefStartPos >= start && mg.RefStartPos <= end
                                   || mg.RefEndPos >= start && mg.RefEndPos <= end
                                   || mg.RefStartPos <= start && end <= mg.RefEndPos)).
                         ToList();
                else // if (confidence != 0 && layoutRefIds has items)
                     return
                           UnFilteredMatchGroups.Where(
                                                       mg => mg.Confidence >= confidence && layoutRefIds.Contains(mg.RefMapId)
                                                             && (mg.RefStartPos >= start && mg.RefStartPos <= end
                                                                 || mg.RefEndPos >= start && mg.RefEndPos <= end
                                                                 || mg.RefStartPos <= start && end <= mg.RefEndPos)).ToList();
            else // confidence == 0
                if (layoutRefIds == null || layoutRefIds.Count <= 0)
                return UnFilteredMatchGroups.Where(mg =>
                                                       (mg.RefStartPos >= start && mg.RefStartPos <= end
                                                        || mg.RefEndPos >= start && mg.RefEndPos <= end
                                                        || mg.RefStartPos <= start && end <= mg.RefEndPos)
                    ).ToList();
            else  // if (confidence == 0 && layoutRefIds has items) 
                return UnFilteredMatchGroups.Where(
                                                   mg => layoutRefIds.Contains(mg.RefMapId)
                                                         && (mg.RefStartPos >= start && mg.RefStartPos <= end
                                                             || mg.RefEndPos >= start && mg.RefEndPos <= end
                                                             || mg.RefStartPos <= start && end <= mg.RefEndPos)
                    ).ToList();
            

        }

        /// <summary>
        /// Uses the same tests as the overload above but on a caller-supplied list. Here refId is
        /// tested with &gt; 0, so a negative refId is ignored, whereas the other overload would
        /// filter on it.
        /// </summary>
        public List<MatchGroup> FilterMatchgroups(List<MatchGroup> matchgroups, float confidence, double start, double end, 
            long refId = 0, List<long> layoutAnchorIds = null)
        {
            if (refId > 0) // got a reference ID
                if (confidence != 0) // got confidence
                    return
                        matchgroups.Where(mg => mg.RefMapId == refId && mg.Confidence >= confidence &&
                                                (mg.RefStartPos >= start && mg.RefStartPos <= end
                                                 || mg.RefEndPos >= start && mg.RefEndPos <= end
                                                 || mg.RefStartPos <= start && end <= mg.RefEndPos)).ToList();
                else // no confidence
                    return matchgroups.Where(mg => mg.RefMapId == refId &&
                                                (mg.RefStartPos >= start && mg.RefStartPos <= end
                                                 || mg.RefEndPos >= start && mg.RefEndPos <= end
                                                 || mg.RefStartPos <= start && end <= mg.RefEndPos)).ToList();
            else // did NOT get a reference id
                if (confidence != 0) // got confidence
                if (layoutAnchorIds == null || layoutAnchorIds.Count <= 0) // did not get anchor IDs
                    return matchgroups.Where(
                        mg => mg.Confidence >= confidence
                           && (mg.RefStartPos >= start && mg.RefStartPos <= end
                               || mg.RefEndPos >= start && mg.RefEndPos <= end
                               || mg.RefStartPos <= start && end <= mg.RefEndPos)).ToList();
                else // got anchor IDs
                    return matchgroups.Where(mg => mg.Confidence >= confidence && layoutAnchorIds.Contains(mg.RefMapId)
                           && (mg.RefStartPos >= start && mg.RefStartPos <= end
                              || mg.RefEndPos >= start && mg.RefEndPos <= end
                              || mg.RefStartPos <= start && end <= mg.RefEndPos)).ToList();
            else // no confidence
                if (layoutAnchorIds == null || layoutAnchorIds.Count <= 0) // did not get anchor IDs
                    return matchgroups.Where(
                        mg =>
                        (mg.RefStartPos >= start && mg.RefStartPos <= end
                         || mg.RefEndPos >= start && mg.RefEndPos <= end
                         || mg.RefStartPos <= start && end <= mg.RefEndPos)
                        ).ToList();
                else // got anchor IDs
                    return
                        matchgroups.Where(mg => layoutAnchorIds.Contains(mg.RefMapId)
                           && (mg.RefStartPos >= start && mg.RefStartPos <= end
                              || mg.RefEndPos >= start && mg.RefEndPos <= end
                              || mg.RefStartPos <= start && end <= mg.RefEndPos)).ToList();
        }

        /// <summary>
        /// Returns a fully built List, not a lazy sequence. Reading stops at the first empty line,
        /// at a whitespace-only row, or at an "Expiration:" line with a past date. Any exception,
        /// such as a malformed number or a missing column, is shown in a message box, and the rows
        /// parsed so far are still returned.
        /// </summary>
        public IEnumerable<MatchGroup> ReadXMapFile(string xmapFilename, float confidence, bool allowChimeric)
        {
            FileName = xmapFilename;
            // When encrypted, xmapFilename is replaced by the decrypted copy's path. From then on
            // every use, including the folder used for relative paths and the deletion at the end,
            // refers to that copy.
            Encrypted = Crypto.IsEncrypted(xmapFilename);
            if (Encrypted)
            {
                xmapFilename = Crypto.Decrypt(xmapFilename);
            }
            List<MatchGroup> Matchgroups = new List<MatchGroup>();
            string xmapcontigdir = new FileInfo(xmapFilename).DirectoryName;
            // Splitting on single characters leaves empty pieces between runs of tabs or spaces;
            // these are removed after the split.
            char[] delimiters = new char[] { '\t', ' ' };
            Comments = new StringBuilder();
            // Rows that come before the "#h XmapEntryID" line are parsed with this default column
            // mapping.
            XmapHeaderIndex headerIndex = new XmapHeaderIndex();
            try
            {
                using (TextReader tr = File.OpenText(xmapFilename))
                {
                    while (tr.Peek() > 0)
                    {
                        var line = tr.ReadLine();
                        // A blank line ends the file for this reader, and any rows after it are
                        // ignored.
                        if (string.IsNullOrEmpty(line))
                            break;
                        MatchGroup mg = new MatchGroup();
                        if (line[0] == '#')
                            Comments.AppendLine(line);

                        // These lines also go into Comments. LoadXMapFileHeader uses a shorter
                        // list that leaves out "# hostname" and "$Header".
                        if (line.Contains("# hostname") ||
                            line.Contains("# $") ||
                            line.Contains("# CompileDir") ||
                            line.Contains("$Header") ||
                            line.Contains("# FLAGS") ||
                            line.Contains("# XMAP File")
                            )
                        {
                            Header.AppendLine(line);
                        }
                        if (line.Contains("# Reference Maps From:"))
                        {
                            // Takes the text after the first tab. With no tab, IndexOf returns -1,
                            // so the whole line is used. For example, "# Reference Maps
                            // From:\t/data/a.cmap" gives "/data/a.cmap".
                            RefCmapFile = line.Substring(line.IndexOf("\t") + 1).Trim();
                            // A path longer than 260 characters or one that does not exist is
                            // replaced by its file name, or its relative path, in the alignment
                            // file's folder. An existing path can still be overridden by a
                            // "<name>_r.cmap" file that sits next to the alignment file.
                            if (RefCmapFile.Length > 260 || !new FileInfo(RefCmapFile).Exists)
                            {
                                // A name with ".." is kept whole so that its relative path is
                                // combined with the folder, and GetFullPath then resolves the
                                // "..". For example, a missing "/old/run/a.cmap" becomes
                                // "<folder>/a.cmap". Unlike LoadXMapFileHeader, the result is not
                                // checked for existence again here.
                                var filename = RefCmapFile.Contains("..") ?
                                    RefCmapFile :
                                    (RefCmapFile.Length > 260 ? (Path.GetFileNameWithoutExtension(RefCmapFile) + ".cmap"):
                                    new FileInfo(RefCmapFile).Name);

                                RefCmapFile = Path.GetFullPath(Path.Combine(xmapcontigdir, filename));
                            }
                            else
                            {
                                var xmapname = Path.GetFileNameWithoutExtension(xmapFilename);
                                var xmapRefFile = Path.GetFullPath(Path.Combine(xmapcontigdir, xmapname + "_r.cmap"));
                                if (File.Exists(xmapRefFile))
                                    RefCmapFile = xmapRefFile;
                            }
                        }
                        else if (line.Contains("# Query Maps From:"))
                        {
                            // Same resolution as the reference path. An existing path is
                            // overridden by "<name>_q.cmap" when that file sits next to the file
                            // being read.
                            QryCmapFile = line.Substring(line.IndexOf("\t") + 1).Trim();
                            if (QryCmapFile.Length > 260 || !new FileInfo(QryCmapFile).Exists)
                            {
                                var filename = QryCmapFile.Contains("..") ?
                                    QryCmapFile :
                                    (QryCmapFile.Length > 260 ? (Path.GetFileNameWithoutExtension(QryCmapFile) + ".cmap") :
                                    new FileInfo(QryCmapFile).Name);

                                QryCmapFile = Path.GetFullPath(Path.Combine(xmapcontigdir, filename));
                            }
                            else
                            {
                                var xmapname = Path.GetFileNameWithoutExtension(xmapFilename);
                                var xmapQryFile = Path.GetFullPath(Path.Combine(xmapcontigdir, xmapname + "_q.cmap"));
                                if(File.Exists(xmapQryFile))
                                    QryCmapFile = xmapQryFile;
                            }
                        }
                        else
                        {
                            // Matches any line containing "# Smap Entries", which is broader than
                            // the "# Smap Entries From:" prefix that LoadXMapFileHeader and the
                            // append methods use.
                            if (line.Contains("# Smap Entries"))
                            {
                                var sMapFile = line.Substring(line.IndexOf("\t") + 1).Trim();
                                var filename = sMapFile.Contains("..") ? sMapFile : (new FileInfo(sMapFile).Name);
                                // Fallback order: the path as written, then that name or relative
                                // path in the alignment file's folder, then the bare file name in
                                // that folder. If none exists the entry is dropped.
                                if (!new FileInfo(sMapFile).Exists)
                                {
                                    sMapFile = Path.GetFullPath(Path.Combine(xmapcontigdir, filename));
                                    if (!new FileInfo(sMapFile).Exists)
                                        sMapFile = Path.GetFullPath(Path.Combine(xmapcontigdir, (new FileInfo(sMapFile).Name)));

                                    if (!new FileInfo(sMapFile).Exists)
                                        sMapFile = "";
                                }

                                // Substring test: "/a/b.smap" is not added when "/x/a/b.smap" is
                                // already listed.
                                if (!string.IsNullOrEmpty(sMapFile) && !SMapFiles.Any(c => c.Contains(sMapFile)))
                                    SMapFiles.Add(sMapFile);
                            }
                            if (line.Contains("Expiration:"))
                            {
                                // Parsed with the current culture. A bad date throws, which ends
                                // the read through the catch below.
                                this.Expiration = DateTime.Parse(line.Substring(line.IndexOf("\t") + 1).Trim());
                                this.Expired = this.Expiration < DateTime.Today;
                                // When not expired, the rest of this line's handling is skipped.
                                // When expired, reading stops and no further rows are returned.
                                if (!Expired)
                                    continue;
                                else
                                    break;
                            }
                            // Builds the column mapping from the header line. Rows are indexed
                            // through it, so files with columns in a different order still parse.
                            if (line.Contains("#h XmapEntryID"))
                                headerIndex = new XmapHeaderIndex(line);

                            if (line[0] != '#')
                            {
                                // A row of only spaces or tabs ends reading, just as an empty line
                                // does.
                                if (string.IsNullOrEmpty(line.Trim()))
                                    break;
                                string[] lineParts = line.Split(delimiters); // one or more tabs or spaces
                                lineParts = lineParts.Where(i => i.Length > 0).ToList().ToArray();
                                // Convert.ToInt64 uses the current culture. A missing column or
                                // non-numeric text throws and aborts the whole read.
                                mg.XMapId = Convert.ToInt64(lineParts[headerIndex.XmapEntryID]);
                                mg.QryMapId = Convert.ToInt64(lineParts[headerIndex.QryContigID]);
                                mg.RefMapId = Convert.ToInt64(lineParts[headerIndex.RefContigID]);
                                mg.Orientation = lineParts[headerIndex.Orientation];
                                var qryStartPos = Convert.ToDouble(lineParts[headerIndex.QryStartPos], CultureInfo.InvariantCulture);
                                var qryEndPos = Convert.ToDouble(lineParts[headerIndex.QryEndPos], CultureInfo.InvariantCulture);
                                // Query positions are stored with start <= end whatever the
                                // orientation. A "-" row with 5000 and 1200 is stored as
                                // 1200..5000, and WriteXmap swaps them back when writing.
                                mg.ImmutableQryStartPos = Math.Min(qryStartPos, qryEndPos);
                                mg.ImmutableQryEndPos = Math.Max(qryStartPos, qryEndPos);
                                mg.QryStartPos = Math.Min(qryStartPos, qryEndPos);
                                mg.QryEndPos = Math.Max(qryStartPos, qryEndPos);
                                var refStartPos = Convert.ToDouble(lineParts[headerIndex.RefStartPos], CultureInfo.InvariantCulture);
                                var refEndPos = Convert.ToDouble(lineParts[headerIndex.RefEndPos], CultureInfo.InvariantCulture);
                                // Reference positions are kept in file order and are not
                                // normalized.
                                mg.RefStartPos = refStartPos;
                                mg.RefEndPos = refEndPos;
                                float conf;
                                // Unparseable confidence becomes 0, so such a row survives only a
                                // threshold of 0 or below.
                                mg.Confidence = float.TryParse(lineParts[headerIndex.Confidence], NumberStyles.Float, CultureInfo.InvariantCulture, out conf) ? conf : 0;
                                // Rows below the threshold are skipped completely, so their
                                // HitEnum and optional columns are never read.
                                if (mg.Confidence >= confidence)
                                {
                                    mg.HitEnum = lineParts[headerIndex.HitEnum];

                                    // Without allowChimeric, only the first row of each
                                    // query/reference pair is kept. Rows (q5, r1), (q5, r1), (q5,
                                    // r2) keep the first and the third.
                                    if (allowChimeric)
                                        Matchgroups.Add(mg);
                                    else
                                    {
                                        if (!Matchgroups.Exists(mg1 => mg1.QryMapId == mg.QryMapId && mg1.RefMapId == mg.RefMapId))
                                            Matchgroups.Add(mg);
                                    }

                                    // The optional columns are read only when their upper-case key
                                    // is present in the header mapping. Otherwise Allele defaults
                                    // to 1, QryLen to 0 and Alignment to "".
                                    mg.Allele = headerIndex.headerIndices.ContainsKey("ALLELE") ? short.Parse(lineParts[headerIndex.Allele]) : (short)1;
                                    mg.QryLen = headerIndex.headerIndices.ContainsKey("QRYLEN") ? double.Parse(lineParts[headerIndex.QryLen], CultureInfo.InvariantCulture) : 0;
                                    // RefLen defaults to 0 and LabelChannel to 1 when absent.
                                    mg.RefLen = headerIndex.headerIndices.ContainsKey("REFLEN") ? double.Parse(lineParts[headerIndex.RefLen], CultureInfo.InvariantCulture) : 0;
                                    // FindHitPairs selects labels by this channel, so a file
                                    // without the column pairs only channel-1 labels.
                                    mg.LabelChannel = headerIndex.headerIndices.ContainsKey("LABELCHANNEL") ? int.Parse(lineParts[headerIndex.LabelChannel]) : 1;
                                    mg.Alignment = headerIndex.headerIndices.ContainsKey("ALIGNMENT") ? lineParts[headerIndex.Alignment] : "";
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                // The decrypted copy is still deleted after this, because the deletion comes after
                // the try/catch.
                MessageBox.Show(e1.ToString());
            }
            if (Encrypted)
            {
                // xmapFilename is the decrypted copy here, so the original encrypted file is left
                // in place.
                File.Delete(xmapFilename);
            }
            return Matchgroups;
        }

        /// <summary>
        /// Reads only the header lines and sets Comments, Header, the two map paths, SMapFiles and
        /// the expiration fields. It does not set FileName or build any match groups. Errors are
        /// shown in a message box.
        /// </summary>
        public void LoadXMapFileHeader(string xmapFilename)
        {
            Encrypted = Crypto.IsEncrypted(xmapFilename);
            if (Encrypted)
            {
                xmapFilename = Crypto.Decrypt(xmapFilename);
            }
            string xmapcontigdir = new FileInfo(xmapFilename).DirectoryName;
            Comments = new System.Text.StringBuilder();
            try
            {
                using (TextReader tr = File.OpenText(xmapFilename))
                {
                    // Shared by the reference, query and smap branches, each of which overwrites
                    // it before use.
                    string filename = "";
                    while (tr.Peek() > 0)
                    {
                        string line = tr.ReadLine();
                        if (string.IsNullOrEmpty(line))
                            break;

                        if (line[0] == '#')
                            Comments.AppendLine(line);

                        if (line.Contains("# $") ||
                            line.Contains("# CompileDir") ||
                            line.Contains("# FLAGS") ||
                            line.Contains("# XMAP File")
                            )
                        {
                            Header.AppendLine(line);
                        }
                        if (line.Contains("# Reference Maps From:"))
                        {
                            RefCmapFile = line.Substring(line.IndexOf("\t") + 1).Trim();
                            // When the listed reference file is missing, the name in the alignment
                            // file's folder is tried first, then the bare name. Unlike
                            // ReadXMapFile, an existing listed path is kept and is not replaced by
                            // a "_r.cmap" sibling.
                            if (RefCmapFile.Length > 260 || !new FileInfo(RefCmapFile).Exists)
                            {
                                filename = RefCmapFile.Contains("..") ? RefCmapFile : 
                                    (RefCmapFile.Length > 260 ? (Path.GetFileNameWithoutExtension(RefCmapFile) + ".cmap") : new FileInfo(RefCmapFile).Name);

                                RefCmapFile = Path.GetFullPath(Path.Combine(xmapcontigdir, filename));
                                if (!new FileInfo(RefCmapFile).Exists)
                                    RefCmapFile = Path.GetFullPath(Path.Combine(xmapcontigdir, (new FileInfo(RefCmapFile).Name)));
                            }

                            // Last fallback: "<name>_r.cmap" in the folder. It is assigned without
                            // checking that it exists, so RefCmapFile can name a file that is
                            // absent.
                            if(!new FileInfo(RefCmapFile).Exists)
                            {
                                var xmapname = Path.GetFileNameWithoutExtension(xmapFilename);
                                RefCmapFile = Path.GetFullPath(Path.Combine(xmapcontigdir, xmapname + "_r.cmap"));
                            }
                        }
                        else if (line.Contains("# Query Maps From:"))
                        {
                            QryCmapFile = line.Substring(line.IndexOf("\t") + 1).Trim();
                            // Query resolution follows the reference branch, ending with
                            // "<name>_q.cmap", which is also assigned unchecked.
                            if (QryCmapFile.Length > 260 || !new FileInfo(QryCmapFile).Exists)
                            {
                                filename = QryCmapFile.Contains("..") ? QryCmapFile :
                                    (QryCmapFile.Length > 260 ? (Path.GetFileNameWithoutExtension(QryCmapFile) + ".cmap") : new FileInfo(QryCmapFile).Name);
                                
                                QryCmapFile = Path.GetFullPath(Path.Combine(xmapcontigdir, filename));
                                if (!new FileInfo(QryCmapFile).Exists)
                                    QryCmapFile = Path.GetFullPath(Path.Combine(xmapcontigdir, (new FileInfo(QryCmapFile).Name)));

                                if(!new FileInfo(QryCmapFile).Exists)
                                {
                                    var xmapname = Path.GetFileNameWithoutExtension(xmapFilename);
                                    QryCmapFile = Path.GetFullPath(Path.Combine(xmapcontigdir, xmapname + "_q.cmap"));
                                }
                            }

                        }
                        else if (line.Contains("# Smap Entries From:"))
                        {
                            // Fallback order and substring duplicate check are the same as in
                            // ReadXMapFile, but only lines containing "# Smap Entries From:" match
                            // here.
                            var sMapFile = line.Substring(line.IndexOf("\t") + 1).Trim();
                            filename = sMapFile.Contains("..") ? sMapFile : (new FileInfo(sMapFile).Name);
                            if (!new FileInfo(sMapFile).Exists)                            
                            {
                                sMapFile = Path.GetFullPath(Path.Combine(xmapcontigdir, filename));
                                if (!new FileInfo(sMapFile).Exists)
                                    sMapFile = Path.GetFullPath(Path.Combine(xmapcontigdir, (new FileInfo(sMapFile).Name)));

                                if (!new FileInfo(sMapFile).Exists)
                                    sMapFile = "";
                            }

                            if (!string.IsNullOrEmpty(sMapFile) && !SMapFiles.Any(c => c.Contains(sMapFile)))
                                SMapFiles.Add(sMapFile);
                        }
                        else
                        {
                            if (line.Contains("Expiration:"))
                            {
                                // As in ReadXMapFile, a past date stops reading and a non-expired
                                // date continues with the next line.
                                this.Expiration = DateTime.Parse(line.Substring(line.IndexOf("\t") + 1).Trim());
                                this.Expired = this.Expiration < DateTime.Today;
                                if(!Expired)
                                    continue;
                                else
                                    break;
                            }
                            // Data rows are otherwise ignored. Only a whitespace-only row ends the
                            // scan, so the whole file is read up to a blank line.
                            if (line[0] != '#')
                                if(string.IsNullOrEmpty(line.Trim()))
                                    break;
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                MessageBox.Show(e1.ToString());
            }
            if (Encrypted)
            {
                // Removes the decrypted copy. The original encrypted file stays.
                File.Delete(xmapFilename);
            }
        }

        /// <summary>
        /// Writes Comments followed by UnFilteredMatchGroups in ten columns. Query positions are
        /// put back in descending order for "-" entries. Optional columns such as Allele and
        /// Alignment are not written, and neither are any edits made to MatchGroups; the "#h"
        /// line is written for those ten columns and the "#f" line is left out.
        /// </summary>
        public void WriteXmap(string outFile)
        {
            StringBuilder sb = new StringBuilder();
            // Empty lines are dropped along with any "#f" line. A "#h" line is replaced so that it
            // names exactly the ten columns written below.
            foreach (var line in Comments.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(l => !l.StartsWith("#f")))
                sb.AppendLine(line.StartsWith("#h") ? "#h XmapEntryID\tQryContigID\tRefContigID\tQryStartPos\tQryEndPos\tRefStartPos\tRefEndPos\tOrientation\tConfidence\tHitEnum" : line);
            foreach (MatchGroup mg in UnFilteredMatchGroups)
            {
                // Stored query positions have start <= end, so "-" rows are written end first. For
                // example, 1200..5000 is written as 5000 then 1200.
                var qryStartPos = (mg.Orientation == "+") ? mg.QryStartPos.ToString() : mg.QryEndPos.ToString();
                var qryEndPos = (mg.Orientation == "+") ? mg.QryEndPos.ToString() : mg.QryStartPos.ToString();
                // Numbers use the current culture's ToString, whereas the reader parses positions
                // with the invariant culture.
                sb.AppendLine(mg.XMapId + "\t" + mg.QryMapId + "\t" + mg.RefMapId + "\t" + qryStartPos + "\t" + qryEndPos + "\t" + mg.RefStartPos +
                    "\t" + mg.RefEndPos + "\t" + mg.Orientation + "\t" + mg.Confidence + "\t" + mg.HitEnum);
            }
            // The whole file is built in memory and written once through FileHelper.
            FileHelper.WriteStringToFile(sb.ToString(), outFile);
        }

        /// <summary>
        /// The match groups of each id (a query or reference id, by key), restricted to refId when
        /// one is given, in reference position order.
        /// </summary>
        public Dictionary<long, List<MatchGroup>> SortedMatchgroups(IEnumerable<long> ids, Func<MatchGroup, long> key, long? refId = null)
        {
            // ToDictionary throws if ids repeats a value. An id with no matching groups maps to an
            // empty list. A null refId disables the reference test.
            return ids.ToDictionary(id => id, id => MatchGroups.Where(mg => key(mg) == id && (refId == null || mg.RefMapId == refId))
                .OrderBy(mg => mg.RefStartPos).ThenBy(mg => mg.RefEndPos).ToList());
        }

        /// <summary>
        /// Walks each group's HitEnum over its maps' labels of the group's channel: the reference
        /// from RefStartPos upward, the query from QryStartPos ("+") or down from QryEndPos ("-").
        /// M pairs the two labels and moves both on, I moves the query on, D the reference. The
        /// labels passed are marked "M", "I" (query) or "D" (reference), after every label of both
        /// cmaps is first reset to "N"; each group's Matches are rebuilt and all matches are returned.
        /// </summary>
        public static List<Match> FindHitPairs(CMap qryCMap, CMap refCMap, IEnumerable<MatchGroup> matchGroups)
        {
            // The reset runs before any group is walked, so marks from an earlier call do not
            // survive. Labels of maps that no group uses end up "N".
            foreach (var map in qryCMap.MapsDictionary.Values.Concat(refCMap.MapsDictionary.Values))
                foreach (var label in map.ImmutableLabels.Concat(map.LabelsByPosition.Values).Concat(map.MutableLabels))
                    label.MatchType = "N";
            var matches = new List<Match>();
            foreach (var mg in matchGroups)
            {
                mg.Matches = new List<Match>();
                Map qryMap, refMap;
                // A group whose query or reference map is not in its CMap keeps an empty Matches
                // list and marks nothing.
                if (!qryCMap.MapsDictionary.TryGetValue(mg.QryMapId, out qryMap) || !refCMap.MapsDictionary.TryGetValue(mg.RefMapId, out refMap))
                    continue;
                var qryLabels = qryMap.ImmutableLabels.Where(l => l.Channel == mg.LabelChannel).OrderBy(l => l.RelPosition).ToList();
                var refLabels = refMap.ImmutableLabels.Where(l => l.Channel == mg.LabelChannel).OrderBy(l => l.RelPosition).ToList();
                var step = mg.Orientation == "-" ? -1 : 1;
                // For "-" the walk starts at the last query label at or before QryEndPos and moves
                // down. With query labels at 100, 200, 300, 400 and QryEndPos 350, it starts at
                // 300, then moves to 200.
                var q = step > 0 ? qryLabels.FindIndex(l => l.RelPosition >= mg.QryStartPos) : qryLabels.FindLastIndex(l => l.RelPosition <= mg.QryEndPos);
                var r = refLabels.FindIndex(l => l.RelPosition >= mg.RefStartPos);
                // A letter other than "M", "I" or "D" moves both indices on, marks the query label
                // "I" and the reference label "D", and adds no match.
                foreach (var hit in mg.MatchEnums)
                {
                    // The walk stops once either index leaves its list, including the case where
                    // FindIndex found no starting label (-1). Remaining letters are ignored.
                    if (q < 0 || q >= qryLabels.Count || r < 0 || r >= refLabels.Count)
                        break;
                    if (hit == "M")
                    {
                        // MatchId counts from 1 across all groups of this call, so ids are unique
                        // only within one result list.
                        var match = new Match
                        {
                            MatchId = matches.Count + 1, XMapId = mg.XMapId, QryMapId = mg.QryMapId, RefMapId = mg.RefMapId,
                            QryLabelId = qryLabels[q].LabelId, RefLabelId = refLabels[r].LabelId,
                            QryLabelPosition = qryLabels[q].RelPosition, RefLabelPosition = refLabels[r].RelPosition,
                            Orientation = mg.Orientation
                        };
                        mg.Matches.Add(match);
                        matches.Add(match);
                    }
                    // An "M" marks both labels. "I" marks only the query label and "D" only the
                    // reference label, and the index of the side not marked stays where it is.
                    if (hit != "D")
                        MarkLabel(qryMap, qryLabels[q], hit == "M" ? "M" : "I");
                    if (hit != "I")
                        MarkLabel(refMap, refLabels[r], hit == "M" ? "M" : "D");
                    if (hit != "D") q += step;
                    if (hit != "I") r++;
                }
            }
            return matches;
        }

        /// <summary>
        /// A label stands in three lists of its map (the immutable, the position-keyed and the
        /// mutable copies): all get the mark.
        /// </summary>
        private static void MarkLabel(Map map, Label label, string matchType)
        {
            label.MatchType = matchType;
            Label copy;
            // The position-keyed copy is marked only when the label at that position has the same
            // LabelId.
            if (map.LabelsByPosition.TryGetValue(label.RelPosition, out copy) && copy.LabelId == label.LabelId)
                copy.MatchType = matchType;
            // Mutable copies are found by both LabelId and Channel, because ids alone may repeat
            // across channels.
            foreach (var mutable in map.MutableLabels.Where(l => l.LabelId == label.LabelId && l.Channel == label.Channel))
                mutable.MatchType = matchType;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Uses MatchGroups, so clones changed by SwapQryAnchor or other edits are what
            // appears.
            foreach (MatchGroup mg in MatchGroups)
                sb.AppendLine(mg.ToString());
            return sb.ToString();
        }

        public string ToXmapText()
        {
            StringBuilder sb = new StringBuilder();
            // Unlike WriteXmap, the comment lines including "#h" and "#f" go out verbatim, and the
            // rows come from MatchGroups through each group's own ToXmapLine.
            sb.Append(Comments);
            foreach (MatchGroup mg in MatchGroups)
                sb.AppendLine(mg.ToXmapLine());
            return sb.ToString();
        }

        /// <summary>
        /// Returns new header text and leaves Comments unchanged. Any comment line containing
        /// either phrase is replaced whole, with the given path after a tab.
        /// </summary>
        public string UpdateHeader(string refFile, string qryFile)
        {
            // Splits only on "\r\n" and "\r", and drops empty lines.
            var commentlines = Comments.ToString().Split(new string[] { "\r\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder sb = new StringBuilder();
            foreach (var line in commentlines)
            {
                string l = line;
                if (line.Contains("Reference Maps From"))
                    l = "# Reference Maps From:\t" + refFile;
                if (line.Contains("Query Maps From"))
                    l = "# Query Maps From:\t" + qryFile;
                sb.AppendLine(l);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Rewrites the file on disk. Every line containing "Reference Maps From" or "Query Maps
        /// From" gets the new path, and the other lines are copied unchanged.
        /// </summary>
        public static void UpdateHeaderRefQry(string xmap, string refFile, string qryFile)
        {
            StringBuilder sb = new StringBuilder();
            using (TextReader tr = File.OpenText(xmap))
            {
                while (tr.Peek() > 0)
                {
                    var line = tr.ReadLine();
                    if (line.Contains("Reference Maps From"))
                        line = "# Reference Maps From:\t" + refFile;
                    if (line.Contains("Query Maps From"))
                        line = "# Query Maps From:\t" + qryFile;
                    sb.AppendLine(line);
                }
            }
            // The text is staged in a fixed "temp.xmap" in the temp folder, deleting any earlier
            // file of that name, and then copied over the original.
            var tempFile = Path.Combine(Path.GetTempPath(), "temp.xmap");
            if (File.Exists(tempFile))
                File.Delete(tempFile);
            using (TextWriter tw = File.CreateText(tempFile))
            {
                // WriteLine after text that already ends in a newline leaves one extra blank line
                // at the end of the file.
                tw.WriteLine(sb.ToString());
            }
            File.Copy(tempFile, xmap, true);
            File.Delete(tempFile);
        }

        /// <summary>
        /// With swap false, only the two saved paths are restored and the list is returned as is;
        /// earlier swaps of the groups are not undone. With swap true, the groups are changed in
        /// place and the same list is returned.
        /// </summary>
        public List<MatchGroup> SwapQryAnchor(bool swap, List<MatchGroup> matchGroups)
        {
            if (!swap)
            {
                RefCmapFile = unswappedRefCmapFile;
                QryCmapFile = unswappedQryCmapFile;
                return matchGroups;
            }

            
            List<MatchGroup> clone = new List<MatchGroup>();
            foreach (var mg in matchGroups)
                clone.Add((MatchGroup)mg.Clone());

            // swap the start and end positions and orientations of the xmap file
            Swap(ref QryCmapFile, ref RefCmapFile);
            foreach (MatchGroup mg in matchGroups)
            {
                // Derived pairings are cleared and not rebuilt here, so FindHitPairs must run
                // again after a swap.
                mg.Matches.Clear(); 
                mg.MatchEnums.Clear();
                mg.MatchPositions.Clear();

                long qryId = mg.QryMapId;
                long refId = mg.RefMapId;
                Swap(ref qryId, ref refId);
                mg.QryMapId = qryId;
                mg.RefMapId = refId;

                // Only "+" and "-" exchange positions. Any other orientation swaps the ids but
                // keeps positions and HitEnum. ImmutableQryStartPos and ImmutableQryEndPos are
                // never swapped.
                switch (mg.Orientation)
                {
                    case "+":
                        double qryStartPos = mg.QryStartPos;
                        double refStartPos = mg.RefStartPos;
                        Swap(ref qryStartPos, ref refStartPos);
                        mg.QryStartPos = qryStartPos;
                        mg.RefStartPos = refStartPos;

                        double qryEndPos = mg.QryEndPos;
                        double refEndPos = mg.RefEndPos;
                        Swap(ref qryEndPos, ref refEndPos);
                        mg.QryEndPos = qryEndPos;
                        mg.RefEndPos = refEndPos;

                        var cigar = mg.HitEnum;
                        SwapInsertDeletion(ref cigar);
                        mg.HitEnum = cigar;
                        break;
                    // Besides the position exchange, the HitEnum tokens are reversed, since the
                    // walk on the new query side runs the other way. For example, "3M1I2M" becomes
                    // "3M1D2M", then "2M1D3M".
                    case "-":
                        double qryEndPos1 = mg.QryEndPos;
                        double refEndPos1 = mg.RefEndPos;
                        Swap(ref qryEndPos1, ref refEndPos1);
                        mg.QryEndPos = qryEndPos1;
                        mg.RefEndPos = refEndPos1;

                        double qryStartPos1 = mg.QryStartPos;
                        double refStartPos1 = mg.RefStartPos;
                        Swap(ref qryStartPos1, ref refStartPos1);
                        mg.QryStartPos = qryStartPos1;
                        mg.RefStartPos = refStartPos1;

                        var cigar1 = mg.HitEnum;
                        SwapInsertDeletion(ref cigar1);
                        mg.HitEnum = cigar1;
                        mg.HitEnum = ReverseHitEnum(mg.HitEnum);

                        break;
                }
            }
            return matchGroups;
        }

        

        void Swap(ref string x, ref string y)
        {
            string temp;
            temp = x;
            x = y;
            y = temp;
        }

        void Swap(ref double x, ref double y)
        {
            double temp;
            temp = x;
            x = y;
            y = temp;
        }

        void Swap(ref long x, ref long y)
        {
            long temp;
            temp = x;
            x = y;
            y = temp;
        }

        void SwapInsertDeletion(ref string cigar)
        {
            // 'T' serves as a temporary marker, so "2I3D" becomes "2T3D", then "2T3I", then
            // "2D3I". Any 'T' already in the string comes out as 'D'.
            cigar = cigar.Replace('I', 'T').Replace('D', 'I').Replace('T', 'D');
        }

        /// <summary>
        /// Splits the string into count-plus-letter tokens and reverses their order. Text outside
        /// such tokens is dropped, and the count is re-parsed, so "03M" comes back as "3M".
        /// </summary>
        string ReverseHitEnum(string hitEnum)
        {
            int n;
            string c;
            var hitEnumList = new List<string>();
            Regex regex = new Regex(@"\d+\w");
            Regex regexNumber = new Regex(@"(\d+)");
            Regex regexLtr = new Regex(@"(\D)");
            var matches = regex.Matches(hitEnum);
            foreach (var match in matches)
            {
                n = int.Parse(regexNumber.Matches(match.ToString())[0].ToString());
                c = regexLtr.Matches(match.ToString())[0].ToString();
                hitEnumList.Add(n + c);
            }
            hitEnumList.Reverse();
            // A null separator joins the tokens with nothing between them.
            return string.Join(null, hitEnumList.ToArray());
        }

        /// <summary>
        /// Acts only when the old file's resolved paths are "&lt;old&gt;_r" and "&lt;old&gt;_q".
        /// Because LoadXMapFileHeader falls back to exactly those names when the listed files are
        /// missing, the test can also pass then. It writes the new file with bare
        /// "&lt;new&gt;_r.cmap" and "&lt;new&gt;_q.cmap" names, renames the cmaps in importsDir and
        /// deletes the old file. In every other case nothing is written and the method still
        /// returns true.
        /// </summary>
        public static bool SyncCmaps(string oldPath, string newXmap, string importsDir)
        {
            try
            {
                var oldName = Path.GetFileNameWithoutExtension(oldPath);
                var newPath = Path.Combine(Path.GetDirectoryName(oldPath), newXmap);
                var newName = Path.GetFileNameWithoutExtension(newPath);
                XMap xmap = new XMap();
                xmap.LoadXMapFileHeader(oldPath);
                var refName = Path.GetFileNameWithoutExtension(xmap.RefCmapFile);
                var qryName = Path.GetFileNameWithoutExtension(xmap.QryCmapFile);
                if(refName == (oldName + "_r") && qryName == (oldName + "_q"))
                {
                    var newRefName = newName + "_r.cmap";
                    var newQryName = newName + "_q.cmap";
                    string[] lines = null;
                    using (StreamReader sr = new StreamReader(oldPath))
                    {
                        var text = sr.ReadToEnd();
                        // Empty lines are dropped from the rewritten copy.
                        lines = text.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
                    }

                    using (StreamWriter sw = new StreamWriter(newPath, false))
                    {
                        foreach (var line in lines)
                        {
                            if (line.Contains("Reference Maps From"))
                            {
                                var newLine = "# Reference Maps From:\t" + newRefName;
                                sw.WriteLine(newLine);
                            }
                            else if (line.Contains("Query Maps From"))
                            {
                                var newLine = "# Query Maps From:\t" + newQryName;
                                sw.WriteLine(newLine);
                            }
                            else sw.WriteLine(line);
                        }
                    }
                    // File.Move throws if the target name exists. The catch then returns false
                    // after the new file has already been written and before the old one is
                    // deleted.
                    if (File.Exists(Path.Combine(importsDir, refName + ".cmap")))
                        File.Move(Path.Combine(importsDir, refName + ".cmap"), Path.Combine(importsDir, newRefName));
                    if (File.Exists(Path.Combine(importsDir, qryName + ".cmap")))
                        File.Move(Path.Combine(importsDir, qryName + ".cmap"), Path.Combine(importsDir, newQryName));
                    File.Delete(oldPath);

                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// check if line in xmap is empty
        /// </summary>
        public static bool IsXMapFileEmpty(string xmapFilename)
        {
            // Stays true unless a line not starting with '#' appears before the first blank line,
            // and also stays true when the file cannot be read. Rows that come after a blank line
            // are not seen.
            bool empty = true;
            try
            {
                using (TextReader tr = File.OpenText(xmapFilename))
                {
                    while (tr.Peek() > 0)
                    {
                        string line = tr.ReadLine();
                        if (string.IsNullOrEmpty(line.Trim()))
                            break;
                        if (line[0] != '#')
                        {
                            empty = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return empty;
        }

        /// <summary>
        /// Adds a "# Smap Entries From:" line before the "#h XmapEntryID" line for each entry not
        /// already present. An entry counts as present when an existing path contains it. Repeats
        /// within entries are each written, and nothing is added if the file has no such header
        /// line. SMapFiles is not updated.
        /// </summary>
        public void AppendXmapSMapEntries(List<string> entries, string xmapFile)
        {
            string[] xmapLines = null;
            List<string> unMatchedEntries = new List<string>();
            //check to see if the smap entries that were trying to append exist in the xmap file
            var foundEntries = readXmapSMapEntries(xmapFile);
            foreach (var entry in entries)
            {
                bool contains = foundEntries.Any(c => c.Contains(entry));
                if (!contains)
                {
                    unMatchedEntries.Add(entry);
                }
            }

            try
            {
                //read in xmap file
                using (StreamReader sr = new StreamReader(xmapFile))
                {
                    var xmap = sr.ReadToEnd();
                    // The file is rewritten from these lines, so blank lines are lost.
                    xmapLines = xmap.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
                }
                //write out xmap file
                using (StreamWriter sw = new StreamWriter(xmapFile, false))
                {
                    foreach (string xline in xmapLines)
                    {
                        if (xline.Contains("#h XmapEntryID"))
                        {
                            foreach (var unMatchedEntry in unMatchedEntries)
                                sw.WriteLine("# Smap Entries From:\t{0}", unMatchedEntry);
                            sw.WriteLine(xline);                        
                        }
                        else
                            sw.WriteLine(xline);
                    }
                }
            }
            catch (Exception) //if there was an error, then write out the lines as normal.
            {
                // If writing fails part way, the lines read are written back. If reading failed,
                // xmapLines is null and the file is left alone.
                if (xmapLines != null)
                using (StreamWriter sw = new StreamWriter(xmapFile, false))
                {
                    foreach (var xline in xmapLines)
                        sw.WriteLine(xline);
                }
            }
        }

        /// <summary>
        /// Replaces every line containing "# Smap Entries" with a single "# Smap Entries From:"
        /// line for smapEntry, placed before the "#h XmapEntryID" line. SMapFiles is emptied but
        /// the new entry is not added to it.
        /// </summary>
        public void AppendXmapSMapEntry(string smapEntry, string xmapFile)
        {
            SMapFiles.Clear();
            string[] xmapLines = null;
            try
            {
                //read in xmap file
                using (StreamReader sr = new StreamReader(xmapFile))
                {
                    var xmap = sr.ReadToEnd();
                    xmapLines = xmap.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
                }
                //write out xmap file
                using (StreamWriter sw = new StreamWriter(xmapFile, false))
                {
                    foreach (string xline in xmapLines)
                    {
                        if (xline.Contains("#h XmapEntryID"))
                        {
                            sw.WriteLine("# Smap Entries From:\t{0}", smapEntry);
                            sw.WriteLine(xline);
                        }
                        else
                        {
                            if (!xline.Contains("# Smap Entries"))
                                sw.WriteLine(xline);
                        }
                    }
                }
            }
            catch (Exception) //if there was an error, then write out the lines as normal.
            {
                if (xmapLines != null)
                using (StreamWriter sw = new StreamWriter(xmapFile, false))
                {
                    foreach (var xline in xmapLines)
                        sw.WriteLine(xline);
                }
            }
        }

        /// <summary>
        /// reads the xmap file for the smap entry lines
        /// </summary>
        private List<string> readXmapSMapEntries(string filename)
        {
            List<string> smapEntries = new List<string>();
            try
            {
                using (StreamReader sr = new StreamReader(filename))
                {
                    var text = sr.ReadToEnd();
                    var lines = text.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var line in lines)
                    {
                        //find all lines with "# Smap Entries From:" in it
                        if (!string.IsNullOrWhiteSpace(line.Trim()) && line.Contains("# Smap Entries From:"))
                        {
                            // Removes as many leading characters as the prefix is long, so text
                            // before the prefix would also be cut.
                            var path = line.Remove(0, "# Smap Entries From:".Length).Trim();
                            smapEntries.Add(path);
                        }
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.ToString()); }
            return smapEntries;
        }

        /// <summary>
        /// Returns false both when smapFile is not in SMapFiles and after a successful rewrite, and
        /// true only when an exception occurs. The first SMapFiles path containing smapFile is
        /// removed, then every line of the file containing that text is dropped, whatever kind of
        /// line it is.
        /// </summary>
        public bool CleanXmapSMapEntries(string xmapFile, string smapFile)
        {
            if (!SMapFiles.Any(s => s.Contains(smapFile)))
                return false;
            string[] lines = null;
            try
            {
                var delete = SMapFiles.FirstOrDefault(s => s.Contains(smapFile));
                if(delete != null)
                    SMapFiles.Remove(delete);

                using (StreamReader sr = new StreamReader(xmapFile))
                {
                    var xmap = sr.ReadToEnd();
                    lines = xmap.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
                }
                using (StreamWriter sw = new StreamWriter(xmapFile, false))
                {
                    foreach (var line in lines.Where(l => !l.Contains(smapFile)))
                        sw.WriteLine(line);
                }
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

    }
#endregion 
}
