/*
 * Builds the skin's Help menu inside the host GUI and dispatches clicks on its tools.
 * CreateHelpMenu looks for a custom menu stored under GUID and the toolbar key. If one exists, it
 * only reapplies captions from Skin.StringTable. Otherwise it builds a Help popup with three
 * buttons, places the toolbar at the main menu's "Help" position, registers the menu and hides the
 * host's built-in Help tools. A single click handler is subscribed, and each click goes to the
 * host first so it can cancel before the skin's action runs.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Skin
{
    internal class SkinToolbar
    {
        public void CreateHelpMenu()
        {
            // The lookup and the creation branch both use GUID and SKIN_MAIN_TOOLBAR_KEY, so a
            // menu made in an earlier call is found here.
            _HelpMenu = GuiComponentAccessor.Instance.Menu.GetCustomMenu(GUID, SKIN_MAIN_TOOLBAR_KEY);
            if (_HelpMenu != null)
            {
                // Edits are bracketed by BeginUpdate and EndUpdate so the host applies them as one
                // batch.
                _HelpMenu.BeginUpdate();

                InitTool(_HelpMenu.GetTool("SkinHelp"));
                InitTool(_HelpMenu.GetTool("SkinHelpContent"));
                InitTool(_HelpMenu.GetTool("SkinHelpRegister"));
                InitTool(_HelpMenu.GetTool("SkinHelpAbout"));
                _HelpMenu.SaveWithDefaultMenu = true;
                _HelpMenu.EndUpdate();
            }
            else
            {
                _HelpMenu = GuiComponentAccessor.Instance.Menu.CreateCustomMenu(GUID);
                _HelpMenu.SaveWithDefaultMenu = true;
                _HelpMenu.BeginUpdate();

                // All four tools are first created on the menu, then the three buttons are nested
                // into the SkinHelp popup.
                ICustomTool skinHelpTool = _HelpMenu.AddTool("SkinHelp", CustomToolType.PopupTool, MenuToolState.All);
                InitTool(skinHelpTool);
                ICustomTool skinHelpContentTool = _HelpMenu.AddTool("SkinHelpContent", CustomToolType.ButtonTool, MenuToolState.All);
                InitTool(skinHelpContentTool);
                ICustomTool skinHelpAboutTool = _HelpMenu.AddTool("SkinHelpAbout", CustomToolType.ButtonTool, MenuToolState.All);
                InitTool(skinHelpAboutTool);
                ICustomTool skinHelpRegisterTool = _HelpMenu.AddTool("SkinHelpRegister", CustomToolType.ButtonTool, MenuToolState.All);
                InitTool(skinHelpRegisterTool);

                skinHelpTool.AddTool(skinHelpContentTool);
                skinHelpTool.AddTool(skinHelpRegisterTool);
                skinHelpTool.AddTool(skinHelpAboutTool);
                // The children were added as Content, Register, About, and the index refers to
                // this order.
                skinHelpTool.ShowSeparatorBeforeTool(2, true);

                ICustomToolbar skinHelpToolBar = _HelpMenu.AddToolbar(SKIN_MAIN_TOOLBAR_KEY);
                skinHelpToolBar.AddTool(skinHelpTool);
                string[] mainMenuKeys = GuiComponentAccessor.Instance.Menu.GetMainMenuKeys();
                // Search gives the first exact, case-sensitive match: for keys
                // {"File","Edit","Help"} it yields 2, and with no match it yields -1, which is
                // passed on unchanged.
                int[] resultIndices = new int[] { Search("Help", mainMenuKeys) };
                skinHelpToolBar.AddToMainMenu(resultIndices);

                // Registered only after all tools and the toolbar exist, so the host receives the
                // complete menu.
                GuiComponentAccessor.Instance.Menu.AddCustomMenu(_HelpMenu);

                _HelpMenu.EndUpdate();

                // The built-in Help tools and toolbar are hidden in the menu and in the
                // customizer, so only the skin's Help remains. This runs only when the menu is
                // first created, and the reuse branch leaves the host tools alone.
                IntrinsicMenuController regioAnimatorMenu = GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.Main);
                regioAnimatorMenu.BeginUpdate();

                regioAnimatorMenu.SetToolVisible("Help", false);
                regioAnimatorMenu.SetToolVisible("HelpAbout", false);
                regioAnimatorMenu.SetToolVisible("HelpContent", false);
                regioAnimatorMenu.SetToolVisible("HelpIndex", false);
                regioAnimatorMenu.SetToolVisible("HelpRegioGraphOnline", false);
                regioAnimatorMenu.SetToolVisible("HelpRegister", false);
                regioAnimatorMenu.SetToolVisible("HelpSearch", false);
                regioAnimatorMenu.SetToolVisible("HelpSupport", false);
                regioAnimatorMenu.SetToolVisible("HelpUpdates", false);

                regioAnimatorMenu.SetToolVisibleInCustomizer("Help", false);
                regioAnimatorMenu.SetToolVisibleInCustomizer("HelpAbout", false);
                regioAnimatorMenu.SetToolVisibleInCustomizer("HelpContent", false);
                regioAnimatorMenu.SetToolVisibleInCustomizer("HelpIndex", false);
                regioAnimatorMenu.SetToolVisibleInCustomizer("HelpRegioGraphOnline", false);
                regioAnimatorMenu.SetToolVisibleInCustomizer("HelpRegister", false);
                regioAnimatorMenu.SetToolVisibleInCustomizer("HelpSearch", false);
                regioAnimatorMenu.SetToolVisibleInCustomizer("HelpSupport", false);
                regioAnimatorMenu.SetToolVisibleInCustomizer("HelpUpdates", false);

                regioAnimatorMenu.SetToolbarVisible("Help", false);
                regioAnimatorMenu.SetToolbarVisibleInCustomizer("Help", false);

                regioAnimatorMenu.EndUpdate();
            }

            // The flag keeps repeated CreateHelpMenu calls from subscribing again, which would run
            // each action once per subscription.
            if (!_EventHandlerApplied)
            {
                GuiComponentAccessor.Instance.CustomToolClick += new GuiComponentAccessor.CustomToolClickHandler(Handle_GuiComponentAccessor_CustomToolClick);
                _EventHandlerApplied = true;
            }
        }

        /// <summary>
        /// Linear scan that returns the first index whose string equals value by ordinal,
        /// case-sensitive comparison, or -1.
        /// </summary>
        private int Search(string value, string[] strings)
        {
            for (int i = 0; i < strings.Length; ++i)
            {
                if (string.Equals(value, strings[i]))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Sets caption, tooltip, category and state by tool key, and any other key is left
        /// untouched.
        /// </summary>
        private void InitTool(ICustomTool tool)
        {
            switch (tool.Key)
            {
                case "SkinHelp":
                    tool.Text = Skin.StringTable.Get("tbHelp_Caption");
                    tool.TooltipText = Skin.StringTable.Get("tbHelp_Tooltip");
                    tool.Category = Skin.StringTable.Get("ToolCategory_Help");
                    tool.ToolState = MenuToolState.All;
                    break;
                case "SkinHelpContent":
                    tool.Text = Skin.StringTable.Get("tbHelpContent_Caption");
                    tool.TooltipText = Skin.StringTable.Get("tbHelpContent_Tooltip");
                    tool.Category = Skin.StringTable.Get("ToolCategory_Help");
                    tool.ToolState = MenuToolState.All;
                    break;
                case "SkinHelpRegister":
                    tool.Text = Skin.StringTable.Get("tbHelpRegister_Caption");
                    tool.TooltipText = Skin.StringTable.Get("tbHelpRegister_ToolTip");
                    tool.Category = Skin.StringTable.Get("ToolCategory_Help");
                    tool.ToolState = MenuToolState.All;
                    break;
                case "SkinHelpAbout":
                    tool.Text = Skin.StringTable.Get("tbHelpAbout_Caption");
                    tool.TooltipText = Skin.StringTable.Get("tbHelpAbout_Tooltip");
                    tool.Category = Skin.StringTable.Get("ToolCategory_Help");
                    tool.ToolState = MenuToolState.All;
                    break;
            }
        }

        private void Handle_GuiComponentAccessor_CustomToolClick(string toolKey)
        {
            try
            {
                // Cancel starts false; the host sets it to true to stop the skin's own action.
                CancelEventArgs e = new CancelEventArgs(false);
                GuiComponentAccessor.Instance.OnPluginToolClicked(GUID, toolKey, e);
                if (e.Cancel == true)
                    return;

                // SkinHelp is only a popup and has no action, and any other key falls through
                // without effect.
                switch (toolKey)
                {
                    case "SkinHelpContent": mcHelpContent(); break;
                    case "SkinHelpAbout": mcHelpAbout(); break;
                    case "SkinHelpRegister": mcHelpRegister(); break;
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions go to the host's handler rather than back into the GUI event that
                // raised the click.
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        private void mcHelpContent()
        {
            // No parent control is given, and the help file opens on its table of contents.
            Help.ShowHelp(null, RegioApplication.HelpFile, HelpNavigator.TableOfContents);
        }

        private void mcHelpAbout()
        {
            frmAdvancedApplicationStart dlg = new frmAdvancedApplicationStart(DesktopNotificationManager.Instance.GetRssData());
            dlg.StartPosition = FormStartPosition.CenterParent;
            dlg.ShowDialog(GuiComponentAccessor.Instance.MdiParent);
            // Disposed explicitly because a modal form stays alive after it closes.
            dlg.Dispose();
        }

        internal void mcHelpRegister()
        {
            try
            {
                // Appends build and edition as query parameters: a base value X becomes
                // "X?build=<VersionNumber>&edition=<VersionEdition>". Any failure to start the
                // process is ignored, so the click produces no error.
                System.Diagnostics.Process.Start(Skin.StringTable.Get("HelpUrlRegister") + "?build=" + AppConfig.VersionNumber + "&edition=" + AppConfig.VersionEdition);
            }
            catch { }
        }

        private bool _EventHandlerApplied = false;
        private ICustomMenu _HelpMenu;

        private const string SKIN_MAIN_TOOLBAR_KEY = "DistrictSkinMainToolbarKey";
        /// <summary>
        /// Fixed identity for the custom menu, the click notification to the host and
        /// Skin.SkinGuid.
        /// </summary>
        internal System.Guid GUID = new System.Guid("{634BBA46-BB2A-479a-99DC-EF8EF9D342BE}");
    }
}
