using System;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;

namespace SymeLor.GeoMarketing.Interfaces
{
	///<summary>Represents a symbol portfolio renderer with three different experiments.</summary>
	[Serializable]
	public class Symbol3DPortfolioRendererData
	{
		///<summary>A integer value representing the column id for the shapes of the symbols.
		///If <c>-1</c> no-column is used.
		///</summary>
		public Int32 ColumnID_Shape;
		
		///<summary>If <c>true</c> values are used for shape stagger, otherwise categories.</summary>
		public Boolean UsesValues_Shape;
		///<summary>A type that determines how the bounds of the categories are handled.</summary>
		public BoundInclusionMode BoundInclusionMode_Shape;
		///<summary>A array with categories.</summary>
		public CategoryRange[] Categories_Shape;
		///<summary>An array with values.</summary>
		public object[] Values_Shape;
		///<summary>A array with symbols.</summary>
		public SymbolDescription[] Shapes;
		///<summary>The legend header of the shape-experiment.</summary>
		public string LegendHeader_Shape;
		
		///<summary>A integer value representing the column id for the colors of the symbols.
		///If <c>-1</c> no-column is used.
		///</summary>
		public Int32 ColumnID_Color;
		///<summary>If <c>true</c> values are used for color stagger, otherwise categories.</summary>
		public Boolean UsesValues_Color;
		///<summary>A type that determines how the bounds of the categories are handled.</summary>
		public BoundInclusionMode BoundInclusionMode_Color;
		///<summary>A array with categories.</summary>
		public CategoryRange[] Categories_Color;
		///<summary>An array with values.</summary>
		public object[] Values_Color;
		///<summary>An array with colors.</summary>
		public Color[] Colors;
		///<summary>The legend header of the color-experiment.</summary>
		public string LegendHeader_Color;
		
		///<summary>A integer value representing the column id for the sizes of the symbols.
		///If <c>-1</c> no-column is used.
		///</summary>
		public Int32 ColumnID_Size;
		///<summary>If <c>true</c> values are used for size stagger, otherwise categories.</summary>
		public Boolean UsesValues_Size;
		///<summary>A type that determines how the bounds of the categories are handled.</summary>
		public BoundInclusionMode BoundInclusionMode_Size;
		///<summary>A array with categories.</summary>
		public CategoryRange[] Categories_Size;
		///<summary>An array with values.</summary>
		public object[] Values_Size;
		///<summary>An array with sizes.</summary>
		public float[] Sizes;
		///<summary>The stagger of the symbol-sizes.</summary>
		public SizeStagger SizeStagger;
		///<summary>The fixation that determines how the sizes are stretched.</summary>
		public SizeFixationType Fixation;
		///<summary>The legend header of the size-experiment.</summary>
		public string LegendHeader_Size;
		
		///<summary>The legend title</summary>
		public string LegendTitle;
		///<summary>The legend subtitle.</summary>
		public string LegendSubtitle;
		///<summary>If <c>true</c> the legend will be adjusted; otherwise <c>false</c>.</summary>
		public bool AdjustLegendAutomatically;
		///<summary>If <c>true</c> the legend caption will be followed by the number of objects drawn an map; otherwise <c>false</c>.</summary>
		public bool ShowLegendObjectCounts;
		
		///<summary>If <c>true</c> the objects will be drawn; otherwise <c>false</c>.</summary>
		public bool DrawObjects;
		///<summary>Indicates whether the objects are drawn transparent, if they have
		/// the <see cref="IRenderingData.DrawingAbility"/> property <see cref="DrawingAbility.AllowTransparency"/>.
		/// Otherwise this flag has no effect.
		///</summary>
		public bool DrawTransparent;
		
		///<summary>Initializes a new instance of the <see cref="Symbol3DPortfolioRendererData"/> class.</summary>
		public Symbol3DPortfolioRendererData()
		{
			// Every dimension (shape, color, size) starts as LessEqThan and with no column (-1),
			// so no dimension is driven by data until a column is set.
			this.BoundInclusionMode_Shape = BoundInclusionMode.LessEqThan;
			this.BoundInclusionMode_Color = BoundInclusionMode.LessEqThan;
			this.BoundInclusionMode_Size = BoundInclusionMode.LessEqThan;
			this.Categories_Shape = new CategoryRange[0];
			this.Categories_Color = new CategoryRange[0];
			this.Categories_Size = new CategoryRange[0];
			this.Values_Shape = new object[0];
			this.Values_Color = new object[0];
			this.Values_Size = new object[0];
			// Shapes, Colors and Sizes always start with one element. That gives a single default
			// symbol, red, at size 200, so a renderer always has one entry to fall back on.
			// DeepClone keeps the same one-element minimum.
			this.Shapes = new SymbolDescription[] { SymbolDescription.CreateDefault() };
			this.Colors = new Color[] { System.Drawing.Color.Red };
			this.Sizes = new float[] { 200f };
			// Size fixation starts as Geo: symbol sizes follow the map scale.
			this.Fixation = SizeFixationType.Geo;
			this.LegendHeader_Shape = "";
			this.LegendHeader_Color = "";
			this.LegendHeader_Size = "";
			// -1 means no column is used for this dimension.
			this.ColumnID_Shape = -1;
			this.ColumnID_Color = -1;
			this.ColumnID_Size = -1;
			this.UsesValues_Shape = false;
			this.UsesValues_Color = false;
			this.UsesValues_Size = false;
			this.LegendSubtitle = "";
			this.LegendTitle = "";
			this.ShowLegendObjectCounts = false;
			this.DrawObjects = true;
			this.DrawTransparent = false;
			this.AdjustLegendAutomatically = true;
			// default(SizeStagger) is the zero value of the type.
			this.SizeStagger = default(SizeStagger);
		}
		
		///<summary>Clones the current instance.</summary>
		public Symbol3DPortfolioRendererData DeepClone()
		{
			var newDescription = new Symbol3DPortfolioRendererData();
			newDescription.BoundInclusionMode_Shape = this.BoundInclusionMode_Shape;
			newDescription.BoundInclusionMode_Color = this.BoundInclusionMode_Color;
			newDescription.BoundInclusionMode_Size = this.BoundInclusionMode_Size;
			
			// A null category or value array becomes an empty array in the copy.
			if (this.Categories_Shape == null)
				newDescription.Categories_Shape = new CategoryRange[0];
			else
				newDescription.Categories_Shape = (CategoryRange[])this.Categories_Shape.Clone();
			if (this.Categories_Color == null)
				newDescription.Categories_Color = new CategoryRange[0];
			else
				newDescription.Categories_Color = (CategoryRange[])this.Categories_Color.Clone();
			if (this.Categories_Size == null)
				newDescription.Categories_Size = new CategoryRange[0];
			else
				newDescription.Categories_Size = (CategoryRange[])this.Categories_Size.Clone();
			if (this.Values_Shape == null)
				newDescription.Values_Shape = new object[0];
			else
				newDescription.Values_Shape = (object[])this.Values_Shape.Clone();
			if (this.Values_Color == null)
				newDescription.Values_Color = new object[0];
			else
				newDescription.Values_Color = (object[])this.Values_Color.Clone();
			if (this.Values_Size == null)
				newDescription.Values_Size = new object[0];
			else
				newDescription.Values_Size = (object[])this.Values_Size.Clone();
			// A null or empty Shapes array is replaced with the single default symbol, the same as
			// the constructor. An empty source therefore does not give an empty copy: the copy has
			// length 1.
			if (this.Shapes == null || this.Shapes.Length < 1)
				newDescription.Shapes = new SymbolDescription[] { SymbolDescription.CreateDefault() };
			else
				newDescription.Shapes = (SymbolDescription[])this.Shapes.Clone();
			// A null or empty Colors array falls back to { Red }, the constructor's default.
			if (this.Colors == null || this.Colors.Length < 1)
				newDescription.Colors = new Color[] { System.Drawing.Color.Red };
			else
				newDescription.Colors = (Color[])this.Colors.Clone();
			// A null or empty Sizes array falls back to { 200f }, the constructor's default.
			if (this.Sizes == null || this.Sizes.Length < 1)
				newDescription.Sizes = new float[] { 200f };
			else
				newDescription.Sizes = (float[])this.Sizes.Clone();
			newDescription.Fixation = this.Fixation;
			
			// Null legend headers become "" in the copy.
			newDescription.LegendHeader_Shape = this.LegendHeader_Shape == null ? "" : this.LegendHeader_Shape;
			newDescription.LegendHeader_Color = this.LegendHeader_Color == null ? "" : this.LegendHeader_Color;
			newDescription.LegendHeader_Size = this.LegendHeader_Size == null ? "" : this.LegendHeader_Size;
			newDescription.ColumnID_Shape = this.ColumnID_Shape;
			newDescription.ColumnID_Color = this.ColumnID_Color;
			newDescription.ColumnID_Size = this.ColumnID_Size;
			newDescription.UsesValues_Shape = this.UsesValues_Shape;
			newDescription.UsesValues_Color = this.UsesValues_Color;
			newDescription.UsesValues_Size = this.UsesValues_Size;
			
			// The legend title and subtitle are copied as they are, so a null value stays null.
			newDescription.LegendTitle = this.LegendTitle;
			newDescription.LegendSubtitle = this.LegendSubtitle;
			newDescription.ShowLegendObjectCounts = this.ShowLegendObjectCounts;
			newDescription.DrawObjects = this.DrawObjects;
			newDescription.DrawTransparent = this.DrawTransparent;
			newDescription.AdjustLegendAutomatically = this.AdjustLegendAutomatically;
			
			// SizeStagger is assigned directly and is not deep-copied.
			newDescription.SizeStagger = this.SizeStagger;
			return newDescription;
		}
	}
}
