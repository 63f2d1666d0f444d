/*
 * Connects two maps by global id through GLMatchPairs, with an orientation and a confidence, and
 * can save itself as JSON.
 */
using System.IO;
using NetJSON;

namespace Models
{
	public class GLMatchGroup
	{
		public long StartMapGlobalId { get; set; }
		public long EndMapGlobalId { get; set; }
		public GLMatchPairs GLMatchPairs { get; set; }
		public Orientation Orientation { get; set; }
		public float Confidence { get; set; }

		public void Save(string filename)
		{
			using (var writer = File.CreateText(filename))
			{
				NetJSON.NetJSON.Serialize(this, writer);
			}
		}
	}

	public class GLMatchPairs
	{
		public int[] Starts { get; set; }
		public int[] Ends { get; set; }

		/// <summary>
		/// Counts by Starts alone and throws when Starts is null; Ends is not checked.
		/// </summary>
		public int Count()
		{
			return Starts.Length;
		}
	}
}
