using System;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	///<summary>Represents a configuration of a map scale.</summary>
	public struct MapScaleDescription
	{
		/// <summary>
		/// The units used to convert map lengths into the scale bar's layout length.
		/// </summary>
		public MapScaleType Type;
		public GeoLengthUnit MapUnit;
		public LayoutLengthUnit LayoutUnit;
		[Obsolete]
		public RectF Rectangle;
		[Obsolete]
		public bool Active;
		public Color Color;
		public Color SecondColor;
		[Obsolete]
		public Color BackColor;
		public FontDescription Font;
		
		///<summary>Initializes a new instance of the <see cref="MapScaleDescription"/> class.</summary>
		public MapScaleDescription(MapScaleType type, GeoLengthUnit mapUnit, LayoutLengthUnit layoutUnit, RectF rect, bool active)
		{
			Type = type;
			MapUnit = mapUnit;
			LayoutUnit = layoutUnit;
			Rectangle = rect;
			Active = active;
			
			Color = System.Drawing.Color.Black;
			SecondColor = System.Drawing.Color.White;
			BackColor = System.Drawing.Color.Transparent;
			Font = FontDescription.CreateDefault();
		}
		
		/// <summary>
		/// Initial constructor
		/// </summary>
		public MapScaleDescription(MapScaleType type, GeoLengthUnit mapUnit, RectF rect, bool active)
			: this ( type,  mapUnit, LayoutLengthUnit.Millimeter, rect, active)
		{}
		
		/// <summary>
		/// The map unit defaults to kilometers (as in the Api twin of this struct) and the layout unit
		/// to millimeters.
		/// </summary>
		public MapScaleDescription(MapScaleType type, RectF rect, bool active)
			: this ( type,  GeoLengthUnit.Kilometer, LayoutLengthUnit.Millimeter, rect, active)
		{}
	}
}
