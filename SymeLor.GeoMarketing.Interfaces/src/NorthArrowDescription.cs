using System;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	///<summary>Represents a configuration of a north arrow.</summary>
	public struct NorthArrowDescription
	{
		/// <summary>
		/// North arrow style. Color and SecondColor are its two drawing colors.
		/// </summary>
		public NorthArrowType Type;
		[Obsolete]
		public RectF Rectangle;
		[Obsolete]
		public bool Active;
		public Color Color;
		public Color SecondColor;
		[Obsolete]
		public Color BackColor;
		
		///<summary>Initializes a new instance of the <see cref="NorthArrowDescription"/> class.</summary>
		public NorthArrowDescription(NorthArrowType type, RectF rect, bool active)
		{
			Type = type;
			Rectangle = rect;
			Active = active;
			
			Color = System.Drawing.Color.Black;
			SecondColor = System.Drawing.Color.White;
			BackColor = System.Drawing.Color.Transparent;
		}
	}
}
