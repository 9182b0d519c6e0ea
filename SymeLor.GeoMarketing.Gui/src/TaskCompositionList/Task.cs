/*
 * Builds, for each zone object of a polygon layer, the list of base-layer objects it overlaps, and
 * turns that list into a layout report and/or a spreadsheet file. Start checks the project and
 * shows the dialog, and the dialog's OK callback runs go on a single shared instance. go first
 * fills _zoneIndices and _zoneToBases. It then optionally builds a hidden layout with one overview
 * map in _virtualLayout and renders the report pages from it. Last, it writes the spreadsheet
 * export. Every phase reports to the application's progress events, and the cancellable loops
 * throw TransactionCancelledException when the user cancels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Reporting.Layout;
using SymeLor.GeoMarketing.Shared;

using System.Globalization;
using System.IO;
using global::System.Xml;
using System.Text;

namespace SymeLor.GeoMarketing.Gui.TaskCompositionList
{
	/// <summary>
	/// Holds per-run state in instance fields: each call to go overwrites _taskParams, _zoneIndices
	/// and _zoneToBases, and the later phases read those fields instead of taking parameters.
	/// </summary>
	internal class Task
	{
		#region Fields

		/// <summary>
		/// Created once by Start and reused by Handle_frmTask_OkClicked, so state from a previous
		/// run stays in the fields until go replaces it.
		/// </summary>
		private static Task _instance;
		private SymeLor.GeoMarketing.Api.Layout _virtualLayout;
		/// <summary>
		/// Jagged array aligned by position with _zoneIndices: entry z holds the object keys, not
		/// indices, of the base objects overlapping zone _zoneIndices[z]; readers convert them with
		/// GetObjectIndex.
		/// </summary>
		private int[][] _zoneToBases;
		/// <summary>
		/// Object indices into the zones layer that the run covers: the selected ones, or
		/// 0..ObjectCount-1 when all zones are used.
		/// </summary>
		private int[] _zoneIndices = null;
		private TaskParams _taskParams;
        /// <summary>
        /// Multiplies each zone map's scale after it has been fitted to the zone and its base
        /// objects.
        /// </summary>
        private const float BOOKMARK_SCALE_FACTOR = 1.1f;
        private const string PROGRESS_ID_CREATE_REPORT = "Progress_CreateReport";
        /// <summary>
        /// Used both as the left and right report margins and as a separate spacing argument to
        /// CreateLayoutReport.
        /// </summary>
        private const int PADDING = 750;
        /// <summary>
        /// WIDTH and HEIGHT set the section size of both the hidden layout and the report, and the
        /// overview map rectangle spans exactly 0..WIDTH-1 by 0..HEIGHT-1.
        /// </summary>
        private const int WIDTH = 21000;
        private const int HEIGHT = 29700;

		#endregion

		#region Public Methods

		/// <summary>
		/// Checks run in order and each one ends the method with a message: feature flag, open
		/// project, at least one polygon layer, at least two polygon or point layers in total.
		/// </summary>
		public static void Start()
		{
			if (!SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("QuickStartTask_CompositionList"))
			{
				return;
			}

			if (!GuiComponentAccessor.Instance.RegioApplication.IsProjectOpen)
			{
				GuiMessages.ShowMessage(GuiManager.StringTable.Get("Msg_NoProjectOpen"));
				return;
			}

			int polygonLayerCount = countPolygonLayersInProject();
			int pointLayerCount = countPointLayersInProject();
			if (polygonLayerCount == 0)
			{
				GuiMessages.ShowMessage(GuiManager.StringTable.Get("Task_CompositionList_Msg_NoPolygonLayerInProject"));
				return;
			}
			// A single polygon layer and no point layers fails here, because a zones layer and a
			// different base layer are both needed.
			if (polygonLayerCount + pointLayerCount == 1)
			{
				GuiMessages.ShowMessage(GuiManager.StringTable.Get("Task_CompositionList_Msg_OnlyOneLayerInProject"));
				return;
			}

			// The instance must exist before the dialog opens, because the OK callback
			// dereferences _instance without a check.
			if (_instance == null)
			{
				_instance = new Task();
			}
			frmCompositionList frmTask = new frmCompositionList();
			frmTask.StartPosition = FormStartPosition.CenterParent;
			// The handler's bool result goes back to the dialog; go returns false both on invalid
			// parameters and on a caught failure.
			frmTask.OkClicked += new frmCompositionList.OkClickedHandler(Handle_frmTask_OkClicked);
			DialogResult result = frmTask.ShowDialog(GuiComponentAccessor.Instance.MdiParent);
			frmTask.Dispose();
		}

		/// <summary>
		/// Counts only LayerType.Polygon layers; the point-layer counter below is the same loop
		/// filtered on LayerType.Point.
		/// </summary>
		private static int countPolygonLayersInProject()
		{
			int count = 0;
			foreach (Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
			{
				if (layer.Type == LayerType.Polygon)
				{
					count++;
				}
			}
			return count;
		}

		private static int countPointLayersInProject()
		{
			int count = 0;
			foreach (Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
			{
				if (layer.Type == LayerType.Point)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Runs the phases in a fixed order: zone/base list, hidden map, layout report,
		/// spreadsheet. The layout report needs _virtualLayout from createVirtualMap and closes it
		/// again, so both run under the same CreateLayout flag. The spreadsheet export only needs
		/// _zoneToBases.
		/// </summary>
		private bool go(TaskParams taskParams)
		{
			_taskParams = taskParams;

			// Rejects missing or identical layers, empty layers, a base layer that is neither
			// polygon nor point, and a zones layer that is not polygon, without touching any state
			// except _taskParams.
			if ((_taskParams.BaseLayer == null) || 
				(_taskParams.ZonesLayer == null) ||
				(_taskParams.BaseLayer == taskParams.ZonesLayer) ||
				(_taskParams.BaseLayer.ObjectCount == 0) ||
				(_taskParams.ZonesLayer.ObjectCount == 0) ||
				((_taskParams.BaseLayer.Type != LayerType.Polygon && _taskParams.BaseLayer.Type != LayerType.Point) ||
				(_taskParams.ZonesLayer.Type != LayerType.Polygon)))
			{
				return false;
			}

			// A request for selected zones with nothing selected quietly falls back to all zones,
			// and the changed flag is also visible to createVirtualMap later.
			if (_taskParams.OnlySelected && _taskParams.ZonesLayer.SelectedObjectCount == 0)
			{
				_taskParams.OnlySelected = false;
			}

			if (_taskParams.OnlySelected)
			{
				_zoneIndices = _taskParams.ZonesLayer.SelectedIndices;
			}
			else
			{
				// Example: a zones layer with 3 objects gives _zoneIndices = {0, 1, 2}.
				_zoneIndices = new int[_taskParams.ZonesLayer.ObjectCount];
				for (int i = 0; i < _zoneIndices.Length; i++)
				{
					_zoneIndices[i] = i;
				}
			}

			Project project = GuiComponentAccessor.Instance.RegioApplication.Project;

			try
			{
				_taskParams.ProgressControl.Start();

				// Create Zone Base List
				_taskParams.ProgressControl.StartCreateList();
				createZoneBasesList();
				_taskParams.ProgressControl.FinishCreateList();

				// Create map
				_taskParams.ProgressControl.StartCreateMap();
				// The map phase is bracketed by progress calls even when no layout is requested,
				// so the progress control always sees the same sequence of steps.
				if (_taskParams.CreateLayout)
				{
					createVirtualMap();
				}
				_taskParams.ProgressControl.FinishCreateMap();

				// Create Report
				_taskParams.ProgressControl.StartCreateReport();

				// The layout report must run before the spreadsheet call only because both read
				// the same shared fields; neither depends on the other's output.
				if (_taskParams.CreateLayout)
				{
					createReport(null);
				}

				// A null or empty ExcelPath skips the export, so a run may produce only the
				// layout, only the file, or both.
				if (!string.IsNullOrEmpty(_taskParams.ExcelPath))
				{
					createReport(_taskParams.ExcelPath);
				}

                _taskParams.ProgressControl.FinishCreateReport();

				return true;
			}
			catch (Exception ex)
			{
				// IOException and OutOfMemoryException get their own message boxes; every other
				// exception, including the cancellation thrown by the phase loops, goes to
				// HandleUnexpectedException, and the method then returns false.
				if (ex is IOException)
				{
					MessageBox.Show(ex.Message, GuiStrings.Task_CompositionList_IOError, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
                else if (ex is OutOfMemoryException)
                {
                    MessageBox.Show(ex.Message, GuiStrings.OutOfMemoryExceptionText, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
				else
				{
					GuiComponentAccessor.HandleUnexpectedException(this, ex);
				}
				return false;
			}
			finally
			{
				// Stop runs on success, failure and cancellation alike, after each phase's own
				// finally has reset its status-bar progress.
				_taskParams.ProgressControl.Stop();
			}
		}
		#endregion
		#region Private Methods

		/// <summary>
		/// A null path selects the layout report; any other value is treated as an export file
		/// path.
		/// </summary>
		private void createReport(string excelPath)
		{
			Project project = GuiComponentAccessor.Instance.RegioApplication.Project;
			Layer baseLayer = _taskParams.BaseLayer;
			Layer zonesLayer = _taskParams.ZonesLayer;

			if (excelPath == null)
			{
				this.createLayoutReport(baseLayer, zonesLayer, _zoneToBases);
			}
			else
			{
				this.createExcelReport(baseLayer, zonesLayer, _zoneToBases, excelPath);
			}
		}


		/// <summary>
		/// Chooses the writer by file extension, case-insensitively: ".xml" goes to the
		/// hand-written XML spreadsheet, and ".xls" or ".xlsx" go to ExcelExportManager. Any other
		/// extension writes nothing and creates no progress. The finally resets the progress only
		/// if one was started.
		/// </summary>
		private void createExcelReport(Layer baseLayer, Layer zonesLayer, int[][] zoneToBases, string excelPath)
		{
			SymeLor.GeoMarketing.Shared.Progress createWorksheetProgress = null;
			try
			{
				// Maps each configured column key to the base layer's Column in the same order; an
				// entry stays null when no column has that key.
				Column[] listColumns = new Column[_taskParams.BaseLayerColumnsInReport.Length];
				for (int i = 0; i < _taskParams.BaseLayerColumnsInReport.Length; i++)
				{
					foreach (Column column in baseLayer.Columns)
					{
						if (column.Key.Equals(_taskParams.BaseLayerColumnsInReport[i]))
						{
							listColumns[i] = column;
							break;
						}
					}
				}

				// The status-bar progress runs from 0 to the number of zones and is stepped once
				// per zone inside the writer.
				if (excelPath.ToLower(CultureInfo.InvariantCulture).EndsWith(".xml"))
				{
					// Create Status bar progress
					createWorksheetProgress = new SymeLor.GeoMarketing.Shared.Progress("Progress_CreateExcelWorksheet", 0, _zoneIndices.Length, 0, true);
					GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStart(createWorksheetProgress);

					// Create a spreadheet xml file with formatting information
					exportCompositionListToWorksheet(createWorksheetProgress, excelPath, listColumns, zonesLayer, baseLayer, zoneToBases, _zoneIndices);
				}
				else if (excelPath.ToLower(CultureInfo.InvariantCulture).EndsWith(".xls") || excelPath.ToLower(CultureInfo.InvariantCulture).EndsWith(".xlsx"))
				{
					// Create Excel report

					// Excel Sheet instanzieren
					ExcelExportManager excel = new ExcelExportManager();
					excel.AddWorksheet(GuiManager.StringTable.Get("Task_CompositionList_ExcelTableName"));

					// Überschrift
					excel.InsertCell(GuiManager.StringTable.Get("Task_CompositionList_ExcelCaption"), false, "#0", true);
					// Leaves one empty row between the caption and the first zone block, and
					// column 0 is reset so the next cell starts at the left edge.
					excel.CurrentRow++;
					excel.CurrentColumn = 0;
					excel.CurrentRow++;
					
					// Create Status bar progress
					createWorksheetProgress = new SymeLor.GeoMarketing.Shared.Progress("Progress_CreateExcelWorksheet", 0, _zoneIndices.Length, 0, true);
					GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStart(createWorksheetProgress);

					// colIndices[i] is the layer column index for listColumns[i], used by
					// InsertLayer and GetValue below.
					int[] colIndices = new int[listColumns.Length];
					for (int i = 0; i < listColumns.Length; i++)
					{
						colIndices[i] = listColumns[i].Index;
					}

					for (int zone = 0; zone < _zoneIndices.Length; zone++)
					{
						// The step is raised before the cancel check, so a cancel takes effect at
						// the start of the next zone, before any of its rows are written.
						GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(createWorksheetProgress);
						if (createWorksheetProgress.Cancelled)
						{
							throw new TransactionCancelledException();
						}

						createWorksheetProgress.Value++;

						// Header: Region
						excel.InsertCell(zonesLayer.GetFormattedValue(_zoneIndices[zone], zonesLayer.IdColumnIndex), false, "#0", true);
						excel.CurrentRow = excel.CurrentRow + 1;
						excel.CurrentColumn = 0;

						// Blocks
						int[] bases = new int[zoneToBases[zone].Length];
						for (int r = 0; r < bases.Length; r++)
						{
							bases[r] = baseLayer.GetObjectIndex(zoneToBases[zone][r]);
						}
						// The fourth argument is passed as true for every zone; the progress
						// object is passed along so InsertLayer can work with it.
						excel.InsertLayer(baseLayer, bases, colIndices, true, createWorksheetProgress);

						// Summe für die Zone anhängen
						if (zoneToBases[zone].Length > 1)
						{
							// A total row is written only for zones with two or more base objects;
							// numeric columns sum their non-null values as decimal, and other
							// columns stay empty.
							string[] sums = new string[colIndices.Length];
							decimal[] dSums = new decimal[colIndices.Length];
							for (int r = 0; r < zoneToBases[zone].Length; r++)
							{
								int indexInLayer = baseLayer.GetObjectIndex(zoneToBases[zone][r]);
								for (int col = 0; col < colIndices.Length; col++)
								{
									LayerColumnType colType = listColumns[col].Type;

									if (colType == LayerColumnType.Integer || colType == LayerColumnType.Number)
									{
										object o = baseLayer.GetValue(indexInLayer, colIndices[col]);
										if (o != DBNull.Value)
										{
											dSums[col] += System.Convert.ToDecimal(o);
										}
									}
								}
							}
							for (int i = 0; i < colIndices.Length; i++)
							{
								LayerColumnType colType = listColumns[i].Type;
								if (colType == LayerColumnType.Integer || colType == LayerColumnType.Number)
								{
									if (listColumns[i].ShowSeparator)
									{
										// The "n" format adds group separators and "f" does not,
										// both under the current culture; for example, 1234.5 with
										// DecimalPlaces 2 gives "1,234.50" or "1234.50" in en-US.
										sums[i] = String.Format("{0:n" + listColumns[i].DecimalPlaces + "}", dSums[i]);
									}
									else
									{
										sums[i] = String.Format("{0:f" + listColumns[i].DecimalPlaces + "}", dSums[i]);
									}
								}
								else
								{
									sums[i] = String.Empty;
								}
							}
							// The label overwrites the first cell, which replaces any sum computed
							// for the first column; with one column the "Overall" text is used,
							// otherwise "Sumof".
							if (sums.Length == 1)
							{
								sums[0] = GuiManager.StringTable.Get("Task_CompositionList_Overall") + " " + zoneToBases[zone].Length + " " + GuiManager.StringTable.Get("Task_CompositionList_Objects");
							}
							else
							{
								sums[0] = GuiManager.StringTable.Get("Task_CompositionList_Sumof") + " " + zoneToBases[zone].Length + " " + GuiManager.StringTable.Get("Task_CompositionList_Objects");
							}

							// Summenzeile fett darstellen
							bool[] paintBold = new bool[sums.Length];
							// Every cell except the label cell is bold.
							paintBold[0] = false;
							for(int i = 1; i < paintBold.Length; i++)
							{
								paintBold[i] = true;
							}
							string[] cellFormat = new String[sums.Length];
							for (int i = 0; i < cellFormat.Length; i++)
							{
								cellFormat[i] = "#0";
							}
							excel.InsertRow(sums, paintBold, cellFormat);
						}

						// Advances two rows after each zone block, which leaves one blank row
						// between zones.
						excel.CurrentRow = excel.CurrentRow + 2;
					}
					excel.Save(excelPath);
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				if (createWorksheetProgress != null)
				{
					// Raise_ProgressReset runs even when a cancel or write failure escapes, so the
					// status bar does not stay in the started state.
					GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressReset(createWorksheetProgress);
				}
			}
		}


		// Sammellisten: Zonen mit Bloecken berechnen
		private void createLayoutReport(Layer baseLayer, Layer zonesLayer, int[][] zoneToBases)
		{
			// Renders the report from _virtualLayout. The first page is a heading, an overview map
			// of the whole layout and a legend, followed by a page break. Then each zone gets a
			// heading, a cut-out map and a table, with section breaks between zones. On failure
			// CancelReport discards the report, and in every case the hidden layout is closed and
			// the progress reset.
			SymeLor.GeoMarketing.Shared.Progress loopProgress = null;
			LayoutReport report = null;
			try
			{
                string reportName = GuiManager.StringTable.Get("Task_CompositionList_DocumentName", zonesLayer.Name);
                string reportHeadline = GuiManager.StringTable.Get("Task_CompositionList_DocumentTitle", baseLayer.Name, zonesLayer.Name);
                // Re-applies the page size and full-page map rectangle to the hidden layout before
                // its map is embedded in the report.
                _virtualLayout.GetFirstPage().Section.Size = new Size(WIDTH, HEIGHT);
                _virtualLayout.AllMaps[0].Rectangle = new RECTANGLE(0, HEIGHT - 1, WIDTH - 1, 0);

                // Unlike the map-building progress, this one is created with its last argument
                // true, and the loop below checks Cancelled.
                loopProgress = new SymeLor.GeoMarketing.Shared.Progress(PROGRESS_ID_CREATE_REPORT, 0, _zoneToBases.Length, 0, true);
                loopProgress.UseText = true;
                loopProgress.Text = GuiManager.StringTable.Get("Task_CompositionList_Progress_CreateReport");
                loopProgress.Value = 0;
                GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStart(loopProgress);
               
                report = ReportManager.Instance.CreateLayoutReport(GuiComponentAccessor.Instance.RegioApplication, null, reportName, reportHeadline, null, new Size(WIDTH, HEIGHT), new Margins(PADDING, PADDING, 3000, 2500), PADDING, true, false);
				report.AddSymeLorLogo();
				report.AddFooter();
                report.AddHeading1(reportHeadline, ReportAlignment.Left, false);
				string subheader = GuiManager.StringTable.Get("OverviewMap");
				report.AddHeading3(subheader, ReportAlignment.Left, true);
                int reportAvailableWidth = report.GetAvailableWidth();
                // Keeps the overview map's aspect ratio equal to the page's: for example, an
                // available width of 19500 gives a shrink factor of about 1.077. That caps the
                // height at about 27580, or at the available height if that is smaller.
                float shrinkFactor = WIDTH / (float)reportAvailableWidth;
                int reportAvailableHeight = Math.Min(report.GetAvailableHeight(), (int)(HEIGHT / shrinkFactor));
				Map mapElement = report.AddMap(new Size(reportAvailableWidth, reportAvailableHeight), _virtualLayout.AllMaps[0], ReportAlignment.Center);
				mapElement.FitInMap();
				mapElement.Pen = new RgPen(Color.Transparent);
                // The legend occupies a strip 1000 units tall across the map's full width at its
                // bottom edge, and shows only the first two map layers of the hidden map.
                MapLegendElement legendElement = mapElement.CreateLegend(new RECTANGLE(mapElement.Rectangle.Left, mapElement.Rectangle.Bottom + 1000, mapElement.Rectangle.Right, mapElement.Rectangle.Bottom));
                legendElement.SetShownItemList(new string[] { _virtualLayout.AllMaps[0].MapLayers[0].Key, _virtualLayout.AllMaps[0].MapLayers[1].Key });
                legendElement.Pen = new RgPen(Color.Transparent);
                legendElement.Brush = new RgBrush(Color.Transparent);

				// Finds the map-layer positions of the zones and base layers by key; a position
				// stays -1 if no map layer matches.
				int layerZoneIndex = -1, layerBaseIndex = -1;
				foreach (MapLayer mapLayer in _virtualLayout.AllMaps[0].MapLayers)
				{
					if (mapLayer.Layer.Key.Equals(zonesLayer.Key))
					{
						layerZoneIndex = mapLayer.Index;
					}
					else if (mapLayer.Layer.Key.Equals(baseLayer.Key))
					{
						layerBaseIndex = mapLayer.Index;
					}
				}

				report.AddPageBreak();

                report.AddHeading1(GuiManager.StringTable.Get("Task_CompositionList_SingleZone"), ReportAlignment.Left, true);

				// CreateCutOutMap replaces the base layer's selection for every zone, so the
				// user's selection is saved here. The finally below restores it, and
				// BeginSelection/EndSelection bracket all of these changes.
				int[] objectIndicesOfBaseLayerBeforeTewak = baseLayer.SelectedIndices;
				baseLayer.BeginSelection();
				try
				{
				for (int zone = 0; zone < _zoneToBases.Length; zone++)
				{
					GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(loopProgress); 
					
					if (loopProgress.Cancelled)
					{
						throw new TransactionCancelledException();
					}
					loopProgress.Value++;

					this.createZoneMapAndTable(baseLayer, zonesLayer, _zoneToBases, report, layerZoneIndex, layerBaseIndex, zone);

					// A section break goes between zones but not after the last one.
					if (zone + 1 < _zoneToBases.Length)
					{
						report.AddSectionBreak();
					}
				}
				}
				finally
				{
				// Clears the selection and re-selects each saved index, so the original selection
				// is back even after a cancel or failure in the loop.
				baseLayer.SelectAll(false);
                for (int i = 0; i < objectIndicesOfBaseLayerBeforeTewak.Length; i++)
                {
                    baseLayer.SelectObject(objectIndicesOfBaseLayerBeforeTewak[i], true);
                }
                baseLayer.EndSelection();
				}

                // The finished layout is made visible only on success; the catch below cancels the
                // report instead.
                SymeLor.GeoMarketing.Api.Layout resultLayout = report.FinishReport();
                GuiComponentAccessor.Instance.SetResourceVisible(resultLayout, true);
			}
			catch
			{
				if (report != null)
				{
					report.CancelReport();
				}
				throw;
			}
			finally
			{
                // The hidden layout is closed on every path, so a second call to this method
                // without a new createVirtualMap would use a closed layout.
                GuiComponentAccessor.Instance.RegioApplication.Project.CloseVirtualLayout(_virtualLayout);
				if (loopProgress != null)
				{
					GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressReset(loopProgress);
				}
			}
		}

		/// <summary>
		/// Each zone gets, in this order, a heading with its id value, its cut-out map and its
		/// table or tables.
		/// </summary>
		private void createZoneMapAndTable(Layer baseLayer, Layer zonesLayer, int[][] zoneToBases, LayoutReport report, int zonesLayerIndex, int baseLayerIndex, int zone)
		{
			// _zoneIndices[zone] gives the zone's object index in the zones layer, the same
			// position used in zoneToBases.
			string header = zonesLayer.GetFormattedValue(_zoneIndices[zone], zonesLayer.IdColumn.Index);

			report.AddHeading3(header, ReportAlignment.Left, false);


			// Map HandleMap
			CreateCutOutMap(baseLayer, zonesLayer, zoneToBases, report, zonesLayerIndex, baseLayerIndex, zone);

			// Table
			CreateTable(baseLayer, zoneToBases, report, zone);
		}

		/// <summary>
		/// Adds a map fitted to one zone and its base objects, then styles it inside a layout
		/// transaction: the zone gets a bold shadowed label and a translucent fill, and the base
		/// objects get their own label font and fill or symbol. Any failure rolls the transaction
		/// back and rethrows.
		/// </summary>
		private void CreateCutOutMap(Layer baseLayer, Layer zonesLayer, int[][] zoneToBases, LayoutReport report, int zonesLayerIndex, int baseLayerIndex, int zone)
		{
			int[] mapLayerIndices = new int[] { zonesLayerIndex, baseLayerIndex };
			// The fit and the styling address objects by key: the zone's key in slot 0 and this
			// zone's base keys in slot 1, matching the order of mapLayerIndices.
			int[][] mapElementKeys = new int[][] { new int[] { zonesLayer.GetObjectKey(_zoneIndices[zone]) }, zoneToBases[zone] };

			// Anpassung an die Seite
			int mapAvailableWidth = report.GetAvailableWidth();
			// The map takes half of the height still free on the page, so the table can usually
			// follow on the same page.
			int mapAvailableHeight = (int)(report.GetAvailableHeight() / 2f);
			Map handleMap = report.AddMap(new Size(mapAvailableWidth, mapAvailableHeight), _virtualLayout.AllMaps[0], ReportAlignment.Left);
			handleMap.FitInByKeys(mapLayerIndices, mapElementKeys);

			handleMap.Layout.StartTransaction("TA_PrepareMap");

			try
			{
				handleMap.Pen = new RgPen(Color.Transparent);
				// Applied after FitInByKeys, so it scales the fitted view rather than the view of
				// the whole layout.
				handleMap.Scale *= BOOKMARK_SCALE_FACTOR;

				// Uses the positions found in createLayoutReport; these are valid only if the
				// report map keeps the hidden map's layer order.
				MapLayer zonesHandleMapLayer = handleMap.MapLayers[mapLayerIndices[0]];
				MapLayer baseHandleMapLayer = handleMap.MapLayers[mapLayerIndices[1]];

				// Labels für Verteilung unterdrücken
				zonesHandleMapLayer.LabelVisibilityRange = new VisibilityRange(0, 0);

                RgFont zoneLabelFont = new RgFont();
                zoneLabelFont.Size = 14;
                zoneLabelFont.FontFamily = "Arial";
                zoneLabelFont.Style = FontStyle.Bold;
                zoneLabelFont.Effect = RegioFontEffect.Shadow;
                zoneLabelFont.ForeColor = Color.Black;
                zoneLabelFont.BackColor = Color.White;
                zonesHandleMapLayer.SetLabelFont(mapElementKeys[0][0], zoneLabelFont, AttributeUpdateType.Create);

				zonesHandleMapLayer.SetLabelsVisible(mapElementKeys[0][0], true);
				zonesHandleMapLayer.LabelVisibilityRange = new VisibilityRange(0, float.MaxValue);
				ReportSettings reportSettings = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings();
				// Alpha 150 of the configured chart colour; the overview map uses alpha 50 of the
				// same colour.
				zonesHandleMapLayer.Presentations.Individual.SetBrush(mapElementKeys[0][0], new RgBrush(Color.FromArgb(150, reportSettings.ChartColor1)));
				RgPen pen = new RgPen(Color.FromArgb(128, 0, 0, 0));
				pen.Size = 0.5f;
				zonesHandleMapLayer.Presentations.Individual.SetPen(mapElementKeys[0][0], pen, AttributeUpdateType.Create);

                RgFont blockFont = new RgFont();
                blockFont.Size = 9;
                blockFont.FontFamily = "Arial";
                blockFont.Style = FontStyle.Bold;
                blockFont.ForeColor = Color.FromArgb(128, 0, 0, 0);

				// Labels für Verteilung unterdrücken
				baseHandleMapLayer.LabelVisibilityRange = new VisibilityRange(0, 0);
				// The base layer's selection is rebuilt to exactly this zone's base objects before
				// the -2 label and style settings below are applied.
				baseLayer.SelectAll(false);

				for (int i = 0; i < mapElementKeys[1].Length; i++)
				{
					baseLayer.SelectObjectByKey(mapElementKeys[1][i], true);
				}
				baseHandleMapLayer.SetLabelFont(-2, blockFont, AttributeUpdateType.Create);
				baseHandleMapLayer.SetLabelVisibility(-2, LabelVisibility.ExtraLikePalette);

				// 20070608 Einfaerben (nur einzelne) bei Flaechenlayern mit Grauer Umandung
				if (baseLayer.Type == LayerType.Polygon)
				{
					RgPen sesPen = new RgPen(Color.FromArgb(255, 146, 133, 128));
					sesPen.Size = 0.1f;
					RgBrush sesBrush = new RgBrush(Color.FromArgb(255, 240, 240, 240));
					baseHandleMapLayer.Presentations.Individual.SetBrush(-2, sesBrush);
					baseHandleMapLayer.Presentations.Individual.SetPen(-2, sesPen, AttributeUpdateType.Create);
				}
				else
				{
					// Point base layers get a default symbol of size 1.0 in the same light grey
					// used as the polygon fill.
					RgSymbol sesSymbol = RgSymbol.CreateDefault();
					sesSymbol.Size = 1.0f;
					sesSymbol.Color = Color.FromArgb(255, 240, 240, 240);
					baseHandleMapLayer.Presentations.Individual.SetSymbol(-2, sesSymbol, AttributeUpdateType.Create);
				}
				handleMap.Layout.CommitTransaction();
			}
			catch
			{
				// Undoes only the styling changes; the map element added before StartTransaction
				// stays in the report.
				handleMap.Layout.RollbackTransaction();
				throw;
			}
		}

		/// <summary>
		/// With several configured columns, the first one is repeated in every table and the rest
		/// are split into tables of at most four more columns. With at most one column, a
		/// single-column table of values is written. Zones with no base objects add no table.
		/// </summary>
		private void CreateTable(Layer baseLayer, int[][] zoneToBases, LayoutReport report, int zone)
		{
			// Same key-to-column lookup as in the spreadsheet export; cols[0] is the column that
			// leads every table.
			Column[] cols = new Column[_taskParams.BaseLayerColumnsInReport.Length];
			for (int i = 0; i < _taskParams.BaseLayerColumnsInReport.Length; i++)
			{
				foreach (Column column in baseLayer.Columns)
				{
					if (column.Key.Equals(_taskParams.BaseLayerColumnsInReport[i]))
					{
						cols[i] = column;
						break;
					}
				}
			}

			// Wenn mehr als eine Spalte in der Tabelle erscheinen soll, diese auf mehrere Tabellen verteilen
			if (cols.Length > 1)
			{
				// Wieviele Spaten pro Sammeltabelle?
				int maxCols = Math.Min(4, cols.Length - 1);

				// Wieviele Tabellen
				int nTables = (int)Math.Ceiling((float)(cols.Length - 1) / (float)maxCols);

				// Example: 7 columns give maxCols = min(4, 6) = 4 and nTables = ceil(6/4) = 2;
				// table 0 shows columns 0 and 1..4, and table 1 shows columns 0, 5 and 6 with two
				// empty header cells.
				for (int nTable = 0; nTable < nTables; nTable++)
				{
					if (nTable > 0)
					{
						// The gap of 10 appears only between tables of the same zone, not before
						// the first one.
						report.AddGap(10);
					}
					// Rows are one header, one per base object and, for two or more objects, one
					// total row; every table has maxCols+1 columns even when its last chunk is
					// shorter.
					string[,] table = new String[zoneToBases[zone].Length > 1 ? zoneToBases[zone].Length + 2 : zoneToBases[zone].Length + 1, maxCols + 1];

					// liste holds the layer column index for each table column, and -1 marks
					// positions this table does not fill.
					int[] liste = new Int32[maxCols + 1];
					for (int i = 0; i < liste.Length; i++)
					{
						liste[i] = -1;
					}
					liste[0] = cols[0].Index;
					// 1 + min(remaining, maxCols) is the number of filled columns in this table,
					// including column 0; the same bound is used in each loop below.
					for (int i = 1; i < 1 + Math.Min(cols.Length - 1 - nTable * maxCols, maxCols); i++)
					{
						liste[i] = cols[nTable * maxCols + i].Index;
					}

					// Überschriften schreiben

					for (int i = 0; i < maxCols + 1; i++)
					{
						table[0, i] = String.Empty;
					}
					table[0, 0] = cols[0].Name;
					for (int i = 1; i < 1 + Math.Min(cols.Length - 1 - nTable * maxCols, maxCols); i++)
					{
						table[0, i] = cols[nTable * maxCols + i].Name;
					}

					// Equal widths in percent: with maxCols = 4 each column gets 20.
					float[] widths = new float[maxCols + 1];
					for (int i = 0; i < widths.Length; i++)
					{
						widths[i] = 100.0f / (maxCols + 1);
					}

					string[] fmtRow = new String[maxCols + 1];
					decimal[] sums = new Decimal[maxCols + 1];

					// Zeilen schreiben
					for (int r = 0; r < zoneToBases[zone].Length; r++)
					{
						int indexInLayer = baseLayer.GetObjectIndex(zoneToBases[zone][r]);
						for (int i = 0; i < 1 + Math.Min(cols.Length - 1 - nTable * maxCols, maxCols); i++)
						{
							// Cells show the layer's formatted value, while the totals add the raw
							// value, with DBNull skipped.
							fmtRow[i] = baseLayer.GetFormattedValue(indexInLayer, liste[i]);
							LayerColumnType colType = baseLayer.Columns[liste[i]].Type;
							if (colType == LayerColumnType.Integer || colType == LayerColumnType.Number)
							{
								object o = baseLayer.GetValue(indexInLayer, liste[i]);
								if (o != DBNull.Value)
								{
									sums[i] += System.Convert.ToDecimal(o);
								}
							}
						}
						for (int i = 0; i < fmtRow.Length; i++)
						{
							table[1 + r, i] = fmtRow[i];
						}
					}

					// Summenzeile generieren
					if (zoneToBases[zone].Length > 1)
					{
						// Non-numeric columns get an empty total cell, and the label below
						// overwrites the first cell's total.
						for (int i = 0; i < 1 + Math.Min(cols.Length - 1 - nTable * maxCols, maxCols); i++)
						{
							LayerColumnType colType = baseLayer.Columns[liste[i]].Type;
							if (colType == LayerColumnType.Integer || colType == LayerColumnType.Number)
							{
								if (baseLayer.Columns[liste[i]].ShowSeparator)
								{
									// Total formatting follows each column's separator and
									// decimal-place settings, the same way as in the spreadsheet
									// export.
									fmtRow[i] = String.Format("{0:n" + baseLayer.Columns[liste[i]].DecimalPlaces + "}", sums[i]);
								}
								else
								{
									fmtRow[i] = String.Format("{0:f" + baseLayer.Columns[liste[i]].DecimalPlaces + "}", sums[i]);
								}
							}
							else
							{
								fmtRow[i] = String.Empty;
							}
						}
						// nur bei mehr als einem Block
						fmtRow[0] = GuiManager.StringTable.Get("Task_CompositionList_Sumof") + " " + zoneToBases[zone].Length + " " + GuiManager.StringTable.Get("Task_CompositionList_Objects");
						for (int i = 0; i < fmtRow.Length; i++)
						{
							// The total row sits right after the data rows, at index Length + 1,
							// because row 0 holds the headers.
							table[zoneToBases[zone].Length + 1, i] = fmtRow[i];
						}
					}

					// Tabelle ausgeben
					if (zoneToBases[zone].Length > 0)
					{
						// Tables always use the full available width at the time of the call, so
						// later tables of the same zone are just as wide.
						report.AddTable(report.GetAvailableWidth(), ReportAlignment.Left, table, widths, null, true, true);
					}
				}
			}
			else
			{
				// Wenn nur eine Spalte in der Tabelle erscheinen soll
				int tableRows = zoneToBases[zone].Length > 1 ? zoneToBases[zone].Length + 1 : zoneToBases[zone].Length;
				// No header row here: N objects give N rows, plus one "Overall" row with no
				// numeric total when N is greater than 1.
				string[,] table = new String[tableRows, 1];

				string[] fmtRow = new String[1];

				// Zeilen
				for (int r = 0; r < zoneToBases[zone].Length; r++)
				{
					int indexInLayer = baseLayer.GetObjectIndex(zoneToBases[zone][r]);
					fmtRow[0] = baseLayer.GetFormattedValue(indexInLayer, cols[0].Index);
					table[r, 0] = fmtRow[0];
				}

				// Summenzeile generieren
				if (zoneToBases[zone].Length > 1)
				{
					fmtRow[0] = GuiManager.StringTable.Get("Task_CompositionList_Overall") + " " + zoneToBases[zone].Length + " " + GuiManager.StringTable.Get("Task_CompositionList_Objects");
					table[zoneToBases[zone].Length, 0] = fmtRow[0];
				}

				// Tabelle ausgeben
				if (zoneToBases[zone].Length != 0)
				{
                    // A single width of 1.0 is passed for the only column.
                    report.AddTable(report.GetAvailableWidth(), ReportAlignment.Left, table, new float[] { 1.0f }, null, true, true);
				}
			}
		}

		/// <summary>
		/// Builds a hidden layout with one full-page map that holds the base layer at position 0
		/// and the zones layer at position 1. It styles both layers inside a transaction and, on
		/// request, adds background maps whose metadata key names cities. The layout stays open in
		/// _virtualLayout for createLayoutReport, and a failure rolls the transaction back.
		/// </summary>
		private void createVirtualMap()
		{
			Project project = GuiComponentAccessor.Instance.RegioApplication.Project;
			Layer baseLayer = _taskParams.BaseLayer;
			Layer zonesLayer = _taskParams.ZonesLayer;

			// 20070411 Statusbar Fortschritt
			SymeLor.GeoMarketing.Shared.Progress loopProgress = null;

			try
			{
				// 20070411 Statusbar Fortschritt
				loopProgress = new SymeLor.GeoMarketing.Shared.Progress("Progress_CreateMapAndBookmarks", 0, this._zoneToBases.Length, 0, false);
				loopProgress.UseText = true;
				loopProgress.Text = GuiManager.StringTable.Get("Task_CompositionList_Progress_CreateMapAndBookmarks");
				loopProgress.Value = 0;
				GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStart(loopProgress);

				// Replaces any layout from an earlier run; that earlier one was closed by
				// createLayoutReport.
				this._virtualLayout = project.CreateVirtualLayout();
				this._virtualLayout.StartTransaction("");

				try
				{
                    // The section size and map rectangle here match the values createLayoutReport
                    // sets again before rendering.
                    _virtualLayout.GetFirstPage().Section.Size = new Size(WIDTH, HEIGHT);
                    Map mapElement = this._virtualLayout.GetFirstPage().AddMap(new RECTANGLE(0, HEIGHT - 1, WIDTH - 1, 0), null);
					mapElement.Pen = new RgPen(Color.Black);
					// These insert positions are what the legend and the overview map rely on when
					// they take MapLayers[0] and [1].
					MapLayer layerPageHandleMap = mapElement.ElementRoot.InsertLayer(baseLayer, 0);
					MapLayer layerZonenHandleMap = mapElement.ElementRoot.InsertLayer(zonesLayer, 1);
					// Fits the view to the zones layer only, so base objects outside all zones may
					// be cut off.
					mapElement.FitInMapLayers(new string[] { layerZonenHandleMap.Key });

					layerZonenHandleMap.LabelColumns = new string[] { zonesLayer.IdColumn.Key };
					layerPageHandleMap.LabelColumns = new string[] { baseLayer.IdColumn.Key };
					// Id labels are configured for both layers but switched off by default; the
					// cut-out maps switch them on per object.
					layerPageHandleMap.SetLabelsVisible(-3, false);

					if (baseLayer.Type == LayerType.Polygon)
					{
						RgPen sesPen = new RgPen(Color.FromArgb(255, 146, 133, 128));
						sesPen.Size = 0.1f;
						layerPageHandleMap.Presentations.Individual.SetPen(-3, sesPen, AttributeUpdateType.Create);
						layerPageHandleMap.Presentations.Individual.SetBrush(-3, new RgBrush(Color.Transparent));
						// Polygon base layers get thin grey outlines with a transparent fill;
						// point base layers get a small grey symbol and no labels.
						layerPageHandleMap.HasConstantPens = true;
						layerPageHandleMap.SetLabelVisibility(-3, LabelVisibility.ExtraLikePalette);
					}
					else
					{
						RgSymbol sesSymbol = RgSymbol.CreateDefault();
						sesSymbol.Size = 0.5f;
						sesSymbol.Color = Color.FromArgb(255, 146, 133, 128);
						layerPageHandleMap.Presentations.Individual.SetSymbol(-3, sesSymbol, AttributeUpdateType.Create);
						layerPageHandleMap.HasConstantSymbols = true;
						layerPageHandleMap.SetLabelVisibility(-3, LabelVisibility.None);
					}

					RgPen hmapPen = new RgPen(Color.FromArgb(128, 0, 0, 0));
					hmapPen[0].DashStyle = PenDashStyle.Solid;
					hmapPen.Size = 0.1f;
					layerZonenHandleMap.Presentations.Individual.SetPen(-3, hmapPen, AttributeUpdateType.Create);

					ReportSettings reportSettings = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings();
					RgBrush hmapBrush = new RgBrush(Color.FromArgb(50, reportSettings.ChartColor1));
					// With OnlySelected, all zones are made transparent first and only the covered
					// zones get the tinted brush; otherwise every zone gets it.
					if (_taskParams.OnlySelected)
					{
						RgBrush transparent = new RgBrush(Color.Transparent);
						layerZonenHandleMap.Presentations.Individual.SetBrush(-3, transparent);
						for (int zone = 0; zone < _zoneIndices.Length; zone++)
						{
							layerZonenHandleMap.Presentations.Individual.SetBrush(zonesLayer.GetObjectKey(_zoneIndices[zone]), hmapBrush);
						}
					}
					else
					{
						layerZonenHandleMap.Presentations.Individual.SetBrush(-3, hmapBrush);
					}

					layerZonenHandleMap.SetLabelsVisible(-3, false);
					layerZonenHandleMap.SetLabelVisibility(-3, LabelVisibility.ExtraLikePalette);
					layerZonenHandleMap.HasConstantPens = true;

					// Refits the whole map after styling, which replaces the fit to the zones
					// layer made above.
					this._virtualLayout.AllMaps[0].FitInMap();

					if (_taskParams.UseCityPoints)
					{
						List<string> metadata = new List<string>();
						// Collects the "LayerCountry" metadata of each layer's BaseLayer, up to
						// two values, possibly the same value twice.
						if (baseLayer.BaseLayer.Metadata.ContainsKey("LayerCountry"))
						{
							metadata.Add(baseLayer.BaseLayer.Metadata["LayerCountry"]);
						}
						if (zonesLayer.BaseLayer.Metadata.ContainsKey("LayerCountry"))
						{
							metadata.Add(zonesLayer.BaseLayer.Metadata["LayerCountry"]);
						}
						if (metadata.Count > 0)
						{
							foreach (BackgroundProject bgProject in GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects)
							{
								foreach (BackgroundMap bgMap in bgProject.BackgroundMaps)
								{
									// A background map is added when its metadata key contains
									// "<country> cities" for either collected country.
									if (bgMap.MetadataKey.Contains(metadata[0] + " cities") ||
										(metadata.Count > 1 && bgMap.MetadataKey.Contains(metadata[1] + " cities")))
									{
										mapElement.InsertSorted(bgMap);
									}
								}
							}
						}
						else
						{
							// Without country metadata, every background map whose key contains
							// "cities" is added.
							foreach (BackgroundProject bgProject in GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects)
							{
								foreach (BackgroundMap bgMap in bgProject.BackgroundMaps)
								{
									if (bgMap.MetadataKey.Contains("cities"))
									{
										mapElement.InsertSorted(bgMap);
									}
								}
							}
						}
						// Set whenever city points are requested, even when no background map
						// matched.
						mapElement.BackgroundScaleFactor = 0.5f;
					}
					// Committed only after all styling and background maps are in place; any
					// exception above rolls everything back and rethrows.
					this._virtualLayout.CommitTransaction();
				}
				catch
				{
					this._virtualLayout.RollbackTransaction();
					throw;
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				if (loopProgress != null)
				{
					GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressReset(loopProgress);
				}
			}
		}

		/// <summary>
		/// Queries, zone by zone, the keys of the base objects overlapping that single zone, and
		/// stores them at the same position as the zone in _zoneIndices. After each zone it steps
		/// the progress and checks for cancel, and the progress is reset whether the loop completes
		/// or not.
		/// </summary>
		private void createZoneBasesList()
		{
			Layer baseLayer = _taskParams.BaseLayer;
			Layer zonesLayer = _taskParams.ZonesLayer;

			SymeLor.GeoMarketing.Shared.Progress loopProgress = null;
			try
			{
				// Fortschrittsbalken initialisieren
				loopProgress = new SymeLor.GeoMarketing.Shared.Progress("Progress_CreateZonesBaseList", 0, _zoneIndices.Length, 0, false);
				loopProgress.UseText = true;
				loopProgress.Text = GuiManager.StringTable.Get("Task_CompositionList_Progress_CreateZonesBaseList");
				loopProgress.Value = 0;
				GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStart(loopProgress);

				// Gibt die alle Blöcke (bases) an, die in der jeweiligen
				// Zone (zone) enthalten sind.
				this._zoneToBases = new int[_zoneIndices.Length][];
				// An empty result for a zone is kept as a zero-length entry, and later phases
				// treat it as a zone without a table or totals.
				for (int zone = 0; zone < _zoneIndices.Length; zone++)
				{
					// Passes only this zone's key, so each result belongs to exactly one zone; a
					// base object overlapping two zones appears in both lists.
					this._zoneToBases[zone] = baseLayer.GetOverlappedObjectKeys(zonesLayer, new int[] { zonesLayer.GetObjectKey(_zoneIndices[zone]) }, false);
					GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(loopProgress);

					// Abfrage, ob auf den Button Cancel geklickt wurde
					if (loopProgress.Cancelled)
					{
						// Cancelling leaves _zoneToBases partly filled, and go then skips the
						// remaining phases through its catch.
						throw new TransactionCancelledException();
					}
					loopProgress.Value++;
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				if (loopProgress != null)
				{
					GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressReset(loopProgress);
				}
			}
		}
		#endregion

		#region GUI Event Handling

		/// <summary>
		/// Called by the dialog on OK; _instance has already been set by Start.
		/// </summary>
		private static bool Handle_frmTask_OkClicked(TaskParams taskParams)
		{
			return _instance.go(taskParams);
		}

		#endregion

        /// <summary>
        /// Writes the list as an XML spreadsheet workbook by hand. The file has document
        /// properties, two styles (Default and the bold "1"), and one worksheet with a caption row
        /// and a blank row. Each zone then gets a bold id row, a header row of column names, one
        /// row per base object, an optional total row and two blank rows. The writer is closed on
        /// both success and failure.
        /// </summary>
        private static void exportCompositionListToWorksheet(SymeLor.GeoMarketing.Shared.Progress progress, string filePath, Column[] baseLayerColumns, Layer zonesLayer, Layer baseLayer, int[][] zoneToBases, int[] zoneIndices)
		{
			XmlTextWriter xmlTextWriter = null;
			try
			{
				// Create text writer
				xmlTextWriter = new XmlTextWriter(filePath, Encoding.UTF8);
				xmlTextWriter.Formatting = Formatting.Indented;

				// Write worksheet XML
				xmlTextWriter.WriteStartDocument();
				// The processing instruction and the office spreadsheet namespaces are what mark
				// the file as a spreadsheet rather than plain XML.
				xmlTextWriter.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
				xmlTextWriter.WriteStartElement("Workbook", "urn:schemas-microsoft-com:office:spreadsheet");
				xmlTextWriter.WriteAttributeString("xmlns", "o", null, "urn:schemas-microsoft-com:office:office");
				xmlTextWriter.WriteAttributeString("xmlns", "x", null, "urn:schemas-microsoft-com:office:excel");
				xmlTextWriter.WriteAttributeString("xmlns", "ss", null, "urn:schemas-microsoft-com:office:spreadsheet");
				xmlTextWriter.WriteAttributeString("xmlns", "html", null, "http://www.w3.org/TR/REC-html40");

				// Write document properties
				xmlTextWriter.WriteStartElement("DocumentProperties", "urn:schemas-microsoft-com:office:office");
				xmlTextWriter.WriteElementString("Author", Environment.UserName);
				xmlTextWriter.WriteElementString("Created", DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture) + "Z");
				xmlTextWriter.WriteEndElement();

				// Write excel workbook
				xmlTextWriter.WriteStartElement("ExcelWorkbook", "urn:schemas-microsoft-com:office:excel");
				xmlTextWriter.WriteElementString("WindowHeight", "13170");
				xmlTextWriter.WriteElementString("WindowWidth", "17580");
				xmlTextWriter.WriteElementString("WindowTopX", "120");
				xmlTextWriter.WriteElementString("WindowTopY", "60");
				xmlTextWriter.WriteElementString("ProtectStructure", "False");
				xmlTextWriter.WriteElementString("ProtectWindows", "False");
				xmlTextWriter.WriteEndElement();

				// Write styles
				xmlTextWriter.WriteStartElement("Styles");

				// Default style
				xmlTextWriter.WriteStartElement("Style");
				// The Default style carries bottom vertical alignment and empty child elements for
				// the other style parts.
				xmlTextWriter.WriteAttributeString("ss", "ID", null, "Default");
				xmlTextWriter.WriteAttributeString("ss", "Name", null, "Normal");
				xmlTextWriter.WriteStartElement("Alignment");
				xmlTextWriter.WriteAttributeString("ss", "Vertical", null, "Bottom");
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteElementString("Borders", null);
				xmlTextWriter.WriteElementString("Font", null);
				xmlTextWriter.WriteElementString("Interior", null);
				xmlTextWriter.WriteElementString("NumberFormat", null);
				xmlTextWriter.WriteElementString("Protection", null);
				xmlTextWriter.WriteEndElement(); //Style

				// Bold style
				xmlTextWriter.WriteStartElement("Style");
				// Style ID "1" is the only bold style; cells refer to it through ss:StyleID.
				xmlTextWriter.WriteAttributeString("ss", "ID", null, "1");
				xmlTextWriter.WriteStartElement("Font");
				xmlTextWriter.WriteAttributeString("ss", "Bold", null, "1");
				xmlTextWriter.WriteEndElement(); //Font
				xmlTextWriter.WriteEndElement(); //Style
				xmlTextWriter.WriteEndElement(); //Styles

				// Write 1st worksheet start tag
				xmlTextWriter.WriteStartElement("Worksheet");
				string worksheetName = GuiManager.StringTable.Get("Task_CompositionList_ExcelTableName");
				// Names longer than 8 characters are cut to their first 8.
				if (worksheetName.Length > 8)
				{
					// Worksheet name cannot be longer than 8 chars
					worksheetName = worksheetName.Substring(0, 8);
				}
				xmlTextWriter.WriteAttributeString("ss", "Name", null, worksheetName);

				// Write Table
				xmlTextWriter.WriteStartElement("Table");
				// The caption row and the blank row after it come before the first zone block.
				xmlTextWriter.WriteAttributeString("x", "FullColumns", null, "1");
				xmlTextWriter.WriteAttributeString("x", "FullRows", null, "1");
				xmlTextWriter.WriteAttributeString("ss", "DefaultColumnWidth", null, "60");

				// Write headline
				xmlTextWriter.WriteStartElement("Row");
				xmlTextWriter.WriteStartElement("Cell");
				xmlTextWriter.WriteAttributeString("ss", "StyleID", null, "1");
				xmlTextWriter.WriteStartElement("Data");
				string caption = GuiManager.StringTable.Get("Task_CompositionList_ExcelCaption");
				xmlTextWriter.WriteAttributeString("ss", "Type", null, "String");
				xmlTextWriter.WriteValue(caption);
				xmlTextWriter.WriteEndElement(); //Data
				xmlTextWriter.WriteEndElement(); //Cell
				xmlTextWriter.WriteEndElement(); //Row

				// Write empty line
				xmlTextWriter.WriteStartElement("Row");
				xmlTextWriter.WriteEndElement();

				// Write zone bases to file
				for (int zone = 0; zone < zoneToBases.Length; zone++)
				{
					// Progressstatus verlängern
					GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);
					
					// As in the other loops, the step is raised before the cancel check, and the
					// progress maximum set by the caller equals the number of zones.
					if (progress.Cancelled)
					{
						throw new TransactionCancelledException();
					}

                    progress.Value++;

					// Write zones
					xmlTextWriter.WriteStartElement("Row");
					xmlTextWriter.WriteStartElement("Cell");
					xmlTextWriter.WriteAttributeString("ss", "StyleID", null, "1");
					xmlTextWriter.WriteStartElement("Data");
					xmlTextWriter.WriteAttributeString("ss", "Type", null, "String");
					// The zone id is written as a bold string cell using the zones layer's id
					// column.
					xmlTextWriter.WriteValue(zonesLayer.GetFormattedValue(zoneIndices[zone], zonesLayer.IdColumnIndex));
					xmlTextWriter.WriteEndElement(); //Data
					xmlTextWriter.WriteEndElement(); //Cell
					xmlTextWriter.WriteEndElement(); //Row

					// Write headline
					xmlTextWriter.WriteStartElement("Row");

					// Immer den Zonenwert innerhalb der Liste anzeigen lassen
					for (int i = 0; i < baseLayerColumns.Length; i++)
					{
						// The header row repeats the configured column names for every zone.
						xmlTextWriter.WriteStartElement("Cell");
						xmlTextWriter.WriteStartElement("Data");
						xmlTextWriter.WriteAttributeString("ss", "Type", null, "String");
						xmlTextWriter.WriteValue(baseLayerColumns[i].Name);
						xmlTextWriter.WriteEndElement(); //Data
						xmlTextWriter.WriteEndElement(); //Cell
					}
					xmlTextWriter.WriteEndElement(); //Row

					// buffer is used only for the total row, and sums collects decimal totals of
					// non-null numeric values per column.
					object[] buffer = new Object[baseLayerColumns.Length];

					decimal[] sums = new Decimal[baseLayerColumns.Length];

					for (int r = 0; r < zoneToBases[zone].Length; r++)
					{
						xmlTextWriter.WriteStartElement("Row");
						for (int i = 0; i < baseLayerColumns.Length; i++)
						{
							xmlTextWriter.WriteStartElement("Cell");
							// Number and Integer columns write numeric cells from raw values and
							// add them to the totals. Other types write the formatted string. A
							// DBNull or null value leaves an empty Cell element.
							switch (baseLayerColumns[i].Type)
							{
								case LayerColumnType.Number:
									object o = baseLayer.GetValue(baseLayer.GetObjectIndex(zoneToBases[zone][r]), baseLayerColumns[i].Index);
									if (o != DBNull.Value)
									{
										sums[i] += Convert.ToDecimal(o);
										xmlTextWriter.WriteStartElement("Data");
										xmlTextWriter.WriteAttributeString("ss", "Type", null, "Number");
										// Number values are cast to double and Integer values to
										// int, so the cell holds the raw value, not the layer's
										// formatted text.
										xmlTextWriter.WriteValue((double)o);
										xmlTextWriter.WriteEndElement(); //Data
									}
									break;
								case LayerColumnType.Integer:
									object value = baseLayer.GetValue(baseLayer.GetObjectIndex(zoneToBases[zone][r]), baseLayerColumns[i].Index);
									if (value != DBNull.Value)
									{
										sums[i] += Convert.ToDecimal(value);
										xmlTextWriter.WriteStartElement("Data");
										xmlTextWriter.WriteAttributeString("ss", "Type", null, "Number");
										xmlTextWriter.WriteValue((int)value);
										xmlTextWriter.WriteEndElement(); //Data
									}
									break;
								default:
									buffer[i] = string.Empty;
									string formattedValue = baseLayer.GetFormattedValue(baseLayer.GetObjectIndex(zoneToBases[zone][r]), baseLayerColumns[i].Index);
									if (formattedValue != null)
									{
										xmlTextWriter.WriteStartElement("Data");
										xmlTextWriter.WriteAttributeString("ss", "Type", null, "String");
										xmlTextWriter.WriteValue(formattedValue);
										xmlTextWriter.WriteEndElement(); //Data
									}
									break;
							}
							xmlTextWriter.WriteEndElement(); //Cell
						}
						xmlTextWriter.WriteEndElement(); //Row
					}

					// Write row with totals
					if (zoneToBases[zone].Length > 1)
					{
						for (int r = 0; r < baseLayerColumns.Length; r++)
						{
							// Integerspalten in Summen mit aufnehmen
							if (baseLayerColumns[r].Type == LayerColumnType.Integer || baseLayerColumns[r].Type == LayerColumnType.Number)
							{
								// Numeric totals are rounded to the column's decimal places;
								// non-numeric columns are marked DBNull so they come out as empty
								// strings.
								buffer[r] = Math.Round((double)sums[r], baseLayerColumns[r].DecimalPlaces);
							}
							else
							{
								buffer[r] = DBNull.Value;
							}
						}

						// The label replaces the first column's total, as in the other total rows.
						if (buffer.Length == 1)
						{
							buffer[0] = GuiManager.StringTable.Get("Task_CompositionList_Overall") + " " + zoneToBases[zone].Length + " " + GuiManager.StringTable.Get("Task_CompositionList_Objects");
						}
						else
						{
							buffer[0] = GuiManager.StringTable.Get("Task_CompositionList_Sumof") + " " + zoneToBases[zone].Length + " " + GuiManager.StringTable.Get("Task_CompositionList_Objects");
						}
						xmlTextWriter.WriteStartElement("Row");
						for (int i = 0; i < buffer.Length; i++)
						{
							xmlTextWriter.WriteStartElement("Cell");
							xmlTextWriter.WriteStartElement("Data");
							// Strings are typed as String and rounded doubles as Number; DBNull
							// entries become empty String cells, so every column has a Data
							// element.
							if (buffer[i] != DBNull.Value)
							{
								if (buffer[i] is string)
								{
									xmlTextWriter.WriteAttributeString("ss", "Type", null, "String");
									xmlTextWriter.WriteValue(buffer[i]);
								}
								else
								{
									xmlTextWriter.WriteAttributeString("ss", "Type", null, "Number");
									xmlTextWriter.WriteValue(buffer[i]);
								}
							}
							else
							{
								xmlTextWriter.WriteAttributeString("ss", "Type", null, "String");
								xmlTextWriter.WriteValue("");
							}
							xmlTextWriter.WriteEndElement(); //Data
							xmlTextWriter.WriteEndElement(); //Cell
						}	
						xmlTextWriter.WriteEndElement(); //Row
					}

					// Write two empty rows
					xmlTextWriter.WriteStartElement("Row");
					// Two empty rows separate zone blocks.
					xmlTextWriter.WriteEndElement();

					xmlTextWriter.WriteStartElement("Row");
					xmlTextWriter.WriteEndElement();
				}

				xmlTextWriter.WriteEndElement(); //Table

				// Page settings
				xmlTextWriter.WriteStartElement("WorksheetOptions", "urn:schemas-microsoft-com:office:excel");
				xmlTextWriter.WriteStartElement("PageSetup");
				xmlTextWriter.WriteStartElement("Header");
				// Header, footer and page margins are written as fixed values for every export.
				xmlTextWriter.WriteAttributeString("x", "Margin", null, "0.4921259845");
				xmlTextWriter.WriteEndElement(); //Header
				xmlTextWriter.WriteStartElement("Footer");
				xmlTextWriter.WriteAttributeString("x", "Margin", null, "0.4921259845");
				xmlTextWriter.WriteEndElement(); //Footer
				xmlTextWriter.WriteStartElement("PageMargins");
				xmlTextWriter.WriteAttributeString("x", "Bottom", null, "0.984251969");
				xmlTextWriter.WriteAttributeString("x", "Left", null, "0.78740157499999996");
				xmlTextWriter.WriteAttributeString("x", "Right", null, "0.78740157499999996");
				xmlTextWriter.WriteAttributeString("x", "Top", null, "0.984251969");
				xmlTextWriter.WriteEndElement(); //PageMargins
				xmlTextWriter.WriteEndElement(); //PageSetup

				// An empty Selected element marks this worksheet as selected, and the pane
				// settings put the active cell at row 1, column 1.
				xmlTextWriter.WriteElementString("Selected", null);
				xmlTextWriter.WriteStartElement("Panes");
				xmlTextWriter.WriteStartElement("Pane");
				xmlTextWriter.WriteElementString("Number", "1");
				xmlTextWriter.WriteElementString("ActiveRow", "1");
				xmlTextWriter.WriteElementString("ActiveCol", "1");
				xmlTextWriter.WriteEndElement(); //Pane
				xmlTextWriter.WriteEndElement(); //Panes
				xmlTextWriter.WriteElementString("ProtectObjects", "False");
				xmlTextWriter.WriteElementString("ProtectScenarios", "False");
				xmlTextWriter.WriteEndElement(); //WorksheetOptions
				xmlTextWriter.WriteEndElement(); //Worksheet
				xmlTextWriter.WriteEndElement(); //Workbook

				// Flush and Close finish the file on success; the catch closes it on failure and
				// rethrows, so go can show the IOException message.
				xmlTextWriter.Flush();
				xmlTextWriter.Close();
			}
			catch
			{
				if (xmlTextWriter != null)
				{
					xmlTextWriter.Close();
				}
				throw;
			}
		}
	}
}
