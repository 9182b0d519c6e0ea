/*
 * Hosts one LayoutControl inside the fill panel and lets the user switch between the report's maps
 * with the MapSelector combo box. The combo box has one entry per layout when the report has
 * multiple layouts, or one per bookmark when it uses a single map with bookmarks. Initialize must
 * run first, because it stores the report creator and creates the layout control that the other
 * members dereference. Choosing an entry detaches the current layout and attaches the chosen one;
 * in bookmark mode the one shared layout is reformatted for that bookmark instead. IsDirty and
 * ResetDirtyFlags read and clear the change flags of the same layouts, and BeginUpdateLayout and
 * EndUpdateLayout pause and resume refreshing while the layout is changed from outside.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using Infragistics.Win.UltraWinToolbars;

namespace SymeLor.GeoMarketing.Gui.ReportPresenter
{
    /// <summary>
    /// Zeigt die Karteninhalte der Berichtsvorlage
    /// </summary>
    internal partial class LayoutsEditorControl : UserControl
    {
        /// <summary>
        /// Created in Initialize and disposed in BeforeClose; it shows one layout at a time, the
        /// one attached by showMap.
        /// </summary>
        private LayoutControl _layoutControl;
        private IReportCreator _reportCreator;
        private Size _layoutSizeBeforeUpdate = Size.Empty;
        /// <summary>
        /// Set by EndUpdateLayout in bookmark mode and cleared by the VisibleChanged handler, which
        /// then reapplies the selected bookmark's formatting once.
        /// </summary>
        private bool _updateWhenSetVisible = false;

        /// <summary>
        /// Must match the tool key "MapSelector" given to the combo box tool in
        /// InitializeComponent.
        /// </summary>
        private const string TOOLKEY_MAPSELECTOR = "MapSelector";

        /// <summary>
        /// Konstruktor des Berichts-Editors
        /// </summary>
        public LayoutsEditorControl()
		{
			// Auf "Designer-Unterstützung ist hier erforderlich.
			InitializeComponent();

            //Containerstil auf .NET Standardstil umstellen
            ultraToolbarsManager1.Style = GuiConstants.ContextMenuStyle;
        }

        /// <summary>
        /// Initlaisierung des Benchts-Editors
        /// </summary>
        /// <param name="reportCreator">Bericht</param>
        public void Initialize(IReportCreator reportCreator)
        {
            _reportCreator = reportCreator;

            _layoutControl = new LayoutControl();
            _layoutControl.DoubleClickMaximizeMapAllowed = false;
            pnlFill.Controls.Add(_layoutControl);
            _layoutControl.Location = new System.Drawing.Point(0, 0);
            _layoutControl.Dock = DockStyle.Fill;
            _layoutControl.CheckIsHiddenByMaximizedMdiChild = false;
            _layoutControl.VisibleContextMenuToolKeys = new string[] { "Presentation" };

            _layoutControl.VisibleChanged += new EventHandler(Handle_layoutControl_VisibleChanged);

            // The manager raises this event for its tools generally, so the handler filters on the
            // selector key.
            ultraToolbarsManager1.ToolValueChanged += new ToolEventHandler(Handle_ultraToolbarsManager1_ToolValueChanged);

            ComboBoxTool MapSelector = (ComboBoxTool)ultraToolbarsManager1.Tools[TOOLKEY_MAPSELECTOR];
            MapSelector.DropDownStyle = Infragistics.Win.DropDownStyle.DropDownList;
            // Cleared so that only the entries built below are listed.
            MapSelector.ValueList.ValueListItems.Clear();

            //Liste der verfügbaren Einträge auffüllen
            if (_reportCreator.ReportMapType == ReportMapType.MultipleLayouts)
            {
                for (int i = 0; i < _reportCreator.Layouts.Length; i++)
                {
                    // Entries are numbered from 1 for display while the combo index stays
                    // zero-based, so entry i maps to Layouts[i]; for example, three layouts give
                    // the strings for "1", "2" and "3" at indexes 0 to 2.
                    MapSelector.ValueList.ValueListItems.Add(GuiManager.StringTable.Get("ReportPresenter_Map", (i + 1).ToString()));
                }
            }
            else if (_reportCreator.ReportMapType == ReportMapType.MapWithBookmarks)
            {
                MapBookmarksContainer MapWithBookmarks = _reportCreator.GetMapWithBookmarks();
                for (int i = 0; i < MapWithBookmarks.Bookmarks.Length; i++)
                {
                    // Bookmark names are listed in array order, so the combo index equals the
                    // bookmark index later passed to FormatLayoutForBookmark.
                    MapSelector.ValueList.ValueListItems.Add(MapWithBookmarks.Bookmarks[i].Name);
                }
            }

            //Wenn es Einträge gibt wird der erste gewählt und angezeigt
            if (MapSelector.ValueList.ValueListItems.Count > 0)
            {
                MapSelector.SelectedIndex = 0;
                // For any other map type the list stays empty and no layout is attached.
                showMap(0);
            }
            //Ist nur ein Element vorhanden kann eine Auswahl nicht ausgwählt werden und die Toolbar wird versteckt
            if (MapSelector.ValueList.ValueListItems.Count == 1)
            {
                // With exactly one entry there is nothing to choose, so the selector is hidden;
                // that single map has already been shown above.
                MapSelector.SharedProps.Visible = false;
            }
        }
        

        /// <summary>
        /// Aktivierung von Kartenbericht/Markt-Vorbereitung 
        /// </summary>
        public void Activate(bool activate)
        {
            if (activate)
            {
                // Registers this editor's layout control as the external active layout control on
                // the shared accessor; deactivation clears that reference again.
                GuiComponentAccessor.Instance.ExternalActiveLayoutControl = _layoutControl;
            }
            else
            {
                GuiComponentAccessor.Instance.ExternalActiveLayoutControl = null;
            }
        }

        /// <summary>
        /// Vor dem Schließen aufrufen
        /// </summary>
        public void BeforeClose()
        {
            //Verknüpfung zum LayoutControl trennen
            GuiComponentAccessor.Instance.ExternalActiveLayoutControl = null;
            // Detaches only when a layout is attached, as showMap also does, then disposes the
            // control, so it must not be used afterwards.
            if (_layoutControl.ApiLayout != null)
                _layoutControl.DetachLayout();

            _layoutControl.Dispose();
        }

        /// <summary>
        /// Gibt an ob eine Layout geändert wurde und gespeichert werden muss
        /// </summary>
        public bool IsDirty
        {
            get
            {
                if (_reportCreator.ReportMapType == ReportMapType.MultipleLayouts)
                {
                    // Dirty as soon as any one layout reports a change; with no layouts the loop
                    // ends and false is returned below.
                    for (int i = 0; i < _reportCreator.Layouts.Length; i++) { if (_reportCreator.Layouts[i].IsDirty) { return true; } }
                }
                else if (_reportCreator.ReportMapType == ReportMapType.MapWithBookmarks)
                {
                    // Bookmark mode has one shared layout, so its flag alone decides.
                    return _reportCreator.GetMapWithBookmarks().Map.Layout.IsDirty;
                }

                return false;
            }
        }

        /// <summary>
        /// Setzt die Änderungsmarkierungen der Layouts zurück
        /// </summary>
        public void ResetDirtyFlags()
        {
            if (_reportCreator.ReportMapType == ReportMapType.MultipleLayouts)
            {
                for (int i = 0; i < _reportCreator.Layouts.Length; i++) 
                {
                    // Clears both the inner layout's dirty state and the wrapper's local flag for
                    // each layout.
                    _reportCreator.Layouts[i].InternalLayout.ResetDirty();
                    _reportCreator.Layouts[i].IsLocalDirty = false;
                }
            }
            else if (_reportCreator.ReportMapType == ReportMapType.MapWithBookmarks)
            {
                _reportCreator.GetMapWithBookmarks().Map.Layout.InternalLayout.ResetDirty();
                _reportCreator.GetMapWithBookmarks().Map.Layout.IsLocalDirty = false;
            }
        }

        #region Layout-Vorbereitung

        /// <summary>
        /// Layout vorbereiten, bevor Änderungen vorgenommen werden
        /// </summary>
        /// <param name="layout"></param>
        public void BeginUpdateLayout(SymeLor.GeoMarketing.Api.Layout layout)
        {
            // Pauses refresh and size handling only when the layout being updated is the one
            // currently attached; otherwise nothing happens.
            if (_layoutControl != null && _layoutControl.ApiLayout != null && _layoutControl.ApiLayout.Equals(layout))
            {
                _layoutControl.RefreshEnabled = false;
                _layoutControl.SizeChangedHandlerEnabled = false;
            }
        }

        /// <summary>
        /// Layout nach Vorbereitung wieder aktivieren
        /// </summary>
        public void EndUpdateLayout()
        {
            // Re-enables refresh and size handling unconditionally, even if BeginUpdateLayout
            // skipped pausing them for another layout.
            if (_layoutControl != null)
            {
                // In bookmark mode the outside update may have changed the shared layout, so the
                // selected bookmark's formatting is reapplied the next time this control becomes
                // visible.
                if (_reportCreator.ReportMapType == ReportMapType.MapWithBookmarks) _updateWhenSetVisible = true;
                _layoutControl.RefreshEnabled = true;
                _layoutControl.SizeChangedHandlerEnabled = true;
            }

        }

        #endregion

        #region private methods
        
        /// <summary>
        /// Anzeige eines Layout ohe GRenzen und/oder Titel (und an den index übergebenes Bookmark)
        /// </summary>
        /// <param name="index"></param>
        private void showMap(int index)
        {
            // Any attached layout is detached first so that only one is attached at a time.
            if (_layoutControl.ApiLayout != null) _layoutControl.DetachLayout();
            if (_reportCreator.ReportMapType == ReportMapType.MultipleLayouts)
            {
                _layoutControl.AttachLayout(_reportCreator.Layouts[index]);
                _layoutControl.ActivateFirstMap();
            }
            else if (_reportCreator.ReportMapType == ReportMapType.MapWithBookmarks)
            {
                // Dirty state is read before formatting because FormatLayoutForBookmark changes
                // the shared layout; if it was clean before, the flags are reset so that switching
                // bookmarks alone is not reported as an unsaved change.
                bool isLayoutDirty = IsDirty;
                MapBookmarksContainer MapWithBookmarks = _reportCreator.GetMapWithBookmarks(); 
                _reportCreator.FormatLayoutForBookmark(index);
                if (!isLayoutDirty) ResetDirtyFlags();
                _layoutControl.AttachLayout(MapWithBookmarks.Map.Layout);
                _layoutControl.ActivateFirstMap();
            }
        }

        /// <summary>
        /// Index des aktuell samgezeigten Layouts herausfinden
        /// </summary>
        /// <returns>Layoutindex oder -1, wenn es keines gibt</returns>
        private int getSelectedMapIndex()
        {
            ComboBoxTool MapSelector = (ComboBoxTool)ultraToolbarsManager1.Tools[TOOLKEY_MAPSELECTOR];
            // SelectedIndex is -1 when no entry is selected.
            return MapSelector.SelectedIndex;
        }
        #endregion

        #region event handling
        /// <summary>
        /// Laden des korrekten Layouts wenn das MdiKind wieder sichtbar wird. Nur für MapsOnePage
        /// </summary>
        private void Handle_layoutControl_VisibleChanged(object sender, EventArgs e)
        {
            // Checks this control's own visibility, not the layout control's; the flag limits this
            // to one update after EndUpdateLayout.
            if (this.Visible && _updateWhenSetVisible && _reportCreator.ReportMapType == ReportMapType.MapWithBookmarks)
            {
                _reportCreator.FormatLayoutForBookmark(getSelectedMapIndex());
                // The reformatting is always treated as no change here, unlike showMap, which
                // keeps a dirty state that existed before.
                ResetDirtyFlags();
                _updateWhenSetVisible = false;
            }
        }

        /// <summary>
        /// Anzeige des gewählten Layout im Kartenassistenten
        /// </summary>
        private void Handle_ultraToolbarsManager1_ToolValueChanged(object sender, ToolEventArgs e)
        {
            if (e.Tool.Key == TOOLKEY_MAPSELECTOR)
            {
                // The index is read back from the tool itself rather than from the event
                // arguments.
                showMap(getSelectedMapIndex());
            }
        }
        #endregion

    }
}
