using System;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;

namespace SymeLor.GeoMarketing.Interfaces
{
	///<summary>Represents a data for a DelaunayRenderer.</summary>
	[Serializable]
	public class DelaunayRendererData
	{
		///<summary>An integer specifying the column for the delaunay lines.</summary>
		public int ColumnID;
		///<summary>Determines whether the objects are drawn on top.</summary>
		public bool DrawObjects;

		///<summary>Determines how the bounds of a category are handled.</summary>
		public BoundInclusionMode BoundInclusionMode;

		///<summary>An array of categories, owner of the objects.
		///Values that don't fit into any category are category-less.
		///</summary>
		public CategoryRange[] Categories;
		///<summary>An array of brushes, owner of the objects.</summary>
		public BrushDescription[] Brushes;
		///<summary>The legend title.</summary>
		public string LegendTitle;
		///<summary>The legend subtitle.</summary>
		public string LegendSubtitle;
		///<summary>If <c>true</c> the legen will be adjusted; otherwise <c>false</c>.</summary>
		public bool AdjustLegendAutomatically;
		///<summary>An int specifying the number of legend-columns.</summary>
		public int LegendColumns;
		///<summary>The captions of the categories.</summary>
		public string[] CategoryCaptions;
		///<summary>The max distance in km. If the distance beyond two points is higher than that value the lines will not be drawn.</summary>
		public float MaxDistanceInKm;

		///<summary>Creates a new instance of the <see cref="DelaunayRendererData"/> class.</summary>
		public DelaunayRendererData()
		{
			// Defaults: no column (-1), objects are not drawn, and the categories, brushes and
			// captions are empty, so no lines are categorized until they are configured.
			this.BoundInclusionMode = BoundInclusionMode.LessEqThan;
			this.ColumnID = -1;
			
			DrawObjects = false;
					
			AdjustLegendAutomatically = true;
			
			Brushes = new BrushDescription[0];
			Categories = new CategoryRange[0];
			CategoryCaptions = new string[0];
			
			LegendSubtitle = "";
			LegendTitle = "";
			LegendColumns = 1;
			
			// The default maximum line distance is 1 km. Any pair of points farther apart than
			// this gets no line.
			MaxDistanceInKm = 1;
		}

		///<summary>Clones the current instance.</summary>
		public DelaunayRendererData DeepClone()
		{
			var newData = new DelaunayRendererData();
			newData.AdjustLegendAutomatically = this.AdjustLegendAutomatically;
			
			// A null array becomes empty, so the copy never holds null here.
			if (this.Brushes == null)
				newData.Brushes = new BrushDescription[0];
			else
				newData.Brushes = (BrushDescription[])this.Brushes.Clone();

			if (this.Categories == null)
				newData.Categories = new CategoryRange[0];
			else
				newData.Categories = (CategoryRange[])this.Categories.Clone();
			
			if (this.CategoryCaptions == null)
				newData.CategoryCaptions = new string[0];
			else
				newData.CategoryCaptions = (string[])this.CategoryCaptions.Clone();

			newData.ColumnID = this.ColumnID;
			newData.LegendSubtitle = this.LegendSubtitle == null ? "" : this.LegendSubtitle;
			newData.BoundInclusionMode = this.BoundInclusionMode;
			newData.LegendTitle = this.LegendTitle == null ? "" : this.LegendTitle;
			// LegendColumns is copied without the minimum of 1 that the pictogram clone applies.
			newData.LegendColumns = this.LegendColumns;
		
			newData.MaxDistanceInKm = this.MaxDistanceInKm;
			newData.DrawObjects = this.DrawObjects;
			
			return newData;
		}
	}
}
