/*
 * Plain data holders for maps, labels, alignments, BED annotations and display tracks, plus the
 * little logic they carry. Positions live in parallel lists: MatchPairs pairs Starts with Ends by
 * index, and Bed keeps four lists whose entries at the same index describe one feature.
 * QueryBase.Reverse mirrors a map and its labels in place around a midpoint and returns that
 * midpoint, so a caller can flip related maps about the same axis. Molecule's Reverse also flips
 * its orientation flag. Track and GLMolecule start with empty collections rather than null.
 */
using System;
using System.Collections.Generic;

namespace Models
{
    #region MatchPairs
    public class MatchPairs
    {
        public List<int> Starts { get; set; }

        public List<int> Ends { get; set; }

        /// <summary>
        /// Counts by Starts alone; Ends is expected to hold the same number of entries.
        /// </summary>
        public int Count()
        {
            return Starts.Count;
        }


    }
    #endregion

    #region NormalizedLabels
    public class NormalizedLabels
    {
        public List<float> Positions { get; set; }

        public int Count()
        {
            return Positions.Count;
        }

    }
    #endregion

    #region Match
    public class VMatchGroup
    {
        public long StartMapId { get; set; }

        public long EndMapId { get; set; }

        public MatchPairs Matches { get; set; }

    }

    public class SMap : VMatchGroup
    {
        public string Type { get; set; }

    }
    #endregion

    #region Bed
    public class Bed
    {
        public Bed()
        {
            // All four lists start empty so entries can be added at once; Count reads only Name,
            // so callers must keep the four lists the same length.
            ChromeStart = new List<float>();
            ChromeEnd = new List<float>();
            Name = new List<string>();
            ItemRgb = new List<string>();
        }

        public List<float> ChromeStart { get; set; }

        public List<float> ChromeEnd { get; set; }

        public List<string> Name { get; set; }

        public List<string> ItemRgb { get; set; }

        public int Count()
        {
            return Name.Count;
        }

        /// <summary>
        /// Static and shared by every Bed instance, so successive calls draw different colours.
        /// </summary>
        private static readonly Random RandomGen = new Random();

        /// <summary>
        /// Returns a colour with alpha 76 for the feature at index. An ItemRgb entry such as
        /// "200,10,30" is split on commas and read as red, green, blue. An empty or null entry gets
        /// a random colour with each channel from 0 to 254, drawn anew on every call, so the same
        /// feature can change colour between calls.
        /// </summary>
        public System.Drawing.Color Rgb(int index)
        {
            System.Drawing.Color c;
            if (String.IsNullOrEmpty(ItemRgb[index]))
            {
                c = System.Drawing.Color.FromArgb(76, (byte)RandomGen.Next(255), (byte)RandomGen.Next(255), (byte)RandomGen.Next(255));
            }
            else
            {
                string[] x = ItemRgb[index].Split(',');
                c = System.Drawing.Color.FromArgb(76, (byte)int.Parse(x[0]), (byte)int.Parse(x[1]), (byte)int.Parse(x[2]));
            }
            return c;
        }


    }
    #endregion

    #region QueryBase

    public class QueryBase 
    {
        public long Id
        {
            get;
            set;
        }

        public int Row { get; set; }

        public bool ForwardOrientation { get; set; }

        public float NormalizedStartPosition
        {
            get;
            set;
        }

        public float NormalizedEndPosition
        {
            get;
            set;
        }

        public float LengthInBases
        {
            get;
            set;
        }

        public NormalizedLabels NormalizedLabels
        {
            get;
            set;
        }

        /// <summary>
        /// Mirrors the map in place: each position p becomes 2*midPoint - p. Example: start 10, end
        /// 30, no midPoint given: midPoint is 20 and the reference is 40, so start becomes 30, end
        /// becomes 10, and a label at 12 becomes 28. Start and end trade order, so after a flip
        /// start can exceed end. The returned midpoint lets the caller reverse other maps about the
        /// same line.
        /// </summary>
        public virtual float Reverse(float midPoint = float.MaxValue)
        {
            List<float> normalizedLabels = NormalizedLabels.Positions;
            int labelsCount = NormalizedLabels.Count();

            if (midPoint == float.MaxValue) // sentinal indicating default middle of current extent, centered on maps (but not labels)
            {
                midPoint = (NormalizedEndPosition - NormalizedStartPosition) / 2 + NormalizedStartPosition; //midpoint along map           
            }

            float reverseReference = 2 * midPoint;

            // Reverse like a mirror image through a vertical line

            NormalizedStartPosition = reverseReference - NormalizedStartPosition;
            NormalizedEndPosition = reverseReference - NormalizedEndPosition;

            for (int i = 0; i < labelsCount; i++)
            {
                // Label positions are written back into the same list object, so anyone holding
                // NormalizedLabels.Positions sees the flipped values.
                normalizedLabels[i] = reverseReference - normalizedLabels[i];
            }

            return midPoint;
        }
    }

    public class Molecule : QueryBase
    {
        public override float Reverse(float midPoint = float.MaxValue)
        {
            // Each call toggles the flag, so two reversals about the same midpoint restore both
            // orientation and positions.
            ForwardOrientation = !ForwardOrientation;
            return base.Reverse(midPoint);
        }
    }

    public class Query : QueryBase
    {
        public float XOffsetCenteringPosition { get; set; }

        public float ScaleFactor { get; set; }

        public List<Molecule> Molecules { get; set; }
    }
    #endregion

    #region Anchor
    public class Anchor
    {
        public long Id { get; set; }

        public float NormalizedStartPosition { get; set; }

        public float NormalizedEndPosition { get; set; }

        public double LengthInBases { get; set; }

        public NormalizedLabels NormalizedLabels { get; set; }

        public Bed Bed { get; set; }
    }
    #endregion

    #region GLMolecule
    public class GLMolecule : GLBase
    {
        public GLMolecule()
        {
            // Zero-length arrays rather than null, so code reading the labels of a new molecule
            // can loop over them without a null check.
            GlLabels = new GLLabels() { NormalizedPositions = new double[0], BasePositions = new double[0], Coverages = new float[0], ColorChannel = new int[0] };
        }
    }
    #endregion


    #region Track
    public class Track
    {
        public int TrackId { get; set; }

        public string LongName { get; set; }

        public List<GLMap> GLQueries { get; set; }

        public List<GLInDel> InDels { get; set; }

        public List<GLInversion> Inversions { get; set; }

        public List<GLTranslocation> Translocations { get; set; }

        public string Xmap2 { get; set; }

        /// <summary>
        /// Starts the query and variant lists empty; Xmap2 is left null.
        /// </summary>
        public Track()
        {
            GLQueries = new List<GLMap>();
            InDels = new List<GLInDel>();
            Inversions = new List<GLInversion>();
            Translocations = new List<GLTranslocation>();
        }
    }
    #endregion

}
