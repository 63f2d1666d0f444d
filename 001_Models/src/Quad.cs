/*
 * Four label numbers, two on an anchor and two on a query.
 */
namespace Models
{
	public class Quad
	{
		public int QuadAnchorLabel1 { get; set; }
		public int QuadAnchorLabel2 { get; set; }
		public int QuadQryLabel1 { get; set; }
		public int QuadQryLabel2 { get; set; }
	}
}
