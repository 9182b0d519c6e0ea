/*
 * A resizable tool window that shows, for each non-text column of a layer, its minimum, maximum,
 * average and sum in a four-column spreadsheet grid. The constructor builds the grid, fits the
 * column widths and puts localized captions in place of the designer's header texts. Init then
 * rebuilds the rows from a layer, gives each row the number format of its column, sets the window
 * title and fits the widths again. fpSpread1_Resize recomputes the widths whenever the grid
 * changes size, taking off the vertical scrollbar width only when the rows are taller than the
 * window. Escape closes the window.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.Misc;
using Infragistics.Win;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

namespace SymeLor.GeoMarketing.Gui
{
	internal class frmStatistics : Form
	{
		private System.ComponentModel.IContainer components = null;

		private FarPoint.Win.Spread.FpSpread fpSpread1;
		private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;

		/// <summary>
		/// InitializeComponent must run first, because it creates fpSpread1 and its sheet, which
		/// the later steps use.
		/// </summary>
		public frmStatistics()
		{
			//
			// Required designer variables.
			// 
			InitializeComponent();

			//Es wird die aktuelle größe der Tabelle ermittelt
			fpSpread1_Resize(this, null);

			//Die Höhe des Spaltenkopf

            fpSpread1_Sheet1.ColumnHeader.Rows[0].Height = 40;

			InitStrings();
		}

		private void InitStrings()
		{
            fpSpread1_Sheet1.ColumnHeader.Cells.Get((int)(0), (int)(0)).Value = GuiManager.StringTable.Get("frmStatisticsMinimum");
            fpSpread1_Sheet1.ColumnHeader.Cells.Get((int)(0), (int)(1)).Value = GuiManager.StringTable.Get("frmStatisticsMaximum");
            fpSpread1_Sheet1.ColumnHeader.Cells.Get((int)(0), (int)(2)).Value = GuiManager.StringTable.Get("frmStatisticsAverage");
            fpSpread1_Sheet1.ColumnHeader.Cells.Get((int)(0), (int)(3)).Value = GuiManager.StringTable.Get("frmStatisticsSum");
            // This range overload covers header cells (0,0) to (0,3), so one assignment
            // right-aligns all four captions.
            fpSpread1_Sheet1.ColumnHeader.Cells.Get((int)(0), (int)(0), (int)(0), (int)(3)).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Right;
            fpSpread1_Sheet1.Columns.Get((int)(0)).Label = GuiManager.StringTable.Get("frmStatisticsMinimum");
            fpSpread1_Sheet1.Columns.Get((int)(1)).Label = GuiManager.StringTable.Get("frmStatisticsMaximum");
            fpSpread1_Sheet1.Columns.Get((int)(2)).Label = GuiManager.StringTable.Get("frmStatisticsAverage");
            fpSpread1_Sheet1.Columns.Get((int)(3)).Label = GuiManager.StringTable.Get("frmStatisticsSum");
		}

		public void Init(Layer layer)
		{
            // Setting the row count to zero removes the designer's five placeholder rows and any
            // rows from an earlier call, so Init can be called again with another layer.
            fpSpread1_Sheet1.RowCount = 0;

			int idx;
			NumberCellType ncCellType;
            
			for(idx = 0; idx < layer.Columns.Count; idx++)
			{
				//Leere Statistiken für nicht-numerische Spalten auslassen
				if(layer.Columns[idx].Type != LayerColumnType.Text)
				{
                    fpSpread1_Sheet1.RowCount++;
                    // The row header reads "Name (code)", with the code built by
                    // Tools.ColumnIndexToCode from the layer column's own Index.
                    fpSpread1_Sheet1.RowHeader.Cells[fpSpread1_Sheet1.RowCount - 1, 0].Value = layer.Columns[idx].Name + " (" + Tools.ColumnIndexToCode(layer.Columns[idx].Index) + ")";
                    fpSpread1_Sheet1.RowHeader.Cells[fpSpread1_Sheet1.RowCount - 1, 0].HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Left;

					//Es werden die Einstellungen angewandt die der Benutzer definiert hat
					ncCellType = new NumberCellType();
					// The number cell type is set on the whole row, so all four values of a column
					// share that column's decimal places and separator setting.
					ncCellType.DecimalPlaces = layer.Columns[idx].DecimalPlaces;
					ncCellType.ShowSeparator = layer.Columns[idx].ShowSeparator;
                    fpSpread1_Sheet1.Rows[fpSpread1_Sheet1.RowCount - 1].CellType = ncCellType;

                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 0].Value = layer.Columns[idx].Minimum;
                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 1].Value = layer.Columns[idx].Maximum;
                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 2].Value = layer.Columns[idx].Average;
                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 3].Value = layer.Columns[idx].Sum;
				}
			}

			// The object count is formatted with "N0", so 12345 becomes "12,345" under an English
			// culture, with no decimals.
			Text = GuiManager.StringTable.Get("LayerStatistic_WindowTitle", layer.Name, layer.ObjectCount.ToString("N0"));

			//Die Tabelle wird angepasst (soll nicht scrollbar sein)
			fpSpread1_Resize(this, null);
			
		}

		/// <summary>
		/// Example with a grid width of 500, no scrollbar and a 3D border width of 2: width = 496
		/// and wid = 99. The row header and stat columns 0 to 2 each get 99, and column 3 gets 496
		/// - 396 = 100, taking the remainder of the integer division.
		/// </summary>
		private void fpSpread1_Resize(object sender, EventArgs e)
		{
			//Die Tabelle wird an die Größe des Forms angepasst

			int scrollWidth = GetScrollWidth();

			int width = fpSpread1.Width - scrollWidth - 2 * SystemInformation.Border3DSize.Width;

			//Die einzelnen Spalten bekommen die gleich Größe
			int wid = width / 5;

			//Die Statistik spalten werden gleich groß gestetzt
            fpSpread1_Sheet1.RowHeader.Columns[0].Width = wid;
			// Only the first three stat columns get wid here; the last one is sized below from
			// what is left.
			for(int x = 0; x < 3; x++)
			{
                fpSpread1_Sheet1.Columns[x].Width = wid;
			}

            fpSpread1_Sheet1.Columns[3].Width = (width - 4 * wid);
		}

		/// <summary>
		/// Adds the header row height and every data row height, then compares the sum with the
		/// form's client height. When the rows are taller, it returns the grid's scrollbar width,
		/// and a value of -1 falls back to the system scrollbar width. Otherwise it returns 0.
		/// </summary>
		private int GetScrollWidth()
		{
			int height = ClientSize.Height;
            float rowsHeight = fpSpread1_Sheet1.ColumnHeader.Rows[0].Height;
            for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
			{
                rowsHeight += fpSpread1_Sheet1.Rows[i].Height;
			}
			if(height < rowsHeight) {
				int scrollWid = fpSpread1.VerticalScrollBarWidth;
				if(scrollWid == -1) { 
					scrollWid = SystemInformation.VerticalScrollBarWidth;
				}
				return scrollWid;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// The key is handled on the grid because the grid holds the focus inside this window.
		/// </summary>
		private void fpSpread1_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			if(e.KeyCode == Keys.Escape)
			{
				this.Close();
			}
		}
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmStatistics));
			FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
			this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
			this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
			this.SuspendLayout();
			// 
			// fpSpread1
			// 
			this.fpSpread1.About = "2.0.7.0";
			resources.ApplyResources(this.fpSpread1, "fpSpread1");
			this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
			this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
			this.fpSpread1.Name = "fpSpread1";
			this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
			this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
			this.fpSpread1_Sheet1});
			tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
			tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
			this.fpSpread1.TextTipAppearance = tipAppearance1;
			this.fpSpread1.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
			this.fpSpread1.Resize += new System.EventHandler(this.fpSpread1_Resize);
			this.fpSpread1.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.fpSpread1_PreviewKeyDown);
			// 
			// fpSpread1_Sheet1
			// 
			this.fpSpread1_Sheet1.Reset();
			this.fpSpread1_Sheet1.SheetName = "Sheet1";
			// Formulas and custom names must be loaded with R1C1 reference style
			this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
			this.fpSpread1_Sheet1.ColumnCount = 4;
			this.fpSpread1_Sheet1.RowCount = 5;
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = "Minimum";
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = "Maximum";
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = "Durchschnitt";
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 3).Value = "Summe";
			this.fpSpread1_Sheet1.Columns.Get(0).Label = "Minimum";
			this.fpSpread1_Sheet1.Columns.Get(0).Resizable = false;
			this.fpSpread1_Sheet1.Columns.Get(0).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
			this.fpSpread1_Sheet1.Columns.Get(0).Width = 88F;
			this.fpSpread1_Sheet1.Columns.Get(1).Label = "Maximum";
			this.fpSpread1_Sheet1.Columns.Get(1).Resizable = false;
			this.fpSpread1_Sheet1.Columns.Get(1).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
			this.fpSpread1_Sheet1.Columns.Get(1).Width = 88F;
			this.fpSpread1_Sheet1.Columns.Get(2).Label = "Durchschnitt";
			this.fpSpread1_Sheet1.Columns.Get(2).Resizable = false;
			this.fpSpread1_Sheet1.Columns.Get(2).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
			this.fpSpread1_Sheet1.Columns.Get(2).Width = 88F;
			this.fpSpread1_Sheet1.Columns.Get(3).Label = "Summe";
			this.fpSpread1_Sheet1.Columns.Get(3).Resizable = false;
			this.fpSpread1_Sheet1.Columns.Get(3).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
			this.fpSpread1_Sheet1.Columns.Get(3).Width = 88F;
			this.fpSpread1_Sheet1.DefaultStyle.Locked = true;
			this.fpSpread1_Sheet1.DefaultStyle.Parent = "DataAreaDefault";
			this.fpSpread1_Sheet1.Rows.Default.Height = 40F;
			this.fpSpread1_Sheet1.Rows.Get(0).Height = 36F;
			this.fpSpread1_Sheet1.Rows.Get(1).Height = 36F;
			this.fpSpread1_Sheet1.Rows.Get(2).Height = 36F;
			this.fpSpread1_Sheet1.Rows.Get(3).Height = 36F;
			this.fpSpread1_Sheet1.Rows.Get(4).Height = 36F;
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
			// 
			// frmStatistics
			// 
            resources.ApplyResources(this, "$this");
			this.Controls.Add(this.fpSpread1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "frmStatistics";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
	}
}
