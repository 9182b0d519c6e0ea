/*
 * Builds a five-column spreadsheet sheet that lists, for each Statistics or Ranges column group of
 * a target layer, one row per column with up to four aggregate values computed over the selected
 * object keys. Each such group can be followed by the matching group of a comparison layer. The
 * constructors open layers that are not open locally, load the group definitions through
 * GetColumns and lay out rows, headers and the calculation combo boxes in ConfigureSheet, then
 * hook into the host spread's combo and resize events. FillWithData writes the values and is
 * guarded by the _Filled flag, which the combo handler clears so that a changed calculation
 * rebuilds the rows. SetWidth splits the spread's width between a text-fitted first column and the
 * value columns, and Dispose unhooks the events, frees the fonts and closes only the layers the
 * view opened itself.
 */
using System;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using SymeLor.GeoMarketing.Api;
using System.Drawing;
using SymeLor.GeoMarketing.Gui;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;
using FarPoint.Win;

namespace SymeLor.GeoMarketing.DataApi
{
	/// <summary>
	/// A summary sheet shows the total of all selected objects in a layer.
	/// The statistic values are configurable, a combo box in the topmost 
	/// row shows a list of all values that can be calculated.
	/// Compare rows show the same values for the objects of a comparison layer.
	/// </summary>
#pragma warning disable 1591
    internal class SummarySheetView : FarPoint.Win.Spread.SheetView
    {
        //Fonts used in the sheet
        private Font _CaptionFont = new System.Drawing.Font("Arial Unicode MS", 12.0F, System.Drawing.FontStyle.Bold);
        /// <summary>
        /// The bold fonts serve the calculation combo row, the object count header and (bold
        /// italic) the group and compare captions, while the plain font is used on value rows; all
        /// four are disposed in Dispose only when disposing is true.
        /// </summary>
        private Font _Caption2Font = new System.Drawing.Font("Arial Unicode MS", 9.75F, System.Drawing.FontStyle.Bold);
        private Font _Caption3Font = new System.Drawing.Font("Arial Unicode MS", 9.75F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
        private Font _TextFont = new System.Drawing.Font("Arial Unicode MS", 9.75F);

        /// <summary>
        /// Loaded in the constructors when it is not open locally, and then closed again in
        /// Dispose.
        /// </summary>
        private Api.Layer _SourceLayer;
        int[] _SourceObjectKeys=new int[0];

        /// <summary>
        /// Column groups of the target layer. ConfigureSheet and FillWithData use only those whose
        /// report type is Statistics or Ranges, and both must walk them in the same order so the
        /// counted row total matches the rows written.
        /// </summary>
        private ColumnGroupProperties[] _GroupProperties;

        /// <summary>
        /// Layer whose name heads the sheet and whose groups supply the data rows.
        /// </summary>
        private Api.Layer _TargetLayer;
        int[] _TargetObjectKeys=new int[0];

        private Relation _Relation;

        /// <summary>
        /// One entry per value column 1 to 4, used when a constructor receives null calcs.
        /// SetCalculation and the combo handler change entries of this array in place.
        /// </summary>
        Calculations[] _Calculations = new Calculations[]{Calculations.Sum, Calculations.Avg, Calculations.PercentageOfGroup, Calculations.PercentageOfColumn};

        #region Constructors
        /// <summary>
        /// Builds a sheet without compare rows. _CompareLayer stays null, so GetColumns leaves
        /// _CompareGroups null and FindGroupInCompare returns null for every group, which also
        /// keeps the unset _CompareObjectKeys from being read.
        /// </summary>
        public SummarySheetView(Api.Layer targetLayer, Api.Layer sourceLayer, 
            int[] sourceObjectKeys, int[] targetObjectKeys, Relation relation, FpSpread spread, Calculations[] calcs)
        {
            // The constructor throws before touching any layer when the Data feature is
            // unavailable, so no layer is loaded that Dispose would have to close.
            if (!FeatureManager.SupportsFeature("Data"))
            {
                throw new NotSupportedException("Data browser not supported");
            }
            if (calcs != null)
            {
                _Calculations = calcs;
            }
            this._SourceLayer = sourceLayer;
            // A layer that is not open locally is loaded here and flagged so that Dispose closes
            // it; a layer that is already open is left as it is.
            if (!_SourceLayer.IsLocalOpen)
            {
                _SourceLayer.Project.LoadResource(_SourceLayer);
                _CloseSourceLayer = true;
            }

            this._TargetLayer = targetLayer;
            if (!_TargetLayer.IsLocalOpen)
            {
                _TargetLayer.Project.LoadResource(_TargetLayer);
                _CloseTargetLayer = true;
            }
            this._Relation = relation;
            _SourceObjectKeys = sourceObjectKeys;
            _TargetObjectKeys = targetObjectKeys;

            // Group properties must be loaded before ConfigureSheet, which counts rows from them.
            // The spread hookup comes after both because SetWidth reads _Spread and the sheet's
            // row and column sizes.
            GetColumns();
            ConfigureSheet();

            _Spread = spread;
            _Spread.ComboSelChange += new EditorNotifyEventHandler(spread_ComboSelChange);
            _Spread.Resize += new EventHandler(_Spread_Resize);
            // Sizes the columns once for the current spread size; each later Resize event repeats
            // this. Data rows stay empty until FillWithData is called.
            SetWidth();
        }

        private FpSpread _Spread;

        /// <summary>
        /// Same steps as the first constructor plus a comparison layer. compareLayer may be null,
        /// and then no compare groups are loaded and the sheet has no compare rows.
        /// </summary>
        public SummarySheetView(Api.Layer targetLayer, Api.Layer sourceLayer, Api.Layer compareLayer,
int[] sourceObjectKeys, int[] targetObjectKeys, int[] compareObjectKeys, Relation relation, FpSpread spread, Calculations[] calcs)
        {
            if (!FeatureManager.SupportsFeature("Data"))
            {
                throw new NotSupportedException("Data browser not supported");
            }
            if (calcs != null)
            {
                _Calculations = calcs;
            }
            this._SourceLayer = sourceLayer;
            if (!_SourceLayer.IsLocalOpen)
            {
                _SourceLayer.Project.LoadResource(_SourceLayer);
                _CloseSourceLayer = true;
            }

            this._TargetLayer = targetLayer;
            if (!_TargetLayer.IsLocalOpen)
            {
                _TargetLayer.Project.LoadResource(_TargetLayer);
                _CloseTargetLayer = true;
            }

            // The compare layer is stored before GetColumns so its groups get loaded, which
            // FindGroupInCompare needs when ConfigureSheet counts rows.
            _CompareLayer = compareLayer;
            if (_CompareLayer != null && !_CompareLayer.IsLocalOpen)
            {
                _CompareLayer.Project.LoadResource(_CompareLayer);
                _CloseCompareLayer = true;
            }

            this._Relation = relation;
            _SourceObjectKeys = sourceObjectKeys;
            _TargetObjectKeys = targetObjectKeys;
            // Read only by FillWithData, and only for a group that has a match in the compare
            // layer.
            _CompareObjectKeys = compareObjectKeys;

            GetColumns();
            ConfigureSheet();
            
            _Spread = spread;
            _Spread.ComboSelChange += new EditorNotifyEventHandler(spread_ComboSelChange);
            _Spread.Resize += new EventHandler(_Spread_Resize);
            SetWidth();
        }

        #endregion

        #region Public functions
        /// <summary>
        /// Sets which calculations should be done
        /// </summary>
        /// <param name="calcs"></param>
        public void SetCalculations(Calculations[] calcs)
        {
            // Requires exactly four entries, one per value column. The header combos receive enum
            // names because their editor value is the item data, which holds those names. _Filled
            // is left unchanged here, so FillWithData keeps the current data rows until something
            // clears the flag.
            if (calcs.Length != 4)
            {
                throw new ArgumentException("Only 4 Calculation columns allowed");
            }
            _Calculations = calcs;
            Cells[0, 1].Value = _Calculations[0].ToString();
            Cells[0, 2].Value = _Calculations[1].ToString();
            Cells[0, 3].Value = _Calculations[2].ToString();
            Cells[0, 4].Value = _Calculations[3].ToString();
        }

        /// <summary>
        /// Returns the current selected calculations
        /// </summary>
        /// <returns></returns>
        public Calculations[] GetCalculations()
        {
            // Returns the sheet's own array rather than a copy, so changes made to it by the
            // caller change what later fills compute.
            return _Calculations;
        }

        /// <summary>
        /// Sets the calculation used for a specific column
        /// </summary>
        /// <param name="calc"></param>
        /// <param name="pos"></param>
        public void SetCalculation(Calculations calc, int pos)
        {
            // A position outside the array is ignored without error. Position 0 maps to sheet
            // column 1 because column 0 holds the row labels; as in SetCalculations, the data rows
            // are not rebuilt.
            if (pos < 0 || pos >= _Calculations.Length)
            {
                return;
            }
            _Calculations[pos] = calc;
            Cells[0, pos + 1].Value = _Calculations[pos].ToString();

        }

        /// <summary>
        /// Gets the relation on which the sheet is based
        /// </summary>
        public Api.Relation Relation
        {
            get
            {
                return _Relation;
            }
        }



        /// <summary>
        /// Returns the total height in screen units of the spread 
        /// when all rows are visible
        /// </summary>
        public int Height
        {
            get
            {
                // Adds the heights of both column header rows and every data row, then rounds up.
                // For example, two header rows of 20 and three data rows of 20.5 sum to 101.5,
                // giving 102. SetWidth compares this value with the spread height to decide
                // whether a vertical scrollbar will take space.
                float h = 0L;
                for(int r=0;r<ColumnHeader.RowCount;r++)
                {
                    h += ColumnHeader.Rows[r].Height;
                }
                for (int r = 0; r < Rows.Count; r++)
                {
                    h +=  Rows[r].Height;
                }
                return (int)Math.Ceiling(h);
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Keeps the column split in step with every change of the spread's size.
        /// </summary>
        private void _Spread_Resize(object sender, EventArgs e)
        {
            SetWidth();
        }

        /// <summary>
        /// Gives column 0 its preferred text width and shares the rest evenly among the value
        /// columns, handing out the remainder of the integer division one pixel at a time from
        /// column 1. Example: width 503 and a first column of 120 leave 383; 383 / 4 = 95 each with
        /// remainder 3, so columns 1 to 3 get 96 and column 4 gets 95.
        /// </summary>
        internal void SetWidth()
        {
            int width = _Spread.Width;
            // When all rows together are taller than the spread, a vertical scrollbar will appear,
            // so its width is removed from the space to share.
            if (Height > _Spread.Height)
            {
                //remove a bit for a scrollbar;
                width = width - SystemInformation.VerticalScrollBarWidth;
            }
            int[] colwidth = new int[ColumnCount];
            colwidth[0] =(int) Math.Ceiling(GetFirstColumnWidth());
            int remaining = width - colwidth[0];
            for (int c = 1; c < colwidth.Length; c++)
            {
                colwidth[c] = (width - colwidth[0]) / (ColumnCount - 1);
                remaining -= colwidth[c];
            }

            // After the even split the remainder is smaller than the number of value columns, so
            // one pass from column 1 uses it up. If the first column is wider than the spread, the
            // remainder is zero or negative and the loop does not run.
            int colstoadd = 1;
            while (remaining > 0)
            {
                colwidth[colstoadd] += 1;
                remaining--;
                colstoadd++;
                if (colstoadd > ColumnCount - 1)
                {
                    break;
                }
            }

            for (int c = 0; c < ColumnCount; c++)
            {
                // Widths that come out tiny or negative, which happens when the first column alone
                // is wider than the spread, are raised to 10.
                Columns[c].Width = Math.Max(10.0F, colwidth[c]);
            }

        }

        #endregion

        #region Event handlers
        /// <summary>
        /// Reacts only to the calculation combos in row 0 from column 1 on; sheet column n maps to
        /// calculation index n - 1.
        /// </summary>
        private void spread_ComboSelChange(object sender, EditorNotifyEventArgs e)
        {
            //only done on the first row
            if (e.Row == 0 && e.Column>0)
            {
                // The cell value is the item data of the chosen entry, which is an enum name, so
                // Enum.Parse maps it back; the separator entry yields None.
                _Calculations[e.Column-1] = (Calculations) Enum.Parse(typeof(Calculations), (string)Cells[e.Row, e.Column].Value);
                // Clearing the flag is required because FillWithData returns at once while _Filled
                // is true.
                _Filled = false;
                FillWithData();
            }
        }
        
        #endregion
        #region Private functions

        /// <summary>
        /// Cleans up
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Handlers are removed with new delegate instances, which still match the ones added
            // because delegate equality compares target and method.
            if (_Spread != null)
            {
                _Spread.ComboSelChange -= new EditorNotifyEventHandler(spread_ComboSelChange);
                _Spread.Resize -= new EventHandler(_Spread_Resize);
            }
            base.Dispose(disposing);
            // Fonts are freed only on explicit disposal, while the layers below are closed in
            // either case, but only those a constructor loaded.
            if (disposing)
            {
                _CaptionFont.Dispose();
                _Caption2Font.Dispose();
                _Caption3Font.Dispose();
                _TextFont.Dispose();
            }
            if (_CloseSourceLayer)
            {
                _SourceLayer.Project.CloseResource(_SourceLayer);
            }
            if (_CloseTargetLayer)
            {
                _TargetLayer.Project.CloseResource(_TargetLayer);
            }
            if (_CloseCompareLayer)
            {
                _CompareLayer.Project.CloseResource(_CompareLayer);
            }
        }


        /// <summary>
        /// Loads data of columns from the layer 
        /// </summary>
        private void GetColumns()
        {
            // Fetches group definitions for the target layer and, when one is set, the compare
            // layer; compare groups are later matched to target groups by GroupKey.
            _GroupProperties=DataManager.DataManagerInstance.GetGroupProperties(_TargetLayer);
            if (_CompareLayer != null)
            {
                _CompareGroups = DataManager.DataManagerInstance.GetGroupProperties(_CompareLayer);
            }
        }

        /// <summary>
        /// Returns the preferred width in points for the first column
        /// considering all texts from the spread
        /// </summary>
        /// <returns></returns>
        private float GetFirstColumnWidth()
        {
            // Header cell [0,0] holds the layer name and spans three columns, so its text is
            // blanked while column 0's preferred width is measured, which keeps that text out of
            // the measurement, and is then restored. The result gets a 10 percent margin, so for
            // example 100 becomes 110.
            string tempHeaderText=  "";
            tempHeaderText = this.ColumnHeader.Cells[0, 0].Text;
            this.ColumnHeader.Cells[0, 0].Text = "";
            float ret=base.GetPreferredColumnWidth(0);
            this.ColumnHeader.Cells[0, 0].Text = tempHeaderText;
            return ret* 1.1f;
        }

        /// <summary>
        /// Configures the number of rows and columns, the layout, etc.
        /// </summary>
        private void ConfigureSheet()
        {
            // Five columns: labels in column 0 and one value column for each of the four
            // calculations.
            this.ColumnCount = 5;
            int rows=0;
            // Counts one caption row plus one row per column for each Statistics or Ranges group,
            // and the same again for its matching compare group. Example: a group of 3 columns
            // with a compare group of 3 columns needs 4 + 4 = 8 rows, and the combo row 0 brings
            // RowCount to 9. FillWithData writes rows in exactly this pattern.
            foreach (ColumnGroupProperties ag in _GroupProperties)
            {
                if (ag.ReportType == ColumnGroupReportType.Statistics || ag.ReportType==ColumnGroupReportType.Ranges)
                {
                    rows += ag.ColumnKeys.Length + 1;
                    ColumnGroupProperties comparegroup = FindGroupInCompare(ag);
                    if (comparegroup != null)
                    {
                        rows += comparegroup.ColumnKeys.Length + 1;
                    }
                }
            }
            this.RowCount = rows + 1;
            // No row header column. The column header has two rows: the first holds the layer name
            // and the object count, and the second is blank.
            RowHeader.ColumnCount = 0;
            ColumnHeader.RowCount = 2;
            ColumnHeader.Cells[0, 0].Text = _TargetLayer.Name;
            ColumnHeader.Cells[0, 0].HorizontalAlignment = CellHorizontalAlignment.Left;
            ColumnHeader.Cells[0, 0].Font = _CaptionFont;
            // Shows how many target objects are selected, passed as the format argument of the
            // localized string.
            this.ColumnHeader.Cells[0, 3].Text = DataManager.StringTable.Get("DataBrowserObjectsChosen", _TargetObjectKeys.Length);
            this.ColumnHeader.Cells[0,3].Font = _Caption2Font;
            this.ColumnHeader.Cells[0,3].HorizontalAlignment = CellHorizontalAlignment.Center;
            // The layer name spans columns 0 to 2 and the object count spans columns 3 and 4,
            // filling the five columns.
            this.ColumnHeader.Cells[0, 0].ColumnSpan = 3;
            this.ColumnHeader.Cells[0, 3].ColumnSpan = 2;
            this.ColumnHeader.Cells[0, 0, 1, ColumnCount - 1].Border = new EmptyBorder();
            this.ColumnHeader.Cells[1, 0, 1, 3].Text = "";
            // Stops the spread from putting automatic column labels in header cells, leaving only
            // the texts set here.
            this.ColumnHeader.AutoText = HeaderAutoText.Never;
            // Freezing row 0 keeps the calculation combos in view while the data rows scroll.
            FrozenRowCount = 1;

            // The combo shows localized captions but stores the matching enum name as the cell
            // value, because EditorValue is set to ItemData. Items and ItemData are paired by
            // index, so an entry added to one list must be added at the same place in the other;
            // the last entry pairs the separator text with None.
            ComboBoxCellType colAggregate = new ComboBoxCellType();
            colAggregate.Editable = false;
            colAggregate.Items = new string[] { 
                DataManager.StringTable.Get("DataBrowser"+Calculations.Sum.ToString()), 
                DataManager.StringTable.Get("DataBrowser" + Calculations.Avg.ToString()),
                DataManager.StringTable.Get("DataBrowser"+Calculations.Min.ToString()),
                DataManager.StringTable.Get("DataBrowser"+Calculations.Max.ToString()),
                DataManager.StringTable.Get("DataBrowser"+Calculations.Median.ToString()),
                DataManager.StringTable.Get("DataBrowser"+Calculations.Density.ToString()),                
                DataManager.StringTable.Get("DataBrowser"+Calculations.PercentageOfColumn.ToString()),
                DataManager.StringTable.Get("DataBrowser"+Calculations.PercentageOfGroup.ToString()),
                DataManager.StringTable.Get("DataBrowser"+Calculations.StandardDeviationAbs.ToString()),
                DataManager.StringTable.Get("DataBrowser"+Calculations.StandardDeviationRel.ToString()),
                DataManager.StringTable.Get("DataBrowser"+Calculations.Quantil25.ToString()),
                DataManager.StringTable.Get("DataBrowser"+Calculations.Quantil75.ToString()),
                DataManager.StringTable.Get("----------")
            };
            colAggregate.ItemData = new string[] 
            { 
                Calculations.Sum.ToString(), Calculations.Avg.ToString(), Calculations.Min.ToString(),Calculations.Max.ToString(), Calculations.Median.ToString(),
                Calculations.Density.ToString(),Calculations.PercentageOfColumn.ToString(), Calculations.PercentageOfGroup.ToString(),
                Calculations.StandardDeviationAbs.ToString(), Calculations.StandardDeviationRel.ToString(),Calculations.Quantil25.ToString(),Calculations.Quantil75.ToString(),
                Calculations.None.ToString()};
            colAggregate.EditorValue = EditorValue.ItemData;

            Cells[0, 0].Text = DataManager.StringTable.Get("DataBrowserDataCaption");
            Cells[0, 0].HorizontalAlignment = CellHorizontalAlignment.Left;
            // Each value column's combo starts on the calculation currently chosen for that
            // column.
            for (int c = 0; c < _Calculations.Length; c++)
            {
                Cells[0, c + 1].CellType = colAggregate;
                Cells[0, c + 1].Value = _Calculations[c].ToString();
            }
            Cells[0, 1,0,4].HorizontalAlignment = CellHorizontalAlignment.Center;
            Cells[0, 0,0,4].Font = _Caption2Font;            


            //column header formatting
            ColumnHeader.Rows[0].BackColor = Color.FromArgb(247, 247, 247);
            ColumnHeader.Rows[1].BackColor = Color.FromArgb(255, 255, 255);
            Rows[0].BackColor = Color.FromArgb(247, 247, 247);
            this.ColumnHeader.HorizontalGridLine = new GridLine(GridLineType.None);
            this.ColumnHeader.VerticalGridLine = new GridLine(GridLineType.None);
            // All cells are locked, then the row 0 combo cells from column 1 on are unlocked, so
            // the calculation choices are the only editable cells.
            if (RowCount > 0 && ColumnCount > 0)
            {
                Cells[0, 0, RowCount - 1, ColumnCount - 1].Locked = true;
                Cells[0, 1, 0, ColumnCount - 1].Locked = false;
            }
            //whole grid
            VerticalGridLine = new GridLine(GridLineType.None);
            HorizontalGridLine = new GridLine(GridLineType.None);

        }

        /// <summary>
        /// Clears the sheet and fills it with data
        /// </summary>
        public void FillWithData()
        {
            // Returns at once while _Filled is true. The combo handler clears the flag before
            // calling, so that a changed calculation takes effect.
            if (_Filled)
            {
                return;
            }
            // Clears everything below row 0, formatting included, leaving the combo row intact;
            // the cell type and font of each written cell are set again below.
            this.ClearRange(1, 0, RowCount, ColumnCount, false);
            if (_GroupProperties.Length > 0)
            {
                // c is the next sheet row to write, starting below the combo row. It advances once
                // for each caption row and once for each column row.
                int c = 1;
                for (int pos = 0; pos < _GroupProperties.Length; pos++)
                {
                    if (_GroupProperties[pos].ReportType == ColumnGroupReportType.Statistics || _GroupProperties[pos].ReportType == ColumnGroupReportType.Ranges)
                    {
                        Cells[c, 0].Text = _GroupProperties[pos].GroupName;
                        this.Cells[c, 0, c, ColumnCount - 1].Font = _Caption3Font;
                        c++;
                        // Computes the group's statistics for the selected target objects. The
                        // arrays read below, such as Sums and Avgs, are indexed by the same column
                        // index ci as ColumnNames.
                        _GroupProperties[pos].FillWithData(_TargetObjectKeys);
                        for (int ci = 0; ci < _GroupProperties[pos].ColumnKeys.Length; ci++)
                        {
                            Cells[c, 0].Text = _GroupProperties[pos].ColumnNames[ci];
                            // Fills value columns 1 to 4 with the statistic chosen for each. Every
                            // cell gets a new suffix cell type whose decimal places come from that
                            // column's Decimals entry, unless a case fixes them.
                            for (int cagg = 0; cagg < _Calculations.Length; cagg++)
                            {
                                switch (_Calculations[cagg])
                                {
                                    case Calculations.Sum:
                                        Cells[c, cagg + 1].Value = _GroupProperties[pos].Sums[ci];
                                        Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = _GroupProperties[pos].Decimals[ci];
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).Suffix = "";
                                        break;
                                    case Calculations.Min:
                                        Cells[c, cagg + 1].Value = _GroupProperties[pos].Mins[ci];
                                        Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = _GroupProperties[pos].Decimals[ci];
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).Suffix = "";
                                        break;
                                    case Calculations.Max:
                                        Cells[c, cagg + 1].Value = _GroupProperties[pos].Maxs[ci];
                                        Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = _GroupProperties[pos].Decimals[ci];
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).Suffix = "";
                                        break;
                                    case Calculations.Avg:
                                        Cells[c, cagg + 1].Value = _GroupProperties[pos].Avgs[ci];
                                        Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = _GroupProperties[pos].Decimals[ci];
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).Suffix = "";
                                        break;
                                    case Calculations.Median:
                                        Cells[c, cagg + 1].Value = _GroupProperties[pos].Medians[ci];
                                        Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = _GroupProperties[pos].Decimals[ci];
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).Suffix = "";
                                        break;
                                    case Calculations.Density:
                                        // Density is per square distance display unit (the Api gives
                                        // areas in it). The suffix names that unit.
                                        Cells[c, cagg + 1].Value = _GroupProperties[pos].Density[ci];
                                        Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = _GroupProperties[pos].Decimals[ci];
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).Suffix = DataManager.StringTable.Get("DataBrowserDensitySuffix",
                                            GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits));
                                        break;
                                    // Percentages use two fixed decimal places instead of the
                                    // column's own decimals, and no suffix is set for them.
                                    case Calculations.PercentageOfGroup:
                                        Cells[c, cagg + 1].Value = _GroupProperties[pos].PercentageOfGroup[ci];
                                        Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = 2;
                                        break;
                                    case Calculations.PercentageOfColumn:
                                        Cells[c, cagg + 1].Value = _GroupProperties[pos].PercentageOfColumn[ci];
                                        Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = 2;
                                        break;
                                    case Calculations.StandardDeviationAbs:
                                        Cells[c, cagg + 1].Value = _GroupProperties[pos].StandardDeviationAbs[ci];
                                        Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = _GroupProperties[pos].Decimals[ci];
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).Suffix = "";
                                        break;
                                    case Calculations.StandardDeviationRel:
                                        Cells[c, cagg + 1].Value = _GroupProperties[pos].StandardDeviationRel[ci];
                                        Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = 2;
                                        break;
                                    case Calculations.Quantil25:
                                        Cells[c, cagg + 1].Value = _GroupProperties[pos].Quantil25[ci];
                                        Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = _GroupProperties[pos].Decimals[ci];
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).Suffix = "";
                                        break;
                                    case Calculations.Quantil75:
                                        Cells[c, cagg + 1].Value = _GroupProperties[pos].Quantil75[ci];
                                        Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = _GroupProperties[pos].Decimals[ci];
                                        ((MySuffixCellType)Cells[c, cagg + 1].CellType).Suffix = "";
                                        break;
                                    // None writes an empty text cell, and a calculation without a
                                    // case leaves the cleared cell empty.
                                    case Calculations.None:
                                        Cells[c, cagg + 1].Value = "";
                                        Cells[c, cagg + 1].CellType = new TextCellType();
                                        break;
                                    default:
                                        break;

                                }
                            }
                            // Value cells of each column row get a white background, unlike the
                            // grey combo row.
                            Cells[c, 0, c, ColumnCount - 1].Font = _TextFont;
                            Cells[c, 1, c, 4].BackColor = Color.White;
                            c++;

                        }
                        // The compare block for this group follows directly after its column rows,
                        // in the same order in which ConfigureSheet counted them.
                        ColumnGroupProperties comparegroup = FindGroupInCompare(_GroupProperties[pos]);
                        if (comparegroup != null)
                        {
                            // The compare group's statistics are computed over the compare layer's
                            // own selected objects.
                            comparegroup.FillWithData(_CompareObjectKeys);
                            // Caption row naming the compare layer, spanning all five columns.
                            Cells[c, 0].Text = DataManager.StringTable.Get("CompareWith", _CompareLayer.Name);
                            Cells[c, 0].ColumnSpan = ColumnCount;
                            Cells[c, 0, c, ColumnCount - 1].Font = _Caption3Font;
                            c++;
                            // Compare rows repeat the target switch using the compare group's
                            // arrays, so both blocks show the same calculations in the same
                            // columns.
                            for (int ci = 0; ci < comparegroup.ColumnKeys.Length; ci++)
                            {
                                Cells[c, 0].Text = comparegroup.ColumnNames[ci];
                                for (int cagg = 0; cagg < _Calculations.Length; cagg++)
                                {
                                    switch (_Calculations[cagg])
                                    {
                                        case Calculations.Sum:
                                            Cells[c, cagg + 1].Value =comparegroup.Sums[ci];
                                            Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = comparegroup.Decimals[ci];
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).Suffix = "";
                                            break;
                                        case Calculations.Min:
                                            Cells[c, cagg + 1].Value = comparegroup.Mins[ci];
                                            Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = comparegroup.Decimals[ci];
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).Suffix = "";
                                            break;
                                        case Calculations.Max:
                                            Cells[c, cagg + 1].Value = comparegroup.Maxs[ci];
                                            Cells[c, cagg + 1].CellType = new NumberCellType();
                                            Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = comparegroup.Decimals[ci];
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).Suffix = "";
                                            break;
                                        case Calculations.Avg:
                                            Cells[c, cagg + 1].Value = comparegroup.Avgs[ci];
                                            Cells[c, cagg + 1].CellType = new NumberCellType();
                                            Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = comparegroup.Decimals[ci];
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).Suffix = "";
                                            break;
                                        case Calculations.Median:
                                            Cells[c, cagg + 1].Value = comparegroup.Medians[ci];
                                            Cells[c, cagg + 1].CellType = new NumberCellType();
                                            Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = comparegroup.Decimals[ci];
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).Suffix = "";
                                            break;
                                        case Calculations.Density:
                                            Cells[c, cagg + 1].Value = comparegroup.Density[ci];
                                            Cells[c, cagg + 1].CellType = new NumberCellType();
                                            Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = comparegroup.Decimals[ci];
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).Suffix = DataManager.StringTable.Get("DataBrowserDensitySuffix",
                                            GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits));
                                            break;
                                        case Calculations.PercentageOfGroup:
                                            Cells[c, cagg + 1].Value = comparegroup.PercentageOfGroup[ci];
                                            Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = 2;
                                            break;
                                        case Calculations.PercentageOfColumn:
                                            Cells[c, cagg + 1].Value = comparegroup.PercentageOfColumn[ci];
                                            Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = 2;
                                            break;
                                        case Calculations.StandardDeviationAbs:
                                            Cells[c, cagg + 1].Value = comparegroup.StandardDeviationAbs[ci];
                                            Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = comparegroup.Decimals[ci];
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).Suffix = "";
                                            break;
                                        case Calculations.StandardDeviationRel:
                                            Cells[c, cagg + 1].Value = comparegroup.StandardDeviationRel[ci];
                                            Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = 2;
                                            break;

                                        case Calculations.Quantil25:
                                            Cells[c, cagg + 1].Value = comparegroup.Quantil25[ci];
                                            Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = comparegroup.Decimals[ci];
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).Suffix = "";
                                            break;
                                        case Calculations.Quantil75:
                                            Cells[c, cagg + 1].Value = comparegroup.Quantil75[ci];
                                            Cells[c, cagg + 1].CellType = new MySuffixCellType();
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).DecimalPlaces = comparegroup.Decimals[ci];
                                            ((MySuffixCellType)Cells[c, cagg + 1].CellType).Suffix = "";
                                            break;
                                        case Calculations.None:
                                            Cells[c, cagg + 1].Value = "";
                                            Cells[c, cagg + 1].CellType = new TextCellType();
                                            break;
                                        default:
                                            break;

                                    }
                                }
                                Cells[c, 0, c, ColumnCount - 1].Font = _TextFont;
                                Cells[c, 1, c, 4].BackColor = Color.White;
                                c++;

                            }
                        }
                    }
                }
            }
            // Reapplies the lock pattern from ConfigureSheet after the clear above, which was not
            // limited to data.
            if (RowCount > 0 && ColumnCount > 0)
            {
                Cells[0, 0, RowCount - 1, ColumnCount - 1].Locked = true;
                Cells[0, 1, 0, ColumnCount - 1].Locked = false;
            }
            
            // Marks the sheet as current, so later calls return at once until the flag is cleared.
            _Filled = true;
        }

        /// <summary>
        /// Find which of the column groups in the comparison layer corresponds to
        /// that in the base layer
        /// </summary>
        /// <param name="gp"></param>
        /// <returns></returns>
        private ColumnGroupProperties FindGroupInCompare(ColumnGroupProperties gp)
        {
            // Without a compare layer there are no compare groups, so no group has a match.
            if (_CompareGroups == null)
            {
                return null;
            }
            foreach (ColumnGroupProperties current in _CompareGroups)
            {
                // Groups are matched by GroupKey, not by name or position, and the first match is
                // returned.
                if (current.GroupKey == gp.GroupKey)
                {
                    return current;
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Null unless the second constructor received a compare layer.
        /// </summary>
        private Api.Layer _CompareLayer;
        int[] _CompareObjectKeys;
        private ColumnGroupProperties[] _CompareGroups;
        /// <summary>
        /// Set by a constructor only when it loaded that layer itself, so Dispose closes exactly
        /// those layers.
        /// </summary>
        bool _CloseCompareLayer;
        bool _CloseSourceLayer;
        bool _CloseTargetLayer;

        /// <summary>
        /// True once FillWithData has written the data rows for the current calculations.
        /// </summary>
        bool _Filled = false;
    }
}
#pragma warning restore 1591
