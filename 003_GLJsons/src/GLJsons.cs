using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GLEdge;
using GLViewer3;
using Models;

namespace GLJsons
{
	public class GLJsons
	{
		private static GLViewModel _glViewModel;
		private static int _currentAnchorId;
		private static int confidence;

		public static string xmap2Dir; // optional
		public static string jsonRoot; // optional, automatically use "json" folder under input directory if not exist.
		public static string json1Dir; // json1dir = "json root"/AnchorFiles. 
		public static string json2Dir; // json2dir = "json root"/QueryFiles. 

		static Dictionary<int, GLModel3> glModels = new Dictionary<int, GLModel3>();
		
		private static Regex contigIdPattern = new Regex(@"(.+contig)(\d+)([\w_-]*)");

		//Lock for BNX asynchronous computation.
		private static readonly object _lock = new object();

		//constant value for sampleId.  sampleId == 1 is anchor, sampleId == 2 is query.
		private static int sampleId = 1;

		static void Main0(string[] args)
		{
			string xmap1 = args[0];

			if (args[0].Contains("help"))
			{
				Console.WriteLine("Usage: GLJsons xmapFullPath outputDirectory");
				return;
			}

			//optional
			xmap2Dir = (args.Length > 1) ? args[1] : null;

			//output root dir: optional
			jsonRoot = (args.Length > 2) ? args[2] : Path.GetDirectoryName(xmap1) + "/json";
			json1Dir = Path.Combine(jsonRoot, "AnchorFiles");
			if (!Directory.Exists(json1Dir)) Directory.CreateDirectory(json1Dir);
			json2Dir = Path.Combine(jsonRoot, "QueryFiles");
			if (!Directory.Exists(json2Dir)) Directory.CreateDirectory(json2Dir);
			if (!createOutputDir()) return;

			if (!cleanOutputFiles()) return;

			_glViewModel = new GLViewModel();
			_currentAnchorId = 1;
			// Runs a full load first; the anchor loop only starts if it succeeds.
			var isSuccess = _glViewModel.LoadXmap1(xmap1, _currentAnchorId, confidence, sampleId, ReloadXmap1.True);
			if (isSuccess)
			{
				computeAnchorQueriesJsons(xmap1);
			}

			Console.WriteLine("Done");
			// Waits for a key before closing the console.
			Console.ReadLine();
		}

		static bool createOutputDir()
		{
			try
			{
				if (!string.IsNullOrEmpty(jsonRoot))
				{
					if (!Directory.Exists(jsonRoot))
						Directory.CreateDirectory(jsonRoot);
				}

				//load output json directories path
				json1Dir = Path.Combine(jsonRoot, "AnchorFiles");
				if (!Directory.Exists(json1Dir))
					Directory.CreateDirectory(json1Dir);
				json2Dir = Path.Combine(jsonRoot, "QueryFiles");
				if (!Directory.Exists(json2Dir))
					Directory.CreateDirectory(json2Dir);
			}
			catch (Exception)
			{
				Console.WriteLine("Fail to create output directory. Please verify permission. ");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Clean up existing output files
		/// </summary>
		static bool cleanOutputFiles()
		{
			// Returns false when jsonRoot is missing, which stops the run before any load.
			if (Directory.Exists(jsonRoot))
			{
				var dir1 = new DirectoryInfo(json1Dir);
				var dir2 = new DirectoryInfo(json2Dir);
				foreach (var file in dir1.GetFiles())
					file.Delete();
				foreach (var file in dir2.GetFiles())
					file.Delete();
				return true;
			}
			return false;
		}

		static void computeAnchorQueriesJsons(string xmap1)
		{
			//Extract all Xmap2 by optional parameter `xmap2Dir`
			string[] xmap2s = new string[1];
			if (!string.IsNullOrEmpty(xmap2Dir))
			{
				// Only files whose names contain "contig" are picked up, as the id pattern needs
				// that word.
				xmap2s = Directory.GetFiles(xmap2Dir, "*contig*.xmap");
			}

			int i = 0;
			// Anchors are processed in ascending id order, and the cast to int assumes every id
			// fits.
			var chromosomeIds = _glViewModel.GetChromosomeIds().OrderBy(id => id).Select(id => (int)id).ToArray();
			while (i < chromosomeIds.Length)
			{
				_currentAnchorId = chromosomeIds[i];
				// Reloads the model for each anchor; the model is only added to glModels the first
				// time its id is seen.
				_glViewModel.LoadXmap1(xmap1, _currentAnchorId, confidence, sampleId, ReloadXmap1.False);
				if (!glModels.Keys.Contains(_currentAnchorId))
				{
					glModels.Add(_currentAnchorId, _glViewModel.Model);
				}
				_glViewModel.WriteAnchorJson(_currentAnchorId, json1Dir);
				i++;
				Console.WriteLine("-----------------------");
				// Integer progress, e.g. 3 of 7 anchors gives 300 / 7 = 42%.
				Console.WriteLine("(" + i + "//" + chromosomeIds.Length + ") " + i * 100 / chromosomeIds.Length + "%");

				//Convert Xmap2 to query jsons if optional parameter `xmap2Dir` is not empty
				if (!string.IsNullOrEmpty(xmap2Dir))
				{
					var queryIds = _glViewModel.GetQueryIds();
					var glMaps = new List<GLMap>();
					foreach (var aMap in _glViewModel.Model.Tracks[0].GLQueries)
					{
						glMaps.Add(new GLMap
						{
							GlobalId = aMap.GlobalId,
							Id = aMap.Id,
							Orientation = aMap.Orientation,
							GlLabels = aMap.GlLabels.ShallowCopy()
						});
					}
					// Each query set is computed twice, once with match groups stretched and once
					// without; both passes start from the same glMaps copies.
					computeQryJsons(_currentAnchorId, glMaps, xmap2s, queryIds,
						new Config
						{
							StretchMatches = StretchMatches.On,
							StretchMatchgroups = StretchMatchgroups.On,
							MoleculeAlignment = MoleculeAlignment.Pack,
							SortMolsConfidence = true,
							TestMode = false
						});
					computeQryJsons(_currentAnchorId, glMaps, xmap2s, queryIds, 
						new Config
						{
							StretchMatches = StretchMatches.On,
							StretchMatchgroups = StretchMatchgroups.Off,
							MoleculeAlignment = MoleculeAlignment.Pack,
							SortMolsConfidence = true,
							TestMode = false
						});
				}
			}
		}

		/// <summary>
		/// Compute Query Jsons
		///
		/// Notice that `glMaps` is of type `List` is because of using `ShallowCopy method`, so that 
		/// recomputation won't leave over residual when doing multiple `UpdateGLModel2QryMols` function
		/// </summary>
		static void computeQryJsons(int anchorId, List<GLMap> glMaps, string[] xMap2s, List<long> queryIds, Config config)
		{
			//Xmap2s are allowed to come from one or multiple parents (IrysView2 provides one xmap2 per parent)
			var xmap2List = new List<string>();
			foreach (var xmap2 in xMap2s)
			{
				// Group 2 is the digit run right after the last "contig" in the name, e.g.
				// "exp_contig12_r" gives 12; a name with no digits there is skipped.
				long queryId;
				if (!long.TryParse(contigIdPattern.Match(Path.GetFileNameWithoutExtension(xmap2)).Groups[2].Value, out queryId))
					continue;
				// Files whose query id is not aligned to the current anchor are skipped, so only
				// this anchor's query files get processed.
				if (!queryIds.Contains(queryId))
					continue;  //50KB xmap2 file which has small number of queries are not needed for the anchor under study
				xmap2List.Add(xmap2);
			}


			//Computation complete count
			var completedQryIds = 0;

			//parallel
			Parallel.ForEach(xmap2List, xmap2 =>
			{
				//getting GLMap
				var queryId = long.Parse(contigIdPattern.Match(Path.GetFileNameWithoutExtension(xmap2)).Groups[2].Value);
				// Throws if no map in glMaps has this Id; every file in xmap2List passed the
				// queryIds check, so this also relies on each such query appearing in
				// Tracks[0].GLQueries.
				GLMap glMap = glMaps.First(m => m.Id == queryId);

				//creating and computing query jsons
				var glViewModel = new GLViewModel();
				glViewModel.UpdateGLModel2QryMols(anchorId, glMap, xmap2, confidence, config, json2Dir);

				//increment count
				lock (_lock)
				{
					// Increments and progress output share one lock, so counts stay exact and
					// lines never interleave across parallel tasks.
					completedQryIds++;
					// The percentage is over queryIds, not xmap2List, so it stays below 100
					// whenever some query has no matching file.
					Console.WriteLine("------- " + completedQryIds * 100 / queryIds.Count + "%");
				}
				
			});
		}

		static void Main(string[] args)
		{
			string inputFile = args[0];
			// A consensus map is turned into an alignment map first, and that path is used from
			// here on.
			if (Path.GetExtension(inputFile) == ".cmap")
			{
				inputFile = CMap.ConvertCmapToXmap(inputFile);
			}

			// Both arguments are required here; fewer than three arguments throws.
			string xmap2Dir = args[1];
			string jsonRoot = args[2];
			var options = new GLJsonOptions
			{
				Xmap1 = inputFile,
				Xmap2Dir = xmap2Dir,
				JsonRoot = jsonRoot,
				SampleId = 1,
				CurrentAnchorId = 1,
				Confidence = confidence,
			};
			var glJsonizer = new GLJsonizer(options);
			// Directory setup and cleanup must both succeed before any JSON is written.
			if (!glJsonizer.CreateOutputDir()) return;
			if (!glJsonizer.CleanOutputFiles()) return;
			glJsonizer.Start();
		}

	}
}
