/*
 * Lets the user choose what an import does with its data: attach attributes to an existing layer,
 * geocode into a new or existing point or line layer, or, for geo sources, use the source's own
 * geometry for a new or existing layer. On each forward ShowStep the combo boxes are filled from
 * project layers and background projects, and the radio buttons are preselected from the
 * DynamicImportHandler's current state. SetAction then writes the chosen option into the handler:
 * import mode, target layer, match configuration, advanced geocode settings and target columns.
 * Radio, combo and text box handlers all lead to SetAction, which the _Initialized flag holds back
 * while ShowStep is still setting controls. Initialize must supply the handler before the step is
 * shown, because ShowStep uses it without a null check.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Api.Import;
using SymeLor.GeoMarketing.Shared;

using Infragistics.Win.UltraWinTree;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinExplorerBar;
using Infragistics.Win.UltraWinDock;
using Infragistics.Win.UltraWinEditors;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.DynamicWizard;
using System.Windows.Forms;
using Layer = SymeLor.GeoMarketing.Api.Layer;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    using LayerType = SymeLor.GeoMarketing.Api.LayerType;
    using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;
    internal partial class ImportAction : BaseExteriorStep
    {
        #region Private Fields
        /// <summary>
        /// False while ShowStep fills and preselects controls; SetAction returns at once while it
        /// is false, so only the finished selection reaches the handler.
        /// </summary>
        private bool _Initialized;
        /// <summary>
        /// Import state that this step reads and writes. It is set only by Initialize and
        /// dereferenced without null checks.
        /// </summary>
        private DynamicImportHandler _DataHandler;
        /// <summary>
        /// Holds plain Layer objects, background-project header strings and DefaultLayerWrapper
        /// items, in the order GetAllLayers builds them.
        /// </summary>
        private System.Windows.Forms.ComboBox cbImportLayer;
        private System.Windows.Forms.RadioButton rbImport;
        private System.Windows.Forms.RadioButton rbGeocodeNewLine;
        private System.Windows.Forms.Label lbLineLayerName;
        private System.Windows.Forms.ComboBox cbLineLayer;
        private System.Windows.Forms.TextBox tbLineLayerName;
        private System.Windows.Forms.RadioButton rbUpdateLine;
        private System.Windows.Forms.RadioButton rbGeocodeNewPoint;
        private System.Windows.Forms.Label lbPointLayerName;
        private System.Windows.Forms.ComboBox cbPointLayer;
        private System.Windows.Forms.TextBox tbPointLayerName;
        private System.Windows.Forms.RadioButton rbUpdatePoint;
        private System.Windows.Forms.RadioButton rbNewSourceGeometryLayer;
        private System.Windows.Forms.Label lbNewLayerName;
        /// <summary>
        /// Refilled on every forward visit with only the project layers whose type matches the
        /// source's geometry type.
        /// </summary>
        private System.Windows.Forms.ComboBox cbSourceGeometryLayer;
        private System.Windows.Forms.TextBox tbSoureGeometryLayerName;
        private System.Windows.Forms.RadioButton rbUpdateSourceGeometry;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        /// <summary>
        /// The three panels each hold a name text box and its label. A panel is visible only while
        /// its matching "new layer" radio button is checked.
        /// </summary>
        private System.Windows.Forms.Panel pnlGeocodePoint;
        private System.Windows.Forms.Panel pnlGeocodeLine;
        private System.Windows.Forms.Panel pnlGeocodeGeo;
        /// <summary>
        /// Container that owns toolTip1; it is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        #endregion

        #region Constructor
        /// <summary>
        /// InitializeComponent must run first, because InitializeStrings uses toolTip1 and the
        /// radio buttons created there.
        /// </summary>
        public ImportAction()
        {
            InitializeComponent();
            InitializeStrings();
        }

        /// <summary>
        /// Replaces the designer's title and description with string-table texts and gives each of
        /// the seven radio buttons a tooltip.
        /// </summary>
        private void InitializeStrings()
        {
            StepTitle = GuiManager.StringTable.Get("DynamicImportWizard_ImportAction_Title");
            StepDescription = GuiManager.StringTable.Get("DynamicImportWizard_ImportAction_Description");
            toolTip1.SetToolTip(this.rbImport, GuiManager.StringTable.Get("DynamicImportWizard_ImportAction_Import"));
            toolTip1.SetToolTip(this.rbGeocodeNewPoint, GuiManager.StringTable.Get("DynamicImportWizard_ImportAction_GeocodeNewPoint"));
            toolTip1.SetToolTip(this.rbGeocodeNewLine, GuiManager.StringTable.Get("DynamicImportWizard_ImportAction_GeocodeNewLine"));
            toolTip1.SetToolTip(this.rbUpdatePoint, GuiManager.StringTable.Get("DynamicImportWizard_ImportAction_GeocodePoint"));
            toolTip1.SetToolTip(this.rbUpdateLine, GuiManager.StringTable.Get("DynamicImportWizard_ImportAction_GeocodeLine"));
            toolTip1.SetToolTip(this.rbNewSourceGeometryLayer, GuiManager.StringTable.Get("DynamicImportWizard_ImportAction_GeocodeNewSourceGeometry"));
            toolTip1.SetToolTip(this.rbUpdateSourceGeometry, GuiManager.StringTable.Get("DynamicImportWizard_ImportAction_GeocodeUpdateSourceGeometry"));
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Only the components container is disposed explicitly; the child controls are left to the
        /// base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion Disposable

        #region Public Methods

        /// <summary>
        /// Only stores the handler. It must be called before the first ShowStep, which dereferences
        /// it.
        /// </summary>
        public void Initialize(DynamicImportHandler dataHandler)
        {
            _DataHandler = dataHandler;
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Switching options raises CheckedChanged twice, once on the button being unchecked and
        /// once on the one being checked. The test skips the unchecking call so the work runs once
        /// per switch. A non-RadioButton sender, as ShowStep passes with this, always gets through.
        /// </summary>
        private void Handle_rb_CheckedChanged(object sender, System.EventArgs e)
        {
            if (!(sender is RadioButton) || ((RadioButton)sender).Checked)
            {
                this.cbImportLayer.Visible = this.rbImport.Checked;

                // An update combo stays hidden when it has no items, even if its radio button is
                // checked. The source geometry combo is not toggled here; only
                // SetSourceGeometryVisible changes it.
                this.cbPointLayer.Visible = this.rbUpdatePoint.Checked && cbPointLayer.Items.Count > 0;
                this.cbLineLayer.Visible = this.rbUpdateLine.Checked && cbLineLayer.Items.Count > 0;

                this.pnlGeocodePoint.Visible = this.rbGeocodeNewPoint.Checked;
                this.pnlGeocodeLine.Visible = this.rbGeocodeNewLine.Checked;
                this.pnlGeocodeGeo.Visible = this.rbNewSourceGeometryLayer.Checked;

                SetAction();
            }
        }

        /// <summary>
        /// Turns the current control state into handler settings. A null target from GetTargetLayer
        /// means one of the "new layer" options, unless a layer the handler already created can be
        /// reused. The target's change flag then decides whether column configurations are rebuilt.
        /// </summary>
        private void SetAction()
        {
            if (!_Initialized)
                return;


            // ResetMatching runs before the new mode and target are written, on every call that
            // passes the _Initialized check.
            this._DataHandler.ResetMatching();

             // Both source geometry options fall through GetDataImportMode to PointPosition.
             this._DataHandler.ImportMode = GetDataImportMode();
            SymeLor.GeoMarketing.Api.Layer target = GetTargetLayer();
            // The flag stays true unless the chosen existing layer is the same object as the
            // handler's current target.
            bool changed = true;

            if (this._DataHandler.TargetLayer != null && target == this._DataHandler.TargetLayer)
                changed = false;

            // With a "new" option chosen and a handler-created layer already present, that layer
            // is kept if its type fits and its name equals the text box. Example: the point name
            // box reads "Stores" and the created point layer is named "Stores", so it is reused
            // and changed becomes false. After a rename to "Other", target stays null and a new
            // layer is requested below.
            if (target == null && this._DataHandler.TargetLayer != null && this._DataHandler.TargetLayerCreated)
            {
                if (this.rbGeocodeNewPoint.Checked && this._DataHandler.TargetLayer.Type == SymeLor.GeoMarketing.Api.LayerType.Point
                    && this.tbPointLayerName.Text == this._DataHandler.TargetLayer.Name)
                {
                    target = this._DataHandler.TargetLayer;
                    changed = false;
                }
                else if (this.rbGeocodeNewLine.Checked && this._DataHandler.TargetLayer.Type == SymeLor.GeoMarketing.Api.LayerType.Line
               && this.tbLineLayerName.Text == this._DataHandler.TargetLayer.Name)
                {
                    target = this._DataHandler.TargetLayer;
                    changed = false;
                }
                else if (this.rbNewSourceGeometryLayer.Checked && this._DataHandler.TargetLayer.Type ==
                    (LayerType)((IImportGeoDataSource)this._DataHandler.Source).GeometryType
             && this.tbSoureGeometryLayerName.Text == this._DataHandler.TargetLayer.Name)
                {
                    target = this._DataHandler.TargetLayer;
                    changed = false;
                }
            }
          
            

            // An existing or reused layer is passed to SetTargetLayer with false, and only when it
            // differs from the current one. The source-geometry match configuration is assigned
            // again on every call, even when the layer is unchanged.
            if (target != null)
            {
                if (changed)
                {
                    this._DataHandler.SetTargetLayer(target, false);
                }
                if (rbUpdateSourceGeometry.Checked || rbNewSourceGeometryLayer.Checked)
                {
                    var matchConfig = MatchConfiguration.CreateDefault();
                    matchConfig.MatchMode = ImportPositionMode.SourceGeometry;
                    this._DataHandler.FirstPointConfiguration = matchConfig;
                }
            }
            else
            {
                // A fresh layer of the chosen type and text box name is passed with true. If no
                // "new" option is checked, for example import mode with a header string selected,
                // no target is set.
                if (rbGeocodeNewPoint.Checked)
                    this._DataHandler.SetTargetLayer(_DataHandler.GetNewLayer(LayerType.Point, this.tbPointLayerName.Text), true);
                else if (rbGeocodeNewLine.Checked)
                    this._DataHandler.SetTargetLayer(_DataHandler.GetNewLayer(LayerType.Line, this.tbLineLayerName.Text), true);
                else if (rbNewSourceGeometryLayer.Checked)
                {
                    this._DataHandler.SetTargetLayer(_DataHandler.GetNewLayer((LayerType)((IImportGeoDataSource)this._DataHandler.Source).GeometryType, this.tbSoureGeometryLayerName.Text),true);
                    var matchConfig = MatchConfiguration.CreateDefault();
                    matchConfig.MatchMode = ImportPositionMode.SourceGeometry;
                    this._DataHandler.FirstPointConfiguration = matchConfig;
                }
                   
            }

            // Geocoding into a new layer always gets settings that create, delete unmatched and
            // update objects, including on a match. Columns are rebuilt only for a changed target.
            if (rbGeocodeNewLine.Checked || rbGeocodeNewPoint.Checked)
            {
                this._DataHandler.AdvancedGeocodeSettings = new AdvancedGeocodeSettings()
                {
                    CreateOnMatch = true,
                    CreateNewObjects = true,
                    DeleteUnmatchedObjects = true,
                    UpdateData = true,
                    UpdatePosition = true,
                };

                // if target layer changed, set column configurations again
                if( changed )
                    this._DataHandler.SetTargetColumns(this._DataHandler.GetDefaultTargetColumns());
            }
            else
            {
                // This branch covers attribute import, updating an existing point or line layer,
                // and both source geometry options.
                if (changed)
                    this._DataHandler.SetTargetColumns(this._DataHandler.GetDefaultTargetColumns());

                // mark the first assigned column for update and don't create new objects on a match
                // Target column must be fetched new here since it might have changed above
                var cols = this._DataHandler.GetTargetColumns();

                // Runs when CreateOnMatch is still on, for example after a geocode-new setting, or
                // when the target changed. Only the first column whose key differs from the
                // literal below is marked, and then the settings switch to CreateOnMatch false
                // with BackupLayer on. If every column has that key, columns and settings stay as
                // they were. A repeat call with the same target and CreateOnMatch already off
                // skips the loop. AdvancedGeocodeSettings must not be null here.
                if (this._DataHandler.AdvancedGeocodeSettings.CreateOnMatch || changed)
                {
                    for (int i = 0; i < cols.Length; i++)
                    {
                        if (cols[i].TargetColumnKey != "-2147483648")
                        {
                            cols[i].UpdateGeocodeMatch = true;
                            this._DataHandler.SetTargetColumns(cols);

                            this._DataHandler.AdvancedGeocodeSettings = new AdvancedGeocodeSettings()
                            {
                                CreateOnMatch = false,
                                CreateNewObjects = true,
                                DeleteUnmatchedObjects = true,
                                UpdateData = true,
                                UpdatePosition = true,
                                BackupLayer = true,
                            };
                            // Ends the loop so that at most one column is marked for update.
                            break;
                        }
                    }
                }
              
            }

        }

        /// <summary>
        /// Coming back from a later step returns at once, so the controls and handler keep the
        /// state they had. A forward visit rebuilds and preselects everything, then calls SetAction
        /// once.
        /// </summary>
        private void ImportAction_ShowStep(object sender, ShowStepEventArgs e)
        {
            if (e.Direction == BaseWizard.StepDirection.PreviousStep)
                return;

            // While the flag is false, the Checked and SelectedIndex changes below update
            // visibility but do not reach the handler.
            this._Initialized = false;
            this._DataHandler.ResetMatching();

            //types of import
            if (this._DataHandler.Source is IImportGeoDataSource)
            {
                SetSourceGeometryVisible(true);
                cbSourceGeometryLayer.Items.Clear();

                foreach (SymeLor.GeoMarketing.Api.Layer l in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
                {
                    if (l.Type == (LayerType)((IImportGeoDataSource)this._DataHandler.Source).GeometryType)
                    {
                        cbSourceGeometryLayer.Items.Add(l);
                    }
                }

                // The handler's target is tried first. If that selects nothing, the first listed
                // layer is taken.
                if (this._DataHandler.TargetLayer != null
                    && cbSourceGeometryLayer.Items.Count > 0)
                {
                    cbSourceGeometryLayer.SelectedItem = this._DataHandler.TargetLayer;
                }

                if (cbSourceGeometryLayer.SelectedItem == null &&
                    cbSourceGeometryLayer.Items.Count > 0)
                {
                    cbSourceGeometryLayer.SelectedIndex = 0;
                }



            }
            else
            {
                SetSourceGeometryVisible(false);
            }

            // Filled only on the first forward visit; later visits keep the list built then.
            if (this.cbImportLayer.Items.Count == 0)
                this.cbImportLayer.Items.AddRange(GetAllLayers());

            //preselect line or point layer
            if (this._DataHandler.ImportMode != DataImportMode.AttributesData
                && this._DataHandler.FirstPointConfiguration.MatchColumns != null
                && this._DataHandler.FirstPointConfiguration.MatchColumns.Length > 0)
            {
                foreach (var item in this.cbImportLayer.Items)
                {
                    if (item is Layer && ((Layer)item) == this._DataHandler.FirstPointConfiguration.MatchColumns[0].Layer)
                    {
                        this.cbImportLayer.SelectedItem = item;
                        break;
                    }
                    else if (item is DefaultLayerWrapper && ((DefaultLayerWrapper)item).Layer == this._DataHandler.FirstPointConfiguration.MatchColumns[0].Layer)
                    {
                        this.cbImportLayer.SelectedItem = item;
                        break;
                    }

                }
            }

            // The attribute import choice is restored from the handler's mode.
            if (this._DataHandler.ImportMode == DataImportMode.AttributesData)
            {
                rbImport.Checked = true;
            }

            // In attribute mode, the handler's target layer takes precedence over the match-column
            // layer chosen above.
            if (this._DataHandler.ImportMode == DataImportMode.AttributesData && this._DataHandler.TargetLayer != null)
            {
                // preselect correct layer
                foreach (var item in this.cbImportLayer.Items)
                {
                    if (item is Layer && ((Layer)item) == this._DataHandler.TargetLayer)
                    {
                        this.cbImportLayer.SelectedItem = item;
                        break;
                    }
                    else if (item is DefaultLayerWrapper && ((DefaultLayerWrapper)item).Layer == this._DataHandler.TargetLayer)
                    {
                        this.cbImportLayer.SelectedItem = item;
                        break;
                    }
                }
            }


            // With nothing selected yet, the activated layer table is preferred, then the
            // activated work layer's layer. Only plain Layer items are compared, so a wrapped
            // default layer is never chosen here. Index 0 is the fallback.
            if (this.cbImportLayer.SelectedIndex == -1)
            {
                if (this.cbImportLayer.Items.Count > 0)
                {
                    // Give preselection to rb map that's selected 
                    if (GuiComponentAccessor.Instance.ActivatedLayerTable != null || GuiComponentAccessor.Instance.ActivatedWorkLayer != null)
                    {
                        SymeLor.GeoMarketing.Api.Layer l = GuiComponentAccessor.Instance.ActivatedLayerTable;
                        if (l == null)
                            l = GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer;

                        foreach (object o in this.cbImportLayer.Items)
                        {
                            if (o is Layer && ((Layer)o) == l)
                            {
                                this.cbImportLayer.SelectedItem = o;
                                break;
                            }
                        }
                    }


                    // If the project has no layers, index 0 is a header string, and
                    // Handle_cb_SelectedIndexChanged moves the selection to the next item.
                    if (this.cbImportLayer.SelectedIndex == -1)
                        this.cbImportLayer.SelectedIndex = 0;
                }
                else
                    this.rbImport.Enabled = false;
            }


            // Filled once per instance. The update option is disabled when no point layer is
            // available, apart from a layer the handler created.
            if (this.cbPointLayer.Items.Count == 0)
            {
                this.cbPointLayer.Items.AddRange(GetPointOrLineLayers(true));
                if (this.cbPointLayer.Items.Count == 0)
                    rbUpdatePoint.Enabled = false;
            }
            // Selecting index 0 runs SetAction through the SelectedIndexChanged handler. On
            // each forward visit it returns early because _Initialized is still false.
            if (this.cbPointLayer.Items.Count > 0)
                this.cbPointLayer.SelectedIndex = 0;

            // The line layer list follows the same rules as the point layer list.
            if (this.cbLineLayer.Items.Count == 0)
            {
                this.cbLineLayer.Items.AddRange(GetPointOrLineLayers(false));
                if (this.cbLineLayer.Items.Count == 0)
                    rbUpdateLine.Enabled = false;
            }
            if (this.cbLineLayer.Items.Count > 0)
                this.cbLineLayer.SelectedIndex = 0;






            #region Set initial values for control
            // Restores the radio button that matches the handler's geocode state. Source geometry
            // matching is checked first, then a created layer, then an existing point layer, then
            // an existing line layer.
            if (this._DataHandler.ImportMode != DataImportMode.AttributesData)
            {

                //Preselect source geometry import
                if (this._DataHandler.FirstPointConfiguration.MatchMode == ImportPositionMode.SourceGeometry)
                {
                    // A created layer means the "new" source geometry option, with its name shown
                    // again.
                    if (this._DataHandler.TargetLayerCreated)
                    {
                        rbNewSourceGeometryLayer.Checked = true;
                        tbSoureGeometryLayerName.Text = this._DataHandler.TargetLayer.Name;


                    }
                    else
                    {
                        rbUpdateSourceGeometry.Checked = true;
                        this.cbSourceGeometryLayer.SelectedItem = this._DataHandler.TargetLayer;
                    }
                }
                else if (this._DataHandler.TargetLayerCreated && this._DataHandler.TargetLayer != null && this._DataHandler.FirstPointConfiguration.MatchMode != ImportPositionMode.SourceGeometry)
                {
                    // A created target of any type other than Point restores the new line option.
                    if (this._DataHandler.TargetLayer.Type == LayerType.Point)
                    {
                        rbGeocodeNewPoint.Checked = true;
                        tbPointLayerName.Text = this._DataHandler.TargetLayer.Name;
                    }
                    else
                    {
                        rbGeocodeNewLine.Checked = true;
                        tbLineLayerName.Text = this._DataHandler.TargetLayer.Name;
                    }
                }
                else if (!this._DataHandler.TargetLayerCreated && this._DataHandler.TargetLayer != null
                    && this._DataHandler.TargetLayer.Type == LayerType.Point
                    && this.cbPointLayer.Items.Contains(this._DataHandler.TargetLayer))
                {
                    // Only an existing point layer that is in the point list is preselected for
                    // update.
                    rbUpdatePoint.Checked = true;
                    this.cbPointLayer.SelectedItem = this._DataHandler.TargetLayer;
                }
                else if (!this._DataHandler.TargetLayerCreated && this._DataHandler.TargetLayer != null
                    && this._DataHandler.TargetLayer.Type == LayerType.Line
                    && this.cbLineLayer.Items.Contains(this._DataHandler.TargetLayer))
                {
                    rbUpdateLine.Checked = true;
                    this.cbLineLayer.SelectedItem = this._DataHandler.TargetLayer;
                }
                if (!this._DataHandler.TargetLayerCreated)
                {
                    // The default name for a new layer comes from the source name, also when an
                    // existing layer is preselected, so a new layer chosen instead has a name. Clipboard
                    // sources use the localized default point or line name instead. Either way the
                    // name is made unique within the project.
                    if (this._DataHandler.Source.Name.Equals(RegioApplication.StringTable.Get("Clipboard")))
                    {
                        tbPointLayerName.Text = GuiComponentAccessor.Instance.RegioApplication.Project.GetUniqueResourceName(GuiManager.StringTable.Get("DefaultNewLayerName_Point"), ProjectResourceType.Layer);
                        tbLineLayerName.Text = GuiComponentAccessor.Instance.RegioApplication.Project.GetUniqueResourceName(GuiManager.StringTable.Get("DefaultNewLayerName_Line"), ProjectResourceType.Layer);
                    }
                    else
                    {
                        tbPointLayerName.Text = GuiComponentAccessor.Instance.RegioApplication.Project.GetUniqueResourceName(this._DataHandler.Source.Name, ProjectResourceType.Layer);
                        tbLineLayerName.Text = GuiComponentAccessor.Instance.RegioApplication.Project.GetUniqueResourceName(this._DataHandler.Source.Name, ProjectResourceType.Layer);
                    }
                }
            }
            else
            {
                // In attribute mode, default names are still prepared so that a later switch to a
                // "new" option has a name.
                if (this._DataHandler.Source.Name.Equals(RegioApplication.StringTable.Get("Clipboard")))
                {
                    tbPointLayerName.Text = GuiComponentAccessor.Instance.RegioApplication.Project.GetUniqueResourceName(GuiManager.StringTable.Get("DefaultNewLayerName_Point"), ProjectResourceType.Layer);
                    tbLineLayerName.Text = GuiComponentAccessor.Instance.RegioApplication.Project.GetUniqueResourceName(GuiManager.StringTable.Get("DefaultNewLayerName_Line"), ProjectResourceType.Layer);
                }
                else
                {
                    tbPointLayerName.Text = GuiComponentAccessor.Instance.RegioApplication.Project.GetUniqueResourceName(this._DataHandler.Source.Name, ProjectResourceType.Layer);
                    tbLineLayerName.Text = GuiComponentAccessor.Instance.RegioApplication.Project.GetUniqueResourceName(this._DataHandler.Source.Name, ProjectResourceType.Layer);
                }
            }

            #endregion  Set initial values for control

            // first start has no one selected
            if (!rbImport.Checked && !rbGeocodeNewPoint.Checked && !rbUpdatePoint.Checked && !rbGeocodeNewLine.Checked && !rbUpdateLine.Checked
                && !rbNewSourceGeometryLayer.Checked && !rbUpdateSourceGeometry.Checked)
                rbGeocodeNewPoint.Checked = true;

            // This runs once with a non-RadioButton sender to sync the visibility of controls.
            // Its SetAction returns early because _Initialized is still false. SetAction is
            // called separately only after _Initialized is set.
            Handle_rb_CheckedChanged(this, EventArgs.Empty);
            // Set only after every control is in place, so that the SetAction call below applies
            // the finished selection once.
            this._Initialized = true;


            SetAction();


            // The neighbouring steps are taken from the wizard after SetAction has updated the
            // handler.
            PreviousStep = ((DynamicImportWizard)Wizard).GetPreviousStep(this);
            NextStep = ((DynamicImportWizard)Wizard).GetNextStep(this);

        }


        /// <summary>
        /// Toggles five controls; pnlGeocodeGeo itself is shown or hidden by
        /// Handle_rb_CheckedChanged.
        /// </summary>
        private void SetSourceGeometryVisible(bool visible)
        {
            rbNewSourceGeometryLayer.Visible = visible;
            lbNewLayerName.Visible = visible;
            rbUpdateSourceGeometry.Visible = visible;
            cbSourceGeometryLayer.Visible = visible;
            tbSoureGeometryLayerName.Visible = visible;
        }

        /// <summary>
        /// Never cancels. It only refreshes the previous and next steps before the wizard moves on.
        /// </summary>
        private void ImportAction_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
        {
            PreviousStep = ((DynamicImportWizard)Wizard).GetPreviousStep(this);
            NextStep = ((DynamicImportWizard)Wizard).GetNextStep(this);
        }

        /// <summary>
        /// Builds the import combo list. Project layers come first, sorted by LayerComparer. Then
        /// comes each background project, sorted by name, as a header string followed by its
        /// wrapped default layers. Example: project layers B and A plus background X with default
        /// layer Z give A, B, the header for X, and the wrapper for Z. A background project without
        /// default layers adds no header.
        /// </summary>
        private object[] GetAllLayers()
        {
            List<object> items = new List<object>();

            List<SymeLor.GeoMarketing.Api.Layer> layers = new List<SymeLor.GeoMarketing.Api.Layer>();
            for (int i = 0; i < GuiComponentAccessor.Instance.RegioApplication.Project.Layers.Count; i++)
            {
                // A layer is left out only when it is the handler's target and the handler created
                // it.
                if (GuiComponentAccessor.Instance.RegioApplication.Project.Layers[i] != this._DataHandler.TargetLayer || !this._DataHandler.TargetLayerCreated)
                    layers.Add(GuiComponentAccessor.Instance.RegioApplication.Project.Layers[i]);
            }
            layers.Sort(new LayerComparer());
            foreach (SymeLor.GeoMarketing.Api.Layer l in layers)
                items.Add(l);

            BackgroundProject[] bgs = GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects;
            string[] names = new string[bgs.Length];
            for (int i = 0; i < bgs.Length; i++)
                names[i] = bgs[i].BackgroundProjectName;
            // Sorts the background projects in parallel with their names, so bgs ends up in name
            // order.
            System.Array.Sort(names, bgs);

            foreach (BackgroundProject bg in bgs)
            {
                SymeLor.GeoMarketing.Api.Layer[] defLayers = bg.GetDefaultLayers();
                if (defLayers != null && defLayers.Length > 0)
                {
                    // Default layers are sorted within each background project before they are
                    // wrapped.
                    System.Array.Sort(defLayers, new LayerComparer());
                    items.Add(GuiManager.StringTable.Get("DefaultLayerHGP", bg.BackgroundProjectName));
                    foreach (SymeLor.GeoMarketing.Api.Layer l in defLayers)
                        items.Add(new DefaultLayerWrapper(l));
                }
            }

            return items.ToArray();
        }

        /// <summary>
        /// Returns the project's Point layers when points is true, otherwise its Line layers,
        /// sorted by LayerComparer. A layer the handler created as its target is left out. The
        /// object[] form suits Items.AddRange.
        /// </summary>
        private object[] GetPointOrLineLayers(bool points)
        {
            List<SymeLor.GeoMarketing.Api.Layer> layers = new List<SymeLor.GeoMarketing.Api.Layer>();
            foreach (SymeLor.GeoMarketing.Api.Layer l in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
            {
                if (
                    ((l.Type == LayerType.Point && points)) ||
                     (l.Type == LayerType.Line && !points))
                {
                    if (!this._DataHandler.TargetLayerCreated || l != this._DataHandler.TargetLayer)
                        layers.Add(l);
                }
            }
            layers.Sort(new LayerComparer());
            ArrayList items = new ArrayList();
            items.AddRange(layers.ToArray());
            return (object[])items.ToArray(typeof(object));
        }

        /// <summary>
        /// A header string selected in the import combo is skipped by moving to the next item. That
        /// raises this event again and reaches SetAction with the first wrapped layer. Example:
        /// choosing the header at index 2 selects index 3. A header in the last position stays
        /// selected, and SetAction then finds no target.
        /// </summary>
        private void Handle_cb_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (sender == this.cbImportLayer
                && this.cbImportLayer.SelectedItem is string
                && this.cbImportLayer.SelectedIndex < this.cbImportLayer.Items.Count - 1)
            {
                this.cbImportLayer.SelectedIndex++;
            }
            else
                SetAction();
        }

        /// <summary>
        /// Checks the radio buttons in a fixed order. Both source geometry options, and the case
        /// where none is checked, return PointPosition.
        /// </summary>
        private DataImportMode GetDataImportMode()
        {
            if (this.rbImport.Checked)
                return DataImportMode.AttributesData;
            else if (rbGeocodeNewPoint.Checked || rbUpdatePoint.Checked)
                return DataImportMode.PointPosition;
            else if (rbGeocodeNewLine.Checked || rbUpdateLine.Checked)
                return DataImportMode.LinePosition;
            else
                return DataImportMode.PointPosition;
        }

        /// <summary>
        /// Attribute mode unwraps background default layers, and a header string gives null. The
        /// position modes return the selected layer of the checked update option. The direct casts
        /// give null when nothing is selected. A "new" option gives null, which tells SetAction to
        /// create or reuse a layer.
        /// </summary>
        private SymeLor.GeoMarketing.Api.Layer GetTargetLayer()
        {
            switch (GetDataImportMode())
            {
                case DataImportMode.AttributesData:
                    if (this.cbImportLayer.SelectedItem is SymeLor.GeoMarketing.Api.Layer)
                        return ((SymeLor.GeoMarketing.Api.Layer)this.cbImportLayer.SelectedItem);
                    else if (this.cbImportLayer.SelectedItem is DefaultLayerWrapper)
                        return ((DefaultLayerWrapper)this.cbImportLayer.SelectedItem).Layer;
                    else
                        return null;
                case DataImportMode.PointPosition:
                case DataImportMode.LinePosition:
                    if (this.rbUpdatePoint.Checked)
                        return ((SymeLor.GeoMarketing.Api.Layer)this.cbPointLayer.SelectedItem);
                    else if (this.rbUpdateLine.Checked)
                        return ((SymeLor.GeoMarketing.Api.Layer)this.cbLineLayer.SelectedItem);
                    else if (this.rbUpdateSourceGeometry.Checked)
                        return ((SymeLor.GeoMarketing.Api.Layer)this.cbSourceGeometryLayer.SelectedItem);
                    else
                        return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only the point and line name boxes are wired to this handler, so the else branch handles
        /// the line box. A non-empty name is made unique among project layers. An empty one is
        /// refilled with the default name, using the clipboard or source name rule from ShowStep.
        /// </summary>
        private void Handle_tb_Leave(object sender, System.EventArgs e)
        {
            if (((System.Windows.Forms.TextBox)sender).Text != "")
                ((System.Windows.Forms.TextBox)sender).Text = GuiComponentAccessor.Instance.RegioApplication.Project.GetUniqueResourceName(((System.Windows.Forms.TextBox)sender).Text, ProjectResourceType.Layer);
            else
            {
                if (sender == this.tbPointLayerName)
                {
                    if (this._DataHandler.Source.Name.Equals(RegioApplication.StringTable.Get("Clipboard")))
                        tbPointLayerName.Text = GuiComponentAccessor.Instance.RegioApplication.Project.GetUniqueResourceName(GuiManager.StringTable.Get("DefaultNewLayerName_Point"), ProjectResourceType.Layer);
                    else
                        tbPointLayerName.Text = GuiComponentAccessor.Instance.RegioApplication.Project.GetUniqueResourceName(this._DataHandler.Source.Name, ProjectResourceType.Layer);
                }
                else
                {
                    if (this._DataHandler.Source.Name.Equals(RegioApplication.StringTable.Get("Clipboard")))
                        tbLineLayerName.Text = GuiComponentAccessor.Instance.RegioApplication.Project.GetUniqueResourceName(GuiManager.StringTable.Get("DefaultNewLayerName_Line"), ProjectResourceType.Layer);
                    else
                        tbLineLayerName.Text = GuiComponentAccessor.Instance.RegioApplication.Project.GetUniqueResourceName(this._DataHandler.Source.Name, ProjectResourceType.Layer);
                }
            }
            // Applies the edited name, which can reuse or replace the layer created for the "new"
            // option.
            SetAction();
        }
        #endregion Private Methods

        /// <summary>
        /// Sets each flow panel child to the control's width minus 6, so the options fill the
        /// width. Suspending layout batches the resizes into one layout pass.
        /// </summary>
        private void ImportAction_SizeChanged(object sender, EventArgs e)
        {
            this.SuspendLayout();
            foreach (Control c in this.flowLayoutPanel1.Controls)
                c.Width = this.Width - 6;
            this.ResumeLayout();
        }
    }
}
