/*
 * Reads a tab-separated copy-number table into lists of positions and smoothed values, grouped by
 * chromosome. Load resolves the path, and ReadCNFile sends the first line to ProcessHeader, which
 * records where the Chromosome, PhysicalPosition, SmoothCopyNumber and Mask columns sit. Every
 * later line goes to ProcessRecord, which reads the fields at those positions. A read or parse
 * error shows a message box and keeps what was loaded before it.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.IO;
using System.Windows.Forms;

namespace Models
{
    public class CopyNumberMap
    {
        /// <summary>
        /// The key is the chromosome number, and each list keeps the order of the file.
        /// </summary>
        public Dictionary<int, List<CopyNumberModel>> CopyNumbers = new Dictionary<int, List<CopyNumberModel>>();

        private const char Delimiter = '\t';
        private int _chromosomeIndex;
        private int _physicalPositionIndex;
        private int _smoothCopyNumberIndex;
        /// <summary>
        /// If the header lacks any of these names, that index stays 0, the first column.
        /// </summary>
        private int _maskIndex;

        /// <summary>
        /// Returns the number of chromosomes seen, not the number of rows.
        /// </summary>
        public int Load(string filename)
        {
            // Falls back to the bare name relative to the working directory, and reads that file.
            if(!File.Exists(filename) && !File.Exists(filename = Path.GetFileName(filename)))
                return 0;

            ReadCNFile(filename);

            return CopyNumbers.Count;
        }

        private void ReadCNFile(string filename)
        {
            var line = "";
            try
            {
                using (var sr = new StreamReader(filename))
                {
                    var foundHeader = false;
                    while ((line = sr.ReadLine()) != null)
                    {                        
                        // There is no blank-line check here. The very first line is the header
                        // even if it is empty, and a later empty line reaches ProcessRecord, where
                        // reading the chromosome throws and ends the read.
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
                MessageBox.Show(e + string.Format("\r\n\r\n File {0} line {1}", filename, line));
            }
        }        

        /// <summary>
        /// Always returns true, so only the first line is used as the header.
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
                    case "PhysicalPosition":
                        _physicalPositionIndex = i;
                        continue;
                    case "SmoothCopyNumber":
                        _smoothCopyNumberIndex = i;
                        continue;
                    case "Mask":
                        _maskIndex = i;
                        continue;
                    default: continue;
                }
            }
            return true;
        }

        private void ProcessRecord(string line)
        {
            var columns = line.Split(Delimiter);
            int chrom;
            // A chromosome that is not an integer throws and stops the whole load, unlike the
            // fields below, which only skip the row.
            chrom = int.Parse(columns[_chromosomeIndex]);
            List<CopyNumberModel> copyNumbers;
            // The list is created before the row is checked, so a chromosome whose rows all fail
            // still appears with an empty list and counts in Load's result.
            if(!CopyNumbers.ContainsKey(chrom))
                copyNumbers = CopyNumbers[chrom] = new List<CopyNumberModel>();
            else
                copyNumbers = CopyNumbers[chrom];
            int physicalPosition;
            int mask;
            // Rows whose Mask, PhysicalPosition or SmoothCopyNumber column does not parse are
            // skipped silently. The mask value itself is not stored.
            if (!int.TryParse(columns[_maskIndex], out mask))
                return;
            if (!int.TryParse(columns[_physicalPositionIndex], out physicalPosition))
                return;
            float copyNum;
            if (!float.TryParse(columns[_smoothCopyNumberIndex], NumberStyles.Float, CultureInfo.InvariantCulture, out copyNum))
                return;
            // Example: with the header "Chromosome\tPhysicalPosition\tSmoothCopyNumber\tMask", the
            // row "3\t120000\t2.05\t0" adds (120000, 2.05) to chromosome 3.
            copyNumbers.Add(new CopyNumberModel { Position = physicalPosition, Value = copyNum});

        }
    }

    public class CopyNumberModel
    {
        public int Position { get; set; }
        public float Value { get; set; }
    }
}
