using System;
using System.Drawing;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
	/// <summary>
	/// Holds one snapshot per kind of setting in static fields, so only one editor per kind can be
	/// tracked at a time; a new SetInitialData call overwrites the previous snapshot of that kind.
	/// SetInitialData must run before DataChanged for the same kind, because DataChanged compares
	/// against that stored copy. Every public method swallows its own exceptions and only breaks
	/// into the debugger, so a failed check leaves the panel's dirty state as it was.
	/// </summary>
	class DirtyChecker
	{
		static RgBrush _brushAttribute;
		static RgPen _penAttribute;
		static RgSymbol _symbolAttribute;
		static FontControlData _fontControlData;
		static RgShadow _shadowAttribute;
		static RgCellFormat _cellFormat;
		static RgTableFormat _tableFormat;
		static LayoutTableContentData _layoutTableContentData;
		static LayoutChartContentData _layoutChartContentData;
		static DocumentChartData _documentChartData;
		static MapScaleContentData _mapScaleContentData;
		static LayoutLegendContentData _layoutLegendContentData;
		/// <summary>
		/// When false, every SetInitialData, DataChanged, UpdateSizesAfterZoomChange and
		/// SizingInfoChanged call returns at once. Snapshots taken earlier stay in place and the
		/// panel's dirty state is not touched. The ShowDirtyState wrapper does not check this flag.
		/// </summary>
		private static bool _isActive = true;

		static NorthArrowDescription _northArrowDescription;

		#region LayerPresentations

		static AbcPresentationDescription _abcData;
		static CharacteristicsPresentationDescription _characteristicsData;
		[Obsolete("This is replaced by the _chartData15 member")]
		static ChartPresentationDescription _chartData;
		static ChartPresentationDescription15 _chartData15;
		static DelaunayPresentationDescription _delaunayData;
		static DistanceToMatchedLocationPresentationDescription _dist2MatchLocData;
		static DistanceToNextLocationPresentationDescription _dist2NextLocData;
		static DotDensityPresentationDescription _dotDensityData;
		static GridPresentationDescription _gridData;
		static PictogramPresentationDescription _pictogramData;
		static PortfolioPresentationDescription _portfolioData;
		static PrismPresentationDescription _prismData;
		static RadialPresentationDescription _radialData;
		static AbcLimitedPresentationDescription _abcLimitedData;
		static MatchedRadialPresentationDescription _matchedRadialData;
		static RubiniCharacteristicsPresentationDescription _rubiniCharData;
		static RubiniDistancesPresentationDescription _rubiniDistData;
		static SimplePresentationDescription _simpleData;
		static StarCharacteristicsPresentationDescription _starCharData;
		static StarDistancesPresentationDescription _starDistData;
		static FlowPresentationDescription _flowData;
		static SimplePresentationDescription _symbolData;
		static Symbol3DPortfolioPresentationDescription _symbol3DData;
		static ClusterPresentationDescription _clusterData;
		/// <summary>
		/// Shared by every layer presentation that takes sizing info. It is stored as passed,
		/// without DeepClone, and is compared only in SizingInfoChanged.
		/// </summary>
		static AttributeSizingInfo _sizingInfo;

		static LabelData _labelData;
		static LayoutElementSettingsControlData _layoutElementSettingsControlData;
		static MapSettingsControlData _mapSettingsControlData;
		static MapLayerSettingsControlData _mapLayerSettingsControlData;
		static LayerElementSettingsControlData _layerElementSettingsControlData;
		#endregion

        #region properties
        /// <summary>
        /// Lets callers pause tracking, for example while they fill controls programmatically, so
        /// that those fills neither replace snapshots nor change the dirty mark.
        /// </summary>
        public static bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }
        #endregion


        #region RgBrush
        /// <summary>
        /// Copies current data of the desription to temorary storage
        /// </summary>
        public static void SetInitialData(RgBrush brush)
		{
			try
			{
			    if (!_isActive)
			        return;

				// A null brush leaves the earlier snapshot and the dirty display unchanged.
				if (brush == null)
					return;

				_brushAttribute = brush.DeepClone();
				// Loading a snapshot always reports the panel as clean, because the editor now
				// matches what was stored.
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(false);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(RgBrush brush)
		{
			try
			{
			    if (!_isActive)
			        return;

				// If either side is missing, no comparison is made and the dirty display keeps its
				// last state. This covers DataChanged being called before any SetInitialData.
				if (brush == null || _brushAttribute == null)
					return;
				
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(!_brushAttribute.MembersEqual(brush));
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region RgPen
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(RgPen pen)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (pen == null)
					return;

				_penAttribute = pen.DeepClone();
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(false);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(RgPen pen)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (pen == null || _penAttribute == null)
					return;
				
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(!_penAttribute.MembersEqual(pen));
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion

		#region RgSymbol
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(RgSymbol symbol)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (symbol == null)
					return;

				_symbolAttribute = symbol.DeepClone();
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(false);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(RgSymbol symbol)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (symbol == null || _symbolAttribute == null)
					return;

				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(!_symbolAttribute.MembersEqual(symbol));
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion

		#region FontControlData
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(FontControlData fontControlData)
		{
			try
			{
			    if (!_isActive)
			        return;

				// There is no null check here, unlike the Rg* setters. A null argument throws
				// inside the try and is swallowed, so the old snapshot and the dirty display stay
				// as they were.
				_fontControlData = fontControlData.DeepClone();
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(false);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(FontControlData fontControlData)
		{
			try
			{
			    if (!_isActive)
			        return;

				// If no snapshot has been taken yet, this throws, the exception is swallowed, and
				// the display is left unchanged.
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(!_fontControlData.MembersEqual(fontControlData));
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion

		#region RgShadow
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(RgShadow shadow)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (shadow == null)
					return;

				_shadowAttribute = shadow.DeepClone();
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(false);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(RgShadow shadow)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (shadow == null || _shadowAttribute == null)
					return;
				
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(!_shadowAttribute.MembersEqual(shadow));
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion

		#region RgCellFormat
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(RgCellFormat cellFormat)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (cellFormat == null)
					return;

				_cellFormat = cellFormat.DeepClone();
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(false);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(RgCellFormat cellFormat)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (cellFormat == null || _cellFormat == null)
					return;
				
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(!_cellFormat.MembersEqual(cellFormat, false));
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion

		#region RgTableFormat
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(RgTableFormat tableFormat)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (tableFormat == null)
					return;

				_tableFormat = tableFormat.DeepClone();
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(false);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(RgTableFormat tableFormat)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (tableFormat == null || _tableFormat == null)
					return;
				
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(!_tableFormat.MembersEqual(tableFormat));
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion

		#region DocumentChartData
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(DocumentChartData chartData)
		{
			try
			{
			    if (!_isActive)
			        return;

				_documentChartData = chartData.DeepClone();
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(false);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(DocumentChartData chartData)
		{
			try
			{
			    if (!_isActive)
			        return;

				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(!_documentChartData.MembersEqual(chartData));
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion

		#region LayoutTableContentData
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(LayoutTableContentData ltcData)
		{
			try
			{
			    if (!_isActive)
			        return;

				_layoutTableContentData = ltcData.DeepClone();
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(false);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(LayoutTableContentData ltcData)
		{
			try
			{
			    if (!_isActive)
			        return;

				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(!_layoutTableContentData.MembersEqual(ltcData));
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion

		#region LayoutChartContentData
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(LayoutChartContentData lccData)
		{
			try
			{
			    if (!_isActive)
			        return;

				_layoutChartContentData = lccData.DeepClone();
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(false);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(LayoutChartContentData lccData)
		{
			try
			{
			    if (!_isActive)
			        return;

				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(!_layoutChartContentData.MembersEqual(lccData));
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion

		#region MapScaleContentData
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapScaleContentData mscData)
		{
			try
			{
			    if (!_isActive)
			        return;

				_mapScaleContentData = mscData.DeepClone();
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(false);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapScaleContentData mscData)
		{
			try
			{
			    if (!_isActive)
			        return;

				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(!_mapScaleContentData.MembersEqual(mscData));
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion

		#region LayoutLegendContentData
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(LayoutLegendContentData lcData)
		{
			try
			{
			    if (!_isActive)
			        return;

				_layoutLegendContentData = lcData.DeepClone();
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(false);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(LayoutLegendContentData lcData)
		{
			try
			{
			    if (!_isActive)
			        return;

				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(!_layoutLegendContentData.MembersEqual(lcData));
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion

		#region NorthArrowDescription
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(NorthArrowDescription naDescription)
		{
			try
			{
			    if (!_isActive)
			        return;

				_northArrowDescription = naDescription.DeepClone();
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(false);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(NorthArrowDescription naDescription)
		{
			try
			{
			    if (!_isActive)
			        return;

				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(!_northArrowDescription.MembersEqual(naDescription));
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion

		#region LayerPresentations
		#region ABC
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, AbcPresentationDescription abcData, AttributeSizingInfo sizingInfo)
		{
			try
			{
			    if (!_isActive)
			        return;

				_abcData = abcData.DeepClone();
				_sizingInfo = sizingInfo;
				// Unlike the style setters, this does not always report clean after loading. If
				// the layer currently shows another presentation type, the panel starts out dirty.
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Abc);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, AbcPresentationDescription abcData)
		{
			try
			{
			    if (!_isActive)
			        return;

				// The field comparison runs only when the presentation type is unchanged; a type
				// switch alone is enough to mark the panel dirty.
				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Abc) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_abcData != abcData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region Characteristics
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, CharacteristicsPresentationDescription characteristicsData)
		{
			try
			{
			    if (!_isActive)
			        return;

				_characteristicsData = characteristicsData.DeepClone();
				// The sizing info is taken from the cloned copy rather than passed in separately,
				// so it comes from the snapshot and not from the live description.
				_sizingInfo = _characteristicsData.SizingInfo;
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Characteristics);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, CharacteristicsPresentationDescription characteristicsData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Characteristics) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_characteristicsData != characteristicsData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region Chart (Deprecated)

		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		[Obsolete("This method is replaced by the SetInitialData(MapLayer mapLayer, ChartPresentationDescription15 chartData15) method")]
		public static void SetInitialData(MapLayer mapLayer, ChartPresentationDescription chartData)
		{
			try
			{
			    if (!_isActive)
			        return;

				_chartData = chartData.DeepClone();
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Chart);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		[Obsolete("This method is replaced by the DataChanged(MapLayer mapLayer, ChartPresentationDescription15 chartData15) method")]
		public static void DataChanged(MapLayer mapLayer, ChartPresentationDescription chartData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Chart) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_chartData != chartData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion Chart

		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		[Obsolete("This method is replaced by the UpdateSizesAfterZoomChange(ChartPresentationDescription15 chartData15) method")]
		public static void UpdateSizesAfterZoomChange(ChartPresentationDescription chartData)
		{
			try
			{
			    if (!_isActive)
			        return;

				// Sizes are matched by index, so when the number of chart descriptions differs,
				// the snapshot is left unchanged rather than pairing the wrong entries.
				if (_chartData.ChartDescriptions.Length != chartData.ChartDescriptions.Length)
					return;

				for (int i = 0; i < _chartData.ChartDescriptions.Length; i++)
				{
					_chartData.ChartDescriptions[i].LabelFont.Size = chartData.ChartDescriptions[i].LabelFont.Size;
					_chartData.ChartDescriptions[i].MaximumChartSize = chartData.ChartDescriptions[i].MaximumChartSize;
				}
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		#region Chart15
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, ChartPresentationDescription15 chartData15)
		{
			try
			{
				if (!_isActive)
					return;

				_chartData15 = chartData15.DeepClone();
				// Shares LayerPresentationType.Charts with the obsolete overload, but keeps its own
				// snapshot in _chartData15.
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Chart);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, ChartPresentationDescription15 chartData15)
		{
			try
			{
				if (!_isActive)
					return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Chart) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(!_chartData15.MembersEqual(chartData15));
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void UpdateSizesAfterZoomChange(ChartPresentationDescription15 chartData15)
		{
			// Copies only the label font size and the maximum chart size into the snapshot. This
			// way, size changes caused by zooming are not later counted as user edits. It does not
			// update the dirty display itself; the next DataChanged call does that.
			try
			{
				if (!_isActive)
					return;

				// Requires an earlier SetInitialData for this type. If it is missing, the
				// resulting exception is swallowed and nothing is copied.
				_chartData15.LabelFont.Size = chartData15.LabelFont.Size;
				_chartData15.MaximumChartSize = chartData15.MaximumChartSize;
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion Chart15

		#region Delaunay
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, DelaunayPresentationDescription delaunayData)
		{
			try
			{
			    if (!_isActive)
			        return;

				_delaunayData = delaunayData.DeepClone();
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Delaunay);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, DelaunayPresentationDescription delaunayData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Delaunay) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_delaunayData != delaunayData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region DistanceToMatchedLocation
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, DistanceToMatchedLocationPresentationDescription dist2MatchLocData, AttributeSizingInfo sizingInfo)
		{
			try
			{
			    if (!_isActive)
			        return;

				_dist2MatchLocData = dist2MatchLocData.DeepClone();
				_sizingInfo = sizingInfo;
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.DistanceToMatchedLocation);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, DistanceToMatchedLocationPresentationDescription dist2MatchLocData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.DistanceToMatchedLocation) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_dist2MatchLocData != dist2MatchLocData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region DistanceToNextLocation
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, DistanceToNextLocationPresentationDescription dist2NextLocData, AttributeSizingInfo sizingInfo)
		{
			try
			{
			    if (!_isActive)
			        return;

				_dist2NextLocData = dist2NextLocData.DeepClone();
				_sizingInfo = sizingInfo;
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.DistanceToNextLocation);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, DistanceToNextLocationPresentationDescription dist2NextLocData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.DistanceToNextLocation) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_dist2NextLocData != dist2NextLocData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region DotDensity
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, DotDensityPresentationDescription dotDensityData)
		{
			try
			{
			    if (!_isActive)
			        return;

				_dotDensityData = dotDensityData.DeepClone();
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.DotDensity);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, DotDensityPresentationDescription dotDensityData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.DotDensity) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_dotDensityData != dotDensityData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region Grid
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, GridPresentationDescription gridData)
		{
			try
			{
			    if (!_isActive)
			        return;

				_gridData = gridData.DeepClone();
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Grid);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, GridPresentationDescription gridData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Grid) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_gridData != gridData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region Pictogram
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, PictogramPresentationDescription pictogramData, AttributeSizingInfo sizingInfo)
		{
			try
			{
			    if (!_isActive)
			        return;

				_pictogramData = pictogramData.DeepClone();
				_sizingInfo = sizingInfo;
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Pictogram);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, PictogramPresentationDescription pictogramData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Pictogram) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_pictogramData != pictogramData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region Portfolio
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, PortfolioPresentationDescription portfolioData, AttributeSizingInfo sizingInfo)
		{
			try
			{
			    if (!_isActive)
			        return;

				_portfolioData = portfolioData.DeepClone();
				_sizingInfo = sizingInfo;
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Portfolio);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, PortfolioPresentationDescription portfolioData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Portfolio) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_portfolioData != portfolioData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region Prism
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, PrismPresentationDescription prismData)
		{
			try
			{
			    if (!_isActive)
			        return;

				_prismData = prismData.DeepClone();
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Prism);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, PrismPresentationDescription prismData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Prism) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_prismData != prismData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region Radial
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, RadialPresentationDescription radialData, AttributeSizingInfo sizingInfo)
		{
			try
			{
			    if (!_isActive)
			        return;

				_radialData = radialData.DeepClone();
				_sizingInfo = sizingInfo;
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Radial);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, RadialPresentationDescription radialData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Radial) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_radialData != radialData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region ABCLimited
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, AbcLimitedPresentationDescription abcLimitedData, AttributeSizingInfo sizingInfo)
		{
			try
			{
			    if (!_isActive)
			        return;

				_abcLimitedData = abcLimitedData.DeepClone();
				_sizingInfo = sizingInfo;
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.AbcLimited);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, AbcLimitedPresentationDescription abcLimitedData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.AbcLimited) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_abcLimitedData != abcLimitedData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region MatchedRadial
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, MatchedRadialPresentationDescription matchedRadialData, AttributeSizingInfo sizingInfo)
		{
			try
			{
			    if (!_isActive)
			        return;

				_matchedRadialData = matchedRadialData.DeepClone();
				_sizingInfo = sizingInfo;
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.MatchedRadial);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, MatchedRadialPresentationDescription matchedRadialData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.MatchedRadial) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_matchedRadialData != matchedRadialData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region RubiniCharacteristics
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, RubiniCharacteristicsPresentationDescription rubiniCharData, AttributeSizingInfo sizingInfo)
		{
			try
			{
			    if (!_isActive)
			        return;

				_rubiniCharData = rubiniCharData.DeepClone();
				_sizingInfo = sizingInfo;
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.RubiniCharacteristics);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, RubiniCharacteristicsPresentationDescription rubiniCharData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.RubiniCharacteristics) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_rubiniCharData != rubiniCharData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region RubiniDistances
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, RubiniDistancesPresentationDescription rubiniDistData, AttributeSizingInfo sizingInfo)
		{
			try
			{
			    if (!_isActive)
			        return;

				_rubiniDistData = rubiniDistData.DeepClone();
				_sizingInfo = sizingInfo;
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.RubiniDistances);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, RubiniDistancesPresentationDescription rubiniDistData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.RubiniDistances) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_rubiniDistData != rubiniDistData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region Simple
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData_Simple(MapLayer mapLayer, SimplePresentationDescription simpleData, AttributeSizingInfo sizingInfo)
		{
			// Named with a suffix because Symbols takes the same SimplePresentationDescription
			// type, so an overload would clash. The two keep separate snapshots, _simpleData and
			// _symbolData.
			try
			{
			    if (!_isActive)
			        return;

				_simpleData = simpleData.DeepClone();
				_sizingInfo = sizingInfo;
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Simple);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged_Simple(MapLayer mapLayer, SimplePresentationDescription simpleData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Simple) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_simpleData != simpleData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region StarCharacteristics
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, StarCharacteristicsPresentationDescription starCharData, AttributeSizingInfo sizingInfo)
		{
			try
			{
			    if (!_isActive)
			        return;

				_starCharData = starCharData.DeepClone();
				_sizingInfo = sizingInfo;
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.StarCharacteristics);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, StarCharacteristicsPresentationDescription starCharData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.StarCharacteristics) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_starCharData != starCharData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region StarDistances
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, StarDistancesPresentationDescription starDistData, AttributeSizingInfo sizingInfo)
		{
			try
			{
			    if (!_isActive)
			        return;

				_starDistData = starDistData.DeepClone();
				_sizingInfo = sizingInfo;
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.StarDistances);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, StarDistancesPresentationDescription starDistData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.StarDistances) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_starDistData != starDistData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region Arrow
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, FlowPresentationDescription flowData)
		{
			try
			{
			    if (!_isActive)
			        return;

				_flowData = flowData.DeepClone();
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Flow);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, FlowPresentationDescription flowData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Flow) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_flowData != flowData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region Symbols
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData_Symbols(MapLayer mapLayer, SimplePresentationDescription simpleData, AttributeSizingInfo sizingInfo)
		{
			// Same description type as Simple, but stored in _symbolData and checked against
			// LayerPresentationType.Symbol.
			try
			{
			    if (!_isActive)
			        return;

				_symbolData = simpleData.DeepClone();
				_sizingInfo = sizingInfo;
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Symbols);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged_Symbols(MapLayer mapLayer, SimplePresentationDescription simpleData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Symbols) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_symbolData != simpleData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion

		#region Symbol3DPortfolio
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, Symbol3DPortfolioPresentationDescription symbol3DData)
		{
			try
			{
			    if (!_isActive)
			        return;

				_symbol3DData = symbol3DData.DeepClone();
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Symbol3DPortfolio);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, Symbol3DPortfolioPresentationDescription symbol3DData)
		{
			try
			{
			    if (!_isActive)
			        return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Symbol3DPortfolio) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_symbol3DData != symbol3DData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion

		#region Cluster
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayer mapLayer, ClusterPresentationDescription clusterData)
		{
			try
			{
				if (!_isActive)
					return;

				_clusterData = clusterData.DeepClone();
				setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Cluster);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayer mapLayer, ClusterPresentationDescription clusterData)
		{
			try
			{
				if (!_isActive)
					return;

				if (setDirtyIfPresentationDiffers(mapLayer, LayerPresentationType.Cluster) == false)
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(!_clusterData.MembersEqual(clusterData));
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#endregion

		#region Others
		#region LabelData
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(LabelData labelData)
		{
			try
			{
			    if (!_isActive)
			        return;

				_labelData = labelData.DeepClone();
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(false);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(LabelData labelData)
		{
			try
			{
			    if (!_isActive)
			        return;

				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_labelData != labelData);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region MapSettingsControlData
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapSettingsControlData mapSettings)
		{
			try
			{
			    if (!_isActive)
			        return;

				_mapSettingsControlData = mapSettings.DeepClone();
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(false);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapSettingsControlData mapSettings)
		{
			try
			{
			    if (!_isActive)
			        return;

				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(!_mapSettingsControlData.MembersEqual(mapSettings));
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region LayoutElementSettingsControlData
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(LayoutElementSettingsControlData layoutElementSettings)
		{
			try
			{
			    if (!_isActive)
			        return;

				_layoutElementSettingsControlData = layoutElementSettings.DeepClone();
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(false);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(LayoutElementSettingsControlData layoutElementSettings)
		{
			try
			{
			    if (!_isActive)
			        return;

				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(!_layoutElementSettingsControlData.MembersEqual(layoutElementSettings));
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region MapLayerSettingsControlData
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(MapLayerSettingsControlData mapLayerSettings)
		{
			try
			{
			    if (!_isActive)
			        return;

				_mapLayerSettingsControlData = mapLayerSettings.DeepClone();
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(false);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(MapLayerSettingsControlData mapLayerSettings)
		{
			try
			{
			    if (!_isActive)
			        return;

				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(!_mapLayerSettingsControlData.MembersEqual(mapLayerSettings));
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region LayerElementSettingsControlData
		/// <summary>
		/// Copies current data of the desription to temorary storage
		/// </summary>
		public static void SetInitialData(LayerElementSettingsControlData layerElementSettings)
		{
			try
			{
			    if (!_isActive)
			        return;

				_layerElementSettingsControlData = layerElementSettings.DeepClone();
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(false);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Compares current data of the desription to temorary storage and outputs the result to GUI
		/// </summary>
		public static void DataChanged(LayerElementSettingsControlData layerElementSettings)
		{
			try
			{
			    if (!_isActive)
			        return;

				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(!_layerElementSettingsControlData.MembersEqual(layerElementSettings));
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#endregion

		#region Others
		/// <summary>
		/// Checks only the shared sizing info against the value stored by the last
		/// layer-presentation SetInitialData that took one. It does not look at the presentation
		/// type.
		/// </summary>
		public static void SizingInfoChanged(AttributeSizingInfo sizingInfo)
		{
			try
			{
			    if (!_isActive)
			        return;

				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(_sizingInfo != sizingInfo);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}

		/// <summary>
		/// Sets the panel state directly, even while IsActive is false, for callers that decide
		/// dirtiness themselves.
		/// </summary>
		public static void ShowDirtyState(bool dirty)
		{
			try
			{
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(dirty);
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
			}
		}
		#endregion
		#region helper functions
		/// <summary>
		/// Marks the panel dirty and returns true when the layer's active presentation differs from
		/// the type being edited. In that case the caller skips the field comparison, because a
		/// type switch always needs applying. Otherwise it clears the dirty mark and returns false
		/// so the caller can decide from the field comparison. If an exception occurs, it also
		/// returns false, and the caller then falls back to the field comparison.
		/// </summary>
		private static bool setDirtyIfPresentationDiffers(MapLayer mapLayer, LayerPresentationType presentationType)
		{
			try
			{
				if (mapLayer.Presentations.ActivePresentation.Type != presentationType)
				{
					GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(true);
					return true;
				}
				// Cleared here so that SetInitialData, which has no comparison of its own, reports
				// a clean panel when the type matches.
				GuiManager.Instance.MainForm.PresentationsControl.ShowDirtyState(false);
				return false;
			}
			catch
			{
				System.Diagnostics.Debugger.Break();
				return false;
			}
		}
		#endregion
	}
}
