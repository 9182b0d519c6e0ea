/*
 * Builds and maintains the skin's Help menu in the host menu system and handles clicks on its
 * tools. CreateHelpMenu either finds a custom menu already saved under this class's GUID and
 * toolbar key and resets its tools' texts, or, when none exists, creates a Help popup with three
 * buttons, inserts it at the main-menu position of the "Help" key and hides the host's built-in
 * help tools and toolbar. In both cases it subscribes once to the host's custom-tool click event.
 * Each click is first offered to the host through OnPluginToolClicked, which can cancel it, and is
 * then routed to the help contents, the about dialog or the registration page.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;

namespace SymeLor.GeoMarketing.Skin
{





    // this class contains the help functions of the toolbars
    internal class DistrictSkinToolbar
    {
        #region variables

        /// <summary>
        /// Serves as the name of the toolbar created on first run and as the key used to find the
        /// saved menu later, so both branches depend on it matching.
        /// </summary>
        private const string SKIN_MAIN_TOOLBAR_KEY = "DistrictSkinMainToolbarKey";

        /// <summary>
        /// Stays false until the first call to CreateHelpMenu subscribes the click handler, so
        /// later calls don't attach it again and run each action twice.
        /// </summary>
        private bool _EventHandlerApplied;

        private ICustomMenu _HelpMenu;

        #endregion //variables




        #region public
                
        public void CreateHelpMenu()
        {

            // A null result means no menu is stored for this GUID and key, which sends control to
            // the first-run branch that builds one.
            _HelpMenu = GuiComponentAccessor.Instance.Menu.GetCustomMenu(GUID, SKIN_MAIN_TOOLBAR_KEY);

                        if (_HelpMenu != null)
            {
                // The saved tools keep their layout; only their captions, tooltips, category and
                // state are set again from the string table.
                _HelpMenu.BeginUpdate();

                //Hilfe
                this.InitTool(_HelpMenu.GetTool("SkinHelp"));
                this.InitTool(_HelpMenu.GetTool("SkinHelpContent"));
                this.InitTool(_HelpMenu.GetTool("SkinHelpRegister"));
                this.InitTool(_HelpMenu.GetTool("SkinHelpAbout"));

                //  set it to true here also, so that this changes are stored also after update
                _HelpMenu.SaveWithDefaultMenu = true;

                _HelpMenu.EndUpdate();
            }
            else // first time
            {

                // SaveWithDefaultMenu is set before any tool is added, so the layout built below
                // is stored along with the default menu.
                _HelpMenu = GuiComponentAccessor.Instance.Menu.CreateCustomMenu(this.GUID);
                _HelpMenu.SaveWithDefaultMenu = true;
                _HelpMenu.BeginUpdate();



                //Help menu

                ICustomTool toolHelp = _HelpMenu.AddTool("SkinHelp", CustomToolType.PopupTool, MenuToolState.All);
                this.InitTool(toolHelp);

                // Each button is first added to the menu itself and only afterwards placed into
                // the popup.
                ICustomTool toolHelpContent = _HelpMenu.AddTool("SkinHelpContent", CustomToolType.ButtonTool, MenuToolState.All);
                this.InitTool(toolHelpContent);

                ICustomTool toolHelpAbout = _HelpMenu.AddTool("SkinHelpAbout", CustomToolType.ButtonTool, MenuToolState.All);
                this.InitTool(toolHelpAbout);

                ICustomTool toolHelpRegister = _HelpMenu.AddTool("SkinHelpRegister", CustomToolType.ButtonTool, MenuToolState.All);
                this.InitTool(toolHelpRegister);

                // The insertion order Content, Register, About gives the popup positions 0, 1 and
                // 2.
                toolHelp.AddTool(toolHelpContent);
                toolHelp.AddTool(toolHelpRegister);

                toolHelp.AddTool(toolHelpAbout);

                // Position 2 is the About button, so the separator falls between Register and
                // About.
                toolHelp.ShowSeparatorBeforeTool(2, true);

                ICustomToolbar toolbarHlp = _HelpMenu.AddToolbar(SKIN_MAIN_TOOLBAR_KEY);
                toolbarHlp.AddTool(toolHelp);
                string[] names = GuiComponentAccessor.Instance.Menu.GetMainMenuKeys();
                // For main-menu keys {"File", "Edit", "Help"} this gives {2}; with no "Help" key
                // the position is -1.
                int[] toolbarInsertPosition = { this.Search("Help", names) };
                toolbarHlp.AddToMainMenu(toolbarInsertPosition);

                // The menu is registered with the host only after all its tools and its toolbar
                // exist.
                GuiComponentAccessor.Instance.Menu.AddCustomMenu(_HelpMenu);
                _HelpMenu.EndUpdate();

                // hide the intrinsic help menu
                IntrinsicMenuController intrinsicHlpController = GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.Main);
                // The built-in help tools and toolbar are hidden both in the menus and in the
                // customizer, so the user cannot add them back there. This happens only when the
                // menu is first built.
                intrinsicHlpController.BeginUpdate();

                intrinsicHlpController.SetToolVisible("Help", false);
                intrinsicHlpController.SetToolVisible("HelpAbout", false);
                intrinsicHlpController.SetToolVisible("HelpContent", false);
                intrinsicHlpController.SetToolVisible("HelpIndex", false);
                intrinsicHlpController.SetToolVisible("HelpRegioGraphOnline", false);
                intrinsicHlpController.SetToolVisible("HelpRegister", false);
                intrinsicHlpController.SetToolVisible("HelpSearch", false);
                intrinsicHlpController.SetToolVisible("HelpSupport", false);
                intrinsicHlpController.SetToolVisible("HelpUpdates", false);

                intrinsicHlpController.SetToolVisibleInCustomizer("Help", false);
                intrinsicHlpController.SetToolVisibleInCustomizer("HelpAbout", false);
                intrinsicHlpController.SetToolVisibleInCustomizer("HelpContent", false);
                intrinsicHlpController.SetToolVisibleInCustomizer("HelpIndex", false);
                intrinsicHlpController.SetToolVisibleInCustomizer("HelpRegioGraphOnline", false);
                intrinsicHlpController.SetToolVisibleInCustomizer("HelpRegister", false);
                intrinsicHlpController.SetToolVisibleInCustomizer("HelpSearch", false);
                intrinsicHlpController.SetToolVisibleInCustomizer("HelpSupport", false);
                intrinsicHlpController.SetToolVisibleInCustomizer("HelpUpdates", false);


                intrinsicHlpController.SetToolbarVisible("Help", false);
                intrinsicHlpController.SetToolbarVisibleInCustomizer("Help", false);
                intrinsicHlpController.EndUpdate();
            }

            if (!_EventHandlerApplied)
            {
                GuiComponentAccessor.Instance.CustomToolClick += new GuiComponentAccessor.CustomToolClickHandler(this.Handle_GuiComponentAccessor_CustomToolClick);
                this._EventHandlerApplied = true;
            }
        }



        #endregion // public





        #region private

		/// <summary>
		/// Compares with string.Equals, which is ordinal and case-sensitive, and returns the first
		/// matching index, or -1 when nothing matches or the array is empty.
		/// </summary>
		private int Search(string value, string[] strings)
		{
			int index = -1;
			for (int i = 0; i < strings.Length; i++)
			{
				if (string.Equals(value, strings[i]))
				{
					index = i;
					break;
				}
			}
			return index;
		}	


        private void InitTool(ICustomTool tool)
        {
            // Keys not listed leave the tool untouched; each listed key gets its caption, tooltip,
            // the shared help category and state All.
            switch (tool.Key)
            {
            case "SkinHelp":
                tool.Text = DistrictSkin.StringTable.Get("tbHelp_Caption");
                tool.TooltipText = DistrictSkin.StringTable.Get("tbHelp_Tooltip");
                tool.Category = DistrictSkin.StringTable.Get("ToolCategory_Help");
                tool.ToolState = MenuToolState.All;
                break;

            case "SkinHelpContent":
                tool.Text = DistrictSkin.StringTable.Get("tbHelpContent_Caption");
                tool.TooltipText = DistrictSkin.StringTable.Get("tbHelpContent_Tooltip");
                tool.Category = DistrictSkin.StringTable.Get("ToolCategory_Help");
                tool.ToolState = MenuToolState.All;
                break;

            case "SkinHelpRegister":
                tool.Text = DistrictSkin.StringTable.Get("tbHelpRegister_Caption");
                tool.TooltipText = DistrictSkin.StringTable.Get("tbHelpRegister_ToolTip");
                tool.Category = DistrictSkin.StringTable.Get("ToolCategory_Help");
                tool.ToolState = MenuToolState.All;
                break;
            case "SkinHelpAbout":
                tool.Text = DistrictSkin.StringTable.Get("tbHelpAbout_Caption");
                tool.TooltipText = DistrictSkin.StringTable.Get("tbHelpAbout_Tooltip");
                tool.Category = DistrictSkin.StringTable.Get("ToolCategory_Help");
                tool.ToolState = MenuToolState.All;
                break;
            }
        }

        private void Handle_GuiComponentAccessor_CustomToolClick(string toolKey)
        {
            try
            {
                // Cancel starts false; the host's OnPluginToolClicked can set it to stop this
                // skin's own action.
                CancelEventArgs cea = new CancelEventArgs(false);
                GuiComponentAccessor.Instance.OnPluginToolClicked(this.GUID, toolKey, cea);
                if (cea.Cancel)
                    return;




                // The host event passes every custom tool click, so keys that belong to other
                // menus, and the SkinHelp popup itself, match no case and do nothing.
                switch (toolKey)
                {
                    case "SkinHelpContent":
                        this.mcHelpContent();
                        break;
                    case "SkinHelpAbout":
                        this.mcHelpAbout();
                        break;
                    case "SkinHelpRegister":
                        this.mcHelpRegister();
                        break;

                }
            }
            catch (Exception ex)
            {
                // Any exception from an action is handed to the host's handler instead of escaping
                // the event.
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }

        }



        #region tool functions
        private void mcHelpContent()
        {
            // Opens the table of contents of RegioApplication.HelpFile, with no parent control.
            Help.ShowHelp(null, RegioApplication.HelpFile, HelpNavigator.TableOfContents);
        }



        private void mcHelpAbout()
        {
            // The using block disposes the modal form once it has closed.
            using (frmAboutSplash frmAbout = new frmAboutSplash())
                frmAbout.ShowDialog(GuiComponentAccessor.Instance.MdiParent);
        }

        internal void mcHelpRegister()
        {
            try
            {
                // The address is built from three string-table entries, with build and edition
                // added as query parameters, and opened through the shell; if the launch throws,
                // the exception is swallowed and the click has no visible effect.
                Process.Start(DistrictSkin.StringTable.Get("HelpUrlRegister") + "?build=" + DistrictSkin.StringTable.Get("VersionNumber") + "&edition=" + DistrictSkin.StringTable.Get("VersionEdition"));
            }
            catch
            { }
        }
        #endregion //toolfunctions

        #endregion // private

        #region others
        /// <summary>
        /// Identifies the custom menu when it is looked up and created, and is also passed with
        /// each click to OnPluginToolClicked; DistrictSkin exposes it as SkinGuid.
        /// </summary>
        internal Guid GUID = new Guid("{634BBA46-BB2A-479a-99DC-EF8EF9D342BE}");
        #endregion //others





    }

}
