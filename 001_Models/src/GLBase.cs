/*
 * Abstract base holding the id, position, orientation, inversion, length, label set and row fields
 * that GLMap and its subclasses share.
 */
namespace Models
{
	public abstract class GLBase
	{
		public long Id { get; set; }
		public int CmapNumLines { get; set; }
		public Orientation Orientation { get; set; }
		public double NormalizedStartPosition { get; set; }
		public double NormalizedEndPosition { get; set; }
		public bool IsInverted { get; set; }
		public double LengthInBases { get; set; }
		public GLLabels GlLabels { get; set; }
		public int Row { get; set; }
	}
}
