/*
 * A map with row, id, hash, colour and layout fields plus its molecules and level-1 and level-2
 * match groups; the colour helpers turn the ColorRgb text into a Color and choose light or plain
 * shades for the two background ends from the orientation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using NetJSON;
using Utility;

namespace Models
{
	public class GLMap : GLBase
	{
		public int RowId { get; set; }
		public int GlobalId { get; set; }
		public MapType Type { get; set; }
		public byte[] HashMD5 { get; set; }
		public string ColorRgb { get; set; }
		public double GL_XOffsetCenteringPosition { get; set; }
	    public double GL_ScaleFactor { get; set; }
		public List<GLMolecule> GLMolecules { get; set; }
		public Bed Bed { get; set; }

		public GLMatchGroup[] Level1MatchGroups { get; set; }
		/// <summary>
		/// A public field with its own initialiser, unlike the two array properties that the
		/// constructor sets to empty arrays.
		/// </summary>
		public List<GLMatchGroup> Level1MatchGroupsTemp = new List<GLMatchGroup>();
		public GLMatchGroup[] Level2MatchGroups { get; set; }

		public GLMap()
		{
			GLMolecules = new List<GLMolecule> {new GLMolecule()};
			Level1MatchGroups = new GLMatchGroup[0];
			Level2MatchGroups = new GLMatchGroup[0];
		}

		public Color GetColor()
		{
			Color color;
			if (string.IsNullOrEmpty(ColorRgb))
			{
				// With no ColorRgb a new random colour with alpha 76 comes back on every call;
				// Random.Next(255) yields 0 to 254 per channel.
				var random = new Random();
				color = Color.FromArgb(76, (byte)random.Next(255), (byte)random.Next(255), (byte)random.Next(255));
			}
			else
			{
				// Expects four comma-separated integers read in order as alpha, red, green and
				// blue, such as "255,10,20,30"; fewer than four parts or any non-number throws.
				var col = ColorRgb.Split(',');
				color = Color.FromArgb((byte)int.Parse(col[0]), (byte)int.Parse(col[1]), (byte)int.Parse(col[2]), (byte)int.Parse(col[3]));
			}
			return color;
		}

		public Color GetBackgroundColorBegin()
		{
			// Forward maps begin light and end plain, and any other orientation swaps the two;
			// without ColorRgb, Begin and End each call GetColor and so get unrelated random
			// colours.
			if (Orientation != Orientation.Forward)
				return GetColor();

			return StringHelper.LightColor(GetColor());
		}

		public Color GetBackgroundColorEnd()
		{
			if (Orientation != Orientation.Forward)
				return StringHelper.LightColor(GetColor());

			return GetColor();
		}

    }
}
