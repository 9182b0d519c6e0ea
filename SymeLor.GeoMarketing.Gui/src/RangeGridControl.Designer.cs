namespace SymeLor.GeoMarketing.Gui
{
	internal partial class RangeGridControl
	{
		private FarPoint.Win.Spread.FpSpread fpSpread1;
		private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
		private System.ComponentModel.IContainer components;
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ultraToolbarsManager1;
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _RangeGridControl_Toolbars_Dock_Area_Left;
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _RangeGridControl_Toolbars_Dock_Area_Right;
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _RangeGridControl_Toolbars_Dock_Area_Top;
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _RangeGridControl_Toolbars_Dock_Area_Bottom;
		private System.Windows.Forms.OpenFileDialog loadRangesDialog;
		private System.Windows.Forms.SaveFileDialog saveRangesDialog;
		private System.Windows.Forms.ToolTip toolTip1;

		/// <summary>
		/// Gibt die verwendeten Ressourcen frei
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
			FarPoint.Win.Spread.CellType.NumberCellType numberCellType1 = new FarPoint.Win.Spread.CellType.NumberCellType();
			FarPoint.Win.Spread.CellType.NumberCellType numberCellType2 = new FarPoint.Win.Spread.CellType.NumberCellType();
			FarPoint.Win.Spread.CellType.NumberCellType numberCellType3 = new FarPoint.Win.Spread.CellType.NumberCellType();
			FarPoint.Win.EmptyBorder emptyBorder1 = new FarPoint.Win.EmptyBorder();
			FarPoint.Win.Spread.CellType.NumberCellType numberCellType4 = new FarPoint.Win.Spread.CellType.NumberCellType();
			Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("LoadRanges");
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RangeGridControl));
			Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("SaveRanges");
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
			this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
			this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
			this._RangeGridControl_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._RangeGridControl_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._RangeGridControl_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._RangeGridControl_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this.loadRangesDialog = new System.Windows.Forms.OpenFileDialog();
			this.saveRangesDialog = new System.Windows.Forms.SaveFileDialog();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit();
			this.SuspendLayout();
			// 
			// fpSpread1
			// 
			this.fpSpread1.About = "2.0.7.0";
			this.fpSpread1.AccessibleDescription = "fpSpread1";
			this.fpSpread1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.AsNeeded;
			this.fpSpread1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.fpSpread1.EditModeReplace = true;
			this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
			this.fpSpread1.Location = new System.Drawing.Point(0, 0);
			this.fpSpread1.Name = "fpSpread1";
			this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.AsNeeded;
			this.fpSpread1.SelectionBlockOptions = FarPoint.Win.Spread.SelectionBlockOptions.Cells;
			this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpread1_Sheet1});
			this.fpSpread1.Size = new System.Drawing.Size(264, 200);
			this.fpSpread1.TabIndex = 0;
			tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
			tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
			this.fpSpread1.TextTipAppearance = tipAppearance1;
			this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Fixed;
			this.fpSpread1.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Always;
			this.fpSpread1.VerticalScrollBarWidth = 17;
			this.fpSpread1.EditModeOn += new System.EventHandler(this.fpSpread1_EditModeOn);
			this.fpSpread1.EditModeOff += new System.EventHandler(this.fpSpread1_EditModeOff);
			this.fpSpread1.TextTipFetch += new FarPoint.Win.Spread.TextTipFetchEventHandler(this.fpSpread1_TextTipFetch);
			this.fpSpread1.CellClick += new FarPoint.Win.Spread.CellClickEventHandler(this.fpSpread1_CellClick);
			this.fpSpread1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.fpSpread1_KeyDown);
			// 
			// fpSpread1_Sheet1
			// 
			this.fpSpread1_Sheet1.Reset();
			this.fpSpread1_Sheet1.SheetName = "Sheet1";
			this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
			this.fpSpread1_Sheet1.ColumnCount = 4;
			this.fpSpread1_Sheet1.RowCount = 5;
			this.fpSpread1_Sheet1.AlternatingRows.Get(0).BackColor = System.Drawing.Color.White;
			this.fpSpread1_Sheet1.AlternatingRows.Get(1).BackColor = System.Drawing.Color.White;
			numberCellType1.MaximumValue = 276447231D;
			numberCellType1.MinimumValue = -276447231D;
			this.fpSpread1_Sheet1.Columns.Get(0).CellType = numberCellType1;
			this.fpSpread1_Sheet1.Columns.Get(0).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Right;
			this.fpSpread1_Sheet1.Columns.Get(0).Locked = false;
			this.fpSpread1_Sheet1.Columns.Get(0).Resizable = false;
			this.fpSpread1_Sheet1.Columns.Get(0).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
			numberCellType2.MaximumValue = 276447231D;
			numberCellType2.MinimumValue = -276447231D;
			this.fpSpread1_Sheet1.Columns.Get(1).CellType = numberCellType2;
			this.fpSpread1_Sheet1.Columns.Get(1).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Right;
			this.fpSpread1_Sheet1.Columns.Get(1).Locked = false;
			this.fpSpread1_Sheet1.Columns.Get(1).Resizable = false;
			this.fpSpread1_Sheet1.Columns.Get(1).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
			numberCellType3.MaximumValue = 276447231D;
			numberCellType3.MinimumValue = -276447231D;
			this.fpSpread1_Sheet1.Columns.Get(2).CellType = numberCellType3;
			this.fpSpread1_Sheet1.Columns.Get(2).Locked = true;
			this.fpSpread1_Sheet1.Columns.Get(2).Resizable = false;
			this.fpSpread1_Sheet1.Columns.Get(3).Border = emptyBorder1;
			numberCellType4.DecimalPlaces = 0;
			numberCellType4.MaximumValue = 276447231D;
			numberCellType4.MinimumValue = -276447231D;
			this.fpSpread1_Sheet1.Columns.Get(3).CellType = numberCellType4;
			this.fpSpread1_Sheet1.Columns.Get(3).Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.fpSpread1_Sheet1.Columns.Get(3).ForeColor = System.Drawing.Color.Gray;
			this.fpSpread1_Sheet1.Columns.Get(3).Locked = true;
			this.fpSpread1_Sheet1.Columns.Get(3).Resizable = false;
			this.fpSpread1_Sheet1.Columns.Get(3).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
			this.fpSpread1_Sheet1.GrayAreaBackColor = System.Drawing.SystemColors.Window;
			this.fpSpread1_Sheet1.HorizontalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
			this.fpSpread1_Sheet1.RowHeader.Visible = false;
			this.fpSpread1_Sheet1.SelectionPolicy = FarPoint.Win.Spread.Model.SelectionPolicy.Single;
			this.fpSpread1_Sheet1.VerticalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
			this.fpSpread1_Sheet1.CellChanged += new FarPoint.Win.Spread.SheetViewEventHandler(this.fpSpread1_Sheet1_CellChanged);
			this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
			// 
			// ultraToolbarsManager1
			// 
			this.ultraToolbarsManager1.AlwaysShowMenusExpanded = Infragistics.Win.DefaultableBoolean.True;
			this.ultraToolbarsManager1.DesignerFlags = 1;
			this.ultraToolbarsManager1.DockWithinContainer = this;
			this.ultraToolbarsManager1.ShowFullMenusDelay = 500;
			this.ultraToolbarsManager1.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.OfficeXP;
			appearance1.Image = resources.GetObject("appearance1.Image");
			buttonTool1.SharedPropsInternal.AppearancesSmall.Appearance = appearance1;
			buttonTool1.SharedPropsInternal.Caption = "LoadRanges";
			appearance2.Image = resources.GetObject("appearance2.Image");
			buttonTool2.SharedPropsInternal.AppearancesSmall.Appearance = appearance2;
			buttonTool2.SharedPropsInternal.Caption = "SaveRanges";
			this.ultraToolbarsManager1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool1,
            buttonTool2});
			this.ultraToolbarsManager1.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.ultraToolbarsManager1_ToolClick);
			// 
			// _RangeGridControl_Toolbars_Dock_Area_Left
			// 
			this._RangeGridControl_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._RangeGridControl_Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(158)))), ((int)(((byte)(190)))), ((int)(((byte)(245)))));
			this._RangeGridControl_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
			this._RangeGridControl_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
			this._RangeGridControl_Toolbars_Dock_Area_Left.Location = new System.Drawing.Point(0, 0);
			this._RangeGridControl_Toolbars_Dock_Area_Left.Name = "_RangeGridControl_Toolbars_Dock_Area_Left";
			this._RangeGridControl_Toolbars_Dock_Area_Left.Size = new System.Drawing.Size(0, 200);
			this._RangeGridControl_Toolbars_Dock_Area_Left.ToolbarsManager = this.ultraToolbarsManager1;
			// 
			// _RangeGridControl_Toolbars_Dock_Area_Right
			// 
			this._RangeGridControl_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._RangeGridControl_Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(158)))), ((int)(((byte)(190)))), ((int)(((byte)(245)))));
			this._RangeGridControl_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
			this._RangeGridControl_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
			this._RangeGridControl_Toolbars_Dock_Area_Right.Location = new System.Drawing.Point(264, 0);
			this._RangeGridControl_Toolbars_Dock_Area_Right.Name = "_RangeGridControl_Toolbars_Dock_Area_Right";
			this._RangeGridControl_Toolbars_Dock_Area_Right.Size = new System.Drawing.Size(0, 200);
			this._RangeGridControl_Toolbars_Dock_Area_Right.ToolbarsManager = this.ultraToolbarsManager1;
			// 
			// _RangeGridControl_Toolbars_Dock_Area_Top
			// 
			this._RangeGridControl_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._RangeGridControl_Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(158)))), ((int)(((byte)(190)))), ((int)(((byte)(245)))));
			this._RangeGridControl_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
			this._RangeGridControl_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
			this._RangeGridControl_Toolbars_Dock_Area_Top.Location = new System.Drawing.Point(0, 0);
			this._RangeGridControl_Toolbars_Dock_Area_Top.Name = "_RangeGridControl_Toolbars_Dock_Area_Top";
			this._RangeGridControl_Toolbars_Dock_Area_Top.Size = new System.Drawing.Size(264, 0);
			this._RangeGridControl_Toolbars_Dock_Area_Top.ToolbarsManager = this.ultraToolbarsManager1;
			// 
			// _RangeGridControl_Toolbars_Dock_Area_Bottom
			// 
			this._RangeGridControl_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._RangeGridControl_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(158)))), ((int)(((byte)(190)))), ((int)(((byte)(245)))));
			this._RangeGridControl_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
			this._RangeGridControl_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
			this._RangeGridControl_Toolbars_Dock_Area_Bottom.Location = new System.Drawing.Point(0, 200);
			this._RangeGridControl_Toolbars_Dock_Area_Bottom.Name = "_RangeGridControl_Toolbars_Dock_Area_Bottom";
			this._RangeGridControl_Toolbars_Dock_Area_Bottom.Size = new System.Drawing.Size(264, 0);
			this._RangeGridControl_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.ultraToolbarsManager1;
			// 
			// loadRangesDialog
			// 
			this.loadRangesDialog.Filter = "Grenzeinstellungen (*.rgr) | *.rgr";
			this.loadRangesDialog.Title = "Grenzen laden";
			// 
			// saveRangesDialog
			// 
			this.saveRangesDialog.Filter = "Grenzeinstellungen (*.rgr) | *.rgr";
			this.saveRangesDialog.Title = "Grenzen speichern";
			// 
			// RangeGridControl
			// 
			this.Controls.Add(this.fpSpread1);
			this.Controls.Add(this._RangeGridControl_Toolbars_Dock_Area_Left);
			this.Controls.Add(this._RangeGridControl_Toolbars_Dock_Area_Right);
			this.Controls.Add(this._RangeGridControl_Toolbars_Dock_Area_Bottom);
			this.Controls.Add(this._RangeGridControl_Toolbars_Dock_Area_Top);
			this.Name = "RangeGridControl";
			this.Size = new System.Drawing.Size(264, 200);
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
