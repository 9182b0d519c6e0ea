/*
 * Modal dialog for picking closing locations from a checked list of location names, with a
 * tri-state select-all box kept in step with the list. The caller passes indexes and names to
 * Initialize, shows the dialog, and on OK reads the checked entries back through
 * GetClosingLocations as indexes into the original name array. Each list entry is a
 * ClosingLocationsListItem that keeps its index while the list shows the names in sorted order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizard {
    public class frmClosingLocations : DefaultModalFormBase {
        private List<int> _locations = null;
        /// <summary>
        /// Cleared while select-all sets every item, so ItemCheck does not recompute the select-all
        /// state once per item.
        /// </summary>
        private Boolean _itemCheckHandlerEnabled = true;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox chkSelectAll;
        private System.Windows.Forms.CheckedListBox chkClosingLocations;
        private System.Windows.Forms.Label lDescription;
        private System.Windows.Forms.Label lClosingLocations;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.GroupBox grbSeparator;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;

        public frmClosingLocations() {
            InitializeComponent();
            initDialog();
        }

        private void initDialog() {
            // Do not show the dialog in the taskbar
            ShowInTaskbar = false;

            // Set the help topic
            HelpTopic = "huff-modell_berechnen.htm";

            // Language specific texts
            btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");

            // dialog and control texts
            Text = GuiManager.StringTable.Get("Huff_ClosingLocationsDialogName");
            lDescription.Text = GuiManager.StringTable.Get("Huff_ClosingLocationsDescription");
        }

        /// <summary>
        /// handles btnOK click
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// handles btnCancel click
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
        }


        /// <summary>
        /// Keeps only the closing indexes smaller than the number of names. It then lists every
        /// name whose index is not in relocations, checked if that index is a kept closing index.
        /// Example: names {B, A, C}, relocations {2} and closing {0, 5} give entries A (index 1)
        /// unchecked and B (index 0) checked. At the end the select-all state is recomputed from
        /// the final counts.
        /// </summary>
        internal void Initialize(Int32[] closingLocations, Int32[] relocations, String[] locationNames) {
            _locations = new List<int>();
            for (int i = 0; i < closingLocations.Length; i++) {
                if (locationNames.Length > (int)closingLocations[i]) {
                    _locations.Add(closingLocations[i]);
                }
            }

            // initialize list
            chkClosingLocations.Items.Clear();
            for (int i = 0; i < locationNames.Length; i++) {
                if (!relocations.Contains(i)) {
                    int itemIndex = chkClosingLocations.Items.Add(new ClosingLocationsListItem(i, locationNames[i]), false);
                    chkClosingLocations.SetItemChecked(itemIndex, _locations.Contains(i));
                }
            }
            chkClosingLocations.Sorted = true;
            updateSelectAllCheckBox();
        }

        /// <summary>
        /// ItemCheck fires before the new state is applied, so CheckedItems does not yet include
        /// this change. Checking therefore completes the list when count + 1 equals the item total,
        /// and unchecking empties it when the count is 1. Example: with 3 items and 2 checked,
        /// checking the third gives 2 + 1 = 3, and select-all becomes Checked.
        /// </summary>
        private void chkClosingLocations_ItemCheck(object sender, ItemCheckEventArgs e) {
            if (_itemCheckHandlerEnabled) {
                if (e.NewValue == CheckState.Checked) {
                    if (chkClosingLocations.CheckedItems.Count + 1 == chkClosingLocations.Items.Count) {
                        chkSelectAll.CheckState = CheckState.Checked;
                    } else {
                        chkSelectAll.CheckState = CheckState.Indeterminate;
                    }
                }
                if (e.NewValue == CheckState.Unchecked) {
                    if (chkClosingLocations.CheckedItems.Count == 1) {
                        chkSelectAll.CheckState = CheckState.Unchecked;
                    } else {
                        chkSelectAll.CheckState = CheckState.Indeterminate;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the original name-array indexes of the checked entries in displayed, sorted
        /// order, not their positions in the list.
        /// </summary>
        internal Int32[] GetClosingLocations() {
            List<Int32> list = new List<int>();

            foreach (ClosingLocationsListItem item in chkClosingLocations.CheckedItems) {
                list.Add(item.SortedIndex);
            }

            return list.ToArray();
        }

        private void updateSelectAllCheckBox() {
            if (chkClosingLocations.CheckedItems.Count == 0) {
                chkSelectAll.CheckState = CheckState.Unchecked;
            } else if (chkClosingLocations.CheckedItems.Count == chkClosingLocations.Items.Count) {
                chkSelectAll.CheckState = CheckState.Checked;
            } else {
                chkSelectAll.CheckState = CheckState.Indeterminate;
            }
        }

        /// <summary>
        /// Only a definite Checked or Unchecked state is pushed to every item. The indeterminate
        /// state set by ItemCheck returns early, so a partial selection is not overwritten.
        /// </summary>
        private void chkSelectAll_CheckedChanged(object sender, EventArgs e) {
            Nullable<Boolean> check = null;

            // evaluate new checkbox state
            if (chkSelectAll.CheckState == CheckState.Checked) {
                check = true;
            } else if (chkSelectAll.CheckState == CheckState.Unchecked) {
                check = false;
            } else {
                return;
            }

            // update item choices
            _itemCheckHandlerEnabled = false;
            for (int i = 0; i < this.chkClosingLocations.Items.Count; i++) {
                this.chkClosingLocations.SetItemChecked(i, (bool)check);
            }
            _itemCheckHandlerEnabled = true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmClosingLocations));
            this.chkSelectAll = new System.Windows.Forms.CheckBox();
            this.chkClosingLocations = new System.Windows.Forms.CheckedListBox();
            this.lDescription = new System.Windows.Forms.Label();
            this.lClosingLocations = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.grbSeparator = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.panel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkSelectAll
            // 
            resources.ApplyResources(this.chkSelectAll, "chkSelectAll");
            this.chkSelectAll.Name = "chkSelectAll";
            this.chkSelectAll.UseVisualStyleBackColor = true;
            this.chkSelectAll.CheckedChanged += new System.EventHandler(this.chkSelectAll_CheckedChanged);
            // 
            // chkClosingLocations
            // 
            this.chkClosingLocations.CheckOnClick = true;
            this.chkClosingLocations.FormattingEnabled = true;
            resources.ApplyResources(this.chkClosingLocations, "chkClosingLocations");
            this.chkClosingLocations.Name = "chkClosingLocations";
            this.chkClosingLocations.Sorted = true;
            this.chkClosingLocations.TabStop = false;
            this.chkClosingLocations.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.chkClosingLocations_ItemCheck);
            // 
            // lDescription
            // 
            resources.ApplyResources(this.lDescription, "lDescription");
            this.lDescription.Name = "lDescription";
            // 
            // lClosingLocations
            // 
            resources.ApplyResources(this.lClosingLocations, "lClosingLocations");
            this.lClosingLocations.Name = "lClosingLocations";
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
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // frmClosingLocations
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.lClosingLocations);
            this.Controls.Add(this.chkSelectAll);
            this.Controls.Add(this.chkClosingLocations);
            this.Controls.Add(this.lDescription);
            this.Name = "frmClosingLocations";
            this.panel4.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// represents a checklist item for the closing locations checklist
    /// </summary>
    class ClosingLocationsListItem {
        string locationName;
        int locationIndex;

        public ClosingLocationsListItem(int sortedIndex, string name) {
            locationName = name;
            locationIndex = sortedIndex;
        }

        /// <summary>
        /// Index into the name array passed to Initialize; sorting the list does not change it.
        /// </summary>
        public int SortedIndex {
            get {
                return locationIndex;
            }
        }

        /// <summary>
        /// Text that the CheckedListBox displays and sorts by.
        /// </summary>
        public override string ToString() {
            return locationName;
        }
    }
}
