using System;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	/// <summary>
	/// specifies what has changed for the PagesChanged event
	/// </summary>
	[Flags]
	public enum PageChangeTypes
	{
		/// <summary>
		/// we don't know what changed, all flags can be true
		/// </summary>
		Unspecified			= -1,
		/// <summary>
		/// never used
		/// </summary>
		_Redraw				= -2,
		/// <summary>
		/// nothing has changed
		/// </summary>
		Unchanged			= 0,
		// Other versions' names of these values, which callers in this code use:
		Section = SizeChanged,
		Size = SizeChanged,

		/// <summary>
		/// a page has been moved (for the old page) or has changed zoom factor (for the new page), i.e. parts of the map that would change, if rendered on this map (scale and position matter, rendering to SVG does not)
		/// </summary>
		SizeChanged			= 1 << 0,
		Content = ChildrenChanged,
		Elements = ChildrenChanged,
		/// <summary>
		/// the page struture has changed (pages have been removed or replaced)
		/// </summary>
		ChildrenChanged		= 1 << 1,
	}

	/// <summary>
	/// callback invoked when parts of the layout need to be redrawn
	/// </summary>
	/// <param name="layoutClipBoxes">layout regions to redraw</param>
	public delegate void RedrawNeededHandler(RECTANGLE[] layoutClipBoxes);
}
