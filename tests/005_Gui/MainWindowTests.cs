using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J1 start and J2 new project: the Api loads the Gui assembly by name and initializes its
    /// GuiManager (RegioApplication -> Gui -> GuiManager.Initialize), which builds frmMain with
    /// the ribbon; a ribbon tool key goes through Handle_Toolbar_Click to its mc* method.
    /// </summary>
    [Collection("Started program")]
    public class MainWindowTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly RegioApplication _app;

        public MainWindowTests(StartedProgram started)
        {
            _app = started.App;
        }

        [Fact]
        public void Start_ShowsTheMainWindow_WithTheRibbonsFileTools()
        {
            Form main = GuiComponentAccessor.Instance.MdiParent;
            Assert.Equal("frmMain", main.GetType().Name);
            Assert.True(main.Visible);
            UltraToolbarsManager ribbon = (UltraToolbarsManager)main.GetType().GetProperty("UltraToolbar", Any).GetValue(main);
            foreach (string key in new[] { "FileNewProject", "FileOpenProject", "FileSave", "FileSaveAs", "FileCloseProject", "HiddenAddinMain" })
                Assert.True(ribbon.Tools.Exists(key), key);
            Assert.True(ribbon.Ribbon.ApplicationMenu2010.NavigationMenu.Tools.Exists("FileNewProject"));
            // the drawing controls of the main window share the colour combinations, there even without a palette file
            Assert.NotNull(PaletteManager.GetManager().ColorCombinationPalette);
        }

        // J67 with no licence: the about page of the File menu says the licence is not valid, as its
        // licence dialog does (it read "valid until 01/01/0001")
        [Fact]
        public void HelpAboutPage_WithoutALicence_SaysTheLicenceIsNotValid()
        {
            Form main = GuiComponentAccessor.Instance.MdiParent;
            UltraToolbarsManager ribbon = (UltraToolbarsManager)main.GetType().GetProperty("UltraToolbar", Any).GetValue(main);
            Control page = ribbon.Tools["HelpAbout"].Control;
            Assert.Equal(GuiComponentAccessor.Instance.StringTable.Get("LicenseInvalid"), page.Controls.Find("lbLicenceValid", true)[0].Text);
        }

        [Fact]
        public void FileNewProjectKey_CreatesAnUntitledProjectWithItsDefaultMapShown()
        {
            // a closed project is not asked about before the new one replaces it
            if (_app.Project != null)
                Assert.True(_app.CloseProject());
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "FileNewProject", new object[0] });

            Assert.NotNull(_app.Project);
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            Assert.NotNull(map);
            Assert.Equal(1, _app.Project.Layouts.Count);
        }

        [Fact]
        public void FileTogglePageFormatKey_TurnsTheActivePageOfTheNewProjectToLandscape()
        {
            if (_app.Project != null)
                Assert.True(_app.CloseProject());
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "FileNewProject", new object[0] });
            Section section = GuiComponentAccessor.Instance.ActivatedLayoutControl.ActivePage.Section;
            Size before = section.Size;
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "FileTogglePageFormat", new object[0] });
            Assert.Equal(new Size(before.Height, before.Width), section.Size);
        }

        [Fact]
        public void WorkLayerOnTheActiveMap_PaintsItsColoursIntoTheFastFormatTools()
        {
            if (_app.Project != null)
                Assert.True(_app.CloseProject());
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "FileNewProject", new object[0] });
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            map.WorkLayer = map.InsertSorted(_app.Project.NewLayer("Areas", LayerType.Polygon, null));
            // the state change colours the tools' image bars and then the colour pickers beside them
            gm.GetType().GetMethod("CurrentStateChanged", Any).Invoke(gm, null);

            Form main = GuiComponentAccessor.Instance.MdiParent;
            UltraToolbarsManager ribbon = (UltraToolbarsManager)main.GetType().GetProperty("UltraToolbar", Any).GetValue(main);
            foreach (string[] tool in new[] { new[] { "FastFormatPenColor", "PenColorControl" }, new[] { "FastFormatFontColor", "TextColorControl" } })
            {
                Bitmap image = (Bitmap)ribbon.Tools[tool[0]].SharedProps.AppearancesSmall.Appearance.Image;
                object picker = main.GetType().GetProperty(tool[1], Any).GetValue(main);
                Color picked = (Color)picker.GetType().GetProperty("SelectedColor").GetValue(picker);
                Assert.Equal(255, picked.A);
                Assert.Equal(picked.ToArgb(), image.GetPixel(0, 15).ToArgb());
            }
        }

        // the View menu hides the four elements of the navigation pane: the pane closes and the maps take its room
        [Fact]
        public void HidingAllNavigationElements_GivesTheLeftPanesRoomToTheMaps()
        {
            Form main = GuiComponentAccessor.Instance.MdiParent;
            MdiClient maps = main.Controls.OfType<MdiClient>().Single();
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            string[] toggles = { "ViewMapOverview", "ViewLayercontrol", "ViewProjectExplorer", "ViewTemplates" };
            Assert.True(maps.Left > 100);
            try
            {
                foreach (string key in toggles)
                    gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { key, new object[0] });
                Application.DoEvents();
                Assert.True(maps.Left <= 5, "maps start at " + maps.Left);
            }
            finally
            {
                foreach (string key in toggles)
                    gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { key, new object[0] });
                Application.DoEvents();
            }
            Assert.True(maps.Left > 100);
        }

        [Fact]
        public void Start_LeavesNoWindowOfAnEmptyToolbarDockAreaShownOverThePanes()
        {
            Form main = GuiComponentAccessor.Instance.MdiParent;
            Application.DoEvents();
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            try
            {
                foreach (UltraToolbarsDockArea area in main.Controls.OfType<UltraToolbarsDockArea>().Where(a => a.Controls.Count == 0 && a.IsHandleCreated))
                {
                    // Mono's handle is the client window; the window around it is what shows on the screen
                    IntPtr root, frame, children;
                    int count;
                    XQueryTree(display, area.Handle, out root, out frame, out children, out count);
                    if (children != IntPtr.Zero) XFree(children);
                    byte[] attributes = new byte[256];
                    XGetWindowAttributes(display, frame, attributes);
                    Assert.False(BitConverter.ToInt32(attributes, 92) == 2, area.Name + " is viewable"); // map_state IsViewable
                }
            }
            finally { XCloseDisplay(display); }
        }

        // J68 the View tab's View Window group lists the open windows and brings one forward; none of its tools, the
        // program's own or the shipped workspace's, reaches the window entries' case without an entry
        [Fact]
        public void ViewWindowGroup_ListsTheOpenWindowsAndBringsOneForward_AndNoneOfItsToolsThrows()
        {
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            if (_app.Project != null)
                Assert.True(_app.CloseProject());
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "FileNewProject", new object[0] });
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "FileNewLayout", new object[0] });
            Form main = GuiComponentAccessor.Instance.MdiParent;
            Form back = main.MdiChildren.Single(f => f != main.ActiveMdiChild);
            UltraToolbarsManager ribbon = (UltraToolbarsManager)main.GetType().GetProperty("UltraToolbar", Any).GetValue(main);
            MethodInfo click = typeof(ToolBase).GetMethod("PerformClick", Any);
            PopupMenuTool list = (PopupMenuTool)ribbon.Ribbon.Tabs["View"].Groups["ViewWindow"].Tools["WindowActiveWindows"];
            Assert.Equal(main.MdiChildren.Select(f => f.Text).OrderBy(t => t), list.Tools.Cast<ToolBase>().Select(t => t.SharedProps.Caption).OrderBy(t => t));
            click.Invoke(list.Tools.Cast<ToolBase>().Single(t => t.SharedProps.Caption == back.Text), null);
            Assert.Same(back, main.ActiveMdiChild);

            foreach (string workspace in new[] { null, System.IO.Path.Combine(System.IO.Path.GetDirectoryName(GetType().Assembly.Location), "wsdef.dat") })
            {
                if (workspace != null)
                    Assert.True((bool)gm.GetType().GetMethod("ReloadWorkspace", Any).Invoke(gm, new object[] { workspace }));
                foreach (ToolBase tool in ribbon.Ribbon.Tabs["View"].Groups["ViewWindow"].Tools.Cast<ToolBase>().Where(t => t.Key != "WindowCloseAll").ToArray())
                    click.Invoke(tool, null);
            }
        }

        // J25 the Map tab's Map View group offers Map Section Zoom and Pan (it listed Map Section Fit twice), in the
        // program's own toolbars and in the shipped workspace as the first start loads it
        [Fact]
        public void MapViewGroup_OffersMapSectionZoomAndPan()
        {
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            Form main = GuiComponentAccessor.Instance.MdiParent;
            UltraToolbarsManager ribbon = (UltraToolbarsManager)main.GetType().GetProperty("UltraToolbar", Any).GetValue(main);
            foreach (string workspace in new[] { null, System.IO.Path.Combine(System.IO.Path.GetDirectoryName(GetType().Assembly.Location), "wsdef.dat") })
            {
                if (workspace != null)
                    Assert.True((bool)gm.GetType().GetMethod("LoadWorkspace", Any, null, new[] { typeof(string) }, null).Invoke(gm, new object[] { workspace }));
                Assert.Equal(new[] { "MapSectionFit", "MapBackgroundScale", "MapPerspective", "ViewZoom", "MapSectionZoomBack", "MapSectionZoom", "MapSectionPan" },
                    ribbon.Ribbon.Tabs["Map"].Groups["MapView"].Tools.Cast<ToolBase>().Select(t => t.Key));
            }
        }

        // J68 View > Set Default reloads the default workspace's toolbars: the window list still
        // names every open window
        [Fact]
        public void SetDefault_KeepsEveryOpenWindowInTheWindowList()
        {
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            if (_app.Project != null)
                Assert.True(_app.CloseProject());
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "FileNewProject", new object[0] });
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "FileNewLayout", new object[0] });

            Assert.True((bool)gm.GetType().GetMethod("ReloadWorkspace", Any).Invoke(gm, new object[] { System.IO.Path.Combine(System.IO.Path.GetDirectoryName(GetType().Assembly.Location), "wsdef.dat") }));

            Form main = GuiComponentAccessor.Instance.MdiParent;
            UltraToolbarsManager ribbon = (UltraToolbarsManager)main.GetType().GetProperty("UltraToolbar", Any).GetValue(main);
            PopupMenuTool list = (PopupMenuTool)ribbon.Ribbon.Tabs["View"].Groups["ViewWindow"].Tools["WindowActiveWindows"];
            Assert.Equal(main.MdiChildren.Select(f => f.Text).OrderBy(t => t), list.Tools.Cast<ToolBase>().Select(t => t.SharedProps.Caption).OrderBy(t => t));
        }

        // J68: View > Default view keeps the labels' font of the work layer (refilling the font combo applied the
        // first installed font to them, after asking whether to do it for all objects)
        [Fact]
        public void SetDefault_KeepsTheLabelFontOfTheWorkLayer()
        {
            object gm = NewProject();
            Layer layer = _app.Project.NewLayer("Areas", LayerType.Polygon, null);
            _app.Project.LoadResource(layer);
            int key = layer.GetObjectKey(layer.AddGeoObject(new[] { new[] { new Point(8000000, 50000000), new Point(8010000, 50000000), new Point(8010000, 50010000), new Point(8000000, 50000000) } }));
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            MapLayer work = map.WorkLayer = map.InsertSorted(layer);
            string font = work.GetLabelFont(key).FontFamily;
            // the state change shows the work layer's label font in the font combo
            gm.GetType().GetMethod("CurrentStateChanged", Any).Invoke(gm, null);

            SetDefault(gm);

            Assert.Equal(font, work.GetLabelFont(key).FontFamily);
        }

        // J32: View > Default view keeps the paragraph style of the selected text (refilling the paragraph style box
        // applied its first entry, the standard style, to it)
        [Fact]
        public void SetDefault_KeepsTheParagraphStyleOfTheSelectedText()
        {
            object gm = NewProject();
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "ViewLayout", new object[0] });
            var lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            TextElement text = lc.ActivePage.AddText(new SymeLor.GeoMarketing.Shared.RECTANGLE(1000, 10000, 10000, 8000), "Sales", new RgFont());
            text.HeadingLevel = TextElementCategory.Heading2;
            lc.ActiveMap = null;
            lc.SelectElement(text.Key, true);

            SetDefault(gm);

            Assert.Equal(TextElementCategory.Heading2, text.HeadingLevel);
        }

        private object NewProject()
        {
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            if (_app.Project != null)
                Assert.True(_app.CloseProject());
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "FileNewProject", new object[0] });
            return gm;
        }

        // View > Default view reloads the default workspace (mcViewSetDefault)
        private void SetDefault(object gm)
        {
            ModalDialogs.Answer(() => gm.GetType().GetMethod("ReloadWorkspace", Any).Invoke(gm, new object[] { System.IO.Path.Combine(System.IO.Path.GetDirectoryName(GetType().Assembly.Location), "wsdef.dat") }),
                new System.Collections.Generic.Dictionary<string, Action<Form>> { { "MessageBoxForm", f => f.Controls.OfType<Button>().First(b => b.Text.Contains("Yes")).PerformClick() } });
        }

        // J68: a pane hidden from the View menu stays hidden at the next start, which loads the workspace saved at the
        // exit (LoadWorkspace): the navigation states were read there but never applied
        [Fact]
        public void HiddenTemplatesPane_StaysHiddenWhenTheSavedWorkspaceIsLoadedAtTheStart()
        {
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            Action templates = () => gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "ViewTemplates", new object[0] });
            Assert.True(GuiComponentAccessor.Instance.Navigation.IsVisible(NavigationElementType.TemplateExplorer));
            templates();
            try
            {
                gm.GetType().GetMethod("SaveWorkspace", Any, null, Type.EmptyTypes, null).Invoke(gm, null);
                templates();
                Assert.True((bool)gm.GetType().GetMethod("LoadWorkspace", Any, null, new[] { typeof(string) }, null).Invoke(gm, new object[] { RegioApplication.UserDirectory + "ws.dat" }));
                Assert.False(GuiComponentAccessor.Instance.Navigation.IsVisible(NavigationElementType.TemplateExplorer));
            }
            finally
            {
                if (!GuiComponentAccessor.Instance.Navigation.IsVisible(NavigationElementType.TemplateExplorer))
                    templates();
            }
        }

        // J9: a template folder chosen in the template explorer (its Change Path folder chooser) is
        // the one the explorer lists and the backend imports from (the setting alone changed).
        [Fact]
        public void TemplateExplorer_ListsTheChosenTemplateFolder()
        {
            TemplateFolder(new[] { "Regions" }, (explorer, tree) =>
            {
                Assert.Equal(new[] { "Regions" }, tree.Nodes[0].Nodes.Cast<Infragistics.Win.UltraWinTree.UltraTreeNode>().Select(n => n.Text));
                Assert.Equal("Regions", Assert.Single(_app.TemplateRoot.Folders.Cast<TemplateFolder>()).Name);
            });
        }

        // J9: a node pressed in the template explorer and dragged at once is the one dragged (its MouseMove drags the selected
        // nodes): the press (a button press from the X server on the tree's window) selects it; the node selected before was dragged
        [Fact]
        public void TemplateExplorer_ANodePressed_IsTheOneItsDragTakes()
        {
            TemplateFolder(new[] { "One", "Two" }, (explorer, tree) =>
            {
                tree.Nodes[0].Expanded = true;
                tree.Nodes[0].Nodes[0].Selected = true;
                Rectangle two = tree.Nodes[0].Nodes[1].Bounds;
                System.Collections.ArrayList dragged = null;
                IntPtr display = XOpenDisplay(IntPtr.Zero);
                foreach (int type in new[] { 4, 5 }) // ButtonPress, ButtonRelease of the left button
                {
                    long[] button = new long[24];
                    button[0] = type;
                    button[4] = (long)tree.Handle;
                    button[8] = (two.X + 5) | ((long)(two.Y + two.Height / 2) << 32);
                    button[10] = 1L << 32;
                    XSendEvent(display, tree.Handle, false, IntPtr.Zero, button);
                    XFlush(display);
                    for (DateTime end = DateTime.Now.AddMilliseconds(1000); DateTime.Now < end; System.Threading.Thread.Sleep(20))
                        Application.DoEvents();
                    if (type == 4)
                        dragged = (System.Collections.ArrayList)explorer.GetType().GetMethod("GetSelected").Invoke(explorer, null);
                }
                XCloseDisplay(display);
                Assert.Equal(new[] { "Two" }, dragged.Cast<TemplateFolder>().Select(f => f.Name));
            });
        }

        // The template explorer on a new template folder with these folders in it, chosen as its Change Path chooser hands
        // it on; check gets the explorer and its tree; the setting is set back after it.
        void TemplateFolder(string[] folders, Action<Control, Infragistics.Win.UltraWinTree.UltraTree> check)
        {
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "templates-" + Guid.NewGuid().ToString("N"));
            foreach (string name in folders)
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(folder, name));
            string before = _app.Settings.TemplatePath;
            Form main = GuiComponentAccessor.Instance.MdiParent;
            Control explorer = (Control)main.GetType().GetProperty("TemplateExplorer", Any).GetValue(main);
            try
            {
                ((Delegate)explorer.GetType().GetField("TemplatePathChanged", Any).GetValue(explorer)).DynamicInvoke(new object[] { new object[] { folder } });
                check(explorer, (Infragistics.Win.UltraWinTree.UltraTree)explorer.GetType().GetProperty("Tree", Any).GetValue(explorer));
            }
            finally
            {
                _app.Settings.TemplatePath = before;
            }
        }

        // J5: the close box's question answered Cancel keeps the program and the change. Mono turns the window
        // manager's WM_DELETE_WINDOW into WM_SYSCOMMAND SC_CLOSE (asked there, as File > Exit asks) and then a
        // WM_CLOSE whatever that answered: the table asked again, and Quit ended the program, 333 lost.
        [Fact]
        public void CloseBoxsSaveQuestion_Cancel_KeepsTheProgramWithTheChange()
        {
            if (_app.Project != null)
                Assert.True(_app.CloseProject());
            Project project = _app.NewProject(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "closebox-" + Guid.NewGuid().ToString("N") + ".rgx"));
            Layer shops = project.NewLayer("Shops", LayerType.Point, null);
            project.LoadResource(shops);
            Column id = shops.InsertColumn("ID", LayerColumnType.Integer, -1, 0);
            shops.AddGeoObject(new[] { new Point(8500000, 50000000) });
            shops.Save();
            GuiComponentAccessor.Instance.SetResourceVisible(shops, true);
            shops.BeginSetValues(new[] { id });
            shops.SetValue(0, id.Index, 333);
            shops.EndSetValues();
            Form main = GuiComponentAccessor.Instance.MdiParent;
            try
            {
                int asked = ModalDialogs.Answer(() =>
                {
                    IntPtr display = XOpenDisplay(IntPtr.Zero), root, frame, children;
                    int count;
                    XQueryTree(display, main.Handle, out root, out frame, out children, out count);
                    if (children != IntPtr.Zero) XFree(children);
                    // a ClientMessage: type, serial, send_event, display, window, message_type, format, data
                    long[] message = new long[24];
                    message[0] = 33;
                    message[4] = (long)frame;
                    message[5] = (long)XInternAtom(display, "WM_PROTOCOLS", false);
                    message[6] = 32;
                    message[7] = (long)XInternAtom(display, "WM_DELETE_WINDOW", false);
                    XSendEvent(display, frame, false, IntPtr.Zero, message);
                    XCloseDisplay(display);
                    for (DateTime end = DateTime.Now.AddSeconds(3); DateTime.Now < end; System.Threading.Thread.Sleep(20))
                        Application.DoEvents();
                }, new System.Collections.Generic.Dictionary<string, Action<Form>> { { "frmSaveDocuments", f => ((Button)f.Controls.Find("btnCancel", true)[0]).PerformClick() } });

                Assert.Equal(1, asked);
                Assert.False(main.IsDisposed);
                Assert.Same(project, _app.Project);
                Assert.Equal(333, Convert.ToInt32(shops.GetValue(0, id.Index)));
                Assert.Contains(main.MdiChildren, f => f.GetType().Name == "frmLayer");
            }
            finally
            {
                if (!main.IsDisposed)
                    Assert.True(_app.CloseProject());
            }
        }

        // J9: a template folder dragged over the project explorer shows the layer root under it in the highlight colours
        // (its text was white on white) and as before once the drag leaves the tree (it stayed white on white).
        [Fact]
        public void TemplateDraggedOverTheProjectExplorer_ShowsTheDropTargetReadable_AndAsBeforeAfterLeaving()
        {
            if (_app.Project == null)
            {
                object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
                gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "FileNewProject", new object[0] });
            }
            Form main = GuiComponentAccessor.Instance.MdiParent;
            object explorer = main.GetType().GetProperty("ProjectExplorer", Any).GetValue(main);
            Infragistics.Win.UltraWinTree.UltraTree tree = (Infragistics.Win.UltraWinTree.UltraTree)explorer.GetType().GetField("tvResources", Any).GetValue(explorer);
            Infragistics.Win.UltraWinTree.UltraTreeNode root = tree.GetNodeByKey(_app.Project.ProjectFolderRoot(ProjectResourceType.Layer).RootFolder.Key);
            TreeNode shown = (TreeNode)root.GetType().GetField("TN", Any).GetValue(root);
            Point at = tree.PointToScreen(new Point(root.Bounds.X + 5, root.Bounds.Y + root.Bounds.Height / 2));
            Func<Color[]> colours = () =>
            {
                for (DateTime end = DateTime.Now.AddMilliseconds(300); DateTime.Now < end; System.Threading.Thread.Sleep(20))
                    Application.DoEvents();
                return new[] { shown.BackColor, shown.ForeColor };
            };

            typeof(Control).GetMethod("OnDragOver", Any).Invoke(tree, new object[] { new DragEventArgs(new DataObject(new System.Collections.ArrayList { _app.TemplateRoot }),
                1, at.X, at.Y, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.None) });
            Assert.Equal(new[] { SystemColors.Highlight, SystemColors.HighlightText }, colours());

            typeof(Control).GetMethod("OnDragLeave", Any).Invoke(tree, new object[] { EventArgs.Empty });
            Assert.Equal(new[] { SystemColors.Window, SystemColors.WindowText }, colours());
        }

        // A run of two levels shows the progress dialog; its Cancel cancels the run at the next step,
        // also when a new child level starts in between (that start cleared the request, so the run
        // went on to its end).
        [Fact]
        public void ProgressDialog_CancelClickedBeforeTheNextChildLevel_CancelsTheRun()
        {
            object gui = _app.Gui.GetType().GetField("_IGuiManager", Any).GetValue(_app.Gui);
            SymeLor.GeoMarketing.Shared.Progress root = new SymeLor.GeoMarketing.Shared.Progress("Progress", 0, 2, 1, true);
            gui.GetType().GetMethod("ProgressStart").Invoke(gui, new object[] { root });
            try
            {
                Form dialog = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "frmProgress");
                _app.Raise_ProgressStart(root.CreateChild("Progress", 0, 100));
                dialog.Controls.OfType<Button>().Single().PerformClick();
                SymeLor.GeoMarketing.Shared.Progress next = root.CreateChild("Progress", 0, 100);
                _app.Raise_ProgressStart(next);
                next.Value = 100;
                _app.Raise_ProgressStep(next);
                Assert.True(root.Cancelled);
            }
            finally
            {
                _app.Raise_ProgressReset(root);
            }
        }

        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11.so.6")] static extern int XQueryTree(IntPtr display, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
        [DllImport("libX11.so.6")] static extern int XFree(IntPtr data);
        [DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);
        [DllImport("libX11.so.6")] static extern int XGetWindowAttributes(IntPtr display, IntPtr w, byte[] attributes);
        [DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr display, IntPtr w, bool propagate, IntPtr mask, long[] e);
    }
}
