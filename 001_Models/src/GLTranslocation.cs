/*
 * Ties a query map's label index range to start and end match lines on destination maps, plus its
 * SVModel; Save writes the object as JSON.
 */
using System.IO;
using NetJSON;

namespace Models
{
	public class GLTranslocation
	{
		public int SampleId { get; set; }
		public int SVGlobalId { get; set; }
		public int SmapId { get; set; }
		public int QryMapGlobalId { get; set; }
		public int QryLabelIndexStart { get; set; }
		public int QryLabelIndexEnd { get; set; }
		public GLMatchLine StartMatchLine { get; set; }
		public GLMatchLine EndMatchLine { get; set; }
		public SVModel SVModel { get; set; }

		public void Save(string filename)
		{
			using (var writer = File.CreateText(filename))
			{
				NetJSON.NetJSON.Serialize(this, writer);
			}
		}
	}

	/// <summary>
	/// Points at a destination map by global id and one label index on it.
	/// </summary>
	public class GLMatchLine
	{
		public long DestinationMapGlobalId { get; set; }
		public int DestinationLabelIndexEnd { get; set; }
	}
}
