/*
 * A GLInDel with a second query map id and breakpoint match pairs.
 */
namespace Models
{
	public class GLInversion : GLInDel
	{
		public long QryMap2GlobalId { get; set; }
		public GLMatchPairs BreakpointEdges { get; set; }
	}
}
