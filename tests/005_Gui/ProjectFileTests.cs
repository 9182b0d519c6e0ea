using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinTabControl;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinTree;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.RegioControls;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J3, J4, J5, J7, J11, J29 and J68 as the ribbon tools run them (Handle_Toolbar_Click), on a new
    /// project whose default map shows a point layer of 4 objects.
    /// </summary>
    [Collection("Started program")]
    public class ProjectFileTests : IDisposable
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly StartedProgram _started;
        private readonly RegioApplication _app;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "pf-" + Guid.NewGuid().ToString("N"));
        private readonly bool _restoreWorkspace;
        private readonly object _gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);

        public ProjectFileTests(StartedProgram started)
        {
            _started = started;
            _app = started.App;
            _restoreWorkspace = _app.Settings.RestoreWorkspace;
            Directory.CreateDirectory(_dir);
            started.NewProject();
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            Layer shops = _app.Project.NewLayer("Shops", LayerType.Point, null);
            _app.Project.LoadResource(shops);
            for (int i = 0; i < 4; i++)
                shops.AddGeoObject(new[] { new Point(8005000 + 10000 * i, 50005000) });
            map.Layout.StartTransaction("TA_Map_AddLayer");
            map.ElementRoot.InsertLayer(shops, -1);
            map.Layout.CommitTransaction();
        }

        public void Dispose()
        {
            _app.Settings.RestoreWorkspace = _restoreWorkspace;
            _app.Settings.ActivateMapOnLoad = true;
            _started.NewProject();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        void Tool(string key, params object[] args)
        {
            _gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(_gm, new object[] { key, args });
        }

        // Runs the tool and answers the file dialog it opens with the path, as the user types it.
        void ToolWithFile(string key, string path)
        {
            bool answered = false;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    FileDialog dialog = form.Modal ? form.GetType().GetField("owner", Any)?.GetValue(form) as FileDialog : null;
                    if (dialog == null || answered)
                        continue;
                    answered = ModalDialogs.Choose(dialog, path);
                    break;
                }
            };
            timer.Start();
            try { ModalDialogs.Close("MessageBoxForm", () => Tool(key)); }
            finally { timer.Dispose(); }
            Assert.True(answered, key + " asked for no file");
        }

        // J28: a palette saved under a name with the palettes' extension (the default palette is
        // palette.pal) is written under that name; it got a second extension.
        [Fact]
        public void PaletteSave_WritesThePaletteUnderTheTypedName()
        {
            string file = Path.Combine(_dir, "mine.pal");
            ToolWithFile("FormatPaletteSave", file);
            Assert.Equal(new[] { file }, Directory.GetFiles(_dir, "mine*"));
        }

        // J4: FileSave of the untitled project asks for its name; FileSaveAs of the saved project
        // writes a copy with its layer, objects and layouts, and goes on with the copy.
        [Fact]
        public void FileSaveOfTheNewProject_AndSaveAsOfTheSavedOne_WriteBothFiles()
        {
            string first = Path.Combine(_dir, "first.symelor"), copy = Path.Combine(_dir, "copy.symelor");
            ToolWithFile("FileSave", first);
            Assert.Equal(first, _app.Project.FileName);
            // a layout made after the save goes into the copy too
            Tool("FileNewLayout");
            ToolWithFile("FileSaveAs", copy);

            Assert.Equal(copy, _app.Project.FileName);
            Assert.Equal(2, _app.Project.Layouts.Count);
            Assert.Equal(4, _app.Project.Layers.Cast<Layer>().Single().ObjectCount);
            Assert.True(File.Exists(first));
        }

        // J4: Save As of the saved project, which was never closed, shows its windows again: the
        // reopened copy restored the session stored at its last close (none), so all were closed.
        [Fact]
        public void SaveAsOfTheSavedProject_KeepsItsWindowsOpen()
        {
            _app.Settings.RestoreWorkspace = true;
            ToolWithFile("FileSave", Path.Combine(_dir, "first.symelor"));
            Tool("FileNewLayout");
            ToolWithFile("FileSaveAs", Path.Combine(_dir, "copy.symelor"));

            Assert.Equal(2, GuiComponentAccessor.Instance.MdiParent.MdiChildren.Length);
        }

        // J4, J3: the main window's title names the project's file after Save As of the saved project
        // and after opening another one; it kept the first file's name, which only Save As of a new project set.
        [Fact]
        public void MainWindowTitle_NamesTheProjectFile_AfterSaveAsAndOpen()
        {
            string first = Path.Combine(_dir, "first.symelor"), copy = Path.Combine(_dir, "copy.symelor");
            Form main = GuiComponentAccessor.Instance.MdiParent;
            ToolWithFile("FileSave", first);
            ToolWithFile("FileSaveAs", copy);
            Assert.StartsWith("copy.symelor", main.Text);
            ToolWithFile("FileOpenProject", first);
            Assert.StartsWith("first.symelor", main.Text);
        }

        // J11, J65: a column's metadata set and saved comes back with the opened project.
        [Fact]
        public void OpenedProject_KeepsTheMetadataOfItsColumns()
        {
            Column weight = _app.Project.Layers.Cast<Layer>().Single().InsertColumn("Weight", LayerColumnType.Integer, -1);
            weight.Metadata["ColumnProvidesDataDistribution"] = "True";
            weight.Metadata["ColumnUnit"] = "t";
            SaveCloseAndOpen(Path.Combine(_dir, "m.symelor"));

            IDictionary<string, string> opened = _app.Project.Layers.Cast<Layer>().Single().Columns.Cast<Column>().Single(c => c.Name == "Weight").Metadata;
            Assert.Equal("True t", opened["ColumnProvidesDataDistribution"] + " " + opened["ColumnUnit"]);
        }

        // J4: an author typed on the File menu's project properties page and then discarded is not
        // saved when the page closes.
        [Fact]
        public void ProjectPropertiesPage_DiscardedAuthor_IsNotSavedWhenThePageCloses()
        {
            Form main = GuiComponentAccessor.Instance.MdiParent;
            UltraToolbarsManager ribbon = (UltraToolbarsManager)main.GetType().GetProperty("UltraToolbar", Any).GetValue(main);
            ToolBase tool = ribbon.Tools["FileProjectProperties"];
            typeof(UltraToolbarsManager).GetMethod("OnBeforeToolDropdown", Any).Invoke(ribbon, new object[] { tool });
            Control page = tool.Control;
            using (Form window = new Form { ClientSize = page.Size })
            {
                window.Controls.Add(page);
                window.Show();
                Application.DoEvents();
                page.Controls.Find("tbAuthor", true)[0].Text = "Someone";
                ((Button)page.Controls.Find("btnCancel", true)[0]).PerformClick();
                window.Controls.Remove(page);
            }
            typeof(UltraToolbarsManager).GetMethod("OnAfterToolCloseup", Any).Invoke(ribbon, new object[] { tool });

            Assert.False(_app.Project.Metadata.ContainsKey("ProjectAuthor") && _app.Project.Metadata["ProjectAuthor"] == "Someone");
        }

        // J29: the duplicate of the active layout shows the point layer in its map.
        [Fact]
        public void FileDuplicateLayout_CopiesTheMapWithItsPointLayer()
        {
            Tool("FileDuplicateLayout");

            Assert.Equal(2, _app.Project.Layouts.Count);
            Layout copy = _app.Project.Layouts.Cast<Layout>().Last();
            Assert.Equal(1, copy.Maps.Cast<Map>().Single().MapLayers.Count);
        }

        // Issue 186, find 96: the layout copied in the project explorer goes to the clipboard as
        // written (the unused rest of the stream's buffer came after it), and imports as a copy.
        // Mono keeps an object of a type it has no clipboard format for in its X11 clipboard only.
        [Fact]
        public void LayoutCopiedToTheClipboard_IsThereAsWritten_AndImportsAsACopy()
        {
            Layout layout = _app.Project.Layouts.Cast<Layout>().Single();
            MemoryStream written = new MemoryStream();
            _app.Project.ExportLayout(layout, written, false, false, layout.Name);
            _gm.GetType().GetMethod("mcFileCopyResourceToClipboard", Any).Invoke(_gm, new object[] { layout.Key });
            object clipboard = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11", true).GetField("Clipboard", Any).GetValue(null);
            object copy = clipboard.GetType().GetMethod("GetSource", Any).Invoke(clipboard, new object[] { -1 });
            byte[] data = (byte[])copy.GetType().GetProperty("Data").GetValue(copy);

            Assert.Equal(written.ToArray(), data);
            Assert.NotNull(_app.Project.ImportLayout(new MemoryStream(data), null));
            Assert.Equal(2, _app.Project.Layouts.Count);
        }

        // J5, J3 and J7: the closed project is in the recent list; opened from there it shows the
        // windows it was closed with.
        [Fact]
        public void ClosedProject_OpenedFromTheRecentList_ShowsItsWindowsAgain()
        {
            string file = Path.Combine(_dir, "p.symelor");
            Tool("FileNewLayout");
            ToolWithFile("FileSave", file);
            _app.Settings.RestoreWorkspace = true;
            // nothing is left unsaved: a question closed unanswered keeps the project open
            ModalDialogs.Close("frmSaveDocuments", () => Tool("FileCloseProject"));
            Assert.Null(_app.Project);

            Form main = GuiComponentAccessor.Instance.MdiParent;
            UltraToolbarsManager ribbon = (UltraToolbarsManager)main.GetType().GetProperty("UltraToolbar", Any).GetValue(main);
            Control recents = ((PopupControlContainerTool)ribbon.Tools["FileRecentProjects"]).Control;
            ListView files = (ListView)recents.GetType().GetField("lvFiles", Any).GetValue(recents);
            Assert.Equal(file, files.Items[0].SubItems[2].Text);
            Rectangle bounds = files.Items[0].Bounds;
            recents.GetType().GetMethod("lvFiles_MouseClick", Any).Invoke(recents, new object[] { files, new MouseEventArgs(MouseButtons.Left, 1, bounds.X + 2, bounds.Y + 2, 0) });

            Assert.Equal(file, _app.Project.FileName);
            Assert.Equal(2, main.MdiChildren.Length);
        }

        // J29: a layout renamed in the project explorer renames its window, the window's tab and
        // its entry in the window list.
        [Fact]
        public void LayoutRenamedInTheProjectExplorer_RenamesItsWindowTabAndWindowListEntry()
        {
            Form main = GuiComponentAccessor.Instance.MdiParent;
            Layout layout = _app.Project.Layouts.Cast<Layout>().Single();
            object explorer = main.GetType().GetProperty("ProjectExplorer", Any).GetValue(main);
            UltraTree tree = (UltraTree)explorer.GetType().GetField("tvResources", Any).GetValue(explorer);
            UltraTreeNode node = tree.GetNodeByKey(layout.Key);
            node.Text = "Beta";
            explorer.GetType().GetMethod("Handle_tree_AfterLabelEdit", Any).Invoke(explorer, new object[] { tree, new NodeEventArgs(node) });

            UltraTabControl tabs = (UltraTabControl)main.GetType().GetField("OpenDocumentsTabControl", Any).GetValue(main);
            Assert.Equal("Beta", tabs.Tabs.Cast<UltraTab>().Single(tab => tab.Key == layout.Key).Text);
            Assert.Contains(main.MdiChildren, child => child.Text == "Beta");
            UltraToolbarsManager ribbon = (UltraToolbarsManager)main.GetType().GetProperty("UltraToolbar", Any).GetValue(main);
            Assert.Contains(((PopupMenuTool)ribbon.Tools["WindowActiveWindows"]).Tools.Cast<ToolBase>(), tool => tool.SharedProps.Caption == "Beta");
        }

        // J3: a project saved under a typed name into the proposed project folder, closed and
        // opened from there again, is one entry of the recent list.
        [Fact]
        public void SaveAsCloseAndOpen_InTheProposedFolder_LeaveOneRecentEntry()
        {
            string name = "r-" + Guid.NewGuid().ToString("N") + ".symelor";
            ToolWithFile("FileSaveAs", name);
            try
            {
                ModalDialogs.Close("frmSaveDocuments", () => Tool("FileCloseProject"));
                ToolWithFile("FileOpenProject", name);

                Assert.Single(_app.Settings.RecentProjects.Cast<string>(), file => file.EndsWith(name));
            }
            finally { File.Delete(_app.Project.FileName); }
        }

        // J3 and the map's quick info: over a shop of the opened project the quick info shows
        // the shop's ID (the map layer read from the file keeps the renderer it is drawn with).
        [Fact]
        public void OpenedProject_QuickInfoOverAShop_ShowsItsId()
        {
            string file = Path.Combine(_dir, "q.symelor");
            Layer shops = _app.Project.Layers.Cast<Layer>().Single();
            shops.SetValue(1, shops.IdColumnIndex, "Shop 1");
            ToolWithFile("FileSave", file);
            ModalDialogs.Close("frmSaveDocuments", () => Tool("FileCloseProject"));
            ToolWithFile("FileOpenProject", file);

            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            map.UpdateView(new Point(8015000, 50005000), 50000);
            for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
            LayoutControl lc = (LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Point pixel = lc.DisplayContext.ToPixel(map.GeoToLayout(new Point(8015000, 50005000)));
            string[] lines = (string[])typeof(LayoutControl).GetMethod("CreateQuickInfoTooltipText", Any).Invoke(lc, new object[] { pixel });

            Assert.Contains(lines, line => line.Contains("Shop 1"));

            // resting there, the quick info window holds the text whole
            typeof(LayoutControl).GetMethod("ShowTooltipAt", Any).Invoke(lc, new object[] { pixel });
            Form tip = (Form)typeof(LayoutControl).GetField("_LayoutTooltip", Any).GetValue(lc);
            Size text = TextRenderer.MeasureText(lines[0], SystemFonts.StatusFont);
            Assert.True(tip.ClientSize.Height >= text.Height, tip.ClientSize + " holds no " + text);
        }

        // J5: at the end the dialog settings are stored, also the last categories presentation
        // (its description holds the attribute sizing).
        [Fact]
        public void DialogSettingsWithACategoriesPresentation_AreStored()
        {
            Type type = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.DialogManager", true);
            object dialogs = type.GetProperty("Instance", Any).GetValue(null);
            CharacteristicsPresentationDescription categories = new CharacteristicsPresentationDescription { SizingInfo = new AttributeSizingInfo(AttributeSizingMode.Equal, 0, 0) };
            type.GetMethod("AddCharacteristicsPresentationDescription", Any).Invoke(dialogs, new object[] { _app.Project.Layers.Cast<Layer>().Single().IdColumn, categories });
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    Assert.Equal(0, ModalDialogs.Close("frmUnexpectedException", () => type.GetMethod("SaveToStream", Any).Invoke(dialogs, new object[] { stream })));
                    Assert.True(stream.Length > 0);
                }
            }
            finally
            {
                // the program's end stores them again, and must not meet a failure this test found
                ((System.Collections.IList)type.GetField("_CharacteristicsData", Any).GetValue(dialogs)).Clear();
            }
        }

        // J29 and J68: the saved layout whose window (its map maximized) was the last one closed,
        // opened again from the project explorer, draws a shop of its map.
        [Fact]
        public void LayoutOpenedAgainAfterTheLastWindowClosed_DrawsItsShops()
        {
            Layout layout = _app.Project.Layouts.Cast<Layout>().Single();
            ToolWithFile("FileSave", Path.Combine(_dir, "r.symelor"));
            Tool("WindowCloseAll");
            Assert.Empty(GuiComponentAccessor.Instance.MdiParent.MdiChildren);

            // what the explorer's double click on the layout runs
            _gm.GetType().GetMethod("mcFileOpenResources", Any).Invoke(_gm, new object[] { new[] { layout.Key } });
            for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }

            LayoutControl lc = (LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl;
            AssertDrawsShop(lc, layout);
        }

        // J3 and J7: a layout closed on its last page, opened again from the project explorer, shows
        // that page again (the page each closing layout keeps, which the session stores too, was
        // never read: it opened on its first page).
        [Fact]
        public void LayoutOpenedAgainFromTheExplorer_ShowsThePageItWasClosedOn()
        {
            Layout layout = _app.Project.Layouts.Cast<Layout>().Single();
            Tool("LayoutNavigationInsertPage");
            Tool("LayoutNavigationInsertPage");
            ToolWithFile("FileSave", Path.Combine(_dir, "pages.symelor"));
            int page = GuiComponentAccessor.Instance.ActivatedLayoutControl.ActivePage.Key;
            Assert.Equal(layout.GetLastPage().Key, page);
            Tool("WindowCloseAll");

            _gm.GetType().GetMethod("mcFileOpenResources", Any).Invoke(_gm, new object[] { new[] { layout.Key } });

            Assert.Equal(page, GuiComponentAccessor.Instance.ActivatedLayoutControl.ActivePage.Key);
        }

        // J3: the opened project's window restored maximized (the duplicate's, in front of the
        // first layout's) draws a shop of its map at once, with no View Refresh.
        [Fact]
        public void OpenedProject_RestoredMaximizedWindow_DrawsItsShops()
        {
            string file = Path.Combine(_dir, "w.symelor");
            Tool("FileDuplicateLayout");
            Assert.Equal(FormWindowState.Maximized, GuiComponentAccessor.Instance.MdiParent.ActiveMdiChild.WindowState);
            SaveCloseAndOpen(file);
            for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }

            LayoutControl lc = (LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl;
            AssertDrawsShop(lc, _app.Project.Layouts.Cast<Layout>().Last());
        }

        // J3: a workspace whose windows are all maximized opens each of its windows again; all but the last
        // maximized one were dropped and stayed closed.
        [Fact]
        public void WorkspaceOfMaximizedWindows_OpensEachWindow()
        {
            Tool("FileDuplicateLayout");
            Tool("FileDuplicateLayout");
            WorkspaceItem[] workspace = GuiComponentAccessor.Instance.Workspace;
            for (int i = 0; i < workspace.Length; i++)
                workspace[i].WindowState = FormWindowState.Maximized;
            ToolWithFile("FileSave", Path.Combine(_dir, "ws.symelor"));
            Tool("WindowCloseAll");

            GuiComponentAccessor.Instance.Workspace = workspace;

            Assert.Equal(3, GuiComponentAccessor.Instance.MdiParent.MdiChildren.Length);
        }

        // J3: in the opened project the window restored behind the maximized one draws a shop of
        // its map when its tab brings it forward: the first layout's (saved at its own size) and,
        // opened again, the duplicate's (saved at the maximized size).
        [Fact]
        public void OpenedProject_WindowBehindTheMaximizedOne_DrawsItsShopsWhenItsTabIsChosen()
        {
            string file = Path.Combine(_dir, "b.symelor");
            Tool("FileDuplicateLayout");
            ToolWithFile("FileSave", file);
            _app.Settings.RestoreWorkspace = true;
            foreach (string behind in _app.Project.Layouts.Cast<Layout>().Select(l => l.Key).ToList())
            {
                ModalDialogs.Close("frmSaveDocuments", () => Tool("FileCloseProject"));
                ToolWithFile("FileOpenProject", file);
                Form main = GuiComponentAccessor.Instance.MdiParent;
                UltraTabControl tabs = (UltraTabControl)main.GetType().GetField("OpenDocumentsTabControl", Any).GetValue(main);
                tabs.ActiveTab = tabs.Tabs[behind];   // what a click on its tab does
                for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }

                LayoutControl lc = (LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl;
                Assert.Equal(behind, lc.ApiLayout.Key);
                AssertDrawsShop(lc, lc.ApiLayout);
                Tool("FileSave");
            }
        }

        // J68 and J3: in the opened project whose last window was restored maximized (its normal
        // size the maximized one), a window maximized by its tab and sent behind again, brought
        // forward after the restore box of the last one, is laid out at its own size.
        [Fact]
        public void OpenedProject_AfterTheRestoreBox_TheWindowSentBehindIsDrawnAtItsOwnSize()
        {
            string file = Path.Combine(_dir, "u.symelor");
            Tool("FileDuplicateLayout");
            string behind = _app.Project.Layouts.Cast<Layout>().Last().Key;
            Tool("FileDuplicateLayout");
            SaveCloseAndOpen(file);
            Form main = GuiComponentAccessor.Instance.MdiParent;
            Form front = main.ActiveMdiChild;
            Tool("WindowList", behind);   // brought forward, it is maximized
            Tool("WindowList", _app.Project.Layouts.Cast<Layout>().Last().Key);   // and sent behind
            front.WindowState = FormWindowState.Normal;   // its restore box
            Tool("WindowList", behind);
            for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }

            LayoutControl lc = (LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Assert.Equal(behind, lc.ApiLayout.Key);
            Assert.Equal(main.ActiveMdiChild.ClientSize, lc.Size);
            AssertDrawsShop(lc, lc.ApiLayout);
        }

        // J4, J5: Save As of the opened project from the window chosen by its tab, which shows no
        // active map, the maximized one behind it showing its map: the closing first window hands
        // the activation to the map window, whose overview (emptied as the close starts) refreshed
        // no map - a NullReferenceException, and the program hung closing the project again.
        [Fact]
        public void OpenedProject_SaveAsFromAWindowWithoutActiveMap_ReopensTheCopy()
        {
            string file = Path.Combine(_dir, "o.symelor"), copy = Path.Combine(_dir, "o2.symelor");
            string world = Path.Combine(RegioApplication.UserDirectory, "world.zgfk");
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(RegioApplication).Assembly.Location), "world.zgfk"), world, true);
            Tool("FileDuplicateLayout");
            _app.Settings.ActivateMapOnLoad = false; // the window stays without an active map when reopened
            Layout maximized = ((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ApiLayout;
            foreach (Layout layout in _app.Project.Layouts.Cast<Layout>())
                ((LayoutControl)GuiComponentAccessor.Instance.GetLayoutControl(layout)).ActiveMap = layout.Equals(maximized) ? layout.Maps.Single() : null;
            SaveCloseAndOpen(file);
            Form main = GuiComponentAccessor.Instance.MdiParent;
            UltraTabControl tabs = (UltraTabControl)main.GetType().GetField("OpenDocumentsTabControl", Any).GetValue(main);
            tabs.ActiveTab = tabs.Tabs[_app.Project.Layouts.Cast<Layout>().First().Key];
            List<Exception> thrown = new List<Exception>();
            System.Threading.ThreadExceptionEventHandler keep = (s, e) => thrown.Add(e.Exception);
            Application.ThreadException += keep;
            try { ToolWithFile("FileSaveAs", copy); }
            finally { Application.ThreadException -= keep; File.Delete(world); }

            Assert.Empty(thrown);
            Assert.Equal(copy, _app.Project.FileName);
            Assert.Equal(2, main.MdiChildren.Length);
        }

        // J3, J66: with Activate map on load (the default), the opened project's layout, saved in
        // page view with no map active, has its map activated, as a double click on it does; the
        // option was read nowhere, and the layer list stayed empty.
        [Fact]
        public void OpenedProject_SavedWithNoActiveMap_HasItsMapActivated()
        {
            ((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ActiveMap = null;
            Assert.True(_app.Settings.ActivateMapOnLoad);
            SaveCloseAndOpen(Path.Combine(_dir, "a.symelor"));

            Assert.Equal(_app.Project.Layouts.Cast<Layout>().Single().Maps.Single(), GuiComponentAccessor.Instance.ActivatedMap);
        }

        // J4, J5, J7: the changed layer that only the map of the open layout shows is offered by
        // Close Project, and Yes keeps the change (the layer counted as open elsewhere: no question).
        [Fact]
        public void ChangedLayerOnTheMapOfTheOpenLayout_IsOfferedByCloseProjectAndKept()
        {
            string file = Path.Combine(_dir, "c.symelor");
            Layer shops = _app.Project.Layers.Cast<Layer>().Single();
            // just added to the map, it is held as often as the program counts it open
            Assert.Equal(shops.LocalOpenInstances, shops.GlobalOpenInstances);
            SaveCloseAndOpen(file);
            shops = _app.Project.Layers.Cast<Layer>().Single();
            shops.SetValue(1, shops.IdColumnIndex, "777");
            Assert.Equal(1, ModalDialogs.Answer(() => Tool("FileCloseProject"), new Dictionary<string, Action<Form>> { { "frmSaveDocuments", form => ((Button)form.Controls.Find("btnYes", true)[0]).PerformClick() } }));
            ToolWithFile("FileOpenProject", file);

            shops = _app.Project.Layers.Cast<Layer>().Single();
            Assert.Equal("777", shops.GetValue(1, shops.IdColumnIndex));
        }

        // J6: File > Reorganize with every window closed leaves Undo and Redo off, as they were; both
        // were switched on with all tools when the program took input again, with nothing to undo.
        [Fact]
        public void Reorganize_WithEveryWindowClosed_LeavesUndoAndRedoOff()
        {
            ToolWithFile("FileSave", Path.Combine(_dir, "r.symelor"));
            foreach (Form child in GuiComponentAccessor.Instance.MdiParent.MdiChildren)
                child.Close();
            _app.Project.CloseResource(_app.Project.Layers.Cast<Layer>().Single());
            Form main = GuiComponentAccessor.Instance.MdiParent;
            UltraToolbarsManager ribbon = (UltraToolbarsManager)main.GetType().GetProperty("UltraToolbar", Any).GetValue(main);
            Assert.False(ribbon.Tools["EditUndo"].SharedProps.Enabled);

            Assert.Equal(0, ModalDialogs.Close("MessageBoxForm", () => Tool("FileReorg")));

            Assert.False(ribbon.Tools["EditUndo"].SharedProps.Enabled);
            Assert.False(ribbon.Tools["EditRedo"].SharedProps.Enabled);
        }

        // J2, J69: a project the start dialog creates under a typed name is the first recent project, as
        // a project saved under a name is (it was missing, and "open the last used project" opened the one before).
        [Fact]
        public void NewProjectWithMapUnderAName_IsTheFirstRecentProject()
        {
            string file = Path.Combine(_dir, "n.symelor");
            ModalDialogs.Answer(() => GuiComponentAccessor.Instance.NewProjectWithMap(file, true), new Dictionary<string, Action<Form>>
            {
                { "frmSaveDocuments", form => ((Button)form.Controls.Find("btnNo", true)[0]).PerformClick() },
                { "MessageBoxForm", form => form.Controls.OfType<Button>().Single(b => b.Text.Replace("&", "") == "No").PerformClick() },
            });

            Assert.Equal(file, _app.Project.FileName);
            Assert.Equal(file, _app.Settings.RecentProjects[0]);
        }

        // J5: File Exit offers the changed layer that both the open layout's map and its table window
        // show, as Close Project does (each window's own closing saw it held by the other one).
        [Fact]
        public void FileExit_OffersTheChangedLayerOpenOnTheMapAndInItsTable()
        {
            SaveCloseAndOpen(Path.Combine(_dir, "e.symelor"));
            Layer shops = _app.Project.Layers.Cast<Layer>().Single();
            GuiComponentAccessor.Instance.SetResourceVisible(shops, true);
            shops.SetValue(1, shops.IdColumnIndex, "777");
            string offered = null;
            // Cancel keeps the program running; an exit that asks nothing is stopped before the project closes
            DefaultCancelHandler stay = e => e.Cancel = true;
            _app.BeforeCloseProject += stay;
            try
            {
                ModalDialogs.Answer(() => Tool("FileExit"), new Dictionary<string, Action<Form>> { { "frmSaveDocuments", form =>
                {
                    offered = string.Join(",", ((UltraTree)form.GetType().GetField("ultraTree1", Any).GetValue(form)).Nodes.Cast<UltraTreeNode>().Select(n => n.Text));
                    ((Button)form.Controls.Find("btnCancel", true)[0]).PerformClick();
                } } });
            }
            finally { _app.BeforeCloseProject -= stay; }

            Assert.Equal("Shops", offered);
        }

        // J7, J3: the project opened with the recovery of its autosave (the program ended after the
        // autosave, the project unsaved) is the first recent project, as every project file opened is.
        [Fact]
        public void ProjectOpenedWithTheRecoveryOfItsAutosave_IsTheFirstRecentProject()
        {
            string file = Path.Combine(_dir, "s.symelor"), ended = Path.Combine(_dir, "ended.symelor");
            ToolWithFile("FileSave", file);
            Layer shops = _app.Project.Layers.Cast<Layer>().Single();
            shops.SetValue(1, shops.IdColumnIndex, "777");
            _app.Project.AutoSaveForRecovery();
            // what a program that ended here leaves behind: the saved file and its autosave
            File.Copy(file, ended);
            File.Copy(file + ".asv", ended + ".asv");
            ModalDialogs.Answer(() => GuiComponentAccessor.Instance.OpenProject(ended), new Dictionary<string, Action<Form>> {
                { "MessageBoxForm", form => form.Controls.OfType<Button>().Single(b => b.Text.Replace("&", "") == "Yes").PerformClick() },
                { "frmSaveDocuments", form => ((Button)form.Controls.Find("btnNo", true)[0]).PerformClick() } });

            shops = _app.Project.Layers.Cast<Layer>().Single();
            Assert.Equal("777", shops.GetValue(1, shops.IdColumnIndex));
            Assert.Equal(ended, _app.Settings.RecentProjects[0]);
        }

        // File Save to the file, Close Project and File Open Project of it, its workspace restored
        void SaveCloseAndOpen(string file)
        {
            ToolWithFile("FileSave", file);
            _app.Settings.RestoreWorkspace = true;
            ModalDialogs.Close("frmSaveDocuments", () => Tool("FileCloseProject"));
            ToolWithFile("FileOpenProject", file);
        }

        // the layout window's page image shows a shop of the layout's map (dark and opaque around
        // the shop's point; an undrawn image is transparent black)
        static void AssertDrawsShop(LayoutControl lc, Layout layout)
        {
            Bitmap image = (Bitmap)typeof(LayoutControl).GetField("_cachedImage", Any).GetValue(lc);
            Point shop = lc.DisplayContext.FromLayoutToClipBoxPixel(layout.Maps.Single().GeoToLayout(new Point(8015000, 50005000)));
            bool drawn = false;
            for (int x = shop.X - 2; x <= shop.X + 2; x++)
                for (int y = shop.Y - 2; y <= shop.Y + 2; y++)
                    drawn |= new Rectangle(Point.Empty, image.Size).Contains(x, y) && image.GetPixel(x, y).A == 255 && image.GetPixel(x, y).GetBrightness() < 0.8f;
            Assert.True(drawn, layout.Name + ": no shop at " + shop);
        }

        // J29: the project explorer's Delete asks in a dialog whose text, resource tree, OK and
        // Cancel lie apart within it.
        [Fact]
        public void DeleteInTheProjectExplorer_AsksInAWorkableDialog()
        {
            string[] keys = { _app.Project.Layers.Cast<Layer>().Single().Key };
            List<string> problems = null;
            ModalDialogs.Answer(() => _gm.GetType().GetMethod("mcDeleteResources", Any).Invoke(_gm, new object[] { keys }),
                new Dictionary<string, Action<Form>> { { "frmPreDeleteResources", form => { problems = Workable.Problems(form); form.Close(); } } });

            Assert.Equal("", string.Join("; ", problems));
        }

        // J29: with a layer and its owner layer both selected, the project explorer's Delete offers the layer,
        // whose entry lists the owner layer below it; the layer itself was left out, so it could not be deleted.
        [Fact]
        public void DeleteOfALayerAndItsOwnerLayer_OffersTheLayer()
        {
            Layer shops = _app.Project.Layers.Cast<Layer>().Single();
            shops.InternalLayer.CreateOwnerLayer();
            shops.InternalLayer.AggregateObjects(new[] { shops.GetObjectKey(0), shops.GetObjectKey(1) }, "West");
            string[] keys = { shops.OwnerLayer.Key, shops.Key };
            string[] offered = null;
            ModalDialogs.Answer(() => _gm.GetType().GetMethod("mcDeleteResources", Any).Invoke(_gm, new object[] { keys }),
                new Dictionary<string, Action<Form>> { { "frmPreDeleteResources", form =>
                {
                    UltraTree tree = (UltraTree)form.GetType().GetField("ultraTree1", Any).GetValue(form);
                    offered = tree.Nodes.Cast<UltraTreeNode>().Select(n => n.Key).ToArray();
                    form.Close();
                } } });

            Assert.Equal(new[] { shops.Key }, offered);
        }

        // J26: the project explorer's New Folder puts the new folder into rename mode.
        [Fact]
        public void NewFolderInTheProjectExplorer_IsOpenedForRenaming()
        {
            object pe = GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("ProjectExplorer", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
            UltraTree tree = (UltraTree)pe.GetType().GetField("tvResources", Any).GetValue(pe);
            tree.SelectedNodes.Clear();
            tree.GetNodeByKey(_app.Project.ProjectFolderRoot(ProjectResourceType.Layer).RootFolder.Key).Selected = true;

            pe.GetType().GetMethod("CtxMnuCreateNewFolder", Any).Invoke(pe, new object[] { "NewLayerFolder" });

            ProjectFolderCollection folders = _app.Project.ProjectFolderRoot(ProjectResourceType.Layer).Folders;
            ProjectFolder folder = folders[folders.Count - 1];
            Assert.True(tree.GetNodeByKey(folder.Key).IsEditing);
            tree.GetNodeByKey(folder.Key).EndEdit(true);
        }

        // J26: a layout selected before, pressed (held a second) and dragged, opens no rename box: the press on the
        // selected node started the rename timer, which opened the box while the button was held or after the drag,
        // so the next keys renamed it.
        [Fact]
        public void SelectedLayoutPressedAndDragged_OpensNoRenameBox()
        {
            UltraTree tree = Explorer();
            UltraTreeNode node = tree.GetNodeByKey(_app.Project.Layouts.Cast<Layout>().Single().Key);
            node.Selected = true;
            Point at = new Point(node.Bounds.X + 5, node.Bounds.Y + 8);

            Pointer(tree, 4, at.X, at.Y);
            Pointer(tree, 6, at.X, at.Y + 5, 6, at.X, at.Y + 20, 5, at.X, at.Y + 20);

            Assert.False(node.IsEditing);
        }

        // J29: after a layout is moved into a folder (as the project explorer's drop moves it), a double click on the
        // layout after it opens that layout: the tree showed that one highlighted outside its selection, so a press
        // there selected nothing and the double click opened nothing.
        [Fact]
        public void LayoutMovedIntoAFolder_TheNextLayoutDoubleClickedOpens()
        {
            Layout first = _app.Project.Layouts.Cast<Layout>().Single();
            Tool("FileNewLayout");
            Tool("FileNewLayout");
            Tool("FileNewLayout");
            Layout[] made = _app.Project.Layouts.Cast<Layout>().Where(l => l != first).OrderBy(l => l.Name).ToArray();
            ProjectFolder dest = _app.Project.ProjectFolderRoot(ProjectResourceType.Layout).Folders.Add("Dest");
            UltraTree tree = Explorer();
            Rectangle moved = tree.GetNodeByKey(made[0].Key).Bounds;
            Pointer(tree, 4, moved.X + 5, moved.Y + 8, 5, moved.X + 5, moved.Y + 8);
            made[0].Folder = dest;
            UltraTreeNode next = tree.GetNodeByKey(made[1].Key);
            Point at = new Point(next.Bounds.X + 5, next.Bounds.Y + 8);

            Pointer(tree, 4, at.X, at.Y, 5, at.X, at.Y, 4, at.X, at.Y, 5, at.X, at.Y);

            Assert.Equal(made[1].Name, GuiComponentAccessor.Instance.MdiParent.ActiveMdiChild.Text);
        }

        // J29: a layout whose window is closed, moved into a folder (as the project explorer's drop moves it), stands in
        // that folder in the tree; only an open layout told of its new folder, so the tree kept the closed one where it was.
        [Fact]
        public void ClosedLayoutMovedIntoAFolder_StandsInItInTheTree()
        {
            Layout layout = _app.Project.Layouts.Cast<Layout>().Single();
            ToolWithFile("FileSave", Path.Combine(_dir, "c.symelor"));
            Tool("WindowCloseAll");
            ProjectFolder dest = _app.Project.ProjectFolderRoot(ProjectResourceType.Layout).Folders.Add("Dest");

            layout.Folder = dest;

            Assert.Equal("Dest", Explorer().GetNodeByKey(layout.Key).Parent.Text);
        }

        // J26/J29: of a Ctrl group (Shops in a folder clicked, a layer at the root pressed with Ctrl), the layer moved into
        // the folder (as the project explorer's drop moves it) leaves Shops selected and shown selected: no row was drawn
        // selected, and the next Ctrl press showed Shops again and its drag took it along.
        [Fact]
        public void CtrlGroupOfWhichOneLayerIsMoved_ShowsTheLayerLeftSelected()
        {
            Layer shops = _app.Project.Layers.Cast<Layer>().Single();
            Layer other = _app.Project.NewLayer("Other", LayerType.Point, null);
            _app.Project.LoadResource(other);
            ProjectFolder dest = _app.Project.ProjectFolderRoot(ProjectResourceType.Layer).Folders.Add("Dest");
            shops.Folder = dest;
            UltraTree tree = Explorer();
            tree.GetNodeByKey(dest.Key).Expanded = true;
            Rectangle b = tree.GetNodeByKey(shops.Key).Bounds, c = tree.GetNodeByKey(other.Key).Bounds;
            long ctrl = XInput.Keycode(0xffe3);
            Pointer(tree, 4, b.X + 5, b.Y + 8, 5, b.X + 5, b.Y + 8);
            XInput.Send(tree, 500, 2, c.X + 5, c.Y + 8, ctrl << 32, 4, c.X + 5, c.Y + 8, 4 | 1L << 32);
            XInput.Send(tree, 500, 5, c.X + 5, c.Y + 8, 4 | 256 | 1L << 32, 3, c.X + 5, c.Y + 8, 4 | ctrl << 32);
            Assert.Equal(2, tree.SelectedNodes.Count);

            other.Folder = dest;

            Assert.Same(tree.GetNodeByKey(shops.Key), tree.ActiveNode);
        }

        // J29: a layout's rename box left open in the project explorer (every window closed, the project saved) while
        // File New Project runs: the box lost the focus to the new layout window and ended the edit of the old node
        // gone from the tree, which renamed the old layout in the new project (a NullReferenceException shown).
        [Fact]
        public void RenameBoxOpenWhileANewProjectIsMade_EndsWithoutAnError()
        {
            RenameBoxOpen("n.symelor", 5);

            ModalDialogs.Close("frmSaveDocuments", () => Tool("FileNewProject"));
        }

        // J29: the same box left open while File Close Project runs stayed drawn, greyed with the text typed, in the emptied explorer.
        [Fact]
        public void RenameBoxOpenWhileTheProjectIsClosed_GoesWithItsNode()
        {
            UltraTree tree = RenameBoxOpen("c.symelor", 9);

            Tool("FileCloseProject");

            Assert.False(tree.Controls.OfType<TextBox>().Single().Visible);
        }

        // Saves the project, closes every window and opens the layout's rename box in the project explorer (a click on its selected
        // node, x pixels into it: a test's own point, as the X events sent have no time and two clicks at one point are a double click).
        UltraTree RenameBoxOpen(string file, int x)
        {
            ToolWithFile("FileSave", Path.Combine(_dir, file));
            Tool("WindowCloseAll");
            UltraTree tree = Explorer();
            UltraTreeNode node = tree.GetNodeByKey(_app.Project.Layouts.Cast<Layout>().Single().Key);
            node.Selected = true;
            Pointer(tree, 4, node.Bounds.X + x, node.Bounds.Y + 8, 5, node.Bounds.X + x, node.Bounds.Y + 8);
            Assert.True(node.IsEditing);
            return tree;
        }

        UltraTree Explorer()
        {
            object pe = GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("ProjectExplorer", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
            return (UltraTree)pe.GetType().GetField("tvResources", Any).GetValue(pe);
        }

        // Sends the tree's window these X pointer events at once (type, x, y: 4 a press and 5 a release of the left button,
        // 6 a move with it held), the pointer put at the first one's point, and lets the program handle them for a second.
        static void Pointer(Control tree, params int[] events)
        {
            XInput.Send(tree, 1000, Enumerable.Range(0, events.Length / 3).SelectMany(i => new long[] { events[3 * i], events[3 * i + 1], events[3 * i + 2],
                events[3 * i] == 4 ? 1L << 32 : events[3 * i] == 6 ? 256 : 256 | 1L << 32 }).ToArray());  // state (button 1 held), button
        }

        // J68: choosing a window in the window list makes it the active one.
        [Fact]
        public void WindowList_ActivatesTheChosenWindow()
        {
            Layout first = _app.Project.Layouts.Cast<Layout>().Single();
            Tool("FileNewLayout");
            Assert.NotEqual(first.Name, GuiComponentAccessor.Instance.MdiParent.ActiveMdiChild.Text);

            Tool("WindowList", first.Key);
            Assert.Equal(first.Name, GuiComponentAccessor.Instance.MdiParent.ActiveMdiChild.Text);
        }
    }
}
