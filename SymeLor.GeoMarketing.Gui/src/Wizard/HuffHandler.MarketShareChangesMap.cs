/*
 * Adds one report page that maps how market share changes for a single location. The value column
 * on the change layer is split into colored symbol ranges, and percentage legend labels are built
 * for those ranges. That presentation is applied to the layer, and a heading and a rendered copy
 * of the map are added to the report. In the copy, the location is highlighted, the extent is
 * fitted to the change objects plus the location, and a legend is placed. The change layer is
 * visible only while this method runs.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Drawing;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Reporting.Layout;


using Shared = SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	partial class HuffHandler
	{
		private void InsertMarketShareChangesMap(LayoutReport report, String locationName, int locationKey, MapLayer marketShareChangesMapLayer,
			MapLayer unchangedLocationsMapLayer, int marketShareChangesColumnID, Color unchangedLocationsColor, RgSymbol existingLocationSymbol)
		{
			String columnIDString = marketShareChangesColumnID.ToString();
			Column column = marketShareChangesMapLayer.Layer.Columns[columnIDString];
			Layer layer = marketShareChangesMapLayer.Layer;
			Map map = marketShareChangesMapLayer.Map;

			marketShareChangesMapLayer.IsVisible = true;

			SimplePresentationDescription pmd = DialogManager.Instance.GetSymbolPresentationDescription(layer.Key, columnIDString);
			// Up to 8 ranges are used. Small layers with 1 to 42 objects get the floor of the
			// square root instead: 20 objects give 4 ranges, and 42 give 6. An empty layer keeps
			// 8.
			int rangeCount = 8;

			if ((layer.ObjectCount > 0) && (layer.ObjectCount < 43))
			{
				rangeCount = Math.Min((int)Math.Sqrt(layer.ObjectCount), rangeCount);
			}

			// The clone gives a writable copy, so the digit count can be changed without touching
			// the culture's shared format.
			NumberFormatInfo currentNumberFormat = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
			currentNumberFormat.PercentDecimalDigits = 2;

			Range[] ranges = new Range[rangeCount];
			Color[] colors = this.GetPresentationColors(rangeCount);

			ReportSettings reportSettings = _Project.Application.Settings.GetReportSettings();
	      
			for (int i = 0; i < colors.Length; i++)
			{
				RgSymbol symbol = reportSettings.HuffSymbolMarketShareChange;
				symbol.UsesOriginalColor = false;
				symbol.Color = colors[i];
				symbol.Size = 2;

				ranges[i] = new Range();
				ranges[i].Pen = new RgPen(Color.Transparent);
				ranges[i].Symbol = symbol;
			}

			// This fills each range's bounds from the column values, spreading the objects evenly
			// across the ranges.
			layer.CreateRanges(columnIDString, RangeCalcMode.EqualNumber, RangeBoundsMode.GreaterA_SmallerEqualB, ranges);

			pmd.ColumnKey = columnIDString;
			pmd.RangeBoundsMode = RangeBoundsMode.HighValueIncluded;

			string[] legendRangeStrings = new String[ranges.Length];

			for (int i = 0; i < ranges.Length; i++)
			{
				// Rounding keeps the bounds in step with the labels. For example, 0.1234 becomes
				// 0.12, which the "P" format shows as 12.00 % in the current culture.
				ranges[i].LowValue = Math.Round(ranges[i].LowValue, 2);
				ranges[i].HighValue = Math.Round(ranges[i].HighValue, 2);

				legendRangeStrings[i] = "≤ " + (ranges[i].HighValue).ToString("P", currentNumberFormat);
			}

			pmd.Ranges = ranges;
			pmd.LegendRangeStrings = legendRangeStrings;
			pmd.UseDefaultLegendText = false;
			pmd.LegendTitle = GuiManager.StringTable.Get("Huff_Report_AbsoluteMarketShareChanges");
			pmd.LegendSubtitle = String.Empty;
			pmd.LegendColumns = 2;

			marketShareChangesMapLayer.Presentations.Symbol.Initialize(pmd);
			marketShareChangesMapLayer.Presentations.Symbol.Activate();

			// The indices are taken from the source map so the same layers can be found in the
			// rendered copy. Each key array pairs with the layer index at the same position.
			int[] mapLayerIndices = new int[] { map.MapLayers[marketShareChangesMapLayer.Key].Index, map.MapLayers[unchangedLocationsMapLayer.Key].Index };
			int[][] objectKeys = new int[2][];
			objectKeys[0] = layer.GetAllObjectKeys();
			// The second layer contributes only the location itself to the extent fit.
			objectKeys[1] = new int[] { locationKey };

			report.AddHeading1(GuiManager.StringTable.Get("Huff_Report_MarketShareChangesTo", locationName), ReportAlignment.Left, true);

			Size renderSize = new Size(report.GetAvailableWidth(), report.GetAvailableHeight());
			Map mro = report.AddMap(renderSize, map, ReportAlignment.Left);
			MapLayer locationMapLayer = mro.MapLayers[mapLayerIndices[1]];

			RgFont[] stdLocationLabelFonts = new RgFont[] { new RgFont(new Font(new FontFamily("Arial"), 12, FontStyle.Regular, GraphicsUnit.Point)) };
			stdLocationLabelFonts[0].Effect = RegioFontEffect.Halo;
			stdLocationLabelFonts[0].ForeColor = unchangedLocationsColor;

			locationMapLayer.Presentations.Individual.SetSymbol(locationKey, existingLocationSymbol, AttributeUpdateType.All);
			locationMapLayer.SetLabelFonts(locationKey, stdLocationLabelFonts, AttributeUpdateType.All);

			mro.FitInByKeys(mapLayerIndices, objectKeys);
			mro.Scale *= HuffHandler.SCALE_FACTOR;

			RemoveInvisibleMapLayers(mro);

			// The legend area is the map rectangle, narrowed on the right and extended at the
			// bottom by PADDING.
			Shared.RECTANGLE r = new Shared.RECTANGLE(
				mro.Rectangle.Left,
				mro.Rectangle.Top,
				mro.Rectangle.Right - HuffHandler.PADDING,
				mro.Rectangle.Bottom + HuffHandler.PADDING);

			MapLegendElement mrole = mro.CreateLegend(r, mro.Page);
			mrole.OptimizeSize(ContentAlignment.TopLeft);

			report.AddPageBreak();

			// Hiding the layer again keeps it out of maps rendered later from the same map.
			marketShareChangesMapLayer.IsVisible = false;
		}
	}

}
