/*
 * A wizard that leads the user through district generation. When steps load, it creates one
 * DistrictHandler for the map layer and backend and registers seven steps that all share it. Steps
 * are linked by name through NextStep and PreviousStep. The three Choose methods relink
 * ChooseAction and ChooseSecondLevel so that the options page the user chose sits between them in
 * both directions. If no map layer is given, the constructor first builds a new layout holding the
 * project's layers and uses the first layer of its map.
 */
using System;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.DistrictApi.DistrictWizard
{
    internal partial class DistrictWizard : Gui.Wizard.BaseWizard
    {
        private SymeLor.GeoMarketing.Api.MapLayer _MapLayer;
        private SymeLor.GeoMarketing.DistrictApi.DistrictWizard.DistrictHandler _DistrictHandler;
        private IDistrictFacade _DistrictBackend;
        /// <summary>
        /// This field is set only when the constructor had to create a layout; otherwise
        /// CreatedLayout returns null.
        /// </summary>
        private Layout _createdLayout;

        public Layout CreatedLayout
        {
            get { return _createdLayout; }
        }

        public DistrictHandler DistrictHandler
        {
            get { return _DistrictHandler; }
        }

        public DistrictWizard(SymeLor.GeoMarketing.Api.MapLayer mapLayer, IDistrictFacade backend)
        {
            if (mapLayer == null)
            {
                // createNewLayout returns null when no layer ends up in the new map, so _MapLayer
                // can still be null afterwards.
                mapLayer = createNewLayout();
            }
            _MapLayer = mapLayer;
            _DistrictBackend = backend;
            InitializeComponent();
            _HelpTopic = "DistrictWizard.htm";
        }

        private void DistrictWizard_LoadSteps(object sender, EventArgs e)
        {
            try
            {
                // The handler is created here rather than in the constructor, so the
                // DistrictHandler property returns null until the steps have loaded.
                _DistrictHandler = new DistrictHandler(_MapLayer, _DistrictBackend);

                ChooseBaseLayer step = new ChooseBaseLayer(_DistrictHandler);
                // ChooseBaseLayer has no previous step, and its name matches FirstStepName set in
                // the designer.
                step.PreviousStep = "";
                step.NextStep = "ChooseAction";
                AddStep("ChooseBaseLayer", step);
                
                ChooseAction chooseAction = new ChooseAction(_DistrictHandler);
                chooseAction.PreviousStep = "ChooseBaseLayer";
                // By default ChooseAction leads to the new-districts options.
                // ChooseGenerateCustomers and ChooseGenerateLocations redirect it.
                chooseAction.NextStep = "ChooseGenerateNewOptions";
                AddStep("ChooseAction", chooseAction);

                ChooseGenerateNewOptions generateNew = new ChooseGenerateNewOptions(_DistrictHandler);
                generateNew.NextStep = "ChooseSecondLevel";
                generateNew.PreviousStep = "ChooseAction";
                AddStep("ChooseGenerateNewOptions", generateNew);

                ChooseGenerateWithCustomersOptions generateCustomers = new ChooseGenerateWithCustomersOptions(_DistrictHandler);
                generateCustomers.NextStep = "ChooseSecondLevel";
                generateCustomers.PreviousStep = "ChooseAction";
                AddStep("ChooseGenerateWithCustomersOptions", generateCustomers);

                ChooseGenerateWithLocationsOptions generateLocations = new ChooseGenerateWithLocationsOptions(_DistrictHandler);
                generateLocations.NextStep = "ChooseSecondLevel";
                generateLocations.PreviousStep = "ChooseAction";
                AddStep("ChooseGenerateWithLocationsOptions", generateLocations);

                ChooseSecondLevel chooseSecondLevel = new ChooseSecondLevel(_DistrictHandler);
                // PreviousStep is left unset here. ChooseGenerateNew, ChooseGenerateCustomers or
                // ChooseGenerateLocations fills it in with the options step actually used.
                chooseSecondLevel.NextStep = "Execute";
                AddStep("ChooseSecondLevel", chooseSecondLevel);

                Execute execute = new Execute(_DistrictHandler);
                // Execute is marked as the finishing step and has no NextStep.
                execute.IsFinished = true;
                execute.PreviousStep = "ChooseSecondLevel";
                AddStep("Execute", execute);
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// ChooseAction's NextStep and ChooseSecondLevel's PreviousStep must change together, so
        /// that Back from the second level returns through the same options page. The casts rely on
        /// the steps that LoadSteps added.
        /// </summary>
        internal void ChooseGenerateNew()
        {
            ChooseAction chooseAction = (ChooseAction)GetStep("ChooseAction");
            ChooseSecondLevel chooseSecondLevel = (ChooseSecondLevel)GetStep("ChooseSecondLevel");

            chooseAction.NextStep = "ChooseGenerateNewOptions";
            chooseSecondLevel.PreviousStep = "ChooseGenerateNewOptions";
        }

        /// <summary>
        /// This is the same relinking as ChooseGenerateNew, routed through the customers options
        /// step.
        /// </summary>
        internal void ChooseGenerateCustomers()
        {
            ChooseAction chooseAction = (ChooseAction)GetStep("ChooseAction");
            ChooseSecondLevel chooseSecondLevel = (ChooseSecondLevel)GetStep("ChooseSecondLevel");

            chooseAction.NextStep = "ChooseGenerateWithCustomersOptions";
            chooseSecondLevel.PreviousStep = "ChooseGenerateWithCustomersOptions";
        }

        /// <summary>
        /// This is the same relinking as ChooseGenerateNew, routed through the locations options
        /// step.
        /// </summary>
        internal void ChooseGenerateLocations()
        {
            ChooseAction chooseAction = (ChooseAction)GetStep("ChooseAction");
            ChooseSecondLevel chooseSecondLevel = (ChooseSecondLevel)GetStep("ChooseSecondLevel");

            chooseAction.NextStep = "ChooseGenerateWithLocationsOptions";
            chooseSecondLevel.PreviousStep = "ChooseGenerateWithLocationsOptions";
        }

        /// <summary>
        /// The layout is named from the string table and uses the application's default size and
        /// template setting. It is loaded before its maps are read. Either its first map is reused
        /// or a new map is added.
        /// </summary>
        private MapLayer createNewLayout()
        {
            string sName = DistrictManager.StringTable.Get("DistrictWizard_LayoutName");
            _createdLayout = GuiComponentAccessor.Instance.RegioApplication.Project.NewLayout(sName, null, GuiComponentAccessor.Instance.RegioApplication.Settings.DefaultLayoutSize, GuiComponentAccessor.Instance.RegioApplication.Settings.UseDefaultTemplates);
            GuiComponentAccessor.Instance.RegioApplication.Project.LoadResource(_createdLayout);
            Map map = null;
            if (_createdLayout.Maps != null && _createdLayout.Maps.Length > 0)
            {
                map = _createdLayout.Maps[0];
            }
            else
            {
                // The rectangle for the added map is built from 0 and the layout's full width and
                // height.
                map = _createdLayout.AddMap(new RECTANGLE(0, _createdLayout.Size.Height, _createdLayout.Size.Width, 0), null);
            }

            foreach (Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
            {
                // Project layers of unknown type are left out of the map.
                if (layer.Type != LayerType.Unknown)
                {
                    map.InsertSorted(layer);
                }
            }

            if (map.MapLayers.Count > 0)
            {
                // The first map layer of the map becomes the layer the wizard works on.
                return map.MapLayers[0];
            }
            else
            {
                return null;
            }            
        }

    }
}
