/*
 * A modal dialog that edits an ordered list of layer column descriptions: the user can add
 * columns, delete them, or reorder them with the up and down buttons or by drag and drop. Init
 * fills the list and records which column keys are protected from deletion. After the dialog
 * closes, the caller reads GetResult for the final order and DeletedColumnKeys for the existing
 * columns that were removed. The list items are the LayerColumnDescription objects themselves, so
 * every reordering moves those same instances. The mouse and drag handlers share the drag fields:
 * MouseDown records the source index that DragDrop later uses.
 */
using System; 
using System.Collections; 
using System.ComponentModel; 
using System.Drawing; 
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api; 


using SymeLor.GeoMarketing.Shared; 
namespace SymeLor.GeoMarketing.Gui
{ 
	internal class frmTableStructure : DefaultModalFormBase 
	{ 

        #region Elements

        private System.Windows.Forms.ListBox lstColumns;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnNewColumn;
        private System.Windows.Forms.Button btnDeleteColumns;
        private System.Windows.Forms.Button btnDown;
        private System.Windows.Forms.Button btnUp;
		private System.ComponentModel.IContainer components;
        private ToolTip toolTip1;
        #endregion

		#region Members

		
		private bool _BaseLayerColumns;
		/// <summary>
		/// Captured from the working area origin when MouseMove starts a drag; QueryContinueDrag
		/// subtracts it from the cursor position before comparing with the form bounds.
		/// </summary>
		private Point _ScreenOffset;
		/// <summary>
		/// Set by DragOver to the list index under the cursor, or -1 when no item is there.
		/// </summary>
		private int _IndexOfItemUnderMouseToDrop; 
		/// <summary>
		/// Index of the item under the cursor at mouse-down; MouseMove drags and removes the item
		/// at this index.
		/// </summary>
		private int _IndexOfItemUnderMouseToDrag;
		/// <summary>
		/// A DragSize-sized rectangle centred on the mouse-down point. MouseMove starts a drag only
		/// after the left button leaves it, and Rectangle.Empty means no drag is pending.
		/// </summary>
		private Rectangle _DragBoxFromMouseDown; 
		/// <summary>
		/// Source index of the pressed item, which DragDrop uses to place and remove the moved
		/// item.
		/// </summary>
		private int _OriIndex; 
		private int _NewIndex;


		/// <summary>
		/// Keys matched by string equality in IsColumnDeletable; these columns stay in the list
		/// when a delete is requested.
		/// </summary>
		private ArrayList _NotDeletableColumnKeys = new ArrayList();
		/// <summary>
		/// Keys of existing columns the user deleted; new, unsaved columns never add an entry.
		/// </summary>
		private ArrayList _DeletedColumns = new ArrayList();
        
		#endregion

		#region Public Interface
		/// <summary>
		/// The button handlers are attached here, while the list's mouse and drag handlers are
		/// attached in InitializeComponent.
		/// </summary>
		public frmTableStructure()
		{ 
			//
			// Required designer variables.
			//
			InitializeComponent();

			InitStrings();
            HelpTopic = "Layertabelle.htm";

			btnNewColumn.Click += new EventHandler(btnNewColumn_Click);
			btnDeleteColumns.Click += new EventHandler(btnDeleteColumns_Click);
			btnDown.Click += new EventHandler(btnDown_Click);
			btnUp.Click += new EventHandler(btnUp_Click);
			btnOk.Click += new EventHandler(btnOk_Click);
			btnCancel.Click += new EventHandler(btnCancel_Click);
		}

        /// <summary>
        /// -1 means no item is under the cursor. MouseMove changes the tooltip only when this index
        /// changes.
        /// </summary>
        private int _HoveredIndex=-1;
		#endregion
        
		#region Public Interface

		/// <summary>
		/// Items are appended, so a second call would add them again after the first set. The first
		/// item is selected when the list is not empty.
		/// </summary>
		public void Init(LayerColumnDescription[] LayerColumns, string[] NotDeletableColumnKeys, bool BaseLayerColumns)
		{
            for (int i = 0; i < LayerColumns.Length; i++)
			{
				lstColumns.Items.Add(LayerColumns[i]);
			}
            for (int i = 0; i < NotDeletableColumnKeys.Length; i++)
            {
                _NotDeletableColumnKeys.Add(NotDeletableColumnKeys[i]);
            }
			if(lstColumns.Items.Count > 0)
			{
				lstColumns.SelectedIndex = 0;
			}

			_BaseLayerColumns = BaseLayerColumns;
		}

		/// <summary>
		/// Returns the descriptions in their current list order, which includes new items and
		/// leaves out deleted ones.
		/// </summary>
		public LayerColumnDescription[] GetResult()
		{
			LayerColumnDescription[] result = new LayerColumnDescription[lstColumns.Items.Count];
            for (int i = 0; i < lstColumns.Items.Count; i++)
			{
				result[i] = (LayerColumnDescription)lstColumns.Items[i];
			}
			return result;
		}

		public string[] DeletedColumnKeys
		{
			// ToArray(typeof(string)) yields a typed string[], so the cast always holds for the
			// string keys stored here.
			get { return (string[])_DeletedColumns.ToArray(typeof(string)); }
		}

		#endregion

		#region Private Helpers

		private void InitStrings()
		{
			this.btnOk.Text				  = GuiManager.StringTable.Get("ButtonText_OK");
			this.btnCancel.Text				  = GuiManager.StringTable.Get("ButtonText_Cancel");
		}

        /// <summary>
        /// A linear search through the protected keys; it returns false at the first key equal to
        /// Key.
        /// </summary>
        private bool IsColumnDeletable(string Key)
        {
            for (int i = 0; i < _NotDeletableColumnKeys.Count; i++)
            {
                if (Key == (string)_NotDeletableColumnKeys[i])
                {
                    return false;
                }
            }
            return true;
        }
		#endregion

		#region Event Handlers

		private void btnNewColumn_Click(object sender, EventArgs e)
		{
			try
			{
				frmGetNewColumn form = new frmGetNewColumn();
				// Passes a title and presets for the new-column dialog, starting it with the
				// Double type.
				form.SetParams(GuiManager.StringTable.Get("str_DefNewColumnTitle"), LayerColumnType.Double, true, 2, 20);
				form.StartPosition = FormStartPosition.CenterScreen;
				if(form.ShowDialog(this) == DialogResult.OK)
				{
					LayerColumnDescription description = LayerColumnDescription.CreateDefault();
					description.Name = form.ColumnName;
					description.Type = form.ColumnType;
					description.ShowSeparator = form.FormatValues;
					description.DecimalPlaces = form.DecCount;
					description.Length = form.Length;
					description.MultiLine = false;
					description.IsNumeric = (description.Type != LayerColumnType.Text);
					description.DisplayStyle = ColumnDisplayStyle.Absolute;
					description.Textcolor = Color.Black;
					description.Backcolor = Color.White;
					description.TableFont = GuiConstants.DefaultTableFont;
					// A null Column marks the description as new, so deleting it later records no
					// key in _DeletedColumns.
					description.Column = null;
					description.IsHyperLink = false;

					lstColumns.Items.Add(description);
				}
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void btnDeleteColumns_Click(object sender, EventArgs e)
		{
			try
			{
				if(lstColumns.SelectedItems.Count == 0)
				{
					return;
				}
				LayerColumnDescription[] deleteCandidates = new LayerColumnDescription[lstColumns.SelectedItems.Count];
				// The selection is copied first, because removing items changes SelectedItems
				// while the loop runs.
				lstColumns.SelectedItems.CopyTo(deleteCandidates, 0);
                for (int i = 0; i < deleteCandidates.Length; i++)
				{
					// Casting to object compares the reference itself, bypassing any == operator
					// defined on the column type. Protected existing columns are skipped silently
					// and stay in the list.
					if ((object)deleteCandidates[i].Column == null || IsColumnDeletable(deleteCandidates[i].Column.Key))
					{
						if (deleteCandidates[i].Column != null)
						{
							_DeletedColumns.Add(deleteCandidates[i].Column.Key);
						}
						lstColumns.Items.Remove(deleteCandidates[i]);
					}
				}
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		
		private void btnDown_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(lstColumns.SelectedItems.Count == 0)
				{
					return;
				}

                ArrayList result = new ArrayList();
				ArrayList selectedItems = new ArrayList();
				ArrayList skippedItems = new ArrayList();
                // Selected items are held back in skippedItems until the next unselected item is
                // added, then placed after it. Example with B and D selected in A B C D: A is
                // added, B is held, C is added and B follows, giving A C B. D is held and then
                // flushed at the end, giving A C B D.
                for (int idx = 0; idx < lstColumns.Items.Count; idx++)
				{
					if(lstColumns.GetSelected(idx))
					{
						skippedItems.Add(lstColumns.Items[idx]);
						selectedItems.Add(lstColumns.Items[idx]);
					}
					else
					{
						result.Add(lstColumns.Items[idx]);
						if(skippedItems.Count > 0)
						{
							result.AddRange(skippedItems);
							skippedItems.Clear();
						}
					}
				}
				// Selected items at the very end have no unselected item after them, so they are
				// appended unchanged.
				if(skippedItems.Count > 0)
				{
					result.AddRange(skippedItems);
					skippedItems.Clear();
				}
				lstColumns.Items.Clear();
				lstColumns.Items.AddRange((object[])result.ToArray(typeof(object)));
                for (int idx = 0; idx < selectedItems.Count; idx++)
				{
					// Each moved item is found again by IndexOf, so its selection survives the
					// rebuild of the list.
					lstColumns.SetSelected(lstColumns.Items.IndexOf(selectedItems[idx]), true);
				}
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void btnUp_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(lstColumns.SelectedItems.Count == 0)
				{
					return;
				}

                ArrayList result = new ArrayList();
				ArrayList selectedItems = new ArrayList();
				ArrayList skippedItems = new ArrayList();
                // Selected items are added at once, while each unselected item waits until the
                // next unselected item arrives, so a selected item moves above the unselected item
                // before it. Example with B and D selected in A B C D: A is held, B is added, C
                // flushes A and is held, D is added, and the end flushes C, giving B A D C.
                for (int idx = 0; idx < lstColumns.Items.Count; idx++)
				{
					if(lstColumns.GetSelected(idx))
					{
						result.Add(lstColumns.Items[idx]);
						selectedItems.Add(lstColumns.Items[idx]);
					}
					else
					{
						if(skippedItems.Count > 0)
						{
							result.AddRange(skippedItems);
							skippedItems.Clear();
						}
						skippedItems.Add(lstColumns.Items[idx]);
					}
				}
				if(skippedItems.Count > 0)
				{
					result.AddRange(skippedItems);
					skippedItems.Clear();
				}
				lstColumns.Items.Clear();
				lstColumns.Items.AddRange((object[])result.ToArray(typeof(object)));
                for (int idx = 0; idx < selectedItems.Count; idx++)
				{
					lstColumns.SetSelected(lstColumns.Items.IndexOf(selectedItems[idx]), true);
				}
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			try
			{
				// Setting DialogResult closes the modal dialog; btnCancel also has
				// DialogResult.Cancel set in the designer.
				this.DialogResult = DialogResult.OK;
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			try
			{
				this.DialogResult = DialogResult.Cancel;
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTableStructure));
            this.lstColumns = new System.Windows.Forms.ListBox();
            this.btnNewColumn = new System.Windows.Forms.Button();
            this.btnDeleteColumns = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnDown = new System.Windows.Forms.Button();
            this.btnUp = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // lstColumns
            // 
            this.lstColumns.AllowDrop = true;
            resources.ApplyResources(this.lstColumns, "lstColumns");
            this.lstColumns.Name = "lstColumns";
            this.lstColumns.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lstColumns.DragDrop += new System.Windows.Forms.DragEventHandler(this.Handle_lbColumns_DragDrop);
            this.lstColumns.DragEnter += new System.Windows.Forms.DragEventHandler(this.Handle_lbColumns_DragEnter);
            this.lstColumns.DragOver += new System.Windows.Forms.DragEventHandler(this.Handle_lbColumns_DragOver);
            this.lstColumns.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.Handle_lbColumns_QueryContinueDrag);
            this.lstColumns.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Handle_lbColumns_MouseDown);
            this.lstColumns.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Handle_lbColumns_MouseMove);
            this.lstColumns.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Handle_lbColumns_MouseUp);
            // 
            // btnNewColumn
            // 
            resources.ApplyResources(this.btnNewColumn, "btnNewColumn");
            this.btnNewColumn.Name = "btnNewColumn";
            // 
            // btnDeleteColumns
            // 
            resources.ApplyResources(this.btnDeleteColumns, "btnDeleteColumns");
            this.btnDeleteColumns.Name = "btnDeleteColumns";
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
            this.btnOk.Name = "btnOk";
            // 
            // btnDown
            // 
            resources.ApplyResources(this.btnDown, "btnDown");
            this.btnDown.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnDown.ForeColor = System.Drawing.SystemColors.Control;
            this.btnDown.Image = global::SymeLor.GeoMarketing.Gui.IconResources.navigate_down;
            this.btnDown.Name = "btnDown";
            this.toolTip1.SetToolTip(this.btnDown, resources.GetString("btnDown.ToolTip"));
            // 
            // btnUp
            // 
            resources.ApplyResources(this.btnUp, "btnUp");
            this.btnUp.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnUp.ForeColor = System.Drawing.SystemColors.Control;
            this.btnUp.Image = global::SymeLor.GeoMarketing.Gui.IconResources.navigate_up;
            this.btnUp.Name = "btnUp";
            this.toolTip1.SetToolTip(this.btnUp, resources.GetString("btnUp.ToolTip"));
            // 
            // frmTableStructure
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.lstColumns);
            this.Controls.Add(this.btnDown);
            this.Controls.Add(this.btnUp);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnDeleteColumns);
            this.Controls.Add(this.btnNewColumn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.Name = "frmTableStructure";
            this.ResumeLayout(false);

		}
        #endregion
        #endregion


        /// <summary>
        /// Begin Drag and Drop
        /// </summary>
        private void Handle_lbColumns_MouseDown(object sender, MouseEventArgs e)
        {
            // DoDragDrop blocks until the drag ends, so the lines after it run only once the item
            // has been dropped or the drag cancelled.
            if (((ListBox)sender).Items.Count == 0)
            {
                return;
            }
            // IndexFromPoint returns -1 when the point is below the last item, and nothing is
            // dragged then.
            _OriIndex = ((ListBox)sender).IndexFromPoint(e.X, e.Y);

            if (_OriIndex < 0)
                return;

            LayerColumnDescription lcd = (LayerColumnDescription)((ListBox)sender).Items[_OriIndex];
            DragDropEffects dde = ((ListBox)sender).DoDragDrop(lcd, DragDropEffects.Move);

            _IndexOfItemUnderMouseToDrag = ((ListBox)sender).IndexFromPoint(e.X, e.Y);

            if (_IndexOfItemUnderMouseToDrag != ListBox.NoMatches)
            {
                Size dragSize = SystemInformation.DragSize;
                _DragBoxFromMouseDown = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
            }
            else
            {
                _DragBoxFromMouseDown = Rectangle.Empty;
            }
        }

        /// <summary>
        /// End Drag and Drop
        /// </summary>
        private void Handle_lbColumns_MouseUp(object sender, MouseEventArgs e)
        {
            _DragBoxFromMouseDown = Rectangle.Empty;
        }

        /// <summary>
        /// During Drag and Drop
        /// </summary>
        private void Handle_lbColumns_MouseMove(object sender, MouseEventArgs e)
        {
            // Switching the tooltip off before setting the text and on again afterwards makes it
            // show the newly hovered column's name.
            int index = lstColumns.IndexFromPoint(e.Location);
            if (_HoveredIndex != index)
            {
                _HoveredIndex = index;
                if (_HoveredIndex > -1)
                {
                    this.toolTip1.Active = false;
                    toolTip1.SetToolTip(this.lstColumns, ((LayerColumnDescription)this.lstColumns.Items[_HoveredIndex]).Name);
                    this.toolTip1.Active = true;
                }
                else
                    this.toolTip1.Active = false;
            }

            // A second drag starts only while the left button is held and the cursor has left the
            // drag box recorded at mouse-down.
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left && _DragBoxFromMouseDown != Rectangle.Empty && !_DragBoxFromMouseDown.Contains(e.X, e.Y))
            {
                _ScreenOffset = SystemInformation.WorkingArea.Location;
                object draggedItem = ((ListBox)sender).Items[_IndexOfItemUnderMouseToDrag];
                DragDropEffects dde = ((ListBox)sender).DoDragDrop(((LayerColumnDescription)((ListBox)sender).Items[_IndexOfItemUnderMouseToDrag]), DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll);

                // After a move, the source entry is removed only when the dragged instance is no
                // longer in the list, and the selection goes to the item above it or to the first
                // item.
                if (dde == DragDropEffects.Move && !((ListBox)sender).Items.Contains(draggedItem))
                {
                    ((ListBox)sender).Items.RemoveAt(_IndexOfItemUnderMouseToDrag);

                    if (_IndexOfItemUnderMouseToDrag > 0)
                        ((ListBox)sender).SelectedIndex = _IndexOfItemUnderMouseToDrag - 1;
                    else
                    {
                        if (((ListBox)sender).Items.Count > 0)
                            ((ListBox)sender).SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// End of Drag - Check to Move
        /// </summary>
        private void Handle_lbColumns_DragOver(object sender, DragEventArgs e)
        {
            // Only LayerColumnDescription data is accepted, and only as a move; DragOver also
            // records the item under the cursor.
            if (e.Data.GetDataPresent(typeof(LayerColumnDescription)) == false)
            {
                e.Effect = DragDropEffects.None;
            }
            else
            {
                if ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
                {
                    e.Effect = DragDropEffects.Move;

                }
                else
                    e.Effect = DragDropEffects.None;

                _IndexOfItemUnderMouseToDrop = ((ListBox)sender).IndexFromPoint(((ListBox)sender).PointToClient(new Point(e.X, e.Y)));
            }
        }


        /// <summary>
        /// End of Drag and Drop
        /// </summary>
        private void Handle_lbColumns_DragDrop(object sender, DragEventArgs e)
        {
            // Example of moving index 1 to 3 in A B C D E: inserting at 4 gives A B C D B E, and
            // removing index 1 gives A C D B E. Moving index 3 to 1 inserts at 1, giving A D B C D
            // E, and then removes index 4, giving A D B C E. A drop below the last item appends
            // the item and removes the original, and a drop on the same index changes nothing.
            if (e.Data.GetDataPresent(typeof(LayerColumnDescription)))
            {
                LayerColumnDescription lcd = (LayerColumnDescription)e.Data.GetData(typeof(LayerColumnDescription));
                _NewIndex = ((ListBox)sender).IndexFromPoint(((ListBox)sender).PointToClient(new Point(e.X, e.Y)));

                if (_NewIndex != _OriIndex)
                {
                    if (_NewIndex > -1)
                    {
                        if (_NewIndex > _OriIndex)
                        {
                            ((ListBox)sender).Items.Insert(_NewIndex + 1, lcd);
                            ((ListBox)sender).Items.RemoveAt(_OriIndex);
                        }
                        else
                        {
                            ((ListBox)sender).Items.Insert(_NewIndex, lcd);
                            ((ListBox)sender).Items.RemoveAt(_OriIndex + 1);
                        }

                        return;
                    }
                    else
                    {
                        ((ListBox)sender).Items.Add(lcd);
                        ((ListBox)sender).Items.RemoveAt(_OriIndex);
                    }

                }
            }

        }

        /// <summary>
        /// Cancels the drag when the mouse leaves the form
        /// </summary>
        private void Handle_lbColumns_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // The drag is cancelled when the cursor, shifted by the working area origin, lies
            // outside the form's desktop bounds on any side.
            if (null != sender)
            {
                Form myForm = ((ListBox)sender).FindForm();
                if (((Control.MousePosition.X - _ScreenOffset.X) < myForm.DesktopBounds.Left)
                || ((Control.MousePosition.X - _ScreenOffset.X) > myForm.DesktopBounds.Right)
                || ((Control.MousePosition.Y - _ScreenOffset.Y) < myForm.DesktopBounds.Top)
                || ((Control.MousePosition.Y - _ScreenOffset.Y) > myForm.DesktopBounds.Bottom))
                {
                    e.Action = DragAction.Cancel;
                    return;
                }
            }
        }

        private void Handle_lbColumns_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.Text))
            {
                e.Effect = DragDropEffects.Move;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }
    } 
} 
