/*
 * Wizard step in which the user maps columns of an import source onto the columns of a target
 * layer, either for a plain import or for geocoding. Each time the step is shown, it reads the
 * wizard's shared DataHandler to choose its previous and next step names. Only when the handler
 * flags the matching as invalid does it reload the layer, the source columns and the
 * counter-column options into its child controls. Picking source columns in the column list adds
 * them to the layer import control. On validation it writes the matching, compare column and
 * counter settings back into the handler and blocks moving on when the handler's check returns a
 * known error code.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Schritt im Import-Assistent zur Auswahl der Abgleichspalten.
    /// </summary>
    internal class MatchColumns : BaseInteriorStep
    {
        private System.ComponentModel.IContainer components;
        private SymeLor.GeoMarketing.Gui.LayerImportControl layerImportControl1;
        private SymeLor.GeoMarketing.Gui.MatchColumnControl matchColumnControl1;
        private System.Windows.Forms.Label lblLayerName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.CheckBox ckbCounter;
        private System.Windows.Forms.TextBox tbCounterColumn;
        private System.Windows.Forms.Label lbCounterColumn;
        private System.Windows.Forms.Label lblSource;

        public MatchColumns()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();
            InitStrings();
        }
        /// <summary>
        /// Lokalisiert die statischen Strings für UI-Texte.
        /// </summary>
        private void InitStrings()
        {
            // Schritt initialisieren
            this.StepTitle = SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("MatchColumnsStepTitle");
            this.StepDescription = SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("MatchColumnsStepDescription");
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MatchColumns));
            this.lblLayerName = new System.Windows.Forms.Label();
            this.layerImportControl1 = new SymeLor.GeoMarketing.Gui.LayerImportControl();
            this.matchColumnControl1 = new SymeLor.GeoMarketing.Gui.MatchColumnControl();
            this.lblSource = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.ckbCounter = new System.Windows.Forms.CheckBox();
            this.tbCounterColumn = new System.Windows.Forms.TextBox();
            this.lbCounterColumn = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // lblLayerName
            // 
            this.lblLayerName.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.lblLayerName, "lblLayerName");
            this.lblLayerName.Name = "lblLayerName";
            // 
            // layerImportControl1
            // 
            this.layerImportControl1.BackColor = System.Drawing.Color.White;
            this.layerImportControl1.CompareColumnWrapper = null;
            this.layerImportControl1.Geocode = false;
            this.layerImportControl1.ImportLayer = null;
            resources.ApplyResources(this.layerImportControl1, "layerImportControl1");
            this.layerImportControl1.MatchColVisible = true;
            this.layerImportControl1.MatchList = ((System.Collections.ArrayList)(resources.GetObject("layerImportControl1.MatchList")));
            this.layerImportControl1.Name = "layerImportControl1";
            this.layerImportControl1.TransferMode = false;
            // 
            // matchColumnControl1
            // 
            this.matchColumnControl1.Columns = null;
            this.matchColumnControl1.EnableSelect = true;
            resources.ApplyResources(this.matchColumnControl1, "matchColumnControl1");
            this.matchColumnControl1.Name = "matchColumnControl1";
            this.matchColumnControl1.ShowAllCols = false;
            this.matchColumnControl1.ColumnsSelectedForAdd += new System.EventHandler(this.matchColumnControl1_ColumnSelectedForAdd);
            // 
            // lblSource
            // 
            this.lblSource.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.lblSource, "lblSource");
            this.lblSource.Name = "lblSource";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // ckbCounter
            // 
            resources.ApplyResources(this.ckbCounter, "ckbCounter");
            this.ckbCounter.Name = "ckbCounter";
            this.ckbCounter.UseVisualStyleBackColor = true;
            // 
            // tbCounterColumn
            // 
            resources.ApplyResources(this.tbCounterColumn, "tbCounterColumn");
            this.tbCounterColumn.Name = "tbCounterColumn";
            // 
            // lbCounterColumn
            // 
            resources.ApplyResources(this.lbCounterColumn, "lbCounterColumn");
            this.lbCounterColumn.Name = "lbCounterColumn";
            // 
            // MatchColumns
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tbCounterColumn);
            this.Controls.Add(this.ckbCounter);
            this.Controls.Add(this.matchColumnControl1);
            this.Controls.Add(this.layerImportControl1);
            this.Controls.Add(this.lblSource);
            this.Controls.Add(this.lblLayerName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lbCounterColumn);
            this.Name = "MatchColumns";
            this.NextStep = "ConfigurateImport";
            this.PreviousStep = "SelectDataSource";
            this.StepDescription = "Importieren Sie Daten aus Ihrer Import-Tabelle per Drag&Drop oder Doppelklick in d" +
                "ie Layertabelle. Schieben Sie die Abgleich-Spalten nebeneinander und markieren S" +
                "ie diese.";
            this.StepTitle = "Welche Daten sollen importiert werden?";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.MatchColumns_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.MatchColumns_ValidateStep);
            this.Controls.SetChildIndex(this.lbCounterColumn, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.lblLayerName, 0);
            this.Controls.SetChildIndex(this.lblSource, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.layerImportControl1, 0);
            this.Controls.SetChildIndex(this.matchColumnControl1, 0);
            this.Controls.SetChildIndex(this.ckbCounter, 0);
            this.Controls.SetChildIndex(this.tbCounterColumn, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

		private void MatchColumns_ShowStep(object sender, ShowStepEventArgs e)
		{
			try
			{
				// The step assumes its wizard is a DataHandlerWizard; if it is not, the cast
				// throws and the exception goes to the handler in the catch block.
				DataHandler handler = ((DataHandlerWizard)Wizard).DataHandler;
				// Navigation depends on the transfer mode: geocoding goes back to
				// ConfigurateGeocode and forward to address geocoding only for the address type,
				// while imports go back to the text column definition for clipboard or text-file
				// sources and to table choice otherwise.
				if (handler.TransferMode == DataTransferMode.Geocode)
				{
					PreviousStep = "ConfigurateGeocode";
					if(handler.GeocodeType == GeocodeType.Address)
						NextStep = "ConfigurateAddressGeocode";
					else
			            NextStep = "ConfigurateImport";
				}
				else if (handler.TransferMode == DataTransferMode.Import)
				{
					if (handler.DataSourceType == DataSourceType.Clipboard ||
						 (handler.DataSourceType == DataSourceType.File && handler.FileType == FileType.Text))
						 PreviousStep = "TextWizardColumnDefinition";
					else
						PreviousStep = "ChooseTable";

					NextStep = "ConfigurateImport";
				}

				// ImportLayer abarbeiten wenn richtung Matching gegangen wird
				if (handler.MatchingInvalid)
				{
					if (handler.TransferMode == DataTransferMode.Import)
					{
						layerImportControl1.ImportLayer = handler.ImportLayer;
						layerImportControl1.Geocode = false;
					}
					else if (handler.TransferMode == DataTransferMode.Geocode)
					{
						layerImportControl1.ImportLayer = handler.GeocodeLayer;
						layerImportControl1.Geocode = true;
					}

					// Schritt initialisieren
                    if (handler.TransferMode == DataTransferMode.Geocode)
                    {
						this.StepDescription= SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("ImportWizardMatchGeocodeStepTitle");
                        // Counter-column options apply to imports only, so they are hidden while
                        // geocoding.
                        ckbCounter.Visible = false;
                        lbCounterColumn.Visible = false;
                        tbCounterColumn.Visible = false;
                    }
                    else
                    {
						this.StepDescription = SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("ImportWizardMatchImportStepTitle");

                        // als importdaten haben weitere Optionen wie z.B. Zaehlspalte anzulegen
                        ckbCounter.Visible = true;
                        lbCounterColumn.Visible = true;
                        tbCounterColumn.Visible = true;

                        ckbCounter.Checked = handler.CreateCounterColumn;
                        tbCounterColumn.Text = handler.CounterColumnName;
                    }

                    ckbCounter.Checked = handler.CreateCounterColumn;
                    // Whatever name the handler holds, the text box ends up showing a variant of
                    // it that no column of the target layer uses yet.
                    tbCounterColumn.Text = GetUniqueColumnName(handler.CounterColumnName);

					// Layer and source names are also set as tooltips, so the full name can be
					// read when it does not fit the label.
					lblLayerName.Text = layerImportControl1.ImportLayer.Name;
					toolTip1.SetToolTip(lblLayerName, layerImportControl1.ImportLayer.Name);
					matchColumnControl1.Columns = handler.SourceColumns;

					lblSource.Text = handler.SourceName;
					toolTip1.SetToolTip(lblSource, handler.SourceName);

					// Both controls are initialized only after their layer, geocode flag and
					// columns have been assigned above.
					layerImportControl1.init();
					matchColumnControl1.init();

					// Clearing the flag makes later visits to this step skip this block and keep
					// the user's column assignments until the handler marks the matching invalid
					// again.
					handler.MatchingInvalid = false;
				}
			}
			catch (Exception ex)
			{
                // Errors are passed to the shared exception handler instead of escaping the event.
                GuiTools.HandleUnexpectedException(this, ex);
			}
		}

        private string GetUniqueColumnName(string colName)
        {
            // The target layer is the geocode layer when the handler geocodes, and the import
            // layer otherwise.
            Layer layer = null;
            if (((DataHandlerWizard)Wizard).DataHandler.DoGeocode)
            {
                layer = ((DataHandlerWizard)Wizard).DataHandler.GeocodeLayer;
            }
            else
            {
                layer = ((DataHandlerWizard)Wizard).DataHandler.ImportLayer;
            }
            
            // Appends a rising number in parentheses until no column of the layer carries the
            // name, e.g. "Count" with existing columns "Count" and "Count (1)" returns "Count
            // (2)"; a name that is not in use comes back unchanged.
            int cnt = 0;
            string newName = colName;
            for (int i = 0; i < layer.Columns.Count; i++)
            {
                if (layer.Columns[i].Name == newName)
                {
                    cnt++;
                    newName = colName + " (" + cnt + ")";
                    // Setting i to -1 makes the loop's increment restart the scan at 0, so every
                    // column, including those before the match, is checked again against the new
                    // candidate.
                    i = -1;
                }
            }
            return newName;
        }
		private void matchColumnControl1_ColumnSelectedForAdd(object sender, System.EventArgs e)
		{
			try
			{
				// Forwards the columns picked in the source list to the layer import control,
				// which adds them to the matching.
				layerImportControl1.AddColumns(matchColumnControl1.ColumnsToAdd);
			}
			catch (Exception ex)
			{
                GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void MatchColumns_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				DataHandler handler = ((DataHandlerWizard)Wizard).DataHandler;

				// The handler is updated here because ValidateMatching, called below, takes no
				// arguments.
				handler.Matching = layerImportControl1.ImportColumnConfigs;
				handler.CompareColumn = layerImportControl1.CompareColumn;
				if (handler.TransferMode == DataTransferMode.Import)
				{
					handler.CreateCounterColumn = ckbCounter.Checked;
					handler.CounterColumnName = tbCounterColumn.Text;
				}
				else
				{
					// Geocoding never creates a counter column, so any earlier import settings are
					// cleared.
					handler.CreateCounterColumn = false;
					handler.CounterColumnName = "";
				}

				// Each recognised error code shows its own message and sets e.Cancel to keep the
				// wizard on this step; any other result, including an unknown code, lets the
				// wizard advance.
				string result = handler.ValidateMatching();
                if (result == "ErrorCantImportInColumn")
                {
                    MessageBox.Show(this, SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("CantImportInColumn", handler.MatchingErrorColName),
                                    SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("CantImportInColumnCaption"),
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    e.Cancel = true;
                }
                else if (result == "ErrorNoMatchCol")
				{
					MessageBox.Show(this, SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("NoMatchCol"),
                                          SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("NoMatchColTitle"),
																		  MessageBoxButtons.OK);
					e.Cancel = true;
				}
				else if (result == "ErrorNoCols")
				{
					MessageBox.Show(this, SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("NoColsAdded"),
						                  SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("NoColsAddedCaption"),
																  MessageBoxButtons.OK);
					e.Cancel = true;
				}
			}
			catch (Exception ex)
			{
				// An unexpected failure also keeps the wizard on this step, so an incomplete
				// matching is not carried forward.
				e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, ex);
			}
		}
	}
}
