/*
 * The class holds the layout and drawing state for a view that aligns query maps against reference
 * maps. LoadBedCMapXMap reads an XMap, then the query and reference CMaps it names, then any BED
 * files the reference CMap lists. FilterMatchgroups narrows the match groups to one reference id,
 * a coordinate range and a confidence. InitLayout sets canvas sizes, vertical shifts, brushes and
 * pens. InitHelperCollections then pairs labels of the two loaded CMaps and builds indexed
 * collections, so it must run after a successful load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using Models;
using Utility;

namespace ViewModels
{
    public partial class AlignMapperViewModel
    {
        public  double              ActualWidth = 0;
        public  double              ActualHeight = 0;

        public double               RefMapHeight = 0;
        public double               QryMapHeight = 0;
        public List<MatchGroup>     MatchGroups = null;
        public float                Confidence = 0;
        public bool                 StretchMatches = false;
        public bool                 StretchMatchgroup = false;
        public bool                 GroupByGenotype = false;
        public short                Hapsite;
        public bool                 AlignMatchgroupStart = false;
        public bool                 AlignMatchgroupEnd = false;
        public XMap                 Xmap = null;
        public CMap                 QryCMap = null;
        public CMap                 RefCMap = null;
        public Color                RefMapColor = Colors.Coral;
        public Color                QryMapColor = Colors.Blue;
        public Color                LabelColor = Colors.White;
        public Color                UnmatchedLabelsColor =Colors.LightSteelBlue;
        public double               HorizontalMapMargin = 0;
        public string               QryCmapFile = "";
        public string               RefCmapFile = "";
        public string               SelectedRefBedFile = "";
        public string               XmapFile = "";
        public string               XmapError = "";
        public double               RefStartCoord = 0;
        public double               RefEndCoord = 0;
        public double               BackgroundRectangleLeftEdge = 0;
        public double               PixelsPerBase = 0;
        public double               RefLeftMargin = 10;
        public double               TextXScale = 1;
        public double               TextYScale = 1;
        public double               canvasWidthPixels = 0;
        public double               canvasHeightPixels = 0;
        public bool                 ReverseText = false;
        public double               PenSize = 1.5;
        public double               StartLassoRefPosition = 0.0;
        public bool                 ShowAllQueryLabels = false;
        
        private double              staticMajorTickSpacing = 0;
        private double              majorTickSpacing = 0;
        private double              FontSize = 0;
        private double              legibleFactor = 1;
        private double              refQryMapSpacingFactor = 0;
        private DrawingVisual       assemblyFNVisual = null;
        private DrawingVisual       assemblyFPVisual = null;
        private DrawingVisual       backgroundVisual = null;
        private DrawingVisual       backgroundAndLabelsVisual = null;
        private DrawingVisual       bedTextVisual = null;
        private DrawingVisual       coverageVisual = null;
        List<long>                  allDistinctRefMapIds = null;
        public List<long>           distinctRefMapIds = null;
        public List<long>           distinctQryMapIds = null;
        private DrawingVisual       innerMatchesVisual = null;
        private DrawingVisual       mapIdsVisual = null;
        /// <summary>
        /// Always starts with a 0 entry. It then holds distinctRefMapIds when set, or else the
        /// distinct reference ids of Xmap.MatchGroups in ascending order. For example, groups on
        /// refs 3, 1, 3 give {0, 1, 3}. With neither source, the list is just {0}.
        /// </summary>
        public List<long> RefMapIds
        {
            get
            {
                var list = new List<long>{0};
                if (distinctRefMapIds != null) { list.AddRange(distinctRefMapIds); }
                else if (Xmap != null && Xmap.MatchGroups != null) { list.AddRange(Xmap.MatchGroups.Select(mg => mg.RefMapId).Distinct().OrderBy(id => id).ToList()); }
                return list;
            }
        }
        /// <summary>
        /// Same shape as RefMapIds, but it falls back to Xmap.UnFilteredMatchGroups, so it still
        /// lists references that FilterMatchgroups has removed from MatchGroups.
        /// </summary>
        public List<long> AllRefMapIds
        {
            get
            {
                var list = new List<long> { 0 };
                if (allDistinctRefMapIds != null) { list.AddRange(allDistinctRefMapIds); }
                else if (Xmap != null && Xmap.UnFilteredMatchGroups != null) { list.AddRange(Xmap.UnFilteredMatchGroups.Select(mg => mg.RefMapId).Distinct().OrderBy(id => id).ToList()); }
                return list;
            }
        }



        private Dictionary<int, DrawingVisual> labelsVisualByChannel = null;
        private Brush channel1LabelBrush = null;
        private List<SolidColorBrush> labelHapsiteColors = null;
        private Brush channel1LabelBrushLowOpacity = null;
        private List<SolidColorBrush> labelHapsiteColorsLowOpacity = null;
        private Pen channel1LabelBrushPen = null;
        private Pen multiChannelBrushPen = null;
        private Pen darkTurquoiseBrushPen = null;
        private Pen channel1LabelLowOpacityBrushPen = null;
        private Pen multiChannelLowOpacityBrushPen = null;
        private Pen darkTurquoiseLowOpacityBrushPen = null;
        private List<Pen> labelHapsiteColorsPens = null;
        private List<Pen> labelHapsiteColorsLowOpacityPens = null;
        private DrawingVisual rulerTextVisual = null;
        private DrawingVisual matchEdgesVisual = null;
        private DrawingVisual lassoVisual = null;
        private double stretchFactor = 0;
        private Point lassoStart;
        private Point lassoEnd;
        protected long SelectedRefMapId = 0;
        protected double rYShift = 0;
        protected double qYShift = 0;
        protected double minQYShift;
        protected double ctrToCtrQrySpacing = 0;
        protected Dictionary<long, Dictionary<long, List<MatchGroup>>> sameQryMatchGroupsByRefId = null;
        protected Dictionary<long, List<MatchGroup>> sameQryMatchGroups = null;
        protected Dictionary<long, IEnumerable<KeyValuePair<long, Pair>>> verticallySortedQmaps = null;
        protected List<Pair> matchPositions = null;
        protected List<Match> matches;


        /// <summary>
        /// Drawable width after taking RefLeftMargin off both sides; a 1000 pixel canvas with a
        /// margin of 10 gives 980.
        /// </summary>
        protected double canvasWidthPxl
        {
            get
            {
                return canvasWidthPixels - 2.0 * RefLeftMargin;
            }
        }
        public DrawingVisual LassoVisual
        {
            get
            {
                return lassoVisual;
            }
        }
        /// <summary>
        /// A color whose string form is #00000000, fully transparent black, is ignored and the
        /// current color is kept; the two setters below use the same check.
        /// </summary>
        public void SetRefMapColor(Color refMapColor) { if (refMapColor.ToString() != "#00000000") { RefMapColor = refMapColor; } }
        public void SetQryMapColor(Color qryMapColor) { if (qryMapColor.ToString() != "#00000000") { QryMapColor = qryMapColor; } }
        public void SetUnmatchedLabelsColor(Color unmatchedLabelsColor) { if (unmatchedLabelsColor.ToString() != "#00000000") { UnmatchedLabelsColor = unmatchedLabelsColor; } }
        /// <summary>
        /// Loads in a fixed order: XMap, query CMap, reference CMap, then BED files. An XMap with
        /// no matches only puts a warning in the result and loading continues. A CMap that fails to
        /// load returns its error at once, before the file names and MatchGroups below are
        /// assigned. BED failures are appended to the result text. An empty string means everything
        /// loaded.
        /// </summary>
        public string LoadBedCMapXMap(string xmapFile, bool allowChimeric = false)
        {
            var result = "";
            XmapFile = xmapFile;
            Xmap = new XMap();
            // Confidence 0 keeps every match group at load time; the threshold is applied later
            // through FilterMatchgroups.
            var success = Xmap.Load(xmapFile, confidence: 0, allowChimeric: allowChimeric);
            if (success == 0)
            {
                result = "No matches found. Please verify that xmap file and cigar string are valid, lower the confidence threshold, verify cmap's,  or modify the alignment options and try again.";
            }

            //Load Query Cmap 
            QryCMap = new CMap();
            // Only the query map is loaded with saveMutableLabels set.
            success = QryCMap.Load(Xmap.QryCmapFile, saveMutableLabels: true);
            if (success == 0)
            {
                return "Error reading Query cmap file: " + Xmap.QryCmapFile;
            }

            //Load Ref Cmap 
            RefCMap = new CMap();
            success = RefCMap.Load(Xmap.RefCmapFile);
            if (success == 0)
            {
                return "Error reading Reference cmap file: " + Xmap.RefCmapFile;
            }

            //Load Bed Maps
            BedMaps.Clear();
            if (RefCMap.BedFiles.Count() > 0)
            {
                foreach (var bedFile in RefCMap.BedFiles)
                {
                    var bedMap = new BEDMap();
                    var bedSuccess = bedMap.Load(bedFile, RefCMap.BedChromMapEntries);
                    if (bedSuccess == 0)
                    {
                        result += " Error reading reference Bed file: " + bedFile;
                    }
                    // Added even when its load failed, so BedMaps keeps one entry per file in
                    // RefCMap.BedFiles order.
                    BedMaps.Add(bedMap);
                }
            }

            // Reached only when both CMaps loaded, so these names always match the maps now held.
            RefCmapFile = Xmap.RefCmapFile;
            QryCmapFile = Xmap.QryCmapFile;
            MatchGroups = Xmap.MatchGroups;
            return result;
        }

        /// <summary>
        /// Restores the height that UpdateRefMapHeight sets, twice rYShift. With RefMapHeight 150,
        /// rYShift is 300 and ActualHeight becomes 600.
        /// </summary>
        public void ResetBackgroundRectangle()
        {
            ActualWidth = 0;
            ActualHeight = rYShift + rYShift;
            StickedOutQryLeftEdge  =  0;
        }

        /// <summary>
        /// Records the selected reference and range, then replaces Xmap.MatchGroups with the
        /// filtered groups sorted by descending confidence. MatchGroups refers to that same list,
        /// so both views stay in step. The unfiltered groups stay reachable through AllRefMapIds.
        /// </summary>
        public List<MatchGroup>FilterMatchgroups(float confidence, double start, double end, long refId)
        {
            SelectedRefMapId = refId;
            RefStartCoord = start;
            RefEndCoord = end;
            this.Xmap.MatchGroups = this.Xmap.FilterMatchgroups(confidence, start, end, refId).OrderByDescending(m => m.Confidence).ToList();
            MatchGroups = this.Xmap.MatchGroups;
            return MatchGroups;
        }

        /// <summary>
        /// verticalMapMargin is stored as refQryMapSpacingFactor before UpdateRefMapHeight runs,
        /// because qYShift is derived from it there.
        /// </summary>
        public void InitLayout(double width, double height, double verticalMapMargin, double horizontalMapMargin, double fontSize, 
                               double penSize, double textXScale, double textYScale, bool _showAllQueryLabels, int refMapHeight = 150
        )
        {
          
            
            canvasWidthPixels = width;
            canvasHeightPixels = 650;
            refQryMapSpacingFactor = verticalMapMargin;
            HorizontalMapMargin = horizontalMapMargin; 
            // Major tick spacing starts at 100000 and also keeps that value as the static spacing.
            staticMajorTickSpacing = 100000;
            majorTickSpacing = staticMajorTickSpacing;
            FontSize = fontSize;
            PenSize = penSize;
            // Shrinks as the pen grows: PenSize 1.5 gives 0.0025 / 1.5, about 0.00167.
            legibleFactor = 0.0025 / PenSize;
            TextXScale = textXScale;
            TextYScale = textYScale;
            ShowAllQueryLabels = _showAllQueryLabels;
            QryMapHeight = 10;
            RefLeftMargin = 10;
            ActualWidth = 0;
            // Center-to-center query spacing is five query heights, 5 × 10 = 50.
            ctrToCtrQrySpacing = 5 * QryMapHeight;
            UpdateRefMapHeight(refMapHeight);

            
            // With the default white LabelColor the channel 1 brush is used; any other color gets
            // its own solid brush.
            channel1LabelBrush = LabelColor == Colors.White ? labelChannelBrushes[1] : (new SolidColorBrush{ Color = LabelColor}) ;
         
            // Three hapsite colors: blue, the query map color, and pale violet red. The
            // low-opacity list below keeps the same order and index.
            labelHapsiteColors = new List<SolidColorBrush> { Brushes.Blue, new SolidColorBrush() {Color = QryMapColor}, Brushes.PaleVioletRed };

            // CloneCurrentValue gives a modifiable copy, so lowering its opacity leaves the shared
            // channel brush unchanged.
            Brush tempLabelBrush = labelChannelBrushes[1].CloneCurrentValue();
            tempLabelBrush.Opacity = penLowOpacity;
            channel1LabelBrushLowOpacity = (LabelColor == Colors.White) ? tempLabelBrush :  new SolidColorBrush { Color = LabelColor, Opacity = penLowOpacity };


            labelHapsiteColorsLowOpacity = new List<SolidColorBrush> { new SolidColorBrush { Color = Colors.Blue, Opacity = penLowOpacity },
                                                                       new SolidColorBrush { Color = QryMapColor, Opacity = penLowOpacity },
                                                                       new SolidColorBrush { Color = Colors.PaleVioletRed, Opacity = penLowOpacity } };
            

            SetPens();

            // Resets the lasso to span the whole reference, from 0 to positive infinity.
            StartLassoRefPosition = 0.0;
            EndLassoRefPosition = double.PositiveInfinity;

        }

        /// <summary>
        /// All vertical offsets derive from the reference height. With refMapHeight 150 and a
        /// spacing factor of 2, rYShift is 300, minQYShift is 450, ActualHeight is 600 and qYShift
        /// is 600.
        /// </summary>
        public void UpdateRefMapHeight(double refMapHeight)
        {
            RefMapHeight = refMapHeight;
            rYShift = RefMapHeight * 2;
            minQYShift = rYShift + RefMapHeight;
            ActualHeight = rYShift + rYShift;
            qYShift = refQryMapSpacingFactor * rYShift;
        }

        /// <summary>
        /// Clears the view-model collections, then pairs labels of QryCMap and RefCMap. If no pairs
        /// are found, it shows a warning box and returns early. In that case the indexed
        /// collections are not built and firstTimeInitHelperCollections stays as it was.
        /// </summary>
        public void InitHelperCollections(bool sortConfidence, bool testMode)
        {
           ClearVMCollections();
            labelsVisualByChannel = new Dictionary<int, DrawingVisual>();
            matches = FindHitPairs(QryCMap, RefCMap);
            if (matches == null || matches.Count == 0)
            {
                var warningMessage = "No matches found. Please verify that xmap file and cigar string are valid, lower the confidence threshold, verify cmap's,  or modify the alignment options and try again.";
                MessageBox.Show(warningMessage, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Cleared only once matches exist, just before the indexed collections are built from
            // them with the sort and test flags passed through.
            firstTimeInitHelperCollections = false;
            InitIndexedCollections(sortConfidence, testMode);
        }
    }
}
