/*
 * A wizard page lets the user pick where import data comes from and stores the resulting source in
 * a shared DynamicImportHandler. The choices are a file (OleDB database or text), ODBC, the
 * clipboard, a source from a registered IImportDataSourceFactory, or a saved import configuration.
 * Initialize must run first to hand over the handler. ShowStep then hooks the SourceWorker's
 * column events and applies any preset path. Radio-button, file-name and table-list changes route
 * to SetDataSource, which builds the source, places extra settings controls in flowLayoutPanel1
 * and flags _SourceChanged. ValidateStep then checks the schema and preview and, for a changed
 * initializable source, initializes it against the active layer.
 */
namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
	#region using...

	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Windows.Forms;

    using SymeLor.GeoMarketing.Shared;
    using SymeLor.GeoMarketing.Api.Import;
    using SymeLor.GeoMarketing.Gui.DynamicWizard;
	using SymeLor.GeoMarketing.Api;
	using System.Globalization;

	#endregion

	/// <summary>
	/// Wizard-page for selecting of the data source.
	/// </summary>
	internal class DataSource : BaseExteriorStep
	{    

		#region Declarations

		/// <summary>
		/// Settings panel for text and clipboard sources. SetDataSource or InitializeFromHandler
		/// create it on demand and insert it into flowLayoutPanel1; it is removed and disposed
		/// again when a non-text source is chosen.
		/// </summary>
		private TextImportSettings _TextImportSettings;
		/// <summary>
		/// Shared import state holding the chosen source, saved settings and matching
		/// configuration; set by Initialize and dereferenced by nearly every handler here.
		/// </summary>
		private DynamicImportHandler _DataHandler;
		/// <summary>
		/// True while DataSource_ColumnsSelected is subscribed to the SourceWorker, so ShowStep
		/// subscribes only once and Dispose unsubscribes only when needed.
		/// </summary>
		private bool _EventAttached;
		/// <summary>
		/// Set by InitializeFromHandler while it mirrors handler state into the controls;
		/// SetDataSource returns at once while it is true, so checking radio buttons or filling
		/// tbFileName does not rebuild the source.
		/// </summary>
		private bool _Initializing;
		/// <summary>
		/// Marks a new source or table since the last validation; ValidateStep then drops old
		/// target columns and reinitializes the source, and btnApply clears it so loaded settings
		/// are not reset.
		/// </summary>
		private bool _SourceChanged;
		/// <summary>
		/// Configuration control created by the selected factory; SetDataSource reads its
		/// DataSource when the additional-sources option is checked.
		/// </summary>
		private Control _ExternalSettingsControl;
		/// <summary>
		/// One-shot path consumed and cleared by ShowStep.
		/// </summary>
		private string _PresetPath;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListBox lbTables;
		private System.Windows.Forms.Label lbTable;
		private System.Windows.Forms.RadioButton rbClipboard;
		private System.Windows.Forms.Button btnChooseFile;
		private System.Windows.Forms.TextBox tbFileName;
		private System.Windows.Forms.RadioButton rbODBC;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.Button btnChooseOdbc;
		private System.Windows.Forms.RadioButton rbFile;
		private System.Windows.Forms.ListBox lbSavedImports;
		private System.Windows.Forms.Button btnRemoveSelected;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Button btnAddSaved;
		private System.Windows.Forms.Button btnRefresh;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.Panel pnlSaved;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.RadioButton rbAdditionalSources;
		private System.Windows.Forms.ComboBox cbAdditionalSources;
		private System.Windows.Forms.Button btnApply;
		private System.Windows.Forms.OpenFileDialog ofdSavedImports;
		private System.Windows.Forms.RadioButton rbSavedImports;

		#endregion

        #region Constructor...

		/// <summary>
		/// Constructor.
		/// </summary>
		public DataSource()
		{
			InitializeComponent();
			// The table label and list stay hidden until SetTableSelector sees an OleDB or ODBC
			// source.
			lbTable.Visible = false;
			lbTables.Visible = false;
			// Replaces the fixed title and description assigned in InitializeComponent with
			// string-table texts.
			InitializeStrings();
		}

		private void InitializeStrings()
		{
			this.StepTitle = GuiManager.StringTable.Get("DynamicImportWizard_DataSource_Title");
			this.StepDescription = GuiManager.StringTable.Get("DynamicImportWizard_DataSource_Description");
		}

        #endregion
        
        #region Dispose...

		/// <summary>
		/// Disposes of the resources used by this control.
		/// </summary>
		/// <param name="disposing">Specifies whether the Dispose was called by the user and not by the finalizer.</param>
		protected override void Dispose(bool disposing)
		{
			// Unsubscribing drops the worker's delegate reference to this page; a new delegate
			// with the same target and method matches the subscribed one.
			if (this._EventAttached)
			{
				// Without a Wizard the worker cannot be reached, so only the flag is reset.
				if(this.Wizard!=null)
					((SourceWorker)(this.Wizard.Workers["SourceWorker"])).ColumnsSelected -= new SourceWorker.MultipleColumnsSelectedEventHandler(DataSource_ColumnsSelected);
				this._EventAttached = false;
			}
			if (this._TextImportSettings != null)
			{
				this._TextImportSettings.ColumnSelected -= new TextImportSettings.ColumnSelectedEventHandler(this.Handle_TextImportSettings_ColumnSelected);
			}
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			// The factory-created control is disposed explicitly because it is not held in
			// components.
			if (this._ExternalSettingsControl != null)
			{
				this._ExternalSettingsControl.Dispose();
			}
			base.Dispose(disposing);
		}

        #endregion
        
        #region event handler

        #region Step events

		/// <summary>
		/// Initializes the datasource-selector.
		/// Initializes the controls with the stored data for the import.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Arguments.</param>
		void DataSource_ShowStep(object sender, ShowStepEventArgs e)
		{
			// ShowStep fires every time the page is shown, so the flag keeps the worker from
			// getting duplicate subscriptions.
			if (!this._EventAttached)
			{
				((SourceWorker)(this.Wizard.Workers["SourceWorker"])).ColumnsSelected += new SourceWorker.MultipleColumnsSelectedEventHandler(DataSource_ColumnsSelected);
				this._EventAttached = true;
			}
			if (this._PresetPath!=null)
			{
				// Comparing the upper-cased extension with invariant culture treats ".imp" and
				// ".Imp" alike; such a file is read into the handler, the list refreshed, the
				// entry selected and applied, as btnAddSaved does.
				if (System.IO.Path.GetExtension(this._PresetPath).ToUpper(CultureInfo.InvariantCulture) == ".IMP")
				{
					ImportSettingsWrapper settings = this._DataHandler.ReadImportSettings(this._PresetPath);
					this.ReadImportSettings();
					lbSavedImports.SelectedItem = settings;
					btnApply_Click(this,EventArgs.Empty);
				}
				else
				{
					// Any other path goes into the file box, whose TextChanged event runs
					// SetDataSource.
					this.tbFileName.Text = this._PresetPath;
				}
				// Cleared so that returning to this page does not load the preset again.
				this._PresetPath = null;
			}
			// The wizard picks the following step from the handler's current state.
			this.NextStep = ((DynamicImportWizard)this.Wizard).GetNextStep(this);
		}

		/// <summary>
		/// Validates the step.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Arguments.</param>
		private void DataSource_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Without a source the step cannot be left; no message is shown.
			if (this._DataHandler.Source == null)
			{
				e.Cancel = true;
				return;
			}
			try
			{
				// Reading the schema can throw; the catch below turns that into a read-error
				// message.
				if (this._DataHandler.Source.Schema.Length == 0)
				{
					e.Cancel = true;
					GuiMessages.ShowError(GuiManager.StringTable.Get("ImportWzrd_Msg_NoTextLines"));
					return;
				}
				// Target columns chosen for a previous source no longer fit and are dropped.
				if (this._SourceChanged && this._DataHandler.GetTargetColumns() != null)
				{
					this._DataHandler.SetTargetColumns(null);
				}
				if ((this._DataHandler.Source is IInitializableDataSource) && this._SourceChanged)
				{
                    // Prefers the activated layer table and falls back to the activated work
                    // layer's layer; both may be absent, leaving null.
                    Layer activatedLayer = GuiComponentAccessor.Instance.ActivatedLayerTable; 
					if (activatedLayer == null && GuiComponentAccessor.Instance.ActivatedWorkLayer != null)
						activatedLayer = GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer;
					this._DataHandler.ResetTargetLayer();
					((IInitializableDataSource)this._DataHandler.Source).Initialize(this._DataHandler.DataImporter, activatedLayer);
					// SecondPointConfiguration is nullable, so MatchConfiguration is a struct: the
					// thresholds are set on a copy and must be assigned back, otherwise the change
					// is lost.
					MatchConfiguration config = this._DataHandler.FirstPointConfiguration;
					config.MinimumCityQuality = TaskSettings.GeocodeCityQuality;
					config.MinimumStreetQuality = TaskSettings.GeocodeStreetQuality;
					this._DataHandler.FirstPointConfiguration = config;
					if (this._DataHandler.SecondPointConfiguration.HasValue)
					{
						config = this._DataHandler.SecondPointConfiguration.Value;
						config.MinimumCityQuality = TaskSettings.GeocodeCityQuality;
						config.MinimumStreetQuality = TaskSettings.GeocodeStreetQuality;
						this._DataHandler.SecondPointConfiguration = config;
					}
					// Reset only in this branch, so for a non-initializable source the flag stays
					// set.
					this._SourceChanged = false;
				}
			}
			catch
			{
				// Any exception from schema reading, target-column handling or initialization
				// cancels the step with the read-error message.
				e.Cancel = true;
				GuiMessages.ShowError(GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorRead"));
				return;
			}
			// The preview must exist and its first table must hold at least one row.
			if (this._DataHandler.SourcePreview == null || this._DataHandler.SourcePreview.Tables[0].Rows.Count < 1)
			{
				e.Cancel = true;
				GuiMessages.ShowError(GuiManager.StringTable.Get("ImportWzrd_Msg_NoTextLines"));
				return;
			}
			this.NextStep = ((DynamicImportWizard)this.Wizard).GetNextStep(this);

		}
        #endregion


		/// <summary>
		/// Initializes the wizard-page.
		/// </summary>
		/// <param name="dataHandler">Data to be imported.</param>
		public void Initialize(DynamicImportHandler dataHandler)
		{
			// Must be called before the page is shown, since ShowStep, SetDataSource and
			// ValidateStep dereference the handler.
			this._DataHandler = dataHandler;
			foreach (IImportDataSourceFactory factory in GuiComponentAccessor.Instance.RegioApplication.ImportDataSourceFactories)
			{
				this.cbAdditionalSources.Items.Add(factory);
			}
			// The additional-sources radio and combo appear only when at least one factory is
			// registered.
			if (this.cbAdditionalSources.Items.Count > 0)
			{
				this.rbAdditionalSources.Visible = true;
				this.cbAdditionalSources.Visible = true;
			}
			else
			{
				this.rbAdditionalSources.Visible = false;
				this.cbAdditionalSources.Visible = false;
			}
			this.ReadImportSettings();
		}

		/// <summary>
		/// Handles the ColumnsSelected event.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="indices">Arguments.</param>
		private void DataSource_ColumnsSelected(object sender, int[] indices)
		{
			// Column selections arriving before a text panel exists are ignored.
			if (this._TextImportSettings != null)
			{
				this._TextImportSettings.SetColumnIndices(indices);
			}
		}

		/// <summary>
		/// Shared by all radio buttons, so it fires both for the button losing its check and for
		/// the one gaining it.
		/// </summary>
		private void rb_CheckedChanged(object sender, EventArgs e)
		{
			this.btnRefresh.Enabled = this.rbClipboard.Checked;
			this.btnChooseOdbc.Enabled = this.rbODBC.Checked;
			this.btnChooseFile.Enabled = this.rbFile.Checked;
			this.pnlSaved.Visible = this.rbSavedImports.Checked;
			this.tbFileName.Enabled = this.rbFile.Checked;
			this.cbAdditionalSources.Enabled = this.rbAdditionalSources.Checked;
			// The external control is rebuilt whenever this radio toggles, disposing the previous
			// one; it is created only while the radio is checked and a factory is selected.
			if (sender == this.rbAdditionalSources)
			{
				if (this._ExternalSettingsControl != null)
				{
					this.flowLayoutPanel1.Controls.Remove(this._ExternalSettingsControl);
					this._ExternalSettingsControl.Dispose();
				}
				
				if (this.cbAdditionalSources.SelectedItem != null && rbAdditionalSources.Checked)
				{
                    IImportDataSource source = ((IImportDataSourceFactory)this.cbAdditionalSources.SelectedItem).CreateDataSource(this.ParentForm);
					this._ExternalSettingsControl = ((IImportDataSourceFactory)this.cbAdditionalSources.SelectedItem).CreateConfigurationControl(source);
                    _ExternalSettingsControl.Width = flowLayoutPanel1.Width;
					this.flowLayoutPanel1.Controls.Add(this._ExternalSettingsControl);
					this.flowLayoutPanel1.SetFlowBreak(this._ExternalSettingsControl, true);
				}
			}
			// Only the newly checked button continues, so a switch builds the source once.
			if ((sender is RadioButton) && ((RadioButton)sender).Checked)
			{
				this.SetDataSource();
			}
		}

		private void tbFileName_TextChanged(object sender, EventArgs e)
		{
			this.SetDataSource();
		}

		private void Step1_SizeChanged(object sender, EventArgs e)
		{
			this.SuspendLayout();
			foreach (Control ctl in this.flowLayoutPanel1.Controls)
			{
				if (!(ctl is Button))
				{
					// These two radios share their row with a button (btnRefresh, btnChooseOdbc),
					// so they leave 36 pixels; a 500-pixel page gives 464 for them and 494 for
					// other non-button controls.
					if (ctl == rbClipboard || ctl == rbODBC)
						ctl.Width = this.Width - 36;
					else
						ctl.Width = this.Width - 6;
				}
					
			}
			this.ResumeLayout();
		}

		private void btnCooseFile_Click(object sender, EventArgs e)
		{
			try
			{
				this.openFileDialog1.Title = GuiManager.StringTable.Get("OpenImportCaption");
				// The dialog filter is built by joining string-table entries with "|";
				// GetOleDBDataSource later reads the chosen FilterIndex.
				this.openFileDialog1.Filter = GuiManager.StringTable.Get("FileFilterDefault") + "|" +
												GuiManager.StringTable.Get("FileFilterExcel") + "|" +
												GuiManager.StringTable.Get("FileFilterExcel2007") + "|" +
												GuiManager.StringTable.Get("FileFilterAccess") + "|" +
												GuiManager.StringTable.Get("FileFilterAccess2007") + "|" +
												GuiManager.StringTable.Get("FileFilterText") + "|" +
												GuiManager.StringTable.Get("FileFilterDbaseIII") + "|" +
												GuiManager.StringTable.Get("FileFilterDbaseIV") + "|" +
												GuiManager.StringTable.Get("FileFilterDbase5") + "|" +
												GuiManager.StringTable.Get("FileFilterAll");
				this.openFileDialog1.InitialDirectory = GuiComponentAccessor.Instance.RegioApplication.Settings.ImportPath;
                if (this.openFileDialog1.ShowDialog(this) == DialogResult.OK)
				{
					// Setting the text raises TextChanged, which runs SetDataSource.
					this.tbFileName.Text = this.openFileDialog1.FileName;
					// With LRUImport on, the chosen folder becomes the next starting directory.
					if (GuiComponentAccessor.Instance.RegioApplication.Settings.LRUImport)
						GuiComponentAccessor.Instance.RegioApplication.Settings.ImportPath = System.IO.Path.GetDirectoryName(this.openFileDialog1.FileName);
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

        private void SetDataSource()
		{
			// Suppressed while InitializeFromHandler sets controls.
			if (this._Initializing) 
				return;

			// Matching from the previous source is discarded before a new one is built.
			this._DataHandler.ResetMatching();

			Cursor oldCursor = this.Cursor;
			// Next is disabled while loading; the finally block restores the saved state,
			// including after early returns.
			bool nextState = this.Wizard.NextEnabled;
			try
			{
				this.Enabled = false;
				this.Wizard.NextEnabled = false;
				this.Cursor = Cursors.WaitCursor;
				// Refreshing repaints the wizard so the disabled state and wait cursor appear
				// before the blocking load.
				this.Wizard.Refresh();
				// Remembered so a new database source can keep the same table if it also has one
				// of that name.
				string lastSelectedTable = null;
				if (this._DataHandler.Source is DBDataSource)
				{
					lastSelectedTable = ((DBDataSource)this._DataHandler.Source).SelectedTable;
				}
				IImportDataSource source = null;
				if (this.rbFile.Checked)
				{
					// With an empty name source stays null, and the handler's source is set to
					// null below, which ValidateStep rejects.
					if (this.tbFileName.Text != "")
					{
                        // IsOleDBFile decides whether the file is opened as a database or parsed
                        // as text.
                        if (OleDBDataSource.IsOleDBFile(this.tbFileName.Text))
						{
							if (!this.GetOleDBDataSource(out source))
							{
								// Clearing the text raises TextChanged, re-entering this method
								// with an empty name, which stores a null source.
								this.tbFileName.Text = "";
								this.rbFile.Checked = false;

								return;
							}
						}
						else
						{
							if (!this.GetTextDataSource(out source))
							{
								this.tbFileName.Text = "";
								this.rbFile.Checked = false;
								return;
							}
						}
					}
				}
				else if (this.rbClipboard.Checked)
				{
					if (!this.GetClipboardDataSource(out source))
					{
						this.rbClipboard.Checked = false;
						return;
					}
				}
				else if (this.rbODBC.Checked)
				{
					if (!this.GetODBCDataSource(out source))
					{
						// On ODBC failure the file radio is checked instead; its CheckedChanged
						// runs this method again for the file box.
						this.rbFile.Checked = true;
						return;
					}
				}
				else if (this.rbAdditionalSources.Checked && this.cbAdditionalSources.SelectedItem != null)
				{
					// The external control is cast to IImportSettingsControl to obtain the source
					// it configures.
					source = ((IImportSettingsControl)this._ExternalSettingsControl).DataSource;
				}
				if (source is TextDataSource)
				{
					if (this._TextImportSettings == null)
					{
						this._TextImportSettings = new TextImportSettings();
                        this._TextImportSettings.Width = this.Width;
						this._TextImportSettings.ColumnSelected += new TextImportSettings.ColumnSelectedEventHandler(this.Handle_TextImportSettings_ColumnSelected);
						flowLayoutPanel1.Controls.Add(this._TextImportSettings);
					}
					// SetChildIndex moves the panel into the named control's slot, so it appears
					// just before rbAdditionalSources for the clipboard (below the refresh row) or
					// before rbODBC for a file (below the file row).
					if (source is ClipboardDataSource)
						flowLayoutPanel1.Controls.SetChildIndex(this._TextImportSettings, flowLayoutPanel1.Controls.IndexOf(rbAdditionalSources));
					else
						flowLayoutPanel1.Controls.SetChildIndex(this._TextImportSettings, flowLayoutPanel1.Controls.IndexOf(rbODBC));
					this._TextImportSettings.Initialize((TextDataSource)source);
				}
				else if (this._TextImportSettings != null)
				{
					this.flowLayoutPanel1.Controls.Remove(this._TextImportSettings);
					this._TextImportSettings.ColumnSelected -= new TextImportSettings.ColumnSelectedEventHandler(this.Handle_TextImportSettings_ColumnSelected);
					this._TextImportSettings.Dispose();
					this._TextImportSettings = null;
				}
				this.SetTableSelector(source);
				if (source is DBDataSource)
				{
					// A database without tables clears the list and returns without assigning it,
					// so the handler keeps its previous source.
					string tableToSelect = "";
					if (((DBDataSource)source).Tables.Count > 0)
						tableToSelect = ((DBDataSource)source).Tables[0];
					else
					{
						this.lbTables.Items.Clear();
						return;
					}
					// For example, if "Customers" was selected before and the new source also
					// lists it, it stays selected; otherwise the first table is used.
					if (((DBDataSource)source).Tables.Contains(lastSelectedTable))
						tableToSelect = lastSelectedTable;
					((DBDataSource)source).SelectedTable = tableToSelect;
					this._DataHandler.Source = source;
					this._SourceChanged = true;
					// The list is filled after SelectedTable is set, so
					// lbTables_SelectedIndexChanged sees the same table and skips a reload.
					this.lbTables.Items.Clear();
					this.lbTables.Items.AddRange(((DBDataSource)source).Tables.ToArray());
					this.lbTables.SelectedItem = tableToSelect;
				}
				else
				{
					this._DataHandler.Source = source;
					this._SourceChanged = true;
				}
			}
			catch 
			{
				// On any failure an error is shown and the handler may keep its previous source.
				GuiMessages.ShowError(GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorRead"));
			}
			finally
			{
				this.Cursor = oldCursor;
				this.Wizard.NextEnabled = nextState;
				this.Enabled = true;
			}
		}

		private void SetTableSelector(IImportDataSource source)
		{
			if (source is OleDBDataSource || source is ODBCDataSource)
			{
				// Removing and re-adding moves both controls to the end; each is then moved into
				// the target's current slot, lbTable first, so the label ends up above the list,
				// before rbODBC for OleDB or before rbClipboard for ODBC.
				this.flowLayoutPanel1.Controls.Remove(this.lbTable);
				this.flowLayoutPanel1.Controls.Remove(this.lbTables);
				this.flowLayoutPanel1.Controls.Add(this.lbTable);
				this.flowLayoutPanel1.Controls.Add(this.lbTables);
				this.lbTable.Visible = true;
				this.lbTables.Visible = true;
				if (source is OleDBDataSource)
				{
					flowLayoutPanel1.Controls.SetChildIndex(lbTable, flowLayoutPanel1.Controls.IndexOf(rbODBC));
					flowLayoutPanel1.Controls.SetChildIndex(lbTables, flowLayoutPanel1.Controls.IndexOf(rbODBC));
				}
				else
				{
					flowLayoutPanel1.Controls.SetChildIndex(lbTable, flowLayoutPanel1.Controls.IndexOf(rbClipboard));
					flowLayoutPanel1.Controls.SetChildIndex(lbTables, flowLayoutPanel1.Controls.IndexOf(rbClipboard));
				}
			}
			else
			{
				this.lbTable.Visible = false;
				this.lbTables.Visible = false;
			}
		}

		/// <summary>
		/// Forwards column choices made in the text panel to the worker found under the Worker key,
		/// the reverse of DataSource_ColumnsSelected.
		/// </summary>
		private void Handle_TextImportSettings_ColumnSelected(object sender, int[] indices)
		{
			((SourceWorker)this.Wizard.Workers[Worker]).SetSelectedColumns(indices);
		}

		private bool GetODBCDataSource(out IImportDataSource source)
		{
			source = new ODBCDataSource();
			// This page is passed to InitOdbcImport; on false the out value is reset to null.
			if (((ODBCDataSource)source).InitOdbcImport(this))
			{
				return true;
			}
			source = null;
			return false;
		}

		private bool GetClipboardDataSource(out IImportDataSource source)
		{
			source = new ClipboardDataSource();
			// On failure the out value is reset to null so callers never receive a
			// half-initialized source.
			if (!((ClipboardDataSource)source).InitDataSource())
			{
				source = null;
				return false;
			}
			return true;
		}

		private bool GetTextDataSource(out IImportDataSource source)
		{
			source = new TextDataSource();
			string newFormat="";
			// On failure newFormat carries an error code; both file-name codes show the same
			// warning, any other code fails without a message.
			if (!((TextDataSource)source).InitDataSource(this.tbFileName.Text,out newFormat))
			{
				if (newFormat == "ErrorIllegalFileName")
				{
					MessageBox.Show(this,
									GuiManager.StringTable.Get("FileDoesNotExist"),
									GuiManager.StringTable.Get("FileDoesNotExistCaption"),
									MessageBoxButtons.OK,
									MessageBoxIcon.Warning);
				}
				else if (newFormat == "ErrorFileNotFound")
				{
					MessageBox.Show(this,
									GuiManager.StringTable.Get("FileDoesNotExist"),
									GuiManager.StringTable.Get("FileDoesNotExistCaption"),
									MessageBoxButtons.OK,
									MessageBoxIcon.Warning);
				}
				source = null;
				return false;
			}
			return true;
		}

		private bool GetOleDBDataSource(out IImportDataSource source)
		{
			source = new OleDBDataSource();
			// Example: FilterIndex 7 gives 3 and "dBase III", 8 gives 4 and "dBase IV"; any result
			// outside 3 to 5, such as 2 giving -2, is set to 5 and keeps "dBase 5.0".
			int index = this.openFileDialog1.FilterIndex - 4;
			string dbase = "dBase 5.0";
			if (index > 5 || index < 3)
				index = 5;
			switch (index)
			{
				case 3:
					dbase = "dBase III";
					break;
				case 4:
					dbase = "dBase IV";
					break;
				default:
					break;
			}
			string newFormat;
			// Known error codes each get their own message; unknown codes fail silently.
			if (!((OleDBDataSource)source).SetSourceFile(this.tbFileName.Text,dbase,out newFormat))
			{
				if(newFormat == "ErrorIllegalFileName")
				{
					MessageBox.Show(this,
									GuiManager.StringTable.Get("FileDoesNotExist"),
									GuiManager.StringTable.Get("FileDoesNotExistCaption"),
									MessageBoxButtons.OK,
									MessageBoxIcon.Warning);
				}
				else if (newFormat == "ErrorOpenDB")
				{
					MessageBox.Show(this,
									GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorOpenDB"),
									GuiManager.StringTable.Get("MsgTitle_Error"));
				}
				else if (newFormat == "ErrorFileNotFound")
				{
					MessageBox.Show(this,
									GuiManager.StringTable.Get("FileDoesNotExist"),
									GuiManager.StringTable.Get("FileDoesNotExistCaption"),
									MessageBoxButtons.OK,
									MessageBoxIcon.Warning);
				}
				else if (newFormat == "ErrorFormatNotSupported")
				{
					MessageBox.Show(this,
									GuiManager.StringTable.Get("FormatNotSupported"),
									GuiManager.StringTable.Get("FormatNotSupportedCaption"),
									MessageBoxButtons.OK,
									MessageBoxIcon.Warning);
              
				}
				else if (newFormat == "ErrorTableNotFound")
				{
					MessageBox.Show(this,
									GuiManager.StringTable.Get("ImportTableNotAccessable"),
									GuiManager.StringTable.Get("MsgTitle_Error"),
									MessageBoxButtons.OK,
									MessageBoxIcon.Warning);
				}  
				source = null;
				return false;
			}
			// A database without tables counts as failure without a message, so SetDataSource
			// clears the file box.
			if (((DBDataSource)(OleDBDataSource)source).Tables.Count == 0)
			{
				source = null;
				return false;
			}
			return true;
		}

		private void btnChooseODBC_Click(object sender, EventArgs e)
		{
			// Each click runs SetDataSource, which builds a new ODBC source while rbODBC is
			// checked.
			this.SetDataSource();
		}

		private void lbTables_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this._DataHandler.Source is DBDataSource)
			{
				// Skips the reload when the list only mirrors the table already selected, as after
				// SetDataSource or InitializeFromHandler fill it.
				if (!((DBDataSource)this._DataHandler.Source).SelectedTable.Equals((string)(this.lbTables.SelectedItem)))
				{
					Cursor oldCursor = this.Cursor;
					bool nextState = this.Wizard.NextEnabled;
					try
					{
						this._DataHandler.ResetMatching();
						this.Enabled = false;
						this.Wizard.NextEnabled = false;
						this.Cursor = Cursors.WaitCursor;
						this.Wizard.Refresh();
						((DBDataSource)this._DataHandler.Source).SelectedTable = (string)(this.lbTables.SelectedItem);
						// A new table means new columns, so ValidateStep must reinitialize the
						// source.
						this._SourceChanged = true;
					}
					catch
					{
						GuiMessages.ShowError(GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorRead"));
					}
					finally
					{
						this.Cursor = oldCursor;
						this.Wizard.NextEnabled = nextState;
						this.Enabled = true;
					}
				}
			}
		}

		#region ...Saved import settings

		private void ReadImportSettings()
		{
			// Rebuilt from the handler each time, so added or removed settings show up.
			this.lbSavedImports.Items.Clear();
			ImportSettingsWrapper[] settings = this._DataHandler.GetImportSettings();
			for (int i = 0; i < settings.Length; i++)
			{
				this.lbSavedImports.Items.Add(settings[i]);
			}
		}

		private void btnRefresh_Click(object sender, EventArgs e)
		{
			this.SetDataSource();
		}

        private void btnRemoveSelected_Click(object sender, EventArgs e)
		{
			// Items are removed by name; the list is rebuilt only after the loop, so SelectedItems
			// is not altered while iterating.
			foreach (ImportSettingsWrapper file in this.lbSavedImports.SelectedItems)
			{
				this._DataHandler.RemoveImportSettings(file.Name);
			}
			this.ReadImportSettings();
		}

		private void btnApply_Click(object sender, EventArgs e)
		{
			if (this.lbSavedImports.SelectedItem != null)
			{
				// Matching is reset before the stored settings replace the handler's state.
				this._DataHandler.ResetMatching();
				ImportSettingsWrapper settings = (ImportSettingsWrapper)this.lbSavedImports.SelectedItem;
                this._DataHandler.LoadSettings(settings);
				// Mirrors the loaded source into the controls without triggering SetDataSource.
				this.InitializeFromHandler();
				// The loaded settings come with their own matching, so validation must not clear
				// target columns.
				this._SourceChanged = false;
			}
		}

		private void btnAddSaved_Click(object sender, EventArgs e)
		{
			this.ofdSavedImports.Title = GuiManager.StringTable.Get("DlgLoadSavedImport");
			this.ofdSavedImports.Filter = GuiManager.StringTable.Get("DlgFilter_SavedImport");
			this.ofdSavedImports.InitialDirectory = GuiComponentAccessor.Instance.RegioApplication.Settings.ImportPath;
			if (this.ofdSavedImports.ShowDialog(this.ParentForm) == DialogResult.OK)
			{
				// The file is read into the handler, the list refreshed and the new entry selected
				// before applying it.
				ImportSettingsWrapper settings = this._DataHandler.ReadImportSettings(this.ofdSavedImports.FileName);
				this.ReadImportSettings();
				lbSavedImports.SelectedItem = settings;
				btnApply_Click(sender, e);
				// With LRUImport on, the folder of the settings file becomes the next starting
				// directory.
				if (GuiComponentAccessor.Instance.RegioApplication.Settings.LRUImport)
					GuiComponentAccessor.Instance.RegioApplication.Settings.ImportPath = System.IO.Path.GetDirectoryName(this.ofdSavedImports.FileName);
			}
		}

		private void InitializeFromHandler()
		{
			// Blocks SetDataSource while radio buttons and the file box are set, so the loaded
			// source is not replaced.
			this._Initializing = true;
			try
			{
				if (this._DataHandler.Source is ClipboardDataSource)
				{
					this.rbClipboard.Checked = true;
				}
				else if (this._DataHandler.Source is OleDBDataSource)
				{
				  this.tbFileName.Text = ((OleDBDataSource)this._DataHandler.Source).SourceFile; 
				  this.rbFile.Checked = true;
				  // This selection may not hold yet; the list is refilled and reselected further
				  // below.
				  this.lbTables.SelectedItem = ((OleDBDataSource)this._DataHandler.Source).SelectedTable; 
				}
				else if (this._DataHandler.Source is TextDataSource)
				{
				  this.tbFileName.Text = ((TextDataSource)this._DataHandler.Source).SourceFile; 
				  this.rbFile.Checked = true;
				}
				else if (this._DataHandler.Source is ODBCDataSource)
				{
				  this.rbODBC.Checked = true;
				  this.lbTables.SelectedItem = ((ODBCDataSource)this._DataHandler.Source).SelectedTable; 
				}
				else
				{
					// Matches a factory's Type string against the full type name of the source; if
					// several match, the last one stays selected.
					foreach (IImportDataSourceFactory factory in this.cbAdditionalSources.Items)
					{
						if (this._DataHandler.Source != null && factory.Type == this._DataHandler.Source.GetType().ToString())
						{
							this.cbAdditionalSources.SelectedItem = factory;
							this.rbAdditionalSources.Checked = true;
						}
					}
				}
				// Positions and shows the table selector for database sources.
				this.SetTableSelector(this._DataHandler.Source);
				if (this._DataHandler.Source is TextDataSource)
				{
					// Text and clipboard sources need the settings panel, created here if missing.
					if (this._TextImportSettings == null)
					{
						this._TextImportSettings = new TextImportSettings();
						this._TextImportSettings.Width = this.Width;
						flowLayoutPanel1.Controls.Add(this._TextImportSettings);
					}
					this._TextImportSettings.Initialize((TextDataSource)this._DataHandler.Source);
				}
				else if (this._TextImportSettings != null)
				{
					this.flowLayoutPanel1.Controls.Remove(this._TextImportSettings);
					this._TextImportSettings.Dispose();
					this._TextImportSettings = null;
				}
				if (this._DataHandler.Source is OleDBDataSource || this._DataHandler.Source is ODBCDataSource)
				{
					this.lbTable.Visible = true;
					this.lbTables.Visible = true;
				}
				else
				{
					this.lbTable.Visible = false;
					this.lbTables.Visible = false;
				}
				if (this._DataHandler.Source is DBDataSource)
				{
					// The table list is refilled from the source so the stored table can be
					// selected.
					this.lbTables.Items.Clear();
					this.lbTables.Items.AddRange(((DBDataSource)this._DataHandler.Source).Tables.ToArray());
					this.lbTables.SelectedItem = ((DBDataSource)this._DataHandler.Source).SelectedTable;
				}

			}
			finally
			{
				// Reset in finally so an exception cannot leave SetDataSource blocked for good.
				this._Initializing = false;
			}
		}
        #endregion

        private void cbAdditionalSources_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The previous factory's control is always removed and disposed when the selection
            // changes.
            if (this._ExternalSettingsControl != null)
            {
                this.flowLayoutPanel1.Controls.Remove(this._ExternalSettingsControl);
                this._ExternalSettingsControl.Dispose();
            }
            // A control is built only while the additional-sources radio is checked; otherwise
            // rb_CheckedChanged builds it once the radio is checked.
            if (this.cbAdditionalSources.SelectedItem != null && rbAdditionalSources.Checked)
            {
                IImportDataSource source = ((IImportDataSourceFactory)this.cbAdditionalSources.SelectedItem).CreateDataSource(this.ParentForm);
                this._ExternalSettingsControl = ((IImportDataSourceFactory)this.cbAdditionalSources.SelectedItem).CreateConfigurationControl(source);
				_ExternalSettingsControl.Width = flowLayoutPanel1.Width;
                this.flowLayoutPanel1.Controls.Add(this._ExternalSettingsControl);
                this.flowLayoutPanel1.SetFlowBreak(this._ExternalSettingsControl, true);
                // The new control's DataSource becomes the handler's source.
                this.SetDataSource();
            }
        }

        #endregion

		#region properties

		/// <summary>
		/// Gets or sets the path to a file that should be loaded by this dialog.
		/// </summary>
		/// <remarks>The "PresetPath" is reset after the step has been shown.
		/// The path can either lead to a text/database file or a saved import configuration file</remarks>
		public string PresetPath
		{
			get
			{
				return _PresetPath;
			}
			// ShowStep reads and clears the path, so a value set while the step is visible takes
			// effect at the next ShowStep.
			set
			{
				_PresetPath = value;
			}
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Fixes flowLayoutPanel1's order as file radio, file panel, ODBC radio and button, table
		/// label and list, clipboard radio and refresh button, additional sources and saved
		/// imports; SetDataSource and SetTableSelector insert controls relative to these positions,
		/// so reordering here moves those insertions, and rbFile starts checked.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataSource));
			this.lbTables = new System.Windows.Forms.ListBox();
			this.lbTable = new System.Windows.Forms.Label();
			this.rbClipboard = new System.Windows.Forms.RadioButton();
			this.btnChooseFile = new System.Windows.Forms.Button();
			this.tbFileName = new System.Windows.Forms.TextBox();
			this.rbODBC = new System.Windows.Forms.RadioButton();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.btnChooseOdbc = new System.Windows.Forms.Button();
			this.rbFile = new System.Windows.Forms.RadioButton();
			this.lbSavedImports = new System.Windows.Forms.ListBox();
			this.btnRemoveSelected = new System.Windows.Forms.Button();
			this.btnAddSaved = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.btnRefresh = new System.Windows.Forms.Button();
			this.btnApply = new System.Windows.Forms.Button();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.rbAdditionalSources = new System.Windows.Forms.RadioButton();
			this.cbAdditionalSources = new System.Windows.Forms.ComboBox();
			this.rbSavedImports = new System.Windows.Forms.RadioButton();
			this.pnlSaved = new System.Windows.Forms.Panel();
			this.ofdSavedImports = new System.Windows.Forms.OpenFileDialog();
			this.flowLayoutPanel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.pnlSaved.SuspendLayout();
			this.SuspendLayout();
			// 
			// lbTables
			// 
			resources.ApplyResources(this.lbTables, "lbTables");
			this.lbTables.Name = "lbTables";
			this.lbTables.SelectedIndexChanged += new System.EventHandler(this.lbTables_SelectedIndexChanged);
			// 
			// lbTable
			// 
			this.lbTable.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.lbTable, "lbTable");
			this.lbTable.Name = "lbTable";
			// 
			// rbClipboard
			// 
			this.rbClipboard.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.rbClipboard, "rbClipboard");
			this.rbClipboard.Name = "rbClipboard";
			this.rbClipboard.UseVisualStyleBackColor = false;
			this.rbClipboard.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// btnChooseFile
			// 
			resources.ApplyResources(this.btnChooseFile, "btnChooseFile");
			this.btnChooseFile.Name = "btnChooseFile";
			this.toolTip1.SetToolTip(this.btnChooseFile, resources.GetString("btnChooseFile.ToolTip"));
			this.btnChooseFile.UseVisualStyleBackColor = true;
			this.btnChooseFile.Click += new System.EventHandler(this.btnCooseFile_Click);
			// 
			// tbFileName
			// 
			resources.ApplyResources(this.tbFileName, "tbFileName");
			this.tbFileName.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.tbFileName.Name = "tbFileName";
			this.tbFileName.ReadOnly = true;
			this.tbFileName.TextChanged += new System.EventHandler(this.tbFileName_TextChanged);
			// 
			// rbODBC
			// 
			this.rbODBC.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.rbODBC, "rbODBC");
			this.rbODBC.Name = "rbODBC";
			this.rbODBC.UseVisualStyleBackColor = false;
			this.rbODBC.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// openFileDialog1
			// 
			resources.ApplyResources(this.openFileDialog1, "openFileDialog1");
			// 
			// btnChooseOdbc
			// 
			resources.ApplyResources(this.btnChooseOdbc, "btnChooseOdbc");
			this.flowLayoutPanel1.SetFlowBreak(this.btnChooseOdbc, true);
			this.btnChooseOdbc.Name = "btnChooseOdbc";
			this.toolTip1.SetToolTip(this.btnChooseOdbc, resources.GetString("btnChooseOdbc.ToolTip"));
			this.btnChooseOdbc.UseVisualStyleBackColor = true;
			this.btnChooseOdbc.Click += new System.EventHandler(this.btnChooseODBC_Click);
			// 
			// rbFile
			// 
			this.rbFile.BackColor = System.Drawing.Color.Transparent;
			this.rbFile.Checked = true;
			this.flowLayoutPanel1.SetFlowBreak(this.rbFile, true);
			resources.ApplyResources(this.rbFile, "rbFile");
			this.rbFile.Name = "rbFile";
			this.rbFile.TabStop = true;
			this.rbFile.UseVisualStyleBackColor = false;
			this.rbFile.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// lbSavedImports
			// 
			resources.ApplyResources(this.lbSavedImports, "lbSavedImports");
			this.lbSavedImports.FormattingEnabled = true;
			this.lbSavedImports.Name = "lbSavedImports";
			this.lbSavedImports.DoubleClick += new System.EventHandler(this.btnApply_Click);
			// 
			// btnRemoveSelected
			// 
			resources.ApplyResources(this.btnRemoveSelected, "btnRemoveSelected");
			this.btnRemoveSelected.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnRemoveSelected.ForeColor = System.Drawing.SystemColors.Control;
			this.btnRemoveSelected.Image = ((System.Drawing.Image)(IconResources.delete_16));
			this.btnRemoveSelected.Name = "btnRemoveSelected";
			this.toolTip1.SetToolTip(this.btnRemoveSelected, resources.GetString("btnRemoveSelected.ToolTip"));
			this.btnRemoveSelected.Click += new System.EventHandler(this.btnRemoveSelected_Click);
			// 
			// btnAddSaved
			// 
			resources.ApplyResources(this.btnAddSaved, "btnAddSaved");
			this.btnAddSaved.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnAddSaved.ForeColor = System.Drawing.SystemColors.Control;
			this.btnAddSaved.Image = ((System.Drawing.Image)(IconResources.folder_out_16));
			this.btnAddSaved.Name = "btnAddSaved";
			this.toolTip1.SetToolTip(this.btnAddSaved, resources.GetString("btnAddSaved.ToolTip"));
			this.btnAddSaved.Click += new System.EventHandler(this.btnAddSaved_Click);
			// 
			// btnRefresh
			// 
			this.btnRefresh.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.btnRefresh, "btnRefresh");
			this.flowLayoutPanel1.SetFlowBreak(this.btnRefresh, true);
			this.btnRefresh.ForeColor = System.Drawing.SystemColors.Control;
			this.btnRefresh.Image = ((System.Drawing.Image)(IconResources.refresh_16));
			this.btnRefresh.Name = "btnRefresh";
			this.toolTip1.SetToolTip(this.btnRefresh, resources.GetString("btnRefresh.ToolTip"));
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// btnApply
			// 
			resources.ApplyResources(this.btnApply, "btnApply");
			this.btnApply.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnApply.ForeColor = System.Drawing.SystemColors.Control;
			this.btnApply.Image = ((System.Drawing.Image)(IconResources.check_16));
			this.btnApply.Name = "btnApply";
			this.toolTip1.SetToolTip(this.btnApply, resources.GetString("btnApply.ToolTip"));
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// flowLayoutPanel1
			// 
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.BackColor = System.Drawing.Color.White;
			this.flowLayoutPanel1.Controls.Add(this.rbFile);
			this.flowLayoutPanel1.Controls.Add(this.panel2);
			this.flowLayoutPanel1.Controls.Add(this.rbODBC);
			this.flowLayoutPanel1.Controls.Add(this.btnChooseOdbc);
			this.flowLayoutPanel1.Controls.Add(this.lbTable);
			this.flowLayoutPanel1.Controls.Add(this.lbTables);
			this.flowLayoutPanel1.Controls.Add(this.rbClipboard);
			this.flowLayoutPanel1.Controls.Add(this.btnRefresh);
			this.flowLayoutPanel1.Controls.Add(this.rbAdditionalSources);
			this.flowLayoutPanel1.Controls.Add(this.cbAdditionalSources);
			this.flowLayoutPanel1.Controls.Add(this.rbSavedImports);
			this.flowLayoutPanel1.Controls.Add(this.pnlSaved);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.tbFileName);
			this.panel2.Controls.Add(this.btnChooseFile);
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Name = "panel2";
			// 
			// rbAdditionalSources
			// 
			this.rbAdditionalSources.BackColor = System.Drawing.Color.Transparent;
			this.flowLayoutPanel1.SetFlowBreak(this.rbAdditionalSources, true);
			resources.ApplyResources(this.rbAdditionalSources, "rbAdditionalSources");
			this.rbAdditionalSources.Name = "rbAdditionalSources";
			this.rbAdditionalSources.UseVisualStyleBackColor = false;
			this.rbAdditionalSources.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// cbAdditionalSources
			// 
			this.cbAdditionalSources.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cbAdditionalSources, "cbAdditionalSources");
			this.cbAdditionalSources.FormattingEnabled = true;
			this.cbAdditionalSources.Name = "cbAdditionalSources";
			this.cbAdditionalSources.SelectedIndexChanged += new System.EventHandler(this.cbAdditionalSources_SelectedIndexChanged);
			// 
			// rbSavedImports
			// 
			this.rbSavedImports.BackColor = System.Drawing.Color.Transparent;
			this.flowLayoutPanel1.SetFlowBreak(this.rbSavedImports, true);
			resources.ApplyResources(this.rbSavedImports, "rbSavedImports");
			this.rbSavedImports.Name = "rbSavedImports";
			this.rbSavedImports.UseVisualStyleBackColor = false;
			this.rbSavedImports.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// pnlSaved
			// 
			this.pnlSaved.Controls.Add(this.btnApply);
			this.pnlSaved.Controls.Add(this.lbSavedImports);
			this.pnlSaved.Controls.Add(this.btnRemoveSelected);
			this.pnlSaved.Controls.Add(this.btnAddSaved);
			this.flowLayoutPanel1.SetFlowBreak(this.pnlSaved, true);
			resources.ApplyResources(this.pnlSaved, "pnlSaved");
			this.pnlSaved.Name = "pnlSaved";
			// 
			// DataSource
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.flowLayoutPanel1);
			this.Name = "DataSource";
			this.StepDescription = "Wählen Sie die Daten aus, die Sie im Programm verwenden wollen. Sollte die Vorschau der Daten nicht Ihren Erwartungen entsprechen, können Sie die automatisch gewählten Einstellungen ändern.";
			this.StepTitle = "Datenquelle auswählen";
			this.ShowStep += new ShowStepEventHandler(this.DataSource_ShowStep);
			this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.DataSource_ValidateStep);
			this.SizeChanged += new System.EventHandler(this.Step1_SizeChanged);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.pnlSaved.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
    }
}
