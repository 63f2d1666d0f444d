/*
 * Helpers for a view model that lays reference and query maps out on a canvas. They mark query
 * labels as matched or unmatched, fetch match groups keyed by query map id, stack query maps into
 * rows so they do not overlap, and build BED annotation view models for the reference maps on
 * show. SetBedVMs walks the reference maps left to right and hands each one to ComputeBedVMs,
 * which appends to BedViewModels. GetNextRow reads and updates RowLengths, so its results depend
 * on the maps already placed.
 */
using System;
using System.Linq;
using Models;
using System.Collections.Generic;
using System.Windows.Media;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using log4net;
using System.Windows.Media.Effects;
using TextAlignment = System.Windows.TextAlignment;

namespace ViewModels
{
    /// <summary>
    /// Defines the Xmap's incoming data model. It is mainly a collection of maps (using VisualElement class as a wrapper for the map visual element)
    /// and a collection of matchGroups which define the matching regions in the refernece and query sequences.
    /// </summary>
    public partial class AlignMapperViewModel
    {                
        private static readonly ILog _log = LogManager.GetLogger(typeof(AlignMapperViewModel));                

        /// <summary>
        /// A public field, not a property, so setting it raises no change notification.
        /// </summary>
        public bool HighlightInsertLabels = true;

        public List<MapViewModel> AllMapViewModels = new List<MapViewModel>();

        public List<BEDMap> BedMaps = new List<BEDMap>();
        public List<BedViewModel> BedViewModels = new List<BedViewModel>();
        public List<long> MultiAnchorsQryIds = new List<long>();
        public double EndLassoRefPosition = double.PositiveInfinity;

        private bool firstTimeInitHelperCollections = true;

        private object _lock = new object();

        private int thinSeparation = 100;

        private Brush darkBlueBrush = Brushes.DarkBlue;

        /// <summary>
        /// Brushes by label channel position: blue, dark green, orange red, then yellow.
        /// </summary>
        private List<Brush> labelChannelBrushes = new List<Brush>() { Brushes.Blue, Brushes.DarkGreen, Brushes.OrangeRed,Brushes.Yellow };

        private static double penLowOpacity = 0.2;

        /// <summary>
        /// Faded copies of the channel brushes, in the same order, each at opacity penLowOpacity
        /// (0.2).
        /// </summary>
        private List<Brush> labelChannelLowOpacityBrushes = new List<Brush>()
                                                                          {
                                                                              new SolidColorBrush()
                                                                                  {
                                                                                      Color = Colors.Blue,
                                                                                      Opacity = penLowOpacity
                                                                                  },
                                                                              new SolidColorBrush()
                                                                                  {
                                                                                      Color = Colors.DarkGreen,
                                                                                      Opacity = penLowOpacity
                                                                                  },
                                                                              new SolidColorBrush()
                                                                                  {
                                                                                      Color = Colors.OrangeRed,
                                                                                      Opacity = penLowOpacity
                                                                                  },
                                                                              new SolidColorBrush()
                                                                                  {
                                                                                      Color = Colors.Yellow,
                                                                                      Opacity = penLowOpacity
                                                                                  }
                                                                          };


        private int processors => Environment.ProcessorCount;

        /// <summary>
        /// For each query map in the dictionary, every label is first reset to "N". Each match
        /// group's alignment then supplies matched query label ids, and both the mutable and the
        /// immutable label with that id get "C" plus the label's channel. A channel 1 label that is
        /// matched reads "C1". Query maps that are not keys in the dictionary keep their current
        /// marks.
        /// </summary>
        protected void HighlightUnmatchedLabels(Dictionary<long, List<MatchGroup>> sameQryMatchgroups)
        {
            var matchedLabels = new MatchPairs();

            foreach (var qMapId in sameQryMatchgroups.Keys)
            {
                var mapQry = QryCMap.MapsDictionary[qMapId];
               
                foreach (var mb in mapQry.MutableLabels)
                {
                    mb.MatchType = "N";
                }

                foreach (var lb in mapQry.ImmutableLabels)
                {
                    lb.MatchType = "N";
                }

                // Groups are processed in list order, and a label matched by several groups ends
                // with the same "C" value each time.
                for (int i = 0; i < sameQryMatchgroups[qMapId].Count; i++)
                {
                    var mg = sameQryMatchgroups[qMapId][i];
                    
                    matchedLabels = ParseAlignment(mg.Alignment);
                    // Ends holds the query-side ids from ParseAlignment, so only query labels are
                    // matched here.
                    var matchedMutableLabels = mapQry.MutableLabels.Where(l => matchedLabels.Ends.Contains(l.LabelId));
                    foreach (var mlb in matchedMutableLabels)
                    {

                        mapQry.MutableLabels.FirstOrDefault(l => l.LabelId == mlb.LabelId).MatchType = "C" +
                                                                                                  mlb.Channel;
                        mapQry.ImmutableLabels.FirstOrDefault(l => l.LabelId == mlb.LabelId).MatchType = "C" +
                                                                                                  mlb.Channel;
                    }
                }
            }
        }

        /// <summary>
        /// The draw steps only add to these lists, so a rerun starts them empty.
        /// </summary>
        protected void ClearVMCollections()
        {
            AllMapViewModels.Clear();
            BedViewModels.Clear();
        }

        /// <summary>
        /// The shared walk, after which every query label it did not mark "M" reads "N", as the
        /// stretch passes expect of an unmatched label.
        /// </summary>
        protected List<Match> FindHitPairs(CMap qryCMap, CMap refCMap)
        {
            var hits = XMap.FindHitPairs(qryCMap, refCMap, Xmap.MatchGroups);
            // Both label lists of every query map are swept, including maps with no hits.
            foreach (var label in qryCMap.MapsDictionary.Values.SelectMany(m => m.ImmutableLabels.Concat(m.MutableLabels)).Where(l => l.MatchType != "M"))
                label.MatchType = "N";
            return hits;
        }

        protected Dictionary<long, List<MatchGroup>> GetSortedSameQryMatchgroups(long qryId)
        {
            return GetSortedSameQryMatchgroups(new List<long> { qryId });
        }

        protected Dictionary<long, List<MatchGroup>> GetSortedSameQryMatchgroups(List<long> qryIds)
        {
            return Xmap.SortedMatchgroups(qryIds, mg => mg.QryMapId);
        }

        protected Dictionary<long, List<MatchGroup>> GetSortedSameQrySameRefMatchgroups(List<long> qryIds, long refId)
        {
            return Xmap.SortedMatchgroups(qryIds, mg => mg.QryMapId, refId);
        }

        /// <summary>
        /// Runs one per-reference query for each query id in parallel. It writes into a
        /// ConcurrentDictionary because the workers run at the same time, then copies the entries
        /// into a plain Dictionary for the caller.
        /// </summary>
        protected Dictionary<long, List<MatchGroup>> SortedSameQrySameRefMatchgroups(List<long> qryIds, long refId)
        {
            var result = new ConcurrentDictionary<long, List<MatchGroup>>();
            Parallel.ForEach(qryIds, id => result[id] = GetSortedSameQrySameRefMatchgroups(new List<long> { id }, refId)[id]);
            return result.ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        /// <summary>
        /// Reads the xmap Alignment column, pairs "(RefLabelId,QryLabelId)": reference ids into
        /// Starts, query ids into Ends.
        /// </summary>
        private static MatchPairs ParseAlignment(string alignment)
        {
            // A null alignment is read as empty, giving two empty lists and no exception.
            // "(3,7)(4,8)" gives Starts [3,4] and Ends [7,8].
            var pairs = new MatchPairs { Starts = new List<int>(), Ends = new List<int>() };
            foreach (System.Text.RegularExpressions.Match pair in System.Text.RegularExpressions.Regex.Matches(alignment ?? "", @"\((\d+),(\d+)\)"))
            {
                pairs.Starts.Add(int.Parse(pair.Groups[1].Value));
                pairs.Ends.Add(int.Parse(pair.Groups[2].Value));
            }
            return pairs;
        }

        /// <summary>
        /// Finds the first row, counting up from the given row, whose stored right edge does not
        /// pass the new map's left pixel, and records the map's right edge there. With row 0 ending
        /// at 500, a left edge of 300 and a map of length 1000 at 0.1 pixels per base, row 0 is
        /// skipped, and row 1 (if free) gets 300 + 100 = 400.
        /// </summary>
        protected int GetNextRow(int row, double qXOffsetPrime, Map qryMap)
        {
            double x1 = qXOffsetPrime + qryMap.Length * PixelsPerBase;
            // With nothing placed yet, the right edge is stored under the passed row and 0 is
            // returned without searching.
            if (RowLengths.Count == 0)
            {
                RowLengths.Add(row, x1);
                return 0;
            }
            while (RowLengths.ContainsKey(row) && RowLengths[row] > qXOffsetPrime)
                row++;
            RowLengths[row] = x1;
            return row;
        }

        /// <summary>
        /// The thick pen scales with PenSize: PenSize 0.5 gives 20.
        /// </summary>
        private double thickPenSize { get { return 40.0 * PenSize; } }
        /// <summary>
        /// Canvas width minus a margin on each side: ActualWidth 1000 with RefLeftMargin 50 gives
        /// 900.
        /// </summary>
        protected float noMarginCanvasWidthPxl => (float) (ActualWidth - 2.0 * RefLeftMargin);


        private bool drawRefLabelsOnly => SelectedRefMapId == 0;


        protected double StickedOutQryLeftEdge = double.PositiveInfinity;
        /// <summary>
        /// Row index mapped to the right pixel edge of the last map placed in that row.
        /// </summary>
        protected Dictionary<int, double> RowLengths = new Dictionary<int, double>();
        protected double MaxQmapXShift = double.NegativeInfinity;

        private void Swap(ref Point start, ref Point end)
        {
            var tmp = start;
            start = end;
            end = tmp;
        }

        /// <summary>
        /// Return the maximum value in the ref position range spanned by the query maps involved in matches
        /// </summary>
        protected double SetRefEndCoord()
        {
            if (SelectedRefMapId == 0)
            {
                if (Xmap.MatchGroups.Count != 0)
                    return (ActualWidth - 2.0 * RefLeftMargin) / PixelsPerBase;
                return RefCMap.Maps.Sum(m => m.Length);
            }
            // A selected map caps the current RefEndCoord at that map's length. A negative id only
            // applies the 3e10 cap.
            if (SelectedRefMapId > 0)
            {
                var map = SelectedRefMapId == 0 ? null : RefCMap.MapsDictionary[SelectedRefMapId];
                if (map == null)
                {
                    return 3e10;
                }
                return Math.Min(RefEndCoord, map.Length);
            }
            return Math.Min(RefEndCoord, 3e10);
        }
      
        /// <summary>
        /// Reference maps are laid side by side. Each starts at the running X, and the next one
        /// starts RefLeftMargin plus its pixel length further on. With margin 20 and a 1000-base
        /// map at 0.1 pixels per base, the next map starts 120 pixels later. The temporary
        /// MapViewModel only serves to place the BED visuals and is not stored.
        /// </summary>
        private void SetBedVMs()
        {
            // Without the distinct reference ids, no BED view models are built.
            if (distinctRefMapIds == null)
                return;
            var runningXPosition = 0.0;
            var runningYPosition = rYShift;

            var distRefMapIds = SelectedRefMapId == 0 ? distinctRefMapIds : new List<long>() { SelectedRefMapId };

            MapViewModel mVM;
            foreach (var mId in distRefMapIds)
            {
                var m = RefCMap.MapsDictionary[mId];
                if (m != null)
                {
                    mVM = new MapViewModel(m)
                    {
                        QryRefType = QueryReferenceType.Reference,
                        Orientation = "+",
                        XDisplayPosition = runningXPosition,
                        YDisplayPosition = runningYPosition,
                        XScaleFactor = PixelsPerBase
                    };
                    ComputeBedVMs(mVM);
                    runningXPosition += RefLeftMargin + m.Length * PixelsPerBase;
                }
            }
        }
        
        private void ComputeBedVMs(MapViewModel mVM)
        {
            // Indexes are 1-based and continue from the entries already present, so repeated calls
            // keep numbering in sequence.
            var counter = BedViewModels.Count + 1;

            foreach (var bmod in from beds in BedMaps
                                 from bm in beds.BedModels
                                 where bm.ChromId == mVM.Map.CMapId
                                 select bm)
            {
                // An entry is skipped when its start/end span is already present on the same
                // chromosome, from any bed map, so the first one seen wins.
                if (!BedViewModels.Exists(b => b.BedModel.ChromId == bmod.ChromId && b.BedModel.ChromeStart == bmod.ChromeStart && b.BedModel.ChromeEnd == bmod.ChromeEnd))
                {
                    var bVM = new BedViewModel()
                    {
                        Index = counter++,
                        Name = bmod.Name,
                        BedModel = bmod,
                        Visual = GetSingleBedModelVisual(mVM, bmod)
                    };
                    BedViewModels.Add(bVM);
                }
            }
        }
    }
}
