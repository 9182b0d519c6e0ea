/*
 * Shows the zone parameter control in a modal dialog whose OK and Cancel buttons set DialogResult,
 * which ends ShowDialog. The caller reaches the control through ZoneParametersControl to
 * initialize it before showing and to read the chosen values after OK; the form keeps no zone
 * values of its own. Enter and Esc trigger OK and Cancel through AcceptButton and CancelButton.
 */
using System;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui;

namespace SymeLor.GeoMarketing.QuickStart.TaskLocationRanking
{
    internal partial class frmZoneParams : DefaultModalFormBase
    {
        public frmZoneParams()
        {
            InitializeComponent();
            initDialog();
            btnOK.Click += Handle_btnOK_Click;
            btnCancel.Click += Handle_btnCancel_Click;
        }

        private void initDialog()
        {
            ShowInTaskbar = false;
            HelpTopic = "Standortpotenziale_ermitteln.htm";

            btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
        }

        public ZoneParamsControl ZoneParametersControl
        {
            get { return this.zoneParamsControl1; }
        }

        /// <summary>
        /// Forwarded to the control, which uses it to decide whether a speed profile can be chosen.
        /// </summary>
        public bool SpeedProfileAvailable
        {
            get
            {
                return this.zoneParamsControl1.SpeedProfileAvailable;
            }
            set
            {
                this.zoneParamsControl1.SpeedProfileAvailable = value;
            }
        }

        private void Handle_btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void Handle_btnOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
