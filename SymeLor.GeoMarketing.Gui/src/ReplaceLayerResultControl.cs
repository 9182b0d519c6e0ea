/*
 * Shows the outcome of replacing one layer with another as three result lists, and lets the user
 * copy them to the clipboard as tab-separated text. The constructor only wires radio buttons, the
 * copy button and a context menu; the list views and their LayerDataListView fillers are built in
 * Initialize, which must be called before any list is shown or copied, and Uninitialize closes the
 * layer resources and disposes the lists. The list views are stacked in the same spot in
 * pnlListView, and the checked radio button decides which one is visible. btnCopy copies all three
 * lists, while the right-click menu copies only the visible list, either its selected rows or all
 * of them.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Collections.Generic;

using Infragistics.Win;
using Infragistics.Win.Misc;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win.UltraWinTabControl;
using Infragistics.Win.UltraWinExplorerBar;
using Infragistics.Win.UltraWinStatusBar;
using Infragistics.Win.UltraWinGrid;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui;

namespace SymeLor.GeoMarketing.Gui
{
    public partial class ReplaceLayerResultControl : UserControl
    {
        #region Members

        /// <summary>
        /// Layer whose objects are listed as unmatching and as not unique; its resource is loaded
        /// in Initialize and closed in Uninitialize.
        /// </summary>
        private Layer _layerToReplace;
        /// <summary>
        /// Layer whose objects are listed as empty targets; loaded and closed together with
        /// _layerToReplace.
        /// </summary>
        private Layer _newLayer;
        /// <summary>
        /// Row indices into _layerToReplace that lvUnmatchingData shows.
        /// </summary>
        private int[] _unmatchingSourceObjectIndices;
        /// <summary>
        /// Row indices into _newLayer that lvEmptyTargetObjects shows.
        /// </summary>
        private int[] _emptyTargetObjectIndices;
        /// <summary>
        /// Row indices into _layerToReplace that lvEqualIdsInSource shows.
        /// </summary>
        private int[] _notUniqueSourceObjectIndices;

        /// <summary>
        /// Created in createListViews and set to null in disposeListViews, so these three fields
        /// are only usable between Initialize and Uninitialize.
        /// </summary>
        private ListView lvEqualIdsInSource;
        private ListView lvEmptyTargetObjects;

        private ListView lvUnmatchingData;

        /// <summary>
        /// Fill the matching list views from a layer and an index array; each is built after its
        /// list view exists.
        /// </summary>
        private LayerDataListView _ldvUnmatchingSourceObjects;
        private LayerDataListView _ldvEmptyTargetObjects;
        private LayerDataListView _ldvNotUniqueSourceObjects;

        private UltraToolbarsManager _utManager;

        /// <summary>
        /// Popup shown on right-click in a non-empty visible list, holding the two copy tools.
        /// </summary>
        private PopupMenuTool _ContextMenu;

        #endregion

        #region Enumerations

        /// <summary>
        /// Chooses which list views and which rows copyToClipboard writes.
        /// </summary>
        private enum ClipboardCopyMode
        {
            /// <summary>
            /// Only the selected rows of the visible list, reached from the context menu key
            /// "CopySelected".
            /// </summary>
            SelectedOfVisibleList,
            /// <summary>
            /// Every row of the visible list, reached from the context menu key "CopyAll".
            /// </summary>
            VisibleList,
            /// <summary>
            /// Every row of all three lists, in the order unmatching, empty target, not unique,
            /// reached from btnCopy.
            /// </summary>
            AllLists
        }

        #endregion

        #region Construction and Destruction

        public ReplaceLayerResultControl()
        {
            InitializeComponent();
            rbUnmatchingSourceObjects.CheckedChanged += new EventHandler(Handle_rbUnmatchingSourceObjects_CheckedChanged);
            rbEmptyTargetObjects.CheckedChanged += new EventHandler(Handle_rbEmptyTargetObjects_CheckedChanged);
            rbEqualIdsInSource.CheckedChanged += new EventHandler(Handle_rbEqualIdsInSource_CheckedChanged);
            btnCopy.Click += new EventHandler(Handle_btnCopy_Click);
            // The tooltip text comes from the shared string table by key, so changing the key
            // needs a matching table entry.
            toolTip1.SetToolTip(btnCopy, GuiComponentAccessor.Instance.StringTable.Get("Tooltip_ReplaceLayerResult_Copy"));
            createContextMenu();
        }

        /// <summary>
        /// Stores the layers and index arrays, loads both layer resources, then builds the list
        /// views and their fillers. Calling it again without Uninitialize would add a second set of
        /// list views to pnlListView.
        /// </summary>
        public void Initialize(Layer layerToReplace,
            Layer newLayer,
            int[] unmatchingSourceObjectIndices, 
            int[] emptyTargetObjectIndices, 
            int[] notUniqueSourceObjectIndices)
        {
            this._layerToReplace = layerToReplace;
            this._newLayer = newLayer;
            this._unmatchingSourceObjectIndices = unmatchingSourceObjectIndices;
            this._emptyTargetObjectIndices = emptyTargetObjectIndices;
            this._notUniqueSourceObjectIndices = notUniqueSourceObjectIndices;

            // Each LoadResource here is paired with the CloseResource in Uninitialize for the same
            // layer.
            _layerToReplace.Project.LoadResource(_layerToReplace);
            _newLayer.Project.LoadResource(_newLayer);

            // Create listviews
            createListViews();

            // Create ListView handlers after list views are created (because they need the ListView to populate with data)
            _ldvUnmatchingSourceObjects = new LayerDataListView(lvUnmatchingData, _layerToReplace, null, _unmatchingSourceObjectIndices, 20);
            // Empty target objects come from the new layer, while the other two lists read from
            // the layer being replaced.
            _ldvEmptyTargetObjects = new LayerDataListView(lvEmptyTargetObjects, _newLayer, null, _emptyTargetObjectIndices, 20);
            _ldvNotUniqueSourceObjects = new LayerDataListView(lvEqualIdsInSource, _layerToReplace, null, _notUniqueSourceObjectIndices, 20);
            rbUnmatchingSourceObjects.Checked = true; //causes CheckChanged-Event -> setListViewVisible    
            // When rbUnmatchingSourceObjects is already checked, as InitializeComponent leaves it,
            // setting Checked to true raises no CheckedChanged, so this direct call makes sure the
            // unmatching list is shown and btnCopy's enabled state is set.
            setListViewVisible(lvUnmatchingData);
        }

        /// <summary>
        /// Reverses Initialize: closes both layer resources and disposes the three list views,
        /// leaving their fields null until the next Initialize.
        /// </summary>
        public void Uninitialize()
        {     
            _layerToReplace.Project.CloseResource(_layerToReplace);
            _newLayer.Project.CloseResource(_newLayer);

            disposeListViews();
        }

        /// <summary>
        /// Builds three identical virtual, detail-view list views at the panel's origin with the
        /// panel's current size, so they overlap and only the visible one is seen. Each gets its
        /// own MouseDown handler for the context menu.
        /// </summary>
        private void createListViews()
        {
            // NotUniqueSourceObjects
            lvEqualIdsInSource = new ListView();
            // The list is added to the panel before it is placed and sized.
            pnlListView.Controls.Add(lvEqualIdsInSource);
            lvEqualIdsInSource.Location = new System.Drawing.Point(0, 0);
            lvEqualIdsInSource.Name = "lvEqualIdsInSource";
            lvEqualIdsInSource.Size = pnlListView.Size;
            lvEqualIdsInSource.TabIndex = 14;
            lvEqualIdsInSource.UseCompatibleStateImageBehavior = false;
            // In virtual mode rows are not stored in the control but requested by index, which
            // lets LayerDataListView supply them on demand.
            lvEqualIdsInSource.VirtualMode = true;
            lvEqualIdsInSource.FullRowSelect = true;
            lvEqualIdsInSource.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            lvEqualIdsInSource.HideSelection = false;
            lvEqualIdsInSource.MultiSelect = true;
            lvEqualIdsInSource.View = System.Windows.Forms.View.Details;
            lvEqualIdsInSource.MouseDown += new MouseEventHandler(Handle_lvEqualIdsInSource_MouseDown);

            // EmptyTargetObjects
            lvEmptyTargetObjects = new ListView();
            pnlListView.Controls.Add(lvEmptyTargetObjects);
            lvEmptyTargetObjects.Location = new System.Drawing.Point(0, 0);
            lvEmptyTargetObjects.Name = "lvEmptyTargetObjects";
            lvEmptyTargetObjects.Size = pnlListView.Size;
            lvEmptyTargetObjects.TabIndex = 13;
            lvEmptyTargetObjects.UseCompatibleStateImageBehavior = false;
            lvEmptyTargetObjects.VirtualMode = true;
            lvEmptyTargetObjects.FullRowSelect = true;
            lvEmptyTargetObjects.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            lvEmptyTargetObjects.HideSelection = false;
            lvEmptyTargetObjects.MultiSelect = true;
            lvEmptyTargetObjects.View = System.Windows.Forms.View.Details;
            lvEmptyTargetObjects.MouseDown += new MouseEventHandler(Handle_lvEmptyTargetObjects_MouseDown);

            // UnmatchingData
            lvUnmatchingData = new ListView();
            pnlListView.Controls.Add(lvUnmatchingData);
            lvUnmatchingData.Location = new System.Drawing.Point(0, 0);
            lvUnmatchingData.Name = "lvUnmatchingData";
            lvUnmatchingData.Size = pnlListView.Size;
            lvUnmatchingData.TabIndex = 11;
            lvUnmatchingData.UseCompatibleStateImageBehavior = false;
            lvUnmatchingData.VirtualMode = true;
            lvUnmatchingData.FullRowSelect = true;
            lvUnmatchingData.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            lvUnmatchingData.HideSelection = false;
            lvUnmatchingData.MultiSelect = true;
            lvUnmatchingData.View = System.Windows.Forms.View.Details;
            lvUnmatchingData.MouseDown += new MouseEventHandler(Handle_lvUnmatchingData_MouseDown);
        }

        /// <summary>
        /// Disposing a control also removes it from pnlListView, so the panel is empty again
        /// afterwards; the null checks allow a call when the lists were never created.
        /// </summary>
        private void disposeListViews()
        {
            if (lvEqualIdsInSource != null)
            {
                lvEqualIdsInSource.Dispose();
                lvEqualIdsInSource = null;
            }
            if (lvEmptyTargetObjects != null)
            {
                lvEmptyTargetObjects.Dispose();
                lvEmptyTargetObjects = null;
            }
            if (lvUnmatchingData != null)
            {
                lvUnmatchingData.Dispose();
                lvUnmatchingData = null;
            }
        }

        /// <summary>
        /// Sets up an UltraToolbarsManager docked within this control, with one popup menu holding
        /// two buttons that share one click handler. The tools are added to the manager's Tools
        /// collection before the menu's, and the setup sits between BeginInit and EndInit.
        /// </summary>
        private void createContextMenu()
        {
            // toolbars manager initialization
            _utManager = new UltraToolbarsManager();  

            _utManager.Style = GuiConstants.ContextMenuStyle;
            _utManager.DockWithinContainer = this;

            // create tools and give them initial values and settings
            // menu tool
            _ContextMenu = new PopupMenuTool("ContextMenu");

            // Copy button
            ButtonTool buttonCopySelected = new ButtonTool("CopySelected");
            buttonCopySelected.SharedProps.Caption = GuiComponentAccessor.Instance.StringTable.Get("ctxCopySelected");

            ButtonTool buttonCopyAll = new ButtonTool("CopyAll");
            buttonCopyAll.SharedProps.Caption = GuiComponentAccessor.Instance.StringTable.Get("ctxCopyAll");

            // Set the ToolbarManager properties
            _utManager.BeginInit();
            // Delay in milliseconds before full menus are shown.
            _utManager.ShowFullMenusDelay = 500;

            // Add the tools to the Tools collection of the ToolbarsManager            
            _utManager.Tools.AddRange(new ToolBase[] { _ContextMenu, buttonCopySelected, buttonCopyAll });

            // Add the tools to the Tools collection of the Menu Tools
            _ContextMenu.Tools.AddRange(new ToolBase[] { buttonCopySelected, buttonCopyAll });

            // Hook up the clickable tools so they can execute code
            buttonCopySelected.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_ContextMenu_ToolClick);
            // Both buttons go to Handle_ContextMenu_ToolClick, which tells them apart by their
            // keys "CopySelected" and "CopyAll".
            buttonCopyAll.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_ContextMenu_ToolClick);

            // Finally initialize the UIElement for the ToolbarManager. 
            // This should be the last command in the initialization code 
            // for the ToolbarManager
            _utManager.EndInit();
        }

        /// <summary>
        /// Hides all three lists and then shows the given one, so exactly one list is visible
        /// afterwards. btnCopy is enabled only when the list just shown has at least one row.
        /// </summary>
        private void setListViewVisible(ListView lv)
        {
            lvEqualIdsInSource.Visible = false;
            lvUnmatchingData.Visible = false;
            lvEmptyTargetObjects.Visible = false;
            lv.Visible = true;
            btnCopy.Enabled = lv.Items.Count > 0;
        }

        /// <summary>
        /// Builds one text block per list: the caption of the matching radio button, a header row
        /// of column texts, then one line per row with sub-item texts. Cells are joined by tabs and
        /// lines end with CRLF. For example, columns Id and Name with one row 7 and A give the
        /// caption line, then "Id\tName\r\n7\tA\r\n". In AllLists mode a blank line separates lists
        /// but does not follow the last one. The text is placed on the clipboard as a DataObject.
        /// </summary>
        private void copyToClipboard(ClipboardCopyMode copyMode)
        {
            ListView[] listViewsToCopy = null;
            int listCount = 0;
            StringBuilder copyToClipboard = new StringBuilder();

            if (copyMode == ClipboardCopyMode.SelectedOfVisibleList ||
                copyMode == ClipboardCopyMode.VisibleList)
            {
                // The single-list modes read whichever list is currently visible.
                listViewsToCopy = new ListView[] { getVisibleListView() };
                listCount = 1;
            }
            else // ClipboardCopyMode.AllLists
            {
                listViewsToCopy = new ListView[] { lvUnmatchingData, lvEmptyTargetObjects, lvEqualIdsInSource };
                listCount = 3;
            }

            for (int i = 0; i < listCount; i++)
            {
                ListView lv = listViewsToCopy[i];

                // caption
                if (lv.Equals(lvUnmatchingData))
                {
                    copyToClipboard.Append(rbUnmatchingSourceObjects.Text);
                    copyToClipboard.Append("\r\n");
                }
                else if (lv.Equals(lvEmptyTargetObjects))
                {
                    copyToClipboard.Append(rbEmptyTargetObjects.Text);
                    copyToClipboard.Append("\r\n");
                }
                else if (lv.Equals(lvEqualIdsInSource))
                {
                    copyToClipboard.Append(rbEqualIdsInSource.Text);
                    copyToClipboard.Append("\r\n");
                }

                // Columns
                for (int j = 0; j < lv.Columns.Count; j++)
                {
                    copyToClipboard.Append(lv.Columns[j].Text);
                    if (j < lv.Columns.Count - 1)
                    {
                        copyToClipboard.Append("\t");
                    }
                }
                copyToClipboard.Append("\r\n");

                // Rows
                if (copyMode == ClipboardCopyMode.SelectedOfVisibleList)
                {
                    // SelectedIndices gives row positions, which are looked up through Items so a
                    // virtual list supplies the row.
                    for (int j = 0; j < lv.SelectedIndices.Count; j++)
                    {
                        ListViewItem row = lv.Items[lv.SelectedIndices[j]];
                        for (int k = 0; k < row.SubItems.Count; k++)
                        {
                            copyToClipboard.Append(row.SubItems[k].Text);
                            if (k < row.SubItems.Count - 1)
                            {
                                copyToClipboard.Append("\t");
                            }
                        }
                        copyToClipboard.Append("\r\n");
                    }
                }
                else // ClipboardCopyMode.VisibleList or ClipboardCopyMode.AllLists
                {
                    for (int j = 0; j < lv.Items.Count; j++)
                    {
                        ListViewItem row = lv.Items[j];
                        for (int k = 0; k < row.SubItems.Count; k++)
                        {
                            copyToClipboard.Append(row.SubItems[k].Text);
                            if (k < row.SubItems.Count - 1)
                            {
                                copyToClipboard.Append("\t");
                            }
                        }
                        copyToClipboard.Append("\r\n");
                    }
                }

                // empty line if copymode is AllLists and not at end                
                if (copyMode == ClipboardCopyMode.AllLists && i < listCount - 1)
                {
                    copyToClipboard.Append("\r\n");
                }
            }

            DataObject data = new DataObject();
            data.SetText(copyToClipboard.ToString());
            Clipboard.SetDataObject(data);
        }

        /// <summary>
        /// Checks the lists in the order unmatching, empty target, not unique and returns the first
        /// visible one, or null when none is visible.
        /// </summary>
        private System.Windows.Forms.ListView getVisibleListView()
        {
            if (lvUnmatchingData.Visible)
            {
                return lvUnmatchingData;
            }
            if (lvEmptyTargetObjects.Visible)
            {
                return lvEmptyTargetObjects;
            }
            if (lvEqualIdsInSource.Visible)
            {
                return lvEqualIdsInSource;
            }
            return null;
        }
        #endregion

        #region Event Handling

        /// <summary>
        /// Dispatches on the tool key; a key not listed here does nothing.
        /// </summary>
        private void Handle_ContextMenu_ToolClick(object sender, ToolClickEventArgs e)
        {
            switch (e.Tool.Key)
            {
                case "CopySelected":
                    copyToClipboard(ClipboardCopyMode.SelectedOfVisibleList);
                    break;
                case "CopyAll":
                    copyToClipboard(ClipboardCopyMode.VisibleList);
                    break;
            }
        }

        /// <summary>
        /// The button copies all three lists, unlike the context menu, which only copies the
        /// visible one.
        /// </summary>
        private void Handle_btnCopy_Click(object sender, System.EventArgs e)
        {
            copyToClipboard(ClipboardCopyMode.AllLists);
        }

        #region ListViews

        private void Handle_lvEqualIdsInSource_MouseDown(object sender, MouseEventArgs e)
        {
            // The menu opens only on a right button press and only when the visible list has rows,
            // so it is not offered for an empty list.
            if (e.Button == MouseButtons.Right && getVisibleListView().Items.Count > 0)
            {
                _ContextMenu.ShowPopup();
            }
        }

        private void Handle_lvEmptyTargetObjects_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && getVisibleListView().Items.Count > 0)
            {
                _ContextMenu.ShowPopup();
            }
        }

        private void Handle_lvUnmatchingData_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && getVisibleListView().Items.Count > 0)
            {
                _ContextMenu.ShowPopup();
            }
        }

        #endregion

        #region Radiobuttons

        /// <summary>
        /// CheckedChanged fires both for the button being checked and for the one being cleared;
        /// only the checked one switches the visible list.
        /// </summary>
        private void Handle_rbEqualIdsInSource_CheckedChanged(object sender, EventArgs e)
        {
            if (rbEqualIdsInSource.Checked)
            {
                setListViewVisible(lvEqualIdsInSource);
            }
        }

        private void Handle_rbEmptyTargetObjects_CheckedChanged(object sender, EventArgs e)
        {
            if (rbEmptyTargetObjects.Checked)
            {
                setListViewVisible(lvEmptyTargetObjects);
            }
        }

        /// <summary>
        /// Also reached from Initialize when the unmatching button changes from unchecked to
        /// checked.
        /// </summary>
        private void Handle_rbUnmatchingSourceObjects_CheckedChanged(object sender, EventArgs e)
        {
            if (rbUnmatchingSourceObjects.Checked)
            {
                setListViewVisible(lvUnmatchingData);
            }
        }

        #endregion

        #endregion

    }
}
