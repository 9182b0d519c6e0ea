/*
 * Part of the Toolbar class that sits between the ribbon's tools and the rest of the application.
 * It checks zoom input, raises tool clicks, and applies tool enabled states set by plugins. It
 * also runs the application menu: on close it detaches the content controls and stores them by
 * tool key, and on the next open it puts them back. The _ActivatingMenuTool flag stops the opening
 * handler from choosing its default page while ShowOptions or ActivatePrint opens the menu on a
 * page of their own. It also shows or hides the table design tab group from the DataTableDesign
 * button's checked state.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using Microsoft.Win32;

using Infragistics.Shared;
using Infragistics.Win;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinToolbars;
using O2S.Components.PDFView4NET.Exceptions;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Controls;
using SymeLor.GeoMarketing.Gui.Forms;
using SymeLor.GeoMarketing.Shared;

#endregion

namespace SymeLor.GeoMarketing.Gui
{
    internal partial class Toolbar
    {
        #region Public members

        #region Delegates
        /// <summary>
        /// The handler sets Cancel through its out parameter to tell the caller whether to stop the
        /// shortcut.
        /// </summary>
        public delegate void BeforeToolbarShortcutKeyProcessedHandler(string ToolKey, out bool Cancel);

        /// <summary>
        /// Signature of the Click event that Raise_Click calls; args may be empty, and for
        /// "ViewZoom" it holds the integer zoom percentage.
        /// </summary>
        public delegate void ToolbarClickHandler(string ToolKey, params object[] args);
        /// <summary>
        /// The handler gets the active document key by ref and returns the document's display name
        /// through the out parameter.
        /// </summary>
        public delegate void QueryActiveDocHandler(ref string ActiveDocKey, out string ActiveDocName);
        public delegate void QueryMapDetailHandler(ref float Detail);
        public delegate void QueryMapPerspectiveHandler(ref float Rotation, ref float Tilt, ref float TiltAxis);
        #endregion
        #endregion

        #region Internal members
        #region Methods

        /// <summary>
        /// Detaches the control from ten popup container tools. Each key must name a
        /// PopupControlContainerTool, or the as-cast gives null and the assignment throws.
        /// </summary>
        internal void RemoveControlsFromPopupControlContainers()
        {
            // BeginUpdate is paired with the EndUpdate below, so the ten changes are applied as
            // one batch.
            _ToolbarsMngr.BeginUpdate();
            (_ToolbarsMngr.Tools["FormatTextAlignment"] as PopupControlContainerTool).Control = null;
            (_ToolbarsMngr.Tools["MapPerspective"] as PopupControlContainerTool).Control = null;
            (_ToolbarsMngr.Tools["MapBackgroundScale"] as PopupControlContainerTool).Control = null;
            (_ToolbarsMngr.Tools["FastFormatSolidBrush"] as PopupControlContainerTool).Control = null;
            (_ToolbarsMngr.Tools["FastFormatFontColor"] as PopupControlContainerTool).Control = null;
            (_ToolbarsMngr.Tools["FastFormatPenColor"] as PopupControlContainerTool).Control = null;
            (_ToolbarsMngr.Tools["FastFormatPen"] as PopupControlContainerTool).Control = null;
            (_ToolbarsMngr.Tools["FastFormatSymbol"] as PopupControlContainerTool).Control = null;
            (_ToolbarsMngr.Tools["FastFormatPenWidth"] as PopupControlContainerTool).Control = null;
            (_ToolbarsMngr.Tools["FastFormatSymbolSize"] as PopupControlContainerTool).Control = null;
            _ToolbarsMngr.EndUpdate();
        }

        #region Event-triggering

        #region Zoom

        /// <summary>
        /// Validiert den angegebenen Text im Zoom-Eingabefeld.
        /// Liegt der Wert im zulässigen Bereich (5% bis 500%), wird ein Toolbar-Click auf "ViewZoom"
        /// mit dem Zoomwert als Parameter ausgelöst; andernfalls wird der vorherige Text wiederhergestellt.
        /// </summary>
        /// <param name="ct">Das Tool, dessen <strong>Text</strong> validiert werden soll.</param>
        private void ZoomTextChanged(ComboBoxTool ct)
        {
            // The current flag value is saved and the flag is switched off while ct.Text is
            // rewritten below. The saved value is put back at the end, not forced to true.
            bool sStoredValueChanged = _ToolValueChangedEventEnabled;
            _ToolValueChangedEventEnabled = false;
            string zoomText = ct.Text;
            // Accepts input with or without a trailing percent sign, so "120%" becomes "120".
            if (zoomText.EndsWith("%"))
            {
                zoomText = zoomText.Remove(zoomText.Length - 1, 1);
            }
            double zoomValue;
            // NumberStyles.Integer allows only surrounding whitespace and a sign, so "12.5" or
            // "1.000" fails and the last valid text is restored.
            if (double.TryParse(zoomText, NumberStyles.Integer, NumberFormatInfo.CurrentInfo, out zoomValue))
            {
                // The bounds are inclusive: "5" and "500" are accepted, while "4" or "501"
                // restores the previous text.
                if (zoomValue >= 5 && zoomValue <= 500)
                {
                    // The value was parsed as an integer, so this conversion never rounds.
                    int z2 = Convert.ToInt32(zoomValue);
                    ct.Text = z2.ToString() + "%";
                    // Stored as the fallback for the next invalid input.
                    _oldZoomComboText = ct.Text;
                    // The zoom goes to the Click subscribers as an int, for example 120 for
                    // "120%".
                    Raise_Click("ViewZoom", z2);
                }
                else
                {
                    ct.Text = _oldZoomComboText;
                }
            }
            else
            {
                ct.Text = _oldZoomComboText;
            }
            // Puts back the flag value saved at the start.
            _ToolValueChangedEventEnabled = sStoredValueChanged;
        }
        #endregion

        /// <summary>
        /// Raises nothing when _ClickEnabled is false or Click has no subscribers.
        /// </summary>
        private void Raise_Click(string toolKey, params object[] args)
        {
            if (_ClickEnabled)
            {
                if (Click != null)
                {
                    // Only when no arguments were passed, the font size is read from the combo box
                    // itself. For example, a Value of "12" gives args {12f}. A negative or
                    // unparsable value raises no event.
                    if (toolKey == "FastFormatFontSize" && args.Length == 0)
                    {
                        args = new object[] { null };
                        float result;
                        if (float.TryParse(((ComboBoxTool) _ToolbarsMngr.Tools["FastFormatFontSize"]).Value.ToString(), out result))
                        {
                            if (result >= 0)
                            {
                                args[0] = result;
                            }
                            else
                            {
                                return;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }

                    // All other tool keys, and font size calls with explicit arguments, reach the
                    // subscribers unchanged.
                    Click(toolKey, args);
                }
            }
        }

        /// <summary>
        /// Returns the result of the intrinsic menu controller's tool click for the given key and
        /// arguments.
        /// </summary>
        internal bool RaiseClickForPlugins(string toolKey, object[] args)
        {
            return IntrinsicMenuController.Raise_ToolClick(toolKey, args);
        }

        /// <summary>
        /// Prüft, ob der Aktivierungszustand eines Tools von einem Plugin festgelegt wurde, und übernimmt ihn.
        /// </summary>
        /// <param name="toolKey">Der Schlüssel des Tools.</param>
        /// <returns>Ob der Aktivierungszustand durch ein Plugin festgelegt wurde.</returns>
        private bool IsToolEnabledStateDefinedByPlugin(string toolKey)
        {
            // The enabled check runs first, so a tool listed as both enabled and disabled ends up
            // enabled.
            if (_IntrinsicMenuController.IsToolEnabled(toolKey))
            {
                _ToolbarsMngr.Tools[toolKey].SharedProps.Enabled = true;
                return true;
            }

            if (_IntrinsicMenuController.IsToolDisabled(toolKey))
            {
                _ToolbarsMngr.Tools[toolKey].SharedProps.Enabled = false;
                return true;
            }

            // With false, the tool's Enabled state is left as it is.
            return false;
        }

        /// <summary>
        /// Shows the given text as the tooltip title of the "GoToBox" tool.
        /// </summary>
        internal void SetGoToTooltip(string result)
        {
            _ToolbarsMngr.Tools["GoToBox"].SharedProps.ToolTipTitle = result;
        }
        #endregion

        #region Internal Interaction

        /// <summary>
        /// Sizes every attached content control of the application menu from the MDI parent. For
        /// example, a 1280×800 parent gives 920×700. Detached (null) controls are skipped.
        /// </summary>
        internal void ResizeApplicationMenuControls()
        {
            foreach (ToolBase tool in _ToolbarsMngr.Ribbon.ApplicationMenu2010.NavigationMenu.Tools.All)
            {
                if (tool is PopupControlContainerTool)
                {
                    Control control = (tool as PopupControlContainerTool).Control;
                    if (control != null)
                    {
                        control.Size = new Size(GuiComponentAccessor.Instance.MdiParent.Width - 360, GuiComponentAccessor.Instance.MdiParent.Height - 100);
                    }
                }
            }
        }

        /// <summary>
        /// Example: a size of 1000×700 and left 300 give location (310, 10) and size 940×640.
        /// </summary>
        internal void ResizeApplicationMenuControls(Size size, int left)
        {
            foreach (ToolBase tool in _ToolbarsMngr.Ribbon.ApplicationMenu2010.NavigationMenu.Tools.All)
            {
                if (tool is PopupControlContainerTool)
                {
                    Control control = (tool as PopupControlContainerTool).Control;
                    if (control != null)
                    {
                        control.Location = new Point(left + 10, 10);
                        control.Size = new Size(size.Width - 60, size.Height - 60);
                    }
                }
            }
        }

        internal void CloseApplicationMenu()
        {
            _ToolbarsMngr.Ribbon.ApplicationMenu2010.CloseUp();
        }

        /// <summary>
        /// The flag is set before DropDown, so the opening handler does not select
        /// "FileRecentProjects". DropDown also puts the stored controls back, so
        /// ActiveContentTool.Control is attached when it is cast. Failures inside, for example a
        /// control that is not an OptionsControl, are ignored, and the finally block still clears
        /// the flag.
        /// </summary>
        internal void ShowOptions(string categoryName)
        {
            try
            {
                _ActivatingMenuTool = true;
                try
                {
                    _ToolbarsMngr.Ribbon.ApplicationMenu2010.DropDown();
                    _ToolbarsMngr.Ribbon.ApplicationMenu2010.NavigationMenu.ActiveContentTool = _ToolbarsMngr.Ribbon.ApplicationMenu2010.NavigationMenu.Tools["ExtrasOptions"];

                    OptionsControl oc = (OptionsControl) _ToolbarsMngr.Ribbon.ApplicationMenu2010.NavigationMenu.ActiveContentTool.Control;
                    oc.ActivateCategory(categoryName);
                }
                catch
                {
                }
                finally
                {
                    _ActivatingMenuTool = false;
                }
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// After the button's state changes, the ribbon is updated and the TableDesignActivated
        /// notification is raised.
        /// </summary>
        internal void SetTableDesignViewEnabled(bool enabled)
        {
            (_ToolbarsMngr.Tools["DataTableDesign"] as StateButtonTool).Checked = enabled;
            ShowDataTableDesign();
        }

        /// <summary>
        /// The checked state of the DataTableDesign button is what the ribbon logic treats as
        /// design mode being on.
        /// </summary>
        internal bool GetTableDesignModeActive()
        {
            return (_ToolbarsMngr.Tools["DataTableDesign"] as StateButtonTool).Checked;
        }
        #endregion
        #endregion

        #region Manager Events

        #region ToolbarsMngr

        /// <summary>
        /// Versteckt die bei Öffnung der "Datei"-Menüs eingesetzten UserControls wieder.
        /// Dazu erstellt er eine Liste der UserControls und den Tool-Keys, in denen diese enthalten sind, mit den aktuell gefundenen Instanzen.
        /// Beim nächsten Öffnen eines "Datei"-Menüs werden diese UserControls dann wieder eingesetzt.
        /// </summary>
        /// <param name="sender">Quelle des Events</param>
        /// <param name="e">EventArgs</param>
        private void Handle_ToolbarsMngr_AfterApplicationMenu2010Closed(object sender, EventArgs e)
        {
            // Cleared first so that Add below does not meet keys from an earlier close. Each
            // attached control is stored under its tool key and then detached from its tool.
            _FileMenuControls.Clear();
            // nun noch die eingeblendeten Controls aus den PopupControlContainerTools entfernen bzw. wieder unsichtbar schalten
            foreach (ToolBase tool in _ToolbarsMngr.Ribbon.ApplicationMenu2010.NavigationMenu.Tools.All)
            {
                if (tool is PopupControlContainerTool)
                {
                    Control con = (tool as PopupControlContainerTool).Control;
                    if (con != null)
                    {
                        _FileMenuControls.Add(tool.Key, con);
                        (tool as PopupControlContainerTool).Control = null;
                    }
                }
            }
        }

        /// <summary>
        /// Zeigt die für die "Datei"-Menütabs benötigten UserControls wieder an.
        /// </summary>
        /// <param name="sender">Quelle des Events</param>
        /// <param name="e">Argumente des Events</param>
        private void Handle_ToolbarsMngr_BeforeApplicationMenu2010Displayed(object sender, BeforeApplicationMenu2010DisplayedEventArgs e)
        {
            // A control is put back only if the tool is empty and a control is stored for its key.
            // It gets a fixed position of (310, 10) and a size of 100×100. The resize methods set
            // the real size.
            foreach (ToolBase tool in _ToolbarsMngr.Ribbon.ApplicationMenu2010.NavigationMenu.Tools.All)
            {
                if (tool is PopupControlContainerTool)
                {
                    Control con = (tool as PopupControlContainerTool).Control;
                    if (con == null && _FileMenuControls.ContainsKey(tool.Key))
                    {
                        (tool as PopupControlContainerTool).Control = _FileMenuControls[tool.Key];
                        (tool as PopupControlContainerTool).Control.Location = new Point(310, 10);
                        (tool as PopupControlContainerTool).Control.Size = new Size(100, 100);
                    }
                }
            }

            // Skipped while ShowOptions or ActivatePrint is opening the menu, so the default
            // "FileRecentProjects" page does not take the place of the page they want.
            if (!_ActivatingMenuTool)
            {
                // aktiviert bei jedem Öffnen des Menüs den ersten "Datei"-Menüpunkt. Dieser stellt die "Zuletzt verwendete Dokumente" dar.
                try
                {
                    _ToolbarsMngr.Ribbon.ApplicationMenu2010.NavigationMenu.ActiveContentTool = _ToolbarsMngr.Ribbon.ApplicationMenu2010.NavigationMenu.Tools["FileRecentProjects"];
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Opens the application menu on the print page, with the same flag handling as
        /// ShowOptions. Errors are ignored and there is no outer exception handler.
        /// </summary>
        internal void ActivatePrint()
        {
            _ActivatingMenuTool = true;
            try
            {
                _ToolbarsMngr.Ribbon.ApplicationMenu2010.DropDown();
                _ToolbarsMngr.Ribbon.ApplicationMenu2010.NavigationMenu.ActiveContentTool = _ToolbarsMngr.Ribbon.ApplicationMenu2010.NavigationMenu.Tools["FilePrint"];
            }
            catch
            {
            }
            finally
            {
                _ActivatingMenuTool = false;
            }
        }

        /// <summary>
        /// Fragt die datei-view ab, ob die Schließung geschehen soll.
        /// </summary>
        /// <param name="sender">Quelle des Events</param>
        /// <param name="e">ApplicationMenu2010-Argumente</param>
        private void Handle_ToolbarsMngr_BeforeApplicationMenu2010Closed(object sender, BeforeApplicationMenu2010ClosedEventArgs e)
        {
            // With no subscriber, e.Cancel stays as it is. Otherwise the menu stays open exactly
            // when the subscriber sets Cancel.
            if (ApplicationMenuClosing != null)
            {
                // A new CancelEventArgs starts with Cancel false, so a subscriber that does
                // nothing lets the menu close.
                CancelEventArgs ex = new CancelEventArgs();
                ApplicationMenuClosing(ex);
                e.Cancel = ex.Cancel;
            }
        }
        #endregion
        #endregion

        #region Delegate Events

        internal void ShowDataTableDesign()
        {
            // Both values are read before the visibility changes below, because afterwards they
            // would describe the new state.
            bool isDesignModeVisible = _ToolbarsMngr.Ribbon.ContextualTabGroups["DesignContextualTabGroup"].Visible;
            bool isTableDesignActive = _ToolbarsMngr.Ribbon.SelectedTab == _ToolbarsMngr.Ribbon.ContextualTabGroups["DesignContextualTabGroup"].Tabs[0];
            _ToolbarsMngr.Ribbon.ContextualTabGroups["DesignContextualTabGroup"].Visible = GetTableDesignModeActive();
            if (_ToolbarsMngr.Ribbon.ContextualTabGroups["DesignContextualTabGroup"].Visible)
            {
                // When design mode is on, the table design tab is always selected.
                _ToolbarsMngr.Ribbon.SelectedTab = _ToolbarsMngr.Ribbon.Tabs["TableDesignTab"];
            }
            else if (isDesignModeVisible && isTableDesignActive)
            {
                // Only when the group was visible and its first tab was selected does the
                // selection move to "Data", so the ribbon is not left on a hidden tab. Otherwise
                // the selection is not changed.
                _ToolbarsMngr.Ribbon.SelectedTab = _ToolbarsMngr.Ribbon.Tabs["Data"];
            }
            // Subscribers are told the design state on every call, even when it has not changed.
            GuiComponentAccessor.Instance.Raise_TableDesignActivated(GetTableDesignModeActive());
        }

        internal void UpdatePendingLinks(int count)
        {
            // A count of zero or less disables the pending links tool. Any positive count enables
            // it.
            if (count > 0)
            {
                _ToolbarsMngr.Tools["TableDesignPendingLinks"].SharedProps.Enabled = true;
            }
            else
            {
                _ToolbarsMngr.Tools["TableDesignPendingLinks"].SharedProps.Enabled = false;
            }
        }
        #endregion

        #endregion
    }
}
