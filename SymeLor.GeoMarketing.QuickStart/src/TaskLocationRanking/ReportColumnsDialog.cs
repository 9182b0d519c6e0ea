using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.QuickStart.TaskLocationRanking
{
	/// <summary>
	/// A dlg which allows to select the columns for the Location Ranking report.
	/// </summary>
	internal class frmReportColumns : DefaultModalFormBase 
	{
		#region l Members

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.GroupBox grbSeparator;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckedListBox chkReportColumns;
		private System.Windows.Forms.CheckBox chkSelectAll;

		// Sometimes, e.g. while the "All" checkbox changes all items, the handler for 
		// chkReportColumns list item check changed events is temporarily disabled.
		private bool _itemCheckHandlerEnabled = true;

		#endregion	// Members

		#region l Construction

		public frmReportColumns()
		{
			InitializeComponent();

			initDialog();

			// wire event handler
			btnOK.Click += new System.EventHandler(Handle_btnOK_Click);
			btnCancel.Click += new System.EventHandler(Handle_btnCancel_Click);
			// The ItemCheck and CheckStateChanged handlers are wired only after initDialog, and
			// before Initialize fills the list. Initialize's SetItemChecked calls therefore go
			// through the ItemCheck handler, and updateSelectAllCheckBox then sets the final "All"
			// state.
			chkReportColumns.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(
				Handle_chkReportColumns_ItemCheck);
			chkSelectAll.CheckStateChanged += new System.EventHandler(
				Handle_chkSelectAll_CheckStateChanged);
		}

		#endregion	// Construction

		#region l Private implementation

		/// <summary>
		/// Initializes GUI strings.
		/// </summary>
		private void initDialog()
		{
			this.ShowInTaskbar = false;
			this.HelpTopic = "TaskLocationRankingDialog.htm#ReportColumnsDialog";

			this.btnOK.Text = QuickStartTools.GetGuiString("ButtonText_OK");
			this.btnCancel.Text = QuickStartTools.GetGuiString("ButtonText_Cancel");
		}

		#endregion	// Private implementation

		#region l Public methods

		/// <summary>
		/// Initializes the dlg.
		/// </summary>
		/// <param name="selectedColumns">Columns which are to be checked initially in the check box list.</param>
		/// <param name="marketDataColumn">Market data column to ignore in list (has already been "added" separately).</param>
		/// <param name="locationLayer">Location layer.</param>
		/// <param name="selectedLocationLayerColumns">Location layer columns wich are to be checked initially in the check box list.</param>
		public void Initialize(List<Column> selectedColumns, Column marketDataColumn, 
			Layer locationLayer, List<Column> selectedLocationLayerColumns)
		{
			// clear all items
			this.chkReportColumns.Items.Clear();
			// Items.Add returns the position of the new item; SetItemChecked needs that index
			// because the same Column may appear more than once in the list.
			int index;

			// insert all column from location layer
			// but exclude the object ID
			for(int i = 0; i < locationLayer.Columns.Count; i++)
			{
				// ID columns never appear in the list, so GetLocationLayerColumns can never return
				// one.
				if(locationLayer.Columns[i].IsIdColumn)
				{
					continue;
				}

				// Location layer columns are marked true so GetLocationLayerColumns and
				// GetLinkedColumns can tell them apart from the same CheckedItems.
				index = this.chkReportColumns.Items.Add(
					new ReportColumnsCheckedListItem(locationLayer.Columns[i], true));
				this.chkReportColumns.SetItemChecked(index, 
					selectedLocationLayerColumns.Contains(locationLayer.Columns[i]));
			}
			
			// Special case: If several external data lists exist with the same name, 
			// only the first one would be taken into consideration if we check list
			// by list name. We have to check each list of the project.
			foreach(Layer laExternalData in QuickStartManager.RegioApplication.Project.Layers)
			{
				// don't use any other data than external data
				if(laExternalData.Type != LayerType.ExternalData && 
					laExternalData.Type != LayerType.ExistingLocations)
				{
					continue;
				}

				// The location layer is skipped here because its columns were already added above.
				if(!laExternalData.HasNumericColumns || laExternalData.Equals(locationLayer))
				{
					continue;
				}

				// insert all numerical columns
				for(int i = 0; i < laExternalData.Columns.Count; i++)
				{
					// The market data column is left out because it is added to the report
					// separately.
					if(laExternalData.Columns[i].IsNumeric == false ||
						laExternalData.Columns[i].Equals(marketDataColumn))
					{
						continue;
					}

					index = this.chkReportColumns.Items.Add(
						new ReportColumnsCheckedListItem(laExternalData.Columns[i], false));
					this.chkReportColumns.SetItemChecked(index, 
						selectedColumns.Contains(laExternalData.Columns[i]));
				}
			}

			// These layers are scanned independently of the project loop above, so a column can be
			// listed in both passes. Items are not de-duplicated; Contains checks each one against
			// selectedColumns.
			Layer[] dezernateLayers = QuickStartManager.RegioApplication.GetExternalDataLayers(new LayerType[] { LayerType.Point, LayerType.Polygon });
			foreach (Layer dezernateLayer in dezernateLayers)
			{
				if (dezernateLayer.HasNumericColumns == false)
					continue;

				// insert all numerical columns
				for (int i = 0; i < dezernateLayer.Columns.Count; i++)
				{
					if (dezernateLayer.Columns[i].IsNumeric == false ||
						dezernateLayer.Columns[i].Equals(marketDataColumn))
						continue;

					index = this.chkReportColumns.Items.Add(
						new ReportColumnsCheckedListItem(dezernateLayer.Columns[i], false));
					this.chkReportColumns.SetItemChecked(index,
						selectedColumns.Contains(dezernateLayer.Columns[i]));
				}
			}

			// Sets the "All" box from the initial check states, covering the case of an empty
			// list: 0 checked gives Unchecked.
			this.updateSelectAllCheckBox();
		}

		/// <summary>
		/// Returns all columns from linked layers which have been checked by the
		/// user.
		/// </summary>
		public List<Column> GetLinkedColumns()
		{
			List<Column> columns = new List<Column>();
			
			// CheckedItems holds only ReportColumnsCheckedListItem objects, because Initialize
			// adds nothing else; any other item type would make this cast throw.
			foreach(ReportColumnsCheckedListItem item in this.chkReportColumns.CheckedItems)
			{
				if(!item.IsLocationLayerColumn)
				{
					columns.Add(item.Column);
				}
			}

			return columns;
		}

		/// <summary>
		/// Returns all columns from location layer which have been checked by the
		/// user.
		/// </summary>
		public List<Column> GetLocationLayerColumns()
		{
			List<Column> columns = new List<Column>();
			
			foreach(ReportColumnsCheckedListItem item in this.chkReportColumns.CheckedItems)
			{
				if(item.IsLocationLayerColumn)
				{
					columns.Add(item.Column);
				}
			}

			return columns;
		}

		#endregion	// Public methods

		#region l Event Handlers

		/// <summary>
		/// Updates the state of the "All" checkbox.
		/// </summary>
		private void updateSelectAllCheckBox()
		{
			// Set Check state of "SelectAll" ...

			if(this.chkReportColumns.CheckedItems.Count == 0)
			{
				// With an empty list, 0 checked items lead here, not to Checked, even though 0 ==
				// 0.
				this.chkSelectAll.CheckState = CheckState.Unchecked;
			}
			else if(this.chkReportColumns.CheckedItems.Count ==
				this.chkReportColumns.Items.Count)
			{
				this.chkSelectAll.CheckState = CheckState.Checked;
			}
			else
			{
				this.chkSelectAll.CheckState = CheckState.Indeterminate;
			}
		}

		/// <summary>
		/// Updates check state of all items if check state of "All" checkbox changes.
		/// </summary>
		private void Handle_chkSelectAll_CheckStateChanged(object sender, System.EventArgs e)
		{
			// Indeterminate is set only by code to show a partial selection; it is ignored here so
			// the list keeps the user's mix.
			bool listCheckState;

			if(this.chkSelectAll.CheckState == CheckState.Checked)
			{
				listCheckState = true;
			}
			else if(this.chkSelectAll.CheckState == CheckState.Unchecked)
			{
				listCheckState = false;
			}
			else
			{
				// user clicked on a "select all" checkbox 
				// with checkstate "indeterminate"
				return;
			}

			// Setting items here raises ItemCheck for each one; with the handler disabled it
			// cannot set the "All" box to Indeterminate partway through and re-enter this handler.
			this._itemCheckHandlerEnabled = false;
			for(int i = 0; i < this.chkReportColumns.Items.Count; i++)
			{
				this.chkReportColumns.SetItemChecked(i, listCheckState);
			}
			this._itemCheckHandlerEnabled = true;
		}

		/// <summary>
		/// Updates check state of "All" checkbox if single item is checked / unchecked.
		/// </summary>
		private void Handle_chkReportColumns_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			// ItemCheck fires before the item's state changes, so CheckedItems still holds the old
			// set; the counts below allow for that. Example: 5 items, 4 checked, fifth being
			// checked gives 4 + 1 == 5, so "All" becomes Checked.
			if(!this._itemCheckHandlerEnabled)
			{
				return;
			}

			// if item is being checked...
			if(e.NewValue == CheckState.Checked)
			{
				// if all other items are checked...
				if(this.chkReportColumns.CheckedItems.Count + 1 == 
					this.chkReportColumns.Items.Count)
				{
					this.chkSelectAll.CheckState = CheckState.Checked;
				}
				else
				{
					this.chkSelectAll.CheckState = CheckState.Indeterminate;
				}
			}
			else if(e.NewValue == CheckState.Unchecked)
			{
				// if item is being unchecked but no other items are checked...
				if(this.chkReportColumns.CheckedItems.Count == 1)
				{
					this.chkSelectAll.CheckState = CheckState.Unchecked;
				}
				else
				{
					this.chkSelectAll.CheckState = CheckState.Indeterminate;
				}
			}
		}
		
		/// <summary>
		/// Handles the click in the OK button
		/// </summary>
		private void Handle_btnOK_Click(object sender, System.EventArgs e)
		{
			// The OK button has no designer DialogResult, so this handler sets it. Assigning
			// DialogResult closes the modal form.
			this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Handles the click in the Cancel button
		/// </summary>
		private void Handle_btnCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}
		#endregion	// Event Handler

		#region l Auto generated code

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
		/// This method is required for Windows Form designer support.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmReportColumns));
			this.panel4 = new System.Windows.Forms.Panel();
			this.grbSeparator = new System.Windows.Forms.GroupBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.chkReportColumns = new System.Windows.Forms.CheckedListBox();
			this.chkSelectAll = new System.Windows.Forms.CheckBox();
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
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			this.btnOK.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// chkReportColumns
			// 
			resources.ApplyResources(this.chkReportColumns, "chkReportColumns");
			this.chkReportColumns.CheckOnClick = true;
			this.chkReportColumns.FormattingEnabled = true;
			this.chkReportColumns.Name = "chkReportColumns";
			// 
			// chkSelectAll
			// 
			resources.ApplyResources(this.chkSelectAll, "chkSelectAll");
			this.chkSelectAll.Name = "chkSelectAll";
			this.chkSelectAll.UseVisualStyleBackColor = true;
			// 
			// frmReportColumns
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.chkSelectAll);
			this.Controls.Add(this.chkReportColumns);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.panel4);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
			this.Name = "frmReportColumns";
			this.panel4.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#endregion	// Auto generated code
	}

	#region ReportColumnsCheckedListItem
	/// <summary>
	/// Checked list item used in the "Report Columns" dialog.
	/// </summary>
	internal class ReportColumnsCheckedListItem
	{
		/// <summary>
		/// Immutable pairing of a column with where it came from; the dialog never changes either
		/// after adding the item.
		/// </summary>
		private Column _column;
		private bool _isLocationLayerColumn;

		public ReportColumnsCheckedListItem(Column column, bool isLocationLayerColumn)
		{
			this._column = column;
			this._isLocationLayerColumn = isLocationLayerColumn;
		}

		public Column Column
		{
			get
			{
				return this._column;
			}
		}

		public bool IsLocationLayerColumn
		{
			get
			{
				return this._isLocationLayerColumn;
			}
		}

		public override string ToString()
		{
			// The list shows this text, so columns with the same name from different layers stay
			// distinguishable. Column.Layer must not be null.
			return this._column.Name + " [" + this._column.Layer.Name + "]";
		}
	}
	#endregion ReportColumnsCheckedListItem
}
