namespace SymeLor.GeoMarketing.Interfaces
{
  using System;

	/// <summary>
	/// These are bit flags that can be combined; each named value is a single power of two.
	/// </summary>
	[Flags]
	public enum LayerChangeTypes : int
	{
	  /// <summary>
	  /// Nothing of any relevance to users has changed, but some interim data like renderer
	  /// caches or spatial indices, have changed.
	  /// </summary>
	  Unchanged = 0,
	  // Other versions' names of these values, which callers in this code use:
	  FolderChanged = ParentChanged,

	  ParentChanged = 1, 
	  NameChanged = 2, 
	  Columns = ColumnsChanged,
	  ColumnsChanged = 4, 
	  ColumnOrder = ColumnOrderChanged,
	  ColumnOrderChanged = 8, 
	  Segmentation = SegmentationChanged,
	  SegmentationChanged = 16, 
	  Projection = DefaultProjectionChanged,
	  DefaultProjectionChanged = 32, 
	  Renderers = DefaultRenderersChanged,
	  DefaultRenderersChanged = 64, 
	  Column = DataChanged,
	  DataChanged = 128, 
	  Objects = RowsChanged,
	  RowsChanged = 256,
	  Sorting = SortOrderChanged,
	  SortOrderChanged = 512, 
	  Ids = IDColumnChanged,
	  IDColumnChanged = 1024, 
	  VisibilityBounds = VisibilityBoundsChanged,
	  VisibilityBoundsChanged = 2048, 
	  Geometry = GeoObjectsChanged,
	  /// <summary>
	  /// Unspecified sets every bit, so a test on any single flag succeeds against it.
	  /// </summary>
	  GeoObjectsChanged = 4096, 
	  DistrictLocks = DistrictLocksChanged,
	  DistrictLocksChanged = 8192, 
	  ObjectVisibility = ObjectVisibilityChanged,
	  ObjectVisibilityChanged = 16384, 
	  Metadata = MetadataChanged,
	  MetadataChanged = 32768,
	  OwnerColumnIsAggregate = OwnerStatusChanged,
	  OwnerStatusChanged = 65536,
	  /// <summary>
	  /// Changes of a user's own view of the layer, handed on to the user layer views.
	  /// </summary>
	  FullSizeChanged = 131072,
	  DefaultVisibilityChanged = 262144,
	  SelectedQuickinfoColumns = 524288,
	  SelectedLabelColumns = 1048576,

	  /// <summary>
	  /// Equal to -1, which means that every kind of change has to be assumed.
	  /// </summary>
	  Unspecified = ~0
	}
}
