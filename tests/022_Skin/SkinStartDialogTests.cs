/*
 * Tests the skin's help menu on the shared started program, reaching private members by
 * reflection. The constructor finds the main form's toolbar manager and its one about tool, whose
 * key ends with "|SkinHelpAbout". Each test clicks that tool, or calls a skin method, while a
 * WinForms timer watches the open forms. Because ShowDialog blocks the call, the timer's ticks run
 * inside the dialog's modal loop; there they close or answer the start dialog, which lets the call
 * return. Settings and handlers a test changes are restored in finally blocks, since every test in
 * the collection shares the program.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;
using Xunit;
using GuiSkin = SymeLor.GeoMarketing.Gui.Skin;

namespace SymeLor.GeoMarketing.Tests.Skin
{
    /// <summary>
    /// J69: the skin's help menu replaces the intrinsic one and its about entry opens the
    /// application start dialog; the district skin of the same file opens it as its start dialog.
    /// </summary>
    [Collection("Started program")]
    public class SkinStartDialogTests
    {
        private readonly UltraToolbarsManager _ribbon;
        private readonly ToolBase _about;
        private readonly StartedProgram _started;

        public SkinStartDialogTests(StartedProgram started)
        {
            _started = started;
            Form main = started.App.Gui.MdiParent;
            // The main form's UltraToolbar property is read whether it is public or not.
            _ribbon = (UltraToolbarsManager)main.GetType().GetProperty("UltraToolbar", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(main);
            // Single throws when no tool, or more than one, has this key suffix, so the
            // rebuilt-menu test can count on exactly one tool.
            _about = _ribbon.Tools.Cast<ToolBase>().Single(t => t.Key.EndsWith("|SkinHelpAbout"));
        }

        /// <summary>
        /// Returns how many distinct start dialogs show opened and closed, for example 1 for one
        /// click and 0 when the click is cancelled. The timer closes each dialog from inside its
        /// modal loop so that show returns.
        /// </summary>
        private static int OpenAndClose(Action show)
        {
            int opened = 0;
            Form last = null;
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.GetType().Name == "frmAdvancedApplicationStart");
                // A closed dialog may still be listed on the next tick; keeping the last one seen
                // stops it being counted twice.
                if (dialog == null || dialog == last) return;
                last = dialog;
                opened++;
                dialog.Close();
            };
            timer.Start();
            show();
            timer.Dispose();
            return opened;
        }

        private void ClickAbout()
        {
            // PerformClick is non-public, so it is invoked by reflection to raise the tool's click
            // as a user's click would.
            typeof(ToolBase).GetMethod("PerformClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_about, null);
        }

        [Fact]
        public void SkinFile_AboutEntryAndDistrictSkin_OpenTheApplicationStartDialog()
        {
            // The intrinsic HelpAbout entry must be hidden because the skin's menu replaces it.
            Assert.False(GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.Main).IsToolVisible("HelpAbout"));
            Assert.Equal(1, OpenAndClose(ClickAbout));

            // The Skin singleton's private _Skin field holds the loaded skin; its assembly is
            // searched for DistrictSkin, and GetType with true throws if that type is missing.
            object loaded = typeof(GuiSkin).GetField("_Skin", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GuiSkin.Instance);
            Type district = loaded.GetType().Assembly.GetType("SymeLor.GeoMarketing.Skin.DistrictSkin", true);
            Assert.Equal(1, OpenAndClose(((ISkin)Activator.CreateInstance(district)).ShowApplicationStartDialog));
        }

        // J66: the start dialog's new empty project is asked for in the project folder of Extras >
        // Options > Directories, as File > Save as asks (its save dialog opened in the folder of the
        // last file dialog, e.g. the template folder, and the project was written there).
        [Fact]
        public void StartDialog_NewProject_IsAskedForInTheProjectFolder()
        {
            Settings settings = GuiComponentAccessor.Instance.RegioApplication.Settings;
            string old = settings.ProjectPath, folder = Path.Combine(_started.Dir, "projects"), initial = null;
            Directory.CreateDirectory(folder);
            settings.ProjectPath = folder;
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // ToList copies the open forms, because closing one changes Application.OpenForms
                // while it is enumerated.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    // The modal form whose private owner field holds a SaveFileDialog is that
                    // dialog's window.
                    FieldInfo owner = form.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic);
                    SaveFileDialog save = owner == null ? null : owner.GetValue(form) as SaveFileDialog;
                    // Order of ticks: the start dialog gets btnEmpty, the save dialog's folder is
                    // recorded and it is cancelled, and then the start dialog, still open, is
                    // closed.
                    if (save != null && initial == null)
                    {
                        initial = save.InitialDirectory;
                        Button cancel = (Button)typeof(FileDialog).GetField("cancelButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(save);
                        // BeginInvoke defers the click until the tick returns, onto the form's own
                        // message loop.
                        form.BeginInvoke((Action)(() => cancel.PerformClick()));
                    }
                    else if (form.GetType().Name == "frmAdvancedApplicationStart" && form.Tag == null)
                    {
                        // The Tag marks the start dialog as asked, so btnEmpty is clicked only
                        // once.
                        form.Tag = "asked";
                        form.BeginInvoke((Action)(() => Button(form, "btnEmpty").PerformClick()));
                    }
                    else if (form.GetType().Name == "frmAdvancedApplicationStart" && initial != null)
                        form.Close();
                }
            };
            timer.Start();
            try
            {
                ClickAbout();
            }
            finally
            {
                timer.Dispose();
                settings.ProjectPath = old;
            }
            Assert.Equal(folder, initial);
        }

        private static Button Button(Form form, string name)
        {
            return (Button)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        [Fact]
        public void RebuiltHelpMenu_HandlesAClickOnce_AndAPluginCanCancelIt()
        {
            // the help menu built again reuses the saved menu and keeps one click handler
            typeof(GuiSkin).GetMethod("InitializeHelpMenu", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(GuiSkin.Instance, null);
            Assert.Single(_ribbon.Tools.Cast<ToolBase>(), t => t.Key.EndsWith("|SkinHelpAbout"));
            Assert.Equal(1, OpenAndClose(ClickAbout));

            // Only the key "SkinHelpAbout" is cancelled, so the click opens no dialog and the
            // count is 0.
            GuiComponentAccessor.PluginToolClickedHandler cancel = (guid, key, e) => e.Cancel = key == "SkinHelpAbout";
            GuiComponentAccessor.Instance.PluginToolClicked += cancel;
            try
            {
                Assert.Equal(0, OpenAndClose(ClickAbout));
            }
            finally
            {
                // The handler is removed so that later tests on the shared program can still open
                // the dialog.
                GuiComponentAccessor.Instance.PluginToolClicked -= cancel;
            }
        }
    }
}
