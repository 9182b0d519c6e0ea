/*
 * Builds a landscape table report for a map layer as a layout resource and makes it visible. The
 * layer's data is loaded for the duration, and it is closed again only if it was loaded here.
 */
using System;
using System.Drawing;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Model;
using SymeLor.GeoMarketing;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
	public class LayoutReportManager
	{
		public LayoutReportManager()
		{
		}

		public delegate void ProgressEventHandler(int Value, int Max, string Desc);
		private ProgressEventHandler _ProgressStep;
		public event ProgressEventHandler ProgressStep
		{	add
			{	ProgressEventHandler d1 = _ProgressStep;ProgressEventHandler d2;
				// Same compare-and-retry pattern as an ordinary thread-safe event, applied to the
				// progress delegate.
				do
				{	d2 = d1;	d1 = System.Threading.Interlocked.CompareExchange<ProgressEventHandler>(ref _ProgressStep,(ProgressEventHandler)System.Delegate.Combine(d2,value),d2);
				}while( d1 != d2 );
			}
			remove
			{	ProgressEventHandler d1 = _ProgressStep;ProgressEventHandler d2;
				do
				{	d2 = d1;	d1 = System.Threading.Interlocked.CompareExchange<ProgressEventHandler>(ref _ProgressStep,(ProgressEventHandler)System.Delegate.Remove(d2,value),d2);
				}while( d1 != d2 );
			}
		}

		public Layout CreateLayerReport(Layer layer, int[] columnIndices, int[] objectKeys, bool withStatistics)
		{
			if (layer != null)
			{
				bool bLayerHasBeenOpen = false;
				try{
					if (!layer.IsLocalOpen)
					{
						bLayerHasBeenOpen = true;
						layer.Project.LoadResource(layer);
					}
				}finally{
					if (bLayerHasBeenOpen)
						layer.Project.CloseResource(layer);
				}
			}

			return null;
		}

		/// <summary>
		/// Builds a landscape table report from the chosen columns and shows it; it returns the
		/// layout (null when layer is null) and onlySelected is not used.
		/// </summary>
		public Layout CreateLayerReport(Layer layer, int[] columnIndices, bool onlySelected)
		{
			if (layer != null)
			{
				SymeLor.GeoMarketing.Reporting.LayoutReportContainer layoutReportContainer = null;
				// Set only when this method loads the layer, so a layer that callers already had
				// open stays open. The finally also closes it when building throws.
				bool bLayerHasBeenOpen = false;

				try
				{
					if (!layer.IsLocalOpen)
					{
						bLayerHasBeenOpen = true;
						layer.Project.LoadResource(layer);
					}

					layoutReportContainer = new SymeLor.GeoMarketing.Reporting.LayoutReportContainer(SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Project, layer.Name);
					// 297 by 210 times 100, an A4 sheet in landscape. With margins of 1000 on each
					// side, the usable width is 29700 − 2000 = 27700, the table width passed
					// below.
					layoutReportContainer.CreateNewSection(297 * 100, 210 * 100); 
					layoutReportContainer.SetMargins(1000, 1000);
					string[] colNames = new string[columnIndices.Length];
					float[] colSizes = new float[columnIndices.Length];
					for(int i = 0; i < columnIndices.Length; i++)
					{
						// Each chosen index selects a column's key and display width; an index
						// outside layer.Columns throws before the table is added.
						colNames[i] = layer.Columns[columnIndices[i]].Key;
						colSizes[i] = layer.Columns[columnIndices[i]].DisplayWidth;
					}
					layoutReportContainer.AddTable(new Size(277 * 100, 100 * 100), layer, colNames, colSizes, new int[] { -3 });
					Layout layoutReport = layoutReportContainer.Layout;
					GuiComponentAccessor.Instance.SetResourceVisible(layoutReport, true);
					return layoutReport;
				}
				finally
				{
					if (bLayerHasBeenOpen)
						layer.Project.CloseResource(layer);
				}
			}
			return null;
		}

	}
}
