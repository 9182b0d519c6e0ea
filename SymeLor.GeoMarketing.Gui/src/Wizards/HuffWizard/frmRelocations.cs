/*
 * Modal dialog that lists the locations not yet assigned or closed and reports which one the user
 * picks. The caller fills the list with Initialize, shows the dialog, and then reads the choice
 * through GetLocation. The OK and Cancel buttons only set the dialog result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui.Wizard;

namespace SymeLor.GeoMarketing.Gui.Wizards.HuffWizard
{
    /// <summary>
    /// Dialog used to choose a location for a relocation.
    /// </summary>
    sealed internal class frmRelocations : Shared.DefaultModalFormBase
    {
        #region Fields

        private List<int> _locations;

        private IContainer components;
        private Panel panel4;
        private GroupBox grbSeparator;
        private Button btnCancel;
        private Button btnOK;
        private Label lDescription;
        private ComboBox cbLocations;
        #endregion Fields
        #region Constructors

        public frmRelocations()
        {
            InitializeComponent();
            initDialog();
        }

        #endregion Constructors
        #region Methods

        private void initDialog()
        {
            this.ShowInTaskbar = false;
            this.HelpTopic = "huff-modell_berechnen.htm";

            btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");

            Text = GuiManager.StringTable.Get("Huff_RelocationDialogName");

            lDescription.Text = GuiManager.StringTable.Get("Huff_RelocationDescription");

            btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
        }


        void btnOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// A location's index in locationNames serves as its id, and any index listed in
        /// assignedOrClosedLocations is left out. For example, names A, B, C with {1} give A (0)
        /// and C (2).
        /// </summary>
        internal void Initialize(int[] assignedOrClosedLocations, string[] locationNames)
        {
            cbLocations.Items.Clear();
            for (int i = 0; i < locationNames.Length; i++)
            {
                if (!assignedOrClosedLocations.Contains(i))
                {
                    cbLocations.Items.Add(new ClosingLocationsListItem(i, locationNames[i]));
                }
            }
            // Sorting reorders the items by their display text, so the position in the list is not
            // used as a location index.
            cbLocations.Sorted = true;

            // Selecting the first item means GetLocation returns a location unless every location
            // was excluded.
            if (cbLocations.Items.Count > 0)
            {
                cbLocations.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Returns -1 and leaves locationName unchanged when nothing is selected, for example when
        /// Initialize added no items.
        /// </summary>
        internal int GetLocation(ref string locationName)
        {
            if( cbLocations.SelectedItem != null )
            { 
                ClosingLocationsListItem item = (ClosingLocationsListItem)cbLocations.SelectedItem;
                locationName = item.ToString();
                return item.SortedIndex;
            }
            return -1;
        }

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Dispose

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmRelocations));
            this.panel4 = new Panel();
            this.grbSeparator = new GroupBox();
            this.btnCancel = new Button();
            this.btnOK = new Button();
            this.lDescription = new Label();
            this.cbLocations = new ComboBox();
            this.panel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel4
            // 
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Controls.Add(this.grbSeparator);
            this.panel4.Controls.Add(this.btnCancel);
            this.panel4.Controls.Add(this.btnOK);
            this.panel4.Name = "panel4";
            // 
            // grbSeparator
            // 
            resources.ApplyResources(this.grbSeparator, "grbSeparator");
            this.grbSeparator.Name = "grbSeparator";
            this.grbSeparator.TabStop = false;
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // lDescription
            // 
            resources.ApplyResources(this.lDescription, "lDescription");
            this.lDescription.Name = "lDescription";
            // 
            // cbLocations
            // 
            this.cbLocations.FormattingEnabled = true;
            resources.ApplyResources(this.cbLocations, "cbLocations");
            this.cbLocations.Name = "cbLocations";
            this.cbLocations.Sorted = true;
            // 
            // frmRelocations
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.cbLocations);
            this.Controls.Add(this.lDescription);
            this.Controls.Add(this.panel4);
            this.Name = "frmRelocations";
            this.panel4.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion Methods
    }
}
