/*
 * Collects four label-arrangement options from check boxes. Callers can switch off the moving and
 * point-hiding options through ShiftEnabled and HidePointsEnabled. For a disabled option, the
 * matching getter reports false whatever the box shows. The first three options start checked, and
 * point hiding starts unchecked.
 */
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Options for arranging the labels of map layers: which changes the arrangement may make.
    /// </summary>
    internal class frmOptimizeCaptions : DefaultModalFormBase
    {
        private CheckBox chkEnable;
        private CheckBox chkShift;
        private CheckBox chkDisable;
        private CheckBox chkHidePoints;
        private Button btnOK;
        private Button btnCancel;

        public frmOptimizeCaptions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Whether labels may be moved; false when no layer's labels are movable.
        /// </summary>
        public bool ShiftEnabled
        {
            set { chkShift.Enabled = value; }
        }

        /// <summary>
        /// Whether hiding unmarked points is offered; true only with a point layer.
        /// </summary>
        public bool HidePointsEnabled
        {
            set { chkHidePoints.Enabled = value; }
        }

        public bool AllowEnable
        {
            get { return chkEnable.Checked; }
        }

        public bool AllowShift
        {
            // chkShift starts checked, so without the Enabled test a disabled box would still
            // report true.
            get { return chkShift.Enabled && chkShift.Checked; }
        }

        public bool AllowDisable
        {
            get { return chkDisable.Checked; }
        }

        public bool HidePointsWhenUnmarked
        {
            get { return chkHidePoints.Enabled && chkHidePoints.Checked; }
        }

        private void InitializeComponent()
        {
            this.chkEnable = new CheckBox();
            this.chkShift = new CheckBox();
            this.chkDisable = new CheckBox();
            this.chkHidePoints = new CheckBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.chkEnable.Checked = true;
            this.chkEnable.Location = new System.Drawing.Point(12, 12);
            this.chkEnable.Size = new System.Drawing.Size(300, 20);
            this.chkEnable.Name = "chkEnable";
            this.chkEnable.Text = "Show hidden labels where there is room";
            this.chkShift.Checked = true;
            this.chkShift.Location = new System.Drawing.Point(12, 36);
            this.chkShift.Size = new System.Drawing.Size(300, 20);
            this.chkShift.Name = "chkShift";
            this.chkShift.Text = "Move overlapping labels";
            this.chkDisable.Checked = true;
            this.chkDisable.Location = new System.Drawing.Point(12, 60);
            this.chkDisable.Size = new System.Drawing.Size(300, 20);
            this.chkDisable.Name = "chkDisable";
            this.chkDisable.Text = "Hide labels that still overlap";
            this.chkHidePoints.Location = new System.Drawing.Point(12, 84);
            this.chkHidePoints.Size = new System.Drawing.Size(300, 20);
            this.chkHidePoints.Name = "chkHidePoints";
            this.chkHidePoints.Text = "Hide points whose label is hidden";
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(156, 116);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(237, 116);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(324, 151);
            this.Controls.Add(this.chkEnable);
            this.Controls.Add(this.chkShift);
            this.Controls.Add(this.chkDisable);
            this.Controls.Add(this.chkHidePoints);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "frmOptimizeCaptions";
            this.Text = "Arrange Labels";
            this.ResumeLayout(false);
        }
    }
}
