/*
 * Runs a Huff market-area calculation and undoes its results if the report step fails. The
 * calculation covers either the current state or a what-if scenario with new and closing
 * locations. Execute loads the potential and source layers and finds the chosen columns by
 * comparing each stored ID, as a string, with the column keys. It then publishes the settings to
 * DialogManager.Instance.HuffSettings, builds the summary text and hands one HuffParameters object
 * to the project's RunHuff or RunWhatIfScenario. On success the result's layer keys, column IDs
 * and chart data are copied into handler fields, which the report methods and Rollback read
 * afterwards. Between attachToProgress and detachFromProgress, top-level progress is routed to
 * this handler, and both layers are closed in a finally block whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

using SymeLor.GeoMarketing.Api;
using HuffParameters = SymeLor.GeoMarketing.Api.HuffParameters;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Shared.Huff;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    internal partial class HuffHandler
    {
        //  Abhaengigkeiten
        private string _SourceLayerName = string.Empty;
        private int _SourceIDColumn = -1;
        private int[] _AbsoluteColumnIDs = new int[0];
        private int _PotentialColumnID = -1;
        private int _CompetitionColumnID = -1;
        private int _AttractionColumnID = -1;

        /// <summary>
        /// Holds the last failure text; within this code it is set only on the two failure paths of
        /// Execute, just before the same text is shown as a hint.
        /// </summary>
        private string _ExecutionMessage = "";
        private string _PotentialProjectName = string.Empty;
        private string _PotentialLayerName = string.Empty;
        private string _RoutingProjectName = string.Empty;
        /// <summary>
        /// Layers of a what-if run that Rollback undoes and then deletes; an empty or null key
        /// means no such layer exists and it is skipped. _UnchangedLocationsLayerKey is also set by
        /// the as-is run.
        /// </summary>
        private string _NewLocationsLayerKey = string.Empty;
        private string _ClosingLocationsLayerKey = string.Empty;
        private string _UnchangedLocationsLayerKey = string.Empty;

        /// <summary>
        /// Keys and column IDs of the what-if result layers; only the scenario branch of Execute
        /// sets them, and Rollback sets each of the three layer keys to null after deleting its
        /// layer.
        /// </summary>
        private string _ReallocationSourceLayerKey = string.Empty;
        private string _ReallocationTargetLayerKey = string.Empty;
        private string _NettoChangesLayerKey = string.Empty;
        private int _ReallocationSourceToColumnID = -1;
        private int _ReallocationSourceFromColumnID = -1;
        private int _ReallocationTargetFromColumnID = -1;
        private int _ReallocationTargetToColumnID = -1;
        private int _PositiveNettoChangesColumnID = -1;
        private int _NegativeNettoChangesColumnID = -1;
        private string _Author = "";
        private string _LogoPath = "";


        #region Execute

        /// <summary>
        /// Returns true only when both the calculation and its report succeed. A failed or
        /// cancelled calculation shows one hint and returns false without building a report. A
        /// failed report shows a different hint and calls Rollback. pc receives the top-level
        /// progress for the run; when it is null, the wizard's progress dialog is used instead.
        /// </summary>
        public bool Execute(ProgressControl pc)
        {
            // Cleared so that Rollback, which deletes _ReportLayout whenever it is non-null,
            // cannot remove a layout left from an earlier run.
            _ProgressControl = pc;
            _ReportLayout = null;

            // Set only after Load returns, so the finally block closes just the layers that were
            // actually loaded and a throwing Load is not followed by a Close.
            bool _SourceLayerLoaded = false;
            bool _PotentialLayerLoaded = false;

            Progress ResultProgress = null;
            int ChosenLocationId = -1;
            // These locals are filled only on a successful calculation and passed straight to the
            // report methods; they stay null otherwise.
            Dictionary<PairOf<int>, int> MarketShareZonesIndices = null;
            Dictionary<PairOf<int>, int> SalesZonesIndices = null;
            Dictionary<PairOf<int>, double[][]> RelocationBruttoChanges = null;
            bool Result = false;

            // Attached before the try; both return paths further down call detachFromProgress
            // again, which also restores the saved ignore-progress setting.
            attachToProgress();

            try
            {
                #region Initialization

                //  Columns ermitteln
                Column[] poteColumns = new Column[AbsoluteColumns.Length];
                Column poteIDColumn = null;

                // Columns can only be read after the layer is loaded.
                Load(PotentialLayer);
                _PotentialLayerLoaded = true;

                for (int i = 0; i < PotentialLayer.Columns.Count; i++)
                {
                    //  Spaltenwerte holen
                    for (int j = 0; j < AbsoluteColumns.Length; j++)
                    {
                        if (AbsoluteColumns[j].ToString() == PotentialLayer.Columns[i].Key)
                        {
                            poteColumns[j] = PotentialLayer.Columns[i];
                        }
                    }
                    // Found in the same pass over the columns; if several columns shared a key,
                    // the last one would win because the loop does not stop.
                    if (PotentialColumnID.ToString() == PotentialLayer.Columns[i].Key)
                    {
                        poteIDColumn = PotentialLayer.Columns[i];
                    }
                }

                Load(SourceLayer);
                _SourceLayerLoaded = true;

                //  Columns des Source Layers ermitteln
                Column slIDColumn = null;
                Column attractionColumn = null;
                Column competitionColumn = null;
                // The three source-layer columns are found by key in one pass; an ID that matches
                // no key leaves its variable null, and that null is passed on unchanged in
                // HuffParameters.
                for (int i = 0; i < SourceLayer.Columns.Count; i++)
                {
                    if (SourceLayer.Columns[i].Key == SourceIDColumn.ToString())
                    {
                        slIDColumn = SourceLayer.Columns[i];
                    }
                    if (SourceLayer.Columns[i].Key == AttractionColumnID.ToString())
                    {
                        attractionColumn = SourceLayer.Columns[i];
                    }
                    if (SourceLayer.Columns[i].Key == CompetitionColumnID.ToString())
                    {
                        competitionColumn = SourceLayer.Columns[i];
                    }
                }

                //  Huff Einstellungen - Basisdaten kopieren
                HuffSettings settings = new HuffSettings();
                // The wizard's choices are copied into a fresh HuffSettings, which is assigned to
                // DialogManager.Instance below before any calculation starts, so it carries these
                // values even when the run later fails.
                settings._CalculationMethod = CalculationMethod;
                settings._ConstantFactor = ConstantFactor;
                settings._HuffFunction = HuffFunction;
                settings._Lambda = Lambda;
                settings._RoutingLimit = RoutingLimit;
                settings._SpeedProfile = SpeedProfile;
                settings._RepresentationType = RepresentationType;
                settings._IsNewLocationScenario = IsWhatIfScenario;

                // PotentialProject takes precedence over PotentialBackgroundProject, here and in
                // the summary lines below; with neither, the project name keeps the HuffSettings
                // default.
                if (PotentialProject != null)
                {
                    settings._PotentialProjectName = PotentialProject.FileName;
                }
                else if (PotentialBackgroundProject != null)
                {
                    settings._PotentialProjectName = PotentialBackgroundProject.FileName;
                }

                settings._PotentialLayerName = PotentialLayer.Name;
                settings._PotentialColumnID = PotentialColumnID;
                settings._SourceLayerName = SourceLayer.Name;
                settings._SourceColumnID = SourceIDColumn;
                settings._CompetitionColumnID = CompetitionColumnID;
                settings._AttractionColumnID = AttractionColumnID;
                settings._RoutingProjectName = RoutingProject.BackgroundProjectName;
                settings._Author = Author;
                settings._Logo = Logo;
                settings._OwnLocationString = OwnLocationsString;
                DialogManager.Instance.HuffSettings = settings;

                //  Report Kurzuebersicht
                StringBuilder overview = new StringBuilder();

                // The summary is built as CRLF-terminated lines of localized strings from
                // GuiManager.StringTable; its first line names the calculation method, and any
                // method other than the two known ones gets a generic label.
                switch (CalculationMethod)
                {
                    case global::SymeLor.GeoMarketing.Shared.Huff.CalculationMethods.FixSharePotential:
                        overview.Append(GuiManager.StringTable.Get("Huff_FixSharePotential") + "\r\n");
                        break;
                    case global::SymeLor.GeoMarketing.Shared.Huff.CalculationMethods.Huff:
                        overview.Append(GuiManager.StringTable.Get("Huff_Huff") + "\r\n");
                        break;
                    default:
                        overview.Append(GuiManager.StringTable.Get("Huff_Unknown") + "\r\n");
                        break;
                }

                overview.Append(GuiManager.StringTable.Get("Huff_DistanceFunction", FormulaText) + "\r\n");

                overview.Append(GuiManager.StringTable.Get("Huff_Project", _Project.FileName) + "\r\n");
                overview.Append(GuiManager.StringTable.Get("Huff_SourceLayer", _SourceLayer.Name) + "\r\n");

                // The same column search adds the ID column's display name. When one location is
                // chosen, it also reads that location's name from row
                // RepresentationType.ChosenLocation for the representation line. If no column
                // matches, chosenLocationName stays empty; a value that is not a string throws,
                // and the outer catch turns the run into a failure.
                string chosenLocationName = string.Empty;
                for (int i = 0; i < SourceLayer.Columns.Count; i++)
                {
                    if (SourceLayer.Columns[i].Key == SourceIDColumn.ToString())
                    {
                        overview.Append(GuiManager.StringTable.Get("Huff_IDColumn", SourceLayer.Columns[i].Name) + "\r\n");
                        if (RepresentationType.ChosenLocation > -1)
                        {
                            chosenLocationName = (string)SourceLayer.GetValue(RepresentationType.ChosenLocation, i);
                        }
                        break;
                    }
                }

                // Only FixSharePotential reports the attraction column, under the market-share
                // label; the Huff method adds no line here.
                switch (CalculationMethod)
                {
                    case global::SymeLor.GeoMarketing.Shared.Huff.CalculationMethods.FixSharePotential:
                        for (int i = 0; i < SourceLayer.Columns.Count; i++)
                        {
                            if (SourceLayer.Columns[i].Key == AttractionColumnID.ToString())
                            {
                                overview.Append(GuiManager.StringTable.Get("Huff_MarketShareColumn", SourceLayer.Columns[i].Name) + "\r\n");
                                break;
                            }
                        }
                        break;
                    case global::SymeLor.GeoMarketing.Shared.Huff.CalculationMethods.Huff:
                        break;
                }

                overview.Append(GuiManager.StringTable.Get("Huff_RoutingProject", RoutingProject.FullName) + "\r\n");
                // A speed profile means drive-time routing, so the limit is shown as a time;
                // without one it is a distance in the application's display unit. RoutingLimit
                // uses format N2, so 10 is shown as "10.00", with separators following the current
                // culture.
                if (SpeedProfile != null)
                {
                    overview.Append(GuiManager.StringTable.Get("Huff_DriveTime") + "\r\n");
                    overview.Append(GuiManager.StringTable.Get("Huff_SpeedProfile", SpeedProfile.Name) + "\r\n");
                    overview.Append(GuiManager.StringTable.Get("Huff_RoutingLimitTime", RoutingLimit.ToString("N2")) + "\r\n");
                }
                else
                {
                    overview.Append(GuiManager.StringTable.Get("Huff_DriveDistance") + "\r\n");
                    overview.Append(GuiManager.StringTable.Get("Huff_RoutingLimitDistance",
                        RoutingLimit.ToString("N2") + " " + GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits)) + "\r\n");
                }
                // A route coupling index line appears only when a key is set, and its name is
                // looked up in the same project that supplies the potential.
                if (RouteCouplingKey != string.Empty)
                {
                    if (PotentialProject != null)
                    {
                        overview.Append(GuiManager.StringTable.Get("Huff_RouteCouplingIndex", PotentialProject.GetRouteCouplingIndexName(RouteCouplingKey)) + "\r\n");
                    }
                    else if (PotentialBackgroundProject != null)
                    {
                        overview.Append(GuiManager.StringTable.Get("Huff_RouteCouplingIndex", PotentialBackgroundProject.GetRouteCouplingIndexName(RouteCouplingKey)) + "\r\n");
                    }
                }
                if (PotentialProject != null)
                {
                    overview.Append(GuiManager.StringTable.Get("Huff_PotentialProject", PotentialProject.FileName) + "\r\n");
                }
                else if (PotentialBackgroundProject != null)
                {
                    overview.Append(GuiManager.StringTable.Get("Huff_PotentialProject", PotentialBackgroundProject.FileName) + "\r\n");
                }
                overview.Append(GuiManager.StringTable.Get("Huff_PotentialLayer", PotentialLayer.Name) + "\r\n");
                overview.Append(GuiManager.StringTable.Get("Huff_PotentialColumn", poteIDColumn.Name) + "\r\n");
                // The representation line takes the first case that applies: a single chosen
                // location, the selection, a what-if scenario, otherwise all locations. It then
                // appends the colour mode. For example, ChosenLocation 4 with ColorPerLocation
                // gives the single-location text with the name read from row 4, followed by the
                // own-colours text.
                StringBuilder repre = new StringBuilder(GuiManager.StringTable.Get("Huff_RepresentationType") + " ");
                if (RepresentationType.ChosenLocation > -1)
                {
                    repre.Append(GuiManager.StringTable.Get("Huff_OnlyLocation", chosenLocationName) + ", ");
                }
                else if (RepresentationType.Selection)
                {
                    repre.Append(GuiManager.StringTable.Get("Huff_SelectedLocations") + ", ");
                }
                else if (_IsWhatIfScenario)
                {
                    repre.Append(GuiManager.StringTable.Get("Huff_WhatIfScenario") + ", ");
                }
                else
                {
                    repre.Append(GuiManager.StringTable.Get("Huff_AllLocations") + ", ");
                }
                if (RepresentationType.ColorPerLocation)
                {
                    repre.Append(GuiManager.StringTable.Get("Huff_Report_OwnColors"));
                }
                else
                {
                    repre.Append(GuiManager.StringTable.Get("Huff_Report_StandardColors"));
                }
                overview.Append(repre);
                // Stored before the calculation runs, so _Summary is set even when the run fails.
                _Summary = overview.ToString();


                // Both calculations receive the same ten colours. The unit string matches the
                // limit in the summary: minutes for drive time, otherwise the display distance
                // unit.
                Color[] colors = GetPresentationColors(10);
                string distanceUnitString = string.Empty;
                if (SpeedProfile != null)
                {
                    distanceUnitString = GuiManager.StringTable.Get("Huff_MinuteAbbreviation");
                }
                else
                {
                    distanceUnitString = GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
                }

                // Kept for CreateReport; -1 means no single location was chosen.
                ChosenLocationId = RepresentationType.ChosenLocation;

                #endregion

                // _IsWhatIfScenario selects RunHuff for the current state or RunWhatIfScenario for
                // the scenario; both fill a HuffResult through an out parameter and return whether
                // they succeeded.
                if (!_IsWhatIfScenario)
                {

                    // The variable must be assigned before the try, because an exception can skip
                    // the out call while OuterProgress is still read after the catch.
                    HuffResult result = new HuffResult();
                    try
                    {
                        HuffParameters parameters = new HuffParameters();
                        parameters.AbsoluteColumns = poteColumns;
                        parameters.AttractionColumn = attractionColumn;
                        parameters.CalculationMethod = CalculationMethod;
                        // The as-is run has no closing or new locations, so both are null and the
                        // scenario is labelled as the as-is state.
                        parameters.ClosingLocationIndices = null;
                        parameters.Colors = colors;
                        parameters.CompetitionColumn = competitionColumn;
                        parameters.DistanceUnitString = distanceUnitString;
                        parameters.Factor = ConstantFactor;
                        parameters.FunctionType = HuffFunction;
                        parameters.GeoLengthUnit = GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits;
                        parameters.Lambda = Lambda;
                        parameters.LocationsLayerName = GuiManager.StringTable.Get("Huff_LocationsLayerName");
                        parameters.NewLocations = null;
                        parameters.OwnLocationsString = OwnLocationsString;
                        parameters.Projection = SourceLayer.DefaultProjection;
                        parameters.PotentialColumn = poteIDColumn;
                        parameters.ReferenceProject = RoutingProject;
                        parameters.RepresentationType = RepresentationType;
                        parameters.RouteCouplingKey = RouteCouplingKey;
                        parameters.RoutingLimit = RoutingLimit;
                        parameters.ScenarioName = GuiManager.StringTable.Get("Huff_AsIsState");
                        parameters.SourceNameColumn = slIDColumn;
                        parameters.SpeedProfile = SpeedProfile;

                        // An exception here is reported through HandleUnexpectedException and
                        // leaves Result false, which leads to the failure path below.
                        Result = GuiComponentAccessor.Instance.RegioApplication.Project.RunHuff(parameters, out result);
                    }
                    catch (Exception ex)
                    {
                        GuiTools.HandleUnexpectedException(this, ex);
                    }
                    // OuterProgress is kept even on failure so that the progress display can be
                    // reset with it.
                    ResultProgress = result.OuterProgress;
                    if (Result)
                    {
                        // On success, layer keys, column IDs, chart values and key lists are
                        // copied into fields read later by CreateReport and Rollback, while the
                        // two zone index maps go into locals for the report call.
                        _CoverageLayerKey = result.CoverageLayerKey;
                        _SalesZonesLayerKey = result.SalesZonesLayerKey;
                        _MarketShareLayerKey = result.MarketShareLayerKey;
                        _AllocationLayerKeys = result.AllocationLayerKeys;
                        _CoverageColumnID = result.CoverageColumnID;
                        _AllocatedPotentialColumnIDs = result.AllocatedPotentialColumnIDs;
                        _AllocatedMarketShareColumnIDs = result.AllocatedMarketShareColumnIDs;
                        _ResultColumnIDs = result.ResultColumnIDs;
                        _UnchangedLocationsLayerKey = result.UnchangedLocationsLayerKey;
                        _BalkXValues = result.BalkXValues;
                        _BalkPotential = result.BalkPotential;
                        _BalkTotalPotential = result.BalkTotalPotential;
                        _ColumnNames = result.ColumnNames;
                        _SourceNames = result.SourceNames;
                        _SourceKeys = result.SourceKeys;
                        _OwnSourceKeys = result.OwnSourceKeys;
                        _FocusedKeys = result.FocusedKeys;
                        _MarketShareZonesSourceColumnKey = result.MarketShareZonesSourceColumnKey;
                        _SalesZonesSourceColumnKey = result.SalesZonesSourceColumnKey;
                        MarketShareZonesIndices = result.MarketShareZonesIndices;
                        SalesZonesIndices = result.SalesZonesIndices;
                    }
                }
                else
                {

                    HuffResult result = new HuffResult();
                    try
                    {
                        HuffParameters parameters = new HuffParameters();
                        parameters.AbsoluteColumns = poteColumns;
                        parameters.AttractionColumn = attractionColumn;
                        // The scenario always uses the Huff method, whatever CalculationMethod
                        // holds, and it passes the closing locations chosen in the wizard.
                        parameters.CalculationMethod = CalculationMethods.Huff;
                        parameters.ClosingLocationIndices = ClosingLocations;
                        parameters.Colors = colors;
                        parameters.CompetitionColumn = competitionColumn;
                        parameters.DistanceUnitString = distanceUnitString;
                        parameters.Factor = ConstantFactor;
                        parameters.FunctionType = HuffFunction;
                        parameters.GeoLengthUnit = GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits;
                        parameters.Lambda = Lambda;
                        // Unchanged locations get their own layer name here, while the as-is run
                        // uses the general locations layer name.
                        parameters.LocationsLayerName = GuiManager.StringTable.Get("Huff_UnchangedLocationsLayerName");
                        parameters.OwnLocationsString = OwnLocationsString;
                        // Each wizard location is copied, in array order, into a
                        // HuffWhatIfLocation with its attraction, position, name and relocation
                        // index; an empty NewLocations gives an empty array.
                        HuffWhatIfLocation[] w_newLocations = new HuffWhatIfLocation[NewLocations.Length];
                        for (int i = 0; i < NewLocations.Length; i++)
                        {
                            HuffWhatIfLocation w_newLocation = new HuffWhatIfLocation();
                            w_newLocation.Attraction = NewLocations[i].Attraction;
                            w_newLocation.GeoLocation = NewLocations[i].Position;
                            w_newLocation.Name = NewLocations[i].Name;
                            w_newLocation.RelocationIndex = NewLocations[i].RelocationIndex;
                            w_newLocations[i] = w_newLocation;
                        }

                        parameters.NewLocations = w_newLocations;

                        parameters.Projection = SourceLayer.DefaultProjection;
                        parameters.PotentialColumn = poteIDColumn;
                        parameters.ReferenceProject = RoutingProject;
                        parameters.RepresentationType = RepresentationType;
                        parameters.RouteCouplingKey = RouteCouplingKey;
                        parameters.RoutingLimit = RoutingLimit;
                        parameters.ScenarioName = GuiManager.StringTable.Get("Huff_Scenario");
                        parameters.SourceNameColumn = slIDColumn;
                        parameters.SpeedProfile = SpeedProfile;

                        Result = GuiComponentAccessor.Instance.RegioApplication.Project.RunWhatIfScenario(parameters, out result);
                    }
                    catch (Exception ex)
                    {
                        GuiTools.HandleUnexpectedException(this, ex);
                    }
                    ResultProgress = result.OuterProgress;

                    if (Result)
                    {
                        // Beyond the fields shared with the as-is run, the scenario stores several
                        // extra results. These are the new, closing and unchanged location layers,
                        // the reallocation source and target layers with their from, to and flow
                        // column IDs, and the net change layer. The market-share change layers and
                        // both the new and old data sets are stored too, and
                        // RelocationBruttoChanges goes into a local for the scenario report.
                        _NewLocationsLayerKey = result.NewLocationsLayerKey;
                        _ClosingLocationsLayerKey = result.ClosingLocationsLayerKey;
                        _UnchangedLocationsLayerKey = result.UnchangedLocationsLayerKey;
                        _ReallocationSourceLayerKey = result.ReallocationSourceLayerKey;
                        _ReallocationSourceFromColumnID = result.ReallocationSourceFromColumnID;
                        _ReallocationSourceToColumnID = result.ReallocationSourceToColumnID;
                        _ReallocationSourceFlowColumnIDs = result.ReallocationSourceFlowColumnIDs;
                        _ReallocationTargetLayerKey = result.ReallocationTargetLayerKey;
                        _ReallocationTargetFromColumnID = result.ReallocationTargetFromColumnID;
                        _ReallocationTargetToColumnID = result.ReallocationTargetToColumnID;
                        _ReallocationTargetFlowColumnIDs = result.ReallocationTargetFlowColumnIDs;
                        _NettoChangesLayerKey = result.NettoChangesLayerKey;
                        _PositiveNettoChangesColumnID = result.PositiveNettoChangesColumnID;
                        _NegativeNettoChangesColumnID = result.NegativeNettoChangesColumnID;
                        _CoverageLayerKey = result.CoverageLayerKey;
                        _SalesZonesLayerKey = result.SalesZonesLayerKey;
                        _MarketShareLayerKey = result.MarketShareLayerKey;
                        _AllocationLayerKeys = result.AllocationLayerKeys;
                        _CoverageColumnID = result.CoverageColumnID;
                        _AllocatedPotentialColumnIDs = result.AllocatedPotentialColumnIDs;
                        _AllocatedMarketShareColumnIDs = result.AllocatedMarketShareColumnIDs;
                        _MarketShareChangesColumnIDs = result.MarketShareChangesColumnIDs;
                        _MarketShareChangesLayerKeys = result.MarketShareChangesLayerKeys;
                        _BalkXValues = result.BalkXValues;
                        _BalkPotential = result.BalkPotential;
                        _BalkTotalPotential = result.BalkTotalPotential;
                        _SourceKeys = result.SourceKeys;
                        _OwnSourceKeys = result.OwnSourceKeys;
                        _FocusedKeys = result.FocusedKeys;
                        _NewData = result.Data;
                        _OldData = result.OldData;
                        _ColumnNames = result.ColumnNames;
                        _SourceNames = result.SourceNames;
                        _MarketShareZonesSourceColumnKey = result.MarketShareZonesSourceColumnKey;
                        _SalesZonesSourceColumnKey = result.SalesZonesSourceColumnKey;
                        RelocationBruttoChanges = result.RelocationBruttoChanges;
                        MarketShareZonesIndices = result.MarketShareZonesIndices;
                        SalesZonesIndices = result.SalesZonesIndices;
                    }
                }
            }


            catch
            {
                // Any exception that escapes the steps above, such as from loading a layer or
                // building the summary, is turned into a failed run instead of propagating out of
                // Execute.
                Result = false;
            }
            finally
            {
                // Each layer is closed only if its Load succeeded, whether the run finished,
                // failed or threw.
                if (_SourceLayerLoaded)
                {
                    Close(SourceLayer);
                }
                if (_PotentialLayerLoaded)
                {
                    Close(PotentialLayer);
                }
            }

            // Abbruch, dann Komponenten entfernen und Meldung ausgeben
            if (!Result)
            {
                // On this path no report is built: progress is reset with the run's outer
                // progress, the handler detaches, and the hint is shown.
                GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressReset(ResultProgress);

                detachFromProgress();

                _ExecutionMessage = GuiManager.StringTable.Get("Huff_ComputingFailedOrCancelled");
                GuiMessages.ShowHint(_ExecutionMessage);
                return false;
            }

            // Report erstellen
            GC.Collect();
            // The report method matches the calculation; an exception in either is reported and
            // sets Result to false, which leads to Rollback below.
            if (!_IsWhatIfScenario)
            {
                try
                {
                    CreateReport(ResultProgress, ChosenLocationId, MarketShareZonesIndices, SalesZonesIndices);
                }
                catch (Exception ex)
                {
                    GuiTools.HandleUnexpectedException(this, ex);
                    Result = false;
                }
            }
            else
            {
                try
                {
                    CreateWhatIfScenarioReport(ResultProgress, MarketShareZonesIndices, SalesZonesIndices, RelocationBruttoChanges);
                }
                catch (Exception ex)
                {
                    GuiTools.HandleUnexpectedException(this, ex);
                    Result = false;
                }

            }
            // Progress is reset and the handler detached after the report, whether or not the
            // report succeeded, so later progress events reach the normal GUI again.
            GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressReset(ResultProgress);

            detachFromProgress();

            // Meldungen ausgeben
            if (!Result)
            {
                // a report that failed or was cancelled leaves none of the run's layers
                Rollback();
                _ExecutionMessage = GuiManager.StringTable.Get("Huff_CreatingReportFailed");
                GuiMessages.ShowHint(_ExecutionMessage);
                return false;
            }

            // Only reached when Result is true.
            return Result;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Stores the project, GUI manager and wizard used later for progress and resources, and
        /// sets the default settings. These are fixed-share potential, a linear function, factor
        /// and lambda 1, and a routing limit of 10. With no speed profile, the summary and
        /// parameters treat routing as distance-based.
        /// </summary>
        public HuffHandler(Project project, GuiManager manager, BaseWizard wizard)
        {
            this._Project = project;
            this._GuiManager = manager;
            this._HuffWizard = wizard;

            this._CalculationMethod = SymeLor.GeoMarketing.Shared.Huff.CalculationMethods.FixSharePotential;
            this._ConstantFactor = 1.0f;
            this._HuffFunction = HuffFunctions.Linear;
            this._Lambda = 1.0f;
            this._RoutingLimit = 10.0f;
            this._SpeedProfile = null;
            // All locations until the representation step chooses.
            this._RepresentationType = new RepresentationType();
        }

        /// <summary>
        /// Removes what a run created. In a what-if run it first undoes the source layer and the
        /// three location layers. It then deletes the report layout, every result layer whose key
        /// is set, and the folder that held the coverage layer. Each key is set to null after its
        /// layer is deleted, so a repeated call finds it empty and skips it. Any exception ends the
        /// method silently, leaving the layers after the failing step in place.
        /// </summary>
        public void Rollback()
        {
            try
            {
                if (this._IsWhatIfScenario)
                {
                    // The undo steps need _SourceLayer to reach the project; the location layers
                    // are undone here and deleted further down.
                    if (_SourceLayer != null)
                    {
                        _SourceLayer.Undo();
                        if (!string.IsNullOrEmpty(this._NewLocationsLayerKey))
                        {
                            Layer l1 = (Layer)_SourceLayer.Project.GetResource(this._NewLocationsLayerKey);
                            l1.Undo();
                        }
                        if (!string.IsNullOrEmpty(this._ClosingLocationsLayerKey))
                        {
                            Layer l2 = (Layer)_SourceLayer.Project.GetResource(this._ClosingLocationsLayerKey);
                            l2.Undo();
                        }
                        if (!string.IsNullOrEmpty(this._UnchangedLocationsLayerKey))
                        {
                            Layer l3 = (Layer)_SourceLayer.Project.GetResource(this._UnchangedLocationsLayerKey);
                            l3.Undo();
                        }
                    }
                }
                // The as-is run takes its zone columns off the source layer again itself, so the
                // source layer is not undone (that would bring the last one back).
                // The run's folder holds its result layers, so it is removed after they are
                // deleted below.
                ProjectFolder resultFolder = string.IsNullOrEmpty(this._CoverageLayerKey) ? null : _SourceLayer.Project.GetResource(this._CoverageLayerKey).Folder;
                if (_ReportLayout != null)
                {
                    // An open layout is not deleted: the report is open in its window, so the
                    // window is closed first (closing discards a report that was never saved).
                    GuiComponentAccessor.Instance.SetResourceVisible(_ReportLayout, false);
                    // If closing the window already disposed the layout, there is nothing left to
                    // delete; _ReportLayout is cleared either way.
                    if (!_ReportLayout.IsDisposed)
                        _SourceLayer.Project.DeleteResource(_ReportLayout);
                    _ReportLayout = null;
                }
                if (!string.IsNullOrEmpty(this._NewLocationsLayerKey))
                {
                    _SourceLayer.Project.DeleteResource(_SourceLayer.Project.GetResource(this._NewLocationsLayerKey));
                    this._NewLocationsLayerKey = null;
                }
                if (!string.IsNullOrEmpty(this._ClosingLocationsLayerKey))
                {
                    _SourceLayer.Project.DeleteResource(_SourceLayer.Project.GetResource(this._ClosingLocationsLayerKey));
                    this._ClosingLocationsLayerKey = null;
                }
                if (!string.IsNullOrEmpty(this._UnchangedLocationsLayerKey))
                {
                    _SourceLayer.Project.DeleteResource(_SourceLayer.Project.GetResource(this._UnchangedLocationsLayerKey));
                    this._UnchangedLocationsLayerKey = null;
                }
                if (!string.IsNullOrEmpty(this._CoverageLayerKey))
                {
                    _SourceLayer.Project.DeleteResource(_SourceLayer.Project.GetResource(this._CoverageLayerKey));
                    this._CoverageLayerKey = null;
                }
                if (!string.IsNullOrEmpty(this._SalesZonesLayerKey))
                {
                    _SourceLayer.Project.DeleteResource(_SourceLayer.Project.GetResource(this._SalesZonesLayerKey));
                    this._SalesZonesLayerKey = null;
                }
                if (!string.IsNullOrEmpty(this._MarketShareLayerKey))
                {
                    _SourceLayer.Project.DeleteResource(_SourceLayer.Project.GetResource(this._MarketShareLayerKey));
                    this._MarketShareLayerKey = null;
                }
                // The field is set to null inside the loop after the first deletion, but foreach
                // keeps iterating the collection it started with, so every non-empty key is still
                // deleted. The same holds for _MarketShareChangesLayerKeys below.
                if (this._AllocationLayerKeys != null)
                {
                    foreach (string key in this._AllocationLayerKeys)
                    {
                        if (!string.IsNullOrEmpty(key))
                        {
                            _SourceLayer.Project.DeleteResource(_SourceLayer.Project.GetResource(key));
                            this._AllocationLayerKeys = null;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(this._NettoChangesLayerKey))
                {
                    _SourceLayer.Project.DeleteResource(_SourceLayer.Project.GetResource(this._NettoChangesLayerKey));
                    this._NettoChangesLayerKey = null;
                }
                if (!string.IsNullOrEmpty(this._ReallocationSourceLayerKey))
                {
                    _SourceLayer.Project.DeleteResource(_SourceLayer.Project.GetResource(this._ReallocationSourceLayerKey));
                    this._ReallocationSourceLayerKey = null;
                }
                if (!string.IsNullOrEmpty(this._ReallocationTargetLayerKey))
                {
                    _SourceLayer.Project.DeleteResource(_SourceLayer.Project.GetResource(this._ReallocationTargetLayerKey));
                    this._ReallocationTargetLayerKey = null;
                }
                if (this._MarketShareChangesLayerKeys != null)
                {
                    foreach (string key in this._MarketShareChangesLayerKeys)
                    {
                        if (!string.IsNullOrEmpty(key))
                        {
                            _SourceLayer.Project.DeleteResource(_SourceLayer.Project.GetResource(key));
                            this._MarketShareChangesLayerKeys = null;
                        }
                    }
                }
                // The folder is removed last, after the result layers it held have been deleted.
                if (resultFolder != null)
                {
                    resultFolder.Parent.Folders.Remove(resultFolder);
                }
            }
            catch
            {
            }
        }

        #endregion

        /// <summary>
        /// Saves the GUI manager's previous ignore-progress setting and turns ignoring on, then
        /// subscribes to the application's ProgressStart so that top-level progress reaches this
        /// handler. It must be paired with detachFromProgress, which restores the saved setting.
        /// </summary>
        private void attachToProgress()
        {
            _OldIgnoreProgressEvents = _GuiManager.IgnoreProgressEvents(true);
            _Project.Application.ProgressStart += new ProgressHandler(Application_ProgressStart);
        }

        private void detachFromProgress()
        {
            _GuiManager.IgnoreProgressEvents(_OldIgnoreProgressEvents);
            // Unsubscribing with a new delegate works because delegates for the same method on the
            // same object compare equal.
            _Project.Application.ProgressStart -= new ProgressHandler(Application_ProgressStart);
        }

        /// <summary>
        /// Nested progress that has a parent is ignored. A top-level progress goes to the
        /// ProgressControl passed to Execute when there is one, otherwise to a progress dialog
        /// owned by the wizard.
        /// </summary>
        private void Application_ProgressStart(Progress p)
        {
            if (p.Parent != null)
            {
                return;
            }

            if (_ProgressControl != null)
            {
                _ProgressControl.Init(p, false);
                _ProgressControl.Refresh();
                return;
            }

            _GuiManager.ShowProgressDialog(_HuffWizard, p);
        }
    }
}
