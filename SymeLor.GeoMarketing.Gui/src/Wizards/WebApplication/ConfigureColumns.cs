/*
 * A wizard step that picks which Region and Target layers of the activated map become clickable.
 * For each picked layer it also records which of its columns are shown for all or only for the
 * group, and which column groups the data. Selecting a layer in the checked list loads its columns
 * into the grid and the group combo box. Every later edit there is written back by SaveSettings
 * into a dictionary keyed by map layer key, which the ClickableMapLayers property exposes and
 * reloads. The _Initializing flag makes saving and the list handlers stand down while controls are
 * filled from code, so half-built grid state is never stored. The layer list itself is filled
 * lazily, on first show or on the first assignment of ClickableMapLayers.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Wizard;

#endregion

namespace SymeLor.GeoMarketing.Gui.Wizards.WebApplication
{
    using Column = SymeLor.GeoMarketing.Api.Column;
    internal partial class ConfigureColumns : BaseInteriorStep
    {
        #region Fields (3)

        /// <summary>
        /// Set while controls are being filled from code; SaveSettings, SetAllCheckBoxValue and
        /// both list handlers return early while it is true.
        /// </summary>
        private bool _Initializing;
        /// <summary>
        /// Settings per clickable layer, keyed by MapLayer.Key; only checked layers get an entry,
        /// added by SaveSettings or the setter below and removed when a layer is unchecked.
        /// </summary>
        private Dictionary<string, RgSvgLayer> _ClickableMapLayers = new Dictionary<string, RgSvgLayer>();

        #endregion Fields

        #region Properties (1)

        /// <summary>
        /// Reads or writes the currently set columns.
        /// </summary>
        public RgSvgLayer[] ClickableMapLayers
        {
            // Returns a new array copied from the dictionary values, in the dictionary's
            // enumeration order; an empty dictionary gives an empty array.
            get
            {
                RgSvgLayer[] result = new RgSvgLayer[_ClickableMapLayers.Values.Count];

                _ClickableMapLayers.Values.CopyTo(result, 0);

                return result;
            }
            set
            {
                // Raising the flag makes the ItemCheck handler ignore the SetItemChecked calls
                // below, so unchecking removes no entries and checking queues no reload.
                _Initializing = true;

                try
                {
                    _ClickableMapLayers.Clear();

                    // Lets the property be assigned before the step is first shown: the layer list
                    // is loaded from the activated map first so the keys in value can be matched.
                    if (clbMapLayers.Items.Count == 0)
                    {
                        ConfigureColumns_ShowStep(this, null);
                    }

                    // Every layer starts unchecked; only layers named in value are checked again.
                    for (int index = 0; index < clbMapLayers.Items.Count; index++)
                    {
                        clbMapLayers.SetItemChecked(index, false);
                    }

                    // Entries whose MapLayerKey matches no listed layer are dropped; a second
                    // entry with an already added key makes Dictionary.Add throw, after the
                    // finally block has cleared the flag.
                    for (int index = 0; index < value.Length; index++)
                    {
                        string mapLayerKey = value[index].MapLayerKey;

                        for (int jindex = 0; jindex < clbMapLayers.Items.Count; jindex++)
                        {
                            MapLayer mapLayer = (MapLayer)clbMapLayers.Items[jindex];

                            if (mapLayer.Key == mapLayerKey)
                            {
                                // Sicherstellt, daß Spalten verwendet werden, die es in der
                                // Karte auch gibt.

                                List<string> filteredKeys = new List<string>();

                                // Keeps only column keys that still exist in the layer, changing
                                // the incoming objects in place; for example FilteredColumnKeys
                                // {A, X} on a layer without column X becomes {A}.
                                foreach (string columnKey in value[index].FilteredColumnKeys)
                                {
                                    if (mapLayer.Layer.Columns.Exist(columnKey))
                                    {
                                        filteredKeys.Add(columnKey);
                                    }
                                }

                                value[index].FilteredColumnKeys = filteredKeys.ToArray();
                                filteredKeys.Clear();

                                foreach (string columnKey in value[index].UnfilteredColumnKeys)
                                {
                                    if (mapLayer.Layer.Columns.Exist(columnKey))
                                    {
                                        filteredKeys.Add(columnKey);
                                    }
                                }

                                value[index].UnfilteredColumnKeys = filteredKeys.ToArray();

                                // A group column missing from the layer is replaced by the same
                                // no-grouping value that SaveSettings writes when the placeholder
                                // is selected.
                                if (!mapLayer.Layer.Columns.Exist(value[index].FilterColumnKey))
                                {
                                    value[index].FilterColumnKey = "-2147483648";
                                }

                                _ClickableMapLayers.Add(mapLayerKey, value[index]);
                                clbMapLayers.SetItemChecked(jindex, true);
                                break;
                            }
                        }
                    }
                }
                finally
                {
                    _Initializing = false;
                }

                // Runs after the flag is cleared so the grid and group box show the selected
                // layer's restored settings; that handler then stores them back through
                // SaveSettings.
                Handle_clbMapLayers_SelectedIndexChanged(this, EventArgs.Empty);
            }
        }

        #endregion Properties

        #region Constructors (1)

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigureColumns()
        {
            InitializeComponent();

            // Drops the designer's sample row and any list items; rows are created per column only
            // once a layer is selected.
            fpsColumnsSheet.Rows.Count = 0;
            clbMapLayers.Items.Clear();

            clbMapLayers.SelectedIndexChanged += new EventHandler(Handle_clbMapLayers_SelectedIndexChanged);
            clbMapLayers.ItemCheck += new ItemCheckEventHandler(Handle_clbMapLayers_ItemCheck);
            fpsColumns.ButtonClicked += new EditorNotifyEventHandler(Handle_fpsColumns_ButtonClicked);

            InitializeStrings();
        }

        #endregion Constructors

        #region Methods (15)

        // Private Methods (11) 

        private void InitializeStrings()
        {
            StepTitle = GuiManager.StringTable.Get("WebApplication_ConfigureColumns_StepTitle");
            StepDescription = GuiManager.StringTable.Get("WebApplication_ConfigureColumns_StepDescription");
            fpsColumns.Sheets[0].Columns[1].Label = GuiManager.StringTable.Get("WebApplication_ConfigureColumns_TitleColumn");
            fpsColumns.Sheets[0].Columns[2].Label = GuiManager.StringTable.Get("WebApplication_ConfigureColumns_TitleDataVisible");

            ComboBoxCellType ct = fpsColumns.Sheets[0].Columns[2].CellType as ComboBoxCellType;

            // Item order matters: the designer makes the cell value the item index, so 0 means
            // visible for all and 1 for the group, which SaveSettings and the reload both rely on.
            ct.Items = new string[]
                {
                    GuiManager.StringTable.Get("WebApplication_ConfigureColumns_ItemForAll"),
                    GuiManager.StringTable.Get("WebApplication_ConfigureColumns_ItemForGroup")
                };

            fpsColumns.Sheets[0].Columns[2].CellType = ct;
        }

        private void ConfigureColumns_ShowStep(object sender, ShowStepEventArgs e)
        {
            // Loads the layers only once, so showing the step again keeps the checks and the
            // selection.
            if (clbMapLayers.Items.Count == 0)
            {
                Map map = GuiComponentAccessor.Instance.ActivatedMap;
                System.Collections.ObjectModel.Collection<MapElement> mapElements = map.ElementRoot.GetAllChildElements(false);

                foreach (MapElement mapElement in mapElements)
                {
                    if (mapElement is MapLayer)
                    {
                        // Only region and target layers are offered; other map elements and layer
                        // types are skipped.
                        if (((MapLayer)mapElement).Layer.Type == LayerType.Region ||
                            ((MapLayer)mapElement).Layer.Type == LayerType.Target)
                        {
                            clbMapLayers.Items.Add((MapLayer)mapElement);
                        }
                    }
                }

                if (clbMapLayers.Items.Count > 0)
                {
                    // Selecting the first layer raises SelectedIndexChanged, which fills the grid
                    // for it.
                    clbMapLayers.SelectedIndex = 0;
                }
            }
        }

        private void Handle_clbMapLayers_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Blocks re-entry: setting the combo box selection below raises its own handler, and
            // the flag also keeps SaveSettings from storing the grid while it is rebuilt.
            if (_Initializing)
            {
                return;
            }

            _Initializing = true;

            if (clbMapLayers.SelectedItem != null)
            {
                // One grid row per layer column, so row i shows columns[i]; the group combo box
                // lists the same columns after a leading string placeholder meaning no grouping.
                fpsColumnsSheet.Rows.Count = ((MapLayer)clbMapLayers.SelectedItem).Layer.Columns.Count;
                cbGroupColumn.Items.Clear();
                cbGroupColumn.Items.Add(GuiManager.StringTable.Get("NoGroupColumn"));
                fpsColumns.SuspendLayout();
                fpsColumns.StartCellEditing(e, false);

                Column[] columns = ((MapLayer)clbMapLayers.SelectedItem).Layer.Columns.ToArray();

                // Each row defaults to unchecked and visible for all before any stored settings
                // are applied.
                for (int index = 0; index < fpsColumnsSheet.Rows.Count; index++)
                {
                    fpsColumnsSheet.Cells[index, 0].Value = false;
                    fpsColumnsSheet.Cells[index, 1].Value = columns[index];
                    fpsColumnsSheet.Cells[index, 2].Value = 0;
                    cbGroupColumn.Items.Add(columns[index]);
                }

                fpsColumns.StopCellEditing();
                fpsColumns.ResumeLayout();

                if (cbGroupColumn.Items.Count > 0)
                {
                    cbGroupColumn.SelectedIndex = 0;
                }

                // Menoptions wieder aufbauen

                if (_ClickableMapLayers.ContainsKey(((MapLayer)clbMapLayers.SelectedItem).Key))
                {
                    RgSvgLayer layer = (RgSvgLayer)_ClickableMapLayers[((MapLayer)clbMapLayers.SelectedItem).Key];

                    // Rows are found through the column's Index, which is expected to equal its
                    // position in the array used to fill them. Unfiltered keys become checked with
                    // value 0 and filtered ones checked with value 1; a key in both lists ends at
                    // 1 because filtered keys are applied second.
                    foreach (string columnKey in layer.UnfilteredColumnKeys)
                    {
                        if (((MapLayer)clbMapLayers.SelectedItem).Layer.Columns.Exist(columnKey))
                        {
                            int columnIndex = ((MapLayer)clbMapLayers.SelectedItem).Layer.Columns[columnKey].Index;

                            fpsColumnsSheet.Cells[columnIndex, 0].Value = true;
                            fpsColumnsSheet.Cells[columnIndex, 2].Value = 0;
                        }
                    }

                    foreach (string columnKey in layer.FilteredColumnKeys)
                    {
                        if (((MapLayer)clbMapLayers.SelectedItem).Layer.Columns.Exist(columnKey))
                        {
                            int columnIndex = ((MapLayer)clbMapLayers.SelectedItem).Layer.Columns[columnKey].Index;

                            fpsColumnsSheet.Cells[columnIndex, 0].Value = true;
                            fpsColumnsSheet.Cells[columnIndex, 2].Value = 1;
                        }
                    }

                    // The string placeholder is skipped; if no column matches FilterColumnKey, as
                    // with the no-grouping value, the placeholder selected earlier stays.
                    foreach (object item in cbGroupColumn.Items)
                    {
                        if (!(item is string) && ((Column)item).Key.Equals(layer.FilterColumnKey))
                        {
                            cbGroupColumn.SelectedItem = item;
                        }
                    }

                    if (cbGroupColumn.SelectedItem == null)
                    {
                        cbGroupColumn.SelectedIndex = 0;
                    }
                }
            }

            // The editors are enabled only for a checked layer; with no selection the index is -1
            // and they are disabled.
            if (clbMapLayers.CheckedIndices.Contains(clbMapLayers.SelectedIndex))
            {
                this.fpsColumns.Enabled = true;
                this.cbGroupColumn.Enabled = true;
                this.ckbAll.Enabled = true;
                this.label2.Enabled = true;
                this.label3.Enabled = true;
            }
            else
            {
                this.fpsColumns.Enabled = false;
                this.cbGroupColumn.Enabled = false;
                this.ckbAll.Enabled = false;
                this.label2.Enabled = false;
                this.label3.Enabled = false;
            }

            // The flag is cleared before saving so SaveSettings really writes; for an unchecked
            // layer it still stores nothing.
            _Initializing = false;

            SaveSettings();
            SetAllCheckBoxValue();
        }

        private void Handle_clbMapLayers_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (_Initializing)
            {
                return;
            }

            MapLayer mapLayer = (MapLayer)clbMapLayers.Items[e.Index];

            if (e.NewValue == CheckState.Checked)
            {
                // The check state changes only after this event, so the save and the editor
                // state are updated once it has been applied.
                BeginInvoke(new MethodInvoker(delegate
                {
                    Handle_clbMapLayers_SelectedIndexChanged(this, EventArgs.Empty);
                }));
            }
            else
            {
                // The settings are discarded at once; when the selected layer is checked again,
                // the queued reload starts from grid defaults, not from these values.
                _ClickableMapLayers.Remove(mapLayer.Key);
            }
        }

        /// <summary>
        /// Raised for the checkbox cells, so a check change is stored and mirrored in the
        /// select-all box.
        /// </summary>
        private void Handle_fpsColumns_ButtonClicked(object sender, EditorNotifyEventArgs e)
        {
            SaveSettings();
            SetAllCheckBoxValue();
        }

        private void SetAllCheckBoxValue()
        {
            if (_Initializing)
            {
                return;
            }

            // Example: 3 of 5 rows checked gives Indeterminate; a grid with no rows counts as none
            // checked and gives Unchecked.
            int checkedRows = 0;

            for (int index = 0; index < fpsColumnsSheet.RowCount; index++)
            {
                if ((bool)fpsColumnsSheet.Cells[index, 0].Value)
                {
                    checkedRows++;
                }
            }

            if (checkedRows == 0)
            {
                ckbAll.CheckState = CheckState.Unchecked;
                return;
            }

            if (checkedRows == fpsColumnsSheet.RowCount)
            {
                ckbAll.CheckState = CheckState.Checked;
                return;
            }

            ckbAll.CheckState = CheckState.Indeterminate;
        }

        private void SaveSettings()
        {
            if (_Initializing)
            {
                return;
            }

            // Rebuilds the selected layer's entry from the grid; nothing is stored while that
            // layer is unchecked.
            MapLayer mapLayer = (MapLayer)clbMapLayers.SelectedItem;

            if (!clbMapLayers.CheckedItems.Contains(mapLayer))
            {
                return;
            }

            List<string> filteredKeys = new List<string>();
            List<string> unfilteredKeys = new List<String>();
            RgSvgLayer layer;

            // Checked rows go to the unfiltered list when their combo value is 0 and to the
            // filtered list otherwise, and unchecked rows are left out; rows A (checked, 0), B
            // (checked, 1) and C (unchecked) give unfiltered {A} and filtered {B}.
            for (int index = 0; index < fpsColumnsSheet.Rows.Count; index++)
            {
                if ((bool)fpsColumnsSheet.Cells[index, 0].Value)
                {
                    if ((int)fpsColumnsSheet.Cells[index, 2].Value == 0)
                    {
                        if (fpsColumnsSheet.Cells[index, 1].Value is Column)
                        {
                            unfilteredKeys.Add(((Column)fpsColumnsSheet.Cells[index, 1].Value).Key);
                        }
                    }
                    else
                    {
                        if (fpsColumnsSheet.Cells[index, 1].Value is Column)
                        {
                            filteredKeys.Add(((Column)fpsColumnsSheet.Cells[index, 1].Value).Key);
                        }
                    }
                }
            }

            // A new object replaces any earlier entry, so only what the grid and group box now
            // show survives.
            layer = new RgSvgLayer(mapLayer.Key);
            layer.UnfilteredColumnKeys = unfilteredKeys.ToArray();
            layer.FilteredColumnKeys = filteredKeys.ToArray();

            // The placeholder at index 0 is a string, not a Column, so choosing it stores the
            // no-grouping value.
            if (cbGroupColumn.SelectedItem is Column)
            {
                layer.FilterColumnKey = ((Column)cbGroupColumn.SelectedItem).Key;
            }
            else
            {
                // Nichts gruppieren
                layer.FilterColumnKey = "-2147483648";
            }

            if (_ClickableMapLayers.ContainsKey(mapLayer.Key))
            {
                _ClickableMapLayers[mapLayer.Key] = layer;
            }
            else
            {
                _ClickableMapLayers.Add(mapLayer.Key, layer);
            }
        }

        /// <summary>
        /// Keeps the wizard on this step until at least one layer is checked.
        /// </summary>
        private void ConfigureColumns_ValidateStep(object sender, CancelEventArgs e)
        {
            if (clbMapLayers.CheckedItems.Count == 0)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Group column and per-row visibility changes are stored immediately; while controls are
        /// filled from code, SaveSettings stops at its guard.
        /// </summary>
        private void cbGroupColumn_SelectedIndexChanged(object sender, EventArgs e)
        {
            SaveSettings();
        }

        private void fpsColumns_ComboSelChange(object sender, EditorNotifyEventArgs e)
        {
            SaveSettings();
        }

        private void ckbAll_CheckedChanged(object sender, EventArgs e)
        {
            // Indeterminate only reflects a mixed grid set by SetAllCheckBoxValue and changes no
            // rows; Checked or Unchecked sets every row's checkbox to match and then saves.
            if (ckbAll.CheckState == CheckState.Checked ||
                ckbAll.CheckState == CheckState.Unchecked)
            {
                fpsColumns.SuspendLayout();
                fpsColumns.StartCellEditing(EventArgs.Empty, false);

                for (int index = 0; index < fpsColumnsSheet.RowCount; index++)
                {
                    fpsColumnsSheet.Cells[index, 0].Value = ckbAll.CheckState == CheckState.Checked;
                }

                fpsColumns.StopCellEditing();
                fpsColumns.ResumeLayout();

                SaveSettings();
            }
        }

        #endregion Methods

    }
}
