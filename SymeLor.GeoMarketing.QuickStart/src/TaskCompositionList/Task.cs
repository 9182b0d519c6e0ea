/*
 * Builds a composition list that, for each chosen polygon zone, lists the base-layer objects
 * overlapping it, and writes it as a PDF report with maps, an Excel XML worksheet, or an
 * .xls/.xlsx workbook. Start checks the project, shows the options dialog and, through the
 * dialog's OK handler, runs go, which fills _zoneIndices and _zoneToBases, builds a virtual map
 * layout with one bookmark per zone when a PDF is wanted, and writes the Excel file when a path is
 * given. The PDF itself is rendered only after the dialog closes, by createReport(null), and
 * handed to a ReportPresenter that calls back through the IReportCreator members. One static
 * instance keeps the layout, bookmarks and PDF stream across these calls until the presenter
 * reports that it has closed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.IO;
using System.Xml;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.ReportPresenter;
using SymeLor.GeoMarketing.Reporting;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using LayoutDisplayContext = SymeLor.GeoMarketing.Shared.LayoutDisplayContext;

namespace SymeLor.GeoMarketing.QuickStart.TaskCompositionList
{
    partial class Task: IReportCreator
    {
        /// <summary>
        /// Multiplies the fitted map scale for every bookmark and for each zone map drawn into the
        /// PDF, so bookmarks and PDF zone maps use the same adjusted scale.
        /// </summary>
        private const float BOOKMARK_SCALE_FACTOR = 1.1f;
        /// <summary>
        /// Used both for the Progress that createPdfReport raises and as the value
        /// GetCreateReportProgressID returns, so the two always carry the same ID.
        /// </summary>
        private const string PROGRESS_ID_CREATE_REPORT = "Progress_CreateReport";
        /// <summary>
        /// Number of non-key columns per PDF table; when more columns are chosen,
        /// createZoneMapAndTable splits them over several tables that each repeat the first chosen
        /// column.
        /// </summary>
        private const int REDUCED_COLUMNS_IN_TABLE_COUNT = 4;

        /// <summary>
        /// Created by the first Start that passes the project checks and never reset, so the
        /// project-close and quit handlers are attached exactly once and the results of the last
        /// run stay available to the presenter.
        /// </summary>
        private static Task _instance;

        #region Member's Variables

        /// <summary>
        /// Virtual layout built by createMapAndBookmarks with a single map holding the base layer
        /// at position 0 and the zones layer at position 1; released by ReportPresenterClosed.
        /// </summary>
        private Layout _reportLayout;
        /// <summary>
        /// Owned by this instance: replaced on every createReport(null) call and closed by
        /// closeReportStream.
        /// </summary>
        private MemoryStream _pdfReportStream;

        private static ReportPresenter _reportPresenter; 
        /// <summary>
        /// True from the moment the presenter is shown until ReportPresenterClosed runs; while
        /// true, Start returns at once and closing the project or quitting the application first
        /// asks the presenter to close.
        /// </summary>
        private static bool _isReportPresenterVisible;

        /// <summary>
        /// Rows follow the order of _zoneIndices; each row holds base object keys rather than
        /// indices, so every reader converts them with GetObjectIndex before reading values.
        /// </summary>
        private int[][] _zoneToBases; // matrix with ZonesLayer rows and BaseLayer columns; 
        /// <summary>
        /// Object indices of the zones that make up the list: the zones layer's selected indices,
        /// or every index from 0 to ObjectCount - 1.
        /// </summary>
        private int[] _zoneIndices;
        /// <summary>
        /// Index 0 is the overview map and the zone at position i of _zoneIndices is at i + 1, so
        /// the array holds one more entry than there are zones.
        /// </summary>
        private MapBookmark[] _zoneBookmarks;
        /// <summary>
        /// Options passed in by the dialog's OK; go may switch OnlySelected off when nothing is
        /// selected.
        /// </summary>
        private TaskParams _taskParams;

        #endregion

        #region Public Methods

        /// <summary>
        /// Entry point: refuses to run while a presenter is open or when the project cannot supply
        /// a zones layer and a distinct base layer, then runs the dialog and, if a PDF was
        /// requested, renders and presents it.
        /// </summary>
        public static void Start()
        {
            // Only one presenter at a time; a second Start while it is open returns without any
            // message.
            if (_isReportPresenterVisible) return;

            if (!QuickStartManager.RegioApplication.IsProjectOpen)
            {
                QuickStartTools.ShowMessage(QuickStartTools.GetLocalString("Msg_NoProjectOpen"));
                return;
            }

            if (countPolygonLayersInProject() == 0)
            {
                QuickStartTools.ShowMessage(QuickStartTools.GetLocalString("Task_CompositionList_Msg_NoPolygonLayerInProject"));
                return;
            }

            // Reached only with at least one polygon layer, so a total of one means a single
            // polygon layer and no point layer; go needs a polygon zones layer plus a different
            // base layer. For example, one polygon and one point layer give 2 and pass.
            if ((countPolygonLayersInProject() + countPointLayersInProject()) == 1)
            {
                QuickStartTools.ShowMessage(QuickStartTools.GetLocalString("Task_CompositionList_Msg_OnlyOneLayerInProject"));
                return;
            }

            // Create the instance on very first use
            if (_instance == null)
            {
                // The project-close and quit handlers are attached only here, on the first
                // successful Start, so repeated runs do not stack subscriptions.
                _instance = new Task();
                QuickStartManager.RegioApplication.BeforeCloseProject += new DefaultCancelHandler(Handle_RegioApplication_BeforeCloseProject);
                QuickStartManager.RegioApplication.BeforeApplicationQuit += new DefaultCancelHandler(Handle_RegioApplication_BeforeApplicationQuit);
            }

            frmCompositionList frmTask = new frmCompositionList();
            frmTask.StartPosition = FormStartPosition.CenterParent;
            // The OK handler runs the whole computation while the dialog is still open, using the
            // dialog's progress control; go's true or false result is handed back to the form.
            frmTask.OkClicked += new frmCompositionList.OkClickedHandler(Handle_frmTask_OkClicked);

            DialogResult dialogResult = frmTask.ShowDialog(GuiComponentAccessor.Instance.MdiParent);

            frmTask.Dispose();

            if (dialogResult == DialogResult.OK)
            {
                // If rendering or showing the report throws, the catch calls ReportPresenterClosed
                // to close the virtual layout and stream and clear the visibility flag, so a
                // failed render does not leave Start blocked.
                try
                {
                    // The PDF is rendered here, after the dialog has closed; go only prepared the
                    // layout and bookmarks that createReport(null) draws from.
                    if (_instance._taskParams.CreatePDF)
                    {
                        // Clears the dirty state left by the transaction in createMapAndBookmarks
                        // before the layout is handed to the presenter.
                        _instance._reportLayout.InternalLayout.ResetDirty();
                        _instance._reportLayout.IsLocalDirty = false;

                        // The presenter gets the freshly rendered stream and keeps calling back
                        // into _instance through the IReportCreator members.
                        _reportPresenter = new ReportPresenter(_instance);
                        _reportPresenter.Show(GuiComponentAccessor.Instance.MdiParent,
                            _instance.createReport(null));

                        // Set only after Show returns without throwing; the catch below relies on
                        // ReportPresenterClosed to reset it otherwise.
                        _isReportPresenterVisible = true;    
                    }
                }
                catch (Exception ex)
                {
                    ((IReportCreator)_instance).ReportPresenterClosed();
                    GuiComponentAccessor.HandleUnexpectedException(_instance, ex);
                }
            }
        }

        /// <summary>
        /// Returns true when no presenter is open; otherwise returns whatever the presenter's Close
        /// reports, and both handlers below cancel the project close or the quit when that is
        /// false.
        /// </summary>
        public static bool CloseReportPresenter()
        {
            if (!_isReportPresenterVisible) return true;

            return _reportPresenter.Close();
        }

        #endregion

        #region Handlers for Events

        /// <summary>
        /// Lets the application quit only when the presenter could be closed or was not open.
        /// </summary>
        private static void Handle_RegioApplication_BeforeApplicationQuit(System.ComponentModel.CancelEventArgs e)
        {
            if (CloseReportPresenter())
                e.Cancel = false;
            else
                e.Cancel = true;
        }

        /// <summary>
        /// Same rule for closing the project: a presenter that refuses to close keeps the project
        /// open.
        /// </summary>
        private static void Handle_RegioApplication_BeforeCloseProject(System.ComponentModel.CancelEventArgs e)
        {
            if (CloseReportPresenter())
                e.Cancel = false;
            else
                e.Cancel = true;
        }

        /// <summary>
        /// Forwards the dialog's parameters to the single instance; the returned flag is go's
        /// success result.
        /// </summary>
        private static bool Handle_frmTask_OkClicked(TaskParams taskParams)
        {
            return _instance.go(taskParams);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Counts the project's layers of type Polygon; Start calls it twice, once on its own and
        /// once in the sum with point layers.
        /// </summary>
        private static int countPolygonLayersInProject()
        {
            int polygonLayerCount = 0;
            foreach (Layer layer in QuickStartManager.RegioApplication.Project.Layers)
            {
                if (layer.Type == LayerType.Polygon)
                    polygonLayerCount++;
            }

            return polygonLayerCount;
        }

        /// <summary>
        /// Counts the project's layers of type Point, used only in Start's one-layer check.
        /// </summary>
        private static int countPointLayersInProject()
        {
            int pointLayerCount = 0;
            foreach (Layer layer in QuickStartManager.RegioApplication.Project.Layers)
            {
                if (layer.Type == LayerType.Point)
                    pointLayerCount++;
            }

            return pointLayerCount;
        }

        /// <summary>
        /// Validates the parameters, fixes the list of zone indices and then runs the list, map and
        /// Excel steps in that order under the dialog's progress control; returns true only when
        /// every step finished.
        /// </summary>
        private bool go(TaskParams taskParams)
        {
            _taskParams = taskParams;

            // Rejects, without a message, a missing layer, the same layer used as both base and
            // zones, a layer with no objects, a base layer that is neither polygon nor point, or a
            // zones layer that is not polygon.
            if (_taskParams.BaseLayer == null ||
                _taskParams.ZonesLayer == null ||
                _taskParams.BaseLayer == taskParams.ZonesLayer ||
                _taskParams.BaseLayer.ObjectCount == 0 ||
                _taskParams.ZonesLayer.ObjectCount == 0 ||
                !((_taskParams.BaseLayer.Type == LayerType.Polygon || _taskParams.BaseLayer.Type == LayerType.Point) &&
                _taskParams.ZonesLayer.Type == LayerType.Polygon)
                )
                return false;

            // A request for only selected zones falls back to all zones when none are selected;
            // the changed flag stays in _taskParams, so createMapAndBookmarks also styles all
            // zones as chosen.
            if (_taskParams.OnlySelected)
                if (_taskParams.ZonesLayer.SelectedObjectCount == 0)
                    _taskParams.OnlySelected = false;

            if (_taskParams.OnlySelected)
            {
                _zoneIndices = _taskParams.ZonesLayer.SelectedIndices;
            }
            else
            {
                // Without a selection every zone is used in object order, e.g. a zones layer with
                // 3 objects gives {0, 1, 2}.
                _zoneIndices = new int[_taskParams.ZonesLayer.ObjectCount];

                for (int i = 0; i < _zoneIndices.Length; i++)
                {
                    _zoneIndices[i] = i;
                }
            }

            Project project = QuickStartManager.RegioApplication.Project;

            try
            {
                _taskParams.ProgressControl.Start();

                _taskParams.ProgressControl.StartCreateList();
                // Order matters: createZoneBasesList fills _zoneToBases, which
                // createMapAndBookmarks and both report writers read.
                createZoneBasesList();
                _taskParams.ProgressControl.FinishCreateList();

                _taskParams.ProgressControl.StartCreateMap();
                // Only the PDF needs the layout; when CreatePDF is false, _reportLayout and
                // _zoneBookmarks are not rebuilt by this run.
                if (_taskParams.CreatePDF)
                    createMapAndBookmarks();
                _taskParams.ProgressControl.FinishCreateMap();

                _taskParams.ProgressControl.StartCreateReport();
                // The Excel file is written only for a non-empty path; the PDF is not rendered
                // here but later in Start.
                if (!String.IsNullOrEmpty(_taskParams.ExcelPath))
                {
                    createReport(_taskParams.ExcelPath);
                }
                _taskParams.ProgressControl.FinishCreateReport();
                
                return true;
            }
            catch (Exception ex)
            {
                // An IOException is shown to the user with its message; any other exception goes
                // to HandleUnexpectedException. In both cases go returns false.
                if (ex is IOException)
                {
                    MessageBox.Show(ex.Message, QuickStartTools.GetLocalString("Task_CompositionList_IOError"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    GuiComponentAccessor.HandleUnexpectedException(this, ex);
                }

                return false;
            }
            finally
            {
                // Stops the progress control on success, on failure and on cancellation alike.
                _taskParams.ProgressControl.Stop();
            }
        }

        /// <summary>
        /// A null path means "render the PDF" and returns the new stream; any other path writes the
        /// Excel file there and returns null. Both read _zoneToBases, so createZoneBasesList must
        /// have run first, and the PDF also needs the layout from createMapAndBookmarks.
        /// </summary>
        private MemoryStream createReport(string excelPath)
        {
            Project project = QuickStartManager.RegioApplication.Project;

            Layer baseLayer = _taskParams.BaseLayer;
            Layer zonesLayer = _taskParams.ZonesLayer;

            if (excelPath == null)
            {
                // Disposes the previous PDF stream first, so only the latest rendering is held
                // when the presenter asks for a new one.
                closeReportStream();

                _pdfReportStream = new MemoryStream();

                createPdfReport(baseLayer, zonesLayer, _zoneToBases);

                // The returned stream stays owned by this instance; it is closed on the next PDF
                // build or when the presenter closes.
                return _pdfReportStream;
            }
            else
            {
                createExcelReport(baseLayer, zonesLayer, _zoneToBases, excelPath);
                return null;
            }
        }

        /// <summary>
        /// Resolves the chosen column keys to Column objects and writes the list either as
        /// SpreadsheetML through exportCompositionListToWorksheet or as an .xls/.xlsx workbook
        /// through ExcelExportManager, picked by the file extension.
        /// </summary>
        private void createExcelReport(Layer baseLayer, Layer zonesLayer, int[][] zoneToBases, string excelPath)
        {
            Progress progress = null;

            try
            {
                // Columns are matched by key in the order the user chose them, so the output
                // column order follows BaseLayerColumnsInReport.
                Column[] baseLayerColumns = new Column[_taskParams.BaseLayerColumnsInReport.Length];
                for (int i = 0; i < _taskParams.BaseLayerColumnsInReport.Length; i++)
                {
                    foreach (Column column in baseLayer.Columns)
                    {
                        if (column.Key.Equals(_taskParams.BaseLayerColumnsInReport[i]))
                        {
                            baseLayerColumns[i] = column;
                            break;
                        }
                    }
                }

                // The extension is compared in lower case with the invariant culture, e.g.
                // "List.XLSX" takes the .xls/.xlsx branch; a path with any other extension writes
                // nothing.
                if (excelPath.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".xml"))   // export to Excel XML
                {
                    // Maximum is the zone count; the worksheet writer steps the progress once per
                    // zone.
                    progress = new Progress("Progress_CreateExcelWorksheet", 0, _zoneIndices.Length, 0, true);
                    QuickStartManager.RegioApplication.Raise_ProgressStart(progress);
                    
                    exportCompositionListToWorksheet(progress, excelPath, baseLayerColumns, zonesLayer, baseLayer, zoneToBases, _zoneIndices);
                }
                else if (excelPath.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".xls") || excelPath.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".xlsx"))    // export to Excel sheet
                {
                    // ExcelExportManager writes at a row/column cursor, so every block below moves
                    // CurrentRow and resets CurrentColumn before the next write.
                    ExcelExportManager Excel = new ExcelExportManager();
                    {
                        Excel.AddWorksheet(QuickStartTools.GetLocalString("Task_CompositionList_ExcelTableName"));
                        // insert caption in excel
                        Excel.InsertCell(QuickStartTools.GetLocalString("Task_CompositionList_ExcelCaption"), false, "#0", true);
                        // The caption row is followed by a second row step, which leaves one empty
                        // row before the first zone.
                        Excel.CurrentRow++;
                        Excel.CurrentColumn = 0;
                        Excel.CurrentRow++;
                        // initialize progress
                        progress = new Progress("Progress_CreateExcelWorksheet", 0, _zoneIndices.Length, 0, true);
                        QuickStartManager.RegioApplication.Raise_ProgressStart(progress);

                        // Column indices are collected once for InsertLayer and for the GetValue
                        // calls in the sum loop.
                        int[] baseLayerColumnIndices = new int[baseLayerColumns.Length];
                        for (int i = 0; i < baseLayerColumns.Length; i++) baseLayerColumnIndices[i] = baseLayerColumns[i].Index;

                        for (int zone = 0; zone < _zoneIndices.Length; zone++)
                        {
                            // Cancellation is checked once per zone; throwing here skips Save, so
                            // this branch then writes no file.
                            QuickStartManager.RegioApplication.Raise_ProgressStep(progress);
                            if (progress.Cancelled) throw new TransactionCancelledException();
                            progress.Value++;

                            Excel.InsertCell(zonesLayer.GetFormattedValue(_zoneIndices[zone], zonesLayer.IdColumnIndex), false, "#0", true);

                            Excel.CurrentRow++;
                            Excel.CurrentColumn = 0;
                            // Converts the zone's base object keys to the object indices
                            // InsertLayer needs.
                            int[] indicesArray = new int[zoneToBases[zone].Length];
                            for (int i = 0; i < indicesArray.Length; i++) indicesArray[i] = baseLayer.GetObjectIndex(zoneToBases[zone][i]);
                            // export to final excel
                            Excel.InsertLayer(baseLayer, indicesArray, baseLayerColumnIndices, true, progress);

                            // The sum row is added only when a zone holds more than one base
                            // object.
                            if (zoneToBases[zone].Length > 1)
                            {
                                string[] sumLine = new string[baseLayerColumnIndices.Length];
                                // Only Integer and DrillDown columns are summed and DBNull values
                                // are skipped; every other column gets an empty cell in the sum
                                // row.
                                decimal[] sums = new decimal[baseLayerColumnIndices.Length];
                                for (int i = 0; i < zoneToBases[zone].Length; i++)
                                {
                                    int objectIndex = baseLayer.GetObjectIndex(zoneToBases[zone][i]);

                                    for (int column = 0; column < baseLayerColumnIndices.Length; column++)
                                    {
                                        switch (baseLayerColumns[column].Type)
                                        {
                                            case LayerColumnType.Integer:
                                            case LayerColumnType.DrillDown:
                                                object val = baseLayer.GetValue(objectIndex, baseLayerColumnIndices[column]);
                                                if (val != DBNull.Value) sums[column] += Convert.ToDecimal(val);
                                                break;
                                        }
                                    }
                                }

                                for (int column = 0; column < baseLayerColumnIndices.Length; column++)
                                {
                                    switch (baseLayerColumns[column].Type)
                                    {
                                        case LayerColumnType.Integer:
                                        case LayerColumnType.DrillDown:
                                            // With ShowSeparator the "n" format groups digits,
                                            // otherwise "f" does not; e.g. DecimalPlaces 2 and a
                                            // sum of 1234.5 give "1,234.50" or "1234.50" in an
                                            // English culture, since the current culture is used.
                                            if (baseLayerColumns[column].ShowSeparator)
                                                sumLine[column] = String.Format("{0:n" + baseLayerColumns[column].DecimalPlaces + "}", sums[column]);
                                            else
                                                sumLine[column] = String.Format("{0:f" + baseLayerColumns[column].DecimalPlaces + "}", sums[column]);
                                            break;
                                        default:
                                            sumLine[column] = String.Empty;
                                            break;
                                    }
                                }

                                // The first cell is overwritten with a label, e.g. 3 objects give
                                // "<Sumof> 3 <Objects>", or the Overall text when only one column
                                // is chosen; any sum in the first column is therefore not shown.
                                sumLine[0] = ((sumLine.Length == 1) ? QuickStartTools.GetLocalString("Task_CompositionList_Overall") : QuickStartTools.GetLocalString("Task_CompositionList_Sumof")) + " " + zoneToBases[zone].Length + " " + QuickStartTools.GetLocalString("Task_CompositionList_Objects");
                                
                                // Label cell left-aligned, every sum cell right-aligned, all with
                                // the "#0" format.
                                bool[] alignRight = new bool[sumLine.Length];
                                alignRight[0] = false;
                                for (int i = 1; i < alignRight.Length; i++) alignRight[i] = true;

                                string[] format = new string[sumLine.Length];
                                for (int i = 0; i < format.Length; i++) format[i] = "#0";

                                Excel.InsertRow(sumLine, alignRight, format);
                            }

                            // Two row steps after each zone block separate it from the next zone's
                            // caption.
                            Excel.CurrentRow++;
                            Excel.CurrentRow++;
                        }

                        Excel.Save(excelPath);

                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Resets the progress on every exit path, but only if it was started.
                if (progress != null) QuickStartManager.RegioApplication.Raise_ProgressReset(progress);
            }
        }

        /// <summary>
        /// Adds one group to the PDF container: the zone caption, a bitmap of the zone and its base
        /// objects, and one or more tables of the base objects.
        /// </summary>
        /// <summary>
        /// Renders the PDF into _pdfReportStream: the overview map of all zones first, then, after a
        /// page break, one group per zone with its map and its table of base objects.
        /// </summary>
        private void createPdfReport(Layer baseLayer, Layer zonesLayer, int[][] zoneToBases)
        {
            // All map bitmaps in the PDF are rendered at the bitmap resolution from the report
            // settings.
            int resolution = QuickStartManager.RegioApplication.Settings.GetReportSettings().BitmapsResolution;
            // One step per zone; the overview map is not counted.
            Progress progress = new Progress(PROGRESS_ID_CREATE_REPORT, 0, zoneToBases.Length, 0, true);
            progress.UseText = true;
            progress.Text = QuickStartTools.GetLocalString("Task_CompositionList_Progress_CreateReport");
            progress.Value = 0;
            QuickStartManager.RegioApplication.Raise_ProgressStart(progress);

            try
            {
                using (ReportContainer container = ReportManager.Instance.CreateReport(QuickStartManager.RegioApplication))
                {
                    // Every map bitmap is as wide as GetSectionWidth of this section, and getSize
                    // derives its height from the layout's section shape.
                    container.CreateNewSection(210f, 297f);
                    container.AddSymeLorHeader("", null);
                    container.AddFooter();
                    container.AddHeading2(QuickStartTools.GetLocalString("Task_CompositionList_CompositionList"));
                    container.AddGap(5f);
                    container.AddHeading3(QuickStartTools.GetLocalString("Task_CompositionList_OverviewMap"));
                    // Sets the full-height overview section and shows bookmark 0 before the
                    // overview map is drawn; _zoneBookmarks must already exist.
                    formatLayoutForBookmarks(0, true);
                    drawMap(_reportLayout, resolution, container, container.GetSectionWidth(), String.Empty);

                    // The map holds the base layer and the zones layer; the zone pages address
                    // them by their positions on the map.
                    int zonesLayerIndex = -1, baseLayerIndex = -1;
                    // Finds where the zones and base layers sit on the map by layer key; an index
                    // stays -1 if its layer is not on the map.
                    foreach (MapLayer mapLayer in _reportLayout.AllMaps[0].MapLayers)
                    {
                        if (mapLayer.Layer.Key.Equals(zonesLayer.Key))
                            zonesLayerIndex = mapLayer.Index;
                        else if (mapLayer.Layer.Key.Equals(baseLayer.Key))
                            baseLayerIndex = mapLayer.Index;
                    }

                    container.AddPageBreak();
                    container.AddHeading2(QuickStartTools.GetLocalString("Task_CompositionList_SingleZone"));
                    // Zone i of _zoneToBases matches bookmark i + 1, which is why the layout is
                    // formatted with zone + 1.
                    for (int zone = 0; zone < zoneToBases.Length; zone++)
                    {
                        if (progress.Cancelled)
                            throw new TransactionCancelledException();
                        // Sets the shorter zone section without showing a bookmark, because
                        // createZoneMapAndTable fits the map to the zone itself.
                        formatLayoutForBookmarks(zone + 1, false);
                        createZoneMapAndTable(baseLayer, zonesLayer, zoneToBases, container, resolution, zonesLayerIndex, baseLayerIndex, zone);
                        progress.Value++;
                        QuickStartManager.RegioApplication.Raise_ProgressStep(progress);
                    }

                    // Rendering happens only after all zone groups are added, and inside the using
                    // block so the container is disposed after writing.
                    container.RenderReport(_pdfReportStream);
                }
            }
            finally
            {
                // Resets the progress on success, on cancellation and on failure.
                QuickStartManager.RegioApplication.Raise_ProgressReset(progress);
            }
        }

        /// <summary>
        /// Needs the layout already set to the zone section by formatLayoutForBookmarks. The map is
        /// fitted and restyled in a layout transaction that is undone after drawing, then the
        /// chosen base-layer columns are written as one or more tables with an optional sum row.
        /// </summary>
        private void createZoneMapAndTable(Layer baseLayer, Layer zonesLayer, int[][] zoneToBases, ReportContainer container, int resolution, int zonesLayerIndex, int baseLayerIndex, int zone)
        {
            // The group caption is the zone's formatted value in the zones layer's ID column; it
            // is also used as the map name.
            string caption = zonesLayer.GetFormattedValue(_zoneIndices[zone], zonesLayer.IdColumn.Index);
            container.CreateGroup(HorizontalAlignment.Left, false);
            container.AddHeading3(caption);
            container.AddGap(5);

            // Parallel arrays: entry 0 holds the zones layer position and this zone's key, entry 1
            // the base layer position and the zone's base keys, so the fit covers the zone and all
            // its base objects.
            int[] layerArray = { zonesLayerIndex, baseLayerIndex };

            int[][] objectKeyArray = new int[2][];
            objectKeyArray[0] = new int[] { zonesLayer.GetObjectKey(_zoneIndices[zone]) };
            objectKeyArray[1] = zoneToBases[zone];
            _reportLayout.AllMaps[0].FitInByKeys(layerArray, objectKeyArray);

            // All styling below is applied inside this transaction so it can be dropped after
            // drawing.
            _reportLayout.StartTransaction("TA_PrepareMap");
            try
            {
                float mapWidth = container.GetSectionWidth();

                _reportLayout.AllMaps[0].Scale = _reportLayout.AllMaps[0].Scale * BOOKMARK_SCALE_FACTOR;

                MapLayer selectedObjectLayer = _reportLayout.AllMaps[0].MapLayers[layerArray[0]];
                MapLayer baseMapLayer = _reportLayout.AllMaps[0].MapLayers[layerArray[1]];

                // The label range is emptied while the zone's label font is changed and afterwards
                // widened to 0 through float.MaxValue, so the zone label is drawn at any scale.
                selectedObjectLayer.LabelVisibilityRange = new VisibilityRange(0f, 0f);
                RgFont f = new RgFont();
                f.Size = 14f;
                f.FontFamily = "Arial";
                f.Style = FontStyle.Bold;
                f.Effect = RegioFontEffect.Halo;
                f.ForeColor = Color.Black;
                f.BackColor = Color.White;

                // Only this zone gets the 14 pt bold halo label and the filled brush; the other
                // zones keep the styling from createMapAndBookmarks.
                selectedObjectLayer.SetLabelFont(objectKeyArray[0][0], f, AttributeUpdateType.All);
                selectedObjectLayer.SetLabelsVisible(objectKeyArray[0][0], true);
                selectedObjectLayer.LabelVisibilityRange = new VisibilityRange(0f, float.MaxValue);

                ReportSettings reportSettings = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings();
                // Fills the zone with ChartColor1 at alpha 150 of 255 and outlines it with a 0.5
                // pen in black at alpha 128.
                selectedObjectLayer.Presentations.Individual.SetBrush(objectKeyArray[0][0], new RgBrush(Color.FromArgb(150, reportSettings.ChartColor1)));
                RgPen pen = new RgPen(Color.FromArgb(128, 0, 0, 0));
                pen.Size = 0.5f;
                selectedObjectLayer.Presentations.Individual.SetPen(objectKeyArray[0][0], pen, AttributeUpdateType.All);

                baseMapLayer.LabelVisibilityRange = new VisibilityRange(0f, 0f);
                RgFont f1 = new RgFont();
                f1.Size = 9f;
                f1.FontFamily = "Arial";
                f1.Style = FontStyle.Bold;
                f1.ForeColor = Color.FromArgb(128, 0, 0, 0);

                // Selects exactly this zone's base objects, because the base labels are set to
                // show only for selected objects just below.
                baseLayer.SelectAll(false);
                for (int i = 0; i < objectKeyArray[1].Length; i++)
                {
                    baseLayer.SelectObjectByKey(objectKeyArray[1][i], true);
                }

                baseMapLayer.SetLabelFont(-2, f1, AttributeUpdateType.All);
                baseMapLayer.SetLabelVisibility(-2, LabelVisibility.OnlySelectedObjects);

                // Polygon bases get a light grey fill and thin outline; point bases get the
                // default symbol at size 1 in the same grey.
                if (baseLayer.Type == LayerType.Polygon)
                {
                    RgPen pen1 = new RgPen(Color.FromArgb(255, 146, 133, 128));
                    pen1.Size = 0.1f;
                    RgBrush brush = new RgBrush(Color.FromArgb(255, 240, 240, 240));
                    baseMapLayer.Presentations.Individual.SetBrush(-2, brush);
                    baseMapLayer.Presentations.Individual.SetPen(-2, pen1, AttributeUpdateType.All);
                }
                else
                {
                    RgSymbol symbol = RgSymbol.CreateDefault();
                    symbol.Size = 1f;
                    symbol.Color = Color.FromArgb(255, 240, 240, 240);

                    baseMapLayer.Presentations.Individual.SetSymbol(-2, symbol, AttributeUpdateType.All);
                }

                // Drawn while the styling is active, so the bitmap shows the zone highlight and
                // its labelled base objects.
                drawMap(_reportLayout, resolution, container, mapWidth, caption);

                // Commit followed by Undo keeps the styling only for the drawMap call above and
                // takes it back before the next zone.
                _reportLayout.CommitTransaction();
                _reportLayout.Undo();
            }
            catch
            {
                // On any failure the transaction is rolled back and the exception passes up to
                // createPdfReport.
                _reportLayout.RollbackTransaction();
                throw;
            }

            container.AddGap(10);

            // Same key-to-column lookup as in createExcelReport, kept in the order the user chose.
            Column[] baseLayerColumns = new Column[_taskParams.BaseLayerColumnsInReport.Length];
            for (int i = 0; i < _taskParams.BaseLayerColumnsInReport.Length; i++)
            {
                foreach (Column column in baseLayer.Columns)
                {
                    if (column.Key.Equals(_taskParams.BaseLayerColumnsInReport[i]))
                    {
                        baseLayerColumns[i] = column;
                        break;
                    }
                }
            }

            // With more than one column, the first column is repeated in every table and the rest
            // are spread over tables of at most REDUCED_COLUMNS_IN_TABLE_COUNT columns each.
            if (baseLayerColumns.Length > 1)
            {
                // Rounds = ceil(others / min(4, others)); e.g. 10 chosen columns give 9 others and
                // ceil(9 / 4) = 3 tables holding columns 1–4, 5–8 and 9. With 3 columns there are
                // 2 others and one table.
                for (int round = 0; round < Math.Ceiling((float)(baseLayerColumns.Length - 1) / (float)(Math.Min(REDUCED_COLUMNS_IN_TABLE_COUNT, baseLayerColumns.Length - 1))); round++)
                {
                    if (round > 0) container.AddGap(10);
                    // columnCount is the same for every round, e.g. 5 with 9 others, so a short
                    // last table keeps its full width.
                    int columnCount = Math.Min(REDUCED_COLUMNS_IN_TABLE_COUNT, baseLayerColumns.Length - 1) + 1;
                    int[] colIndices = new int[columnCount];
                    // Unused slots keep index -1 and, below, an empty header; in the 9-others
                    // example the third table fills only slots 0 and 1.
                    for (int i = 0; i < colIndices.Length; i++) colIndices[i] = -1;
                    colIndices[0] = baseLayerColumns[0].Index;
                    // The bound 1 + min(others - round * 4, 4) counts the slots in use, e.g. 1 +
                    // min(9 - 8, 4) = 2 in round 2.
                    for (int i = 1; i < 1 + Math.Min(baseLayerColumns.Length - 1 - round * REDUCED_COLUMNS_IN_TABLE_COUNT, REDUCED_COLUMNS_IN_TABLE_COUNT); i++)
                        colIndices[i] = baseLayerColumns[round * REDUCED_COLUMNS_IN_TABLE_COUNT + i].Index;

                    string[] weightArray = new string[columnCount];
                    for (int i = 0; i < weightArray.Length; i++) weightArray[i] = String.Empty;
                    weightArray[0] = baseLayerColumns[0].Name;
                    for (int i = 1; i < 1 + Math.Min(baseLayerColumns.Length - 1 - round * REDUCED_COLUMNS_IN_TABLE_COUNT, REDUCED_COLUMNS_IN_TABLE_COUNT); i++)
                        weightArray[i] = baseLayerColumns[round * REDUCED_COLUMNS_IN_TABLE_COUNT + i].Name;

                    bool[] alignRight = new bool[columnCount];
                    float[] columnWidthFactor = new float[columnCount];
                    for (int i = 0; i < alignRight.Length; i++)
                    {
                        alignRight[i] = false;
                        // Equal widths across all slots, used or not, e.g. 20 percent each when
                        // columnCount is 5.
                        columnWidthFactor[i] = 100f / (float)(columnCount);
                    }

                    alignRight[0] = false;
                    // Numeric data columns are right-aligned; the repeated first column always
                    // stays left-aligned.
                    for (int i = 1; i < 1 + Math.Min(baseLayerColumns.Length - 1 - round * REDUCED_COLUMNS_IN_TABLE_COUNT, REDUCED_COLUMNS_IN_TABLE_COUNT); i++)
                    {
                        alignRight[i] = baseLayerColumns[round * REDUCED_COLUMNS_IN_TABLE_COUNT + i].IsNumeric;
                    }

                    container.AddTable(weightArray, alignRight, null, 100f, columnWidthFactor, false);

                    string[] cells = new string[columnCount];
                    decimal[] sums = new decimal[columnCount];
                    // One row per base object, in the order of _zoneToBases; cells past the used
                    // slots stay null.
                    for (int i = 0; i < zoneToBases[zone].Length; i++)
                    {
                        int objectIndex = baseLayer.GetObjectIndex(zoneToBases[zone][i]);

                        for (int column = 0; column < 1 + Math.Min(baseLayerColumns.Length - 1 - round * REDUCED_COLUMNS_IN_TABLE_COUNT, REDUCED_COLUMNS_IN_TABLE_COUNT); column++)
                        {
                            cells[column] = baseLayer.GetFormattedValue(objectIndex, colIndices[column]);
                            // Sums are kept per slot for Integer and DrillDown columns only,
                            // skipping DBNull values.
                            switch (baseLayer.Columns[colIndices[column]].Type)
                            {
                                case LayerColumnType.Integer:
                                case LayerColumnType.DrillDown:
                                    object val = baseLayer.GetValue(objectIndex, colIndices[column]);
                                    if (val != DBNull.Value) sums[column] += Convert.ToDecimal(val);
                                    break;
                            }
                        }
                        container.AddTableRow(cells, null, true);
                    }

                    // As in the Excel export, the sum row appears only when the zone has more than
                    // one base object.
                    if (zoneToBases[zone].Length > 1)
                    {
                        for (int column = 0; column < 1 + Math.Min(baseLayerColumns.Length - 1 - round * REDUCED_COLUMNS_IN_TABLE_COUNT, REDUCED_COLUMNS_IN_TABLE_COUNT); column++)
                        {
                            switch (baseLayer.Columns[colIndices[column]].Type)
                            {
                                case LayerColumnType.Integer:
                                case LayerColumnType.DrillDown:
                                    if (baseLayer.Columns[colIndices[column]].ShowSeparator)
                                        cells[column] = String.Format("{0:n" + baseLayer.Columns[colIndices[column]].DecimalPlaces + "}", sums[column]);
                                    else
                                        cells[column] = String.Format("{0:f" + baseLayer.Columns[colIndices[column]].DecimalPlaces + "}", sums[column]);
                                    break;
                                default:
                                    cells[column] = String.Empty;
                                    break;
                            }
                        }

                        // The first cell is replaced by the label with the object count, so the
                        // repeated first column never shows a sum.
                        cells[0] = QuickStartTools.GetLocalString("Task_CompositionList_Sumof") + " " + zoneToBases[zone].Length + " " + QuickStartTools.GetLocalString("Task_CompositionList_Objects");

                        container.AddTableRow(cells, null, true);
                    }

                    container.CloseTable();
                }
            }
            else
            {
                // A single chosen column gives one plain table with no sums; its closing row only
                // states the object count under the Overall label.
                container.AddTable(new string[] { baseLayerColumns[0].Name }, new bool[] { false }, null, 100f, new float[] { 1f }, true);

                string[] cells = new string[1];

                for (int i = 0; i < zoneToBases[zone].Length; i++)
                {
                    int objectIndex = baseLayer.GetObjectIndex(zoneToBases[zone][i]);
                    cells[0] = baseLayer.GetFormattedValue(objectIndex, baseLayerColumns[0].Index);

                    container.AddTableRow(cells, null, true);
                }

                if (zoneToBases[zone].Length > 1)
                {
                    cells[0] = QuickStartTools.GetLocalString("Task_CompositionList_Overall") + " " + zoneToBases[zone].Length + " " + QuickStartTools.GetLocalString("Task_CompositionList_Objects");

                    container.AddTableRow(cells, null, true);
                }
                    
                container.CloseTable();
            }

            container.CloseGroup();
        }

        /// <summary>
        /// Builds the virtual report layout: one map with the base and zones layers styled for the
        /// report, optional city background maps, and the bookmark array with the overview at 0 and
        /// one fitted view per zone. All changes happen in one layout transaction that is rolled
        /// back on failure.
        /// </summary>
        private void createMapAndBookmarks()
        {
            Project project = QuickStartManager.RegioApplication.Project;

            Layer baseLayer = _taskParams.BaseLayer;
            Layer zonesLayer = _taskParams.ZonesLayer;

            Progress progress = null;

            try
            {
                progress = new Progress("Progress_CreateMapAndBookmarks", 0, _zoneToBases.Length, 0, false);
                progress.UseText = true;
                progress.Text = QuickStartTools.GetLocalString("Task_CompositionList_Progress_CreateMapAndBookmarks");
                progress.Value = 0;
                QuickStartManager.RegioApplication.Raise_ProgressStart(progress);

                // A new virtual layout is created on every run; _reportLayout now refers to it.
                _reportLayout = project.CreateVirtualLayout();

                _reportLayout.StartTransaction("");

                try
                {
                    // Section size is in hundredths of a millimetre, the unit getSize divides by
                    // 100.
                    _reportLayout.GetFirstPage().Section.Size = new Size(210 * 100, 287 * 100);

                    Map map = (Map)_reportLayout.GetFirstPage().AddMap(new RECTANGLE(0, 287 * 100 - 1, 210 * 100 - 1, 0),
                        null);
                    map.Pen = new RgPen(Color.Black);

                    // Base at position 0 and zones at position 1; the {1, 0} layer array below and
                    // createPdfReport's lookup both depend on these positions.
                    MapLayer baseMapLayer = map.ElementRoot.InsertLayer(baseLayer, 0);
                    MapLayer zonesMapLayer = map.ElementRoot.InsertLayer(zonesLayer, 1);

                    // The starting view is fitted to the zones layer only.
                    map.FitInMapLayers(new string[] { zonesMapLayer.Key });

                    // Both layers label with their ID columns, but base labels start hidden and
                    // are shown later only for selected objects.
                    zonesMapLayer.LabelColumns = new string[] { zonesLayer.IdColumn.Key };
                    baseMapLayer.LabelColumns = new string[] { baseLayer.IdColumn.Key };
                    baseMapLayer.SetLabelsVisible(-3, false);
                    
                    // Polygon bases get a thin pen and transparent fill with constant pens; point
                    // bases get a small default symbol with constant symbols and a different label
                    // visibility mode.
                    if (baseLayer.Type == LayerType.Polygon)
                    {
                        RgPen pen = new RgPen(Color.FromArgb(255, 146, 133, 128));
                        pen.Size = 0.1f;
                        baseMapLayer.Presentations.Individual.SetPen(-3, pen, AttributeUpdateType.All);
                        baseMapLayer.Presentations.Individual.SetBrush(-3, new RgBrush(Color.Transparent));
                        baseMapLayer.HasConstantPens = true;
                        baseMapLayer.SetLabelVisibility(-3, LabelVisibility.OnlySelectedObjects);
                    }
                    else
                    {
                        RgSymbol symbol = RgSymbol.CreateDefault();
                        symbol.Size = 0.5f;
                        symbol.Color = Color.FromArgb(255, 146, 133, 128);
                        baseMapLayer.Presentations.Individual.SetSymbol(-3, symbol, AttributeUpdateType.All);
                        baseMapLayer.HasConstantSymbols = true;
                        baseMapLayer.SetLabelVisibility(-3, LabelVisibility.DynamicFirstPointsOrAllSelected);
                    }

                    // Zones are outlined with a thin dashed pen in black at alpha 128.
                    RgPen zonePen = new RgPen(Color.FromArgb(128, 0, 0, 0));
                    zonePen[0].DashStyle = PenDashStyle.Dash;
                    zonePen.Size = 0.1f;
                    zonesMapLayer.Presentations.Individual.SetPen(-3, zonePen, AttributeUpdateType.All);
                    ReportSettings reportSettings = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings();
                    RgBrush brush = new RgBrush(Color.FromArgb(50, reportSettings.ChartColor1));
                    // With only selected zones, every zone is first made transparent and then the
                    // chosen zones alone get the ChartColor1 fill at alpha 50, so the others show
                    // only their outline.
                    if (_taskParams.OnlySelected)
                    {
                        RgBrush transInvisibleBrush = new RgBrush(Color.Transparent);
                        zonesMapLayer.Presentations.Individual.SetBrush(-3, transInvisibleBrush);
                        for (int i = 0; i < _zoneIndices.Length; i++)
                        {
                            zonesMapLayer.Presentations.Individual.SetBrush(zonesLayer.GetObjectKey(_zoneIndices[i]), brush);
                        }
                    }
                    else
                    {
                        zonesMapLayer.Presentations.Individual.SetBrush(-3, brush);
                    }
                    zonesMapLayer.SetLabelsVisible(-3, false);
                    zonesMapLayer.SetLabelVisibility(-3, LabelVisibility.OnlySelectedObjects);
                    zonesMapLayer.HasConstantPens = true;

                    // City points are background maps whose metadata key names a country from
                    // either layer's "LayerCountry" entry; without any country entry, every
                    // background map whose key contains "cities" is added.
                    if (_taskParams.UseCityPoints)
                    {
                        List<string> countries = new List<string>();
                        if (baseLayer.BaseLayer.Metadata.ContainsKey("LayerCountry"))
                            countries.Add(baseLayer.BaseLayer.Metadata["LayerCountry"]);
                        if (zonesLayer.BaseLayer.Metadata.ContainsKey("LayerCountry"))
                            countries.Add(zonesLayer.BaseLayer.Metadata["LayerCountry"]);

                        if (countries.Count > 0)
                        {
                            foreach (BackgroundProject backgroundProject in QuickStartManager.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects)
                            {
                                foreach (BackgroundMap backgroundMap in backgroundProject.BackgroundMaps)
                                {
                                    // The second country is tested only when both layers supplied
                                    // one; both entries may name the same country.
                                    if (backgroundMap.MetadataKey.Contains(countries[0] + " cities") || (countries.Count > 1 && backgroundMap.MetadataKey.Contains(countries[1] + " cities")))
                                    {
                                        map.InternalMap.InsertMixinAtOptimalPosition(backgroundMap.MetadataKey);
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (BackgroundProject backgroundProject in QuickStartManager.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects)
                            {
                                foreach (BackgroundMap backgroundMap in backgroundProject.BackgroundMaps)
                                {
                                    if (backgroundMap.MetadataKey.Contains("cities"))
                                    {
                                        map.InternalMap.InsertMixinAtOptimalPosition(backgroundMap.MetadataKey);
                                    }
                                }
                            }
                        }

                        // Set only when city background maps were requested.
                        map.InternalMap.BackgroundScaleFactor = 0.5f;
                    }

                    // save map overview information
                    formatLayoutForBookmarks(0, false);
                    // The overview bookmark is taken from the full-height section fitted to the
                    // whole map.
                    _reportLayout.AllMaps[0].FitInMap();
                    float scale = _reportLayout.AllMaps[0].Scale;
                    Point centralPoint = _reportLayout.AllMaps[0].CentralPoint;

                    // One slot per zone plus the overview, e.g. 3 zones give 4 bookmarks.
                    _zoneBookmarks = new MapBookmark[_zoneToBases.Length + 1];

                    // Overview index = 0

                    int currentIndex = 0;
                    // Each bookmark stores the current centre and the fitted scale times
                    // BOOKMARK_SCALE_FACTOR.
                    _zoneBookmarks[currentIndex++] = new MapBookmark(QuickStartManager.StringTable.Get("OverviewMap"),
                        _reportLayout.AllMaps[0].CentralPoint,
                        _reportLayout.AllMaps[0].Scale * BOOKMARK_SCALE_FACTOR);

                    for (int i = 0; i < _zoneToBases.Length; i++)  // for each zone
                    {
                        QuickStartManager.RegioApplication.Raise_ProgressStep(progress);
                        // Cancellation is checked once per zone; the exception rolls back the
                        // whole layout transaction.
                        if (progress.Cancelled) throw new TransactionCancelledException();
                        progress.Value++;

                        // Fits the map
                        formatLayoutForBookmarks(currentIndex, false);

                        // The zone's own key comes first and its base keys second, matching the
                        // {1, 0} layer positions.
                        int[][] objectKeyArray = new int[2][];
                        objectKeyArray[0] = new int[] { zonesLayer.GetObjectKey(_zoneIndices[i]) };
                        objectKeyArray[1] = _zoneToBases[i];
                        int[] layerArray = new int[] { 1, 0 };

                        _reportLayout.AllMaps[0].FitInByKeys(layerArray, objectKeyArray);

                        // The bookmark is named after the zone's ID value, the same caption the
                        // PDF uses.
                        string caption = zonesLayer.GetFormattedValue(_zoneIndices[i], zonesLayer.IdColumn.Index);
                        _zoneBookmarks[currentIndex++] = new MapBookmark(caption,
                            _reportLayout.AllMaps[0].CentralPoint,
                            _reportLayout.AllMaps[0].Scale * BOOKMARK_SCALE_FACTOR);
                    }

                    // Restores the overview section and view before committing, so the layout
                    // starts on the overview map.
                    formatLayoutForBookmarks(0, true);
                    _reportLayout.CommitTransaction();
                }
                catch
                {
                    _reportLayout.RollbackTransaction();
                    throw;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (progress != null) QuickStartManager.RegioApplication.Raise_ProgressReset(progress);
            }
        }

        /// <summary>
        /// For each zone in _zoneIndices, asks the base layer for the keys of its objects
        /// overlapping that single zone and stores them as the row of _zoneToBases at the same
        /// position.
        /// </summary>
        private void createZoneBasesList()
        {
            Layer baseLayer = _taskParams.BaseLayer;
            Layer zonesLayer = _taskParams.ZonesLayer;

            Progress progress = null;

            try
            {
                progress = new Progress("Progress_CreateZonesBaseList", 0, _zoneIndices.Length, 0, false);
                progress.UseText = true;
                progress.Text = QuickStartTools.GetLocalString("Task_CompositionList_Progress_CreateZonesBaseList");
                progress.Value = 0;
                QuickStartManager.RegioApplication.Raise_ProgressStart(progress);

                _zoneToBases = new int[_zoneIndices.Length][];

                for (int i = 0; i < _zoneIndices.Length; i++)  // for each zone
                {
                    // The zone is passed by object key, so its index is converted first; the
                    // result holds base object keys.
                    _zoneToBases[i] = baseLayer.GetOverlappedObjectKeys(zonesLayer, new int[] { zonesLayer.GetObjectKey(_zoneIndices[i]) }, false);
                    QuickStartManager.RegioApplication.Raise_ProgressStep(progress);
                    // Cancelling between zones throws, leaving _zoneToBases only partly filled; go
                    // then reports failure.
                    if (progress.Cancelled) throw new TransactionCancelledException();
                    progress.Value++;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (progress!=null) QuickStartManager.RegioApplication.Raise_ProgressReset(progress);
            }
        }

        /// <summary>
        /// Sizes the layout for bookmark index: 0 gives the full-height overview section, any other
        /// index the shorter zone section. showSection then applies that bookmark's view, which
        /// needs _zoneBookmarks to be built already.
        /// </summary>
        private void formatLayoutForBookmarks(int index, bool showSection)
        {
            switch (index)
            {
                case 0:
                    // Overview: 21000 by 28700 units, i.e. 210 by 287 mm in getSize's units.
                    _reportLayout.GetFirstPage().Section.Size = new Size(210 * 100, 287 * 100);
                    _reportLayout.InternalLayout.ExtendedMapRectangle = new RECTANGLE(0, 287 * 100 - 1, 210 * 100, 0);
                    _reportLayout.AllMaps[0].Rectangle = new RECTANGLE(0, _reportLayout.GetFirstPage().Section.Height - 1,
                        _reportLayout.GetFirstPage().Section.Width - 1, 0);
                    if (showSection) _reportLayout.AllMaps[0].ShowSection(_zoneBookmarks[0]);
                    break;
                default:
                    // Zone views use 14350, half the overview height, so zone maps come out half
                    // as tall as the overview at the same width.
                    _reportLayout.GetFirstPage().Section.Size = new Size(210 * 100, 14350);
                    _reportLayout.InternalLayout.ExtendedMapRectangle = new RECTANGLE(0, 14350 - 1, 210 * 100, 0);
                    // The map rectangle is set to the section's width and height minus one, in
                    // step with the size just set.
                    _reportLayout.AllMaps[0].Rectangle = new RECTANGLE(0, _reportLayout.GetFirstPage().Section.Height - 1,
                        _reportLayout.GetFirstPage().Section.Width - 1, 0);
                    if (showSection) _reportLayout.AllMaps[0].ShowSection(_zoneBookmarks[index]);
                    break;
            }
        }
        #endregion

        #region Private Support Methods

        /// <summary>
        /// Keeps the section's aspect ratio at the given width: e.g. a 21000 by 14350 section is
        /// 210 by 143.5 mm, and at a width of 170 mm the height is 143.5 * 170 / 210 ≈ 116.2 mm,
        /// both then converted to pixels at resolution.
        /// </summary>
        private static Size getSize(Layout layout, int resolution, float mapWidth)
        {
            Size sizeMM = layout.GetFirstPage().Section.Size;

            float pageWidthOriginalInMM = (float)sizeMM.Width / 100f;
            float pageHeightOriginalInMM = (float)layout.GetFirstPage().Section.Size.Height / 100f;
            SizeF pageSizeOriginalInMm = new SizeF(pageWidthOriginalInMM, pageHeightOriginalInMM);

            float scalingFactor = (float)pageSizeOriginalInMm.Width / mapWidth;

            float mapHeight = pageSizeOriginalInMm.Height / scalingFactor;

            return new Size((int)UnitConverter.MmToPixel((double)mapWidth, resolution), (int)UnitConverter.MmToPixel(mapHeight, resolution));
        }

        /// <summary>
        /// Renders the layout's first page into a bitmap of getSize's pixel size and adds it to the
        /// container; mapName is not used in the body.
        /// </summary>
        private static void drawMap(Layout layout, int resolution, ReportContainer container, float mapWidth, string mapName)
        {
            Size sizePX = getSize(layout, resolution, mapWidth);

            Bitmap bitmap = new Bitmap(sizePX.Width, sizePX.Height);

            Graphics g = Graphics.FromImage(bitmap);
            g.SetClip(new Rectangle(0, 0, sizePX.Width - 1, sizePX.Height - 1));

            LayoutDisplayContext context = new LayoutDisplayContext();
            // Maps the pixel box onto the section size, so the section fills the bitmap.
            context.Init(new RECTANGLE(0, 0, sizePX.Width - 1, sizePX.Height - 1),
                layout.GetFirstPage().Section.Size, 1);

            // The extended map rectangle is set to the layout extent of the pixel box before
            // drawing.
            layout.InternalLayout.ExtendedMapRectangle = context.FromClipBoxPixelToLayout(new RECTANGLE(0, 0,
                sizePX.Width - 1, sizePX.Height - 1));

            layout.InternalLayout.Draw( g, new RECTANGLE[] { (new RECTANGLE(0, 0, sizePX.Width - 1, sizePX.Height - 1)) },
                context, TimeSpan.Zero, null, new SymeLor.GeoMarketing.Interfaces.IMapLayer[]{}, true, bitmap ); 
            
            container.AddBitmap(bitmap, resolution, String.Empty);

            g.Dispose();
            bitmap.Dispose();
        }

        /// <summary>
        /// Null-checked and reset to null, so calling it repeatedly or before any PDF exists does
        /// nothing.
        /// </summary>
        private void closeReportStream()
        {
            if (_pdfReportStream != null)
            {
                _pdfReportStream.Close();
                _pdfReportStream.Dispose();
                _pdfReportStream = null;
            }
        }
        #endregion

        #region "Excel XML Worksheet Export"

        /// <summary>
        /// Writes a composition list into an Excel worksheet
        /// </summary>
        private static void exportCompositionListToWorksheet(Progress progress, string filePath,
            Column[] baseLayerColumns, Layer zonesLayer, Layer baseLayer, int[][] zoneToBases, int[] zoneIndices)
        {
            // Kept outside the try so the catch can close a writer that was opened before the
            // failure.
            XmlTextWriter wr = null;

            try
            {
                // Creates or overwrites the file at filePath, UTF-8 encoded.
                wr = new XmlTextWriter(filePath, Encoding.UTF8);
                wr.Formatting = Formatting.Indented;
                wr.WriteStartDocument();
                // The mso-application processing instruction marks the file as an Excel
                // SpreadsheetML workbook.
                wr.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                wr.WriteStartElement("Workbook", "urn:schemas-microsoft-com:office:spreadsheet");
                // Declares the o, x, ss and html prefixes that the later prefixed attributes and
                // elements resolve against.
                wr.WriteAttributeString("xmlns", "o", null, "urn:schemas-microsoft-com:office:office");
                wr.WriteAttributeString("xmlns", "x", null, "urn:schemas-microsoft-com:office:excel");
                wr.WriteAttributeString("xmlns", "ss", null, "urn:schemas-microsoft-com:office:spreadsheet");
                wr.WriteAttributeString("xmlns", "html", null, "http://www.w3.org/TR/REC-html40");
                wr.WriteStartElement("DocumentProperties", "urn:schemas-microsoft-com:office:office");

                // Document properties: the current Windows user name as author and the UTC
                // creation time in sortable format with a trailing Z.
                wr.WriteElementString("Author", System.Environment.UserName);
                wr.WriteElementString("Created", DateTime.UtcNow.ToString("s", System.Globalization.CultureInfo.InvariantCulture) + "Z");

                wr.WriteEndElement();

                wr.WriteStartElement("ExcelWorkbook", "urn:schemas-microsoft-com:office:excel");
                wr.WriteElementString("WindowHeight", "13170");
                wr.WriteElementString("WindowWidth", "17580");
                wr.WriteElementString("WindowTopX", "120");
                wr.WriteElementString("WindowTopY", "60");
                wr.WriteElementString("ProtectStructure", "False");
                wr.WriteElementString("ProtectWindows", "False");
                wr.WriteEndElement();

                // begin style
                wr.WriteStartElement("Styles");
                // Default
                wr.WriteStartElement("Style");
                wr.WriteAttributeString("ss", "ID", null, "Default");
                wr.WriteAttributeString("ss", "Name", null, "Normal");
                wr.WriteStartElement("Alignment");
                wr.WriteAttributeString("ss", "Vertical", null, "Bottom");
                wr.WriteEndElement();
                wr.WriteElementString("Borders", null);   // required, empty
                wr.WriteElementString("Font", null);   // required, empty
                wr.WriteElementString("Interior", null);   // required, empty
                wr.WriteElementString("NumberFormat", null);   // required, empty
                wr.WriteElementString("Protection", null);   // required, empty
                wr.WriteEndElement();
                // Bold
                wr.WriteStartElement("Style");
                // Style "1" makes text bold; the list caption and every zone caption cell use it.
                wr.WriteAttributeString("ss", "ID", null, "1");
                wr.WriteStartElement("Font");
                wr.WriteAttributeString("ss", "Bold", null, "1");
                wr.WriteEndElement();
                wr.WriteEndElement();
                // end style
                wr.WriteEndElement();

                wr.WriteStartElement("Worksheet");
                string tableName = QuickStartTools.GetLocalString("Task_CompositionList_ExcelTableName");
                // The worksheet name is cut to its first 8 characters, e.g. "ABCDEFGHIJ" becomes
                // "ABCDEFGH".
                if (tableName.Length > 8) tableName = tableName.Substring(0, 8);
                wr.WriteAttributeString("ss", "Name", null, tableName);

                wr.WriteStartElement("Table");
                wr.WriteAttributeString("x", "FullColumns", null, "1");
                wr.WriteAttributeString("x", "FullRows", null, "1");
                wr.WriteAttributeString("ss", "DefaultColumnWidth", null, "60");

                // write caption
                wr.WriteStartElement("Row");
                wr.WriteStartElement("Cell");
                wr.WriteAttributeString("ss", "StyleID", null, "1");
                wr.WriteStartElement("Data");
                string s = QuickStartTools.GetLocalString("Task_CompositionList_ExcelCaption");
                wr.WriteAttributeString("ss", "Type", null, "String");
                wr.WriteValue(s);
                wr.WriteEndElement();
                wr.WriteEndElement();
                wr.WriteEndElement();
                // write empty row as spacing
                wr.WriteStartElement("Row");
                wr.WriteEndElement();

                // zoneToBases and zoneIndices are read at the same position, so both must come
                // from the same run.
                for (int zone = 0; zone < zoneToBases.Length; zone++)  // for each zone
                {

                    // Progress steps and cancellation once per zone; a throw goes to the catch,
                    // which closes the writer.
                    QuickStartManager.RegioApplication.Raise_ProgressStep(progress);
                    if (progress.Cancelled) throw new TransactionCancelledException();
                    progress.Value++;

                    // write zone caption
                    wr.WriteStartElement("Row");
                    wr.WriteStartElement("Cell");
                    wr.WriteAttributeString("ss", "StyleID", null, "1");
                    wr.WriteStartElement("Data");
                    wr.WriteAttributeString("ss", "Type", null, "String");
                    wr.WriteValue(zonesLayer.GetFormattedValue(zoneIndices[zone], zonesLayer.IdColumnIndex));
                    wr.WriteEndElement();
                    wr.WriteEndElement();
                    wr.WriteEndElement();

                    // write headers
                    wr.WriteStartElement("Row");
                    // The header row of column names is repeated under every zone caption.
                    for (int cells = 0; cells < baseLayerColumns.Length; cells++)
                    {
                        wr.WriteStartElement("Cell");
                        wr.WriteStartElement("Data");
                        wr.WriteAttributeString("ss", "Type", null, "String");
                        wr.WriteValue(baseLayerColumns[cells].Name);
                        wr.WriteEndElement();
                        wr.WriteEndElement();
                    }
                    wr.WriteEndElement();

                    object[] cellContent = new object[baseLayerColumns.Length];

                    decimal[] sums = new decimal[baseLayerColumns.Length];

                    for (int i = 0; i < zoneToBases[zone].Length; i++)
                    {
                        // start row
                        wr.WriteStartElement("Row");
                        for (int column = 0; column < baseLayerColumns.Length; column++)
                        {
                            // start cell
                            wr.WriteStartElement("Cell");

                            // DrillDown and Integer values are written as numbers and summed;
                            // every other column is written as formatted text.
                            switch (baseLayerColumns[column].Type)
                            {
                                case LayerColumnType.DrillDown:
                                    // The cast to double below unboxes, so a DrillDown value must
                                    // be stored as a boxed double; likewise Integer needs a boxed
                                    // int.
                                    object value = baseLayer.GetValue(baseLayer.GetObjectIndex(zoneToBases[zone][i]), baseLayerColumns[column].Index);
                                    // A DBNull value leaves the cell without a Data element, i.e.
                                    // an empty cell, and adds nothing to the sum.
                                    if (value != DBNull.Value)
                                    {
                                        sums[column] += Convert.ToDecimal(value);

                                        // write data
                                        wr.WriteStartElement("Data");
                                        wr.WriteAttributeString("ss", "Type", null, "Number");
                                        wr.WriteValue((double)value);
                                        wr.WriteEndElement();
                                    }
                                    break;
                                case LayerColumnType.Integer:
                                    object valueStr = baseLayer.GetValue(baseLayer.GetObjectIndex(zoneToBases[zone][i]), baseLayerColumns[column].Index);
                                    if (valueStr != DBNull.Value)
                                    {
                                        sums[column] += Convert.ToDecimal(valueStr);

                                        // write data
                                        wr.WriteStartElement("Data");
                                        wr.WriteAttributeString("ss", "Type", null, "Number");
                                        wr.WriteValue((int)valueStr);
                                        wr.WriteEndElement();
                                    }
                                    break;
                                default:
                                    // The sum row later overwrites this slot, so the value set
                                    // here is not written.
                                    cellContent[column] = String.Empty;
                                    string val = baseLayer.GetFormattedValue(baseLayer.GetObjectIndex(zoneToBases[zone][i]), baseLayerColumns[column].Index);
                                    // A null formatted value likewise gives an empty cell.
                                    if (val != null)
                                    {
                                        // write data
                                        wr.WriteStartElement("Data");
                                        wr.WriteAttributeString("ss", "Type", null, "String");
                                        wr.WriteValue(val);
                                        wr.WriteEndElement();
                                    }
                                    break;
                            }

                            // end cell
                            wr.WriteEndElement(); 
                        }

                        // end row
                        wr.WriteEndElement();
                    }

                    // Sum row only for zones with more than one base object, matching the other
                    // two outputs.
                    if (zoneToBases[zone].Length > 1)
                    {
                        for (int column = 0; column < baseLayerColumns.Length; column++)
                        {
                            switch (baseLayerColumns[column].Type)
                            {
                                case LayerColumnType.DrillDown:
                                case LayerColumnType.Integer:
                                    // Sums are rounded to the column's decimal places, e.g.
                                    // 1234.567 with DecimalPlaces 1 becomes 1234.6, and written as
                                    // numbers.
                                    cellContent[column] = Math.Round((double)sums[column], baseLayerColumns[column].DecimalPlaces);
                                    break;
                                default:
                                    cellContent[column] = DBNull.Value;
                                    break;
                            }
                        }

                        // The first cell gets the count label, Overall when only one column is
                        // chosen and Sumof otherwise, replacing any sum there.
                        cellContent[0] = ((cellContent.Length == 1) ? QuickStartTools.GetLocalString("Task_CompositionList_Overall") : QuickStartTools.GetLocalString("Task_CompositionList_Sumof")) + " " + zoneToBases[zone].Length + " " + QuickStartTools.GetLocalString("Task_CompositionList_Objects");

                        wr.WriteStartElement("Row");
                        for (int column = 0; column < cellContent.Length; column++)
                        {
                            wr.WriteStartElement("Cell");
                            wr.WriteStartElement("Data");
                            // Non-numeric columns carry DBNull here and are written as empty
                            // string cells.
                            if (cellContent[column] != DBNull.Value)
                            {
                                if (cellContent[column] is string)
                                {
                                    wr.WriteAttributeString("ss", "Type", null, "String");
                                    wr.WriteValue(cellContent[column]);
                                }
                                else
                                {
                                    wr.WriteAttributeString("ss", "Type", null, "Number");
                                    wr.WriteValue(cellContent[column]);
                                }
                            }
                            else
                            {
                                wr.WriteAttributeString("ss", "Type", null, "String");
                                wr.WriteValue("");
                            }
                            wr.WriteEndElement();
                            wr.WriteEndElement();
                        }

                        wr.WriteEndElement();
                    }

                    // write row
                    wr.WriteStartElement("Row");
                    // end row
                    wr.WriteEndElement();
                    // write another row
                    wr.WriteStartElement("Row");
                    // end row
                    wr.WriteEndElement();
                }

                // Closes the Table element that holds every row.
                wr.WriteEndElement();

                // Page margins, pane and protection settings for the worksheet, written as fixed
                // values.
                wr.WriteStartElement("WorksheetOptions", "urn:schemas-microsoft-com:office:excel");
                wr.WriteStartElement("PageSetup");
                wr.WriteStartElement("Header");
                wr.WriteAttributeString("x", "Margin", null, "0.4921259845");
                wr.WriteEndElement();
                wr.WriteStartElement("Footer");
                wr.WriteAttributeString("x", "Margin", null, "0.4921259845");
                wr.WriteEndElement();
                wr.WriteStartElement("PageMargins");
                wr.WriteAttributeString("x", "Bottom", null, "0.984251969");
                wr.WriteAttributeString("x", "Left", null, "0.78740157499999996");
                wr.WriteAttributeString("x", "Right", null, "0.78740157499999996");
                wr.WriteAttributeString("x", "Top", null, "0.984251969");
                wr.WriteEndElement();
                wr.WriteEndElement();
                wr.WriteElementString("Selected", null);
                wr.WriteStartElement("Panes");
                wr.WriteStartElement("Pane");
                wr.WriteElementString("Number", "1");
                wr.WriteElementString("ActiveRow", "1");
                wr.WriteElementString("ActiveCol", "1");
                wr.WriteEndElement();
                wr.WriteEndElement();
                wr.WriteElementString("ProtectObjects", "False");
                wr.WriteElementString("ProtectScenarios", "False");
                wr.WriteEndElement();

                // Closes the Worksheet element.
                wr.WriteEndElement();

                // Closes the Workbook root element.
                wr.WriteEndElement();

                // Flushes and closes on success; the writer is not used after this.
                wr.Flush();
                wr.Close();
            }
            catch
            {
                // On failure the writer is closed and the exception rethrown; the file keeps
                // whatever was written before the failure.
                if (wr != null) wr.Close();
                throw;
            }
        }

        #endregion

        #region IReportCreator Members

        /// <summary>
        /// The presenter is told the report is a map with bookmarks, which it reads through
        /// GetMapWithBookmarks.
        /// </summary>
        ReportMapType IReportCreator.ReportMapType
        {
            get { return ReportMapType.MapWithBookmarks; }
        }

        /// <summary>
        /// Pairs the layout's only map with the bookmark array; both come from
        /// createMapAndBookmarks.
        /// </summary>
        MapBookmarksContainer IReportCreator.GetMapWithBookmarks()
        {
            return new MapBookmarksContainer(_reportLayout.AllMaps[0], this._zoneBookmarks);
        }

        /// <summary>
        /// Called by the presenter to switch the section size and view to a bookmark: 0 for the
        /// overview, i + 1 for the zone at position i.
        /// </summary>
        void IReportCreator.FormatLayoutForBookmark(int index)
        {
            formatLayoutForBookmarks(index, true);
        }

        /// <summary>
        /// The single virtual layout built for the current report.
        /// </summary>
        Layout[] IReportCreator.Layouts
        {
            get { return new Layout[] { _reportLayout }; }
        }

        /// <summary>
        /// Re-renders the PDF into a fresh stream, disposing the one returned before.
        /// </summary>
        MemoryStream IReportCreator.CreateReport()
        {
            return createReport(null);
        }

        /// <summary>
        /// Releases the virtual layout and the PDF stream and clears the flag, after which Start
        /// accepts a new run; Start's catch calls it too.
        /// </summary>
        void IReportCreator.ReportPresenterClosed()
        {
            QuickStartManager.RegioApplication.Project.CloseVirtualLayout(_reportLayout);
            closeReportStream();

            _isReportPresenterVisible = false;
        }

        /// <summary>
        /// Returns the same ID that createPdfReport gives its Progress.
        /// </summary>
        string IReportCreator.GetCreateReportProgressID()
        {
            return PROGRESS_ID_CREATE_REPORT;
        }

        #endregion
    }
}
