/*
 * A WinForms control that lets the user pair source columns with the columns of a target layer in
 * a seven-column FarPoint Spread grid. Setting ImportLayer or Geocode runs init, which builds one
 * row per layer column and empties _MatchedColumns, the list that holds one entry per grid row.
 * Users then drag source column wrappers onto a row to match it, or onto the empty area to append
 * a new column row. Clicks on columns 4, 5 and 6 change a row's action, its initialize flag and
 * which row is the single key row. ImportColumnConfigs and TransferColumnConfigs read the result
 * back out of _MatchedColumns.
 */
using System;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using System.Globalization;

using SymeLor.GeoMarketing.Api;


using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Grid layout by column index: 0 source type image, 1 source wrapper, 2 layer type image, 3
	/// layer column, 4 action (image toggle, or combo box in transfer mode), 5 initialize checkbox,
	/// 6 key-row marker. Every handler addresses cells by these indexes.
	/// </summary>
	internal class LayerImportControl : System.Windows.Forms.UserControl
	{
		#region Controls

		/// <summary>
		/// The only grid. Its single sheet is set to seven columns in InitializeComponent.
		/// </summary>
		private FarPoint.Win.Spread.FpSpread fpSpread1;
		private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;

		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList ilTypesOld;
		private System.Windows.Forms.ImageList ilCommands;
		/// <summary>
		/// When true, init hides columns 4 to 6 and CellClick ignores clicks right of column 3.
		/// </summary>
		private bool _Geocode = false;
		/// <summary>
		/// Set by a left press in column 1. MouseMove starts a drag only while it is true, and
		/// DragDrop clears it.
		/// </summary>
		private bool _Dragging = false;
		/// <summary>
		/// Wrapper of the current key row, kept in step with _MatchColIndex by toggleMatch and the
		/// unmatch paths. It is null when no key row is chosen.
		/// </summary>
		private SourceColumnWrapper _CompareColumn;

		/// <summary>
		/// Target layer. Rows 0 to Columns.Count - 1 mirror its columns, and any rows after them
		/// are appended new columns.
		/// </summary>
		private SymeLor.GeoMarketing.Api.Layer _ImportLayer = null;
		private System.Windows.Forms.ImageList ilTypes;
		/// <summary>
		/// Selects how column 4 works: a combo of aggregation actions when true, and an
		/// add-up/overwrite image toggle when false.
		/// </summary>
		private bool _TransferMode = false;
		/// <summary>
		/// Written by DisableOwnerColumn and read only by CheckOwnerColumn.
		/// </summary>
		private bool _OwnerColumnDisabled = false;

		private System.Windows.Forms.ToolTip toolTip1;
		/// <summary>
		/// Combo with six choices for numeric sources. cbctText below offers only Overwrite and
		/// BiggestArea for text sources.
		/// </summary>
		private ComboBoxCellType cbctNumber;
		private ComboBoxCellType cbctText;
		/// <summary>
		/// Interval of 500 ms. DragOver starts it while the pointer moves.
		/// </summary>
		private System.Windows.Forms.Timer SpreadTimer;

		/// <summary>
		/// Last pointer position recorded by DragOver.
		/// </summary>
		private int _CurrentDragMouseXPosition = 0;
		private int _CurrentDragMouseYPosition = 0;

		/// <summary>
		/// Switches column 4 between combo mode and image mode and then resizes, because resize
		/// gives that column 90 px in transfer mode and 20 px otherwise.
		/// </summary>
		public bool TransferMode
		{
			get
			{
				return _TransferMode;
			}
			set
			{
				// True only on a real change. Setting the same value again skips checkCells, so
				// the actions users already chose are kept.
				bool init = (_TransferMode == value) ? false : true;
				_TransferMode = value;
				if(_TransferMode)
				{
					// The column-wide cell type is only the default. checkCells then sets a
					// per-row combo that matches each source type.
					this.fpSpread1_Sheet1.Columns[4].Visible = true;
					this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 4).Text = GuiManager.StringTable.Get("Action");
					this.fpSpread1_Sheet1.Columns[4].CellType = cbctNumber;
				}
				else
				{
					// Image mode puts back the header and renderer but leaves the column's
					// visibility as it is.
					this.fpSpread1_Sheet1.Columns[4].BackColor = Color.White;
					this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 4).Text = "+o";
					this.fpSpread1_Sheet1.Columns[4].Renderer = new ImageRenderer();
				}
				if(init)
				{
					checkCells();
				}
				resize();
				
			}
		}

		/// <summary>
		/// Rebuilds column 4 for every row after a mode switch. In transfer mode a matched row gets
		/// a combo with its default action: BiggestArea for text, Sum otherwise. Otherwise it gets
		/// the add-up or overwrite image from the wrapper's AddUp. Unmatched rows, and the key row
		/// while the match column is visible, stay locked.
		/// </summary>
		private void checkCells()
		{
			for(int i=0; i<_MatchedColumns.Count;i++)
			{

				// A row gets an editable action only if it holds a wrapper and is not the key row,
				// unless the key column is hidden. For example, with _MatchColIndex 2 and column 6
				// visible, row 2 stays locked.
				if(_MatchedColumns[i] != null && (i != _MatchColIndex || !fpSpread1_Sheet1.Columns[6].Visible))
				{
					this.fpSpread1_Sheet1.Cells[i,4].Locked = false;
					if(((SourceColumnWrapper)_MatchedColumns[i]).ColumnType == LayerColumnType.Text)
					{
						if(this._TransferMode)
						{
							//lÃ¶schen der aktuellen einstellung
							this.fpSpread1_Sheet1.Cells[i,4].Value = null;
							//neuer typ
							this.fpSpread1_Sheet1.Cells[i,4].CellType = cbctText;
							// Only the cell is reset to the default label here; this method does
							// not write the wrapper's Action.
							this.fpSpread1_Sheet1.Cells[i,4].Value = GuiManager.StringTable.Get("BiggestArea");
						}
						else
						{
							// Replacing the combo with a general cell type lets the image renderer
							// draw the AddUp icon again.
							this.fpSpread1_Sheet1.Cells[i,4].CellType = new GeneralCellType();
							this.fpSpread1_Sheet1.Cells[i,4].Renderer = new ImageRenderer();
							if(((SourceColumnWrapper)_MatchedColumns[i]).AddUp)
							{
								this.fpSpread1_Sheet1.Cells[i,4].Value = ilCommands.Images[0];
							}
							else
							{
								this.fpSpread1_Sheet1.Cells[i,4].Value = ilCommands.Images[1];
							}
						}
					}
					else
					{
						if(this._TransferMode)
						{
							//lÃ¶schen der aktuellen einstellung
							this.fpSpread1_Sheet1.Cells[i,4].Value = null;
							//neuer typ
							this.fpSpread1_Sheet1.Cells[i,4].CellType = cbctNumber;
							this.fpSpread1_Sheet1.Cells[i,4].Value = GuiManager.StringTable.Get("Sum");
						}
						else
						{
							this.fpSpread1_Sheet1.Cells[i,4].CellType = new GeneralCellType();
							this.fpSpread1_Sheet1.Cells[i,4].Renderer = new ImageRenderer();
							if(((SourceColumnWrapper)_MatchedColumns[i]).AddUp)
							{
								this.fpSpread1_Sheet1.Cells[i,4].Value = ilCommands.Images[0];
							}
							else
							{
								this.fpSpread1_Sheet1.Cells[i,4].Value = ilCommands.Images[1];
							}
						}
					}
				}
				else
				{
					this.fpSpread1_Sheet1.Cells[i,4].Locked = true;
				}
				// Runs once per row, inside the loop.
				this.Refresh();
			}
		}

		/// <summary>
		/// Shows or hides the key-row column. While it is visible, the key row's action and
		/// initialize cells are cleared and locked, because that row only serves to match records.
		/// </summary>
		public bool MatchColVisible
		{
			get
			{
				return fpSpread1_Sheet1.Columns[6].Visible;
			}
			set
			{
				fpSpread1_Sheet1.Columns[6].Visible = value;
				// With no key row (-1), only the visibility and width change.
				if(_MatchColIndex > -1)
				{
					if(value)
					{
						fpSpread1_Sheet1.Cells[_MatchColIndex, 4].Locked = true;
						fpSpread1_Sheet1.Cells[_MatchColIndex, 5].Locked = true;
						fpSpread1_Sheet1.Cells[_MatchColIndex, 4].Value = null;
						fpSpread1_Sheet1.Cells[_MatchColIndex, 5].Value = false;
					}
					else
					{
						fpSpread1_Sheet1.Cells[_MatchColIndex, 4].Locked = false;
						if(!_TransferMode)
						{
							// In image mode the icon comes from AddUp: index 0 for add-up, index 1
							// for overwrite.
							fpSpread1_Sheet1.Cells[_MatchColIndex, 4].Value = ((SourceColumnWrapper)_MatchedColumns[_MatchColIndex]).AddUp ? ilCommands.Images[0] : ilCommands.Images[1];
						}
						else if(((SourceColumnWrapper)_MatchedColumns[_MatchColIndex]).Action == ColumnImportAction.Overwrite)
						{
							fpSpread1_Sheet1.Cells[_MatchColIndex, 4].Value = GuiManager.StringTable.Get("Overwrite");
						}
						else if(((SourceColumnWrapper)_MatchedColumns[_MatchColIndex]).Action == ColumnImportAction.AddUp)
						{
							fpSpread1_Sheet1.Cells[_MatchColIndex, 4].Value = GuiManager.StringTable.Get("Sum");
						}
						else if(((SourceColumnWrapper)_MatchedColumns[_MatchColIndex]).Action == ColumnImportAction.Average)
						{
							fpSpread1_Sheet1.Cells[_MatchColIndex, 4].Value = GuiManager.StringTable.Get("Average");
						}
						else if(((SourceColumnWrapper)_MatchedColumns[_MatchColIndex]).Action == ColumnImportAction.Minimum)
						{
							fpSpread1_Sheet1.Cells[_MatchColIndex, 4].Value = GuiManager.StringTable.Get("Min");
						}
						else if(((SourceColumnWrapper)_MatchedColumns[_MatchColIndex]).Action == ColumnImportAction.Maximum)
						{
							fpSpread1_Sheet1.Cells[_MatchColIndex, 4].Value = GuiManager.StringTable.Get("Max");
						}
						else if(((SourceColumnWrapper)_MatchedColumns[_MatchColIndex]).Action == ColumnImportAction.BiggestArea)
						{
							fpSpread1_Sheet1.Cells[_MatchColIndex, 4].Value = GuiManager.StringTable.Get("BiggestArea");
						}
						fpSpread1_Sheet1.Cells[_MatchColIndex, 5].Locked = false;
						// Restores the checkbox from the wrapper, so the value the user had before
						// the column was shown comes back.
						fpSpread1_Sheet1.Cells[_MatchColIndex, 5].Value = ((SourceColumnWrapper)_MatchedColumns[_MatchColIndex]).Initialize;
					}
				}
				resize();
			}
		}

		/// <summary>
		/// The setter calls init. With a layer set, that rebuilds every row and drops all current
		/// matches, so set Geocode before users start matching.
		/// </summary>
		public bool Geocode 
		{
			get
			{
				return _Geocode;
			}
			set
			{
				_Geocode = value;
				init();
			}
		}

		/// <summary>
		/// Configuration of the key column. With no key row it returns a new matching with empty
		/// names, the key string that unmatched wrappers also get, Text type, Overwrite and -1.
		/// That matching holds a clone of the current culture's number format, so a caller can
		/// change the copy without touching the culture's own, possibly read-only, instance.
		/// </summary>
		public SymeLor.GeoMarketing.Api.ImportColumnMatching CompareColumn
		{
			get
			{
				if(_CompareColumn == null)
				{
					return new ImportColumnMatching("", "-2147483648", "", LayerColumnType.Text, ColumnImportAction.Overwrite, -1, false, (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone());
				}
				else
				{
					return _CompareColumn.ColumnConfig;
				}
			}
		}

		/// <summary>
		/// Assigning through this property changes neither the grid nor _MatchColIndex.
		/// </summary>
		public SourceColumnWrapper CompareColumnWrapper
		{
			get
			{
				return _CompareColumn;
			}
			set
			{
				_CompareColumn = value;
			}
		}

		/// <summary>
		/// Returns the live list, not a copy. A new list must still have one entry per grid row in
		/// row order, because the handlers index it by row number and the setter does not redraw
		/// the grid.
		/// </summary>
		public ArrayList MatchList
		{
			get
			{
				return _MatchedColumns;
			}
			set
			{
				_MatchedColumns = value;
			}
		}

		/// <summary>
		/// Configurations of every matched row except the key row, in row order. For example, [w0,
		/// null, w2, w3] with _MatchColIndex 2 gives {w0, w3}. The first pass counts so the array
		/// can be sized exactly; the second pass fills it.
		/// </summary>
		public SymeLor.GeoMarketing.Api.ImportColumnMatching[] ImportColumnConfigs
		{
			get
			{
				//check the number of columns to be imported (special column don't count)
				int matchedCount = 0;
				for(int i=0;i<_MatchedColumns.Count;i++)
				{
					if(_MatchedColumns[i]!=null && i!=_MatchColIndex)
					{
						matchedCount++;
					}
				}

				ImportColumnMatching[] columnConfigs = new ImportColumnMatching[matchedCount];

				int j=0;
				for(int i=0; i < _MatchedColumns.Count; i++)
				{
					if(_MatchedColumns[i] != null && i != _MatchColIndex)
					{
						columnConfigs[j] = ((SourceColumnWrapper)_MatchedColumns[i]).ColumnConfig;
						j++;
					}
				}

				return columnConfigs;
			}
		}

		/// <summary>
		/// Like ImportColumnConfigs but also includes the key row. The same example gives {w0, w2,
		/// w3}.
		/// </summary>
		public SymeLor.GeoMarketing.Api.ImportColumnMatching[] TransferColumnConfigs
		{
			get
			{
				//check for number of matched columns
				int matchedCount = 0;
				for(int i=0;i<_MatchedColumns.Count;i++)
				{
					if(_MatchedColumns[i]!=null)
					{
						matchedCount++;
					}
				}

				ImportColumnMatching[] columnConfigs = new ImportColumnMatching[matchedCount];

				int j=0;
				for(int i=0; i < _MatchedColumns.Count; i++)
				{
					if(_MatchedColumns[i] != null)
					{
						columnConfigs[j] = ((SourceColumnWrapper)_MatchedColumns[i]).ColumnConfig;
						j++;
					}
				}

				return columnConfigs;
			}
		}

		#endregion

		/// <summary>
		/// Row-parallel list: entry i is the wrapper on grid row i, or null when that layer column
		/// is unmatched. Entries after the layer's column count belong to appended rows and are
		/// never null.
		/// </summary>
		private ArrayList _MatchedColumns = new ArrayList();
		/// <summary>
		/// Row of the key column, or -1 when none is chosen.
		/// </summary>
		private int _MatchColIndex = -1;
		/// <summary>
		/// Origin for the 5-pixel drag threshold in MouseMove.
		/// </summary>
		private Point _MouseDownAt = new Point(0,0);

        public LayerImportControl()
		{
            InitializeComponent();
  
            // Replaces the designer font with the application's table font at the same 8.25 pt
            // size.
            Font f = new Font(GuiConstants.DefaultTableFont.Name, 8.25f);
            this.fpSpread1.Font = f;

			// Columns 0, 2 and 6 hold Image values, which need the image renderer to be drawn.
			this.fpSpread1_Sheet1.Columns[0].BackColor = Color.White;
			this.fpSpread1_Sheet1.Columns[0].Renderer = new ImageRenderer();
			this.fpSpread1_Sheet1.Columns[2].BackColor = Color.White;
			this.fpSpread1_Sheet1.Columns[2].Renderer = new ImageRenderer();
			this.fpSpread1_Sheet1.Columns[6].BackColor = Color.White;
			this.fpSpread1_Sheet1.Columns[6].Renderer = new ImageRenderer();

			this.fpSpread1.SetCursor(FarPoint.Win.Spread.CursorType.Normal, Cursors.Default);

			// Overwrites the designer's header texts for columns 0 to 3 with strings from the
			// string table.
			this.initStrings();

			// Editable false keeps the user to the listed labels, which CellChanged maps back to
			// ColumnImportAction values by comparing strings.
			this.cbctNumber = new ComboBoxCellType();
			this.cbctText = new ComboBoxCellType();
			cbctNumber.Items = new string[]{GuiManager.StringTable.Get("Overwrite"), GuiManager.StringTable.Get("Sum"), GuiManager.StringTable.Get("Average"), GuiManager.StringTable.Get("Min"), GuiManager.StringTable.Get("Max"), GuiManager.StringTable.Get("BiggestArea")};
			cbctText.Items = new string[]{GuiManager.StringTable.Get("Overwrite"), GuiManager.StringTable.Get("BiggestArea")};
			this.cbctNumber.Editable = false;
			this.cbctText.Editable = false;
		}

		/// <summary>
		/// Columns 4 to 6 are not set here: TransferMode writes the header of column 4, and columns
		/// 5 and 6 keep their designer labels.
		/// </summary>
		private void initStrings()
		{
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Text = GuiManager.StringTable.Get("Type");
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Text = GuiManager.StringTable.Get("ImportColumn");
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Text = GuiManager.StringTable.Get("Type");
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 3).Text = GuiManager.StringTable.Get("ColumnName");
		}

		/// <summary>
		/// Assigning a layer rebuilds the grid through init, which drops all earlier matches.
		/// </summary>
		public SymeLor.GeoMarketing.Api.Layer ImportLayer
		{
			get
			{
				return _ImportLayer;
			}
			set
			{
				_ImportLayer = value;
				init();
				this.resize();
			}
		}

		/// <summary>
		/// Appends each wrapper as a new row after all existing rows. For example, with a
		/// five-column layer and no appended rows, the first wrapper gets index 5 and RowCount
		/// becomes 6. RowCount grows before addColumn, so the row exists when it is filled.
		/// </summary>
		public void AddColumns(SourceColumnWrapper[] icws)
		{
			foreach(SourceColumnWrapper icw in icws)
			{
				// The wrapper starts without a layer key, the same key string the unmatch paths
				// assign.
				icw.LayerColumnKey = "-2147483648";
				int idx = _MatchedColumns.Add(icw);
				this.fpSpread1_Sheet1.RowCount = idx + 1;
				addColumn(idx, icw);
			}
			resize();
		}

		/// <summary>
		/// Fills a row whose layer side is the source column itself, as a new column with the
		/// source's name and type. Numeric sources default to add-up (Sum) and text sources to
		/// BiggestArea in transfer mode, or to overwrite otherwise.
		/// </summary>
		private void addColumn(int idx, SourceColumnWrapper icw)
		{
			this.fpSpread1_Sheet1.Cells[idx, 1].Value = icw;
			if(_TransferMode)
			{
				switch(icw.ColumnType)
				{
					case (LayerColumnType.Integer):
					fpSpread1_Sheet1.Cells[idx, 0].Value = ilTypes.Images[0];
					fpSpread1_Sheet1.Cells[idx, 4].Value = GuiManager.StringTable.Get("Sum");
					fpSpread1_Sheet1.Cells[idx, 4].CellType = cbctNumber;
					// Unlike checkCells, this writes the default Action to the wrapper as well as
					// the label to the cell.
					icw.Action = ColumnImportAction.AddUp;
					break;
					case (LayerColumnType.Float):
					fpSpread1_Sheet1.Cells[idx, 0].Value = ilTypes.Images[1];
					fpSpread1_Sheet1.Cells[idx, 4].Value = GuiManager.StringTable.Get("Sum");
					fpSpread1_Sheet1.Cells[idx, 4].CellType = cbctNumber;
					icw.Action = ColumnImportAction.AddUp;
					break;
					case (LayerColumnType.Text):
					fpSpread1_Sheet1.Cells[idx, 0].Value = ilTypes.Images[2];
					fpSpread1_Sheet1.Cells[idx, 4].Value = GuiManager.StringTable.Get("BiggestArea");
					fpSpread1_Sheet1.Cells[idx, 4].CellType = cbctText;
					icw.Action = ColumnImportAction.BiggestArea;
					break;
				}
				// Column 4 is unlocked only in transfer mode here. In image mode its Locked state
				// is left as it was.
				fpSpread1_Sheet1.Cells[idx, 4].Locked = false;
			}
			else
			{
				switch(icw.ColumnType)
				{
					case (LayerColumnType.Integer):
					fpSpread1_Sheet1.Cells[idx, 0].Value = ilTypes.Images[0];
					fpSpread1_Sheet1.Cells[idx, 4].Value = ilCommands.Images[0];
					icw.AddUp = true;
					break;
					case (LayerColumnType.Float):
					fpSpread1_Sheet1.Cells[idx, 0].Value = ilTypes.Images[1];
					fpSpread1_Sheet1.Cells[idx, 4].Value = ilCommands.Images[0];
					icw.AddUp = true;
					break;
					case (LayerColumnType.Text):
					fpSpread1_Sheet1.Cells[idx, 0].Value = ilTypes.Images[2];
					fpSpread1_Sheet1.Cells[idx, 4].Value = ilCommands.Images[1];
					icw.AddUp = false;
					break;
				}
			}			
			
			// The new layer column takes the source name, and columns 2 and 3 copy the source's
			// type image and text.
			icw.Matched=true;
			icw.LayerColumnName=icw.SourceColumnName;
			fpSpread1_Sheet1.Cells[idx, 2].Value = fpSpread1_Sheet1.Cells[idx, 0].Value;
			fpSpread1_Sheet1.Cells[idx, 3].Text = fpSpread1_Sheet1.Cells[idx, 1].Text;
			// Gray text sets appended column names apart from existing layer columns, which init
			// draws in ControlText.
			fpSpread1_Sheet1.Cells[idx, 3].ForeColor = Color.LightGray;

			
			// A new column is always filled, so initialize is forced true and locked.
			// toggleInitialize also rejects rows at or after the layer's column count.
			icw.Initialize = true;
			fpSpread1_Sheet1.Cells[idx, 5].Value = true;
			fpSpread1_Sheet1.Cells[idx, 5].Locked = true;

			// Scrolls so the new row is visible.
			fpSpread1.ShowRow(0, idx, FarPoint.Win.Spread.VerticalPosition.Nearest);
		}

		/// <summary>
		/// Sets column visibility from _Geocode, sets up column 4 for the current mode, and then
		/// rebuilds the rows from _ImportLayer. The order matters: transfer mode makes column 4
		/// visible again after geocode hid it. For example, Geocode true and TransferMode true give
		/// a visible column 4 with columns 5 and 6 hidden.
		/// </summary>
		public void init()
		{
			if(_Geocode)
			{
				this.fpSpread1_Sheet1.Columns[4].Visible = false;
				this.fpSpread1_Sheet1.Columns[5].Visible = false;
				this.fpSpread1_Sheet1.Columns[6].Visible = false;
				this.resize();
			}
			else
			{
				this.fpSpread1_Sheet1.Columns[4].Visible = true;
				this.fpSpread1_Sheet1.Columns[5].Visible = true;
				this.fpSpread1_Sheet1.Columns[6].Visible = true;
				this.resize();
			}
			if(_TransferMode)
			{
				this.fpSpread1_Sheet1.Columns[4].Visible = true;
				this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 4).Text = GuiManager.StringTable.Get("Action");
				// The combos are built again with fresh string-table labels, the same as in the
				// constructor.
				this.cbctNumber = new ComboBoxCellType();
				this.cbctText = new ComboBoxCellType();
				cbctNumber.Items = new string[]{GuiManager.StringTable.Get("Overwrite"), GuiManager.StringTable.Get("Sum"), GuiManager.StringTable.Get("Average"), GuiManager.StringTable.Get("Min"), GuiManager.StringTable.Get("Max"), GuiManager.StringTable.Get("BiggestArea")};
				cbctText.Items = new string[]{GuiManager.StringTable.Get("Overwrite"), GuiManager.StringTable.Get("BiggestArea")};
				this.cbctNumber.Editable = false;
				this.cbctText.Editable = false;
				this.fpSpread1_Sheet1.Columns[4].CellType = cbctNumber;
				this.resize();
			}
			else
			{
				this.fpSpread1_Sheet1.Columns[4].BackColor = Color.White;
				this.fpSpread1_Sheet1.Columns[4].Renderer = new ImageRenderer();
			}

			if(_ImportLayer != null)
			{
				// Setting RowCount to the layer's column count removes any appended rows.
				this.fpSpread1_Sheet1.RowCount = _ImportLayer.Columns.Count;
				for(int i = 0; i<_ImportLayer.Columns.Count; i++)
				{
					// Stores the Column object itself. The tooltip handler casts column 3's value
					// back to Column to read its type.
					fpSpread1_Sheet1.Cells[i, 3].Value = _ImportLayer.Columns[i];
					fpSpread1_Sheet1.Cells[i, 3].ForeColor = SystemColors.ControlText;
					switch(_ImportLayer.Columns[i].Type)
					{
						case (LayerColumnType.Integer):
						fpSpread1_Sheet1.Cells[i, 2].Value = ilTypes.Images[0];
						// On a layer that is not a base layer, the ID column uses the locked
						// variant of its type image: index 3 for integer, 4 for float, 5 for text.
						if(!_ImportLayer.IsBaseLayer)
						{
							if(_ImportLayer.Columns[i].IsIdColumn)
							{
								fpSpread1_Sheet1.Cells[i, 2].Value = ilTypes.Images[3];
							}
						}
						break;
						case (LayerColumnType.Float):
						fpSpread1_Sheet1.Cells[i, 2].Value = ilTypes.Images[1];
						fpSpread1_Sheet1.Cells[i, 1].BackColor = Color.White;

						if(!_ImportLayer.IsBaseLayer)
						{
							if(_ImportLayer.Columns[i].IsIdColumn)
							{
								fpSpread1_Sheet1.Cells[i, 2].Value = ilTypes.Images[4];
							}
						}
						break;
						case (LayerColumnType.Text):
						fpSpread1_Sheet1.Cells[i, 2].Value = ilTypes.Images[2];
						fpSpread1_Sheet1.Cells[i, 1].BackColor = Color.White;
						if(!_ImportLayer.IsBaseLayer)
						{
							if(_ImportLayer.Columns[i].IsIdColumn)
							{
								fpSpread1_Sheet1.Cells[i, 2].Value = ilTypes.Images[5];
							}
						}
						break;
					}
				}
				
				// Every row starts unmatched, with null in the list and locked action and
				// initialize cells. Rows become editable again only through drops.
				_MatchedColumns = new ArrayList();
				_MatchColIndex = -1;
				for(int i = 0; i<_ImportLayer.Columns.Count;i++)
				{
					_MatchedColumns.Add(null);
					fpSpread1_Sheet1.Cells[i, 0].Value = null;
					fpSpread1_Sheet1.Cells[i, 1].Value = null;

					fpSpread1_Sheet1.Cells[i, 4].Value = null;
					fpSpread1_Sheet1.Cells[i, 4].Locked = true;
					fpSpread1_Sheet1.Cells[i, 5].Value = false;
					fpSpread1_Sheet1.Cells[i, 5].Locked = true;
					fpSpread1_Sheet1.Cells[i, 6].Value = null;
				}
			}			
			else
			{
				// With no layer the grid is emptied.
				this.fpSpread1_Sheet1.RowCount = 0;
			}
		}

		/// <summary>
		/// disable or enable the import of the Owner-Column
		/// </summary>
		public void DisableOwnerColumn(bool disable)
		{
			// Needs a non-null ImportLayer. The owner column's type image switches to index 5 when
			// disabled and back to index 2 otherwise. Nothing is locked here; CheckOwnerColumn
			// enforces the flag.
			for(int i = 0; i<_ImportLayer.Columns.Count; i++)
			{				
				if(_ImportLayer.Columns[i].IsOwnerColumn)
				{
					if(disable)
						fpSpread1_Sheet1.Cells[i, 2].Value = ilTypes.Images[5];
					else
						fpSpread1_Sheet1.Cells[i, 2].Value = ilTypes.Images[2];
				}
			}
			// Stored for CheckOwnerColumn.
			_OwnerColumnDisabled = disable;
		}

		/// <summary>
		/// Checks if the Owner-Column of the Layer is imported
		/// </summary>
		public bool CheckOwnerColumn()
		{			
			// The first owner column found decides the result. A layer without one passes.
			for(int i = 0; i<_ImportLayer.Columns.Count; i++)
			{				
				if(_ImportLayer.Columns[i].IsOwnerColumn)
				{
					// Fails only when a source is shown on the owner row while it is disabled.
					if(fpSpread1_Sheet1.Cells[i, 1].Text != "" && _OwnerColumnDisabled)
						return false;
					else
						return true;
				}
			}
			return true;
		}

		/// <summary>
		/// Checks if the ID-Column of the Layer is imported
		/// </summary>
		public bool CheckIdColumn()
		{			
			// The first ID column decides the result. A layer without one passes.
			for(int i = 0; i<_ImportLayer.Columns.Count; i++)
			{				
				if(_ImportLayer.Columns[i].IsIdColumn)
				{
					// Using the ID column as the visible key row is allowed.
					if(this._MatchColIndex == i && fpSpread1_Sheet1.Columns[6].Visible)
						return true;
					// Otherwise, a source dropped on the ID column of a layer that is not a base
					// layer fails the check.
					if(fpSpread1_Sheet1.Cells[i, 1].Text != "" && !_ImportLayer.IsBaseLayer && _ImportLayer.Columns[i].IsIdColumn)
						return false;
					else
						return true;
				}
			}
			return true;
		}

		#region Resize
		/// <summary>
		/// recalculates the size for each column
		/// </summary>
		private void resize()
		{
			int vertScrollBarWidth = 0;
			// Adds up the content height (header, all rows and both 3D borders) to decide whether
			// the vertical scroll bar will show and take up width.
			float width = this.fpSpread1_Sheet1.ColumnHeader.Rows[0].Height;
			for (int i = 0; i < this.fpSpread1_Sheet1.RowCount; i++) 
			{
				width += this.fpSpread1_Sheet1.Rows[i].Height;
			}
			width += 2 * SystemInformation.Border3DSize.Height;
			if (width > this.Height) 
			{
				vertScrollBarWidth = fpSpread1.VerticalScrollBarWidth;
                // -1 from the grid falls back to the system scroll bar width.
                if(vertScrollBarWidth == -1)
                    vertScrollBarWidth = System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
			}
			else
			{
                vertScrollBarWidth = 0;
			}
			
			if(_TransferMode)
			{
				this.fpSpread1_Sheet1.Columns[4].Width = 90;
			}
			else
			{
				this.fpSpread1_Sheet1.Columns[4].Width = 20;
			}

			float descWidth = 0f;
			// The width left after the fixed and visible columns is split evenly between the two
			// name columns. For example, width 312, Border3DSize.Width 2, no scroll bar and all
			// columns visible in image mode: 312 - 4 - 26 - 26 - 20 - 18 - 20 = 198, so columns 1
			// and 3 get 99 each.
			descWidth = fpSpread1.Width - 2 * SystemInformation.Border3DSize.Width - vertScrollBarWidth;
			descWidth = descWidth - fpSpread1_Sheet1.Columns[0].Width;
			descWidth = descWidth - fpSpread1_Sheet1.Columns[2].Width;
			if(this.fpSpread1_Sheet1.Columns[4].Visible)
				descWidth = descWidth - fpSpread1_Sheet1.Columns[4].Width;
			if(this.fpSpread1_Sheet1.Columns[5].Visible)
				descWidth = descWidth - fpSpread1_Sheet1.Columns[5].Width;

			if(this.fpSpread1_Sheet1.Columns[6].Visible)
				descWidth = descWidth - fpSpread1_Sheet1.Columns[6].Width;

			fpSpread1_Sheet1.Columns[1].Width = descWidth/2;
			fpSpread1_Sheet1.Columns[3].Width = descWidth/2;
		}
		#endregion

		#region Dispose
		/// <summary>
		/// components owns the image lists, the timer and the tooltip, all created with it in
		/// InitializeComponent.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
		#endregion

		#region SPREAD_Events
		/// <summary>
		/// A double-click on column 1 unmatches every selected row that shows a source.
		/// Double-clicks on columns 4 to 6 work like the matching single clicks, and every column
		/// except 1 cancels the grid's own handling.
		/// </summary>
		private void fpSpread1_CellDoubleClick(object sender, FarPoint.Win.Spread.CellClickEventArgs e)
		{
            try
            {
                int colIdx = e.Column;
                int rowIdx = e.Row;

                if (colIdx == 1)
                {
                    ArrayList idxes = new ArrayList();

                //Index aller angeklickten Zeilen holen
                    foreach (FarPoint.Win.Spread.Model.CellRange specificRange in fpSpread1_Sheet1.GetSelections())
                    {
                        for (int i = specificRange.Row; i < (specificRange.Row + specificRange.RowCount); i++)
                        {
                            if (fpSpread1_Sheet1.Cells[i, 1].Value != null)
                            {
                                idxes.Add(i);
                            }
                        }
                    }

                    // Sorted and walked from the highest row down, so removing an appended row
                    // does not shift the indexes still to be processed.
                    idxes.Sort();
                    int idx;
                    ArrayList remover = new ArrayList();

                    for (int i = idxes.Count - 1; i >= 0; i--)
                    {
                        idx = (int)idxes[i];
                        fpSpread1_Sheet1.Cells[idx, 0].Value = null;
                        fpSpread1_Sheet1.Cells[idx, 1].Value = null;
                        fpSpread1_Sheet1.Cells[idx, 4].Value = null;
                        fpSpread1_Sheet1.Cells[idx, 4].Locked = true;
                        fpSpread1_Sheet1.Cells[idx, 5].Value = false;
                        fpSpread1_Sheet1.Cells[idx, 5].Locked = true;
                        fpSpread1_Sheet1.Cells[idx, 6].Value = null;
                        // Removing the key row's source also clears the key-row state.
                        if (_MatchColIndex == idx)
                        {
                            ((SourceColumnWrapper)_MatchedColumns[idx]).IsImportMatchColumn = false;
                            _MatchColIndex = -1;
                            _CompareColumn = null;
                        }
                        if (_MatchedColumns[idx] != null)
                        {
                            ((SourceColumnWrapper)_MatchedColumns[idx]).Matched = false;
                            ((SourceColumnWrapper)_MatchedColumns[idx]).LayerColumnKey = "-2147483648";
                            ((SourceColumnWrapper)_MatchedColumns[idx]).LayerColumnName = "";
                            // Appended rows are deleted from the grid, and their wrappers are
                            // taken from the list after the loop so the list indexes stay valid
                            // meanwhile. Layer rows stay in the grid with a null entry.
                            if (idx > (_ImportLayer.Columns.Count - 1))
                            {
                                remover.Add(_MatchedColumns[idx]);
                                fpSpread1_Sheet1.Rows.Remove(idx, 1);
                            }
                            else
                                _MatchedColumns[idx] = null;
                        }
                    }
                    foreach (SourceColumnWrapper rem in remover)
                        _MatchedColumns.Remove(rem);
                    resize();
                }
                else if (e.Column == 4)
                {
                    // In transfer mode the combo handles column 4, so a double-click there changes
                    // nothing.
                    if (!_TransferMode)
                    {
                        toggleAction(rowIdx);
                    }
                    e.Cancel = true;
                }
                else if (e.Column == 5)
                {
                    toggleInitialize(rowIdx);
                    e.Cancel = true;
                }
                else if (e.Column == 6)
                {
                    toggleMatch(rowIdx);
                    e.Cancel = true;
                }
                if (colIdx != 1)
                {
                    e.Cancel = true;
                }
            }
            catch(Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }        

		/// <summary>
		/// Accepts any non-null data as a move. DragDrop checks whether it is a SourceColumnWrapper
		/// array.
		/// </summary>
		private void fpSpread1_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
            try
            {
                if (e.Data != null)
                {
                    e.Effect = DragDropEffects.Move;
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
            }
            catch(Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
		}

		private void fpSpread1_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
            try
            {
                // The drop point comes in screen coordinates and must be made relative to the grid
                // before hit-testing.
                Point relPoint = fpSpread1.PointToClient(new Point(e.X, e.Y));

                int rowIdx = fpSpread1.GetCellFromPixel(0, 0, relPoint.X, relPoint.Y).Row;

                if (rowIdx >= this.fpSpread1_Sheet1.RowCount)
                {
                    return;
                }

                // Row -1 means the pointer is over the empty area below the rows, so the dragged
                // wrappers are appended as new columns.
                if (rowIdx == -1)
                {
                    //Data  Ã¼ber die leere FlÃ¤che gedraged
                    if (e.Data.GetData(typeof(SourceColumnWrapper[])) != null)
                    {
                        SourceColumnWrapper[] sc = (SourceColumnWrapper[])e.Data.GetData(typeof(SourceColumnWrapper[]));
                        AddColumns(sc);
                    }
                    return;
                }

                // If the target is the key row, it is unmarked first and marked again at the end,
                // so the new wrapper becomes the key. For example, with A as key on row 2,
                // dropping B there leaves B as key with its action and initialize cells locked.
                bool wasMatchColumn = false;
                if (_MatchedColumns[rowIdx] != null && ((SourceColumnWrapper)_MatchedColumns[rowIdx]).IsImportMatchColumn)
                {
                    wasMatchColumn = true;
                    toggleMatch(rowIdx);
                }

                if (e.Data.GetData(typeof(SourceColumnWrapper[])) != null)
                {
                    SourceColumnWrapper[] sc = (SourceColumnWrapper[])e.Data.GetData(typeof(SourceColumnWrapper[]));

                    // A single wrapper replaces the row's match. Several wrappers are appended as
                    // new rows wherever they are dropped.
                    if (sc.Length == 1)
                    {
                        if (_MatchedColumns[rowIdx] != null)
                        {
                            ((SourceColumnWrapper)_MatchedColumns[rowIdx]).Matched = false;
                        }
                        _MatchedColumns[rowIdx] = sc[0];
                        ((SourceColumnWrapper)_MatchedColumns[rowIdx]).Matched = true;

                        // A layer row gives the wrapper its key and name. An appended row is
                        // filled again through addColumn.
                        if (rowIdx < _ImportLayer.Columns.Count)
                        {
                            ((SourceColumnWrapper)_MatchedColumns[rowIdx]).LayerColumnKey = _ImportLayer.Columns[rowIdx].Key;
                            ((SourceColumnWrapper)_MatchedColumns[rowIdx]).LayerColumnName = _ImportLayer.Columns[rowIdx].Name;
                        }
                        else //Hinzufuegen von Spalten
                        {
                            addColumn(rowIdx, sc[0]);
                        }

                        if (_MatchedColumns[rowIdx] != null)
                        {
                            // Sets the source type image and the default action. In transfer mode
                            // text gets BiggestArea and other types get Sum/AddUp. In image mode
                            // text gets the overwrite icon and other types get add-up.
                            switch (sc[0].ColumnType)
                            {
                                case (LayerColumnType.Integer):
                                    fpSpread1_Sheet1.Cells[rowIdx, 0].Value = ilTypes.Images[0];
                                    if (_TransferMode)
                                    {
                                        if (((SourceColumnWrapper)_MatchedColumns[rowIdx]).ColumnType == LayerColumnType.Text)
                                        {
                                            this.fpSpread1_Sheet1.Cells[rowIdx, 4].CellType = cbctText;
                                            this.fpSpread1_Sheet1.Cells[rowIdx, 4].Value = GuiManager.StringTable.Get("BiggestArea");
                                            ((SourceColumnWrapper)_MatchedColumns[rowIdx]).Action = ColumnImportAction.BiggestArea;
                                        }
                                        else
                                        {
                                            this.fpSpread1_Sheet1.Cells[rowIdx, 4].CellType = cbctNumber;
                                            fpSpread1_Sheet1.Cells[rowIdx, 4].Value = GuiManager.StringTable.Get("Sum");
                                            ((SourceColumnWrapper)_MatchedColumns[rowIdx]).Action = ColumnImportAction.AddUp;
                                        }
                                    }
                                    else
                                    {
                                        if (((SourceColumnWrapper)_MatchedColumns[rowIdx]).ColumnType != LayerColumnType.Text)
                                        {
                                            fpSpread1_Sheet1.Cells[rowIdx, 4].Value = ilCommands.Images[0];
                                            ((SourceColumnWrapper)_MatchedColumns[rowIdx]).AddUp = true;
                                        }
                                        else
                                        {

                                            fpSpread1_Sheet1.Cells[rowIdx, 4].Value = ilCommands.Images[1];
                                            ((SourceColumnWrapper)_MatchedColumns[rowIdx]).AddUp = false;
                                        }
                                    }
                                    break;
                                case (LayerColumnType.Float):
                                    fpSpread1_Sheet1.Cells[rowIdx, 0].Value = ilTypes.Images[1];
                                    if (_TransferMode)
                                    {
                                        if (((SourceColumnWrapper)_MatchedColumns[rowIdx]).ColumnType == LayerColumnType.Text)
                                        {
                                            this.fpSpread1_Sheet1.Cells[rowIdx, 4].CellType = cbctText;
                                            fpSpread1_Sheet1.Cells[rowIdx, 4].Value = GuiManager.StringTable.Get("BiggestArea");
                                            ((SourceColumnWrapper)_MatchedColumns[rowIdx]).Action = ColumnImportAction.BiggestArea;
                                        }
                                        else
                                        {
                                            this.fpSpread1_Sheet1.Cells[rowIdx, 4].CellType = cbctNumber;
                                            fpSpread1_Sheet1.Cells[rowIdx, 4].Value = GuiManager.StringTable.Get("Sum");
                                            ((SourceColumnWrapper)_MatchedColumns[rowIdx]).Action = ColumnImportAction.AddUp;
                                        }
                                    }
                                    else
                                    {
                                        if (((SourceColumnWrapper)_MatchedColumns[rowIdx]).ColumnType != LayerColumnType.Text)
                                        {
                                            fpSpread1_Sheet1.Cells[rowIdx, 4].Value = ilCommands.Images[0];
                                            ((SourceColumnWrapper)_MatchedColumns[rowIdx]).AddUp = true;
                                        }
                                        else
                                        {

                                            fpSpread1_Sheet1.Cells[rowIdx, 4].Value = ilCommands.Images[1];
                                            ((SourceColumnWrapper)_MatchedColumns[rowIdx]).AddUp = false;
                                        }
                                    }
                                    break;
                                case (LayerColumnType.Text):
                                    fpSpread1_Sheet1.Cells[rowIdx, 0].Value = ilTypes.Images[2];
                                    if (_TransferMode)
                                    {
                                        if (((SourceColumnWrapper)_MatchedColumns[rowIdx]).ColumnType == LayerColumnType.Text)
                                        {
                                            this.fpSpread1_Sheet1.Cells[rowIdx, 4].CellType = cbctText;
                                            fpSpread1_Sheet1.Cells[rowIdx, 4].Value = GuiManager.StringTable.Get("BiggestArea");
                                            ((SourceColumnWrapper)_MatchedColumns[rowIdx]).Action = ColumnImportAction.BiggestArea;
                                        }
                                        else
                                        {
                                            this.fpSpread1_Sheet1.Cells[rowIdx, 4].CellType = cbctNumber;
                                            fpSpread1_Sheet1.Cells[rowIdx, 4].Value = GuiManager.StringTable.Get("Sum");
                                            ((SourceColumnWrapper)_MatchedColumns[rowIdx]).Action = ColumnImportAction.AddUp;
                                        }
                                    }
                                    else
                                    {
                                        fpSpread1_Sheet1.Cells[rowIdx, 4].Value = ilCommands.Images[1];
                                        ((SourceColumnWrapper)_MatchedColumns[rowIdx]).AddUp = false;
                                    }
                                    break;
                            }
                            fpSpread1_Sheet1.Cells[rowIdx, 1].Text = sc[0].ToString();

                            // Appended rows mirror the source type and name and keep initialize
                            // locked on. Layer rows start with initialize on but editable.
                            if (rowIdx >= _ImportLayer.Columns.Count)
                            {
                                fpSpread1_Sheet1.Cells[rowIdx, 2].Value = fpSpread1_Sheet1.Cells[rowIdx, 0].Value;
                                fpSpread1_Sheet1.Cells[rowIdx, 3].Text = fpSpread1_Sheet1.Cells[rowIdx, 1].Text;
                                ((SourceColumnWrapper)_MatchedColumns[rowIdx]).Initialize = true;
                                fpSpread1_Sheet1.Cells[rowIdx, 5].Value = true;
                                fpSpread1_Sheet1.Cells[rowIdx, 5].Locked = true;
                            }
                            else
                            {
                                ((SourceColumnWrapper)_MatchedColumns[rowIdx]).Initialize = true;
                                fpSpread1_Sheet1.Cells[rowIdx, 5].Value = true;
                                fpSpread1_Sheet1.Cells[rowIdx, 5].Locked = false;
                            }

                            fpSpread1_Sheet1.Cells[rowIdx, 4].Locked = false;
                        }
                        _Dragging = false;
                        this.Parent.Focus();
                        fpSpread1.Focus();
                    }
                    else if (sc.Length > 1)
                    {
                        AddColumns(sc);
                    }
                }

                if (wasMatchColumn)
                {
                    toggleMatch(rowIdx);
                }
                // Also reached when the drop carried no wrappers, so the drag state is always
                // cleared.
                _Dragging = false;
            }
            catch(Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

		/// <summary>
		/// Hit-tests the click from pixel coordinates. Column 4 toggles the action in image mode, 5
		/// flips initialize and 6 toggles the key row. Action and initialize changes are skipped on
		/// the key row while its column is visible.
		/// </summary>
		private void fpSpread1_CellClick(object sender, FarPoint.Win.Spread.CellClickEventArgs e)
		{
            try
            {
                int colIndex = fpSpread1.GetCellFromPixel(0, 0, e.X, e.Y).Column;
                int rowIdx = fpSpread1.GetCellFromPixel(0, 0, e.X, e.Y).Row;

                if (_Geocode)
                {
                    // In geocode mode only columns 0 to 3 can be used.
                    if (colIndex < 0 || colIndex > 3)
                        return;
                }
                else
                {
                    if (colIndex < 0 || colIndex > 6)
                        return;
                }
                if (rowIdx < 0 || rowIdx >= this.fpSpread1_Sheet1.RowCount)
                {
                    return;
                }

                if (_MatchedColumns[rowIdx] != null)
                {
                    if (_MatchColIndex != rowIdx || fpSpread1_Sheet1.Columns[6].Visible == false)
                    {
                        if (colIndex == 4)
                        {
                            if(!_TransferMode)
                            {
                                toggleAction(rowIdx);
                            }
                        }
                        else if (colIndex == 5)
                        {
                            toggleInitialize(rowIdx);
                        }
                    }
                    if (colIndex == 6)
                    {
                        toggleMatch(rowIdx);
                    }

                }
                // Cancels the grid's default handling everywhere except column 1, and except
                // column 4 in transfer mode so the combo can open.
                if (colIndex != 1)
                {
                    if (colIndex == 4)
                    {
                        if(_TransferMode)
                        {
                            e.Cancel = false;
                        }
                        else
                        {
                            e.Cancel = true;
                        }
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch(Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
		}

		/// <summary>
		/// Toggles which row is the key row. Only layer rows with a wrapper qualify, and at most
		/// one row is the key at a time. Choosing a new key restores the old key row's action
		/// display and checkbox first.
		/// </summary>
		private void toggleMatch(int row)
		{
			if(row < _ImportLayer.Columns.Count && _MatchedColumns[row] != null)
			{
				if(_MatchColIndex == row)
				{
					this._MatchColIndex = -1;
					_CompareColumn = null;
					fpSpread1_Sheet1.Cells[row, 6].Value = null;
					((SourceColumnWrapper)_MatchedColumns[row]).IsImportMatchColumn = false;
					// Displays the stored Action again, using the same label mapping as
					// MatchColVisible.
					if(_TransferMode)
					{
						if(((SourceColumnWrapper)_MatchedColumns[row]).Action == ColumnImportAction.Overwrite)
						{
							fpSpread1_Sheet1.Cells[row, 4].Value = GuiManager.StringTable.Get("Overwrite");
						}
						else if(((SourceColumnWrapper)_MatchedColumns[row]).Action == ColumnImportAction.AddUp)
						{
							fpSpread1_Sheet1.Cells[row, 4].Value = GuiManager.StringTable.Get("Sum");
						}
						else if(((SourceColumnWrapper)_MatchedColumns[row]).Action == ColumnImportAction.Average)
						{
							fpSpread1_Sheet1.Cells[row, 4].Value = GuiManager.StringTable.Get("Average");
						}
						else if(((SourceColumnWrapper)_MatchedColumns[row]).Action == ColumnImportAction.Minimum)
						{
							fpSpread1_Sheet1.Cells[row, 4].Value = GuiManager.StringTable.Get("Min");
						}
						else if(((SourceColumnWrapper)_MatchedColumns[row]).Action == ColumnImportAction.Maximum)
						{
							fpSpread1_Sheet1.Cells[row, 4].Value = GuiManager.StringTable.Get("Max");
						}
						else if(((SourceColumnWrapper)_MatchedColumns[row]).Action == ColumnImportAction.BiggestArea)
						{
							fpSpread1_Sheet1.Cells[row, 4].Value = GuiManager.StringTable.Get("BiggestArea");
						}
					}
					else
					{
						if(((SourceColumnWrapper)_MatchedColumns[row]).AddUp)
						{							
							fpSpread1_Sheet1.Cells[row, 4].Value = ilCommands.Images[0];
						}
						else
						{
							fpSpread1_Sheet1.Cells[row, 4].Value = ilCommands.Images[1];
						}
					}
					fpSpread1_Sheet1.Cells[row, 4].Locked = false;
					fpSpread1_Sheet1.Cells[row, 5].Locked = false;
					// The wrapper's Initialize value is kept while the row is the key, so it comes
					// back here.
					fpSpread1_Sheet1.Cells[row, 5].Value = (bool)((SourceColumnWrapper)_MatchedColumns[row]).Initialize;
				}
				else
				{
					if(_MatchColIndex != -1)
					{
						((SourceColumnWrapper)_MatchedColumns[_MatchColIndex]).IsImportMatchColumn = false;
						if(_TransferMode)
						{
							if(((SourceColumnWrapper)_MatchedColumns[_MatchColIndex]).Action == ColumnImportAction.Overwrite)
							{
								fpSpread1_Sheet1.Cells[_MatchColIndex, 4].Value = GuiManager.StringTable.Get("Overwrite");
							}
							else if(((SourceColumnWrapper)_MatchedColumns[_MatchColIndex]).Action == ColumnImportAction.AddUp)
							{
								fpSpread1_Sheet1.Cells[_MatchColIndex, 4].Value = GuiManager.StringTable.Get("Sum");
							}
							else if(((SourceColumnWrapper)_MatchedColumns[_MatchColIndex]).Action == ColumnImportAction.Average)
							{
								fpSpread1_Sheet1.Cells[_MatchColIndex, 4].Value = GuiManager.StringTable.Get("Average");
							}
							else if(((SourceColumnWrapper)_MatchedColumns[_MatchColIndex]).Action == ColumnImportAction.Minimum)
							{
								fpSpread1_Sheet1.Cells[_MatchColIndex, 4].Value = GuiManager.StringTable.Get("Min");
							}
							else if(((SourceColumnWrapper)_MatchedColumns[_MatchColIndex]).Action == ColumnImportAction.Maximum)
							{
								fpSpread1_Sheet1.Cells[_MatchColIndex, 4].Value = GuiManager.StringTable.Get("Max");
							}
							else if(((SourceColumnWrapper)_MatchedColumns[_MatchColIndex]).Action == ColumnImportAction.BiggestArea)
							{
								fpSpread1_Sheet1.Cells[_MatchColIndex, 4].Value = GuiManager.StringTable.Get("BiggestArea");
							}
						}
						else
						{
							if(((SourceColumnWrapper)_MatchedColumns[_MatchColIndex]).AddUp)
							{							
								fpSpread1_Sheet1.Cells[_MatchColIndex, 4].Value = ilCommands.Images[0];
							}
							else
							{
								fpSpread1_Sheet1.Cells[_MatchColIndex, 4].Value = ilCommands.Images[1];
							}
						}
						fpSpread1_Sheet1.Cells[_MatchColIndex, 6].Value = null;
                        fpSpread1_Sheet1.Cells[_MatchColIndex, 5].Value = (bool)((SourceColumnWrapper)_MatchedColumns[_MatchColIndex]).Initialize;
						fpSpread1_Sheet1.Cells[_MatchColIndex, 5].Locked = false;
						fpSpread1_Sheet1.Cells[_MatchColIndex, 4].Locked = false;
					}
					// The new key row shows the check image and loses its action and initialize
					// controls. Its wrapper becomes the CompareColumn result.
					fpSpread1_Sheet1.Cells[row, 6].Value = ilCommands.Images[2];					
					((SourceColumnWrapper)_MatchedColumns[row]).IsImportMatchColumn = true;
					_CompareColumn = (SourceColumnWrapper)_MatchedColumns[row];
					fpSpread1_Sheet1.Cells[row, 4].Value = null;
					fpSpread1_Sheet1.Cells[row, 4].Locked = true;
					fpSpread1_Sheet1.Cells[row, 5].Value = false;
					fpSpread1_Sheet1.Cells[row, 5].Locked = true;
                    // Assigned last, because the restore block above reads the previous key row
                    // index.
                    _MatchColIndex = row;
				}
			}
		}

		/// <summary>
		/// Flips initialize only on an unlocked, matched layer row and copies the new state to the
		/// wrapper. Appended rows are excluded by the row bound.
		/// </summary>
		private void toggleInitialize(int row)
		{
			if(row < _ImportLayer.Columns.Count && !fpSpread1_Sheet1.Cells[row, 5].Locked && _MatchedColumns[row] != null)
			{
				fpSpread1_Sheet1.Cells[row, 5].Value = !(bool)fpSpread1_Sheet1.Cells[row, 5].Value;
				((SourceColumnWrapper)_MatchedColumns[row]).Initialize = (bool)fpSpread1_Sheet1.Cells[row, 5].Value;
			}
		}

		/// <summary>
		/// Cycles AddUp in image mode. Add-up always goes to overwrite. Overwrite goes back to
		/// add-up for a non-text source, or for a text source on a layer row whose layer column is
		/// not text. For example, a text source on a text layer column, or on an appended row,
		/// stays on overwrite.
		/// </summary>
		private void toggleAction(int row)
		{
			if(!fpSpread1_Sheet1.Cells[row, 4].Locked)
			{
				if(((SourceColumnWrapper)_MatchedColumns[row]).AddUp)
				{
					((SourceColumnWrapper)_MatchedColumns[row]).AddUp = false;
					fpSpread1_Sheet1.Cells[row, 4].Value = ilCommands.Images[1];
				}
				else if(!((SourceColumnWrapper)_MatchedColumns[row]).AddUp && ((SourceColumnWrapper)_MatchedColumns[row]).ColumnType != LayerColumnType.Text)
				{
					((SourceColumnWrapper)_MatchedColumns[row]).AddUp = true;
					fpSpread1_Sheet1.Cells[row, 4].Value = ilCommands.Images[0];
				}
				else if(!((SourceColumnWrapper)_MatchedColumns[row]).AddUp)
				{
					if(row < _ImportLayer.Columns.Count)
					{
						if(_ImportLayer.Columns[row].Type != LayerColumnType.Text)
						{
							((SourceColumnWrapper)_MatchedColumns[row]).AddUp = true;
							fpSpread1_Sheet1.Cells[row, 4].Value = ilCommands.Images[0];
						}
					}
				}
			}
		}

		
		/// <summary>
		/// A left press on column 1 of an existing row arms a possible drag from that point. A
		/// press on any other column disarms it.
		/// </summary>
		private void fpSpread1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
            try
            {
                int colIndex = fpSpread1.GetCellFromPixel(0, 0, e.X, e.Y).Column;
                int rowIdx = fpSpread1.GetCellFromPixel(0, 0, e.X, e.Y).Row;
                // A press outside the rows returns without touching _Dragging.
                if (rowIdx < 0 || rowIdx >= this.fpSpread1_Sheet1.RowCount)
                {
                    return;
                }

                if (colIndex == 1)
                {
                    if (e.Button == MouseButtons.Left)
                    {
           
                        _MouseDownAt = new Point(e.X, e.Y);
                        _Dragging = true;
                    }
                }
                else
                {
                    _Dragging = false;
                }
            }
            catch(Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
		}

		private void fpSpread1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
            try
            {
                if (e.Button == MouseButtons.Left && _Dragging == true)
                {
                    int dx = Math.Abs(_MouseDownAt.X - e.X);
                    int dy = Math.Abs(_MouseDownAt.Y - e.Y);
                    // The drag starts only after the pointer moves more than 5 px along either
                    // axis, so plain clicks still select.
                    if (dx > 5 || dy > 5)
                    {
                        ArrayList idxes = new ArrayList();

                        foreach (FarPoint.Win.Spread.Model.CellRange specificRange in fpSpread1_Sheet1.GetSelections())
                        {
                            for (int i = specificRange.Row; i < (specificRange.Row + specificRange.RowCount); i++)
                            {
                                if (fpSpread1_Sheet1.Cells[i, 1].Value != null)
                                {
                                    idxes.Add(i);
                                }
                            }
                        }
                        // The wrappers are packed in ascending row order, and the drop target
                        // receives them in that order.
                        idxes.Sort();

                        SourceColumnWrapper[] scws = new SourceColumnWrapper[idxes.Count];

                        for (int i = 0; i < idxes.Count; i++)
                            scws[i] = ((SourceColumnWrapper)_MatchedColumns[(int)idxes[i]]);

                        SourceColumnWrapper fromIdx = null;
                        int idx;
                        // The source rows are cleared from the highest down before the drag
                        // begins. Appended rows are removed at once with RemoveAt, which is only
                        // safe in descending order. The wrappers are already unmatched when they
                        // reach DragDrop.
                        for (int i = idxes.Count - 1; i >= 0; i--)
                        {
                            fromIdx = scws[i];
                            idx = (int)idxes[i];
                            if (fromIdx != null)
                            {
                                fpSpread1_Sheet1.Cells[idx, 0].Value = null;
                                fpSpread1_Sheet1.Cells[idx, 1].Value = null;
                                fpSpread1_Sheet1.Cells[idx, 4].Value = null;
                                fpSpread1_Sheet1.Cells[idx, 4].Locked = true;
                                fpSpread1_Sheet1.Cells[idx, 5].Value = false;
                                fpSpread1_Sheet1.Cells[idx, 5].Locked = true;
                                fpSpread1_Sheet1.Cells[idx, 6].Value = null;

                                if (_MatchColIndex == idx)
                                {
                                    ((SourceColumnWrapper)_MatchedColumns[idx]).IsImportMatchColumn = false;
                                    _MatchColIndex = -1;
                                    _CompareColumn = null;
                                }

                                if (_MatchedColumns[idx] != null)
                                {
                                    ((SourceColumnWrapper)_MatchedColumns[idx]).Matched = false;
                                    ((SourceColumnWrapper)_MatchedColumns[idx]).LayerColumnKey = "-2147483648";
                                    ((SourceColumnWrapper)_MatchedColumns[idx]).LayerColumnName = "";

                                    if (idx > (_ImportLayer.Columns.Count - 1))
                                    {
                                        _MatchedColumns.RemoveAt(idx);
                                        fpSpread1_Sheet1.Rows.Remove(idx, 1);
                                        resize();
                                    }
                                    else
                                       _MatchedColumns[idx] = null;
                                }
                            }
                        }
                        // DoDragDrop blocks until the drop ends, so DragDrop on this grid runs
                        // inside this call.
                        fpSpread1.DoDragDrop(scws, DragDropEffects.Move);
                    }
                }
            }
            catch(Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
		}

		private void fpSpread1_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
            try
            {
                Point relPoint = fpSpread1.PointToClient(new Point(e.X, e.Y));

                if ((e.X != this._CurrentDragMouseXPosition) && (e.Y != this._CurrentDragMouseYPosition))
                {
                    this._CurrentDragMouseXPosition = relPoint.X;
                    this._CurrentDragMouseYPosition = relPoint.Y;
                    this.SpreadTimer.Start();
                }

                // Scrolls the grid while dragging: one row down when the pointer is on the bottom
                // visible row, one row up when it is on the first visible row.
                CellRange cr = fpSpread1.GetCellFromPixel(0, 0, relPoint.X, relPoint.Y);

                if (cr.Row == fpSpread1.GetViewportBottomRow(0))
                {
                    fpSpread1.SetViewportTopRow(0, fpSpread1.GetViewportTopRow(0) + 1);
                }

                int visibleBorder = fpSpread1.GetViewportTopRow(0);
                // Hidden rows are skipped to find the first row actually shown at the top.
                while (!fpSpread1.Sheets[0].Rows[visibleBorder].Visible)
                {
                    visibleBorder += 1;
                }

                if (cr.Row == visibleBorder)
                {
                    fpSpread1.SetViewportTopRow(0, fpSpread1.GetViewportTopRow(0) - 1);
                }

                // Highlights column 1 of the hovered row as the drop target.
                if (cr.Row > -1 && cr.Row < fpSpread1_Sheet1.RowCount)
                {
                    fpSpread1_Sheet1.SetActiveCell(cr.Row, 1, true);
                }
            }
            catch(Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
		}
		#endregion

		#region SheetView_Events
		/// <summary>
		/// In transfer mode, turns the combo label chosen in column 4 back into the wrapper's
		/// Action by comparing it with each string-table label. The `is string` test skips image
		/// values from image mode. Labels must be distinct, because the first equal one wins.
		/// </summary>
		private void fpSpread1_Sheet1_CellChanged(object sender, FarPoint.Win.Spread.SheetViewEventArgs e)
		{
            try
            {
                if (e.Column == 4)
                {
                    if (_TransferMode && this._MatchedColumns[e.Row] != null && fpSpread1_Sheet1.Cells[e.Row, e.Column].Value is string)
                    {

                        if ((string)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value == GuiManager.StringTable.Get("Overwrite"))
                        {
                            ((SourceColumnWrapper)_MatchedColumns[e.Row]).Action = ColumnImportAction.Overwrite;
                        }
                        else if ((string)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value == GuiManager.StringTable.Get("Sum"))
                        {
                            ((SourceColumnWrapper)_MatchedColumns[e.Row]).Action = ColumnImportAction.AddUp;
                        }
                        else if ((string)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value == GuiManager.StringTable.Get("Average"))
                        {
                            ((SourceColumnWrapper)_MatchedColumns[e.Row]).Action = ColumnImportAction.Average;
                        }
                        else if ((string)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value == GuiManager.StringTable.Get("Min"))
                        {
                            ((SourceColumnWrapper)_MatchedColumns[e.Row]).Action = ColumnImportAction.Minimum;
                        }
                        else if ((string)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value == GuiManager.StringTable.Get("Max"))
                        {
                            ((SourceColumnWrapper)_MatchedColumns[e.Row]).Action = ColumnImportAction.Maximum;
                        }
                        else if ((string)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value == GuiManager.StringTable.Get("BiggestArea"))
                        {
                            ((SourceColumnWrapper)_MatchedColumns[e.Row]).Action = ColumnImportAction.BiggestArea;
                        }
                    }
                }
            }
            catch(Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
            FarPoint.Win.Spread.CellType.TextCellType textCellType1 = new FarPoint.Win.Spread.CellType.TextCellType();
            FarPoint.Win.Spread.CellType.TextCellType textCellType2 = new FarPoint.Win.Spread.CellType.TextCellType();
            FarPoint.Win.Spread.CellType.CheckBoxCellType checkBoxCellType1 = new FarPoint.Win.Spread.CellType.CheckBoxCellType();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LayerImportControl));
            this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
            this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
            this.ilTypesOld = new System.Windows.Forms.ImageList(this.components);
            this.ilCommands = new System.Windows.Forms.ImageList(this.components);
            this.SpreadTimer = new System.Windows.Forms.Timer(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.ilTypes = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
            this.SuspendLayout();
            // 
            // fpSpread1
            // 
            this.fpSpread1.About = "2.0.7.0";
            this.fpSpread1.AccessibleDescription = GuiStrings.CreateCirclesFinishedStepTitle;
            this.fpSpread1.AllowDrop = true;
            this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fpSpread1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
            this.fpSpread1.Location = new System.Drawing.Point(0, 0);
            this.fpSpread1.Name = "fpSpread1";
            this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.SelectionBlockOptions = FarPoint.Win.Spread.SelectionBlockOptions.Cells;
            this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpread1_Sheet1});
            this.fpSpread1.Size = new System.Drawing.Size(312, 200);
            this.fpSpread1.TabIndex = 0;
            tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
            tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
            this.fpSpread1.TextTipAppearance = tipAppearance1;
            this.fpSpread1.TextTipDelay = 1500;
            this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Fixed;
            this.fpSpread1.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
            this.fpSpread1.VerticalScrollBarWidth = 16;
            this.fpSpread1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.fpSpread1_MouseDown);
            this.fpSpread1.MouseHover += new System.EventHandler(this.fpSpread1_MouseHover);
            this.fpSpread1.CellDoubleClick += new FarPoint.Win.Spread.CellClickEventHandler(this.fpSpread1_CellDoubleClick);
            this.fpSpread1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.fpSpread1_MouseMove);
            this.fpSpread1.CellClick += new FarPoint.Win.Spread.CellClickEventHandler(this.fpSpread1_CellClick);
            this.fpSpread1.DragDrop += new System.Windows.Forms.DragEventHandler(this.fpSpread1_DragDrop);
            this.fpSpread1.DragOver += new System.Windows.Forms.DragEventHandler(this.fpSpread1_DragOver);
            this.fpSpread1.TextTipFetch += new FarPoint.Win.Spread.TextTipFetchEventHandler(this.fpSpread1_TextTipFetch);
            this.fpSpread1.DragEnter += new System.Windows.Forms.DragEventHandler(this.fpSpread1_DragEnter);
            // 
            // fpSpread1_Sheet1
            // 
            this.fpSpread1_Sheet1.Reset();
            this.fpSpread1_Sheet1.SheetName = "Sheet1";
            // Formulas and custom names must be loaded with R1C1 reference style
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
            this.fpSpread1_Sheet1.ColumnCount = 7;
            this.fpSpread1_Sheet1.RowCount = 5;
            this.fpSpread1_Sheet1.RowHeader.ColumnCount = 0;
            this.fpSpread1_Sheet1.Cells.Get(0, 5).Value = false;
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = "Typ";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = "Importspalte";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = "Typ";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 3).Value = "Spaltentitel";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 4).Value = "+o";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 5).Value = "I";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 6).Value = "√";
            this.fpSpread1_Sheet1.Columns.Get(0).Label = "Typ";
            this.fpSpread1_Sheet1.Columns.Get(0).Locked = true;
            this.fpSpread1_Sheet1.Columns.Get(0).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(0).ShowSortIndicator = false;
            this.fpSpread1_Sheet1.Columns.Get(0).Width = 26F;
            this.fpSpread1_Sheet1.Columns.Get(1).CellType = textCellType1;
            this.fpSpread1_Sheet1.Columns.Get(1).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Left;
            this.fpSpread1_Sheet1.Columns.Get(1).Label = "Importspalte";
            this.fpSpread1_Sheet1.Columns.Get(1).Locked = true;
            this.fpSpread1_Sheet1.Columns.Get(1).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(1).ShowSortIndicator = false;
            this.fpSpread1_Sheet1.Columns.Get(1).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
            this.fpSpread1_Sheet1.Columns.Get(1).Width = 80F;
            this.fpSpread1_Sheet1.Columns.Get(2).Label = "Typ";
            this.fpSpread1_Sheet1.Columns.Get(2).Locked = true;
            this.fpSpread1_Sheet1.Columns.Get(2).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(2).ShowSortIndicator = false;
            this.fpSpread1_Sheet1.Columns.Get(2).Width = 26F;
            this.fpSpread1_Sheet1.Columns.Get(3).CellType = textCellType2;
            this.fpSpread1_Sheet1.Columns.Get(3).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Left;
            this.fpSpread1_Sheet1.Columns.Get(3).Label = "Spaltentitel";
            this.fpSpread1_Sheet1.Columns.Get(3).Locked = true;
            this.fpSpread1_Sheet1.Columns.Get(3).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(3).ShowSortIndicator = false;
            this.fpSpread1_Sheet1.Columns.Get(3).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
            this.fpSpread1_Sheet1.Columns.Get(3).Width = 80F;
            this.fpSpread1_Sheet1.Columns.Get(4).Label = "+o";
            this.fpSpread1_Sheet1.Columns.Get(4).Locked = true;
            this.fpSpread1_Sheet1.Columns.Get(4).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(4).ShowSortIndicator = false;
            this.fpSpread1_Sheet1.Columns.Get(4).Width = 20F;
            this.fpSpread1_Sheet1.Columns.Get(5).CellType = checkBoxCellType1;
            this.fpSpread1_Sheet1.Columns.Get(5).Label = "I";
            this.fpSpread1_Sheet1.Columns.Get(5).Locked = false;
            this.fpSpread1_Sheet1.Columns.Get(5).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(5).ShowSortIndicator = false;
            this.fpSpread1_Sheet1.Columns.Get(5).Width = 18F;
            this.fpSpread1_Sheet1.Columns.Get(6).Label = "√";
            this.fpSpread1_Sheet1.Columns.Get(6).Locked = true;
            this.fpSpread1_Sheet1.Columns.Get(6).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(6).ShowSortIndicator = false;
            this.fpSpread1_Sheet1.Columns.Get(6).Width = 20F;
            this.fpSpread1_Sheet1.SelectionPolicy = FarPoint.Win.Spread.Model.SelectionPolicy.MultiRange;
            this.fpSpread1_Sheet1.CellChanged += new FarPoint.Win.Spread.SheetViewEventHandler(this.fpSpread1_Sheet1_CellChanged);
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
            // 
            // ilTypesOld
            // 
            this.ilTypesOld.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilTypesOld.ImageStream")));
            this.ilTypesOld.TransparentColor = System.Drawing.Color.Teal;
            this.ilTypesOld.Images.SetKeyName(0, "");
            this.ilTypesOld.Images.SetKeyName(1, "");
            this.ilTypesOld.Images.SetKeyName(2, "");
            this.ilTypesOld.Images.SetKeyName(3, "");
            this.ilTypesOld.Images.SetKeyName(4, "");
            this.ilTypesOld.Images.SetKeyName(5, "");
            // 
            // ilCommands
            // 
            this.ilCommands.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilCommands.ImageStream")));
            this.ilCommands.TransparentColor = System.Drawing.Color.Teal;
            this.ilCommands.Images.SetKeyName(0, "");
            this.ilCommands.Images.SetKeyName(1, "");
            this.ilCommands.Images.SetKeyName(2, "check2.png");
            // 
            // SpreadTimer
            // 
            this.SpreadTimer.Interval = 500;
            // 
            // ilTypes
            // 
            this.ilTypes.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilTypes.ImageStream")));
            this.ilTypes.TransparentColor = System.Drawing.Color.Transparent;
            this.ilTypes.Images.SetKeyName(0, "import_ganzzahl.png");
            this.ilTypes.Images.SetKeyName(1, "import_dezimalzahl.png");
            this.ilTypes.Images.SetKeyName(2, "import_text.png");
            this.ilTypes.Images.SetKeyName(3, "import_ganzzahl_gesperrt.png");
            this.ilTypes.Images.SetKeyName(4, "import_dezimalzahl_gesperrt.png");
            this.ilTypes.Images.SetKeyName(5, "import_text_gesperrt.png");
            // 
            // LayerImportControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.fpSpread1);
            this.Name = "LayerImportControl";
            this.Size = new System.Drawing.Size(312, 200);
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

		#region Toolitip

		/// <summary>
		/// Tooltips by column: column 4 shows mode help, 5 initialize help, 6 key-column help.
		/// Columns 0 and 2 show the data type.
		/// </summary>
		private void fpSpread1_TextTipFetch(object sender, FarPoint.Win.Spread.TextTipFetchEventArgs e)
		{
			try
            {
                int colIdx = e.Column;
                int rowIdx = e.Row;
                if (colIdx == 4)
                {
                    if (this._TransferMode)
                    {
                        e.TipText = GuiManager.StringTable.Get("ImportTTCalcMode");
                    }
                    else
                    {
                        e.TipText = GuiManager.StringTable.Get("ImportTTAddOverwrite");
                    }
                }
                else if (colIdx == 5)
                {
                    e.TipText = GuiManager.StringTable.Get("ImportTTInitialize");
                    e.ShowTip = true;
                }
                else if (colIdx == 6)
                {
                    e.TipText = GuiManager.StringTable.Get("ImportTTMatchCol");
                    e.ShowTip = true;
                }
                else if (colIdx == 0 && (this._MatchedColumns[rowIdx] as SourceColumnWrapper) != null)
                {
                    if (((SourceColumnWrapper)(_MatchedColumns[rowIdx])).ColumnType == LayerColumnType.Integer)
                    {
                        e.TipText = GuiManager.StringTable.Get("ImportTTInteger");
                    }
                    else if (((SourceColumnWrapper)(_MatchedColumns[rowIdx])).ColumnType == LayerColumnType.Float)
                    {
                        e.TipText = GuiManager.StringTable.Get("ImportTTFloat");
                    }
                    else if (((SourceColumnWrapper)(_MatchedColumns[rowIdx])).ColumnType == LayerColumnType.Text)
                    {
                        e.TipText = GuiManager.StringTable.Get("ImportTTString");
                    }
                }
                else if (colIdx == 2 && (this.fpSpread1_Sheet1.Cells[rowIdx, 3].Value as SymeLor.GeoMarketing.Api.Column) != null)
                {
                    if (((SymeLor.GeoMarketing.Api.Column)(fpSpread1_Sheet1.Cells[rowIdx, 3].Value)).Type == LayerColumnType.Integer)
                    {
                        e.TipText = GuiManager.StringTable.Get("ImportTTInteger");
                    }
                    else if (((SymeLor.GeoMarketing.Api.Column)(fpSpread1_Sheet1.Cells[rowIdx, 3].Value)).Type == LayerColumnType.Float)
                    {
                        e.TipText = GuiManager.StringTable.Get("ImportTTFloat");
                    }
                    else if (((SymeLor.GeoMarketing.Api.Column)(fpSpread1_Sheet1.Cells[rowIdx, 3].Value)).Type == LayerColumnType.Text)
                    {
                        e.TipText = GuiManager.StringTable.Get("ImportTTString");
                    }
                }
                else if (colIdx == 2 && (this._MatchedColumns[rowIdx] as SourceColumnWrapper) != null)
                {
                    if (((SourceColumnWrapper)(_MatchedColumns[rowIdx])).ColumnType == LayerColumnType.Integer)
                    {
                        e.TipText = GuiManager.StringTable.Get("ImportTTInteger");
                    }
                    else if (((SourceColumnWrapper)(_MatchedColumns[rowIdx])).ColumnType == LayerColumnType.Float)
                    {
                        e.TipText = GuiManager.StringTable.Get("ImportTTFloat");
                    }
                    else if (((SourceColumnWrapper)(_MatchedColumns[rowIdx])).ColumnType == LayerColumnType.Text)
                    {
                        e.TipText = GuiManager.StringTable.Get("ImportTTString");
                    }
                }
            }
            catch(Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
		}

		private void fpSpread1_MouseHover(object sender, System.EventArgs e)
		{
			// The grid is docked to fill the control at (0, 0), so control coordinates match grid
			// coordinates for the hit test.
			Point p = this.PointToClient(Cursor.Position);
			CellRange cr = fpSpread1.GetCellFromPixel(0,0,p.X, p.Y);
			// Sets the WinForms tooltip only when hovering the initialize column.
			if(cr.Column == 5)
			{
				toolTip1.SetToolTip(fpSpread1, GuiManager.StringTable.Get("ImportTTInitialize"));
			}
		}
		#endregion
	}
}
