/*
 * Settings of a map grid: whether it is drawn, its pen and approximate spacing, and whether labels
 * show, with their font and style.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
	using SymeLor.GeoMarketing.Shared;

	public struct MapGridDescription
	{
		public bool Active;
		public PenDescription Pen;
		public int ApproximateSpacing;
		public bool LabelActive;
		public FontDescription Font;
		public GridLabelStyle LabelStyle;		
	}
}
