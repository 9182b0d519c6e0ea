/*
 * Shows one row per chart symbol in a two-column spreadsheet, with the symbol drawn in a locked
 * first column and a drop-down of layer column names in the second. Initialize fills the rows and
 * preselects names. GetChartColumns later turns the chosen names back into column keys and stores
 * them under the series position. Every edit in the name column asks the enclosing
 * ConfigureLayoutTemplates to refresh its data series columns.
 */
using System; using System.Collections; using System.Collections.Generic; using System.Drawing; using System.Windows.Forms; using FarPoint.Win.Spread; using SymeLor.GeoMarketing.Api; using SymeLor.GeoMarketing.Gui.Wizard; using FarPoint.Win.Spread.CellType;
namespace SymeLor.GeoMarketing.Gui.Controls {
    /// <summary>zeigt die verfügbaren Symbole und Features an</summary>
    partial class DataSeriesConfig : UserControl {
        /// <summary>
        /// Index into the outer key array that GetChartColumns writes. It stays -1 until Initialize
        /// runs, so GetChartColumns must not be called before it.
        /// </summary>
        private int _seriesPos = -1;

        public DataSeriesConfig() {
            InitializeComponent();
            sheet.CellChanged += new SheetViewEventHandler(Sheet_CellChanged);
        }

        /// <summary>
        /// When currentKeys is given it needs an entry for each symbol, and a null entry leaves
        /// that row's name empty. A null array preselects the first non-symbol layer column in
        /// every row.
        /// </summary>
        public void Initialize( RgSymbol[] symbols, int seriesPos, Layer layer, string[] currentKeys ) {
            _seriesPos = seriesPos;
            sheet.ColumnHeader.Cells[0, 0].Value = GuiManager.StringTable.Get( "LayoutGenerator_Representation" );
            sheet.ColumnHeader.Cells[0, 1].Value = GuiManager.StringTable.Get( "LayoutGenerator_Feature" );
            sheet.SetColumnSizeable( 0, false );
            sheet.SetColumnSizeable( 1, false );
            sheet.ColumnCount = 2;
            sheet.Columns[0].CellType = new EmptyCellType();
            sheet.Columns[0].Renderer = new RgCellRenderer();
            sheet.Columns[0].Locked = true;
            sheet.RowCount = symbols.Length;
            // One combo cell type is built and shared by all rows, so they all offer the same
            // names.
            ComboBoxCellType comboBox = GetComboCellType( layer );
            for( int i = 0; i < sheet.RowCount; i++ ) {
                sheet.Cells[i, 0].Value = symbols[i];
                sheet.Cells[i, 1].CellType = comboBox;
                if( currentKeys == null ) {
                    // nasty assumption: the first column is assigned to the first serie entry except the symbol column
                    for( int j = 0; j < layer.Columns.Count; j++ ) {
                        if( layer.Columns[j].Type != LayerColumnType.Symbol ) {
                            sheet.Cells[i, 1].Value = layer.Columns[j].Name;
                            break;
                        }
                    }
                }
                else if( currentKeys[i] != null ) {
                    sheet.Cells[i, 1].Value = layer.Columns[currentKeys[i]].Name;
                }
            }
            sheet.Columns[0].Width = 70;
            // The second column fills the rest of the control: a width of 300 with a 3D border of
            // 2 and a scroll bar of 17 gives 300 - 70 - 4 - 17 = 209.
            sheet.Columns[1].Width = this.spread.Width - sheet.Columns[0].Width - 2 * SystemInformation.Border3DSize.Width - SystemInformation.VerticalScrollBarWidth;
        }

        public void GetChartColumns( Layer layer, ref string[][] columnKeys ) {
            string[] keys = new string[sheet.RowCount];
            for( int i = 0; i < sheet.RowCount; i++ ) {
                for( int j = 0; j < layer.Columns.Count; j++ ) {
                    // Names are matched by display name, so with duplicate names the first column
                    // wins. A row whose name matches no column keeps a null key.
                    if( layer.Columns[j].Name.Equals( (string)sheet.Cells[i, 1].Value ) ) {
                        keys[i] = layer.Columns[j].Key;
                        break;
                    }
                }
            }
            columnKeys[_seriesPos] = keys;
        }

        private ComboBoxCellType GetComboCellType( Layer layer ) {
            ComboBoxCellType comboBoxCellType = new ComboBoxCellType();
            List<string> tmp = new List<string>();
            for( int i = 0; i < layer.Columns.Count; i++ ) {
                if( layer.Columns[i].Type != LayerColumnType.Symbol ) {
                    tmp.Add( layer.Columns[i].Name );
                }
            }
            comboBoxCellType.Items = tmp.ToArray();
            return comboBoxCellType;
        }

        private void Sheet_CellChanged( object sender, SheetViewEventArgs e ) {
            // Only the name column triggers the refresh, and the cast requires this control to sit
            // two parents below a ConfigureLayoutTemplates.
            if( e.Column == 1 ) {
                ((ConfigureLayoutTemplates)this.Parent.Parent).UpdataDataSeriesColumns();
            }
        }
    }
}
