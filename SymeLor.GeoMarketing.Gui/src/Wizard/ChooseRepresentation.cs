/*
 * Lets the user pick how the Huff results are shown: one location, all locations, only the
 * selected locations, or, for the Huff method only, a what-if scenario with new and closing
 * locations. ShowStep rebuilds the option list from the shared HuffHandler, and
 * SelectedIndexChanged switches the controls that belong to each option. ValidateStep writes the
 * choices back into the handler and checks that the chosen name column gives every relevant
 * location a non-empty, unique name. OnBack stores the choices without those checks. The what-if
 * edits are made in two modal dialogs and held in local arrays until ValidateStep or OnBack copies
 * them to the handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared.Huff;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    internal partial class ChooseRepresentation : BaseInteriorStep
    {
        /// <summary>
        /// Handler shared with the other wizard steps; it must be set before the step is shown,
        /// because every handler and helper here dereferences it.
        /// </summary>
        private HuffHandler _HuffHandler;
        /// <summary>
        /// Last screen position of the new-locations dialog; Point.Empty means it was never
        /// confirmed, so the dialog opens centred.
        /// </summary>
        private Point _newLocationsFormLocation = Point.Empty;
        /// <summary>
        /// Last screen position of the closing-locations dialog, with the same Point.Empty rule as
        /// the new-locations position.
        /// </summary>
        private Point _closingLocationsFormLocation = Point.Empty;
        /// <summary>
        /// Working copy of the what-if new locations; the dialogs replace it, and it reaches the
        /// handler only in ValidateStep or RememberSettingsOnBack.
        /// </summary>
        private Location[] _newLocations = new Location[0];
        /// <summary>
        /// Working copy of the closing locations, handled like the new locations; both start as
        /// empty arrays so that Length checks work before the step is first shown.
        /// </summary>
        private int[] _closingLocations = new int[0];
        /// <summary>
        /// Combo index of the one-location option; all four index fields use -1 for an option that
        /// is not offered.
        /// </summary>
        private int _OneLocation = -1;
        /// <summary>
        /// Options are added conditionally, so these indices vary: with the Huff method and a
        /// selection they are what-if 0, one 1, all 2, selected 3, and with another method and no
        /// selection one 0, all 1, while what-if and selected stay -1.
        /// </summary>
        private int _AllLocations = -1;
        private int _SelectedLocations = -1;
        private int _WhatIfScenario = -1;

        public ChooseRepresentation()
        {
            InitializeComponent();
            InitStrings();
        }

        private void InitStrings()
        {
            StepTitle = GuiManager.StringTable.Get("Huff_ChooseRepresentation_StepTitle");
            StepDescription = GuiManager.StringTable.Get("Huff_ChooseRepresentation_StepDescription");
        }

        #region Properties

        public HuffHandler HuffHandler
        {
            get { return _HuffHandler; }
            set { _HuffHandler = value; }
        }
        #endregion

        #region Event-Handlers

        /// <summary>
        /// Runs each time the step appears and rebuilds everything from the handler's current
        /// state, because the calculation method or the layer selection may have changed since the
        /// last visit.
        /// </summary>
        private void ChooseRepresentation_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                // Get columns and initialize representation layout for available locations
                ShowSourceNameColumns();
                cbRepresentationType.Items.Clear();
                cbRepresentationType.ResetText();
                cbRepresentationType.SelectedIndex = -1;
                // These two are reset because they are only reassigned when their option is
                // actually added; a stale value could otherwise match a real combo index.
                _WhatIfScenario = -1;
                _SelectedLocations = -1;
                // The what-if option is offered only for the Huff method, and because it is added
                // first it always gets index 0 when present.
                if (_HuffHandler.CalculationMethod == CalculationMethods.Huff)
                {
                    _WhatIfScenario = cbRepresentationType.Items.Add(GuiManager.StringTable.Get("Huff_WhatIfScenario"));
                }
                _OneLocation = cbRepresentationType.Items.Add(GuiManager.StringTable.Get("Huff_OneLocationRepresentation"));
                _AllLocations = cbRepresentationType.Items.Add(GuiManager.StringTable.Get("Huff_AllLocationsRepresentation"));
                // The selected-locations option is offered only while the source layer has a
                // selection.
                if (_HuffHandler.SourceLayer.IsAnySelected())
                {
                    _SelectedLocations = cbRepresentationType.Items.Add(GuiManager.StringTable.Get("Huff_SelectedLocationsRepresentation"));
                }
                // Restores the previous choice in priority order: a chosen location, then what-if
                // (Huff only), then selection (only if something is still selected), else all
                // locations. Setting SelectedIndex fires SelectedIndexChanged, which lays out the
                // dependent controls.
                if (_HuffHandler.RepresentationType.ChosenLocation > -1)
                {
                    cbRepresentationType.SelectedIndex = _OneLocation;
                }
                else if (_HuffHandler.IsWhatIfScenario && _HuffHandler.CalculationMethod == CalculationMethods.Huff)
                {
                    cbRepresentationType.SelectedIndex = _WhatIfScenario;
                }
                else if (_HuffHandler.RepresentationType.Selection && _HuffHandler.SourceLayer.IsAnySelected())
                {
                    cbRepresentationType.SelectedIndex = _SelectedLocations;
                }
                else
                {
                    cbRepresentationType.SelectedIndex = _AllLocations;
                }
                // These are copied after the selection is set, so the dialogs start from the
                // handler's stored what-if lists.
                _newLocations = _HuffHandler.NewLocations;
                _closingLocations = _HuffHandler.ClosingLocations;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// The cbChoose combo is reused: it lists the locations for the one-location option, offers
        /// a colour profile for the all and selected options, and is hidden for what-if, which
        /// shows the two dialog buttons instead.
        /// </summary>
        private void cbRepresentationType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbRepresentationType.SelectedIndex == _OneLocation)
            {
                lChooseLocation.Visible = true;
                lChooseLocation.Text = GuiManager.StringTable.Get("Huff_ChooseLocation");
                cbChoose.Visible = true;
                toolTip1.SetToolTip(cbChoose, GuiManager.StringTable.Get("Huff_ChooseOneLocation"));
                ShowPossibleSources();
                bNewLocations.Visible = false;
                bClosingLocations.Visible = false;
                lClosingLocations.Visible = false;
            }
            else if (cbRepresentationType.SelectedIndex == _AllLocations || cbRepresentationType.SelectedIndex == _SelectedLocations)
            {
                lChooseLocation.Text = GuiManager.StringTable.Get("Huff_ChooseColorProfile");
                lChooseLocation.Visible = true;
                cbChoose.Visible = true;
                toolTip1.SetToolTip(cbChoose, GuiManager.StringTable.Get("Huff_ChooseColors"));
                // Item order matters: index 0 (different colours per location) maps to
                // ColorPerLocation true and index 1 to false when the choice is read back in
                // ValidateStep and RememberSettingsOnBack.
                cbChoose.Items.Clear();
                cbChoose.Items.Add(GuiManager.StringTable.Get("Huff_DifferentLocationColors"));
                cbChoose.Items.Add(GuiManager.StringTable.Get("Huff_SameLocationColors"));
                if (_HuffHandler.RepresentationType.ColorPerLocation)
                {
                    cbChoose.SelectedIndex = 0;
                }
                else
                {
                    cbChoose.SelectedIndex = 1;
                }
                bNewLocations.Visible = false;
                bClosingLocations.Visible = false;
                lClosingLocations.Visible = false;
            }
            else if (cbRepresentationType.SelectedIndex == _WhatIfScenario)
            {
                cbChoose.Visible = false;
                lChooseLocation.Text = GuiManager.StringTable.Get("Huff_NewLocationsAndRelocations");
                lChooseLocation.Visible = true;
                bNewLocations.Visible = true;
                lClosingLocations.Text = GuiManager.StringTable.Get("Huff_ClosingLocations");
                lClosingLocations.Visible = true;
                bClosingLocations.Visible = true;
            }
        }

        /// <summary>
        /// Fills the name-column combo with the attribute columns of the source layer and
        /// preselects the one whose ColumnID equals the handler's SourceIDColumn, otherwise the
        /// first. The layer is loaded only while the columns are read.
        /// </summary>
        private void ShowSourceNameColumns()
        {
            cbSourceNameColumn.Items.Clear();
            cbSourceNameColumn.ResetText();
            cbSourceNameColumn.SelectedIndex = -1;
            _HuffHandler.Load(_HuffHandler.SourceLayer);
            int id = 0;
            for (int i = 0; i < _HuffHandler.SourceLayer.Columns.Count; i++)
            {
                if (_HuffHandler.SourceLayer.Columns[i].Type == LayerColumnType.Attribute)
                {
                    int columnId = _HuffHandler.SourceLayer.Columns[i].InternalColumn.ColumnID;
                    if (_HuffHandler.SourceIDColumn == _HuffHandler.SourceLayer.Columns[i].InternalColumn.ColumnID)
                    {
                        // The combo position is stored rather than i, because non-attribute
                        // columns are skipped; for columns [geometry, name, id] with
                        // SourceIDColumn on "id", i is 2 but id becomes 1.
                        id = cbSourceNameColumn.Items.Count;
                    }
                    string wrapperName = _HuffHandler.SourceLayer.Columns[i].Name;
                    cbSourceNameColumn.Items.Add(new SourceNameColumnWrapper(wrapperName, columnId));
                }
            }
            if (cbSourceNameColumn.Items.Count > 0)
            {
                // Setting SelectedIndex can fire cbSourceNameColumn_SelectedIndexChanged, which
                // rebuilds the location list in one-location mode.
                cbSourceNameColumn.SelectedIndex = id;
            }
            _HuffHandler.Close(_HuffHandler.SourceLayer);
            // Rebuilds the location list with the newly filled name column when the one-location
            // option is currently selected.
            if (cbRepresentationType.SelectedIndex == _OneLocation)
            {
                ShowPossibleSources();
            }
        }

        /// <summary>
        /// Lists every source object in cbChoose, sorted alphabetically by its value in the chosen
        /// name column, and keeps each object's index with its entry so the choice survives the
        /// sorting. If no name column is selected, unboxing the null SelectedItem throws, and the
        /// catch below handles it.
        /// </summary>
        private void ShowPossibleSources()
        {
            lChooseLocation.Text = GuiManager.StringTable.Get("Huff_ChooseLocation");
            cbChoose.Items.Clear();
            cbChoose.ResetText();
            cbChoose.SelectedIndex = -1;
            _HuffHandler.Load(_HuffHandler.SourceLayer);
            _HuffHandler.SourceLayer.StartTransaction("");
            try
            {
                Column currentColumn = null;
                for (int i = 0; i < _HuffHandler.SourceLayer.Columns.Count; i++)
                {
                    if (_HuffHandler.SourceLayer.Columns[i].InternalColumn.ColumnID == ((SourceNameColumnWrapper)cbSourceNameColumn.SelectedItem).ColumnID)
                    {
                        currentColumn = _HuffHandler.SourceLayer.Columns[i];
                        break;
                    }
                }
                int id = 0;
                if (currentColumn != null)
                {
                    List<string> names = new List<string>();
                    // Starts as the identity mapping; Array.Sort(keys, items) reorders it along
                    // with the names, so sortedIndices[k] is the object index of the k-th name.
                    // For names ["Ulm","Bonn","Aachen"], sortedNames becomes
                    // ["Aachen","Bonn","Ulm"] and sortedIndices becomes [2,1,0].
                    int[] sortedIndices = new int[HuffHandler.SourceLayer.ObjectCount];
                    for (int i = 0; i < HuffHandler.SourceLayer.ObjectCount; i++)
                    {
                        sortedIndices[i] = i;
                        string layerName = _HuffHandler.SourceLayer.GetFormattedValue(i, currentColumn.Index);
                        if (string.IsNullOrEmpty(layerName))
                        {
                            // Empty values get a placeholder text so every object still has a
                            // visible entry in the list.
                            layerName = GuiManager.StringTable.Get("Huff_NoNameSource");
                        }
                        names.Add(layerName);
                    }
                    string[] sortedNames = names.ToArray();
                    Array.Sort(sortedNames, sortedIndices);
                    for (int i = 0; i < HuffHandler.SourceLayer.ObjectCount; i++)
                    {
                        // Preselects the stored location only when the displayed column is the
                        // handler's SourceIDColumn; otherwise id stays 0 and the first entry is
                        // selected.
                        if (currentColumn != null && _HuffHandler.SourceIDColumn == currentColumn.InternalColumn.ColumnID && _HuffHandler.RepresentationType.ChosenLocation == sortedIndices[i])
                        {
                            id = cbChoose.Items.Count;
                        }
                        cbChoose.Items.Add(new LocationWrapper(sortedIndices[i], sortedNames[i]));
                    }
                }
                if (cbChoose.Items.Count > 0)
                {
                    cbChoose.SelectedIndex = id;
                }
            }
            catch
            {
                _HuffHandler.SourceLayer.RollbackTransaction();
            }
            finally
            {
                _HuffHandler.SourceLayer.CommitTransaction();
            }

            _HuffHandler.Close(_HuffHandler.SourceLayer);
        }

        /// <summary>
        /// Going back stores the current choices so they reappear when the step is shown again,
        /// without running the validation.
        /// </summary>
        protected override void OnBack()
        {
            RememberSettingsOnBack();
            base.OnBack();
        }

        /// <summary>
        /// Mirrors ValidateStep without its checks. Any exception is swallowed, so going back is
        /// never blocked.
        /// </summary>
        private void RememberSettingsOnBack()
        {
            try
            {
                // Cleared first and set again only when what-if is chosen; the new and closing
                // lists are handed over only in that case.
                _HuffHandler.IsWhatIfScenario = false;
                if (cbRepresentationType.SelectedIndex == _WhatIfScenario)
                {
                    _HuffHandler.IsWhatIfScenario = true;
                    _HuffHandler.NewLocations = _newLocations;
                    _HuffHandler.ClosingLocations = _closingLocations;
                }
                if (cbSourceNameColumn.SelectedItem != null)
                {
                    _HuffHandler.SourceIDColumn = ((SourceNameColumnWrapper)cbSourceNameColumn.SelectedItem).ColumnID;
                }
                // A fresh RepresentationType replaces the handler's, with defaults of no
                // selection, no chosen location (-1), no colour per location and the layer name as
                // its name.
                RepresentationType representationType = new RepresentationType();
                if (cbRepresentationType.SelectedIndex == _SelectedLocations)
                {
                    representationType.Selection = true;
                }
                else
                {
                    representationType.Selection = false;
                }
                representationType.ColorPerLocation = false;
                representationType.ChosenLocation = -1;
                representationType.Name = _HuffHandler.SourceLayer.Name;
                if (cbRepresentationType.SelectedItem != null && cbRepresentationType.SelectedIndex == _OneLocation && cbChoose.SelectedItem != null)
                {
                    representationType.ChosenLocation = ((LocationWrapper)cbChoose.SelectedItem).ObjectId;
                    representationType.Name = ((LocationWrapper)cbChoose.SelectedItem).Name;
                }
                else if (cbRepresentationType.SelectedItem != null)
                {
                    if (cbRepresentationType.SelectedIndex == _AllLocations || cbRepresentationType.SelectedIndex == _SelectedLocations)
                    {
                        // cbChoose index 0 gives ColorPerLocation true; any other index, including
                        // -1 for no choice, gives false.
                        int chooseIndex = cbChoose.SelectedIndex == 0 ? 0 : 1;
                        representationType.ColorPerLocation = chooseIndex == 0 ? true : false;
                    }
                }
                _HuffHandler.RepresentationType = representationType;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the representation from the controls, copies it into the handler, then checks the
        /// name column. Setting e.Cancel keeps the wizard on this step. The checks run in order:
        /// what-if needs changes, one-location needs a chosen entry, then the names must be valid.
        /// </summary>
        private void ChooseRepresentation_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                RepresentationType representationType = new RepresentationType();
                if (cbRepresentationType.SelectedIndex == _SelectedLocations)
                {
                    representationType.Selection = true;
                }
                else
                {
                    representationType.Selection = false;
                }
                _HuffHandler.IsWhatIfScenario = false;
                if (_HuffHandler.CalculationMethod == CalculationMethods.Huff && cbRepresentationType.SelectedIndex == _WhatIfScenario)
                {
                    // At least one change is required: 0 new and 0 closing locations cancels,
                    // while 1 new and 0 closing passes.
                    if (_closingLocations == null || _newLocations == null || (_closingLocations.Length + _newLocations.Length) == 0)
                    {
                        GuiMessages.ShowHint(GuiManager.StringTable.Get("LocationChangesNotDefined"));
                        e.Cancel = true;
                        return;
                    }
                    this.HuffHandler.IsWhatIfScenario = true;
                    this.HuffHandler.NewLocations = _newLocations;
                    this.HuffHandler.ClosingLocations = _closingLocations;
                }
                representationType.ChosenLocation = -1;
                representationType.Name = _HuffHandler.SourceLayer.Name;
                if (cbRepresentationType.SelectedItem != null && cbRepresentationType.SelectedIndex == _OneLocation && cbChoose.SelectedItem != null)
                {
                    representationType.ChosenLocation = ((LocationWrapper)cbChoose.SelectedItem).ObjectId;
                    representationType.Name = ((LocationWrapper)cbChoose.SelectedItem).Name;
                }
                representationType.ColorPerLocation = false;
                if (cbRepresentationType.SelectedItem != null)
                {
                    if (cbRepresentationType.SelectedIndex == _AllLocations || cbRepresentationType.SelectedIndex == _SelectedLocations)
                    {
                        int chooseIndex = cbChoose.SelectedIndex == 0 ? 0 : 1;
                        representationType.ColorPerLocation = chooseIndex == 0 ? true : false;
                    }
                }
                // Cancels before RepresentationType and SourceIDColumn are written, so the handler
                // keeps its earlier values in this case.
                if (cbRepresentationType.SelectedItem != null && cbRepresentationType.SelectedIndex == _OneLocation && representationType.ChosenLocation < 0)
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("LocationNotProperlyChosen"));
                    e.Cancel = true;
                    return;
                }
                // Written before the name check, so the handler holds the new representation and
                // column even if the check below cancels.
                _HuffHandler.RepresentationType = representationType;
                if (cbSourceNameColumn.SelectedItem != null)
                {
                    _HuffHandler.SourceIDColumn = ((SourceNameColumnWrapper)cbSourceNameColumn.SelectedItem).ColumnID;
                }
                bool sourceIdColumnOk = true;
                // A negative SourceIDColumn means no column was ever chosen, so the layer is not
                // read at all.
                if (_HuffHandler.SourceIDColumn < 0)
                {
                    sourceIdColumnOk = false;
                }
                if (sourceIdColumnOk)
                {
                    _HuffHandler.Load(_HuffHandler.SourceLayer);
                    _HuffHandler.SourceLayer.StartTransaction("");
                    try
                    {
                        Column currentColumn = null;
                        for (int i = 0; i < _HuffHandler.SourceLayer.Columns.Count; i++)
                        {
                            if (_HuffHandler.SourceLayer.Columns[i].InternalColumn.ColumnID == _HuffHandler.SourceIDColumn)
                            {
                                currentColumn = _HuffHandler.SourceLayer.Columns[i];
                                break;
                            }
                        }
                        // For a single chosen location, only that object's name must be non-empty.
                        // The stored index is converted with SortedIndexToUnsortedIndex_Impl
                        // before InternalColumn is read, as in GetLocationNames.
                        if (_HuffHandler.RepresentationType.ChosenLocation > -1)
                        {
                            int unsortedIndex = _HuffHandler.SourceLayer.InternalLayer.SortedIndexToUnsortedIndex_Impl(_HuffHandler.RepresentationType.ChosenLocation);
                            if (string.IsNullOrEmpty((string)currentColumn.InternalColumn[unsortedIndex]))
                            {
                                sourceIdColumnOk = false;
                            }
                        }
                        else
                        {
                            // Otherwise every relevant object (all objects, or only the selected
                            // ones when Selection is set) must have a non-empty name, and all
                            // those names, together with the names of the what-if new locations,
                            // must be distinct.
                            List<string> names = new List<string>();
                            for (int i = 0; i < _HuffHandler.SourceLayer.ObjectCount; i++)
                            {
                                if (representationType.Selection == false || _HuffHandler.SourceLayer.IsSelected(i))
                                {
                                    int unsortedIndex = _HuffHandler.SourceLayer.InternalLayer.SortedIndexToUnsortedIndex_Impl(i);
                                    if (string.IsNullOrEmpty((string)currentColumn.InternalColumn[unsortedIndex]))
                                    {
                                        sourceIdColumnOk = false;
                                        break;
                                    }
                                    names.Add((string)currentColumn.InternalColumn[unsortedIndex]);
                                }
                            }
                            if (_HuffHandler.IsWhatIfScenario && this.HuffHandler.NewLocations.Length > 0)
                            {
                                //check names for unambiguity
                                for (int k = 0; k < this.HuffHandler.NewLocations.Length; k++)
                                {
                                    names.Add(this.HuffHandler.NewLocations[k].Name);
                                }
                            }
                            //check if there are ambiguous names
                            if (names.Count > 0)
                            {
                                // Sorting puts equal names next to each other, so one pass over
                                // neighbours finds any duplicate: ["A","B","A"] sorts to
                                // ["A","A","B"] and fails at k=0. Equals is case-sensitive, so "a"
                                // and "A" count as different.
                                names.Sort();
                                for (int k = 0; k < names.Count - 1; k++)
                                {
                                    if (names[k].Equals(names[k + 1]))
                                    {
                                        sourceIdColumnOk = false;
                                        break;
                                    }
                                }
                            }
                        }
                        _HuffHandler.SourceLayer.CommitTransaction();
                    }
                    catch
                    {
                        // Any exception while reading, such as a cell value that fails the string
                        // cast, also counts as an invalid name column.
                        _HuffHandler.SourceLayer.RollbackTransaction();
                        sourceIdColumnOk = false;
                    }
                    _HuffHandler.Close(_HuffHandler.SourceLayer);
                }
                if (!sourceIdColumnOk)
                {
                    // One hint covers every name-column failure: no column, empty name, duplicate
                    // name or read error.
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("Huff_SourceLayerIDColumnNotProperlySet"));
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                // Unexpected errors also keep the wizard on this step.
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Rebuilds the location list when the name column changes, because the entries are
        /// labelled and sorted by that column; this happens only in one-location mode.
        /// </summary>
        private void cbSourceNameColumn_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbRepresentationType.SelectedIndex == _OneLocation)
            {
                ShowPossibleSources();
            }
        }

        /// <summary>
        /// Opens the dialog for new what-if locations. It needs valid names from the selected
        /// column and a geocoder whose project name equals the routing project's name; if several
        /// geocoders match, the last one wins.
        /// </summary>
        private void bNewLocations_Click(object sender, EventArgs e)
        {
            bool sourceIdColumnOk = true;
            string[] locationNames = GetLocationNames(ref sourceIdColumnOk);
            if (!sourceIdColumnOk)
            {
                GuiMessages.ShowHint(GuiManager.StringTable.Get("Huff_SourceLayerIDColumnNotProperlySet"));
                return;
            }
            IAddressLocator[] availableLocators = GuiComponentAccessor.Instance.RegioApplication.GeocoderApi.GetAvailableGeocoders();
            IAddressLocator locator = null;
            foreach (IAddressLocator locatorHelp in availableLocators)
            {
                if (locatorHelp.InternalGeocoder.Project.Name == _HuffHandler.RoutingProject.InternalProject.Name)
                {
                    locator = locatorHelp;
                }
            }
            if(locator == null)
            {
                GuiMessages.ShowHint(GuiManager.StringTable.Get("Huff_GeocoderNotFound"));
                return;
            }
            frmNewLocations newLocationsForm = new frmNewLocations();
            // The last argument is true only when the handler has an attraction column with an ID
            // above 0.
            newLocationsForm.Initialize(_newLocations, locationNames, _closingLocations, locator, _HuffHandler.AttractionColumnID > 0);
            // The first opening is centred; later openings reuse the position saved from the last
            // confirmed dialog.
            if (_newLocationsFormLocation.Equals(Point.Empty))
            {
                newLocationsForm.StartPosition = FormStartPosition.CenterScreen;
            }
            else
            {
                newLocationsForm.StartPosition = FormStartPosition.Manual;
                newLocationsForm.Location = _newLocationsFormLocation;
            }
            if (newLocationsForm.ShowDialog(this) == DialogResult.OK)
            {
                // Only OK replaces the working list and saves the position; Cancel leaves both
                // unchanged.
                _newLocations = newLocationsForm.GetNewLocations();
                _newLocationsFormLocation = newLocationsForm.Location;
            }
            newLocationsForm.Close();
            newLocationsForm.Dispose();
        }

        /// <summary>
        /// Opens the dialog for closing locations. It gets the current closing indices, the
        /// relocation indices of the working new locations and the location names.
        /// </summary>
        private void bClosingLocations_Click(object sender, EventArgs e)
        {
            bool sourceIdColumnOk = true;
            string[] locationNames = GetLocationNames(ref sourceIdColumnOk);
            if (!sourceIdColumnOk)
            {
                GuiMessages.ShowHint(GuiManager.StringTable.Get("Huff_SourceLayerIDColumnNotProperlySet"));
                return;
            }
            frmClosingLocations closingLocationsForm = new frmClosingLocations();
            // Built from the working _newLocations, so relocations just made in the new-locations
            // dialog show up here before validation; only indices above -1 are passed.
            List<int> relocations = new List<int>();
            foreach (Location location in _newLocations)
            {
                if (location.RelocationIndex > -1)
                {
                    relocations.Add(location.RelocationIndex);
                }
            }
            closingLocationsForm.Initialize(_closingLocations, relocations.ToArray(), locationNames);
            if (_closingLocationsFormLocation.Equals(Point.Empty))
            {
                closingLocationsForm.StartPosition = FormStartPosition.CenterScreen;
            }
            else
            {
                closingLocationsForm.StartPosition = FormStartPosition.Manual;
                closingLocationsForm.Location = _closingLocationsFormLocation;
            }
            if (closingLocationsForm.ShowDialog(this) == DialogResult.OK)
            {
                _closingLocations = closingLocationsForm.GetClosingLocations();
                _closingLocationsFormLocation = closingLocationsForm.Location;
            }
            closingLocationsForm.Close();
            closingLocationsForm.Dispose();
        }

        /// <summary>
        /// Returns each source object's name in sorted order, read from the column currently
        /// selected in the combo rather than the handler's SourceIDColumn. It only ever sets the
        /// flag to false: for no column, a column not found, an empty name or an exception. The
        /// array can then be null or partly filled, so callers start the flag as true and check it
        /// before using the result.
        /// </summary>
        private string[] GetLocationNames(ref bool sourceIdColumnOk)
        {
            int nameColumn = -1;
            if (cbSourceNameColumn.SelectedItem != null)
            {
                nameColumn = ((SourceNameColumnWrapper)cbSourceNameColumn.SelectedItem).ColumnID;
            }
            if (nameColumn < 0)
            {
                sourceIdColumnOk = false;
            }
            string[] locationNames = null;
            if (sourceIdColumnOk)
            {
                _HuffHandler.Load(_HuffHandler.SourceLayer);
                _HuffHandler.SourceLayer.StartTransaction("");
                try
                {
                    Column currentColumn = null;
                    for (int i = 0; i < _HuffHandler.SourceLayer.Columns.Count; i++)
                    {
                        if (_HuffHandler.SourceLayer.Columns[i].InternalColumn.ColumnID == nameColumn)
                        {
                            currentColumn = _HuffHandler.SourceLayer.Columns[i];
                            break;
                        }
                    }
                    if (currentColumn == null)
                    {
                        sourceIdColumnOk = false;
                    }
                    else
                    {
                        locationNames = new string[_HuffHandler.SourceLayer.ObjectCount];
                        for (int i = 0; i < _HuffHandler.SourceLayer.ObjectCount; i++)
                        {
                            // Maps the display position i to the raw storage index that
                            // InternalColumn is indexed by.
                            int unsortedIndex = _HuffHandler.SourceLayer.InternalLayer.SortedIndexToUnsortedIndex_Impl(i);
                            string locationName = (string)currentColumn.InternalColumn[unsortedIndex];
                            if(string.IsNullOrEmpty(locationName))
                            {
                                sourceIdColumnOk = false;
                                break;
                            }
                            locationNames[i] = locationName;
                        }
                    }
                    _HuffHandler.SourceLayer.CommitTransaction();
                }
                catch
                {
                    _HuffHandler.SourceLayer.RollbackTransaction();
                    sourceIdColumnOk = false;
                }
                _HuffHandler.Close(_HuffHandler.SourceLayer);
            }
            return locationNames;
        }
        #endregion

        #region Helper structs and classes
        /// <summary>
        /// Combo entry for one source object. ToString returns Name so the combo shows it, and
        /// ObjectId holds the object index from ShowPossibleSources, which is later stored as
        /// ChosenLocation.
        /// </summary>
        internal struct LocationWrapper
        {
            public string Name;
            public int ObjectId;
            public LocationWrapper(int sortedIndex, string name)
            {
                Name = name;
                ObjectId = sortedIndex;
            }
            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Combo entry for an attribute column, showing its Name and carrying the ColumnID that is
        /// compared with and stored into the handler's SourceIDColumn.
        /// </summary>
        internal struct SourceNameColumnWrapper
        {
            public string Name;
            public int ColumnID;
            public SourceNameColumnWrapper(string name, int columnID)
            {
                Name = name;
                ColumnID = columnID;
            }
            public override string ToString()
            {
                return Name;
            }
        }
        #endregion
    }
}
