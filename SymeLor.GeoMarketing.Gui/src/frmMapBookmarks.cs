/*
 * Lets the user edit a list of map bookmarks in a dialog. Init copies the given bookmarks and the
 * current view into the form, the Add, Rename and Delete handlers change that private list, and
 * GetBookmarks returns a copy of it. After each change the list box is rebuilt from the list, so
 * its indices always match the list's, and the handlers use the selected index directly on the
 * list. Init must run before the dialog is shown, because it sets the view that a new bookmark
 * stores.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Manages the project's map bookmarks: adds one for the current view, renames and deletes.
    /// The edited list is handed back with GetBookmarks.
    /// </summary>
    internal class frmMapBookmarks : DefaultModalFormBase
    {
        /// <summary>
        /// Working list. Init replaces it with a new collection, so edits here never alter the
        /// collection the caller passed in.
        /// </summary>
        private Collection<MapBookmark> _Bookmarks = new Collection<MapBookmark>();
        /// <summary>
        /// View set by Init. Each bookmark added through Add stores it, while a renamed bookmark
        /// keeps its own point and scale.
        /// </summary>
        private Point _CentralPoint;
        private float _Scale;
        private ListBox lbBookmarks;
        private Button btnAdd;
        private Button btnRename;
        private Button btnDelete;
        private Button btnOK;
        private Button btnCancel;

        public frmMapBookmarks()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lists the bookmarks; the view given is the one a new bookmark stores.
        /// </summary>
        public void Init(Collection<MapBookmark> bookmarks, Point centralPoint, float scale)
        {
            _CentralPoint = centralPoint;
            _Scale = scale;
            _Bookmarks = new Collection<MapBookmark>();
            if (bookmarks != null)
            {
                foreach (MapBookmark bookmark in bookmarks)
                    _Bookmarks.Add(bookmark);
            }
            // Selects the first entry if there is one. With an empty list nothing is selected, and
            // Rename and Delete stay disabled.
            FillList(0);
        }

        public Collection<MapBookmark> GetBookmarks()
        {
            // Returns a fresh list, so later edits in this form do not show up in the result.
            return new Collection<MapBookmark>(new System.Collections.Generic.List<MapBookmark>(_Bookmarks));
        }

        private void FillList(int selectedIndex)
        {
            lbBookmarks.Items.Clear();
            foreach (MapBookmark bookmark in _Bookmarks)
                lbBookmarks.Items.Add(bookmark.Name);
            // Clear drops the selection, so an out-of-range index leaves nothing selected. An
            // example is -1 after the last bookmark is deleted.
            if (selectedIndex >= 0 && selectedIndex < lbBookmarks.Items.Count)
                lbBookmarks.SelectedIndex = selectedIndex;
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            btnRename.Enabled = lbBookmarks.SelectedIndex >= 0;
            btnDelete.Enabled = lbBookmarks.SelectedIndex >= 0;
        }

        private void Handle_lbBookmarks_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        private void Handle_btnAdd_Click(object sender, EventArgs e)
        {
            using (frmGetBookmarkName dlg = new frmGetBookmarkName(GuiTools.CreateNameForNewMapBookmark(_Bookmarks)))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    // The typed name goes through GetUniqueBookmarkName against the current list,
                    // so it may come back changed. The new bookmark is added at the end and then
                    // selected.
                    _Bookmarks.Add(new MapBookmark(GuiManager.Instance.GetUniqueBookmarkName(dlg.BookmarkName, _Bookmarks), _CentralPoint, _Scale));
                    FillList(_Bookmarks.Count - 1);
                }
            }
        }

        private void Handle_btnRename_Click(object sender, EventArgs e)
        {
            int index = lbBookmarks.SelectedIndex;
            if (index < 0)
                return;
            MapBookmark old = _Bookmarks[index];
            using (frmGetBookmarkName dlg = new frmGetBookmarkName(old.Name))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    // A bookmark cannot be changed, so the renamed one replaces it.
                    _Bookmarks.RemoveAt(index);
                    // The old entry is removed before the name is made unique. This keeps the
                    // bookmark's own old name from counting as a clash, so the name is only
                    // checked against the other bookmarks.
                    _Bookmarks.Insert(index, new MapBookmark(GuiManager.Instance.GetUniqueBookmarkName(dlg.BookmarkName, _Bookmarks), old.CentralPoint, old.Scale));
                    FillList(index);
                }
            }
        }

        private void Handle_btnDelete_Click(object sender, EventArgs e)
        {
            int index = lbBookmarks.SelectedIndex;
            if (index < 0)
                return;
            _Bookmarks.RemoveAt(index);
            // Keeps the selection at the same position, or moves it to the new last entry.
            // Deleting index 2 of 3 selects index 1. Deleting the only bookmark gives Min(0, -1) =
            // -1, so nothing is selected.
            FillList(Math.Min(index, _Bookmarks.Count - 1));
        }

        private void InitializeComponent()
        {
            this.lbBookmarks = new ListBox();
            this.btnAdd = new Button();
            this.btnRename = new Button();
            this.btnDelete = new Button();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lbBookmarks.Location = new System.Drawing.Point(12, 12);
            this.lbBookmarks.Size = new System.Drawing.Size(220, 160);
            this.lbBookmarks.Name = "lbBookmarks";
            this.lbBookmarks.SelectedIndexChanged += new EventHandler(Handle_lbBookmarks_SelectedIndexChanged);
            this.btnAdd.Location = new System.Drawing.Point(240, 12);
            this.btnAdd.Size = new System.Drawing.Size(85, 23);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Text = "Add";
            this.btnAdd.Click += new EventHandler(Handle_btnAdd_Click);
            this.btnRename.Location = new System.Drawing.Point(240, 41);
            this.btnRename.Size = new System.Drawing.Size(85, 23);
            this.btnRename.Name = "btnRename";
            this.btnRename.Text = "Rename";
            this.btnRename.Click += new EventHandler(Handle_btnRename_Click);
            this.btnDelete.Location = new System.Drawing.Point(240, 70);
            this.btnDelete.Size = new System.Drawing.Size(85, 23);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new EventHandler(Handle_btnDelete_Click);
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(169, 182);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(250, 182);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(337, 217);
            this.Controls.Add(this.lbBookmarks);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnRename);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "frmMapBookmarks";
            this.Text = "Map Bookmarks";
            this.ResumeLayout(false);
        }
    }
}
