/*
 * Holds one interval for display: its label ids, coordinates, colour and dash style, and a text
 * form for lists.
 */
using System.Globalization;
using System.Windows.Media;

using Utility;

namespace Models
{
    public class IntervalViewModel
    {
        public string Range { get; set; }

        public int StartLabelId;

        public int EndLabelId;

        public double StartCoordinate { get; set; }

        public double EndCoordinate { get; set; }

        public string ColorHex;

        public DashStyle DashStyle;

        private SolidColorBrush colorBrush;

        /// <summary>
        /// Built from ColorHex on first read and then cached, so once read, a later change to
        /// ColorHex is not picked up unless a brush is assigned.
        /// </summary>
        public SolidColorBrush ColorBrush
        {
            get
            {
                return colorBrush ?? (colorBrush = new SolidColorBrush() { Color = (Color)ColorConverter.ConvertFromString(ColorHex) });
            }
            set
            {
                colorBrush = value;
            }
        }

        /// <summary>
        /// Coordinates print with thousands separators and no decimals under the invariant culture,
        /// e.g. 1234567.6 becomes 1,234,568, then go to StringHelper.PadRight with width 40.
        /// </summary>
        public override string ToString()
        {
            return
                StringHelper.PadRight(
                    string.Format(
                        "[{0} - {1}]",
                        StartCoordinate.ToString("N0", CultureInfo.InvariantCulture),
                        EndCoordinate.ToString("N0", CultureInfo.InvariantCulture)),
                    40,
                    ' ');
        }
    }
}
