/*
 * Option enums for polygon clipping and offsetting: the boolean operation, the fill rule, the
 * subject or clip role of a path, edge direction and side, and join and end styles.
 */
namespace ClipperLib
{
	public enum ClipType
	{
		ctIntersection,
		ctUnion,
		ctDifference,
		ctXor
	}

	internal enum Direction
	{
		dRightToLeft,
		dLeftToRight
	}

	internal enum EdgeSide
	{
		esLeft,
		esRight
	}

	public enum EndType
	{
		etClosedPolygon,
		etClosedLine,
		etOpenButt,
		etOpenSquare,
		etOpenRound
	}

	public enum JoinType
	{
		jtSquare,
		jtRound,
		jtMiter
	}

	public enum PolyFillType
	{
		pftEvenOdd,
		pftNonZero,
		pftPositive,
		pftNegative
	}

	public enum PolyType
	{
		ptSubject,
		ptClip
	}
}
