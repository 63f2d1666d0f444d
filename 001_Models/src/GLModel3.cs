/*
 * Top-level model holding anchors and tracks of queries; one counter issues global ids to anchors
 * and queries alike and another issues SV ids, MaxLengthInBases tracks the longest map, and Save
 * stamps the current version before writing JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Models
{
	public class GLModel3
	{
		public const float CurrentJsonFileVersion = 2.6f;
		public float Version { get; set; }
		public bool IsHuman { get; set; }
		public double MaxLengthInBases { get; set; }

		public List<GLAnchor> GLAnchors { get; set; }
		public List<Track> Tracks { get; set; }

		/// <summary>
		/// Shared by AddAnchor and AddQuery, so no anchor and query share an id; both counters are
		/// pre-incremented, so the first id is 1.
		/// </summary>
		int _mapGlobalId;
		int _svGlobalId;

		public GLModel3()
		{
			GLAnchors = new List<GLAnchor>();
			Tracks = new List<Track>();
		}

		public void AddAnchor(GLAnchor anchor)
		{
			anchor.GlobalId = ++_mapGlobalId;
			GLAnchors.Add(anchor);
			// Recomputed from anchors alone, so it replaces whatever value AddQuery set before.
			MaxLengthInBases = GLAnchors.Max(item => item.LengthInBases);
		}

		public int GetNewQueryRowId(Track track)
		{
			// An empty track gets row 1, otherwise one past the highest RowId: rows 1, 2 and 5
			// give 6.
			if (!track.GLQueries.Any())
				return 1;
			return track.GLQueries.Max(item => item.RowId) + 1;
		}

		public void AddQuery(GLMap map, Track track)
		{
			map.GlobalId = ++_mapGlobalId;
			track.GLQueries.Add(map);
			// Raised to this query's length when longer; a larger value set by anchors or other
			// tracks is kept.
			MaxLengthInBases = Math.Max(MaxLengthInBases, map.LengthInBases);
		}

		public int GetNextSvGlobalId()
		{
			return ++_svGlobalId;
		}

		public void Save(string filename)
		{
			using (var writer = File.CreateText(filename))
			{
				// Set at save time, so the written Version always equals CurrentJsonFileVersion
				// whatever value the object held before.
				Version = CurrentJsonFileVersion;
				NetJSON.NetJSON.Serialize(this, writer);
			}
		}
	}
}
