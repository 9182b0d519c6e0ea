/*
 * Lets the user pick a building-block layer, a numeric revenue column and a numeric potential
 * column, and optionally a growth number, seeded from TaskCalcGrowthOptionsSettings. The
 * constructor wires the event handlers before init() runs, so selecting the initial layer
 * cascades: the layer handler fills both column lists, setInitialColumns selects entries, and the
 * column handlers record the selected column keys. On OK the input is checked and saved back to
 * the settings before the dialog closes. The resources of every layer loaded for the list are
 * closed again when the form closes, whether by OK or Cancel.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.QuickStart.TaskCalcGrowthOptions
{
    /// <summary>
    /// Dialog used to get optional parameters for the TaskCalcGrowth operation
    /// </summary>
    internal partial class frmGetParameters : DefaultModalFormBase
    {
        #region private fields

        /// <summary>
        /// Set only by the column selection handlers; remains null until a revenue column has been
        /// selected.
        /// </summary>
        string _revenueColumnKey;
        string _potentialColumnKey;
        /// <summary>
        /// Layers whose resource init() loaded, kept so that Handle_FormClosed can close exactly
        /// these.
        /// </summary>
        Collection<Layer> _loadedLayers = new Collection<Layer>();

        #endregion

        #region constructor

        public frmGetParameters()
        {
            InitializeComponent();
            initDialog();

            // These subscriptions must exist before init() below, otherwise setting the initial
            // layer and columns would not fill the column lists or set the column keys.
            this.FormClosed += new FormClosedEventHandler(Handle_FormClosed);
            this.btnOK.Click += new EventHandler(Handle_btnOK_Click);
            this.btnCancel.Click += new EventHandler(Handle_btnCancel_Click);
            this.pnlInfo.Click += new EventHandler(Handle_pnlInfo_Click);
            this.cmbLayers.SelectedIndexChanged += new EventHandler(Handle_cmbLayers_SelectedIndexChanged);
            this.cmbRevenue.SelectedIndexChanged += new EventHandler(Handle_cmbRevenue_SelectedIndexChanged);
            this.cmbPotential.SelectedIndexChanged += new EventHandler(Handle_cmbPotential_SelectedIndexChanged);
            this.chkEnableGrowth.CheckedChanged += new EventHandler(Handle_chkEnableGrowth_CheckedChanged);

            init();
        }
        #endregion

        #region private methods

        void initDialog()
        {
            this.ShowInTaskbar = false;
            this.HelpTopic = @"TaskCalcGrowthOptionsDialog.htm";

            btnOK.Text = QuickStartTools.GetGuiString(@"ButtonText_OK");
            btnCancel.Text = QuickStartTools.GetGuiString(@"ButtonText_Cancel");
        }
        #endregion

        #region properties
        /// <summary>
        /// Gets the index layer selected by the user
        /// </summary>
        public Layer Layer
        {
            get
            {
                return getSelectedLayer();
            }
        }

        /// <summary>
        /// Gets the column key of the column selected as revenue column
        /// </summary>
        public string RevenueColumnKey
        {
            // Holds the key of the last selected revenue column, or "-2147483648" when the handler
            // ran with no selection.
            get { return _revenueColumnKey; }
        }

        /// <summary>
        /// Gets the column key of the column selected as potential column
        /// </summary>
        public string PotentialColumnKey
        {
            get { return _potentialColumnKey; }
        }

        /// <summary>
        /// Gets the growth number entered by the user
        /// </summary>
        public double Growth
        {
            // double.TryParse uses the current culture, so the decimal sign must match the user's
            // locale, e.g. "2,5" under German settings. Text that is no number gives 0; it is only
            // used when growth is enabled, and validateInput then requires a number.
            get { double growth; double.TryParse(txtGrowth.Text, out growth); return growth; }
        }

        /// <summary>
        /// Gets a value indicating whether growth is to be used or not
        /// </summary>
        public bool UseGrowth
        {
            get
            {
                return this.chkEnableGrowth.Checked;
            }
        }

        #endregion                

        #region private methods

        /// <summary>
        /// Each building-block layer's resource is loaded before the dialog is shown, so that its
        /// Columns can be listed when the layer is selected.
        /// </summary>
        private void init()
        {
            cmbLayers.Items.Clear();
            Project project = QuickStartManager.RegioApplication.Project;
            for (int i = 0; i < project.Layers.Count; i++)
            {
                if (project.Layers[i].Type == LayerType.Buildingblock)
                {
                    this.cmbLayers.Items.Add(project.Layers[i]);
                    project.LoadResource(project.Layers[i]);
                    _loadedLayers.Add(project.Layers[i]);
                }
            }

            setInitialLayer();
            // Setting Checked here raises CheckedChanged as well, but the next line sets Enabled
            // directly so the text box state holds either way.
            this.chkEnableGrowth.Checked = TaskCalcGrowthOptionsSettings.UseGrowth;
            this.txtGrowth.Enabled = TaskCalcGrowthOptionsSettings.UseGrowth;
            this.txtGrowth.Text = TaskCalcGrowthOptionsSettings.LastUsedGrowth.ToString();
        }

        private void setInitialLayer()
        {
            // Selects the layer whose name matches the last used one, else the first layer; with
            // no building-block layers nothing is selected, the column lists stay empty and OK is
            // blocked by validateInput.
            for (int i = 0; i < cmbLayers.Items.Count; i++)
            {
                Layer layer = cmbLayers.Items[i] as Layer;
                if (layer.Name.Equals(TaskCalcGrowthOptionsSettings.LastUsedLayer))
                {
                    cmbLayers.SelectedIndex = i;
                    return;
                }
            }

            if ((cmbLayers.Items.Count > 0))
            {
                cmbLayers.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Returns null when the list has no selection, for example when the project has no
        /// building-block layers.
        /// </summary>
        private Layer getSelectedLayer()
        {
            if (cmbLayers.SelectedItem != null)
            {
                return (Layer)cmbLayers.SelectedItem;
            }
            
            return null;
        }

        private void closeLoadedLayers()
        {
            foreach (Layer lyr in _loadedLayers)
            {
                QuickStartManager.RegioApplication.Project.CloseResource(lyr);
            }
        }

        #endregion

        #region event handler

        void Handle_FormClosed(object sender, FormClosedEventArgs e)
        {
            closeLoadedLayers();
        }

        void Handle_cmbPotential_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbPotential.SelectedItem != null)
            {
                // The handler is raised through setInitialColumns as well as by the user, so the
                // key always follows the current selection.
                _potentialColumnKey = ((Column)cmbPotential.SelectedItem).Key;
            }
            else
            {
                _potentialColumnKey = "-2147483648";
            }
        }

        void Handle_cmbRevenue_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (cmbRevenue.SelectedItem != null)
            {
                _revenueColumnKey = ((Column)cmbRevenue.SelectedItem).Key;
            }
            else
            {
                _revenueColumnKey = "-2147483648";
            }
        }

        void Handle_cmbLayers_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Both column lists are rebuilt from the newly selected layer; only numeric columns
            // are offered, and the same columns go into both lists.
            cmbRevenue.Items.Clear();
            cmbPotential.Items.Clear();

            Layer layer = getSelectedLayer();
            if (layer == null)
            {
                return;
            }

            for (int i = 0; i < layer.Columns.Count; i++)
            {
                if (layer.Columns[i].IsNumeric)
                {
                    cmbRevenue.Items.Add(layer.Columns[i]);
                    cmbPotential.Items.Add(layer.Columns[i]);
                }
            }

            setInitialColumns();
        }

        void Handle_chkEnableGrowth_CheckedChanged(object sender, EventArgs e)
        {
            this.txtGrowth.Enabled = chkEnableGrowth.Checked;
        }

        /// <summary>
        /// Restores the saved column names where the current layer has them; otherwise revenue
        /// falls back to the first column and potential to the second. With numeric columns A, B
        /// and C and no saved names, revenue becomes A and potential B; with only one numeric
        /// column, potential stays at -1 and OK is blocked.
        /// </summary>
        private void setInitialColumns()
        {
            for (int i = 0; i < cmbRevenue.Items.Count; i++)
            {
                Column column = cmbRevenue.Items[i] as Column;
                if (column.Name.Equals(TaskCalcGrowthOptionsSettings.LastUsedRevenueColumn))
                {
                    cmbRevenue.SelectedIndex = i;
                    break;
                }
            }

            if (cmbRevenue.SelectedIndex == -1 && cmbRevenue.Items.Count > 0)
            {
                cmbRevenue.SelectedIndex = 0;
            }

            for (int i = 0; i < cmbPotential.Items.Count; i++)
            {
                Column column = cmbPotential.Items[i] as Column;
                if (column.Name.Equals(TaskCalcGrowthOptionsSettings.LastUsedPotentialColumn))
                {
                    cmbPotential.SelectedIndex = i;
                    break;
                }
            }

            // Index 1 is used only when a second column exists, which keeps the default potential
            // column different from the default revenue column at index 0.
            if (cmbPotential.SelectedIndex == -1 && cmbPotential.Items.Count > 1)
            {
                cmbPotential.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// The column selections, and the growth number when growth is enabled, are checked; an
        /// empty column list leaves the index at -1 and blocks OK.
        /// </summary>
        bool validateInput()
        {
            if (cmbRevenue.SelectedIndex == -1)
            {
                MessageBox.Show(this, QuickStartTools.GetLocalString("Msg_ApplyColumn"));
                cmbRevenue.Focus();
                return false;
            }

            if (cmbPotential.SelectedIndex == -1)
            {
                MessageBox.Show(this, QuickStartTools.GetLocalString("Msg_ApplyColumn"));
                cmbPotential.Focus();
                return false;
            }

            double growth;
            // An unparsable growth number blocks OK without a message; the text is selected so the
            // user can retype it. When growth is disabled the text is not checked at all.
            if (chkEnableGrowth.Checked && !double.TryParse(txtGrowth.Text, out growth))
            {
                txtGrowth.Focus();
                txtGrowth.SelectAll();
                return false;
            }

            return true;
        }

        private void saveSettings()
        {
            // Runs only after validateInput succeeded, so both column selections exist, which in
            // turn means a layer is selected; none of these casts yields null here.
            Layer layer = cmbLayers.SelectedItem as Layer;
            Column revenueColumn = cmbRevenue.SelectedItem as Column;
            Column potentialColumn = cmbPotential.SelectedItem as Column;

            TaskCalcGrowthOptionsSettings.LastUsedLayer = layer.Name;
            TaskCalcGrowthOptionsSettings.LastUsedRevenueColumn = revenueColumn.Name;
            TaskCalcGrowthOptionsSettings.LastUsedPotentialColumn = potentialColumn.Name;
            // The growth number is stored only when the text box holds a valid number.
            double growth;
            if (double.TryParse(txtGrowth.Text, out growth))
            {
                TaskCalcGrowthOptionsSettings.LastUsedGrowth = growth;
            }
            // The checkbox state is saved even when the growth text was not stored.
            TaskCalcGrowthOptionsSettings.UseGrowth = this.chkEnableGrowth.Checked;
        }

        void Handle_pnlInfo_Click(object sender, EventArgs e)
        {
            // Show the dialog at the current position of the mousecursor.
            frmInfo frm = new frmInfo();
            Point pt = MousePosition;
            // The dialog opens 5 pixels right of and below the cursor, with manual start position
            // so the Location is honoured.
            pt = new Point(pt.X + 5, MousePosition.Y + 5);
            frm.StartPosition = FormStartPosition.Manual;
            frm.Location = pt;
            frm.ShowDialog(this);
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here
            // explicitly.
            frm.Dispose();
        }

        void Handle_btnCancel_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal dialog, which raises FormClosed and closes the
            // loaded layers.
            DialogResult = DialogResult.Cancel;
        }

        void Handle_btnOK_Click(object sender, EventArgs e)
        {
            // On failed validation DialogResult is left unset, so the dialog stays open for
            // correction and no settings are written.
            if (validateInput())
            {
                saveSettings();
                this.DialogResult = DialogResult.OK;
            }
        }
        #endregion
    }
}
