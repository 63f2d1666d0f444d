/*
 * Turns the loaded alignment data (match groups, BED features, SV calls and copy numbers) into
 * per-map view models and drawing steps for the alignment view. ComputeBedVMs, ComputeSVVMs and
 * ComputeMatchgroupViewModels are called per map view model and only append to the shared public
 * lists, skipping entries whose content is already there. ClearViewModels empties those lists
 * before a redraw, except on the first initialisation. The drawing helpers convert base positions
 * to pixels through PixelsPerBase, and SetRefEndCoord derives the right-hand reference bound from
 * the selected map or the canvas width.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using System.Windows.Media;
using log4net;
using Models;
using Image = System.Windows.Controls.Image;
using Brushes = System.Windows.Media.Brushes;

namespace ViewModels
{
    public partial class XmapperViewModel
    {
	    /// <summary>
	    /// Source data and the view models built from it; the view-model lists hold results from
	    /// every map until ClearViewModels runs.
	    /// </summary>
	    public List<BEDMap> BedMaps = new List<BEDMap>();
	    public List<BedViewModel> BedViewModels = new List<BedViewModel>();
	    public List<SVMap> SVMaps = new List<SVMap>();
	    public List<SVMapViewModel> SVMapViewModels = new List<SVMapViewModel>();
	    public List<AneuploidyModel> AneuploidyModels = new List<AneuploidyModel>();
        public List<MatchGroup> MatchGroups = new List<MatchGroup>();
        public List<MatchgroupViewModel> MatchgroupViewModels = new List<MatchgroupViewModel>();
	    public List<ScaffoldViewModel> ScaffoldViewModels = new List<ScaffoldViewModel>();
	    public List<StructVariantViewModel> StructVariantViewModels = new List<StructVariantViewModel>();
	    public List<MapViewModel> AllMapViewModels = new List<MapViewModel>();
		public List<long> MultiAnchorsQryIds = new List<long>();
		public double EndLassoRefPosition = double.PositiveInfinity;

        private int MaxNumAnchors = 30;
        /// <summary>
        /// While this is true, ClearViewModels leaves the lists untouched.
        /// </summary>
        private bool firstTimeInitHelperCollections = true;
        private readonly static ILog _log = LogManager.GetLogger(typeof(XmapperViewModel));
	    private Dictionary<string, long> agpKeyModels = new Dictionary<string, long>();
		private int thinSeparation = 50;
		protected readonly Dictionary<int, double> RowLengths = new Dictionary<int, double>();
		protected Dictionary<long, Dictionary<long, List<MatchGroup>>> sameQryMatchGroupsByRefId = new Dictionary<long, Dictionary<long, List<MatchGroup>>>();
		private object _lock = new object();

		/// <summary>
		/// Scales with the pen size, so a PenSize of 0.5 gives a 20-unit pen.
		/// </summary>
		private double thickPenSize { get { return 40.0 * PenSize; } }
		// ActualWidth is still 0 when PixelsPerBase is computed, so the width InitLayout received is used.
		protected float noMarginCanvasWidthPxl => (float) (canvasWidthPixels - 2.0 * RefLeftMargin);
		private bool drawRefLabelsOnly => SelectedRefMapId == 0;
		private static bool Hg19Exists => File.Exists(CytoBandFile);

		private List<BEDModel> LoadCytoBands(string file)
		{
			// Each call replaces the cytoBed field, reading the file with the reference map's
			// chromosome entries.
			cytoBed = new BEDMap();
			cytoBed.Load(file, RefCMap.BedChromMapEntries);
			return cytoBed.BedModels;
		}

		private List<Match> FindHitPairs(CMap qryCMap, CMap refCMap, List<MatchGroup> matchGroups)
		{
			return XMap.FindHitPairs(qryCMap, refCMap, matchGroups);
		}

		/// <summary>
		/// These three groupings all delegate to Xmap.SortedMatchgroups and differ only in the key
		/// taken from each match group; the last also restricts the groups to one reference id.
		/// </summary>
		private Dictionary<long, List<MatchGroup>> SortedSameRefMatchgroups(List<long> refIds)
		{
			return Xmap.SortedMatchgroups(refIds, mg => mg.RefMapId);
		}

		private Dictionary<long, List<MatchGroup>> SortedSameQryMatchgroups(List<long> qryIds)
		{
			return Xmap.SortedMatchgroups(qryIds, mg => mg.QryMapId);
		}

		private Dictionary<long, List<MatchGroup>> SortedSameQrySameRefMatchgroups(List<long> qryIds, long refId)
		{
			return Xmap.SortedMatchgroups(qryIds, mg => mg.QryMapId, refId);
		}

		/// <summary>
		/// The draw steps only add to these lists, so a reload starts them empty.
		/// </summary>
		private void ClearViewModels()
		{
			if (firstTimeInitHelperCollections) return;
			AllMapViewModels.Clear();
			MatchgroupViewModels.Clear();
			BedViewModels.Clear();
			SVMapViewModels.Clear();
			ScaffoldViewModels.Clear();
			StructVariantViewModels.Clear();
		}

		private void InvertRefMap(long refId, bool invert)
		{
			Map refMap;
			// An unknown reference id is ignored and no map changes orientation.
			if (RefCMap.MapsDictionary.TryGetValue(refId, out refMap))
				refMap.ReverseOrientation = invert;
		}

		/// <summary>
		/// Copy numbers of the map as points above it, from xStart along the map (mirrored on a "-"
		/// map, as its labels are).
		/// </summary>
		private void DrawCopyNumber(DrawingContext dc, MapViewModel mVM, double xStart)
		{
			List<CopyNumberModel> copyNumbers;
			// Nothing is drawn without a view model, a copy-number map, or copy numbers keyed by
			// the map id cast to int.
			if (mVM == null || CNMap == null || !CNMap.CopyNumbers.TryGetValue((int) mVM.Map.CMapId, out copyNumbers)) return;
			foreach (var cn in copyNumbers)
				dc.DrawEllipse(darkBlueBrush, null, new System.Windows.Point(xStart + (mVM.Orientation == "+" ? cn.Position : mVM.Map.Length - cn.Position) * PixelsPerBase, mVM.YDisplayPosition - cn.Value * MapHeight), cnRadius, cnRadius);
		}

		/// <summary>
		/// Every reference map's copy numbers, the maps laid end to end in id order.
		/// </summary>
		private void DrawGenomeCopyNumber(DrawingContext dc)
		{
			// Each map starts where the previous one ends: lengths of 1,000,000 and 2,000,000 at
			// 0.0001 pixels per base start the second map at 100.
			double xStart = 0;
			foreach (var refVM in AllMapViewModels.Where(v => v.QryRefType == QueryReferenceType.Reference).OrderBy(v => v.Map.CMapId))
			{
				DrawCopyNumber(dc, refVM, xStart);
				xStart += refVM.Map.Length * PixelsPerBase;
			}
		}

	    public void ComputeBedVMs(MapViewModel mVM)
	    {
			//Load RepeatMask (BedModels)
		    var b = BedViewModels.Count+1;
		    foreach (var bmap in BedMaps)
		    {
			    foreach (var bmod in bmap.BedModels.Where(bm => bm.ChromId == mVM.Map.CMapId))
			    {
				    // Features are de-duplicated by chromosome, start and end, so the same span
				    // under another name is skipped once it has been added.
				    if (!BedViewModels.Exists(bvm => (bvm.BedModel.ChromId == bmod.ChromId) && (bvm.BedModel.ChromeStart == bmod.ChromeStart) && (bvm.BedModel.ChromeEnd == bmod.ChromeEnd)))
				    {
						MatchGroup mg;
						// The feature takes the query id of the first unfiltered match group on
						// its chromosome whose reference span contains it entirely; otherwise
						// QryId keeps its value. The shared BEDModel itself is changed.
						if ((mg = Xmap.UnFilteredMatchGroups.FirstOrDefault(g => (g.RefMapId == bmod.ChromId) && ((bmod.ChromeStart >= g.RefStartPos) && (bmod.ChromeEnd <= g.RefEndPos)))) != null)
							bmod.QryId = mg.QryMapId;
					    var bv = new BedViewModel
					    {
						    Index = b++,
						    Name = bmod.Name,
						    BedModel = bmod,
						    Visual = GetSingleBedModelVisual(mVM, bmod)
					    };
						BedViewModels.Add(bv);
				    }
			    }
		    }
	    }

	    public void ComputeSVVMs(MapViewModel mVM)
	    {
			//Load SVs
		    var v = SVMapViewModels.Count+1;
		    foreach (var vmap in SVMaps)
		    {
			    foreach (var svModel in vmap.SVModels.Where(bm => bm.RefcontigID1 == mVM.Map.CMapId))
			    {
				    // Duplicates are recognised only by reference start and end, whatever the
				    // chromosome or type.
				    if (!SVMapViewModels.Exists(svm => (svm.SVModel.RefStartPos == svModel.RefStartPos) && (svm.SVModel.RefEndPos == svModel.RefEndPos)))
				    {
						//only show insertionss and deletions (May 4, 2020)
					    if ((svModel.Type == "insertion") || (svModel.Type == "deletion"))
					    {
							//only if contig also displayed
							if (distinctQryMapIds.Contains(svModel.QryContigID))
							{
								var sv = new SVMapViewModel
								{
									Index = v++,
									Name = svModel.Type,
									SVModel = svModel,
									Visual = GetSingleSVModelVisual(mVM, svModel)
								};
								SVMapViewModels.Add(sv);
							}
					    }
				    }
			    }
		    }
	    }

	    private void ComputeMatchgroupViewModels(MapViewModel mVM)
	    {
		    // Query map view models get no match-group intervals.
		    if (mVM.QryRefType == QueryReferenceType.Query)
			    return;

			//Load matchgroups (switch to matchgroups in their own right, so can be saved independently of the information that is well known when CMaps come from same contig -- Dec 10, 2019)
		    var orderedMatchgroups = Xmap.MatchGroups.Where(mg => mg.RefMapId == mVM.Map.CMapId).OrderBy(m => m.RefStartPos).ThenBy(m => m.RefEndPos).ToList();
		    // Keeps only groups whose XMapId is selected, preserving the start-then-end order.
		    var filteredMatchGroups = orderedMatchgroups.Where(m => matchgroupIds.Contains(m.XMapId));
		    foreach (var mg in filteredMatchGroups)
		    {
			    var refStart = (double) mg.RefStartPos;
			    var refStop = (double) mg.RefEndPos;
			    var intervalVM = new IntervalViewModel
			    {
				    ColorBrush = Brushes.Gray,
				    DashStyle = DashStyles.Solid, 
				    StartCoordinate = refStart,
				    EndCoordinate = refStop
			    };

			    AddMatchgroupIntervalToMapVM(mVM, mg.RefMapId, intervalVM); //not really anchor, but like

			    var vm = new MatchgroupViewModel
			    {
					Matchgroup = mg
			    };
				// A group already listed from an earlier call is not added twice, but its interval
				// is still attached to this map view model.
				if (!MatchgroupViewModels.Exists(mgVm => (mgVm.Matchgroup.XMapId == mg.XMapId)))
				    MatchgroupViewModels.Add(vm);
		    }
		}

	    private void AddMatchgroupIntervalToMapVM(MapViewModel mVM, long anchorId, IntervalViewModel intervalViewModel)
	    {
		    // The list for a key is created on first use.
		    if (!mVM.Matchgroups.ContainsKey(anchorId))
				mVM.Matchgroups.Add(anchorId, new List<IntervalViewModel>());

			mVM.Matchgroups[anchorId].Add(intervalViewModel);
	    }

	    protected double SetRefEndCoord()
	    {
		    // Combined length of every reference map, used when no map is selected and there are
		    // no match groups.
		    var refCmapLength = RefCMap.Maps.Sum(m => m.Length); 

			if (SelectedRefMapId <= 0) //aka, (single map in timeline view) or (forMapTab & nomerge)
			{
				// With matches, the end is the visible width in bases: ActualWidth 1200,
				// RefLeftMargin 100 and PixelsPerBase 0.001 give 1,000,000.
				if (Xmap.MatchGroups.Count > 0)
					return (ActualWidth - 2 * RefLeftMargin) / PixelsPerBase; 

				return refCmapLength;
			}

		    if (SelectedRefMapId > 0)
		    {
			    // For a selected map, RefEndCoord is clamped to that map's length.
			    var rct = RefCMap.Maps.FirstOrDefault(m => m.CMapId == SelectedRefMapId);
			    if (rct == null)
				    return 30000000000;
			    return Math.Min(RefEndCoord, rct.Length);
		    }
		    return Math.Min(RefEndCoord, 30000000000000);
	    }
		private void DrawDetailDecorations(long selectedRefMapId)
		{
			// Match edges are built only when some query map is aligned; inner matches and labels
			// only when SelectedRefMapId is negative, over the full range from 0 to infinity.
			var qryMapIds = Xmap.MatchGroups.Select(m => m.QryMapId).Distinct().ToList();
			if (qryMapIds.Count > 0)
			{
				matchEdgesVisual = GetMatchEdgesVisual();
				if (SelectedRefMapId < 0)
					innerMatchesVisual = GetInnerMatchesVisual(0, double.PositiveInfinity);
			}

	        if (SelectedRefMapId < 0)
				labelsVisual = GetLabelsVisual(0, double.PositiveInfinity);
	    }

		private List<ScaffoldViewModel> GetScaffoldViewModels(List<long> qryMapIds)
	    {
		    if (qryMapIds == null)
			    return null;

			// Index follows the order of qryMapIds, not the returned order, which is by reference
			// start.
			var index = 1;
		    var svms = new List<ScaffoldViewModel>();
		    foreach (var qryMapId in qryMapIds)
		    {
				var mgs = Xmap.MatchGroups.Where(mg => mg.QryMapId == qryMapId);
				var refLeftBound = mgs.Min(mg => mg.RefStartPos);
			    var refRightBound = mgs.Max(mg => mg.RefEndPos);
				// Majority strand: three "+" groups and one "-" give "+", while a tie gives a
				// single space.
				var strand = mgs.Where(mg => mg.Orientation == "+").Count() > mgs.Where(mg => mg.Orientation == "-").Count() ? "+" : mgs.Where(mg => mg.Orientation == "+").Count() == mgs.Where(mg => mg.Orientation == "-").Count() ? " " : "-";
			    var confidences = "";
			    // Confidences are rounded to whole numbers and joined, so 12.3 and 8 give "12, 8"
			    // once the trailing separator is removed.
			    foreach (var mg in mgs)
				    confidences = confidences + mg.Confidence.ToString("N0") + ", ";
			    confidences = confidences.Remove(confidences.Length - 2, 2);

				var qryMap = QryCMap.Maps.FirstOrDefault(m => m.CMapId == qryMapId);

			    svms.Add(new ScaffoldViewModel
			    { 
					Index = index,
					RefMapId = MatchGroups.Where(mg => mg.QryMapId == qryMapId).Select(m => m.RefMapId).FirstOrDefault(),
					QryMapId = qryMapId,
					Orientation = strand,
					RefStartCoordinate = refLeftBound, 
					RefEndCoordinate = refRightBound,
					Length = refRightBound - refLeftBound,
					QryStartCoordinate = qryMap.ImmutableLabels.FirstOrDefault().RelPosition,
					QryEndCoordinate = qryMap.ImmutableLabels.LastOrDefault().RelPosition,
					Confidences = confidences
			    });
			    index++;
		    }

			return svms.OrderBy(s => s.RefStartCoordinate).ToList();
	    }
	}
}
