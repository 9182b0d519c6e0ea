/*
 * Builds a read-only spreadsheet that shows, per owner, how the selected district suggestions
 * change each column value and how much closer they bring the owner to its target. Init stores the
 * layer, column keys and suggestion list. InitValues then sums the suggestion column values per
 * from owner, to owner and column, and collects the owners involved. InitColumns writes the sheet
 * from those two collections, so nothing appears until Init has run. Column widths are recomputed
 * whenever the grid is resized, and column 2 gets a floating tooltip.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces.District;
using System.Globalization;

namespace SymeLor.GeoMarketing.DistrictApi
{
    /// <summary>
    /// Shows the value changes per owner caused by the selected suggestions.
    /// </summary>
    internal partial class SuggestionsValues : UserControl
    {
        /// <summary>
        /// Totals of each suggestion column value, keyed by from owner, to owner and column key;
        /// several suggestions between the same pair of owners add into one entry.
        /// </summary>
        private Dictionary<SuggestionKey, double> _Sums = new Dictionary<SuggestionKey, double>();
        /// <summary>
        /// Owner-layer object indices of every owner named by a selected suggestion, in order of
        /// first appearance and without duplicates; -1 stands for a suggestion side with a negative
        /// owner key.
        /// </summary>
        private List<int> _OwnerIndices = new List<int>();

        private Layer _BaseLayer;
        private string[] _ColumnKeys;
        private IDistrictFacade _DistrictBackend;
        private DistrictManager _DistrictManager;
        private IDistrictSuggestionList _SuggestionList;
        /// <summary>
        /// Positions in _SuggestionList of the suggestions to evaluate.
        /// </summary>
        private int[] _Indices;

        /// <summary>
        /// Holds Int32.MinValue as invariant text until Init overwrites it with the caller's column
        /// key.
        /// </summary>
        private string _BaseLayerDescriptionColumnKey = Int32.MinValue.ToString(NumberFormatInfo.InvariantInfo);
        private string _OwnerLayerDescriptionColumnKey = Int32.MinValue.ToString(NumberFormatInfo.InvariantInfo);

        public SuggestionsValues()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes all inputs in one call and rebuilds the sheet; InitValues must run before
        /// InitColumns because the sheet is written from _Sums and _OwnerIndices.
        /// </summary>
        public void Init(
            DistrictManager dm, Layer baseLayer, string[] columnKeys,
            IDistrictFacade districtBackend, IDistrictSuggestionList suggestionList,
            int[] indices,
            string baseColKey, string ownerColKey)
        {
            _DistrictManager = dm;
            _BaseLayer = baseLayer;
            _ColumnKeys = columnKeys;
            _DistrictBackend = districtBackend;
            _SuggestionList = suggestionList;
            _Indices = indices;
            _BaseLayerDescriptionColumnKey = baseColKey;
            _OwnerLayerDescriptionColumnKey = ownerColKey;

            InitValues();
            InitColumns();
        }

        /// <summary>
        /// Clear all data.
        /// </summary>
        public void Clear()
        {
            // Only the rows are removed; _Sums and _OwnerIndices keep their values until the next
            // Init.
            fpSpread1_Sheet1.RowCount = 0;
        }

        /// <summary>
        /// Both collections are cleared first, so a repeated Init does not add onto earlier totals.
        /// </summary>
        private void InitValues()
        {
            _Sums.Clear();
            _OwnerIndices.Clear();
            for (int j = 0; j < _Indices.Length; j++)
            {
                for (int i = 0; i < _ColumnKeys.Length; i++)
                {
                    // GetColumnValue is called with the position in _ColumnKeys, so the keys must
                    // follow the suggestion list's column order. Example: two suggestions from
                    // owner 5 to owner 7 with values 10 and 4 in column "A" leave one entry (5, 7,
                    // "A") = 14.
                    SuggestionKey key = new SuggestionKey(_SuggestionList[_Indices[j]].FromOwner, _SuggestionList[_Indices[j]].ToOwner, _ColumnKeys[i]);
                    if (_Sums.ContainsKey(key))
                    {
                        _Sums[key] += _SuggestionList[_Indices[j]].GetColumnValue(i);
                    }
                    else
                    {
                        _Sums.Add(key, _SuggestionList[_Indices[j]].GetColumnValue(i));
                    }
                }

                // A negative owner key is not looked up and stays at index -1, which later
                // produces the not-matched row.
                int fromOwnerIndex = -1;
                if (_SuggestionList[_Indices[j]].FromOwner >= 0)
                {
                    fromOwnerIndex = _BaseLayer.OwnerLayer.GetObjectIndex(_SuggestionList[_Indices[j]].FromOwner);
                }

                int toOwnerIndex = -1;
                if (_SuggestionList[_Indices[j]].ToOwner >= 0)
                {
                    toOwnerIndex = _BaseLayer.OwnerLayer.GetObjectIndex(_SuggestionList[_Indices[j]].ToOwner);
                }

                // The Contains checks keep each owner, including -1, in the list once, however
                // many suggestions mention it.
                if (!_OwnerIndices.Contains(fromOwnerIndex))
                {
                    _OwnerIndices.Add(fromOwnerIndex);
                }

                if (!_OwnerIndices.Contains(toOwnerIndex))
                {
                    _OwnerIndices.Add(toOwnerIndex);
                }
            }
        }

        /// <summary>
        /// The sheet is reset to zero rows before writing, so repeated Init calls do not stack
        /// tables; the final lock relies on InsertOwnerChanges always adding at least the title and
        /// header rows, otherwise the range would end at row -1.
        /// </summary>
        private void InitColumns()
        {
            // linksbuendiger Text für die erste Darstellungsspalte.
            fpSpread1_Sheet1.Columns[0, fpSpread1_Sheet1.Columns.Count - 1].CellType = new TextCellType();

            // Ueberschriften
            Font normalFont = fpSpread1.Font;
            // Heading fonts: two points larger for the title row, one point larger for the header
            // and owner rows, both bold.
            Font f4 = new Font(normalFont.FontFamily, normalFont.Size + 2.0f, FontStyle.Bold);
            Font f2 = new Font(normalFont.FontFamily, normalFont.Size + 1.0f, FontStyle.Bold);

            fpSpread1_Resize();
            fpSpread1_Sheet1.RowCount = 0;

            InsertOwnerChanges(f4, f2);

            // jetzt sperren
            fpSpread1_Sheet1.Cells[0, 0, (fpSpread1_Sheet1.RowCount - 1), fpSpread1_Sheet1.Columns.Count - 1].Locked = true;
        }

        /// <summary>
        /// Splits the usable width evenly over the columns and gives the rounding remainder to the
        /// last one. Example: a width of 617 with a 17-pixel scroll bar and 2-pixel 3D borders
        /// leaves 617 - 17 - 4 = 596; with 3 columns the first two get 198 each and the last gets
        /// 596 - 396 = 200.
        /// </summary>
        private void fpSpread1_Resize(object sender, EventArgs e)
        {
            int verticalScrollBarWidth = fpSpread1.VerticalScrollBarWidth;
            // A width of -1 from the control is replaced by the system scroll bar width before it
            // is subtracted.
            if (verticalScrollBarWidth == -1)
            {
                verticalScrollBarWidth = SystemInformation.VerticalScrollBarWidth;
            }

            double width = fpSpread1.Width - verticalScrollBarWidth - 2 * SystemInformation.Border3DSize.Width;
            fpSpread1_Sheet1.Columns[0, fpSpread1_Sheet1.Columns.Count - 2].Width = (int)(width / fpSpread1_Sheet1.Columns.Count);
            fpSpread1_Sheet1.Columns[fpSpread1_Sheet1.Columns.Count - 1].Width = (int)(width - (int)(width / fpSpread1_Sheet1.Columns.Count) * (fpSpread1_Sheet1.Columns.Count - 1));

            fpSpread1_Sheet1.Columns[0, fpSpread1_Sheet1.Columns.Count - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
        }

        /// <summary>
        /// Appends a title row, a header row, then for each owner a name row followed by one row
        /// per column key holding the absolute change and the percentage change against the owner's
        /// target.
        /// </summary>
        private void InsertOwnerChanges(Font f4, Font f2)
        {
            int row = fpSpread1_Sheet1.RowCount;
            fpSpread1_Sheet1.RowCount++;
            fpSpread1_Sheet1.AddSpanCell(row, 0, 1, 3);
            fpSpread1_Sheet1.Cells[row, 0].Text = DistrictManager.StringTable.Get("SuggestionValues_CompareOwner");
            fpSpread1_Sheet1.Cells[row, 0].Font = f4;
            fpSpread1_Sheet1.Rows[row].BackColor = Color.White;

            row = fpSpread1_Sheet1.RowCount;
            fpSpread1_Sheet1.RowCount++;
            fpSpread1_Sheet1.Cells[row, 0].Text = DistrictManager.StringTable.Get("SuggestionValues_Column");
            fpSpread1_Sheet1.Cells[row, 1].Text = DistrictManager.StringTable.Get("SuggestionValues_AbsoluteChange");
            fpSpread1_Sheet1.Cells[row, 2].Text = DistrictManager.StringTable.Get("SuggestionValues_RelativeChange");
            fpSpread1_Sheet1.Cells[row, 1, row, 2].HorizontalAlignment = CellHorizontalAlignment.Right;
            fpSpread1_Sheet1.Rows[row].Font = f2;
            fpSpread1_Sheet1.Rows[row].BackColor = Color.White;

            List<SuggestionKey> sortedKeys = new List<SuggestionKey>();
            sortedKeys.AddRange(_Sums.Keys);
            // Sorting fixes the order in which matching sums are added below; it uses
            // SuggestionKey's own ordering.
            sortedKeys.Sort();

            int descriptionColumnIndex = _BaseLayer.OwnerLayer.Columns[_OwnerLayerDescriptionColumnKey].Index;
            for (int j = 0; j < _OwnerIndices.Count; j++)
            {
                int i = _OwnerIndices[j];

                // For index -1 the owner key stays -1, so the loop below totals exactly the sums
                // whose from or to owner is -1.
                int ownerKey = -1;
                if (i >= 0)
                {
                    ownerKey = _BaseLayer.OwnerLayer.GetObjectKey(i);
                }

                row = fpSpread1_Sheet1.RowCount;
                fpSpread1_Sheet1.RowCount++;
                fpSpread1_Sheet1.AddSpanCell(row, 0, 1, 5);
                if (i < 0)
                {
                    // is TCM-level or SubstituteMember was not matched
                    fpSpread1_Sheet1.Cells[row, 0].Text = DistrictManager.StringTable.Get("SuggestionValues_MemberNotMatched");
                }
                else
                {
                    fpSpread1_Sheet1.Cells[row, 0].Text = DistrictManager.StringTable.Get("SuggestionValues_Member", _BaseLayer.OwnerLayer.GetFormattedValue(i, descriptionColumnIndex));
                }
                fpSpread1_Sheet1.Cells[row, 0].Font = f2;
                fpSpread1_Sheet1.Cells[row, 0].CellType = new TextCellType();

                for (int l = 0; l < _ColumnKeys.Length; l++)
                {
                    string key = _ColumnKeys[l];
                    double changeInOwner = 0.0;
                    // The owner loses what it gives away and gains what it receives. Example: sums
                    // (5 to 7, "A") = 14 and (3 to 5, "A") = 6 give owner 5 a change of -14 + 6 =
                    // -8.
                    for (int k = 0; k < sortedKeys.Count; k++)
                    {
                        if (sortedKeys[k].FromOwner == ownerKey && sortedKeys[k].ColumnKey == key)
                        {
                            changeInOwner -= _Sums[sortedKeys[k]];
                        }
                        else if (sortedKeys[k].ToOwner == ownerKey && sortedKeys[k].ColumnKey == key)
                        {
                            changeInOwner += _Sums[sortedKeys[k]];
                        }
                    }

                    row = fpSpread1_Sheet1.RowCount;
                    fpSpread1_Sheet1.RowCount++;
                    fpSpread1_Sheet1.Cells[row, 0].Text = _BaseLayer.Columns[key].Name;
                    fpSpread1_Sheet1.Cells[row, 0].CellType = new TextCellType();
                    // The absolute change uses the column's own decimal places; DecimalPlaces 2
                    // gives format F2 and, for the example above, the text -8.00.
                    fpSpread1_Sheet1.Cells[row, 1].Text = changeInOwner.ToString("F" + _BaseLayer.Columns[key].DecimalPlaces);
                    fpSpread1_Sheet1.Cells[row, 1].CellType = new TextCellType();

                    double value = 0.0;
                    double valueBefore = value;
                    double valueAfter = value;
                    double percentDiff = value;
                    // The percentage is how much the distance to the target shrinks, relative to
                    // the target. Example: value 80, target 100, change +15 gives before 20, after
                    // 5 and (20 - 5) / 100 * 100 = 15.00%; a change that moves the value away from
                    // the target gives a negative percentage.
                    if (i >= 0 && _SuggestionList.GetOwnerTarget(ownerKey, l) != 0.0)
                    {
                        valueBefore = Math.Abs(_SuggestionList.GetOwnerValue(ownerKey, l) - _SuggestionList.GetOwnerTarget(ownerKey, l));
                        valueAfter = Math.Abs((_SuggestionList.GetOwnerValue(ownerKey, l) + changeInOwner) - _SuggestionList.GetOwnerTarget(ownerKey, l));
                        percentDiff = (valueBefore - valueAfter) / _SuggestionList.GetOwnerTarget(ownerKey, l) * 100.0;
                        string text = percentDiff.ToString("F2") + "%";
                        fpSpread1_Sheet1.Cells[row, 2].Text = text;
                    }
                    else
                    {
                        // An unmatched owner, or one with a zero target, has no target to compare against.
                        fpSpread1_Sheet1.Cells[row, 2].Text = "-";
                    }

                    fpSpread1_Sheet1.Cells[row, 1, row, 2].HorizontalAlignment = CellHorizontalAlignment.Right;
                }
            }
        }

        #region

        private void fpSpread1_Resize()
        {
        }

        /// <summary>
        /// Shows the explanatory tooltip only over column 2 cells that have text, which covers the
        /// header row, the percentages and the "-" cells.
        /// </summary>
        private void fpSpread1_TextTipFetch(object sender, TextTipFetchEventArgs e)
        {
            if (e.Column == 2 && fpSpread1_Sheet1.Cells[e.Row, e.Column].Text != "")
            {
                e.TipText = DistrictManager.StringTable.Get("SuggestionsPercentOfTargetValue");
                e.ShowTip = true;
            }
        }
        #endregion

    }
}
