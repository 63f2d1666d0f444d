/*
 * Lays out reference (anchor) and query maps as MapViewModel entries on a horizontal pixel scale,
 * then turns them into a GLModel3 of anchors, queries, label positions, match groups, BED
 * intervals and structural-variant shapes. SetBackgroundVisual1 picks the layout. Single-reference
 * layouts size PixelsPerBase to the selected reference and stack matched queries in rows beneath
 * it. The multi-anchor layout sizes it to the longest anchor and places every map at x 0. Both
 * layouts add to the shared AllMapViewModels list, and SetMultiSamplesGLViewModel3 reads those
 * view models back by map id, so a layout must be built first. Pixel x values are mapped into
 * -1..1 through noMarginCanvasWidthPxl, and label indices from match and SV records are shifted
 * down by one before they reach the GL model.
 */
using Models;
using System.Collections.Generic;
using System.Linq;
using System;

namespace ViewModels
{
    /// <summary>
    /// Adds anchor ids, the first SMap file name and the processed SV list to the state inherited
    /// from XmapperViewModel, and builds the layouts and GL output from them.
    /// </summary>
    public class XmapperVerticesModel : XmapperViewModel
    {
        public Dictionary<string, List<Tuple<float, float>>> LabelVertices { get; set; }
        /// <summary>
        /// Distinct reference ids over all unfiltered match groups, set in
        /// SetMultiSamplesGLViewModel3. It is a deferred LINQ query, so it is evaluated again on
        /// each enumeration.
        /// </summary>
        public IEnumerable<long> XmapAnchorIds;
        /// <summary>
        /// Set to the first entry of Xmap.SMapFiles when that list has any entries.
        /// </summary>
        public string SMap1;
        /// <summary>
        /// Rebuilt on every SetMultiSamplesGLViewModel3 call, then filled with one SVModel per
        /// inversion pair and with every insertion and deletion call that is processed.
        /// </summary>
        public List<SVModel> SVModels { get; set; }
        #region Layout 1
        /// <summary>
        /// Any other layout value leaves PixelsPerBase and AllMapViewModels unchanged.
        /// </summary>
        public void SetBackgroundVisual1(MultiTrackLayout layoutType)
        {
            switch (layoutType)
            {
                case MultiTrackLayout.AnchorQueryMolecules:
                case MultiTrackLayout.QueryAnchorQuery:
                    getAllMapsVisual();
                    break;
                case MultiTrackLayout.AnchorQueryAnchor:
                    getMultiAnchorsVisual();
                    break;
                default:
                    break;
            }
        }
        private void getAllMapsVisual()
        {
            // Scales the selected reference to the full canvas width. For example, a
            // 1,000,000-base map on a 2000-px canvas gives 0.002 px per base.
            this.PixelsPerBase = this.noMarginCanvasWidthPxl / RefCMap.Maps.Where(r => r.CMapId == this.SelectedRefMapId).Select(r => r.Length).FirstOrDefault();
            DrawRefMapLayout1();
            // Queries are drawn only when some match group links a query to the selected
            // reference; this id list serves only as that check.
            List<long> qIds = this.Xmap.MatchGroups.Where(mg => mg.RefMapId == this.SelectedRefMapId).Select(m => m.QryMapId).Distinct().ToList();
            if (qIds.Count > 0)
            {
                DrawQryMapsLayout1();
            }
        }

        private void DrawRefMapLayout1()
        {
            // distinctRefMapIds is only checked for null here; drawing uses SelectedRefMapId
            // alone, placed at x 0 and y rYShift.
            if (this.distinctRefMapIds == null) { return; }
            double xShift,yShift;
            Map refMap;
            xShift = 0d;
            yShift = this.rYShift;
            refMap = this.RefCMap.Maps.FirstOrDefault(r => r.CMapId == this.SelectedRefMapId);
            if (refMap == null) { return; }
            DrawRefMapLayout1(refMap.CMapId, xShift, yShift);
        }
        /// <summary>
        /// A reference flagged ReverseOrientation gets "-". The view model is added only if no
        /// reference view model for the same id exists, so the first placement of a map is kept.
        /// </summary>
        private void DrawRefMapLayout1(long refCMapId, double xShift, double yShift)
        {
            var map = RefCMap.Maps.FirstOrDefault(c => c.CMapId == refCMapId);
            var refMapVM = new MapViewModel(map)
            {
                QryRefType = QueryReferenceType.Reference,
                Orientation = map.ReverseOrientation ? "-" : "+",
                XDisplayPosition = xShift,
                YDisplayPosition = yShift,
                XScaleFactor = this.PixelsPerBase
            };
            if(!this.AllMapViewModels.Exists(mvm => (mvm.QryRefType == QueryReferenceType.Reference) && mvm.Map.CMapId == refCMapId)) { 
                this.AllMapViewModels.Add(refMapVM); 
            }
        }
        /// <summary>
        /// Places each query matched to each reference so that the query's first matched position
        /// lines up horizontally with the matching reference position. Each query is placed once,
        /// at the first reference that lists it.
        /// </summary>
        private void DrawQryMapsLayout1()
        {   
            Map qryMap;
            MapViewModel refMapVM;
            double x,xq, y,q_XposOnR;
            double qYShift = this.qYShift; 
            double rowHeight;
            // Row spacing is qYShift minus rYShift. If qYShift lies less than one MapHeight below
            // the reference, it is reset to rYShift, which makes rowHeight 0 so that every row
            // shares one y.
            if (qYShift < (this.rYShift + this.MapHeight)) { qYShift = this.rYShift; }
            rowHeight = qYShift - this.rYShift;

            // Query ids already placed; a query listed under several references is skipped after
            // its first placement.
            List<long> rowList = new List<long>();
            int previousRow = 0;
            int nextRow = 0;
            // Row bookkeeping starts empty on every layout pass.
            RowLengths.Clear();
            
            foreach (var refId in this.distinctRefMapIds)
            {
                refMapVM = this.AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == refId);
                if (this.sameQryMatchGroupsByRefId.ContainsKey(refId) && this.sameQryMatchGroupsByRefId[refId].Keys.Count > 0)
                {
                    foreach (var sortedQMapId in this.sameQryMatchGroupsByRefId[refId].Keys)
                    {
                        qryMap = this.QryCMap.Maps.First(c => c.CMapId == sortedQMapId);
                        if (!rowList.Contains(qryMap.CMapId))
                        {
                            rowList.Add(qryMap.CMapId);
                            // Only the first match group of this query on this reference, and its
                            // first match pair, decide the placement.
                            var qryLastPosition = this.sameQryMatchGroupsByRefId[refId][sortedQMapId].FirstOrDefault();
                        
                            if (qryLastPosition != null && qryLastPosition.MatchPositions.Count > 0)
                            {
                                Pair startEndMatchPos = qryLastPosition.MatchPositions[0];
                                // Distance from the matched query position to the query's end,
                                // used for the mirrored position when the query is reversed.
                                xq = qryMap.Length - startEndMatchPos.QryPosition;
                                q_XposOnR = (startEndMatchPos.RefPosition * this.PixelsPerBase) + refMapVM.XDisplayPosition;
                                // Example at 0.01 px/base with the reference at x 0: a pair at ref
                                // 5000 and query 1000 on a 4000-base query gives q_XposOnR 50.
                                // Forward, x = 50 - 10 = 40; reversed, x = 50 - 3000*0.01 = 20.
                                x = (qryLastPosition.Orientation == "+") ? q_XposOnR - (startEndMatchPos.QryPosition * this.PixelsPerBase) : q_XposOnR - (xq * this.PixelsPerBase);
                                // update stickedOutQLeftEdge
                                this.StickedOutQryLeftEdge = Math.Min(StickedOutQryLeftEdge, x);
                                nextRow = GetNextRow(previousRow, x, qryMap, 0);
                                // Rows stack downward from qYShift; for example, row 2 with
                                // rowHeight 30 sits 60 px below qYShift.
                                y = qYShift + (nextRow * rowHeight);
                                DrawQryMapLayout1(qryMap.CMapId, x, y, qryLastPosition.Orientation , nextRow); // row
                                previousRow = 0;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds a query view model with its orientation and row. An existing query view model for
        /// the same id takes precedence over the new one.
        /// </summary>
        private void DrawQryMapLayout1(long qryCMapId, double xShift, double yShift, string orientation, int row)
        {
            var qryMap = this.QryCMap.Maps.FirstOrDefault(c => c.CMapId == qryCMapId);
            var qryMapVM = new MapViewModel(qryMap)
            {
                QryRefType = QueryReferenceType.Query,
                Orientation = orientation,
                XDisplayPosition = xShift,
                YDisplayPosition = yShift,
                Row = row,
                XScaleFactor = this.PixelsPerBase
            };
            if (!this.AllMapViewModels.Exists(vM => vM.QryRefType == QueryReferenceType.Query && vM.Map.CMapId == qryCMapId)) { 
                this.AllMapViewModels.Add(qryMapVM); 
            }
        }
        /// <summary>
        /// Returns one pixel x per label, in LabelsByPosition.Values order. Forward maps use start
        /// + pos*scale; reversed maps mirror it as start + (length - pos)*scale. For example, a
        /// label at 100 on a 1000-base map at 0.1 px/base drawn from x 50 lands at 60 forward and
        /// at 140 reversed.
        /// </summary>
        public List<float> DrawLabels1(MapViewModel mVM)
        {
            List<float> labelsPositions = new List<float>();
            double l,xInc;
            double xVertex = mVM.XDisplayPosition;
            var labels = mVM.Map.LabelsByPosition.Values.ToList();
                foreach (var label in labels)
                {
                    l = label.RelPosition;
                    xInc = (mVM.Orientation == "+") ? xVertex + ( l * PixelsPerBase) : xVertex + ((mVM.Map.Length - l) * PixelsPerBase);
                    labelsPositions.Add((float)xInc);
                }
            return labelsPositions;
        }
        /// <summary>
        /// Maps pixel x into -1..1 across the canvas: 0 gives -1, half width gives 0 and full width
        /// gives 1. For example, 500 on a 2000-px canvas gives -0.5.
        /// </summary>
        private List<float> Normalized(List<float> verticesPxl)
        {
            float i;
            var vertices = new List<float>();
            foreach (var vertex in verticesPxl)
            {
                i = (float)vertex;
                vertices.Add((float)(((2 * i) / noMarginCanvasWidthPxl) - 1));
            }
            return vertices;
        }
        /// <summary>
        /// Same formula as the list overload, for a single double value.
        /// </summary>
        private float Normalized(double vertexPxl)
        {
            return (float)(((2 * vertexPxl) / noMarginCanvasWidthPxl) - 1);
        }
        /// <summary>
        /// Builds an SMap for one SV by finding the label ids whose relative position exactly
        /// equals the SV's start and end, on the reference and on the query. A position with no
        /// exact match yields label id 0, the int default. Reference ids go into Starts and query
        /// ids into Ends.
        /// </summary>
        private SMap DrawSingleSVModel(MapViewModel rVM, SVModel svModel)
        {
            if (rVM == null || svModel == null) { return null; }
            var svMap = new SMap
            {
                StartMapId = svModel.RefcontigID1,
                EndMapId = svModel.QryContigID,
                Type = svModel.Type,
            };
            var rVMLabels = rVM.Map.LabelsByPosition.Values;
            int refStart = rVMLabels.Where(l => l.RelPosition == svModel.RefStartPos).Select(l => l.LabelId).FirstOrDefault();
            int refEnd = rVMLabels.Where(l => l.RelPosition == svModel.RefEndPos).Select(l => l.LabelId).FirstOrDefault();
            // The query view model is looked up by the SV's query contig id among Query-type
            // entries.
            var qVM = this.AllMapViewModels.FirstOrDefault(vm => (vm.QryRefType == QueryReferenceType.Query) && vm.Map.CMapId == svModel.QryContigID);
            var qVMLabels = qVM.Map.LabelsByPosition.Values;
            int qryStart = qVMLabels.Where(l => l.RelPosition == svModel.QryStartPos).Select(l => l.LabelId).FirstOrDefault();
            int qryEnd = qVMLabels.Where(l => l.RelPosition == svModel.QryEndPos).Select(l => l.LabelId).FirstOrDefault();
            var matches = new MatchPairs
            {
                Starts = new List<int>(),
                Ends = new List<int>()
            };
            matches.Starts.Add(refStart);
            matches.Starts.Add(refEnd);
            matches.Ends.Add(qryStart);
            matches.Ends.Add(qryEnd);
            svMap.Matches = matches;
            return svMap;
        }
        /// <summary>
        /// Converts a BED interval from bases to pixels relative to the map's x and normalizes it.
        /// It then appends start, end, name and color to the Bed's four lists, so one index across
        /// them describes one interval.
        /// </summary>
        private void DrawSingleBedModel(MapViewModel mVM, BEDModel bedModel, Bed bed)
        {
            if(mVM ==null || bedModel == null) { return; }
            double x1 = mVM.XDisplayPosition;
            double chromeStart = x1 + (bedModel.ChromeStart * this.PixelsPerBase);
            double chromeEnd = x1 + (bedModel.ChromeEnd * this.PixelsPerBase);
            bed.ChromeStart.Add(Normalized(chromeStart));
            bed.ChromeEnd.Add(Normalized(chromeEnd));
            bed.Name.Add(bedModel.Name);
            bed.ItemRgb.Add(bedModel.ItemRgb);
        }
        #endregion

        #region Layout2, 3:
        /// <summary>
        /// Every anchor shares one scale, fitted so the longest anchor referenced by any match
        /// group spans the canvas. Max needs at least one such reference map.
        /// </summary>
        private void getMultiAnchorsVisual()
        {
            var anchorIds = this.Xmap.MatchGroups.Select(m => m.RefMapId).Distinct().ToList();
            var maxAnchorLength = RefCMap.Maps.Where(r => anchorIds.Contains(r.CMapId)).Select(c => c.Length).Max();
            this.PixelsPerBase = this.noMarginCanvasWidthPxl / maxAnchorLength;
            DrawQryAnchorsMaps();
        }
        /// <summary>
        /// Iterates over a copy of the keys. Only queries in MultiAnchorsQryIds are drawn, each
        /// forward at x 0 and followed by its anchors.
        /// </summary>
        private void DrawQryAnchorsMaps()
        {
            foreach (var qId in this.sameQryMatchGroups.Keys.ToList())
            {
                if (this.MultiAnchorsQryIds.Contains(qId))
                {
                    drawQryMap(qId, "+");
                    drawAnchorMaps(qId);
                }
            }
        }
        /// <summary>
        /// The query is placed at the origin; the layout leaves any offset to the GL side.
        /// </summary>
        private void drawQryMap(long qryCMapId, string orientation)
        {
            var qryMap = this.QryCMap.Maps.FirstOrDefault(c => c.CMapId == qryCMapId);

            var qryMapVM = new MapViewModel(qryMap)
            {
                QryRefType = QueryReferenceType.Query,
                Orientation = orientation,
                XDisplayPosition = 0,
                YDisplayPosition = 0,
                XScaleFactor = this.PixelsPerBase,
            };
            if (this.MultiAnchorsQryIds.Contains(qryCMapId) && !this.AllMapViewModels.Contains(qryMapVM)) { this.AllMapViewModels.Add(qryMapVM); }
        }
        private void drawAnchorMaps(long qId)
        {
            if (this.distinctRefMapIds == null)
            {
                return;
            }
            // SelectedRefMapId > 0 restricts anchors to that reference; otherwise all distinct
            // references are used.
            List<long> rIds = SelectedRefMapId > 0 ? new List<long> {SelectedRefMapId} : this.distinctRefMapIds;
            // LayoutRefIds keeps its first value across calls unless MultiAnchorsRefIdsByQryId has
            // entries. In that case it is replaced on each call with this query's list, and the
            // dictionary must contain qId.
            if (this.LayoutRefIds == null) { this.LayoutRefIds = rIds; }
            if (this.MultiAnchorsRefIdsByQryId != null && this.MultiAnchorsRefIdsByQryId.Count > 0)
            {
                this.LayoutRefIds = MultiAnchorsRefIdsByQryId[qId];
            }
            Map refMap;
            foreach (var refId in this.LayoutRefIds)
            {
                refMap = this.RefCMap.Maps.FirstOrDefault(r => r.CMapId == refId);
                if (refMap != null) {
                    drawAnchorMap(refMap.CMapId, qId);
                }
            }
        }
        /// <summary>
        /// The anchor's orientation comes from the first match group of this query on this
        /// reference. Because only new ids are added, an anchor shared by several queries keeps the
        /// orientation from the first query drawn.
        /// </summary>
        private void drawAnchorMap(long refCMapId, long qId)
        {
            var matchGroup = this.sameQryMatchGroupsByRefId[refCMapId].Where(mg => mg.Key == qId).Select(mg => mg.Value).FirstOrDefault().FirstOrDefault();
            var refMap = this.RefCMap.Maps.FirstOrDefault(c => c.CMapId == refCMapId);
            var anchorVM = new MapViewModel(refMap)
            {
                QryRefType = QueryReferenceType.Reference,
                Orientation = matchGroup.Orientation,
                XDisplayPosition = 0,
                YDisplayPosition = 0,
                XScaleFactor = this.PixelsPerBase,
            };
            if (!this.AllMapViewModels.Exists(mvm => (mvm.QryRefType == QueryReferenceType.Reference) && mvm.Map.CMapId == refCMapId)) { this.AllMapViewModels.Add(anchorVM); }
        }
        #endregion

        #region Insertions/Deletions/Inversions
        /// <summary>
        /// -1 marks a missing reference label index; the pair is partial if any of the four
        /// reference indices is -1.
        /// </summary>
        private bool IsPartial(SVModel svModel1, SVModel svModel2)
        {
            int rs1 = svModel1.RefStartIdx;
            int re1 = svModel1.RefEndIdx;
            int rs2 = svModel2.RefStartIdx;
            int re2 = svModel2.RefEndIdx;
            return (rs1 == -1 || re1 == -1 || rs2 == -1 || re2 == -1);
        }
        /// <summary>
        /// Swaps the two ref parameters; callers pass their own parameters, so only their local
        /// copies are exchanged.
        /// </summary>
        private void SwapSmap1_2(ref SVModel svModel1, ref SVModel svModel2)
        {
            var tmp = svModel2;
            svModel2 = svModel1;
            svModel1 = tmp;
        }
        /// <summary>
        /// Orders the calls so svModel1 starts first on the reference, then takes the outer ends as
        /// breakpoint edges and the inner ends as quad corners, with query corners crossed. For
        /// example, refs 10-20 and 30-40 give edges 10 and 40 and quad corners 20 and 30.
        /// </summary>
        private InversionLabelIds ParsePairedInversion(SVModel svModel1, SVModel svModel2)
        {
            if (svModel2.RefStartIdx < svModel1.RefStartIdx)
            {
                SwapSmap1_2(ref svModel1, ref svModel2);
            }
            return new InversionLabelIds()
            {
                Edge1Ref = svModel1.RefStartIdx,
                Edge2Ref = svModel2.RefEndIdx,
                Edge1Qry = svModel1.QryStartIdx,
                Edge2Qry = svModel2.QryEndIdx,
                QuadRef1 = svModel1.RefEndIdx,
                QuadRef2 = svModel2.RefStartIdx,
                QuadQry1 = svModel2.QryStartIdx,
                QuadQry2 = svModel1.QryEndIdx
            };
        }
        private InversionLabelIds ParseSingleQryPartialInversion(SVModel svModel1, SVModel svModel2)
        {
            // Makes svModel1 the call with at least one known end: it is swapped only when both
            // its query end and its reference end are -1.
            if (svModel1.QryEndIdx == -1 && svModel1.RefEndIdx == -1)
            {
                SwapSmap1_2(ref svModel1, ref svModel2);
            }
            int qs1 = svModel1.QryStartIdx;
            int qe1 = svModel1.QryEndIdx;
            int rs1 = svModel1.RefStartIdx;
            int re1 = svModel1.RefEndIdx;
            int qs2 = svModel2.QryStartIdx;
            int qe2 = svModel2.QryEndIdx;
            int rs2 = svModel2.RefStartIdx;
            int re2 = svModel2.RefEndIdx;

            var refIdxsList = new List<int>() { rs1, re1, rs2, re2 };
            var qryIdxsList = new List<int>() { qs1, qe1, qs2, qe2 };
            // QuadRef1 is svModel2's reference start, and QuadRef2 is whichever of svModel1's
            // start or end lies nearer; the query side works the same way. For example, rs2 12,
            // rs1 5 and re1 10 give QuadRef2 10.
            var invLabels = new InversionLabelIds()
            {
                QuadRef1 = rs2,
                QuadRef2 = Closest(rs2, rs1, re1),
                QuadQry1 = qs2,
                QuadQry2 = Closest(qs2, qs1, qe1)
            };
            // Removing svModel2's end and both quad corners leaves the unused value at index 0 as
            // the second edge. For example, ref {5,10,12,-1} becomes {5}. List.Remove drops only
            // the first equal value, so repeated values stay in the list.
            qryIdxsList.Remove(qe2);
            refIdxsList.Remove(re2);
            refIdxsList.Remove(invLabels.QuadRef1);
            refIdxsList.Remove(invLabels.QuadRef2);
            qryIdxsList.Remove(invLabels.QuadQry1);
            qryIdxsList.Remove(invLabels.QuadQry2);
            // The first edges are -1 so that the caller's >= 0 filter drops them after the
            // one-based shift.
            invLabels.Edge1Ref = invLabels.Edge1Qry = -1;
            invLabels.Edge2Ref = refIdxsList[0];
            invLabels.Edge2Qry = qryIdxsList[0];
            return invLabels;
        }
        /// <summary>
        /// Ties go to x3; for example, Closest(12, 10, 14) returns 14.
        /// </summary>
        private int Closest(int x1, int x2, int x3)
        {
            int d1 = Math.Abs(x1 - x2);
            int d2 = Math.Abs(x1 - x3);
            return (d1 < d2) ? x2 : x3;
        }
        /// <summary>
        /// Tuple keys compare by value, so equal ids produce equal dictionary keys.
        /// </summary>
        private Tuple<long,int> compositeKey(long mapId, int trackId)
        {
            return Tuple.Create(mapId, trackId);
        }
        private Tuple<int, long, int> compositeKey(int sampleId, long mapId, int trackId)
        {
            return Tuple.Create(sampleId, mapId, trackId);
        }
        /// <summary>
        /// Returns the track id of the first key with this map id. With no such key, FirstOrDefault
        /// yields null and reading Item2 throws.
        /// </summary>
        private int getTrackIdFromCompositeAndOriginalMapId(Dictionary<Tuple<long, int>, int>.KeyCollection compositeKeys, long mapId)
        {
            return compositeKeys.Where(k => k.Item1 == mapId).FirstOrDefault().Item2;
        }
        private int getTrackIdFromCompositeAndOriginalMapId(Dictionary<Tuple<int, long, int>, int>.KeyCollection compositeKeys, int sampleId, long mapId)
        {
            return compositeKeys.Where(k => (k.Item1 == sampleId && k.Item2 == mapId)).FirstOrDefault().Item3;
        }
        #endregion

        #region Different Samples
        /// <summary>
        /// Builds one sample's GL model in a fixed order. Anchors come first and queries second,
        /// because match groups and SVs look up queries in GLQueries and use GLAnchors[0]. Then
        /// come level-1 match groups, reference BED tracks, inversions, insertions and deletions.
        /// The result has a single track whose id is sampleId.
        /// </summary>
        public GLModel3 SetMultiSamplesGLViewModel3(int sampleId)
        {
            var glModel = new GLModel3();
            // Without distinct reference ids the returned model has no tracks at all.
            if (this.distinctRefMapIds == null) { return glModel; }
            glModel.Tracks = new List<Track>();
            var track = new Track();
            track.TrackId = sampleId;
            track.LongName = this.Xmap.FileName;
            glModel.Tracks.Add(track);
            XmapAnchorIds = this.Xmap.UnFilteredMatchGroups.Select(m => m.RefMapId).Distinct();
            SMap1 = this.Xmap.SMapFiles.Any() ? this.Xmap.SMapFiles[0] : "";
            // Falls back to every anchor of the unfiltered match groups when no distinct reference
            // ids are set. Later, refIds.FirstOrDefault() restricts SV calls to the first of
            // these.
            var refIds = (distinctRefMapIds.Count == 0) ? XmapAnchorIds : distinctRefMapIds;
            // read RefMaps anchors
            MapViewModel refMapVM;
            foreach (var refId in refIds)
            {
                refMapVM = this.AllMapViewModels.FirstOrDefault(v => (v.QryRefType == QueryReferenceType.Reference) && v.Map.CMapId == refId);
                // An anchor without a view model ends the build early, returning only the track
                // and the anchors added so far.
                if (refMapVM == null) { return glModel; }
                addAnchor(glModel, refId, refMapVM, sampleId);
            }
            // read Qry maps
            MapViewModel qryMapVM;
            var rowId = 0;
            foreach (var qryId in this.distinctQryMapIds)
            {
                qryMapVM = this.AllMapViewModels.FirstOrDefault(v => (v.QryRefType == QueryReferenceType.Query) && v.Map.CMapId == qryId);
                if (qryMapVM != null)
                {
                    // Anchors use RowId 1, so query rows begin at 2; layout row 0 becomes RowId 2.
                    rowId = qryMapVM.Row + 2;
                    addQuery(glModel, qryId, qryMapVM, rowId, track);
                }
            }
            // read Level 1 MatchGroups
            foreach (var refId in this.distinctRefMapIds)
            {
                if (this.sameRefMatchGroups.ContainsKey(refId) && this.sameRefMatchGroups[refId].Count > 0)
                {
                    foreach (var mg in this.sameRefMatchGroups[refId])
                    {
                        List<int> refLabels = new List<int>(), qryLabels = new List<int>();
                        // Sub-matches are selected by xmap, reference and query ids. Their label
                        // ids are shifted down by one, and refLabels[i] pairs with qryLabels[i].
                        var subMatches = this.matches.Where(m => (m.XMapId == mg.XMapId) && m.RefMapId == refId && m.QryMapId == mg.QryMapId);
                        foreach (var subMatch in subMatches)
                        {
                            refLabels.Add((int)subMatch.RefLabelId - 1);
                            qryLabels.Add((int)subMatch.QryLabelId - 1);
                        }
                        var glMatches = new GLMatchPairs()
                        {
                            Starts = refLabels.ToArray(),
                            Ends = qryLabels.ToArray()
                        };
                        // Every match group starts at GLAnchors[0], the first anchor added, and
                        // ends at the query's global id assigned during addQuery.
                        var query = glModel.Tracks[0].GLQueries.First(q => q.Id == mg.QryMapId);
                        var glMatchGroup = new GLMatchGroup()
                        {
                            StartMapGlobalId = glModel.GLAnchors[0].GlobalId,
                            EndMapGlobalId = query.GlobalId,
                            GLMatchPairs = glMatches,
                            Orientation = mg.Orientation == "+" ? Orientation.Forward : Orientation.Reverse,
                            Confidence = mg.Confidence
                        };
                        query.Level1MatchGroupsTemp.Add(glMatchGroup);
                    }
                }
            }
            // Groups are collected in a temporary list while looping; the array is fixed once all
            // references are done.
            foreach (var query in glModel.Tracks[0].GLQueries)
            {
                query.Level1MatchGroups = query.Level1MatchGroupsTemp.ToArray();
            }
            // read Ref maps beds
            foreach (var refId in refIds)
            {
                refMapVM = this.AllMapViewModels.FirstOrDefault(v => (v.QryRefType == QueryReferenceType.Reference) && v.Map.CMapId == refId);
                if (refMapVM != null)
                {
                    var bedTrack = new Bed();
                    // A BED item is skipped when an existing BedViewModel has the same start and
                    // end. Because each reference builds a new Bed that replaces GLAnchors[0].Bed,
                    // the last reference with a view model wins.
                    foreach (var bedMap in BedMaps)
                    {
                        foreach (var bmod in bedMap.BedModels.Where(bm => bm.ChromId == refMapVM.Map.CMapId))
                        {
                            if (!BedViewModels.Exists(b => b.BedModel.ChromeStart == bmod.ChromeStart && b.BedModel.ChromeEnd == bmod.ChromeEnd))
                            {
                                DrawSingleBedModel(refMapVM, bmod, bedTrack);
                            }
                        }
                    }
                    glModel.GLAnchors[0].Bed = bedTrack;
                }
            }
            // Reset here; the inversion and indel steps below append to it.
            SVModels = new List<SVModel>();
            var inversions = new List<GLInversion>();
            foreach (var svMap in this.SVMaps)
            {
                // Keeps calls whose query is among distinctQryMapIds, whose reference is the first
                // of refIds, and whose Type contains "inversion" (an ordinal, case-sensitive
                // match). The list is consumed by the call.
                var subSVModels = svMap.SVModels.Where(sv => distinctQryMapIds.Contains(sv.QryContigID) && (sv.RefcontigID1 == refIds.FirstOrDefault()) && sv.Type.Contains("inversion")).ToList();
                processInversionSmaps(glModel, subSVModels, inversions, sampleId);
            }
            glModel.Tracks[0].Inversions.AddRange(inversions);
            var insertions = new List<GLInDel>();
            foreach (var svMap in this.SVMaps)
            {
                // Same filter for insertions, which are drawn one shape per call.
                var subSVModels = svMap.SVModels.Where(sv => distinctQryMapIds.Contains(sv.QryContigID) && (sv.RefcontigID1 == refIds.FirstOrDefault()) && sv.Type.Contains("insertion")).ToList();
                processInDelSmaps(glModel, subSVModels, insertions, SVType.Insertion, sampleId);
            }
            glModel.Tracks[0].InDels.AddRange(insertions);
            var deletions = new List<GLInDel>();
            foreach (var svMap in this.SVMaps)
            {
                // Same filter for deletions, which are added to the same InDels list after the
                // insertions.
                var subSVModels = svMap.SVModels.Where(sv => distinctQryMapIds.Contains(sv.QryContigID) && (sv.RefcontigID1 == refIds.FirstOrDefault()) && sv.Type.Contains("deletion")).ToList();
                processInDelSmaps(glModel, subSVModels, deletions, SVType.Deletion, sampleId);
            }
            glModel.Tracks[0].InDels.AddRange(deletions);
            return glModel;
        }
        /// <summary>
        /// Tags the anchor with this sample's id before it is registered in the model.
        /// </summary>
        private void addAnchor(GLModel3 glModel3, long localMapId, MapViewModel mVM, int sampleId)
        {
            var glMap = addAnchor(localMapId, mVM);
            glMap.TrackIds.Add(sampleId);
            glModel3.AddAnchor(glMap);
        }
        /// <summary>
        /// Anchors always use RowId 1, above the query rows. Start and end are normalized with the
        /// same scale as the queries.
        /// </summary>
        private GLAnchor addAnchor(long localMapId, MapViewModel mVM)
        {
            var glMap = new GLAnchor()
            {
                Type = MapType.Anchor,
                Id = (int)localMapId,
                CmapNumLines = mVM.Map.CmapNumLines,
                NormalizedStartPosition = Normalized(mVM.XDisplayPosition),
                LengthInBases = mVM.Map.Length,
                RowId = 1,
                Orientation = mVM.Orientation == "+" ? Orientation.Forward : Orientation.Reverse,
                TrackIds = new List<int>()
            };
            updateGLMapCommon(mVM, glMap);
            return glMap;
        }
        private void addQuery(GLModel3 glModel3, long localMapId, MapViewModel mVM, int rowId, Track track)
        {
            var glMap = addQuery(localMapId, mVM, rowId);
            glModel3.AddQuery(glMap, track);
        }
        /// <summary>
        /// Query maps get the row computed by the caller and no TrackIds; membership comes from the
        /// track passed to AddQuery.
        /// </summary>
        private GLMap addQuery(long localMapId, MapViewModel mVM, int rowId)
        {
            var glMap = new GLMap()
            {
                Type = MapType.Query,
                Id = (int)localMapId,
                CmapNumLines = mVM.Map.CmapNumLines,
                NormalizedStartPosition = Normalized(mVM.XDisplayPosition),
                LengthInBases = mVM.Map.Length,
                RowId = rowId, 
                Orientation = mVM.Orientation == "+" ? Orientation.Forward : Orientation.Reverse,
            };
            updateGLMapCommon(mVM, glMap);
            return glMap;
        }
        private void updateGLMapCommon(MapViewModel mVM, GLMap glMap)
        {
            // Map length as a share of the 2-unit-wide -1..1 span. For example, 1000 bases at 1
            // px/base on a 2000-px canvas gives 1.0, so a map starting at -1 ends at 0.
            var len = (float)(2 * mVM.Map.Length * PixelsPerBase / noMarginCanvasWidthPxl);
            var labels = Normalized(DrawLabels1(mVM));
            float i;
            double l;
            List<double> normLabels = new List<double>();
            foreach (var label in labels)
             {
                 i = (float)label;
                 // Values within 1e-4 of zero are snapped to exactly 0.
                 normLabels.Add((Math.Abs(i) < 0.0001) ? 0 : i);
             }
            glMap.NormalizedEndPosition = glMap.NormalizedStartPosition + len;
            var basePositions= new List<double>();
            var labelChannels = new List<int>();
            foreach (var labelPos in mVM.Map.LabelsByPosition.Keys)
             {
                 l = (double)labelPos;
                 basePositions.Add((Math.Abs(l) < 0.0001) ? 0 : l);
                 // LabelsByPosition is indexed by position here, so the snapped value must still be an
                 // existing key. A position below 1e-4 that is not exactly zero would throw.
                 labelChannels.Add(mVM.Map.LabelsByPosition[l].Channel);
             }
            // Normalized positions follow LabelsByPosition.Values through DrawLabels1, while base
            // positions and channels follow its Keys, so index i describes one label in all three
            // arrays.
            glMap.GlLabels = new GLLabels()
            {
                NormalizedPositions = normLabels.ToArray(),
                BasePositions = basePositions.ToArray(),
                ColorChannel = labelChannels.ToArray()
            };
        }
        /// <summary>
        /// Consumes the list: each step removes the first call and its LinkID partner, then
        /// recurses until the list is empty. Recursion depth grows with the number of calls.
        /// </summary>
        private void processInversionSmaps(GLModel3 glModel3, List<SVModel> svModels, List<GLInversion> inversions, int sampleId)
        {
            if (svModels.Count == 0) { return; }
            // Calls are paired through LinkID. A first call with no partner in the list is
            // dropped and the remaining calls are still processed.
            SVModel svModel1 = svModels[0], svModel2 = svModels.FirstOrDefault(s => s.SmapEntryID == svModel1.LinkID);
            if (svModel2 == null) { svModels.Remove(svModel1); processInversionSmaps(glModel3, svModels, inversions, sampleId); return; }
            parseInversionPairs(glModel3, svModel1, svModel2, inversions, sampleId);
            svModels.Remove(svModel1);
            svModels.Remove(svModel2);
            // The recursive call runs before SVModels.Add, so pairs land in SVModels in reverse
            // processing order.
            processInversionSmaps(glModel3, svModels, inversions, sampleId);
            SVModels.Add(svModel1);// don't add svModel2 since its the query instance of same Inversion
        }
        /// <summary>
        /// Partial pairs go to the single-query partial parser and pairs on one query go to the
        /// paired parser. Pairs spanning two queries go to processMultiQueriesInversion, which
        /// builds its own shape.
        /// </summary>
        private void parseInversionPairs(GLModel3 glModel3, SVModel svModel1, SVModel svModel2, List<GLInversion> inversions, int sampleId)
        {
            var SVModelPair = new SVModelPair() { Item1 = svModel1, Item2 = svModel2 };
            InversionLabelIds le = new InversionLabelIds();
            if (IsPartial(svModel1, svModel2))
            {
                le = ParseSingleQryPartialInversion(svModel1, svModel2);
            }
            else if (svModel1.QryContigID == svModel2.QryContigID)
            {
                le = ParsePairedInversion(svModel1, svModel2);
            }
            else
            {
                processMultiQueriesInversion(glModel3, svModel1, svModel2, inversions, sampleId);
                return;
            }
            int Edge1Ref;
            int Edge2Ref;
            // Edges are converted to 0-based indices. Edges that were -1 become negative and are
            // filtered out.
            Edge1Ref = le.Edge1Ref - 1;
            Edge2Ref = le.Edge2Ref - 1;
            var refLabels = new int[] { Edge1Ref, Edge2Ref };
            var qryLabels = new int[] { le.Edge1Qry - 1, le.Edge2Qry - 1 };
            refLabels = refLabels.Where(i => i >= 0).ToArray();
            qryLabels = qryLabels.Where(i => i >= 0).ToArray();
            var glMatches = new GLMatchPairs()
            {
                Starts = refLabels,
                Ends = qryLabels
            };
            // Anchor quad corners are ordered min then max; query corners keep the parser's order.
            var glQuad = new Quad()
            {
                QuadAnchorLabel1 = Math.Min(le.QuadRef1 - 1, le.QuadRef2 - 1),
                QuadAnchorLabel2 = Math.Max(le.QuadRef1 - 1, le.QuadRef2 - 1),
                QuadQryLabel1 = le.QuadQry1 - 1,
                QuadQryLabel2 = le.QuadQry2 - 1
            };
            // Both query global ids come from svModel1's query, since the pair lies on one query
            // here.
            var query = glModel3.Tracks[0].GLQueries.First(q => q.Id == svModel1.QryContigID);
            var glInversion = new GLInversion()
            {
                SampleId = sampleId,
                SVModelPair = SVModelPair,
                SVGlobalId = glModel3.GetNextSvGlobalId(),
                Type = SVType.Inversion,
                AnchorMapGlobalId = glModel3.GLAnchors[0].GlobalId,
                QryMapGlobalId = query.GlobalId,
                QryMap2GlobalId = query.GlobalId,
                GLQuad = glQuad,
                BreakpointEdges = glMatches
            };
            inversions.Add(glInversion);
        }
        /// <summary>
        /// Unlike the single-query path, edges are not filtered for -1, and QryMap2GlobalId comes
        /// from svModel2's query. ParsePairedInversion's swap is local to it, so query1 and
        /// SVModelPair follow the order passed in.
        /// </summary>
        private void processMultiQueriesInversion(GLModel3 glModel3, SVModel svModel1, SVModel svModel2, List<GLInversion> inversions, int sampleId)
        {
            var SVModelPair = new SVModelPair() { Item1 = svModel1, Item2 = svModel2 };
            var le = ParsePairedInversion(svModel1, svModel2);
            int Edge1Ref;
            int Edge2Ref;
            Edge1Ref = le.Edge1Ref - 1;
            Edge2Ref = le.Edge2Ref - 1;
            var refLabels = new int[] { Edge1Ref, Edge2Ref };
            int Edge1Qry = le.Edge1Qry - 1;
            int Edge2Qry = le.Edge2Qry - 1;
            var qryLabels = new int[] { Edge1Qry, Edge2Qry };
            var glMatches = new GLMatchPairs()
            {
                Starts = refLabels,
                Ends = qryLabels
            };
            var glQuad = new Quad()
            {
                QuadAnchorLabel1 = Math.Min(le.QuadRef1 - 1, le.QuadRef2 - 1),
                QuadAnchorLabel2 = Math.Max(le.QuadRef1 - 1, le.QuadRef2 - 1),
                QuadQryLabel1 = le.QuadQry1 - 1,
                QuadQryLabel2 = le.QuadQry2 - 1
            };
            var query1 = glModel3.Tracks[0].GLQueries.First(q => q.Id == svModel1.QryContigID);
            var query2 = glModel3.Tracks[0].GLQueries.First(q => q.Id == svModel2.QryContigID);
            var glInversion = new GLInversion()
            {
                SampleId = sampleId,
                SVModelPair = SVModelPair,
                SVGlobalId = glModel3.GetNextSvGlobalId(),
                Type = SVType.Inversion,
                AnchorMapGlobalId = glModel3.GLAnchors[0].GlobalId,
                QryMapGlobalId = query1.GlobalId,
                QryMap2GlobalId = query2.GlobalId,
                GLQuad = glQuad,
                BreakpointEdges = glMatches
            };
            inversions.Add(glInversion);
        }
        private void processInDelSmaps(GLModel3 glModel3, List<SVModel> svModels, List<GLInDel> indels, SVType indelType, int sampleId)
        {
            if (svModels.Count == 0) { return; }
            foreach (var svModel in svModels)
            {
                processInDel(glModel3, svModel, indels, indelType, sampleId);
            }
            SVModels.AddRange(svModels);
        }
        /// <summary>
        /// One quad per call. For reversed queries the query start and end are exchanged. For
        /// example, query indices 5 and 9 give corners 4 and 8 forward, and 8 and 4 reversed.
        /// </summary>
        private void processInDel(GLModel3 glModel3, SVModel svModel, List<GLInDel> indels, SVType indelType, int sampleId)
        {
            var qryMap = glModel3.Tracks[0].GLQueries.First(q => q.Id == svModel.QryContigID);
            var orientation = qryMap.Orientation;
            var glQuad = new Quad()
            {
                QuadAnchorLabel1 = svModel.RefStartIdx - 1,
                QuadAnchorLabel2 = svModel.RefEndIdx - 1,
                QuadQryLabel1 = (orientation == Orientation.Forward) ? svModel.QryStartIdx - 1 : svModel.QryEndIdx - 1,
                QuadQryLabel2 = (orientation == Orientation.Forward) ? svModel.QryEndIdx - 1 : svModel.QryStartIdx - 1
            };
            var glInDel = new GLInDel()
            {
                SampleId = sampleId,
                SVModelPair = new SVModelPair() { Item1 = svModel, Item2 = svModel },
                SVGlobalId = glModel3.GetNextSvGlobalId(),
                Type = indelType,
                AnchorMapGlobalId = glModel3.GLAnchors[0].GlobalId,
                QryMapGlobalId = qryMap.GlobalId,
                GLQuad = glQuad
            };
            indels.Add(glInDel); // glmap label index is (-1)
        }
        #endregion
    }
}
