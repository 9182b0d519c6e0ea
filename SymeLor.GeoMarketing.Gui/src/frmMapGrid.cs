/*
 * Shows a map grid description in a dialog and builds an updated one from the controls whenever
 * MapGridDescription is read. Settings that have no control keep the values passed to the
 * constructor. The spacing is shown in millimetres and converted back to layout units on return.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Edits a copy of a map's grid description: visibility, spacing, labels and label style.
    /// Pen and label font are handed back unchanged.
    /// </summary>
    internal class frmMapGrid : DefaultModalFormBase
    {
        private MapGridDescription _Grid;
        private CheckBox chkVisible;
        private Label lblSpacing;
        private NumericUpDown numSpacing;
        private CheckBox chkLabels;
        private ComboBox cmbLabelStyle;
        private Button btnOK;
        private Button btnCancel;

        public frmMapGrid(MapGridDescription grid)
        {
            InitializeComponent();
            _Grid = grid;
            // Every label style is added to the list before the selection is set, so the grid's
            // style can be selected. If it is not found, SelectedItem stays null and the getter
            // keeps the old style.
            foreach (MapGridLabelStyle style in Enum.GetValues(typeof(MapGridLabelStyle)))
                cmbLabelStyle.Items.Add(style);
            chkVisible.Checked = grid.Visible;
            // the spacing is shown in millimetres on the page; the map keeps it in layout units
            numSpacing.Value = Math.Max(numSpacing.Minimum, Math.Min(numSpacing.Maximum, (decimal)UnitConverter.LayoutUnitsToMm(grid.Spacing)));
            chkLabels.Checked = grid.LabelsVisible;
            cmbLabelStyle.SelectedItem = grid.LabelStyle;
        }

        /// <summary>
        /// The grid description with the values of the dialog.
        /// </summary>
        public MapGridDescription MapGridDescription
        {
            get
            {
                MapGridDescription grid = _Grid;
                grid.Visible = chkVisible.Checked;
                // The cast to int drops any fraction left by the conversion back to layout units.
                grid.Spacing = (int)UnitConverter.MmToLayoutUnits((double)numSpacing.Value);
                grid.LabelsVisible = chkLabels.Checked;
                // With no selection, the style already in the description is kept.
                if (cmbLabelStyle.SelectedItem != null)
                    grid.LabelStyle = (MapGridLabelStyle)cmbLabelStyle.SelectedItem;
                return grid;
            }
        }

        private void InitializeComponent()
        {
            this.chkVisible = new CheckBox();
            this.lblSpacing = new Label();
            this.numSpacing = new NumericUpDown();
            this.chkLabels = new CheckBox();
            this.cmbLabelStyle = new ComboBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.numSpacing)).BeginInit();
            this.SuspendLayout();
            this.chkVisible.Location = new System.Drawing.Point(12, 12);
            this.chkVisible.Size = new System.Drawing.Size(250, 20);
            this.chkVisible.Name = "chkVisible";
            this.chkVisible.Text = "Show grid";
            this.lblSpacing.Location = new System.Drawing.Point(12, 40);
            this.lblSpacing.Size = new System.Drawing.Size(120, 18);
            this.lblSpacing.Text = "Spacing (mm):";
            this.numSpacing.Location = new System.Drawing.Point(140, 38);
            this.numSpacing.Size = new System.Drawing.Size(122, 20);
            this.numSpacing.Minimum = 1;
            this.numSpacing.Maximum = int.MaxValue / 100;
            this.numSpacing.Name = "numSpacing";
            this.chkLabels.Location = new System.Drawing.Point(12, 66);
            this.chkLabels.Size = new System.Drawing.Size(120, 20);
            this.chkLabels.Name = "chkLabels";
            this.chkLabels.Text = "Show labels";
            this.cmbLabelStyle.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbLabelStyle.Location = new System.Drawing.Point(140, 65);
            this.cmbLabelStyle.Size = new System.Drawing.Size(122, 21);
            this.cmbLabelStyle.Name = "cmbLabelStyle";
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(106, 100);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(187, 100);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(274, 135);
            this.Controls.Add(this.chkVisible);
            this.Controls.Add(this.lblSpacing);
            this.Controls.Add(this.numSpacing);
            this.Controls.Add(this.chkLabels);
            this.Controls.Add(this.cmbLabelStyle);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "frmMapGrid";
            this.Text = "Map Grid";
            ((System.ComponentModel.ISupportInitialize)(this.numSpacing)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
