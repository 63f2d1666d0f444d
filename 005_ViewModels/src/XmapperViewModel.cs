/*
 * Holds the state for drawing an alignment view of query maps against reference maps: the loaded
 * xmap, reference and query cmaps, BED, SV, copy number and aneuploidy data, plus layout numbers,
 * colors, pens, brushes and drawing visuals. LoadBedCMapXMap fills this state in a fixed order:
 * xmap first, then the cmaps whose paths the xmap names, then the annotation files those cmaps or
 * the xmap list. It ends by building the XmapViewModel that several properties here delegate to,
 * so those properties only work after a load. The FilterMatchgroups overloads replace MatchGroups
 * and record the selected reference id and coordinate window. SwapQryAnchor can exchange the two
 * cmaps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Models;

namespace ViewModels
{
    public partial class XmapperViewModel
    {
        public double ActualHeight;
        public double ActualWidth;
        public double MapHeight;
        public bool SingleAnchorQrys;
        public double BackgroundRectangleLeftEdge = 0;
        public CopyNumberMap CNMap;
        public AneuploidyMap APloidyMap;
        public bool ComputeBeds;
        public bool ComputeSVs;
        public List<BEDModel> CytoBands
        {
            get;
            set;
        }
        public float Confidence;
        public double HorizontalQrytoQryMarginMultiplier = 0.5;
        public double HorizontalReftoRefMarginMultiplier = 0.5;
        public double PixelsPerBase;
        public List<long> MultiAnchorsRefIds;
        public Dictionary<long, List<long>> MultiAnchorsRefIdsByQryId;
        public CMap QryCMap;
        public string QryCmapFile;
        public CMap RefCMap;
        public string RefCmapFile;
        public double RefEndCoord;
        public double RefTopMargin;
        public double RefLeftMargin;
        public double RefStartCoord;
        public Color QryMapColor;
        public Color RefMapColor;
        public string SelectedRefBedFile;
        public bool MultiAnchorsQrys;
        public List<Polygon> TandemDupPolygons;
        public double TextXScale;
        public double TextYScale;
        public bool ReverseText;
        public XMap Xmap;
        public string XmapFile;

        private Brush refMapGradientBrush;
        private Brush topLassoGradientQryBrush;
        private Brush topLassoGradientRefBrush;
        private Brush bottomLassoGradientQryBrush;
        private Brush bottomLassoGradientRefBrush;
        private Brush darkBluePurpleBrush;
        private Brush lightBlueBrush;
        private Brush darkBlueBrush;
        private Brush qryColorBrush;
        private Brush orangeRedBrush;
        private Brush darkGreenBrush;
        private Pen blackPen;
        private Pen blackDashPen;
        private Pen darkBluePurplePen;
        private Pen darkBluePen;
        private Pen greenPen;
        private Pen orangeRedPen;
        private Pen topLassoQryColorPen;
        private Pen topLassoRefColorPen;
        private Pen bottomLassoQryColorPen;
        private Pen bottomLassoRefColorPen;
        private Pen lassoVertPen;
        private Pen lassoLabelPen;
        private Pen darkGrayPen;
        private Pen lightBluePen;
        private Pen orangePen;

        private AGPKeyMap agpKeyMap;
        private double refLabelTextStart;
        private double refLabelTextEnd;
        private Point lassoStart;
        private Point lassoEnd;
        public XmapViewModel xmapViewModel;
        private double staticMajorTickSpacing;
        private double majorTickSpacing;
        private double canvasHeightPixels;
        private double canvasWidthPixels;
        private double FontSize;
        private List<long> allMatchgroupIds;
        private DrawingVisual assemblyFNVisual;
        private DrawingVisual assemblyFPVisual;
        private DrawingVisual backgroundVisual;
        private DrawingVisual coverageVisual;
        private List<long> matchgroupIds;
        private DrawingVisual dupQrysVisual;
        private DrawingVisual innerMatchesVisual;
        private DrawingVisual copyNumberVisual;
        private DrawingVisual genomeCopyNumberVisual;
        protected Dictionary<long, List<MatchGroup>> sameQryMatchGroups;
        private DrawingVisual labelTextVisual;
        private DrawingVisual labelsVisual;
        private DrawingVisual bedTextVisual;
        private DrawingVisual mapIdsVisual;
        private DrawingVisual matchEdgesVisual;
        private DrawingVisual lassoVisual;
        private List<Pair> matchPositions;
        public List<Match> matches;
        private float minFPFNSpacing;
        private bool showVerticalLayout;
        private double rXShift;
        private double verticalReftoQrySpacingMultiplier;
        private DrawingVisual rulerTextVisual;
        private double legibleFactor;
        private double cnRadius;
        private Dictionary<long, List<MapViewModel>> dupQryVMs;
        private BEDMap cytoBed;
        protected List<long> distinctRefMapIds;
        protected long SelectedRefMapId;
        protected double rYShift;
        protected double qYShift;
        protected double StickedOutQryLeftEdge;
        protected List<long> distinctQryMapIds;
        public Dictionary<long, List<MatchGroup>> sameRefMatchGroups;
        public List<long> InvertAnchorIds;

        public List<long> OrderedRefIdsFilteredByMatchgroups
        {
            get { return xmapViewModel.OrderedRefIdsFilteredByMatchgroups; }
        }

        public void SetImmutableRefIds()
        {
            xmapViewModel.SetImmutableRefIds();
        }

        public List<long> ImmutableOrderedRefIds
        {
            get { return xmapViewModel.ImmutableOrderedRefIds; }
        }

        public List<long> MatchgroupIds
        {
            get
            {
                // The list always starts with 0 ahead of the real ids. A cached matchgroupIds list
                // wins and is appended in its own order; otherwise ids come from Xmap.MatchGroups
                // sorted ascending, so groups with XMapId 7 and 3 give [0, 3, 7]. With neither
                // source the result is just [0].
                var list = new List<long>() { 0 };
                if (matchgroupIds != null)
                    list.AddRange(matchgroupIds);
                else if (Xmap != null && Xmap.MatchGroups != null)
                    list.AddRange(Xmap.MatchGroups.Select(mg => mg.XMapId)
                        .OrderBy(id => id).ToList());
                return list;
            }
        }

        public List<long> AllMatchgroupIds
        {
            get
            {
                // Same shape as MatchgroupIds, but it draws on allMatchgroupIds or, failing that,
                // on the unfiltered match groups, so ids removed by filtering still appear.
                var list = new List<long>() { 0 };
                if (allMatchgroupIds != null)
                    list.AddRange(allMatchgroupIds);
                else if (Xmap != null && Xmap.UnFilteredMatchGroups != null)
                    list.AddRange(Xmap.UnFilteredMatchGroups.Select(mg => mg.XMapId)
                        .OrderBy(id => id).ToList());
                return list;
            }
        }

        public List<MatchgroupViewModel> IndexedMatchgroupViewModels
        {
            get
            {
                // Every read renumbers the shared view models in place with 1-based indices before
                // returning the same list, so a reordered list gets fresh indices the next time it
                // is read.
                int index = 1;
                foreach (var mgvm in MatchgroupViewModels)
                    mgvm.Index = index++;
                return MatchgroupViewModels;
            }
        }

        public DrawingVisual LassoVisual
        {
            get { return lassoVisual; }
        }

        public int NStep
        {
            // Integer division truncates: 10 reference ids with MaxNumAnchors 4 gives 2. A
            // MaxNumAnchors of 0 throws DivideByZeroException.
            get { return distinctRefMapIds.Count / MaxNumAnchors; }
        }

        public bool Encrypted;
        public double PenSize;
        public double StartLassoRefPosition;
        public List<long> LayoutRefIds;
        public bool ShowAllLabels;
        public bool ShowCopyNumber;
        public bool IsHuman;
        public bool ShowGenomeCopyNumber;
        public bool ShowBedText;
        public bool SwapRefQry;

        public void SetRefMapColor(Color refMapColor)
        {
            // A WPF Color prints as #AARRGGBB, so fully transparent black is skipped and the
            // current reference color is kept.
            if (refMapColor.ToString() != "#00000000")
                RefMapColor = refMapColor;
        }

        public void SetQryMapColor(Color qryMapColor)
        {
            // Same rule as for the reference color: transparent black leaves QryMapColor
            // unchanged.
            if (qryMapColor.ToString() != "#00000000")
                QryMapColor = qryMapColor;
        }

        public static string CytoBandFile
        {
            get
            {
                // The path is built from the process working directory, not the executable's
                // folder, and uses a Windows backslash, giving <working dir>\Resources\hg19.txt.
                string directory = Directory.GetCurrentDirectory();
                var current = new DirectoryInfo(directory).FullName;
                return Path.Combine(current + @"\Resources\", "hg19.txt");
            }
        }

        /// <summary>
        /// Load BED CMAP and Xmap.
        /// </summary>
        /// <param name="xmapFile"> The xmap file selected by user. </param>
        /// <param name="confidence"> The confidence threshold. </param>
        /// <returns></returns>
        public string LoadBedCMapXMap(string xmapFile, float confidence = 0)
        {
            // Messages are appended to this string; an empty result means every step reported
            // success.
            string warning = "";
            XmapFile = xmapFile;
            Xmap = new XMap();
            // A zero result is treated as no matches, but loading still goes on. Encrypted is
            // copied from the freshly loaded xmap.
            int xmapResult = Xmap.Load(xmapFile, confidence, true);
            Encrypted = Xmap.Encrypted;
            if (xmapResult == 0)
                warning = "No matches found. Please verify that xmap file and cigar string are valid, " +
                          "lower the confidence threshold, verify cmap's,  or modify the alignment options and try again.";

            // The reference cmap path comes from the xmap, so the xmap must be loaded first. A
            // failed read only adds to the warning and loading continues.
            RefCMap = new CMap();
            int refCmapResult = RefCMap.Load(Xmap.RefCmapFile, true);
            if (refCmapResult == 0)
                warning += " Error reading Reference cmap file " + Xmap.RefCmapFile;

            QryCMap = new CMap();
            int qryCmapResult = QryCMap.Load(Xmap.QryCmapFile, true);
            // A failed query cmap read returns at once. Xmap and RefCMap are already replaced,
            // while BedMaps, SVMaps, the copy number maps and xmapViewModel keep their earlier
            // contents.
            if (qryCmapResult == 0)
                return warning + " Error reading Query cmap file " + Xmap.QryCmapFile;

            // BED maps are rebuilt from the files the reference cmap lists. A file whose Load
            // returns 0 is dropped without adding text; the null check only turns a null warning
            // into "".
            BedMaps.Clear();
            if (RefCMap.BedFiles.Count() > 0)
            {
                foreach (var refbed in RefCMap.BedFiles)
                {
                    var bedMap = new BEDMap();
                    if (bedMap.Load(refbed, RefCMap.BedChromMapEntries) == 0)
                        warning = warning ?? "";
                    else
                        BedMaps.Add(bedMap);
                }
            }

            // SV files named by the xmap take precedence; the reference cmap's SV files are used
            // only when the xmap lists none.
            SVMaps.Clear();
            if (Xmap.SMapFiles.Any())
                warning = LoadSVMaps(Xmap.SMapFiles, warning);
            else if (RefCMap.SMapFiles.Any())
                warning = LoadSVMaps(RefCMap.SMapFiles, warning);

            foreach (var svMap in SVMaps)
            {
                //need to bring qry position to sequence that is actually displayed to user. 
                //occasionally sequence id not present in svmodel. 
                //generally means that there're multiple solution regions & sequence ids
                //(multiple condensed maps with the same or different sequence ids)
                foreach (var svModel in svMap.SVModels.OrderBy(s => s.QryContigID))
                {
                    // Models are visited in QryContigID order. The first model that already has
                    // any nonzero index ends the loop for that SV map, so the models after it keep
                    // their indices as they are.
                    if (svModel.QryStartIdx > 0 || svModel.QryEndIdx > 0 ||
                        svModel.RefStartIdx > 0 || svModel.RefEndIdx > 0) break;
                    // A model whose query or reference contig is not loaded keeps its indices.
                    Map qryMap = QryCMap.Maps.FirstOrDefault(m => m.CMapId == svModel.QryContigID);
                    if (qryMap == null) continue;
                    var qryLabels = qryMap.LabelsByPosition.Values;
                    // Indices are found by exact RelPosition equality; if no label sits at that
                    // position, FirstOrDefault yields 0. With labels at 1000 and 1500 and
                    // QryStartPos 1500, QryStartIdx becomes the id of the 1500 label.
                    svModel.QryStartIdx = qryLabels.Where(l => l.RelPosition == svModel.QryStartPos)
                        .Select(l => l.LabelId).FirstOrDefault();
                    svModel.QryEndIdx = qryLabels.Where(l => l.RelPosition == svModel.QryEndPos)
                        .Select(l => l.LabelId).FirstOrDefault();
                    Map refMap = RefCMap.Maps.FirstOrDefault(m => m.CMapId == svModel.RefcontigID1);
                    // If the reference map is absent, the query indices set above stay, while the
                    // reference indices keep their current values.
                    if (refMap == null) continue;
                    var refLabels = refMap.LabelsByPosition.Values;
                    svModel.RefStartIdx = refLabels.Where(l => l.RelPosition == svModel.RefStartPos)
                        .Select(l => l.LabelId).FirstOrDefault();
                    svModel.RefEndIdx = refLabels.Where(l => l.RelPosition == svModel.RefEndPos)
                        .Select(l => l.LabelId).FirstOrDefault();
                }
            }


            // CNMap and APloidyMap are replaced only when a file is named; otherwise the object
            // from an earlier load stays in place.
            if (!String.IsNullOrEmpty(RefCMap.CNFile))
            {
                CNMap = new CopyNumberMap();
                CNMap.Load(RefCMap.CNFile);
            }

            if (!String.IsNullOrEmpty(RefCMap.AneuploidyFile))
            {
                APloidyMap = new AneuploidyMap();
                APloidyMap.Load(RefCMap.AneuploidyFile);
            }

            RefCmapFile = Xmap.RefCmapFile;
            QryCmapFile = Xmap.QryCmapFile;
            MatchGroups = Xmap.MatchGroups;
            // Built last from the loaded xmap. OrderedRefIdsFilteredByMatchgroups,
            // ImmutableOrderedRefIds and SetImmutableRefIds all go through this object, so they
            // throw NullReferenceException before the first complete load.
            xmapViewModel = new XmapViewModel(Xmap);
            // Cytobands are read only for human data with the hg19 file present; otherwise an
            // empty list is stored, so readers need not check for null.
            CytoBands = Hg19Exists && IsHuman ? LoadCytoBands(CytoBandFile) : new List<BEDModel>();
            return warning;
        }
        /// <summary>
        /// Loads the structural variant files and adds each successfully loaded map to SVMaps.
        /// </summary>
        /// <param name="smapFiles">collection of SV file names</param>
        /// <param name="warning">Used to relay error or warning messages</param>
        /// <returns>The warning message</returns>
        private string LoadSVMaps(List<string> smapFiles, string warning)
        {   
            // Each file gets its own SVMap, and only loads that return a nonzero result are kept.
            // The warning is passed back unchanged apart from null becoming "".
            foreach (var svFile in smapFiles)
            {
                var svMap = new SVMap();
                if (svMap.Load(svFile) == 0)
                    warning = warning ?? "";
                else
                    SVMaps.Add(svMap);
            }
            return warning;
        }

        public List<SVModel> GetSVModels()
        {
            // Builds a new list in SVMaps order; the SVModel objects themselves are the ones held
            // by the maps.
            var svModels = new List<SVModel>();
            foreach (var svMap in SVMaps)
                svModels.AddRange(svMap.SVModels);
            return svModels;
        }

        public List<MatchGroup> FilterMatchgroups(List<MatchGroup> matchgroups, float confidence, long refId, List<long> layoutRefIds, double anchorStart = 0, double anchorEnd = double.PositiveInfinity)
        {
            // A null list means starting from all unfiltered groups. The default window of 0 to
            // positive infinity covers the whole reference. The result is stored in MatchGroups,
            // but Xmap.MatchGroups is not updated here.
            if (matchgroups == null)
                matchgroups = Xmap.UnFilteredMatchGroups;
            SelectedRefMapId = refId;
            RefStartCoord = anchorStart;
            RefEndCoord = anchorEnd;
            MatchGroups = Xmap.FilterMatchgroups(matchgroups, confidence, anchorStart, anchorEnd, refId, layoutRefIds);
            return MatchGroups;
        }

        public List<MatchGroup> FilterMatchgroups(float confidence, double start, double end, long refId)
        {
            SelectedRefMapId = refId;
            RefStartCoord = start;
            RefEndCoord = end;
            // Unlike the other overload, this one writes the result back into Xmap.MatchGroups,
            // filters the xmap's own groups and passes null for the layout ids.
            Xmap.MatchGroups = Xmap.FilterMatchgroups(confidence, start, end, refId, null);
            MatchGroups = Xmap.MatchGroups;
            return MatchGroups;
        }

        public List<MatchGroup> SwapQryAnchor(bool swap, List<MatchGroup> matchGroups)
        {
            SwapRefQry = swap;
            // The xmap swaps its match groups first; the cmaps are exchanged only when swap is
            // true, so a call with false leaves RefCMap and QryCMap as they are.
            var mgs = Xmap.SwapQryAnchor(swap, matchGroups);
            if (swap)
            {
                var temp = QryCMap;
                QryCMap = RefCMap;
                RefCMap = temp;
            }
            return mgs;
        }
    }
}
