using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J29 new and imported layouts, J31 inserting an element by a drag and J32 fast formatting, through the ribbon's tool
    /// dispatch and the active layout window as the started program shows them.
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

        // J29: a file that is no layout file (text, empty, another kind of file) or a cut one is
        // refused with the program's message, from the file menu and as a template.
        [Theory]
        [InlineData("text", false)]
        [InlineData("empty", true)]
        [InlineData("program", false)]
        [InlineData("cut", true)]
        public void ImportLayoutFromFile_RefusesAFileWithoutALayout_WithTheProgramsMessage(string kind, bool asTemplate)
        {
            _started.NewProject();
            string file = Path.Combine(_started.Dir, kind + ".layout");
            if (kind == "text")
                File.WriteAllText(file, "this is not a layout\n");
            else if (kind == "empty")
                File.WriteAllBytes(file, new byte[0]);
            else if (kind == "program")
                File.Copy(typeof(Layout).Assembly.Location, file);
            else
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    _started.App.Project.ExportLayout(_started.App.Project.Layouts[0], ms, asTemplate, true, "Cut");
                    File.WriteAllBytes(file, ms.ToArray().Take((int)ms.Length / 2).ToArray());
                }
            }
            int layouts = _started.App.Project.Layouts.Count;
            string message = null;
            bool opened = false;
            // answers the file dialog with the file, as the user types it, and reads the message box
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    FieldInfo owner = f.GetType().GetField("owner", Any), text = f.GetType().GetField("msgbox_text", Any);
                    FileDialog dialog = owner == null ? null : owner.GetValue(f) as FileDialog;
                    if (dialog != null && f.Visible && !opened)
                    {
                        opened = true;
                        ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Any).GetValue(dialog)).Text = file;
                        ((Button)typeof(FileDialog).GetField("openSaveButton", Any).GetValue(dialog)).PerformClick();
                    }
                    else if (text != null && f.Visible)
                    {
                        message = (string)text.GetValue(f);
                        f.Close();
                    }
                }
            };
            timer.Start();
            try
            {
                object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
                gm.GetType().GetMethod("Handle_ProjectExplorer_ImportLayout", Any).Invoke(gm, new object[] { new object[] { asTemplate, _started.App.Project.Layouts[0].Folder.Key } });
            }
            finally
            {
                timer.Dispose();
            }
            Assert.Contains("Import Layout " + file, message);
            Assert.Equal(layouts, _started.App.Project.Layouts.Count);
        }

        [Fact]
        public void FastFormatting_AppliesTheSymbolTheEffectsAndTheOrderToTheSelection()
        {
            _started.NewProject();
            Layer shops = _started.App.Project.NewLayer("Shops", SymeLor.GeoMarketing.Api.LayerType.Point, null);
            _started.App.Project.LoadResource(shops);
            int shop = shops.AddGeoObject(new[] { new Point(8500000, 50000000) });
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            MapLayer mapLayer = map.WorkLayer = map.InsertSorted(shops);
            shops.SelectAll(true);
            RgSymbol symbol = RgSymbol.CreateDefault();
            symbol.Color = Color.Green;
            symbol.UsesOriginalColor = false;
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            ModalDialogs.Close("MessageBoxForm", () => gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "FastFormatSymbol", new object[] { symbol } }));
            Assert.Equal(Color.Green.ToArgb(), mapLayer.Presentations.Individual.GetSymbol(shop).Color.ToArgb());

            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            lc.ActivePage.Element(0).Rectangle = new RECTANGLE(500, 29200, 20500, 16000);
            TextElement text = lc.ActivePage.AddText(new RECTANGLE(1000, 10000, 10000, 8000), "Sales", new RgFont());
            RectangleElement box = lc.ActivePage.AddRectangle(new RECTANGLE(12000, 10000, 16000, 6000));
            lc.ActiveMap = null;
            lc.SelectElement(text.Key, true);
            object toolbar = gm.GetType().GetProperty("Toolbar", Any).GetValue(gm);
            UltraToolbarsManager manager = (UltraToolbarsManager)toolbar.GetType().GetProperty("UltraToolbarsManager", Any).GetValue(toolbar);
            Action<string> click = key => typeof(ToolBase).GetMethod("PerformClick", Any).Invoke(manager.Tools[key], null);
            // the toolbar shows a font without effect, the user clicks Boxed
            toolbar.GetType().GetMethod("SetFastFormat_FontEffect", Any).Invoke(toolbar, new object[] { RegioFontEffect.None });
            click("FastFormatCaptionBoxed");
            Assert.Equal(RegioFontEffect.Rectangle, text.Font.Effect);
            click("FastFormatFontHalo");
            Assert.Equal(RegioFontEffect.Halo, text.Font.Effect);

            lc.SelectAllElements(false);
            lc.SelectElement(box.Key, true);
            Tool("FormatOrderToBack");
            Assert.Equal(0, lc.ActivePage.GetElementIndex(box.Key));
        }
    }
}
