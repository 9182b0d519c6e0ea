/*
 * Shows one grid row per source column of an import, plus extra rows for object counts,
 * timestamps, quality values or corrected addresses depending on the import mode. In those rows
 * the user picks what to import, which target layer column receives it, whether that column is
 * cleared first and how values are combined. Initialize must run before anything else: it reads
 * the source schema, target layer and stored target configurations from an IImportHandler, builds
 * the rows, assigns cell types and restores the stored choices. Grid and checkbox events relock
 * cells, update the tri-state select-all box and raise SettingsChanged, which is held back while
 * _Initializing is true. GetTargetColumns turns the checked rows back into
 * TargetColumnConfiguration objects, mapping extra rows to special source indices and to target
 * columns found through layer column metadata.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Globalization;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api.Import;
using SymeLor.GeoMarketing.Interfaces;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    using TargetColumnConfiguration = SymeLor.GeoMarketing.Api.Import.TargetColumnConfiguration;
    using MatchColumnConfiguration = SymeLor.GeoMarketing.Api.Import.MatchColumnConfiguration;
    /// <summary>
    /// Control for setting the columns that are to be imported to data import.
    /// </summary>
    internal class ColumnImportSettings : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Event that is being fired when user interaction has made import settings change
        /// </summary>
        public event EventHandler SettingsChanged;

        /// <summary>
        /// Action combos for column 5 in transfer mode. The number combo offers six labels and the
        /// text combo only Overwrite and BiggestArea. The labels are localized strings that
        /// GetRowAction later compares against, so both must use the same string-table keys.
        /// </summary>
        FarPoint.Win.Spread.CellType.ComboBoxCellType cbctNumber;
        FarPoint.Win.Spread.CellType.ComboBoxCellType cbctText;
        FarPoint.Win.Spread.CellType.CheckBoxCellType ckbctAddUp;

        /// <summary>
        /// Source schema from the handler. Row i for i below its length describes
        /// _SourceColumns[i]. Every row from its length onward is an extra row.
        /// </summary>
        private SourceColumnDescription[] _SourceColumns;
        /// <summary>
        /// Layer whose columns fill the target combos and whose key is written into every
        /// configuration GetTargetColumns returns.
        /// </summary>
        private Layer _TargetLayer;
        /// <summary>
        /// While true, FireSettingsChanged does nothing and checkBox1_CheckedChanged returns at
        /// once, so programmatic cell and checkbox changes neither raise events nor overwrite row
        /// states.
        /// </summary>
        private bool _Initializing;
        /// <summary>
        /// Handler read by Initialize and by each Find and GetTarget helper. Each helper calls its
        /// GetTargetColumns again rather than caching the result.
        /// </summary>
        private IImportHandler _DataHandler;
        /// <summary>
        /// Set once in Initialize. It decides whether column 5 holds an action combo or an add-up
        /// checkbox, and how GetRowAction and LockCells treat it.
        /// </summary>
        private bool _TransferMode;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Sheet columns by header: 0 import checkbox, 1 type image, 2 source name, 3 target
        /// column, 4 clear before import, 5 add-up or action.
        /// </summary>
        private FarPoint.Win.Spread.FpSpread fpSpread1;
        private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ImageList ilTypes;

        /// <summary>
        /// Gets or sets if advanced view should be shown.
        /// 
        /// This should not be called before "Initialize" call.
        /// </summary>
        public bool AdvancedView 
        { 
            // Only column 4 is read. The setter keeps columns 4 and 5 in step, and ResizeColumns
            // uses this value to decide whether their widths are subtracted.
            get => fpSpread1_Sheet1.Columns[4].Visible; 
            set
            {
                // Hiding both columns lets ResizeColumns give their space to the name and target
                // columns.
                fpSpread1_Sheet1.Columns[4].Visible = value;
                fpSpread1_Sheet1.Columns[5].Visible = value;
                ResizeColumns();
            }
        }

        /// <summary>
        /// Create control for settings the import columns.
        /// </summary>
        public ColumnImportSettings()
        {
            // The designer code must run first, because the string and cell-type setup below
            // writes into the sheet it creates.
            InitializeComponent();

            cbctNumber = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
            cbctText = new FarPoint.Win.Spread.CellType.ComboBoxCellType();

            // Display labels only: the cell stores the chosen text, not an index, and GetRowAction
            // maps it back to a ColumnImportAction.
            cbctNumber.Items = new string[] {
                GuiManager.StringTable.Get("Overwrite"),
                GuiManager.StringTable.Get("Sum"),
                GuiManager.StringTable.Get("Average"),
                GuiManager.StringTable.Get("Min"),
                GuiManager.StringTable.Get("Max"),
                GuiManager.StringTable.Get("BiggestArea")};

            // Text columns can only be overwritten or take the biggest-area value, so their combo
            // lacks the numeric aggregates.
            cbctText.Items = new string[] {
                GuiManager.StringTable.Get("Overwrite"),
                GuiManager.StringTable.Get("BiggestArea") };

            // Non-editable combos keep column 5 restricted to the listed labels, which
            // GetRowAction can recognise.
            cbctNumber.Editable = false;
            cbctText.Editable = false;

            ckbctAddUp = new CheckBoxCellType();

            // Replaces the designer's header texts for columns 0 to 4. Column 5's header is set
            // later by SetTransferMode because it depends on the mode.
            InitializeStrings();
        }

        /// <summary>
        /// Initialize UI strings.
        /// </summary>
        private void InitializeStrings()
        {
            // Header cells are addressed as row 0 of the column header.
            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Text = GuiManager.StringTable.Get("Import");
            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Text = GuiManager.StringTable.Get("Type");
            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Text = GuiManager.StringTable.Get("ColumnName");
            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 3).Text = GuiManager.StringTable.Get("TargetColumn");
            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 4).Text = GuiManager.StringTable.Get("Initialize");
       }
        
        /// <summary>
        /// Initialize column import settings.
        /// </summary>
        /// <param name="dataHandler">Import Handler that holds source columns and current settings.</param>
        public void Initialize(IImportHandler dataHandler)
        {
            // Stays true until just before the single FireSettingsChanged call at the end, so
            // restoring rows raises no events along the way.
            _Initializing = true;

            // Paired with ResumeLayout at the end of this method so the many cell edits are laid
            // out once.
            fpSpread1.SuspendLayout();

            _DataHandler = dataHandler;

            // Get source columns
            _SourceColumns = dataHandler.Source.Schema;            
            _TargetLayer = dataHandler.TargetLayer;            
            
            
            // Source rows come first and keep the schema order. Extra rows are appended after
            // them, which GetTargetColumns and GetSpecialSourceIndex rely on.
            fpSpread1_Sheet1.RowCount = _SourceColumns.Length;

            // In transfer mode column 5 is an action combo. In the other modes it is an add-up
            // checkbox. The data transfer wizard's ways of matching are all transfers.
            _TransferMode = _DataHandler.FirstPointConfiguration.MatchMode == ImportPositionMode.Transfer
                || _DataHandler.FirstPointConfiguration.MatchMode == ImportPositionMode.AssignedDataTransfer
                || _DataHandler is DynamicDataTransfer.TransferHandler;

            // Sets the column-wide type and header of column 5. SetActionCellTypes later overrides
            // the type per source row.
            SetTransferMode(_TransferMode);


            // Column 1 shows the type images assigned in the loop below.
            fpSpread1_Sheet1.Columns[1].Renderer = new ImageRenderer();
            fpSpread1_Sheet1.Columns[1].BackColor = System.Drawing.Color.White;

            fpSpread1.SetCursor(CursorType.Normal, Cursors.Default);
            fpSpread1_Sheet1.Columns[1].BackColor = System.Drawing.Color.White;
            fpSpread1_Sheet1.Cells[0, 1, fpSpread1_Sheet1.RowCount - 1, 1].BackColor = System.Drawing.Color.White;            
            
                        
            // Columns 1 to 5 of the source rows start locked. Columns 3 and 4 are unlocked below
            // once the combos exist. Column 5 is unlocked only for a configured non-string column
            // or, in transfer mode, any configured column, or later through LockCells.
            fpSpread1_Sheet1.Cells[0, 1, fpSpread1_Sheet1.RowCount - 1, 5].Locked = true;           

            // Fill out empty lines
            for (int i = 0; i < _SourceColumns.Length; i++)
            {
                // Every source row starts unchecked. It becomes checked only if a stored
                // configuration is found later in this method.
                this.fpSpread1_Sheet1.Cells[i, 0].Value = false;
                switch (_SourceColumns[i].Type)
                {
                    case ColumnType.Discrete:
                    case ColumnType.Continuous:
                    case ColumnType.FloatingPoint:
                    case ColumnType.Decimal:
                        // Numbers use image 0, DateTime uses image 1, and every other type uses
                        // image 2.
                        fpSpread1_Sheet1.Cells[i, 1].Value = this.ilTypes.Images[0];
                        break;
                    case ColumnType.DateTime:
                        fpSpread1_Sheet1.Cells[i, 1].Value = this.ilTypes.Images[1];
                        break;
                    default:
                        fpSpread1_Sheet1.Cells[i, 1].Value = this.ilTypes.Images[2];
                        break;
                }

                // Cleared here and set to the restored configuration only when GetTargetFromSource
                // finds one.
                fpSpread1_Sheet1.Rows[i].Tag = null;
                fpSpread1_Sheet1.Cells[i, 2].Value = _SourceColumns[i];

                // Default for clear-before-import; overwritten by a stored ClearBeforeImport if
                // one exists.
                fpSpread1_Sheet1.Cells[i, 4].Value = true;
                // Other fields will be set when setting combobox cell types for target columns
            }


            // Point imports get one extra row for the number of imported objects. Its clear and
            // add-up cells are fixed to true and locked, and only the target name in column 3 is
            // editable.
            if (_DataHandler.ImportMode == DataImportMode.PointLocations)
            {
                // Each extra row is appended at the end, so RowCount - 1 addresses the row just
                // added.
                fpSpread1_Sheet1.RowCount++;

                this.fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 0].Value = false;
                fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 1].Locked = true;
                fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 2].Value = GuiManager.StringTable.Get("NumberOfImportedObjects");
                fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 2].Locked = true;
                // Column 3 of an extra row becomes a free text cell in
                // SetTargetColumnComboCellTypes. The typed text is used as the target column name.
                fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 3].Locked = false;

                // Fixed values: the user cannot change clear-before-import or add-up for this row.
                fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 4].Value = true;
                fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 4].Locked = true;

                fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 5].Value = true;
                fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 5].Locked = true;
            }

            

            // Match imports always get a timestamps row, with add-up fixed to false.
            if (_DataHandler.ImportMode == DataImportMode.MatchAreaLocations || _DataHandler.ImportMode == DataImportMode.MatchPointLocations)
            {
                fpSpread1_Sheet1.RowCount++; 

                this.fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 0].Value = false;
                fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 1].Locked = true;
                fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 2].Value = GuiManager.StringTable.Get("Timestamps");
                fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 2].Locked = true;
                fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 3].Locked = false;

                fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 4].Value = true;
                fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 4].Locked = true;

                fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 5].Value = false;
                fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 5].Locked = true;
            }

            // Only PointToBestArea adds quality and corrected-address rows. Example: five source
            // columns give eight rows, with timestamps at row 5, quality at 6 and corrected
            // addresses at 7.
            if (_DataHandler.ImportMode == DataImportMode.MatchAreaLocations || _DataHandler.ImportMode == DataImportMode.MatchPointLocations)
            {
                if (_DataHandler.FirstPointConfiguration.MatchMode == ImportPositionMode.PointToBestArea)
                {
                    // Added after the timestamps row, so in this mode timestamps sit at RowCount -
                    // 3.
                    fpSpread1_Sheet1.RowCount++;

                    this.fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 0].Value = false;
                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 1].Locked = true;
                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 2].Value = GuiManager.StringTable.Get("QualityValues");
                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 2].Locked = true;
                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 3].Locked = false;

                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 4].Value = true;
                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 4].Locked = true;

                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 5].Value = false;
                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 5].Locked = true;

                    fpSpread1_Sheet1.RowCount++;

                    this.fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 0].Value = false;
                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 1].Locked = true;
                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 2].Value = GuiManager.StringTable.Get("CorrectedAddressValues");
                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 2].Locked = true;
                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 3].Locked = false;

                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 4].Value = true;
                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 4].Locked = true;

                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 5].Value = false;
                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 5].Locked = true;
                }
            }

            // Must run after the extra rows exist, since it gives rows past the schema a text cell
            // type. It must also run before restoring, because it resets every source row's target
            // to the AddColumn entry.
            SetTargetColumnComboCellTypes();
            // Writes default column 5 values per source row. The restore loop below must come
            // after it, or the stored actions would be overwritten.
            SetActionCellTypes(_TransferMode);

            // Target and clear cells of source rows become editable even for unchecked rows.
            // Column 5 stays locked unless unlocked below.
            fpSpread1_Sheet1.Cells[0, 3, _SourceColumns.Length - 1, 4].Locked = false;

            for (int i = 0; i < _SourceColumns.Length; i++)
            {
                SourceColumnDescription scd = _SourceColumns[i];
                TargetColumnConfiguration tcc;

                // Looks up the stored configuration by the schema's own Index, not by row
                // position. The first match in the handler's list wins.
                if (GetTargetFromSource(scd, out tcc))
                {
                    fpSpread1_Sheet1.Cells[i, 0].Value = true;
                    fpSpread1_Sheet1.Cells[i, 3].Value = tcc.TargetColumnKey;
                    fpSpread1_Sheet1.Cells[i, 4].Value = tcc.ClearBeforeImport;
                    // Text columns in add-up mode keep column 5 locked, because adding up applies
                    // only to non-string values.
                    if (scd.Type != ColumnType.String || _TransferMode)
                    {
                        fpSpread1_Sheet1.Cells[i, 5].Locked = false;                        
                    }                                       
                    
                    if (_TransferMode)
                    {
                        // The action cell holds the localized label, so these string-table keys
                        // must match the ones given to cbctNumber and cbctText. An action with no
                        // case here keeps the default from SetActionCellTypes.
                        // ColumnImportAction.AddUp is shown as "Sum".
                        switch (tcc.Action)
                        {
                            case ColumnImportAction.AddUp:
                                fpSpread1_Sheet1.Cells[i, 5].Value = GuiManager.StringTable.Get("Sum");
                                break;
                            case ColumnImportAction.Average:
                                fpSpread1_Sheet1.Cells[i, 5].Value = GuiManager.StringTable.Get("Average");
                                break;
                            case ColumnImportAction.BiggestArea:
                                fpSpread1_Sheet1.Cells[i, 5].Value = GuiManager.StringTable.Get("BiggestArea");
                                break;
                            case ColumnImportAction.Maximum:
                                fpSpread1_Sheet1.Cells[i, 5].Value = GuiManager.StringTable.Get("Max");
                                break;
                            case ColumnImportAction.Minimum:
                                fpSpread1_Sheet1.Cells[i, 5].Value = GuiManager.StringTable.Get("Min");
                                break;
                            case ColumnImportAction.Overwrite:
                                fpSpread1_Sheet1.Cells[i, 5].Value = GuiManager.StringTable.Get("Overwrite");
                                break;
                        }
                    }
                    else
                    {
                        if (tcc.Action == ColumnImportAction.AddUp)
                        {
                            // Add-up mode stores only a yes/no choice. Every action other than
                            // AddUp shows as an unchecked box and is read back as Overwrite by
                            // GetRowAction.
                            fpSpread1_Sheet1.Cells[i, 5].Value = true;
                        }
                        else
                        {
                            fpSpread1_Sheet1.Cells[i, 5].Value = false;
                        }
                    }

                    // The row keeps the configuration it was restored from.
                    fpSpread1_Sheet1.Rows[i].Tag = tcc;
                }
            }
            
            // The count row is the last row, because point imports add no other extra rows.
            if (_DataHandler.ImportMode == DataImportMode.PointLocations)
            {
                TargetColumnConfiguration tccC;

                // Restores checked state, clear flag and add-up flag from the stored configuration
                // whose source index is -1.
                if (FindCountInTargets(out tccC))
                {
                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 0].Value = true;
                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 4].Value = tccC.ClearBeforeImport;

                    if (tccC.Action == ColumnImportAction.AddUp)
                    {
                        fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 5].Value = true;
                    }
                    else
                    {
                        fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 5].Value = false;
                    }
                }
                else
                {
                    fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 0].Value = false;
                }
            }

            

            if (_DataHandler.ImportMode == DataImportMode.MatchAreaLocations || _DataHandler.ImportMode == DataImportMode.MatchPointLocations)
            {
                TargetColumnConfiguration tccTi;
                TargetColumnConfiguration tccQa;
                TargetColumnConfiguration tccCa;

                // Without PointToBestArea the timestamps row is the last row. Otherwise it is
                // third from last, ahead of the quality and corrected-address rows.
                if (_DataHandler.FirstPointConfiguration.MatchMode != ImportPositionMode.PointToBestArea)
                {
                    if (FindTimeStampInTargets(out tccTi))
                    {
                        fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 0].Value = true;
                        fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 4].Value = false;
                        fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 5].Value = false;
                    }
                    else
                    {
                        fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 0].Value = false;
                        fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 4].Value = false;
                        fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 5].Value = false;
                    }
                }
                else
                {
                    // Only the checked state comes from the stored timestamp configuration. Clear
                    // and add-up are always shown as false.
                    if (FindTimeStampInTargets(out tccTi))
                    {
                        fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 3, 0].Value = true;
                        fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 3, 4].Value = false;
                        fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 3, 5].Value = false;
                    }
                    else
                    {
                        fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 3, 0].Value = false;
                        fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 3, 4].Value = false;
                        fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 3, 5].Value = false;
                    }

                    // Quality and corrected-address rows restore clear and add-up from their
                    // stored configurations, like the count row.
                    if (FindQualityInTargets(out tccQa))
                    {
                        fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 2, 0].Value = true;
                        fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 2, 4].Value = tccQa.ClearBeforeImport;

                        if (tccQa.Action == ColumnImportAction.AddUp)
                        {
                            fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 2, 5].Value = true;
                        }
                        else
                        {
                            fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 2, 5].Value = false;
                        }
                    }
                    else
                    {
                        fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 2, 0].Value = false;
                    }

                    if (FindCorrectedAddressInTargets(out tccCa))
                    {
                        fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 0].Value = true;
                        fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 4].Value = tccCa.ClearBeforeImport;

                        if (tccCa.Action == ColumnImportAction.AddUp)
                        {
                            fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 5].Value = true;
                        }
                        else
                        {
                            fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 5].Value = false;
                        }
                    }
                    else
                    {
                        fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 0].Value = false;
                    }
                }
            }            

            // Syncs the select-all box with the restored rows. Its CheckedChanged handler returns
            // early because _Initializing is still true.
            SetCheckState();
            fpSpread1.ResumeLayout();

            _Initializing = false;
            // Raised once here, after the flag is cleared, so listeners see the fully restored
            // state.
            FireSettingsChanged();
        }

        /// <summary>
        /// Gets the target column configurations of the checked rows: one per checked source
        /// column, then the checked extra rows (object count, timestamps, quality values,
        /// corrected addresses) with the special source index they were restored from.
        /// </summary>
        public TargetColumnConfiguration[] GetTargetColumns()
        {
            // Rows are visited in sheet order, so source configurations come before extra-row
            // configurations in the result.
            List<TargetColumnConfiguration> result = new List<TargetColumnConfiguration>();
            // the import step marks the column that finds an updated layer's objects
            TargetColumnConfiguration[] marked = _DataHandler.GetTargetColumns();
            for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
            {
                // Skips unchecked rows and any row whose import cell does not hold a bool.
                if (!(fpSpread1_Sheet1.Cells[i, 0].Value is bool) || !(bool)fpSpread1_Sheet1.Cells[i, 0].Value)
                    continue;

                TargetColumnConfiguration tcc = new TargetColumnConfiguration();
                tcc.TargetLayerKey = _TargetLayer.Key;
                // Anything but a true bool, including null, gives false.
                tcc.ClearBeforeImport = fpSpread1_Sheet1.Cells[i, 4].Value is bool && (bool)fpSpread1_Sheet1.Cells[i, 4].Value;
                tcc.Action = GetRowAction(i);
                // Source rows take their schema index and the combo's item data as key. Extra rows
                // derive both from special indices.
                if (i < _SourceColumns.Length)
                {
                    tcc.SourceColumnIndex = _SourceColumns[i].Index;
                    tcc.TargetColumnKey = Convert.ToString(fpSpread1_Sheet1.Cells[i, 3].Value);
                    // A new column ("AddColumn") takes the name of its source column.
                    tcc.TargetColumnName = tcc.TargetColumnKey == "-2147483648"
                        ? _SourceColumns[i].Name
                        : _TargetLayer.Columns[tcc.TargetColumnKey].Name;
                    // Copies UpdateGeocodeMatch from the handler's stored configuration with the
                    // same source index and target key. If several match, the last one wins. If
                    // none match, the new object keeps its default.
                    foreach (TargetColumnConfiguration current in marked)
                        if (current.SourceColumnIndex == tcc.SourceColumnIndex && current.TargetColumnKey == tcc.TargetColumnKey)
                            tcc.UpdateGeocodeMatch = current.UpdateGeocodeMatch;
                }
                else
                {
                    // Keeps a stored special index if one exists, otherwise uses the default index
                    // for that row's position.
                    tcc.SourceColumnIndex = GetSpecialSourceIndex(i);
                    // Extra rows have a text cell in column 3, so the typed text becomes the
                    // target column name.
                    tcc.TargetColumnName = Convert.ToString(fpSpread1_Sheet1.Cells[i, 3].Value);
                    // Resolved by metadata on the target layer's columns. It falls back to the
                    // AddColumn item value when no column carries this index.
                    tcc.TargetColumnKey = GetSpecialColumnKey(tcc.SourceColumnIndex);
                }
                result.Add(tcc);
            }
            return result.ToArray();
        }

        /// <summary>
        /// The action of a row: the chosen label in transfer mode, else AddUp when the add-up box
        /// is checked and Overwrite otherwise.
        /// </summary>
        private ColumnImportAction GetRowAction(int row)
        {
            // Column 5 holds a bool in add-up mode and a localized label in transfer mode.
            object value = fpSpread1_Sheet1.Cells[row, 5].Value;
            if (!_TransferMode)
                return (value is bool && (bool)value) ? ColumnImportAction.AddUp : ColumnImportAction.Overwrite;

            // Labels are compared to the same string-table texts the combos were filled with.
            // "Overwrite", an empty cell or an unknown text all fall through to Overwrite.
            // Example: "Max" gives Maximum.
            string label = Convert.ToString(value);
            if (label == GuiManager.StringTable.Get("Sum")) return ColumnImportAction.AddUp;
            if (label == GuiManager.StringTable.Get("Average")) return ColumnImportAction.Average;
            if (label == GuiManager.StringTable.Get("Min")) return ColumnImportAction.Minimum;
            if (label == GuiManager.StringTable.Get("Max")) return ColumnImportAction.Maximum;
            if (label == GuiManager.StringTable.Get("BiggestArea")) return ColumnImportAction.BiggestArea;
            return ColumnImportAction.Overwrite;
        }

        /// <summary>
        /// The special source index of an extra row, in the order Initialize adds the rows; a
        /// stored configuration keeps its own index.
        /// </summary>
        private int GetSpecialSourceIndex(int row)
        {
            // Point imports have only the count row as an extra row, so any extra row maps to the
            // count index.
            TargetColumnConfiguration stored;
            if (_DataHandler.ImportMode == DataImportMode.PointLocations)
                return FindCountInTargets(out stored) ? stored.SourceColumnIndex : -1;

            // Distance from the end of the sheet. With eight rows in PointToBestArea mode, row 6
            // gives 2 (quality) and row 5 gives 3, which falls through to timestamps.
            int fromEnd = fpSpread1_Sheet1.RowCount - row;
            // The defaults -16 and -20 are members of the sets FindQualityInTargets and
            // FindCorrectedAddressInTargets accept, so a saved row is found again on the next
            // Initialize.
            if (_DataHandler.FirstPointConfiguration.MatchMode == ImportPositionMode.PointToBestArea)
            {
                if (fromEnd == 2)
                    return FindQualityInTargets(out stored) ? stored.SourceColumnIndex : -16;
                if (fromEnd == 1)
                    return FindCorrectedAddressInTargets(out stored) ? stored.SourceColumnIndex : -20;
            }
            // Reached for the timestamps row in either match mode. -2 is one of the two indices
            // FindTimeStampInTargets accepts.
            return FindTimeStampInTargets(out stored) ? stored.SourceColumnIndex : -2;
        }

        /// <summary>
        /// Finds the first stored configuration whose source index is in the corrected-address set.
        /// If none matches, tcc is a new empty configuration and the result is false.
        /// </summary>
        private bool FindCorrectedAddressInTargets(out TargetColumnConfiguration tcc)
        {
            // The out parameter must be assigned on every path, so it starts as an empty
            // configuration.
            tcc = new TargetColumnConfiguration();

            TargetColumnConfiguration[] scia = _DataHandler.GetTargetColumns();

            // Only the first match is used; later configurations with indices from the same set
            // are ignored.
            foreach (var sci in scia)
            {
                if (
                    sci.SourceColumnIndex == -20 || 
                    sci.SourceColumnIndex == -19 || 
                    sci.SourceColumnIndex == -21 || 
                    sci.SourceColumnIndex == -22 ||
                    sci.SourceColumnIndex == -24 || 
                    sci.SourceColumnIndex == -36 || 
                    sci.SourceColumnIndex == -35 || 
                    sci.SourceColumnIndex == -37 ||
                    sci.SourceColumnIndex == -38 || 
                    sci.SourceColumnIndex == -40 ||
                    sci.SourceColumnIndex == -23 ||
                    sci.SourceColumnIndex == -39)
                {
                    tcc = sci;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same search as FindCorrectedAddressInTargets, over the set of indices used for the
        /// quality row.
        /// </summary>
        private bool FindQualityInTargets(out TargetColumnConfiguration tcc)
        {
            tcc = new TargetColumnConfiguration();

            TargetColumnConfiguration[] scia = _DataHandler.GetTargetColumns();

            foreach (var sci in scia)
            {
                if (
                    sci.SourceColumnIndex == -17 ||
                    sci.SourceColumnIndex == -18 ||
                    sci.SourceColumnIndex == -16 ||
                    sci.SourceColumnIndex == -33 ||
                    sci.SourceColumnIndex == -34 ||
                    sci.SourceColumnIndex == -32)
                {
                    tcc = sci;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same search over the two indices used for the timestamps row.
        /// </summary>
        private bool FindTimeStampInTargets(out TargetColumnConfiguration tcc)
        {
            tcc = new TargetColumnConfiguration();

            TargetColumnConfiguration[] scia = _DataHandler.GetTargetColumns();

            foreach (var sci in scia)
            {
                if (
                    sci.SourceColumnIndex == -2 ||
                    sci.SourceColumnIndex == -3)
                {
                    tcc = sci;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same search for the single index -1 used by the count row of point imports.
        /// </summary>
        private bool FindCountInTargets(out TargetColumnConfiguration tcc)
        {
            tcc = new TargetColumnConfiguration();

            TargetColumnConfiguration[] scia = _DataHandler.GetTargetColumns();

            foreach (var sci in scia)
            {
                if (
                    sci.SourceColumnIndex == -1)
                {
                    tcc = sci;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches a source column to its stored configuration by the schema Index. It returns
        /// false and an empty configuration when the column was not configured.
        /// </summary>
        private bool GetTargetFromSource(SourceColumnDescription scd, out TargetColumnConfiguration tcc)
        {
            tcc = new TargetColumnConfiguration();

            TargetColumnConfiguration[] scia = _DataHandler.GetTargetColumns();

            foreach (var sci in scia)
            {
                // The first configuration with this index wins, even if several target the same
                // source.
                if (sci.SourceColumnIndex == scd.Index)
                {
                    tcc = sci;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the target column whose "ColumnSpecialImport" metadata equals the special index.
        /// Example: -16 is compared as the string "-16".
        /// </summary>
        private string GetSpecialColumnKey(int specialImportColumn)
        {
            // The layer resource is opened for the column scan and closed in the finally block,
            // even when the method returns from inside the loop.
            _TargetLayer.Project.LoadResource(_TargetLayer);

            try
            {
                foreach (Api.Column col in _TargetLayer.Columns)
                {
                    // Invariant-culture formatting makes the comparison independent of the current
                    // culture's minus sign.
                    if (col.Metadata.ContainsKey("ColumnSpecialImport") &&
                        col.Metadata["ColumnSpecialImport"].Equals(specialImportColumn.ToString(CultureInfo.InvariantCulture)))
                    {
                        return col.Key;
                    }
                }
                // The same value the target combos use for the AddColumn entry.
                return "-2147483648";
            }
            finally
            {
                _TargetLayer.Project.CloseResource(_TargetLayer);
            }
        }

        /// <summary>
        /// Set cell types that contains the available columns that have been imported in
        /// spreadsheet import.
        /// </summary>
        private void SetTargetColumnComboCellTypes()
        {
            // One combo type is shared by every source row, so all rows offer the same list of
            // target columns.
            ComboBoxCellType ctTargetColumn = new ComboBoxCellType();
            // The cell value becomes the ItemData entry, meaning the column key rather than the
            // shown name. GetTargetColumns reads that key back.
            ctTargetColumn.EditorValue = EditorValue.ItemData;
            ctTargetColumn.Editable = false;

            List<string> descriptionList = new List<string>();
            List<string> dataList = new List<string>();

            descriptionList.Add(GuiManager.StringTable.Get("AddColumn"));
            // Index 0 is always AddColumn, paired with this key.
            dataList.Add("-2147483648");

            // The transaction brackets the column reads and is committed in the finally block even
            // if reading throws.
            _TargetLayer.StartTransaction(null);

            try
            {
                for (int i = 0; i < _TargetLayer.Columns.Count; i++)
                {
                    bool skipColumn = false;

                    // Only point imports filter the list. Other modes offer every layer column.
                    if (_DataHandler.ImportMode == DataImportMode.PointLocations)
                    {
                        foreach (MatchColumnConfiguration mcc in _DataHandler.FirstPointConfiguration.MatchColumns)
                        {
                            if (_TargetLayer.Columns[i].Key == mcc.LayerColumnKey)
                            {
                                skipColumn = true;

                                break;
                            }
                        }

                        // Hide member location columns from target columns to be imported.      
                        if (skipColumn || (_TargetLayer.MemberLayer != null && _TargetLayer.IdColumn == _TargetLayer.Columns[i]))
                        {
                            // Columns used as match columns, and the id column when the layer has
                            // a member layer, are left out of the list.
                            continue;
                        }
                    }

       
                    descriptionList.Add(_TargetLayer.Columns[i].Name);
                    dataList.Add(_TargetLayer.Columns[i].Key);
                }
            }
            finally
            {
                _TargetLayer.CommitTransaction();
            }

            // Items and ItemData stay index-aligned because both lists are appended in the same
            // steps.
            ctTargetColumn.Items = descriptionList.ToArray();
            ctTargetColumn.ItemData = dataList.ToArray();

            // Each source row starts on AddColumn. Initialize then restores stored target keys
            // over this default.
            for (int i = 0; i < this._SourceColumns.Length; i++)
            {
                fpSpread1_Sheet1.Cells[i, 3].CellType = ctTargetColumn;
                // Item 0 is always the AddColumn entry added above.
                fpSpread1_Sheet1.Cells[i, 3].Value = ctTargetColumn.ItemData[0];
            }


            // Extra rows get a plain text cell in which the user types the target column name.
            for (int i = _SourceColumns.Length; i < fpSpread1_Sheet1.RowCount; i++)
            {
                fpSpread1_Sheet1.Cells[i, 3].CellType = new TextCellType();
            }
        }

        /// <summary>
        /// Fire <c>SettingsChanged</c> event.
        /// </summary>
        private void FireSettingsChanged()
        {
            // Suppressed during Initialize and during bulk changes from the select-all box.
            if (_Initializing)
                return;
            if (SettingsChanged != null)
                SettingsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handle events triggered by <c>fpSpread1.ComboSelChange</c> to fire the <c>SettingsChanged</c>
        /// event.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments</param>
        private void fpSpread1_ComboSelChange(object sender, FarPoint.Win.Spread.EditorNotifyEventArgs e)
        {
            FireSettingsChanged();
        }

        /// <summary>
        /// Handle events triggered by <c>fpSpread1.ComboCloseUp</c> to fire the <c>SettingsChanged</c>
        /// event.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments</param>
        private void fpSpread1_ComboCloseUp(object sender, FarPoint.Win.Spread.EditorNotifyEventArgs e)
        {
            FireSettingsChanged();
        }

        /// <summary>
        /// Handle events triggered by <c>fpSpread1.ButtonClicked</c> to fire the <c>SettingsChanged</c>
        /// event. (This event is fired when a checkbox has been checked).
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments</param>
        private void fpSpread1_ButtonClicked(object sender, FarPoint.Win.Spread.EditorNotifyEventArgs e)
        {
            // Only the import column relocks its row. Clicks on other checkbox columns just
            // refresh the global state and notify.
            if (e.Column == 0)
            {
                // The clicked cell already holds its new bool value when this handler runs, so it
                // gives the row's new import state.
                LockCells(e.Row, (bool)fpSpread1_Sheet1.Cells[e.Row, 0].Value);
            }
            // Recomputes the select-all box after every click, so it shows Checked, Unchecked or
            // Indeterminate.
            this.SetCheckState();
            FireSettingsChanged();
        }

        /// <summary>
        /// Set state of row.
        /// </summary>
        /// <param name="row">row number</param>
        /// <param name="willImport">if true row has been checked specifing that target column will be imported.</param>
        private void LockCells(int row, bool willImport)
        {
            // A checked row unlocks its target and clear cells. Column 5 is unlocked only where an
            // action applies.
            if (willImport)
            {
                fpSpread1_Sheet1.Cells[row, 3].Locked = false;
                fpSpread1_Sheet1.Cells[row, 4].Locked = false;
               
                // Text source columns cannot be added up, so outside transfer mode their column 5
                // stays locked.
                if (row < _SourceColumns.Length && this._SourceColumns[row].Type == ColumnType.String && !_TransferMode)
                {
                    fpSpread1_Sheet1.Cells[row, 5].Locked = true;
                }
                else if (row >= _SourceColumns.Length)
                {
                    // Extra rows keep fixed clear and add-up values, so column 5 stays locked.
                    fpSpread1_Sheet1.Cells[row, 5].Locked = true;
                }
                else
                {
                    fpSpread1_Sheet1.Cells[row, 5].Locked = false;
                }
                    

            }
            else
            {
                // An unchecked row has all its editable cells locked.
                fpSpread1_Sheet1.Cells[row, 3].Locked = true;
                fpSpread1_Sheet1.Cells[row, 4].Locked = true;
                fpSpread1_Sheet1.Cells[row, 5].Locked = true;
            }
        }

        /// <summary>
        /// Set global check box state according to if rows has been checked or not.
        /// </summary>
        private void SetCheckState()
        {
            // Counts rows whose import cell holds a true bool. With zero rows the count equals
            // RowCount, so the box shows Checked.
            int noChecked = 0;

            for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
            {
                if (fpSpread1_Sheet1.Cells[i, 0].Value is bool && (bool)fpSpread1_Sheet1.Cells[i, 0].Value)
                {
                    noChecked++;
                }
            }

            // Example: three of five rows checked gives Indeterminate, five gives Checked and none
            // gives Unchecked.
            if (noChecked == fpSpread1_Sheet1.RowCount)
            {
                checkBox1.CheckState = CheckState.Checked;
            }
            else if (noChecked == 0)
            {
                checkBox1.CheckState = CheckState.Unchecked;
            }
            else
            {
                checkBox1.CheckState = CheckState.Indeterminate;
            }


        }

        /// <summary>
        /// Handle events from global checkbox.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments</param>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (_Initializing)
                return;
            // An indeterminate box is only ever set by SetCheckState, so it leaves the rows as
            // they are.
            if (checkBox1.CheckState != CheckState.Indeterminate)
            {
                // Held true during the loop so SettingsChanged is raised once after all rows
                // change, not once per row.
                _Initializing = true;
                for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
                {
                    fpSpread1_Sheet1.Cells[i, 0].Value = (checkBox1.CheckState == CheckState.Checked);
                    LockCells(i, checkBox1.CheckState == CheckState.Checked);
                }

                // Reset before firing; otherwise FireSettingsChanged would return without raising
                // the event.
                _Initializing = false;

                FireSettingsChanged();
            }
        }

        /// <summary>
        /// Resize columns when user control size changes.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments</param>
        private void ColumnImportSettings_SizeChanged(object sender, EventArgs e)
        {
            ResizeColumns();
           
        }

        /// <summary>
        /// Resize the columns in <c>fpSpread1_Sheet1</c>.
        /// </summary>
        void ResizeColumns()
        {
            // Fixed-content columns take their preferred width first. The remaining space is then
            // split between the name and target columns.
            fpSpread1_Sheet1.Columns[0].Width = fpSpread1_Sheet1.Columns[0].GetPreferredWidth();
            fpSpread1_Sheet1.Columns[1].Width = fpSpread1_Sheet1.Columns[1].GetPreferredWidth();
            fpSpread1_Sheet1.Columns[4].Width = fpSpread1_Sheet1.Columns[4].GetPreferredWidth();
            fpSpread1_Sheet1.Columns[5].Width = fpSpread1_Sheet1.Columns[5].GetPreferredWidth();

            // Example: a 500-pixel grid, a 17-pixel scroll bar, 2-pixel 3D borders and columns of
            // 25 and 34 leave 420, so columns 2 and 3 get 210 each when the advanced view is
            // hidden.
            float width = this.fpSpread1.Width;

            // Remove scroll bar width
            width -= SystemInformation.VerticalScrollBarWidth;
            // The 3D border is counted on both sides of the grid.
            width -= 2 * SystemInformation.Border3DSize.Width;

            // Subtract other columns width
            width -= fpSpread1_Sheet1.Columns[0].Width;
            width -= fpSpread1_Sheet1.Columns[1].Width;

            // Hidden advanced columns take no space, so they are subtracted only when shown.
            if (AdvancedView)
            {
                width -= fpSpread1_Sheet1.Columns[4].Width;
                width -= fpSpread1_Sheet1.Columns[5].Width;
            }

            // Resize the other columns
            if (width > 40)
            {
                // Column 3 takes the remainder rather than width / 2, so an odd width is fully
                // used. At 40 pixels or less both columns keep their current widths.
                fpSpread1_Sheet1.Columns[2].Width = width / 2;
                fpSpread1_Sheet1.Columns[3].Width = width - fpSpread1_Sheet1.Columns[2].Width;
            }
        }

        /// <summary>
        /// Set whether the settings are for transfer mode or for match mode.
        /// </summary>
        /// <param name="enabled"></param>
        private void SetTransferMode(bool enabled)
        {
            // Sets column 5's header and column-wide cell type for the mode. Source rows get
            // per-cell types from SetActionCellTypes, which override this.
            if (enabled)
            {
                fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 5).Text = GuiManager.StringTable.Get("Action");
                // Transfer mode uses the number combo as the column default. Text source rows are
                // switched to cbctText per cell.
                fpSpread1_Sheet1.Columns[5].CellType = cbctNumber;
            }
            else
            {
                fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 5).Text = GuiManager.StringTable.Get("AddUp");
                // Match modes use the add-up checkbox for the whole column.
                fpSpread1_Sheet1.Columns[5].CellType = ckbctAddUp;
            }
        }

        private void SetActionCellTypes(bool transferMode)
        {
            for (int i = 0; i < _SourceColumns.Length; i++)
            {
                // String source columns default to BiggestArea in transfer mode and to an
                // unchecked add-up box otherwise. Every other type defaults to Sum or a checked
                // add-up box.
                if (_SourceColumns[i].Type == ColumnType.String)
                {
                    if (transferMode)
                    {
                        // The value is cleared before the combo type is assigned, then set to the
                        // default label.
                        fpSpread1_Sheet1.Cells[i, 5].Value = null;
                        fpSpread1_Sheet1.Cells[i, 5].CellType = cbctText;
                        fpSpread1_Sheet1.Cells[i, 5].Value = GuiManager.StringTable.Get("BiggestArea");
                    }
                    else
                    {
                        fpSpread1_Sheet1.Cells[i, 5].CellType = ckbctAddUp;
                        fpSpread1_Sheet1.Cells[i, 5].Value = false;
                    }
                }
                else
                {
                    // Covers every non-string type, including DateTime, which therefore gets the
                    // numeric action list.
                    if (transferMode)
                    {
                        fpSpread1_Sheet1.Cells[i, 5].Value = null;
                        fpSpread1_Sheet1.Cells[i, 5].CellType = cbctNumber;
                        fpSpread1_Sheet1.Cells[i, 5].Value = GuiManager.StringTable.Get("Sum");
                    }
                    else
                    {
                        fpSpread1_Sheet1.Cells[i, 5].CellType = ckbctAddUp;
                        fpSpread1_Sheet1.Cells[i, 5].Value = true;
                    }
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the components container that owns the type image list.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnImportSettings));
            FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
            FarPoint.Win.Spread.CellType.CheckBoxCellType checkBoxCellType1 = new FarPoint.Win.Spread.CellType.CheckBoxCellType();
            FarPoint.Win.Spread.CellType.TextCellType textCellType1 = new FarPoint.Win.Spread.CellType.TextCellType();
            FarPoint.Win.Spread.CellType.ComboBoxCellType comboBoxCellType1 = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
            FarPoint.Win.Spread.CellType.CheckBoxCellType checkBoxCellType2 = new FarPoint.Win.Spread.CellType.CheckBoxCellType();
            FarPoint.Win.Spread.CellType.CheckBoxCellType checkBoxCellType3 = new FarPoint.Win.Spread.CellType.CheckBoxCellType();
            this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
            this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ilTypes = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
            this.SuspendLayout();
            // 
            // fpSpread1
            // 
            this.fpSpread1.About = "2.0.7.0";
            resources.ApplyResources(this.fpSpread1, "fpSpread1");
            this.fpSpread1.AutoClipboard = false;
            this.fpSpread1.BackColor = System.Drawing.Color.White;
            this.fpSpread1.CellNoteIndicatorVisible = false;
            this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.EnableCrossSheetReference = false;
            this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Always;
            this.fpSpread1.Name = "fpSpread1";
            this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpread1_Sheet1});
            tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
            tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
            this.fpSpread1.TextTipAppearance = tipAppearance1;
            this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Floating;
            this.fpSpread1.ButtonClicked += new FarPoint.Win.Spread.EditorNotifyEventHandler(this.fpSpread1_ButtonClicked);
            this.fpSpread1.ComboCloseUp += new FarPoint.Win.Spread.EditorNotifyEventHandler(this.fpSpread1_ComboCloseUp);
            this.fpSpread1.ComboSelChange += new FarPoint.Win.Spread.EditorNotifyEventHandler(this.fpSpread1_ComboSelChange);
            // 
            // fpSpread1_Sheet1
            // 
            this.fpSpread1_Sheet1.Reset();
            this.fpSpread1_Sheet1.SheetName = "Sheet1";
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
            this.fpSpread1_Sheet1.ColumnCount = 6;
            this.fpSpread1_Sheet1.RowCount = 0;
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = " Importieren";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = "Typ";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = "Name";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 3).Value = "Zielspalte";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 4).Value = "Vorher leeren";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 5).Value = "Werte addieren";
            checkBoxCellType1.TextAlign = FarPoint.Win.ButtonTextAlign.TextLeftPictRight;
            this.fpSpread1_Sheet1.Columns.Get(0).CellType = checkBoxCellType1;
            this.fpSpread1_Sheet1.Columns.Get(0).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Center;
            this.fpSpread1_Sheet1.Columns.Get(0).Label = " Importieren";
            this.fpSpread1_Sheet1.Columns.Get(0).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
            this.fpSpread1_Sheet1.Columns.Get(0).Width = 25F;
            this.fpSpread1_Sheet1.Columns.Get(1).BackColor = System.Drawing.Color.White;
            this.fpSpread1_Sheet1.Columns.Get(1).ForeColor = System.Drawing.Color.White;
            this.fpSpread1_Sheet1.Columns.Get(1).Label = "Typ";
            this.fpSpread1_Sheet1.Columns.Get(1).Width = 34F;
            this.fpSpread1_Sheet1.Columns.Get(2).CellType = textCellType1;
            this.fpSpread1_Sheet1.Columns.Get(2).Label = "Name";
            this.fpSpread1_Sheet1.Columns.Get(2).Width = 109F;
            comboBoxCellType1.EditorValue = FarPoint.Win.Spread.CellType.EditorValue.ItemData;
            this.fpSpread1_Sheet1.Columns.Get(3).CellType = comboBoxCellType1;
            this.fpSpread1_Sheet1.Columns.Get(3).Label = "Zielspalte";
            this.fpSpread1_Sheet1.Columns.Get(3).Width = 109F;
            checkBoxCellType2.TextAlign = FarPoint.Win.ButtonTextAlign.TextRightPictLeft;
            this.fpSpread1_Sheet1.Columns.Get(4).CellType = checkBoxCellType2;
            this.fpSpread1_Sheet1.Columns.Get(4).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Center;
            this.fpSpread1_Sheet1.Columns.Get(4).Label = "Vorher leeren";
            this.fpSpread1_Sheet1.Columns.Get(4).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
            this.fpSpread1_Sheet1.Columns.Get(4).Width = 97F;
            this.fpSpread1_Sheet1.Columns.Get(5).CellType = checkBoxCellType3;
            this.fpSpread1_Sheet1.Columns.Get(5).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Center;
            this.fpSpread1_Sheet1.Columns.Get(5).Label = "Werte addieren";
            this.fpSpread1_Sheet1.Columns.Get(5).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
            this.fpSpread1_Sheet1.Columns.Get(5).Width = 92F;
            this.fpSpread1_Sheet1.GrayAreaBackColor = System.Drawing.Color.White;
            this.fpSpread1_Sheet1.RowHeader.Columns.Default.Resizable = false;
            this.fpSpread1_Sheet1.RowHeader.Visible = false;
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
            // 
            // checkBox1
            // 
            resources.ApplyResources(this.checkBox1, "checkBox1");
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // ilTypes
            // 
            this.ilTypes.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilTypes.ImageStream")));
            this.ilTypes.TransparentColor = System.Drawing.Color.Transparent;
            this.ilTypes.Images.SetKeyName(0, "import_ganzzahl.png");
            this.ilTypes.Images.SetKeyName(1, "import_dezimalzahl.png");
            this.ilTypes.Images.SetKeyName(2, "import_text.png");
            // 
            // ColumnImportSettings
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.fpSpread1);
            this.Controls.Add(this.label1);
            this.Name = "ColumnImportSettings";
            this.SizeChanged += new System.EventHandler(this.ColumnImportSettings_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
