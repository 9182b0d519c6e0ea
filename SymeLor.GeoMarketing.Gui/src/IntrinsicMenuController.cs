using System;
using System.Collections.Generic;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Lets plug-ins control the tools of one toolbars manager (the main ribbon, or the menus of
    /// the map control, the explorers, layouts and tables): show and hide tools, tabs and groups,
    /// force tools enabled or disabled, and take over tool clicks. The owner of the manager asks
    /// IsToolEnabled / IsToolDisabled before it sets a tool's enabled state itself, and offers
    /// each click to Raise_ToolClick first. Disabled tools and click handlers are kept in the
    /// wrapped ExtendedMenuToolController, so plug-ins using the older API see the same state.
    /// </summary>
    public class IntrinsicMenuController
    {
        private UltraToolbarsManager _ToolbarsManager;
        private SymeLor.GeoMarketing.Api.Gui.ExtendedMenuToolController _ExtendedMenuToolController = new SymeLor.GeoMarketing.Api.Gui.ExtendedMenuToolController();

        /// <summary>
        /// Keys of the tools a plug-in forced enabled with EnableTool.
        /// </summary>
        private Dictionary<string, bool> _EnabledToolKeys = new Dictionary<string, bool>();

        private bool _ChangesAllowed = true;

        public IntrinsicMenuController(UltraToolbarsManager toolbarsManager)
        {
            _ToolbarsManager = toolbarsManager;
        }

        public SymeLor.GeoMarketing.Api.Gui.ExtendedMenuToolController ExtendedMenuToolController
        {
            get { return _ExtendedMenuToolController; }
        }

        /// <summary>
        /// While false, the visibility of tools, toolbars, tabs and tab groups is not changed.
        /// </summary>
        public bool ChangesAllowed
        {
            get { return _ChangesAllowed; }
            set { _ChangesAllowed = value; }
        }

        public void BeginUpdate()
        {
            _ToolbarsManager.BeginUpdate();
            _ExtendedMenuToolController.BeginUpdate();
        }

        public void EndUpdate()
        {
            _ExtendedMenuToolController.EndUpdate();
            _ToolbarsManager.EndUpdate();
        }

        private ToolBase GetTool(string toolKey)
        {
            if (_ToolbarsManager.Tools.Exists(toolKey))
                return _ToolbarsManager.Tools[toolKey];
            return null;
        }

        public void DisableTool(string toolKey)
        {
            _ExtendedMenuToolController.DisableTool(toolKey);
            ToolBase tool = GetTool(toolKey);
            if (tool != null)
                tool.SharedProps.Enabled = false;
        }

        /// <summary>
        /// Takes back a DisableTool; the owner sets the tool's state again at its next update.
        /// </summary>
        public void ResetToolDisabled(string toolKey)
        {
            _ExtendedMenuToolController.ResetToolDisabled(toolKey);
        }

        public bool IsToolDisabled(string toolKey)
        {
            return _ExtendedMenuToolController.IsToolDisabled(toolKey);
        }

        public void EnableTool(string toolKey)
        {
            _EnabledToolKeys[toolKey] = true;
            ToolBase tool = GetTool(toolKey);
            if (tool != null)
                tool.SharedProps.Enabled = true;
        }

        /// <summary>
        /// Takes back an EnableTool; the owner sets the tool's state again at its next update.
        /// </summary>
        public void ResetToolEnabled(string toolKey)
        {
            _EnabledToolKeys.Remove(toolKey);
        }

        /// <summary>
        /// Takes back both an EnableTool and a DisableTool of the tool.
        /// </summary>
        public void ResetToolEnabledState(string toolKey)
        {
            ResetToolEnabled(toolKey);
            ResetToolDisabled(toolKey);
        }

        public bool IsToolEnabled(string toolKey)
        {
            return _EnabledToolKeys.ContainsKey(toolKey);
        }

        public void SetToolVisible(string toolKey, bool visible)
        {
            if (!_ChangesAllowed)
                return;
            ToolBase tool = GetTool(toolKey);
            if (tool != null)
                tool.SharedProps.Visible = visible;
            _ExtendedMenuToolController.SetToolVisible(toolKey, visible);
        }

        public bool IsToolVisible(string toolKey)
        {
            ToolBase tool = GetTool(toolKey);
            return tool != null && tool.SharedProps.Visible;
        }

        public void SetToolVisibleInCustomizer(string toolKey, bool visible)
        {
            if (!_ChangesAllowed)
                return;
            ToolBase tool = GetTool(toolKey);
            if (tool != null)
                tool.SharedProps.ShowInCustomizer = visible;
            _ExtendedMenuToolController.SetToolVisibleInCustomizer(toolKey, visible);
        }

        public void SetToolbarVisible(string toolbarKey, bool visible)
        {
            if (!_ChangesAllowed)
                return;
            if (_ToolbarsManager.Toolbars.Exists(toolbarKey))
                _ToolbarsManager.Toolbars[toolbarKey].Visible = visible;
            _ExtendedMenuToolController.SetToolbarVisible(toolbarKey, visible);
        }

        public void SetToolbarVisibleInCustomizer(string toolbarKey, bool visible)
        {
            if (!_ChangesAllowed)
                return;
            if (_ToolbarsManager.Toolbars.Exists(toolbarKey))
                _ToolbarsManager.Toolbars[toolbarKey].ShowInToolbarList = visible;
            _ExtendedMenuToolController.SetToolbarVisibleInCustomizer(toolbarKey, visible);
        }

        public void SetTabVisible(string tabKey, bool visible)
        {
            if (!_ChangesAllowed)
                return;
            if (_ToolbarsManager.Ribbon.Tabs.Exists(tabKey))
                _ToolbarsManager.Ribbon.Tabs[tabKey].Visible = visible;
        }

        public void SetTabGroupVisible(string tabKey, string groupKey, bool visible)
        {
            if (!_ChangesAllowed)
                return;
            if (_ToolbarsManager.Ribbon.Tabs.Exists(tabKey) && _ToolbarsManager.Ribbon.Tabs[tabKey].Groups.Exists(groupKey))
                _ToolbarsManager.Ribbon.Tabs[tabKey].Groups[groupKey].Visible = visible;
        }

        /// <summary>
        /// True when the group does not exist or none of its tools is visible.
        /// </summary>
        public bool IsTabGroupEmpty(string tabKey, string groupKey)
        {
            if (!_ToolbarsManager.Ribbon.Tabs.Exists(tabKey) || !_ToolbarsManager.Ribbon.Tabs[tabKey].Groups.Exists(groupKey))
                return true;
            foreach (ToolBase tool in _ToolbarsManager.Ribbon.Tabs[tabKey].Groups[groupKey].Tools)
            {
                if (tool.SharedProps.Visible)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Offers a tool click to the handler a plug-in set for the tool; true when the handler
        /// took the click over (cancelled the built-in action).
        /// </summary>
        public bool Raise_ToolClick(string toolKey, object[] args)
        {
            return _ExtendedMenuToolController.CallClickHandler(toolKey, args);
        }
    }
}
