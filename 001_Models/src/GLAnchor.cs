/*
 * A GLMap that additionally carries a list of track ids.
 */
using System.Collections.Generic;

namespace Models
{
	public class GLAnchor : GLMap
	{
		public List<int> TrackIds { get; set; }
	}
}
