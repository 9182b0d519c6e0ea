/*
 * Shows a chosen set of layer objects as spreadsheet rows, with one column per layer column, and
 * tracks which rows the user has selected. The constructor opens the layer if needed, wraps each
 * key in a DBLayerObject and builds the sheet layout. FillWithData then loads cell values only for
 * rows near the visible viewport, and uses each entry's Displayed flag so a row is read from the
 * layer once until a refresh. Sort reorders the entries with DBColumnValueComparer, which caches
 * each object's sort value on the entry, and then refills the sheet. SetSelection updates the
 * Selected flags and recolours rows beige or white.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using SymeLor.GeoMarketing;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.DataApi;

using FarPoint.Excel;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
#endregion

namespace SymeLor.GeoMarketing.DataApi {
	/// <summary>
	/// Sheet view listing layer objects with their values and selection state.
	/// </summary>
	internal class SelectionSheetView: SheetView {
		/// <summary>
		/// Set only when the constructor had to load the layer itself, so Dispose closes only a
		/// resource this view opened.
		/// </summary>
		private Layer				_Layer			= null;
		private bool				_CloseLayer		= false;
		private FarPoint.Win.Spread.FpSpread _Spread;

		// Header caption font.
		private Font CaptionFont = new Font("Arial Unicode MS",12, FontStyle.Bold);
		private Font Caption2Font = new Font("Arial Unicode MS",9.75f, FontStyle.Bold);
		private Font TextFont = new Font("Arial Unicode MS",9.75f);

		/// <summary>
		/// Row order of the sheet: entry i is shown in sheet row i, so sorting this list is what
		/// reorders the rows.
		/// </summary>
		private List<DBLayerObject> _Objects = new List<DBLayerObject>();
		private bool			_SortUp		= true;
		/// <summary>
		/// -1 means no sort column has been chosen yet; Sort returns at once for it, so setting
		/// ObjectKeys before any sort keeps the given order.
		/// </summary>
		private int				_SortIndex	= -1;
		/// <summary>
		/// Display order of layer columns: sheet column j shows layer column _Columns[j].Index,
		/// which SwapColumns can change without touching the layer.
		/// </summary>
		private List<DisplayColumn> _Columns;

		/// <summary>
		/// 
		/// </summary>
		public float ColumnWidth {
			get {
				float result = 0f;
				for (int i = 0; i < Columns.Count; i++) {
					result += Columns[i].Width;
				}

				return result;
			}
			set {
				float total = 0f;
				for (int i = 0; i < Columns.Count; i++) {
					total += Columns[i].Width;
				}
				// Only a positive difference is spread evenly; e.g. 3 columns totalling 300 with a
				// target of 360 add 20 to each, while a smaller target leaves the widths
				// unchanged.
				float delta = value - total;
				float increase = delta / ColumnCount;
				if (increase > 0) {
					for (int i = 0; i < ColumnCount; i++) {
						this.Columns[i].Width += increase;
					}
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int Height {
			get {
				float result = 0f;
				for (int i = 0; i < Rows.Count; i++) {
					result += Rows[i].Height;
				}

				// Rounded up so fractional row heights never yield less than the rows need.
				return (int)Math.Ceiling(result);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int[] ObjectKeys {
			get {
				int[] result = new int[_Objects.Count];
				for (int i = 0; i < result.Length; i++) {
					result[i] = _Objects[i].Key;
				}

				return result;
			}
			set {
				// New entries start unselected and undisplayed, then are re-sorted by the current
				// sort column, which also refills the sheet.
				this._Objects.Clear();
				foreach (int i in value) {
					this._Objects.Add(new DBLayerObject(i, false));
				}
				this.Sort(this._SortIndex, false);
			}
		}
		/// <summary>
		/// 
		/// </summary>
		public int[] SelectedObjectKeys {
			get {
				List<int> l = new List<int>();
				for (int i = 0; i < _Objects.Count; i++) {
					if (_Objects[i].Selected) {
						l.Add(_Objects[i].Key);
					}
				}

				return l.ToArray();
			}
		}
		/// <summary>
		/// 
		/// </summary>
		public SymeLor.GeoMarketing.Api.Layer Layer {
			get {
				return _Layer;
			}
		}

			/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="spread"></param>
		/// <param name="layer"></param>
		/// <param name="objectKeys"></param>
		public SelectionSheetView(FpSpread spread, Layer layer,		int[] objectKeys) {
			// Refuses to build the view when the Data feature is not enabled, before any layer
			// resource is loaded.
			if (!FeatureManager.SupportsFeature("Data")) {
				throw new NotSupportedException("Data browser not supported");
			}
			this._Spread	= spread;
			this._Layer		= layer;
			if (!_Layer.IsLocalOpen) {
				_Layer.Project.LoadResource(_Layer);
				_CloseLayer = true;
			}
			this._Objects.Clear();
			foreach (int i in objectKeys) {
				this._Objects.Add(new DBLayerObject(i, false));
			}

			this._Columns = new List<DisplayColumn>();
			// Initial display order matches the layer's column order, and each column's visibility
			// is taken from the layer.
			for (int i = 0; i < _Layer.Columns.Count; i++) {
				DisplayColumn column = new DisplayColumn();
				column.Key = _Layer.Columns[i].Key;
				column.Index = _Layer.Columns[i].Index;
				column.Visible = _Layer.Columns[i].IsVisible;
				_Columns.Add(column);
			}
			this.ConfigureSheet();
			// Scrolling raises TopChange, which loads the newly visible rows; Dispose removes this
			// handler again.
			this._Spread.TopChange += new TopChangeEventHandler(_Spread_TopChange);
		}

		private void _Spread_TopChange(object sender, TopChangeEventArgs e) {
			this.FillWithData(false, false, false);
		}

		// Release all resources
		protected override void Dispose(bool disposing) {
			if (disposing && this._Spread != null) {
				// Removing through a new delegate instance works because delegate equality
				// compares target and method.
				this._Spread.TopChange -= new TopChangeEventHandler(_Spread_TopChange);
			}
			base.Dispose (disposing);
			if (disposing) {
				this.CaptionFont.Dispose();
				this.Caption2Font.Dispose();
				this.TextFont.Dispose();
			}
			// Runs whether or not disposing is true, and releases the layer only if the
			// constructor loaded it.
			if (this._CloseLayer) {
				this._Layer.Project.CloseResource(this._Layer);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		private void ConfigureSheet() {
			if (this._Layer != null) {
				// calculate row count
				int rowCount = 0;
				if (this._Objects != null && this._Objects.Count >0) {
					rowCount += this._Objects.Count;
				}
				
				this.RowCount		= rowCount;
				// The column count comes from the layer while later loops index _Columns by sheet
				// column, so both must have the same length, as the constructor builds them.
				this.ColumnCount	= this._Layer.Columns.Count;
				this.RowHeader.ColumnCount = 0;
				this.ColumnHeader.RowCount = 1;

				this.ColumnHeader.Cells[0,0].Font = this.CaptionFont;
				this.ColumnHeader.Cells[0,0].HorizontalAlignment = CellHorizontalAlignment.Left;
				this.ColumnHeader.Cells[0,0,0,this.ColumnCount-1].Border = new FarPoint.Win.EmptyBorder();

				this.ColumnHeader.HorizontalGridLine = new GridLine(GridLineType.None);
				this.ColumnHeader.VerticalGridLine = new GridLine(GridLineType.None);

				for (int i = 0; i < this.ColumnCount; i++) {
					this.Columns[i].Resizable = true;
					this.Columns[i].Visible = this._Columns[i].Visible;
					// Header text and cell type follow the layer column shown at this position,
					// not layer column i, so reordered columns keep their matching formats.
					SymeLor.GeoMarketing.Api.Column col = this._Layer.Columns[this._Columns[i].Index];
					this.ColumnHeader.Cells[0,i].Text = col.Name;
					// String columns are left aligned and numbers right aligned; any other column
					// type keeps the default cell type.
					if (col.Type == LayerColumnType.String) {
						this.Columns[i].CellType = new FarPoint.Win.Spread.CellType.TextCellType();
						this.ColumnHeader.Cells[0,i].HorizontalAlignment = CellHorizontalAlignment.Left;
					} else if (col.Type == LayerColumnType.Float) {
						NumberCellType cellType = new FarPoint.Win.Spread.CellType.NumberCellType();
						cellType.ShowSeparator = col.ShowSeparator;
						this.Columns[i].CellType = cellType;
						this.ColumnHeader.Cells[0,i].HorizontalAlignment = CellHorizontalAlignment.Right;
					} else if (col.Type == LayerColumnType.Integer) {
						NumberCellType cellType = new FarPoint.Win.Spread.CellType.NumberCellType();
						// Integers use a number cell with no decimals, while floats keep the
						// number cell's default decimal places.
						cellType.DecimalPlaces = 0;
						cellType.ShowSeparator = col.ShowSeparator;
						this.Columns[i].CellType = cellType;
						this.ColumnHeader.Cells[0,i].HorizontalAlignment = CellHorizontalAlignment.Right;
					}
					this.ColumnHeader.Cells[0,i].Font = this.Caption2Font;
				}
				this.ColumnHeader.Rows[0].BackColor = Color.FromArgb(247,247,247);
				this.SheetCornerStyle.BackColor = Color.FromArgb(247,247,247);
				
				// White 5-pixel vertical lines act as spacing between columns, and no horizontal
				// lines are drawn.
				this.VerticalGridLine = new GridLine(GridLineType.Flat, Color.White, Color.White, Color.White, 5);
				this.HorizontalGridLine = new GridLine(GridLineType.None);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public void FillWithData(bool refresh, bool resize, bool all) {
			// refresh clears the cells and marks every entry undisplayed so values are read again;
			// resize fits column widths to content; all fills every row instead of the window
			// around the viewport, as CacheForPrinting needs.
			if (this._Spread == null || this._Spread.Sheets.Count == 0) {
				return;
			}
			if (this._Objects != null && this._Objects.Count > 0) {
				if (refresh) {
					foreach (DBLayerObject o in this._Objects) {
						o.Displayed = false;
					}
				}
			}
			// The window runs from 50 rows above the viewport top to at least 50 rows below it;
			// e.g. with top row 120 and bottom row 140, rows 70 to 170 are filled.
			int first = Math.Max(0, this._Spread.GetViewportTopRow(0, 0)-50);
			int last = Math.Max(this._Spread.GetViewportBottomRow(0, 0), this._Spread.GetViewportTopRow(0, 0)+50);
			if (all) {
				first = 0;
				last = this.RowCount-1;
			}

			bool resized = false;
			if (this._Spread != null) {
				this._Spread.SuspendLayout();
			}

			int rows = 0;
			if (this._Objects != null && this._Objects.Count > 0) {
				rows += this._Objects.Count;
			}
			// If the window lies past the end of the list, for instance after the list shrank, it
			// restarts at row 0.
			if (rows < first) {
				first = 0;
				last = Math.Max(this._Spread.GetViewportBottomRow(0, 0), 50);
			}

			// Font and lock are applied only when the row count changes, which leaves all rows
			// read-only and in the body font.
			if (this.RowCount != rows) {
				this.RowCount = rows;
				if (this.RowCount > 0 && this.ColumnCount > 0) {
					this.Rows[0, this.RowCount-1].Font = this.TextFont;
					this.Rows[0, this.RowCount-1].Locked = true;
				}
			}

			if (refresh) {
				this.ClearRange(0, 0, this.RowCount, this.ColumnCount, false);
			}

			// The transaction wraps every GetValue call and is committed in finally even if a read
			// throws, together with resuming the layout.
			this._Layer.StartTransaction(null);
			try {
				for (int i = 0, ic = this._Objects.Count; i < ic; i++) {
					// With resize set, widths are fitted once the loop passes index 100, measuring
					// whatever cells have been filled by then.
					if (i > 100 && !resized) {
						if (resize) {
							this.InitializeColumnWidths();
							resized = true;
						}
					}
					if (i >= first && i <= last	) {
						if (this._Layer != null) {
							// GetObjectIndex maps the stored key to the layer's row index; the row
							// colour below is reset even for rows already displayed.
							if (!this._Objects[i].Displayed) {
								int idx = this._Layer.GetObjectIndex(this._Objects[i].Key);
								for (int j = 0; j < this.ColumnCount; j++) {
									this.Cells[i, j].Value = this._Layer.GetValue(idx, this._Columns[j].Index);
								}
								this._Objects[i].Displayed = true;
							}
							if (this._Objects[i].Selected) {
								this.Rows[i].BackColor = Color.Beige;
							} else {
								this.Rows[i].BackColor = Color.White;
							}
						}
					}
				}
			} finally {
				this._Layer.CommitTransaction();
				if (this._Spread != null) {
					this._Spread.ResumeLayout();
				}
			}
			// Fits widths at the end when the mid-loop fit did not run (lists of 101 rows or
			// fewer), or, when all is set, again over the fully filled sheet.
			if (resized == false || all) {
				if (resize || all) {
					this.InitializeColumnWidths();
				}
			}
		}

		/// <summary>
		/// Gets current column widths
		/// </summary>
		/// <returns></returns>
		public float[] GetColumnWidths() {
			float[] res = new float[this.Columns.Count];
			for (int i = 0; i < res.Length; i++) {
				res[i] = this.Columns[i].Width;
			}
			return res;
		}

		/// <summary>
		/// 
		/// </summary>
		private void InitializeColumnWidths() {
			float width = 0f;
			for (int i = 0; i < this.ColumnCount; i++) {
				try{
					this.Columns[i].Width = this.GetPreferredColumnWidth(i);
				} catch {
					// GetPrefferedColumnWidth throws an exception when no drawing context is available e.g. while printing or exporting.
					this.Columns[i].Width = 60;
				}
				width += this.Columns[i].Width;
			}
		}

		/// <summary>
		/// Sort.
		/// </summary>
		/// <param name="columnIndex"></param>
		internal void Sort(int columnIndex, bool toggleUpDown) {
			// A negative index, such as the initial -1, leaves both the order and the sheet
			// unchanged.
			if (columnIndex < 0) {
				return;
			}
			// A new column always starts ascending; the same column flips direction only when
			// toggleUpDown is set, so the ObjectKeys setter keeps the current direction.
			if (this._SortIndex != columnIndex) {
				this._SortUp = true;
			} else if(toggleUpDown) {
				this._SortUp = !this._SortUp;
			}
			this._SortIndex = columnIndex;
			this._Layer.StartTransaction(null);
			try {
				// Cached values belong to the previous sort column or key set, so they are cleared
				// before the comparer reads them again.
				foreach (DBLayerObject o in this._Objects) {
					o.ValueSet = false;
				}
				this._Objects.Sort(new DBColumnValueComparer(this._Layer, this._SortIndex, this._SortUp));
			} finally {
				this._Layer.CommitTransaction();
			}
			// Refresh is needed because each row now holds a different object, so previously
			// displayed cells are stale.
			this.FillWithData(true, false, false);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		internal void SwapColumns(int from, int to) {
			// Moves one display entry rather than exchanging two; e.g. with A,B,C, moving from 0
			// to 2 removes A to give B,C and then appends it, giving B,C,A.
			DisplayColumn temp = this._Columns[from];
			this._Columns.RemoveAt(from);
			if (to < this._Columns.Count) {
				this._Columns.Insert(to, temp);
			} else {
				this._Columns.Add(temp);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="firstRow"></param>
		/// <param name="rowCount"></param>
		/// <param name="shift"></param>
		/// <param name="control"></param>
		internal void SetSelection(int firstRow, int rowCount, bool shift, bool control) {
			// change selection
			for (int i = 0; i < this.RowCount; i++) {
				// Rows outside the range are cleared unless Shift or Ctrl is held. A single row
				// always toggles; a multi-row range toggles with Ctrl and is otherwise set, so
				// Shift extends the selection without dropping earlier picks.
				if (i < firstRow) {
					if (!shift && !control) {
						this._Objects[i].Selected = false;
					}
				} else if (i >= firstRow && i < firstRow + rowCount) {
					// E.g. clicking an already selected row alone deselects it, even without Ctrl.
					if (rowCount == 1) {
						this._Objects[i].Selected = !this._Objects[i].Selected;
					} else {
						if (control) {
							this._Objects[i].Selected = !this._Objects[i].Selected;
						} else {
							this._Objects[i].Selected = true;
						}
					}
				} else if (i >= firstRow + rowCount) {
					if (!shift && !control) {
						this._Objects[i].Selected = false;
					}
				}
			}

			// reset selection layout
			this.SetSelection();
		}

		/// <summary>
		/// 
		/// </summary>
		private void SetSelection() {
			// Recolours every row, not only the loaded window, since a selection change can affect
			// rows outside it.
			for (int i = 0; i < this._Objects.Count; i++) {
				if (this._Objects[i].Selected) {
					this.Rows[i].BackColor = Color.Beige;
				} else {
					this.Rows[i].BackColor = Color.White;
				}
			}
		}

		internal void CacheForPrinting() {
			// Loads every row and fits widths so off-screen content is present for printing or
			// export.
			this.FillWithData(false, true, true);
		}
	}

	/// <summary>
	/// Helper.
	/// </summary>
	internal class DBLayerObject {
		/// <summary>
		/// Key identifies the object in the layer; ValueSet and Value cache its value in the
		/// current sort column; Displayed means its cells already hold values.
		/// </summary>
		public int		Key;
		public bool		Selected;
		public bool		ValueSet;
		public object	Value;
		public bool		Displayed;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="selected"></param>
		public DBLayerObject(int key, bool selected) {
			this.Key = key;
			this.Selected = selected;
			this.Displayed = false;
		}
	}

	/// <summary>
	/// Helper comparer for sorting column.
	/// </summary>
	internal class DBColumnValueComparer : IComparer<DBLayerObject> {
		private Layer	_Layer;
		private int		_ColumnIndex;
		private bool	_SortUp;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="layer"></param>
		/// <param name="columnIndex"></param>
		/// <param name="SortUp"></param>
		public DBColumnValueComparer(Layer layer, int columnIndex, bool SortUp) {
			this._Layer		= layer;
			this._ColumnIndex = columnIndex;
			this._SortUp = SortUp;
		}

		/// <summary>
		/// Comparer: compare the values of two objects.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public int Compare(DBLayerObject x, DBLayerObject y) {
			int result = 0;
			DBLayerObject objectX = x as DBLayerObject;
			DBLayerObject objectY = y as DBLayerObject;
			// Each object's value is read from the layer once per sort and cached on the object,
			// so sorting n items costs n layer reads rather than reads on every comparison.
			if (!objectX.ValueSet) {
				objectX.Value = this._Layer.GetValue(this._Layer.GetObjectIndex(objectX.Key), _ColumnIndex);
				objectX.ValueSet = true;
			}
			if (!objectY.ValueSet) {
				objectY.Value = this._Layer.GetValue(this._Layer.GetObjectIndex(objectY.Key), _ColumnIndex);
				objectY.ValueSet = true;
			}
			object valueX = objectX.Value;
			object valueY = objectY.Value;

			// The column type picks the comparison, and any type other than String or Float is
			// compared as int.
			if (this._Layer.Columns[this._ColumnIndex].Type == LayerColumnType.String) {
				string str_x = null;
				string str_y = null;
				// DBNull becomes a null string, which string.Compare orders before any other
				// string, so empty values come first ascending and last descending.
				if (!(valueX is System.DBNull)) {
					str_x = (string)valueX;
				}
				if (!(valueY is System.DBNull)) {
					str_y = (string)valueY;
				}
				result = string.Compare(str_x, str_y);
				if (!this._SortUp) {
					return result * -1;
				}
				return result;
			}
			if (this._Layer.Columns[this._ColumnIndex].Type == LayerColumnType.Float) {
				// DBNull maps to Double.MinValue, so ascending sorts put empty values first; a
				// stored Double.MinValue ties with them.
				double dbl_x = Double.MinValue;
				double dbl_y = Double.MinValue;
				if (!(valueX is System.DBNull)) {
					dbl_x = (double)valueX;
				}
				if (!(valueY is System.DBNull)) {
					dbl_y = (double)valueY;
				}
				if (dbl_x == dbl_y) {
					result = 0;
				} else {
					result = (dbl_x < dbl_y  ? - 1 : 1);
				}
				if (!this._SortUp) {
					return result * -1;
				}
				return result;
			}
			// integer
			int int_x = Int32.MinValue;
			// As with floats, DBNull becomes Int32.MinValue and so sorts with the lowest values.
			int int_y = Int32.MinValue;
			if (!(valueX is System.DBNull)) {
				int_x = (int)valueX;
			}
			if (!(valueY is System.DBNull)) {
				int_y = (int)valueY;
			}
			if (int_x == int_y) {
				result = 0;
			} else {
				result = (int_x < int_y ? - 1 : 1);
			}
			if (!this._SortUp) {
				return result * -1;
			}
			return result;
		}
	}
}
