using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.Shared;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinTabControl;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Reporting.Layout;
using System.Drawing;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// class for implementing Huff specific workflow specifications
    /// </summary>
    internal partial class HuffHandler
    {
        /// <summary>
        /// method for creating the what if scenario report
        /// </summary>
        /// <param name="outerProgress">
        /// outer progress for rpogress bar
        /// </param>
        /// <param name="marketShareZonesIndices">
        /// dictionary with market share zone names with their indices in the facts of the layer
        /// </param>
        /// <param name="salesZonesIndices">
        /// dictionary with the sales zone names for each source fact
        /// </param>
        /// <param name="relocationBruttoChanges">
        /// the brutto changes of all relocations
        /// </param>
        private void CreateWhatIfScenarioReport(
            Shared.Progress outerProgress,
            Dictionary<PairOf<int>, int> marketShareZonesIndices,
            Dictionary<PairOf<int>, int> salesZonesIndices,
            Dictionary<PairOf<int>, double[][]> relocationBruttoChanges)
        {
            // initialize report parameters
            int bitmapResolution = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().BitmapsResolution; // get resolution of report for rendered bitmaps in the report

            // These colors are handed to the virtual map and to the location and netto change
            // tables, so symbols and table markings match.
            System.Drawing.Color unchangedLocationsColor = Color.Blue;
            System.Drawing.Color closingLocationsColor = Color.Red;
            System.Drawing.Color newLocationsColor = Color.Gray;

            // if no source keys are given the huff model was not build, so abort report creation
            if (SourceKeys == null || SourceKeys.Length == 0)
            {
                // Returns before the progress is started, so no progress is raised or reset and no
                // report layout is shown.
                return;
            }

            // get progress object, count up to 17 times
            Shared.Progress progress = outerProgress.CreateChild("Progress_CreateHuffReport", 0, 17, true);
            GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStart(progress);

            // initialize resources and variables for resource handling
            bool isNewLocationLayerLoaded = false;
            bool isClosingLocationLayerLoaded = false;
            bool isReallocationSourceLayerLoaded = false;
            bool isReallocationTargetLayerLoaded = false;
            bool isSourceLayerLoaded = false;
            // Sized like the key arrays and empty when they are null, so the closing loops in
            // finally do nothing for missing layers.
            bool[] isAllocationLayerLoaded = new bool[this.AllocationLayerKeys == null ? 0 : this.AllocationLayerKeys.Length];
            for (int i = 0; i < isAllocationLayerLoaded.Length; i++)
            {
                isAllocationLayerLoaded[i] = false;
            }

            bool[] isMarketShareChangesLayerLoaded = new bool[this.MarketShareChangesLayerKeys == null ? 0 : this.MarketShareChangesLayerKeys.Length];
            for (int i = 0; i < isMarketShareChangesLayerLoaded.Length; i++)
            {
                isMarketShareChangesLayerLoaded[i] = false;
            }

            bool isMarketShareLayerLoaded = false;
            bool isSalesZonesLayerLoaded = false;
            bool isNettoChangesLayerLoaded = false;
            bool isUnchangedLocationLayerLoaded = false;

            Layer newLocationLayer, unchangedLocationLayer, closingLocationLayer, marketShareLayer, reallocationSourceLayer, reallocationTargetLayer, salesZonesLayer;
            Layer[] allocationLayers, marketShareyChangesLayers;
            Layer nettoChangesLayer;

            newLocationLayer = null;
            unchangedLocationLayer = null;
            closingLocationLayer = null;
            marketShareLayer = null;
            reallocationSourceLayer = null;
            reallocationTargetLayer = null;
            allocationLayers = null;
            marketShareyChangesLayers = null;
            salesZonesLayer = null;
            nettoChangesLayer = null;

            LayoutReport whatIfScenarioReport = null;

            Map virtualMap = null;

            // initialize virtual map and report map layers
            MapLayer unchangedLocationsMapLayer,
                newLocationsMapLayer,
                closingLocationsMapLayer,
                marketShareMapLayer,
                salesZonesMapLayer,
                nettoChangesMapLayer,
                newLocationBallsMapLayer,
                closingLocationBallsMapLayer;

            MapLayer[] allocationMapLayers, marketShareVisualizationMapLayers;
            MapLayer absoluteChangeMapLayerA, absoluteChangeMapLayerB, relativeChangeMapLayerA, relativeChangeMapLayerB, nettoChangeMapLayerA, nettoChangeMapLayerB;

            absoluteChangeMapLayerA =
            absoluteChangeMapLayerB =
            relativeChangeMapLayerA =
            relativeChangeMapLayerB =
            marketShareMapLayer =
            unchangedLocationsMapLayer =
            newLocationsMapLayer =
            closingLocationsMapLayer =
            salesZonesMapLayer =
            nettoChangesMapLayer =
            newLocationBallsMapLayer =
            closingLocationBallsMapLayer =
            nettoChangeMapLayerA =
            nettoChangeMapLayerB = null;

            allocationMapLayers = null;
            marketShareVisualizationMapLayers = null;

            RgSymbol unchangedSymbol = null,
                newLocationsSymbol = null,
                closingLocationsSymbol = null;

            try
            {
                // add layout for report
                whatIfScenarioReport = ReportManager.Instance.CreateLayoutReport(
                    GuiManager.RegioApplication,
                    null,
                    GuiManager.StringTable.Get("Huff_Report_WhatIfReportTitle"),
                    _Author,
                    new Size(WIDTH, HEIGHT),
                    new Margins(PADDING, PADDING, PADDING * 5, PADDING * 4),
                    PADDING,
                    true,
                    true);

                InsertHeaderLogo(whatIfScenarioReport);

                whatIfScenarioReport.AddFooter();
                
                // load source layer
                isSourceLayerLoaded = true;
                Load(SourceLayer);

                // load new managed layer if not null
                if (!string.IsNullOrEmpty(NewLocationLayerKey))
                {
                    newLocationLayer = GuiManager.RegioApplication.Project.Layers[NewLocationLayerKey];
                    isNewLocationLayerLoaded = true;
                    Load(newLocationLayer);
                }

                // load closing managed layer if not null
                if (!string.IsNullOrEmpty(ClosingLocationsLayerKey))
                {
                    closingLocationLayer = GuiManager.RegioApplication.Project.Layers[ClosingLocationsLayerKey];
                    isClosingLocationLayerLoaded = true;
                    Load(closingLocationLayer);
                }

                // load unchanged managed layer if not null
                if (!string.IsNullOrEmpty(UnchangedLocationsLayerKey))
                {
                    unchangedLocationLayer = GuiManager.RegioApplication.Project.Layers[UnchangedLocationsLayerKey];
                    isUnchangedLocationLayerLoaded = true;
                    Load(unchangedLocationLayer);
                }

                // load market share layer
                marketShareLayer = GuiManager.RegioApplication.Project.Layers[this.MarketShareLayerKey];
                isMarketShareLayerLoaded = true;
                Load(marketShareLayer);

                // load allocation layers
                if (this.AllocationLayerKeys != null)
                {
                    allocationLayers = new Layer[this.AllocationLayerKeys.Length];
                    for (int i = 0; i < this.AllocationLayerKeys.Length; i++)
                    {
                        allocationLayers[i] = GuiManager.RegioApplication.Project.Layers[AllocationLayerKeys[i]];
                        isAllocationLayerLoaded[i] = true;
                        Load(allocationLayers[i]);
                    }
                }

                // load market share change layers
                if (this.MarketShareChangesLayerKeys != null)
                {
                    marketShareyChangesLayers = new Layer[MarketShareChangesLayerKeys.Length];
                    for (int i = 0; i < this.MarketShareChangesLayerKeys.Length; i++)
                    {
                        marketShareyChangesLayers[i] = GuiManager.RegioApplication.Project.Layers[MarketShareChangesLayerKeys[i]];
                        isMarketShareChangesLayerLoaded[i] = true;
                        Load(marketShareyChangesLayers[i]);
                    }
                }

                // load allocation change layers
                if (!string.IsNullOrEmpty(ReallocationSourceLayerKey))
                {
                    reallocationSourceLayer = GuiManager.RegioApplication.Project.Layers[this.ReallocationSourceLayerKey];
                    isReallocationSourceLayerLoaded = true;
                    Load(reallocationSourceLayer);
                }

                if (!string.IsNullOrEmpty(ReallocationTargetLayerKey))
                {
                    reallocationTargetLayer = GuiManager.RegioApplication.Project.Layers[this.ReallocationTargetLayerKey];
                    isReallocationTargetLayerLoaded = true;
                    Load(reallocationTargetLayer);
                }

                // load netto changes layer
                if (!string.IsNullOrEmpty(NettoChangesLayerKey))
                {
                    nettoChangesLayer = GuiManager.RegioApplication.Project.Layers[this.NettoChangesLayerKey];
                    isNettoChangesLayerLoaded = true;
                    Load(nettoChangesLayer);
                }

                // load sales zones layer
                salesZonesLayer = GuiManager.RegioApplication.Project.Layers[this.SalesZonesLayerKey];
                isSalesZonesLayerLoaded = true;
                Load(salesZonesLayer);

                // Optional map layers are checked for null below, but unchangedLocationsMapLayer
                // is used without a check, so it must always be returned.
                CreateVirtualMap(
                    unchangedLocationLayer,
                    newLocationLayer,
                    closingLocationLayer,
                    marketShareLayer,
                    reallocationSourceLayer,
                    reallocationTargetLayer,
                    salesZonesLayer,
                    nettoChangesLayer,
                    allocationLayers,
                    marketShareyChangesLayers,
                    unchangedLocationsColor,
                    closingLocationsColor,
                    newLocationsColor,
                    out virtualMap,
                    out unchangedLocationsMapLayer,
                    out newLocationsMapLayer,
                    out closingLocationsMapLayer,
                    out newLocationBallsMapLayer,
                    out closingLocationBallsMapLayer,
                    out marketShareMapLayer,
                    out salesZonesMapLayer,
                    out nettoChangesMapLayer,
                    out nettoChangeMapLayerA,
                    out nettoChangeMapLayerB,
                    out allocationMapLayers,
                    out marketShareVisualizationMapLayers,
                    out unchangedSymbol,
                    out newLocationsSymbol,
                    out closingLocationsSymbol);

                // get layers and deys for lating intersting locations on overview map
                int[] mapLayerIndices;
                int[][] keysToFitIn;
                // Produces parallel arrays: keys[j] holds the object keys on the map layer with
                // index layers[j]. The overview maps are fitted to these objects.
                GetFitInParams(
                    unchangedLocationsMapLayer,
                    newLocationsMapLayer,
                    closingLocationsMapLayer,
                    out mapLayerIndices,
                    out keysToFitIn);
                
                // step 1: add overview section
                NextProgressStep(progress);
                whatIfScenarioReport.AddHeading(GuiManager.StringTable.Get("Huff_Report_Overview"), ReportAlignment.Left, true);

                // Two-column flow: the overview map goes in the left column, and after
                // AddFlowBreak the location table goes in the right one.
                whatIfScenarioReport.CreateFlow(new float[] { 0.5f, 0.5f }, 500);

                // add map
                whatIfScenarioReport.AddHeading1(GuiManager.StringTable.Get("Huff_Report_OverviewMap"), ReportAlignment.Left, true);
                AddOverviewMap(
                    whatIfScenarioReport,
                    virtualMap,
                    mapLayerIndices,
                    keysToFitIn);

                whatIfScenarioReport.AddFlowBreak();

                // step 2: influenced locations
                NextProgressStep(progress);

                // get keys of closing and relocated locations
                List<int> closingKeys = GetClosingKeys();

                // add section
                whatIfScenarioReport.AddHeading1(GuiManager.StringTable.Get("Huff_Report_InfluencedLocationsList"), ReportAlignment.Left, true);
                AddLocationInfoTable(whatIfScenarioReport, closingKeys, unchangedLocationsColor, closingLocationsColor);

                whatIfScenarioReport.CloseFlow();
                whatIfScenarioReport.AddSectionBreak();

                // step 3: change of potential between before and after
                NextProgressStep(progress);

                // Location symbols are hidden while the netto changes map is rendered. They are
                // shown again afterwards so that later maps still draw them.
                unchangedLocationsMapLayer.IsVisible = false;
                if (newLocationsMapLayer != null)
                {
                    newLocationsMapLayer.IsVisible = false;
                }

                if (closingLocationsMapLayer != null)
                {
                    closingLocationsMapLayer.IsVisible = false;
                }
                
                // create the sales zone netto changes table and map
                if (nettoChangeMapLayerA != null && nettoChangeMapLayerB != null)
                {
                    this.AddNettoChangesMap(
                        whatIfScenarioReport, 
                        nettoChangeMapLayerA, 
                        nettoChangeMapLayerB, 
                        this.PositiveNettoChangesColumnID.ToString(),
                        this.NegativeNettoChangesColumnID.ToString(),
                        mapLayerIndices, 
                        keysToFitIn, 
                        unchangedLocationsColor, 
                        closingLocationsColor);
                }

                unchangedLocationsMapLayer.IsVisible = true;
                if (newLocationsMapLayer != null)
                {
                    newLocationsMapLayer.IsVisible = true;
                }

                if (closingLocationsMapLayer != null)
                {
                    closingLocationsMapLayer.IsVisible = true;
                }

                NextProgressStep(progress);

                // create the single netto changes table for the local buying powers
                List<int> ownLocations;
                AddNettoChangesTable(
                    whatIfScenarioReport,
                    closingKeys,
                    unchangedLocationsColor,
                    closingLocationsColor,
                    out ownLocations);

                // A flow is closed here only when the netto changes map was added above, so this
                // condition must stay identical to that one.
                if (nettoChangeMapLayerA != null && nettoChangeMapLayerB != null)
                {
                    whatIfScenarioReport.CloseFlow();
                }

                whatIfScenarioReport.AddSectionBreak();

                NextProgressStep(progress);

                // create section for differences in competitors and own locations
                if (this._OwnSourceKeys != null)
                {
                    this.AddWholePotentialChangeComparison(whatIfScenarioReport, ownLocations);
                }

                NextProgressStep(progress);

                // re add layer objects and labels to the front 
                if (newLocationBallsMapLayer != null)
                {
                    newLocationBallsMapLayer.MoveTo(virtualMap.ElementRoot, virtualMap.ElementRoot.MapElements.Count);
                }

                if (closingLocationBallsMapLayer != null)
                {
                    closingLocationBallsMapLayer.MoveTo(virtualMap.ElementRoot, virtualMap.ElementRoot.MapElements.Count);
                }

                unchangedLocationsMapLayer.MoveTo(virtualMap.ElementRoot, virtualMap.ElementRoot.MapElements.Count);

                if (closingLocationsMapLayer != null)
                {
                    closingLocationsMapLayer.MoveTo(virtualMap.ElementRoot, virtualMap.ElementRoot.MapElements.Count);
                }

                if (newLocationsMapLayer != null)
                {
                    newLocationsMapLayer.MoveTo(virtualMap.ElementRoot, virtualMap.ElementRoot.MapElements.Count);
                }
                
                if (NewLocations != null && NewLocations.Length > 0)
                {
                    whatIfScenarioReport.AddHeading(GuiManager.StringTable.Get("Huff_Report_NewLocationsAndRelocations"), ReportAlignment.Left, true);
                }

                // added coverage map
                if (NewLocations != null && NewLocations.Length > 0)
                {
                    AddCoverageMap(whatIfScenarioReport, nettoChangesMapLayer);
                }

                NextProgressStep(progress);

                NextProgressStep(progress);

                // add market share maps and tables
                if (closingLocationsMapLayer != null)
                {
                    closingLocationsMapLayer.SetLabelsVisible(RegioConstants.AllObjects, false);
                }

                unchangedLocationsMapLayer.SetLabelsVisible(RegioConstants.AllObjects, false);
                
                AddMarketShareMapsAndTables(
                    whatIfScenarioReport,
                    newLocationsMapLayer,
                    marketShareMapLayer,
                    marketShareZonesIndices);

                if (closingLocationsMapLayer != null)
                {
                    closingLocationsMapLayer.SetLabelsVisible(RegioConstants.AllObjects, true);
                }

                // The business labels of unchanged locations are not restored to fully visible.
                // For the remaining maps they are limited to selected objects.
                unchangedLocationsMapLayer.SetLabelVisibility(RegioConstants.AllObjects, LabelVisibility.OnlySelectedObjects);

                NextProgressStep(progress);

                // Unchanged and closing locations stay hidden for the allocation maps and the
                // distance chart. They are shown again before the flow section.
                unchangedLocationsMapLayer.IsVisible = false;
                if (closingLocationsMapLayer != null)
                {
                    closingLocationsMapLayer.IsVisible = false;
                }

                NextProgressStep(progress);

                // if allocation layers were calculated add sales zones of them
                if (allocationMapLayers != null && newLocationsMapLayer != null)
                {
                    AddAllocatedMarketShareMaps(
                        whatIfScenarioReport,
                        allocationMapLayers,
                        newLocationsMapLayer);
                }

                NextProgressStep(progress);

                // add chart how far new locations are in front of each other
                this.AddPotentialPerDistanceChartForNewLocations(whatIfScenarioReport);

                NextProgressStep(progress);

                // add section for where new locations get its market share from
                unchangedLocationsMapLayer.IsVisible = true;
                if (closingLocationsMapLayer != null)
                {
                    closingLocationsMapLayer.IsVisible = true;
                }

                if (newLocationsMapLayer != null && newLocationBallsMapLayer != null)
                {
                    this.AddFlowToNewLocationsMapAndTable(whatIfScenarioReport, newLocationsMapLayer, newLocationBallsMapLayer, unchangedLocationsColor);
                }

                NextProgressStep(progress);

                // addchange of market share of existing locations
                if (marketShareVisualizationMapLayers != null && marketShareVisualizationMapLayers.Length > 0)
                {
                    whatIfScenarioReport.AddHeading(GuiManager.StringTable.Get("Huff_Report_FurtherExistingLocations"), ReportAlignment.Left, true);
                    this.AddMarketShareChangesMapsAndTables(
                        whatIfScenarioReport, 
                        marketShareVisualizationMapLayers, 
                        unchangedLocationsMapLayer, 
                        MarketShareChangesColumnIDs, 
                        newLocationsColor, 
                        unchangedSymbol);
                }

                NextProgressStep(progress);

                // add flows from closing locations
                if (closingLocationsMapLayer != null && closingLocationBallsMapLayer != null)
                {
                    whatIfScenarioReport.AddHeading(GuiManager.StringTable.Get("Huff_Report_ClosedLocations"), ReportAlignment.Left, true);
                    this.AddFlowFromClosingLocationsMapAndTable(whatIfScenarioReport, closingLocationsMapLayer, closingLocationBallsMapLayer, closingLocationsColor);
                }

                NextProgressStep(progress);

                // add section with change in relocations
                if (relocationBruttoChanges != null && relocationBruttoChanges.Count > 0)
                {
                    whatIfScenarioReport.AddHeading(GuiManager.StringTable.Get("Huff_Report_Relocations"), ReportAlignment.Left, true);
                    AddBruttoChangesTable(whatIfScenarioReport, relocationBruttoChanges);
                }

                NextProgressStep(progress);

                // add the separate netto changes map for each relocation
                if (nettoChangeMapLayerA != null && nettoChangeMapLayerB != null && newLocationsMapLayer != null && closingLocationsMapLayer != null)
                {
                    // Switched off for the maps of the single relocations and switched back on
                    // after the loop.
                    unchangedLocationsMapLayer.SetObjectsVisible(RegioConstants.AllObjects, false);
                    closingLocationsMapLayer.SetObjectsVisible(RegioConstants.AllObjects, false);
                    newLocationsMapLayer.SetObjectsVisible(RegioConstants.AllObjects, false);
                    for (int i = 0; i < this.NewLocations.Length; i++)
                    {
                        // add map and table for each relocation
                        if (this.NewLocations[i].RelocationIndex >= 0)
                        {
                            int closingFactIndex = this.NewLocations[i].RelocationIndex;
                            // The position of the new location is stored bitwise complemented, so
                            // it can never collide with a non-negative closing fact index.
                            // Position 0 becomes -1 and position 2 becomes -3.
                            // AddBruttoChangesTable reverses this with the same operator.
                            int newFactIndex = ~i;

                            AddRelocationNettoChangesMapAndTable(
                                whatIfScenarioReport,
                                closingFactIndex,
                                newFactIndex,
                                nettoChangeMapLayerA,
                                nettoChangeMapLayerB,
                                this.PositiveNettoChangesColumnID.ToString(),
                                this.NegativeNettoChangesColumnID.ToString());
                        }
                    }

                    unchangedLocationsMapLayer.SetObjectsVisible(RegioConstants.AllObjects, true);
                    closingLocationsMapLayer.SetObjectsVisible(RegioConstants.AllObjects, true);
                    newLocationsMapLayer.SetObjectsVisible(RegioConstants.AllObjects, true);
                }

                NextProgressStep(progress);

                // add summary as last step
                whatIfScenarioReport.AddHeading(GuiManager.StringTable.Get("Huff_LogTitle"), ReportAlignment.Left, true);
                whatIfScenarioReport.AddText(_Summary, ReportAlignment.Left);

                _ReportLayout = whatIfScenarioReport.FinishReport();
            }
            catch
            {
                // A started report is cancelled and the progress marked as last before the
                // exception is rethrown to the outer handlers.
                whatIfScenarioReport.CancelReport();
                progress.IsLast = true;

                // let outer handlers handle the exception
                throw;
            }
            finally
            {
                whatIfScenarioReport = null;
                if (virtualMap != null)
                {
                    // remove all virtual map extra layers
                    if (marketShareMapLayer != null)
                    {
                        virtualMap.ElementRoot.SearchElementByKey(marketShareMapLayer.Key).Remove();
                    }

                    if (salesZonesMapLayer != null)
                    {
                        virtualMap.ElementRoot.SearchElementByKey(salesZonesMapLayer.Key).Remove();
                    }

                    if (newLocationsMapLayer != null)
                    {
                        virtualMap.ElementRoot.SearchElementByKey(newLocationsMapLayer.Key).Remove();
                    }

                    if (closingLocationsMapLayer != null)
                    {
                        virtualMap.ElementRoot.SearchElementByKey(closingLocationsMapLayer.Key).Remove();
                    }

                    if (unchangedLocationsMapLayer != null)
                    {
                        virtualMap.ElementRoot.SearchElementByKey(unchangedLocationsMapLayer.Key).Remove();
                    }

                    if (nettoChangesMapLayer != null)
                    {
                        // Unlike the other layers, this one is looked up through its own Map
                        // rather than through virtualMap.
                        nettoChangesMapLayer.Map.ElementRoot.SearchElementByKey(nettoChangesMapLayer.Key).Remove();
                    }

                    if (newLocationBallsMapLayer != null)
                    {
                        virtualMap.ElementRoot.SearchElementByKey(newLocationBallsMapLayer.Key).Remove();
                    }

                    if (closingLocationBallsMapLayer != null)
                    {
                        virtualMap.ElementRoot.SearchElementByKey(closingLocationBallsMapLayer.Key).Remove();
                    }

                    if (allocationMapLayers != null)
                    {
                        for (int i = 0; i < allocationMapLayers.Length; i++)
                        {
                            virtualMap.ElementRoot.SearchElementByKey(allocationMapLayers[i].Key).Remove();
                        }
                    }

                    if (marketShareVisualizationMapLayers != null)
                    {
                        for (int i = 0; i < marketShareVisualizationMapLayers.Length; i++)
                        {
                            virtualMap.ElementRoot.SearchElementByKey(marketShareVisualizationMapLayers[i].Key).Remove();
                        }
                    }

                    if (nettoChangeMapLayerA != null)
                    {
                        virtualMap.ElementRoot.SearchElementByKey(nettoChangeMapLayerA.Key).Remove();
                    }

                    if (nettoChangeMapLayerB != null)
                    {
                        virtualMap.ElementRoot.SearchElementByKey(nettoChangeMapLayerB.Key).Remove();
                    }

                    // remove virtual map and close resources
                    virtualMap.Layout.GetFirstPage().DeleteElements(new int[] { virtualMap.Key });
                    virtualMap.Layout.Project.CloseVirtualLayout(virtualMap.Layout);
                }

                // A layer is closed only when its flag shows that a Load was attempted. This also
                // covers a failure halfway through loading.
                if (isSourceLayerLoaded)
                {
                    Close(SourceLayer);
                }

                if (isUnchangedLocationLayerLoaded)
                {
                    Close(unchangedLocationLayer);
                }

                if (isNewLocationLayerLoaded)
                {
                    Close(newLocationLayer);
                }

                if (isClosingLocationLayerLoaded)
                {
                    Close(closingLocationLayer);
                }

                if (isReallocationSourceLayerLoaded)
                {
                    Close(reallocationSourceLayer);
                }

                if (isReallocationTargetLayerLoaded)
                {
                    Close(reallocationTargetLayer);
                }

                if (isAllocationLayerLoaded != null)
                {
                    for (int i = 0; i < isAllocationLayerLoaded.Length; i++)
                    {
                        if (isAllocationLayerLoaded[i])
                        {
                            Close(allocationLayers[i]);
                        }
                    }
                }

                if (isMarketShareChangesLayerLoaded != null)
                {
                    for (int i = 0; i < isMarketShareChangesLayerLoaded.Length; i++)
                    {
                        if (isMarketShareChangesLayerLoaded[i])
                        {
                            Close(marketShareyChangesLayers[i]);
                        }
                    }
                }

                if (isMarketShareLayerLoaded)
                {
                    Close(marketShareLayer);
                }

                if (isSalesZonesLayerLoaded)
                {
                    Close(salesZonesLayer);
                }

                if (isNettoChangesLayerLoaded)
                {
                    Close(nettoChangesLayer);
                }

                // Runs on success and failure alike, so the progress bar is always reset.
                GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressReset(progress);
            }

            // Only reached on success, since the catch rethrows. _ReportLayout holds the result of
            // FinishReport.
            GuiComponentAccessor.Instance.SetResourceVisible(this._ReportLayout, true);
            // The window holds the report now: the open left by its building is closed.
            _Project.CloseResource(this._ReportLayout);
        }

        /// <summary>
        /// method for adding the table comparing between the change of potential of own locations and all other locations combined
        /// </summary>
        /// <param name="report">
        /// a reports of the report which is to be built
        /// </param>
        /// <param name="ownLocations">
        /// a list of keys of own locations as they appear in the huff source layer
        /// </param>
        private void AddWholePotentialChangeComparison(LayoutReport report, List<int> ownLocations)
        {
            report.AddHeading1(GuiManager.StringTable.Get("Huff_Report_PotentialChangeComparedToCompetitors"), ReportAlignment.Left, true);

            // Own locations go in the left column, and AddFlowBreak moves the competitor table to
            // the right one.
            report.CreateFlow(new float[] { 0.5f, 0.5f }, PADDING);

            report.AddHeading2(GuiManager.StringTable.Get("Huff_Report_OwnLocationsComplete"), ReportAlignment.Left, false);
            this.AddPotentialChangesTable(report, ownLocations, true);

            // double column layout
            report.AddFlowBreak();

            report.AddHeading2(GuiManager.StringTable.Get("Huff_Report_CompetitorsComplete"), ReportAlignment.Left, false);
            this.AddPotentialChangesTable(report, ownLocations, false);

            report.CloseFlow();
            report.AddSectionBreak();
        }

        /// <summary>
        /// method for adding the table comparing between the change of potential of own locations and all other locations combined
        /// </summary>
        /// <param name="report">
        /// a reports of the report which is to be built
        /// </param>
        /// <param name="ownLocations">
        /// a list of keys of own locations as they appear in the huff source layer
        /// </param>
        /// <param name="own">
        /// whether to build table for own site or competitors
        /// </param>
        private void AddPotentialChangesTable(LayoutReport report, List<int> ownLocations, bool own)
        {
            // the table should be fit to the layout of the report, so start with calculating the widths of the coumns as well as a matrix of selected cells
            float[] widths = new float[4];
            for (int i = 0; i < widths.Length; i++)
            {
                // Equal shares of 1, so each of the four columns gets 0.25.
                widths[i] = 1f / widths.Length;
            }

            bool[] isRightAligned = new bool[4];
            // The label column is left aligned and the three number columns are right aligned.
            isRightAligned[0] = false;
            for (int i = 1; i < isRightAligned.Length; i++)
            {
                isRightAligned[i] = true;
            }

            // One header row plus one row per buying power column.
            string[,] content = new string[ColumnNames.Length + 1, 4];
            content[0, 0] = GuiManager.StringTable.Get("Huff_Report_PotentialValue");
            content[0, 1] = GuiManager.StringTable.Get("Huff_Report_IsState");
            content[0, 2] = GuiManager.StringTable.Get("Huff_Report_Scenario");
            content[0, 3] = GuiManager.StringTable.Get("Huff_Report_Change");

            double[] isState = new double[ColumnNames.Length];
            double[] newState = new double[ColumnNames.Length];
            for (int i = 0; i < isState.Length; i++)
            {
                isState[i] = 0;
                newState[i] = 0;
            }

            // compute both sums of the two potentials
            if (own)
            {
                foreach (int key in ownLocations)
                {
                    for (int i = 0; i < ColumnNames.Length; i++)
                    {
                        // Entries of ownLocations are used directly as row indices into OldData
                        // and NewData. The competitor branch compares them against source
                        // positions 0 to SourceKeys.Length - 1, so they must be positions, not
                        // object keys.
                        isState[i] += OldData[key][i];
                        newState[i] += NewData[key][i];
                    }
                }
            }
            else
            {
                for (int i = 0; i < SourceKeys.Length; i++)
                {
                    // Every source position not listed in ownLocations is counted as a competitor.
                    if (!ownLocations.Contains(i))
                    {
                        for (int j = 0; j < ColumnNames.Length; j++)
                        {
                            isState[j] += OldData[i][j];
                            newState[j] += NewData[i][j];
                        }
                    }
                }
            }

            // create percentage suffix in format of 2 digits, only needed if percentage statement might be probable
            NumberFormatInfo provider = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            provider.PercentDecimalDigits = 2;
            
            // create content for each column
            for (int i = 0; i < ColumnNames.Length; i++)
            {
                content[i + 1, 0] = ColumnNames[i];
                // N2 gives two decimals with the culture's group separators.
                content[i + 1, 1] = isState[i].ToString("N2");
                content[i + 1, 2] = newState[i].ToString("N2");
                // The relative change is measured against the current state. 200 before and 250
                // after gives 0.25, shown as 25.00 % in percent format. When the current state is
                // zero, a positive scenario value is shown as 100 %; otherwise the cell is left
                // unset.
                if (isState[i] != 0d)
                {
                    content[i + 1, 3] = ((newState[i] - isState[i]) / isState[i]).ToString("P", provider);
                }
                else if (newState[i] > 0)
                {
                    content[i + 1, 3] = (1).ToString("P", provider);
                }
            }

            // add table to report
            TableElement tbl = report.AddTable(
                report.GetAvailableWidth(), // as entry width the widht available after the report paddings is taken
                ReportAlignment.Left,
                content,
                widths,
                isRightAligned,
                true,
                true);
        }

        /// <summary>
        /// method for inserting header logo either using the logo by the user setting or the default SymeLor Logo
        /// </summary>
        /// <param name="report">
        /// report to insert the logo into
        /// </param>
        private void InsertHeaderLogo(LayoutReport report)
        {
            Bitmap logo = null;
            
            // if logo path is set find, load and display that; else use SymeLor logo
            if (System.IO.File.Exists(_LogoPath))
            {
                try
                {
                    logo = new Bitmap(_LogoPath);
                }
                catch
                {
                    logo = null;
                }
            }

            if (logo != null)
            {
                report.AddHeaderLogo(logo, ReportAlignment.Right);
            }
            else
            {
                report.AddSymeLorLogo();
            }
        }

        /// <summary>
        /// method that returns layers and keys to overview huff influences on overview map
        /// </summary>
        /// <param name="unchangedLocationsMapLayer">
        /// unchanged location layer for 
        /// </param>
        /// <param name="newLocationsMapLayer">
        /// new locations map layer
        /// </param>
        /// <param name="closingLocationsMapLayer">
        /// closing locations map layer
        /// </param>
        /// <param name="layers">
        /// out value; layer index of the three above layers that have been accepted
        /// </param>
        /// <param name="keys">
        /// out value; keys on all of the three above layers that are interesting for the huff modell
        /// </param>
        private void GetFitInParams(MapLayer unchangedLocationsMapLayer, MapLayer newLocationsMapLayer, MapLayer closingLocationsMapLayer, out int[] layers, out int[][] keys)
        {
            List<int> accpetedLayers = new List<int>();
            List<int[]> involedKeys = new List<int[]>();

            // unchanged locations are always shown
            accpetedLayers.Add(unchangedLocationsMapLayer.Index);
            
            // select the source keys fitting to unchanged layers as involved for limiting the visible area
            List<int> availablekeys = new List<int>();
            for (int i = 0; i < this.SourceKeys.Length; i++)
            {
                // Negative source keys and keys missing from the unchanged locations layer are
                // left out, so only existing objects affect the fitted area.
                if (this.SourceKeys[i] > -1 && unchangedLocationsMapLayer.Layer.ObjectKeyExists(this.SourceKeys[i]))
                {
                    availablekeys.Add(this.SourceKeys[i]);
                }
            }

            involedKeys.Add(availablekeys.ToArray());

            // new locations layer is optional
            if (newLocationsMapLayer != null)
            {
                accpetedLayers.Add(newLocationsMapLayer.Index);
                // On the optional layers, every object takes part in the fitting.
                involedKeys.Add(newLocationsMapLayer.Layer.GetAllObjectKeys());
            }

            // closing locations layer is optional
            if (closingLocationsMapLayer != null)
            {
                accpetedLayers.Add(closingLocationsMapLayer.Index);
                involedKeys.Add(closingLocationsMapLayer.Layer.GetAllObjectKeys());
            }

            layers = accpetedLayers.ToArray();
            keys = involedKeys.ToArray();
        }

        /// <summary>
        /// method that computes the keys of all closing locations including the locations that are relocated
        /// </summary>
        /// <returns>
        /// a list of keys of the closing or relocated locations in the closing locations layer or the unchanged locations layer
        /// </returns>
        private List<int> GetClosingKeys()
        {
            List<int> closingFactIndices = new List<int>();

            // collect all closing facts
            foreach (int index in ClosingLocations)
            {
                closingFactIndices.Add(index);
            }

            // collect all relocated facts
            foreach (Location location in NewLocations)
            {
                if (location.RelocationIndex >= 0)
                {
                    closingFactIndices.Add(location.RelocationIndex);
                }
            }

            List<int> closingKeys = new List<int>();
            // Fact indices are translated to object keys of the source layer. Closing indices come
            // first, then relocation sources, and an index found in both lists is kept twice.
            foreach (int index in closingFactIndices)
            {
                closingKeys.Add(SourceLayer.GetObjectKey(index));
            }

            return closingKeys;
        }

        /// <summary>
        /// method for adding the table in which the brutto inflow, brutto outflow and netto changes of a single relocation has been recorded
        /// </summary>
        /// <param name="report">
        /// report section that im building
        /// </param>
        /// <param name="relocationBruttoChanges">
        /// dictionary with the changes for each buying power column matching to the source fact index paired with the new location index
        /// </param>
        private void AddBruttoChangesTable(LayoutReport report, Dictionary<PairOf<int>, double[][]> relocationBruttoChanges)
        {
            // Each key of relocationBruttoChanges holds the closing fact index and the
            // complemented new location position. Value[0] holds the inflows and Value[1] the
            // outflows, with one entry per buying power column.
            int maxColumns = 3;

            report.AddHeading1(GuiManager.StringTable.Get("Huff_WhatIfScenario_RelocationPotentialChanges"), ReportAlignment.Left, true);
            report.AddText(GuiManager.StringTable.Get("Huff_Report_RelocationPotentialChangesDescription"), ReportAlignment.Left);

            string[] columnNames = new string[this.ColumnNames.Length * 3];
            for (int i = 0; i < this.ColumnNames.Length; i++)
            {
                columnNames[i * 3] = this.ColumnNames[i] + " (" + GuiManager.StringTable.Get("Huff_Report_BruttoInFlow") + ")";
                columnNames[i * 3 + 1] = this.ColumnNames[i] + " (" + GuiManager.StringTable.Get("Huff_Report_BruttoOutFlow") + ")";
                columnNames[i * 3 + 2] = this.ColumnNames[i] + " (" + GuiManager.StringTable.Get("Huff_Report_NettoFlow") + ")";
            }

            // build table for columns in steps of maxColumns at a time
            if (columnNames.Length < maxColumns)
            {
                maxColumns = columnNames.Length;
            }

            // One table is added per block of maxColumns display columns, and each table lists
            // every relocation again. Six display columns with maxColumns 3 give two tables.
            for (int k = 0; k < Math.Ceiling((float)columnNames.Length / maxColumns); k++)
            {
                // One header row plus one row per relocation, in the dictionary's enumeration
                // order.
                string[,] content = new string[relocationBruttoChanges.Count + 1, maxColumns + 1];
                for (int i = 0; i < maxColumns + 1; i++)
                {
                    content[0, i] = string.Empty;
                }

                content[0, 0] = GuiManager.StringTable.Get("Huff_Report_Relocation");
                // The header takes the names left for this page, at most maxColumns of them.
                // Unused header cells keep the empty string set above.
                for (int i = 1; i < 1 + Math.Min(columnNames.Length - k * maxColumns, maxColumns); i++)
                {
                    content[0, i] = columnNames[k * maxColumns + i - 1];
                }

                bool[] selected = new bool[maxColumns + 1];
                selected[0] = false;
                for (int i = 1; i < selected.Length; i++)
                {
                    selected[i] = true;
                }

                float[] relativeWidths = new float[maxColumns + 1];
                for (int i = 0; i < relativeWidths.Length; i++)
                {
                    // Equal shares of 100, so with maxColumns 3 each of the four columns gets 25.
                    relativeWidths[i] = 100f / (maxColumns + 1);
                }

                SourceLayer.StartTransaction(null);

                try
                {
                    SourceLayer.ReadLock();

                    int row = 1;
                    foreach (KeyValuePair<PairOf<int>, double[][]> pair in relocationBruttoChanges)
                    {
                        // fill content
                        for (int i = 0; i < maxColumns + 1; i++)
                        {
                            content[row, i] = string.Empty;
                        }

                        // The first key is a fact index of the source layer, shown here by its ID
                        // column value.
                        string closingLocationFormattedValue = SourceLayer.GetFormattedValue(pair.Key[0], SourceLayer.IdColumnIndex);
                        // The second key holds the complemented position of the new location, and
                        // applying ~ again gives back the array index. A key of -3 gives index 2.
                        string newLocationName = this._NewLocations[~pair.Key[1]].Name;

                        content[row, 0] = GuiManager.StringTable.Get("Huff_Report_RelocationFromTo", closingLocationFormattedValue, newLocationName);

                        // create new table if too many columns are used (brutto in; brutto out; netto)
                        int currentViewedColumn = 1;
                        int currentCalculatedColumn = 0;
                        // Each buying power column expands to three display columns: inflow,
                        // outflow and netto. currentCalculatedColumn therefore advances after
                        // every third c, even for columns that belong to earlier pages. With two
                        // buying power columns and maxColumns 3, page 0 shows c 0 to 2 from column
                        // 0 and page 1 shows c 3 to 5 from column 1.
                        for (int c = 0; c < columnNames.Length; c++)
                        {
                            if (c >= k * maxColumns)
                            {
                                if (c % 3 == 0)
                                {
                                    // brutto inflow
                                    content[row, currentViewedColumn] = pair.Value[0][currentCalculatedColumn].ToString("N2");
                                }
                                else if (c % 3 == 1)
                                {
                                    // brutto outflow
                                    content[row, currentViewedColumn] = pair.Value[1][currentCalculatedColumn].ToString("N2");
                                }
                                else
                                {
                                    double brutto0 = pair.Value[0][currentCalculatedColumn];
                                    double brutto1 = pair.Value[1][currentCalculatedColumn];

                                    // The netto flow is inflow minus outflow, so 120 in and 45 out
                                    // gives 75.
                                    content[row, currentViewedColumn] = (brutto0 - brutto1).ToString("N2");
                                }

                                currentViewedColumn++;
                                // Ends the row once this page's maxColumns cells are filled. The
                                // remaining display columns are written on the next page.
                                if (currentViewedColumn > maxColumns)
                                {
                                    break;
                                }
                            }

                            if (c % 3 == 2)
                            {
                                currentCalculatedColumn++;
                            }
                        }

                        row++;
                    }
                    SourceLayer.CommitTransaction();
                }
                catch
                {
                    SourceLayer.RollbackTransaction();
                    throw;
                }

                TableElement tbl = report.AddTable(
                    report.GetAvailableWidth(), // as entry width the widht available after the report paddings is taken
                    ReportAlignment.Left,
                    content,
                    relativeWidths,
                    selected,
                    true,
                    true);
            }

            report.AddSectionBreak();
        }
    }
}
