namespace SymeLor.GeoMarketing.Interfaces
{
	using System;

	/// <summary>
	/// These are bit flags running from 1 up to 2097152, which is bit 21.
	/// </summary>
	[Flags]
	public enum LayoutElementChangeTypes : int
	{
		/// <summary>
		/// Nothing of any relevance to users has changed, but some interim data like renderer
		/// caches or spatial indices, have changed.
		/// </summary>
		Unchanged = 0,

		SizeOrPositionChanged = 1,
		PenChanged = 2,
		BrushChanged = 4,
		ShadowChanged = 8,
		FontChanged = 16,
		AlignmentChanged = 32,
		RoundnessChanged = 64,
		DataChanged = 128,
		TransparencyChanged = 256,
		MapLayersChanged = 512,
		MapLayerOrderChanged = 1024,
		MapViewChanged = 2048,
		MapBookmarksChanged = 4096,
		MapLayerGroupsChanged = 8192,
		NorthArrowChanged = 16384,
		MapScaleChanged = 32768,
		LinkChanged = 65536,
		GridChanged = 131072,
		MapMixinsChanged = 262144,
		MapScaleFactorChanged = 524288,
		MapZoomRectChanged = 1048576,

    /// <summary>
    /// Signals changes in Chart/Table content - only a special case affecting TOCElements
    /// </summary>
		LayoutChartOrTableContentChanged = 2097152,

		/// <summary>
		/// Equal to -1, so every flag, including any added later, counts as set.
		/// </summary>
		Unspecified = ~0

	}
}
