using System;
using System.Collections.Generic;
using System.IO;

using Utility;

namespace Models
{
    /*
    # obj == Scaffold with its range in bp, LabeledContig as a and its range in nBP, gap as N and its size

    # 2      Obj_Name        (scaf in particular XMAP range)
    # 3      Obj_start       (scaf start)
    # 4      Obj_end         (scaf stop)
    # 5      PartNum         (enumerated starting at 1 for each object)
    # 6      Compnt_Type     (W == LabeledContig; A == gap)
    # 7      Compnt_Id       (LabeledContig reference id; NA for 'A'; bp length for 'A' )
    # 8      Compnt_start    (LabeledContig start; NA for 'A'; gap type for 'A')
    # 9      Compnt_end      (LabeledContig end; NA for 'A'; linkage for 'A')
    # 10     Orientation     (for 'W' components, the orientation; for 'A', the probability of abcedence at that site)

    # legacy
    # = 7	Compnt_Id	(LabeledContig reference id; NA for 'A'; bp length for 'A' )
    # = 8	Compnt_start	(LabeledContig start; NA for 'A'; gap type for 'A')
    # = 9	Compnt_end	(LabeledContig end; NA for 'A'; linkage for 'A')

                W Contigs that agree with ref
                N breaks BW those contigs
     */

    public class AGPModel
    {
        /// <summary>
        /// Object name contigId
        /// </summary>
        public string ObjectName { get; set; }

        /// <summary>
        /// Current Contig start position
        /// </summary>
        public double ObjectStart { get; set; }

        /// <summary>/// 
        /// Current Contig end position
        /// </summary>
        public double ObjectEnd { get; set; }

        /// <summary>
        /// 1-based
        /// </summary>
        public int PartNumber { get; set; }

        /// <summary>
        /// 'W' or 'N'
        /// </summary>
        public Char ComponentType { get; set; }

        /// <summary>
        /// was Component Alignment
        /// </summary>
        public string ComponentId_GapLength { get; set; }

        /// <summary>
        /// was Component Start
        /// </summary>
        public string ComponentStart_GapType { get; set; }

        /// <summary>
        /// was Component End
        /// </summary>
        public string ComponentEnd_Linkage { get; set; }

        /// <summary>
        /// was Orientation("+" or "-")
        /// </summary>
        public string Orientation_LinkageEvidence { get; set; }

        /// <summary>
        /// Start location in bases of overlap on the left (for use with agp_log)
        /// </summary>
        public string OverlapObjStart { get; set; }

        /// <summary>
        /// Stop location in bases of overlap on the right (for use with agp_log)
        /// </summary>
        public string OverlapObjEnd { get; set; }

        /// <summary>
        /// Version of the anchor/component that overlaps with the current contig
        /// </summary>
        public float OverlapComponentConfidence { get; set; }

        /// <summary>
        /// Labels
        /// </summary>
        public List<Label> ObjectLabels { get; set; }

        /// <summary>
        /// OverlapComponentConfidence and ObjectLabels are not copied; the clone has 0 and null
        /// there.
        /// </summary>
        public AGPModel Clone()
        {
            return new AGPModel()
            {
                ObjectName = this.ObjectName,
                ObjectStart = this.ObjectStart,
                ObjectEnd = this.ObjectEnd,
                PartNumber = this.PartNumber,
                ComponentType = this.ComponentType,
                ComponentId_GapLength = this.ComponentId_GapLength,
                ComponentStart_GapType = this.ComponentStart_GapType,
                ComponentEnd_Linkage = this.ComponentEnd_Linkage,
                Orientation_LinkageEvidence = this.Orientation_LinkageEvidence,
                OverlapObjStart = this.OverlapObjStart,
                OverlapObjEnd = this.OverlapObjEnd
            };
        }

        /// <summary>
        /// The log form adds the two overlap columns, matching the header written to the _agp_log
        /// file.
        /// </summary>
        public string ToString(bool log = false)
        {
            if (!log)
            {
                return
                    string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}",
                        ObjectName, ObjectStart, ObjectEnd, PartNumber, ComponentType,
                        ComponentId_GapLength, ComponentStart_GapType, ComponentEnd_Linkage, Orientation_LinkageEvidence);
            }

            return
                string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}",
                        ObjectName, ObjectStart, ObjectEnd, PartNumber, ComponentType,
                        ComponentId_GapLength, ComponentStart_GapType, ComponentEnd_Linkage,
                        Orientation_LinkageEvidence, OverlapObjStart, OverlapObjEnd);
        }


        /// <summary>
        /// Writes two files: the layout file and, beside it, name_agp_log.txt holding only rows
        /// whose OverlapObjStart is at least 1. A null filename writes nothing.
        /// </summary>
        public static void Save(List<AGPModel> agpModels, string filename)
        {

            StreamWriter sw;

            if (filename == null)
            {
                return;
            }

            using (sw = File.CreateText(filename))
            {
                sw.WriteLine("##agp-version\t2.0");
                sw.WriteLine("# ORGANISM: unknown");
                sw.WriteLine("# TAX_ID: unknown");
                sw.WriteLine("# ASSEMBLY NAME: unknown");

                // Date follows the current culture's short date format.
                sw.WriteLine("# ASSEMBLY DATE: " + DateTime.Now.ToShortDateString());

                sw.WriteLine("# GENOME CENTER: unknown");
                sw.WriteLine("# DESCRIPTION: none");
                sw.WriteLine("# Obj_Name\tObj_Start\tObj_End\tPartNum\tCompnt_Type\tCompntId_GapLength\tCompntStart_GapType\tCompntEnd_Linkage\tOrientation_LinkageEvidence");

                foreach (var aGPModel in agpModels)
                {
                    sw.WriteLine(aGPModel.ToString());
                }
            }

            using (sw = File.CreateText(Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename) + "_agp_log.txt")))
            {
                sw.WriteLine("##agp overlapped components after overlap removal");
                sw.WriteLine("# Obj_Name\tObj_Start\tObj_End\tPartNum\tCompnt_Type\tCompntId_GapLength\tCompntStart_GapType\tCompntEnd_Linkage\tOrientation_LinkageEvidence\tOverlap_ObjStart\tOverlap_ObjEnd");

                foreach (var agpModel in agpModels)
                {
                    // A non-null OverlapObjStart must be an integer, or int.Parse throws and the
                    // log file is left partly written.
                    if (agpModel.OverlapObjStart != null && int.Parse(agpModel.OverlapObjStart) >= 1)
                    {
                        sw.WriteLine(agpModel.ToString(true));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps component ids to names from a tab-separated key file whose first non-comment line is
    /// the header.
    /// </summary>
    public class AGPKeyMap
    {
        public Dictionary<string, AGPKeyModel> AGPKeyModels = new Dictionary<string, AGPKeyModel>();

        private const char Delimiter = '\t';

        private int _componentIdIndex;

        private int _componentNameIndex;

        /// <summary>
        /// Returns -1 when the file is missing, otherwise 0 even if reading failed, since read
        /// errors are only shown in a message box.
        /// </summary>
        public int Load(string filename)
        {
            if (!File.Exists(filename) && !File.Exists(filename = Path.GetFileName(filename)))
                return -1;

            ReadAGPKeyFile(filename);

            return 0;
        }


        private void ReadAGPKeyFile(string filename)
        {
            string line = "";

            try
            {
                using (StreamReader sr = new StreamReader(filename))
                {
                    bool headerFlag = false;

                    while ((line = sr.ReadLine()) != null)
                    {
                        // A line with leading spaces before '#' is a comment too.
                        line = line.TrimStart();

                        //skip comment and empty lines
                        if (line.Length == 0 || line[0] == '#') continue;

                        if (headerFlag == false)
                        {
                            headerFlag = ProcessHeader(line);
                            continue;
                        }

                        ProcessRecord(line);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex + string.Format("\r\n\r\n File {0} line {1}", filename, line));
            }

        }

        /// <summary>
        /// Any first non-comment line counts as the header; columns not found leave their index at
        /// 0, the first column.
        /// </summary>
        private bool ProcessHeader(string line)
        {
          
            string[] words = line.Split(Delimiter);

            for (int i = 0; i < words.Length; i++)
            {
                switch (words[i])
                {
                    case "CompntId":
                        _componentIdIndex = i;
                        break;
                    case "CompntName":
                        _componentNameIndex = i;
                        break;
                }
            }
          

            return true;
        }


        private void ProcessRecord(string line)
        {
            string[] words = line.Split(Delimiter);
            string key = words[_componentIdIndex];
            string value = words[_componentNameIndex];

            // A repeated component id makes Add throw, which stops reading the rest of the file.
            AGPKeyModels.Add(key, new AGPKeyModel() { ComponentId = key, ComponentIdName = value });
        }
    }

    public class AGPKeyModel
    {
        public string ComponentId { get; set; }

        public string ComponentIdName { get; set; }
    }
}
