/*
 * Wizard page where the user picks a potential layer, a numeric potential column on it, optional
 * extra data columns and, when needed, a background project to couple the layer to. All choices
 * are written into the shared HuffHandler, which must be assigned before the page is shown because
 * every handler uses it. ShowStep builds the layer list once, and a layer change reloads the
 * column combo through SetPotentialColumn and decides whether the background project combo is
 * visible. ValidateStep copies the selections into the handler and cancels navigation with a hint
 * when something required is missing, while OnBack stores the same selections without any checks.
 * Every read of a layer's columns is bracketed by HuffHandler.Load and HuffHandler.Close.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Page to specify Potential-Layer, Potential-Column and additional 
    /// Output-Columns in the Huff Wizard
    /// </summary>
    internal class ChoosePotential : BaseInteriorStep
    {
        private HuffHandler _HuffHandler;
        private IContainer components;
        private ComboBox cbPotentialColumn;
        private Button bChooseColumns;
        private ComboBox cbBackgroundProject;
        private Label lPotentialColumn;
        private Label backgroundProjectLabel;
        private ComboBox cbPotentialLayer;
        private Label potentialLayerLabel;
        private ToolTip toolTip1;
        /// <summary>
        /// One dialog instance is reused for every click on the column button, so each opening
        /// works on the same form object.
        /// </summary>
        private frmDataColumns _frmDataColumns = new frmDataColumns();
        /// <summary>
        /// Extra output columns confirmed in the dialog; replaced on each OK and emptied whenever
        /// the column list is reloaded.
        /// </summary>
        private List<ChooseLayers2.ColumnWrapper> _chosenDataColumns = new List<ChooseLayers2.ColumnWrapper>();
        /// <summary>
        /// Numeric columns of the currently selected potential layer, offered as candidates in the
        /// column dialog.
        /// </summary>
        private List<ChooseLayers2.ColumnWrapper> _availableDataColumns = new List<ChooseLayers2.ColumnWrapper>();
        /// <summary>
        /// Point.Empty means the dialog has not been confirmed yet, so it opens centered;
        /// afterwards it reopens at its last confirmed position.
        /// </summary>
        private Point _dataColumnsFormLocation = Point.Empty;

        public ChoosePotential()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the base step's title and description are set once
            // the controls exist.
            InitStrings();
        }

        private void InitStrings()
        {
            this.StepTitle = GuiManager.StringTable.Get("Huff_ChoosePotential_StepTitle");
            this.StepDescription = GuiManager.StringTable.Get("Huff_ChoosePotential_StepDescription");
        }

        /// <summary>
        /// HuffHandler
        /// </summary>
        public HuffHandler HuffHandler
        {
            get { return _HuffHandler; }
            set { _HuffHandler = value; }
        }

        /// <summary>
        /// Loads the selected Potential-Layer's Columns into the Potential Column ComboBox.
        /// </summary>
        private void SetPotentialColumn()
        {
            // Both column lists are rebuilt below, so extra columns chosen for a previous layer
            // are dropped whenever this runs.
            cbPotentialColumn.Items.Clear();
            cbPotentialColumn.ResetText();
            cbPotentialColumn.SelectedIndex = -1;
            _availableDataColumns = new List<ChooseLayers2.ColumnWrapper>();
            _chosenDataColumns = new List<ChooseLayers2.ColumnWrapper>();
            // Stays 0, the first numeric column, when no column matches the stored
            // PotentialColumnID.
            int selectedColumnIndex = 0;
            if (cbPotentialLayer.SelectedItem != null)
            {
                Layer potentialLayer = ((PotentialLayerWrapper)cbPotentialLayer.SelectedItem).Layer;
                try
                {
                    // The layer is loaded before its Columns are read, and the finally block
                    // closes it even if reading or sorting throws.
                    _HuffHandler.Load(potentialLayer);

                    Column[] columns = potentialLayer.Columns.ToArray();
                    string[] names = new string[columns.Length];
                    for (int i = 0; i < columns.Length; i++) names[i] = columns[i].Name;
                    // Array.Sort with names as keys and columns as items reorders both arrays
                    // together, so each name stays paired with its own column.
                    Array.Sort<string, Column>(names, columns, new NaturalStringComparer());

                    for (int i = 0; i < columns.Length; i++)
                    {
                        Column column = columns[i];
                        ChooseLayers2.ColumnWrapper columnWrapper = new ChooseLayers2.ColumnWrapper(column);
                        // Only numeric columns can serve as potential or extra columns; all others
                        // are skipped.
                        if (column.IsNumeric)
                        {
                            _availableDataColumns.Add(columnWrapper);
                            // Items.Count is read before the Add, so it equals the index the item
                            // is about to get; if the stored ID belongs to the third numeric
                            // column, Count is 2 and index 2 is selected.
                            if (column.InternalColumn.ColumnID == this.HuffHandler.PotentialColumnID)
                                selectedColumnIndex = cbPotentialColumn.Items.Count;
                            cbPotentialColumn.Items.Add(columnWrapper);
                        }
                    }

                    // Setting SelectedIndex to 0 on an empty ComboBox throws, so selection only
                    // happens when at least one numeric column exists.
                    if (cbPotentialColumn.Items.Count > 0)
                        cbPotentialColumn.SelectedIndex = selectedColumnIndex;

                }
                finally
                {
                    _HuffHandler.Close(potentialLayer);
                }
            }
        }

        /// <summary>
        /// Loads the Columns of the Potential-Layer into the Column-Listbox.
        /// </summary>
        private void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Columns are reloaded first, which also clears any extra columns chosen for the
            // previous layer.
            SetPotentialColumn();
			string couplingKey = null;
			// The background project combo is needed for an Original layer, or for a Routing layer
			// for which FindRoutingProject finds no project among the handler's background
			// projects; otherwise it is hidden.
			if (((PotentialLayerWrapper)cbPotentialLayer.SelectedItem).Layer.Type == LayerType.Original || (((PotentialLayerWrapper)cbPotentialLayer.SelectedItem).Layer.Type == LayerType.Routing && (GuiComponentAccessor.Instance.RegioApplication.Project.FindRoutingProject(out couplingKey, this._HuffHandler.BackgroundProjects, ((PotentialLayerWrapper)cbPotentialLayer.SelectedItem).Layer.Key)) == null))
			{                
				cbBackgroundProject.Items.Clear();
				cbBackgroundProject.ResetText();
				cbBackgroundProject.SelectedIndex = -1;
				int selectedBackgroundProjectIndex = 0;
				// Names and their positions are collected in parallel so that sorting by name
				// still remembers each project's position in BackgroundProjects; projects named B
				// and A give sortedNames A, B and sortedIndexes 1, 0.
				List<string> unsortedNames = new List<string>();
				List<int> unsortedIndexes = new List<int>();
				for (int i = 0; i < _HuffHandler.BackgroundProjects.Length; i++)
				{
					unsortedNames.Add(_HuffHandler.BackgroundProjects[i].BackgroundProjectName);
					unsortedIndexes.Add(i);
				}
				string[] sortedNames = unsortedNames.ToArray();
				int[] sortedIndexes = unsortedIndexes.ToArray();
				Array.Sort<string, int>(sortedNames, sortedIndexes, new NaturalStringComparer());
				for (int i = 0; i < sortedIndexes.Length; i++)
				{
					int index = sortedIndexes[i];
					// Preselects the project whose name equals the stored RoutingProjectName;
					// without a match the first entry in sorted order is selected.
					if (!string.IsNullOrEmpty(_HuffHandler.RoutingProjectName) && _HuffHandler.RoutingProjectName.Equals(_HuffHandler.BackgroundProjects[index].BackgroundProjectName))
						selectedBackgroundProjectIndex = cbBackgroundProject.Items.Count;
					// The original array index travels with the wrapper so the later lookup into
					// BackgroundProjects gets the right project regardless of display order.
					cbBackgroundProject.Items.Add(new BackgroundProjectWrapper(_HuffHandler.BackgroundProjects[index].BackgroundProjectName, index));
				}
				if (cbBackgroundProject.Items.Count > 0)
					cbBackgroundProject.SelectedIndex = selectedBackgroundProjectIndex;

				backgroundProjectLabel.Visible = true;
				cbBackgroundProject.Visible = true;
			}
			else
			{				
				// Hiding leaves the combo's previous items and selection in place.
				backgroundProjectLabel.Visible = false;
				cbBackgroundProject.Visible = false;
			}
        }

        protected override void OnBack()
        {
            // Settings are stored before base.OnBack navigates away, so they can be preselected
            // when the page is shown again.
            RememberSettingsOnBack();
            base.OnBack();
            return;
        }

        /// <summary>
        /// Stores the current selections into the handler without the checks or hints of
        /// ValidateStep; any exception is swallowed so going back is never blocked.
        /// </summary>
        private void RememberSettingsOnBack()
        {   
            try
            {
                if (cbPotentialLayer.SelectedItem != null)
                {
                    _HuffHandler.PotentialLayer = ((PotentialLayerWrapper)cbPotentialLayer.SelectedItem).Layer;
                    // Each wrapper constructor sets exactly one of Project and BackgroundProject,
                    // so whichever is not null tells where the layer comes from.
                    if (((PotentialLayerWrapper)cbPotentialLayer.SelectedItem).Project != null)
                        _HuffHandler.PotentialProject = (((PotentialLayerWrapper)cbPotentialLayer.SelectedItem).Project);
                    else
                        _HuffHandler.PotentialBackgroundProject = (((PotentialLayerWrapper)cbPotentialLayer.SelectedItem).BackgroundProject);
                }
                if (cbPotentialColumn.SelectedItem != null)
                {
                    _HuffHandler.PotentialColumnID = ((ChooseLayers2.ColumnWrapper)cbPotentialColumn.SelectedItem).ColumnID;
                }
                if (cbBackgroundProject.SelectedIndex >= 0 || cbBackgroundProject.SelectedItem != null)
                {
                    // The wrapper's Index maps the combo entry back to its position in
                    // BackgroundProjects.
                    _HuffHandler.RoutingProject = _HuffHandler.BackgroundProjects[((BackgroundProjectWrapper)cbBackgroundProject.SelectedItem).Index];
                }
            }
            catch
            {
                // ignore
            }
        }

        private void ChoosePotential_ValidateStep(object sender, CancelEventArgs e)
        {            
            try
            {
                // Layer and project are cleared first so a missing selection leaves them null and
                // is caught by the checks further down.
                _HuffHandler.PotentialLayer = null;
                _HuffHandler.PotentialProject = null;
                if (cbPotentialLayer.SelectedItem != null)
                {
                    _HuffHandler.PotentialLayer = ((PotentialLayerWrapper)cbPotentialLayer.SelectedItem).Layer;
                    if (((PotentialLayerWrapper)cbPotentialLayer.SelectedItem).Project != null)
                        _HuffHandler.PotentialProject = (((PotentialLayerWrapper)cbPotentialLayer.SelectedItem).Project);
                    else
                        _HuffHandler.PotentialBackgroundProject = (((PotentialLayerWrapper)cbPotentialLayer.SelectedItem).BackgroundProject);
                }
                // -1 and an empty array stand for no column chosen until a selected item fills
                // them.
                _HuffHandler.PotentialColumnID = -1;
                _HuffHandler.AbsoluteColumns = new int[0];
                if (cbPotentialColumn.SelectedItem != null)
                {
                    _HuffHandler.PotentialColumnID = ((ChooseLayers2.ColumnWrapper)cbPotentialColumn.SelectedItem).ColumnID;
                    List<int> usedColumnIDs = new List<int>();
                    _HuffHandler.Load(_HuffHandler.PotentialLayer);
                    // Adds the potential column's ID first if it is found among the layer's
                    // numeric columns, so it leads AbsoluteColumns.
                    for (int i = 0; i < _HuffHandler.PotentialLayer.Columns.Count; i++)
                    {
                        if (_HuffHandler.PotentialLayer.Columns[i].IsNumeric && 
                            _HuffHandler.PotentialLayer.Columns[i].InternalColumn.ColumnID == _HuffHandler.PotentialColumnID)
                                usedColumnIDs.Add(this.HuffHandler.PotentialLayer.Columns[i].InternalColumn.ColumnID);
                    }
                    // Extra columns are appended, skipping the potential column so its ID is not
                    // listed twice; potential ID 5 with chosen IDs 3, 5 and 8 gives 5, 3, 8.
                    foreach (ChooseLayers2.ColumnWrapper columnWrapper in _chosenDataColumns)
                    {
                        if (columnWrapper.ColumnID != _HuffHandler.PotentialColumnID)
                            usedColumnIDs.Add(columnWrapper.ColumnID);
                    }
                    _HuffHandler.Close(_HuffHandler.PotentialLayer);
                    _HuffHandler.AbsoluteColumns = usedColumnIDs.ToArray();
                }
                // A negative ID means no potential column was selected, so the step is cancelled
                // with a hint.
                if (_HuffHandler.PotentialColumnID < 0)
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("PotentialColumnNotProperlySet"));
                    e.Cancel = true;
                    return;
                }
                // Routing project and coupling key are recomputed from scratch below on every
                // validation.
                _HuffHandler.RoutingProject = null;
                _HuffHandler.RouteCouplingKey = string.Empty;
                string potentialRoutingCoupling = string.Empty;
                // The layer's Key is the coupling identifier passed to FindRoutingProject; with an
                // empty key no coupling is attempted and RouteCouplingKey stays empty.
                if (_HuffHandler.PotentialLayer != null)
                    potentialRoutingCoupling = _HuffHandler.PotentialLayer.Key;
                if (!string.IsNullOrEmpty(potentialRoutingCoupling))
                {
                    // A Routing layer from the current project first tries FindRoutingProject;
                    // only when that yields no coupling key does the user's choice in the
                    // background project combo become mandatory.
                    if (this.HuffHandler.PotentialLayer.Type == LayerType.Routing)
                    {
                        if (_HuffHandler.PotentialProject != null)
                        {
                            string couplingKey = string.Empty;
                            _HuffHandler.RoutingProject = _HuffHandler.PotentialProject.FindRoutingProject(out couplingKey, _HuffHandler.BackgroundProjects, potentialRoutingCoupling);
                            _HuffHandler.RouteCouplingKey = couplingKey;
                            if (string.IsNullOrEmpty(couplingKey))
                            {
                                // ask the user which background project he wants the potential layer to be coupled to
                                if (cbBackgroundProject.SelectedIndex == -1 || cbBackgroundProject.SelectedItem == null)
                                {
                                    GuiMessages.ShowHint(GuiManager.StringTable.Get("BackgroundProjectNotProperlySet"));
                                    e.Cancel = true;
                                    return;
                                }
                                // The user's chosen background project replaces whatever
                                // FindRoutingProject returned, and the coupling key stays empty.
                                _HuffHandler.RoutingProject = _HuffHandler.BackgroundProjects[((BackgroundProjectWrapper)cbBackgroundProject.SelectedItem).Index];
                                _HuffHandler.RouteCouplingKey = string.Empty;
                            }
                        }
                        else if (_HuffHandler.PotentialBackgroundProject != null)
                        {
                            string couplingKey = string.Empty;
                            _HuffHandler.RoutingProject = _HuffHandler.PotentialBackgroundProject.FindRoutingProject(out couplingKey, _HuffHandler.BackgroundProjects, potentialRoutingCoupling);
                            _HuffHandler.RouteCouplingKey = couplingKey;
                        }
                    }
                    else if (this.HuffHandler.PotentialLayer.Type == LayerType.Original)
                    {
                        // ask the user which background project he wants the potential layer to be coupled to
                        if (cbBackgroundProject.SelectedIndex == -1 || cbBackgroundProject.SelectedItem == null)
                        {
                            GuiMessages.ShowHint(GuiManager.StringTable.Get("BackgroundProjectNotProperlySet"));
                            e.Cancel = true;
                            return;
                        }
                        _HuffHandler.RoutingProject = _HuffHandler.BackgroundProjects[((BackgroundProjectWrapper)cbBackgroundProject.SelectedItem).Index];
                        _HuffHandler.RouteCouplingKey = string.Empty;
                    }
                }
                // Neither project source was set, so the selected layer has no known origin and
                // the step is cancelled.
                if (_HuffHandler.PotentialProject == null && _HuffHandler.PotentialBackgroundProject == null)
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("PotentialLayerNotProperlySet"));
                    e.Cancel = true;
                    return;
                }
                if (_HuffHandler.PotentialLayer == null)
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("PotentialLayerNotProperlySet"));
                    e.Cancel = true;
                    return;
                }
                // An empty coupling key only shows a recommendation; e.Cancel is not set, so the
                // wizard moves on.
                if (string.IsNullOrEmpty(_HuffHandler.RouteCouplingKey))
                {
                    // says, that the potential layer is not linked to the background data
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("PreparePotentialLayerRecommendation"));
                }
                
            }
            catch (Exception exc)
            {
                // Any unexpected error keeps the wizard on this page and is reported through
                // GuiTools.
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        private void ChoosePotential_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                // The list is built only on the first showing; on later showings the existing
                // items and the user's selection are kept.
                if (cbPotentialLayer.Items.Count == 0)
                {
                    NaturalStringComparer comparer = new NaturalStringComparer();
                    cbPotentialLayer.Items.Clear();
                    cbPotentialLayer.ResetText();
                    cbPotentialLayer.SelectedIndex = -1;
                    BackgroundProject[] backgroundProjects = _HuffHandler.BackgroundProjects;
                    List<PotentialLayerWrapper> unsortedWrappers = new List<PotentialLayerWrapper>();
                    List<string> unsortedNames = new List<string>();
                    for (int i = 0; i < backgroundProjects.Length; i++)
                    {
                        foreach (Layer layer in backgroundProjects[i].Layers)
                        {
                            // Background project layers qualify only when their metadata entry
                            // LayerProvidesBackgroundData equals true, compared case-insensitively
                            // via invariant lower-casing.
                            if (layer.Metadata.ContainsKey("LayerProvidesBackgroundData") && layer.Metadata["LayerProvidesBackgroundData"].ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("true"))
                            {
                                unsortedWrappers.Add(new PotentialLayerWrapper(backgroundProjects[i], layer));
                                unsortedNames.Add(layer.Name);
                            }
                        }
                    }
                    // Layers of the current project qualify when they are not Network layers and
                    // have at least one numeric column; the break adds each layer at most once.
                    foreach (Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
                    {
                        if (layer.Type != LayerType.Network)
                        {
                            try
                            {
                                _HuffHandler.Load(layer);
                                foreach (Column column in layer.Columns)
                                {
                                    if (column.IsNumeric)
                                    {
                                        unsortedWrappers.Add(new PotentialLayerWrapper(GuiComponentAccessor.Instance.RegioApplication.Project, layer));
                                        unsortedNames.Add(layer.Name);
                                        break;
                                    }
                                }
                            }
                            finally
                            {
                                _HuffHandler.Close(layer);
                            }
                        }
                    }
                    PotentialLayerWrapper[] wrappers = unsortedWrappers.ToArray();
                    string[] names = unsortedNames.ToArray();
                    // Names and wrappers were collected in parallel, so sorting by layer name
                    // keeps every wrapper aligned with its name.
                    Array.Sort<string, PotentialLayerWrapper>(names, wrappers, comparer);
                    int selectedIndex = 0;
                    for (int i = 0; i < wrappers.Length; i++)
                    {
                        // Preselection needs both a stored project name and layer name; a
                        // background project matches by FileName, a project by
                        // InternalProject.Name, and the last matching wrapper wins.
                        if (!string.IsNullOrEmpty(HuffHandler.PotentialProjectName) && !string.IsNullOrEmpty(HuffHandler.PotentialLayerName))
                        {
                            if (((wrappers[i].BackgroundProject != null && _HuffHandler.PotentialProjectName.Equals(wrappers[i].BackgroundProject.FileName)) ||
                                    (wrappers[i].Project != null && _HuffHandler.PotentialProjectName.Equals(wrappers[i].Project.InternalProject.Name))))
                            {
                                if (_HuffHandler.PotentialLayerName.Equals(wrappers[i].Layer.Name))
                                {
                                    selectedIndex = cbPotentialLayer.Items.Count;
                                }
                            }
                        }
                        cbPotentialLayer.Items.Add(wrappers[i]);
                    }
                    if (cbPotentialLayer.Items.Count > 0)
                    {
                        // Changing SelectedIndex fires SelectedIndexChanged, which also sets up
                        // the background project combo for the chosen layer.
                        cbPotentialLayer.SelectedIndex = selectedIndex;
                        SetPotentialColumn();
                    }
                }
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }


        private void bChooseColumns_Click(object sender, EventArgs e)
        {
            // Point.Empty is kept until the first OK, so the first opening is centered and later
            // ones reuse the last confirmed location.
            if (_dataColumnsFormLocation.Equals(Point.Empty))
                _frmDataColumns.StartPosition = FormStartPosition.CenterScreen;
            else
            {
                _frmDataColumns.StartPosition = FormStartPosition.Manual;
                _frmDataColumns.Location = _dataColumnsFormLocation;
            }
            // Hands over the current extra columns, the numeric candidates and the selected
            // potential column's ID, or -1 when none is selected.
            _frmDataColumns.Initialize(_chosenDataColumns, 
                                        _availableDataColumns, 
                                        cbPotentialColumn.SelectedItem == null ? -1 : ((ChooseLayers2.ColumnWrapper)cbPotentialColumn.SelectedItem).ColumnID);
            // Only OK replaces the chosen columns and remembers the position; Cancel keeps the
            // previous choice.
            if (_frmDataColumns.ShowDialog(this) == DialogResult.OK)
            {
                _chosenDataColumns = _frmDataColumns.GetLinkedColumns();
                _dataColumnsFormLocation = _frmDataColumns.Location;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the component container that owns the tooltip, then lets the base class
            // dispose the controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls from resources and wires SelectedIndexChanged, the button click,
        /// ShowStep and ValidateStep; each SetChildIndex 0 call moves a control to the front, so
        /// the last one called ends up topmost.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ChoosePotential));
            this.cbPotentialColumn = new ComboBox();
            this.bChooseColumns = new Button();
            this.cbBackgroundProject = new ComboBox();
            this.lPotentialColumn = new Label();
            this.backgroundProjectLabel = new Label();
            this.cbPotentialLayer = new ComboBox();
            this.potentialLayerLabel = new Label();
            this.toolTip1 = new ToolTip(this.components);
            this.SuspendLayout();
            // 
            // cbPotentialColumn
            // 
            this.cbPotentialColumn.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbPotentialColumn.FormattingEnabled = true;
            resources.ApplyResources(this.cbPotentialColumn, "cbPotentialColumn");
            this.cbPotentialColumn.Name = "cbPotentialColumn";
            this.toolTip1.SetToolTip(this.cbPotentialColumn, resources.GetString("cbPotentialColumn.ToolTip"));
            // 
            // bChooseColumns
            // 
            resources.ApplyResources(this.bChooseColumns, "bChooseColumns");
            this.bChooseColumns.Name = "bChooseColumns";
            this.toolTip1.SetToolTip(this.bChooseColumns, resources.GetString("bChooseColumns.ToolTip"));
            this.bChooseColumns.UseVisualStyleBackColor = true;
            this.bChooseColumns.Click += new EventHandler(this.bChooseColumns_Click);
            // 
            // cbBackgroundProject
            // 
            this.cbBackgroundProject.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbBackgroundProject.FormattingEnabled = true;
            resources.ApplyResources(this.cbBackgroundProject, "cbBackgroundProject");
            this.cbBackgroundProject.Name = "cbBackgroundProject";
            this.toolTip1.SetToolTip(this.cbBackgroundProject, resources.GetString("cbBackgroundProject.ToolTip"));
            // 
            // lPotentialColumn
            // 
            resources.ApplyResources(this.lPotentialColumn, "lPotentialColumn");
            this.lPotentialColumn.Name = "lPotentialColumn";
            // 
            // backgroundProjectLabel
            // 
            resources.ApplyResources(this.backgroundProjectLabel, "backgroundProjectLabel");
            this.backgroundProjectLabel.Name = "backgroundProjectLabel";
            // 
            // cbPotentialLayer
            // 
            this.cbPotentialLayer.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbPotentialLayer.FormattingEnabled = true;
            resources.ApplyResources(this.cbPotentialLayer, "cbPotentialLayer");
            this.cbPotentialLayer.Name = "cbPotentialLayer";
            this.toolTip1.SetToolTip(this.cbPotentialLayer, resources.GetString("cbPotentialLayer.ToolTip"));
            this.cbPotentialLayer.SelectedIndexChanged += new EventHandler(this.comboBox2_SelectedIndexChanged);
            // 
            // potentialLayerLabel
            // 
            resources.ApplyResources(this.potentialLayerLabel, "potentialLayerLabel");
            this.potentialLayerLabel.Name = "potentialLayerLabel";
            // 
            // ChoosePotential
            // 
            this.BackColor = Color.White;
            this.Controls.Add(this.cbPotentialColumn);
            this.Controls.Add(this.bChooseColumns);
            this.Controls.Add(this.cbBackgroundProject);
            this.Controls.Add(this.lPotentialColumn);
            this.Controls.Add(this.backgroundProjectLabel);
            this.Controls.Add(this.cbPotentialLayer);
            this.Controls.Add(this.potentialLayerLabel);
            this.Name = "ChoosePotential";
            this.ShowStep += new ShowStepEventHandler(this.ChoosePotential_ShowStep);
            this.ValidateStep += new CancelEventHandler(this.ChoosePotential_ValidateStep);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.potentialLayerLabel, 0);
            this.Controls.SetChildIndex(this.cbPotentialLayer, 0);
            this.Controls.SetChildIndex(this.backgroundProjectLabel, 0);
            this.Controls.SetChildIndex(this.lPotentialColumn, 0);
            this.Controls.SetChildIndex(this.cbBackgroundProject, 0);
            this.Controls.SetChildIndex(this.bChooseColumns, 0);
            this.Controls.SetChildIndex(this.cbPotentialColumn, 0);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Contains all information regarding the selected PotentialLayer
        /// that are needed in the Huff executable
        /// </summary>
        internal struct PotentialLayerWrapper
        {
            /// <summary>
            /// LayerName is copied from the layer at construction and is what ToString shows in the
            /// combo.
            /// </summary>
            public string LayerName;
            public Layer Layer;
            public Project Project;
            public BackgroundProject BackgroundProject;
            /// <summary>
            /// Wrapper for a layer of the current project; BackgroundProject is left null.
            /// </summary>
            public PotentialLayerWrapper(Project project, Layer layer)
            {
                Project = project;
                BackgroundProject = null;
                LayerName = layer.Name;
                Layer = layer;
            }
            /// <summary>
            /// Wrapper for a layer of a background project; Project is left null.
            /// </summary>
            public PotentialLayerWrapper(BackgroundProject project, Layer layer)
            {
                BackgroundProject = project;
                Project = null;
                LayerName = layer.Name;
                Layer = layer;
            }

            public override string ToString()
            {
                return LayerName;
            }
        }

        /// <summary>
        /// Pairs a background project's display name with its position in
        /// HuffHandler.BackgroundProjects at the time the combo was filled.
        /// </summary>
        internal struct BackgroundProjectWrapper
        {
            private string backgroundName;
            private int idx;

            public BackgroundProjectWrapper(string name, int index)
            {
                this.idx = index;
                this.backgroundName = name;
            }

            public override string ToString()
            {
                return backgroundName;
            }

            /// <summary>
            /// Position used to index BackgroundProjects; it only stays valid while that array
            /// keeps the same order.
            /// </summary>
            public int Index { get { return idx; } }
        }
    }
}
