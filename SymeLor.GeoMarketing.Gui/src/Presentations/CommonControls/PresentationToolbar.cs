/*
 * Wraps a single locked toolbar, built by the designer part of this class, and turns its tool
 * clicks and combo box edits into typed events for the hosting presentation view: value
 * distribution mode, class count, range bounds mode and a set of plain button events. The host
 * pushes state in through the ButtonVisible_ properties, the tooltip and caption setters and the
 * Set methods. SetClasses and SetRangeBoundsMode raise the _Initializing flag, so their writes to
 * the combo boxes are not echoed back as change events. Typed class counts are parsed, capped at
 * 100 and, when unusable, replaced by the last count the host supplied. Every tool is reached
 * through a string key that has to match the key the designer gave it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

using Infragistics.Win.UltraWinToolbars;



namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    /// <summary>
    /// Toolbar für Anzeigeobjekte
    /// </summary>
    internal partial class PresentationToolbar : UserControl
    {
        /// <summary>
        /// Range-limits combo box, taken from the manager's tools in the constructor; it stays null
        /// when the constructor returns early because GuiManager.Instance is null.
        /// </summary>
        private ComboBoxTool cbRangeMode;
        /// <summary>
        /// Class-count combo box, also set only when the constructor gets past the
        /// GuiManager.Instance check, so SetClasses and SetMaxClasses depend on that check having
        /// passed.
        /// </summary>
        private ComboBoxTool cbRangeCount;
        /// <summary>
        /// True while cbRanges_ToolValueChanged writes a corrected value back into the class-count
        /// box, so that the value-changed event fired by that write skips parsing and raises
        /// nothing.
        /// </summary>
        private bool _InvalidNumberRead = false;
        /// <summary>
        /// Last class count supplied through SetClasses; cbRanges_ToolValueChanged restores this
        /// text when the typed entry is unusable. Until SetClasses is called it is 5.
        /// </summary>
        private int _ClassCount = 5;
        /// <summary>
        /// Set by SetClasses and SetRangeBoundsMode around their programmatic writes so both
        /// value-changed handlers return at once and raise no event back to the caller.
        /// </summary>
        private bool _Initializing = false;
        /// <summary>
        /// Current state of the show/hide layer objects button. It starts as true, which matches
        /// the lit bulb image the designer assigns to that tool.
        /// </summary>
        private bool _showLayerObjects = true;
        #region Konstanten
        /// <summary>
        /// Key of the popup menu that holds the distribution methods; the five keys below are its
        /// menu items and each maps to one RangeCalcMode in ultraToolbarsManager1_ToolClick.
        /// </summary>
        private const string VALUE_DISTRIBUTION = "ValueDistribution";
        private const string VALUE_DISTRIBUTION_EQUALCOUNT = "ValueDistributionEqualCount";
        private const string VALUE_DISTRIBUTION_EQUALDISTANCE = "ValueDistributionEqualDistance";
        private const string VALUE_DISTRIBUTION_NATURAL = "ValueDistributionNatural";
        private const string VALUE_DISTRIBUTION_LOGARITHMIC = "ValueDistributionLogarithmic";
        private const string VALUE_DISTRIBUTION_STATISTICAL = "ValueDistributionStatistical";

        /// <summary>
        /// Keys of the two combo boxes. They do not appear in the click switch, because their
        /// changes arrive through ToolValueChanged handlers instead.
        /// </summary>
        private const string RANGECOUNT = "RangeCount";
        private const string RANGELIMITS = "RangeLimits";

        /// <summary>
        /// Key of the load/save popup menu; LOAD and SAVE are its two items, whose captions
        /// SetLoadSaveMode switches between ranges and categories.
        /// </summary>
        private const string LOAD_SAVE = "LoadSave";
        private const string LOAD = "Load";
        private const string SAVE = "Save";
        private const string EQUAL_ATTRIBUTES = "EqualAttributes";
        private const string SHOW_HIDE_LAYEROBJECTS = "ShowHideLayerObjects";
        private const string SHOW_DATA_DISTRIBUTION = "ShowDataDistribution";
        private const string LEGEND_SETTINGS = "LegendSettings";
        private const string SETTINGS = "Settings";
        private const string DEFINE_SIZES = "DefineSizes";

        /// <summary>
        /// Keys here must equal the keys passed to the tool constructors in InitializeComponent,
        /// since every lookup in this class goes through the manager's Tools collection by key.
        /// </summary>
        private const string OPEN_LAYER_CALCULATION = "OpenLayerCalculation";
        #endregion



        #region Events
        /// <summary>
        /// Öffnen von Klassengrenzen angefordert.
        /// </summary>
        public event EventHandler LoadClicked;

        /// <summary>
        /// Speichern von Klassengrenzen angefordert.
        /// </summary>
        public event EventHandler SaveClicked;

        /// <summary>
        /// Verteilungmodus geändert.
        /// </summary>
        public event DistModeEventHandler DistributionChanged;
        /// <summary>
        /// Klassenanzahl geändert.
        /// </summary>
        public event ValueEventHandler ClassCountChanged;
        /// <summary>
        /// Grenzenberechnungsmodus geändert.
        /// </summary>
        public event BoundsEventHandler RangeBoundsModeChanged;
        /// <summary>
        /// Gleiche Attribute
        /// </summary>
        public event EventHandler EqualAttributesClicked;
        /// <summary>
        /// Sichtbarkeit der Objekte hervorheben/anzeigen
        /// </summary>
        public event EventHandler ShowHideLayerObjectsClicked;
        /// <summary>
        /// Datenverteilung anzeigen
        /// </summary>
        public event EventHandler ShowDataDistributionClicked;

        /// <summary>
        /// Einstellungen der Legende angefordert.
        /// </summary>
        public event EventHandler LegendSettingsClicked;

        /// <summary>
        /// Einstellungen für Shape-Hintergrund angefordert.
        /// </summary>
        public event EventHandler SettingsClicked;

        /// <summary>
        /// Festlegen von Flächenzahlen für Präsentationsobjekte
        /// </summary>
        public event EventHandler DefineSizesClicked;

        /// <summary>
        /// Die bei einem Signal initiierten Berechnungen sollen geöffnet werden
        /// </summary>
        public event EventHandler OpenCalculationsClicked;

        #endregion


        /// <summary>
        /// Selects which tooltip and icon SetAttributeType puts on the equal attributes button.
        /// </summary>
        public enum AttributeType
        {
            Pen = 0,
            Symbol = 1
        }

        /// <summary>
        /// Selects which captions and tooltip SetLoadSaveMode puts on the load/save menu.
        /// </summary>
        public enum LoadSaveMode
        {
            Ranges = 0,
            Categories = 1
        }
        /// <summary>
        /// Gibt an, ob die Auswahl der Klassenanzahl sichtbar ist
        /// </summary>
        public bool ButtonVisible_RangeCount
        {
            get
            {
                // SharedProps belongs to the root tool in the manager, so changing Visible here
                // affects every instance of the tool, including the one placed on ultraToolbar1.
                // The other ButtonVisible_ properties work the same way with their own keys.
                return ultraToolbarsManager1.Tools[RANGECOUNT].SharedProps.Visible;
            }
            set
            {
                ultraToolbarsManager1.Tools[RANGECOUNT].SharedProps.Visible = value;
            }
        }

        /// <summary>
        /// Shows or hides the range-limits combo box. The constructor does not hide it, so it stays
        /// as the designer left it until this is set.
        /// </summary>
        public bool ButtonVisible_RangeBounds
        {
            get
            {
                return ultraToolbarsManager1.Tools[RANGELIMITS].SharedProps.Visible;
            }
            set
            {
                ultraToolbarsManager1.Tools[RANGELIMITS].SharedProps.Visible = value;
            }
        }
        /// <summary>
        /// Gibt an, ob Verteilungsbutton sichtbar ist
        /// </summary>
        public bool ButtonVisible_Distribution
        {
            get
            {
                return ultraToolbarsManager1.Tools[VALUE_DISTRIBUTION].SharedProps.Visible;
            }
            set
            {
                ultraToolbarsManager1.Tools[VALUE_DISTRIBUTION].SharedProps.Visible = value;
            }
        }
        /// <summary>
        /// Gibt an ob Gleiche Stifte/Symbole Button sichtbar ist
        /// </summary>
        public bool ButtonVisible_EqualAttributes
        {
            get
            {
                return ultraToolbarsManager1.Tools[EQUAL_ATTRIBUTES].SharedProps.Visible;
            }
            set
            {
                ultraToolbarsManager1.Tools[EQUAL_ATTRIBUTES].SharedProps.Visible = value;
            }
        }
        /// <summary>
        /// Gibt an ob Ausblenden von Layerobjekten sichtbar ist.
        /// </summary>
        public bool ButtonVisible_ShowHideLayerObjects
        {
            get
            {
                return ultraToolbarsManager1.Tools[SHOW_HIDE_LAYEROBJECTS].SharedProps.Visible;
            }
            set
            {
                ultraToolbarsManager1.Tools[SHOW_HIDE_LAYEROBJECTS].SharedProps.Visible = value;
            }
        }
        /// <summary>
        /// Gibt an ob Attributlisten Laden/Speichern sichtbar sind
        /// </summary>
        public bool ButtonVisible_LoadSaveRanges
        {
            get
            {
                return ultraToolbarsManager1.Tools[LOAD_SAVE].SharedProps.Visible;
            }
            set
            {
                ultraToolbarsManager1.Tools[LOAD_SAVE].SharedProps.Visible = value;
            }
        }
        /// <summary>
        /// Gibt an ob Datenverteilung Button sichtbar sind
        /// </summary>
        public bool ButtonVisible_ShowDataDistribution
        {
            get
            {
                return ultraToolbarsManager1.Tools[SHOW_DATA_DISTRIBUTION].SharedProps.Visible;
            }
            set
            {
                ultraToolbarsManager1.Tools[SHOW_DATA_DISTRIBUTION].SharedProps.Visible = value;
            }
        }
        /// <summary>
        /// Gibt an ob Legendeneinstellungen-Button sichtbar sind
        /// </summary>
        public bool ButtonVisible_LegendSettings
        {
            get
            {
                return ultraToolbarsManager1.Tools[LEGEND_SETTINGS].SharedProps.Visible;
            }
            set
            {
                ultraToolbarsManager1.Tools[LEGEND_SETTINGS].SharedProps.Visible = value;
            }
        }
        /// <summary>
        /// Gibt an ob Einstellungen-Button sichtbar sind
        /// </summary>
        public bool ButtonVisible_Settings
        {
            get
            {
                return ultraToolbarsManager1.Tools[SETTINGS].SharedProps.Visible;
            }
            set
            {
                ultraToolbarsManager1.Tools[SETTINGS].SharedProps.Visible = value;
            }
        }

        /// <summary>
        /// Gibt an, ob der Button zum Festlegen von Flächenzahlen für Präsentationsobjekte sichtbar ist
        /// </summary>
        public bool ButtonVisible_DefineSizes
        {
            get
            {
                return ultraToolbarsManager1.Tools[DEFINE_SIZES].SharedProps.Visible;
            }
            set
            {
                ultraToolbarsManager1.Tools[DEFINE_SIZES].SharedProps.Visible = value;
            }
        }

        /// <summary>
        /// Gibt an, ob der Button zum Öffnen von Berechnungen angezeigt wird.
        /// </summary>
        public bool ButtonVisible_OpenLayerCalculations
        {
            get
            {
                return ultraToolbarsManager1.Tools[OPEN_LAYER_CALCULATION].SharedProps.Visible;
            }
            set
            {
                ultraToolbarsManager1.Tools[OPEN_LAYER_CALCULATION].SharedProps.Visible = value;
            }
        }

        /// <summary>
        /// Gibt den Status des 'Ebenen anzeigen/ausblenden'-Buttons an.
        /// </summary>
        public bool ShowLayerObjects
        {
            // Read-only; the value changes only through InitShowHideLayerObjects, which the button
            // click also calls to toggle it.
            get
            {
                return _showLayerObjects;
            }
        }

        /// <summary>
        /// Tooltip of the settings button, read and written directly on its shared properties.
        /// </summary>
        public string ButtonTooltip_Settings
        {
            get
            {
                return (ultraToolbarsManager1.Tools[SETTINGS].SharedProps.ToolTipText);
            }
            set
            {
                ultraToolbarsManager1.Tools[SETTINGS].SharedProps.ToolTipText = value;
            }
        }


        /// <summary>
        /// Setzt den Attributtyp, um den Tooltip anzupassen.
        /// </summary>
        /// <param name="type"></param>
        public void SetAttributeType(AttributeType type)
        {
            // Changes both tooltip and icon of the equal attributes button. The image is set on
            // the Appearance object the designer attached to the tool's shared properties. A value
            // outside the two enum members leaves the button unchanged.
            switch (type)
            {
                case AttributeType.Pen:
                    this.ultraToolbarsManager1.Tools[PresentationToolbar.EQUAL_ATTRIBUTES].SharedProps.ToolTipText = GuiStrings.TTEqualPens;
                    this.ultraToolbarsManager1.Tools[PresentationToolbar.EQUAL_ATTRIBUTES].SharedProps.AppearancesSmall.Appearance.Image = IconResources.pen_type_16;
                    break;
                case AttributeType.Symbol:
                    this.ultraToolbarsManager1.Tools[PresentationToolbar.EQUAL_ATTRIBUTES].SharedProps.ToolTipText = GuiStrings.TTEqualSymbols;
                    this.ultraToolbarsManager1.Tools[PresentationToolbar.EQUAL_ATTRIBUTES].SharedProps.AppearancesSmall.Appearance.Image = IconResources.pin_equal_16;
                    break;
            }
        }

        /// <summary>
        /// Switches the load and save menu captions and the popup's tooltip between range and
        /// category wording. The separate tooltips of the Load and Save items, set in the
        /// constructor, are not changed here.
        /// </summary>
        public void SetLoadSaveMode(LoadSaveMode mode)
        {
            switch (mode)
            {
                case LoadSaveMode.Ranges:
                    ((Infragistics.Win.UltraWinToolbars.ButtonTool)ultraToolbarsManager1.Tools[LOAD]).SharedProps.Caption = GuiStrings.MnuLoadRanges;
                    ((Infragistics.Win.UltraWinToolbars.ButtonTool)ultraToolbarsManager1.Tools[SAVE]).SharedProps.Caption = GuiStrings.MnuSaveRanges;
                    ((Infragistics.Win.UltraWinToolbars.ToolsCollectionBase)ultraToolbarsManager1.Tools)[LOAD_SAVE].SharedProps.ToolTipText = GuiStrings.TTLoadSaveRanges;
                    break;
                case LoadSaveMode.Categories:
                    ((Infragistics.Win.UltraWinToolbars.ButtonTool)ultraToolbarsManager1.Tools[LOAD]).SharedProps.Caption = GuiStrings.MnuLoadCategories;
                    ((Infragistics.Win.UltraWinToolbars.ButtonTool)ultraToolbarsManager1.Tools[SAVE]).SharedProps.Caption = GuiStrings.MnuSaveCategories;
                    ((Infragistics.Win.UltraWinToolbars.ToolsCollectionBase)ultraToolbarsManager1.Tools)[LOAD_SAVE].SharedProps.ToolTipText = GuiStrings.TTLoadSaveCategories;
                    break;
            }
        }

        /// <summary>
        /// Initialisierung
        /// </summary>
        /// <param name="show">Gibt an, ob Ebenen angezeigt werden.</param>
        public void InitShowHideLayerObjects(bool show)
        {
            // Sets tooltip, icon and _showLayerObjects together, so that the button's look and the
            // ShowLayerObjects property always agree. The host calls this to set the initial
            // state, and the click handler calls it with the negated value to toggle.
            if (show)
            {
                this.ultraToolbarsManager1.Tools[SHOW_HIDE_LAYEROBJECTS].SharedProps.ToolTipText = GuiStrings.TTShowLayerObjects;
                this.ultraToolbarsManager1.Tools[PresentationToolbar.SHOW_HIDE_LAYEROBJECTS].SharedProps.AppearancesSmall.Appearance.Image = IconResources.lightbulb_on_16;
                _showLayerObjects = true;
            }
            else
            {
                this.ultraToolbarsManager1.Tools[PresentationToolbar.SHOW_HIDE_LAYEROBJECTS].SharedProps.ToolTipText = GuiStrings.TTHideLayerObjects;
                this.ultraToolbarsManager1.Tools[PresentationToolbar.SHOW_HIDE_LAYEROBJECTS].SharedProps.AppearancesSmall.Appearance.Image = IconResources.lightbulb_off_16;
                _showLayerObjects = false;
            }
        }

        /// <summary>
        /// Ändern der Klassenanzahl
        /// </summary>
        /// <param name="classCount"></param>
        public void SetClasses(int classCount)
        {
            // Stored first, so a later unusable entry in the box falls back to this count.
            _ClassCount = classCount;
            // Setting Value fires cbRanges_ToolValueChanged; the flag makes that handler return
            // before it would raise ClassCountChanged back to the caller.
            _Initializing = true;
            cbRangeCount.Value = classCount.ToString();
            _Initializing = false;
        }

        /// <summary>
        /// Ändert Grenzen-Berechnungsmodus
        /// </summary>
        /// <param name="rbm"></param>
        public void SetRangeBoundsMode(SymeLor.GeoMarketing.Api.RangeBoundsMode rbm)
        {
            // Guards the SelectedIndex write, which would otherwise raise RangeBoundsModeChanged
            // through cbRangeMode_ToolValueChanged.
            _Initializing = true;
            // Indices follow the order of the items added to cbRangeMode in the constructor, and
            // cbRangeMode_ToolValueChanged maps them back in the same order. A mode not listed
            // here leaves the current selection as it is.
            switch (rbm)
            {
                case RangeBoundsMode.UpLocked:
                    cbRangeMode.SelectedIndex = 0;
                    break;
                case RangeBoundsMode.DownLocked:
                    cbRangeMode.SelectedIndex = 1;
                    break;
                case RangeBoundsMode.UpIncluded:
                    cbRangeMode.SelectedIndex = 2;
                    break;
                case RangeBoundsMode.DownIncluded:
                    cbRangeMode.SelectedIndex = 3;
                    break;
                case RangeBoundsMode.UpLockedDownOpen:
                    cbRangeMode.SelectedIndex = 4;
                    break;
                case RangeBoundsMode.UpOpenDownLocked:
                    cbRangeMode.SelectedIndex = 5;
                    break;
            }
            _Initializing = false;
        }

        /// <summary>
        /// Builds the designer layout, then fills the two combo boxes, sets captions and tooltips
        /// from GuiStrings and hides the optional buttons, which the host turns on again through
        /// the ButtonVisible_ properties.
        /// </summary>
        public PresentationToolbar()
        {
            InitializeComponent();
            // Style is applied after InitializeComponent, so it replaces whatever style the
            // designer code left.
            ultraToolbarsManager1.Style = GuiConstants.ContextMenuStyle;

            // When GuiManager.Instance is null, everything below is skipped, leaving cbRangeMode
            // and cbRangeCount null and the captions and tooltips as the designer left them.
            if (GuiManager.Instance == null)
            {
                return; //Abbruch im Designer
            }
            // Bereiche: 
            cbRangeMode = (ComboBoxTool)ultraToolbarsManager1.Tools[RANGELIMITS];
            // The handler is attached before the items are cleared and re-added; with
            // _Initializing false at that point, any value change caused by this refill would
            // already reach cbRangeMode_ToolValueChanged.
            cbRangeMode.ToolValueChanged += new ToolEventHandler(cbRangeMode_ToolValueChanged);
            // Six items are added in a fixed order; their indices 0 to 5 are the ones both
            // SetRangeBoundsMode and cbRangeMode_ToolValueChanged rely on.
            cbRangeMode.ValueList.ValueListItems.Clear();
            cbRangeMode.ValueList.ValueListItems.Add("> a");
            cbRangeMode.ValueList.ValueListItems.Add("< a");
            cbRangeMode.ValueList.ValueListItems.Add("≥ a");
            cbRangeMode.ValueList.ValueListItems.Add("≤ a");
            cbRangeMode.ValueList.ValueListItems.Add("≥ a - < b");
            cbRangeMode.ValueList.ValueListItems.Add("> a - ≤ b");

            // The range-count box gets the entries 1 to 100, which matches the cap of 100 in
            // cbRanges_ToolValueChanged. SetMaxClasses can later replace this list.
            cbRangeCount = (ComboBoxTool)ultraToolbarsManager1.Tools[RANGECOUNT];
            cbRangeCount.ToolValueChanged += new ToolEventHandler(cbRanges_ToolValueChanged);
            cbRangeCount.ValueList.ValueListItems.Clear();

            // Items are added as strings, and cbRanges_ToolValueChanged casts Value to string
            // before parsing it.
            for (int i = 1; i <= 100; i++)
            {
                cbRangeCount.ValueList.ValueListItems.Add(i.ToString());
            }

            // Font der Buttons:
            ultraToolbarsManager1.Appearance.FontData.Name = "Microsoft Sans Serif";
            // Font settings go on the manager's shared Appearance, which the designer set for the
            // background color, so they apply to all tools.
            ultraToolbarsManager1.Appearance.FontData.SizeInPoints = 8.25F;


            // Captions for the distribution popup items and the calculation button come from
            // GuiStrings. After them, tooltips are set, and seven buttons are hidden by default:
            // equal attributes, show/hide layer objects, data distribution, legend settings,
            // settings, define sizes and open layer calculation.
            ultraToolbarsManager1.Tools[VALUE_DISTRIBUTION_EQUALCOUNT].SharedProps.Caption = GuiStrings.BtnUniformly;
            ultraToolbarsManager1.Tools[VALUE_DISTRIBUTION_EQUALDISTANCE].SharedProps.Caption = GuiStrings.BtnEqual;
            ultraToolbarsManager1.Tools[VALUE_DISTRIBUTION_NATURAL].SharedProps.Caption = GuiStrings.BtnNatural;
            ultraToolbarsManager1.Tools[VALUE_DISTRIBUTION_LOGARITHMIC].SharedProps.Caption = GuiStrings.BtnLogarithmic;
            ultraToolbarsManager1.Tools[VALUE_DISTRIBUTION_STATISTICAL].SharedProps.Caption = GuiStrings.BtnStatistical;
            ultraToolbarsManager1.Tools[OPEN_LAYER_CALCULATION].SharedProps.Caption = GuiStrings.BtnOpenLayerCalculations;


            ((Infragistics.Win.UltraWinToolbars.ToolsCollectionBase)ultraToolbarsManager1.Tools)[RANGECOUNT].SharedProps.ToolTipText = GuiStrings.TTBtnRanges;
            ((Infragistics.Win.UltraWinToolbars.ToolsCollectionBase)ultraToolbarsManager1.Tools)[RANGELIMITS].SharedProps.ToolTipText = GuiStrings.TTBtnRangebounds;
            ((Infragistics.Win.UltraWinToolbars.ToolsCollectionBase)ultraToolbarsManager1.Tools)[LOAD].SharedProps.ToolTipText = GuiStrings.TTRangesLaden;
            ((Infragistics.Win.UltraWinToolbars.ToolsCollectionBase)ultraToolbarsManager1.Tools)[SAVE].SharedProps.ToolTipText = GuiStrings.TTRangesSpeichern;
            ((Infragistics.Win.UltraWinToolbars.ToolsCollectionBase)ultraToolbarsManager1.Tools)[VALUE_DISTRIBUTION].SharedProps.ToolTipText = GuiStrings.TTVerteilung;
            ((Infragistics.Win.UltraWinToolbars.ToolsCollectionBase)ultraToolbarsManager1.Tools)[SHOW_DATA_DISTRIBUTION].SharedProps.ToolTipText = GuiStrings.TT_PresentationButton_DataDistribution;
            ((Infragistics.Win.UltraWinToolbars.ToolsCollectionBase)ultraToolbarsManager1.Tools)[LEGEND_SETTINGS].SharedProps.ToolTipText = GuiStrings.TT_PresentationButton_LegendSettings;
            ((Infragistics.Win.UltraWinToolbars.ToolsCollectionBase)ultraToolbarsManager1.Tools)[DEFINE_SIZES].SharedProps.ToolTipText = GuiStrings.TT_PresentationButton_DefineSizes;
            ((Infragistics.Win.UltraWinToolbars.ToolsCollectionBase)ultraToolbarsManager1.Tools)[OPEN_LAYER_CALCULATION].SharedProps.ToolTipText = GuiStrings.TT_BtnOpenLayerCalculations;

            ((Infragistics.Win.UltraWinToolbars.ToolsCollectionBase)ultraToolbarsManager1.Tools)[EQUAL_ATTRIBUTES].SharedProps.Visible = false;
            ((Infragistics.Win.UltraWinToolbars.ToolsCollectionBase)ultraToolbarsManager1.Tools)[SHOW_HIDE_LAYEROBJECTS].SharedProps.Visible = false;
            ((Infragistics.Win.UltraWinToolbars.ToolsCollectionBase)ultraToolbarsManager1.Tools)[SHOW_DATA_DISTRIBUTION].SharedProps.Visible = false;
            ((Infragistics.Win.UltraWinToolbars.ToolsCollectionBase)ultraToolbarsManager1.Tools)[LEGEND_SETTINGS].SharedProps.Visible = false;
            ((Infragistics.Win.UltraWinToolbars.ToolsCollectionBase)ultraToolbarsManager1.Tools)[SETTINGS].SharedProps.Visible = false;
            ((Infragistics.Win.UltraWinToolbars.ToolsCollectionBase)ultraToolbarsManager1.Tools)[DEFINE_SIZES].SharedProps.Visible = false;
            ((Infragistics.Win.UltraWinToolbars.ToolsCollectionBase)ultraToolbarsManager1.Tools)[OPEN_LAYER_CALCULATION].SharedProps.Visible = false;
        }

        /// <summary>
        /// Dispatches a click by tool key. Each plain button raises its event with this as sender
        /// and a null EventArgs, so handlers must not read the second argument. Every event is
        /// checked for subscribers first, so a click with no handler does nothing. Any exception
        /// from a subscriber is passed to GuiTools.HandleUnexpectedException instead of escaping
        /// into the toolbar.
        /// </summary>
        private void ultraToolbarsManager1_ToolClick(object sender, ToolClickEventArgs e)
        {
            try
            {
                // The combo box keys are not handled here; their changes go through the
                // ToolValueChanged handlers.
                switch (e.Tool.Key)
                {
                    // Verteilungsmethode
                    case VALUE_DISTRIBUTION_EQUALCOUNT:
                        // The five distribution items each raise DistributionChanged with their
                        // matching RangeCalcMode, for example the equal count item passes
                        // RangeCalcMode.EqualNumber.
                        if (DistributionChanged != null)
                            DistributionChanged(RangeCalcMode.EqualNumber);
                        break;
                    case VALUE_DISTRIBUTION_EQUALDISTANCE:
                        if (DistributionChanged != null)
                            DistributionChanged(RangeCalcMode.EqualDistance);
                        break;
                    case VALUE_DISTRIBUTION_NATURAL:
                        if (DistributionChanged != null)
                            DistributionChanged(RangeCalcMode.Natural);
                        break;
                    case VALUE_DISTRIBUTION_LOGARITHMIC:
                        if (DistributionChanged != null)
                            DistributionChanged(RangeCalcMode.Logarithmic);
                        break;
                    case VALUE_DISTRIBUTION_STATISTICAL:
                        if (DistributionChanged != null)
                            DistributionChanged(RangeCalcMode.Statistical);
                        break;
                    case LOAD:
                        if (LoadClicked != null)
                            LoadClicked(this, null);
                        break;
                    case SAVE:
                        if (SaveClicked != null)
                            SaveClicked(this, null);
                        break;
                    // A click on the distribution popup itself opens its menu of distribution
                    // methods; the designer creates this tool as a PopupMenuTool.
                    case VALUE_DISTRIBUTION:
                        (e.Tool as PopupMenuTool).ShowPopup();
                        break;
                    // The state is toggled before the event is raised, so a handler that reads
                    // ShowLayerObjects already sees the new value. Starting from true, one click
                    // sets it to false with the unlit bulb, and a second click sets it back.
                    case SHOW_HIDE_LAYEROBJECTS:
                        InitShowHideLayerObjects(!_showLayerObjects);
                        if (ShowHideLayerObjectsClicked != null)
                            ShowHideLayerObjectsClicked(this, null);
                        break;
                    case EQUAL_ATTRIBUTES:
                        if (EqualAttributesClicked != null)
                            EqualAttributesClicked(this, null);
                        break;
                    case SHOW_DATA_DISTRIBUTION:
                        if (ShowDataDistributionClicked != null)
                            ShowDataDistributionClicked(this, null);
                        break;
                    case LEGEND_SETTINGS:
                        if (LegendSettingsClicked != null)
                            LegendSettingsClicked(this, null);
                        break;
                    case SETTINGS:
                        if (SettingsClicked != null)
                            SettingsClicked(this, null);
                        break;
                    case DEFINE_SIZES:
                        if (DefineSizesClicked != null)
                            DefineSizesClicked(this, null);
                        break;
                    case OPEN_LAYER_CALCULATION:
                        if (OpenCalculationsClicked != null)
                        {
                            OpenCalculationsClicked(this, null);
                        }
                        break ;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any subscriber end here, so a failing handler does not break the
                // toolbar.
                GuiTools.HandleUnexpectedException(this, ex);
            }

        }

        /// <summary>
        /// Turns the selected range-limits entry into a RangeBoundsMode and raises
        /// RangeBoundsModeChanged. It returns at once while SetRangeBoundsMode is writing the
        /// selection.
        /// </summary>
        private void cbRangeMode_ToolValueChanged(object sender, ToolEventArgs e)
        {
            try
            {
                if (_Initializing) return;
                // The starting value, DownIncluded, is the same mode that index 3 maps to.
                SymeLor.GeoMarketing.Api.RangeBoundsMode rbm = RangeBoundsMode.DownIncluded;
                // The indices must match the order of the items added in the constructor, and
                // SetRangeBoundsMode uses the same order. Any index outside 0–5, such as -1 when
                // no item is selected, falls back to SmallerEqualA.
                switch (cbRangeMode.SelectedIndex)
                {
                    case 0:
                        rbm = RangeBoundsMode.UpLocked;
                        break;
                    case 1:
                        rbm = RangeBoundsMode.DownLocked;
                        break;
                    case 2:
                        rbm = RangeBoundsMode.UpIncluded;
                        break;
                    case 3:
                        rbm = RangeBoundsMode.DownIncluded;
                        break;
                    case 4:
                        rbm = RangeBoundsMode.UpLockedDownOpen;
                        break;
                    case 5:
                        rbm = RangeBoundsMode.UpOpenDownLocked;
                        break;
                }
                // The event is raised even when the new mode equals the previous one, since the
                // selection is not compared with any stored value.
                if (RangeBoundsModeChanged != null)
                    RangeBoundsModeChanged(rbm);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }

        }

        /// <summary>
        /// Parses with NumberStyles.Integer under the current culture, which accepts surrounding
        /// white space and a leading sign but no decimal separator. So "12" gives 12, " 7 " gives
        /// 7, and "2.5" or an empty string fails and gives -1.
        /// </summary>
        private int stringToInt(string s)
        {
            double d;
            if (double.TryParse(s, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.CurrentInfo, out d))
                return (int)d;
            else
                return -1;
        }

        /// <summary>
        /// Reads the class count typed or picked in the box, caps it at 100, and raises
        /// ClassCountChanged for counts from 1 to 100. Any other input is replaced by _ClassCount
        /// without an event. For example "150" becomes 100, the text is rewritten to "100" and the
        /// event gets 100, while "abc" parses to -1 and the text goes back to the stored count.
        /// </summary>
        private void cbRanges_ToolValueChanged(object sender, ToolEventArgs e)
        {
            try
            {
                // Returns while SetClasses is writing the value.
                if (_Initializing) return;
                // Ventil gegen durch die Anzeige von MessageBoxes hervorgerufene onChange-Events der Textbox
                cbRangeCount.SharedProps.Enabled = false;
                // Skipped when this call was fired by one of the corrective writes below, which
                // would otherwise parse and correct the value a second time.
                if (!_InvalidNumberRead)
                {
                    // The cast expects Value to be a string, as the list items and all writes in
                    // this class are. An exception here is caught below, which enables the box
                    // again.
                    int i = stringToInt((string)cbRangeCount.Value);
                    // The cap stays 100 even when SetMaxClasses has shortened the list, so a typed
                    // value above that list's maximum but at most 100 is still passed on.
                    if (i > 100)
                    {
                        i = 100;
                        _InvalidNumberRead = true;
                        cbRangeCount.Value = (100).ToString();
                        _InvalidNumberRead = false;

                    }
                    // Any result from 1 to 100 is passed on. Zero and the -1 from a failed
                    // parse land in the else branch.
                    if (i >= 1)
                    {
                        if (ClassCountChanged != null)
                            ClassCountChanged(i);
                    }
                    else
                    {
                        _InvalidNumberRead = true;
                        // Unparseable, zero or negative text is replaced by the last count given to
                        // SetClasses, or 5 if SetClasses was never called. No event is raised in
                        // that case.
                        cbRangeCount.Value = _ClassCount.ToString();
                        _InvalidNumberRead = false;
                    }
                }
                // Enabled is restored on the normal path here and on the exception path below, so
                // the box is not left disabled.
                cbRangeCount.SharedProps.Enabled = true;
            }
            catch (Exception ex)
            {
                // Re-enabled before the exception is reported, so the box stays usable after the
                // error dialog.
                cbRangeCount.SharedProps.Enabled = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }

        }

        /// <summary>
        /// Always cancels, so the customize dialog never opens. This matches the designer setting
        /// that locks the toolbars and turns off runtime customization.
        /// </summary>
        private void ultraToolbarsManager1_BeforeDisplayCustomizeDialog(object sender, BeforeDisplayCustomizeDialogEventArgs e)
        {
            try
            {
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }


        /// <summary>
        /// OnResize behebt Laufzeitfehler "Unbekannter Fehler in GIS-Bibliothek" falls Toolbar nach Schließen einer MessageBox im Fokus war
        /// </summary>
        private void PresentationOptions_Resize(object sender, EventArgs e)
        {
            try
            {
                // Sizes the bottom dock area, which holds ultraToolbar1, to the whole client size
                // on every resize.
                _GridPresentationControl_Toolbars_Dock_Area_Bottom.Size = new Size(this.Width, this.Height);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Replaces the class-count entries with 1 to p. When p is zero or negative, the list is
        /// left empty. Typed values are still capped at 100, not at p, and the current value of the
        /// box is not changed here.
        /// </summary>
        internal void SetMaxClasses(int p)
        {
            cbRangeCount.ValueList.ValueListItems.Clear();
            {
                for (int i = 1; i <= p; i++)
                {
                    cbRangeCount.ValueList.ValueListItems.Add(i.ToString());
                }
            }
        }

        /// <summary>
        /// The host's handlers for these three delegates receive only the new value and no sender.
        /// ValueEventHandler carries the class count from 1 to 100.
        /// </summary>
        public delegate void DistModeEventHandler(SymeLor.GeoMarketing.Api.RangeCalcMode rcm);
        public delegate void ValueEventHandler(int pos);
        public delegate void BoundsEventHandler(SymeLor.GeoMarketing.Api.RangeBoundsMode rbm);




    }
}
