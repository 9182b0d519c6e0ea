using System;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	///<summary>The data of the cluster renderer (point layers): the Backend form of the Api's
	/// ClusterPresentationDescription, sizes as stored.</summary>
	[Serializable]
	public class ClusterRendererData
	{
		///<summary>ID of the numeric column summed per cluster; int.MinValue counts the elements.</summary>
		public int ColumnID = int.MinValue;
		public float[] ScaleLimits = new float[0];
		public Color[] SymbolColors = new Color[0];
		public SymbolDescription ClusterSymbol = SymbolDescription.CreateDefault();
		public SymbolDescription SinglePointSymbol = SymbolDescription.CreateDefault();
		public float MinClusterSymbolSize;
		public float MaxClusterSymbolSize;
		public FontDescription LabelFont = FontDescription.CreateDefault();
		public float LabelFontScaleFactor = 1f;
		public bool LabelsVisible = true;
		public float ScaleLimitForVisibleClusterSymbols;
		public int MinElementCount = 2;
		public bool AdjustLegendAutomatically = true;
		public string LegendTitle = "";
		public string LegendSubtitle = "";
		public string LegendSinglePointSymbolLabel = "";
		public string LegendClusterSymbolLabel = "";

		public ClusterRendererData DeepClone()
		{
			ClusterRendererData clone = (ClusterRendererData)MemberwiseClone();
			clone.ScaleLimits = (float[])ScaleLimits.Clone();
			clone.SymbolColors = (Color[])SymbolColors.Clone();
			return clone;
		}
	}
}
