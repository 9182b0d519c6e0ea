/*
 * Shows a modal checklist of numeric columns from area layers, taken from the open project and
 * from background projects whose layers carry GroupData metadata, pre-checking the columns already
 * linked, and returns the checked ones through ColumnsToAdd. The constructor fills the list and
 * then syncs the three-state select-all box. Checking that box sets every item, and each item
 * change recomputes the box once the change has been applied.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.DataApi;

namespace SymeLor.GeoMarketing.DataApi {
	internal class frmAddDataGroup : DefaultModalFormBase	 {
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckedListBox checkedListBox1;
		private System.Windows.Forms.CheckBox cbAll;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ColumnToAdd[] ColumnsToAdd {
			get {
				// Casts each checked item back to the ColumnToAdd it was added as, in list order.
				ColumnToAdd[] result = new ColumnToAdd[this.checkedListBox1.CheckedItems.Count];
				for (int i = 0; i < result.Length; i++) {
					result[i] = (ColumnToAdd)this.checkedListBox1.CheckedItems[i];
				}
				return result;
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="linkedColumns"></param>
		public frmAddDataGroup(ColumnToAdd[] linkedColumns) {
			InitializeComponent();

			FindSourceColumns(linkedColumns);

			// Called directly so cbAll shows the initial checked state; the handler never reads
			// its event argument.
			this.checkedListBox1_SelectedIndexChanged(this, null);
			this.InitStrings();
		}

		/// <summary>
		/// 
		/// </summary>
		private void InitStrings() {
			this.HelpTopic = "spaltengruppen.htm";
			this.btnOk.Text		= DataManager.StringTable.Get("ButtonText_OK");
			this.btnCancel.Text = DataManager.StringTable.Get("ButtonText_Cancel");
		}

		/// <summary>
		/// 
		/// </summary>
		private void FindSourceColumns(ColumnToAdd[] linkedColumns) {
			this.checkedListBox1.Items.Clear();
			// Layers of the main project are always considered, while layers of background
			// projects are offered only when their metadata has GroupData.
			SymeLor.GeoMarketing.Api.Project proj = GuiComponentAccessor.Instance.RegioApplication.Project;

			this.InsertColumn(proj.Layers, false, linkedColumns);

			foreach (BackgroundProject bgProj in GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects) {
				this.InsertColumn(bgProj.Layers, true, linkedColumns);
			}
		}

		/// <summary>
		/// Inserts linkable columns into checklistbox.
		/// </summary>
		/// <param name="layers"></param>
		/// <param name="background"></param>
		/// <param name="linkedColumns"></param>
		private void InsertColumn(LayerCollection layers, bool background, ColumnToAdd[] linkedColumns) {
			foreach (SymeLor.GeoMarketing.Api.Layer layer in layers) {
				if (layer.Type == SymeLor.GeoMarketing.Api.LayerType.AreaLayer) {
					if (!background || layer.Metadata.ContainsKey("GroupData")) {
						bool closeLayer = false;
						try {
							// Layers not open locally are loaded just to read their columns and
							// are closed again in finally.
							if (!layer.IsLocalOpen) {
								layer.Project.LoadResource(layer);
								closeLayer = true;
							}
							foreach (SymeLor.GeoMarketing.Api.Column col in layer.Columns) {
								// Only non-string columns are offered.
								if (col.Type != SymeLor.GeoMarketing.Api.LayerColumnType.String) {
									bool select = false;
									for (int i = 0; i < linkedColumns.Length; i++) {
										// A column is pre-checked when the project file name, the
										// layer key and the column key all match a linked column.
										if (linkedColumns[i].Layer.Project.FileName == layer.Project.FileName && linkedColumns[i].Layer.Key == layer.Key && linkedColumns[i].ColumnKey == col.Key) {
											select = true;
										}
									}
									// The list shows this text through ToString: the layer name
									// and the column name joined by a space.
									ColumnToAdd c = new ColumnToAdd(layer, col.Key, layer.Name+ " " + col.Name);
									this.checkedListBox1.Items.Add(c, select);
								}
							}
						} finally {
							if (closeLayer) {
								layer.Project.CloseResource(layer);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cbAll_CheckedChanged(object sender, System.EventArgs e) {
			// Indeterminate is set by code when items are only partly checked; ignoring it keeps
			// that update from unchecking every item.
			if (this.cbAll.CheckState == CheckState.Checked || this.cbAll.CheckState == CheckState.Unchecked) {
				this.checkedListBox1.SuspendLayout();
				for (int i = 0; i < this.checkedListBox1.Items.Count; i++) {
					this.checkedListBox1.SetItemChecked(i, this.cbAll.CheckState == CheckState.Checked);
				}
				this.checkedListBox1.ResumeLayout();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void checkedListBox1_SelectedIndexChanged(object sender, System.EventArgs e) {
			if (this.checkedListBox1.CheckedItems.Count == 0) {
				this.cbAll.CheckState = CheckState.Unchecked;
			} else if (this.checkedListBox1.CheckedItems.Count == this.checkedListBox1.Items.Count) {
				this.cbAll.CheckState = CheckState.Checked;
			} else {
				this.cbAll.CheckState = CheckState.Indeterminate;
			}
		}

		/// <summary>
		/// ItemCheck is raised before the new state is stored, so the select-all box is recomputed
		/// once the change has been applied.
		/// </summary>
		private void checkedListBox1_ItemCheck(object sender, ItemCheckEventArgs e) {
			// Before the handle exists, such as during construction, no callback is queued; the
			// constructor syncs the box itself.
			if (IsHandleCreated)
				BeginInvoke(new EventHandler(checkedListBox1_SelectedIndexChanged), this, EventArgs.Empty);
		}

		/// <summary>
		/// Clean up any used resources.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Initialization
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAddDataGroup));
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.checkedListBox1 = new System.Windows.Forms.CheckedListBox();
			this.cbAll = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			// 
			// btnOk
			// 
			resources.ApplyResources(this.btnOk, "btnOk");
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Name = "btnOk";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// checkedListBox1
			// 
			this.checkedListBox1.CheckOnClick = true;
			this.checkedListBox1.FormattingEnabled = true;
			resources.ApplyResources(this.checkedListBox1, "checkedListBox1");
			this.checkedListBox1.Name = "checkedListBox1";
			this.checkedListBox1.SelectedIndexChanged += new System.EventHandler(this.checkedListBox1_SelectedIndexChanged);
			this.checkedListBox1.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBox1_ItemCheck);
			// 
			// cbAll
			// 
			resources.ApplyResources(this.cbAll, "cbAll");
			this.cbAll.Name = "cbAll";
			this.cbAll.UseVisualStyleBackColor = true;
			this.cbAll.CheckedChanged += new System.EventHandler(this.cbAll_CheckedChanged);
			// 
			// frmAddDataGroup
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.checkedListBox1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.cbAll);
			this.Name = "frmAddDataGroup";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}

	/// <summary>
	/// Helper struct to add columns.
	/// </summary>
	internal struct ColumnToAdd {
		/// <summary>
		/// Layer plus column key identifies the column, and Name is the text shown in the list.
		/// </summary>
		public SymeLor.GeoMarketing.Api.Layer Layer;
		public string ColumnKey;
		public string Name;

		public ColumnToAdd(SymeLor.GeoMarketing.Api.Layer layer, string columnKey, string name) {
			this.Layer = layer;
			this.ColumnKey = columnKey;
			this.Name = name;
		}

		public override string ToString() {
			return this.Name;
		}
	}
}
