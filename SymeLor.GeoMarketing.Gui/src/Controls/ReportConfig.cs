/*
 * A WinForms page that edits the global report settings: fonts, colours with a supply-rate colour
 * ramp, symbols, pens, page margins and paddings, and the bitmap export resolution. Initialize
 * fills the controls from the stored settings through SettingsToControls with its handlers
 * detached, then attaches them. SaveOptions reads everything back through ControlsToSettings and
 * stores the new object, either on request or when the application menu closes while the page is
 * visible. Loading and saving match values by position: list item index, array index and
 * spreadsheet cell. The "Huff" and "District" feature checks change the entry counts identically
 * in both directions. A category list on the left shows one panel at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.ColorCombinations;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Controls
{
    /// <summary>
    /// Ein Control für Einstellungen für Charts und Pictogramme.
    /// </summary>
    internal class ReportConfig : UserControl
    {
        /// <summary>
        /// Guards EnableListeners and DisableListeners so the handlers are never attached twice and
        /// never removed when not attached; Dispose depends on this when Initialize never ran.
        /// </summary>
        private bool _EventHandlerAttached;
        /// <summary>
        /// Whether the user reversed the selected colour ramp. It is loaded from
        /// HuffSupplyRateColorRampReverse, reset when a new ramp is committed, and toggled on each
        /// revert. It is written back only when the Huff feature is present and a ramp is selected.
        /// </summary>
        private bool _selectedColorRampReversed;

        private IContainer components;
        private Label label28;
        private Label lbTitle;
        private ListBox lstCategory;
        private Panel panel1;
        private Panel pnlGeneral;
        private Label label33;
        private Panel pnlFonts;
        private Label label18;
        private Panel pnlColors;
        private Label label19;
        private Panel pnlBorders;
        private Label label21;
        private Panel pnlExport;
        private Label label22;
        private Panel pnlSymbols;
        private Label label23;
        private ListView listView1;
        private ColumnHeader columnHeader1;
        private ColorCombinationComboBox cbColorCombinations;
        private CharacteristicsControl characteristicsControl1;
        private Label label3;
        private CharacteristicsControl characteristicsControl2;
        private FarPoint.Win.Spread.FpSpread fpSpread1;
        private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
        private NumericUpDown numericUpDown1;
        private Label label1;
        private Label label2;
        private CharacteristicsControl characteristicsControl3;

        /// <summary>
        /// Only builds the controls, their texts and the category list; the stored settings are not
        /// loaded until Initialize is called.
        /// </summary>
        public ReportConfig()
        {
            // Must run first, because InitStrings, InitCategoryListbox and SetHeight all use
            // controls created here. InitStrings then replaces the designer's fixed German header
            // texts with string table entries.
            InitializeComponent();
            InitStrings();
            // Setting SelectedIndex to 0 inside raises Handle_lstCategory_SelectedIndexChanged,
            // which InitializeComponent attached, so only the colours panel is visible from the
            // start.
            InitCategoryListbox();
            SetHeight(listView1, 26);
        }

        /// <summary>
        /// This method does the work of a constructor.
        /// In contrast to the constructor, this method may throw exceptions.
        /// </summary>
        public void Initialize()
        {
            // Handlers are detached while the controls are filled, so events raised during loading
            // cannot touch the reverse flag or trigger a save, and are reattached afterwards.
            DisableListeners();
            cbColorCombinations.DisplayColorCount = 10;
            cbColorCombinations.DisplayMode = ColorCombinationComboBox.ListMode.OnlyColorRamps;
            characteristicsControl1.ShowAdvancedFillOptions(false);
            // SettingsToControls catches and reports its own exceptions, so EnableListeners still
            // runs when loading fails part way.
            SettingsToControls();
            EnableListeners();
        }

        /// <summary>
        /// Speichert die sichtbaren Inhalte als globale Optionen.
        /// </summary>
        public void SaveOptions()
        {
            // Builds a fresh settings object from the controls and stores it as the global report
            // settings. If reading a control fails part way, nothing is stored, because
            // ControlsToSettings returns null from its catch block.
            // The object cast checks for null without the value comparison of ReportSettings' !=.
            ReportSettings settings = ControlsToSettings();
            if ((object)settings != null)
            {
                GuiComponentAccessor.Instance.RegioApplication.Settings.SetReportSettings(settings);
            }
        }

        /// <summary>
        /// Erstellt eine ImageList und weist sie zu.
        /// </summary>
        private void SetHeight(ListView listView, int height)
        {
            // In Details view a ListView row is as tall as its small images, so an image list of
            // 1-pixel-wide images sets the row height. The height is scaled by AutoScaleFactor: 26
            // with a factor of 1.25 gives 32.5, truncated to 32.
            ImageList imageList = new ImageList();
            imageList.ImageSize = new Size(1, (int)(height*AutoScaleFactor.Height));
            listView.SmallImageList = imageList;
        }

        /// <summary>
        /// Überschreibt Strings aus der StringTable für die Controls.
        /// </summary>
        private void InitStrings()
        {
            // Column 0 is top, 1 bottom, 2 left, 3 right. Rows 0 to 2 hold page margins, page
            // paddings and table paddings. SettingsToControls and ControlsToSettings address the
            // cells by this layout.
            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = GuiManager.StringTable.Get("ReportOptionsTop");
            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = GuiManager.StringTable.Get("ReportOptionsBottom");
            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = GuiManager.StringTable.Get("ReportOptionsLeft");
            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 3).Value = GuiManager.StringTable.Get("ReportOptionsRight");
            fpSpread1_Sheet1.Columns.Get(0).Label = GuiManager.StringTable.Get("ReportOptionsTop");
            fpSpread1_Sheet1.Columns.Get(1).Label = GuiManager.StringTable.Get("ReportOptionsBottom");
            fpSpread1_Sheet1.Columns.Get(2).Label = GuiManager.StringTable.Get("ReportOptionsLeft");
            fpSpread1_Sheet1.Columns.Get(3).Label = GuiManager.StringTable.Get("ReportOptionsRight");
            fpSpread1_Sheet1.RowHeader.Cells.Get(0, 0).Value = GuiManager.StringTable.Get("ReportOptionsMargins");
            fpSpread1_Sheet1.RowHeader.Cells.Get(1, 0).Value = GuiManager.StringTable.Get("ReportOptionsPaddings");
            fpSpread1_Sheet1.RowHeader.Cells.Get(2, 0).Value = GuiManager.StringTable.Get("ReportOptionsTablePaddings");
        }

        /// <summary>Deaktiviert alle EventHandler.</summary>
        private void DisableListeners()
        {
            // Every handler added in EnableListeners is removed here, so the two lists must be
            // kept in step.
            if (_EventHandlerAttached)
            {
                listView1.DoubleClick -= listView1_DoubleClick;
                listView1.SizeChanged -= listView1_SizeChanged;
                cbColorCombinations.SelectedColorsReverted -= handle_cbColorCombinations_SelectedColorsReverted;
                cbColorCombinations.SelectionChangeCommitted -= handle_cbColorCombinations_SelectionChangeCommitted;

                // The accessor instance holds a reference to this control through the event.
                // Without removing it, the disposed control would stay reachable and could still
                // run SaveOptions when the menu closes.
                GuiComponentAccessor.Instance.ApplicationMenuClosing -= Handle_Gui_ApplicationMenuClosing;
                _EventHandlerAttached = false;
            }
        }

        /// <summary>Aktiviert alle EventHandler.</summary>
        private void EnableListeners()
        {
            if (!_EventHandlerAttached)
            {
                listView1.DoubleClick += listView1_DoubleClick;
                listView1.SizeChanged += listView1_SizeChanged;
                cbColorCombinations.SelectedColorsReverted += handle_cbColorCombinations_SelectedColorsReverted;
                cbColorCombinations.SelectionChangeCommitted += handle_cbColorCombinations_SelectionChangeCommitted;

                GuiComponentAccessor.Instance.ApplicationMenuClosing += Handle_Gui_ApplicationMenuClosing;
                _EventHandlerAttached = true;
            }
        }

        /// <summary>Lädt die Optionen.</summary>
        private void SettingsToControls()
        {
            try
            {
                // Everything below is filled from this one settings object; an exception at any
                // step leaves the controls after that step with their previous values.
                ReportSettings rs = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings();

                // Clearing first keeps repeated Initialize calls from appending a second set of
                // fonts.
                listView1.Items.Clear();
                // The order of these calls fixes the item indices that ControlsToSettings reads: 0
                // Default through 21 TocHeading2, then 22 to 24 for the Huff fonts. It also fixes
                // the index test in listView1_DoubleClick.
                AddFont(rs.Default, GuiManager.StringTable.Get("DataBrowserReportFontStyleDefault"));
                AddFont(rs.Heading1, GuiManager.StringTable.Get("DataBrowserReportFontStyleH1"));
                AddFont(rs.Heading2, GuiManager.StringTable.Get("DataBrowserReportFontStyleH2"));
                AddFont(rs.Heading3, GuiManager.StringTable.Get("DataBrowserReportFontStyleH3"));
                AddFont(rs.Heading4, GuiManager.StringTable.Get("DataBrowserReportFontStyleH4"));
                AddFont(rs.Heading5, GuiManager.StringTable.Get("DataBrowserReportFontStyleH5"));
                AddFont(rs.GridHeader, GuiManager.StringTable.Get("DataBrowserReportFontStyleGridHeader"));
                AddFont(rs.GridCell, GuiManager.StringTable.Get("DataBrowserReportFontStyleGridCell"));
                AddFont(rs.Legend1, GuiManager.StringTable.Get("FontStyleLegend1"));
                AddFont(rs.Legend2, GuiManager.StringTable.Get("FontStyleLegend2"));
                AddFont(rs.Legend3, GuiManager.StringTable.Get("FontStyleLegend3"));
                AddFont(rs.LegendContent, GuiManager.StringTable.Get("FontStyleLegendContent"));
                AddFont(rs.Footer, GuiManager.StringTable.Get("DataBrowserReportFontStyleFooter"));
                AddFont(rs.Header, GuiManager.StringTable.Get("DataBrowserReportFontStyleHeader"));
                AddFont(rs.Chart1, GuiManager.StringTable.Get("DataBrowserReportFontStyleChart1"));
                AddFont(rs.Chart2, GuiManager.StringTable.Get("DataBrowserReportFontStyleChart2"));
                AddFont(rs.Caption, GuiManager.StringTable.Get("DataBrowserReportCaption"));
                AddFont(rs.MapGrid, GuiManager.StringTable.Get("MapGridFont"));
                AddFont(rs.MapLabel, GuiManager.StringTable.Get("MapLabelFont"));
                AddFont(rs.LayerTable, GuiManager.StringTable.Get("LayerTableFont"));
                AddFont(rs.TocHeading1, GuiManager.StringTable.Get("TocHeading1"));
                AddFont(rs.TocHeading2, GuiManager.StringTable.Get("TocHeading2"));
                // ControlsToSettings checks the same feature, so items 22 to 24 exist exactly when
                // it reads them.
                if (FeatureManager.SupportsFeature("Huff"))
                {
                    AddFont(rs.HuffLocationFont, GuiManager.StringTable.Get("HuffLocationFont"));
                    AddFont(rs.HuffLocationFontClosed, GuiManager.StringTable.Get("HuffLocationFontClosed"));
                    AddFont(rs.HuffLocationFontNew, GuiManager.StringTable.Get("HuffLocationFontNew"));
                }

                // With District there are 12 entries and index 11 holds DistrictLockColor; without
                // it the arrays are replaced by 11-entry ones. ControlsToSettings reads index 11
                // under the same check.
                RgBrush[] brushes = new RgBrush[12];
                string[] brushNames = new string[12];
                if (!FeatureManager.SupportsFeature("District"))
                {
                    brushes = new RgBrush[11];
                    brushNames = new string[11];
                }
                // Each colour is wrapped in a brush for the characteristics control;
                // ControlsToSettings keeps only the ForeColor of each brush.
                brushes[0] = new RgBrush(rs.SolidBackground);
                brushNames[0] = GuiManager.StringTable.Get("SolidBackground");
                
                brushes[1] = new RgBrush(rs.MapBackground);
                brushNames[1] = GuiManager.StringTable.Get("MapBackground");
                
                brushes[2] = new RgBrush(rs.TextBackground);
                brushNames[2] = GuiManager.StringTable.Get("TextBackground");

                brushes[3] = new RgBrush(rs.ImageBackground);
                brushNames[3] = GuiManager.StringTable.Get("ImageBackground");

                brushes[4] = new RgBrush(rs.ChartLegendBackground);
                brushNames[4] = GuiManager.StringTable.Get("DataBrowserChartLegendBackground");

                brushes[5] = new RgBrush(rs.GridCellBackground);
                brushNames[5] = GuiManager.StringTable.Get("DataBrowserGridCellBackground");

                brushes[6] = new RgBrush(rs.GridHeaderBackground);
                brushNames[6] = GuiManager.StringTable.Get("DataBrowserGridHeaderBackground");

                brushes[7] = new RgBrush(rs.ChartColor1);
                brushNames[7] = GuiManager.StringTable.Get("DataBrowserChartColor1");

                brushes[8] = new RgBrush(rs.ChartColor2);
                brushNames[8] = GuiManager.StringTable.Get("DataBrowserChartColor2");

                brushes[9] = new RgBrush(rs.ChartCutoff);
                brushNames[9] = GuiManager.StringTable.Get("ChartCutoffColor");

                brushes[10] = new RgBrush(rs.GeoPolygon);
                brushNames[10] = GuiManager.StringTable.Get("GeoPolygonColor");

                if (FeatureManager.SupportsFeature("District"))
                {
                    brushes[11] = new RgBrush(rs.DistrictLockColor);
                    brushNames[11] = GuiManager.StringTable.Get("DistrictLockColor");
                }

                if (FeatureManager.SupportsFeature("Huff"))
                {
                    var hsrColorRamp = new RgColorRamp();
                    // Enum.Parse throws for a name that is not a ColorRampType member. The catch
                    // below then reports it, and the brushes, symbols, pens, spreadsheet and
                    // resolution are not loaded.
                    hsrColorRamp.ColorRampType = (ColorRampType) Enum.Parse(typeof (ColorRampType), rs.HuffSupplyRateColorRampType);
                    // HuffSupplyRateColorCount must be at least 2, because indices 0 and 1 are
                    // always written. A count of 3 also takes the third colour.
                    hsrColorRamp.Colors = new Color[rs.HuffSupplyRateColorCount];
                    hsrColorRamp.Colors[0] = rs.HuffSupplyRateColor1;
                    hsrColorRamp.Colors[1] = rs.HuffSupplyRateColor2;
                    if (hsrColorRamp.Colors.Length == 3)
                    {
                        hsrColorRamp.Colors[2] = rs.HuffSupplyRateColor3;
                    }

                    cbColorCombinations.SelectedObject = hsrColorRamp;
                    // Set after the ramp is selected, so the stored reverse state applies to the
                    // ramp just chosen.
                    _selectedColorRampReversed = rs.HuffSupplyRateColorRampReverse;
                }
                    
                // The names and brushes arrays share their indices: entry i of one labels entry i
                // of the other.
                characteristicsControl1.Values = brushNames;
                characteristicsControl1.Brushes = brushes;

                // With Huff there are 8 symbols, otherwise only the default symbol.
                // ControlsToSettings always reads index 0 and reads 1 to 7 only under the same
                // check.
                if (FeatureManager.SupportsFeature("Huff"))
                {
                    RgSymbol[] symbols = new RgSymbol[8];
                    string[] symbolNames = new string[8];

                    symbols[0] = rs.DefaultSymbol;
                    symbolNames[0] = GuiManager.StringTable.Get("DefaultSymbol");
                    symbols[1] = rs.HuffSymbol;
                    symbolNames[1] = GuiManager.StringTable.Get("HuffSymbol");
                    symbols[2] = rs.HuffSymbolClosed;
                    symbolNames[2] = GuiManager.StringTable.Get("HuffSymbolClosed");
                    symbols[3] = rs.HuffSymbolNew;
                    symbolNames[3] = GuiManager.StringTable.Get("HuffSymbolNew");
                    symbols[4] = rs.HuffSymbolScaledPotential;
                    symbolNames[4] = GuiManager.StringTable.Get("HuffSymbolScaledPotential");
                    symbols[5] = rs.HuffSymbolMarketShareChange;
                    symbolNames[5] = GuiManager.StringTable.Get("HuffSymbolMarketShareChange");
                    symbols[6] = rs.HuffSymbolIncrease;
                    symbolNames[6] = GuiManager.StringTable.Get("HuffSymbolIncrease");
                    symbols[7] = rs.HuffSymbolDecrease;
                    symbolNames[7] = GuiManager.StringTable.Get("HuffSymbolDecrease");

                    characteristicsControl2.Values = symbolNames;
                    characteristicsControl2.Symbols = symbols;
                }
                else
                {
                    RgSymbol[] symbols = new RgSymbol[1];
                    string[] symbolNames = new string[1];
                    symbols[0] = rs.DefaultSymbol;
                    symbolNames[0] = GuiManager.StringTable.Get("DefaultSymbol");
                    characteristicsControl2.Values = symbolNames;
                    characteristicsControl2.Symbols = symbols;
                }

                // Pen indices 0 to 10 match the reads in ControlsToSettings one for one.
                RgPen[] pens = new RgPen[11];
                string[] penNames = new string[11];
                pens[0] = rs.SolidPen;
                penNames[0] = GuiManager.StringTable.Get("SolidPen");

                pens[1] = rs.TextPen;
                penNames[1] = GuiManager.StringTable.Get("TextPen");

                pens[2] = rs.MapPen;
                penNames[2] = GuiManager.StringTable.Get("MapPen");

                pens[3] = rs.ChartLegendBorderPen;
                penNames[3] = GuiManager.StringTable.Get("DataBrowserChartLegendBorder");

                pens[4] = rs.GridBorderPen;
                penNames[4] = GuiManager.StringTable.Get("DataBrowserGridBorder");

                pens[5] = rs.GridLine;
                penNames[5] = GuiManager.StringTable.Get("DataBrowserGridLine");

                pens[6] = rs.GridHeaderLine;
                penNames[6] = GuiManager.StringTable.Get("DataBrowserGridHeaderLine");

                pens[7] = rs.GeoPen;
                penNames[7] = GuiManager.StringTable.Get("GeoPen");

                pens[8] = rs.GeoPolygonPen;
                penNames[8] = GuiManager.StringTable.Get("GeoPolygonPen");

                pens[9] = rs.LabelPen;
                penNames[9] = GuiManager.StringTable.Get("LabelPen");

                pens[10] = rs.LineChartPen;
                penNames[10] = GuiManager.StringTable.Get("LineChartPen");
                    
                characteristicsControl3.Values = penNames;
                characteristicsControl3.Pens = pens;

                // Array order is left, right, top, bottom, while the columns are top, bottom,
                // left, right. So element 0 goes to column 2, 1 to column 3, 2 to column 0 and 3
                // to column 1. The same mapping is used for all three rows and in
                // ControlsToSettings.
                fpSpread1_Sheet1.Cells[0, 2].Value = rs.PageMargins[0];
                fpSpread1_Sheet1.Cells[0, 3].Value = rs.PageMargins[1];
                fpSpread1_Sheet1.Cells[0, 0].Value = rs.PageMargins[2];
                fpSpread1_Sheet1.Cells[0, 1].Value = rs.PageMargins[3];

                fpSpread1_Sheet1.Cells[1, 2].Value = rs.PagePaddings[0];
                fpSpread1_Sheet1.Cells[1, 3].Value = rs.PagePaddings[1];
                fpSpread1_Sheet1.Cells[1, 0].Value = rs.PagePaddings[2];
                fpSpread1_Sheet1.Cells[1, 1].Value = rs.PagePaddings[3];

                fpSpread1_Sheet1.Cells[2, 2].Value = rs.GridCellPaddings[0];
                fpSpread1_Sheet1.Cells[2, 3].Value = rs.GridCellPaddings[1];
                fpSpread1_Sheet1.Cells[2, 0].Value = rs.GridCellPaddings[2];
                fpSpread1_Sheet1.Cells[2, 1].Value = rs.GridCellPaddings[3];

                // NumericUpDown throws ArgumentOutOfRangeException for values outside its range of
                // 72 to 600, which the catch below reports.
                numericUpDown1.Value = rs.BitmapsResolution;
            }
            catch (Exception ex)
            {
                // Any failure while loading is reported here instead of escaping to Initialize.
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Fügt einen Eintrag zur ReportOptions-ListView hinzu.
        /// </summary>
        /// <param name="rf">The font.</param>
        /// <param name="title"></param>
        private void AddFont(RgFont rf, string title)
        {
            // The RgFont is kept in Tag so ControlsToSettings and the font dialog can read it
            // back; the item shows its title drawn in that font and colour.
            ListViewItem lvi = new ListViewItem();
            lvi.Tag = rf;
            lvi.Text = title;
            lvi.Font = new Font(rf.FontFamily, rf.Size, rf.Style);
            lvi.ForeColor = rf.ForeColor;
            listView1.Items.Add(lvi);
        }

        /// <summary>
        /// Opens the font dialog for the selected font and writes a non-null result back into the
        /// item's Tag, font and colour.
        /// </summary>
        private void listView1_DoubleClick(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count > 0)
            {
                // The dialog gets a clone, so the font in Tag stays unchanged until a result comes
                // back.
                RgFont f = (RgFont) ((RgFont) listView1.SelectedItems[0].Tag).Clone();
                RgFont rf = GuiComponentAccessor.Instance.ShowFontDialog(ParentForm, f,
                    (listView1.SelectedIndices[0] > 12));

                // A null result leaves the item as it was.
                if (rf != null)
                {
                    listView1.SelectedItems[0].Tag = rf;
                    listView1.SelectedItems[0].Font = rf.ToFont();
                    listView1.SelectedItems[0].ForeColor = rf.ForeColor;
                }
            }
        }

        private void listView1_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the single column as wide as the list minus both 3D borders: a width of 300
            // with 2-pixel borders gives 296.
            listView1.Columns[0].Width = listView1.Width - 2*SystemInformation.Border3DSize.Width;
        }
        /// <summary>
        /// Übernimmt die Control-Einstellungen der Formular-Komponenten und erzeugt ein ReportSettings-Objekt
        /// </summary>
        /// <returns>Das ReportSettings-Objekt</returns>
        private ReportSettings ControlsToSettings()
        {
            // A fresh object, so any field not assigned below keeps whatever new ReportSettings()
            // gives it. This applies, for example, to the Huff fields without that feature and to
            // DistrictLockColor without District.
            ReportSettings rs = new ReportSettings();

            try
            {
                // These indices rely on the AddFont order in SettingsToControls; a missing item
                // throws, which the catch turns into a null result.
                rs.Default = (RgFont) listView1.Items[0].Tag;
                rs.Heading1 = (RgFont) listView1.Items[1].Tag;
                rs.Heading2 = (RgFont) listView1.Items[2].Tag;
                rs.Heading3 = (RgFont) listView1.Items[3].Tag;
                rs.Heading4 = (RgFont) listView1.Items[4].Tag;
                rs.Heading5 = (RgFont) listView1.Items[5].Tag;
                rs.GridHeader = (RgFont) listView1.Items[6].Tag;
                rs.GridCell = (RgFont) listView1.Items[7].Tag;
                rs.Legend1 = (RgFont) listView1.Items[8].Tag;
                rs.Legend2 = (RgFont) listView1.Items[9].Tag;
                rs.Legend3 = (RgFont) listView1.Items[10].Tag;
                rs.LegendContent = (RgFont) listView1.Items[11].Tag;
                rs.Footer = (RgFont) listView1.Items[12].Tag;
                rs.Header = (RgFont) listView1.Items[13].Tag;
                rs.Chart1 = (RgFont) listView1.Items[14].Tag;
                rs.Chart2 = (RgFont) listView1.Items[15].Tag;
                rs.Caption = (RgFont) listView1.Items[16].Tag;
                rs.MapGrid = (RgFont) listView1.Items[17].Tag;
                rs.MapLabel = (RgFont) listView1.Items[18].Tag;
                rs.LayerTable = (RgFont) listView1.Items[19].Tag;
                rs.TocHeading1 = (RgFont)listView1.Items[20].Tag;
                rs.TocHeading2 = (RgFont)listView1.Items[21].Tag;
                if (FeatureManager.SupportsFeature("Huff"))
                {
                    rs.HuffLocationFont = (RgFont)listView1.Items[22].Tag;
                    rs.HuffLocationFontClosed = (RgFont)listView1.Items[23].Tag;
                    rs.HuffLocationFontNew = (RgFont)listView1.Items[24].Tag;
                }

                // Only the colour of each brush is saved.
                RgBrush[] brushes = characteristicsControl1.Brushes;
                rs.SolidBackground = brushes[0].ForeColor;
                rs.MapBackground = brushes[1].ForeColor;
                rs.TextBackground = brushes[2].ForeColor;
                rs.ImageBackground = brushes[3].ForeColor;
                rs.ChartLegendBackground = brushes[4].ForeColor;
                rs.GridCellBackground = brushes[5].ForeColor;
                rs.GridHeaderBackground = brushes[6].ForeColor;
                rs.ChartColor1 = brushes[7].ForeColor;
                rs.ChartColor2 = brushes[8].ForeColor;
                rs.ChartCutoff = brushes[9].ForeColor;
                rs.GeoPolygon = brushes[10].ForeColor;
                if (FeatureManager.SupportsFeature("District"))
                {
                    rs.DistrictLockColor = brushes[11].ForeColor;
                }

                RgPen[] pens = characteristicsControl3.Pens;
                rs.SolidPen = pens[0];
                rs.TextPen = pens[1];
                rs.MapPen = pens[2];
                rs.ChartLegendBorderPen = pens[3];
                rs.GridBorderPen = pens[4];
                rs.GridLine = pens[5];
                rs.GridHeaderLine = pens[6];
                rs.GeoPen = pens[7];
                rs.GeoPolygonPen = pens[8];
                rs.LabelPen = pens[9];
                rs.LineChartPen = pens[10];

                // Symbol 0 is always present. Its flags are forced to variable colour on every
                // save, whatever the control holds.
                rs.DefaultSymbol = characteristicsControl2.Symbols[0];
                rs.DefaultSymbol.UsesOriginalColor = false;
                rs.DefaultSymbol.UsesVariableColor = true;
                if (FeatureManager.SupportsFeature("Huff"))
                {
                    RgColorRamp hsrColorRamp = cbColorCombinations.GetSelectedColorRamp();
                    // Without a selected ramp, the Huff ramp fields keep their defaults while the
                    // Huff symbols are still read.
                    if (hsrColorRamp != null)
                    {
                        rs.HuffSupplyRateColor1 = hsrColorRamp.Colors[0];
                        rs.HuffSupplyRateColor2 = hsrColorRamp.Colors[1];
                        // The count saved is the real ramp length, so a 2-colour ramp stores 2 and
                        // SettingsToControls later skips the third colour.
                        if(hsrColorRamp.Colors.Length > 2)
                            rs.HuffSupplyRateColor3 = hsrColorRamp.Colors[2];
                        rs.HuffSupplyRateColorCount = hsrColorRamp.Colors.Length;
                        rs.HuffSupplyRateColorRampType = hsrColorRamp.ColorRampType.ToString();
                        rs.HuffSupplyRateColorRampReverse = _selectedColorRampReversed;
                    }
                    rs.HuffSymbol = characteristicsControl2.Symbols[1];
                    rs.HuffSymbolClosed = characteristicsControl2.Symbols[2];
                    rs.HuffSymbolNew = characteristicsControl2.Symbols[3];
                    rs.HuffSymbolScaledPotential = characteristicsControl2.Symbols[4];
                    rs.HuffSymbolMarketShareChange = characteristicsControl2.Symbols[5];
                    rs.HuffSymbolIncrease = characteristicsControl2.Symbols[6];
                    rs.HuffSymbolDecrease = characteristicsControl2.Symbols[7];
                }

                // float.Parse uses the current culture on the cells' displayed text. Text that
                // does not parse throws FormatException, and the whole save returns null.
                rs.PageMargins = new[]
                    {
                        float.Parse(fpSpread1_Sheet1.Cells[0, 2].Text),
                        float.Parse(fpSpread1_Sheet1.Cells[0, 3].Text),
                        float.Parse(fpSpread1_Sheet1.Cells[0, 0].Text),
                        float.Parse(fpSpread1_Sheet1.Cells[0, 1].Text),
                    };

                rs.PagePaddings = new[]
                    {
                        float.Parse(fpSpread1_Sheet1.Cells[1, 2].Text),
                        float.Parse(fpSpread1_Sheet1.Cells[1, 3].Text),
                        float.Parse(fpSpread1_Sheet1.Cells[1, 0].Text),
                        float.Parse(fpSpread1_Sheet1.Cells[1, 1].Text),
                    };

                rs.GridCellPaddings = new[]
                    {
                        float.Parse(fpSpread1_Sheet1.Cells[2, 2].Text),
                        float.Parse(fpSpread1_Sheet1.Cells[2, 3].Text),
                        float.Parse(fpSpread1_Sheet1.Cells[2, 0].Text),
                        float.Parse(fpSpread1_Sheet1.Cells[2, 1].Text),
                    };

                // The NumericUpDown keeps this between 72 and 600.
                rs.BitmapsResolution = (int)numericUpDown1.Value;
                return rs;
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
                // No object is returned here, as it may be only partly filled from the controls.
                return null;
            }
        }

        /// <summary>
        /// Initialisiert die Liste mit den Kategorien.
        /// </summary>
        private void InitCategoryListbox()
        {
            // Each entry pairs a caption with the panel it shows; the pens entry opens pnlGeneral.
            lstCategory.Items.Clear();
            lstCategory.Items.Add(new CategoryListEntry(GuiManager.StringTable.Get("ReportConfig_Category_Colors"), pnlColors));
            lstCategory.Items.Add(new CategoryListEntry(GuiManager.StringTable.Get("ReportConfig_Category_Symbols"), pnlSymbols));
            lstCategory.Items.Add(new CategoryListEntry(GuiManager.StringTable.Get("ReportConfig_Category_Pens"), pnlGeneral));
            lstCategory.Items.Add(new CategoryListEntry(GuiManager.StringTable.Get("ReportConfig_Category_Fonts"), pnlFonts));
            lstCategory.Items.Add(new CategoryListEntry(GuiManager.StringTable.Get("ReportConfig_Category_Borders"), pnlBorders));
            lstCategory.Items.Add(new CategoryListEntry(GuiManager.StringTable.Get("ReportConfig_Category_Export"), pnlExport));
            lstCategory.SelectedIndex = 0;
        }

        private void Handle_lstCategory_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Every panel is hidden before the selected one is shown. If nothing is selected,
                // SelectedIndex is -1 and the lookup throws after all panels are hidden; the catch
                // reports it.
                for (int i = 0; i < lstCategory.Items.Count; i++)
                {
                    ((CategoryListEntry)lstCategory.Items[i]).Panel.Visible = false;
                }
                ((CategoryListEntry)lstCategory.Items[lstCategory.SelectedIndex]).Panel.Visible = true;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }

        }

        /// <summary>
        /// Settings are saved through this event only while the page is visible. The cancel
        /// argument is never set, so closing is not prevented.
        /// </summary>
        private void Handle_Gui_ApplicationMenuClosing(object sender, CancelEventArgs e)
        {
            if (Visible)
            {
                SaveOptions();
            }
        }

        /// <summary>
        /// A newly committed ramp starts unreversed.
        /// </summary>
        private void handle_cbColorCombinations_SelectionChangeCommitted(object sender, EventArgs e)
        {
            _selectedColorRampReversed = false;
        }

        private void handle_cbColorCombinations_SelectedColorsReverted(object sender, EventArgs e)
        {
            // Each revert flips the flag, so two reverts return to the original direction.
            _selectedColorRampReversed = !_selectedColorRampReversed;
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches the handlers, disposes the designer container, then the base control.
            if (disposing)
            {
                // DisableListeners does nothing when Initialize never attached the handlers.
                DisableListeners();
            }
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Its defaults show until SettingsToControls overwrites them: 5 for
        /// margins and paddings, 1 for table paddings and 150 for resolution. It limits the
        /// spreadsheet cells to 0 to 100 with one decimal place and the resolution to 72 to 600.
        /// The category list handler is attached here rather than in EnableListeners, so it stays
        /// attached for the control's lifetime.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ReportConfig));
            FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
            FarPoint.Win.Spread.CellType.NumberCellType numberCellType1 = new FarPoint.Win.Spread.CellType.NumberCellType();
            FarPoint.Win.Spread.CellType.NumberCellType numberCellType2 = new FarPoint.Win.Spread.CellType.NumberCellType();
            FarPoint.Win.Spread.CellType.NumberCellType numberCellType3 = new FarPoint.Win.Spread.CellType.NumberCellType();
            FarPoint.Win.Spread.CellType.NumberCellType numberCellType4 = new FarPoint.Win.Spread.CellType.NumberCellType();
            label28 = new Label();
            lbTitle = new Label();
            lstCategory = new ListBox();
            panel1 = new Panel();
            pnlBorders = new Panel();
            fpSpread1 = new FarPoint.Win.Spread.FpSpread();
            fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
            label21 = new Label();
            pnlExport = new Panel();
            numericUpDown1 = new NumericUpDown();
            label1 = new Label();
            label2 = new Label();
            label22 = new Label();
            pnlSymbols = new Panel();
            characteristicsControl2 = new CharacteristicsControl();
            label23 = new Label();
            pnlGeneral = new Panel();
            characteristicsControl3 = new CharacteristicsControl();
            label33 = new Label();
            pnlFonts = new Panel();
            listView1 = new ListView();
            columnHeader1 = new ColumnHeader();
            label18 = new Label();
            pnlColors = new Panel();
            cbColorCombinations = new ColorCombinationComboBox();
            characteristicsControl1 = new CharacteristicsControl();
            label3 = new Label();
            label19 = new Label();
            panel1.SuspendLayout();
            pnlBorders.SuspendLayout();
            ((ISupportInitialize)fpSpread1).BeginInit();
            ((ISupportInitialize)fpSpread1_Sheet1).BeginInit();
            pnlExport.SuspendLayout();
            ((ISupportInitialize)numericUpDown1).BeginInit();
            pnlSymbols.SuspendLayout();
            pnlGeneral.SuspendLayout();
            pnlFonts.SuspendLayout();
            pnlColors.SuspendLayout();
            SuspendLayout();
            // 
            // label28
            // 
            resources.ApplyResources(label28, "label28");
            label28.ForeColor = Color.FromArgb(0, 65, 134);
            label28.Name = "label28";
            // 
            // lbTitle
            // 
            resources.ApplyResources(lbTitle, "lbTitle");
            lbTitle.ForeColor = SystemColors.GrayText;
            lbTitle.Name = "lbTitle";
            // 
            // lstCategory
            // 
            resources.ApplyResources(lstCategory, "lstCategory");
            lstCategory.BorderStyle = BorderStyle.None;
            lstCategory.FormattingEnabled = true;
            lstCategory.Name = "lstCategory";
            lstCategory.SelectedIndexChanged += Handle_lstCategory_SelectedIndexChanged;
            // 
            // panel1
            // 
            resources.ApplyResources(panel1, "panel1");
            panel1.Controls.Add(pnlBorders);
            panel1.Controls.Add(pnlExport);
            panel1.Controls.Add(pnlSymbols);
            panel1.Controls.Add(pnlGeneral);
            panel1.Controls.Add(pnlFonts);
            panel1.Controls.Add(pnlColors);
            panel1.Name = "panel1";
            // 
            // pnlBorders
            // 
            pnlBorders.Controls.Add(fpSpread1);
            pnlBorders.Controls.Add(label21);
            resources.ApplyResources(pnlBorders, "pnlBorders");
            pnlBorders.Name = "pnlBorders";
            // 
            // fpSpread1
            // 
            fpSpread1.About = "2.0.7.0";
            resources.ApplyResources(fpSpread1, "fpSpread1");
            fpSpread1.BackColor = Color.Transparent;
            fpSpread1.BorderStyle = BorderStyle.None;
            fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
            fpSpread1.Name = "fpSpread1";
            fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] { fpSpread1_Sheet1 });
            tipAppearance1.BackColor = SystemColors.Info;
            tipAppearance1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            tipAppearance1.ForeColor = SystemColors.InfoText;
            fpSpread1.TextTipAppearance = tipAppearance1;
            fpSpread1.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
            // 
            // fpSpread1_Sheet1
            // 
            fpSpread1_Sheet1.Reset();
            fpSpread1_Sheet1.SheetName = "Sheet1";
            fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
            fpSpread1_Sheet1.ColumnCount = 4;
            fpSpread1_Sheet1.RowCount = 3;
            fpSpread1_Sheet1.Cells.Get(0, 0).Value = 5;
            fpSpread1_Sheet1.Cells.Get(0, 1).Value = 5;
            fpSpread1_Sheet1.Cells.Get(0, 2).Value = 5;
            fpSpread1_Sheet1.Cells.Get(0, 3).Value = 5;
            fpSpread1_Sheet1.Cells.Get(1, 0).Value = 5;
            fpSpread1_Sheet1.Cells.Get(1, 1).Value = 5;
            fpSpread1_Sheet1.Cells.Get(1, 2).Value = 5;
            fpSpread1_Sheet1.Cells.Get(1, 3).Value = 5;
            fpSpread1_Sheet1.Cells.Get(2, 0).Value = 1;
            fpSpread1_Sheet1.Cells.Get(2, 1).Value = 1;
            fpSpread1_Sheet1.Cells.Get(2, 2).Value = 1;
            fpSpread1_Sheet1.Cells.Get(2, 3).Value = 1;
            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = "Oben";
            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = "Unten";
            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = "Links";
            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 3).Value = "Rechts";
            fpSpread1_Sheet1.ColumnHeader.HorizontalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None, Color.Transparent, SystemColors.ControlLightLight, Color.Transparent);
            fpSpread1_Sheet1.ColumnHeader.VerticalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
            numberCellType1.DecimalPlaces = 1;
            numberCellType1.MaximumValue = 100D;
            numberCellType1.MinimumValue = 0D;
            numberCellType1.SpinButton = true;
            numberCellType1.SpinDecimalIncrement = 1F;
            fpSpread1_Sheet1.Columns.Get(0).CellType = numberCellType1;
            fpSpread1_Sheet1.Columns.Get(0).Label = "Oben";
            numberCellType2.DecimalPlaces = 1;
            numberCellType2.MaximumValue = 100D;
            numberCellType2.MinimumValue = 0D;
            numberCellType2.SpinButton = true;
            numberCellType2.SpinDecimalIncrement = 1F;
            fpSpread1_Sheet1.Columns.Get(1).CellType = numberCellType2;
            fpSpread1_Sheet1.Columns.Get(1).Label = "Unten";
            numberCellType3.DecimalPlaces = 1;
            numberCellType3.MaximumValue = 100D;
            numberCellType3.MinimumValue = 0D;
            numberCellType3.SpinButton = true;
            numberCellType3.SpinDecimalIncrement = 1F;
            fpSpread1_Sheet1.Columns.Get(2).CellType = numberCellType3;
            fpSpread1_Sheet1.Columns.Get(2).Label = "Links";
            numberCellType4.DecimalPlaces = 1;
            numberCellType4.MaximumValue = 100D;
            numberCellType4.MinimumValue = 0D;
            numberCellType4.SpinButton = true;
            numberCellType4.SpinDecimalIncrement = 1F;
            fpSpread1_Sheet1.Columns.Get(3).CellType = numberCellType4;
            fpSpread1_Sheet1.Columns.Get(3).Label = "Rechts";
            fpSpread1_Sheet1.GrayAreaBackColor = Color.Transparent;
            fpSpread1_Sheet1.RowHeader.Cells.Get(0, 0).Value = "Seitenränder";
            fpSpread1_Sheet1.RowHeader.Cells.Get(1, 0).Value = "Innenabstand";
            fpSpread1_Sheet1.RowHeader.Cells.Get(2, 0).Value = "Tabellenabstand";
            fpSpread1_Sheet1.RowHeader.Columns.Default.Resizable = false;
            fpSpread1_Sheet1.RowHeader.Columns.Get(0).Width = 103F;
            fpSpread1_Sheet1.RowHeader.HorizontalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
            fpSpread1_Sheet1.RowHeader.VerticalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
            fpSpread1_Sheet1.SheetCornerHorizontalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
            fpSpread1_Sheet1.SheetCornerVerticalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
            fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
            // 
            // label21
            // 
            resources.ApplyResources(label21, "label21");
            label21.ForeColor = Color.FromArgb(0, 65, 134);
            label21.Name = "label21";
            // 
            // pnlExport
            // 
            pnlExport.Controls.Add(numericUpDown1);
            pnlExport.Controls.Add(label1);
            pnlExport.Controls.Add(label2);
            pnlExport.Controls.Add(label22);
            resources.ApplyResources(pnlExport, "pnlExport");
            pnlExport.Name = "pnlExport";
            // 
            // numericUpDown1
            // 
            resources.ApplyResources(numericUpDown1, "numericUpDown1");
            numericUpDown1.Maximum = new decimal(new int[] { 600, 0, 0, 0 });
            numericUpDown1.Minimum = new decimal(new int[] { 72, 0, 0, 0 });
            numericUpDown1.Name = "numericUpDown1";
            numericUpDown1.Value = new decimal(new int[] { 150, 0, 0, 0 });
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // label22
            // 
            resources.ApplyResources(label22, "label22");
            label22.ForeColor = Color.FromArgb(0, 65, 134);
            label22.Name = "label22";
            // 
            // pnlSymbols
            // 
            pnlSymbols.Controls.Add(characteristicsControl2);
            pnlSymbols.Controls.Add(label23);
            resources.ApplyResources(pnlSymbols, "pnlSymbols");
            pnlSymbols.Name = "pnlSymbols";
            // 
            // characteristicsControl2
            // 
            resources.ApplyResources(characteristicsControl2, "characteristicsControl2");
            characteristicsControl2.BackColor = SystemColors.Control;
            characteristicsControl2.ControlMode = 1;
            characteristicsControl2.Name = "characteristicsControl2";
            characteristicsControl2.NumberOfDecimalPlaces = 0;
            characteristicsControl2.Sizes = new float[0];
            characteristicsControl2.SortButtonsVisible = false;
            characteristicsControl2.Values = new object[0];
            // 
            // label23
            // 
            resources.ApplyResources(label23, "label23");
            label23.ForeColor = Color.FromArgb(0, 65, 134);
            label23.Name = "label23";
            // 
            // pnlGeneral
            // 
            pnlGeneral.Controls.Add(characteristicsControl3);
            pnlGeneral.Controls.Add(label33);
            resources.ApplyResources(pnlGeneral, "pnlGeneral");
            pnlGeneral.Name = "pnlGeneral";
            // 
            // characteristicsControl3
            // 
            resources.ApplyResources(characteristicsControl3, "characteristicsControl3");
            characteristicsControl3.BackColor = SystemColors.Control;
            characteristicsControl3.ControlMode = 2;
            characteristicsControl3.Name = "characteristicsControl3";
            characteristicsControl3.NumberOfDecimalPlaces = 0;
            characteristicsControl3.Sizes = new float[0];
            characteristicsControl3.SortButtonsVisible = false;
            characteristicsControl3.Values = new object[0];
            // 
            // label33
            // 
            resources.ApplyResources(label33, "label33");
            label33.ForeColor = Color.FromArgb(0, 65, 134);
            label33.Name = "label33";
            // 
            // pnlFonts
            // 
            pnlFonts.Controls.Add(listView1);
            pnlFonts.Controls.Add(label18);
            resources.ApplyResources(pnlFonts, "pnlFonts");
            pnlFonts.Name = "pnlFonts";
            // 
            // listView1
            // 
            resources.ApplyResources(listView1, "listView1");
            listView1.BorderStyle = BorderStyle.None;
            listView1.Columns.AddRange(new ColumnHeader[] { columnHeader1 });
            listView1.Cursor = Cursors.Hand;
            listView1.FullRowSelect = true;
            listView1.HeaderStyle = ColumnHeaderStyle.None;
            listView1.MultiSelect = false;
            listView1.Name = "listView1";
            listView1.UseCompatibleStateImageBehavior = false;
            listView1.View = View.Details;
            // 
            // columnHeader1
            // 
            resources.ApplyResources(columnHeader1, "columnHeader1");
            // 
            // label18
            // 
            resources.ApplyResources(label18, "label18");
            label18.ForeColor = Color.FromArgb(0, 65, 134);
            label18.Name = "label18";
            // 
            // pnlColors
            // 
            pnlColors.Controls.Add(cbColorCombinations);
            pnlColors.Controls.Add(characteristicsControl1);
            pnlColors.Controls.Add(label3);
            pnlColors.Controls.Add(label19);
            resources.ApplyResources(pnlColors, "pnlColors");
            pnlColors.Name = "pnlColors";
            // 
            // cbColorCombinations
            // 
            cbColorCombinations.AddToPaletteEntryAvailable = true;
            resources.ApplyResources(cbColorCombinations, "cbColorCombinations");
            cbColorCombinations.DisplayColorCount = 0;
            cbColorCombinations.DisplayMode = ColorCombinationComboBox.ListMode.All;
            cbColorCombinations.DrawMode = DrawMode.OwnerDrawVariable;
            cbColorCombinations.DropDownStyle = ComboBoxStyle.DropDownList;
            cbColorCombinations.FormattingEnabled = true;
            cbColorCombinations.Name = "cbColorCombinations";
            cbColorCombinations.SelectedItem = null;
            cbColorCombinations.SelectedObject = null;
            // 
            // characteristicsControl1
            // 
            resources.ApplyResources(characteristicsControl1, "characteristicsControl1");
            characteristicsControl1.BackColor = SystemColors.Control;
            characteristicsControl1.ControlMode = 0;
            characteristicsControl1.Name = "characteristicsControl1";
            characteristicsControl1.NumberOfDecimalPlaces = 0;
            characteristicsControl1.Sizes = new float[0];
            characteristicsControl1.SortButtonsVisible = false;
            characteristicsControl1.Values = new object[0];
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // label19
            // 
            resources.ApplyResources(label19, "label19");
            label19.ForeColor = Color.FromArgb(0, 65, 134);
            label19.Name = "label19";
            // 
            // ReportConfig
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(panel1);
            Controls.Add(label28);
            Controls.Add(lbTitle);
            Controls.Add(lstCategory);
            MinimumSize = new Size(600, 560);
            Name = "ReportConfig";
            panel1.ResumeLayout(false);
            pnlBorders.ResumeLayout(false);
            pnlBorders.PerformLayout();
            ((ISupportInitialize)fpSpread1).EndInit();
            ((ISupportInitialize)fpSpread1_Sheet1).EndInit();
            pnlExport.ResumeLayout(false);
            pnlExport.PerformLayout();
            ((ISupportInitialize)numericUpDown1).EndInit();
            pnlSymbols.ResumeLayout(false);
            pnlSymbols.PerformLayout();
            pnlGeneral.ResumeLayout(false);
            pnlGeneral.PerformLayout();
            pnlFonts.ResumeLayout(false);
            pnlFonts.PerformLayout();
            pnlColors.ResumeLayout(false);
            pnlColors.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
