/*
 * Wizard step that lets the user pick a location layer, an attraction or market-share column, a
 * competitor column and the value in that column that marks own locations, and stores these
 * choices on a shared HuffHandler. The combos fill in a chain: choosing a layer refills the
 * attraction and competitor combos from the layer's columns, and choosing a competitor column
 * refills the own-location combo from the values GetCharacteristicValues returns for it. Each read
 * of layer data sits between HuffHandler.Load and a Close in a finally block. Choices reach the
 * handler from the selection-change handlers, when going back and when the step is validated. IDs
 * and names already stored on the handler decide what is preselected when a combo is filled again.
 */
namespace SymeLor.GeoMarketing.Gui.Wizard
{
    using SymeLor.GeoMarketing;
    using SymeLor.GeoMarketing.Api;
    using LayerType = SymeLor.GeoMarketing.Api.LayerType;
    using SymeLor.GeoMarketing.Gui;
    using SymeLor.GeoMarketing.Shared;
    using SymeLor.GeoMarketing.Shared.Huff;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    internal class ChooseLayers2 : BaseInteriorStep
    {
        /// <summary>
        /// Holds every choice made on this step and gives access to the layers. It must be assigned
        /// through HuffHandler before the step is shown, because InitStrings and the combo fill
        /// methods use it without a null check.
        /// </summary>
        private SymeLor.GeoMarketing.Gui.Wizard.HuffHandler _HuffHandler;
        private IContainer components;
        /// <summary>
        /// Under Huff or FixMarketShare, index 0 holds a fixed text entry rather than a column,
        /// which is why the code reads a column from this combo only when SelectedIndex is greater
        /// than 0.
        /// </summary>
        private ComboBox cbAttractionColumn;
        private ComboBox cbSourceLayer;
        private Label attractionColumnLabel;
        private Label sourceLayerLabel;
        private Label lCompetitors;
        private ComboBox cbCompetitorsColumn;
        private ComboBox cbOwnLocations;
        private Label lOwnLocations;
        private ToolTip toolTip1;

        public ChooseLayers2()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Picks the description text by calculation method. It runs on every ShowStep, so a method
        /// changed on an earlier step is reflected when this step is shown again.
        /// </summary>
        private void InitStrings()
        {
            base.StepTitle = GuiManager.StringTable.Get("Huff_ChooseLayers2_StepTitle");
            if (this._HuffHandler.CalculationMethod == CalculationMethods.Huff)
            {
                base.StepDescription = GuiManager.StringTable.Get("Huff_ChooseLayers2_StepDescription_Huff");
            }
            else
            {
                base.StepDescription = GuiManager.StringTable.Get("Huff_ChooseLayers2_StepDescription_FixMarketShare");
            }
        }

        public HuffHandler HuffHandler
        {
            get
            {
                return this._HuffHandler;
            }
            set
            {
                this._HuffHandler = value;
            }
        }

        /// <summary>
        /// Rebuilds the competitor combo from the alphanumeric columns of the selected layer,
        /// sorted by name, then refills the own-location combo for the new selection. With no layer
        /// selected the combo stays empty and the own-location combo is not touched.
        /// </summary>
        private void UpdateCompetitionCombo()
        {
            this.cbCompetitorsColumn.Items.Clear();
            this.cbCompetitorsColumn.ResetText();
            this.cbCompetitorsColumn.SelectedIndex = -1;
            if (this.cbSourceLayer.SelectedItem != null)
            {
                Layer item = (Layer)this.cbSourceLayer.SelectedItem;
                try
                {
                    this._HuffHandler.Load(item);
                    Column[] columnArray = item.Columns.ToArray();
                    string[] items = new string[columnArray.Length];
                    for (int j = 0; j < columnArray.Length; j++)
                    {
                        items[j] = columnArray[j].Name;
                    }
                    // Sorts the column array in step with the name array using natural ordering,
                    // so for example "Col2" comes before "Col10".
                    Array.Sort<string, Column>(items, columnArray, new NaturalStringComparer());
                    int preselectedIndex = -1;
                    for (int k = 0; k < columnArray.Length; k++)
                    {
                        Column col = columnArray[k];
                        ColumnWrapper wrapper = new ColumnWrapper(col);
                        if (col.Type == LayerColumnType.Alphanumeric)
                        {
                            // Only alphanumeric columns can mark competitors. A stored competition
                            // column always wins the preselection, because this branch overwrites
                            // preselectedIndex.
                            if (col.InternalColumn.ColumnID == this.HuffHandler.CompetitionColumnID)
                            {
                                preselectedIndex = this.cbCompetitorsColumn.Items.Count;
                            }
                            else if (col.IsIdColumn && (preselectedIndex == -1))
                            {
                                preselectedIndex = this.cbCompetitorsColumn.Items.Count;
                            }
                            this.cbCompetitorsColumn.Items.Add(wrapper);
                        }
                    }
                    // With an empty combo, SelectedIndex is left at -1 from the reset above.
                    if (this.cbCompetitorsColumn.Items.Count > 0)
                    {
                        // If neither a stored column nor an ID column was found, preselectedIndex is still -1
                        // and nothing is selected.
                        this.cbCompetitorsColumn.SelectedIndex = preselectedIndex;
                    }
                }
                finally
                {
                    // Close runs even if loading or reading the columns throws, so each Load is
                    // paired with a Close.
                    this._HuffHandler.Close(item);
                }
                // Called outside the try so the layer is already closed when
                // UpdateOwnLocationCombo opens it again.
                this.UpdateOwnLocationCombo();
            }
        }

        /// <summary>
        /// Fills the own-location combo with the values of the selected competitor column,
        /// converted to strings and sorted naturally. It does nothing past the reset when no
        /// competitor column is selected. The stored OwnLocationsString is preselected if present.
        /// </summary>
        private void UpdateOwnLocationCombo()
        {
            this.cbOwnLocations.Items.Clear();
            this.cbOwnLocations.ResetText();
            this.cbOwnLocations.SelectedIndex = -1;
            int preselectedIndex = 0;
            if (this.cbCompetitorsColumn.SelectedItem != null)
            {
                Layer item = (Layer)this.cbSourceLayer.SelectedItem;
                try
                {
                    bool incomplete;
                    int[] nums;
                    this._HuffHandler.Load(item);
                    ColumnCollection columns = item.Columns;
                    ColumnWrapper wrapper = (ColumnWrapper)this.cbCompetitorsColumn.SelectedItem;
                    // The column is looked up in the collection by the string form of its ID,
                    // taken from the wrapper chosen in the competitor combo.
                    Column column = columns[wrapper.ColumnID.ToString()];
                    object[] characteristicValues = item.GetCharacteristicValues(column.Key, 0x186a0, false, out incomplete);
                    // Null values become empty strings, so the sort and the Equals check below
                    // never see null.
                    string[] items = Array.ConvertAll<object, string>(characteristicValues, new Converter<object, string>(this.ConvertObjectToString));
                    Array.Sort<string>(items, new NaturalStringComparer());
                    for (int j = 0; j < items.Length; j++)
                    {
                        string str = items[j];
                        // The stored own-locations value is preselected if it is present.
                        // Otherwise preselectedIndex stays 0 and the first value is selected.
                        if (str.Equals(this.HuffHandler.OwnLocationsString))
                        {
                            preselectedIndex = this.cbOwnLocations.Items.Count;
                        }
                        this.cbOwnLocations.Items.Add(str);
                    }
                    if (this.cbOwnLocations.Items.Count > 0)
                    {
                        this.cbOwnLocations.SelectedIndex = preselectedIndex;
                    }
                }
                finally
                {
                    this._HuffHandler.Close(item);
                }
            }
        }

        /// <summary>
        /// Turns a value from GetCharacteristicValues into combo text, mapping null to an empty
        /// string. A non-null value is cast to string, not formatted.
        /// </summary>
        private string ConvertObjectToString(object obj)
        {
            if (obj != null)
            {
                return (string)obj;
            }
            return string.Empty;
        }

        /// <summary>
        /// Rebuilds the attraction combo: first the fixed entry for the calculation method, then
        /// every non-alphanumeric column of the selected layer sorted by name. The column whose ID
        /// matches the stored AttractionColumnID is preselected, otherwise index 0, the fixed
        /// entry.
        /// </summary>
        private void UpdateAttractionCombo()
        {
            this.cbAttractionColumn.Items.Clear();
            this.cbAttractionColumn.ResetText();
            this.cbAttractionColumn.SelectedIndex = -1;
            Layer item = (Layer)this.cbSourceLayer.SelectedItem;
            int preselectedIndex = 0;
            try
            {
                this._HuffHandler.Load(item);
                if (this._HuffHandler.CalculationMethod == CalculationMethods.Huff)
                {
                    this.cbAttractionColumn.Items.Add(GuiManager.StringTable.Get("Huff_EqualAttraction"));
                }
                if (this._HuffHandler.CalculationMethod == CalculationMethods.FixMarketShare)
                {
                    this.cbAttractionColumn.Items.Add(GuiManager.StringTable.Get("Huff_TotalMarketShare"));
                }
                Column[] columnArray = item.Columns.ToArray();
                string[] items = new string[columnArray.Length];
                for (int j = 0; j < columnArray.Length; j++)
                {
                    items[j] = columnArray[j].Name;
                }
                Array.Sort<string, Column>(items, columnArray, new NaturalStringComparer());
                for (int k = 0; k < columnArray.Length; k++)
                {
                    Column column = columnArray[k];
                    ColumnWrapper wrapper = new ColumnWrapper(column);
                    if (column.Type != LayerColumnType.Alphanumeric)
                    {
                        if (this._HuffHandler.AttractionColumnID == column.InternalColumn.ColumnID)
                        {
                            // Items.Count already includes the fixed entry, so for example a match
                            // on the first numeric column gives index 1.
                            preselectedIndex = this.cbAttractionColumn.Items.Count;
                        }
                        this.cbAttractionColumn.Items.Add(wrapper);
                    }
                }
            }
            finally
            {
                this._HuffHandler.Close(item);
            }
            if (this.cbAttractionColumn.Items.Count > 0)
            {
                // Setting the index raises cbAttractionColumn_SelectedIndexChanged, which copies
                // the chosen column ID to the handler and clears the location arrays.
                this.cbAttractionColumn.SelectedIndex = preselectedIndex;
            }
            // After the combo is filled the stored ID is reset to -1 whatever was selected.
            // Validation and RememberSettingsOnBack read the column from the combo again, and
            // ShowStep treats -1 as a cue to rebuild this combo on the next visit.
            this._HuffHandler.AttractionColumnID = -1;
        }

        /// <summary>
        /// A new layer invalidates all column choices, so both column combos are rebuilt; the
        /// competitor rebuild also rebuilds the own-location combo. The new and closing location
        /// arrays on the handler are then reset to empty.
        /// </summary>
        private void cbSourceLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.UpdateAttractionCombo();
            this.UpdateCompetitionCombo();
            this._HuffHandler.NewLocations = new Location[0];
            this._HuffHandler.ClosingLocations = new int[0];
        }

        /// <summary>
        /// Saves the current choices before leaving, so returning to this step can preselect them
        /// even though the step was not validated.
        /// </summary>
        protected override void OnBack()
        {
            this.RememberSettingsOnBack();
            base.OnBack();
        }

        /// <summary>
        /// Unlike validation, this only overwrites handler values for which a selection exists and
        /// never resets them to -1 or null. Any exception is swallowed so going back is never
        /// blocked.
        /// </summary>
        private void RememberSettingsOnBack()
        {
            try
            {
                if (this.cbSourceLayer.SelectedItem != null)
                {
                    this._HuffHandler.SourceLayer = (Layer)this.cbSourceLayer.SelectedItem;
                }
                if (this.cbAttractionColumn.SelectedIndex > 0)
                {
                    ColumnWrapper wrapper = (ColumnWrapper)this.cbAttractionColumn.SelectedItem;
                    this._HuffHandler.AttractionColumnID = wrapper.ColumnID;
                }
                if (this.cbCompetitorsColumn.SelectedItem != null)
                {
                    ColumnWrapper wrapper2 = (ColumnWrapper)this.cbCompetitorsColumn.SelectedItem;
                    this._HuffHandler.CompetitionColumnID = wrapper2.ColumnID;
                }
                if (this.cbOwnLocations.SelectedItem != null)
                {
                    this._HuffHandler.OwnLocationsString = (string)this.cbOwnLocations.SelectedItem;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure shows a hint and cancels the step.
        /// The order is a layer with at least one object, a competitor column, a non-empty
        /// own-location value, and then the range of the attraction column.
        /// </summary>
        private void ChooseLayers2_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                // Cleared first so that an unselected layer, or one with ObjectCount 0, leaves
                // SourceLayer null and fails the check below.
                this._HuffHandler.SourceLayer = null;
                if (this.cbSourceLayer.SelectedItem != null)
                {
                    Layer sourceLayer = (Layer)this.cbSourceLayer.SelectedItem;
                    if (sourceLayer.ObjectCount > 0)
                    {
                        this._HuffHandler.SourceLayer = sourceLayer;
                    }
                }
                if (this._HuffHandler.SourceLayer == null)
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("LocationLayerNotProperlySet"));
                    e.Cancel = true;
                }
                else
                {
                    // IDs and the own-location string are reset before being read from the combos,
                    // so stale handler values cannot pass validation. The fixed entry at index 0
                    // leaves AttractionColumnID at -1.
                    this._HuffHandler.AttractionColumnID = -1;
                    if (this.cbAttractionColumn.SelectedIndex > 0)
                    {
                        ColumnWrapper wrapper = (ColumnWrapper)this.cbAttractionColumn.SelectedItem;
                        this._HuffHandler.AttractionColumnID = wrapper.ColumnID;
                    }
                    this._HuffHandler.CompetitionColumnID = -1;
                    // The own-location value is read only when a competitor column is selected,
                    // because its values come from that column.
                    this._HuffHandler.OwnLocationsString = null;
                    if (this.cbCompetitorsColumn.SelectedItem != null)
                    {
                        ColumnWrapper wrapper2 = (ColumnWrapper)this.cbCompetitorsColumn.SelectedItem;
                        this._HuffHandler.CompetitionColumnID = wrapper2.ColumnID;
                        if (this.cbOwnLocations.SelectedItem != null)
                        {
                            this._HuffHandler.OwnLocationsString = (string)this.cbOwnLocations.SelectedItem;
                        }
                    }
                    if (this._HuffHandler.CompetitionColumnID < 0)
                    {
                        GuiMessages.ShowHint(GuiManager.StringTable.Get("CompetitorsColumnNotProperlySet"));
                        e.Cancel = true;
                    }
                    else if (string.IsNullOrEmpty(this._HuffHandler.OwnLocationsString))
                    {
                        GuiMessages.ShowHint(GuiManager.StringTable.Get("CompetitorValueNotProperlySet"));
                        e.Cancel = true;
                    }
                    else
                    {
                        // Load happens before the try, so Close in the finally runs even when a
                        // range check returns early.
                        this.HuffHandler.Load(this._HuffHandler.SourceLayer);
                        try
                        {
                        // Only the column whose ID equals AttractionColumnID is checked, using its
                        // Minimum and Maximum.
                        for (int i = 0; i < this.HuffHandler.SourceLayer.Columns.Count; i++)
                        {
                            if (this.HuffHandler.SourceLayer.Columns[i].InternalColumn.ColumnID == this._HuffHandler.AttractionColumnID)
                            {
                                // Market shares must lie between 0 and 100. For example, a column
                                // with Minimum 0 and Maximum 120 is rejected.
                                if ((this._HuffHandler.CalculationMethod == CalculationMethods.FixMarketShare) && ((this.HuffHandler.SourceLayer.Columns[i].Minimum < 0M) || (this.HuffHandler.SourceLayer.Columns[i].Maximum > 100M)))
                                {
                                    GuiMessages.ShowHint(GuiManager.StringTable.Get("MarketShareColumnNotProperlySet"));
                                    e.Cancel = true;
                                    return;
                                }
                                // Under Huff only negative values are rejected. A column with
                                // Minimum -5 fails, while one with Maximum 5000 passes.
                                if ((this._HuffHandler.CalculationMethod == CalculationMethods.Huff) && (this.HuffHandler.SourceLayer.Columns[i].Minimum < 0M))
                                {
                                    GuiMessages.ShowHint(GuiManager.StringTable.Get("AttractionColumnNotProperlySet"));
                                    e.Cancel = true;
                                    return;
                                }
                            }
                        }
                        }
                        finally
                        {
                            this.HuffHandler.Close(this._HuffHandler.SourceLayer);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any unexpected error also keeps the wizard on this step.
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, exception);
            }
        }

        /// <summary>
        /// The layer combo is filled only on the first showing, when it is still empty. Later
        /// showings rebuild a column combo only when its stored ID is below 0. Labels and the
        /// attraction tooltip are then set for the current calculation method.
        /// </summary>
        private void ChooseLayers2_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                this.InitStrings();
                if (this.cbSourceLayer.Items.Count == 0)
                {
                    int preselectedIndex = 0;
                    Layer[] layerArray = this._HuffHandler.Layers.ToArray();
                    string[] items = new string[layerArray.Length];
                    for (int j = 0; j < layerArray.Length; j++)
                    {
                        items[j] = layerArray[j].Name;
                    }
                    NaturalStringComparer comparer = new NaturalStringComparer();
                    Array.Sort<string, Layer>(items, layerArray, comparer);
                    // The parallel sort above leaves layerArray in natural name order, so the
                    // combo lists location layers alphabetically.
                    for (int k = 0; k < layerArray.Length; k++)
                    {
                        // Only location layers are offered. preselectedIndex marks the layer whose name matches
                        // the stored SourceLayerName.
                        if (layerArray[k].Type == LayerType.Location)
                        {
                            if (!string.IsNullOrEmpty(this._HuffHandler.SourceLayerName))
                            {
                                if (this._HuffHandler.SourceLayerName.Equals(layerArray[k].Name))
                                {
                                    preselectedIndex = this.cbSourceLayer.Items.Count;
                                }
                            }
                            this.cbSourceLayer.Items.Add(layerArray[k]);
                        }
                    }
                    Layer layer = null;
                    // The active work layer, or failing that the active layer table, takes
                    // precedence over the stored SourceLayerName when it is a location layer.
                    MapLayer activeWorkLayer = this._HuffHandler.GuiManager.GetActiveWorkLayer();
                    if (activeWorkLayer != null)
                    {
                        layer = activeWorkLayer.Layer;
                    }
                    else
                    {
                        layer = this._HuffHandler.GuiManager.GetActiveLayerTable();
                    }
                    if ((layer != null) && (layer.Type == LayerType.Location))
                    {
                        // Selecting a layer raises cbSourceLayer_SelectedIndexChanged, which fills
                        // the attraction, competitor and own-location combos.
                        this.cbSourceLayer.SelectedItem = layer;
                    }
                    else if (this.cbSourceLayer.Items.Count > 0)
                    {
                        this.cbSourceLayer.SelectedIndex = preselectedIndex;
                    }
                    else
                    {
                        // With no location layers the combo stays unselected, so the column combos
                        // stay empty and validation will report the missing layer.
                        this.cbSourceLayer.SelectedIndex = -1;
                    }
                }
                else
                {
                    // A stored ID of 0 or more means the user's choice is still valid for the
                    // selected layer, so the combo is kept as it is.
                    if (this._HuffHandler.AttractionColumnID < 0)
                    {
                        this.UpdateAttractionCombo();
                    }
                    if (this._HuffHandler.CompetitionColumnID < 0)
                    {
                        this.UpdateCompetitionCombo();
                    }
                }
                if (this._HuffHandler.CalculationMethod == CalculationMethods.Huff)
                {
                    this.attractionColumnLabel.Text = GuiManager.StringTable.Get("Huff_AttractionColumnLabel");
                    this.toolTip1.SetToolTip(this.cbAttractionColumn, GuiManager.StringTable.Get("Huff_AttractionToolTip"));
                }
                else if (this._HuffHandler.CalculationMethod == CalculationMethods.FixMarketShare)
                {
                    this.attractionColumnLabel.Text = GuiManager.StringTable.Get("Huff_MarketShareColumnLabel");
                    this.toolTip1.SetToolTip(this.cbAttractionColumn, GuiManager.StringTable.Get("Huff_MarketShareToolTip"));
                }
                this.lCompetitors.Text = GuiManager.StringTable.Get("Huff_CompetitionColumnLabel");
                this.lOwnLocations.Text = GuiManager.StringTable.Get("Huff_OwnLocationsID");
                this.attractionColumnLabel.Visible = true;
                this.cbAttractionColumn.Visible = true;
            }
            catch (Exception exception)
            {
                GuiTools.HandleUnexpectedException(this, exception);
            }
        }

        /// <summary>
        /// Raised by user picks and by UpdateAttractionCombo setting the index. The ID is kept only
        /// for a real column under Huff or FixMarketShare; the fixed entry or any other method
        /// leaves it at -1. The location arrays are always reset to empty.
        /// </summary>
        private void cbAttractionColumn_SelectedIndexChanged(object sender, EventArgs e)
        {
            this._HuffHandler.AttractionColumnID = -1;
            if (this.cbAttractionColumn.SelectedIndex > 0)
            {
                ColumnWrapper wrapper = (ColumnWrapper)this.cbAttractionColumn.SelectedItem;
                if ((this._HuffHandler.CalculationMethod == CalculationMethods.Huff) || (this._HuffHandler.CalculationMethod == CalculationMethods.FixMarketShare))
                {
                    this._HuffHandler.AttractionColumnID = wrapper.ColumnID;
                }
            }
            this._HuffHandler.NewLocations = new Location[0];
            this._HuffHandler.ClosingLocations = new int[0];
        }

        /// <summary>
        /// Every item in this combo is a column, so any index of 0 or more is a real choice. The
        /// own-location combo is then refilled from the newly chosen column.
        /// </summary>
        private void cbCompetitorsColumn_SelectedIndexChanged(object sender, EventArgs e)
        {
            this._HuffHandler.CompetitionColumnID = -1;
            if (this.cbCompetitorsColumn.SelectedIndex >= 0)
            {
                ColumnWrapper wrapper = (ColumnWrapper)this.cbCompetitorsColumn.SelectedItem;
                this._HuffHandler.CompetitionColumnID = wrapper.ColumnID;
            }
            this.UpdateOwnLocationCombo();
        }

        /// <summary>
        /// Disposes the container that owns the tooltip, then the base step.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires the combo, ShowStep and ValidateStep
        /// handlers. The own-location combo gets no handler, because its value is read only on
        /// validation and going back. The title and description set here are replaced by
        /// InitStrings each time the step is shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ChooseLayers2));
            this.cbAttractionColumn = new ComboBox();
            this.cbSourceLayer = new ComboBox();
            this.attractionColumnLabel = new Label();
            this.sourceLayerLabel = new Label();
            this.lCompetitors = new Label();
            this.cbCompetitorsColumn = new ComboBox();
            this.cbOwnLocations = new ComboBox();
            this.lOwnLocations = new Label();
            this.toolTip1 = new ToolTip(this.components);
            base.SuspendLayout();
            resources.ApplyResources(base.Description, "Description");
            this.cbAttractionColumn.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbAttractionColumn.FormattingEnabled = true;
            resources.ApplyResources(this.cbAttractionColumn, "cbAttractionColumn");
            this.cbAttractionColumn.Name = "cbAttractionColumn";
            this.toolTip1.SetToolTip(this.cbAttractionColumn, resources.GetString("cbAttractionColumn.ToolTip"));
            this.cbAttractionColumn.SelectedIndexChanged += new EventHandler(this.cbAttractionColumn_SelectedIndexChanged);
            this.cbSourceLayer.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbSourceLayer.FormattingEnabled = true;
            resources.ApplyResources(this.cbSourceLayer, "cbSourceLayer");
            this.cbSourceLayer.Name = "cbSourceLayer";
            this.toolTip1.SetToolTip(this.cbSourceLayer, resources.GetString("cbSourceLayer.ToolTip"));
            this.cbSourceLayer.SelectedIndexChanged += new EventHandler(this.cbSourceLayer_SelectedIndexChanged);
            resources.ApplyResources(this.attractionColumnLabel, "attractionColumnLabel");
            this.attractionColumnLabel.Name = "attractionColumnLabel";
            resources.ApplyResources(this.sourceLayerLabel, "sourceLayerLabel");
            this.sourceLayerLabel.Name = "sourceLayerLabel";
            resources.ApplyResources(this.lCompetitors, "lCompetitors");
            this.lCompetitors.Name = "lCompetitors";
            this.cbCompetitorsColumn.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbCompetitorsColumn.FormattingEnabled = true;
            resources.ApplyResources(this.cbCompetitorsColumn, "cbCompetitorsColumn");
            this.cbCompetitorsColumn.Name = "cbCompetitorsColumn";
            this.toolTip1.SetToolTip(this.cbCompetitorsColumn, resources.GetString("cbCompetitorsColumn.ToolTip"));
            this.cbCompetitorsColumn.SelectedIndexChanged += new EventHandler(this.cbCompetitorsColumn_SelectedIndexChanged);
            this.cbOwnLocations.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbOwnLocations.FormattingEnabled = true;
            resources.ApplyResources(this.cbOwnLocations, "cbOwnLocations");
            this.cbOwnLocations.Name = "cbOwnLocations";
            this.toolTip1.SetToolTip(this.cbOwnLocations, resources.GetString("cbOwnLocations.ToolTip"));
            resources.ApplyResources(this.lOwnLocations, "lOwnLocations");
            this.lOwnLocations.Name = "lOwnLocations";
            this.BackColor = Color.White;
            this.Controls.Add(this.cbOwnLocations);
            this.Controls.Add(this.cbAttractionColumn);
            this.Controls.Add(this.lOwnLocations);
            this.Controls.Add(this.cbCompetitorsColumn);
            this.Controls.Add(this.lCompetitors);
            this.Controls.Add(this.cbSourceLayer);
            this.Controls.Add(this.attractionColumnLabel);
            this.Controls.Add(this.sourceLayerLabel);
            this.Name = "ChooseLayers2";
            base.StepDescription = "Bestimmen Sie die Potenziale der Standorte. Wählen Sie dazu Standortlayer und Potenziallayer aus.";
            base.StepTitle = "Datenquellen festlegen";
            base.ShowStep += new ShowStepEventHandler(this.ChooseLayers2_ShowStep);
            base.ValidateStep += new CancelEventHandler(this.ChooseLayers2_ValidateStep);
            base.Controls.SetChildIndex(this.sourceLayerLabel, 0);
            base.Controls.SetChildIndex(this.attractionColumnLabel, 0);
            base.Controls.SetChildIndex(this.cbSourceLayer, 0);
            base.Controls.SetChildIndex(base.Description, 0);
            base.Controls.SetChildIndex(this.lCompetitors, 0);
            base.Controls.SetChildIndex(this.cbCompetitorsColumn, 0);
            base.Controls.SetChildIndex(this.lOwnLocations, 0);
            base.Controls.SetChildIndex(this.cbAttractionColumn, 0);
            base.Controls.SetChildIndex(this.cbOwnLocations, 0);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Combo item for a layer column. It keeps the column's internal ID, which is stored on the
        /// handler and used to look the column up again, along with its name and index. ToString
        /// gives the text shown in the combo, the name followed by Tools.ColumnIndexToCode of the
        /// index in brackets.
        /// </summary>
        public struct ColumnWrapper
        {
            public int ColumnID;
            public string ColumnName;
            public int ColumnIndex;
            public ColumnWrapper(Column col)
            {
                this.ColumnID = col.InternalColumn.ColumnID;
                this.ColumnName = col.Name;
                this.ColumnIndex = col.Index;
            }

            public override string ToString()
            {
                return (this.ColumnName + " (" + Tools.ColumnIndexToCode(this.ColumnIndex) + ")");
            }
        }
    }
}
