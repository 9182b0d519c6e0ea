using System;
using System.ComponentModel;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;

namespace SymeLor.GeoMarketing.Gui
{
	internal partial class GuiManager
	{
		#region Listeners

		/// <summary>
		/// Attaches the GUI manager to the toolbar it created and to the application it serves.
		/// Runs once from Initialize, after the main form, toolbar, status bar and dock manager
		/// exist.
		/// </summary>
		private void InitListeners()
		{
			// Every built-in tool click of the ribbon, the menus and the status bar navigation
			// arrives here (plug-ins had their chance in the toolbar already).
			_Toolbar.Click += new Toolbar.ToolbarClickHandler(Handle_Toolbar_Click);
			_Toolbar.QueryActiveDoc += new Toolbar.QueryActiveDocHandler(Handle_Toolbar_QueryActiveDoc);
			_Toolbar.QueryMapPerspective += delegate(ref float rotation, ref float tilt, ref float tiltAxis)
			{
				Map map = GetActiveMap();
				if (map != null) { rotation = map.RotationAngle; tilt = map.TiltAngle; tiltAxis = map.TiltAxisAngle; }
			};
			_mainForm.MapPerspectiveControl.RotationChanged += delegate(float angle) { SetMapPerspective(map => map.RotationAngle = angle); };
			_mainForm.MapPerspectiveControl.TiltChanged += delegate(float angle) { SetMapPerspective(map => map.TiltAngle = angle); };
			_mainForm.MapPerspectiveControl.TiltAxisChanged += delegate(float angle) { SetMapPerspective(map => map.TiltAxisAngle = angle); };
			// the background scale slider shows and sets the active map's background scale factor
			_Toolbar.QueryMapDetail += delegate(ref float detail) { Map map = GetActiveMap(); if (map != null) detail = map.BackgroundScaleFactor; };
			_mainForm.MapDetailControl.MapDetailChanged += delegate(float detail) { SetMapPerspective(map => map.BackgroundScaleFactor = detail); };

			// Tool states follow the project: nothing but the project-less tools without one.
			_Application.ProjectLoaded += new DefaultHandler(Handle_Application_ProjectChanged);
			_Application.ProjectLoaded += new DefaultHandler(LoadSessionFromProject);
			_Application.ProjectClosed += new DefaultHandler(Handle_Application_ProjectChanged);
			// The ribbon's bookmark list shows the project's bookmarks: those of an opened project,
			// none after closing, and the list again when one is made, imported or deleted.
			_Application.ProjectLoaded += new DefaultHandler(Handle_Application_ProjectBookmarksChanged);
			_Application.ProjectClosed += new DefaultHandler(Handle_Application_ProjectBookmarksChanged);
			_Application.ProjectBookmarksChanged += new DefaultHandler(Handle_Application_ProjectBookmarksChanged);
			// A closing project takes the presentation or layout element dialog of the presentations
			// pane along (the individual format has no dialog: the pane keeps its format tab).
			_Application.StartClosingProject += delegate { _mainForm.PresentationsControl.ShowPresentation(null, LayerPresentationType.Individual); };
			// ... and the active map's work layer: the layer tools follow its type.
			_Application.MapLayerStateChanged += delegate { CurrentStateChanged(); };
			// ... and the project's layers: tools that need a layer of a kind (an owner layer for
			// Report District) follow a layer made or deleted while the same window stays active.
			_Application.ProjectContentChanged += delegate { UpdateToolbarState(); };
			_Application.UndoStackChanged += new UndoStackChangedHandler(Handle_Application_UndoStackChanged);
			// The ribbon's page list follows the pages of the active layout (an Undo that drops a
			// page other than the shown one), as the status bar's page count does.
			_Application.LayoutPagesChanged += new LayoutPagesChangedHandler(UpdateLayoutNavigation);
			// A renamed layout or layer renames its window, the window's tab and its window list entry.
			_Application.ResourceRenamed += delegate(string key, string name) { _mainForm.ResourceRenamed(key, name); _Toolbar.RenameWindowListEntry(key, name); };
			// The status bar's map extent and scale follow each zoom of the active map (Fit All,
			// the wheel, Zoom Back), not only its activation and inserts.
			_Application.ZoomRectChanged += delegate(Map map) { if (IsMapActive(map)) { ShowMapExtentInStatusBar(map); ShowMapScaleInStatusBar(map); } };

			// The colour pickers of the fast format popups apply the picked colour to the
			// selection.
			_mainForm.SolidColorControl.ColorSelected += new EventHandler(Handle_SolidColorControl_ColorSelected);
			_mainForm.TextColorControl.ColorSelected += new EventHandler(Handle_TextColorControl_ColorSelected);
			_mainForm.PenColorControl.ColorSelected += new EventHandler(Handle_PenColorControl_ColorSelected);
			// So does a pick in a tab of the presentations pane's format tab.
			_mainForm.PresentationsControl.IndividualFormatControl.PropertySet += new EventHandler(Handle_IndividualFormatControl_PropertySet);

			// The cancel button of the status bar stops the running progress.
			_StatusBar.Cancel += new EventHandler(Handle_StatusBar_Cancel);

			// The layer list's selection: the format pane and the layer tools follow the selected layers.
			_mainForm.MapControl.SelectionChanged += delegate { CurrentStateChanged(); };
			// The layer list's "open table" (context menu, double click) opens each layer's table window.
			_mainForm.MapControl.OpenTable += delegate(MapLayer[] maplayers) { foreach (MapLayer ml in maplayers) SetResourceVisible(ml.Layer, true); };
			// The layer list's export of a layer, as the ribbon's ExportLayer tool.
			_mainForm.MapControl.ExportLayerClicked += new MapControl.MapControl.ExportLayerHandler(mcMapExportLayer);
			// The layer list's copy and paste of a layer and its layer defaults.
			_mainForm.MapControl.CopyLayerClicked += new MapControl.MapControl.CopyLayerHandler(mcMapCopyLayerToClipboard);
			_mainForm.MapControl.PasteLayerClicked += new MapControl.MapControl.PasteLayerHandler(mcMapPasteLayerFromClipboard);
			_mainForm.MapControl.QueryMapLayerInClipboard += delegate(ref bool isInClipboard) { isInClipboard = IsMapLayerInClipboard(); };
			_mainForm.MapControl.SaveDefaultSettingsClicked += new MapControl.MapControl.CopyLayerHandler(SaveLayerDefaults);
			_mainForm.MapControl.LoadDefaultSettingsClicked += new MapControl.MapControl.CopyLayerHandler(LoadLayerDefaults);
			// The layer list's "go to member layer" and "go to owner layer": that layer becomes the map's work layer.
			_mainForm.MapControl.GoToMemberLayerClicked += delegate(MapLayer ml) { GoToLayer(ml.Map, ml.Layer.MemberLayer); };
			_mainForm.MapControl.GoToOwnerLayerClicked += delegate(string layerKey) { GoToLayer(_mainForm.MapControl.Map, _mainForm.MapControl.Map.Layout.Project.Layers[layerKey]); };
			// The layer's presentation chosen in the map's property editor opens in the presentations pane.
			_mainForm.MapControl.LayerPresentationChangeRequest += delegate(MapLayer ml, LayerPresentationType lpt, bool transparent) { _mainForm.PresentationsControl.ShowPresentation(ml, lpt); };

			// The project explorer's commands on resources and folders.
			ProjectExplorerControl pe = _mainForm.ProjectExplorer;
			pe.OpenResourcesClicked += delegate(object[] args) { mcFileOpenResources((string[])args[0]); };
			pe.OpenResourcesInDesignClicked += new CommonEventHandler(Handle_ProjectExplorer_OpenResourcesInDesign);
			pe.RemoveResourcesClicked += delegate(object[] args) { mcDeleteResources((string[])args[0]); };
			pe.NewLayoutClicked += new CommonEventHandler(Handle_ProjectExplorer_NewLayout);
			pe.NewFolderClicked += new CommonEventHandler(Handle_ProjectExplorer_NewFolder);
			pe.DeleteFolderClicked += new CommonEventHandler(Handle_ProjectExplorer_DeleteFolder);
			pe.FolderRenamed += delegate(object[] args) { _Application.Project.SearchFolder((string)args[0], (ProjectResourceType)args[2]).Name = (string)args[1]; };
			pe.ResourceRenamed += delegate(object[] args) { _Application.Project.GetResource((string)args[0]).Name = (string)args[1]; };
			pe.ResourcesMoved += new CommonEventHandler(Handle_ProjectExplorer_ResourcesMoved);
			pe.FolderMoved += delegate(object[] args) { ((ProjectFolder)args[0]).Parent = (ProjectFolder)args[1]; };
			pe.TemplateFilesDropped += new CommonEventHandler(Handle_ProjectExplorer_TemplateFilesDropped);
			pe.ExportResourceClicked += new CommonEventHandler(Handle_ProjectExplorer_ExportResource);
			pe.ExportDefaultLayoutTemplateClicked += delegate(object[] args) { mcFileExportDefaultLayoutTemplate((string)args[0]); };
			pe.ImportLayoutClicked += new CommonEventHandler(Handle_ProjectExplorer_ImportLayout);
			pe.CopyResourceToClipboardClicked += delegate(object[] args) { mcFileCopyResourceToClipboard((string)args[0]); };
			pe.PasteResourceFromClipboardClicked += delegate(object[] args) { mcFilePasteResourceFromClipboard((string)args[0]); };
			pe.DuplicateLayout += delegate(object[] args) { DuplicateLayout((string)args[0]); };
			pe.CreateCentroidLayerClicked += delegate(object[] args) { CreateCentroidLayer((string)args[0]); };
			pe.DuplicatePage += new PagePreview.PageClickedEventHandler(mcLayoutNavigationDuplicatePage);
			pe.DuplicateSection += new PagePreview.PageClickedEventHandler(mcLayoutNavigationDuplicateSection);
			pe.ElementActivated += new ElementActivatedHandler(Handle_ProjectExplorer_ElementActivated);

			// The overview pane's page pictures: a click shows the page, the context menu's page
			// commands act on the page clicked.
			PagePreview pp = _mainForm.PagePreview;
			pp.PageClicked += new PagePreview.PageClickedEventHandler(mcLayoutNavigatePage);
			pp.PageNew += new PagePreview.PageClickedEventHandler(InsertPage);
			pp.PageDelete += new PagePreview.PageClickedEventHandler(DeletePage);
			pp.PageNewSection += new PagePreview.PageClickedEventHandler(NewSection);
			pp.DuplicatePage += new PagePreview.PageClickedEventHandler(mcLayoutNavigationDuplicatePage);
			pp.DuplicateSection += new PagePreview.PageClickedEventHandler(mcLayoutNavigationDuplicateSection);

			// A template or background map folder chosen in the template explorer becomes the
			// setting.
			_mainForm.TemplateExplorer.TemplatePathChanged += delegate(object[] args) { _Application.Settings.TemplatePath = (string)args[0]; };
			_mainForm.TemplateExplorer.BackgroundMapsPathChanged += delegate(object[] args) { _Application.Settings.BackgroundMapsPath = (string)args[0]; };
			// the map info tools' captions show the info settings (radius, buffer, drive distance and time)
			_Toolbar.UpdateMapInfoSettingsToolStrings();
			_Application.SettingChanged += delegate(Settings.SettingType st, object oldValue, object newValue) { _Toolbar.UpdateMapInfoSettingsToolStrings(); };
			// The template folder of the setting (chosen there or in the options) is the one the
			// backend imports from, the explorer lists and a layer export starts in.
			_Application.SettingChanged += delegate(Settings.SettingType st, object oldValue, object newValue)
			{
				if (st != Settings.SettingType.TemplatePath)
					return;
				_Application.InternalApplication.SetTemplateRootDir(_Application.Settings.TemplatePath);
				_mainForm.TemplateExplorer.TemplatePath = _Application.Settings.TemplatePath;
				_mainForm.TemplateExplorer.TemplateFolder = _Application.TemplateRoot;
				_CurrentDirectory_ExportLayerAsTemplate = _Application.Settings.TemplatePath;
			};
		}

		private void Handle_StatusBar_Cancel(object sender, EventArgs e)
		{
			_Cancelled = true;
		}

		private void Handle_ProjectExplorer_OpenResourcesInDesign(object[] args)
		{
			mcFileOpenResources((string[])args[0]);
			frmLayer layerForm = _mainForm.ActiveMdiChild as frmLayer;
			if (layerForm != null)
			{
				layerForm.DesignViewEnabled = true;
				UpdateToolbarState();
			}
		}

		/// <summary>
		/// A new layout in the folder the explorer names (the root when it is no layout folder).
		/// </summary>
		private void Handle_ProjectExplorer_NewLayout(object[] args)
		{
			ProjectFolder folder = _Application.Project.SearchFolder((string)args[0], ProjectResourceType.Layout);
			Layout newLayout = _Application.Project.NewLayout(CreateNameForNewLayout(), folder, RegioApplication.Settings.DefaultLayoutSize, RegioApplication.Settings.UseDefaultTemplates);
			SetResourceVisible(newLayout, true);
		}

		/// <summary>
		/// A new folder below the named one (args: parent folder key, empty for the root, and the
		/// resource type).
		/// </summary>
		private void Handle_ProjectExplorer_NewFolder(object[] args)
		{
			ProjectResourceType type = (ProjectResourceType)args[1];
			ProjectFolder parent = (string)args[0] == "" ? null : _Application.Project.SearchFolder((string)args[0], type);
			ProjectFolderCollection folders = parent != null ? parent.Folders : _Application.Project.ProjectFolderRoot(type).Folders;
			string name = StringTable.Get("DefaultNewFolderName");
			for (int i = 2; folders.Exist(name); i++)
				name = StringTable.Get("DefaultNewFolderName") + " (" + i + ")";
			// the project explorer puts the new folder into rename mode
			_mainForm.ProjectExplorer.EditFolderKey = folders.Add(name).Key;
		}

		private void Handle_ProjectExplorer_DeleteFolder(object[] args)
		{
			ProjectFolder folder = _Application.Project.SearchFolder((string)args[0]);
			if (folder == null)
				return;
			// The folder goes with its resources, which are deleted (and confirmed) first.
			if (!_Application.Project.IsFolderEmpty(folder) && !mcDeleteResources(_Application.Project.GetFolderResources(folder)))
				return;
			_Application.Project.ProjectFolderRoot(folder.ResourceType).DeleteFolder(folder);
		}

		/// <summary>
		/// Moves the resources into the target folder; the target is a folder or, when a resource
		/// was dropped on a resource, that resource's folder.
		/// </summary>
		private void Handle_ProjectExplorer_ResourcesMoved(object[] args)
		{
			string targetKey = (string)args[0];
			ProjectFolder target = _Application.Project.SearchFolder(targetKey);
			if (target == null)
			{
				ProjectResource targetResource = _Application.Project.GetResource(targetKey);
				if (targetResource == null)
					return;
				target = targetResource.Folder;
			}
			foreach (string key in (string[])args[1])
				_Application.Project.GetResource(key).Folder = target;
		}

		/// <summary>
		/// Templates dropped on a folder (args: templates or file names, folder key) are imported
		/// into it, after the user chose how to treat layers the project already has.
		/// </summary>
		private void Handle_ProjectExplorer_TemplateFilesDropped(object[] args)
		{
			System.Collections.ArrayList templates, projectLayers;
			if (!ContinueImportingLayers((System.Collections.ArrayList)args[0], out templates, out projectLayers) || templates == null || templates.Count == 0)
				return;
			try
			{
				_Application.Project.ImportTemplates(templates, (string)args[1]);
			}
			catch (RegioApplicationException e)
			{
				GuiMessages.ShowError(e.Message);
			}
		}

		/// <summary>
		/// A layout (args: key, as template) is saved as a layout file, a layer (args: key) as a
		/// layer file.
		/// </summary>
		private void Handle_ProjectExplorer_ExportResource(object[] args)
		{
			ProjectResource resource = _Application.Project.GetResource((string)args[0]);
			if (resource is Layer)
			{
				MapLayer mapLayer = null;
				Map map = GetActiveMap();
				if (map != null && map.MapLayers.Exists(resource.Key))
					mapLayer = map.MapLayers[resource.Key];
				if (mapLayer != null)
					mcMapExportLayer(mapLayer);
				else
					ExportLayerAsTemplate((Layer)resource);
			}
			else if (resource is Layout)
			{
				ExportLayoutToFile((Layout)resource, (bool)args[1]);
			}
		}

		private void ExportLayerAsTemplate(Layer layer)
		{
			LayerExportFormat[] formats = RegioApplication.GetAvailableLayerExportFormats();
			if (formats == null || formats.Length == 0)
				return;
			using (frmExportLayerAsTemplate dlg = new frmExportLayerAsTemplate())
			{
				dlg.Init(layer.Name, formats, Tools.RemoveLastBackslashFromPath(_CurrentDirectory_ExportLayerAsTemplate));
				if (dlg.ShowDialog(_mainForm) != DialogResult.OK || !GuiTools.CheckFileAccessRW(dlg.Filename))
					return;
				try
				{
					_Application.Project.ExportLayerAsTemplate(layer, dlg.Filename, dlg.LayerExportFormat, true, dlg.Layername);
					_CurrentDirectory_ExportLayerAsTemplate = System.IO.Path.GetDirectoryName(dlg.Filename);
					_mainForm.TemplateExplorer.RefreshExplorer();
				}
				catch (Exception ex)
				{
					HandleException_ExportLayerAsTemplate(ex);
				}
			}
		}

		private void ExportLayoutToFile(Layout layout, bool asTemplate)
		{
			using (frmExportLayout dlg = new frmExportLayout())
			{
				dlg.Init(layout.Name, asTemplate ? RegioApplication.Settings.TemplatePath : RegioApplication.Settings.ProjectPath, asTemplate);
				if (dlg.ShowDialog(_mainForm) != DialogResult.OK || !GuiTools.CheckFileAccessRW(dlg.Filename))
					return;
				_Application.Project.LoadResource(layout);
				try
				{
					using (System.IO.FileStream fs = System.IO.File.Create(dlg.Filename))
						_Application.Project.ExportLayout(layout, fs, asTemplate, true, dlg.Layoutname);
				}
				finally
				{
					_Application.Project.CloseResource(layout);
				}
			}
		}

		/// <summary>
		/// Imports a layout file (args: as template, target folder key) into the project and
		/// shows it.
		/// </summary>
		private void Handle_ProjectExplorer_ImportLayout(object[] args)
		{
			bool asTemplate = (bool)args[0];
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Title = StringTable.Get(asTemplate ? "DlgCaption_ImportLayoutTemplate" : "DlgCaption_ImportLayoutFromFile");
			dlg.Filter = StringTable.Get(asTemplate ? "DlgFilterName_LayoutTemplates" : "DlgFilterName_LayoutFiles");
			dlg.CheckFileExists = true;
			if (dlg.ShowDialog(_mainForm) != DialogResult.OK)
				return;
			ProjectFolder folder = _Application.Project.SearchFolder((string)args[1], ProjectResourceType.Layout);
			using (System.IO.FileStream fs = new System.IO.FileStream(dlg.FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
			{
				Layout layout;
				try
				{
					layout = _Application.Project.ImportLayout(fs, folder);
				}
				catch (FormatException)
				{
					// A file that holds no layout, or a cut one, is refused with the program's message.
					GuiMessages.ShowError(StringTable.Get("Msg_CannotImportLayout", dlg.FileName));
					return;
				}
				if (layout != null)
					SetResourceVisible(layout, true);
			}
		}

		/// <summary>
		/// An element chosen in the document structure is shown: its layout opens on its page and
		/// the element is selected.
		/// </summary>
		private void Handle_ProjectExplorer_ElementActivated(Layout layout, Section section, Page page, LayoutElement element)
		{
			SetResourceVisible(layout, true);
			LayoutControl lc = GetLayoutControl(layout);
			if (lc == null || page == null)
				return;
			lc.SetPage(layout.GetPageIndex(page));
			if (element != null)
			{
				lc.SelectAllElements(false);
				lc.SelectElement(element.Key, true);
			}
		}

		private void Handle_SolidColorControl_ColorSelected(object sender, EventArgs e)
		{
			// a pick closes the popup of the tool that shows the palette, as a click on a menu item does
			((PopupControlContainerTool)_Toolbar.UltraToolbarsManager.Tools["FastFormatSolidBrush"]).ClosePopup();
			ApplySolidColor(_mainForm.SolidColorControl.SelectedColor);
		}

		private void Handle_IndividualFormatControl_PropertySet(object sender, EventArgs e)
		{
			Presentations.Version13.IndividualFormatControl_v13 format = _mainForm.PresentationsControl.IndividualFormatControl;
			switch (format.SelectedType)
			{
				case Presentations.Version13.IndividualFormatControl_v13.FILL: ApplyBrush(format.SelectedBrush); break;
				case Presentations.Version13.IndividualFormatControl_v13.PEN: ApplyPen(format.SelectedPen); break;
				case Presentations.Version13.IndividualFormatControl_v13.SYMBOL: ApplySymbol(format.SelectedSymbol); break;
				case Presentations.Version13.IndividualFormatControl_v13.FONT: ApplyFont(format.SelectedFont); break;
				case Presentations.Version13.IndividualFormatControl_v13.SHADOW: ApplyShadow(format.SelectedShadow); break;
			}
		}

		private void Handle_TextColorControl_ColorSelected(object sender, EventArgs e)
		{
			((PopupControlContainerTool)_Toolbar.UltraToolbarsManager.Tools["FastFormatFontColor"]).ClosePopup();
			ApplyTextColor(_mainForm.TextColorControl.SelectedColor);
		}

		private void Handle_PenColorControl_ColorSelected(object sender, EventArgs e)
		{
			((PopupControlContainerTool)_Toolbar.UltraToolbarsManager.Tools["FastFormatPenColor"]).ClosePopup();
			ApplyPenColor(_mainForm.PenColorControl.SelectedColor);
		}

		private void Handle_Application_ProjectChanged()
		{
			CurrentStateChanged();
			UpdateUndoRedoButton();
			// The title names the opened project's file, as Save As of a new project sets it; the program's name without one.
			_mainForm.Text = _Application.IsProjectOpen && _Application.Project.FileName != null ? Shared.Tools.ExtractFileName(_Application.Project.FileName) : RegioApplication.Name;
		}

		private void Handle_Application_ProjectBookmarksChanged()
		{
			_Toolbar.InitMapBookmarks(_Application.Project == null ? null : _Application.Project.GetBookmarks());
		}

		private void Handle_Application_UndoStackChanged(ProjectResource resource)
		{
			UpdateUndoRedoButton();
		}

		/// <summary>
		/// Tells the toolbar the key and name of the document in the active window; the key stays
		/// unchanged and the name is empty while no document window is active.
		/// </summary>
		private void Handle_Toolbar_QueryActiveDoc(ref string ActiveDocKey, out string ActiveDocName)
		{
			ActiveDocName = "";
			ProjectResource resource = GetActiveResource();
			if (resource != null)
			{
				ActiveDocKey = resource.Key;
				ActiveDocName = resource.Name;
			}
		}

		#endregion

		#region Toolbar click

		/// <summary>
		/// Carries out a built-in tool: the API's RegioToolClick is raised first and may cancel
		/// the click; otherwise the key is dispatched to its mc* method. Tools that pass a value
		/// (combo boxes, the go-to box, the window list) hand it over in args.
		/// </summary>
		private void Handle_Toolbar_Click(string ToolKey, params object[] args)
		{
			CancelEventArgs e = new CancelEventArgs(false);
			Raise_RegioToolClick(ToolKey, e);
			if (e.Cancel)
				return;

			if (ToolKey.StartsWith("MapInfos") && ToolKey != "MapInfos")
			{
				mcMapInfo(ToolKey);
				return;
			}
			LayerPresentationType shadingType;
			if (ShadingToolTypes.TryGetValue(ToolKey, out shadingType))
			{
				mcShadingPresentation(shadingType);
				return;
			}
			if (ToolKey.StartsWith("InsertAutoText") && ToolKey != "InsertAutoText")
			{
				// The key names the placeholder that layout texts replace, e.g. [Date]; the numbering keys
				// name no placeholder: they insert the position and count ones that the Backend replaces.
				string autoText = "[" + ToolKey.Substring("InsertAutoText".Length) + "]";
				if (ToolKey == "InsertAutoTextPageNumbering")
					autoText = AutoTextStrings.PagePositionInLayout + " / " + AutoTextStrings.PageCountInLayout;
				else if (ToolKey == "InsertAutoTextPageNumberingForSection")
					autoText = AutoTextStrings.PagePositionInSection + " / " + AutoTextStrings.PageCountInSection;
				else if (ToolKey == "InsertAutoTextSectionNumbering")
					autoText = AutoTextStrings.SectionPosition + " / " + AutoTextStrings.SectionCount;
				mcInsertAutoText(autoText);
				return;
			}
			// A combo box's click (Return in its box) comes without a value: the value comes with its value change.
			if (_Toolbar.UltraToolbarsManager.Tools.Exists(ToolKey) && _Toolbar.UltraToolbarsManager.Tools[ToolKey] is ComboBoxTool && (args == null || args.Length == 0))
				return;

			switch (ToolKey)
			{
				case "FastFormatFontFamily":
					mcFastFormatFontFamily((string)args[0]);
					break;
				case "FastFormatFontSize":
					mcFastFormatFontSize((float)args[0]);
					break;
				case "FastFormatParagraphStyle":
					mcFastFormatParagraphStyle((TextElementCategory)args[0]);
					break;
				case "FastFormatPen":
					mcFastFormatPen((RgPen)args[0]);
					break;
				case "FastFormatSymbol":
					mcFastFormatSymbol((RgSymbol)args[0]);
					break;
				case "ViewZoom":
					mcViewZoom((int)args[0]);
					break;
				case "LayoutNavigationPage":
					mcLayoutNavigatePage((int)args[0]);
					break;
				case "LayoutNavigationMasterPage":
					mcLayoutNavigationMasterPage(((StateButtonTool)_Toolbar.UltraToolbarsManager.Tools[ToolKey]).Checked);
					break;
				case "LayoutNavigationInsertPage":
					mcLayoutNavigationInsertPage(GetActivePageIndex());
					break;
				case "LayoutNavigationDeletePage":
					mcLayoutNavigationDeletePage(GetActivePageIndex());
					break;
				case "LayoutNavigationDuplicatePage":
					mcLayoutNavigationDuplicatePage(GetActivePageIndex());
					break;
				case "LayoutNavigationDuplicateSection":
					mcLayoutNavigationDuplicateSection(GetActivePageIndex());
					break;
				case "LayoutNavigationNewSection":
					mcLayoutNavigationNewSection(GetActivePageIndex());
					break;
				case "MapGotoBookmark":
					mcMapGotoBookmark((MapBookmark)args[0]);
					break;
				case "WindowList":
					mcWindowList((string)args[0]);
					break;
				case "WindowAlignHorizontal":
				case "WindowAlignVertical":
				case "WindowCascade":
					mcWindowAlign(ToolKey);
					break;
				case "GoToBox":
					// The search's marker for no searchable background map is told as a message, as the
					// import wizard's position dialog tells it.
					string found = mcGoTo((string)args[0]);
					if (found == "NoSearchableBackgroundMapContained")
						GuiMessages.ShowMessage(StringTable.Get(found));
					else
						_Toolbar.SetGoToTooltip(found);
					break;
				case "MapSectionFitAll":
					mcMapSectionFit(MapFitType.All);
					break;
				case "MapSectionFitSelected":
					mcMapSectionFit(MapFitType.SelectedObjects);
					break;
				case "MapSectionFitSelectedMapElements":
					mcMapSectionFit(MapFitType.SelectedMapElements);
					break;
				case "MapExportLayer":
				case "ExportLayer":
					foreach (MapLayer maplayer in SelectedMapLayers)
						mcMapExportLayer(maplayer);
					break;
				case "CalculateTableValues":
					mcCalculateTableValues();
					break;
				case "CalculateLocationAllocation":
					mcCalculateLocationAllocation();
					break;
				case "ShadingWizard":
				case "ShowPresentationWizard":
					ShowPresentationWizard();
					break;
				case "FileSaveAs":
					mcFileSaveAs();
					break;
				case "FileImport":
					mcFileImport();
					break;
				case "FileExport":
					mcFileExport();
					break;
				case "FileNewDefaultMap":
					CreateDefaultMap();
					break;
				case "FileReplaceLayer":
					QuickStart.ExecTask("ExecTask_ReplaceProjectLayer");
					break;
				case "FileUpdateImport":
					QuickStart.ExecTask("ExecTask_UpdateLocations");
					break;
				case "ReportCompositionList":
					QuickStart.ExecTask("ExecTask_CompositionList");
					break;
				case "ReportLocationRanking":
					QuickStart.ExecTask("ExecTask_LocationRanking");
					break;
				case "ReportGrowthOptions":
					QuickStart.ExecTask("ExecTask_CalcGrowthOptions");
					break;
				case "FileNewLayout":
					mcFileNewLayout();
					break;
				case "FileNewLayoutLandscape":
					mcFileNewLayout(true);
					break;
				case "FileNewLayoutPortrait":
					mcFileNewLayout(false);
					break;
				case "MyLocation":
				case "MyMap":
				case "MyPersonal":
				case "MyTerritory":
					_Toolbar.ShowTabGroup(ToolKey);
					break;
				case "InsertRect":
					mcSetClickType(LayoutClickType.InsertRect);
					break;
				case "InsertCircle":
					mcSetClickType(LayoutClickType.InsertCircle);
					break;
				case "InsertRoundRect":
					mcSetClickType(LayoutClickType.InsertRoundRect);
					break;
				case "InsertPolyline":
					mcSetClickType(LayoutClickType.InsertPolyline);
					break;
				case "InsertPolygon":
					mcSetClickType(LayoutClickType.InsertPolygon);
					break;
				case "InsertPoint":
					mcSetClickType(LayoutClickType.InsertPoint);
					break;
				case "InsertText":
					mcSetClickType(LayoutClickType.InsertText);
					break;
				case "InsertOle":
					mcSetClickType(LayoutClickType.InsertOle);
					break;
				case "InsertMap":
					mcSetClickType(LayoutClickType.InsertMap);
					break;
				case "InsertTable":
					mcSetClickType(LayoutClickType.InsertTable);
					break;
				case "InsertChart":
					mcSetClickType(LayoutClickType.InsertChart);
					break;
				case "InsertPointLayer":
				case "InsertAreaLayer":
				case "InsertLineLayer":
				case "InsertObjectLayer":
				case "InsertRegionLayer":
					mcInsertLayer(ToolKey);
					break;
				case "InsertGrid":
					mcSetClickType(LayoutClickType.InsertGrid);
					break;
				case "InsertTOC":
					// A layout holds one table of contents: the program's check refuses a second with its message.
					if (GetActiveLayout() == null || canInsertToc())
						mcSetClickType(LayoutClickType.InsertTOC);
					break;
				case "InsertSymbolFromFile":
					mcSetClickType(LayoutClickType.InsertImageFromFile);
					break;
				case "InsertSymbolFromPalette":
					mcSetClickType(LayoutClickType.InsertImageFromPalette);
					break;
				case "InsertLegend":
					mcSetClickType(LayoutClickType.InsertLegend);
					break;
				case "InsertMapScale":
					mcSetClickType(LayoutClickType.InsertMapScale);
					break;
				case "InsertNorthArrow":
					mcSetClickType(LayoutClickType.InsertNorthArrow);
					break;
				case "CalculateCircles":
				case "MapCreateCircles":
					mcCalculateCircles();
					break;
				case "CalculateHuff":
					mcCalculateHuff();
					break;
				case "CalculateIndex":
					mcCalculateIndex();
					break;
				case "CalculateLocalPotential":
					mcCalculateLocalPotential();
					break;
				case "CalculateRoutedDistances":
					mcCalculateRoutedDistances();
					break;
				case "CalculateScore":
					mcCalculateScore();
					break;
				case "CalculateVoronoi":
					mcCalculateVoronoi();
					break;
				case "CalculateZones":
				case "CalculateIsochroneAreas":
				case "CalculationIsochrones":
					mcCalculateZones();
					break;
				case "DataSortAsc":
					mcDataSortAsc();
					break;
				case "DataSortDel":
					mcDataSortDel();
					break;
				case "DataSortDesc":
					mcDataSortDesc();
					break;
				case "DataSortMulti":
					mcDataSortMulti();
					break;
				case "DataTableDesign":
					mcDataTableDesign();
					break;
				case "EditCopy":
					mcEditCopy();
					break;
				case "EditCut":
					mcEditCut();
					break;
				case "EditDelete":
					mcEditDelete();
					break;
				case "EditFind":
					mcEditFind();
					break;
				case "EditGroup":
					mcEditGroup();
					break;
				case "EditPaste":
					mcEditPaste();
					break;
				case "EditPasteFormat":
					mcEditPasteFormat();
					break;
				case "EditRedo":
					mcEditRedo();
					break;
				case "EditSelectAll":
					mcEditSelectAll();
					break;
				case "EditSelectDownToLast":
					mcEditSelectDownToLast();
					break;
				case "EditSelectReset":
					mcEditSelectReset();
					break;
				case "EditSelectReverse":
					mcEditSelectReverse();
					break;
				case "EditSelectUpToFirst":
					mcEditSelectUpToFirst();
					break;
				case "EditSelectedToTop":
					mcEditSelectedToTop();
					break;
				case "EditUndo":
					mcEditUndo();
					break;
				case "EditUngroup":
					mcEditUngroup();
					break;
				case "ExtrasReportConfig":
					mcExtrasReportConfig();
					break;
				case "FastFormatFontBigger":
					mcFastFormatFontBigger();
					break;
				case "FastFormatFontBold":
					mcFastFormatFontBold();
					break;
				case "FastFormatFontHalo":
					mcFastFormatFontHalo(ToolKey);
					break;
				case "FastFormatFontItalic":
					mcFastFormatFontItalic();
					break;
				case "FastFormatFontRectangle":
					mcFastFormatFontRectangle(ToolKey);
					break;
				case "FastFormatFontSmaller":
					mcFastFormatFontSmaller();
					break;
				case "FastFormatPenBigger":
					mcFastFormatPenBigger();
					break;
				case "FastFormatPenSmaller":
					mcFastFormatPenSmaller();
					break;
				case "FastFormatSymbolBigger":
					mcFastFormatSymbolBigger();
					break;
				case "FastFormatSymbolSmaller":
					mcFastFormatSymbolSmaller();
					break;
				case "FileCloseProject":
					mcFileCloseProject();
					break;
				case "FileDuplicateLayout":
					mcFileDuplicateLayout();
					break;
				case "FileExit":
					mcFileExit();
					break;
				case "FileNewProject":
					mcFileNewProject();
					break;
				case "FileOpenProject":
					mcFileOpenProject();
					break;
				case "FileProjectProperties":
					mcFileProjectProperties();
					break;
				case "FileReorg":
					mcFileReorg();
					break;
				case "FileSave":
					mcFileSave();
					break;
				case "FileSaveAll":
					mcFileSaveAll();
					break;
				case "FilePageSetup":
					mcFilePageSetup();
					break;
				case "FileTogglePageFormat":
					mcFileTogglePageFormat();
					break;
				case "FileSendMapAsMail":
					mcFileSendMapAsMail();
					break;
				case "FilePrintPreview":
					mcFilePrintPreview();
					break;
				case "FilePrintMultipleLayouts":
					mcFilePrintMultipleLayouts();
					break;
				case "FileSlideshow":
					mcFileSlideshow();
					break;
				case "FileWebApplication":
					mcFileWebApplication();
					break;
				case "FileTransferLayerData":
					mcFileTransferLayerData();
					break;
				case "FormatAlignBottom":
					mcFormatAlignBottom();
					break;
				case "FormatAlignHorizontal":
					mcFormatAlignHorizontal();
					break;
				case "FormatAlignLeft":
					mcFormatAlignLeft();
					break;
				case "FormatAlignRight":
					mcFormatAlignRight();
					break;
				case "FormatAlignTop":
					mcFormatAlignTop();
					break;
				case "FormatAlignVertical":
					mcFormatAlignVertical();
					break;
				case "FormatArrangeHorizontal":
					mcFormatArrangeHorizontal();
					break;
				case "FormatArrangeVertical":
					mcFormatArrangeVertical();
					break;
				case "FormatCenterHorizontal":
					mcFormatCenterHorizontal();
					break;
				case "FormatCenterVertical":
					mcFormatCenterVertical();
					break;
				case "FormatFill":
					mcFormatFill();
					break;
				case "FormatFillSpread":
					mcFormatFillSpread();
					break;
				case "FormatFont":
					mcFormatFont();
					break;
				case "FormatLine":
					mcFormatLine();
					break;
				case "FormatOrderOneDown":
					mcFormatOrderOneDown();
					break;
				case "FormatOrderOneUp":
					mcFormatOrderOneUp();
					break;
				case "FormatOrderToBack":
					mcFormatOrderToBack();
					break;
				case "FormatOrderToFront":
					mcFormatOrderToFront();
					break;
				case "FormatProperty":
					mcFormatProperty();
					break;
				case "FormatShadow":
					mcFormatShadow();
					break;
				case "FormatSizeBoth":
					mcFormatSizeBoth();
					break;
				case "FormatSizeHeight":
					mcFormatSizeHeight();
					break;
				case "FormatSizeWidth":
					mcFormatSizeWidth();
					break;
				case "FormatSymbol":
					mcFormatSymbol();
					break;
				case "FormatTable":
					mcFormatTable();
					break;
				case "HelpContent":
					mcHelpContent();
					break;
				case "HelpHotline":
					mcHelpHotline();
					break;
				case "InsertAddress":
					mcInsertAddress();
					break;
				case "LayoutNavigationFirst":
					mcLayoutNavigationFirst();
					break;
				case "LayoutNavigationLast":
					mcLayoutNavigationLast();
					break;
				case "LayoutNavigationNext":
					mcLayoutNavigationNext();
					break;
				case "LayoutNavigationPrevious":
					mcLayoutNavigationPrevious();
					break;
				case "MapAddToOwner":
					mcMapAddToOwner();
					break;
				case "MapAggregateSelectedObjects":
					mcMapAggregateSelectedObjects();
					break;
				case "MapBookmarkExport":
					mcMapBookmarkExport();
					break;
				case "MapBookmarkImport":
					mcMapBookmarkImport();
					break;
				case "MapBookmarkNext":
					mcMapBookmarkNext();
					break;
				case "MapBookmarkPrevious":
					mcMapBookmarkPrevious();
					break;
				case "MapCaptionArrange":
					mcMapCaptionArrange();
					break;
				case "MapCaptionAuto":
					mcMapCaptionAuto();
					break;
				case "MapCaptionConfig":
					mcMapCaptionConfig();
					break;
				case "MapCaptionOff":
					mcMapCaptionOff();
					break;
				case "MapCaptionOn":
					mcMapCaptionOn();
					break;
				case "MapCopyRegion":
					mcMapCopyRegion();
					break;
				case "MapCutLayers":
					mcMapCutLayers();
					break;
				case "MapFilterEdit":
					mcMapFilterEdit();
					break;
				case "MapFilterOnOff":
					mcMapFilterOnOff();
					break;
				case "MapFilterRemove":
					mcMapFilterRemove();
					break;
				case "MapGrid":
					mcMapGrid();
					break;
				case "MapHideAllObjectsExceptSelected":
					mcMapHideAllObjectsExceptSelected();
					break;
				case "MapHideObjects":
					mcMapHideObjects();
					break;
				case "MapLayoutGenerator":
					mcMapLayoutGenerator();
					break;
				case "MapLoadLayerDefaultSettings":
					mcMapLoadLayerDefaultSettings();
					break;
				case "MapManageBookmarks":
					mcMapManageBookmarks();
					break;
				case "MapNewBookmark":
					mcMapNewBookmark();
					break;
				case "MapOptimizeLayerOrder":
					mcMapOptimizeLayerOrder();
					break;
				case "MapPasteLayerFromClipboard":
					mcMapPasteLayerFromClipboard();
					break;
				case "MapPasteRegion":
					mcMapPasteRegion();
					break;
				case "MapProjection":
					mcMapProjection();
					break;
				case "MapRemoveDuplicatePoints":
					mcMapRemoveDuplicatePoints();
					break;
				case "MapRemoveFromOwner":
					mcMapRemoveFromOwner();
					break;
				case "MapRearrangeObjects":
					mcSetClickType(LayoutClickType.ReArrange);
					break;
				case "MapSaveLayerDefaultSettings":
					mcMapSaveLayerDefaultSettings();
					break;
				case "MapSectionZoom":
					mcSetClickType(LayoutClickType.Zoom);
					break;
				case "MapSectionPan":
					mcSetClickType(LayoutClickType.Pan);
					break;
				case "EditSelectClick":
					mcSetClickType(LayoutClickType.Select);
					break;
				case "EditSelectByRadius":
					mcSetClickType(LayoutClickType.SelectByRadius);
					break;
				case "EditSelectByPolygon":
					mcSetClickType(LayoutClickType.SelectByPolygon);
					break;
				case "EditSelectByDriveDistance":
				case "SelectByDriveDistance":
					mcSetClickType(LayoutClickType.SelectByDriveDistance);
					break;
				case "EditSelectByDriveTime":
				case "SelectByDriveTime":
					mcSetClickType(LayoutClickType.SelectByDriveTime);
					break;
				case "MapSectionZoomBack":
					mcMapSectionZoomBack();
					break;
				case "MapShowAllObjects":
					mcMapShowAllObjects();
					break;
				case "MapShowObjects":
					mcMapShowObjects();
					break;
				case "MapToggleQuickInfo":
					mcMapToggleQuickInfo();
					break;
				case "PaletteColorRamp":
					mcPaletteColorRamp();
					break;
				case "PaletteDefault":
					mcPaletteDefault();
					break;
				case "PaletteLoad":
					mcPaletteLoad();
					break;
				case "PaletteSave":
					mcPaletteSave();
					break;
				case "ShadingIndividual":
					mcShadingIndividual();
					break;
				case "ShadingThematic":
					mcShadingThematic();
					break;
				case "ShadingTransparent":
					mcShadingTransparent();
					break;
				case "TableColumnProperties":
					mcTableColumnProperties();
					break;
				case "TableDesignAddColumn":
					mcTableDesignAddColumn();
					break;
				case "TableDesignAddLayer":
					mcTableDesignAddLayer();
					break;
				case "TableDesignAddPendingLinks":
					mcTableDesignAddPendingLinks();
					break;
				case "TableDesignRemoveColumn":
					mcTableDesignRemoveColumn();
					break;
				case "TableNewColumn":
					mcTableNewColumn();
					break;
				case "CalculationsLinkColumn":
					mcCalculationsLinkColumn();
					break;
				case "TableShowHideColumns":
					mcTableShowHideColumns();
					break;
				case "TableSort":
					mcTableSort();
					break;
				case "TableStructure":
					mcTableStructure();
					break;
				case "ToggleSnapOnElement":
					mcToggleSnapOnElement();
					break;
				case "ToggleSnapOnGrid":
					mcToggleSnapOnGrid();
					break;
				case "ViewFormatAndAnalysis":
					mcViewFormatAndAnalysis();
					break;
				case "ViewFormatAndAnalysisToggle":
					mcViewFormatAndAnalysisToggle();
					break;
				case "ViewFullScreen":
					mcViewFullScreen();
					break;
				case "ViewInfoBrowser":
					mcViewInfoBrowser();
					break;
				case "ViewLayercontrol":
					mcViewLayercontrol();
					break;
				case "ViewLayout":
					mcViewLayout();
					break;
				case "ViewMapOverview":
					mcViewMapOverview();
					break;
				case "ViewMappingOnly":
					mcViewMappingOnly();
					break;
				case "ViewNumericLayerValues":
					mcViewNumericLayerValues();
					break;
				case "ViewProjectExplorer":
					mcViewProjectExplorer();
					break;
				case "ViewRefresh":
					mcViewRefresh();
					break;
				case "ViewSetDefault":
					mcViewSetDefault();
					break;
				case "ViewTemplates":
					mcViewTemplates();
					break;
				case "WindowCloseAll":
					mcWindowCloseAll();
					break;
				case "CalculateRoutedDistance":
					mcCalculateRoutedDistances();
					break;
				case "EditGroupGroup":
					mcEditGroup();
					break;
				case "EditGroupUngroup":
					mcEditUngroup();
					break;
				case "FastFormatCaptionBoxed":
					mcFastFormatFontRectangle(ToolKey);
					break;
				case "FastFormatCaptionHalo":
					mcFastFormatFontHalo(ToolKey);
					break;
				case "FilterOnOff":
					mcMapFilterOnOff();
					break;
				case "FormatPaletteColorRamp":
					mcPaletteColorRamp();
					break;
				case "FormatPaletteDefault":
					mcPaletteDefault();
					break;
				case "FormatPaletteLoad":
					mcPaletteLoad();
					break;
				case "FormatPaletteSave":
					mcPaletteSave();
					break;
				case "MapAggregateObjects":
					mcMapAggregateSelectedObjects();
					break;
				case "MapCopyArea":
					mcMapCopyRegion();
					break;
				case "MapPasteArea":
					mcMapPasteRegion();
					break;
				case "MapShowQuickInfo":
					mcMapToggleQuickInfo();
					break;
				case "SnapToElements":
					mcToggleSnapOnElement();
					break;
				case "SnapToGrid":
					mcToggleSnapOnGrid();
					break;
			}
		}

		/// <summary>
		/// Index of the page shown in the active layout, the page the layout navigation tools
		/// work on; -1 without an active layout.
		/// </summary>
		private int GetActivePageIndex()
		{
			LayoutControl lc = GetActiveLayoutControl();
			if (lc == null)
				return -1;
			return lc.ActivePageIndex;
		}

		#endregion

		#region File commands

		/// <summary>
		/// Creates a new, unnamed project; the settings decide whether it gets a first layout
		/// and whether that layout shows the default map.
		/// </summary>
		internal void mcFileNewProject()
		{
			createEmptyProject(null, (uint)_Application.Settings.NewProjectAction != 0, _Application.Settings.NewProjectAction == NewProjectAction.DefaultMap);
		}

		/// <summary>
		/// Adds a layout of the default size to the project and shows it.
		/// </summary>
		internal void mcFileNewLayout()
		{
			Layout newLayout = _Application.Project.NewLayout(CreateNameForNewLayout(), null, RegioApplication.Settings.DefaultLayoutSize, RegioApplication.Settings.UseDefaultTemplates);
			SetResourceVisible(newLayout, true);
		}

		/// <summary>
		/// Adds a layout of the default paper size turned to landscape or portrait and shows it.
		/// </summary>
		internal void mcFileNewLayout(bool landscape)
		{
			System.Drawing.Size size = RegioApplication.Settings.DefaultLayoutSize;
			if (size.Width > size.Height != landscape)
				size = new System.Drawing.Size(size.Height, size.Width);
			Layout newLayout = _Application.Project.NewLayout(CreateNameForNewLayout(), null, size, RegioApplication.Settings.UseDefaultTemplates);
			SetResourceVisible(newLayout, true);
		}

		internal void mcFileOpenProject()
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = StringTable.Get("DlgFilter_NewRegioProjects", RegioApplication.Name);
			dlg.Title = StringTable.Get("DlgCaption_OpenProject");
			dlg.CheckFileExists = true;
			dlg.InitialDirectory = RegioApplication.Settings.ProjectPath;
			if (dlg.ShowDialog(_mainForm) == DialogResult.OK)
			{
				if (RegioApplication.Settings.LRUProject)
					RegioApplication.Settings.ProjectPath = System.IO.Path.GetDirectoryName(dlg.FileName);
				OpenProject(dlg.FileName);
			}
		}

		/// <summary>
		/// Saves the active document; a project that has no file yet is saved under a name the
		/// user chooses.
		/// </summary>
		internal void mcFileSave()
		{
			ProjectResource resource = GetActiveResource();
			if (resource != null && _Application.Project.FileName != null)
				resource.Save();
			else if (_Application.Project != null)
				mcFileSaveAll();
		}

		internal void mcFileSaveAll()
		{
			if (_Application.Project == null)
				return;
			if (_Application.Project.FileName == null)
				mcFileSaveAs();
			else
				_Application.Project.Save();
		}

		// The section of the page shown in the active layout window, or null.
		private Section GetActiveSection()
		{
			LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
			return lc == null || lc.ActivePage == null ? null : lc.ActivePage.Section;
		}

		internal void mcFilePageSetup()
		{
			Section section = GetActiveSection();
			if (section == null)
				return;
			using (frmPageSetup frm = new frmPageSetup(section.Size, section.HeaderMargin, section.FooterMargin))
			{
				frm.StartPosition = FormStartPosition.CenterParent;
				if (frm.ShowDialog(_mainForm) == DialogResult.OK)
					section.SetSizeAndMargins(frm.SelectedSize, frm.Header, frm.Footer);
			}
		}

		// Portrait becomes landscape and back: the section's width and height change places.
		internal void mcFileTogglePageFormat()
		{
			Section section = GetActiveSection();
			if (section != null)
				section.SetSizeAndMargins(new System.Drawing.Size(section.Height, section.Width), section.HeaderMargin, section.FooterMargin);
		}

		internal void mcFileCloseProject()
		{
			if (CloseAllResources(true) && ContinueClosingProjectIfUnsaved())
				_Application.CloseProject();
		}

		// Closes the documents first, as the system menu's close does (OnMainWindowClosing): the
		// main window's close alone lets each document window ask only for itself, so a changed
		// layer held by two windows was never offered.
		internal void mcFileExit()
		{
			CancelEventArgs e = new CancelEventArgs(false);
			OnMainWindowClosing(e);
			if (!e.Cancel)
				_mainForm.Close();
		}

		// The layer becomes the map's work layer; a layer not yet in the map is inserted at its sorted place.
		void GoToLayer(Map map, Layer layer)
		{
			MapLayer mapLayer = map.FindFirstLayer(layer);
			if (mapLayer == null)
			{
				map.Layout.StartTransaction("TA_AddMapLayer");
				try
				{
					mapLayer = map.InsertSorted(layer);
				}
				catch
				{
					map.Layout.RollbackTransaction();
					throw;
				}
				map.Layout.CommitTransaction();
			}
			mapLayer.IsWorkLayer = true;
		}

		#endregion
	}
}
