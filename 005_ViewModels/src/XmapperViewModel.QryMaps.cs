/*
 * Lays out query maps against reference maps and draws them, then draws the connecting match
 * lines, the edge markers of each match group and the label coverage profiles on a WPF
 * DrawingContext. DrawQryMaps, or DrawQryMapsY which puts each query at its reference's y
 * position, anchors every query on the first matched pair of its first match group. It packs
 * horizontally overlapping queries into rows through GetNextRow and the shared RowLengths
 * dictionary, then grows ActualWidth and ActualHeight to fit. Each placed map's MapViewModel is
 * registered in AllMapViewModels, and DrawMatches and DrawMatchEdges skip a group whose query has
 * no registered view model, so queries must be drawn before their matches. Pixel x is base
 * position times PixelsPerBase plus the map's display x, mirrored as Length minus position for '-'
 * orientation.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Models;
using System.Linq;
using System.Windows.Media;
using Utility;
using NetJSON;
using System.Windows;


namespace ViewModels
{
    public partial class XmapperViewModel
    {
        /// <summary>
        /// Draw all unmatched query maps to the original yShift
        /// - some unmatched query maps which are not drawn in DrawQryMaps(...) need to be drawn separately
        /// because there is no in silico overlap between the query and reference maps
        /// </summary>
        /// <param name="dc"></param>
        private void DrawUnMatchedQryMaps(DrawingContext dc, double fullLength)
        {
            var yShift = qYShift;
            double qryMapYShift = 0;
            // When qYShift would overlap the reference row, unmatched rows start one and a half
            // map heights below it; e.g. rYShift 100, MapHeight 20, qYShift 110 gives yShift 130.
            if (qYShift < rYShift + MapHeight)
            {
                yShift = rYShift + (3 * MapHeight) / 2;
            }

            // Row pitch is the gap between the reference row and the first query row, so with the
            // numbers above rows sit at y 130, 160, 190.
            double eachQryMapSpace = yShift - rYShift;
            // Local to this call, so an id repeated in distinctQryMapIds is drawn only once.
            List<long> indexQryGroup = new List<long>();
            int row = 0;
            // Width starts as the left margin plus fullLength; each drawn map can only widen it,
            // to its own pixel length.
            ActualWidth = RefLeftMargin + fullLength;
            foreach (var sortedQMapId in distinctQryMapIds)
            {
                Map qMap = QryCMap.Maps.FirstOrDefault(c => c.CMapId == sortedQMapId);
                if (!indexQryGroup.Contains(qMap.CMapId))
                {
                    indexQryGroup.Add(qMap.CMapId);
                    qryMapYShift = yShift + (row * eachQryMapSpace);
                    //draw unmatched single qry map on the same row with qYShift
                    DrawUnMatchedQryMaps(dc, qMap.CMapId, qryMapYShift);
                    ActualWidth = Math.Max((qMap.Length * PixelsPerBase), ActualWidth);
                    row++;
                }

            }
            // Height grows by the y of the last row drawn, not by rows times pitch, and by 0 when
            // no id was drawn.
            ActualHeight += qryMapYShift;
        }

        /// <summary>
        /// Draws one query unflipped at the reference left margin. The new view model is registered
        /// only if no query view model with this id exists, so an earlier registration stays the
        /// one later lookups find even though this one is drawn.
        /// </summary>
        private void DrawUnMatchedQryMaps(DrawingContext dc, long qryCMapId, double yShift)
        {
            Map qryMap = QryCMap.Maps.FirstOrDefault(c => c.CMapId == qryCMapId);
            double qryEndPos = RefLeftMargin;
            var mapViewModel = new MapViewModel(qryMap)
            {
                QryRefType = QueryReferenceType.Query,
                Orientation = "+",
                XDisplayPosition = qryEndPos,
                YDisplayPosition = yShift,
                XScaleFactor = PixelsPerBase
            };
            if (!AllMapViewModels.Exists(vM =>
                vM.QryRefType == QueryReferenceType.Query && vM.Map.CMapId == qryCMapId))
            {
                AllMapViewModels.Add(mapViewModel);
            }
            DrawMapBody(dc, mapViewModel);
        }

        /// <summary>
        /// Returns the first row, scanning down from row, whose recorded right extent does not pass
        /// the map's left offset, then records the map's scaled right edge for that row. RowLengths
        /// maps row index to that extent.
        /// </summary>
        protected int GetNextRow(int row, double qXOffsetPrime, Map qryMap, double horizontalQryMargin = 0)
        {
            // A margin of 0 means use HorizontalQrytoQryMarginMultiplier; the value multiplies the
            // absolute right edge, it is not added as a gap.
            horizontalQryMargin = horizontalQryMargin == 0 ? HorizontalQrytoQryMarginMultiplier : horizontalQryMargin;
            // Right edge of the map in pixels.
            double x1 = qXOffsetPrime + qryMap.Length * PixelsPerBase;

            //update row offset for the particular row
            if (RowLengths.Count == 0)
            {
                // The first map of a draw is stored under the given row but 0 is returned; the
                // shown callers always pass row 0.
                RowLengths.Add(row, x1 * horizontalQryMargin);
                return 0;
            }
            // Non-empty RowLengths must already hold the starting row or the indexer throws.
            // Example: {0: 500}, map at x 300 and 100 px long; 500 > 300 moves to row 1, which is
            // absent, so the loop stops there.
            while (RowLengths[row] > qXOffsetPrime)
            {
                row++;
                if (!RowLengths.ContainsKey(row))
                {
                    // Leaves row at the first unused index, which becomes a new row below.
                    break;
                }
            }

            if (!RowLengths.ContainsKey(row))
            {
                RowLengths.Add(row, x1 * horizontalQryMargin);
            }
            else
            {
                // Overwrites the row's extent with this map's scaled right edge, even if that is
                // smaller than the old value.
                RowLengths[row] = x1 * horizontalQryMargin;
            }

            return row;
        }

        /// <summary>
        /// Exchanges two points through ref, so the caller's variables are swapped.
        /// </summary>
        private void Swap(ref Point start, ref Point end)
        {
            var tmpPoint = start;
            start = end;
            end = tmpPoint;
        }

        /// <summary>
        /// (3) Draw Query Maps including connective lines 
        /// - Here, "q" and "s" are used for subscript. "q" means "query", and "s" means "shifted"
        /// - There are two things that are important to understand here
        /// (a) In the group of 3 maps, the top map is the query map
        /// (b) Matching line should ALWAYS comes UP from query map to reference map
        /// </summary>
        /// <param name="dc"></param>
        private void DrawQryMaps(DrawingContext dc)
        {
            // Matched query maps use qYShift directly unless it overlaps the reference row, in
            // which case they start one map height below it.
            var yShift = qYShift;
            if (qYShift < rYShift + MapHeight)
            {
                yShift = rYShift + MapHeight;
            }

            double qsYShift;
            // Row pitch: each packed row sits this far below the previous one.
            double eachQryMapSpace = yShift - rYShift;
            List<long> indexQryGroup = new List<long>();
            int row = 0;
            // Packing restarts on every draw.
            RowLengths.Clear();
            foreach (var refId in distinctRefMapIds)
            {
                // Its XDisplayPosition is read below, so each reference with match groups must
                // already have a registered view model.
                MapViewModel rmvm = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == refId);

                if (sameQryMatchGroupsByRefId.ContainsKey(refId) &&
                    sameQryMatchGroupsByRefId[refId].Keys.Count != 0)
                {
                    foreach (var sortedQMapId in sameQryMatchGroupsByRefId[refId].Keys)
                    {
                        Map qMap = QryCMap.Maps.First(c => c.CMapId == sortedQMapId);
                        // The list spans all references, so a query matching several references is
                        // placed only under the first one in distinctRefMapIds that lists it.
                        if (!indexQryGroup.Contains(qMap.CMapId))
                        {
                            indexQryGroup.Add(qMap.CMapId);
                            // The first match group and its first match pair anchor the whole
                            // query map horizontally.
                            MatchGroup tempMCG = sameQryMatchGroupsByRefId[refId][sortedQMapId].FirstOrDefault();
                            if (tempMCG != null)
                            {
                                var tempPair = tempMCG.MatchPositions.FirstOrDefault();
                                // Distance of the anchor label from the query's end, which is its
                                // offset from the left once the map is flipped.
                                double qPos = qMap.Length - tempPair.QryPosition;
                                double twinPointx = tempPair.RefPosition * PixelsPerBase + rmvm.XDisplayPosition;
                                // Left edge chosen so the query's anchor label sits under the
                                // reference label. Example: PixelsPerBase 0.01, ref x 50,
                                // RefPosition 10000 gives twinPointx 150; query length 8000,
                                // QryPosition 2000 gives 130 for '+' and 150 - 60 = 90 for '-'.
                                double qsXOffset = tempMCG.Orientation == "+" ? twinPointx - tempPair.QryPosition * PixelsPerBase
                                                                              : twinPointx - (qPos * PixelsPerBase);
                                // Keeps the leftmost query edge, which can be negative when a
                                // query hangs past the reference start; it is subtracted from the
                                // width below.
                                StickedOutQryLeftEdge = Math.Min(StickedOutQryLeftEdge, qsXOffset);
                                //get x offset from ref map to compare with qryoffset
                                row = GetNextRow(row, qsXOffset, qMap);
                                //Row shift to row only if the xoffset > max allowed
                                qsYShift = yShift + (row * eachQryMapSpace);
                                // The query's y is its row times the pitch below the first query
                                // row.
                                DrawQryMap(dc, qMap.CMapId, qsXOffset, qsYShift, tempMCG.Orientation, row);

                                row = 0;// when next qry map/refmap-row group is drawn, it starts from the first row only
                            }
                        }
                    }

                }
            }
            // The widest recorded row extent, or 0 when nothing was packed.
            var fullLength = RowLengths.Count > 0 ? RowLengths.Values.Max(l => l) : 0;

            // Matched references are measured as their summed pixel lengths plus one RefLeftMargin
            // between each adjacent pair.
            var refs = Xmap.MatchGroups.Select(m => m.RefMapId).Distinct().ToList();
            var fullRefLength = RefCMap.Maps.Where(r => refs.Contains(r.CMapId)).Sum(c => c.Length);
            ActualWidth = Math.Max(ActualWidth, Math.Max(fullLength, fullRefLength * PixelsPerBase + (refs.Count - 1) * RefLeftMargin));
            // A negative leftmost edge widens the canvas by the amount the queries stick out on
            // the left.
            ActualWidth -= StickedOutQryLeftEdge;
            // add left and right
            ActualWidth += 2 * RefLeftMargin;
            // One pitch per packed row, since RowLengths holds one entry per row.
            ActualHeight += (RowLengths.Count) * eachQryMapSpace;
        }




        /// <summary>
        /// Variant that draws each query at its reference view model's y instead of in stacked
        /// rows. GetNextRow still assigns a row, which is stored on the view model but does not
        /// change y. There is no seen-list here, so a query matching several references is drawn
        /// under each of them.
        /// </summary>
        private void DrawQryMapsY(DrawingContext dc)
        {
            double prevHeight = 0;

            int row = 0;

            RowLengths.Clear();

            foreach (var refId in distinctRefMapIds)
            {
                MapViewModel rmvm = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == refId);

                MatchGroup tempMCG = null;
                var prevYPos = 0.0;
                // References without a registered view model are skipped here rather than
                // dereferenced.
                if (sameQryMatchGroupsByRefId.ContainsKey(refId) &&
                    sameQryMatchGroupsByRefId[refId].Keys.Count != 0 && rmvm != null)
                {
                    prevYPos = rmvm.YDisplayPosition;
                    foreach (var sortedQMapId in sameQryMatchGroupsByRefId[refId].Keys)
                    {
                        Map qMap = QryCMap.Maps.First(c => c.CMapId == sortedQMapId);

                        tempMCG = sameQryMatchGroupsByRefId[refId][sortedQMapId].FirstOrDefault();
                        if (tempMCG != null)
                        {
                            var tempPair = tempMCG.MatchPositions.FirstOrDefault();
                            // Same anchor arithmetic as DrawQryMaps: the first pair of the first
                            // group aligns query and reference labels, mirrored for '-'.
                            double qPos = qMap.Length - tempPair.QryPosition;
                            double twinPointx = tempPair.RefPosition * PixelsPerBase + rmvm.XDisplayPosition;
                            double qsXOffset = tempMCG.Orientation == "+" ? twinPointx - tempPair.QryPosition * PixelsPerBase
                                : twinPointx - (qPos * PixelsPerBase);
                            StickedOutQryLeftEdge = Math.Min(StickedOutQryLeftEdge, qsXOffset);
                            //get x offset from ref map to compare with qryoffset
                            row = GetNextRow(row, qsXOffset, qMap);
                            //Row shift to row only if the xoffset > max allowed
                            DrawQryMap(dc, qMap.CMapId, qsXOffset, prevYPos, tempMCG.Orientation, row);

                            row = 0;// when next qry map/refmap-row group is drawn, it starts from the first row only
                        }
                    }

                    // Remembers the y of the last reference that had queries; it sets the final
                    // height.
                    prevHeight = prevYPos;
                }

            }


            var fullLength = RowLengths.Count > 0 ? RowLengths.Values.Max(l => l) : 0;

            // Width uses the longest single reference map rather than a sum of all of them.
            var fullRefLength = RefCMap.Maps.Max(m => m.Length);
            ActualWidth = Math.Max(ActualWidth, Math.Max(fullLength, fullRefLength * PixelsPerBase));
            ActualWidth -= StickedOutQryLeftEdge;
            // The margin is added three times here, against two in DrawQryMaps.
            ActualWidth += 3 * RefLeftMargin;
            // Height is assigned, not added to: the last used reference y plus the top margin.
            ActualHeight = prevHeight + RefTopMargin;
        }

        /// <summary>
        /// Builds a query view model at the computed x, y, orientation and row, registers it only
        /// if no query view model with this id exists yet, and draws it.
        /// </summary>
        private void DrawQryMap(DrawingContext dc, long qryCMapId, double xShift, double yShift, string orientation, int row)
        {
            Map qryMap = QryCMap.Maps.FirstOrDefault(c => c.CMapId == qryCMapId);

            var mapViewModel = new MapViewModel(qryMap)
            {
                QryRefType = QueryReferenceType.Query,
                Orientation = orientation,
                XDisplayPosition = xShift,
                YDisplayPosition = yShift,
                Row = row,
                XScaleFactor = PixelsPerBase,
            };
            // if the map is not in the list, add that.
            if (!AllMapViewModels.Exists(vM =>
                vM.QryRefType == QueryReferenceType.Query && vM.Map.CMapId == qryCMapId))
            {
                AllMapViewModels.Add(mapViewModel);
            }

            DrawMapBody(dc, mapViewModel);
        }

        /// <summary>
        /// Draw the match by connecting lines
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="siblingGroup"></param>
        private void DrawMatches(DrawingContext dc, List<MatchGroup> siblingGroup, double clippedAnchorStartCoord, double clippedAnchorEndCoord)
        {
            // Lines run from half a map height below rYShift on the reference side to half a map
            // height above the query's y.
            double matchYShift = this.MapHeight / 2;

            MapViewModel refMapViewModel, qryMapViewModel;
            Pen pen;
            double startx, endx, qPos, qsStart, qsEnd;
            // A lasso start of 0 and an end of positive infinity both mean no lasso, so the full
            // reference range applies.
            double start = StartLassoRefPosition == 0 ? RefStartCoord : StartLassoRefPosition;
            double end = EndLassoRefPosition == double.PositiveInfinity ? RefEndCoord : EndLassoRefPosition;
            foreach (var matchGroup in siblingGroup)
            {
                if (matchGroup.MatchPositions.FirstOrDefault() == null)
                {
                    // A group without positions ends the whole method, so later groups in
                    // siblingGroup are not drawn.
                    return;
                }

                qryMapViewModel = AllMapViewModels.FirstOrDefault(
                                    mvm => mvm.QryRefType == QueryReferenceType.Query &&
                                    mvm.Map.CMapId == matchGroup.QryMapId);
                if (qryMapViewModel == null)
                {
                    // Queries not yet drawn have no view model, and their matches are skipped.
                    continue;
                }

                refMapViewModel = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference &&
                            v.Map.CMapId == matchGroup.RefMapId);
                // Only positions inside the lasso range count; the query is lazy and is
                // re-evaluated by Count and by the loop below.
                var matchPositions = matchGroup.MatchPositions.Where(p => p.RefPosition >= start && p.RefPosition <= end);
                var samplingRate = Map.SamplingRate(matchPositions.Count(), matchGroup.RefSize * PixelsPerBase, TextXScale);
                // When Map.SamplingRate reports more than one position per slot and ShowAllLabels
                // is off, the individual lines are replaced by one translucent band.
                if (samplingRate > 1 && !ShowAllLabels)
                {
                    var semiTransparentWhite = new SolidColorBrush
                    {
                        Color = (Color)ColorConverter.ConvertFromString("#336699"),
                        Opacity = 0.1
                    };
                    // Frozen pens cannot be changed afterwards, which lets WPF render them more
                    // cheaply.
                    pen = new Pen(semiTransparentWhite, PenSize * TextXScale);
                    pen.Freeze();


                    // The band spans the group's first and last positions overall, not just those
                    // inside the lasso, and uses the unmirrored reference position.
                    startx = matchGroup.MatchPositions.FirstOrDefault().RefPosition * PixelsPerBase + refMapViewModel.XDisplayPosition;
                    endx = matchGroup.MatchPositions.Last().RefPosition * PixelsPerBase + refMapViewModel.XDisplayPosition;

                    qPos = qryMapViewModel.Map.Length - matchGroup.MatchPositions.FirstOrDefault().QryPosition;
                    // Query ends follow the query's orientation: '-' measures from the map's end,
                    // as in the placement arithmetic.
                    qsStart = qryMapViewModel.Orientation == "+" ? matchGroup.MatchPositions.FirstOrDefault().QryPosition * PixelsPerBase + qryMapViewModel.XDisplayPosition
                                                                  : qPos * PixelsPerBase + qryMapViewModel.XDisplayPosition;



                    qPos = qryMapViewModel.Map.Length - matchGroup.MatchPositions.LastOrDefault().QryPosition;
                    qsEnd = qryMapViewModel.Orientation == "+" ? matchGroup.MatchPositions.LastOrDefault().QryPosition * PixelsPerBase + qryMapViewModel.XDisplayPosition
                                                                : qPos * PixelsPerBase + qryMapViewModel.XDisplayPosition;


                    var coverage = "";
                    // Invariant formatting keeps '.' as the decimal separator so Geometry.Parse
                    // reads the path in any culture; the path runs along the reference bottom,
                    // down to the query top, back along it and closes.
                    coverage = FormattableString.Invariant($"M {startx},{rYShift + matchYShift}");
                    coverage += FormattableString.Invariant($" H {endx}");
                    coverage += FormattableString.Invariant($" L {qsEnd},{qryMapViewModel.YDisplayPosition - matchYShift}");
                    coverage += FormattableString.Invariant($" H {qsStart}");
                    coverage += " Z";
                    var geo = Geometry.Parse(coverage);
                    dc.DrawGeometry(pen.Brush, pen, geo);
                }
                else
                {
                    // With few enough positions, each match is drawn as its own gray line.
                    pen = new Pen(Brushes.DimGray, thickPenSize * TextXScale);

                    pen.Freeze();

                    // For each position in the matchgroup, draw a line
                    foreach (var matchPosition in matchPositions)
                    {
                        // Positions outside the clipped anchor range are not drawn.
                        if (matchPosition.RefPosition < clippedAnchorStartCoord || matchPosition.RefPosition > clippedAnchorEndCoord)
                        {
                            continue;
                        }

                        /*Reverse the lables if map is reverserd*/
                        startx = refMapViewModel.Map.Length - matchPosition.RefPosition;
                        // The reference end mirrors as Length minus position when the reference
                        // shows '-'.
                        startx = refMapViewModel.Orientation == "+" ? matchPosition.RefPosition * PixelsPerBase + refMapViewModel.XDisplayPosition
                                                                    : startx * PixelsPerBase + refMapViewModel.XDisplayPosition;


                        endx = qryMapViewModel.Map.Length - matchPosition.QryPosition;
                        // Example: query length 8000, '-', QryPosition 2000, PixelsPerBase 0.01, x
                        // 90 gives 60 + 90 = 150, the same x as the anchor label in the placement
                        // example, so the anchor line is vertical.
                        endx = qryMapViewModel.Orientation == "+" ? matchPosition.QryPosition * PixelsPerBase + qryMapViewModel.XDisplayPosition
                                                                  : endx * PixelsPerBase + qryMapViewModel.XDisplayPosition;


                        dc.DrawLine(pen, new Point(endx, qryMapViewModel.YDisplayPosition - matchYShift), new Point(startx, rYShift + matchYShift));
                    }
                }
            }
        }

        /// <summary>
        /// Marks the first and last matched positions of each group with a tick across the
        /// reference map, a connector, and a tick across the query map.
        /// </summary>
        private void DrawMatchEdges(DrawingContext dc, List<MatchGroup> siblingGroup)
        {
            Pen pen;
            double startx, endx, qPos, qsxShift, qsStart, qsEnd;
            double matchYShift = this.MapHeight / 2;

            MapViewModel refMapViewModel, qryMapViewModel;
            foreach (var matchGroup in siblingGroup)
            {
                if (matchGroup.MatchPositions.FirstOrDefault() == null)
                {
                    // A group without positions, or with no reference view model below, ends the
                    // whole method rather than only skipping that group.
                    return;
                }

                refMapViewModel = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference &&
                            v.Map.CMapId == matchGroup.RefMapId);
                if (refMapViewModel == null)
                {
                    return;
                }

                // Reference ends use the unmirrored positions of the group's first and last pairs.
                startx = matchGroup.MatchPositions.FirstOrDefault().RefPosition * PixelsPerBase + refMapViewModel.XDisplayPosition;
                endx = matchGroup.MatchPositions.Last().RefPosition * PixelsPerBase + refMapViewModel.XDisplayPosition;

                qryMapViewModel = AllMapViewModels.FirstOrDefault(
                                    mvm => mvm.QryRefType == QueryReferenceType.Query &&
                                    mvm.Map.CMapId == matchGroup.QryMapId);

                if (qryMapViewModel != null)
                {
                    qPos = qryMapViewModel.Map.Length - matchGroup.MatchPositions.FirstOrDefault().QryPosition;
                    qsStart = qryMapViewModel.Orientation == "+" ? matchGroup.MatchPositions.FirstOrDefault().QryPosition * PixelsPerBase + qryMapViewModel.XDisplayPosition
                                                                  : qPos * PixelsPerBase + qryMapViewModel.XDisplayPosition;

                    qPos = qryMapViewModel.Map.Length - matchGroup.MatchPositions.LastOrDefault().QryPosition;
                    qsEnd = qryMapViewModel.Orientation == "+" ? matchGroup.MatchPositions.LastOrDefault().QryPosition * PixelsPerBase + qryMapViewModel.XDisplayPosition
                                                                : qPos * PixelsPerBase + qryMapViewModel.XDisplayPosition;

                    // Holds the query's y position despite its name.
                    qsxShift = qryMapViewModel.YDisplayPosition;
                    // The first position is green for '+' groups and orange-red otherwise; the
                    // last position gets the other colour.
                    pen = matchGroup.Orientation == "+" ? greenPen : orangeRedPen;


                    // Tick across the reference map, connector from query top to reference bottom,
                    // then tick across the query map.
                    dc.DrawLine(pen, new Point(startx, rYShift - matchYShift), new Point(startx, rYShift + matchYShift));
                    dc.DrawLine(pen, new Point(qsStart, qsxShift - matchYShift), new Point(startx, rYShift + matchYShift));
                    dc.DrawLine(pen, new Point(qsStart, qsxShift - matchYShift), new Point(qsStart, qsxShift + matchYShift));

                    pen = matchGroup.Orientation == "+" ? orangeRedPen : greenPen;


                    dc.DrawLine(pen, new Point(endx, rYShift - matchYShift), new Point(endx, rYShift + matchYShift));
                    dc.DrawLine(pen, new Point(qsEnd, qsxShift - matchYShift), new Point(endx, rYShift + matchYShift));
                    dc.DrawLine(pen, new Point(qsEnd, qsxShift - matchYShift), new Point(qsEnd, qsxShift + matchYShift));
                }

            }
        }

        /// <summary>
        /// Draws a filled outline of label coverage over a map, normalized to CMap.MaxCoverage,
        /// mirrored for '-' orientation.
        /// </summary>
        private void DrawCoverage(DrawingContext dc, MapViewModel mVM)
        {
            if (mVM == null)
            {
                return;
            }
            var xDisplayPosition = mVM.XDisplayPosition;
            var yDisplayPosition = mVM.YDisplayPosition;
            var matchYShift = MapHeight / 2;
            // With no reference selected, a reference profile moves 0.8 map heights down and its
            // half-height becomes 0.8 map heights, so its full swing is 1.6 map heights.
            if (mVM.QryRefType == QueryReferenceType.Reference && SelectedRefMapId == 0)
            {
                var covScaleShift = (.8 * MapHeight);
                yDisplayPosition = mVM.YDisplayPosition + covScaleShift;
                matchYShift = covScaleShift;
            }

            var start = StartLassoRefPosition == 0 ? RefStartCoord : StartLassoRefPosition;
            var end = EndLassoRefPosition == double.PositiveInfinity ? RefEndCoord : EndLassoRefPosition;

            var labels = mVM.Map.ImmutableLabels;

            // Reference labels are cut to the lasso range; query labels are all used.
            IEnumerable<Label> coors = mVM.QryRefType == QueryReferenceType.Reference ? labels.Where(l => l.RelPosition >= start && l.RelPosition <= end) : labels;
            // Width used for sampling: the lasso span for references, the whole map length for
            // queries.
            var width = mVM.QryRefType == QueryReferenceType.Reference ? end - start : mVM.Map.Length;
            var samplingRate = Map.SamplingRate(coors.Count(), width * PixelsPerBase, TextXScale);
            if (samplingRate > 1 && !ShowAllLabels)
            {
                // Keeps every n-th label, e.g. rate 3 keeps labels 3, 6, 9; the outline below
                // walks this list.
                coors = coors.Where((coordinate, index) => (index + 1) % samplingRate == 0).ToList();
            }
            double x = 0;
            // No label in range means no outline.
            if (!coors.Any()) return;
            // The outline starts on the baseline under the first kept label.
            var xCoordinateShift = mVM.Orientation == "+" ? xDisplayPosition + coors.FirstOrDefault().RelPosition * PixelsPerBase
                                                          : xDisplayPosition + (mVM.Map.Length - coors.FirstOrDefault().RelPosition) * PixelsPerBase;

            var geometry = new StreamGeometry();
            using (var geoContext = geometry.Open())
            {
                // The figure is filled and closed, so it returns to the start point after the last
                // segment.
                geoContext.BeginFigure(new Point(xCoordinateShift, (yDisplayPosition + matchYShift)), true, true);

                foreach (var coordinate in coors)
                {
                    x = mVM.Orientation == "+" ? xDisplayPosition + coordinate.RelPosition * PixelsPerBase
                                               : xDisplayPosition + (mVM.Map.Length - coordinate.RelPosition) * PixelsPerBase;

                    
                    // normalize coverage from 0 to 1 (0 based => 100% = 1)
                    var coverage = coordinate.Coverage / CMap.MaxCoverage;
                    
                    // Height above baseline is coverage times twice matchYShift. Example:
                    // MapHeight 20 on a query, y 200, baseline 210; coverage 0.5 reaches 200 and
                    // full coverage 190.
                    geoContext.LineTo(new Point(x, (yDisplayPosition + matchYShift - (coverage * 2 * matchYShift))), true, false);
                }
                // Drops back to the baseline at the last label's x so the closing edge runs along
                // the baseline.
                geoContext.LineTo(new Point(x, (yDisplayPosition + matchYShift)), true, false);
            }

            // Frozen before drawing so it can no longer be changed.
            geometry.Freeze();
            dc.DrawGeometry(darkBluePurpleBrush, darkBluePurplePen, geometry);
        }
    }
}
