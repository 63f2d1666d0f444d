/*
 * Draws map decorations onto a WPF DrawingContext: ruler ticks and position labels along a map,
 * BED annotation rectangles and rotated names, translucent structural-variant shapes joining a
 * reference interval to a query interval, duplicate query maps stacked in rows with their match
 * lines, and colored links between copies of the same query map. Every method turns base-pair
 * positions into x pixels as XDisplayPosition plus position times PixelsPerBase, mirrored from the
 * map's right end when Orientation is "-". The methods share layout fields of the partial class
 * such as MapHeight, rYShift, qYShift, TextXScale and the match-group dictionaries.
 * DrawRulerTickAndText stores the chosen tick spacing in majorTickSpacing, which DrawBedNames
 * reads. DrawDuplicateQryMaps adds query view models to AllMapViewModels and grows ActualWidth and
 * ActualHeight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Models;

namespace ViewModels
{
    public partial class XmapperViewModel
    {
        #region Private Methods

        /// <summary>
        /// Draws major ticks, four minor ticks after each, and a position label per major tick,
        /// limited to positions between the two clipped anchor coordinates. For reference maps the
        /// spacing is tuned first with MapViewModel.TextOptimized. Query maps reuse whatever
        /// majorTickSpacing currently holds.
        /// </summary>
        private void DrawRulerTickAndText(DrawingContext dc, MapViewModel mVM, double clippedAnchorStartCoord,
            double clippedAnchorEndCoord)
        {
            if (mVM == null)
                return;

            double xPosition = mVM.XDisplayPosition;
            // The ruler's vertical anchor is the map's own row for query maps and the shared
            // reference row rYShift otherwise.
            Double yPosition = mVM.QryRefType == QueryReferenceType.Query
                ? mVM.YDisplayPosition
                : rYShift; //fused maps could have reference on left group
            // Ticks hang off the top edge of reference maps (centre minus half the height) and off
            // the bottom edge of query maps (centre plus half).
            Double yShift = mVM.QryRefType == QueryReferenceType.Reference
                ? yPosition - MapHeight/ 2
                : yPosition + MapHeight/ 2;

            Double tickLength = MapHeight / 4;
            Double minorTickLength = tickLength / 2;

            // Counts whole major intervals, truncating. For example a 1,200,000-base map with
            // spacing 250000 gives (Int32)4.8 = 4, so major ticks fall at 0, 250000, … 1,000,000.
            Int32 numMajorTicks = (Int32) (mVM.Map.Length/majorTickSpacing);
            Double majtickSpacing = majorTickSpacing;

            Double mapLength = mVM.Map.Length*PixelsPerBase;
            // The square drawn at the map edge is the smaller of a tenth of the map's pixel length
            // and a twelfth of MapHeight, so it stays small on short maps.
            Double edgeRectangleHeightWidth = mapLength / 10 < MapHeight / 12 ? mapLength / 10 : MapHeight / 12;

            Size mapEdgeRectangleSize = new Size(edgeRectangleHeightWidth, edgeRectangleHeightWidth);
            bool stop = false;
            Double StartingMajorTickSpacing = 250000;
            Point p1 = default(Point), p2 = default(Point);

            Pen tickPen = new Pen(Brushes.DarkBlue, legibleFactor * thickPenSize * TextXScale);
            Pen minorTickPen = new Pen(Brushes.DarkBlue, legibleFactor * thickPenSize * TextXScale/2);

            if (mVM.QryRefType == QueryReferenceType.Reference)
            {
                // Each tick count tried is remembered. If a count comes back, spacing is halved
                // once and the search ends, so the loop cannot cycle forever between the same
                // counts.
                List<Int32> delimMtSps = new List<int>();
                do
                {
                    if (delimMtSps.Exists(t => t == numMajorTicks))
                    {
                        // update the majorTickSpacing whenever we change numMajorticks
                        majtickSpacing /= 2;
                        numMajorTicks = (Int32) (mVM.Map.Length/majtickSpacing);
                        break;
                    }

                    delimMtSps.Add(numMajorTicks);

                    // TextOptimized may rewrite majtickSpacing through the ref argument, and its
                    // result ends the loop when true. The count is then recomputed so that it
                    // matches the new spacing.
                    stop = MapViewModel.TextOptimized(mVM, FontSize, PixelsPerBase, TextXScale,
                        ref majtickSpacing, numMajorTicks, StartingMajorTickSpacing);

                    // update the majorTickSpacing whenever we change numMajorticks
                    numMajorTicks = (Int32) (mVM.Map.Length/majtickSpacing);
                } while (!stop);
            }
            // Stores the chosen spacing in the shared field, which later calls and DrawBedNames
            // read.
            majorTickSpacing = majtickSpacing;
            // A fifth of the major spacing, so four minor ticks split each major interval into
            // five equal parts.
            Double minorTickSpacing = majorTickSpacing/5;

            // The inclusive bound also draws the tick at the last whole multiple of the spacing.
            for (int i = 0; i <= numMajorTicks; i++)
            {
                Double pos = i*majtickSpacing;
                // Tick positions only increase, so positions before the clip start are skipped and
                // the first one past the clip end stops the loop.
                if (pos < clippedAnchorStartCoord) continue;
                if (pos > clippedAnchorEndCoord) break;

                // On "-" maps, pos is measured from the right end. Example: length 1000, pos 200
                // and PixelsPerBase 0.1 give xPosition + 80 instead of xPosition + 20.
                Double xCoord = mVM.Orientation == "+"
                    ? xPosition + pos*PixelsPerBase
                    : xPosition + (mVM.Map.Length - pos)*PixelsPerBase;

                //first, draw a majorTick
                if (i == 0)//where to fit the edge rectangle draw
                {
                    // The zero tick is offset by the edge-rectangle height, so it reaches into the
                    // map body instead of starting at the edge as the other ticks do.
                    yShift = mVM.QryRefType == QueryReferenceType.Reference ? yPosition - MapHeight/ 2 + mapEdgeRectangleSize.Height : yPosition + MapHeight/ 2 - mapEdgeRectangleSize.Height;

                    p1 = mVM.QryRefType == QueryReferenceType.Reference
                        ? new Point(xCoord, yShift + mapEdgeRectangleSize.Height)
                        : new Point(xCoord, yShift);
                    p2 = mVM.QryRefType == QueryReferenceType.Reference
                        ? new Point(xCoord, yShift - tickLength)
                        : new Point(xCoord, yShift + tickLength + mapEdgeRectangleSize.Height);
                }
                else
                {
                    yShift = mVM.QryRefType == QueryReferenceType.Reference ? yPosition - MapHeight/ 2 : yPosition + MapHeight/ 2;
                    p1 = new Point(xCoord, yShift);
                    p2 = mVM.QryRefType == QueryReferenceType.Reference
                        ? new Point(xCoord, yShift - tickLength)
                        : new Point(xCoord, yShift + tickLength);
                }
                dc.DrawLine(tickPen, p1, p2);

                // Minor ticks stop at the map length, not at the clip end. With spacing 250000
                // they fall at pos + 50000 up to pos + 200000.
                for (int j = 1; j <= 4; j++)//Add 4 minor ticks
                {
                    Double position = pos + j*minorTickSpacing;
                    if (position > mVM.Map.Length)
                        break;
                    Double middlePosition = mVM.Orientation == "+"
                        ? xPosition + position*PixelsPerBase
                        : xPosition + (mVM.Map.Length - position)*PixelsPerBase;
                    // Minor ticks always start at the plain map edge, even after the zero tick's
                    // shifted yShift.
                    yShift = mVM.QryRefType == QueryReferenceType.Reference
                        ? yPosition - MapHeight/ 2
                        : yPosition + MapHeight/ 2;
                    p2 = mVM.QryRefType == QueryReferenceType.Reference
                        ? new Point(middlePosition, yShift - minorTickLength)
                        : new Point(middlePosition, yShift + minorTickLength);
                    dc.DrawLine(minorTickPen, new Point(middlePosition, yShift), p2);
                }
                // Query maps get no "0" label; reference maps keep theirs.
                if (pos == 0 && mVM.QryRefType == QueryReferenceType.Query)
                    continue;

                string position_text = MapViewModel.ComputeRulerText(pos);

                //Text orientation follows map orientation

                FormattedText rulerText = new FormattedText(position_text,
                    System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight, new Typeface("Arial"), FontSize, Brushes.DarkBlue);
                yShift = mVM.QryRefType == QueryReferenceType.Reference
                    ? yPosition - MapHeight / 2
                    : yPosition + MapHeight / 2;
                // Labels sit 1.5 tick lengths above reference maps and 2 tick lengths below query
                // maps.
                Double yPositionFinal = mVM.QryRefType == QueryReferenceType.Reference
                    ? yShift - ((3.0/2)*tickLength)
                    : (yShift + (2*tickLength));

                // The text is built at the origin and placed by ScaleTranslateHeightAdjusted,
                // which gets TextXScale as its horizontal scale and the tick's x and label y.
                Geometry rulerTextGeometry = rulerText.BuildGeometry(new Point(0, 0));

                MapViewModel.ScaleTranslateHeightAdjusted(dc, TextXScale, 1, rulerTextGeometry,
                    xCoord,
                    yPositionFinal,
                    PenSize, false, true);
            }
        }
        /// <summary>
        /// Fills one rectangle in the BED entry's color. It starts at ChromeStart (mirrored for "-"
        /// maps), is Size bases wide and is 1.4 × MapHeight tall, centred on the reference row
        /// rYShift. Example: MapHeight 20 gives a half-height of 14 and a rectangle from rYShift -
        /// 14 that is 28 tall.
        /// </summary>
        private void DrawSingleBedModel(DrawingContext dc, MapViewModel mVM, BEDModel bedModel)
        {
            if (mVM == null || bedModel == null)
                return;
            double xPosition = mVM.XDisplayPosition;
            double xCoord;
            Double yPosition = rYShift;
            Double bedMapRectangleRadiusFactor = 1.4;
            Double bedMapRectangleHeightUnit = (MapHeight / 2) * bedMapRectangleRadiusFactor;
            SolidColorBrush brush = new SolidColorBrush(bedModel.GetColor());
            // The outline is a hairline of PenSize × 0.001. It is frozen because it never changes
            // after creation.
            Pen pen = new Pen(brush, PenSize * .001);
            pen.Freeze();

            xCoord = mVM.Orientation == "+"
                ? xPosition + bedModel.ChromeStart * PixelsPerBase
                : xPosition + (mVM.Map.Length - bedModel.ChromeStart) * PixelsPerBase;

            dc.DrawRectangle(brush, pen, new Rect(new Point(xCoord, yPosition - bedMapRectangleHeightUnit),
                new Size(bedModel.Size * PixelsPerBase, 2 * bedMapRectangleHeightUnit)));
        }
        /// <summary>
        /// Draws BED name labels for reference maps only. Entries from every BedMaps source whose
        /// ChromId equals this map's CMapId are gathered and sorted by ChromeStart. The first label
        /// is always drawn. Each later entry always gets a tick, but its label is drawn only if it
        /// clears the last label drawn.
        /// </summary>
        private void DrawBedNames(DrawingContext dc, MapViewModel mVM)
        {
            if (mVM == null || mVM.QryRefType == QueryReferenceType.Query)
                return;

            Double xPosition = mVM.XDisplayPosition;
            // Names sit on a baseline 1.5 map heights above the reference row.
            Double yPosition = rYShift - MapHeight * 1.5;
            // The label offset depends on the ruler spacing that DrawRulerTickAndText stored: half
            // a map height when spacing exceeds 250000, otherwise 2.5 map heights.
            Double nameTickLength = majorTickSpacing > 250000 ? .5 * MapHeight : 2.5 * MapHeight;

            Double minorTickLength = MapHeight / 4;
            Double fontSize = FontSize * 3 / 4;

            Double textXScale = TextXScale;

            List<BEDModel> allBedModels = new List<BEDModel>();
            foreach(var bedMap in BedMaps)
                allBedModels.AddRange(bedMap.BedModels.Where(l => l.ChromId == mVM.Map.CMapId));

            // With no matching entries there is nothing to draw. Returning here also keeps the [0]
            // access below from running on an empty array.
            if (allBedModels.Count() == 0)
                return;
            
            BEDModel[] orderedBedModels = allBedModels.OrderBy(b => b.ChromeStart).ToArray();
            // The returned centre x and text geometry mark the last drawn label for the overlap
            // test below.
            Double afterBedName = DrawBedName(dc, xPosition, orderedBedModels[0], yPosition,
                minorTickLength, textXScale, fontSize, nameTickLength, out Geometry afterGeomtryBound);
            if (orderedBedModels.Count() == 1) return;
            //Resolve overlapping bednames
            for (int t = 1; t < orderedBedModels.Count(); t++)
            {
                var bedModel = orderedBedModels[t];
                // Centre of the entry in pixels, without mirroring for map orientation.
                Double middlePosition = xPosition + ((bedModel.ChromeStart + bedModel.ChromeEnd) / 2) * PixelsPerBase;

                // Alpha 153 of 255 makes names and ticks about 60% opaque.
                Color col = Color.FromArgb(153, (byte) bedModel.ColorR,
                    (byte) bedModel.ColorG, (byte) bedModel.ColorB);
                SolidColorBrush brush = new SolidColorBrush(col);
                // Ticks after the first use half the pen width that DrawBedName uses.
                Pen lp = new Pen(brush, legibleFactor * thickPenSize / 2 * textXScale);
                lp.Freeze();
                FormattedText bedtext = new FormattedText(bedModel.Name,
                    System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight, new Typeface("Arial"), fontSize, brush);

                Geometry bedTextGeometry = bedtext.BuildGeometry(new Point(0, 0));

                // The tick is drawn even when the label below is skipped, so every entry stays
                // marked.
                dc.DrawLine(lp, new Point(middlePosition, yPosition + minorTickLength),
                    new Point(middlePosition, yPosition - minorTickLength));

                Double rotationAngle = -90;
                //Check overlapping BED names
                if (afterBedName +
                    afterGeomtryBound.Bounds.Height / 2 * textXScale <=
                    middlePosition - bedTextGeometry.Bounds.Height / 2 * textXScale)
                {
                    MapViewModel.RotateScaleTranslate(dc, textXScale, 1, bedTextGeometry,
                        middlePosition,
                        yPosition - nameTickLength,
                        PenSize, brush, rotationAngle);
                    // The markers move only when a label is drawn, so later names are tested
                    // against the last visible label, not the last tick.
                    afterBedName = middlePosition;
                    afterGeomtryBound = bedTextGeometry;
                }
            }            
        }
        /// <summary>
        /// Draws one BED tick and its name turned -90° at offset yOffset above yPosition. Returns
        /// the tick's x and passes out the text geometry, which DrawBedNames needs for overlap
        /// tests.
        /// </summary>
        private double DrawBedName(DrawingContext dc, double xShift, BEDModel bedModel, Double yPosition,
            Double tickLength, Double textXScale, Double fontSize, Double yOffset, out Geometry textGeometry)
        {
            double middlePosition = xShift + ((bedModel.ChromeStart + bedModel.ChromeEnd) / 2) * PixelsPerBase;

            Color col = Color.FromArgb(153, (byte) bedModel.ColorR,
                (byte) bedModel.ColorG, (byte) bedModel.ColorB);
            SolidColorBrush brush = new SolidColorBrush(col);
            Pen lp = new Pen(brush, legibleFactor * thickPenSize * textXScale);
            lp.Freeze();
            dc.DrawLine(lp, new Point(middlePosition, yPosition + tickLength),
                new Point(middlePosition, yPosition - tickLength));
            FormattedText bedtext = new FormattedText(bedModel.Name,
                System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight, new Typeface("Arial"), fontSize, brush);

            textGeometry = bedtext.BuildGeometry(new Point(0, 0));
            Double rotationAngle = -90;
            MapViewModel.RotateScaleTranslate(dc, textXScale, 1, textGeometry, middlePosition,
                (yPosition - yOffset), PenSize, brush, rotationAngle);
            return middlePosition;
        }

        //We can use the following to draw the eye-catching SV sign for the reference maps
        private void DrawSingleSVModel(DrawingContext dc, MapViewModel mVM, SVModel svModel)
        {
            // Draws a half-transparent four-sided shape from the variant's interval on the
            // reference's bottom edge to its interval on the query map's top edge. The color
            // depends on the variant type. Other types draw nothing, and so does a query contig
            // with no view model in AllMapViewModels.
            if (mVM == null || svModel == null) return;
            // A placeholder; every case that draws replaces it.
            SolidColorBrush brush = new SolidColorBrush();
            Double opc = .5;
            // set different brush colors for different sv types
            switch (svModel.Type)
            {
                case "deletion":
                    brush = new SolidColorBrush {Color = Colors.OrangeRed, Opacity = opc};
                    break;
                case "insertion":
                    brush = new SolidColorBrush {Color = Colors.DarkGreen, Opacity = opc};
                    break;
                case "inversion":
                    brush = new SolidColorBrush {Color = Colors.DarkMagenta, Opacity = opc};
                    break;
                default:
                    return;
            }

            Pen pen = new Pen(brush, PenSize*.001);
            pen.Freeze();
            MapViewModel qMapVM = AllMapViewModels.FirstOrDefault(vm => vm.QryRefType == QueryReferenceType.Query &&
                                                                vm.Map.CMapId == svModel.QryContigID);
            if (qMapVM == null)
                return;

            // Reference points are not mirrored; they assume the reference is drawn in "+"
            // orientation.
            Double refStartCoord = mVM.XDisplayPosition + svModel.RefStartPos*PixelsPerBase;
            Point refMapFirstPoint = new Point(refStartCoord, mVM.YDisplayPosition + MapHeight/ 2);
            Double refEndCoord = mVM.XDisplayPosition + svModel.RefEndPos*PixelsPerBase;
            Point refMapSecondPoint = new Point(refEndCoord, mVM.YDisplayPosition + MapHeight/ 2);

            // The query side uses the orientation of the first match group for one corner and of
            // the last group for the other.
            List<MatchGroup> sameQryIdGroups = sameQryMatchGroups[svModel.QryContigID];

            MatchGroup firstGroup = sameQryIdGroups.FirstOrDefault();
            // On "-" the query end corner is taken from the mirrored start. Example: length 1000,
            // start 300 and "-" put it 700 bases from the left.
            Double qryEndCoord = firstGroup.Orientation == "+"
                ? qMapVM.XDisplayPosition + svModel.QryEndPos*PixelsPerBase
                : qMapVM.XDisplayPosition + (qMapVM.Map.Length - svModel.QryStartPos)*PixelsPerBase;
            Point qryMapFirstPoint = new Point(qryEndCoord, qMapVM.YDisplayPosition - MapHeight/ 2);

            MatchGroup lastGroup = sameQryIdGroups.LastOrDefault();
            Double qryStartCoord = lastGroup.Orientation == "+"
                ? qMapVM.XDisplayPosition + svModel.QryStartPos*PixelsPerBase
                : qMapVM.XDisplayPosition + (qMapVM.Map.Length - svModel.QryEndPos)*PixelsPerBase;
            Point qryMapSecondPoint = new Point(qryStartCoord, qMapVM.YDisplayPosition - MapHeight/ 2);

            // Corners go reference start, reference end, query end, query start, so the outline
            // runs along the reference interval and back along the query interval before the
            // figure closes.
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(refMapFirstPoint, true, true);
                ctx.LineTo(refMapSecondPoint, true, false);
                ctx.LineTo(qryMapFirstPoint, true, false);
                ctx.LineTo(qryMapSecondPoint, true, false);
                ctx.Close();
            }
            geometry.Freeze();

            // Filled with the pen's half-opacity brush, so overlapping shapes stay visible.
            dc.DrawGeometry(pen.Brush, pen, geometry);

        }
        /// <summary>
        /// Places one copy of each multi-anchored query map under each reference it matches. The
        /// first match of its first group aligns the copy with the reference, GetNextRow chooses
        /// its row, and the overload draws it. Afterwards the canvas size grows to fit the widest
        /// row, the reference span and any copy pushed past the left edge.
        /// </summary>
        private void DrawDuplicateQryMaps(DrawingContext dc)
        {
            var qryYShift = qYShift;
            // Keeps the query row at least 1.5 map heights below the reference row. The gap then
            // sets the row pitch. Example: rYShift 100, MapHeight 20 and qYShift 110 give 130, a
            // pitch of 30, and row 2 at 190.
            if (qYShift < rYShift + MapHeight)
                qryYShift = rYShift + (MapHeight * 3) / 2;
            Double duplicateHeightShift = qryYShift - rYShift;
            var rowNumber = 0;
            // After the loop, RowLengths' count sets the added height and its largest value is one
            // candidate for the width.
            RowLengths.Clear();
            // When distinctRefMapIds is null or empty, the keys of sameQryMatchGroupsByRefId
            // supply the reference ids.
            var refIds = distinctRefMapIds == null || distinctRefMapIds.Count == 0 ? sameQryMatchGroupsByRefId.Keys.ToList() : distinctRefMapIds;
            foreach (var refId in refIds)
            {
                var refMapVM = AllMapViewModels.FirstOrDefault(v => (v.QryRefType == QueryReferenceType.Reference) && (v.Map.CMapId == refId));
                MatchGroup aMatchGroup;
                foreach (var sortedQMapId in this.sameQryMatchGroupsByRefId[refId].Keys)
                {
                    var qryMap = this.QryCMap.Maps.First(c => c.CMapId == sortedQMapId);
                    if (!MultiAnchorsQryIds.Contains(qryMap.CMapId)) continue;
                    aMatchGroup =
                        sameQryMatchGroupsByRefId[refId][sortedQMapId].FirstOrDefault();
                    if (aMatchGroup == null) continue;

                    //The following curQryShift is for later use to compensate for reverse oriented maps
                    Double curQryShift = qryMap.Length - aMatchGroup.MatchPositions.FirstOrDefault().QryPosition;

                    var refMapShift = aMatchGroup.MatchPositions.FirstOrDefault().RefPosition * PixelsPerBase + refMapVM.XDisplayPosition;

                    // Places the copy so that its first matched position lies under the
                    // reference's first matched position. Example: ref pos 5000, PixelsPerBase
                    // 0.01 and ref x 10 give 60. Query pos 2000 then gives 40 for "+". With length
                    // 10000, "-" uses 8000 from the end and gives -20.
                    var qMapOffsetX = aMatchGroup.Orientation == "+"
                        ? refMapShift - aMatchGroup.MatchPositions.FirstOrDefault().QryPosition * PixelsPerBase
                        : refMapShift - curQryShift * PixelsPerBase;

                    // Tracks the leftmost copy, which can be negative. It is subtracted from the
                    // width below.
                    StickedOutQryLeftEdge = Math.Min(StickedOutQryLeftEdge, qMapOffsetX);

                    // The row is reset to 0 after each map, so every row search starts at the top
                    // row.
                    rowNumber = GetNextRow(rowNumber, qMapOffsetX, qryMap, 1);
                    var qMapYShift = qryYShift + rowNumber * duplicateHeightShift;

                    DrawDuplicateQryMaps(dc, qryMap.CMapId, qMapOffsetX, qMapYShift, aMatchGroup.Orientation);
                    rowNumber = 0;
                }
            }
            var maxRowLength = RowLengths.Count > 0 ? RowLengths.Values.Max(l => l) : 0;
            // Multi-anchored references are preferred for the width. Example: references of 1e6
            // and 2e6 bases at 0.001 pixels per base need 3000 pixels plus one RefLeftMargin
            // between them.
            List<long> refs = MultiAnchorsRefIds.Count > 0 ? MultiAnchorsRefIds : distinctRefMapIds;
            Double refMapTotalLength = RefCMap.Maps.Where(r => refs.Contains(r.CMapId)).Sum(c => c.Length);
            ActualWidth = Math.Max(ActualWidth, Math.Max(maxRowLength, refMapTotalLength * PixelsPerBase + (refs.Count - 1) * RefLeftMargin));
            //Following line will compensate for shift off left edge
            ActualWidth -= StickedOutQryLeftEdge;

            //with the following change, centering works perfect, it adds one margin on each side
            ActualWidth += 2 * RefLeftMargin;
            // Each row in RowLengths adds one row pitch of height.
            ActualHeight += RowLengths.Count * duplicateHeightShift;
        }

        /// <summary>
        /// Builds a query view model at the given offset, row and orientation and registers it in
        /// AllMapViewModels if Contains does not report it. Registered models are what
        /// DrawSingleSVModel and other lookups by query id find. The body is drawn only for
        /// multi-anchored query ids.
        /// </summary>
        private void DrawDuplicateQryMaps(DrawingContext dc, long qryCMapId, double xShift, double yShift, string orientation)
        {
            var qryMap = QryCMap.Maps.FirstOrDefault(c => c.CMapId == qryCMapId);
            MapViewModel qmVM = new MapViewModel(qryMap) 
                {QryRefType = QueryReferenceType.Query, Orientation = orientation, XDisplayPosition = xShift, YDisplayPosition = yShift, XScaleFactor = PixelsPerBase};

            if (!AllMapViewModels.Contains(qmVM))
                AllMapViewModels.Add(qmVM);
            if (!MultiAnchorsQryIds.Contains(qryCMapId))
            {
                //don't draw the map physically
                return;
            }
            DrawMapBody(dc, qmVM);
        }
        /// <summary>
        /// For each multi-anchored group, draws a gray line per matched pair from the query copy's
        /// top edge to the reference's bottom edge. Query x uses the first group's orientation for
        /// every group. An empty group ends the whole loop, so groups after it are not drawn.
        /// </summary>
        private void DrawMatchesDuplicateQryMaps(DrawingContext dc, Map qryMap, List<MatchGroup> siblingGroup,
            Double qMapOffsetX, Double qYShift)
        {
            Double qryPos, refCoordX, qryCoordX;
            Pen lp;
            Double lineShift = MapHeight/ 2;

            foreach (var matchGroup in siblingGroup)
            {
                if (matchGroup.MatchPositions.FirstOrDefault() == null)
                    return;

                if (MultiAnchorsQryIds.Contains(matchGroup.QryMapId))
                {
                    MapViewModel refMapVM = AllMapViewModels.FirstOrDefault(v => (v.QryRefType == QueryReferenceType.Reference) &&
                                                        (v.Map.CMapId == matchGroup.RefMapId));
                    foreach (var match in matchGroup.MatchPositions)
                    {
                        refCoordX = match.RefPosition*PixelsPerBase + refMapVM.XDisplayPosition;
                        qryPos = qryMap.Length - match.QryPosition;
                        qryCoordX = siblingGroup[0].Orientation == "+"
                            ? match.QryPosition*PixelsPerBase + qMapOffsetX
                            : qryPos*PixelsPerBase + qMapOffsetX;
                        // Near-vertical lines, with ends closer than thinSeparation in x, get a
                        // pen ten times thicker than slanted ones.
                        lp = Math.Abs(qryCoordX - refCoordX) < thinSeparation
                            ? new Pen(Brushes.DarkGray, thickPenSize)
                            : new Pen(Brushes.DarkGray, thickPenSize/10);

                        dc.DrawLine(lp, new Point(qryCoordX, qYShift - lineShift),
                            new Point(refCoordX, rYShift + lineShift));
                    }
                }
            }
        }
        /// <summary>
        /// For each multi-anchored group, marks the first and last matched pairs. Each mark is a
        /// connector to the reference plus a bar across the query copy, green at the start and
        /// orange-red at the end on "+" groups, swapped on "-". As in the match-line drawing, an
        /// empty group ends the loop.
        /// </summary>
        private void DrawMatchEdgesDuplicateQMaps(DrawingContext dc, Map qryMap, List<MatchGroup> siblingGroup,
            Double qMapOffsetX, Double qYShift2)
        {
            Double qryPos, refStartCoordX, qryStartCoordX, refEndingCoordX, qryEndingCoordX;
            SolidColorBrush brushColor;
            Pen lp;
            Double lineShift = MapHeight/ 2;

            foreach (var matchGroup in siblingGroup)
            {
                Pair firstMatchPosition = matchGroup.MatchPositions.FirstOrDefault();

                if (firstMatchPosition == null)
                    return;

                if (MultiAnchorsQryIds.Contains(matchGroup.QryMapId))
                {
                    MapViewModel refMapVM = AllMapViewModels.FirstOrDefault(v => (v.QryRefType == QueryReferenceType.Reference) &&
                                                        (v.Map.CMapId == matchGroup.RefMapId));

                    refStartCoordX = firstMatchPosition.RefPosition*PixelsPerBase + refMapVM.XDisplayPosition;

                    // The first group's query start is set to the reference start, so its
                    // connector is vertical and always gets the thick pen.
                    if (matchGroup == siblingGroup[0])
                    {
                        /* for the first element, there is no drawing to be done on the qry maps side,
                        beacuse qry start and refstart occur that the same location,
                         we already did that when we DrawDuplicateQryMaps*/

                        qryStartCoordX = refStartCoordX;
                    }
                    else
                    {
                        qryPos = qryMap.Length - firstMatchPosition.QryPosition;
                        qryStartCoordX = siblingGroup[0].Orientation == "+"
                            ? firstMatchPosition.QryPosition*PixelsPerBase + qMapOffsetX
                            : qryPos*PixelsPerBase + qMapOffsetX;
                    }
                    // Last() needs a non-empty list, which the null check on the first position
                    // covers.
                    Pair lastMatchPosition = matchGroup.MatchPositions.Last();

                    refEndingCoordX = lastMatchPosition.RefPosition*PixelsPerBase + refMapVM.XDisplayPosition;
                    qryPos = qryMap.Length - lastMatchPosition.QryPosition;
                    qryEndingCoordX = siblingGroup[0].Orientation == "+"
                        ? lastMatchPosition.QryPosition*PixelsPerBase + qMapOffsetX
                        : qryPos*PixelsPerBase + qMapOffsetX;

                    brushColor = matchGroup.Orientation == "+" ? Brushes.Green : Brushes.OrangeRed;
                    lp = Math.Abs(qryStartCoordX - refStartCoordX) < thinSeparation
                        ? new Pen(brushColor, thickPenSize)
                        : new Pen(brushColor, thickPenSize/10);

                    dc.DrawLine(lp, new Point(qryStartCoordX, qYShift2 - lineShift),
                        new Point(refStartCoordX, rYShift + lineShift));

                    // The bar across the query map always uses the thick pen, whatever the
                    // connector's slant.
                    dc.DrawLine(new Pen(brushColor, thickPenSize), new Point(qryStartCoordX, qYShift2 - lineShift),
                        new Point(qryStartCoordX, qYShift2 + lineShift));

                    brushColor = matchGroup.Orientation == "+" ? Brushes.OrangeRed : Brushes.Green;
                    lp = Math.Abs(qryEndingCoordX - refEndingCoordX) < thinSeparation
                        ? new Pen(brushColor, thickPenSize)
                        : new Pen(brushColor, thickPenSize/10);

                    dc.DrawLine(lp, new Point(qryEndingCoordX, qYShift2 - lineShift),
                        new Point(refEndingCoordX, rYShift + lineShift));

                    dc.DrawLine(new Pen(brushColor, thickPenSize), new Point(qryEndingCoordX, qYShift2 - lineShift),
                        new Point(qryEndingCoordX, qYShift2 + lineShift));
                }
            }
        }

        /// <summary>
        /// Links copies of the same query map. For each id with two or more view models, a random
        /// opaque color draws a horizontal line between the centres of the leftmost and rightmost
        /// copies, below the lower copy, then a vertical drop from each copy's bottom centre to
        /// that line.
        /// </summary>
        private void DrawLinkedDupQMaps(DrawingContext dc,
            Dictionary<long, List<MapViewModel>> qmVMs)
        {
            //draw the lines that connect the duplicates together
            Double clipYShift, mapLengths;
            Double lWidth;
            // A fresh Random on each call means link colors are not stable between redraws.
            Random r = new Random();
            var shiftCoord = 1;
            foreach (var qryID in qmVMs.Keys)
            {
                List<MapViewModel> linkedQMVMs = qmVMs[qryID];
                // Single copies are skipped before shiftCoord grows, so only linked ids take a
                // level.
                if (linkedQMVMs.Count() == 1)
                    continue;

                Color color = Color.FromArgb(255, (byte) r.Next(255),
                    (byte) r.Next(255), (byte) r.Next(255));
                SolidColorBrush brush = new SolidColorBrush(color);

                MapViewModel mapViewModel1 = linkedQMVMs.OrderBy(mvm => mvm.XDisplayPosition).FirstOrDefault();
                MapViewModel mapViewModel2 = linkedQMVMs.OrderBy(mvm => mvm.XDisplayPosition).LastOrDefault();

                Double mapLength1 = mapViewModel1.Map.Length * PixelsPerBase;
                Double mapLength2 = mapViewModel2.Map.Length * PixelsPerBase;
                lWidth = legibleFactor * thickPenSize * TextXScale * 2;
                // Each linked id drops further: shiftCoord × 2 × MapHeight / key count. Example:
                // MapHeight 20 and 4 ids give 10, 20, 30, up to 2 × MapHeight.
                clipYShift = shiftCoord++ * 2*MapHeight / qmVMs.Count;

                Pen pen = new Pen(brush, lWidth);
                // The larger y is the lower copy on screen, so the link clears both copies.
                Double minYCoord = Math.Max(mapViewModel1.YDisplayPosition, mapViewModel2.YDisplayPosition);
                dc.DrawLine(pen,
                    new Point(mapViewModel1.XDisplayPosition + mapLength1 / 2, minYCoord + MapHeight / 2 + clipYShift),
                    new Point(mapViewModel2.XDisplayPosition + mapLength2 / 2, minYCoord + MapHeight / 2 + clipYShift));

                // Vertical drops use a pen 2.5 times wider than the horizontal link.
                lWidth = legibleFactor * thickPenSize * TextXScale * 5;
                pen = new Pen(brush, lWidth);
                foreach (var mapViewModel in linkedQMVMs)
                {
                    var xPosition = mapViewModel.XDisplayPosition;
                    var yPosition = mapViewModel.YDisplayPosition;
                    mapLengths = mapViewModel.Map.Length * PixelsPerBase;
                    
                    dc.DrawLine(pen,
                        new Point(xPosition + mapLengths / 2, yPosition + MapHeight / 2),
                        new Point(xPosition + mapLengths / 2, yPosition + MapHeight / 2 + clipYShift));
                }
            }
        }
        #endregion
    }
}
