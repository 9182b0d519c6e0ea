using System;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// specifies what to update 
	/// </summary>
	[Serializable]
	[Flags]
	public enum FontUpdateType12
	{
		/// <summary>
		/// Composite members are unions of the single bits, for example FontStyle is 30, which is
		/// 2+4+8+16, FontFace is 31, which adds FontFamily, and Color is 192, which is 64+128.
		/// </summary>
		None = 0,
		FontFamily = 1,
		Bold = 2,
		Italic = 4,
		Underline = 8,
		Strikeout = 16,
		FontStyle = 30,
		FontFace = 31,
		Size = 32,
		ForeColor = 64,
		BackColor = 128,
		Color = 192,
		Effect = 256,
		/// <summary>
		/// All is -1 so that every bit is set, which also covers any flags added later.
		/// </summary>
		All = -1
	};

	/// <summary>
	/// Specifies the type of the ArrowHeads.
	/// </summary>
	[Serializable]
	public enum ArrowType
	{
		/// <summary>
		/// No arrow head.
		/// </summary>
		None,

		/// <summary>
		/// A circle.
		/// </summary>
		Circle,

		/// <summary>
		/// A squares.
		/// </summary>
		Square,

		/// <summary>
		/// A diamond.
		/// </summary>
		Diamond,

		/// <summary>
		/// A octagon.
		/// </summary>
		Octagon,

		/// <summary>
		/// A star.
		/// </summary>
		Star,

		/// <summary>
		/// A triangle arrow.
		/// </summary>
		TriangleArrow,

		/// <summary>
		/// A fancy arrow.
		/// </summary>
		FancyArrow,
        
		/// <summary>
		/// A "V" shaped arrow.
		/// </summary>
		VArrow
	};

}
