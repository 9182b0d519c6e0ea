/*
 * Lets the user set how a text data source is parsed (encoding, separator or fixed-width columns,
 * text marker, header line) and edit each source column's name, type and number format. Each
 * parsing change is written straight into the TextDataSource and followed by UpdateColumns, which
 * reloads the column list from the source's Schema and selects the first entry again. Column edits
 * change entries of _ColumnDescriptions, and WriteColumnsToSource copies that list back into
 * Schema. cbColumn lists the schema columns followed by two extra entries, so index Count is the
 * multiple-column entry and Count + 1 the all-columns entry. Initialize must run before any
 * handler that reads _TextDataSource.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api.Import;
using symelor = SymeLor.GeoMarketing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    /// <summary>
    /// User control to enable the user to set the importing settings of a text file.
    /// </summary>
    internal partial class TextImportSettings : UserControl
    {
        private symelor.Api.Import.TextDataSource _TextDataSource;
        /// <summary>
        /// Filled in the constructor in the same order as the cbEncoding items, so a combo index is
        /// also an index into this array.
        /// </summary>
        private Encoding[] _Encodings = new Encoding[30];
        /// <summary>
        /// Positions in _ColumnDescriptions that the column editors act on; null until the first
        /// SetColumnIndices call, which UpdateColumns makes.
        /// </summary>
        private int[] _SelectedColumnIndices;
        /// <summary>
        /// Mirrors the source schema in its order, so entry i matches cbColumn item i for every i
        /// below Count.
        /// </summary>
        private List<SourceColumnDescription> _ColumnDescriptions = new List<SourceColumnDescription>();
        /// <summary>
        /// True while code, not the user, changes cbColumn's selection;
        /// cbColumn_SelectedIndexChanged then neither rebuilds the selection nor raises
        /// ColumnSelected.
        /// </summary>
        private bool _SetExternally;
        private bool _LoadingColumnFormat;

        /// <summary>
        /// The indices are positions in the source schema.
        /// </summary>
        public delegate void ColumnSelectedEventHandler(object sender, int[] indices);

        /// <summary>
        /// Raised when the selected source columns change.
        /// </summary>
        public event ColumnSelectedEventHandler ColumnSelected;

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        public TextImportSettings()
        {
            // The controls must exist before the lines below fill and select them.
            InitializeComponent();

            // The column editors stay disabled until a column is selected in cbColumn.
            this.EnableColumnTools(false);

            _Encodings[0] = System.Text.Encoding.GetEncoding(1256);
            _Encodings[1] = System.Text.Encoding.GetEncoding(1257);
            _Encodings[2] = System.Text.Encoding.GetEncoding(28592);
            _Encodings[3] = System.Text.Encoding.GetEncoding(1250);
            _Encodings[4] = System.Text.Encoding.GetEncoding(936);
            _Encodings[5] = System.Text.Encoding.GetEncoding(950);
            _Encodings[6] = System.Text.Encoding.GetEncoding(20866);
            _Encodings[7] = System.Text.Encoding.GetEncoding(1251);
            _Encodings[8] = System.Text.Encoding.GetEncoding(863);
            _Encodings[9] = System.Text.Encoding.GetEncoding(1253);
            _Encodings[10] = System.Text.Encoding.GetEncoding(1255);
            _Encodings[11] = System.Text.Encoding.GetEncoding(861);
            _Encodings[12] = System.Text.Encoding.GetEncoding(932);
            _Encodings[13] = System.Text.Encoding.GetEncoding(949);
            _Encodings[14] = System.Text.Encoding.GetEncoding(28605);
            _Encodings[15] = System.Text.Encoding.GetEncoding(865);
            _Encodings[16] = System.Text.Encoding.GetEncoding(437);
            _Encodings[17] = System.Text.Encoding.GetEncoding("iso-8859-2");
            _Encodings[18] = System.Text.Encoding.GetEncoding(860);
            _Encodings[19] = System.Text.Encoding.GetEncoding(874);
            _Encodings[20] = System.Text.Encoding.GetEncoding(1254);
            _Encodings[21] = System.Text.Encoding.GetEncoding(65000);
            _Encodings[22] = System.Text.Encoding.GetEncoding(65001);
            _Encodings[23] = System.Text.Encoding.GetEncoding(1200);
            _Encodings[24] = System.Text.Encoding.GetEncoding(1201);
            _Encodings[25] = System.Text.Encoding.GetEncoding(20127);
            _Encodings[26] = System.Text.Encoding.GetEncoding(1258);
            _Encodings[27] = System.Text.Encoding.GetEncoding(850);
            _Encodings[28] = System.Text.Encoding.GetEncoding(28591);
            _Encodings[29] = System.Text.Encoding.GetEncoding(1252);
            cbEncoding.Items.Clear();
            foreach (Encoding e in _Encodings)
            {
                cbEncoding.Items.Add(e.EncodingName);
            }
            // This raises cbEncoding_SelectedIndexChanged, which does nothing yet because
            // _TextDataSource is still null, so only the shown default is set here.
            cbEncoding.SelectedIndex = 27;

            // Set by hand because the handler skipped it above; it shows the code page and body
            // name of the default entry.
            toolTip1.SetToolTip(this.cbEncoding, "(" + _Encodings[27].CodePage + " / " + _Encodings[27].BodyName + ")");

            // Replaces the designer's items; the order 0 to 4 must match the switches in
            // Initialize and cbSeparator_SelectedIndexChanged, with 4 meaning a separator typed
            // into tbSeparator.
            cbSeparator.Items.Clear();
            cbSeparator.Items.Add(GuiManager.StringTable.Get("ImportSeparatorComma"));
            cbSeparator.Items.Add(GuiManager.StringTable.Get("ImportSeparatorSemicolon"));
            cbSeparator.Items.Add(GuiManager.StringTable.Get("ImportSeparatorSpace"));
            cbSeparator.Items.Add(GuiManager.StringTable.Get("ImportSeparatorTabulator"));
            cbSeparator.Items.Add(GuiManager.StringTable.Get("ImportSeparatorOther"));

            // Index 0 stands for "no marker", which the source stores as a space character.
            cbTextMarker.Items.Clear();
            cbTextMarker.Items.Add(GuiManager.StringTable.Get("ImportStringIdentifierNone"));
            cbTextMarker.Items.Add("\"");
            cbTextMarker.Items.Add("'");

            // The order must match the ColumnType mapping used in cbColumn_SelectedIndexChanged
            // and cbColType_SelectedIndexChanged: 0 Varchar, 1 Int, 2 Double.
            cbColType.Items.Clear();
            cbColType.Items.Add(GuiManager.StringTable.Get("ImportTTString"));
            cbColType.Items.Add(GuiManager.StringTable.Get("ImportTTInteger"));
            cbColType.Items.Add(GuiManager.StringTable.Get("ImportTTFloat"));
        }

        /// <summary>
        /// Binds the control to a source and copies its settings into the controls; the change
        /// handlers then see values equal to the source's and mostly leave it as is.
        /// </summary>
        public void Initialize(TextDataSource textDataSource)
        {
            _TextDataSource = textDataSource;

            // Fires ckbFirstLineIsColumnHeader_CheckedChanged, which does nothing here because the
            // source already holds the same value.
            ckbFirstLineIsColumnHeader.Checked = _TextDataSource.FirstLineIsColumnHeader;
            // Matched by EncodingName; when the source's encoding is not in the list, the combo
            // keeps its current selection and the source keeps its own encoding. Changing the
            // selection writes the chosen encoding back to the source and reloads the columns.
            if (_TextDataSource.Encoding != null && cbEncoding.Items.Contains(_TextDataSource.Encoding.EncodingName))
            {
                cbEncoding.SelectedItem = _TextDataSource.Encoding.EncodingName;
            }

            switch (_TextDataSource.Separator)
            {
                case(',') :
                    cbSeparator.SelectedIndex = 0;
                    tbSeparator.Text = "";
                    tbSeparator.Enabled = false;
                    break;
                case(';') :
                    cbSeparator.SelectedIndex = 1;
                    tbSeparator.Text = "";
                    tbSeparator.Enabled = false;
                    break;
                case(' ') :
                    cbSeparator.SelectedIndex = 2;
                    tbSeparator.Text = "";
                    tbSeparator.Enabled = false;
                    break;
                case('\t') :
                    cbSeparator.SelectedIndex = 3;
                    tbSeparator.Text = "";
                    tbSeparator.Enabled = false;
                    break;
                default:
                    // The text is set before the index so that the index-4 handler finds a
                    // non-empty box and does not replace it with a comma; it then compares the
                    // first character with the source and sees no change.
                    tbSeparator.Text = _TextDataSource.Separator + "";
                    cbSeparator.SelectedIndex = 4;
                    tbSeparator.Enabled = true;
                    break;
            }

            // A marker other than these three leaves the combo's selection unchanged.
            switch(_TextDataSource.TextMarker)
            {
                case(' '):
                    cbTextMarker.SelectedIndex = 0;
                    break;
                case('"'):
                    cbTextMarker.SelectedIndex = 1;
                    break;
                case('\''):
                    cbTextMarker.SelectedIndex = 2;
                    break;
            }

            // Rebuilds the column list and selects the first column without raising
            // ColumnSelected, so the next line reports that selection once.
            UpdateColumns();
            FireColumnSelected();
        }

        /// <summary>
        /// Maps a set of column positions onto cbColumn. With five columns, {2} selects item 2, {1,
        /// 3} selects item 5 (the multiple entry) and {0, 1, 2, 3, 4} selects item 6 (the all
        /// entry). An empty set becomes {0} when columns exist; an array longer than the column
        /// count leaves the combo's selection unchanged.
        /// </summary>
        public void SetColumnIndices(int[] columns)
        {
            if (columns.Length == 0 && _ColumnDescriptions.Count > 0)
            {
                columns = new int[1];
            }

            _SelectedColumnIndices = columns;
            // The flag keeps the selection handler from raising ColumnSelected or replacing
            // _SelectedColumnIndices with a one-column set while this method sets the combo.
            _SetExternally = true;
            if (columns.Length == 1)
            {
                cbColumn.SelectedIndex = columns[0];
            }
            else if (columns.Length < _ColumnDescriptions.Count)
            {
                cbColumn.SelectedIndex = _ColumnDescriptions.Count;
            }
            else if (columns.Length == _ColumnDescriptions.Count)
            {
                cbColumn.SelectedIndex = _ColumnDescriptions.Count + 1;
            }
            _SetExternally = false;
        }

        /// <summary>
        /// Clears any selection the user made and rebuilds both the combo and _ColumnDescriptions
        /// from the current Schema, so any parsing change the source reports through Schema shows
        /// up here.
        /// </summary>
        private void UpdateColumns()
        {
            cbColumn.Items.Clear();
            _ColumnDescriptions.Clear();
            foreach (var col in _TextDataSource.Schema)
            {
                cbColumn.Items.Add(col.Name);
                _ColumnDescriptions.Add(col);
            }
            // The two extra entries always come after the columns; with no columns they sit at
            // indices 0 and 1, and selecting {0} below then lands on the multiple entry.
            cbColumn.Items.Add(GuiManager.StringTable.Get("ImportMultipleSourceColumns"));
            cbColumn.Items.Add(GuiManager.StringTable.Get("ImportAllSourceColumns"));
            if (cbColumn.Items.Count > 0)
            {
                this.SetColumnIndices(new int[] { 0 });
            }
        }

        /// <summary>
        /// Both radio buttons share this handler, so switching mode raises it for the button being
        /// cleared and for the one being checked.
        /// </summary>
        private void Handle_rb_CheckedChanged(object sender, EventArgs e)
        {
            // The separator controls apply only in separator mode, and the fixed-width column
            // dialog only in fixed-width mode.
            panel1.Visible = rbSeparator.Checked;
            _TextDataSource.UseFixedWidth = rbFixedWidth.Checked;
            btnChooseFixedWidthColumns.Enabled = rbFixedWidth.Checked;
            UpdateColumns();
        }

        private void cbEncoding_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_TextDataSource != null)
            {
                // Valid because cbEncoding's items were added in _Encodings order.
                _TextDataSource.Encoding = _Encodings[cbEncoding.SelectedIndex];
                toolTip1.SetToolTip(this.cbEncoding, "(" + _TextDataSource.Encoding.CodePage + " / " + _TextDataSource.Encoding.BodyName + ")");
                UpdateColumns();
            }
        }

        private void cbSeparator_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Columns are reloaded only when the separator actually changes, so choosing the entry
            // that is already active leaves the column settings alone.
            bool changed = false;
            switch (cbSeparator.SelectedIndex)
            {
                case(0):
                    if (_TextDataSource.Separator != ',')
                    {
                        _TextDataSource.Separator = ',';
                        // The box is disabled before it is emptied, so tbSeparator_TextChanged
                        // ignores the change.
                        tbSeparator.Enabled = false;
                        tbSeparator.Text = "";
                        changed = true;
                    }
                    break;
                case(1):
                    if (_TextDataSource.Separator != ';')
                    {
                        _TextDataSource.Separator = ';';
                        tbSeparator.Enabled = false;
                        tbSeparator.Text = "";
                        changed = true;
                    }
                    break;
                case(2):
                    if (_TextDataSource.Separator != ' ')
                    {
                        _TextDataSource.Separator = ' ';
                        tbSeparator.Enabled = false;
                        tbSeparator.Text = "";
                        changed = true;
                    }
                    break;
                case(3):
                    if (_TextDataSource.Separator != '\t')
                    {
                        _TextDataSource.Separator = '\t';
                        tbSeparator.Enabled = false;
                        tbSeparator.Text = "";
                        changed = true;
                    }
                    break;
                case(4):
                    // An empty box is filled with a comma so that a first character exists to read
                    // below.
                    if (tbSeparator.Text == "")
                    {
                        tbSeparator.Text = ",";
                    }
                    tbSeparator.Enabled = true;
                    // Only the first character counts: a typed ";|" gives the separator ';'.
                    if (_TextDataSource.Separator != tbSeparator.Text.ToCharArray()[0])
                    {
                        _TextDataSource.Separator = tbSeparator.Text.ToCharArray()[0];
                        changed = true;
                    }
                    break;
            }
            if (changed)
            {
                UpdateColumns();
            }
        }

        private void tbSeparator_TextChanged(object sender, EventArgs e)
        {
            // Typing is applied only in "other" mode; clearing the box keeps the previous
            // separator rather than leaving none.
            if (tbSeparator.Enabled && tbSeparator.Text != "")
            {
                if (_TextDataSource.Separator != tbSeparator.Text.ToCharArray()[0])
                {
                    _TextDataSource.Separator = tbSeparator.Text.ToCharArray()[0];
                    UpdateColumns();
                }
            }
        }

        private void cbTextMarker_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch(cbTextMarker.SelectedIndex)
            {
                case(0):
                    // A space in TextMarker means "no marker", matching item 0.
                    if (_TextDataSource.TextMarker != ' ')
                    {
                        _TextDataSource.TextMarker = ' ';
                        UpdateColumns();
                    }
                    break;
                case(1):
                    if (_TextDataSource.TextMarker != '"')
                    {
                        _TextDataSource.TextMarker = '"';
                        UpdateColumns();
                    }
                    break;
                case(2):
                    if (_TextDataSource.TextMarker != '\'')
                    {
                        _TextDataSource.TextMarker = '\'';
                        UpdateColumns();
                    }
                    break;
            }
        }

        /// <summary>
        /// The dialog gets the raw preview, the current ColumnIndices, the marker and the header
        /// flag; only OK stores its ColumnIndices in the source and reloads, and Cancel leaves the
        /// source unchanged.
        /// </summary>
        private void btnChooseFixedWidthColumns_Click(object sender, EventArgs e)
        {
            frmFixedWidthSettings fws = new frmFixedWidthSettings();
            fws.Init(_TextDataSource.RawDataPreview,
                     _TextDataSource.ColumnIndices,
                     _TextDataSource.TextMarker,
                     _TextDataSource.FirstLineIsColumnHeader);
            if (fws.ShowDialog(this) == DialogResult.OK)
            {
                _TextDataSource.ColumnIndices = fws.ColumnIndices;
                UpdateColumns();
            }
        }

        /// <summary>
        /// Handles three kinds of entry: the all-columns entry, the multiple-columns entry and a
        /// single column. A selection of -1 falls through to the last else.
        /// </summary>
        private void cbColumn_SelectedIndexChanged(object sender, EventArgs e)
        {
            // All-columns entry: a user choice selects every column and reports it. Clearing the
            // name and numeric editors leaves only the type combo active, and a type chosen there
            // applies to every selected column.
            if (cbColumn.SelectedIndex == _ColumnDescriptions.Count + 1)
            {
                if (!_SetExternally)
                {
                    List<int> indices = new List<int>();
                    for (int i = 0; i < _ColumnDescriptions.Count; i++)
                    {
                        indices.Add(i);
                    }
                    _SelectedColumnIndices = indices.ToArray();
                    FireColumnSelected();
                }

                this.EnableColumnTools(true);
                tbColName.Enabled = false;
                tbColName.Text = "";
                // Setting these selections to null raises their handlers, which return early on a
                // null item.
                cbColType.SelectedItem = null;
                cbDecimal.Enabled = false;
                cbDecimal.SelectedItem = null;
                cbGroup.Enabled = false;
                cbGroup.SelectedItem = null;
                return;
            }

            // Multiple-columns entry. In this file, a set of two up to Count - 1 columns comes
            // only from SetColumnIndices; choosing the entry by hand cannot create one.
            if (cbColumn.SelectedIndex == _ColumnDescriptions.Count)
            {
                if (!_SetExternally)
                {
                    // Every column already selected: move to the all-columns entry, which runs
                    // this handler again for that index.
                    if (_SelectedColumnIndices.Length == _ColumnDescriptions.Count)
                    {
                        cbColumn.SelectedIndex = _ColumnDescriptions.Count + 1;
                        return;
                    }
                    // A multi-column set is already active, so it is kept and nothing else
                    // changes.
                    if (_SelectedColumnIndices.Length > 1)
                    {
                        return;
                    }
                    else
                    {
                        // One column or none was active, so the combo goes back to it (the first
                        // column when none was stored). The flag keeps the nested handler call
                        // quiet, and the event is raised once afterwards.
                        int i = 0;
                        if (this._SelectedColumnIndices != null && this._SelectedColumnIndices.Length != 0)
                        {
                            i = _SelectedColumnIndices[0];
                        }
                        if (cbColumn.Items.Count > i + 1)
                        {
                            _SetExternally = true;
                            cbColumn.SelectedIndex = i;
                            _SetExternally = false;
                            FireColumnSelected();
                        }
                        return;
                    }
                }

                this.EnableColumnTools(true);
                tbColName.Enabled = false;
                tbColName.Text = "";
                cbColType.SelectedItem = null;
                cbDecimal.Enabled = false;
                cbDecimal.SelectedItem = null;
                cbGroup.Enabled = false;
                cbGroup.SelectedItem = null;
                return;
            }

            if (cbColumn.SelectedIndex >= 0)
            {
                // A single column replaces any earlier multi-column set.
                _SelectedColumnIndices = new int[] { cbColumn.SelectedIndex };
                this.EnableColumnTools(true);

                SourceColumnDescription scd = _ColumnDescriptions[cbColumn.SelectedIndex];
                tbColName.Text = scd.Name;
                switch(scd.Type)
                {
                    case(ColumnType.Varchar):
                    default:
                        cbColType.SelectedIndex = 0;
                        break;
                    case(ColumnType.Int):
                        cbColType.SelectedIndex = 1;
                        break;
                    case (ColumnType.Double):
                        cbColType.SelectedIndex = 2;
                        break;
                }

                // Decimal and group separators apply only to Int and Double; for Varchar both
                // combos stay disabled.
                cbDecimal.Enabled = (cbColType.SelectedIndex != 0);
                cbGroup.Enabled = (cbColType.SelectedIndex != 0);
                // While this flag is set, the decimal and group handlers store nothing, so showing
                // a column's format does not write the other combo's stale entry into it.
                _LoadingColumnFormat = true;
                if (scd.NumberFormat != null)
                {
                    string ds = scd.NumberFormat.NumberDecimalSeparator;
                    // Any decimal separator other than a comma is shown as item 1.
                    if (ds == ",")
                    {
                        cbDecimal.SelectedIndex = 0;
                    }
                    else
                    {
                        cbDecimal.SelectedIndex = 1;
                    }

                    // Only the first character of the group separator is checked. A normal space
                    // and a no-break space both map to item 2, and an unknown character shows as
                    // item 0.
                    switch (scd.NumberFormat.NumberGroupSeparator.ToCharArray()[0])
                    {
                        case('.') :
                            cbGroup.SelectedIndex = 0;
                            break;
                        case(',') :
                            cbGroup.SelectedIndex = 1;
                            break;
                        case(' ') :
                        case('\u00A0'):
                            cbGroup.SelectedIndex = 2;
                            break;
                        case ('\'') :
                            cbGroup.SelectedIndex = 3;
                            break;
                        default :
                            cbGroup.SelectedIndex = 0;
                            break;
                    }
                }
                else
                {
                    // Without a number format, only the decimal combo gets a default; the group
                    // combo keeps whatever it showed before.
                    cbDecimal.SelectedIndex = 0;
                }
                _LoadingColumnFormat = false;
            }
            else
            {
                // No column selected, as when the items have just been cleared.
                this.EnableColumnTools(true);
            }

            if (!_SetExternally)
            {
                FireColumnSelected();
            }
        }

        /// <summary>
        /// Switches the labels and editors of the column section together; single- and all-column
        /// choices then disable some of them again.
        /// </summary>
        private void EnableColumnTools(bool enabled)
        {
            label1.Enabled = enabled;
            tbColName.Enabled = enabled;
            label2.Enabled = enabled;
            cbColType.Enabled = enabled;
            lblDecimal.Enabled = enabled;
            cbDecimal.Enabled = enabled;
            lblGroup.Enabled = enabled;
            cbGroup.Enabled = enabled;
        }

        /// <summary>
        /// Wired to the box's Leave event and called on Enter, so a name is stored when editing
        /// ends, not on each keystroke. Only a single-column selection is renamed; the combo item
        /// text is updated and the whole schema is written back.
        /// </summary>
        private void tbColName_TextChanged(object sender, EventArgs e)
        {
            if (_SelectedColumnIndices.Length == 1)
            {
                SourceColumnDescription scd = _ColumnDescriptions[_SelectedColumnIndices[0]];
                if (scd.Name != tbColName.Text)
                {
                    scd.Name = tbColName.Text;
                    _ColumnDescriptions[cbColumn.SelectedIndex] = scd;
                    cbColumn.Items[cbColumn.SelectedIndex] = scd.Name;

                    WriteColumnsToSource();
                }
            }
        }

        /// <summary>
        /// Applies the chosen type to every selected column whose type differs, then writes the
        /// schema once if any column changed. A null item, set while the editors are cleared, is
        /// ignored.
        /// </summary>
        private void cbColType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbColType.SelectedItem == null)
            {
                return;
            }

            bool anyChanged = false;
            foreach(var colIndex in _SelectedColumnIndices)
            {
                SourceColumnDescription scd = _ColumnDescriptions[colIndex];
                bool changed = false;
                switch (cbColType.SelectedIndex)
                {
                    case(0):
                        if(scd.Type != ColumnType.Varchar)
                        {
                            // Going to Varchar leaves the column's existing NumberFormat in place.
                            cbDecimal.Enabled = false;
                            cbGroup.Enabled = false;
                            scd.Type = ColumnType.Varchar;
                            changed = true;
                        }
                        break;
                    case(1):
                        if(scd.Type != ColumnType.Int)
                        {
                            cbDecimal.Enabled = true;
                            cbGroup.Enabled = true;
                            // Numeric types need separators, so empty combos get item 0 first.
                            if (cbDecimal.SelectedItem == null)
                            {
                                cbDecimal.SelectedIndex = 0;
                            }
                            if (cbGroup.SelectedItem == null)
                            {
                                cbGroup.SelectedIndex = 0;
                            }
                            scd.Type = ColumnType.Int;
                            string gs = cbGroup.Text;
                            if (gs == "" || gs == " ")
                            {
                                gs = '\u00A0'.ToString();
                            }
                            if (scd.NumberFormat == null)
                            {
                                scd.NumberFormat = new NumberFormatInfo();
                            }
                            // The same group and decimal strings go into the number, currency and
                            // percent fields.
                            scd.NumberFormat.NumberGroupSeparator = gs;
                            scd.NumberFormat.NumberDecimalSeparator = cbDecimal.Text;
                            scd.NumberFormat.CurrencyGroupSeparator = gs;
                            scd.NumberFormat.CurrencyDecimalSeparator = cbDecimal.Text;
                            scd.NumberFormat.PercentGroupSeparator = gs;
                            scd.NumberFormat.PercentDecimalSeparator = cbDecimal.Text;
                            changed = true;
                        }
                        break;
                    case(2):
                        if(scd.Type != ColumnType.Double)
                        {
                            cbDecimal.Enabled = true;
                            cbGroup.Enabled = true;
                            if (cbDecimal.SelectedItem == null)
                            {
                                cbDecimal.SelectedIndex = 0;
                            }
                            if (cbGroup.SelectedItem == null)
                            {
                                cbGroup.SelectedIndex = 0;
                            }
                            scd.Type = ColumnType.Double;
                            string gs = cbGroup.Text;
                            if (gs == "" || gs == " ")
                            {
                                gs = '\u00A0'.ToString();
                            }
                            if (scd.NumberFormat == null)
                            {
                                scd.NumberFormat = new NumberFormatInfo();
                            }
                            scd.NumberFormat.NumberGroupSeparator = gs;
                            scd.NumberFormat.NumberDecimalSeparator = cbDecimal.Text;
                            scd.NumberFormat.CurrencyGroupSeparator = gs;
                            scd.NumberFormat.CurrencyDecimalSeparator = cbDecimal.Text;
                            scd.NumberFormat.PercentGroupSeparator = gs;
                            scd.NumberFormat.PercentDecimalSeparator = cbDecimal.Text;
                            changed = true;
                        }
                        break;
                }
                if (changed)
                {
                    anyChanged = true;
                    // The edited description is stored back at its position in the list.
                    _ColumnDescriptions[colIndex] = scd;
                }
            }

            if (anyChanged)
            {
                WriteColumnsToSource();
            }
        }

        private void cbDecimal_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The flag skips writes while cbColumn_SelectedIndexChanged is showing a column's
            // format.
            if (cbDecimal.SelectedItem == null || _LoadingColumnFormat)
            {
                return;
            }
            bool anyChanged = false;
            foreach(var colIndex in _SelectedColumnIndices)
            {
                SourceColumnDescription scd = _ColumnDescriptions[colIndex];
                // The helper reads both combos, so this handler also stores the current group
                // separator.
                anyChanged = this.ChangeGroupAndSeparator(anyChanged, colIndex, scd);
            }
            if (anyChanged)
            {
                WriteColumnsToSource();
            }
        }

        private void cbGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbGroup.SelectedItem == null || _LoadingColumnFormat)
            {
                return;
            }
            bool anyChanged = false;
            foreach (var colIndex in _SelectedColumnIndices)
            {
                SourceColumnDescription scd = _ColumnDescriptions[colIndex];
                anyChanged = this.ChangeGroupAndSeparator(anyChanged, colIndex, scd);
            }
            if (anyChanged)
            {
                WriteColumnsToSource();
            }
        }

        /// <summary>
        /// Writes the current group and decimal combo texts into one column's number format and
        /// returns anyChanged, set to true if either separator differed. A missing format is
        /// created first, and a blank group entry becomes a no-break space, as in the type handler.
        /// </summary>
        private bool ChangeGroupAndSeparator(bool anyChanged, int colIndex, SourceColumnDescription scd)
        {
            string gs = cbGroup.Text;
            if (gs == "" || gs == " ")
            {
                gs = '\u00A0'.ToString();
            }
            if (scd.NumberFormat == null)
            {
                scd.NumberFormat = new NumberFormatInfo();
            }
            if (scd.NumberFormat.NumberGroupSeparator != gs)
            {
                scd.NumberFormat.NumberGroupSeparator = gs;
                scd.NumberFormat.CurrencyGroupSeparator = gs;
                scd.NumberFormat.PercentGroupSeparator = gs;
                _ColumnDescriptions[colIndex] = scd;
                anyChanged = true;
            }
            if (scd.NumberFormat.NumberDecimalSeparator != cbDecimal.Text)
            {
                scd.NumberFormat.NumberDecimalSeparator = cbDecimal.Text;
                scd.NumberFormat.CurrencyDecimalSeparator = cbDecimal.Text;
                scd.NumberFormat.PercentDecimalSeparator = cbDecimal.Text;
                _ColumnDescriptions[colIndex] = scd;
                anyChanged = true;
            }
            return anyChanged;
        }

        private void ckbFirstLineIsColumnHeader_CheckedChanged(object sender, EventArgs e)
        {
            // The source is updated and columns reloaded only when the value really differs, which
            // lets Initialize set the box without reloading.
            if (_TextDataSource.FirstLineIsColumnHeader != ckbFirstLineIsColumnHeader.Checked)
            {
                _TextDataSource.FirstLineIsColumnHeader = ckbFirstLineIsColumnHeader.Checked;
                UpdateColumns();
            }
        }

        private void tbColName_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter stores the typed name at once, through the same method used when the box loses
            // focus.
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {
                this.tbColName_TextChanged(this, new EventArgs());
            }
            else if(e.KeyCode == Keys.Escape)
            {
                // Escape restores the stored name of a single selected column; with the multiple
                // or all entry selected, the index is not below Count and the box is left as is.
                if (cbColumn.SelectedIndex < _ColumnDescriptions.Count)
                {
                    tbColName.Text = _ColumnDescriptions[cbColumn.SelectedIndex].Name;
                }
            }
        }

        /// <summary>
        /// Copies the whole list into a new array and assigns it to Schema, so the source always
        /// receives every column, not only the edited ones.
        /// </summary>
        private void WriteColumnsToSource()
        {
            SourceColumnDescription[] cols = new SourceColumnDescription[_ColumnDescriptions.Count];
            for (int i = 0; i < cols.Length; i++)
            {
                cols[i] = _ColumnDescriptions[i];
            }
            _TextDataSource.Schema = cols;
        }

        /// <summary>
        /// With the last entry (all columns) selected, the stored indices are sent; for any other
        /// selection a one-element array holding the combo index is sent. With four columns, the
        /// all entry at index 5 sends {0, 1, 2, 3}, and column 2 sends {2}. Nothing happens without
        /// subscribers.
        /// </summary>
        private void FireColumnSelected()
        {
            if (this.ColumnSelected != null)
            {
                if (cbColumn.SelectedIndex == cbColumn.Items.Count - 1)
                {
                    this.ColumnSelected.Invoke(this, this._SelectedColumnIndices);
                }
                else
                {
                    this.ColumnSelected.Invoke(this, new int[] { cbColumn.SelectedIndex });
                }
            }
        }
    }
}
