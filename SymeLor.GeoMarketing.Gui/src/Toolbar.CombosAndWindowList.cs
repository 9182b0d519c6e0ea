using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Resources;
using System.Threading;

using SymeLor.GeoMarketing.Interfaces;

using Infragistics.Shared;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win;

using ConditionBackgroundColor = System.Drawing.Color;
using ConditionFontColor = System.Drawing.Color;

namespace SymeLor.GeoMarketing.Gui
{
	#region  Toolbar class
    /// <summary>
    /// class Toolbar
    /// </summary>
    internal partial class Toolbar
    {
        #region Methods

        internal void ShowTabGroup(string clickToolKey)
        {
            // make tabgroup the selected tabgroup
            _ToolbarsMngr.Ribbon.ContextualTabGroups["ctgLocation"].Visible =  (clickToolKey.Equals("MyLocation"));
            _ToolbarsMngr.Ribbon.ContextualTabGroups["ctgMap"].Visible =  (clickToolKey.Equals("MyMap"));
            _ToolbarsMngr.Ribbon.ContextualTabGroups["ctgMy"].Visible = (clickToolKey.Equals("MyPersonal"));
            _ToolbarsMngr.Ribbon.ContextualTabGroups["ctgTerritory"].Visible = (clickToolKey.Equals("MyTerritory"));

            // initially select the first tab in the tabgroup, a tabgroup has to be selected to have the tabgroup visible
            if (clickToolKey == "MyLocation")
            {
                // A contextual group only shows while one of its tabs is selected. Each group must
                // therefore have at least one tab, or Tabs[0] throws.
                _ToolbarsMngr.Ribbon.SelectedTab = _ToolbarsMngr.Ribbon.ContextualTabGroups["ctgLocation"].Tabs[0];
            }
            if (clickToolKey == "MyMap")
            {
                _ToolbarsMngr.Ribbon.SelectedTab = _ToolbarsMngr.Ribbon.ContextualTabGroups["ctgMap"].Tabs[0];
            }
            if (clickToolKey == "MyPersonal")
            {
                _ToolbarsMngr.Ribbon.SelectedTab = _ToolbarsMngr.Ribbon.ContextualTabGroups["ctgMy"].Tabs[0];
            }
            // territory tabgroup comes usually after a map tabgroup,
            // because we do not know if the user will select map- or territory tab,
            // we will also select the first tab in the tabgroup view, to have something
            // selected in this tab group
            if (clickToolKey == "MyTerritory")
            {
                _ToolbarsMngr.Ribbon.SelectedTab = _ToolbarsMngr.Ribbon.ContextualTabGroups["ctgTerritory"].Tabs[0];
            }
        }

        private string GetKeyOfDropDownToolsEtc(ToolBase tool)
        {
            // These two keys come back as they are, before any owner check. Their owning menu's
            // images and tag are never rewritten.
            if (tool.Key == "FileNewLayout")
                return "FileNewLayout";
            else if (tool.Key == "FileNewLayoutLandscape")
                return "FileNewLayoutLandscape";
           
            // if the main menu tools is added to a popup menu tool (context menu of main menu file! shell tool)
            // check if the main menu tools is owned by a popup menu tool
            if (tool.OwnerIsMenu && CanReplacePopupMenuTool(tool.OwningMenu))
            {
                // if the Quick Access Toolbar is above the ribbon, the image MUST be replaced for the popup handler in popup handler.
                // the tool images have to be white then.
                if (tool.Owner is PopupMenuTool && ((PopupMenuTool)tool.Owner).Owner == _ToolbarsMngr.Ribbon.QuickAccessToolbar &&
                        _ToolbarsMngr.Ribbon.QuickAccessToolbar.Location == QuickAccessToolbarLocation.AboveRibbon)
                {
                    // white image resources can't be treated with the GuiTools..., because those are of image dimension = 0
                    // must be replaced by non resource image!
                    if (tool.Key == "MapSectionFitSelected")
                    {
                        tool.OwningMenu.InstanceProps.AppearancesSmall.Appearance.Image = IconResources.fit_in_selected_white_16;
                    }
                    else if (tool.Key == "MapSectionFitSelectedMapElements")
                    {
                        tool.OwningMenu.InstanceProps.AppearancesSmall.Appearance.Image = IconResources.fit_in_worklayer_white_16;
                    }
                    else
                    {
                        // CreateWhiteBitmap needs a real bitmap. The two fit tools above have
                        // dedicated white resources because their images can't go through this
                        // path. The cast throws if the shared small image is not a Bitmap.
                        tool.OwningMenu.InstanceProps.AppearancesSmall.Appearance.Image = GuiTools.CreateWhiteBitmap((Bitmap)tool.SharedProps.AppearancesSmall.Appearance.Image);
                    }
                } // end if the Quick Access Toolbar is above the ribbon
                else
                {
                    // When the toolbar is below the ribbon, or the owner is not on it, the normal
                    // shared image is copied unchanged.
                    tool.OwningMenu.InstanceProps.AppearancesSmall.Appearance.Image = tool.SharedProps.AppearancesSmall.Appearance.Image;
                }
                tool.OwningMenu.InstanceProps.AppearancesLarge.Appearance.Image = tool.SharedProps.AppearancesLarge.Appearance.Image;

                // The replacement menu takes over the state of the tool registered under the
                // menu's key. The cast assumes that tool's Tag is always a ToolTag, and the lookup
                // assumes the key exists in the manager's Tools.
                ToolBase existingTool = _ToolbarsMngr.Tools[tool.OwningMenu.Key];
                int tState = ((ToolTag)existingTool.Tag).ToolState;
                string strKey = tool.Key;
                // The new Tag pairs the inherited state with this tool's key. State changes can
                // then find the replacing menu through the key of the main menu tool.
                tool.OwningMenu.Tag = new ToolTag(tState, strKey);
                // KEY has to be the key from the main menu tools! the replacement main menu tool (from the context menu) will be looked up on state changed,
                // the button state of all tools mapped to the key will be set
                // all the buttons with the key mapped will perform the same action!
                return tool.Key;
            }
            else if (tool is PopupMenuTool && tool.Tag != null && tool.Tag is ToolTag && ((ToolTag)tool.Tag).Data != null)
            {
                // special handling for context menu(s) of the main menu "File" down arrow tool, replaces the main menu File tool
                return (string)((ToolTag)tool.Tag).Data;
            }
            return tool.Key;
        }
        private bool CanReplacePopupMenuTool(PopupMenuTool popupMenuTool)
        {
            if (popupMenuTool.Key == "SwitchMenu")
                // exceptional menu, this menu cannot be replaced with menu tools of main menu, as it is office 2003 replicate style
                return false;
            return true;
        }
        
        private void SetTooltipForPopupMenuTool(ToolBase toolBase)
        {
            // append the ToolTiptitle of the help info for the "main menu popup menu toolbase" to the settings of the toolbase.
            // This is for showing the appropriate help info for the special "main menu popup menus", as their toolbases do not have a help info set.

            // special handling for context menus
            if (toolBase is PopupMenuTool && toolBase.OwnerIsToolbar && toolBase.Tag != null && toolBase.Tag is ToolTag && ((ToolTag)toolBase.Tag).Data != null)
            {
                string dataKey = (string)((ToolTag)toolBase.Tag).Data;

                // the help for the general tools is associated with the special key for the context menu tools (data key)
                string helpText = _ToolbarsMngr.Tools[dataKey].SharedProps.ToolTipTitle;

                // the special description for the context menu tools is associated with the key for the context menu tools
                ToolBase contextToolBase = _ToolbarsMngr.Tools[toolBase.Key];
                string toolTipText = ((ToolTag)contextToolBase.Tag).DefaultTooltipText;

                // concatenate the 2 texts
                toolBase.SharedProps.ToolTipTitle = toolTipText + " (" + helpText + ")";
            }
        }

        /// <summary>
        /// sets custom texts in the ribbon resources
        /// the settings have to be done before creating the tools etc. in the ribbon
        /// </summary>
        private void SetRibbonResources()
        {
            ResourceCustomizer resCustomizer = Infragistics.Win.UltraWinToolbars.Resources.Customizer;

            // For "en" the library's built-in English strings are kept. Every other culture gets
            // strings from the application's string table.
            if (GuiComponentAccessor.Instance.RegioApplication.Settings.Culture != "en")
            {
                resCustomizer.SetCustomizedString("RibbonDisplayOptions_AutoHide_Description", GuiManager.StringTable.Get("RibbonDisplayOptions_AutoHide_Description"));
                resCustomizer.SetCustomizedString("RibbonDisplayOptions_TabsOnly_Description", GuiManager.StringTable.Get("RibbonDisplayOptions_TabsOnly_Description"));
                resCustomizer.SetCustomizedString("RibbonDisplayOptions_Full_Description", GuiManager.StringTable.Get("RibbonDisplayOptions_Full_Description"));
                resCustomizer.SetCustomizedString("RibbonDisplayOptions_AutoHide_Title", GuiManager.StringTable.Get("RibbonDisplayOptions_AutoHide_Title"));
                resCustomizer.SetCustomizedString("RibbonDisplayOptions_TabsOnly_Title", GuiManager.StringTable.Get("RibbonDisplayOptions_TabsOnly_Title"));
                resCustomizer.SetCustomizedString("RibbonDisplayOptions_Full_Title", GuiManager.StringTable.Get("RibbonDisplayOptions_Full_Title"));
                resCustomizer.SetCustomizedString("RibbonDisplayOptions", GuiManager.StringTable.Get("RibbonDisplayOptions"));
            }
        }

        /// <summary>
        /// sets the customer toolbar dialog resources
        /// </summary>
        private void SetCustomizeDialogResources()
        {
            // first read the customized resources for the toolbar tools
            ResourceCustomizer resCustomizer = Infragistics.Win.UltraWinToolbars.Resources.Customizer;
            ResourceManager resMngr = new ResourceManager("SymeLor.GeoMarketing.Gui.ToolbarCustomizerStrings", System.Reflection.Assembly.GetExecutingAssembly());
            // The arguments create the set if needed and walk the parent cultures. A culture with
            // no own resources therefore falls back to neutral strings, and null is still handled.
            ResourceSet resSet = resMngr.GetResourceSet(Thread.CurrentThread.CurrentUICulture, true, true);

            if (resSet != null)
            {
                IDictionaryEnumerator enumerator = resSet.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    resCustomizer.SetCustomizedString(enumerator.Entry.Key.ToString(), enumerator.Entry.Value.ToString());
                }
                // Disposing the set and releasing the manager means the strings are copied into
                // the customizer, and no resource handles stay open.
                resSet.Dispose();
            }
            resMngr.ReleaseAllResources();

            // second read the customized resources for the toolbar tabs
            resCustomizer = Infragistics.Win.UltraWinToolbars.Resources.Customizer;
            resMngr = new ResourceManager("SymeLor.GeoMarketing.Gui.TabControlCustomizerStrings", System.Reflection.Assembly.GetExecutingAssembly());
            resSet = resMngr.GetResourceSet(Thread.CurrentThread.CurrentUICulture, true, true);

            if (resSet != null)
            {
                IDictionaryEnumerator enumerator = resSet.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    resCustomizer.SetCustomizedString(enumerator.Entry.Key.ToString(), enumerator.Entry.Value.ToString());
                }
                resSet.Dispose();
            }
            resMngr.ReleaseAllResources();

            // special resource string settings for the "Infragistics.Win.SupportDialogs"
            resMngr = new ResourceManager("SymeLor.GeoMarketing.Gui.SupportDialogResources", System.Reflection.Assembly.GetExecutingAssembly());
            resSet = resMngr.GetResourceSet(Thread.CurrentThread.CurrentUICulture, true, true);

            if (resSet != null)
            {
                IDictionaryEnumerator enumerator = resSet.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    Infragistics.Win.SupportDialogs.Resources.Customizer.SetCustomizedString(enumerator.Entry.Key.ToString(), enumerator.Entry.Value.ToString());
                }
                resSet.Dispose();
            }
            resMngr.ReleaseAllResources();

            // special resource string settings for the "Infragistics.Win.UltraWinGrid"
            resMngr = new ResourceManager("SymeLor.GeoMarketing.Gui.WinGridResources", System.Reflection.Assembly.GetExecutingAssembly());
            resSet = resMngr.GetResourceSet(Thread.CurrentThread.CurrentUICulture, true, true);

            if (resSet != null)
            {
                IDictionaryEnumerator enumerator = resSet.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    Infragistics.Win.UltraWinGrid.Resources.Customizer.SetCustomizedString(enumerator.Entry.Key.ToString(), enumerator.Entry.Value.ToString());
                }
                resSet.Dispose();
            }
            resMngr.ReleaseAllResources();
        }

        internal void RefreshFloatingToolbars()
        {
            for (int i = 0; i < _ToolbarsMngr.Toolbars.Count; i++)
            {
                UltraToolbar toolBar = _ToolbarsMngr.Toolbars[i];

                if (toolBar.DockedPosition == DockedPosition.Floating && toolBar.Visible && !toolBar.IsMainMenuBar)
                {
                    // Hiding and reshowing a visible floating toolbar forces it to be rebuilt and
                    // repainted. The main menu bar and docked or hidden toolbars are left alone.
                    toolBar.Visible = false;
                    toolBar.Visible = true;
                }
            }
        }

        /// <summary>
        /// Fills the font size combo in the format toolbar with standard values
        /// </summary>
        internal void InitFontSizeCombo()
        {
            ValueListItem item;
            ComboBoxTool tool = (ComboBoxTool)_ToolbarsMngr.Tools["FastFormatFontSize"];
            tool.ValueList = new ValueList();
            item = tool.ValueList.ValueListItems.Add("4");
            item = tool.ValueList.ValueListItems.Add("5");
            item = tool.ValueList.ValueListItems.Add("6");
            item = tool.ValueList.ValueListItems.Add("7");
            item = tool.ValueList.ValueListItems.Add("8");
            item = tool.ValueList.ValueListItems.Add("9");
            item = tool.ValueList.ValueListItems.Add("10");
            item = tool.ValueList.ValueListItems.Add("11");
            item = tool.ValueList.ValueListItems.Add("12");
            item = tool.ValueList.ValueListItems.Add("14");
            item = tool.ValueList.ValueListItems.Add("16");
            item = tool.ValueList.ValueListItems.Add("18");
            item = tool.ValueList.ValueListItems.Add("20");
            item = tool.ValueList.ValueListItems.Add("22");
            item = tool.ValueList.ValueListItems.Add("24");
            item = tool.ValueList.ValueListItems.Add("26");
            item = tool.ValueList.ValueListItems.Add("28");
            item = tool.ValueList.ValueListItems.Add("36");
            item = tool.ValueList.ValueListItems.Add("48");
            item = tool.ValueList.ValueListItems.Add("72");

            // default
            tool.SelectedIndex = 4;
        }

        /// <summary>
        /// Fills the font family combo in the format toolbar with standard values
        /// </summary>
        internal void InitFontFamilyCombo()
        {
            ValueListItem item;
            ComboBoxTool tool = (ComboBoxTool)_ToolbarsMngr.Tools["FastFormatFontFamily"];
            tool.ValueList = new ValueList();

            // Lists the fonts installed on this machine, so the list and what index 0 picks vary
            // by system.
            FontFamily[] families = FontFamily.Families;
            foreach (FontFamily family in families)
            {
                item = tool.ValueList.ValueListItems.Add(family.Name);
            }

            // If no font family were installed, index 0 would not exist. The preselection is no
            // user's pick: it is not applied to the work layer's labels (a workspace reload gave
            // them the first installed font, a symbol font here).
            _ClickEnabled = false;
            tool.SelectedIndex = 0;
            _ClickEnabled = true;
        }

        /// <summary>
        /// Fills the paragraph style combo in the format toolbar with standard values
        /// </summary>
        internal void InitParagraphStyleCombo()
        {
            ValueListItem item;
            ComboBoxTool tool = (ComboBoxTool)_ToolbarsMngr.Tools["FastFormatParagraphStyle"];
            tool.ValueList = new ValueList();

            // Order matters: index 0 is the default style and is preselected below, and the
            // headings follow as 1 to 5.
            item = tool.ValueList.ValueListItems.Add(GuiManager.StringTable.Get("ParagraphStyleDefault"));
            item = tool.ValueList.ValueListItems.Add(GuiManager.StringTable.Get("ParagraphStyleHeading1"));
            item = tool.ValueList.ValueListItems.Add(GuiManager.StringTable.Get("ParagraphStyleHeading2"));
            item = tool.ValueList.ValueListItems.Add(GuiManager.StringTable.Get("ParagraphStyleHeading3"));
            item = tool.ValueList.ValueListItems.Add(GuiManager.StringTable.Get("ParagraphStyleHeading4"));
            item = tool.ValueList.ValueListItems.Add(GuiManager.StringTable.Get("ParagraphStyleHeading5"));
            // No user's pick either: not applied to the selected text elements.
            _ClickEnabled = false;
            tool.SelectedIndex = 0;
            _ClickEnabled = true;
        }

        /// <summary>
        /// Fills the zoom combo in the layout toolbar with standard values
        /// </summary>
        internal void InitZoomCombo()
        {
            // The same steps as the status bar's page zoom; the Tag carries the value that ToolValueChanged sends.
            ComboBoxTool tool = (ComboBoxTool)_ToolbarsMngr.Tools["ViewZoom"];
            tool.ValueList.ValueListItems.Clear();
            foreach (Controls.ZoomStep step in _MainForm.StatusbarNavigation.PageZoomSteps)
                tool.ValueList.ValueListItems.Add(step.Value, step.Text).Tag = step.Value;
        }

        private bool IsCustomTool(string Key)
        {
            string Keyname = "";
            // Keyname only receives an output from IsCustomTool and is dropped. With no menu,
            // every key counts as not custom.
            if (_GuiManager.Menu != null && ((GuiMenu)_GuiManager.Menu).IsCustomTool(Key, out Keyname))
                return true;
            return false;
        }
        private bool IsReplaced()
        {
            if (_GuiManager.Menu == null)
                return false;
            return ((GuiMenu)_GuiManager.Menu).IsReplaced();
        }
        /// <summary>
        /// Returns whether the key marks a WindowList key and calculates the embedded key
        /// </summary>
        /// <param name="key">key to check</param>
        /// <param name="rcKey">original key (output)</param>
        /// <returns>true if is a WindowList key, false else</returns>
        internal static bool IsWindowListKey(string key, out string rcKey)
        {
            rcKey = "";
            // A key must hold the prefix plus at least the separator. "WindowList" alone (10
            // chars) is rejected, which also keeps the Substring below from throwing on keys
            // shorter than 10.
            if (key.Length < "WindowList".Length + 1)
                return false;
            if (key.Substring(0, "WindowList".Length) != "WindowList")
                return false;

            // Strips the prefix and the one separator character after it. For "WindowList:Form3"
            // (16 chars) this takes Substring(11, 5), giving "Form3". The separator is skipped
            // without being checked, so any single character after the prefix is accepted.
            rcKey = key.Substring("WindowList".Length + 1, key.Length - "WindowList".Length - 1);
            return true;
        }
        /// <summary>
        /// Creates a WindowList key from a key (e.g. for a MDI Form)
        /// </summary>
        /// <param name="rcKey">rcKey</param>
        /// <returns>window list key</returns>
        internal static string CreateWindowListKey(string rcKey)
        {
            // Must stay in step with IsWindowListKey, which assumes exactly one separator
            // character after the prefix.
            return "WindowList" + ":" + rcKey;
        }
        /// <summary>
        /// Adds an entry to the window list from 
        /// </summary>
        /// <param name="key">Key (e.g. from MDI Form)</param>
        /// <param name="name">name of the entry (e.g. caption of an MDI Form)</param>
        /// <param name="Image">a little image of the contnet (e.g. for mdi forms)</param>
        internal void AddToWindowList(string key, string name, Image Image)
        {
            // Once the menu reports IsReplaced, the window-list methods do nothing, so the list is
            // not kept in step while it is replaced.
            if (IsReplaced())
                return;


            string listKey = CreateWindowListKey(key);
            int index;
            StateButtonTool tool;
            PopupMenuTool popup;
            // Each entry needs a tool registered at manager level before it can be added to the
            // popup instance. Adding the same key twice would collide here.
            index = _ToolbarsMngr.Tools.Add(new StateButtonTool(listKey));
            SetToolState(index, tbsAll);
            // Window entries are runtime-only and must not appear in the customize dialog.
            _ToolbarsMngr.Tools[index].SharedProps.ShowInCustomizer = false;

            popup = (PopupMenuTool)_ToolbarsMngr.Tools["WindowActiveWindows"];

            tool = (StateButtonTool)popup.Tools.AddTool(listKey);
            tool.SharedProps.Caption = name;
            tool.SharedProps.AppearancesSmall.Appearance.Image = Image;
            tool.Checked = false;
            // Run after every add so the first window entry always starts a new group.
            UpdateToolbarWindowListSeperator();
        }

        /// <summary>
        /// Removes an entry from the window list
        /// </summary>
        /// <param name="key">key of the window list entry</param>
        internal void RemoveFromWindowList(string key)
        {
            if (IsReplaced())
                return;

            ToolBase tool;
            PopupMenuTool popup;
            string listKey = CreateWindowListKey(key);

            popup = (PopupMenuTool)_ToolbarsMngr.Tools["WindowActiveWindows"];
            // The popup instance and the manager-level tool are removed separately. Either may
            // already be gone, so each is checked on its own.
            if (popup.Tools.Exists(listKey))
            {
                tool = popup.Tools[listKey];
                popup.Tools.Remove(tool);
            }
            if (_ToolbarsMngr.Tools.Exists(listKey))
            {
                tool = _ToolbarsMngr.Tools[listKey];
                _ToolbarsMngr.Tools.Remove(tool);
                // Only when a tool was actually removed is the separator moved to the new first
                // entry.
                UpdateToolbarWindowListSeperator();
            }
        }

        /// <summary>
        /// Removes all window list entries
        /// </summary>
        internal void RemoveWindowList()
        {
            if (IsReplaced())
                return;

            string embeddedKey = "";
            ToolBase tool;
            PopupMenuTool popup;

            popup = (PopupMenuTool)_ToolbarsMngr.Tools["WindowActiveWindows"];
            for (int i = 0; i < popup.Tools.Count; i++)
            {
                string toolKey = popup.Tools[i].Key;
                if (IsWindowListKey(toolKey, out embeddedKey) == true)
                {
                    tool = popup.Tools[toolKey];
                    popup.Tools.Remove(tool);

                    // Assumes every window entry in the popup also exists at manager level,
                    // because it is not checked with Exists.
                    tool = _ToolbarsMngr.Tools[toolKey];
                    _ToolbarsMngr.Tools.Remove(tool);
                    // Both collections shrink by one after the removal, so stepping the index back
                    // keeps the loop from skipping the tool that slid into slot i.
                    i--;
                }
            }
        }

        /// <summary>
        /// Renames a window list entry
        /// </summary>
        /// <param name="key">key of the window list entry</param>
        /// <param name="NewName">new namee for the entry</param>
        internal void RenameWindowListEntry(string key, string NewName)
        {
            if (IsReplaced())
                return;

            string listKey = CreateWindowListKey(key);
            PopupMenuTool popup = (PopupMenuTool)_ToolbarsMngr.Tools["WindowActiveWindows"];
            if (popup.Tools.Exists(listKey))
            {
                ToolBase tool = popup.Tools[listKey];
                tool.SharedProps.Caption = NewName;
            }

        }

        /// <summary>
        /// Updates the the Window List Seperator by Setting the first entry
        /// </summary>
        internal void UpdateToolbarWindowListSeperator()
        {
            if (IsReplaced())
                return;


            string embeddedKey = "";
            bool first = true;
            PopupMenuTool popup = (PopupMenuTool)_ToolbarsMngr.Tools["WindowActiveWindows"];
            // Only window entries are touched. The first one found gets the group separator, and
            // the others have it cleared in case they held it before.
            for (int i = 0; i < popup.Tools.Count; i++)
            {
                if (IsWindowListKey(popup.Tools[i].Key, out embeddedKey) == true)
                {
                    if (first)
                    {
                        popup.Tools[i].InstanceProps.IsFirstInGroup = true;
                        first = false;
                    }
                    else
                    {
                        popup.Tools[i].InstanceProps.IsFirstInGroup = false;
                    }
                }
            }
        }
        /// <summary>
        /// Removes all tools with custom keys (specific for the applications, not shared tools) that do not belong to a loaded plugin
        /// </summary>
        internal void RemoveUnusedCustomTools()
        {
            Guid guid = Guid.Empty;
            Collection<ToolBase> tools = new Collection<ToolBase>();
            Collection<UltraToolbar> toolbars = new Collection<UltraToolbar>();

            // BeginUpdate and EndUpdate bracket all removals so the manager redraws once. An
            // exception between them would leave updates suspended, because there is no
            // try/finally.
            _ToolbarsMngr.BeginUpdate();

            for (int i = 0; i < _ToolbarsMngr.Tools.Count; ++i)
            {
                if (GuiMenu.HasCustomKeyFormat(_ToolbarsMngr.Tools[i].Key, ref guid))
                {
                    if (GuiManager.RegioApplication.IsPluginLoaded(guid) == false)
                    {
                        // We never remove skins
                        if (!Skin.Instance.SkinGuid.Equals(guid))
                        {
                            tools.Add(_ToolbarsMngr.Tools[i]);
                        }
                    }
                }
            }

            // Removal runs in a second pass because removing from Tools while indexing it in the
            // loop above would shift later entries and skip some.
            foreach (ToolBase tb in tools)
            {
                _ToolbarsMngr.Tools.Remove(tb);
            }

            // The same guid variable is reused. It is only read after HasCustomKeyFormat returned
            // true for the current key, so a stale value from the tool pass is not looked at.
            for (int i = 0; i < _ToolbarsMngr.Toolbars.Count; ++i)
            {
                if (GuiMenu.HasCustomKeyFormat(_ToolbarsMngr.Toolbars[i].Key, ref guid))
                {
                    if (GuiManager.RegioApplication.IsPluginLoaded(guid) == false)
                    {
                        toolbars.Add(_ToolbarsMngr.Toolbars[i]);
                    }
                }
            }

            // Toolbars are collected first and removed here for the same reason as the tools
            // above.
            foreach (UltraToolbar tb in toolbars)
            {
                _ToolbarsMngr.Toolbars.Remove(tb);
            }

            _ToolbarsMngr.EndUpdate();
        }


        private MapPerspectiveControl GetFloatingMapPerspectiveControl()
        {
            if (IsReplaced())
                return null;

            foreach (UltraToolbar toolBase in _ToolbarsMngr.Toolbars)
            {
                // Returns the control of the first toolbar torn away from this tool, or null when
                // none is floating or the menu is replaced. The cast assumes the hosted control is
                // of this type.
                if ((toolBase.TearawayToolOwner != null) && (toolBase.TearawayToolOwner.Key == "MapPerspective"))
                {
                    return (MapPerspectiveControl)toolBase.TearawayToolOwner.Control;
                }
            }

            return null;
        }

        private MapDetailControl GetFloatingMapDetailControl()
        {
            if (IsReplaced())
                return null;

            foreach (UltraToolbar toolBase in _ToolbarsMngr.Toolbars)
            {
                if ((toolBase.TearawayToolOwner != null) && (toolBase.TearawayToolOwner.Key == "MapBackgroundScale"))
                {
                    return (MapDetailControl)toolBase.TearawayToolOwner.Control;
                }
            }

            return null;
        }

        internal void AddControlsToPopupControlContainers()
        {
            // All popup containers are bound inside one update. Each cast throws if the key is
            // missing or is not a PopupControlContainerTool.
            _ToolbarsMngr.BeginUpdate();

            ((PopupControlContainerTool)_ToolbarsMngr.Tools["FormatTextAlignment"]).Control = _MainForm.TextAlignmentControl;

            ((PopupControlContainerTool)_ToolbarsMngr.Tools["MapPerspective"]).Control = _MainForm.MapPerspectiveControl;
            ((PopupControlContainerTool)_ToolbarsMngr.Tools["MapBackgroundScale"]).Control = _MainForm.MapDetailControl;

            ((PopupControlContainerTool)_ToolbarsMngr.Tools["FastFormatSolidBrush"]).Control = _MainForm.SolidColorControl;
            ((PopupControlContainerTool)_ToolbarsMngr.Tools["FastFormatFontColor"]).Control = _MainForm.TextColorControl;
            ((PopupControlContainerTool)_ToolbarsMngr.Tools["FastFormatPenColor"]).Control = _MainForm.PenColorControl;
            ((PopupControlContainerTool)_ToolbarsMngr.Tools["FastFormatPen"]).Control = _MainForm.PenTypeControl;
            ((PopupControlContainerTool)_ToolbarsMngr.Tools["FastFormatSymbol"]).Control = _MainForm.SymbolControl;
            ((PopupControlContainerTool)_ToolbarsMngr.Tools["FastFormatPenWidth"]).Control = _MainForm.PenWidthControl;
            ((PopupControlContainerTool)_ToolbarsMngr.Tools["FastFormatSymbolSize"]).Control = _MainForm.SymbolSizeControl;

            _ToolbarsMngr.EndUpdate();
        }
        #endregion
    }
	#endregion
}
