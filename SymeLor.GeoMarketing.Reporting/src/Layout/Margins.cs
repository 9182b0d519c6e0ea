namespace SymeLor.GeoMarketing.Reporting.Layout
{
	/// <summary>
	/// Page margins of a layout report in layout units (1/100 mm), in the order left, right, top,
	/// bottom.
	/// </summary>
	public class Margins : System.Drawing.Printing.Margins
	{
		public Margins(int left, int right, int top, int bottom)
			: base(left, right, top, bottom)
		{
		}
	}
}
