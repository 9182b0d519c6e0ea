/*
 * Shows the first-level territory settings stored in the DistrictHandler and writes the user's
 * edits back to it. When the step is shown, ChooseGenerateNewOptions_ShowStep fills the count, the
 * pattern, the balancing list and the naming-layer list. Picking a layer triggers
 * comboBox2_SelectedIndexChanged, which fills the naming-column list for that layer. When the user
 * leaves the step, ChooseGenerateNewOptions_ValidateStep copies every control back into the
 * handler. Errors go to GuiComponentAccessor, and only the validation handler also cancels
 * navigation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui.Wizard;

namespace SymeLor.GeoMarketing.DistrictApi.DistrictWizard
{
    /// <summary>
    /// Wizard step for the first-level territories. It sets the territory count, the naming
    /// pattern, an optional balancing column, and an optional naming layer and column.
    /// </summary>
    internal class ChooseGenerateNewOptions : BaseInteriorStep
    {
        private IContainer components;
        private Label label1;
        private NumericUpDown nudOwnerCount;
        private TextBox tbPattern;
        private Label lbPattern;
        private Label label2;
        private ComboBox comboBox1;
        private ComboBox comboBox2;
        private Label label3;
        private ComboBox cbNameCol;
        private Label lbNameCol;
        private ToolTip toolTip1;

        /// <summary>
        /// The handler holds the settings between visits. ShowStep reads them, ValidateStep writes
        /// them, and the layer-change handler reads the stored naming column.
        /// </summary>
        private DistrictHandler _DistrictHandler;


        /// <summary>
        /// The handler is assigned before InitializeComponent, so it is already set when the event
        /// handlers wired there first run.
        /// </summary>
        public ChooseGenerateNewOptions(DistrictHandler districtHandler)
        {
            _DistrictHandler = districtHandler;

            // This call is required by the Windows Form Designer.
            InitializeComponent();

            InitStrings();
        }

        /// <summary>
        /// components owns toolTip1, so disposing it also disposes the tooltip.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout and texts come from the form's resources through ApplyResources. The designer
        /// values for the count (minimum 1, value 5) are replaced each time ShowStep runs.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ChooseGenerateNewOptions));
            label1 = new Label();
            nudOwnerCount = new NumericUpDown();
            tbPattern = new TextBox();
            lbPattern = new Label();
            label2 = new Label();
            comboBox1 = new ComboBox();
            comboBox2 = new ComboBox();
            label3 = new Label();
            cbNameCol = new ComboBox();
            lbNameCol = new Label();
            toolTip1 = new ToolTip(components);
            ((ISupportInitialize)nudOwnerCount).BeginInit();
            SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(Description, "Description");
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // nudOwnerCount
            // 
            resources.ApplyResources(nudOwnerCount, "nudOwnerCount");
            nudOwnerCount.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            nudOwnerCount.Name = "nudOwnerCount";
            nudOwnerCount.Value = new decimal(new int[] { 5, 0, 0, 0 });
            // 
            // tbPattern
            // 
            resources.ApplyResources(tbPattern, "tbPattern");
            tbPattern.Name = "tbPattern";
            tbPattern.TextChanged += new EventHandler(tbPattern_TextChanged);
            // 
            // lbPattern
            // 
            resources.ApplyResources(lbPattern, "lbPattern");
            lbPattern.Name = "lbPattern";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // comboBox1
            // 
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.FormattingEnabled = true;
            resources.ApplyResources(comboBox1, "comboBox1");
            comboBox1.Name = "comboBox1";
            comboBox1.SelectedIndexChanged += new EventHandler(comboBox1_SelectedIndexChanged);
            // 
            // comboBox2
            // 
            comboBox2.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox2.FormattingEnabled = true;
            resources.ApplyResources(comboBox2, "comboBox2");
            comboBox2.Name = "comboBox2";
            comboBox2.SelectedIndexChanged += new EventHandler(comboBox2_SelectedIndexChanged);
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // cbNameCol
            // 
            cbNameCol.DropDownStyle = ComboBoxStyle.DropDownList;
            cbNameCol.FormattingEnabled = true;
            resources.ApplyResources(cbNameCol, "cbNameCol");
            cbNameCol.Name = "cbNameCol";
            cbNameCol.SelectedIndexChanged += new EventHandler(cbNameCol_SelectedIndexChanged);
            // 
            // lbNameCol
            // 
            resources.ApplyResources(lbNameCol, "lbNameCol");
            lbNameCol.Name = "lbNameCol";
            // 
            // ChooseGenerateNewOptions
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(cbNameCol);
            Controls.Add(comboBox2);
            Controls.Add(comboBox1);
            Controls.Add(tbPattern);
            Controls.Add(nudOwnerCount);
            Controls.Add(lbNameCol);
            Controls.Add(label3);
            Controls.Add(label2);
            Controls.Add(lbPattern);
            Controls.Add(label1);
            Name = "ChooseGenerateNewOptions";
            ShowStep += new ShowStepEventHandler(ChooseGenerateNewOptions_ShowStep);
            ValidateStep += new CancelEventHandler(ChooseGenerateNewOptions_ValidateStep);
            Controls.SetChildIndex(label1, 0);
            Controls.SetChildIndex(lbPattern, 0);
            Controls.SetChildIndex(label2, 0);
            Controls.SetChildIndex(label3, 0);
            Controls.SetChildIndex(lbNameCol, 0);
            Controls.SetChildIndex(Description, 0);
            Controls.SetChildIndex(nudOwnerCount, 0);
            Controls.SetChildIndex(tbPattern, 0);
            Controls.SetChildIndex(comboBox1, 0);
            Controls.SetChildIndex(comboBox2, 0);
            Controls.SetChildIndex(cbNameCol, 0);
            ((ISupportInitialize)nudOwnerCount).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// These run after InitializeComponent, so the localized title and description are set
        /// after the resource texts are applied.
        /// </summary>
        private void InitStrings()
        {
            StepTitle = DistrictManager.StringTable.Get("ChooseGenerateNewOptionsStepTitle");
            StepDescription = DistrictManager.StringTable.Get("ChooseGenerateNewOptionsStepDescription");
        }

        private void ChooseGenerateNewOptions_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                // Both lists are cleared before they are refilled, so showing the step again does
                // not add the entries twice.
                comboBox1.Items.Clear();
                // The count's upper limit is the number of objects in the base layer, so there are
                // never more territories than objects.
                nudOwnerCount.Minimum = 1;
                nudOwnerCount.Maximum = _DistrictHandler.BaseLayer.ObjectCount;
                // Minimum and Maximum are set before Value because NumericUpDown throws on a value
                // outside its range. The stored count is clamped into that range: with 12 objects,
                // a stored 20 shows 12 and a stored 0 shows 1.
                nudOwnerCount.Value = Math.Max(nudOwnerCount.Minimum, Math.Min(nudOwnerCount.Maximum, (decimal)_DistrictHandler.RegionCount));

                tbPattern.Text = _DistrictHandler.OwnerPatternString;

                List<Column> numColumns = _DistrictHandler.GetBaseLayerNumericColumns();
                // Index 0 is a text entry meaning "balance by object count". Validation tells it
                // apart by type rather than by index.
                comboBox1.Items.Add(DistrictManager.StringTable.Get("DistrictWizardGenerateWithObjectCount"));
                // A null column list leaves only the object-count entry.
                if (numColumns != null)
                {
                    comboBox1.Items.AddRange(numColumns.ToArray());
                }

                comboBox2.Items.Clear();
                // Index 0 is the "use pattern" text entry, with point layers after it. Validation
                // maps index 0 to no naming layer.
                comboBox2.Items.Add(DistrictManager.StringTable.Get("DistrictWizardUsePattern"));
                comboBox2.Items.AddRange(_DistrictHandler.GetPointLayers().ToArray());

                // A stored column missing from the current list falls back to index 0, the
                // object-count entry.
                if (_DistrictHandler.OptimizeColumn != null && comboBox1.Items.Contains(_DistrictHandler.OptimizeColumn))
                {
                    comboBox1.SelectedItem = _DistrictHandler.OptimizeColumn;
                }
                else if (comboBox1.Items.Count > 0)
                {
                    comboBox1.SelectedIndex = 0;
                }

                // Selecting a layer raises comboBox2_SelectedIndexChanged, which fills cbNameCol
                // for that layer.
                if (_DistrictHandler.NamingLayer != null && comboBox2.Items.Contains(_DistrictHandler.NamingLayer))
                {
                    comboBox2.SelectedItem = _DistrictHandler.NamingLayer;
                }
                else if (comboBox2.Items.Count > 0)
                {
                    comboBox2.SelectedIndex = 0;
                }
            }
            catch (Exception exc)
            {
                // Unlike validation, a failure here is only reported, and the step still stays
                // shown.
                GuiComponentAccessor.HandleUnexpectedException(this, exc);
            }
        }

        /// <summary>
        /// Writes the control values to the handler. An exception cancels leaving the step.
        /// </summary>
        private void ChooseGenerateNewOptions_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                // The count is already kept within 1 and the object count by the control's Minimum
                // and Maximum.
                _DistrictHandler.RegionCount = (int)nudOwnerCount.Value;
                _DistrictHandler.OwnerPatternString = tbPattern.Text;

                // Only a Column item is stored. The leading text entry, or no selection at all,
                // gives null, which means balancing by object count.
                if (comboBox1.SelectedItem is Column)
                {
                    _DistrictHandler.OptimizeColumn = (Column)comboBox1.SelectedItem;
                }
                else
                {
                    _DistrictHandler.OptimizeColumn = null;
                }

                // The "use pattern" entry clears both the layer and the column, so no column from
                // an earlier layer is kept.
                if (comboBox2.SelectedIndex == 0)
                {
                    _DistrictHandler.NamingLayer = null;
                    _DistrictHandler.NamingColumn = null;
                }
                else
                {
                    _DistrictHandler.NamingLayer = (Layer)comboBox2.SelectedItem;
                    // With a layer that has no columns, nothing is selected and the naming column
                    // is stored as null.
                    _DistrictHandler.NamingColumn = (Column)cbNameCol.SelectedItem;
                }
            }
            catch (Exception exc)
            {
                // Cancel is set before the error is reported, so the wizard stays on this step
                // even if reporting fails.
                e.Cancel = true;
                GuiComponentAccessor.HandleUnexpectedException(this, exc);
            }
        }


        /// <summary>
        /// Repopulates the naming columns for the chosen layer. Index 0 ("use pattern") clears and
        /// disables them.
        /// </summary>
        private void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The tooltip shows the full text of the selection, which may be clipped in the
                // box.
                toolTip1.SetToolTip(comboBox2, comboBox2.Text);

                if (comboBox2.SelectedIndex == 0)
                {
                    lbNameCol.Enabled = false;
                    cbNameCol.Enabled = false;
                    // When the pattern entry is chosen, validation does not read cbNameCol, and
                    // clearing it leaves no columns from an earlier layer in it.
                    cbNameCol.Items.Clear();
                }
                else
                {
                    lbNameCol.Enabled = true;
                    cbNameCol.Enabled = true;
                    cbNameCol.Items.Clear();
                    // The selected item can be cast to Layer here because every entry after index
                    // 0 came from GetPointLayers.
                    cbNameCol.Items.AddRange(_DistrictHandler.GetLayerColumns((Layer)comboBox2.SelectedItem).ToArray());

                    // Reselects the stored naming column if this layer has it. Otherwise it falls
                    // back to the first column.
                    if (_DistrictHandler.NamingColumn != null && cbNameCol.Items.Contains(_DistrictHandler.NamingColumn))
                    {
                        cbNameCol.SelectedItem = _DistrictHandler.NamingColumn;
                    }
                    else if (cbNameCol.Items.Count > 0 )
                    {
                        cbNameCol.SelectedIndex = 0;
                    }

                }
            }
            catch (Exception exc)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, exc);
            }
        }

        /// <summary>
        /// Each of these text handlers copies the control's current text into its tooltip, so long
        /// names stay readable.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            toolTip1.SetToolTip(comboBox1, comboBox1.Text);
        }

        private void cbNameCol_SelectedIndexChanged(object sender, EventArgs e)
        {
            toolTip1.SetToolTip(cbNameCol, cbNameCol.Text);
        }

        private void tbPattern_TextChanged(object sender, EventArgs e)
        {
            toolTip1.SetToolTip(tbPattern, tbPattern.Text);
        }


    }
}
