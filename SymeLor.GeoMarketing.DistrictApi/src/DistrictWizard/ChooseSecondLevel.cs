/*
 * A wizard step that lets the user choose whether a second level of regions is created, and with
 * which settings. On ShowStep it loads the current values from the shared DistrictHandler into the
 * controls. On ValidateStep it writes them back, and it cancels the step if anything throws. Both
 * radio buttons share one handler, which enables the options panel only while radioButton1 is
 * checked. Choosing an entry in comboBox2 refills the naming-column list. Entry 0 of comboBox1 and
 * of comboBox2 is a localized placeholder that is stored as null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui.Wizard;

namespace SymeLor.GeoMarketing.DistrictApi.DistrictWizard
{
    internal class ChooseSecondLevel : BaseInteriorStep
    {
        private IContainer components;
        private RadioButton radioButton2;
        private RadioButton radioButton1;
        private Label label1;
        private NumericUpDown numericUpDown1;
        private ComboBox comboBox1;
        private Label label2;
        private Panel panel1;
        private TextBox tbPattern;
        private Label lbPattern;
        private ComboBox comboBox2;
        private Label label3;
        private ComboBox cbNameCol;
        private Label lbNameCol;
        private ToolTip toolTip1;

        /// <summary>
        /// The settings object this step reads on ShowStep and writes on ValidateStep. It is
        /// supplied by the constructor.
        /// </summary>
        private DistrictHandler _DistrictHandler;


        public ChooseSecondLevel(DistrictHandler districtHandler)
        {
            _DistrictHandler = districtHandler;

            // This call is required by the Windows Form Designer.
            InitializeComponent();

            // The step title and description come from DistrictManager.StringTable rather than
            // from the resource file.
            InitStrings();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ChooseSecondLevel));
            radioButton2 = new RadioButton();
            radioButton1 = new RadioButton();
            label1 = new Label();
            numericUpDown1 = new NumericUpDown();
            comboBox1 = new ComboBox();
            label2 = new Label();
            panel1 = new Panel();
            tbPattern = new TextBox();
            cbNameCol = new ComboBox();
            lbNameCol = new Label();
            comboBox2 = new ComboBox();
            label3 = new Label();
            lbPattern = new Label();
            toolTip1 = new ToolTip(components);
            ((ISupportInitialize)numericUpDown1).BeginInit();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(Description, "Description");
            // 
            // radioButton2
            // 
            resources.ApplyResources(radioButton2, "radioButton2");
            radioButton2.Checked = true;
            radioButton2.Name = "radioButton2";
            radioButton2.TabStop = true;
            radioButton2.UseVisualStyleBackColor = true;
            radioButton2.CheckedChanged += new EventHandler(radioButton1_CheckedChanged);
            // 
            // radioButton1
            // 
            resources.ApplyResources(radioButton1, "radioButton1");
            radioButton1.Name = "radioButton1";
            radioButton1.UseVisualStyleBackColor = true;
            radioButton1.CheckedChanged += new EventHandler(radioButton1_CheckedChanged);
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // numericUpDown1
            // 
            resources.ApplyResources(numericUpDown1, "numericUpDown1");
            numericUpDown1.Name = "numericUpDown1";
            // 
            // comboBox1
            // 
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.FormattingEnabled = true;
            resources.ApplyResources(comboBox1, "comboBox1");
            comboBox1.Name = "comboBox1";
            comboBox1.SelectedIndexChanged += new EventHandler(comboBox1_SelectedIndexChanged);
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // panel1
            // 
            panel1.Controls.Add(tbPattern);
            panel1.Controls.Add(cbNameCol);
            panel1.Controls.Add(lbNameCol);
            panel1.Controls.Add(comboBox2);
            panel1.Controls.Add(label3);
            panel1.Controls.Add(lbPattern);
            panel1.Controls.Add(comboBox1);
            panel1.Controls.Add(label2);
            panel1.Controls.Add(numericUpDown1);
            panel1.Controls.Add(label1);
            resources.ApplyResources(panel1, "panel1");
            panel1.Name = "panel1";
            // 
            // tbPattern
            // 
            resources.ApplyResources(tbPattern, "tbPattern");
            tbPattern.Name = "tbPattern";
            tbPattern.TextChanged += new EventHandler(tbPattern_TextChanged);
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
            // lbPattern
            // 
            resources.ApplyResources(lbPattern, "lbPattern");
            lbPattern.Name = "lbPattern";
            // 
            // ChooseSecondLevel
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(panel1);
            Controls.Add(radioButton2);
            Controls.Add(radioButton1);
            Name = "ChooseSecondLevel";
            ShowStep += new ShowStepEventHandler(ChooseSecondLevel_ShowStep);
            ValidateStep += new CancelEventHandler(ChooseSecondLevel_ValidateStep);
            Controls.SetChildIndex(Description, 0);
            Controls.SetChildIndex(radioButton1, 0);
            Controls.SetChildIndex(radioButton2, 0);
            Controls.SetChildIndex(panel1, 0);
            ((ISupportInitialize)numericUpDown1).EndInit();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        private void InitStrings()
        {
            StepTitle = DistrictManager.StringTable.Get("ChooseSecondLevelStepTitle");
            StepDescription = DistrictManager.StringTable.Get("ChooseSecondLevelStepDescription");
        }

        /// <summary>
        /// Both radio buttons raise this handler, so one change fires it twice. The result depends
        /// only on radioButton1.Checked, so the order of the two calls does not matter.
        /// </summary>
        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (radioButton1.Checked)
                {
                    panel1.Enabled = true;
                }
                else
                {
                    panel1.Enabled = false;
                }
            }
            catch (Exception exc)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, exc);
            }
        }

        private void ChooseSecondLevel_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                // Setting radioButton1 raises CheckedChanged, which brings panel1's enabled state
                // in line with the stored flag.
                radioButton1.Checked = _DistrictHandler.CreateSecondLevel;
                radioButton2.Checked = !_DistrictHandler.CreateSecondLevel;
                tbPattern.Text = _DistrictHandler.SecondLevelRegionPatternString;

                numericUpDown1.Minimum = 1;
                // Value must stay within Minimum..Maximum, so the stored count is clamped first.
                // For example, with a maximum of 5, a stored 0 becomes 1 and a stored 9 becomes 5.
                numericUpDown1.Maximum = _DistrictHandler.GetMaxSecondLevel();

                int regionCount = _DistrictHandler.SecondLevelRegionCount;
                regionCount = Math.Max(regionCount, (int)numericUpDown1.Minimum);
                regionCount = Math.Min(regionCount, (int)numericUpDown1.Maximum);
                numericUpDown1.Value = regionCount;

                // col combobox
                comboBox1.Items.Clear();
                // Index 0 is a text entry rather than a Column. ValidateStep turns it into a null
                // optimize column.
                comboBox1.Items.Add(DistrictManager.StringTable.Get("EqualNumberOfRegions"));
                comboBox1.Items.AddRange(_DistrictHandler.GetBaseLayerNumericColumns().ToArray());

                // layer/col comboboxes
                comboBox2.Items.Clear();
                // Index 0 means "use the pattern" and is stored as a null naming layer and column.
                // The entries after it are point layers.
                comboBox2.Items.Add(DistrictManager.StringTable.Get("DistrictWizardUsePattern"));
                comboBox2.Items.AddRange(_DistrictHandler.GetPointLayers().ToArray());

                // The earlier choice is restored only if it is still in the list. Otherwise the
                // placeholder is selected.
                if (_DistrictHandler.SecondLevelOptimizeColumn != null && comboBox1.Items.Contains(_DistrictHandler.SecondLevelOptimizeColumn))
                {
                    comboBox1.SelectedItem = _DistrictHandler.SecondLevelOptimizeColumn;
                }
                else
                {
                    comboBox1.SelectedIndex = 0;
                }

                // Setting the selection raises comboBox2_SelectedIndexChanged, which fills
                // cbNameCol for the chosen layer.
                if (_DistrictHandler.SecondLevelNamingLayer != null && comboBox2.Items.Contains(_DistrictHandler.SecondLevelNamingLayer))
                {
                    comboBox2.SelectedItem = _DistrictHandler.SecondLevelNamingLayer;
                }
                else if (comboBox2.Items.Count > 0)
                {
                    comboBox2.SelectedIndex = 0;
                }
            }
            catch (Exception exc)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, exc);
            }
        }

        private void ChooseSecondLevel_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                if (radioButton1.Checked)
                {
                    _DistrictHandler.CreateSecondLevel = true;
                    // The region count is saved in both branches, so the next ShowStep shows the
                    // last value entered.
                    _DistrictHandler.SecondLevelRegionCount = (int)numericUpDown1.Value;
                    _DistrictHandler.SecondLevelRegionPatternString = tbPattern.Text;

                    // The placeholder at index 0 has no Column behind it and is stored as null.
                    // The cast below is valid only for later entries.
                    if (comboBox1.SelectedIndex == 0)
                    {
                        _DistrictHandler.SecondLevelOptimizeColumn = null;
                    }
                    else
                    {
                        _DistrictHandler.SecondLevelOptimizeColumn = (Column)comboBox1.SelectedItem;
                    }
                }
                else
                {
                    _DistrictHandler.CreateSecondLevel = false;
                    _DistrictHandler.SecondLevelRegionCount = (int)numericUpDown1.Value;
                }

                // The naming layer and column are written whatever the radio state, because
                // comboBox2 lives inside panel1 and keeps its selection while the panel is
                // disabled.
                if (comboBox2.SelectedIndex == 0)
                {
                    _DistrictHandler.SecondLevelNamingLayer = null;
                    _DistrictHandler.SecondLevelNamingColumn = null;
                }
                else
                {
                    _DistrictHandler.SecondLevelNamingLayer = (Layer)comboBox2.SelectedItem;
                    // If the chosen layer has no columns, nothing is selected in cbNameCol and
                    // null is stored.
                    _DistrictHandler.SecondLevelNamingColumn = (Column)cbNameCol.SelectedItem;
                }
            }
            catch (Exception exc)
            {
                // Cancelling keeps the wizard on this step after the error is reported.
                e.Cancel = true;
                GuiComponentAccessor.HandleUnexpectedException(this, exc);
            }
        }


        /// <summary>
        /// Index 0 disables and empties the naming-column list. Any other entry refills the list
        /// from that layer and prefers the stored naming column, falling back to the first column.
        /// </summary>
        private void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            try { 
                toolTip1.SetToolTip(comboBox2, comboBox2.Text);
                if (comboBox2.SelectedIndex == 0)
                {
                    lbNameCol.Enabled = false;
                    cbNameCol.Enabled = false;
                    cbNameCol.Items.Clear();
                }
                else
                {
                    lbNameCol.Enabled = true;
                    cbNameCol.Enabled = true;
                    cbNameCol.Items.Clear();
                    cbNameCol.Items.AddRange(_DistrictHandler.GetLayerColumns((Layer)comboBox2.SelectedItem).ToArray());

                    if (_DistrictHandler.SecondLevelNamingColumn != null && cbNameCol.Items.Contains(_DistrictHandler.SecondLevelNamingColumn))
                    {
                        cbNameCol.SelectedItem = _DistrictHandler.SecondLevelNamingColumn;
                    }
                    else if (cbNameCol.Items.Count > 0)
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
        /// The tooltip repeats the selected text so a long entry can be read in full. The other
        /// tooltip handlers below do the same for their controls.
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
