using System;
using System.Drawing;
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
    /// J29 new layouts, J31 inserting an element by a drag and J32 fast formatting, through the ribbon's tool dispatch
    /// and the active layout window as the started program shows them.
    /// </summary>
    [Collection("Started program")]
    public class LayoutToolTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly StartedProgram _started;

        public LayoutToolTests(StartedProgram started)
        {
            _started = started;
        }

        private static void Tool(string key)
        {
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { key, new object[0] });
        }

        private static Section ActiveSection()
        {
            return GuiComponentAccessor.Instance.ActivatedLayoutControl.ActivePage.Section;
        }

        [Fact]
        public void FileNewLayoutLandscapeAndPortrait_MakeLayoutsOfThatOrientation()
        {
            _started.NewProject();
            int layouts = _started.App.Project.Layouts.Count;
            Tool("FileNewLayoutLandscape");
            Assert.True(ActiveSection().Width > ActiveSection().Height);
            Tool("FileNewLayoutPortrait");
            Assert.True(ActiveSection().Height > ActiveSection().Width);
            Assert.Equal(layouts + 2, _started.App.Project.Layouts.Count);
        }

        [Fact]
        public void FastFormatFontBigger_EnlargesTheSelectedText()
        {
            _started.NewProject();
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            lc.ActivePage.Element(0).Rectangle = new RECTANGLE(500, 29200, 20500, 16000);
            TextElement text = lc.ActivePage.AddText(new RECTANGLE(1000, 10000, 10000, 8000), "Sales", new RgFont());
            float size = text.Font.Size;
            lc.ActiveMap = null;
            lc.SelectElement(text.Key, true);
            Tool("FastFormatFontBigger");
            Assert.Equal(size / 0.9f, text.Font.Size, 2);
        }

        [Fact]
        public void InsertMapScale_DraggedBelowTheMap_AddsTheMapsScaleThere()
        {
            _started.NewProject();
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Map map = (Map)lc.ActivePage.Element(0);
            map.Rectangle = new RECTANGLE(500, 29200, 20500, 16000);
            Application.DoEvents();

            Tool("InsertMapScale");
            Point from = lc.DisplayContext.ToPixel(new Point(1000, 3000)), to = lc.DisplayContext.ToPixel(new Point(7000, 1000));
            PostedInput.Post(lc.DisplayControl, Win.WM_MOUSEMOVE, to);
            PostedInput.Post(lc.DisplayControl, Win.WM_LBUTTONUP, to);
            typeof(LayoutControl).GetMethod("Handle_pictLayout_MouseDown", Any).Invoke(lc, new object[] { lc.DisplayControl, new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0) });

            MapScaleElement scale = (MapScaleElement)lc.ActivePage.GetElementAt(new Point(4000, 2000));
            Assert.Equal(map.Key, scale.Map.Key);
            Assert.Equal(LayoutClickType.Select, lc.ClickType);
        }
    }
}
