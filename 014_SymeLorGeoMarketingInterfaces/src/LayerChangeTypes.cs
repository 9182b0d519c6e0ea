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

	  ParentChanged = 1, 
	  NameChanged = 2, 
	  ColumnsChanged = 4, 
	  ColumnOrderChanged = 8, 
	  SegmentationChanged = 16, 
	  DefaultProjectionChanged = 32, 
	  DefaultRenderersChanged = 64, 
	  DataChanged = 128, 
	  RowsChanged = 256,
	  SortOrderChanged = 512, 
	  IDColumnChanged = 1024, 
	  VisibilityBoundsChanged = 2048, 
	  /// <summary>
	  /// Unspecified sets every bit, so a test on any single flag succeeds against it.
	  /// </summary>
	  GeoObjectsChanged = 4096, 
	  DistrictLocksChanged = 8192, 
	  ObjectVisibilityChanged = 16384, 
	  MetadataChanged = 32768,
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
