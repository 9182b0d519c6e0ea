/*
 * Exposes a map tile to a property grid with a read-only name and a Yes/No visibility. Changing
 * visibility writes IsVisible on the tile. That write can be wrapped in a "TA_ChangeProperties"
 * transaction on the map layout, started and committed according to the two independent
 * constructor flags.
 */
using System.ComponentModel;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.MapControl
{
	internal class MapTileProperties : LocalizedObject
	{
		private MapTile _mapTile;
		private bool _shouldStartTransaction;
		private bool _shouldCommitTransaction;

		public MapTileProperties(MapTile mapTile, string[] InvisibleProps, 
			bool shouldStartTransaction, bool shouldCommitTransaction)
		{
			_mapTile = mapTile;
			_shouldStartTransaction = shouldStartTransaction;
			_shouldCommitTransaction = shouldCommitTransaction;
			this.StringTablePrefix = "ObjectProp_MapControlItem_";
			this.OrderedProperties = new string[] 
											  {"Name", 
												  "Visible", 
												  "Skin"};
			this.InvisibleProperties = InvisibleProps;
		}
		
		public string Name
		{
			// The name comes from the tile's provider, not from the tile itself.
			get {return _mapTile.Provider.Name;}
		}
		
		[TypeConverter(typeof(EnumDescConverter))]
		public YesNoBool Visible
		{
			get
			{
				if(_mapTile.IsVisible)
					return YesNoBool.Yes;
				else
					return YesNoBool.No;
			}
			set 
			{
				if(_shouldStartTransaction)
					_mapTile.Map.Layout.StartTransaction("TA_ChangeProperties");

				// Any value other than Yes, not only No, hides the tile.
				_mapTile.IsVisible = value == YesNoBool.Yes ? true : false;

				if(_shouldCommitTransaction)
					_mapTile.Map.Layout.CommitTransaction();
			}
		}

		#region HideProperties
		/// <summary>
		/// Returning false keeps these entries non-bold in the grid and out of designer
		/// serialization.
		/// </summary>
		private bool ShouldSerializeName()
		{
			return false;
		}

		private bool ShouldSerializeVisible()
		{
			return false;
		}

		private bool ShouldSerializeSkin()
		{
			return false;
		}

		#endregion
	}
}
