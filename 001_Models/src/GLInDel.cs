/*
 * Links an anchor map and a query map through a Quad and an SVModelPair; Save writes the whole
 * object to a file as JSON.
 */
using System.IO;
using NetJSON;

namespace Models
{
	public class GLInDel
	{
		public int SampleId { get; set; }
		public int SVGlobalId { get; set; }
		public long AnchorMapGlobalId { get; set; }
		public long QryMapGlobalId { get; set; }
		public Quad GLQuad { get; set; }
		public SVType Type { get; set; }
		public SVModelPair SVModelPair { get; set; }

		public void Save(string filename)
		{
			// File.CreateText replaces an existing file, and the using block closes it once
			// serialising ends.
			using (var writer = File.CreateText(filename))
			{
				NetJSON.NetJSON.Serialize(this, writer);
			}
		}
	}
}
