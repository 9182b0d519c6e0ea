/*
 * Modal dialog for choosing which numeric columns to link, shown as a checked list with a
 * tri-state select-all box. Initialize fills the list from the numeric columns except the main
 * potential column and pre-checks the ones already selected. GetLinkedColumns returns the checked
 * wrappers after the dialog closes. The ItemCheck handler and the select-all handler coordinate
 * through the shared _itemCheckHandlerEnabled flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizard {
    public class frmDataColumns : DefaultModalFormBase {

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckedListBox chkDataColumns;
        private System.Windows.Forms.CheckBox chkSelectAll;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.GroupBox grbSeparator;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;

        /// <summary>
        /// Cleared while select-all sets every item, so ItemCheck does not change the select-all
        /// box in the middle of that loop.
        /// </summary>
        private Boolean _itemCheckHandlerEnabled = true;

        public frmDataColumns() {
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
        }

        /// <summary>
        /// Skips the column whose ColumnID equals mainPotentialColumnID. SetItemChecked at once
        /// replaces the check state passed to Add, checking a column only if
        /// selectedLocationLayerColumns contains it by the wrapper's Equals. Example: numeric
        /// columns 1, 2 and 3, main ID 2 and selected {3} list column 1 unchecked and column 3
        /// checked.
        /// </summary>
        internal void Initialize(List<ChooseLayers2.ColumnWrapper> selectedLocationLayerColumns, List<ChooseLayers2.ColumnWrapper> numericColumns, int mainPotentialColumnID) {
            // initialize list
            chkDataColumns.Items.Clear();
            foreach (ChooseLayers2.ColumnWrapper column in numericColumns) {
                if (mainPotentialColumnID != column.ColumnID) {
                    int itemIndex = chkDataColumns.Items.Add(new DataColumnsCheckedListItem(column), true);
                    chkDataColumns.SetItemChecked(itemIndex, selectedLocationLayerColumns.Contains(column));
                }
            }

            updateSelectAllCheckBox();
        }

        /// <summary>
        /// Derives the select-all state from the counts: none checked is Unchecked, all checked is
        /// Checked, anything else is Indeterminate. An empty list counts as none checked.
        /// </summary>
        private void updateSelectAllCheckBox() {
            if (chkDataColumns.CheckedItems.Count == 0) {
                chkSelectAll.CheckState = CheckState.Unchecked;
            } else if (chkDataColumns.CheckedItems.Count == chkDataColumns.Items.Count) {
                chkSelectAll.CheckState = CheckState.Checked;
            } else {
                chkSelectAll.CheckState = CheckState.Indeterminate;
            }
        }

        /// <summary>
        /// Returns a new list of the checked columns in list order, or an empty list if none are
        /// checked.
        /// </summary>
        internal List<ChooseLayers2.ColumnWrapper> GetLinkedColumns() {
            List<ChooseLayers2.ColumnWrapper> columns = new List<ChooseLayers2.ColumnWrapper>();
            foreach (DataColumnsCheckedListItem item in chkDataColumns.CheckedItems) {
                columns.Add(item.Column);
            }
            return columns;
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
        /// Runs before the new state is applied, so CheckedItems.Count does not yet include this
        /// item. That is why checking adds 1 and unchecking compares with 1.
        /// </summary>
        private void chkDataColumns_ItemCheck(object sender, ItemCheckEventArgs e) {
            if (_itemCheckHandlerEnabled) {
                if (e.NewValue == CheckState.Checked) {
                    if (chkDataColumns.CheckedItems.Count + 1 == chkDataColumns.Items.Count) {
                        chkSelectAll.CheckState = CheckState.Checked;
                    } else {
                        chkSelectAll.CheckState = CheckState.Indeterminate;
                    }
                }
                if (e.NewValue == CheckState.Unchecked) {
                    if (chkDataColumns.CheckedItems.Count == 1) {
                        chkSelectAll.CheckState = CheckState.Unchecked;
                    } else {
                        chkSelectAll.CheckState = CheckState.Indeterminate;
                    }
                }
            }
        }

        /// <summary>
        /// Subscribed to CheckStateChanged, so it also sees changes into and out of Indeterminate.
        /// Only Checked or Unchecked is applied to all items.
        /// </summary>
        private void chkSelectAll_CheckStateChanged(object sender, EventArgs e) {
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
            for (int i = 0; i < this.chkDataColumns.Items.Count; i++) {
                this.chkDataColumns.SetItemChecked(i, (bool)check);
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDataColumns));
            this.label1 = new System.Windows.Forms.Label();
            this.chkDataColumns = new System.Windows.Forms.CheckedListBox();
            this.chkSelectAll = new System.Windows.Forms.CheckBox();
            this.panel4 = new System.Windows.Forms.Panel();
            this.grbSeparator = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.panel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // chkDataColumns
            // 
            this.chkDataColumns.CheckOnClick = true;
            this.chkDataColumns.FormattingEnabled = true;
            resources.ApplyResources(this.chkDataColumns, "chkDataColumns");
            this.chkDataColumns.Name = "chkDataColumns";
            this.chkDataColumns.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.chkDataColumns_ItemCheck);
            // 
            // chkSelectAll
            // 
            resources.ApplyResources(this.chkSelectAll, "chkSelectAll");
            this.chkSelectAll.Name = "chkSelectAll";
            this.chkSelectAll.UseVisualStyleBackColor = true;
            this.chkSelectAll.CheckStateChanged += new System.EventHandler(this.chkSelectAll_CheckStateChanged);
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
            // frmDataColumns
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.chkSelectAll);
            this.Controls.Add(this.chkDataColumns);
            this.Controls.Add(this.label1);
            this.Name = "frmDataColumns";
            this.panel4.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// represents a checklist item for the data columns checklist
        /// </summary>
        internal class DataColumnsCheckedListItem {
            /// <summary>
            /// ColumnWrapper that this entry shows; its ColumnName is the display text.
            /// </summary>
            private ChooseLayers2.ColumnWrapper _column;

            public DataColumnsCheckedListItem(ChooseLayers2.ColumnWrapper column) {
                _column = column;
            }

            public ChooseLayers2.ColumnWrapper Column {
                get {
                    return _column;
                }
            }

            public override string ToString() {
                return Column.ColumnName;
            }
        }
    }
}
