/*
 * Edits the entries and per-layer legend texts of a map legend element in a layout, and keeps the
 * edits in _data until AssignSettingsToLayoutElement writes them back inside one layout
 * transaction. Init fills the checked list with the element's legend items and hands the same
 * items to _data in list order, so list index i and _data index i name the same entry; reorders,
 * check changes and text edits update both and report to DirtyChecker. Selecting an entry puts the
 * free text header or a lazily created legend control into pnlLegendContainer and raises
 * MinSizeChanged. Events from these controls copy their settings into
 * _data.PresentationDescriptions at the entry's index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Gui.Presentations.Cluster;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    internal partial class LayoutLegendContentControl : UserControl
    {
        #region Constants (4)

        /// <summary>
        /// Lower bound for the width that showLegend reports: it takes the larger of this value and
        /// the shown control's minimum width, so a narrow control never shrinks the host below 220
        /// pixels.
        /// </summary>
        private const int DEF_MIN_WIDTH = 220;
        /// <summary>
        /// Base height that showLegend adds on top of the shown control's minimum height, together
        /// with a 15 pixel margin; with no control shown it is the whole reported minimum height.
        /// </summary>
        private const int DEF_MIN_HEIGHT = 200;
        /// <summary>
        /// Positions in the font and alignment arrays handed to the category format dialog and read
        /// back from it: 0 to 2 are the three heading levels and 3 is the default text.
        /// </summary>
        internal const int CAT_INX_HEADING1 = 0;
        internal const int CAT_INX_HEADING2 = 1;
        internal const int CAT_INX_HEADING3 = 2;
        internal const int CAT_INX_DEFAULT = 3;
        /// <summary>
        /// Length of those arrays; it must stay one above the highest CAT_INX value, or the dialog
        /// arrays lose their last slot.
        /// </summary>
        internal const int CAT_COUNT = 4;
        /// <summary>
        /// Style combo index of the individual style, the fifth entry Init adds;
        /// getFontComboIndexFromHeadingLevel returns the same value 4 for that style.
        /// </summary>
        private const int INX_INDIVIDUAL_FONT = 4;

        #endregion Constants

        #region Fields (26)

        /// <summary>
        /// Template font for new free texts and for free texts switched to the individual style;
        /// each of them gets its own RgFont built from it, and this control disposes the template
        /// in Dispose.
        /// </summary>
        private Font _defaultFreeTextFont = new Font("Arial", 12f);
        /// <summary>
        /// One label reused by showInfo to show a message in the legend panel in place of a legend
        /// control; it is disposed with this control.
        /// </summary>
        private Label _lblInfo = new Label();
        /// <summary>
        /// While false, handle_ckbAll_CheckedChanged returns at once, so setting ckbAll's state
        /// from code does not check or uncheck every entry in turn.
        /// </summary>
        private bool _ckbAllHandlerEnabled = true;
        /// <summary>
        /// While false, handle_cklbLegendItems_ItemCheck returns at once, so check changes made by
        /// code are not taken as visibility edits of _data.
        /// </summary>
        private bool _cklbLegendItemsHandlerEnabled = true;

        // data
        private MapLegendElement _initialLegendElement;

        // legend controls
        private LegendControl _defaultLegendControl;
        /// <summary>
        /// This field and the other legend control fields are filled on first access by the
        /// matching properties, which also subscribe to their events; until then they stay null,
        /// which Dispose checks before disposing each of them.
        /// </summary>
        private PortfolioLegendControl _portfolioLegendControl;
        private LayoutChartLegendControl _chartLegendControl;
        private CategoryLegendControl _categoryLegendControl;
        private DotDensityLegendControl _dotDensityLegendControl;
        private Symbol3DPortfolioLegendControl _sym3DLegendControl;
        private ClusterLegendControl _clusterLegendControl;
        /// <summary>
        /// Header with the free text box and the style combo, created in the constructor and shown
        /// in the panel whenever a free text entry is selected.
        /// </summary>
        private LayoutLegendContentIndividualHeaderControl _individualHeaderControl;
        private SymeLor.GeoMarketing.Gui.Presentations.CommonControls.IndividualLegendControl _individualLegendControl;
        /// <summary>
        /// Working copy of the legend: the items plus presentation types and descriptions at
        /// matching indices, and the heading and default fonts and alignments. It is handed to
        /// DirtyChecker on every edit and as initial data after Init and after writing back.
        /// </summary>
        private LayoutLegendContentData _data;

        #endregion Fields

        #region Methods (38)

        // Protected Methods (1) 

        protected override void Dispose(bool disposing)
        {
            // components owns designer-created components such as toolTip1.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                // The legend controls are disposed one by one here because at most one of them
                // sits in pnlLegendContainer at a time, and a control outside the Controls
                // collection is not disposed together with this control.
                if (_defaultLegendControl != null) { _defaultLegendControl.Dispose(); }
                if (_portfolioLegendControl != null) { _portfolioLegendControl.Dispose(); }
                if (_chartLegendControl != null) { _chartLegendControl.Dispose(); }
                if (_categoryLegendControl != null) { _categoryLegendControl.Dispose(); }
                if (_dotDensityLegendControl != null) { _dotDensityLegendControl.Dispose(); }
                if (_sym3DLegendControl != null) { _sym3DLegendControl.Dispose(); }
                if (_clusterLegendControl != null) { _clusterLegendControl.Dispose(); }
                if (_individualLegendControl != null) { _individualLegendControl.Dispose(); }
                if (_individualHeaderControl != null) { _individualHeaderControl.Dispose(); }
                // The info label and the template font are created by this control and belong to
                // it alone.
                _lblInfo.Dispose();
                _defaultFreeTextFont.Dispose();
            }
            base.Dispose(disposing);
        }

        // Public Methods (3) 

        public LayoutLegendContentControl()
        {
            // InitializeComponent must run first, since every handler below attaches to a control
            // it creates.
            InitializeComponent();
            // The header is created here and not on first use, because its text box and combo
            // events are wired a few lines below.
            _individualHeaderControl = new LayoutLegendContentIndividualHeaderControl();

            // The list's drag, drop and mouse handlers are wired in InitializeComponent;
            // selection, check and button handlers are wired here.
            cklbLegendItems.SelectedIndexChanged += new EventHandler(handle_cklbLegendItems_SelectedIndexChanged);
            cklbLegendItems.ItemCheck += new ItemCheckEventHandler(handle_cklbLegendItems_ItemCheck);
            btnUp.Click += new EventHandler(handle_btnUp_Click);
            btnDown.Click += new EventHandler(handle_btnDown_Click);
            btnNewFreeText.Click += new EventHandler(handle_btnNewFreeText_Click);
            btnRemoveFreeText.Click += new EventHandler(handle_btnRemoveFreeText_Click);
            btnFormatCategories.Click += new EventHandler(handle_btnFormatCategories_Click);
            btnShowPresentation.Click += new EventHandler(handle_btnShowPresentation_Click);

            // Releasing Enter in the text box and leaving the box both write its text into the
            // selected list entry and into _data.
            _individualHeaderControl.FreeTextBox.KeyUp += new KeyEventHandler(handle_tbFreeText_KeyUp);
            _individualHeaderControl.FreeTextBox.Leave += new EventHandler(handle_tbFreeText_Leave);
            // Also raised when selectedLegendItemChanged sets the combo from the selected item;
            // the handler then finds the style unchanged and returns without a data change.
            _individualHeaderControl.FontComboBox.SelectedIndexChanged += new EventHandler(handle_cbFont_SelectedIndexChanged);
            ckbAll.CheckedChanged += new EventHandler(handle_ckbAll_CheckedChanged);

            // Fixed size and centred text, since showInfo docks the label to fill the panel.
            _lblInfo.AutoSize = false;
            _lblInfo.TextAlign = ContentAlignment.MiddleCenter;

            initStrings();
        }

        /// <summary>
        /// Loads the legend element into the list and into _data and selects a starting entry; a
        /// null element leaves everything as it was. An exception inside is swallowed, and the
        /// finally block re-enables the check handler, reactivates DirtyChecker and gives it _data
        /// as initial data, so the loaded state counts as unchanged.
        /// </summary>
        public void Init(MapLegendElement legendElement)
        {
            if (legendElement == null)
            {
                return;
            }
            DirtyChecker.IsActive = false; // to avoid any further data changes

            // Adding entries with a check state and setting the selection below must not be taken
            // as user edits.
            _cklbLegendItemsHandlerEnabled = false; // block reactions until init is complete
            // Parent can be null when Init runs before this control is placed in a container; then
            // no cursor is changed.
            if (Parent != null)
            {
                Parent.Cursor = Cursors.WaitCursor;
            }
            try
            {
                // Kept for the later lookups of map elements and layers and for writing the
                // settings back.
                _initialLegendElement = legendElement;
                RgMapLegendItem[] sourceItems = legendElement.GetLegendItems();

                // remove invisible maplayers
                cklbLegendItems.Items.Clear();
                // Keeps an item when its key finds a map element that is not a MapTile, or when it
                // is a free text; any other item is left out of the list and so out of _data.
                // Example: items [layer A, tile T, free text F, item with a key that finds
                // nothing] give the list [A, F].
                for (int i = 0; i < sourceItems.Length; i++)
                {
                    RgMapLegendItem item = sourceItems[i];
                    // The element is searched from the map's element root by the item's
                    // MapItemKey.
                    MapElement mapElement = legendElement.Map.ElementRoot.SearchElementByKey(item.MapItemKey);
                    if (mapElement != null && !(mapElement is MapTile))
                    {
                        // The item's Visible flag becomes its initial check state, so the check
                        // boxes show which entries the legend draws.
                        cklbLegendItems.Items.Add(item, item.Visible);
                    }
                    else if (item.Type == RgMapLegendItemType.FreeText)
                    {
                        cklbLegendItems.Items.Add(item, item.Visible);
                    }
                }

                // Cleared first because Init may run more than once. The five entries are added in
                // the order getHeadingLevelFromFontComboIndex expects: 0 to 2 for the headings, 3
                // for the default text, 4 for the individual style.
                _individualHeaderControl.FontComboBox.Items.Clear();
                _individualHeaderControl.FontComboBox.Items.Add(GuiStrings.LegendFontHeading1);
                _individualHeaderControl.FontComboBox.Items.Add(GuiStrings.LegendFontHeading2);
                _individualHeaderControl.FontComboBox.Items.Add(GuiStrings.LegendFontHeading3);
                _individualHeaderControl.FontComboBox.Items.Add(GuiStrings.LegendFontDefault);
                _individualHeaderControl.FontComboBox.Items.Add(GuiStrings.LegendFontIndividual);

                // _data receives the items kept in the list, in list order, so list and data
                // indices match.
                RgMapLegendItem[] listedItems = new RgMapLegendItem[cklbLegendItems.Items.Count];
                for (int i = 0; i < listedItems.Length; i++)
                {
                    // Entries are read back from the list rather than from sourceItems, since the
                    // filter above dropped some of them.
                    listedItems[i] = (RgMapLegendItem)cklbLegendItems.Items[i];
                }
                // _data receives exactly the listed items, so its item count equals the list's
                // entry count from here on.
                _data.Init(_initialLegendElement, listedItems);

                // init all check box
                initSelectedLegendItem();
                // The selection set just above raises SelectedIndexChanged, which shows the
                // matching legend; ckbAll is then derived from the check states loaded from the
                // items.
                updateAllCheckBox();
            }
            catch
            {
                // nothing
            }
            finally
            {
                // Runs after success and after a swallowed exception alike, so the check handler
                // and the dirty tracking are never left switched off.
                _cklbLegendItemsHandlerEnabled = true;
                DirtyChecker.IsActive = true; // set again after Init is complete
                DirtyChecker.SetInitialData(_data);

                if (Parent != null)
                {
                    Parent.Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Writes the items, fonts and alignments from _data into the legend element, and the
        /// settings of the legend control now shown into the selected layer's active presentation,
        /// all in one layout transaction. Without a legend element from Init it does nothing; on an
        /// exception the transaction is rolled back and the method returns quietly.
        /// </summary>
        public void AssignSettingsToLayoutElement()
        {
            if (_initialLegendElement == null)
            {
                return;
            }

            // The string is the name given to the transaction.
            _initialLegendElement.Layout.StartTransaction("TA_LegendSettings");
            try
            {
                // The items carry order, visibility, texts and heading levels as edited in this
                // control.
                _initialLegendElement.SetLegendItems(_data.Items);
                _initialLegendElement.SetHeading1Font(_data.Heading1Font);
                _initialLegendElement.SetHeading2Font(_data.Heading2Font);
                _initialLegendElement.SetHeading3Font(_data.Heading3Font);
                _initialLegendElement.SetNormalFont(_data.NormalFont);

                // Alignments are plain values set as properties, while the fonts go through setter
                // methods.
                _initialLegendElement.Heading1Alignment = _data.Heading1Alignment;
                _initialLegendElement.Heading2Alignment = _data.Heading2Alignment;
                _initialLegendElement.Heading3Alignment = _data.Heading3Alignment;
                _initialLegendElement.NormalAlignment = _data.NormalAlignment;

                // Only the selected layer's presentation is written here, and its settings come
                // from the legend control currently shown, not from
                // _data.PresentationDescriptions.
                assignMapLayerLegendSettings();

                // The written state becomes DirtyChecker's new initial data, so the editor no
                // longer counts as changed once the transaction commits.
                DirtyChecker.SetInitialData(_data);
                _initialLegendElement.Layout.CommitTransaction();
            }
            catch (Exception)
            {
                // Rolling back undoes whatever part of the items, fonts and layer settings was
                // already written before the exception.
                _initialLegendElement.Layout.RollbackTransaction();
                return;
            }

        }

        /// <summary>
        /// Reports whether the free text box, or a text box inside the legend control for the
        /// selected layer's active presentation, has the focus. Each branch reads the lazy
        /// property, so asking creates that control if it does not exist yet. A free text entry
        /// without focus, an individual presentation and an unknown type give false.
        /// </summary>
        public bool HasAnyTextboxFocus()
        {
            // free text
            if (_individualHeaderControl.FreeTextBox.Focused)
            {
                return true;
            }

            // maplayer
            MapLayer selectedMapLayer = getSelectedMapLayer();
            // A free text or any other entry that is not a map item has no layer here.
            if (selectedMapLayer == null)
            {
                // e.g. ist th a freetext item
                return false;
            }

            // The mapping of presentation types to controls must stay the same as in
            // showSelectedMapLayerLegend, which picks the same control for each type; a mismatch
            // would ask a control that is not shown.
            switch (selectedMapLayer.Presentations.ActivePresentation.Type)
            {
                case LayerPresentationType.Individual:
                    return false;
                case LayerPresentationType.Simple:
                    return DefaultLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.Prism:
                    return DefaultLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.Charts:
                    return ChartLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.Grid:
                    return DefaultLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.Portfolio:
                    return PortfolioLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.Characteristics:
                    return CategoryLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.Symbol:
                    return DefaultLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.SymbolPortfolio:
                    return PortfolioLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.DotDensity:
                    return DotDensityLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.ABC:
                    return DefaultLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.ABCLimited:
                    return DefaultLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.DistanceToNextLocation:
                    return DefaultLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.DistanceToMatchedLocation:
                    return DefaultLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.Radial:
                    return DefaultLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.MatchedRadial:
                    return DefaultLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.StarDistances:
                    return DefaultLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.StarCharacteristics:
                    return CategoryLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.RubiniDistances:
                    return DefaultLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.RubiniCharacteristics:
                    return CategoryLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.Pictogram:
                    return DefaultLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.Symbol3DPortfolio:
                    return Symbol3DLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.Delaunay:
                    return DefaultLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.Stream:
                    return CategoryLegendControl.HasAnyTextboxFocus();
                case LayerPresentationType.Cluster:
                    return ClusterLegendControl.HasAnyTextboxFocus();
                default:
                    return false;
            }
        }

        public void UpdateDirtyState()
        {
            // nothing yet
        }

        /// <summary>
        /// Refreshes the shown legend after a layer rename, but only when the renamed layer is the
        /// one behind the selected entry and its active presentation is Cluster; every other case
        /// returns without change.
        /// </summary>
        public void UpdateAfterLayerNameChanged(Layer layer)
        {
            MapLayer selectedMapLayer = getSelectedMapLayer();
            if (selectedMapLayer == null)
            {
                return;
            }
            // Layers are compared with Equals against the selected map layer's Layer.
            if (!selectedMapLayer.Layer.Equals(layer))
            {
                return;
            }

            // at the moment, only cluster needs update here
            LayerPresentationType type = selectedMapLayer.Presentations.ActivePresentation.Type;
            if (type == LayerPresentationType.Cluster)
            {
                // update in LegendControl
                ClusterLegendControl.UpdateDefaultText();
            }
        }

        // Private Methods (34) 

        private void initStrings()
        {
            // Tooltips come from GuiStrings; btnShowPresentation gets its tooltip later in
            // updateShowPresentationButton, since that text names the selected layer.
            toolTip1.SetToolTip(btnUp, GuiStrings.LayoutLegendControl_Tooltip_btnUp);
            toolTip1.SetToolTip(btnDown, GuiStrings.LayoutLegendControl_Tooltip_btnDown);
            toolTip1.SetToolTip(btnNewFreeText, GuiStrings.LayoutLegendControl_Tooltip_btnNewFreeText);
            toolTip1.SetToolTip(btnRemoveFreeText, GuiStrings.LayoutLegendControl_Tooltip_btnRemoveFreeText);
            toolTip1.SetToolTip(btnFormatCategories, GuiStrings.LayoutLegendControl_Tooltip_btnFont);
        }

        /// <summary>
        /// Shows the icon of the selected layer's active presentation on btnShowPresentation and
        /// names the layer in its tooltip. With no layer selected it returns and keeps the last
        /// image and tooltip; selectedLegendItemChanged disables the button in that case.
        /// </summary>
        private void updateShowPresentationButton()
        {
            MapLayer selectedMapLayer = getSelectedMapLayer();
            if (selectedMapLayer == null)
            {
                return;
            }
            btnShowPresentation.Image = GuiTools.GetPresentationImage(selectedMapLayer.Presentations.ActivePresentation.Type);
            // The tooltip text is looked up by key in the string table and formatted with the
            // layer name.
            toolTip1.SetToolTip(btnShowPresentation, GuiManager.StringTable.Get("LayoutLegendControl_Tooltip_btnShowPresentation", selectedMapLayer.Layer.Name));
        }

        /// <summary>
        /// Sets ckbAll from the list: no checked entries give Unchecked, all checked give Checked,
        /// anything between gives Indeterminate. Example: 3 of 5 checked gives Indeterminate; an
        /// empty list has zero checked entries and gives Unchecked. The flag keeps the state change
        /// from checking or unchecking every entry.
        /// </summary>
        private void updateAllCheckBox()
        {
            _ckbAllHandlerEnabled = false;
            if (cklbLegendItems.CheckedItems.Count == 0)
            {
                ckbAll.CheckState = CheckState.Unchecked;
            }
            else if (cklbLegendItems.CheckedItems.Count == cklbLegendItems.Items.Count)
            {
                ckbAll.CheckState = CheckState.Checked;
            }
            else
            {
                ckbAll.CheckState = CheckState.Indeterminate;
            }
            _ckbAllHandlerEnabled = true;
        }

        /// <summary>
        /// Selects the first map item whose layer is the map's work layer, else the first entry.
        /// Setting SelectedIndex raises SelectedIndexChanged, which shows the selected entry's
        /// legend; an empty list gets the selection handler called directly.
        /// </summary>
        private void initSelectedLegendItem()
        {
            // An empty list cannot take a selection, so the selection handler is called directly;
            // it disables the buttons and clears the legend panel.
            if (cklbLegendItems.Items.Count == 0)
            {
                // no legend items
                selectedLegendItemChanged();
                return;
            }

            // Always select work layer category by default
            for (int i = 0; i < cklbLegendItems.Items.Count; i++)
            {
                RgMapLegendItem item = (RgMapLegendItem)cklbLegendItems.Items[i];

                // Free texts are skipped, as only map items can stand for the work layer. The
                // element is looked up again by key because the list holds legend items, not map
                // elements.
                if (item.Type == RgMapLegendItemType.MapItem)
                {
                    MapElement mapElement = _initialLegendElement.Map.ElementRoot.SearchElementByKey(item.MapItemKey);
                    if (mapElement != null && mapElement is MapLayer)
                    {
                        MapLayer mapLayer = mapElement as MapLayer;
                        // The first work layer found wins; later entries are not checked.
                        if (mapLayer.IsWorkLayer)
                        {
                            // found - select
                            cklbLegendItems.SelectedIndex = i;
                            return;
                        }
                    }
                }
            }

            // defualt fallback
            cklbLegendItems.SelectedIndex = 0;
        }
        /// <summary>
        /// Rebuilds the content data in the order of the list items. Existing items keep
        /// their presentation data, new and free text items get none.
        /// </summary>
        private void updateContentData_LegendItemsChanged()
        {
            // Three parallel lists are rebuilt in list order, so index i of each of _data's arrays
            // again names the list entry at index i.
            List<RgMapLegendItem> items = new List<RgMapLegendItem>();
            List<LayerPresentationType> presTypes = new List<LayerPresentationType>();
            List<object> presDescs = new List<object>();

            for (int i = 0; i < cklbLegendItems.Items.Count; i++)
            {
                RgMapLegendItem item = (RgMapLegendItem)cklbLegendItems.Items[i];
                // Free texts never carry presentation data; they are taken from the list with an
                // Undefined type and a null description.
                if (item.Type == RgMapLegendItemType.FreeText)
                {
                    // A free text with a heading or default style takes its font from the legend's
                    // category fonts, so its own font is cleared; only individual texts keep one.
                    if (item.HeadingLevel != LegendTextStyle.Individual)
                    {
                        item.Font = null;
                    }
                    // maintain information
                    items.Add(item);
                    presTypes.Add(LayerPresentationType.Undefined);
                    presDescs.Add(null);
                    continue;
                }

                // Map items are matched to _data by MapItemKey with a linear search, and the first
                // match wins. Example: list [B, free text F, A] with _data [A, B] gives items [B
                // from _data, F, A from _data], with the presentation data of B and A carried
                // along.
                int dataIndex = -1;
                for (int j = 0; j < _data.Items.Length; j++)
                {
                    if (_data.Items[j].MapItemKey == item.MapItemKey)
                    {
                        dataIndex = j;
                        break;
                    }
                }

                if (dataIndex == -1)
                {
                    // maintain information because layer is new (since the last Init())
                    items.Add(item);
                    // An item not found in _data gets an Undefined type and a null description,
                    // like a free text.
                    presTypes.Add(LayerPresentationType.Undefined);
                    presDescs.Add(null);
                }
                else
                {
                    // found - maintain data
                    items.Add(_data.Items[dataIndex]);
                    presTypes.Add(_data.PresentationTypes[dataIndex]);
                    presDescs.Add(_data.PresentationDescriptions[dataIndex]);
                }
            }

            // All three arrays are replaced together; an item removed from the list leaves no
            // entry behind in _data.
            _data.Items = items.ToArray();
            _data.PresentationTypes = presTypes.ToArray();
            _data.PresentationDescriptions = presDescs.ToArray();

            DirtyChecker.DataChanged(_data); // changes because of moving or removing text
        }

        /// <summary>
        /// Writes a visibility change into the _data item at the given list index; an index outside
        /// _data's items is ignored. It relies on list and _data sharing indices.
        /// </summary>
        private void updateContentData_LegendItemVisibilityChanged(int itemIndex, bool visible)
        {
            if (itemIndex < 0 || itemIndex >= _data.Items.Length)
            {
                return;
            }

            // The item is changed in place in _data's array, then reported as a data change.
            _data.Items[itemIndex].Visible = visible;
            DirtyChecker.DataChanged(_data);
        }

        /// <summary>
        /// Returns the index of the first _data item whose MapItemKey equals the key, or -1 when
        /// none does; the string comparison with == is ordinal.
        /// </summary>
        private int findInContentData(string mapLayerKey)
        {
            for (int i = 0; i < _data.Items.Length; i++)
            {
                if (_data.Items[i].MapItemKey == mapLayerKey)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Maps a style combo index to a text style: 0 to 2 give Heading1 to Heading3, 3 gives
        /// Default, and any other value, including -1 for no selection, gives Individual.
        /// </summary>
        private LegendTextStyle getHeadingLevelFromFontComboIndex(int index)
        {
            switch (index)
            {
                case 0:
                    return LegendTextStyle.Heading1;
                case 1:
                    return LegendTextStyle.Heading2;
                case 2:
                    return LegendTextStyle.Heading3;
                case 3:
                    return LegendTextStyle.Default;
                default:
                    return LegendTextStyle.Individual;
            }
        }

        /// <summary>
        /// Inverse of getHeadingLevelFromFontComboIndex. Switching on the integer value sends any
        /// other style value to the default branch, which shows it as the individual entry at index
        /// 4.
        /// </summary>
        private int getFontComboIndexFromHeadingLevel(LegendTextStyle level)
        {
            switch ((int)level)
            {
                case (int)LegendTextStyle.Individual:
                    return 4;
                case (int)LegendTextStyle.Default:
                    return 3;
                case (int)LegendTextStyle.Heading1:
                    return 0;
                case (int)LegendTextStyle.Heading2:
                    return 1;
                case (int)LegendTextStyle.Heading3:
                    return 2;
                default: // deprecated
                    return 4;
            }
        }

        /// <summary>
        /// Puts the editor for the selected entry into pnlLegendContainer: the free text header, an
        /// empty panel when no layer is behind the entry, or the legend control for the layer's
        /// active presentation. Each control is filled from the description the layer's
        /// presentation returns now, not from _data; when the presentation reports its columns as
        /// not valid, a message takes the place of the control.
        /// </summary>
        private void showSelectedMapLayerLegend()
        {
            // The free text check comes first, as a free text has no layer and would otherwise
            // clear the panel.
            if (isFreeTextItemSelected() == true)
            {
                showLegend(_individualHeaderControl);
                return;
            }

            MapLayer selectedMapLayer = getSelectedMapLayer();
            if (selectedMapLayer == null)
            {
                // no mw selected - nothing to show
                showLegend(null);
                return;
            }

            // The type is read once and decides which control and which description type are used.
            LayerPresentationType activePresentation = selectedMapLayer.Presentations.ActivePresentation.Type;
            switch (activePresentation)
            {
                case LayerPresentationType.Individual:
                    IndividualLegendControl.Init(selectedMapLayer);
                    showLegend(IndividualLegendControl);
                    break;

                case LayerPresentationType.Simple:
                    // Invalid columns show InfoText_CannotShowLegend in the panel instead of a
                    // legend control.
                    if (!selectedMapLayer.Presentations.Simple.IsColumnValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    SimplePresentationDescription simpleDesc = selectedMapLayer.Presentations.Simple.GetDescription();
                    // Range-based presentations also pass the number of objects per range, counted
                    // on the layer with the description's column key, ranges and bounds mode; the
                    // control receives them along with the description.
                    DefaultLegendControl.Init(simpleDesc, selectedMapLayer.CountObjectsInRanges(simpleDesc.ColumnKey, simpleDesc.Ranges, simpleDesc.RangeBoundsMode));
                    showLegend(DefaultLegendControl);
                    break;

                case LayerPresentationType.Prism:
                    if (!selectedMapLayer.Presentations.Prism.IsColumnValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    PrismPresentationDescription prismDesc = selectedMapLayer.Presentations.Prism.GetDescription();
                    DefaultLegendControl.Init(prismDesc, selectedMapLayer.CountObjectsInRanges(prismDesc.ColumnKey, prismDesc.Ranges, prismDesc.RangeBoundsMode));
                    showLegend(DefaultLegendControl);
                    break;

                case LayerPresentationType.Charts:
                    if (!selectedMapLayer.Presentations.Charts.ColumnsValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    ChartPresentationDescription15 chartsDesc = selectedMapLayer.Presentations.Charts.GetData();
                    // Charts read their description with GetData rather than GetDescription.
                    ChartLegendControl.Init(chartsDesc);
                    showLegend(ChartLegendControl);
                    break;

                case LayerPresentationType.Grid:
                    if (!selectedMapLayer.Presentations.Grid.IsColumnValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    GridPresentationDescription gridDesc = selectedMapLayer.Presentations.Grid.GetDescription();
                    // Grid passes its description without object counts.
                    DefaultLegendControl.Init(gridDesc);
                    showLegend(DefaultLegendControl);
                    break;

                case LayerPresentationType.Portfolio:
                    if (!selectedMapLayer.Presentations.Portfolio.ColumnsValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    PortfolioPresentationDescription portfolioDesc = selectedMapLayer.Presentations.Portfolio.GetDescription();
                    // Portfolio and SymbolPortfolio share PortfolioLegendControl and the
                    // PortfolioPresentationDescription type.
                    PortfolioLegendControl.Init(portfolioDesc);
                    showLegend(PortfolioLegendControl);
                    break;

                case LayerPresentationType.Characteristics:
                    if (!selectedMapLayer.Presentations.Characteristics.IsColumnValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    CharacteristicsPresentationDescription characteristicsDesc = selectedMapLayer.Presentations.Characteristics.GetDescription();
                    // Characteristics also hand the control preview lines that the presentation
                    // computes from the same description.
                    ValueBasedRendererDataPreviewLine[] lines = selectedMapLayer.Presentations.Characteristics.GetPreviewData(characteristicsDesc);
                    CategoryLegendControl.Init(characteristicsDesc, lines);
                    showLegend(CategoryLegendControl);
                    break;

                case LayerPresentationType.Symbol:
                    if (!selectedMapLayer.Presentations.Symbol.IsColumnValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    // Symbol shares the SimplePresentationDescription type and the default legend
                    // control with Simple.
                    SimplePresentationDescription symbolDesc = selectedMapLayer.Presentations.Symbol.GetDescription();
                    DefaultLegendControl.Init(symbolDesc, selectedMapLayer.CountObjectsInRanges(symbolDesc.ColumnKey, symbolDesc.Ranges, symbolDesc.RangeBoundsMode));
                    showLegend(DefaultLegendControl);
                    break;

                case LayerPresentationType.SymbolPortfolio:
                    if (!selectedMapLayer.Presentations.SymbolPortfolio.ColumnsValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    PortfolioPresentationDescription symbolPortfolioDesc = selectedMapLayer.Presentations.SymbolPortfolio.GetDescription();
                    PortfolioLegendControl.Init(symbolPortfolioDesc);
                    showLegend(PortfolioLegendControl);
                    break;

                case LayerPresentationType.DotDensity:
                    if (!selectedMapLayer.Presentations.DotDensity.IsColumnValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    DotDensityPresentationDescription dotDensityDesc = selectedMapLayer.Presentations.DotDensity.GetDescription();
                    // Dot density uses its own control, filled from the description alone.
                    DotDensityLegendControl.Init(dotDensityDesc);
                    showLegend(DotDensityLegendControl);
                    break;

                case LayerPresentationType.ABC:
                    if (!selectedMapLayer.Presentations.Abc.IsColumnValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    AbcPresentationDescription abcDesc = selectedMapLayer.Presentations.Abc.GetDescription();
                    // ABC counts come from the ABC presentation itself, not from the layer;
                    // ABCLimited also passes its limit column key.
                    DefaultLegendControl.Init(abcDesc, selectedMapLayer.Presentations.Abc.CountObjectsInAbcRanges(abcDesc.ColumnKey, abcDesc.Ranges, abcDesc.RangeBoundsMode));
                    showLegend(DefaultLegendControl);
                    break;

                case LayerPresentationType.ABCLimited:
                    if (!selectedMapLayer.Presentations.AbcLimited.ColumnsValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    AbcLimitedPresentationDescription abcLimDesc = selectedMapLayer.Presentations.AbcLimited.GetDescription();
                    DefaultLegendControl.Init(abcLimDesc, selectedMapLayer.Presentations.AbcLimited.CountObjectsInAbcRanges(abcLimDesc.ColumnKey, abcLimDesc.LimitColumnKey, abcLimDesc.Ranges, abcLimDesc.RangeBoundsMode));
                    showLegend(DefaultLegendControl);
                    break;

                case LayerPresentationType.DistanceToNextLocation:
                    DistanceToNextLocationPresentationDescription distNextDesc = selectedMapLayer.Presentations.DistanceToNextLocation.GetDescription();
                    // Distance presentations also pass the application's distance display units to
                    // the count, which works from the location layer key.
                    DefaultLegendControl.Init(distNextDesc, selectedMapLayer.Presentations.DistanceToNextLocation.CountObjectsInRanges(distNextDesc.LocationLayerKey, selectedMapLayer.Application.Settings.DistanceDisplayUnits, distNextDesc.Ranges, distNextDesc.RangeBoundsMode));
                    showLegend(DefaultLegendControl);
                    break;

                case LayerPresentationType.DistanceToMatchedLocation:
                    DistanceToMatchedLocationPresentation distMatPres = selectedMapLayer.Presentations.DistanceToMatchedLocation;
                    // Matched presentations must have both a valid column and a valid location
                    // match column.
                    if (!distMatPres.IsColumnValid() || !distMatPres.IsLocationMatchColumnValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    DistanceToMatchedLocationPresentationDescription distMatDesc = distMatPres.GetDescription();
                    DefaultLegendControl.Init(distMatDesc, distMatPres.CountObjectsInRanges(distMatDesc.LocationLayerKey,distMatDesc.MatchColumnKey, distMatDesc.LocationMatchColumnKey, selectedMapLayer.Application.Settings.DistanceDisplayUnits, distMatDesc.Ranges, distMatDesc.RangeBoundsMode));
                    showLegend(DefaultLegendControl);
                    break;

                case LayerPresentationType.Radial:
                    if (!selectedMapLayer.Presentations.Radial.IsColumnValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    RadialPresentationDescription radialDesc = selectedMapLayer.Presentations.Radial.GetDescription();
                    DefaultLegendControl.Init(radialDesc, selectedMapLayer.Presentations.Radial.CountObjectsInRadialRanges(radialDesc.LocationLayerKey, radialDesc.ColumnKey, radialDesc.Ranges, radialDesc.RangeBoundsMode, radialDesc.UseAbsoluteValues));
                    showLegend(DefaultLegendControl);
                    break;

                case LayerPresentationType.MatchedRadial:
                    MatchedRadialPresentation matRadPres = selectedMapLayer.Presentations.MatchedRadial;
                    if (!matRadPres.ColumnsValid() || !matRadPres.IsLocationMatchColumnValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    MatchedRadialPresentationDescription matRadDesc = matRadPres.GetDescription();
                    // MatchedRadial counts take the match columns, the value column and whether
                    // absolute values are used.
                    DefaultLegendControl.Init(matRadDesc, matRadPres.CountObjectsInRadialRanges(matRadDesc.LocationLayerKey, matRadDesc.MatchColumnKey, matRadDesc.LocationMatchColumnKey, matRadDesc.ColumnKey, matRadDesc.Ranges, matRadDesc.RangeBoundsMode, matRadDesc.UseAbsoluteValues));
                    showLegend(DefaultLegendControl);
                    break;

                case LayerPresentationType.StarDistances:
                    StarDistancesPresentation starPres = selectedMapLayer.Presentations.StarDistances;
                    if (!starPres.IsColumnValid() || !starPres.IsLocationMatchColumnValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    StarDistancesPresentationDescription starDesc = starPres.GetDescription();
                    // Star and Rubini distances count by the group columns of the layer and of the
                    // location layer.
                    DefaultLegendControl.Init(starDesc, starPres.CountObjectsInRanges(starDesc.LocationLayerKey, starDesc.GroupColumnKey, starDesc.LocationGroupColumnKey, selectedMapLayer.Application.Settings.DistanceDisplayUnits, starDesc.Ranges, starDesc.RangeBoundsMode));
                    showLegend(DefaultLegendControl);
                    break;

                case LayerPresentationType.StarCharacteristics:
                    StarCharacteristicsPresentation starChaPres = selectedMapLayer.Presentations.StarCharacteristics;
                    if (!starChaPres.IsColumnValid() || !starChaPres.IsLocationMatchColumnValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    StarCharacteristicsPresentationDescription starChaDesc = starChaPres.GetDescription();
                    // StarCharacteristics, RubiniCharacteristics and Stream fill the category
                    // control with the description only, without preview lines.
                    CategoryLegendControl.Init(starChaDesc);
                    showLegend(CategoryLegendControl);
                    break;

                case LayerPresentationType.RubiniDistances:
                    RubiniDistancesPresentation rubPres = selectedMapLayer.Presentations.RubiniDistances;
                    if (!rubPres.IsColumnValid() || !rubPres.IsLocationMatchColumnValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    RubiniDistancesPresentationDescription rubDesc = rubPres.GetDescription();
                    DefaultLegendControl.Init(rubDesc, rubPres.CountObjectsInRanges(rubDesc.LocationLayerKey, rubDesc.GroupColumnKey, rubDesc.LocationGroupColumnKey, selectedMapLayer.Application.Settings.DistanceDisplayUnits, rubDesc.Ranges, rubDesc.RangeBoundsMode));
                    showLegend(DefaultLegendControl);
                    break;

                case LayerPresentationType.RubiniCharacteristics:
                    RubiniCharacteristicsPresentation rubChaPres = selectedMapLayer.Presentations.RubiniCharacteristics;
                    if (!rubChaPres.IsColumnValid() || !rubChaPres.IsLocationMatchColumnValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    RubiniCharacteristicsPresentationDescription rubChaDesc = rubChaPres.GetDescription();
                    CategoryLegendControl.Init(rubChaDesc);
                    showLegend(CategoryLegendControl);
                    break;

                case LayerPresentationType.Pictogram:
                    if (!selectedMapLayer.Presentations.Pictogram.ColumnsValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    PictogramPresentationDescription pictoDesc = selectedMapLayer.Presentations.Pictogram.GetDescription();
                    // Pictogram counts objects per column key of the description.
                    DefaultLegendControl.Init(pictoDesc, selectedMapLayer.Presentations.Pictogram.GetObjectCounts(pictoDesc.ColumnKeys));
                    showLegend(DefaultLegendControl);
                    break;

                case LayerPresentationType.Symbol3DPortfolio:
                    if (!selectedMapLayer.Presentations.Symbol3DPortfolio.ColumnsValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    Symbol3DPortfolioPresentationDescription symbol3dDesc = selectedMapLayer.Presentations.Symbol3DPortfolio.GetDescription();
                    // The 3D portfolio presentation has its own control and no counts.
                    Symbol3DLegendControl.Init(symbol3dDesc);
                    showLegend(Symbol3DLegendControl);
                    break;

                case LayerPresentationType.Delaunay:
                    if (!selectedMapLayer.Presentations.Delaunay.IsColumnValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    DelaunayPresentationDescription delaunayDesc = selectedMapLayer.Presentations.Delaunay.GetDescription();
                    DefaultLegendControl.Init(delaunayDesc, selectedMapLayer.CountObjectsInRanges(delaunayDesc.ColumnKey, delaunayDesc.Ranges, delaunayDesc.RangeBoundsMode));
                    showLegend(DefaultLegendControl);
                    break;

                case LayerPresentationType.Stream:
                    if (!selectedMapLayer.Presentations.Stream.IsColumnValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    FlowPresentationDescription streamDesc = selectedMapLayer.Presentations.Stream.GetDescription();
                    CategoryLegendControl.Init(streamDesc);
                    showLegend(CategoryLegendControl);
                    break;

                case LayerPresentationType.Cluster:
                    if (!selectedMapLayer.Presentations.Cluster.IsColumnValid())
                    {
                        showInfo(GuiStrings.InfoText_CannotShowLegend);
                        break;
                    }
                    // Cluster reads its description with GetData, as Charts does.
                    ClusterPresentationDescription clusterDesc = selectedMapLayer.Presentations.Cluster.GetData();
                    ClusterLegendControl.Init(clusterDesc);
                    showLegend(ClusterLegendControl);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Copies the settings of the legend control now shown into the selected layer's active
        /// presentation: each branch reads the presentation's description, lets the control put its
        /// settings into it and initializes the presentation with the result. Only the selected
        /// layer is touched; without a selected layer nothing happens.
        /// </summary>
        private void assignMapLayerLegendSettings()
        {
            MapLayer selectedMapLayer = getSelectedMapLayer();
            if (selectedMapLayer == null)
            {
                return;
            }

            LayerPresentationType activePresentation = selectedMapLayer.Presentations.ActivePresentation.Type;
            // The branches must match showSelectedMapLayerLegend, since each reads back the
            // control that method filled for the same type.
            switch (activePresentation)
            {
                case LayerPresentationType.Individual:
                    // Individual presentations take their texts from the individual legend control
                    // through the field.
                    _individualLegendControl.SetText(selectedMapLayer);
                    break;

                case LayerPresentationType.Simple:
                    SimplePresentationDescription simpleDesc = selectedMapLayer.Presentations.Simple.GetDescription();
                    simpleDesc = DefaultLegendControl.GetSettings(simpleDesc);
                    selectedMapLayer.Presentations.Simple.Initialize(simpleDesc);
                    break;

                case LayerPresentationType.Prism:
                    PrismPresentationDescription prismDesc = selectedMapLayer.Presentations.Prism.GetDescription();
                    prismDesc = DefaultLegendControl.GetSettings(prismDesc);
                    selectedMapLayer.Presentations.Prism.Initialize(prismDesc);
                    break;

                case LayerPresentationType.Charts:
                    ChartPresentationDescription15 chartsDesc = selectedMapLayer.Presentations.Charts.GetData();
                    chartsDesc = ChartLegendControl.GetSettings(chartsDesc);
                    selectedMapLayer.Presentations.Charts.Initialize(chartsDesc);
                    break;

                case LayerPresentationType.Grid:
                    GridPresentationDescription gridDesc = selectedMapLayer.Presentations.Grid.GetDescription();
                    gridDesc = DefaultLegendControl.GetSettings(gridDesc);
                    selectedMapLayer.Presentations.Grid.Initialize(gridDesc);
                    break;

                case LayerPresentationType.Portfolio:
                    PortfolioPresentationDescription portfolioDesc = selectedMapLayer.Presentations.Portfolio.GetDescription();
                    portfolioDesc = PortfolioLegendControl.GetSettings(portfolioDesc);
                    selectedMapLayer.Presentations.Portfolio.Initialize(portfolioDesc);
                    break;

                case LayerPresentationType.Characteristics:
                    CharacteristicsPresentationDescription characteristicsDesc = selectedMapLayer.Presentations.Characteristics.GetDescription();
                    characteristicsDesc = CategoryLegendControl.GetSettings(characteristicsDesc);
                    selectedMapLayer.Presentations.Characteristics.Initialize(characteristicsDesc);
                    break;

                case LayerPresentationType.Symbol:
                    SimplePresentationDescription symbolDesc = selectedMapLayer.Presentations.Symbol.GetDescription();
                    symbolDesc = DefaultLegendControl.GetSettings(symbolDesc);
                    selectedMapLayer.Presentations.Symbol.Initialize(symbolDesc);
                    break;

                case LayerPresentationType.SymbolPortfolio:
                    PortfolioPresentationDescription symbolPortfolioDesc = selectedMapLayer.Presentations.SymbolPortfolio.GetDescription();
                    symbolPortfolioDesc = PortfolioLegendControl.GetSettings(symbolPortfolioDesc);
                    selectedMapLayer.Presentations.SymbolPortfolio.Initialize(symbolPortfolioDesc);
                    break;

                case LayerPresentationType.DotDensity:
                    DotDensityPresentationDescription dotDensityDesc = selectedMapLayer.Presentations.DotDensity.GetDescription();
                    dotDensityDesc = DotDensityLegendControl.GetSettings(dotDensityDesc);
                    selectedMapLayer.Presentations.DotDensity.Initialize(dotDensityDesc);
                    break;

                case LayerPresentationType.ABC:
                    AbcPresentationDescription abcDesc = selectedMapLayer.Presentations.Abc.GetDescription();
                    abcDesc = DefaultLegendControl.GetSettings(abcDesc);
                    selectedMapLayer.Presentations.Abc.Initialize(abcDesc);
                    break;

                case LayerPresentationType.ABCLimited:
                    AbcLimitedPresentationDescription abcLimDesc = selectedMapLayer.Presentations.AbcLimited.GetDescription();
                    abcLimDesc = DefaultLegendControl.GetSettings(abcLimDesc);
                    selectedMapLayer.Presentations.AbcLimited.Initialize(abcLimDesc);
                    break;

                case LayerPresentationType.DistanceToNextLocation:
                    DistanceToNextLocationPresentationDescription distNextDesc = selectedMapLayer.Presentations.DistanceToNextLocation.GetDescription();
                    distNextDesc = DefaultLegendControl.GetSettings(distNextDesc);
                    selectedMapLayer.Presentations.DistanceToNextLocation.Initialize(distNextDesc);
                    break;

                case LayerPresentationType.DistanceToMatchedLocation:
                    DistanceToMatchedLocationPresentationDescription distMatDesc = selectedMapLayer.Presentations.DistanceToMatchedLocation.GetDescription();
                    distMatDesc = DefaultLegendControl.GetSettings(distMatDesc);
                    selectedMapLayer.Presentations.DistanceToMatchedLocation.Initialize(distMatDesc);
                    break;

                case LayerPresentationType.Radial:
                    RadialPresentationDescription radialDesc = selectedMapLayer.Presentations.Radial.GetDescription();
                    radialDesc = DefaultLegendControl.GetSettings(radialDesc);
                    selectedMapLayer.Presentations.Radial.Initialize(radialDesc);
                    break;

                case LayerPresentationType.MatchedRadial:
                    MatchedRadialPresentationDescription matRadDesc = selectedMapLayer.Presentations.MatchedRadial.GetDescription();
                    matRadDesc = DefaultLegendControl.GetSettings(matRadDesc);
                    selectedMapLayer.Presentations.MatchedRadial.Initialize(matRadDesc);
                    break;

                case LayerPresentationType.StarDistances:
                    StarDistancesPresentationDescription starDesc = selectedMapLayer.Presentations.StarDistances.GetDescription();
                    starDesc = DefaultLegendControl.GetSettings(starDesc);
                    selectedMapLayer.Presentations.StarDistances.Initialize(starDesc);
                    break;

                case LayerPresentationType.StarCharacteristics:
                    StarCharacteristicsPresentationDescription starChaDesc = selectedMapLayer.Presentations.StarCharacteristics.GetDescription();
                    starChaDesc = CategoryLegendControl.GetSettings(starChaDesc);
                    selectedMapLayer.Presentations.StarCharacteristics.Initialize(starChaDesc);
                    break;

                case LayerPresentationType.RubiniDistances:
                    RubiniDistancesPresentationDescription rubDesc = selectedMapLayer.Presentations.RubiniDistances.GetDescription();
                    rubDesc = DefaultLegendControl.GetSettings(rubDesc);
                    selectedMapLayer.Presentations.RubiniDistances.Initialize(rubDesc);
                    break;

                case LayerPresentationType.RubiniCharacteristics:
                    RubiniCharacteristicsPresentationDescription rubChaDesc = selectedMapLayer.Presentations.RubiniCharacteristics.GetDescription();
                    rubChaDesc = CategoryLegendControl.GetSettings(rubChaDesc);
                    selectedMapLayer.Presentations.RubiniCharacteristics.Initialize(rubChaDesc);
                    break;

                case LayerPresentationType.Pictogram:
                    PictogramPresentationDescription pictogramDesc = selectedMapLayer.Presentations.Pictogram.GetDescription();
                    pictogramDesc = DefaultLegendControl.GetSettings(pictogramDesc);
                    selectedMapLayer.Presentations.Pictogram.Initialize(pictogramDesc);
                    break;

                case LayerPresentationType.Symbol3DPortfolio:
                    Symbol3DPortfolioPresentationDescription symbol3dDesc = selectedMapLayer.Presentations.Symbol3DPortfolio.GetDescription();
                    symbol3dDesc = Symbol3DLegendControl.GetSettings(symbol3dDesc);
                    selectedMapLayer.Presentations.Symbol3DPortfolio.Initialize(symbol3dDesc);
                    break;

                case LayerPresentationType.Delaunay:
                    DelaunayPresentationDescription delDesc = selectedMapLayer.Presentations.Delaunay.GetDescription();
                    delDesc = DefaultLegendControl.GetSettings(delDesc);
                    selectedMapLayer.Presentations.Delaunay.Initialize(delDesc);
                    break;

                case LayerPresentationType.Stream:
                    FlowPresentationDescription streamDesc = selectedMapLayer.Presentations.Stream.GetDescription();
                    streamDesc = CategoryLegendControl.GetSettings(streamDesc);
                    selectedMapLayer.Presentations.Stream.Initialize(streamDesc);
                    break;

                case LayerPresentationType.Cluster:
                    ClusterPresentationDescription clusterDesc = selectedMapLayer.Presentations.Cluster.GetData();
                    ClusterLegendControl.GetSettings(clusterDesc);
                    selectedMapLayer.Presentations.Cluster.Initialize(clusterDesc);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Shows the settings of the selected item: the text and style of a free text, or the
        /// legend of a map layer, and enables the buttons that apply to it.
        /// </summary>
        private void selectedLegendItemChanged()
        {
            bool freeText = isFreeTextItemSelected();
            // Removing is offered only for free texts, since map items come from the map.
            btnRemoveFreeText.Enabled = freeText;
            btnShowPresentation.Enabled = getSelectedMapLayer() != null;
            // Updated even when the button is disabled, keeping the image and tooltip of the
            // previous layer in that case.
            updateShowPresentationButton();

            if (freeText)
            {
                RgMapLegendItem item = (RgMapLegendItem)cklbLegendItems.SelectedItem;
                // The text box shows the item's text; it goes back into the item on Enter or when
                // the box loses focus.
                _individualHeaderControl.FreeTextBox.Text = item.Text;
                // Setting SelectedIndex raises handle_cbFont_SelectedIndexChanged, which finds the
                // style unchanged and returns.
                _individualHeaderControl.FontComboBox.SelectedIndex = getFontComboIndexFromHeadingLevel(item.HeadingLevel);
            }

            // Called for every selection, so the panel follows the list; for a free text it shows
            // the header filled above.
            showSelectedMapLayerLegend();
        }

        /// <summary>
        /// Replaces the panel's content with the given control, or leaves the panel empty for null,
        /// and raises MinSizeChanged with the size the host should allow. Removed controls are not
        /// disposed here; the fields keep them for reuse and Dispose frees them.
        /// </summary>
        private void showLegend(Control legendControl)
        {
            // remove old control
            while (pnlLegendContainer.Controls.Count > 0)
            {
                // Removing at index 0 until the panel is empty also takes out _lblInfo if showInfo
                // put it there.
                pnlLegendContainer.Controls.RemoveAt(0);
            }

            if (legendControl != null)
            {
                // add new control
                pnlLegendContainer.Controls.Add(legendControl);
                // Docking after adding makes the control fill the panel.
                legendControl.Dock = DockStyle.Fill;
            }

            // Example: a control with minimum size 300 by 150 gives 300 by 365, that is 200 plus
            // 150 plus the 15 margin; a control with minimum width 100 keeps width 220; null gives
            // 220 by 200.
            Size newMinSize = new Size(DEF_MIN_WIDTH, DEF_MIN_HEIGHT);
            if (legendControl != null)
            {
                int width = Math.Max(DEF_MIN_WIDTH, legendControl.MinimumSize.Width);
                int height = DEF_MIN_HEIGHT + legendControl.MinimumSize.Height + 15 /* margin */;
                newMinSize = new Size(width, height);
            }
            // Without a subscriber no event is raised and the size is dropped.
            if (MinSizeChanged != null)
            {
                MinSizeChanged(newMinSize);
            }
        }

        /// <summary>
        /// Shows a message in the panel in place of a legend control. Unlike showLegend it raises
        /// no MinSizeChanged, so the host keeps the last reported minimum size.
        /// </summary>
        private void showInfo(string text)
        {
            // remove old control
            while (pnlLegendContainer.Controls.Count > 0)
            {
                pnlLegendContainer.Controls.RemoveAt(0);
            }

            // show info
            _lblInfo.Text = text;
            pnlLegendContainer.Controls.Add(_lblInfo);
            _lblInfo.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Returns the map layer behind the selected entry, looked up by MapItemKey in the map's
        /// layer collection; null with no selection, before Init has stored an element, or when the
        /// entry is not a map item, such as a free text.
        /// </summary>
        private MapLayer getSelectedMapLayer()
        {
            if (cklbLegendItems.SelectedItem == null || _initialLegendElement == null)
            {
                return null;
            }

            RgMapLegendItem selectedItem = (RgMapLegendItem)cklbLegendItems.SelectedItem;
            if (selectedItem.Type != RgMapLegendItemType.MapItem)
            {
                return null;
            }

            return _initialLegendElement.Map.MapLayers[selectedItem.MapItemKey];
        }

        /// <summary>
        /// True only when an entry is selected, Init has stored an element and the entry is a free
        /// text.
        /// </summary>
        private bool isFreeTextItemSelected()
        {
            if (cklbLegendItems.SelectedItem == null || _initialLegendElement == null)
            {
                return false;
            }

            RgMapLegendItem selectedItem = (RgMapLegendItem)cklbLegendItems.SelectedItem;
            return selectedItem.Type == RgMapLegendItemType.FreeText;
        }

        // callbacks

        private void cklbLegendItems_InnerSetItemChecked(int itemIndex, bool value)
        {
            // Checks or unchecks an entry without ItemCheck treating it as a visibility edit; used
            // to restore the check state of reinserted entries. An exception, e.g. from an index
            // outside the list, is swallowed, and the finally block restores the flag.
            _cklbLegendItemsHandlerEnabled = false;
            try
            {
                cklbLegendItems.SetItemChecked(itemIndex, value);
            }
            catch
            {
            }
            finally
            {
                _cklbLegendItemsHandlerEnabled = true;
            }
        }

        #region Properties (7)

        /// <summary>
        /// The lazy properties below create their control on first access and subscribe to it once,
        /// so no handler is attached twice. All legend controls share the LegendChanged and
        /// SetDefaultTextClicked handlers, which tell them apart by sender type.
        /// </summary>
        private LegendControl DefaultLegendControl
        {
            get
            {
                if (_defaultLegendControl == null)
                {
                    _defaultLegendControl = new LegendControl();
                    _defaultLegendControl.SetDefaultTextClicked += new EventHandler(handle_LegendControl_SetDefaultTextClicked);
                    _defaultLegendControl.LegendChanged += new EventHandler(handle_LegendControl_LegendChanged);
                }
                return _defaultLegendControl;
            }
        }

        /// <summary>
        /// No events are subscribed here; its texts are read back in assignMapLayerLegendSettings.
        /// </summary>
        private IndividualLegendControl IndividualLegendControl
        {
            get
            {
                if (_individualLegendControl == null)
                {
                    _individualLegendControl = new IndividualLegendControl();
                }
                return _individualLegendControl;
            }
        }

        private PortfolioLegendControl PortfolioLegendControl
        {
            get
            {
                if (_portfolioLegendControl == null)
                {
                    _portfolioLegendControl = new PortfolioLegendControl();
                    _portfolioLegendControl.SetDefaultTextClicked += new EventHandler(handle_LegendControl_SetDefaultTextClicked);
                    _portfolioLegendControl.LegendChanged += new EventHandler(handle_LegendControl_LegendChanged);
                }
                return _portfolioLegendControl;
            }
        }

        private LayoutChartLegendControl ChartLegendControl
        {
            get
            {
                if (_chartLegendControl == null)
                {
                    _chartLegendControl = new LayoutChartLegendControl();
                    _chartLegendControl.SetDefaultTextClicked += new EventHandler(handle_LegendControl_SetDefaultTextClicked);
                    _chartLegendControl.LegendChanged += new EventHandler(handle_LegendControl_LegendChanged);
                }
                return _chartLegendControl;
            }
        }

        private CategoryLegendControl CategoryLegendControl
        {
            get
            {
                if (_categoryLegendControl == null)
                {
                    _categoryLegendControl = new CategoryLegendControl();
                    _categoryLegendControl.SetDefaultTextClicked += new EventHandler(handle_LegendControl_SetDefaultTextClicked);
                    _categoryLegendControl.LegendChanged += new EventHandler(handle_LegendControl_LegendChanged);
                    // Only the category control offers sorting, handled by
                    // handle_categoryLegendControl_SortClicked.
                    _categoryLegendControl.SortClicked += new CategoryLegendControl.SortClickedEventHandler(handle_categoryLegendControl_SortClicked);
                }
                return _categoryLegendControl;
            }
        }

        private DotDensityLegendControl DotDensityLegendControl
        {
            get
            {
                if (_dotDensityLegendControl == null)
                {
                    _dotDensityLegendControl = new DotDensityLegendControl();
                    _dotDensityLegendControl.SetDefaultTextClicked += new EventHandler(handle_LegendControl_SetDefaultTextClicked);
                    _dotDensityLegendControl.LegendChanged += new EventHandler(handle_LegendControl_LegendChanged);
                }
                return _dotDensityLegendControl;
            }
        }

        private Symbol3DPortfolioLegendControl Symbol3DLegendControl
        {
            get
            {
                if (_sym3DLegendControl == null)
                {
                    _sym3DLegendControl = new Symbol3DPortfolioLegendControl();
                    _sym3DLegendControl.SetDefaultTextClicked += new EventHandler(handle_LegendControl_SetDefaultTextClicked);
                    _sym3DLegendControl.LegendChanged += new EventHandler(handle_LegendControl_LegendChanged);
                }
                return _sym3DLegendControl;
            }
		}

        private ClusterLegendControl ClusterLegendControl
        {
            get
            {
                if (_clusterLegendControl == null)
                {
                    _clusterLegendControl = new ClusterLegendControl();
                    _clusterLegendControl.SetDefaultTextClicked += new EventHandler(handle_LegendControl_SetDefaultTextClicked);
                    _clusterLegendControl.LegendChanged += new EventHandler(handle_LegendControl_LegendChanged);
                }
                return _clusterLegendControl;
            }
        }
        #endregion Properties

        #region Event Handlers (25)

        /// <summary>
        /// Also raised when code sets SelectedIndex or calls SetSelected, as Init, the move
        /// buttons, the free text buttons and drag and drop do.
        /// </summary>
        private void handle_cklbLegendItems_SelectedIndexChanged(object sender, EventArgs e)
        {
            selectedLegendItemChanged();
        }

        /// <summary>
        /// Keeps ckbAll and _data in step with a user check change. ItemCheck is raised before the
        /// new state takes effect, so CheckedItems still holds the old state and the counts look
        /// one step ahead. Example: 5 entries with 4 checked, checking the fifth: 4 equals 5 minus
        /// 1, so ckbAll becomes Checked; unchecking the only checked entry makes it Unchecked.
        /// </summary>
        private void handle_cklbLegendItems_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (_cklbLegendItemsHandlerEnabled == false)
            {
                return;
            }

            // A new value of Indeterminate matches neither branch, leaves ckbAll as it was and
            // stores the item as invisible.
            bool visible = false;
            // ckbAll's own handler is blocked while its state is set, or it would set every entry
            // to that state.
            _ckbAllHandlerEnabled = false;
            if (e.NewValue == CheckState.Checked)
            {
                if (cklbLegendItems.CheckedItems.Count == cklbLegendItems.Items.Count - 1)
                {
                    // all items will be checked after this
                    ckbAll.CheckState = CheckState.Checked;
                }
                else
                {
                    ckbAll.CheckState = CheckState.Indeterminate;
                }
                visible = true;
            }
            else if (e.NewValue == CheckState.Unchecked)
            {
                if (cklbLegendItems.CheckedItems.Count == 1)
                {
                    // all items WILL NOT be checked after this
                    ckbAll.CheckState = CheckState.Unchecked;
                }
                else
                {
                    ckbAll.CheckState = CheckState.Indeterminate;
                }
                visible = false;
            }
            _ckbAllHandlerEnabled = true;

            // The entry is written back at its index, then _data's item at the same index gets the
            // same visibility.
            RgMapLegendItem item = (RgMapLegendItem)cklbLegendItems.Items[e.Index];
            item.Visible = visible;
            cklbLegendItems.Items[e.Index] = item;
            updateContentData_LegendItemVisibilityChanged(e.Index, visible);
        }

        /// <summary>
        /// Checks or unchecks every entry when ckbAll is set; an Indeterminate state does nothing.
        /// Each SetItemChecked raises ItemCheck with its handler enabled, so every entry's
        /// visibility is written to _data and ckbAll is set again with its own handler blocked.
        /// </summary>
        private void handle_ckbAll_CheckedChanged(object sender, EventArgs e)
        {
            if (_ckbAllHandlerEnabled == false)
            {
                return;
            }

            bool value = false;
            if (ckbAll.CheckState == CheckState.Checked)
            {
                value = true;
            }
            else if (ckbAll.CheckState == CheckState.Unchecked)
            {
                value = false;
            }
            else
            {
                // Indeterminate only reflects a mixed list, so it changes no entry.
                return;
            }

            for (int i = 0; i < cklbLegendItems.Items.Count; i++)
            {
                cklbLegendItems.SetItemChecked(i, value);
            }
        }

        /// <summary>
        /// Moves the selected entries up by one place together with their check states, then
        /// rebuilds _data in the new order. Nothing happens when no entry is selected or the first
        /// selected entry is already at the top.
        /// </summary>
        private void handle_btnUp_Click(object sender, EventArgs e)
        {
            if (cklbLegendItems.SelectedItems.Count == 0)
            {
                return;
            }

            // The target is one above the first selected entry. Example: selection [3] gives index
            // 2; entry 3 is removed and reinserted at 2, so the former entry 2 moves to 3.
            int index = cklbLegendItems.SelectedIndices[0] - 1;
            if (index < 0)
            {
                return;
            }

            // move all selected indicies
            int[] selectedIndices = new int[cklbLegendItems.SelectedIndices.Count];
            // The indices are copied first because removing entries changes the selection
            // collection.
            cklbLegendItems.SelectedIndices.CopyTo(selectedIndices, 0);

            object[] values = new object[selectedIndices.Length];
            bool[] checkStates = new bool[selectedIndices.Length];
            // remove sel indices
            for (int i = selectedIndices.Length - 1; i >= 0; i--)
            {
                // Removing from the last selected index down keeps the smaller indices valid. The
                // check state is read before removal, since a reinserted entry starts unchecked.
                values[i] = cklbLegendItems.Items[selectedIndices[i]];
                checkStates[i] = cklbLegendItems.CheckedIndices.Contains(selectedIndices[i]);
                cklbLegendItems.Items.RemoveAt(selectedIndices[i]);
            }
            // insert
            for (int i = selectedIndices.Length - 1; i >= 0 ; i--)
            {
                // Inserting the values from last to first at the same index restores their
                // relative order: values [a, b] end with a at index and b right after it.
                cklbLegendItems.Items.Insert(index, values[i]);
                cklbLegendItems_InnerSetItemChecked(index, checkStates[i]);
                // SetSelected raises the selection handler, which shows the moved entry's legend.
                cklbLegendItems.SetSelected(index, true);
            }

            // Must follow the list changes, since _data is rebuilt from the final list order.
            updateContentData_LegendItemsChanged();
        }

        /// <summary>
        /// Moves the selected entries down by one place with their check states; the target is one
        /// past the last selected entry. Example: with 5 entries and selection [2], index is 3;
        /// entry 2 is removed, the list shrinks to 4 and the entry is reinserted at 3. When the
        /// last selected entry is already at the bottom nothing moves, but _data is still rebuilt.
        /// </summary>
        private void handle_btnDown_Click(object sender, EventArgs e)
        {
            if (cklbLegendItems.SelectedItems.Count == 0)
            {
                return;
            }

            int index = cklbLegendItems.SelectedIndices[cklbLegendItems.SelectedIndices.Count - 1] + 1;
            if (index < cklbLegendItems.Items.Count)
            {
                // move all selected indicies
                int[] selectedIndices = new int[cklbLegendItems.SelectedIndices.Count];
                // Copied first for the same reason as in handle_btnUp_Click: removal changes the
                // selection.
                cklbLegendItems.SelectedIndices.CopyTo(selectedIndices, 0);

                object[] values = new object[selectedIndices.Length];
                bool[] checkStates = new bool[selectedIndices.Length];
                // remove sel indices
                for (int i = selectedIndices.Length - 1; i >= 0; i--)
                {
                    values[i] = cklbLegendItems.Items[selectedIndices[i]];
                    checkStates[i] = cklbLegendItems.CheckedIndices.Contains(selectedIndices[i]);
                    cklbLegendItems.Items.RemoveAt(selectedIndices[i]);
                }
                // insert
                for (int i = selectedIndices.Length - 1; i >= 0; i--)
                {
                    cklbLegendItems.Items.Insert(index, values[i]);
                    cklbLegendItems_InnerSetItemChecked(index, checkStates[i]);
                    cklbLegendItems.SetSelected(index, true);
                }
            }
            updateContentData_LegendItemsChanged();
        }

        /// <summary>
        /// Inserts a new, checked free text above the selected entry, or at the top when none is
        /// selected, and selects it. The text uses the individual style and its own copy of
        /// _defaultFreeTextFont, so disposing the template does not affect it.
        /// </summary>
        private void handle_btnNewFreeText_Click(object sender, EventArgs e)
        {
            int index = 0;
            if (cklbLegendItems.SelectedIndex >= 0)
            {
                index = cklbLegendItems.SelectedIndex;
            }

            RgMapLegendItem legendItem = new RgMapLegendItem();
            legendItem.HeadingLevel = LegendTextStyle.Individual;
            legendItem.Text = GuiStrings.DefaultNewLegendText;
            legendItem.Font = new RgFont(_defaultFreeTextFont);
            legendItem.Type = RgMapLegendItemType.FreeText;
            legendItem.Visible = true;

            cklbLegendItems.Items.Insert(index, legendItem);
            // _data is rebuilt before the entry is checked, so the ItemCheck raised by
            // SetItemChecked finds the new item at the same index in _data and updates ckbAll.
            updateContentData_LegendItemsChanged();
            cklbLegendItems.SetItemChecked(index, true);
            // Selecting raises the selection handler, which shows the header with the default
            // text.
            cklbLegendItems.SetSelected(index, true);
        }

        /// <summary>
        /// Removes the selected free text line and selects the line that takes its place.
        /// </summary>
        private void handle_btnRemoveFreeText_Click(object sender, EventArgs e)
        {
            if (isFreeTextItemSelected() == false)
            {
                return;
            }

            int index = cklbLegendItems.SelectedIndex;
            cklbLegendItems.Items.RemoveAt(index);
            // _data is rebuilt from the shortened list, then ckbAll is set from the remaining
            // check states.
            updateContentData_LegendItemsChanged();
            updateAllCheckBox();

            if (cklbLegendItems.Items.Count > 0)
            {
                // The entry that moved into the gap is selected, or the new last entry when the
                // removed one was last. Example: removing index 3 of 4 entries selects index 2.
                cklbLegendItems.SetSelected(Math.Min(index, cklbLegendItems.Items.Count - 1), true);
            }
            else
            {
                // An empty list cannot raise a selection change, so the handler is called directly
                // to clear the panel and disable the buttons.
                selectedLegendItemChanged();
            }
        }

        /// <summary>
        /// Edits the fonts and alignments of the headings and of the default text in the category
        /// dialog; cancelling keeps them.
        /// </summary>
        private void handle_btnFormatCategories_Click(object sender, EventArgs e)
        {
            // The arrays are filled by the CAT_INX positions, and the dialog's results are read
            // back by the same positions.
            RgFont[] fonts = new RgFont[CAT_COUNT];
            StringAlignment[] alignments = new StringAlignment[CAT_COUNT];
            fonts[CAT_INX_HEADING1] = _data.Heading1Font;
            fonts[CAT_INX_HEADING2] = _data.Heading2Font;
            fonts[CAT_INX_HEADING3] = _data.Heading3Font;
            fonts[CAT_INX_DEFAULT] = _data.NormalFont;
            alignments[CAT_INX_HEADING1] = _data.Heading1Alignment;
            alignments[CAT_INX_HEADING2] = _data.Heading2Alignment;
            alignments[CAT_INX_HEADING3] = _data.Heading3Alignment;
            alignments[CAT_INX_DEFAULT] = _data.NormalAlignment;

            // The dialog is disposed when the using block ends, after its results have been
            // copied.
            using (frmLegendFormatCategories dlg = new frmLegendFormatCategories())
            {
                dlg.Init(fonts, alignments);
                // On cancel the method returns before DataChanged, so _data and the dirty state
                // stay as they were.
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                _data.Heading1Font = dlg.Fonts[CAT_INX_HEADING1];
                _data.Heading2Font = dlg.Fonts[CAT_INX_HEADING2];
                _data.Heading3Font = dlg.Fonts[CAT_INX_HEADING3];
                _data.NormalFont = dlg.Fonts[CAT_INX_DEFAULT];
                _data.Heading1Alignment = dlg.Alignments[CAT_INX_HEADING1];
                _data.Heading2Alignment = dlg.Alignments[CAT_INX_HEADING2];
                _data.Heading3Alignment = dlg.Alignments[CAT_INX_HEADING3];
                _data.NormalAlignment = dlg.Alignments[CAT_INX_DEFAULT];
            }
            // Reached only after OK, with all four fonts and alignments copied into _data.
            DirtyChecker.DataChanged(_data);
        }

        /// <summary>
        /// Gives the selected free text the chosen style. Individual keeps the text's own font,
        /// or gets one from _defaultFreeTextFont; a heading or default style uses the legend's
        /// font of that category.
        /// </summary>
        private void handle_cbFont_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (isFreeTextItemSelected() == false)
            {
                return;
            }

            // The list index doubles as the _data index for the writes below.
            int index = cklbLegendItems.SelectedIndex;
            RgMapLegendItem item = (RgMapLegendItem)cklbLegendItems.SelectedItem;
            LegendTextStyle level = getHeadingLevelFromFontComboIndex(_individualHeaderControl.FontComboBox.SelectedIndex);
            // Returns when the style is unchanged, which covers the combo being set from the item
            // in selectedLegendItemChanged.
            if (item.HeadingLevel == level)
            {
                return;
            }

            item.HeadingLevel = level;
            // An item switched to individual keeps its own font if it has one, otherwise it gets a
            // fresh copy of the template font.
            if (level == LegendTextStyle.Individual && item.Font == null)
            {
                item.Font = new RgFont(_defaultFreeTextFont);
            }
            // Writing the entry back at its index refreshes it in the list.
            cklbLegendItems.Items[index] = item;
            _data.Items[index].HeadingLevel = item.HeadingLevel;
            // _data keeps a font only for individual texts, in line with
            // updateContentData_LegendItemsChanged, which clears the fonts of other styles.
            _data.Items[index].Font = level == LegendTextStyle.Individual ? item.Font : null;
            DirtyChecker.DataChanged(_data);
        }

        /// <summary>
        /// Writes all pending settings to the layout, makes the selected layer the map's work
        /// layer, activates its map in the active layout control and switches the presentations
        /// panel to its default tab. It does nothing with no layer selected or no active layout
        /// control.
        /// </summary>
        private void handle_btnShowPresentation_Click(object sender, EventArgs e)
        {
            MapLayer selectedMapLayer = getSelectedMapLayer();
            if (selectedMapLayer == null)
            {
                return;
            }

            LayoutControl layCtrl = GuiManager.Instance.GetActiveLayoutControl();
            if (layCtrl == null)
            {
                return;
            }

            // assign settings
            AssignSettingsToLayoutElement();
            // show presentation
            _initialLegendElement.Map.WorkLayer = selectedMapLayer;
            layCtrl.ActiveMap = _initialLegendElement.Map;
            GuiManager.Instance.MainForm.PresentationsControl.ActivateDefaultTab();
        }

        /// <summary>
        /// Writes the text box content into the selected free text in the list and in _data when
        /// the box loses focus; other entries are ignored.
        /// </summary>
        private void handle_tbFreeText_Leave(object sender, EventArgs e)
        {
            if (cklbLegendItems.SelectedItem == null)
            {
                return;
            }

            RgMapLegendItem item = (RgMapLegendItem)cklbLegendItems.SelectedItem;
            if (item.Type == RgMapLegendItemType.FreeText)
            {
                // free text box value could have changed
                item.Text = _individualHeaderControl.FreeTextBox.Text;
                // The list and _data are written at the same selected index, relying on their
                // shared order.
                cklbLegendItems.Items[cklbLegendItems.SelectedIndex] = item;
                _data.Items[cklbLegendItems.SelectedIndex].Text = item.Text;
                DirtyChecker.DataChanged(_data);
            }
        }

        /// <summary>
        /// Writes the text box content into the selected entry and into _data when Enter is
        /// released, and marks the key as handled.
        /// </summary>
        private void handle_tbFreeText_KeyUp(object sender, KeyEventArgs e)
        {
            if (cklbLegendItems.SelectedItem == null)
            {
                return;
            }

            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Enter)
            {
                RgMapLegendItem item = (RgMapLegendItem)cklbLegendItems.SelectedItem;
                item.Text = _individualHeaderControl.FreeTextBox.Text;
                cklbLegendItems.Items[cklbLegendItems.SelectedIndex] = item;
                e.Handled = true;
                _data.Items[cklbLegendItems.SelectedIndex].Text = item.Text;
                DirtyChecker.DataChanged(_data);
            }
        }

        /// <summary>
        /// Copies the settings of the legend control that raised the event into the stored
        /// description of the selected layer's _data entry. The sender's type and the layer's
        /// active presentation pick the description type; each branch casts the stored description,
        /// lets the control put its settings into it and stores the result at the same index.
        /// Returns with no layer selected or when the layer has no _data entry.
        /// </summary>
        private void handle_LegendControl_LegendChanged(object sender, EventArgs e)
        {
            MapLayer selectedMapLayer = getSelectedMapLayer();
            if (selectedMapLayer == null)
            {
                return;
            }

            // The data index is found by the layer's key, not by the list index, since the event
            // comes from the legend control.
            int dataIndex = findInContentData(selectedMapLayer.Key);
            if (dataIndex == -1)
            {
                return;
            }

            // settings have changed. update content data.
            if (sender is LegendControl)
            {
                LegendControl legendControl = (LegendControl)sender;
                // LegendControl serves many presentation types, so the active type picks the cast
                // of the stored description.
                if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Simple)
                {
                    SimplePresentationDescription desc = (SimplePresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = legendControl.GetSettings(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Prism)
                {
                    PrismPresentationDescription desc = (PrismPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = legendControl.GetSettings(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Grid)
                {
                    GridPresentationDescription desc = (GridPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = legendControl.GetSettings(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Symbol)
                {
                    SimplePresentationDescription desc = (SimplePresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = legendControl.GetSettings(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.ABC)
                {
                    AbcPresentationDescription desc = (AbcPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = legendControl.GetSettings(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.ABCLimited)
                {
                    AbcLimitedPresentationDescription desc = (AbcLimitedPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = legendControl.GetSettings(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.DistanceToNextLocation)
                {
                    DistanceToNextLocationPresentationDescription desc = (DistanceToNextLocationPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = legendControl.GetSettings(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.DistanceToMatchedLocation)
                {
                    DistanceToMatchedLocationPresentationDescription desc = (DistanceToMatchedLocationPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = legendControl.GetSettings(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Radial)
                {
                    RadialPresentationDescription desc = (RadialPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = legendControl.GetSettings(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.MatchedRadial)
                {
                    MatchedRadialPresentationDescription desc = (MatchedRadialPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = legendControl.GetSettings(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.StarDistances)
                {
                    StarDistancesPresentationDescription desc = (StarDistancesPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = legendControl.GetSettings(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.RubiniDistances)
                {
                    RubiniDistancesPresentationDescription desc = (RubiniDistancesPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = legendControl.GetSettings(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Pictogram)
                {
                    PictogramPresentationDescription desc = (PictogramPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = legendControl.GetSettings(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Delaunay)
                {
                    DelaunayPresentationDescription desc = (DelaunayPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = legendControl.GetSettings(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
            }
            else if (sender is PortfolioLegendControl)
            {
                PortfolioLegendControl portfLegendControl = (PortfolioLegendControl)sender;
                // PortfolioLegendControl serves Portfolio and SymbolPortfolio, which share one
                // description type.
                if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Portfolio)
                {
                    PortfolioPresentationDescription desc = (PortfolioPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = portfLegendControl.GetSettings(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.SymbolPortfolio)
                {
                    PortfolioPresentationDescription desc = (PortfolioPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = portfLegendControl.GetSettings(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
            }
            else if (sender is LayoutChartLegendControl)
            {
                // Chart, dot density, 3D portfolio and cluster controls each serve one
                // presentation type, so they need no type check.
                LayoutChartLegendControl chartLegendControl = (LayoutChartLegendControl)sender;
                ChartPresentationDescription15 desc = (ChartPresentationDescription15)_data.PresentationDescriptions[dataIndex];
                desc = chartLegendControl.GetSettings(desc);
                _data.PresentationDescriptions[dataIndex] = desc;
            }
            else if (sender is CategoryLegendControl)
            {
                CategoryLegendControl categoryLegendControl = (CategoryLegendControl)sender;
                if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Characteristics)
                {
                    CharacteristicsPresentationDescription desc = (CharacteristicsPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = categoryLegendControl.GetSettings(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.StarCharacteristics)
                {
                    StarCharacteristicsPresentationDescription desc = (StarCharacteristicsPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = categoryLegendControl.GetSettings(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.RubiniCharacteristics)
                {
                    RubiniCharacteristicsPresentationDescription desc = (RubiniCharacteristicsPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = categoryLegendControl.GetSettings(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Stream)
                {
                    FlowPresentationDescription desc = (FlowPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = categoryLegendControl.GetSettings(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
            }
            else if (sender is DotDensityLegendControl)
            {
                DotDensityLegendControl ddLegendControl = (DotDensityLegendControl)sender;
                
                DotDensityPresentationDescription desc = (DotDensityPresentationDescription)_data.PresentationDescriptions[dataIndex];
                desc = ddLegendControl.GetSettings(desc);
                _data.PresentationDescriptions[dataIndex] = desc;
            }
            else if (sender is Symbol3DPortfolioLegendControl)
            {
                Symbol3DPortfolioLegendControl sym3dLegendControl = (Symbol3DPortfolioLegendControl)sender;

                Symbol3DPortfolioPresentationDescription desc = (Symbol3DPortfolioPresentationDescription)_data.PresentationDescriptions[dataIndex];
                desc = sym3dLegendControl.GetSettings(desc);
                _data.PresentationDescriptions[dataIndex] = desc;
            }
            else if (sender is ClusterLegendControl)
            {
                ClusterLegendControl clusterLegendControl = (ClusterLegendControl)sender;

                ClusterPresentationDescription desc = (ClusterPresentationDescription)_data.PresentationDescriptions[dataIndex];
                clusterLegendControl.GetSettings(desc);
                _data.PresentationDescriptions[dataIndex] = desc;
            }

            // Reached for every sender that passed the checks at the top, even when no branch
            // matched.
            DirtyChecker.DataChanged(_data);
        }

        /// <summary>
        /// Resets the selected layer's legend texts to the presentation's defaults: the stored
        /// description in _data is handed to the presentation, the result is shown in the control
        /// that raised the event and stored back at the same index. Returns with no layer selected
        /// or no _data entry.
        /// </summary>
        private void handle_LegendControl_SetDefaultTextClicked(object sender, EventArgs e)
        {
            MapLayer selectedMapLayer = getSelectedMapLayer();
            if (selectedMapLayer == null)
            {
                return;
            }

            int dataIndex = findInContentData(selectedMapLayer.Key);
            if (dataIndex == -1)
            {
                return;
            }

            if (sender is LegendControl)
            {
                LegendControl legendControl = (LegendControl)sender;
                if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Simple)
                {
                    SimplePresentationDescription desc = (SimplePresentationDescription)_data.PresentationDescriptions[dataIndex];
                    // The defaults are computed from the stored description, so settings other
                    // than the texts carry over.
                    desc = selectedMapLayer.Presentations.Simple.GetDefaultLegendTexts(desc);
                    legendControl.Title = desc.LegendTitle;
                    legendControl.SubTitle = desc.LegendSubtitle;
                    legendControl.SetCategoryStrings(desc.LegendRangeStrings);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Prism)
                {
                    PrismPresentationDescription desc = (PrismPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = selectedMapLayer.Presentations.Prism.GetDefaultLegendTexts(desc);
                    legendControl.Title = desc.LegendTitle;
                    legendControl.SubTitle = desc.LegendSubtitle;
                    legendControl.SetCategoryStrings(desc.LegendRangeStrings);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Grid)
                {
                    GridPresentationDescription desc = (GridPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = selectedMapLayer.Presentations.Grid.GetDefaultLegendTexts(desc);
                    legendControl.Title = desc.LegendTitle;
                    legendControl.SubTitle = desc.LegendSubtitle;
                    legendControl.SetCategoryStrings(desc.LegendRangeStrings);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Symbol)
                {
                    SimplePresentationDescription desc = (SimplePresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = selectedMapLayer.Presentations.Symbol.GetDefaultLegendTexts(desc);
                    legendControl.Title = desc.LegendTitle;
                    legendControl.SubTitle = desc.LegendSubtitle;
                    legendControl.SetCategoryStrings(desc.LegendRangeStrings);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.ABC)
                {
                    AbcPresentationDescription desc = (AbcPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = selectedMapLayer.Presentations.Abc.GetDefaultLegendTexts(desc);
                    legendControl.Title = desc.LegendTitle;
                    legendControl.SubTitle = desc.LegendSubtitle;
                    legendControl.SetCategoryStrings(desc.LegendRangeStrings);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.ABCLimited)
                {
                    AbcLimitedPresentationDescription desc = (AbcLimitedPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = selectedMapLayer.Presentations.AbcLimited.GetDefaultLegendTexts(desc);
                    legendControl.Title = desc.LegendTitle;
                    legendControl.SubTitle = desc.LegendSubtitle;
                    legendControl.SetCategoryStrings(desc.LegendRangeStrings);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.DistanceToNextLocation)
                {
                    DistanceToNextLocationPresentationDescription desc = (DistanceToNextLocationPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = selectedMapLayer.Presentations.DistanceToNextLocation.GetDefaultLegendTexts(desc);
                    legendControl.Title = desc.LegendTitle;
                    legendControl.SubTitle = desc.LegendSubtitle;
                    legendControl.SetCategoryStrings(desc.LegendRangeStrings);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.DistanceToMatchedLocation)
                {
                    DistanceToMatchedLocationPresentationDescription desc = (DistanceToMatchedLocationPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = selectedMapLayer.Presentations.DistanceToMatchedLocation.GetDefaultLegendTexts(desc);
                    legendControl.Title = desc.LegendTitle;
                    legendControl.SubTitle = desc.LegendSubtitle;
                    legendControl.SetCategoryStrings(desc.LegendRangeStrings);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Radial)
                {
                    RadialPresentationDescription desc = (RadialPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = selectedMapLayer.Presentations.Radial.GetDefaultLegendTexts(desc);
                    legendControl.Title = desc.LegendTitle;
                    legendControl.SubTitle = desc.LegendSubtitle;
                    legendControl.SetCategoryStrings(desc.LegendRangeStrings);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.MatchedRadial)
                {
                    MatchedRadialPresentationDescription desc = (MatchedRadialPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = selectedMapLayer.Presentations.MatchedRadial.GetDefaultLegendTexts(desc);
                    legendControl.Title = desc.LegendTitle;
                    legendControl.SubTitle = desc.LegendSubtitle;
                    legendControl.SetCategoryStrings(desc.LegendRangeStrings);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.StarDistances)
                {
                    StarDistancesPresentationDescription desc = (StarDistancesPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = selectedMapLayer.Presentations.StarDistances.GetDefaultLegendTexts(desc);
                    legendControl.Title = desc.LegendTitle;
                    legendControl.SubTitle = desc.LegendSubtitle;
                    legendControl.SetCategoryStrings(desc.LegendRangeStrings);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.RubiniDistances)
                {
                    RubiniDistancesPresentationDescription desc = (RubiniDistancesPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = selectedMapLayer.Presentations.RubiniDistances.GetDefaultLegendTexts(desc);
                    legendControl.Title = desc.LegendTitle;
                    legendControl.SubTitle = desc.LegendSubtitle;
                    legendControl.SetCategoryStrings(desc.LegendRangeStrings);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Pictogram)
                {
                    PictogramPresentationDescription desc = (PictogramPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = selectedMapLayer.Presentations.Pictogram.GetDefaultLegendTexts(desc);
                    legendControl.Title = desc.LegendTitle;
                    legendControl.SubTitle = desc.LegendSubtitle;
                    // Pictogram shows its pictogram captions where the other types show range
                    // strings.
                    legendControl.SetCategoryStrings(desc.LegendPictogramCaptions);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Delaunay)
                {
                    DelaunayPresentationDescription desc = (DelaunayPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = selectedMapLayer.Presentations.Delaunay.GetDefaultLegendTexts(desc);
                    legendControl.Title = desc.LegendTitle;
                    legendControl.SubTitle = desc.LegendSubtitle;
                    legendControl.SetCategoryStrings(desc.LegendRangeStrings);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
            }
            else if (sender is PortfolioLegendControl)
            {
                PortfolioLegendControl portfLegendControl = (PortfolioLegendControl)sender;
                if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Portfolio)
                {
                    PortfolioPresentationDescription desc = (PortfolioPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    // Portfolio presentations name the method GetLegendDefaultTexts and push the
                    // texts into the control with InitTextFromDescription.
                    desc = selectedMapLayer.Presentations.Portfolio.GetLegendDefaultTexts(desc);
                    portfLegendControl.InitTextFromDescription(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.SymbolPortfolio)
                {
                    PortfolioPresentationDescription desc = (PortfolioPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = selectedMapLayer.Presentations.SymbolPortfolio.GetLegendDefaultTexts(desc);
                    portfLegendControl.InitTextFromDescription(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
            }
            else if (sender is LayoutChartLegendControl)
            {
                LayoutChartLegendControl chartLegendControl = (LayoutChartLegendControl)sender;
                ChartPresentationDescription15 desc = (ChartPresentationDescription15)_data.PresentationDescriptions[dataIndex];
                // For charts the return value is not used; the same description object is then
                // shown and stored.
                selectedMapLayer.Presentations.Charts.GetDefaultLegendStrings(desc);
                chartLegendControl.InitTextFromDescription(desc);
                _data.PresentationDescriptions[dataIndex] = desc;
            }
            else if (sender is CategoryLegendControl)
            {
                CategoryLegendControl categoryLegendControl = (CategoryLegendControl)sender;
                if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Characteristics)
                {
                    CharacteristicsPresentationDescription desc = (CharacteristicsPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = selectedMapLayer.Presentations.Characteristics.GetDefaultLegendTexts(desc);
                    categoryLegendControl.InitTextFromDescription(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.StarCharacteristics)
                {
                    StarCharacteristicsPresentationDescription desc = (StarCharacteristicsPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = selectedMapLayer.Presentations.StarCharacteristics.GetDefaultLegendTexts(desc);
                    categoryLegendControl.InitTextFromDescription(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.RubiniCharacteristics)
                {
                    RubiniCharacteristicsPresentationDescription desc = (RubiniCharacteristicsPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = selectedMapLayer.Presentations.RubiniCharacteristics.GetDefaultLegendTexts(desc);
                    categoryLegendControl.InitTextFromDescription(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
                else if (selectedMapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Stream)
                {
                    FlowPresentationDescription desc = (FlowPresentationDescription)_data.PresentationDescriptions[dataIndex];
                    desc = selectedMapLayer.Presentations.Stream.GetDefaultLegendTexts(desc);
                    categoryLegendControl.InitTextFromDescription(desc);
                    _data.PresentationDescriptions[dataIndex] = desc;
                }
            }
            else if (sender is DotDensityLegendControl)
            {
                DotDensityLegendControl dotDens = (DotDensityLegendControl)sender;
                DotDensityPresentationDescription desc = (DotDensityPresentationDescription)_data.PresentationDescriptions[dataIndex];
                desc = selectedMapLayer.Presentations.DotDensity.GetDefaultLegendTexts(desc);
                dotDens.InitTextFromDescription(desc);
                _data.PresentationDescriptions[dataIndex] = desc;
            }
            else if (sender is Symbol3DPortfolioLegendControl)
            {
                Symbol3DPortfolioLegendControl sym3dLegendControl = (Symbol3DPortfolioLegendControl)sender;

                Symbol3DPortfolioPresentationDescription desc = (Symbol3DPortfolioPresentationDescription)_data.PresentationDescriptions[dataIndex];
                desc = selectedMapLayer.Presentations.Symbol3DPortfolio.GetDefaultLegendTexts(desc);
                sym3dLegendControl.InitTextFromDescription(desc);
                _data.PresentationDescriptions[dataIndex] = desc;
            }
            else if (sender is ClusterLegendControl)
            {
                // For clusters the presentation is given the stored description, which is then
                // used to fill the control again and is left in _data as it is.
                ClusterPresentationDescription desc = (ClusterPresentationDescription)_data.PresentationDescriptions[dataIndex];
                selectedMapLayer.Presentations.Cluster.SetDefaultLegendStrings(desc);
                ClusterLegendControl clusterLegendControl = (ClusterLegendControl)sender;
                clusterLegendControl.Init(desc); // Cluster: no difference between default texts and texts to show in legendControl
            }

            DirtyChecker.DataChanged(_data);
        }

        /// <summary>
        /// Re-sorts the category legend of a Characteristics presentation: the control's current
        /// settings are read first, so edits not yet stored are kept, then the sort mode is set,
        /// preview lines are recomputed from the description and the control is filled again. Other
        /// presentation types, no layer or no _data entry return unchanged.
        /// </summary>
        private void handle_categoryLegendControl_SortClicked(CategoryLegendControl sender, CategorySortMode sortMode)
        {
            MapLayer selectedMapLayer = getSelectedMapLayer();
            if (selectedMapLayer == null)
            {
                return;
            }
            if (selectedMapLayer.Presentations.ActivePresentation.Type != LayerPresentationType.Characteristics)
            {
                // only characteristics update their view with this data
                return;
            }
            int dataIndex = findInContentData(selectedMapLayer.Key);
            if (dataIndex == -1)
            {
                return;
            }

            CharacteristicsPresentationDescription desc = (CharacteristicsPresentationDescription)_data.PresentationDescriptions[dataIndex];
            desc = sender.GetSettings(desc);

            // Set after GetSettings, so the control's settings cannot replace the chosen sort
            // mode.
            desc.SortMode = sortMode;
            ValueBasedRendererDataPreviewLine[] lines = selectedMapLayer.Presentations.Characteristics.GetPreviewData(desc);
            sender.Init(desc, lines);

            // The sorted description goes back to the same index and counts as a data change.
            _data.PresentationDescriptions[dataIndex] = desc;
            DirtyChecker.DataChanged(_data);
        }
        #endregion Event Handlers

        #region drag and drop stuff

        /// <summary>
        /// Index of the entry under the pointer, recorded in DragOver.
        /// </summary>
        private int _IndexOfItemUnderMouseToDrop;
        /// <summary>
        /// Index of the entry pressed in MouseDown, the one a drag would carry; it is taken from
        /// the same point as _OriIndex.
        /// </summary>
        private int _IndexOfItemUnderMouseToDrag;

        /// <summary>
        /// get the position of the current form with resp to working area.
        /// Reason: If the outer 'process screen' for some reason does not fill the complete mainform
        /// the offset is NOT included in screen calucation. we are able to obtain that offset and hence
        /// get correct values by which we can calculate the container for the dragging item.
        /// </summary>
        private Point _ScreenOffset;

        /// <summary>
        /// Rectangle of SystemInformation.DragSize centred on the press point; a drag starts only
        /// when the pointer leaves it with the left button down. Rectangle.Empty means no drag may
        /// start.
        /// </summary>
        private Rectangle _DragBoxFromMouseDown;
        /// <summary>
        /// Index of the pressed entry, removed from its place on drop.
        /// </summary>
        private int _OriIndex;
        /// <summary>
        /// Index of the entry under the drop point, or -1 for the empty space below the entries.
        /// </summary>
        private int _NewIndex;

        /// <summary>
        /// Records the pressed entry and the drag box around the press point; an empty list or a
        /// press outside every entry returns early.
        /// </summary>
        private void Handle_cklbLegendItems_MouseDown(object sender, MouseEventArgs e)
        {
            if (cklbLegendItems.Items.Count == 0)
            {
                return;
            }

            _OriIndex = cklbLegendItems.IndexFromPoint(e.X, e.Y);
            if (_OriIndex < 0)
            {
                return;
            }

            RgMapLegendItem index = (RgMapLegendItem)cklbLegendItems.Items[_OriIndex];
            _IndexOfItemUnderMouseToDrag = cklbLegendItems.IndexFromPoint(e.X, e.Y);
            if (_IndexOfItemUnderMouseToDrag != -1)
            {
                Size dragSize = SystemInformation.DragSize;
                // Example: with a drag size of 4 by 4 and a press at (20, 30), the box spans from
                // (18, 28) to (22, 32).
                _DragBoxFromMouseDown = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
            }
            else
            {
                _DragBoxFromMouseDown = Rectangle.Empty;
            }
        }

        /// <summary>
        /// Clears the box, so moving the mouse after the release starts no drag.
        /// </summary>
        private void Handle_cklbLegendItems_MouseUp(object sender, MouseEventArgs e)
        {
            _DragBoxFromMouseDown = Rectangle.Empty;
        }

		/// <summary>
		/// Starts a drag of the pressed entry once the pointer leaves the drag box with the left
		/// button down. DoDragDrop returns only when the drag ends; after a move the entry above
		/// the old position, or the first entry, is selected and _data is rebuilt from the list
		/// order as it stands after the drop.
		/// </summary>
		private void Handle_cklbLegendItems_MouseMove(object sender, MouseEventArgs e)
		{
			if ((e.Button & MouseButtons.Left) == MouseButtons.Left
		        && _DragBoxFromMouseDown != Rectangle.Empty
		        && !_DragBoxFromMouseDown.Contains(e.X, e.Y))
			{
				// The working area offset is captured for QueryContinueDrag, which subtracts it
				// from the pointer position.
				_ScreenOffset = SystemInformation.WorkingArea.Location;

				// The legend item itself is the drag data, which DragOver and DragDrop look for by
				// its type.
				DragDropEffects dropEffect = cklbLegendItems.DoDragDrop(
					(RgMapLegendItem) cklbLegendItems.Items[_IndexOfItemUnderMouseToDrag],
					DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll);

				if (dropEffect == DragDropEffects.Move)
				{
				    if (_IndexOfItemUnderMouseToDrag > 0)
				    {
				        cklbLegendItems.SelectedIndex = _IndexOfItemUnderMouseToDrag - 1;
				    }
				    else if (cklbLegendItems.Items.Count > 0)
				    {
				        cklbLegendItems.SelectedIndex = 0;
				    }
                    updateContentData_LegendItemsChanged();
				}
			}
		}

		/// <summary>
		/// Accepts only dragged legend items, and only as a move; anything else gets no effect. It
		/// is raised repeatedly while the pointer is over the list, so its effect replaces the one
		/// DragEnter set.
		/// </summary>
		private void Handle_cklbLegendItems_DragOver(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(typeof (RgMapLegendItem)))
			{
				e.Effect = DragDropEffects.None;
			}
			else
			{
				if ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
				{
					e.Effect = DragDropEffects.Move;
				}
				else
				{
					e.Effect = DragDropEffects.None;
				}

				// The drop event's coordinates are screen coordinates and are converted to the
				// list's client area first.
				_IndexOfItemUnderMouseToDrop = cklbLegendItems.IndexFromPoint(cklbLegendItems.PointToClient(new Point(e.X, e.Y)));
			}
		}

		/// <summary>
		/// Moves the dropped entry from _OriIndex to the entry under the drop point, or to the end
		/// when dropped below all entries, keeps its check state and rebuilds _data. Dropping on
		/// the entry's own place changes nothing.
		/// </summary>
		private void Handle_cklbLegendItems_DragDrop(object sender, DragEventArgs e)
		{
            if (e.Data.GetDataPresent(typeof(RgMapLegendItem)))
			{
                RgMapLegendItem draggedItem = (RgMapLegendItem)e.Data.GetData(typeof(RgMapLegendItem));

				_NewIndex = cklbLegendItems.IndexFromPoint(cklbLegendItems.PointToClient(new Point(e.X, e.Y)));

				if (_NewIndex != _OriIndex)
				{
					/*
                     * if _NewIndex > -1, than the item was dropped ON an existing item.
                     * and if we want to insert something, we normaly expect that it
                     * is inserted BEFORE an item. Therefore in the 'then' part we have 
                     * to  insert on the index BEFORE the current item (hovering the mouse over)
                     */
                    if (_NewIndex > -1)
					{
						// The check state is read before removal, as the reinserted entry starts
						// unchecked.
						bool value = cklbLegendItems.GetItemChecked(_OriIndex);
                        cklbLegendItems.Items.RemoveAt(_OriIndex);
                        // Example: dragging entry 3 onto entry 1 removes it, giving [0, 1, 2, 4],
                        // and inserts it at 1, giving [0, 3, 1, 2, 4].
                        cklbLegendItems.Items.Insert(_NewIndex, draggedItem);
						// The inserted entry starts unchecked. Its state is restored without
						// ItemCheck, so it is not taken as a visibility change.
						cklbLegendItems_InnerSetItemChecked(_NewIndex, value);
					}
					else
					{
						/* now we reach this part, when the item was dropped in the empty space
                         * below the items. We want to add the item at the end so therefore we use
                         * _NewIndex == Items.Count
                         */
						bool value = cklbLegendItems.GetItemChecked(_OriIndex);
						// Example: with 4 entries, dropping entry 0 below them removes it and
						// appends it, so it ends at index 3.
						cklbLegendItems.Items.RemoveAt(_OriIndex);
						cklbLegendItems.Items.Add(draggedItem);
						cklbLegendItems_InnerSetItemChecked(cklbLegendItems.Items.Count - 1, value); // now has been incremented
					}
                    // _data follows the new list order, with its presentation data matched by key.
                    updateContentData_LegendItemsChanged();
				}
			}
		}

		/// <summary>
		/// Cancels the drag when the pointer leaves the desktop bounds of the form holding the
		/// list. DesktopBounds are relative to the working area while MousePosition is in screen
		/// coordinates, so the offset recorded at drag start is subtracted first.
		/// </summary>
		private void Handle_cklbLegendItems_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			if (sender is CheckedListBox)
			{
				CheckedListBox list = sender as CheckedListBox;

				/*               
                 * instead of asking the statusbar or somewhat
                 * we can use the FindForm() function to get the
                 * current form, we are aktually dragging.
                 */
				Form form = list.FindForm();

				if (MousePosition.X - _ScreenOffset.X < form.DesktopBounds.Left
					|| MousePosition.X - _ScreenOffset.X > form.DesktopBounds.Right
					|| MousePosition.Y - _ScreenOffset.Y < form.DesktopBounds.Top
					|| MousePosition.Y - _ScreenOffset.Y > form.DesktopBounds.Bottom)
				{
					e.Action = DragAction.Cancel;
				}
			}
		}

		/// <summary>
		/// Sets a first effect from whether text data is present; DragOver, raised right after,
		/// replaces it based on whether a legend item is being dragged.
		/// </summary>
		private void Handle_cklbLegendItems_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.Text))
			{
				e.Effect = DragDropEffects.Move;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}

		#endregion

        /// <summary>
        /// Raised by showLegend with the minimum size the host should give this control for the
        /// legend now shown.
        /// </summary>
        public event MinSizeChangedHandler MinSizeChanged;
        public delegate void MinSizeChangedHandler(Size newMinSize);

        /// <summary>
        /// Creates the child controls, applies their layout from the resources, sets icons and
        /// colors, wires the list's drag and mouse handlers and adds everything to this control
        /// between SuspendLayout and ResumeLayout.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LayoutLegendContentControl));
            this.btnRemoveFreeText = new System.Windows.Forms.Button();
            this.btnNewFreeText = new System.Windows.Forms.Button();
            this.btnDown = new System.Windows.Forms.Button();
            this.btnUp = new System.Windows.Forms.Button();
            this.cklbLegendItems = new System.Windows.Forms.CheckedListBox();
            this.ckbAll = new System.Windows.Forms.CheckBox();
            this.pnlLegendContainer = new System.Windows.Forms.Panel();
            this.btnFormatCategories = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.btnShowPresentation = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnRemoveFreeText
            // 
            resources.ApplyResources(this.btnRemoveFreeText, "btnRemoveFreeText");
            this.btnRemoveFreeText.BackColor = System.Drawing.Color.White;
            this.btnRemoveFreeText.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnRemoveFreeText.ForeColor = System.Drawing.SystemColors.Control;
            this.btnRemoveFreeText.Image = ((System.Drawing.Image)(SymeLor.GeoMarketing.Gui.IconResources.label_hide_16));
            this.btnRemoveFreeText.Name = "btnRemoveFreeText";
            this.btnRemoveFreeText.UseVisualStyleBackColor = false;
            // 
            // btnNewFreeText
            // 
            resources.ApplyResources(this.btnNewFreeText, "btnNewFreeText");
            this.btnNewFreeText.BackColor = System.Drawing.Color.White;
            this.btnNewFreeText.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnNewFreeText.ForeColor = System.Drawing.SystemColors.Control;
            this.btnNewFreeText.Image = ((System.Drawing.Image)(SymeLor.GeoMarketing.Gui.IconResources.label_show_16));
            this.btnNewFreeText.Name = "btnNewFreeText";
            this.btnNewFreeText.UseVisualStyleBackColor = false;
            // 
            // btnDown
            // 
            resources.ApplyResources(this.btnDown, "btnDown");
            this.btnDown.BackColor = System.Drawing.Color.White;
            this.btnDown.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnDown.ForeColor = System.Drawing.SystemColors.Control;
            this.btnDown.Image = ((System.Drawing.Image)(SymeLor.GeoMarketing.Gui.IconResources.arrow_down_16));
            this.btnDown.Name = "btnDown";
            this.btnDown.UseVisualStyleBackColor = false;
            // 
            // btnUp
            // 
            resources.ApplyResources(this.btnUp, "btnUp");
            this.btnUp.BackColor = System.Drawing.Color.White;
            this.btnUp.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnUp.ForeColor = System.Drawing.SystemColors.Control;
            this.btnUp.Image = ((System.Drawing.Image)(SymeLor.GeoMarketing.Gui.IconResources.arrow_up_16));
            this.btnUp.Name = "btnUp";
            this.btnUp.UseVisualStyleBackColor = false;
            // 
            // cklbLegendItems
            // 
            this.cklbLegendItems.AllowDrop = true;
            resources.ApplyResources(this.cklbLegendItems, "cklbLegendItems");
            this.cklbLegendItems.FormattingEnabled = true;
            this.cklbLegendItems.Name = "cklbLegendItems";
            this.cklbLegendItems.DragDrop += new System.Windows.Forms.DragEventHandler(this.Handle_cklbLegendItems_DragDrop);
            this.cklbLegendItems.DragEnter += new System.Windows.Forms.DragEventHandler(this.Handle_cklbLegendItems_DragEnter);
            this.cklbLegendItems.DragOver += new System.Windows.Forms.DragEventHandler(this.Handle_cklbLegendItems_DragOver);
            this.cklbLegendItems.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.Handle_cklbLegendItems_QueryContinueDrag);
            this.cklbLegendItems.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Handle_cklbLegendItems_MouseDown);
            this.cklbLegendItems.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Handle_cklbLegendItems_MouseMove);
            this.cklbLegendItems.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Handle_cklbLegendItems_MouseUp);
            // 
            // ckbAll
            // 
            resources.ApplyResources(this.ckbAll, "ckbAll");
            this.ckbAll.BackColor = System.Drawing.Color.Transparent;
            this.ckbAll.Name = "ckbAll";
            this.ckbAll.UseVisualStyleBackColor = false;
            // 
            // pnlLegendContainer
            // 
            resources.ApplyResources(this.pnlLegendContainer, "pnlLegendContainer");
            this.pnlLegendContainer.Name = "pnlLegendContainer";
            // 
            // btnFormatCategories
            // 
            resources.ApplyResources(this.btnFormatCategories, "btnFormatCategories");
            this.btnFormatCategories.BackColor = System.Drawing.Color.Transparent;
            this.btnFormatCategories.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnFormatCategories.ForeColor = System.Drawing.SystemColors.Control;
            this.btnFormatCategories.Image = ((System.Drawing.Image)(SymeLor.GeoMarketing.Gui.IconResources.font_16));
            this.btnFormatCategories.Name = "btnFormatCategories";
            this.btnFormatCategories.UseVisualStyleBackColor = false;
            // 
            // btnShowPresentation
            // 
            resources.ApplyResources(this.btnShowPresentation, "btnShowPresentation");
            this.btnShowPresentation.BackColor = System.Drawing.Color.White;
            this.btnShowPresentation.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnShowPresentation.ForeColor = System.Drawing.SystemColors.Control;
            this.btnShowPresentation.Name = "btnShowPresentation";
            this.btnShowPresentation.UseVisualStyleBackColor = false;
            // 
            // LayoutLegendContentControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnShowPresentation);
            this.Controls.Add(this.btnFormatCategories);
            this.Controls.Add(this.pnlLegendContainer);
            this.Controls.Add(this.btnRemoveFreeText);
            this.Controls.Add(this.btnNewFreeText);
            this.Controls.Add(this.btnDown);
            this.Controls.Add(this.btnUp);
            this.Controls.Add(this.cklbLegendItems);
            this.Controls.Add(this.ckbAll);
            this.Name = "LayoutLegendContentControl";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion Methods

        /// <summary>
        /// Child controls created in InitializeComponent; the constructor wires their click, check
        /// and selection handlers.
        /// </summary>
        private Button btnRemoveFreeText;
        private Button btnNewFreeText;
        private Button btnDown;
        private Button btnUp;
        private CheckedListBox cklbLegendItems;
        private CheckBox ckbAll;
        private Panel pnlLegendContainer;
        private Button btnFormatCategories;
        #region Designer-created Code

        /// <summary>
        /// Container that owns toolTip1 and is disposed in Dispose.
        /// </summary>
        private IContainer components;
        private ToolTip toolTip1;
		private Button btnShowPresentation;
        #endregion Designer-created Code
    }
}
