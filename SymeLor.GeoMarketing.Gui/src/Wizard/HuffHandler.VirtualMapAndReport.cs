/*
 * Builds the Huff analysis report as a layout document. CreateReport loads the source,
 * unchanged-locations, market-share, sales-zone and allocation layers, then calls
 * CreateVirtualMap. That method places the layers in one map on a virtual layout, with only the
 * location layers shown and every analysis layer hidden until a page needs it. CreateReport then
 * adds pages to a LayoutReport in a fixed order: the overview map with the location table, the
 * potential map and table, an optional coverage map, pages for every location or only the chosen
 * one, and the log text. Its finally block removes the map layers, deletes the map, closes the
 * virtual layout and closes each layer whose loaded flag was set, whether or not the report was
 * finished. AddMarketShareMapAndTable shows the market-share layer only while one location's zones
 * are drawn, then hides it again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Reporting.Layout;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Shared.Huff;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	/// <summary>
	/// The actual implementation of Huff is in this class.
	/// </summary>
	partial class HuffHandler
	{
		#region Methods: Actions

		/// <summary>
		/// Inserts each given layer into a new map on a virtual layout and hands back the resulting
		/// map layers and symbols through out parameters. An input layer passed as null yields a
		/// null map layer. The unchanged-locations, potential-zones and market-share layers are
		/// used without a null check, so the caller must always pass them. Only the location layers
		/// stay visible. The reallocation, netto, coverage, potential-zone, market-share,
		/// allocation and market-share-change layers are inserted hidden, for later pages to switch
		/// on one at a time.
		/// </summary>
		private void CreateVirtualMap(Layer unchangedLocationsLayer, Layer newLocationsLayer, Layer closingLocationsLayer, Layer marketShareLayer, Layer reallocationSourceLayer, Layer reallocationTargetLayer, Layer potentialZonesLayer, Layer nettoChangesLayer, Layer[] allocationLayers, Layer[] marketShareChangesLayers, 
            Color newLocationsColor, Color closingLocationsColor, Color existingLocationsColor, 
            out Map map, out MapLayer unchangedLocationsMapLayer, out MapLayer newLocationsMapLayer, 
            out MapLayer closingLocationsMapLayer, out MapLayer reallocationSourceMapLayer, out MapLayer reallocationTargetMapLayer, out MapLayer marketShareMapLayer, out MapLayer potentialZonesMapLayer, out MapLayer coverageMapLayer, 
            out MapLayer positiveNettoChangesMapLayer, out MapLayer negativeNettoChangesMapLayer, 
            out MapLayer[] allocationMapLayers, out MapLayer[] marketShareChangesMapLayers, 
            out RgSymbol unchangedSymbol, out RgSymbol openingSymbol, out RgSymbol closingSymbol)
		{
            // The report settings supply every symbol and label font set below.
            ReportSettings reportSettings = _Project.Application.Settings.GetReportSettings();				
			SymeLor.GeoMarketing.Api.Layout virtualLayout = SymeLor.GeoMarketing.Gui.GuiManager.RegioApplication.Project.CreateVirtualLayout();
			// Create Map, insert layer and set options
			virtualLayout.GetFirstPage().Section.Size = new Size(WIDTH, HEIGHT);
			// The map spans the whole page section just sized, from 0 to WIDTH - 1 across and from
			// HEIGHT - 1 to 0 down.
			map = virtualLayout.GetFirstPage().AddMap(new SymeLor.GeoMarketing.Shared.RECTANGLE(0, HEIGHT - 1, WIDTH - 1, 0), null);
			// A transparent pen keeps the map's outline from being drawn.
			map.Pen = new RgPen(Color.Transparent);

            unchangedLocationsMapLayer = map.ElementRoot.InsertLayer(unchangedLocationsLayer, -1);

            closingLocationsMapLayer = null;
            if (closingLocationsLayer != null)
            {
                closingLocationsMapLayer = map.ElementRoot.InsertLayer(closingLocationsLayer, -1);
            }

            newLocationsMapLayer = null;
            if (newLocationsLayer != null)
            {
                newLocationsMapLayer = map.ElementRoot.InsertLayer(newLocationsLayer, -1);
            }

            reallocationSourceMapLayer = null;
            if (reallocationSourceLayer != null)
            {
                reallocationSourceMapLayer = map.ElementRoot.InsertLayer(reallocationSourceLayer, -1);
                reallocationSourceMapLayer.IsVisible = false;
            }

            reallocationTargetMapLayer = null;
            if (reallocationTargetLayer != null)
            {
                reallocationTargetMapLayer = map.ElementRoot.InsertLayer(reallocationTargetLayer, -1);
                reallocationTargetMapLayer.IsVisible = false;
            }

            positiveNettoChangesMapLayer = null;
            negativeNettoChangesMapLayer = null;
            if (nettoChangesLayer != null)
            {
                // The same netto-changes layer is inserted twice, as two separate hidden map
                // layers. One is labelled with the font for new locations, the other with the font
                // for closed ones.
                positiveNettoChangesMapLayer = map.ElementRoot.InsertLayer(nettoChangesLayer, -1);
                positiveNettoChangesMapLayer.IsVisible = false;
                negativeNettoChangesMapLayer = map.ElementRoot.InsertLayer(nettoChangesLayer, -1);
                negativeNettoChangesMapLayer.IsVisible = false;

                positiveNettoChangesMapLayer.LabelColumns = new string[] { positiveNettoChangesMapLayer.Layer.IdColumn.Key };
                negativeNettoChangesMapLayer.LabelColumns = new string[] { negativeNettoChangesMapLayer.Layer.IdColumn.Key };

                positiveNettoChangesMapLayer.SetLabelFonts(RegioConstants.AllObjects, new RgFont[] { reportSettings.HuffLocationFontNew }, AttributeUpdateType.All);
                negativeNettoChangesMapLayer.SetLabelFonts(RegioConstants.AllObjects, new RgFont[] { reportSettings.HuffLocationFontClosed }, AttributeUpdateType.All);

                // These constant flags are set only after the label fonts above have been
                // assigned.
                positiveNettoChangesMapLayer.HasConstantSymbols = true;
                positiveNettoChangesMapLayer.HasConstantFonts = true;
                negativeNettoChangesMapLayer.HasConstantSymbols = true;
                negativeNettoChangesMapLayer.HasConstantFonts = true;
            }
            
			// Unchanged and closing locations are labelled by the source ID column. New locations
			// are labelled by their own layer's ID column.
			unchangedLocationsMapLayer.LabelColumns = new string[]{ SourceIDColumn.ToString() };
            if (closingLocationsLayer != null)
            {
                closingLocationsMapLayer.LabelColumns = new string[] { SourceIDColumn.ToString() };
            }
            if (newLocationsLayer != null)
            {
                newLocationsMapLayer.LabelColumns = new string[] { newLocationsLayer.IdColumn.Key };
            }

            // Ensure that all visible layers are set up
            List<int> removedClosingLocations = new List<int>();
			// The visibility changes are grouped in one transaction. On any exception it is rolled
			// back and the exception is rethrown, so the layout never keeps half-applied
			// visibility.
			virtualLayout.StartTransaction("SetVisibility");
			try
			{
				unchangedLocationsMapLayer.SetObjectsVisible(RegioConstants.AllObjects, false);
                unchangedLocationsMapLayer.SetObjectsVisible(RegioConstants.AllObjects, false);

                // All unchanged locations were hidden above, so only these keys become visible. A
                // key is shown only if it is at least 0 and exists in the layer. For example, an
                // entry of -1 in SourceKeys leaves nothing shown.
                for (int i = 0; i < SourceKeys.Length; i++)
                {
                    if (SourceKeys[i] > -1 && unchangedLocationsMapLayer.Layer.ObjectKeyExists(SourceKeys[i]))
                    {
                        unchangedLocationsMapLayer.SetObjectsVisible(SourceKeys[i], true);
                        unchangedLocationsMapLayer.SetLabelsVisible(SourceKeys[i], true);
                    }
				}	

				if (newLocationsMapLayer != null)
				{
					newLocationsMapLayer.SetObjectsVisible(RegioConstants.AllObjects, true);
					newLocationsMapLayer.SetLabelsVisible(RegioConstants.AllObjects, true);
                }
                if (closingLocationsMapLayer != null)
                {
                    closingLocationsMapLayer.SetObjectsVisible(RegioConstants.AllObjects, true);
                    closingLocationsMapLayer.SetLabelsVisible(RegioConstants.AllObjects, true);
                }
				virtualLayout.CommitTransaction();
			}
			catch
			{
				virtualLayout.RollbackTransaction();
				throw;
			}

            // Labels are now drawn only for selected objects. Overlap control on these layers
            // keeps their labels from colliding.
            unchangedLocationsMapLayer.SetLabelVisibility(RegioConstants.AllObjects, LabelVisibility.WhenObjectIsSelected);
            unchangedLocationsMapLayer.LabelOverlappingControlActive = true;
			if (newLocationsMapLayer != null)
			{
				newLocationsMapLayer.SetLabelVisibility(RegioConstants.AllObjects, LabelVisibility.WhenObjectIsSelected);
				newLocationsMapLayer.ShowLabelsOnTop = true;
                newLocationsMapLayer.LabelOverlappingControlActive = true;
			}
            if (closingLocationsMapLayer != null)
            {
                closingLocationsMapLayer.SetLabelVisibility(RegioConstants.AllObjects, LabelVisibility.WhenObjectIsSelected);
                closingLocationsMapLayer.ShowLabelsOnTop = true;
                closingLocationsMapLayer.LabelOverlappingControlActive = true;
            }

            // Every background map of the routing project is inserted, except those whose metadata
            // key ends in " pointplus" or " db".
            foreach (BackgroundMap background in RoutingProject.BackgroundMaps)
            {
                if (!background.MetadataKey.EndsWith(" pointplus") && !background.MetadataKey.EndsWith(" db"))
                {
                    map.ElementRoot.InsertBackgroundMap(background, -1);
                }
            }

            coverageMapLayer = null;
            // A coverage layer is added only when a coverage layer key is set.
            if (!string.IsNullOrEmpty(CoverageLayerKey))
            {
                coverageMapLayer = map.ElementRoot.InsertLayer(SymeLor.GeoMarketing.Gui.GuiManager.RegioApplication.Project.Layers[CoverageLayerKey], -1);
                coverageMapLayer.SetObjectsVisible(RegioConstants.AllObjects, true);
                // The presentation is set only for the first column whose key matches
                // CoverageColumnID. If no column matches, the coverage layer keeps its default
                // look but is still hidden below.
                for (int j = 0; j < coverageMapLayer.Layer.Columns.Count; j++) 
                {
                    if (coverageMapLayer.Layer.Columns[j].Key == CoverageColumnID.ToString())
                    {
                        string key = coverageMapLayer.Layer.Columns[j].Key;
                        SimplePresentationDescription spd = DialogManager.Instance.GetSimplePresentationDescription(coverageMapLayer.Layer.Key, key);
                        if (spd.ColumnKey == RegioConstants.NoColumnKey.ToString())
                        {
                            // A non-numeric column key means no usable presentation exists yet, so
                            // a fixed one with MaxColors unit ranges is built: (0,1] ... (9,10],
                            // labelled "≤ 1" ... "≤ 10", over the coverage the Backend scales to 10
                            // (its largest value is 10); the subtitle receives 0 and 10.
                            int count = RegioConstants.SimpleColorTheming_MaxColors;
                            Api.Range[] ranges = new Api.Range[count];
                            string[] rangeStrings = new string[RegioConstants.SimpleColorTheming_MaxColors];
                            Color[] colors = GetPresentationColors(count);
                            for (int k = 0; k < count; k++)
                            {
                                // Each range gets a solid brush and a 0.6 pen in the same colour,
                                // plus an empty symbol.
                                RgBrush brush = new RgBrush();
                                brush.Type = RegioBrushType.Solid;
                                brush.ForeColor = colors[k];
                                RgSymbol s = new RgSymbol();
                                RgPen pen = new RgPen();
                                pen.Size = 0.6f;
                                pen.Color = colors[k];
                                // The range for k runs from k to k + 1. Because of
                                // HighValueIncluded below, a value of exactly 3 falls in the range
                                // for k = 2, labelled "≤ 3".
                                ranges[k] = new Api.Range(k, (k + 1));
                                ranges[k].Brush = brush;
                                ranges[k].Pen = pen;
                                ranges[k].Symbol = s;
                                rangeStrings[k] = "#\t≤ " + (k + 1).ToString("G");
                            }
                            spd.ColumnKey = key;
                            spd.DrawObjectOutlines = false;
                            spd.LegendTitle = coverageMapLayer.Layer.Name;
                            spd.LegendSubtitle = SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("Huff_Report_CoverageLegendSubtitle", ranges[0].LowValue, ranges[count - 1].HighValue);
                            spd.RangeBoundsMode = RangeBoundsMode.HighValueIncluded;
                            spd.Ranges = ranges;
                            spd.LegendColumns = 2;
                            spd.UseDefaultLegendText = false;
                            spd.LegendRangeStrings = rangeStrings;
                        }
                        // The presentation is either the one already stored for this column or the
                        // fixed one just built. The loop stops at the first match.
                        coverageMapLayer.Presentations.Simple.Initialize(spd);
                        coverageMapLayer.Presentations.Simple.Activate();
                        break;
                    }
                }
                // The coverage layer stays hidden in the shared map. CreateReport passes it to
                // AddCoverageMap for its own page.
                coverageMapLayer.IsVisible = false;
            }

			// The potential-zones layer gets the sales-zones layer from CreateReport. It stays
			// hidden until the potential-zone pages use it.
			potentialZonesMapLayer = map.ElementRoot.InsertLayer(potentialZonesLayer, -1);
			potentialZonesMapLayer.IsVisible = false;

			marketShareMapLayer = map.ElementRoot.InsertLayer(marketShareLayer, -1);
			marketShareMapLayer.IsVisible = false;

            // The output array is null when the input is null or empty. Otherwise it holds one
            // hidden map layer per input layer, in the same order. CreateReport relies on index 0
            // for the chosen-location report.
            allocationMapLayers = null;
			if (allocationLayers != null && allocationLayers.Length > 0)
			{
				allocationMapLayers = new MapLayer[allocationLayers.Length];
				for (int i = 0; i < allocationLayers.Length; i++)
				{
					allocationMapLayers[i] = map.ElementRoot.InsertLayer(allocationLayers[i], -1);
					allocationMapLayers[i].IsVisible = false;
				}
			}

            marketShareChangesMapLayers = null;
			if (marketShareChangesLayers != null && marketShareChangesLayers.Length > 0)
			{
				marketShareChangesMapLayers = new MapLayer[marketShareChangesLayers.Length];
				for (int i = 0; i < marketShareChangesLayers.Length; i++)
				{
					marketShareChangesMapLayers[i] = map.ElementRoot.InsertLayer(marketShareChangesLayers[i], -1);
					marketShareChangesMapLayers[i].IsVisible = false;
				}
			}

			// After AutoOrder, the location layers are moved to the end of the root element list
			// in the order unchanged, new, closing. This keeps the automatic ordering from
			// deciding where they sit.
			map.AutoOrder();
			unchangedLocationsMapLayer.MoveTo(map.ElementRoot, map.ElementRoot.MapElements.Count);
			if (newLocationsMapLayer != null)
			{
                newLocationsMapLayer.MoveTo(map.ElementRoot, map.ElementRoot.MapElements.Count);
			}
            if (closingLocationsMapLayer != null)
			{
                closingLocationsMapLayer.MoveTo(map.ElementRoot, map.ElementRoot.MapElements.Count);
			}

            // One label description is shared by all three location layers. Labels are unrotated,
            // centred and aligned top-centre, with no connection line.
            LabelDescription labelDescription = new LabelDescription();
            labelDescription.Angle = 0;
            labelDescription.DisplayAtLabelPoint = false;
            labelDescription.DrawConnectionLine = false;
            labelDescription.InnerAlignment = HorizontalAlignment.Center;
            labelDescription.OuterAlignment = ContentAlignment.TopCenter;

			// When the layer has no objects, the out symbol stays a new empty RgSymbol and no
			// symbol or font is applied. The opening and closing symbols do the same when their
			// layer is absent.
			unchangedSymbol = new RgSymbol();
			if (unchangedLocationsLayer.ObjectCount > 0)
			{
				unchangedSymbol = reportSettings.HuffSymbol;
				unchangedLocationsMapLayer.Presentations.Individual.SetSymbol(RegioConstants.AllObjects, unchangedSymbol, AttributeUpdateType.All);
				unchangedLocationsMapLayer.SetLabelFonts(RegioConstants.AllObjects, new RgFont[] { reportSettings.HuffLocationFont }, AttributeUpdateType.All);

                unchangedLocationsMapLayer.SetLabelDescription(RegioConstants.AllObjects, labelDescription);
            }
			

			openingSymbol = new RgSymbol();
			if (newLocationsMapLayer != null)
			{
				openingSymbol = reportSettings.HuffSymbolNew;
				newLocationsMapLayer.Presentations.Individual.SetSymbol(RegioConstants.AllObjects, openingSymbol, AttributeUpdateType.All);				
				newLocationsMapLayer.SetLabelFonts(RegioConstants.AllObjects, new RgFont[] { reportSettings.HuffLocationFontNew }, AttributeUpdateType.All);

                newLocationsMapLayer.SetLabelDescription(RegioConstants.AllObjects, labelDescription);
            }

			closingSymbol = new RgSymbol();
			if (closingLocationsMapLayer != null)
			{
				closingSymbol = reportSettings.HuffSymbolClosed;
                // Closed symbols and fonts are set object by object. They go to each closing
                // location and to the origin of each relocated new location, a new location with
                // RelocationIndex >= 0. Both are row indices turned into object keys through
                // SourceLayer. For example, a new location with RelocationIndex 3 marks the source
                // object in row 3 as closed.
                for (int i = 0; i < _ClosingLocations.Length; i++)
                {
                    closingLocationsMapLayer.Presentations.Individual.SetSymbol(SourceLayer.GetObjectKey(_ClosingLocations[i]), closingSymbol, AttributeUpdateType.All);
                    closingLocationsMapLayer.SetLabelFonts(SourceLayer.GetObjectKey(_ClosingLocations[i]), new RgFont[] { reportSettings.HuffLocationFontClosed }, AttributeUpdateType.All);
                }
				for (int i = 0; i < _NewLocations.Length; i++)
				{
					if (_NewLocations[i].RelocationIndex >= 0)
					{
                        closingLocationsMapLayer.Presentations.Individual.SetSymbol(SourceLayer.GetObjectKey(_NewLocations[i].RelocationIndex), closingSymbol, AttributeUpdateType.All);
                        closingLocationsMapLayer.SetLabelFonts(SourceLayer.GetObjectKey(_NewLocations[i].RelocationIndex), new RgFont[] { reportSettings.HuffLocationFontClosed }, AttributeUpdateType.All);
					}
				}
			}
			// The constant flags are set only after the symbols and fonts have been applied.
			if (newLocationsMapLayer != null) 
			{
				newLocationsMapLayer.HasConstantSymbols = true;
				newLocationsMapLayer.HasConstantFonts = true;
			}
            if (closingLocationsMapLayer != null)
			{
                closingLocationsMapLayer.HasConstantSymbols = true;
                closingLocationsMapLayer.HasConstantFonts = true;
			}
			unchangedLocationsMapLayer.HasConstantFonts = true;
			unchangedLocationsMapLayer.HasConstantSymbols = true;
		}

		/// <summary>
		/// The table of contents is followed by a page break, so the next content starts on a new
		/// page.
		/// </summary>
		private void AddTableOfContents(ReportContainer container)
		{
			// Add table of contents and page break
			container.AddTOC();
			container.AddPageBreak();
		}

		/// <summary>
		/// Builds the whole report and stores the finished layout in _ReportLayout. The two
		/// dictionaries map a pair of (source-layer object index, zone number) to an object index
		/// in the market-share layer or the sales-zone layer. They are handed to the per-location
		/// pages. Layers are loaded here and always closed in finally.
		/// </summary>
		private void CreateReport(SymeLor.GeoMarketing.Shared.Progress outerProgress, int sortedChosenLocation, Dictionary<PairOf<int>, int> marketShareZonesIndices, 
            Dictionary<PairOf<int>, int> salesZonesIndices)
        {
            int resolution = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().BitmapsResolution;

            // These fixed colours are passed to CreateVirtualMap and to the location info table.
            Color newLocationsColor = Color.Blue;
            Color closingLocationsColor = Color.Red;
            Color existingLocationsColor = Color.Gray;

			// Safety catch...
			if (SourceKeys == null || SourceKeys.Length == 0)
			{
				// With no source keys there is nothing to report. The method returns before any
				// layer is loaded, and no layout is shown.
				return;
			}

			int progressTotalsteps = RepresentationType.ChosenLocation == RegioConstants.NoObject ? 7 + 4 * SourceKeys.Length : 11;
			// The child progress expects SourceKeys.Length * 3 + 8 steps. With 4 locations, that
			// is 20 steps.
			Shared.Progress progress = outerProgress.CreateChild("Progress_CreateHuffReport", 0, SourceKeys.Length * 3 + 8, true);
			GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStart(progress);

            // Each loaded flag is set just before its Load call. If Load throws, finally still
            // closes that layer along with those opened before it.
            bool[] allocationLayersLoaded = new bool[0];
            if (AllocationLayerKeys != null)
            {
                allocationLayersLoaded = new bool[AllocationLayerKeys.Length];
                for ( int i = 0; i < allocationLayersLoaded.Length; i++)
                {
                    allocationLayersLoaded[i] = false;
                }
            }
            bool isUnchangedLocationsLayerLoaded = false;
            bool isSourceLayerLoaded = false;
            bool isMarketShareLayerLoaded = false;
            bool isSalesZonesLayerLoaded = false;
            Layer[] allocationLayers = null;
            Layer unchangedLocationsLayer = null;
            Layer marketShareLayer = null;
            Layer salesZonesLayer = null;
            LayoutReport report = null;
            Map map = null;
            MapLayer unchangedLocationsMapLayer = null, newLocationsMapLayer = null, closingLocationsMapLayer = null;
            MapLayer reallocationSourceMapLayer = null, reallocationTargetMapLayer = null;
            MapLayer marketShareMapLayer = null, potentialZonesMapLayer = null, coverageMapLayer = null, positiveNettoChangesMapLayer = null, negativeNettoChangesMapLayer = null;
            MapLayer[] allocationMapLayers = null, marketShareChangesMapLayers = null;
			try 
			{
                isSourceLayerLoaded = true;
                Load(SourceLayer);
                unchangedLocationsLayer = GuiManager.RegioApplication.Project.Layers[UnchangedLocationsLayerKey];
                isUnchangedLocationsLayerLoaded = true;
                Load(unchangedLocationsLayer);
                marketShareLayer = GuiManager.RegioApplication.Project.Layers[MarketShareLayerKey];
                isMarketShareLayerLoaded = true;
                Load(marketShareLayer);
                salesZonesLayer = GuiManager.RegioApplication.Project.Layers[SalesZonesLayerKey];
                isSalesZonesLayerLoaded = true;
                Load(salesZonesLayer);
                if (AllocationLayerKeys != null)
				{
					allocationLayers = new Layer[AllocationLayerKeys.Length];
					for (int i = 0 ; i < AllocationLayerKeys.Length; i++)
					{
						allocationLayers[i] = GuiManager.RegioApplication.Project.Layers[AllocationLayerKeys[i]];
                        allocationLayersLoaded[i] = true;
						Load(allocationLayers[i]);
					}
				}

				// --- LOAD COMPLETE ---

				// Set up report
                report = ReportManager.Instance.CreateLayoutReport(SymeLor.GeoMarketing.Gui.GuiManager.RegioApplication, null, SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("Huff_Report_IsReportTitle"), _Author, 
                    new Size(WIDTH, HEIGHT), new Margins(PADDING, PADDING, 2500, 2000), PADDING, true, true);
				// Progress advances once after each major page group below.
				NextProgressStep(progress);

				// Add header, footer
				InsertHeaderLogo(report);
				report.AddFooter();

				// Build map page

                // Prepare map
				RgSymbol unchangedSymbol, openingSymbol, closingSymbol;
                // Only the unchanged-locations, market-share, sales-zone (as potential zones) and
                // allocation layers are passed, plus coverage when its key is set. The new,
                // closing, reallocation, netto and market-share-change outputs therefore come back
                // null.
                CreateVirtualMap(unchangedLocationsLayer, null, null, marketShareLayer, null, null, salesZonesLayer, null, allocationLayers, null, newLocationsColor, closingLocationsColor, existingLocationsColor,
                    out map, out unchangedLocationsMapLayer, out newLocationsMapLayer, out closingLocationsMapLayer, out reallocationSourceMapLayer, out reallocationTargetMapLayer, out marketShareMapLayer, out potentialZonesMapLayer, out coverageMapLayer,
                    out positiveNettoChangesMapLayer, out negativeNettoChangesMapLayer, out allocationMapLayers, out marketShareChangesMapLayers, out unchangedSymbol, out openingSymbol, out closingSymbol);

				int[] markerOptions;
                int[][] mapPositions;
				// The fit-in parameters come from the unchanged locations only. mapPositions[0] is
				// reused later for the potential map page.
				GetFitInParams(unchangedLocationsMapLayer, null, null, out markerOptions, out mapPositions);

				NextProgressStep(progress);

                report.AddHeading(SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("Huff_Report_OverviewBranchNetwork"), ReportAlignment.Left, true);
                // The flow has two columns of equal width. The overview map goes first, then the
                // location table follows the flow break.
                report.CreateFlow(new float[] { 0.5f, 0.5f }, PADDING);

                report.AddHeading1(SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("Huff_Report_OverviewMap"), ReportAlignment.Left, true);
				AddOverviewMap(report, map, markerOptions, mapPositions);
                report.AddFlowBreak();

                report.AddHeading1(SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("Huff_Report_ChosenLocations"), ReportAlignment.Left, true);
				// An empty list is passed for this call.
				AddLocationInfoTable(report, new List<int>(), newLocationsColor, closingLocationsColor);

                report.CloseFlow();
                report.AddSectionBreak();
				NextProgressStep(progress);
				
				// Build enriched map page
				AddLocationPotentialMap(report, unchangedLocationsMapLayer, mapPositions[0]);

				NextProgressStep(progress);

				// Build potential table page
				AddLocationPotentialTable(report, unchangedLocationsLayer);

				NextProgressStep(progress);

				// Build coverage map page
				if (coverageMapLayer != null)
				{
					// The coverage layer is removed once its page is built and set to null, so
					// finally does not try to remove it a second time.
					AddCoverageMap(report, coverageMapLayer);
					coverageMapLayer.Remove();
					coverageMapLayer = null;
				}

				NextProgressStep(progress);

				// Build location specific pages
				report.AddHeading(SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("Huff_Report_DetailsForLocations"), ReportAlignment.Left, true);

				// NoObject means every location in SourceKeys gets its own pages. Otherwise only
				// the chosen location (FocusedKeys[0]) is reported, with an allocated-share map in
				// place of the potential-zone pages.
				if (RepresentationType.ChosenLocation == RegioConstants.NoObject)
				{
					// Add pages for each location group
					NextProgressStep(progress);
                    // Each location in SourceKeys gets a map page, its market-share pages, its
                    // potential-zone pages and a distance chart. Memory is cleaned up after every
                    // location.
                    for (int byLocationGroup = 0; byLocationGroup < SourceKeys.Length; byLocationGroup++)
					{
						int key = SourceKeys[byLocationGroup];

                        // Add map page
                        string locationName = AddLocationMap(report, map, unchangedLocationsMapLayer.Index, key);
                        //Add TABLE page for MarketShareZones and Potential zone
                        int index = SourceLayer.GetObjectIndex(key);
                        AddMarketShareMapAndTable(report, unchangedLocationsMapLayer, key, index, locationName, marketShareMapLayer, marketShareZonesIndices);
                        NextProgressStep(progress);
						AddPotentialZoneMapAndTable(report, unchangedLocationsMapLayer, key, index, locationName, potentialZonesMapLayer, salesZonesIndices);

	                    NextProgressStep(progress);

                        // Add distance per potential chart
                        AddPotentialPerDistanceChartForSpecificLocation(report, byLocationGroup, locationName, true);

						NextProgressStep(progress);

				        map.Layout.Application.MemoryCleanup();
					}
				}
				else // for specific location group page
				{
                    int key;
                    // The row is the location's position in SourceKeys and feeds the chart. The
                    // name is the formatted source-ID value of the chosen object in the
                    // unchanged-locations layer.
                    int row = GetChosenLocationRow(out key);
                    int unchangedLocationIndex = unchangedLocationsLayer.Columns[_SourceIDColumn.ToString()].Index;
                    string locationName = unchangedLocationsLayer.GetFormattedValue(unchangedLocationsLayer.GetObjectIndex(key), unchangedLocationIndex);

                    NextProgressStep(progress);

                    int index = SourceLayer.GetObjectIndex(key);
                    AddMarketShareMapAndTable(report, unchangedLocationsMapLayer, key, index, locationName, marketShareMapLayer, marketShareZonesIndices);

                    // Uses the first allocation map layer and the first allocated-share column,
                    // made for the chosen location.
                    AddAllocatedMarketShareMap(report, key, locationName, allocationMapLayers[0], AllocatedMarketShareColumnIDs[0].ToString(), unchangedLocationsMapLayer);
                    // Both the allocated-share map and this step advance progress, and the chart
                    // gets its own step before and after.
                    NextProgressStep(progress);

                    NextProgressStep(progress);
                    AddPotentialPerDistanceChartForSpecificLocation(report, row, locationName, false);
                    NextProgressStep(progress);
				}

				// The log heading and the summary text always close the report.
				report.AddHeading(SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("Huff_LogTitle"), ReportAlignment.Left, true);
				report.AddText(_Summary);
				
				NextProgressStep(progress);

				// _ReportLayout is assigned only when every page was built without an exception.
				_ReportLayout = report.FinishReport();
			}
			catch (Exception)
			{
				// On failure the partial report is cancelled and progress is marked last before
				// the exception is rethrown.
				if (report != null)
				{
					report.CancelReport();
				}
				progress.IsLast = true;

				throw;
			}
			finally
			{
                // This cleanup runs on success and on failure alike.
                report = null;

				if (map != null)
				{
					// Each map layer still held is looked up by key and removed. The map element
					// is then deleted and the virtual layout closed, so the layout has no further
					// use after this point.
					map.ElementRoot.SearchElementByKey(unchangedLocationsMapLayer.Key).Remove();
					if (marketShareMapLayer != null)
					{
						map.ElementRoot.SearchElementByKey(marketShareMapLayer.Key).Remove();
					}
                    if (potentialZonesMapLayer != null)
                    {
                        map.ElementRoot.SearchElementByKey(potentialZonesMapLayer.Key).Remove();
                    }

                    if (coverageMapLayer != null)
                    {
                        map.ElementRoot.SearchElementByKey(coverageMapLayer.Key).Remove();
                    }
                    if (allocationMapLayers != null)
                    {
                        for (int i = 0; i < allocationMapLayers.Length; i++)
                        {
                            map.ElementRoot.SearchElementByKey(allocationMapLayers[i].Key).Remove();
                        }
                    }

                    map.Layout.GetFirstPage().DeleteElements(new int[] { map.Key });
                    map.Layout.Project.CloseVirtualLayout(map.Layout);
				}

                // Only layers whose flag was set are closed. A layer that was never reached
                // because an earlier step threw is left alone.
                if (isSourceLayerLoaded)
                {
                    Close(SourceLayer);
                }
                if (isUnchangedLocationsLayerLoaded)
                {
                    Close(unchangedLocationsLayer);
                }
                if (isMarketShareLayerLoaded)
                {
                    Close(marketShareLayer);
                }
				if (allocationLayersLoaded != null)
				{
					for (int i = 0; i < allocationLayersLoaded.Length; i++)
					{
						if (allocationLayersLoaded[i])
						{
							Close(allocationLayers[i]);
						}
					}
				}
                if (isSalesZonesLayerLoaded)
                {
                    Close(salesZonesLayer);
                }

				// Progress is reset on both paths.
				GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressReset(progress);
			}
            // Reached only after success, because the catch block rethrows.
            GuiComponentAccessor.Instance.SetResourceVisible(_ReportLayout, true); 
            // The window holds the report now: the open left by its building is closed, or the
            // layout and the layers on its maps would count as open twice (open elsewhere).
            _Project.CloseResource(_ReportLayout);
		}

        /// <summary>
        /// The location chosen for the one-location report (FocusedKeys[0]) and its row in the
        /// chart data, which holds a row for every location in SourceKeys, only the chosen one filled.
        /// </summary>
        private int GetChosenLocationRow(out int key)
        {
            // FocusedKeys must hold at least one key. IndexOf returns -1 when the chosen key is
            // not in SourceKeys.
            key = FocusedKeys[0];
            return Array.IndexOf(SourceKeys, key);
        }

        /// <summary>
        /// Adds one location's market-share zone map and zone table, and does nothing when the
        /// dictionary is empty. While the pages are built, only this location's label is shown and
        /// the market-share layer is made visible. Afterwards the layer is hidden again and every
        /// location label is made visible.
        /// </summary>
        private void AddMarketShareMapAndTable(LayoutReport report, MapLayer locationsMapLayer, int locationKey, int locationIndex, string locationName,
            MapLayer marketShareMapLayer, Dictionary<PairOf<int>, int> marketShareZonesIndices)
        {
            if (marketShareZonesIndices.Count > 0)
            {
                locationsMapLayer.SetLabelsVisible(RegioConstants.AllObjects, false);
                locationsMapLayer.SetLabelsVisible(locationKey, true);
                marketShareMapLayer.IsVisible = true;
                Layer iv_layer = marketShareMapLayer.Layer;
                Column iv_hierarchyColumn = iv_layer.Columns[MarketShareZonesSourceColumnKey];
                // The table columns are the ID column first, then every column that is not an ID
                // column, an owner column or the hierarchy column.
                List<string> iv_columns = new List<string>();
                iv_columns.Add(iv_layer.IdColumn.Name);
                for (int i = 0; i < iv_layer.Columns.Count; i++)
                {
                    if (!iv_layer.Columns[i].IsIdColumn && !iv_layer.Columns[i].IsOwnerColumn && (i != iv_hierarchyColumn.Index))
                    {
                        iv_columns.Add(iv_layer.Columns[i].Name);
                    }
                }
                List<int> iv_objectKeys = new List<int>();
                // Only zone numbers 0 to 9 are looked up, and missing pairs are skipped. If pairs
                // (5,0), (5,1) and (5,3) exist for location index 5, three zone objects are
                // collected.
                for (int i = 0; i < 10; i++)
                {
                    PairOf<int> keys = new PairOf<int>(locationIndex, i);
                    if (marketShareZonesIndices.ContainsKey(keys))
                    {
                        iv_objectKeys.Add(iv_layer.GetObjectKey(marketShareZonesIndices[keys]));
                    }
                }
                // With no zones found, no pages are added, but the visibility is still restored
                // below.
                if (iv_objectKeys.Count > 0)
                {
                    InsertMarketShareZonesMap(report, locationName, marketShareMapLayer, iv_objectKeys);
                    report.AddPageBreak();
                    InsertMarketShareZonesTable(report, marketShareMapLayer, iv_hierarchyColumn, iv_columns, locationName, iv_objectKeys);
                }
                marketShareMapLayer.IsVisible = false;
                locationsMapLayer.SetLabelsVisible(RegioConstants.AllObjects, true);
            }
        }
        #endregion
	}
}
