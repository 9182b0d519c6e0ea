/*
 * Lets the user pick and order columns by moving rows between an available list and a selected
 * list. AvailableColumns fills the available list with one row per column, holding its name, key
 * and original position. SelectedColumnKeys then moves the matching rows across, so it has to be
 * set after AvailableColumns. The add and remove buttons and double-clicks move the highlighted
 * rows either way, and the up and down buttons reorder a single selected row. Every move ends in
 * resizeColumns so the visible column fills its list, and callers read the chosen keys back in
 * on-screen order.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
	internal class ChooseLabelColumnsControl : System.Windows.Forms.UserControl
	{
		// --- Public Methods
		public ChooseLabelColumnsControl ()
		{
			// Must run first: the handlers below attach to list views and buttons that
			// InitializeComponent creates.
			InitializeComponent();

			btnAddSelected.Click += new System.EventHandler(btnAddSelected_Click);
			btnRemoveSelected.Click += new System.EventHandler(btnRemoveSelected_Click);

			lvAvailable.DoubleClick += new System.EventHandler(lvAvailable_DoubleClick);
			lvSelected.DoubleClick += new System.EventHandler(lvSelected_DoubleClick);

			// The comparer gets index 2, the subitem where AvailableColumns stores each column's
			// original position as text.
			this.lvAvailable.ListViewItemSorter = new ListViewItemComparer(2);
			


		}

		public SymeLor.GeoMarketing.Api.Column[] AvailableColumns
		{
			set
			{
				// Rows are appended without clearing the list, so setting this twice leaves each
				// column listed twice.
				for (int i = 0; i < value.Length; i++)
				{
					// Subitem 0 is the visible name, subitem 1 the key that SelectedColumnKeys
					// matches and returns, subitem 2 the array index.
					this.lvAvailable.Items.Add (new ListViewItem(new string[]{value[i].Name, value[i].Key, i.ToString()}));
				}
				this.resizeColumns();
			}
		}

		public string[] SelectedColumnKeys
		{
			get
			{
				// An empty selection yields null rather than an empty array, so callers must check
				// for null.
				if(lvSelected.Items.Count == 0)
				{
					return null;
				}

				string[] columns = new string[lvSelected.Items.Count];

				for(int i = 0; i < lvSelected.Items.Count; i++)
				{
					columns[i] = lvSelected.Items[i].SubItems[1].Text;
				}
				return columns;
			}
			set
			{
				if (value == null)
				{
					return;
				}
				// Keys are handled in the given order, so the selected list follows it. A key with
				// no available row is skipped, and a repeated key finds nothing the second time
				// because its row has already moved.
				for (int v = 0; v < value.Length; v ++)
				{
					string key = value[v];
					for (int i = 0; i < this.lvAvailable.Items.Count; i ++)
					{
						if (this.lvAvailable.Items[i].SubItems[1].Text == key)
						{
							ListViewItem lvi = this.lvAvailable.Items[i];
							this.lvAvailable.Items.Remove(lvi);
							this.lvSelected.Items.Add (lvi);
							// Stops at the first row with this key, so at most one row moves per
							// key.
							break;
						}
					}
				}
			}
		}

		

		private void btnAddSelected_Click(object sender, EventArgs e)
		{
			try
			{
				foreach(ListViewItem lvi in lvAvailable.SelectedItems)
				{
					lvAvailable.Items.Remove(lvi);
					lvSelected.Items.Add(lvi);
				}
				resizeColumns();
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException (this, exc);
			}
		}

		private void btnRemoveSelected_Click(object sender, EventArgs e)
		{
			try
			{
				foreach(ListViewItem lvi in lvSelected.SelectedItems)
				{
					lvSelected.Items.Remove(lvi);
					lvAvailable.Items.Add(lvi);
				}
				resizeColumns();
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException (this, exc);
			}
		}

		private void lvAvailable_DoubleClick (object sender, EventArgs e)
		{
			try
			{
				// A double-click with no row highlighted moves nothing and skips the resize.
				if (lvAvailable.SelectedItems.Count > 0)
				{
					foreach(ListViewItem lvi in lvAvailable.SelectedItems)
					{
						lvAvailable.Items.Remove(lvi);
						lvSelected.Items.Add(lvi);
					}
					resizeColumns();
				}
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException (this, exc);
			}
		}

		private void lvSelected_DoubleClick (object sender, EventArgs e)
		{
			try
			{
				if (lvSelected.SelectedItems.Count > 0)
				{
					foreach(ListViewItem lvi in lvSelected.SelectedItems)
					{
						lvSelected.Items.Remove(lvi);
						lvAvailable.Items.Add(lvi);
					}
					resizeColumns();
				}
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException (this, exc);
			}
		}

		private void resizeColumns ()
		{
			// Past eight rows the width leaves room for a vertical scrollbar. With a list 200
			// wide, 1-pixel borders and a 17-pixel scrollbar, the column is 181 wide with the
			// scrollbar and 198 without.
			if(lvAvailable.Items.Count > 8)
			{
				lvAvailable.Columns[0].Width = lvAvailable.Width - SystemInformation.VerticalScrollBarWidth - 2 * SystemInformation.BorderSize.Width;
			}
			else
			{
				lvAvailable.Columns[0].Width = lvAvailable.Width - 2 * SystemInformation.BorderSize.Width;
			}
			
			if(lvSelected.Items.Count > 8)
			{
				lvSelected.Columns[0].Width = lvSelected.Width - SystemInformation.VerticalScrollBarWidth - 2 * SystemInformation.BorderSize.Width;
			}
			else
			{
				lvSelected.Columns[0].Width = lvSelected.Width - 2 * SystemInformation.BorderSize.Width;
			}
		}

		private void btnUp_Click(object sender, EventArgs e)
		{
			try
			{
				// Acts only when exactly one row is highlighted; a multi-row selection is ignored.
				if(lvSelected.SelectedIndices.Count == 0 ||
					lvSelected.SelectedIndices.Count > 1)
				{
					return;
				}
				int selIndex = lvSelected.SelectedIndices[0];
				// The top row cannot move up. Otherwise the row is removed and reinserted one
				// place higher, so index 3 becomes 2.
				if(selIndex > 0)
				{
					System.Windows.Forms.ListViewItem lvSelItem = lvSelected.Items[selIndex];
					lvSelected.Items.RemoveAt(selIndex);
					lvSelected.Items.Insert(selIndex - 1, lvSelItem);
				}
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException (this, exc);
			}
		
		}

		private void btnDown_Click(object sender, EventArgs e)
		{
			try
			{
				if(lvSelected.SelectedIndices.Count == 0 ||
					lvSelected.SelectedIndices.Count > 1)
				{
					return;
				}
				int selIndex = lvSelected.SelectedIndices[0];
				// The last row cannot move down; any other row is reinserted one place lower.
				if(selIndex < lvSelected.Items.Count - 1)
				{
					ListViewItem lvSelItem = lvSelected.Items[selIndex];
					lvSelected.Items.RemoveAt(selIndex);
					lvSelected.Items.Insert(selIndex + 1, lvSelItem);
				}
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException (this, exc);
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// components stays null when the designer added no non-visual components.
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseLabelColumnsControl));
			this.lvSelected = new System.Windows.Forms.ListView();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.lvAvailable = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.btnRemoveSelected = new System.Windows.Forms.Button();
			this.btnAddSelected = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.btnDown = new System.Windows.Forms.Button();
			this.btnUp = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lvSelected
			// 
			this.lvSelected.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lvSelected.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {this.columnHeader2});
			this.lvSelected.FullRowSelect = true;
			this.lvSelected.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lvSelected.HideSelection = false;
			resources.ApplyResources(this.lvSelected, "lvSelected");
			this.lvSelected.Name = "lvSelected";
			this.lvSelected.ShowItemToolTips = true;
			this.lvSelected.UseCompatibleStateImageBehavior = false;
			this.lvSelected.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = GuiStrings.CreateCirclesFinishedStepTitle;
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			// 
			// lvAvailable
			// 
			this.lvAvailable.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lvAvailable.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
			this.lvAvailable.FullRowSelect = true;
			this.lvAvailable.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lvAvailable.HideSelection = false;
			resources.ApplyResources(this.lvAvailable, "lvAvailable");
			this.lvAvailable.Name = "lvAvailable";
			this.lvAvailable.ShowItemToolTips = true;
			this.lvAvailable.UseCompatibleStateImageBehavior = false;
			this.lvAvailable.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = GuiStrings.CreateCirclesFinishedStepTitle;
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// btnRemoveSelected
			// 
			this.btnRemoveSelected.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.btnRemoveSelected, "btnRemoveSelected");
			this.btnRemoveSelected.ForeColor = System.Drawing.SystemColors.Control;
			this.btnRemoveSelected.Name = "btnRemoveSelected";
			// 
			// btnAddSelected
			// 
			this.btnAddSelected.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.btnAddSelected, "btnAddSelected");
			this.btnAddSelected.ForeColor = System.Drawing.SystemColors.Control;
			this.btnAddSelected.Name = "btnAddSelected";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// btnDown
			// 
			this.btnDown.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.btnDown, "btnDown");
			this.btnDown.ForeColor = System.Drawing.SystemColors.Control;
			this.btnDown.Name = "btnDown";
			this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
			// 
			// btnUp
			// 
			this.btnUp.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.btnUp, "btnUp");
			this.btnUp.ForeColor = System.Drawing.SystemColors.Control;
			this.btnUp.Name = "btnUp";
			this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
			// 
			// ChooseLabelColumnsControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.lvSelected);
			this.Controls.Add(this.lvAvailable);
			this.Controls.Add(this.btnRemoveSelected);
			this.Controls.Add(this.btnAddSelected);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnDown);
			this.Controls.Add(this.btnUp);
			this.Name = "ChooseLabelColumnsControl";
			this.ResumeLayout(false);

		}
		#endregion
		
		// --- Private Attributes
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListView lvSelected;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ListView lvAvailable;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.Button btnRemoveSelected;
		private System.Windows.Forms.Button btnAddSelected;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnDown;
		private System.Windows.Forms.Button btnUp;
	}
}
