/*
 * Handles the toolbar manager's events so that menus, popups and buttons reflect and update
 * application state. Before a tool drops down, it refreshes captions, check states and the
 * controls embedded in popups. After close-up, it tells those controls to save or reset. Enter in
 * the font-size combo or the go-to box becomes a Raise_Click call, and activation changes keep the
 * zoom combo's saved text and the go-to box's grey placeholder text. Wherever tool states are set
 * from code, _ClickEnabled is saved, cleared for the change and restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win.UltraWinGrid;
using SymeLor.GeoMarketing.Gui.Controls;
using System.ComponentModel;
using System.Windows.Forms.Design;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using System.Resources;
using SymeLor.GeoMarketing.Reporting;
using System.Linq;
using System.Globalization;
using SymeLor.GeoMarketing.Interfaces;




namespace SymeLor.GeoMarketing.Gui
{
	internal partial class Toolbar
	{

		// methods
		private void Handle_ToolbarsMngr_BeforeToolDropdown(object sender, BeforeToolDropdownEventArgs e)
		{
            string activeFileName = "";
            string dummy = "";
            bool b;
            StateButtonTool tool;
            string CustomToolKey = "";

            // Custom tools registered through the menu are passed to the GUI manager by their
            // custom key and skip all of the built-in handling below.
            if (((GuiMenu)_GuiManager.Menu).IsCustomTool(e.Tool.Key, out CustomToolKey))
            {
                _GuiManager.Raise_BeforeCustomToolDropDown(CustomToolKey);
                return;
            }


            // Each branch matches the dropped-down tool's Key exactly; a key with no branch leaves
            // everything unchanged.
            if (e.Tool.Key == "File")
            {
                if (QueryActiveDoc != null)
                {
                    // The caption branch depends on dummy being non-empty, while the name shown
                    // comes from activeFileName; when dummy stays "", a generic current-document
                    // string is used instead. With no QueryActiveDoc subscriber, the FileSave
                    // caption is left as it was.
                    QueryActiveDoc(ref dummy, out activeFileName);

                    if (dummy != "")
                    {
                        _ToolbarsMngr.Tools["FileSave"].SharedProps.Caption = GuiManager.StringTable.Get("tbFileSave_Caption", activeFileName);

                    }
                    else
                    {
                        _ToolbarsMngr.Tools["FileSave"].SharedProps.Caption = GuiManager.StringTable.Get("tbFileSave_Caption", GuiManager.StringTable.Get("str_CurrentDoc"));
                    }
                }
            }
            else if (e.Tool.Key == "FileProjectProperties")
            {
                try
                {
                    // The project-properties popup is only initialized while a project is open;
                    // any exception, including a failed cast of the embedded control, goes to the
                    // shared handler so the dropdown itself still proceeds.
                    if (GuiComponentAccessor.Instance.RegioApplication.Project != null)
                    {
                        ((ProjectPropertiesControl)((PopupControlContainerTool)e.Tool).Control).Initialize();
                    }
                }
                catch (Exception ex)
                {
                    GuiTools.HandleUnexpectedException(this, ex);
                }

            }

            else if (e.Tool.Key == "ExtrasOptions")
            {
                // The options popup is reloaded from the current settings on every dropdown, and
                // AfterToolCloseup saves it, so each open starts from stored values.
                try
                {
                    ((OptionsControl)((PopupControlContainerTool)e.Tool).Control).Initialize(GuiComponentAccessor.Instance.RegioApplication.Settings);
                }
                catch (Exception ex)
                {
                    GuiTools.HandleUnexpectedException(this, ex);
                }
            }
            else if (e.Tool.Key == "ExtrasReportConfig")
            {
                try
                {
                    ((ReportConfig)((PopupControlContainerTool)e.Tool).Control).Initialize();
                }
                catch (Exception ex)
                {
                    GuiTools.HandleUnexpectedException(this, ex);
                }
            }
            else if (e.Tool.Key == "View")
            {
                // The previous flag value is restored rather than forced to true, so if a caller
                // had already cleared it, it stays cleared afterwards.
                b = _ClickEnabled;
                _ClickEnabled = false;
                // Four check states mirror navigation elements and the last two mirror dockable
                // components of the main form, all read fresh on each opening of the View menu.
                tool = ((StateButtonTool)_ToolbarsMngr.Tools["ViewMapOverview"]);
                tool.Checked = GuiComponentAccessor.Instance.Navigation.IsVisible(NavigationElementType.Overview);

                tool = ((StateButtonTool)_ToolbarsMngr.Tools["ViewLayercontrol"]);
                tool.Checked = GuiComponentAccessor.Instance.Navigation.IsVisible(NavigationElementType.MapControl);

                tool = ((StateButtonTool)_ToolbarsMngr.Tools["ViewProjectExplorer"]);
                tool.Checked = GuiComponentAccessor.Instance.Navigation.IsVisible(NavigationElementType.ProjectExplorer);

                tool = ((StateButtonTool)_ToolbarsMngr.Tools["ViewTemplates"]);
                tool.Checked = GuiComponentAccessor.Instance.Navigation.IsVisible(NavigationElementType.TemplateExplorer);

                tool = ((StateButtonTool)_ToolbarsMngr.Tools["ViewInfoBrowser"]);
                tool.Checked = _GuiManager.MainForm.IsDockableComponentVisible(DockableComponent.Infobrowser);

                tool = ((StateButtonTool)_ToolbarsMngr.Tools["ViewFormatAndAnalysisToggle"]);
                tool.Checked = _GuiManager.MainForm.IsDockableComponentVisible(DockableComponent.FormatMapcolorWindow);
                _ClickEnabled = b;
            }
            else if (e.Tool.Key == "MapPerspective")
            {
                if (QueryMapPerspective != null)
                {
                    // All three values start at 0 and are passed by ref, so a handler that leaves
                    // them untouched makes the control show zero rotation, tilt and tilt axis.
                    float rotation = 0f;
                    float angle = 0f;
                    float angleAxis = 0f;
                    QueryMapPerspective(ref rotation, ref angle, ref angleAxis);
                    MapPerspectiveControl ctrl = (MapPerspectiveControl)e.Tool.Control;
                    ctrl.RotationAngle = rotation;
                    ctrl.TiltAngle = angle;
                    ctrl.TiltAxisAngle = angleAxis;
                }
            }
            else if (e.Tool.Key == "MapBackgroundScale")
            {
                if (QueryMapDetail != null)
                {
                    // Same pattern as the perspective branch: the detail value starts at 0, the
                    // subscriber overwrites it, and the control shows the result; with no
                    // subscriber the control is not touched.
                    float detailvalue = 0f;
                    QueryMapDetail(ref detailvalue);
                    MapDetailControl ctrl = (MapDetailControl)e.Tool.Control;
                    ctrl.SetMapDetail(detailvalue);
                }
            }
            else if (e.Tool.Key == "WindowActiveWindows")
            {
                if (QueryActiveDoc != null)
                {
                    String searchPattern;
                    // Only dummy is used below for matching window entries; activeFileName is
                    // fetched but not read in this branch.
                    QueryActiveDoc(ref dummy, out activeFileName);

                    b = _ClickEnabled;
                    _ClickEnabled = false;

                    // Every tool is scanned by index; IsWindowListKey selects window-list entries
                    // and yields their pattern. Only an entry whose pattern equals dummy ends up
                    // checked and every other entry is unchecked. For example, with patterns "A"
                    // and "B" and dummy "B", only the second is checked.
                    for (int i = 0; i < _ToolbarsMngr.Tools.Count; i++)
                    {
                        
                        if (IsWindowListKey(_ToolbarsMngr.Tools[i].Key, out searchPattern))
                        {
                            tool = ((StateButtonTool)_ToolbarsMngr.Tools[i]);
                            tool.Checked = (searchPattern == dummy);
                        }
                    }

                    _ClickEnabled = b;
                }
            }
            else if (e.Tool.Key == "FilePrint")
            {
                // The print control re-reads the printer before it is shown, and AfterToolCloseup
                // resets its print document; a missing control is skipped.
                PrintControl ctrl = (PrintControl)e.Tool.Control;
                if (ctrl != null)
                {
                    ctrl.ReReadPrinter();
                }
            }
            else if (e.Tool.Key == "GoToSearch")
            {
                // The go-to result list is rebuilt each time its popup opens, so it always shows
                // GoToManager's current results.
                FillGotoMenu();
            }

		}
        /// <summary>
        /// Removes the old entries first, because keys restart at index 0 on every fill. Then, for
        /// each result, creates a button keyed "GoToSearch_" plus its index, stores the result in
        /// Tag, uses its Description as caption, registers the button with the manager and adds it
        /// to the popup. For example, three results give GoToSearch_0 to GoToSearch_2. With Results
        /// null, the popup stays empty.
        /// </summary>
        internal void FillGotoMenu()
        {
            ClearGotoMenu();
            var tool = _ToolbarsMngr.Tools["GoToSearch"] as PopupMenuTool;

            if (GoToManager.Instance.Results != null)
            {
                for (int i = 0; i < GoToManager.Instance.Results.Length; i++)
                {
                    var o = GoToManager.Instance.Results[i];
                    var btn = new ButtonTool("GoToSearch_" + i);
                    btn.Tag = o;
                    btn.SharedProps.Caption = o.Description;
                    _ToolbarsMngr.Tools.Add(btn);
                    tool.Tools.AddTool(btn.Key);
                }
            }
        }
        /// <summary>
        /// Empties the popup, then removes from the manager every tool whose key starts with
        /// "GoToSearch_"; the popup tool "GoToSearch" itself does not match because the prefix
        /// includes the underscore.
        /// </summary>
        internal void ClearGotoMenu()
        {
            var tool = _ToolbarsMngr.Tools["GoToSearch"] as PopupMenuTool;
            tool.Tools.Clear();
            // Matches are collected first and removed in a second loop, since removing items from
            // the manager's collection while enumerating it would break the enumeration.
            var list = new List<ToolBase>();
            foreach (var t in _ToolbarsMngr.Tools)
            {
                if (t.Key.StartsWith("GoToSearch_"))
                { 
                    list.Add(t);
                }
            }

            foreach (var t in list)
            {
                // A failed removal is swallowed so the remaining result tools are still removed.
                try
                {
                    if (_ToolbarsMngr.Tools.Contains(t))
                    {
                        _ToolbarsMngr.Tools.Remove(t);
                    }
                }
                catch
                { 
                }
            }

        }

        /// <summary>
        /// Does nothing when IsReplaced() is true. Otherwise it records the new tearaway toolbar,
        /// has it destroyed when closed, and hides every other toolbar torn away from the same
        /// owner tool, so only the newest one per owner stays visible.
        /// </summary>
        private void Handle_ToolbarsMngr_TearawayToolbarCreated(object sender, TearawayToolbarCreatedEventArgs e)
        {
            if (IsReplaced())
                return;

            _TearawayToolbars.Add(e.Toolbar);
            e.DestroyOnClose = true;

            int nCount = _ToolbarsMngr.Toolbars.Count;
            for (int i = 0; i < nCount; i++)
            {
                UltraToolbar oBar = _ToolbarsMngr.Toolbars[i];
                // The nested checks pick toolbars that are tearaways (owner set), share the new
                // toolbar's owner key, and are not the new toolbar itself.
                if (oBar.TearawayToolOwner != null)
                    if (oBar.TearawayToolOwner.Key == e.Toolbar.TearawayToolOwner.Key)
                        if (!oBar.Equals(e.Toolbar))
                        {
                            oBar.Visible = false;
                            oBar.ShowInToolbarList = false;
                            // The hidden toolbar is also dropped from the toolbar list and tagged
                            // with a marker string in Tag.
                            oBar.Tag = "WegDamit";
                        }
            }

        }


        private void Handle_ToolbarsMngr_ToolbarModified(object sender, ToolbarModifiedEventArgs e)
        {
            // Ermittlung des Drag-Anfangs und des Drag-Endes der Toolbars, um das
            // Einfrieren der WebBrowser-Controls bei Greifen einer Toolbar und Bewegen zu verhindern.
            if (e.ToolbarChangeType == ToolbarChangeType.ToolbarDragBegin)
            {
                // Clearing the flag at each drag begin allows the next drag end to notify the GUI
                // manager again.
                _ToolbarDrag_End = false;
                // notwendig, da bei Greifen der Toolbar nur einmal ToolbarDragBegin gefeuert wird.
                // Während des Ziehens, wird nach 200ms nochmals ToolbarDragBegin erzeugt.
                _Timer.Interval = 200;
                _Timer.Start();

                // The GUI manager is told at every begin event, including repeated ones within a
                // single drag.
                _GuiManager.OnToolbarStartDrag();
            }
            else if (e.ToolbarChangeType == ToolbarChangeType.ToolbarDragEnd)
            {
                if (_Timer.Enabled)
                {
                    _Timer.Stop();
                }
                // The flag makes OnToolbarEndDrag run at most once per begin; a second end event
                // with no new begin in between does nothing unless the flag was cleared again.
                if (!_ToolbarDrag_End)
                {
                    _GuiManager.OnToolbarEndDrag();
                    _ToolbarDrag_End = true;
                }
            }
        }

        private void Handle_ToolbarsMngr_BeforeDisplayCustomizeDialog(object sender, BeforeDisplayCustomizeDialogEventArgs e)
        {
            // Cancel starts false, so the dialog is shown unless a subscriber of
            // OnBeforeDisplayCustomizeDialog sets Cancel to true.
            CancelEventArgs guiArgs = new CancelEventArgs(false);

            _GuiManager.OnBeforeDisplayCustomizeDialog(guiArgs);

            e.Cancel = guiArgs.Cancel;
        }

        private void Handle_ToolbarsMngr_ToolKeyDown(object sender, ToolKeyEventArgs e)
        {
            if (e.Tool.Key == "FastFormatFontSize")
            {
                if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return)
                {
                    ComboBoxTool tFontSize = (ComboBoxTool)e.Tool;
                    double dFontSize;
                    object[] ToolParams = new object[1];

                    // Parsing uses the current culture, so on a German locale "10,5" becomes 10.5.
                    // Zero is accepted, a negative size is ignored while its text is kept, and an
                    // accepted value is passed as a float in a one-element parameter array.
                    if (double.TryParse(tFontSize.Text, System.Globalization.NumberStyles.Float, NumberFormatInfo.CurrentInfo, out dFontSize))
                    {
                        if (dFontSize >= 0)
                        {
                            ToolParams[0] = (float)dFontSize;
                            Raise_Click("FastFormatFontSize", ToolParams);
                        }
                    }
                    else
                    {
                        // Wird die Eingabe nicht geparsed wird der Inhalt der ComboBox wieder auf "" gesetzt
                        tFontSize.Text = "";
                        return;
                    }
                }
            }
            else
                if (e.Tool.Key == "GoToBox")
                {
                    if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return)
                    {
                        var tToolGoto = (TextBoxTool)e.Tool;
                        // The GoToSearch tool from the same tool collection as this box is
                        // remembered, which records which instance of the box the search came
                        // from.
                        if (tToolGoto.ParentCollection != null && tToolGoto.ParentCollection["GoToSearch"] != null)
                        {
                            _ClickedGotoInstance = tToolGoto.ParentCollection["GoToSearch"];
                        }
                        string text = tToolGoto.Text;
                        // Empty or whitespace-only text raises no click; otherwise the text is
                        // passed untrimmed.
                        if (text.Trim() != "")
                        {
                            Raise_Click("GoToBox", new object[] { text });
                        }
                    }
                }
        }


        private void Handle_ToolbarsMngr_BeforeToolActivate(object sender, CancelableToolEventArgs e)
        {
            if (e.Tool.Key == "ViewZoom")
            {
                // The zoom text saved here is written back when the combo is deactivated.
                _oldZoomComboText = ((ComboBoxTool)e.Tool).Text;
            }
            if (e.Tool.Key == "GoToBox")
            {
                var t = ((TextBoxTool)e.Tool);
                var s = GuiManager.StringTable.Get("tbGoToSearch_ToolTip");
                // Text equal to the tooltip string counts as the placeholder and is cleared with
                // normal text colour on activation, so text the user typed that matches the
                // tooltip exactly is cleared too.
                if (t.Text == s)
                {
                    t.Text = "";
                    t.SharedProps.AppearancesSmall.Appearance.ForeColor = SystemColors.ControlText;
                }
            }

            // Runs for every activated tool, not only the two handled above.
            SetTooltipForPopupMenuTool(e.Tool);
        }

        private void Handle_ToolbarsMngr_AfterToolDeactivate(object sender, ToolEventArgs e)
        {
            if (e.Tool.Key == "ViewZoom")
            {
                bool b = _ClickEnabled;
                _ClickEnabled = false;
                // On deactivation the zoom combo always reverts to the text saved at activation,
                // with both Text and Value set inside one update block and _ClickEnabled cleared
                // during the change.
                UltraToolbarsManager.BeginUpdate();
                ((ComboBoxTool)e.Tool).Text = _oldZoomComboText;
                ((ComboBoxTool)e.Tool).Value = _oldZoomComboText;
                UltraToolbarsManager.EndUpdate();
                _ClickEnabled = b;
            }
            if (e.Tool.Key == "GoToBox")
            {
                var t = ((TextBoxTool)e.Tool);
                // An empty go-to box gets the tooltip string back as grey placeholder text, which
                // BeforeToolActivate recognises and clears.
                if (t.Text == "")
                {
                    t.Text = GuiManager.StringTable.Get("tbGoToSearch_ToolTip");
                    t.SharedProps.AppearancesSmall.Appearance.ForeColor = SystemColors.GrayText;
                }
            }

        }

        private void Handle_ToolbarsMngr_AfterToolCloseup(object sender, ToolDropdownEventArgs e)
        {
            string CustomToolKey = "";

            // Custom tools are handed to the GUI manager on close-up, matching the dropdown
            // handling.
            if (((GuiMenu)_GuiManager.Menu).IsCustomTool(e.Tool.Key, out CustomToolKey))
            {
                _GuiManager.Raise_AfterCustomToolCloseUp(CustomToolKey);
                return;
            }

            if (e.Tool.Key == "ViewZoom")
            {
                ((ComboBoxTool)e.Tool).IsInEditMode = false;
            }
            else if (e.Tool.Key == "ExtrasOptions")
            {
                // Options, project properties and report settings are saved on each close-up,
                // pairing with the Initialize calls made at dropdown.
                OptionsControl ctrl = (OptionsControl)((PopupControlContainerTool)e.Tool).Control;
                ctrl.SaveOptions();
            }
            else if (e.Tool.Key == "FileProjectProperties")
            {
                ProjectPropertiesControl ctrl = (ProjectPropertiesControl)((PopupControlContainerTool)e.Tool).Control;
                ctrl.SaveOptions();
            }

            else if (e.Tool.Key == "ExtrasReportConfig")
            {
                ReportConfig ctrl = (ReportConfig)((PopupControlContainerTool)e.Tool).Control;
                ctrl.SaveOptions();
            }
            else if (e.Tool.Key == "FilePrint")
            {
                PrintControl ctrl = (PrintControl)e.Tool.Control;
                if (ctrl != null)
                {
                    // Pairs with ReReadPrinter at dropdown; a null control is skipped.
                    ctrl.ResetPrintDocument();
                }
            }
        }

        public void Dispose()
        {
            // The timer is disposed and the field set to null, so a second Dispose call skips it.
            if (_Timer != null)
            {
                _Timer.Dispose();
                _Timer = null;
            }

            ToolbarsCollection.ToolbarEnumerator enumerator = UltraToolbarsManager.Toolbars.GetEnumerator();
            while (enumerator.MoveNext())
            {
                UltraToolbar tToolbar = enumerator.Current;
                // Floating toolbars other than the main menu bar are only hidden; they stay in the
                // manager's collection.
                if (!tToolbar.IsMainMenuBar && (tToolbar.DockedPosition == DockedPosition.Floating))
                {
                    tToolbar.Visible = false;
                }
            }
        }

        /// <summary>
        /// Sets the ViewMappingOnly check while _ClickEnabled is cleared, sets the flag to true
        /// afterwards, then passes the same state to the status bar navigation as its map-maximized
        /// setting.
        /// </summary>
        internal void SetMappingModeState(bool isChecked)
        {
            StateButtonTool tool = ((StateButtonTool)_ToolbarsMngr.Tools["ViewMappingOnly"]);
            _ClickEnabled = false;
            tool.Checked = isChecked;
            _ClickEnabled = true;
            GuiManager.Instance.Toolbar.StatusbarNavigation.SetMapMaximized(isChecked);
        }
	}
}
