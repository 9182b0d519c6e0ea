/*
 * Runs a bottom-docked label toolbar that shows and edits a label's anchor alignment, text column
 * alignment, overlap control scope, constant font size and on-top drawing, and tells its owner
 * when the user changes one. The owner pushes current values in through the Init methods. These
 * store each value in a private field and swap the image and tooltip of the matching popup tool,
 * so the popup's face shows the active choice; the read-only properties hand the values back. A
 * click on a menu entry goes through the ToolClick handler, which calls the same Init method with
 * the picked value and then raises SettingsChanged; the Settings button raises
 * ShowExtendedSettingsClicked instead. The constructor must cache the designer images before any
 * Init call overwrites a popup image.
 */
#region Using Directives

using System;
using System.Windows.Forms;

using Infragistics.Win.UltraWinToolbars;

using SymeLor.GeoMarketing.Api;

#endregion

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    internal partial class LabelControlToolbar : UserControl
    {
        #region Private Constants

        /// <summary>
        /// Every lookup goes through the manager's Tools collection by key, and the click handler
        /// switches on e.Tool.Key, so each constant must equal the key string the designer gave its
        /// tool. Renaming a tool in the designer without changing its constant breaks both the
        /// lookups and the matching case.
        /// </summary>
        private const string TOOLKEY_OBJECTALIGN = "ObjectAlign";
        private const string TOOLKEY_OBJECTALIGN_CENTER = "ObjectAlignCenter";
        private const string TOOLKEY_OBJECTALIGN_LEFT = "ObjectAlignLeft";
        private const string TOOLKEY_OBJECTALIGN_LEFT_TOP = "ObjectAlignLeftTop";
        private const string TOOLKEY_OBJECTALIGN_LEFT_BOTTOM = "ObjectAlignLeftBottom";
        private const string TOOLKEY_OBJECTALIGN_RIGHT = "ObjectAlignRight";
        private const string TOOLKEY_OBJECTALIGN_RIGHT_TOP = "ObjectAlignRightTop";
        private const string TOOLKEY_OBJECTALIGN_RIGHT_BOTTOM = "ObjectAlignRightBottom";
        private const string TOOLKEY_OBJECTALIGN_TOP = "ObjectAlignTop";
        private const string TOOLKEY_OBJECTALIGN_BOTTOM = "ObjectAlignBottom";
        private const string TOOLKEY_OBJECTALIGN_FREE = "ObjectAlignFree";
        private const string TOOLKEY_OBJECTALIGN_FREE_LINE = "ObjectAlignFreeLine";
        private const string TOOLKEY_OBJECTALIGN_ONLINE = "ObjectAlignOnLine";
        private const string TOOLKEY_COLUMNALIGN = "ColumnAlign";
        private const string TOOLKEY_COLUMNALIGN_LEFT = "ColumnAlignLeft";
        private const string TOOLKEY_COLUMNALIGN_CENTER = "ColumnAlignCenter";
        private const string TOOLKEY_COLUMNALIGN_RIGHT = "ColumnAlignRight";
        /// <summary>
        /// This popup only displays the current overlap scope. The handler has no case for it or
        /// for the other two popup keys, so opening a menu changes nothing; only the entries inside
        /// the menus are acted on.
        /// </summary>
        private const string TOOLKEY_OVERLAPCONTROLLED_LAYER_OR_GLOBAL = "OverlapControlled_LayerOrGlobal";
        private const string TOOLKEY_OVERLAPCONTROLLED_LAYER = "OverlapControlled_InLayer";
        private const string TOOLKEY_OVERLAPCONTROLLED_GLOBAL = "OverlapControlled_Global";
        private const string TOOLKEY_FONTSIZE_CONSTANT = "FontSizeConstant";
        private const string TOOLKEY_LABELS_ONTOP = "LabelsOnTop";
        private const string TOOLKEY_SETTINGS = "Settings";

        #endregion

        #region Events

        /// <summary>
        /// Both events are raised with a null EventArgs rather than EventArgs.Empty, so subscribers
        /// must not read e. The Init methods never raise either event; only user clicks handled by
        /// the ToolClick handler do.
        /// </summary>
        public event EventHandler ShowExtendedSettingsClicked;
        public event EventHandler SettingsChanged;

        #endregion

        #region Private Variables

        /// <summary>
        /// These are filled in the constructor from the tools' designer appearances. The Init
        /// methods overwrite the popup tools' images, so IMAGE_OBJECTALIGN is the only copy of the
        /// ObjectAlign popup's original icon, which is put back for Undefined or an unmatched
        /// alignment type. If the constructor returns early they all stay null.
        /// </summary>
        private object IMAGE_OBJECTALIGN;
        private object IMAGE_OBJECTALIGN_CENTER;
        private object IMAGE_OBJECTALIGN_LEFT;
        private object IMAGE_OBJECTALIGN_LEFT_TOP;
        private object IMAGE_OBJECTALIGN_LEFT_BOTTOM;
        private object IMAGE_OBJECTALIGN_RIGHT;
        private object IMAGE_OBJECTALIGN_RIGHT_TOP;
        private object IMAGE_OBJECTALIGN_RIGHT_BOTTOM;
        private object IMAGE_OBJECTALIGN_TOP;
        private object IMAGE_OBJECTALIGN_BOTTOM;
        private object IMAGE_OBJECTALIGN_FREE;
        private object IMAGE_OBJECTALIGN_FREE_LINE;
        private object IMAGE_OBJECTALIGN_ONLINE;

        /// <summary>
        /// IMAGE_COLUMNALIGN holds the ColumnAlign popup's own designer icon and is restored when
        /// the column alignment is Undefined.
        /// </summary>
        private object IMAGE_COLUMNALIGN;
        private object IMAGE_COLUMNALIGN_LEFT;
        private object IMAGE_COLUMNALIGN_CENTER;
        private object IMAGE_COLUMNALIGN_RIGHT;

        /// <summary>
        /// The overlap popup's face alternates between the in-layer entry image and the global
        /// entry image, as set by InitOverlapControl.
        /// </summary>
        private object IMAGE_OVERLAPCONTROLLED_LAYER_OR_GLOBAL;
        private object IMAGE_OVERLAPCONTROLLED_LAYER;
        private object IMAGE_OVERLAPCONTROLLED_GLOBAL;

        private object IMAGE_FONTSIZE_CONSTANT;
        private object IMAGE_LABELS_ONTOP;

        /// <summary>
        /// These hold the last values given through an Init method or picked by a click, and the
        /// getters return them unchanged. _labelAlignment survives a switch to Free, FreeWithLine
        /// or OnLine, because the handler passes the stored value back in for those types.
        /// </summary>
        private LabelAlignmentType _labelAlignmentType;
        private LabelAlignment _labelAlignment;
        private LabelColumnAlignment _columnAlignment;
        private bool _overlappingControlActive;
        private bool _ignoreToolClickEvents;

        #endregion

        #region Public Properties

        /// <summary>
        /// When true, the ToolClick handler returns at once: no field changes, no popup face update
        /// and no event. The Init methods do not check this flag, so the owner can still push state
        /// while it is set.
        /// </summary>
        public bool IgnoreToolClickEvents
        {
            get { return _ignoreToolClickEvents; }
            set { _ignoreToolClickEvents = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The order matters: the designer builds the tools first, the images are cached before
        /// anything can change a popup appearance, captions and tooltips are localised, and only
        /// then is the click handler hooked up.
        /// </summary>
        public LabelControlToolbar()
        {
            InitializeComponent();

            // With no GuiManager instance, construction stops after the designer build. The image
            // fields stay null, captions and tooltips keep the designer's key-name texts, and
            // ToolClick is never handled, so clicks neither update state nor raise events.
            if (GuiManager.Instance == null)
                return;

            // Bilder laden
            IMAGE_OBJECTALIGN = ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.AppearancesSmall.Appearance.Image;
            // The image is read from the popup's appearance before any Init call can replace it.
            // Only the popup tools' appearances are ever written later; the entries' appearances
            // are left alone, so they keep their icons.
            IMAGE_OBJECTALIGN_CENTER = ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_CENTER].SharedProps.AppearancesSmall.Appearance.Image;
            IMAGE_OBJECTALIGN_LEFT = ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_LEFT].SharedProps.AppearancesSmall.Appearance.Image;
            IMAGE_OBJECTALIGN_LEFT_TOP = ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_LEFT_TOP].SharedProps.AppearancesSmall.Appearance.Image;
            IMAGE_OBJECTALIGN_LEFT_BOTTOM = ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_LEFT_BOTTOM].SharedProps.AppearancesSmall.Appearance.Image;
            IMAGE_OBJECTALIGN_RIGHT = ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_RIGHT].SharedProps.AppearancesSmall.Appearance.Image;
            IMAGE_OBJECTALIGN_RIGHT_TOP = ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_RIGHT_TOP].SharedProps.AppearancesSmall.Appearance.Image;
            IMAGE_OBJECTALIGN_RIGHT_BOTTOM = ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_RIGHT_BOTTOM].SharedProps.AppearancesSmall.Appearance.Image;
            IMAGE_OBJECTALIGN_TOP = ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_TOP].SharedProps.AppearancesSmall.Appearance.Image;
            IMAGE_OBJECTALIGN_BOTTOM = ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_BOTTOM].SharedProps.AppearancesSmall.Appearance.Image;
            IMAGE_OBJECTALIGN_FREE = ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_FREE].SharedProps.AppearancesSmall.Appearance.Image;
            IMAGE_OBJECTALIGN_FREE_LINE = ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_FREE_LINE].SharedProps.AppearancesSmall.Appearance.Image;
            IMAGE_OBJECTALIGN_ONLINE = ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_ONLINE].SharedProps.AppearancesSmall.Appearance.Image;

            IMAGE_COLUMNALIGN = ultraToolbarsManager1.Tools[TOOLKEY_COLUMNALIGN].SharedProps.AppearancesSmall.Appearance.Image;
            IMAGE_COLUMNALIGN_LEFT = ultraToolbarsManager1.Tools[TOOLKEY_COLUMNALIGN_LEFT].SharedProps.AppearancesSmall.Appearance.Image;
            IMAGE_COLUMNALIGN_CENTER = ultraToolbarsManager1.Tools[TOOLKEY_COLUMNALIGN_CENTER].SharedProps.AppearancesSmall.Appearance.Image;
            IMAGE_COLUMNALIGN_RIGHT = ultraToolbarsManager1.Tools[TOOLKEY_COLUMNALIGN_RIGHT].SharedProps.AppearancesSmall.Appearance.Image;
            IMAGE_OVERLAPCONTROLLED_LAYER_OR_GLOBAL = ultraToolbarsManager1.Tools[TOOLKEY_OVERLAPCONTROLLED_LAYER_OR_GLOBAL].SharedProps.AppearancesSmall.Appearance.Image;
            IMAGE_OVERLAPCONTROLLED_LAYER = ultraToolbarsManager1.Tools[TOOLKEY_OVERLAPCONTROLLED_LAYER].SharedProps.AppearancesSmall.Appearance.Image;
            IMAGE_OVERLAPCONTROLLED_GLOBAL = ultraToolbarsManager1.Tools[TOOLKEY_OVERLAPCONTROLLED_GLOBAL].SharedProps.AppearancesSmall.Appearance.Image;

            IMAGE_FONTSIZE_CONSTANT = ultraToolbarsManager1.Tools[TOOLKEY_FONTSIZE_CONSTANT].SharedProps.AppearancesSmall.Appearance.Image;
            IMAGE_LABELS_ONTOP = ultraToolbarsManager1.Tools[TOOLKEY_LABELS_ONTOP].SharedProps.AppearancesSmall.Appearance.Image;

            // Replaces the designer's placeholder captions, which are the key names, with
            // GuiStrings texts. Key names give only the side, while the texts name the full
            // position. For example, the ObjectAlignLeft entry gets the CenterLeft text and the
            // ObjectAlignTop entry gets the TopCenter text, matching the MiddleLeft and TopCenter
            // values the handler sets for them.
            ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_CENTER].SharedProps.Caption = GuiStrings.LabelSettngsControl_ObjectAlign_Center;
            ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_LEFT].SharedProps.Caption = GuiStrings.LabelSettngsControl_ObjectAlign_CenterLeft;
            ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_LEFT_TOP].SharedProps.Caption = GuiStrings.LabelSettngsControl_ObjectAlign_TopLeft;
            ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_LEFT_BOTTOM].SharedProps.Caption = GuiStrings.LabelSettngsControl_ObjectAlign_BottomLeft;
            ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_RIGHT].SharedProps.Caption = GuiStrings.LabelSettngsControl_ObjectAlign_CenterRight;
            ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_RIGHT_TOP].SharedProps.Caption = GuiStrings.LabelSettngsControl_ObjectAlign_TopRight;
            ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_RIGHT_BOTTOM].SharedProps.Caption = GuiStrings.LabelSettngsControl_ObjectAlign_BottomRight;
            ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_TOP].SharedProps.Caption = GuiStrings.LabelSettngsControl_ObjectAlign_TopCenter;
            ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_BOTTOM].SharedProps.Caption = GuiStrings.LabelSettngsControl_ObjectAlign_BottomCenter;
            ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_FREE].SharedProps.Caption = GuiStrings.LabelSettngsControl_ObjectAlign_Free;
            ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_FREE_LINE].SharedProps.Caption = GuiStrings.LabelSettngsControl_ObjectAlign_FreeWithLine;
            ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_ONLINE].SharedProps.Caption = GuiStrings.LabelSettngsControl_ObjectAlign_OnLine;

            // Only the three choosable entries get captions. Undefined has no menu entry and
            // appears only as the popup's face.
            ultraToolbarsManager1.Tools[TOOLKEY_COLUMNALIGN_LEFT].SharedProps.Caption = GuiStrings.LabelSettngsControl_LabelColumnAlign_Left;
            ultraToolbarsManager1.Tools[TOOLKEY_COLUMNALIGN_CENTER].SharedProps.Caption = GuiStrings.LabelSettngsControl_LabelColumnAlign_Center;
            ultraToolbarsManager1.Tools[TOOLKEY_COLUMNALIGN_RIGHT].SharedProps.Caption = GuiStrings.LabelSettngsControl_LabelColumnAlign_Right;

            // The in-layer entry gets the "control off" text and the global entry the "control on"
            // text. InitOverlapControl sets the same strings as the popup tooltip, so the tooltip
            // repeats the caption of the chosen entry.
            ultraToolbarsManager1.Tools[TOOLKEY_OVERLAPCONTROLLED_LAYER].SharedProps.Caption = GuiStrings.GlobalLabelControlOff;
            ultraToolbarsManager1.Tools[TOOLKEY_OVERLAPCONTROLLED_GLOBAL].SharedProps.Caption = GuiStrings.GlobalLabelControlOn;

            // The two state buttons and the Settings button only get tooltips here; their captions
            // keep the designer's key names.
            ultraToolbarsManager1.Tools[TOOLKEY_FONTSIZE_CONSTANT].SharedProps.ToolTipText = GuiStrings.LabelsConstant;
            ultraToolbarsManager1.Tools[TOOLKEY_LABELS_ONTOP].SharedProps.ToolTipText = GuiStrings.LabelsOnTop;
            ultraToolbarsManager1.Tools[TOOLKEY_SETTINGS].SharedProps.ToolTipText = GuiStrings.LabelControl_TT_ShowSettings;

            // Toolbar-Items Event aktivieren
            ultraToolbarsManager1.ToolClick += new ToolClickEventHandler(handle_ultraToolbarsManager1_ToolClick);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Updates the ObjectAlign popup's face and then stores both arguments. For example,
        /// (ObjectAligned, BottomRight) sets the face to the bottom-right icon and the tooltip to
        /// the prefix plus the BottomRight text. (Free, TopLeft) shows the free icon and still
        /// stores TopLeft.
        /// </summary>
        public void InitObjectAlignment(LabelAlignmentType labelAlignmentType, LabelAlignment labelAlignment)
        {
            // Only the ObjectAligned type looks at labelAlignment to pick a face. Each
            // LabelAlignment value maps to the entry with the matching side, with Middle becoming
            // the plain side or centre entry. A value missing from the switch leaves the face as
            // it was, yet it is still stored below.
            if (labelAlignmentType == LabelAlignmentType.ObjectAligned)
            {
                switch (labelAlignment)
                {
                    case LabelAlignment.TopLeft:
                        ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.AppearancesSmall.Appearance.Image = IMAGE_OBJECTALIGN_LEFT_TOP;
                        ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.ToolTipText = GuiStrings.LabelSettngsControl_ObjectAlign_Prefix + GuiStrings.LabelSettngsControl_ObjectAlign_TopLeft;
                        break;
                    case LabelAlignment.MiddleLeft:
                        ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.AppearancesSmall.Appearance.Image = IMAGE_OBJECTALIGN_LEFT;
                        ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.ToolTipText = GuiStrings.LabelSettngsControl_ObjectAlign_Prefix + GuiStrings.LabelSettngsControl_ObjectAlign_CenterLeft;
                        break;
                    case LabelAlignment.BottomLeft:
                        ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.AppearancesSmall.Appearance.Image = IMAGE_OBJECTALIGN_LEFT_BOTTOM;
                        ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.ToolTipText = GuiStrings.LabelSettngsControl_ObjectAlign_Prefix + GuiStrings.LabelSettngsControl_ObjectAlign_BottomLeft;
                        break;
                    case LabelAlignment.TopCenter:
                        ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.AppearancesSmall.Appearance.Image = IMAGE_OBJECTALIGN_TOP;
                        ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.ToolTipText = GuiStrings.LabelSettngsControl_ObjectAlign_Prefix + GuiStrings.LabelSettngsControl_ObjectAlign_TopCenter;
                        break;
                    case LabelAlignment.MiddleCenter:
                        ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.AppearancesSmall.Appearance.Image = IMAGE_OBJECTALIGN_CENTER;
                        ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.ToolTipText = GuiStrings.LabelSettngsControl_ObjectAlign_Prefix + GuiStrings.LabelSettngsControl_ObjectAlign_Center;
                        break;
                    case LabelAlignment.BottomCenter:
                        ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.AppearancesSmall.Appearance.Image = IMAGE_OBJECTALIGN_BOTTOM;
                        ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.ToolTipText = GuiStrings.LabelSettngsControl_ObjectAlign_Prefix + GuiStrings.LabelSettngsControl_ObjectAlign_BottomCenter;
                        break;
                    case LabelAlignment.TopRight:
                        ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.AppearancesSmall.Appearance.Image = IMAGE_OBJECTALIGN_RIGHT_TOP;
                        ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.ToolTipText = GuiStrings.LabelSettngsControl_ObjectAlign_Prefix + GuiStrings.LabelSettngsControl_ObjectAlign_TopRight;
                        break;
                    case LabelAlignment.MiddleRight:
                        ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.AppearancesSmall.Appearance.Image = IMAGE_OBJECTALIGN_RIGHT;
                        ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.ToolTipText = GuiStrings.LabelSettngsControl_ObjectAlign_Prefix + GuiStrings.LabelSettngsControl_ObjectAlign_CenterRight;
                        break;
                    case LabelAlignment.BottomRight:
                        ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.AppearancesSmall.Appearance.Image = IMAGE_OBJECTALIGN_RIGHT_BOTTOM;
                        ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.ToolTipText = GuiStrings.LabelSettngsControl_ObjectAlign_Prefix + GuiStrings.LabelSettngsControl_ObjectAlign_BottomRight;
                        break;
                    // Undefined brings back the popup's original designer icon cached in
                    // IMAGE_OBJECTALIGN.
                    case LabelAlignment.Undefined:
                        ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.AppearancesSmall.Appearance.Image = IMAGE_OBJECTALIGN;
                        ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.ToolTipText = GuiStrings.LabelSettngsControl_ObjectAlign_Prefix + GuiStrings.LabelSettngsControl_ObjectAlign_Undefined;
                        break;
                }
            }
            else if (labelAlignmentType == LabelAlignmentType.Free)
            {
                // For the Free, FreeWithLine and OnLine types the face ignores labelAlignment, but
                // the value is still kept so that a later anchored choice can reuse it.
                ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.AppearancesSmall.Appearance.Image = IMAGE_OBJECTALIGN_FREE;
                ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.ToolTipText = GuiStrings.LabelSettngsControl_ObjectAlign_Prefix + GuiStrings.LabelSettngsControl_ObjectAlign_Free;
            }
            else if (labelAlignmentType == LabelAlignmentType.FreeWithLine)
            {
                ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.AppearancesSmall.Appearance.Image = IMAGE_OBJECTALIGN_FREE_LINE;
                ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.ToolTipText = GuiStrings.LabelSettngsControl_ObjectAlign_Prefix + GuiStrings.LabelSettngsControl_ObjectAlign_FreeWithLine;
            }
            else if (labelAlignmentType == LabelAlignmentType.OnLine)
            {
                ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.AppearancesSmall.Appearance.Image = IMAGE_OBJECTALIGN_ONLINE;
                ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.ToolTipText = GuiStrings.LabelSettngsControl_ObjectAlign_Prefix + GuiStrings.LabelSettngsControl_ObjectAlign_OnLine;
            }
            else
            {
                // Any other type value falls back to the same undefined face as
                // LabelAlignment.Undefined.
                ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.AppearancesSmall.Appearance.Image = IMAGE_OBJECTALIGN;
                ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN].SharedProps.ToolTipText = GuiStrings.LabelSettngsControl_ObjectAlign_Prefix + GuiStrings.LabelSettngsControl_ObjectAlign_Undefined;
            }

            // Both fields are set after the face update on every path, including when no switch
            // case matched.
            _labelAlignmentType = labelAlignmentType;
            _labelAlignment = labelAlignment;
        }

        /// <summary>
        /// Shows or hides the OnLine entry in the ObjectAlign menu through the tool's shared
        /// properties. Hiding it does not stop InitObjectAlignment from showing the OnLine face
        /// when the owner passes that type.
        /// </summary>
        public bool IsToolVisible_ObjectAlign_OnLine
        {
            get { return ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_ONLINE].SharedProps.Visible; }
            set { ultraToolbarsManager1.Tools[TOOLKEY_OBJECTALIGN_ONLINE].SharedProps.Visible = value; }
        }

        /// <summary>
        /// Works like InitObjectAlignment for the ColumnAlign popup. A value outside the four cases
        /// leaves the face unchanged but is still stored in _columnAlignment.
        /// </summary>
        public void InitColumnAlignment(LabelColumnAlignment columnAlignment)
        {
            switch (columnAlignment)
            {
                case LabelColumnAlignment.Left:
                    ultraToolbarsManager1.Tools[TOOLKEY_COLUMNALIGN].SharedProps.AppearancesSmall.Appearance.Image = IMAGE_COLUMNALIGN_LEFT;
                    ultraToolbarsManager1.Tools[TOOLKEY_COLUMNALIGN].SharedProps.ToolTipText = GuiStrings.LabelSettngsControl_LabelColumnAlign_Prefix + GuiStrings.LabelSettngsControl_LabelColumnAlign_Left;
                    break;

                case LabelColumnAlignment.Center:
                    ultraToolbarsManager1.Tools[TOOLKEY_COLUMNALIGN].SharedProps.AppearancesSmall.Appearance.Image = IMAGE_COLUMNALIGN_CENTER;
                    ultraToolbarsManager1.Tools[TOOLKEY_COLUMNALIGN].SharedProps.ToolTipText = GuiStrings.LabelSettngsControl_LabelColumnAlign_Prefix + GuiStrings.LabelSettngsControl_LabelColumnAlign_Center;
                    break;

                case LabelColumnAlignment.Right:
                    ultraToolbarsManager1.Tools[TOOLKEY_COLUMNALIGN].SharedProps.AppearancesSmall.Appearance.Image = IMAGE_COLUMNALIGN_RIGHT;
                    ultraToolbarsManager1.Tools[TOOLKEY_COLUMNALIGN].SharedProps.ToolTipText = GuiStrings.LabelSettngsControl_LabelColumnAlign_Prefix + GuiStrings.LabelSettngsControl_LabelColumnAlign_Right;
                    break;

                case LabelColumnAlignment.Undefined:
                    ultraToolbarsManager1.Tools[TOOLKEY_COLUMNALIGN].SharedProps.AppearancesSmall.Appearance.Image = IMAGE_COLUMNALIGN;
                    ultraToolbarsManager1.Tools[TOOLKEY_COLUMNALIGN].SharedProps.ToolTipText = GuiStrings.LabelSettngsControl_LabelColumnAlign_Prefix + GuiStrings.LabelSettngsControl_LabelColumnAlign_Undefined;
                    break;
            }

            _columnAlignment = columnAlignment;
        }

        /// <summary>
        /// When active is true, the popup face takes the global entry's icon and the "on" tooltip;
        /// when false, the in-layer icon and the "off" tooltip. The flag is then stored for
        /// OverlapControlActive.
        /// </summary>
        public void InitOverlapControl(bool active)
        {
            if (active)
            {
                ultraToolbarsManager1.Tools[TOOLKEY_OVERLAPCONTROLLED_LAYER_OR_GLOBAL].SharedProps.AppearancesSmall.Appearance.Image = IMAGE_OVERLAPCONTROLLED_GLOBAL;
                ultraToolbarsManager1.Tools[TOOLKEY_OVERLAPCONTROLLED_LAYER_OR_GLOBAL].SharedProps.ToolTipText = GuiStrings.GlobalLabelControlOn;
            }
            else
            {
                ultraToolbarsManager1.Tools[TOOLKEY_OVERLAPCONTROLLED_LAYER_OR_GLOBAL].SharedProps.AppearancesSmall.Appearance.Image = IMAGE_OVERLAPCONTROLLED_LAYER;
                ultraToolbarsManager1.Tools[TOOLKEY_OVERLAPCONTROLLED_LAYER_OR_GLOBAL].SharedProps.ToolTipText = GuiStrings.GlobalLabelControlOff;
            }
            _overlappingControlActive = active;
        }

        /// <summary>
        /// No field backs this setting: the value lives only in the state button's Checked flag,
        /// which FontSizeConstant reads back. The cast holds because the designer creates this key
        /// as a StateButtonTool.
        /// </summary>
        public void InitFontSizeZoomEfffect(bool constant)
        {
            ((StateButtonTool)ultraToolbarsManager1.Tools[TOOLKEY_FONTSIZE_CONSTANT]).Checked = constant;
        }

        /// <summary>
        /// Like InitFontSizeZoomEfffect, this stores the value only in the state button's Checked
        /// flag, which LabelsOnTop reads back.
        /// </summary>
        public void InitLabelsOnTop(bool onTop)
        {
            ((StateButtonTool)ultraToolbarsManager1.Tools[TOOLKEY_LABELS_ONTOP]).Checked = onTop;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// These getters return the stored fields. Right after construction they hold the enum and
        /// bool defaults until an Init method or a click sets them.
        /// </summary>
        public LabelAlignmentType ObjectAlignmentType
        {
            get
            {
                return _labelAlignmentType;
            }
        }

        public LabelAlignment ObjectAlignment
        {
            get
            {
                return _labelAlignment;
            }
        }

        public LabelColumnAlignment ColumnAlignment
        {
            get
            {
                return _columnAlignment;
            }
        }

        public bool OverlapControlActive
        {
            get
            {
                return _overlappingControlActive;
            }
        }

        /// <summary>
        /// Reads the current Checked state directly. After a click, the value seen here is the one
        /// the owner gets once SettingsChanged fires.
        /// </summary>
        public bool FontSizeConstant
        {
            get
            {
                return ((StateButtonTool)ultraToolbarsManager1.Tools[TOOLKEY_FONTSIZE_CONSTANT]).Checked;
            }
        }

        public bool LabelsOnTop
        {
            get
            {
                return ((StateButtonTool)ultraToolbarsManager1.Tools[TOOLKEY_LABELS_ONTOP]).Checked;
            }
        }

        #endregion

        #region Private Event Handlers

        /// <summary>
        /// Turns a picked menu entry into a state change and a notification. For example, picking
        /// ColumnAlignCenter calls InitColumnAlignment(Center), so the popup shows the centre icon
        /// and _columnAlignment becomes Center. Then SettingsChanged(this, null) fires.
        /// </summary>
        private void handle_ultraToolbarsManager1_ToolClick(object sender, ToolClickEventArgs e)
        {
            // Ignored clicks leave fields and popup faces untouched, so the toolbar keeps showing
            // the previous choice.
            if (_ignoreToolClickEvents)
                return;
            
            switch (e.Tool.Key)
            {
                // State is always updated before the event is raised, so a SettingsChanged
                // subscriber that reads the properties sees the new choice. The null check skips
                // raising the event when nobody is subscribed.
                case TOOLKEY_OBJECTALIGN_CENTER:
                    InitObjectAlignment(LabelAlignmentType.ObjectAligned, LabelAlignment.MiddleCenter);
                    if (SettingsChanged != null) SettingsChanged(this, null);
                    break;
                case TOOLKEY_OBJECTALIGN_LEFT:
                    InitObjectAlignment(LabelAlignmentType.ObjectAligned, LabelAlignment.MiddleLeft);
                    if (SettingsChanged != null) SettingsChanged(this, null); 
                    break;
                case TOOLKEY_OBJECTALIGN_LEFT_TOP:
                    InitObjectAlignment(LabelAlignmentType.ObjectAligned, LabelAlignment.TopLeft);
                    if (SettingsChanged != null) SettingsChanged(this, null);
                    break;
                case TOOLKEY_OBJECTALIGN_LEFT_BOTTOM:
                    InitObjectAlignment(LabelAlignmentType.ObjectAligned, LabelAlignment.BottomLeft);
                    if (SettingsChanged != null) SettingsChanged(this, null); 
                    break;
                case TOOLKEY_OBJECTALIGN_RIGHT:
                    InitObjectAlignment(LabelAlignmentType.ObjectAligned, LabelAlignment.MiddleRight);
                    if (SettingsChanged != null) SettingsChanged(this, null); 
                    break;
                case TOOLKEY_OBJECTALIGN_RIGHT_TOP:
                    InitObjectAlignment(LabelAlignmentType.ObjectAligned, LabelAlignment.TopRight);
                    if (SettingsChanged != null) SettingsChanged(this, null); 
                    break;
                case TOOLKEY_OBJECTALIGN_RIGHT_BOTTOM:
                    InitObjectAlignment(LabelAlignmentType.ObjectAligned, LabelAlignment.BottomRight);
                    if (SettingsChanged != null) SettingsChanged(this, null); 
                    break;
                case TOOLKEY_OBJECTALIGN_TOP:
                    InitObjectAlignment(LabelAlignmentType.ObjectAligned, LabelAlignment.TopCenter);
                    if (SettingsChanged != null) SettingsChanged(this, null);
                    break;
                case TOOLKEY_OBJECTALIGN_BOTTOM:
                    InitObjectAlignment(LabelAlignmentType.ObjectAligned, LabelAlignment.BottomCenter);
                    if (SettingsChanged != null) SettingsChanged(this, null); 
                    break;
                // The free and on-line types pass the stored _labelAlignment back in, so the last
                // anchored position is kept rather than reset.
                case TOOLKEY_OBJECTALIGN_FREE:
                    InitObjectAlignment(LabelAlignmentType.Free, _labelAlignment);
                    if (SettingsChanged != null) SettingsChanged(this, null); 
                    break;
                case TOOLKEY_OBJECTALIGN_FREE_LINE:
                    InitObjectAlignment(LabelAlignmentType.FreeWithLine, _labelAlignment);
                    if (SettingsChanged != null) SettingsChanged(this, null); 
                    break;
                case TOOLKEY_OBJECTALIGN_ONLINE:
                    InitObjectAlignment(LabelAlignmentType.OnLine, _labelAlignment);
                    if (SettingsChanged != null) SettingsChanged(this, null);
                    break;
                case TOOLKEY_COLUMNALIGN_LEFT:
                    InitColumnAlignment(LabelColumnAlignment.Left);
                    if (SettingsChanged != null) SettingsChanged(this, null); 
                    break;
                case TOOLKEY_COLUMNALIGN_CENTER:
                    InitColumnAlignment(LabelColumnAlignment.Center);
                    if (SettingsChanged != null) SettingsChanged(this, null); 
                    break;
                case TOOLKEY_COLUMNALIGN_RIGHT:
                    InitColumnAlignment(LabelColumnAlignment.Right);
                    if (SettingsChanged != null) SettingsChanged(this, null); 
                    break;
                // The global entry turns overlap control on (true) and the in-layer entry turns it
                // off (false).
                case TOOLKEY_OVERLAPCONTROLLED_GLOBAL:
                    InitOverlapControl(true);
                    if (SettingsChanged != null) SettingsChanged(this, null); 
                    break;
                case TOOLKEY_OVERLAPCONTROLLED_LAYER:
                    InitOverlapControl(false);
                    if (SettingsChanged != null) SettingsChanged(this, null);
                    break;
                // The state buttons have no field to update, so the handler only notifies the
                // owner, which reads the value through LabelsOnTop or FontSizeConstant.
                case TOOLKEY_LABELS_ONTOP:
                    if (SettingsChanged != null) SettingsChanged(this, null); 
                    break;
                case TOOLKEY_FONTSIZE_CONSTANT:
                    if (SettingsChanged != null) SettingsChanged(this, null); 
                    break;
                // The Settings button changes no state here; it only raises
                // ShowExtendedSettingsClicked for the owner to act on.
                case TOOLKEY_SETTINGS:
                    if (ShowExtendedSettingsClicked != null) ShowExtendedSettingsClicked(this, null); 
                    break;
            }
        }

        #endregion
    }
}
