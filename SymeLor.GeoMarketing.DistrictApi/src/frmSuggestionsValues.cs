/*
 * Builds a read-only report dialog for a selected subset of district suggestions, shown in a
 * FarPoint spread sheet. The constructor stores its inputs. InitValues then totals each
 * suggestion's column values by (from owner, to owner, column) and collects the owners involved.
 * InitColumns lays out the sheet from those totals: first a per-owner section with old value, new
 * value, target, change and percentage, then a per-member listing of the raw values. The Ok button
 * copies the whole sheet to the clipboard before the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.DistrictApi
{
	internal class frmSuggestionsValues : DefaultModalFormBase
	{
		private Layer _BaseLayer;
		private string[] _ColumnKeys;
		private IDistrictFacade _DistrictBackend;
		
		private DistrictManager _DistrictManager;
		/// <summary>
		/// Totals keyed by from-owner, to-owner and column key; several suggestions moving members
		/// between the same two owners add into one entry.
		/// </summary>
		private readonly Dictionary<SuggestionKey, double> _Sums = new Dictionary<SuggestionKey, double>();
		/// <summary>
		/// Owner-layer object indices, not owner keys, in order of first appearance; this order is
		/// the order of the owner blocks in the sheet. -1 stands for a suggestion side whose owner
		/// key is negative.
		/// </summary>
		private readonly List<int> _OwnerIndices = new List<int>();

		private IContainer components;
		private FpSpread fpSpread1;
		private SheetView fpSpread1_Sheet1;
		private ToolTip toolTip1;
		private Button btnCancel;
		private Button btnOk;


		#region Constructors

		/// <summary>
		/// InitValues must run before InitColumns, because the layout reads _Sums and
		/// _OwnerIndices; both need every field assigned above them.
		/// </summary>
		public frmSuggestionsValues(DistrictManager dm, Layer baseLayer, string[] columnKeys, IDistrictFacade districtBackend, IDistrictSuggestionList suggestionList, int[] indices, string baseColKey, string ownerColKey)
		{
			InitializeComponent();

			_DistrictManager = dm;

			_BaseLayer = baseLayer;
			_ColumnKeys = columnKeys;
			_DistrictBackend = districtBackend;
			_SuggestionList = suggestionList;
			_Indices = indices;
			_BaseLayerDescriptionColumnKey = baseColKey;
			_OwnerLayerDescriptionColumnKey = ownerColKey;
		
            HelpTopic = "SuggestionsValuesDialog.htm";
            InitValues();
			InitColumns();
		}

		#endregion

		#region Init Routines

		private void InitValues()
		{
			// Create Sums of changes per Owner for each column			
			for (int i = 0; i < _Indices.Length; i++)
			{
				for (int j = 0; j < _ColumnKeys.Length; j++)
				{
					// GetColumnValue is read by position j, so the suggestion's values are
					// expected in the same order as _ColumnKeys.
					SuggestionKey key = new SuggestionKey(_SuggestionList[_Indices[i]].FromOwner, _SuggestionList[_Indices[i]].ToOwner, _ColumnKeys[j]);
					
					if (_Sums.ContainsKey(key))
						_Sums[key] += _SuggestionList[_Indices[i]].GetColumnValue(j);
					else
						_Sums.Add(key, _SuggestionList[_Indices[i]].GetColumnValue(j));
				}

				//create missing owner infos in value sum field

				int fromOwnerKey = -1;
				// A negative owner key is not looked up and becomes index -1, which later yields
				// the "member not matched" block.
				if (_SuggestionList[_Indices[i]].FromOwner >= 0)
					fromOwnerKey = _BaseLayer.OwnerLayer.GetObjectIndex(_SuggestionList[_Indices[i]].FromOwner);

				int toOwnerKey = -1;
				if (_SuggestionList[_Indices[i]].ToOwner >= 0)
					toOwnerKey = _BaseLayer.OwnerLayer.GetObjectIndex(_SuggestionList[_Indices[i]].ToOwner);

				// The from and to owners are each checked separately, so an owner appearing on
				// either side of any suggestion gets exactly one block.
				if (!_OwnerIndices.Contains(fromOwnerKey))
				{
					_OwnerIndices.Add(fromOwnerKey);
				}

				if (!_OwnerIndices.Contains(toOwnerKey))
					_OwnerIndices.Add(toOwnerKey);
			}
		}

		private void InitColumns()
		{
			// Every one of the sheet's columns (six, set in InitializeComponent) starts as a text
			// cell.
			fpSpread1_Sheet1.Columns[0, fpSpread1_Sheet1.Columns.Count - 1].CellType = new TextCellType();

			Font headerFont = fpSpread1.Font;
		    var f1 = new Font(headerFont.FontFamily, headerFont.Size + 2, FontStyle.Bold);
            var f2 = new Font(headerFont.FontFamily, headerFont.Size + 1, FontStyle.Bold);

			// Column widths are fixed once here from the control's current width; nothing shown
			// calls this again when the control is resized.
			fpSpread1_Resize();

			// Setting RowCount to 1 leaves row 0 empty as a top margin, so the title goes into row
			// 1.
			fpSpread1_Sheet1.RowCount = 1;
			int rowIndex = fpSpread1_Sheet1.RowCount;

			//title
			fpSpread1_Sheet1.RowCount++;
			// The span covers columns 0 to 4, leaving column 5, the percentage column, outside the
			// span.
			fpSpread1_Sheet1.AddSpanCell(rowIndex, 0, 1, 5);
			fpSpread1_Sheet1.Cells[rowIndex, 0].Text = DistrictManager.StringTable.Get("frmSuggestionValues_SuggestionProperties");
			fpSpread1_Sheet1.Cells[rowIndex, 0].Font = f1;
			fpSpread1_Sheet1.Rows[rowIndex].BackColor = Color.White;

			InsertOwnerChanges(f1, f2);
			
			// One empty row separates the owner section from the member section.
			fpSpread1_Sheet1.RowCount++;

			InsertBaseObjectValues(f1, f2);
			
			//lock everything
			fpSpread1_Sheet1.Cells[0, 0, fpSpread1_Sheet1.RowCount - 1, fpSpread1_Sheet1.Columns.Count - 1].Locked = true;
		}

		#endregion

		private void fpSpread1_Resize()
		{
			try
			{
				int scrollBarWidth = fpSpread1.VerticalScrollBarWidth; 
				if (scrollBarWidth == -1)
					scrollBarWidth = SystemInformation.VerticalScrollBarWidth;
				
                int areaWidth = fpSpread1.Width - scrollBarWidth - 2 * SystemInformation.Border3DSize.Width;
				
				// Integer division happens before the cast. Example: area 605 and 6 columns give
				// 605 / 6 = 100, so the first five columns get 100 each and the last gets 605 -
				// 500 = 105, absorbing the remainder.
				fpSpread1_Sheet1.Columns[0, fpSpread1_Sheet1.Columns.Count - 2].Width = (float)(areaWidth / fpSpread1_Sheet1.Columns.Count);
				fpSpread1_Sheet1.Columns[fpSpread1_Sheet1.Columns.Count - 1].Width = (float)(areaWidth - ((areaWidth / fpSpread1_Sheet1.Columns.Count) * (fpSpread1_Sheet1.Columns.Count - 1)));
				fpSpread1_Sheet1.Columns[0, fpSpread1_Sheet1.Columns.Count - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
			}
			catch (Exception ex)
			{
				// Any layout exception goes to the shared handler instead of aborting the
				// constructor.
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// The caller passes its larger title font as f3 and its smaller header font as f1.
		/// </summary>
		private void InsertBaseObjectValues(Font f3, Font f1)
		{
			int rowIndex = fpSpread1_Sheet1.RowCount;
			fpSpread1_Sheet1.RowCount++;
			fpSpread1_Sheet1.AddSpanCell(rowIndex, 0, 1, 5);
			fpSpread1_Sheet1.Cells[rowIndex, 0].Text = DistrictManager.StringTable.Get("frmSuggestionValues_SelectedMembers");
			fpSpread1_Sheet1.Cells[rowIndex, 0].Font = f3;
			fpSpread1_Sheet1.Rows[rowIndex].BackColor = Color.White;

			//spread columns
			rowIndex = fpSpread1_Sheet1.RowCount;
			fpSpread1_Sheet1.RowCount++;
			fpSpread1_Sheet1.Cells[rowIndex, 0].Text = DistrictManager.StringTable.Get("frmSuggestionValues_Object");
			fpSpread1_Sheet1.Cells[rowIndex, 1].Text = DistrictManager.StringTable.Get("frmSuggestionValues_Column");
			fpSpread1_Sheet1.Cells[rowIndex, 2].Text = DistrictManager.StringTable.Get("frmSuggestionValues_Value");
			
			fpSpread1_Sheet1.Cells[rowIndex, 2].HorizontalAlignment = CellHorizontalAlignment.Right;
			fpSpread1_Sheet1.Rows[rowIndex].Font = f1;
			fpSpread1_Sheet1.Rows[rowIndex].BackColor = Color.White;
			

			for (int i = 0; i < _Indices.Length; i++)
			{
				// Each selected suggestion gets one row per column key, and only its first row
				// carries the member's description.
				IDistrictSuggestion suggestion = _SuggestionList[_Indices[i]];

				for (int j = 0; j < _ColumnKeys.Length; j++)
				{
					// next row
					rowIndex = fpSpread1_Sheet1.RowCount;
					fpSpread1_Sheet1.RowCount++;

					// Shading alternates per suggestion (i), not per row, so all rows of one
					// member share a colour.
					if ((i % 2) == 0)
						fpSpread1_Sheet1.Rows[rowIndex].BackColor = Color.LightGray;
					else
						fpSpread1_Sheet1.Rows[rowIndex].BackColor = Color.White;

					// update cell type
					fpSpread1_Sheet1.Cells[rowIndex, 0, rowIndex, 2].CellType = new TextCellType();

					if (j == 0)
					{
						fpSpread1_Sheet1.Cells[rowIndex, 0].Text = _BaseLayer.GetFormattedValue(_BaseLayer.GetObjectIndex(suggestion.MemberKey), _BaseLayer.Columns[_BaseLayerDescriptionColumnKey].Index);
					}

					fpSpread1_Sheet1.Cells[rowIndex, 1].Text = _BaseLayer.Columns[_ColumnKeys[j]].Name;
					// The "N" format with the column's DecimalPlaces gives grouped output.
					// Example: DecimalPlaces 2 turns 1234.5 into "1,234.50" under an English
					// culture.
					fpSpread1_Sheet1.Cells[rowIndex, 2].Text = suggestion.GetColumnValue(j).ToString("N" + _BaseLayer.Columns[_ColumnKeys[j]].DecimalPlaces);

					fpSpread1_Sheet1.Cells[rowIndex, 2].HorizontalAlignment = CellHorizontalAlignment.Right;
				}
			}
		}

		/// <summary>
		/// Parameter f4 receives the title font and f2 the header font.
		/// </summary>
		private void InsertOwnerChanges(Font f4, Font f2)
		{
			// owner values
			int rowIndex = fpSpread1_Sheet1.RowCount;
			fpSpread1_Sheet1.RowCount++;
			fpSpread1_Sheet1.AddSpanCell(rowIndex, 0, 1, 5);
			fpSpread1_Sheet1.Cells[rowIndex, 0].Text = DistrictManager.StringTable.Get("frmSuggestionValues_OwnerComp");
			fpSpread1_Sheet1.Cells[rowIndex, 0].Font = f4;
			fpSpread1_Sheet1.Rows[rowIndex].BackColor = Color.White;

			//spread columns
			rowIndex = fpSpread1_Sheet1.RowCount;
			fpSpread1_Sheet1.RowCount++;
			
			fpSpread1_Sheet1.Cells[rowIndex, 0].Text = DistrictManager.StringTable.Get("frmSuggestionValues_Column");
			fpSpread1_Sheet1.Cells[rowIndex, 1].Text = DistrictManager.StringTable.Get("frmSuggestionValues_OldValue");
			fpSpread1_Sheet1.Cells[rowIndex, 2].Text = DistrictManager.StringTable.Get("frmSuggestionValues_NewValue");
			fpSpread1_Sheet1.Cells[rowIndex, 3].Text = DistrictManager.StringTable.Get("frmSuggestionValues_TargetValue");
			 
			fpSpread1_Sheet1.Cells[rowIndex, 4].Text = DistrictManager.StringTable.Get("frmSuggestionValues_Change");
			fpSpread1_Sheet1.Cells[rowIndex, 5].Text = DistrictManager.StringTable.Get("frmSuggestionValues_ChangePercent");
			
			fpSpread1_Sheet1.Cells[rowIndex, 1, rowIndex, 5].HorizontalAlignment = CellHorizontalAlignment.Right;
			fpSpread1_Sheet1.Rows[rowIndex].Font = f2;
			fpSpread1_Sheet1.Rows[rowIndex].BackColor = Color.White;

			var allkeys = new List<SuggestionKey>();
			allkeys.AddRange(_Sums.Keys);
			// Sorting relies on SuggestionKey being comparable. The totals below are plain sums,
			// so the order only affects floating-point rounding.
			allkeys.Sort();

			var ownLayerDCIdx = _BaseLayer.OwnerLayer.Columns[_OwnerLayerDescriptionColumnKey].Index;

			for(int i = 0; i < _OwnerIndices.Count; i++)
			{
				// Indices are turned back into owner keys, because _Sums is keyed by owner key.
				// The unmatched block keeps key -1.
				int ownerCaptionIndex = _OwnerIndices[i];
				int ownerKey = -1;
				if (ownerCaptionIndex >= 0)
				{
					ownerKey = _BaseLayer.OwnerLayer.GetObjectKey(ownerCaptionIndex);
				}

				rowIndex = fpSpread1_Sheet1.RowCount;
				fpSpread1_Sheet1.RowCount++;
				fpSpread1_Sheet1.AddSpanCell(rowIndex, 0, 1, 5);

				if (ownerCaptionIndex < 0)
					fpSpread1_Sheet1.Cells[rowIndex, 0].Text = DistrictManager.StringTable.Get("frmSuggestionValues_MemberNotMatched");
				else
					fpSpread1_Sheet1.Cells[rowIndex, 0].Text = DistrictManager.StringTable.Get("frmSuggestionValues_Owner", _BaseLayer.OwnerLayer.GetFormattedValue(ownerCaptionIndex, ownLayerDCIdx));

				fpSpread1_Sheet1.Cells[rowIndex, 0].Font = f2;
				fpSpread1_Sheet1.Cells[rowIndex, 0].CellType = new TextCellType();

				// value rows
				// find values for owners
				for (int j = 0; j < _ColumnKeys.Length; j++)
				{
					string columnKey = _ColumnKeys[j];
					double val = 0;
					for (int k = 0; k < allkeys.Count; k++)
					{
						// Outgoing totals are subtracted and incoming ones added. Example: owner 7
						// with (7→3, A) = 10 and (2→7, A) = 4 gives -10 + 4 = -6 for column A.
						// Because of else-if, a key whose from and to owner are both this owner
						// only subtracts.
						if (allkeys[k].FromOwner == ownerKey && allkeys[k].ColumnKey == columnKey)
						{
							val -= _Sums[allkeys[k]];
						}
						else if (allkeys[k].ToOwner == ownerKey && allkeys[k].ColumnKey == columnKey)
						{
							val += _Sums[allkeys[k]];
						}
					}

					// next row
					rowIndex = fpSpread1_Sheet1.RowCount;
					fpSpread1_Sheet1.RowCount++;

					// Write values on the new created row
					fpSpread1_Sheet1.Cells[rowIndex, 0].Text = _BaseLayer.Columns[columnKey].Name;
				
					// For the unmatched block, no owner value or target is read; both stay 0.0,
					// and the cells show "-".
					double ownerValue = ownerCaptionIndex >= 0 ? _SuggestionList.GetOwnerValue(ownerKey, j) : 0.0;
					double target = ownerCaptionIndex >= 0 ? _SuggestionList.GetOwnerTarget(ownerKey, j) : 0.0;
					if (ownerCaptionIndex >= 0)
					{
						fpSpread1_Sheet1.Cells[rowIndex, 1].Text = ownerValue.ToString("N" + _BaseLayer.Columns[columnKey].DecimalPlaces);
						// The new value is the current owner value plus the net change computed
						// above.
						fpSpread1_Sheet1.Cells[rowIndex, 2].Text = (ownerValue + val).ToString("N" + _BaseLayer.Columns[columnKey].DecimalPlaces);
						fpSpread1_Sheet1.Cells[rowIndex, 3].Text = target.ToString("N" + _BaseLayer.Columns[columnKey].DecimalPlaces);
					}
					else
					{
						fpSpread1_Sheet1.Cells[rowIndex, 1].Text = "-";
						fpSpread1_Sheet1.Cells[rowIndex, 2].Text = "-";
						fpSpread1_Sheet1.Cells[rowIndex, 3].Text = "-";
					}

					// The change column is written for unmatched owners too, from totals whose
					// owner key equals -1.
					fpSpread1_Sheet1.Cells[rowIndex, 4].Text = val.ToString("N" + _BaseLayer.Columns[columnKey].DecimalPlaces);
				
					// Compute Difference of delta sum and target for suggested / original					
					double diff = 0;
					double diff2 = 0;
					double diffPerc = 0;

					if (target != 0.0)
					{
						diff = Math.Abs(ownerValue - target);
						diff2 = Math.Abs((ownerValue + val) - target);

						// Percentage of the target by which the distance to the target shrinks.
						// Example: value 80, target 100, change +15 gives diff 20 and diff2 5, so
						// (20 - 5) / 100 * 100 = 15.00%. A move past the target counts only up to
						// the far side: +30 gives diff2 10, so 10%. A target of zero gives "-",
						// as an unmatched owner does.
						diffPerc = ((diff - diff2) / target) * 100;
						fpSpread1_Sheet1.Cells[rowIndex, 5].Text = diffPerc.ToString("N2") + "%";
					}
					else
						fpSpread1_Sheet1.Cells[rowIndex, 5].Text = "-";

					fpSpread1_Sheet1.Cells[rowIndex, 1, rowIndex, 4].CellType = new TextCellType();
					fpSpread1_Sheet1.Cells[rowIndex, 1, rowIndex, 5].HorizontalAlignment = CellHorizontalAlignment.Right;

					// In this section shading alternates per column key within each owner block.
					if ((j % 2) == 0)
						fpSpread1_Sheet1.Rows[rowIndex].BackColor = Color.LightGray;
					else
						fpSpread1_Sheet1.Rows[rowIndex].BackColor = Color.White;

				}
			}
		}

		#region Events

		private void btnOk_Click(object sender, EventArgs e)
		{
			// The whole sheet is selected only for ClipboardCopy and deselected afterwards. The
			// button's DialogResult of OK then closes the dialog.
			fpSpread1_Sheet1.Models.Selection.AddSelection(0, 0, fpSpread1_Sheet1.RowCount, fpSpread1_Sheet1.ColumnCount);
			fpSpread1_Sheet1.ClipboardCopy();
			fpSpread1_Sheet1.Models.Selection.RemoveSelection(0, 0, fpSpread1_Sheet1.RowCount, fpSpread1_Sheet1.ColumnCount);
		}

		private void fpSpread1_TextTipFetch(object sender, TextTipFetchEventArgs e)
		{
			// Column 5 holds the percentage cells, their "-" placeholders and the "change %"
			// header, and all of these get the tip. Span cells stop at column 4, so they are not
			// affected.
			if (e.Column == 5 && fpSpread1_Sheet1.Cells[e.Row, e.Column].Text != "")
			{
				e.TipText = DistrictManager.StringTable.Get("SuggestionsPercentOfTargetValue");
				e.ShowTip = true;
			}
		}

		#endregion

		/// <summary>
		/// Positions into _SuggestionList. Only these entries are totalled and listed.
		/// </summary>
		private IDistrictSuggestionList _SuggestionList;
		private int[] _Indices;
		
        /// <summary>
        /// Both description column keys are replaced by constructor arguments before any lookup
        /// uses them.
        /// </summary>
        private string _BaseLayerDescriptionColumnKey = "-2147483648";
        private string _OwnerLayerDescriptionColumnKey = "-2147483648";

		#region Windows Form Designer generated code

		/// <summary>
		/// Disposes the designer container, which owns the tooltip, and then the form itself.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The sheet is given six columns with no column or row headers, and TextTipFetch and the
		/// Ok click are wired here. ReferenceStyle is set to R1C1 and later to A1, and the later
		/// value is the one in effect. The Cancel button serves as the form's CancelButton.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(frmSuggestionsValues));
			TipAppearance tipAppearance1 = new TipAppearance();
			fpSpread1 = new FpSpread();
			fpSpread1_Sheet1 = new SheetView();
			toolTip1 = new ToolTip(components);
			btnCancel = new Button();
			btnOk = new Button();
			((ISupportInitialize)fpSpread1).BeginInit();
			((ISupportInitialize)fpSpread1_Sheet1).BeginInit();
			SuspendLayout();
			// 
			// fpSpread1
			// 
			fpSpread1.About = "2.0.7.0";
			resources.ApplyResources(fpSpread1, "fpSpread1");
			fpSpread1.BackColor = SystemColors.Control;
			fpSpread1.ColumnSplitBoxPolicy = SplitBoxPolicy.Never;
			fpSpread1.HorizontalScrollBarPolicy = ScrollBarPolicy.Never;
			fpSpread1.Name = "fpSpread1";
			fpSpread1.RowSplitBoxPolicy = SplitBoxPolicy.Never;
			fpSpread1.Sheets.AddRange(new SheetView[] { fpSpread1_Sheet1 });
			tipAppearance1.BackColor = SystemColors.Info;
			tipAppearance1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			tipAppearance1.ForeColor = SystemColors.InfoText;
			fpSpread1.TextTipAppearance = tipAppearance1;
			fpSpread1.TextTipPolicy = TextTipPolicy.Floating;
			fpSpread1.TextTipFetch += new TextTipFetchEventHandler(fpSpread1_TextTipFetch);
			// 
			// fpSpread1_Sheet1
			// 
			fpSpread1_Sheet1.Reset();
			fpSpread1_Sheet1.SheetName = "Sheet1";
			fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
			fpSpread1_Sheet1.ColumnCount = 6;
			fpSpread1_Sheet1.ColumnHeader.RowCount = 0;
			fpSpread1_Sheet1.RowHeader.ColumnCount = 0;
			fpSpread1_Sheet1.ActiveSkin = new SheetSkin("CustomSkin1", Color.White, Color.Empty, Color.Empty, Color.LightGray, GridLines.None, Color.Empty, Color.Empty, Color.Empty, Color.Empty, Color.Empty, Color.Empty, false, false, false, true, true);
			fpSpread1_Sheet1.RowHeader.Columns.Default.Resizable = false;
			fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
			// 
			// btnCancel
			// 
			resources.ApplyResources(btnCancel, "btnCancel");
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Name = "btnCancel";
			// 
			// btnOk
			// 
			resources.ApplyResources(btnOk, "btnOk");
			btnOk.DialogResult = DialogResult.OK;
			btnOk.Name = "btnOk";
			btnOk.Click += new EventHandler(btnOk_Click);
			// 
			// frmSuggestionsValues
			// 
			CancelButton = btnCancel;
			resources.ApplyResources(this, "$this");
			Controls.Add(btnCancel);
			Controls.Add(btnOk);
			Controls.Add(fpSpread1);
			Name = "frmSuggestionsValues";
			((ISupportInitialize)fpSpread1).EndInit();
			((ISupportInitialize)fpSpread1_Sheet1).EndInit();
			ResumeLayout(false);
		}

		#endregion

	}
}
