using System.Collections.Generic;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	/// <summary>
	/// An item on a map either shows contents (map layers) or arranges other items (groups, mixins)
	/// </summary>
	public interface IMapItem
	{
		/// <summary>
		/// The map this item belongs to.
		/// </summary>
		IMap Map { get; }
		string Name { get;  }
		int Key { get; }

		/// <summary>
		/// Moves the item into a group at the given 0-based position inside it.
		/// </summary>
		void MoveTo(IMapItemGroup group, int position);
		IMapItemGroup Group { get; }

		/// <summary>
		/// Removes the item from its map.
		/// </summary>
		void Remove();

		bool Visible { get; set; }
	}

	/// <summary>
	/// A map item that holds and orders other items; nested groups are allowed.
	/// </summary>
	public interface IMapItemGroup : IMapItem
	{
		void SetName( string name );
		/// <summary>
		/// Dissolves the group and hands its items to the parent group.
		/// </summary>
		void Ungroup();

		IMapLayer AddLayer( ILayer layer, int position );
		IMapMixin AddMixin( string metadataKey, int position );
		IMapMixin AddMixin( string metadataKey, int position, bool suppressFitIn );
		IMapItemGroup CreateGroup( string name, int startPosition, int count );

		int ItemCount { get; }

		///<summary>Do not modify the contents of this list directly, use the functions at the IMap level to modify structure.<para/>
		/// The instances in the list are not necessarily of type IMapItemGroup and/or or IMapMixin, you will have to cast them appropriately depending on their actual type.</summary>
		IList<IMapItem> Items { get; }
		/// <summary>
		/// Reorders the items in the group on its own.
		/// </summary>
		void AutoOrder();
		void CloneContentsTo( IMapItemGroup destinationGroup );
	}
}
