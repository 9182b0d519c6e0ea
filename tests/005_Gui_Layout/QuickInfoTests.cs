using System.Drawing;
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
    /// J25/J52 quick info: the pointer resting on a shop asks the map layer for the object at that
    /// layout point (LayoutControl.CreateQuickInfoTooltipText), which reads the object's index
    /// colour under the pointer; on the symbol's rim it must find the shop or nothing.
    /// </summary>
    [Collection("Started program")]
    public class QuickInfoTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public QuickInfoTests(StartedProgram started)
        {
            started.NewProject();
        }

        [Fact]
        public void ObjectKeyAt_EveryPixelAcrossAShop_IsThatShopOrNone()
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
            Point center = ldc.ToPixel(map.GeoToLayout(new Point(8020000, 50000000)));

            int found = 0;
            for (int x = center.X - 15; x <= center.X + 15; x++)
            {
                int key = shops.GetObjectKeyAt(ldc.ToLayout(new Point(x, center.Y)), ldc, false);
                Assert.Contains(key, new[] { -1, layer.GetObjectKey(2) });
                found += key == -1 ? 0 : 1;
            }
            Assert.InRange(found, 3, 30);
        }
    }
}
