/*
 * Serializable label placement made of visibility, position type, anchor point, angle and inner
 * and outer alignment.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
	using System;
	using System.Drawing;

	using SymeLor.GeoMarketing.Shared;

	[Serializable]
	public struct LabelPosition
	{
		public LabelVisibility Visibility;
		public LabelPositionType PositionType;
		public Point LabelAnchor;
		public float Angle;
		public ContentAlignment OuterAlignment;
		public ContentAlignment InnerAlignment;

		/// <summary>
		/// Each flag has its own bit, so flags combine with |; All sets every bit, and LabelAnchor
		/// has no flag of its own.
		/// </summary>
		[Serializable, Flags]
		public enum UpdateFlags : int
		{
			None = 0,
			Visibility = 1,
			PositionType = 2,
			OuterAlignment = 4,
			Angle = 8,
			InnerAlignment = 16,
			All = ~0
		}
	}
}
