/*
 * Modal dialog that configures how a target layer's column takes linked values from a source
 * layer: the user picks a source layer and column, an aggregation mode, an optional formula and a
 * relation type with optional match columns. The constructor fills the source combos, the mode
 * list for the source column's type, the match-column combos and the relation types, then
 * Initialize preselects values from an existing target column. Combo handlers rebuild the
 * dependent lists: a new source layer refills its columns, the modes, the match columns and the
 * relation types. Source layers that are not open locally are loaded for each column read and
 * closed afterwards. The public properties read live control state, so they return whatever the
 * controls show at the moment they are read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;




namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Allows to specify the data link to form a table
    /// </summary>
    internal class frmGetLinkConfig : DefaultModalFormBase
    {

        #region Properties

        /// <summary>
        /// Casts the selected item; a null selection yields null.
        /// </summary>
        public Layer SourceLayer
        {
            get
            {
                return (Layer)cbSourceLayers.SelectedItem;
            }
        }

        /// <summary>
        /// Dereferences SourceColumnWrapper, which is null when no source column is selected, so
        /// this throws a NullReferenceException in that state.
        /// </summary>
        public string SourceColumnKey
        {
            get
            {
                return this.SourceColumnWrapper.ColumnKey;
            }
        }

        /// <summary>
        /// Maps the combo index back to a mode through whichever array matches the current source
        /// column's type. This works because the Fill methods add one item per array entry in array
        /// order. For example, a numeric column at index 2 gives _NumericModes[2], LinkMaximum.
        /// </summary>
        public ColumnCalculationMode CalculationMode
        {
            get
            {
                if (cbCalculationType.SelectedIndex >= 0)
                {
                    if (this.SourceColumnWrapper.ColumnType == LayerColumnType.String)
                    {
                        return _StringModes[cbCalculationType.SelectedIndex];
                    }
                    else
                    {
                        return _NumericModes[cbCalculationType.SelectedIndex];
                    }
                }
                return ColumnCalculationMode.None;
            }
        }

        /// <summary>
        /// Holds the text from the formula dialog, from Initialize or from the caller.
        /// </summary>
        public string CountSelection
        {
            get
            {
                return tbCountFormula.Text;
            }
            set
            {
                tbCountFormula.Text = value;
            }
        }

        /// <summary>
        /// cbRelationType and _AvailableRelationTypes are filled in step by FillRelationTypes, so
        /// the combo index selects the matching entry; index -1 would throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public RelationType RelationType
        {
            get
            {
                return _AvailableRelationTypes[cbRelationType.SelectedIndex];
            }
        }

        /// <summary>
        /// The match combos are enabled only while the Column relation type is selected, so this
        /// returns null for any other relation type.
        /// </summary>
        public string MatchColFromKey
        {
            get
            {
                if (cbMatchColSource.Enabled)
                    return ((ColumnWrapper)cbMatchColSource.SelectedItem).ColumnKey;
                else
                    return null;
            }
        }

        /// <summary>
        /// Same gating as MatchColFromKey; the items are the target layer's own Column objects, not
        /// wrappers.
        /// </summary>
        public Column MatchColTo
        {
            get
            {
                if (cbMatchColTarget.Enabled)
                    return (Column)cbMatchColTarget.SelectedItem;
                else
                    return null;

            }
        }

        #endregion


        #region Fields

        /// <summary>
        /// Captured right after InitializeComponent, before the advanced checkbox can enlarge the
        /// form; it is the collapsed height.
        /// </summary>
        int _SimpleClientHeight = -1;

        /// <summary>
        /// Forces the first source-column change to rebuild the mode list even when the column type
        /// equals the default of _OldLayerColumnType.
        /// </summary>
        bool _ColTypeFirstTime = true;
        /// <summary>
        /// The last settings accepted in the formula dialog; they are reused only while the source
        /// layer key still matches.
        /// </summary>
        SelectionSettings _OldSettings = new SelectionSettings();
        Layer _TargetLayer;
        Column _TargetColumn;
        /// <summary>
        /// Type of the source column the mode list was last built for, compared in the
        /// source-column handler.
        /// </summary>
        LayerColumnType _OldLayerColumnType;

        /// <summary>
        /// Parallel to cbRelationType's items: entry i is the relation type shown at combo index i.
        /// </summary>
        List<RelationType> _AvailableRelationTypes = new List<RelationType>();

        /// <summary>
        /// The order here is the combo order, so index 0, the default for numeric columns, is
        /// LinkSum.
        /// </summary>
        ColumnCalculationMode[] _NumericModes = new ColumnCalculationMode[] {
            ColumnCalculationMode.LinkSum,
            ColumnCalculationMode.FirstValue, 
            ColumnCalculationMode.LinkMaximum,
            ColumnCalculationMode.LinkMinimum, 
            ColumnCalculationMode.LinkAverage, 
            ColumnCalculationMode.PivotCount };

        /// <summary>
        /// Index 1 here is LinkCount, which Initialize uses as the fallback for string columns.
        /// </summary>
        ColumnCalculationMode[] _StringModes = new ColumnCalculationMode[] {
            ColumnCalculationMode.FirstValue, 
            ColumnCalculationMode.PivotCount };

        #endregion


        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        public frmGetLinkConfig(
            Column targetColumn,
            Layer targetLayer,
            Layer sourceLayer,
            string sourceColumnKey,
            bool sourceLocked)
        {
            // required for Windows-designer support
            InitializeComponent();

            // save some stuff
            _SimpleClientHeight = this.ClientSize.Height;
            InitStrings();
            // Both fields must be set before FillSourceCombos, because selecting a source layer
            // there fires the layer handler, which reads _TargetLayer and _TargetColumn through
            // FillColumnCombos and FillRelationTypes.
            _TargetColumn = targetColumn;
            _TargetLayer = targetLayer;

            // fill
            this.FillSourceCombos(sourceLayer, sourceColumnKey, sourceLocked);
            // The mode list is rebuilt here for the finally selected source column, which may
            // differ from the one the layer handler first chose.
            if (this.SourceColumnWrapper.ColumnType == LayerColumnType.String)
            {
                FillWithStringModes();
            }
            else
            {
                FillWithNumericModes();
            }
            // Runs after the source column is chosen because FillColumnCombos leaves that column
            // out of the match choices.
            FillColumnCombos();
            FillRelationTypes();

            // initialize
            Initialize();
        }


        /// <summary>
        /// Returns the selected wrapper or null; callers other than the source-column handler use
        /// it without a null check.
        /// </summary>
        private ColumnWrapper SourceColumnWrapper
        {
            get
            {
                if (cbSourceColumns.SelectedItem == null)
                {
                    return null;
                }
                else
                {
                    return (ColumnWrapper)cbSourceColumns.SelectedItem;
                }
            }
        }

        /// <summary>
        /// Assigning SelectedItem or SelectedIndex fires
        /// Handle_cbSourceLayers_SelectedIndexChanged, which fills cbSourceColumns and selects its
        /// first column; the key loop below then refines that choice.
        /// </summary>
        private void FillSourceCombos(Layer sourceLayer, string sourceColumnKey, bool sourceLocked)
        {

            cbSourceLayers.Items.Clear();
            cbSourceLayers.Items.AddRange(GetDataLayers(_TargetLayer));
            if (cbSourceLayers.Items.Count > 0)
            {
                if (sourceLayer != null)
                {
                    cbSourceLayers.SelectedItem = sourceLayer;
                }
                else
                {
                    cbSourceLayers.SelectedIndex = 0;
                }
            }

            // The loop does not break, so the last wrapper with a matching key wins; with no match
            // the layer handler's first column stays selected. Each selection fires the
            // source-column handler.
            foreach (ColumnWrapper cw in cbSourceColumns.Items)
            {
                if (cw.ColumnKey == sourceColumnKey)
                {
                    cbSourceColumns.SelectedItem = cw;
                }
            }

            // A locked source disables both combos but keeps the values chosen above.
            cbSourceLayers.Enabled = !sourceLocked;
            cbSourceColumns.Enabled = !sourceLocked;

        }

        private void FillColumnCombos()
        {

            cbMatchColSource.Items.Clear();
            cbMatchColTarget.Items.Clear();

            // Tracks whether this method opened the layer, so finally closes only what it opened,
            // even if reading the columns throws.
            bool LoadedBySelf = false;
            try
            {
                // shall not be loaded project resource... so it loads itself
                if (!SourceLayer.IsLocalOpen)
                {
                    LoadedBySelf = true;
                    SourceLayer.Project.LoadResource(SourceLayer);
                }


                // source layers
                foreach (Column c in SourceLayer.Columns)
                {
                    // The source data column itself is never offered as a match column.
                    if (c.Key != this.SourceColumnWrapper.ColumnKey)
                    {
                        cbMatchColSource.Items.Add(new ColumnWrapper(c));
                    }
                }
            }
            finally
            {
                if (LoadedBySelf)
                {
                    SourceLayer.Project.CloseResource(SourceLayer);
                }
            }

            // target layer
            foreach (Column c in _TargetLayer.Columns)
            {
                // A null _TargetColumn means a new column, so every target column is offered;
                // otherwise the edited column is left out.
                if (_TargetColumn == null || c != _TargetColumn)
                {
                    cbMatchColTarget.Items.Add(c);
                }

            }

            if (cbMatchColSource.Items.Count > 0)
                cbMatchColSource.SelectedIndex = 0;
            if (cbMatchColTarget.Items.Count > 0)
                cbMatchColTarget.SelectedIndex = 0;
            // Both start disabled; the relation-type handler enables them when the Column type is
            // selected.
            cbMatchColSource.Enabled = false;
            cbMatchColTarget.Enabled = false;
        }

        /// <summary>
        /// Builds the list in the order Hierarchy, GeoPosition, Custom, Column. Only Column is
        /// always added, so the list is never empty and index 0 is valid. Items.Clear resets the
        /// selection, so setting index 0 always fires the relation-type handler, which then sets
        /// the match combos' Enabled state.
        /// </summary>
        private void FillRelationTypes()
        {
            cbRelationType.Items.Clear();
            _AvailableRelationTypes.Clear();

            // the hierarchy relation may only exist if there is hierarchy between the layer
            if (this._TargetLayer.IsOwnerLayerOf(this.SourceLayer) ||
                this.SourceLayer.IsOwnerLayerOf(this._TargetLayer))
            {
                cbRelationType.Items.Add(GuiManager.StringTable.Get("LinkTypeHierarchy"));
                _AvailableRelationTypes.Add(RelationType.Hierarchy);
            }

            // geo position is available if source can have geo position
            if (this.SourceLayer.Type != LayerType.GridPoint &&
                this._TargetLayer.Type != LayerType.GridPoint)
            {
                // GeoPosition is allowed when the source holds polygons, or when point data is
                // placed into polygons. For example, Point to Polygon is allowed, but Polygon to Point
                // needs the source to be Polygon.
                if (this.SourceLayer.Type == LayerType.Area ||   // Polygon data
                    (this.SourceLayer.Type == LayerType.Spot &&    // TPP
                    this._TargetLayer.Type == LayerType.Area))  // Polygons
                {
                    cbRelationType.Items.Add(GuiManager.StringTable.Get("LinkTypeGeoPosition"));
                    _AvailableRelationTypes.Add(RelationType.GeoPosition);
                }
            }

            // custom relation?
            foreach (Relation rel in GuiComponentAccessor.Instance.RegioApplication.Project.Relations)
            {
                if (rel.Type == RelationType.Custom)
                {
                    if ((rel.FromLayer == this.SourceLayer && rel.ToLayer == this._TargetLayer) ||
                        (rel.FromLayer == this._TargetLayer && rel.ToLayer == this.SourceLayer))
                    {
                        cbRelationType.Items.Add(GuiManager.StringTable.Get("LinkTypeCustom"));
                        _AvailableRelationTypes.Add(RelationType.Custom);
                        break;
                    }
                }
            }

            cbRelationType.Items.Add(GuiManager.StringTable.Get("LinkTypeColumns"));
            _AvailableRelationTypes.Add(RelationType.Column);

            cbRelationType.SelectedIndex = 0;
        }

        #endregion

        #region Initialization

        private void InitStrings()
        {
            base.HelpTopic = "Tabellendaten_verknuepfen.htm";

            btnOk.Text = GuiManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
        }

        /// <summary>
        /// Preselects the mode, formula, relation type and match columns from _TargetColumn, or
        /// uses defaults for a new column. It must run after the Fill methods because it selects by
        /// index into their lists.
        /// </summary>
        private void Initialize()
        {
            // select calc type
            if (this.SourceColumnWrapper.ColumnType == LayerColumnType.String)
            {
                // With a target column, selects the first string mode equal to its
                // CalculationMode; without one, selects index 0, FirstValue.
                for (int iMode = 0; iMode < _StringModes.Length; iMode++)
                {
                    if (_TargetColumn != null)
                    {
                        if (_TargetColumn.CalculationMode == _StringModes[iMode])
                        {
                            cbCalculationType.SelectedIndex = iMode;
                            break;
                        }
                    }
                    else
                    {
                        cbCalculationType.SelectedIndex = 0;
                        break;
                    }
                }
            }
            else
            {
                // Without a target column, index 0 is set on every pass because this branch has no
                // break, so the result is still index 0, LinkSum.
                for (int iMode = 0; iMode < _NumericModes.Length; iMode++)
                {

                    if (_TargetColumn != null)
                    {
                        if (_TargetColumn.CalculationMode == _NumericModes[iMode])
                        {
                            cbCalculationType.SelectedIndex = iMode;
                            break;
                        }
                    }
                    else
                    {
                        cbCalculationType.SelectedIndex = 0;
                    }
                }
            }

            // Reached when the target column's mode is not in the current list.
            if (cbCalculationType.SelectedIndex < 0)
            {
                // For string columns the fallback index 1 selects _StringModes[1], which is
                // PivotCount; numeric columns fall back to index 0, LinkSum.
                if (this.SourceColumnWrapper.ColumnType == LayerColumnType.String)
                {
                    // This selects LinkCount, which is _StringModes[1].
                    cbCalculationType.SelectedIndex = 1;
                }
                else
                {
                    cbCalculationType.SelectedIndex = 0;
                }
            }

            if (_TargetColumn != null)
            {
                // A null formula leaves the text box unchanged.
                if (_TargetColumn.LinkFilterFormula != null)
                {
                    tbCountFormula.Text = _TargetColumn.LinkFilterFormula;
                }
            }

            // select relation type
            if (_TargetColumn != null)
            {
                Relation rel = _TargetColumn.LinkRelation;
                if (rel != null)
                {
                    // IndexOf returns -1 when FillRelationTypes did not offer that type for the
                    // current layers, and setting -1 clears the selection.
                    cbRelationType.SelectedIndex = _AvailableRelationTypes.IndexOf(rel.Type);
                }

                if (rel != null)
                {
                    // A Column relation may be stored in either direction. Whichever of its keys
                    // belongs to the source layer goes to cbMatchColSource, and the other key goes
                    // to cbMatchColTarget.
                    if (rel.Type == RelationType.Column)
                    {
                        if (rel.FromLayer == SourceLayer && rel.ToLayer == _TargetLayer)
                        {
                            cbMatchColSource.SelectedItem = GetColumnWrapper(rel.FromColumnKey);
                            cbMatchColTarget.SelectedItem = _TargetLayer.Columns[rel.ToColumnKey];
                            return;
                        }
                        else if (rel.FromLayer == _TargetLayer && rel.ToLayer == SourceLayer)
                        {
                            cbMatchColSource.SelectedItem = GetColumnWrapper(rel.ToColumnKey);
                            cbMatchColTarget.SelectedItem = _TargetLayer.Columns[rel.FromColumnKey];
                            return;
                        }
                    }

                }
            }
            else
            {
                // A new column gets the first relation type and the first match column on each
                // side.
                cbRelationType.SelectedIndex = 0;
                if (cbMatchColSource.Items.Count > 0)
                    cbMatchColSource.SelectedIndex = 0;
                if (cbMatchColTarget.Items.Count > 0)
                    cbMatchColTarget.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Linear search over the offered source match columns. Returns null when the key is
        /// absent, for example for the selected source data column, which FillColumnCombos
        /// excludes.
        /// </summary>
        private ColumnWrapper GetColumnWrapper(string columnKey)
        {
            foreach (ColumnWrapper c in cbMatchColSource.Items)
            {
                if (c.ColumnKey == columnKey)
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds one localized label per entry of _NumericModes, in array order, so combo indexes
        /// map back through CalculationMode.
        /// </summary>
        private void FillWithNumericModes()
        {
            cbCalculationType.Items.Clear();
            foreach (ColumnCalculationMode mode in _NumericModes)
            {
                switch (mode)
                {
                    case ColumnCalculationMode.None:
                        cbCalculationType.Items.Add(GuiManager.StringTable.Get("AggregationModeNoAggregation"));
                        break;
                    case ColumnCalculationMode.FirstValue:
                        cbCalculationType.Items.Add(GuiManager.StringTable.Get("AggregationModeFirstValue"));
                        break;
                    case ColumnCalculationMode.LinkAverage:
                        cbCalculationType.Items.Add(GuiManager.StringTable.Get("AggregationModeAverage"));
                        break;
                    case ColumnCalculationMode.LinkMinimum:
                        cbCalculationType.Items.Add(GuiManager.StringTable.Get("AggregationModeMinimum"));
                        break;
                    case ColumnCalculationMode.LinkMaximum:
                        cbCalculationType.Items.Add(GuiManager.StringTable.Get("AggregationModeMaximum"));
                        break;
                    case ColumnCalculationMode.LinkSum:
                        cbCalculationType.Items.Add(GuiManager.StringTable.Get("AggregationModeSum"));
                        break;
                    case ColumnCalculationMode.PivotCount:
                        cbCalculationType.Items.Add(GuiManager.StringTable.Get("AggregationModePivotCount"));
                        break;
                }
            }
        }

        /// <summary>
        /// Same as the numeric fill, for the two string modes.
        /// </summary>
        private void FillWithStringModes()
        {
            cbCalculationType.Items.Clear();
            foreach (ColumnCalculationMode mode in _StringModes)
            {
                switch (mode)
                {
                    case ColumnCalculationMode.FirstValue:
                        cbCalculationType.Items.Add(GuiManager.StringTable.Get("AggregationModeFirstValue"));
                        break;
                    case ColumnCalculationMode.PivotCount:
                        cbCalculationType.Items.Add(GuiManager.StringTable.Get("AggregationModePivotCount"));
                        break;
                }
            }
        }

        #endregion


        #region Handlers

        /// <summary>
        /// Expanding adds the vertical distance from the formula box to the target match combo.
        /// Example: height 200, tbCountFormula at Y 120, cbMatchColTarget at Y 180 gives a height
        /// of 260; unchecking restores 200.
        /// </summary>
        private void Handle_ckbAdvanced_CheckedChanged(object sender, EventArgs e)
        {
            if (ckbAdvanced.Checked)
            {
                this.ClientSize = new Size(
                    this.ClientSize.Width,
                    _SimpleClientHeight + (cbMatchColTarget.Location.Y - tbCountFormula.Location.Y));
            }
            else
            {
                this.ClientSize = new Size(
                    this.ClientSize.Width,
                    _SimpleClientHeight);
            }
        }

        private void Handle_cbSourceColumns_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Guards against the event firing while the source columns are cleared.
            if (this.SourceColumnWrapper == null)
            {
                return;
            }

            ColumnWrapper c = (ColumnWrapper)cbSourceColumns.SelectedItem;

            // return if the type hasn't actually changed
            if (_OldLayerColumnType == c.ColumnType && _ColTypeFirstTime == false)
            {
                return;
            }
            else
            {
                _ColTypeFirstTime = false;
            }

            // both have same category - keep index
            if (_OldLayerColumnType != LayerColumnType.String && c.ColumnType != LayerColumnType.String)
            {
                if ((cbCalculationType.SelectedIndex < 0) && (cbCalculationType.Items.Count > 0))
                {
                    cbCalculationType.SelectedIndex = 0;
                }
            }
            else
            {

                // refill combo
                if (c.ColumnType == LayerColumnType.String)
                {
                    // A change to or from String swaps the mode array. Items.Clear drops the
                    // selection, so index 0 is reselected below.
                    _OldLayerColumnType = LayerColumnType.String;
                    FillWithStringModes();
                }
                else
                {
                    _OldLayerColumnType = c.ColumnType;
                    FillWithNumericModes();
                }

                if ((cbCalculationType.SelectedIndex < 0) && (cbCalculationType.Items.Count > 0))
                {
                    cbCalculationType.SelectedIndex = 0;
                }
            }
        }

        private void Handle_cbSourceLayers_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing cbSourceColumns fires its handler with a null selection, which returns
            // early.
            cbSourceColumns.Items.Clear();
            bool loadedBySelf = false;
            if (!SourceLayer.IsLocalOpen)
            {
                loadedBySelf = true;
                SourceLayer.Project.LoadResource(SourceLayer);
            }
            for (int iCol = 0; iCol < SourceLayer.Columns.Count; iCol++)
            {
                cbSourceColumns.Items.Add(new ColumnWrapper(SourceLayer.Columns[iCol]));
            }
            if (cbSourceColumns.Items.Count > 0)
            {
                // Selecting the first column fires the source-column handler before the layer is
                // closed.
                cbSourceColumns.SelectedIndex = 0;
            }
            if (loadedBySelf)
            {
                SourceLayer.Project.CloseResource(SourceLayer);
            }

            // The mode list is rebuilt for the new first column regardless of what the column
            // handler did.
            if (this.SourceColumnWrapper.ColumnType == LayerColumnType.String)
            {
                FillWithStringModes();
            }
            else
            {
                FillWithNumericModes();
            }
            FillColumnCombos();
            // Resets the mode to the first entry of the rebuilt list.
            cbCalculationType.SelectedIndex = 0;
            // Relation availability depends on the layer types and hierarchy, so it is rebuilt for
            // each new source layer.
            FillRelationTypes();
        }

        private void Handle_cbRelationType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Enables the match-column combos only for the Column relation type; a cleared
            // selection (-1) disables them.
            if (cbRelationType.SelectedIndex >= 0 &&
                _AvailableRelationTypes[cbRelationType.SelectedIndex] == RelationType.Column)
            {
                cbMatchColSource.Enabled = true;
                cbMatchColTarget.Enabled = true;
            }
            else
            {
                cbMatchColSource.Enabled = false;
                cbMatchColTarget.Enabled = false;
            }
        }

        /// <summary>
        /// Opens the selection dialog for the source layer, loading the layer first if needed. The
        /// finally block disposes the dialog and closes the layer if this method opened it,
        /// including when ShowDialog throws.
        /// </summary>
        private void Handle_btnCountFormula_Click(object sender, EventArgs e)
        {
            Layer layer = SourceLayer;
            bool loadedBySelf = false;
            frmSelection frm = null;
            try
            {
                if (!layer.IsLocalOpen)
                {
                    layer.Project.LoadResource(layer);
                    loadedBySelf = true;
                }

                // show dialog
                frm = new frmSelection(this.SourceLayer);
                frm.SetSelectionPropertiesInvisible();

                // init dialog
                if (_OldSettings.LayerKey == null || !object.Equals(_OldSettings.LayerKey, this.SourceLayer.Key))
                {
                    SelectionCondition[] selCond = null;
                    bool linked = true;
                    this.SourceLayer.AnalysePredicate(tbCountFormula.Text, out selCond, out linked);
                    if (selCond != null)
                    {
                        frm.InitializeDialog(selCond, linked);
                    }
                    else
                    {
                        if (tbCountFormula.Text.Trim() != "")
                        {
                            frm.InitializeDialog(this.tbCountFormula.Text);
                        }
                    }
                }
                else
                {
                    frm.InitializeDialog(_OldSettings);
                }

                // Only OK changes the formula text and the saved settings, which are also
                // registered with DialogManager.
                if (frm.ShowDialog(this) == DialogResult.OK)
                {

                    this.tbCountFormula.Text = frm.SelectionString;
                    _OldSettings = frm.GetSelectionSettings();
                    // save last SelectionSetting in DialogManager
                    DialogManager.Instance.AddSelectionSetting(frm.GetSelectionSettings());
                }
            }
            finally
            {
                if (frm != null)
                {
                    frm.Dispose();
                }
                if (loadedBySelf)
                {
                    layer.Project.CloseResource(layer);
                }
            }
        }

        /// <summary>
        /// None and LinkCount label the text as a filter formula. Every other mode labels it as a
        /// count formula.
        /// </summary>
        private void Handle_cbCalc_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The label is chosen from the current mode: None and PivotCount show the
            // filter-formula text, and every other mode, including no selection, which maps to
            // None, is handled by the same two branches.
            switch (this.CalculationMode)
            {
                case ColumnCalculationMode.None:
                    lbFormula.Text = GuiManager.StringTable.Get("LinkColumnFilterFormula");
                    break;
                default:
                    if (this.CalculationMode == ColumnCalculationMode.PivotCount)
                    {
                        lbFormula.Text = GuiManager.StringTable.Get("LinkColumnFilterFormula");
                    }
                    else
                    {
                        lbFormula.Text = GuiManager.StringTable.Get("LinkColumnCountFormula");
                    }
                    break;
            }

        }

        #endregion


        /// <summary>
        /// Returns the layers usable as link sources for targetLayer: background layers first, then
        /// project layers, each group sorted separately by LayerComparer.
        /// </summary>
        internal static Layer[] GetDataLayers(Layer targetLayer)
        {
            List<Layer> bgLayers = new List<Layer>();

            #region background layers

            // find bg layers
            BackgroundProject[] bgProjects = GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects;
            foreach (BackgroundProject bgProj in bgProjects)
            {
                // Only background projects with a GUID are scanned, and only layers whose
                // LayerProvidesBackgroundData metadata equals "true", compared case-insensitively.
                if (bgProj.HasGuid)
                {
                    foreach (Layer l in bgProj.Layers)
                    {
                        if (l.Metadata.ContainsKey("LayerProvidesBackgroundData") &&
                            l.Metadata["LayerProvidesBackgroundData"].ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("true"))
                        {
                            // check layer if it may be added
                            if (MayAddLayer(l, targetLayer))
                            {
                                // add it
                                bgLayers.Add(l);
                            }
                        }
                    }
                }
            }

            bgLayers.Sort(new LayerComparer());
            #endregion

            #region project layers

            List<Layer> projLayers = new List<Layer>();
            foreach (Layer l in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
            {
                // check layer if it may be added
                if (MayAddLayer(l, targetLayer))
                {
                    // add it
                    projLayers.Add(l);
                }
            }

            projLayers.Sort(new LayerComparer());
            #endregion

            // Concatenates so that background layers always come before project layers in the
            // combo.
            bgLayers.AddRange(projLayers);
            return bgLayers.ToArray();
        }


        /// <summary>
        /// decides about the type of the targeted layer and if it is possible to take the source layer as a refering layer.
        /// </summary>
        /// <param name="layer">the source layer</param>
        /// <param name="targetLayer">the targeted layer</param>
        /// <returns></returns>
        private static bool MayAddLayer(Layer layer, Layer targetLayer)
        {
            // Accepts only these pairs: target Area takes source Area or Spot, target Spot takes
            // source Area. The target itself, None and GridPoint targets, and any other type are
            // rejected.
            if (layer == targetLayer)
            {
                return false;
            }
            switch (targetLayer.Type)
            {
                case LayerType.None:
                case LayerType.GridPoint:
                    return false;
                case LayerType.Area:
                    if (layer.Type == LayerType.Area ||
                        layer.Type == LayerType.Spot)
                    {
                        return true;
                    }
                    return false;
                case LayerType.Spot:
                    if (layer.Type == LayerType.Area)
                    {
                        return true;
                    }
                    return false;
            }
            return false;
        }


        #region iDesigner generated code

        /// <summary>
        /// Container for designer components, disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.ComboBox cbCalculationType;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lbFormula;
        private System.Windows.Forms.TextBox tbCountFormula;
        private System.Windows.Forms.Button btnCountFormula;
        private System.Windows.Forms.ComboBox cbRelationType;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox cbMatchColSource;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox cbMatchColTarget;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox cbSourceColumns;
        private System.Windows.Forms.ComboBox cbSourceLayers;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox ckbAdvanced;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer components only on explicit disposal, not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, applies their layout and texts from the form's resources, and wires
        /// the event handlers. The constructor calls it first, so the handlers exist before the
        /// Fill methods change any selection.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGetLinkConfig));

            // 
            // InitializeComponent
            // 
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.cbCalculationType = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lbFormula = new System.Windows.Forms.Label();
            this.tbCountFormula = new System.Windows.Forms.TextBox();
            this.btnCountFormula = new System.Windows.Forms.Button();
            this.cbRelationType = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.cbMatchColSource = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.cbMatchColTarget = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.cbSourceColumns = new System.Windows.Forms.ComboBox();
            this.cbSourceLayers = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.ckbAdvanced = new System.Windows.Forms.CheckBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            // 
            // cbCalculationType
            // 
            this.cbCalculationType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCalculationType.FormattingEnabled = true;
            resources.ApplyResources(this.cbCalculationType, "cbCalculationType");
            this.cbCalculationType.Name = "cbCalculationType";
            this.cbCalculationType.SelectedIndexChanged += new System.EventHandler(this.Handle_cbCalc_SelectedIndexChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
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
            // lbFormula
            // 
            resources.ApplyResources(this.lbFormula, "lbFormula");
            this.lbFormula.Name = "lbFormula";
            // 
            // tbCountFormula
            // 
            resources.ApplyResources(this.tbCountFormula, "tbCountFormula");
            this.tbCountFormula.Name = "tbCountFormula";
            // 
            // btnCountFormula
            // 
            resources.ApplyResources(this.btnCountFormula, "btnCountFormula");
            this.btnCountFormula.Name = "btnCountFormula";
            this.btnCountFormula.UseVisualStyleBackColor = true;
            this.btnCountFormula.Click += new System.EventHandler(this.Handle_btnCountFormula_Click);
            // 
            // cbRelationType
            // 
            this.cbRelationType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRelationType.FormattingEnabled = true;
            resources.ApplyResources(this.cbRelationType, "cbRelationType");
            this.cbRelationType.Name = "cbRelationType";
            this.cbRelationType.SelectedIndexChanged += new System.EventHandler(this.Handle_cbRelationType_SelectedIndexChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // cbMatchColSource
            // 
            this.cbMatchColSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMatchColSource.FormattingEnabled = true;
            resources.ApplyResources(this.cbMatchColSource, "cbMatchColSource");
            this.cbMatchColSource.Name = "cbMatchColSource";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // cbMatchColTarget
            // 
            this.cbMatchColTarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMatchColTarget.FormattingEnabled = true;
            resources.ApplyResources(this.cbMatchColTarget, "cbMatchColTarget");
            this.cbMatchColTarget.Name = "cbMatchColTarget";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // cbSourceColumns
            // 
            this.cbSourceColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSourceColumns.FormattingEnabled = true;
            resources.ApplyResources(this.cbSourceColumns, "cbSourceColumns");
            this.cbSourceColumns.Name = "cbSourceColumns";
            this.cbSourceColumns.SelectedIndexChanged += new System.EventHandler(this.Handle_cbSourceColumns_SelectedIndexChanged);
            // 
            // cbSourceLayers
            // 
            this.cbSourceLayers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSourceLayers.FormattingEnabled = true;
            resources.ApplyResources(this.cbSourceLayers, "cbSourceLayers");
            this.cbSourceLayers.Name = "cbSourceLayers";
            this.cbSourceLayers.SelectedIndexChanged += new System.EventHandler(this.Handle_cbSourceLayers_SelectedIndexChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.ckbAdvanced);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Controls.Add(this.btnOk);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // ckbAdvanced
            // 
            resources.ApplyResources(this.ckbAdvanced, "ckbAdvanced");
            this.ckbAdvanced.Name = "ckbAdvanced";
            this.ckbAdvanced.UseVisualStyleBackColor = true;
            this.ckbAdvanced.CheckedChanged += new System.EventHandler(this.Handle_ckbAdvanced_CheckedChanged);
            // 
            // frmGetLinkConfig
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.cbMatchColTarget);
            this.Controls.Add(this.cbCalculationType);
            this.Controls.Add(this.tbCountFormula);
            this.Controls.Add(this.cbMatchColSource);
            this.Controls.Add(this.btnCountFormula);
            this.Controls.Add(this.cbRelationType);
            this.Controls.Add(this.cbSourceColumns);
            this.Controls.Add(this.cbSourceLayers);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lbFormula);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "frmGetLinkConfig";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
