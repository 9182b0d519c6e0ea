using System;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    /// <summary>
    /// Zusatz-Control des LabelColumnDefinerControl zur Einstellung der Besonderheiten im Label
    /// </summary>
    internal partial class InfoControl_DifferentLabelFormat : UserControl
    {
        /// <summary>
        /// Steuert den einstellenden/abfragenden Vorgang
        /// </summary>
        private LabelColumnDefinerControl _definerControl;

        public InfoControl_DifferentLabelFormat()
        {
            InitializeComponent();

            // Keeps the checkbox centred whenever the control is resized.
            this.SizeChanged += new EventHandler(handle_SizeChanged);
            this.ckbChangeFormat.CheckedChanged += new EventHandler(handle_CkbChangeFormat_CheckedChanged);
        }

        /// <summary>
        /// Initialisieren
        /// </summary>
        public void Init(LabelColumnDefinerControl definerControl)
        {
            // This must be called before the checkbox can be toggled, because the change handler
            // calls the definer control.
            this._definerControl = definerControl;
        }

        /// <summary>
        /// Ruft das CheckedChanged Event der Schaltfläche ab, so dass man ohne Auslösung eines Modified Events die Schaltfläche verändern kann.
        /// </summary>
        public void UncheckButton()
        {
            // The handler is detached while Checked is reset, so unchecking does not call
            // CheckSelectedColumns. It is attached again right after.
            this.ckbChangeFormat.CheckedChanged -= new EventHandler(handle_CkbChangeFormat_CheckedChanged);
            this.ckbChangeFormat.Checked = false;
            this.ckbChangeFormat.CheckedChanged += new EventHandler(handle_CkbChangeFormat_CheckedChanged);
        }

        /// <summary>
        /// Die Schaltfläche mittig aufteilen
        /// </summary>
        private void handle_SizeChanged(object sender, EventArgs e)
        {
            // Centres the checkbox horizontally in the panel. For a panel width of 200 and a
            // checkbox width of 80, Left becomes 60.
            this.ckbChangeFormat.Left = ((this.panel1.Width / 2) - (this.ckbChangeFormat.Width / 2));
        }

        /// <summary>
        /// Ruft das anschalten einer/mehrerer Spalten ab und überträgt die Steuerung an DefinerControl
        /// </summary>
        private void handle_CkbChangeFormat_CheckedChanged(object sender, EventArgs e)
        {
            this._definerControl.CheckSelectedColumns(this.ckbChangeFormat.Checked);
        }
    }
}
