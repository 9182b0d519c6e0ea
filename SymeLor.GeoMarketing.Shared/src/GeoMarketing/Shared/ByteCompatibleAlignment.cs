/*
 * Nine alignments whose values add a vertical part (0, 4, 8) to a horizontal part (0, 1, 2), e.g.
 * TopLeft = 4 + 1 = 5.
 */
namespace SymeLor.GeoMarketing.Shared
{
	public enum ByteCompatibleAlignment
	{
		TopLeft			= 5,
		TopCenter		= 4,
		TopRight		= 6,
		MiddleLeft		= 1,
		MiddleCenter	= 0,
		MiddleRight		= 2,
		BottomLeft		= 9,
		BottomCenter	= 8,
		BottomRight		= 10
	}
}
