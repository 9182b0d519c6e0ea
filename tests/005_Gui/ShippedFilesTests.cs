/*
 * Checks what the running program reads from its resources and from the files beside its binaries,
 * sharing the started program with the other tests of its collection. The constructor opens a
 * project when none is open, because the layout and filter tests add layouts and layers to it.
 * Dialogs and settings types are reached by reflection, and GetType(..., true) throws at once when
 * a type is missing. The palette tests load files into the manager that GetManager returns and
 * reload the shipped palette afterwards.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// What the started program reads from its resources and the files shipped beside it: the
    /// project file name of Save As (J4), the layout file dialog and a layout saved to a file
    /// imported back (J29), the filter and condition dialog (J21, J52), the default user settings
    /// (J66) and the default palette (J28).
    /// </summary>
    [Collection("Started program")]
    public class ShippedFilesTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Assembly GuiAssembly = typeof(GuiComponentAccessor).Assembly;
        /// <summary>
        /// The config and palette are looked up in the folder of the Api assembly.
        /// </summary>
        private static readonly string ProgramDir = Path.GetDirectoryName(typeof(RegioApplication).Assembly.Location);
        private readonly StartedProgram _started;

        public ShippedFilesTests(StartedProgram started)
        {
            _started = started;
            // Another test in the collection may already have opened a project; a new one is
            // created only when none is open.
            if (started.App.Project == null)
                started.App.NewProject(Path.Combine(started.Dir, "shipped.rgx"));
        }

        [Fact]
        public void SaveAs_NamesTheProjectWithTheProjectExtension()
        {
            // The method is found by its single string parameter and then invoked as static with a
            // null target.
            MethodInfo name = GuiAssembly.GetType("SymeLor.GeoMarketing.Gui.GuiTools", true).GetMethod("CreateNameForNewProject", Any, null, new[] { typeof(string) }, null);
            Assert.Equal(".symelor", Path.GetExtension((string)name.Invoke(null, new object[] { _started.Dir })));
        }

        [Fact]
        public void LayoutSavedToAFile_ImportsBack()
        {
            Project project = _started.App.Project;
            Layout layout = project.NewLayout("Saved layout", null, new Size(21000, 29700), false);
            project.LoadResource(layout);
            string file;
            // The true argument lets Activator use a non-public parameterless constructor.
            using (Form dialog = (Form)Activator.CreateInstance(GuiAssembly.GetType("SymeLor.GeoMarketing.Gui.frmExportLayout", true), true))
            {
                dialog.GetType().GetMethod("Init").Invoke(dialog, new object[] { layout.Name, _started.Dir, false });
                // Filename is read after Init, as the path the dialog proposes.
                file = (string)dialog.GetType().GetProperty("Filename").GetValue(dialog);
                // OK takes the proposed path (a refusal would show a message, closed here)
                dialog.Show();
                // The OK click runs inside ModalDialogs.Close, so any MessageBoxForm it opens is
                // closed instead of blocking the test.
                ModalDialogs.Close("MessageBoxForm", ((Button)dialog.GetType().GetField("btnOK", Any).GetValue(dialog)).PerformClick);
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
            Assert.Equal(".layout", Path.GetExtension(file));
            using (FileStream fs = File.Create(file))
                project.ExportLayout(layout, fs, false, true, layout.Name);
            // Counting layouts before the import shows that the import adds a new layout instead
            // of replacing the exported one.
            int before = project.Layouts.Count;
            using (FileStream fs = File.OpenRead(file))
                Assert.NotNull(project.ImportLayout(fs, layout.Folder));
            Assert.Equal(before + 1, project.Layouts.Count);
        }

        // J29: Save layout to file proposes the layout's file in the project folder of Options > Directories.
        [Fact]
        public void LayoutToFile_ProposesTheFileInTheProjectFolder()
        {
            using (Form dialog = (Form)Activator.CreateInstance(GuiAssembly.GetType("SymeLor.GeoMarketing.Gui.frmExportLayout", true), true))
            {
                dialog.GetType().GetMethod("Init").Invoke(dialog, new object[] { "Plan", _started.App.Settings.ProjectPath, false });
                // For the name "Plan", the proposal is ProjectPath combined with "Plan.layout".
                Assert.Equal(Path.Combine(_started.App.Settings.ProjectPath, "Plan.layout"), dialog.GetType().GetProperty("Filename").GetValue(dialog));
            }
        }

        [Fact]
        public void FilterDialog_ListsTheLayersColumns()
        {
            Layer layer = _started.App.Project.NewLayer("Filtered", LayerType.Point, null);
            _started.App.Project.LoadResource(layer);
            layer.InsertColumn("Sales", LayerColumnType.Integer, -1, 0);
            // The constructor taking the layer is found with non-public flags as well.
            using (Form dialog = (Form)Activator.CreateInstance(GuiAssembly.GetType("SymeLor.GeoMarketing.Gui.frmSelection", true), Any, null, new object[] { layer }, null))
            {
                ListView columns = (ListView)dialog.GetType().GetField("lvColumns", Any).GetValue(dialog);
                Assert.Contains(columns.Items.Cast<ListViewItem>(), i => i.Text.StartsWith("Sales"));
            }
        }

        [Fact]
        public void DefaultUserSettings_ShipBesideTheProgram()
        {
            string file = Path.Combine(ProgramDir, "userdef.config");
            Type settings = typeof(RegioApplication).Assembly.GetType("SymeLor.GeoMarketing.Api.UserSettings", true);
            object defaults = Activator.CreateInstance(settings);
            // The file must report a positive version and then load into a fresh UserSettings
            // instance.
            Assert.True((int)settings.GetMethod("ReadVersion", Any).Invoke(defaults, new object[] { file }) > 0);
            Assert.True((bool)settings.GetMethod("Load", Any, null, new[] { typeof(string) }, null).Invoke(defaults, new object[] { file }));
        }

        [Fact]
        public void DefaultPalette_HasColoursAndColourCombinations()
        {
            string relative = new SymeLor.GeoMarketing.Shared.StringTable("SymeLor.GeoMarketing.Gui.GuiStrings", GuiAssembly).Get("RelativePalettePath");
            // Drops the first character of the stored path so the rest is combined under the
            // program folder.
            string file = Path.Combine(ProgramDir, relative.Substring(1));
            PaletteManager palettes = PaletteManager.GetManager();
            Assert.True(palettes.LoadPalette(file));
            // The first colour palette entry must hold colours, and at least one colour
            // combination must exist.
            Assert.NotEmpty((ArrayList)palettes.GetColorPalette()[0]);
            Assert.True(palettes.ColorCombinationPalette.Count > 0);
        }

        // A table format saved before fonts were stored has no Font element.
        [Fact]
        public void PaletteWithATableFormatWithoutFont_Loads()
        {
            string relative = new SymeLor.GeoMarketing.Shared.StringTable("SymeLor.GeoMarketing.Gui.GuiStrings", GuiAssembly).Get("RelativePalettePath");
            string shipped = Path.Combine(ProgramDir, relative.Substring(1));
            string file = Path.Combine(_started.Dir, "nofont.pal");
            PaletteManager palettes = PaletteManager.GetManager();
            try
            {
                Assert.True(palettes.LoadPalette(shipped));
                // Adds a table format with default header and data cell formats, so the written
                // file contains a table format entry.
                RgTableFormat format = new RgTableFormat();
                format.ColumnHeaderFormat = RgCellFormat.CreateDefault();
                format.DataCellFormat = RgCellFormat.CreateDefault();
                palettes.GetTableFormatPalette().Add(format);
                palettes.WritePalette(file);
                // Removing every self-closing Font element gives the form of a table format saved
                // without fonts.
                File.WriteAllText(file, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(file), "<Font [^>]*/>", ""));

                // Loading runs on a task with a 30-second wait, so a hang fails the test instead
                // of stalling the run.
                System.Threading.Tasks.Task<bool> load = System.Threading.Tasks.Task.Run(() => palettes.LoadPalette(file));
                Assert.True(load.Wait(30000));
                Assert.True(load.Result);
                // Exactly one format is expected back, the one added, so the shipped palette must
                // contain no table formats.
                Assert.Single(palettes.GetTableFormatPalette());
            }
            finally
            {
                // Reloads the shipped file even after a failed assertion, so the manager is not
                // left holding the edited palette.
                palettes.LoadPalette(shipped);
            }
        }
    }
}
