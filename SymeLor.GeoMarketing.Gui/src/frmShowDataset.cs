/*
 * Shows the rows that failed an import or geocoding run in a grid, where the user can edit them
 * and retry them, look up values, delete rows, copy them or search them. The constructor takes the
 * DataHandler that decides the mode: plain import, Match, Coordinates or Address geocoding, each
 * on a polygon or point layer. The mode fixes how many leading key columns come before the import
 * values. The ImportAdapter setter aligns the columns, and the Data setter binds the table. The
 * ErrorList setter stores the error count and colors the failing cells. _ErrorCount is shared by
 * the retry and delete paths, and a retry does nothing until ErrorList has set it above zero.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;
using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.Api.Geocoding;

namespace SymeLor.GeoMarketing.Gui
{
	internal class frmShowDataset : SymeLor.GeoMarketing.Shared.DefaultModalFormBase
	{
		private System.Windows.Forms.Button btnClose;
		private System.ComponentModel.IContainer components;
		private DataSet _Data;
		DataHandler _DataHandler = null;
		ImportAdapter _ImportAdapter = null;
		/// <summary>
		/// Only the first element is used, when the address correction dialog is opened.
		/// </summary>
		IAddressLocator[] _Geocoders = null;
		private Button btnTryImport;
		private Button btnLookUp;
		private System.Windows.Forms.Button btnCopy;
		private Button btnRemove;
		private FarPoint.Win.Spread.FpSpread fpSpread1;
		private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
		SourceColumnWrapper[] _SourceColumns;
		private TextBox tbSearch;
		private Button btnSearch;
		private System.Windows.Forms.ToolTip toolTip1;
		/// <summary>
		/// Stays at -1 until ErrorList is set, and btnTryImport_Click does nothing unless it is
		/// above zero. Retrying and deleting both count it down.
		/// </summary>
		int _ErrorCount = -1;
		/// <summary>
		/// The search resumes after this row. Cell clicks, key presses and the search itself update
		/// it, through its ref argument.
		/// </summary>
		int _SearchRowIndex = -1;
		int _SearchColIndex = -1;
		public IAddressLocator[] Geocoders
		{
			get
			{
				return _Geocoders;
			}
			set
			{
				_Geocoders = value;
			}
		}
		Layer _TargetLayer = null;
		public Layer TargetLayer
		{
			get
			{
				return _TargetLayer;
			}
			set
			{
				_TargetLayer = value;
			}
		}

		/// <summary>
		/// Binding the table resets the column widths. Column 0 gets 80, and the other columns
		/// share the spread width minus 180, with at least 120 each. For example, a width of 780
		/// with 4 table columns gives (780-180)/3 = 200. If errors were already stored, formatCells
		/// then replaces these widths with preferred widths and colors the errors again.
		/// </summary>
		public DataSet Data
		{
			get
			{
				return _Data;
			}
			set
			{
				_Data = value;
				fpSpread1_Sheet1.DataSource = _Data.Tables[0];
				fpSpread1_Sheet1.Columns[0].Width = 80.0f;
				for (int i=1;i<fpSpread1_Sheet1.ColumnCount;i++)
				{
					int x = (this.fpSpread1.Width-180)/(_Data.Tables[0].Columns.Count-1);
					int min = 120;
					fpSpread1_Sheet1.Columns[i].Width = Math.Max(x, min);
				}
				formatCells(_InitialErrors);
			}
		}
		/// <summary>
		/// Removes a row for a caller outside this form and counts down the remaining errors.
		/// ManuallyCorrectedCount is not changed.
		/// </summary>
		public void RemoveRow(int rowIndex)
		{
			fpSpread1_Sheet1.Rows[rowIndex].Remove();
			_ErrorCount--;
		}
		/// <summary>
		/// startCol is the number of leading key columns for the current mode. Match uses 1 on
		/// polygon maps and 2 on point maps, Coordinates uses 2 or 4, and plain import uses 1. In
		/// Address mode neither branch runs, so it stays 0. Import matching i sits in column
		/// startCol+i, so for a Coordinates point map matching 0 is column 4. Numeric targets are
		/// right-aligned there.
		/// </summary>
		void formatColumns()
		{
			int startCol=0;
			if (_DataHandler.DoGeocode)
			{
				if (_DataHandler.GeocodeType == SymeLor.GeoMarketing.Gui.Wizard.GeocodeType.Match)
				{
					if (_DataHandler.GeocodeLayer.Type == LayerType.PolygonMap)
					{
						startCol = 1;
					}
					else
					{
						startCol = 2;
					}
					for (int i=0;i<startCol;i++)
					{
						// Match keys are left-aligned when the adapter compares them as text, and
						// right-aligned otherwise.
						if (_ImportAdapter.CompareAsText)
						{
							fpSpread1_Sheet1.Columns[i].HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Left;
						}
						else
						{
							fpSpread1_Sheet1.Columns[i].HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Right;
						}
					}
				}
				else if (_DataHandler.GeocodeType == GeocodeType.Coordinates)
				{
					if (_DataHandler.GeocodeLayer.Type == LayerType.PolygonMap)
					{
						startCol = 2;
					}
					else
					{
						startCol = 4;
					}
					for (int i=0;i<startCol;i++)
					{
						fpSpread1_Sheet1.Columns[i].HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Right;
					}
				}
			}
			else
			{
				startCol = 1;
			}
			ImportColumnMatching[] matchings = _ImportAdapter.ImportColumnMatchings;
			for (int i=0;i<matchings.Length;i++)
			{
				if (matchings[i].TargetColumnType==LayerColumnType.Double || matchings[i].TargetColumnType==LayerColumnType.Integer)
				{
					fpSpread1_Sheet1.Columns[startCol+i].HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Right;
				}
			}
		}

		/// <summary>
		/// Kept so the Data setter can color the errors again after it binds a new table.
		/// </summary>
		private System.Collections.ArrayList _InitialErrors;
		public System.Collections.ArrayList ErrorList
		{
			get
			{
				return null;
			}
			// Setting the list fixes the error count that the retry and delete paths count down,
			// then colors the cells at once.
			set
			{
				_ErrorCount = value.Count;
				_InitialErrors = value;
				formatCells(value);
			}
		}


		/// <summary>
		/// The i-th entry in the list is applied to row i, so the list must be in the same order as
		/// the rows of the bound table. A null list leaves both the widths and the colors alone.
		/// </summary>
		void formatCells(System.Collections.ArrayList errors)
		{
			if (errors == null) return;
			for (int i=0;i<fpSpread1_Sheet1.ColumnCount;i++)
			{
				fpSpread1_Sheet1.Columns[i].Width = fpSpread1_Sheet1.Columns[i].GetPreferredWidth() + 0.2f;
			}
			for (int i=0;i<errors.Count;i++)
			{
				formatRow((LayerImportResult)errors[i], i);
			}
		}
		/// <summary>
		/// The whole row is reset to white first, so that marks from an earlier failed attempt
		/// disappear. checkButtonActive relies on this in Match mode, where a non-white active cell
		/// turns the lookup on. FormatError is marked pink and NotFound green.
		/// </summary>
		public void formatRow(LayerImportResult ir, int index)
		{
			for (int j=0;j<fpSpread1_Sheet1.ColumnCount;j++)
			{
				fpSpread1_Sheet1.Cells[index,j].BackColor = System.Drawing.Color.White;
			}
			fpSpread1_Sheet1.Rows[index].BackColor = System.Drawing.Color.White;

			if (_DataHandler.GeocodeType==SymeLor.GeoMarketing.Gui.Wizard.GeocodeType.Address)
			{
				if (ir.ResultType==LayerImportResultType.FormatError)
				{
					FarPoint.Win.Spread.Cell cell = fpSpread1_Sheet1.Cells[index,ir.ColumnIndex];
					cell.BackColor = Color.LightPink;
				}
				else if (ir.ResultType==LayerImportResultType.NotFound)
				{
					// In Address mode a NotFound result colors a whole address part. Index 1
					// colors columns 1 and 2 together, and index 4 colors columns 4 and 5. Indexes
					// 0 and 3 color only their own cell, and any other index colors nothing.
					if (ir.ColumnIndex == 0)
					{
						FarPoint.Win.Spread.Cell cell = fpSpread1_Sheet1.Cells[index,0];
						cell.BackColor = Color.LightGreen;
					}
					else if (ir.ColumnIndex == 1)
					{
						FarPoint.Win.Spread.Cell cell = fpSpread1_Sheet1.Cells[index,1];
						cell.BackColor = Color.LightGreen;
						cell = fpSpread1_Sheet1.Cells[index,2];
						cell.BackColor = Color.LightGreen;
					}
					else if (ir.ColumnIndex == 3)
					{
						FarPoint.Win.Spread.Cell cell = fpSpread1_Sheet1.Cells[index,3];
						cell.BackColor = Color.LightGreen;
					}
					else if (ir.ColumnIndex == 4)
					{
						FarPoint.Win.Spread.Cell cell = fpSpread1_Sheet1.Cells[index,4];
						cell.BackColor = Color.LightGreen;
						cell = fpSpread1_Sheet1.Cells[index,5];
						cell.BackColor = Color.LightGreen;
					}
				}
			}
			else
			{
				FarPoint.Win.Spread.Cell cell = fpSpread1_Sheet1.Cells[index,ir.ColumnIndex];
				if (cell != null)
				{
					if (ir.ResultType==LayerImportResultType.FormatError)
					{
						cell.BackColor = Color.LightPink;
					}
					else if (ir.ResultType==LayerImportResultType.NotFound)
					{
						cell.BackColor = Color.LightGreen;
					}
				}
			}
		}
		/// <summary>
		/// Setting the adapter at once aligns the columns for the handler's mode. The constructor
		/// must therefore have run, which a setter guarantees.
		/// </summary>
		public ImportAdapter ImportAdapter
		{
			get
			{
				return _ImportAdapter;
			}
			set
			{
				_ImportAdapter = value;
				formatColumns();
			}
		}

		/// <summary>
		/// Created on the first column-header click, with one flag per column and all flags
		/// starting false. The first click on a column therefore sorts it ascending.
		/// </summary>
		private bool[] _SortAscending;

		public frmShowDataset(DataHandler handler)
		{
			InitializeComponent();
			_DataHandler = handler;
			// The handler must be set before checkButtonActive runs, because that method reads the
			// geocode type from it.
			_SourceColumns = _DataHandler.SourceColumns;
			if (_DataHandler.DoGeocode)
			{
				btnTryImport.Text = GuiManager.StringTable.Get("Geocode");
			}
			else
			{
				btnTryImport.Text = GuiManager.StringTable.Get("Import");
			}
			fpSpread1.Font = GuiConstants.DefaultTableFont;

			this.HelpTopic = "Aufgetretene_Fehler_beheben.htm";
			checkButtonActive();

			// In the spread's ancestor-of-focused input map, F2 is bound to starting cell editing
			// and F3 is bound to no action.
			FarPoint.Win.Spread.InputMap im = this.fpSpread1.GetInputMap(FarPoint.Win.Spread.InputMapMode.WhenAncestorOfFocused);
			
			FarPoint.Win.Spread.Keystroke f2 = new FarPoint.Win.Spread.Keystroke(Keys.F2, Keys.None, false);
			FarPoint.Win.Spread.Keystroke f3 = new FarPoint.Win.Spread.Keystroke(Keys.F3, Keys.None, false);

			im.Put(f2, FarPoint.Win.Spread.SpreadActions.StartEditing);
			im.Put(f3, FarPoint.Win.Spread.SpreadActions.None);
		}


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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmShowDataset));
			FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
			this.btnClose = new System.Windows.Forms.Button();
			this.btnTryImport = new System.Windows.Forms.Button();
			this.btnLookUp = new System.Windows.Forms.Button();
			this.btnCopy = new System.Windows.Forms.Button();
			this.btnRemove = new System.Windows.Forms.Button();
			this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
			this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
			this.tbSearch = new System.Windows.Forms.TextBox();
			this.btnSearch = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
			this.SuspendLayout();
			// 
			// btnClose
			// 
			resources.ApplyResources(this.btnClose, "btnClose");
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnClose.Name = "btnClose";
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
			// btnCopy
			// 
			resources.ApplyResources(this.btnCopy, "btnCopy");
			this.btnCopy.Name = "btnCopy";
			this.btnCopy.Click += new System.EventHandler(this.button2_Click);
			// 
			// btnRemove
			// 
			resources.ApplyResources(this.btnRemove, "btnRemove");
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Click += new System.EventHandler(this.button3_Click);
			// 
			// fpSpread1
			// 
			this.fpSpread1.About = "2.0.7.0";
			resources.ApplyResources(this.fpSpread1, "fpSpread1");
			this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
			this.fpSpread1.EditModeReplace = true;
			this.fpSpread1.Name = "fpSpread1";
			this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
			this.fpSpread1.SelectionBlockOptions = FarPoint.Win.Spread.SelectionBlockOptions.Rows;
			this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpread1_Sheet1});
			tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
			tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
			this.fpSpread1.TextTipAppearance = tipAppearance1;
			this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Fixed;
			this.fpSpread1.SelectionChanged += new FarPoint.Win.Spread.SelectionChangedEventHandler(this.fpSpread1_SelectionChanged);
			this.fpSpread1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.fpSpread1_KeyDown);
			this.fpSpread1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.fpSpread1_KeyUp);
			this.fpSpread1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.fpSpread1_MouseUp);
			this.fpSpread1.CellClick += new FarPoint.Win.Spread.CellClickEventHandler(this.fpSpread1_CellClick);
			// 
			// fpSpread1_Sheet1
			// 
			this.fpSpread1_Sheet1.Reset();
			this.fpSpread1_Sheet1.SheetName = "Sheet1";
			// Formulas and custom names must be loaded with R1C1 reference style
			this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
			this.fpSpread1_Sheet1.Columns.Get(0).BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
			this.fpSpread1_Sheet1.DefaultStyle.Locked = false;
			this.fpSpread1_Sheet1.DefaultStyle.Parent = "DataAreaDefault";
			this.fpSpread1_Sheet1.DefaultStyle.VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
			this.fpSpread1_Sheet1.RowHeader.Columns.Get(0).Width = 39F;
			this.fpSpread1_Sheet1.SelectionPolicy = FarPoint.Win.Spread.Model.SelectionPolicy.MultiRange;
			this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
			// 
			// tbSearch
			// 
			resources.ApplyResources(this.tbSearch, "tbSearch");
			this.tbSearch.Name = "tbSearch";
			// 
			// btnSearch
			// 
			resources.ApplyResources(this.btnSearch, "btnSearch");
			this.btnSearch.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnSearch.ForeColor = System.Drawing.SystemColors.Control;
			this.btnSearch.Name = "btnSearch";
			this.toolTip1.SetToolTip(this.btnSearch, resources.GetString("btnSearch.ToolTip"));
			this.btnSearch.Click += new System.EventHandler(this.button4_Click);
			// 
			// frmShowDataset
			// 
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnClose;
			this.Controls.Add(this.btnSearch);
			this.Controls.Add(this.fpSpread1);
			this.Controls.Add(this.btnRemove);
			this.Controls.Add(this.btnCopy);
			this.Controls.Add(this.btnLookUp);
			this.Controls.Add(this.btnTryImport);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.tbSearch);
			this.Name = "frmShowDataset";
			this.VisibleChanged += new System.EventHandler(this.frmShowDataset_VisibleChanged);
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Retries the active row only. The row is split into key, coordinate or address values and
		/// import values according to the mode, and then sent to the matching adapter call. On Ok
		/// the row is removed, _ErrorCount goes down and the handler's ManuallyCorrectedCount goes
		/// up. Otherwise formatRow colors the row again from the new result.
		/// </summary>
		private void btnTryImport_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (_ErrorCount>0)
				{
					int rowIndex = fpSpread1_Sheet1.ActiveRowIndex;
					// Collects every column of the active row, including the leading key columns
					// that the branches below split off.
					object[] values = new object[fpSpread1_Sheet1.ColumnCount];
					for (int i=0;i<values.Length;i++)
					{
						values[i] = fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.ActiveRowIndex,i].Value;
					}
					object keyValue=null;
					object keyValue2=null;
					if (_DataHandler.DoGeocode)
					{
						if (_DataHandler.GeocodeType == SymeLor.GeoMarketing.Gui.Wizard.GeocodeType.Match)
						{
							if (_DataHandler.GeocodeLayer.Type == LayerType.PolygonMap)
							{
								// On a polygon map, Match uses column 0 as the key, and columns
								// from 1 on become import values.
								keyValue = values[0];
								object[] importValues = new object[values.Length-1];
								for (int i=0;i<values.Length-1;i++)
								{
									importValues[i] = values[i+1];
								}
								LayerImportResult ir = _ImportAdapter.GeocodeData(keyValue, importValues);
								if (ir.ResultType == LayerImportResultType.Ok)
								{
									fpSpread1_Sheet1.Rows.Remove(rowIndex, 1);
									_ErrorCount--;
									_DataHandler.ManuallyCorrectedCount++;
								}
								else
								{
									formatRow(ir, rowIndex);
								}
							}
							else if (_DataHandler.GeocodeLayer.Type == LayerType.PointMap)
							{
								// On a point map, Match uses columns 0 and 1 as keys, and the
								// import values start at column 2.
								keyValue = values[0];
								keyValue2 = values[1];
								object[] importValues = new object[values.Length-2];
								for (int i=0;i<values.Length-2;i++)
								{
									importValues[i] = values[i+2];
								}
								LayerImportResult ir = _ImportAdapter.GeocodeData(keyValue, keyValue2, importValues);
								if (ir.ResultType == LayerImportResultType.Ok)
								{
									fpSpread1_Sheet1.Rows.Remove(rowIndex, 1);
									_ErrorCount--;
									_DataHandler.ManuallyCorrectedCount++;
								}
								else
								{
									formatRow(ir, rowIndex);
								}
							}
						}
						else if (_DataHandler.GeocodeType == GeocodeType.Coordinates)
						{
							if (_DataHandler.GeocodeLayer.Type == LayerType.PolygonMap)
							{
								double d;
								int ValueX = int.MinValue;
								int ValueY = int.MinValue;
								LayerImportResult ir = new LayerImportResult(LayerImportResultType.Ok, -1, -1);
								// Coordinates are parsed with the number format of their source
								// column and scaled by 1,000,000 into an int. For example, "8.5"
								// becomes 8500000. If both values fail to parse, the later
								// assignment wins, so column 1 is the one marked.
								if (double.TryParse(values[0].ToString(), System.Globalization.NumberStyles.Float,
									_DataHandler.SourceStartXColumn.NumberFormat, out d))
								{
									ValueX = (int)(d * 1000000);
								}
								else
								{
									ir = new LayerImportResult(LayerImportResultType.FormatError, 0, -1);
								}
								if (double.TryParse(values[1].ToString(), System.Globalization.NumberStyles.Float,
									_DataHandler.SourceStartYColumn.NumberFormat, out d))
								{
									ValueY = (int)(d * 1000000);
								}
								else
								{
									ir = new LayerImportResult(LayerImportResultType.FormatError, 1, -1);
								}
								// The range checks run only when both values parsed. X must lie
								// within ±360,000,000 and Y within ±90,000,000, so -190.25 passes
								// as X but not as Y. Only the first check that fails is reported,
								// and the adapter is not called.
								if (ir.ResultType == LayerImportResultType.Ok)
								{
									if (ValueX < -360000000 || ValueX > 360000000)
									{
										ir = new LayerImportResult(LayerImportResultType.FormatError, 0, -1);
									}
									else if (ValueY < -90000000 || ValueY > 90000000)
									{
										ir = new LayerImportResult(LayerImportResultType.FormatError, 1, -1);
									}
									else
									{
										Point p = new Point(ValueX, ValueY);
										object[] importValues = new object[values.Length-2];
										for (int i=0;i<values.Length-2;i++)
										{
											importValues[i] = values[i+2];
										}
										ir = _ImportAdapter.GeocodeData((Point)p, importValues);
									}
								}
								if (ir.ResultType == LayerImportResultType.Ok)
								{
									fpSpread1_Sheet1.Rows.Remove(rowIndex, 1);
									_ErrorCount--;
									_DataHandler.ManuallyCorrectedCount++;
								}
								else
								{
									formatRow(ir, rowIndex);
								}
							}
							else if (_DataHandler.GeocodeLayer.Type == LayerType.PointMap)
							{
								// A point map holds start X and Y in columns 0 and 1 and end X and
								// Y in columns 2 and 3, each parsed with its own column's format.
								// The import values start at column 4.
								LayerImportResult ir = new LayerImportResult(LayerImportResultType.Ok, -1, -1);
								int ValueX = int.MinValue;
								int ValueY = int.MinValue;
								int ValueX2 = int.MinValue;
								int ValueY2 = int.MinValue;
								double d;
								if (double.TryParse(values[0].ToString(), System.Globalization.NumberStyles.Float,
									_DataHandler.SourceStartXColumn.NumberFormat, out d))
								{
									ValueX = (int)(d * 1000000);
								}
								else
								{
									ir = new LayerImportResult(LayerImportResultType.FormatError, 0, -1);
								}
								if (double.TryParse(values[1].ToString(), System.Globalization.NumberStyles.Float,
									_DataHandler.SourceStartYColumn.NumberFormat, out d))
								{
									ValueY = (int)(d * 1000000);
								}
								else
								{
									ir = new LayerImportResult(LayerImportResultType.FormatError, 1, -1);
								}
								if (double.TryParse(values[2].ToString(), System.Globalization.NumberStyles.Float,
									_DataHandler.SourceEndXColumn.NumberFormat, out d))
								{
									ValueX2 = (int)(d * 1000000);
								}
								else
								{
									ir = new LayerImportResult(LayerImportResultType.FormatError, 2, -1);
								}
								if (double.TryParse(values[3].ToString(), System.Globalization.NumberStyles.Float,
									_DataHandler.SourceEndYColumn.NumberFormat, out d))
								{
									ValueY2 = (int)(d * 1000000);
								}
								else
								{
									ir = new LayerImportResult(LayerImportResultType.FormatError, 3, -1);
								}
								// The checks run in column order, so the lowest failing column
								// index is the one reported.
								if (ir.ResultType == LayerImportResultType.Ok)
								{
									if (ValueX < -360000000 || ValueX > 360000000)
									{
										ir = new LayerImportResult(LayerImportResultType.FormatError, 0, -1);
									}
									else if (ValueY < -90000000 || ValueY > 90000000)
									{
										ir = new LayerImportResult(LayerImportResultType.FormatError, 1, -1);
									}
									else if (ValueX2 < -360000000 || ValueX2 > 360000000)
									{
										ir = new LayerImportResult(LayerImportResultType.FormatError, 2, -1);
									}
									else if (ValueY2 < -90000000 || ValueY2 > 90000000)
									{
										ir = new LayerImportResult(LayerImportResultType.FormatError, 3, -1);
									}
									else
									{
										Point p = new Point(ValueX, ValueY);
										Point p2 = new Point(ValueX2, ValueY2);
										object[] importValues = new object[values.Length-4];
										for (int i=0;i<values.Length-4;i++)
										{
											importValues[i] = values[i+4];
										}
										ir = _ImportAdapter.GeocodeData((Point)p, p2, importValues);
									}
								}
								if (ir.ResultType == LayerImportResultType.Ok)
								{
									fpSpread1_Sheet1.Rows.Remove(rowIndex, 1);
									_ErrorCount--;
									_DataHandler.ManuallyCorrectedCount++;
								}
								else
								{
									formatRow(ir, rowIndex);
								}
							}
						}
						else if (_DataHandler.GeocodeLayer.Type == LayerType.PolygonMap)
						{
							string si = "";
							string code = "";
							string street = "";
							if (values[0] != null)
							{
								si = values[0].ToString();
							}
							if (values[1] != null)
							{
								code = values[1].ToString();
							}
							if (values[2] != null)
							{
								street = values[2].ToString();
							}
							object[] importValues = new object[values.Length-3];
							for (int i=0;i<values.Length-3;i++)
							{
								importValues[i] = values[i+3];
							}
							LayerImportResult ir = ((IAddressImportAdapter)_ImportAdapter).GeocodeData(code, street, si, importValues);
							if (ir.ResultType == LayerImportResultType.Ok)
							{
								fpSpread1_Sheet1.Rows.Remove(rowIndex, 1);
								_ErrorCount--;
								_DataHandler.ManuallyCorrectedCount++;
							}
							else
							{
								formatRow(ir, rowIndex);
							}
						}
						else if (_DataHandler.GeocodeLayer.Type == LayerType.PointMap)
						{
							// A point map carries two address groups, the first in columns 0 to 2
							// and the second in columns 3 to 5. The import values start at column
							// 6.
							string si = "";
							string code = "";
							string street = "";
							if (values[0] != null)
							{
								si = values[0].ToString();
							}
							if (values[1] != null)
							{
								code = values[1].ToString();
							}
							if (values[2] != null)
							{
								street = values[2].ToString();
							}
							string si2 = "";
							string code2 = "";
							string street2 = "";
							if (values[3] != null)
							{
								si2 = values[3].ToString();
							}
							if (values[4] != null)
							{
								code2 = values[4].ToString();
							}
							if (values[5] != null)
							{
								street2 = values[5].ToString();
							}
							object[] importValues = new object[values.Length-6];
							for (int i=0;i<values.Length-6;i++)
							{
								importValues[i] = values[i+6];
							}
							LayerImportResult ir = ((IAddressImportAdapter)_ImportAdapter).GeocodeData(code, street, si, code2, street2, si2, importValues);
							if (ir.ResultType == LayerImportResultType.Ok)
							{
								fpSpread1_Sheet1.Rows.Remove(rowIndex, 1);
								_ErrorCount--;
								_DataHandler.ManuallyCorrectedCount++;
							}
							else
							{
								formatRow(ir, rowIndex);
							}
						}
					}
					else
					{
						// Without geocoding, column 0 is the key for a plain import and every
						// later column is an import value.
						keyValue = values[0];
						object[] importValues = new object[values.Length-1];
						for (int i=0;i<values.Length-1;i++)
						{
							importValues[i] = values[i+1];
						}
						LayerImportResult ir = _ImportAdapter.ImportData(keyValue, importValues);
						if (ir.ResultType == LayerImportResultType.Ok)
						{
							fpSpread1_Sheet1.Rows.Remove(rowIndex, 1);
							_ErrorCount--;
							_DataHandler.ManuallyCorrectedCount++;
						}
						else
						{
							formatRow(ir, rowIndex);
						}
					}
				}

			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Deletes rows without importing them. It takes every selected range whose ColumnCount is
		/// -1, and falls back to the active cell's row when nothing is selected. Duplicate rows are
		/// skipped.
		/// </summary>
		private void button3_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (fpSpread1_Sheet1.Rows.Count >0)
				{
					FarPoint.Win.Spread.Model.CellRange[] cr = fpSpread1_Sheet1.GetSelections();
					List<int> rowsToDelete = new System.Collections.Generic.List<int>();
					if (cr.Length > 0)
					{
						foreach (FarPoint.Win.Spread.Model.CellRange c in cr)
						{
							if (c.ColumnCount == -1)
							{
								for (int i=c.Row;i<c.Row+c.RowCount;i++)
								{
									if (!rowsToDelete.Contains(i))
										rowsToDelete.Add(i);
								}
							}
						}
					}
					else if (fpSpread1_Sheet1.ActiveCell != null)
					{
						rowsToDelete.Add(fpSpread1_Sheet1.ActiveCell.Row.Index);
					}
					// Rows are removed from the highest index down, so earlier removals do not
					// shift the rows still waiting. For example, rows 2 and 5 are removed as 5,
					// then 2. Each removal counts _ErrorCount down once.
					rowsToDelete.Sort();
					if (rowsToDelete.Count > 0)
					{
						for (int i=rowsToDelete.Count-1;i>=0;i--)
						{
							fpSpread1_Sheet1.Rows.Remove(rowsToDelete[i], 1);
							_ErrorCount--;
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
				if (fpSpread1_Sheet1.RowCount > 0)
				{
					// The copy is skipped when the sheet has no rows.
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
			try
			{
				if (fpSpread1_Sheet1.RowCount > 0)
				{
					// Address geocoding opens the correction dialog on the active row, using the
					// first geocoder. In every other mode the active cell's text is looked up
					// instead.
					if (_DataHandler.TransferMode == SymeLor.GeoMarketing.Gui.Wizard.DataTransferMode.Geocode && _DataHandler.GeocodeType == GeocodeType.Address)
					{
						frmGetCorrectAddresses frm = new frmGetCorrectAddresses();
						frm.Initialize(this, fpSpread1_Sheet1, _Geocoders[0], _DataHandler.GeocodeLayer, _DataHandler, _ImportAdapter, fpSpread1_Sheet1.ActiveRowIndex);
						frm.ShowDialog(this.ParentForm);
					}
					else
					{
						// This key is replaced only in Match mode, by the layer compare column's
						// key.
						string matchKey = "-2147483648";
						if (_DataHandler.GeocodeType==GeocodeType.Match)
						{
							matchKey = _ImportAdapter.LayerCompareColumn.TargetColumnKey.ToString();
						}
						string matchValue = fpSpread1_Sheet1.ActiveCell.Text;
						frmLookupValue frm = new frmLookupValue(_ImportAdapter, matchKey, matchValue);
						Layer targetLayer = null;
						// The lookup layer is the match layer in Match mode, or TargetLayer
						// without geocoding. In Coordinates and Address modes it stays null, and
						// then no dialog is shown.
						if (_DataHandler.DoGeocode)
						{
							if (_DataHandler.GeocodeType==SymeLor.GeoMarketing.Gui.Wizard.GeocodeType.Match)
							{
								targetLayer = _ImportAdapter.GeocodeMatchLayer;
							}
						}
						else
						{
							targetLayer = _TargetLayer;
						}
						if (targetLayer != null)
						{
							frm.DisplayLayer = targetLayer;
							frm.Location = getLocation(frm);
							// Only an OK result writes the chosen value into the active cell.
							if (frm.ShowDialog(this) == DialogResult.OK)
							{
								fpSpread1_Sheet1.ActiveCell.Value = frm.Selection;
							}
							frm.Dispose();
						}
					}
				}

			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Places the dialog at the mouse pointer, moved back inside the screen of this form. For
		/// example, with a right screen edge of 1920, a width of 400 and a mouse X of 1700, the
		/// dialog would end at 2100, so X becomes 1920-450 = 1470. An overflow at the bottom
		/// likewise moves it up to Bottom-(Height+75).
		/// </summary>
		private System.Drawing.Point getLocation(System.Windows.Forms.Control c)
		{
			System.Drawing.Point p = Control.MousePosition;
			if (p.X + c.Width > Screen.FromControl(this).Bounds.Right)
			{
				Rectangle r = Screen.FromControl(this).Bounds;
				p.X = r.Right - (c.Width + 50);
			}
			if (p.Y + c.Height > Screen.FromControl(this).Bounds.Bottom)
			{
				p.Y = Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);
			}

			return p;
		}

		private void button4_Click(object sender, System.EventArgs e)
		{
			try
			{
				int foo = 0;
				int lastFlatRow = fpSpread1_Sheet1.RowCount-1;
				int lastFlatCol = fpSpread1_Sheet1.ColumnCount-1;
				// The search runs from the row after the last recorded position to the last row
				// and column. The found row and column are written back into the search fields, so
				// the next click continues after this match.
				FarPoint.Win.Spread.SearchFoundFlags sff = fpSpread1.Search(0,0,
					tbSearch.Text,
					false,
					false,
					false,
					false,
					true,
					false,
					false,
					_SearchRowIndex+1,
					_SearchColIndex,
					lastFlatRow,
					lastFlatCol,
					ref foo,
					ref _SearchRowIndex,
					ref _SearchColIndex);
				// Only a found cell becomes active, and the view scrolls so that it is centered
				// vertically.
				if (sff == FarPoint.Win.Spread.SearchFoundFlags.RowCellFound && _SearchRowIndex > -1 && _SearchColIndex > -1)
				{
					fpSpread1_Sheet1.SetActiveCell(_SearchRowIndex, _SearchColIndex, true);
					fpSpread1.GetRootWorkbook().ShowActiveCell(FarPoint.Win.Spread.VerticalPosition.Center, FarPoint.Win.Spread.HorizontalPosition.Nearest);
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}


		private void fpSpread1_CellClick(object sender, FarPoint.Win.Spread.CellClickEventArgs e)
		{
			try
			{
				FarPoint.Win.Spread.Column rowHeader = fpSpread1_Sheet1.RowHeader.Columns[0];
				FarPoint.Win.Spread.Row columnHeader = fpSpread1_Sheet1.ColumnHeader.Rows[0];
				// A click inside both the row-header width and the column-header height lands in
				// the top-left corner, and it selects the whole sheet.
				if (e.X > 0 && e.X < rowHeader.Width && e.Y > 0 && e.Y < columnHeader.Height)
				{
					fpSpread1_Sheet1.ClearSelection();
					fpSpread1_Sheet1.AddSelection(0, 0, fpSpread1_Sheet1.RowCount, fpSpread1_Sheet1.ColumnCount);
				}
				else if (e.ColumnHeader)
				{
					if (_SortAscending == null)
					{
						_SortAscending = new bool[fpSpread1_Sheet1.ColumnCount];
						for (int i = 0; i < _SortAscending.Length;i++)
						{
							_SortAscending[i] = false;
						}
					}
					// Each header click flips that column's direction, so repeated clicks switch
					// between ascending and descending.
					_SortAscending[e.Column] = !_SortAscending[e.Column];
					fpSpread1_Sheet1.SortRows(e.Column, _SortAscending[e.Column], false);
				}
				else if (fpSpread1_Sheet1.ActiveCell != null)
				{
					// A click on an ordinary cell moves the search start to the active cell.
					_SearchColIndex = fpSpread1_Sheet1.ActiveCell.Column.Index;
					_SearchRowIndex = fpSpread1_Sheet1.ActiveCell.Row.Index;
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Turns the lookup button on or off for the active cell. In Match mode it is on only when
		/// the cell is not white, which means formatRow marked it. In Address mode it is on for
		/// columns 0 to 2, and for columns 3 and 4 only on point maps. It is off in every other
		/// mode and whenever no cell is active.
		/// </summary>
		private void checkButtonActive()
		{
			if (_DataHandler.GeocodeType == SymeLor.GeoMarketing.Gui.Wizard.GeocodeType.Match)
			{
				if (fpSpread1_Sheet1.ActiveCell != null)
				{
					if (fpSpread1_Sheet1.ActiveCell.BackColor != System.Drawing.Color.White)
					{
						btnLookUp.Enabled = true;
					}
					else
					{
						btnLookUp.Enabled = false;
					}
				}
				else
				{
					btnLookUp.Enabled = false;
				}
			}
			else if (_DataHandler.GeocodeType == SymeLor.GeoMarketing.Gui.Wizard.GeocodeType.Address)
			{
				if (fpSpread1_Sheet1.ActiveCell != null)
				{
					if (fpSpread1_Sheet1.ActiveCell.Column.Index < 3)
					{
						btnLookUp.Enabled = true;
					}
					else if (fpSpread1_Sheet1.ActiveCell.Column.Index < 5 && _DataHandler.GeocodeLayer.Type == LayerType.PointMap)
					{
						btnLookUp.Enabled = true;
					}
					else
						btnLookUp.Enabled = false;
				}
				else
				{
					btnLookUp.Enabled = false;
				}
			}
			else
			{
				btnLookUp.Enabled = false;
			}
		}

		/// <summary>
		/// Records the active cell as it is when the key is pressed, so the next search starts from
		/// there.
		/// </summary>
		private void fpSpread1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			try
			{
				if (fpSpread1_Sheet1.ActiveCell != null)
				{
					_SearchColIndex = fpSpread1_Sheet1.ActiveCell.Column.Index;
					_SearchRowIndex = fpSpread1_Sheet1.ActiveCell.Row.Index;
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}

		}

		/// <summary>
		/// Mouse, key, selection and visibility events each call checkButtonActive, so the lookup
		/// button follows the active cell.
		/// </summary>
		private void fpSpread1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				checkButtonActive();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void fpSpread1_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			try
			{
				checkButtonActive();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void fpSpread1_SelectionChanged(object sender, FarPoint.Win.Spread.SelectionChangedEventArgs e)
		{
			try
			{
				checkButtonActive();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void frmShowDataset_VisibleChanged(object sender, System.EventArgs e)
		{
			try
			{
				checkButtonActive();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
	}
}
