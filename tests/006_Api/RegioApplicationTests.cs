/*
 * Runs API tests against the one started program shared by the "Started program" collection. Each
 * test opens, closes or replaces the application's project and works through the application, its
 * plug-ins and its Gui, so handlers and menus are removed again in finally blocks. FailingPlugin
 * is loaded by the started program, as the plug-in test checks. Its static SessionData lets a test
 * write and read the plug-in's session text without reaching the plug-in instance the program
 * created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Api
{
    /// <summary>
    /// The collection makes xUnit hand every test the same StartedProgram and keeps these tests
    /// from running in parallel with the others of the collection.
    /// </summary>
    [Collection("Started program")]
    public class RegioApplicationTests
    {
        readonly StartedProgram _started;
        readonly RegioApplication _app;

        public RegioApplicationTests(StartedProgram started)
        {
            _started = started;
            _app = started.App;
        }

        [Fact]
        public void NewProject_CreatesTheFileThroughTheBackend_AndRaisesLoadedThenClosed()
        {
            // The program's user directory lies under the fixture's folder, so files the program
            // writes stay within the test's own directory.
            Assert.StartsWith(_started.Dir, RegioApplication.UserDirectory);
            List<string> raised = new List<string>();
            // Each handler records IsProjectOpen at the moment its event fires: "loaded True"
            // means the project is already open when ProjectLoaded is raised, and "closed False"
            // means it is gone before ProjectClosed is raised.
            DefaultHandler loaded = () => raised.Add("loaded " + _app.IsProjectOpen);
            DefaultHandler closed = () => raised.Add("closed " + _app.IsProjectOpen);
            _app.ProjectLoaded += loaded;
            _app.ProjectClosed += closed;
            try
            {
                string file = Path.Combine(_started.Dir, "new.rgx");
                Project project = _app.NewProject(file);
                Assert.Same(project, _app.Project);
                Assert.True(File.Exists(file));
                Assert.True(_app.CloseProject());
                Assert.Null(_app.Project);
            }
            finally
            {
                // Unsubscribing keeps these closures from firing in later tests on the shared
                // application.
                _app.ProjectLoaded -= loaded;
                _app.ProjectClosed -= closed;
            }
            // Exactly one load and then one close; any extra event would lengthen the list.
            Assert.Equal(new[] { "loaded True", "closed False" }, raised);
        }

        [Fact]
        public void Start_HandsGuiInitializedToThePluginsOfThePluginFolder_AndRecordsTheirFailures()
        {
            // The plug-in throws in GuiInitialized but still counts as loaded. The failure is
            // recorded once, with the method name and the exception's message, and the fixture
            // counts exactly one error dialog.
            Assert.True(_app.IsPluginLoaded(FailingPlugin.Guid));
            PluginCallError error = Assert.Single(_app.PluginLoadErrors, e => e.PluginName == "Failing plug-in");
            Assert.Equal("GuiInitialized", error.MethodName);
            Assert.Equal("not ready", error.Description);
            Assert.Equal(1, _started.PluginErrorDialogs);
        }

        // J70: a plug-in's session data, saved with the project's session, comes back to it when the
        // session is opened (the plug-ins were handed the PluginSessionData element, whose missing
        // name attribute named none of them)
        [Fact]
        public void OpenedSession_HandsThePlugInTheSessionDataItSaved()
        {
            _started.NewProject();
            // GuiManager's Instance is read through reflection from the assembly of
            // GuiComponentAccessor. Passing true to GetType makes the lookup throw instead of
            // returning null if the type is absent.
            object gm = typeof(SymeLor.GeoMarketing.Gui.GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
            FailingPlugin.SessionData = "kept";
            // Saving the session calls the plug-in's SaveSessionData, which writes "kept" into the
            // project's session.
            gm.GetType().GetMethod("SaveSessionToProject").Invoke(gm, null);
            // Clearing the text before the reopen means that a "kept" found afterwards can only
            // have come from LoadSessionData.
            FailingPlugin.SessionData = null;
            gm.GetType().GetMethod("OpenSessionFromXml").Invoke(gm, new object[] { _app.Project.Metadata["ProjectOpenResources"] });
            Assert.Equal("kept", FailingPlugin.SessionData);
        }

        // J70: a plug-in that inserts a tool before the others of its toolbar and removes it again keeps
        // the others (its list held the inserted tool last: the toolbar lost its first tool instead)
        [Fact]
        public void PluginToolbar_RemovingAnInsertedTool_KeepsTheOtherTools()
        {
            SymeLor.GeoMarketing.Gui.GuiComponentAccessor gui = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance;
            Guid guid = Guid.NewGuid();
            ICustomMenu menu = gui.Menu.CreateCustomMenu(guid);
            ICustomToolbar bar = menu.AddToolbar("Bar");
            bar.AddTool("First", CustomToolType.ButtonTool, MenuToolState.All);
            bar.AddTool("Second", CustomToolType.ButtonTool, MenuToolState.All);
            // Inserting at index 0 gives the order Inserted, First, Second, so RemoveTool(0)
            // afterwards must take only the inserted tool.
            bar.InsertTool("Inserted", CustomToolType.ButtonTool, MenuToolState.All, 0);
            gui.Menu.AddCustomMenu(menu);
            // The main window's Infragistics toolbar manager is read through reflection, so the
            // check covers what the Gui shows and not only the custom toolbar's own list.
            var main = (Infragistics.Win.UltraWinToolbars.UltraToolbarsManager)gui.MdiParent.GetType().GetProperty("UltraToolbar", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(gui.MdiParent);
            try
            {
                bar.RemoveTool(0);
                // Keys on the main toolbar join the menu guid and the name with "|". This applies
                // to each tool and to the toolbar itself.
                Assert.Equal(new[] { guid + "|First", guid + "|Second" }, main.Toolbars[guid + "|Bar"].Tools.Cast<Infragistics.Win.UltraWinToolbars.ToolBase>().Select(t => t.Key));
                Assert.Equal("First", bar.GetTool(0).Key);
            }
            finally
            {
                // Removing the menu keeps this test's toolbar out of the shared main window.
                gui.Menu.RemoveCustomMenu(menu);
            }
        }

        [Fact]
        public void ProjectCalls_TurnBackendFailuresIntoApiExceptionsWithTheirReason()
        {
            // The "missing" folder is never created, so the backend cannot lock the new file. The
            // failure arrives as BadProjectFileFormat, with the ProjectFileException as its inner
            // exception.
            RegioApplicationException e = Assert.Throws<RegioApplicationException>(() => _app.NewProject(Path.Combine(_started.Dir, "missing", "new.rgx")));
            Assert.Equal(ExceptionReason.BadProjectFileFormat, e.Reason);
            Assert.Equal(ProjectFileExceptionReason.ProjectFileCannotLock, Assert.IsType<ProjectFileException>(e.InnerException).Reason);
            Assert.False(_app.IsProjectOpen);

            // Opening is told to the Gui, which shows the reason; the caller gets no project.
            string damaged = Path.Combine(_started.Dir, "damaged.rgx");
            File.WriteAllText(damaged, "no project");
            Project opened = null;
            // The test expects the open of a file that is not a project to raise exactly one
            // MessageBoxForm, which ModalDialogs.Close closes. The open returns null instead of
            // throwing.
            Assert.Equal(1, ModalDialogs.Close("MessageBoxForm", () => opened = _app.OpenProject(damaged)));
            Assert.Null(opened);
            Assert.False(_app.IsProjectOpen);
        }

        // J7: a layer on a layout's map, changed after the last save and autosaved before a crash,
        // keeps its change when the project is opened with recovery (the open reads the layouts'
        // bookmarks: it opens and closes each layout and the layers of its maps).
        [Fact]
        public void OpenProjectWithRecovery_KeepsTheAutosavedChangeOfALayerOnAMap()
        {
            string file = Path.Combine(_started.Dir, "recover.rgx");
            // Builds the state a crash leaves behind: the saved file holds the value 10 for the
            // layer's only object, and the autosave holds 777.
            SymeLor.GeoMarketing.Interfaces.IProject saved = _app.InternalApplication.CreateProject(file);
            SymeLor.GeoMarketing.Interfaces.ILayer areas = saved.CreateLayer("Areas", SymeLor.GeoMarketing.Shared.LayerType.Point, saved.GetProjectFolderTree(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layer).Folder);
            areas.OpenOnce();
            areas.StartTransaction("TA_Test");
            // Adding the column at index ColumnCount puts it last, which is where the assertion
            // below reads it.
            SymeLor.GeoMarketing.Interfaces.IColumn value = areas.AddColumn(areas.ColumnCount, "Value", ColumnType.Integer, 0);
            value[areas.InsertGeoObject(new SymeLor.GeoMarketing.Interfaces.UnboundGeoObject(new[] { new[] { new System.Drawing.Point(8000000, 50000000) } }, new System.Drawing.Point(8000000, 50000000)))] = 10;
            areas.CommitTransaction();
            saved.CreateLayout("Plan", new System.Drawing.Size(1000, 1000), saved.GetProjectFolderTree(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layout).Folder, 0, 0).AddMap(new RECTANGLE(0, 1000, 1000, 0), new[] { areas });
            saved.Save();
            areas.StartTransaction("TA_Test");
            value[0] = 777;
            areas.CommitTransaction();
            // The change to 777 was committed after Save, so only the .asv autosave file contains
            // it.
            saved.AutoSaveForRecovery();
            // The autosave is copied aside before ThrowAway and moved back afterwards. This
            // ensures the .asv file is there when the project is opened with recovery.
            File.Copy(file + ".asv", file + ".keep");
            saved.ThrowAway();
            File.Move(file + ".keep", file + ".asv");
            try
            {
                Layer recovered = _app.OpenProjectWithRecovery(file).Layers.Cast<Layer>().Single();
                // Object 0 in the last column must hold 777 rather than 10, which shows that the
                // autosaved change was applied when the project opened.
                Assert.Equal(777, Convert.ToInt32(recovered.InternalLayer[recovered.InternalLayer.ColumnCount - 1, 0]));
            }
            finally
            {
                // Leaves the shared application without a project even when the assertion fails.
                Assert.True(_app.CloseProject());
            }
        }
    }

    /// <summary>A plug-in that fails when the Gui is initialized and keeps a text in the session.</summary>
    public class FailingPlugin : IRegioPlugin2
    {
        /// <summary>
        /// Static so that tests can set and check the value directly.
        /// </summary>
        public static string SessionData;
        public bool HasSessionData() { return true; }
        public void SaveSessionData(System.Xml.XmlWriter writer) { writer.WriteElementString("data", SessionData); }
        /// <summary>
        /// Reads forward to the "data" element that SaveSessionData wrote and stores its text.
        /// </summary>
        public void LoadSessionData(System.Xml.XmlReader reader) { reader.ReadToFollowing("data"); SessionData = reader.ReadElementContentAsString(); }
        public void RestoreWorkspaceItem(System.Windows.Forms.FormWindowState windowState, System.Drawing.Point windowLocation, System.Drawing.Size windowSize, MemoryStream ms) { }
        public void ProjectClosing() { }
        public void MainWindowIsClosing() { }
        public void ApplicationQuitting() { }
        public static readonly Guid Guid = new Guid("6f0c1d2e-3a4b-4c5d-8e9f-0a1b2c3d4e5f");
        public void SetApplication(RegioApplication app) { }
        public void Dispose() { }
        public Guid GetGuid() { return Guid; }
        public string GetName() { return "Failing plug-in"; }
        /// <summary>
        /// Always throws, so the program's start records a plug-in error for this plug-in.
        /// </summary>
        public void GuiInitialized() { throw new InvalidOperationException("not ready"); }
        public void SetDefaultWorkspace() { }
        public IDockableControl CreateDockableControl(string key) { return null; }
        public void DockableControlClosed(string key) { }
    }
}
