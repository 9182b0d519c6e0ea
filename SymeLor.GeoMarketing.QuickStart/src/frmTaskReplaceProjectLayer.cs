/*
 * Runs a modal dialog that replaces a base map layer of the open project with a newer version
 * imported from a template, and carries the old layer's data, links and layout uses over to it.
 * The constructor lists the eligible layers and their newer templates; OK calls go(), which can
 * first copy the project file as a backup and then calls replaceLayer. replaceLayer runs
 * updateLayer (import, column mapping and value copy by matching IDs, repeated for owner layers by
 * WorkOwnerLayerRecursive), then updateRelations, then updateLayouts and saveLayouts. These steps
 * share one UpdateSettings whose arrays are index-aligned per replaced layer. The panel manager
 * switches between parameter, progress and result panels, and Next layer loops back to the
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using ChartDescription = SymeLor.GeoMarketing.Api.ChartDescription;

namespace SymeLor.GeoMarketing.QuickStart {
	internal partial class frmTaskReplaceProjectLayer : DefaultModalFormBase {
		/// <summary>
		/// Created once in the constructor and reused by every backup search;
		/// getBackupFileFromDialog resets its directory, name, title and filter each time, and
		/// DisposeAll releases it.
		/// </summary>
		private OpenFileDialog _openFileDialog;
		/// <summary>
		/// The button handlers test which of its panels is visible to decide what a click means, so
		/// every panel switch must go through setPanelVisible.
		/// </summary>
		private PanelManager _panelManager;			//verwaltet die Dialogelemente im unteren Breich des Dialoges
		/// <summary>
		/// Makes DisposeAll run its body only once, even if FormClosed is raised more than once.
		/// </summary>
		private bool _disposed = false;
		//Daten für die Zuordnung der bestehenden Kartenebenen zu den auf sie anwendbaren Aktualisierungsvorlagen.
		private Project.LayerUpdateTemplates[] _updateTemplates;
		/// <summary>
		/// Index-aligned with the name-sorted layer list built in initProjectLayerSelection. Each
		/// entry is either the layer's own metadata or, when one of LayerKey, LayerLanguage or
		/// LayerVersion is missing, the metadata the application returns for the layer's name.
		/// </summary>
		private IDictionary<string, string>[] _additionalMetadata;
		/// <summary>
		/// Entry n here is the template behind entry n of lbTemplates, so the two must always be
		/// filled and cleared together.
		/// </summary>
		private List<TemplateFile> _templatesInListView = new List<TemplateFile>();	//Hilfsvariablke, speichert die wirklichen TemplateFile hinter der als Name angezeigten Zeichenkette (kann nicht diesen zuordnen, da sonst die gleichen Namen verzahnt werden)

		//Konstruktor
		public frmTaskReplaceProjectLayer() {
			// Must come first, because initDialog and every handler hookup below use controls that
			// only exist after InitializeComponent.
			InitializeComponent();
			initDialog();

			// The handlers are attached before initProjectLayerSelection runs. Its selection of
			// the first combo item therefore already triggers
			// Handle_cmbProjectLayers_SelectedIndexChanged, which fills the template list and sets
			// the OK state.
			FormClosed += new FormClosedEventHandler( Handle_frmTaskUpdateProjectLayer_FormClosed );
			btnOK.Click += new EventHandler( Handle_btnOK_Click );
			btnCancel.Click += new EventHandler( Handle_btnCancel_Click );
			btnClose.Click += new EventHandler( Handle_btnClose_Click );
			btnNextLayer.Click += new EventHandler( Handle_btnNextLayer_Click );
			cmbProjectLayers.SelectedIndexChanged += new EventHandler( Handle_cmbProjectLayers_SelectedIndexChanged );
			rbBackup.CheckedChanged += new EventHandler( Handle_rbBackup_CheckedChanged );
			btnSearchBackupFile.Click += new EventHandler( Handle_btnSearchBackupFile_Click );

			// The progress and result panels are created up front and later only shown or hidden.
			// setPanelVisible also sets the matching description text above them.
			_panelManager = new PanelManager( this, pnlParameters );
			_panelManager.CreatePanel( PanelManager.PanelType.ReplaceProjectLayer_Progress );
			_panelManager.CreatePanel( PanelManager.PanelType.ReplaceProjectLayer_Result );
			setPanelVisible( PanelManager.PanelType.Parameters );

			// OK starts disabled; only the template-list fill in the combo handler enables it, and
			// only when the chosen layer has at least one template.
			btnOK.Enabled = false;
			btnCancel.Enabled = true;
			btnClose.Visible = false;
			btnNextLayer.Visible = false;

			_openFileDialog = new OpenFileDialog();

			// Filling the combo box here can enable OK again, which overrides the disabled state
			// set above.
			initProjectLayerSelection();

			// A project that has never been saved has no file to copy, so backup is forced off and
			// the whole backup group is disabled; otherwise backup is preselected.
			if ( QuickStartManager.RegioApplication.Project.FileName != null ) {
				rbBackup.Checked = true;
			} else {
				rbBackup.Checked = false;
				rbNoBackup.Checked = true;
				rbBackup.Enabled = false;
				rbNoBackup.Enabled = false;
				rbBackup.IsAccessible = false;
				txtBackupFile.Enabled = false;
				btnSearchBackupFile.Enabled = false;
				grpBoxBackupProject.Enabled = false;
			}

			// A default name is produced even when backup is disabled, because
			// createDefaultBackupFilename falls back to the name for a new project.
			txtBackupFile.Text = createDefaultBackupFilename();
		}

		/// <summary>
		/// Sets the window behaviour, the help topic and localized captions for the three standard
		/// buttons. The Next layer caption comes from the form resources.
		/// </summary>
		private void initDialog() {
			ShowInTaskbar = false;
			HelpTopic = "TaskReplaceProjectLayerDialog.htm";

			btnOK.Text = QuickStartTools.GetGuiString( "ButtonText_OK" );
			btnCancel.Text = QuickStartTools.GetGuiString( "ButtonText_Cancel" );
			btnClose.Text = QuickStartTools.GetGuiString( "ButtonText_Close" );
		}

		/// <summary>
		/// Called from FormClosed rather than from Dispose. It relies on the constructor having
		/// created both objects.
		/// </summary>
		private void DisposeAll() {
			if ( !_disposed ) {
				_panelManager.DisposeAll();
				_openFileDialog.Dispose();
				_disposed = true;
			}
		}

		/// <summary>
		/// Any exception during cleanup is reported through the shared handler instead of leaving
		/// the FormClosed event.
		/// </summary>
		private void Handle_frmTaskUpdateProjectLayer_FormClosed( object sender, FormClosedEventArgs e ) {
			try {
				DisposeAll();
			} catch ( Exception ex ) {
				GuiComponentAccessor.HandleUnexpectedException( this, ex );
			}
		}

		/// <summary>
		/// A null result means the dialog was cancelled, and the text box keeps its value.
		/// </summary>
		private void Handle_btnSearchBackupFile_Click( object sender, EventArgs e ) {
			string filename = getBackupFileFromDialog();
			if ( filename != null ) {
				txtBackupFile.Text = filename;
			}
		}

		/// <summary>
		/// Only rbBackup is watched. Checking rbNoBackup unchecks rbBackup automatically, which
		/// raises this event as well, so both paths keep the path box and search button in step.
		/// </summary>
		private void Handle_rbBackup_CheckedChanged( object sender, EventArgs e ) {
			txtBackupFile.Enabled = rbBackup.Checked;
			btnSearchBackupFile.Enabled = rbBackup.Checked;
		}

		/// <summary>
		/// OK does nothing unless the parameter panel is shown. While progress or result is visible
		/// the button is hidden or disabled anyway.
		/// </summary>
		private void Handle_btnOK_Click( object sender, EventArgs e ) {
			if ( _panelManager.IsPanelVisible( PanelManager.PanelType.Parameters ) ) {
				go();
			}
		}

		/// <summary>
		/// Cancel has two meanings. During the run it only sets the progress control's Cancelled
		/// flag, leaving the dialog open; on the parameter panel it closes the dialog with Cancel.
		/// </summary>
		private void Handle_btnCancel_Click( object sender, EventArgs e ) {
			if ( _panelManager.IsPanelVisible( PanelManager.PanelType.ReplaceProjectLayer_Progress ) ) {
				_panelManager.UpdateProjectLayerProgressControl.Cancelled = true;
			} else if ( _panelManager.IsPanelVisible( PanelManager.PanelType.Parameters ) ) {
				DialogResult = DialogResult.Cancel;
			}
		}

		/// <summary>
		/// Close ends the dialog with OK after releasing the result control, which only holds data
		/// while the result panel is shown.
		/// </summary>
		private void Handle_btnClose_Click( object sender, EventArgs e ) {
			if ( _panelManager.IsPanelVisible( PanelManager.PanelType.ReplaceProjectLayer_Result ) ) {
				_panelManager.UpdateProjectLayerResultControl.Uninitialize();
			}
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Goes back to the parameter panel for another layer. Backup is switched off and its group
		/// disabled, so go() takes the DisableBackup branch for every later replacement in the same
		/// session.
		/// </summary>
		private void Handle_btnNextLayer_Click( object sender, EventArgs e ) {
			if ( cmbProjectLayers.Items.Count > 0 ) {
				cmbProjectLayers.SelectedIndex = 0;
			}
			rbBackup.Checked = false;
			grpBoxBackupProject.Enabled = false;
			setPanelVisible( PanelManager.PanelType.Parameters );
			// Done after switching panels, so the result control is already hidden when it is
			// cleared.
			_panelManager.UpdateProjectLayerResultControl.Uninitialize();

			btnClose.Visible = false;
			btnNextLayer.Visible = false;
			btnOK.Visible = true;
			btnCancel.Enabled = true;
			btnCancel.Visible = true;
		}

		/// <summary>
		/// Rebuilds the template list for the chosen layer. A null selection or a layer with no
		/// entry in _updateTemplates leaves the list empty and OK unchanged.
		/// </summary>
		private void Handle_cmbProjectLayers_SelectedIndexChanged( object sender, EventArgs e ) {
			_templatesInListView.Clear();
			lbTemplates.Items.Clear();

			Layer selectedLayer = ( Layer ) cmbProjectLayers.SelectedItem;
			if ( selectedLayer == null ) {
				return;
			}
			int layerIndex = -1;
			// Linear search by Equals against the pairs built by findTemplatesForUpdate. Both use
			// the same Layer objects taken from the project's layer list.
			for ( int i = 0; i < _updateTemplates.Length; ++i ) {
				if ( _updateTemplates[i].Layer.Equals( selectedLayer ) ) {
					layerIndex = i;
					break;
				}
			}
			if ( layerIndex == -1 ) {
				return;
			}

			// A null TemplateFiles array is treated like an empty one.
			if ( _updateTemplates[layerIndex].TemplateFiles != null ) {
				foreach ( TemplateFile t in _updateTemplates[layerIndex].TemplateFiles ) {
					lbTemplates.Items.Add( t.Name );
					_templatesInListView.Add( t );
				}
			}

			// The first entry is preselected. findTemplatesForUpdate sorts newest first, so this
			// is the highest version available.
			if ( lbTemplates.Items.Count > 0 ) {
				lbTemplates.SelectedIndex = 0;
				btnOK.Enabled = true;
			} else {
				btnOK.Enabled = false;
			}
		}

		/// <summary>
		/// Returns true only when the layer was replaced. Every false return puts the dialog back
		/// on the parameter panel with OK enabled, so the user can change settings and try again.
		/// </summary>
		private bool go() {
			string backupFile = null;
			// The progress panel is shown before the backup so that the backup counts as the first
			// visible stage of the run.
			setPanelVisible( PanelManager.PanelType.ReplaceProjectLayer_Progress );
			_panelManager.UpdateProjectLayerProgressControl.Start();
			btnOK.Enabled = false;
			this.Cursor = Cursors.WaitCursor;

			bool result = true;
			try {
				// The backup is a plain copy of the project file on disk, made before any layer is
				// touched.
				if ( rbBackup.Checked ) {
					_panelManager.UpdateProjectLayerProgressControl.StartBackup();
					string fullPathBackupFile = txtBackupFile.Text;
					string fullPathOldProjectFile = QuickStartManager.RegioApplication.Project.FileName;

					string msgConfirmQuestion = QuickStartTools.GetGuiString( "Msg_OverwriteFile", fullPathBackupFile );
					string msgCaption = QuickStartTools.GetGuiString( "MsgTitle_Warning" );
					string msgFileCannotBeCreated = QuickStartTools.GetGuiString( "Msg_CannotCreateFile", fullPathBackupFile );
					string msgErrorCaption = QuickStartTools.GetGuiString( "MsgTitle_Error" );

					// TryCreateFile is given both the overwrite question and the error text. A
					// false result, meaning the user declined or the file could not be created,
					// aborts the whole run.
					if ( Tools.TryCreateFile( fullPathBackupFile, msgConfirmQuestion, msgCaption, msgFileCannotBeCreated, msgErrorCaption ) ) {
						var fileInfo = new System.IO.FileInfo( fullPathOldProjectFile );
						try {
							// Overwrite is allowed here because TryCreateFile has already asked
							// about an existing file. backupFile is set only after the copy
							// succeeds, so the cleanup below deletes only a file this run created.
							fileInfo.CopyTo( fullPathBackupFile, true );
							backupFile = fullPathBackupFile;
						} catch {
							MessageBox.Show( QuickStartTools.GetLocalString( "Msg_ErrorCreatingBackupProject", fullPathOldProjectFile, fullPathBackupFile ) );
							result = false;
						}
					} else {
						result = false;
					}
					// Called after a failed copy as well, so the backup stage is always closed
					// before the result check below.
					_panelManager.UpdateProjectLayerProgressControl.FinishBackup();
				} else {
					_panelManager.UpdateProjectLayerProgressControl.DisableBackup();
				}
			} catch ( Exception ex ) {
				GuiComponentAccessor.HandleUnexpectedException( this, ex );
				result = false;
			}

			// The cursor is reset before the failure check so that no early return leaves the wait
			// cursor on.
			this.Cursor = Cursors.Default;
			// On this path no project data has changed yet; only the panel and the buttons are
			// restored.
			if ( !result ) {
				_panelManager.UpdateProjectLayerProgressControl.Stop();
				setPanelVisible( PanelManager.PanelType.Parameters );
				btnOK.Enabled = true;
				return false;
			}

			// The base layer of the combo item is replaced, so the old layer passed on is always a
			// base layer or null.
			Layer oldLayer = getSelectedProjectLayer();
			Layer newLayer = null;
			int[] onlyOldIDs = new int[0];
			int[] notUniqueOldIDs = new int[0];
			int[] onlyNewIDs = new int[0];
			try {
				var templateFile = getSelectedTemplate();
				ProjectFolder folder = oldLayer.Folder;
				IReplaceLayerSteps steps = _panelManager.UpdateProjectLayerProgressControl;
				// The layouts are copied into an array so that replaceLayer and its callees can
				// index them by position and close them again in the same order.
				Layout[] layouts = new Layout[QuickStartManager.RegioApplication.Project.Layouts.Count];
				for(int i=0;i<QuickStartManager.RegioApplication.Project.Layouts.Count;++i){
					layouts[i]=QuickStartManager.RegioApplication.Project.Layouts[i];
				}
				newLayer = replaceLayer( layouts, oldLayer, templateFile, folder, steps, out onlyOldIDs, out notUniqueOldIDs, out onlyNewIDs );
			} catch ( Exception ex ) {
				// A failed replacement deletes the backup it just wrote. A failed run therefore
				// leaves no backup file behind, but the error is still reported and the dialog
				// returns to the parameters.
				if ( backupFile != null ) {
					deleteBackupFile( backupFile );
				}
				GuiComponentAccessor.HandleUnexpectedException( this, ex );
				_panelManager.UpdateProjectLayerProgressControl.Stop();
				setPanelVisible( PanelManager.PanelType.Parameters );
				btnOK.Enabled = true;
				return false;
			}
			_panelManager.UpdateProjectLayerProgressControl.Stop();
			// The result control receives the row-index lists built by updateLayer: rows only in
			// the old layer, rows only in the new layer, and old rows whose ID occurs more than
			// once.
			_panelManager.UpdateProjectLayerResultControl.Initialize( oldLayer, newLayer, onlyOldIDs, onlyNewIDs, notUniqueOldIDs );

			setPanelVisible( PanelManager.PanelType.ReplaceProjectLayer_Result );

			btnOK.Visible = false;
			btnCancel.Visible = false;
			btnClose.Visible = true;
			// Close takes over Cancel's spot, because Cancel is hidden on the result panel.
			btnClose.Location = btnCancel.Location;
			
			// The replaced layer is removed so it cannot be chosen again; canReplaceNextLayer then
			// decides by what is left in the combo.
			removeFromProjectLayersComboBox( oldLayer );

			if ( canReplaceNextLayer() ) {
				// Right-aligns Next layer with OK. For example, with OK at X 300 and width 75 and
				// Next layer width 100, Next layer goes to X 275, so both right edges end at 375.
				btnNextLayer.Location = new Point( btnOK.Location.X + btnOK.Width - btnNextLayer.Width, btnOK.Location.Y );
				btnNextLayer.Visible = true;
			} else {
				btnNextLayer.Visible = false;
			}
			return true;
		}

		/// <summary>
		/// Sets the description text for the panel and then switches the panel. Any other panel
		/// type gets an empty description.
		/// </summary>
		private void setPanelVisible( PanelManager.PanelType panelType ) {
			switch ( panelType ) {
				case PanelManager.PanelType.Parameters: lblDescription.Text = QuickStartTools.GetLocalString( "InfoText_ReplaceLayer_Parameters" ); break;
				case PanelManager.PanelType.ReplaceProjectLayer_Progress: lblDescription.Text = QuickStartTools.GetLocalString( "InfoText_ReplaceLayer_Progress" ); break;
				case PanelManager.PanelType.ReplaceProjectLayer_Result: lblDescription.Text = QuickStartTools.GetLocalString( "InfoText_ReplaceLayer_Result" ); break;
				default: lblDescription.Text = ""; break;
			}
			_panelManager.SetPanelVisible( panelType );
		}

		/// <summary>
		/// Errors are ignored because this only runs on a path that is already failing, and it must
		/// not hide the original exception.
		/// </summary>
		private void deleteBackupFile( string fileName ) {
			try {
				System.IO.FileInfo fileInfo = new System.IO.FileInfo( fileName );
				fileInfo.Delete();
			} catch {
			}
		}

		/// <summary>
		/// Returns the selected item's BaseLayer rather than the item itself, or null when nothing
		/// is selected.
		/// </summary>
		private Layer getSelectedProjectLayer() {
			if ( cmbProjectLayers.SelectedItem != null ) {
				Layer layer = ( Layer ) cmbProjectLayers.SelectedItem;
				return layer.BaseLayer;
			}
			return null;
		}

		/// <summary>
		/// Items are matched by their BaseLayer, so an item is removed even when the argument is a
		/// different Layer object with the same base layer.
		/// </summary>
		private void removeFromProjectLayersComboBox( Layer layer ) {
			for ( int i = 0; i < cmbProjectLayers.Items.Count; ++i ) {
				if ( cmbProjectLayers.Items[i] is Layer ) {
					Layer itemLayer = ( Layer ) cmbProjectLayers.Items[i];
					if ( itemLayer.BaseLayer.Equals( layer.BaseLayer ) ) {
						cmbProjectLayers.Items.RemoveAt( i );
						i = 0;
					}
				}
			}
		}

		/// <summary>
		/// True while at least one layer is left in the combo.
		/// </summary>
		private bool canReplaceNextLayer() {
			return cmbProjectLayers.Items.Count > 0;
		}

		/// <summary>
		/// Maps the list-box index back through the parallel list. Returns null when nothing is
		/// selected.
		/// </summary>
		private TemplateFile getSelectedTemplate() {
			if ( lbTemplates.SelectedIndex == -1 ) {
				return null;
			}
			return _templatesInListView[lbTemplates.SelectedIndex];
		}

		/// <summary>
		/// Culture-sensitive name comparison used as the Sort delegate; it only sets the order
		/// shown in the combo box.
		/// </summary>
		private int compareLayersByName( Layer layer1, Layer layer2 ) {
			return string.Compare( layer1.Name, layer2.Name );
		}

		/// <summary>
		/// Builds the candidate list, its metadata and its templates in one order, and then fills
		/// the combo. The order matters because filling the combo fires the selection handler,
		/// which reads _updateTemplates.
		/// </summary>
		private void initProjectLayerSelection() {
			//Get the base layers whose metadata meet given requirements
			List<Layer> baseLayers = new List<Layer>();
			// Only base layers of type Map with at least one metadata key are offered for
			// replacement.
			foreach ( Layer layer in QuickStartManager.RegioApplication.Project.Layers ) {
				if ( layer.IsBaseLayer && layer.Type == LayerType.Map
					&& layer.Metadata.Keys.Count > 0 ) {
					baseLayers.Add( layer );
				}
			}

			// Sorted before the metadata array is built, so _additionalMetadata and the array
			// passed to findTemplatesForUpdate share the combo's order.
			baseLayers.Sort( compareLayersByName );

			_additionalMetadata = new IDictionary<string, string>[baseLayers.Count];
			for ( int i = 0; i < baseLayers.Count; ++i ) {
				// Falls back to the application's metadata for the layer name when the layer's own
				// metadata lacks any of the three keys that template matching needs.
				IDictionary<string, string> metadata = baseLayers[i].Metadata;
				if ( metadata == null
					|| !metadata.ContainsKey("LayerKey")
					|| !metadata.ContainsKey("LayerLanguage")
					|| !metadata.ContainsKey("LayerVersion") ) {
					metadata = QuickStartManager.RegioApplication.GetLayerMetaData( baseLayers[i].Name );
				}
				_additionalMetadata[i] = metadata;
			}
			// Must finish before the combo is filled, because the selection handler searches
			// _updateTemplates.
			findTemplatesForUpdate( baseLayers.ToArray(), _additionalMetadata, QuickStartManager.RegioApplication.TemplateRoot, out _updateTemplates );

			cmbProjectLayers.Items.Clear();
			foreach ( Layer layer in baseLayers ) {
				// Anzeige in der combobox
				cmbProjectLayers.Items.Add( layer );
			}
			// Selecting index 0 fires Handle_cmbProjectLayers_SelectedIndexChanged for the first
			// layer. An empty project leaves the combo unselected and OK disabled.
			if ( cmbProjectLayers.Items.Count > 0 ) {
				cmbProjectLayers.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Builds a backup path from the project file name, or from a new-project name, plus a
		/// localized prefix, and appends a counter while that path already exists.
		/// </summary>
		private string createDefaultBackupFilename() {
			string path = null;
			string name = null;
			string withoutExtension = null;
			string defaultBackuppFileExtensionString = QuickStartTools.GetLocalString( "frmTaskUpdateProjectLayer_BackupFilenamePrefix" );
			string projectFilename = QuickStartManager.RegioApplication.Project.FileName;
			if ( projectFilename == null ) {
				projectFilename = GuiComponentAccessor.Instance.CreateNameForNewProject();
			}
			// The path part, the prefix and the name part are joined in that order, so the prefix
			// goes in front of the file name and the folder stays the same.
			Tools.ExtractFileName( projectFilename, out path, out name );
			withoutExtension = path + defaultBackuppFileExtensionString + name;

			string defaultBackupFileName = withoutExtension;
			var fileInfo = new System.IO.FileInfo( withoutExtension );
			// Example: if the joined name exists, " (1)" is appended to the whole string, then "
			// (2)", and so on. The loop stops at the first free name or after " (999)", which is
			// returned even if that file exists as well.
			for ( int i = 1; fileInfo.Exists && i < 1000; i++ ) {
				defaultBackupFileName = withoutExtension + " (" + i.ToString() + ")";
				fileInfo = new System.IO.FileInfo( defaultBackupFileName );
			}
			return defaultBackupFileName;
		}

		/// <summary>
		/// Returns the chosen path, or null when the user cancels.
		/// </summary>
		private string getBackupFileFromDialog() {
			string path;
			string fileName;
			Tools.ExtractFileName( txtBackupFile.Text, out path, out fileName );
			// Opens in the folder of the current text when that folder exists, and otherwise in
			// the application's project path.
			if ( System.IO.Directory.Exists( path ) ) {
				_openFileDialog.InitialDirectory = path;
			} else {
				_openFileDialog.InitialDirectory = QuickStartManager.RegioApplication.Settings.ProjectPath;
			}
			_openFileDialog.FileName = fileName;
			_openFileDialog.Title = QuickStartTools.GetLocalString( "GetBackupFilenameDialogCaption" );
			_openFileDialog.Filter = QuickStartTools.GetGuiString( "DlgFilter_NewRegioProjects", Api.RegioApplication.Name );
			// CheckFileExists is off so a new, not yet existing file name can be entered; the
			// dialog picks a target, not a source.
			_openFileDialog.CheckFileExists = false;
			if ( _openFileDialog.ShowDialog() == DialogResult.OK ) {
				return _openFileDialog.FileName;
			}
			return null;
		}

		/// <summary>
		/// For each layer in the <paramref name="layers"/> array all matching templates in the given folder are searched for and assigned to
		/// the layers as update templates.
		/// The templates, that are younger than the layer, are sorted descending to their version number.
		/// </summary>
		/// <param name="layers">All layers for which there should be found the update templates.</param>
		/// <param name="folder">The folder in which the templates are searched, the folders is searched recursively</param>
		/// <param name="result">An array of TemplateFile-Arrays. The length of the array is layers.Length. If a layer has no
		/// update template an array of length 0 is assigned to it. The templates are sorted descending to their version.</param>
		private static void findTemplatesForUpdate( Layer[] layers, IDictionary<string,string>[] additionalMetaData,
			TemplateFolder folder, out Project.LayerUpdateTemplates[] result ) {
			// Per layer, a template list and a parallel version list are collected. The ID,
			// language and version arrays stay null for layers without complete, non-empty
			// metadata, so such layers never match a template and end up with an empty array.
			List<TemplateFile>[] templatesList = new List<TemplateFile>[layers.Length];
			List<string>[] versionsList = new List<string>[layers.Length];
			string[] layerIDs = new string[layers.Length];
			string[] languages = new string[layers.Length];
			string[] versions = new string[layers.Length];
			for ( int i1 = 0; i1 < layers.Length; i1++ ) {
				templatesList[i1] = new List<TemplateFile>();
				versionsList[i1] = new List<string>();
				if ( layers[i1].Type == LayerType.Map && layers[i1].IsBaseLayer ) {
					// When additionalMetaData is given, its entry with the same index is used
					// instead of the layer's own metadata, so both arrays must be in the same
					// order.
					IDictionary<string, string> metaData = additionalMetaData == null ? layers[i1].Metadata : additionalMetaData[i1];
					if ( metaData.ContainsKey( "LayerVersion" )
						&& metaData.ContainsKey( "LayerKey" )
						&& metaData.ContainsKey( "LayerLanguage" ) ) {
						string layerID = metaData["LayerKey"];
						string language = metaData["LayerLanguage"];
						string version = metaData["LayerVersion"];
						if ( !string.IsNullOrEmpty( layerID ) && !string.IsNullOrEmpty( language ) && !string.IsNullOrEmpty( version ) ) {
							layerIDs[i1] = layerID;
							languages[i1] = language;
							versions[i1] = version;
						}
					}
				}
			}

			// A template is assigned to a layer when LayerKey and LayerLanguage are equal as
			// strings and the layer's version string sorts before the template's. Example: a layer
			// at "2.0" gets templates "2.1" and "3.0" but not "2.0" or "1.9". One template can be
			// assigned to several layers.
			foreach ( TemplateFile t in folder.GetTemplatesRecursive( null, true ) ) {
				if ( t.GetMetaData().ContainsKey( "LayerKey" )
					&& t.GetMetaData().ContainsKey( "LayerLanguage" )
					&& t.GetMetaData().ContainsKey( "LayerVersion" ) ) {
					string layerID = t.GetMetaData()["LayerKey"];
					string language = t.GetMetaData()["LayerLanguage"];
					string version = t.GetMetaData()["LayerVersion"];
					if ( !string.IsNullOrEmpty( layerID ) && !string.IsNullOrEmpty( language ) && !string.IsNullOrEmpty( version ) ) {
						for ( int i2 = 0; i2 < layers.Length; i2++ ) {
							if ( ( !string.IsNullOrEmpty( layerIDs[i2] ) )
								&& ( !string.IsNullOrEmpty( languages[i2] ) )
								&& ( !string.IsNullOrEmpty( versions[i2] ) )
								&& layerIDs[i2].Equals( layerID )
								&& languages[i2].Equals( language )
								&& versions[i2].CompareTo( version ) < 0 ) {
								templatesList[i2].Add( t );
								versionsList[i2].Add( version );
							}
						}
					}
				}
			}

			result = new Project.LayerUpdateTemplates[layers.Length];
			for ( int i3 = 0; i3 < layers.Length; i3++ ) {
				// Arrays sortieren und absteigend sortieren
				TemplateFile[] templates = templatesList[i3].ToArray();
				// Array.Sort with two arrays orders the versions ascending and moves each template
				// along with its version; reversing only the templates then gives newest first.
				// Example: versions 2.1, 3.0, 2.5 give the template order 3.0, 2.5, 2.1.
				string[] versionsArr = versionsList[i3].ToArray();
				//All templates are sorted to the version
				Array.Sort( versionsArr, templates );

				// den Templates nach absteigender Version sortieren
				Array.Reverse( templates );
				result[i3] = new Project.LayerUpdateTemplates( layers[i3], templates );
			}
		}

		/// <summary>
		/// Runs the whole replacement in a fixed order: update the layer, relink relations, load
		/// the layouts, swap map layers, save and close the layouts. Relations come before the
		/// layouts so the layouts are changed only after the new layers are fully linked. Returns
		/// the replacement of oldLayer, or null.
		/// </summary>
		private Layer replaceLayer( Layout[] layouts, Layer oldLayer, TemplateFile templateFile, ProjectFolder Folder, IReplaceLayerSteps steps,
			out int[] onlyOldIDs, out int[] notUniqueOldIDs, out int[] onlyNewIDs ) {
			Layer[] resultLayers = new Layer[0];
			Layer resultLayer = null;

			try {
				if ( steps != null ) {
					// steps may be null; each stage then runs without reporting to a progress
					// control.
					steps.StartUpdateLayer();
				}
				// updateLayer also fills resultLayers, which the catch block below needs to close
				// the new layers if a later stage fails.
				UpdateSettings settings = updateLayer( oldLayer, templateFile, Folder, out resultLayers, out onlyOldIDs, out notUniqueOldIDs, out onlyNewIDs );
				if ( steps != null ) {
					steps.EndUpdateLayer();
				}

				if ( steps != null ) {
					steps.StartUpdateRelations();
				}
				updateRelations( new UpdateSettings[] { settings } );
				if ( steps != null ) {
					steps.EndUpdateRelations();
				}

				// Every layout is loaded before any of them is changed, and the loop after saving
				// closes them again in the same order.
				for ( int i = 0; i < layouts.Length; ++i ) {
					QuickStartManager.RegioApplication.Project.LoadResource( layouts[i] );
				}

				if ( steps != null ) {
					steps.StartReplaceMapLayers();
				}
				updateLayouts( layouts, settings );
				if ( steps != null ) {
					steps.EndReplaceMapLayers();
				}

				if ( steps != null ) {
					steps.StartSaveLayouts();
				}
				saveLayouts( layouts );
				if ( steps != null ) {
					steps.EndSaveLayouts();
				}

				for ( int i = 0; i < layouts.Length; ++i ) {
					QuickStartManager.RegioApplication.Project.CloseResource( layouts[i] );
				}

				// NewLayers[0] is the replacement of oldLayer itself, because updateLayer adds it
				// before WorkOwnerLayerRecursive adds any owner layers.
				if ( settings.NewLayers.Length > 0 ) {
					resultLayer = settings.NewLayers[0];
				}
			} catch {
				//close all open layouts
				for ( int i = 0; i < layouts.Length; ++i ) {
					// On failure every layout and new layer that is still open locally is closed,
					// and then the exception is rethrown unchanged to go(), which reports it.
					if ( layouts[i] != null && layouts[i].IsLocalOpen ) {
						QuickStartManager.RegioApplication.Project.CloseResource( layouts[i] );
					}
				}

				//close all newly created layers
				for ( int i = 0; i < resultLayers.Length; ++i ) {
					if ( resultLayers[i] != null && resultLayers[i].IsLocalOpen ) {
						//close
						QuickStartManager.RegioApplication.Project.CloseResource( resultLayers[i] );
					}
				}

				throw;
			}
			return resultLayer;
		}

		/// <summary>
		/// One progress step is raised before each layout is saved. With four layouts the value
		/// goes from 1 to 4 against a maximum of 4. The progress is reset in finally, whether
		/// saving succeeds or fails.
		/// </summary>
		private static void saveLayouts( Layout[] layouts ) {
			Progress progress = new Progress( "Progress_SaveLayouts", 0, layouts.Length );
			QuickStartManager.RegioApplication.Raise_ProgressStart( progress );
			try {
				for ( int i = 0; i < layouts.Length; i++ ) {
					QuickStartManager.RegioApplication.Raise_ProgressStep( progress );
					progress.Value += 1;
					layouts[i].Save();
				}
			} catch {
				throw;
			} finally {
				if ( progress != null ) {
					QuickStartManager.RegioApplication.Raise_ProgressReset( progress );
				}
			}
		}

		/// <summary>
		/// Swaps the old layers for the new ones in every layout. A layout that fails is rolled
		/// back by substituteLayer, and layouts already committed are undone here.
		/// </summary>
		private void updateLayouts( Layout[] layouts, UpdateSettings settings ) {
			int mapLayersAffected = 0;
			//get the number of map layers affected
			for ( int i = 0; i < layouts.Length; i++ ) {
				foreach ( Map map in layouts[i].AllMaps13 ) {
					foreach ( MapLayer mapLayer in map.MapLayers ) {
						for ( int j = 0; j < settings.OldLayers.Length; j++ ) {
							if ( mapLayer.Layer.Key == settings.OldLayers[j].Key ) {
								mapLayersAffected++;
							}
						}
					}
				}
			}

			// The total matches substituteMapLayers, which raises one step per new ID for every
			// affected map layer. Example: 3 affected map layers and a new layer of 1,200 objects
			// give 3,600 steps. NewLayers must not be empty.
			int gesObjects = mapLayersAffected * settings.NewLayers[0].ObjectCount;
			List<Layout> updatedLayouts = new List<Layout>();
			Progress outerProgress = new Progress( "Progress_UpdateLayout", 0, gesObjects, 0, true );
			QuickStartManager.RegioApplication.Raise_ProgressStart( outerProgress );
			try {
				// Each slot i stays null until the first layout that processes layer pair i fills
				// it. Later layouts reuse the same sorted arrays instead of reading and sorting
				// the IDs again.
				int[][] oldIndices = new int[settings.OldLayers.Length][];//Für jede neue Karte ein Array mit den zugehörigen Indicees in den alten Karte.
				string[][] oldIDStrings = new string[settings.OldLayers.Length][];//Für jede neue Karte ein Array mit den zugehörigen IDs in den alten Karte.
				int[][] newIndices = new int[settings.OldLayers.Length][];//Für jede neue Karte ein Array mit den zugehörigen Indicees in den neuen
				string[][] newIDStrings = new string[settings.OldLayers.Length][];//Für jede neue Karte ein Array mit den zugehörigen IDs in den neuen Karten.
				for ( int i = 0; i < layouts.Length; i++ ) {
					substituteLayer( layouts[i], updatedLayouts, settings, ref oldIndices, ref oldIDStrings, ref newIndices, ref newIDStrings, outerProgress );
				}
			} catch {
				// Only layouts whose transaction was committed are in updatedLayouts. The failing
				// layout has already been rolled back inside substituteLayer.
				foreach ( Layout layout in updatedLayouts ) {
					layout.Undo();
				}
				if ( outerProgress != null ) {
					QuickStartManager.RegioApplication.Raise_ProgressReset( outerProgress );
				}
				throw;
			} finally {
				if ( outerProgress != null ) {
					QuickStartManager.RegioApplication.Raise_ProgressReset( outerProgress );
				}
			}
		}

		/// <summary>
		/// Replaces every old layer of settings in one layout inside one transaction. If any pair
		/// fails, the whole layout is rolled back and left unchanged.
		/// </summary>
		private void substituteLayer( Layout layout, List<Layout> updatedLayouts, UpdateSettings settings,
			ref int[][] oldIndices, ref string[][] oldIDStrings, ref int[][] newIndices, ref string[][] newIDStrings, Progress outerProgress ) {
			int mapLayersAffected = 0;
			foreach ( Map map in layout.AllMaps13 ) {
				foreach ( MapLayer mapLayer in map.MapLayers ) {
					for ( int j = 0; j < settings.OldLayers.Length; j++ ) {
						if ( mapLayer.Layer.Key == settings.OldLayers[j].Key ) {
							mapLayersAffected++;
						}
					}
				}
			}
			Layer oldLayer = null;//Zwischenlager für ( alte ) Karte.
			Layer newLayer = null;//Zwischenlager für ( neue ) Karte.
			// The transaction spans all layer pairs, so a later failure also undoes map layers
			// already swapped for earlier pairs.
			layout.StartTransaction( "TA_UpdateMapLayer" );
			try {
				for ( int i = 0; i < settings.OldLayers.Length; i++ ) { ////In jedem Schleifendurchlauf soll eine MapLayer geändert werden, deswegen auch Anzusweisung bzw. Deklaration.
					oldLayer = settings.OldLayers[i];
					newLayer = settings.NewLayers[i];
					// A layer that cannot be loaded cancels the transaction through the same catch
					// path as any other error.
					if ( !QuickStartManager.RegioApplication.Project.LoadResource( oldLayer ) ) {
						throw new TransactionCancelledException();
					}
					if ( !QuickStartManager.RegioApplication.Project.LoadResource( newLayer ) ) {
						throw new TransactionCancelledException();
					}
					//Fülle die Indexarrays einmalig wenn eine Kartenebene geändert wird.
					if ( oldIndices[i] == null ) {
						// The four arrays are sized by object count and filled by
						// collectAndSortIds, then stored in the caller's slots so other layouts
						// can reuse them.
						int[] arrayOldIndex = new int[oldLayer.ObjectCount];
						string[] arrayOldIDStrings = new string[oldLayer.ObjectCount];
						int[] arrayNewIndex = new int[newLayer.ObjectCount];
						string[] arrayNewIDStrings = new string[newLayer.ObjectCount];
						collectAndSortIds( oldLayer, newLayer, arrayOldIndex, arrayOldIDStrings, arrayNewIndex, arrayNewIDStrings );
						//die erzeugten Arrays werden referenziert
						oldIndices[i] = arrayOldIndex;
						oldIDStrings[i] = arrayOldIDStrings;
						newIndices[i] = arrayNewIndex;
						newIDStrings[i] = arrayNewIDStrings;
					}

					// Tables and charts are scanned before any map layer is swapped, because the
					// map layers they name are removed during the substitution.
					Dictionary<int,MapAndMapLayerKey> tableAndChartsElementToMapLayerKey = new Dictionary<int,MapAndMapLayerKey>();
					Section[] sections = layout.GetSections();
					for ( int j = 0; j < sections.Length; j++ ) {
						Page[] pages = sections[j].GetPages();
						for ( int k = 0; k < pages.Length; k++ ) {
							CollectChartsAndTableMapLayers( tableAndChartsElementToMapLayerKey, pages[k] );
						}
						Page masterPage = sections[j].MasterPage;
						if ( masterPage != null ) {
							CollectChartsAndTableMapLayers( tableAndChartsElementToMapLayerKey, masterPage );
						}
					}
					// Filled by substituteMapLayers with each removed map layer's map and layer
					// key and the map layer that replaced it. Tables and charts in visibility mode
					// are re-pointed through it.
					Dictionary<MapAndMapLayerKey,MapLayer> oldMapLayerToNewMapLayer = new Dictionary<MapAndMapLayerKey, MapLayer>();
					substituteMapLayers( layout, oldLayer, newLayer, settings.ColKeys[i],
						 oldIndices[i], oldIDStrings[i],  newIndices[i], newIDStrings[i], outerProgress, oldMapLayerToNewMapLayer );

					//Change table and chart sources:
					sections = layout.GetSections();
					// Keeps any table from being processed twice within this layer pair, for
					// example when the same element key turns up in more than one page scan.
					Dictionary<int,bool> duplicates = new Dictionary<int,bool>();
					for ( int j = 0; j < sections.Length; j++ ) {
						Page[] pages = sections[j].GetPages();
						for ( int k = 0; k < pages.Length; k++ ) {
							UpdateTableAndChartSources( settings, oldLayer, newLayer, i, 
								tableAndChartsElementToMapLayerKey, oldMapLayerToNewMapLayer, duplicates, pages[k] );
						}
						Page masterPage = sections[j].MasterPage;
						if ( masterPage != null ) {
							UpdateTableAndChartSources( settings, oldLayer, newLayer, i, 
								tableAndChartsElementToMapLayerKey, oldMapLayerToNewMapLayer, duplicates, masterPage );
						}
					}

					// Each pair is closed right after use, so no more than one old and one new
					// layer are open at a time on the success path.
					QuickStartManager.RegioApplication.Project.CloseResource( oldLayer );
					QuickStartManager.RegioApplication.Project.CloseResource( newLayer );
				}
				// The layout is recorded only after its commit, so updateLayouts undoes only
				// layouts that have really changed.
				layout.CommitTransaction();
				updatedLayouts.Add( layout );
			} catch {
				// The rollback comes first; then any layer of settings still open locally is
				// closed before the exception is rethrown.
				layout.RollbackTransaction();
				for ( int i = 0; i < settings.OldLayers.Length; ++i ) {
					if ( settings.OldLayers[i] != null && settings.OldLayers[i].IsLocalOpen ) {
						QuickStartManager.RegioApplication.Project.CloseResource( settings.OldLayers[i] );
					}
					if ( settings.NewLayers[i] != null && settings.NewLayers[i].IsLocalOpen ) {
						QuickStartManager.RegioApplication.Project.CloseResource( settings.NewLayers[i] );
					}
				}
				throw;
			}
		}

		/// <summary>
		/// Records, for each table or chart on the page that names a source map layer, the map key
		/// and map layer key of that source. Elements inside groups are included.
		/// </summary>
		private static void CollectChartsAndTableMapLayers( Dictionary<int, MapAndMapLayerKey> elementToMapLayerKey, Page page ) {
			for ( int i = 0; i < page.ElementCount; ++i ) {
				List<LayoutElement> flatElements = new List<LayoutElement>();
				GetFlatElements( page.Element( i ), flatElements );
				foreach ( LayoutElement le in flatElements ) {
					// The first record for an element key is kept, so repeated scans of the same
					// element add nothing.
					if ( !elementToMapLayerKey.ContainsKey( le.Key ) ) {
						if ( le.Type == RgLayoutElementType.TableElement ) {
							TableElement table = ( TableElement ) le;
							string sourceLayerKey;
							int mapKey;
							// Only the returned map layer key and the map key are stored; the
							// source layer key is not needed here.
							string mapLayerKey = table.GetSourceMapLayerKey( out sourceLayerKey, out mapKey );
							if ( !string.IsNullOrEmpty( mapLayerKey ) ) {
								elementToMapLayerKey.Add( table.Key, new MapAndMapLayerKey( mapKey, mapLayerKey ) );
							}
						} else if ( le.Type == RgLayoutElementType.ChartElement ) {
							ChartElement chart = ( ChartElement ) le;
							string sourceLayerKey;
							int mapKey;
							string mapLayerKey = chart.GetSourceMapLayerKey( out sourceLayerKey, out mapKey );
							if ( !string.IsNullOrEmpty( mapLayerKey ) ) {
								elementToMapLayerKey.Add( chart.Key, new MapAndMapLayerKey( mapKey, mapLayerKey ) );
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Depth-first walk: group elements are opened, not added themselves, and every other
		/// element is appended in child order.
		/// </summary>
		private static void GetFlatElements( LayoutElement le, List<LayoutElement> flatElements ) {
			if ( le is GroupElement ) {
				GroupElement group = ( GroupElement ) le;
				for ( int i = 0; i < group.ElementCount; ++i ) {
					GetFlatElements( group[i], flatElements );
				}
			} else {
				flatElements.Add( le );
			}
		}

		/// <summary>
		/// Re-points the tables and charts on one page whose source is oldLayer to newLayer. Column
		/// keys are translated through the column-key map of pair i, and object selections are
		/// mapped by ID.
		/// </summary>
		private static void UpdateTableAndChartSources( UpdateSettings settings, Layer oldLayer, Layer newLayer,
			int i, Dictionary<int, MapAndMapLayerKey> elementToMapLayerKey, Dictionary<MapAndMapLayerKey, MapLayer> oldMapLayerKeyToNewMapLayer,
			 Dictionary<int, bool> duplicates, Page page ) {
			for ( int n = 0; n < page.ElementCount; ++n ) {
				List<LayoutElement> flatElements = new List<LayoutElement>();
				GetFlatElements( page.Element( n ), flatElements );
				foreach ( LayoutElement le in flatElements ) {
					if ( le.Type == RgLayoutElementType.TableElement ) {
						// Only tables are checked against duplicates; a table seen earlier for
						// this pair is skipped before any change.
						if ( duplicates.ContainsKey( le.Key ) ) {
							continue;
						}
						duplicates.Add( le.Key, true );

						TableElement table = ( TableElement ) le;
						// Tables are matched by source layer key, charts further down by
						// SourceLayer, and only elements based on oldLayer are changed.
						if ( !string.IsNullOrEmpty( table.SourceLayerKey ) && table.SourceLayerKey == oldLayer.Key ) {
							// Each column key with a mapping is replaced by its new key; keys
							// without a mapping are left as they are.
							string[] colKeys = table.ColumnKeys;
							for ( int k = 0; k < colKeys.Length; ++k ) {
								if ( settings.ColKeys[i].ContainsKey( colKeys[k] ) ) {
									colKeys[k] = settings.ColKeys[i][table.ColumnKeys[k]];
								}
							}
							switch ( table.DataSourceMode ) {
								// Objects mode is rebuilt with a fixed object-key array of -3.
								// Statistics are kept on exactly when the table had any statistic
								// keys.
								case TableDataSourceMode.Objects:
									table.SetObjectsMode( newLayer, colKeys, table.RelativeColumnWidths
										, new int[] { -3 }, table.StatisticKeys != null && table.StatisticKeys.Length > 0, table.ShowTitles );
									break;
								case TableDataSourceMode.Selection:
									// Old object key to ID, then ID to new object key. Example:
									// old key 17 whose formatted ID is "A-5" becomes the new key
									// of the object with ID "A-5"; IDs not present in the new
									// layer drop out of the selection.
									Dictionary<int,string> keyToIDMap = new Dictionary<int,string>();
									Dictionary<string,int> idToKeyMap = new Dictionary<string,int>();
									for ( int k = 0; k < oldLayer.ObjectCount; ++k ) {
										keyToIDMap.Add( oldLayer.GetObjectKey( k ), oldLayer.GetFormattedValue( k, oldLayer.IdColumnIndex ) );
									}
									// The indexer assignment, unlike Add, accepts repeated IDs in
									// the new layer; the last object with an ID wins.
									for ( int k = 0; k < newLayer.ObjectCount; ++k ) {
										idToKeyMap[newLayer.GetFormattedValue( k, newLayer.IdColumnIndex )]
											= newLayer.GetObjectKey( k );
									}
									int[] object_keys = table.ObjectKeys;
									List<int> keys = new List<int>();
									for ( int k = 0; k < object_keys.Length; ++k ) {
										if ( keyToIDMap.ContainsKey( object_keys[k] ) ) {
											string id = keyToIDMap[object_keys[k]];
											if ( idToKeyMap.ContainsKey( id ) ) {
												keys.Add( idToKeyMap[id] );
											}
										}
									}
									table.SetObjectsMode( newLayer, colKeys, table.RelativeColumnWidths, keys.ToArray()
										, table.StatisticKeys != null && table.StatisticKeys.Length > 0, table.ShowTitles );
									break;
								case TableDataSourceMode.Visibility:
									// Visibility mode needs the map layer that replaced the
									// table's source map layer; it is found only through the two
									// maps built by substituteLayer.
									MapLayer sourceMapLayer = null;
									if ( elementToMapLayerKey.ContainsKey( table.Key ) ) {
										MapAndMapLayerKey sourceKey = elementToMapLayerKey[table.Key];
										if ( oldMapLayerKeyToNewMapLayer.ContainsKey( sourceKey ) ) {
											sourceMapLayer = oldMapLayerKeyToNewMapLayer[sourceKey];
										}
									}
									if ( sourceMapLayer == null ) {
										// Without a replacement map layer the table is skipped and
										// keeps its old source, and the loop moves on to the next
										// element.
										continue;
									}
									table.SetVisibilityMode( sourceMapLayer, colKeys, table.RelativeColumnWidths,
										table.StatisticKeys != null && table.StatisticKeys.Length > 0, table.ShowTitles );
									break;
								case TableDataSourceMode.Formula:
									// The formula is normalized against the old layer, then each
									// "[old key]" is replaced with "[new key]". Example: "[c12] >
									// 5" with c12 mapped to c40 becomes "[c40] > 5".
									string formula = oldLayer.InternalLayer.NormalizeFormula( table.Filter );
									foreach ( KeyValuePair<string,string> pair in settings.ColKeys[i] ) {
										string colBraces = "[" + pair.Key + "]";
										if ( formula.Contains( colBraces ) ) {
											formula = formula.Replace( colBraces, "[" + pair.Value + "]" );
										}
									}
									table.SetFormulaMode( newLayer, colKeys, table.RelativeColumnWidths, table.StatisticKeys != null && table.StatisticKeys.Length > 0, formula, table.ShowTitles );
									break;
							}
						}

					} else if ( le.Type == RgLayoutElementType.ChartElement ) {
						// Charts are changed through ChangeModeSettings alone, so one call
						// rewrites every data series together.
						ChartElement chart = ( ChartElement ) le;
						//update is done with change mode, no of the old modes required
						if ( chart.SourceLayer != null && chart.SourceLayer == oldLayer ) {
							// The same two maps as in selection mode; they turn each series' old
							// object keys into new object keys by ID.
							Dictionary<int,string> keyToIDMap = new Dictionary<int,string>();
							Dictionary<string,int> idToKeyMap = new Dictionary<string,int>();
							for ( int k = 0; k < oldLayer.ObjectCount; ++k ) {
								keyToIDMap.Add( oldLayer.GetObjectKey( k ), oldLayer.GetFormattedValue( k, oldLayer.IdColumnIndex ) );
							}
							for ( int k = 0; k < newLayer.ObjectCount; ++k ) {
								idToKeyMap[newLayer.GetFormattedValue( k, newLayer.IdColumnIndex )]
									= newLayer.GetObjectKey( k );
							}

							ChartDescription[] newDesc = new ChartDescription[chart.ChartDescriptions.Length];
							int[][] objectKeys = new int[chart.ChartDescriptions.Length][];
							string[] filters = new string[chart.ChartDescriptions.Length];
							if ( chart.SourceLayer != null || chart.SourceLayer == oldLayer ) {
								MapLayer sourceMapLayer = null;
								if ( elementToMapLayerKey.ContainsKey( chart.Key ) ) {
									MapAndMapLayerKey sourceKey = elementToMapLayerKey[chart.Key];
									if ( oldMapLayerKeyToNewMapLayer.ContainsKey( sourceKey ) ) {
										sourceMapLayer = oldMapLayerKeyToNewMapLayer[sourceKey];
									}
								}

								// Each series gets translated column keys; its object keys and
								// filter depend on the series' source mode.
								for ( int j = 0; j < chart.ChartDescriptions.Length; ++j ) {
									string[] columnKeys = chart.ChartDescriptions[j].ColumnKeys;//Anlegen neuer Array, da wenn alte Übernommen wird, alte ersetzt wiürde.
									for ( int k = 0; k < columnKeys.Length; ++k ) {
										if ( settings.ColKeys[i].ContainsKey( columnKeys[k] ) ) {
											columnKeys[k] = settings.ColKeys[i][chart.ChartDescriptions[j].ColumnKeys[k]];
										}
									}

									// The description is a struct, so the assignment copies it;
									// the copy then gets the translated column keys.
									newDesc[j] = chart.ChartDescriptions[j];
									objectKeys[j] = new int[chart.ObjectKeys[j].Length];
									newDesc[j].ColumnKeys = columnKeys;
									// Objects gets -3 as its single key; Selection and Visibility
									// are remapped by ID; All keeps the array allocated above with
									// no filter; Formula has its column references rewritten.
									switch ( chart.SourceModes[j] ) {
										case ChartDataSourceMode.Objects:
											objectKeys[j] = new int[] { -3 };
											filters[j] = null;
											break;
										case ChartDataSourceMode.Selection:
										case ChartDataSourceMode.Visibility:
											List<int> keys = new List<int>();
											// The old keys are copied into the slot, remapped by
											// ID, and the slot is then replaced by the keys that
											// have a match, so unmatched keys drop out.
											Array.Copy( chart.ObjectKeys[j], objectKeys[j], chart.ObjectKeys[j].Length );
											for ( int k = 0; k < objectKeys[j].Length; ++k ) {
												if ( keyToIDMap.ContainsKey( objectKeys[j][k] ) ) {
													string id = keyToIDMap[objectKeys[j][k]];
													if ( idToKeyMap.ContainsKey( id ) ) {
														keys.Add( idToKeyMap[id] );
													}
												}
											}
											objectKeys[j] = keys.ToArray();
											filters[j] = null;
											break;
										case ChartDataSourceMode.All:
											filters[j] = null;
											break;
										case ChartDataSourceMode.Formula: //if filter has been applied
											// Normalized against the old layer and then rewritten
											// reference by reference, in the same way as a table
											// formula.
											filters[j] = oldLayer.InternalLayer.NormalizeFormula( chart.Filters[j] );
											foreach ( KeyValuePair<string,string> pair in settings.ColKeys[i] ) {
												string colBraces = "[" + pair.Key + "]";
												if ( filters[j].Contains( colBraces ) ) {
													filters[j] = filters[j].Replace( colBraces, "[" + pair.Value + "]" );
												}
											}
											break;
									}

								}
								// The source modes are passed unchanged. sourceMapLayer stays null
								// when the chart's source map layer has no recorded replacement.
								chart.ChangeModeSettings( sourceMapLayer, newLayer, newDesc, chart.SourceModes, objectKeys, filters );
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// For each map in the layout, every map layer showing oldLayer gets a new map layer for
		/// newLayer at the same place. Display settings, labels, quick infos, per-object styles and
		/// the active presentation are copied with translated column keys, and the old map layer is
		/// removed at the end. The old-to-new pairs go into oldMapLayerToNewMapLayer.
		/// </summary>
		private void substituteMapLayers( Layout layout, Layer oldLayer, Layer newLayer,
			Dictionary<string, string> columnKeys, int[] oldIndex, string[] oldIDStrings,
			int[] newIndex, string[] newIDStrings, Progress outerProgress, Dictionary<MapAndMapLayerKey,MapLayer> oldMapLayerToNewMapLayer ) {
			try {
				//Zum Eintragen unterschiedlicher Label in die alten MapLayer:
				EqualityComparer equalityComparer = new EqualityComparer();
				//Durcharbeiten der verschiedenen Karten:
				foreach ( Map map in layout.AllMaps13 ) {
					// The matching map layers are collected first, because inserting and removing
					// layers while enumerating map.MapLayers would change that collection.
					List<MapLayer> mapLayers = new List<MapLayer>();
					foreach ( MapLayer mapLayer in map.MapLayers ) { //Erstellen einer Liste der zu aktualisierenden Kartenebenen in der aktuellen Karte
						if ( mapLayer.Layer.Key == oldLayer.Key ) {
							mapLayers.Add( mapLayer );
						}
					}
					foreach ( MapLayer mapLayer in mapLayers ) {
						//Hinzufügen einer neuen Kartenebene,
						MapElement mapElement = map.ElementRoot.SearchElementByKey( mapLayer.Key );
						MapElementGroup parent = mapElement.Parent;
						MapLayer newMapLayer = parent.InsertLayer( newLayer, mapElement.ElementIndex );

						// The work layer is moved to the new map layer before the old one
						// disappears.
						if ( mapLayer.IsWorkLayer ) {
							map.WorkLayer = newMapLayer;
						}
						// The key is the map key plus the internal map layer key as a string.
						// Tables and charts find their replacement only if the key they recorded
						// has the same form.
						oldMapLayerToNewMapLayer.Add( new MapAndMapLayerKey( mapLayer.Map.Key, mapLayer.InternalMapLayer.Key.ToString() ), newMapLayer );
						newMapLayer.LabelOverlappingControlActive = mapLayer.LabelOverlappingControlActive;
						newMapLayer.LabelVisibilityRange = mapLayer.LabelVisibilityRange;
						newMapLayer.ObjectVisibilityRange = mapLayer.ObjectVisibilityRange;
						newMapLayer.HasConstantFonts = mapLayer.HasConstantFonts;
						newMapLayer.HasConstantPens = mapLayer.HasConstantPens;
						newMapLayer.HasConstantSymbols = mapLayer.HasConstantSymbols;
						newMapLayer.IsLegendVisible = mapLayer.IsLegendVisible;
						newMapLayer.ShowLabelsOnTop = mapLayer.ShowLabelsOnTop;
						newMapLayer.IsVisible = mapLayer.IsVisible;

						newMapLayer.MinimumLabelDistance = mapLayer.MinimumLabelDistance;
						// Label columns with a mapping are carried over; when none of them maps,
						// the new layer's ID column is used as the only label column.
						if ( mapLayer.LabelColumns != null && mapLayer.LabelColumns.Length > 0 ) {
							List<string> newLabelColNames = new List<string>();
							for ( int j = 0; j < mapLayer.LabelColumns.Length; j++ ) {
								if ( columnKeys.ContainsKey( mapLayer.LabelColumns[j] ) ) {
									string keyStr = columnKeys[mapLayer.LabelColumns[j]];
									newLabelColNames.Add( keyStr );
								}
							}
							if ( newLabelColNames.Count > 0 ) {
								newMapLayer.LabelColumns = newLabelColNames.ToArray();
							} else {	//take only id-column
								newMapLayer.LabelColumns = new string[] { newMapLayer.Layer.IdColumn.Key };
							}
						}
						// Quick infos without a mapped column are dropped. If none remains, the
						// new map layer keeps its own quick infos.
						if ( mapLayer.QuickInfos != null && mapLayer.QuickInfos.Length > 0 ) {
							List<QuickInfoDescription> newQuickInfos = new List<QuickInfoDescription>();
							for ( int j = 0; j < mapLayer.QuickInfos.Length; j++ ) {
								if ( columnKeys.ContainsKey( mapLayer.QuickInfos[j].ColumnKey ) ) {
									string keyStr = columnKeys[mapLayer.QuickInfos[j].ColumnKey];
									newQuickInfos.Add( new QuickInfoDescription( keyStr, mapLayer.QuickInfos[j].Prefix, mapLayer.QuickInfos[j].Suffix ) );
								}
							}
							if ( newQuickInfos.Count > 0 ) {
								newMapLayer.QuickInfos = newQuickInfos.ToArray();
							}
						}

						// The key of the object in the old layer's first row; it supplies the
						// styles for every new object without a unique old match.
						int firstOldKey = oldLayer.GetObjectKey( 0 );

						//Dictionaries for Assignment of values with "zusammengefaßtem Dialog":
						Dictionary<LabelVisibility,List<int>> labelVisibilityGroups = new Dictionary<LabelVisibility, List<int>>();
						// Label fonts come as arrays, so this dictionary needs the element-wise
						// comparer; the other dictionaries use the default equality of their key
						// types.
						Dictionary<RgFont[],List<int>> labelFontGroups = new Dictionary<RgFont[], List<int>>( equalityComparer );
						Dictionary<LabelDescription11,List<int>> labelDescriptionGroups = new Dictionary<LabelDescription11, List<int>>();
						Dictionary<bool,List<int>> objectVisibilityGroups = new Dictionary<bool,List<int>>();
						Dictionary<RgBrush,List<int>> individualBrushGroups = new Dictionary<RgBrush, List<int>>();
						Dictionary<RgPen,List<int>> individualPenGroups = new Dictionary<RgPen, List<int>>();
						Dictionary<RgFont,List<int>> individualFontGroups = new Dictionary<RgFont, List<int>>();
						Dictionary<RgShadow,List<int>> individualShadowGroups = new Dictionary<RgShadow, List<int>>();
						Dictionary<RgSymbol,List<int>> individualSymbolGroups = new Dictionary<RgSymbol, List<int>>();

						// oldlast only moves forward, so with both ID arrays sorted the lookup is
						// one merge pass. After the scan loop it points at the first old ID not
						// less than the current new ID.
						int oldlast = 0;//Hilfsvariable für Suchalgorithmus
						for ( int i = 0; i < newIDStrings.Length; i++ ) {
							// One progress step per new ID; a cancel throws, and substituteLayer
							// then rolls back the layout.
							QuickStartManager.RegioApplication.Raise_ProgressStep( outerProgress );
							if ( outerProgress.Cancelled ) {
								throw new TransactionCancelledException();
							}
							outerProgress.Value += 1;
							int newKey = newLayer.GetObjectKey( newIndex[i] );
							//suche in der Liste der Alten Ids nach stelle wo älter als alt,
							//wenns die letzte ist oder wenn die naächsten werte kleiner sind, alle anderen auf dieselbe Row anwenden.
							//Danach sind alle gleichen IDs des neuen auch gleich denn anderen::
							for ( ; oldlast < oldIDStrings.Length && newIDStrings[i].CompareTo( oldIDStrings[oldlast] ) > 0; oldlast++ ) ;
							// A match whose old ID is unique takes that old object's styles.
							// Example: old IDs A, B, B and new ID A uses row A; new ID B matches a
							// duplicate and, like a missing ID, uses the first old row's styles.
							if ( oldlast < oldIDStrings.Length && newIDStrings[i].Equals( oldIDStrings[oldlast] ) ) {
								if ( oldlast + 1 >= oldIDStrings.Length || !oldIDStrings[oldlast].Equals( oldIDStrings[oldlast + 1] ) ) {
									int oldKey = oldLayer.GetObjectKey( oldIndex[oldlast] );
									//Die Zutreffenden Konstrukte werden geschrieben:
									AssignValues( mapLayer, oldKey, newKey, labelVisibilityGroups, labelFontGroups, labelDescriptionGroups, objectVisibilityGroups,
										 individualBrushGroups, individualPenGroups, individualFontGroups, individualShadowGroups, individualSymbolGroups );
								} else { //ist das nächste dasselbe muss hier das erste element der reihe gefunden werden
									AssignValues( mapLayer, firstOldKey, newKey, labelVisibilityGroups, labelFontGroups, labelDescriptionGroups, objectVisibilityGroups,
										individualBrushGroups, individualPenGroups, individualFontGroups, individualShadowGroups, individualSymbolGroups );
								}
							} else {
								AssignValues( mapLayer, firstOldKey, newKey, labelVisibilityGroups, labelFontGroups, labelDescriptionGroups, objectVisibilityGroups,
									individualBrushGroups, individualPenGroups, individualFontGroups, individualShadowGroups, individualSymbolGroups );
							}
						}
						//Schreiben der nun zusammengesetzten Alten Zuordnungen in die neuen Kartenebenen
						//letztliche Zuordnung der Zuordnungen:
						foreach ( KeyValuePair<LabelDescription11,List<int>> pair in labelDescriptionGroups ) {
							// Each distinct value is applied once: the value's group of new
							// objects is selected, the setter is called with -2, and the selection
							// is cleared before the next group.
							Select( newMapLayer.Layer, pair.Value );
							newMapLayer.SetLabelDescription( -2, pair.Key );
							newMapLayer.Layer.SelectAll( false );
						}
						foreach ( KeyValuePair<RgFont[],List<int>> pair in labelFontGroups ) {
							Select( newMapLayer.Layer, pair.Value );
							newMapLayer.SetLabelFonts( -2, pair.Key, AttributeUpdateType.All );
							newMapLayer.Layer.SelectAll( false );
						}
						foreach ( KeyValuePair<bool,List<int>> pair in objectVisibilityGroups ) {
							Select( newMapLayer.Layer, pair.Value );
							newMapLayer.SetObjectsVisible( -2, pair.Key );
							newMapLayer.Layer.SelectAll( false );
						}
						foreach ( KeyValuePair<LabelVisibility,List<int>> pair in labelVisibilityGroups ) {
							Select( newMapLayer.Layer, pair.Value );
							newMapLayer.SetLabelVisibility( -2, pair.Key );
							newMapLayer.Layer.SelectAll( false );
						}
						//Einzelwerte der Qualitativen Karten:
						switch ( mapLayer.Presentations.ActivePresentation.Type ) {
							// For most presentation types the description is read from the old map
							// layer, its column keys are translated, and it is activated on the
							// new one only if every needed key has a mapping; otherwise the new
							// map layer keeps its default presentation.
							case LayerPresentationType.Abc:
								AbcPresentationDescription abcDescription = mapLayer.Presentations.Abc.GetDescription();
								if ( columnKeys.ContainsKey( abcDescription.ColumnKey ) ) {
									abcDescription.ColumnKey = columnKeys[abcDescription.ColumnKey];
									newMapLayer.Presentations.Abc.Initialize( abcDescription );
									newMapLayer.Presentations.Abc.Activate();
								}
								break;
							case LayerPresentationType.AbcLimited:
								AbcLimitedPresentationDescription abcLimitedDesc = mapLayer.Presentations.AbcLimited.GetDescription();
								if ( columnKeys.ContainsKey( abcLimitedDesc.ColumnKey ) && columnKeys.ContainsKey( abcLimitedDesc.LimitColumnKey ) ) {
									abcLimitedDesc.ColumnKey = columnKeys[abcLimitedDesc.ColumnKey];
									abcLimitedDesc.LimitColumnKey = columnKeys[abcLimitedDesc.LimitColumnKey];
									newMapLayer.Presentations.AbcLimited.Initialize( abcLimitedDesc );
									newMapLayer.Presentations.AbcLimited.Activate();
								}
								break;
							case LayerPresentationType.Characteristics:
								CharacteristicsPresentationDescription chDesc = mapLayer.Presentations.Characteristics.GetDescription();
								if ( columnKeys.ContainsKey( chDesc.ColumnKey ) ) {
									chDesc.ColumnKey = columnKeys[chDesc.ColumnKey];
									newMapLayer.Presentations.Characteristics.Initialize( chDesc );
									newMapLayer.Presentations.Characteristics.Activate();
								}
								break;
							case LayerPresentationType.Individual:
								// Individual presentations are rebuilt from the grouped per-object
								// brushes, pens, fonts, shadows and symbols collected by
								// AssignValues, followed by the transparency setting.
								foreach ( KeyValuePair<RgBrush,List<int>> pair in individualBrushGroups ) {
									Select( newMapLayer.Layer, pair.Value );
									newMapLayer.Presentations.Individual.SetBrush( -2, pair.Key );
									newMapLayer.Layer.SelectAll( false );
								}
								foreach ( KeyValuePair<RgPen,List<int>> pair in individualPenGroups ) {
									Select( newMapLayer.Layer, pair.Value );
									newMapLayer.Presentations.Individual.SetPen( -2, pair.Key, AttributeUpdateType.All );
									newMapLayer.Layer.SelectAll( false );
								}
								foreach ( KeyValuePair<RgFont,List<int>> pair in individualFontGroups ) {
									Select( newMapLayer.Layer, pair.Value );
									newMapLayer.Presentations.Individual.SetFont( -2, pair.Key, AttributeUpdateType.All );
									newMapLayer.Layer.SelectAll( false );
								}
								foreach ( KeyValuePair<RgShadow,List<int>> pair in individualShadowGroups ) {
									Select( newMapLayer.Layer, pair.Value );
									newMapLayer.Presentations.Individual.SetShadow( -2, pair.Key );
									newMapLayer.Layer.SelectAll( false );
								}
								foreach ( KeyValuePair<RgSymbol,List<int>> pair in individualSymbolGroups ) {
									Select( newMapLayer.Layer, pair.Value );
									newMapLayer.Presentations.Individual.SetSymbol( -2, pair.Key, AttributeUpdateType.All );
									newMapLayer.Layer.SelectAll( false );
								}
								newMapLayer.Presentations.Individual.Transparent = mapLayer.Presentations.Individual.Transparent;
								newMapLayer.Presentations.Individual.Activate();
								break;
							case LayerPresentationType.Delaunay:
								DelaunayPresentationDescription delaunayDesc = mapLayer.Presentations.Delaunay.GetDescription();
								if ( columnKeys.ContainsKey( delaunayDesc.ColumnKey ) ) {
									delaunayDesc.ColumnKey = columnKeys[delaunayDesc.ColumnKey];
									newMapLayer.Presentations.Delaunay.Initialize( delaunayDesc );
									newMapLayer.Presentations.Delaunay.Activate();
								}
								break;
							case LayerPresentationType.DistanceToMatchedLocation:
								DistanceToMatchedLocationPresentationDescription distMatchedDesc = mapLayer.Presentations.DistanceToMatchedLocation.GetDescription();
								if ( columnKeys.ContainsKey( distMatchedDesc.MatchColumnKey ) ) {
									distMatchedDesc.MatchColumnKey = columnKeys[distMatchedDesc.MatchColumnKey];
									newMapLayer.Presentations.DistanceToMatchedLocation.Initialize( distMatchedDesc );
									newMapLayer.Presentations.DistanceToMatchedLocation.Activate();
								}
								break;
							case LayerPresentationType.DistanceToNextLocation:
								// This description has no column keys, so it is copied and
								// activated without any check.
								DistanceToNextLocationPresentationDescription distNLDesc = mapLayer.Presentations.DistanceToNextLocation.GetDescription();
								//kein Spaltennamen, aber columnswitch will trotzdem durchgeführt werden:
								newMapLayer.Presentations.DistanceToNextLocation.Initialize( distNLDesc );
								newMapLayer.Presentations.DistanceToNextLocation.Activate();
								break;
							case LayerPresentationType.DotDensity:
								DotDensityPresentationDescription dotDesc = mapLayer.Presentations.DotDensity.GetDescription();
								if ( columnKeys.ContainsKey( dotDesc.ColumnKey ) ) {
									dotDesc.ColumnKey = columnKeys[dotDesc.ColumnKey];
									newMapLayer.Presentations.DotDensity.Initialize( dotDesc );
									newMapLayer.Presentations.DotDensity.Activate();
								}
								break;
							case LayerPresentationType.Grid:
								GridPresentationDescription gridDesc = mapLayer.Presentations.Grid.GetDescription();
								if ( columnKeys.ContainsKey( gridDesc.ColumnKey ) ) {
									gridDesc.ColumnKey = columnKeys[gridDesc.ColumnKey];
									newMapLayer.Presentations.Grid.Initialize( gridDesc );
									newMapLayer.Presentations.Grid.Activate();
								}
								break;
							case LayerPresentationType.MatchedRadial:
								MatchedRadialPresentationDescription matchRadialDesc = mapLayer.Presentations.MatchedRadial.GetDescription();
								if ( columnKeys.ContainsKey( matchRadialDesc.ColumnKey ) ) {
									matchRadialDesc.ColumnKey = columnKeys[matchRadialDesc.ColumnKey];
									matchRadialDesc.MatchColumnKey = columnKeys[matchRadialDesc.MatchColumnKey];
									newMapLayer.Presentations.MatchedRadial.Initialize( matchRadialDesc );
									newMapLayer.Presentations.MatchedRadial.Activate();
								}
								break;
							case LayerPresentationType.Pictogram:
								PictogramPresentationDescription pictoDesc = mapLayer.Presentations.Pictogram.GetDescription();
								// Pictogram activates when at least one column maps; unmapped
								// columns are dropped from the description.
								List<string> newPictoColKeys = new List<string>();
								for ( int i = 0; i < pictoDesc.ColumnKeys.Length; i++ ) {
									if ( columnKeys.ContainsKey( pictoDesc.ColumnKeys[i] ) ) {
										newPictoColKeys.Add( columnKeys[pictoDesc.ColumnKeys[i]] );
									}
								}
								if ( newPictoColKeys.Count > 0 ) {
									pictoDesc.ColumnKeys = newPictoColKeys.ToArray();
									newMapLayer.Presentations.Pictogram.Initialize( pictoDesc );
									newMapLayer.Presentations.Pictogram.Activate();
								}
								break;
							case LayerPresentationType.Portfolio:
								PortfolioPresentationDescription portDesc = mapLayer.Presentations.Portfolio.GetDescription();
								// Portfolio needs both the x and the y column mapped; if either is
								// missing, nothing is copied.
								if ( columnKeys.ContainsKey( portDesc.xColumnKey ) && columnKeys.ContainsKey( portDesc.yColumnKey ) ) {
									portDesc.xColumnKey = columnKeys[portDesc.xColumnKey];
									portDesc.yColumnKey = columnKeys[portDesc.yColumnKey];
									newMapLayer.Presentations.Portfolio.Initialize( portDesc );
									newMapLayer.Presentations.Portfolio.Activate();
								}
								break;
							case LayerPresentationType.Prism:
								PrismPresentationDescription prismDesc = mapLayer.Presentations.Prism.GetDescription();
								if ( columnKeys.ContainsKey( prismDesc.ColumnKey ) ) {
									prismDesc.ColumnKey = columnKeys[prismDesc.ColumnKey];
									newMapLayer.Presentations.Prism.Initialize( prismDesc );
									newMapLayer.Presentations.Prism.Activate();
								}
								break;
							case LayerPresentationType.Radial:
								RadialPresentationDescription radialDesc = mapLayer.Presentations.Radial.GetDescription();
								if ( columnKeys.ContainsKey( radialDesc.ColumnKey ) ) {
									radialDesc.ColumnKey = columnKeys[radialDesc.ColumnKey];
									newMapLayer.Presentations.Radial.Initialize( radialDesc );
									newMapLayer.Presentations.Radial.Activate();
								}
								break;
							case LayerPresentationType.RubiniCharacteristics:
								RubiniCharacteristicsPresentationDescription rubiChDesc = mapLayer.Presentations.RubiniCharacteristics.GetDescription();
								if ( columnKeys.ContainsKey( rubiChDesc.GroupColumnKey ) ) {
									rubiChDesc.GroupColumnKey = columnKeys[rubiChDesc.GroupColumnKey];
									newMapLayer.Presentations.RubiniCharacteristics.Initialize( rubiChDesc );
									newMapLayer.Presentations.RubiniCharacteristics.Activate();
								}
								break;
							case LayerPresentationType.RubiniDistances:
								RubiniDistancesPresentationDescription rubiDisDesc = mapLayer.Presentations.RubiniDistances.GetDescription();
								if ( columnKeys.ContainsKey( rubiDisDesc.GroupColumnKey ) ) {
									rubiDisDesc.GroupColumnKey = columnKeys[rubiDisDesc.GroupColumnKey];
									newMapLayer.Presentations.RubiniDistances.Initialize( rubiDisDesc );
									newMapLayer.Presentations.RubiniDistances.Activate();
								}
								break;
							case LayerPresentationType.Simple:
								SimplePresentationDescription simpleDesc = mapLayer.Presentations.Simple.GetDescription();
								if ( columnKeys.ContainsKey( simpleDesc.ColumnKey ) ) {
									simpleDesc.ColumnKey = columnKeys[simpleDesc.ColumnKey];
									newMapLayer.Presentations.Simple.Initialize( simpleDesc );
									newMapLayer.Presentations.Simple.Activate();
								}
								break;
							case LayerPresentationType.StarCharacteristics:
								StarCharacteristicsPresentationDescription starChDesc = mapLayer.Presentations.StarCharacteristics.GetDescription();
								if ( columnKeys.ContainsKey( starChDesc.GroupColumnKey ) ) {
									starChDesc.GroupColumnKey = columnKeys[starChDesc.GroupColumnKey];
									newMapLayer.Presentations.StarCharacteristics.Initialize( starChDesc );
									newMapLayer.Presentations.StarCharacteristics.Activate();
								}
								break;
							case LayerPresentationType.StarDistances:
								StarDistancesPresentationDescription starDisDesc = mapLayer.Presentations.StarDistances.GetDescription();
								if ( columnKeys.ContainsKey( starDisDesc.GroupColumnKey ) ) {
									starDisDesc.GroupColumnKey = columnKeys[starDisDesc.GroupColumnKey];
									newMapLayer.Presentations.StarDistances.Initialize( starDisDesc );
									newMapLayer.Presentations.StarDistances.Activate();
								}
								break;
							case LayerPresentationType.Stream:
								FlowPresentationDescription streamDesc = mapLayer.Presentations.Stream.GetDescription();
								// Stream needs both the location and the stream column mapped.
								if ( columnKeys.ContainsKey( streamDesc.LocationColumnKey ) && columnKeys.ContainsKey( streamDesc.StreamColumnKey ) ) {
									streamDesc.LocationColumnKey = columnKeys[streamDesc.LocationColumnKey];
									streamDesc.StreamColumnKey = columnKeys[streamDesc.StreamColumnKey];
									newMapLayer.Presentations.Stream.Initialize( streamDesc );
									newMapLayer.Presentations.Stream.Activate();
								}
								break;
							case LayerPresentationType.Symbol:
								SimplePresentationDescription symbolDesc = mapLayer.Presentations.Symbol.GetDescription();
								if ( columnKeys.ContainsKey( symbolDesc.ColumnKey ) ) {
									symbolDesc.ColumnKey = columnKeys[symbolDesc.ColumnKey];
									newMapLayer.Presentations.Symbol.Initialize( symbolDesc );
									newMapLayer.Presentations.Symbol.Activate();
								}
								break;
							case LayerPresentationType.Symbol3DPortfolio:
								Symbol3DPortfolioPresentationDescription sym3DDesc = mapLayer.Presentations.Symbol3DPortfolio.GetDescription();
								// The 3D portfolio copies only when all three of its columns
								// (color, size, symbol) have a mapping.
								if ( columnKeys.ContainsKey( sym3DDesc.ColumnKey_Color ) && columnKeys.ContainsKey( sym3DDesc.ColumnKey_Size ) && columnKeys.ContainsKey( sym3DDesc.ColumnKey_Symbol ) ) {
									sym3DDesc.ColumnKey_Color = columnKeys[sym3DDesc.ColumnKey_Color];
									sym3DDesc.ColumnKey_Size = columnKeys[sym3DDesc.ColumnKey_Size];
									sym3DDesc.ColumnKey_Symbol = columnKeys[sym3DDesc.ColumnKey_Symbol];
									newMapLayer.Presentations.Symbol3DPortfolio.Initialize( sym3DDesc );
									newMapLayer.Presentations.Symbol3DPortfolio.Activate();
								}
								break;
							case LayerPresentationType.SymbolPortfolio:
								PortfolioPresentationDescription symbPortDesc = mapLayer.Presentations.SymbolPortfolio.GetDescription();
								if ( columnKeys.ContainsKey( symbPortDesc.xColumnKey ) && columnKeys.ContainsKey( symbPortDesc.yColumnKey ) ) {
									symbPortDesc.xColumnKey = columnKeys[symbPortDesc.xColumnKey];
									symbPortDesc.yColumnKey = columnKeys[symbPortDesc.yColumnKey];
									newMapLayer.Presentations.SymbolPortfolio.Initialize( symbPortDesc );
									newMapLayer.Presentations.SymbolPortfolio.Activate();
								}
								break;

							// Other presentation types are not copied, and the new map layer keeps
							// its default presentation.
							default:
								// für alle speziellen Kartenebenentypen:
								break; // gibt nix
						}


						//Alte Kartenebene löschen:
						mapElement.Remove();
					} //for alle Karteneben innerhalb einer Karte
				}//for alle Karten
			} catch {
				throw;
			}
		}

		/// <summary>
		/// Adds the objects with these keys to the layer's current selection inside one
		/// Begin/EndSelection pair; callers clear the selection afterwards with SelectAll(false).
		/// </summary>
		private static void Select( Layer layer, List<int> keys ) {
			layer.BeginSelection();
			foreach ( int key in keys ) {
				layer.SelectObjectByKey( key, true );
			}
			layer.EndSelection();
		}

		/// <summary>
		/// Reads the label, font, visibility and, for Individual presentations, the style settings
		/// of one old object, and files the new object key under each value, so values shared by
		/// many objects are later set with one call each.
		/// </summary>
		private static void AssignValues( MapLayer mapLayer, int oldKey, int newKey,
		Dictionary<LabelVisibility, List<int>> labelVisibilityGroups,
		Dictionary<RgFont[], List<int>> labelFontGroups,
		Dictionary<LabelDescription11, List<int>> labelDescriptionGroups,
		Dictionary<bool, List<int>> objectVisibilityGroups,
		Dictionary<RgBrush, List<int>> individualBrushGroups,
		Dictionary<RgPen, List<int>> individualPenGroups,
		Dictionary<RgFont, List<int>> individualFontGroups,
		Dictionary<RgShadow, List<int>> individualShadowGroups,
		Dictionary<RgSymbol, List<int>> individualSymbolGroups ) {

			// Each property creates its group on first use and then appends the key; one new key
			// is filed in every dictionary.
			LabelDescription11 label = mapLayer.GetLabelDescription11( oldKey );
			if ( !labelDescriptionGroups.ContainsKey( label ) ) {
				labelDescriptionGroups.Add( label, new List<int>() );
			}
			labelDescriptionGroups[label].Add( newKey );

			// Grouping font arrays depends on the EqualityComparer supplied by
			// substituteMapLayers; with reference equality every array would form its own group.
			RgFont[] labelFonts = mapLayer.GetLabelFonts( oldKey );
			if ( !labelFontGroups.ContainsKey( labelFonts ) ) {
				labelFontGroups.Add( labelFonts, new List<int>() );
			}
			labelFontGroups[labelFonts].Add( newKey );

			bool visible = mapLayer.IsObjectVisible( oldKey );
			if ( !objectVisibilityGroups.ContainsKey( visible ) ) {
				objectVisibilityGroups.Add( visible, new List<int>() );
			}
			objectVisibilityGroups[visible].Add( newKey );

			LabelVisibility labelVisibility = mapLayer.GetLabelVisibility( oldKey );
			if ( !labelVisibilityGroups.ContainsKey( labelVisibility ) ) {
				labelVisibilityGroups.Add( labelVisibility, new List<int>() );
			}
			labelVisibilityGroups[labelVisibility].Add( newKey );

			// Individual style values are read only when the old layer's active presentation is
			// Individual, and null values are skipped.
			if ( mapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Individual ) {
				RgBrush brush = mapLayer.Presentations.Individual.GetBrush( oldKey );
				if ( brush != null ) {
					if ( !individualBrushGroups.ContainsKey( brush ) ) {
						individualBrushGroups.Add( brush, new List<int>() );
					}
					individualBrushGroups[brush].Add( newKey );
				}
				RgFont font = mapLayer.Presentations.Individual.GetFont( oldKey );
				if ( font != null ) {
					if ( !individualFontGroups.ContainsKey( font ) ) {
						individualFontGroups.Add( font, new List<int>() );
					}
					individualFontGroups[font].Add( newKey );
				}
				RgPen pen = mapLayer.Presentations.Individual.GetPen( oldKey );
				if ( pen != null ) {
					if ( !individualPenGroups.ContainsKey( pen ) ) {
						individualPenGroups.Add( pen, new List<int>() );
					}
					individualPenGroups[pen].Add( newKey );
				}
				RgShadow shadow = mapLayer.Presentations.Individual.GetShadow( oldKey );
				if ( shadow != null ) {
					if ( !individualShadowGroups.ContainsKey( shadow ) ) {
						individualShadowGroups.Add( shadow, new List<int>() );
					}
					individualShadowGroups[shadow].Add( newKey );
				}
				RgSymbol symbol = mapLayer.Presentations.Individual.GetSymbol( oldKey );
				if ( symbol != null ) {
					if ( !individualSymbolGroups.ContainsKey( symbol ) ) {
						individualSymbolGroups.Add( symbol, new List<int>() );
					}
					individualSymbolGroups[symbol].Add( newKey );
				}
			}
		}

		// returns settings, new layers, old layers, col keys for all layers
		private UpdateSettings updateLayer( Layer oldLayer, TemplateFile templateFile, ProjectFolder Folder,
			out Layer[] resultLayers, out int[] onlyOldIDs, out int[] notUniqueOldIDs, out int[] onlyNewIDs ) {
			// The out values are set to empty arrays first, so the early return for an unsuitable
			// layer still hands the caller valid arrays.
			resultLayers = new Layer[0];
			onlyOldIDs = new int[0];
			onlyNewIDs = new int[0];
			notUniqueOldIDs = new int[0];
			UpdateSettings result = new UpdateSettings();

			List<int> onlyOldIDList = new List<int>();
			List<int> onlyNewIDList = new List<int>();
			List<int> notUniqueOldIDList = new List<int>();
			List<Dictionary<string,string>> colKeysList = new List<Dictionary<string, string>>(); //Dictionary alter Col-Keys mit entsprechenden neuen Col-Keys Value

			List<Layer> newLayers = new List<Layer>();
			List<Layer> oldLayers = new List<Layer>();
			Dictionary<string, string> columnKeys = new Dictionary<string, string>();
			//Variablen für die Zuordnung der gelinkten Spalten:
			List<string[]> linkedColumnKeysList = new List<string[]>();//sammelt die keys der Spalten, die gelinkt sind
			List<Layer[]> linkedSourceLayersList = new List<Layer[]>();//sammelt die Sourcelayer von gelinkten Spalten
			List<string[]> linkedSourceColumnsList = new List<string[]>(); //sammelt die Sourcespaltenkeys von gelinkten Spalten
			List<ColumnCalculationMode[]> linkedCalculationModesList = new List<ColumnCalculationMode[]>();//sammelt die Calcmodes von gelinkten spalten
			List<string[]> targetColumnsList = new List<string[]>();//sammelt die Spaltenkeys aller Spalten, die Quelle eines Links sind zu denen, die gelinkt sind
			List<string[]> targetLayersList = new List<string[]>();//Der Layer in dem die gelinkten Spalten liegen.
			List<string[]> sourceColumnsList = new List<string[]>();//liste mit keys der gelinkten spalten
			List<ColumnCalculationMode[]> calcModesList = new List<ColumnCalculationMode[]>();//liste mit calcmodes der gelinkten spalten
			Dictionary<int, int> columnIDs = new Dictionary<int, int>();
			bool isOldLayerOpen = false;
			bool isNewLayerOpen = false;
			// Every failure from here on ends as an exception that closes what was opened; only
			// the unsuitable-layer case returns normally.
			if ( !QuickStartManager.RegioApplication.Project.LoadResource( oldLayer ) ) {
				throw new TransactionCancelledException();
			}
			isOldLayerOpen = true;
			// Only a map base layer with columns, updated from a map template, is processed;
			// anything else returns empty settings after closing the old layer.
			if ( oldLayer.Type != LayerType.Map ||
					templateFile.PreviewType != LayerType.Map ||
					!oldLayer.IsBaseLayer ||
					oldLayer.Columns.Count == 0 ) {
				QuickStartManager.RegioApplication.Project.CloseResource( oldLayer );
				isOldLayerOpen = false;
				return new UpdateSettings();
			}

			// The template is imported into the old layer's folder. A failed load of the imported
			// layer deletes it from the project before the cancel.
			Layer newLayer = QuickStartManager.RegioApplication.Project.ImportTemplate( templateFile, Folder, null );
			if ( newLayer == null ) {
				QuickStartManager.RegioApplication.Project.CloseResource( oldLayer );
				throw new TransactionCancelledException();
			}
			if ( !QuickStartManager.RegioApplication.Project.LoadResource( newLayer ) ) {
				QuickStartManager.RegioApplication.Project.CloseResource( oldLayer );
				if ( newLayer.IsLocalOpen ) {
					QuickStartManager.RegioApplication.Project.CloseResource( newLayer );
				}
				try {
					QuickStartManager.RegioApplication.Project.InternalProject.DeleteMember( newLayer.Key );
				} catch {
				}
				throw new TransactionCancelledException();
			}
			isNewLayerOpen = true;

			// Each index array holds row positions in step with the ID strings; collectAndSortIds
			// fills and sorts both pairs.
			int[] arrayOldIndex = new int[oldLayer.ObjectCount];
			string[] arrayOldIDStrings = new string[oldLayer.ObjectCount];
			int[] arrayNewIndex = new int[newLayer.ObjectCount];
			string[] arrayNewIDStrings = new string[newLayer.ObjectCount];
			string[] colKeysForFormulaArr = new string[0];

			// The maximum of 16 covers the fixed stages plus the roughly ten steps raised during
			// the value copy.
			Progress progress = new Progress( "Progress_UpdateLayer", 0, 16, 0, true );
			progress.SetFormatArgs( oldLayer.Name );

			QuickStartManager.RegioApplication.Raise_ProgressStart( progress );
			// All edits to the new layer run inside one transaction, which the catch block rolls
			// back before deleting the new layer.
			newLayer.StartTransaction( "TA_UpdateTable" );
			try {
				//alte und neue Daten werden in arrays eingelesen:
				collectAndSortIds( oldLayer, newLayer, arrayOldIndex, arrayOldIDStrings, arrayNewIndex, arrayNewIDStrings );
				QuickStartManager.RegioApplication.Raise_ProgressStep( progress );
				if ( progress.Cancelled ) {
					throw new TransactionCancelledException();
				}
				progress.Value += 1;
				// A merge of the two sorted ID arrays into three row-index lists. Example: old A,
				// B, B, D and new B, C, D, D give onlyOld {A}, notUnique {B, B} and onlyNew {C};
				// the second new D is skipped after its unique match.
				int oldPos = 0; //Hilfsvariable für Suchalgorithmus
				for ( int i = 0; i < arrayNewIDStrings.Length; i++ ) {
					if ( oldPos >= arrayOldIndex.Length ) {
						onlyNewIDList.Add( arrayNewIndex[i] );
						continue;
					}
					//alle kleineren alten IDs kommen nur in der alten Ebene vor:
					while ( oldPos < arrayOldIndex.Length && arrayNewIDStrings[i].CompareTo( arrayOldIDStrings[oldPos] ) > 0 ) {
						onlyOldIDList.Add( arrayOldIndex[oldPos] );
						oldPos++;
					}

					if ( oldPos >= arrayOldIndex.Length ) {
						onlyNewIDList.Add( arrayNewIndex[i] );
					} else if ( arrayNewIDStrings[i].Equals( arrayOldIDStrings[oldPos] ) ) {
						// A unique old ID consumes its match, and repeated new IDs that follow it
						// are skipped so they are not counted as new.
						if ( oldPos + 1 >= arrayOldIDStrings.Length || !arrayOldIDStrings[oldPos].Equals( arrayOldIDStrings[oldPos + 1] ) ) {
							//eindeutige Zuordnung: gleiche neue IDs überspringen
							while ( i + 1 < arrayNewIDStrings.Length && arrayNewIDStrings[i].Equals( arrayNewIDStrings[i + 1] ) ) {
								i++;
							}
							oldPos++;
						} else {
							//mehrfach vorhandene alte IDs:
							while ( oldPos < arrayOldIDStrings.Length && arrayOldIDStrings[oldPos].Equals( arrayNewIDStrings[i] ) ) {
								// Every old row with the repeated ID is listed as not unique, and
								// the old position moves past all of them.
								notUniqueOldIDList.Add( arrayOldIndex[oldPos] );
								oldPos++;
							}
						}
					} else {
						onlyNewIDList.Add( arrayNewIndex[i] );
					}
				}
				//übrige alte IDs kommen in der neuen Ebene nicht vor:
				for ( ; oldPos < arrayOldIndex.Length; oldPos++ ) {
					// Old IDs larger than the last new ID exist only in the old layer.
					onlyOldIDList.Add( arrayOldIndex[oldPos] );
				}
				QuickStartManager.RegioApplication.Raise_ProgressStep( progress );
				if ( progress.Cancelled ) {
					throw new TransactionCancelledException();
				}
				progress.Value += 1;

				//Grundsätzliche Spaltenstruktur im Vektor Kopieren und Zuordnungstabelle neben Tabelle erstellen, sowie Speicherung
				//der transfer columns:
				List<PairOf<Column>> ownerColumnList = new List<PairOf<Column>>();
				// Creates or positions the new layer's columns after the old ones. columnKeys maps
				// each old column key to its new key, and the returned keys are the stored columns
				// whose values must be copied.
				List<string> copyColKeys = updateTableColumns( oldLayer, newLayer, out columnKeys, out columnIDs, out colKeysForFormulaArr, ownerColumnList );
				QuickStartManager.RegioApplication.Raise_ProgressStep( progress );
				if ( progress.Cancelled ) {
					throw new TransactionCancelledException();
				}
				progress.Value += 1;

				//Numerische Spaltenindicees:
				int[] oldCopyIdx = new int[copyColKeys.Count];
				int[] newCopyIdx = new int[copyColKeys.Count];
				// The column indices are resolved once, so the copy loop below works with indices
				// instead of key lookups for every cell.
				for ( int i = 0; i < copyColKeys.Count; i++ ) {
					oldCopyIdx[i] = oldLayer.Columns[copyColKeys[i]].Index;
					newCopyIdx[i] = newLayer.Columns[columnKeys[copyColKeys[i]]].Index;
				}
				//Eintragen aller Kopierbarer informationen:
				// speichert die awktuelle position im Array:
				int oldPos3 = 0;
				// About ten progress steps across the copy. Example: 500 new rows give an
				// increment of 50 and steps at rows 51, 101, and so on up to 451.
				float increment = arrayNewIDStrings.Length / 10f;
				float next = 0;
				for ( int i = 0; i < arrayNewIDStrings.Length; i++ ) {
					if ( i > next + increment ) {
						next += increment;
						QuickStartManager.RegioApplication.Raise_ProgressStep( progress );
						if ( progress.Cancelled ) {
							throw new TransactionCancelledException();
						}
						progress.Value += 1;
					}

					// The old position does not move on a match, so repeated new IDs all read from
					// the same old row.
					while ( oldPos3 < arrayOldIndex.Length && arrayNewIDStrings[i].CompareTo( arrayOldIDStrings[oldPos3] ) > 0 ) {
						oldPos3++;
					}
					if ( oldPos3 >= arrayOldIndex.Length ) {
						for ( int w = 0; w < copyColKeys.Count; w++ ) {
							newLayer.SetValue( arrayNewIndex[i], newCopyIdx[w], DBNull.Value );
						}
					} else {
						// Values are copied only from a uniquely matched old row; a new row with a
						// missing or repeated old ID gets DBNull in every copied column.
						if ( arrayNewIDStrings[i].Equals( arrayOldIDStrings[oldPos3] ) ) {
							if ( oldPos3 + 1 < arrayOldIDStrings.Length && arrayOldIDStrings[oldPos3].Equals( arrayOldIDStrings[oldPos3 + 1] ) ) {
								for ( int w = 0; w < copyColKeys.Count; w++ ) {
									newLayer.SetValue( arrayNewIndex[i], newCopyIdx[w], DBNull.Value );
								}
							} else {
								for ( int w = 0; w < copyColKeys.Count; w++ ) {
									newLayer.SetValue( arrayNewIndex[i], newCopyIdx[w], oldLayer.GetValue( arrayOldIndex[oldPos3], oldCopyIdx[w] ) );
								}
							}
						} else {
							for ( int w = 0; w < copyColKeys.Count; w++ ) {
								newLayer.SetValue( arrayNewIndex[i], newCopyIdx[w], DBNull.Value );
							}
						}
					}
				}
				//Wiederherstellen der gelöschten verrechneten Spalten:
				for ( int j = 0; j < colKeysForFormulaArr.Length; ++j ) {
					// Formula columns get their formula rewritten through the key map for the new
					// layer and are set to unstored formulas, so they compute rather than copy
					// values.
					string formula = oldLayer.Columns[colKeysForFormulaArr[j]].InternalColumn.TransferFormula( columnKeys, newLayer.InternalLayer );
					newLayer.Columns[columnKeys[colKeysForFormulaArr[j]]].FormulaString = formula;
					newLayer.Columns[columnKeys[colKeysForFormulaArr[j]]].CalculationMode = ColumnCalculationMode.Formula_Unstored;
				}

				// Werte in Owner Columns kopieren und neuberechnen:
				QuickStartManager.RegioApplication.Raise_ProgressStep( progress );
				if ( progress.Cancelled ) {
					throw new TransactionCancelledException();
				}
				progress.Value += 1;
				// Only for layers with an owner layer: each uniquely matched row aggregates the
				// old owner-column value into its new owner column inside one multi-aggregation
				// batch.
				if ( oldLayer.OwnerLayer != null ) {
					object indexTable = newLayer.InternalLayer.StartMultiAggregation();
					// speichert die awktuelle position im Array:
					oldPos3 = 0;
					for ( int i = 0; i < arrayNewIDStrings.Length; i++ ) {
						while ( oldPos3 < arrayOldIndex.Length && arrayNewIDStrings[i].CompareTo( arrayOldIDStrings[oldPos3] ) > 0 ) {
							oldPos3++;
						}
						if ( oldPos3 >= arrayOldIndex.Length ) {
							break;
						}
						if ( arrayNewIDStrings[i].Equals( arrayOldIDStrings[oldPos3] ) ) {
							if ( oldPos3 + 1 >= arrayOldIndex.Length || !arrayOldIDStrings[oldPos3].Equals( arrayOldIDStrings[oldPos3 + 1] ) ) {
								foreach ( PairOf<Column> pair in ownerColumnList ) {
									Column origColumn = pair[0];
									Column newColumn = pair[1];
									// The old owner-column value is cast to string, so it must be
									// a string or null.
									newColumn.InternalColumn.AggregateObject( arrayNewIndex[i], ( string ) oldLayer.GetValue( arrayOldIndex[oldPos3], origColumn.Index ), indexTable );
								}
							}
						}
					}
					newLayer.InternalLayer.FinishMultiAggregation( indexTable );
				}

				QuickStartManager.RegioApplication.Raise_ProgressStep( progress );
				if ( progress.Cancelled ) {
					throw new TransactionCancelledException();
				}
				progress.Value += 1;
				//Kopieren der Linkinformationen der alten Ebene
				List<string> linkedColsKeys = new List<string>();//sammelt die keys der Spalten, die gelinkt sind
				List<string> linkedSrcColKeys = new List<string>();//sammelt die Sourcekeys der gelinkten Spalten
				List<Layer> linkedSrcLayers = new List<Layer>();//sammelt die Sourcelayer von gelinkten Spalten
				List<ColumnCalculationMode> linkedCalcModes = new List<ColumnCalculationMode>();//sammelt die Calcmodes von gelinkten spalten
				List<string> tarColKeys = new List<string>();//sammelt die Spaltenkeys aller Spalten, die Quelle eines Links sind zu denen, die gelinkt sind
				List<string> tarLayerKeys = new List<string>();
				List<string> srcColKeys = new List<string>();
				List<ColumnCalculationMode> calcModes = new List<ColumnCalculationMode>();
				// Incoming links are collected only when they are valid and come from a layer with
				// a different base layer; links between alternative layers of the same base are
				// left out.
				foreach ( Column column in oldLayer.Columns ) {
					if ( column.IsLinkedIn //wenn Spalte eine gelinkte Spalte ist ( auch Überflüssige,aber vorhandene Spalten werden gelinkt )
							&& column.LinkRelation.InternalRelation.IsValid //gültig,
							&& column.Layer.BaseLayer != column.LinkSourceLayer.BaseLayer ) { //aber nicht alternativ verknüpft
						linkedColsKeys.Add( column.Key );
						linkedSrcLayers.Add( column.LinkSourceLayer );
						linkedSrcColKeys.Add( column.LinkSourceColumnKey );
						linkedCalcModes.Add( column.CalculationMode );
					}
					//Linkinformationen sind doppelt seitig, wenn eine Spalte an eine neujustierte gelinkt ist, muss die alte Ebene des andern Layers deswegen neu gelinkt werden:
					//Hierfür wird zunächst beschrieben welche alte Spalte auf welche neue Spalte verweisen muss:
					IColumn[] linkTargets = column.InternalColumn.GetLinkTargets();
					// Outgoing link targets are stored as the other layer's key, this column's
					// key, the target's aggregation mode and the target column ID as a string,
					// which updateRelations later uses as a column key.
					for ( int i = 0; i < linkTargets.Length; i++ ) {
						//Key des anderen Layers
						if ( linkTargets[i].LinkRelation.ToLayer.Key == column.Layer.Key ) {
							tarLayerKeys.Add( linkTargets[i].LinkRelation.FromLayer.Key );
						} else {
							tarLayerKeys.Add( linkTargets[i].LinkRelation.ToLayer.Key );
						}
						srcColKeys.Add( column.Key );
						calcModes.Add( QuickStartTools.ToApiColumnCalculationMode( linkTargets[i].AggregationMode, true ) );
						tarColKeys.Add( linkTargets[i].ColumnID.ToString() );
					}
				}
				// Each list gets exactly one array for this layer, at the same position as its
				// entries in oldLayers, newLayers and colKeysList.
				linkedColumnKeysList.Add( linkedColsKeys.ToArray() );
				linkedSourceLayersList.Add( linkedSrcLayers.ToArray() );
				linkedSourceColumnsList.Add( linkedSrcColKeys.ToArray() );
				linkedCalculationModesList.Add( linkedCalcModes.ToArray() );
				targetColumnsList.Add( tarColKeys.ToArray() );
				targetLayersList.Add( tarLayerKeys.ToArray() );
				sourceColumnsList.Add( srcColKeys.ToArray() );
				calcModesList.Add( calcModes.ToArray() );
				QuickStartManager.RegioApplication.Raise_ProgressStep( progress );
				if ( progress.Cancelled ) {
					throw new TransactionCancelledException();
				}

				// The new layer is saved, added to the result lists and committed before its owner
				// and alternative owner layers are saved.
				newLayer.Save();//hier wird letztmalig schon gespeichert damit in folgenden Arbeiten der Owner-Ebene keine Fehler entstehen.
				newLayers.Add( newLayer );
				oldLayers.Add( oldLayer );
				colKeysList.Add( columnKeys );
				newLayer.CommitTransaction(); //Wenn Kopieren durchgeführt wurde
				if ( newLayer.OwnerLayer != null ) {
					newLayer.OwnerLayer.Save();
				}
				foreach ( Layer layer in newLayer.AlternativeOwnerLayers ) {
					layer.Save();
				}
			} catch {
				// Any failure rolls back the new layer, closes both layers, tries to delete the
				// imported layer and clears newLayers, then rethrows.
				newLayer.RollbackTransaction();
				if ( isOldLayerOpen && oldLayer != null && oldLayer.IsLocalOpen ) {
					QuickStartManager.RegioApplication.Project.CloseResource( oldLayer );
				}
				if ( isNewLayerOpen && newLayer != null && newLayer.IsLocalOpen ) {
					QuickStartManager.RegioApplication.Project.CloseResource( newLayer );
				}
				try {
					QuickStartManager.RegioApplication.Project.InternalProject.DeleteMember( newLayer.Key );
					newLayers.Clear();
				} catch {
				}
				throw;
			} finally {
				QuickStartManager.RegioApplication.Raise_ProgressReset( progress );
			}
			// Runs after this layer's progress has been reset, and appends entries for owner
			// layers to the same lists, depth first.
			WorkOwnerLayerRecursive( progress,
				oldLayer, newLayer, linkedColumnKeysList, linkedSourceLayersList, linkedSourceColumnsList, linkedCalculationModesList,
				targetColumnsList, targetLayersList, sourceColumnsList, calcModesList, colKeysList, oldLayers, newLayers );
			if ( isOldLayerOpen && oldLayer != null && oldLayer.IsLocalOpen ) {
				QuickStartManager.RegioApplication.Project.CloseResource( oldLayer );
				isOldLayerOpen = false;
			}
			if ( isNewLayerOpen && newLayer != null && newLayer.IsLocalOpen ) {
				QuickStartManager.RegioApplication.Project.CloseResource( newLayer );
				isNewLayerOpen = false;
			}

			// All arrays are built from the shared lists, so entry k of each one belongs to
			// oldLayers[k] and newLayers[k].
			result = new UpdateSettings( oldLayers.ToArray(), newLayers.ToArray(), colKeysList.ToArray(), linkedColumnKeysList.ToArray(), linkedSourceLayersList.ToArray(),
				linkedSourceColumnsList.ToArray(), linkedCalculationModesList.ToArray(),
				targetColumnsList.ToArray(), targetLayersList.ToArray(), sourceColumnsList.ToArray(), calcModesList.ToArray() );
			resultLayers = newLayers.ToArray();
			onlyNewIDs = onlyNewIDList.ToArray();
			onlyOldIDs = onlyOldIDList.ToArray();
			notUniqueOldIDs = notUniqueOldIDList.ToArray();

			return result;
		}

		//						NewLayer, TableOld, TableNew
		private void WorkOwnerLayerRecursive( Progress progress, Layer oldLayer, Layer newLayer,
					List<string[]> linkedColumnKeys,
					List<Layer[]> linkedSourceLayers,
					List<string[]> linkedSourceColumnKeys,
					List<ColumnCalculationMode[]> linkedCalculationModes,
					List<string[]> targetColumnKeys,
					List<string[]> targetLayers,
					List<string[]> sourceColumnKeys,
					List<ColumnCalculationMode[]> targetCalculationModes,
					List<Dictionary<string, string>> colKeyDictionary, List<Layer> oldLayers, List<Layer> newLayers ) {
			// Runs only when both layers have an owner. The new owner is paired with the old one,
			// and alternative owners are paired by position when both sides have the same non-zero
			// count.
			if ( oldLayer.OwnerLayer != null && newLayer.OwnerLayer != null ) {
				List<PairOf<Layer>> layerPairs = new List<PairOf<Layer>>();
				layerPairs.Add( new PairOf<Layer>( oldLayer.OwnerLayer, newLayer.OwnerLayer ) );
				if ( oldLayer.AlternativeOwnerLayers != null
					&& newLayer.AlternativeOwnerLayers != null
					&& oldLayer.AlternativeOwnerLayers.Count > 0
					&& oldLayer.AlternativeOwnerLayers.Count == newLayer.AlternativeOwnerLayers.Count ) {
					List<Layer> oldAlternativeOwnerLayers = new List<Layer>();
					foreach ( Layer layer in oldLayer.AlternativeOwnerLayers ) {
						oldAlternativeOwnerLayers.Add( layer );
					}
					List<Layer> newAlternativeOwnerLayers = new List<Layer>();
					foreach ( Layer layer in newLayer.AlternativeOwnerLayers ) {// Da gleiche bzw. soll sortierung ausreichen ...
						newAlternativeOwnerLayers.Add( layer );
					}
					for ( int j = 0; j < oldAlternativeOwnerLayers.Count; j++ ) {
						layerPairs.Add( new PairOf<Layer>( oldAlternativeOwnerLayers[j], newAlternativeOwnerLayers[j] ) );
					}
				}


				foreach ( PairOf<Layer> pair in layerPairs ) {
					Layer layerOld = pair[0];
					if ( !QuickStartManager.RegioApplication.Project.LoadResource( layerOld ) ) {
						throw new TransactionCancelledException();
					}
					bool layerOldOpen = true;

					Layer layerNew = pair[1];
					if ( !QuickStartManager.RegioApplication.Project.LoadResource( layerNew ) ) {
						throw new TransactionCancelledException();
					}
					bool layerNewOpen = true;
					// The new owner layer is renamed with a localized name built from the old
					// layer's name.
					layerNew.Name = QuickStartManager.StringTable.Get( "Task_ReplaceLayer_UpdatedDependentLayerName", layerOld.Name );

					Dictionary<string, string> colKeyDictionaryCurLayer = new Dictionary<string, string>();
					Dictionary<int, int> columnIDsCurLayer = new Dictionary<int, int>();
					List<string> formulaColsCurLayerList = new List<string>();
					int[] arrayOldIndex = new int[layerOld.ObjectCount];
					string[] arrayOldIDStrings = new string[layerOld.ObjectCount];
					int[] arrayNewIndex = new int[layerNew.ObjectCount];
					string[] arrayNewIDStrings = new string[layerNew.ObjectCount];

					// A new progress of six steps replaces the caller's for each owner layer; the
					// caller's own progress was already reset.
					progress = new Progress( "Progress_UpdateLayer", 0, 6, 0, true );
					progress.SetFormatArgs( layerOld.Name );
					QuickStartManager.RegioApplication.Raise_ProgressStart( progress );
					layerNew.StartTransaction( "TA_UpdateDependentLayer" );
					try {
						collectAndSortIds( layerOld, layerNew, arrayOldIndex, arrayOldIDStrings, arrayNewIndex, arrayNewIDStrings );
						QuickStartManager.RegioApplication.Raise_ProgressStep( progress );
						if ( progress.Cancelled ) {
							throw new TransactionCancelledException();
						}
						progress.Value += 1;

						List<string> copyColKeysCurLayerList = new List<string>();
						List<PairOf<Column>> ownerColumnList = new List<PairOf<Column>>();

						// ID and owner columns are placed and copied; alternative owner columns
						// get a new scenario; other columns are matched through the member layer's
						// column mapping or appended.
						for ( int i = 0; i < layerOld.Columns.Count; i++ ) {
							Column column = layerOld.Columns[i];
							if ( column.IsIdColumn ) {
								// Example: with the old ID column at position 3 and the new one at
								// 0, 0 < 2, so it moves to 2; a new ID column at 5 moves to 3.
								if ( layerNew.IdColumn.Index < i - 1 ) {
									layerNew.SetColumnPosition( layerNew.IdColumn, i - 1 );
								} else {
									layerNew.SetColumnPosition( layerNew.IdColumn, i );
								}
								transferColumnProperties( layerNew, layerNew.IdColumn.Index, layerOld, layerOld.IdColumn.Index );
								colKeyDictionaryCurLayer.Add( layerOld.IdColumn.Key, layerNew.IdColumn.Key );
								columnIDsCurLayer.Add( layerOld.IdColumn.InternalColumn.ColumnID, layerNew.IdColumn.InternalColumn.ColumnID );
							} else if ( column.IsOwnerColumn ) {
								if ( layerNew.OwnerColumn.Index < i - 1 ) {
									layerNew.SetColumnPosition( layerNew.OwnerColumn, i - 1 );
								} else {
									layerNew.SetColumnPosition( layerNew.OwnerColumn, i );
								}
								transferColumnProperties( layerNew, layerNew.OwnerColumn.Index, layerOld, layerOld.OwnerColumn.Index );
								colKeyDictionaryCurLayer.Add( layerOld.OwnerColumn.Key, layerNew.OwnerColumn.Key );
								columnIDsCurLayer.Add( layerOld.OwnerColumn.InternalColumn.ColumnID, layerNew.OwnerColumn.InternalColumn.ColumnID );
								layerNew.OwnerColumn.Name = column.Name;
								ownerColumnList.Add( new PairOf<Column>( column, layerNew.OwnerColumn ) );
							} else if ( column.IsAlternativeOwnerColumn ) {
								// The owner column is restored afterwards, so creating the
								// scenario column leaves the layer's owner column as it was.
								Column prevOwnerCol = layerNew.OwnerColumn;
								layerNew.CreateEmptyScenario( layerNew.Columns.Count );
								layerNew.Columns.Update();
								layerNew.Columns[layerNew.Columns.Count - 1].InternalColumn.CreateOwnerLayer();
								transferColumnProperties( layerNew, layerNew.Columns.Count - 1, layerOld, i );
								colKeyDictionaryCurLayer.Add( column.Key, layerNew.Columns[layerNew.Columns.Count - 1].Key );
								columnIDsCurLayer.Add( column.InternalColumn.ColumnID, layerNew.Columns[layerNew.Columns.Count - 1].InternalColumn.ColumnID );
								ownerColumnList.Add( new PairOf<Column>( column, layerNew.OwnerColumn ) );
								layerNew.OwnerColumn = prevOwnerCol;
							} else {
								layerNew.Columns.Update();

								//Hier wird versucht eine Spalte mit selben Datentypen und selben Namen zu finden
								int index = -1; //gefundene Spalte
								int copyId = -1; //nach dieser Spalte werden gesucht wird hierhin Kopiert
								// Finds the member layer's column with this column's ID, maps its
								// key through the most recently added key dictionary, and searches
								// the new owner layer for a column with the ID of that new member
								// column.
								int id = layerOld.Columns[i].InternalColumn.ColumnID; // id für die Table columns in der alten owner-Ebene ( copyId ist immermer größer als id )
								string key = string.Empty; //key für mz alten owner-Ebene
								Layer ownerLayer = layerOld.MemberLayer;
								for ( int j = 0; j < ownerLayer.Columns.Count; j++ ) {
									if ( ownerLayer.Columns[j].InternalColumn.ColumnID == id ) {
										key = ownerLayer.Columns[j].Key;
										break;
									}
								}
								if ( !string.IsNullOrEmpty( key ) ) {
									copyId = layerNew.MemberLayer.Columns[colKeyDictionary[colKeyDictionary.Count - 1][key]].InternalColumn.ColumnID;
									for ( int j = 0; j < layerNew.Columns.Count; j++ ) {
										if ( copyId == layerNew.Columns[j].InternalColumn.ColumnID ) {
											index = j;
											break;
										}
									}
								}

								// A matched column keeps its position and takes over the old
								// column's properties; otherwise a new column of the same name,
								// type and length is appended.
								if ( index > -1 ) {
									colKeyDictionaryCurLayer.Add( layerOld.Columns[i].Key, layerNew.Columns[index].Key );
									columnIDsCurLayer.Add( layerOld.Columns[i].InternalColumn.ColumnID, layerNew.Columns[index].InternalColumn.ColumnID );

									transferColumnProperties( layerNew, index, layerOld, i );
									if ( layerOld.Columns[i].CalculationMode == ColumnCalculationMode.Formula_Unstored ) {
										formulaColsCurLayerList.Add( layerOld.Columns[i].Key );
									} else if ( layerOld.Columns[i].CalculationMode == ColumnCalculationMode.Storage ) {
										copyColKeysCurLayerList.Add( layerOld.Columns[i].Key );
									}
								} else {
									//Es existiert keine Spalte...
									layerNew.InternalLayer.AddColumn( layerNew.Columns.Count, column.Name, column.InternalColumn.Type, column.Length );
									layerNew.Columns.Update();
									colKeyDictionaryCurLayer.Add( layerOld.Columns[i].Key, layerNew.Columns[layerNew.Columns.Count - 1].Key );
									columnIDsCurLayer.Add( layerOld.Columns[i].InternalColumn.ColumnID, layerNew.Columns[layerNew.Columns.Count - 1].InternalColumn.ColumnID );

									transferColumnProperties( layerNew, layerNew.Columns.Count - 1, layerOld, i );
									if ( layerOld.Columns[i].CalculationMode == ColumnCalculationMode.Formula_Unstored ) {
										formulaColsCurLayerList.Add( layerOld.Columns[i].Key );
									}
									if ( layerOld.Columns[i].CalculationMode == ColumnCalculationMode.Storage ) {
										copyColKeysCurLayerList.Add( layerOld.Columns[i].Key );
									}
								}
							}
						}
						QuickStartManager.RegioApplication.Raise_ProgressStep( progress );
						if ( progress.Cancelled ) {
							throw new TransactionCancelledException();
						}
						progress.Value += 1;

						// Same merge as in updateLayer, once per copied column. Rows with a
						// repeated or missing old ID get DBNull, and the loop stops once the old
						// IDs run out.
						for ( int j = 0; j < copyColKeysCurLayerList.Count; ++j ) {
							int srcIndex = layerOld.Columns[copyColKeysCurLayerList[j]].Index;
							int tarIndex = layerNew.Columns[colKeyDictionaryCurLayer[copyColKeysCurLayerList[j]]].Index;
							int oldPos = 0;
							int newPos = 0;
							while ( newPos < arrayNewIDStrings.Length ) {
								while ( oldPos < arrayOldIDStrings.Length && arrayNewIDStrings[newPos].CompareTo( arrayOldIDStrings[oldPos] ) > 0 ) {
									oldPos++;
								}
								if ( oldPos >= arrayOldIDStrings.Length ) {
									break;
								}
								if ( arrayNewIDStrings[newPos].Equals( arrayOldIDStrings[oldPos] ) ) {
									if ( oldPos + 1 < arrayOldIDStrings.Length && arrayOldIDStrings[oldPos].Equals( arrayOldIDStrings[oldPos + 1] ) ) { //behebt Bug#22189
										layerNew.SetValue( arrayNewIndex[newPos], tarIndex, DBNull.Value );
									} else {
										layerNew.SetValue( arrayNewIndex[newPos], tarIndex, layerOld.GetValue( arrayOldIndex[oldPos], srcIndex ) );
									}
								} else {
									layerNew.SetValue( arrayNewIndex[newPos], tarIndex, DBNull.Value );
								}
								newPos++;
							}
						}
						QuickStartManager.RegioApplication.Raise_ProgressStep( progress );
						if ( progress.Cancelled ) {
							throw new TransactionCancelledException();
						}
						progress.Value += 1;
						for ( int j = 0; j < formulaColsCurLayerList.Count; ++j ) {
							string formula = layerOld.Columns[formulaColsCurLayerList[j]].InternalColumn.TransferFormula( colKeyDictionaryCurLayer, layerNew.InternalLayer );
							layerNew.Columns[colKeyDictionaryCurLayer[formulaColsCurLayerList[j]]].FormulaString = formula;
							layerNew.Columns[colKeyDictionaryCurLayer[formulaColsCurLayerList[j]]].CalculationMode = ColumnCalculationMode.Formula_Unstored;
						}
						QuickStartManager.RegioApplication.Raise_ProgressStep( progress );
						if ( progress.Cancelled ) {
							throw new TransactionCancelledException();
						}
						progress.Value += 1;
						// As in updateLayer, each uniquely matched row aggregates the owner value
						// into its new owner column.
						if ( layerOld.OwnerLayer != null ) {
							object indexTable = layerNew.InternalLayer.StartMultiAggregation();
							int oldPos = 0;
							int newPos = 0;
							while ( newPos < arrayNewIDStrings.Length ) {
								while ( oldPos < arrayOldIndex.Length && arrayNewIDStrings[newPos].CompareTo( arrayOldIDStrings[oldPos] ) > 0 ) {
									oldPos++;
								}
								if ( oldPos >= arrayOldIndex.Length ) {
									break;
								}
								if ( arrayNewIDStrings[newPos].Equals( arrayOldIDStrings[oldPos] ) ) {
									if ( oldPos + 1 >= arrayOldIndex.Length || !arrayOldIDStrings[oldPos].Equals( arrayOldIDStrings[oldPos + 1] ) ) {
										foreach ( PairOf<Column> pair2 in ownerColumnList ) {
											Column origColumn = pair2[0];
											Column newColumn = pair2[1];
											newColumn.InternalColumn.AggregateObject( arrayNewIndex[newPos], ( string ) layerOld.GetValue( arrayOldIndex[oldPos], origColumn.Index ), indexTable );
										}
									}
								}
								newPos++;
							}
							layerNew.InternalLayer.FinishMultiAggregation( indexTable );
						}
						QuickStartManager.RegioApplication.Raise_ProgressStep( progress );
						if ( progress.Cancelled ) {
							throw new TransactionCancelledException();
						}
						progress.Value += 1;

						List<string> linkedColsKeys = new List<string>();
						List<string> linkedSrcColKeys = new List<string>();
						List<Layer> linkedSrcLayers = new List<Layer>();
						List<ColumnCalculationMode> linkedCalcModes = new List<ColumnCalculationMode>();
						List<string> tarColKeys = new List<string>();
						List<string> tarLayerKeys = new List<string>();
						List<string> srcColKeys = new List<string>();
						List<ColumnCalculationMode> calcModes = new List<ColumnCalculationMode>();
						// Link information is collected for this owner layer exactly as for the
						// base layer, so its entries stay at the same list position as its layer.
						foreach ( Column column in layerOld.Columns ) {
							if ( column.IsLinkedIn //wenn Spalte eine gelinkte Spalte ist ( auch Überflüssige,aber vorhandene Spalten werden gelinkt )
										&& column.LinkRelation.InternalRelation.IsValid //gültig,
										&& column.Layer.BaseLayer != column.LinkSourceLayer.BaseLayer ) { //aber nicht alternativ verknüpft
								linkedColsKeys.Add( column.Key );
								linkedSrcLayers.Add( column.LinkSourceLayer );
								linkedSrcColKeys.Add( column.LinkSourceColumnKey );
								linkedCalcModes.Add( column.CalculationMode );
							}
							//Linkinformationen sind doppelt seitig, wenn eine Spalte an eine neujustierte gelinkt ist, muss die alte Ebene des andern Layers deswegen neu gelinkt werden:
							//Hierfür wird zunächst beschrieben welche alte Spalte auf welche neue Spalte verweisen muss:
							IColumn[] linkTargets = column.InternalColumn.GetLinkTargets();
							for ( int t = 0; t < linkTargets.Length; ++t ) {
								//Key des anderen Layers
								if ( linkTargets[t].LinkRelation.ToLayer.Key == column.Layer.Key ) {
									tarLayerKeys.Add( linkTargets[t].LinkRelation.FromLayer.Key );
								} else {
									tarLayerKeys.Add( linkTargets[t].LinkRelation.ToLayer.Key );
								}
								tarColKeys.Add( linkTargets[t].ColumnID.ToString() );
								srcColKeys.Add( column.Key );
								calcModes.Add( QuickStartTools.ToApiColumnCalculationMode( linkTargets[t].AggregationMode, true ) );

							}
						}
						linkedColumnKeys.Add( linkedColsKeys.ToArray() );
						linkedSourceLayers.Add( linkedSrcLayers.ToArray() );
						linkedSourceColumnKeys.Add( linkedSrcColKeys.ToArray() );
						linkedCalculationModes.Add( linkedCalcModes.ToArray() );
						targetColumnKeys.Add( tarColKeys.ToArray() );
						targetLayers.Add( tarLayerKeys.ToArray() );
						sourceColumnKeys.Add( srcColKeys.ToArray() );
						targetCalculationModes.Add( calcModes.ToArray() );
						QuickStartManager.RegioApplication.Raise_ProgressStep( progress );
						if ( progress.Cancelled ) {
							throw new TransactionCancelledException();
						}
						// Saved before commit and before the recursion, so the next level works on
						// a saved layer.
						layerNew.Save();//notwendig, damit folgende arbeiten nicht an laufender Transaktion enden.
						newLayers.Add( layerNew );
						oldLayers.Add( layerOld );
						colKeyDictionary.Add( colKeyDictionaryCurLayer );
						layerNew.CommitTransaction();//Wenn Kopieren durchgeführt wurde
						if ( layerNew.OwnerLayer != null ) {
							layerNew.OwnerLayer.Save();
						}
						if ( layerNew.AlternativeOwnerLayers != null ) {
							foreach ( Layer layer in layerNew.AlternativeOwnerLayers ) {
								layer.Save();
							}
						}
						QuickStartManager.RegioApplication.Raise_ProgressReset( progress );
						// The recursion works on this owner's own owners, and its entries follow
						// this layer's in the shared lists.
						WorkOwnerLayerRecursive( progress,
							layerOld, layerNew, linkedColumnKeys, linkedSourceLayers, linkedSourceColumnKeys, linkedCalculationModes,
							targetColumnKeys, targetLayers, sourceColumnKeys, targetCalculationModes, colKeyDictionary, oldLayers, newLayers );
						if ( layerOld != null && layerOld.IsLocalOpen ) {
							QuickStartManager.RegioApplication.Project.CloseResource( layerOld );
						}
						if ( layerNew != null && layerNew.IsLocalOpen ) {
							QuickStartManager.RegioApplication.Project.CloseResource( layerNew );
						}
					} catch {
						// On failure this owner and the caller's layers are closed, this new layer
						// and every new layer collected so far are deleted, the list is cleared,
						// and the exception is rethrown.
						layerNew.RollbackTransaction();
						if ( progress != null && progress.Cancelled ) {
							QuickStartManager.RegioApplication.Raise_ProgressReset( progress );
						}
						if ( oldLayer != null && oldLayer.IsLocalOpen ) {
							QuickStartManager.RegioApplication.Project.CloseResource( oldLayer );
						}
						if ( newLayer != null && newLayer.IsLocalOpen ) {
							QuickStartManager.RegioApplication.Project.CloseResource( newLayer );
						}
						if ( layerOldOpen && layerOld != null && layerOld.IsLocalOpen ) {
							layerOldOpen = false;
							QuickStartManager.RegioApplication.Project.CloseResource( layerOld );
						}
						if ( layerNewOpen && layerNew != null && layerNew.IsLocalOpen ) {
							layerNewOpen = false;
							QuickStartManager.RegioApplication.Project.CloseResource( layerNew );
						}
						try {
							if ( layerNew != null ) {
								QuickStartManager.RegioApplication.Project.InternalProject.DeleteMember( layerNew.Key );
							}
							for ( int k = 0; k < newLayers.Count; ++k ) {
								QuickStartManager.RegioApplication.Project.InternalProject.DeleteMember( newLayers[k].Key );
							}
							newLayers.Clear();
						} catch {
						}
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Relinks columns for every replaced layer: links into the old layer become links into the
		/// new one, and columns elsewhere that pulled from the old layer are pointed at the new
		/// columns.
		/// </summary>
		private void updateRelations( UpdateSettings[] updateSettings ) {
			UpdateSettings settings = new UpdateSettings( updateSettings );
			// Each original relation is cloned only once; later links that use the same relation
			// reuse the clone, so shared relations stay shared.
			Dictionary<Relation,Relation> relationMapping = new Dictionary<Relation,Relation>();
			//iteriere die Layer
			for ( int i = 0; i < settings.OldLayers.Length; i++ ) {
				Layer newLayer = settings.NewLayers[i];
				Layer oldLayer = settings.OldLayers[i];
				Layer tmpLayer = null;
				Layer tmpLayer2 = null;
				bool isNewLayerOpen = false;
				bool isOldLayerOpen = false;
				bool isTmpLayerOpen = false;
				bool isTmpLayer2Open = false;
				try {
					QuickStartManager.RegioApplication.Project.LoadResource( newLayer );
					isNewLayerOpen = true;
					QuickStartManager.RegioApplication.Project.LoadResource( oldLayer );
					isOldLayerOpen = true;
					//jede gelinkte Spalte wird neu gelinkt
					for ( int j = 0; j < settings.LinkedColumns[i].Length; j++ ) {
						// The linked column is looked up on the old layer, and its counterpart on
						// the new layer through ColKeys.
						Column sourceColNew = oldLayer.Columns[settings.LinkedColumns[i][j]];
						Column targetColNew = newLayer.Columns[settings.ColKeys[i][sourceColNew.Key]];

						Relation relation;
						if ( relationMapping.ContainsKey( sourceColNew.LinkRelation ) ) {
							relation = relationMapping[sourceColNew.LinkRelation];
						} else {
							relation = sourceColNew.LinkRelation.CloneForNewLayers( settings );
							relationMapping[sourceColNew.LinkRelation] = relation;
						}
						// When the link source is itself among the replaced layers, its new layer
						// and its translated column key are used instead of the old ones.
						tmpLayer = settings.LinkedSourceLayers[i][j];
						int oldLayerIndex = -1;
						for ( int x = 0; x < settings.OldLayers.Length; x++ ) {
							if ( tmpLayer.Key == settings.OldLayers[x].Key ) {
								tmpLayer = settings.NewLayers[x];
								oldLayerIndex = x;
								break;
							}
						}

						QuickStartManager.RegioApplication.Project.LoadResource( tmpLayer );
						isTmpLayerOpen = true;

						Column tmpColumn = null;
						if ( oldLayerIndex > -1 ) {
							tmpColumn = tmpLayer.Columns[settings.ColKeys[oldLayerIndex][settings.LinkedSourceColumnKeys[i][j]]];
						} else {
							tmpColumn = tmpLayer.Columns[settings.LinkedSourceColumnKeys[i][j]];
						}
						// Both layers are saved after each link, and the temporary source layer is
						// closed before the next one is loaded.
						targetColNew.LinkToSourceColumn( relation, tmpColumn, settings.LinkedCalculationModes[i][j], string.Empty );
						oldLayer.Save();
						newLayer.Save();
						QuickStartManager.RegioApplication.Project.CloseResource( tmpLayer );
						isTmpLayerOpen = false;
					}
					//jede  targetcolumn wird neu gelinkt:
					for ( int j = 0; j < settings.SourceColumnKeys[i].Length; j++ ) {
						// The second loop relinks the other side: each recorded target column is
						// linked back to the new counterpart of its source column.
						Column sourceColNew = oldLayer.Columns[settings.SourceColumnKeys[i][j]];
						Column sourceColAct = newLayer.Columns[settings.ColKeys[i][sourceColNew.Key]];
						// The target layer is looked up by the stored key and swapped for its new
						// layer when it was replaced as well.
						tmpLayer2 = QuickStartManager.RegioApplication.Project.Layers[settings.TargetLayers[i][j]];
						//suche ob, schon vorhanden sonst generier aus Index:
						int oldLayerIndex = -1;
						for ( int x = 0; x < settings.OldLayers.Length; x++ ) {
							if ( tmpLayer2.Key == settings.OldLayers[x].Key ) {
								tmpLayer2 = settings.NewLayers[x];
								oldLayerIndex = x;
								break;
							}
						}

						QuickStartManager.RegioApplication.Project.LoadResource( tmpLayer2 );
						isTmpLayer2Open = true;

						string targetColKey = settings.TargetColumnKeys[i][j];
						Column targetColOld = null;
						if ( oldLayerIndex > -1 ) {
							targetColOld = tmpLayer2.Columns[settings.ColKeys[oldLayerIndex][targetColKey]];
						} else {
							targetColOld = tmpLayer2.Columns[targetColKey];
						}
						Relation relation = null;

						//Falls Gleich alternativ verknüpfte Ebenen:
						if ( sourceColAct.Layer.BaseLayer == tmpLayer2.BaseLayer ) {
							// For alternative layers with the same base, the relation is taken
							// from the column on the original target layer rather than from the
							// swapped one.
							Layer tmpLayer3 = QuickStartManager.RegioApplication.Project.Layers[settings.TargetLayers[i][j]];
							bool isTmpLayer3Open = false;
							try {
								QuickStartManager.RegioApplication.Project.LoadResource( tmpLayer3 );
								isTmpLayer3Open = true;
								if ( relationMapping.ContainsKey( tmpLayer3.Columns[targetColKey].LinkRelation ) ) {
									relation = relationMapping[tmpLayer3.Columns[targetColKey].LinkRelation];
								} else {
									relation = tmpLayer3.Columns[targetColKey].LinkRelation.CloneForNewLayers( settings );
									relationMapping[tmpLayer3.Columns[targetColKey].LinkRelation] = relation;
								}
								QuickStartManager.RegioApplication.Project.CloseResource( tmpLayer3 );
								isTmpLayer3Open = false;
							} finally {
								if ( isTmpLayer3Open && tmpLayer3 != null && tmpLayer3.IsLocalOpen ) {
									QuickStartManager.RegioApplication.Project.CloseResource( tmpLayer3 );
								}
							}
						} else {
							//Ansonsten einfach kopieren,da RelationMapping auf alter Kartenebene
							if ( relationMapping.ContainsKey( targetColOld.LinkRelation ) ) {
								// Otherwise the relation of the target column found above is
								// cloned or reused.
								relation = relationMapping[targetColOld.LinkRelation];
							} else {
								relation = targetColOld.LinkRelation.CloneForNewLayers( settings );
								relationMapping[targetColOld.LinkRelation] = relation;
							}
						}
						targetColOld.LinkToSourceColumn( relation, sourceColAct, settings.CalculationModes[i][j], string.Empty );
						tmpLayer2.Save();
						oldLayer.Save();
						newLayer.Save();
						QuickStartManager.RegioApplication.Project.CloseResource( tmpLayer2 );
						isTmpLayer2Open = false;
					}
				} finally {
					//close original layers
					if ( isOldLayerOpen && oldLayer != null && oldLayer.IsLocalOpen ) {
						// Whatever this layer pair's loops left open is closed, on success and on
						// error alike.
						QuickStartManager.RegioApplication.Project.CloseResource( oldLayer );
					}

					if ( isNewLayerOpen && newLayer != null && newLayer.IsLocalOpen ) {
						QuickStartManager.RegioApplication.Project.CloseResource( newLayer );
					}

					if ( isTmpLayerOpen && tmpLayer != null && tmpLayer.IsLocalOpen ) {
						QuickStartManager.RegioApplication.Project.CloseResource( tmpLayer );
					}

					if ( isTmpLayer2Open && tmpLayer2 != null && tmpLayer2.IsLocalOpen ) {
						QuickStartManager.RegioApplication.Project.CloseResource( tmpLayer2 );
					}
				}
			}
		}

		/// <summary>
		/// Reads every row's formatted ID into the string arrays, with the row number at the same
		/// position in the index arrays, and sorts both pairs by ID string. Sorting and the later
		/// CompareTo both use the default string comparison, which the merge loops rely on.
		/// </summary>
		private void collectAndSortIds( Layer oldLayer, Layer newLayer, int[] oldIndex, string[] oldIDStrings, int[] newIndex, string[] newIDStrings ) {
			//Einlesen aller IDs in die  Table
			//alle alte IDs einlesen:
			for ( int i = 0; i < oldLayer.ObjectCount; i++ ) {
				oldIndex[i] = i;
				oldIDStrings[i] = oldLayer.GetFormattedValue( i, oldLayer.IdColumnIndex );
			}
			//alle neue IDs einlesen:
			for ( int i = 0; i < newLayer.ObjectCount; i++ ) {
				newIndex[i] = i;
				newIDStrings[i] = newLayer.GetFormattedValue( i, newLayer.IdColumnIndex );
			}
			//Sortieren:
			Array.Sort( oldIDStrings, oldIndex );
			// Array.Sort is not stable, so the order of row indices with the same ID is not fixed.
			Array.Sort( newIDStrings, newIndex );
		}

		/// <summary>
		/// Builds the new layer's column layout from the old one in order and fills the key and ID
		/// maps. The returned list holds the stored columns, and formulaKeys the unstored formula
		/// columns.
		/// </summary>
		private List<string> updateTableColumns( Layer oldLayer, Layer newLayer, out Dictionary<string,string> columnKeys,
			out Dictionary<int,int> columnIDs, out string[] formulaKeys, List<PairOf<Column>> ownerColumnList ) {
			columnKeys = new Dictionary<string, string>();
			columnIDs = new Dictionary<int, int>();
			List<string> copiedKeys = new List<string>();
			List<string> formulaKeysList = new List<string>();

			for ( int i = 0; i < oldLayer.Columns.Count; i++ ) {
				Column column = oldLayer.Columns[i];
				if ( column.IsIdColumn ) {
					// Places the new ID column near the old ID column's position; the same rule is
					// used for owner columns below.
					if ( newLayer.IdColumn.Index < i - 1 ) {
						newLayer.SetColumnPosition( newLayer.IdColumn, i - 1 );
					} else {
						newLayer.SetColumnPosition( newLayer.IdColumn, i );
					}
					transferColumnProperties( newLayer, newLayer.IdColumn.Index, oldLayer, i );

					columnKeys.Add( column.Key, newLayer.IdColumn.Key );
					columnIDs.Add( column.InternalColumn.ColumnID, newLayer.IdColumn.InternalColumn.ColumnID );
				} else if ( column.IsOwnerColumn ) {
					if ( newLayer.OwnerColumn.Index < i - 1 ) {
						newLayer.SetColumnPosition( newLayer.OwnerColumn, i - 1 );
					} else {
						newLayer.SetColumnPosition( newLayer.OwnerColumn, i );
					}
					transferColumnProperties( newLayer, newLayer.OwnerColumn.Index, oldLayer, i );

					columnKeys.Add( column.Key, newLayer.OwnerColumn.Key );
					columnIDs.Add( column.InternalColumn.ColumnID, newLayer.OwnerColumn.InternalColumn.ColumnID );
					newLayer.OwnerColumn.Name = column.Name;
					ownerColumnList.Add( new PairOf<Column>( column, newLayer.OwnerColumn ) );
				} else if ( column.IsAlternativeOwnerColumn ) {
					// Adds an empty scenario column with its own owner layer at the end, takes
					// over the old column's properties, and restores the previous owner column.
					Column prevOwnerCol = newLayer.OwnerColumn;
					newLayer.CreateEmptyScenario( newLayer.Columns.Count );
					newLayer.Columns.Update();
					newLayer.Columns[newLayer.Columns.Count - 1].InternalColumn.CreateOwnerLayer();
					transferColumnProperties( newLayer, newLayer.Columns.Count - 1, oldLayer, i );
					columnKeys.Add( column.Key, newLayer.Columns[newLayer.Columns.Count - 1].Key );
					columnIDs.Add( column.InternalColumn.ColumnID, newLayer.Columns[newLayer.Columns.Count - 1].InternalColumn.ColumnID );
					ownerColumnList.Add( new PairOf<Column>( column, newLayer.Columns[newLayer.Columns.Count - 1] ) );
					newLayer.OwnerColumn = prevOwnerCol;
				} else {
					newLayer.Columns.Update();

					// Any other column is appended with the old name, type and length. Only
					// Storage columns are returned for a value copy; unstored formula columns are
					// collected separately.
					newLayer.InternalLayer.AddColumn( newLayer.Columns.Count, column.Name, column.InternalColumn.Type, column.Length );
					newLayer.Columns.Update();
					transferColumnProperties( newLayer, newLayer.Columns.Count - 1, oldLayer, i );

					if ( column.CalculationMode == ColumnCalculationMode.Formula_Unstored ) {
						formulaKeysList.Add( column.Key );
					} else if ( column.CalculationMode == ColumnCalculationMode.Storage ) {
						copiedKeys.Add( column.Key );
					}
					columnKeys.Add( column.Key, newLayer.Columns[newLayer.Columns.Count - 1].Key );
					columnIDs.Add( column.InternalColumn.ColumnID, newLayer.Columns[newLayer.Columns.Count - 1].InternalColumn.ColumnID );
				}
			}
			// Formula keys and stored keys are both old-layer column keys; callers translate them
			// through columnKeys.
			formulaKeys = formulaKeysList.ToArray();
			return copiedKeys;
		}

		/// <summary>
		/// Copies the metadata entries and the display settings from the old column to the new one;
		/// name, type and values are not touched.
		/// </summary>
		private void transferColumnProperties( Layer newLayer, int newColIndex, Layer oldLayer, int oldColIndex ) {
			foreach ( string key in oldLayer.Columns[oldColIndex].Metadata.Keys ) {
				newLayer.Columns[newColIndex].Metadata.Add( key, oldLayer.Columns[oldColIndex].Metadata[key] );
			}
			newLayer.Columns[newColIndex].Backcolor = oldLayer.Columns[oldColIndex].Backcolor;
			newLayer.Columns[newColIndex].DecimalPlaces = oldLayer.Columns[oldColIndex].DecimalPlaces;
			newLayer.Columns[newColIndex].DisplayStyle = oldLayer.Columns[oldColIndex].DisplayStyle;
			newLayer.Columns[newColIndex].DisplayWidth = oldLayer.Columns[oldColIndex].DisplayWidth;
			newLayer.Columns[newColIndex].MultiLine = oldLayer.Columns[oldColIndex].MultiLine;
			newLayer.Columns[newColIndex].NegativeBarColor = oldLayer.Columns[oldColIndex].NegativeBarColor;
			newLayer.Columns[newColIndex].PositiveBarColor = oldLayer.Columns[oldColIndex].PositiveBarColor;
			newLayer.Columns[newColIndex].Prefix = oldLayer.Columns[oldColIndex].Prefix;
			newLayer.Columns[newColIndex].Suffix = oldLayer.Columns[oldColIndex].Suffix;
			newLayer.Columns[newColIndex].TableFont = oldLayer.Columns[oldColIndex].TableFont;
			newLayer.Columns[newColIndex].Textcolor = oldLayer.Columns[oldColIndex].Textcolor;
		}

		/// <summary>
		/// Dictionary key for a map layer inside a specific map. Default struct equality compares
		/// both fields, so a key matches only when the map key and the map layer key string are
		/// both equal.
		/// </summary>
		private struct MapAndMapLayerKey {
			public string MapLayerKey;
			public int MapKey;

			public MapAndMapLayerKey( int mapKey, string mapLayerKey ) {
				MapKey = mapKey;
				MapLayerKey = mapLayerKey;
			}
		}

		/// <summary>
		/// Compares label-font arrays element by element, so arrays with the same fonts form one
		/// group in AssignValues.
		/// </summary>
		private class EqualityComparer : IEqualityComparer<RgFont[]> {
			#region IEqualityComparer<RgFont[]> Members

			/// <summary>
			/// Two null arrays are equal, and a null array never equals a non-null one. Otherwise
			/// the lengths must match and each position must hold two nulls or two equal fonts.
			/// </summary>
			public bool Equals( RgFont[] f1, RgFont[] f2 ) {
				if ( f1 == null || f2 == null ) {
					if ( f1 != null || f2 != null ) {
						return false;
					} else {
						return true;
					}
				}
				if ( f1.Length != f2.Length ) {
					return false;
				}
				for ( int i = 0; i < f1.Length; i++ ) {
					if ( f1[i] == null || f2[i] == null ) {
						if ( f1[i] != null || f2[i] != null ) {
							return false;
						}
					} else if ( !f1[i].Equals( f2[i] ) ) {
						return false;
					}
				}
				return true;
			}

			/// <summary>
			/// XOR of the non-null font hashes, starting from a fixed seed, so equal arrays give
			/// equal hashes; the order of the fonts does not change the result.
			/// </summary>
			public int GetHashCode( RgFont[] fonts ) {
				int hashCode = 0x1267;
				for ( int i = 0; i < fonts.Length; i++ ) {
					if ( fonts[i] != null ) {
						hashCode = hashCode ^ fonts[i].GetHashCode();
					}
				}
				return hashCode;
			}

			#endregion
		}
	}
}
