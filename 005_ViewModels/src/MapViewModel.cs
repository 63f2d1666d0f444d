/*
 * Holds one map's display state (position, row, scale, orientation) with its variant and
 * match-group intervals grouped by type or id, and supplies static WPF helpers that draw the ruler
 * and labels. ComputeRulerText turns a base position into a megabase label, and TextOptimized uses
 * it to measure two neighbouring labels and nudge the tick spacing. The ScaleTranslate family
 * pushes transforms onto a DrawingContext, draws a geometry and pops them again, so the context is
 * left as it was.
 */
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Globalization;
using Models;

namespace ViewModels {
    public class MapViewModel {
        #region Members
        public Map Map;
        public string Orientation;
        public QueryReferenceType QryRefType;
        public double XDisplayPosition;
        public double YDisplayPosition;
        public int Row;
        public double XScaleFactor;
        /// <summary>
        /// The three dictionaries start empty so callers can add intervals without a null check;
        /// each key maps to its own list.
        /// </summary>
        public Dictionary<AssemblyVariantType, List<IntervalViewModel>> AssemblyVariants = new Dictionary<AssemblyVariantType, List<IntervalViewModel>>();
        public Dictionary<StructVariantType, List<IntervalViewModel>> StructVariants = new Dictionary<StructVariantType, List<IntervalViewModel>>();
        public Dictionary<long, List<IntervalViewModel>> Matchgroups = new Dictionary<long, List<IntervalViewModel>>();
        #endregion

        public MapViewModel(Map map) {
            this.Map = map;
        }
        #region Static ruler helpers

        /// <summary>
        /// Formats the specified double into a string used to render the chromosome ruler.
        /// </summary>
        /// <param name="relPos">The position</param>
        public static string ComputeRulerText(double relPos) {
            // For non-negative input this is zero only for a whole number of megabases: 2,000,000
            // gives 20 - 2*10 = 0, while 2,500,000 gives 25 - 20 = 5.
            if ((relPos / 100000 - (int)(relPos / 1000000) * 10) <= 0) {

                // Whole megabases print with no decimals: 2,000,000 becomes "2M", and zero prints
                // as "0" with no suffix.
                double val = (relPos / 1000000);
                return val.ToString("N0", CultureInfo.InvariantCulture)
                       + (relPos == 0 ? "" : "M");
            } else {
                // Rounding to three decimals and parsing back drops trailing zeros: 2,500,000
                // gives "2.500", then 2.5, then "2.5M"; 1,000 gives "0.001M".
                return double.Parse((relPos / 1000000).ToString("N3", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)
                       + (relPos == 0 ? "" : "M");
            }
        }
        /// <summary>
        /// Checks whether the labels at ticks numTicks-1 and numTicks fit at the current spacing
        /// and adjusts tickSpacing in place: it is doubled when the labels collide and halved when
        /// the gap is too wide. It returns true only when neither change happened.
        /// </summary>
        public static bool TextOptimized(MapViewModel mVM, double fontSize, double pixelsPerBase, double textXScale, ref double tickSpacing, int numTicks, double minMajorTickSpacing) {

            // Tick positions are in bases; multiplying by pixelsPerBase below gives screen x.
            double oneLess = (numTicks - 1) * tickSpacing;
            double oneMore = (numTicks) * tickSpacing;

            string oneLessText = ComputeRulerText(oneLess);
            string oneMoreText = ComputeRulerText(oneMore);


            // Label widths come from the real glyph geometry in Arial at fontSize, scaled by
            // textXScale, because character count alone does not give pixel width.
            FormattedText lessFormattedText = new FormattedText(oneLessText, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Arial"), fontSize, Brushes.DarkBlue);
            FormattedText moreFormattedText = new FormattedText(oneMoreText, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Arial"), fontSize, Brushes.DarkBlue);
            double oneLessPixel = oneLess * pixelsPerBase;
            double oneMorePixel = oneMore * pixelsPerBase;

            Geometry lessGeometry = lessFormattedText.BuildGeometry(new Point(0, 0));
            Geometry moreGeometry = moreFormattedText.BuildGeometry(new Point(0, 0));

            // Labels are centred on their ticks, so they collide when the left label's right half,
            // padded by 1.75, reaches past the right label's left half.
            bool overlap = (oneLessPixel + lessGeometry.Bounds.Width * textXScale * 1.75 / 2 > oneMorePixel - (moreGeometry.Bounds.Width * textXScale) / 2);
            tickSpacing = overlap ? tickSpacing * 2 : tickSpacing;
            // Measured from the same pixel positions as the overlap test, before any doubling: too
            // wide means the free space, with 1.5 padding on the left label, exceeds twice the
            // right label's width.
            bool overspaced = oneMorePixel - moreGeometry.Bounds.Width * textXScale / 2 - (oneLessPixel + lessGeometry.Bounds.Width * textXScale * 1.5 / 2) > 2 * moreGeometry.Bounds.Width * textXScale;
            // Spacing at or below the minimum is never halved further.
            if (tickSpacing <= minMajorTickSpacing) {
                overspaced = false;
            }
            tickSpacing = overspaced ? tickSpacing / 2 : tickSpacing;
            return !overlap && !overspaced;
        }

        /// <summary>
        /// Draws geometry scaled by textXScale and textYScale and moved to (xPosition, yPosition);
        /// with center, the scaled width is split around xPosition. The translate is pushed first,
        /// so the scale acts on the geometry before the move.
        /// </summary>
        public static void ScaleTranslate(DrawingContext dc, double textXScale, double textYScale, Geometry geometry, double xPosition, double yPosition, double penSize, bool reverseText, Brush brush = null, bool center = true) {
            var scale = new ScaleTransform(textXScale, textYScale);
            var trans = center ? new TranslateTransform(xPosition - (geometry.Bounds.Width * textXScale / 2), yPosition)
                               : new TranslateTransform(xPosition, yPosition);
            // A negative x scale mirrors the geometry to the left of its origin, so the centring
            // shift is added instead of subtracted to keep it centred on xPosition.
            if (reverseText) {
                scale = new ScaleTransform(-1 * textXScale, textYScale);
                trans = center ? new TranslateTransform(xPosition + (geometry.Bounds.Width * textXScale / 2), yPosition)
                               : new TranslateTransform(xPosition, yPosition);
            }
            // With no brush given, fill and outline are dark blue.
            if (brush == null)
                brush = darkBlueBrush;
            Pen pen = new Pen(brush, penSize);
            // Freezing makes the pen read-only, which lets WPF skip change tracking for it.
            pen.Freeze();
            // Each push is matched by a pop below, so the caller's transform stack is unchanged
            // afterwards.
            dc.PushTransform(trans);
            dc.PushTransform(scale);
            dc.DrawGeometry(brush, pen, geometry);
            dc.Pop();
            dc.Pop();
        }
        /// <summary>
        /// Same as ScaleTranslate, but the y shift subtracts the scaled geometry height so the text
        /// is lifted by its own height and sits above yPosition; fill and outline are always dark
        /// blue.
        /// </summary>
        public static void ScaleTranslateHeightAdjusted(DrawingContext dc, double textXScale, double textYScale, Geometry geometry, double xPosition, double yPosition, double penSize, bool reverseText, bool center = true) {
            var scale = new ScaleTransform(textXScale, textYScale);
            var trans = center ? new TranslateTransform(xPosition - (geometry.Bounds.Width * textXScale / 2), yPosition - (geometry.Bounds.Height * textYScale))
                               : new TranslateTransform(xPosition, yPosition - (geometry.Bounds.Height * textYScale));
            if (reverseText) {
                scale = new ScaleTransform(-1 * textXScale, textYScale);
                trans = center ? new TranslateTransform(xPosition + (geometry.Bounds.Width * textXScale / 2), yPosition - (geometry.Bounds.Height * textYScale))
                               : new TranslateTransform(xPosition, yPosition - (geometry.Bounds.Height * textYScale));
            }
            Pen pen = new Pen(darkBlueBrush, penSize);
            pen.Freeze();
            dc.PushTransform(trans);
            dc.PushTransform(scale);
            dc.DrawGeometry(darkBlueBrush, pen, geometry);
            dc.Pop();
            dc.Pop();
        }
        /// <summary>
        /// Rotates about (0, half the geometry height), by default -90 degrees, then scales and
        /// translates; after a quarter turn the text height runs horizontally, so subtracting half
        /// the scaled height centres it on xPosition.
        /// </summary>
        public static void RotateScaleTranslate(DrawingContext dc, double textXScale, double textYScale, Geometry geometry, double xPosition, double yPosition, double penSize, Brush brush, double angle = -90) {
            var rotation = new RotateTransform(angle, 0, geometry.Bounds.Height / 2);
            var scale = new ScaleTransform(textXScale, textYScale);
            var trans = new TranslateTransform(xPosition - (geometry.Bounds.Height * textXScale / 2), yPosition);
            Pen pen = new Pen(brush, penSize);
            pen.Freeze();
            dc.PushTransform(trans);
            dc.PushTransform(scale);
            dc.PushTransform(rotation);
            dc.DrawGeometry(brush, pen, geometry);
            dc.Pop();
            dc.Pop();
            dc.Pop();
        }
        /// <summary>
        /// Differs from RotateScaleTranslate in order: scaling happens before rotation, so
        /// textXScale stretches along the text rather than along the screen x axis, and no centring
        /// shift is applied.
        /// </summary>
        public static void ScaleRotateTranslate(DrawingContext dc, double textXScale, double textYScale, Geometry geometry, double xPosition, double yPosition, double penSize, Brush brush, double angle = -90) {
            var scale = new ScaleTransform(textXScale, textYScale);
            var rotation = new RotateTransform(angle, 0, geometry.Bounds.Height / 2);
            var trans = new TranslateTransform(xPosition, yPosition);

            Pen pen = new Pen(brush, penSize);
            pen.Freeze();
            dc.PushTransform(trans);
            dc.PushTransform(rotation);
            dc.PushTransform(scale);
            dc.DrawGeometry(brush, pen, geometry);
            dc.Pop();
            dc.Pop();
            dc.Pop();
        }

        /// <summary>
        /// Brushes.DarkBlue is a frozen shared brush, so one static reference serves every call.
        /// </summary>
        private static Brush darkBlueBrush = Brushes.DarkBlue;
        #endregion

    }
}
