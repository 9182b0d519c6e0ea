/*
 * Checks that the grid settings dialog shows the description text of each grid calculation mode
 * and hands that mode back into a description. The dialog is created by reflection from the Gui
 * assembly. It works on one point layer of three objects with a grid renderer, built on the open
 * map and shared by all cases. Each case initialises the dialog's settings control with a
 * description and that layer, reads its description label, then has the control fill a fresh
 * default description.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J19 grid presentation: the settings dialog its data control opens (frmGridSettings with a
    /// GridSettingsControl) shows the calculation method of the description and hands it back.
    /// </summary>
    [Collection("Started program")]
    public class PresentationDataTests
    {
        /// <summary>
        /// These flags let reflection reach the private and static members of the Gui types.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        readonly StartedProgram _started;

        public PresentationDataTests(StartedProgram started)
        {
            _started = started;
        }

        /// <summary>
        /// xUnit makes a new instance for each theory case, so only a static field lets all five
        /// cases share the layer.
        /// </summary>
        static MapLayer _pointLayer;

        // A point layer of three shops on the open map (made once for the class), with the grid
        // renderer the Backend adds behind the licence check.
        MapLayer PointLayer()
        {
            if (_pointLayer != null)
                return _pointLayer;
            Project project = _started.App.Project;
            Layer layer = project.NewLayer("GridShops", LayerType.Point, null);
            project.LoadResource(layer);
            // The points step 100000 in x and 50000 in y: (8500000, 50000000), (8600000,
            // 50050000), (8700000, 50100000).
            for (int i = 0; i < 3; i++)
                layer.AddGeoObject(new[] { new Point(8500000 + 100000 * i, 50000000 + 50000 * i) });
            MapLayer mapLayer = GuiComponentAccessor.Instance.ActivatedMap.InsertSorted(layer);
            object internalProject = project.InternalProject;
            // The exact parameter types pick the CreateLayerRenderer overload, and the type 9 is
            // boxed as a ushort to match it.
            object renderer = internalProject.GetType().GetMethod("CreateLayerRenderer", new[] { typeof(ushort), typeof(SymeLor.GeoMarketing.Interfaces.IMapLayer) }).Invoke(internalProject, new object[] { (ushort)9, mapLayer.BackendMapLayer });
            ((IList)mapLayer.BackendMapLayer.GetType().GetField("_renderers", Any).GetValue(mapLayer.BackendMapLayer)).Add(renderer);
            return _pointLayer = mapLayer;
        }

        // Each method is shown with the description text named after it, and OK returns it.
        [Theory]
        [InlineData(GridCalcMode.ProportionalSum, "GridCalcModeProportionalSumPoint")]
        [InlineData(GridCalcMode.ValueAtCenter, "GridCalcModeValueAtCenter")]
        [InlineData(GridCalcMode.AddUpOverlapping, "GridCalcModeAddUpOverlapping")]
        [InlineData(GridCalcMode.CircleBuffer, "GridCalcModeCircleBuffer")]
        [InlineData(GridCalcMode.ThinPlateSpline, "GridCalcModeSpline")]
        public void GridSettings_ShowAndReturnTheCalculationMethod(GridCalcMode mode, string textKey)
        {
            MapLayer mapLayer = PointLayer();
            // The final true lets Activator use a non-public constructor.
            Form dialog = (Form)Activator.CreateInstance(typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.Presentations.Cluster.frmGridSettings", true), true);
            object settings = dialog.GetType().GetProperty("GridSettingsControl", Any).GetValue(dialog);
            GridPresentationDescription description = GridPresentationDescription.CreateDefault();
            // Only the mode differs from the default, so the label can depend only on the mode.
            description.CalcMode = mode;
            object[] args = { description, mapLayer };
            settings.GetType().GetMethod("Init", Any).Invoke(settings, args);

            Label info = (Label)settings.GetType().GetField("lblCalcDescription", Any).GetValue(settings);
            // The expected text comes from the same string table the Gui assembly uses, so the
            // test follows whatever the resources hold.
            Assert.Equal(new SymeLor.GeoMarketing.Shared.StringTable("SymeLor.GeoMarketing.Gui.GuiStrings", typeof(GuiComponentAccessor).Assembly).Get(textKey), info.Text);
            args = new object[] { GridPresentationDescription.CreateDefault() };
            // The control writes into the description object in args[0], which the next assertion
            // reads back.
            settings.GetType().GetMethod("GetParametersToDescription", Any).Invoke(settings, args);
            Assert.Equal(mode, ((GridPresentationDescription)args[0]).CalcMode);
            dialog.Dispose();
        }
    }
}
