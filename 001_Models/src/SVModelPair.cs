/*
 * Holds two SVModel values as Item1 and Item2, nothing more.
 */
namespace Models
{
	public class SVModelPair
	{
		public SVModel Item1 { get; set; } 
		public SVModel Item2 { get; set; }
	}
}
