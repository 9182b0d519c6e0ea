/*
 * Modal dialog for a district comparison: the user picks two district layers, two optional
 * location layers and a checkbox option from the current project. The constructor builds the
 * designer controls, sets the help topic and button texts, and then fills the four combo boxes
 * from QuickStartManager.RegioApplication.Project. Each of the four selection-change handlers
 * re-checks whether OK may be enabled. After the dialog closes with OK, the caller reads the
 * choices through GetDistrict1, GetDistrict2, GetLocation1, GetLocation2 and GetUseCityPoints.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;
using Infragistics.Win.Misc;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;



namespace SymeLor.GeoMarketing.QuickStart.TaskCompareDistricts
{
    partial class frmGetCompareParameters : DefaultModalFormBase
    {
        /// <summary>
        ///   Konstruktor
        /// </summary>
        public frmGetCompareParameters()
        {
            InitializeComponent();

            // initDialog must come after InitializeComponent because it writes to btnOK and
            // btnCancel, which exist only once the designer code has created them.
            this.initDialog();
            // Init's SelectedIndex assignments raise SelectedIndexChanged, so EnableOKButton
            // already sets the OK button's state while the form is being constructed.
            this.Init();
        }


        private void initDialog()
        {
            this.ShowInTaskbar = false;
            this.HelpTopic = "TaskCompareDistrictsDialog.htm";
            this.btnOK.Text = QuickStartTools.GetGuiString("ButtonText_OK");
            this.btnCancel.Text = QuickStartTools.GetGuiString("ButtonText_Cancel");
            
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Init()
        {
            var proj = QuickStartManager.RegioApplication.Project;
            // With no open project all four lists stay empty and every getter returns null.
            if (proj == null)
                return;

            cbDistrict1.Items.Clear();
            cbDistrict1.ResetText();
            cbDistrict1.SelectedIndex = -1;
            // Only non-base layers become district candidates. The Layer objects themselves are
            // added, so the getters can cast SelectedItem straight back to Layer.
            foreach (Layer l in proj.Layers)
            {
                if (l.IsBaseLayer == false)
                {
                    cbDistrict1.Items.Add(l);
                }
            }
            if (cbDistrict1.Items.Count > 0)
            {
                cbDistrict1.SelectedIndex = 0;
            }


            cbDistrict2.Items.Clear();
            cbDistrict2.ResetText();
            cbDistrict2.SelectedIndex = -1;
            foreach (Layer l in proj.Layers)
            {
                if (l.IsBaseLayer == false)
                {
                    cbDistrict2.Items.Add(l);
                }
            }
            // The second district list preselects the second district layer so the two sides differ
            // by default; with only one district layer it stays unselected and OK stays disabled.
            if (cbDistrict2.Items.Count > 1)
            {
                cbDistrict2.SelectedIndex = 1;
            }

            cbLocation1.Items.Clear();
            cbLocation1.ResetText();
            cbLocation1.SelectedIndex = -1;
            // The "NoLocations" text sits at index 0, ahead of all point layers. A location list
            // therefore always has at least one item, so the Count > 0 check below always passes
            // and index 0 is preselected.
            cbLocation1.Items.Add(QuickStartManager.StringTable.Get("NoLocations"));
            foreach (Layer l in proj.Layers)
            {
                if (l.Type == LayerType.PointLayer)
                {
                    cbLocation1.Items.Add(l);
                }
            }
            if (cbLocation1.Items.Count > 0)
            {
                cbLocation1.SelectedIndex = 0;
            }

            cbLocation2.Items.Clear();
            cbLocation2.ResetText();
            cbLocation2.SelectedIndex = -1;
            cbLocation2.Items.Add(QuickStartManager.StringTable.Get("NoLocations"));
            foreach (Layer l in proj.Layers)
            {
                if (l.Type == LayerType.PointLayer)
                {
                    cbLocation2.Items.Add(l);
                }
            }
            if (cbLocation2.Items.Count > 0)
            {
                cbLocation2.SelectedIndex = 0;
            }

        }

        /// <summary>
        /// Gets the selected District Layer 1
        /// </summary>
        internal Layer GetDistrict1()
        {
            // Returns the Layer added in Init, or null when nothing is selected, for example when
            // the project has no non-base layers.
            if (cbDistrict1.SelectedItem != null)
            {
                return (Layer)cbDistrict1.SelectedItem;
            }

            return null;
        }

        /// <summary>
        /// Gets the selected District Layer 2
        /// </summary>
        internal Layer GetDistrict2()
        {
            if (cbDistrict2.SelectedItem != null)
            {
                return (Layer)cbDistrict2.SelectedItem;
            }

            return null;
        }

        internal Layer GetLocation1()
        {
            // Requiring SelectedIndex > 0 skips the text entry at index 0, which would fail the
            // cast to Layer. For example, index 0 returns null and index 2 returns the second
            // point layer in the list.
            if (cbLocation1.SelectedItem != null && cbLocation1.SelectedIndex > 0)
            {
                return (Layer)cbLocation1.SelectedItem;
            }

            return null;

        }

        internal Layer GetLocation2()
        {
            if (cbLocation2.SelectedItem != null && cbLocation2.SelectedIndex > 0)
            {
                return (Layer)cbLocation2.SelectedItem;
            }

            return null;
        }

        internal bool GetUseCityPoints()
        {
            return checkBox1.Checked;
        }


        /// <summary>
        /// Prüft, ob auf OK Button enabled gesetzt werden soll
        /// </summary>
        private void EnableOKButton()
        {
            // After Init both location lists always have a selection, so in practice OK depends on
            // the district lists. With only one non-base layer, cbDistrict2 stays at -1 and OK is
            // disabled.
            if (this.cbDistrict1.SelectedIndex > -1 && this.cbDistrict2.SelectedIndex > -1 &&
                this.cbLocation1.SelectedIndex > -1 && cbLocation2.SelectedIndex > -1)
            {
                this.btnOK.Enabled = true;
            }
            else
            {
                this.btnOK.Enabled = false;
            }
        }

        private void frmGetParameters_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        #region Event Handler

        /// <summary>
        /// Setting DialogResult on a modal form closes it; the caller then reads the selections
        /// through the getters.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void cbDistrict1_SelectedIndexChanged(object sender, EventArgs e)
        {
            EnableOKButton();
        }

        private void cbDistrict2_SelectedIndexChanged(object sender, EventArgs e)
        {
            EnableOKButton();
        }

        private void cbLocation1_SelectedIndexChanged(object sender, EventArgs e)
        {
            EnableOKButton();
        }

        private void cbLocation2_SelectedIndexChanged(object sender, EventArgs e)
        {
            EnableOKButton();
        }
        #endregion

        private void lDistrict2_Click(object sender, EventArgs e)
        {

        }

        private void lblDescription_Click(object sender, EventArgs e)
        {

        }

        private void lLocations1_Click(object sender, EventArgs e)
        {

        }


    }
}
