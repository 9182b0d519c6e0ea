using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Collections;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Infragistics.Win;

namespace SymeLor.GeoMarketing.Gui
{
  /// <summary>
  /// Dialog zur Kartenstand-Aktualisierung.
  /// </summary>
  internal partial class frmTaskReplaceProjectLayer : DefaultModalFormBase
  {		
    public frmTaskReplaceProjectLayer()
    {
      InitializeComponent();

      initDialog();

      // Disposing the panels here rather than in Dispose ties their lifetime to the form closing;
      // _disposed keeps a second close from disposing them again.
      this.FormClosed += new FormClosedEventHandler(Handle_frmTaskUpdateProjectLayer_FormClosed);
      btnOK.Click += new EventHandler(Handle_btnOK_Click);
      btnCancel.Click += new EventHandler(Handle_btnCancel_Click);
      btnClose.Click += new EventHandler(Handle_btnClose_Click);
      btnNextLayer.Click += new EventHandler(Handle_btnNextLayer_Click);
      cmbProjectLayers.SelectedIndexChanged += new EventHandler(Handle_cmbProjectLayers_SelectedIndexChanged);
      rbBackup.CheckedChanged += new EventHandler(Handle_rbBackup_CheckedChanged);
      btnSearchBackupFile.Click += new EventHandler(Handle_btnSearchBackupFile_Click);

      _panelManager = new PanelManager(this, pnlParameters);
      _panelManager.CreatePanel(PanelManager.PanelType.ReplaceProjectLayer_Progress);
      _panelManager.CreatePanel(PanelManager.PanelType.ReplaceProjectLayer_Result);
      setPanelVisible(PanelManager.PanelType.Parameters);

      // OK starts disabled and must be set before initProjectLayerSelection. Selecting the first
      // layer there runs the selection handler, which turns OK back on only when that layer has at
      // least one template.
      btnOK.Enabled = false;
      btnCancel.Enabled = true;
      btnClose.Visible = false;
      btnNextLayer.Visible = false;

      _openFileDialog = new OpenFileDialog();

      initProjectLayerSelection();

      // Backup: sofern Projekt nicht gespeichert ist, Backup explizit ausschalten.
      if(GuiComponentAccessor.Instance.RegioApplication.Project.FileName != null)
      {      
        // Checking rbBackup raises CheckedChanged, which enables the backup file box and its
        // browse button to match.
        rbBackup.Checked = true;
      }
      else
      {          
        // With no file name, the whole backup group is locked to "no backup", so the user cannot
        // ask for a backup of an unsaved project.
        rbBackup.Checked = false;
        rbNoBackup.Checked = true;
        rbBackup.Enabled = false;
        rbNoBackup.Enabled = false;
        rbBackup.IsAccessible = false;
        txtBackupFile.Enabled = false;
        btnSearchBackupFile.Enabled = false;
        grpBoxBackupProject.Enabled = false;
      }

      // The default name is filled in even when backup is disabled. createDefaultBackupFilename
      // falls back to a new project name in that case.
      txtBackupFile.Text = createDefaultBackupFilename();
    }

    #region events

    // Helpbutton
    private void initDialog()
    {
      // Shows no icon in taskbar
      ShowInTaskbar = false;
      // Set the URL of the Help-Page
      HelpTopic = "Kartenstand_aktualisieren.htm";
      btnOK.Text = GuiComponentAccessor.Instance.StringTable.Get("ButtonText_OK");
      btnCancel.Text = GuiComponentAccessor.Instance.StringTable.Get("ButtonText_Cancel");
      btnClose.Text = GuiComponentAccessor.Instance.StringTable.Get("ButtonText_Close");
    }


    private void DisposeAll()
    {
      // This guard makes DisposeAll safe to call more than once.
      if (!_disposed)
      {
        _panelManager.DisposeAll();
        _openFileDialog.Dispose();

        _disposed = true;
      }            
    }

    private void Handle_frmTaskUpdateProjectLayer_FormClosed(object sender, FormClosedEventArgs e)
    {
      try
      {
        DisposeAll();        
      }
      catch (Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
      }
    }

    private void Handle_btnSearchBackupFile_Click(object sender, EventArgs e)
    {
      string filename = getBackupFileFromDialog();
      if (filename != null)
      {
        txtBackupFile.Text = filename;
      }
    }

    private void Handle_rbBackup_CheckedChanged(object sender, EventArgs e)
    {
      txtBackupFile.Enabled = rbBackup.Checked;
      btnSearchBackupFile.Enabled = rbBackup.Checked;
    }

    private void Handle_btnOK_Click(object sender, EventArgs e)
    {
      // OK only starts a run while the parameter panel is shown. This keeps a second click during
      // progress or on the result page from starting another replacement.
      if (_panelManager.IsPanelVisible(PanelManager.PanelType.Parameters))
        go();
    }

    private void Handle_btnCancel_Click(object sender, EventArgs e)
    {
     

      // During progress, Cancel only sets a flag on the progress control and leaves the dialog
      // open. Only on the parameter panel does it close the dialog.
      if (_panelManager.IsPanelVisible(PanelManager.PanelType.ReplaceProjectLayer_Progress))
      {
        _panelManager.UpdateProjectLayerProgressControl.Cancelled = true;
      }
      else if (_panelManager.IsPanelVisible(PanelManager.PanelType.Parameters))
      {
        DialogResult = DialogResult.Cancel;
      }

      
    }

    private void Handle_btnClose_Click(object sender, EventArgs e)
    {
      // The result control is uninitialized only when it is actually showing.
      if (_panelManager.IsPanelVisible(PanelManager.PanelType.ReplaceProjectLayer_Result))
        _panelManager.UpdateProjectLayerResultControl.Uninitialize();

      DialogResult = DialogResult.OK;
    }

    private void Handle_btnNextLayer_Click(object sender, EventArgs e)
    {
      // first entry in combo box is located ...
      if (cmbProjectLayers.Items.Count > 0) cmbProjectLayers.SelectedIndex = 0;
      // For every layer after the first, backup is switched off and its group disabled.
      rbBackup.Checked = false;
      grpBoxBackupProject.Enabled = false;

      // .. so adapt the GUI
      setPanelVisible(PanelManager.PanelType.Parameters);
      _panelManager.UpdateProjectLayerResultControl.Uninitialize();
      btnClose.Visible = false;
      btnNextLayer.Visible = false;
      btnOK.Visible = true;
      btnCancel.Enabled = true;
      btnCancel.Visible = true;
    }

    private void Handle_cmbProjectLayers_SelectedIndexChanged(object sender, EventArgs e)
    {      
      // _templatesInListView and lbTemplates.Items are filled in the same order. A list box index
      // is therefore also an index into _templatesInListView, which getSelectedTemplate relies on.
      _templatesInListView.Clear();
      lbTemplates.Items.Clear();

      // position in the array / you cannot search inside the combobox
      Layer selectedProjectLayer = (Layer)cmbProjectLayers.SelectedItem;
      if (selectedProjectLayer == null) return;
      // The template entry is found with Layer.Equals against each _updateTemplates element. If
      // nothing matches, the list stays empty and OK stays disabled.
      int n = -1;
      for(int i=0; i < _updateTemplates.Length; ++i)
      {
        if (_updateTemplates[i].Layer.Equals(selectedProjectLayer))
        {
          n = i;
          break;
        }
      }

      // layer not found
      if (n == -1) return;

      // fill the rows of the list
      if(_updateTemplates[n].TemplateFiles != null)
      {
        foreach (TemplateFile templateFile in _updateTemplates[n].TemplateFiles)
        {
          lbTemplates.Items.Add(templateFile.Name);
          _templatesInListView.Add(templateFile);
        }
      }

      // .. select the first entry
      if (lbTemplates.Items.Count > 0)
      {
        lbTemplates.SelectedIndex = 0;
        btnOK.Enabled = true;
        return;
      }

      // keine entsprechende Vorlage gefunden
      btnOK.Enabled = false;
    }
   
    #endregion events

    #region go
    private bool go()
    {
      // für das Löschen einer zwischenzeitlich erzeugten Backupdatei
      string sbackupFileNameWithPath = null;
  
      // Progress-Panel anzeigen
      setPanelVisible(PanelManager.PanelType.ReplaceProjectLayer_Progress);
      // Progress is shown before any work starts. Every failure path below must call Stop and
      // switch back to the parameter panel so the dialog stays usable.
      _panelManager.UpdateProjectLayerProgressControl.Start();
      btnOK.Enabled = false;
      this.Cursor = Cursors.WaitCursor;

      bool success = true;

      try
      {
        if (rbBackup.Checked)
        {
          // Backup anlegen; TryCreateFile fragt vor dem Überschreiben und meldet, wenn die Datei nicht angelegt werden kann.
          _panelManager.UpdateProjectLayerProgressControl.StartBackup();
          string backupFile = txtBackupFile.Text;
          string projectFile = GuiComponentAccessor.Instance.RegioApplication.Project.FileName;
          StringTable strings = GuiComponentAccessor.Instance.StringTable;
          if (Tools.TryCreateFile(backupFile, strings.Get("Msg_OverwriteFile", backupFile), strings.Get("MsgTitle_Warning"), strings.Get("Msg_CannotCreateFile", backupFile), strings.Get("MsgTitle_Error")))
          {
            try
            {
              new FileInfo(projectFile).CopyTo(backupFile, true);
              sbackupFileNameWithPath = backupFile;
            }
            catch
            {
              GuiMessages.ShowError(strings.Get("Msg_ErrorCreatingBackupProject", projectFile, backupFile));
              success = false;
            }
          }
          else
            success = false;
          _panelManager.UpdateProjectLayerProgressControl.FinishBackup();
        }
        else
          // ... Backup deaktivieren
          _panelManager.UpdateProjectLayerProgressControl.DisableBackup();        
      }
      catch (Exception ex)
      {
        GuiComponentAccessor.HandleUnexpectedException(this, ex);
        success = false;
      }

      this.Cursor = Cursors.Default;

      // On failure the user is returned to the parameter panel with OK enabled, so the same choice
      // can be retried.
      if (!success)
      {
        _panelManager.UpdateProjectLayerProgressControl.Stop();
        setPanelVisible(PanelManager.PanelType.Parameters);
        btnOK.Enabled = true;
        return false;
      }

      // Auswählen was to do
      Layer selectedProjectLayer = getSelectedProjectLayer();
      Layer newLayer = null;

      int[] onlyOldIDs = new int[0];
      int[] notUniqueOldIDs = new int[0];
      int[] onlyNewIDs = new int[0];

      try
      {
        // templateFile auslesen, 
        TemplateFile templateFile = getSelectedTemplate();

        // Set Folder to replace it later
        ProjectFolder Folder = selectedProjectLayer.Folder;

        IReplaceLayerSteps steps = _panelManager.UpdateProjectLayerProgressControl;
        // The project's layouts are copied into an array so replaceLayer can load, update, save
        // and close the same fixed set.
        Layout[] layouts = new Layout[GuiComponentAccessor.Instance.RegioApplication.Project.Layouts.Count];
        for (int i = 0; i < GuiComponentAccessor.Instance.RegioApplication.Project.Layouts.Count; i++)
        {
          layouts[i] = GuiComponentAccessor.Instance.RegioApplication.Project.Layouts[i];          
        }

        newLayer = this.replaceLayer(
          layouts, 
          selectedProjectLayer,
          templateFile,
          Folder,
          steps,
          out onlyOldIDs,
          out notUniqueOldIDs,
          out onlyNewIDs);
      }
      catch (Exception ex)
      {
        // Backupfile löschen, falls vorhanden
        if (sbackupFileNameWithPath != null)
          deleteBackupFile(sbackupFileNameWithPath);

        // Fehlermeldung
        if (ex is RegioApplicationException)
          GuiMessages.ShowError(ex.Message);
        else
          GuiComponentAccessor.HandleUnexpectedException(this, ex);

        // An error is shown before returning. RegioApplicationException messages go to the user as
        // they are; anything else goes to the general handler.
        _panelManager.UpdateProjectLayerProgressControl.Stop();
        setPanelVisible(PanelManager.PanelType.Parameters);
        btnOK.Enabled = true;
        return false;
      }

      _panelManager.UpdateProjectLayerProgressControl.Stop();
      // The ID arrays come from UpdateLayer and feed the result page. They are only meaningful
      // after a successful run.
      _panelManager.UpdateProjectLayerResultControl.Initialize(
        selectedProjectLayer, newLayer, onlyOldIDs, onlyNewIDs, notUniqueOldIDs);
      setPanelVisible(PanelManager.PanelType.ReplaceProjectLayer_Result);

      btnOK.Visible = false;
      btnCancel.Visible = false;
      btnClose.Visible = true;
      // Close takes over Cancel's position because Cancel is hidden on the result page.
      btnClose.Location = btnCancel.Location;

      // remove from the combobox to stop replacing the same layer in the next step
      removeFromProjectLayersComboBox(selectedProjectLayer);

      // any other layer?
      if (canReplaceNextLayer())
      {
        // Next layer is right-aligned with the now hidden OK button and placed on the same row.
        btnNextLayer.Location = new Point(btnOK.Location.X + btnOK.Width - btnNextLayer.Width,
          btnOK.Location.Y);
        btnNextLayer.Visible = true;
      }
      else
      {
        btnNextLayer.Visible = false;
      }

      return true;
    }
    #endregion go
    
    #region GUI support

    #region setControls    
    /// <summary>
    /// Geht sicher, dass nur das gewünschte Panel sichtbar ist.
    /// </summary>
    /// <param name="panelType"></param>
    private void setPanelVisible(PanelManager.PanelType panelType)
    {
      switch (panelType)
      {
        case PanelManager.PanelType.Parameters:
          lblDescription.Text = GuiComponentAccessor.Instance.StringTable.Get("InfoText_ReplaceLayer_Parameters");
          break;
        case PanelManager.PanelType.ReplaceProjectLayer_Progress:
          lblDescription.Text = GuiComponentAccessor.Instance.StringTable.Get("InfoText_ReplaceLayer_Progress");
          break;
        case PanelManager.PanelType.ReplaceProjectLayer_Result:
          lblDescription.Text = GuiComponentAccessor.Instance.StringTable.Get("InfoText_ReplaceLayer_Result");
          break;
        default: // unbekannter Typ ..
          lblDescription.Text = String.Empty;
          break;
      }

      // The description text is set first, then the panel manager shows only the requested panel.
      _panelManager.SetPanelVisible(panelType);
    }

    // remove backup which might be created recently
    private void deleteBackupFile(string fileName)
    {
      try
      {
        FileInfo fileInfo = new FileInfo(fileName);
        // The file is deleted on a best-effort basis. Any failure, including a missing file, is
        // swallowed.
        fileInfo.Delete();
      }
      catch
      { } // ignore exceptions
    }
    
    /// <summary>
    /// Sucht nach dem ausgewählten Projektlayer.
    /// </summary>
    /// <returns>null wenn kein Layer ausgewählt ist.</returns>
    private Layer getSelectedProjectLayer()
    {
      if (cmbProjectLayers.SelectedItem != null)
      {        
        Layer projectLayer = (Layer)cmbProjectLayers.SelectedItem;        
        // This returns the BaseLayer of the combo entry, not the entry itself.
        // removeFromProjectLayersComboBox compares BaseLayers for the same reason.
        return projectLayer.BaseLayer;
      }
      
      return null;
    }       
    #endregion

    #region list processing
    private void removeFromProjectLayersComboBox(Layer layer)
    {
      for (int i = 0; i < cmbProjectLayers.Items.Count; ++i)
      {
        if (cmbProjectLayers.Items[i] is Layer)
        {
          Layer projectLayer = (Layer)cmbProjectLayers.Items[i];

          if (projectLayer.BaseLayer.Equals(layer.BaseLayer))
          {
            cmbProjectLayers.Items.RemoveAt(i);
            // After a removal, the scan starts again from the new item list instead of continuing
            // with shifted indices.
            i = -1; // avoid wrong loop iterations while deleting
          }
        }
      }
    }

    private bool canReplaceNextLayer()
    {
      return (cmbProjectLayers.Items.Count > 0);
    }

    
    #endregion list processing

    #region resolve item in frmListView   
    
    // templateFile auslesen, 
    private TemplateFile getSelectedTemplate()
    {
      // This returns null when no template is selected, for example when the list is empty.
      if (lbTemplates.SelectedIndex == -1) return null;

      return _templatesInListView[lbTemplates.SelectedIndex];
    }

    #endregion resolve item in frmListView
    
    private void initProjectLayerSelection()
    {      
      //  Layers mit passenden UpdateTemplate in die Combobox einfügen (oder keinen)
      Layer[] layersWithoutValidTemplate;
      GuiComponentAccessor.Instance.RegioApplication.Project.FindTemplatesForUpdate(
        out _updateTemplates, out layersWithoutValidTemplate);

      cmbProjectLayers.Items.Clear();
      // Whatever FindTemplatesForUpdate returns in layersWithoutValidTemplate becomes the
      // selectable entries. _updateTemplates is kept for the lookup in the selection handler.
      foreach (Layer projectLayer in layersWithoutValidTemplate)      
      {
        cmbProjectLayers.Items.Add(projectLayer);
      }      
      
      if (cmbProjectLayers.Items.Count > 0)
      {        
        cmbProjectLayers.SelectedIndex = 0;
      }
    }

    // default file name for the backup
    private string createDefaultBackupFilename()
    {
      // ersetzt den bisherigen Dateinamen durch den neuen
      string path = "";
      string currentFilename = "";
      string filename = "";
      string backupPrefix = GuiComponentAccessor.Instance.StringTable.Get("frmTaskUpdateProjectLayer_BackupFilenamePrefix");
      
      string projectFilenameWithPath = GuiComponentAccessor.Instance.RegioApplication.Project.FileName;

      if (projectFilenameWithPath == null)
      {
        projectFilenameWithPath = GuiComponentAccessor.Instance.CreateNameForNewProject();
      }

      // Dateinamen vom Pfad trennen
      Tools.ExtractFileName(projectFilenameWithPath, out path, out filename);

      // The backup name is the project directory plus the prefix from the string table plus the
      // project file name.
      currentFilename = path + backupPrefix + filename;

      // always use default as first filename !!!    
      String currentBackupFilename = currentFilename;

      FileInfo fileInfo = new FileInfo(currentFilename);
      // -- Wenn default schon vorhanden, eine (n) erzeugen
      int suffixNumber;
      // The default name is used if it does not exist. Otherwise " (1)", " (2)" and so on are
      // appended to the whole name, after any extension. Example: if "X" and "X (1)" exist, "X
      // (2)" is returned. The search stops at 999, so that name is returned even if it exists.
      for (suffixNumber = 1; fileInfo.Exists && suffixNumber < 1000; suffixNumber++)
      {
        currentBackupFilename = currentFilename + " (" + suffixNumber.ToString() + ")";
        fileInfo = new FileInfo(currentBackupFilename);
      }

      return currentBackupFilename;
    }

    #endregion GUI support

    #region io

    // Dialog zum Ermitteln des Sicherungsdateinames
    private string getBackupFileFromDialog()
    {
      // currentFilename für den Dialog
      string currentPath = null;
      string currentFilename = null;
      Tools.ExtractFileName(txtBackupFile.Text, out currentPath, out currentFilename);

      // If the directory in the text box does not exist, the dialog starts in the project path
      // from the settings.
      if (Directory.Exists(currentPath))
        _openFileDialog.InitialDirectory = currentPath;
      else // Filename ist falsch im Backup => aktueller Settings Pfad
        _openFileDialog.InitialDirectory = GuiComponentAccessor.Instance.RegioApplication.Settings.ProjectPath;

      _openFileDialog.FileName = currentFilename;
      _openFileDialog.Title = GuiComponentAccessor.Instance.StringTable.Get("GetBackupFilenameDialogCaption");
      _openFileDialog.Filter = GuiComponentAccessor.Instance.StringTable.Get(
        "DlgFilter_NewRegioProjects", RegioApplication.Name);

      // CheckFileExists is false so the user can type a new backup name instead of having to pick
      // an existing file.
      _openFileDialog.CheckFileExists = false;

      //Öffne den Save-Dialog
      DialogResult result = _openFileDialog.ShowDialog();

      if (result == DialogResult.OK)
      {
        // Update LRU, if activated
        if (GuiComponentAccessor.Instance.RegioApplication.Settings.LRUProject)
          GuiComponentAccessor.Instance.RegioApplication.Settings.ProjectPath = Path.GetDirectoryName(_openFileDialog.FileName);

        return _openFileDialog.FileName;
      }
      else
        return null;
    }
    #endregion io

    #region api

    /// <summary>
    /// Ersetzt den oldLayer durch eine neue Version (templateFile). Hierbei werden die Beziehungen
    /// entsprechend ersetzt (falls diese einen passenden Schluessel haben) und es wird in den Layouts
    /// eine Austausch versucht. es kann vorkommen, dass nur einzelne Bezeihungen aktualisiert werden
    /// oder im Layout der entsprechende Layer nicht ersetzt werden konnnte
    /// 
    /// man kann verschiedene Schritte vordefinieren und hieraber auf den aktuellen Stand prüfen - bzw. 
    /// abbrechen.
    /// 
    /// Vor diesem Vorgang muss ein Backup gezogen werden!
    /// 
    /// Fehler gibt es nur wenn die templateFile nicht lesbar ist, sonst kann man die Zufriedenheit 
    /// hinterher prüfen
    /// 
    /// Alle offenen Layoutdokument auf denen der Austausch vollzogen wird MÜSSEN vor Aufruf der Methode
    /// geschlossen werden! Es gibt keinen Weg, den neuen Layer in die Layoutdokument zu integrieren. 
    /// Hier ist ein speichern NICHT nötig - diese Funktion speichert bzw. schliesst diese Dokumente!
    /// </summary>
    private Layer replaceLayer(
      Layout[] layouts,
      Layer oldLayer,
      TemplateFile templateFile,
      ProjectFolder Folder,
      IReplaceLayerSteps steps,
      out int[] onlyOldIDs,
      out int[] notUniqueOldIDs,
      out int[] onlyNewIDs)
    {
      Layer[] replacedMaplayers = new Layer[0];
      Layer newLayer = null;
      Project project = GuiComponentAccessor.Instance.RegioApplication.Project;

      // Step callbacks are optional; a null steps object just skips progress reporting. The order
      // is: update layer, update relations, load layouts, replace map layers, save, close.
      try
      {
        // Update the Layer
        if (steps != null) 
          steps.StartUpdateLayer();

        UpdateSettings updateSettings = project.UpdateLayer(oldLayer, templateFile, Folder,
          out replacedMaplayers, out onlyOldIDs, out notUniqueOldIDs, out onlyNewIDs);

        if (steps != null) 
          steps.EndUpdateLayer();

        // remove relations to old layer and update with new relations
        if (steps != null)
          steps.StartUpdateRelations();
        
        // Relations are updated only with the settings from this single layer update.
        project.UpdateRelations(new UpdateSettings[] { updateSettings });

        if (steps != null)
          steps.EndUpdateRelations();

        for (int i = 0; i < layouts.Length; i++)
        {
          // Every layout is loaded before UpdateLayouts, then saved and closed afterwards. An open
          // layout document would not pick up the new layer.
          project.LoadResource(layouts[i]);
        }
        if (steps != null)
          steps.StartReplaceMapLayers();

        project.UpdateLayouts(layouts, updateSettings);

        if (steps != null)
          steps.EndReplaceMapLayers();

        if (steps != null)
          steps.StartSaveLayouts();

        project.SaveLayouts(layouts);

        if (steps != null)
          steps.EndSaveLayouts();

        for (int i = 0; i < layouts.Length; i++)
        {
          project.CloseResource(layouts[i]);
        }

        // The first entry of NewLayers is returned as the new layer, or null when the update
        // produced none.
        if (updateSettings.NewLayers.Length > 0)
        {
          newLayer = updateSettings.NewLayers[0];
        }
        return newLayer;
      }
      catch
      {
        // On any failure, layouts and replaced map layers that are still open locally are closed,
        // then the exception is rethrown unchanged so go() can report it.
        for (int i = 0; i < layouts.Length; i++)
        {
          if (layouts[i] != null && layouts[i].IsLocalOpen)
          {
            project.CloseResource(layouts[i]);
          }
        }
        for (int j = 0; j < replacedMaplayers.Length; j++)
        {
          if (replacedMaplayers[j] != null && replacedMaplayers[j].IsLocalOpen)
          {
            project.CloseResource(replacedMaplayers[j]);
          }
        }
        throw;
      }
    }

    #endregion api

    #region private fields for this instance
    private OpenFileDialog _openFileDialog = null;
    private List<TemplateFile> _templatesInListView = new List<TemplateFile>();

    // Manages layout of the different control lists and control sets
    private PanelManager _panelManager;

    private bool _disposed;

    private Project.LayerUpdateTemplates[] _updateTemplates;
    private IDictionary<string, string>[] _additionalMetadata;

    // nested type

    private struct MapAndMapLayerKey
    {
      public MapAndMapLayerKey(int mapKey, string mapLayerKey)
      {
        MapKey = mapKey;
        MapLayerKey = mapLayerKey;
      }

      public string MapLayerKey;
      public int MapKey;

    }
    #endregion   
  }    
}
