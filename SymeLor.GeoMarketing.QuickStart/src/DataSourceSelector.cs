/*
 * Lets the user pick an import source (a file, the clipboard or ODBC), opens it through the shared
 * DataHandler and keeps table, encoding and preview controls in step with it. Every route, whether
 * dialog, toolbar menu, InitFrom or a recorded import, ends in openDataSource, which sets the
 * handler's source type, initializes the source and then shows either the encoding combo for text
 * and clipboard data or the table combo for database data. Choosing a table or an encoding reloads
 * the source columns and preview rows. Initialize must run before any other member, since it
 * stores the handler and wires every event. Listeners learn of changes through DataSourceChanged
 * and EncodingChanged, and can supply a default table through QueryInitialTable.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.Wizard;

namespace SymeLor.GeoMarketing.QuickStart {
    /// <summary>
    ///Benutzersteuerelement, um die Datenquelle anzugeben.
    ///</summary>
    internal partial class DataSourceSelector : UserControl {
        /// <summary>
        /// Answers which table to preselect after a database opens; returning null makes
        /// setSelectedTable fall back to the first table in the list.
        /// </summary>
        public delegate string QueryInitialTableHandler();

        /// <summary>
        /// Tool keys shared with the designer code, where they name the two popup menu entries of
        /// the open button.
        /// </summary>
        private const string TOOLKEY_USECLIPBOARDDATA = "UseClipboardData";
        private const string TOOLKEY_USEODBCDATA = "UseOdbcData";



        // fields

        private DataHandler _dataHandler;
        /// <summary>
        /// Written to the handler's TransferMode at the start of every openDataSource call, so each
        /// reopen uses the mode given to Initialize.
        /// </summary>
        private DataTransferMode _dataTransferMode;
        /// <summary>
        /// Rows from the most recent updatePreviewData call, exposed through PreviewData; null
        /// until a source has been previewed.
        /// </summary>
        private string[][] _previewData;
        private frmPreview _frmPreview;
        private OpenFileDialog _openFileDialog;


        /// <summary>
        /// Only builds the controls; _dataHandler stays null until Initialize, and the event
        /// handlers dereference it.
        /// </summary>
        public DataSourceSelector() : base() {
            InitializeComponent();
        }


        /// <summary>
        /// Call once: each call attaches the event handlers again, so a second call would make
        /// every click and selection run twice.
        /// </summary>
        public void Initialize(DataHandler datHandler, DataTransferMode dataTransferMode) {
            _dataHandler = datHandler;
            _dataTransferMode = dataTransferMode;

            toolTip1.SetToolTip(btnSelectDataSource, QuickStartTools.GetLocalString("Tooltip_OpenDataSource"));
            toolTip1.SetToolTip(btnPreview, QuickStartTools.GetLocalString("Tooltip_DataPreview"));

            ultraToolbarsManager1.Tools[TOOLKEY_USECLIPBOARDDATA].SharedProps.Caption = QuickStartTools.GetLocalString("SelectDataSourceClipboard");
            ultraToolbarsManager1.Tools[TOOLKEY_USEODBCDATA].SharedProps.Caption = QuickStartTools.GetLocalString("SelectDataSourceOdbc");

            ultraToolbarsManager1.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_ultraToolbarsManager1_ToolClick);
            btnSelectDataSource.Click += new EventHandler(Handle_btnSelectDataSource_Click);
            btnPreview.Click += new EventHandler(Handle_btnPreview_Click);
            cmbTables.SelectedIndexChanged += new EventHandler(Handle_cmbTables_SelectedIndexChanged);
            cmbEncodings.SelectedIndexChanged += new EventHandler(Handle_cmbEncodings_SelectedIndexChanged);

            // die untereinander liegenden Combos für die Tabellenauswahl und die Kodierungsauswahl liegen übereinander.
            // Es kann immer nur eines sichtbar sein
            cmbEncodings.Location = cmbTables.Location;
            // Copying the table combo's bounds puts both combos in one rectangle;
            // setTableOrEncodingSelectionVisible then decides which of the two is shown.
            cmbEncodings.Size = cmbTables.Size;
            cmbEncodings.Visible = false;
            lblEncoding.Location = lblTable.Location;
            lblEncoding.Visible = false;

            // Handlers are already attached, so filling and preselecting the encoding combo here
            // runs Handle_cmbEncodings_SelectedIndexChanged and raises EncodingChanged.
            initEncodingsCombo();
            txtDataSource.Text = "";
            _openFileDialog = new OpenFileDialog();
            // Lets the dialog return a typed name for a file that does not exist yet;
            // openDataSource then meets that name unchecked.
            _openFileDialog.CheckFileExists = false;
            _frmPreview = new frmPreview();

            // Starts with every selector disabled and resets the handler to
            // DataSourceType.Undefined, so IsDataSourceDefined reads false.
            setDataSourceDefined(false, "");
        }



        // other GUI interaction

        public void InitFrom(string path) {
            // The literal paths "ODBC" and "CLIP" stand for the two non-file sources; any other
            // non-empty text is opened as a file path.
            if ((path == null) || (path == "")) return;
            if (path == "ODBC") {
                openDataSource("", DataSourceType.ODBC, null);
            } else if (path == "CLIP") {
                openDataSource("", DataSourceType.Clipboard, null);
            } else {
                openDataSource(path, DataSourceType.File, null);
            }
        }



        public void InitFrom(RecordedImportData rid) {
            if ((rid.DataSourceType == DataSourceType.File) && (rid.FileType == FileType.Text)) {
                if (FileExists(rid.SourceFilename)) {
                    txtDataSource.Text = rid.SourceFilename;
                    openDataSource(rid.SourceFilename, DataSourceType.File, null);
                }

            } else if ((rid.DataSourceType == DataSourceType.File) && (rid.FileType == FileType.Database)) {
                // The connection string is only parsed to read its DataSource; the connection is
                // never opened.
                OleDbConnection oleDbConnection = new OleDbConnection(rid.ConnectionString);
                if (FileExists(oleDbConnection.DataSource)) {
                    txtDataSource.Text = oleDbConnection.DataSource;
                    openDataSource(oleDbConnection.DataSource, DataSourceType.File, rid.TableName);
                }

            } else if (rid.DataSourceType == DataSourceType.ODBC) {
                txtDataSource.Text = QuickStartTools.GetLocalString("SelectDataSourceOdbc");
                txtDataSource.ReadOnly = true;
                // The recorded connection string is offered to the handler only for this one open
                // and cleared afterwards, so a later ODBC choice starts without it.
                _dataHandler.InitialOdbcConnectionString = rid.ConnectionString;
                openDataSource("", DataSourceType.ODBC, null);
                _dataHandler.InitialOdbcConnectionString = null;
            }
        }



        // properties

        public bool IsDataSourceDefined {
            // Every failed open goes through setDataSourceDefined(false), which sets the type to
            // Undefined, so this turns false after any failure.
            get { return (_dataHandler.DataSourceType != DataSourceType.Undefined); }
        }


        public string[][] PreviewData {
            get { return _previewData; }
        }



        // event handling

        private void Handle_btnSelectDataSource_Click(object sender, EventArgs e) {
            string fileName = getFileFromDialog();
            if (fileName != "") {
                openDataSource(fileName, DataSourceType.File, null);
            }
        }



        private void Handle_ultraToolbarsManager1_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e) {
            if (e.Tool.Key == TOOLKEY_USECLIPBOARDDATA) {
                openDataSource("", DataSourceType.Clipboard, null);
            } else if (e.Tool.Key == TOOLKEY_USEODBCDATA) {
                openDataSource("", DataSourceType.ODBC, null);
            }
        }



        private void Handle_cmbTables_SelectedIndexChanged(object sender, EventArgs e) {
            if (cmbTables.SelectedIndex != -1) {
                // Only table names are put into the combo by initTablesCombo, so the cast holds.
                _dataHandler.SelectedTable = (string)cmbTables.SelectedItem;
                try {
                    _dataHandler.SourceColumns = _dataHandler.GetSourceColumns(_dataHandler.SelectedTable);
                    updatePreviewData();

                    raise_DataSourceChanged();
                } catch {
                    // On failure the columns become empty, which makes the preview button do
                    // nothing; the preview and DataSourceChanged are not updated in this case.
                    _dataHandler.SourceColumns = new SourceColumnWrapper[0];
                }
            }
        }



        private void Handle_btnPreview_Click(object sender, EventArgs e) {
            if ((_dataHandler.SourceColumns == null) || (_dataHandler.SourceColumns.Length == 0)) return;
            // The preview is placed so its bottom-right corner meets the button's top-right
            // corner, e.g. button corner on screen (800,400) and a 400x300 preview give (400,100).
            Point pt = PointToScreen(new Point(btnPreview.Right, btnPreview.Top));
            _frmPreview.ShowAtLastLocation(this, new Point(pt.X - _frmPreview.Width, pt.Y - _frmPreview.Height));
        }



        private void Handle_cmbEncodings_SelectedIndexChanged(object sender, EventArgs e) {
            // The handler is updated only while a source is open; EncodingChanged is raised in
            // every case, including during initEncodingsCombo.
            if ((_dataHandler != null) && (_dataHandler.DataSourceType != DataSourceType.Undefined)) {
                _dataHandler.Encoding = getSelectedEncoding();
                _dataHandler.QuickTextFileImport_UpdateColumnHeaders();
                updatePreviewData();
            }

            raise_EncodingChanged();
        }



        // Event

        public event QueryInitialTableHandler QueryInitialTable;
        public event EventHandler DataSourceChanged;
        public event EventHandler EncodingChanged;

        private void raise_DataSourceChanged() {
            // Each raise helper skips the call when nobody has subscribed.
            if (DataSourceChanged != null) DataSourceChanged(this, new EventArgs());
        }

        private void raise_EncodingChanged() {
            if (EncodingChanged != null) EncodingChanged(this, new EventArgs());
        }

        private string raise_QueryInitialTable() {
            if (QueryInitialTable != null)
                return (QueryInitialTable());
            else
                return null;
        }



        // helper methods

        private void openDataSource(string filename, DataSourceType dataSourceType, string tableName) {
            try {
                // Text and clipboard sources show the encoding combo and are fully set up here,
                // while database sources fill the table combo and leave column loading to the
                // table selection event.
                _dataHandler.TransferMode = _dataTransferMode;

                if ((dataSourceType == DataSourceType.File) && QuickStartTools.IsDBaseFile(filename)) {
                    if (QuickStartTools.CheckDBaseFilename(filename) == false) {
                        setDataSourceDefined(false, "");
                        raise_DataSourceChanged();
                        return;
                    }

                    // The dBase version comes from the filter last chosen in the open dialog, so
                    // the filter order in getFileFromDialog must stay in step with this offset.
                    // FilterIndex 7, 8 and 9 give 3, 4 and 5; any other index, including 1 when
                    // the file was not picked through the dialog, falls back to 5.
                    int deltaDbVersion = _openFileDialog.FilterIndex - 4;
                    if ((deltaDbVersion > 5) || (deltaDbVersion < 3)) deltaDbVersion = 5;

                    _dataHandler.DBaseVersion = deltaDbVersion;
                }

                if (dataSourceType == DataSourceType.Clipboard) {
                    _dataHandler.DataSourceType = DataSourceType.Clipboard;
                    txtDataSource.Text = QuickStartTools.GetLocalString("SelectDataSourceClipboard");
                    txtDataSource.ReadOnly = true;

                } else if (dataSourceType == DataSourceType.File) {
                    _dataHandler.DataSourceType = DataSourceType.File;
                    _dataHandler.DataSourceFileName = filename;
                    txtDataSource.Text = filename;
                    txtDataSource.ReadOnly = false;

                } else if (dataSourceType == DataSourceType.ODBC) {
                    _dataHandler.DataSourceType = DataSourceType.ODBC;
                    // Pending window messages are handled before the ODBC source is initialized,
                    // so the text box and other pending updates are processed first.
                    Application.DoEvents();

                    txtDataSource.Text = QuickStartTools.GetLocalString("SelectDataSourceOdbc");
                    txtDataSource.ReadOnly = true;
                }

                string initializeResult = _dataHandler.InitializeDataSource(this);
                if (QuickStartTools.CheckInitializeDataSourceResult(initializeResult) == false) {
                    setDataSourceDefined(false, "");
                    raise_DataSourceChanged();
                    return; // die Anwender will wohl nicht importieren
                }

                // Text files and clipboard data have no tables, so the encoding combo takes the
                // shared spot; every other source shows the table combo.
                setTableOrEncodingSelectionVisible((_dataHandler.FileType == FileType.Text) || (_dataHandler.DataSourceType == DataSourceType.Clipboard));

                if ((_dataHandler.FileType == FileType.Text) || (_dataHandler.DataSourceType == DataSourceType.Clipboard)) {
                    cmbTables.Enabled = false;
                    // Separator first, then headers, then source columns; the preview below reads
                    // the columns these calls produce.
                    _dataHandler.QuickTextFileImport_SetDefaultSeparator();
                    _dataHandler.QuickTextFileImport_SetDefaultColumnHeaders();
                    _dataHandler.QuickTextFileImport_SetDefaultSourceColumns();

                    if (_dataHandler.FileType == FileType.Text) {
                        // Only text files take the combo's encoding; clipboard data keeps whatever
                        // encoding the handler already has.
                        _dataHandler.Encoding = getSelectedEncoding();
                    }

                    updatePreviewData();

                    setDataSourceDefined(true, filename);
                    raise_DataSourceChanged();

                } else {
                    // Items.Clear in initTablesCombo resets the selection to -1, so
                    // setSelectedTable always fires SelectedIndexChanged, which loads the columns
                    // and raises DataSourceChanged; that is why this branch does not raise it
                    // itself.
                    initTablesCombo();
                    if (cmbTables.Items.Count > 0) {
                        setDataSourceDefined(true, filename);
                        setSelectedTable(tableName);

                    } else {
                        // None of the tables had readable columns, so the source counts as
                        // undefined.
                        setDataSourceDefined(false, "");
                        raise_DataSourceChanged();
                    }
                }
            } catch (Exception ex) {
                // Any exception goes to the shared handler; the fields set earlier in this method
                // stay as they were when it was thrown.
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }



        private void setDataSourceDefined(bool defined, string fileName) {
            // The table controls stay disabled when the handler lists no tables, whatever defined
            // says; e.g. with 0 tables and defined true, both stay off.
            lblTable.Enabled = (_dataHandler.Tables.Length > 0) ? defined : false;
            cmbTables.Enabled = (_dataHandler.Tables.Length > 0) ? defined : false;

            lblEncoding.Enabled = defined;
            cmbEncodings.Enabled = defined;

            if (defined == false) {
                // Resetting to Undefined makes IsDataSourceDefined false and stops the encoding
                // handler from touching the handler.
                _dataHandler.DataSourceType = DataSourceType.Undefined;
            }
        }



        private void updatePreviewData() {
            // The rows are kept for PreviewData and also handed to the preview form with the
            // current column names, so both always show the same snapshot.
            _previewData = QuickStartTools.GetPreviewLines(_dataHandler);
            string[] columnNames = getSourceColumnNames();
            _frmPreview.Initialize(columnNames, _previewData);
            return;
        }



        private string[] getSourceColumnNames() {
            int i = 0;
            // Names follow the order of SourceColumns, which must not be null here.
            string[] ret = new string[_dataHandler.SourceColumns.Length];
            foreach (SourceColumnWrapper scw in _dataHandler.SourceColumns) {
                ret[i] = scw.SourceColumnName;
                i++;
            }
            return ret;
        }



        private Encoding getSelectedEncoding() {
            if (cmbEncodings.SelectedIndex != -1) {
                // The combo was filled from this same array in the same order, so the combo index
                // is also the array index.
                return QuickStartManager.Encodings[cmbEncodings.SelectedIndex];
            } else {
                return null;
            }
        }



        private void setTableOrEncodingSelectionVisible(bool isTextImport) {
            // die untereinander liegenden Combos für die Tabellenauswahl und die Kodierungsauswahl liegen übereinander.
            // Es kann immer nur eines sichtbar sein
            if (isTextImport) {
                lblTable.Visible = false;
                cmbTables.Visible = false;
                lblEncoding.Visible = true;
                cmbEncodings.Visible = true;
            } else {
                lblTable.Visible = true;
                cmbTables.Visible = true;
                lblEncoding.Visible = false;
                cmbEncodings.Visible = false;
            }
        }



        private void initTablesCombo() {
            // in der Combo erscheinen nur die Tabellen, deren Spalten wir auslesen können

            Collection<string> goodTables = new Collection<string>();
            for (int i = 0; i < _dataHandler.Tables.Length; i++) {
                if (QuickStartTools.CanReadColumns(_dataHandler, _dataHandler.Tables[i]) == true) {
                    goodTables.Add(_dataHandler.Tables[i]);
                }
            }

            cmbTables.Items.Clear();
            foreach (string goodTable in goodTables) {
                cmbTables.Items.Add(goodTable);
            }
        }



        private void setSelectedTable(string tableName) {
            if (tableName == null) {
                tableName = raise_QueryInitialTable();
            }

            // wenn es keine zu selektierende Tabelle gibt, so setzen wir die
            // erste Tabelle als die anzuwählende fest
            if (tableName == null) {
                cmbTables.SelectedIndex = 0;
                return;
            }

            // suche an dieser Tabelle als den zurzeit selektierten Eintrag und wähle ihn in der Combobox an.
            // mit dem SelectedIndexChanged-Event werden danach die Spaltennamen bestimmt
            for (int i = 0; i < cmbTables.Items.Count; i++) {
                // Matching uses string.Equals, which is ordinal and case-sensitive, so "Kunden"
                // does not match "kunden" and the first table is chosen.
                string tn = (string)cmbTables.Items[i];
                if (tn.Equals(tableName)) {
                    cmbTables.SelectedIndex = i;
                    return;
                }
            }


            // keine herkömmliche Tabelle gefunden, also nehmen wir die erste als Vorschlag
            cmbTables.SelectedIndex = 0;
        }



        private void initEncodingsCombo() {
            string[] encodings = new string[QuickStartManager.Encodings.Length];
            for (int i = 0; i < encodings.Length; i++) {
                encodings[i] = QuickStartManager.Encodings[i].EncodingName;
            }
            cmbEncodings.DataSource = encodings;

            // Requires QuickStartManager.Encodings to hold at least 30 entries, or setting this
            // index throws.
            cmbEncodings.SelectedIndex = 29;
        }



        private string getFileFromDialog() {
            // The dialog object is reused, so FilterIndex from the last pick survives and
            // openDataSource reads it for the dBase version.
            _openFileDialog.InitialDirectory = QuickStartManager.RegioApplication.Settings.ImportPath;
            _openFileDialog.Title = QuickStartTools.GetGuiString("OpenImportCaption");

            // The filter entries are joined with "|", so each localized string must itself hold a
            // description and a pattern; the order gives the FilterIndex values used in
            // openDataSource.
            _openFileDialog.Filter = QuickStartTools.GetGuiString("FileFilterDefault") + "|"
                                    + QuickStartTools.GetGuiString("FileFilterExcel") + "|"
                                    + QuickStartTools.GetGuiString("FileFilterExcel2007") + "|"
                                    + QuickStartTools.GetGuiString("FileFilterAccess") + "|"
                                    + QuickStartTools.GetGuiString("FileFilterAccess2007") + "|"
                                    + QuickStartTools.GetGuiString("FileFilterText") + "|"
                                    + QuickStartTools.GetGuiString("FileFilterDbaseIII") + "|"
                                    + QuickStartTools.GetGuiString("FileFilterDbaseIV") + "|"
                                    + QuickStartTools.GetGuiString("FileFilterDbase5") + "|"
                                    + QuickStartTools.GetGuiString("FileFilterAll");

            if (_openFileDialog.ShowDialog() == DialogResult.OK) {
                return _openFileDialog.FileName;
            } else {
                // An empty string means the dialog was cancelled, and
                // Handle_btnSelectDataSource_Click then opens nothing.
                return "";
            }
        }


        private bool FileExists(string fileName) {
            // FileInfo.Exists is false for a missing file and for a directory; the constructor
            // throws for an empty or invalid path.
            FileInfo fileInfo = new FileInfo(fileName);
            return fileInfo.Exists;
        }
    }
}
