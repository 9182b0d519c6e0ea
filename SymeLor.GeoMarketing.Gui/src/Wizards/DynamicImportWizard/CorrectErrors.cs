using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Gui.DynamicWizard;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;


namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
  /// <summary>
  /// Dieser Step gehört zum Dynamic Import Wizard
  /// </summary>
  internal class CorrectErrors : BaseStep
  {
    #region private Felder
    /// <summary>
    /// Set by Initialize, which must be called before the step is shown. Every handler uses it
    /// without a null check.
    /// </summary>
    private DynamicImportHandler _DataHandler = null;
    private bool _EventAdded = false;
    private BaseWorker _MyWorker = null;
    #endregion private Felder

    #region Controls
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Button btnNext;
    private System.Windows.Forms.Button btnPrev;
    private System.Windows.Forms.Button btnNearest;
    private System.Windows.Forms.Label lblMatchErrors;
    private System.Windows.Forms.Label lblFormatErrors;
    private System.Windows.Forms.Button btnFormatEmpty;
    private System.Windows.Forms.Button btnFormatZero;
    private System.Windows.Forms.Button btnIgnoreAll;
    private System.Windows.Forms.Button btnRetry;
    private System.Windows.Forms.Label lblManualChange;
    private System.Windows.Forms.Button btnSave;
    private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.SaveFileDialog saveFileDialog1;
    private System.Windows.Forms.Button btnOverrideAddressQualityRetry;
    #endregion Controls

    #region Default
    /// <summary>
    /// Default Konstruktor
    /// </summary>
    public CorrectErrors()
    {
      // The designer code sets German literal titles. The string table texts must be applied
      // afterwards so they replace them.
      InitializeComponent();
      InitializeStrings();
    }

    /// <summary>
    /// Initialize function to set UI texts
    /// </summary>
    private void InitializeStrings()
    {
      this.StepTitle = GuiManager.StringTable.Get("DynamicImportWizard_CorrectErrors_Title");
      this.StepDescription = GuiManager.StringTable.Get("DynamicImportWizard_CorrectErrors_Description");
    }
    #endregion Default

    #region protected Methoden
    /// <summary>
    /// Überschreibt die Dispose-Methode, um die angemeldeten Events wieder abzumelden.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      // The ResultReady subscription made in Initialize lives as long as the importer. It must be
      // removed here so the importer does not keep calling into a disposed control.
      if ((_DataHandler != null) && (_DataHandler.DataImporter != null))
      {
        _DataHandler.DataImporter.ResultReady -= new EventHandler(DataImporter_ResultReady);
      }
      // _EventAdded and _MyWorker record whether the step is currently subscribed. The selection
      // handler is removed only while that is true, so disposing after ValidateStep does not touch
      // the worker.
      if ((_EventAdded) && (_MyWorker != null))
      {
        ((ErrorWorker)_MyWorker).SelectionChanged -= new ErrorWorker.SelectionChangedEventHandler(ErrorWorker_SelectionChanged);
      }

      if (disposing && (components != null))
      {
        components.Dispose();
      }

      // Basisklasse aufrufen.
      base.Dispose(disposing);
    }
    #endregion protected Methoden

    #region Public Methoden
    /// <summary>
    /// Die Methode legt den Datenaustausch-Container fest
    /// </summary>
    /// <param name="dataHandler">DataHandler</param>
    public void Initialize(DynamicImportHandler dataHandler)
    {
      // Den Container sichern
      _DataHandler = dataHandler;

      //Bei ImportResult Datenhändler anmelden
      _DataHandler.DataImporter.ResultReady += new EventHandler(DataImporter_ResultReady);
    }
    #endregion Public Methods

    #region private Methoden
    /// <summary>
    /// Die Auswahl der Fehler hat sich geändert, die Buttons werden entsprechend freigeschaltet.
    /// </summary>
    /// <param name="match">Sind keine PLZ Fehler angewählt, dann false</param>
    /// <param name="format">Sind keine Format Fehler vorhanden, dann false.</param>
    private void ErrorWorker_SelectionChanged(bool match, bool format)
    {
      btnFormatEmpty.Enabled = format;
      btnFormatZero.Enabled = format;
      // Without match columns, Nearest is always disabled.
      if ((_DataHandler.FirstPointConfiguration.MatchColumns != null) && (_DataHandler.FirstPointConfiguration.MatchColumns.Length > 0))
      {
        // Nearest-match is only offered when the first match column is compared numerically. A
        // text comparison has no distance to measure, so in that case the button stays off no
        // matter what is selected.
        btnNearest.Enabled = _DataHandler.FirstPointConfiguration.MatchColumns[0].CompareAsText ? false : match;
      }
      else
      {
        btnNearest.Enabled = false;
      }
      btnNext.Enabled = match;
      btnPrev.Enabled = match;
      // Ignore, Retry and Save need at least one error of either kind selected.
      btnIgnoreAll.Enabled = match | format;
      btnRetry.Enabled = match | format;
      // Retrying without address quality applies only outside Match mode with MatchMode
      // AddressQuality. It also needs match errors selected and no format errors, because format
      // errors would fail again whatever the quality setting.
      btnOverrideAddressQualityRetry.Enabled = (_DataHandler.ImportMode != DataImportMode.Match && (_DataHandler.FirstPointConfiguration.MatchMode == ImportPositionMode.AddressQuality)) & match & !format;
      btnSave.Enabled = match | format;
    }

    /// <summary>
    /// Ausgesandter Event von ImportResult, der besagt, dass neue Daten vorliegen.
    /// </summary>
    /// <param name="sender">Datenimporter</param>
    /// <param name="e">Leeres Feld</param>
    private void DataImporter_ResultReady(object sender, System.EventArgs e)
    {
      // Results can arrive while the step is visible, so Next and Save are re-evaluated on every
      // ResultReady.
      CheckNextEnabled();
    }

    /// <summary>
    /// Ruft den Import erneut auf für alle stehengebliebenen Fehler.
    /// </summary>
    /// <param name="sender">Btn Retry</param>
    /// <param name="e">Leeres Feld</param>
    private void btnRetry_Click(object sender, System.EventArgs e)
    {
      ((ErrorWorker)this.MyWorkerControl).Retry();
      // Every correction action re-checks Next and Save, because the error count may have changed.
      CheckNextEnabled();
    }

    /// <summary>
    /// Ruft den Retry ignorierend AdressQuality der SchnittstellenQuelle auf (ignoriert SchnittstellenQuellen-Eigenschaft "ImplementsAddressQuality"
    /// </summary>
    /// <param name="sender">Btn Retry</param>
    /// <param name="e">Leeres Feld</param>
    private void btnOverrideAddressQualityRetry_Click(object sender, System.EventArgs e)
    {
      ((ErrorWorker)this.MyWorkerControl).RetryIgnoringQuality();
      CheckNextEnabled();
    }

    /// <summary>
    /// Matcht die ausgewählten PLZ zur nächsten PLZ
    /// </summary>
    /// <param name="sender">Btn Next</param>
    /// <param name="e">Leeres Feld</param>
    private void btnNext_Click(object sender, System.EventArgs e)
    {
      ((ErrorWorker)this.MyWorkerControl).MatchToNext();
      CheckNextEnabled();
    }

    /// <summary>
    /// Matcht die ausgewählten PLZ zur vorherigen PLZ
    /// </summary>
    /// <param name="sender">Btn Prev</param>
    /// <param name="e">Leeres Feld</param>
    private void btnPrev_Click(object sender, System.EventArgs e)
    {
      ((ErrorWorker)this.MyWorkerControl).MatchToPrevious();
      CheckNextEnabled();
    }

    /// <summary>
    /// Matcht die fehlgeschlagenen ausgewählten PLZ zur nächstgelegenen PLZ
    /// </summary>
    /// <param name="sender">Btn Nearest</param>
    /// <param name="e">Leeres Feld</param>
    private void btnNearest_Click(object sender, System.EventArgs e)
    {
      ((ErrorWorker)this.MyWorkerControl).MatchToNearest();
      CheckNextEnabled();
    }

    /// <summary>
    /// Aktiviert die Formatierung für Fehlendewerte mit Nullen.
    /// </summary>
    /// <param name="sender">Btn FormatZero</param>
    /// <param name="e">Leeres Feld</param>
    private void btnFormatZero_Click(object sender, System.EventArgs e)
    {
      ((ErrorWorker)this.MyWorkerControl).FormatZero();
      CheckNextEnabled();
    }

    /// <summary>
    /// Aktiviert die Formatierung für fehlende Werte mit Leerstring.
    /// </summary>
    /// <param name="sender">Btn FormatEmpty</param>
    /// <param name="e">Leeres Feld</param>
    void btnFormatEmpty_Click(object sender, System.EventArgs e)
    {
      ((ErrorWorker)this.MyWorkerControl).FormatEmpty();
      CheckNextEnabled();
    }

    /// <summary>
    /// Ignoriert die ausgewählten Fehler.
    /// </summary>
    /// <param name="sender">Btn IgnoreAll</param>
    /// <param name="e">Leeres Feld</param>
    void btnIgnoreAll_Click(object sender, System.EventArgs e)
    {
      ((ErrorWorker)this.MyWorkerControl).RemoveSelected();
      CheckNextEnabled();
    }

    /// <summary>
    /// Speichert die aufgetretenen Fehler in eine Liste.
    /// </summary>
    /// <param name="sender">Btn Save</param>
    /// <param name="e">Leeres Feld</param>
    private void btnSave_Click(object sender, System.EventArgs e)
    {
      string filename;

      try
      {
        // Saving is refused while the import is still running, because the error set is not
        // complete yet.
        if (_DataHandler.ImportInProgress)
        {
          GuiMessages.ShowHint(GuiManager.StringTable.Get("ImportNotFinished"));
          return;
        }

        // The data size decides whether the older Excel format may be offered. Too many errors
        // switch to a filter list without it.
        bool export = ErrorWriter.CheckDataSizeForExcel("test.xls", _DataHandler.ImportErrors, _DataHandler.FullErrorCount);

        // hier wird der SaveFileDialog ggf. abgeändert
        saveFileDialog1.Title = GuiManager.StringTable.Get("SaveImportErrorCaption");
        if (export)
        {
          saveFileDialog1.Filter = GuiManager.StringTable.Get("SaveErrorsFileFilter");
        }
        else
        {
          saveFileDialog1.Filter = GuiManager.StringTable.Get("SaveErrorsFileFilterWithoutOldExcel");
        }

        saveFileDialog1.FilterIndex = 0;
        saveFileDialog1.InitialDirectory = GuiComponentAccessor.Instance.RegioApplication.Settings.ImportPath;
        saveFileDialog1.OverwritePrompt = true;
        saveFileDialog1.FileName = GuiManager.StringTable.Get("Import_ErrorFileName", _DataHandler.Source.Name);

        if (saveFileDialog1.ShowDialog(this.ParentForm) == DialogResult.OK)
        {
          filename = saveFileDialog1.FileName;
          ErrorWriter.Export(filename, _DataHandler.ImportErrors, _DataHandler.FullErrorCount, _DataHandler.FullErrorData);
          // Wenn Setting LRUImport auf True gesetzt ist, wird der Pfad in der Konfiguration gespeichert
          if (GuiComponentAccessor.Instance.RegioApplication.Settings.LRUImport)
          {
            // Import-Pfad im Setting speichern
            GuiComponentAccessor.Instance.RegioApplication.Settings.ImportPath = System.IO.Path.GetDirectoryName(filename);
          } // LRUImport
        } // if DialogResult.OK
      }
      catch
      {
        // Any failure, including one in the dialog setup, ends up here and names the file
        // currently held by the dialog.
        GuiMessages.ShowError(GuiManager.StringTable.Get("Msg_ErrorWritingToFile", saveFileDialog1.FileName));
      }
    }

    /// <summary>
    /// Validieren
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CorrectErrors_ValidateStep(object sender, CancelEventArgs e)
    {
      // Zeiger aufbauen
      PreviousStep = ((DynamicImportWizard)this.Wizard).GetPreviousStep(this);
      NextStep = ((DynamicImportWizard)this.Wizard).GetNextStep(this);

      ((ErrorWorker)MyWorkerControl).SelectionChanged -= new ErrorWorker.SelectionChangedEventHandler(ErrorWorker_SelectionChanged);
      _EventAdded = false;
      _MyWorker = null;
    }

    /// <summary>
    /// Anzeigen
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CorrectErrors_ShowStep(object sender, ShowStepEventArgs e)
    {
      ((ErrorWorker)MyWorkerControl).SelectionChanged += new ErrorWorker.SelectionChangedEventHandler(ErrorWorker_SelectionChanged);
      _MyWorker = MyWorkerControl;
      _EventAdded = true;

      // Untersuchen, bei was für Importen bestimmte Controls eingeblendet werden sollen
      // Bei PreviousStep muss nichts manipuliert werden
      if (e.Direction == BaseWizard.StepDirection.PreviousStep)
      {
        // When the user comes back from a later step and no errors remain, this step is skipped
        // backwards. Without this, Previous would stop on an empty error list.
        if (_DataHandler.ImportErrors.Tables[0].Rows.Count == 0)
        {
          this.Wizard.MoveBack();
        }
        return;
      }

      ((ErrorWorker)Wizard.Workers[this.Worker]).ShowNecessaryErrorControl();
      // Match-related controls are shown for Match mode, and otherwise only for ExactMatch or
      // ConvexityCenter. All other position modes hide them.
      if (_DataHandler.ImportMode == DataImportMode.Match)
      {
        lblMatchErrors.Visible = true;
        btnNext.Visible = true;
        btnPrev.Visible = true;
        // MatchColumns must hold at least one entry here. Unlike the check in
        // ErrorWorker_SelectionChanged, nothing guards this index.
        if (_DataHandler.FirstPointConfiguration.MatchColumns[0].CompareAsText)
        {
          btnNearest.Visible = false;
        }
        else
        {
          btnNearest.Visible = true;
        }
      }
      else
      {
        if ((_DataHandler.FirstPointConfiguration.MatchMode == ImportPositionMode.ExactMatch) || (_DataHandler.FirstPointConfiguration.MatchMode == ImportPositionMode.ConvexityCenter))
        {
          lblMatchErrors.Visible = true;
          btnNext.Visible = true;
          btnPrev.Visible = true;
          if (_DataHandler.FirstPointConfiguration.MatchColumns[0].CompareAsText)
          {
            btnNearest.Visible = false;
          }
          else
          {
            btnNearest.Visible = true;
          }
        }
        else
        {
          lblMatchErrors.Visible = false;
          btnNext.Visible = false;
          btnPrev.Visible = false;
          btnNearest.Visible = false;
        }
      }

      // Zeiger nochmal aufbauen
      PreviousStep = ((DynamicImportWizard)this.Wizard).GetPreviousStep(this);
      NextStep = ((DynamicImportWizard)this.Wizard).GetNextStep(this);
      CheckNextEnabled();

      // Wenn der Import bereits fertig ist und keine Fehler enthält, dann springe zum nächsten Step (-> Hinweise)
      // The real error count decides: the error table shown fills from the import's errors on a
      // timer, so right after the import it may still lack rows.
      if (_DataHandler.Done && (_DataHandler.FullErrorCount == 0))
      {
        this.Wizard.MoveNext();
      }
      // Wizard is checked again after MoveNext before the selection event is fired.
      if (this.Wizard != null)
      {
        ((ErrorWorker)this.Wizard.Workers[this.Worker]).FireSelectionChanged();
      }
    }

    /// <summary>
    /// Die Methode prüft ob der Next-Button enabled/disabled wird.
    /// </summary>
    private void CheckNextEnabled()
    {
      if (this.Wizard != null)
      {
        // Next stays disabled during an import. Save is enabled only when the import has finished
        // and at least one error row remains.
        if (_DataHandler.ImportInProgress)
        {
          this.Wizard.NextEnabled = false;
          btnSave.Enabled = false;
        }
        else
        {
          this.Wizard.NextEnabled = true;
          // Only the first table of ImportErrors is counted.
          if (_DataHandler.ImportErrors.Tables[0].Rows.Count > 0)
          {
            btnSave.Enabled = true;
          }
          else
          {
            btnSave.Enabled = false;
          }
        } // if _DataHandler.ImportInProgress
      } // if this.Wizard
    }
    #endregion private Methoden

    #region stelle Controls nach Fenstergröße korrekt dar
    /// <summary>
    /// Ein FlowLayout funktioniert leider nicht richtig mit Controls mit Docking=Fill
    /// Deswegen muss die Breite der Controls hier per Hand neu gesetzt werden
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void flowLayoutPanel1_SizeChanged(object sender, EventArgs e)
    {
      foreach (Control c in flowLayoutPanel1.Controls)
      {
        if (!(c is Label))
        {
          // Labels keep their own width. The other controls are stretched to the panel width minus
          // 6 pixels of margin.
          c.Width = flowLayoutPanel1.Width - 6;
        }
      }
    }
    #endregion

    #region Vom Komponenten-Designer generierter Code
    /// <summary>
    /// Erforderliche Methode für die Designerunterstützung.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CorrectErrors));
      this.btnNext = new System.Windows.Forms.Button();
      this.btnPrev = new System.Windows.Forms.Button();
      this.btnNearest = new System.Windows.Forms.Button();
      this.lblMatchErrors = new System.Windows.Forms.Label();
      this.lblFormatErrors = new System.Windows.Forms.Label();
      this.btnFormatEmpty = new System.Windows.Forms.Button();
      this.btnFormatZero = new System.Windows.Forms.Button();
      this.btnIgnoreAll = new System.Windows.Forms.Button();
      this.btnRetry = new System.Windows.Forms.Button();
      this.lblManualChange = new System.Windows.Forms.Label();
      this.btnSave = new System.Windows.Forms.Button();
      this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
      this.btnOverrideAddressQualityRetry = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
      this.flowLayoutPanel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // btnNext
      // 
      resources.ApplyResources(this.btnNext, "btnNext");
      this.flowLayoutPanel1.SetFlowBreak(this.btnNext, true);
      this.btnNext.Name = "btnNext";
      this.btnNext.UseVisualStyleBackColor = true;
      this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
      // 
      // btnPrev
      // 
      resources.ApplyResources(this.btnPrev, "btnPrev");
      this.flowLayoutPanel1.SetFlowBreak(this.btnPrev, true);
      this.btnPrev.Name = "btnPrev";
      this.btnPrev.UseVisualStyleBackColor = true;
      this.btnPrev.Click += new System.EventHandler(this.btnPrev_Click);
      // 
      // btnNearest
      // 
      resources.ApplyResources(this.btnNearest, "btnNearest");
      this.flowLayoutPanel1.SetFlowBreak(this.btnNearest, true);
      this.btnNearest.Name = "btnNearest";
      this.btnNearest.UseVisualStyleBackColor = true;
      this.btnNearest.Click += new System.EventHandler(this.btnNearest_Click);
      // 
      // lblMatchErrors
      // 
      resources.ApplyResources(this.lblMatchErrors, "lblMatchErrors");
      this.flowLayoutPanel1.SetFlowBreak(this.lblMatchErrors, true);
      this.lblMatchErrors.Name = "lblMatchErrors";
      // 
      // lblFormatErrors
      // 
      resources.ApplyResources(this.lblFormatErrors, "lblFormatErrors");
      this.flowLayoutPanel1.SetFlowBreak(this.lblFormatErrors, true);
      this.lblFormatErrors.Name = "lblFormatErrors";
      // 
      // btnFormatEmpty
      // 
      resources.ApplyResources(this.btnFormatEmpty, "btnFormatEmpty");
      this.flowLayoutPanel1.SetFlowBreak(this.btnFormatEmpty, true);
      this.btnFormatEmpty.Name = "btnFormatEmpty";
      this.btnFormatEmpty.UseVisualStyleBackColor = true;
      this.btnFormatEmpty.Click += new System.EventHandler(this.btnFormatEmpty_Click);
      // 
      // btnFormatZero
      // 
      resources.ApplyResources(this.btnFormatZero, "btnFormatZero");
      this.flowLayoutPanel1.SetFlowBreak(this.btnFormatZero, true);
      this.btnFormatZero.Name = "btnFormatZero";
      this.btnFormatZero.UseVisualStyleBackColor = true;
      this.btnFormatZero.Click += new System.EventHandler(this.btnFormatZero_Click);
      // 
      // btnIgnoreAll
      // 
      resources.ApplyResources(this.btnIgnoreAll, "btnIgnoreAll");
      this.flowLayoutPanel1.SetFlowBreak(this.btnIgnoreAll, true);
      this.btnIgnoreAll.Name = "btnIgnoreAll";
      this.btnIgnoreAll.UseVisualStyleBackColor = true;
      this.btnIgnoreAll.Click += new System.EventHandler(this.btnIgnoreAll_Click);
      // 
      // btnRetry
      // 
      resources.ApplyResources(this.btnRetry, "btnRetry");
      this.flowLayoutPanel1.SetFlowBreak(this.btnRetry, true);
      this.btnRetry.Name = "btnRetry";
      this.btnRetry.UseVisualStyleBackColor = true;
      this.btnRetry.Click += new System.EventHandler(this.btnRetry_Click);
      // 
      // lblManualChange
      // 
      resources.ApplyResources(this.lblManualChange, "lblManualChange");
      this.flowLayoutPanel1.SetFlowBreak(this.lblManualChange, true);
      this.lblManualChange.Name = "lblManualChange";
      // 
      // btnSave
      // 
      resources.ApplyResources(this.btnSave, "btnSave");
      this.flowLayoutPanel1.SetFlowBreak(this.btnSave, true);
      this.btnSave.Name = "btnSave";
      this.btnSave.UseVisualStyleBackColor = true;
      this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
      // 
      // flowLayoutPanel1
      // 
      resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
      this.flowLayoutPanel1.BackColor = System.Drawing.Color.White;
      this.flowLayoutPanel1.Controls.Add(this.lblManualChange);
      this.flowLayoutPanel1.Controls.Add(this.btnRetry);
      this.flowLayoutPanel1.Controls.Add(this.btnIgnoreAll);
      this.flowLayoutPanel1.Controls.Add(this.btnOverrideAddressQualityRetry);
      this.flowLayoutPanel1.Controls.Add(this.lblMatchErrors);
      this.flowLayoutPanel1.Controls.Add(this.btnNext);
      this.flowLayoutPanel1.Controls.Add(this.btnPrev);
      this.flowLayoutPanel1.Controls.Add(this.btnNearest);
      this.flowLayoutPanel1.Controls.Add(this.lblFormatErrors);
      this.flowLayoutPanel1.Controls.Add(this.btnFormatZero);
      this.flowLayoutPanel1.Controls.Add(this.btnFormatEmpty);
      this.flowLayoutPanel1.Controls.Add(this.label1);
      this.flowLayoutPanel1.Controls.Add(this.btnSave);
      this.flowLayoutPanel1.Name = "flowLayoutPanel1";
      this.flowLayoutPanel1.SizeChanged += new System.EventHandler(this.flowLayoutPanel1_SizeChanged);
      // 
      // btnOverrideAddressQualityRetry
      // 
      resources.ApplyResources(this.btnOverrideAddressQualityRetry, "btnOverrideAddressQualityRetry");
      this.flowLayoutPanel1.SetFlowBreak(this.btnOverrideAddressQualityRetry, true);
      this.btnOverrideAddressQualityRetry.Name = "btnOverrideAddressQualityRetry";
      this.btnOverrideAddressQualityRetry.UseVisualStyleBackColor = true;
      this.btnOverrideAddressQualityRetry.Click += new System.EventHandler(this.btnOverrideAddressQualityRetry_Click);
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // saveFileDialog1
      // 
      this.saveFileDialog1.DefaultExt = "imp";
      resources.ApplyResources(this.saveFileDialog1, "saveFileDialog1");
      // 
      // CorrectErrors
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.flowLayoutPanel1);
      this.Name = "CorrectErrors";
      this.StepDescription = "Beim Importvorgang sind Fehler aufgetreten. Sie haben die Möglichkeit, diese jetzt manuell zu korrigieren.";
      this.StepTitle = "Aufgetretene Fehler beheben";
      this.ShowStep += new ShowStepEventHandler(this.CorrectErrors_ShowStep);
      this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.CorrectErrors_ValidateStep);
      this.flowLayoutPanel1.ResumeLayout(false);
      this.flowLayoutPanel1.PerformLayout();
      this.ResumeLayout(false);
    }
    #endregion
  }
}
