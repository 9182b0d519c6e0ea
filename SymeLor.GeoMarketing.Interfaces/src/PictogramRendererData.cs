using System;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;

namespace SymeLor.GeoMarketing.Interfaces
{
	///<summary>Represents a pictogram renderer.</summary>
	[Serializable]
	public class PictogramRendererData
	{
		///<summary>A integer array with numbers of columns used for rendering.</summary>
		public int[] ColumnIDs;
		///<summary>A array of symbols, owner of pictograms data.</summary>
		public SymbolDescription[] Pictograms;
		///<summary>If <c>true</c> the objects will be drawn; otherwise <c>false</c>.</summary>
		public bool DrawObjects;
		///<summary>Indicates whether the objects are drawn transparent, if they have
		/// the <see cref="IRenderingData.DrawingAbility"/> property <see cref="DrawingAbility.AllowTransparency"/>.
		/// Otherwise this flag has no effect.
		///</summary>
		public bool DrawTransparent;
		///<summary>A int specifyng the number of legend colmns.</summary>
		public int LegendColumns;
		///<summary>Indicates whether every pictogram is aligned.</summary>
		public bool AlignPictograms;
		
		///<summary>Represents the alignment of the pictograms.</summary>
		public ContentAlignment PictogramAlignment;
		
		///<summary>The legend title.</summary>
		public string LegendTitle;
		///<summary>The legend subtitle.</summary>
		public string LegendSubtitle;
		///<summary>If <c>true</c> the legen will be adjusted; otherwise <c>false</c>.</summary>
		public bool AdjustLegendAutomatically;
		///<summary>If <c>true</c> the legend caption will be followed by the number of objects drawn an map; otherwise <c>false</c>.</summary>
		public bool ShowLegendObjectCounts;
		/// <summary>
		/// Captions shown in the legend; the constructor sets an empty array, and DeepClone turns
		/// null into an empty array.
		/// </summary>
		public string[] PictogramCaptions;
		
		///<summary>Gets or sets the stagger of the pictogramm sizes.</summary>
		public SizeStagger SizeStagger;
		
		///<summary>Initializes a new instance of the <see cref="PictogramRendererData"/> class.</summary>
		public PictogramRendererData()
		{
			// Defaults: the legend adjusts itself, objects are drawn, and no counts are shown.
			// Arrays start empty rather than null so that readers can take Length without checks.
			AdjustLegendAutomatically = true;
			ColumnIDs = new Int32[0];
			DrawObjects = true;
			DrawTransparent = false;
			PictogramCaptions = new String[0];
			Pictograms = new SymbolDescription[0];
			LegendSubtitle = "";
			LegendTitle = "";
			ShowLegendObjectCounts = false;
			// A single legend column is the smallest value; DeepClone raises any lower value to 1.
			LegendColumns = 1;
			AlignPictograms = false;
			PictogramAlignment = ContentAlignment.MiddleRight;
			// default(SizeStagger) is the zero value of that type; no stagger is chosen here.
			this.SizeStagger = default(SizeStagger);
		}
		
		
		///<summary>Clones the current instance.</summary>
		public PictogramRendererData DeepClone()
		{
			var data = new PictogramRendererData();
			data.AdjustLegendAutomatically = this.AdjustLegendAutomatically;
			// A null source array becomes an empty array, so the copy never holds null here.
			if (this.ColumnIDs == null)
				data.ColumnIDs = new Int32[0];
			else
				data.ColumnIDs = (Int32[])this.ColumnIDs.Clone();
			
			if (this.PictogramCaptions == null)
				data.PictogramCaptions = new String[0];
			else
				data.PictogramCaptions = (String[])this.PictogramCaptions.Clone();
			
			data.DrawObjects = this.DrawObjects;
			data.DrawTransparent = this.DrawTransparent;
			// Null legend strings become "", so consumers of the copy can skip null checks.
			data.LegendSubtitle = this.LegendSubtitle == null ? "" : this.LegendSubtitle;
			data.LegendTitle = this.LegendTitle == null ? "" : this.LegendTitle;
			if (this.Pictograms == null)
				data.Pictograms = new SymbolDescription[0];
			else
				data.Pictograms = (SymbolDescription[])this.Pictograms.Clone();
			
			data.ShowLegendObjectCounts = this.ShowLegendObjectCounts;
			// This clamps the column count to at least 1. For example, 0 or -3 become 1, and 4
			// stays 4.
			data.LegendColumns = Math.Max(this.LegendColumns, 1);
			data.AlignPictograms = this.AlignPictograms;
			data.PictogramAlignment = this.PictogramAlignment;
			
			// SizeStagger is assigned directly and is not deep-copied.
			data.SizeStagger = this.SizeStagger;
			return data;
		}
	}
}
