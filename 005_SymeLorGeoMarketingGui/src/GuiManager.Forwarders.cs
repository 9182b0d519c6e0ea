using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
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
		private void ShowProgressDialog(Form owner, Progress prg)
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
	}
}
