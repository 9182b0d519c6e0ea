using System.Drawing;


namespace SymeLor.GeoMarketing.Shared
{
	/// <summary>
	/// LayoutLengthUnit
	/// </summary>
	public enum LayoutLengthUnit
	{
		/// <summary>Centimeter</summary>
		Centimeter = 16,
		/// <summary>Millimeter</summary>
		Millimeter = 17,
		/// <summary>Inch</summary>
		Inch = 18,
	}

	/// <summary>
	/// InternalLengthUnit
	/// </summary>
	public enum InternalLengthUnit
	{
		/// <summary>Point</summary>
		Point = 128,
		/// <summary>Layout unit</summary>
		LayoutUnit = 129,
	}
}
