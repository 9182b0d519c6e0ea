/*
 * Serializable arrow end styles: none, four marker shapes, a star, and three arrowheads.
 */
using System;

namespace SymeLor.GeoMarketing.Shared
{
	[Serializable]
	public enum ArrowStyle
	{
		None,
		Circle,
		Square,
		Diamond,
		Octagon,
		Star,
		TriangleArrow,
		FancyArrow,
        VArrow,
	}
}
