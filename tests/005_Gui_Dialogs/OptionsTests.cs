using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J66 options: the application menu's ExtrasOptions page (Controls.OptionsControl) is filled
    /// from the program's settings when it opens (Toolbar BeforeToolDropdown) and copies the
    /// edited settings back into RegioApplication.Settings when it closes (AfterToolCloseup).
    /// </summary>
    [Collection("Started program")]
    public class OptionsTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly RegioApplication _app;
        private readonly StartedProgram _started;

        public OptionsTests(StartedProgram started)
        {
            _app = started.App;
            _started = started;
        }

        [Fact]
        public void ExtrasOptions_OpensTheOptionsPage_AndClosingItHandsAChangedSettingToTheProgram()
        {
            Form main = GuiComponentAccessor.Instance.MdiParent;
            UltraToolbarsManager ribbon = (UltraToolbarsManager)main.GetType().GetProperty("UltraToolbar", Any).GetValue(main);
            ToolBase tool = ribbon.Tools["ExtrasOptions"];
            bool before = _app.Settings.ShowQuickInfo;
            try
            {
                // opening the page in the application menu fills it from the settings
                typeof(UltraToolbarsManager).GetMethod("OnBeforeToolDropdown", Any).Invoke(ribbon, new object[] { tool });
                Control page = tool.Control;
                Assert.Equal("OptionsControl", page.GetType().Name);
                CheckBox showQuickInfos = (CheckBox)page.Controls.Find("chkShowQuickInfos", true)[0];
                Assert.Equal(before, showQuickInfos.Checked);

                showQuickInfos.Checked = !before;
                Assert.Equal(before, _app.Settings.ShowQuickInfo);
                // closing the page saves it
                typeof(UltraToolbarsManager).GetMethod("OnAfterToolCloseup", Any).Invoke(ribbon, new object[] { tool });
                Assert.Equal(!before, _app.Settings.ShowQuickInfo);
            }
            finally
            {
                _app.Settings.ShowQuickInfo = before;
            }
        }

        // Opens or closes the options page as the application menu does; returns the page.
        static Control OpenOrClosePage(string menuEvent)
        {
            Form main = GuiComponentAccessor.Instance.MdiParent;
            UltraToolbarsManager ribbon = (UltraToolbarsManager)main.GetType().GetProperty("UltraToolbar", Any).GetValue(main);
            typeof(UltraToolbarsManager).GetMethod(menuEvent, Any).Invoke(ribbon, new object[] { ribbon.Tools["ExtrasOptions"] });
            return ribbon.Tools["ExtrasOptions"].Control;
        }

        // J66, J52: the info tool distances are kept in metres, as the toolbar and the distance
        // window keep them: 1500 m reads 1.50 with kilometres as display unit, and 2 typed there
        // is stored as 2000 m.
        [Fact]
        public void ExtrasOptions_ShowsTheInfoRadiusInTheDisplayUnit_AndStoresTheTypedOneInMetres()
        {
            float radius = _app.Settings.InfoToolRadius;
            GeoLengthUnit unit = _app.Settings.DistanceDisplayUnits;
            _app.Settings.DistanceDisplayUnits = GeoLengthUnit.Kilometer;
            _app.Settings.InfoToolRadius = 1500;
            try
            {
                Control page = OpenOrClosePage("OnBeforeToolDropdown");
                TextBox tbRadius = (TextBox)page.Controls.Find("tbRadius", true)[0];
                Assert.Equal(1.5.ToString("N2"), tbRadius.Text);

                tbRadius.Text = "2";
                OpenOrClosePage("OnAfterToolCloseup");
                Assert.Equal(2000f, _app.Settings.InfoToolRadius);
            }
            finally
            {
                _app.Settings.InfoToolRadius = radius;
                _app.Settings.DistanceDisplayUnits = unit;
            }
        }

        // J66: 2.5 typed key by key into the radius box is kept with its decimals (each decimal point
        // typed was undone, so 2.5 km was stored as 2 km, or as 52 km when typed after the box's text).
        [Fact]
        public void ExtrasOptions_ARadiusTypedWithDecimals_IsStoredWithThem()
        {
            float radius = _app.Settings.InfoToolRadius;
            GeoLengthUnit unit = _app.Settings.DistanceDisplayUnits;
            _app.Settings.DistanceDisplayUnits = GeoLengthUnit.Kilometer;
            try
            {
                TextBox tbRadius = (TextBox)OpenOrClosePage("OnBeforeToolDropdown").Controls.Find("tbRadius", true)[0];
                foreach (string typed in new[] { "2", 2.5.ToString().Substring(0, 2), 2.5.ToString() })
                    tbRadius.Text = typed;
                OpenOrClosePage("OnAfterToolCloseup");
                Assert.Equal(2500f, _app.Settings.InfoToolRadius);
            }
            finally
            {
                _app.Settings.InfoToolRadius = radius;
                _app.Settings.DistanceDisplayUnits = unit;
            }
        }

        // J66: the page opened and closed without a change keeps the info radius to the metre: its box
        // shows two decimals of the display unit, and 1234 m shown as 1.23 km came back as 1230 m.
        [Fact]
        public void ExtrasOptions_OpenedAndClosedUntouched_KeepsTheInfoRadiusToTheMetre()
        {
            float radius = _app.Settings.InfoToolRadius;
            GeoLengthUnit unit = _app.Settings.DistanceDisplayUnits;
            _app.Settings.DistanceDisplayUnits = GeoLengthUnit.Kilometer;
            _app.Settings.InfoToolRadius = 1234;
            try
            {
                OpenOrClosePage("OnBeforeToolDropdown");
                OpenOrClosePage("OnAfterToolCloseup");
                Assert.Equal(1234f, _app.Settings.InfoToolRadius);
            }
            finally
            {
                _app.Settings.InfoToolRadius = radius;
                _app.Settings.DistanceDisplayUnits = unit;
            }
        }

        // J66: a territory level typed on the Districting page is kept for the language shown: with the
        // culture stored as "DE" (the settings' default) and the combo's "de", the page took the language
        // for changed and wrote the German names into the English set
        [Fact]
        public void ExtrasOptions_ATerritoryLevelTypedWithTheCultureInCapitals_IsKeptForThatCulture()
        {
            string culture = _app.Settings.Culture;
            string[] names = _app.Settings.TerritoryLayerNames_de, patterns = _app.Settings.TerritoryObjectPattern_de;
            string[] namesEn = _app.Settings.TerritoryLayerNames_en, patternsEn = _app.Settings.TerritoryObjectPattern_en;
            _app.Settings.Culture = "DE";
            try
            {
                Control page = OpenOrClosePage("OnBeforeToolDropdown");
                ((Button)page.Controls.Find("btnAdd", true)[0]).PerformClick();
                FarPoint.Win.Spread.SheetView sheet = ((FarPoint.Win.Spread.FpSpread)page.Controls.Find("fpSpread1", true)[0]).Sheets[0];
                sheet.Cells[sheet.RowCount - 1, 1].Text = "Gebiet";
                OpenOrClosePage("OnAfterToolCloseup");
                Assert.Equal("Gebiet", _app.Settings.TerritoryLayerNames_de.Last());
            }
            finally
            {
                _app.Settings.Culture = culture;
                _app.Settings.TerritoryLayerNames_de = names;
                _app.Settings.TerritoryObjectPattern_de = patterns;
                _app.Settings.TerritoryLayerNames_en = namesEn;
                _app.Settings.TerritoryObjectPattern_en = patternsEn;
            }
        }

        // Opening and closing the page writes back only what its copy of the settings holds: the
        // layout snap size and the report settings, which the copy lacks, keep their values.
        [Fact]
        public void ExtrasOptions_ClosingThePage_KeepsTheSettingsItsCopyDoesNotHold()
        {
            Form main = GuiComponentAccessor.Instance.MdiParent;
            UltraToolbarsManager ribbon = (UltraToolbarsManager)main.GetType().GetProperty("UltraToolbar", Any).GetValue(main);
            ToolBase tool = ribbon.Tools["ExtrasOptions"];
            int snap = _app.Settings.LayoutSnapSize;
            ReportSettings report = _app.Settings.GetReportSettings();
            try
            {
                _app.Settings.LayoutSnapSize = 300;
                ReportSettings changed = _app.Settings.GetReportSettings();
                changed.BitmapsResolution = 200;
                _app.Settings.SetReportSettings(changed);
                typeof(UltraToolbarsManager).GetMethod("OnBeforeToolDropdown", Any).Invoke(ribbon, new object[] { tool });
                typeof(UltraToolbarsManager).GetMethod("OnAfterToolCloseup", Any).Invoke(ribbon, new object[] { tool });
                Assert.Equal(300, _app.Settings.LayoutSnapSize);
                Assert.Equal(200, _app.Settings.GetReportSettings().BitmapsResolution);
            }
            finally
            {
                _app.Settings.LayoutSnapSize = snap;
                _app.Settings.SetReportSettings(report);
            }
        }

        // J66: a stored language the page lists none of leaves its language box empty; closing the
        // page still hands the changed settings to the program and keeps that language (it threw,
        // and every change made on the page was lost).
        [Fact]
        public void ExtrasOptions_WithAStoredLanguageItDoesNotList_ClosingItStillHandsTheSettingsOn()
        {
            string culture = _app.Settings.Culture;
            bool before = _app.Settings.ShowQuickInfo;
            _app.Settings.Culture = "fr";
            try
            {
                ((CheckBox)OpenOrClosePage("OnBeforeToolDropdown").Controls.Find("chkShowQuickInfos", true)[0]).Checked = !before;
                Assert.Equal(0, ModalDialogs.Close("frmUnexpectedException", () => OpenOrClosePage("OnAfterToolCloseup")));
                Assert.Equal(!before, _app.Settings.ShowQuickInfo);
                Assert.Equal("fr", _app.Settings.Culture);
            }
            finally
            {
                _app.Settings.ShowQuickInfo = before;
                _app.Settings.Culture = culture;
            }
        }
            // J66: the options and report settings pages, opened as the file menu opens them
        // and shown at the size the program gives them, show every category's fields where a user can
        // work them, and what is typed is kept when the page closes.
        [Fact]
        public void OptionsAndReportSettings_ShowTheirFields_AndKeepWhatIsTyped()
        {
            int minutes = _app.Settings.AutoSaveMinutes;
            ReportSettings report = _app.Settings.GetReportSettings();
            try
            {
                ShownPage("ExtrasOptions", page => ((TextBox)page.Controls.Find("tbAutoSave", true)[0]).Text = (minutes + 1).ToString());
                Assert.Equal(minutes + 1, _app.Settings.AutoSaveMinutes);
                ShownPage("ExtrasReportConfig", page => ((NumericUpDown)page.Controls.Find("numericUpDown1", true)[0]).Value = 300);
                Assert.Equal(300, _app.Settings.GetReportSettings().BitmapsResolution);
            }
            finally
            {
                _app.Settings.AutoSaveMinutes = minutes;
                _app.Settings.SetReportSettings(report);
            }
        }

        // J66: a key typed into a box of the options page, opened from the main window's File menu, is pre-processed as
        // the message loop does; Mono's menu items with a shortcut took the drop-down over the box for a form and threw
        [Fact]
        public void ExtrasOptions_AKeyTypedIntoABoxOfThePage_IsPreProcessedWithoutError()
        {
            MenuStrip ribbon = (MenuStrip)GuiComponentAccessor.Instance.MdiParent.Controls.Find("RibbonMenuStrip", true)[0];
            // the File menu leads the menu bar and is filled as it opens
            ToolStripMenuItem file = ribbon.Items.OfType<ToolStripMenuItem>().First();
            file.ShowDropDown();
            ToolStripMenuItem options = file.DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Tag != null && i.Tag.ToString() == "ExtrasOptions");
            options.ShowDropDown();
            try
            {
                TextBox minutes = (TextBox)options.DropDown.Controls.Find("tbAutoSave", true)[0];
                Message key = Message.Create(minutes.Handle, 0x100, (IntPtr)Keys.D2, IntPtr.Zero);     // WM_KEYDOWN
                Assert.False(minutes.PreProcessMessage(ref key));
            }
            finally
            {
                options.HideDropDown();
                file.HideDropDown();
            }
        }

        // J66: the report settings dialog is disposed once closed, not left to the finalizer, which under Mono
        // frees its controls' buffers on the finalizer thread after X11 is gone at the program's exit
        [Fact]
        public void ReportSettingsDialog_IsDisposedOnceClosed()
        {
            Form shown = null;
            Assert.Equal(1, ModalDialogs.Answer(() => GuiComponentAccessor.Instance.ShowReportConfigDialog(GuiComponentAccessor.Instance.MdiParent),
                new Dictionary<string, Action<Form>> { { "frmReportConfig", f => { shown = f; f.Close(); } } }));
            Assert.True(shown.IsDisposed);
        }

        // J66, J10: a template folder chosen on the Directories page is where the ExportLayer dialog
        // proposes the layer's file, as the template explorer lists it (it kept the folder the program
        // started with, so the exported layer went there and the explorer did not show it).
        [Fact]
        public void ExtrasOptions_TemplateFolder_IsWhereTheLayerExportStarts()
        {
            string old = _app.Settings.TemplatePath, folder = System.IO.Path.Combine(_started.Dir, "templates") + System.IO.Path.DirectorySeparatorChar;
            System.IO.Directory.CreateDirectory(folder);
            if (_app.Project == null)
                _started.NewProject();
            Layer layer = _app.Project.NewLayer("Shops", LayerType.Point, null);
            FieldInfo exportFilters = typeof(SymeLor.GeoMarketing.Filters.Directory).GetField("_exportFilters", Any);
            object licensed = exportFilters.GetValue(null);
            exportFilters.SetValue(null, new SymeLor.GeoMarketing.Interfaces.IExportFilter[] { new SymeLor.GeoMarketing.Filters.NativeExportFilter() });
            try
            {
                OpenOrClosePage("OnBeforeToolDropdown").Controls.Find("txtTemplatePath", true)[0].Text = folder;
                OpenOrClosePage("OnAfterToolCloseup");
                Assert.Equal(folder, _app.Settings.TemplatePath);
                string proposed = null;
                object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager").GetProperty("Instance", Any).GetValue(null);
                Assert.Equal(1, ModalDialogs.Answer(() => gui.GetType().GetMethod("Handle_ProjectExplorer_ExportResource", Any).Invoke(gui, new object[] { new object[] { layer.Key } }),
                    new Dictionary<string, Action<Form>> { { "frmExportLayerAsTemplate", form => { proposed = form.Controls.Find("txtFilename", true)[0].Text; form.Close(); } } }));
                Assert.Equal(System.IO.Path.Combine(folder, "Shops.lay"), proposed);
            }
            finally
            {
                exportFilters.SetValue(null, licensed);
                _app.Settings.TemplatePath = old;
                _app.Project.DeleteResource(layer);
            }
        }

        // opens the tool's page, shows each of its categories in a window of the page's size, types
        // into it and closes the page
        void ShownPage(string key, Action<Control> type)
        {
            Form main = GuiComponentAccessor.Instance.MdiParent;
            UltraToolbarsManager ribbon = (UltraToolbarsManager)main.GetType().GetProperty("UltraToolbar", Any).GetValue(main);
            ToolBase tool = ribbon.Tools[key];
            typeof(UltraToolbarsManager).GetMethod("OnBeforeToolDropdown", Any).Invoke(ribbon, new object[] { tool });
            Control page = tool.Control;
            using (Form window = new Form { ClientSize = page.Size })
            {
                window.Controls.Add(page);
                window.Show();
                ListBox categories = (ListBox)page.Controls.Find("lstCategory", true)[0];
                for (int i = 0; i < categories.Items.Count; i++)
                {
                    categories.SelectedIndex = i;
                    Application.DoEvents();
                    Workable.Assert(page);
                }
                type(page);
                window.Controls.Remove(page);
            }
            typeof(UltraToolbarsManager).GetMethod("OnAfterToolCloseup", Any).Invoke(ribbon, new object[] { tool });
        }
    }
}
