/*
 * Connects the data browser to the application menus. The constructor subscribes to the shared
 * GuiComponentAccessor tool-click event, and the handler forwards the data-browser and
 * group-configuration commands to the DataManager passed in. Callers switch the menu state with
 * SetDataBrowserTools when the browser is shown or hidden. They enable the group-configuration
 * command separately with EnableConfigDataGroups. Hiding the browser also returns that command to
 * its reset state.
 */
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.DataApi
{
	/// <summary>
	/// Controller for a logical group of form elements. Handles the event-based communication with
	/// a logical element like a form.
	/// </summary>
	internal class GuiController
	{
		/// <summary>
		/// Receives the forwarded tool commands; it is only assigned in the constructor.
		/// </summary>
		private DataManager _DataManager;


        public GuiController(DataManager manager)
		{
			_DataManager = manager;
			// The field is set before subscribing, so a click raised straight after subscription
			// already finds the manager; from here on the singleton's event also holds a reference
			// to this controller.
			AttachListeners();
		}

		public void WorkspaceRestored()
		{
		}


        /// <summary>
        /// Disables or restores the tools that must not be used while the data browser is shown
        /// </summary>
        /// <param name="visible">true, if the data browser is shown</param>
		internal void SetDataBrowserTools(bool visible)
		{
			// Set tool states
			IntrinsicMenuController imc = GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.Main);
			// When the browser is shown, each Main-menu tool below is disabled by its key; a key
			// added here also needs to be added to the reset branch, or this method will not undo
			// it when the browser is hidden.
			if (visible)
			{
				imc.DisableTool("CalculateHuff");
				imc.DisableTool("CalculateRoutedDistances");
				imc.DisableTool("FileDuplicateLayout");
				imc.DisableTool("FileExport");
				imc.DisableTool("FileNewLayout");
				imc.DisableTool("FileNewLayoutLandscape");
				imc.DisableTool("FileNewLayoutMenu");
				imc.DisableTool("FileNewLayoutMenu1");
				imc.DisableTool("FileNewProject");
				imc.DisableTool("FileOpenProject");
				imc.DisableTool("FilePageSetup");
				imc.DisableTool("FilePrint");
				imc.DisableTool("FilePrintMultipleLayouts");
				imc.DisableTool("FilePrintPreview");
				imc.DisableTool("FileProjectProperties");
				imc.DisableTool("FileRecentProjects");
				imc.DisableTool("FileReorg");
				imc.DisableTool("FileSave");
				imc.DisableTool("FileSaveAs");
				imc.DisableTool("FileSendAsMail");
				imc.DisableTool("FileSendMapAsMail");
				imc.DisableTool("FileSlideshow");
				imc.DisableTool("FileTogglePageFormat");
				imc.DisableTool("InsertAutoText");
				imc.DisableTool("InsertAutoTextAuthor");
				imc.DisableTool("InsertAutoTextCompany");
				imc.DisableTool("InsertAutoTextDate");
				imc.DisableTool("InsertAutoTextLayoutCreatedDate");
				imc.DisableTool("InsertAutoTextLayoutCreatedTime");
				imc.DisableTool("InsertAutoTextLayoutName");
				imc.DisableTool("InsertAutoTextLayoutSavedDate");
				imc.DisableTool("InsertAutoTextLayoutSavedTime");
				imc.DisableTool("InsertAutoTextPath");
				imc.DisableTool("InsertAutoTextProjectName");
				imc.DisableTool("InsertAutoTextTime");
				imc.DisableTool("InsertAutoTextTopic");
				imc.DisableTool("InsertAutoTextPageNumbering");
				imc.DisableTool("InsertAutoTextPageNumberingForSection");
				imc.DisableTool("InsertAutoTextSectionNumbering");
				imc.DisableTool("InsertCircle");
				imc.DisableTool("InsertLegend");
				imc.DisableTool("InsertMap");
				imc.DisableTool("InsertTable");
				imc.DisableTool("InsertChart");
				imc.DisableTool("InsertObjects");
				imc.DisableTool("InsertOle");
				imc.DisableTool("InsertRoundRect");
				imc.DisableTool("InsertText");
				imc.DisableTool("InsertSymbolFromFile");
				imc.DisableTool("InsertSymbolFromPalette");
				imc.DisableTool("LayoutNavigationFirst");
				imc.DisableTool("LayoutNavigationLast");
				imc.DisableTool("LayoutNavigationNext");
				imc.DisableTool("LayoutNavigationPage");
				imc.DisableTool("LayoutNavigationPrevious");
				imc.DisableTool("LayoutNavigationInsertPage");
				imc.DisableTool("LayoutNavigationDeletePage");
				imc.DisableTool("LayoutNavigationNewSection");
				imc.DisableTool("LayoutNavigationMasterPage");
				imc.DisableTool("MapLayoutGenerator");
				imc.DisableTool("MapPasteArea");
				imc.DisableTool("MapCopyArea");
				imc.DisableTool("ViewFullScreen");
				imc.DisableTool("ViewInfoBrowser");
				imc.DisableTool("StartEditor");
			}
			else
			{
				// ResetToolDisabled undoes the DisableTool calls above key by key instead of
				// calling EnableTool, the same pairing used for TableConfigureGroups below; the
				// order differs from the disable branch but the set of keys is the same.
				imc.ResetToolDisabled("CalculateHuff");
				imc.ResetToolDisabled("CalculateRoutedDistances");
				imc.ResetToolDisabled("FileDuplicateLayout");
				imc.ResetToolDisabled("FileExport");
				imc.ResetToolDisabled("FileNewLayout");
				imc.ResetToolDisabled("FileNewLayoutLandscape");
				imc.ResetToolDisabled("FileNewLayoutMenu");
				imc.ResetToolDisabled("FileNewLayoutMenu1");
				imc.ResetToolDisabled("FileNewProject");
				imc.ResetToolDisabled("FileOpenProject");
				imc.ResetToolDisabled("FilePageSetup");
				imc.ResetToolDisabled("FilePrint");
				imc.ResetToolDisabled("FilePrintMultipleLayouts");
				imc.ResetToolDisabled("FilePrintPreview");
				imc.ResetToolDisabled("FileProjectProperties");
				imc.ResetToolDisabled("FileRecentProjects");
				imc.ResetToolDisabled("FileReorg");
				imc.ResetToolDisabled("FileSave");
				imc.ResetToolDisabled("FileSaveAs");
				imc.ResetToolDisabled("FileSendAsMail");
				imc.ResetToolDisabled("FileSendMapAsMail");
				imc.ResetToolDisabled("FileSlideshow");
				imc.ResetToolDisabled("FileTogglePageFormat");
				imc.ResetToolDisabled("InsertAutoText");
				imc.ResetToolDisabled("InsertAutoTextAuthor");
				imc.ResetToolDisabled("InsertAutoTextCompany");
				imc.ResetToolDisabled("InsertAutoTextDate");
				imc.ResetToolDisabled("InsertAutoTextLayoutCreatedDate");
				imc.ResetToolDisabled("InsertAutoTextLayoutCreatedTime");
				imc.ResetToolDisabled("InsertAutoTextLayoutName");
				imc.ResetToolDisabled("InsertAutoTextLayoutSavedDate");
				imc.ResetToolDisabled("InsertAutoTextLayoutSavedTime");
				imc.ResetToolDisabled("InsertAutoTextPath");
				imc.ResetToolDisabled("InsertAutoTextProjectName");
				imc.ResetToolDisabled("InsertAutoTextTime");
				imc.ResetToolDisabled("InsertAutoTextTopic");
				imc.ResetToolDisabled("InsertAutoTextPageNumbering");
				imc.ResetToolDisabled("InsertAutoTextPageNumberingForSection");
				imc.ResetToolDisabled("InsertAutoTextSectionNumbering");
				imc.ResetToolDisabled("InsertCircle");
				imc.ResetToolDisabled("InsertTable");
				imc.ResetToolDisabled("InsertChart");
				imc.ResetToolDisabled("InsertLegend");
				imc.ResetToolDisabled("InsertMap");
				imc.ResetToolDisabled("InsertObjects");
				imc.ResetToolDisabled("InsertOle");
				imc.ResetToolDisabled("InsertRoundRect");
				imc.ResetToolDisabled("InsertSymbolFromFile");
				imc.ResetToolDisabled("InsertSymbolFromPalette");
				imc.ResetToolDisabled("InsertText");
				imc.ResetToolDisabled("LayoutNavigationFirst");
				imc.ResetToolDisabled("LayoutNavigationLast");
				imc.ResetToolDisabled("LayoutNavigationNext");
				imc.ResetToolDisabled("LayoutNavigationPage");
				imc.ResetToolDisabled("LayoutNavigationPrevious");
				imc.ResetToolDisabled("LayoutNavigationInsertPage");
				imc.ResetToolDisabled("LayoutNavigationDeletePage");
				imc.ResetToolDisabled("LayoutNavigationNewSection");
				imc.ResetToolDisabled("LayoutNavigationMasterPage");
				imc.ResetToolDisabled("MapLayoutGenerator");
				imc.ResetToolDisabled("MapPasteArea");
				imc.ResetToolDisabled("MapCopyArea");
				imc.ResetToolDisabled("ViewFullScreen");
				imc.ResetToolDisabled("ViewInfoBrowser");
				imc.ResetToolDisabled("StartEditor");
			}

			// Unlike the Main-menu tools, these are hidden rather than disabled, on the Layout and
			// MapControl menus; each call fetches its menu controller again from the singleton.
			if (visible)
			{
				// no editing of table and index-data form, if currently data browser is shown
				GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.Layout).SetToolVisible("LayoutMode", false);
				GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.Layout).SetToolVisible("ShowTable", false);
				GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.Layout).SetToolVisible("CopyMapLayer", false);
				GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.MapControl).SetToolVisible("OpenTable", false);
			}
			else
			{
				// Visibility is set back to true unconditionally; the state these tools had before
				// the browser opened is not stored anywhere.
				GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.Layout).SetToolVisible("LayoutMode", true);
				GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.Layout).SetToolVisible("ShowTable", true);
				GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.Layout).SetToolVisible("CopyMapLayer", true);
				GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.MapControl).SetToolVisible("OpenTable", true);
			}

			// Reset "ConfigureDataGroups" when the browser is hidden
			if (!visible)
			{
				// Runs only on the hide path, after all tools are restored; the show path leaves
				// TableConfigureGroups untouched, so making it usable is left to
				// EnableConfigDataGroups.
				ResetConfigDataGroups();
			}
		}

		/// <summary>
		/// Allow the usage of the "ConfigureDataGroups" command
		/// </summary>
		internal void EnableConfigDataGroups()
		{
			// Forces the tool on with EnableTool, as opposed to ResetToolEnabled in
			// ResetConfigDataGroups, which undoes it.
			GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.Main).EnableTool("TableConfigureGroups");
		}

		/// <summary>
		/// Reset "ConfigureDataGroups" as disabled
		/// </summary>
		internal void ResetConfigDataGroups()
		{
			// Called on every hide from SetDataBrowserTools, whether or not EnableConfigDataGroups
			// ran before.
			GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.Main).ResetToolEnabled("TableConfigureGroups");
		}


		private void AttachListeners()
		{
			// The handler is added once per controller; a second GuiController would add a second
			// handler to the same singleton event, and each matching click would then be forwarded
			// twice.
			GuiComponentAccessor.Instance.RegioToolClick += new GuiComponentAccessor.RegioToolClickHandler(Handle_GuiComponentAccessor_CustomToolClick);
		}

		/// <summary>
		/// Receives every custom tool click raised by the accessor and picks out the keys this
		/// controller handles by exact, case-sensitive string match.
		/// </summary>
		private void Handle_GuiComponentAccessor_CustomToolClick(string toolKey, System.ComponentModel.CancelEventArgs args)
		{
			switch (toolKey)
			{
				case "TableDataBrowser":
					// Data browser should be shown
					_DataManager.ShowDataBrowser();
					// Cancel is set only after the DataManager call returns, and only for the keys
					// handled here; any other key reaches default with args unchanged, so this
					// controller does not cancel that click.
					args.Cancel = true;
					break;
				case "TableConfigureGroups":
					// Configure the data browser groups
					_DataManager.ConfigureGroup();
					args.Cancel = true;
					break;
				default:
					// Unknown tool or menu or not used at all
					break;
			}
		}

		/// <summary>
		/// It is not allowed to change the visibility of the resource
		/// </summary>
		/// <param name="resource">the resource</param>
		/// <param name="e">event arguments, always cancelled</param>
		private void Handle_GuiComponentAccessor_BeforeSetResourceVisible(ProjectResource resource, System.ComponentModel.CancelEventArgs e)
		{
			// Data browser resources are not allowed to change the visibility
			e.Cancel = true;
		}
	}
}
