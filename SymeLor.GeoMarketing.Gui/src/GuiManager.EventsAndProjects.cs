/*
 * Guards and carries out project close, open and create steps in the GUI, and forwards
 * layout-control and main-window events. ContinueClosingIfDirty, ShowSaveDialogBeforeClose and
 * ContinueClosingProjectIfUnsaved ask the user about unsaved layouts, layer structures and unnamed
 * projects. They return false on Cancel so the caller stops. The open and new-project methods
 * first call CloseAllResources(true) and then ContinueClosingProjectIfUnsaved before the
 * application project is replaced. The event handlers refresh toolbar and status bar from the
 * active LayoutControl and re-raise through Raise_* methods. The _activeMap field keeps the map
 * last seen by OnActiveMapChanged, so its change event fires only on a real change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Globalization;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.Principal;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win.SupportDialogs;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Gui
{
	partial class GuiManager : IGuiManager, IGuiContext
	{
		#region internal bool ContinueClosingIfDirty(...)

		#region internal bool ContinueClosingIfDirty(ProjectResource resource, Collection<string> ExcludedResourceKeys)
		/// <summary>
		/// Returns true when closing may go on and false when the user pressed Cancel. A null
		/// resource means application shutdown: every dirty layout and layer structure of the
		/// project is gathered. A Layout gathers itself plus the layers it reports as needing a
		/// save. A Layer offers only itself. Resources whose Key is in ExcludedResourceKeys are not
		/// offered. Any other resource type writes a trace line and returns true.
		/// </summary>
		internal bool ContinueClosingIfDirty(ProjectResource resource, Collection<string> ExcludedResourceKeys)
		{
			System.Collections.ArrayList	documents = new ArrayList();
			frmSaveDocuments	dlg = new frmSaveDocuments();

			if ( resource == null )
			{
				//for shutdown application
				foreach( Layout l in _Application.Project.Layouts )
				{
					// A layout is offered only while it has exactly one global open instance; with
					// GlobalOpenInstances of 2 it is skipped.
					if ( l.IsDirty && l.GlobalOpenInstances == 1 && !IsResourceExcluded(l, ExcludedResourceKeys))
						documents.Add( l );
				}

				ArrayList			layerStructures = new ArrayList();
				// Only the first layer of each structure is tested. The whole structure is offered
				// when that layer is dirty, all its global open instances are local, and it is not
				// excluded.
				List<Layer[]>		allLayerStructures = _Application.Project.CreateLayerStructuresWithAlternatives();
				for ( int i = 0; i < allLayerStructures.Count; ++i )
				{
					Layer[]	ls = allLayerStructures[i];
                        if (ls[0].IsDirty && ls[0].LocalOpenInstances == ls[0].GlobalOpenInstances && !IsResourceExcluded(ls[0], ExcludedResourceKeys))
                        layerStructures.Add( ls );
				}

				// dlg.Init takes a jagged Layer array, so the untyped list is copied element by
				// element.
				Layer[][] documentLayerStructures = new Layer[layerStructures.Count][];
				for ( int i = 0; i < layerStructures.Count; ++i )
					documentLayerStructures[i] = (Layer[])layerStructures[i];

				// With nothing to save no dialog is shown and closing continues.
				if ( documents.Count == 0 && documentLayerStructures.Length == 0 )
					return true;

				dlg.Init( (Layout[])documents.ToArray(typeof(Layout)), documentLayerStructures );
				dlg.StartPosition = FormStartPosition.CenterParent;
				// Cancel aborts the close. Yes saves only the documents the user left selected in
				// the dialog. Any other result continues without saving.
				DialogResult	dlgResult = dlg.ShowDialog( _mainForm );
				if ( dlgResult == DialogResult.Cancel )
				{
					dlg.Dispose();
					return false;
				}
				else if ( dlgResult == DialogResult.Yes )
				{
					for ( int i=0; i<dlg.DocumentsToSave.Length; i++ )
					{
						dlg.DocumentsToSave[i].Save();
					}
				}
				dlg.Dispose();
				return true;
			}
			else if ( resource.GetType() == typeof(Layout) )
			{
				Layout	layout = (Layout)resource;
				string[]	layerKeys = layout.GetLayersToSaveBeforeClose( null );
				// Returns early when neither the layout nor any of its layers needs saving. Past
				// this point a null result is treated as an empty list of layer keys.
				if ( (layerKeys == null || layerKeys.Length == 0) && !layout.IsDirty )
				{
					return true;
				}
				if ( layerKeys == null )
					layerKeys = new string[0];

				// The layout itself is added only if dirty, open once and not excluded. The layer
				// keys from GetLayersToSaveBeforeClose are used as returned, without the exclusion
				// check.
				if ( layout.IsDirty && layout.GlobalOpenInstances == 1 && !IsResourceExcluded(layout, ExcludedResourceKeys) )
				{
					documents.Add( layout );
				}

				
				// Each layer key is looked up in the project's Layers and expanded with
				// CreateStructure, giving one structure per key.
				Layer[][]	documentLayerStructures = new Layer[layerKeys.Length][];
				for ( int i = 0; i < layerKeys.Length; ++i )
				{
					Layer l = _Application.Project.Layers[layerKeys[i]];
					documentLayerStructures[i] = l.CreateStructure();
				}

				// This is reached, for example, by a dirty layout open in two places with no
				// layers to save: the list is empty and true is returned without a dialog.
				if ( documents.Count == 0 && documentLayerStructures.Length == 0 )
					return true;

				dlg.Init( (Layout[])documents.ToArray(typeof(Layout)), documentLayerStructures );
				dlg.StartPosition = FormStartPosition.CenterParent;
				DialogResult	dlgResult = dlg.ShowDialog( _mainForm );
				if ( dlgResult == DialogResult.Cancel )
				{
					dlg.Dispose();
					return false;
				}
				else if ( dlgResult == DialogResult.Yes )
				{
					for ( int i=0; i<dlg.DocumentsToSave.Length; i++ )
					{
						dlg.DocumentsToSave[i].Save();
					}
				}
				dlg.Dispose();
				return true;
			}
			else if ( resource.GetType() == typeof(Layer) )
			{
				// No dialog appears unless the layer is dirty, open once and not excluded. On Yes
				// the resource itself is saved, not dlg.DocumentsToSave.
				if ( resource.IsDirty && resource.GlobalOpenInstances == 1 && !IsResourceExcluded(resource, ExcludedResourceKeys) )
				{
					Layer[][]	documentLayerStructures = new Layer[1][];
					documentLayerStructures[0] = new Layer[]{(Layer)resource};
					dlg.Init( null, documentLayerStructures );
					dlg.StartPosition = FormStartPosition.CenterParent;
					DialogResult	dlgResult = dlg.ShowDialog( _mainForm );
					if ( dlgResult == DialogResult.Cancel )
					{
						dlg.Dispose();
						return false;
					}
					else if ( dlgResult == DialogResult.Yes )
					{
						resource.Save();
					}
				}
				// The dialog is disposed here even when it was never shown.
				dlg.Dispose();
				return true;
			}
			else
				System.Diagnostics.Trace.WriteLine("???");	

			return true;
		}
		#endregion

		#region internal bool ShowSaveDialogBeforeClose(...)
		/// <summary>
		/// Shows the save dialog for structures chosen by the caller. A null or empty array returns
		/// true without a dialog; the Cancel, Yes and other result handling matches
		/// ContinueClosingIfDirty.
		/// </summary>
		internal bool ShowSaveDialogBeforeClose(Layer[][] layerStructures)
		{
			frmSaveDocuments	dlg = new frmSaveDocuments();

			if ( layerStructures == null || layerStructures.Length == 0 )
				return true;

			dlg.Init( null, layerStructures );
			dlg.StartPosition = FormStartPosition.CenterParent;
			DialogResult	dlgResult = dlg.ShowDialog( _mainForm );
			if ( dlgResult == DialogResult.Cancel )
			{
				dlg.Dispose();
				return false;
			}
			else if ( dlgResult == DialogResult.Yes )
			{
				for ( int i=0; i<dlg.DocumentsToSave.Length; i++ )
				{
					dlg.DocumentsToSave[i].Save();
				}
			}
			dlg.Dispose();
			return true;
		}
		#endregion

		#endregion

		#region internal bool ContinueClosingProjectIfUnsaved()
		/// <summary>
		/// Only a project with no file name, or a team connect project, is asked about. Even then
		/// it must hold at least one layer or layout. Yes runs Save As and continues only if that
		/// returns OK. No continues. Cancel returns false. Without a project, true is returned.
		/// </summary>
		internal bool ContinueClosingProjectIfUnsaved()
		{
			if ( _Application.Project != null )
			{
				if ( _Application.Project.FileName == null || _Application.Project.IsTeamConnectProject )
				{
					if ( _Application.Project.Layers.Count == 0 && _Application.Project.Layouts.Count == 0 )
						return true;

					DialogResult rc;
					rc = MessageBox.Show( _mainForm, StringTable.Get("AskSaveUnsavedProject"), Skin.Instance.ApplicationName, MessageBoxButtons.YesNoCancel );
					if ( rc == DialogResult.Yes )
					{
						if ( mcFileSaveAs() == DialogResult.OK )
							return true;
						else
							return false;
					}
					else if ( rc == DialogResult.No )
						return true;
						
					return false;
				}
			}

			return true;
		}
		#endregion

		#region internal bool ContinueImportingLayers(...)
		/// <summary>
		/// Checks template layers about to be imported against the project's layers by name. The
		/// type of originalList[0] chooses how names are read, and a type other than the three
		/// handled returns false. If no name clashes, templatesToImport is a copy of the list and
		/// projectLayers stays null. Otherwise the user picks in frmImportDuplicateLayers. Cancel
		/// returns false. An empty or null list returns true with both outputs null.
		/// </summary>
		internal bool ContinueImportingLayers(ArrayList originalList,out ArrayList templatesToImport,out ArrayList projectLayers)
		{
			templatesToImport = null;
			projectLayers = null;
			if ( originalList == null || originalList.Count == 0 )
				return true;

			Collection<string> checkLayerNames = null;
			// For a TemplateFolder only the first element is read. For TemplateFile or string
			// every element is cast, so all elements must share the first one's type or the cast
			// throws InvalidCastException.
			if ( originalList[0] is TemplateFolder )
			{
				checkLayerNames = GuiTools.GetLayerNames((TemplateFolder)originalList[0]);
			}
			else if (originalList[0] is TemplateFile )
			{
				Collection<TemplateFile> templatesToCheck = new Collection<TemplateFile>();
				for (int i=0;i<originalList.Count;i++)
					templatesToCheck.Add((TemplateFile)originalList[i]);
				checkLayerNames = GuiTools.GetLayerNames(templatesToCheck);
			}
			else if ( originalList[0] is string )
			{
				Collection<string> templateFilesToCheck = new Collection<string>();
				for (int i=0;i<originalList.Count;i++)
					templateFilesToCheck.Add((string)originalList[i]);

				checkLayerNames = GuiTools.GetLayerNames(RegioApplication, templateFilesToCheck);
			}
			else
			{
				return false;
			}

			Collection<string>	projectDuplicateLayerNames = new Collection<string>();
			
			// A name counts as a duplicate when SearchLayer finds a project layer with it.
			foreach (string layerName in checkLayerNames)
			{
				if ( RegioApplication.Project.SearchLayer( layerName ) != null )
					projectDuplicateLayerNames.Add( layerName );
			}


			if ( projectDuplicateLayerNames.Count == 0 )
			{
				// A new ArrayList is built, so the caller's list is not handed back.
				templatesToImport = new ArrayList(originalList);
				return true;
			}

			
			frmImportDuplicateLayers	sdlg = new frmImportDuplicateLayers();
			sdlg.DuplicateLayerNames = projectDuplicateLayerNames;

			if ( sdlg.ShowDialog( this.MdiParent ) == DialogResult.Cancel )
			{
				sdlg.Dispose();
				return false;
			}

			// The template list is rebuilt without the layers whose duplicate names the user left
			// unselected. The same type dispatch as above is used.
			if ( originalList[0] is TemplateFolder )
			{
				templatesToImport = GuiTools.GetTemplateFilesExcludeLayers((TemplateFolder)originalList[0], sdlg.UnSelectedDuplicateLayerNames );
			}
			else if ( originalList[0] is TemplateFile )
			{
				templatesToImport = GuiTools.GetTemplateFilesExcludeLayers(originalList, sdlg.UnSelectedDuplicateLayerNames );
			}
			else if ( originalList[0] is string )
			{
				templatesToImport = GuiTools.GetTemplateFilesExcludeLayers(RegioApplication, (string[])originalList.ToArray(typeof(string)), sdlg.UnSelectedDuplicateLayerNames );
			}

			projectLayers = new ArrayList();
			// Each unselected duplicate name yields the project's existing layer of that name, so
			// the caller gets those layers in place of the skipped template layers.
			for (int i=0; i<sdlg.UnSelectedDuplicateLayerNames.Count; i++)
				projectLayers.Add(RegioApplication.Project.SearchLayer(  sdlg.UnSelectedDuplicateLayerNames[i] ));

			sdlg.Dispose();
			return true;
		}
		#endregion

		/// <summary>
		/// A null key collection excludes nothing; otherwise the match is on resource.Key.
		/// </summary>
		private bool			IsResourceExcluded(ProjectResource resource, Collection<string> ExcludedResourceKeys)
		{
			return ExcludedResourceKeys != null && ExcludedResourceKeys.Contains(resource.Key);
		}

		#region internal bool LayoutControlIsDrawing
		internal bool LayoutControlIsDrawing
		{
			get
			{
				return _LayoutControlIsDrawing;
			}
		}
		#endregion

		#region internal void OnActiveMapChanged()
		/// <summary>
		/// While _activeMapChangedEventLocked is set the whole handler is skipped, including the
		/// update of _activeMap. Otherwise toolbar, status bar and undo/redo follow the active
		/// layout control. ActiveMapChanged is raised from the previous and new map. Null to null
		/// raises nothing. Null to M raises. M to null raises. M to an Equals-equal map raises
		/// nothing. M to N raises.
		/// </summary>
		internal void OnActiveMapChanged()
		{
            if (_activeMapChangedEventLocked)
                return;
         

			Map map = null;
			LayoutControl	lc = GetActiveLayoutControl();
			if ( lc != null )
			{
				map = lc.ActiveMap;

				CurrentStateChanged();
				if ( map != null )
				{
					// With an active map, the toolbar bookmark follows the map's central point and
					// scale. Without one, the status bar shows the selected object's position and
					// size instead.
					_Toolbar.SelectMapBookmark( map.CentralPoint, map.Scale );
					ShowMapScaleInStatusBar( map );
					ShowMapExtentInStatusBar( map );
				}
				else
				{
					ShowMapScaleInStatusBar( null );
					ShowMapExtentInStatusBar( null );
					ShowPosAndSizeOfSelectedInStatusBar( lc );
				}
			}
			else
			{
				ShowMapScaleInStatusBar( null );
				ShowMapExtentInStatusBar( null );
				// Without an active layout control the mouse position display is cleared.
				_StatusBar.ShowMousePosition( "" );
			}

			UpdateUndoRedoButton();

			ShowLayerStatusInStatusbar();

			Layout	currentLayout = lc == null ? null : lc.ApiLayout;
			if ( _activeMap == null )
			{
				if ( map != null )
					Raise_ActiveMapChanged( currentLayout );
			}
			else
			{
				if ( map == null || (map != null && !_activeMap.Equals(map) ) )
					Raise_ActiveMapChanged( currentLayout );
			}

			// Stored after the comparison, so the next call compares against this call's map.
			_activeMap = map;
		}
		#endregion

		#region private void OnMapMaximizedChanged()
		/// <summary>
		/// Nothing is raised when there is no active layout control or it has no ApiLayout.
		/// </summary>
		private void OnMapMaximizedChanged()
		{
			LayoutControl	lc = GetActiveLayoutControl();
			Layout	currentLayout = lc == null ? null : lc.ApiLayout;
			if ( currentLayout != null )
			{
				Raise_MapMaximizedChanged( currentLayout );
			}
		}
		#endregion

		#region private void OnViewMasterPageChanged()
		private void OnViewMasterPageChanged()
		{
			LayoutControl	lc = GetActiveLayoutControl();
			// The toolbar's master page toggle mirrors the active layout control.
			_Toolbar.SetShowMasterPage( lc.ShowMasterPage );
		}
		#endregion

		#region private void OnActivePageChanged(LayoutControl lc)

		private void OnActivePageChanged(LayoutControl lc)
		{
			// Events from a layout control that is not the active one are ignored. The toolbar
			// page display therefore always reflects the active window, and gets both index and
			// count.
			if ( lc == GetActiveLayoutControl() )
			{
				_Toolbar.SetActivePageNumber( lc.ActivePageIndex, lc.PageCount );
				Raise_ActivePageChanged( lc );
			}
		}
		#endregion

		#region private void OnMasterPageDisplayChanged(LayoutControl lc)
		private void OnMasterPageDisplayChanged(LayoutControl lc)
		{
			if ( lc == GetActiveLayoutControl() )
				_Toolbar.SetShowMasterPage( lc.ShowMasterPage );
		}
		#endregion

		#region internal void OnResourceActivated()
		/// <summary>
		/// When both a layout and a layer table are activated, the layout is the one reported.
		/// </summary>
		internal void OnResourceActivated()
		{
			if ( ActivatedLayout != null )
				OnResourceActivated( (ProjectResource)ActivatedLayout );
			else if ( ActivatedLayerTable != null )
				OnResourceActivated( (ProjectResource)ActivatedLayerTable );
		}
		#endregion

		#region internal void OnResourceActivated(ProjectResource resource)
		/// <summary>
		/// The resource is selected in the project explorer by its Key before listeners hear of it;
		/// a null resource is ignored.
		/// </summary>
		internal void OnResourceActivated(ProjectResource resource)
		{
			if ( resource == null )
				return;

			_mainForm.ProjectExplorer.SelectResource( resource.Key, true );
			Raise_ResourceActivated( resource );
		}
		#endregion

		#region internal void OnResourceVisibleChanged(ProjectResource resource, bool IsVisible)
		internal void OnResourceVisibleChanged(ProjectResource resource, bool IsVisible)
		{
			Raise_ResourceVisibleChanged( resource, IsVisible );
		}
		#endregion

		#region internal void OnMainWindowResize()
		internal void OnMainWindowResize()
		{
			Toolbar.ResizeApplicationMenuControls();
		}
		#endregion

		#region internal void OnMainWindowClosing(System.ComponentModel.CancelEventArgs e)
		/// <summary>
		/// Every step below can set e.Cancel and stop the later ones. While the main form is
		/// visible but cannot take focus, closing is refused at once. Next, listeners of
		/// MainWindowClosing may cancel. Then all resources are closed with the save prompt, and
		/// the unsaved-project prompt is shown. GuiPluginManager is told about the close only after
		/// all of these pass.
		/// </summary>
		internal void OnMainWindowClosing(System.ComponentModel.CancelEventArgs e)
		{
			if ( _mainForm.Visible && !_mainForm.CanFocus )
			{
				e.Cancel = true;
				return;
			}

			Raise_MainWindowClosing( e );

				if ( !e.Cancel )
				{
					//Try to close documents 
					if ( !CloseAllResources( true ) )
					{
						e.Cancel = true;
						return;
					}

					//Try to close unsaved project!
					if ( !ContinueClosingProjectIfUnsaved() )
					{
						e.Cancel = true;
						return;
					}

					GuiPluginManager.MainWindowIsClosing();
				}
		}
		#endregion

		internal void OnCustomToolClick(string ToolKey)
		{
			Raise_OnCustomToolClick( ToolKey );
		}

		internal void OnCustomToolValueChanged(string ToolKey)
		{
			Raise_OnCustomToolValueChanged( ToolKey );
		}

        #region internal void OnBeforeDisplayCustomizeDialog(...)
        internal void OnBeforeDisplayCustomizeDialog(CancelEventArgs e)
        {
            Raise_BeforeDisplayCustomizeDialog(e);
        }
        #endregion

		/// <summary>
		/// The CancelEventArgs is passed through unchanged, so a listener that sets Cancel reaches
		/// the caller; the same holds for OnBeforePasteValue.
		/// </summary>
		internal void OnBeginEditCell(Layer Layer, int ObjectIndex, int ColumnIndex, CancelEventArgs e)
		{
			Raise_BeginEditCell( Layer, ObjectIndex, ColumnIndex, e );
		}

		internal void OnBeforePasteValue(Layer Layer, int ObjectIndex, int ColumnIndex, CancelEventArgs e)
		{
			Raise_BeforePasteValue( Layer, ObjectIndex, ColumnIndex, e );
		}


		#region internal bool GUIEnabled
		internal bool GUIEnabled
		{
			get
			{
				return _GUIEnabled;
			}
			// All tools are switched together; the status bar navigation and the main form follow
			// the same value.
			set
			{
				// The toolbar state is refreshed only on enable. When disabling, the tools are
				// simply switched off. Undo and redo, switched on with all tools, follow the active
				// window's history again.
				this.Toolbar.EnableTools( value );
				if ( value )
				{
					this.UpdateToolbarState();
					this.UpdateUndoRedoButton();
				}

				_StatusBar.EnableNavigation( value );
				_mainForm.EnableGui( value );
				_GUIEnabled = value;

				// The field is assigned before the event, so handlers reading GUIEnabled see the
				// new value.
				GuiComponentAccessor.Instance.Raise_GuiEnabledChanged( value );
			}
		}
		#endregion

		#region internal bool GuiShuttingDown
		internal bool GuiShuttingDown
		{
			get
			{
				return _GuiShuttingDown;
			}
		}
		#endregion

		/// <summary>
		/// Opening the file name already open does nothing. The recovery question comes before
		/// anything is closed, so Cancel leaves the current project untouched.
		/// RegioApplicationException goes to HandleOpenProjectException,
		/// TransactionCancelledException is silent, and any other exception shows a generic error.
		/// </summary>
		private void OpenProject(string filename)
		{
			try
			{
				// If project is already open => exit
				if( _Application.IsProjectOpen && _Application.Project.FileName == filename)
					return;

				bool openWithRecovery = false;

				if( _Application.CanRecoverProject(filename) )
				{
					DialogResult dlgRes = MessageBox.Show(StringTable.Get("RecoverProjectText"), 
						StringTable.Get("RecoverProjectCaption"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

					if( dlgRes == DialogResult.Cancel )
						return;
					if( dlgRes == DialogResult.Yes )
						openWithRecovery = true;

				}
				
				// The && means the unsaved-project prompt appears only after all resources closed;
				// either refusal leaves the current project open.
				if( this.CloseAllResources( true ) && ContinueClosingProjectIfUnsaved() )
				{
					FileInfo fi = new FileInfo(filename);
					
					if( fi.Exists )
					{
						// .rg5 and .rg6 files are never opened directly. They are converted into a
						// new project whose default name swaps the extension, for example "a.rg6"
						// becomes "a.symelor". The recovery choice does not apply to them.
						if ( fi.Extension.ToLower(CultureInfo.InvariantCulture).Equals(".rg5",StringComparison.Ordinal) || fi.Extension.ToLower(CultureInfo.InvariantCulture).Equals(".rg6",StringComparison.Ordinal))
						{
							// Only the extension is replaced, so the directory of the source file
							// is kept.
							string	filename6 = filename.Substring(0, filename.Length - fi.Extension.Length ) + ".symelor";

							frmGetProjectFilename	GetOutputProject = new frmGetProjectFilename(_Application);
							GetOutputProject.Filename = filename6;
							GetOutputProject.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
							// The user may change the proposed name; conversion runs only on OK.
							if ( GetOutputProject.ShowDialog() == System.Windows.Forms.DialogResult.OK )
							{
								_Application.ConvertRg6Project( filename, GetOutputProject.Filename );
							}
							GetOutputProject.Dispose();
						}
						else
						{
							if( openWithRecovery )
							{
								_Application.OpenProjectWithRecovery(filename);
							}
							else
							{
								_Application.OpenProject( filename );
							}
							// Activate map on load: a layout window restored with no active map
							// gets its first map activated, as a double click on it does.
							if( RegioApplication.Settings.ActivateMapOnLoad )
								foreach( Form form in _mainForm.MdiChildren )
									if( form is frmLayout && ((frmLayout)form).LayoutControl.ActiveMap == null )
										((frmLayout)form).LayoutControl.ActivateFirstMap();
						}
					}
					else
					{
						GuiMessages.ShowHint( StringTable.Get("Msg_FileNotExist", filename ) );
					}
				}
			}
			catch( TransactionCancelledException )
			{
				//Don't show any more information...
			}
			catch( RegioApplicationException ex )
			{
				HandleOpenProjectException( filename, ex );
			}
			catch( Exception )
			{
				GuiMessages.ShowError( StringTable.Get("Msg_CannotOpenProject", filename ), RegioApplication.Name );
			}
		}

		/// <summary>
		/// Unlike the file-name overload there is no same-project check and no recovery prompt. The
		/// extension test compares the last four characters case-sensitively and only for names
		/// longer than five characters. So "a.rg6", exactly five long, goes straight to
		/// OpenProject.
		/// </summary>
		private void OpenProject( CSProjectFile cspf )
		{
			try
			{
				if( this.CloseAllResources( true ) && ContinueClosingProjectIfUnsaved())
				{
					if ( cspf.Filename.Length > 5 )
					{
						string	extension = cspf.Filename.Substring(cspf.Filename.Length -4,4);
						if ( extension == ".rg5" || extension == ".rg6" )
						{
							MessageBox.Show( "ToDo..." );
							return;
						}
					}

					_Application.OpenProject( cspf );
				}
			}
			catch( RegioApplicationException ex )
			{
				HandleOpenProjectException( cspf.Filename, ex );
			}
			catch
			{
				MessageBox.Show( _mainForm, StringTable.Get("Msg_CannotOpenProject",cspf.Filename), 
					RegioApplication.Name, MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
		}

		#region internal bool createEmptyProject(...)
		/// <summary>
		/// A null Filename skips the file checks. An existing file needs the user's overwrite
		/// consent and must not be read-only. False is returned when the user refuses, the
		/// resources could not be closed, or an exception occurs. With displayNewLayout the new
		/// project gets either a default-map layout or an empty layout.
		/// </summary>
		internal bool createEmptyProject(string Filename, bool displayNewLayout, bool defaultMap)
		{

			if ( Filename != null )
			{
				FileInfo	fiProject = new FileInfo( Filename );

				if ( fiProject.Exists )
				{
					if ( !GuiMessages.OverwriteExistingFile( Filename ) )
						return false;

					if ( ( fiProject.Attributes & FileAttributes.ReadOnly ) != 0 )
					{
						GuiMessages.ShowError( StringTable.Get("Msg_CannotOverwriteWriteProtectedFile", Filename ) );
						return false;
					}
				}
			}

			try
			{
				if( CloseAllResources( true ) )		//Try to close documents
				{
					if( ContinueClosingProjectIfUnsaved() )
					{
						Project	NewProject					= _Application.NewProject( Filename );

						if ( displayNewLayout )
						{
							// CreateDefaultMap builds and activates the layout. Then, if
							// full-screen mapping is set, the map is maximized and the toolbar
							// switched to mapping mode, and a preview refresh is requested for the
							// working page only.
							if ( defaultMap )
							{
								CreateDefaultMap();
								LayoutControl	lc = GetActiveLayoutControl();
								Map	map = GetActiveMap();
								if ( map != null )
								{
									if ( RegioApplication.Settings.FullScreenMapping )
									{
										lc.MaximizeActiveMap( true );
										this._Toolbar.SetMappingModeState( true );
									}
									_Application.Raise_PreviewRefreshRequired( lc.ApiLayout, new int[]{lc.WorkingPage.Key});
								}
							}
							else
							{
								// The empty layout gets a generated name and is made visible,
								// which opens it.
								Layout	newLayout = NewProject.NewLayout( CreateNameForNewLayout(), null, RegioApplication.Settings.DefaultLayoutSize, RegioApplication.Settings.UseDefaultTemplates );
								SetResourceVisible( newLayout, true );
							}
						}
					}
				}
				else
				{
					return false;
				}
			}
			catch
			{
				GuiMessages.ShowError( StringTable.Get("Msg_CannotCreateFile",Filename) );
				return false;
			}
			return true;
		}
		#endregion

		#region private void NewProject(CSProjectFolder ParentFolder, string Filename)
		/// <summary>
		/// Here the existence check goes through the parent folder and there is no read-only check;
		/// any exception while creating is reported as a message and not rethrown.
		/// </summary>
		private void NewProject(CSProjectFolder ParentFolder, string Filename)
		{
			if ( ParentFolder.ProjectFileExists( Filename ) )
			{
				if ( !GuiMessages.OverwriteExistingFile( Filename ) )
					return;
			}

			try
			{
				if( CloseAllResources( true ) )		//Try to close documents
				{
					if( ContinueClosingProjectIfUnsaved() )
					{
						Project	NewProject					= _Application.NewProject( ParentFolder, Filename );
					}
				}
			}
			catch
			{
				GuiMessages.ShowError( StringTable.Get("Msg_CannotCreateFile",Filename) );
			}
		}
		#endregion

		#region internal void NewProjectWithMap(string Filename, bool onlyDefault)
		/// <summary>
		/// Creates a named project with one visible layout whose first map is filled with
		/// background maps inside a transaction. The file checks match createEmptyProject, and
		/// failures are shown as an error message.
		/// </summary>
		internal void NewProjectWithMap(string Filename, bool onlyDefault)
		{
			FileInfo	fiProject = new FileInfo( Filename );
			
			if ( fiProject.Exists )
			{
				if ( !GuiMessages.OverwriteExistingFile( Filename ) )
					return;

				if ( ( fiProject.Attributes & FileAttributes.ReadOnly ) != 0 )
				{
					GuiMessages.ShowError( StringTable.Get("Msg_CannotOverwriteWriteProtectedFile", Filename ) );
					return;
				}
			}

			try
			{
				if( CloseAllResources( true ) )		//Try to close documents
				{
					if( ContinueClosingProjectIfUnsaved() )
					{
						Project	NewProject					= _Application.NewProject( Filename );
						
						Layout	newLayout = NewProject.NewLayout( CreateNameForNewLayout(), null, RegioApplication.Settings.DefaultLayoutSize, RegioApplication.Settings.UseDefaultTemplates );

						SetResourceVisible( newLayout, true );

						newLayout.StartTransaction("TA_Map_AddLayer");
						try
						{
							Map	map = null;
							// A map already supplied by the layout is reused. Otherwise one is
							// added with coordinates 500, Height-500, Width-500, 500 of the first
							// page's section, for example (500, 29200, 20500, 500) for a 21000 by
							// 29700 section.
							if ( newLayout.AllMaps != null && newLayout.AllMaps.Length != 0 )
							{
								map = newLayout.AllMaps[0];
							}
							else
							{
								map = newLayout.GetFirstPage().AddMap( new RECTANGLE(500,newLayout.GetFirstPage().Section.Height-500,newLayout.GetFirstPage().Section.Width-500,500), null);
							}
							FillWithBackgroundMaps( map, _Application.BackgroundProjectTree.Root, onlyDefault );
							// The filled map becomes the activated map of the shared
							// GuiComponentAccessor instance.
							GuiComponentAccessor.Instance.ActivatedMap = map;
						}
						catch
						{
							newLayout.RollbackTransaction();
						}
						finally
						{
							newLayout.CommitTransaction();
						}
					}
				}
			}
			catch
			{
				GuiMessages.ShowError( StringTable.Get("Msg_CannotCreateFile", Filename ) );
			}
		}
		#endregion

		#region internal void CreateDefaultMap()
		/// <summary>
		/// Adds a layout with one default map to the open project and activates that map. Any
		/// exception resets the cursor, rolls back and is rethrown, so createEmptyProject reports
		/// it. On success the undo stack and dirty flags are cleared, so ContinueClosingIfDirty
		/// will not offer the untouched layout for saving.
		/// </summary>
		internal void CreateDefaultMap()
		{
			Map	map = null;

			// GetUniqueResourceName keeps the name from clashing with existing project resources.
			string newName = _Application.Project.GetUniqueResourceName( StringTable.Get("NewLayoutWithDefaultMapName"), 0 );
			Layout	newLayout = _Application.Project.NewLayout( newName, null, RegioApplication.Settings.DefaultLayoutSize, RegioApplication.Settings.UseDefaultTemplates );
			
			SetResourceVisible( newLayout, true );

			newLayout.StartTransaction("TA_Map_AddLayer");
			try
			{
				// If an exception is thrown after this line, the cursor is reset to the default
				// in the catch block.
				this.MdiParent.Cursor = Cursors.WaitCursor;
				// Same map reuse and 500-unit inset as in NewProjectWithMap.
				if ( newLayout.AllMaps != null && newLayout.AllMaps.Length != 0 )
				{
					map = newLayout.AllMaps[0];
				}
				else
				{
					map = newLayout.GetFirstPage().AddMap( new RECTANGLE(500,newLayout.GetFirstPage().Section.Height-500,newLayout.GetFirstPage().Section.Width-500,500), null);
				}

				map.InitDefault();
				this.ActivatedMap = map;
				this.MdiParent.Cursor = Cursors.Default;
			}
			catch
			{
				this.MdiParent.Cursor = Cursors.Default;
				newLayout.RollbackTransaction();
				throw;
			}
			finally
			{
				newLayout.CommitTransaction();
			}

			//Make Layout to memory and project structure clean
			newLayout.ClearUndoStack();
			newLayout.IsLocalDirty = false;
			newLayout.InternalLayout.ResetDirty();
		}
		#endregion

		#region Wizards
		/// <summary>
		/// Both obsolete wizards do nothing and always return DialogResult.Cancel.
		/// </summary>
		[Obsolete( "Not available any more" )]
		public DialogResult ShowImporterWizard(string fileName)
		{
			return DialogResult.Cancel;
		}

		[Obsolete( "Not available any more" )]
		public DialogResult ShowGeocoderWizard(string fileName)
		{
			return DialogResult.Cancel;
		}

		/// <summary>
		/// The wizard is preset with a map layer in a set order. First the active map's work layer
		/// is tried, then the first map of the active layout control. A layer of type DataTable or
		/// None is never used. If neither yields one, the wizard opens with null, but only when the
		/// project has some other layer type; otherwise a message is shown and nothing opens.
		/// </summary>
		public void ShowPresentationWizard()
		{
			MapLayer	selectedMapLayer = null;

			Map map = GetActiveMap();
			if ( map != null && map.WorkLayer != null && map.WorkLayer.Layer.Type != LayerType.DataTable && map.WorkLayer.Layer.Type != LayerType.None)
			{
				selectedMapLayer = map.WorkLayer;
			}
			else
			{
				LayoutControl lc = GetActiveLayoutControl();
				map = lc?.GetFirstMap();
				if ( map != null && map.WorkLayer != null && map.WorkLayer.Layer.Type != LayerType.DataTable && map.WorkLayer.Layer.Type != LayerType.None)
				{
					selectedMapLayer = map.WorkLayer;
				}
				else
				{
					bool	ok = false;
					foreach ( Layer l in _Application.Project.Layers)
					{
						if ( l.Type != LayerType.DataTable && l.Type != LayerType.None )
						{
							ok = true;
							break;
						}
					}
					if ( !ok )
					{
						GuiMessages.ShowMessage( StringTable.Get("Msg_NoValidLayerForShadingWizard") );
						return;
					}
				}
			}

			Wizards.ShadingWizard.ShadingWizard			Wiz = new SymeLor.GeoMarketing.Gui.Wizards.ShadingWizard.ShadingWizard( selectedMapLayer );

			Wiz.StartPosition = FormStartPosition.CenterParent;

			// On OK the Data tab of the presentations control is always shown. Only with
			// ShowShadingDialog set is the chosen layer also made the work layer and the
			// Presentation panel made visible.
			if( Wiz.ShowDialog( _mainForm ) == DialogResult.OK )
			{
				if( Wiz.ShowShadingDialog )
				{
					if ( Wiz.SelectedMapLayer.Map.WorkLayer != Wiz.SelectedMapLayer )
						Wiz.SelectedMapLayer.Map.WorkLayer = Wiz.SelectedMapLayer;
					_mainForm.SetDockableComponentVisible( DockableComponent.Presentation, true );
				}
				_mainForm.PresentationsControl.SetActivePath( SymeLor.GeoMarketing.Gui.Presentations.TabPath.Data );
			}

			Wiz.Dispose();
		}
		#endregion

		#region internal void FillWithBackgroundMaps(...)
		/// <summary>
		/// Walks the background project tree depth first, subfolders before the node's own
		/// projects. Each call on a node runs FitInMap and UpdateZoomDisplay. ZoomRectChanged
		/// events are off while maps are inserted and restored to their earlier value, not to true,
		/// so nested calls restore correctly. Exceptions while inserting are swallowed.
		/// </summary>
		internal void FillWithBackgroundMaps(Map map, BackgroundProjectTreeNode backgroundProjectTreeNode, bool onlyDefault)
		{
			foreach( BackgroundProjectTreeNode node in backgroundProjectTreeNode.Folders )
			{
				FillWithBackgroundMaps( map, node, onlyDefault );
			}

			bool	oldZoomRectChangedEventEnabling = map.ZoomRectChangedEventEnabled;
			map.ZoomRectChangedEventEnabled = false;
			
			try
			{
				foreach( BackgroundProject backgroundProject in backgroundProjectTreeNode.BackgroundProjects )
				{
					// A project is included if no defaults are configured, if onlyDefault is
					// false, or if its key is a configured default. For example, with defaults
					// {"A"} and onlyDefault true only project "A" is added; with no defaults every
					// project is added.
					if ( _Application.Settings.DefaultBackgroundProjects.Length == 0  ||  onlyDefault == false ||
						  (System.Array.IndexOf( _Application.Settings.DefaultBackgroundProjects, backgroundProject.BackgroundProjectKey ) >= 0 ))
					{
						foreach( BackgroundMap backgroundMap in backgroundProject.BackgroundMaps )
						{
							map.InsertSorted( backgroundMap );
						}
					}
				}

				map.FitInMap();
			}
			catch
			{
			}
			finally
			{
				map.ZoomRectChangedEventEnabled = oldZoomRectChangedEventEnabling;
				UpdateZoomDisplay( map );
			}
		}
		#endregion
		#region internal Layout GetActiveLayout()
		/// <summary>
		/// Null when no layout control is active.
		/// </summary>
		internal Layout GetActiveLayout()
		{
			LayoutControl	lc = GetActiveLayoutControl();
			if ( lc != null )
				return lc.ApiLayout;
			else
				return null;
		}
		#endregion

		#region internal void SetActiveLayout(Layout layout)
		/// <summary>
		/// Does nothing without a main form or a layout; otherwise the resource window is focused
		/// by the layout's Key.
		/// </summary>
		internal void SetActiveLayout(Layout layout)
		{
			if ( _mainForm != null && layout != null )
				_mainForm.SetFocusToResource( this, layout.Key );
		}
		#endregion

		#region internal Layer GetActiveLayerTable()
		/// <summary>
		/// Null when no layer table control is active.
		/// </summary>
		internal Layer GetActiveLayerTable()
		{
			LayerTableControl	ltc = GetActiveLayerTableControl();
			if ( ltc != null )
				return ltc.Layer;
			else
				return null;
		}
		#endregion
	}
}
