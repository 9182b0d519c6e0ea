/*
 * Keeps the main toolbar's buttons in step with the application, and saves and restores the
 * toolbar layout. It sets checked states, enabled states, captions and tooltips for font
 * formatting, undo/redo, quick info, the insert-object buttons and the map-info tools, and pushes
 * values into the floating perspective and detail controls. When code sets a Checked state itself,
 * it clears _ClickEnabled or _ToolClickHandlerEnabled while doing so. AttachManager swaps in an
 * external UltraToolbarsManager and DetachAttachedManager swaps the default back, so the two calls
 * must alternate. Saving and loading go through a MemoryStream, and the popup-container controls
 * are removed around the save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using GeoLengthUnit = SymeLor.GeoMarketing.Api.GeoLengthUnit;
using SymeLor.GeoMarketing.RegioControls;

using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinStatusBar;
using Infragistics.Win.Misc;

using SymeLor.GeoMarketing.Gui.Controls;


namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
    /// Internal Management of UltraToolbarsManager.
    /// </summary>
    internal partial class Toolbar
    {

        #region Eventhandling

        #region Fields

        /// <summary>
        /// Cleared while this class sets button states in code and set back afterwards;
        /// EnableClickEvent sets it directly from outside.
        /// </summary>
        private bool _ClickEnabled = true;
        /// <summary>
        /// Read through ErrorFile; starts as an empty string and is set to empty again in the
        /// constructor.
        /// </summary>
        private string _errorFile = "";
        private string _oldZoomComboText = "";
        private bool _ToolValueChangedEventEnabled = true;
        private Timer _Timer = new Timer();
        /// <summary>
        /// Cleared only for the duration of CanIgnoreInsertObjectToolClick, while it re-checks an
        /// insert button.
        /// </summary>
        private bool _ToolClickHandlerEnabled = true;
        private Dictionary<string, Control> _FileMenuControls = new Dictionary<string, Control>();

        /// <summary>
        /// set depending on selected font-style button FastFormat
        /// </summary>
        /// <param name="fontStyle"></param>
        internal void SetFastFormat_FontStyle(FontStyle fontStyle)
        {
            // disable click-event handler
            this._ClickEnabled = false;
            // Each flag is tested with a bitwise AND on the combined style. Bold|Italic checks
            // both buttons; Underline alone leaves both unchecked, because only these two buttons
            // exist here.
            StateButtonTool _tool = (StateButtonTool)_ToolbarsMngr.Tools["FastFormatFontBold"];
            _tool.Checked = (fontStyle & FontStyle.Bold) != 0;

            // Reuses the same local for the second button; both casts assume the tools are
            // StateButtonTools.
            _tool = (StateButtonTool)_ToolbarsMngr.Tools["FastFormatFontItalic"];
            _tool.Checked = (fontStyle & FontStyle.Italic) != 0;

            // enable click-event handler
            this._ClickEnabled = true;
        }
        /// <summary>
        /// set depending on selected font-effect button FastFormat
        /// </summary>
        /// <param name="regioFontEffect"></param>
        internal void SetFastFormat_FontEffect(RegioFontEffect regioFontEffect)
        {
            // disable click-event handler
            this._ClickEnabled = false;

            StateButtonTool _tool = (StateButtonTool)_ToolbarsMngr.Tools["FastFormatCaptionHalo"];
            // Only Halo checks the Halo button, and only Rectangle checks the Boxed button. Any
            // other effect leaves both unchecked.
            _tool.Checked              = (regioFontEffect == RegioFontEffect.Halo) ;

            _tool = (StateButtonTool)_ToolbarsMngr.Tools["FastFormatCaptionBoxed"];
            _tool.Checked              = (regioFontEffect == RegioFontEffect.Rectangle) ;

            // enable click-event handler
            this._ClickEnabled = true;
        }
        /// <summary>
        /// Enables or disables the undo tool and rebuilds its caption and tooltip title from the
        /// string table. Does nothing for a replaced toolbar or when no "EditUndo" tool exists.
        /// </summary>
        public void EnableUndoButton(bool Enable, string UndoLabel)
        {
            // quit, if it is a replaced toolbar
            if (IsReplaced()) { return; }

            if (_ToolbarsMngr.Tools.Exists("EditUndo"))
            {
                _ToolbarsMngr.Tools["EditUndo"].SharedProps.Enabled = Enable;

                // A disabled button always falls back to the plain caption, so a stale undo label
                // never stays visible on a greyed-out button.
                if (Enable)
                {
                    // Only an exact empty string selects the plain caption. A null label passes
                    // this test and concatenates as empty, giving a caption that ends in ": ". For
                    // example, label "Move" gives "<caption>: Move".
                    if (UndoLabel != "")
                    {
                        // The caption and tooltip are reset before being overwritten; the redo
                        // branch below does no such reset.
                        _ToolbarsMngr.Tools["EditUndo"].SharedProps.ResetCaption();
                        _ToolbarsMngr.Tools["EditUndo"].SharedProps.ResetToolTipText();
                        _ToolbarsMngr.Tools["EditUndo"].SharedProps.Caption =
                            GuiManager.StringTable.Get("tbEditUndo_Caption") + ": " + UndoLabel;
                        _ToolbarsMngr.Tools["EditUndo"].SharedProps.ToolTipTitle =
                            GuiManager.StringTable.Get("tbEditUndo_ToolTip") + ": " + UndoLabel;
                    }
                    else
                    {
                        _ToolbarsMngr.Tools["EditUndo"].SharedProps.Caption
                            = GuiManager.StringTable.Get("tbEditUndo_Caption");
                        _ToolbarsMngr.Tools["EditUndo"].SharedProps.ToolTipTitle
                            = GuiManager.StringTable.Get("tbEditUndo_ToolTip");
                    }
                }
                else
                {
                    _ToolbarsMngr.Tools["EditUndo"].SharedProps.Caption
                        = GuiManager.StringTable.Get("tbEditUndo_Caption");
                    _ToolbarsMngr.Tools["EditUndo"].SharedProps.ToolTipTitle
                        = GuiManager.StringTable.Get("tbEditUndo_ToolTip");
                }
            }
        }

        /// <summary>
        /// Same pattern as EnableUndoButton for the "EditRedo" tool: enabled state, plus a caption
        /// and tooltip title with ": label" appended only when enabled and the label is non-empty.
        /// </summary>
        public void EnableRedoButton(bool Enable, string RedoLabel)
        {
            // quit, if it is a replaced toolbar
            if (IsReplaced()) { return; }

            if (_ToolbarsMngr.Tools.Exists("EditRedo"))
            {
                _ToolbarsMngr.Tools["EditRedo"].SharedProps.Enabled = Enable;

                if (Enable)
                {
                    if (RedoLabel != "")
                    {
                        _ToolbarsMngr.Tools["EditRedo"].SharedProps.Caption =
                            GuiManager.StringTable.Get("tbEditRedo_Caption") + ": " + RedoLabel;
                        _ToolbarsMngr.Tools["EditRedo"].SharedProps.ToolTipTitle =
                            GuiManager.StringTable.Get("tbEditRedo_ToolTip") + ": " + RedoLabel;
                    }
                    else
                    {
                        _ToolbarsMngr.Tools["EditRedo"].SharedProps.Caption
                            = GuiManager.StringTable.Get("tbEditRedo_Caption");
                        _ToolbarsMngr.Tools["EditRedo"].SharedProps.ToolTipTitle
                            = GuiManager.StringTable.Get("tbEditRedo_ToolTip");
                    }
                }
                else
                {
                    _ToolbarsMngr.Tools["EditRedo"].SharedProps.Caption
                        = GuiManager.StringTable.Get("tbEditRedo_Caption");
                    _ToolbarsMngr.Tools["EditRedo"].SharedProps.ToolTipTitle
                        = GuiManager.StringTable.Get("tbEditRedo_ToolTip");
                }
            }
        }

        /// <summary>
        /// Unlike its neighbours, this checks neither IsReplaced nor whether the tool exists before
        /// indexing the tools collection.
        /// </summary>
        public void EnableParagraphStyle(bool enable)
        {
            _ToolbarsMngr.Tools["FastFormatParagraphStyle"].SharedProps.Enabled = enable;
        }
        
        /// <summary>
        /// Set the state of the 'Show quick infos on the map' button.
        /// </summary>
        /// <param name="Check"></param>
        public void CheckShowQuickInfoButton(bool Check)
        {
            // quit, if it is a replaced toolbar
            if (IsReplaced()) { return; }

            // The tool lookup is guarded, so a layout without this button is left alone.
            if (_ToolbarsMngr.Tools.Exists("MapShowQuickInfo"))
            {
                // Saves the current flag and restores it afterwards instead of forcing it to true.
                // This means an earlier EnableClickEvent(false) still holds after this call.
                bool enabled = _ClickEnabled;
                _ClickEnabled = false;
                ((StateButtonTool)_ToolbarsMngr.Tools["MapShowQuickInfo"]).Checked = Check;
                // When checked, the caption and tooltip title both use the "Off" string; when
                // unchecked, both use the "On" string.
                _ClickEnabled = enabled;

                ((StateButtonTool)_ToolbarsMngr.Tools["MapShowQuickInfo"]).SharedProps.Caption
                    = (Check
                       ? GuiManager.StringTable.Get("tbMapShowQuickInfoOff_Caption")
                       : GuiManager.StringTable.Get("tbMapShowQuickInfoOn_Caption"));

                ((StateButtonTool)_ToolbarsMngr.Tools["MapShowQuickInfo"]).SharedProps.ToolTipTitle
                    = (Check
                       ? GuiManager.StringTable.Get("tbMapShowQuickInfoOff_Caption")
                       : GuiManager.StringTable.Get("tbMapShowQuickInfoOn_Caption"));
            }
        }

        /// <summary>
        /// Aktiviert/Deaktiviert die Auswertung der Click-Events
        /// z.B. wenn in ToolValueChanged ereignisse sowieso alle ClickEvents ausgeführt werden
        /// </summary>
        /// <param name="Enable"></param>
        public void EnableClickEvent(bool Enable)
        {
            // Sets the same flag that the SetFastFormat methods and CheckShowQuickInfoButton
            // change temporarily. Note that SetFastFormat_FontStyle and SetFastFormat_FontEffect
            // set it back to true when they finish.
            this._ClickEnabled = Enable;
        }


        /// <summary>
        /// Updates the appearance of MapPerspectiveWindow. It the //MapPerspective// is not shown
        /// nothing happens.
        /// </summary>
        /// <param name="enable">Indicated if control is enabled</param>
        /// <param name="Rotation">Current Rotation angle of //MapPerpective//</param>
        /// <param name="Tilt">Current Tilt angle of //MapPerspective//</param>
        /// <param name="TiltAxis">Current TiltAxis angle of //MapPerspective//</param>
        public void UpdateMapPerspectiveWindow(bool enable, float Rotation, float Tilt, float TiltAxis)
        {
            // quit, if it is a replaced toolbar
            if (IsReplaced()) { return; }

            // A null result means the floating perspective control isn't shown, and then nothing
            // is changed.
            MapPerspectiveControl fpiw = GetFloatingMapPerspectiveControl();
            if (fpiw != null)
            {
                // Disabling returns before the angles are written, so the control keeps its last
                // rotation, tilt and axis values.
                if (enable == false) { fpiw.Enabled = false; return; }
                fpiw.Enabled = true;
                fpiw.RotationAngle = Rotation;
                fpiw.TiltAngle = Tilt;
                fpiw.TiltAxisAngle = TiltAxis;
            }
        }

        /// <summary>
        /// Updates the appearance of MapDetailControl. It the //MapDetailControl// is not shown
        /// nothing happens.
        /// </summary>
        /// <param name="enable">Indicated if control is enabled</param>
        /// <param name="Detail">Current map detail</param>
        public void UpdateMapDetailWindow(bool enable, float Detail)
        {
            // quit, if it is a replaced toolbar
            if (IsReplaced()) { return; }

            // A null result means no floating detail control is shown, and then nothing is
            // changed.
            MapDetailControl fpiw = GetFloatingMapDetailControl();
            if (fpiw != null)
            {
                // When disabled, SetMapDetail is not called, so the previously shown detail stays.
                if (enable == false) { fpiw.Enabled = false; return; }
                fpiw.Enabled = true;
                fpiw.SetMapDetail(Detail);
            }
        }

        /// <summary>
        /// Checks the insert-type-button matching the current click type of the active layout.
        /// </summary>
        /// <param name="ToolKey"></param>
        /// <returns></returns>
        private bool CanIgnoreInsertObjectToolClick(string ToolKey)
        {
            // Returns true only when the active layout's click type already equals the insert type
            // named by ToolKey. In that case the matching button is checked again. A null layout
            // or an unrecognised key gives false.
            bool passed = false;
            LayoutControl lc = _GuiManager.GetActiveLayoutControl();

            // The handler flag is off while Checked is set here and is set back to true at the
            // end, whatever its value was before.
            this._ToolClickHandlerEnabled = false;
            if (lc != null)
            {
                // Each case compares with the LayoutClickType of the same name, except the two
                // symbol keys: InsertSymbolFromFile maps to InsertImageFromFile and
                // InsertSymbolFromPalette maps to InsertImageFromPalette.
                switch (ToolKey)
                {
                    case "InsertRect":     // Rectangle
                        if (lc.ClickType == LayoutClickType.InsertRect)
                        {
                            ((StateButtonTool)_ToolbarsMngr.Tools["InsertRect"]).Checked = true;
                            passed = true;
                        }
                        break;
                    case "InsertCircle":     // Circle
                        if (lc.ClickType == LayoutClickType.InsertCircle)
                        {
                            ((StateButtonTool)_ToolbarsMngr.Tools["InsertCircle"]).Checked = true;
                            passed = true;
                        }
                        break;
                    case "InsertRoundRect":     // Round-Rectangle
                        if (lc.ClickType == LayoutClickType.InsertRoundRect)
                        {
                            ((StateButtonTool)_ToolbarsMngr.Tools["InsertRoundRect"]).Checked = true;
                            passed = true;
                        }
                        break;
                    case "InsertPolyline":     // Polyline
                        if (lc.ClickType == LayoutClickType.InsertPolyline)
                        {
                            ((StateButtonTool)_ToolbarsMngr.Tools["InsertPolyline"]).Checked = true;
                            passed = true;
                        }
                        break;
                    case "InsertPolygon":     // Polygon
                        if (lc.ClickType == LayoutClickType.InsertPolygon)
                        {
                            ((StateButtonTool)_ToolbarsMngr.Tools["InsertPolygon"]).Checked = true;
                            passed = true;
                        }
                        break;
                    case "InsertPoint":     // Point
                        if (lc.ClickType == LayoutClickType.InsertPoint)
                        {
                            ((StateButtonTool)_ToolbarsMngr.Tools["InsertPoint"]).Checked = true;
                            passed = true;
                        }
                        break;
                    case "InsertText":     // Text
                        if (lc.ClickType == LayoutClickType.InsertText)
                        {
                            ((StateButtonTool)_ToolbarsMngr.Tools["InsertText"]).Checked = true;
                            passed = true;
                        }
                        break;
                    case "InsertOle":     // OLE-Object
                        if (lc.ClickType == LayoutClickType.InsertOle)
                        {
                            ((StateButtonTool)_ToolbarsMngr.Tools["InsertOle"]).Checked = true;
                            passed = true;
                        }
                        break;
                    case "InsertMap":     // Map
                        if (lc.ClickType == LayoutClickType.InsertMap)
                        {
                            ((StateButtonTool)_ToolbarsMngr.Tools["InsertMap"]).Checked = true;
                            passed = true;
                        }
                        break;
                    case "InsertTable":
                        if (lc.ClickType == LayoutClickType.InsertTable)
                        {
                            ((StateButtonTool)_ToolbarsMngr.Tools["InsertTable"]).Checked = true;
                            passed = true;
                        }
                        break;
                    case "InsertChart":
                        if (lc.ClickType == LayoutClickType.InsertChart)
                        {
                            ((StateButtonTool)_ToolbarsMngr.Tools["InsertChart"]).Checked = true;
                            passed = true;
                        }
                        break;
                    case "InsertGrid":     // TextGrid
                        if (lc.ClickType == LayoutClickType.InsertGrid)
                        {
                            ((StateButtonTool)_ToolbarsMngr.Tools["InsertGrid"]).Checked = true;
                            passed = true;
                        }
                        break;
                    case "InsertTOC":     // Table-of-Content
                        if (lc.ClickType == LayoutClickType.InsertTOC)
                        {
                            ((StateButtonTool)_ToolbarsMngr.Tools["InsertTOC"]).Checked = true;
                            passed = true;
                        }
                        break;
                    case "InsertSymbolFromFile":     // SymbolFile
                        if (lc.ClickType == LayoutClickType.InsertImageFromFile)
                        {
                            ((StateButtonTool)_ToolbarsMngr.Tools["InsertSymbolFromFile"]).Checked = true;
                            passed = true;
                        }
                        break;
                    case "InsertSymbolFromPalette":     // SymbolPalette
                        if (lc.ClickType == LayoutClickType.InsertImageFromPalette)
                        {
                            ((StateButtonTool)_ToolbarsMngr.Tools["InsertSymbolFromPalette"]).Checked = true;
                            passed = true;
                        }
                        break;
                    case "InsertLegend":     // Legend
                        if (lc.ClickType == LayoutClickType.InsertLegend)
                        {
                            ((StateButtonTool)_ToolbarsMngr.Tools["InsertLegend"]).Checked = true;
                            passed = true;
                        }
                        break;
                    case "InsertMapScale":     // MapScale
                        if (lc.ClickType == LayoutClickType.InsertMapScale)
                        {
                            ((StateButtonTool)_ToolbarsMngr.Tools["InsertMapScale"]).Checked = true;
                            passed = true;
                        }
                        break;
                    case "InsertNorthArrow":     // NorthArrow
                        if (lc.ClickType == LayoutClickType.InsertNorthArrow)
                        {
                            ((StateButtonTool)_ToolbarsMngr.Tools["InsertNorthArrow"]).Checked = true;
                            passed = true;
                        }
                        break;
                }
            }
            // Reached on every path, including a null layout and an unmatched key, because the
            // method has no early return.
            this._ToolClickHandlerEnabled = true;

            return passed;
        }

        #endregion Fields

        #region Public functions

        /// <summary>
        /// Exposes _errorFile as read-only.
        /// </summary>
        public string ErrorFile
        {
            get { return this._errorFile; }
        }

        public UltraToolbarsManager UltraToolbarsManager
        {
            get { return this._ToolbarsMngr; }
        }

        public IntrinsicMenuController IntrinsicMenuController
        {
            get { return this._IntrinsicMenuController; }
        }

        /// <summary>
        /// Rewrites the captions and tooltip titles of six tools from the current settings. Three
        /// distance settings are converted from meters into the display unit, while the drive time
        /// is used as stored, with a short minutes label.
        /// </summary>
        public void UpdateMapInfoSettingsToolStrings()
        {
            GeoLengthUnit displayUnit = GuiManager.RegioApplication.Settings.DistanceDisplayUnits;
            string distUnit = GuiTools.GetDistanceUnitString(displayUnit);

            // Stored values are treated as meters. For example, a radius of 1500 converted to
            // kilometres becomes 1.5 before formatting.
            float mapInfoRadius 
                = (float)ApiTools.ConvertDistanceUnits(GuiManager.RegioApplication.Settings.InfoToolRadius, GeoLengthUnit.Meter, displayUnit);

            float mapInfoBufferInWidth 
                = (float)ApiTools.ConvertDistanceUnits(GuiManager.RegioApplication.Settings.InfoToolBufferWidth, GeoLengthUnit.Meter, displayUnit);

            float mapInfoDrivingDistance 
                = (float)ApiTools.ConvertDistanceUnits(GuiManager.RegioApplication.Settings.InfoToolDriveDistance, GeoLengthUnit.Meter, displayUnit);

            // No unit conversion here; the value is formatted directly and labelled with the
            // str_Minutes_short text.
            float minDrivingTime = GuiManager.RegioApplication.Settings.InfoToolDriveTime;

            // Each number is formatted by Tools.NumberToString with 2 as the second argument, then
            // joined with the unit string by a space. The result fills the string-table entries
            // passed alongside the key.
            string _toolCaptionRadius = Tools.NumberToString(mapInfoRadius, 2) + " " + distUnit;
            string _toolCaptionBufferInWidth = Tools.NumberToString(mapInfoBufferInWidth, 2) + " " + distUnit;
            string _toolCaptionDrivingDistance = Tools.NumberToString(mapInfoDrivingDistance, 2) + " " + distUnit;
            string _toolCaptionDrivingTime = Tools.NumberToString(minDrivingTime, 2) + " " + GuiManager.StringTable.Get("str_Minutes_short");

            this._ToolbarsMngr.Tools["MapInfosInsideRadius"].SharedProps.Caption = GuiManager.StringTable.Get("tbMapInfosInsideRadius_Caption", _toolCaptionRadius);
            this._ToolbarsMngr.Tools["MapInfosInsideRadius"].SharedProps.ToolTipTitle = GuiManager.StringTable.Get("tbMapInfosInsideRadius_ToolTip", _toolCaptionRadius);

            this._ToolbarsMngr.Tools["MapInfosInsideBuffer"].SharedProps.Caption = GuiManager.StringTable.Get("tbMapInfosInsideBuffer_Caption", _toolCaptionBufferInWidth);
            this._ToolbarsMngr.Tools["MapInfosInsideBuffer"].SharedProps.ToolTipTitle = GuiManager.StringTable.Get("tbMapInfosInsideBuffer_ToolTip", _toolCaptionBufferInWidth);

            this._ToolbarsMngr.Tools["MapInfosInDriveDistance"].SharedProps.Caption = GuiManager.StringTable.Get("tbMapInfosInDriveDistance_Caption", _toolCaptionDrivingDistance);
            this._ToolbarsMngr.Tools["MapInfosInDriveDistance"].SharedProps.ToolTipTitle = GuiManager.StringTable.Get("tbMapInfosInDriveDistance_ToolTip", _toolCaptionDrivingDistance);

            this._ToolbarsMngr.Tools["MapInfosInDriveTime"].SharedProps.Caption = GuiManager.StringTable.Get("tbMapInfosInDriveTime_Caption", _toolCaptionDrivingTime);
            this._ToolbarsMngr.Tools["MapInfosInDriveTime"].SharedProps.ToolTipTitle = GuiManager.StringTable.Get("tbMapInfosInDriveTime_ToolTip", _toolCaptionDrivingTime);

            // The two select-by-drive tools reuse the drive-distance and drive-time texts built
            // for the map-info tools, so both pairs always show the same values.
            this._ToolbarsMngr.Tools["SelectByDriveDistance"].SharedProps.Caption = GuiManager.StringTable.Get("tbEditSelectByDriveDistance_Caption", _toolCaptionDrivingDistance);
            this._ToolbarsMngr.Tools["SelectByDriveDistance"].SharedProps.ToolTipTitle = GuiManager.StringTable.Get("tbEditSelectByDriveDistance_ToolTip", _toolCaptionDrivingDistance);

            this._ToolbarsMngr.Tools["SelectByDriveTime"].SharedProps.Caption = GuiManager.StringTable.Get("tbEditSelectByDriveTime_Caption", _toolCaptionDrivingTime);
            this._ToolbarsMngr.Tools["SelectByDriveTime"].SharedProps.ToolTipTitle = GuiManager.StringTable.Get("tbEditSelectByDriveTime_ToolTip", _toolCaptionDrivingTime);
        }

        /// <summary>
        /// A non-null _defaultManager marks that an external manager is attached. It holds the own
        /// manager until DetachAttachedManager restores it, and a second attach without a detach
        /// throws.
        /// </summary>
        public void AttachManager(UltraToolbarsManager manager)
        {
            if (_defaultManager == null)
            {
                this._defaultManager = this._ToolbarsMngr;

                // Runs while _ToolbarsMngr still points at the old manager, and so before the
                // swap, so the controls are taken out of the old manager's containers.
                this.RemoveControlsFromPopupControlContainers();

                this._ToolbarsMngr = manager;

                // Listeners are attached only after the swap, so they go to the new manager; the
                // popup controls are then added to its containers.
                this.AttachToolbarListeners();

                this.AddControlsToPopupControlContainers();
            }
            else
            {
                // A plain Exception is thrown instead of replacing the saved default, so the
                // default manager reference is never lost.
                throw new Exception("UltraToolbarsManager already attached");
            }
        }

        /// <summary>
        /// Reverses AttachManager. Listeners are detached and popup controls removed while the
        /// external manager is still current, then the default manager is restored and gets the
        /// controls back.
        /// </summary>
        public void DetachAttachedManager()
        {
            if (_defaultManager != null)
            {
                this.DetachToolbarListeners();

                this.RemoveControlsFromPopupControlContainers();

                this._ToolbarsMngr = this._defaultManager;

                this.AddControlsToPopupControlContainers();
                
                // Clearing the saved default marks the toolbar as unattached again, which allows a
                // later AttachManager.
                this._defaultManager = null;
            }
            else
            {
                throw new Exception("UltraToolbarsManager not attached");
            }
        }

        #endregion

        #endregion Eventhandling

        #region Constructor & Destructor

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="gm">GeomarketingManager</param>
        /// <param name="MainForm">MainForm holding the toolbars manager</param>
        internal Toolbar(GuiManager gm, frmMain MainForm)
        {
            // The manager comes from the main form's UltraToolbar, and the navigation status bar
            // is also taken from the form.
            _GuiManager = gm;
            _MainForm = MainForm;
            _ToolbarsMngr = _MainForm.UltraToolbar;
            _StatusbarNavigation = MainForm.StatusbarNavigation;

            // Listeners are attached before _TearawayToolbars and the flags are set below.
            this.AttachListeners();

            this._TearawayToolbars = new ArrayList();
            this._ClickEnabled = true;
            this._errorFile = "";

            //Set controller after attaching new toolbar
            this._IntrinsicMenuController = new IntrinsicMenuController(_ToolbarsMngr);
        }

        #endregion ConstructorDestructor

        #region public methods

        #region Serialization

        /// <summary>
        /// this sub restores the Toolbars from an particular MemoryStream.
        /// </summary>
        /// <param name="ms"></param>
        /// <returns></returns>
        internal bool LoadFrom(MemoryStream ms)
        {
            // Any exception from LoadFromBinary turns into false, and Initialize is skipped in
            // that case. The stream is passed on as is, and its position isn't changed here.
            try
            {
                _ToolbarsMngr.LoadFromBinary(ms);
            }
            catch
            {
                return false;
            }

            // After a successful load, the result is whatever Initialize returns; the Initialize
            // shown here always returns true.
            return this.Initialize();
        }

        /// <summary>
        /// Prepares the toolbars once their layout is in place (loaded, or the designer's default):
        /// the ribbon and customize dialog texts, the controls of the popup containers and the
        /// font size, family and paragraph style lists.
        /// </summary>
        internal bool Initialize()
        {
            // The resources are set first, then the popup controls are placed into their
            // containers, and then the font size, font family, paragraph style and zoom combos are
            // filled.
            this.SetRibbonResources();
            this.SetCustomizeDialogResources();
            this.AddControlsToPopupControlContainers();
            this.InitFontSizeCombo();
            this.InitFontFamilyCombo();
            this.InitParagraphStyleCombo();
            this.InitZoomCombo();
            // Returns true unconditionally; failures inside the steps above are not caught here.
            return true;
        }

        /// <summary>
        /// this sub saves all Toolbars into an particular MemoryStream.
        /// This means this class is not able to save the current toolbar configuration into an specific file on hard-disk.
        /// </summary>
        /// <param name="ms"></param>
        /// <returns></returns>
        internal bool SaveTo(MemoryStream ms)
        {
            // Returns false if removing the controls or saving throws; the finally block still
            // runs in that case.
            try
            {
                // The popup-container controls are taken out so the manager is serialized without
                // them.
                this.RemoveControlsFromPopupControlContainers();

                _ToolbarsMngr.SaveAsBinary(ms, true);
            }
            catch
            {
                return false;
            }
            finally
            {
                // Always puts the controls back, whether SaveAsBinary succeeded or threw, so the
                // live toolbar keeps its popup contents after a save.
                this.AddControlsToPopupControlContainers();
            }

            return true;
        }

        #endregion

        #region tool management

        /// <summary>
        /// Writes State into the ToolTag attached to the tool with this key. A missing key or a Tag
        /// of another type changes nothing.
        /// </summary>
        private void SetToolState(string ToolKey, int State)
        {
            Infragistics.Win.UltraWinToolbars.ToolBase tb = null;
            try
            {
                // The lookup is wrapped in a try; on failure, tb stays null and the method then
                // does nothing.
                tb = _ToolbarsMngr.Tools[ToolKey];
            }
            catch
            {
                // Breaks into the debugger when the key lookup throws, then carries on with tb
                // still null.
                System.Diagnostics.Debugger.Break();
            }

            // The "is ToolTag" test already fails for null, so the null check before it doesn't
            // change the outcome.
            if ((tb != null)
                && (tb.Tag != null)
                && tb.Tag is ToolTag)
            {
                ((ToolTag)tb.Tag).ToolState = State;
            }
        }

        /// <summary>
        /// Index-based overload with no try block; unlike the key overload, an exception from the
        /// indexer is not caught here.
        /// </summary>
        private void SetToolState(int ToolIndex, int State)
        {
            // Only tools whose Tag is a ToolTag get the new state; any other Tag is left
            // untouched.
            if ((_ToolbarsMngr.Tools[ToolIndex].Tag != null)
                && _ToolbarsMngr.Tools[ToolIndex].Tag is ToolTag)
            {
                ((ToolTag)_ToolbarsMngr.Tools[ToolIndex].Tag).ToolState = State;
            }
        }

        /// <summary>
        /// sets the default tooltiptext
        /// </summary>
        /// <param name="ToolKey"></param>
        /// <param name="text"></param>
        private void SetDefaultTooltipText(string ToolKey, string text)
        {
            // Same lookup and debugger-break handling as SetToolState by key. A missing tool is
            // skipped after the break.
            Infragistics.Win.UltraWinToolbars.ToolBase tb = null;
            try
            {
                tb = _ToolbarsMngr.Tools[ToolKey];
            }
            catch 
            {
                System.Diagnostics.Debugger.Break();
            }

            // Stores the text as the ToolTag's DefaultTooltipText; tools without a ToolTag are
            // skipped.
            if ((tb != null)
                && (tb.Tag != null)
                && tb.Tag is ToolTag)
            {
                ((ToolTag)tb.Tag).DefaultTooltipText = text;
            }
        }
        #endregion tool management

        #endregion public methods
    }
}
