/*
 * Renders the alignment view as separate WPF DrawingVisual layers: match lines, match edges, map
 * ids, labels, ruler text, bed names and the lasso selection, plus helpers that draw reference and
 * query map bodies into a given context. Reference maps are laid out left to right and registered
 * in AllMapViewModels, and the match and edge drawers then read each reference's XDisplayPosition
 * to find where a reference position lands on screen. Query rows are stacked downwards from the
 * larger of qYShift and minQYShift, with GetNextRow choosing each query's row after RowLengths is
 * cleared. The lasso visual sets StartLassoRefPosition and EndLassoRefPosition, which DrawMatches
 * then uses to limit which matches it draws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Models;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ViewModels
{
    public partial class AlignMapperViewModel
    {
        /// <summary>
        /// Draws one gray line per sampled match position for every query grouped under each
        /// reference, in the vertical order of verticallySortedQmaps. rowCount is carried from one
        /// query to the next rather than reset, so GetNextRow starts each search from the previous
        /// query's row.
        /// </summary>
        private DrawingVisual GetInnerMatchesEdgeJustifiedVisual()
        {
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                int rowCount = 0;
                RowLengths.Clear();
                // The starting row y is the larger of qYShift and minQYShift.
                double rowY = qYShift;
                if (qYShift < minQYShift) { rowY = minQYShift; }
                Map qryMap;
                double yShift;
                // A frozen pen is shared by every line in this visual; freezing makes it read-only
                // and lets WPF skip change tracking.
                Pen pen = new Pen(Brushes.Gray, thickPenSize * TextXScale / 3);
                pen.Freeze();
                foreach (var refId in sameQryMatchGroupsByRefId.Keys)
                {
                    foreach (var si in verticallySortedQmaps[refId])
                    {
                        qryMap = QryCMap.MapsDictionary[si.Key];
                        if (!sameQryMatchGroupsByRefId[refId].ContainsKey(qryMap.CMapId))
                            continue;
                        // The end layout packs rows by end x (RefPosition), the start layout by start x.
                        rowCount = GetNextRow(rowCount, AlignMatchgroupStart ? si.Value.QryPosition : si.Value.RefPosition, qryMap);
                        yShift = rowY + rowCount * ctrToCtrQrySpacing;
                        DrawMatches(dc, qryMap, sameQryMatchGroupsByRefId[refId][qryMap.CMapId], si.Value.QryPosition, yShift, pen);
                    }
                }
            }
            return visual;
        }
        /// <summary>
        /// Places each query so that its first match group's first match lines up with the
        /// reference, then draws that query's match edges, either plainly or for stretched labels.
        /// </summary>
        private DrawingVisual GetMatchEdgesVisual()
        {
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                MapViewModel mapViewModel;
                Map qryMap;
                int rowCount = 0;
                RowLengths.Clear();
                double mx, qx;
                double rowY = qYShift;
                if (qYShift < minQYShift) { rowY = minQYShift; }//forces queryb maps not to get too close to the qmap
                double yShift;
                MatchGroup matchGroup;
                foreach (var refId in sameQryMatchGroupsByRefId.Keys)
                {
                    // The reference view model supplies the screen x offset of this reference map.
                    mapViewModel = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == refId);
                    foreach (var coordinate in sameQryMatchGroupsByRefId[refId].Keys)
                    {
                        qryMap = QryCMap.MapsDictionary[coordinate];
                        // Only the query's first match group overall sets its placement; the other
                        // groups are drawn relative to it.
                        matchGroup = sameQryMatchGroups[coordinate][0];
                        mx = qryMap.Length - matchGroup.MatchPositions.FirstOrDefault().QryPosition;
                        // Converts the first match's reference position to screen x, for example
                        // RefPosition 5000 at 0.1 pixels per base on a reference shown at x 10
                        // gives 510.
                        qx = matchGroup.MatchPositions.FirstOrDefault().RefPosition * PixelsPerBase + mapViewModel.XDisplayPosition;//qx is beginning of match on qmap
                        // Moves back from the match to where the query's drawn start sits: with
                        // QryPosition 200 on a 1000-base query, "+" gives 510 - 20 = 490, while
                        // "-" mirrors the query and uses the remaining 800 bases, giving 510 - 80
                        // = 430.
                        qx = matchGroup.Orientation == "+" ? qx - matchGroup.MatchPositions.FirstOrDefault().QryPosition * PixelsPerBase : qx - mx * PixelsPerBase;
                        // The leftmost query start is recorded before margin scaling;
                        // DrawBackgroundRectangle later uses it as the left edge of the
                        // background.
                        StickedOutQryLeftEdge = Math.Min(StickedOutQryLeftEdge, qx);
                        qx *= HorizontalMapMargin;
                        rowCount = GetNextRow(rowCount, qx, qryMap);
                        yShift = rowY + rowCount * ctrToCtrQrySpacing;
                        if (!StretchMatches)
                            DrawMatchEdges(dc, qryMap, sameQryMatchGroupsByRefId[refId][coordinate], qx, yShift);
                        else
                            DrawMatchEdgesForStretchedLabels(dc, qryMap, sameQryMatchGroupsByRefId[refId][coordinate], qx, yShift);
                        // Resetting here makes the next query's row search start again from row 0,
                        // unlike the row handling in GetInnerMatchesEdgeJustifiedVisual.
                        rowCount = 0;
                    }
                }
            }
            return visual;
        }
        /// <summary>
        /// Same row layout as GetInnerMatchesEdgeJustifiedVisual, but it draws only the left and
        /// right edges of each match group instead of every match line.
        /// </summary>
        private DrawingVisual GetMatchEdgesOrderedByOverhangsVisual()
        {
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                Map qryMap;                
                int rowCount = 0;
                RowLengths.Clear();
                double rowY = qYShift;
                if (qYShift < minQYShift) { rowY = minQYShift; }//forces queryb maps not to get too close to the qmap
                double yShift;
                foreach (var refId in sameQryMatchGroupsByRefId.Keys)
                {
                    foreach (var si in verticallySortedQmaps[refId])
                    {
                        qryMap = QryCMap.MapsDictionary[si.Key];
                        if (!sameQryMatchGroupsByRefId[refId].ContainsKey(qryMap.CMapId))
                            continue;
                        // Rows are assigned as the layout assigned them (by end x when the ends are
                        // aligned), so maps are stacked in the vertical order given by
                        // verticallySortedQmaps.
                        rowCount = GetNextRow(rowCount, AlignMatchgroupStart ? si.Value.QryPosition : si.Value.RefPosition, qryMap);
                        yShift = rowY + rowCount * ctrToCtrQrySpacing;
                        if (!StretchMatches)
                            DrawMatchEdges(dc, qryMap, sameQryMatchGroupsByRefId[refId][qryMap.CMapId], si.Value.QryPosition, yShift);
                        else
                            DrawMatchEdgesForStretchedLabels(dc, qryMap, sameQryMatchGroupsByRefId[refId][qryMap.CMapId], si.Value.QryPosition, yShift);
                    }
                }
            }
            return visual;
        }
        /// <summary>
        /// Draws the id text for every distinct reference map through its registered view model.
        /// </summary>
        private DrawingVisual GetMapIdsVisual()
        {
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                foreach (var rMapId in distinctRefMapIds)
                {
                    var mapViewModel = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == rMapId);
                    DrawMapIds(dc, mapViewModel);
                }
            }
            return visual;
        }
        /// <summary>
        /// Draws labels on the given channel for all shown reference maps and then all distinct
        /// query maps into a single visual.
        /// </summary>
        private DrawingVisual GetLabelsVisual(int channel = 1)
        {
            // With no distinct reference ids collected, every reference map id in RefCMap is used,
            // with duplicates removed.
            var refMapIds = distinctRefMapIds.Count == 0 ? RefCMap.Maps.Select(m => m.CMapId).Distinct() : distinctRefMapIds;
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                foreach (var rMapId in refMapIds)
                {
                    var mapViewModel = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == rMapId);
                    DrawLabels(dc, mapViewModel, channel);
                }
                foreach (var qMapId in distinctQryMapIds)
                {
                    var mapViewModel = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Query && v.Map.CMapId == qMapId);
                    DrawLabels(dc, mapViewModel, channel);
                }
            }
            return visual;
        }
        /// <summary>
        /// Draws labels for the reference maps only, using the same fallback to all reference ids
        /// as GetLabelsVisual.
        /// </summary>
        private DrawingVisual GetRefLabelsVisual(int channel = 1)
        {
            var refMapIds = distinctRefMapIds.Count == 0 ? RefCMap.Maps.Select(m => m.CMapId).Distinct() : distinctRefMapIds;
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {

                foreach (var rMapId in refMapIds)
                {
                    var mapViewModel = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == rMapId);
                    DrawLabels(dc, mapViewModel, channel);
                }

            }
            return visual;
        }

        private DrawingVisual GetRulerTextsVisual()
        {
            var refMapIds = distinctRefMapIds.Count == 0 ? RefCMap.Maps.Select(m => m.CMapId).Distinct() : distinctRefMapIds;
            DrawingVisual visual = new DrawingVisual();
            // The pen width scales inversely with PenSize: PenSize 0.5 gives k = 0.02, so the
            // width is 0.02 × thickPenSize × TextXScale.
            double k = 0.01 / PenSize;
            Pen pen = new Pen(Brushes.DarkBlue, k * thickPenSize * TextXScale);
            pen.Freeze();
            using (DrawingContext dc = visual.RenderOpen())
            {
                foreach (var rMapId in refMapIds)
                {
                    var mapViewModel = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == rMapId);
                    DrawRulerTickAndText(dc, mapViewModel, pen);
                }
            }
            return visual;
        }
        /// <summary>
        /// Draws the bed names along each distinct reference map.
        /// </summary>
        private DrawingVisual GetBedNamesVisual()
        {
            // Callers receive null here and must handle a missing visual.
            if (distinctRefMapIds == null)
                return null;
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                foreach (var rMapId in distinctRefMapIds)
                {
                    var mapViewModel = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == rMapId);
                    DrawBedNames(dc, mapViewModel);
                }
            }
            return visual;
        }
        private DrawingVisual GetLassoVisual()
        {
            //test if the lasso has been set by the user yet or not
            if ((lassoStart.X == 0 && lassoStart.Y == 0 && lassoEnd.X == 0 && lassoEnd.Y == 0) || (SelectedRefMapId <= 0 && distinctRefMapIds.Count > 1))
                return null;
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                // Swapping through ref changes the stored fields, so lassoStart keeps the smaller
                // corner for later calls.
                if (lassoStart.X > lassoEnd.X || lassoStart.Y > lassoEnd.Y)
                    Swap(ref lassoStart, ref lassoEnd);
                Brush bBrush = Brushes.Blue;
                // A blue vertical line marks the lasso start and an orange-red one marks its end;
                // both span the lasso's height.
                Pen startPen = new Pen(bBrush, legibleFactor * thickPenSize * TextXScale); startPen.Freeze();
                dc.DrawLine(startPen, lassoStart, new Point(lassoStart.X, lassoEnd.Y));
                bBrush = Brushes.OrangeRed;
                Pen endPen = new Pen(bBrush, legibleFactor * thickPenSize * TextXScale); endPen.Freeze();
                dc.DrawLine(endPen, new Point(lassoEnd.X, lassoStart.Y), lassoEnd);
                // No selected reference means null is returned, so no lasso visual is produced in
                // that case.
                Map refMap = SelectedRefMapId == 0 ? null : RefCMap.MapsDictionary[SelectedRefMapId];
                if (refMap == null)
                    return null;
                // Screen x is turned into bases by dividing by PixelsPerBase; for example, x 150
                // at 0.01 pixels per base is base 15000, and the first label whose rounded
                // position is above that becomes the start.
                var StartRefLabel = refMap.ImmutableLabels.FirstOrDefault(l => Math.Round(l.RelPosition) > Math.Round(lassoStart.X / PixelsPerBase));
                if (StartRefLabel == null)
                    return null;
                // The end label is the last one whose rounded position lies strictly below the
                // lasso end in bases.
                var EndRefLabel = refMap.ImmutableLabels.LastOrDefault(l => Math.Round(l.RelPosition) < Math.Round(lassoEnd.X / PixelsPerBase));
                if (EndRefLabel == null)
                    return null;
                // These stored positions become the window that DrawMatches uses to filter match
                // positions.
                StartLassoRefPosition = StartRefLabel.RelPosition;
                EndLassoRefPosition = EndRefLabel.RelPosition;
            }
            return visual;
        }
        #region Helper Functions
        /// <summary>
        /// Stacks every distinct query map on its own row below the reference area and grows the
        /// canvas size to fit them.
        /// </summary>
        private void DrawUnMatchedQryMaps(DrawingContext dc)
        {
            Map qryMap;
            double qryYShift = qYShift;
            double rowY = 0;
            if (qYShift < minQYShift) { qryYShift = minQYShift; }
            // Tracks ids already drawn so that a repeated id in distinctQryMapIds gets only one
            // row.
            List<long> alreadyDrawnQmaps = new List<long>();
            int rowCount = 0;
            double refTotalLength = RefCMap.Maps.Where(r => distinctRefMapIds.Contains(r.CMapId)).Sum(c => c.Length);
            // The starting width is the total length of the shown references plus one left margin
            // per reference and one more margin.
            ActualWidth = RefLeftMargin + refTotalLength * PixelsPerBase + distinctRefMapIds.Count * RefLeftMargin;
            foreach (long qryCMapId in distinctQryMapIds)
            {
                qryMap = QryCMap.MapsDictionary[qryCMapId];
                if (!alreadyDrawnQmaps.Contains(qryMap.CMapId))
                {
                    alreadyDrawnQmaps.Add(qryMap.CMapId);
                    rowY = qryYShift + rowCount * ctrToCtrQrySpacing;
                    DrawUnMatchedQryMaps(dc, qryMap.CMapId, rowY);
                    ActualWidth = Math.Max(qryMap.Length * PixelsPerBase, ActualWidth);
                    rowCount++;
                }
            }
            // Only the last row's y is added; for example, qYShift 100, spacing 50 and three
            // queries give rows at 100, 150 and 200, so ActualHeight grows by 200, or by 0 when
            // there are no queries.
            ActualHeight += rowY;
        }
        /// <summary>
        /// Draws one query map in "+" orientation at the reference left margin and registers its
        /// view model only if none exists yet for that query id.
        /// </summary>
        private void DrawUnMatchedQryMaps(DrawingContext dc, long qryCMapId, double yShift)
        {
            Map qryMap = QryCMap.MapsDictionary[qryCMapId];
            double refx = RefLeftMargin;
            MapViewModel mapViewModel = new MapViewModel(qryMap) { QryRefType = QueryReferenceType.Query, Orientation = "+", XDisplayPosition = refx, YDisplayPosition = yShift, XScaleFactor = PixelsPerBase };
            if (!AllMapViewModels.Exists(vM => vM.QryRefType == QueryReferenceType.Query && vM.Map.CMapId == qryCMapId))
                AllMapViewModels.Add(mapViewModel);
            DrawMapBody(dc, mapViewModel);
        }
        /// <summary>
        /// Outlines the whole drawing area with a 1-pixel dark blue frame and stores the frame
        /// width back into ActualWidth.
        /// </summary>
        private void DrawBackgroundRectangle(DrawingContext dc)
        {
            Pen p = new Pen(Brushes.DarkBlue, 1);
            p.Freeze();            
            BackgroundRectangleLeftEdge = StickedOutQryLeftEdge;
            RefEndCoord = SetRefEndCoord();
            Map refMap = SelectedRefMapId == 0 ? null : RefCMap.MapsDictionary[SelectedRefMapId];
            if (refMap == null && SelectedRefMapId != 0)
                return;            
            // With no match groups, the width is either the total length of all reference maps or
            // the selected map's length, plus two margins; otherwise the already computed
            // ActualWidth is used.
            double width = Xmap.MatchGroups.Count == 0 ? SelectedRefMapId == 0 ? RefCMap.Maps.Sum(m => m.Length) * PixelsPerBase + 2 * RefLeftMargin : refMap.Length * PixelsPerBase + 2 * RefLeftMargin : ActualWidth;
            // The frame begins one reference margin left of the leftmost query start that was
            // recorded.
            Rect rec = new Rect(BackgroundRectangleLeftEdge - RefLeftMargin, 0, width, ActualHeight);
            dc.DrawRectangle(Brushes.Transparent, p, rec);
            ActualWidth = rec.Width;
        }
        /// <summary>
        /// Lays reference maps out left to right along rYShift, or draws only the selected one when
        /// SelectedRefMapId is nonzero.
        /// </summary>
        private void DrawRefMaps(DrawingContext dc)
        {
            if (distinctRefMapIds == null)
                return;
            double refx = 0;
            double refy = rYShift;
            var refMapIds = SelectedRefMapId == 0 ? distinctRefMapIds : new List<long>() { SelectedRefMapId };
            Map refMap;
            foreach (var rMapId in refMapIds)
            {
                refMap = RefCMap.MapsDictionary[rMapId];
                if (refMap == null)
                    continue;
                DrawRefMap(dc, refMap.CMapId, refx, refy);
                // Each next map starts one margin past the previous map's end; with lengths 1000
                // and 2000 at 0.1 pixels per base and a margin of 20, they start at 0 and 120.
                refx += RefLeftMargin + refMap.Length * PixelsPerBase;
            }
        }
        /// <summary>
        /// Registers a "+" reference view model at the given position if none exists for that id,
        /// then draws the map body.
        /// </summary>
        private void DrawRefMap(DrawingContext dc, long refCMapId, double xShift, double yShift)
        {
            Map refMap = RefCMap.MapsDictionary[refCMapId];
            MapViewModel mapViewModel = new MapViewModel(refMap) { QryRefType = QueryReferenceType.Reference, Orientation = "+", XDisplayPosition = xShift, YDisplayPosition = yShift, XScaleFactor = PixelsPerBase };
            if (!AllMapViewModels.Exists(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == refCMapId))
                AllMapViewModels.Add(mapViewModel);
            DrawMapBody(dc, mapViewModel);
        }
        /// <summary>
        /// Draws a line from the top edge of the query map at qYShift to the bottom edge of the
        /// reference map for each match position inside the lasso window.
        /// </summary>
        private void DrawMatches(DrawingContext dc, Map qryMap, List<MatchGroup> siblingGroup, double qMapOffsetX, double qYShift, Pen pen)
        {
            double mx, rx, qx, ry, qy;
            ry = RefMapHeight / 2.0;
            qy = QryMapHeight / 2.0;
            // A start of 0 and an end of positive infinity mean no lasso is set, so the window
            // falls back to RefStartCoord and RefEndCoord.
            double startRefPosition = StartLassoRefPosition == 0 ? RefStartCoord : StartLassoRefPosition;
            double endRefPosition = EndLassoRefPosition == double.PositiveInfinity ? RefEndCoord : EndLassoRefPosition;

            foreach (var matchGroup in siblingGroup)
            {
                // An empty match group is skipped; the remaining groups of this query are drawn.
                if (matchGroup.MatchPositions.FirstOrDefault() == null)
                    continue;
                var refMapViewModel = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == matchGroup.RefMapId);
                var coordinates = matchGroup.MatchPositions.Where(p => p.RefPosition >= startRefPosition && p.RefPosition <= endRefPosition);
                int samplingRate = Map.SamplingRate(coordinates.Count(), matchGroup.RefSize * PixelsPerBase, TextXScale);
                if (samplingRate > 1)
                    coordinates = coordinates.Where((coordinate, index) => (index + 1) % samplingRate == 0).ToList();
                foreach (var c in coordinates)
                {
                    rx = c.RefPosition * PixelsPerBase + refMapViewModel.XDisplayPosition;
                    mx = qryMap.Length - c.QryPosition;
                    // All groups use the first sibling's orientation; in "-" orientation the query
                    // is mirrored, so position p is drawn at length minus p.
                    qx = siblingGroup[0].Orientation == "+" ? c.QryPosition * PixelsPerBase + qMapOffsetX : mx * PixelsPerBase + qMapOffsetX;
                    dc.DrawLine(pen, new Point(qx, qYShift - qy), new Point(rx, rYShift + ry));
                }
            }
        }
        /// <summary>
        /// For each match group, draws a connector and a vertical tick at its first and last match,
        /// coloured by orientation and made thick when the query and reference ends nearly line up.
        /// </summary>
        private void DrawMatchEdges(DrawingContext dc, Map qryMap, List<MatchGroup> siblingGroup, double qMapOffsetX, double qYShift)
        {
            double mx, rx, qx, leftRefX, leftQryX, rightRefX, rightQryX;
            SolidColorBrush sBrush;
            Pen qrPen;
            double ry = RefMapHeight / 2.0;
            double qy = QryMapHeight / 2.0;
            MapViewModel refMapViewModel;
            foreach (var matchGroup in siblingGroup)
            {
                if (matchGroup.MatchPositions.FirstOrDefault() == null)
                    return;
                refMapViewModel = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == matchGroup.RefMapId);
                leftRefX = matchGroup.MatchPositions.FirstOrDefault().RefPosition * PixelsPerBase + refMapViewModel.XDisplayPosition;
                // The first sibling's left edge is taken from its reference x scaled by
                // HorizontalMapMargin, which matches how GetMatchEdgesVisual scales the query's
                // start.
                if (matchGroup == siblingGroup[0]) { leftQryX = leftRefX * HorizontalMapMargin; }
                else
                {
                    mx = qryMap.Length - matchGroup.MatchPositions.FirstOrDefault().QryPosition;
                    leftQryX = siblingGroup[0].Orientation == "+" ? matchGroup.MatchPositions.FirstOrDefault().QryPosition * PixelsPerBase + qMapOffsetX : mx * PixelsPerBase + qMapOffsetX;
                }
                rightRefX = matchGroup.MatchPositions.Last().RefPosition * PixelsPerBase + refMapViewModel.XDisplayPosition;
                mx = qryMap.Length - matchGroup.MatchPositions.Last().QryPosition;
                rightQryX = siblingGroup[0].Orientation == "+" ? matchGroup.MatchPositions.Last().QryPosition * PixelsPerBase + qMapOffsetX : mx * PixelsPerBase + qMapOffsetX;
                // In "+" orientation the left edge is green and the right edge orange-red; in "-"
                // orientation the colours swap.
                sBrush = matchGroup.Orientation == "+" ? Brushes.Green : Brushes.OrangeRed;
                // Ends closer than thinSeparation get a pen ten times wider than other ends
                // (thickPenSize × TextXScale / 3 against / 30).
                qrPen = Math.Abs(leftQryX - leftRefX) < thinSeparation ? new Pen(sBrush, thickPenSize * TextXScale / 3) : new Pen(sBrush, thickPenSize * TextXScale / 30); qrPen.Freeze();
                dc.DrawLine(qrPen, new Point(leftQryX, qYShift - qy), new Point(leftRefX, rYShift + ry));
                // The vertical tick spans the full height of the query map at the edge x.
                dc.DrawLine(qrPen, new Point(leftQryX, qYShift - qy), new Point(leftQryX, qYShift + qy));
                sBrush = matchGroup.Orientation == "+" ? Brushes.OrangeRed : Brushes.Green;
                qrPen = Math.Abs(rightQryX - rightRefX) < thinSeparation ? new Pen(sBrush, thickPenSize * TextXScale / 3) : new Pen(sBrush, thickPenSize * TextXScale / 30); qrPen.Freeze();
                dc.DrawLine(qrPen, new Point(rightQryX, qYShift - qy), new Point(rightRefX, rYShift + ry));
                dc.DrawLine(qrPen, new Point(rightQryX, qYShift - qy), new Point(rightQryX, qYShift + qy));
            }
        }
        #endregion
    }
}
