/*
 * Modal dialog that edits a ColumnGroupMetaDataContainer in place. The left list shows the layer's
 * groups in the order of GroupProperties, and the checked list shows all layer columns. The ticks
 * mark which columns belong to the selected group. GroupColumnKeys, indexed by Column.Index, holds
 * one group key per column, with an empty string for no group. Ticks are written back by
 * SaveColKeys when the selection leaves a group and on OK. Adding, editing, deleting and moving
 * groups update GroupProperties at once, rebuilt from the list box so both keep the same order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.DataApi
{
	/// <summary>
	/// Dialog for assigning the columns of a layer to column groups.
	/// </summary>
	internal class frmColumnMetaData : DefaultModalFormBase
	{
		private ColumnGroupMetaDataContainer _LayerData;
		public ColumnGroupMetaDataContainer LayerData
		{
			get { return _LayerData; }
		}

		/// <summary>
		/// _ItemMoving mutes the selection handler while Up/Down remove and reinsert an item;
		/// _OldIndex is the list index of the group whose ticks are currently shown, -1 for none;
		/// _TooltipIndex is the column item the tooltip was last set for.
		/// </summary>
		private bool _ItemMoving = false;
		private int _OldIndex = -1;
		private int _TooltipIndex = -1;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListBox lbGroups;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnDeleteGroup;
		private System.Windows.Forms.Button btnAddGroup;
		private System.Windows.Forms.Button btnProperties;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckedListBox clbColumns;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Button btnDown;
		private System.Windows.Forms.Button btnUp;

		public frmColumnMetaData(ColumnGroupMetaDataContainer layerData)
		{
			_LayerData = layerData;
			
			InitializeComponent();
			// Columns are loaded before groups because selecting index 0 in
			// InitializeGroupProperties fires the selection handler, which reads the column items;
			// InitializeComponent must run first because it wires that handler.
			InitializeColumns();
			InitializeGroupProperties();
			InitStrings();
		}

		private void InitStrings()
		{
			this.HelpTopic = "spaltengruppen.htm";

			this.btnOk.Text = DataManager.StringTable.Get("ButtonText_OK");
			this.btnCancel.Text = DataManager.StringTable.Get("ButtonText_Cancel");
		}

		private void InitializeColumns()
		{
			clbColumns.Items.Clear();
			for(int i = 0; i < _LayerData.Layer.Columns.Count; i++)
			{
				// The items are the Column objects themselves, shown through their ToString; the
				// handlers cast them back to reach Column.Index.
				clbColumns.Items.Add(_LayerData.Layer.Columns[i]);
			}
		}

		private void InitializeGroupProperties()
		{
			for(int i = 0; i < _LayerData.GroupProperties.Length; i++)
			{
				lbGroups.Items.Add(_LayerData.GroupProperties[i]);
			}
			if (lbGroups.Items.Count > 0)
				lbGroups.SelectedIndex = 0;
		}

		private void btnAddGroup_Click(object sender, System.EventArgs e)
		{
			ColumnGroupProperties defaults = new ColumnGroupProperties(System.Drawing.Color.White, "", "", new string[] {""}, "");
			frmGroupProperties frm = new frmGroupProperties(defaults);

			if(frm.ShowDialog(this) == DialogResult.OK)
			{
				lbGroups.Items.Add(frm.GroupProperties);
				// The array is rebuilt one larger and refilled from the list box, so the new group
				// ends up last in both.
				_LayerData.GroupProperties = new ColumnGroupProperties[_LayerData.GroupProperties.Length + 1];
				for(int i = 0; i < lbGroups.Items.Count; i++)
				{
					_LayerData.GroupProperties[i] = (ColumnGroupProperties)lbGroups.Items[i];
				}

				// Selecting the new group fires the selection handler, which first saves the ticks
				// of the previously shown group and then loads the new group's ticks.
				lbGroups.SelectedItem = frm.GroupProperties;
			}
		}

		private void btnProperties_Click(object sender, System.EventArgs e)
		{
			if(lbGroups.SelectedItem == null)
				return;

			// A clone is edited so that cancelling the properties dialog leaves the listed group
			// unchanged; on OK the returned object replaces it in both the list and the array.
			ColumnGroupProperties clone = (ColumnGroupProperties)((ColumnGroupProperties)lbGroups.SelectedItem).Clone();
			frmGroupProperties frm = new frmGroupProperties(clone);
  
			if(frm.ShowDialog(this) == DialogResult.OK)
			{
				lbGroups.Items[lbGroups.SelectedIndex] = frm.GroupProperties;
				_LayerData.GroupProperties[lbGroups.SelectedIndex] = (ColumnGroupProperties)lbGroups.Items[lbGroups.SelectedIndex];
			}

		}

		private void lbGroups_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(_ItemMoving)
				return;

			// Ticks are saved under the old index before _OldIndex moves on; for example,
			// switching from group 0 to group 1 stores the current ticks with group 0's key, sets
			// _OldIndex to 1, then ticks each column whose key equals group 1's key.
			SaveColKeys();

			_OldIndex = lbGroups.SelectedIndex;

			clbColumns.BeginUpdate();

			for(int i = 0; i < clbColumns.Items.Count; i++)
			{
				SymeLor.GeoMarketing.Api.Column column = (SymeLor.GeoMarketing.Api.Column)clbColumns.Items[i];

				// GroupColumnKeys is indexed by column.Index, not by the list position i.
				if(lbGroups.SelectedItem != null && _LayerData.GroupColumnKeys[column.Index] == ((ColumnGroupProperties)lbGroups.SelectedItem).GroupKey)
				{
					clbColumns.SetItemChecked(i, true);
				}
				else
				{
					clbColumns.SetItemChecked(i, false);
				}
			}

			clbColumns.EndUpdate();
		}

		private void SaveColKeys()
		{
			// There is nothing to save when no group is shown, as on the first selection or after
			// a delete has set _OldIndex to -1.
			if(_OldIndex < 0 || _OldIndex >= lbGroups.Items.Count)
				return;

			for(int i=0; i < clbColumns.Items.Count; i++)
			{
				SymeLor.GeoMarketing.Api.Column column = (SymeLor.GeoMarketing.Api.Column)clbColumns.Items[i];

				// A ticked column takes this group's key even if it belonged to another group; an
				// unticked column loses its key only if that key is this group's, so membership in
				// other groups is kept.
				if(clbColumns.GetItemChecked(i))
				{
					_LayerData.GroupColumnKeys[column.Index] = ((ColumnGroupProperties)lbGroups.Items[_OldIndex]).GroupKey;
				}
				else if (_LayerData.GroupColumnKeys[column.Index] == ((ColumnGroupProperties)lbGroups.Items[_OldIndex]).GroupKey)
				{
					_LayerData.GroupColumnKeys[column.Index] = "";
				}
			}

			foreach(SymeLor.GeoMarketing.Api.Column column in clbColumns.CheckedItems)
			{
				_LayerData.GroupColumnKeys[column.Index] = ((ColumnGroupProperties)lbGroups.Items[_OldIndex]).GroupKey;
			}
		} 

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// Saves the shown group's ticks before the dialog closes with OK; Cancel skips this
			// step, but group additions, edits, deletions and moves are already in LayerData.
			SaveColKeys();
		}

		private void btnDeleteGroup_Click(object sender, System.EventArgs e)
		{
			if(lbGroups.SelectedItem == null)
				return;

			int currIndex = lbGroups.SelectedIndex;

			string groupKey = ((ColumnGroupProperties)lbGroups.SelectedItem).GroupKey;
			
			// No group is shown any more, so its ticks must not be saved into the group that
			// moves up into its index.
			_OldIndex = -1;
			for(int i = 0; i < clbColumns.Items.Count; i++)
			{
				clbColumns.SetItemChecked(i, false);
			}

			lbGroups.Items.RemoveAt(currIndex);

			_LayerData.GroupProperties = new ColumnGroupProperties[lbGroups.Items.Count];

			for(int i = 0; i < lbGroups.Items.Count; i++)
			{
				_LayerData.GroupProperties[i] = (ColumnGroupProperties)lbGroups.Items[i];
			}

			// Columns that pointed at the deleted group, compared by key, are set to no group.
			for(int i = 0; i < _LayerData.GroupColumnKeys.Length; i++)
			{
				if(_LayerData.GroupColumnKeys[i] == groupKey)
				{
					_LayerData.GroupColumnKeys[i] = "";
				}
			}
		}

		private void btnUp_Click(object sender, System.EventArgs e)
		{
			if(lbGroups.SelectedItem != null)
			{
				// Remove, Insert and setting SelectedIndex all raise SelectedIndexChanged; the
				// flag stops SaveColKeys and the reload from running midway, so the ticks on
				// screen stay those of the moved group.
				_ItemMoving = true;
				object item = lbGroups.SelectedItem;
				int index = lbGroups.SelectedIndex;
				if(index > 0)
				{
					lbGroups.Items.Remove(item);
					lbGroups.Items.Insert(index-1, item);
					lbGroups.SelectedIndex = index-1;
					// _OldIndex follows the moved group so its ticks are still saved under its
					// key; for example, moving index 2 up removes it, inserts it at 1 and sets
					// both the selection and _OldIndex to 1.
					_OldIndex = index-1;

					_LayerData.GroupProperties = new ColumnGroupProperties[_LayerData.GroupProperties.Length];

					for(int i = 0; i < lbGroups.Items.Count; i++)
					{
						_LayerData.GroupProperties[i] = (ColumnGroupProperties)lbGroups.Items[i];
					}
				}
				_ItemMoving = false;
			}
		}

		private void btnDown_Click(object sender, System.EventArgs e)
		{
			if(lbGroups.SelectedItem != null)
			{
				_ItemMoving = true;
				object item = lbGroups.SelectedItem;
				int index = lbGroups.SelectedIndex;
				// Stops at the last item, just as Up stops at index 0.
				if(index < lbGroups.Items.Count-1)
				{
					lbGroups.Items.Remove(item);
					lbGroups.Items.Insert(index+1, item);
					lbGroups.SelectedIndex = index+1;
					_OldIndex = index+1;

					_LayerData.GroupProperties = new ColumnGroupProperties[_LayerData.GroupProperties.Length];

					for(int i = 0; i < lbGroups.Items.Count; i++)
					{
						_LayerData.GroupProperties[i] = (ColumnGroupProperties)lbGroups.Items[i];
					}
				}
				_ItemMoving = false;
			}
		}

		private void clbColumns_MouseHover(object sender, System.EventArgs e)
		{
			ShowToolTip();
		}

		private void ShowToolTip()
		{
			// IndexFromPoint returns -1 when the pointer is not over an item, and then no tooltip
			// is set.
			_TooltipIndex = clbColumns.IndexFromPoint(clbColumns.PointToClient(Control.MousePosition));

			if(_TooltipIndex > -1)
			{
				this.PointToClient(Control.MousePosition);
                
				toolTip1.SetToolTip(this.clbColumns, clbColumns.Items[_TooltipIndex].ToString());
			}
		}

		private void clbColumns_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The tooltip is set again only when the pointer moves onto a different item, so not
			// every mouse move calls SetToolTip.
			if(_TooltipIndex != clbColumns.IndexFromPoint(e.Location))
				ShowToolTip();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmColumnMetaData));
			this.lbGroups = new System.Windows.Forms.ListBox();
			this.label1 = new System.Windows.Forms.Label();
			this.btnDeleteGroup = new System.Windows.Forms.Button();
			this.btnAddGroup = new System.Windows.Forms.Button();
			this.btnProperties = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.clbColumns = new System.Windows.Forms.CheckedListBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.btnDown = new System.Windows.Forms.Button();
			this.btnUp = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lbGroups
			// 
			this.lbGroups.FormattingEnabled = true;
			resources.ApplyResources(this.lbGroups, "lbGroups");
			this.lbGroups.Name = "lbGroups";
			this.lbGroups.SelectedIndexChanged += new System.EventHandler(this.lbGroups_SelectedIndexChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// btnDeleteGroup
			// 
			resources.ApplyResources(this.btnDeleteGroup, "btnDeleteGroup");
			this.btnDeleteGroup.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnDeleteGroup.ForeColor = System.Drawing.SystemColors.Control;
			this.btnDeleteGroup.Name = "btnDeleteGroup";
			this.toolTip1.SetToolTip(this.btnDeleteGroup, resources.GetString("btnDeleteGroup.ToolTip"));
			this.btnDeleteGroup.Click += new System.EventHandler(this.btnDeleteGroup_Click);
			// 
			// btnAddGroup
			// 
			resources.ApplyResources(this.btnAddGroup, "btnAddGroup");
			this.btnAddGroup.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnAddGroup.ForeColor = System.Drawing.SystemColors.Control;
			this.btnAddGroup.Name = "btnAddGroup";
			this.toolTip1.SetToolTip(this.btnAddGroup, resources.GetString("btnAddGroup.ToolTip"));
			this.btnAddGroup.Click += new System.EventHandler(this.btnAddGroup_Click);
			// 
			// btnProperties
			// 
			resources.ApplyResources(this.btnProperties, "btnProperties");
			this.btnProperties.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnProperties.ForeColor = System.Drawing.SystemColors.Control;
			this.btnProperties.Name = "btnProperties";
			this.toolTip1.SetToolTip(this.btnProperties, resources.GetString("btnProperties.ToolTip"));
			this.btnProperties.Click += new System.EventHandler(this.btnProperties_Click);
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
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// clbColumns
			// 
			this.clbColumns.CheckOnClick = true;
			this.clbColumns.FormattingEnabled = true;
			resources.ApplyResources(this.clbColumns, "clbColumns");
			this.clbColumns.Name = "clbColumns";
			this.clbColumns.MouseHover += new System.EventHandler(this.clbColumns_MouseHover);
			this.clbColumns.MouseMove += new System.Windows.Forms.MouseEventHandler(this.clbColumns_MouseMove);
			// 
			// btnDown
			// 
			this.btnDown.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.btnDown, "btnDown");
			this.btnDown.ForeColor = System.Drawing.SystemColors.Control;
			this.btnDown.Name = "btnDown";
			this.toolTip1.SetToolTip(this.btnDown, resources.GetString("btnDown.ToolTip"));
			this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
			// 
			// btnUp
			// 
			this.btnUp.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.btnUp, "btnUp");
			this.btnUp.ForeColor = System.Drawing.SystemColors.Control;
			this.btnUp.Name = "btnUp";
			this.toolTip1.SetToolTip(this.btnUp, resources.GetString("btnUp.ToolTip"));
			this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
			// 
			// frmColumnMetaData
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.btnDown);
			this.Controls.Add(this.btnUp);
			this.Controls.Add(this.clbColumns);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnProperties);
			this.Controls.Add(this.btnDeleteGroup);
			this.Controls.Add(this.btnAddGroup);
			this.Controls.Add(this.lbGroups);
			this.Controls.Add(this.label1);
			this.Name = "frmColumnMetaData";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
