/*
 * Provides a two-list picker for choosing chart columns, with available columns on the left and
 * chosen columns on the right. Items move between the two ListViews through the arrow buttons or a
 * double-click, and btnUp and btnDown reorder the chosen list. That order is what
 * SelectedColumnKeys returns. Each item carries the column name, its key and its position in the
 * array given to AvailableColumns. AvailableColumns must be set before SelectedColumnKeys, because
 * the setter only moves keys it finds in lvAvailable. On every resize the lists and buttons are
 * laid out again and the single list column is sized to fit.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations.Charts.Version_15
{
	/// <summary>
	/// Summary description for ChooseChartColumnsControl.
	/// </summary>
	internal class ChooseChartColumnsControl : UserControl
	{
		/// <summary>
		/// constructor
		/// </summary>
		public ChooseChartColumnsControl()
		{
			// The lists and buttons are created here, so this call must come before the event
			// wiring below, which would otherwise dereference null fields.
			InitializeComponent();

			SizeChanged += new EventHandler(handle_Control_SizeChanged);
			btnAddSelected.Click += new EventHandler(handle_btnAddSelected_Click);
			btnRemoveSelected.Click += new EventHandler(handle_btnRemoveSelected_Click);
			lvAvailable.DoubleClick += new EventHandler(handle_lvAvailable_DoubleClick);
			lvSelected.DoubleClick += new EventHandler(handle_lvSelected_DoubleClick);
            btnUp.Click += new EventHandler(handle_btnUp_Click);
            btnDown.Click += new EventHandler(handle_btnDown_Click);

			// The sorter is built with 2, the position of the subitem that holds each column's
			// original index.
			lvAvailable.ListViewItemSorter = new ListViewItemComparer( 2 );
		}

        /// <summary>
        /// This property sets the available columns.
        /// </summary>
		public UnloadedColumn[] AvailableColumns {

			// Items are appended and the list is not cleared, so setting this twice lists every
			// column twice; a null array throws on value.Length.
			set {
				for( int i = 0; i < value.Length; i++ ) {
					// Subitem 0 is the visible name, subitem 1 the key read back by
					// SelectedColumnKeys, and subitem 2 the array position as text, for example
					// "0", "1", "2".
					lvAvailable.Items.Add(new ListViewItem( new string[] { value[i].Name, value[i].Key, i.ToString() } ) );
				}
				// Adding items can make a vertical scrollbar appear, which changes the usable
				// column width.
				resizeColumns();
			}
		}

        /// <summary>
        /// This property gets and sets the selected column keys
        /// </summary>
		public string[] SelectedColumnKeys {
			get {
				// An empty selection yields an empty array, never null.
				if( lvSelected.Items.Count == 0 ) {
					return new string[0];
				}

				string[] keys = new string[lvSelected.Items.Count];
				for( int i = 0; i < lvSelected.Items.Count; i++ ) {
					// The keys come out in the current top-to-bottom order of lvSelected, as
					// arranged by btnUp and btnDown.
					keys[i] = lvSelected.Items[i].SubItems[1].Text;
				}

				return keys;
			}
			set {
				// A null array leaves both lists unchanged.
				if( value == null ) {
					return;
				}

				// Keys absent from lvAvailable are skipped silently, and a repeated key is only
				// moved again if lvAvailable still holds another item with that key.
				for( int i = 0; i < value.Length; i++ ) {
					string currKey = value[i];

					for( int j = 0; j < lvAvailable.Items.Count; j++ ) {
						if( lvAvailable.Items[j].SubItems[1].Text == currKey ) {
							ListViewItem lvItem = lvAvailable.Items[j];
							// The same ListViewItem instance is moved, so its three subitems
							// travel with it.
							lvAvailable.Items.Remove(lvItem);
							lvSelected.Items.Add(lvItem);
							break;
						}
					}
				}
			}
		}

        /// <summary>
        /// This function resizes the columns.
        /// </summary>
		private void resizeColumns() {
			// For each list the single column is made as wide as the list minus both borders, and
			// minus the scrollbar when a vertical one shows; for example a width of 120 with a
			// 17-pixel scrollbar and 1-pixel borders gives 120 - 17 - 2 = 101.
			ScrollBars bars = Tools.GetVisibleScrollbars(lvAvailable);
			if( bars == ScrollBars.Both || bars == ScrollBars.Vertical) {
				lvAvailable.Columns[0].Width = lvAvailable.Width - SystemInformation.VerticalScrollBarWidth - 2*SystemInformation.BorderSize.Width;
			} else {
				lvAvailable.Columns[0].Width = lvAvailable.Width - 2*SystemInformation.BorderSize.Width;
			}

			bars = Tools.GetVisibleScrollbars(lvSelected);
			if( bars == ScrollBars.Both || bars == ScrollBars.Vertical) {
				lvSelected.Columns[0].Width = lvAvailable.Width - SystemInformation.VerticalScrollBarWidth - 2*SystemInformation.BorderSize.Width;
			} else {
				lvSelected.Columns[0].Width = lvAvailable.Width - 2*SystemInformation.BorderSize.Width;
			}
		}

        /// <summary>
        /// This function handles the btnAddSelected.Click event.
        /// </summary>
		private void handle_btnAddSelected_Click(object sender, System.EventArgs e) {
			// Failures go to GuiTools.HandleUnexpectedException instead of leaving the click
			// handler.
			try {
                foreach (ListViewItem currLVItem in lvAvailable.SelectedItems)
                {
                    lvAvailable.Items.Remove(currLVItem);
                    // Moved items are appended after the ones already chosen, so they land at the
                    // end of the key order.
                    lvSelected.Items.Add(currLVItem);
                }
				// The column widths are recomputed because moving items can show or hide the
				// vertical scrollbar in either list.
				resizeColumns();
			}
			catch ( Exception ex ) {
				GuiTools.HandleUnexpectedException( this, ex );
			}
		}

        /// <summary>
        /// This function handles the btnRemoveSelected.Click event.
        /// </summary>
		private void handle_btnRemoveSelected_Click(object sender, System.EventArgs e) {
			try {
                foreach (ListViewItem currLVItem in lvSelected.SelectedItems)
                {
                    lvSelected.Items.Remove(currLVItem);
                    lvAvailable.Items.Add(currLVItem);
                }
				resizeColumns();
			}
			catch ( Exception ex ) {
				GuiTools.HandleUnexpectedException( this, ex );
			}
		}

        /// <summary>
        /// This function handles the lvAvailable.DoubleClick event.
        /// </summary>
		private void handle_lvAvailable_DoubleClick(object sender, EventArgs e) {
			try {
				// Columns are only resized when something was selected, which a double-click on
				// empty space does not guarantee.
				if( lvAvailable.SelectedItems.Count > 0 ) {
                    foreach (ListViewItem currLVItem in lvAvailable.SelectedItems)
                    {
                        lvAvailable.Items.Remove(currLVItem);
                        lvSelected.Items.Add(currLVItem);
                    }
                    resizeColumns();
                }
			}
			catch( Exception ex ) {
				GuiTools.HandleUnexpectedException( this, ex );
			}
		}

        /// <summary>
        /// This function handles the lvSelected.DoubleClick event.
        /// </summary>
		private void handle_lvSelected_DoubleClick(object sender, EventArgs e) {
			try {
                if (lvSelected.SelectedItems.Count > 0)
                {
                    foreach (ListViewItem currLVItem in lvSelected.SelectedItems)
                    {
                        lvSelected.Items.Remove(currLVItem);
                        lvAvailable.Items.Add(currLVItem);
                    }
                    resizeColumns();
                }
            }
			catch( Exception ex ) {
				GuiTools.HandleUnexpectedException( this, ex );
			}
		}

        /// <summary>
        /// This function handles the btnUp.Click event.
        /// </summary>
        private void handle_btnUp_Click(object sender, EventArgs e)
        {
            try
            {
                // Reordering works only with exactly one selected item; none or several leave the
                // list unchanged.
                if (lvSelected.SelectedIndices.Count == 0 || lvSelected.SelectedIndices.Count > 1)
                    return;

                int index = lvSelected.SelectedIndices[0];
                // The first item cannot move up; otherwise the item at index 3, for example, is
                // removed and reinserted at index 2.
                if (index > 0)
                {
                    ListViewItem temp = lvSelected.Items[index];
                    lvSelected.Items.RemoveAt(index);
                    lvSelected.Items.Insert(index - 1, temp);
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// This function handles the btnDown.Click event.
        /// </summary>
        private void handle_btnDown_Click(object sender, EventArgs e)
        {
            try
            {
                if (lvSelected.SelectedIndices.Count == 0 || lvSelected.SelectedIndices.Count > 1)
                    return;

                int index = lvSelected.SelectedIndices[0];
                // The last item cannot move down, since Insert at Items.Count would go past the
                // end.
                if (index < (lvSelected.Items.Count - 1))
                {
                    ListViewItem temp = lvSelected.Items[index];
                    lvSelected.Items.RemoveAt(index);
                    lvSelected.Items.Insert(index + 1, temp);
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// This function handles the SizeChanged event.
        /// </summary>
		private void handle_Control_SizeChanged(object sender, EventArgs e) {

			// The two lists share what is left after one arrow button column and one up/down
			// column; a width of 300 with 30-pixel buttons gives (300 - 30 - 30) / 2 = 120.
			// Math.Round on a double rounds halves to even, so 120.5 becomes 120.
			lvAvailable.Width = (int)Math.Round((this.Width - btnAddSelected.Width - btnUp.Width) / 2.0);
			// The 10 pixels leave a margin below the label row.
			lvAvailable.Height = this.Height - lblAvailableColumns.Height - 10;

			lvSelected.Width = lvAvailable.Width;
			lvSelected.Height = lvAvailable.Height;
			// The arrow pair is centred vertically beside lvAvailable; a list height of 110 with
			// two 25-pixel buttons gives an offset of (110 - 25 - 25) / 2 = 30.
			int tmp = (int)Math.Round(((float)(lvAvailable.Height - btnAddSelected.Height - btnRemoveSelected.Height)) / 2.0);
			btnAddSelected.Location = new Point( lvAvailable.Right, lvAvailable.Top + tmp );
			btnRemoveSelected.Location = new Point( btnAddSelected.Left, btnAddSelected.Top + btnAddSelected.Height);
			// lvSelected is placed after the arrow buttons, so those must be positioned first.
			lvSelected.Location = new Point( btnAddSelected.Right, lvAvailable.Top );
			btnUp.Location = new Point( lvSelected.Right, btnAddSelected.Top );
			btnDown.Location = new Point( lvSelected.Right, btnRemoveSelected.Top );

			lblSelectedColumns.Location = new Point( lvSelected.Left, lblAvailableColumns.Top );

			// This runs after the new list widths are set, because the column widths are derived
			// from them.
			resizeColumns();
		}

		#region Local variable definitions
		//===================================

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The order of items in this list is the order of the keys returned by SelectedColumnKeys.
		/// </summary>
		private System.Windows.Forms.ListView lvSelected;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ListView lvAvailable;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.Button btnRemoveSelected;
		private System.Windows.Forms.Button btnAddSelected;
		private System.Windows.Forms.Label lblSelectedColumns;
		private System.Windows.Forms.Label lblAvailableColumns;
        private System.Windows.Forms.Button btnDown;
        private System.Windows.Forms.Button btnUp;

		#endregion Local variable definitions
		//===================================

		#region Component Designer generated code
		//===========================================
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the components container is disposed explicitly here; the child controls are
			// left to base.Dispose.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Designer generated method InitializeComponent()
		///<summary>DO NOT overwrite or modify this method's contents by using Code Editor! 
		/// Use Designer instead!</summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ChooseChartColumnsControl ) );
			lvSelected = new System.Windows.Forms.ListView();
			columnHeader2 = new System.Windows.Forms.ColumnHeader( );
			lvAvailable = new System.Windows.Forms.ListView();
			columnHeader1 = new System.Windows.Forms.ColumnHeader( );
			btnRemoveSelected = new System.Windows.Forms.Button();
			btnAddSelected = new System.Windows.Forms.Button();
			lblSelectedColumns = new System.Windows.Forms.Label();
			lblAvailableColumns = new System.Windows.Forms.Label();
			btnDown = new System.Windows.Forms.Button();
			btnUp = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lvSelected
			// 
			lvSelected.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			lvSelected.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					columnHeader2});
			lvSelected.FullRowSelect = true;
			lvSelected.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			lvSelected.HideSelection = false;
			resources.ApplyResources( lvSelected, "lvSelected" );
			this.lvSelected.Name = "lvSelected";
			this.lvSelected.ShowItemToolTips = true;
			this.lvSelected.UseCompatibleStateImageBehavior = false;
			this.lvSelected.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader2
			// 
			columnHeader2.Text = ToolbarCustomizerStrings.ImportToolsWizard_ImportingSubtitle;
			resources.ApplyResources( columnHeader2, "columnHeader2" );
			// 
			// lvAvailable
			// 
			lvAvailable.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			lvAvailable.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					 columnHeader1});
			lvAvailable.FullRowSelect = true;
			lvAvailable.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			lvAvailable.HideSelection = false;
			resources.ApplyResources( lvAvailable, "lvAvailable" );
			this.lvAvailable.Name = "lvAvailable";
			this.lvAvailable.ShowItemToolTips = true;
			this.lvAvailable.UseCompatibleStateImageBehavior = false;
			this.lvAvailable.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			columnHeader1.Text = ToolbarCustomizerStrings.ImportToolsWizard_ImportingSubtitle;
			resources.ApplyResources( columnHeader1, "columnHeader1" );
			// 
			// btnRemoveSelected
			// 
            this.btnRemoveSelected.Cursor = Cursors.Hand;
			resources.ApplyResources( btnRemoveSelected, "btnRemoveSelected" );
            btnRemoveSelected.ForeColor = SystemColors.Control;
            btnRemoveSelected.Image = IconResources.arrow_left_16;
			this.btnRemoveSelected.Name = "btnRemoveSelected";
			// 
			// btnAddSelected
			// 
            this.btnAddSelected.Cursor = Cursors.Hand;
			resources.ApplyResources( btnAddSelected, "btnAddSelected" );
            btnAddSelected.ForeColor = SystemColors.Control;
            btnAddSelected.Image = IconResources.arrow_right_16;
			this.btnAddSelected.Name = "btnAddSelected";
			// 
			// lblSelectedColumns
			// 
			resources.ApplyResources( lblSelectedColumns, "lblSelectedColumns" );
			this.lblSelectedColumns.Name = "lblSelectedColumns";
			// 
			// lblAvailableColumns
			// 
			resources.ApplyResources( lblAvailableColumns, "lblAvailableColumns" );
			this.lblAvailableColumns.Name = "lblAvailableColumns";
			// 
			// btnDown
			// 
            this.btnDown.Cursor = Cursors.Hand;
			resources.ApplyResources( btnDown, "btnDown" );
            btnDown.ForeColor = SystemColors.Control;
            btnDown.Image = IconResources.arrow_down_16;
			this.btnDown.Name = "btnDown";
			// 
			// btnUp
			// 
            this.btnUp.Cursor = Cursors.Hand;
			resources.ApplyResources( btnUp, "btnUp" );
            btnUp.ForeColor = SystemColors.Control;
            btnUp.Image = IconResources.arrow_up_16;
			this.btnUp.Name = "btnUp";
			// 
			// ChooseChartColumnsControl
			// 
			resources.ApplyResources( this, "$this" );
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add( this.lvSelected );
			this.Controls.Add( this.lvAvailable );
			this.Controls.Add( this.btnRemoveSelected );
			this.Controls.Add( this.btnAddSelected );
			this.Controls.Add( this.lblSelectedColumns );
			this.Controls.Add( this.lblAvailableColumns );
			this.Controls.Add( this.btnDown );
			this.Controls.Add( this.btnUp );
			this.MinimumSize = new System.Drawing.Size( 290, 135 );
			this.Name = "ChooseChartColumnsControl";
			this.ResumeLayout( false );

		}
		#endregion
		#endregion Component Designer generated code
	}
}
