/*
 * Modal dialog that lets the user pick two district layers and two point (location) layers from
 * the current project, plus one checkbox option. The constructor builds the controls, sets the
 * help topic and button captions, then fills the four combo boxes from the project's layers. Every
 * selection change in any combo box re-evaluates whether OK is enabled. OK and Cancel only set
 * DialogResult. The caller reads the choices through the internal getters after the dialog has
 * closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Gui.TaskCompareDistricts
{
    /// <summary>
    /// Shows a Dialog to select the districts and locations to compare
    /// </summary>
    partial class frmGetCompareParameters : DefaultModalFormBase
    {
        public frmGetCompareParameters()
        {
            
            InitializeComponent();
            initDialog();
            // Init must run after InitializeComponent because it fills the combo boxes created
            // there, and its SelectedIndex assignments fire SelectedIndexChanged, which calls
            // EnableOKButton and touches btnOK.
            Init();
        }//cnstr

        private void initDialog()
        {
            this.ShowInTaskbar = false;
            this.HelpTopic = "Gebietsbericht_erstellen.htm";

            btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
        }


        private void Init()
        {
            Project project = GuiComponentAccessor.Instance.RegioApplication.Project;
            // Without a project all four combo boxes stay empty and no SelectedIndex is set, so
            // the OK button state is not updated here.
            if (project == null)
            {
                return;
            }
            //District 1
            cbDistrict1.Items.Clear();
            cbDistrict1.ResetText();
            cbDistrict1.SelectedIndex = -1;
            foreach (Layer layer in project.Layers)
            {
                if (layer.Type == LayerType.District)
                {
                    this.cbDistrict1.Items.Add(layer);
                }
            }

            if (cbDistrict1.Items.Count > 0)
            {
                this.cbDistrict1.SelectedIndex = 0;
            }
            //District2
            cbDistrict2.Items.Clear();
            cbDistrict2.ResetText();
            cbDistrict2.SelectedIndex = -1;
            foreach (Layer layer in project.Layers)
            {
                if (layer.Type == LayerType.District)
                {
                    this.cbDistrict2.Items.Add(layer);
                }
            }

            // The second box preselects index 1, so with two or more districts the boxes start on
            // different layers; with exactly one district it stays at -1 and OK remains disabled
            // until the user picks it.
            if (cbDistrict2.Items.Count > 1)
            {
                this.cbDistrict2.SelectedIndex = 1;
            }
            //Locations 1
            cbLocation1.Items.Clear();
            cbLocation1.ResetText();
            cbLocation1.SelectedIndex = -1;
            // Index 0 is a placeholder string meaning "no location layer", and the getters map
            // index 0 to null. Because this item is always added, Count is at least 1 and index 0
            // is always selected.
            this.cbLocation1.Items.Add(GuiManager.StringTable.Get("NoLocations"));
            foreach (Layer layer in project.Layers)
            {
                if (layer.Type == LayerType.Point)
                {
                    this.cbLocation1.Items.Add(layer);
                }
            }

            if (cbLocation1.Items.Count > 0)
            {
                this.cbLocation1.SelectedIndex = 0;
            }

            //Locations 2
            cbLocation2.Items.Clear();
            cbLocation2.ResetText();
            cbLocation2.SelectedIndex = -1;
            this.cbLocation2.Items.Add(GuiManager.StringTable.Get("NoLocations"));
            foreach (Layer layer in project.Layers)
            {
                if (layer.Type == LayerType.Point)
                {
                    this.cbLocation2.Items.Add(layer);
                }
            }

            if (cbLocation2.Items.Count > 0)
            {
                this.cbLocation2.SelectedIndex = 0;
            }
        }


        /// <summary>
        /// Only Layer objects are added to this box, so the as-cast normally succeeds; with nothing
        /// selected the result is null.
        /// </summary>
        internal Layer GetDistrict1()
        {
            if (cbDistrict1.SelectedItem !=  null)
            {
                return (cbDistrict1.SelectedItem as Layer);
            }
            return null;
        }

        internal Layer GetDistrict2()
        {
            if (cbDistrict2.SelectedItem != null)
            {
                return (cbDistrict2.SelectedItem as Layer);
            }
            return null;
        }
        internal Layer GetLocation1()
        {
            // SelectedIndex > 0 skips the placeholder at index 0, so picking the "no locations"
            // entry yields null rather than a layer.
            if (cbLocation1.SelectedItem != null && cbLocation1.SelectedIndex > 0)
            {
                return (cbLocation1.SelectedItem as Layer);
            }
            return null;
        }

        internal Layer GetLocation2()
        {
            if (cbLocation2.SelectedItem != null && cbLocation2.SelectedIndex > 0)
            {
                return (cbLocation2.SelectedItem as Layer);
            }
            return null;
        }

        internal bool GetUseCityPoints()
        {
            return checkBox1.Checked;
        }

        private void EnableOKButton()
        {
            // After Init both location boxes always have a selection, so OK in practice depends on
            // both district boxes having one. Choosing the same layer in both district boxes is
            // not prevented.
            if (cbDistrict1.SelectedIndex > -1 && cbDistrict2.SelectedIndex > -1 &&
                cbLocation1.SelectedIndex > -1 && cbLocation2.SelectedIndex > -1)
            {
                btnOK.Enabled = true;
            }
            else
            {
                btnOK.Enabled = false;
            }
        }

        #region Events


        private void frmGetParameters_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // On a form shown with ShowDialog, setting DialogResult closes the form and returns
            // this value to the caller.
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

        private void lDistrict2_Click(object sender, EventArgs e)
        {

        }

        private void lblDescription_Click(object sender, EventArgs e)
        {

        }

        private void lLocations1_Click(object sender, EventArgs e)
        {

        }


        #endregion
    }//class
}//ns
