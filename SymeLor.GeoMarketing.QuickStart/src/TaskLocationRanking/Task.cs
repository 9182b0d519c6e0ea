/*
 * Ranks the point objects of a chosen location layer by the market data reachable around each one,
 * and presents the result as a paged PDF report built from a map layout. Start checks the project,
 * opens the parameter dialog and, when OK is clicked, runs go. go calls createZoneLayer,
 * createMap, createZoneBookmarks and createReport in that order. createZoneLayer builds one routed
 * zone per location and fills it with market and report data. The zone rows are then sorted and
 * trimmed to the top and bottom five, and each zone becomes one report page with its own map view.
 * Static fields hold the single instance, the presenter and its visibility, so the static event
 * handlers can reach them. Closing the presenter saves the zone brush and removes the zone layer,
 * its relations, the virtual layout and the report stream.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Routing;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.ReportPresenter;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;

namespace SymeLor.GeoMarketing.QuickStart.TaskLocationRanking {
    /// <summary>
    /// This class contains the task logic.
    /// </summary>
    internal class Task : IReportCreator {
        #region Constants, fields

        /// <summary>
        /// Used both for the Progress raised in createReport and as the answer to
        /// GetCreateReportProgressID, so the presenter can match the progress events of a report
        /// run.
        /// </summary>
        private const string PROGRESS_ID_CREATE_REPORT = "Progress_CreateReport";
        private static Task _instance = null;	// Warning: This class does not support multiple task instances! 

        /// <summary>
        /// Holds the rendered PDF. Each createReport call releases the previous stream first, and
        /// the stream handed to the presenter is this same object, which closeReportStream closes
        /// when the presenter closes.
        /// </summary>
        private System.IO.MemoryStream _pdfReportStream = null;
        /// <summary>
        /// Used both as the report section size in createReport and as the page whose usable width
        /// sizes the map layout in getDefaultLayoutSize.
        /// </summary>
        private Size REPORT_PAGE_SIZE = new Size(210, 297);		// A4 Modus
        /// <summary>
        /// Created anew on every Start and bound to the shared instance. It is static so that the
        /// static CloseReportPresenter and application event handlers can reach it.
        /// </summary>
        private static ReportPresenter _reportPresenter = null;
        /// <summary>
        /// Set only after go has shown the presenter, and cleared in ReportPresenterClosed. While
        /// it is true, Start returns at once and CloseReportPresenter must ask the presenter to
        /// close.
        /// </summary>
        private static bool _isReportPresenterVisible = false;

        /// <summary>
        /// One-element array because IReportCreator.Layouts returns it as is. Element 0 is the
        /// virtual layout made by createMap, and its map is what getMap, the bookmarks and the page
        /// bitmaps work on.
        /// </summary>
        private Layout[] _reportLayout = new Layout[1];

        private Layer _zoneLayer = null;					// note: must be destroyed explicitly in closeCreatedThings()
        private Column _zoneBoundsColumn = null;			// container for profile accessibility value
        private Column _zoneLocationColumn = null;			// connection location <-> zone texts
        private Column _zoneMarketDataColumn = null;		// zone texts for chosen market data
        /// <summary>
        /// This list and _zoneReportSourceColumns stay parallel: entry k here is the zone-layer
        /// copy of entry k there, and getLocationDisplayData relies on that pairing to find a copy.
        /// </summary>
        private List<Column> _zoneReportDataColumns = null;	// zone texts for report columns
        private List<Column> _zoneReportSourceColumns = null;	// source column of each entry in _zoneReportDataColumns
        /// <summary>
        /// Bookmark i belongs to zone row i. The bookmarks are made after sorting and trimming, so
        /// the indices match the final row order used in createReport.
        /// </summary>
        private MapBookmark[] _zoneBookmarks = null;		// one bookmark per zone

        /// <summary>
        /// Set at the start of go and read by every later step, including createReport calls that
        /// the presenter makes after go has returned.
        /// </summary>
        private TaskParams _taskParams;

        #endregion

        #region (Static) main method of task

        /// <summary>
        /// The checks run in this order: a presenter already showing (silent return), an open
        /// project, a point layer, and at least one routing provider. Each check after the first
        /// shows a localized message. The application events are attached only when the instance is
        /// first created, so repeated starts do not attach the handlers twice.
        /// </summary>
        public static void Start() {
            if(_isReportPresenterVisible)									// running instance of this task?
                return;
            if(!QuickStartManager.RegioApplication.IsProjectOpen) {			// no project open?
                QuickStartTools.ShowMessage(QuickStartTools.GetLocalString("Msg_NoProjectOpen"));
                return;
            }
            if(!isPointLayerInProject()) {									// no point layer in project?
                QuickStartTools.ShowMessage(QuickStartTools.GetLocalString("Msg_NoPointLayerInProject"));
                return;
            }
            IRoutingProvider[] providers = QuickStartManager.RegioApplication.RouterApi.GetProviders();
            if(providers == null || providers.Length == 0) {				// no routing providers available?
                QuickStartTools.ShowMessage(QuickStartTools.GetLocalString("Msg_NoRoutingProviders"));
                return;
            }
            if(_instance == null) {											// run as singleton
                _instance = new Task();

                // register application events
                QuickStartManager.RegioApplication.BeforeCloseProject += Handle_RegioApplication_BeforeCloseProject;
                QuickStartManager.RegioApplication.BeforeApplicationQuit += Handle_RegioApplication_BeforeApplicationQuit;
            }

            // A fresh presenter per run, given the shared instance as its IReportCreator, so go
            // and the interface members below can use it.
            _reportPresenter = new ReportPresenter(_instance);

            frmTask frm = new frmTask();
            if(frm.MarketDataColumn == null) {								// no market data column available?
                MessageBox.Show(QuickStartTools.GetLocalString("Msg_NoDataLayers"));
                frm.Dispose();
                // The instance is cleared here and the event handlers are detached, so a later
                // start attaches them once again.
                QuickStartManager.RegioApplication.BeforeCloseProject -= Handle_RegioApplication_BeforeCloseProject;
                QuickStartManager.RegioApplication.BeforeApplicationQuit -= Handle_RegioApplication_BeforeApplicationQuit;
                _instance = null;
                return;
            }

            frm.StartPosition = FormStartPosition.CenterParent;
            // The handler runs go while the modal dialog is still open, and go's result decides
            // whether the dialog closes. A failed run therefore leaves the dialog up for another
            // attempt with changed input.
            frm.OkClicked += Handle_frmTask_OkClicked;
            frm.ShowDialog(GuiComponentAccessor.Instance.MdiParent);		// show form, do something in frm.OkClicked
            frm.Dispose();
        }

        /// <summary>
        /// Returns true when no presenter is showing; otherwise it returns whatever the presenter's
        /// Close reports. The short-circuit keeps _reportPresenter untouched when nothing is
        /// visible. A false result makes the handlers below cancel project close or application
        /// quit.
        /// </summary>
        public static bool CloseReportPresenter() {
            return (!_isReportPresenterVisible || _reportPresenter.Close());
        }

        /// <summary>
        /// Stops at the first point layer found; a project without layers yields false.
        /// </summary>
        private static bool isPointLayerInProject() {
            foreach(Layer layer in QuickStartManager.RegioApplication.Project.Layers) {
                if(layer.Type == LayerType.Point)
                    return true;
            }
            return false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Run the task.
        /// </summary>
        private bool go(TaskParams taskParams) {
            // The steps depend on each other in this order. createMap needs the zone layer,
            // createZoneBookmarks needs the map in the layout, and createReport needs the
            // bookmarks. Returns true only when the presenter has been shown.
            try {
                // Save user input
                _taskParams = taskParams;
                _taskParams.ProgressControl.Start();

                // Task:
                // 1. Erzeuge Zonen aus allen Firmenstandorten
                _taskParams.ProgressControl.StartCreateZones();
                // With no zones left, the half-built layer and its relations are removed before
                // the message appears, and false keeps the dialog open.
                if(!createZoneLayer()) {
                    _taskParams.ProgressControl.FinishCreateZones();
                    closeCreatedThings();
                    MessageBox.Show(QuickStartTools.GetLocalString("Msg_LocationRanking_NoZonesCreated"));
                    return false;
                }
                _taskParams.ProgressControl.FinishCreateZones();

                _taskParams.ProgressControl.StartCreateMap();
                createMap();
                _taskParams.ProgressControl.FinishCreateMap();

                createZoneBookmarks();

                // The visibility flag is set only after Show returns. If createReport or Show
                // throws, the flag stays false and a later Start is not blocked.
                _reportPresenter.Show(GuiComponentAccessor.Instance.MdiParent, createReport());
                _isReportPresenterVisible = true;
            } catch(Exception ex) {
                // Removes the zone layer, relations and report layout created so far. The finally
                // block still stops the progress control; _taskParams is already set by this point.
                closeCreatedThings();
                // The layout is closed only if createMap got far enough to create it and it is
                // still open, because the exception may come from any step.
                if(_reportLayout[0] != null && _reportLayout[0].IsLocalOpen)
                    QuickStartManager.RegioApplication.Project.CloseVirtualLayout(_reportLayout[0]);

                GuiComponentAccessor.HandleUnexpectedException(this, ex);
                return false;
            } finally {
                // Runs on every exit path: the early return for no zones, the exception path and
                // success.
                _taskParams.ProgressControl.Stop();
            }
            return true;
        }

        /// <summary>
        /// Creates a region layer with a bounds column and a location-id column, then has the
        /// router build one zone per location object. Zones whose id matches no location are
        /// removed. Market data and report columns are then linked or distributed into the zones.
        /// Finally the rows are sorted by market data, descending, and trimmed to the first and
        /// last five. Returns true when at least one zone remains.
        /// </summary>
        private bool createZoneLayer() {
            // create new layer to store the calculated zones and insert data column
            string zoneLayerName = QuickStartManager.RegioApplication.Project.GetUniqueResourceName(QuickStartTools.GetLocalString("Task_LocationRanking_ZoneLayerName"), ProjectResourceType.Layer);
            // The name is made unique within the project's layers, so repeated runs do not clash
            // with a zone layer left from earlier.
            _zoneLayer = QuickStartManager.RegioApplication.Project.NewLayer(zoneLayerName, LayerType.Region, null);
            QuickStartManager.RegioApplication.Project.LoadResource(_zoneLayer);
            string zoneColumnName = QuickStartTools.GetLocalString("Task_LocationRanking_ZoneBoundsColumnName");
            string zoneMarketDataColumnName = QuickStartTools.GetLocalString("Task_LocationRanking_ZonelocationColumnName");
            string zoneBoundsColumnSuffix_Min = QuickStartTools.GetLocalString("Task_LocationRanking_ZoneBoundsColumnSuffix_Min");
            string zoneBoundsColumnSuffix_Km = QuickStartTools.GetLocalString("Task_LocationRanking_ZoneBoundsColumnSuffix_Km");

            // The suffix follows the calculation mode; any mode other than Minutes or Kilometers
            // leaves the column without a suffix.
            _zoneBoundsColumn = _zoneLayer.InsertColumn(zoneColumnName, LayerColumnType.Real, -1, 0);
            if(_taskParams.ZoneCalcMode == IsochronCalcMode.Minutes)
                _zoneBoundsColumn.Suffix = zoneBoundsColumnSuffix_Min;
            else if(_taskParams.ZoneCalcMode == IsochronCalcMode.Kilometers)
                _zoneBoundsColumn.Suffix = zoneBoundsColumnSuffix_Km;

            // Text column of width 20 that receives each location's formatted id through
            // LocationColumnKey. This id is the only link from a zone row back to its location
            // row.
            _zoneLocationColumn = _zoneLayer.InsertColumn(zoneMarketDataColumnName, LayerColumnType.Text, -1, 20);

            // The id column is formatted per location below, and the same formatted value is later
            // matched by FindValue against this column.
            int locationIdColIdx = _taskParams.LocationLayer.IdColumn.Index;
            RgBrush zoneBrush = TaskLocationRankingSettings.ZoneBrush;

            // prepaire parameter for zone creation
            CreateZoneParams zCP = new CreateZoneParams();

            zCP.ZoneLayer = _zoneLayer;													// zone layer to store zone polygons
            zCP.RoutingProviders = _taskParams.RoutingProviders;						// routing provider(s) to calculate zones
            zCP.IsochronCalcMode = _taskParams.ZoneCalcMode;							// calculate zone using geo or time distances, determined by user input
            zCP.IsochronOverlapMode = _taskParams.ZoneOverlapMode;						// calculate zone using various overlapping modes, depends on user input
            zCP.IsochronDirection = IsochronDirection.FromCenter;
            zCP.SpeedProfile = _taskParams.SpeedProfile;								// varying speed profiles for acessibility values
            zCP.MakeCompact = _taskParams.MakeZonesCompact;								// zone smoothing is used (takes time, but results in better visualizations)
            zCP.Smoothing = _taskParams.ZoneSmoothingFactor;							// strength of zone smoothing
            zCP.LimitColumnKey = _zoneBoundsColumn.Key;									// column to store accessibility value as attribute
            zCP.LocationColumnKey = _zoneLocationColumn.Key;							// column to trace back zone centers

            // One entry per location object, at the same index as its row, pairing the centroid
            // with the formatted id.
            zCP.ZoneLocationParams = new ZoneLocationParams[_taskParams.LocationLayer.ObjectCount];
            int i;
            Point locationCentroid;
            string locationCentroidValue;
            for(i = 0; i < _taskParams.LocationLayer.ObjectCount; i++) {
                locationCentroid = _taskParams.LocationLayer.GetObjectCentroid(i);
                locationCentroidValue = _taskParams.LocationLayer.GetFormattedValue(i, locationIdColIdx);
                zCP.ZoneLocationParams[i] = new ZoneLocationParams(locationCentroid, locationCentroidValue);
            }

            // A single limit gives one zone per location, measured in minutes or kilometres
            // according to ZoneCalcMode.
            zCP.ZoneParams = new ZoneParams[1];													// array with zone params
            zCP.ZoneParams[0] = new ZoneParams(_taskParams.ZoneLimit,zoneBrush);				// create one circle zone with determined time

            zCP.CenterLayer = _taskParams.LocationLayer;										// reference layer to put in the zone centers
            zCP.CenterKeys = _taskParams.LocationLayer.GetAllObjectKeys();						// keys of all location objects

            zCP.DataColumnNames = new string[0];
            zCP.BoundColumnKeys = new string[0];

            // create zone layer containing zones and location layer resources
            QuickStartManager.RegioApplication.RouterApi.CreateLocationZones(zCP);

            // identify any exessive, unwanted objects, and delete them
            int curRow;
            object curLocationValue;
            int locationObjectIndex;
            // Rows are only selected inside the loop and deleted in one call afterwards, so row
            // indices stay valid while the loop runs. FindValue returning -1 marks a zone without
            // a matching location.
            for(curRow = 0; curRow < _zoneLayer.ObjectCount; curRow++) {
                curLocationValue = _zoneLayer.GetValue(curRow, _zoneLocationColumn.Index);
                locationObjectIndex = _taskParams.LocationLayer.FindValue(_taskParams.LocationLayer.IdColumn.Index, curLocationValue);
                if(locationObjectIndex == -1) // no source location found for current zone?
                    _zoneLayer.SelectObject(curRow, true);
            }
            _zoneLayer.DeleteObjects(-2); // delete selected rows

            // column for market data
            Column marketDataSourceColumn = null;
            // Point-layer market data is copied into a new zone column and linked to its source,
            // with a relation that closeCreatedThings later deletes. Region-layer market data is
            // only remembered here and distributed into the zones by
            // passPolygonLayerValuesToZones.
            if(_taskParams.MarketDataColumn.Layer.Type == LayerType.Point) {
                _zoneMarketDataColumn = _zoneLayer.InsertColumn(_taskParams.MarketDataColumn.Name, _taskParams.MarketDataColumn.Type, -1, 0);
                if(_zoneMarketDataColumn.Type == LayerColumnType.Real) // following params depend on column type
                    _zoneMarketDataColumn.DecimalPlaces = _taskParams.MarketDataColumn.DecimalPlaces;
                _zoneMarketDataColumn.Prefix = _taskParams.MarketDataColumn.Prefix;
                _zoneMarketDataColumn.Suffix = _taskParams.MarketDataColumn.Suffix;
                _zoneMarketDataColumn.LinkToSourceColumn(_taskParams.MarketDataColumn);
            } else if(_taskParams.MarketDataColumn.Layer.Type == LayerType.Region) {
                marketDataSourceColumn = _taskParams.MarketDataColumn;
            }

            // columns for report
            _zoneReportDataColumns = new List<Column>();
            _zoneReportSourceColumns = new List<Column>();
            List<Column> otherColumnsInReport = new List<Column>();
            // The same split applies to report columns. Point-layer columns are copied and linked
            // now and appended to the parallel lists first. Region-layer columns are collected for
            // distribution and end up after them.
            foreach(Column columnForReport in _taskParams.LinkedColumnsInReport) {
                if(columnForReport.Layer.Type == LayerType.Point) {
                    Column copiedColumn = _zoneLayer.InsertColumn(columnForReport.Name, columnForReport.Type, -1, 0);
                    if(copiedColumn.Type == LayerColumnType.Real) // following params depend on column type
                        copiedColumn.DecimalPlaces = columnForReport.DecimalPlaces;
                    copiedColumn.LinkToSourceColumn(columnForReport);
                    _zoneReportDataColumns.Add(copiedColumn);
                    _zoneReportSourceColumns.Add(columnForReport);
                } else if(columnForReport.Layer.Type == LayerType.Region) {
                    otherColumnsInReport.Add(columnForReport);
                }
            }

            // pass values of polygon layer to whithin the zone polygons
            if(marketDataSourceColumn != null || otherColumnsInReport.Count > 0)
                passPolygonLayerValuesToZones(marketDataSourceColumn, otherColumnsInReport);


            // sort rows, keep only the first five and the last five rows
            if(_zoneLayer.ObjectCount > 0) // beware of AVO exceptions!
                _zoneLayer.SortTable(new Column[] { _zoneMarketDataColumn }, ColumnSortMode.Descending);
            if(_zoneLayer.ObjectCount > 10) {
                // Example with 14 rows: rows 5 to 8 are selected, because the bound 14 - 5 stays
                // fixed while selecting. Deleting them leaves rows 0 to 4 and the former rows 9 to
                // 13, ten in all. With ten rows or fewer, nothing is trimmed.
                for(i = 5; i < (_zoneLayer.ObjectCount - 5); i++) {
                    _zoneLayer.SelectObject(i, true);
                }
                _zoneLayer.DeleteObjects(-2); // delete selected rows
            }

            // check success
            return (_zoneLayer.ObjectCount > 0);
        }

        /// <summary>
        /// Moves values from region layers into the zone polygons using the layer import adapter.
        /// The market data column is handled first, then the report columns, with one import per
        /// source layer. The feature check picks weighted point distribution when available, and
        /// clipped distribution otherwise.
        /// </summary>
        private void passPolygonLayerValuesToZones(Column marketDataSourceColumn, List<Column> sourceColumns) {
            int i, j;
            // fill column with market data values from polygon layer
            if(marketDataSourceColumn != null) {
                // In the region case this is where _zoneMarketDataColumn gets its value, which the
                // sort in createZoneLayer needs after this call returns.
                _zoneMarketDataColumn = _zoneLayer.InsertColumn(marketDataSourceColumn.Name, marketDataSourceColumn.Type, -1, 0);
                if(_zoneMarketDataColumn.Type == LayerColumnType.Real) // following params depend on column type
                    _zoneMarketDataColumn.DecimalPlaces = marketDataSourceColumn.DecimalPlaces;
                _zoneMarketDataColumn.Prefix = marketDataSourceColumn.Prefix;
                _zoneMarketDataColumn.Suffix = marketDataSourceColumn.Suffix;

                // A single matching maps the source column, by name and index, to the new zone
                // column by key and name, using the AddUp action.
                ImportColumnMatching[] matchings = new ImportColumnMatching[1];
                matchings[0] = new ImportColumnMatching();
                matchings[0].SourceColumnName = marketDataSourceColumn.Name;
                matchings[0].SourceColumnIndex = marketDataSourceColumn.Index;
                matchings[0].TargetColumnKey = _zoneMarketDataColumn.Key;
                matchings[0].TargetColumnName = _zoneMarketDataColumn.Name;
                matchings[0].Action = ColumnImportAction.AddUp;
                matchings[0].Format = null;

                ImportAdapter importAdapter = _zoneLayer.CreateImportAdapter();
                importAdapter.ImportColumnMatchings = matchings;
                LayerImportResult[] result = null;
                if(FeatureManager.SupportsFeature("DataDistribution_Infrastructure")) {
                    result = (marketDataSourceColumn.Layer).PushData_WeightedPointDistribution(importAdapter);
                } else {
                    result = (marketDataSourceColumn.Layer).PushData_Clipped(importAdapter);
                }
                // EndImport runs in silent mode when the push returned no result array, and
                // non-silent otherwise.
                if(result == null)
                    importAdapter.EndImport(true);				// silent mode on
                else
                    importAdapter.EndImport(false);				// silent mode off
            }

            // group report columns
            Dictionary<Layer, List<Column>> layerColumns = new Dictionary<Layer, List<Column>>();
            // Columns are grouped by their layer so that each source layer is pushed once, with
            // all its matchings in one adapter.
            foreach(Column column in sourceColumns) {
                if(layerColumns.ContainsKey(column.Layer)) {
                    layerColumns[column.Layer].Add(column);
                } else {
                    layerColumns.Add(column.Layer, new List<Column>());
                    layerColumns[column.Layer].Add(column);
                }
            }

            foreach(KeyValuePair<Layer, List<Column>> pair in layerColumns) {
                Layer sourceLayer = pair.Key;

                List<Column> sourceColumnsOfCurrentLayer = pair.Value;
                if(sourceColumnsOfCurrentLayer.Count == 0)
                    continue;

                // The matchings array is filled in the same loop that creates each zone column, so
                // matching j targets the copy of source column j.
                ImportColumnMatching[] matchings = new ImportColumnMatching[sourceColumnsOfCurrentLayer.Count];
                for(j = 0; j < sourceColumnsOfCurrentLayer.Count; j++) {
                    Column copiedColumn = _zoneLayer.InsertColumn(sourceColumnsOfCurrentLayer[j].Name, sourceColumnsOfCurrentLayer[j].Type, -1, 0);
                    if(copiedColumn.Type == LayerColumnType.Real) // following params depend on column type
                        copiedColumn.DecimalPlaces = sourceColumnsOfCurrentLayer[j].DecimalPlaces;
                    // Copied region columns are appended after the point-layer copies. This order
                    // can differ from LinkedColumnsInReport, so getLocationDisplayData maps them
                    // back through _zoneReportSourceColumns.
                    _zoneReportDataColumns.Add(copiedColumn);
                    _zoneReportSourceColumns.Add(sourceColumnsOfCurrentLayer[j]);
                    matchings[j] = new ImportColumnMatching();
                    matchings[j].SourceColumnName = sourceColumnsOfCurrentLayer[j].Name;
                    matchings[j].SourceColumnIndex = sourceColumnsOfCurrentLayer[j].Index;
                    matchings[j].TargetColumnKey = copiedColumn.Key;
                    matchings[j].TargetColumnName = copiedColumn.Name;
                    matchings[j].Action = ColumnImportAction.AddUp;
                    matchings[j].Format = null;
                }

                // copy data of all other columns to zone layer
                ImportAdapter importAdapter = _zoneLayer.CreateImportAdapter();
                importAdapter.ImportColumnMatchings = matchings;
                LayerImportResult[] result = null;
                if(FeatureManager.SupportsFeature("DataDistribution_Infrastructure")) {
                    result = sourceLayer.PushData_WeightedPointDistribution(importAdapter);
                } else {
                    result = sourceLayer.PushData_Clipped(importAdapter);
                }
                if(result == null)
                    importAdapter.EndImport(true);				// silent mode on
                else
                    importAdapter.EndImport(false);				// silent mode off
            }
        }

        /// <summary>
        /// Creates the virtual layout sized by getDefaultLayoutSize and, inside a layout
        /// transaction, adds a bordered map with the zone and location layers. The map is fitted to
        /// the zones, and fonts, symbols and a brush are set. Three progress steps are raised. On
        /// an exception the transaction is rolled back and the exception rethrown for go to handle;
        /// the progress is reset in every case.
        /// </summary>
        private void createMap() {
            Project project = QuickStartManager.RegioApplication.Project;
            RgPen stdBorderPen = new RgPen(Color.Black);

            Progress progress = new Progress("Progress_CreateReportMap", 0, 3, 0, false); // 3 steps
            progress.UseText = true;
            progress.Text = QuickStartTools.GetLocalString("ProgressText_CreateReportMap");
            progress.Value = 0;
            QuickStartManager.RegioApplication.Raise_ProgressStart(progress);

            _reportLayout[0] = project.CreateVirtualLayout();
            _reportLayout[0].GetFirstPage().Section.Size = getDefaultLayoutSize();
            progress.Value += 1;
            QuickStartManager.RegioApplication.Raise_ProgressStep(progress);

            _reportLayout[0].StartTransaction("");
            try {
                Map map = _reportLayout[0].GetFirstPage().AddMap(new RECTANGLE(10, (_reportLayout[0].GetFirstPage().Section.Size.Height - 10), (_reportLayout[0].GetFirstPage().Section.Size.Width - 10), 10), null);
                map.Pen = stdBorderPen;
                map.InitDefault();
                // The zone layer is inserted through InsertSorted and the location layer appended
                // at position -1. Fitting uses only the zone layer's key, so the initial view
                // covers all remaining zones.
                MapLayer zoneMapLayer = map.InsertSorted(_zoneLayer);
                MapLayer locationMapLayer = map.ElementRoot.InsertLayer(_taskParams.LocationLayer, -1);
                map.FitInMapLayers(new String[] { zoneMapLayer.Key });
                progress.Value += 1;
                QuickStartManager.RegioApplication.Raise_ProgressStep(progress);

                RgFont highlightLabelFont = new RgFont();
                highlightLabelFont.FontFamily = "Arial";
                highlightLabelFont.Size = 10;
                highlightLabelFont.ForeColor = Color.White;
                highlightLabelFont.BackColor = Color.Black;
                highlightLabelFont.Effect = RegioFontEffect.Rectangle;
                // Location labels are drawn white on a black rectangle.
                locationMapLayer.SetLabelFont(-3, highlightLabelFont, AttributeUpdateType.All); // show for all objects!
                locationMapLayer.HasConstantFonts = true;

                // The same font object is then set to black text with no effect before it is
                // applied to the zone layer's labels.
                highlightLabelFont.ForeColor = Color.Black;
                highlightLabelFont.Effect = RegioFontEffect.None;
                zoneMapLayer.SetLabelFont(-3, highlightLabelFont, AttributeUpdateType.All); // show for all objects

                RgSymbol highlightLabelSymbol = new RgSymbol();
                highlightLabelSymbol.Size = 3.5F;
                locationMapLayer.HasConstantSymbols = true;
                locationMapLayer.Presentations.Individual.SetSymbol(-3, highlightLabelSymbol, AttributeUpdateType.All);

                ReportSettings settings = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings();
                // Alpha 255 makes the zone fill fully opaque in the report's first chart colour.
                RgBrush zoneLayerBrush = new RgBrush(Color.FromArgb(255, settings.ChartColor1));
                zoneMapLayer.Presentations.Individual.SetBrush(-3, zoneLayerBrush); // means everywhere...

                progress.Value += 1;
                QuickStartManager.RegioApplication.Raise_ProgressStep(progress);
                _reportLayout[0].CommitTransaction();
            } catch(Exception) {
                // go reports the exception and cleans up
                _reportLayout[0].RollbackTransaction();
                throw;
            } finally {
                QuickStartManager.RegioApplication.Raise_ProgressReset(progress);
            }
        }

        /// <summary>
        /// Renders the report into a new memory stream. The first page holds headings and either
        /// one ranking table or a tops table and a flops table. Then there is one page per zone
        /// with its rank, market value, a map bitmap at that zone's bookmark and a name/value
        /// table. The stream stays owned by this class and is released in closeReportStream.
        /// </summary>
        private System.IO.MemoryStream createReport() {
            int resolution = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().BitmapsResolution;
            Bitmap globalMapBitmap = null;
            // The presenter can call this again through IReportCreator.CreateReport, so the
            // previous stream is released before a new one replaces it.
            closeReportStream();
            _pdfReportStream = new System.IO.MemoryStream();

            // This method can also run after go has finished, when the progress control may
            // already be disposed, so each use is guarded.
            if(!_taskParams.ProgressControl.IsDisposed)
                _taskParams.ProgressControl.StartCreateReport();

            // Example: 10 zones give 12 steps, two for the tables and one for each zone page.
            Progress progress = new Progress(PROGRESS_ID_CREATE_REPORT, 0, _zoneLayer.ObjectCount + 2, 0, false); // 1 step per page + 2 steps for head of report
            progress.UseText = true;
            progress.Text = QuickStartTools.GetLocalString("ProgressText_CreateReport");
            progress.Value = 0;
            QuickStartManager.RegioApplication.Raise_ProgressStart(progress);

            try {
                using(ReportContainer report = ReportManager.Instance.CreateReport(QuickStartManager.RegioApplication)) {
                    string reportHeader0 = QuickStartTools.GetLocalString("Task_LocationRanking_Report_Header0", _taskParams.LocationLayer.Name);
                    string reportHeader1 = QuickStartTools.GetLocalString("Task_LocationRanking_Report_Header1");


                    //
                    // begin of page
                    //
                    report.CreateNewSection(REPORT_PAGE_SIZE.Width, REPORT_PAGE_SIZE.Height);
                    report.AddSymeLorHeader("", null);
                    report.AddFooter();
                    report.AddHeading2(reportHeader0);
                    report.AddHeading3(reportHeader1);
                    report.AddGap(5);

                    //
                    // report containing top five locations
                    //
                    bool isRankingReport = (_zoneLayer.ObjectCount < 10) ? true : false;
                    string reportTableHeader0 = (isRankingReport ? QuickStartTools.GetLocalString("Task_LocationRanking_Report_TableHeader_Ranking") : QuickStartTools.GetLocalString("Task_LocationRanking_Report_TableHeader_Tops"));
                    report.AddText(reportTableHeader0);
                    report.AddGap(5);
                    int numberOfRowsToShow = (isRankingReport ? _zoneLayer.ObjectCount : 5);
                    // With -1 only the names and numeric flags are filled. They serve as headers
                    // for both tables and as row labels on every zone page.
                    LocationDisplayData locationDataHeader = getLocationDisplayData(-1);
                    System.Data.DataTable dataHeader0 = new System.Data.DataTable();
                    List<string> columnNames0 = new List<string>();
                    for(int i = 0; i < locationDataHeader.ColumnNames.Length; i++) {
                        columnNames0.Add(locationDataHeader.ColumnNames[i]);
                        System.Data.DataColumn col0 = dataHeader0.Columns.Add("col" + i);
                        col0.DataType = typeof(string);
                    }
                    for(int i = 0; i < numberOfRowsToShow; i++) {
                        LocationDisplayData locationData = getLocationDisplayData(i);
                        // Each row holds one string per column, matching the string-typed
                        // DataColumns created above, in the same column order as the header.
                        dataHeader0.Rows.Add((object[])locationData.Values);
                    }
                    report.AddTable(columnNames0.ToArray(), dataHeader0, 1, true, locationDataHeader.ColumnIsNumeric, null, 100.0f, false);
                    dataHeader0.Dispose();
                    dataHeader0 = null;

                    progress.Value += 1;
                    QuickStartManager.RegioApplication.Raise_ProgressStep(progress);

                    // show five flops
                    report.AddGap(5);
                    if(!isRankingReport) {
                        report.AddText(QuickStartTools.GetLocalString("Task_LocationRanking_Report_TableHeader_Flops"));
                        report.AddGap(5);
                        System.Data.DataTable dataHeader1 = new System.Data.DataTable();
                        List<string> columnNames1 = new List<string>();
                        for(int i = 0; i < locationDataHeader.ColumnNames.Length; i++) {
                            columnNames1.Add(locationDataHeader.ColumnNames[i]);
                            System.Data.DataColumn col0 = dataHeader1.Columns.Add("col" + i);
                            col0.DataType = typeof(string);
                        }
                        // After trimming in createZoneLayer, rows from 5 onward are at most the
                        // five flops.
                        for(int i = 5; i < _zoneLayer.ObjectCount; i++) {
                            LocationDisplayData locationData = getLocationDisplayData(i);
                            dataHeader1.Rows.Add((object[])locationData.Values);
                        }
                        report.AddTable(columnNames1.ToArray(), dataHeader1, 1, true, locationDataHeader.ColumnIsNumeric, null, 100.0f, false);
                        dataHeader1.Dispose();
                        dataHeader1 = null;
                    }

                    progress.Value += 1;
                    QuickStartManager.RegioApplication.Raise_ProgressStep(progress);

                    //
                    // report containing all locations
                    //
                    report.AddPageBreak();
                    string mapHeader0 = QuickStartTools.GetLocalString("Task_LocationRanking_Report_MapHeader_Part_Score");
                    string mapHeader1 = QuickStartTools.GetLocalString("Task_LocationRanking_Report_MapHeader_Part_Top");
                    string mapHeader2 = QuickStartTools.GetLocalString("Task_LocationRanking_Report_MapHeader_Part_Flop");
                    string mapHeader3 = QuickStartTools.GetLocalString("Task_LocationRanking_Report_MapHeader_Part_Location");
                    string mapHeader4 = QuickStartTools.GetLocalString("Task_LocationRanking_Report_MapHeader_Part_DataInZone", _taskParams.MarketDataColumn.Name, getZoneDescription());

                    // All map moves for the page bitmaps happen between BeginUpdateLayout and
                    // EndUpdateLayout.
                    _reportPresenter.BeginUpdateLayout(_reportLayout[0]);
                    Map map = getMap();
                    int rank_Tops = 1;
                    int rank_Flops = 1;
                    string rank;
                    // Example with 10 zones: index 0 gets the top label with rank 1, index 4 rank
                    // 5, index 5 the flop label with rank 1 and index 9 rank 5. In a ranking
                    // report the label is instead score i + 1.
                    for(int i = 0; i < _zoneLayer.ObjectCount; i++) {
                        if(i < 5) {
                            rank = mapHeader1 + " " + mapHeader0 + " " + rank_Tops + ": ";
                            rank_Tops++;
                        } else {
                            rank = mapHeader2 + " " + mapHeader0 + " " + rank_Flops + ": ";
                            rank_Flops++;
                        }

                        // show location and market data of zone
                        string locationText = (isRankingReport ? mapHeader0 + " " + (i + 1) + ": " : rank);
                        locationText = locationText + mapHeader3 + _zoneLayer.GetFormattedValue(i, _zoneLocationColumn.Index);
                        report.AddText(locationText);
                        string marketDataText = mapHeader4 + _zoneLayer.GetFormattedValue(i, _zoneMarketDataColumn.Index) + _zoneMarketDataColumn.Suffix;
                        report.AddText(marketDataText);
                        report.AddGap(5);

                        // show key location on map
                        map.ShowSection(_zoneBookmarks[i].CentralPoint, _zoneBookmarks[i].Scale);
                        // A null bitmap just leaves the page without a map. The bitmap is disposed
                        // right after being added and reset to null, so the finally block does not
                        // dispose it again.
                        globalMapBitmap = QuickStartTools.CreateBitmapOfLayout(_reportLayout[0]);
                        if(globalMapBitmap != null) {
                            report.AddBitmap(globalMapBitmap, resolution, "");
                            globalMapBitmap.Dispose();
                            globalMapBitmap = null;
                        }

                        // show some information
                        report.AddGap(5);
                        string[] columnTexts = new string[] { "", "" };
                        bool[] columnsAreNumeric = new bool[] { false, false };
                        // Two-column table with empty headers; each loop pass adds one row holding
                        // a column name and this zone's value.
                        report.AddTable(columnTexts, columnsAreNumeric, null, 100.0f);
                        LocationDisplayData locationDataHeader1 = getLocationDisplayData(-1);
                        LocationDisplayData locationData = getLocationDisplayData(i);
                        string[] curLocationFooter = new string[2];
                        for(int j = 0; j < locationData.Values.Length; j++) {
                            curLocationFooter[0] = locationDataHeader1.ColumnNames[j];
                            curLocationFooter[1] = locationData.Values[j];
                            report.AddTableRow(curLocationFooter, null, false);
                        }
                        report.CloseTable();

                        // No page break after the last zone, so the report does not end with an
                        // empty page.
                        if(i < (_zoneLayer.ObjectCount - 1))
                            report.AddPageBreak();
                        progress.Value += 1;
                        QuickStartManager.RegioApplication.Raise_ProgressStep(progress);
                    }
                    _reportPresenter.EndUpdateLayout();
                    report.RenderReport(_pdfReportStream);
                    return _pdfReportStream;
                }
            } finally {
                // Covers an exception raised between capturing a bitmap and disposing it.
                if(globalMapBitmap != null)
                    globalMapBitmap.Dispose();
                QuickStartManager.RegioApplication.Raise_ProgressReset(progress);
                if(!_taskParams.ProgressControl.IsDisposed)
                    _taskParams.ProgressControl.FinishCreateReport();
            }
        }

        /// <summary>
        /// Creates for each zone a bookmark.
        /// </summary>
        private void createZoneBookmarks() {
            // Needs the map made by createMap. Each zone is selected alone, the map is fitted to
            // the selection, and the resulting scale and centre are stored. The zone is then
            // deselected so the next fit sees only one object. The map is left at the last zone's
            // view.
            Map report_map = getMap();
            int report_map_layer_idx = report_map.FindFirstLayer(_zoneLayer.Key);
            MapLayer mapLayer = report_map.MapLayers[report_map_layer_idx];
            _zoneBookmarks = new MapBookmark[_zoneLayer.ObjectCount];
            for(int i = 0; i < _zoneLayer.ObjectCount; i++) {
                _zoneLayer.SelectObject(i, true);
                report_map.FitInSelectedObjects(mapLayer.Key);
                _zoneLayer.SelectObject(i, false);
                _zoneBookmarks[i] = new MapBookmark();
                _zoneBookmarks[i].Name = QuickStartTools.GetLocalString("Task_LocationRanking_ZoneBookmarkName", _zoneLayer.GetFormattedValue(i, _zoneLocationColumn.Index));
                _zoneBookmarks[i].Scale = report_map.Scale;
                _zoneBookmarks[i].CentralPoint = report_map.CentralPoint;
            }
        }

        /// <summary>
        /// Example: a usable width of 180 gives 18000 by 14400. If either value is not positive,
        /// 100 by 80 is used.
        /// </summary>
        private Size getDefaultLayoutSize() {
            int chartWidth = (int)(QuickStartManager.RegioApplication.Settings.GetReportSettings().GetUsableSize(REPORT_PAGE_SIZE).Width * 100f);
            int chartHeight = (int)(chartWidth * 0.8F);
            if(chartWidth > 0 && chartHeight > 0)
                return new Size(chartWidth, chartHeight);
            return new Size(100, 80);
        }

        /// <summary>
        /// Gets the map of the layout.
        /// </summary>
        /// <returns>first element on first page if is of type map or null</returns>
        private Map getMap() {
            // The map is the first element createMap adds to the first page; any other element
            // type yields null.
            return _reportLayout[0].GetFirstPage().Element(0) as Map;
        }

        /// <summary>
        /// Gets the location display.
        /// </summary>
        /// <param name="zoneIndex">index of zone in zone table or -1 for getting the column header names</param>
        /// <returns>an instance of <see cref="LocationDisplayData">LocationDisplayData</see></returns>
        private LocationDisplayData getLocationDisplayData(int zoneIndex) {
            // Column order is id, market data, the location-layer columns, then the linked
            // columns. Example: with 2 location columns and 3 linked columns there are 7 columns,
            // and linked column i sits at index i + 4. Values are filled only for a real zone
            // index.
            LocationDisplayData data = new LocationDisplayData();

            int columnCount = _taskParams.LocationLayerColumnsInReport.Count + _taskParams.LinkedColumnsInReport.Count + 2;
            data.ColumnNames = new string[columnCount];
            data.ColumnIsNumeric = new bool[columnCount];
            data.ColumnNames[0] = _taskParams.LocationLayer.IdColumn.Name;
            data.ColumnIsNumeric[0] = _taskParams.LocationLayer.IdColumn.IsNumeric;
            data.ColumnNames[1] = _taskParams.MarketDataColumn.Name;
            data.ColumnIsNumeric[1] = _taskParams.MarketDataColumn.IsNumeric;
            for(int i = 0; i < _taskParams.LocationLayerColumnsInReport.Count; i++) {
                data.ColumnNames[i + 2] = _taskParams.LocationLayerColumnsInReport[i].Name;
                data.ColumnIsNumeric[i + 2] = _taskParams.LocationLayerColumnsInReport[i].IsNumeric;
            }
            for(int i = 0; i < _taskParams.LinkedColumnsInReport.Count; i++) {
                data.ColumnNames[i + _taskParams.LocationLayerColumnsInReport.Count + 2] = _taskParams.LinkedColumnsInReport[i].Name;
                data.ColumnIsNumeric[i + _taskParams.LocationLayerColumnsInReport.Count + 2] = _taskParams.LinkedColumnsInReport[i].IsNumeric;
            }
            if(zoneIndex != -1) {
                data.Values = new String[columnCount];
                object locationLayerObjectID = _zoneLayer.GetValue(zoneIndex, _zoneLocationColumn.Index);
                // The location row is found through the formatted id stored in the zone, the same
                // match used to remove orphan zones in createZoneLayer.
                int locationLayerIndex = _taskParams.LocationLayer.FindValue(_taskParams.LocationLayer.IdColumn.Index, locationLayerObjectID);
                data.Values[0] = _taskParams.LocationLayer.GetFormattedValue(locationLayerIndex, _taskParams.LocationLayer.IdColumn.Index);
                data.Values[1] = _zoneLayer.GetFormattedValue(zoneIndex, _zoneMarketDataColumn.Index);
                for(int i = 0; i < _taskParams.LocationLayerColumnsInReport.Count; i++) {
                    data.Values[i + 2] = _taskParams.LocationLayer.GetFormattedValue(locationLayerIndex, _taskParams.LocationLayerColumnsInReport[i].Index);
                }
                for(int i = 0; i < _taskParams.LinkedColumnsInReport.Count; i++) {
                    // IndexOf finds the linked column among the recorded sources, and the entry at
                    // that index in the parallel list is its zone copy, whichever order the copies
                    // were created in.
                    data.Values[i + _taskParams.LocationLayerColumnsInReport.Count + 2] = _zoneLayer.GetFormattedValue(zoneIndex, _zoneReportDataColumns[_zoneReportSourceColumns.IndexOf(_taskParams.LinkedColumnsInReport[i])].Index);
                }
            }
            return data;
        }

        /// <summary>
        /// Example: a limit of 15 in minutes mode gives "15 " followed by the localized MIN text.
        /// Any mode other than Kilometers uses MIN.
        /// </summary>
        private string getZoneDescription() {
            string unit = "";
            if(_taskParams.ZoneCalcMode == IsochronCalcMode.Kilometers)
                unit = QuickStartTools.GetLocalString("KM");
            else
                unit = QuickStartTools.GetLocalString("MIN");

            return _taskParams.ZoneLimit.ToString() + " " + unit;
        }

        /// <summary>
        /// Closes the created zone layer, if any.
        /// </summary>
        private void closeCreatedThings() {
            // delete relation where we inserted _zoneMarketDataColumn (e.g. if task failed)
            if(_zoneMarketDataColumn != null) {
                // Relations are removed before the layer is closed, while the zone column objects
                // still give access to them; each is checked to still exist in the project first.
                Relation columnRelation = _zoneMarketDataColumn.LinkRelation;
                if(columnRelation != null && QuickStartManager.RegioApplication.Project.Relations.Exists(columnRelation))
                    QuickStartManager.RegioApplication.Project.DeleteRelation(columnRelation);
            }

            // delete all relations where we inserted _zoneReportDataColumns (e.g. if task failed)
            if(_zoneReportDataColumns != null) {
                foreach(Column reportDataColumn in _zoneReportDataColumns) {
                    if(reportDataColumn.LinkRelation != null && QuickStartManager.RegioApplication.Project.Relations.Exists(reportDataColumn.LinkRelation))
                        QuickStartManager.RegioApplication.Project.DeleteRelation(reportDataColumn.LinkRelation);
                }
            }

            // delete zone layer (e.g. if task failed)
            if(_zoneLayer != null && _zoneLayer.IsLocalOpen) {
                // The layer is deleted only if closing actually released it, and the field is
                // cleared only when the layer was open, so a second call does nothing.
                QuickStartManager.RegioApplication.Project.CloseResource(_zoneLayer);
                if(!_zoneLayer.IsLocalOpen)
                    QuickStartManager.RegioApplication.Project.DeleteResource(_zoneLayer);
                _zoneLayer = null;
            }
        }

        /// <summary>
        /// Both Close and Dispose are called, and the field is cleared so later calls and the next
        /// createReport find nothing to release.
        /// </summary>
        private void closeReportStream() {
            if(_pdfReportStream != null) {
                _pdfReportStream.Close();
                _pdfReportStream.Dispose();
                _pdfReportStream = null;
            }
        }

        /// <summary>
        /// Stores the first zone's brush in the task settings, so the next run's createZoneLayer
        /// starts with it. This must run before closeCreatedThings clears _zoneLayer. With no
        /// zones, or the zone layer missing from the map, nothing is saved.
        /// </summary>
        private void saveSettings() {
            if(_zoneLayer.ObjectCount == 0)
                return;

            Map map = getMap();
            MapLayer mapLayer = map.FindFirstLayer(_zoneLayer);
            if(mapLayer == null)
                return;

            int zoneLayerFirstObjectKey = _zoneLayer.GetObjectKey(0);
            TaskLocationRankingSettings.ZoneBrush = mapLayer.Presentations.Individual.GetBrush(zoneLayerFirstObjectKey);
        }

        #endregion

        #region Task UI event handlers

        private static void Handle_frmTask_OkClicked(TaskParams taskParams, ref bool closeDialog) {
            // Start sets _instance on every path that reaches ShowDialog, and the returned value
            // decides whether the dialog closes.
            closeDialog = _instance.go(taskParams);
        }

        #endregion

        #region Task RegioApplication event handlers

        private static void Handle_RegioApplication_BeforeApplicationQuit(CancelEventArgs e) {
            // Quitting goes ahead only if no presenter is showing or it agreed to close.
            if(CloseReportPresenter()) {
                e.Cancel = false;
            } else {
                e.Cancel = true;
            }
        }

        private static void Handle_RegioApplication_BeforeCloseProject(CancelEventArgs e) {
            // Closing the project goes ahead only if no presenter is showing or it agreed to
            // close, because the report depends on the project's layers and layout.
            if(CloseReportPresenter()) {
                e.Cancel = false;
            } else {
                e.Cancel = true;
            }
        }

        #endregion

        #region Interface IReportCreator Members

        ReportMapType IReportCreator.ReportMapType {
            // Tells the presenter to use a map with bookmarks, served by the two members below.
            get { return ReportMapType.MapWithBookmarks; }
        }

        MapBookmarksContainer IReportCreator.GetMapWithBookmarks() {
            // Pairs the layout's map with the per-zone bookmarks made by createZoneBookmarks.
            return new MapBookmarksContainer(getMap(), _zoneBookmarks);
        }

        void IReportCreator.FormatLayoutForBookmark(int index) {
            // The index counts into _zoneBookmarks, which follows the final zone row order.
            getMap().ShowSection(_zoneBookmarks[index]);
        }

        Layout[] IReportCreator.Layouts {
            get { return _reportLayout; }
        }

        System.IO.MemoryStream IReportCreator.CreateReport() {
            // Renders again from the current zone layer and layout, replacing the previous stream.
            return createReport();
        }

        void IReportCreator.ReportPresenterClosed() {
            // The brush is saved first, because the later steps remove the zone layer. The layout,
            // layer, relations and stream are then released, and clearing the flag lets Start run
            // again.
            saveSettings();

            QuickStartManager.RegioApplication.Project.CloseVirtualLayout(_reportLayout[0]);
            closeCreatedThings();
            closeReportStream();

            _isReportPresenterVisible = false;
        }

        string IReportCreator.GetCreateReportProgressID() {
            // Same id as the Progress raised in createReport.
            return PROGRESS_ID_CREATE_REPORT;
        }

        #endregion
    }
}
