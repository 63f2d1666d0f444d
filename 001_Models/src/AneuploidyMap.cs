/*
 * Reads a tab-separated table of per-chromosome aneuploidy calls into a dictionary keyed by
 * chromosome number. Load checks that the file exists, then ReadAneuploidyFile streams the lines.
 * The first non-empty line goes to ProcessHeader, which records where the Chromosome, Type and
 * ZValue columns sit; every later non-empty line goes to ProcessRecord, which reads the fields at
 * those positions. Any read or parse error shows a message box and ends the load, keeping the
 * records added so far.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Models
{
    public class AneuploidyMap
    {
        /// <summary>
        /// There is one model per chromosome, so a second row for the same chromosome makes Add
        /// throw, and the catch below then ends the whole read.
        /// </summary>
        public Dictionary<int, AneuploidyModel> AneuploidyModels = new Dictionary<int, AneuploidyModel>();

        private const char Delimiter = '\t';
        /// <summary>
        /// ProcessHeader sets these column positions. If the header lacks a name, its index stays
        /// 0, so that value is read from the first column.
        /// </summary>
        private int _chromosomeIndex;
        private int _aneuploidyTypeIndex;
        private int _zValueIndex;

        /// <summary>
        /// Returns the number of chromosomes loaded, or 0 when neither the path nor its bare file
        /// name exists.
        /// </summary>
        public int Load(string filename)
        {
            if (!File.Exists(filename) && !File.Exists(Path.GetFileName(filename)))
                return 0;

            ReadAneuploidyFile(filename);

            return AneuploidyModels.Count;
        }

        private void ReadAneuploidyFile(string filename)
        {
            var line = "";
            try
            {
                using (var sr = new StreamReader(filename))
                {
                    var foundHeader = false;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line.Length == 0) continue;
                        if (!foundHeader)
                        {
                            foundHeader = ProcessHeader(line);
                            continue;
                        }
                        ProcessRecord(line);
                    }
                }
            }
            catch (Exception e)
            {
                // The message shows the last line read, which is the line that failed when a parse
                // throws.
                MessageBox.Show(e + string.Format("\r\n\r\n File {0} line {1}", filename, line));
            }
        }

        /// <summary>
        /// Always returns true, so exactly one header line is taken: the first non-empty one.
        /// </summary>
        private bool ProcessHeader(string line)
        {
            var columns = line.Split(Delimiter);
            for (int i = 0; i < columns.Length; i++)
            {
                switch (columns[i])
                {
                    case "Chromosome":
                        _chromosomeIndex = i;
                        continue;
                    case "Type":
                        _aneuploidyTypeIndex = i;
                        continue;
                    case "ZValue":
                        _zValueIndex = i;
                        continue;
                    default: continue;
                }
            }
            return true;
        }

        private void ProcessRecord(string line)
        {
            var columns = line.Split(Delimiter);
            // Example: with the header "Chromosome\tType\tZValue" and the row "7\tgain\t3.5", key
            // 7 gets ZValue 3.5. The z-value is parsed with the invariant culture, so a dot is the
            // decimal mark in every locale.
            var chrom = int.Parse(columns[_chromosomeIndex]);
            var type = columns[_aneuploidyTypeIndex];
            var zValue = float.Parse(columns[_zValueIndex], CultureInfo.InvariantCulture);
            
            AneuploidyModels.Add(chrom, new AneuploidyModel {Chrom = chrom,AneuploidyType = type, ZValue = zValue});
        }
    }

    public class AneuploidyModel
    {
        public int Chrom { get; set; }
        public string AneuploidyType { get; set; }
        public float ZValue { get; set; }
    }
}
