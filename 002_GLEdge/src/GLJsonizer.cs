/*
 * Turns an anchor xmap file and a folder of per-contig query xmap files into JSON files under a
 * root folder, plus a status file and a summary file. CreateOutputDir must run first, because it
 * fills in the AnchorFiles and QueryFiles paths that CleanOutputFiles and Start rely on. Start
 * loads the anchor map into one shared GLViewModel and writes a sample-level file. It then walks
 * each chromosome id in ascending order, writing one anchor file per id and appending a progress
 * line. For each anchor, matching contig files are processed in parallel, each by its own
 * GLViewModel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GLViewer3;
using Models;

namespace GLEdge
{
    public class GLJsonizer
    {
        /// <summary>
        /// Json1Dir and Json2Dir are set by CreateOutputDir, and CurrentAnchorId is overwritten on
        /// each pass of the anchor loop.
        /// </summary>
        GLJsonOptions options;
        /// <summary>
        /// The one view model reused for every anchor; the query work builds separate instances
        /// instead.
        /// </summary>
        GLViewModel _glViewModel;
        int[] anchorIds;
        /// <summary>
        /// Keyed by anchor id; only the first model stored for an id is kept.
        /// </summary>
        Dictionary<int, GLModel3> glModels = new Dictionary<int, GLModel3>();

        BackgroundWorker _bw = null;

        /// <summary>
        /// For a name such as "sample_contig12_r", group 2 is "12" and group 3 is "_r", because the
        /// greedy first group backtracks only as far as needed.
        /// </summary>
        Regex contigIdPattern = new Regex(@"(.+contig)(\d+)([\w_-]*)");
        string statusFile, summaryFile;
        /// <summary>
        /// Running total across all anchors, written to the summary at the end.
        /// </summary>
        int completedQueries;

        public GLJsonizer(GLJsonOptions _options)
        {
            options = _options;
            statusFile = Path.Combine(options.JsonRoot, "status.txt");
            summaryFile = Path.Combine(options.JsonRoot, "summary.txt");
            _glViewModel = new GLViewModel();
        }

        /// <summary>
        /// Any exception while creating folders yields false. If JsonRoot is empty, the subfolder
        /// paths become relative to the working directory.
        /// </summary>
        public bool CreateOutputDir()
        {
            try
            {
                if (!string.IsNullOrEmpty(options.JsonRoot) && !Directory.Exists(options.JsonRoot))
                {
                    Directory.CreateDirectory(options.JsonRoot);
                }
                // Stored back into options so that CleanOutputFiles and the writers use the same
                // paths.
                options.Json1Dir = Path.Combine(options.JsonRoot, "AnchorFiles");
                if (!Directory.Exists(options.Json1Dir))
                {
                    Directory.CreateDirectory(options.Json1Dir);
                }

                options.Json2Dir = Path.Combine(options.JsonRoot, "QueryFiles");
                if (!Directory.Exists(options.Json2Dir))
                {
                    Directory.CreateDirectory(options.Json2Dir);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes only files, not subfolders, in the root and both subfolders. It returns false
        /// only when the root folder does not exist.
        /// </summary>
        public bool CleanOutputFiles()
        {
            if (Directory.Exists(options.JsonRoot))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(options.JsonRoot);
                foreach (FileInfo file in dirInfo.GetFiles())
                {
                    file.Delete();
                }
                DirectoryInfo dirInfo1 = new DirectoryInfo(options.Json1Dir);
                foreach (FileInfo file in dirInfo1.GetFiles())
                {
                    file.Delete();
                }
                DirectoryInfo dirInfo2 = new DirectoryInfo(options.Json2Dir);
                foreach (FileInfo file in dirInfo2.GetFiles())
                {
                    file.Delete();
                }
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// The first load passes ReloadXmap1.True. Anchor and query files are produced only if that
        /// load succeeds.
        /// </summary>
        public void Start()
        {
            var loaded = _glViewModel.LoadXmap1(options.Xmap1, options.CurrentAnchorId, options.Confidence, options.SampleId, ReloadXmap1.True);
            if (loaded)
            {
                _glViewModel.WriteXmapJson(options.SampleId, options.Json1Dir);
                computeJsons();
            }
        }

        void AsyncComputeJson()
        {
            _bw = new BackgroundWorker();

            //Tell the background worker to raise the "DoWork" ,"ProgressChanged" and "RunWorkerCompleted" events
            _bw.WorkerReportsProgress = true;
            //Assign the event handler for the "DoWork" event 
            _bw.DoWork += new DoWorkEventHandler(computeAnchorJsons);
            //Assign the event handler for the "ProgessChanged" event    
            _bw.ProgressChanged += new ProgressChangedEventHandler(AnchorProgressChanged);
            //Assign the event handler for the "RunWorkerCompleted" event 
            _bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(computeAnchorJsonsCompleted);
            _bw.RunWorkerAsync();
        }

        void AnchorProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        private void computeAnchorJsonsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        private void computeAnchorJsons(object sender, DoWorkEventArgs e)
        {
        }

        private void computeJsons()
        {
            int successCount = 0;

            // Ids are sorted ascending and narrowed to int before the loop.
            anchorIds = _glViewModel.GetChromosomeIds().OrderBy(i => i).Select(i => (int)i).ToArray();

            foreach (var anchorId in anchorIds)
            {
                // Set before the load so the later calls write under the current anchor id.
                options.CurrentAnchorId = anchorId;
                _glViewModel.LoadXmap1(options.Xmap1, options.CurrentAnchorId, options.Confidence, options.SampleId, ReloadXmap1.False);
                if (!glModels.Keys.Contains(options.CurrentAnchorId))
                {
                    glModels.Add(options.CurrentAnchorId, _glViewModel.Model);
                }
                _glViewModel.WriteAnchorJson(options.CurrentAnchorId, options.Json1Dir);
                successCount++;
                // Multiplying before dividing keeps integer math from dropping to zero. For
                // example, 3 of 8 anchors gives 300/8 = 37, so "37% done".
                string progress = (successCount*100/anchorIds.Length) + "% done";
                // Appends, so the file gains one line per anchor.
                using (StreamWriter writer = File.AppendText(statusFile))
                {
                    writer.WriteLine(progress);
                }

                // The query step is skipped when the folder is null or missing.
                if (options.Xmap2Dir != null && Directory.Exists(options.Xmap2Dir))
                {
                    var xMap2s  = Directory.GetFiles(options.Xmap2Dir, "*contig*.xmap");
                    var queryIds = _glViewModel.GetQueryIds();
                    var glMaps = _glViewModel.Model.Tracks[0].GLQueries;
                    // Each query gets a new GLMap built from the model's map, so the parallel
                    // workers do not receive the model's own GLMap objects.
                    computeQryJsons(options.CurrentAnchorId, glMaps.Select(g => new GLMap()
                        {
                            GlobalId = g.GlobalId,
                            Id = g.Id,
                            Orientation = g.Orientation,
                            GlLabels = g.GlLabels.ShallowCopy()
                        }).ToList(), xMap2s, queryIds, 
                        new Config()
                        {
                            StretchMatches = StretchMatches.Off,
                            StretchMatchgroups = StretchMatchgroups.Off,
                            MoleculeAlignment = MoleculeAlignment.Pack, 
                            SortMolsConfidence = true, 
                            TestMode = false
                        });

                    // Counts the anchor's query maps, not the number of contig files actually
                    // processed.
                    completedQueries += glMaps.Count;

                }
            }
            // Overwrites the summary with tab-separated, CRLF-joined counts.
            File.WriteAllText(summaryFile, $"Anchors\t{successCount}\r\nQueries\t{completedQueries}");
        }

        /// <summary>
        /// First filters the files by id, then processes the kept files in parallel.
        /// </summary>
        void computeQryJsons(int anchorId, List<GLMap> glMaps, string[] xMap2s, List<long> queryIds, Config config)
        {
            var selectedXmap2s = new List<string>();
            foreach (var xmap2 in xMap2s)
            {
                // Group 2 is the run of digits after the last "contig" in the name.
                long queryId;
                // Only files with an id in the model's query id list are kept, so stray files in
                // the folder are skipped.
                if (!long.TryParse(contigIdPattern.Match(Path.GetFileNameWithoutExtension(xmap2)).Groups[2].Value, out queryId) || !queryIds.Contains(queryId)) continue;
                selectedXmap2s.Add(xmap2);
            }

            // Each file gets a fresh GLViewModel, so no view model state is shared between
            // threads.
            Parallel.ForEach(selectedXmap2s, (xmap2) =>
            {
                // Cannot fail here, because the filter above kept only names whose id parsed.
                long queryId = long.Parse(contigIdPattern.Match(Path.GetFileNameWithoutExtension(xmap2)).Groups[2].Value);
                // First needs a map with this id; if there is none, it throws, and
                // Parallel.ForEach rethrows that as an AggregateException.
                var glMap = glMaps.First(m => m.Id == queryId);
                GLViewModel viewModel = new GLViewModel();
                viewModel.UpdateGLModel2QryMols(anchorId, glMap, xmap2, options.Confidence, config, options.Json2Dir);
            }
           );
        }
    }
    /// <summary>
    /// Plain field bag; SampleId defaults to 1.
    /// </summary>
    public class GLJsonOptions
    {
        public string Xmap1;
        public string Xmap2Dir;
        public string JsonRoot;
        public string Json1Dir;
        public string Json2Dir;
        public int SampleId = 1, CurrentAnchorId;
        public int Confidence;
    }

}
