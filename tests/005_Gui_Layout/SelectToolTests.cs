using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J25, J26, J29: the select tool of a layout window, which selects an element by a click.
    /// </summary>
    [Collection("Started program")]
    public class SelectToolTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly StartedProgram _started;

        public SelectToolTests(StartedProgram started)
        {
            _started = started;
        }

        private static object GuiManager()
        {
            return typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
        }

        private static void Tool(string key)
        {
            GuiManager().GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(GuiManager(), new object[] { key, new object[0] });
        }

        // The layout window is closed and opened again as the project explorer's double click
        // opens it; a click in the middle of its map selects the map.
        [Fact]
        public void LayoutOpenedFromTheProjectExplorer_AClickOnTheMap_SelectsIt()
        {
            _started.NewProject();
            Assert.True(_started.App.Project.SaveAs(System.IO.Path.Combine(_started.Dir, "select.symelor")));
            Layout layout = _started.App.Project.Layouts.Cast<Layout>().Single();
            GuiComponentAccessor.Instance.SetResourceVisible(layout, false);
            GuiManager().GetType().GetMethod("mcFileOpenResources", Any).Invoke(GuiManager(), new object[] { new[] { layout.Key } });

            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Map map = lc.ActivePage.Maps.Cast<Map>().Single();
            RECTANGLE r = map.Rectangle;
            Point pixel = lc.DisplayContext.ToPixel(new Point((r.Left + r.Right) / 2, (r.Top + r.Bottom) / 2));
            PostedInput.Post(lc.DisplayControl, Win.WM_LBUTTONUP, pixel);
            typeof(LayoutControl).GetMethod("Handle_pictLayout_MouseDown", Any).Invoke(lc, new object[] { lc.DisplayControl, new MouseEventArgs(MouseButtons.Left, 1, pixel.X, pixel.Y, 0) });

            Assert.Equal(new[] { map.Key }, lc.SelectedObjectKeys);
        }

        // Map > Map Layer Objects > Edit Select > Edit Select Click after an insert tool.
        [Fact]
        public void EditSelectClick_AfterAnInsertTool_SetsTheSelectTool()
        {
            _started.NewProject();
            Tool("InsertRect");
            Tool("EditSelectClick");
            Assert.Equal(LayoutClickType.Select, GuiComponentAccessor.Instance.ActivatedLayoutControl.ClickType);
        }
    }
}
