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
		// Other versions' names of these values, which callers in this code use:
		ChangedPosition = SizeOrPositionChanged,
		ChangedSize = SizeOrPositionChanged,
		Parent = SizeOrPositionChanged,

		SizeOrPositionChanged = 1,
		Pen = PenChanged,
		PenChanged = 2,
		Brush = BrushChanged,
		BrushChanged = 4,
		Shadow = ShadowChanged,
		ShadowChanged = 8,
		Font = FontChanged,
		FontChanged = 16,
		Alignment = AlignmentChanged,
		AlignmentChanged = 32,
		Corners = RoundnessChanged,
		RoundnessChanged = 64,
		ChangedContent = DataChanged,
		Attributes = DataChanged,
		DataChanged = 128,
		Colors = TransparencyChanged,
		TransparencyChanged = 256,
		MapLayer = MapLayersChanged,
		RemovedMapLayer = MapLayersChanged,
		NewComposition = MapLayersChanged,
		MapLayersChanged = 512,
		MapItem = MapLayerOrderChanged,
		MapLayerOrderChanged = 1024,
		ProjectionMetaData = MapViewChanged,
		MapProjection = MapViewChanged,
		MapView = MapViewChanged,
		MapViewChanged = 2048,
		Bookmarks = MapBookmarksChanged,
		MapBookmarksChanged = 4096,
		MapGroups = MapLayerGroupsChanged,
		Children = MapLayerGroupsChanged,
		MapLayerGroupsChanged = 8192,
		NorthArrowElement = NorthArrowChanged,
		AdditionalAttributes = NorthArrowChanged,
		NorthArrowChanged = 16384,
		MapScaleElement = MapScaleChanged,
		AdditionalAttributes2 = MapScaleChanged,
		MapScaleChanged = 32768,
		Map_UnRegistered = LinkChanged,
		Map_Removed = LinkChanged,
		LayerSettings = LinkChanged,
		Properties_Layer = LinkChanged,
		PageLinkColumn = LinkChanged,
		LinkChanged = 65536,
		Grid = GridChanged,
		GridChanged = 131072,
		MapGroup = MapMixinsChanged,
		MapMixins = MapMixinsChanged,
		MapMixinsChanged = 262144,
		MapDetail = MapScaleFactorChanged,
		ScaleFactor = MapScaleFactorChanged,
		MapScaleFactorChanged = 524288,
		ZoomRect = MapZoomRectChanged,
		MapZoomRectChanged = 1048576,
		AreaOfInterest = LayoutChartOrTableContentChanged,
		Properties_Content = LayoutChartOrTableContentChanged,
		TableContent = LayoutChartOrTableContentChanged,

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
