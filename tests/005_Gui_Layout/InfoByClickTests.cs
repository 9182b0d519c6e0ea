using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.RegioControls;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J52 info by click: a click on a shop asks the map for the objects at the clicked layout
    /// point (InfoBrowserControl.GetInfo), which must find the shop as drawn.
    /// </summary>
    [Collection("Started program")]
    public class InfoByClickTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public InfoByClickTests(StartedProgram started)
        {
            started.NewProject();
        }

        [Fact]
        public void ObjectsAtLayoutPoint_OnAShop_FindThatShopOnly()
        {
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            Project project = map.Layout.Project;
            Layer layer = project.NewLayer("Shops", LayerType.Point, null);
            project.LoadResource(layer);
            for (int i = 0; i < 4; i++)
                layer.AddGeoObject(new[] { new Point(8000000 + 10000 * i, 50000000) });
            map.Layout.StartTransaction("TA_Map_AddLayer");
            MapLayer shops = map.WorkLayer = map.ElementRoot.InsertLayer(layer, -1);
            map.Layout.CommitTransaction();
            object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { "MapSectionFitAll", new object[0] });
            for (int i = 0; i < 20; i++) { Application.DoEvents(); Thread.Sleep(20); }
            LayoutDisplayContext ldc = ((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).DisplayContext;

            int[][] keys = map.GetObjectKeysAtLayoutPoint(map.GeoToLayout(new Point(8020000, 50000000)), ldc, false, new[] { shops });

            Assert.Equal(new[] { layer.GetObjectKey(2) }, keys.Single(k => k.Length > 0));
        }
    }
}
