/*
 * A modal dialog for editing district-suggestion preferences that keeps no separate state: each
 * public property reads or writes a control directly. Colors live in panel back colors, dimming in
 * a trackbar, tolerances in two numeric boxes, flags in check boxes, and column keys in the Column
 * item selected in each combo box. The constructor builds the controls, fills the base-layer and
 * owner-layer column lists, and then sets the threshold labels. Clicking a color panel opens a
 * color dialog. Changing the first tolerance raises the second's minimum, and changing either
 * tolerance rewrites the labels.
 */
#region

using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;

#endregion

namespace SymeLor.GeoMarketing.DistrictApi
{
    /// <summary>
    ///   This class holds all settings regarding district suggestions.
    /// </summary>
    internal class frmSuggestionPreferences : DefaultModalFormBase
    {
        /// <summary>
        ///   Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private Button btnCancel;
        private Button btnOk;

        /// <summary>
        /// Each panel's BackColor is the stored value for one color property, and every panel's
        /// Click is wired to pnl_Click.
        /// </summary>
        private Panel pnlVeryHigh;
        private Label label1;
        private Panel pnlHigh;
        private Label label2;
        private Panel pnlOkay;
        private Label label3;
        private Panel pnlLow;
        private Label label4;
        private Panel pnlVeryLow;
        private Label label5;
        private Label label6;
        private ComboBox cbBaseLayerColumn;
        private Label label8;
        private ComboBox cbOwnerLayerColumn;
        private Label label9;
        private Panel pnlMark;
        private Label label11;
        private Label label12;
        private Label label15;
        private Label label16;
        private CheckBox ckbKeepZoom;
        private TrackBar tbDimm;
        private Label label10;
        private Label label14;
        private Label label17;
        private CheckBox checkBox1;

        /// <summary>
        ///   The layer currently selected as the base layer.
        /// </summary>
        private Layer _BaseLayer;

        /// <summary>
        /// The designer gives nudTolerance1 a range of 0 to 1000 with 10 as default, and
        /// nudTolerance2 a range of 10 to 1000 with 25 as default; nudTolerance1_ValueChanged then
        /// keeps nudTolerance2.Minimum equal to nudTolerance1's value.
        /// </summary>
        private NumericUpDown nudTolerance1;
        private NumericUpDown nudTolerance2;
        private ToolTip toolTip1;

        /// <summary>
        ///   Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///   Required method for Designer support - do not modify
        ///   the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSuggestionPreferences));
            btnCancel = new System.Windows.Forms.Button();
            btnOk = new System.Windows.Forms.Button();
            pnlVeryHigh = new System.Windows.Forms.Panel();
            label1 = new System.Windows.Forms.Label();
            pnlHigh = new System.Windows.Forms.Panel();
            label2 = new System.Windows.Forms.Label();
            pnlOkay = new System.Windows.Forms.Panel();
            label3 = new System.Windows.Forms.Label();
            pnlLow = new System.Windows.Forms.Panel();
            label4 = new System.Windows.Forms.Label();
            pnlVeryLow = new System.Windows.Forms.Panel();
            label5 = new System.Windows.Forms.Label();
            label6 = new System.Windows.Forms.Label();
            cbBaseLayerColumn = new System.Windows.Forms.ComboBox();
            label8 = new System.Windows.Forms.Label();
            cbOwnerLayerColumn = new System.Windows.Forms.ComboBox();
            label9 = new System.Windows.Forms.Label();
            pnlMark = new System.Windows.Forms.Panel();
            label11 = new System.Windows.Forms.Label();
            label12 = new System.Windows.Forms.Label();
            nudTolerance1 = new System.Windows.Forms.NumericUpDown();
            nudTolerance2 = new System.Windows.Forms.NumericUpDown();
            label15 = new System.Windows.Forms.Label();
            label16 = new System.Windows.Forms.Label();
            ckbKeepZoom = new System.Windows.Forms.CheckBox();
            tbDimm = new System.Windows.Forms.TrackBar();
            label10 = new System.Windows.Forms.Label();
            label14 = new System.Windows.Forms.Label();
            label17 = new System.Windows.Forms.Label();
            checkBox1 = new System.Windows.Forms.CheckBox();
            toolTip1 = new System.Windows.Forms.ToolTip(components);
            ((System.ComponentModel.ISupportInitialize)(nudTolerance1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(nudTolerance2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(tbDimm)).BeginInit();
            this.SuspendLayout();
            //
            // btnCancel
            //
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            //
            // btnOk
            //
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            //
            // pnlVeryHigh
            //
            this.pnlVeryHigh.BackColor = System.Drawing.Color.Blue;
            this.pnlVeryHigh.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.pnlVeryHigh, "pnlVeryHigh");
            this.pnlVeryHigh.Name = "pnlVeryHigh";
            this.pnlVeryHigh.Click += new System.EventHandler(this.pnl_Click);
            //
            // label1
            //
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            //
            // pnlHigh
            //
            this.pnlHigh.BackColor = System.Drawing.Color.LightSkyBlue;
            this.pnlHigh.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.pnlHigh, "pnlHigh");
            this.pnlHigh.Name = "pnlHigh";
            this.pnlHigh.Click += new System.EventHandler(this.pnl_Click);
            //
            // label2
            //
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            //
            // pnlOkay
            //
            this.pnlOkay.BackColor = System.Drawing.Color.Green;
            this.pnlOkay.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.pnlOkay, "pnlOkay");
            this.pnlOkay.Name = "pnlOkay";
            this.pnlOkay.Click += new System.EventHandler(this.pnl_Click);
            //
            // label3
            //
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            //
            // pnlLow
            //
            this.pnlLow.BackColor = System.Drawing.Color.Tomato;
            this.pnlLow.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.pnlLow, "pnlLow");
            this.pnlLow.Name = "pnlLow";
            this.pnlLow.Click += new System.EventHandler(this.pnl_Click);
            //
            // label4
            //
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            //
            // pnlVeryLow
            //
            this.pnlVeryLow.BackColor = System.Drawing.Color.Red;
            this.pnlVeryLow.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.pnlVeryLow, "pnlVeryLow");
            this.pnlVeryLow.Name = "pnlVeryLow";
            this.pnlVeryLow.Click += new System.EventHandler(this.pnl_Click);
            //
            // label5
            //
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            //
            // label6
            //
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            //
            // cbBaseLayerColumn
            //
            this.cbBaseLayerColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbBaseLayerColumn.FormattingEnabled = true;
            resources.ApplyResources(this.cbBaseLayerColumn, "cbBaseLayerColumn");
            this.cbBaseLayerColumn.Name = "cbBaseLayerColumn";
            this.cbBaseLayerColumn.SelectedIndexChanged += new System.EventHandler(this.cbBaseLayerColumn_SelectedIndexChanged);
            //
            // label8
            //
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            //
            // cbOwnerLayerColumn
            //
            this.cbOwnerLayerColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbOwnerLayerColumn.FormattingEnabled = true;
            resources.ApplyResources(this.cbOwnerLayerColumn, "cbOwnerLayerColumn");
            this.cbOwnerLayerColumn.Name = "cbOwnerLayerColumn";
            this.cbOwnerLayerColumn.SelectedIndexChanged += new System.EventHandler(this.cbOwnerLayerColumn_SelectedIndexChanged);
            //
            // label9
            //
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            //
            // pnlMark
            //
            this.pnlMark.BackColor = System.Drawing.Color.Yellow;
            this.pnlMark.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.pnlMark, "pnlMark");
            this.pnlMark.Name = "pnlMark";
            this.pnlMark.Click += new System.EventHandler(this.pnl_Click);
            //
            // label11
            //
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            //
            // label12
            //
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            //
            // nudTolerance1
            //
            resources.ApplyResources(this.nudTolerance1, "nudTolerance1");
            this.nudTolerance1.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nudTolerance1.Name = "nudTolerance1";
            this.nudTolerance1.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudTolerance1.ValueChanged += new System.EventHandler(this.nudTolerance1_ValueChanged);
            //
            // nudTolerance2
            //
            resources.ApplyResources(this.nudTolerance2, "nudTolerance2");
            this.nudTolerance2.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nudTolerance2.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudTolerance2.Name = "nudTolerance2";
            this.nudTolerance2.Value = new decimal(new int[] {
            25,
            0,
            0,
            0});
            this.nudTolerance2.ValueChanged += new System.EventHandler(this.nudTolerance2_ValueChanged);
            //
            // label15
            //
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            //
            // label16
            //
            resources.ApplyResources(this.label16, "label16");
            this.label16.Name = "label16";
            //
            // ckbKeepZoom
            //
            resources.ApplyResources(this.ckbKeepZoom, "ckbKeepZoom");
            this.ckbKeepZoom.Name = "ckbKeepZoom";
            this.ckbKeepZoom.UseVisualStyleBackColor = true;
            //
            // tbDimm
            //
            resources.ApplyResources(this.tbDimm, "tbDimm");
            this.tbDimm.Maximum = 255;
            this.tbDimm.Name = "tbDimm";
            this.tbDimm.TickFrequency = 15;
            //
            // label10
            //
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            //
            // label14
            //
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            //
            // label17
            //
            resources.ApplyResources(this.label17, "label17");
            this.label17.Name = "label17";
            //
            // checkBox1
            //
            resources.ApplyResources(this.checkBox1, "checkBox1");
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.UseVisualStyleBackColor = true;
            //
            // frmSuggestionPreferences
            //
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.label17);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.tbDimm);
            this.Controls.Add(this.ckbKeepZoom);
            this.Controls.Add(this.nudTolerance2);
            this.Controls.Add(this.nudTolerance1);
            this.Controls.Add(this.pnlMark);
            this.Controls.Add(this.cbOwnerLayerColumn);
            this.Controls.Add(this.cbBaseLayerColumn);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.pnlVeryLow);
            this.Controls.Add(this.pnlLow);
            this.Controls.Add(this.pnlOkay);
            this.Controls.Add(this.pnlHigh);
            this.Controls.Add(this.pnlVeryHigh);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.label15);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.label16);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "frmSuggestionPreferences";
            ((System.ComponentModel.ISupportInitialize)(nudTolerance1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(nudTolerance2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(tbDimm)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        ///   User-defined color for very high
        /// </summary>
        public Color VeryHigh
        {
            // Setting a color before the dialog is shown preselects it, and reading it afterwards
            // returns whatever the user picked.
            get { return pnlVeryHigh.BackColor; }
            set { pnlVeryHigh.BackColor = value; }
        }

        /// <summary>
        ///   User-defined color for high
        /// </summary>
        public Color High
        {
            get { return pnlHigh.BackColor; }
            set { pnlHigh.BackColor = value; }
        }

        /// <summary>
        ///   User-defined color for okay
        /// </summary>
        public Color Okay
        {
            get { return pnlOkay.BackColor; }
            set { pnlOkay.BackColor = value; }
        }

        /// <summary>
        ///   User-defined color for low
        /// </summary>
        public Color Low
        {
            get { return pnlLow.BackColor; }
            set { pnlLow.BackColor = value; }
        }

        /// <summary>
        ///   User-defined color for very low
        /// </summary>
        public Color VeryLow
        {
            get { return pnlVeryLow.BackColor; }
            set { pnlVeryLow.BackColor = value; }
        }

        /// <summary>
        ///   User-defined color for marked area
        /// </summary>
        public Color Mark
        {
            get { return pnlMark.BackColor; }
            set { pnlMark.BackColor = value; }
        }

        /// <summary>
        ///   User-defined map dimm
        /// </summary>
        public int MapDimm
        {
            // Backed by the trackbar, whose designer range is 0 to 255, so a value outside that
            // range is rejected by TrackBar with an ArgumentOutOfRangeException.
            get { return tbDimm.Value; }
            set { tbDimm.Value = value; }
        }

        /// <summary>
        ///   The base layer column key the suggestions are based on.
        /// </summary>
        public string BaseLayerColumnKey
        {
            get
            {
                // Requires a selected item; InitCombos selects the first column whenever the base
                // layer has any.
                Column col = (Column)cbBaseLayerColumn.SelectedItem;
                return (col.Key);
            }

            set
            {
                // Linear search by Key where the first match wins; if no column has the key, the
                // selection stays as it was, which is the first column after construction.
                for (int i = 0; i < cbBaseLayerColumn.Items.Count; i++)
                {
                    if (((Column)cbBaseLayerColumn.Items[i]).Key == value)
                    {
                        cbBaseLayerColumn.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        /// <summary>
        ///   The owner layer column key the suggestions are based on.
        /// </summary>
        public string OwnerLayerColumnKey
        {
            get
            {
                Column col = (Column)cbOwnerLayerColumn.SelectedItem;
                return (col.Key);
            }

            set
            {
                // Same lookup as BaseLayerColumnKey, applied to the owner layer's columns.
                for (int i = 0; i < cbOwnerLayerColumn.Items.Count; i++)
                {
                    if (((Column)cbOwnerLayerColumn.Items[i]).Key == value)
                    {
                        cbOwnerLayerColumn.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        /// <summary>
        ///   The lowest value for the tolerance.
        /// </summary>
        public float FirstTolerance
        {
            // The setter goes through decimal, so NumericUpDown rejects values outside its current
            // Minimum and Maximum; setting this also moves nudTolerance2's minimum.
            get { return (float)nudTolerance1.Value; }
            set { nudTolerance1.Value = (decimal)value; }
        }

        /// <summary>
        ///   The biggest value for the tolerance.
        /// </summary>
        public float SecondTolerance
        {
            // Set FirstTolerance before this one. For example, if the second value is 50 and you
            // then set the first to 60, the second is pushed up to 60; a value below the current
            // first tolerance is out of range.
            get { return (float)nudTolerance2.Value; }
            set { nudTolerance2.Value = (decimal)value; }
        }

        /// <summary>
        ///   If true the user's current zoom setting will be taken, else the zoom will be set so that the selected district is as recognizable as possible.
        /// </summary>
        public bool KeepZoomSetting
        {
            get { return ckbKeepZoom.Checked; }
            set { ckbKeepZoom.Checked = value; }
        }

        /// <summary>
        ///   Enable / Disable the appearance of suggestions where the color is neutral.
        /// </summary>
        public bool ShowNeutralSuggestions
        {
            // checkBox1 is the control that backs the neutral-suggestion flag.
            get { return checkBox1.Checked; }
            set { checkBox1.Checked = value; }
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="frmSuggestionPreferences"/> class.
        /// </summary>
        /// <param name="baseLayer">
        ///   The base layer with which all comparisons will take place.
        /// </param>
        public frmSuggestionPreferences(Layer baseLayer)
        {
            // InitializeComponent must run first because every later step touches controls;
            // _BaseLayer must be set before InitCombos reads it; UpdateLabels runs last so the
            // labels show the designer defaults of 10 and 25.
            InitializeComponent();
            InitStrings();
            _BaseLayer = baseLayer;
            InitCombos();
            HelpTopic = "SuggestionPreferencesDialog.htm";
            UpdateLabels();
        }

        private void InitCombos()
        {
            // The Column objects themselves are added rather than strings, which lets the key
            // properties cast SelectedItem and Items back to Column.
            for (int i = 0;
                 i < _BaseLayer.Columns.Count;
                 i++)
            {
                cbBaseLayerColumn.Items.Add(_BaseLayer.Columns[i]);
            }
            if (cbBaseLayerColumn.Items.Count > 0)
            {
                // Selecting index 0 raises SelectedIndexChanged, which sets the initial tooltip.
                cbBaseLayerColumn.SelectedIndex = 0;
            }

            // Reads the owner layer's columns through _BaseLayer.OwnerLayer, so the base layer
            // passed in needs an owner layer.
            for (int i = 0;
                 i < _BaseLayer.OwnerLayer.Columns.Count;
                 i++)
            {
                cbOwnerLayerColumn.Items.Add(_BaseLayer.OwnerLayer.Columns[i]);
            }
            if (cbOwnerLayerColumn.Items.Count > 0)
            {
                cbOwnerLayerColumn.SelectedIndex = 0;
            }
        }

        private void InitStrings()
        {
            btnOk.Text = DistrictManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = DistrictManager.StringTable.Get("ButtonText_Cancel");
        }

        #region Event handling

        /// <summary>
        ///   Handles all clicks on panels by opening the color dialog.
        /// </summary>
        private void pnl_Click(object sender, EventArgs e)
        {
            try
            {
                // Only panels are wired to this handler, so the cast holds. The panel's current
                // color seeds the dialog through the ref argument, and the panel changes only on
                // OK, so Cancel leaves the old color.
                Color newColor = ((Panel)sender).BackColor;
                DialogResult dr = GuiComponentAccessor.Instance.ShowSolidColorDialog(this, ref newColor);
                if (dr == DialogResult.OK)
                {
                    ((Panel)sender).BackColor = newColor;
                }
            }
            catch (Exception ex)
            {
                // An exception here is reported through the shared handler and does not propagate
                // out of the event.
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        private void nudTolerance1_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Raising Minimum above the current value lifts nudTolerance2's value as well:
                // first at 30 with second at 25 makes the second 30. That value change can also
                // fire nudTolerance2_ValueChanged, so UpdateLabels may run twice.
                nudTolerance2.Minimum = nudTolerance1.Value;
                UpdateLabels();
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        private void cbBaseLayerColumn_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The tooltip repeats the selected column's text, so a name wider than the box can
            // still be read.
            toolTip1.SetToolTip(cbBaseLayerColumn, cbBaseLayerColumn.Text);
        }

        private void cbOwnerLayerColumn_SelectedIndexChanged(object sender, EventArgs e)
        {
            toolTip1.SetToolTip(cbOwnerLayerColumn, cbOwnerLayerColumn.Text);
        }

        #endregion

        #region Other methods

        private void UpdateLabels()
        {
            // The outer labels (1 for very high, 5 for very low) show the second tolerance and the
            // inner labels (2 and 4) show the first, while label3 is left unchanged. With the
            // defaults, labels 1 and 5 get "25" and labels 2 and 4 get "10".
            label1.Text =
                DistrictManager.StringTable.Get("SuggestionColorTooBig", nudTolerance2.Value.ToString());
            label2.Text = DistrictManager.StringTable.Get("SuggestionColorBig", nudTolerance1.Value.ToString());
            label4.Text = DistrictManager.StringTable.Get("SuggestionColorSmall", nudTolerance1.Value.ToString());
            label5.Text = DistrictManager.StringTable.Get("SuggestionColorTooSmall", nudTolerance2.Value.
ToString());
        }

        private void nudTolerance2_ValueChanged(object sender, EventArgs e)
        {
            // Only the labels need refreshing here, because nudTolerance2 cannot drop below
            // nudTolerance1 and so no minimum has to move.
            UpdateLabels();
        }

        #endregion
    }
}
