/*
 * Wraps a SizeAssignerControl, with its close button hidden, in a fixed dialog whose OK and Cancel
 * buttons return the matching DialogResult.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    /// <summary>
    /// Dialog of the SizingManager: the SizeAssignerControl (equal or scaled sizes) with OK and
    /// Cancel. The caller initialises SizeAssigner before showing the dialog and reads it after OK.
    /// </summary>
    internal class frmEqualOrScaledSizes : Form
    {
        private SizeAssignerControl _sizeAssigner;
        private Button btnOK;
        private Button btnCancel;

        public frmEqualOrScaledSizes()
        {
            InitializeComponent();
            this.Text = GuiStrings.SizingOptionScaleOrEqual;
        }

        public SizeAssignerControl SizeAssigner
        {
            get { return _sizeAssigner; }
        }

        /// <summary>
        /// Client size follows the control: width 200 and bottom 150 give 216 by 189, with Cancel
        /// at (133, 158).
        /// </summary>
        private void InitializeComponent()
        {
            this._sizeAssigner = new SizeAssignerControl();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // _sizeAssigner
            // 
            this._sizeAssigner.Location = new Point(8, 8);
            this._sizeAssigner.CloseButtonVisible = false;
            this._sizeAssigner.Name = "sizeAssigner";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            // 
            // frmEqualOrScaledSizes
            // 
            int width = System.Math.Max(this._sizeAssigner.Width + 16, 180);
            int height = this._sizeAssigner.Bottom + 39;
            this.btnCancel.Location = new Point(width - 83, height - 31);
            this.btnOK.Location = new Point(width - 164, height - 31);
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(width, height);
            this.Controls.Add(this._sizeAssigner);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Name = "frmEqualOrScaledSizes";
            this.ResumeLayout(false);
        }
    }
}
