/*
 * Lets the user pick one table from the wizard's data handler, shows a preview of it in a
 * read-only grid, and stores the choice in that handler when the step is left. The wizard is cast
 * to DataHandlerWizard, and its DataHandler is the state shared with the other steps. Showing the
 * step fills the list and selects an entry, and that selection change loads the preview.
 * Validation then sets the following step from the transfer mode and saves the table name and its
 * columns. Tooltips show the full text of the list item under the mouse.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;

using SymeLor.GeoMarketing.Api;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Model;
using FarPoint.Win.Spread.CellType;



namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>Wizard step where the table or spreadsheet to import is chosen.</summary>
    internal class ChooseTable : BaseInteriorStep
    {
        public ChooseTable()
        {
            // InitStrings must run after InitializeComponent, because the designer code assigns
            // fixed German texts to StepTitle and StepDescription, which would otherwise overwrite
            // the localized ones.
            InitializeComponent();
            InitStrings();
        }

        #region Strings

        /// <summary>Sets localized texts.</summary>
        private void InitStrings()
        {
            StepTitle = GuiManager.StringTable.Get("ChooseTableStepTitle");
            StepDescription =
                GuiManager.StringTable.Get("ChooseTableStepDescription");
        }

        #endregion

        #region Dispose

        /// <summary>Cleans up all used resources.</summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer Code

        /// <summary>
        /// Initializes form elements
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseTable));
            FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
            this.lbTables = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
            this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // lbTables
            // 
            resources.ApplyResources(this.lbTables, "lbTables");
            this.lbTables.Name = "lbTables";
            this.lbTables.SelectedIndexChanged += new System.EventHandler(this.lbTables_SelectedIndexChanged);
            this.lbTables.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnAnyListBoxMouseMove);
            this.lbTables.MouseLeave += new System.EventHandler(this.OnAnyListboxMouseLeave);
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
            // fpSpread1
            // 
            this.fpSpread1.About = "2.0.7.0";
            this.fpSpread1.AccessibleDescription = GuiStrings.CategoryControlCategoryFormat;
            this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
            resources.ApplyResources(this.fpSpread1, "fpSpread1");
            this.fpSpread1.Name = "fpSpread1";
            this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpread1_Sheet1});
            tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
            tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
            this.fpSpread1.TextTipAppearance = tipAppearance1;
            this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Floating;
            this.fpSpread1.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
            // 
            // fpSpread1_Sheet1
            // 
            this.fpSpread1_Sheet1.Reset();
            this.fpSpread1_Sheet1.SheetName = "Sheet1";
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
            // 
            // Formular des Sheets
            // 
            this.fpSpread1_Sheet1.RowHeader.ColumnCount = 0;
            this.fpSpread1_Sheet1.AllowNoteEdit = false;
            this.fpSpread1_Sheet1.RestrictColumns = true;
            this.fpSpread1_Sheet1.RestrictRows = true;
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
            // 
            // ChooseTable
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lbTables);
            this.Controls.Add(this.fpSpread1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Name = "ChooseTable";
            this.NextStep = "MatchColumns";
            this.PreviousStep = "SelectDataSource";
            this.StepDescription = "Wählen Sie eines der angezeigten Tabellenblätter. Die Vorschau zeigt die ersten" +
    " zehn Zeilen Ihrer Import-Tabelle.";
            this.StepTitle = "Welches Tabellenblatt soll verwendet werden?";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ChooseTable_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ChooseTable_ValidateStep);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.fpSpread1, 0);
            this.Controls.SetChildIndex(this.lbTables, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion Designer-Funktionen

        #region Private Funktionen

        /// <summary>Checks whether the current step has any errors and, if so, cancels step validation so proceeding to the next step is not possible. This is used for interior steps only.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A CancelEventArgs that contains the event data.</param>
        private void ChooseTable_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every failure cancels the step so the wizard stays here: an OleDbException gets a
            // "table not accessible" message and anything else goes to the generic handler.
            try
            {
                // The following step is chosen again on each validation, so a change of transfer
                // mode takes effect: Geocode goes to ConfigurateGeocode and every other mode goes
                // to MatchColumns.
                if(((DataHandlerWizard)(Wizard)).DataHandler.TransferMode == DataTransferMode.Geocode)
                {
                    if(NextStep != "ConfigurateGeocode")
                    {
                        NextStep = "ConfigurateGeocode";
                    }
                }
                else
                {
                    if(NextStep != "MatchColumns")
                    {
                        NextStep = "MatchColumns";
                    }
                }

                // Damit wir wieder zurueckkoennen muss der vorherige Schritt definiert werden.
                Wizard.GetStep(NextStep).PreviousStep = "ChooseTable";

                // Reads the selected table's columns fresh from the source, so they can be
                // compared with the columns stored on the handler; an OleDbException thrown while
                // opening the table is caught below.
                SourceColumnWrapper[] srcCols = ((DataHandlerWizard)(Wizard)).DataHandler.GetSourceColumns((string)lbTables.SelectedItem);

                #region Abfrage, ob Importdaten aus dem selben Tabellenblatt einer Excel-Tabelle kommen

                // With nothing selected the step is cancelled, because the later steps need a
                // table.
                if(lbTables.SelectedItem != null)
                {
                    // A different table than the stored one replaces both the table name and its
                    // columns outright.
                    if(((DataHandlerWizard)(Wizard)).DataHandler.SelectedTable != (string)lbTables.SelectedItem)
                    {
                        ((DataHandlerWizard)(Wizard)).DataHandler.SelectedTable = (string)lbTables.SelectedItem;
                        ((DataHandlerWizard)(Wizard)).DataHandler.SourceColumns = srcCols;
                    }
                    else
                    {
                        // For the same table with a different column count, the columns are
                        // replaced. The early return also skips the loop below, which indexes
                        // srcCols by the stored length and would run past its end if it were
                        // shorter.
                        if(((DataHandlerWizard)(Wizard)).DataHandler.SourceColumns.Length != srcCols.Length)
                        {
                            ((DataHandlerWizard)(Wizard)).DataHandler.SelectedTable = (string)lbTables.SelectedItem;
                            ((DataHandlerWizard)(Wizard)).DataHandler.SourceColumns = srcCols;
                            return;
                        }
                        // For equal counts, columns are compared position by position on name,
                        // index and type. Example: stored A(0,text), B(1,num) against fresh
                        // A(0,text), C(1,num) differ in name at i = 1, so columnsChanged becomes
                        // true.
                        bool columnsChanged = false;

                        for(int i = 0; i < ((DataHandlerWizard)(Wizard)).DataHandler.SourceColumns.Length; i++)
                        {
                            columnsChanged |= ((DataHandlerWizard)(Wizard)).DataHandler.SourceColumns[i].SourceColumnName != srcCols[i].SourceColumnName;
                            columnsChanged |= ((DataHandlerWizard)(Wizard)).DataHandler.SourceColumns[i].SourceColumnIndex != srcCols[i].SourceColumnIndex;
                            columnsChanged |= ((DataHandlerWizard)(Wizard)).DataHandler.SourceColumns[i].ColumnType != srcCols[i].ColumnType;
                        }
                        
                        // If nothing differs, the stored SourceColumns array is kept as it is, and
                        // only a real change replaces it.
                        if(columnsChanged)
                        {
                            ((DataHandlerWizard)(Wizard)).DataHandler.SelectedTable = (string)lbTables.SelectedItem;
                            ((DataHandlerWizard)(Wizard)).DataHandler.SourceColumns = srcCols;
                        }
                    }
                }
                else
                {
                    e.Cancel = true;
                }

                #endregion
            }
            catch(OleDbException)
            {
                e.Cancel = true;
                GuiMessages.ShowMessage(GuiManager.StringTable.Get("ImportTableNotAccessable"));
            }
            catch(Exception ex)
            {
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>The selected table has been changed.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An EventArgs that contains no event data.</param>
        private void lbTables_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any exception is reported but not rethrown, so a table that cannot be read leaves
            // the grid with whatever it showed before.
            try
            {
                // A null selection does nothing at all, and the grid is not cleared. The preview
                // is taken from the returned DataSet by the table name equal to the selected item.
                if(lbTables.SelectedItem != null)
                {
                    // GetPreviewData funktioniert fuer beide Modi
                    DataTable preview = (((DataHandlerWizard)(Wizard)).DataHandler.GetPreviewData
                        ((string)lbTables.SelectedItem)).Tables[(string)lbTables.SelectedItem];

                    // Binding creates the sheet's columns from the DataTable, and the loop below
                    // relies on sheet column i matching preview.Columns[i].
                    fpSpread1_Sheet1.DataSource = preview;

                    #region Festlegen der Spaltenausrichtungen und Spaltendatentyp

                    for(int i = 0; i < preview.Columns.Count; i++)
                    {
                        Type colType = preview.Columns[i].DataType;
                        // Decimal and double columns get RgLargeNumericCellType(true) and are
                        // right-aligned.
                        if((colType == typeof(decimal)) ||
                            (colType == typeof(double)))
                        {
                            fpSpread1_Sheet1.Columns[i].CellType = new RgLargeNumericCellType(true);
                            fpSpread1_Sheet1.Columns[i].HorizontalAlignment = CellHorizontalAlignment.Right;
                            fpSpread1_Sheet1.Columns[i].VerticalAlignment = CellVerticalAlignment.Center;
                        }
                        else if((colType == typeof(short)) ||
                            (colType == typeof(int)) ||
                            (colType == typeof(long)) ||
                            (colType == typeof(sbyte)) ||
                            (colType == typeof(float)) ||
                            (colType == typeof(ushort)) ||
                            (colType == typeof(uint)) ||
                            (colType == typeof(ulong)))
                        {
                            // The listed integer types and float get
                            // RgLargeNumericCellType(false), also right-aligned.
                            fpSpread1_Sheet1.Columns[i].CellType = new RgLargeNumericCellType(false);
                            fpSpread1_Sheet1.Columns[i].HorizontalAlignment = CellHorizontalAlignment.Right;
                            fpSpread1_Sheet1.Columns[i].VerticalAlignment = CellVerticalAlignment.Center;
                        }
                        else
                        {
                            // All other types, such as strings and dates, keep the default cell
                            // type and are left-aligned.
                            fpSpread1_Sheet1.Columns[i].HorizontalAlignment = CellHorizontalAlignment.Left;
                            fpSpread1_Sheet1.Columns[i].VerticalAlignment = CellVerticalAlignment.Center;
                        }
                    }

                    #endregion

                    // Rows.Add(0, 1) inserts one empty row at index 0, so an empty table still
                    // shows a row under its headers.
                    if(fpSpread1_Sheet1.RowCount == 0)
                    {
                        fpSpread1_Sheet1.Rows.Add(0, 1);
                    }

                    // Locking every column makes the preview read-only. Each width is the
                    // preferred width plus 0.2, so the content fits.
                    foreach(FarPoint.Win.Spread.Column col in fpSpread1_Sheet1.Columns)
                    {
                        col.Locked = true;
                        col.Width = col.GetPreferredWidth() + .2f;
                    }
                }
            }
            catch(OleDbException)
            {
                // OleDb and Odbc failures both show the same message, covering either kind of
                // source.
                GuiMessages.ShowMessage(GuiManager.StringTable.Get("ImportTableNotAccessable"));
            }
            catch(OdbcException)
            {
                GuiMessages.ShowMessage(GuiManager.StringTable.Get("ImportTableNotAccessable"));
            }
            catch(Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>Lists the available tables or spreadsheets.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A ShowStepArgs that contains the event data.</param>
        private void ChooseTable_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                // The list is rebuilt each time the step is shown, because an earlier step may
                // have changed the data source and therefore the available tables.
                lbTables.Items.Clear();

                // The stored table is selected again by exact string match. Setting SelectedIndex
                // raises SelectedIndexChanged, which loads the preview.
                lbTables.Items.AddRange(((DataHandlerWizard)(Wizard)).DataHandler.Tables);
                for(int i = 0; i < lbTables.Items.Count; i++)
                {
                    if((string)lbTables.Items[i] == ((DataHandlerWizard)(Wizard)).DataHandler.SelectedTable)
                    {
                        lbTables.SelectedIndex = i;
                        break;
                    }
                }

                // If there is no match, the first table is selected. An empty list leaves nothing
                // selected, and ValidateStep will then cancel.
                if(lbTables.SelectedItem == null && lbTables.Items.Count > 0)
                {
                    lbTables.SelectedIndex = 0;
                }
            }
            catch(Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        #region Funktionen der ToolTips fuer die Listboxes

        /// <summary>The mouse has been moved over one of the list boxes.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A MouseEventArgs that contains the event data.</param>
        private void OnAnyListBoxMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The empty string is used when the mouse is not over an item; IndexFromPoint returns
            // -1 there, which the range check rejects.
            string item = "";

            if(sender is System.Windows.Forms.ListBox)
            {
                int index = ((System.Windows.Forms.ListBox)sender).IndexFromPoint(e.Location);
                if((index >= 0) && (index < ((System.Windows.Forms.ListBox)sender).Items.Count))
                {
                    item = ((System.Windows.Forms.ListBox)sender).Items[index].ToString();
                }
            }
            else if(sender is System.Windows.Forms.CheckedListBox)
            {
                int index = ((System.Windows.Forms.CheckedListBox)sender).IndexFromPoint(e.Location);
                if((index >= 0) && (index < ((System.Windows.Forms.CheckedListBox)sender).Items.Count))
                {
                    item = ((System.Windows.Forms.CheckedListBox)sender).Items[index].ToString();
                }
            }

            // The tooltip is only reassigned when the item under the mouse changes, not on every
            // mouse move over the same item.
            if(this.toolTip1.GetToolTip((System.Windows.Forms.Control)sender) != item)
            {
                this.toolTip1.SetToolTip((System.Windows.Forms.Control)sender, item);
            }
        }

        /// <summary>The mouse has left one of the list boxes.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An EventArgs that contains no event data.</param>
        private void OnAnyListboxMouseLeave(object sender, System.EventArgs e)
        {
            // Leaving the list clears the tooltip, so a stale item text is not shown when the
            // mouse comes back.
            if(this.toolTip1.GetToolTip((System.Windows.Forms.Control)sender) != "")
            {
                this.toolTip1.SetToolTip((System.Windows.Forms.Control)sender, "");
            }
        }

        #endregion

        #endregion Private Funktionen

        #region Private Membervariablen

        /// <summary>
        /// Holds the table names from DataHandler.Tables. ValidateStep and the preview both use the
        /// selected name as a string.
        /// </summary>
        private System.Windows.Forms.ListBox lbTables;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ToolTip toolTip1;
        private FarPoint.Win.Spread.FpSpread fpSpread1;
        /// <summary>
        /// The grid's only sheet, which is bound to the preview table of the current selection.
        /// </summary>
        private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;


        /// <summary>
        /// Owns toolTip1 and is released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        #endregion Private Membervariablen
    }
}
