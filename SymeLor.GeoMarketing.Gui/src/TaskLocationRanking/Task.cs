/*
 * Runs a location ranking: it draws a travel-time or distance zone around each object of a point
 * layer, ranks the zones by a market data value and builds a layout report with ranking tables and
 * one map page per zone. Start checks the preconditions and shows the parameter dialog; its OK
 * event calls go on the single shared instance, which runs createZoneLayer, createMap and
 * createReport in that order. These steps share state through the instance fields: the zone layer,
 * its location, market data and report columns, and the virtual layout whose map serves as the
 * template for every map page. Both on failure and after success, the zone layer and the virtual
 * layout are closed again, and on failure the column link relations created along the way are
 * deleted as well.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Routing;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Reporting.Layout;

namespace SymeLor.GeoMarketing.Gui.TaskLocationRanking
{
    /// <summary>
    /// Holds the state of one ranking run; the static instance is created on the first Start and
    /// reused by later runs, so each run overwrites the fields of the previous one.
    /// </summary>
    class Task
    {
        /// <summary>
        /// Page size passed to the report settings to compute the usable width of the virtual map
        /// layout in getDefaultLayoutSize.
        /// </summary>
        private Size REPORT_PAGE_SIZE = new Size(210, 297);

        /// <summary>
        /// Number of data columns each ranking table shows next to the leading column, which
        /// CreateTable repeats in every table.
        /// </summary>
        private const int DATACOLUMNS_PER_TABLE_ROW = 3;
        
        private const int PADDING = 500;                            // padding at each border

        private const float SCALE_FACTOR = 1.1f;

        private const int WIDTH = 21000;                            // width of the layout

        private const int HEIGHT = 29700;                           // height of the layout

        private const string PROGRESS_ID_CREATE_REPORT = "Progress_CreateReport";   // progress ID for the 'create report' progress bar

        private const int SELECTED_OBJECTS = -2;                    // selection state of the objects to delete

        private const int KEY_COLUMN_ID = -3;                       // column ID used for labels, symbols and brushes

        /// <summary>
        /// Shared instance used by the static dialog handler; Start sets it back to null when no
        /// market data column is available.
        /// </summary>
        private static Task _instance = null;

        /// <summary>
        /// Virtual layout holding the template map; created in createMap and closed by go or
        /// closeCreatedThings.
        /// </summary>
        private Api.Layout _reportLayout;

        /// <summary>
        /// Polygon layer with one zone per location; after createZoneLayer it is sorted by market
        /// data and holds at most ten zones.
        /// </summary>
        private Layer _zoneLayer;

        /// <summary>
        /// Text column in the zone layer that receives each zone's location ID from the router;
        /// used to match zones back to location rows.
        /// </summary>
        private Column _zoneLocationColumn;

        /// <summary>
        /// Zone column carrying the market data value that zones are ranked by; created either as a
        /// link to a point layer column or by distribution from a polygon layer.
        /// </summary>
        private Column _zoneMarketDataColumn;

        /// <summary>
        /// Report columns added to the zone layer; closeCreatedThings uses this list to find and
        /// delete their link relations.
        /// </summary>
        private List<Column> _zoneReportDataColumns;

        /// <summary>
        /// Parameters of the current run, set at the start of go and read by all later steps.
        /// </summary>
        private TaskParams _taskParams;


        /// <summary>
        /// Entry point of the task: it returns silently when the feature is not licensed and shows
        /// a message and returns when no project is open, the project has no point layer or no
        /// routing provider exists; otherwise it shows the parameter dialog modally.
        /// </summary>
        public static void Start()
        {
            if (!FeatureManager.SupportsFeature("QuickStartTask_LocationRanking"))
            {
                return;
            }

            // check if a project is open
            if ((!GuiComponentAccessor.Instance.RegioApplication.IsProjectOpen))
            {
                GuiMessages.ShowMessage(GuiManager.StringTable.Get("Msg_NoProjectOpen"));
                return;
            }

            if (!isPointLayerInProject())
            {
                GuiMessages.ShowMessage(GuiManager.StringTable.Get("Msg_NoPointLayerInProject"));
                return;
            }

            // Check for routing providers
            IRoutingProvider[] providers = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.RouterApi.GetProviders();

            if ((providers == null) || (providers.Length == 0))
            {
                GuiMessages.ShowMessage(GuiManager.StringTable.Get("Msg_NoRoutingProviders"));
                return;
            }

            // create task instance if not already done
            if (_instance == null)
            {
                _instance = new Task();
            }

            // The dialog exposes MarketDataColumn already after construction; when it is null
            // there is no data to rank, so the dialog is disposed and the instance dropped before
            // it is shown.
            frmTask f = new frmTask();

            if (f.MarketDataColumn == null)
            {
                MessageBox.Show(GuiManager.StringTable.Get("Msg_NoDataLayers"));
                f.Dispose();
                _instance = null;
                return;
            }

            f.StartPosition = FormStartPosition.CenterParent;
            // The handler runs the whole task while the dialog is still open and decides through
            // its ref parameter whether the dialog closes.
            f.OkClicked += new frmTask.OkClickedHandler(Handle_frmTask_OkClicked);

            f.ShowDialog(GuiComponentAccessor.Instance.MdiParent);
            f.Dispose();
        }


        /// <summary>
        /// Returns true as soon as one layer of the open project has point type; an empty project
        /// yields false.
        /// </summary>
        private static bool isPointLayerInProject()
        {
            foreach (SymeLor.GeoMarketing.Api.Layer lyr in SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
            {
                if (lyr.Type == LayerType.Point)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs zone creation, map creation and report creation in order and returns true only if
        /// all succeed, which lets the dialog close. An exception in any step cleans up the created
        /// resources, is passed to the global handler and yields false; the finally block closes
        /// the zone layer and stops the progress bar on every path.
        /// </summary>
        private bool go(TaskParams taskParams)
        {
            try
            {                                        
                _taskParams = taskParams;
                
                // start main progress bar
                _taskParams.ProgressControl.Start();


                // Step: Create zone layer / isochrones
                _taskParams.ProgressControl.StartCreateZones();

                // No zones left means nothing can be ranked, so the partial results are removed
                // and the user is told before returning false.
                if (!createZoneLayer())
                {
                    _taskParams.ProgressControl.FinishCreateZones();
                    closeCreatedThings();
                    MessageBox.Show(GuiManager.StringTable.Get("Msg_LocationRanking_NoZonesCreated"));
                    return false;
                }
                
                // Save zone layer to disk to make sure that the geometry of the zones is available to aggregation tools!
                _zoneLayer.Save();

                _taskParams.ProgressControl.FinishCreateZones();


                // Step: Create map
                
                _taskParams.ProgressControl.StartCreateMap();

                createMap();
                
                _taskParams.ProgressControl.FinishCreateMap();


                // Step: Create report

                createReport();
                
                
                // The virtual layout was only needed as the map template for the report pages, so
                // it is closed once the report is finished.
                if ((_reportLayout != null) && (_reportLayout.IsLocalOpen))
                {
                    // remove virtual layout again
                    SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Project.CloseVirtualLayout(_reportLayout);
                    _reportLayout = null;
                }
            }
            catch (Exception exc)
            {
                closeCreatedThings();

                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, exc);
                return false;
            }
            finally
            {
                // The zone layer was saved in the success path, so closing it here only unloads it
                // from memory; on failure closeCreatedThings has usually closed it already and set
                // the field to null.
                if (_zoneLayer != null && _zoneLayer.IsLocalOpen)
                {
                    _zoneLayer.Project.CloseResource(_zoneLayer);
                }
                // Stop main progress bar
                _taskParams.ProgressControl.Stop();
            }

            return true;
        }

        /// <summary>
        /// Builds the zone layer: a new polygon layer with a limit column and a location column,
        /// filled by the router with one zone per location object, then stripped of zones without a
        /// matching location. It then adds the market data and report columns, sorts the zones by
        /// market data in descending order and keeps only the five best and five worst. Returns
        /// whether any zone remains.
        /// </summary>
        private bool createZoneLayer()
        {
            Project project = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Project;

            // Generate unique name
            string resourceName = project.GetUniqueResourceName(GuiManager.StringTable.Get("Task_LocationRanking_ZoneLayerName"), ProjectResourceType.LayerProjectResource);

            // Erzeuge neuen Polygon-Layer
            _zoneLayer = project.NewLayer(resourceName, LayerType.Polygon, null);
            project.LoadResource(_zoneLayer);  // we must save in the end anyway after drawing the zones onto it!

            string columnNameBoundsMin = GuiManager.StringTable.Get("Task_LocationRanking_ZoneBoundsColumnName");
            string columnNameLocation = GuiManager.StringTable.Get("Task_LocationRanking_ZoneLocationColumnName");

            string columnSuffixMinutes = GuiManager.StringTable.Get("Task_LocationRanking_ZoneBoundsColumnSuffix_Min");
            string columnSuffixKm = GuiManager.StringTable.Get("Task_LocationRanking_ZoneBoundsColumnSuffix_Km");

            // bounds column
            Column columnBounds = _zoneLayer.InsertColumn(columnNameBoundsMin, LayerColumnType.NumericColumn, -1, 0);
            // The limit column gets a minutes suffix in time mode and a kilometre suffix in
            // distance mode; any other mode leaves it without suffix.
            if (_taskParams.ZoneCalcMode == IsochronCalcMode.SpatialTime)
            {
                columnBounds.Suffix = columnSuffixMinutes;
            }
            else if (_taskParams.ZoneCalcMode == IsochronCalcMode.SpatialDistance)
            {
                columnBounds.Suffix = columnSuffixKm;
            }

            // location column            
            _zoneLocationColumn = _zoneLayer.InsertColumn(columnNameLocation, LayerColumnType.TextColumn, -1, 50);
            
            // Compute isochrones
            int idColumn = _taskParams.LocationLayer.IdColumn.Index;
            RgBrush zoneBrush = TaskLocationRankingSettings.ZoneBrush;

            CreateZoneParams cp = new CreateZoneParams();
            cp.ZoneLayer = _zoneLayer;
            cp.RoutingProviders = _taskParams.RoutingProviders;
            cp.IsochronCalcMode = _taskParams.ZoneCalcMode;
            cp.IsochronOverlapMode = _taskParams.ZoneOverlapMode;
            cp.IsochronDirection = IsochronDirection.Start;
            cp.SpeedProfile = _taskParams.SpeedProfile;
            cp.MakeCompact = _taskParams.MakeZonesCompact;
            cp.Smoothing = _taskParams.ZoneSmoothingFactor;
            cp.LimitColumnKey = columnBounds.Key;
            cp.LocationColumnKey = _zoneLocationColumn.Key;
            // One entry per location object, pairing its centroid with its formatted ID so the
            // router can write the ID into each zone's location column.
            cp.ZoneLocationParams = new ZoneLocationParams[_taskParams.LocationLayer.ObjectCount];
            
            for (int i = 0; i < _taskParams.LocationLayer.ObjectCount; i++)
            {
                Point p = _taskParams.LocationLayer.GetObjectCentroid(i);
                string locationID = _taskParams.LocationLayer.GetFormattedValue(i, idColumn);
                cp.ZoneLocationParams[i] = new ZoneLocationParams(p, locationID);
            }

            // A single ZoneParams entry means the router draws one zone per location, bounded by
            // the chosen limit.
            cp.ZoneParams = new ZoneParams[1];
            cp.ZoneParams[0] = new ZoneParams(_taskParams.ZoneLimit, zoneBrush);

            cp.CenterLayer = _taskParams.LocationLayer;
            cp.CenterKeys = _taskParams.LocationLayer.GetAllObjectKeys();
            cp.DataColumnNames = new string[0];
            cp.BoundColumnKeys = new string[0];
                        
            GuiComponentAccessor.Instance.RegioApplication.RouterApi.CreateLocationZones(cp);

            // remove all zones which could not be calculated
            for (int i = 0; i < _zoneLayer.ObjectCount; i++)
            {
                object rowKey = _zoneLayer.GetValue(i, _zoneLocationColumn.Index);
                int locationRow = _taskParams.LocationLayer.FindValue(_taskParams.LocationLayer.IdColumn.Index, rowKey);

                if (locationRow == -1)
                {
                    _zoneLayer.SelectObject(i, true);
                }
            }

            _zoneLayer.DeleteObjects(SELECTED_OBJECTS);

            _zoneLayer.DefaultProjection = _taskParams.LocationLayer.DefaultProjection;

            // Step: Transfer data columns

            Column marketDataPolygonSourceColumn = null;

            // A point layer source is linked directly to the zone column; a polygon source cannot
            // be linked and is instead distributed onto the zone geometry in
            // passPolygonLayerValuesToZones.
            if (_taskParams.MarketDataColumn.Layer.Type == LayerType.Point)
            {                
                _zoneMarketDataColumn = _zoneLayer.InsertColumn(_taskParams.MarketDataColumn.Name, _taskParams.MarketDataColumn.Type, -1, 0);
                if (_zoneMarketDataColumn.Type == LayerColumnType.NumericColumn)
                {
                    _zoneMarketDataColumn.DecimalPlaces = _taskParams.MarketDataColumn.DecimalPlaces;
                }
                _zoneMarketDataColumn.Prefix = _taskParams.MarketDataColumn.Prefix;
                _zoneMarketDataColumn.Suffix = _taskParams.MarketDataColumn.Suffix;
             
                _zoneMarketDataColumn.LinkToSourceColumn(_taskParams.MarketDataColumn);
                
            }
            else if (_taskParams.MarketDataColumn.Layer.Type == LayerType.Polygon)
            {
                // check if column should be linked later
                marketDataPolygonSourceColumn = _taskParams.MarketDataColumn;
            }

            // copy location layer columns if selected and create links
            foreach (Column c in _taskParams.LocationLayerColumnsInReport)
            {                
                Column copy = _zoneLayer.InsertColumn(c.Name, c.Type, -1, 0);
                if (copy.Type == LayerColumnType.NumericColumn)
                {
                    copy.DecimalPlaces = c.DecimalPlaces;
                }

                for (int zoneRow = 0; zoneRow < _zoneLayer.ObjectCount; zoneRow++)
                {
                    object rowKey = _zoneLayer.GetValue(zoneRow, _zoneLocationColumn.Index);
                    int locationRow = _taskParams.LocationLayer.FindValue(_taskParams.LocationLayer.IdColumn.Index, rowKey);

                    _zoneLayer.SetValue(zoneRow, copy.Index, _taskParams.LocationLayer.GetValue(locationRow, c.Index));
                }
            }


            _zoneReportDataColumns = new List<Column>();
            List<Column> polygonSourceColumnsInReport = new List<Column>();
                        
            // Report columns from point layers are linked like the market data column; those from
            // polygon layers are collected and distributed later together with the market data.
            foreach (Column c in _taskParams.LinkedColumnsInReport)
            {
                if (c.Layer.Type == LayerType.Point)
                {
                    Column copy = _zoneLayer.InsertColumn(c.Name, c.Type, -1, 0);
                    if (copy.Type == LayerColumnType.NumericColumn)
                    {
                        copy.DecimalPlaces = c.DecimalPlaces;
                    }
                    copy.LinkToSourceColumn(c);
                    _zoneReportDataColumns.Add(copy);
                }
                else if (c.Layer.Type == LayerType.Polygon)
                {
                    polygonSourceColumnsInReport.Add(c);
                }
            }

            if (marketDataPolygonSourceColumn != null || polygonSourceColumnsInReport.Count > 0)
            {
                passPolygonLayerValuesToZones(marketDataPolygonSourceColumn, polygonSourceColumnsInReport);
            }
            
            if(_zoneLayer.ObjectCount > 0)
            {
                // Descending order puts the highest market data value in row 0, so the first rows
                // are the best zones and the last rows the worst.
                _zoneLayer.SortTable(new Column[] { _zoneMarketDataColumn }, ColumnSortMode.Descending);
            }            
            
            // With more than ten zones, rows 5 up to ObjectCount minus 6 are deleted; for 14 zones
            // rows 5 to 8 go and rows 0-4 and 9-13 stay, leaving exactly ten. So the layer ends
            // with either fewer than ten zones or exactly ten.
            if (_zoneLayer.ObjectCount > 10)
            {
                // reduce number of zones in report to five worst and best -> reduce number of zones in zone layer
                for (int i = 5; i < _zoneLayer.ObjectCount - 5; i++)
                {
                    _zoneLayer.SelectObject(i, true);
                }

                _zoneLayer.DeleteObjects(SELECTED_OBJECTS);
            }

            return (_zoneLayer.ObjectCount > 0);
        }

        /// <summary>
        /// Transfers values from polygon layers onto the zones through import adapters: first the
        /// market data column, if given, then the report columns grouped by source layer so each
        /// source layer is pushed once. With the infrastructure distribution feature the values are
        /// spread by weighted point distribution, otherwise by clipping the source polygons against
        /// the zones.
        /// </summary>
        private void passPolygonLayerValuesToZones(Column marketDataSourceColumn, List<Column> sourceColumns)
        {
            if (marketDataSourceColumn != null)
            {
                // Pass market data source column
                _zoneMarketDataColumn = _zoneLayer.InsertColumn(marketDataSourceColumn.Name, marketDataSourceColumn.Type, -1, 0);
                if (_zoneMarketDataColumn.Type == LayerColumnType.NumericColumn)
                {
                    _zoneMarketDataColumn.DecimalPlaces = marketDataSourceColumn.DecimalPlaces;
                }
                _zoneMarketDataColumn.Prefix = marketDataSourceColumn.Prefix;
                _zoneMarketDataColumn.Suffix = marketDataSourceColumn.Suffix;

                // create import prototyp
                ImportColumnMatching[] icm = new ImportColumnMatching[1];
                icm[0] = new ImportColumnMatching();
                icm[0].SourceColumnName = marketDataSourceColumn.Name;
                icm[0].SourceColumnDisplayName = marketDataSourceColumn.ToString();
                icm[0].SourceColumnIndex = marketDataSourceColumn.Index;
                icm[0].TargetColumnKey = _zoneMarketDataColumn.Key;
                icm[0].TargetColumnName = _zoneMarketDataColumn.Name;
                icm[0].Action = ColumnImportAction.CopyColumnDefinitionAndData;
                icm[0].Format = null;

                // create import adapter
                ImportAdapter ia = _zoneLayer.CreateImportAdapter();  // e.g. for progress & log
                ia.ImportColumnMatchings = icm;
                
                // import the data
                LayerImportResult[] result = null;

                if (FeatureManager.SupportsFeature("DataDistribution_Infrastructure"))
                {
                    result = marketDataSourceColumn.Layer.PushData_WeightedPointDistribution(ia);
                }
                else
                {
                    result = marketDataSourceColumn.Layer.PushData_Clipped(ia);
                }

                // EndImport is called with true when the push returns no result and with false
                // when it returns one.
                if (result == null)
                {
                    ia.EndImport(true);
                }
                else
                {
                    // finalize import adapter
                    ia.EndImport(false);
                }
            }


            // Pass report data sources

            // sort columns by source layer
            Dictionary<Layer, List<Column>> distributionColumnMatchings = new Dictionary<Layer, List<Column>>();
            
            foreach (Column c in sourceColumns)
            {
                if (distributionColumnMatchings.ContainsKey(c.Layer))
                {
                    distributionColumnMatchings[c.Layer].Add(c);
                }
                else
                {
                    distributionColumnMatchings.Add(c.Layer, new List<Column>());
                    distributionColumnMatchings[c.Layer].Add(c);
                }
            }

            foreach (KeyValuePair<Layer, List<Column>> kvp in distributionColumnMatchings)
            {
                Layer sourceLayer = kvp.Key;
                List<Column> cols = kvp.Value;

                if (cols.Count == 0)
                {
                    continue;
                }

                // create import prototyp
                ImportColumnMatching[] icm = new ImportColumnMatching[cols.Count];

                for (int i = 0; i < cols.Count; i++)
                {
                    // Every distributed column is also added to the report column list so the
                    // report tables include it.
                    Column copy = _zoneLayer.InsertColumn(cols[i].Name, cols[i].Type, -1, 0);
                    if (copy.Type == LayerColumnType.NumericColumn)
                    {
                        copy.DecimalPlaces = cols[i].DecimalPlaces;
                    }
                    _zoneReportDataColumns.Add(copy);
                    
                    icm[i] = new ImportColumnMatching();
                    icm[i].SourceColumnName = cols[i].Name;
                    icm[i].SourceColumnDisplayName = cols[i].ToString();
                    icm[i].SourceColumnIndex = cols[i].Index;
                    icm[i].TargetColumnKey = copy.Key;
                    icm[i].TargetColumnName = copy.Name;
                    icm[i].Action = ColumnImportAction.CopyColumnDefinitionAndData;
                    icm[i].Format = null;                    
                }

                // create import adapter
                ImportAdapter ia = _zoneLayer.CreateImportAdapter();  // e.g. for progress & log
                ia.ImportColumnMatchings = icm;

                // Data distribution
                LayerImportResult[] result = null;

                if (FeatureManager.SupportsFeature("DataDistribution_Infrastructure"))
                {
                    result = sourceLayer.PushData_WeightedPointDistribution(ia);
                }
                else
                {
                    result = sourceLayer.PushData_Clipped(ia);
                }

                if (result == null)
                {
                    ia.EndImport(true);
                }
                else
                {
                    // finalize import adapter
                    ia.EndImport(false);
                }
            }
        }

        /// <summary>
        /// Creates a virtual layout whose first page holds one map showing the zone layer over the
        /// location layer, zoomed to the zones and styled for the report. createReport later uses
        /// this map as the template for each map page. The settings are applied in a layout
        /// transaction that is rolled back and the exception rethrown on failure; the three-step
        /// progress bar is reset in every case.
        /// </summary>
        private void createMap()
        {
            Project project = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Project;
            RgPen blackPen = new RgPen(Color.Black);

            Progress progress = new Progress("Progress_CreateReportMap", 0, 3, 0, false);
            progress.UseText = true;
            progress.Text = GuiManager.StringTable.Get("ProgressText_CreateReportMap");
            progress.Value = 0;
            GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStart(progress);

            _reportLayout = project.CreateVirtualLayout();

            // The page size must be set before the map is added, because the map rectangle is
            // derived from it.
            _reportLayout.GetFirstPage().Section.Size = getDefaultLayoutSize();
            
            progress.Value++;
            GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);

            _reportLayout.StartTransaction("");

            try
            {                
                Page page = _reportLayout.GetFirstPage();          
                // The map fills the page minus a 10-unit inset on each side.
                Map map = page.AddMap(new RECTANGLE(10, page.Section.Size.Height - 10, page.Section.Size.Width - 10, 10), null);
                map.Pen = blackPen;
                map.InitDefault(false);

                // add layers to the map
                MapLayer zoneLayer = map.InsertSorted(_zoneLayer);
                MapLayer locationLayer = map.ElementRoot.InsertLayer(_taskParams.LocationLayer, -1);
                // Only the zone layer's extent is used for the initial zoom, so the view covers
                // all zones.
                map.FitInMapLayers(new string[] { zoneLayer.Key });

                progress.Value++;
                GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);

                // set labeling of locations
                RgFont txtFont = new RgFont();
                txtFont.FontFamily = "Arial";
                txtFont.Size = 10;
                txtFont.ForeColor = Color.White;
                txtFont.BackColor = Color.Black;
                txtFont.Effect = RegioFontEffect.Outlined;
                // Location labels are drawn in white outlined text on black; the same font object
                // is then changed to plain black for the zone labels.
                locationLayer.SetLabelFont(KEY_COLUMN_ID, txtFont, AttributeUpdateType.AllAll);

                // set zone label color and grey foreground
                locationLayer.HasConstantFonts = true;
                txtFont.ForeColor = Color.Black;
                txtFont.Effect = RegioFontEffect.NoEffect;
                zoneLayer.SetLabelFont(KEY_COLUMN_ID, txtFont, AttributeUpdateType.AllAll);


                // reduce symbol size of location desks
                RgSymbol locSymbol = new RgSymbol();
                locSymbol.Size = 3.5f;
                locationLayer.HasConstantSymbols = true;
                locationLayer.Presentations.Individual.SetSymbol(KEY_COLUMN_ID, locSymbol, AttributeUpdateType.ChildrenOnly);

                // set zone fill color
                ReportSettings reportSettings = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings();
                // The zone fill uses the report settings' first chart color with alpha forced to
                // 255, so the zones are opaque.
                RgBrush zoneBrush = new RgBrush(Color.FromArgb(255, reportSettings.ChartColor1));
                zoneLayer.Presentations.Individual.SetBrush(KEY_COLUMN_ID, zoneBrush);
                
                progress.Value++;
                GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);

                _reportLayout.CommitTransaction();
            }
            catch (Exception)
            {
                _reportLayout.RollbackTransaction();

                // go reports the exception and cleans up
                throw;
            }
            finally
            {
                GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressReset(progress);                
            }
        }

        /// <summary>
        /// Builds the printable report: a title, one ranking table (all zones when fewer than ten
        /// exist, otherwise the top five and then the bottom five), and then one page per zone with
        /// a heading, its market data value, a map zoomed to that zone and a transposed table of
        /// its values. The progress range is ObjectCount plus 2: one step per ranking block and one
        /// per zone page. The finished layout is made visible in the GUI.
        /// </summary>
        private void createReport()
        {
            if (!_taskParams.ProgressControl.IsDisposed)
            {
                _taskParams.ProgressControl.StartCreateReport();
            }

            Progress progress = new Progress(PROGRESS_ID_CREATE_REPORT, 0, _zoneLayer.ObjectCount + 2, 0, false);
            progress.UseText = true;
            progress.Text = GuiManager.StringTable.Get("ProgressText_CreateReport");
            progress.Value = 0;
            GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStart(progress);

            LayoutReport report = null;
            try
            {
                // The formatted title, which contains the location layer name, is also the base
                // file name of the report.
                string titleToken = GuiManager.StringTable.Get("Task_LocationRanking_Report_Header0", _taskParams.LocationLayer.Name);
                string subtitle = GuiManager.StringTable.Get("Task_LocationRanking_Report_Header1");

                string baseFileName = titleToken;

                report = ReportManager.Instance.CreateLayoutReport(
                        GuiComponentAccessor.Instance.RegioApplication,
                        null,
                        baseFileName,
                        null,
                        new Size(WIDTH, HEIGHT),                       
                        new Margins(PADDING, PADDING, 2500, 2000),     
                        PADDING,
                        false,
                        false
                        );

                report.AddSymeLorLogo();
                report.AddFooter();
                report.AddHeading(titleToken, ReportAlignment.Left, true);
                report.AddHeading1(subtitle, ReportAlignment.Left, false);

                // Because createZoneLayer keeps either fewer than ten zones or exactly ten, a full
                // report always has five top rows (0-4) and five flop rows (5-9).
                bool shortReport = _zoneLayer.ObjectCount < 10;

                string areaText = shortReport ? GuiManager.StringTable.Get("Task_LocationRanking_Report_TableHeader_Ranking") : GuiManager.StringTable.Get("Task_LocationRanking_Report_TableHeader_Tops");

                report.AddText(areaText, ReportAlignment.Left);
                int objectCountRanking = shortReport ? _zoneLayer.ObjectCount : 5;
                int[] objectKeysRanking = new int[objectCountRanking];

                for (int i = 0; i < objectCountRanking; i++)
                {
                    objectKeysRanking[i] = _zoneLayer.GetObjectKey(i);
                }

                CreateTable(report, objectKeysRanking);
                progress.Value++;
                GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);

                if (!shortReport)
                {                    
                    report.AddText(GuiManager.StringTable.Get("Task_LocationRanking_Report_TableHeader_Flops"), ReportAlignment.Left);
                    int[] objectKeysFlop = new int[5];

                    // With exactly ten zones this copies rows 5 to 9 into slots 0 to 4.
                    for (int i = 5; i < _zoneLayer.ObjectCount; i++)
                    {
                        objectKeysFlop[i-5] = _zoneLayer.GetObjectKey(i);
                    }

                    CreateTable(report, objectKeysFlop);                    
                }
                progress.Value++;
                GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);

                report.AddSectionBreak();

                // add map pages
                string partScore = GuiManager.StringTable.Get("Task_LocationRanking_Report_MapHeader_Part_Score");
                string partTop = GuiManager.StringTable.Get("Task_LocationRanking_Report_MapHeader_Part_Top");
                string partFlop = GuiManager.StringTable.Get("Task_LocationRanking_Report_MapHeader_Part_Flop");
                string partLocation = GuiManager.StringTable.Get("Task_LocationRanking_Report_MapHeader_Part_Location");
                string partDataInZone = GuiManager.StringTable.Get("Task_LocationRanking_Report_MapHeader_Part_DataInZone", _taskParams.MarketDataColumn.Name, getZoneDescription());

                Map mapTemplate = _reportLayout.GetFirstPage().GetFirstMap();
                int countLocationTop = 1;
                int countLocationFlop = 1;
                string nextHeading = "";


                // The per-zone table shows every zone column from index 3 on, each taking an equal
                // share of the width.
                string[] columnKeysBottom = new string[_zoneLayer.Columns.Count - 3];
                float[] columnPercentWidths = new float[columnKeysBottom.Length];

                for (int i = 0; i < columnKeysBottom.Length; i++)
                {
                    columnKeysBottom[i] = _zoneLayer.Columns[i + 3].Key;
                    columnPercentWidths[i] = 1f / columnPercentWidths.Length;
                }




                for (int i = 0; i < _zoneLayer.ObjectCount; i++)
                {
                    if (i < 5)
                    {
                        nextHeading = partTop + " " + partScore + " " + countLocationTop.ToString() + ": ";
                        countLocationTop++;
                    }
                    else
                    {
                        nextHeading = partFlop + " " + partScore + " " + countLocationFlop.ToString() + ": ";
                        countLocationFlop++;
                    }

                    // A short report numbers pages by overall rank; a full report numbers top 1-5
                    // and then flop 1-5 separately.
                    string mapHeadingLine0 = shortReport ? (partScore + " " + (i + 1).ToString() + ": ") : nextHeading;
                    mapHeadingLine0 += partLocation + _zoneLayer.GetFormattedValue(i, _zoneLocationColumn.Index);
                    report.AddHeading1(mapHeadingLine0, ReportAlignment.Left, true);

                    string mapHeadingLine1 = partDataInZone + _zoneLayer.GetFormattedValue(i, _zoneMarketDataColumn.Index) + _zoneMarketDataColumn.Suffix;
                    report.AddText(mapHeadingLine1, ReportAlignment.Left);

                    Map map = report.AddMap(new Size(report.GetAvailableWidth(), (int)(report.GetAvailableHeight() * 0.6f)), mapTemplate, ReportAlignment.Left);

                    // zoom to zone which should be in report!
                    _zoneLayer.SelectObject(i, true);
                    MapLayer zoneMapLayer = map.MapLayers[map.FindFirstLayer(_zoneLayer.Key)];
                    map.FitInSelectedObjects(zoneMapLayer.Key);
                    _zoneLayer.SelectObject(i, false);

                    int[] objectKeyList = new int[] { _zoneLayer.GetObjectKey(i) };

                    // Add table with relevant location description
                    TableElement resultTable = report.AddTable(report.GetAvailableWidth(), ReportAlignment.Left, _zoneLayer, columnKeysBottom, columnPercentWidths, objectKeyList, true, null, null, true, true);
                    // Transposing gives one row per column, with field names in the first column
                    // and values in the second; the format below left-aligns that second column.
                    resultTable.Transposed = true;

                    // set alignment for second column cells                
                    RgCellFormat cf = resultTable.GetFormatFromTableArea(new TableArea(0, 0, 0, 0));
                    cf.Alignment = System.Drawing.ContentAlignment.MiddleLeft;
                    cf.FormatValid = CellFormat.UpdateFlags.Alignment;
                    cf.PensSet = new bool[6];
                    resultTable.ApplyColumnCellFormat(cf, 0, 1);

                    // No section break after the last zone avoids an empty trailing page.
                    if (i < _zoneLayer.ObjectCount - 1)
                    {
                        report.AddSectionBreak();
                    }

                    progress.Value++;
                    GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);
                }

                Api.Layout lay = report.FinishReport();
                GuiComponentAccessor.Instance.SetResourceVisible(lay, true);
            }
            catch (Exception)
            {
                // go reports the exception and cleans up
                throw;
            }
            finally
            {
                GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressReset(progress);

                if (!_taskParams.ProgressControl.IsDisposed)
                {
                    _taskParams.ProgressControl.FinishCreateReport();
                }
            }
        }

        /// <summary>
        /// Adds one or more tables listing the given zones; the column at index 3 is repeated as
        /// the first column of each table and the following columns are split into groups of up to
        /// DATACOLUMNS_PER_TABLE_ROW. With 11 zone columns, columnCount is 8, giving ceil(7/3) = 3
        /// tables showing columns 3+4-6, 3+7-9 and 3+10; the last has two columns and gets 2/4 of
        /// the width. With columnCount 1 no table is added.
        /// </summary>
        private void CreateTable(LayoutReport report, int[] objectKeys)
        {
            int columnCount = _zoneLayer.Columns.Count - 3;  // skip location columns
            int countTables = (int)Math.Ceiling((double)(columnCount - 1) / (double)DATACOLUMNS_PER_TABLE_ROW);

            for (int tableIndex = 0; tableIndex < countTables; tableIndex++)
            {
                int countColumnsInThisTable = -1;
                int columnsRemaining = columnCount - 1 - (tableIndex * DATACOLUMNS_PER_TABLE_ROW);

                // Each table holds up to DATACOLUMNS_PER_TABLE_ROW data columns plus the repeated
                // leading column, and all its columns share the width equally.
                if (columnsRemaining > DATACOLUMNS_PER_TABLE_ROW)
                {
                    countColumnsInThisTable = DATACOLUMNS_PER_TABLE_ROW + 1;
                }
                else
                {
                    countColumnsInThisTable = columnsRemaining + 1;
                }

                string[] columnKeys = new string[countColumnsInThisTable];
                float[] columnWidths = new float[countColumnsInThisTable];

                columnKeys[0] = _zoneLayer.Columns[3].Key;
                columnWidths[0] = 1f / countColumnsInThisTable;


                for (int i = 1; i < countColumnsInThisTable; i++)
                {
                    columnKeys[i] = _zoneLayer.Columns[i + 3 + (tableIndex * DATACOLUMNS_PER_TABLE_ROW)].Key;
                    columnWidths[i] = 1f / countColumnsInThisTable;
                }

                int tableWidth = report.GetAvailableWidth();

                // make last table narrower
                if ((tableIndex > 0) && (countColumnsInThisTable < DATACOLUMNS_PER_TABLE_ROW+1))
                {
                    tableWidth = (int)((float)tableWidth * ((float)countColumnsInThisTable / (float)(DATACOLUMNS_PER_TABLE_ROW+1)));
                }
                
                TableElement resultTable = report.AddTable(tableWidth, ReportAlignment.Left, _zoneLayer, columnKeys, columnWidths, objectKeys, true, null, null, true, true);

                // format first column cells                
                RgCellFormat cf = resultTable.GetFormatFromTableArea(new TableArea(0, 0, 0, 0));
                // The cell format is first read from the top-left cell, then only its pen flags
                // are marked valid and cleared, and it is applied to the first column.
                cf.FormatValid = CellFormat.UpdateFlags.Pens;
                cf.PensSet = new bool[6];
                resultTable.ApplyColumnCellFormat(cf, 0, 0);
            }
        }

        /// <summary>
        /// Derives the map page size from the report settings' usable width for REPORT_PAGE_SIZE,
        /// scaled by 100, with a height of 0.8 times the width; a usable width of 190 gives 19000
        /// by 15200. A non-positive result falls back to 100 by 80.
        /// </summary>
        private System.Drawing.Size getDefaultLayoutSize()
        {
            int layoutReportWidthMM = (int)(SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().GetUsableSize(REPORT_PAGE_SIZE).Width*100);
            int layoutReportHeightMM = (int)(layoutReportWidthMM * 0.8);   // 5:4 format

            if (layoutReportWidthMM <= 0 || layoutReportHeightMM <= 0)
            {
                return new Size(100, 80);
            }
            else
            {
                return new Size(layoutReportWidthMM, layoutReportHeightMM);
            }
        }

        /// <summary>
        /// Returns the zone limit followed by the unit text: the KM string in distance mode and the
        /// MIN string in every other mode, so a limit of 15 in time mode gives 15, a space and the
        /// MIN string.
        /// </summary>
        private string getZoneDescription()
        {
            string symbol = "";
            if (_taskParams.ZoneCalcMode == IsochronCalcMode.SpatialDistance)
            {
                symbol = GuiManager.StringTable.Get("KM");
            }
            else
            {
                symbol = GuiManager.StringTable.Get("MIN");
            }

            string bounds = _taskParams.ZoneLimit.ToString() + " " + symbol;

            return bounds;
        }

        /// <summary>
        /// Removes what a failed run created: the link relations of the market data and report
        /// columns, the virtual layout and the zone layer. Each item is checked first, so the
        /// method can run however far the task got, and the closed fields are set to null so the
        /// finally block in go skips them.
        /// </summary>
        private void closeCreatedThings()
        {
            if (_zoneMarketDataColumn != null)
            {
                Relation r = _zoneMarketDataColumn.LinkRelation;
                if ((r != null) && GuiComponentAccessor.Instance.RegioApplication.Project.Relations.Exists(r))
                {
                    GuiComponentAccessor.Instance.RegioApplication.Project.DeleteRelation(r);
                }
            }

            if (_zoneReportDataColumns != null)
            {
                foreach (Column c in _zoneReportDataColumns)
                {
                    if ((c.LinkRelation != null) && GuiComponentAccessor.Instance.RegioApplication.Project.Relations.Exists(c.LinkRelation))
                    {
                        GuiComponentAccessor.Instance.RegioApplication.Project.DeleteRelation(c.LinkRelation);
                    }
                }
            }

            if (_reportLayout != null && _reportLayout.IsLocalOpen)
            {
                // remove virtual layout again
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Project.CloseVirtualLayout(_reportLayout);
                _reportLayout = null;
            }

            if (_zoneLayer != null && _zoneLayer.IsLocalOpen)
            {
                GuiComponentAccessor.Instance.RegioApplication.Project.CloseResource(_zoneLayer);
                _zoneLayer = null;
            }

        }








        #region event handling

        /// <summary>
        /// Runs the task on the shared instance and closes the dialog only when go reports success,
        /// so after a failure the user can change the parameters and try again.
        /// </summary>
        private static void Handle_frmTask_OkClicked(TaskParams taskParams, ref bool closeDialog)
        {
            closeDialog = _instance.go(taskParams);
        }

        #endregion
    }
}
