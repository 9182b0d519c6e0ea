using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizards.ShadingWizard
{
    using LayerType = SymeLor.GeoMarketing.Api.LayerType;
    /// <summary>
    /// This class represents the wizard used to spread shadings.
    /// </summary>
    sealed internal class ShadingWizard : BaseWizard
    {
        private MapLayer _MapLayer = null;
        private ShadingHandler _ShadingHandler = null;

        private IContainer components;
        
        /// <summary>
        /// This property is used to query the user´s preference if the next step should be wizard or form-based.
        /// </summary>
        public bool ShowShadingDialog
        {
            get { return this._ShadingHandler.ShowDialog; }
        }
        
        /// <summary>
        /// This property is used to hold the map layer which should get the shading(s). It can also be used to hold the newly created layer.
        /// </summary>
        public MapLayer SelectedMapLayer
        {
            get { return this._ShadingHandler.TargetLayer; }
        }

        /// <summary>
        /// Stores a reference to the temporary <see cref="Layout"/> that was created by the wizard. If the wizard
        /// itself completes successfully, this reference must be set to <c>null</c>, before the is closed.
        /// </summary>
        private Layout _createdLayout;

        /// <summary>
        /// Stores a reference to the map of the temporary <see cref="Layout"/> created by the wizard.
        /// </summary>
        private Api.Map _createdMap;

        /// <summary>
        /// Initializes a new ShadingWizard
        /// </summary>
        /// <param name="mapLayer">The map Layer</param>
        public ShadingWizard(MapLayer mapLayer)
        {
            // A null layer means no map exists yet, so a temporary layout is built and its first
            // map layer used instead; createNewLayout can still return null when no non-diagram
            // layers exist, and the steps loader then uses the map of the temporary layout.
            if (mapLayer == null)
            {
                // This call sets _createdLayout as a side effect, which the close handler relies
                // on to remove the layout again.
                mapLayer = createNewLayout();
            }

            this._MapLayer = mapLayer;
            this.InitializeComponent();
            this.Closed += new EventHandler(this.ShadingWizard_Closed);
            this._HelpTopic = "Analyse_Assistent.htm";
        }

        /// <summary>
        /// Used to create steps for <tt>ShadingWizard</tt> after some settings were done prior to this step.
        /// </summary>
        private void ShadingWizard_LoadSteps(object sender, EventArgs e)
        {
            try
            {
                // Step names are the keys used for NextStep and PreviousStep below, so renaming
                // one means updating every reference to it.
                this.FirstStepName = "ChooseMapLayer";

                this._ShadingHandler = new ShadingHandler();
                this._ShadingHandler.Map = (this._MapLayer != null) ? this._MapLayer.Map : this._createdMap;
                this._ShadingHandler.TargetLayer = this._MapLayer;
                // Tells the handler whether the map lives in a layout this wizard owns, so later
                // steps can treat it as disposable.
                this._ShadingHandler.LayoutCreatedInternally = (this._createdLayout != null);

                // step 1
                ChooseMapLayer step_ChooseMapLayer = new ChooseMapLayer();
                step_ChooseMapLayer.ShadingHandler = this._ShadingHandler;
                step_ChooseMapLayer.NextStep = "ChooseFirstLevelConstraints";
                this.Steps.Add("ChooseMapLayer", step_ChooseMapLayer);

                // step 2
                ChooseFirstLevelConstraints step_ChooseFirstLevelConstraints = new ChooseFirstLevelConstraints();
                step_ChooseFirstLevelConstraints.ShadingHandler = this._ShadingHandler;
                step_ChooseFirstLevelConstraints.PreviousStep = "ChooseMapLayer";
                step_ChooseFirstLevelConstraints.NextStep = "ChooseLocationConstraints";
                this.Steps.Add("ChooseFirstLevelConstraints", step_ChooseFirstLevelConstraints);

                // step 3
                ChooseLocationConstraints step_ChooseLocationConstraints = new ChooseLocationConstraints();
                step_ChooseLocationConstraints.ShadingHandler = this._ShadingHandler;
                step_ChooseLocationConstraints.PreviousStep = "ChooseFirstLevelConstraints";
                step_ChooseLocationConstraints.NextStep = "ChooseLocationLayer";
                this.Steps.Add("ChooseLocationConstraints", step_ChooseLocationConstraints);

                // step 4
                ChooseLocationLayer step_ChooseLocationLayer = new ChooseLocationLayer();
                step_ChooseLocationLayer.ShadingHandler = this._ShadingHandler;
                step_ChooseLocationLayer.PreviousStep = "ChooseLocationConstraints";
                step_ChooseLocationLayer.NextStep = "ChooseShading";
                this.Steps.Add("ChooseLocationLayer", step_ChooseLocationLayer);

                // step 4
                ChooseLocationLayer2 step_ChooseLocationLayer2 = new ChooseLocationLayer2();
                step_ChooseLocationLayer2.ShadingHandler = this._ShadingHandler;
                step_ChooseLocationLayer2.PreviousStep = "ChooseLocationConstraints";
                step_ChooseLocationLayer2.NextStep = "ChooseShading";
                this.Steps.Add("ChooseLocationLayer2", step_ChooseLocationLayer2);
                
                // step 5
                ChooseColumns step_ChooseColumns = new ChooseColumns();
                step_ChooseColumns.ShadingHandler = this._ShadingHandler;
                // ChooseColumns looks back to ChooseLocationLayer even though that step goes
                // straight to ChooseShading.
                step_ChooseColumns.PreviousStep = "ChooseLocationLayer";
                step_ChooseColumns.NextStep = "ChooseShading";
                this.Steps.Add("ChooseColumns", step_ChooseColumns);
                
                // step 6
                ChooseShading step_ChooseShading = new ChooseShading();
                step_ChooseShading.ShadingHandler = this._ShadingHandler;
                step_ChooseShading.PreviousStep = "ChooseColumns";
                // Marks the final step; no NextStep is set here.
                step_ChooseShading.IsFinished = true;
                this.Steps.Add("ChooseShading", step_ChooseShading);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Handles the <see cref="ShadingWizard.Closed"/> event of this instance.
        /// </summary>
        /// <param name="sender">The sender of this event.</param>
        /// <param name="e">The arguments of this event.</param>
        private void ShadingWizard_Closed(object sender, EventArgs e)
        {
            try
            {
                // Rollback runs on every close, so changes the handler applied and did not commit
                // are discarded, including on cancel.
                this._ShadingHandler.Rollback();

                // A finished wizard keeps the layout it made, with the shading, and shows it;
                // the wizard's own load of it is closed, so the window holds it as any layout.
                if (this.DialogResult == DialogResult.OK && this._createdLayout != null)
                {
                    GuiComponentAccessor.Instance.SetResourceVisible(this._createdLayout, true);
                    GuiManager.RegioApplication.Project.CloseResource(this._createdLayout);
                    this._createdLayout = null;
                }

                // A cancelled wizard's layout, never saved, is removed here.
                if (this._createdLayout != null && this._createdLayout.IsTemporary)
                {
                    // Dispose and remove temporary created layout
                    if (GuiComponentAccessor.Instance.IsResourceVisible(this._createdLayout))
                    {
                        GuiComponentAccessor.Instance.SetResourceVisible(this._createdLayout, false);
                    }
                    GuiManager.RegioApplication.Project.CloseResource(this._createdLayout);
                    // Cleared so a second close event does not try to close the same resource
                    // again.
                    this._createdLayout = null;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Creates a new temporary <see cref="SymeLor.GeoMarketing.Api.Layout">layout</see> for all maps and layers missing a layout.
        /// </summary>
        /// <returns>A newly created and maintained <see cref="SymeLor.GeoMarketing.Api.MapLayer">layer</see> or null no
        /// new layout could be created.</returns>
        private MapLayer createNewLayout()
        {
             // Create layout by tool eventual saving will be done by wizard!
            string layoutName = GuiManager.StringTable.Get("ShadingWizard_LayoutName");
            // The name comes from the string table, so the layout title follows the UI language.
            _createdLayout = GuiManager.RegioApplication.Project.NewLayout(
                layoutName,
                null,
                GuiManager.RegioApplication.Settings.DefaultLayoutSize,
                GuiManager.RegioApplication.Settings.UseDefaultTemplates);
            // The new layout has to be loaded before its maps and pages are accessed below.
            GuiManager.RegioApplication.Project.LoadResource(_createdLayout);

            // Add map to layout
            Api.Map map = null;
            // Templates may already contain a map; it is reused rather than adding a second one.
            if (_createdLayout.AllMaps != null && _createdLayout.AllMaps.Length > 0)
            {
                map = _createdLayout.AllMaps[0];
            }
            else
            {
                var p = _createdLayout.GetFirstPage();
                // The rectangle spans the whole first page, with top set to the page height and
                // bottom to 0.
                map = p.AddMap(new RECTANGLE(0, p.Section.Size.Height, p.Section.Size.Width, 0), null);
            }
            _createdMap = map;

            // Add all layers to the layout
            foreach (Api.Layer layer in GuiManager.RegioApplication.Project.Layers)
            {
                // Diagram layers are skipped and never added to the map.
                if (layer.Type != LayerType.Diagram)
                {
                    // An index of -1 is passed for each layer, so they are inserted in project
                    // order.
                    map.ElementRoot.InsertLayer(layer, -1);
                }
            }

            // With no layers inserted there is nothing to shade and null is returned to the
            // constructor.
            if (map.MapLayers.Count > 0)
            {
                return map.MapLayers[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ShadingWizard));
            this.SuspendLayout();
            // 
            // panelStep
            // 
            this.panelStep.BackColor = SystemColors.Control;
            resources.ApplyResources(this.panelStep, "panelStep");
            // 
            // ShadingWizard
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Logo = IconResources.analysis_wizard_64;
            this.Name = "ShadingWizard";
            this.ShowInTaskbar = false;
            this.SideBarImage = WizardResources.wizard;
            this.SideBarLogo = IconResources.analysis_wizard_64;
            this.LoadSteps += new EventHandler(this.ShadingWizard_LoadSteps);
            this.ResumeLayout(false);
        }
    }
}
