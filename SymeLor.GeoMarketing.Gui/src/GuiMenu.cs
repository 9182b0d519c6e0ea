/*
 * Manages custom menus and add-in tools on the application's main toolbar manager. Custom menus
 * live in a static list shared by all instances. A menu can be created empty or from a binary
 * stream, extracted from the main toolbar, attached next to the main menu, or swapped in as a full
 * replacement; only one replacement is held at a time, and it is restored later. Each add-in tool
 * gets its own CustomMenu bound directly to the main manager and is placed on the add-in toolbar.
 * Click and value-change events are passed, with the tool key, to every listed menu, every add-in
 * menu and the replacing menu.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.IO;

using Infragistics.Shared;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    internal class GuiMenu : IMenu
    {
		private	GuiManager				_GuiManager;
		private	UltraToolbarsManager	_ultraToolbarsManager;
		private	CustomMenu				_ReplaceCustomMenu;
		private	Collection<CustomMenu>	_CustomMenuesForAddInTools = new Collection<CustomMenu>();
		/// <summary>
		/// Static, so a menu added through one GuiMenu is found through any other, and its Guid is
		/// taken for all of them.
		/// </summary>
		private	static Collection<CustomMenu>	_CustomMenus = new Collection<CustomMenu>();

		internal GuiMenu( GuiManager gm )
		{
			_GuiManager = gm;
			_ultraToolbarsManager = _GuiManager.Toolbar.UltraToolbarsManager;
		}

		internal GuiManager GuiManager
		{
			get { return _GuiManager; }
		}

		/// <summary>
		/// The new menu gets its own toolbar manager and is not listed; it counts as existing only
		/// after AddCustomMenu, so two creations with one Guid both succeed until then.
		/// </summary>
		public ICustomMenu CreateCustomMenu( Guid guid )
		{
			if (CustomMenuExists(guid))
				throw new RegioApplicationException(ExceptionReason.CustomMenuAlreadyExists, new object[] { guid.ToString() });

			return new CustomMenu(this, guid, new UltraToolbarsManager());
		}

		public ICustomMenu CreateCustomMenu( Guid guid, MemoryStream ms )
		{
			if (CustomMenuExists(guid))
				throw new RegioApplicationException(ExceptionReason.CustomMenuAlreadyExists, new object[] { guid.ToString() });

			CustomMenu menu = new CustomMenu(this, guid, new UltraToolbarsManager());
			menu.LoadFromBinary(ms);
			return menu;
		}

		/// <summary>
		/// A listed menu is returned as is, with no new extraction. Otherwise the tools under
		/// MainToolbarKey are extracted into a fresh manager. If that yields no tools and no
		/// toolbars, the manager is disposed and null is returned; otherwise the menu is listed but
		/// not attached.
		/// </summary>
		public ICustomMenu GetCustomMenu( Guid guid, string MainToolbarKey )
		{
			CustomMenu menu = SearchCustomMenu(guid);
			if (menu != null)
				return menu;

			UltraToolbarsManager extractManager = new UltraToolbarsManager();
			menu = new CustomMenu(this, guid, extractManager);
			menu.ExtractFrom(_ultraToolbarsManager, MainToolbarKey);
			if (menu.ToolCount == 0 && menu.ToolbarCount == 0)
			{
				extractManager.Dispose();
				return null;
			}

			_CustomMenus.Add(menu);
			return menu;
		}

		/// <summary>
		/// Works like the overload above but extracts from the whole main manager instead of from
		/// one toolbar key.
		/// </summary>
		public ICustomMenu GetCustomMenu( Guid guid )
		{
			CustomMenu menu = SearchCustomMenu(guid);
			if (menu != null)
				return menu;

			UltraToolbarsManager extractManager = new UltraToolbarsManager();
			menu = new CustomMenu(this, guid, extractManager);
			menu.ExtractFrom(_ultraToolbarsManager);
			if (menu.ToolCount == 0 && menu.ToolbarCount == 0)
			{
				extractManager.Dispose();
				return null;
			}

			_CustomMenus.Add(menu);
			return menu;
		}

		/// <summary>
		/// A Guid already listed makes this a no-op, so a menu is never attached twice.
		/// </summary>
		public void AddCustomMenu( ICustomMenu customMenu )
		{
			CustomMenu menu = (CustomMenu)customMenu;
			if (CustomMenuExists(menu.Guid))
				return;

			_CustomMenus.Add(menu);
			menu.AttachTo(_ultraToolbarsManager);
			_GuiManager.UpdateToolbarState();
		}

		/// <summary>
		/// Matches by Guid rather than by reference and stops at the first match; a menu that is
		/// not listed is ignored.
		/// </summary>
		public void RemoveCustomMenu( ICustomMenu customMenu )
		{
			CustomMenu menu = (CustomMenu)customMenu;
			for (int i = 0; i < _CustomMenus.Count; i++)
			{
				if (_CustomMenus[i].Guid == menu.Guid)
				{
					_CustomMenus[i].Detach();
					_CustomMenus.RemoveAt(i);
					return;
				}
			}
		}

		/// <summary>
		/// Any earlier replacement is restored first, so replacements never stack.
		/// </summary>
		public void ReplaceWithCustomMenu( ICustomMenu icm )
		{
			CustomMenu menu = (CustomMenu)icm;
			if (_ReplaceCustomMenu != null)
			{
				_ReplaceCustomMenu.Restore();
				_ReplaceCustomMenu = null;
			}
			menu.Replace(_ultraToolbarsManager);
			_ReplaceCustomMenu = menu;
			_GuiManager.UpdateToolbarState();
		}

		public void RestoreOriginalMenu()
		{
			if (_ReplaceCustomMenu != null)
			{
				_ReplaceCustomMenu.Restore();
				_ReplaceCustomMenu = null;
				_GuiManager.RefreshToolbar();
			}
		}

		/// <summary>
		/// Each call creates a separate menu bound to the main manager itself, so the tool lives on
		/// the main toolbar. That menu is kept only in the add-in list and not among the custom
		/// menus.
		/// </summary>
		public ICustomTool CreateAddInTool( Guid guid, string ToolKey, MenuToolState ts )
		{
			CustomMenu menu = new CustomMenu(this, guid, _ultraToolbarsManager);
			_CustomMenuesForAddInTools.Add(menu);
			CustomTool tool = menu.AddTool(CustomToolType.ButtonTool, ToolKey, ts);
			menu.utmAddToolToAddInToolbar(menu.CreateCustomKey(ToolKey));
			_GuiManager.UpdateToolbarState();
			return tool;
		}

		/// <summary>
		/// After the tool leaves the add-in toolbar and its menu, the first add-in menu whose Guid
		/// matches the tool's menu is dropped from the list.
		/// </summary>
		public void RemoveAddInTool( ICustomTool ct )
		{
			CustomTool tool = (CustomTool)ct;
			string customKey = tool.CustomMenu.CreateCustomKey(tool.Key);
			tool.CustomMenu.utmRemoveToolFromAddInToolbar(customKey);
			tool.CustomMenu.RemoveTool(tool.Key);
			for (int i = 0; i < _CustomMenuesForAddInTools.Count; i++)
			{
				if (_CustomMenuesForAddInTools[i].Guid == tool.CustomMenu.Guid)
				{
					_CustomMenuesForAddInTools.RemoveAt(i);
					return;
				}
			}
		}

		public void SetAddInToolbarAutoVisible()
		{
			if (_ultraToolbarsManager.Toolbars.Exists("AddIns"))
			{
				UltraToolbar toolbar = _ultraToolbarsManager.Toolbars["AddIns"];
				toolbar.Visible = toolbar.Tools.Count > 0;
			}
		}

		[Obsolete("No longer used")]
		public string[] GetMainMenuKeys()
		{
			return new string[0];
		}

		/// <summary>
		/// Ribbon tabs whose key has the custom key format belong to custom menus and are left out.
		/// </summary>
		internal string[] GetRibbonTabKeys()
		{
			List<string> keys = new List<string>();
			foreach (RibbonTab tab in _ultraToolbarsManager.Ribbon.Tabs)
			{
				Guid guid = Guid.Empty;
				if (!HasCustomKeyFormat(tab.Key, ref guid))
					keys.Add(tab.Key);
			}
			return keys.ToArray();
		}

		internal bool CustomMenuExists( Guid guid )
		{
			return SearchCustomMenu(guid) != null;
		}

		internal CustomMenu SearchCustomMenu( Guid guid )
		{
			for (int i = 0; i < _CustomMenus.Count; i++)
			{
				if (_CustomMenus[i].Guid == guid)
					return _CustomMenus[i];
			}
			return null;
		}

		internal bool IsReplaced()
		{
			return _ReplaceCustomMenu != null;
		}

		/// <summary>
		/// The original key comes from the first menu that claims the key, checking custom menus
		/// before add-in menus; it is an empty string when none does.
		/// </summary>
		internal bool IsCustomTool( string ToolKey, out string OriginalKey )
		{
			OriginalKey = "";
			foreach (CustomMenu menu in _CustomMenus)
			{
				if (menu.IsCustomKey(ToolKey))
				{
					OriginalKey = menu.CreateOriginalKey(ToolKey);
					return true;
				}
			}
			foreach (CustomMenu menu in _CustomMenuesForAddInTools)
			{
				if (menu.IsCustomKey(ToolKey))
				{
					OriginalKey = menu.CreateOriginalKey(ToolKey);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A custom key splits on '|' into exactly two parts, and the first part must parse as a
		/// Guid; the second part is not checked. A key with no '|' or with two '|' fails, as does
		/// one whose first part is no Guid. The guid is written only on success.
		/// </summary>
		internal static bool HasCustomKeyFormat( string ToolKey, ref Guid guid )
		{
			string[] parts = ToolKey.Split('|');
			if (parts.Length != 2)
				return false;

			try
			{
				guid = new Guid(parts[0]);
			}
			catch
			{
				return false;
			}
			return true;
		}

		internal void RemoveAllCustomMenus()
		{
			if (_ReplaceCustomMenu != null)
				RestoreOriginalMenu();

			// Menus marked SaveWithDefaultMenu stay. For each other menu, RemoveCustomMenu removes
			// the item at i, so i steps back to visit the element that shifted into that slot.
			for (int i = 0; i < _CustomMenus.Count; i++)
			{
				if (!_CustomMenus[i].SaveWithDefaultMenu)
				{
					RemoveCustomMenu(_CustomMenus[i]);
					i--;
				}
			}

			// Add-in menus are taken from the front until the list is empty. One that holds a tool
			// goes through RemoveAddInTool, which also drops a menu with that Guid; an empty one
			// is dropped directly.
			while (_CustomMenuesForAddInTools.Count > 0)
			{
				if (_CustomMenuesForAddInTools[0].ToolCount > 0)
				{
					CustomTool tool = (CustomTool)_CustomMenuesForAddInTools[0].GetTool(0);
					RemoveAddInTool(tool);
				}
				else
				{
					_CustomMenuesForAddInTools.RemoveAt(0);
				}
			}
		}

		internal void CustomToolClicked( UltraToolbarsManager mngr, string ToolKey )
		{
			foreach (CustomMenu menu in _CustomMenus)
				menu.ToolClicked(mngr, ToolKey);
			foreach (CustomMenu menu in _CustomMenuesForAddInTools)
				menu.ToolClicked(mngr, ToolKey);
			// The replacing menu is not in either list, so it is notified on its own.
			if (_ReplaceCustomMenu != null)
				_ReplaceCustomMenu.ToolClicked(mngr, ToolKey);
		}

		internal void CustomToolValueChanged( UltraToolbarsManager mngr, string ToolKey )
		{
			foreach (CustomMenu menu in _CustomMenus)
				menu.ToolValueChanged(mngr, ToolKey);
			foreach (CustomMenu menu in _CustomMenuesForAddInTools)
				menu.ToolValueChanged(mngr, ToolKey);
			if (_ReplaceCustomMenu != null)
				_ReplaceCustomMenu.ToolValueChanged(mngr, ToolKey);
		}
 	}
}
