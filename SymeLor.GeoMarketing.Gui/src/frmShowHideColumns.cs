/*
 * Dialog that lets the user choose which table columns are visible. Init fills a checked list with
 * the columns and ticks those already visible; after the dialog closes with OK, the caller reads
 * each choice back by index through IsColumnChecked. A tri-state select-all box checks or unchecks
 * every item, and each item change recomputes that box, so the two controls stay in step.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    internal class frmShowHideColumns : DefaultModalFormBase
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.CheckedListBox lstColumns;
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.CheckBox cbAll;

        public frmShowHideColumns()
        {
            InitializeComponent();
            InitStrings();

            this.HelpTopic = "tabellenspalten.htm#ein_ausblenden";
        }

        public void Init(Column[] columns)
        {
            lstColumns.Items.Clear();
            // Items are added in array order, so list index i stays tied to columns[i] when
            // IsColumnChecked is called later.
            lstColumns.Items.AddRange(columns);

            for (int i = 0; i < columns.Length; ++i)
            {
                CheckState state = columns[i].IsVisible ? CheckState.Checked : CheckState.Unchecked;
                lstColumns.SetItemCheckState(i, state);
            }
            // ItemCheck queues the recount only once a window handle exists, so the select-all box
            // is set here directly for the initial states.
            checkedListBox1_SelectedIndexChanged(this, null);
        }

        public bool IsColumnChecked(int index)
        {
            return lstColumns.CheckedIndices.Contains(index);
        }

        private void InitStrings()
        {
            this.btnOk.Text = GuiManager.StringTable.Get("ButtonText_OK");
            this.btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
        }

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmShowHideColumns));
            this.label1 = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.lstColumns = new System.Windows.Forms.CheckedListBox();
            this.cbAll = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // lstColumns
            // 
            this.lstColumns.CheckOnClick = true;
            resources.ApplyResources(this.lstColumns, "lstColumns");
            this.lstColumns.Name = "lstColumns";
            this.lstColumns.SelectedIndexChanged += new System.EventHandler(this.checkedListBox1_SelectedIndexChanged);
            this.lstColumns.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lstColumns_ItemCheck);
            // 
            // cbAll
            // 
            resources.ApplyResources(this.cbAll, "cbAll");
            this.cbAll.Name = "cbAll";
            this.cbAll.UseVisualStyleBackColor = true;
            this.cbAll.CheckedChanged += new System.EventHandler(this.cbAll_CheckedChanged);
            // 
            // frmShowHideColumns
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.lstColumns);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cbAll);
            this.Name = "frmShowHideColumns";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        private void cbAll_CheckedChanged(object sender, EventArgs e)
        {
            // Indeterminate is skipped because the recount sets it for a mixed selection; acting
            // on it would overwrite that selection.
            if (cbAll.CheckState == CheckState.Checked || cbAll.CheckState == CheckState.Unchecked)
            {
                lstColumns.SuspendLayout();
                for (int i = 0; i < lstColumns.Items.Count; i++)
                {
                    lstColumns.SetItemChecked(i, cbAll.CheckState == CheckState.Checked);
                }
                lstColumns.ResumeLayout();

                // After unchecking everything, the first column is ticked again so the list never
                // ends with no column checked. The queued recount then shows Indeterminate, or
                // Checked when the list has one column.
                if (lstColumns.CheckedItems.Count == 0)
                    lstColumns.SetItemChecked(0, true);
            }
        }

        /// <summary>
        /// Maps the checked count onto the box: 0 of 5 gives Unchecked, 5 of 5 gives Checked and 2
        /// of 5 gives Indeterminate. It runs on selection changes, from Init and from the deferred
        /// ItemCheck call.
        /// </summary>
        private void checkedListBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstColumns.CheckedItems.Count == 0)
                cbAll.CheckState = CheckState.Unchecked;
            else if (lstColumns.CheckedItems.Count == lstColumns.Items.Count)
                cbAll.CheckState = CheckState.Checked;
            else
                cbAll.CheckState = CheckState.Indeterminate;
        }

        /// <summary>
        /// ItemCheck is raised before the new state is stored, so the select-all box is recomputed
        /// once the change has been applied.
        /// </summary>
        private void lstColumns_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // BeginInvoke needs a window handle; without one no recount is queued.
            if (IsHandleCreated)
                BeginInvoke(new EventHandler(checkedListBox1_SelectedIndexChanged), this, EventArgs.Empty);
        }
    }
}
