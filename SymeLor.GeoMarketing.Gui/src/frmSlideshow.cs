/*
 * Lets the user build and play slideshows, each an ordered list of layout keys. Three trees work
 * together: the layouts tree lists every project layout, and the slideshows tree holds one node
 * per entry of the Slideshows list at the same index. The slides tree shows the selected show's
 * layouts, and _CurrentShow matches it index for index. Selecting a show reloads _CurrentShow and
 * the slides tree from its keys, and each add, remove or move changes both together, then copies
 * _CurrentShow back into the selected description. Start hands _CurrentShow to a full-screen
 * player form, and checkControlEnabled runs after each change so the buttons match the selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Infragistics.Win.UltraWinTree;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    internal partial class frmSlideshow : SymeLor.GeoMarketing.Shared.DefaultModalFormBase
    {
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnStart;
        private Infragistics.Win.UltraWinTree.UltraTree utLayouts;
        private System.Windows.Forms.Label label1;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Button btnLayoutDown;
        private System.Windows.Forms.Button btnLayoutUp;
        private System.Windows.Forms.Button btnLayoutAdd;
        private System.Windows.Forms.Button btnLayoutRemove;
        private System.Windows.Forms.Button btnCopySlideshow;
        private System.Windows.Forms.Button btnNewSlideshow;
        private System.Windows.Forms.Button btnDeleteSlideshow;
        private Infragistics.Win.UltraWinTree.UltraTree utSlideshows;
        /// <summary>
        /// Passed on to the player form that Start opens; layouts themselves are read through the
        /// static GuiManager.RegioApplication.
        /// </summary>
        private GuiManager _GuiManager;
        private Infragistics.Win.UltraWinTree.UltraTree utSlides;
        /// <summary>
        /// Next key for a slideshows-tree node, shared by initSlideshows, New and Copy.
        /// </summary>
        private int _SlideShowKey = 0;
        /// <summary>
        /// Next key for a slides-tree node. It is reset to 0 when a show is loaded and raised by
        /// each add, so keys stay distinct within the loaded show; removals and moves leave it
        /// unchanged.
        /// </summary>
        private int _SlideKey = 0;

        /// <summary>
        /// Assigning a list fills the slideshows tree from it and updates the controls. The form
        /// edits this same list in place, so the caller sees every change.
        /// </summary>
        public ArrayList Slideshows
        {
            get { return _Slideshows; }

            set
            {
                _Slideshows = value;
                initSlideshows();
                checkControlEnabled();
            }
        }

        /// <summary>
        /// Shared with the caller once assigned. Index i here is node i of the slideshows tree, and
        /// every handler relies on that match to find a show from its node.
        /// </summary>
        private ArrayList _Slideshows = new ArrayList();

        /// <summary>
        /// Layout keys of the selected show in play order; entry i belongs to node i of the slides
        /// tree. Edits change this working copy first and then copy it into the selected
        /// description's LayoutKeys.
        /// </summary>
        private ArrayList _CurrentShow = new ArrayList();

        /// <summary>
        /// form creator
        /// </summary>
        /// <param name="guiManager">GuiManager</param>
        public frmSlideshow(GuiManager guiManager)
        {
            //
            // Required for Windows Form Designer support
            //            
            InitializeComponent();

            this.HelpTopic = "vollbild.htm";
            _GuiManager = guiManager;

            // At this point the list is still the empty initial one, so only the layouts tree gets
            // filled; the slideshows appear when the Slideshows property is set.
            initSlideshows();
            // With no show or slide selected yet, this disables Start, Up, Down, Add, Remove and
            // both layout trees.
            checkControlEnabled();
        }

        /// <summary>
        /// Derives every enabled state from the current selections and _CurrentShow and keeps no
        /// state of its own, so it can be called after any change.
        /// </summary>
        private void checkControlEnabled()
        {
            // Start needs at least one slide. Up/Down need a selected slide. The layouts tree,
            // Add, Remove and the slides tree need a selected slideshow.
            if (_CurrentShow.Count > 0)
            {
                btnStart.Enabled = true;
            }
            else
            {
                btnStart.Enabled = false;
            }


            if (utSlides.SelectedNodes.Count > 0)
            {
                // Only the first selected slide is looked at; with the extended selection this
                // tree allows, others may be selected too.
                if (utSlides.SelectedNodes[0].Index > -1)
                {
                    btnLayoutUp.Enabled = true;
                    btnLayoutDown.Enabled = true;
                }
                else
                {
                    btnLayoutUp.Enabled = false;
                    btnLayoutDown.Enabled = false;
                }
            }
            else 
            {
                btnLayoutUp.Enabled = false;
                btnLayoutDown.Enabled = false;
            }

            // New, Copy and Delete are never changed here, so they stay enabled; Copy and Delete
            // check the selection themselves.
            if (utSlideshows.SelectedNodes.Count > 0)
            {
                if (utSlideshows.SelectedNodes[0].Index > -1)
                {
                    utLayouts.Enabled = true;
                    btnLayoutAdd.Enabled = true;
                    btnLayoutRemove.Enabled = true;
                    utSlides.Enabled = true;
                }
                else
                {
                    utLayouts.Enabled = false;
                    btnLayoutAdd.Enabled = false;
                    btnLayoutRemove.Enabled = false;
                    utSlides.Enabled = false;
                }
            }
            else
            {
                utLayouts.Enabled = false;
                btnLayoutAdd.Enabled = false;
                btnLayoutRemove.Enabled = false;
                utSlides.Enabled = false;
            }

        }

        /// <summary>
        /// Fills the layouts tree with every project layout, sorted by LayoutComparer, and appends
        /// one node for each slideshow. The slideshows tree is not cleared first.
        /// </summary>
        private void initSlideshows()
        {
            // Only the layouts tree is cleared, so its nodes are rebuilt from the project on each
            // call.
            utLayouts.Nodes.Clear();

            List<Layout> allLayouts = new List<Layout>();
            foreach (Layout ut in GuiManager.RegioApplication.Project.Layouts)
            {
                allLayouts.Add(ut);
            }

            // Sorting works on a new list, so the project's own layout order is left as it is.
            allLayouts.Sort(new LayoutComparer());

            for (int i = 0; i < allLayouts.Count; i++)
            {
                // The layout key becomes the node key, which is what Add and the layouts
                // double-click copy into _CurrentShow; the name is only display text.
                utLayouts.Nodes.Add(allLayouts[i].Key, allLayouts[i].Name);
            }

            // get slideshows
            foreach (SlideshowDescription sd in _Slideshows)
            {
                // Nodes are added in list order, which sets up the index match between this tree
                // and _Slideshows.
                utSlideshows.Nodes.Add(_SlideShowKey.ToString(), sd.Name);
                _SlideShowKey++;
            }
        }

        /// <summary>
        /// The designer-created components, such as the image list and tooltip, are disposed only
        /// on an explicit dispose, not on the finalizer path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSlideshow));
            Infragistics.Win.UltraWinTree.Override _Override1 = new Infragistics.Win.UltraWinTree.Override();
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTree.Override _Override2 = new Infragistics.Win.UltraWinTree.Override();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTree.Override _Override3 = new Infragistics.Win.UltraWinTree.Override();
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnStart = new System.Windows.Forms.Button();
            this.utSlides = new Infragistics.Win.UltraWinTree.UltraTree();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.label2 = new System.Windows.Forms.Label();
            this.utLayouts = new Infragistics.Win.UltraWinTree.UltraTree();
            this.label1 = new System.Windows.Forms.Label();
            this.utSlideshows = new Infragistics.Win.UltraWinTree.UltraTree();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.btnDeleteSlideshow = new System.Windows.Forms.Button();
            this.btnNewSlideshow = new System.Windows.Forms.Button();
            this.btnCopySlideshow = new System.Windows.Forms.Button();
            this.btnLayoutDown = new System.Windows.Forms.Button();
            this.btnLayoutUp = new System.Windows.Forms.Button();
            this.btnLayoutAdd = new System.Windows.Forms.Button();
            this.btnLayoutRemove = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.utSlides)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.utLayouts)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.utSlideshows)).BeginInit();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Name = "btnClose";
            // 
            // btnStart
            // 
            resources.ApplyResources(this.btnStart, "btnStart");
            this.btnStart.Name = "btnStart";
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // utSlides
            // 
            this.utSlides.AllowDrop = true;
            this.utSlides.FullRowSelect = true;
            this.utSlides.HideSelection = false;
            this.utSlides.ImageList = this.imageList1;
            resources.ApplyResources(this.utSlides, "utSlides");
            this.utSlides.Name = "utSlides";
            appearance1.Image = 1;
            _Override1.NodeAppearance = appearance1;
            _Override1.SelectionType = Infragistics.Win.UltraWinTree.SelectType.Extended;
            this.utSlides.Override = _Override1;
            this.utSlides.AfterSelect += new Infragistics.Win.UltraWinTree.AfterNodeSelectEventHandler(this.utSlides_AfterSelect);
            this.utSlides.DoubleClick += new System.EventHandler(this.utnSlides_DoubleClick);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "");
            this.imageList1.Images.SetKeyName(1, "");
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // utLayouts
            // 
            this.utLayouts.AllowDrop = true;
            this.utLayouts.FullRowSelect = true;
            this.utLayouts.HideSelection = false;
            this.utLayouts.ImageList = this.imageList1;
            resources.ApplyResources(this.utLayouts, "utLayouts");
            this.utLayouts.Name = "utLayouts";
            appearance2.Image = 1;
            _Override2.NodeAppearance = appearance2;
            _Override2.SelectionType = Infragistics.Win.UltraWinTree.SelectType.Extended;
            this.utLayouts.Override = _Override2;
            this.utLayouts.DoubleClick += new System.EventHandler(this.utnLayouts_DoubleClick);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // utSlideshows
            // 
            this.utSlideshows.AllowDrop = true;
            appearance3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.utSlideshows.Appearance = appearance3;
            this.utSlideshows.FullRowSelect = true;
            this.utSlideshows.HideSelection = false;
            this.utSlideshows.ImageList = this.imageList1;
            resources.ApplyResources(this.utSlideshows, "utSlideshows");
            this.utSlideshows.Name = "utSlideshows";
            this.utSlideshows.NodeConnectorStyle = Infragistics.Win.UltraWinTree.NodeConnectorStyle.None;
            _Override3.AllowCopy = Infragistics.Win.DefaultableBoolean.False;
            _Override3.AllowCut = Infragistics.Win.DefaultableBoolean.False;
            _Override3.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
            _Override3.AllowPaste = Infragistics.Win.DefaultableBoolean.False;
            _Override3.LabelEdit = Infragistics.Win.DefaultableBoolean.True;
            appearance4.Image = 0;
            _Override3.NodeAppearance = appearance4;
            _Override3.SelectionType = Infragistics.Win.UltraWinTree.SelectType.Single;
            this.utSlideshows.Override = _Override3;
            this.utSlideshows.ShowLines = false;
            this.utSlideshows.ShowRootLines = false;
            this.utSlideshows.AfterLabelEdit += new Infragistics.Win.UltraWinTree.AfterNodeChangedEventHandler(this.utSlideshows_AfterLabelEdit);
            this.utSlideshows.AfterSelect += new Infragistics.Win.UltraWinTree.AfterNodeSelectEventHandler(this.utSlideshows_AfterSelect);
            this.utSlideshows.DoubleClick += new System.EventHandler(this.utSlideshows_DoubleClick);
            // 
            // btnDeleteSlideshow
            // 
            this.btnDeleteSlideshow.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.btnDeleteSlideshow, "btnDeleteSlideshow");
            this.btnDeleteSlideshow.ForeColor = System.Drawing.SystemColors.Control;
            this.btnDeleteSlideshow.Image = IconResources.delete_16;
            this.btnDeleteSlideshow.Name = "btnDeleteSlideshow";
            this.toolTip1.SetToolTip(this.btnDeleteSlideshow, resources.GetString("btnDeleteSlideshow.ToolTip"));
            this.btnDeleteSlideshow.Click += new System.EventHandler(this.btnDeleteSlideshow_Click);
            // 
            // btnNewSlideshow
            // 
            this.btnNewSlideshow.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.btnNewSlideshow, "btnNewSlideshow");
            this.btnNewSlideshow.ForeColor = System.Drawing.SystemColors.Control;
            this.btnNewSlideshow.Image = IconResources.add_16;
            this.btnNewSlideshow.Name = "btnNewSlideshow";
            this.toolTip1.SetToolTip(this.btnNewSlideshow, resources.GetString("btnNewSlideshow.ToolTip"));
            this.btnNewSlideshow.Click += new System.EventHandler(this.btnNewSlideshow_Click);
            // 
            // btnCopySlideshow
            // 
            this.btnCopySlideshow.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.btnCopySlideshow, "btnCopySlideshow");
            this.btnCopySlideshow.ForeColor = System.Drawing.SystemColors.Control;
            this.btnCopySlideshow.Image = IconResources.documents_empty_16;
            this.btnCopySlideshow.Name = "btnCopySlideshow";
            this.toolTip1.SetToolTip(this.btnCopySlideshow, resources.GetString("btnCopySlideshow.ToolTip"));
            this.btnCopySlideshow.Click += new System.EventHandler(this.btnCopySlideshow_Click);
            // 
            // btnLayoutDown
            // 
            this.btnLayoutDown.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.btnLayoutDown, "btnLayoutDown");
            this.btnLayoutDown.ForeColor = System.Drawing.SystemColors.Control;
            this.btnLayoutDown.Image = IconResources.arrow_down_16;
            this.btnLayoutDown.Name = "btnLayoutDown";
            this.toolTip1.SetToolTip(this.btnLayoutDown, resources.GetString("btnLayoutDown.ToolTip"));
            this.btnLayoutDown.Click += new System.EventHandler(this.btnLayoutDown_Click);
            // 
            // btnLayoutUp
            // 
            this.btnLayoutUp.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.btnLayoutUp, "btnLayoutUp");
            this.btnLayoutUp.ForeColor = System.Drawing.SystemColors.Control;
            this.btnLayoutUp.Image = IconResources.arrow_up_16;
            this.btnLayoutUp.Name = "btnLayoutUp";
            this.toolTip1.SetToolTip(this.btnLayoutUp, resources.GetString("btnLayoutUp.ToolTip"));
            this.btnLayoutUp.Click += new System.EventHandler(this.btnLayoutUp_Click);
            // 
            // btnLayoutAdd
            // 
            this.btnLayoutAdd.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.btnLayoutAdd, "btnLayoutAdd");
            this.btnLayoutAdd.ForeColor = System.Drawing.SystemColors.Control;
            this.btnLayoutAdd.Image = IconResources.arrow_right_16;
            this.btnLayoutAdd.Name = "btnLayoutAdd";
            this.toolTip1.SetToolTip(this.btnLayoutAdd, resources.GetString("btnLayoutAdd.ToolTip"));
            this.btnLayoutAdd.Click += new System.EventHandler(this.btnLayoutAdd_Click);
            // 
            // btnLayoutRemove
            // 
            this.btnLayoutRemove.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.btnLayoutRemove, "btnLayoutRemove");
            this.btnLayoutRemove.ForeColor = System.Drawing.SystemColors.Control;
            this.btnLayoutRemove.Image = IconResources.arrow_left_16;
            this.btnLayoutRemove.Name = "btnLayoutRemove";
            this.toolTip1.SetToolTip(this.btnLayoutRemove, resources.GetString("btnLayoutRemove.ToolTip"));
            this.btnLayoutRemove.Click += new System.EventHandler(this.btnLayoutRemove_Click);
            // 
            // frmSlideshow
            // 
            this.AcceptButton = this.btnStart;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnClose;
            this.Controls.Add(this.btnDeleteSlideshow);
            this.Controls.Add(this.btnNewSlideshow);
            this.Controls.Add(this.btnCopySlideshow);
            this.Controls.Add(this.utSlideshows);
            this.Controls.Add(this.btnLayoutAdd);
            this.Controls.Add(this.btnLayoutRemove);
            this.Controls.Add(this.utLayouts);
            this.Controls.Add(this.btnLayoutDown);
            this.Controls.Add(this.btnLayoutUp);
            this.Controls.Add(this.utSlides);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "frmSlideshow";
            this.Shown += new System.EventHandler(this.frmSlideshow_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.utSlides)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.utLayouts)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.utSlideshows)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region event handlers

        /// <summary>
        /// Reached from the Start button, from the Enter key as AcceptButton, and from a
        /// double-click on a show; sender and args are never read, so callers pass null.
        /// </summary>
        private void btnStart_Click(object sender, System.EventArgs e)
        {
            try
            {

                // collect layout keys
                string[] keys = (string[])_CurrentShow.ToArray(typeof(string));

                // An empty show opens no player, even when started by double-click or Enter, which
                // go around the disabled button.
                if (keys.Length == 0)
                    return;

                // The show plays keys in _CurrentShow order. The form is non-modal and owned by
                // this dialog, so it stays above it.
                frmSilverScreen fss = new frmSilverScreen(_GuiManager, keys);

                fss.Owner = this;

                fss.WindowState = FormWindowState.Maximized;

                fss.Show();
                // Mono leaves maximizing to the window manager (none under Xvfb), so the
                // borderless player takes its screen's bounds itself, as full screen does; after
                // Show, which scales the form's designed size.
                fss.Bounds = Screen.FromControl(fss).Bounds;
                // Nor does Mono's Show give the player the focus, which stays on this dialog; the player
                // takes it, so that its keys (KeyPreview) reach it.
                fss.Focus();

                // StartShow runs after Show, once the player window exists.
                fss.StartShow();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Adds a show with no layouts, selects its node and opens its name for editing; the typed
        /// name is stored by utSlideshows_AfterLabelEdit.
        /// </summary>
        private void btnNewSlideshow_Click(object sender, System.EventArgs e)
        {
            try
            {
                // create new
                SlideshowDescription d = new SlideshowDescription();

                int count = 1;
                string baseName = GuiManager.StringTable.Get("NewSlideshow");
                string name = baseName;
                // The name is made unique by adding a counter: "X", then "X (1)", "X (2)" and so
                // on until no slideshow has that name.
                while (SlideshowExists(name))
                {
                    // Example: with "N" and "N (1)" present, the loop tries "N (1)", then "N (2)",
                    // which is free, and leaves count at 3.
                    name = baseName + " (" + count + ")";
                    count++;
                }

                d.Name = name;
                // A new show starts with an empty key array, so the lookups in the select handler
                // never iterate a null array.
                d.LayoutKeys = new string[0];
                // The entry goes to the end of the list and the node to the end of the tree, so
                // both share the last index.
                _Slideshows.Add(d);

                // add to tree
                UltraTreeNode ut = utSlideshows.Nodes.Add(this._SlideShowKey.ToString(), d.Name);
                ut.Selected = true;

                // begin editing
                ut.BeginEdit();

                // Node keys come from a counter that only grows and is never reused, so a key
                // stays unique after deletions. Keys are never used for lookup, only indices are.
                this._SlideShowKey++;

                checkControlEnabled();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Appends a renamed duplicate of the selected show and makes it the selected one.
        /// </summary>
        private void btnCopySlideshow_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Without a selected show there is nothing to copy, so the handler leaves before
                // indexing the list.
                if (utSlideshows.SelectedNodes.Count == 0 || utSlideshows.SelectedNodes[0].Index == -1)
                    return;

                // The copy gets the layouts of the selected show and a name made unique like a new
                // show's name.
                SlideshowDescription source = (SlideshowDescription)_Slideshows[utSlideshows.SelectedNodes[0].Index];
                string baseName = GuiManager.StringTable.Get("SlideshowCopyOf", source.Name);
                string name = baseName;
                int count = 1;
                while (SlideshowExists(name))
                {
                    name = baseName + " (" + count + ")";
                    count++;
                }
                // A null key array in the source becomes an empty one, which the select handler
                // can iterate.
                SlideshowDescription d = new SlideshowDescription(name, source.LayoutKeys ?? new string[0]);
                _Slideshows.Add(d);

                UltraTreeNode ut = utSlideshows.Nodes.Add(this._SlideShowKey.ToString(), d.Name);
                ut.Selected = true;
                this._SlideShowKey++;

                checkControlEnabled();
                // Called directly so that the slides tree and _CurrentShow hold the copy's layouts
                // in place of the source's.
                this.utSlideshows_AfterSelect(this, null);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Whether a slideshow of the list already has this name.
        /// </summary>
        private bool SlideshowExists(string name)
        {
            // The comparison is exact, case-sensitive string equality, so "Show" and "show" count
            // as different names.
            foreach (SlideshowDescription d in _Slideshows)
            {
                if (d.Name == name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Stores the edited text as the name of the list entry at the node's index. No uniqueness
        /// check runs here, so a rename can give two shows the same name.
        /// </summary>
        private void utSlideshows_AfterLabelEdit(object sender, NodeEventArgs e)
        {
            try
            {
                // save to ArrayList
                SlideshowDescription d = (SlideshowDescription)_Slideshows[e.TreeNode.Index];
                d.Name = e.TreeNode.Text;
                // If SlideshowDescription is a value type, the cast above yields a copy, and only
                // this assignment stores the new name.
                _Slideshows[e.TreeNode.Index] = d;

                checkControlEnabled();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Removes the selected show from the list and from the tree at the same index, then
        /// selects the last remaining show.
        /// </summary>
        private void btnDeleteSlideshow_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (utSlideshows.SelectedNodes.Count > 0)
                {
                    // The selected node's index is read again for the tree removal; only the list
                    // has changed by then, so both removals use the same index.
                    if (utSlideshows.SelectedNodes[0].Index == -1)
                        return;

                    // delete from ArrayList
                    _Slideshows.RemoveAt(utSlideshows.SelectedNodes[0].Index);

                    // delete from tree
                    utSlideshows.Nodes.RemoveAt(utSlideshows.SelectedNodes[0].Index);

                    // select last
                    if (utSlideshows.Nodes.Count > 0)
                    {
                        // Example: deleting node 0 of three leaves two nodes and selects node 1,
                        // the last one, not the one that moved into the deleted place.
                        utSlideshows.Nodes[utSlideshows.Nodes.Count - 1].Selected = true;
                    }

                    // Clearing the slides here means nothing is left showing when the tree is
                    // empty and no show gets selected.
                    utSlides.Nodes.Clear();
                    _CurrentShow.Clear();
                }

                checkControlEnabled();

                // The handler is called with null event args, which it never reads. It reloads the
                // slides of whichever show is now selected, or only refreshes the buttons if none
                // is.
                this.utSlideshows_AfterSelect(this, null);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Loads the selected show into _CurrentShow and the slides tree, dropping keys of layouts
        /// no longer in the project. Copy and Delete also call it directly.
        /// </summary>
        private void utSlideshows_AfterSelect(object sender, Infragistics.Win.UltraWinTree.SelectEventArgs e)
        {
            try
            {
                if (utSlideshows.SelectedNodes.Count > 0)
                {                    

                    if (utSlideshows.SelectedNodes[0].Index == -1)
                        return;

                    utSlides.Nodes.Clear();
                    // Slide node keys restart at 0 each time a show is loaded, because the slides
                    // tree was just cleared.
                    _SlideKey = 0;
                    _CurrentShow.Clear();

                    // get the layouts of the selected slideshow
                    SlideshowDescription sd = (SlideshowDescription)_Slideshows[utSlideshows.SelectedNodes[0].Index];                    

                    Project p = GuiManager.RegioApplication.Project;

                    // Keys of layouts that are no longer in the project are skipped here. The
                    // write-back below then removes them from the slideshow for good.
                    foreach(string key in sd.LayoutKeys)
                    {
                        // only load layouts that exist
                        if (p.Layouts.Exist(key))
                        {
                            // Example: keys a, x, b with x gone from the project give _CurrentShow
                            // a, b and slide nodes with keys "0" and "1".
                            _CurrentShow.Add(key);
                            utSlides.Nodes.Add(_SlideKey.ToString(), p.Layouts[key].Name);
                            _SlideKey++;
                        }
                    }

                    // make sure sd contains existing layouts
                    sd.LayoutKeys = (string[])_CurrentShow.ToArray(typeof(string));
                    // The description is written back into the list by index after its keys
                    // change. Every other edit in this form follows the same rule.
                    _Slideshows[utSlideshows.SelectedNodes[0].Index] = sd;
                }

                // Runs even with no selection, so after the last show is deleted the buttons still
                // match the empty trees.
                checkControlEnabled();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Adds layouts to the loaded show: all selected layouts when the clicked node is one of
        /// them, otherwise only the clicked layout, whatever else is selected.
        /// </summary>
        private void utnLayouts_DoubleClick(object sender, System.EventArgs e)
        {
            try
            {
                System.Drawing.Point point = System.Windows.Forms.Control.MousePosition;
                point = utLayouts.PointToClient(point);
                // The node under the mouse is found again here, because DoubleClick gives no node.
                // A double-click on empty space does nothing.
                Infragistics.Win.UltraWinTree.UltraTreeNode n = utLayouts.GetNodeFromPoint(point);

                if (n != null)
                {
                    // Add selected nodes

                    if (n.Selected == true)
                    {
                        List<int> indexList = new List<int>();

                        for (int i = 0; i < utLayouts.SelectedNodes.Count; i++)
                        {
                            indexList.Add(utLayouts.SelectedNodes[i].Index);
                        }

                        // Sorting makes the layouts join in the order of the layouts tree, not in
                        // the order they were selected.
                        indexList.Sort();

                        for (int i = 0; i < indexList.Count; i++)
                        {
                            _CurrentShow.Add(utLayouts.Nodes[indexList[i]].Key);
                            utSlides.Nodes.Add(_SlideKey.ToString(), utLayouts.Nodes[indexList[i]].Text);

                            _SlideKey++;
                        }
                    }
                    else
                    {
                        // Add node at cursor

                        _CurrentShow.Add(n.Key);
                        utSlides.Nodes.Add(_SlideKey.ToString(), n.Text);

                        _SlideKey++;
                    }

                    // Unlike Add, this path does not check that a slideshow is selected before
                    // indexing.
                    SlideshowDescription sd = (SlideshowDescription)_Slideshows[utSlideshows.SelectedNodes[0].Index];
                    // As in Add, the whole of _CurrentShow replaces the show's keys, so earlier
                    // slides stay in front and the new ones follow.
                    sd.LayoutKeys = (string[])_CurrentShow.ToArray(typeof(string));
                    _Slideshows[utSlideshows.SelectedNodes[0].Index] = sd;

                    checkControlEnabled();
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Appends every selected layout to the end of the loaded show. Nothing checks for
        /// duplicates, so the same layout can appear more than once.
        /// </summary>
        private void btnLayoutAdd_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (utLayouts.SelectedNodes.Count > 0 && utSlideshows.SelectedNodes.Count > 0)
                {
                    // Index -1 counts as no real selection, and the handler leaves without
                    // changing anything.
                    if (utLayouts.SelectedNodes[0].Index == -1 || utSlideshows.SelectedNodes[0].Index == -1)
                    {
                        return;
                    }

                    // Get index numbers for selected nodes

                    List<int> indexList = new List<int>();

                    for (int i = 0; i < utLayouts.SelectedNodes.Count; i++)
                    {
                        indexList.Add(utLayouts.SelectedNodes[i].Index);
                    }

                    // Sorting makes layouts picked out of order join the show in the order of the
                    // layouts tree. Picking nodes 4 and then 1 appends 1, then 4.
                    indexList.Sort();

                    // Add the selected Layouts to the Slideshow

                    for (int i = 0; i < indexList.Count; i++)
                    {
                        _CurrentShow.Add(utLayouts.Nodes[indexList[i]].Key);
                        utSlides.Nodes.Add(_SlideKey.ToString(), utLayouts.Nodes[indexList[i]].Text);

                        _SlideKey++;
                    }

                    SlideshowDescription sd = (SlideshowDescription)_Slideshows[utSlideshows.SelectedNodes[0].Index];
                    sd.LayoutKeys = (string[])_CurrentShow.ToArray(typeof(string));
                    _Slideshows[utSlideshows.SelectedNodes[0].Index] = sd;
                }

                checkControlEnabled();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Removes slides: every selected slide when the clicked one is among them, otherwise only
        /// the clicked slide.
        /// </summary>
        private void utnSlides_DoubleClick(object sender, System.EventArgs e)
        {
            try
            {
                System.Drawing.Point point = System.Windows.Forms.Control.MousePosition;
                point = utSlides.PointToClient(point);
                Infragistics.Win.UltraWinTree.UltraTreeNode n = utSlides.GetNodeFromPoint(point);

                if (n != null)
                {
                    // Remove the node(s)

                    if (n.Selected == true)
                    {
                        List<int> indexList = new List<int>();

                        for (int i = 0; i < utSlides.SelectedNodes.Count; i++)
                        {
                            // Selected nodes with index -1 are left out so that RemoveAt never
                            // gets a negative index.
                            if (utSlides.SelectedNodes[i].Index > -1)
                            {
                                indexList.Add(utSlides.SelectedNodes[i].Index);
                            }
                            
                        }

                        indexList.Sort();

                        // Removal runs from the highest index down. Example: with slides 1 and 3
                        // selected, removing 3 first leaves slide 1 where it was, while removing 1
                        // first would shift old slide 3 to index 2.
                        for (int i = indexList.Count - 1; i >= 0; i--)
                        {
                            _CurrentShow.RemoveAt(indexList[i]);
                            utSlides.Nodes.RemoveAt(indexList[i]);
                        }

                        SlideshowDescription selSd = (SlideshowDescription)_Slideshows[utSlideshows.SelectedNodes[0].Index];
                        selSd.LayoutKeys = (string[])_CurrentShow.ToArray(typeof(string));
                        _Slideshows[utSlideshows.SelectedNodes[0].Index] = selSd;

                        utSlides.SelectedNodes.Clear();
                    }
                    else
                    {
                        // The clicked node's index serves both lists, so _CurrentShow is changed
                        // first, while the node is still in the tree to report its index.
                        _CurrentShow.RemoveAt(n.Index);
                        utSlides.Nodes.RemoveAt(n.Index);

                        SlideshowDescription sd = (SlideshowDescription)_Slideshows[utSlideshows.SelectedNodes[0].Index];
                        sd.LayoutKeys = (string[])_CurrentShow.ToArray(typeof(string));
                        _Slideshows[utSlideshows.SelectedNodes[0].Index] = sd;

                        // Clearing the selection leaves Up and Down disabled until a slide is
                        // picked again.
                        utSlides.SelectedNodes.Clear();
                    }

                    checkControlEnabled();
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Removes all selected slides, the same way a double-click on a selected slide does.
        /// </summary>
        private void btnLayoutRemove_Click(object sender, System.EventArgs e)
        {
            try
            {
                // This returns early on an empty slides tree, before any selection is indexed.
                if (utSlides.Nodes.Count == 0)
                    return;

                if (utSlides.SelectedNodes.Count > 0 && utSlideshows.SelectedNodes.Count > 0)
                {
                    if (utSlides.SelectedNodes[0].Index == -1 || utSlideshows.SelectedNodes[0].Index == -1)
                    {
                        return;
                    }

                 

                    // Remove the node(s)

                    List<int> indexList = new List<int>();

                    for (int i = 0; i < utSlides.SelectedNodes.Count; i++)
                    {
                        if (utSlides.SelectedNodes[i].Index > -1)
                        {
                            indexList.Add(utSlides.SelectedNodes[i].Index);
                        }

                    }

                    indexList.Sort();

                    // Same high-to-low order as the double-click removal, so each index still
                    // points at the slide it was read for.
                    for (int i = indexList.Count - 1; i >= 0; i--)
                    {
                        _CurrentShow.RemoveAt(indexList[i]);
                        utSlides.Nodes.RemoveAt(indexList[i]);
                    }

                    SlideshowDescription sd = (SlideshowDescription)_Slideshows[utSlideshows.SelectedNodes[0].Index];
                    sd.LayoutKeys = (string[])_CurrentShow.ToArray(typeof(string));
                    _Slideshows[utSlideshows.SelectedNodes[0].Index] = sd;

                    utSlides.SelectedNodes.Clear();
                }

                checkControlEnabled();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Moves the first selected slide one place up in _CurrentShow and the slides tree alike,
        /// keeping it selected.
        /// </summary>
        private void btnLayoutUp_Click(object sender, System.EventArgs e)
        {
            try
                {
                    if (utSlides.SelectedNodes.Count > 0 && utSlideshows.SelectedNodes.Count > 0)
                    {
                        if (utSlides.SelectedNodes[0].Index == -1 || utSlideshows.SelectedNodes[0].Index == -1)
                        {
                            return;
                        }

                        // The first slide cannot move up. The Down handler stops the last one the
                        // same way.
                        if (utSlides.SelectedNodes[0].Index == 0) // first node selected
                        {
                            return;
                        }

                        int selNodeIdx = utSlides.SelectedNodes[0].Index;

                        // change selection
                        utSlides.SelectedNodes.Clear();                        
                        // The selection is reduced to the first selected slide, so only that one
                        // moves.
                        this.utSlides.Nodes[selNodeIdx].Selected = true;                        

                        
                        // change data collection _CurrentShow

                        // remove                       
                        string layoutKey = (string)_CurrentShow[selNodeIdx];
                        // Example: in show a, b, c with index 2 selected, removing c gives a, b,
                        // and inserting at 1 gives a, c, b.
                        _CurrentShow.RemoveAt(selNodeIdx);

                        // insert
                        _CurrentShow.Insert(selNodeIdx -1, layoutKey);

                        // change tree
                        utSlides.SelectedNodes[0].Reposition(utSlides.Nodes, selNodeIdx -1);

                        // change selection
                        utSlides.Nodes[selNodeIdx - 1].Selected = true;

                        // change _Slideshow
                        SlideshowDescription sd = (SlideshowDescription)_Slideshows[utSlideshows.SelectedNodes[0].Index];
                        sd.LayoutKeys = (string[])_CurrentShow.ToArray(typeof(string));
                        _Slideshows[utSlideshows.SelectedNodes[0].Index] = sd;
                    }

                    checkControlEnabled();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        
        }                

        /// <summary>
        /// Mirror of Up: moves the first selected slide one place down.
        /// </summary>
        private void btnLayoutDown_Click(object sender, System.EventArgs e)
        {
            try
                {
                    if (utSlides.SelectedNodes.Count > 0 && utSlideshows.SelectedNodes.Count > 0)
                    {
                        if (utSlides.SelectedNodes[0].Index == -1 || utSlideshows.SelectedNodes[0].Index == -1)
                        {
                            return;
                        }

                        // The last slide cannot move further down.
                        if (utSlides.SelectedNodes[0].Index == (utSlides.Nodes.Count -1)) // last node selected
                        {
                            return;
                        }

                        int selNodeIdx = utSlides.SelectedNodes[0].Index;

                        // change selection
                        utSlides.SelectedNodes.Clear();
                        this.utSlides.Nodes[selNodeIdx].Selected = true;


                        // change data collection _CurrentShow

                        // remove                       
                        string layoutKey = (string)_CurrentShow[selNodeIdx];
                        // Example: in show a, b, c with index 0 selected, removing a gives b, c,
                        // and inserting at 1 gives b, a, c. The insert index counts positions
                        // after the removal.
                        _CurrentShow.RemoveAt(selNodeIdx);

                        // insert
                        _CurrentShow.Insert(selNodeIdx + 1, layoutKey);


                        // change tree
                        utSlides.SelectedNodes[0].Reposition(utSlides.Nodes, selNodeIdx + 1);

                        // change selection
                        utSlides.Nodes[selNodeIdx + 1].Selected = true;

                        // change _Slideshow
                        SlideshowDescription sd = (SlideshowDescription)_Slideshows[utSlideshows.SelectedNodes[0].Index];
                        sd.LayoutKeys = (string[])_CurrentShow.ToArray(typeof(string));
                        _Slideshows[utSlideshows.SelectedNodes[0].Index] = sd;
                    }

                    checkControlEnabled();

            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        
        }                  

        /// <summary>
        /// Keeps Up and Down in step with the slide selection.
        /// </summary>
        private void utSlides_AfterSelect(object sender, Infragistics.Win.UltraWinTree.SelectEventArgs e)
        {
            try
            {
                checkControlEnabled();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// There is no try block here because btnStart_Click catches its own errors.
        /// </summary>
        private void utSlideshows_DoubleClick(object sender, System.EventArgs e)
        {
            Point point = System.Windows.Forms.Control.MousePosition;
            point = utSlideshows.PointToClient(point);
            UltraTreeNode n = utSlideshows.GetNodeFromPoint(point);

            if (n != null)
            {

                 // A double-click on a show plays it. Double-clicking empty tree space does
                 // nothing.
                 btnStart_Click(this, null);
            }
           
        }

        /// <summary>
        /// Shown fires the first time the form is displayed, so a list assigned before then is
        /// already in the tree when this check runs.
        /// </summary>
        private void frmSlideshow_Shown(object sender, EventArgs e)
        {
            // With no shows at all, one is created and its name opened for editing right away.
            if (utSlideshows.Nodes.Count == 0)
            {
                btnNewSlideshow_Click(this, null);
                this.EditFirstSlideshow();
            }
        }

        /// <summary>
        /// New already started editing the node it added; the tree was empty before, so node 0 is
        /// that same node.
        /// </summary>
        private void EditFirstSlideshow()
        {
            // A show was created just before, so node 0 exists at this point.
            utSlideshows.Nodes[0].BeginEdit();
        }

        #endregion

    }
}
