/*
 * Shows a modal dialog in which the user ticks the columns that go into a report, and returns the
 * ticked columns split by where they come from. Initialize fills the list with the location
 * layer's non-id columns, marked as location-layer items. It then adds the numeric columns of the
 * project's customer and table layers and of the external data layers, leaving out the market-data
 * column, and pre-ticks whatever the two passed lists contain. After the dialog closes, the caller
 * reads GetLocationLayerColumns and GetLinkedColumns, which split the ticked items by that mark.
 * Two event handlers keep the "select all" box and the list in step, and they share
 * _itemCheckHandlerEnabled so that neither one undoes what the other just did.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.TaskLocationRanking
{
    /// <summary>
    /// Items in chkReportColumns are ReportColumnsCheckedListItem objects; the Get methods cast
    /// every ticked item to that type.
    /// </summary>
    internal class frmReportColumns : DefaultModalFormBase
    {
        #region --- Member --------------------------------------------------------------------
        private System.ComponentModel.IContainer components;
        private Panel panel4;
        private GroupBox grbSeparator;
        private Button btnCancel;
        private Button btnOK;
        private Label label1;
        private CheckedListBox chkReportColumns;
        private CheckBox chkSelectAll;

        /// <summary>
        /// Über diese Variable wird bei dem CheckStateChanged-Ereignis der Check-Box
        /// ChkSelectAll entschieden werden, ob auch das ItemCheck-Ereignis der 
        /// Check-Box chkColumns behandelt werden soll.
        /// </summary>
        private bool _itemCheckHandlerEnabled = true;
        #endregion

        #region --- Constructors --------------------------------------------------------------
        public frmReportColumns()
            : base()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it sets texts on buttons that only exist once
            // the designer code has created them; these texts replace the ones loaded from
            // resources.
            this.initDialog();

            // Handlers are attached only after all controls exist. From here on, the
            // SetItemChecked calls in Initialize also raise ItemCheck and so pass through
            // Handle_chkReportColumns_ItemCheck.
            btnOK.Click += new EventHandler(this.Handle_btnOK_Click);
            btnCancel.Click += new EventHandler(this.Handle_btnCancel_Click);
            chkReportColumns.ItemCheck += new ItemCheckEventHandler(this.Handle_chkReportColumns_ItemCheck);
            chkSelectAll.CheckStateChanged += new EventHandler(this.Handle_chkSelectAll_CheckStateChanged);
        }
        #endregion

        #region --- Private Methoden ----------------------------------------------------------
        private void initDialog()
        {
            this.ShowInTaskbar = false;

            // HelpTopic setzen
            this.HelpTopic = "Standortpotenziale_ermitteln.htm";

            // Texte laden
            btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
        }

        /// <summary>
        /// Überprüft die Status-Werte der Check-Boxen und passt ggf.
        /// die CheckBox ChkSelectAll entsprechend an. Ist keine der Check-Boxen
        /// angekreuzt, wird ChkSelectAll ebenfalls nicht angekreuzt. Sind dagegen
        /// alle Check-Boxen angekreuzt, wird auch ChkSelectAll angekreuzt. Sind
        /// einige Check-Boxen angekreuzt, nicht dagegen alle, erscheint ChkSelectAll
        /// im unbestimmten Zustand.
        /// </summary>
        private void updateSelectAllCheckBox()
        {
            // Setting CheckState to Checked or Unchecked raises CheckStateChanged, which
            // re-applies that state to every item; the items already have that state here, so
            // nothing visibly changes. Indeterminate makes that handler return at once.
            if (chkReportColumns.CheckedItems.Count == 0)
            {
                chkSelectAll.CheckState = CheckState.Unchecked;
            }
            else if (chkReportColumns.CheckedItems.Count == chkReportColumns.Items.Count)
            {
                chkSelectAll.CheckState = CheckState.Checked;
            }
            else
            {
                chkSelectAll.CheckState = CheckState.Indeterminate;
            }
        }
        #endregion

        #region --- Initialize ----------------------------------------------------------------
        /// <summary>
        /// selectedLocationLayerColumns pre-ticks the location-layer items and selectedColumns
        /// pre-ticks all other items, both through List.Contains and therefore through
        /// Column.Equals. Calling this again rebuilds the list from scratch.
        /// </summary>
        public void Initialize(List<Column> selectedColumns,
            Column marketDataColumn,
            Layer locationLayer,
            List<Column> selectedLocationLayerColumns)
        {
            this.chkReportColumns.Items.Clear();

            // Ziel-Layer Spalten
            for (int i = 0; i < locationLayer.Columns.Count; ++i)
            {
                // Zeilen-Id-Spalten ignorieren
                if (!locationLayer.Columns[i].IsIdColumn)
                {
                    // Location-layer columns are added whether numeric or not; only id columns are
                    // skipped, and the true flag routes them to GetLocationLayerColumns.
                    int ix = this.chkReportColumns.Items.Add(new ReportColumnsCheckedListItem(locationLayer.Columns[i], true));
                    this.chkReportColumns.SetItemChecked(ix, selectedLocationLayerColumns.Contains(locationLayer.Columns[i]));
                }
            }


            // Externe-Daten-Spalten des aktuellen Projektes
            foreach (Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
            {
                if (layer.Type == LayerType.CustomerLayer || layer.Type == LayerType.TableLayer)
                {
                    // The location layer is skipped here because its columns were already added
                    // above with the location-layer flag.
                    if (layer.HasNumericColumns && !layer.Equals(locationLayer))
                    {
                        for (int i = 0; i < layer.Columns.Count; ++i)
                        {
                            // The market-data column is left out. Only numeric columns are offered
                            // from other layers, so a layer with three text columns and two
                            // numeric ones adds two items.
                            if (layer.Columns[i].IsNumeric && !layer.Columns[i].Equals(marketDataColumn))
                            {
                                int ix = this.chkReportColumns.Items.Add(
                                    new ReportColumnsCheckedListItem(layer.Columns[i], false));
                                this.chkReportColumns.SetItemChecked(ix, selectedColumns.Contains(layer.Columns[i]));
                            }
                        }
                    }
                }
            }


            // Externe-Daten-Spalten des globalen Verzeichnisses
            Layer[] externalLayers = 
                GuiComponentAccessor.Instance.RegioApplication.GetExternalDataLayers(
                LayerType.CustomerLayer, 
                LayerType.TableLayer);
            // Unlike the project loop, this loop does not compare layers against locationLayer; it
            // filters only on numeric columns and the market-data column.
            foreach (Layer layer in externalLayers)
            {
                if (layer.HasNumericColumns)
                {
                    for (int i = 0; i < layer.Columns.Count; ++i)
                    {
                        if (layer.Columns[i].IsNumeric && !layer.Columns[i].Equals(marketDataColumn))
                        {
                            int ix = this.chkReportColumns.Items.Add(
                                new ReportColumnsCheckedListItem(layer.Columns[i], false));
                            this.chkReportColumns.SetItemChecked(ix, selectedColumns.Contains(layer.Columns[i]));
                        }
                    }
                }
            }

            // While the list is being filled, each ItemCheck compares against the items added so
            // far, so chkSelectAll can end up wrong. For example, a ticked first item sets it to
            // Checked even if unticked items follow. This call recomputes the state from the final
            // counts.
            this.updateSelectAllCheckBox();
        }
        #endregion

        #region --- GetLinkedColumns, GetLocationLayerColumns ---------------------------------
        /// <summary>
        /// Returns the ticked items without the location-layer flag, in list order; an empty list
        /// if none are ticked.
        /// </summary>
        public List<Column> GetLinkedColumns()
        {
            List<Column> coll = new List<Column>();
            foreach (ReportColumnsCheckedListItem item in this.chkReportColumns.CheckedItems)
            {
                if (!item.IsLocationLayerColumn)
                {
                    coll.Add(item.Column);
                }
            }
            return coll;
        }

        /// <summary>
        /// The counterpart of GetLinkedColumns: returns only the ticked items that carry the
        /// location-layer flag.
        /// </summary>
        public List<Column> GetLocationLayerColumns()
        {
            List<Column> coll = new List<Column>();
            foreach (ReportColumnsCheckedListItem item in this.chkReportColumns.CheckedItems)
            {
                if (item.IsLocationLayerColumn)
                {
                    coll.Add(item.Column);
                }
            }
            return coll;
        }
        #endregion

        #region --- Eventhandler --------------------------------------------------------------
        /// <summary>
        /// Check-Box ChkSelectAll wurde angehakt.
        /// </summary>
        private void Handle_chkSelectAll_CheckStateChanged(object sender, EventArgs e)
        {
            // Indeterminate only reflects a partial selection set from code, so in that state the
            // items are left exactly as they are.
            bool check = false;            
            if (this.chkSelectAll.CheckState == CheckState.Checked)
            {
                check = true;
            }
            else if (this.chkSelectAll.CheckState == CheckState.Unchecked)
            {
                check = false;
            }
            else
                return;
                
            // Entscheidet, ob auch das chkReportColumns.ItemCheck-Ereignis 
            // verarbeitet wird
            _itemCheckHandlerEnabled = false;

            // In der Schleife nach unten: Alle Spalten der Check-Box chkReportColumns auf den 
            // Status von true bzw. false bringen
            for (int i = 0; i < this.chkReportColumns.Items.Count; ++i)
            {
                // The flag is cleared so that each item's ItemCheck does not write back to
                // chkSelectAll mid-loop. For example, with 3 unticked items, ticking "select all"
                // would otherwise reach 0+1 != 3 on the first item, switch the box to
                // Indeterminate and cut the bulk change short.
                this.chkReportColumns.SetItemChecked(i, check);                
            }

            // Re-enabled only after the loop, so that single clicks on items update chkSelectAll
            // again.
            _itemCheckHandlerEnabled = true;
        }
        
        /// <summary>
        /// Check-Box chkReportColumns wurde geklickt.
        /// </summary>
        private void Handle_chkReportColumns_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Wenn kein CheckStateChanged()-Ereignis vorliegt
            if (this._itemCheckHandlerEnabled)
            {
                // Neuer Status ist "Checked"
                if (e.NewValue == CheckState.Checked)
                {
                    // ItemCheck wird vor der Statusänderung ausgelöst, daher CheckedItems.Count + 1
                    if (chkReportColumns.CheckedItems.Count + 1 == chkReportColumns.Items.Count)
                    {
                        // CheckedItems still excludes the item being ticked. With 5 items of which
                        // 4 are ticked, 4+1 == 5 means the list is now full.
                        this.chkSelectAll.CheckState = CheckState.Checked;
                    }
                    else
                    {
                        // Indeterminate makes Handle_chkSelectAll_CheckStateChanged return early,
                        // so the other items keep their state.
                        this.chkSelectAll.CheckState = CheckState.Indeterminate;
                    }

                }

                // Neuer Status ist "Unchecked"
                else if (e.NewValue == CheckState.Unchecked)
                {
                    // letzter Check-Haken in chkReportColumns wurde gelöscht, d.h.
                    // alle Check-Haken sind weg
                    if (this.chkReportColumns.CheckedItems.Count == 1)
                    {
                        // The count still includes the item being unticked, so a count of 1 means
                        // the list becomes empty; for example, 1 ticked item becomes 0.
                        this.chkSelectAll.CheckState = CheckState.Unchecked;
                    }
                    else
                    {
                        this.chkSelectAll.CheckState = CheckState.Indeterminate;
                    }
                }
            }
        }

        /// <summary>
        /// OK-Button wurde geklickt.
        /// </summary>
        private void Handle_btnOK_Click(object sender, EventArgs e)
        {
            // Assigning DialogResult on a modally shown form closes it, and the caller then reads
            // the Get methods.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Cancel-Button wurde geklickt.
        /// </summary>
        private void Handle_btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
        #endregion

        #region --- IDisposable Member --------------------------------------------------------
        /// <summary>
        /// components is never assigned in InitializeComponent, so the null check is what keeps
        /// this from throwing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region --- Designer generated Code ---------------------------------------------------
        /// <summary>
        /// Layout, positions and texts come from the form's resources; the OK and Cancel texts are
        /// overwritten afterwards by initDialog.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmReportColumns));
            this.panel4 = new System.Windows.Forms.Panel();
            this.grbSeparator = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.chkReportColumns = new System.Windows.Forms.CheckedListBox();
            this.chkSelectAll = new System.Windows.Forms.CheckBox();
            this.panel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel4
            // 
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Controls.Add(this.grbSeparator);
            this.panel4.Controls.Add(this.btnCancel);
            this.panel4.Controls.Add(this.btnOK);
            this.panel4.Name = "panel4";
            // 
            // grbSeparator
            // 
            resources.ApplyResources(this.grbSeparator, "grbSeparator");
            this.grbSeparator.Name = "grbSeparator";
            this.grbSeparator.TabStop = false;
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // chkReportColumns
            // 
            resources.ApplyResources(this.chkReportColumns, "chkReportColumns");
            this.chkReportColumns.CheckOnClick = true;
            this.chkReportColumns.FormattingEnabled = true;
            this.chkReportColumns.Name = "chkReportColumns";
            // 
            // chkSelectAll
            // 
            resources.ApplyResources(this.chkSelectAll, "chkSelectAll");
            this.chkSelectAll.Name = "chkSelectAll";
            this.chkSelectAll.UseVisualStyleBackColor = true;
            // 
            // frmReportColumns
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chkSelectAll);
            this.Controls.Add(this.chkReportColumns);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel4);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.Name = "frmReportColumns";
            this.panel4.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }



    /// <summary>
    /// Pairs a column with the flag that says whether it came from the location layer, since a
    /// Column alone does not tell the two lists in the dialog apart.
    /// </summary>
    internal class ReportColumnsCheckedListItem
    {
        private Column _column;
        private bool _isLocationLayerColumn;

        public ReportColumnsCheckedListItem(Column column, bool isLocationLayerColumn)
        {
            _column = column;
            _isLocationLayerColumn = isLocationLayerColumn;
        }

        public Column Column
        {
            get { return _column; }
        }

        public bool IsLocationLayerColumn
        {
            get { return _isLocationLayerColumn; }
        }

        public override string ToString()
        {
            // CheckedListBox shows items by their ToString, so a column "Umsatz" on layer "Kunden"
            // appears as "Umsatz [Kunden]", which tells apart same-named columns from different
            // layers.
            return _column.Name + " [" + _column.Layer.Name + "]";
        }
    }
}
