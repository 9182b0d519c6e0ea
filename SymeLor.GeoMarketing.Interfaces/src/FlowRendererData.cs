using System;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	///<summary>Represents the data for a <see cref="IFlowRenderer"/></summary>
	[Serializable]
	public class FlowRendererData
	{
		///<summary>An integer specyfing the ID of the stream column.</summary>
		public int StreamColumnID;
		///<summary>An integer specyfing the ID of the location column.</summary>
		public int LocationColumnID;
		
		///<summary>A string specyfing the key of the layer, used for flow calculations.
		/// If <see cref="String.IsNullOrEmpty">empty</see> the map selection will be used.
		/// Default is <see cref="String.IsNullOrEmpty">empty</see>.
		///</summary>
		public string SourceLayerKey;
		///<summary>An integer specyfing the ID of the source column, used for flow calculations.
		/// If <c>-1</c> all columns of the target columns are used as source columns.
		/// Default is <c>-1</c>.
		///</summary>
		public int SourceColumnID;
		
		///<summary>Represents the font of the labels.</summary>
		public FontDescription FontDescription;
		///<summary>An array specyfing the stagger-legend valiues.</summary>
		public object[] Values;
		///<summary>An array specyfing the stagger-brushes.</summary>
		public BrushDescription[] Brushes;
		
		///<summary>If <c>true</c> incoming arrows are drawn.</summary>
		public bool IncomingArrows;
		
		///<summary>If <c>true</c> the values will be used as absolute values for rendering.
		/// Otherwise they will be used as relative values.
		///</summary>
		public bool UseAbsoluteValues;
		
		///<summary>A float specyfing the minimum font size. If the calculated font size is below that value no labels will be drawn.
		///If <c>-1</c> the labels of the objects will always be drawn with the default stagger size.
		///</summary>
		public float MinimumLabelSize;
		
		///<summary>The legend title.</summary>
		public string LegendTitle;
		///<summary>The legend subtitle.</summary>
		public string LegendSubtitle;
		/// <summary>
		/// If true, the number of drawn objects follows the legend caption.
		/// </summary>
		public bool ShowLegendObjectCounts;
		///<summary>If <c>true</c> the legen will be adjusted; otherwise <c>false</c>.</summary>
		public bool AdjustLegendAutomatically;
		///<summary>An int specifying the number of legend-columns.</summary>
		public int LegendColumns;
		///<summary>Indicates whether the objects are drawn upon the map or laid under the map. If set <c>true</c> objects are drawn over the map; otherwise objects will be drawn under the map. Default is <c>true</c>.</summary>
		public bool DrawObjects;
		///<summary>If <c>true</c> the labels (street-names) will be drawn; otherwise <c>false</c>.</summary>
		public bool ShowLabels;
		
		///<summary>Creates a new instance of the <see cref="FlowRendererData"/> class.</summary>
		public FlowRendererData()
		{
			// -1 means no stream or location column is set. An empty SourceLayerKey and a
			// SourceColumnID of -1 select the defaults described on those fields.
			StreamColumnID = -1; 
			LocationColumnID = -1; 
			SourceLayerKey = string.Empty;
			SourceColumnID = -1;

			// A new default font is created for each instance.
			FontDescription = FontDescription.CreateDefault();
			Brushes = new BrushDescription[0];
			Values = new object[0]; 
			
			IncomingArrows = false;
			
			// Values are absolute by default.
			UseAbsoluteValues = true;
			// -1 means labels are always drawn at the default stagger size.
			MinimumLabelSize = -1;

			LegendTitle = string.Empty;
			LegendSubtitle = string.Empty;
			ShowLegendObjectCounts = false;
			AdjustLegendAutomatically = true;
			LegendColumns = 1;

			DrawObjects = true;
			ShowLabels = true;
		}

		///<summary>Clones the current instance.</summary>
		public FlowRendererData DeepClone()
		{
			FlowRendererData ret = new FlowRendererData();
			
			ret.LocationColumnID = this.LocationColumnID;
			ret.StreamColumnID = this.StreamColumnID;
			// SourceLayerKey is copied as it is, so null stays null. Both null and empty select
			// the map selection.
			ret.SourceLayerKey = this.SourceLayerKey;
			ret.SourceColumnID = this.SourceColumnID;
			ret.FontDescription = this.FontDescription;
			ret.IncomingArrows = this.IncomingArrows;
			ret.UseAbsoluteValues = this.UseAbsoluteValues;
			ret.MinimumLabelSize = this.MinimumLabelSize;
			
			// Builds a new array of the same length and copies each element. Later changes to one
			// array do not affect the other.
			ret.Brushes = new BrushDescription[this.Brushes.Length];
			for (int i = 0; i < this.Brushes.Length; i++)
				ret.Brushes[i] = this.Brushes[i];
			
			ret.Values = new object[this.Values.Length];
			for (int i = 0; i < this.Values.Length; i++)
				ret.Values[i] = this.Values[i];
			
			// Null legend strings become empty strings in the copy.
			ret.LegendSubtitle = this.LegendSubtitle == null ? string.Empty : this.LegendSubtitle;
			ret.LegendTitle = this.LegendTitle == null ? string.Empty : this.LegendTitle;
			ret.AdjustLegendAutomatically = this.AdjustLegendAutomatically;
			ret.ShowLegendObjectCounts = this.ShowLegendObjectCounts;
			// LegendColumns is copied without clamping.
			ret.LegendColumns = this.LegendColumns;
			ret.DrawObjects = this.DrawObjects;
			ret.ShowLabels = this.ShowLabels;
			
			return ret;
		}
	}
}
