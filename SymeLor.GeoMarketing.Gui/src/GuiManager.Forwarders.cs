using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.RegioControls;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Members the context menus, the component accessor and the project commands call on the
	/// GuiManager: the object key that format commands pass, hyperlinks, the open project
	/// errors, and calls handed on to the toolbar and the status bar.
	/// </summary>
	internal partial class GuiManager
	{
		/// <summary>
		/// Format commands go to the selected objects of a layer (key -2); when nothing is
		/// selected the user is asked whether they go to all objects (-3) or nowhere (-1).
		/// </summary>
		internal int GetAssignIndex(Layer layer)
		{
			int[] keys = layer.SelectedKeys;
			return GuiMessages.RequestAssignKey(keys != null && keys.Length > 0);
		}

		internal void StartHyperlink(string hyperlink)
		{
			if (string.IsNullOrEmpty(hyperlink))
				return;
			System.Diagnostics.Process.Start(hyperlink);
		}

		internal string CreateNameForNewLayout()
		{
			return _Application.Project.GetUniqueResourceName(GuiStrings.DefaultLayoutName, ProjectResourceType.Layout);
		}

		/// <summary>
		/// A new layer is named after its type (a segmented polygon layer as a region layer),
		/// made unique among the project's layers.
		/// </summary>
		internal static string CreateNameForNewLayer(LayerType layerType, bool isSegmented)
		{
			string name;
			switch (layerType)
			{
				case LayerType.Polygon:
					name = isSegmented ? GuiStrings.DefaultNewLayerName_Region : GuiStrings.DefaultNewLayerName_Area;
					break;
				case LayerType.Line:
					name = GuiStrings.DefaultNewLayerName_Line;
					break;
				case LayerType.Point:
					name = GuiStrings.DefaultNewLayerName_Point;
					break;
				default:
					name = GuiStrings.DefaultNewLayerName_Object;
					break;
			}
			return RegioApplication.Project.GetUniqueResourceName(name, ProjectResourceType.Layer);
		}

		/// <summary>
		/// A progress shows its own text when it asks for it, otherwise the string table text
		/// under its ID, formatted with its arguments.
		/// </summary>
		internal static string CreateProgressText(Progress prg)
		{
			if (prg.UseText)
				return prg.Text;
			object[] args = prg.FormatArgs as object[];
			return args == null ? StringTable.Get(prg.ID) : StringTable.Get(prg.ID, args);
		}

		/// <summary>
		/// Progresses with several levels are shown in a progress window of their own, which
		/// follows the progress events until the progress is reset.
		/// </summary>
		internal void ShowProgressDialog(Form owner, Progress prg)
		{
			frmProgress dlg = new frmProgress(this, prg);
			dlg.Show(owner);
		}

		/// <summary>
		/// Copies a layout through a layout stream without its layers, so the copy shows the same
		/// layers; the import gives the copy a name of its own. The copy is opened.
		/// </summary>
		private void DuplicateLayout(string layoutKey)
		{
			Layout layout = (Layout)_Application.Project.GetResource(layoutKey);
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
			{
				if (!_Application.Project.ExportLayout(layout, ms, false, false, layout.Name))
					return;
				ms.Position = 0;
				Layout copy = _Application.Project.ImportLayout(ms, null);
				SetResourceVisible(copy, true);
			}
		}

		/// <summary>
		/// Closes the active document (a layout or layer table); other windows are closed as
		/// forms.
		/// </summary>
		internal void mcFileCloseDocument()
		{
			ProjectResource resource = GetActiveResource();
			if (resource != null)
				CloseResource(resource);
			else if (_mainForm.ActiveMdiChild != null)
				_mainForm.ActiveMdiChild.Close();
		}

		internal void mcFileRecentProject(string projectPath)
		{
			OpenProject(projectPath);
		}

		internal void CloseApplicationMenu()
		{
			_Toolbar.CloseApplicationMenu();
		}

		internal void UpdatePendingLinks(int count)
		{
			_Toolbar.UpdatePendingLinks(count);
		}

		internal void ShowStatus(string text)
		{
			_StatusBar.ShowStatus(text);
		}

		/// <summary>
		/// The status panel shows the statistics of the selected numeric cells of the active layer
		/// table or, without such cells, how many of the layer's objects are selected; without an
		/// active layer table it is cleared.
		/// </summary>
		internal void ShowLayerStatusInStatusbar()
		{
			LayerTableControl ltc = GetActiveLayerTableControl();
			if (ltc == null)
			{
				_StatusBar.ShowStatus("");
				return;
			}
			string text = ltc.GetStatusbarText_Statistics();
			if (text == "")
			{
				int[] keys = ltc.Layer.SelectedKeys;
				text = StringTable.Get("Statusbar_X_Of_Y_ObjectsSelected", keys == null ? 0 : keys.Length, ltc.Layer.ObjectCount);
			}
			_StatusBar.ShowStatus(text);
		}

		/// <summary>
		/// Shows a geo position (microdegrees) in the mouse position panel, in the coordinate
		/// style of the settings, each axis with its hemisphere.
		/// </summary>
		internal void ShowGeoPositionInStatusbar(System.Drawing.Point geoPoint)
		{
			CoordinateDisplayStyle style = RegioApplication.Settings.CoordinateDisplayStyle;
			string lon = FormatGeoCoordinate(geoPoint.X / 1000000.0, style) + " " + (geoPoint.X < 0 ? GuiStrings.StatusBar_GeoPos_West : GuiStrings.StatusBar_GeoPos_East);
			string lat = FormatGeoCoordinate(geoPoint.Y / 1000000.0, style) + " " + (geoPoint.Y < 0 ? GuiStrings.StatusBar_GeoPos_South : GuiStrings.StatusBar_GeoPos_North);
			_StatusBar.ShowMousePosition(lon + "  " + lat);
		}

		private static string FormatGeoCoordinate(double degrees, CoordinateDisplayStyle style)
		{
			double value = Math.Abs(degrees);
			int deg = (int)value;
			double minutes = (value - deg) * 60.0;
			switch (style)
			{
				case CoordinateDisplayStyle.DegreesMinutes:
					return deg + "\u00b0 " + minutes.ToString("00.000") + "'";
				case CoordinateDisplayStyle.DegreesMinutesSeconds:
					int min = (int)minutes;
					return deg + "\u00b0 " + min.ToString("00") + "' " + ((minutes - min) * 60.0).ToString("00.0") + "\"";
				case CoordinateDisplayStyle.Decimal:
					return value.ToString("0.000000");
				default:
					return value.ToString("0.00000") + "\u00b0";
			}
		}

		private void Handle_restoreWorkspaceTimer_Tick(object sender, EventArgs e)
		{
			_restoreWorkspaceTimer.Stop();
			_restoreWorkspaceTimer.Dispose();
			_restoreWorkspaceTimer = null;

			WorkspaceItem[] workspace = _workspaceToRestore;
			WorkspaceRestoredAfterMdiChildClosedDelegate wsRestoredDelegate = _wsRestoredDelegate;
			_closingMdiChildForm = null;
			_workspaceToRestore = null;
			_wsRestoredDelegate = null;

			if (workspace != null)
				this.Workspace = workspace;
			if (wsRestoredDelegate != null)
				wsRestoredDelegate();
		}

		/// <summary>
		/// Reasons that have a message of their own (Msg_ and the reason's name) show it; any
		/// other reason shows that the project cannot be opened.
		/// </summary>
		private void HandleOpenProjectException(string projectFileName, RegioApplicationException e)
		{
			switch (e.Reason)
			{
				case ExceptionReason.BadProjectFileFormat:
				case ExceptionReason.ProjectFileVersionTooHigh:
				case ExceptionReason.ProjectFileVersionTooLow:
				case ExceptionReason.ProjectFileReadOnly:
				case ExceptionReason.ProjectFileInsufficientAccessRights:
				case ExceptionReason.ProjectFileSharingViolation:
					GuiMessages.ShowError(StringTable.Get("Msg_" + e.Reason, projectFileName), RegioApplication.Name);
					break;
				default:
					GuiMessages.ShowError(StringTable.Get("Msg_CannotOpenProject", projectFileName), RegioApplication.Name);
					break;
			}
		}

		/// <summary>
		/// Opens the resources (layers, layouts) with the given keys in their windows; a layout
		/// opens on the page it showed when last closed.
		/// </summary>
		internal void mcFileOpenResources(string[] resourceKeys)
		{
			foreach (string key in resourceKeys)
			{
				ProjectResource resource = _Application.Project.GetResource(key);
				if (resource != null)
					_mainForm.SetResourceVisible(resource, true, null, false, true);
			}
		}

		private void HandleException_ExportLayerAsTemplate(Exception ex)
		{
			GuiMessages.ShowError(StringTable.Get("ErrMsg_ExportLayerAsTemplate", ex.Message));
		}

		/// <summary>
		/// Shows position (left, top) and size of the selected layout elements in millimetres, or
		/// nothing when no element is selected.
		/// </summary>
		private void ShowPosAndSizeOfSelectedInStatusBar(LayoutControl lc)
		{
			Page page = lc.ActivePage;
			if (page == null || lc.SelectedObjectKeys == null || lc.SelectedObjectKeys.Count == 0)
			{
				_StatusBar.ShowExtent("", false);
				return;
			}
			int left = int.MaxValue, top = int.MinValue, right = int.MinValue, bottom = int.MaxValue;
			foreach (int key in lc.SelectedObjectKeys)
			{
				LayoutElement element = page.SearchElement(key);
				if (element == null)
					continue;
				left = Math.Min(left, element.Rectangle.Left);
				right = Math.Max(right, element.Rectangle.Left + element.Rectangle.AbsWidth);
				top = Math.Max(top, element.Rectangle.Top);
				bottom = Math.Min(bottom, element.Rectangle.Top - element.Rectangle.AbsHeight);
			}
			if (left == int.MaxValue)
			{
				_StatusBar.ShowExtent("", false);
				return;
			}
			// Layout units are thousandths of a millimetre; the top is measured from the upper
			// edge of the section.
			_StatusBar.ShowExtent(Tools.NumberToString(left / 1000f, 2) + " / " + Tools.NumberToString((page.Section.Height - top) / 1000f, 2) + "  "
				+ Tools.NumberToString((right - left) / 1000f, 2) + " x " + Tools.NumberToString((top - bottom) / 1000f, 2) + " mm", false);
		}

		/// <summary>
		/// The help worker opens the help topic it is given (null: the contents).
		/// </summary>
		private void Handle_HelpBackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			SymeLor.GeoMarketing.Shared.HelpManager.Instance.ShowHelp(null, e.Argument as string);
		}

		/// <summary>
		/// Lets the user choose the label columns of the active work layer.
		/// </summary>
		private void showLabelColumnsDefiner()
		{
			Map map = GetActiveMap();
			if (map == null || map.WorkLayer == null)
				return;
			MapLayer mapLayer = map.WorkLayer;
			Column[] columns = new Column[mapLayer.Layer.Columns.Count];
			for (int i = 0; i < columns.Length; i++)
				columns[i] = mapLayer.Layer.Columns[i];
			using (frmLabelColumns dlg = new frmLabelColumns())
			{
				dlg.AvailableColumns = columns;
				dlg.LabelColumnKeys = mapLayer.LabelColumns;
				if (dlg.ShowDialog(_mainForm) != DialogResult.OK)
					return;
				map.Layout.StartTransaction("TA_MapLayer_LabelColumns");
				try
				{
					mapLayer.LabelColumns = dlg.LabelColumnKeys;
				}
				finally
				{
					map.Layout.CommitTransaction();
				}
			}
		}

		#region Layout element settings and table cells (layout context menu)

		private void ShowLayoutElementSettings(LayoutElement element, Gui.Presentations.TabPath path)
		{
			LayoutControl layoutControl = GetActiveLayoutControl();
			if (layoutControl == null)
				return;
			layoutControl.SelectAllElements(false);
			layoutControl.SelectElement(element.Key, true);
			SetDockableComponentVisible(DockableComponent.Presentation, true);
			ActivateDockableComponent(DockableComponent.Presentation);
			_mainForm.PresentationsControl.SetActivePath(path);
		}

		internal void ShowLegendSettings(MapLegendElement element)
		{
			ShowLayoutElementSettings(element, Gui.Presentations.TabPath.LayoutLegendSettings);
		}

		internal void ShowTableSettings(TableElement element)
		{
			ShowLayoutElementSettings(element, Gui.Presentations.TabPath.LayoutTableSettings);
		}

		internal void ShowChartSettings(ChartElement element)
		{
			ShowLayoutElementSettings(element, Gui.Presentations.TabPath.LayoutChart);
		}

		/// <summary>
		/// Runs a change of a layout table at the cell under a layout point (row and column of
		/// that cell) as one transaction; a point outside the cells changes nothing.
		/// </summary>
		private void ChangeTableAtPoint(TableElement table, System.Drawing.Point layoutPoint, string transaction, Action<int, int> change)
		{
			LayoutControl layoutControl = GetActiveLayoutControl();
			int row, column;
			if (layoutControl == null || layoutControl.ActivePage == null || !table.GetCell(layoutControl.ActivePage, layoutPoint, out row, out column))
				return;
			layoutControl.ApiLayout.StartTransaction(transaction);
			try
			{
				change(row, column);
			}
			finally
			{
				layoutControl.ApiLayout.CommitTransaction();
			}
		}

		internal void DeleteTableRow(TableElement table, System.Drawing.Point layoutPoint)
		{
			ChangeTableAtPoint(table, layoutPoint, "TA_Table_DeleteRow", (row, column) => table.DeleteRow(row));
		}

		internal void DeleteTableColumn(TableElement table, System.Drawing.Point layoutPoint)
		{
			ChangeTableAtPoint(table, layoutPoint, "TA_Table_DeleteColumn", (row, column) => table.DeleteColumn(column));
		}

		internal void InsertTableRow(TableElement table, System.Drawing.Point layoutPoint, bool after)
		{
			ChangeTableAtPoint(table, layoutPoint, "TA_Table_InsertRow", (row, column) => table.InsertEmptyRow(after ? row + 1 : row));
		}

		internal void InsertTableColumn(TableElement table, System.Drawing.Point layoutPoint, bool after)
		{
			ChangeTableAtPoint(table, layoutPoint, "TA_Table_InsertColumn", (row, column) => table.InsertEmptyColumn(after ? column + 1 : column));
		}

		/// <summary>
		/// Formats the selected cells of the selected layout table (all cells when none are
		/// selected) with the cell format dialog.
		/// </summary>
		internal void FormatTableCells()
		{
			LayoutControl layoutControl = GetActiveLayoutControl();
			if (layoutControl == null || layoutControl.ActivePage == null)
				return;
			TableElement table = null;
			foreach (int key in layoutControl.SelectedObjectKeys)
			{
				table = layoutControl.ActivePage.SearchElement(key) as TableElement;
				if (table != null)
					break;
			}
			if (table == null)
				return;
			TableArea[] areas = table.GetSelectedTableAreas();
			if (areas == null || areas.Length == 0)
				areas = new TableArea[] { new TableArea(0, table.ColumnCount - 1, 0, table.GetRowCount() - 1) };
			System.Drawing.Size size = table.GetMaxSelectedCellCount();
			if (size.Width == 0)
				size = new System.Drawing.Size(table.ColumnCount, table.GetRowCount());
			using (frmCellFormat dlg = new frmCellFormat(table.GetFormatFromTableArea(areas[0]), size))
			{
				dlg.init();
				if (dlg.ShowDialog(_mainForm) != DialogResult.OK)
					return;
				layoutControl.ApiLayout.StartTransaction("TA_Table_FormatCells");
				try
				{
					foreach (TableArea area in areas)
						table.ApplyCellFormat(dlg.CellFormat, area);
				}
				finally
				{
					layoutControl.ApiLayout.CommitTransaction();
				}
			}
		}

		#endregion
	}
}
