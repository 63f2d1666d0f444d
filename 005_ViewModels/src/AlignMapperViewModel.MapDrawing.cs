/*
 * Draws the alignment view onto a WPF DrawingContext: reference and query map bars, map ID text,
 * label ticks, a ruler, BED annotations, coverage traces and the edges joining matched query and
 * reference positions. Each method turns a base position into an x coordinate as the view model's
 * XDisplayPosition plus position times PixelsPerBase, mirrored to (Map.Length - position) when the
 * orientation is not "+". Reference maps are placed vertically at the shared rYShift, and query
 * maps at their own YDisplayPosition. DrawRulerTickAndText rewrites the shared majorTickSpacing
 * field, and DrawBedNames reads that value to choose its tick length, so the ruler drawn before
 * the BED names changes their layout.
 */
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.Windows.Controls.Primitives;
using System.Windows.Media.TextFormatting;

namespace ViewModels
{
    public partial class AlignMapperViewModel
    {
        /// <summary>
        /// For each match group it draws two edges from the query bar to the reference bar, one at
        /// the group's first match position and one at its last. Each edge also gets a vertical
        /// stroke through the query bar at the query x. The query x is mirrored according to
        /// siblingGroup[0].Orientation for every group, while each group's own Orientation only
        /// sets the colours.
        /// </summary>
        private void DrawMatchEdgesForStretchedLabels(DrawingContext dc, Map qryMap, List<MatchGroup> siblingGroup, double qMapOffsetX, double qYShift)
        {
            // The halves set the endpoints. An edge leaves the query side half a query height
            // above qYShift and ends half a reference height below rYShift.
            double refMapHeight = RefMapHeight / 2d;
            double qryMapHeight = QryMapHeight / 2d;

            foreach (var matchGroup in siblingGroup)
            {
                var pair = matchGroup.MatchPositions.FirstOrDefault();
                // An empty group is skipped; the groups after it are still drawn.
                if (pair == null) continue;

                // get the parent mapViewModel
                MapViewModel parent = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == matchGroup.RefMapId);

                double refTop_x = matchGroup.MatchPositions.FirstOrDefault().RefPosition * PixelsPerBase + parent.XDisplayPosition;
                // Query x mirrored by the first sibling's orientation. With length 1000, position
                // 200, PixelsPerBase 0.5 and offset 10, "+" gives 110, and otherwise (1000 - 200)
                // * 0.5 + 10 = 410.
                double qryTop_x = siblingGroup[0].Orientation == "+" ? pair.QryPosition * PixelsPerBase + qMapOffsetX : (qryMap.Length - pair.QryPosition) * PixelsPerBase + qMapOffsetX;
                // Mirrored query position of the last match. It is used for the bottom edge's x
                // when the siblings are not "+".
                double qStart = qryMap.Length - matchGroup.MatchPositions.Last().QryPosition;


                // By the way... these are pretty and all, but are way too thick for regular Labels
                // They would be good for like BED files or something.
                SolidColorBrush penBrush = matchGroup.Orientation == "+" ? Brushes.Green : Brushes.OrangeRed;

                // When the query and reference x lie within thinSeparation of each other, the
                // width is thickPenSize * TextXScale / 3. Otherwise it is thickPenSize / 30.
                Pen qrypen = Math.Abs(qryTop_x - refTop_x) < thinSeparation ? new Pen(penBrush, thickPenSize * TextXScale / 3.0) : new Pen(penBrush, thickPenSize / 30.0);
                qrypen.Freeze();
                // The first line is the slanted edge to the reference bar. The second is the
                // vertical stroke spanning the query bar height at the same x.
                dc.DrawLine(qrypen, new Point(qryTop_x, qYShift - qryMapHeight), new Point(refTop_x, rYShift + refMapHeight));
                dc.DrawLine(qrypen, new Point(qryTop_x, qYShift - qryMapHeight), new Point(qryTop_x, qYShift + qryMapHeight));

                // Colours swap for the end edge, so a "+" group starts green and ends orange-red,
                // and any other group the reverse.
                penBrush = matchGroup.Orientation == "+" ? Brushes.OrangeRed : Brushes.Green;
                double refBase = matchGroup.MatchPositions.Last().RefPosition;
                double refBottom_x = refBase * PixelsPerBase + parent.XDisplayPosition;
                // Same mirroring rule as the first edge, applied to the last match position. The
                // reversed case reuses qStart.
                double qryBottom_x = siblingGroup[0].Orientation == "+" ? matchGroup.MatchPositions.Last().QryPosition * PixelsPerBase + qMapOffsetX : qStart * PixelsPerBase + qMapOffsetX;



                Pen refPen = Math.Abs(qryBottom_x - refBottom_x) < thinSeparation ? new Pen(penBrush, thickPenSize * TextXScale / 3.0) : new Pen(penBrush, thickPenSize / 30.0);
                refPen.Freeze();
                dc.DrawLine(refPen, new Point(qryBottom_x, qYShift - qryMapHeight), new Point(refBottom_x, rYShift + refMapHeight));
                dc.DrawLine(refPen, new Point(qryBottom_x, qYShift - qryMapHeight), new Point(qryBottom_x, qYShift + qryMapHeight));
            }
        }

        //The actual logic about how to draw a MapViewModel's main bar. This is where ALL geometry is determined with
        //reference to XDisplayPosition and YDisplayPosition
        private void DrawMapBody(DrawingContext dc, MapViewModel mVM, short allele = 1)
        {
            var height = mVM.QryRefType == QueryReferenceType.Reference ? RefMapHeight : QryMapHeight;
            double displayX = mVM.XDisplayPosition;

            // Reference bars always sit on the shared rYShift line, whatever their own
            // YDisplayPosition holds.
            double displayY = mVM.QryRefType == QueryReferenceType.Query ? mVM.YDisplayPosition : rYShift;

            var hm = allele == 0 ? Colors.Gray : labelHapsiteColors[allele].Color;
            Brush brush;
            if (mVM.QryRefType != QueryReferenceType.Reference)
            {
                if (mVM.Orientation != "+")
                {
                    // Maps not in "+" orientation keep the same hue at half the alpha, so they
                    // read as reversed.
                    hm = Color.FromScRgb(hm.ScA / 2f, hm.ScR, hm.ScG, hm.ScB);
                }
                brush = new SolidColorBrush(hm);
            }
            else 
            {
                // The brush uses relative bounding-box coordinates. A StartPoint y of -0.1 starts
                // the white slightly above the shape, so the top edge is already tinted.
                brush = new LinearGradientBrush
                {
                    Opacity = 1.0f,
                    StartPoint = new Point(0, -.1),
                    EndPoint = new Point(0, 1),
                    GradientStops = new GradientStopCollection()
                            {
                                new GradientStop { Color = Colors.White, Offset = 0.0 },
                                new GradientStop { Color = RefMapColor, Offset = 1.0 }
                            }
                };
                }

            var pen = new Pen(brush, PenSize);
            pen.Freeze();

            
            // Bar length in pixels. Both the rectangle width and the rounded path span this value.
            var width = mVM.Map.Length * PixelsPerBase;


            if (mVM.QryRefType == QueryReferenceType.Reference)
            {
                // Corner radius is the smaller of width/10 and height/12. For a width of 50 and a
                // height of 120, that is min(5, 10) = 5.
                var rectSize = width / 10 > height / 12 ? height / 12 : width / 10;
                var size = new Size(rectSize, rectSize);

                // Path mini-language outline: top edge between the corners, arc down, right side,
                // arc, bottom edge, arc, left side and a final arc back to the start. Invariant
                // formatting keeps '.' as the decimal separator, which Geometry.Parse requires; a
                // culture using commas would break the parse.
                var streamGeo = FormattableString.Invariant($"M {displayX + size.Width},{displayY - height / 2}")
                    + FormattableString.Invariant($" L {width + displayX - size.Width},{displayY - height / 2}")

                    + FormattableString.Invariant($"A {size.Width},{size.Height} 90 0 1 {width + displayX},{displayY - height / 2 + size.Height}")
                    + FormattableString.Invariant($"V {displayY + height / 2 - size.Height}")

                    + FormattableString.Invariant($"A {size.Width},{size.Height} 90 0 1 {width + displayX - size.Width},{displayY + height / 2}")
                    + FormattableString.Invariant($"H {displayX + size.Width}")

                    + FormattableString.Invariant($"A {size.Width},{size.Height} 90 0 1 {displayX},{displayY + height / 2 - size.Height}")
                    + FormattableString.Invariant($"V {displayY - height / 2 + size.Height}")

                    + FormattableString.Invariant($"A {size.Width},{size.Height} 90 0 1 {displayX + size.Width},{displayY - height / 2}");

                dc.DrawGeometry(pen.Brush, pen, Geometry.Parse(streamGeo));
            }
            else
            {
                // Unlike the reference shape, which is centred on rYShift, the query rectangle's
                // top-left corner is at (displayX, displayY), so it extends downward from
                // YDisplayPosition.
                var rect = new Rect(displayX, displayY, width, height);
                dc.DrawRectangle(pen.Brush, pen, rect);
            }
        }

        /// <summary>
        /// Renders the map's CMapId as text geometry and passes it to ScaleTranslate. The target
        /// point is xPosition and yPosition, each minus the scaled width or height of the text.
        /// </summary>
        private void DrawMapIds(DrawingContext dc, MapViewModel mVM)
        {
            if (mVM == null) { return; }
            //Create the actual text
            FormattedText text;
            int xSpacing = 10;

            double xPosition = mVM.XDisplayPosition + xSpacing;
            double yPosition;

            // Query IDs are lifted a third of the query height above YDisplayPosition. Reference
            // IDs use rYShift.
            yPosition = mVM.QryRefType == QueryReferenceType.Query ? mVM.YDisplayPosition - QryMapHeight / 3 : rYShift;

            text = new FormattedText(

                    mVM.Map.CMapId.ToString(),
                    System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface("Arial"),
                    FontSize,
                    darkBlueBrush);

            // Building geometry at the origin lets ScaleTranslate apply the scale and placement in
            // one step.
            var textGeo = text.BuildGeometry(new Point(0, 0));

            MapViewModel.ScaleTranslate(dc, TextXScale, TextYScale, textGeo,
                xPosition - textGeo.Bounds.Width * TextXScale,
                yPosition - textGeo.Bounds.Height * TextYScale, PenSize, ReverseText, null, true);

        }
        /// <summary>
        /// The larger channel count of the two maps. DrawLabels uses a value of 1 to choose the
        /// single-channel pens instead of the multi-channel ones.
        /// </summary>
        protected int NumChannels
        {
            get
            {
                return Math.Max(this.RefCMap.ChannelCount, this.QryCMap.ChannelCount);
            }
        }

        /// <summary>
        ///     Draws the labels for a given map.
        ///     Also handles sampling based on how many labels exist in the region and the size of them.
        /// </summary>
        /// <param name="dc">The drawing context for the view</param>
        /// <param name="mVM">The mapViewModel to draw the labels for.</param>
        private void DrawLabels(DrawingContext dc, MapViewModel mVM, int channel = 1)
        {
            // Returns quietly on a null view model, as the other draw methods do.
            if (mVM == null) { return; }

            Pen positivePen;
            double positivePosition;
            double xPosition = mVM.XDisplayPosition;
            double yPosition = mVM.QryRefType == QueryReferenceType.Query ? mVM.YDisplayPosition : rYShift;

            // Only reference ticks use this factor, so they reach 0.8 of the bar's half height.
            double quickSizeFactor = 0.8;

            // Half-height tick margin. Reference ticks span plus or minus this margin; query ticks
            // run from three margins above to one below.
            var labelMargin = mVM.QryRefType == QueryReferenceType.Reference ? RefMapHeight / 2 * quickSizeFactor : QryMapHeight / 2;     // Adjusts to make it look better at the extremes



            // Reference maps read ImmutableLabels and query maps read MutableLabels.
            List<Label> labels = mVM.QryRefType == QueryReferenceType.Reference ? mVM.Map.ImmutableLabels : mVM.Map.MutableLabels;


            // Extremities to consider when cropping the labels that are displayed for reference
            double start = StartLassoRefPosition == 0 ? RefStartCoord : StartLassoRefPosition;
            // An end of PositiveInfinity means no lasso end is set, so the full reference range is
            // used. Only reference labels are cropped to the start and end range.
            double end = EndLassoRefPosition == double.PositiveInfinity ? RefEndCoord : EndLassoRefPosition;

            // Needed for sampling rate calculations.
            IEnumerable<Label> lbls = mVM.QryRefType == QueryReferenceType.Reference ?
                               (from l in labels
                                where l.RelPosition >= start &&
                                l.RelPosition <= end
                                select l) :
                                labels;

            // The displayed length is in bases. For reference maps it is the cropped span; for
            // query maps it is the whole map.
            double dispLength = mVM.QryRefType == QueryReferenceType.Reference ? end - start : mVM.Map.Length;

            // The rate comes from the label count against the pixel width at the current
            // TextXScale. A value of 1 or less means no thinning.
            int samplingRate = Map.SamplingRate(lbls.Count(), dispLength * PixelsPerBase, TextXScale);

            if (samplingRate > 1 && !ShowAllQueryLabels)
            {
                // Keeps every samplingRate-th label by index. With a rate of 3 it keeps indices 2,
                // 5 and 8. ShowAllQueryLabels also disables this for reference maps.
                lbls = lbls.Where((coordinate, index) => (index + 1) % samplingRate == 0).ToList();
            }
            // A nonzero Hapsite keeps labels on that hapsite plus those with HapSite 3. A Hapsite
            // of 0 keeps all labels.
            if (mVM.QryRefType == QueryReferenceType.Reference)
                lbls = Hapsite == 0 ? lbls :
                       from l in lbls
                       where l.HapSite == Hapsite || l.HapSite == 3
                       select l;

            // The channel filter runs after sampling, so the sampling rate and kept indices are
            // computed over all channels together.
            lbls = from l in lbls
                   where l.Channel == channel
                   select l;



            if (mVM.QryRefType == QueryReferenceType.Query)
            {
                // Query labels with MatchType "N" are drawn first. With a single channel and
                // HighlightInsertLabels set, they use the turquoise pens instead.
                var matching = from l in lbls
                               where l.MatchType == "N"
                               select l;


                if (matching.Count() > 0)
                {
                    if (NumChannels == 1)
                    {
                        // Low-opacity pens are chosen whenever sampling thinned the labels, here
                        // and in every branch below.
                        positivePen = samplingRate > 1 ? channel1LabelLowOpacityBrushPen : channel1LabelBrushPen;
                        if (HighlightInsertLabels)
                        {
                            positivePen = samplingRate > 1 ? darkTurquoiseLowOpacityBrushPen : darkTurquoiseBrushPen;
                        }
                    }
                    else
                    {
                        positivePen = samplingRate > 1 ? multiChannelLowOpacityBrushPen : multiChannelBrushPen;
                    }

                    foreach (Label l in matching)
                    {
                        // Mirrored x for non-"+" maps. On a 1000-base map, a label at 100 lands at
                        // xPosition + 900 * PixelsPerBase.
                        positivePosition = mVM.Orientation == "+" ? xPosition + l.RelPosition * PixelsPerBase : xPosition + (mVM.Map.Length - l.RelPosition) * PixelsPerBase;
                        dc.DrawLine(positivePen, new Point(positivePosition, yPosition - 3 * labelMargin), new Point(positivePosition, yPosition + labelMargin));
                    }
                }


                // Every other query label is drawn with the same extent, but without the insert
                // highlight option.
                var unmatching = from l in lbls
                                 where l.MatchType != "N"
                                 select l;

                if (unmatching.Count() > 0)
                {
                    if (NumChannels == 1)
                    {
                        positivePen = samplingRate > 1 ? channel1LabelLowOpacityBrushPen : channel1LabelBrushPen;
                    }
                    else
                    {
                        positivePen = samplingRate > 1 ? multiChannelLowOpacityBrushPen : multiChannelBrushPen;
                    }


                    foreach (Label l in unmatching)
                    {
                        positivePosition = mVM.Orientation == "+" ? xPosition + l.RelPosition * PixelsPerBase : xPosition + (mVM.Map.Length - l.RelPosition) * PixelsPerBase;
                        dc.DrawLine(positivePen, new Point(positivePosition, yPosition - 3 * labelMargin), new Point(positivePosition, yPosition + labelMargin));
                    }
                }

            }
            else
            {
                // Reference labels are coloured by HapSite. Value 1 uses pen index 1, value 2 uses
                // index 2, and values 3 and 0 both use index 0. Any other HapSite value is not
                // drawn.
                var redLabels = from l in lbls
                                where l.HapSite == 1
                                select l;

                if (redLabels.Count() > 0)
                {
                    positivePen = samplingRate > 1 ? labelHapsiteColorsLowOpacityPens[1] : labelHapsiteColorsPens[1];
                    foreach (Label l in redLabels)
                    {
                        positivePosition = mVM.Orientation == "+" ? xPosition + l.RelPosition * PixelsPerBase : xPosition + (mVM.Map.Length - l.RelPosition) * PixelsPerBase;
                        // Reference ticks are symmetric about the bar centre, at plus or minus
                        // labelMargin.
                        dc.DrawLine(positivePen, new Point(positivePosition, yPosition - labelMargin), new Point(positivePosition, yPosition + labelMargin));
                    }
                }

                var blueLabels = from l in lbls
                                 where l.HapSite == 2
                                 select l;

                if (blueLabels.Count() > 0)
                {
                    positivePen = samplingRate > 1 ? labelHapsiteColorsLowOpacityPens[2] : labelHapsiteColorsPens[2];
                    foreach (Label l in blueLabels)
                    {
                        positivePosition = mVM.Orientation == "+" ? xPosition + l.RelPosition * PixelsPerBase : xPosition + (mVM.Map.Length - l.RelPosition) * PixelsPerBase;
                        dc.DrawLine(positivePen, new Point(positivePosition, yPosition - labelMargin), new Point(positivePosition, yPosition + labelMargin));
                    }
                }

                // Labels with HapSite 3 or 0 share the index-0 pen.
                var blackLabels = from l in lbls
                                  where l.HapSite == 3 || l.HapSite == 0
                                  select l;
                if (blackLabels.Count() > 0)
                {
                    positivePen = samplingRate > 1 ? labelHapsiteColorsLowOpacityPens[0] : labelHapsiteColorsPens[0];
                    foreach (Label l in blackLabels)
                    {
                        positivePosition = mVM.Orientation == "+" ? xPosition + l.RelPosition * PixelsPerBase : xPosition + (mVM.Map.Length - l.RelPosition) * PixelsPerBase;
                        dc.DrawLine(positivePen, new Point(positivePosition, yPosition - labelMargin), new Point(positivePosition, yPosition + labelMargin));
                    }
                }
            }

        }


        // An example of using PathGeometry instead of StreamGeometry
        private void DrawPathGeometry(DrawingContext dc)
        {
            Point startPoint = new Point(1000, 500);
            Point endPoint = new Point(1000, 600);

            var myPathFigure = new PathFigure();
            myPathFigure.StartPoint = startPoint;
            myPathFigure.Segments.Add(new LineSegment(endPoint, true));
            myPathFigure.IsClosed = true;
            // Freezing the figure and geometry makes them read-only, which WPF can render without
            // change tracking.
            myPathFigure.Freeze();

            var myPathGeometry = new PathGeometry();
            myPathGeometry.Figures.Add(myPathFigure);
            myPathGeometry.Freeze();

            dc.DrawGeometry(channel1LabelBrush, channel1LabelBrushPen, myPathGeometry);
        }



        // An example of using StreamGeometry instead of PathGeometry
        // Conveys no advantage per se
        private void DrawStreamGeometry(DrawingContext dc)
        {
            Point startPoint = new Point(1000, 500);
            Point endPoint = new Point(1000, 600);

            var myStreamGeometry = new StreamGeometry();
            using (var ctx = myStreamGeometry.Open())
            {
                // The arguments set isFilled and isClosed to false, so only the stroke is
                // rendered.
                ctx.BeginFigure(startPoint, false, false);
                ctx.LineTo(endPoint, true, false);
            }
            myStreamGeometry.Freeze();


            dc.DrawGeometry(channel1LabelBrush, channel1LabelBrushPen, myStreamGeometry);
        }

        #region drawing ruler text and ticks
        /// <summary>
        /// Draws the ruler above reference maps only. It picks a major tick spacing, then for each
        /// major tick draws a tick, four minor ticks and a position label. majorTickSpacing is a
        /// field, so the spacing chosen here carries over to later calls and to DrawBedNames.
        /// </summary>
        private void DrawRulerTickAndText(DrawingContext dc, MapViewModel mVM, Pen pen)
        {
            double refMapHeight;
            if (mVM == null || mVM.QryRefType == QueryReferenceType.Query) { return; }

            // the distance from the left edge of the mol to display position
            // 0 at base 0.
            double xDisplayPosition = mVM.XDisplayPosition;

            double yDisplayPosition = rYShift;
         
            // Top edge of the reference bar. Ticks grow upward from here.
            double yPosition = yDisplayPosition - RefMapHeight / 2;   // Here's our yPosition

            refMapHeight = RefMapHeight / 2;

            // Starting tick count uses a fifth of Length / majorTickSpacing. For a length of
            // 1,000,000 and a spacing of 10,000, that is 20.
            int numMajorTicks = (int)(mVM.Map.Length / majorTickSpacing / 5);

            double width = mVM.Map.Length * PixelsPerBase;
            double localX;

            // Square of side min(refMapHeight/6, width/10). It is used only to push the first tick
            // down by the rounded corner.
            Size size = width / 10 > refMapHeight / 6 ? new Size(refMapHeight / 6, refMapHeight / 6) : new Size(width / 10, width / 10);       // Adjusts the arc to be proportionally bounded by refMapHeight

            // compute optimal ruler tick spacing 
            bool found = false;
            // Records tried tick counts. Seeing a count again means TextOptimized is cycling, so
            // the spacing is halved and the loop exits instead of repeating forever.
            List<int> attempted = new List<int>();
            double attemptedDisp = 10000;
            do
            {

                if (attempted.Exists(t => t == numMajorTicks))
                {
                    majorTickSpacing /= 2;
                    numMajorTicks = (int)(mVM.Map.Length / majorTickSpacing);
                    break;
                }

                attempted.Add(numMajorTicks);
                // TextOptimized may change majorTickSpacing through ref, and it reports whether
                // the labels fit. The count is recomputed from the new spacing before the next
                // check.
                found = MapViewModel.TextOptimized(mVM, FontSize, PixelsPerBase, TextXScale, ref majorTickSpacing, numMajorTicks, attemptedDisp);

                numMajorTicks = (int)(mVM.Map.Length / majorTickSpacing);
            } while (!found);


            // Minor ticks fall at fifths of the major spacing.
            double dashLength = majorTickSpacing / 5;



            // numMajorTicks is truncated from Length / spacing, so the last major tick falls at or
            // before the map end.
            for (int i = 0; i <= numMajorTicks; i++)
            {

                double x = i * majorTickSpacing;
                localX = mVM.Orientation == "+" ? xDisplayPosition + x * PixelsPerBase : xDisplayPosition + (mVM.Map.Length - x) * PixelsPerBase;

                // draw the first point, the top of it is size.Height below the yPosition from before
                if (i == 0)
                {
                    // The first tick starts size.Height lower. It runs from the top plus 2 *
                    // size.Height up to the top plus size.Height minus refMapHeight, which clears
                    // the rounded left corner.
                    yPosition = yDisplayPosition - RefMapHeight / 2 + size.Height;
                    Point firstPoint = new Point(localX, yPosition + size.Height);

                    Point lastPoint = new Point(localX, yPosition - refMapHeight);
                    dc.DrawLine(pen, firstPoint, lastPoint);
                }
                else
                {
                    // The other major ticks rise one half bar height above the top edge.
                    yPosition = yDisplayPosition - RefMapHeight / 2;
                    Point firstPoint = new Point(localX, yPosition);
                    Point lastPoint = new Point(localX, yPosition - refMapHeight);
                    dc.DrawLine(pen, firstPoint, lastPoint);
                }

                //Ticks in-between
                for (int j = 1; j <= 4; j++)
                {
                    // Minor ticks are half as long as major ticks. The loop stops once a tick
                    // would pass the map length, so the last segment may have fewer than four.
                    var y = x + j * dashLength;
                    if (y > mVM.Map.Length)
                    {
                        break;
                    }
                    double myX = mVM.Orientation == "+" ? xDisplayPosition + y * PixelsPerBase : xDisplayPosition + (mVM.Map.Length - y) * PixelsPerBase;

                    yPosition = yDisplayPosition - RefMapHeight / 2;
                    Point firstPoint = new Point(myX, yPosition);
                    var secondPoint = new Point(myX, yPosition - refMapHeight / 2);

                    dc.DrawLine(pen, firstPoint, secondPoint);
                }




                //TEXT

                var text = MapViewModel.ComputeRulerText(x);

                //Create the actual text
                FormattedText formattedText = new FormattedText(
                    text,
                    System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface("Arial"),
                    FontSize,
                    Brushes.DarkBlue);

                yPosition = yDisplayPosition - RefMapHeight / 2;

                // Labels sit 1.5 half heights above the bar, which is higher than the major tick
                // tips at one half height.
                var yPos = yPosition - 1.5 * refMapHeight;

                var textGeo = formattedText.BuildGeometry(new Point(0, 0));

                // Anchored at the tick's x, so each label follows the mirrored position on
                // reversed maps.
                MapViewModel.ScaleTranslateHeightAdjusted(dc, TextXScale, TextYScale, textGeo, localX, yPos, PenSize, ReverseText, true);
            }
        }

        #endregion

        #region drawing bed models

        /// <summary>
        /// Fills one BED interval as a translucent rectangle. It starts at ChromeStart, is Size *
        /// PixelsPerBase wide and runs from signalLength above rYShift down to the y value
        /// ActualHeight.
        /// </summary>
        private void DrawSingleBedModel(DrawingContext dc, MapViewModel mVM, BEDModel bedModel)
        {
            if (mVM == null || bedModel == null) { return; }

            // Where the center horizontal line of the map is, before any hapsite or match shifting.
            double xDisplayPosition = mVM.XDisplayPosition;

            Color color;

            double yDisplayPosition = rYShift;
            double yPosition;
            // this was the most confident way to making the signal extension proportional + more pretty

            double signalExtensionLengthFactor = 1.4;
            // The rectangle top reaches 1.4 times the reference half height above rYShift.
            double signalLength = (RefMapHeight / 2) * signalExtensionLengthFactor;

            Random rnd = new Random();

            if (string.IsNullOrEmpty(bedModel.ItemRgb))
            {
                // An empty ItemRgb produces a random colour at alpha 76. Because Random is created
                // on each call, the colour can change between redraws.
                color = Color.FromArgb(Convert.ToByte(76), Convert.ToByte(rnd.Next(255)), Convert.ToByte(rnd.Next(255)), Convert.ToByte(rnd.Next(255)));
            }
            else
            {
                // An alpha of 0 counts as unspecified and becomes 76, about 30% of 255. A nonzero
                // alpha is used as given.
                if (bedModel.ColorA == 0)
                {
                    // opacity is not specified, choose 30% transparency
                    color = Color.FromArgb(Convert.ToByte(76), (byte)bedModel.ColorR, (byte)bedModel.ColorG, (byte)bedModel.ColorB);
                }
                else
                {
                    color = Color.FromArgb((byte)bedModel.ColorA, (byte)bedModel.ColorR, (byte)bedModel.ColorG, (byte)bedModel.ColorB);
                }
            }

            SolidColorBrush brush = new SolidColorBrush(color);
            Pen penRed = new Pen(brush, PenSize);
            penRed.Freeze();


            // Despite its name, yPosition holds the rectangle's left x, mirrored by orientation
            // like label positions.
            yPosition = mVM.Orientation == "+" ? xDisplayPosition + bedModel.ChromeStart * PixelsPerBase : xDisplayPosition + (mVM.Map.Length - bedModel.ChromeStart) * PixelsPerBase;

            dc.DrawRectangle(brush, penRed, new Rect(yPosition, yDisplayPosition - signalLength, (bedModel.Size) * PixelsPerBase, ActualHeight - (yDisplayPosition - signalLength)));
        }

        /// <summary>
        /// Collects the BED models from every BedMap whose ChromId equals this reference map's
        /// CMapId and sorts them by ChromeStart. The first is drawn through DrawBedModel; each
        /// later one gets a thinner tick and a rotated name, drawn only if it clears the last drawn
        /// name.
        /// </summary>
        private void DrawBedNames(DrawingContext dc, MapViewModel mVM)
        {
            if (mVM == null || mVM.QryRefType == QueryReferenceType.Query) { return; }

            double xDisplayPosition = mVM.XDisplayPosition;
            FormattedText formattedText;
            double yDisplayPosition;
            double tickLength;
            double textXScale;
            double fontSize;
            double offset;
            Geometry previousTextGeometry;

            // The BED row baseline sits 1.5 reference heights above rYShift.
            yDisplayPosition = rYShift - 1.5 * RefMapHeight;
            // Tick length depends on the spacing left by the ruler: half a reference height above
            // a spacing of 250,000, and 2.5 heights otherwise.
            tickLength = majorTickSpacing > 250000 ? 0.5 * RefMapHeight : 2.5 * RefMapHeight;
            fontSize = FontSize * 0.75;
            

            double yOffset = RefMapHeight / 4;

            textXScale = TextXScale;

            List<BEDModel> relevantModels = new List<BEDModel>();

            foreach (BEDMap bedMap in BedMaps)
            {
                relevantModels.AddRange(bedMap.BedModels.Where(l => l.ChromId == mVM.Map.CMapId));
            }

            // Stops when no BED model belongs to this map.
            if (relevantModels.Count() == 0)
            {
                return;
            }

            var models = relevantModels.OrderBy(b => b.ChromeStart).ToArray();

            // Positional arguments map as follows: this yOffset fills DrawBedModel's tickLength,
            // and this tickLength fills its yOffset. The first model's tick therefore spans plus
            // or minus yOffset, and its name sits tickLength above the baseline.
            offset = DrawBedModel(dc, xDisplayPosition, models[0], yDisplayPosition, yOffset, textXScale, fontSize, tickLength, out previousTextGeometry);


            if (models.Count() == 1)
            {
                return;
            }

            for (int i = 1; i < models.Count(); i++)
            {
                BEDModel bedModel = models[i];
                // Centre x of the interval. These x values are not mirrored by orientation.
                double localX = xDisplayPosition + (bedModel.ChromeStart + bedModel.ChromeEnd) / 2 * PixelsPerBase;

                // Alpha 153 is 60% of 255. This matches DrawBedModel, so all names share one
                // translucency.
                Color color = Color.FromArgb(Convert.ToByte(153), (byte)bedModel.ColorR, (byte)bedModel.ColorG, (byte)bedModel.ColorB);
                SolidColorBrush brush = new SolidColorBrush(color);

                formattedText = new FormattedText(
                    bedModel.Name,
                    System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface("Arial"),
                    fontSize,
                    brush);

                Geometry textGeometry = formattedText.BuildGeometry(new Point(0, 0));

                // Half the first model's pen width, which sets the later ticks apart from the
                // first.
                Pen pen = new Pen(brush, legibleFactor * thickPenSize / 2 * textXScale);
                pen.Freeze();

                dc.DrawLine(pen, new Point(localX, yDisplayPosition + yOffset), new Point(localX, yDisplayPosition - yOffset));

                // only draw the name when it doesn't overlap the previously drawn one
                if (offset + previousTextGeometry.Bounds.Height / 2 * textXScale <= localX - textGeometry.Bounds.Height / 2 * textXScale)
                {
                    MapViewModel.RotateScaleTranslate(dc, textXScale, 1.0, textGeometry, localX, yDisplayPosition - tickLength, PenSize, brush, -90);
                    // These are updated only when a name is drawn, so a skipped name never blocks
                    // later ones.
                    offset = localX;
                    previousTextGeometry = textGeometry;
                }
            }
        }

        /// <summary>
        /// Draws a BEDModel and the name above it
        /// </summary>
        /// <param name="dc">The <see cref="DrawingContext"/></param>
        /// <param name="xShift">How much to shift the BEDModel</param>
        /// <param name="bedModel">The <see cref="BEDModel"/></param>
        /// <param name="yPosition">yDisplay for whatever map it is!</param>
        /// <param name="tickLength">The length of the tick</param>
        /// <param name="textXScale">The X Scale</param>
        /// <param name="fontSize">The font size of the name</param>
        /// <param name="yOffset">How far above yPosition the name is drawn</param>
        /// <param name="textGeometry">The geometry of the drawn name</param>
        /// <returns>The x position of the model's center</returns>
        private double DrawBedModel(DrawingContext dc, double xShift, BEDModel bedModel, double yPosition, double tickLength, double textXScale, double fontSize, double yOffset, out Geometry textGeometry)
        {
            double localX;
            Color color;

            // a translucent color so that a person may overlap won't be uncomfortable, we will have to make it
            // so that the legend matches.
            color = Color.FromArgb(Convert.ToByte(153), (byte)bedModel.ColorR, (byte)bedModel.ColorG, (byte)bedModel.ColorB);


            SolidColorBrush brush = new SolidColorBrush(color);
            // Full-width pen. Later models in DrawBedNames use half this width.
            Pen pen = new Pen(brush, legibleFactor * thickPenSize * textXScale);
            pen.Freeze();


            // Centre is the midpoint of ChromeStart and ChromeEnd, shifted by xShift.
            localX = xShift + (bedModel.ChromeStart + bedModel.ChromeEnd) / 2 * PixelsPerBase;

            // Draw a thick tick at the center of the model
            dc.DrawLine(
                pen,
                new Point(localX, yPosition + tickLength),
                new Point(localX, yPosition - tickLength));

            FormattedText formattedText = new FormattedText(
                    bedModel.Name,
                    System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface("Arial"),
                    fontSize,
                    brush);

            // Draw the text, rotated by -90 degrees
            textGeometry = formattedText.BuildGeometry(new Point(0, 0));

            // The name uses the same brush as the tick, so each label matches its model's colour.
            MapViewModel.RotateScaleTranslate(dc, textXScale, 1.0, textGeometry, localX, yPosition - yOffset, PenSize, brush, -90);
            return localX;
        }


        #endregion


        #region coverage
        /// <summary>
        /// Draws a filled coverage profile as one closed path. It runs from the baseline up through
        /// a point per label, with heights scaled against CMap.MaxCoverage, then back to the
        /// baseline.
        /// </summary>
        private void DrawCoverage(DrawingContext dc, MapViewModel mVM)
        {
            if (mVM == null) { return; }

            // Coverage equal to MaxCoverage rises 2 * height above the baseline. With a height of
            // 20, half the maximum gives y = displayY + 20 - 0.5 * 40 = displayY.
            float normalizeCoverage = CMap.MaxCoverage;

            double height = mVM.QryRefType == QueryReferenceType.Reference ? RefMapHeight / 2 : QryMapHeight / 2;  // y-ycoordinate for trace

            var displayX = mVM.XDisplayPosition;
            // Both reference and query traces use rYShift for y.
            var displayY = rYShift;

            IOrderedEnumerable<Label> localLabels;

            // order the labels by its labelId
            if (mVM.QryRefType == QueryReferenceType.Reference)
            {
                // Labels are ordered by LabelId, ascending for "+" maps and descending otherwise,
                // together with the mirrored x positions.
                localLabels = mVM.Orientation == "+" ? from l in mVM.Map.ImmutableLabels
                                                       orderby l.LabelId ascending
                                                       select l
                                                      :
                                                       from l in mVM.Map.ImmutableLabels
                                                       orderby l.LabelId descending
                                                       select l;
            }
            else
            {
                localLabels = mVM.Orientation == "+" ? from l in mVM.Map.MutableLabels
                                                       orderby l.LabelId ascending
                                                       select l
                                                       :
                                                       from l in mVM.Map.MutableLabels
                                                       orderby l.LabelId descending
                                                       select l;
            }

            List<Label> labels = localLabels.ToList();
            // With no labels there is no first point, so nothing is drawn.
            if (labels.Count == 0) { return; }

            double lastTracePosition = mVM.Orientation == "+" ? displayX + labels.FirstOrDefault().RelPosition * PixelsPerBase : displayX + (mVM.Map.Length - labels.FirstOrDefault().RelPosition) * PixelsPerBase;
            //The start of the coverage bar graph

            StringBuilder geo = new StringBuilder();

            double tracePosition = lastTracePosition;
            float coverage = 0;

            // The colour string is parsed on each call. The same brush fills the shape and strokes
            // its edge.
            SolidColorBrush brush = new SolidColorBrush { Color = (Color)ColorConverter.ConvertFromString("#3333FF") };

            //Creat the start point.
            geo = new StringBuilder();
            // The path begins with a vertical line from the baseline to the first label's height,
            // so the fill has a left wall.
            geo.Append(FormattableString.Invariant($"M {lastTracePosition},{displayY + height} L {lastTracePosition},{displayY + height - (labels[0].Coverage / normalizeCoverage) * 2 * height}"));

            // append every segment, the top points of the trace

            for (int i = 1; i < labels.Count(); i++)
            {
                Label l = labels[i];


                // Same mirroring rule as the label ticks, so peaks line up with the drawn labels.
                tracePosition = mVM.Orientation == "+" ? displayX + l.RelPosition * PixelsPerBase : displayX + (mVM.Map.Length - l.RelPosition) * PixelsPerBase;
                coverage = l.Coverage / normalizeCoverage;

                geo.Append(FormattableString.Invariant($" L {tracePosition},{displayY + height - coverage * 2 * height}"));
            }

            // The path drops back to the baseline at the last label and closes, so the fill sits
            // under the trace. With a single label, tracePosition is that label's x.
            geo.Append(FormattableString.Invariant($" L {tracePosition},{displayY + height} Z"));

            Pen pen = new Pen(brush, 1 * PenSize);
            pen.Freeze();

            // Geometry.Parse reads the invariant-formatted string; the brush fills the closed area
            // and the pen outlines it.
            dc.DrawGeometry(brush, pen, Geometry.Parse(geo.ToString()));
        }
        #endregion
    }
}
