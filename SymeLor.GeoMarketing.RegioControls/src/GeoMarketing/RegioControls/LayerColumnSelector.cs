/*
 * Offers a drop-down of the numeric columns in the project's UserFile and Normal layers and in
 * external data layers of those types. Initialize must run first: it stores the application, loads
 * the layer resources, fills the list and selects the requested column. Each listed layer gets one
 * entry built with column index -1, followed by one entry per numeric column, and the selection
 * handler steps past any entry whose Column is null. Layers loaded here are kept in _loadedLayers
 * until Uninitialize closes them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.RegioControls
{
    public partial class LayerColumnSelector : UserControl
    {
        /// <summary>
        /// Set by Initialize; ExcludeLayerFromSelection does nothing until it is set.
        /// </summary>
        private RegioApplication _regioApplication;
        /// <summary>
        /// Layers passed to LoadResource by Initialize, in load order; Uninitialize closes each one
        /// and empties the collection.
        /// </summary>
        private Collection<Layer> _loadedLayers = new Collection<Layer>();
        /// <summary>
        /// Index the selection handler last acted on, -1 until the first change; when the handler
        /// re-enters with the same index it skips the deselect and redraw work.
        /// </summary>
        private int _selectedIndex = -1;

        //-------------------------------------------------
        //
        // Funktionen
        //
        //-------------------------------------------------
        
        public LayerColumnSelector()
        {
            InitializeComponent();

            // Wired after InitializeComponent because cmbColumns is created there.
            cmbColumns.SelectedIndexChanged += new EventHandler(Handle_cmbColumns_SelectedIndexChanged);
            cmbColumns.DropDown += new EventHandler(Handle_cmbColumns_DropDown);
            cmbColumns.DropDownClosed += new EventHandler(Handle_cmbColumns_DropDownClosed);
        }
        public void Initialize(RegioApplication regioApplication, string initialLayerName, string initialColumnName)
        {
            _regioApplication = regioApplication;

            // true loads every qualifying layer; later rebuilds pass false so no layer is loaded
            // twice.
            initWithAvailableColumns(true);
            setInitialColumn(initialLayerName, initialColumnName);
        }
        public void Uninitialize()
        {
            for (int i = 0; i < _loadedLayers.Count; i++)
                _regioApplication.Project.CloseResource(_loadedLayers[i]);
            _loadedLayers.Clear();
        }
        public Column SelectedColumn
        {
            get
            {
                // Returns the selected entry's Column, or null when no item is selected.
                LayerColumnSelectorListEntry ce = (LayerColumnSelectorListEntry)cmbColumns.SelectedItem;

                if (ce != null)
                    return ce.Column;

                return null;
            }
        }
        public void ExcludeLayerFromSelection(Layer layer)
        {
            if (_regioApplication == null)
                return;

            // With no current selection these stay empty, so setInitialColumn matches nothing and
            // falls back to item 1.
            string layerName = "";
            string columnName = "";

            Column selectedColumn = this.SelectedColumn;
            if (selectedColumn != null)
            {
                layerName = selectedColumn.Layer.Name;
                columnName = selectedColumn.Name;
            }

            initWithAvailableColumns(false);

            for (int i = 0; i < cmbColumns.Items.Count; i++)
            {
                LayerColumnSelectorListEntry lce = (LayerColumnSelectorListEntry)cmbColumns.Items[i];

                if (lce.Layer.Equals(layer))
                {
                    cmbColumns.Items.Remove(lce);
                    // Removal shifts the next item into slot i, so i steps back to examine it.
                    // This drops the layer's index -1 entry as well as its column entries.
                    i--;
                }
            }

            // Restores the previous selection by name; if that column belonged to the excluded
            // layer, the fallback to item 1 applies.
            setInitialColumn(layerName, columnName);
        }

        //-------------------------------------------------
        //
        // Methoden
        //
        //-------------------------------------------------

        private void initWithAvailableColumns(bool loadLayers)
        {
            cmbColumns.Items.Clear();
            
            // Project layers are listed before external ones. A project layer is loaded whenever
            // its type matches, even if it has no numeric column.
            for (int i = 0; i < _regioApplication.Project.Layers.Count; i++)
            {
                Layer layer = _regioApplication.Project.Layers[i];

                if (layer.Type == LayerType.UserFile || layer.Type == LayerType.Normal)
                {
                    if (loadLayers)
                    {
                        _regioApplication.Project.LoadResource(layer);
                        _loadedLayers.Add(layer);
                    }

                    if (layer.HasNumericColumns)
                    {
                        // j is the column's position in layer.Columns, not its position in the
                        // combo list.
                        LayerColumnSelectorListEntry ce = new LayerColumnSelectorListEntry(layer, -1);
                        cmbColumns.Items.Add(ce);
                        for (int j = 0; j < layer.Columns.Count; j++)
                        {
                            if (layer.Columns[j].IsNumeric)
                            {
                                LayerColumnSelectorListEntry lce = new LayerColumnSelectorListEntry(layer, j);
                                cmbColumns.Items.Add(lce);
                            }
                        }
                    }
                }
            }

            Layer[] externalDataLayers = _regioApplication.GetExternalDataLayers(new LayerType[] { LayerType.UserFile, LayerType.Normal });
            for (int i = 0; i < externalDataLayers.Length; i++)
            {
                if (externalDataLayers[i].HasNumericColumns)
                {
                    // Unlike project layers, an external layer is loaded only when it has numeric
                    // columns.
                    if (loadLayers)
                    {
                        _regioApplication.Project.LoadResource(externalDataLayers[i]);
                        _loadedLayers.Add(externalDataLayers[i]);
                    }

                    LayerColumnSelectorListEntry ce = new LayerColumnSelectorListEntry(externalDataLayers[i], -1);
                    cmbColumns.Items.Add(ce);
                    for (int j = 0; j < externalDataLayers[i].Columns.Count; j++)
                    {
                        if (externalDataLayers[i].Columns[j].IsNumeric)
                        {
                            LayerColumnSelectorListEntry lce = new LayerColumnSelectorListEntry(externalDataLayers[i], j);
                            cmbColumns.Items.Add(lce);
                        }
                    }
                }
            }
        }
        private void setInitialColumn(string initialLayerName, string initialColumnName)
        {
            // set initial selected column
            for (int i = 0; i < cmbColumns.Items.Count; i++)
            {
                LayerColumnSelectorListEntry lce = (LayerColumnSelectorListEntry)cmbColumns.Items[i];

                // Skips entries with no Column and matches both names exactly; the first match
                // wins.
                if (lce.Column != null && lce.Layer.Name.Equals(initialLayerName) && lce.Column.Name.Equals(initialColumnName))
                {
                    cmbColumns.SelectedIndex = i;
                    break;
                }
            }

            // Item 0 is always a layer's index -1 entry, so the fallback picks item 1, the entry
            // that follows it.
            if (cmbColumns.SelectedIndex == -1 && cmbColumns.Items.Count > 1)
            {
                cmbColumns.SelectedIndex = 1;
            }

            refreshSelectedColumnComboItem();
        }
        private void deselectListEntries()
        {
            // Clears the selected flag on every entry, both when the list opens and before a new
            // selection is marked.
            for (int i = 0; i < cmbColumns.Items.Count; i++)
            {
                LayerColumnSelectorListEntry lce = (LayerColumnSelectorListEntry)cmbColumns.Items[i];
                lce.SetSelected(false);
            }
        }
        private void refreshSelectedColumnComboItem()
        {
            LayerColumnSelectorListEntry lce = (LayerColumnSelectorListEntry)cmbColumns.SelectedItem;

            if (lce != null)
                lce.SetSelected(true);

            cmbColumns.DoItemRefresh();
        }

        //-------------------------------------------------
        //
        // Ereignis-Handler
        //
        //-------------------------------------------------

        private void Handle_cmbColumns_DropDownClosed(object sender, EventArgs e)
        {
            // Puts the flag back on the current selection that was cleared when the list opened.
            refreshSelectedColumnComboItem();
        }
        private void Handle_cmbColumns_DropDown(object sender, EventArgs e)
        {
            deselectListEntries();
            cmbColumns.DoItemRefresh();
        }
        /// <summary>
        /// Entries are laid out as, for example, [A(-1), A.x, B(-1), B.y]. Choosing B(-1) at index
        /// 2 moves the selection to index 3. Setting SelectedIndex to the new value can re-enter
        /// this handler with index 3, which records it; the outer call then finds _selectedIndex
        /// equal and skips the redraw.
        /// </summary>
        private void Handle_cmbColumns_SelectedIndexChanged(object sender, EventArgs e)
        {
            int actIndex = cmbColumns.SelectedIndex;
            LayerColumnSelectorListEntry lce = (LayerColumnSelectorListEntry)cmbColumns.Items[actIndex];

            if (lce.Column == null)
                actIndex++;

            cmbColumns.SelectedIndex = actIndex;

            if (_selectedIndex != actIndex)
            {
                _selectedIndex = actIndex;

                deselectListEntries();

                lce = (LayerColumnSelectorListEntry)cmbColumns.Items[actIndex];
                lce.SetSelected(true);
                cmbColumns.DoItemRefresh();
            }
        }
    }
}
