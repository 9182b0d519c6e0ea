/*
 * Shows a modal map in which the user either picks a geographic position or clicks an object of a
 * given column's layer, and exposes the result through SelectedPosition or
 * SelectedMatchObjectIndex. A virtual map is created on first use by the parameterless Initialize,
 * filled with matching background maps, and made the layout control's maximized map; the public
 * Initialize overloads then either add a labelled click layer for a column or set scale and
 * centre. Mouse-down on the map writes the picked value into the read-only text box, whose change
 * enables OK. The toolbar switches click modes, zooms, fits and runs a Goto address search, and
 * Dispose closes the virtual map again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;

using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    internal partial class frmGetPositionFromMap : DefaultModalFormBase
    {
        /// <summary>
        /// Set only by the scale and central point overload of Initialize; the column overload
        /// leaves it false.
        /// </summary>
        private bool _MapInitialized = false;
        public bool MapInitialized
        {
            get { return _MapInitialized; }
        }

        /// <summary>
        /// Stays at (-1, -1) until a left click lands on the map while no click column is set, so
        /// callers can tell "nothing picked" from a real position.
        /// </summary>
        private Point _SelectedPosition = new Point(-1, -1);
        public int SelectedMatchObjectIndex
        {
            get { return _SelectedMatchObjectIndex; }
        }
        public Point SelectedPosition
        {
            get { return _SelectedPosition; }
        }

        /// <summary>
        /// Key of the object last hit in the click layer; negative after a click that hit nothing,
        /// in which case the index below keeps its previous value.
        /// </summary>
        private int _SelectedMatchObjectKey = -1;
        private int _SelectedMatchObjectIndex = -1;

        /// <summary>
        /// _ClickColumn decides what a left click means: non-null picks an object of its layer,
        /// null picks a raw position; _ClickMapLayer is the map layer inserted for that column.
        /// </summary>
        private Column _ClickColumn;
        private MapLayer _ClickMapLayer;
        private Map _VirtualMap;

        public frmGetPositionFromMap()
        {
            InitializeComponent();

            // The style can only be assigned after InitializeComponent has created the toolbars
            // manager.
            ultraToolbarsManager1.Style = GuiConstants.ContextMenuStyle;

            // InitializeTexts looks tools up by the keys registered in the designer, so it must
            // run after InitializeComponent and any renamed tool key must be changed in both
            // places.
            InitializeTexts();
        }

        protected override void Dispose(bool disposing)
        {
            // The layout is detached from the control before the virtual map is closed, so the
            // control no longer refers to a closed map; the project may already be gone when the
            // application shuts down.
            if (_VirtualMap != null)
            {
                layoutControl1.DetachLayout();
                if (GuiComponentAccessor.Instance.RegioApplication.Project != null)
                    GuiComponentAccessor.Instance.RegioApplication.Project.CloseVirtualMap(_VirtualMap);
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeTexts()
        {
            ((TextBoxTool)ultraToolbarsManager1.Tools["Goto"]).Text = GuiManager.StringTable.Get("tbGoToSearch_ToolTip");

            btnOk.Text = GuiManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");

            ultraToolbarsManager1.Tools["Select"].SharedProps.Caption = GuiManager.StringTable.Get("tbEditSelect_Caption");
            ultraToolbarsManager1.Tools["Select"].SharedProps.ToolTipText = GuiManager.StringTable.Get("tbEditSelect_ToolTip");
            ultraToolbarsManager1.Tools["ZoomIn"].SharedProps.Caption = GuiManager.StringTable.Get("tbMapSectionZoom_Caption");
            ultraToolbarsManager1.Tools["ZoomIn"].SharedProps.ToolTipText = GuiManager.StringTable.Get("tbMapSectionZoom_ToolTip");
            ultraToolbarsManager1.Tools["ZoomOut"].SharedProps.Caption = GuiManager.StringTable.Get("tbMapSectionZoomBack_Caption");
            ultraToolbarsManager1.Tools["ZoomOut"].SharedProps.ToolTipText = GuiManager.StringTable.Get("tbMapSectionZoomBack_ToolTip");
            ultraToolbarsManager1.Tools["FitInAll"].SharedProps.Caption = GuiManager.StringTable.Get("tbMapSectionFit_Caption");
            ultraToolbarsManager1.Tools["FitInAll"].SharedProps.ToolTipText = GuiManager.StringTable.Get("tbMapSectionFit_ToolTip");
            ultraToolbarsManager1.Tools["Pan"].SharedProps.Caption = GuiManager.StringTable.Get("tbMapSectionPan_Caption");
            ultraToolbarsManager1.Tools["Pan"].SharedProps.ToolTipText = GuiManager.StringTable.Get("tbMapSectionPan_ToolTip");
            ultraToolbarsManager1.Tools["GotoButton"].SharedProps.Caption = GuiManager.StringTable.Get("tbGoToSearch_ToolTip");
            ultraToolbarsManager1.Tools["GotoButton"].SharedProps.ToolTipText = GuiManager.StringTable.Get("tbGoToSearch_ToolTip");
        }

        /// <summary>
        /// Prepares the map for picking an object of the column's layer and frames either the whole
        /// layer (objectKey -1) or the given object. All changes run in one layout transaction that
        /// is rolled back and rethrown on failure.
        /// </summary>
        public void Initialize(Column column, int objectKey)
        {
            if (_VirtualMap == null)
                Initialize();

            try
            {
                _VirtualMap.Layout.StartTransaction("");

                // The click layer is only rebuilt when the column changes, so calling this again
                // with the same column just refits the view.
                if (_ClickColumn != column)
                {
                    // RemoveClickLayer clears _ClickColumn, which is why it is reassigned after
                    // the transaction commits.
                    RemoveClickLayer();

                    _ClickMapLayer = _VirtualMap.ElementRoot.InsertLayer(column.Layer, -1);
                    _ClickMapLayer.Presentations.Individual.SetPen(-3, new RgPen(Color.DarkBlue), AttributeUpdateType.All);

                    // The column's own values are drawn as labels in dark blue on white boxes and
                    // kept always visible, so the user can read each object's value before
                    // clicking it.
                    _ClickMapLayer.LabelColumns = new string[] { column.Key };
                    RgFont font = new RgFont(new Font("Arial Unicode MS", 8), Color.DarkBlue, Color.White);
                    font.Effect = RegioFontEffect.Rectangle;
                    _ClickMapLayer.SetLabelFont(-3, font, AttributeUpdateType.All);

                    _ClickMapLayer.HasConstantFonts = true;
                    _ClickMapLayer.SetLabelVisibility(-3, LabelVisibility.Allways);
                }

                if (objectKey == -1)
                    _VirtualMap.FitInMapElements(new System.Collections.ObjectModel.Collection<MapElement>(new MapElement[] { _ClickMapLayer }));
                else
                {
                    // Fitting on a single object zooms in very tightly; the two ZoomOut calls that
                    // follow widen the view so the object's surroundings are visible.
                    _VirtualMap.FitInByKeys(_ClickMapLayer.Index, new int[] { objectKey });

                    _VirtualMap.ZoomOut();
                    _VirtualMap.ZoomOut();
                }
                _VirtualMap.Layout.CommitTransaction();
            }
            catch
            {
                _VirtualMap.Layout.RollbackTransaction();
                throw;
            }

            _ClickColumn = column;
        }

        /// <summary>
        /// Sets the visible map extent directly instead of framing a layer, and marks the map as
        /// initialized.
        /// </summary>
        public void Initialize(float scale, Point centralPoint)
        {
            if (_VirtualMap == null)
                Initialize();

            try
            {
                _VirtualMap.Layout.StartTransaction("");

                _VirtualMap.CentralPoint = centralPoint;
                _VirtualMap.Scale = scale;

                _MapInitialized = true;
            }
            catch
            {
                _VirtualMap.Layout.RollbackTransaction();
            }
            finally
            {
                _VirtualMap.Layout.CommitTransaction();
            }
        }

        /// <summary>
        /// Removes every map layer in the maximized map whose layer equals the click column's
        /// layer, not only the one inserted by Initialize, then forgets the column. With no column
        /// set it only resets the field.
        /// </summary>
        public void RemoveClickLayer()
        {
            if (_ClickColumn != null)
            {
                try
                {
                    layoutControl1.ApiLayout.StartTransaction("");

                    // MaximizedMap is the virtual map here, since the parameterless Initialize
                    // installs it with SetMaximizedMap.
                    foreach (MapElement MapElement in layoutControl1.MaximizedMap.ElementRoot.GetAllChildMapLayers())
                    {
                        if (MapElement is MapLayer && ((MapLayer)MapElement).Layer == _ClickColumn.Layer)
                        {
                            MapElement.Remove();
                        }
                    }
                }
                finally
                {
                    layoutControl1.ApiLayout.CommitTransaction();
                }
            }

            _ClickColumn = null;
        }

        /// <summary>
        /// Creates the virtual map only once; both public Initialize overloads call it lazily, so
        /// the map exists before any of them touch _VirtualMap.
        /// </summary>
        private void Initialize()
        {
            if (_VirtualMap != null)
                return;

            _VirtualMap = GuiComponentAccessor.Instance.RegioApplication.Project.CreateVirtualMap();

            _VirtualMap.Layout.StartTransaction("");

            _VirtualMap.BackgroundScaleFactor = 0.3f;

            // Background maps are inserted inside the same transaction that sets the background
            // scale factor, and the map is handed to the layout control only after commit.
            AddBackgroundMaps(GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.Root);

            _VirtualMap.Layout.CommitTransaction();

            layoutControl1.SetMaximizedMap(_VirtualMap, true);
        }

        /// <summary>
        /// Walks the background project tree depth first, handling child folders before the maps of
        /// the current node.
        /// </summary>
        private void AddBackgroundMaps(BackgroundProjectTreeNode backgroundProjectTreeNode)
        {
            foreach (BackgroundProjectTreeNode childBackgroundProjectTreeNode in backgroundProjectTreeNode.Folders)
            {
                AddBackgroundMaps(childBackgroundProjectTreeNode);
            }

            // Zoom-rect change events are switched off while maps are inserted and restored in
            // finally, even if an insertion throws.
            bool oldZoomRectChangedEventEnabled = _VirtualMap.ZoomRectChangedEventEnabled;
            _VirtualMap.ZoomRectChangedEventEnabled = false;

            try
            {
                // The list is local to one call, so a metadata key is inserted at most once per
                // tree node; the same key in two different folders is inserted once per folder.
                List<string> metadatakeyList = new List<string>();

                foreach (BackgroundProject backgroundProject in backgroundProjectTreeNode.BackgroundProjects)
                {
                    foreach (BackgroundMap backgroundMap in backgroundProject.BackgroundMaps)
                    {
                        // Only maps whose metadata key contains one of these five substrings are
                        // added, e.g. a key containing "hydro" is taken and one containing none of
                        // them is skipped.
                        if ((backgroundMap.MetadataKey.Contains("transport"))
                            || (backgroundMap.MetadataKey.Contains("cities"))
                            || (backgroundMap.MetadataKey.Contains("hydro"))
                            || (backgroundMap.MetadataKey.Contains("topo"))
                            || (backgroundMap.MetadataKey.Contains("background"))
                            )
                        {
                            if (!metadatakeyList.Contains(backgroundMap.MetadataKey))
                            {
                                _VirtualMap.InsertSorted(backgroundMap, true);
                                metadatakeyList.Add(backgroundMap.MetadataKey);
                            }
                        }
                    }
                }
            }
            catch
            {
                // can be ignored
            }
            finally
            {
                _VirtualMap.ZoomRectChangedEventEnabled = oldZoomRectChangedEventEnabled;
                layoutControl1.RefreshElement(_VirtualMap);

            }
        }

        /// <summary>
        /// Decides what a mouse press on the map does; pan and zoom modes return early and leave
        /// the event to the control.
        /// </summary>
        private void layoutControl1_MouseDown(LayoutControl sender, System.Windows.Forms.MouseEventArgs e, ref System.Boolean Cancel)
        {
            if (layoutControl1.ClickType == LayoutClickType.Pan || layoutControl1.ClickType == LayoutClickType.Zoom)
            {
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                // Setting Cancel keeps the control from running its own left-click handling in
                // Select mode.
                Cancel = true;

                if (_ClickColumn != null)
                {
                    // The mouse position is converted from screen to layout coordinates before hit
                    // testing the click layer.
                    _SelectedMatchObjectKey = _ClickMapLayer.GetObjectKeyAt(layoutControl1.DisplayContext.ToLayout(e.Location), layoutControl1.DisplayContext, true);

                    if (_SelectedMatchObjectKey >= 0)
                    {
                        _SelectedMatchObjectIndex = _ClickMapLayer.Layer.GetObjectIndex(_SelectedMatchObjectKey);
                        // Attribute columns are shown as their raw value cast to string; every
                        // other column type goes through the layer's formatted display value.
                        if (_ClickColumn.Type == LayerColumnType.Attribute)
                            textBox1.Text = (string)_ClickColumn.Layer.GetValue(_ClickColumn.Layer.GetObjectIndex(_SelectedMatchObjectKey), _ClickColumn.Index);
                        else
                            textBox1.Text = _ClickColumn.Layer.GetFormattedDisplayValue(_ClickColumn.Layer.GetObjectIndex(_SelectedMatchObjectKey), _ClickColumn.Index);

                        _ClickMapLayer.Map.Layout.StartTransaction("color");

                        try
                        {
                            // All objects are first made transparent and then only the hit object
                            // is filled half-transparent yellow, so exactly one object appears
                            // highlighted.
                            _ClickMapLayer.Presentations.Individual.SetBrush(-3, new RgBrush(Color.Transparent));
                            _ClickMapLayer.Presentations.Individual.SetBrush(_SelectedMatchObjectKey, new RgBrush(Color.FromArgb(128, Color.Yellow)));
                        }
                        catch
                        {
                            _ClickMapLayer.Map.Layout.RollbackTransaction();
                        }
                        finally
                        {
                            _ClickMapLayer.Map.Layout.CommitTransaction();
                        }
                    }
                    else
                        textBox1.Text = "";
                }
                else
                {
                    // Without a click column the press becomes a geographic point taken from
                    // layout coordinates.
                    Point gmpoint =
                        layoutControl1.MaximizedMap.LayoutToGeo(layoutControl1.DisplayContext.ToLayout(e.Location));

                    // Each coordinate is divided by one million for display, e.g. X 8682100 and Y
                    // 49006900 become "8.6821;49.0069" in a culture that uses a dot as decimal
                    // separator; the unscaled point is what SelectedPosition returns.
                    textBox1.Text = (Convert.ToDouble(gmpoint.X) / 1000000).ToString() + ";" + (Convert.ToDouble(gmpoint.Y) / 1000000).ToString();
                    _SelectedPosition = gmpoint;
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // Right clicks are cancelled too, so the control does not act on them.
                Cancel = true;
            }
        }

        /// <summary>
        /// Returns an empty string without searching while the Goto box still shows its placeholder
        /// text, which the caller then reports as no result.
        /// </summary>
        internal string mcGoTo(string address)
        {
            if (address == GuiManager.StringTable.Get("tbGoToSearch_ToolTip"))
                return "";

            bool usedFilter = false;
            return GoToManager.Instance.Search(layoutControl1.MaximizedMap, address, out usedFilter);
        }

        private void ultraToolbarsManager1_ToolClick(object sender, ToolClickEventArgs e)
        {
            switch (e.Tool.Key)
            {
                // "Goto" and "GotoButton" run the same search; "Goto" is reached through
                // ToolKeyDown when Enter is pressed in the text box. A search result equal to
                // "NoSearchableBackgroundMapContained" or a blank result each shows its own
                // message.
                case "Goto":
                    string address = ((TextBoxTool)ultraToolbarsManager1.Tools["Goto"]).Text;
                    string acutalObscuredKey = mcGoTo(address);

                    if (acutalObscuredKey.Equals("NoSearchableBackgroundMapContained"))
                    {
                        GuiMessages.ShowMessage(GuiManager.StringTable.Get("NoSearchableBackgroundMapContained"));
                    }
                    else if (acutalObscuredKey.Trim().Equals(""))
                    {
                        GuiMessages.ShowMessage(GuiManager.StringTable.Get("NoGotoResult"));
                    }
                    break;
                case "GotoButton":
                    string address1 = mcGoTo(((TextBoxTool)ultraToolbarsManager1.Tools["Goto"]).Text);

                    if (address1.Equals("NoSearchableBackgroundMapContained"))
                    {
                        GuiMessages.ShowMessage(GuiManager.StringTable.Get("NoSearchableBackgroundMapContained"));
                    }
                    else if (address1.Trim().Equals(""))
                    {
                        GuiMessages.ShowMessage(GuiManager.StringTable.Get("NoGotoResult"));
                    }
                    break;
                case "ZoomIn":
                    // ZoomIn only switches the click mode; the zoom itself happens when the user
                    // next clicks the map.
                    layoutControl1.ClickType = LayoutClickType.Zoom;
                    break;
                case "ZoomOut":
                    layoutControl1.MaximizedMap.ZoomBack();
                    break;
                case "FitInAll":
                    // With a click column the view is fitted to the click layer rather than to the
                    // whole map.
                    if (_ClickColumn != null)
                        layoutControl1.MaximizedMap.FitInMapElements(new System.Collections.ObjectModel.Collection<MapElement>(new MapElement[] { _ClickMapLayer }));
                    else
                        layoutControl1.MaximizedMap.FitInMap();
                    break;
                case "Select":
                    layoutControl1.ClickType = LayoutClickType.Select;
                    break;
                case "Pan":
                    layoutControl1.ClickType = LayoutClickType.Pan;
                    break;
            }
        }

        private void ultraToolbarsManager1_ToolKeyDown(object sender, ToolKeyEventArgs e)
        {
            if (e.Tool.Key == "Goto")
            {
                if ((e.KeyCode == Keys.Return) || (e.KeyCode == Keys.Enter))
                {
                    TextBoxTool t = (TextBoxTool)e.Tool;

                    string printValue = t.Text;

                    // Blank input is not searched, but the key is still marked handled so Enter
                    // does not also reach the form's KeyDown handler.
                    if (printValue.Trim() != "")
                        ultraToolbarsManager1_ToolClick(this, new ToolClickEventArgs(e.Tool, null));

                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// The Goto box works as a placeholder field: on activation the placeholder text is cleared
        /// and normal text colour restored.
        /// </summary>
        private void ultraToolbarsManager1_BeforeToolActivate(object sender, CancelableToolEventArgs e)
        {
            if (e.Tool.Key == "Goto")
            {
                if (((TextBoxTool)e.Tool).Text == GuiManager.StringTable.Get("tbGoToSearch_ToolTip"))
                {
                    ((TextBoxTool)e.Tool).Text = "";
                    ((TextBoxTool)e.Tool).SharedProps.AppearancesSmall.Appearance.ForeColor = SystemColors.ControlText;
                }
            }
        }

        /// <summary>
        /// On deactivation an empty box gets the placeholder back in grey, which mcGoTo recognises
        /// and skips.
        /// </summary>
        private void ultraToolbarsManager1_AfterToolDeactivate(object sender, ToolEventArgs e)
        {
            if (e.Tool.Key == "Goto")
            {
                if (((TextBoxTool)e.Tool).Text == "")
                {
                    ((TextBoxTool)e.Tool).Text = GuiManager.StringTable.Get("tbGoToSearch_ToolTip");
                    ((TextBoxTool)e.Tool).SharedProps.AppearancesSmall.Appearance.ForeColor = SystemColors.GrayText;
                }
            }
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            if (textBox1.Text != "")
                btnOk.Enabled = true;
        }

        private void frmGetPositionFromMap_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so the form sees keys before its controls; Enter confirms the
            // dialog with OK only while the Goto box is not being edited.
            if (!((TextBoxTool)ultraToolbarsManager1.Tools["Goto"]).IsInEditMode)
            {

                if ((e.KeyCode == Keys.Return) || (e.KeyCode == Keys.Enter))
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
        }
    }
}
