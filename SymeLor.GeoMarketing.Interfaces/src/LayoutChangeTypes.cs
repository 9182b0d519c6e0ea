namespace SymeLor.GeoMarketing.Interfaces
{
	using System;

	/// <summary>
	/// These are bit flags, so values can be combined with OR.
	/// </summary>
	[Flags]
	public enum LayoutChangeTypes : int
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
		ZOrder = ChildrenOrderChanged,
		ChildrenOrderChanged = 4,
		Metadata = MetadataChanged,
		MetadataChanged = 8,
		Pages = PagesChanged,
		PagesChanged = 16,
		Sections = SectionsChanged,
		SectionsChanged = 32,
		PreviewChanged = 64,

		/// <summary>
		/// Equal to -1, with every bit set, meaning the caller must assume that any kind of change
		/// happened.
		/// </summary>
		Unspecified = ~0
	}
}
