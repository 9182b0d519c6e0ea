/*
 * Wraps a map layer for a property grid, exposing its name, localized type, shading, label and
 * quick-info columns, visibility switches, visibility ranges and label spacing in the order set in
 * the constructor. Yes/No and On/Off enum values are converted to and from the layer's booleans.
 * Every setter that writes to the layer, other than Name, follows one pattern: optionally start a
 * "TA_ChangeProperties" transaction on the map's layout, write the value, then optionally commit,
 * with the two constructor flags chosen independently. The shading and column entries are wrapper
 * objects tied to custom editors rather than values written here.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Gui.MapControl
{
	internal class MapLayerProperties : LocalizedObject
	{
		private MapControl _mapControl;
		private MapLayer _mapLayer;
		private ShadingProperty _shadingProperty;
		private LabelColumnsProperty _labelColumnsProperty;
		private QuickInfoColumnsProperty _quickInfoColumnsProperty;
		
		private bool _shouldStartTransaction;
		private bool _shouldCommitTransaction;

		public MapLayerProperties(MapControl mapcontrol, MapLayer maplayer, string[] InvisibleProps,
			bool ShouldStartTransaction, bool ShouldCommitTransaction)
		{
			_mapControl = mapcontrol;
			_mapLayer = maplayer;
			_shouldStartTransaction = ShouldStartTransaction;
			_shouldCommitTransaction = ShouldCommitTransaction;
			// The three wrappers are created once, each given both the control and the layer, and
			// their getters return these same instances for the object's lifetime.
			_shadingProperty = new ShadingProperty(mapcontrol, maplayer);
			_labelColumnsProperty = new LabelColumnsProperty(mapcontrol, maplayer);
			_quickInfoColumnsProperty = new QuickInfoColumnsProperty(mapcontrol, maplayer);
			this.StringTablePrefix = "ObjectProp_MapControlItem_";
			this.OrderedProperties = new string[]{
													 "Name", 
													 "Shading",
													 "Type", 
													 "Visible",
													 "HasConstantSymbols", 
													 "HasConstantPens",
													 "HasConstantFonts", 
													 "ObjectVisibility", 
													 "LabelVisibility",
													 "LabelColumnKeys", 
													 "ShowLabelsOnTop",
													 "LabelOverlappingControlActive",
													 "MinimumLabelDistance",
													 "QuickInfoColumnKeys",
													 "LegendVisible"};
			this.InvisibleProperties = InvisibleProps;
		}

		public string Name
		{
			get {return _mapLayer.Layer.Name;}
			set {_mapLayer.Layer.Name = value;}
		}

		public string Type
		{
			get 
			{
				// Polygon layers read as an area when not segmented and as polygons when
				// segmented, and any unlisted layer type shows an empty string. The labels come
				// from GuiManager.StringTable.
				switch(_mapLayer.Layer.Type)
				{
					case LayerType.Point:
						return GuiManager.StringTable.Get("str_LayerType_Point");
					case LayerType.Line:
						return GuiManager.StringTable.Get("str_LayerType_Line");
					case LayerType.Polygon:
						if(!_mapLayer.Layer.IsSegmented)
							return GuiManager.StringTable.Get("str_LayerType_Area");
						else
							return GuiManager.StringTable.Get("str_LayerType_Polygon");
					case LayerType.Object:
						return GuiManager.StringTable.Get("str_LayerType_Object");
					default:
						return "";
				}
			}
		}

		[Editor(typeof(ShadingPropertyEditor),typeof(UITypeEditor))]
		public ShadingProperty Shading
		{
			get {return _shadingProperty;}
			// Assignment is ignored; get always returns the wrapper built in the constructor.
			set {}
		}

		[Editor(typeof(LabelColumnsPropertyEditor),typeof(UITypeEditor))]
		public LabelColumnsProperty LabelColumnKeys
		{
			get {return _labelColumnsProperty;}
			// Assignment is ignored here too, as with Shading.
			set {}
		}

		[Editor(typeof(QuickInfoColumnsPropertyEditor),typeof(UITypeEditor))]
		public QuickInfoColumnsProperty QuickInfoColumnKeys
		{
			get {return _quickInfoColumnsProperty;}
			// Assignment is ignored here too, as with Shading.
			set {}
		}

		[TypeConverter(typeof(EnumDescConverter))]
		public YesNoBool Visible
		{
			get
			{
				if(_mapLayer.IsVisible)
					return YesNoBool.Yes;
				else
					return YesNoBool.No;
			}
			set 
			{
				// With only the start flag set, the transaction stays open for a later commit.
				// With only the commit flag set, this commits a transaction opened earlier.
				if(_shouldStartTransaction)
					_mapLayer.Map.Layout.StartTransaction("TA_ChangeProperties");

				// Any value other than Yes, not only No, hides the layer. The same mapping holds
				// for the other Yes/No switches below.
				_mapLayer.IsVisible = value == YesNoBool.Yes ? true : false;

				if(_shouldCommitTransaction)
					_mapLayer.Map.Layout.CommitTransaction();
			}
		}

		[TypeConverter(typeof(EnumDescConverter))]
		public YesNoBool HasConstantSymbols
		{
			get
			{
				if(_mapLayer.HasConstantSymbols)
					return YesNoBool.Yes;
				else
					return YesNoBool.No;
			}
			set 
			{
				if(_shouldStartTransaction)
					_mapLayer.Map.Layout.StartTransaction("TA_ChangeProperties");

				_mapLayer.HasConstantSymbols = value == YesNoBool.Yes ? true : false;

				if(_shouldCommitTransaction)
					_mapLayer.Map.Layout.CommitTransaction();
			}
		}

		[TypeConverter(typeof(EnumDescConverter))]
		public YesNoBool HasConstantPens
		{
			get
			{
				if(_mapLayer.HasConstantPens)
					return YesNoBool.Yes;
				else
					return YesNoBool.No;
			}
			set 
			{
				if(_shouldStartTransaction)
					_mapLayer.Map.Layout.StartTransaction("TA_ChangeProperties");

				_mapLayer.HasConstantPens = value == YesNoBool.Yes ? true : false;	

				if(_shouldCommitTransaction)
					_mapLayer.Map.Layout.CommitTransaction();
			}
		}

		[TypeConverter(typeof(EnumDescConverter))]
		public YesNoBool HasConstantFonts
		{
			get
			{
				if(_mapLayer.HasConstantFonts)
					return YesNoBool.Yes;
				else
					return YesNoBool.No;
			}
			set 
			{
				if(_shouldStartTransaction)
					_mapLayer.Map.Layout.StartTransaction("TA_ChangeProperties");

				_mapLayer.HasConstantFonts = value == YesNoBool.Yes ? true : false;
			
				if(_shouldCommitTransaction)
					_mapLayer.Map.Layout.CommitTransaction();
			}
		}

		[TypeConverter(typeof(VisibilityRangeConverter))]
		public VisibilityRange ObjectVisibility
		{
			get 
			{
				// A new VisibilityRange is built on every read from the layer with the Objects
				// range type and is passed the same transaction flags as this object.
				return new VisibilityRange(_mapLayer, VisibilityRangeType.Objects, _shouldStartTransaction, _shouldCommitTransaction);
			}
			set 
			{
				if(_shouldStartTransaction)
					_mapLayer.Map.Layout.StartTransaction("TA_ChangeProperties");
				// The edited range is converted back to an API range object and assigned to the
				// layer as a whole.
				_mapLayer.ObjectVisibilityRange = value.CreateApiVisibilityRange();
				if(_shouldCommitTransaction)
					_mapLayer.Map.Layout.CommitTransaction();
			}
		}

		[TypeConverter(typeof(VisibilityRangeConverter))]
		public VisibilityRange LabelVisibility
		{
			get 
			{
				// Same as ObjectVisibility, but it reads the label range, and the setter below
				// writes the label range.
				return new VisibilityRange(_mapLayer, VisibilityRangeType.Labels, _shouldStartTransaction, _shouldCommitTransaction);
			}
			set 
			{
				if(_shouldStartTransaction)
					_mapLayer.Map.Layout.StartTransaction("TA_ChangeProperties");
				_mapLayer.LabelVisibilityRange = value.CreateApiVisibilityRange();
				if(_shouldCommitTransaction)
					_mapLayer.Map.Layout.CommitTransaction();
			}
		}

		[TypeConverter(typeof(EnumDescConverter))]
		public YesNoBool ShowLabelsOnTop
		{
			get
			{
				if(_mapLayer.ShowLabelsOnTop)
					return YesNoBool.Yes;
				else
					return YesNoBool.No;
			}
			set 
			{
				if(_shouldStartTransaction)
					_mapLayer.Map.Layout.StartTransaction("TA_ChangeProperties");

				_mapLayer.ShowLabelsOnTop = value == YesNoBool.Yes ? true : false;

				if(_shouldCommitTransaction)
					_mapLayer.Map.Layout.CommitTransaction();
			}
		}

		[TypeConverter(typeof(EnumDescConverter))]
		public OnOffBool LabelOverlappingControlActive
		{
			get
			{
				if(_mapLayer.LabelOverlappingControlActive)
					return OnOffBool.On;
				else
					return OnOffBool.Off;
			}
			set 
			{
				if(_shouldStartTransaction)
					_mapLayer.Map.Layout.StartTransaction("TA_ChangeProperties");

				// On gives true and any other value gives false.
				_mapLayer.LabelOverlappingControlActive = value == OnOffBool.On ? true : false;

				if(_shouldCommitTransaction)
					_mapLayer.Map.Layout.CommitTransaction();
			}
		}

		[TypeConverter(typeof(MinimumLabelDistanceScaleConverter))]
		public int MinimumLabelDistance
		{
			// The value passes through unchanged, with no range check here. Its display conversion
			// is left to MinimumLabelDistanceScaleConverter.
			get {return _mapLayer.MinimumLabelDistance;}
			set 
			{
				if(_shouldStartTransaction)
					_mapLayer.Map.Layout.StartTransaction("TA_ChangeProperties");
				_mapLayer.MinimumLabelDistance = value;
				if(_shouldCommitTransaction)
					_mapLayer.Map.Layout.CommitTransaction();
			}
		}

		#region Hide Properties
		/// <summary>
		/// Every ShouldSerialize method in this region returns false, so the grid shows each value
		/// as unchanged from its default (not bold) and designers do not write it out.
		/// </summary>
		private bool ShouldSerializeName()
		{
			return false;
		}

		private bool ShouldSerializeType()
		{
			return false;
		}

		private bool ShouldSerializeShading()
		{
			return false;
		}

		private bool ShouldSerializeLabelColumnKeys()
		{
			return false;
		}

		private bool ShouldSerializeVisible()
		{
			return false;
		}

		private bool ShouldSerializeHasConstantSymbols()
		{
			return false;
		}

		private bool ShouldSerializeHasConstantPens()
		{
			return false;
		}

		private bool ShouldSerializeHasConstantFonts()
		{
			return false;
		}

		private bool ShouldSerializeObjectVisibility()
		{
			return false;
		}

		private bool ShouldSerializeLabelVisibility()
		{
			return false;
		}

		private bool ShouldSerializeLegendVisible()
		{
			return false;
		}

		private bool ShouldSerializeQuickInfoColumnKeys()
		{
			return false;
		}

		private bool ShouldSerializeShowLabelsOnTop()
		{
			return false;
		}

		private bool ShouldSerializeLabelOverlappingControlActive()
		{
			return false;
		}

		private bool ShouldSerializeMinimumLabelDistance()
		{
			return false;
		}
		#endregion
	}
}
