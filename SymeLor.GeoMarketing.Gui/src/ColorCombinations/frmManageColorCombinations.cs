/*
 * A dialog that hosts the color combination manager. OK stores the palette built by the manager as
 * the content of the color combination palette and closes with OK. Cancel closes without storing
 * anything. Closing the form by any route disposes the manager control.
 */
using System;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.ColorCombinations
{
    internal partial class frmManageColorCombinations : Form
    {
        public frmManageColorCombinations()
        {
            InitializeComponent();
            FormClosed += new FormClosedEventHandler(handle_frmManageColorCombinations_FormClosed);
            btnOk.Click += new EventHandler(handle_btnOk_Click);
            btnCancel.Click += new EventHandler(handle_btnCancel_Click);
            // Without a GuiManager instance, the button texts stay as loaded from resources.
            if (GuiManager.Instance != null)
            {
                initStrings();
            }
        }

        public void Init()
        {
            manageColorCombinationsControl1.Init();
        }

        public object SelectedEntry
        {
            get
            {
                return manageColorCombinationsControl1.SelectedEntry;
            }
        }

        private void initStrings()
        {
            btnOk.Text = GuiStrings.ButtonText_OK;
            btnCancel.Text = GuiStrings.ButtonText_Cancel;
        }

        void handle_btnOk_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes a modal dialog, so the palette is stored first.
            PaletteManager.GetManager().ColorCombinationPalette.SetContent(manageColorCombinationsControl1.CreatePalette());
            DialogResult = DialogResult.OK;
        }

        void handle_btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        void handle_frmManageColorCombinations_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs on every close, whether by OK, Cancel or the window frame.
            manageColorCombinationsControl1.Dispose();
        }
    }
}
