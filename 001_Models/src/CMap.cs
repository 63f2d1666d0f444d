/*
 * Parses a map file whose '#' lines carry settings and a column header and whose other lines are
 * label rows grouped by map ID, and it also edits those header lines in place. Load and
 * ReadCMapFile read the file in two passes: header lines are handled at once by processHeader,
 * while data rows are held back and fed to processRecord only after every header line has been
 * seen, so column positions and expiry are known first. Companion files named in the header are
 * resolved against the file's folder and kept in BedFiles, SMapFiles and the single-path fields.
 * The Append, Clean and Update helpers each read all lines, rewrite the file, and on failure write
 * the read lines back. Protected files are decrypted to a path that is deleted at the end, and the
 * static converters reload a file and write self-to-self alignment files beside it.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using log4net;
using Utility;

namespace Models
{
    public class CMap
    {
        public const float MaxCoverage = 100.0f;
        /// <summary>
        /// Static, so one value is shared by every instance and every load: processRecord only ever
        /// raises it and nothing here resets it, so after loading two files it holds the larger
        /// peak of both.
        /// </summary>
        public static float MaxOccurence = 0.0f;

        /// <summary>
        /// Used only by ReadCMapFile's catch; the other readers and writers report failures through
        /// a message box alone.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(CMap));

        public string FileName { get; set; }
        public int ChannelCount;
        public string color;
        /// <summary>
        /// The two Nickase fields are set only by LoadCMapFileHeader; the full reader in
        /// processHeader does not look for those lines.
        /// </summary>
        public string NickaseSite1;
        public string NickaseSite2;
        /// <summary>
        /// Holds the most recently resolved "# Bed File:" value, or an empty string when none of
        /// the tried paths exists; each resolved, not yet known path is also collected in BedFiles.
        /// </summary>
        public string BedFile;
        /// <summary>
        /// CNFile and AneuploidyFile keep only the last matching header line, since each new line
        /// overwrites the value, and they are not collected into any list.
        /// </summary>
        public string CNFile;
        public string AneuploidyFile;
        public string FastaDefLineRegex;
        public List<Map> Maps;
        /// <summary>
        /// Filled by Load and keyed by CMapId; when two maps share an ID the later one replaces the
        /// earlier here while Maps keeps both. Entries are never cleared, so a second Load on the
        /// same instance adds to what the first left.
        /// </summary>
        public Dictionary<long, Map> MapsDictionary;
        /// <summary>
        /// Chromosome name to map ID pairs taken from "Bed Map:" lines; Dictionary.Add throws on a
        /// repeated chromosome name, which ends the read it happens in.
        /// </summary>
        public Dictionary<string, long> BedChromMapEntries = new Dictionary<string, long>();
        /// <summary>
        /// Entries are appended and never removed, so the list accumulates across reads, and
        /// ReadRefBedEntries hands out this same list object.
        /// </summary>
        public List<string> BedFiles = new List<string>();
        // Additional smaps to load, in addition to the smaps specified in cmap
        public List<string> SMapFiles = new List<string>();
        /// <summary>
        /// Null until ReadCMapFile or LoadCMapFileHeader runs; each of them starts it afresh and
        /// appends every '#' line it reads, and SplitCmap later writes it out verbatim.
        /// </summary>
        public StringBuilder Comments;
        public DateTime Expiration;
        public Boolean Expired { get; set; }
        public Boolean Encrypted { get; set; }
        public String MD5 { get; set; }

        /// <summary>
        /// Count of non-empty lines, set by ReadCMapFile; lines holding only spaces are counted
        /// here although the reader skips them later.
        /// </summary>
        public int NumLines { get; set; }
        public int NonHeaderLines
        {
            get
            {
                // Computed by subtracting every '#' character found in Comments from NumLines, so
                // a header line holding one '#' lowers it by one; it needs Comments, which exists
                // only after a read has created it.
                return NumLines - Comments.ToString().Count(s => s == '#');
            }
        }

        // Hold the index of the fields in the cmap header
        private CmapHeaderIndex cmapHeaderIndex;


        /// <summary>
        /// Tab and space both separate fields and processRecord drops empty pieces, so "1\t\t2" and
        /// "1  2" each give two fields and no field can contain a space.
        /// </summary>
        private char[] delimiters = {'\t', ' '};
        /// <summary>
        /// C'tor
        /// </summary>
        public CMap()
        {
            Maps = new List<Map>();
            MapsDictionary = new Dictionary<long, Map>();
        }

        /// <summary>
        /// Load the cmap file and index its maps by id.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="saveMutableLabels"></param>
        /// <returns></returns>
        public int Load(string filename, bool saveMutableLabels = false)
        {
            FileName = filename;
            // Returns 0 without reading when the path exists neither as given nor as a bare file
            // name in the current folder; Maps and MapsDictionary are then left as they were.
            if (!File.Exists(filename) && !File.Exists(Path.GetFileName(filename))) return 0;
            // Read in the cmap file. This function also fetches the maps in the cmap file.
            Maps = ReadCMapFile(filename, saveMutableLabels);
            
            // Indexing happens after the whole read, so a later map with a repeated ID overwrites
            // the earlier one in the dictionary.
            foreach (var map in Maps)
            {
                MapsDictionary[map.CMapId] = map;
            }

            return Maps.Count;
        }

        /// <summary>
        /// read the cmap file and parse out the header, and then the maps if any
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="saveMutableLabels"></param>
        /// <returns></returns>
        private List<Map> ReadCMapFile(string filename, bool saveMutableLabels)
        {
            // FileName keeps the caller's path even when the data itself is read from a decrypted
            // copy.
            FileName = filename;
            // decrypt if this is a protected file
            Encrypted = Crypto.IsEncrypted(filename);
            // From here on filename points at the decrypted copy, so the folder used below to
            // resolve relative companion paths is that copy's folder, not the original file's.
            if (Encrypted) filename = Crypto.Decrypt(filename);

            Comments = new StringBuilder();
            String line = "";

            cmapHeaderIndex = new CmapHeaderIndex();
            List<Map> maps = new List<Map>();
            try
            {
                // This first pass sizes the records array; the read loop below skips blank and
                // all-space lines, so the number of stored rows never exceeds NumLines.
                NumLines= File.ReadLines(filename).Where(l => !string.IsNullOrEmpty(l)).Count();
                
                // Read each line and either process it as a header or as a record within a map.
                // Append each map to the list after all recrods have been read.
                int index=0;
                // Data rows are buffered instead of parsed on the spot because the "#h CMapId"
                // column line and the Expiration line must both be applied before any row is read,
                // wherever they sit in the file.
                String[] records = new String[NumLines];
                using (StreamReader sr = new StreamReader(filename))
                {
                    string cmapFilePath = new FileInfo(filename).DirectoryName;
                   
                    while (!sr.EndOfStream)
                    {
                        line = sr.ReadLine();
                        if (line == null) continue;
                        if (String.IsNullOrEmpty(line.Trim())) continue;

                        // Only a '#' in the very first column marks a header; a line that starts
                        // with spaces and then '#' is stored as a data row.
                        if (line[0] == '#')
                        {
                            processHeader(line, cmapFilePath, ref cmapHeaderIndex);
                        }
                        else
                        {
                            // Save each line for later
                            records[index++] = line;
                        }
                    }
                }

                // An expired file yields no maps, so Load returns 0, while its header values such
                // as Comments and BedFiles are still filled.
                if (!Expired)
                {
                    long lastID = -1; // the last map ID processed
                    // map is passed by ref so processRecord can replace it when a new ID starts
                    // and keep adding labels to it for the following rows with that ID. Rows must
                    // be grouped by ID: with IDs in the order 1, 2, 1 a second Map for ID 1 is
                    // created.
                    Map map = new Map(); // the current map being processed in the loop
                    // Process each record
                    for (int i = 0; i < index; i++)
                    {
                        lastID = processRecord(lastID, records[i], saveMutableLabels, ref map, maps);
                    }
                }

            }
            catch (Exception e)
            {
                // Any exception, from a bad header value to a short row, ends the read here and
                // the maps parsed so far are still returned. The message shows line, which holds
                // the last line read from the file, since the record loop does not set it.
                _log.Error(e.Message, e);
                MessageBox.Show(e + string.Format("\r\n\r\n File {0} line {1}", filename, line));
            }

            // remove the temp file if we created one
            if (Encrypted) File.Delete(filename);
            return maps;
        }

        /// <summary>
        /// Parses one data row using the column positions in cmapHeaderIndex and starts a new Map
        /// in maps whenever the row's ID differs from lastID. Only site rows return their own ID; a
        /// row whose label channel is "0" returns lastID unchanged. Example: rows (5, channel 1),
        /// (5, channel 1), (5, channel 0) give one map 5 holding two labels.
        /// </summary>
        private long processRecord(long lastID, string line, bool saveMutableLabels, ref Map map,
            List<Map> maps)
        {
            // split the record into is tab components
            var record = line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            // Convert.ToInt64 and the later conversions throw on non-numeric text, and a row
            // shorter than the header's columns throws on the index; ReadCMapFile catches both.
            var cmapId = Convert.ToInt64(record[cmapHeaderIndex.CMapId]);

            // if this record starts a new map then create and add it to the list of maps for this cmap file
            if (cmapId != lastID)
            {
                // Length is parsed with the invariant culture, so "1234.5" reads the same on any
                // system locale; NumSites is stored as the row states it, not counted from the
                // rows.
                map = new Map()
                {
                    FileName = FileName,
                    CmapNumLines = NonHeaderLines,
                    CMapId = cmapId,
                    Length = Convert.ToDouble(record[cmapHeaderIndex.ContigLength], CultureInfo.InvariantCulture),
                    NumSites = Convert.ToInt32(record[cmapHeaderIndex.NumSites]),
                };
                maps.Add(map);
            }

            // If this record is a site, then add a Label object to the current map
            if (record[cmapHeaderIndex.LabelChannel] != "0")
            {
                // A StdDev of "inf" becomes 0, and HapSite is read only when the column header
                // named a HAPSITE column, otherwise it is 0.
                var immutableLabel = new Label
                {
                    LabelId = Convert.ToInt32(record[cmapHeaderIndex.SiteID]),
                    MapId = cmapId,
                    Channel = Convert.ToInt32(record[cmapHeaderIndex.LabelChannel]),
                    RelPosition = Convert.ToDouble(record[cmapHeaderIndex.Position], CultureInfo.InvariantCulture),
                    Stdev =
                        (record[cmapHeaderIndex.StdDev].Equals("inf") ? 0 : Convert.ToSingle(record[cmapHeaderIndex.StdDev], CultureInfo.InvariantCulture)),
                    Coverage = Convert.ToSingle(record[cmapHeaderIndex.Coverage], CultureInfo.InvariantCulture),
                    Occurence = Convert.ToSingle(record[cmapHeaderIndex.Occurrence], CultureInfo.InvariantCulture),
                    HapSite = (cmapHeaderIndex.headerIndices.ContainsKey("HAPSITE") == false)
                        ? 0
                        : Convert.ToInt16(record[cmapHeaderIndex.HapSite]),
                };

                map.ImmutableLabels.Add(immutableLabel);

                if (saveMutableLabels)
                {
                    // MutableLabels gets the result of Clone rather than the label added to
                    // ImmutableLabels, and it is filled only when the caller asked for it.
                    map.MutableLabels.Add((Label) immutableLabel.Clone());
                }

                var key = immutableLabel.RelPosition;
                // LabelsByPosition is keyed by position, so when two labels share a position, only the
                // first one is kept.
                if (!map.LabelsByPosition.ContainsKey(key))
                {
                    // The key is the position as a double, so positions that differ only slightly,
                    // such as 1500.0 and 1500.00001, are kept as separate entries.
                    map.LabelsByPosition.Add(key, (Label) immutableLabel.Clone());
                }

                if (immutableLabel.Occurence > MaxOccurence)
                {
                    MaxOccurence = immutableLabel.Occurence;
                }

                lastID = cmapId;
                return lastID;
            }
            return lastID;
        }

        /// <summary>
        /// Each '#' line is appended to Comments and then handled by the first substring test that
        /// fits, in the order written, so a line holding both "Expiration:" and another marker
        /// counts only as an expiry line. Values are taken from after the first tab; a line with no
        /// tab gives IndexOf -1, so Substring(0) yields the whole line.
        /// </summary>
        private void processHeader(String line, String cmapFilePath, ref CmapHeaderIndex cmapHeaderIndex)
        {
            if (line == null) return;
            if (String.IsNullOrEmpty(line.Trim())) return;

            String pathPart = "";
            if (line[0] == '#')
            {
                Comments.AppendLine(line);
                if (line.Contains("Expiration:"))
                {
                    // DateTime.Parse uses the current culture, so how the date text is read
                    // depends on the machine; Expired is true only when that date is before today.
                    Expiration = DateTime.Parse(line.Substring(line.IndexOf("\t") + 1).Trim());
                    Expired = Expiration < DateTime.Today;
                }
                else if (line.Contains("Label Channels:"))
                {
                    ChannelCount = Int32.Parse(line.Substring(line.IndexOf("\t") + 1).Trim());
                }
                else if (line.Contains("Color:"))
                {
                    color = line.Substring(line.IndexOf("\t") + 1).Trim();
                }
                else if (line.Contains("# Bed File:"))
                {
                    BedFile = line.Substring(line.IndexOf("\t") + 1).Trim();

                    // Set up bed file paths since windows and linux paths are handled differently.

                    // Determine what the path of the file has in terms of periods to know how to extract the filename only.
                    pathPart = BedFile.Contains("..") ? BedFile : new FileInfo(BedFile).Name;

                    // Check if the file exists with this path information. If not, get the path together differently.
                    if (!new FileInfo(BedFile).Exists)
                    {
                        // Attempt to load the bed file from the same path as the cmap.
                        BedFile = Path.GetFullPath(Path.Combine(cmapFilePath, pathPart));

                        // If that still didn't work, attempt to get the fullpath of BedFile.
                        //(This usually handles the Linux case.)
                        if (!new FileInfo(BedFile).Exists) BedFile = Path.GetFullPath(Path.Combine(cmapFilePath, new FileInfo(BedFile).Name));

                        if (!new FileInfo(BedFile).Exists) BedFile = "";
                    }

                    // Added only when no stored entry contains it as a substring, so reading the
                    // same header twice adds nothing new; an empty result is never added.
                    if (!string.IsNullOrEmpty(BedFile) && !BedFiles.Any(c => c.Contains(BedFile)))
                    {
                        BedFiles.Add(BedFile);
                    }
                }
                else if (line.Contains("Bed Map:"))
                {
                    // Bed Map:  chr#   cmapId
                    String[] s = line.Split('\t');
                    if (s != null && s.Length > 0)
                    {
                        // Expects at least three tab fields, chromosome in the second and map ID
                        // in the third; fewer fields, a non-numeric ID or a repeated chromosome
                        // throws and ends the read.
                        BedChromMapEntries.Add(s[1], long.Parse(s[2]));
                    }
                }
                else if (line.Contains("SMap File:"))
                {
                    // Resolved with the same three tries as Bed File and kept in SMapFiles under
                    // the same substring rule; entries a caller placed in SMapFiles before the
                    // read also count as known here.
                    string SMapFile = line.Substring(line.IndexOf("\t") + 1).Trim();

                    // Set up bed file paths since windows and linux paths are handled differently.

                    // Determine what the path of the file has in terms of periods to know how to extract the filename only.
                    pathPart = SMapFile.Contains("..") ? SMapFile : new FileInfo(SMapFile).Name;

                    // Check if the file exists with this path information. If not, get the path together differently.
                    if (!new FileInfo(SMapFile).Exists)
                    {
                        // Attempt to load the bed file from the same path as the cmap.
                        SMapFile = Path.GetFullPath(Path.Combine(cmapFilePath, pathPart));

                        // If that still didn't work, attempt to get the fullpath of BedFile.
                        //(This usually handles the Linux case.)
                        if (!new FileInfo(SMapFile).Exists) SMapFile = Path.GetFullPath(Path.Combine(cmapFilePath, new FileInfo(SMapFile).Name));

                        if (!new FileInfo(SMapFile).Exists) SMapFile = "";
                    }

                    if (!string.IsNullOrEmpty(SMapFile) && !SMapFiles.Any(c => c.Contains(SMapFile)))
                    {
                        SMapFiles.Add(SMapFile);
                    }
                }
                else if (line.Contains("CN File:"))
                {
                    // Resolved the same way but only stored in CNFile; a later "CN File:" line
                    // replaces it, with an empty string if that later path can't be found.
                    CNFile = line.Substring(line.IndexOf("\t") + 1).Trim();

                    // Set up bed file paths since windows and linux paths are handled differently.

                    // Determine what the path of the file has in terms of periods to know how to extract the filename only.
                    pathPart = CNFile.Contains("..") ? CNFile : new FileInfo(CNFile).Name;

                    // Check if the file exists with this path information. If not, get the path together differently.
                    if (!new FileInfo(CNFile).Exists)
                    {
                        // Attempt to load the bed file from the same path as the cmap.
                        CNFile = Path.GetFullPath(Path.Combine(cmapFilePath, pathPart));

                        // If that still didn't work, attempt to get the fullpath of BedFile.
                        //(This usually handles the Linux case.)
                        if (!new FileInfo(CNFile).Exists) CNFile = Path.GetFullPath(Path.Combine(cmapFilePath, new FileInfo(CNFile).Name));

                        if (!new FileInfo(CNFile).Exists)
                        {
                            CNFile = "";
                        }
                    }
                }
                else if (line.Contains("Aneuploidy File:"))
                {
                    // Same resolution again, stored only in AneuploidyFile, with the last such
                    // line winning.
                    AneuploidyFile = line.Substring(line.IndexOf("\t") + 1).Trim();

                    // Set up bed file paths since windows and linux paths are handled differently.

                    // Determine what the path of the file has in terms of periods to know how to extract the filename only.
                    pathPart = AneuploidyFile.Contains("..") ? AneuploidyFile : new FileInfo(AneuploidyFile).Name;

                    // Check if the file exists with this path information. If not, get the path together differently.
                    if (!new FileInfo(AneuploidyFile).Exists)
                    {
                        // Attempt to load the bed file from the same path as the cmap.
                        AneuploidyFile = Path.GetFullPath(Path.Combine(cmapFilePath, pathPart));

                        // If that still didn't work, attempt to get the fullpath of BedFile.
                        //(This usually handles the Linux case.)
                        if (!new FileInfo(AneuploidyFile).Exists) AneuploidyFile = Path.GetFullPath(Path.Combine(cmapFilePath, new FileInfo(AneuploidyFile).Name));

                        if (!new FileInfo(AneuploidyFile).Exists) AneuploidyFile = "";
                    }
                }
                else if (line.Contains("Fasta DefLine Regex:"))
                {
                    FastaDefLineRegex = line.Substring(line.IndexOf("\t") + 1).Trim();
                }
                else if (line.Contains("#h CMapId"))
                {
                    // Set up the indices for each column
                    cmapHeaderIndex = new CmapHeaderIndex(line);
                }
            }
        }

        /// <summary>
        /// Read only the header of the cmap file.
        /// </summary>
        /// <param name="filename"></param>
        public void LoadCMapFileHeader(string filename)
        {
            // Unlike processHeader, this reader stops at the first line not starting with '#',
            // also reads the two Nickase lines, ignores CN, Aneuploidy and column header lines,
            // and tests Expiration last. Comments is reset, but BedFiles, SMapFiles and
            // BedChromMapEntries keep earlier contents, so a second call meets its "Bed Map:"
            // entries again and Add throws.
            FileName = filename;
            Encrypted = Crypto.IsEncrypted(filename);
            if (Encrypted) filename = Crypto.Decrypt(filename);
            Comments = new StringBuilder();
            try
            {
                using (StreamReader sr = new StreamReader(filename))
                {
                    string cmapFilePath = new FileInfo(filename).DirectoryName;
                    // Peek returns -1 at the end of the stream, which ends the loop; an empty line
                    // reaching line[0] throws and is reported by the catch below.
                    while (sr.Peek() > 0)
                    {
                        // Read a row 
                        var line = sr.ReadLine();
                        if (line[0] != '#') break;

                        Comments.AppendLine(line);
                        if (line.Contains("Label Channels:"))
                        {
                            ChannelCount = Int32.Parse(line.Substring(line.IndexOf("\t") + 1).Trim());
                        }
                        else if (line.Contains("Color:"))
                        {
                            color = line.Substring(line.IndexOf("\t") + 1).Trim();
                        }
                        else if (line.Contains("# Nickase Recognition Site 1:"))
                        {
                            // The site value is the second tab field as it stands, not trimmed; a
                            // line with no tab makes s[1] throw, which the catch reports.
                            var s = line.Split('\t');
                            if (s != null && s.Length > 0)
                            {
                                NickaseSite1 = s[1];
                            }
                        }
                        else if (line.Contains("# Nickase Recognition Site 2:"))
                        {
                            var s = line.Split('\t');
                            if (s != null && s.Length > 0)
                            {
                                NickaseSite2 = s[1];
                            }
                        }
                        else if (line.Contains("Bed File:"))
                        {
                            BedFile = line.Substring(line.IndexOf("\t") + 1).Trim();

                            String pathPart = BedFile.Contains("..") ? BedFile : new FileInfo(BedFile).Name;
                            if (!new FileInfo(BedFile).Exists)
                            {
                                BedFile = Path.GetFullPath(Path.Combine(cmapFilePath, pathPart));

                                if (!new FileInfo(BedFile).Exists)
                                    BedFile = Path.GetFullPath(Path.Combine(cmapFilePath, new FileInfo(BedFile).Name));

                                if (!new FileInfo(BedFile).Exists) BedFile = "";
                            }

                            if (!string.IsNullOrEmpty(BedFile) && !BedFiles.Any(c => c.Contains(BedFile)))
                            {
                                BedFiles.Add(BedFile);
                            }
                        }
                        else if (line.Contains("Bed Map:"))
                        {
                            // Bed Map:  chr#   cmapId
                            string[] s = line.Split('\t');
                            if (s != null && s.Length > 0)
                            {
                                BedChromMapEntries.Add(s[1], long.Parse(s[2]));
                            }
                        }
                        else if (line.Contains("# Fasta DefLine Regex:"))
                        {
                            FastaDefLineRegex = line.Substring(line.IndexOf("\t") + 1).Trim();
                        }
                        else if (line.Contains("# SMap File:"))
                        {
                            String SMapFile = line.Substring(line.IndexOf("\t") + 1).Trim();
                            String pathPart = SMapFile.Contains("..") ? SMapFile : new FileInfo(SMapFile).Name;
                            if (!new FileInfo(SMapFile).Exists)
                            {
                                SMapFile = Path.GetFullPath(Path.Combine(cmapFilePath, pathPart));

                                if (!new FileInfo(SMapFile).Exists)
                                    SMapFile = Path.GetFullPath(Path.Combine(cmapFilePath, new FileInfo(SMapFile).Name));

                                if (!new FileInfo(SMapFile).Exists) SMapFile = "";
                            }

                            if (!string.IsNullOrEmpty(SMapFile) && !SMapFiles.Any(c => c.Contains(SMapFile)))
                            {
                                SMapFiles.Add(SMapFile);
                            }
                        }
                        else if (line.Contains("Expiration:"))
                        {
                            Expiration = DateTime.Parse(line.Substring(line.IndexOf("\t") + 1).Trim());
                            Expired = Expiration < DateTime.Today;
                            // Reading stops at an expired date, so header lines after it are not
                            // applied.
                            if (Expired) break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }

            // remove the temp file if we created one
            if (Encrypted) File.Delete(filename);
        }

        /// <summary>
        /// Read the bed files listed in the cmap header.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public List<string> ReadRefBedEntries(string filename)
        {
            // decrypt if this is a protected file
            var encrypted = Crypto.IsEncrypted(filename);
            if (encrypted) filename = Crypto.Decrypt(filename);

            // LoadCMapFileHeader sets FileName to the path it is given, which here is the
            // decrypted copy when the file was protected.
            LoadCMapFileHeader(filename);

            // remove the temp file if we created one
            if (encrypted) File.Delete(filename);

            // The returned list is the BedFiles field itself, so it includes paths from earlier
            // reads on this instance and any change the caller makes to it changes the instance.
            return BedFiles;
        }

        public void AppendRefBedEntries(List<string> newBeds, string filename)
        {
            // decrypt if this is a protected file
            var encrypted = Crypto.IsEncrypted(filename);
            if (encrypted) filename = Crypto.Decrypt(filename);
            string[] lines = null;

            // skip any bed entries that are already in the cmap file
            var bedFiles = new List<string>();
            // A new path is skipped when any known entry contains it, so "a.bed" is dropped if
            // "C:\beds\a.bed" is already listed; known entries come from BedFiles and so may
            // include paths from earlier reads.
            var refBeds = ReadRefBedEntries(filename);
            foreach (var newBed in newBeds)
            {
                if (!refBeds.Any(c => c.Contains(newBed))) bedFiles.Add(newBed);
            }

            // now save the new beds
            try
            {
                using (StreamReader sr = new StreamReader(filename))
                {
                    var text = sr.ReadToEnd();
                    // Splitting with RemoveEmptyEntries drops blank lines, and WriteLine ends each
                    // line with the platform newline, so every rewrite also removes blank lines
                    // and evens out line endings.
                    lines = text.Split(new[] {"\r\n", "\n", "\r"}, StringSplitOptions.RemoveEmptyEntries);
                }

                // Opening with append false truncates the file, so until this loop ends the file
                // holds only what has been written so far; if there is no "#h CMapId" line, no
                // entry is added.
                using (StreamWriter sw = new StreamWriter(filename, false))
                {
                    foreach (var line in lines)
                    {
                        if (!line.Contains("#h CMapId"))
                        {
                            sw.WriteLine(line);
                        }
                        else
                        {
                            // write the ref bed files before the header 
                            foreach (var entry in bedFiles)
                            {
                                // Second guard: an entry whose exact "# Bed File:" line already
                                // exists is not written again, even if the substring check above
                                // let it through.
                                if (!lines.Any(l => l.Contains(string.Format("# Bed File:\t{0}", entry))))
                                    sw.WriteLine("# Bed File:\t{0}", entry);
                            }

                            sw.WriteLine(line);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure after reading, the read lines are written back; if the read
                // itself failed, lines is still null and the file is left as it was.
                if (lines != null)
                using (StreamWriter sw = new StreamWriter(filename, false))
                {
                    foreach (var line in lines)
                    {
                        sw.WriteLine(line);
                    }
                }
                MessageBox.Show(ex.ToString());
            }

            if (encrypted) File.Delete(filename);
        }

        /// <summary>
        /// Removes every line containing bedFilename anywhere, header or data, and returns true;
        /// after a failure it writes the read lines back and returns false. Matching is by
        /// substring, so "a.bed" also drops a line naming "data.bed".
        /// </summary>
        public static bool CleanRefBedEntries(string refFile, string bedFilename)
        {
            // decrypt if this is a protected file
            var encrypted = Crypto.IsEncrypted(refFile);
            if (encrypted) refFile = Crypto.Decrypt(refFile);
            string[] lines = null;

            try
            {
                using (StreamReader sr = new StreamReader(refFile))
                {
                    var text = sr.ReadToEnd();
                    lines = text.Split(new[] {"\r\n", "\n", "\r"}, StringSplitOptions.RemoveEmptyEntries);
                }


                using (StreamWriter sw = new StreamWriter(refFile, false))
                {
                    foreach (var line in lines.Where(l => !l.Contains(bedFilename)))
                    {
                        sw.WriteLine(line);
                    }
                }
                if (encrypted) File.Delete(refFile);
                return true;

            }
            catch (Exception)
            {
                if (lines != null)
                using (StreamWriter sw = new StreamWriter(refFile, false))
                {
                    foreach (var line in lines)
                    {
                        sw.WriteLine(line);
                    }
                }
                if (encrypted) File.Delete(refFile);
                return false;
            }
        }

        /// <summary>
        /// Unlike ReadRefBedEntries, this reads the file directly and returns a new list holding
        /// the paths as written, without resolving them or touching SMapFiles.
        /// </summary>
        public List<string> ReadRefSMapEntries(string filename)
        {
            // decrypt if this is a protected file
            var encrypted = Crypto.IsEncrypted(filename);
            if (encrypted) filename = Crypto.Decrypt(filename);
            List<string> smaps = new List<string>();
            try
            {
                using (StreamReader sr = new StreamReader(filename))
                {
                    var text = sr.ReadToEnd();
                    string[] lines = text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var line in lines)
                    {
                        // RemoveEmptyEntries keeps lines made only of spaces, so those are skipped
                        // here.
                        if (String.IsNullOrWhiteSpace(line.Trim())) continue;
                        if (line.Contains("# SMap File:"))
                        {
                            const string s = "# SMap File:";
                            // Remove cuts the marker's length from the start of the line, so the
                            // marker must begin the line: "# SMap File:\tx.smap" gives "x.smap"
                            // after Trim.
                            string smap = line.Remove(0, s.Length).Trim();
                            smaps.Add(smap);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

            if (encrypted) File.Delete(filename);

            return smaps;
        }
        public void AppendRefSMapEntries(List<string> entries, string refFileName)
        {
            // unencrypt this is a protected file
            var encrypted = Crypto.IsEncrypted(refFileName);
            if (encrypted) refFileName = Crypto.Decrypt(refFileName);
            string[] lines = null;

            // Remove those that already exist
            List<string> newentries = new List<string>();
            // An entry is skipped when any path already written in the file contains it as a
            // substring; there is no second exact-line check as in the bed version, and each "#h
            // CMapId" line gets all remaining entries.
            var refSMaps = ReadRefSMapEntries(refFileName);
            foreach (var entry in entries)
            {
                bool f = refSMaps.Any(c => c.Contains(entry));
                if (!f) newentries.Add(entry);
            }
            // now save the new beds
            try
            {
                using (StreamReader sr = new StreamReader(refFileName))
                {
                    var text = sr.ReadToEnd();
                    lines = text.Split(new[] {"\r\n", "\n", "\r"}, StringSplitOptions.RemoveEmptyEntries);
                }

                using (StreamWriter sw = new StreamWriter(refFileName, false))
                {
                    foreach (var line in lines)
                    {
                        if (!line.Contains("#h CMapId"))
                        {
                            sw.WriteLine(line);
                        }
                        else
                        {
                            // write the ref smap files before the header 
                            foreach (var entry in newentries)
                            {
                                sw.WriteLine(string.Format("# SMap File:\t{0}", entry));
                            }

                            sw.WriteLine(line);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (lines != null)
                using (StreamWriter sw = new StreamWriter(refFileName, false))
                {
                    foreach (var line in lines)
                    {
                        sw.WriteLine(line);
                    }
                }
                MessageBox.Show(ex.ToString());
            }

            if (encrypted) File.Delete(refFileName);
        }

        public static bool CleanRefSMapEntries(string refFile, string bedFilename)
        {
            // Unencrypted this is a protected file
            var encrypted = Crypto.IsEncrypted(refFile);
            if (encrypted) refFile = Crypto.Decrypt(refFile);
            string[] lines = null;
            try
            {
                using (StreamReader sr = new StreamReader(refFile))
                {
                    var text = sr.ReadToEnd();
                    lines = text.Split(new[] {"\r\n", "\n", "\r"}, StringSplitOptions.RemoveEmptyEntries);
                }

                using (StreamWriter sw = new StreamWriter(refFile, false))
                {
                    // Drops every line containing the given SMap path, with the same substring
                    // matching and the same write-back on failure as CleanRefBedEntries.
                    foreach (var line in lines.Where(l => !l.Contains(bedFilename)))
                    {
                        sw.WriteLine(line);
                    }
                }
                if (encrypted) File.Delete(refFile);
                return false;
            }
            catch (Exception)
            {
                if (lines != null)
                using (StreamWriter sw = new StreamWriter(refFile, false))
                {
                    foreach (var line in lines)
                    {
                        sw.WriteLine(line);
                    }
                }
                if (encrypted) File.Delete(refFile);
                return true;
            }
        }

        /// <summary>
        /// Inserts one "# CN File:" line before each column header line unless that exact line
        /// already exists; other CN File lines stay, and processHeader keeps whichever of them it
        /// reads last.
        /// </summary>
        public void AppendRefCNEntry(string entry, string refFileName)
        {
            // unencrypt this is a protected file
            var encrypted = Crypto.IsEncrypted(refFileName);
            if (encrypted) refFileName = Crypto.Decrypt(refFileName);
            string[] lines = null;

            // now save the new beds
            try
            {
                using (StreamReader sr = new StreamReader(refFileName))
                {
                    var text = sr.ReadToEnd();
                    lines = text.Split(new[] {"\r\n", "\n", "\r"}, StringSplitOptions.RemoveEmptyEntries);
                }

                using (StreamWriter sw = new StreamWriter(refFileName, false))
                {
                    foreach (var line in lines)
                    {
                        if (!line.Contains("#h CMapId"))
                        {
                            sw.WriteLine(line);
                        }
                        else
                        {
                            if (!lines.Where(l => l.Contains(string.Format("# CN File:\t{0}", entry))).Any())
                            {
                                sw.WriteLine(string.Format("# CN File:\t{0}", entry));
                            }

                            sw.WriteLine(line);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (lines != null)
                using (StreamWriter sw = new StreamWriter(refFileName, false))
                {
                    foreach (var line in lines)
                    {
                        sw.WriteLine(line);
                    }
                }
                MessageBox.Show(ex.ToString());
            }


            if (encrypted) File.Delete(refFileName);
        }

        public static bool CleanRefCNEntry(string refFile, string cnFilename)
        {
            // Unencrypted this is a protected file
            var encrypted = Crypto.IsEncrypted(refFile);
            if (encrypted) refFile = Crypto.Decrypt(refFile);
            string[] lines = null;
            try
            {
                using (StreamReader sr = new StreamReader(refFile))
                {
                    var text = sr.ReadToEnd();
                    lines = text.Split(new[] {"\r\n", "\n", "\r"}, StringSplitOptions.RemoveEmptyEntries);
                }
                using (StreamWriter sw = new StreamWriter(refFile, false))
                {
                    // Drops every line containing cnFilename by substring and returns true, or
                    // writes the read lines back and returns false after a failure.
                    foreach (var line in lines.Where(l => !l.Contains(cnFilename)))
                    {
                        sw.WriteLine(line);
                    }
                }
                if (encrypted) File.Delete(refFile);
                return true;
            }
            catch (Exception)
            {
                if (lines != null)
                using (StreamWriter sw = new StreamWriter(refFile, false))
                {
                    foreach (var line in lines)
                    {
                        sw.WriteLine(line);
                    }
                }
                if (encrypted) File.Delete(refFile);
                return false;
            }
        }

        /// <summary>
        /// Works exactly like AppendRefCNEntry but with the "# Aneuploidy File:" marker;
        /// AneuploidyFile likewise ends up holding the last such line read.
        /// </summary>
        public void AppendRefAneuploidyEntry(string entry, string refFileName)
        {
            // unencrypt this is a protected file
            var encrypted = Crypto.IsEncrypted(refFileName);
            if (encrypted) refFileName = Crypto.Decrypt(refFileName);
            string[] lines = null;

            // now save the new beds
            try
            {
                using (StreamReader sr = new StreamReader(refFileName))
                {
                    var text = sr.ReadToEnd();
                    lines = text.Split(new[] {"\r\n", "\n", "\r"}, StringSplitOptions.RemoveEmptyEntries);
                }

                using (StreamWriter sw = new StreamWriter(refFileName, false))
                {
                    foreach (var line in lines)
                    {
                        if (!line.Contains("#h CMapId"))
                        {
                            sw.WriteLine(line);
                        }
                        else
                        {
                            if (!lines.Where(l => l.Contains(string.Format("# Aneuploidy File:\t{0}", entry))).Any())
                            {
                                sw.WriteLine(string.Format("# Aneuploidy File:\t{0}", entry));
                            }

                            sw.WriteLine(line);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (lines != null)
                using (StreamWriter sw = new StreamWriter(refFileName, false))
                {
                    foreach (var line in lines)
                    {
                        sw.WriteLine(line);
                    }
                }
                MessageBox.Show(ex.ToString());
            }


            if (encrypted) File.Delete(refFileName);
        }

        public static bool CleanRefAneuploidyEntry(string refFile, string aneuploidyFile)
        {
            // Unencrypted this is a protected file
            var encrypted = Crypto.IsEncrypted(refFile);
            if (encrypted) refFile = Crypto.Decrypt(refFile);
            string[] lines = null;
            try
            {
                using (StreamReader sr = new StreamReader(refFile))
                {
                    var text = sr.ReadToEnd();
                    lines = text.Split(new[] {"\r\n", "\n", "\r"}, StringSplitOptions.RemoveEmptyEntries);
                }

                using (StreamWriter sw = new StreamWriter(refFile, false))
                {
                    // Same substring removal and write-back as CleanRefCNEntry, keyed on the
                    // aneuploidy path.
                    foreach (var line in lines.Where(l => !l.Contains(aneuploidyFile)))
                    {
                        sw.WriteLine(line);
                    }
                }
                if (encrypted) File.Delete(refFile);
                return true;
            }
            catch (Exception)
            {
                if (lines != null)
                using (StreamWriter sw = new StreamWriter(refFile, false))
                {
                    foreach (var line in lines)
                    {
                        sw.WriteLine(line);
                    }
                }
                if (encrypted) File.Delete(refFile);
                return false;
            }
        }

        public static void UpdateOrInsertColorEntry(string cmapFile, string color)
        {
            if (cmapFile == null) return;
            // unencrypt this is a protected file
            var encrypted = Crypto.IsEncrypted(cmapFile);
            if (encrypted) cmapFile = Crypto.Decrypt(cmapFile);
            string[] lines = null;
            try
            {
                using (StreamReader sr = new StreamReader(cmapFile))
                {
                    var text = sr.ReadToEnd();
                    lines = text.Split(new[] {"\r\n", "\n", "\r"}, StringSplitOptions.RemoveEmptyEntries);
                }

                var newcolor = string.Format("# Color:\t{0}", color);
                bool found = false;
                using (StreamWriter sw = new StreamWriter(cmapFile, false))
                {
                    foreach (var line in lines)
                    {
                        // Matching uses "Color" without the colon, so every line containing that
                        // word, header or not, is replaced by the new color line, once for each
                        // such line.
                        if (!line.Contains("#h CMapId") && !line.Contains("Color"))
                        {
                            sw.WriteLine(line);
                        }
                        else if (line.Contains("Color"))
                        {
                            sw.WriteLine(newcolor);
                            found = true;
                        }
                        else if (line.Contains("#h CMapId"))
                        {
                            // found is set only by Color lines met before the column header, so
                            // when the only Color line follows "#h CMapId", a new line is inserted
                            // before the header and the later one is replaced as well.
                            if (!found)
                                // write the color right before the header line
                                sw.WriteLine(newcolor);
                            sw.WriteLine(line);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (lines != null)
                using (StreamWriter sw = new StreamWriter(cmapFile, false))
                {
                    foreach (var line in lines)
                    {
                        sw.WriteLine(line);
                    }
                }
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                // The finally block removes the decrypted copy on both success and failure.
                if (encrypted) File.Delete(cmapFile);
            }
        }

        public static string SplitCmap(CMap cmap, string xmapFile, List<long> mapIds, QueryReferenceType mapType)
        {
            // Generate the comments first
            string comments = cmap.Comments.ToString();

            string type = mapType == QueryReferenceType.Query ? "_q" : "_r";
            // The output sits beside the alignment file: C:\run\align.xmap with Query gives
            // C:\run\align_q.cmap; any other mapType value gives the "_r" suffix.
            string cmapSplit = Path.Combine(Path.GetDirectoryName(xmapFile),
                Path.GetFileNameWithoutExtension(xmapFile) + type + ".cmap");

            // An existing output is returned as is, without checking which maps it holds, so
            // repeated calls reuse the first file written.
            if (File.Exists(cmapSplit))
            {
                return cmapSplit;
            }

            // generate the maps
            StringBuilder sb = new StringBuilder();
            // Needs cmap.Comments from an earlier read; IDs not found are ignored, and maps come
            // out sorted by ascending CMapId whatever the order of mapIds.
            var maps = cmap.Maps.Where(m => mapIds.Contains(m.CMapId)).OrderBy(m => m.CMapId);
            foreach (var map in maps)
            {
                sb.Append(map.Labels());
            }

            // now write the whole map section out to file

            using (StreamWriter sw = new StreamWriter(cmapSplit, false))
            {
                sw.Write(comments);
                sw.Write(sb.ToString());
            }

            return cmapSplit;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Each map's ToString output is followed by a newline, so the result has one block per
            // map in load order.
            foreach (var map in Maps)
            {
                sb.AppendLine(map.ToString());
            }
            return sb.ToString();
        }
        
        public static string ConvertCmapToXmapPerMap(string cmapFile)
        {
            CMap cmap = new CMap();
            cmap.Load(cmapFile);
            var outxmap = string.Empty;
            var path = Path.GetTempPath();
            foreach (var map in cmap.Maps)
            {
                // Every position field in the row below is this first label's RelPosition, so each
                // alignment has zero length and maps the map onto itself with orientation "+",
                // confidence 100000 and hit string "1M".
                var start = map.ImmutableLabels.FirstOrDefault();

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("# $");
                sb.AppendLine(string.Format("# Reference Maps From:\t{0}", cmapFile));
                sb.AppendLine(string.Format("# Query Maps From:\t{0}", cmapFile));
                sb.AppendLine(string.Format("# XMAP File Version:\t{0}", "0.1"));
                sb.AppendLine(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}",
                    "#h XmapEntryID", "QryContigID", "RefcontigID", "QryStartPos", "QryEndPos",
                    "RefStartPos", "RefEndPos", "Orientation", "Confidence", "HitEnum"));
                sb.AppendLine(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}",
                    "#f int", "int", "int", "float", "float", "float", "float", "string", "float", "string"));
                sb.AppendLine(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}",
                    "1", map.CMapId, map.CMapId, start.RelPosition, start.RelPosition
                    , start.RelPosition, start.RelPosition, "+", "100000", "1M"));

                // Example: cmap C:\m\s.cmap and map 7 give C:\m\s_temp_contig7.xmap, one file per
                // map.
                string fileName = Path.GetFileNameWithoutExtension(cmapFile) + "_temp_contig" +
                                  map.CMapId + ".xmap";
                try
                {
                    // If GetDirectoryName throws, path keeps its earlier value, the temp folder on
                    // the first pass or the last folder used after that, and the catch writes the
                    // file there.
                    path = Path.GetDirectoryName(cmapFile);
                    outxmap = Path.Combine(path, fileName);
                    using (StreamWriter sw = new StreamWriter(outxmap))
                    {
                        sw.Write(sb.ToString());
                    }
                }
                catch (Exception)
                {
                    outxmap = Path.Combine(path, fileName);
                    using (StreamWriter sw = new StreamWriter(outxmap))
                    {
                        sw.Write(sb.ToString());
                    }
                }
            }

            // Only the first map's file path is returned, built from path as the last pass left
            // it; with no maps the ?. yields an empty ID and the name ends in "_temp_contig.xmap".
            string file = Path.GetFileNameWithoutExtension(cmapFile) + "_temp_contig" + cmap.Maps.FirstOrDefault()?.CMapId + ".xmap";
            return Path.Combine(path, file);
        }
        public static string ConvertCmapToXmap(string cmapFile)
        {
            CMap cmap = new CMap();
            cmap.Load(cmapFile);
            var outxmap = string.Empty;
            var path = Path.GetTempPath();
            // All maps go into one "<name>_temp.xmap" file, written with its header lines even
            // when Load found no maps.
            string fileName = Path.GetFileNameWithoutExtension(cmapFile) + "_temp.xmap";

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("# $");
            sb.AppendLine(string.Format("# Reference Maps From:\t{0}", cmapFile));
            sb.AppendLine(string.Format("# Query Maps From:\t{0}", cmapFile));
            sb.AppendLine(string.Format("# XMAP File Version:\t{0}", "0.1"));
            sb.AppendLine(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}",
                "#h XmapEntryID", "QryContigID", "RefcontigID", "QryStartPos", "QryEndPos",
                "RefStartPos", "RefEndPos", "Orientation", "Confidence", "HitEnum"));
            sb.AppendLine(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}",
                "#f int", "int", "int", "float", "float", "float", "float", "string", "float", "string"));
            // Entry IDs count from 1 in Maps order, so three maps give the rows 1, 2 and 3.
            int i = 1;
            foreach (var map in cmap.Maps)
            {
                var start = map.ImmutableLabels.FirstOrDefault();
                sb.AppendLine(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}",
                    i++, map.CMapId, map.CMapId, start.RelPosition, start.RelPosition
                    , start.RelPosition, start.RelPosition, "+", "100000", "1M"));
            }
            try
            {
                path = Path.GetDirectoryName(cmapFile);
                outxmap = Path.Combine(path, fileName);
                using (StreamWriter sw = new StreamWriter(outxmap))
                {
                    sw.Write(sb.ToString());
                }
            }
            catch (Exception)
            {
                // Reached after a failure; path is the cmap folder if GetDirectoryName succeeded,
                // otherwise still the temp folder.
                outxmap = Path.Combine(path, fileName);
                using (StreamWriter sw = new StreamWriter(outxmap))
                {
                    sw.Write(sb.ToString());
                }
            }
            return outxmap;
        }

    }

}
