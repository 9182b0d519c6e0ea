/*
 * Shows the recent project files and their folders as two tile lists. From them the user can open
 * a project, browse a recent folder with an open-file dialog, or switch to a hosted TeamConnect
 * view. Initialize rebuilds both lists from the recent-project setting; it runs whenever the
 * recent list changes and on every resize of the control or either list. Each tile keeps its full
 * path in subitem 2, which the click and key handlers read back. Opening a project closes the
 * application menu, offers the path to plugins through RaiseClickForPlugins, and calls OpenProject
 * only if no plugin handled it. The recent panel and the TeamConnect control share one table cell
 * and are swapped by toggling visibility.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Controls
{
    internal partial class RecentsControl : UserControl
    {
        #region DLLImports

        /// <summary>
        /// Parameter for <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/bb762179(v=vs.85).aspx"/>
        /// </summary>
        public const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

        /// <summary>
        /// Parameter for <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/bb762179(v=vs.85).aspx"/>
        /// </summary>
        public const uint SHGFI_DISPLAYNAME = 0x000000200;


        /// <summary>
        /// See <see href="http://www.pinvoke.net/default.aspx/shell32/SHGetFileInfo.html"/>.
        /// </summary>
        [DllImport("shell32")]
        public static extern int SHGetFileInfo(string pszPath, uint dwFileAttributes, out SHFILEINFO psfi, uint cbFileInfo, uint flags);

        /// <summary>
        /// See <see href="http://www.pinvoke.net/default.aspx/shell32/SHGetFileInfo.html"/>.
        /// </summary>
        internal struct SHFILEINFO
        {
            // ReSharper disable once InconsistentNaming
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            /// <summary>
            /// The fixed buffer sizes give the marshalled struct its native layout; Marshal.SizeOf
            /// of this struct is passed as cbFileInfo, so changing a field or a size changes what
            /// the shell call writes into.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        #endregion


        #region Constructors

        public RecentsControl()
        {
            InitializeComponent();

            // The designer's images are replaced so that index 0 is the project icon and index 1
            // the folder icon; Initialize adds file tiles with image 0 and directory tiles with
            // image 1, so the order of these two Add calls matters.
            imageList1.Images.Clear();
            imageList1.Images.Add(IconResources.Project_34);
            imageList1.Images.Add(IconResources.Folder_34);

            // Subscribes to the shared application object, whose event makes the lists rebuild.
            GuiComponentAccessor.Instance.RegioApplication.RecentProjectFilesChanged += Handle_RegioApplication_RecentProjectFilesChanged;

            // Scrolling is turned off on both lists; the resize handlers size the tiles to the
            // list width instead.
            lvFiles.Scrollable = false;
            lvDirectories.Scrollable = false;
        }

        #endregion


        #region Methods

        /// <summary>
        /// Fills the control with the data.
        /// </summary>
        public void Initialize()
        {
            try
            {
                // Both lists are cleared first, so each call rebuilds them from scratch rather
                // than appending to earlier results.
                lvFiles.Items.Clear();
                lvDirectories.Items.Clear();

                // Tracks folders already added, so several recent files in one folder give a
                // single directory tile. List.Contains compares strings exactly, so paths
                // differing in case or a trailing separator count as different folders.
                var lDirectories = new System.Collections.Generic.List<string>();

                var lRecentFiles = GuiComponentAccessor.Instance.RegioApplication.Settings.RecentProjects;
                for (int i = 0; i < lRecentFiles.Count; i++)
                {
                    string lPath = "";
                    string lDirectory = "";
                    try
                    {
                        // A failed cast or an invalid path string throws here; only that entry is
                        // skipped and the loop goes on. For C:\Projects\Shop\a.prj the directory
                        // is C:\Projects\Shop.
                        lPath = (string)lRecentFiles[i];
                        lDirectory = System.IO.Path.GetDirectoryName(lPath);
                    }
                    catch
                    {
                        /* Generate nothing because of wrong path string */
                        continue;
                    }

                    // Check directories 
                    if (Directory.Exists(lDirectory) && !lDirectories.Contains(lDirectory))
                    {
                        // The shell name is used unless it contains a colon, which display names
                        // of drive roots usually do; in that case the last segment of the path is
                        // shown instead.
                        string lDisplayName = GetDisplayName(lDirectory);
                        ListViewItem lItem;
                        if (!lDisplayName.Contains(":"))
                        {
                            lItem = lvDirectories.Items.Add(lDisplayName, 1);
                        }
                        else
                        {
                            lItem = lvDirectories.Items.Add(Path.GetFileName(lDirectory), 1);
                        }

                        // Subitem 1 is the parent folder's display name shown under the title;
                        // subitem 2 is the full folder path that the handlers read back as
                        // SubItems[2].
                        lItem.SubItems.Add(GetDisplayName(System.IO.Path.GetDirectoryName(lDirectory)));
                        lItem.SubItems.Add(lDirectory);
                        lDirectories.Add(lDirectory);
                    }

                    // Check files
                    if (File.Exists(lPath))
                    {
                        // Only files that still exist get a tile, independent of whether their
                        // folder was already listed; the file name is the title and the full path
                        // goes into subitem 2.
                        ListViewItem lFileItem = lvFiles.Items.Add(Path.GetFileName(lPath), 0);
                        lFileItem.SubItems.Add(GetDisplayName(System.IO.Path.GetDirectoryName(lPath)));
                        lFileItem.SubItems.Add(lPath);
                    }
                }

                // Deselect all files
                foreach (ListViewItem lItem in lvFiles.Items) {lItem.Selected = false;}

                // Deselect all directories
                foreach (ListViewItem lItem in lvDirectories.Items) { lItem.Selected = false; }


                // TeamConnect-Control initialize
                if (GuiComponentAccessor.Instance.TeamConnectControl != null)
                {
                    // The TeamConnect button is usable only while the shared TeamConnect control
                    // exists.
                    btnTC.Enabled = true;

                    // Initialize runs on every resize and list change. The Contains check makes
                    // hosting the control and subscribing to its two events happen only once.
                    if (!tableLayoutPanel1.Controls.Contains(GuiComponentAccessor.Instance.TeamConnectControl))
                    {
                        // The control goes into the same cell as panel2 and starts hidden;
                        // btnTC_Click and btnRecent_Click swap which of the two is visible.
                        tableLayoutPanel1.Controls.Add(GuiComponentAccessor.Instance.TeamConnectControl, 1, 0);
                        GuiComponentAccessor.Instance.TeamConnectControl.Visible = false;
                        GuiComponentAccessor.Instance.TeamConnectControl.Dock = DockStyle.Fill;
                        GuiComponentAccessor.Instance.TeamConnectControl.Margin = new Padding(10, 3, 3, 3);

                        GuiComponentAccessor.Instance.TeamConnectControl.FileSelected += Handle_TeamConnectControl_FileSelected;
                        GuiComponentAccessor.Instance.ApplicationMenuClosing += Handle_Instance_ApplicationMenuClosing;
                    }
                    
                }
                else
                {
                    btnTC.Enabled = false;
                }
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
                /* At this point, no exception shall be thrown. 
                 * TeamConnect maybe raises within loading files the already shown 
                 * exception "Can't log in to aha server", which can be ignored an shall 
                 * therefore not throw an exception*/
            }
        }


        /// <summary>
        /// Closes the Application menu.
        /// </summary>
        private void Handle_Instance_ApplicationMenuClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Returning to the recent view when the menu closes keeps the TeamConnect view from
            // staying in front.
            btnRecent_Click(this, EventArgs.Empty);
        }


        /// <summary>
        /// Closes the Application menu when opening a file with TeamConnect.
        /// </summary>
        private void Handle_TeamConnectControl_FileSelected(object sender, EventArgs e)
        {
            // Picking a file in TeamConnect likewise switches the cell back to the recent lists.
            btnRecent_Click(this, EventArgs.Empty);
        }


        /// <summary>
        /// Called without arguments by the application whenever its recent project files change; it
        /// reruns the full rebuild.
        /// </summary>
        private void Handle_RegioApplication_RecentProjectFilesChanged()
        {
            Initialize();
        }


        /// <summary>
        /// Gets the display name of the given path.
        /// </summary>
        public static string GetDisplayName(string path)
        {
            // DriveInfo is built from the full path and takes its root; a UNC path makes the
            // constructor throw, so such entries abort Initialize through its outer catch. The
            // shell and drive letters are Windows': elsewhere the last path segment is shown.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && new System.IO.DriveInfo(path).DriveType == System.IO.DriveType.Fixed)
            {
                // With SHGFI_DISPLAYNAME, SHGetFileInfo fills szDisplayName and returns nonzero on
                // success; on a zero result the method returns null, and callers receive that as
                // is.
                var fi = new SHFILEINFO();
                if (SHGetFileInfo(path, FILE_ATTRIBUTE_NORMAL, out fi, (uint)Marshal.SizeOf(typeof (SHFILEINFO)), SHGFI_DISPLAYNAME) != 0)
                {
                    return fi.szDisplayName;
                }

                return null;
            }

            // Non-fixed drives, such as removable or network drives, also take this branch. For
            // example, D:\Data\Shop gives Shop.
            return new System.IO.DirectoryInfo(path).Name;
        }


        /// <summary>
        /// TileSize needs to be initialized on loading.
        /// </summary>
        private void lvFiles_Resize(object sender, EventArgs e)
        {
            // The tile width follows the list width minus 8 pixels, so tiles stack one per row; a
            // 308-pixel-wide list gives the designer's 300-by-44 tile. The list is then rebuilt at
            // the new size.
            lvFiles.TileSize = new Size(lvFiles.Width-8, lvFiles.TileSize.Height);
            Initialize();
        }


        /// <summary>
        /// TileSize needs to be initialized on loading.
        /// </summary>
        private void lvDirectories_Resize(object sender, EventArgs e)
        {
            // Same sizing as the files list, keeping both tab pages laid out alike.
            lvDirectories.TileSize = new Size(lvDirectories.Width - 8, lvDirectories.TileSize.Height);
            Initialize();
        }


        /// <summary>
        /// Handles opening the file dialog, when selecting a directory.
        /// </summary>
        private void lvDirectories_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // Deselecting an item raises this event too; only a newly selected item goes on to the
            // dialog.
            if (!e.IsSelected) //Catch deseletion events
            {
                return;
            }

            // Selections that happen while the control is hidden open no dialog.
            if (!Visible) // Catch custom events if not visible
            {
                return;
            }

            if (lvDirectories.SelectedItems.Count == 0)
            {
                return;
            }


            // The dialog is disposed in finally on every path, including the early return after a
            // plugin handles the request.
            var lOpenDialogWithDirectory = new OpenFileDialog();

            try
            {
                lOpenDialogWithDirectory.Filter = GuiManager.StringTable.Get("DlgFilter_OpenRegioProjects", RegioApplication.Name);

                if (Directory.Exists(lvDirectories.SelectedItems[0].SubItems[2].Text))
                {
                    lOpenDialogWithDirectory.InitialDirectory = lvDirectories.SelectedItems[0].SubItems[2].Text;
                }
                
                // With CheckFileExists off, the dialog also accepts a name that does not exist,
                // and that name is passed on unchanged.
                lOpenDialogWithDirectory.CheckFileExists = false;
                lOpenDialogWithDirectory.Title = GuiManager.StringTable.Get("DlgCaption_OpenProject");
                if (lOpenDialogWithDirectory.ShowDialog() == DialogResult.OK)
                {
                    GuiComponentAccessor.Instance.CloseApplicationMenu();
                    if (GuiComponentAccessor.Instance.RaiseClickForPlugins("FileRecentProjects", new object[] { lvDirectories.SelectedItems[0].SubItems[2].Text }))
                    {
                        return;
                    }
                    GuiComponentAccessor.Instance.OpenProject(lOpenDialogWithDirectory.FileName);
                }
            }
            finally
            {
                lOpenDialogWithDirectory.Dispose();
            }

        }


        /// <summary>
        /// Opens selected file.
        /// </summary>
        private void lvFiles_MouseClick(object sender, MouseEventArgs e)
        {
            // GetItemAt returns null for a click on empty space between or below tiles, and such
            // clicks are ignored.
            ListViewItem lClickedItem = lvFiles.GetItemAt(e.X, e.Y);
            if (lClickedItem == null)
            {
                return;
            }

            // The menu is closed before plugins are asked; if RaiseClickForPlugins reports the
            // click as handled, the built-in OpenProject is skipped.
            GuiComponentAccessor.Instance.CloseApplicationMenu();
            if (GuiComponentAccessor.Instance.RaiseClickForPlugins("FileRecentProjects", new object[] { lClickedItem.SubItems[2].Text }))
            {
                return;
            }
            // Opens the full file path that Initialize stored in subitem 2.
            GuiComponentAccessor.Instance.OpenProject(lClickedItem.SubItems[2].Text);
        }


        /// <summary>
        /// Opens selected directory with the OpenFileDialog.
        /// </summary>
        private void lvDirectories_MouseClick(object sender, MouseEventArgs e)
        {
            // Only a click on a tile opens the folder dialog; a click on empty space does nothing.
            ListViewItem lClickedItem = lvDirectories.GetItemAt(e.X, e.Y);
            if (lClickedItem == null)
            {
                return;
            }

            var lOpenDialogWithDirectory = new OpenFileDialog();
            try
            {
                lOpenDialogWithDirectory.Filter = GuiManager.StringTable.Get("DlgFilter_OpenRegioProjects", RegioApplication.Name);

                // The stored folder may have been removed since the last rebuild, so
                // InitialDirectory is set only while it still exists; otherwise the dialog starts
                // in its default folder.
                if (Directory.Exists(lClickedItem.SubItems[2].Text))
                {
                    lOpenDialogWithDirectory.InitialDirectory = lClickedItem.SubItems[2].Text;
                }

                lOpenDialogWithDirectory.CheckFileExists = false;
                lOpenDialogWithDirectory.Title = GuiManager.StringTable.Get("DlgCaption_OpenProject");
                if (lOpenDialogWithDirectory.ShowDialog() == DialogResult.OK)
                {
                    GuiComponentAccessor.Instance.CloseApplicationMenu();
                    // Here the plugins receive the file chosen in the dialog, not the folder of
                    // the tile.
                    if (GuiComponentAccessor.Instance.RaiseClickForPlugins("FileRecentProjects", new object[] { lOpenDialogWithDirectory.FileName }))
                    {
                        return;
                    }
                    GuiComponentAccessor.Instance.OpenProject(lOpenDialogWithDirectory.FileName);
                }
            }
            finally
            {
                lOpenDialogWithDirectory.Dispose();
            }
        }


        /// <summary>
        /// Opens selected file, when pressing enter or return (why I have two keys..?).
        /// </summary>
        private void lvFiles_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys.Enter and Keys.Return have the same value, so either test alone already matches
            // the key.
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {
                if (lvFiles.SelectedItems.Count > 0)
                {
                    // MultiSelect is off in the designer, so at most one item is selected and
                    // index 0 is that item.
                    ListViewItem lClickedItem = lvFiles.SelectedItems[0];
                    GuiComponentAccessor.Instance.CloseApplicationMenu();
                    if (GuiComponentAccessor.Instance.RaiseClickForPlugins("FileRecentProjects", new object[] { lClickedItem.SubItems[2].Text }))
                    {
                        return;
                    }
                    GuiComponentAccessor.Instance.OpenProject(lClickedItem.SubItems[2].Text);
                }



            }
        }


        /// <summary>
        /// Opens selected directory with the OpenFileDialog, when pressing enter or return.
        /// </summary>
        private void lvDirectories_KeyDown(object sender, KeyEventArgs e)
        {
            // Repeats the dialog flow of lvDirectories_MouseClick for the selected tile instead of
            // the clicked one.
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {
                if (lvDirectories.SelectedItems.Count > 0)
                {
                    {
                        ListViewItem lClickedItem = lvDirectories.SelectedItems[0];
                        var lOpenDialogWithDirectory = new OpenFileDialog();
                        try
                        {
                            lOpenDialogWithDirectory.Filter = GuiManager.StringTable.Get("DlgFilter_OpenRegioProjects", RegioApplication.Name);

                            if (Directory.Exists(lClickedItem.SubItems[2].Text))
                            {
                                lOpenDialogWithDirectory.InitialDirectory = lClickedItem.SubItems[2].Text;
                            }

                            lOpenDialogWithDirectory.CheckFileExists = false;
                            lOpenDialogWithDirectory.Title = GuiManager.StringTable.Get("DlgCaption_OpenProject");
                            if (lOpenDialogWithDirectory.ShowDialog() == DialogResult.OK)
                            {
                                GuiComponentAccessor.Instance.CloseApplicationMenu();
                                if (GuiComponentAccessor.Instance.RaiseClickForPlugins("FileRecentProjects", new object[] { lOpenDialogWithDirectory.FileName }))
                                {
                                    return;
                                }
                                GuiComponentAccessor.Instance.OpenProject(lOpenDialogWithDirectory.FileName);
                            }
                        }
                        finally
                        {
                            lOpenDialogWithDirectory.Dispose();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Opens the dialog to open new project.
        /// </summary>
        private void btnOpen_Click(object sender, EventArgs e)
        {
            // The menu closes before the general open-project command shows its own dialog.
            GuiComponentAccessor.Instance.CloseApplicationMenu();
            GuiManager.Instance.mcFileOpenProject();
        }


        /// <summary>
        /// Slides in TC view.
        /// </summary>
        private void btnTC_Click(object sender, EventArgs e)
        {
            if (GuiComponentAccessor.Instance.TeamConnectControl != null)
            {
                // The TeamConnect view is brought to the front and panel2 hidden before any login,
                // so the login runs with that view showing.
                GuiComponentAccessor.Instance.TeamConnectControl.Visible = true;
            }
            panel2.Visible = false;

            if (!GuiComponentAccessor.Instance.TeamConnectControl.IsLoggedIn)
            {
                // A declined or failed login switches straight back to the recent view.
                if (!GuiComponentAccessor.Instance.TeamConnectControl.Login())
                {
                    btnRecent_Click(this, EventArgs.Empty);
                    return;
                }
                // After a fresh login the view is initialized once, and the method returns without
                // the retry check below.
                GuiComponentAccessor.Instance.TeamConnectControl.Initialize();
                return;
            }
            if (!GuiComponentAccessor.Instance.TeamConnectControl.Initialize() && !GuiComponentAccessor.Instance.TeamConnectControl.IsLoggedIn)
            {
                // When Initialize fails because the login has lapsed, the handler calls itself
                // once more, which asks for a new login.
                btnTC_Click(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Slides in recent view.
        /// </summary>
        private void btnRecent_Click(object sender, EventArgs e)
        {
            // Reverses btnTC_Click by hiding the TeamConnect control, if one exists, and showing
            // panel2; the two TeamConnect-related handlers above also call it.
            if (GuiComponentAccessor.Instance.TeamConnectControl != null)
            {
                GuiComponentAccessor.Instance.TeamConnectControl.Visible = false;
            }
            panel2.Visible = true;
        }


        /// <summary>
        /// Refresh control on rescale.
        /// </summary>
        private void RecentsControl_Resize(object sender, EventArgs e)
        {
            // Every resize of the whole control triggers a full rebuild of both lists.
            Initialize();
        }


        /// <summary>
        /// Shows the file list.
        /// </summary>
        private void lbFiles_Click(object sender, EventArgs e)
        {
            // The two labels act as tabs: exactly one list is visible, the active label is
            // underlined with a default cursor, and the inactive one gets a hand cursor to show it
            // can be clicked.
            if (!lvFiles.Visible)
            {
                lvFiles.Visible = true;
                lvDirectories.Visible = false;
                lbFiles.Font = new Font(lbFiles.Font, FontStyle.Underline);
                lbDirectories.Font = new Font(lbDirectories.Font, FontStyle.Regular);
                lbFiles.Cursor = Cursors.Default;
                lbDirectories.Cursor = Cursors.Hand;
            }
        }


        /// <summary>
        /// Shows the directory list.
        /// </summary>
        private void lbDirectories_Click(object sender, EventArgs e)
        {
            // Runs only while the files list is showing, so clicking the label of the page already
            // shown changes nothing.
            if (lvFiles.Visible)
            {
                lvFiles.Visible = false;
                lvDirectories.Visible = true;
                lbFiles.Font = new Font(lbFiles.Font, FontStyle.Regular);
                lbDirectories.Font = new Font(lbDirectories.Font, FontStyle.Underline);
                lbDirectories.Cursor = Cursors.Default;
                lbFiles.Cursor = Cursors.Hand;
            }
        }
        #endregion
    }
}
