/*
 * Builds and maintains the editor's custom menu, its two toolbars, the dockable error-checker
 * panel and the per-layer toggle images in the map control, and forwards clicks on them to
 * EditorManager. The constructor prepares the images and subscribes to GuiComponentAccessor
 * events, but the menu exists only after CreateEditorMenu runs; SetEditorActive,
 * EditorSessionCreated and most click handlers dereference _EditorMenu and rely on that order.
 * Three flags carry the state: whether an editor session exists, whether editing is active, and
 * whether the map-control image handler is subscribed, the last two being kept in step by
 * SetEditorActive. The error-checker panel is created on demand and shown or hidden through one
 * routine that also initializes or resets its content.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui.MapControl;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.EditorApi
{
	/// <summary>
	/// The GuiController handles events from GUI-components which are created by the application for an editor session.
	/// </summary>
	internal class GuiController
	{
		#region Private Fields

		/// <summary>
		/// Shared accessor singleton; every event subscription, menu lookup and dock-manager call
		/// in this class goes through it.
		/// </summary>
		private GuiComponentAccessor _GuiComponentAccessor = GuiComponentAccessor.Instance;

		private RegioApplication _RegioApp;

		//Components
		private ICustomMenu _EditorMenu;
		/// <summary>
		/// Created together with the controller; only its dockable wrapper is created lazily by
		/// CreateDockableErrorCheckerControl.
		/// </summary>
		private ErrorCheckerControl _ErrorCheckerControl = new ErrorCheckerControl();

		//finite state machine
		private bool _QueryMapControlLeftImagesHandlerConnected;
		/// <summary>
		/// Set by EditorSessionCreated and cleared by EditorSessionClosed; it gates the map-control
		/// images and decides whether StartEditor is enabled again after an exclusive window
		/// closes.
		/// </summary>
		private bool _EditorSessionCreated;
		/// <summary>
		/// Holds the last value applied by SetEditorActive; the Editor drop-down reads it so that
		/// ChangeSegmentation is only enabled while editing is active.
		/// </summary>
		private bool _IsEditorActive;

		//specially handled controls
		private IDockableControl _DockableErrorCheckerControl;
		/// <summary>
		/// Created in the constructor and released by Close, which nulls it so a second Close does
		/// nothing.
		/// </summary>
		private EditorOptionsControl _OptionsControl;

		//images for toggles shown in map control
		private CustomImageInfo _customImageInfoSnapLayerOn;
		/// <summary>
		/// Each On/Off pair shares one click handler and tooltip; which image of a pair is shown is
		/// decided per layer each time the map control queries its left images.
		/// </summary>
		private CustomImageInfo _customImageInfoSnapLayerOff;
		private CustomImageInfo _customImageInfoShowVerticesOn;
		private CustomImageInfo _customImageInfoShowVerticesOff;

		/// <summary>
		/// When true, CreateEditorMenu removes an existing menu and builds a new one instead of
		/// re-initializing the existing one.
		/// </summary>
		private bool _AlwaysCreateNewMenu;
		/// <summary>
		/// These three flags are cleared while UpdateStateButtons writes a state button's Checked
		/// value, so a CustomToolClick for that key arriving meanwhile returns without calling
		/// EditorManager.
		/// </summary>
		private bool _SeparateObjectPartClickHandlerEnabled = true;
		private bool _DeleteObjectPartClickHandlerEnabled = true;
		private bool _SplitObjectClickHandlerEnabled = true;

		//Plugin button visible states
		private bool _editorToolVisible = true;
		/// <summary>
		/// Saved by BeforeCreateFullScreenToolbar and restored by AfterCreateFullScreenToolbar; the
		/// initial true values apply if the After call runs without a preceding Before.
		/// </summary>
		private bool _editorToolbarVisible = true;
		private bool _editorToolbarVisibleInCustomizer = true;

	    /// <summary>
	    /// Combined with EditorManager.Guid to look up an editor menu that is already registered.
	    /// </summary>
	    private const string EDITOR_MENU_KEY = "EditorMenuKey";
		/// <summary>
		/// Toolbar holding only the Editor popup; it is the one attached to the application's main
		/// menu.
		/// </summary>
		private const string EDITOR_MAIN_TOOLBAR_KEY = "EditorMainToolbar";
		/// <summary>
		/// Toolbar carrying the editing buttons; full-screen handling hides and restores it by this
		/// key.
		/// </summary>
		private const string EDITOR_TOOLBAR_KEY = "EditorToolbar";
		/// <summary>
		/// Dock key of the error-checker panel, also exposed through ErrorCheckerControlKey.
		/// </summary>
		private const string ERRORCHECKER_CONTROL_KEY = "ErrorCheckerControl";

		// Toolbar states under the names another version gave them: a main window with an open
		// project is every state but NoProject, an active layout window every layout state.
		private const MenuToolState MainWindowOpen = MenuToolState.All & ~MenuToolState.NoProject;
		/// <summary>
		/// Used for AdjustImage and ChangeSegmentation when they are first added; InitTool
		/// afterwards assigns both of them MainWindowOpen.
		/// </summary>
		private const MenuToolState LayoutWindowActive = MenuToolState.Layout | MenuToolState.Map | MenuToolState.MapLayer;

	    #endregion

		#region Constructor

		/// <summary>
		/// Resolves the tooltip texts once, so the images keep the strings current at construction;
		/// the menu itself is not created here.
		/// </summary>
		public GuiController()
		{
			_RegioApp = EditorManager.Instance.RegioApplication;

			// create the option control
			_OptionsControl = new EditorOptionsControl();

			// create the images for the toogle buttons on the map
			_customImageInfoSnapLayerOn = new CustomImageInfo(Properties.Resources.MapControlImage_SnapLayer, 
				new CustomImageClickedHandler(SnapLayerSymbolClicked), EditorManager.StringTable.Get("TooltipText_Snap"));
			_customImageInfoSnapLayerOff = new CustomImageInfo(Properties.Resources.MapControlImage_NoSnapLayer, 
				new CustomImageClickedHandler(SnapLayerSymbolClicked), EditorManager.StringTable.Get("TooltipText_Snap"));
			_customImageInfoShowVerticesOn = new CustomImageInfo(Properties.Resources.MapControlImage_ShowVerticesOn, 
				new CustomImageClickedHandler(ShowVerticesSymbolClicked), EditorManager.StringTable.Get("TooltipText_ShowVertices"));
			_customImageInfoShowVerticesOff = new CustomImageInfo(Properties.Resources.MapControlImage_ShowVerticesOff, 
				new CustomImageClickedHandler(ShowVerticesSymbolClicked), EditorManager.StringTable.Get("TooltipText_ShowVertices"));

			// Handlers are live from here on, even before CreateEditorMenu runs, and several of
			// them use _EditorMenu.
			AttachListeners();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Only the options control is released; the event subscriptions and the editor menu stay
		/// in place.
		/// </summary>
		public void Close()
		{
			if (_OptionsControl != null)
			{
				_OptionsControl.Dispose();
				_OptionsControl = null;
			}
		}

		/// <summary>
		/// Takes one of three paths: without the Editor feature it removes any registered editor
		/// menu and returns; with an existing menu it refreshes texts and images through InitTool
		/// and recreates the editing toolbar if it is gone; otherwise it builds a new menu, its
		/// tools, both toolbars and the Editor popup, and registers it.
		/// </summary>
		public void CreateEditorMenu()
		{
			try
			{
				ICustomToolbar mainToolbar = null;
				// Yields null when no editor menu is registered yet, which leads to the build path
				// below.
				_EditorMenu = _GuiComponentAccessor.Menu.GetCustomMenu(EditorManager.Guid, EDITOR_MENU_KEY);

				// The feature check comes after the lookup so that a menu registered earlier can
				// be removed when the feature is no longer supported.
				if (!FeatureManager.SupportsFeature("Editor"))
				{
					if (_EditorMenu != null)
					{
						_GuiComponentAccessor.Menu.RemoveCustomMenu(_EditorMenu);
					}
					return;
				}

				if (_EditorMenu != null)
				{
					if (_AlwaysCreateNewMenu)
					{
						_GuiComponentAccessor.Menu.RemoveCustomMenu(_EditorMenu);
					}
					else
					{
						// Batches all changes on the reused menu between BeginUpdate and
						// EndUpdate; the early return comes after EndUpdate so the menu is not
						// left in update mode.
						_EditorMenu.BeginUpdate();
						// initialize attributes
						InitTool(_EditorMenu.GetTool("Editor"));
						InitTool(_EditorMenu.GetTool("StartEditor"));
						InitTool(_EditorMenu.GetTool("SeparateObjectPart"));
						InitTool(_EditorMenu.GetTool("SeparateObjectToParts"));
						InitTool(_EditorMenu.GetTool("MergeObjects"));
						InitTool(_EditorMenu.GetTool("MergeByValue"));
						InitTool(_EditorMenu.GetTool("DeleteObjectPart"));
						InitTool(_EditorMenu.GetTool("SplitObject"));
						InitTool(_EditorMenu.GetTool("ErrorCheck"));
						InitTool(_EditorMenu.GetTool("Generalize"));
						InitTool(_EditorMenu.GetTool("CopyObjectsTo"));
						InitTool(_EditorMenu.GetTool("AdjustImage"));
						InitTool(_EditorMenu.GetTool("ChangeSegmentation"));

						// A reused menu always starts in the inactive state, the same as a newly
						// built one.
						SetEditorActive(false);

						mainToolbar = _EditorMenu.GetToolbar(EDITOR_TOOLBAR_KEY);
						// Only a missing toolbar is rebuilt; an existing one keeps whatever tools
						// it already holds.
						if (mainToolbar == null)
						{
							mainToolbar = _EditorMenu.AddToolbar(EDITOR_TOOLBAR_KEY);
							mainToolbar.AddTool(_EditorMenu.GetTool("StartEditor"));
							mainToolbar.AddTool(_EditorMenu.GetTool("DeleteObjectPart"));
							mainToolbar.AddTool(_EditorMenu.GetTool("SeparateObjectPart"));
							mainToolbar.AddTool(_EditorMenu.GetTool("SeparateObjectToParts"));
							mainToolbar.AddTool(_EditorMenu.GetTool("MergeObjects"));
							mainToolbar.AddTool(_EditorMenu.GetTool("MergeByValue"));
							mainToolbar.AddTool(_EditorMenu.GetTool("CopyObjectsTo"));
							mainToolbar.AddTool(_EditorMenu.GetTool("SplitObject"));
							mainToolbar.AddTool(_EditorMenu.GetTool("ChangeSegmentation"));
							mainToolbar.AddTool(_EditorMenu.GetTool("Generalize"));
							mainToolbar.AddTool(_EditorMenu.GetTool("AdjustImage"));
						}
						mainToolbar.Text = EditorManager.StringTable.Get("ToolbarText_Editor");
						_EditorMenu.SaveWithDefaultMenu = true;
						_EditorMenu.EndUpdate();
						return;
					}
				}

				// The new menu is created from the guid alone; EDITOR_MENU_KEY is used only for
				// lookups.
				_EditorMenu = _GuiComponentAccessor.Menu.CreateCustomMenu(EditorManager.Guid);
				_EditorMenu.SaveWithDefaultMenu = true;

				// add tools
				ICustomTool startEditorTool = _EditorMenu.AddTool("StartEditor", CustomToolType.ButtonTool, MenuToolState.All & ~MenuToolState.Table);
				InitTool(startEditorTool);

				ICustomTool deleteObjectPartTool = _EditorMenu.AddTool("DeleteObjectPart", CustomToolType.StateButtonTool, MainWindowOpen);
				InitTool(deleteObjectPartTool);

				ICustomTool separateObjectPartTool = _EditorMenu.AddTool("SeparateObjectPart", CustomToolType.StateButtonTool, MainWindowOpen);
				InitTool(separateObjectPartTool);

				ICustomTool separateObjectToPartsTool = _EditorMenu.AddTool("SeparateObjectToParts", CustomToolType.ButtonTool, MainWindowOpen);
				InitTool(separateObjectToPartsTool);

				ICustomTool mergeObjects = _EditorMenu.AddTool("MergeObjects", CustomToolType.ButtonTool, MainWindowOpen);
				InitTool(mergeObjects);

				ICustomTool mergeByValue = _EditorMenu.AddTool("MergeByValue", CustomToolType.ButtonTool, MainWindowOpen);
				InitTool(mergeByValue);

				ICustomTool splitObjectTool = _EditorMenu.AddTool("SplitObject", CustomToolType.StateButtonTool, MainWindowOpen);
				InitTool(splitObjectTool);

				ICustomTool errorCheckerTool = _EditorMenu.AddTool("ErrorCheck", CustomToolType.StateButtonTool, MainWindowOpen);
				InitTool(errorCheckerTool);

				// The Editor popup is available in all states and collects every editor tool,
				// including ErrorCheck and ChangeSegmentation, which the editing toolbar does not
				// carry.
				ICustomTool editorTool = _EditorMenu.AddTool("Editor", CustomToolType.PopupTool, MenuToolState.All);
				InitTool(editorTool);

				ICustomTool generalizeTool = _EditorMenu.AddTool("Generalize", CustomToolType.ButtonTool, MainWindowOpen);
				InitTool(generalizeTool);

				// A popup whose entries are generated per layer each time it drops down, in
				// Handle_GuiComponentAccessor_BeforeCustomToolDropDown.
				ICustomTool copyObjectsTool = _EditorMenu.AddTool("CopyObjectsTo", CustomToolType.PopupTool, MainWindowOpen);
				InitTool(copyObjectsTool);

				ICustomTool adjustImageButton = _EditorMenu.AddTool("AdjustImage", CustomToolType.ButtonTool, LayoutWindowActive);
				InitTool(adjustImageButton);

				ICustomTool changeSegmentation = _EditorMenu.AddTool("ChangeSegmentation", CustomToolType.ButtonTool, LayoutWindowActive);
				InitTool(changeSegmentation);

				// Editing toolbar: ErrorCheck and ChangeSegmentation are reachable only through
				// the Editor popup.
				mainToolbar = _EditorMenu.AddToolbar(EDITOR_TOOLBAR_KEY);
				mainToolbar.Text = EditorManager.StringTable.Get("ToolbarText_Editor");
				mainToolbar.AddTool(startEditorTool);			
				mainToolbar.AddTool(separateObjectPartTool);
				mainToolbar.AddTool(separateObjectToPartsTool);
				mainToolbar.AddTool(deleteObjectPartTool);
				mainToolbar.AddTool(mergeObjects);
				mainToolbar.AddTool(mergeByValue);
				mainToolbar.AddTool(splitObjectTool);
				mainToolbar.AddTool(copyObjectsTool);
				mainToolbar.AddTool(generalizeTool);
				mainToolbar.AddTool(adjustImageButton);

				// The order of these calls fixes the positions used by ShowSeparatorBeforeTool
				// below.
				editorTool.AddTool(startEditorTool);
				editorTool.AddTool(separateObjectPartTool);
				editorTool.AddTool(separateObjectToPartsTool);
				editorTool.AddTool(deleteObjectPartTool);
				editorTool.AddTool(mergeObjects);
				editorTool.AddTool(mergeByValue);
				editorTool.AddTool(splitObjectTool);
				editorTool.AddTool(copyObjectsTool);
				editorTool.AddTool(changeSegmentation);
				editorTool.AddTool(generalizeTool);
				editorTool.AddTool(errorCheckerTool);
				editorTool.AddTool(adjustImageButton);

				// Counting the tools above from zero, separators fall before SeparateObjectPart,
				// MergeObjects, SplitObject, CopyObjectsTo, Generalize and AdjustImage; inserting
				// or moving a tool shifts these positions.
				editorTool.ShowSeparatorBeforeTool(1, true);
				editorTool.ShowSeparatorBeforeTool(4, true);
				editorTool.ShowSeparatorBeforeTool(6, true);
				editorTool.ShowSeparatorBeforeTool(7, true);
				editorTool.ShowSeparatorBeforeTool(9, true);
				editorTool.ShowSeparatorBeforeTool(11, true);


				// A second toolbar, distinct from mainToolbar above despite the similar name,
				// exists only to carry the Editor popup into the main menu.
				ICustomToolbar mainToolBar = _EditorMenu.AddToolbar(EDITOR_MAIN_TOOLBAR_KEY);
				mainToolBar.AddTool(editorTool);
				// The popup is placed at the position of the "Extras" key among the main menu
				// keys; SearchInArray yields -1 when that key is not present.
				mainToolBar.AddToMainMenu(new int[]
                {
                    SearchInArray("Extras",_GuiComponentAccessor.Menu.GetMainMenuKeys())
                });

			    // The menu is registered only after all tools and toolbars exist, so no partly
			    // built menu is registered.
			    _GuiComponentAccessor.Menu.AddCustomMenu(_EditorMenu);

				SetEditorActive(false);
			}
			catch (Exception exception)
			{
				// Any failure is passed to the accessor's handler, which may leave the menu partly
				// built and unregistered.
				GuiComponentAccessor.HandleUnexpectedException(this, exception);
			}
		}

		public GuiComponentAccessor GuiComponentAccessor
		{
			get { return _GuiComponentAccessor; }
		}

		public ErrorCheckerControl ErrorCheckerControl
		{
			get { return _ErrorCheckerControl; }
		}

		/// <summary>
		/// Creates the wrapper on first use; returns null only when the dock manager could not
		/// create it.
		/// </summary>
		public IDockableControl GetDockableErrorCheckerControl()
		{
			if (!CreateDockableErrorCheckerControl())
				return null;
			return _DockableErrorCheckerControl;
		}

		/// <summary>
		/// The public overload always writes the ErrorCheck button's Checked state as well.
		/// </summary>
		public void SetDockableErrorCheckerControlVisible(bool visible)
		{
			SetDockableErrorCheckerControlVisible(visible, true);
		}

		public string ErrorCheckerControlKey
		{
			get
			{
				return ERRORCHECKER_CONTROL_KEY;
			}
		}

		/// <summary>
		/// Only a panel that exists and is visible receives the new enabled state; a hidden panel
		/// is not updated.
		/// </summary>
		public void EnableGui(bool enable)
		{

			if (this._ErrorCheckerControl != null && _DockableErrorCheckerControl != null && _DockableErrorCheckerControl.IsVisible)
			{
				this._ErrorCheckerControl.EnableGui(enable);
			}
				
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Returns false when the dock manager gives back null, leaving the field null so that the
		/// next call tries again; the caption is set only when the wrapper is created.
		/// </summary>
		private bool CreateDockableErrorCheckerControl()
		{
			if (_DockableErrorCheckerControl == null)
			{
				// create control if not existing
				_DockableErrorCheckerControl = _GuiComponentAccessor.DockManager.CreateDockableControl(
					EditorManager.Instance.GetGuid(), ERRORCHECKER_CONTROL_KEY, _ErrorCheckerControl);
				if (_DockableErrorCheckerControl == null)
					return false;
				_DockableErrorCheckerControl.Text = EditorManager.StringTable.Get("ErrorCheckerControl_Text");
			}
			return true;
		}

		/// <summary>
		/// Traces: no wrapper and hide, returns at once; no wrapper and show, creates, docks,
		/// initializes and shows it; wrapper present with matching visibility and Initialized,
		/// returns unchanged; otherwise it initializes or resets the content, sets visibility and,
		/// if asked, the ErrorCheck check mark.
		/// </summary>
		private void SetDockableErrorCheckerControlVisible(bool visible, bool updateMenuButton)
		{
			// check if control is existing
			bool controlIsCustomized = false;
			// A missing wrapper means the panel has never been docked (or was dropped on a
			// workspace change), so showing it must also add it to the dock manager.
			if (_DockableErrorCheckerControl == null)
			{
				if (!visible)
					// the control is not visible -> nothing to do
					return;
				else
					// customize existing control
					controlIsCustomized = true;
			}

			// check if control alteady has the desired state (a control hidden while the editor
			// was inactive is still initialized, and hiding it for good resets it)
			if (_DockableErrorCheckerControl != null && _DockableErrorCheckerControl.IsVisible == visible && _ErrorCheckerControl.Initialized == visible)
				// control alteady has the desired state -> nothing to do
				return;

			// only if control shall be visible or if alteady existing -> create/get it
			if (_DockableErrorCheckerControl == null && !visible)
				return;

			// Creation can fail, in which case nothing is changed and the button keeps its state.
			if (!CreateDockableErrorCheckerControl())
				return;

			// Only a newly created wrapper is docked at the default position; an existing one
			// keeps its current dock state.
			if (controlIsCustomized)
				AddDockableErrorCheckerControlToDockManager();

			// Init on show and Reset on hide keep Initialized equal to the intended visibility,
			// which the early return above and SetEditorActive both rely on.
			if (visible)
				_ErrorCheckerControl.Init();
			else
				_ErrorCheckerControl.Reset();

			_DockableErrorCheckerControl.IsVisible = visible;
			// The ErrorCheck click passes false here because the button's Checked value already
			// holds the new state.
			if (updateMenuButton)
				_EditorMenu.GetTool("ErrorCheck").Checked = visible;
		}

		/// <summary>
		/// Hides and resets the panel and clears the ErrorCheck check mark, so the button matches a
		/// panel closed from its own frame.
		/// </summary>
		internal void DockableErrorCheckerControlClosed()
		{
			SetDockableErrorCheckerControlVisible(false);
		}

		/// <summary>
		/// Attaches event listeners to events of the application.
		/// </summary>
		private void AttachListeners()
		{
			_GuiComponentAccessor.CustomToolClick += Handle_GuiComponentAccessor_CustomToolClick;
			_GuiComponentAccessor.BeforeCustomToolDropDown += Handle_GuiComponentAccessor_BeforeCustomToolDropDown;
			_GuiComponentAccessor.ToolbarStartDrag += Handle_GuiComponentAccessor_ToolbarStartDrag;
			_GuiComponentAccessor.ToolbarEndDrag += Handle_GuiComponentAccessor_ToolbarEndDrag;
			_GuiComponentAccessor.RegioToolClick += Handle_GuiComponentAccessor_RegioToolClick;
			_GuiComponentAccessor.MainWindowClosing += Handle_GuiComponentAccessor_MainWindowClosing;

			// Lets the editor supply texts for progress descriptions that the host does not know.
			_GuiComponentAccessor.QueryUnknownProgressDescription += Handle_GuiComponentAccessor_QueryUnknownProgressDescription;

			// Exclusive windows temporarily lock StartEditor; see the two handlers near the end.
			_GuiComponentAccessor.BeforeOpenExclusiveWindow += Handle_GuiComponentAccessor_BeforeOpenExclusiveWindow;
			_GuiComponentAccessor.AfterCloseExclusiveWindow += Handle_GuiComponentAccessor_AfterCloseExclusiveWindow;

			_GuiComponentAccessor.AfterSetDefaultWorkspace += Handle_GuiComponentAccessor_AfterSetDefaultWorkspace;

			// Gives the controller a chance to empty the generated CopyObjectsTo entries before
			// menus are removed.
			_GuiComponentAccessor.BeforeRemoveCustomMenus += Handle_GuiComponentAccessor_BeforeRemoveCustomMenus;
		}

		/// <summary>
		/// Sets caption, tooltip, category, image and tool state for each known key, plus shortcuts
		/// for StartEditor (F8), ErrorCheck (F7) and three editing tools; a key not listed leaves
		/// the tool unchanged.
		/// </summary>
		private void InitTool(ICustomTool ct)
		{
			try
			{
				switch (ct.Key)
				{
					// The popup shares the StartEditor image.
					case "Editor":
						ct.Text = EditorManager.StringTable.Get("tbEditor_Caption");
						ct.TooltipText = EditorManager.StringTable.Get("tbEditor_Tooltip");
						ct.Category = EditorManager.StringTable.Get("ToolCategory_Editor");
						ct.Image = Properties.Resources.ButtonImage_StartEditor;
						ct.ToolState = MenuToolState.All;
						break;


					case "StartEditor":
						ct.Text = EditorManager.StringTable.Get("tbStartEditor_Caption");
						ct.TooltipText = EditorManager.StringTable.Get("tbStartEditor_Tooltip");
						ct.Category = EditorManager.StringTable.Get("ToolCategory_Editor");
						ct.Image = Properties.Resources.ButtonImage_StartEditor;
						ct.ToolState = MenuToolState.All & ~MenuToolState.Table;
						ct.Shortcut = Shortcut.F8;
						break;

					case "DeleteObjectPart":
						ct.Text = EditorManager.StringTable.Get("tbDeleteObjectPart_Caption");
						ct.TooltipText = EditorManager.StringTable.Get("tbDeleteObjectPart_Tooltip");
						ct.Category = EditorManager.StringTable.Get("ToolCategory_Editor");
						ct.Image = Properties.Resources.ButtonImage_DeleteObjectPart;
						ct.ToolState = MainWindowOpen;
						break;

					case "SeparateObjectPart":
						ct.Text = EditorManager.StringTable.Get("tbSeparateObjectPart_Caption");
						ct.TooltipText = EditorManager.StringTable.Get("tbSeparateObjectPart_Tooltip");
						ct.Category = EditorManager.StringTable.Get("ToolCategory_Editor");
						ct.Image = Properties.Resources.ButtonImage_SeparateObjectPart;
						ct.ToolState = MainWindowOpen;
						break;

					case "SeparateObjectToParts":
						ct.Text = EditorManager.StringTable.Get("tbSeparateObjectToParts_Caption");
						ct.TooltipText = EditorManager.StringTable.Get("tbSeparateObjectToParts_Tooltip");
						ct.Category = EditorManager.StringTable.Get("ToolCategory_Editor");
						ct.Image = Properties.Resources.ButtonImage_SeparateObjectToParts;
						ct.ToolState = MainWindowOpen;
						ct.Shortcut = Shortcut.CtrlShiftP;
						break;

					case "MergeObjects":
						ct.Text = EditorManager.StringTable.Get("tbMergeObjects_Caption");
						ct.TooltipText = EditorManager.StringTable.Get("tbMergeObjects_Tooltip");
						ct.Category = EditorManager.StringTable.Get("ToolCategory_Editor");
						ct.Image = Properties.Resources.ButtonImage_MergeObjects;
						ct.ToolState = MainWindowOpen;
						ct.Shortcut = Shortcut.CtrlShiftV;
						break;

					case "MergeByValue":
						ct.Text = EditorManager.StringTable.Get("tbMergeByValue_Caption");
						ct.TooltipText = EditorManager.StringTable.Get("tbMergeByValue_Tooltip");
						ct.Category = EditorManager.StringTable.Get("ToolCategory_Editor");
						ct.Image = Properties.Resources.ButtonImage_MergeByValue;
						ct.ToolState = MainWindowOpen;
						break;

					case "SplitObject":
						ct.Text = EditorManager.StringTable.Get("tbSplitObject_Caption");
						ct.TooltipText = EditorManager.StringTable.Get("tbSplitObject_Tooltip");
						ct.Category = EditorManager.StringTable.Get("ToolCategory_Editor");
						ct.Image = Properties.Resources.ButtonImage_SplitObject;
						ct.ToolState = MainWindowOpen;
						ct.Shortcut = Shortcut.CtrlShiftT;
						break;

					case "ErrorCheck":
						ct.Text = EditorManager.StringTable.Get("tbErrorCheck_Caption");
						ct.TooltipText = EditorManager.StringTable.Get("tbErrorCheck_Tooltip");
						ct.Category = EditorManager.StringTable.Get("ToolCategory_Editor");
						ct.Image = Properties.Resources.ButtonImage_ErrorChecker;
						ct.ToolState = MainWindowOpen;
						ct.Shortcut = Shortcut.F7;
						break;

					case "Generalize":
						ct.Text = EditorManager.StringTable.Get("tbGeneralize_Caption");
						ct.TooltipText = EditorManager.StringTable.Get("tbGeneralize_Tooltip");
						ct.Category = EditorManager.StringTable.Get("ToolCategory_Editor");
						ct.Image = Properties.Resources.ButtonImage_Generalize;
						ct.ToolState = MainWindowOpen;
						break;

					case "CopyObjectsTo":
						ct.Text = EditorManager.StringTable.Get("tbCopyObjectsTo_Caption");
						ct.TooltipText = EditorManager.StringTable.Get("tbCopyObjectsTo_Tooltip");
						ct.Category = EditorManager.StringTable.Get("ToolCategory_Editor");
						ct.Image = Properties.Resources.ButtonImage_CopyTo;
						ct.ToolState = MainWindowOpen;
						break;

					case "AdjustImage":
						ct.Text = EditorManager.StringTable.Get("tbAdjustImage_Caption");
						ct.TooltipText = EditorManager.StringTable.Get("tbAdjustImage_Tooltip");
						ct.Category = EditorManager.StringTable.Get("ToolCategory_Editor");
						ct.Image = Properties.Resources.ButtonImage_AdjustImage;
						ct.ToolState = MainWindowOpen;
						break;

					case "ChangeSegmentation":
						// The caption starts as the undefined variant; the Editor drop-down
						// handler swaps it according to the current work layer.
						ct.Text = EditorManager.StringTable.Get("tbChangeSegmentation_Undefined_Caption");
						ct.TooltipText = EditorManager.StringTable.Get("tbChangeSegmentation_Undefined_Tooltip");
						ct.Category = EditorManager.StringTable.Get("ToolCategory_Editor");
						ct.Image = Properties.Resources.ButtonImage_ChangeSegmentation;
						ct.ToolState = MainWindowOpen;
						break;
				}
			}
			catch (Exception exception)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, exception);
			}
		}

		/// <summary>
		/// Enables or disables every editing tool except StartEditor and the Editor popup, hides
		/// the map control's LayoutMode tool while active, subscribes or unsubscribes the
		/// map-control image handler, follows the panel's visibility, and locks or releases a fixed
		/// set of main-window tools.
		/// </summary>
		internal void SetEditorActive(bool active)
		{
			try
			{
				// logical part
				_EditorMenu.BeginUpdate();
				_EditorMenu.GetTool("SeparateObjectPart").Enabled = active;
				_EditorMenu.GetTool("SeparateObjectToParts").Enabled = active;
				_EditorMenu.GetTool("MergeObjects").Enabled = active;
				_EditorMenu.GetTool("MergeByValue").Enabled = active;
				_EditorMenu.GetTool("DeleteObjectPart").Enabled = active;
				_EditorMenu.GetTool("SplitObject").Enabled = active;
				_EditorMenu.GetTool("ErrorCheck").Enabled = active;
				_EditorMenu.GetTool("Generalize").Enabled = active;
				_EditorMenu.GetTool("CopyObjectsTo").Enabled = active;
				_EditorMenu.GetTool("AdjustImage").Enabled = active;
				_EditorMenu.GetTool("ChangeSegmentation").Enabled = active;
				_EditorMenu.EndUpdate();

				// LayoutMode is hidden while editing and shown again when editing stops.
				IntrinsicMenuController controller = _GuiComponentAccessor.GetIntrinsicMenuController(MenuContainerType.MapControl);
				controller.SetToolVisible("LayoutMode", !active);

				// The flag makes subscription idempotent: two calls with true attach the handler
				// once, and a call with false only detaches what was attached.
				if (active && !_QueryMapControlLeftImagesHandlerConnected)
				{
					_GuiComponentAccessor.QueryMapControlLeftImages += Handle_GuiComponentAccessor_QueryMapControlLeftImages;
					_QueryMapControlLeftImagesHandlerConnected = true;
				}
				else if (!active && _QueryMapControlLeftImagesHandlerConnected)
				{
					_GuiComponentAccessor.QueryMapControlLeftImages -= Handle_GuiComponentAccessor_QueryMapControlLeftImages;
					_QueryMapControlLeftImagesHandlerConnected = false;
				}

				// visible part
				if (active && _DockableErrorCheckerControl != null && _ErrorCheckerControl.Initialized)
				{
					_DockableErrorCheckerControl.IsVisible = true;
				}
				else if (!active && _DockableErrorCheckerControl != null && _ErrorCheckerControl.Initialized)
				{
					_DockableErrorCheckerControl.IsVisible = false;
				}

				// InsertPolygon depends on the activated work layer, so it is recalculated on
				// every change of editor state.
				UpdateInsertObjectButtons();
				IntrinsicMenuController mainWindowMenu = GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.Main);
				// The tools disabled here and those reset in the else branch form the same list;
				// adding a tool to one list without the other leaves it locked or never locked.
				if (active)
				{
					mainWindowMenu.BeginUpdate();
					mainWindowMenu.DisableTool("FilePageSetup");
					mainWindowMenu.DisableTool("FileDuplicateLayout");
					mainWindowMenu.DisableTool("LayoutNavigationNewSection");
					mainWindowMenu.DisableTool("FilePrintPreview");
					mainWindowMenu.DisableTool("FilePrint");
					mainWindowMenu.DisableTool("ViewZoom");
					mainWindowMenu.DisableTool("ViewLayout");
					mainWindowMenu.DisableTool("ViewFullScreen");
					mainWindowMenu.DisableTool("MapInsertObjectLegend");
					mainWindowMenu.DisableTool("TableConfigureGroups");
					mainWindowMenu.DisableTool("TableDataBrowser");
					mainWindowMenu.EndUpdate();
				}
				else
				{
					mainWindowMenu.BeginUpdate();
					mainWindowMenu.ResetToolDisabled("FilePageSetup");
					mainWindowMenu.ResetToolDisabled("FileDuplicateLayout");
					mainWindowMenu.ResetToolDisabled("LayoutNavigationNewSection");
					mainWindowMenu.ResetToolDisabled("FilePrintPreview");
					mainWindowMenu.ResetToolDisabled("FilePrint");
					mainWindowMenu.ResetToolDisabled("ViewZoom");
					mainWindowMenu.ResetToolDisabled("ViewLayout");
					mainWindowMenu.ResetToolDisabled("ViewFullScreen");
					mainWindowMenu.ResetToolDisabled("MapInsertObjectLegend");
					mainWindowMenu.ResetToolDisabled("TableConfigureGroups");
					mainWindowMenu.ResetToolDisabled("TableDataBrowser");
					mainWindowMenu.EndUpdate();
				}

				// Recorded last, so an exception earlier in the method leaves the previous value
				// in place.
				_IsEditorActive = active;
			}
			catch (Exception exception)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, exception);
			}
		}

		/// <summary>
		/// StartEditor stays disabled while a session exists, so a second session cannot be started
		/// from the menu.
		/// </summary>
		internal void EditorSessionCreated()
		{
			_EditorMenu.GetTool("StartEditor").Enabled = false;
			_EditorSessionCreated = true;
		}

		internal void EditorSessionClosed()
		{
			_EditorMenu.GetTool("StartEditor").Enabled = true;
			_EditorSessionCreated = false;
		}

		/// <summary>
		/// Sets each of the three state buttons' Checked from EditorForm.ClickType; since ClickType
		/// is one value, at most one of them ends up checked, e.g. SplitObject checks only
		/// SplitObject and unchecks the other two.
		/// </summary>
		internal void UpdateStateButtons()
		{
			// The previous flag value is saved and restored around each write, so a guard already
			// cleared by a caller stays cleared.
			bool oldSeparateObjectPartClickHandlerEnabled = _SeparateObjectPartClickHandlerEnabled;
			_SeparateObjectPartClickHandlerEnabled = false;
			_EditorMenu.GetTool("SeparateObjectPart").Checked = EditorManager.Instance.EditorForm.ClickType == frmEditor.EditorClickType.SeparateObjectPart;
			_SeparateObjectPartClickHandlerEnabled = oldSeparateObjectPartClickHandlerEnabled;

			oldSeparateObjectPartClickHandlerEnabled = _DeleteObjectPartClickHandlerEnabled;
			_DeleteObjectPartClickHandlerEnabled = false;
			_EditorMenu.GetTool("DeleteObjectPart").Checked = EditorManager.Instance.EditorForm.ClickType == frmEditor.EditorClickType.DeleteObjectPart;
			_DeleteObjectPartClickHandlerEnabled = oldSeparateObjectPartClickHandlerEnabled;

			oldSeparateObjectPartClickHandlerEnabled = _SplitObjectClickHandlerEnabled;
			_SplitObjectClickHandlerEnabled = false;
			_EditorMenu.GetTool("SplitObject").Checked = EditorManager.Instance.EditorForm.ClickType == frmEditor.EditorClickType.SplitObject;
			_SplitObjectClickHandlerEnabled = oldSeparateObjectPartClickHandlerEnabled;
		}

		/// <summary>
		/// Resets InsertPolygon to its default enabled state, then enables it only when the
		/// activated work layer belongs to the editor's map and is a polygon layer; any other
		/// layer, or none, leaves the reset state.
		/// </summary>
		internal void UpdateInsertObjectButtons()
		{
	
			MapLayer activatedWorkLayer = GuiComponentAccessor.ActivatedWorkLayer;

			IntrinsicMenuController mainWindowMenu = GuiComponentAccessor.GetIntrinsicMenuController(MenuContainerType.Main);
			mainWindowMenu.BeginUpdate();
			mainWindowMenu.ResetToolEnabledState("InsertPolygon");
			if (activatedWorkLayer != null && activatedWorkLayer.Map.Equals(EditorManager.Instance.Map) && activatedWorkLayer.Layer.Type == LayerType.Polygon)
			{
				mainWindowMenu.EnableTool("InsertPolygon");
			}
   
			mainWindowMenu.EndUpdate();
		}

		internal void UpdateAdjustImageButton()
		{
		}

		/// <summary>
		/// Refreshes the map control.
		/// </summary>
		internal void RefreshMapControl()
		{
			try
			{
				_GuiComponentAccessor.RefreshMapControl();
			}
			catch (Exception exception)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, exception);
			}
		}

		#endregion

		#region Symbols Handlers

		/// <summary>
		/// Cancel is set only after the toggle returns, so an exception leaves the click's default
		/// handling in place.
		/// </summary>
		private void SnapLayerSymbolClicked(MapLayer mapLayer, CancelEventArgs e)
		{
			try
			{
				EditorManager.Instance.ToggleSnapLayer(mapLayer);

				// Suppress standard behaviour
				e.Cancel = true;
			}
			catch (Exception exception)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, exception);
			}
		}

		private void ShowVerticesSymbolClicked(MapLayer mapLayer, CancelEventArgs e)
		{
			try
			{
				// Same pattern as the snap toggle, applied to vertex display.
				EditorManager.Instance.ToggleVertexDisplay(mapLayer);

				// Suppress standard behaviour
				e.Cancel = true;
			}
			catch (Exception exception)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, exception);
			}
		}

		#endregion

		#region Local Helpers

		/// <summary>
		/// Linear search with case-sensitive ordinal comparison; returns the first matching index,
		/// or -1 when no key matches.
		/// </summary>
		internal int SearchInArray(string value, string[] keys)
		{
			for (int i = 0; i < keys.Length; i++)
			{
				if (string.Equals(value, keys[i]))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Strips the "CopyObjectsTo" prefix from the generated key, e.g. "CopyObjectsToRoads"
		/// yields "Roads", and copies only when the editor has a map.
		/// </summary>
		private void CopyObjectsToClicked(string toolKey)
		{
			string layerKey = "";
			layerKey = toolKey.Substring(("CopyObjectsTo").Length, toolKey.Length - ("CopyObjectsTo").Length);

			if (EditorManager.Instance.Map != null)
			{
				EditorManager.Instance.mcCopyObjectsTo(layerKey);
			}
		}

		/// <summary>
		/// Docks the panel at the bottom rather than floating and hands the dock manager a 300 by
		/// 300 size and a point of 20, 50.
		/// </summary>
		private void AddDockableErrorCheckerControlToDockManager()
		{
			_DockableErrorCheckerControl.DockPosition = DockPosition.Bottom;
			_DockableErrorCheckerControl.IsFloating = false;
			_GuiComponentAccessor.DockManager.AddDockableControl(_DockableErrorCheckerControl,
				new Size(300, 300), new Point(20, 50));
		}

		private void RemoveDockableErrorCheckerControlFromDockManager()
		{
			_GuiComponentAccessor.DockManager.RemoveDockableControl(_DockableErrorCheckerControl);
		}
		#endregion

		#region Delegate Handlers

		/// <summary>
		/// Adds two images per qualifying layer, snap state first and vertex display second; layers
		/// outside the editor's layout, value layers, and all layers while no session exists get
		/// none.
		/// </summary>
		private void Handle_GuiComponentAccessor_QueryMapControlLeftImages(MapLayer mapLayer, Collection<CustomImageInfo> customImageInfos)
		{
			try
			{
				if (!_EditorSessionCreated || !mapLayer.Map.Layout.Equals(EditorManager.Instance.Layout))
					return;

				if (mapLayer.Layer.Type == LayerType.ValueLayer)
					return;

				if (EditorManager.Instance.IsSnapLayer(mapLayer))
				{
					customImageInfos.Add(_customImageInfoSnapLayerOn);
				}
				else
				{
					customImageInfos.Add(_customImageInfoSnapLayerOff);
				}

				if (EditorManager.Instance.IsVertexDisplayOn(mapLayer))
				{
					customImageInfos.Add(_customImageInfoShowVerticesOn);
				}
				else
				{
					customImageInfos.Add(_customImageInfoShowVerticesOff);
				}
			}
			catch (Exception exception)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, exception);
			}
		}

		private void Handle_GuiComponentAccessor_CustomToolClick(string toolKey)
		{
			try
			{
				// Generated per-layer entries are matched by prefix before the switch; the length
				// check keeps a click on the bare CopyObjectsTo popup out of this branch, and the
				// switch has no case for it, so it does nothing.
				if (toolKey.StartsWith("CopyObjectsTo") && toolKey.Length > "CopyObjectsTo".Length)
				{
					CopyObjectsToClicked(toolKey);
					return;
				}

				switch (toolKey)
				{
					case "StartEditor":
						EditorManager.Instance.mcShowEditor();
						break;

					case "SeparateObjectPart":
						// Returns while UpdateStateButtons is writing the check mark, so a
						// programmatic change does not start or stop a click mode.
						if (!_SeparateObjectPartClickHandlerEnabled)
							return;
						// The button's Checked value has already toggled by the time this handler
						// runs, so it is passed on as the requested on or off state.
						EditorManager.Instance.mcSeparateObjectPart(_EditorMenu.GetTool("SeparateObjectPart").Checked);
						break;

					case "SeparateObjectToParts":
						EditorManager.Instance.mcSeparateSelectedObjectsToParts();
						break;

					case "MergeObjects":
						EditorManager.Instance.mcMergeSelectedObjects();
						break;

					case "MergeByValue":
						EditorManager.Instance.mcMergeByValue();
						break;

					case "DeleteObjectPart":
						if (!_DeleteObjectPartClickHandlerEnabled)
							return;
						EditorManager.Instance.mcDeleteObjectPart(_EditorMenu.GetTool("DeleteObjectPart").Checked);
						break;

					case "SplitObject":
						if (!_SplitObjectClickHandlerEnabled)
							return;
						EditorManager.Instance.mcSplitObject(_EditorMenu.GetTool("SplitObject").Checked);
						break;

					case "ErrorCheck":
						// The menu button is not written back here, since its check state is the
						// source of the request.
						SetDockableErrorCheckerControlVisible(_EditorMenu.GetTool("ErrorCheck").Checked, false);
						break;
					case "Generalize":
						EditorManager.Instance.mcGeneralize();
						break;
					case "AdjustImage":
						EditorManager.Instance.mcAdjustImage();
						break;
					case "ChangeSegmentation":
						EditorManager.Instance.mcChangeSegmentation();
						break;
				}
			}
			catch (Exception exception)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, exception);
			}
		}

		/// <summary>
		/// Rebuilds dynamic content just before a drop-down opens: the CopyObjectsTo target list,
		/// or the ChangeSegmentation caption and enabled state when the Editor popup opens.
		/// </summary>
		private void Handle_GuiComponentAccessor_BeforeCustomToolDropDown(string toolKey)
		{
			Map map = EditorManager.Instance.Map;
			try
			{
				if (toolKey == "CopyObjectsTo")
				{
					ICustomTool copyObjectsToTool = _EditorMenu.GetTool("CopyObjectsTo");

					// Clear list
					while (copyObjectsToTool.ToolCount > 0)
					{
						copyObjectsToTool.RemoveTool(0);
					}
					Collection<Layer> layers = new Collection<Layer>();
					if (map != null && map.WorkLayer != null)
					{
						// Walks the map layers from the last index down, so the list order is the
						// reverse of MapLayers.
						for (int i = map.MapLayers.Count - 1; i >= 0; --i)
						{
							// A target must not be a member layer, the work layer or a member of
							// it, must not be listed already (one Layer can back several map
							// layers), and must share the work layer's type or pair polygon with
							// line segments; e.g. a polygon work layer offers polygon and
							// line-segment layers.
							if (map.MapLayers[i].Layer.MemberLayer == null &&
								!map.MapLayers[i].IsWorkLayer &&
								!map.MapLayers[i].Layer.IsMemberLayerOf(map.WorkLayer.Layer) &&
								!layers.Contains(map.MapLayers[i].Layer) &&
								(map.WorkLayer.Layer.Type == map.MapLayers[i].Layer.Type ||
								map.WorkLayer.Layer.Type == LayerType.Polygon &&
								map.MapLayers[i].Layer.Type == LayerType.LineSegments ||
								map.WorkLayer.Layer.Type == LayerType.LineSegments &&
								map.MapLayers[i].Layer.Type == LayerType.Polygon))
							{
								// The key is the prefix plus the layer key, which
								// CopyObjectsToClicked strips again on click.
								ICustomTool allLayersTool = copyObjectsToTool.AddTool("CopyObjectsTo" + map.MapLayers[i].Layer.Key, CustomToolType.ButtonTool, MainWindowOpen);
								allLayersTool.Text = map.MapLayers[i].Layer.Name;
								layers.Add(map.MapLayers[i].Layer);
							}
						}
					}
				}
				else if (toolKey == "Editor")
				{
					ICustomTool changeSegmentationTool = _EditorMenu.GetTool("ChangeSegmentation");
					// Without a polygon work layer the tool shows the undefined caption and is
					// disabled regardless of editor state.
					if (map == null || map.WorkLayer == null || map.WorkLayer.Layer.Type != LayerType.Polygon)
					{
						changeSegmentationTool.Text = EditorManager.StringTable.Get("tbChangeSegmentation_Undefined_Caption");
						changeSegmentationTool.TooltipText = EditorManager.StringTable.Get("tbChangeSegmentation_Undefined_Tooltip");
						changeSegmentationTool.Enabled = false;
					}
					else if (map.WorkLayer.Layer.IsSegmented)
					{
						changeSegmentationTool.Text = EditorManager.StringTable.Get("tbChangeSegmentation_ToUnsegmented_Caption");
						changeSegmentationTool.TooltipText = EditorManager.StringTable.Get("tbChangeSegmentation_ToUnsegmented_Tooltip");
						// While editing is inactive the enabled state set by SetEditorActive is
						// kept, so the tool stays disabled.
						if (_IsEditorActive)
							changeSegmentationTool.Enabled = true;
					}
					else
					{
						changeSegmentationTool.Text = EditorManager.StringTable.Get("tbChangeSegmentation_ToSegmented_Caption");
						changeSegmentationTool.TooltipText = EditorManager.StringTable.Get("tbChangeSegmentation_ToSegmented_Tooltip");
						if (_IsEditorActive)
							changeSegmentationTool.Enabled = true;
					}
				}
			}
			catch (Exception exception)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, exception);
			}
		}

		/// <summary>
		/// Empties the generated per-layer entries so none of them remain in the CopyObjectsTo
		/// popup when the custom menus are removed.
		/// </summary>
		private void Handle_GuiComponentAccessor_BeforeRemoveCustomMenus()
		{
			if (_EditorMenu != null)
			{
				ICustomTool copyObjectsToTool = _EditorMenu.GetTool("CopyObjectsTo");

				// Clear list
				while (copyObjectsToTool.ToolCount > 0)
				{
					copyObjectsToTool.RemoveTool(0);
				}
			}
		}

		/// <summary>
		/// While a toolbar is dragged, a maximized editor form stops handling layout events; the
		/// end-drag handler turns them back on.
		/// </summary>
		private void Handle_GuiComponentAccessor_ToolbarStartDrag()
		{
			try
			{
				if (EditorManager.Instance.EditorForm != null && EditorManager.Instance.EditorForm.WindowState == System.Windows.Forms.FormWindowState.Maximized)
				{
					//I know EditorForm is no layout element but our Editor form needs to be handled like that to suppress caption rendering. Caption is rendered by MainWindow
					//because this is needed if no layout is opened.
					EditorManager.Instance.EditorForm.CanHandleLayoutEvent = false;
				}
			}
			catch (Exception exception)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, exception);
			}
		}

		/// <summary>
		/// Re-enables layout handling and forces a layout pass to catch up on changes skipped
		/// during the drag.
		/// </summary>
		private void Handle_GuiComponentAccessor_ToolbarEndDrag()
		{
			try
			{
				if (EditorManager.Instance.EditorForm != null && EditorManager.Instance.EditorForm.WindowState == System.Windows.Forms.FormWindowState.Maximized)
				{
					EditorManager.Instance.EditorForm.CanHandleLayoutEvent = true;
					//I know EditorForm is no layout element but our Editor form needs to be handled like that to suppress caption rendering. Caption is rendered by MainWindow
					//because this is needed if no layout is opened.
					EditorManager.Instance.EditorForm.PerformLayout();
				}
			}
			catch (Exception exception)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, exception);
			}
		}

		/// <summary>
		/// Acts only during a session: Save As and closing commands ask about unsaved changes and
		/// cancel the command if the user declines; the closing commands then end the session; Save
		/// All always saves, and Save saves only when the editor form is the active MDI child.
		/// </summary>
		private void Handle_GuiComponentAccessor_RegioToolClick(string ToolKey, CancelEventArgs cea)
		{
			if (!EditorManager.Instance.IsSessionCreated)
				return;

			if (ToolKey == "FileSaveAs")
			{
				if (!EditorManager.Instance.ContinueClosingIfDirty())
					cea.Cancel = true;		// Regio needs the event to do the "save layout as" command
			}
			else if (ToolKey == "WindowCloseAll" || ToolKey == "FileCloseProject" || ToolKey == "FileExit")
			{			
				if (!EditorManager.Instance.ContinueClosingIfDirty())
				{
					cea.Cancel = true;
					return;
				}

				EditorManager.Instance.CloseSession();
				return;
			}
			else if (ToolKey == "FileSaveAll")
			{
				EditorManager.Instance.mcSave();
			}
			else if (ToolKey == "FileSave" && EditorManager.Instance.EditorForm.MdiParent.ActiveMdiChild.Equals(EditorManager.Instance.EditorForm))
			{
				EditorManager.Instance.mcSave();
			}
		}

		/// <summary>
		/// Closing the main window is vetoed when the session has unsaved changes and the user
		/// declines to continue.
		/// </summary>
		private void Handle_GuiComponentAccessor_MainWindowClosing(CancelEventArgs e)
		{
			if (!EditorManager.Instance.IsSessionCreated)
				return;

			if (!EditorManager.Instance.ContinueClosingIfDirty())
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Returns true and fills description only for keys in the editor's string table; otherwise
		/// it returns false and leaves description unchanged.
		/// </summary>
		private bool Handle_GuiComponentAccessor_QueryUnknownProgressDescription(string descriptionKey, object[] formatArgs, ref string description)
		{
			if (EditorManager.StringTable.Contains(descriptionKey))
			{
				description = EditorManager.StringTable.Get(descriptionKey, formatArgs);
				return true;
			}
			return false;
		}

		/// <summary>
		/// StartEditor is locked while an exclusive window is open.
		/// </summary>
		private void Handle_GuiComponentAccessor_BeforeOpenExclusiveWindow()
		{
			_EditorMenu.GetTool("StartEditor").Enabled = false;
		}

		private void Handle_GuiComponentAccessor_AfterCloseExclusiveWindow()
		{
			// Restored only when no session exists, matching EditorSessionCreated and
			// EditorSessionClosed.
			_EditorMenu.GetTool("StartEditor").Enabled = !_EditorSessionCreated;
		}

		/// <summary>
		/// Hiding resets the panel and unchecks the button; dropping the wrapper afterwards means
		/// the next show creates a new one and docks it again.
		/// </summary>
		private void Handle_GuiComponentAccessor_AfterSetDefaultWorkspace()
		{
			//invisible and remove on workspace change...
			SetDockableErrorCheckerControlVisible(false, true);
			_DockableErrorCheckerControl = null;
		}

		/// <summary>
		/// Saves the current visibility of the Editor popup and the editing toolbar, then hides
		/// both while the full-screen toolbar is built.
		/// </summary>
		internal void BeforeCreateFullScreenToolbar()
		{
			// Without the Editor feature there is no editor menu to hide.
			if (_EditorMenu == null)
				return;
			_editorToolVisible = _EditorMenu.GetTool("Editor").Visible;
			_editorToolbarVisible = _EditorMenu.GetToolbar(EDITOR_TOOLBAR_KEY).Visible;
			_editorToolbarVisibleInCustomizer = _EditorMenu.GetToolbar(EDITOR_TOOLBAR_KEY).VisibleInCustomizer;

			_EditorMenu.GetTool("Editor").Visible = false;
			_EditorMenu.GetToolbar(EDITOR_TOOLBAR_KEY).Visible = false;
			_EditorMenu.GetToolbar(EDITOR_TOOLBAR_KEY).VisibleInCustomizer = false;
		}

		/// <summary>
		/// Restores the values saved by BeforeCreateFullScreenToolbar, or true if it did not run.
		/// </summary>
		internal void AfterCreateFullScreenToolbar()
		{
			if (_EditorMenu == null)
				return;
			_EditorMenu.GetTool("Editor").Visible = _editorToolVisible;
			_EditorMenu.GetToolbar(EDITOR_TOOLBAR_KEY).Visible = _editorToolbarVisible;
			_EditorMenu.GetToolbar(EDITOR_TOOLBAR_KEY).VisibleInCustomizer = _editorToolbarVisibleInCustomizer;
		}

		#endregion
	}
}
