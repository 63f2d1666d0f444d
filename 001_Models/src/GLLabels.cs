/*
 * Keeps four per-label arrays; Count reports the length of NormalizedPositions alone, and copies
 * come either shallow or deep.
 */
using System;

namespace Models
{
	public class GLLabels
	{
		public double[] NormalizedPositions { get; set; }
		public double[] BasePositions { get; set; }

		public float[] Coverages { get; set; }

		public int[] ColorChannel { get; set; }

		public int Count()
		{
			// Throws when NormalizedPositions is null; the other arrays are never consulted.
			return NormalizedPositions.Length;
		}

		public GLLabels ShallowCopy()
		{
			// The copy shares the same array instances, so an element edited through one object
			// shows in the other.
			return (GLLabels) MemberwiseClone();
		}

		public GLLabels Clone()
		{
			// Each non-null array gets a fresh copy of the same length and null arrays stay null,
			// so later element edits on either object leave the other untouched.
			var clone = new GLLabels();

			if (NormalizedPositions != null)
			{
				clone.NormalizedPositions = new double[NormalizedPositions.Length];
				Array.Copy(NormalizedPositions, clone.NormalizedPositions, NormalizedPositions.Length);
			}

			if (BasePositions != null)
			{
				clone.BasePositions = new double[BasePositions.Length];
				Array.Copy(BasePositions, clone.BasePositions, BasePositions.Length);
			}

			if (Coverages != null)
			{
				clone.Coverages = new float[Coverages.Length];
				Array.Copy(Coverages, clone.Coverages, Coverages.Length);
			}

			if (ColorChannel != null)
			{
				clone.ColorChannel = new int[ColorChannel.Length];
				Array.Copy(ColorChannel, clone.ColorChannel, ColorChannel.Length);
			}

			return clone;
		}

	}

}
