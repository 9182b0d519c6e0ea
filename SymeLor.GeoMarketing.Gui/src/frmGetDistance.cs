/*
 * Builds a modal dialog with an up-down box that takes a distance from 0 to 1,000,000 with two
 * decimal places, plus a check box. The caller reads both after OK; Distance converts the box's
 * decimal value to a double.
 */
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Asks for the distance within which points count as duplicates, and whether the centre of
    /// merged points is kept.
    /// </summary>
    internal class frmGetDistance : DefaultModalFormBase
    {
        private Label lblDistance;
        private NumericUpDown numDistance;
        private CheckBox chkKeepCenterPoint;
        private Button btnOK;
        private Button btnCancel;

        public frmGetDistance()
        {
            InitializeComponent();
        }

        public double Distance
        {
            get { return (double)numDistance.Value; }
        }

        public bool KeepCenterPoint
        {
            get { return chkKeepCenterPoint.Checked; }
        }

        private void InitializeComponent()
        {
            this.lblDistance = new Label();
            this.numDistance = new NumericUpDown();
            this.chkKeepCenterPoint = new CheckBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.numDistance)).BeginInit();
            this.SuspendLayout();
            this.lblDistance.Location = new System.Drawing.Point(12, 14);
            this.lblDistance.Size = new System.Drawing.Size(120, 18);
            this.lblDistance.Text = "Maximum distance:";
            this.numDistance.DecimalPlaces = 2;
            this.numDistance.Maximum = 1000000;
            this.numDistance.Location = new System.Drawing.Point(140, 12);
            this.numDistance.Size = new System.Drawing.Size(122, 20);
            this.numDistance.Name = "numDistance";
            this.chkKeepCenterPoint.Location = new System.Drawing.Point(12, 42);
            this.chkKeepCenterPoint.Size = new System.Drawing.Size(250, 20);
            this.chkKeepCenterPoint.Name = "chkKeepCenterPoint";
            this.chkKeepCenterPoint.Text = "Keep the centre point";
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(106, 76);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(187, 76);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(274, 111);
            this.Controls.Add(this.lblDistance);
            this.Controls.Add(this.numDistance);
            this.Controls.Add(this.chkKeepCenterPoint);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "frmGetDistance";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Remove Duplicate Points";
            ((System.ComponentModel.ISupportInitialize)(this.numDistance)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
