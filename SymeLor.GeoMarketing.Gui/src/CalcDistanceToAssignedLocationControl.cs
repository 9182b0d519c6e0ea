/*
 * Provides a calculation panel that writes, for each record of a destination layer, the distance
 * to its assigned record in a GIS location layer, pairing records by one key column on each side.
 * The constructor first checks that the project has a GIS layer plus another non-label layer, and
 * only then fills the combo boxes. When the location layer changes, layers move between the two
 * lists, so the chosen location layer is kept out of the destination list. Calculate reads the
 * current selections and runs inside a layer transaction, choosing straight-line or routed
 * distances by checkBox1. The filter text and _SelectionSettings are built on the location layer
 * and are reset whenever it changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using GeoLengthUnit = SymeLor.GeoMarketing.Api.GeoLengthUnit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Api.Routing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    internal class CalcDistanceToAssignedLocationControl : CalcControlBase
    {
        /// <summary>
        /// True while InitControls fills the lists, so the location handler skips its swap of
        /// destination items, which needs a previously chosen location layer.
        /// </summary>
        private bool _Initializing;
        /// <summary>
        /// Holds the location layer chosen before the current change; the location handler puts it
        /// back into the destination list when the user picks another one.
        /// </summary>
        private Layer _SelectedLocationLayer;
        /// <summary>
        /// Selection built by the filter dialog on the location layer; it is registered with
        /// DialogManager after a filtered calculation and cleared when the location layer changes.
        /// </summary>
        private SelectionSettings _SelectionSettings;

        #region Event handlers
        /// <summary>
        /// Handlers are attached before InitControls, so that setting SelectedIndex there also
        /// fills the column lists. If the project lacks suitable layers, InitControls is skipped
        /// and the combo boxes stay empty.
        /// </summary>
        public CalcDistanceToAssignedLocationControl()
        {
            InitializeComponent();

            cmbDestLayer.SelectedIndexChanged += Handle_cmbDestLayer_SelectedIndexChanged;
            cmbLocationLayer.SelectedIndexChanged += Handle_cmbLocationLayer_SelectedIndexChanged;

            if (ValidateProjectContent())
            {
                InitControls();
            }
        }

        /// <summary>
        /// Refuses with a message when InitializationError is set; otherwise the result column
        /// control decides.
        /// </summary>
        public override bool ValidateInput()

        {
            if (InitializationError)
            {
                GuiMessages.ShowMessage(GuiComponentAccessor.Instance.StringTable.Get("Msg_CalculationNotAvailable"));
                return false;
            }
            return resultColumnControl1.ValidateInput();
        }

        /// <summary>
        /// Setting SelectedItem raises the layer handlers, which refill the column lists, so the
        /// loops below search the new layers' columns. A key with no match leaves the first column
        /// selected.
        /// </summary>
        public void SetValues(Layer destLayer, Layer locationLayer, string matchColumnKey,
            string locationMatchColumnKey)
        {
            cmbDestLayer.SelectedItem = destLayer;
            cmbLocationLayer.SelectedItem = locationLayer;

            // Columns are compared by Key; the first match wins.
            for (int i = 0; i < cmbDestLayerColumns.Items.Count; ++i)
            {
                if (((Column) cmbDestLayerColumns.Items[i]).Key == matchColumnKey)
                {
                    cmbDestLayerColumns.SelectedIndex = i;
                    break;
                }
            }

            for (int i = 0; i < cmbLocationLayerColumns.Items.Count; ++i)
            {
                if (((Column)cmbLocationLayerColumns.Items[i]).Key == locationMatchColumnKey)
                {
                    cmbLocationLayerColumns.SelectedIndex = i;
                    break;
                }
            }
        }
        #endregion

        #region Implementation
        /// <summary>
        /// BeginChangeLayer is paired with EndChangeLayer in the finally block, so it is released
        /// on every path, including the cancellation return.
        /// </summary>
        internal override void Calculate()
        {
            Layer locationLayer = (Layer) cmbLocationLayer.SelectedItem;
            Layer destLayer = (Layer) cmbDestLayer.SelectedItem;
            Column locationLayerColumn = (Column)cmbLocationLayerColumns.SelectedItem;
            Column destLayerColumn = (Column)cmbDestLayerColumns.SelectedItem;
            ProjectLayerProvider.BeginChangeLayer(destLayer);

            try
            {
                GuiManager.Instance.MainForm.Cursor = Cursors.WaitCursor;
                // Column inserts and value writes happen inside this transaction; the finally
                // block commits it on every path.
                destLayer.StartTransaction("TA_InsertDistanceToLocation");
                Column resultColumn = null;
                // Without an existing column, a new Double column is inserted under the user's
                // name and shown with two decimal places.
                if (resultColumnControl1.SelectedColumn == null)
                {
                    resultColumn = destLayer.InsertColumn(resultColumnControl1.NewColumnName, LayerColumnType.Double, -1, 0);
                    resultColumn.DecimalPlaces = 2;
                }
                else
                {
                    resultColumn = resultColumnControl1.SelectedColumn;
                }

                // checkBox1 chooses routed distances over straight-line ones.
                if (checkBox1.Checked)
                {
                    if (GuiComponentAccessor.Instance.RegioApplication.IsRouterPresent)
                    {
                        // All available providers are handed to the layer call.
                        IRoutingProvider[] providers = GuiComponentAccessor.Instance.RegioApplication.RouterApi.GetProviders();
                        
                        // The search limit is entered in the display distance unit and converted
                        // to kilometres, the router's unit. With display unit kilometres, the
                        // default of 50 stays 50.
                        float maxSearchDistance = (float) ApiTools.ConvertDistanceUnits((double)numericUpDown1.Value,
                            GuiManager.RegioApplication.Settings.DistanceDisplayUnits, GeoLengthUnit.Kilometer);
                        // The filter text is sent only when ckbUseFilter is checked; null means no
                        // filter. Results are written in the display distance unit.
                        destLayer.CalculateRoutedDistanceToAssignedLocation(locationLayer, destLayerColumn.Key, locationLayerColumn.Key, resultColumn.Key, GuiManager.RegioApplication.Settings.DistanceDisplayUnits, providers, maxSearchDistance, ckbUseFilter.Checked ? tbFilterString.Text : null);
                    }
                }
                else
                {
                    // Straight-line variant, with the same key columns, result column, display
                    // unit and filter rule as the routed call.
                    destLayer.CalculateDistanceToAssignedLocation(locationLayer, destLayerColumn.Key, locationLayerColumn.Key, resultColumn.Key, GuiManager.RegioApplication.Settings.DistanceDisplayUnits, ckbUseFilter.Checked ? tbFilterString.Text : null);
                }
                // The dialog's selection is registered only if the filter was used for this run.
                if (ckbUseFilter.Checked && _SelectionSettings != null)
                {
                    DialogManager.Instance.AddSelectionSetting(_SelectionSettings);
                }
            }
            catch (TransactionCancelledException)
            {
                // A cancelled transaction ends without a message; the finally block still runs.
                return;
            }
            catch (Exception ex)
            {
                // Other errors are shown as a hint carrying the exception message, and the
                // transaction's changes are rolled back.
                GuiMessages.ShowHint(GuiManager.StringTable.Get("CalculateDistancesError", ex.Message));
                destLayer.RollbackTransaction();
            }
            finally
            {
                // Runs after success, cancellation and error alike, then the layer is released and
                // the cursor is restored.
                destLayer.CommitTransaction();
                ProjectLayerProvider.EndChangeLayer(destLayer);
                GuiManager.Instance.MainForm.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Needs one GIS layer as the location layer and some other non-label layer as the
        /// destination. Example: one GIS layer with only label layers fails; adding a second GIS
        /// layer passes, since any non-label layer other than the first GIS layer counts.
        /// </summary>
        private bool ValidateProjectContent()
        {
            Layer locationLayer = null;
            foreach (Layer l in CalcControlBase.SortedProjectLayers)
            {
                if (l.Type == LayerType.Gis)
                {
                    locationLayer = l;
                    break;
                }
            }
            if (locationLayer != null)
            {
                foreach (Layer l in CalcControlBase.SortedProjectLayers)
                {
                    if (l.Type != LayerType.Label && !l.Equals(locationLayer))
                        return true;
                }
            }
            ShowErrorLabel(GuiManager.StringTable.Get("frmCalculation_NotEnoughLayersForDistanceCalcs"));
            return false;
        }

        /// <summary>
        /// Fills both layer lists and sets up the router controls. Index 0 of the location list is
        /// valid because ValidateProjectContent found a GIS layer.
        /// </summary>
        private void InitControls()
        {
            _Initializing = true;

            try
            {
                // Router controls are hidden when there is no router or no provider; an exception
                // while checking is swallowed by the empty catch and leaves the controls as they
                // were.
                if (GuiComponentAccessor.Instance.RegioApplication.IsRouterPresent ==
                    false || GuiComponentAccessor.Instance.RegioApplication.RouterApi.GetProviders().Length == 0)
                {
                    checkBox1.Visible = false;
                    numericUpDown1.Visible = false;
                    label5.Visible = false;
                    label6.Visible = false;
                }
                label6.Text = GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
            }

            catch { };

            // Called directly so the distance box and its labels start enabled or disabled to
            // match checkBox1.
            checkBox1_CheckedChanged(this, null);


            foreach (Layer l in CalcControlBase.SortedProjectLayers)
            {
                if (l.Type == LayerType.Gis)
                    cmbLocationLayer.Items.Add(l);
            }
            // Raises the location handler; with _Initializing set, it only loads this layer's
            // columns and clears the filter.
            cmbLocationLayer.SelectedIndex = 0;
            // Remembered so the first user change can return this layer to the destination list.
            _SelectedLocationLayer = (Layer)cmbLocationLayer.SelectedItem;

            // Destination candidates are all non-label layers except the chosen location layer, so
            // other GIS layers appear too.
            foreach (Layer l in CalcControlBase.SortedProjectLayers)
            {
                if (l.Type != LayerType.Label && !l.Equals(SelectedLocationLayer))
                    cmbDestLayer.Items.Add(l);
            }
            // The layer the control was opened for is preferred if it is a valid destination;
            // otherwise the first entry is taken. Either assignment raises the destination
            // handler.
            Layer preferredLayer = InitializationLayer;
            if (preferredLayer != null && cmbDestLayer.Items.Contains(preferredLayer))
                cmbDestLayer.SelectedItem = preferredLayer;
            else if (cmbDestLayer.Items.Count > 0)
                cmbDestLayer.SelectedIndex = 0;

            _Initializing = false;
        }

        /// <summary>
        /// Reads the combo box directly, whereas _SelectedLocationLayer still holds the previous
        /// choice during a change.
        /// </summary>
        private Layer SelectedLocationLayer
        {
            get
            {
                return (Layer)cmbLocationLayer.SelectedItem;
            }
        }


        /// <summary>
        /// Points the result column control at the new layer, loads the layer and lists its columns
        /// as match candidates, selecting the first.
        /// </summary>
        private void Handle_cmbDestLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Mono raises this with no selection when the location handler removes the chosen layer
            if (cmbDestLayer.SelectedItem == null)
                return;
            resultColumnControl1.SelectedLayer = (Layer)cmbDestLayer.SelectedItem;
            resultColumnControl1.DefaultNewColumnText =
                GuiManager.StringTable.Get("frmCalculation_DefNewDistanceToAssignedLocationColumnName",
                                           DistanceUnitString);
            Layer selectedLayer = (Layer)cmbDestLayer.SelectedItem;
            // Columns is read only after ProjectLayerProvider.Load has run for this layer.
            ProjectLayerProvider.Load(selectedLayer);
            cmbDestLayerColumns.Items.Clear();
            foreach (Column col in selectedLayer.Columns)
            {
                cmbDestLayerColumns.Items.Add(col);
            }
            if (cmbDestLayerColumns.Items.Count > 0)
                cmbDestLayerColumns.SelectedIndex = 0;
        }

        /// <summary>
        /// Swaps layers between the lists: the new location layer leaves the destination list, the
        /// previous one returns, and the list is re-sorted. Example: with location A and
        /// destinations B and C, picking B leaves destinations A and C. If the removed layer was
        /// the selected destination, index 0 is selected.
        /// </summary>
        private void Handle_cmbLocationLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_Initializing)
            {
                cmbDestLayer.Items.Remove(cmbLocationLayer.SelectedItem);
                cmbDestLayer.Items.Add(_SelectedLocationLayer);
                SortLayerItems(cmbDestLayer);
                _SelectedLocationLayer = (Layer)cmbLocationLayer.SelectedItem;
                if (cmbDestLayer.SelectedItem == null)
                {
                    cmbDestLayer.SelectedIndex = 0;
                }
            }
            Layer selectedLayer = (Layer)cmbLocationLayer.SelectedItem;
            ProjectLayerProvider.Load(selectedLayer);
            cmbLocationLayerColumns.Items.Clear();
            foreach (Column col in selectedLayer.Columns)
            {
                cmbLocationLayerColumns.Items.Add(col);
            }
            if (cmbLocationLayerColumns.Items.Count > 0)
                cmbLocationLayerColumns.SelectedIndex = 0;
            // The filter belongs to the old location layer, so its text and settings are cleared.
            tbFilterString.Text = "";
            _SelectionSettings = null;
        }

        /// <summary>
        /// The search distance and its labels are enabled only while routed distances are chosen.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox1.Checked)
            {
                label5.Enabled = true;
                label6.Enabled = true;
                numericUpDown1.Enabled = true;
            }
            else
            {
                label5.Enabled = false;
                label6.Enabled = false;
                numericUpDown1.Enabled = false;
            }
        }
        /// <summary>
        /// Opens the selection dialog on the location layer. Existing filter text is first parsed
        /// into conditions by the layer; if that yields none, the raw text is passed to the dialog
        /// instead. On OK, the settings are stored and their extended text is shown.
        /// </summary>
        private void btnFilter_Click(object sender, EventArgs e)
        {
            frmSelection Dlg = new frmSelection(SelectedLocationLayer);
            Dlg.SetSelectionPropertiesInvisible();
            if (!string.IsNullOrWhiteSpace(tbFilterString.Text))
            {
                SelectionCondition[] predConditions=null;bool simplifyable=true;
                SelectedLocationLayer.AnalysePredicate(tbFilterString.Text, out predConditions, out simplifyable);
                if (predConditions!=null)
                {//we are able to parse the predicate
                    Dlg.InitializeDialog(predConditions, simplifyable);
                }
                else
                {//well, not quite, use the old method..
                    Dlg.InitializeDialog(tbFilterString.Text);
                }
                
            }
            if (Dlg.ShowDialog(ParentForm) == DialogResult.OK)
            {
                _SelectionSettings = Dlg.GetSelectionSettings();
                tbFilterString.Text = _SelectionSettings.ExtendedSelectionText;
            }
            // Disposed after either dialog result.
            Dlg.Dispose();
        }
        /// <summary>
        /// tbFilterString is read-only, so its background only signals whether the filter is
        /// active; the filter button follows the checkbox.
        /// </summary>
        private void ckbUseFilter_CheckedChanged(object sender, EventArgs e)
        {
            if (ckbUseFilter.Checked)
            {
                tbFilterString.BackColor = System.Drawing.SystemColors.Window;
                btnFilter.Enabled = true;
            }
            else
            {
                tbFilterString.BackColor = System.Drawing.SystemColors.Control;
                btnFilter.Enabled = false;
            }

        }
        #endregion

        #region Component Designer generated code
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The distance box steps by 10, with a maximum of 40000 and a default of 50, in the
        /// display distance unit.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalcDistanceToAssignedLocationControl));
            this.cmbDestLayer = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbLocationLayer = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cmbDestLayerColumns = new System.Windows.Forms.ComboBox();
            this.cmbLocationLayerColumns = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.resultColumnControl1 = new ResultColumnControl();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.btnFilter = new System.Windows.Forms.Button();
            this.tbFilterString = new System.Windows.Forms.TextBox();
            this.ckbUseFilter = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            this.SuspendLayout();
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
            // cmbLocationLayer
            // 
            this.cmbLocationLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLocationLayer.FormattingEnabled = true;
            resources.ApplyResources(this.cmbLocationLayer, "cmbLocationLayer");
            this.cmbLocationLayer.Name = "cmbLocationLayer";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmbDestLayerColumns);
            this.groupBox1.Controls.Add(this.cmbLocationLayerColumns);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // cmbDestLayerColumns
            // 
            this.cmbDestLayerColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDestLayerColumns.FormattingEnabled = true;
            resources.ApplyResources(this.cmbDestLayerColumns, "cmbDestLayerColumns");
            this.cmbDestLayerColumns.Name = "cmbDestLayerColumns";
            // 
            // cmbLocationLayerColumns
            // 
            this.cmbLocationLayerColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLocationLayerColumns.FormattingEnabled = true;
            resources.ApplyResources(this.cmbLocationLayerColumns, "cmbLocationLayerColumns");
            this.cmbLocationLayerColumns.Name = "cmbLocationLayerColumns";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // resultColumnControl1
            // 
            this.resultColumnControl1.AllowedColumnTypes = null;
            this.resultColumnControl1.DefaultNewColumnText = "";
            resources.ApplyResources(this.resultColumnControl1, "resultColumnControl1");
            this.resultColumnControl1.Name = "resultColumnControl1";
            this.resultColumnControl1.SelectedLayer = null;
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.Increment = new decimal(new int[] { 10, 0, 0, 0 });
            resources.ApplyResources(this.numericUpDown1, "numericUpDown1");
            this.numericUpDown1.Maximum = new decimal(new int[] { 40000, 0, 0, 0 });
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Value = new decimal(new int[] { 50, 0, 0, 0 });
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // checkBox1
            // 
            resources.ApplyResources(this.checkBox1, "checkBox1");
            this.checkBox1.Name = "checkBox1";
            this.toolTip1.SetToolTip(this.checkBox1, resources.GetString("checkBox1.ToolTip"));
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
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
            // CalcDistanceToAssignedLocationControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnFilter);
            this.Controls.Add(this.tbFilterString);
            this.Controls.Add(this.numericUpDown1);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.resultColumnControl1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.cmbDestLayer);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cmbLocationLayer);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ckbUseFilter);
            this.Name = "CalcDistanceToAssignedLocationControl";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ComboBox cmbDestLayer;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbLocationLayer;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cmbLocationLayerColumns;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cmbDestLayerColumns;
        private ResultColumnControl resultColumnControl1;
        /// <summary>
        /// Search limit for routed distances, in display units; Calculate converts it to
        /// kilometres.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDown1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button btnFilter;
        /// <summary>
        /// Shows the dialog's filter text; being read-only, it changes only through btnFilter or a
        /// change of location layer.
        /// </summary>
        private System.Windows.Forms.TextBox tbFilterString;
        private System.Windows.Forms.CheckBox ckbUseFilter;
        #endregion
    }
}
