/*
 * Bridges an Infragistics UltraToolbarsManager to an ExtendedMenuToolController so tools, toolbars
 * and ribbon tabs can be read, enabled, shown or hidden by string key. The constructor creates the
 * controller and subscribes private handlers to its events; each handler looks up the key from the
 * event args in the manager and either writes e.OriginalState onto the matching property or reads
 * that property back into e.OriginalState. The public methods reach the same manager directly:
 * getters return the current flag, and setters return the previous flag before applying the new
 * one. An unknown key never changes anything and makes getters and setters return false.
 */
using System;
using Infragistics.Win.UltraWinToolbars;

namespace SymeLor.GeoMarketing.Gui
{
    internal class MenuToolAccessor
    {
        /// <summary>
        /// Supplied by the caller and dereferenced by every method and handler without a null
        /// check, so it must not be null.
        /// </summary>
        private UltraToolbarsManager _ultraToolbarsManager;
        /// <summary>
        /// Created in the constructor and exposed by the ExtendedMenuToolController property; its
        /// events are handled below and applied to the manager.
        /// </summary>
        private Api.Gui.ExtendedMenuToolController _ExtMtc;


        public MenuToolAccessor(UltraToolbarsManager tbMngr)
        {
            _ultraToolbarsManager = tbMngr;
            _ExtMtc = new SymeLor.GeoMarketing.Api.Gui.ExtendedMenuToolController();

            // UpdateBegin and UpdateEnd forward to the manager's BeginUpdate and EndUpdate, so a
            // batch of controller changes can be applied between one pair of calls.
            _ExtMtc.UpdateBegin += new EventHandler(Handle_ExtMtc_UpdateBegin);
            _ExtMtc.UpdateEnd += new EventHandler(Handle_ExtMtc_UpdateEnd);
            // Disable and reset work as a pair through e.OriginalState: disabling stores the
            // previous Enabled value in it, and the reset writes that stored value back.
            _ExtMtc.ToolDisabled += new Api.Gui.ExtendedMenuToolChangedHandler(Handle_ExtMtc_ToolDisabled);
            _ExtMtc.ToolDisabledReset += new Api.Gui.ExtendedMenuToolChangedHandler(Handle_ExtMtc_ToolDisabledReset);

            // For each visibility setting a Changed event applies e.OriginalState to the property
            // and a Query event fills e.OriginalState from it, so the args carry input for one and
            // output for the other.
            _ExtMtc.ToolVisibilityChanged += new Api.Gui.ExtendedMenuToolChangedHandler(Handle_ExtMtc_ToolVisibilityChanged);
            _ExtMtc.QueryIsToolVisible += new Api.Gui.ExtendedMenuToolChangedHandler(Handle_ExtMtc_QueryIsToolVisible);
            _ExtMtc.ToolVisibilityInCustomizerChanged += new Api.Gui.ExtendedMenuToolChangedHandler(Handle_ExtMtc_ToolVisibilityInCustomizerChanged);
            _ExtMtc.QueryIsToolVisibleInCustomizer += new Api.Gui.ExtendedMenuToolChangedHandler(Handle_ExtMtc_QueryIsToolVisibleInCustomizer);

            // The toolbar events use the Toolbars collection instead of Tools, and their
            // customizer variants map to ShowInToolbarList.
            _ExtMtc.ToolbarVisibilityChanged += new Api.Gui.ExtendedMenuToolChangedHandler(Handle_ExtMtc_ToolbarVisibilityChanged);
            _ExtMtc.QueryIsToolbarVisible += new Api.Gui.ExtendedMenuToolChangedHandler(Handle_ExtMtc_QueryIsToolbarVisible);
            _ExtMtc.ToolbarVisibilityInCustomizerChanged += new Api.Gui.ExtendedMenuToolChangedHandler(Handle_ExtMtc_ToolbarVisibilityInCustomizerChanged);
            _ExtMtc.QueryIsToolbarVisibleInCustomizer += new Api.Gui.ExtendedMenuToolChangedHandler(Handle_ExtMtc_QueryIsToolbarVisibleInCustomizer);
        }

        
        #region handler for ext. menu/tool/toolbar contoller

        private void Handle_ExtMtc_UpdateBegin(object sender, EventArgs e)
        {
            _ultraToolbarsManager.BeginUpdate();
        }

        private void Handle_ExtMtc_UpdateEnd(object sender, EventArgs e)
        {
            _ultraToolbarsManager.EndUpdate();
        }

        private void Handle_ExtMtc_ToolDisabled(Api.Gui.ExtendedMenuToolChangedHandlerArgs e)
        {
            // An unknown key leaves both the tool and e.OriginalState untouched, so a later reset
            // with these args writes back whatever value the caller put there.
            if (_ultraToolbarsManager.Tools.Exists(e.Key))
            {
                // Captured before disabling, because setting Enabled first would lose the value
                // the reset needs. Example: an enabled tool stores true here and is disabled;
                // ToolDisabledReset later sets it back to true.
                e.OriginalState = _ultraToolbarsManager.Tools[e.Key].SharedProps.Enabled;
                _ultraToolbarsManager.Tools[e.Key].SharedProps.Enabled = false;
            }
        }

        private void Handle_ExtMtc_ToolDisabledReset(Api.Gui.ExtendedMenuToolChangedHandlerArgs e)
        {
            if (_ultraToolbarsManager.Tools.Exists(e.Key))
            {
                // Restores from the args, not from state kept in this class, so the args passed in
                // must carry the value that ToolDisabled captured.
                _ultraToolbarsManager.Tools[e.Key].SharedProps.Enabled = e.OriginalState;
            }
        }

        private void Handle_ExtMtc_ToolVisibilityChanged(Api.Gui.ExtendedMenuToolChangedHandlerArgs e)
        {
            if (_ultraToolbarsManager.Tools.Exists(e.Key))
            {
                // Here e.OriginalState carries the requested new visibility, not a previous one.
                _ultraToolbarsManager.Tools[e.Key].SharedProps.Visible = e.OriginalState;
            }
        }

        private void Handle_ExtMtc_QueryIsToolVisible(Api.Gui.ExtendedMenuToolChangedHandlerArgs e)
        {
            if (_ultraToolbarsManager.Tools.Exists(e.Key))
            {
                // For an unknown key e.OriginalState keeps the value the caller set, so the query
                // result does not show whether the tool exists.
                e.OriginalState = _ultraToolbarsManager.Tools[e.Key].SharedProps.Visible;
            }
        }

        private void Handle_ExtMtc_ToolVisibilityInCustomizerChanged(Api.Gui.ExtendedMenuToolChangedHandlerArgs e)
        {
            if (_ultraToolbarsManager.Tools.Exists(e.Key))
            {
                // ShowInCustomizer is a separate flag from Visible; changing it here leaves the
                // tool's Visible setting as it is.
                _ultraToolbarsManager.Tools[e.Key].SharedProps.ShowInCustomizer = e.OriginalState;
            }
        }

        private void Handle_ExtMtc_QueryIsToolVisibleInCustomizer(Api.Gui.ExtendedMenuToolChangedHandlerArgs e)
        {
            if (_ultraToolbarsManager.Tools.Exists(e.Key))
            {
                e.OriginalState = _ultraToolbarsManager.Tools[e.Key].SharedProps.ShowInCustomizer;
            }
        }
        
        private void Handle_ExtMtc_ToolbarVisibilityChanged(Api.Gui.ExtendedMenuToolChangedHandlerArgs e)
        {
            if (_ultraToolbarsManager.Toolbars.Exists(e.Key))
            {
                // Toolbars keep Visible on the toolbar itself, not under SharedProps as tools do.
                _ultraToolbarsManager.Toolbars[e.Key].Visible = e.OriginalState;
            }
        }

        private void Handle_ExtMtc_QueryIsToolbarVisible(Api.Gui.ExtendedMenuToolChangedHandlerArgs e)
        {
            if (_ultraToolbarsManager.Toolbars.Exists(e.Key))
            {
                e.OriginalState = _ultraToolbarsManager.Toolbars[e.Key].Visible;
            }
        }

        private void Handle_ExtMtc_ToolbarVisibilityInCustomizerChanged(Api.Gui.ExtendedMenuToolChangedHandlerArgs e)
        {
            if (_ultraToolbarsManager.Toolbars.Exists(e.Key))
            {
                // ShowInToolbarList is the toolbar counterpart of a tool's ShowInCustomizer in
                // this class.
                _ultraToolbarsManager.Toolbars[e.Key].ShowInToolbarList = e.OriginalState;
            }
        }

        private void Handle_ExtMtc_QueryIsToolbarVisibleInCustomizer(Api.Gui.ExtendedMenuToolChangedHandlerArgs e)
        {
            if (_ultraToolbarsManager.Toolbars.Exists(e.Key))
            {
                e.OriginalState = _ultraToolbarsManager.Toolbars[e.Key].ShowInToolbarList;
            }
        }

        #endregion

        #region MenuToolAccessor properties
        /// <summary>
        /// Consumers use this interface to change properties of tools,
        /// to hide, show or disable them
        /// </summary>
        public Api.Gui.ExtendedMenuToolController ExtendedMenuToolController
        {
            get { return _ExtMtc; }
        } 
        #endregion

        #region public methods
        /// <summary>
        /// Makes the same call as the UpdateBegin handler; pair each call with EndUpdate so the
        /// batched update on the manager is ended.
        /// </summary>
        public void BeginUpdate()
        {
            _ultraToolbarsManager.BeginUpdate();
        }
        public void EndUpdate()
        {
            _ultraToolbarsManager.EndUpdate();
        }
        #region tools
        /// <summary>
        /// Returns false for an unknown key, the same result as for a disabled tool.
        /// </summary>
        public Boolean IsToolEnabled(string toolKey)
        {
            if (this._ultraToolbarsManager.Tools.Exists(toolKey))
            {
                return _ultraToolbarsManager.Tools[toolKey].SharedProps.Enabled;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the Enabled value from before the change, so passing the result back restores
        /// it; an unknown key returns false and changes nothing. Example: disabling an enabled tool
        /// returns true, and SetToolEnabled(key, true) undoes it.
        /// </summary>
        public Boolean SetToolEnabled(string toolKey, Boolean enable)
        {
            Boolean b;

            if (this._ultraToolbarsManager.Tools.Exists(toolKey))
            {
                b = _ultraToolbarsManager.Tools[toolKey].SharedProps.Enabled;
                // The change goes through SharedProps, so it applies to every instance of the
                // tool, wherever it is placed.
                _ultraToolbarsManager.Tools[toolKey].SharedProps.Enabled = enable;
                return b;
            }
            else
                return false;
        }

        /// <summary>
        /// Reads the shared SharedProps.Visible flag, whereas IsTabGroupEmpty checks each tool
        /// instance's VisibleResolved.
        /// </summary>
        public Boolean IsToolVisible(string toolKey)
        {
            if (this._ultraToolbarsManager.Tools.Exists(toolKey))
            {
                return _ultraToolbarsManager.Tools[toolKey].SharedProps.Visible;
            }
            else
                return false;
        }

        /// <summary>
        /// Follows the same rule as SetToolEnabled: the previous value is returned, or false for an
        /// unknown key.
        /// </summary>
        public Boolean SetToolVisible(string toolKey, Boolean visible)
        {
            Boolean b;

            if (this._ultraToolbarsManager.Tools.Exists(toolKey))
            {
                b = _ultraToolbarsManager.Tools[toolKey].SharedProps.Visible;
                _ultraToolbarsManager.Tools[toolKey].SharedProps.Visible = visible;
                return b;
            }
            else
                return false;
        }

        /// <summary>
        /// set ribbon tab visible or not
        /// </summary>
        /// <param name="tabKey">key of tab</param>
        /// <param name="visible">visible(true) or no visible(false) tab</param>
        /// <returns>old visibility state of the tab</returns>
        public Boolean SetTabVisible(string tabKey, Boolean visible)
        {
            Boolean b;

            // Tab keys are looked up in Ribbon.Tabs, a collection separate from Tools and
            // Toolbars.
            if (this._ultraToolbarsManager.Ribbon.Tabs.Exists(tabKey))
            {
                b = _ultraToolbarsManager.Ribbon.Tabs[tabKey].Visible;
                _ultraToolbarsManager.Ribbon.Tabs[tabKey].Visible = visible;
                return b;
            }
            else
                return false;
        }

        /// <summary>
        /// get ribbon tab visible or not
        /// </summary>
        /// <param name="tabKey">key of tab</param>
        public Boolean IsTabVisible(string tabKey)
        {
            if (this._ultraToolbarsManager.Ribbon.Tabs.Exists(tabKey))
            {
                return _ultraToolbarsManager.Ribbon.Tabs[tabKey].Visible;
            }
            else
                return false;
        }

        /// <summary>
        /// set visibility of a ribbon tab group
        /// </summary>
        /// <param name="tabKey">key of tab</param>
        /// <param name="tabGroupKey">key of tabgroup</param>
        /// <param name="visible">visible(true) or no visible(false) tab</param>
        /// <returns>old visibility state of the tabgroup</returns>
        public bool SetTabGroupVisible(string tabKey, string tabGroupKey, Boolean visible)
        {
            Boolean b;
            // Both the tab and the group inside it must exist; a missing one at either level falls
            // through to the false at the end without changing anything.
            if (this._ultraToolbarsManager.Ribbon.Tabs.Exists(tabKey))
            {
                if (this._ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups.Exists(tabGroupKey))
                {
                    b = _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[tabGroupKey].Visible;
                    _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[tabGroupKey].Visible = visible;
                    return b;
                }
            }
            // Reached for an unknown tab or group, and gives the same result as a group that was
            // hidden before the call.
            return false;
        }

        /// <summary>
        /// get visibility state of a ribbon tab group
        /// </summary>
        /// <param name="tabKey">key of tab</param>
        /// <param name="tabGroupKey">key of tabgroup</param>
        public Boolean IsTabGroupVisible(string tabKey, string tabGroupKey)
        {
            if (this._ultraToolbarsManager.Ribbon.Tabs.Exists(tabKey))
            {
                if (this._ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups.Exists(tabGroupKey))
                {
                    return _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[tabGroupKey].Visible;
                }
            }
            return false;
        }

        /// <summary>
        /// check if a tabgroup contains all hidden tools
        /// </summary>
        /// <param name="tabKey">key of tab</param>
        /// <param name="tabGroupKey">key of tabgroup</param>
        public Boolean IsTabGroupEmpty(string tabKey, string tabGroupKey)
        {
            // A missing tab or group yields false, so an unknown group is not reported as empty.
            if (this._ultraToolbarsManager.Ribbon.Tabs.Exists(tabKey))
            {
                if (this._ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups.Exists(tabGroupKey))
                {
                    // A group with no tools counts as empty without entering the loop.
                    if (this._ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[tabGroupKey].Tools.Count == 0) return true;
                    // Stops at the first tool whose VisibleResolved is true. Example: tools that
                    // are hidden, hidden, then visible return false on the third, while three
                    // hidden tools reach the true below.
                    foreach (ToolBase tl in this._ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[tabGroupKey].Tools)
                    {
                        if (tl.VisibleResolved) return false;
                    }
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region CustomizerVisibilityProps
        /// <summary>
        /// Reads ShowInCustomizer, which is separate from SharedProps.Visible; a tool's two flags
        /// can differ.
        /// </summary>
        public Boolean IsToolVisibleInCustomizer(string toolKey)
        {
            if (this._ultraToolbarsManager.Tools.Exists(toolKey))
            {
                return _ultraToolbarsManager.Tools[toolKey].SharedProps.ShowInCustomizer;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the previous ShowInCustomizer value, or false for an unknown key.
        /// </summary>
        public Boolean SetToolVisibleInCustomizer(string toolKey, Boolean visible)
        {
            Boolean b;

            if (this._ultraToolbarsManager.Tools.Exists(toolKey))
            {
                b = _ultraToolbarsManager.Tools[toolKey].SharedProps.ShowInCustomizer;
                _ultraToolbarsManager.Tools[toolKey].SharedProps.ShowInCustomizer = visible;
                return b;
            }
            else
                return false;
        } 
        #endregion
        #region toolbars
        /// <summary>
        /// Reads the toolbar's own Visible flag and returns false for an unknown key, as for a
        /// hidden toolbar.
        /// </summary>
        public Boolean IsToolbarVisible(string toolbarKey)
        {
            if (this._ultraToolbarsManager.Toolbars.Exists(toolbarKey))
            {
                return _ultraToolbarsManager.Toolbars[toolbarKey].Visible;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the previous visibility so a caller can restore it; an unknown key returns false
        /// and changes nothing.
        /// </summary>
        public Boolean SetToolbarVisible(string toolbarKey, Boolean visible)
        {
            Boolean b;

            if (this._ultraToolbarsManager.Toolbars.Exists(toolbarKey))
            {
                b = _ultraToolbarsManager.Toolbars[toolbarKey].Visible;
                _ultraToolbarsManager.Toolbars[toolbarKey].Visible = visible;
                return b;
            }
            else
                return false;
        } 
        #endregion
        #region CustomizerVisibilityProps Toolbars
        /// <summary>
        /// Customizer visibility of a toolbar maps to ShowInToolbarList; an unknown key returns
        /// false.
        /// </summary>
        public Boolean IsToolbarVisibleInCustomizer(string toolbarKey)
        {
            if (this._ultraToolbarsManager.Toolbars.Exists(toolbarKey))
            {
                return _ultraToolbarsManager.Toolbars[toolbarKey].ShowInToolbarList;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the previous ShowInToolbarList value, or false for an unknown key.
        /// </summary>
        public Boolean SetToolbarVisibleInCustomizer(string toolbarKey, Boolean visible)
        {
            Boolean b;

            if (this._ultraToolbarsManager.Toolbars.Exists(toolbarKey))
            {
                b = _ultraToolbarsManager.Toolbars[toolbarKey].ShowInToolbarList;
                _ultraToolbarsManager.Toolbars[toolbarKey].ShowInToolbarList = visible;
                return b;
            }
            else
                return false;
        } 
        #endregion
        #endregion

    }
}
