/*
 * Modal dialog listing the category values merge found no match for; the caller fills it with Init
 * and then calls ShowDialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    internal partial class frmStatusAfterLoadCategories : Form
    {
        public frmStatusAfterLoadCategories()
        {
            InitializeComponent();
            btnOk.Click += new EventHandler(handle_btnOk_Click);

            // Without a GuiManager instance the texts from the form resources stay.
            if (GuiManager.Instance != null)
            {
                initStrings();
            }
        }

        public void Init(List<object> values)
        {
            // Clears first, so another Init call replaces the list.
            lbValues.Items.Clear();
            foreach (object value in values)
            {
                lbValues.Items.Add(value);
            }
        }

        private void initStrings()
        {
            this.btnOk.Text = GuiStrings.ButtonText_OK;
            this.Text = GuiManager.ProductName;           
        }

        void handle_btnOk_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes a form shown with ShowDialog.
            DialogResult = DialogResult.OK;
        }
    }
}
