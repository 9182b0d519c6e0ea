/*
 * Edits report settings in a modal dialog with tabs for fonts, colours, symbols, page spacing and
 * bitmap resolution. A caller passes a ReportSettings to Initialize, which fills a font list, a
 * brush control, a symbol control, a colour ramp combo box and a three-by-four spacing grid. After
 * the dialog closes, GetSettings reads the same controls back into a new ReportSettings. Both
 * methods depend on fixed positions: fonts, brushes and symbols are matched by index, and grid
 * columns map to array slots in mirror order. The "Huff" feature check runs again inside each
 * method, deciding whether location fonts, the ramp and symbols take part, while a reverse flag
 * updated by two combo box events carries ramp state between them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.ColorCombinations;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Tabs are added in the order fonts, colours, symbols, spacing, resolution, which follows the
	/// order in InitializeComponent rather than the page control numbering.
	/// </summary>
	internal class frmReportConfig : DefaultModalFormBase
	{
		#region Attributes

		/// <summary>
		/// True while the selected ramp is shown reversed; Initialize overwrites it from the stored
		/// settings, a new selection clears it and each revert toggles it.
		/// </summary>
		private bool _selectedColorRampReversed = false;

		#endregion

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private FarPoint.Win.Spread.FpSpread fpSpread1;
		private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
		private CharacteristicsControl characteristicsControl1;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ImageList imageList1;
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl4;
		private System.Windows.Forms.NumericUpDown numericUpDown1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl5;
		private CharacteristicsControl characteristicsControl2;
		private System.Windows.Forms.Label label3;
		private SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox cbColorCombinations;

		public frmReportConfig()
		{
			// InitStrings runs after InitializeComponent because it overwrites the designer
			// captions and needs the controls to exist.
			InitializeComponent();

			InitStrings();

			// Only plain fill colours are edited here, so the advanced fill options are hidden.
			characteristicsControl1.ShowAdvancedFillOptions( false );

			cbColorCombinations.DisplayMode = ColorCombinationComboBox.ListMode.OnlyColorRamps;
			cbColorCombinations.SelectionChangeCommitted += new EventHandler( handle_cbColorCombinations_SelectionChangeCommitted );
			cbColorCombinations.SelectedColorsReverted += new EventHandler( handle_cbColorCombinations_SelectedColorsReverted );
		}

		protected override void Dispose( bool disposing )
		{
			// components holds only the image list, which InitializeComponent creates with it.
			if(disposing && (components != null))
			{
				components.Dispose();
			}

			// The colour combo box is disposed here directly, and only when disposing, not on a
			// finalizer call.
			if (disposing) cbColorCombinations.Dispose();

			base.Dispose( disposing );
		}

		/// <summary>
		/// Replaces the fixed designer captions for the buttons, grid headers and row headers with
		/// string table entries, and sizes the brush list by the feature check.
		/// </summary>
		private void InitStrings()
		{
			this.HelpTopic = "darstellungs-standards.htm";

			btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");

			// Columns 0 to 3 are top, bottom, left and right; GetSettings and Initialize both rely
			// on this column order when mapping to array slots.
			fpSpread1_Sheet1.ColumnHeader.Cells.Get(0,0).Value = GuiManager.StringTable.Get("ReportOptionsTop");
			fpSpread1_Sheet1.ColumnHeader.Cells.Get(0,1).Value = GuiManager.StringTable.Get("ReportOptionsBottom");
			fpSpread1_Sheet1.ColumnHeader.Cells.Get(0,2).Value = GuiManager.StringTable.Get("ReportOptionsLeft");
			fpSpread1_Sheet1.ColumnHeader.Cells.Get(0,3).Value = GuiManager.StringTable.Get("ReportOptionsRight");

			fpSpread1_Sheet1.Columns.Get(0).Label = GuiManager.StringTable.Get("ReportOptionsTop");
			fpSpread1_Sheet1.Columns.Get(1).Label = GuiManager.StringTable.Get("ReportOptionsBottom");
			fpSpread1_Sheet1.Columns.Get(2).Label = GuiManager.StringTable.Get("ReportOptionsLeft");
			fpSpread1_Sheet1.Columns.Get(3).Label = GuiManager.StringTable.Get("ReportOptionsRight");

			// Rows 0, 1 and 2 hold page margins, page paddings and grid cell paddings, the same
			// row indexes GetSettings and Initialize use.
			fpSpread1_Sheet1.RowHeader.Cells.Get(0,0).Value = GuiManager.StringTable.Get("ReportOptionsMargins");
			fpSpread1_Sheet1.RowHeader.Cells.Get(1,0).Value = GuiManager.StringTable.Get("ReportOptionsPaddings");
			fpSpread1_Sheet1.RowHeader.Cells.Get(2,0).Value = GuiManager.StringTable.Get("ReportOptionsTablePaddings");
			// The combo box shows ten colours for each ramp in the list.
			cbColorCombinations.DisplayColorCount = 10;

			// The brush list is made shorter when the feature is on, presumably to leave room for
			// the ramp combo box on the same tab page.
			if(FeatureManager.SupportsFeature("Huff"))
			{
				characteristicsControl1.Height = 190;
			}
			else
			{
				characteristicsControl1.Height = 219;
			}
		}

		/// <summary>
		/// Builds a new ReportSettings from the controls and reports any exception through
		/// HandleUnexpectedException; the catch sets the result to null, so callers must check for
		/// null before use.
		/// </summary>
		public ReportSettings GetSettings()
		{
            ReportSettings rs = new ReportSettings();

			// Any parse or cast failure is reported and the partly filled settings are still
			// returned, so fields after the failing step keep whatever the ReportSettings
			// constructor set.
			try
			{
				// Items 0 to 12 must exist; if Initialize never ran, the list is empty, Items[0]
				// throws ArgumentOutOfRangeException and the method returns null.
				rs.Heading1 = (RgFont)listView1.Items[0].Tag;
				rs.Heading2 = (RgFont)listView1.Items[1].Tag;
				rs.Heading3 = (RgFont)listView1.Items[2].Tag;
				rs.Heading4 = (RgFont)listView1.Items[3].Tag;
				rs.Heading5 = (RgFont)listView1.Items[4].Tag;
				rs.Default = (RgFont)listView1.Items[5].Tag;
				rs.GridHeader = (RgFont)listView1.Items[6].Tag;
				rs.GridCell = (RgFont)listView1.Items[7].Tag;
				rs.Footer = (RgFont)listView1.Items[8].Tag;
				rs.Header = (RgFont)listView1.Items[9].Tag;
				rs.Chart1 = (RgFont)listView1.Items[10].Tag;
				rs.Chart2 = (RgFont)listView1.Items[11].Tag;
				rs.Caption = (RgFont)listView1.Items[12].Tag;
				if(FeatureManager.SupportsFeature("Huff"))
				{
					// The location fonts follow the thirteen standard fonts in the order
					// Initialize adds them, so the index starts at 13 and must track any change to
					// that list.
					int huffIdx = 13;
					// Reading past the end throws if the feature was off when Initialize filled
					// the list but is on now.
					rs.HuffLocationFont = (RgFont)listView1.Items[huffIdx++].Tag;
					rs.HuffLocationFontClosed = (RgFont)listView1.Items[huffIdx++].Tag;
					rs.HuffLocationFontNew = (RgFont)listView1.Items[huffIdx++].Tag;
				}

				// The brush array needs at least nine entries in the order Initialize sets them,
				// index 0 being the legend background and index 8 the second chart colour.
				RgBrush [] brushes = characteristicsControl1.Brushes;
				rs.ChartLegendBackground = brushes[0].ForeColor;
				rs.ChartLegendBorder = brushes[1].ForeColor;
				rs.GridBorderColor = brushes[2].ForeColor;
				rs.GridCellBackground = brushes[3].ForeColor;
				rs.GridHeaderBackground = brushes[4].ForeColor;
				rs.GridHeaderLineColor = brushes[5].ForeColor;
				rs.GridLineColor = brushes[6].ForeColor;
				rs.ChartColor1 = brushes[7].ForeColor;
				rs.ChartColor2 = brushes[8].ForeColor;

				if(FeatureManager.SupportsFeature("Huff"))
				{
					RgColorRamp crSupplyRate = cbColorCombinations.GetSelectedColorRamp();
					// With no ramp selected, every supply rate field keeps the value the
					// ReportSettings constructor gives it.
					if(crSupplyRate != null)
					{	
						rs.HuffSupplyRateColor1 = crSupplyRate.Colors[0];
						rs.HuffSupplyRateColor2 = crSupplyRate.Colors[1];
						// A ramp of two colours leaves the third colour untouched; the count
						// stored below tells readers how many of the three are meaningful.
						if(crSupplyRate.Colors.Length > 2)
						{
							rs.HuffSupplyRateColor3 = crSupplyRate.Colors[2];
						}
						// Example: a two-colour ramp stores count 2, so Initialize later builds a
						// two-slot array and skips the third colour.
						rs.HuffSupplyRateColorCount = crSupplyRate.Colors.Length;
						// The ramp type is stored by enum member name and turned back with
						// Enum.Parse in Initialize, so renaming a member breaks settings stored
						// under the old name.
						rs.HuffSupplyRateColorRampType = crSupplyRate.ColorRampType.ToString();
						// The reverse flag is kept separately because the ramp taken from the
						// combo box is stored with its colours as selected, not reversed.
						rs.HuffSupplyRateColorRampReverse = _selectedColorRampReversed;
					}

					// Symbols are read at indexes 0 to 2, the order in which Initialize assigns
					// them.
					rs.HuffSymbol = characteristicsControl2.Symbols[0];
					rs.HuffSymbolClosed = characteristicsControl2.Symbols[1];
					rs.HuffSymbolNew = characteristicsControl2.Symbols[2];
				}
				// Margins, paddings and cell paddings are stored as {left, right, top, bottom},
				// while the grid columns are top, bottom, left, right, so columns 2, 3, 0, 1 fill
				// indexes 0 to 3. Initialize writes them back in the same order, and changing one
				// side alone would swap edges.
				rs.PageMargins = new float[] {
												 Single.Parse(fpSpread1_Sheet1.Cells[0,2].Text),
												 Single.Parse(fpSpread1_Sheet1.Cells[0,3].Text),
												 Single.Parse(fpSpread1_Sheet1.Cells[0,0].Text),
												 Single.Parse(fpSpread1_Sheet1.Cells[0,1].Text)
											 };                          

				// Single.Parse reads the cell text with the current culture's number format; text
				// that does not parse throws and leads to the null return.
				rs.PagePaddings = new float[] {
												  Single.Parse(fpSpread1_Sheet1.Cells[1,2].Text),
												  Single.Parse(fpSpread1_Sheet1.Cells[1,3].Text),
												  Single.Parse(fpSpread1_Sheet1.Cells[1,0].Text),
												  Single.Parse(fpSpread1_Sheet1.Cells[1,1].Text)
											  };                          
            
				// Example: a padding of 2 in the Left column, column 2, lands in
				// GridCellPaddings[0], and a padding in the Top column, column 0, lands in slot 2.
				rs.GridCellPaddings = new float[] {
													  Single.Parse(fpSpread1_Sheet1.Cells[2,2].Text),
													  Single.Parse(fpSpread1_Sheet1.Cells[2,3].Text),
													  Single.Parse(fpSpread1_Sheet1.Cells[2,0].Text),
													  Single.Parse(fpSpread1_Sheet1.Cells[2,1].Text)
												  };

				// The resolution control limits input to 72 to 600, so the cast to int cannot
				// overflow.
				rs.BitmapsResolution = (int) numericUpDown1.Value;
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
				// No object is returned here, as it may be only partly filled from the controls.
				rs = null;
			}

			// The result is null only when the catch ran.
			return rs;
		}


		/// <summary>
		/// Fills every control from rs and must run before GetSettings, which reads fonts by list
		/// index. An exception stops filling at the failing step and is reported but not rethrown,
		/// so later controls keep their earlier or designer values.
		/// </summary>
		public void Initialize(ReportSettings rs)
		{
			try
			{
				// The list is cleared first so that calling Initialize again rebuilds exactly the
				// item order GetSettings expects by index.
				listView1.Items.Clear();
				// Each AddFont call appends one item, so this call order fixes the indexes
				// GetSettings reads: Heading1 at 0 through Caption at 12.
				AddFont(rs.Heading1, GuiManager.StringTable.Get("DataBrowserReportFontStyleH1"));
				AddFont(rs.Heading2, GuiManager.StringTable.Get("DataBrowserReportFontStyleH2"));
				AddFont(rs.Heading3, GuiManager.StringTable.Get("DataBrowserReportFontStyleH3"));
				AddFont(rs.Heading4, GuiManager.StringTable.Get("DataBrowserReportFontStyleH4"));
				AddFont(rs.Heading5, GuiManager.StringTable.Get("DataBrowserReportFontStyleH5"));
				AddFont(rs.Default, GuiManager.StringTable.Get("DataBrowserReportFontStyleDefault"));
				AddFont(rs.GridHeader, GuiManager.StringTable.Get("DataBrowserReportFontStyleGridHeader"));
				AddFont(rs.GridCell, GuiManager.StringTable.Get("DataBrowserReportFontStyleGridCell"));
				AddFont(rs.Footer, GuiManager.StringTable.Get("DataBrowserReportFontStyleFooter"));
				AddFont(rs.Header, GuiManager.StringTable.Get("DataBrowserReportFontStyleHeader"));
				AddFont(rs.Chart1, GuiManager.StringTable.Get("DataBrowserReportFontStyleChart1"));
				AddFont(rs.Chart2, GuiManager.StringTable.Get("DataBrowserReportFontStyleChart2"));
				AddFont(rs.Caption, GuiManager.StringTable.Get("DataBrowserReportCaption"));
				if(FeatureManager.SupportsFeature("Huff"))
				{
					// These three land at indexes 13 to 15, and the double-click handler passes
					// true to the font dialog for any index above 12.
					AddFont(rs.HuffLocationFont, GuiManager.StringTable.Get("HuffLocationFont"));
					AddFont(rs.HuffLocationFontClosed, GuiManager.StringTable.Get("HuffLocationFontClosed"));
					AddFont(rs.HuffLocationFontNew, GuiManager.StringTable.Get("HuffLocationFontNew"));
				}

				// The brush order here must match the indexes read back in GetSettings; titles and
				// brushes share one index per colour setting.
				RgBrush [] brushes = new RgBrush[9];
				String [] titles = new String[9];
				brushes[0] = new RgBrush(rs.ChartLegendBackground);
				titles[0] = GuiManager.StringTable.Get("DataBrowserChartLegendBackground");
				brushes[1] = new RgBrush(rs.ChartLegendBorder);
				titles[1] = GuiManager.StringTable.Get("DataBrowserChartLegendBorder");
				brushes[2] = new RgBrush(rs.GridBorderColor);
				titles[2] = GuiManager.StringTable.Get("DataBrowserGridBorder");
				brushes[3] = new RgBrush(rs.GridCellBackground);
				titles[3] = GuiManager.StringTable.Get("DataBrowserGridCellBackground");
				brushes[4] = new RgBrush(rs.GridHeaderBackground);
				titles[4] = GuiManager.StringTable.Get("DataBrowserGridHeaderBackground");
				brushes[5] = new RgBrush(rs.GridHeaderLineColor);
				titles[5] = GuiManager.StringTable.Get("DataBrowserGridHeaderLine");
				brushes[6] = new RgBrush(rs.GridLineColor);
				titles[6] = GuiManager.StringTable.Get("DataBrowserGridLine");
				brushes[7] = new RgBrush(rs.ChartColor1);
				titles[7] = GuiManager.StringTable.Get("DataBrowserChartColor1");
				brushes[8] = new RgBrush(rs.ChartColor2);
				titles[8] = GuiManager.StringTable.Get("DataBrowserChartColor2");

				if(FeatureManager.SupportsFeature("Huff"))
				{
					// The ramp is rebuilt from flat stored fields: its type, its colour count and
					// up to three colours.
					RgColorRamp crSupplyRate = new RgColorRamp();
					// Enum.Parse throws on a stored ramp type name that no longer exists, which
					// ends initialization at this point.
					crSupplyRate.ColorRampType = (ColorRampType)Enum.Parse(typeof(ColorRampType), rs.HuffSupplyRateColorRampType);
					// The colour array length comes from the stored count, and GetSettings writes
					// that count from the same array, so both methods must keep the two in step.
					crSupplyRate.Colors = new System.Drawing.Color[rs.HuffSupplyRateColorCount];
					crSupplyRate.Colors[0] = rs.HuffSupplyRateColor1;
					crSupplyRate.Colors[1] = rs.HuffSupplyRateColor2;
					// Only a count of exactly three fills the third slot; a count below two makes
					// the second assignment throw, which is caught below and leaves the rest of
					// the dialog unfilled.
					if(crSupplyRate.Colors.Length == 3)
					{
						crSupplyRate.Colors[2] = rs.HuffSupplyRateColor3;
					}
					cbColorCombinations.SelectedObject = crSupplyRate;
					// The flag is restored so that saving without touching the ramp keeps its
					// stored reversed state.
					_selectedColorRampReversed = rs.HuffSupplyRateColorRampReverse;
				}

				// Both arrays have nine entries, and titles[i] labels brushes[i].
				characteristicsControl1.Values = titles;
				characteristicsControl1.Brushes = brushes;

				if(FeatureManager.SupportsFeature("Huff"))
				{
					// Symbols and their titles share indexes 0 to 2, which GetSettings reads back
					// in the same order.
					RgSymbol [] symbols = new RgSymbol[3];
					String [] symbolTitles = new String[3];
					symbols[0] = rs.HuffSymbol;
					symbolTitles[0] = GuiManager.StringTable.Get("HuffSymbol");
					symbols[1] = rs.HuffSymbolClosed;
					symbolTitles[1] = GuiManager.StringTable.Get("HuffSymbolClosed");
					symbols[2] = rs.HuffSymbolNew;
					symbolTitles[2] = GuiManager.StringTable.Get("HuffSymbolNew");

					characteristicsControl2.Values = symbolTitles;
					characteristicsControl2.Symbols = symbols;
				}

				// Slot 0 (left) goes to column 2, slot 1 (right) to column 3, slot 2 (top) to
				// column 0 and slot 3 (bottom) to column 1, the inverse of GetSettings; a stored
				// array shorter than four throws here and ends initialization.
				fpSpread1_Sheet1.Cells[0,2].Value = rs.PageMargins[0];
				fpSpread1_Sheet1.Cells[0,3].Value = rs.PageMargins[1];
				fpSpread1_Sheet1.Cells[0,0].Value = rs.PageMargins[2];
				fpSpread1_Sheet1.Cells[0,1].Value = rs.PageMargins[3];

				fpSpread1_Sheet1.Cells[1,2].Value = rs.PagePaddings[0];
				fpSpread1_Sheet1.Cells[1,3].Value = rs.PagePaddings[1];
				fpSpread1_Sheet1.Cells[1,0].Value = rs.PagePaddings[2];
				fpSpread1_Sheet1.Cells[1,1].Value = rs.PagePaddings[3];

				fpSpread1_Sheet1.Cells[2,2].Value = rs.GridCellPaddings[0];
				fpSpread1_Sheet1.Cells[2,3].Value = rs.GridCellPaddings[1];
				fpSpread1_Sheet1.Cells[2,0].Value = rs.GridCellPaddings[2];
				fpSpread1_Sheet1.Cells[2,1].Value = rs.GridCellPaddings[3];

				// A stored resolution outside 72 to 600 makes NumericUpDown throw, which is caught
				// below.
				numericUpDown1.Value = rs.BitmapsResolution;
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Appends one font row whose Tag holds the RgFont, which GetSettings reads and the
		/// double-click handler replaces.
		/// </summary>
		private void AddFont(RgFont rf, String title)
		{
			ListViewItem lvi = new ListViewItem();
			lvi.Tag = rf;
			lvi.Text = title;
			// The item shows the font in its own face and colour; a null font throws here and is
			// handled by the caller's catch.
			lvi.Font = new System.Drawing.Font(rf.FontFamily, rf.Size, rf.Style);
			lvi.ForeColor = rf.ForeColor;
			listView1.Items.Add(lvi);
		}

		private void listView1_DoubleClick(object sender, EventArgs e)
		{
			// MultiSelect is off, so at most one item is selected and index 0 is that item.
			if(listView1.SelectedItems.Count > 0)
			{
				// The font is cloned so that cancelling the dialog leaves the stored font
				// unchanged; the tag is replaced only when a new font comes back.
				RgFont rf = ((RgFont)((RgFont)listView1.SelectedItems[0].Tag).Clone());
				// The last argument is true only for rows past index 12, which are the three
				// location fonts added when the catchment feature is on; this depends on the
				// thirteen standard fonts always being added first.
				RgFont newFont = GuiComponentAccessor.Instance.ShowFontDialog(this.ParentForm, rf, listView1.SelectedIndices[0] > 12);

				// A null result, as on cancel, leaves the row's tag, font and colour unchanged.
				if(newFont != null)
				{
					listView1.SelectedItems[0].Tag = newFont;
					// The row's display font follows the edited font so the list keeps showing
					// each style in its own face.
					listView1.SelectedItems[0].Font = newFont.ToFont();
					listView1.SelectedItems[0].ForeColor = newFont.ForeColor;
				}
			}
		}

		private void listView1_SizeChanged(object sender, EventArgs e)
		{
			// The single column fills the list width less both 3D borders, so no horizontal scroll
			// bar appears.
			listView1.Columns[0].Width = listView1.Width - (2 * SystemInformation.Border3DSize.Width);
		}

		/// <summary>
		/// Choosing a new ramp starts it unreversed, while each revert toggles the flag, so two
		/// reverts restore the original order.
		/// </summary>
		private void handle_cbColorCombinations_SelectionChangeCommitted(object sender, EventArgs e)
		{
			_selectedColorRampReversed = false;
		}

		private void handle_cbColorCombinations_SelectedColorsReverted(object sender, EventArgs e)
		{
			_selectedColorRampReversed = !_selectedColorRampReversed;
		}

		/// <summary>
		/// Creates the controls and sets designer defaults: grid cells start at 5 for margins and
		/// paddings and 1 for cell paddings, each grid column accepts 0 to 100 with one decimal
		/// place, and the resolution box runs from 72 to 600 starting at 150. Initialize overwrites
		/// these values and InitStrings replaces the fixed captions.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmReportConfig));
			FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
			FarPoint.Win.Spread.CellType.NumberCellType numberCellType1 = new FarPoint.Win.Spread.CellType.NumberCellType();
			FarPoint.Win.Spread.CellType.NumberCellType numberCellType2 = new FarPoint.Win.Spread.CellType.NumberCellType();
			FarPoint.Win.Spread.CellType.NumberCellType numberCellType3 = new FarPoint.Win.Spread.CellType.NumberCellType();
			FarPoint.Win.Spread.CellType.NumberCellType numberCellType4 = new FarPoint.Win.Spread.CellType.NumberCellType();
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab5 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab4 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.characteristicsControl1 = new CharacteristicsControl();
			this.label3 = new System.Windows.Forms.Label();
			this.ultraTabPageControl5 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.characteristicsControl2 = new CharacteristicsControl();
			this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
			this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
			this.ultraTabPageControl4 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
			this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
			this.cbColorCombinations = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
			this.ultraTabPageControl1.SuspendLayout();
			this.ultraTabPageControl3.SuspendLayout();
			this.ultraTabPageControl5.SuspendLayout();
			this.ultraTabPageControl2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
			this.ultraTabPageControl4.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
			this.ultraTabControl1.SuspendLayout();
			this.SuspendLayout();
			// 
			// ultraTabPageControl1
			// 
			this.ultraTabPageControl1.Controls.Add(this.listView1);
			resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// listView1
			// 
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.columnHeader1});
			this.listView1.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.listView1, "listView1");
			this.listView1.FullRowSelect = true;
			this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.SmallImageList = this.imageList1;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.SizeChanged += new System.EventHandler(this.listView1_SizeChanged);
			this.listView1.DoubleClick += new System.EventHandler(this.listView1_DoubleClick);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = GuiStrings.CategoryControlCategoryFormat;
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			resources.ApplyResources(this.imageList1, "imageList1");
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// ultraTabPageControl3
			// 
			this.ultraTabPageControl3.Controls.Add(this.cbColorCombinations);
			this.ultraTabPageControl3.Controls.Add(this.characteristicsControl1);
			this.ultraTabPageControl3.Controls.Add(this.label3);
			resources.ApplyResources(this.ultraTabPageControl3, "ultraTabPageControl3");
			this.ultraTabPageControl3.Name = "ultraTabPageControl3";
			// 
			// characteristicsControl1
			// 
			this.characteristicsControl1.BackColor = System.Drawing.SystemColors.Control;
			this.characteristicsControl1.ControlMode = CharacteristicsControl.BRUSH;
			resources.ApplyResources(this.characteristicsControl1, "characteristicsControl1");
			this.characteristicsControl1.Name = "characteristicsControl1";
			this.characteristicsControl1.Sizes = new float[0];
			this.characteristicsControl1.Values = new object[0];
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// ultraTabPageControl5
			// 
			this.ultraTabPageControl5.Controls.Add(this.characteristicsControl2);
			resources.ApplyResources(this.ultraTabPageControl5, "ultraTabPageControl5");
			this.ultraTabPageControl5.Name = "ultraTabPageControl5";
			// 
			// characteristicsControl2
			// 
			this.characteristicsControl2.BackColor = System.Drawing.SystemColors.Control;
			this.characteristicsControl2.ControlMode = CharacteristicsControl.SYMBOL;
			resources.ApplyResources(this.characteristicsControl2, "characteristicsControl2");
			this.characteristicsControl2.Name = "characteristicsControl2";
			this.characteristicsControl2.Sizes = new float[0];
			this.characteristicsControl2.Values = new object[0];
			// 
			// ultraTabPageControl2
			// 
			this.ultraTabPageControl2.Controls.Add(this.fpSpread1);
			resources.ApplyResources(this.ultraTabPageControl2, "ultraTabPageControl2");
			this.ultraTabPageControl2.Name = "ultraTabPageControl2";
			// 
			// fpSpread1
			// 
			this.fpSpread1.About = "2.0.7.0";
			resources.ApplyResources(this.fpSpread1, "fpSpread1");
			this.fpSpread1.BackColor = System.Drawing.SystemColors.Control;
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
			this.fpSpread1.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
			// 
			// fpSpread1_Sheet1
			// 
			this.fpSpread1_Sheet1.Reset();
			this.fpSpread1_Sheet1.SheetName = "Sheet1";
			this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
			this.fpSpread1_Sheet1.ColumnCount = 4;
			this.fpSpread1_Sheet1.RowCount = 3;
			this.fpSpread1_Sheet1.Cells.Get(0, 0).Value = 5;
			this.fpSpread1_Sheet1.Cells.Get(0, 1).Value = 5;
			this.fpSpread1_Sheet1.Cells.Get(0, 2).Value = 5;
			this.fpSpread1_Sheet1.Cells.Get(0, 3).Value = 5;
			this.fpSpread1_Sheet1.Cells.Get(1, 0).Value = 5;
			this.fpSpread1_Sheet1.Cells.Get(1, 1).Value = 5;
			this.fpSpread1_Sheet1.Cells.Get(1, 2).Value = 5;
			this.fpSpread1_Sheet1.Cells.Get(1, 3).Value = 5;
			this.fpSpread1_Sheet1.Cells.Get(2, 0).Value = 1;
			this.fpSpread1_Sheet1.Cells.Get(2, 1).Value = 1;
			this.fpSpread1_Sheet1.Cells.Get(2, 2).Value = 1;
			this.fpSpread1_Sheet1.Cells.Get(2, 3).Value = 1;
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = "Oben";
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = "Unten";
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = "Links";
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 3).Value = "Rechts";
			numberCellType1.DecimalPlaces = 1;
			numberCellType1.MaximumValue = 100;
			numberCellType1.MinimumValue = 0;
			numberCellType1.SpinButton = true;
			numberCellType1.SpinDecimalIncrement = 1F;
			this.fpSpread1_Sheet1.Columns.Get(0).CellType = numberCellType1;
			this.fpSpread1_Sheet1.Columns.Get(0).Label = "Oben";
			numberCellType2.DecimalPlaces = 1;
			numberCellType2.MaximumValue = 100;
			numberCellType2.MinimumValue = 0;
			numberCellType2.SpinButton = true;
			numberCellType2.SpinDecimalIncrement = 1F;
			this.fpSpread1_Sheet1.Columns.Get(1).CellType = numberCellType2;
			this.fpSpread1_Sheet1.Columns.Get(1).Label = "Unten";
			numberCellType3.DecimalPlaces = 1;
			numberCellType3.MaximumValue = 100;
			numberCellType3.MinimumValue = 0;
			numberCellType3.SpinButton = true;
			numberCellType3.SpinDecimalIncrement = 1F;
			this.fpSpread1_Sheet1.Columns.Get(2).CellType = numberCellType3;
			this.fpSpread1_Sheet1.Columns.Get(2).Label = "Links";
			numberCellType4.DecimalPlaces = 1;
			numberCellType4.MaximumValue = 100;
			numberCellType4.MinimumValue = 0;
			numberCellType4.SpinButton = true;
			numberCellType4.SpinDecimalIncrement = 1F;
			this.fpSpread1_Sheet1.Columns.Get(3).CellType = numberCellType4;
			this.fpSpread1_Sheet1.Columns.Get(3).Label = "Rechts";
			this.fpSpread1_Sheet1.RowHeader.Cells.Get(0, 0).Value = "Seitenränder";
			this.fpSpread1_Sheet1.RowHeader.Cells.Get(1, 0).Value = "Innenabstand";
			this.fpSpread1_Sheet1.RowHeader.Cells.Get(2, 0).Value = "Tabellenabstand";
			this.fpSpread1_Sheet1.RowHeader.Columns.Default.Resizable = false;
			this.fpSpread1_Sheet1.RowHeader.Columns.Get(0).Width = 103F;
			this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
			// 
			// ultraTabPageControl4
			// 
			this.ultraTabPageControl4.Controls.Add(this.numericUpDown1);
			this.ultraTabPageControl4.Controls.Add(this.label1);
			this.ultraTabPageControl4.Controls.Add(this.label2);
			resources.ApplyResources(this.ultraTabPageControl4, "ultraTabPageControl4");
			this.ultraTabPageControl4.Name = "ultraTabPageControl4";
			// 
			// numericUpDown1
			// 
			resources.ApplyResources(this.numericUpDown1, "numericUpDown1");
			this.numericUpDown1.Maximum = new decimal(new int[] {
				600,
				0,
				0,
				0});
			this.numericUpDown1.Minimum = new decimal(new int[] {
				72,
				0,
				0,
				0});
			this.numericUpDown1.Name = "numericUpDown1";
			this.numericUpDown1.Value = new decimal(new int[] {
				150,
				0,
				0,
				0});
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Name = "btnOK";
			// 
			// ultraTabControl1
			// 
			resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
			appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
			resources.ApplyResources(appearance1.FontData, "appearance1.FontData");
			resources.ApplyResources(appearance1, "appearance1");
			appearance1.ForceApplyResources = "FontData|";
			this.ultraTabControl1.Appearance = appearance1;
			appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
			resources.ApplyResources(appearance2.FontData, "appearance2.FontData");
			resources.ApplyResources(appearance2, "appearance2");
			appearance2.ForceApplyResources = "FontData|";
			this.ultraTabControl1.ClientAreaAppearance = appearance2;
			this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl3);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl4);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl5);
			this.ultraTabControl1.Name = "ultraTabControl1";
			this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
			ultraTab1.TabPage = this.ultraTabPageControl1;
			resources.ApplyResources(ultraTab1, "ultraTab1");
			ultraTab1.ForceApplyResources = "";
			ultraTab2.TabPage = this.ultraTabPageControl3;
			resources.ApplyResources(ultraTab2, "ultraTab2");
			ultraTab2.ForceApplyResources = "";
			ultraTab5.TabPage = this.ultraTabPageControl5;
			resources.ApplyResources(ultraTab5, "ultraTab5");
			ultraTab5.ForceApplyResources = "";
			ultraTab3.TabPage = this.ultraTabPageControl2;
			resources.ApplyResources(ultraTab3, "ultraTab3");
			ultraTab3.ForceApplyResources = "";
			ultraTab4.TabPage = this.ultraTabPageControl4;
			resources.ApplyResources(ultraTab4, "ultraTab4");
			ultraTab4.ForceApplyResources = "";
			this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
				ultraTab1,
				ultraTab2,
				ultraTab5,
				ultraTab3,
				ultraTab4});
			// 
			// ultraTabSharedControlsPage1
			// 
			resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
			this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
			// 
			// cbColorCombinations
			// 
			this.cbColorCombinations.AddToPaletteEntryAvailable = true;
			this.cbColorCombinations.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
			this.cbColorCombinations.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbColorCombinations.FormattingEnabled = true;
			resources.ApplyResources(this.cbColorCombinations, "cbColorCombinations");
			this.cbColorCombinations.Name = "cbColorCombinations";
			this.cbColorCombinations.SelectedItem = null;
			this.cbColorCombinations.SelectedObject = null;
			// 
			// frmReportConfig
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.ultraTabControl1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Name = "frmReportConfig";
			this.ultraTabPageControl1.ResumeLayout(false);
			this.ultraTabPageControl3.ResumeLayout(false);
			this.ultraTabPageControl3.PerformLayout();
			this.ultraTabPageControl5.ResumeLayout(false);
			this.ultraTabPageControl2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
			this.ultraTabPageControl4.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
