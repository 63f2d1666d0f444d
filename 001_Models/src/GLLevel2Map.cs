/*
 * Holds an id, molecules and level-2 match groups, and writes itself as JSON to a file named from
 * the xmap file's MD5 hash, the stretch settings and the anchor and query ids.
 */
using System.Collections.Generic;
using System.IO;
using NetJSON;
using Utility;

namespace Models
{
	public class GLLevel2Map
	{
		public long Id { get; set; }
		public List<GLMolecule> GLMolecules { get; set; }
		public GLMatchGroup[] Level2MatchGroups { get; set; }

		public GLLevel2Map()
		{
			// Starts with one default molecule rather than an empty list, and an empty array
			// rather than null for the groups.
			GLMolecules = new List<GLMolecule> {new GLMolecule()};
			Level2MatchGroups = new GLMatchGroup[0];
		}

		public void Serialize(string xmap, StretchMatches stretchMatches, StretchMatchgroups stretchMatchgroups, int anchorId, long qryId, string jsonDir)
		{
			var hashMd5Filename = Crypto.GetMD5HashFromFile(xmap);

			// Suffixes appear only when an option is Off; with both Off, anchor 3 and query 7 the
			// name is the hash, "_sm__smg_", the MapType.Anchor text, 3, "_", the MapType.Query
			// text, 7, then ".json".
			var stretchMatchesAppend = (stretchMatches == StretchMatches.Off) ? "_sm_" : "";
			var stretchMatchGroupsAppend = (stretchMatchgroups == StretchMatchgroups.Off) ? "_smg" : "";

			var jsonFile = Path.Combine(jsonDir, hashMd5Filename + stretchMatchesAppend + stretchMatchGroupsAppend + "_" + MapType.Anchor + anchorId + "_" + MapType.Query + qryId + ".json");

			Save(jsonFile);
		}

		public void Save(string filename)
		{
			using (var writer = File.CreateText(filename))
			{
				NetJSON.NetJSON.Serialize(this, writer);
			}
		}

	}
}
