/*
 * Tests that north arrows, scale bars, legends and tables of contents, once inserted through the
 * GUI manager, are edited by their settings controls. Each test inserts one element into a fresh
 * project and finds it as the only one of its kind. It then fills the element's settings control
 * with Init and changes values in the control's inner widgets. Finally it calls
 * AssignSettingsToLayoutElement and checks the element itself. GUI types and members are reached
 * by name through reflection on the Gui assembly. All tests share one running program through the
 * "Started program" collection fixture.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using RECTANGLE = SymeLor.GeoMarketing.Shared.RECTANGLE;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J31 insert and set up layout elements: the Gui adds the element to the active page for its
    /// reference map and selects it (GuiManager.AddNew*); the element's settings control of the
    /// presentations pane is filled from the element (Init) and writes its settings back to the
    /// selected elements (AssignSettingsToLayoutElement -> Api -> Backend).
    /// </summary>
    [Collection("Started program")]
    public class LayoutElementControlTests
    {
        /// <summary>
        /// Includes non-public and static members, since the GuiManager singleton, the designer
        /// fields and the event handlers used below are not public.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Gui types are looked up by their full names in the assembly that holds
        /// GuiComponentAccessor.
        /// </summary>
        private static readonly Assembly GuiAssembly = typeof(GuiComponentAccessor).Assembly;
        private readonly RegioApplication _app;

        public LayoutElementControlTests(StartedProgram started)
        {
            // The application comes from the shared fixture, so every test here acts on the same
            // running program.
            _app = started.App;
        }

        private object NewProject()
        {
            // An open project must close, or the test fails here, before the new-project command
            // runs; the later Assert.Single calls then see only the element this test adds.
            if (_app.Project != null)
                Assert.True(_app.CloseProject());
            // The throwOnError argument is true, so a renamed GuiManager fails at once instead of
            // giving null.
            object gm = GuiAssembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "FileNewProject", new object[0] });
            return gm;
        }

        [Fact]
        public void NorthArrowControl_AppliedToTheInsertedNorthArrow_ChangesItsTypeAndColour()
        {
            object gm = NewProject();
            // RECTANGLE takes left, top, right and bottom with top above bottom, so this is a 2000
            // by 2000 square at the left of the page.
            gm.GetType().GetMethod("AddNewNorthArrow", Any).Invoke(gm, new object[] { new RECTANGLE(1000, 3000, 3000, 1000) });
            // Assert.Single both proves that exactly one north arrow was added and returns it for
            // the checks below.
            NorthArrowElement element = Assert.Single(GuiComponentAccessor.Instance.ActivatedMap.GetNorthArrows());
            NorthArrowType before = element.Description.Type;

            // Passing true allows a non-public parameterless constructor.
            Control control = (Control)Activator.CreateInstance(GuiAssembly.GetType("SymeLor.GeoMarketing.Gui.Presentations.NorthArrowControl", true), true);
            // Init is chosen by its parameter type.
            control.GetType().GetMethod("Init", new[] { typeof(NorthArrowElement) }).Invoke(control, new object[] { element });
            object content = control.GetType().GetField("northArrowContentControl1", Any).GetValue(control);
            ComboBox types = (ComboBox)content.GetType().GetField("cbType", Any).GetValue(content);
            // The type box holds one item per enum value.
            Assert.Equal(Enum.GetValues(typeof(NorthArrowType)).Length, types.Items.Count);
            // Moving one item on, with wraparound, picks a type other than the current one if the
            // items follow enum order; for example, with four types and the current one at 3,
            // index (3 + 1) % 4 = 0 is chosen.
            types.SelectedIndex = ((int)before + 1) % types.Items.Count;
            object colours = content.GetType().GetField("foreBackColorSelector1", Any).GetValue(content);
            // An opaque colour is used so that the ToArgb comparison below matches exactly.
            colours.GetType().GetProperty("Foreground").SetValue(colours, System.Drawing.Color.FromArgb(255, 10, 20, 30));
            control.GetType().GetMethod("AssignSettingsToLayoutElement").Invoke(control, null);

            // The element takes whatever the box shows, and the next line proves that this differs
            // from the starting type.
            Assert.Equal((NorthArrowType)types.SelectedItem, element.Description.Type);
            Assert.NotEqual(before, element.Description.Type);
            Assert.Equal(System.Drawing.Color.FromArgb(255, 10, 20, 30).ToArgb(), element.Description.Color.ToArgb());
        }

        [Fact]
        public void MapScaleControl_AppliedToTheInsertedScaleBar_ChangesItsTypeAndTheMapScale()
        {
            object gm = NewProject();
            gm.GetType().GetMethod("AddNewMapScale", Any).Invoke(gm, new object[] { new RECTANGLE(1000, 3000, 5000, 2000) });
            MapScaleElement element = Assert.Single(GuiComponentAccessor.Instance.ActivatedMap.GetMapScales());
            MapScaleType before = element.Description.Type;
            // Doubling gives a scale that differs from the map's current one.
            float scale = element.Map.Scale * 2;

            Control control = (Control)Activator.CreateInstance(GuiAssembly.GetType("SymeLor.GeoMarketing.Gui.Presentations.MapScaleControl", true), true);
            control.GetType().GetMethod("Init", new[] { typeof(MapScaleElement) }).Invoke(control, new object[] { element });
            object content = control.GetType().GetField("mapScaleContentControl1", Any).GetValue(control);
            ComboBox types = (ComboBox)content.GetType().GetField("cbType", Any).GetValue(content);
            // Init must show the element's current type before anything is changed.
            Assert.Equal(before, (MapScaleType)types.SelectedItem);
            types.SelectedIndex = (types.SelectedIndex + 1) % types.Items.Count;
            object scales = content.GetType().GetField("cbScale", Any).GetValue(content);
            scales.GetType().GetProperty("ScaleValue").SetValue(scales, scale);
            control.GetType().GetMethod("AssignSettingsToLayoutElement").Invoke(control, null);

            Assert.Equal((MapScaleType)types.SelectedItem, element.Description.Type);
            Assert.NotEqual(before, element.Description.Type);
            // Precision 0 compares the values rounded to whole numbers, which tolerates float
            // rounding on the way through the backend.
            Assert.Equal(scale, element.Map.Scale, 0);
        }

        [Fact]
        public void LayoutLegendControl_FreeTextEditedAndApplied_ShowsInTheInsertedLegend()
        {
            object gm = NewProject();
            gm.GetType().GetMethod("AddNewLegend", Any).Invoke(gm, new object[] { new RECTANGLE(1000, 8000, 6000, 3000) });
            MapLegendElement element = Assert.Single(GuiComponentAccessor.Instance.ActivatedMap.GetLegends());

            Control control = (Control)Activator.CreateInstance(GuiAssembly.GetType("SymeLor.GeoMarketing.Gui.Presentations.LayoutLegendControl", true), true);
            control.GetType().GetMethod("Init", new[] { typeof(MapLegendElement) }).Invoke(control, new object[] { element });
            object content = control.GetType().GetField("layoutLegendContentControl1", Any).GetValue(control);
            // The handlers are called directly with a null sender, in the user's order: a new
            // free-text entry, then its text, then Leave to commit the text before the settings
            // are assigned.
            content.GetType().GetMethod("handle_btnNewFreeText_Click", Any).Invoke(content, new object[] { null, EventArgs.Empty });
            object header = content.GetType().GetField("_individualHeaderControl", Any).GetValue(content);
            ((TextBox)header.GetType().GetProperty("FreeTextBox").GetValue(header)).Text = "Legend test text";
            content.GetType().GetMethod("handle_tbFreeText_Leave", Any).Invoke(content, new object[] { null, EventArgs.Empty });
            control.GetType().GetMethod("AssignSettingsToLayoutElement").Invoke(control, null);

            // The single free text is expected as the legend's first item.
            RgMapLegendItem item = element.GetLegendItems()[0];
            Assert.Equal(RgMapLegendItemType.FreeText, item.Type);
            Assert.Equal("Legend test text", item.Text);
        }

        [Fact]
        public void TocControl_FontTabAppliedToTheInsertedToc_SetsTheFontOfTheFirstHeadingOnly()
        {
            object gm = NewProject();
            gm.GetType().GetMethod("AddNewToc", Any).Invoke(gm, new object[] { new RECTANGLE(1000, 8000, 9000, 3000) });
            SymeLor.GeoMarketing.RegioControls.LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            // The element is found through the single selected key, because AddNewToc selects the
            // element it inserts.
            TOCElement element = (TOCElement)lc.ActivePage.SearchElement(Assert.Single(lc.SelectedObjectKeys));
            // The page-number size is kept to prove that only the heading font changes.
            float pageNoSize = element.TocFormat.PageNoFormats[0].Font.Size;
            // If the size were already 36, the check after the assignment would prove nothing.
            Assert.NotEqual(36f, element.TocFormat.ContentFormats[0].Font.Size);

            // The font tab edits through a separate format control, which is attached to the TOC
            // control after Init.
            Control format = (Control)Activator.CreateInstance(GuiAssembly.GetType("SymeLor.GeoMarketing.Gui.Presentations.Version13.IndividualFormatControl_v13", true), true);
            Control control = (Control)Activator.CreateInstance(GuiAssembly.GetType("SymeLor.GeoMarketing.Gui.Presentations.TocControl", true), true);
            control.GetType().GetMethod("Init", new[] { typeof(TOCElement) }).Invoke(control, new object[] { element });
            control.GetType().GetMethod("AttachFormatControl").Invoke(control, new object[] { format });
            Type tabPath = GuiAssembly.GetType("SymeLor.GeoMarketing.Gui.Presentations.TabPath", true);
            // TabPath is not public, so its value is parsed by name.
            control.GetType().GetMethod("SetActiveTab").Invoke(control, new[] { Enum.Parse(tabPath, "FormatFontFont") });
            ListBox items = (ListBox)control.GetType().GetField("lbTocItems", Any).GetValue(control);
            Assert.Equal(10, items.Items.Count);
            // Only the first of the items, the first heading, is selected, so the font goes to it
            // alone.
            Assert.Equal(items.Items[0], Assert.Single(items.SelectedItems));
            // The new font is a copy of the current heading font with only its size changed.
            format.GetType().GetProperty("SelectedFont").SetValue(format, new RgFont(element.TocFormat.ContentFormats[0].Font) { Size = 36 });
            control.GetType().GetMethod("AssignSettingsToLayoutElement").Invoke(control, null);

            Assert.Equal(36f, element.TocFormat.ContentFormats[0].Font.Size, 1);
            Assert.Equal(pageNoSize, element.TocFormat.PageNoFormats[0].Font.Size, 1);
        }
    }
}
