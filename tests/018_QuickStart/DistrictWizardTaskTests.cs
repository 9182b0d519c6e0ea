using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.QuickStart;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.QuickStart
{
    /// <summary>
    /// The quick-start task "district wizard" as its panel button starts it
    /// (QuickStartManager.ExecTask_ShowDistrictWizard). The task and districts are licensed: the
    /// test begins behind both checks, with the district facade made as the Backend's
    /// TryLoadDistrict makes it.
    /// </summary>
    [Collection("Started program")]
    public class DistrictWizardTaskTests : IDisposable
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        readonly StartedProgram _started;

        public DistrictWizardTaskTests(StartedProgram started)
        {
            _started = started;
            Backend.Backend backend = (Backend.Backend)started.App.InternalApplication;
            if (backend.DistrictFacade == null)
            {
                Type facade = Assembly.Load("SymeLor.GeoMarketing.District").GetExportedTypes()
                    .Single(t => t.IsClass && typeof(global::SymeLor.GeoMarketing.Interfaces.District.IDistrictFacade).IsAssignableFrom(t));
                typeof(Backend.Backend).GetField("_districtFacade", Any).SetValue(backend, facade.GetMethod("CreateInstance", new[] { typeof(Backend.Backend) }).Invoke(null, new object[] { backend }));
            }
            started.NewProject();
        }

        public void Dispose()
        {
            _started.NewProject();
        }

        // J64: the task hands the click on as the toolbar hands on the plug-in's tools, and the
        // district plug-in opens its wizard on the work layer (an area layer) of the activated map.
        [Fact]
        public void DistrictWizardTask_OpensTheWizardOfTheDistrictPlugin()
        {
            Project project = _started.App.Project;
            Layer areas = project.NewLayer("Areas", LayerType.Polygon, null);
            project.LoadResource(areas);
            areas.AddGeoObject(new[] { new Point(8000000, 50000000), new Point(8010000, 50000000), new Point(8010000, 50010000), new Point(8000000, 50000000) });
            areas.SetSegmentation(true);
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            map.Layout.StartTransaction("TA_Map_AddLayer");
            map.WorkLayer = map.ElementRoot.InsertLayer(areas, -1);
            map.Layout.CommitTransaction();

            int wizards = 0;
            int errors = ModalDialogs.Close("frmUnexpectedException", () => wizards = ModalDialogs.Close("DistrictWizard", () => typeof(QuickStartApi).Assembly
                .GetType("SymeLor.GeoMarketing.QuickStart.QuickStartManager").GetMethod("ExecTask_ShowDistrictWizard").Invoke(null, null)));
            Assert.Equal(new[] { 1, 0 }, new[] { wizards, errors });
        }
    }
}
