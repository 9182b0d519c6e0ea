using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace SymeLor.GeoMarketing.Gui
{
	internal class IB_LayerSelectionControl : System.Windows.Forms.UserControl
	{
		
		private FarPoint.Win.Spread.FpSpread fsStatistics;
		
		private FarPoint.Win.Spread.SheetView fsStatistics_Sheet1;
		
		private SelectedLayerObjectsViewer _LayerObjectBrowserControl;
		
		private PdfReportViewer _PdfReportViewer;
		
		private global::System.ComponentModel.Container components;
		
		private bool _StatisticsVisible = true;
		
		private IB_LayerSelection _LayerSelection;
		
		private InfoBrowserControl _infoBrowserControl;
		
		private bool _IsVisible = true;
		
		private LayerSelectionViewStyle _ViewStyle = LayerSelectionViewStyle.Table;
		
		private bool _ReportIsDirty = true;
		public delegate void SelectionChangedEventHandler(bool isAnySelected);
		public IB_LayerSelectionControl(InfoBrowserControl infoBrowserControl)
		{
			this.InitializeComponent();
			this._infoBrowserControl = infoBrowserControl;
			this._LayerObjectBrowserControl.Init(this._infoBrowserControl);
			base.Resize += new EventHandler(this.Handle_IB_LayerSelectionControl_Resize);
			this._LayerObjectBrowserControl.DataReloaded += new SelectedLayerObjectsViewer.DataReloadedHandler(this.layerObjectBrowserControl1_DataReloaded);
			this._LayerObjectBrowserControl.StructureChanged += new EventHandler(this.Handle_layerObjectBrowserControl1_StructureChanged);
			this._LayerObjectBrowserControl.ColumnDoubleClicked += new SelectedLayerObjectsViewer.ColumnDoubleClickedHandler(this.Handle_LayerObjectBrowserControl_ColumnDoubleClicked);
			this.InitStrings();
			GuiManager.RegioApplication.LayerDataChanged += new SymeLor.GeoMarketing.Api.LayerDataChangedHandler(this.RegioApplication_LayerDataChanged);
			GuiComponentAccessor.Instance.RegioApplication.SettingChanged += new SymeLor.GeoMarketing.Api.SettingChangedHandler(this.RegioApplication_SettingChanged);
		}
		
		public void SetVisible(bool visible)
		{
			this.SuspendLayout();
			this.Visible = visible;
			if (this._ViewStyle == LayerSelectionViewStyle.Table)
			{
				this._LayerObjectBrowserControl.Visible = visible;
				this.fsStatistics.Visible = visible;
			}
			else if (this._ViewStyle == LayerSelectionViewStyle.Report)
			{
				this._PdfReportViewer.Visible = visible;
			}
			this.ResumeLayout();
			this._IsVisible = visible;
		}
		
		public bool IsVisible
		{
			get
			{
				return this._IsVisible;
			}
		}
		
		public LayerSelectionViewStyle ViewStyle
		{
			get
			{
				return this._ViewStyle;
			}
			set
			{
				this._ViewStyle = value;
				if (this._ViewStyle == LayerSelectionViewStyle.Table)
				{
					this._PdfReportViewer.Visible = false;
					this._LayerObjectBrowserControl.Visible = true;
					this.fsStatistics.Visible = true;
				}
				else if (this._ViewStyle == LayerSelectionViewStyle.Report)
				{
					if (this._ReportIsDirty)
					{
						this.updateReport();
					}
					this._LayerObjectBrowserControl.Visible = false;
					this.fsStatistics.Visible = false;
					this._PdfReportViewer.Visible = true;
				}
			}
		}
		
		public IB_LayerSelection LayerSelection
		{
			get
			{
				return this._LayerSelection;
			}
		}
		
		public bool StatisticsVisible
		{
			get
			{
				return this._StatisticsVisible;
			}
			set
			{
				this._StatisticsVisible = value;
				if (this._StatisticsVisible)
				{
					float totalWidth = 0f;
					int scrollBarHeight = 0;
					for (int columnIndex = 0; columnIndex < this.fsStatistics_Sheet1.ColumnCount; columnIndex++)
					{
						totalWidth += this.fsStatistics_Sheet1.Columns[columnIndex].Width;
					}
					totalWidth += (float)(2 * SystemInformation.Border3DSize.Width);
					totalWidth += (float)this.fsStatistics_Sheet1.RowHeader.Columns[0].Width;
					if (totalWidth > (float)this.fsStatistics.Width)
					{
						scrollBarHeight = this.fsStatistics.VerticalScrollBarWidth;
						if (scrollBarHeight == -1)
						{
							scrollBarHeight = SystemInformation.VerticalScrollBarWidth;
						}
					}
					float rowsHeight = 0f;
					for (int rowIndex = 0; rowIndex < 4; rowIndex++)
					{
						rowsHeight += (float)this.fsStatistics_Sheet1.Rows[rowIndex].Height;
					}
					this.fsStatistics.Height = scrollBarHeight + 2 * SystemInformation.Border3DSize.Height + (int)Math.Ceiling((double)rowsHeight);
					this._LayerObjectBrowserControl.Height = this.Height - this.fsStatistics.Height;
					this._LayerObjectBrowserControl.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
					this.updateStatistics();
				}
				else
				{
					this.fsStatistics.Height = 0;
					this._LayerObjectBrowserControl.Height = this.Height;
					this._LayerObjectBrowserControl.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
				}
			}
		}
		
		public bool IsAnySelected
		{
			get
			{
				return this._LayerObjectBrowserControl.IsAnyLayerObjectSelected();
			}
		}
		
		public GeoMarketing.Api.Layer Layer
		{
			get
			{
				return this._LayerObjectBrowserControl.Layer;
			}
		}
		public event IB_LayerSelectionControl.SelectionChangedEventHandler SelectionChanged;
		
		public void Initialize(IB_LayerSelection ls, Collection<GeoMarketing.Api.Column> visibleColumns)
		{
			this._LayerSelection = ls;
			this.fsStatistics_Sheet1.ColumnCount = this._LayerSelection.Layer.Columns.Count;
			this._LayerObjectBrowserControl.AttachLayer(this._LayerSelection.Layer, visibleColumns);
			for (int columnIndex = 0; columnIndex < this._LayerSelection.Layer.Columns.Count; columnIndex++)
			{
				this.fsStatistics_Sheet1.Columns[columnIndex].Width = this._LayerObjectBrowserControl.Columns[columnIndex].Width;
				this.fsStatistics_Sheet1.Columns[columnIndex].Visible = this._LayerObjectBrowserControl.Columns[columnIndex].Visible;
			}
			this.fsStatistics_Sheet1.RowHeader.Columns[0].Width = 50f;
			float value = Math.Max(this.fsStatistics_Sheet1.RowHeader.Columns[0].Width, this._LayerObjectBrowserControl.RowHeaderWidth);
			this.fsStatistics_Sheet1.RowHeader.Columns[0].Width = value;
			this._LayerObjectBrowserControl.RowHeaderWidth = value;
		}
		
		public void Reset()
		{
			this._LayerObjectBrowserControl.DetachLayer();
		}
		
		public void UpdateVisibleColumns(Collection<GeoMarketing.Api.Column> visibleColumns)
		{
			this._LayerObjectBrowserControl.UpdateVisibleColumns(visibleColumns);
			this.updateReport();
		}
		
		public void UpdateTableStructure()
		{
			this._LayerObjectBrowserControl.UpdateTableStructure();
		}
		
		public int Count
		{
			get
			{
				return this._LayerObjectBrowserControl.ObjectCount;
			}
		}
		
		public void Copy()
		{
			this._LayerObjectBrowserControl.ClipboardCopy(-1);
		}
		
		public void Paste()
		{
			this._LayerObjectBrowserControl.ClipboardPaste(-1);
		}
		
		public void FillUp()
		{
			this._LayerObjectBrowserControl.FillUpSelectedRange();
		}
		
		public void RemoveSelectedObjects()
		{
			this._LayerObjectBrowserControl.RemoveSelectedObjects();
			this.updateStatistics();
			this.updateReport();
		}
		
		public void Sort(int columnIndex, bool up)
		{
			this._LayerObjectBrowserControl.Sort(columnIndex, up);
			this.updateReport();
		}
		
		public int[] SelectedObjectKeys
		{
			get
			{
				return this._LayerObjectBrowserControl.GetSelectedObjectKeys();
			}
		}
		
		public int[] ObjectKeys
		{
			get
			{
				return this._LayerObjectBrowserControl.GetAllObjectKeys();
			}
		}
		
		public void Print()
		{
			if (!GuiManager.CheckPrinter())
			{
				return;
			}
			if (this.ViewStyle == LayerSelectionViewStyle.Report)
			{
				try
				{
					this._PdfReportViewer.Print(GuiComponentAccessor.Instance.RegioApplication.PrintDocument, true);
				}
				catch
				{
					GuiMessages.ShowError(GuiManager.StringTable.Get("Msg_ErrPrinterAccess"));
				}
			}
			else
			{
				PrintDialog printDialog = new PrintDialog();
				LayerObjectBrowserPrintDocument layerObjectBrowserPrintDocument = new LayerObjectBrowserPrintDocument(this._LayerObjectBrowserControl, GuiManager.RegioApplication.PrintDocument);
				layerObjectBrowserPrintDocument.Initialize(false);
				printDialog.Document = layerObjectBrowserPrintDocument;
				printDialog.AllowSomePages = false;
				printDialog.AllowSelection = false;
				if (printDialog.ShowDialog() == DialogResult.OK)
				{
					layerObjectBrowserPrintDocument.Initialize(false);
					try
					{
						layerObjectBrowserPrintDocument.Print();
						if (this._StatisticsVisible)
						{
							FarPoint.Win.Spread.PrintInfo printInfo = new FarPoint.Win.Spread.PrintInfo();
							printInfo.Orientation = (layerObjectBrowserPrintDocument.DefaultPageSettings.Landscape ? FarPoint.Win.Spread.PrintOrientation.Landscape : FarPoint.Win.Spread.PrintOrientation.Portrait);
							printInfo.PaperSize = layerObjectBrowserPrintDocument.DefaultPageSettings.PaperSize;
							printInfo.PaperSource = layerObjectBrowserPrintDocument.DefaultPageSettings.PaperSource;
							printInfo.Printer = layerObjectBrowserPrintDocument.DefaultPageSettings.PrinterSettings.PrinterName;
							this.fsStatistics_Sheet1.PrintInfo = printInfo;
							this.fsStatistics.PrintSheet(this.fsStatistics_Sheet1);
						}
					}
					catch
					{
						GuiMessages.ShowError(GuiManager.StringTable.Get("Msg_ErrPrinterAccess"));
					}
				}
				layerObjectBrowserPrintDocument.Dispose();
				printDialog.Dispose();
			}
		}
		
		public void AddObjects(int[] keys)
		{
			this._LayerObjectBrowserControl.AddObjects(keys);
			this.updateStatistics();
			this.updateReport();
		}
		
		public void SetObjects(int[] keys)
		{
			this._LayerObjectBrowserControl.RemoveAllObjects();
			this._LayerObjectBrowserControl.AddObjects(keys);
			this.updateStatistics();
			this.updateReport();
		}
		
		private void InitStrings()
		{
			this.fsStatistics_Sheet1.RowHeader.Cells.Get(0, 0).Text = GuiManager.StringTable.Get("InfoLayerControlSum");
			this.fsStatistics_Sheet1.RowHeader.Cells.Get(1, 0).Text = GuiManager.StringTable.Get("InfoLayerControlAvg");
			this.fsStatistics_Sheet1.RowHeader.Cells.Get(2, 0).Text = GuiManager.StringTable.Get("InfoLayerControlMin");
			this.fsStatistics_Sheet1.RowHeader.Cells.Get(3, 0).Text = GuiManager.StringTable.Get("InfoLayerControlMax");
		}

		private void updateStatistics()
		{
			if (!this._StatisticsVisible)
			{
				return;
			}
			int[] keys = this._LayerObjectBrowserControl.IsAnyLayerObjectSelected() ? this._LayerObjectBrowserControl.GetSelectedObjectKeys() : this._LayerObjectBrowserControl.GetAllObjectKeys();
			for (int columnIndex = 0; columnIndex < this._LayerObjectBrowserControl.Layer.Columns.Count; columnIndex++)
			{
				this.fsStatistics_Sheet1.Cells[0, columnIndex, 3, columnIndex].CellType = new FarPoint.Win.Spread.CellType.TextCellType();
				if (this._LayerObjectBrowserControl.Layer.Columns[columnIndex].Type == GeoMarketing.Api.LayerColumnType.Double)
				{
					this.fsStatistics_Sheet1.Cells[0, columnIndex, 3, columnIndex].HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Right;
					this.fsStatistics_Sheet1.Cells[0, columnIndex, 3, columnIndex].BackColor = this._LayerObjectBrowserControl.Layer.Columns[columnIndex].Backcolor;
					this.fsStatistics_Sheet1.Cells[0, columnIndex, 3, columnIndex].Font = this._LayerObjectBrowserControl.Layer.Columns[columnIndex].TableFont;
					decimal sum;
					decimal min;
					decimal max;
					int count = this._LayerObjectBrowserControl.Layer.CalcStatistics(columnIndex, keys, out sum, out min, out max);
					decimal average;
					if (count == 0)
					{
						average = 0m;
					}
					else
					{
						average = sum / count;
					}
					string format = "N" + this._LayerObjectBrowserControl.Layer.Columns[columnIndex].DecimalPlaces;
					this.fsStatistics_Sheet1.Cells[0, columnIndex].Value = sum.ToString(format);
					this.fsStatistics_Sheet1.Cells[1, columnIndex].Value = average.ToString(format);
					this.fsStatistics_Sheet1.Cells[2, columnIndex].Value = min.ToString(format);
					this.fsStatistics_Sheet1.Cells[3, columnIndex].Value = max.ToString(format);
				}
				else if (this._LayerObjectBrowserControl.Layer.Columns[columnIndex].Type == GeoMarketing.Api.LayerColumnType.Int)
				{
					this.fsStatistics_Sheet1.Cells[0, columnIndex, 3, columnIndex].HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Right;
					this.fsStatistics_Sheet1.Cells[0, columnIndex, 3, columnIndex].BackColor = this._LayerObjectBrowserControl.Layer.Columns[columnIndex].Backcolor;
					this.fsStatistics_Sheet1.Cells[0, columnIndex, 3, columnIndex].Font = this._LayerObjectBrowserControl.Layer.Columns[columnIndex].TableFont;
					decimal sum;
					decimal min;
					decimal max;
					int count = this._LayerObjectBrowserControl.Layer.CalcStatistics(columnIndex, keys, out sum, out min, out max);
					decimal average;
					if (count == 0)
					{
						average = 0m;
					}
					else
					{
						average = sum / count;
					}
					string format = "N0";
					this.fsStatistics_Sheet1.Cells[0, columnIndex].Value = sum.ToString(format);
					this.fsStatistics_Sheet1.Cells[1, columnIndex].Value = average.ToString(format);
					this.fsStatistics_Sheet1.Cells[2, columnIndex].Value = min.ToString(format);
					this.fsStatistics_Sheet1.Cells[3, columnIndex].Value = max.ToString(format);
				}
				else
				{
					this.fsStatistics_Sheet1.Cells[0, columnIndex, 3, columnIndex].BackColor = this._LayerObjectBrowserControl.Layer.Columns[columnIndex].Backcolor;
					this.fsStatistics_Sheet1.Cells[0, columnIndex, 3, columnIndex].Font = this._LayerObjectBrowserControl.Layer.Columns[columnIndex].TableFont;
					this.fsStatistics_Sheet1.Cells[0, columnIndex].Value = "";
					this.fsStatistics_Sheet1.Cells[1, columnIndex].Value = "";
					this.fsStatistics_Sheet1.Cells[2, columnIndex].Value = "";
					this.fsStatistics_Sheet1.Cells[3, columnIndex].Value = "";
				}
				this.fsStatistics_Sheet1.Cells[0, columnIndex, 3, columnIndex].Locked = true;
				for (int viewerColumnIndex = 0; viewerColumnIndex < this._LayerObjectBrowserControl.Columns.Count; viewerColumnIndex++)
				{
					this.fsStatistics_Sheet1.Columns[viewerColumnIndex].Width = this._LayerObjectBrowserControl.Columns[viewerColumnIndex].Width;
					this.fsStatistics_Sheet1.Columns[viewerColumnIndex].Visible = this._LayerObjectBrowserControl.Columns[viewerColumnIndex].Visible;
				}
			}
		}
		
		private void updateReport()
		{
			if (this._ViewStyle == LayerSelectionViewStyle.Report)
			{
				this._PdfReportViewer.UpdateReport(this.Layer, this._LayerObjectBrowserControl.VisibleColumns, this.ObjectKeys, this._StatisticsVisible);
				this._ReportIsDirty = false;
			}
			else
			{
				this._ReportIsDirty = true;
			}
		}

		internal void ColumnVisibilityChanged(GeoMarketing.Api.Column column, bool visible)
		{
			this._LayerObjectBrowserControl.ColumnVisibilityChanged(column, visible);
			this.fsStatistics_Sheet1.Columns[column.Index].Visible = visible;
			this.updateReport();
		}
		
		private void fsJustAText_ColumnWidthChanged(object sender, FarPoint.Win.Spread.ColumnWidthChangedEventArgs e)
		{
			try
			{
				foreach (FarPoint.Win.Spread.ColumnWidthChangeExtents current in e.ColumnList)
				{
					for (int columnIndex = current.FirstColumn; columnIndex <= current.LastColumn; columnIndex++)
					{
						this.fsStatistics_Sheet1.Columns[columnIndex].Width = this._LayerObjectBrowserControl.Columns[columnIndex].Width;
					}
				}
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}
		
		private void fsStatistics_LeftChange(object sender, FarPoint.Win.Spread.LeftChangeEventArgs e)
		{
			try
			{
				this._LayerObjectBrowserControl.SetViewportLeftColumn(0, e.NewLeft);
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}
		
		private void fsJustAText_LeftChange(object sender, FarPoint.Win.Spread.LeftChangeEventArgs e)
		{
			try
			{
				this.fsStatistics.SetViewportLeftColumn(0, e.NewLeft);
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}
		
		private void Handle_IB_LayerSelectionControl_Resize(object sender, EventArgs e)
		{
			try
			{
				this.RecalcLayout();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex, true);
			}
		}

		private void RecalcLayout()
		{
			try
			{
				if (this._StatisticsVisible)
				{
					float totalWidth = 0f;
					int scrollBarHeight = 0;
					for (int columnIndex = 0; columnIndex < this.fsStatistics_Sheet1.ColumnCount; columnIndex++)
					{
						totalWidth += this.fsStatistics_Sheet1.Columns[columnIndex].Width;
					}
					totalWidth += (float)(2 * SystemInformation.Border3DSize.Width);
					totalWidth += (float)this.fsStatistics_Sheet1.RowHeader.Columns[0].Width;
					if (totalWidth > (float)this.fsStatistics.Width)
					{
						scrollBarHeight = this.fsStatistics.VerticalScrollBarWidth;
						if (scrollBarHeight == -1)
						{
							scrollBarHeight = SystemInformation.VerticalScrollBarWidth;
						}
					}
					float rowsHeight = 0f;
					for (int rowIndex = 0; rowIndex < 4; rowIndex++)
					{
						rowsHeight += (float)this.fsStatistics_Sheet1.Rows[rowIndex].Height;
					}

					this.fsStatistics.Height = scrollBarHeight + 2 * SystemInformation.Border3DSize.Height + (int)Math.Ceiling((double)rowsHeight);
					this._LayerObjectBrowserControl.Size = new Size(this.Width, this.Height - this.fsStatistics.Height);
				}
				else
				{
					this.fsStatistics.Height = 0;
					this._LayerObjectBrowserControl.Size = new Size(this.Width, this.Height);
				}
				this._PdfReportViewer.Location = new Point(0, 0);
				this._PdfReportViewer.Size = new Size(this.Width, this.Height);
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}
		
		private void Handle_layerObjectBrowserControl1_SelectionChanged()
		{
			try
			{
				this.updateStatistics();
				if (this.SelectionChanged != null)
				{
					this.SelectionChanged(this._LayerObjectBrowserControl.IsAnyLayerObjectSelected());
				}
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}
		
		private void Handle_layerObjectBrowserControl1_StructureChanged(object sender, EventArgs e)
		{
			try
			{
				this.fsStatistics_Sheet1.ColumnCount = this._LayerObjectBrowserControl.Layer.Columns.Count;
				for (int columnIndex = 0; columnIndex < this._LayerObjectBrowserControl.Layer.Columns.Count; columnIndex++)
				{
					this.fsStatistics_Sheet1.Columns[columnIndex].Width = this._LayerObjectBrowserControl.Columns[columnIndex].Width;
					this.fsStatistics_Sheet1.Columns[columnIndex].Visible = this._LayerObjectBrowserControl.Columns[columnIndex].Visible;
				}
				this.updateStatistics();
				this.updateReport();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex, true);
			}
		}
		
		private void Handle_LayerObjectBrowserControl_ColumnDoubleClicked(int columnIndex, bool sortUp)
		{
			try
			{
				this.Sort(columnIndex, sortUp);
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex, true);
			}
		}
		
		private void RegioApplication_LayerDataChanged(GeoMarketing.Api.Layer layer, int startRow, int endRow)
		{
			try
			{
				if (this._LayerObjectBrowserControl.Layer == null)
				{
					return;
				}
				if (layer.Key == this._LayerObjectBrowserControl.Layer.Key)
				{
					this.updateStatistics();
					this.updateReport();
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex, true);
			}
		}
		
		private void RegioApplication_SettingChanged(GeoMarketing.Api.Settings.SettingType st, object OldValue, object NewValue)
		{
			if (st == GeoMarketing.Api.Settings.SettingType.DecimalPlacesColor)
			{
				this.updateReport();
			}
		}
		
		private void layerObjectBrowserControl1_DataReloaded()
		{
			try
			{
				float value = Math.Max(this.fsStatistics_Sheet1.RowHeader.Columns[0].Width, this._LayerObjectBrowserControl.RowHeaderWidth);
				this.fsStatistics_Sheet1.RowHeader.Columns[0].Width = value;
				this._LayerObjectBrowserControl.RowHeaderWidth = value;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex, true);
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				GuiManager.RegioApplication.LayerDataChanged -= new SymeLor.GeoMarketing.Api.LayerDataChangedHandler(this.RegioApplication_LayerDataChanged);
				GuiComponentAccessor.Instance.RegioApplication.SettingChanged -= new SymeLor.GeoMarketing.Api.SettingChangedHandler(this.RegioApplication_SettingChanged);
			}
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IB_LayerSelectionControl));
            FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
            this.fsStatistics = new FarPoint.Win.Spread.FpSpread();
            this.fsStatistics_Sheet1 = new FarPoint.Win.Spread.SheetView();
            this._LayerObjectBrowserControl = new SymeLor.GeoMarketing.Gui.SelectedLayerObjectsViewer();
            this._PdfReportViewer = new SymeLor.GeoMarketing.Gui.PdfReportViewer();
            ((System.ComponentModel.ISupportInitialize)(this.fsStatistics)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fsStatistics_Sheet1)).BeginInit();
            this.SuspendLayout();
            // fsStatistics
            this.fsStatistics.About = "2.0.7.0";
            this.fsStatistics.AccessibleDescription = GuiStrings.CreateCirclesFinishedStepTitle;
            this.fsStatistics.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            resources.ApplyResources(this.fsStatistics, "fsStatistics");
            this.fsStatistics.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
            this.fsStatistics.Name = "fsStatistics";
            this.fsStatistics.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fsStatistics.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fsStatistics_Sheet1});
            tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
            tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
            this.fsStatistics.TextTipAppearance = tipAppearance1;
            this.fsStatistics.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
            this.fsStatistics.LeftChange += new FarPoint.Win.Spread.LeftChangeEventHandler(this.fsStatistics_LeftChange);
            // fsStatistics_Sheet1
            this.fsStatistics_Sheet1.Reset();
            this.fsStatistics_Sheet1.SheetName = "Sheet1";
            // Formulas and custom names must be loaded with R1C1 reference style
            this.fsStatistics_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
            this.fsStatistics_Sheet1.ColumnCount = 5;
            this.fsStatistics_Sheet1.ColumnHeader.RowCount = 0;
            this.fsStatistics_Sheet1.RowCount = 4;
            this.fsStatistics_Sheet1.RestrictColumns = true;
            this.fsStatistics_Sheet1.RowHeader.Cells.Get(0, 0).Value = "Summe";
            this.fsStatistics_Sheet1.RowHeader.Cells.Get(1, 0).Value = "Mittel";
            this.fsStatistics_Sheet1.RowHeader.Cells.Get(2, 0).Value = "Min";
            this.fsStatistics_Sheet1.RowHeader.Cells.Get(3, 0).Value = "Max";
            this.fsStatistics_Sheet1.RowHeader.Columns.Get(0).Width = 41F;
            this.fsStatistics_Sheet1.Rows.Get(0).BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.fsStatistics_Sheet1.Rows.Get(0).Label = "Summe";
            this.fsStatistics_Sheet1.Rows.Get(1).BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.fsStatistics_Sheet1.Rows.Get(1).Label = "Mittel";
            this.fsStatistics_Sheet1.Rows.Get(2).BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.fsStatistics_Sheet1.Rows.Get(2).Label = "Min";
            this.fsStatistics_Sheet1.Rows.Get(3).BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.fsStatistics_Sheet1.Rows.Get(3).Label = "Max";
            this.fsStatistics_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
            // _LayerObjectBrowserControl
            resources.ApplyResources(this._LayerObjectBrowserControl, "_LayerObjectBrowserControl");
            this._LayerObjectBrowserControl.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
            this._LayerObjectBrowserControl.Name = "_LayerObjectBrowserControl";
            this._LayerObjectBrowserControl.RowHeaderWidth = 35F;
            this._LayerObjectBrowserControl.SelectionChanged += new SymeLor.GeoMarketing.Gui.SelectedLayerObjectsViewer.SelectionChangedHandler(this.Handle_layerObjectBrowserControl1_SelectionChanged);
            this._LayerObjectBrowserControl.ColumnWidthChanged += new FarPoint.Win.Spread.ColumnWidthChangedEventHandler(this.fsJustAText_ColumnWidthChanged);
            this._LayerObjectBrowserControl.LeftChanged += new FarPoint.Win.Spread.LeftChangeEventHandler(this.fsJustAText_LeftChange);
            // _PdfReportViewer
            resources.ApplyResources(this._PdfReportViewer, "_PdfReportViewer");
            this._PdfReportViewer.Name = "_PdfReportViewer";
            this._PdfReportViewer.PageNumber = 0;
            this._PdfReportViewer.PrintButtonVisible = false;
            this._PdfReportViewer.SaveButtonVisible = true;
            this._PdfReportViewer.ToolbarVisible = true;
            // IB_LayerSelectionControl
            this.Controls.Add(this._LayerObjectBrowserControl);
            this.Controls.Add(this._PdfReportViewer);
            this.Controls.Add(this.fsStatistics);
            this.Name = "IB_LayerSelectionControl";
            resources.ApplyResources(this, "$this");
            ((System.ComponentModel.ISupportInitialize)(this.fsStatistics)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fsStatistics_Sheet1)).EndInit();
            this.ResumeLayout(false);

		}
	}
}
