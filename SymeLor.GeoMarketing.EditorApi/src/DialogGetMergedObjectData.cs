/*
 * Shows a modal grid with one row per layer column, where the user picks how the values of the
 * selected map objects are merged into one value per column; the Data property returns the
 * results. The constructor first fills the rows from the layer (insertData), then attaches per-row
 * calculation combos (initComboCellTypes), then appends selected object IDs to the all-columns
 * combo (AddObjects). Changing a row's calculation recomputes its value through
 * fpSpread1_ComboSelChange, which the all-columns combo also calls for each row it rewrites.
 * Picking or typing an object ID copies that object's own values into the grid instead. Two flags
 * gate the handlers: _Initializing silences them during construction, and _Blink decides when an
 * edited value is looked up as an ID and its object is briefly highlighted on the map display.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Data;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.EditorApi
{
	internal class DialogGetMergedObjectData : SymeLor.GeoMarketing.Shared.DefaultModalFormBase
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.ToolTip toolTip1;
		private FarPoint.Win.Spread.FpSpread fpSpread1;
		private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
		private System.Windows.Forms.ComboBox cbAllColumns;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// True only while the constructor fills the grid and combos, so the combo handlers return
		/// early instead of reacting to programmatic changes.
		/// </summary>
		private bool _Initializing;
		/// <summary>
		/// When true, a change to a value cell (column 1) is treated as an object ID to look up and
		/// highlight. It is cleared while the all-columns combo rewrites rows, so only row 0
		/// written by SetValues triggers it.
		/// </summary>
		private bool _Blink;

		private Layer _Layer;
		private MapLayer _MapLayer;
		private LayoutControl _Control;
		/// <summary>
		/// Top-left corner and pixels of the display area under the highlight, saved by SaveImage
		/// and painted back by RestoreImage; _bmpSave is null when nothing is saved.
		/// </summary>
		private Point _bitmapLocation;
		private System.Drawing.Bitmap _bmpSave;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Konstruktur
		/// </summary>
		public DialogGetMergedObjectData(MapLayer mapLayer, int[] objectIndices, bool aggregate, LayoutControl control)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			_Initializing = true;
			initStrings();
			// Inside the grid, F2 starts editing the current cell and F3 is bound to no action.
			InputMap myInput = this.fpSpread1.GetInputMap(InputMapMode.WhenAncestorOfFocused);
			Keystroke keyEdit = new Keystroke(Keys.F2, Keys.None, false);
			Keystroke keyNoEdit = new Keystroke(Keys.F3, Keys.None, false);
			myInput.Put(keyEdit, SpreadActions.StartEditing);
			myInput.Put(keyNoEdit, SpreadActions.None);


			this._Layer = mapLayer.Layer;
			this._MapLayer = mapLayer;
			this._Control = control;
			// Order matters here. insertData sets the RowCount that initComboCellTypes iterates,
			// and initComboCellTypes clears cbAllColumns, so AddObjects must run after it or its
			// ID entries would be lost.
			this.insertData();
			this.initComboCellTypes();
			this.AddObjects();
			this.HelpTopic = "GetMergedObjectDataDialog.htm";
			_Initializing = false;
			// From here on, user edits of value cells trigger the ID lookup and highlight.
			_Blink = true;
		}

		/// <summary>
		/// Adds a separator and up to 20 selected object IDs after the six calculation entries, so
		/// IDs start at item index 7, while autocomplete gets every selected ID. With 35 selected
		/// objects, autocomplete has 35 entries and the list shows 20. An empty selection adds
		/// nothing.
		/// </summary>
		private void AddObjects()
		{
			if (_Layer.SelectedIndices.Length > 0)
			{
				cbAllColumns.Items.Add("----- " + EditorManager.StringTable.Get("ValuesOf") + " -----");
				AutoCompleteStringCollection auto = new AutoCompleteStringCollection();
				try
				{
					// The reads run inside a layer transaction, and finally commits it even if
					// formatting a value throws.
					_Layer.StartTransaction();
					int[] idxs = _Layer.SelectedIndices;
					for (int i = 0; i < idxs.Length; ++i)
					{
            auto.Add(_Layer.GetFormattedValue(idxs[i], _Layer.IdColumn.Index));
					}
				}
				finally
				{
					_Layer.CommitTransaction();
				}

				cbAllColumns.AutoCompleteCustomSource = auto;
				for (int i = 0; i < Math.Min(20, _Layer.SelectedIndices.Length); ++i)
				{
					cbAllColumns.Items.Add(_Layer.GetFormattedValue(_Layer.SelectedIndices[i], _Layer.IdColumn.Index));
				}
			}
		}

		private void initComboCellTypes()
		{
			//Initialisieren der Comboboxen
			ComboBoxCellType cbNum = new ComboBoxCellType();
			// ItemData holds enum names parallel to the localized Items. With EditorValue.ItemData
			// the cell value becomes the name string that fpSpread1_ComboSelChange compares
			// against, so both arrays must keep the same order.
			cbNum.ItemData = new string[] { ColumnImportAction.AddUp.ToString(), ColumnImportAction.Average.ToString(), ColumnImportAction.Minimum.ToString(), ColumnImportAction.Maximum.ToString(), ColumnImportAction.BiggestArea.ToString(),  ColumnImportAction.NoOperation.ToString()};
			cbNum.Items = new string[] { EditorManager.StringTable.Get("Calc_Sum"), EditorManager.StringTable.Get("Calc_Average"), EditorManager.StringTable.Get("Calc_Min"), EditorManager.StringTable.Get("Calc_Max"), EditorManager.StringTable.Get("Calc_BiggestArea"), EditorManager.StringTable.Get("Calc_None")};
			cbNum.EditorValue = EditorValue.ItemData;
			cbNum.AcceptsArrowKeys = FarPoint.Win.SuperEdit.AcceptsArrowKeys.AllArrows;
			cbNum.Editable = false;
			cbNum.AutoSearch = FarPoint.Win.AutoSearch.MultipleCharacter;

			// String columns get no Sum or Average choice, only Min, Max, BiggestArea and None.
			ComboBoxCellType cbChar = new ComboBoxCellType();
			cbChar.ItemData = new string[] { ColumnImportAction.Minimum.ToString(), ColumnImportAction.Maximum.ToString(), ColumnImportAction.BiggestArea.ToString(), ColumnImportAction.NoOperation.ToString()};
			cbChar.Items = new string[] { EditorManager.StringTable.Get("Calc_Min"), EditorManager.StringTable.Get("Calc_Max"), EditorManager.StringTable.Get("Calc_BiggestArea"), EditorManager.StringTable.Get("Calc_None")};
			cbChar.EditorValue = EditorValue.ItemData;
			cbChar.AcceptsArrowKeys = FarPoint.Win.SuperEdit.AcceptsArrowKeys.AllArrows;
			cbChar.Editable = false;
			cbChar.AutoSearch = FarPoint.Win.AutoSearch.MultipleCharacter;

			// Row i describes layer column i, as insertData laid out. Numeric rows start at AddUp
			// with a locked gray value cell, matching the sums insertData wrote. String rows start
			// at NoOperation and stay editable.
			for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
			{
				if (_Layer.Columns[i].Type != LayerColumnType.String)
				{
					this.fpSpread1_Sheet1.Cells[i, 2].CellType = cbNum;
					this.fpSpread1_Sheet1.Cells[i, 2].Value = ColumnImportAction.AddUp;
					this.fpSpread1_Sheet1.Cells[i, 1].Locked = true;
					this.fpSpread1_Sheet1.Cells[i, 1].BackColor = SystemColors.ControlLight;
				}
				else
				{
					this.fpSpread1_Sheet1.Cells[i, 2].CellType = cbChar;
					this.fpSpread1_Sheet1.Cells[i, 2].Value = ColumnImportAction.NoOperation;
					this.fpSpread1_Sheet1.Cells[i, 1].Locked = false;
					this.fpSpread1_Sheet1.Cells[i, 1].BackColor = SystemColors.ControlLightLight;
				}
			}
			// Replaces the designer's items. Indices 0 to 5 here must match the switch cases in
			// cbAllColumns_TextChanged, and any TextChanged raised by setting SelectedIndex
			// returns early because _Initializing is still true.
			cbAllColumns.Items.Clear();
			cbAllColumns.Items.Add(EditorManager.StringTable.Get("Calc_Sum"));
			cbAllColumns.Items.Add(EditorManager.StringTable.Get("Calc_Average"));
			cbAllColumns.Items.Add(EditorManager.StringTable.Get("Calc_Min"));
			cbAllColumns.Items.Add(EditorManager.StringTable.Get("Calc_Max"));
			cbAllColumns.Items.Add(EditorManager.StringTable.Get("Calc_BiggestArea"));
			cbAllColumns.Items.Add(EditorManager.StringTable.Get("Calc_None"));
			cbAllColumns.SelectedIndex = 0;
		}

		/// <summary>
		/// initialize the Strings
		/// </summary>
		private void initStrings() {
			// Localized texts override the designer's default button and header texts.
			this.btnOK.Text = EditorManager.StringTable.Get("ButtonText_OK");
			this.btnCancel.Text = EditorManager.StringTable.Get("ButtonText_Cancel");

			this.fpSpread1_Sheet1.Columns.Get(0).Label = EditorManager.StringTable.Get("DialogGetMergedObjectData_ColumnTitle");
			this.fpSpread1_Sheet1.Columns.Get(1).Label = EditorManager.StringTable.Get("DialogGetMergedObjectData_ColumnValue");
			this.fpSpread1_Sheet1.Columns.Get(2).Label = EditorManager.StringTable.Get("DialogGetMergedObjectData_ColumnCalculation");
		}

		/// <summary>
		/// insert Data
		/// </summary>
		private void insertData()
		{
			// One grid row per layer column, so Data returns its values in layer column order.
			this.fpSpread1_Sheet1.RowCount = _Layer.Columns.Count;

			for (int i=0;i<_Layer.Columns.Count;i++)
			{
				this.fpSpread1_Sheet1.Cells[i, 0].Value = _Layer.Columns[i].Name; 
				// Numeric cells start with the sum over the selected objects, matching the AddUp
				// default set later by initComboCellTypes. Double cells keep the column's decimal
				// places, and Integer cells use zero.
				if (_Layer.Columns[i].Type == LayerColumnType.Double)
				{ 
					NumberCellType numberCellType = new NumberCellType();
					numberCellType.DecimalPlaces = _Layer.Columns[i].DecimalPlaces;
					this.fpSpread1_Sheet1.Cells[i, 1].CellType = numberCellType; 
					fpSpread1_Sheet1.Cells[i, 1].Value = _Layer.Columns[i].CalcStatForSelectedObjects(ColumnImportAction.AddUp); 
				}
				else if (_Layer.Columns[i].Type== LayerColumnType.Integer)
				{
					NumberCellType numberCellType = new NumberCellType();
					numberCellType.DecimalPlaces = 0;
					this.fpSpread1_Sheet1.Cells[i, 1].CellType = numberCellType;
					this.fpSpread1_Sheet1.Cells[i, 1].Value = _Layer.Columns[i].CalcStatForSelectedObjects(ColumnImportAction.AddUp);
				}
				else
				{
                    ComboBoxCellType cb = new ComboBoxCellType();
                    cb.AcceptsArrowKeys = FarPoint.Win.SuperEdit.AcceptsArrowKeys.AllArrows;
                    cb.AutoSearch = FarPoint.Win.AutoSearch.MultipleCharacter;
                    cb.Editable = true;
                    bool complete = false;
					// String columns offer up to 20 distinct values from the selection in an
					// editable combo, and the first one is preselected; the cell holds the text.
					object[] obja = _Layer.GetCharacteristicValuesInSelection(_Layer.Columns[i].Key, 20, out complete);
                    // Array.Copy into a string[] requires every returned element to be a string or
                    // null.
                    string[] sa = new string[obja.Length];
                   
                  Array.Copy(obja, sa, obja.Length);
                  cb.Items = sa;
                  cb.EditorValue = EditorValue.String;
					this.fpSpread1_Sheet1.Cells[i, 1].CellType = cb;
					this.fpSpread1_Sheet1.Cells[i, 1].Value = cb.Items[0];
				}
			}
		}


		/// <summary>
		/// get Data from datatable
		/// </summary>
		public object[] Data
		{
			// Returns column 1 of each row, so index i is the merged value for layer column i: a
			// statistic, an edited value or a string. A layer with three columns gives an array of
			// three values.
			get
			{
				object[] data = new object[fpSpread1_Sheet1.RowCount];
				for (int i = 0; i < data.Length; i++)
				{
					data[i] = this.fpSpread1_Sheet1.Cells[i, 1].Value;
				}
				return data;
			}
		}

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
		/// The designer's column-2 combo and the resource items of cbAllColumns are replaced at
		/// runtime by initComboCellTypes. The grid and combo event handlers are wired here.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DialogGetMergedObjectData));
			FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
			FarPoint.Win.Spread.CellType.ComboBoxCellType comboBoxCellType2 = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
			this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
			this.cbAllColumns = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Name = "btnOK";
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
			this.fpSpread1.AccessibleDescription = "";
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
			this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Fixed;
			this.fpSpread1.ComboSelChange += new FarPoint.Win.Spread.EditorNotifyEventHandler(this.fpSpread1_ComboSelChange);
			// 
			// fpSpread1_Sheet1
			// 
			this.fpSpread1_Sheet1.Reset();
			this.fpSpread1_Sheet1.SheetName = "Sheet1";
			// Formulas and custom names must be loaded with R1C1 reference style
			this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
			this.fpSpread1_Sheet1.ColumnCount = 3;
			this.fpSpread1_Sheet1.RowCount = 2;
			this.fpSpread1_Sheet1.RowHeader.ColumnCount = 0;
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = "Spaltentitel";
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = "Inhalt";
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = "Berechnung";
			this.fpSpread1_Sheet1.Columns.Get(0).BackColor = System.Drawing.SystemColors.ControlLight;
			this.fpSpread1_Sheet1.Columns.Get(0).Label = "Spaltentitel";
			this.fpSpread1_Sheet1.Columns.Get(0).Locked = true;
			this.fpSpread1_Sheet1.Columns.Get(0).Resizable = false;
			this.fpSpread1_Sheet1.Columns.Get(0).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
			this.fpSpread1_Sheet1.Columns.Get(0).Width = 139F;
			this.fpSpread1_Sheet1.Columns.Get(1).Label = "Inhalt";
			this.fpSpread1_Sheet1.Columns.Get(1).Locked = false;
			this.fpSpread1_Sheet1.Columns.Get(1).Resizable = false;
			this.fpSpread1_Sheet1.Columns.Get(1).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
			this.fpSpread1_Sheet1.Columns.Get(1).Width = 139F;
			comboBoxCellType2.ItemData = new string[] {
														  "Individuell",
														  "Summe",
														  "Durchschnitt",
														  "Wert des größten Gebiets"};
			this.fpSpread1_Sheet1.Columns.Get(2).CellType = comboBoxCellType2;
			this.fpSpread1_Sheet1.Columns.Get(2).Label = "Berechnung";
			this.fpSpread1_Sheet1.Columns.Get(2).Resizable = false;
			this.fpSpread1_Sheet1.Columns.Get(2).Width = 100F;
			this.fpSpread1_Sheet1.SelectionPolicy = FarPoint.Win.Spread.Model.SelectionPolicy.Single;
			this.fpSpread1_Sheet1.CellChanged += new FarPoint.Win.Spread.SheetViewEventHandler(this.fpSpread1_Sheet1_CellChanged);
			this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
			// 
			// cbAllColumns
			// 
			this.cbAllColumns.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.cbAllColumns.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
			this.cbAllColumns.FormattingEnabled = true;
			this.cbAllColumns.Items.AddRange(new object[] {
														  resources.GetString("cbAllColumns.Items"),
														  resources.GetString("cbAllColumns.Items1"),
														  resources.GetString("cbAllColumns.Items2"),
														  resources.GetString("cbAllColumns.Items3")});
			resources.ApplyResources(this.cbAllColumns, "cbAllColumns");
			this.cbAllColumns.Name = "cbAllColumns";
			this.cbAllColumns.SelectedIndexChanged += new System.EventHandler(this.cbAllColumns_SelectedIndexChanged);
			this.cbAllColumns.TextChanged += new System.EventHandler(this.cbAllColumns_TextChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// DialogGetMergedObjectData
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.cbAllColumns);
			this.Controls.Add(this.fpSpread1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Name = "DialogGetMergedObjectData";
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Recomputes row e.Row after its calculation changes. Each statistic choice writes
		/// CalcStatForSelectedObjects for that layer column into column 1, then locks and grays the
		/// cell. NoOperation only unlocks and whitens the cell, keeping its current value for
		/// editing. Other methods call this directly with built args to apply a choice to one row.
		/// </summary>
		private void fpSpread1_ComboSelChange(object sender, FarPoint.Win.Spread.EditorNotifyEventArgs e)
		{
			if (_Initializing) return;
			if (e.Column != 2) return;
			// The cell holds the enum name from ItemData, so it is compared against ToString().
			// Since the names differ, at most one branch matches.
			if ((string)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value == ColumnImportAction.AddUp.ToString())
			{
				fpSpread1_Sheet1.Cells[e.Row, 1].Value = _Layer.Columns[e.Row].CalcStatForSelectedObjects(ColumnImportAction.AddUp);
				fpSpread1_Sheet1.Cells[e.Row, 1].Locked = true;
				fpSpread1_Sheet1.Cells[e.Row, 1].BackColor = SystemColors.ControlLight;
			}
			if ((string)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value == ColumnImportAction.Average.ToString())
			{
				fpSpread1_Sheet1.Cells[e.Row, 1].Value = _Layer.Columns[e.Row].CalcStatForSelectedObjects(ColumnImportAction.Average);
				fpSpread1_Sheet1.Cells[e.Row, 1].Locked = true;
				fpSpread1_Sheet1.Cells[e.Row, 1].BackColor = SystemColors.ControlLight;
			}
			
			if ((string)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value == ColumnImportAction.Minimum.ToString())
			{
				fpSpread1_Sheet1.Cells[e.Row, 1].Value = _Layer.Columns[e.Row].CalcStatForSelectedObjects(ColumnImportAction.Minimum);
				fpSpread1_Sheet1.Cells[e.Row, 1].Locked = true;
				fpSpread1_Sheet1.Cells[e.Row, 1].BackColor = SystemColors.ControlLight;
			}
			if ((string)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value == ColumnImportAction.Maximum.ToString())
			{
				fpSpread1_Sheet1.Cells[e.Row, 1].Value = _Layer.Columns[e.Row].CalcStatForSelectedObjects(ColumnImportAction.Maximum);
				fpSpread1_Sheet1.Cells[e.Row, 1].Locked = true;
				fpSpread1_Sheet1.Cells[e.Row, 1].BackColor = SystemColors.ControlLight;
			}
			if ((string)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value == ColumnImportAction.BiggestArea.ToString())
			{
				fpSpread1_Sheet1.Cells[e.Row, 1].Value = _Layer.Columns[e.Row].CalcStatForSelectedObjects(ColumnImportAction.BiggestArea);
				fpSpread1_Sheet1.Cells[e.Row, 1].Locked = true;
				fpSpread1_Sheet1.Cells[e.Row, 1].BackColor = SystemColors.ControlLight;
			}
			if ((string)fpSpread1_Sheet1.Cells[e.Row, e.Column].Value == ColumnImportAction.NoOperation.ToString())
			{
				fpSpread1_Sheet1.Cells[e.Row, 1].Locked = false;
				fpSpread1_Sheet1.Cells[e.Row, 1].BackColor = SystemColors.ControlLightLight;
			}
		}

		private void cbAllColumns_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}
		/// <summary>
		/// Shows the values of one object. Each row is reset to NoOperation, which unlocks its
		/// value cell through the combo handler, and then column 1 gets the object's formatted
		/// value for layer column i.
		/// </summary>
		void SetValues(ObjectWrapper objectWrapper)
		{
      for (int i = 0; i < fpSpread1_Sheet1.Rows.Count; ++i)
      {
        fpSpread1_Sheet1.Cells[i, 2].Value = ColumnImportAction.NoOperation.ToString();
        fpSpread1_ComboSelChange(this, new EditorNotifyEventArgs(null, null, i, 2));
        // _Blink is true only while row 0 is written, so CellChanged runs its lookup and highlight
        // at most once per call rather than once per row.
        if (i == 0)
          _Blink = true;
        fpSpread1_Sheet1.Cells[i, 1].Text = _Layer.GetFormattedValue(objectWrapper.Index, i);
        _Blink = false;
      }
		}

    /// <summary>
    /// Same as the ObjectWrapper overload, but takes the layer object index that FindValue returns.
    /// </summary>
    void SetValues(int id)
    {
      for (int i = 0; i < fpSpread1_Sheet1.Rows.Count; ++i)
      {
        fpSpread1_Sheet1.Cells[i, 2].Value = ColumnImportAction.NoOperation.ToString();
        fpSpread1_ComboSelChange(this, new EditorNotifyEventArgs(null, null, i, 2));
        if (i == 0)
          _Blink = true;
        fpSpread1_Sheet1.Cells[i, 1].Text = _Layer.GetFormattedValue(id, i);
        _Blink = false;
      }
    }
		/// <summary>
		/// When enabled, looks up the edited text in the ID column. On a match, it converts each
		/// part of the object's geometry from geo to layout to clip-box pixels, merges the per-part
		/// bounding boxes, clips them to the visible area and flashes a highlight there.
		/// </summary>
		private void fpSpread1_Sheet1_CellChanged(object sender, FarPoint.Win.Spread.SheetViewEventArgs e)
		{
			if (!_Blink) return;
			if (e.Column != 1) return;
			string v = fpSpread1_Sheet1.Cells[e.Row, e.Column].Text;
			int idx = _Layer.FindValue(_Layer.IdColumn.Index, v);
			// FindValue returns -1 when no object has this ID.
			if (idx > -1)
			{
				RECTANGLE rect = new RECTANGLE();
				var coords = _Layer.GetGeoObjectCoordinates(idx);
				Point[][] boundingBox = new Point[coords.Length][];
				for(int i = 0; i < coords.Length; i++)
				{
					var bb = _Control.DisplayContext.FromLayoutToClipBoxPixel(_MapLayer.Map.GeoToLayout(coords[i]));
					boundingBox[i] = bb;
					var bbr = Tools.CalcBoxP(bb);
					if (i == 0) rect = bbr;
					else rect = rect.CombineP(bbr);
				}
				

				// Only the part inside the clip box is saved and restored. If the clipped
				// rectangle has no area, nothing is drawn.
				rect = rect.IntersectP(_Control.DisplayContext.ClipBox);
				if (rect.AbsHeight > 0 && rect.AbsWidth > 0)
				{
					Graphics g = _Control.DisplayControl.CreateGraphics();
					// The area is saved before drawing so RestoreImage can paint back the pixels
					// the highlight covers.
					SaveImage(g, rect);
					Highlight(g, boundingBox, _Layer.Type);
					// The highlight stays visible for one second on the calling thread before the
					// saved pixels are drawn back.
					System.Threading.Thread.Sleep(1000);
					RestoreImage(g);
					g.Dispose();	
				}
			}
		}

		/// <summary>
		/// Records the top-left corner of r and copies its pixels into a new bitmap of r's size;
		/// RestoreImage uses both.
		/// </summary>
		private void SaveImage(Graphics g, RECTANGLE r)
		{
			_bitmapLocation = new Point(r.Left, r.Top);
			_bmpSave = new Bitmap(r.SizeP.Width, r.SizeP.Height);
			Tools.CaptureImage(g, r.RectangleP, _bmpSave);
		}

		/// <summary>
		/// Paints the saved pixels back at the saved location and releases the bitmap; does nothing
		/// if nothing was saved.
		/// </summary>
		private void RestoreImage(Graphics g)
		{
			if (_bmpSave != null)
			{
				g.DrawImage(_bmpSave, _bitmapLocation);

				_bmpSave.Dispose();
				_bmpSave = null;
			}
		}

		/// <summary>
		/// Area layers fill each part with a dotted-diamond hatch in the highlight color at alpha
		/// 100 over transparent. Separator layers trace each part as a red 2-pixel polyline. Other
		/// layer types draw nothing.
		/// </summary>
		private void Highlight(Graphics g, Point[][] multiPolygon, LayerType layerType)
		{
			if (layerType == LayerType.Area)
			{
				HatchBrush b = new HatchBrush(HatchStyle.DottedDiamond, Color.FromArgb(100, SystemColors.Highlight), Color.Transparent);
				for(int i = 0; i < multiPolygon.Length; i++)				
					g.FillPolygon(b, multiPolygon[i]);
				b.Dispose();
			}
			else if (layerType == LayerType.Separator)
			{
				Pen p = new Pen(Color.Red, 2);
        for(int i = 0; i < multiPolygon.Length; i++)				
					g.DrawLines(p, multiPolygon[i]);
        p.Dispose();
			}
		}

		/// <summary>
		/// Applies the chosen calculation to the rows, then, if the text matches an object ID,
		/// loads that object's values. Cases 0 and 1 skip string rows because their combo lacks Sum
		/// and Average; cases 2 to 5 change every row. SelectedIndex -1 (free text) or 6 and above
		/// (separator or ID) matches no case.
		/// </summary>
		private void cbAllColumns_TextChanged(object sender, System.EventArgs e)
		{
			if (_Initializing) return;
			// Off so rewritten rows don't trigger highlights. SetValues turns it on for row 0
			// only, and it is set back to true at the end.
			this._Blink = false;
			switch (this.cbAllColumns.SelectedIndex)
			{
				case 0: //alle Spalten -> Summen
				{
					for (int i=0;i<this.fpSpread1_Sheet1.RowCount;i++)
					{
						if (_Layer.Columns[i].Type != LayerColumnType.String)
						{
							this.fpSpread1_Sheet1.Cells[i, 2].Value = ColumnImportAction.AddUp.ToString();
							fpSpread1_ComboSelChange(sender, new EditorNotifyEventArgs(null, null, i, 2));
						}
					}
					break;
				}
				case 1: //alle Spalten -> Durchschnitt
				{
					for (int i=0;i<this.fpSpread1_Sheet1.RowCount;i++)
					{
						if (_Layer.Columns[i].Type != LayerColumnType.String)
						{
							this.fpSpread1_Sheet1.Cells[i, 2].Value = ColumnImportAction.Average.ToString();
							fpSpread1_ComboSelChange(sender, new EditorNotifyEventArgs(null, null, i, 2));
						}
					}
					break;
				}
				case 2: //alle Spalten -> Min
				{
					for (int i=0;i<this.fpSpread1_Sheet1.RowCount;i++)
					{
							this.fpSpread1_Sheet1.Cells[i, 2].Value = ColumnImportAction.Minimum.ToString();
							fpSpread1_ComboSelChange(sender, new EditorNotifyEventArgs(null, null, i, 2));
					}
					break;
				}
				case 3: //alle Spalten -> Max
				{
					for (int i=0;i<this.fpSpread1_Sheet1.RowCount;i++)
					{
							this.fpSpread1_Sheet1.Cells[i, 2].Value = ColumnImportAction.Maximum.ToString();
							fpSpread1_ComboSelChange(sender, new EditorNotifyEventArgs(null, null, i, 2));
					}
					break;
				}
				case 4: //alle Spalten -> Gebiet
				{
					for (int i=0;i<this.fpSpread1_Sheet1.RowCount;i++)
					{
							this.fpSpread1_Sheet1.Cells[i, 2].Value = ColumnImportAction.BiggestArea.ToString();
							fpSpread1_ComboSelChange(sender, new EditorNotifyEventArgs(null, null, i, 2));
					}
					break;
				}
				case 5: //alle Spalten -> Nichts
				{
					for (int i=0;i<this.fpSpread1_Sheet1.RowCount;i++)
					{
						this.fpSpread1_Sheet1.Cells[i, 2].Value = ColumnImportAction.NoOperation.ToString();
						fpSpread1_ComboSelChange(sender, new EditorNotifyEventArgs(null, null, i, 2));
					}
					break;
				}
			}

			// The typed or chosen text is looked up in the ID column. On a match, the grid shows
			// that object's values instead of the statistics.
			int idx = _Layer.FindValue(_Layer.IdColumn.Index, cbAllColumns.Text);
			if (idx > -1)
			{
        SetValues(idx);
			}

			if (this.cbAllColumns.SelectedItem is ObjectWrapper)
			{
				SetValues((ObjectWrapper)cbAllColumns.SelectedItem);
			}
			
			this._Blink = true;
		}
	}
}
