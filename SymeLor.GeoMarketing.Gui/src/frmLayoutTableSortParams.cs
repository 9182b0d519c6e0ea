/*
 * Lets the user build an ordered list of sort columns for a table element in a layout, each with
 * an ascending or descending flag. Init fills the left list with one wrapper per column, taken
 * from the source layer's columns or, for constant-description tables, from the table's first row.
 * It then restores the element's current sort columns into the right list. Add and remove buttons
 * and double-clicks move entries between the lists, and SelectedColumns turns the right list, in
 * its order, into SortColumn objects.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui.Controls;

namespace SymeLor.GeoMarketing.Gui
{
	internal class frmLayoutTableSortParams : DefaultModalFormBase
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.ListBox lstColumns;

		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.ToolTip toolTip1;

		private SymeLor.GeoMarketing.Gui.Controls.SortListBox lstSelectedColumns;

		private System.ComponentModel.IContainer components;


		public frmLayoutTableSortParams()
		{
			InitializeComponent();
			this.Reset();
			this.InitStrings();
			base.HelpTopic = "sortieren.htm";
		}
		
		/// <summary>
		/// Returns false only when a data-bound element has no column keys, which is checked before
		/// any entry is added; otherwise it returns true, even with zero columns.
		/// </summary>
		public bool Init(TableElement element)
		{
			this.Reset();

            int count = element.ColumnCount;
            // For a transposed data-bound table, the number of entries comes from the rows instead
            // of the columns.
            if (element.DataSourceMode != TableDataSourceMode.ConstDescriptions && element.Transposed)
            {
                count = element.GetRowCount();
            }

			for (int i = 0; i < count; i++)
			{
                if (element.DataSourceMode != TableDataSourceMode.ConstDescriptions)
                {
                    int columnID = int.Parse("-2147483648");
                    if (element.ColumnKeys == null) return false;
                    // The column ID is the key parsed as an integer; when the key doesn't parse,
                    // TryParse sets columnID to 0.
                    int.TryParse(element.ColumnKeys[i], out columnID);
                    SortColumn sortColumn = new SortColumn(columnID, ColumnSortOrder.Ascending);
                    // The display name is looked up under the same key in the source layer's
                    // columns.
                    SortColumnWrapper wrapper = new SortColumnWrapper(sortColumn,
                        GuiComponentAccessor.Instance.RegioApplication.Project.Layers[element.SourceLayerKey].Columns[element.ColumnKeys[i]].Name);
                    this.lstColumns.Items.Add(wrapper);
                }
                else
                {
					// Constant-description tables use the position i as the column ID and the text
					// in row 0 as the name.
					SortColumn sortColumn = new SortColumn(i, ColumnSortOrder.Ascending);
					SortColumnWrapper wrapper = new SortColumnWrapper(sortColumn, element.GetText(0, i));
					this.lstColumns.Items.Add(wrapper);
                }
			}

			// Saved sort columns are matched to the listed entries by column ID, which keeps their
			// saved order and direction; constant-description tables start with an empty
			// selection.
			if (element.DataSourceMode != TableDataSourceMode.ConstDescriptions && element.SortColumns != null)
			{
				for (int j = 0; j < element.SortColumns.Length; j++)
				{
					foreach (SortColumnWrapper wrapper2 in lstColumns.Items)
					{
						if (wrapper2.SortColumn.ColumnID == element.SortColumns[j].ColumnID)
						{
							this.lstSelectedColumns.Items.Add(
								new SortItem(wrapper2, element.SortColumns[j].SortOrder == ColumnSortOrder.Ascending));
						}
					}
				}
			}

			if (this.lstColumns.Items.Count > 0) this.lstColumns.SelectedIndex = 0;

			return true;
		}

		/// <summary>
		/// Builds a new array on each read, but it sets the order on the wrapped SortColumn objects
		/// themselves, so the entries in the left list change as well.
		/// </summary>
		public SymeLor.GeoMarketing.Shared.SortColumn[] SelectedColumns
		{

			get {
				//keine feste Liste, weil für Tabelle ConstDescription kein SortColumn gebildet wird
			ArrayList sortCols = new ArrayList();
            SortColumnWrapper wrapper;

			for (int i = 0; i < lstSelectedColumns.Items.Count; i++)
			{
				wrapper = (SortColumnWrapper) ((SortItem) lstSelectedColumns.Items[i]).SortObject;
                bool ascending = ((SortItem) lstSelectedColumns.Items[i]).Ascending;

                if (ascending)
                    wrapper.SortColumn.SortOrder = ColumnSortOrder.Ascending;
                else
                    wrapper.SortColumn.SortOrder = ColumnSortOrder.Descending; 
     
                    sortCols.Add(wrapper.SortColumn);
			}
				return (SortColumn[])sortCols.ToArray(typeof(SortColumn)); 
			}
		}

		private void Reset()
		{
			this.lstColumns.Items.Clear();
			this.lstSelectedColumns.Items.Clear();
		}

		private void InitStrings()
		{
			this.btnOk.Text = GuiManager.StringTable.Get("ButtonText_OK");
			this.btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
			toolTip1.SetToolTip(this.lstSelectedColumns, GuiManager.StringTable.Get("frmColumnSortParams_ClickIcon"));
		}

		/// <summary>
		/// Compares wrappers by reference, which works because both lists hold the same wrapper
		/// instances.
		/// </summary>
		private bool ExistsInSelectedColumnList(SortColumnWrapper column)
		{
			for (int i = 0; i < this.lstSelectedColumns.Items.Count; i++)
			{
				SortColumnWrapper selectedColumn = (SortColumnWrapper) ((SortItem) this.lstSelectedColumns.Items[i]).SortObject;

				if (selectedColumn == column)
				{
					return true;
				}
			}

			return false;
		}


		private void AddColumn()
		{
			if (this.lstColumns.SelectedItem != null
					&& !this.ExistsInSelectedColumnList((SortColumnWrapper) this.lstColumns.SelectedItem))
			{
				// New entries start out ascending.
				this.lstSelectedColumns.Items.Add( new SortItem( this.lstColumns.SelectedItem, true));
			}
		}


		private void RemoveColumn()
		{
			if (lstSelectedColumns.SelectedItem != null) 
			{
				this.lstSelectedColumns.Items.Remove(lstSelectedColumns.SelectedItem);
			}
		}


		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.AddColumn();
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}


		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.RemoveColumn();
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}


		private void lstColumns_DoubleClick(object sender, System.EventArgs e)
		{
			try
			{
				this.AddColumn();
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}


		private void lstSelectedColumns_DoubleClick(object sender, System.EventArgs e)
		{
			try
			{
				this.RemoveColumn();
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}


		private void btnOk_Click(object sender, System.EventArgs e)
		{
			try
			{
				// btnOk gets no DialogResult from the designer, so setting it here is what closes
				// the modal form with OK.
				base.DialogResult = DialogResult.OK;
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}


		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			try
			{
				base.DialogResult = DialogResult.Cancel;
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLayoutTableSortParams));
			this.label1 = new System.Windows.Forms.Label();
			this.lstColumns = new System.Windows.Forms.ListBox();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnRemove = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.lstSelectedColumns = new SymeLor.GeoMarketing.Gui.Controls.SortListBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// lstColumns
			// 
			this.lstColumns.DrawMode = DrawMode.OwnerDrawFixed;
			resources.ApplyResources(this.lstColumns, "lstColumns");
			this.lstColumns.Name = "lstColumns";
			this.lstColumns.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.lstColumns_DrawItem);
			this.lstColumns.DoubleClick += new System.EventHandler(this.lstColumns_DoubleClick);
			// 
			// btnAdd
			// 
			this.btnAdd.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.btnAdd, "btnAdd");
			this.btnAdd.ForeColor = System.Drawing.SystemColors.Control;
			this.btnAdd.Image = (System.Drawing.Image)IconResources.arrow_right_16;
			this.btnAdd.Name = "btnAdd";
			this.toolTip1.SetToolTip(this.btnAdd, resources.GetString("btnAdd.ToolTip"));
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnRemove
			// 
			this.btnRemove.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.btnRemove, "btnRemove");
			this.btnRemove.ForeColor = System.Drawing.SystemColors.Control;
			this.btnRemove.Image = (System.Drawing.Image)IconResources.arrow_left_16;
			this.btnRemove.Name = "btnRemove";
			this.toolTip1.SetToolTip(this.btnRemove, resources.GetString("btnRemove.ToolTip"));
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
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
			// lstSelectedColumns
			// 
			this.lstSelectedColumns.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.lstSelectedColumns.FormattingEnabled = true;
			resources.ApplyResources(this.lstSelectedColumns, "lstSelectedColumns");
			this.lstSelectedColumns.Name = "lstSelectedColumns";
			this.lstSelectedColumns.DoubleClick += new System.EventHandler(this.lstSelectedColumns_DoubleClick);
			// 
			// frmLayoutTableSortParams
			// 
			this.AcceptButton = this.btnOk;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.lstSelectedColumns);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.lstColumns);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.btnRemove);
			this.Name = "frmLayoutTableSortParams";
			this.ResumeLayout(false);
		}


		/// <summary>
		/// lstColumns is owner-drawn: each entry is painted with its ToString text, which is the
		/// wrapper's Name, in highlight colours when selected and in the list's own colours
		/// otherwise.
		/// </summary>
		private void lstColumns_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{
			// Guard check
			if (e.Index < 0 || e.Index >= lstColumns.Items.Count) return;

			// Clip away the item rectangle (reason: overlaps scrollbars)
			e.Graphics.SetClip(new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height));

			if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)	//indiziert selektiertes Element
			{
				e.Graphics.Clear(SystemColors.Highlight);

				e.Graphics.DrawString(
					lstColumns.Items[e.Index].ToString(),
					lstColumns.Font,
					SystemBrushes.HighlightText,
					e.Bounds);
			}
			else
			{
				e.Graphics.Clear(lstColumns.BackColor);

				// Unlike the selected branch, which uses a shared system brush, this branch
				// creates its own brush and disposes it after drawing.
				using (SolidBrush brush = new SolidBrush(lstColumns.ForeColor))
				{
					e.Graphics.DrawString(
						lstColumns.Items[e.Index].ToString(),
						lstColumns.Font,
						brush,
						e.Bounds);
				}
			}

			// Reset clipping
			e.Graphics.ResetClip();
		}

		#endregion
	}

	/// <summary>
	/// Pairs a SortColumn with the display name shown in both lists; the SortColumn object is
	/// shared and its order is changed by SelectedColumns.
	/// </summary>
	internal class SortColumnWrapper
	{
		public SymeLor.GeoMarketing.Shared.SortColumn SortColumn { get; set; }

		public string Name { get; set; }


		public SortColumnWrapper(SymeLor.GeoMarketing.Shared.SortColumn column, string name)
		{
			this.SortColumn = column;
			this.Name = name;
		}


		public override string ToString()
		{
			return this.Name;
		}
	}
}
