/*
 * Shows source columns in a two-column spread grid, with a type icon beside each column wrapper,
 * and lets the user pick some of them for adding. Assigning Columns subscribes to each wrapper's
 * ColumnMatched event, so the grid is rebuilt whenever a match changes. By default only unmatched
 * columns are listed. Double-clicking copies the selected rows into ColumnsToAdd and raises
 * ColumnsSelectedForAdd. Dragging with the left button past a small threshold starts a drag of the
 * selected wrappers, while the grid itself refuses drops.
 */
#region Using Directives

using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Api;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Infragistics.Win.UltraWinGrid;

#endregion

namespace SymeLor.GeoMarketing.Gui
{
	internal class MatchColumnControl : System.Windows.Forms.UserControl
	{
		#region event handling
		
		public event EventHandler ColumnsSelectedForAdd;

		#endregion

		#region class members

		private FarPoint.Win.Spread.FpSpread fpSpread1;
		private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
		private System.ComponentModel.IContainer components;
		private ImageList ilTypes;

		/// <summary>
		/// _Columns holds every wrapper, shown or not; _ColumnsToAdd is refilled on each double
		/// click and _ColumnsToDrag on each drag start.
		/// </summary>
		SourceColumnWrapper[] _Columns;
		SourceColumnWrapper[] _ColumnsToAdd;
		SourceColumnWrapper[] _ColumnsToDrag;
		private System.Windows.Forms.ToolTip toolTip1;

		/// <summary>
		/// Only insertColumns reads this flag, so changing it has no visible effect until Columns
		/// is assigned again or a wrapper raises ColumnMatched.
		/// </summary>
		bool _ShowAllCols = false;
		public bool ShowAllCols
		{
			get { return _ShowAllCols; }
			set { _ShowAllCols = value; }
		}

		/// <summary>
		/// False puts the sheet in ReadOnly mode, which stops row selection and with it the
		/// double-click add and the drag, since both read the current selections.
		/// </summary>
		public bool EnableSelect
		{
			get
			{
				return fpSpread1_Sheet1.OperationMode == OperationMode.ExtendedSelect;
			}
			set
			{
				if (value)
				{
					fpSpread1_Sheet1.OperationMode = OperationMode.ExtendedSelect;
				}
				else
				{
					fpSpread1_Sheet1.OperationMode = OperationMode.ReadOnly;
				}
			}
		}

		#endregion

		#region properties

		public SourceColumnWrapper[] Columns
		{
			get
			{
				return _Columns;
			}
			set
			{
				// The grid is cleared before the new array is checked, so assigning null leaves an
				// empty grid. Handlers on the old wrappers are removed so they stop triggering
				// rebuilds here.
				fpSpread1_Sheet1.ClearRange(0, 0, fpSpread1_Sheet1.Rows.Count, fpSpread1_Sheet1.Columns.Count, true);

				if (_Columns != null)
				{
					foreach (SourceColumnWrapper mi in _Columns)
					{
						mi.ColumnMatched -= new EventHandler(MatchColumnControl_ColumnMatched);
					}
				}

				_Columns = value;				
				if (_Columns != null)
				{
					foreach (SourceColumnWrapper mi in _Columns)
					{
						mi.ColumnMatched += new EventHandler(MatchColumnControl_ColumnMatched);
					}

					insertColumns();
				}
			}
		}

		public SourceColumnWrapper[] ColumnsToAdd
		{
			get
			{
				return _ColumnsToAdd;
			}
		}

		#endregion

		#region priv methods

		private void insertColumns()
		{
			// The row count is the full array length even when matched columns are skipped, so
			// unused rows stay empty at the bottom. For example, with 5 columns of which 2 are
			// matched, rows 0 to 2 are filled and rows 3 and 4 are blank. The row index advances
			// separately from colNo.
			fpSpread1_Sheet1.ClearRange(0, 0, fpSpread1_Sheet1.Rows.Count, fpSpread1_Sheet1.Columns.Count, true);
			fpSpread1_Sheet1.Rows.Count = _Columns.Length;

			int row = 0;
			for (int colNo = 0; colNo < _Columns.Length; colNo++)
			{
				if (!_Columns[colNo].Matched || _ShowAllCols)
				{
					fpSpread1_Sheet1.Cells[row, 1].Value = _Columns[colNo];
					switch (_Columns[colNo].ColumnType)
					{
						case LayerColumnType.Integer:
							// Image indexes 0, 1 and 2 follow the order of the ilTypes keys set in
							// InitializeComponent. Any other column type gets no icon.
							fpSpread1_Sheet1.Cells[row, 0].Value = ilTypes.Images[0]; //int
							break;
						case LayerColumnType.Double:
							fpSpread1_Sheet1.Cells[row, 0].Value = ilTypes.Images[1]; //double
							break;
						case LayerColumnType.String:
							fpSpread1_Sheet1.Cells[row, 0].Value = ilTypes.Images[2]; //string
							break;
						default:
							break;
					}
					row++;
				}
			}
		}

		#endregion

		#region constructor
		

		/// <summary>
		/// Set on MouseDown and compared in MouseMove to decide when a press becomes a drag.
		/// </summary>
		private Point oldPoint = new Point(0, 0);

        public MatchColumnControl()
		{
			InitializeComponent();

			Font f = new Font(GuiConstants.DefaultTableFont.Name, 8.25f);
			fpSpread1.Font = f;

			//define select column
			fpSpread1_Sheet1.Columns[0].BackColor = Color.White;
			// Column 0 holds Image values, which this renderer draws as icons.
			fpSpread1_Sheet1.Columns[0].Renderer = new ImageRenderer();

			fpSpread1.SetCursor(CursorType.Normal, Cursors.Default);

			// Replaces the designer's fixed header captions with texts from the string table.
			initStrings();
		}

		private void initStrings()
		{
			fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Text = GuiManager.StringTable.Get("Type");
			fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Text = GuiManager.StringTable.Get("ColumnName");
		}

		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#endregion

		#region public methods

        /// <summary>
        /// Reserves 16 pixels for the vertical scrollbar once the rows, at 20 pixels each plus a
        /// header, exceed the control height. For example, 10 rows give 220, which is more than a
        /// height of 200, so with a spread 150 wide column 1 becomes 150-26-4-16=104.
        /// </summary>
        public void init()
		{
			int delta = 0;
			if (((fpSpread1_Sheet1.Rows.Count+1) * 20) > this.Height) 
			{
				delta = 16;
			}
			fpSpread1_Sheet1.Columns[1].Width = this.fpSpread1.Width - fpSpread1_Sheet1.Columns[0].Width - 4 - delta;
		}

		public void init(ImportColumnMatching[] matching)
		{
			for (int colNo = 0; colNo < matching.Length; colNo++)
			{
			}
		}

		#endregion

		#region Spread-Events

		private void fpSpread1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				oldPoint = new Point(e.X, e.Y);
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		#endregion
		
		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof( MatchColumnControl ));
            this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
            this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
            this.ilTypes = new System.Windows.Forms.ImageList(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
            this.SuspendLayout();
            // 
            // fpSpread1
            // 
            this.fpSpread1.AllowDrop = true;
            this.fpSpread1.BackColor = System.Drawing.Color.White;
            this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
            this.fpSpread1.Location = new System.Drawing.Point(0, 0);
            this.fpSpread1.Name = "fpSpread1";
            this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.SelectionBlockOptions = FarPoint.Win.Spread.SelectionBlockOptions.Rows;
            this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpread1_Sheet1});
            this.fpSpread1.Size = new System.Drawing.Size(150, 150);
            this.fpSpread1.TabIndex = 2;
            tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
            tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
            this.fpSpread1.TextTipAppearance = tipAppearance1;
            this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Floating;
            this.fpSpread1.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Always;
            this.fpSpread1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.fpSpread1_MouseDown);
            this.fpSpread1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.fpSpread1_MouseMove);
            this.fpSpread1.CellDoubleClick += new FarPoint.Win.Spread.CellClickEventHandler(this.fpSpread1_CellDoubleClick);
            this.fpSpread1.DragOver += new System.Windows.Forms.DragEventHandler(this.fpSpread1_DragOver);
            this.fpSpread1.TextTipFetch += new FarPoint.Win.Spread.TextTipFetchEventHandler(this.fpSpread1_TextTipFetch);
            // 
            // fpSpread1_Sheet1
            // 
            this.fpSpread1_Sheet1.Reset();
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
            this.fpSpread1_Sheet1.ColumnCount = 2;
            this.fpSpread1_Sheet1.RowCount = 5;
            this.fpSpread1_Sheet1.RowHeader.ColumnCount = 0;
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = "Typ";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = "Spaltentitel";
            this.fpSpread1_Sheet1.Columns.Get(0).Label = "Typ";
            this.fpSpread1_Sheet1.Columns.Get(0).Locked = true;
            this.fpSpread1_Sheet1.Columns.Get(0).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(0).Width = 26F;
            this.fpSpread1_Sheet1.Columns.Get(1).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Left;
            this.fpSpread1_Sheet1.Columns.Get(1).Label = "Spaltentitel";
            this.fpSpread1_Sheet1.Columns.Get(1).Locked = true;
            this.fpSpread1_Sheet1.Columns.Get(1).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(1).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
            this.fpSpread1_Sheet1.Columns.Get(1).Width = 80F;
            this.fpSpread1_Sheet1.OperationMode = FarPoint.Win.Spread.OperationMode.ExtendedSelect;
            this.fpSpread1_Sheet1.SelectionBackColor = System.Drawing.SystemColors.HighlightText;
            this.fpSpread1_Sheet1.SelectionForeColor = System.Drawing.SystemColors.Highlight;
            this.fpSpread1_Sheet1.SelectionPolicy = FarPoint.Win.Spread.Model.SelectionPolicy.MultiRange;
            this.fpSpread1_Sheet1.SelectionUnit = FarPoint.Win.Spread.Model.SelectionUnit.Row;
            this.fpSpread1_Sheet1.SheetName = "Sheet1";
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
            // 
            // ilTypes
            // 
            this.ilTypes.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilTypes.ImageStream")));
            this.ilTypes.TransparentColor = System.Drawing.Color.Transparent;
            this.ilTypes.Images.SetKeyName(0, "import_ganzzahl.png");
            this.ilTypes.Images.SetKeyName(1, "import_dezimalzahl.png");
            this.ilTypes.Images.SetKeyName(2, "import_text.png");
            // 
            // MatchColumnControl
            // 
            this.Controls.Add(this.fpSpread1);
            this.Name = "MatchColumnControl";
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Any wrapper changing its match state rebuilds the whole list, so newly matched columns
		/// drop out of view.
		/// </summary>
		private void MatchColumnControl_ColumnMatched(object sender, EventArgs e)
		{
			try
			{
				insertColumns();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void fpSpread1_CellDoubleClick(object sender, FarPoint.Win.Spread.CellClickEventArgs e)
		{
			try
			{
				ArrayList columnList = new ArrayList();
				// Blank trailing rows fail the type check and are skipped, so only real wrappers
				// are collected.
				foreach (FarPoint.Win.Spread.Model.CellRange range in fpSpread1_Sheet1.GetSelections())
				{
					for (int row = range.Row; row < range.Row + range.RowCount; row++)
					{
						if (fpSpread1_Sheet1.Cells[row, 1].Value is SourceColumnWrapper)
						{
							columnList.Add((SourceColumnWrapper)fpSpread1_Sheet1.Cells[row, 1].Value);
						}
					}
				}

				_ColumnsToAdd = (SourceColumnWrapper[])columnList.ToArray(typeof(SourceColumnWrapper));
				// The event is raised with null arguments, so subscribers must read ColumnsToAdd
				// instead.
				if (_ColumnsToAdd != null && _ColumnsToAdd.Length > 0 && ColumnsSelectedForAdd != null)
				{
					ColumnsSelectedForAdd(this, null);
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void fpSpread1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				// A drag starts only when the pointer moves more than 5 pixels on either axis.
				// From a press at (10,10), moving to (16,10) starts a drag, while (15,10) does
				// not.
				if (e.Button == MouseButtons.Left)
				{
					//if mouse has moved at least 5 pixel
					if (System.Math.Abs(e.X-oldPoint.X) > 5 ||
						System.Math.Abs(e.Y-oldPoint.Y) > 5)
					{
						//get selected columns
						ArrayList columnList = new ArrayList();
						foreach (FarPoint.Win.Spread.Model.CellRange range in fpSpread1_Sheet1.GetSelections())
						{
							for (int row = range.Row; row < range.Row + range.RowCount; row++)
							{
								if (fpSpread1_Sheet1.Cells[row, 1].Value is SourceColumnWrapper)
								{
									columnList.Add((SourceColumnWrapper)fpSpread1_Sheet1.Cells[row, 1].Value);
								}
							}
						}

						_ColumnsToDrag = (SourceColumnWrapper[])columnList.ToArray(typeof(SourceColumnWrapper));
						// DoDragDrop returns only when the drag ends. The selection is cleared
						// afterwards even when no wrapper was selected.
						if (_ColumnsToDrag != null && _ColumnsToDrag.Length > 0)
						{
							//start dragdrop
							fpSpread1.DoDragDrop(_ColumnsToDrag, DragDropEffects.Move);
						}
						fpSpread1_Sheet1.ClearSelection();
					}
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void fpSpread1_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			try
			{
				// Always refusing the drop means nothing can be dropped here, including this
				// control's own drag.
				e.Effect = DragDropEffects.None;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void fpSpread1_TextTipFetch(object sender, FarPoint.Win.Spread.TextTipFetchEventArgs e)
		{
			try
			{
				// Tips are given only for the icon column on rows holding a wrapper. Other column
				// types leave the tip text unchanged.
				if (e.Column == 0 && fpSpread1_Sheet1.Cells[e.Row, 1].Value is SourceColumnWrapper)
				{
					if (((SourceColumnWrapper)fpSpread1_Sheet1.Cells[e.Row, 1].Value).ColumnType == LayerColumnType.Integer)
					{
						e.TipText = GuiManager.StringTable.Get("ImportTTInteger");
					}
					else if (((SourceColumnWrapper)fpSpread1_Sheet1.Cells[e.Row, 1].Value).ColumnType == LayerColumnType.Double)
					{
						e.TipText = GuiManager.StringTable.Get("ImportTTFloat");
					}
					else if (((SourceColumnWrapper)fpSpread1_Sheet1.Cells[e.Row, 1].Value).ColumnType == LayerColumnType.String)
					{
						e.TipText = GuiManager.StringTable.Get("ImportTTString");
					}
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
	}
}
