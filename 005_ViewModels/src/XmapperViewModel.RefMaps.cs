/*
 * Draws the reference maps of a match view onto a WPF DrawingContext: background frames, rounded
 * or banded map bodies, label ticks, position text, map ids and match connector lines, plus a
 * helper that snaps a lasso to label positions. Each reference map gets a fresh MapViewModel that
 * is added to AllMapViewModels only when no reference entry with that id exists, then gets its
 * match groups computed before its body is drawn. Connector drawing later reads those registered
 * view models. Horizontal layout places maps side by side with a running X shift, while the Y
 * methods stack them evenly and draw cytobands. Several methods write shared state (ActualWidth,
 * ActualHeight, RefEndCoord, BackgroundRectangleLeftEdge, LayoutRefIds, the lasso positions) that
 * other drawing steps read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Models;

namespace ViewModels
{
    public partial class XmapperViewModel
    {
        #region Public and Private Methods

        /// <summary>
        /// Converts lasso pixel X coordinates to base positions by dividing by PixelsPerBase, then
        /// picks the first label whose rounded RelPosition is strictly above the rounded start and
        /// the last label strictly below the rounded end. Example: PixelsPerBase 0.01 and
        /// lassoStart.X 500 give 50000, so with labels at 49800, 50200 and 60000 the start snaps to
        /// 50200. Nothing changes when both points are at the origin, when no reference map is
        /// selected, or when either label is missing.
        /// </summary>
        public void SetFakeLassoRange(Point lassoStart, Point lassoEnd)
        {
            if (lassoStart.X == 0 && lassoStart.Y == 0 && lassoEnd.X == 0 && lassoEnd.Y == 0) return;
            if (SelectedRefMapId <= 0) return;
            var tempRefMapdId = SelectedRefMapId <= 0 ? distinctRefMapIds.FirstOrDefault() : SelectedRefMapId;
            var refMap = RefCMap.Maps.FirstOrDefault(m => m.CMapId == tempRefMapdId);
            // A label lying exactly on the rounded start is not chosen, because the comparison is
            // strict.
            var firstLabel = refMap.ImmutableLabels.FirstOrDefault(l => Math.Round(l.RelPosition) > Math.Round(lassoStart.X / PixelsPerBase));
            if (firstLabel == null) return;
            var lastLabel = refMap.ImmutableLabels.LastOrDefault(l => Math.Round(l.RelPosition) < Math.Round(lassoEnd.X / PixelsPerBase));
            if (lastLabel == null) return;
            // Both lasso positions are assigned only after both labels are found, so they always
            // change together.
            StartLassoRefPosition = firstLabel.RelPosition;
            EndLassoRefPosition = lastLabel.RelPosition;
        }

        /// <summary>
        /// Frames the reference area and fixes the drawing width. With no match groups, the width
        /// is the pixel length of every reference map (no selection) or of the selected map, plus a
        /// margin on each side. Example: lengths 1,000,000 and 500,000, PixelsPerBase 0.001 and
        /// RefLeftMargin 20 give 1540. With match groups present, the current ActualWidth is kept.
        /// </summary>
        private void DrawBackgroundRectangle(DrawingContext dc)
        {
            var blackPen = new Pen(Brushes.DarkBlue, .1);
            blackPen.Freeze();

            BackgroundRectangleLeftEdge = StickedOutQryLeftEdge;
            RefEndCoord = SetRefEndCoord();
            var refMap = RefCMap.Maps.FirstOrDefault(m => m.CMapId == SelectedRefMapId);
            // Stops before drawing when a selected id has no map; the left edge and RefEndCoord
            // have already been updated by then.
            if (refMap == null && SelectedRefMapId > 0) return;
            double backgroundRectangleWidth = Xmap.MatchGroups.Count == 0 ? SelectedRefMapId <= 0 ? (RefCMap.Maps.Sum(m => m.Length)) * PixelsPerBase + 2 * RefLeftMargin :
                (refMap.Length) * PixelsPerBase + 2 * RefLeftMargin : ActualWidth;
            var rectangle = new Rect(BackgroundRectangleLeftEdge - RefLeftMargin, 0, backgroundRectangleWidth, ActualHeight);
            dc.DrawRectangle(Brushes.Transparent, blackPen, rectangle);
            // Writing the width back lets later layout and drawing use the width chosen here.
            ActualWidth = rectangle.Width;
        }

        /// <summary>
        /// Vertical-layout frame: it reuses the current ActualWidth and ActualHeight, so the size
        /// is unchanged and only the left edge shifts by the margin.
        /// </summary>
        private void DrawBackgroundRectangleY(DrawingContext dc)
        {
            var blackPen = new Pen(Brushes.DarkBlue, .1);
            blackPen.Freeze();
            BackgroundRectangleLeftEdge = StickedOutQryLeftEdge;
            RefEndCoord = SetRefEndCoord();
            var backgroundRectangleWidth = ActualWidth;
            var rectangle = new Rect(BackgroundRectangleLeftEdge - RefLeftMargin, 0, backgroundRectangleWidth,
                ActualHeight);
            dc.DrawRectangle(Brushes.Transparent, blackPen, rectangle);
            ActualWidth = rectangle.Width;
            ActualHeight = rectangle.Height;
        }

        /// <summary>
        /// Genome-wide frame whose width is the summed length of all reference maps in pixels, with
        /// no side margins added. Unlike the other frames it does not update RefEndCoord.
        /// </summary>
        private void DrawBackgroundRectangleGenome(DrawingContext dc)
        {
            var blackPen = new Pen(Brushes.DarkBlue, .1);
            blackPen.Freeze();
            BackgroundRectangleLeftEdge = StickedOutQryLeftEdge;
            var LongestQueryMap = RefCMap.Maps.Sum(m => m.Length);
            var backgroundRectangleWidth = LongestQueryMap * PixelsPerBase;
            var backGroundRectangle = new Rect(BackgroundRectangleLeftEdge - RefLeftMargin, 0, backgroundRectangleWidth,
                ActualHeight);
            dc.DrawRectangle(Brushes.Transparent, blackPen, backGroundRectangle);
            ActualWidth = backGroundRectangle.Width;
            ActualHeight = backGroundRectangle.Height;
        }

        /// <summary>
        /// Lays the reference maps out left to right. Each map starts after the previous map's
        /// pixel length plus RefLeftMargin. Example: a first map 1000 px long at 0 with margin 20
        /// puts the second at 1020. Ids with no map are skipped and do not advance the shift.
        /// </summary>
        private void DrawRefMaps(DrawingContext dc)
        {
            if (distinctRefMapIds == null) return;
            double refMapXShift = 0;
            var refMapYShift = rYShift;
            var refIds = SelectedRefMapId <= 0 ? this.distinctRefMapIds : new List<long> { SelectedRefMapId };
            // LayoutRefIds is filled only while it is null, so once set it persists across calls
            // even if the selection changes.
            if (LayoutRefIds == null) LayoutRefIds = refIds;
            // The anchor filter is applied to LayoutRefIds and stored back, so repeated calls keep
            // only ids that survive every filter applied so far.
            if (MultiAnchorsRefIds != null && MultiAnchorsRefIds.Count > 0)
                LayoutRefIds = LayoutRefIds.Where(r => MultiAnchorsRefIds.Contains(r)).ToList();
            foreach (var refId in LayoutRefIds)
            {
                var refMap = RefCMap.Maps.FirstOrDefault(r => r.CMapId == refId);
                if (refMap == null) continue;
                DrawRefMap(dc, refMap.CMapId, refMapXShift, refMapYShift);
                refMapXShift += RefLeftMargin + refMap.Length * PixelsPerBase;
            }
        }

        /// <summary>
        /// Orientation comes from ReverseOrientation ("-" when reversed). If a reference view model
        /// with this id is already registered, the existing one stays in AllMapViewModels, and this
        /// new one is used only for this draw.
        /// </summary>
        private void DrawRefMap(DrawingContext dc, long refCMapId, double xShift, double yShift)
        {
            var refMap = RefCMap.Maps.FirstOrDefault(c => c.CMapId == refCMapId);
            var curRefMapViewModel = new MapViewModel(refMap) { QryRefType = QueryReferenceType.Reference, Orientation = (refMap.ReverseOrientation ? "-" : "+"), XDisplayPosition = xShift, YDisplayPosition = yShift, XScaleFactor = PixelsPerBase };
            if (!AllMapViewModels.Exists(mvm => mvm.QryRefType == QueryReferenceType.Reference && mvm.Map.CMapId == refCMapId)) AllMapViewModels.Add(curRefMapViewModel);
            ComputeMatchgroupViewModels(curRefMapViewModel);
            // Bed view models are built only when ComputeBeds is set.
            if (ComputeBeds) ComputeBedVMs(curRefMapViewModel);
            DrawMapBody(dc, curRefMapViewModel);
        }

        /// <summary>
        /// Stacks every distinct reference map vertically at equal steps. The space between the top
        /// and bottom margins is divided by the id count. Example: canvas 1000, RefTopMargin 50 and
        /// 24 ids give steps of 37.5. Ids without a map do not advance the shift, but they still
        /// count in the step size.
        /// </summary>
        private void DrawRefMapsY(DrawingContext dc)
        {
            if (distinctRefMapIds == null) return;
            var refMapYShift = rYShift;
            var refMapXShift = rXShift;
            var clientArea = canvasHeightPixels - 2 * RefTopMargin;
            var orderedRefIds = distinctRefMapIds;
            var averageYInterval = clientArea / orderedRefIds.Count();
            foreach (var refId in orderedRefIds)
            {
                var refMap = RefCMap.Maps.FirstOrDefault(r => r.CMapId == refId);
                if (refMap == null) continue;
                // Bands are matched by comparing each band's Chrom text with the map id as a
                // string. The list from this call is never null, though it may be empty, so
                // DrawMapBodyY takes its banded branch.
                ComputeRefMapY(dc, refMap, refMapXShift, refMapYShift, CytoBands.Where(b => b.Chrom == refMap.CMapId.ToString()).ToList());
                refMapYShift += averageYInterval;
            }
        }

        /// <summary>
        /// Vertical maps are always drawn forward ("+") and get no bed view models, unlike
        /// DrawRefMap.
        /// </summary>
        private void ComputeRefMapY(DrawingContext dc, Map refMap, double xShift, double yShift, List<BEDModel> cytoBands)
        {
            var curRefMapViewModel = new MapViewModel(refMap) { QryRefType = QueryReferenceType.Reference, Orientation = "+", XDisplayPosition = xShift, YDisplayPosition = yShift, XScaleFactor = PixelsPerBase };
            if (!AllMapViewModels.Exists(mvm => mvm.QryRefType == QueryReferenceType.Reference && mvm.Map.CMapId == refMap.CMapId)) AllMapViewModels.Add(curRefMapViewModel);
            ComputeMatchgroupViewModels(curRefMapViewModel);
            DrawMapBodyY(dc, curRefMapViewModel, cytoBands);
        }

        /// <summary>
        /// Draws coral ticks for the labels whose LabelId falls inclusively between the interval's
        /// start and end label ids. Reference maps are drawn at rYShift whatever their own
        /// YDisplayPosition is.
        /// </summary>
        private void DrawSingleMatchgroupIntervalLabels(DrawingContext dc, MapViewModel mVM, IntervalViewModel intervalVM)
        {
            if (mVM == null) return;

            const double separationLength = .8;
            var separationIntervalLength = (MapHeight / 2) * separationLength;
            var geomPen = new Pen(Brushes.LightCoral, thickPenSize * TextXScale);
            var xDisplayPosition = mVM.XDisplayPosition;
            var yDisplayPosition = mVM.QryRefType == QueryReferenceType.Query ? mVM.YDisplayPosition : rYShift;
            foreach (var qryLabel in mVM.Map.LabelsByPosition.Values.Where(l => l.LabelId >= (intervalVM.StartLabelId) && l.LabelId <= (intervalVM.EndLabelId)))
            {
                // Reverse maps mirror positions as length minus position. Example: length 100000,
                // RelPosition 20000 and PixelsPerBase 0.01 place the tick 800 px from the left,
                // instead of 200 px on a forward map.
                var qryLabelSepPos = mVM.Orientation == "+" ? xDisplayPosition + qryLabel.RelPosition * PixelsPerBase : xDisplayPosition + (mVM.Map.Length - qryLabel.RelPosition) * PixelsPerBase;
                dc.DrawLine(geomPen, new Point(qryLabelSepPos, yDisplayPosition - separationIntervalLength), new Point(qryLabelSepPos, yDisplayPosition + separationIntervalLength));
            }
        }

        /// <summary>
        /// Draws a line for each inner matched pair, from the query map's top edge to the reference
        /// body's bottom edge. Here qryMap holds the reference-type view model and refMap the
        /// query-type one.
        /// </summary>
        private void DrawSingleMatchgroupInnerMatches(DrawingContext dc, List<MatchGroup> siblingGroup)
        {
            var separation = MapHeight / 2;
            foreach (var matchGroup in siblingGroup)
            {
                var firstPair = matchGroup.MatchPositions.FirstOrDefault();
                // An empty group ends the whole method, so any remaining groups are not drawn.
                if (firstPair == null) return;
                var lastPair = matchGroup.MatchPositions.LastOrDefault();
                var qryMap = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == matchGroup.RefMapId);
                var refMap = AllMapViewModels.FirstOrDefault(mvm => mvm.QryRefType == QueryReferenceType.Query && mvm.Map.CMapId == matchGroup.QryMapId);
                
                if (refMap == null) continue;
                // Pairs sharing the reference position of the first or last pair are left out, so
                // only the inner matches get lines.
                foreach (var pair in matchGroup.MatchPositions.Where(p => p.RefPosition != firstPair.RefPosition && !(p.RefPosition == lastPair.RefPosition)))
                {
                    var xQryPosition = pair.RefPosition * PixelsPerBase + qryMap.XDisplayPosition;
                    var reverseQryPos = refMap.Map.Length - pair.QryPosition;
                    // The query position is mirrored as length minus position when the query map
                    // is reversed.
                    var yRefPosition = refMap.Orientation == "+" ? pair.QryPosition * PixelsPerBase + refMap.XDisplayPosition : (reverseQryPos) * PixelsPerBase + refMap.XDisplayPosition;
                    // Nearly vertical lines, where the horizontal gap is under thinSeparation, get
                    // the full pen width; all others get a tenth of it.
                    var pen = Math.Abs(yRefPosition - xQryPosition) < thinSeparation ? new Pen(Brushes.LightCoral, thickPenSize * TextXScale) : new Pen(Brushes.LightCoral, thickPenSize * TextXScale / 10);
                    dc.DrawLine(pen, new Point(yRefPosition, refMap.YDisplayPosition - separation), new Point(xQryPosition, rYShift + separation));
                }
            }
        }

        /// <summary>
        /// Draws a map as a rounded rectangle centred on its Y, filled and stroked with a
        /// white-to-colour vertical gradient. Reference maps use RefMapColor and query maps use
        /// QryMapColor; reverse maps end at half the colour's alpha.
        /// </summary>
        private void DrawMapBody(DrawingContext dc, MapViewModel mVM)
        {
            var xDisplayPosition = mVM.XDisplayPosition;
            var yDisplayPosition = mVM.QryRefType == QueryReferenceType.Query ? mVM.YDisplayPosition : rYShift;
            var mapLength = mVM.Map.Length * PixelsPerBase;
            var mapHeight = MapHeight;
            var penMapRectangle = new Pen(mVM.QryRefType == QueryReferenceType.Reference ?
                mVM.Orientation == "+" ? new LinearGradientBrush { Opacity = 1, StartPoint = new Point(0, -.1), EndPoint = new Point(0, 1), GradientStops = new GradientStopCollection { new GradientStop { Color = Colors.White, Offset = 0 }, new GradientStop { Color = RefMapColor, Offset = 1 } } } :
                    new LinearGradientBrush { Opacity = 1, StartPoint = new Point(0, -.1), EndPoint = new Point(0, 1), GradientStops = new GradientStopCollection { new GradientStop { Color = Colors.White, Offset = 0 }, new GradientStop { Color = Color.FromScRgb(RefMapColor.ScA / 2, RefMapColor.ScR, RefMapColor.ScG, RefMapColor.ScB), Offset = 1 } } } :
                    mVM.Orientation == "+" ? new LinearGradientBrush { Opacity = 1, StartPoint = new Point(0, -.1), EndPoint = new Point(0, 1), GradientStops = new GradientStopCollection { new GradientStop { Color = Colors.White, Offset = 0 }, new GradientStop { Color = QryMapColor, Offset = 1 } } } :
                        new LinearGradientBrush { Opacity = 1, StartPoint = new Point(0, -.1), EndPoint = new Point(0, 1), GradientStops = new GradientStopCollection { new GradientStop { Color = Colors.White, Offset = 0 }, new GradientStop { Color = Color.FromScRgb(QryMapColor.ScA / 2, QryMapColor.ScR, QryMapColor.ScG, QryMapColor.ScB), Offset = 1 } } }, PenSize);
            penMapRectangle.Freeze();

            // The corner radius is the smaller of a tenth of the length and a twelfth of the
            // height, so short maps keep their corners from overlapping. Example: length 50 and
            // height 24 give a radius of 2.
            var radiusX = mapLength / 10 > mapHeight / 12 ? mapHeight / 12 : mapLength / 10;
            var radiusY = radiusX;
            var sizeRound = new Size(radiusX, radiusY);

            // The path starts just right of the top-left corner and goes clockwise through the
            // edges and four quarter arcs, back to its start. Invariant formatting keeps '.' as
            // the decimal separator that Geometry.Parse expects.
            var geometryText = FormattableString.Invariant($"M {xDisplayPosition + sizeRound.Width},{yDisplayPosition - mapHeight / 2} L {mapLength + xDisplayPosition - sizeRound.Width},{yDisplayPosition - mapHeight / 2}");
            geometryText += FormattableString.Invariant($"A {sizeRound.Width},{sizeRound.Height} 90 0 1 {mapLength + xDisplayPosition},{yDisplayPosition - mapHeight / 2 + sizeRound.Height}");
            geometryText += FormattableString.Invariant($"V {yDisplayPosition + mapHeight / 2 - sizeRound.Height}");
            geometryText += FormattableString.Invariant($"A {sizeRound.Width},{sizeRound.Height} 90 0 1 {mapLength + xDisplayPosition - sizeRound.Width},{yDisplayPosition + mapHeight / 2}");
            geometryText += FormattableString.Invariant($"H {xDisplayPosition + sizeRound.Width}");
            geometryText += FormattableString.Invariant($"A {sizeRound.Width},{sizeRound.Height} 90 0 1 {xDisplayPosition},{yDisplayPosition + mapHeight / 2 - sizeRound.Height}");
            geometryText += FormattableString.Invariant($"V {yDisplayPosition - mapHeight / 2 + sizeRound.Height}");
            geometryText += FormattableString.Invariant($"A {sizeRound.Width},{sizeRound.Height} 90 0 1 {xDisplayPosition + sizeRound.Width},{yDisplayPosition - mapHeight / 2}");

            dc.DrawGeometry(penMapRectangle.Brush, penMapRectangle, Geometry.Parse(geometryText));
        }

        /// <summary>
        /// Draws a vertical-layout body at 80% of MapHeight. With no band list it draws one
        /// gradient bar offset one body height down. With a band list it draws an outlined frame
        /// two body heights down and fills it with one rectangle per band.
        /// </summary>
        private void DrawMapBodyY(DrawingContext dc, MapViewModel mVM, List<BEDModel> cytoBands)
        {
            var xDisplayPosition = mVM.XDisplayPosition;
            var yDisplayHeight = MapHeight * .80;
            double yDisplayPosition;
            var mapLength = mVM.Map.Length * PixelsPerBase;

            if (cytoBands == null)
            {
                yDisplayPosition = mVM.YDisplayPosition + yDisplayHeight; // This offsets the mapping to centre bottom of mapview canvas. when drawn, map top left corner is the position coordinates
                var QryLinearGradientBrush = new LinearGradientBrush
                {
                    Opacity = 1,
                    StartPoint = new Point(0, -.1),
                    EndPoint = new Point(0, 1),
                    GradientStops = new GradientStopCollection { new GradientStop { Color = Colors.White, Offset = -.1 }, new GradientStop { Color = RefMapColor, Offset = 1 } }
                };
                var refPenMapRectangle = new Pen(QryLinearGradientBrush, PenSize);
                refPenMapRectangle.Freeze();
                dc.DrawRectangle(QryLinearGradientBrush, refPenMapRectangle, new Rect(xDisplayPosition, yDisplayPosition, mapLength, yDisplayHeight));
                return;
            }

            // Draw cytoband background rectangle
            yDisplayPosition = mVM.YDisplayPosition + 2 * yDisplayHeight; // This offsets the mapping to centre bottom of mapview canvas. when drawn, map top left corner is the position coordinates
            dc.DrawRectangle(Brushes.Transparent, new Pen(Brushes.Black, legibleFactor * thickPenSize), new Rect(xDisplayPosition, yDisplayPosition, mVM.Map.Length * PixelsPerBase, yDisplayHeight));

            foreach (var b in cytoBands)
            {
                // Each band starts at ChromeStart in pixels from the map's X. mapLength is reused
                // as that band's width, (ChromeEnd - ChromeStart) * PixelsPerBase.
                var xCyBandPos = b.ChromeStart * PixelsPerBase + mVM.XDisplayPosition;
                var cyBandColor = Color.FromArgb(255, (byte)(b.ColorR), (byte)(b.ColorG), (byte)(b.ColorB));
                var geomBrush = new SolidColorBrush(cyBandColor);
                var geomPen = new Pen(geomBrush, thickPenSize);
                geomPen.Freeze();
                mapLength = (b.ChromeEnd - b.ChromeStart) * PixelsPerBase;
                dc.DrawRectangle(geomBrush, geomPen, new Rect(xCyBandPos, yDisplayPosition, mapLength, yDisplayHeight));
            }
        }

        /// <summary>
        /// Writes a map's id as scaled text. With all maps shown (SelectedRefMapId 0) it goes three
        /// map heights to the left of the map. Otherwise it goes at the map's start, or at its
        /// right end for reverse maps.
        /// </summary>
        private void DrawMapIds(DrawingContext dc, MapViewModel mVM)
        {
            if (mVM == null) return;
            var offset = SelectedRefMapId == 0 ? 3 : 1;
            var xDisplayPosition = SelectedRefMapId == 0 ? mVM.XDisplayPosition - offset * MapHeight : mVM.Orientation == "+" ? mVM.XDisplayPosition : mVM.XDisplayPosition + mVM.Map.Length * PixelsPerBase;
            var yDisplayPosition = mVM.YDisplayPosition - MapHeight / 4;
            // The chromosome name from cytoBed replaces the numeric id only for the all-maps human
            // hg19 view, and only when the bed lookup contains this id.
            var mapIdStr = SelectedRefMapId == 0 && IsHuman && Hg19Exists && cytoBed != null && cytoBed.BedChromMapIds != null && cytoBed.BedChromMapIds.ContainsKey((int)mVM.Map.CMapId) ? cytoBed.BedChromMapIds[(int)mVM.Map.CMapId] : mVM.Map.CMapId.ToString();
            var text = new FormattedText(mapIdStr, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Arial"), mVM.QryRefType == QueryReferenceType.Reference ? FontSize : FontSize / 1.5, Brushes.DarkBlue);
            var geometry = text.BuildGeometry(new Point(0, 0));
            // Five columns are passed to the scaling only in the human hg19 all-maps vertical
            // layout with more than one reference id; every other case passes one.
            var nCols = SelectedRefMapId == 0 && distinctRefMapIds.Count > 1 && showVerticalLayout && IsHuman && Hg19Exists ? 5 : 1;
            if (SelectedRefMapId != 0 && mVM.QryRefType == QueryReferenceType.Reference) MapViewModel.ScaleTranslate(dc, TextXScale, nCols, geometry, xDisplayPosition, yDisplayPosition - MapHeight / 4, PenSize, false, null, false);
            else MapViewModel.ScaleTranslate(dc, TextXScale, nCols, geometry, xDisplayPosition, yDisplayPosition - MapHeight / 4, PenSize, false, null, true);
        }

        /// <summary>
        /// Draws a tick for each label. Reference maps show only labels inside the visible window,
        /// and query maps show all their labels. A StartLassoRefPosition of 0 or an
        /// EndLassoRefPosition of PositiveInfinity means no lasso, so RefStartCoord or RefEndCoord
        /// is used instead.
        /// </summary>
        private void DrawLabels(DrawingContext dc, MapViewModel mVM, double clippedAnchorStartCoord, double clippedAnchorEndCoord)
        {
            if (mVM == null) return;
            var xDisplayPosition = mVM.XDisplayPosition;
            var yDisplayPosition = mVM.QryRefType == QueryReferenceType.Query ? mVM.YDisplayPosition : rYShift;
            var penLabelLine = blackPen;
            const double separationLength = .8;
            var separationIntervalLength = (MapHeight / 2) * separationLength;
            var startVisibleCoord = StartLassoRefPosition == 0 ? RefStartCoord : StartLassoRefPosition;
            var endVisibleCoord = EndLassoRefPosition == double.PositiveInfinity ? RefEndCoord : EndLassoRefPosition;
            var labels = mVM.Map.LabelsByPosition.Values.ToList();
            var visuLabels = mVM.QryRefType == QueryReferenceType.Reference ? labels.Where(l => l.RelPosition >= startVisibleCoord && l.RelPosition <= endVisibleCoord) : labels;
            var visibleLength = mVM.QryRefType == QueryReferenceType.Reference ? endVisibleCoord - startVisibleCoord : mVM.Map.Length;
            // The sampling rate compares the label count with the visible pixel width. When it
            // exceeds 1 and ShowAllLabels is off, no ticks are drawn at all, rather than a thinned
            // set.
            var skippingNLabels = Map.SamplingRate(visuLabels.Count(), visibleLength * PixelsPerBase, TextXScale);
            if (skippingNLabels > 1 && !ShowAllLabels) return;
            foreach (var label in visuLabels)
            {
                // Labels outside the clipped anchor range, in base units, are skipped.
                if (label.RelPosition < clippedAnchorStartCoord || label.RelPosition > clippedAnchorEndCoord) continue;
                var labelSepPos = mVM.Orientation == "+" ? xDisplayPosition + label.RelPosition * PixelsPerBase : xDisplayPosition + (mVM.Map.Length - label.RelPosition) * PixelsPerBase;
                dc.DrawLine(penLabelLine, new Point(labelSepPos, yDisplayPosition - separationIntervalLength), new Point(labelSepPos, yDisplayPosition + separationIntervalLength));
            }
        }

        /// <summary>
        /// Writes rotated base-position numbers above the reference body. Every label gets a tick
        /// mark, but text is written only where it does not overlap the last text written. Nothing
        /// is drawn when both text bounds are zero or no label falls between them.
        /// </summary>
        private void DrawLabelText(DrawingContext dc, MapViewModel mVM)
        {
            if (mVM == null || (refLabelTextStart == 0 && refLabelTextEnd == 0)) return;
            var xDisplayPosition = mVM.XDisplayPosition;
            var yDisplayPosition = rYShift - 1.5 * MapHeight;
            var separationIntervalLength = MapHeight / 2;
            const double textSizeRatio = .75;

            // Ordering by descending position on reverse maps keeps the screen X increasing
            // through the loop, because reverse positions are mirrored.
            var labels = mVM.Orientation == "+" ? mVM.Map.LabelsByPosition.Values.OrderBy(l => l.RelPosition) : mVM.Map.LabelsByPosition.Values.OrderByDescending(l => l.RelPosition);
            var visuLabels = mVM.QryRefType == QueryReferenceType.Reference ? labels.Where(l => l.RelPosition >= refLabelTextStart && l.RelPosition <= refLabelTextEnd) : labels;
            // This guard ensures initialLabel is not null below.
            if (visuLabels.Count() == 0) return;

            Geometry textGeometryBounds;
            FormattedText text;
            var scaleFactor = TextXScale;
            var textSize = FontSize * textSizeRatio;
            var penInitialMark = new Pen(Brushes.Gray, legibleFactor * thickPenSize * scaleFactor); penInitialMark.Freeze();

            var initialLabel = visuLabels.FirstOrDefault();
            var xDisplayPositionCurrent = mVM.Orientation == "+" ? xDisplayPosition + initialLabel.RelPosition * PixelsPerBase : xDisplayPosition + (mVM.Map.Length - initialLabel.RelPosition) * PixelsPerBase;
            dc.DrawLine(penInitialMark, new Point(xDisplayPositionCurrent, yDisplayPosition + separationIntervalLength / 2), new Point(xDisplayPositionCurrent, yDisplayPosition - separationIntervalLength / 2));
            text = new FormattedText(initialLabel.RelPosition.ToString("N0", CultureInfo.InvariantCulture), CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Arial"), textSize, Brushes.Gray);
            textGeometryBounds = text.BuildGeometry(new Point(0, 0));
            // The first visible label always gets its text.
            MapViewModel.RotateScaleTranslate(dc, scaleFactor, 1, textGeometryBounds, xDisplayPositionCurrent, yDisplayPosition - separationIntervalLength, PenSize, Brushes.Gray, -90);

            var successiveLabels = visuLabels.ToArray();
            for (var j = 1; j < successiveLabels.Count(); j++)
            {
                // Display X-Axis marks and nucleotide postion. Test for overlap and let only first position be written.

                var currentLabel = successiveLabels[j];
                var nextXDisplayPosition = mVM.Orientation == "+" ? xDisplayPosition + currentLabel.RelPosition * PixelsPerBase : xDisplayPosition + (mVM.Map.Length - currentLabel.RelPosition) * PixelsPerBase;

                text = new FormattedText(currentLabel.RelPosition.ToString("N0", CultureInfo.InvariantCulture), CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Arial"), textSize, Brushes.Gray);
                var nextLabelGeometryBounds = text.BuildGeometry(new Point(0, 0));
                dc.DrawLine(penInitialMark, new Point(nextXDisplayPosition, yDisplayPosition + separationIntervalLength / 2), new Point(nextXDisplayPosition, yDisplayPosition - separationIntervalLength / 2));

                // The text is rotated -90 degrees, so its bounds height is its horizontal extent.
                // Text is placed only if the last written text's right edge (1.5 times its
                // half-height) is left of the new text's left edge. Example: heights 10, scale 1
                // and current X 100 require the next X to be at least 112.5.
                if (xDisplayPositionCurrent + textGeometryBounds.Bounds.Height * 1.5 / 2 * scaleFactor <= nextXDisplayPosition - nextLabelGeometryBounds.Bounds.Height / 2 * scaleFactor)
                {
                    MapViewModel.RotateScaleTranslate(dc, scaleFactor, 1, nextLabelGeometryBounds, nextXDisplayPosition, yDisplayPosition - separationIntervalLength, PenSize, Brushes.Gray, -90);
                    // The current position advances only when text is written, so later gaps are
                    // measured from the last written number, not from the last tick.
                    xDisplayPositionCurrent = nextXDisplayPosition;
                    textGeometryBounds = nextLabelGeometryBounds;
                }
            }
        }

        #endregion
    }

}
