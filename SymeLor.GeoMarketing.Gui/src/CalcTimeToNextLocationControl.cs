/*
 * A WinForms calculation control where the user picks a location layer and a destination layer.
 * For each destination object it writes the routed travel time to up to three nearest locations,
 * and those locations' IDs, into columns of the destination layer. The constructor wires the combo
 * box handlers and fills the lists only after ValidateProjectContent succeeds. Calculate creates
 * or reuses the result columns inside a transaction on the destination layer. It then passes their
 * keys to CalculateRoutedTimeToNearestLocation, but only when a router is present and a speed
 * profile is selected. An optional filter, built in a selection dialog over the location layer, is
 * passed along and is cleared whenever the location layer changes.
 */
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Api.Routing;
using SymeLor.GeoMarketing.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Control zur Berechnung der Zeit zu den nächsten Standorten
    /// </summary>
    internal class CalcTimeToNextLocationControl : CalcControlBase
    {
        #region Fields

        /// <summary>
        /// True while InitControls fills the combo boxes, so the location-layer handler skips
        /// re-sorting the destination list during setup.
        /// </summary>
        private bool _Initializing = false;
        private Layer _SelectedLocationLayer;
        /// <summary>
        /// Set when the selection dialog returns OK and cleared on every location-layer change. It
        /// is registered with DialogManager only after a committed calculation with the filter
        /// checkbox ticked.
        /// </summary>
        SelectionSettings _SelectionSettings;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbLocationLayer;
        private System.Windows.Forms.ComboBox cmbDestLayer;
        private System.Windows.Forms.Label label2;
        private ResultColumnControl resultColumnControl1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown numericUpDown1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ComboBox cbProfile;
        private System.Windows.Forms.Label label5;
        private ResultColumnControl resultColumnControl2;
        private System.Windows.Forms.Button btnFilter;
        private System.Windows.Forms.TextBox tbFilterString;
        private System.Windows.Forms.CheckBox ckbUseFilter;
        private System.Windows.Forms.NumericUpDown nudNextLocations;
        private System.Windows.Forms.Label label6;
        #endregion

        public CalcTimeToNextLocationControl()
        {
            this.InitializeComponent();

            // Attached before InitControls runs, so the selections made there fire these handlers
            // and bind the result column controls to the preselected destination layer.
            cmbDestLayer.SelectedIndexChanged += new EventHandler(this.Handle_cmbDestLayer_SelectedIndexChanged);
            cmbLocationLayer.SelectedIndexChanged += new EventHandler(this.Handle_cmbLocationLayer_SelectedIndexChanged);

            // InitControls sets cmbLocationLayer.SelectedIndex to 0, which throws on an empty
            // list, so it runs only when a location layer is known to exist.
            if (ValidateProjectContent())
            {
                this.InitControls();
            }
        }

        #region CalcControlBase Members

        /// <summary>
        /// Eingaben prüfen
        /// </summary>
        /// <returns>false , wenn Eingaben ungueltig</returns>
        public override Boolean ValidateInput()
        {
            if (this.InitializationError)
            {
                GuiMessages.ShowMessage(GuiComponentAccessor.Instance.StringTable.Get("Msg_CalculationNotAvailable"));
                return false;
            }

            // Beyond the initialization check, the result depends solely on the time column
            // control's own validation.
            return resultColumnControl1.ValidateInput();
        }
        /// <summary>
        /// Methode ausführen
        /// </summary>
        internal override void Calculate()
        {
            var locLayer = ((Layer)this.cmbLocationLayer.SelectedItem);
            var destLayer = ((Layer)this.cmbDestLayer.SelectedItem);

            // Paired with EndChangeLayer in the finally block, so the change bracket closes on
            // success, cancellation and errors alike.
            ProjectLayerProvider.BeginChangeLayer(destLayer);

            try
            {
                GuiManager.Instance.MainForm.Cursor = Cursors.WaitCursor;
                // Committed after the calculation, rolled back on general exceptions; on
                // TransactionCancelledException the method returns without rolling back here.
                destLayer.StartTransaction("TA_InsertDistanceToLocation");

                // Both arrays have one slot per requested nearest location (1 to 3). Slot 0 is the
                // user's selected column or a newly inserted one; slots 1 and up are always
                // inserted.
                Column[] resultColumn = new Column[(int)nudNextLocations.Value];
                if (this.resultColumnControl1.SelectedColumn == null)
                {
                    resultColumn[0] = destLayer.InsertColumn(resultColumnControl1.NewColumnName, LayerColumnType.Double, -1, 0);
                    resultColumn[0].DecimalPlaces = 2;
                }
                else
                {
                    resultColumn[0] = this.resultColumnControl1.SelectedColumn;
                }

                Column[] resultIdColumn = new Column[(int)nudNextLocations.Value];
                if (this.resultColumnControl2.SelectedColumn == null)
                {
                    // The ID column is a string column as long as the location layer's ID column,
                    // so the copied IDs fit.
                    resultIdColumn[0] = destLayer.InsertColumn(resultColumnControl2.NewColumnName, LayerColumnType.String, -1, locLayer.IdColumn.Length);
                }
                else
                {
                    resultIdColumn[0] = this.resultColumnControl2.SelectedColumn;
                }

                if (nudNextLocations.Value > 1)
                {
                    // Suffixes start at 2 because of i + 1. Example: Value 3 with new names "Zeit"
                    // and "ID" gives "Zeit", "Zeit (2)", "Zeit (3)" and "ID", "ID (2)", "ID (3)".
                    // The suffixed names come from NewColumnName even when slot 0 reuses an
                    // existing column.
                    for (int i = 1; i < nudNextLocations.Value; i++)
                    {
                        resultColumn[i] = destLayer.InsertColumn(resultColumnControl1.NewColumnName + " (" + (i + 1) + ")", LayerColumnType.Double, -1, 0);
                        resultColumn[i].DecimalPlaces = 2;

                        resultIdColumn[i] = destLayer.InsertColumn(resultColumnControl2.NewColumnName + " (" + (i+1) + ")", LayerColumnType.String, -1, locLayer.IdColumn.Length);
                    }
                }

                // The calculation takes column keys; index i of both key arrays refers to the i-th
                // time column and the i-th ID column.
                var resultColumnKeys = new string[resultColumn.Length];
                for(int i = 0; i < resultColumnKeys.Length; i++)
                {
                    resultColumnKeys[i] = resultColumn[i].Key;
                }

                var resultIdColumnKeys = new string[resultIdColumn.Length];
                for(int i = 0; i < resultIdColumnKeys.Length; i++)
                {
                    resultIdColumnKeys[i] = resultIdColumn[i].Key;
                }

                // Routing vorhanden?
                if (GuiComponentAccessor.Instance.RegioApplication.IsRouterPresent)
                {
                    IRoutingProvider[] routerList = GuiComponentAccessor.Instance.RegioApplication.RouterApi.GetProviders();
                    // The limit comes from numericUpDown1 (0 to 40000, step 10, default 50), which
                    // InitControls hides when no router is present.
                    float maxDistanceKm = (float)this.numericUpDown1.Value;
                    // With no profile selected nothing is calculated, but the transaction is still
                    // committed, so any newly inserted columns remain empty.
                    if (this.cbProfile.SelectedItem != null)
                    {
                        SpeedProfile profile = (SpeedProfile)this.cbProfile.SelectedItem;
                        // The filter text is passed only while the filter checkbox is ticked;
                        // otherwise null is passed.
                        destLayer.CalculateRoutedTimeToNearestLocation(locLayer, resultColumnKeys , profile, resultIdColumnKeys, locLayer.IdColumn.Key, 
                                                                       routerList, maxDistanceKm, true, (ckbUseFilter.Checked ? tbFilterString.Text : null));
                    }
                }           

                destLayer.CommitTransaction();

                // Reached only after a successful commit, so a cancelled or failed run never
                // registers the selection settings.
                if (ckbUseFilter.Checked && _SelectionSettings != null)
                {
                    DialogManager.Instance.AddSelectionSetting(_SelectionSettings);
                }            
            }
            catch (TransactionCancelledException)
            {
                // Returning from the catch still runs the finally block, which ends the layer
                // change and restores the cursor.
                return;
            }
            catch (Exception ex)
            {
                // The exception message is shown before the transaction is rolled back.
                GuiMessages.ShowHint(GuiManager.StringTable.Get("CalculateDistancesError", ex.Message));
                destLayer.RollbackTransaction();
            }
            finally
            {
                ProjectLayerProvider.EndChangeLayer(destLayer);
                GuiManager.Instance.MainForm.Cursor = Cursors.Default;
            }
        }

        #endregion

        /// <summary>
        /// Returns true if and only if a Location layer exists. That layer is itself not a Holding
        /// layer, so the second loop always succeeds once the first finds one. Otherwise it shows
        /// an error label and returns false.
        /// </summary>
        private bool ValidateProjectContent()
        {
            Layer firstLocationLayer = null;
            foreach (Layer layer in SortedProjectLayers)
            {
                if (layer.Type == LayerType.Location)
                {
                    firstLocationLayer = layer;
                    break;
                }
            }

            if (firstLocationLayer != null)
            {
                foreach (Layer layer in SortedProjectLayers)
                {
                    if (layer.Type != LayerType.Holding)
                    {
                        return true;
                    }
                }
            }

            this.ShowErrorLabel(GuiManager.StringTable.Get("frmCalculation_NotEnoughLayersForNeighbourCalcs"));
            return false;
        }

        #region Helper im Konstruktor & Dispose
        /// <summary>
        /// Initialisiert die Controls
        /// </summary>
        private void InitControls()
        {
            _Initializing = true;
            // Only the router part is guarded. Any exception from the router API is swallowed,
            // which leaves the profile list empty so Calculate later computes nothing.
            try
            {
                // Restricts the ID column choice to string columns, matching the string columns
                // Calculate inserts for IDs.
                resultColumnControl2.AllowedColumnTypes = new Collection<LayerColumnType>(new LayerColumnType[] { LayerColumnType.String });

                // Routing vorhanden?
                if (!GuiComponentAccessor.Instance.RegioApplication.IsRouterPresent)
                {
                    numericUpDown1.Visible = false;
                    this.label3.Visible = false;
                    this.label4.Visible = false;
                }

                // Auswahllisten füllen
                this.cbProfile.Items.AddRange(GuiComponentAccessor.Instance.RegioApplication.RouterApi.GetSpeedProfiles());
                // Sorting is switched on after AddRange, so the profiles are ordered before index
                // 0 is chosen as the default.
                this.cbProfile.Sorted = true;
                if (this.cbProfile.Items.Count > 0)
                {
                    this.cbProfile.SelectedIndex = 0;
                }
            }
            catch
            {
                // No Routing Mode
            }

            // Nach Location-Layern suchen...
            foreach (Layer layer in SortedProjectLayers)
            {
                if (layer.Type == LayerType.Location)
                {
                    this.cmbLocationLayer.Items.Add(layer);
                }
            }

            // This selection fires the location-layer handler, which only resets the filter here
            // because _Initializing is true.
            this.cmbLocationLayer.SelectedIndex = 0;

            // InitializationLayer zuerst ausschließen
            if (InitializationLayer == null || cmbLocationLayer.SelectedItem == InitializationLayer)
            {
                // The layer the control was opened for is avoided as the default location source.
                // Example: location layers A and B with InitializationLayer A selects B. With no
                // InitializationLayer, index 1 is chosen too. A single location layer stays
                // selected even if it is the initialization layer.
                if (cmbLocationLayer.Items.Count > 1)
                {
                    cmbLocationLayer.SelectedIndex = 1;
                }
            }
            _SelectedLocationLayer = (Layer)cmbLocationLayer.SelectedItem;

            // Every non-Holding layer is a possible destination, including location layers.
            foreach (Layer layer in SortedProjectLayers)
            {
                if (layer.Type != LayerType.Holding)
                {
                    cmbDestLayer.Items.Add(layer);
                }
            }

            Layer initLayer = InitializationLayer;
            // Preselects the initialization layer as destination when listed, otherwise the first
            // entry. Either way the destination handler fires and binds the result column
            // controls.
            if (initLayer != null && this.cmbDestLayer.Items.Contains(initLayer))
            {
                this.cmbDestLayer.SelectedItem = initLayer;
            }
            else if (cmbDestLayer.Items.Count > 0)
            {
                this.cmbDestLayer.SelectedIndex = 0;
            }

            _Initializing = false;
        }

        private Layer SelectedLocationLayer
        {
            // Reads the combo box directly, so it always reflects the current selection rather
            // than the cached field.
            get { return (Layer)cmbLocationLayer.SelectedItem; }
        }

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        private void Handle_cmbDestLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Both result column controls are bound to the destination layer, because Calculate
            // inserts or reuses their columns there. The ID column's default name is built with
            // DistanceUnitString as a format argument.
            this.resultColumnControl1.SelectedLayer = (Layer)this.cmbDestLayer.SelectedItem;
            this.resultColumnControl1.DefaultNewColumnText = GuiManager.StringTable.Get("frmCalculation_DefNewTimeToLocationColumnName");

            this.resultColumnControl2.SelectedLayer = (Layer)this.cmbDestLayer.SelectedItem;
            this.resultColumnControl2.DefaultNewColumnText = GuiManager.StringTable.Get("frmCalculation_DefNewLocationIDColumnName", DistanceUnitString);
        }

        private void Handle_cmbLocationLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_Initializing)
            {
                // Skipped during InitControls, so re-sorting the destination list happens only on
                // user changes.
                this.SortLayerItems(this.cmbDestLayer);
                _SelectedLocationLayer = (Layer)cmbLocationLayer.SelectedItem;
            }

            // Runs even during initialization. The filter was built against the previous location
            // layer in btnFilter_Click, so its text and settings are discarded.
            tbFilterString.Text = "";
            _SelectionSettings = null;
        }

        private void btnFilter_Click(object sender, EventArgs e)
        {          
            frmSelection dlg = new frmSelection(SelectedLocationLayer);
            dlg.SetSelectionPropertiesInvisible();

            // Existing filter text is parsed back into conditions for the dialog. If
            // AnalysePredicate yields no conditions, the raw text is passed instead.
            if (!String.IsNullOrWhiteSpace(tbFilterString.Text))
            {
                SelectionCondition[] conditions = null;
                bool useAndOperator = true;
                SelectedLocationLayer.AnalysePredicate(tbFilterString.Text, out conditions, out useAndOperator);
                if (conditions != null)
                {
                    dlg.InitializeDialog(conditions, useAndOperator);
                }
                else
                {
                    dlg.InitializeDialog(tbFilterString.Text);
                }
            }

            // Only OK replaces the settings. The read-only text box then shows their
            // ExtendedSelectionText, so the filter text changes only through this dialog.
            if (dlg.ShowDialog(this.ParentForm) == DialogResult.OK)
            {
                _SelectionSettings = dlg.GetSelectionSettings();
                tbFilterString.Text = _SelectionSettings.ExtendedSelectionText;
            }          
            dlg.Dispose();
        }

        private void ckbUseFilter_CheckedChanged(object sender, EventArgs e)
        {
            // Ticking the box makes the read-only text box look editable and enables the dialog
            // button. Unticking greys it out; the text itself is kept.
            if (ckbUseFilter.Checked)
            {
                tbFilterString.BackColor = SystemColors.Window;
                btnFilter.Enabled = true;
            }
            else
            {
                tbFilterString.BackColor = SystemColors.Control;
                btnFilter.Enabled = false;
            }
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Designer setup. nudNextLocations is limited to 1 through 3 with default 1, which bounds
        /// the column arrays in Calculate.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalcTimeToNextLocationControl));
            this.label1 = new System.Windows.Forms.Label();
            this.cmbLocationLayer = new System.Windows.Forms.ComboBox();
            this.cmbDestLayer = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.resultColumnControl1 = new ResultColumnControl();
            this.label3 = new System.Windows.Forms.Label();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.cbProfile = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.resultColumnControl2 = new ResultColumnControl();
            this.btnFilter = new System.Windows.Forms.Button();
            this.tbFilterString = new System.Windows.Forms.TextBox();
            this.ckbUseFilter = new System.Windows.Forms.CheckBox();
            this.nudNextLocations = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudNextLocations)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cmbLocationLayer
            // 
            this.cmbLocationLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLocationLayer.FormattingEnabled = true;
            resources.ApplyResources(this.cmbLocationLayer, "cmbLocationLayer");
            this.cmbLocationLayer.Name = "cmbLocationLayer";
            // 
            // cmbDestLayer
            // 
            this.cmbDestLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDestLayer.FormattingEnabled = true;
            resources.ApplyResources(this.cmbDestLayer, "cmbDestLayer");
            this.cmbDestLayer.Name = "cmbDestLayer";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // resultColumnControl1
            // 
            this.resultColumnControl1.AllowedColumnTypes = null;
            this.resultColumnControl1.DefaultNewColumnText = "";
            resources.ApplyResources(this.resultColumnControl1, "resultColumnControl1");
            this.resultColumnControl1.Name = "resultColumnControl1";
            this.resultColumnControl1.SelectedLayer = null;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.Increment = new decimal(new int[] { 10, 0, 0, 0 });
            resources.ApplyResources(this.numericUpDown1, "numericUpDown1");
            this.numericUpDown1.Maximum = new decimal(new int[] { 40000, 0, 0, 0 });
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Value = new decimal(new int[] { 50, 0, 0, 0 });
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // cbProfile
            // 
            this.cbProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbProfile.FormattingEnabled = true;
            resources.ApplyResources(this.cbProfile, "cbProfile");
            this.cbProfile.Name = "cbProfile";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // resultColumnControl2
            // 
            this.resultColumnControl2.AllowedColumnTypes = null;
            this.resultColumnControl2.DefaultNewColumnText = "";
            resources.ApplyResources(this.resultColumnControl2, "resultColumnControl2");
            this.resultColumnControl2.Name = "resultColumnControl2";
            this.resultColumnControl2.SelectedLayer = null;
            // 
            // btnFilter
            // 
            resources.ApplyResources(this.btnFilter, "btnFilter");
            this.btnFilter.Name = "btnFilter";
            this.btnFilter.UseVisualStyleBackColor = true;
            this.btnFilter.Click += new System.EventHandler(this.btnFilter_Click);
            // 
            // tbFilterString
            // 
            this.tbFilterString.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.tbFilterString, "tbFilterString");
            this.tbFilterString.Name = "tbFilterString";
            this.tbFilterString.ReadOnly = true;
            // 
            // ckbUseFilter
            // 
            resources.ApplyResources(this.ckbUseFilter, "ckbUseFilter");
            this.ckbUseFilter.Name = "ckbUseFilter";
            this.ckbUseFilter.UseVisualStyleBackColor = true;
            this.ckbUseFilter.CheckedChanged += new System.EventHandler(this.ckbUseFilter_CheckedChanged);
            // 
            // nudNextLocations
            // 
            resources.ApplyResources(this.nudNextLocations, "nudNextLocations");
            this.nudNextLocations.Maximum = new decimal(new int[] { 3, 0, 0, 0 });
            this.nudNextLocations.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudNextLocations.Name = "nudNextLocations";
            this.nudNextLocations.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // CalcTimeToNextLocationControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.nudNextLocations);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.btnFilter);
            this.Controls.Add(this.tbFilterString);
            this.Controls.Add(this.ckbUseFilter);
            this.Controls.Add(this.resultColumnControl2);
            this.Controls.Add(this.cbProfile);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.numericUpDown1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.resultColumnControl1);
            this.Controls.Add(this.cmbDestLayer);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cmbLocationLayer);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label4);
            this.Name = "CalcTimeToNextLocationControl";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudNextLocations)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
