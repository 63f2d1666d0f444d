/*
 * Holds one BED interval with its optional score, strand and colour string, and turns that colour
 * string into a WPF colour for drawing.
 */
using System;
using System.Windows.Media;

namespace Models
{
    public class BEDModel
    {
        public long ChromId;
        public int Score;
        public string Strand;
        public long ThickStart;
        public long ThickEnd;
        public int BlockCount;
        public int BlockSizes;
        public int BlockStarts;
        public double QryId;

        public string Chrom { get; set; }
        public long ChromeStart { get; set; }
        public long ChromeEnd { get; set; }
        public string Name { get; set; }
        public string ItemRgb { get; set; }

        /// <summary>
        /// Inclusive length: start 100 and end 199 give 100. The setter discards any value
        /// assigned.
        /// </summary>
        public long Size
        {
            get { return (ChromeEnd- ChromeStart + 1); }
            set { }
        }

        /// <summary>
        /// A per-instance generator and cached channels keep the fallback random colour the same
        /// across calls on one record.
        /// </summary>
        private readonly Random randomGen = new Random();
        private byte[] randomRgb;

        /// <summary>
        /// Returns a random colour with alpha 76 when no colour string is set, or it is "0", drawn
        /// once per instance.
        /// </summary>
        public Color GetColor()
        {
            // A colour string is parsed as "r,g,b" or "r,g,b,a". A non-empty fourth field is the
            // alpha; otherwise alpha is 76, so "255,0,0" yields A=76, R=255. Each field is parsed
            // as an int and cast to byte, which keeps only its low byte, so 256 becomes 0.
            Color color;
            if (string.IsNullOrEmpty(ItemRgb) || ItemRgb == "0")
            {
                randomRgb = randomRgb ?? new[] { (byte) randomGen.Next(255), (byte) randomGen.Next(255), (byte) randomGen.Next(255) };
                color = Color.FromArgb(76, randomRgb[0], randomRgb[1], randomRgb[2]);
            }
            else
                color
                    = ItemRgb.Split(',').Length > 3 && ItemRgb.Split(',')[3] != string.Empty
                        ? Color.FromArgb((byte) int.Parse(ItemRgb.Split(',')[3]), (byte) int.Parse(ItemRgb.Split(',')[0]),
                            (byte) int.Parse(ItemRgb.Split(',')[1]), (byte) int.Parse(ItemRgb.Split(',')[2]))
                        : Color.FromArgb(76, (byte) int.Parse(ItemRgb.Split(',')[0]),
                            (byte) int.Parse(ItemRgb.Split(',')[1]), (byte) int.Parse(ItemRgb.Split(',')[2]));
            return color;
        }

        /// <summary>
        /// Each colour property calls GetColor again; with no colour string they share one
        /// random colour.
        /// </summary>
        public int ColorA
        {
            get
            {
                var color = GetColor();
                return color.A;
            }
        }

        public int ColorR
        {
            get
            {
                var color = GetColor();
                return color.R;
            }
        }

        public int ColorG
        {
            get
            {
                var color = GetColor();
                return color.G;
            }
        }

        public int ColorB
        {
            get
            {
                var color = GetColor();
                return color.B;
            }
        }

        /// <summary>
        /// Exchanges start and end. BEDMap calls it when a row lists them in reverse order.
        /// </summary>
        public void SwapStartEnd()
        {
            var tmp = ChromeEnd;
            ChromeEnd = ChromeStart;
            ChromeStart = tmp;
        }
    }
}
