using System;

namespace SymeLor.GeoMarketing.Interfaces
{
	/// <summary>
	/// specifies what changed on a parented change
	/// </summary>
	[Flags]
	public enum ProjectChangeTypes
	{
		// Other versions' names of these values, which callers in this code use:
		ProjectHeaderChanged = Unspecified,
		/// <summary>
		/// object will change in every way (unused)
		/// </summary>
		Unspecified				= -1,
		/// <summary>
		/// no changes at all
		/// </summary>
		Unchanged				= 0,
		ResourceForkedOrForkedRecursive = ChildrenChanged,
		MemberAddedOrRemoved = ChildrenChanged,
		MembersChanged = ChildrenChanged,
		Info = ChildrenChanged,
		Add = ChildrenChanged,
		Metadata = ChildrenChanged,
		FolderChange = ChildrenChanged,
		TOC = ChildrenChanged,
		Membership = ChildrenChanged,
		OperationFinished = ChildrenChanged,

		/// <summary>
		/// children folders or project objects have changed (i.e. a zoom has been added or removed)
		/// </summary>
		ChildrenChanged			= 1,
	}

	/// <summary>
	/// specifies what changed on a project folder
	/// </summary>
	[Flags]
	public enum ProjectFolderChangeTypes
	{
		/// <summary>
		/// object will change in every way (unused)
		/// </summary>
		Unspecified			= -1,
		/// <summary>
		/// no changes at all
		/// </summary>
		Unchanged			= 0,
		// Other versions' names of these values, which callers in this code use:
		ChangedParent = ParentChanged,
		
		/// <summary>
		/// parent folder has changed
		/// </summary>
		ParentChanged		= 1,
		ChangedName = NameChanged,
		/// <summary>
		/// folder has been renamed
		/// </summary>
		NameChanged			= 2,
	}
}
