/*
 * Exposes a background map to a property grid as three entries: a read-only name, a Yes/No
 * visibility and an editable skin string. Each setter can open a "TA_ChangeProperties" transaction
 * on the map's layout before writing and commit it afterwards. Whether it does either depends on
 * the two constructor flags, which are independent, so a transaction opened here can be left open
 * for a later commit.
 */
using System.ComponentModel;
using System.Drawing.Design;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.MapControl
{
	internal class BackgroundMapProperties : LocalizedObject
	{
		private SymeLor.GeoMarketing.Api.BackgroundMap _backgroundMap;
		private bool _shouldStartTransaction;
		private bool _shouldCommitTransaction;
		private SkinProperty _skinProperty;

		public BackgroundMapProperties(SymeLor.GeoMarketing.Api.BackgroundMap bkMap, string[] InvisibleProps, bool shouldStartTransaction, bool shouldCommitTransaction)
		{
			_backgroundMap = bkMap;
			_shouldStartTransaction = shouldStartTransaction;
			_shouldCommitTransaction = shouldCommitTransaction;
			// The skin wrapper supplies the text returned by the Skin getter. It is built once per
			// instance from the same background map, while the setter writes the new skin string
			// straight to the map.
			_skinProperty = new SkinProperty(bkMap);
			this.StringTablePrefix = "ObjectProp_MapControlItem_";
			this.OrderedProperties = new string[] 
											  {"Name", 
												  "Visible", 
												  "Skin"};
			this.InvisibleProperties = InvisibleProps;
		}

		public string Name
		{
			get {return _backgroundMap.Name;}
		}
			
		[TypeConverter(typeof(EnumDescConverter))]
		public YesNoBool Visible
		{
			get
			{
				if(_backgroundMap.Visible)
					return YesNoBool.Yes;
				else
					return YesNoBool.No;
			}
			set 
			{
				if(_shouldStartTransaction)
					_backgroundMap.Map.Layout.StartTransaction("TA_ChangeProperties");

				// Any value other than Yes, not only No, hides the map.
				_backgroundMap.Visible = value == YesNoBool.Yes ? true : false;

				if(_shouldCommitTransaction)
					_backgroundMap.Map.Layout.CommitTransaction();
			}
		}

		[Editor(typeof(SkinPropertyEditor),typeof(UITypeEditor))]
		[TypeConverter(typeof(SkinConverter))]
		public string Skin
		{
			get {return _skinProperty.ToString();}
			set 
			{
				if(_shouldStartTransaction)
					_backgroundMap.Map.Layout.StartTransaction("TA_ChangeProperties");
				_backgroundMap.Skin = value;
				if(_shouldCommitTransaction)
					_backgroundMap.Map.Layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Returning false from these ShouldSerialize methods makes the grid treat each value as
		/// unchanged from its default, so it is not shown in bold and designers do not serialize
		/// it.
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
	}
}
