/*
 * Loads a BED-style tab-separated interval file into BEDModel records sorted by numeric chromosome
 * id and then start. ReadBEDMapFile reads the whole file at once and collects "#Bed Map:" lines
 * into an id-to-name table. It takes a minimum feature size from a "# Min Size:" line and turns
 * every other non-comment line into a record. Along the way it puts reversed coordinates in order,
 * drops short features and fills in a random translucent colour when a line gives none. Chromosome
 * names that are not numbers are resolved through the name-to-id table passed to Load.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Models
{
    public class BEDMap
    {
        /// <summary>
        /// Filled from "#Bed Map:" lines as id to name. Entries accumulate across loads on the same
        /// instance.
        /// </summary>
        public Dictionary<int, string> BedChromMapIds = new Dictionary<int, string>();
        public List<BEDModel> BedModels;
        public string FileName;
        /// <summary>
        /// Features whose end minus start is below this are dropped. A "# Min Size:" line replaces
        /// the value for the lines after it, and the new value persists on the instance into later
        /// loads.
        /// </summary>
        private double minBedSize = 10;

        public BEDMap()
        {
            BedModels = new List<BEDModel>();
        }

        /// <summary>
        /// When the file is missing, returns 0 and leaves the existing records as they are.
        /// Otherwise it replaces BedModels and returns how many records survived filtering.
        /// </summary>
        public int Load(string filename, Dictionary<string, long> bedChromMapEntries)
        {
            if (!File.Exists(filename))
                return 0;
            FileName = filename;
            // Sorted by ChromId and then start. Rows whose chromosome could not be resolved have
            // ChromId -1, so they sort first.
            BedModels =
                (from bm in ReadBEDMapFile(filename, bedChromMapEntries) orderby bm.ChromId, bm.ChromeStart select bm)
                    .ToList();
            return BedModels.Count;
        }

        private List<BEDModel> ReadBEDMapFile(string filename, Dictionary<string, long> bedChromMapEntries)
        {
            var minNumberColumns = 3;
            var random = new Random();
            var model = new List<BEDModel>();

            try
            {
                using (var sr = new StreamReader(filename))
                {
                    string[] stringSeparators = {"\r\n", "\n", "\r"};
                    var text = sr.ReadToEnd();
                    // Accepts Windows, Unix or old Mac line endings, and blank lines are dropped
                    // here.
                    var lines = text.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries);
                    var delimiters = new[] {'\t'};
                    var lineCnt = 0;
                    foreach (var l in lines)
                    {
                        if (!String.IsNullOrWhiteSpace(l.Trim()))
                        {
                            // Map lines are tab-separated as marker, numeric id and name. A
                            // non-numeric or repeated id throws, which ends the read through the
                            // catch and returns the records parsed so far.
                            if (l.Contains("#Bed Map:"))
                            {
                                var parts = l.Split('\t');
                                if (parts != null && parts.Length > 0)
                                    BedChromMapIds.Add(int.Parse(parts[1]), parts[2]);
                            }
                            else
                            {
                                // This line also starts with '#', so it sets the size and is not
                                // itself treated as a record.
                                if (l.Contains("# Min Size:"))
                                    minBedSize = double.Parse(l.Split('\t')[1], CultureInfo.InvariantCulture);  
                                if (l[0] != '#')
                                {
                                    var values = l.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                                    // A short row stops the whole read after the message, but the
                                    // records already parsed are kept and returned.
                                    if (values.Count() < minNumberColumns)
                                    {
                                        MessageBox.Show(
                                            "Invalid BED files. Please verify that there are a minimum of 3 tab delimited columns.\r\n\r\nExample: 2/t194667533/t194700074/tdelete/t-1/t+/t0/t0/t255,0,0",
                                            "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                        break;
                                    }
                                    var bedModel = new BEDModel();

                                    #region "Parse Values"

                                    bedModel.Chrom = values[0];
                                    if (values[1] == null)
                                        bedModel.ChromeStart = 0;
                                    else
                                    {
                                        long result;
                                        // Coordinates written as decimals are rounded: "1500.6"
                                        // fails long parsing and becomes 1501.
                                        var isParsed = long.TryParse(values[1], out result);
                                        if (!isParsed)
                                        {
                                            double resultDouble = double.Parse(values[1], CultureInfo.InvariantCulture);
                                            bedModel.ChromeStart = (long) Math.Round(resultDouble);
                                        }
                                        else
                                            bedModel.ChromeStart = result;
                                    }

                                    if (values[2] == null)
                                        bedModel.ChromeEnd = 0;
                                    else
                                    {
                                        long result;
                                        var isParsed = long.TryParse(values[2], out result);
                                        if (!isParsed)
                                        {
                                            double resultDouble = double.Parse(values[2], CultureInfo.InvariantCulture);
                                            bedModel.ChromeEnd = (long) Math.Round(resultDouble);
                                        }
                                        else
                                            bedModel.ChromeEnd = result;
                                    }
                                    #endregion
                                    // Reversed intervals are put in order so that start ≤ end; for
                                    // example, 900..500 becomes 500..900.
                                    if (bedModel.ChromeStart > bedModel.ChromeEnd)
                                    {
                                        bedModel.SwapStartEnd();
                                    }
                                    // With the default of 10, a feature at 100..105 (span 5) is
                                    // skipped, while 100..110 is kept.
                                    if (Math.Abs(bedModel.ChromeEnd - bedModel.ChromeStart) < minBedSize)
                                        continue;
                                    if (values.Count() > 3) bedModel.Name = values[3];
                                    if (values.Count() > 4)
                                        bedModel.Score = values[4] == null ? 0 : Int32.Parse(values[4]);
                                    if (values.Count() > 5) bedModel.Strand = values[5] == null ? "+" : values[5];
                                    // The default colour is a random RGB with alpha (int)(255*.3)
                                    // = 76. The shared Random gives each record its own colour.
                                    bedModel.ItemRgb = String.Format("{0},{1},{2},{3}", random.Next(255),
                                        random.Next(255),
                                        random.Next(255), (int) (255*.3));
                                    // A ninth column that is present and non-empty overrides the
                                    // random colour, with any double quotes removed.
                                    if (values.Count() > 8 && !string.IsNullOrEmpty(values[8]))
                                        bedModel.ItemRgb = values[8].Replace("\"", "");

                                    long outResult;
                                    // A numeric chromosome column is used as its own id. Otherwise
                                    // the name is looked up in the table passed to Load, and
                                    // unknown names get -1.
                                    if (long.TryParse(values[0], out outResult))
                                        bedModel.ChromId = outResult;
                                    else
                                        bedModel.ChromId = bedChromMapEntries.ContainsKey(values[0])
                                            ? bedChromMapEntries[values[0]]
                                            : -1;
                                    model.Add(bedModel);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any unexpected error is shown, and the records read up to that point are still
                // returned.
                MessageBox.Show(e.ToString());
            }
            return model;
        }
    }
}
