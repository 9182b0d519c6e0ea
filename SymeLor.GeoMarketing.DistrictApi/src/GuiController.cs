/*
 * Builds the district plug-in's menu, popups and toolbars in the host application, and switches
 * them between normal use and a restricted suggestion-list mode. CreateDistrictMenu either
 * refreshes a menu the host already holds under DistrictManager.Guid or builds every tool from
 * scratch. In both cases InitTool supplies each tool's caption, image, category and final state.
 * SetSuggestionListMenu hides and disables host tools, saves and clears the enabled state of the
 * district tools, snapshots the workspace into _SavedWorkspace and blocks resource visibility.
 * ResetSuggestionListMenu undoes those steps from the same fields, so the two must be called as a
 * pair, Set first. The other methods toggle tool availability for the editor window and hide the
 * suggestions tool around exclusive windows and the full-screen toolbar.
 */
namespace SymeLor.GeoMarketing.DistrictApi
{
  using System;
  using System.IO;
  using System.Windows.Forms;
  using SymeLor.GeoMarketing.Api;
  using SymeLor.GeoMarketing.Gui;
	using SymeLor.GeoMarketing.Shared;

  using props = SymeLor.GeoMarketing.DistrictApi.Properties;

  /// <summary>
  /// One instance keeps the district menu reference for its whole life. Only the exclusive-window
  /// handlers and the two full-screen methods check _DistrictMenu for null; SetSuggestionListMenu,
  /// ResetSuggestionListMenu and EditorWindowActivated use it directly, so CreateDistrictMenu has
  /// to run before them.
  /// </summary>
  internal class GuiController
  {
    /// <summary>
    /// Key of the toolbar that carries the District popup and is attached to the main menu.
    /// CreateDistrictMenu also passes it to GetCustomMenu to find a menu that already exists, so
    /// the key used to look up and the key used to build must stay the same.
    /// </summary>
    private const string MAIN_TOOLBAR_KEY = "DistrictMainToolbarKey";

    /// <summary>
    /// Used only for its Project, to get, load and close resources while the suggestion-list mode
    /// is entered and left.
    /// </summary>
    private RegioApplication _RegioApp;
    /// <summary>
    /// Workspace snapshot taken by SetSuggestionListMenu and set back to null by
    /// ResetSuggestionListMenu. Being non-null is the only sign that the mode is active, and it is
    /// what lets a Reset without an earlier Set do nothing.
    /// </summary>
    private WorkspaceItem[] _SavedWorkspace;
    /// <summary>
    /// Stays null until CreateDistrictMenu assigns it from GetCustomMenu or CreateCustomMenu.
    /// </summary>
    private ICustomMenu _DistrictMenu;
    /// <summary>
    /// Starts true. When false, ResetSuggestionListMenu leaves the current workspace in place
    /// instead of writing the snapshot back, but still closes the saved resources and restores the
    /// menus.
    /// </summary>
    private bool _ResetWorkspace = true;
    /// <summary>
    /// Built once in the constructor and handed out unchanged by TrackCircleCursor, so every caller
    /// shares the same Cursor object.
    /// </summary>
    private Cursor _TrackCircleCursor;

    // this array contains the enabled state of all relevant tools in the menu
    private bool[] _ToolEnabled = new bool[18];
    /// <summary>
    /// Both the exclusive-window handlers and the full-screen toolbar methods store into this one
    /// field. Each hide must therefore be followed by its matching restore before the next hide, or
    /// the second hide records the already-hidden state.
    /// </summary>
    private bool _suggestionToolVisible = true;

    /// <summary>
    /// Builds the circle-tracking cursor and hooks the host's exclusive-window events. It does not
    /// build any menu; CreateDistrictMenu does that later.
    /// </summary>
    public GuiController(RegioApplication app)
    {
      _RegioApp = app;
      // The cursor comes from the AddEllipse resource bytes. The WinForms Cursor reads the image
      // while it is constructed, so the stream can be closed straight after.
      MemoryStream ms = new MemoryStream(props.Resources.AddEllipse);
      _TrackCircleCursor = new Cursor(ms);
      ms.Close();

      // These handlers are never unsubscribed, so the host singleton keeps this controller alive.
      // They do nothing while CreateDistrictMenu has not created _DistrictMenu.
      GuiComponentAccessor.Instance.BeforeOpenExclusiveWindow += Handle_Instance_BeforeOpenExclusiveWindow;
      GuiComponentAccessor.Instance.AfterCloseExclusiveWindow += Handle_Instance_AfterCloseExclusiveWindow;
    }

    /// <summary>
    /// The core's District Reports tools (the District tab and the QuickStart reports) run the
    /// district's own report tools, as their clicks on the district menu do.
    /// </summary>
    private void Handle_GuiComponentAccessor_RegioToolClick(string toolKey, System.ComponentModel.CancelEventArgs args)
    {
      // Only the two listed keys are taken over. Any other key leaves args untouched, so the host
      // goes on handling it as before.
      switch (toolKey)
      {
        case "ReportDistrict":
          GuiManager.Instance.OnCustomToolClick(ToolKey.DistrictRegionReport);
          // The click is forwarded to the matching district tool first, and only then is the event
          // marked cancelled.
          args.Cancel = true;
          break;
        case "ReportLayerStatistics":
          GuiManager.Instance.OnCustomToolClick(ToolKey.DistrictStatisticReport);
          args.Cancel = true;
          break;
      }
    }
    /// <summary>
    /// this method loads and shows the custom tools for this plugin
    /// </summary>
    public void CreateDistrictMenu()
    {
      // Looks up a district menu that the host may already hold under the plug-in's Guid and the
      // main toolbar key. The result decides which of the two build paths below runs.
      _DistrictMenu = GuiComponentAccessor.Instance.Menu.GetCustomMenu(DistrictManager.Guid, MAIN_TOOLBAR_KEY);
      // Without the District feature, any menu found is taken out of the host and the method ends
      // before subscribing RegioToolClick. _DistrictMenu still keeps the reference that
      // GetCustomMenu returned.
      if (!FeatureManager.SupportsFeature("District"))
      {
        if (_DistrictMenu != null)
        {
          GuiComponentAccessor.Instance.Menu.RemoveCustomMenu(_DistrictMenu);
        }
        return;
      }
      // The core's District Reports tools run the district's report tools only where the
      // district's tools are built.
      GuiComponentAccessor.Instance.RegioToolClick += Handle_GuiComponentAccessor_RegioToolClick;

      // Existing-menu path: the tools already exist, so only their captions, images and states are
      // applied again, and the method returns before the creation code.
      if (_DistrictMenu != null)
      {
        _DistrictMenu.BeginUpdate();

        // GetTool may return null for a key the stored menu lacks. InitTool returns at once on
        // null, so a missing tool is skipped rather than failing.
        InitTool(_DistrictMenu.GetTool("District"));
        InitTool(_DistrictMenu.GetTool("DistrictSuggestions"));
        InitTool(_DistrictMenu.GetTool("DistrictGenerate"));
        InitTool(_DistrictMenu.GetTool("DistrictGenerateWithLocations"));
        InitTool(_DistrictMenu.GetTool("DistrictOptimize"));
        InitTool(_DistrictMenu.GetTool("DistrictSplitMerge"));
        InitTool(_DistrictMenu.GetTool("DistrictGenerateRadius"));
        InitTool(_DistrictMenu.GetTool("DistrictRegionReport"));
        InitTool(_DistrictMenu.GetTool("DistrictBestLocations"));
        InitTool(_DistrictMenu.GetTool("DistrictSetOwnerNames"));
        InitTool(_DistrictMenu.GetTool("DistrictGenerateWizard"));
        InitTool(_DistrictMenu.GetTool("DistrictStatisticReport"));
        InitTool(_DistrictMenu.GetTool("DistrictLock"));
        InitTool(_DistrictMenu.GetTool("DistrictUnlock"));
        InitTool(_DistrictMenu.GetTool("DistrictUnlockAll"));
        InitTool(_DistrictMenu.GetTool("DistrictLockMenu"));
        InitTool(_DistrictMenu.GetTool("DistrictSubstitutes"));
        InitTool(_DistrictMenu.GetTool("DistrictRecalcInfrastructure"));
        InitTool(_DistrictMenu.GetTool("DistrictGenerateMaxValue"));
        InitTool(_DistrictMenu.GetTool("DistrictInsertOwnerLayer"));
        
        // reset the district toolbar
        ICustomToolbar ctDistrict = _DistrictMenu.GetToolbar("DistrictToolbar");
        // The toolbar is built only when the stored menu lacks it. An existing toolbar keeps its
        // tools and their order. This list is separate from the toolbar list in the creation path
        // and has its own order and tool set, so a change to one does not reach the other.
        if (ctDistrict == null)
        {
          ctDistrict = _DistrictMenu.AddToolbar("DistrictToolbar");

          ctDistrict.AddTool(_DistrictMenu.GetTool("DistrictGenerate"));
					ctDistrict.AddTool(_DistrictMenu.GetTool("DistrictGenerateWithLocations"));
          ctDistrict.AddTool(_DistrictMenu.GetTool("DistrictOptimize"));
          ctDistrict.AddTool(_DistrictMenu.GetTool("DistrictSuggestions"));
          ctDistrict.AddTool(_DistrictMenu.GetTool("DistrictSplitMerge"));
          ctDistrict.AddTool(_DistrictMenu.GetTool("DistrictInsertOwnerLayer"));
          ctDistrict.AddTool(_DistrictMenu.GetTool("DistrictBestLocations"));
          ctDistrict.AddTool(_DistrictMenu.GetTool("DistrictRegionReport"));
          ctDistrict.AddTool(_DistrictMenu.GetTool("DistrictStatisticReport"));
          ctDistrict.AddTool(_DistrictMenu.GetTool("DistrictLockMenu"));
					ctDistrict.AddTool(_DistrictMenu.GetTool("DistrictRecalcInfrastructure"));
          ctDistrict.AddTool(_DistrictMenu.GetTool("DistrictSubstitutes"));
          ctDistrict.AddTool(_DistrictMenu.GetTool("DistrictGenerateMaxValue"));
        }

        // Always set from the string table, whether the toolbar was found or just built.
        ctDistrict.Text = DistrictManager.StringTable.Get("ToolbarText_District");

        // Set on this path too, so a refreshed menu is saved with the default menu in the same way
        // as a new one.
        _DistrictMenu.SaveWithDefaultMenu = true;
        _DistrictMenu.EndUpdate();

        return;
      }

      // Creation path: a fresh menu under the plug-in's Guid. It is registered with the host only
      // at the end, through AddCustomMenu.
      _DistrictMenu = GuiComponentAccessor.Instance.Menu.CreateCustomMenu(DistrictManager.Guid);

      _DistrictMenu.SaveWithDefaultMenu = true;
      _DistrictMenu.BeginUpdate();

      // The state given to AddTool is replaced by InitTool, which has a case for every key added
      // here. For example, DistrictGenerate is added with DocumentOpen | EditorWindowOpen, and
      // InitTool then sets DocumentOpen | EditorWindowOpen | Standard, which is the value that
      // stays.
      ICustomTool ctGenerate = _DistrictMenu.AddTool("DistrictGenerate", CustomToolType.ButtonTool, MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen);
      InitTool(ctGenerate);
      ICustomTool ctGenerateMaxValue = _DistrictMenu.AddTool("DistrictGenerateMaxValue", CustomToolType.ButtonTool, MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen);
      InitTool(ctGenerateMaxValue);
      ICustomTool ctInsertOwnerLayer = _DistrictMenu.AddTool("DistrictInsertOwnerLayer", CustomToolType.ButtonTool, MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen);
      InitTool(ctInsertOwnerLayer);
      ICustomTool ctGenerateWithLocations = _DistrictMenu.AddTool("DistrictGenerateWithLocations", CustomToolType.ButtonTool, MenuToolState.LayerOpen);
      InitTool(ctGenerateWithLocations);
      ICustomTool ctGenerateRadius = _DistrictMenu.AddTool("DistrictGenerateRadius", CustomToolType.ButtonTool, MenuToolState.LayerOpen);
      InitTool(ctGenerateRadius);
      ICustomTool ctOptimize = _DistrictMenu.AddTool("DistrictOptimize", CustomToolType.ButtonTool, MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen);
      InitTool(ctOptimize);
      ICustomTool ctSuggestions = _DistrictMenu.AddTool("DistrictSuggestions", CustomToolType.ButtonTool, MenuToolState.LayerOpen);
      InitTool(ctSuggestions);
      ICustomTool ctEdit = _DistrictMenu.AddTool("DistrictSplitMerge", CustomToolType.ButtonTool, MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen);
      InitTool(ctEdit);
      ICustomTool ctBestLocations = _DistrictMenu.AddTool("DistrictBestLocations", CustomToolType.ButtonTool, MenuToolState.LayerOpen);
      InitTool(ctBestLocations);
      ICustomTool ctSetOwnerNames = _DistrictMenu.AddTool("DistrictSetOwnerNames", CustomToolType.ButtonTool, MenuToolState.LayerOpen);
      InitTool(ctSetOwnerNames);
      ICustomTool ctRegionReport = _DistrictMenu.AddTool("DistrictRegionReport", CustomToolType.ButtonTool, MenuToolState.LayerOpen);
      InitTool(ctRegionReport);
			ICustomTool ctGenerateWizard = _DistrictMenu.AddTool("DistrictGenerateWizard", CustomToolType.ButtonTool, MenuToolState.LayerOpen);
			InitTool(ctGenerateWizard);
      // All & ~NoProject is every flag of All except NoProject. InitTool assigns the same value
      // again.
      ICustomTool ctStatisticReport = _DistrictMenu.AddTool("DistrictStatisticReport", CustomToolType.ButtonTool, MenuToolState.All & ~MenuToolState.NoProject);
			InitTool(ctStatisticReport);
			ICustomTool ctSubstitutes = _DistrictMenu.AddTool("DistrictSubstitutes", CustomToolType.ButtonTool, MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen);
			InitTool(ctSubstitutes);
			ICustomTool ctRecalcInfrastructure = _DistrictMenu.AddTool("DistrictRecalcInfrastructure", CustomToolType.ButtonTool, MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen);
			InitTool(ctRecalcInfrastructure);
			// A popup tool that groups the lock, unlock and unlock-all buttons. It is filled
			// below, after all three buttons exist in the menu.
			ICustomTool ctLockMenu = _DistrictMenu.AddTool("DistrictLockMenu", CustomToolType.PopupTool, MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen);
      InitTool(ctLockMenu);
      ICustomTool ctLock = _DistrictMenu.AddTool("DistrictLock", CustomToolType.ButtonTool, MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen);
      InitTool(ctLock);
      ICustomTool ctUnlock = _DistrictMenu.AddTool("DistrictUnlock", CustomToolType.ButtonTool, MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen);
      InitTool(ctUnlock);
      ICustomTool ctUnlockAll = _DistrictMenu.AddTool("DistrictUnlockAll", CustomToolType.ButtonTool, MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen);
      InitTool(ctUnlockAll);
      // The top-level District popup. InitTool keeps it at MenuToolState.All, and it is the only
      // tool placed on the main toolbar.
      ICustomTool ctMenu = _DistrictMenu.AddTool("District", CustomToolType.PopupTool, MenuToolState.All);
      InitTool(ctMenu);
      
      // Tools are first created in the menu with AddTool and only then placed into popups, so
      // every AddTool on a popup receives a tool the menu already owns.
      ctLockMenu.AddTool(ctLock);
      ctLockMenu.AddTool(ctUnlock);
      ctLockMenu.AddTool(ctUnlockAll);

      // This sequence fixes the position of each entry in the District popup. The separator calls
      // below refer to those positions.
      ctMenu.AddTool(ctGenerate);
      ctMenu.AddTool(ctGenerateWithLocations);
      ctMenu.AddTool(ctGenerateRadius);
      ctMenu.AddTool(ctGenerateMaxValue);
      ctMenu.AddTool(ctLockMenu);
      ctMenu.AddTool(ctOptimize);
      ctMenu.AddTool(ctSuggestions);
      ctMenu.AddTool(ctEdit);
      ctMenu.AddTool(ctInsertOwnerLayer);
      ctMenu.AddTool(ctBestLocations);
      ctMenu.AddTool(ctSetOwnerNames);
      ctMenu.AddTool(ctSubstitutes);
      ctMenu.AddTool(ctRecalcInfrastructure);
      ctMenu.AddTool(ctRegionReport);
			ctMenu.AddTool(ctStatisticReport);

      // The numbers are positions in the AddTool sequence just above. Inserting, removing or
      // moving a tool there shifts where every later separator appears.
      ctMenu.ShowSeparatorBeforeTool(4, true);
			ctMenu.ShowSeparatorBeforeTool(8, true);
			ctMenu.ShowSeparatorBeforeTool(9, true);
			ctMenu.ShowSeparatorBeforeTool(12, true);
			ctMenu.ShowSeparatorBeforeTool(13, true);

      // the order here defines the button positions in the toolbar.
      ICustomToolbar ctDistrictToolbar = _DistrictMenu.AddToolbar("DistrictToolbar");

      // The caption is set before the buttons are added. In the existing-menu path it is set after
      // the toolbar check.
      ctDistrictToolbar.Text = DistrictManager.StringTable.Get("ToolbarText_District");
      
      // The toolbar carries twelve of the popup's tools. DistrictGenerateRadius,
      // DistrictSetOwnerNames and DistrictRecalcInfrastructure appear only in the popup.
      ctDistrictToolbar.AddTool(ctGenerate);
    	ctDistrictToolbar.AddTool(ctGenerateWithLocations);
			ctDistrictToolbar.AddTool(ctGenerateMaxValue);
			ctDistrictToolbar.AddTool(ctOptimize);
      ctDistrictToolbar.AddTool(ctSuggestions);
      ctDistrictToolbar.AddTool(ctEdit);
      ctDistrictToolbar.AddTool(ctBestLocations);
			ctDistrictToolbar.AddTool(ctSubstitutes);
      ctDistrictToolbar.AddTool(ctRegionReport);
			ctDistrictToolbar.AddTool(ctStatisticReport);
      ctDistrictToolbar.AddTool(ctInsertOwnerLayer);
      ctDistrictToolbar.AddTool(ctLockMenu);

      // add main toolbar
      ICustomToolbar mainToolbar = _DistrictMenu.AddToolbar(MAIN_TOOLBAR_KEY);
      // The main toolbar holds only the District popup, and that popup carries the whole menu
      // tree.
      mainToolbar.AddTool(ctMenu);
      string[] mainMenuKeys = GuiComponentAccessor.Instance.Menu.GetMainMenuKeys();
      // The main-menu position comes from DistrictTools.Search over the host's current main menu
      // keys, not from a fixed number.
      mainToolbar.AddToMainMenu(new int[] { DistrictTools.Search("Extras", mainMenuKeys) });

      // The menu is handed to the host only after all tools, popups and toolbars are in place, and
      // before EndUpdate closes the batch.
      GuiComponentAccessor.Instance.Menu.AddCustomMenu(_DistrictMenu);
      _DistrictMenu.EndUpdate();
    }
    /// <summary>
    /// Enters the suggestion-list mode: host tools are hidden or disabled, the district tools are
    /// disabled with their earlier state saved, and the current workspace is closed down and kept
    /// for ResetSuggestionListMenu.
    /// </summary>
    public void SetSuggestionListMenu()
    {
      IntrinsicMenuController imc = null;

      // OpenTable is hidden inside an update batch, and only then is ChangesAllowed cleared on the
      // main container.
      imc = GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.Main);
      imc.BeginUpdate();
      imc.SetToolVisible("OpenTable", false);
      imc.EndUpdate();
      imc.ChangesAllowed = false;

      // The project explorer loses its layout and layer commands and is locked the same way.
      // ResetSuggestionListMenu sets ChangesAllowed back before showing them again.
      imc = GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.ProjectExplorer);
      imc.BeginUpdate();
      imc.SetToolVisible("OpenLayout", false);
      imc.SetToolVisible("NewLayout", false);
      imc.SetToolVisible("DeleteLayout", false);
      imc.SetToolVisible("OpenLayer", false);
      imc.SetToolVisible("DeleteLayer", false);
      imc.EndUpdate();
      imc.ChangesAllowed = false;

      // Every key disabled here is passed to ResetToolDisabled in ResetSuggestionListMenu. A key
      // added to this list has to be added there too, or it stays disabled after the mode ends.
      imc = GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.Main);
      imc.BeginUpdate();
      
      imc.DisableTool("FileCloseProject");
      imc.DisableTool("FileDuplicateLayout");
      imc.DisableTool("FileExport");
      imc.DisableTool("FileImport");
      imc.DisableTool("FileNewLayout");
      imc.DisableTool("FileNewLayoutLandscape");
      imc.DisableTool("FileNewLayoutMenu");
      imc.DisableTool("FileNewLayoutMenu1");
      imc.DisableTool("FileNewProject");
      imc.DisableTool("FileOpenProject");
      imc.DisableTool("FilePageSetup");
      imc.DisableTool("FilePrint");
      imc.DisableTool("FilePrinterSetup");
      imc.DisableTool("FilePrintMultipleLayouts");
      imc.DisableTool("FilePrintPreview");
      imc.DisableTool("FileRecentProjects");
      imc.DisableTool("FileReorg");
      imc.DisableTool("FileSave");
      imc.DisableTool("FileSaveAll");
      imc.DisableTool("FileSaveAs");
      imc.DisableTool("FileSlideshow");
      imc.DisableTool("FileTransferLayerData");
      imc.DisableTool("FileTogglePageFormat");
      imc.DisableTool("FileSendAsMail");
      imc.DisableTool("FileSendMapAsMail");
      imc.DisableTool("FileProjectProperties");

      imc.DisableTool("EditCopy");
      imc.DisableTool("EditCut");
      imc.DisableTool("EditDelete");
      imc.DisableTool("Find");
      imc.DisableTool("EditGroup");
      imc.DisableTool("EditGroupGroup");
      imc.DisableTool("EditGroupUngroup");
      imc.DisableTool("EditPaste");
      imc.DisableTool("EditSelectDownToLast");
      imc.DisableTool("EditSelectedToTop");
      imc.DisableTool("EditSelectUpToFirst");
      imc.DisableTool("SelectByDriveDistance");
      imc.DisableTool("SelectByDriveTime");

      imc.DisableTool("ViewLayout");
      imc.DisableTool("ViewSetDefault");
      imc.DisableTool("ViewZoom");
      imc.DisableTool("ViewInfoBrowser");
      imc.DisableTool("ViewFullScreen");

      imc.DisableTool("TableDataBrowser");

      imc.DisableTool("MapPerspective");
      imc.DisableTool("MapLayoutGenerator");
      imc.DisableTool("MapInfos");
      imc.DisableTool("MapInfosByClick");
      imc.DisableTool("MapInfosByCircle");
      imc.DisableTool("MapInfosByPolygon");
      imc.DisableTool("MapInfosInsideRegion");
      imc.DisableTool("MapInfosInsideRadius");
      imc.DisableTool("MapInfosInsideBuffer");
      imc.DisableTool("MapInfosInDriveDistance");
      imc.DisableTool("MapInfosInDriveTime");
      imc.DisableTool("MapInfosByCondition");
      imc.DisableTool("MapInfosSettings");

      imc.DisableTool("CalculateVoronoi");
      imc.DisableTool("CalculateZones");
      imc.DisableTool("CalculateCircles");
      imc.DisableTool("CalculateRoutedDistances");
      imc.DisableTool("CalculateHuff");
      imc.DisableTool("CalculateLocalPotential");

      imc.DisableTool("ExtrasOptions");
      imc.DisableTool("ExtrasAddIns");
      imc.DisableTool("ExtrasReportConfig");
      
      imc.DisableTool("WindowCloseAll");

      imc.DisableTool("GoToBox");
      imc.DisableTool("GoToSearch");

      imc.EndUpdate();

      // Each district tool's Enabled value is stored at a fixed index (0 DistrictGenerate up to 17
      // DistrictSubstitutes) before the tool is disabled. ResetSuggestionListMenu reads the same
      // indexes by the same keys, so the two tables must stay in step.
      ICustomTool ct = _DistrictMenu.GetTool("DistrictGenerate");
      _ToolEnabled[0] = ct.Enabled;
      ct.Enabled = false;
      ct = _DistrictMenu.GetTool("DistrictGenerateRadius");
      _ToolEnabled[1] = ct.Enabled;
      ct.Enabled = false;
      ct = _DistrictMenu.GetTool("DistrictGenerateWithLocations");
      _ToolEnabled[2] = ct.Enabled;
      ct.Enabled = false;
      ct = _DistrictMenu.GetTool("DistrictLock");
      _ToolEnabled[3] = ct.Enabled;
      ct.Enabled = false;
      ct = _DistrictMenu.GetTool("DistrictLockMenu");
      _ToolEnabled[4] = ct.Enabled;
      ct.Enabled = false;
      ct = _DistrictMenu.GetTool("DistrictOptimize");
      _ToolEnabled[5] = ct.Enabled;
      ct.Enabled = false;
      ct = _DistrictMenu.GetTool("DistrictSplitMerge");
      _ToolEnabled[6] = ct.Enabled;
      ct.Enabled = false;
      ct = _DistrictMenu.GetTool("DistrictSuggestions");
      _ToolEnabled[7] = ct.Enabled;
      ct.Enabled = false;
      ct = _DistrictMenu.GetTool("DistrictUnlock");
      _ToolEnabled[8] = ct.Enabled;
      ct.Enabled = false;
      ct = _DistrictMenu.GetTool("DistrictUnlockAll");
      _ToolEnabled[9] = ct.Enabled;
      ct.Enabled = false;
      ct = _DistrictMenu.GetTool("DistrictRegionReport");
      _ToolEnabled[10] = ct.Enabled;
      ct.Enabled = false;
      ct = _DistrictMenu.GetTool("DistrictBestLocations");
      _ToolEnabled[11] = ct.Enabled;
      ct.Enabled = false;
      ct = _DistrictMenu.GetTool("DistrictGenerateWizard");
      // Only the wizard tool is checked for null. When it is missing, index 12 keeps whatever it
      // held before, false on the first run.
      if (ct != null)
      {
        _ToolEnabled[12] = ct.Enabled;
        ct.Enabled = false;
      }
      ct = _DistrictMenu.GetTool("DistrictSetOwnerNames");
      _ToolEnabled[13] = ct.Enabled;
      ct.Enabled = false;
      ct = _DistrictMenu.GetTool("DistrictGenerateMaxValue");
      _ToolEnabled[14] = ct.Enabled;
      ct.Enabled = false;
      ct = _DistrictMenu.GetTool("DistrictInsertOwnerLayer");
      _ToolEnabled[15] = ct.Enabled;
      ct.Enabled = false;
			ct = _DistrictMenu.GetTool("DistrictRecalcInfrastructure");
			_ToolEnabled[16] = ct.Enabled;
			ct.Enabled = false;
			ct = _DistrictMenu.GetTool("DistrictSubstitutes");
			_ToolEnabled[17] = ct.Enabled;
			ct.Enabled = false;

      // The main container is locked once both its hidden and its disabled tools are set.
      imc.ChangesAllowed = false;

      // The snapshot is kept so that ResetSuggestionListMenu can write it back and close its
      // resources.
      _SavedWorkspace = GuiComponentAccessor.Instance.Workspace;

      for (int i = 0; i < _SavedWorkspace.Length; i++)
      {
        // Items whose PluginGuid is Guid.Empty are loaded through the project and then hidden.
        // Items whose form is a frmPluginMdiChild are closed to wait for the restore. Any other
        // item is left as it is.
        if (_SavedWorkspace[i].PluginGuid == Guid.Empty)
        {
          // The resource is looked up by the item's ResourceKey and loaded before
          // SetResourceVisible hides it.
          ProjectResource pr = _RegioApp.Project.GetResource(_SavedWorkspace[i].ResourceKey);
          _RegioApp.Project.LoadResource(pr);
          GuiComponentAccessor.Instance.SetResourceVisible(pr, false);
        }
        else if (_SavedWorkspace[i].Form is frmPluginMdiChild)
        {
          ((frmPluginMdiChild)_SavedWorkspace[i].Form).CloseAndWaitForRestoreWorkspace();
        }
      }

      // Subscribed only after the loop, so the cancelling handler cannot block the loop's own
      // SetResourceVisible calls if those raise this event. From here on, every visibility request
      // is cancelled until ResetSuggestionListMenu removes the handler.
      GuiComponentAccessor.Instance.BeforeSetResourceVisible += new GuiComponentAccessor.BeforeSetResourceVisibleHandler(Handle_GuiComponentAccessor_BeforeSetResourceVisible);
    }

    /// <summary>
    /// Leaves the suggestion-list mode by undoing each step of SetSuggestionListMenu from the saved
    /// fields.
    /// </summary>
    public void ResetSuggestionListMenu()
    {
      // Without a snapshot nothing is undone. This makes a call without a prior
      // SetSuggestionListMenu, or a second call in a row, do nothing.
      if (_SavedWorkspace != null)
      {
        // Removed first, so that the workspace restore below can make resources visible again. A
        // new delegate for the same instance method equals the one added, so -= finds and removes
        // it.
        GuiComponentAccessor.Instance.BeforeSetResourceVisible -= new GuiComponentAccessor.BeforeSetResourceVisibleHandler(Handle_GuiComponentAccessor_BeforeSetResourceVisible);
       
        if (_ResetWorkspace)
        {
          // Writing the snapshot back happens only while ResetWorkspaceFlag is true.
          GuiComponentAccessor.Instance.Workspace = _SavedWorkspace;
        }
        
        // Each saved item's resource is looked up by key and closed. Keys the project no longer
        // resolves return null and are skipped.
        for (int i = 0; i < _SavedWorkspace.Length; i++)
        {
          ProjectResource pr = _RegioApp.Project.GetResource(_SavedWorkspace[i].ResourceKey);
          if (pr != null)
            _RegioApp.Project.CloseResource(pr);
        }
        
        // Cleared before the menus are restored, so the guard above turns any later call into a
        // no-op.
        _SavedWorkspace = null;

        IntrinsicMenuController imc = null;

        imc = GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.Main);
        // ChangesAllowed is set back to true before BeginUpdate on each container, because
        // SetSuggestionListMenu cleared it after its changes.
        imc.ChangesAllowed = true;
        imc.BeginUpdate();
        imc.SetToolVisible("OpenTable", true);
        imc.EndUpdate();
        
        imc = GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.ProjectExplorer);
        imc.ChangesAllowed = true;
        imc.BeginUpdate();
        imc.SetToolVisible("OpenLayout", true);
        imc.SetToolVisible("NewLayout", true);
        imc.SetToolVisible("DeleteLayout", true);
        imc.SetToolVisible("OpenLayer", true);
        imc.SetToolVisible("DeleteLayer", true);
        imc.EndUpdate();

        imc = GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.Main);
        imc.ChangesAllowed = true;
        imc.BeginUpdate();

        // Mirrors the DisableTool list in SetSuggestionListMenu key for key.
        imc.ResetToolDisabled("FileCloseProject");
        imc.ResetToolDisabled("FileDuplicateLayout");
        imc.ResetToolDisabled("FileExport");
        imc.ResetToolDisabled("FileImport");
        imc.ResetToolDisabled("FileNewLayout");
        imc.ResetToolDisabled("FileNewLayoutLandscape");
        imc.ResetToolDisabled("FileNewLayoutMenu");
        imc.ResetToolDisabled("FileNewLayoutMenu1");
        imc.ResetToolDisabled("FileNewProject");
        imc.ResetToolDisabled("FileOpenProject");
        imc.ResetToolDisabled("FilePageSetup");
        imc.ResetToolDisabled("FilePrint");
        imc.ResetToolDisabled("FilePrinterSetup");
        imc.ResetToolDisabled("FilePrintMultipleLayouts");
        imc.ResetToolDisabled("FilePrintPreview");
        imc.ResetToolDisabled("FileRecentProjects");
        imc.ResetToolDisabled("FileReorg");
        imc.ResetToolDisabled("FileSave");
        imc.ResetToolDisabled("FileSaveAll");
        imc.ResetToolDisabled("FileSaveAs");
        imc.ResetToolDisabled("FileSlideshow");
        imc.ResetToolDisabled("FileTransferLayerData");
        imc.ResetToolDisabled("FileTogglePageFormat");
        imc.ResetToolDisabled("FileSendAsMail");
        imc.ResetToolDisabled("FileSendMapAsMail");
        imc.ResetToolDisabled("FileProjectProperties");
        imc.ResetToolDisabled("EditCopy");
        imc.ResetToolDisabled("EditCut");
        imc.ResetToolDisabled("EditDelete");
        imc.ResetToolDisabled("Find");
        imc.ResetToolDisabled("EditGroup");
        imc.ResetToolDisabled("EditGroupGroup");
        imc.ResetToolDisabled("EditGroupUngroup");
        imc.ResetToolDisabled("EditPaste");
        imc.ResetToolDisabled("EditSelectDownToLast");
        imc.ResetToolDisabled("EditSelectedToTop");
        imc.ResetToolDisabled("EditSelectUpToFirst");
        imc.ResetToolDisabled("SelectByDriveDistance");
        imc.ResetToolDisabled("SelectByDriveTime");
        imc.ResetToolDisabled("ViewLayout");
        imc.ResetToolDisabled("ViewSetDefault");
        imc.ResetToolDisabled("ViewZoom");
        imc.ResetToolDisabled("ViewInfoBrowser");
        imc.ResetToolDisabled("ViewFullScreen");
        imc.ResetToolDisabled("TableDataBrowser");
        imc.ResetToolDisabled("MapPerspective");
        imc.ResetToolDisabled("MapLayoutGenerator");
        imc.ResetToolDisabled("MapInfos");
        imc.ResetToolDisabled("MapInfosByClick");
        imc.ResetToolDisabled("MapInfosByCircle");
        imc.ResetToolDisabled("MapInfosByPolygon");
        imc.ResetToolDisabled("MapInfosInsideRegion");
        imc.ResetToolDisabled("MapInfosInsideRadius");
        imc.ResetToolDisabled("MapInfosInsideBuffer");
        imc.ResetToolDisabled("MapInfosInDriveDistance");
        imc.ResetToolDisabled("MapInfosInDriveTime");
        imc.ResetToolDisabled("MapInfosByCondition");
        imc.ResetToolDisabled("MapInfosSettings");
        imc.ResetToolDisabled("CalculateVoronoi");
        imc.ResetToolDisabled("CalculateZones");
        imc.ResetToolDisabled("CalculateCircles");
        imc.ResetToolDisabled("CalculateRoutedDistances");
        imc.ResetToolDisabled("CalculateHuff");
        imc.ResetToolDisabled("CalculateLocalPotential");
        imc.ResetToolDisabled("ExtrasOptions");
        imc.ResetToolDisabled("ExtrasAddIns");
        imc.ResetToolDisabled("ExtrasReportConfig");
        imc.ResetToolDisabled("WindowCloseAll");
        imc.ResetToolDisabled("GoToBox");
        imc.ResetToolDisabled("GoToSearch");

        imc.EndUpdate();

        // restore the enabled state of all modified tools        

        _DistrictMenu.GetTool("DistrictGenerate").Enabled = _ToolEnabled[0];
        _DistrictMenu.GetTool("DistrictGenerateRadius").Enabled = _ToolEnabled[1];
        _DistrictMenu.GetTool("DistrictGenerateWithLocations").Enabled = _ToolEnabled[2];
        _DistrictMenu.GetTool("DistrictLock").Enabled = _ToolEnabled[3];
        _DistrictMenu.GetTool("DistrictLockMenu").Enabled = _ToolEnabled[4];
        _DistrictMenu.GetTool("DistrictOptimize").Enabled = _ToolEnabled[5];
        _DistrictMenu.GetTool("DistrictSplitMerge").Enabled = _ToolEnabled[6];
        _DistrictMenu.GetTool("DistrictSuggestions").Enabled = _ToolEnabled[7];
        _DistrictMenu.GetTool("DistrictUnlock").Enabled = _ToolEnabled[8];
        _DistrictMenu.GetTool("DistrictUnlockAll").Enabled = _ToolEnabled[9];
        _DistrictMenu.GetTool("DistrictRegionReport").Enabled = _ToolEnabled[10];
        _DistrictMenu.GetTool("DistrictBestLocations").Enabled = _ToolEnabled[11];
        // The same null guard as when saving, so a missing wizard tool leaves index 12 unused.
        if (_DistrictMenu.GetTool("DistrictGenerateWizard") != null)
        {
          _DistrictMenu.GetTool("DistrictGenerateWizard").Enabled = _ToolEnabled[12];
        }
        _DistrictMenu.GetTool("DistrictSetOwnerNames").Enabled = _ToolEnabled[13];
        _DistrictMenu.GetTool("DistrictGenerateMaxValue").Enabled = _ToolEnabled[14];
				_DistrictMenu.GetTool("DistrictInsertOwnerLayer").Enabled = _ToolEnabled[15];
				_DistrictMenu.GetTool("DistrictRecalcInfrastructure").Enabled = _ToolEnabled[16];
				_DistrictMenu.GetTool("DistrictSubstitutes").Enabled = _ToolEnabled[17];
      }
    }

    /// <summary>
    /// Makes the district tools available only while the editor window is not active. For example,
    /// activated = true disables every listed tool, and false enables them all. The values are
    /// written directly and not saved, so a later ResetSuggestionListMenu restores whatever was
    /// recorded in _ToolEnabled instead.
    /// </summary>
    public void EditorWindowActivated(bool activated)
    {
      _DistrictMenu.BeginUpdate();
      _DistrictMenu.GetTool("DistrictSuggestions").Enabled = !activated;
      _DistrictMenu.GetTool("DistrictGenerate").Enabled = !activated;
      _DistrictMenu.GetTool("DistrictGenerateWithLocations").Enabled = !activated;
      _DistrictMenu.GetTool("DistrictOptimize").Enabled = !activated;
      _DistrictMenu.GetTool("DistrictSplitMerge").Enabled = !activated;
      _DistrictMenu.GetTool("DistrictGenerateRadius").Enabled = !activated;
      _DistrictMenu.GetTool("DistrictRegionReport").Enabled = !activated;
      _DistrictMenu.GetTool("DistrictBestLocations").Enabled = !activated;
      _DistrictMenu.GetTool("DistrictSetOwnerNames").Enabled = !activated;
      if (_DistrictMenu.GetTool("DistrictGenerateWizard") != null)
      {
        _DistrictMenu.GetTool("DistrictGenerateWizard").Enabled = !activated;
      }
      _DistrictMenu.GetTool("DistrictStatisticReport").Enabled = !activated;
			_DistrictMenu.GetTool("DistrictSubstitutes").Enabled = !activated;
			_DistrictMenu.GetTool("DistrictRecalcInfrastructure").Enabled = !activated;

      _DistrictMenu.GetTool("DistrictLock").Enabled = !activated;
      _DistrictMenu.GetTool("DistrictUnlock").Enabled = !activated;
      _DistrictMenu.GetTool("DistrictUnlockAll").Enabled = !activated;
      _DistrictMenu.GetTool("DistrictLockMenu").Enabled = !activated;
      _DistrictMenu.GetTool("DistrictGenerateMaxValue").Enabled = !activated;
      _DistrictMenu.GetTool("DistrictInsertOwnerLayer").Enabled = !activated;

      _DistrictMenu.EndUpdate();
      
      // Called after EndUpdate, so the host refreshes its toolbars from the tool states just
      // written.
      GuiComponentAccessor.Instance.UpdateToolbarState();
    }

    /// <summary>
    /// Read only by ResetSuggestionListMenu. Setting it to false before that call keeps the
    /// workspace that is current at that time.
    /// </summary>
    public bool ResetWorkspaceFlag
    {
      get { return _ResetWorkspace; }
      set { _ResetWorkspace = value; }
    }

    /// <summary>
    /// Cancels every visibility request, whatever the resource. It is subscribed only between
    /// SetSuggestionListMenu and ResetSuggestionListMenu.
    /// </summary>
    private void Handle_GuiComponentAccessor_BeforeSetResourceVisible(ProjectResource resource, System.ComponentModel.CancelEventArgs e)
    {
      e.Cancel = true;
    }
    /// <summary>
    /// Saves the suggestions tool's visibility and hides it while an exclusive window is open. The
    /// matching handler puts the saved value back.
    /// </summary>
    private void Handle_Instance_BeforeOpenExclusiveWindow()
    {
      if (_DistrictMenu == null)
        return;
      _suggestionToolVisible = _DistrictMenu.GetTool("DistrictSuggestions").Visible;
      _DistrictMenu.GetTool("DistrictSuggestions").Visible = false;
    }

    /// <summary>
    /// Restores the visibility saved by the last hide, which may have come from the full-screen
    /// path instead, since both share _suggestionToolVisible.
    /// </summary>
    private void Handle_Instance_AfterCloseExclusiveWindow()
    {
      if (_DistrictMenu == null)
        return;
      _DistrictMenu.GetTool("DistrictSuggestions").Visible = _suggestionToolVisible;
    }

    /// <summary>
    /// Returns the one cursor built in the constructor. Every caller gets the same instance.
    /// </summary>
    public Cursor TrackCircleCursor
    {
      get { return _TrackCircleCursor; }
    }

    /// <summary>
    /// Without the District feature there is no district menu, so there is no tool to hide.
    /// </summary>
    public void BeforeCreateFullScreenToolbar()
    {
      if (_DistrictMenu == null)
        return;
      _suggestionToolVisible = _DistrictMenu.GetTool("DistrictSuggestions").Visible;
      _DistrictMenu.GetTool("DistrictSuggestions").Visible = false;
    }

    /// <summary>
    /// Puts back the suggestions tool visibility that BeforeCreateFullScreenToolbar saved.
    /// </summary>
    public void AfterResetFullScreenToolbar()
    {
      if (_DistrictMenu == null)
        return;
      _DistrictMenu.GetTool("DistrictSuggestions").Visible = _suggestionToolVisible;
    }

    /// <summary>
    /// Applies caption, tooltip, image, category and final ToolState to one tool, chosen by its
    /// key. It is used both on freshly added tools and on tools found in an existing menu.
    /// </summary>
    private void InitTool(ICustomTool tool)
    {
      if (tool == null)
        return;

      // All captions and tooltips come from DistrictManager.StringTable, and every case puts the
      // tool in the ToolCategory_District category.
      switch (tool.Key)
      {
        case "District":
          tool.Text = DistrictManager.StringTable.Get("tbDistrict_Caption");
          tool.TooltipText = DistrictManager.StringTable.Get("tbDistrict_Tooltip");
          tool.Category = DistrictManager.StringTable.Get("ToolCategory_District");
          // The top popup keeps MenuToolState.All, the only case here that uses that value
          // unchanged.
          tool.ToolState = MenuToolState.All;
          break;

        case "DistrictSuggestions":
          tool.Text = DistrictManager.StringTable.Get("tbDistrictSuggestions_Caption");
          tool.Image = props.Resources.ButtonImage_Suggestions;
          tool.TooltipText = DistrictManager.StringTable.Get("tbDistrictSuggestions_Tooltip");
          tool.Category = DistrictManager.StringTable.Get("ToolCategory_District");
          // Tools in the Premium group carry Premium with LayerOpen; the editing tools below carry
          // Standard with DocumentOpen | EditorWindowOpen.
          tool.ToolState = MenuToolState.LayerOpen | MenuToolState.Premium;
          break;

        case "DistrictGenerate":
          tool.Text = DistrictManager.StringTable.Get("tbDistrictGenerate_Caption");
          tool.Image = props.Resources.ButtonImage_Generate;
          tool.TooltipText = DistrictManager.StringTable.Get("tbDistrictGenerate_Tooltip");
          tool.Category = DistrictManager.StringTable.Get("ToolCategory_District");
          tool.ToolState = MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen | MenuToolState.Standard;
          break;

        case "DistrictGenerateMaxValue":
          tool.Text = DistrictManager.StringTable.Get("tbDistrictGenerateMaxValue_Caption");
          tool.Image = props.Resources.ButtonImage_Generate_Maximum;
          tool.TooltipText = DistrictManager.StringTable.Get("tbDistrictGenerateMaxValue_Tooltip");
          tool.Category = DistrictManager.StringTable.Get("ToolCategory_District");
          tool.ToolState = MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen | MenuToolState.Standard;
          break;

        case "DistrictInsertOwnerLayer":
        	tool.Text = DistrictManager.StringTable.Get("tbDistrictInsertOwnerLayer_Caption");
        	tool.Image = props.Resources.ButtonImage_InsertLayer;
        	tool.TooltipText = DistrictManager.StringTable.Get("tbDistrictInsertOwnerLayer_Tooltip");
        	tool.Category = DistrictManager.StringTable.Get("ToolCategory_District");
        	tool.ToolState = MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen | MenuToolState.Standard;
        	break;

      	case "DistrictGenerateWithLocations":
          tool.Text = DistrictManager.StringTable.Get("tbDistrictGenerateWithLocations_Caption");
          tool.Image = props.Resources.ButtonImage_GenerateWithLocations;
          tool.TooltipText = DistrictManager.StringTable.Get("tbDistrictGenerateWithLocations_Tooltip");
          tool.Category = DistrictManager.StringTable.Get("ToolCategory_District");
          tool.ToolState = MenuToolState.LayerOpen;
          break;

        case "DistrictOptimize":
          tool.Text = DistrictManager.StringTable.Get("tbDistrictOptimize_Caption");
          tool.Image = props.Resources.ButtonImage_Optimize;
          tool.TooltipText = DistrictManager.StringTable.Get("tbDistrictOptimize_Tooltip");
          tool.Category = DistrictManager.StringTable.Get("ToolCategory_District");
          tool.ToolState = MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen | MenuToolState.Standard;
          break;

        case "DistrictSplitMerge":
          tool.Text = DistrictManager.StringTable.Get("tbDistrictSplitMerge_Caption");
          tool.Image = props.Resources.ButtonImage_SplitAndMerge;
          tool.TooltipText = DistrictManager.StringTable.Get("tbDistrictSplitMerge_Tooltip");
          tool.Category = DistrictManager.StringTable.Get("ToolCategory_District");
          tool.ToolState = MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen | MenuToolState.Standard;
          break;

        case "DistrictGenerateRadius":
          tool.Text = DistrictManager.StringTable.Get("tbDistrictGenerateRadius_Caption");
          tool.Image = props.Resources.ButtonImage_GenerateRadius;
          tool.TooltipText = DistrictManager.StringTable.Get("tbDistrictGenerateRadius_Tooltip");
          tool.Category = DistrictManager.StringTable.Get("ToolCategory_District");
          tool.ToolState = MenuToolState.LayerOpen | MenuToolState.Premium;
          break;

        case "DistrictRegionReport":
          tool.Text = DistrictManager.StringTable.Get("tbDistrictRegionReport_Caption");
          tool.Image = props.Resources.ButtonImage_Report;
          tool.TooltipText = DistrictManager.StringTable.Get("tbDistrictRegionReport_Tooltip");
          tool.Category = DistrictManager.StringTable.Get("ToolCategory_District");
          tool.ToolState = MenuToolState.LayerOpen | MenuToolState.Premium;
          break;

        case "DistrictBestLocations":
          tool.Text = DistrictManager.StringTable.Get("tbDistrictBestLocations_Caption");
          tool.Image = props.Resources.ButtonImage_BestLocations;
          tool.TooltipText = DistrictManager.StringTable.Get("tbDistrictBestLocations_Tooltip");
          tool.Category = DistrictManager.StringTable.Get("ToolCategory_District");
          tool.ToolState = MenuToolState.LayerOpen | MenuToolState.Premium;
          break;

        case "DistrictSetOwnerNames":
          tool.Text = DistrictManager.StringTable.Get("tbDistrictSetOwnerNames_Caption");
          tool.Image = props.Resources.ButtonImage_SetOwnerNames;
          tool.TooltipText = DistrictManager.StringTable.Get("tbDistrictSetOwnerNames_Tooltip");
          tool.Category = DistrictManager.StringTable.Get("ToolCategory_District");
          tool.ToolState = MenuToolState.LayerOpen | MenuToolState.Premium;
          break;

				case "DistrictGenerateWizard":
					tool.Text = DistrictManager.StringTable.Get("tbDistrictGenerateWizard_Caption");
					tool.Image = props.Resources.ButtonImage_GenerateWizard;
					tool.TooltipText = DistrictManager.StringTable.Get("tbDistrictGenerateWizard_Tooltip");
					tool.Category = DistrictManager.StringTable.Get("ToolCategory_District");
					// All with the NoProject bit cleared, the same value DistrictStatisticReport
					// gets.
					tool.ToolState = MenuToolState.All & ~MenuToolState.NoProject;
					break;

        case "DistrictStatisticReport":
          tool.Text = DistrictManager.StringTable.Get("tbDistrictStatisticReport_Caption");
          tool.Image = props.Resources.ButtonImage_Statistik;
          tool.TooltipText = DistrictManager.StringTable.Get("tbDistrictStatisticReport_Tooltip");
          tool.Category = DistrictManager.StringTable.Get("ToolCategory_District");
					tool.ToolState = MenuToolState.All & ~MenuToolState.NoProject;
          break;

				case "DistrictSubstitutes":
					tool.Text = DistrictManager.StringTable.Get("tbDistrictSubstitutes_Caption");
					tool.Image = props.Resources.ButtonImage_Substitutes;
					tool.TooltipText = DistrictManager.StringTable.Get("tbDistrictSubstitutes_Tooltip");
					tool.Category = DistrictManager.StringTable.Get("ToolCategory_District");
					tool.ToolState = MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen | MenuToolState.Standard;
					break;

				// This is the only case that sets no image.
				case "DistrictRecalcInfrastructure":
					tool.Text = DistrictManager.StringTable.Get("tbDistrictRecalcInfrastructure_Caption");
					tool.TooltipText = DistrictManager.StringTable.Get("tbDistrictRecalcInfrastructure_Tooltip");
					tool.Category = DistrictManager.StringTable.Get("ToolCategory_District");
					tool.ToolState = MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen | MenuToolState.Standard;
					break;

        // The three lock buttons and the lock popup get a caption but no tooltip.
        case "DistrictLock":
          tool.Text = DistrictManager.StringTable.Get("tbDistrictLock_Caption");
          tool.Image = props.Resources.ButtonImage_Lock;
          tool.Category = DistrictManager.StringTable.Get("ToolCategory_District");
          tool.ToolState = MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen | MenuToolState.Standard;
          break;

        case "DistrictUnlock":
          tool.Text = DistrictManager.StringTable.Get("tbDistrictUnlock_Caption");
          tool.Image = props.Resources.ButtonImage_Unlock;
          tool.Category = DistrictManager.StringTable.Get("ToolCategory_District");
          tool.ToolState = MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen | MenuToolState.Standard;
          break;

        case "DistrictUnlockAll":
          tool.Text = DistrictManager.StringTable.Get("tbDistrictUnlockAll_Caption");
          tool.Image = props.Resources.ButtonImage_UnlockAll;
          tool.Category = DistrictManager.StringTable.Get("ToolCategory_District");
          tool.ToolState = MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen | MenuToolState.Standard;
          break;

        // The popup shows the same lock image as the DistrictLock button.
        case "DistrictLockMenu":
          tool.Text = DistrictManager.StringTable.Get("tbDistrictLockMenu_Caption");
          tool.Image = props.Resources.ButtonImage_Lock;
          tool.Category = DistrictManager.StringTable.Get("ToolCategory_District");
          tool.ToolState = MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen | MenuToolState.Standard;
          break;

        // Keys without a case are left exactly as they were.
        default:
          break;
      }
    }
  }
}
