/*
 * Lets the user choose which layouts to print and in which orientation. The constructor copies the
 * given layouts, sorts them by name and fills one grid row per layout with a check box, the name,
 * the first page's size and a portrait or landscape choice. Each layout's resource is loaded only
 * while its row is filled and is closed again right after. A master check box sets or clears every
 * row, and clicking a single row's box switches the master to indeterminate. On OK the checked
 * rows become the parallel Keys and PrintAsPortrait arrays, which callers read after the dialog
 * closes.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using Infragistics.Win.Misc;
using Infragistics.Win.UltraWinEditors;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Summary description for frmPrintSelected.
	/// </summary>
	internal class frmPrintSelected : SymeLor.GeoMarketing.Shared.DefaultModalFormBase
  {
    #region Windows Form Designer generated code
    private System.Windows.Forms.Button btnOK;
    private System.Windows.Forms.Button btnCancel;
    private FarPoint.Win.Spread.FpSpread fpSpread1;
		private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing && (components != null) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region "private void InitializeComponent()"
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPrintSelected));
      FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
      FarPoint.Win.Spread.CellType.CheckBoxCellType checkBoxCellType1 = new FarPoint.Win.Spread.CellType.CheckBoxCellType();
      FarPoint.Win.Spread.CellType.ComboBoxCellType comboBoxCellType1 = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
      this.btnOK = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
      this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
      this.ultraCheckEditor1 = new Infragistics.Win.UltraWinEditors.UltraCheckEditor();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.ultraCheckEditor1)).BeginInit();
      this.SuspendLayout();
      // 
      // btnOK
      // 
      resources.ApplyResources(this.btnOK, "btnOK");
      this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnOK.Name = "btnOK";
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      resources.ApplyResources(this.btnCancel, "btnCancel");
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Name = "btnCancel";
      // 
      // fpSpread1
      // 
      this.fpSpread1.About = "2.0.7.0";
      resources.ApplyResources(this.fpSpread1, "fpSpread1");
      this.fpSpread1.BackColor = System.Drawing.SystemColors.Control;
      this.fpSpread1.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.fpSpread1.ButtonDrawMode = FarPoint.Win.Spread.ButtonDrawModes.CurrentCell;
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
      this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Floating;
      this.fpSpread1.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
      this.fpSpread1.ButtonClicked += new FarPoint.Win.Spread.EditorNotifyEventHandler(this.fpSpread1_ButtonClicked);
      // 
      // fpSpread1_Sheet1
      // 
      this.fpSpread1_Sheet1.Reset();
      this.fpSpread1_Sheet1.SheetName = "Sheet1";
      this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
      // 
      // Formulas and scripts are not translated.
      // So in order to preserve the formulas and scripts
      // strings are not externalized.
      // 
      this.fpSpread1_Sheet1.ColumnCount = 4;
      this.fpSpread1_Sheet1.ColumnHeader.RowCount = 0;
      this.fpSpread1_Sheet1.RowCount = 7;
      this.fpSpread1_Sheet1.RowHeader.ColumnCount = 0;
      checkBoxCellType1.TextFalse = "False";
      checkBoxCellType1.TextTrue = "True";
      this.fpSpread1_Sheet1.Columns.Get(0).CellType = checkBoxCellType1;
      this.fpSpread1_Sheet1.Columns.Get(0).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Center;
      this.fpSpread1_Sheet1.Columns.Get(0).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
      this.fpSpread1_Sheet1.Columns.Get(0).Width = 20F;
      this.fpSpread1_Sheet1.Columns.Get(1).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Left;
      this.fpSpread1_Sheet1.Columns.Get(1).Locked = true;
      this.fpSpread1_Sheet1.Columns.Get(1).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
      this.fpSpread1_Sheet1.Columns.Get(1).Width = 176F;
      this.fpSpread1_Sheet1.Columns.Get(2).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Left;
      this.fpSpread1_Sheet1.Columns.Get(2).Locked = true;
      this.fpSpread1_Sheet1.Columns.Get(2).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
      this.fpSpread1_Sheet1.Columns.Get(2).Width = 120F;
      comboBoxCellType1.Items = new string[] {
            "Hochformat",
            "Querformat"};
      this.fpSpread1_Sheet1.Columns.Get(3).CellType = comboBoxCellType1;
      this.fpSpread1_Sheet1.Columns.Get(3).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Left;
      this.fpSpread1_Sheet1.Columns.Get(3).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
      this.fpSpread1_Sheet1.Columns.Get(3).Width = 90F;
      this.fpSpread1_Sheet1.GrayAreaBackColor = System.Drawing.Color.White;
      this.fpSpread1_Sheet1.HorizontalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None, System.Drawing.Color.LightSalmon);
      this.fpSpread1_Sheet1.VerticalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
      this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
      // 
      // ultraCheckEditor1
      // 
      resources.ApplyResources(this.ultraCheckEditor1, "ultraCheckEditor1");
      this.ultraCheckEditor1.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
      this.ultraCheckEditor1.Name = "ultraCheckEditor1";
      this.ultraCheckEditor1.CheckedChanged += new System.EventHandler(this.ultraCheckEditor1_CheckedChanged);
      // 
      // toolTip1
      // 
      // 
      // frmPrintSelected
      // 
      this.AcceptButton = this.btnOK;
      resources.ApplyResources(this, "$this");
      this.CancelButton = this.btnCancel;
      this.Controls.Add(this.ultraCheckEditor1);
      this.Controls.Add(this.fpSpread1);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.Name = "frmPrintSelected";
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.ultraCheckEditor1)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion

    #endregion

    /// <summary>
    /// Filled by btnOK_Click and null until OK is clicked; ordered like the grid rows, which follow
    /// the name sort.
    /// </summary>
    private string[] _Keys;
    /// <summary>
    /// array of the keys of the selected resource items
    /// </summary>
    public string[] Keys
    {
      get
      {
        return _Keys;
      }
    }

    /// <summary>
    /// Same length and order as Keys: entry n is true when the n-th checked row shows the localized
    /// portrait text.
    /// </summary>
    private bool[] _PrintAsPortrait;
    /// <summary>
    /// array of bool indicating the orientation of the selected resource items
    /// </summary>
    public bool[] PrintAsPortrait
    {
      get
      {
        return _PrintAsPortrait;
      }
    }

    /// <summary>
    /// Localized texts offered in column 3; btnOK_Click compares the cell text with PORTRAIT, so
    /// both must come from the same lookup.
    /// </summary>
    private string PORTRAIT = GuiManager.StringTable.Get("Portrait");
    private string LANDSCAPE = GuiManager.StringTable.Get("Landscape");
    private Infragistics.Win.UltraWinEditors.UltraCheckEditor ultraCheckEditor1;
    private System.Windows.Forms.ToolTip toolTip1;
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// Sorted copy of the passed layouts; grid row i belongs to _Layouts[i], which btnOK_Click
    /// relies on.
    /// </summary>
    private List<Layout> _Layouts = new List<Layout>();

		/// <summary>
		/// Constructor.
		/// </summary>
		public frmPrintSelected(LayoutCollection layouts)
		{
      
			InitializeComponent();

      for(int i=0;i<layouts.Count;i++)
        _Layouts.Add(layouts[i]);
      _Layouts.Sort(new LayoutComparer());
      
      // Replaces the designer's fixed combo items with the localized texts so cell values match
      // PORTRAIT and LANDSCAPE.
      FarPoint.Win.Spread.CellType.ComboBoxCellType comboCellType = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
			comboCellType.Items = new string[]{PORTRAIT,LANDSCAPE};
      
      this.fpSpread1_Sheet1.Columns[3].CellType = comboCellType;
      this.fpSpread1_Sheet1.RowCount = _Layouts.Count;

      // The total row height decides whether a vertical scroll bar will show and so whether its
      // width must come out of column 1.
      float sum = 0;
      for(int i=0;i<this.fpSpread1_Sheet1.RowCount;i++)
      {
        sum += this.fpSpread1_Sheet1.Rows[i].Height;
      }

      // -1 means the spread uses the system default width.
      int scrollBarWidth = this.fpSpread1.VerticalScrollBarWidth;
      if(scrollBarWidth==-1)
        scrollBarWidth = SystemInformation.VerticalScrollBarWidth;

      // Column 1 takes the space the other three columns leave inside the 3D border; e.g. a
      // 400-pixel spread with 2-pixel borders gives 400 - 4 - 20 - 120 - 90 = 166, less the scroll
      // bar width when the rows overflow.
      if(sum > this.fpSpread1.Height - 2 * SystemInformation.Border3DSize.Height)
        this.fpSpread1_Sheet1.Columns[1].Width = this.fpSpread1.Width - 2 * SystemInformation.Border3DSize.Width - this.fpSpread1_Sheet1.Columns[0].Width - this.fpSpread1_Sheet1.Columns[2].Width - this.fpSpread1_Sheet1.Columns[3].Width - scrollBarWidth;
      else
        this.fpSpread1_Sheet1.Columns[1].Width = this.fpSpread1.Width - 2 * SystemInformation.Border3DSize.Width - this.fpSpread1_Sheet1.Columns[0].Width - this.fpSpread1_Sheet1.Columns[2].Width - this.fpSpread1_Sheet1.Columns[3].Width;

      for(int i=0;i<_Layouts.Count;i++)
      {
        try
        {
          // The resource must be loaded to read the first page; the finally block closes it even
          // when reading the name or size throws.
          _Layouts[i].Project.LoadResource(_Layouts[i]);
          this.fpSpread1_Sheet1.Cells[i,1].Value = _Layouts[i].Name;
          this.fpSpread1_Sheet1.Cells[i,2].Value = (_Layouts[i].GetFirstPage().Section.Size.Width / 100).ToString() + " x " + (_Layouts[i].GetFirstPage().Section.Size.Height / 100).ToString();
        
          // Equal sides take this branch, so a square page counts as portrait.
          if(_Layouts[i].GetFirstPage().Section.Size.Width <= _Layouts[i].GetFirstPage().Section.Size.Height)
            this.fpSpread1_Sheet1.Cells[i,3].Value = PORTRAIT;
          else
            this.fpSpread1_Sheet1.Cells[i,3].Value = LANDSCAPE;
        }
        finally
        {
          _Layouts[i].Project.CloseResource(_Layouts[i]);
        }
      }
  		
			InitStrings();

      this.HelpTopic = "seriendruck.htm";

      // F2 starts editing the current cell, and F3 is bound to no action so it does nothing inside
      // the grid.
      InputMap im = this.fpSpread1.GetInputMap(FarPoint.Win.Spread.InputMapMode.WhenAncestorOfFocused);
      Keystroke fc = new Keystroke(System.Windows.Forms.Keys.F2, System.Windows.Forms.Keys.None);
      Keystroke fh = new Keystroke(System.Windows.Forms.Keys.F3, System.Windows.Forms.Keys.None);
      im.Put(fc, FarPoint.Win.Spread.SpreadActions.StartEditing);
      im.Put(fh, FarPoint.Win.Spread.SpreadActions.None);

      VisibleChanged += new EventHandler(frmPrintSelected_VisibleChanged);
    }
    
    /// <summary>
    /// Above 96 DPI the columns between the first and the last are scaled by spread width / 304 (a
    /// 456-pixel spread gives 1.5, turning 120 into 180), column 0 keeps its width, and the last
    /// column gets the width left inside the borders, minus the scroll bar when rows overflow.
    /// </summary>
    private void frmPrintSelected_VisibleChanged(object sender, EventArgs e)
    {
      System.Drawing.Graphics g = this.CreateGraphics();
      if(g.DpiX>96)
      {
        float width = this.fpSpread1_Sheet1.Columns[0].Width;
        float factor = this.fpSpread1.Width / 304F;
        for(int i=1;i<this.fpSpread1_Sheet1.ColumnCount-1;i++)
        {
          this.fpSpread1_Sheet1.Columns[i].Width = this.fpSpread1_Sheet1.Columns[i].Width * factor;
          width += this.fpSpread1_Sheet1.Columns[i].Width;
        }
        float sum = 0;
        for(int i=0;i<this.fpSpread1_Sheet1.RowCount;i++)
        {
          sum += this.fpSpread1_Sheet1.Rows[i].Height;
        }

        int scrollBarWidth = this.fpSpread1.VerticalScrollBarWidth;
        if(scrollBarWidth==-1)
          scrollBarWidth = SystemInformation.VerticalScrollBarWidth;

        if(sum <= this.fpSpread1.Height - 2 * SystemInformation.Border3DSize.Height)
          scrollBarWidth = 0;

        this.fpSpread1_Sheet1.Columns[this.fpSpread1_Sheet1.ColumnCount-1].Width = this.fpSpread1.Width - width - 2 * SystemInformation.Border3DSize.Width - scrollBarWidth; 
      }
      g.Dispose();
    }

    private void InitStrings()
    {
      btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
      btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
    }

    /// <summary>
    /// Set while the master check box writes column 0, so ButtonClicked events from those writes do
    /// not switch the master to indeterminate.
    /// </summary>
    private bool _SettingValues;
    private void ultraCheckEditor1_CheckedChanged(object sender, System.EventArgs e)
    {
      try
      {
        _SettingValues = true;
        // The indeterminate state changes no rows.
        if(ultraCheckEditor1.CheckState==CheckState.Checked)
        {
          for(int i = 0;i<this.fpSpread1_Sheet1.RowCount;i++)
          {
            this.fpSpread1_Sheet1.Cells[i,0].Value = true;
          }
        }
        else if(ultraCheckEditor1.CheckState==CheckState.Unchecked)
        {
          for(int i = 0;i<this.fpSpread1_Sheet1.RowCount;i++)
          {
            this.fpSpread1_Sheet1.Cells[i,0].Value = false;
          }
        }
        
        _SettingValues = false;
      }
      catch(Exception ex)
      {
        GuiTools.HandleUnexpectedException(this,ex);
      }
    }
    
    private void fpSpread1_ButtonClicked(object sender, FarPoint.Win.Spread.EditorNotifyEventArgs e)
    {
      try
      {
        // A click on any row's check box means the rows may no longer all match, so the master box
        // shows indeterminate.
        if(!_SettingValues && e.Column==0)
          ultraCheckEditor1.CheckState = CheckState.Indeterminate;
      }
      catch(Exception ex)
      {
        GuiTools.HandleUnexpectedException(this,ex);
      }  
    }
    
    private void btnOK_Click(object sender, System.EventArgs e)
    {
      try
      {
        // Two passes: the first counts checked rows to size the arrays, the second fills them; a
        // null check cell counts as unchecked. E.g. rows 0 and 2 checked give arrays of length 2
        // holding _Layouts[0] and _Layouts[2].
        int count=0;
        for(int i=0;i<this.fpSpread1_Sheet1.RowCount;i++)
        {
          if(this.fpSpread1_Sheet1.Cells[i,0].Value!=null && (bool)this.fpSpread1_Sheet1.Cells[i,0].Value)
            count++;
        }
        _Keys = new string[count];
        _PrintAsPortrait = new bool[count];
        count=0;
        for(int i=0;i<this.fpSpread1_Sheet1.RowCount;i++)
        {
          if(this.fpSpread1_Sheet1.Cells[i,0].Value!=null && (bool)this.fpSpread1_Sheet1.Cells[i,0].Value)
          {
            _Keys[count] = _Layouts[i].Key;
            if(this.fpSpread1_Sheet1.Cells[i,3].Value.ToString()==PORTRAIT)
              _PrintAsPortrait[count] = true;
            else
              _PrintAsPortrait[count] = false;
            count++;
          }
        }
      }
      catch(Exception ex)
      {
        GuiTools.HandleUnexpectedException(this,ex);
      }

    }
	}

  /// <summary>
  /// Orders layouts by Name with culture-sensitive String.Compare; a null name sorts before any
  /// other.
  /// </summary>
  internal class LayoutComparer : IComparer<Layout>
  {
    public int Compare(Layout x, Layout y)
    {
      return String.Compare(x.Name,y.Name);
    }

  }
}
