/*
 * Shows the rows that failed a layer data transfer in an editable grid, so the user can correct
 * values and retry them one at a time. The caller sets ErrorList, TransferType, SourceLayer,
 * ImportAdapter and TargetLayer, plus TransferLayers and TransferColumns for StreetPoints, and
 * then sets Data. The Data setter builds and colors the grid from that state, so it must be set
 * last. Sheet row i, _Data[i] and _ErrorList[i] describe the same failed record, and every row
 * removal touches all three at that index. Import and lookup act on the active row, delete and
 * copy act on the selection, and Corrected counts rows fixed.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;
using SymeLor.GeoMarketing.Shared;
using Column = SymeLor.GeoMarketing.Api.Column;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Modal dialog whose grid content comes only from the Data setter; the buttons then change
	/// rows in place.
	/// </summary>
	internal class frmCorrectDataTransfer : DefaultModalFormBase
	{
		private System.Windows.Forms.Button button1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private ImportAdapter _ImportAdapter;
		private System.Windows.Forms.Button btnTryImport;
		private System.Windows.Forms.Button btnLookUp;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button3;
		private FarPoint.Win.Spread.FpSpread fpSpread1;
		private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
		/// <summary>
		/// Each entry is an object[] of cell values for one failed row, kept at the same index as
		/// its error and its sheet row.
		/// </summary>
		private ArrayList _Data = new ArrayList();
		/// <summary>
		/// Holds LayerImportResult items; formatRow and the StreetPoints id column read it by row
		/// index, so it needs at least as many entries as _Data.
		/// </summary>
		private ArrayList _ErrorList = new ArrayList();
		private Layer _SourceLayer;
		private Layer _TargetLayer;
		private Layer[] _TransferLayers;
		private Column[] _TransferColumns;
		private ToolTip toolTip1;
		private TransferType _TransferType;
		/// <summary>
		/// Incremented once for each row whose retry returns Ok; nothing in this form resets it.
		/// </summary>
		private int _Corrected;

		public int Corrected
		{
			get { return _Corrected; }
		}

		public TransferType TransferType
		{
			get { return _TransferType; }
			set { _TransferType = value; }
		}

		public Layer SourceLayer
		{
			get { return _SourceLayer; }
			set { _SourceLayer = value; }
		}

		public Layer[] TransferLayers
		{
			get { return _TransferLayers;  }
			set { _TransferLayers = value;  }
		}

		public Column[] TransferColumns
		{
			get { return _TransferColumns;  }
			set { _TransferColumns = value;  }
		}

		public Layer TargetLayer
		{
			get { return _TargetLayer; }
			set { _TargetLayer = value; }
		}

		public ArrayList Data
		{
			get { return _Data; }
			set
			{
				// Rebuilds the sheet and then colors it from _ErrorList, so every other input
				// property must already be set when this runs.
				_Data = value;
				fillTable();
				formatCells();
			}
		}



		public LayerImportResult[] ErrorList
		{
			// ToArray builds a new array, so edits to the returned array don't reach the form.
			get { return (LayerImportResult[]) _ErrorList.ToArray(typeof(LayerImportResult)); }
			set
			{
				// Replaces the contents without redrawing the grid; a null value makes AddRange
				// throw.
				_ErrorList.Clear();
				_ErrorList.AddRange(value);
			}
		}

		public ImportAdapter ImportAdapter
		{
			get { return _ImportAdapter; }
			set { _ImportAdapter = value; }
		}

		public frmCorrectDataTransfer()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			btnTryImport.Text = GuiManager.StringTable.Get("Import");
			fpSpread1.Font = GuiConstants.DefaultTableFont;
			this.HelpTopic = "Aufgetretene_Fehler_beheben.htm";
			// While any child of the spread has focus, F2 starts cell editing and F3 is bound to
			// no action, overriding the spread's own bindings for those keys.
			InputMap im = fpSpread1.GetInputMap(InputMapMode.WhenAncestorOfFocused);
			Keystroke copy1 = new Keystroke(Keys.F2, Keys.None, false);
			Keystroke copy2 = new Keystroke(Keys.F3, Keys.None, false);
			
			im.Put(copy1, SpreadActions.StartEditing);
			im.Put(copy2, SpreadActions.None);
			

		}

		private void formatCells()
		{
			// Touches one sheet row per error entry, so the sheet must already have at least that
			// many rows.
			for (int r=0; r < _ErrorList.Count; r++)
				formatRow(r);
		}

		private void formatRow( int i)
		{
			LayerImportResult eRes = (LayerImportResult) _ErrorList[i];
			

			// Every cell is reset to white first, so a retried row loses the color of its earlier
			// error.
			for(int j = 0; j < fpSpread1_Sheet1.ColumnCount; j++)
				fpSpread1_Sheet1.Cells[i,j].BackColor = Color.White;
			
			fpSpread1_Sheet1.Rows[i].BackColor = Color.White;
			FarPoint.Win.Spread.Cell c;
			// MatchCol uses ColumnIndex as is, StreetPoints always marks the id column, and other
			// types mark one column to the left; a result with ColumnIndex 2 marks column 2 or
			// column 1 respectively.
			if (_TransferType == TransferType.MatchCol)
				c = fpSpread1_Sheet1.Cells[i,eRes.ColumnIndex];
			else if (_TransferType == TransferType.StreetPoints) // StreetPoints
 				c = fpSpread1_Sheet1.Cells[i, 0];
 			else	// all others
 				c = fpSpread1_Sheet1.Cells[i,eRes.ColumnIndex - 1];
			
			if (c != null)
			{
				// Result types other than NotFound and FormatError leave the cell white.
				if (eRes.ResultType == LayerImportResultType.NotFound)
				{
					c.BackColor = Color.LightPink;
				}
				else if ( eRes.ResultType == LayerImportResultType.FormatError)
				{
					c.BackColor = Color.LightGreen;				
				}
			}
		}
		
		private void fillTable()
		{
			// An empty list or a first row with no values leaves the sheet as it was.
			if (_Data.Count > 0 && ((Object[])_Data[0]).Length > 0)
			{
				fpSpread1_Sheet1.RowCount = _Data.Count;
				// The column count comes from the first row only.
				fpSpread1_Sheet1.ColumnCount = ((Object[])_Data[0]).Length;
				int start = 0;
				//set MatchCol column
				if (_TransferType == TransferType.MatchCol)
				{				
					// In MatchCol the first value of each row is the compare column's value, so
					// column 0 takes that column's name and number format.
					Column col = _SourceLayer.Columns[_ImportAdapter.LayerCompareColumn.SourceColumnIndex];
					fpSpread1_Sheet1.Columns[0].Label = col.Name;
					if (col.Type == LayerColumnType.String)
					{
						fpSpread1_Sheet1.Columns[0].CellType = new TextCellType();

					} 
					else if (col.Type == LayerColumnType.Integer)
					{
						NumberCellType cell = new NumberCellType();
						cell.DecimalPlaces = 0;
						fpSpread1_Sheet1.Columns[0].CellType = cell;
					} 
					else if (col.Type == LayerColumnType.Decimal)
					{
						NumberCellType cell = new NumberCellType();
						cell.DecimalPlaces = col.DecimalPlaces;
						fpSpread1_Sheet1.Columns[0].CellType = cell;
					} 
					// start counts the leading columns placed before the matched columns.
					start++;
				}
				//set id column for points
				if (_TransferType == TransferType.StreetPoints)
				{
					// StreetPoints rows carry no id value, so one extra column is added in front
					// to hold the source layer's id.
					fpSpread1_Sheet1.ColumnCount += 1;
					Column col = _SourceLayer.IdColumn;
					fpSpread1_Sheet1.Columns[0].Label = col.Name;
					if (col.Type == LayerColumnType.String)
					{
						fpSpread1_Sheet1.Columns[0].CellType = new TextCellType();

					} 
					start++;
				}
				
				
				
				ImportColumnMatching[] col_matchings =	_ImportAdapter.ImportColumnMatchings;
				// Matching i is labeled and typed at column i + start; for example, MatchCol with
				// three matchings fills columns 1 to 3 after the compare column at 0.
				for (int i=0; i < col_matchings.Length; i++)
				{
					Column col = _SourceLayer.Columns[col_matchings[i].SourceColumnIndex];
					fpSpread1_Sheet1.Columns[i + start].Label = col.Name;
					if (col.Type == LayerColumnType.String)
					{
						fpSpread1_Sheet1.Columns[i + start].CellType = new TextCellType();

					} 
					else if (col.Type == LayerColumnType.Integer)
					{
						NumberCellType cell = new NumberCellType();
						cell.DecimalPlaces = 0;
						fpSpread1_Sheet1.Columns[i + start].CellType = cell;
					} 
					else if (col.Type == LayerColumnType.Decimal)
					{
						NumberCellType cell = new NumberCellType();
						cell.DecimalPlaces = col.DecimalPlaces;
						fpSpread1_Sheet1.Columns[i + start].CellType = cell;
					} 
				}

				for(int i = 0; i < _Data.Count; i++)
				{
					int pos = 0;
					if (_TransferType == TransferType.StreetPoints)
					{
						// The id is read from the source layer at the failed row's RowIndex, which
						// pairs data row i with error i.
						LayerImportResult lir = (LayerImportResult) _ErrorList[i];
						fpSpread1_Sheet1.Cells[i,0].Value = _SourceLayer.GetValue(lir.RowIndex, _SourceLayer.IdColumn.Index);
						pos = 1;
					}
					for (int j=0; j < ((Object[])_Data[i]).Length; j++)
					{
						// pos shifts StreetPoints values one column right to make room for the id.
						fpSpread1_Sheet1.Cells[i,j + pos].Value = ((Object[])_Data[i])[j];
					}
				}

				Graphics g = this.CreateGraphics();
				for (int colIndex = 0; colIndex < this.fpSpread1_Sheet1.ColumnCount; colIndex ++)
				{
					SizeF s = g.MeasureString(fpSpread1_Sheet1.Columns[colIndex].Label, fpSpread1.Font);
					int w = (int) s.Width;
					w += 20;
					// A column is at least as wide as its label plus 20 px; for example, a label
					// measuring 83.6 px truncates to 83 and gives 103, unless the content prefers
					// more.
					fpSpread1_Sheet1.Columns[colIndex].Width = Math.Max (fpSpread1_Sheet1.Columns[colIndex].GetPreferredWidth(), w);
				}
				// The row header width is set from the last row's label plus 20 px.
				fpSpread1_Sheet1.RowHeader.Columns[0].Width = g.MeasureString(fpSpread1_Sheet1.Rows[fpSpread1_Sheet1.RowCount - 1].Label, fpSpread1.Font).Width + 20;
				g.Dispose();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCorrectDataTransfer));
			FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
			this.button1 = new System.Windows.Forms.Button();
			this.btnTryImport = new System.Windows.Forms.Button();
			this.btnLookUp = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
			this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
			this.SuspendLayout();
			// 
			// button1
			// 
			resources.ApplyResources(this.button1, "button1");
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Name = "button1";
			// 
			// btnTryImport
			// 
			resources.ApplyResources(this.btnTryImport, "btnTryImport");
			this.btnTryImport.Name = "btnTryImport";
			this.btnTryImport.Click += new System.EventHandler(this.btnTryImport_Click);
			// 
			// btnLookUp
			// 
			resources.ApplyResources(this.btnLookUp, "btnLookUp");
			this.btnLookUp.Name = "btnLookUp";
			this.btnLookUp.Click += new System.EventHandler(this.btnLookUp_Click);
			// 
			// button2
			// 
			resources.ApplyResources(this.button2, "button2");
			this.button2.Name = "button2";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// button3
			// 
			resources.ApplyResources(this.button3, "button3");
			this.button3.Name = "button3";
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// fpSpread1
			// 
			this.fpSpread1.About = "2.0.7.0";
			this.fpSpread1.AccessibleDescription = GuiStrings.CategoryControlCategoryFormat;
			this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
			resources.ApplyResources(this.fpSpread1, "fpSpread1");
			this.fpSpread1.Name = "fpSpread1";
			this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
			this.fpSpread1.SelectionBlockOptions = FarPoint.Win.Spread.SelectionBlockOptions.Rows;
			this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpread1_Sheet1});
			tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
			tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
			this.fpSpread1.TextTipAppearance = tipAppearance1;
			this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Floating;
			this.fpSpread1.CellClick += new FarPoint.Win.Spread.CellClickEventHandler(this.fpSpread1_CellClick);
			// 
			// fpSpread1_Sheet1
			// 
			this.fpSpread1_Sheet1.Reset();
			this.fpSpread1_Sheet1.SheetName = "Sheet1";
			this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
			this.fpSpread1_Sheet1.Columns.Get(0).BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
			this.fpSpread1_Sheet1.DefaultStyle.Locked = false;
			this.fpSpread1_Sheet1.DefaultStyle.Parent = "DataAreaDefault";
			this.fpSpread1_Sheet1.DefaultStyle.VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
			this.fpSpread1_Sheet1.RowHeader.Columns.Get(0).Width = 39F;
			this.fpSpread1_Sheet1.SelectionPolicy = FarPoint.Win.Spread.Model.SelectionPolicy.MultiRange;
			this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
			// 
			// frmCorrectDataTransfer
			// 
			this.AcceptButton = this.button1;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.fpSpread1);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.btnLookUp);
			this.Controls.Add(this.btnTryImport);
			this.Controls.Add(this.button1);
			this.Name = "frmCorrectDataTransfer";
			this.Load += new System.EventHandler(this.frmCorrectDataTransfer_Load);
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private void fpSpread1_CellClick(object sender, FarPoint.Win.Spread.CellClickEventArgs e)
		{
			try 
			{
				FarPoint.Win.Spread.Column rowHeaderColumn1 = fpSpread1_Sheet1.RowHeader.Columns[0];
				FarPoint.Win.Spread.Row columnHeaderRow1 = fpSpread1_Sheet1.ColumnHeader.Rows[0];

				// A click inside the top-left corner, within both the row header width and the
				// column header height, selects the whole sheet.
				if (e.X > 0 && e.X < rowHeaderColumn1.Width && e.Y > 0 && e.Y < columnHeaderRow1.Height)
				{
					fpSpread1_Sheet1.ClearSelection();
					fpSpread1_Sheet1.AddSelection(0, 0, fpSpread1_Sheet1.RowCount, fpSpread1_Sheet1.ColumnCount);
				}
			}
			catch (Exception ex) 
			{
				GuiTools.HandleUnexpectedException(this, ex);
			} 
		}

		private void btnTryImport_Click(object sender, System.EventArgs e)
		{
			// StreetPoints rows can't be retried here; the Load handler also disables this button
			// for them.
			if (_TransferType == TransferType.StreetPoints)
				return;
			try 
			{
				if (_ErrorList.Count > 0)
				{
					// The active row indexes the sheet, _Data and _ErrorList alike.
					int curr_row = fpSpread1_Sheet1.ActiveRowIndex;

					object[] oa;
					object id;
					int aSpreadeCol;
					// MatchCol passes column 0 separately as the id and the other columns as
					// values; other types send every column with a null id.
					if (_TransferType == TransferType.MatchCol)
					{
						id = fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.ActiveRowIndex, 0].Value ;
						oa = new Object[fpSpread1_Sheet1.ColumnCount - 1];
						for(aSpreadeCol = 1; aSpreadeCol < fpSpread1_Sheet1.ColumnCount; aSpreadeCol++)
						{
							oa[aSpreadeCol-1] = fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.ActiveRowIndex, aSpreadeCol].Value;
						}
					}
					else
					{
						id = null;
						oa = new Object[fpSpread1_Sheet1.ColumnCount];
						for(aSpreadeCol = 0; aSpreadeCol < fpSpread1_Sheet1.ColumnCount; aSpreadeCol++)
						{
							oa[aSpreadeCol] = fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.ActiveRowIndex, aSpreadeCol].Value;
						}
					}
					LayerImportResult lir;
					switch (_TransferType)
					{
						case TransferType.Hierarchy:
							lir = _SourceLayer.PushData_Hierarchy_Correct((LayerImportResult)_ErrorList[curr_row], _ImportAdapter, oa);
							break;
						case TransferType.MatchCol:
							lir = _ImportAdapter.ImportData(id, oa);
							break;
						case TransferType.PointsContained:
							lir = _SourceLayer.PushData_ContainedObjects_Correct((LayerImportResult)_ErrorList[curr_row], _ImportAdapter, oa);
							break;
						case TransferType.ContainingObjects:
							lir = _SourceLayer.PushData_ContainingObjects_Correct((LayerImportResult)_ErrorList[curr_row], _ImportAdapter, oa);
							break;
						case TransferType.StreetPoints:
							lir = _SourceLayer.PushData_WeightedPointDistribution_Correct((LayerImportResult)_ErrorList[curr_row], _ImportAdapter, _TransferLayers, _TransferColumns, oa);
							break;
						// Any other type returns without changing the row.
						default:
							return;
					}

					// On success the row leaves all three lists together to keep their indices
					// aligned; otherwise the new result replaces the old one, and the row is
					// recolored in case the error moved.
					if (lir.ResultType == LayerImportResultType.Ok)
					{
						_Corrected ++;
						_Data.RemoveAt(curr_row);
						_ErrorList.RemoveAt(curr_row);
						fpSpread1_Sheet1.Rows.Remove(curr_row, 1);
					}
					else
					{
						_ErrorList[curr_row] = lir;
						formatRow(curr_row);
					}
				}
			}
			catch (Exception ex) 
			{
				GuiTools.HandleUnexpectedException(this, ex);
			} 
		}


		private void button3_Click(object sender, System.EventArgs e)
		{
			try 
			{
				if (fpSpread1_Sheet1.Rows.Count > 0)
				{
					FarPoint.Win.Spread.Model.CellRange[] ranges = fpSpread1_Sheet1.GetSelections();
					List<int> rowSelectionIndex = new List<int>();
					if (ranges.Length > 0)
					{
						foreach (FarPoint.Win.Spread.Model.CellRange range in ranges)
							if (range.ColumnCount == -1) // whole row - multiselect!
							{
								for (int rowIndex = range.Row; rowIndex < range.Row + range.RowCount; rowIndex ++)
									if (!rowSelectionIndex.Contains(rowIndex))
										rowSelectionIndex.Add(rowIndex);
							}
					} 
					else if (fpSpread1_Sheet1.ActiveCell != null)
					{
						rowSelectionIndex.Add(fpSpread1_Sheet1.ActiveCell.Row.Index);
					}
					rowSelectionIndex.Sort();
					if (rowSelectionIndex.Count > 0)
					{
						// Removing from the highest index down keeps the remaining indices valid;
						// for rows 2 and 5, row 5 goes first, whereas removing 2 first would shift
						// the old row 5 to index 4.
						for (int rowIndex = rowSelectionIndex.Count - 1; rowIndex >= 0; rowIndex--)
						{
							fpSpread1_Sheet1.Rows.Remove(rowSelectionIndex[rowIndex], 1);
							_Data.RemoveAt(rowSelectionIndex[rowIndex]);
							_ErrorList.RemoveAt(rowSelectionIndex[rowIndex]);
						}
					}
					
					fpSpread1_Sheet1.ClearSelection();
				}
			}
			catch (Exception ex) 
			{
				GuiTools.HandleUnexpectedException(this, ex);
			} 
		}


		private void button2_Click(object sender, System.EventArgs e)
		{
			try 
			{
				// Copying is skipped when the sheet has no rows.
				if (fpSpread1_Sheet1.RowCount > 0)
				{
					fpSpread1_Sheet1.ClipboardCopy();
				}
			}
			catch (Exception ex) 
			{
				GuiTools.HandleUnexpectedException(this, ex);
			} 
		}



		private void btnLookUp_Click(object sender, System.EventArgs e)
		{
			if (_TransferType == TransferType.StreetPoints)
				return;
			try 
			{
				if (_ErrorList.Count > 0)
				{
					// Only MatchCol supplies a real target column key; every other type passes the
					// text of Int32.MinValue.
					string column_key = Int32.MinValue.ToString();
					if (_TransferType == TransferType.MatchCol)
					{
						column_key = _ImportAdapter.LayerCompareColumn.TargetColumnKey;
					}
					// The active cell's text seeds the lookup, and the chosen value is written
					// back into that same cell; no import happens until the user clicks import.
					string match_name = fpSpread1_Sheet1.ActiveCell.Text;
					frmLookupValue frm = new frmLookupValue(_ImportAdapter, column_key, match_name);
					frm.DisplayLayer = _TargetLayer;
					frm.Location = getLocation(frm);
					if (frm.ShowDialog(this) == DialogResult.OK)
					{
						fpSpread1_Sheet1.ActiveCell.Value = frm.Selection;
					}
				}
			}
			catch (Exception ex) 
			{
				GuiTools.HandleUnexpectedException(this, ex);
			} 
		}

		/// <summary>
		/// Places a control at the mouse position, pulled back inside the screen of this form when
		/// it would overflow.
		/// </summary>
		private System.Drawing.Point getLocation(Control c)
		{
			Point p = Control.MousePosition;
			if (p.X + c.Width > Screen.FromControl(this).Bounds.Right)
			{
				Rectangle r = Screen.FromControl(this).Bounds;
				// For example, with the screen's right edge at 1920, a width of 400 and the mouse
				// at X 1700, the sum 2100 overflows, so X becomes 1920 - 400 - 50 = 1470.
				p.X = r.Right - c.Width - 50;
				
			}
			if (p.Y + c.Height > Screen.FromControl(this).Bounds.Bottom)
			{
				// The bottom edge gets a 75 px margin instead of 50.
				p.Y = Screen.FromControl(this).Bounds.Bottom - c.Height - 75 ;
			}
			return p;
		}

		private void frmCorrectDataTransfer_Load(object sender, System.EventArgs e)
		{
			// StreetPoints supports only delete and copy, so lookup and import are disabled before
			// the form is shown.
			if (_TransferType == TransferType.StreetPoints)
			{
				btnLookUp.Enabled = false;
				btnTryImport.Enabled = false;
			}
		}





	}
}
