/*
 * Shows a scale denominator in a whole-number up-down box with thousands separators, and gives it
 * back as a float after OK.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Asks for the map scale (the denominator of 1:n) of the layouts the layout generator creates.
    /// </summary>
    internal class frmGetScale : DefaultModalFormBase
    {
        private Label lblScale;
        private NumericUpDown numScale;
        private Button btnOK;
        private Button btnCancel;

        public frmGetScale(float mapScale)
        {
            InitializeComponent();
            // InitializeComponent must run first so the clamp uses the 1,000,000,000 maximum. For
            // example, -5 becomes 0.
            numScale.Value = (decimal)Math.Max(0f, Math.Min((float)numScale.Maximum, mapScale));
        }

        public float MapScale
        {
            get { return (float)numScale.Value; }
        }

        private void InitializeComponent()
        {
            this.lblScale = new Label();
            this.numScale = new NumericUpDown();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.numScale)).BeginInit();
            this.SuspendLayout();
            this.lblScale.Location = new System.Drawing.Point(12, 14);
            this.lblScale.Size = new System.Drawing.Size(60, 18);
            this.lblScale.Text = "Scale 1:";
            this.numScale.DecimalPlaces = 0;
            this.numScale.Maximum = 1000000000;
            this.numScale.ThousandsSeparator = true;
            this.numScale.Location = new System.Drawing.Point(80, 12);
            this.numScale.Size = new System.Drawing.Size(182, 20);
            this.numScale.Name = "numScale";
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(106, 48);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(187, 48);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(274, 83);
            this.Controls.Add(this.lblScale);
            this.Controls.Add(this.numScale);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "frmGetScale";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Map Scale";
            ((System.ComponentModel.ISupportInitialize)(this.numScale)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
