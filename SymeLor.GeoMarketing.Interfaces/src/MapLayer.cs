using System;
using System.Data.Common;

namespace SymeLor.GeoMarketing.Interfaces
{
	/// <summary>
	/// specifies what has changed for the MapLayerChanged event
	/// </summary>
	[Flags]
	public enum MapLayerChangeTypes
	{
		/// <summary>
		/// only the MemberColumn has been given, so we don't know what changed, all flags can be true
		/// </summary>
		Unspecified						= -1,
		/// <summary>
		/// nothing has changed, i.e. true and visible flags are set for all flags
		/// </summary>
		Unchanged						= 0,
		// Other versions' names of these values, which callers in this code use:
		Visibility = VisibilityChanged,

		/// <summary>
		/// layer has become visible or invisible
		/// </summary>
		VisibilityChanged				= 1 << 0,
		ObjectVisibility = ObjectVisibilityChanged,
		/// <summary>
		/// one of the object map items has changed visibility
		/// </summary>
		ObjectVisibilityChanged			= 1 << 1,
		RendererSettings = RenderersChanged,
		Renderers = RenderersChanged,
		AttachedRenderers = RenderersChanged,
		/// <summary>
		/// HistogrammFormats: one or more of the renderers have changed
		/// </summary>
		RenderersChanged				= 1 << 2,
		/// <summary>
		/// FontFormat or ContourFormat: color, line length or width have changed
		/// </summary>
		FormatChanged					= 1 << 3,
		VisibilityBounds = VisibilityBoundsChanged,
		/// <summary>
		/// LabelItem, ObjectMapItem or ChartMapItem: minimum or maximum visibilities were bounded (not scales)
		/// </summary>
		VisibilityBoundsChanged			= 1 << 4,
		/// <summary>
		/// HistogrammFormat: active renderer has changed
		/// </summary>
		ActiveRendererChanged			= 1 << 5,
		ActiveRenderer = ActiveRendererChanged,
		/// <summary>
		/// LabelItem: the quickinfo has changed
		/// </summary>
		QuickinfoChanged				= 1 << 6,
		Quickinfo = QuickinfoChanged,
	}

	/// <summary>
	/// callback to activate a waitcursor
	/// </summary>
	/// <param name="callback"></param>
	public delegate void MarshalDelegate(System.Threading.WaitCallback callback);

	/// <summary>
	/// used to specify what to render from a project for vector graphics export using ILayout::ExportVector
	/// </summary>
	public struct SVGLayerDescription
	{
		/// <summary>
		/// projekt layer key to export
		/// </summary>
		public int MapLayerKey;
		/// <summary>
		/// columns of the table to sum up
		/// </summary>
		public int[] UnfilteredColumnKeys;
		/// <summary>
		/// columns of the table to select
		/// </summary>
		public int[] FilteredColumnKeys;
		/// <summary>
		/// column of the table used to filter
		/// </summary>
		public int FilterColumnKey;
		/// <summary>
		/// make table sections for empty filter values
		/// </summary>
		public bool IncludeEmptyFilterValues;
	}
}
