/*
 * Modal dialog with two mutually exclusive options. Init writes the presentation type into the
 * first option's text and preselects one option. After the dialog closes, the caller reads
 * UsePresentation or SwitchToIndividual. OK and Cancel close it through their DialogResult values.
 */
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Asked when a format is changed that the active presentation uses for its coloring: either
    /// the presentation's settings are edited, or the layer switches to its individual format.
    /// </summary>
    internal class frmResolveFormatChange : DefaultModalFormBase
    {
        private Label lblInfo;
        private RadioButton rbPresentation;
        private RadioButton rbIndividual;
        private Button btnOK;
        private Button btnCancel;

        public frmResolveFormatChange()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Names the active presentation and preselects the given choice.
        /// </summary>
        public void Init(LayerPresentationType presentationType, bool usePresentation)
        {
            // The enum's ToString gives the member name, so the option names the presentation type
            // as declared.
            rbPresentation.Text = "Edit the settings of the presentation (" + presentationType.ToString() + ")";
            rbPresentation.Checked = usePresentation;
            // Both options are set explicitly, so the preselection matches usePresentation on
            // every call to Init.
            rbIndividual.Checked = !usePresentation;
        }

        public bool UsePresentation
        {
            get { return rbPresentation.Checked; }
        }

        public bool SwitchToIndividual
        {
            get { return rbIndividual.Checked; }
        }

        private void InitializeComponent()
        {
            this.lblInfo = new Label();
            this.rbPresentation = new RadioButton();
            this.rbIndividual = new RadioButton();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblInfo.Location = new System.Drawing.Point(12, 9);
            this.lblInfo.Size = new System.Drawing.Size(340, 30);
            this.lblInfo.Text = "The active presentation uses this format for its coloring.";
            this.rbPresentation.Location = new System.Drawing.Point(12, 44);
            this.rbPresentation.Size = new System.Drawing.Size(340, 20);
            this.rbPresentation.Name = "rbPresentation";
            this.rbIndividual.Location = new System.Drawing.Point(12, 68);
            this.rbIndividual.Size = new System.Drawing.Size(340, 20);
            this.rbIndividual.Name = "rbIndividual";
            this.rbIndividual.Text = "Switch to the individual format";
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(196, 100);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(277, 100);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(364, 135);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.rbPresentation);
            this.Controls.Add(this.rbIndividual);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "frmResolveFormatChange";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Change Format";
            this.ResumeLayout(false);
        }
    }
}
