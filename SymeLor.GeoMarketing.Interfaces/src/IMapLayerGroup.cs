using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	/// <summary>
	/// A map layer group can visibily contain several map layers.<para/>
	/// The effects of group visibility are reference based, i.e. you cannot put the same map layer into several different groups.
	/// It is not possible to nest group instances.
	/// </summary>
	[System.Obsolete("Use IMapItemGroup")]
	public interface IMapLayerGroup
	{
	  /// <summary>
	  /// Obsolete group model based on a contiguous range of map layer indexes.
	  /// </summary>
	  string Name { get; set; }
		/// <summary>
		/// Key of the group, independent of its index range.
		/// </summary>
		int Key { get; }

		/// <summary>
		/// Whether or not all of the map layers on this map are visible.
		/// </summary>
		bool AllHidden { get; }
		/// <summary>
		/// Mark all map layers on this group custom visible.
		/// </summary>
		void ShowAll();
		/// <summary>
		/// Mark all map layers on this group custom invisible.
		/// </summary>
		void HideAll();

		/// <summary>
		/// The number of map layers on this group.<para/>
		/// Set to -1 to make this group grow until the last element of the map.<para />
		/// Setting it to a negative value other than -1 is undefined and will likely result in corrupt data.
		/// </summary>
		[System.Obsolete("Use IMapItemGroup.AddLayer() and IMapItemGroup.RemoveItem()")]
		int MapLayerCount { get; set; }

		/// <summary>
		/// The index of the first map layer on this group.<para/>
		/// Setting a value that would effectively move the group out of the map bounds is undefined.
		/// </summary>
		[System.Obsolete("Use IMapItemGroup.AddLayer() and IMapItemGroup.RemoveItem()")]
		int StartIndex { get; set; }

		/// <summary>
		/// Delete this group and mark the map layers of this group not as custom visible.
		/// </summary>
		[System.Obsolete("Use IMapItemGroup.Ungroup()")]
		void RemoveGroup();
	}
}
