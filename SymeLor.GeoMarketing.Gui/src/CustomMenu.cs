/*
 * Keeps a plug-in menu of tools, toolbars and ribbon tabs in a private UltraToolbarsManager under
 * keys of the form '<guid>|key', and repeats most changes in up to two more managers. The first is
 * the host it is attached to, through AttachTo or ExtractFrom until Detach. The second is the host
 * whose layout it replaced, through Replace until Restore. The public ICustomMenu methods keep
 * CustomTool, CustomToolbar and CustomRibbonTab wrappers under the plain key and call the utm*
 * helpers, which write to the private manager first and then to whichever mirror is set. AttachTo
 * copies the private layout into a host, folding main menu bars into the HiddenAddinMain popup and
 * ribbon tabs, while ExtractFrom rebuilds the wrappers from a host that already holds prefixed
 * entries. ToolClicked and ToolValueChanged copy checked state and combo selection from the
 * manager that raised the event to the other managers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using SymeLor.GeoMarketing.Api;
using Infragistics.Win.UltraWinToolbars;

namespace SymeLor.GeoMarketing.Gui {
  /// <summary>
  /// Wrappers are stored under their plain key, while their counterparts inside the managers use
  /// CreateCustomKey(key). Callers look things up with the plain form, and the public methods
  /// convert to the prefixed form before touching a manager.
  /// </summary>
  internal class CustomMenu : SymeLor.GeoMarketing.Api.ICustomMenu {
    /// <summary>
    /// Toolbar wrappers in creation order. GetToolbar(int) indexes into this list, and
    /// GetToolbar(string) scans it linearly and returns the first wrapper whose plain key matches.
    /// </summary>
    private Collection<CustomToolbar> _Toolbars = new Collection<CustomToolbar>();
    /// <summary>
    /// Holds one tool wrapper per plain key. A second AddTool for a key the private manager already
    /// has reuses the wrapper and raises its References instead of adding another entry.
    /// </summary>
    private Collection<CustomTool> _Tools = new Collection<CustomTool>();
    /// <summary>
    /// Ribbon tab wrappers, filled by AddTab and AddExistingTab and emptied by RemoveTab. TabCount
    /// and GetTab read only this list.
    /// </summary>
    private Collection<CustomRibbonTab> _Tabs = new Collection<CustomRibbonTab>();
    private GuiMenu _GuiMenu;
    /// <summary>
    /// The private manager that holds this menu's own layout. The utm getters read from it alone,
    /// and the setters write here before mirroring to the other two managers.
    /// </summary>
    private UltraToolbarsManager _ultraToolbarsManager;
    /// <summary>
    /// Host manager this menu is merged into. It is set at the end of AttachTo and of both
    /// ExtractFrom overloads and cleared by Detach. While it is non-null, most utm setters repeat
    /// their change on it.
    /// </summary>
    private UltraToolbarsManager _AttachedManager;
    /// <summary>
    /// Host manager whose layout Replace overwrote with this menu's layout. It is non-null from
    /// Replace until Restore, and during that time SaveAsBinary serializes it instead of the
    /// private manager.
    /// </summary>
    private UltraToolbarsManager _OriginalManager;
    /// <summary>
    /// Binary snapshot of the host layout, taken by Replace and reloaded by Restore. Null means no
    /// replacement is active, which makes Restore do nothing.
    /// </summary>
    private MemoryStream _OriginalToolbarData;
    /// <summary>
    /// Prefix that marks keys as belonging to this menu. IsCustomKey and CreateOriginalKey compare
    /// the part before '|' against it.
    /// </summary>
    private Guid _Guid;
    /// <summary>
    /// Copied into ShowInCustomizer of tools created by utmAddTool and AttachTo. Changing it
    /// therefore affects only tools created afterwards.
    /// </summary>
    private bool _SaveWithDefaultMenu;

    #region interface ICustomMenu
    /// <summary>
    /// True once the private manager has at least one ribbon tab. AttachTo uses it to choose
    /// between merging ribbon tabs and dropping all tools into a group of the Addins tab.
    /// </summary>
    public bool UsesRibbons {
      get {
        return _ultraToolbarsManager.Ribbon.Tabs.Count > 0;
      }
    }

    /// <summary>
    /// Forwards to the internal overload, whose parameters come in a different order, and returns
    /// the new or reused wrapper.
    /// </summary>
    public SymeLor.GeoMarketing.Api.ICustomTool AddTool(string key, SymeLor.GeoMarketing.Api.CustomToolType tooltype, SymeLor.GeoMarketing.Api.MenuToolState ts) {
      return AddTool(tooltype, key, ts);
    }

    /// <summary>
    /// Removal is reference-counted. While References is above 1 only the count drops, so a tool
    /// added by several callers stays until the last of them removes it. At 1 or below, the tool
    /// leaves every manager and the wrapper list. An unknown key does nothing.
    /// </summary>
    public void RemoveTool(string key) {
      CustomTool ct = (CustomTool)GetTool(key);
      if (ct == null) {
        return;
      }
      if (ct.References > 1) {
        ct.References--;
      }
      else {
        // The managers hold the guid-prefixed key, so this check must use it even though the
        // wrapper list below is searched by the plain key.
        string ck = CreateCustomKey(key);
        if (utmToolExists(ck)) {
          utmRemoveTool(ck);
          // Only the first wrapper with the key is dropped. AddTool keeps one wrapper per key, so
          // there is no second one to find.
          for (int i = 0; i < _Tools.Count; i++) {
            if (_Tools[i].Key == key) {
              _Tools.RemoveAt(i);
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// A toolbar already present under the prefixed key is returned through GetToolbar instead of
    /// being added again. Otherwise the toolbar is created in the private manager and any mirror
    /// before its wrapper is recorded.
    /// </summary>
    public SymeLor.GeoMarketing.Api.ICustomToolbar AddToolbar(string key) {
      string ck = CreateCustomKey(key);
      if (utmToolbarExists(ck)) {
        return GetToolbar(key);
      }
      else {
        utmAddToolbar(ck);
        CustomToolbar ctb = new CustomToolbar(this, key);
        _Toolbars.Add(ctb);
        return ctb;
      }
    }
    /// <summary>
    /// Empties the toolbar through its wrapper first, then removes it from the managers and from
    /// the wrapper list. An unknown key does nothing.
    /// </summary>
    public void RemoveToolbar(string key) {
      CustomToolbar ct = (CustomToolbar)GetToolbar(key);
      if (ct == null) {
        return;
      }
      // Removing index 0 repeatedly drains the toolbar, because each removal shifts the remaining
      // tools down. ToolCount must shrink with every call for this loop to end.
      while (ct.ToolCount > 0)
        ct.RemoveTool(0);

      // The loop above exits only when ToolCount is 0 or less, so this branch runs whenever the
      // toolbar was found.
      if (ct.ToolCount <= 0) {
        string ck = CreateCustomKey(key);
        if (utmToolbarExists(ck)) {
          utmRemoveToolbar(ck);
        }
        for (int i = 0; i < _Toolbars.Count; i++) {
          if (_Toolbars[i].Key == key) {
            _Toolbars.RemoveAt(i);
            break;
          }
        }
      }
    }

    /// <summary>
    /// Out-of-range indices, negatives included, give null rather than an exception.
    /// </summary>
    public SymeLor.GeoMarketing.Api.ICustomToolbar GetToolbar(int index) {
      if (index < 0 || index >= _Toolbars.Count) {
        return null;
      }
      return _Toolbars[index];
    }
    public SymeLor.GeoMarketing.Api.ICustomToolbar GetToolbar(string key) {
      for (int i = 0; i < _Toolbars.Count; i++) {
        if (_Toolbars[i].Key == key) {
          return _Toolbars[i];
        }
      }
      return null;
    }
    public int ToolbarCount {
      get { return _Toolbars.Count; }
    }
    public int ToolCount {
      get { return _Tools.Count; }
    }
    public bool ToolExists(string key) {
      return GetTool(key) != null;
    }
    /// <summary>
    /// Searches by plain key. ToolExists relies on the null returned when nothing matches.
    /// </summary>
    public SymeLor.GeoMarketing.Api.ICustomTool GetTool(string key) {
      for (int i = 0; i < _Tools.Count; i++) {
        if (_Tools[i].Key == key) {
          return _Tools[i];
        }
      }
      return null;
    }
    public SymeLor.GeoMarketing.Api.ICustomTool GetTool(int index) {
      if (index < 0 || index >= _Tools.Count) {
        return null;
      }
      return _Tools[index];
    }
    /// <summary>
    /// While Replace is in effect, the host manager holds this menu's layout plus the changes
    /// mirrored to it, so that manager is the one serialized.
    /// </summary>
    public void SaveAsBinary(MemoryStream ms) {
      if (_OriginalManager != null) {
        _OriginalManager.SaveAsBinary(ms, true);
      }
      else {
        _ultraToolbarsManager.SaveAsBinary(ms, true);
      }
    }
    public bool SaveWithDefaultMenu {
      get { return _SaveWithDefaultMenu; }
      set { _SaveWithDefaultMenu = value; }
    }
    /// <summary>
    /// Starts a batch on the private, attached and original managers. Pair it with EndUpdate and
    /// keep the attachment unchanged in between, because each call reaches only the managers set at
    /// that moment.
    /// </summary>
    public void BeginUpdate() {
      utmBeginUpdate();
    }
    public void EndUpdate() {
      utmEndUpdate();
    }
    #endregion

    #region interface ICustomTab

    /// <summary>
    /// Follows the same pattern as AddToolbar. An existing tab under the prefixed key is returned;
    /// otherwise a new tab is appended in each manager and wrapped.
    /// </summary>
    public SymeLor.GeoMarketing.Api.ICustomRibbonTab AddTab(string key) {
      string ck = CreateCustomKey(key);
      if (utmTabExists(ck)) {
        return GetTab(key);
      }
      else {
        utmAddTab(ck);
        CustomRibbonTab ctb = new CustomRibbonTab(this, key);
        _Tabs.Add(ctb);
        return ctb;
      }
    }
    /// <summary>
    /// Lets this menu contribute groups to a tab the host already has. The plain key must be one of
    /// GuiMenu.GetRibbonTabKeys(), otherwise ArgumentException is thrown. The tab is created under
    /// the prefixed key and tagged "Merge" in the private manager.
    /// </summary>
    public SymeLor.GeoMarketing.Api.ICustomRibbonTab AddExistingTab(string key) {
      string[] keys = GuiMenu.GetRibbonTabKeys();
      if (Array.IndexOf(keys, key) < 0) {
        throw new ArgumentException("Key does not exist");
      }
      string ck = CreateCustomKey(key);
      // The Merge flag is set on an already existing wrapper too. Calling AddTab and then
      // AddExistingTab with the same key therefore ends with the wrapper in merge mode.
      if (utmTabExists(ck)) {
        ICustomRibbonTab crt = GetTab(key);
        ((CustomRibbonTab)crt).Merge = true;
        return crt;
      }
      else {
        utmAddExistingTab(ck);
        CustomRibbonTab ctb = new CustomRibbonTab(this, key);
        ctb.Merge = true;
        _Tabs.Add(ctb);
        return ctb;
      }
    }
    /// <summary>
    /// Drains the tab's groups through the wrapper before removing the tab from every manager and
    /// from the wrapper list. An unknown key does nothing.
    /// </summary>
    public void RemoveTab(string key) {
      CustomRibbonTab ct = (CustomRibbonTab)GetTab(key);
      if (ct == null) {
        return;
      }
      while (ct.GroupCount > 0)
        ct.RemoveGroup(0);

      if (ct.GroupCount <= 0) {
        string ck = CreateCustomKey(key);
        if (utmTabExists(ck)) {
          utmRemoveTab(ck);
        }
        for (int i = 0; i < _Tabs.Count; i++) {
          if (_Tabs[i].Key == key) {
            _Tabs.RemoveAt(i);
            break;
          }
        }
      }
    }

    public SymeLor.GeoMarketing.Api.ICustomRibbonTab GetTab(int index) {
      if (index < 0 || index >= _Tabs.Count) {
        return null;
      }
      return _Tabs[index];
    }
    public SymeLor.GeoMarketing.Api.ICustomRibbonTab GetTab(string key) {
      for (int i = 0; i < _Tabs.Count; i++) {
        if (_Tabs[i].Key == key) {
          return _Tabs[i];
        }
      }
      return null;
    }
    public int TabCount {
      get { return _Tabs.Count; }
    }
    #endregion

    #region internal interface
    /// <summary>
    /// The menu starts detached and unreplaced. Both mirror managers are null, so the utm setters
    /// touch only the private manager until AttachTo, ExtractFrom or Replace runs.
    /// </summary>
    internal CustomMenu(GuiMenu gm, Guid guid, UltraToolbarsManager utbm) {
      _GuiMenu = gm;
      _ultraToolbarsManager = utbm;
      _Guid = guid;
      _ultraToolbarsManager.ImageTransparentColor = System.Drawing.Color.Teal;
      _AttachedManager = null;
      _OriginalManager = null;
    }

    internal Guid Guid {
      get { return _Guid; }
    }

    /// <summary>
    /// For key "Export" the result is the menu's Guid in its default hyphenated form followed by
    /// "|Export". CreateOriginalKey and IsCustomKey reverse and recognize this form.
    /// </summary>
    internal string CreateCustomKey(string key) {
      //uses '|' as inserted delimiter between the guid and the orignal key
      return _Guid.ToString() + "|" + key;
    }

    /// <summary>
    /// Returns the part after '|' only when the key splits into exactly two parts and the first
    /// part equals this menu's Guid. Keys of other menus give null. A plain key that itself
    /// contains '|', as in "&lt;guid&gt;|A|B", splits into three parts and also gives null.
    /// </summary>
    internal string CreateOriginalKey(string CustomKey) {
      string[] keys = CustomKey.Split('|');
      if (keys.Length == 2) {
        if (Object.Equals(_Guid, new Guid(keys[0]))) {
          return keys[1];
        }
        else {
          //not one of mine
          return null;
        }
      }
      else {
        //not one of mine
        return null;
      }
    }

    /// <summary>
    /// Applies the same test as CreateOriginalKey without extracting the key. The Guid is parsed
    /// only when the split gives exactly two parts, because &amp;&amp; stops at the length check.
    /// </summary>
    internal bool IsCustomKey(string key) {
      string[] keys = key.Split('|');
      if (keys.Length == 2 && Object.Equals(_Guid, new Guid(keys[0]))) {
        return true;
      }
      else {
        return false;
      }
    }

    /// <summary>
    /// If the private manager lacks the prefixed key, this creates the tool in every manager and
    /// wraps it. Otherwise it reuses the wrapper and counts one more reference for RemoveTool to
    /// consume.
    /// </summary>
    internal CustomTool AddTool(SymeLor.GeoMarketing.Api.CustomToolType tooltype, string key, SymeLor.GeoMarketing.Api.MenuToolState ts) {
      CustomTool ct = null;
      string ck = CreateCustomKey(key);
      if (utmToolExists(ck) == false) {
        utmAddTool(ck, tooltype, ts);
        ct = new CustomTool(this, tooltype, key);
        _Tools.Add(ct);
      }
      else {
        ct = (CustomTool)GetTool(key);
        ct.References++;
      }
      return ct;
    }

    /// <summary>
    /// Copies the private layout into a host in a fixed order. Tools come first, because toolbars,
    /// popups and ribbon groups add tools by key and need them in the host's Tools collection.
    /// Popup contents, toolbars and ribbon entries follow. Entries whose keys the host already has
    /// are not created again. At the end the host becomes the attached manager.
    /// </summary>
    internal void AttachTo(UltraToolbarsManager destManager) {
      ToolBase tbAdd = null;
      string key = null;
      // First pass: creates a fresh host-side instance for each tool the host lacks and copies its
      // shared properties.
      for (int index = 0; index < _ultraToolbarsManager.Tools.Count; index++) {
        key = _ultraToolbarsManager.Tools[index].Key;
        if (destManager.Tools.Exists(key) == false) {
          ToolBase tbOriginal = _ultraToolbarsManager.Tools[index];
          // Types are compared exactly, so only these four tool classes are copied. A tool of any
          // other class is skipped by the continue below and will be missing from the host in the
          // later passes.
          if (tbOriginal.GetType() == typeof(ButtonTool)) {
            tbAdd = new Infragistics.Win.UltraWinToolbars.ButtonTool(key);
          }
          else if (tbOriginal.GetType() == typeof(StateButtonTool)) {
            tbAdd = new Infragistics.Win.UltraWinToolbars.StateButtonTool(key);
            ((StateButtonTool)tbAdd).MenuDisplayStyle = StateButtonMenuDisplayStyle.DisplayCheckmark;
          }
          else if (tbOriginal.GetType() == typeof(PopupMenuTool)) {
            tbAdd = new Infragistics.Win.UltraWinToolbars.PopupMenuTool(key);
            ((PopupMenuTool)tbAdd).DropDownArrowStyle = ((PopupMenuTool)tbOriginal).DropDownArrowStyle;
          }
          else if (tbOriginal.GetType() == typeof(ComboBoxTool)) {
            tbAdd = new Infragistics.Win.UltraWinToolbars.ComboBoxTool(key);
            tbAdd.SharedProps.Width = tbOriginal.SharedProps.Width;
          }
          else {
            continue;
          }
          tbAdd.Tag = tbOriginal.Tag;
          tbAdd.SharedProps.Caption = tbOriginal.SharedProps.Caption;
          tbAdd.SharedProps.CustomizerCaption = tbOriginal.SharedProps.CustomizerCaption;
          tbAdd.SharedProps.AppearancesSmall.Appearance.Image = tbOriginal.SharedProps.AppearancesSmall.Appearance.Image;
          tbAdd.SharedProps.AppearancesLarge.Appearance.Image = tbOriginal.SharedProps.AppearancesLarge.Appearance.Image;
          tbAdd.SharedProps.Visible = tbOriginal.SharedProps.Visible;
          tbAdd.SharedProps.Shortcut = tbOriginal.SharedProps.Shortcut;
          tbAdd.SharedProps.ToolTipText = tbOriginal.SharedProps.ToolTipText;
          tbAdd.SharedProps.ToolTipTitle = tbOriginal.SharedProps.ToolTipTitle;
          tbAdd.SharedProps.Category = tbOriginal.SharedProps.Category;
          // Customizer visibility follows the SaveWithDefaultMenu setting at attach time, not the
          // source tool's value.
          tbAdd.SharedProps.ShowInCustomizer = _SaveWithDefaultMenu;
          tbAdd.SharedProps.DisplayStyle = tbOriginal.SharedProps.DisplayStyle;
          destManager.Tools.Add(tbAdd);
        }
      }
      // Second pass: refills each host popup with the same child keys. It runs after the first
      // pass so every child key is already a host tool. A popup the host had before attaching gets
      // the children appended after its existing ones.
      for (int index = 0; index < _ultraToolbarsManager.Tools.Count; index++) {
        if (_ultraToolbarsManager.Tools[index].GetType() == typeof(PopupMenuTool)) {
          PopupMenuTool pmOriginal = (PopupMenuTool)_ultraToolbarsManager.Tools[index];
          PopupMenuTool pmDest = (PopupMenuTool)destManager.Tools[pmOriginal.Key];
          for (int i = 0; i < pmOriginal.Tools.Count; i++) {
            ToolBase tbadd = pmOriginal.Tools[i];
            ToolBase tbDest = pmDest.Tools.AddTool(tbadd.Key);
            // Separator and ribbon size are settings of each placement, so they are copied only
            // when both sides expose instance properties.
            if (tbadd.InstanceProps != null && tbDest.InstanceProps != null) {
              tbDest.InstanceProps.IsFirstInGroup = tbadd.InstanceProps.IsFirstInGroup;
              tbDest.InstanceProps.PreferredSizeOnRibbon = tbadd.InstanceProps.PreferredSizeOnRibbon;
            }
          }
        }
      }


      // Third pass: an ordinary toolbar is copied only if the host lacks its key. A main menu bar
      // instead has its tools inserted into the host's HiddenAddinMain popup at the positions
      // stored in its Tag, which utmToolbarIsMainMenu sets to an int[].
      for (int index = 0; index < _ultraToolbarsManager.Toolbars.Count; index++) {
        UltraToolbar ub = _ultraToolbarsManager.Toolbars[index];
        string key2 = ub.Key;
        if (ub.IsMainMenuBar == false) {
          if (destManager.Toolbars.Exists(key2) == false) {
            UltraToolbar ubd = destManager.Toolbars.AddToolbar(key2);
            ubd.Text = ub.Text;
            for (int i = 0; i < ub.Tools.Count; i++) {
              string k = ub.Tools[i].Key;
              ToolBase tbadd = (ToolBase)ub.Tools[i];
              ToolBase tbDest = ubd.Tools.AddTool(k);
              if (tbadd.InstanceProps != null && tbDest.InstanceProps != null) {
                tbDest.InstanceProps.IsFirstInGroup = tbadd.InstanceProps.IsFirstInGroup;
                tbDest.InstanceProps.PreferredSizeOnRibbon = tbadd.InstanceProps.PreferredSizeOnRibbon;
              }
            }
          }
        }
        else {
          //handle tool positioning in ribbon - add tools to HiddenAddinMain the right order.
          utmMergeToolbarToMainMenu(ub, destManager, (int[])ub.Tag);
        }
      }

      // Fourth pass: each main menu bar is also turned into ribbon tabs, one per top-level popup.
      // Without any main menu bar, a menu with no ribbon tabs puts all its tools into an Addins
      // group, while a menu with tabs is merged tab by tab.
      bool hasMenu = false;
      for (int index = 0; index < _ultraToolbarsManager.Toolbars.Count; index++) {
        UltraToolbar ub = _ultraToolbarsManager.Toolbars[index];
        string key2 = ub.Key;
        if (ub.IsMainMenuBar) {
          hasMenu = true;
          utmMergeToolbarToRibbonTab(ub, destManager);
        }
      }
      if (hasMenu == false && UsesRibbons == false) {
        //Merge tools into HiddenAddin
        utmMergeToolsToAddinGroup(destManager);
      }
      else if (hasMenu == false) {
        utmMergeRibbonTabs(destManager);
      }
      // From here on the utm setters repeat each change on the host, and Detach knows which
      // manager to clean.
      _AttachedManager = destManager;
    }

    /// <summary>
    /// Merges the private ribbon tabs into the host. A tab tagged "Merge" maps to the host tab with
    /// the plain key, and a key the host already has reuses that tab. Any other tab is created at
    /// the index in its int Tag when that is below the host's tab count, else appended. Example:
    /// Tag 2 with five host tabs inserts at 2; Tag 9 appends.
    /// </summary>
    private void utmMergeRibbonTabs(UltraToolbarsManager destManager) {
      foreach (RibbonTab srctab in _ultraToolbarsManager.Ribbon.Tabs) {
        RibbonTab dsttab = null;
        if (srctab.Tag is string && (string)srctab.Tag == "Merge") {
          string key = srctab.Key;
          key = CreateOriginalKey(key);
          dsttab = destManager.Ribbon.Tabs[key];
          }
        else if(destManager.Ribbon.Tabs.Exists(srctab.Key)) {
          dsttab = destManager.Ribbon.Tabs[srctab.Key];
        }
        else {
          int index = -1;
          if (srctab.Tag != null && srctab.Tag is int) {
            index = (int)srctab.Tag;
          }
          if (index >= 0 && index < destManager.Ribbon.Tabs.Count) {
            dsttab = destManager.Ribbon.Tabs.Insert(index, srctab.Key);
          }
          else {
            dsttab = destManager.Ribbon.Tabs.Add(srctab.Key);
          }
          dsttab.Caption = srctab.Caption;
        }

        // Groups are matched by full key first, then by the part after '|', so a group sharing its
        // plain name with a host group reuses that group. Otherwise a new group is inserted at its
        // int Tag, set by utmInsertRibbonGroup, or appended, with layout and caption copied.
        foreach (RibbonGroup srcgrp in srctab.Groups) {
          RibbonGroup dstgrp = null;
          if(dsttab.Groups.Exists(srcgrp.Key)) {
            dstgrp = dsttab.Groups[srcgrp.Key];
          } else {
            // "<guid>|Print" looks up "Print". Keys reaching this point are expected to contain
            // '|', since the index [1] needs a second part.
            string lookup = srcgrp.Key.Split(new char[] { '|' })[1];
            if (dsttab.Groups.Exists(lookup)) {
              dstgrp = dsttab.Groups[lookup];
            } else if (srcgrp.Tag != null && srcgrp.Tag is int) {
              dstgrp = dsttab.Groups.Insert((int)srcgrp.Tag, srcgrp.Key);
              dstgrp.LayoutAlignment = srcgrp.LayoutAlignment;
              dstgrp.LayoutDirection = srcgrp.LayoutDirection;
              dstgrp.Caption = srcgrp.Caption;
            } else {
              dstgrp = dsttab.Groups.Add(srcgrp.Key);
              dstgrp.LayoutAlignment = srcgrp.LayoutAlignment;
              dstgrp.LayoutDirection = srcgrp.LayoutDirection;
              dstgrp.Caption = srcgrp.Caption;
            }
          }
          // Tools already in the destination group are left untouched, so the same tool key is not
          // added twice to one group.
          foreach (ToolBase tb in srcgrp.Tools) {
            ToolBase tbDest = null;
            if (dstgrp.Tools.Exists(tb.Key) == false) {
              tbDest = dstgrp.Tools.AddTool(tb.Key);
              tbDest.InstanceProps.PreferredSizeOnRibbon = tb.InstanceProps.PreferredSizeOnRibbon;
              tbDest.InstanceProps.IsFirstInGroup = tb.InstanceProps.IsFirstInGroup;
            }
          }
        }
      }
    }

    /// <summary>
    /// Undoes AttachTo on the attached host. Plain toolbars are removed and main menu bars are
    /// taken out of HiddenAddinMain, then the ribbon entries are handled. The tools go last because
    /// the toolbars and groups referenced them. Calling this when not attached does nothing.
    /// </summary>
    internal void Detach() {
      if (_AttachedManager == null) {
        return;
      }
      //remove all toolbars
      string key;
      for (int i = 0; i < _ultraToolbarsManager.Toolbars.Count; i++) {
        key = _ultraToolbarsManager.Toolbars[i].Key;
        if (_ultraToolbarsManager.Toolbars[i].IsMainMenuBar == false) {
          UltraToolbar ub = _AttachedManager.Toolbars[key];
          _AttachedManager.Toolbars.Remove(ub);
        }
        else {
          utmUnMergeToolbarFromMainMenu(_ultraToolbarsManager.Toolbars[i], _AttachedManager);
        }
      }
      // Every tab of this menu is removed from the attached manager; a tab tagged "Merge" that maps
      // to an existing tab only has this menu's groups removed from that tab.
      for (int i = 0; i < _ultraToolbarsManager.Ribbon.Tabs.Count; i++) {
        RibbonTab srcTab = _ultraToolbarsManager.Ribbon.Tabs[i];
        key = srcTab.Key;
        if (srcTab.Tag is string && (string)srcTab.Tag == "Merge" && _AttachedManager.Ribbon.Tabs.Exists(key) == false) {
          RibbonTab mt = _AttachedManager.Ribbon.Tabs[CreateOriginalKey(key)];
          foreach (RibbonGroup sg in srcTab.Groups) {
            if (mt.Groups.Exists(sg.Key)) {
              mt.Groups.Remove(mt.Groups[sg.Key]);
            }
          }
          continue;
        }
        RibbonTab rt = _AttachedManager.Ribbon.Tabs[key];
        _AttachedManager.Ribbon.Tabs.Remove(rt);
      }
      // Tools are removed by the private manager's keys, so every tool this menu owns is expected
      // to be present in the host.
      for (int i = 0; i < _ultraToolbarsManager.Tools.Count; i++) {
        key = _ultraToolbarsManager.Tools[i].Key;
        ToolBase tb = _AttachedManager.Tools[key];
        _AttachedManager.Tools.Remove(tb);
      }
      // Clearing the field stops the utm setters from mirroring into the former host.
      _AttachedManager = null;
    }

    /// <summary>
    /// Rebuilds this menu's wrappers from a host that already contains its guid-prefixed entries,
    /// then adopts that host as the attached manager. The field is cleared first so the AddToolbar
    /// and AddTool calls below do not write into the host, which already has those entries.
    /// </summary>
    internal void ExtractFrom(UltraToolbarsManager SourceManager, string MainToolbarKey) {
      _AttachedManager = null;

      //Get HiddenAddin popupMenu with overwritten handlers
      PopupMenuTool pm = (PopupMenuTool)SourceManager.Tools["HiddenAddinMain"];
      Collection<ToolBase> tbs = new Collection<ToolBase>();
      Collection<int> positions = new Collection<int>();

      //dynamically added tools to HiddenAddin
      for (int index = 0; index < pm.Tools.Count; index++) {
        // Host items count toward the index too, so positions record where each custom tool sits
        // among them. Example: items [Open, <guid>|Export, Save, <guid>|Mail] give positions [1,
        // 3].
        if (IsCustomKey(pm.Tools[index].Key)) {
          tbs.Add(pm.Tools[index]);
          positions.Add(index);
        }
      }
      //if dynamic tools found, create a toolbar with that name and add the tools
      if (tbs.Count > 0 && MainToolbarKey != null) {
        ICustomToolbar cb = AddToolbar(MainToolbarKey);
        for (int i = 0; i < tbs.Count; i++) {
          ExtractTool(tbs[i], cb);
        }
        // The positions are copied into an array because AddToMainMenu takes int[].
        int[] pos = new int[positions.Count];
        positions.CopyTo(pos, 0);
        cb.AddToMainMenu(pos);
      }

      //Toolbars
      for (int index = 0; index < SourceManager.Toolbars.Count; index++) {
        // Toolbars carrying this menu's prefix are recreated under their plain key and refilled.
        // ExtractTool skips any host tool placed on them.
        if (IsCustomKey(SourceManager.Toolbars[index].Key)) {
          string key = CreateOriginalKey(SourceManager.Toolbars[index].Key);
          ICustomToolbar ct = AddToolbar(key);
          for (int i = 0; i < SourceManager.Toolbars[index].Tools.Count; i++) {
            ExtractTool(SourceManager.Toolbars[index].Tools[i], ct);
          }
        }
      }
      // From here on the utm setters repeat each change on the host, which the rebuilt wrappers
      // now describe.
      _AttachedManager = SourceManager;
    }

    /// <summary>
    /// Ribbon counterpart of the other overload. Prefixed tabs are rebuilt as this menu's own tabs,
    /// and host tabs containing at least one prefixed group are rebuilt as merge tabs. Only
    /// prefixed groups and tools are extracted.
    /// </summary>
    internal void ExtractFrom(UltraToolbarsManager SourceManager) {
      _AttachedManager = null;
      Collection<RibbonTab> rts = new Collection<RibbonTab>();
      Collection<int> positions = new Collection<int>();
      //Toolbars and Ribbon Tabs

      for (int index = 0; index < SourceManager.Ribbon.Tabs.Count; index++) {
        if (IsCustomKey(SourceManager.Ribbon.Tabs[index].Key)) {
          rts.Add(SourceManager.Ribbon.Tabs[index]);
          positions.Add(index);
        }
        else if(HasCustomGroups(SourceManager.Ribbon.Tabs[index])) {
          RibbonTab rt = SourceManager.Ribbon.Tabs[index];
          // Marks the host's own tab so the loop below routes it to AddExistingTab. The Tag stays
          // on the host tab afterwards.
          rt.Tag = "Merge";
          rts.Add(rt);
          positions.Add(index);
        }
      }

      //if dynamic ribbon tabs found, create a ribbon tab with space for original key and add the groups
      if (rts.Count > 0) {
        foreach (RibbonTab rt in rts) {
          ICustomRibbonTab ct;
          // A merge tab's key is the host's plain key, which AddExistingTab requires to be one of
          // GuiMenu.GetRibbonTabKeys().
          if (rt.Tag is string && (string)rt.Tag == "Merge") {
            ct = AddExistingTab(rt.Key);
          }
          else {
            // Own tabs get their plain key back and keep the host caption.
            ct = AddTab(CreateOriginalKey(rt.Key));
            ct.Text = rt.Caption;
          }
          ExtractRibbon(ct, rt);
        }
      }
      _AttachedManager = SourceManager;
    }

    /// <summary>
    /// Returns true as soon as one group key carries this menu's prefix. A tab with no groups gives
    /// false.
    /// </summary>
    private bool HasCustomGroups(RibbonTab ribbonTab) {
      foreach (RibbonGroup rgs in ribbonTab.Groups) {
        if (IsCustomKey(rgs.Key)) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Maps each prefixed group onto the wrapper API. Center and Far keep their meaning and any
    /// other alignment becomes Near. LeftToRight becomes IsInHorizontalLayout = true, and any other
    /// direction gives false.
    /// </summary>
    private void ExtractRibbon(ICustomRibbonTab customTab, RibbonTab rt) {
      foreach (RibbonGroup rg in rt.Groups) {
        if (IsCustomKey(rg.Key)) {
          ICustomRibbonTabGroup customGroup = customTab.AddGroup(CreateOriginalKey(rg.Key));
          customGroup.Text = rg.Caption;
          switch (rg.LayoutAlignment) {
            case RibbonGroupLayoutAlignment.Center:
              customGroup.GroupAlignment = StringAlignment.Center;
              break;
            case RibbonGroupLayoutAlignment.Far:
              customGroup.GroupAlignment = StringAlignment.Far;
              break;
            default:  //Left & Unset
              customGroup.GroupAlignment = StringAlignment.Near;
              break;
          }
          if (rg.LayoutDirection == RibbonGroupToolLayoutDirection.LeftToRight) {
            customGroup.IsInHorizontalLayout = true;
          }
          else {
            customGroup.IsInHorizontalLayout = false;
          }
          ExtractGroup(customGroup, rg);
        }
      }
    }

    /// <summary>
    /// Extracts the group's tools in their current order, so the wrapper receives them in the same
    /// sequence.
    /// </summary>
    private void ExtractGroup(ICustomRibbonTabGroup customRg, RibbonGroup rg) {
      for (int index = 0; index < rg.Tools.Count; index++) {
        ExtractTool(rg.Tools[index], customRg);
      }
    }

    /// <summary>
    /// Converts one host tool into a wrapper tool inside ToolContainer, which may be a toolbar, a
    /// popup wrapper or a ribbon group. Host tools without this menu's prefix are ignored. Popup
    /// tools recurse, so nested popups are rebuilt to any depth.
    /// </summary>
    private void ExtractTool(ToolBase tb, object ToolContainer) {
      if (IsCustomKey(tb.Key) == false) {
        return;
      }
      string key = CreateOriginalKey(tb.Key);
      // The type tests run in this order and the first match wins. A tool of none of these classes
      // is dropped.
      CustomToolType type = CustomToolType.ButtonTool;
      if (tb is StateButtonTool) {
        type = CustomToolType.StateButtonTool;
      }
      else if (tb is PopupMenuTool) {
        type = CustomToolType.PopupTool;
      }
      else if (tb is ButtonTool) {
        type = CustomToolType.ButtonTool;
      }
      else if (tb is ComboBoxTool) {
        type = CustomToolType.ComboBoxTool;
      }
      else {
        //toolBase is unknown to Menu-API, not working
        return;
      }
      // The state stored by utmAddTool in a ToolTag is carried over. A tool without one is treated
      // as All.
      MenuToolState ts = MenuToolState.All;
      if (tb.Tag != null && tb.Tag is ToolTag) {
        ToolTag ttag = (ToolTag)tb.Tag;
        ts = (MenuToolState)ttag.ToolState;
      }
      ICustomTool ct = null;
      // When ToolContainer is none of the three interfaces, ct stays null and a popup's children
      // are not extracted.
      if (ToolContainer is ICustomToolbar) {
        ct = ((ICustomToolbar)ToolContainer).AddTool(key, type, ts);
      }
      else if (ToolContainer is ICustomTool) {
        ct = ((ICustomTool)ToolContainer).AddTool(key, type, ts);
      }
      else if (ToolContainer is ICustomRibbonTabGroup) {
        ct = ((ICustomRibbonTabGroup)ToolContainer).AddTool(key, type, ts);
      }
      if (tb is PopupMenuTool && ct != null) {
        PopupMenuTool ptb = (PopupMenuTool)tb;
        for (int index = 0; index < ptb.Tools.Count; index++) {
          ExtractTool(ptb.Tools[index], ct);
        }
      }
    }

    /// <summary>
    /// Swaps this menu's layout into the host. The host's current layout goes to the snapshot, a
    /// binary copy of the private manager is loaded in its place, and every tool is shown in the
    /// customizer. Until Restore, SaveAsBinary and the utm setters also target this host.
    /// </summary>
    internal void Replace(UltraToolbarsManager OriginalManager) {
      _OriginalToolbarData = new MemoryStream();
      // Called before the snapshot is taken. Restore calls AddControlsToPopupControlContainers
      // after reloading it, so the two calls must stay paired.
      _GuiMenu.GuiManager.Toolbar.RemoveControlsFromPopupControlContainers();
      OriginalManager.SaveAsBinary(_OriginalToolbarData, true);
      MemoryStream ms = new MemoryStream();
      // The copy goes through a temporary stream that is rewound before loading, because writing
      // leaves the stream position at the end.
      _ultraToolbarsManager.SaveAsBinary(ms, true);
      ms.Seek(0, SeekOrigin.Begin);
      OriginalManager.LoadFromBinary(ms);
      ms.Close();
      for (int index = 0; index < OriginalManager.Tools.Count; index++) {
        OriginalManager.Tools[index].SharedProps.ShowInCustomizer = true;
      }
      _OriginalManager = OriginalManager;
    }

    /// <summary>
    /// Reloads the saved host layout and clears the replacement state. Without a prior Replace the
    /// snapshot is null and nothing happens.
    /// </summary>
    internal void Restore() {
      if (_OriginalToolbarData != null) {
        _OriginalToolbarData.Seek(0, SeekOrigin.Begin);
        _OriginalManager.LoadFromBinary(_OriginalToolbarData);
        _OriginalToolbarData.Close();
        _OriginalToolbarData = null;
        _OriginalManager = null;
        _GuiMenu.GuiManager.Toolbar.AddControlsToPopupControlContainers();
      }
    }

    /// <summary>
    /// Loads a layout into the private manager only. The wrapper lists are not rebuilt by this
    /// call.
    /// </summary>
    internal void LoadFromBinary(MemoryStream ms) {
      _ultraToolbarsManager.LoadFromBinary(ms);
    }

    internal GuiMenu GuiMenu {
      get { return _GuiMenu; }
    }

    /// <summary>
    /// Keeps a state button's Checked value equal across managers. The value from the manager that
    /// raised the click is copied to each other manager that contains the key. Other tool types are
    /// ignored.
    /// </summary>
    internal void ToolClicked(UltraToolbarsManager mngr, string ToolKey) {
      if (mngr.Tools[ToolKey] is StateButtonTool) {
        if (mngr.Equals(_ultraToolbarsManager) == false && _ultraToolbarsManager.Tools.Exists(ToolKey)) {
          ((StateButtonTool)_ultraToolbarsManager.Tools[ToolKey]).Checked = ((StateButtonTool)mngr.Tools[ToolKey]).Checked;
        }
        if (_AttachedManager != null && mngr.Equals(_AttachedManager) == false && _AttachedManager.Tools.Exists(ToolKey)) {
          ((StateButtonTool)_AttachedManager.Tools[ToolKey]).Checked = ((StateButtonTool)mngr.Tools[ToolKey]).Checked;
        }
        if (_OriginalManager != null && mngr.Equals(_OriginalManager) == false && _OriginalManager.Tools.Exists(ToolKey)) {
          ((StateButtonTool)_OriginalManager.Tools[ToolKey]).Checked = ((StateButtonTool)mngr.Tools[ToolKey]).Checked;
        }

      }
    }


    /// <summary>
    /// Does the same synchronisation for combo boxes, copying SelectedIndex instead of Checked.
    /// </summary>
    internal void ToolValueChanged(UltraToolbarsManager mngr, string ToolKey) {
      if (mngr.Tools[ToolKey] is ComboBoxTool) {
        if (mngr.Equals(_ultraToolbarsManager) == false && _ultraToolbarsManager.Tools.Exists(ToolKey)) {
          ((ComboBoxTool)_ultraToolbarsManager.Tools[ToolKey]).SelectedIndex = ((ComboBoxTool)mngr.Tools[ToolKey]).SelectedIndex;
        }
        if (_AttachedManager != null && mngr.Equals(_AttachedManager) == false && _AttachedManager.Tools.Exists(ToolKey)) {
          ((ComboBoxTool)_AttachedManager.Tools[ToolKey]).SelectedIndex = ((ComboBoxTool)mngr.Tools[ToolKey]).SelectedIndex;
        }
        if (_OriginalManager != null && mngr.Equals(_OriginalManager) == false && _OriginalManager.Tools.Exists(ToolKey)) {
          ((ComboBoxTool)_OriginalManager.Tools[ToolKey]).SelectedIndex = ((ComboBoxTool)mngr.Tools[ToolKey]).SelectedIndex;
        }

      }
    }
    #endregion

    #region internal utility
    internal void utmBeginUpdate() {
      _ultraToolbarsManager.BeginUpdate();
      if (_AttachedManager != null) {
        _AttachedManager.BeginUpdate();
      }
      if (_OriginalManager != null) {
        _OriginalManager.BeginUpdate();
      }
    }

    /// <summary>
    /// Ends the batch only on the managers set at this moment, so the attachment must not change
    /// between the begin and end calls.
    /// </summary>
    internal void utmEndUpdate() {
      _ultraToolbarsManager.EndUpdate();
      if (_AttachedManager != null) {
        _AttachedManager.EndUpdate();
      }
      if (_OriginalManager != null) {
        _OriginalManager.EndUpdate();
      }
    }

    internal bool utmToolExists(string key) {
      return _ultraToolbarsManager.Tools.Exists(key);
    }
    internal bool utmToolbarExists(string key) {
      return _ultraToolbarsManager.Toolbars.Exists(key);
    }
    /// <summary>
    /// Adds an empty toolbar under the same key to each manager, so later tool insertions by key
    /// find it in all of them.
    /// </summary>
    internal void utmAddToolbar(string key) {
      _ultraToolbarsManager.Toolbars.AddToolbar(key);
      if (_AttachedManager != null) {
        _AttachedManager.Toolbars.AddToolbar(key);
      }
      if (_OriginalManager != null) {
        _OriginalManager.Toolbars.AddToolbar(key);
      }
    }
    /// <summary>
    /// Assumes the toolbar exists under this key in every non-null manager.
    /// </summary>
    internal void utmRemoveToolbar(string key) {
      UltraToolbar ub = _ultraToolbarsManager.Toolbars[key];
      _ultraToolbarsManager.Toolbars.Remove(ub);
      if (_AttachedManager != null) {
        ub = _AttachedManager.Toolbars[key];
        _AttachedManager.Toolbars.Remove(ub);
      }
      if (_OriginalManager != null) {
        ub = _OriginalManager.Toolbars[key];
        _OriginalManager.Toolbars.Remove(ub);
      }
    }
    /// <summary>
    /// Creates three separate instances of the requested type, one per manager. Each gets the same
    /// settings: checkmark display for state buttons, a standard arrow for popups, DropDown style
    /// for combo boxes, ImageAndText display, customizer visibility and a ToolTag. Each instance is
    /// added only where the key is missing, and the private manager's instance is returned.
    /// </summary>
    internal ToolBase utmAddTool(string key, SymeLor.GeoMarketing.Api.CustomToolType tooltype, SymeLor.GeoMarketing.Api.MenuToolState ts) {
      ToolBase tb = null;
      ToolBase tb2 = null;
      ToolBase tb3 = null;
      switch (tooltype) {
        case SymeLor.GeoMarketing.Api.CustomToolType.ButtonTool:
          tb = new Infragistics.Win.UltraWinToolbars.ButtonTool(key);
          tb2 = new Infragistics.Win.UltraWinToolbars.ButtonTool(key);
          tb3 = new Infragistics.Win.UltraWinToolbars.ButtonTool(key);
          break;
        case SymeLor.GeoMarketing.Api.CustomToolType.StateButtonTool:
          tb = new Infragistics.Win.UltraWinToolbars.StateButtonTool(key);
          tb2 = new Infragistics.Win.UltraWinToolbars.StateButtonTool(key);
          tb3 = new Infragistics.Win.UltraWinToolbars.StateButtonTool(key);
          ((Infragistics.Win.UltraWinToolbars.StateButtonTool)tb).MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
          ((Infragistics.Win.UltraWinToolbars.StateButtonTool)tb2).MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
          ((Infragistics.Win.UltraWinToolbars.StateButtonTool)tb3).MenuDisplayStyle = Infragistics.Win.UltraWinToolbars.StateButtonMenuDisplayStyle.DisplayCheckmark;
          break;
        case SymeLor.GeoMarketing.Api.CustomToolType.PopupTool:
          tb = new Infragistics.Win.UltraWinToolbars.PopupMenuTool(key);
          tb2 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool(key);
          tb3 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool(key);
          ((Infragistics.Win.UltraWinToolbars.PopupMenuTool)tb).DropDownArrowStyle = Infragistics.Win.UltraWinToolbars.DropDownArrowStyle.Standard;
          ((Infragistics.Win.UltraWinToolbars.PopupMenuTool)tb2).DropDownArrowStyle = Infragistics.Win.UltraWinToolbars.DropDownArrowStyle.Standard;
          ((Infragistics.Win.UltraWinToolbars.PopupMenuTool)tb3).DropDownArrowStyle = Infragistics.Win.UltraWinToolbars.DropDownArrowStyle.Standard;
          break;
        case SymeLor.GeoMarketing.Api.CustomToolType.ComboBoxTool:
          tb = new Infragistics.Win.UltraWinToolbars.ComboBoxTool(key);
          tb2 = new Infragistics.Win.UltraWinToolbars.ComboBoxTool(key);
          tb3 = new Infragistics.Win.UltraWinToolbars.ComboBoxTool(key);
          ((Infragistics.Win.UltraWinToolbars.ComboBoxTool)tb).DropDownStyle = Infragistics.Win.DropDownStyle.DropDown;
          ((Infragistics.Win.UltraWinToolbars.ComboBoxTool)tb2).DropDownStyle = Infragistics.Win.DropDownStyle.DropDown;
          ((Infragistics.Win.UltraWinToolbars.ComboBoxTool)tb3).DropDownStyle = Infragistics.Win.DropDownStyle.DropDown;
          break;
        // An unknown tool type returns null without touching any manager.
        default:
          //tooltype not found
          return null;
      }
      tb.SharedProps.ShowInCustomizer = _SaveWithDefaultMenu;
      tb2.SharedProps.ShowInCustomizer = _SaveWithDefaultMenu;
      tb3.SharedProps.ShowInCustomizer = _SaveWithDefaultMenu;

      tb.SharedProps.DisplayStyle = ToolDisplayStyle.ImageAndText;
      tb2.SharedProps.DisplayStyle = ToolDisplayStyle.ImageAndText;
      tb3.SharedProps.DisplayStyle = ToolDisplayStyle.ImageAndText;
      // The MenuToolState is stored as an int inside a ToolTag. utmToolProps_GetState and
      // ExtractTool cast it back.
      tb.Tag = new ToolTag((int)ts);
      tb2.Tag = new ToolTag((int)ts);
      tb3.Tag = new ToolTag((int)ts);
      if (_ultraToolbarsManager.Tools.Exists(tb.Key) == false) {
        _ultraToolbarsManager.Tools.Add(tb);
      }
      if (_AttachedManager != null && _AttachedManager.Tools.Exists(tb2.Key) == false) {
        _AttachedManager.Tools.Add(tb2);
      }
      if (_OriginalManager != null && _OriginalManager.Tools.Exists(tb3.Key) == false) {
        _OriginalManager.Tools.Add(tb3);
      }
      return tb;
    }
    internal void utmRemoveTool(string key) {
      ToolBase tb = _ultraToolbarsManager.Tools[key];
      _ultraToolbarsManager.Tools.Remove(tb);
      if (_AttachedManager != null) {
        tb = _AttachedManager.Tools[key];
        _AttachedManager.Tools.Remove(tb);
      }
      if (_OriginalManager != null) {
        tb = _OriginalManager.Tools[key];
        _OriginalManager.Tools.Remove(tb);
      }
    }
    /// <summary>
    /// Only the private manager is checked, and the toolbar must exist there.
    /// </summary>
    internal bool utmToolbarToolExists(string ToolbarKey, string ToolKey) {
      UltraToolbar ub = _ultraToolbarsManager.Toolbars[ToolbarKey];
      return ub.Tools.Exists(ToolKey);
    }


    internal Collection<ToolBase> utmAddToolToToolbar(string ToolbarKey, string ToolKey) {
      return utmInsertToolInToolbar(ToolbarKey, ToolKey, -1);
    }
    /// <summary>
    /// An index from 0 up to the tool count inclusive inserts there in every manager; any other
    /// value appends, such as the -1 from utmAddToolToToolbar. Example: with four tools, 4 inserts
    /// at the end and 5 appends. The range is checked on the private toolbar only. The result lists
    /// the new instances: private, attached, original.
    /// </summary>
    internal Collection<ToolBase> utmInsertToolInToolbar(string ToolbarKey, string ToolKey, int InsertIndex) {
      Collection<ToolBase> tbs = new Collection<ToolBase>();
      ToolsCollection tc = _ultraToolbarsManager.Toolbars[ToolbarKey].Tools;
      if (InsertIndex >= 0 && InsertIndex <= tc.Count) {
        ToolBase tb = _ultraToolbarsManager.Toolbars[ToolbarKey].Tools.InsertTool(InsertIndex, ToolKey);
        tbs.Add(tb);
        if (_AttachedManager != null) {
          ToolBase tb2 = _AttachedManager.Toolbars[ToolbarKey].Tools.InsertTool(InsertIndex, ToolKey);
          tbs.Add(tb2);
        }
        if (_OriginalManager != null) {
          ToolBase tb3 = _OriginalManager.Toolbars[ToolbarKey].Tools.InsertTool(InsertIndex, ToolKey);
          tbs.Add(tb3);
        }

      }
      else {
        ToolBase tb = _ultraToolbarsManager.Toolbars[ToolbarKey].Tools.AddTool(ToolKey);
        tbs.Add(tb);
        if (_AttachedManager != null) {
          ToolBase tb2 = _AttachedManager.Toolbars[ToolbarKey].Tools.AddTool(ToolKey);
          tbs.Add(tb2);
        }
        if (_OriginalManager != null) {
          ToolBase tb3 = _OriginalManager.Toolbars[ToolbarKey].Tools.AddTool(ToolKey);
          tbs.Add(tb3);
        }
      }
      return tbs;
    }
    /// <summary>
    /// Removes by position in each manager. This relies on the toolbars holding their tools in the
    /// same order, which the mirrored inserts keep.
    /// </summary>
    internal void utmRemoveToolFromToolbar(string ToolbarKey, int ToolIndex) {
      UltraToolbar ub = _ultraToolbarsManager.Toolbars[ToolbarKey];
      ToolBase tb = ub.Tools[ToolIndex];
      ub.Tools.Remove(tb);
      if (_AttachedManager != null) {
        ub = _AttachedManager.Toolbars[ToolbarKey];
        tb = ub.Tools[ToolIndex];
        ub.Tools.Remove(tb);
      }
      if (_OriginalManager != null) {
        ub = _OriginalManager.Toolbars[ToolbarKey];
        tb = ub.Tools[ToolIndex];
        ub.Tools.Remove(tb);
      }
    }

    /// <summary>
    /// Appends the key to the popup in each manager and returns the instances in the same order as
    /// utmInsertToolInToolbar.
    /// </summary>
    internal Collection<ToolBase> utmAddToolToPopupTool(string PopupToolKey, string ToolKey) {
      Collection<ToolBase> tbs = new Collection<ToolBase>();
      PopupMenuTool pm = (PopupMenuTool)_ultraToolbarsManager.Tools[PopupToolKey];
      ToolBase tb = pm.Tools.AddTool(ToolKey);
      tbs.Add(tb);
      if (_AttachedManager != null) {
        pm = (PopupMenuTool)_AttachedManager.Tools[PopupToolKey];
        ToolBase tb2 = pm.Tools.AddTool(ToolKey);
        tbs.Add(tb2);
      }
      if (_OriginalManager != null) {
        pm = (PopupMenuTool)_OriginalManager.Tools[PopupToolKey];
        ToolBase tb3 = pm.Tools.AddTool(ToolKey);
        tbs.Add(tb3);
      }
      return tbs;
    }
    /// <summary>
    /// The position is passed unchanged to each manager, so it must be valid for every copy of the
    /// popup.
    /// </summary>
    internal Collection<ToolBase> utmInsertToolToPopupTool(string PopupToolKey, string ToolKey, int position) {
      Collection<ToolBase> tbs = new Collection<ToolBase>();
      PopupMenuTool pm = (PopupMenuTool)_ultraToolbarsManager.Tools[PopupToolKey];
      ToolBase tb = pm.Tools.InsertTool(position, ToolKey);
      tbs.Add(tb);
      if (_AttachedManager != null) {
        pm = (PopupMenuTool)_AttachedManager.Tools[PopupToolKey];
        ToolBase tb2 = pm.Tools.InsertTool(position, ToolKey);
        tbs.Add(tb2);
      }
      if (_OriginalManager != null) {
        pm = (PopupMenuTool)_OriginalManager.Tools[PopupToolKey];
        ToolBase tb3 = pm.Tools.InsertTool(position, ToolKey);
        tbs.Add(tb3);
      }
      return tbs;
    }

    /// <summary>
    /// Removes by index, like utmRemoveToolFromToolbar, so the popups must hold the same order in
    /// every manager.
    /// </summary>
    internal void utmRemoveToolFromPopupTool(string PopupToolKey, int ToolIndex) {
      PopupMenuTool pm = (PopupMenuTool)_ultraToolbarsManager.Tools[PopupToolKey];
      pm.Tools.RemoveAt(ToolIndex);
      if (_AttachedManager != null) {
        pm = (PopupMenuTool)_AttachedManager.Tools[PopupToolKey];
        pm.Tools.RemoveAt(ToolIndex);
      }
      if (_OriginalManager != null) {
        pm = (PopupMenuTool)_OriginalManager.Tools[PopupToolKey];
        pm.Tools.RemoveAt(ToolIndex);
      }
    }
    /// <summary>
    /// Acts only on the private manager. It does something only when the Addins tab has the
    /// AddinLegacy group and the tool exists; otherwise it returns without change.
    /// </summary>
    internal void utmAddToolToAddInToolbar(string key) {
      if (_ultraToolbarsManager.Ribbon.Tabs.Exists("Addins") && _ultraToolbarsManager.Ribbon.Tabs["Addins"].Groups.Exists(RibbonGroupKeys.AddinLegacy)) {
        if (_ultraToolbarsManager.Tools.Exists(key) == false) {
          return;
        }
        _ultraToolbarsManager.Ribbon.Tabs["Addins"].Groups[RibbonGroupKeys.AddinLegacy].Tools.AddTool(key);
      }
    }

    /// <summary>
    /// Counterpart of utmAddToolToAddInToolbar, limited to the private manager. A tool that is not
    /// in the group is left alone.
    /// </summary>
    internal void utmRemoveToolFromAddInToolbar(string key) {
      if (_ultraToolbarsManager.Ribbon.Tabs.Exists("Addins") && _ultraToolbarsManager.Ribbon.Tabs["Addins"].Groups.Exists(RibbonGroupKeys.AddinLegacy)) {
        if (_ultraToolbarsManager.Tools.Exists(key) == false) {
          return;
        }
        if (_ultraToolbarsManager.Ribbon.Tabs["Addins"].Groups[RibbonGroupKeys.AddinLegacy].Tools.Exists(key)) {
          _ultraToolbarsManager.Ribbon.Tabs["Addins"].Groups[RibbonGroupKeys.AddinLegacy].Tools.Remove(_ultraToolbarsManager.Ribbon.Tabs["Addins"].Groups[RibbonGroupKeys.AddinLegacy].Tools[key]);
        }
      }
    }

    /// <summary>
    /// Turns a toolbar into the main menu or back, keeping ToolPositions in the Tag for AttachTo.
    /// Popups on the bar become text-only without an arrow as main menu, or default style with a
    /// segmented arrow otherwise. The bar's tools are then inserted into or removed from
    /// HiddenAddinMain in whichever mirrors are set.
    /// </summary>
    internal void utmToolbarIsMainMenu(string ToolbarKey, bool isMainMenu, int[] ToolPositions) {
      UltraToolbar ub = _ultraToolbarsManager.Toolbars[ToolbarKey];
      ub.IsMainMenuBar = isMainMenu;
      ub.Tag = ToolPositions;
      for (int i = 0; i < ub.Tools.Count; i++) {
        if (ub.Tools[i] is PopupMenuTool) {
          if (isMainMenu) {
            ub.Tools[i].InstanceProps.DisplayStyle = ToolDisplayStyle.TextOnlyAlways;
            ((PopupMenuTool)ub.Tools[i]).DropDownArrowStyle = DropDownArrowStyle.None;
          }
          else {
            ub.Tools[i].InstanceProps.DisplayStyle = ToolDisplayStyle.Default;
            ((PopupMenuTool)ub.Tools[i]).DropDownArrowStyle = DropDownArrowStyle.Segmented;
          }
        }
      }
      if (_AttachedManager != null) {
        if (isMainMenu) {
          utmMergeToolbarToMainMenu(ub, _AttachedManager, ToolPositions);
        }
        else {
          utmUnMergeToolbarFromMainMenu(ub, _AttachedManager);
        }
      }
      if (_OriginalManager != null) {
        if (isMainMenu) {
          utmMergeToolbarToMainMenu(ub, _OriginalManager, ToolPositions);
        }
        else {
          utmUnMergeToolbarFromMainMenu(ub, _OriginalManager);
        }
      }
    }

    /// <summary>
    /// Inserts each toolbar tool into the destination's HiddenAddinMain popup. Position i is
    /// clamped to 0 through the current item count, and tools beyond the array are appended.
    /// Example: positions [2, 7] on a popup with four items insert the first tool at 2, then the
    /// second at min(5, 7) = 5, the end.
    /// </summary>
    internal void utmMergeToolbarToMainMenu(UltraToolbar tb, UltraToolbarsManager DestManager, int[] ToolPositions) {
      ToolBase tbadd = null;
      PopupMenuTool pm = (PopupMenuTool)DestManager.Tools["HiddenAddinMain"];
      //add tbs direct
      for (int i = 0; i < tb.Tools.Count; i++) {
        int index = -1;
        if (i < ToolPositions.Length) {
          index = Math.Max(0, ToolPositions[i]);
          //the corresponding position of the tools are not the same for the original and the edited menu
          index = Math.Min(pm.Tools.Count, index);
        }
        else {
          //this tool is not in ToolPositions - add to end
          index = pm.Tools.Count;
        }
        pm.Tools.InsertTool(index, tb.Tools[i].Key);
        // The inserted tool is fetched back by key so that the popup's own instance receives the
        // main-menu styling.
        tbadd = pm.Tools[tb.Tools[i].Key];
        if (tbadd is PopupMenuTool) {
          tbadd.InstanceProps.DisplayStyle = ToolDisplayStyle.TextOnlyAlways;
          ((PopupMenuTool)tbadd).DropDownArrowStyle = DropDownArrowStyle.None;
        }
      }
    }

    /// <summary>
    /// Turns each top-level popup of a main menu bar into a ribbon tab keyed by the popup's key,
    /// reusing an existing tab. The first group's key is the toolbar key plus "0". Each item whose
    /// IsFirstInGroupResolved is true opens a group keyed by the popup key, ":" and a running
    /// number. A group that ends with a single tool shows that tool large.
    /// </summary>
    internal void utmMergeToolbarToRibbonTab(UltraToolbar tb, UltraToolbarsManager DestManager) {
      List<ToolBase> prevTools = new List<ToolBase>();
      for (int i = 0; i < tb.Tools.Count; i++) {
        RibbonTab rt = null;
        if (DestManager.Ribbon.Tabs.Exists(tb.Tools[i].Key)) {
          rt = DestManager.Ribbon.Tabs[tb.Tools[i].Key];
        }
        if (rt == null) {
          rt = DestManager.Ribbon.Tabs.Add(tb.Tools[i].Key);
        }
        // A resolved caption of "&View" becomes "VIEW".
        rt.Caption = tb.Tools[i].CaptionResolved.Replace("&", "").ToUpper();
        //do groups - multiple groups if there are /t separators (IsFirstInGroup == true), if not - 1 group
        int groupIndex = 0;
        //check for n:0 group
        RibbonGroup rg = null;
        if (rt.Groups.Exists(tb.Key + groupIndex)) {
          rg = rt.Groups[tb.Key + groupIndex];
        }
        if (rg == null) {
          rg = rt.Groups.Add(tb.Key + groupIndex);
        }
        rg.Caption = "";
        //fill group with tools
        for (int j = 0; j < ((PopupMenuTool)tb.Tools[i]).Tools.Count; j++) {
          // Example: items A, B (first in group) and C. A goes into group 0. B opens group 1, and
          // because A is alone, A is set to Large. C joins B, and with two tools in that group
          // neither is enlarged at the end.
          if (((ToolBase)((PopupMenuTool)tb.Tools[i]).Tools[j]).IsFirstInGroupResolved) {
            //Separators are handled by the separator on the previous tool
            groupIndex++;
            if (rt.Groups.Exists(tb.Tools[i].Key + ":" + groupIndex)) {
              rg = rt.Groups[tb.Tools[i].Key + ":" + groupIndex];
            }
            else {
              rg = rt.Groups.Add(tb.Tools[i].Key + ":" + groupIndex);
            }
            rg.Caption = "";
            if (prevTools.Count == 1 && prevTools[0].InstanceProps != null) {
              prevTools[0].InstanceProps.PreferredSizeOnRibbon = RibbonToolSize.Large;
            }
            prevTools.Clear();
          }
          prevTools.Add(rg.Tools.AddTool(((PopupMenuTool)tb.Tools[i]).Tools[j].Key));
        }
        if (prevTools.Count == 1 && prevTools[0].InstanceProps != null) {
          prevTools[0].InstanceProps.PreferredSizeOnRibbon = RibbonToolSize.Large;
        }
        prevTools.Clear();
      }
    }

    /// <summary>
    /// Puts every private tool into one group of the host's Addins tab, which must exist. It reuses
    /// the first group that is empty and has a numeric key. Otherwise it adds a group keyed by the
    /// current group count, for example "3" when three groups exist.
    /// </summary>
    internal void utmMergeToolsToAddinGroup(UltraToolbarsManager DestManager) {
      RibbonTab rt = DestManager.Ribbon.Tabs["Addins"];

      RibbonGroup rg = null;
      int dummy;
      foreach (RibbonGroup rgs in rt.Groups) {
        if (rgs.Tools.Count == 0 && Int32.TryParse(rgs.Key, out dummy)) {
          rg = rgs;
          break;
        }
      }
      if (rg == null) {
        rg = rt.Groups.Add(rt.Groups.Count.ToString());
        rg.Caption = "";
      }
      for (int i = 0; i < _ultraToolbarsManager.Tools.Count; i++) {
        rg.Tools.AddTool(_ultraToolbarsManager.Tools[i].Key);
      }
    }

    /// <summary>
    /// Removes each tool of the bar from HiddenAddinMain by key. All of them are expected to be
    /// there.
    /// </summary>
    internal void utmUnMergeToolbarFromMainMenu(UltraToolbar tb, UltraToolbarsManager DestManager) {
      PopupMenuTool pm = (PopupMenuTool)DestManager.Tools["HiddenAddinMain"];
      for (int i = 0; i < tb.Tools.Count; i++) {
        ToolBase tbr = pm.Tools[tb.Tools[i].Key];
        pm.Tools.Remove(tbr);
      }
    }

    /// <summary>
    /// Getters read the private manager only, because the setters keep the mirrors at the same
    /// value.
    /// </summary>
    internal Image utmToolProps_GetImage(string ToolKey) {
      return (Image)_ultraToolbarsManager.Tools[ToolKey].SharedProps.AppearancesSmall.Appearance.Image;
    }

    internal void utmToolProps_SetImage(string ToolKey, Image image) {
      _ultraToolbarsManager.Tools[ToolKey].SharedProps.AppearancesSmall.Appearance.Image = image;
      if (_AttachedManager != null) {
        _AttachedManager.Tools[ToolKey].SharedProps.AppearancesSmall.Appearance.Image = image;
      }
      if (_OriginalManager != null) {
        _OriginalManager.Tools[ToolKey].SharedProps.AppearancesSmall.Appearance.Image = image;
      }
    }

    /// <summary>
    /// The tool must be a ComboBoxTool, or the cast throws InvalidCastException.
    /// </summary>
    internal int utmToolProps_GetWidth(string key) {
      return ((ComboBoxTool)_ultraToolbarsManager.Tools[key]).SharedProps.Width;
    }

    internal void utmToolProps_SetWidth(string key, int value) {
      ((ComboBoxTool)_ultraToolbarsManager.Tools[key]).SharedProps.Width = value;
      if (_AttachedManager != null) {
        ((ComboBoxTool)_AttachedManager.Tools[key]).SharedProps.Width = value;
      }
      if (_OriginalManager != null) {
        ((ComboBoxTool)_OriginalManager.Tools[key]).SharedProps.Width = value;
      }
    }

    internal void utmToolProps_SetLargeImage(string ToolKey, Image image) {
      _ultraToolbarsManager.Tools[ToolKey].SharedProps.AppearancesLarge.Appearance.Image = image;
      if (_AttachedManager != null) {
        _AttachedManager.Tools[ToolKey].SharedProps.AppearancesLarge.Appearance.Image = image;
      }
      if (_OriginalManager != null) {
        _OriginalManager.Tools[ToolKey].SharedProps.AppearancesLarge.Appearance.Image = image;
      }
    }

    internal Image utmToolProps_GetLargeImage(string ToolKey) {
      return (Image)_ultraToolbarsManager.Tools[ToolKey].SharedProps.AppearancesLarge.Appearance.Image;
    }

    /// <summary>
    /// A tool without instance properties reports unspecified; the mapping is the reverse of
    /// utmToolProps_SetToolView.
    /// </summary>
    internal ToolViewOnRibbon utmToolProps_GetToolView(string toolKey) {
      if (_ultraToolbarsManager.Tools[toolKey].InstanceProps == null) {
        return ToolViewOnRibbon.unspecified;
      }
      switch (_ultraToolbarsManager.Tools[toolKey].InstanceProps.PreferredSizeOnRibbon) {
        case RibbonToolSize.ImageOnly:
          return ToolViewOnRibbon.smallWithTextGroupingText;
        case RibbonToolSize.Large:
          return ToolViewOnRibbon.large;
        case RibbonToolSize.Normal:
          return ToolViewOnRibbon.smallWithText;
        default:
          return ToolViewOnRibbon.unspecified;
      }
    }

    /// <summary>
    /// Changes only the private manager's instance properties; the ribbon size is not mirrored.
    /// </summary>
    internal void utmToolProps_SetToolView(string toolKey, ToolViewOnRibbon value) {
      if (_ultraToolbarsManager.Tools[toolKey].InstanceProps == null) {
        return;
      }
      switch (value) {
        case ToolViewOnRibbon.smallWithText:
          _ultraToolbarsManager.Tools[toolKey].InstanceProps.PreferredSizeOnRibbon = RibbonToolSize.Normal;
          break;
        case ToolViewOnRibbon.smallWithTextGroupingText:
          _ultraToolbarsManager.Tools[toolKey].InstanceProps.PreferredSizeOnRibbon = RibbonToolSize.ImageOnly;
          break;
        case ToolViewOnRibbon.large:
          _ultraToolbarsManager.Tools[toolKey].InstanceProps.PreferredSizeOnRibbon = RibbonToolSize.Large;
          break;
        case ToolViewOnRibbon.unspecified:
          _ultraToolbarsManager.Tools[toolKey].InstanceProps.PreferredSizeOnRibbon = RibbonToolSize.Default;
          break;
      }
    }

    internal string utmToolProps_GetText(string ToolKey) {
      return _ultraToolbarsManager.Tools[ToolKey].SharedProps.Caption;
    }
    /// <summary>
    /// Keeps the caption and the customizer caption identical in each manager.
    /// </summary>
    internal void utmToolProps_SetText(string ToolKey, string text) {
      _ultraToolbarsManager.Tools[ToolKey].SharedProps.Caption = text;
      _ultraToolbarsManager.Tools[ToolKey].SharedProps.CustomizerCaption = text;
      if (_AttachedManager != null) {
        _AttachedManager.Tools[ToolKey].SharedProps.Caption = text;
        _AttachedManager.Tools[ToolKey].SharedProps.CustomizerCaption = text;
      }
      if (_OriginalManager != null) {
        _OriginalManager.Tools[ToolKey].SharedProps.Caption = text;
        _OriginalManager.Tools[ToolKey].SharedProps.CustomizerCaption = text;
      }
    }

    internal bool utmToolProps_GetEnabled(string ToolKey) {
      return _ultraToolbarsManager.Tools[ToolKey].SharedProps.Enabled;
    }

    internal void utmToolProps_SetEnabled(string ToolKey, bool enable) {
      _ultraToolbarsManager.Tools[ToolKey].SharedProps.Enabled = enable;
      if (_AttachedManager != null) {
        _AttachedManager.Tools[ToolKey].SharedProps.Enabled = enable;
      }
      if (_OriginalManager != null) {
        _OriginalManager.Tools[ToolKey].SharedProps.Enabled = enable;
      }
    }

    /// <summary>
    /// Reports Never for a tool that has no ToolTag.
    /// </summary>
    internal MenuToolState utmToolProps_GetState(string ToolKey) {
      if (_ultraToolbarsManager.Tools[ToolKey].Tag != null && _ultraToolbarsManager.Tools[ToolKey].Tag is ToolTag) {
        ToolTag ttag = (ToolTag)_ultraToolbarsManager.Tools[ToolKey].Tag;
        return (MenuToolState)ttag.ToolState;
      }
      else {
        return MenuToolState.Never;
      }
    }

    internal void utmToolProps_SetState(string ToolKey, MenuToolState state) {
      _ultraToolbarsManager.Tools[ToolKey].Tag = new ToolTag((int)state);
      if (_AttachedManager != null) {
        _AttachedManager.Tools[ToolKey].Tag = new ToolTag((int)state);
      }
      if (_OriginalManager != null) {
        _OriginalManager.Tools[ToolKey].Tag = new ToolTag((int)state);
      }
    }

    internal bool utmToolProps_GetVisible(string ToolKey) {
      return _ultraToolbarsManager.Tools[ToolKey].SharedProps.Visible;
    }

    internal void utmToolProps_SetVisible(string ToolKey, bool visible) {
      _ultraToolbarsManager.Tools[ToolKey].SharedProps.Visible = visible;
      if (_AttachedManager != null) {
        _AttachedManager.Tools[ToolKey].SharedProps.Visible = visible;
      }
      if (_OriginalManager != null) {
        _OriginalManager.Tools[ToolKey].SharedProps.Visible = visible;
      }
    }

    internal string utmToolProps_GetTooltipText(string ToolKey) {
      return _ultraToolbarsManager.Tools[ToolKey].SharedProps.ToolTipText;
    }

    internal void utmToolProps_SetTooltipText(string ToolKey, string text) {
      _ultraToolbarsManager.Tools[ToolKey].SharedProps.ToolTipText = text;
      if (_AttachedManager != null) {
        _AttachedManager.Tools[ToolKey].SharedProps.ToolTipText = text;
      }
      if (_OriginalManager != null) {
        _OriginalManager.Tools[ToolKey].SharedProps.ToolTipText = text;
      }
    }

    internal string utmToolProps_GetTooltipTitle(string ToolKey) {
      return _ultraToolbarsManager.Tools[ToolKey].SharedProps.ToolTipTitle;
    }

    internal void utmToolProps_SetTooltipTitle(string ToolKey, string text) {
      _ultraToolbarsManager.Tools[ToolKey].SharedProps.ToolTipTitle = text;
      if (_AttachedManager != null) {
        _AttachedManager.Tools[ToolKey].SharedProps.ToolTipTitle = text;
      }
      if (_OriginalManager != null) {
        _OriginalManager.Tools[ToolKey].SharedProps.ToolTipTitle = text;
      }
    }

    internal Shortcut utmToolProps_GetShortcut(string ToolKey) {
      return _ultraToolbarsManager.Tools[ToolKey].SharedProps.Shortcut;
    }

    internal void utmToolProps_SetShortcut(string ToolKey, Shortcut shortcut) {
      _ultraToolbarsManager.Tools[ToolKey].SharedProps.Shortcut = shortcut;
      if (_AttachedManager != null) {
        _AttachedManager.Tools[ToolKey].SharedProps.Shortcut = shortcut;
      }
      if (_OriginalManager != null) {
        _OriginalManager.Tools[ToolKey].SharedProps.Shortcut = shortcut;
      }
    }

    /// <summary>
    /// Returns false for any tool that is not a state button.
    /// </summary>
    internal bool utmToolProps_GetChecked(string ToolKey) {
      ToolBase tb = _ultraToolbarsManager.Tools[ToolKey];
      if (tb is StateButtonTool && ((StateButtonTool)tb).Checked) {
        return true;
      }
      else {
        return false;
      }
    }

    /// <summary>
    /// In each manager, tools that are not state buttons are skipped rather than causing an error.
    /// </summary>
    internal void utmToolProps_SetChecked(string ToolKey, bool check) {
      ToolBase tb = _ultraToolbarsManager.Tools[ToolKey];
      if (tb is StateButtonTool) {
        ((StateButtonTool)tb).Checked = check;
      }
      if (_AttachedManager != null) {
        tb = _AttachedManager.Tools[ToolKey];
        if (tb is StateButtonTool) {
          ((StateButtonTool)tb).Checked = check;
        }
      }
      if (_OriginalManager != null) {
        tb = _OriginalManager.Tools[ToolKey];
        if (tb is StateButtonTool) {
          ((StateButtonTool)tb).Checked = check;
        }
      }
    }
    internal void utmToolProps_SetCategory(string ToolKey, string Category) {
      _ultraToolbarsManager.Tools[ToolKey].SharedProps.Category = Category;
      if (_AttachedManager != null) {
        _AttachedManager.Tools[ToolKey].SharedProps.Category = Category;
      }
      if (_OriginalManager != null) {
        _OriginalManager.Tools[ToolKey].SharedProps.Category = Category;
      }
    }
    internal string utmToolProps_GetCategory(string ToolKey) {
      return _ultraToolbarsManager.Tools[ToolKey].SharedProps.Category;
    }
    internal int utmToolbarProps_GetDockedRow(string ToolbarKey) {
      return _ultraToolbarsManager.Toolbars[ToolbarKey].DockedRow;
    }
    internal void utmToolbarProps_SetDockedRow(string ToolbarKey, int row) {
      _ultraToolbarsManager.Toolbars[ToolbarKey].DockedRow = row;
      if (_AttachedManager != null) {
        _AttachedManager.Toolbars[ToolbarKey].DockedRow = row;
      }
      if (_OriginalManager != null) {
        _OriginalManager.Toolbars[ToolbarKey].DockedRow = row;
      }
    }

    internal string utmToolbarProps_GetText(string ToolbarKey) {
      return _ultraToolbarsManager.Toolbars[ToolbarKey].Text;
    }

    internal void utmToolbarProps_SetText(string ToolbarKey, string text) {
      _ultraToolbarsManager.Toolbars[ToolbarKey].Text = text;
      if (_AttachedManager != null) {
        _AttachedManager.Toolbars[ToolbarKey].Text = text;
      }
      if (_OriginalManager != null) {
        _OriginalManager.Toolbars[ToolbarKey].Text = text;
      }
    }

    internal bool utmToolbarProps_GetVisible(string ToolbarKey) {
      return _ultraToolbarsManager.Toolbars[ToolbarKey].Visible;
    }

    internal void utmToolbarProps_SetVisible(string ToolbarKey, bool visible) {
      _ultraToolbarsManager.Toolbars[ToolbarKey].Visible = visible;
      if (_AttachedManager != null) {
        _AttachedManager.Toolbars[ToolbarKey].Visible = visible;
      }
      if (_OriginalManager != null) {
        _OriginalManager.Toolbars[ToolbarKey].Visible = visible;
      }
    }

    internal bool utmToolbarProps_GetVisibleInCustomizer(string ToolbarKey) {
      return _ultraToolbarsManager.Toolbars[ToolbarKey].ShowInToolbarList;
    }

    internal void utmToolbarProps_SetVisibleInCustomizer(string ToolbarKey, bool visible) {
      _ultraToolbarsManager.Toolbars[ToolbarKey].ShowInToolbarList = visible;
      if (_AttachedManager != null) {
        _AttachedManager.Toolbars[ToolbarKey].ShowInToolbarList = visible;
      }
      if (_OriginalManager != null) {
        _OriginalManager.Toolbars[ToolbarKey].ShowInToolbarList = visible;
      }
    }

    internal int utmGetValueCount(string key) {
      return ((ComboBoxTool)_ultraToolbarsManager.Tools[key]).ValueList.ValueListItems.Count;
    }

    /// <summary>
    /// Returns the DataValue of every list item in list order. An empty list gives an empty array.
    /// </summary>
    internal object[] utmGetDataValues(string key) {
      List<object> lst = new List<object>();
      ComboBoxTool cb = (ComboBoxTool)_ultraToolbarsManager.Tools[key];
      for (int i = 0; i < cb.ValueList.ValueListItems.Count; i++) {
        lst.Add(cb.ValueList.ValueListItems[i].DataValue);
      }
      return lst.ToArray();
    }

    internal object utmGetValue(string key) {
      ComboBoxTool cb = (ComboBoxTool)_ultraToolbarsManager.Tools[key];
      return cb.Value;
    }

    /// <summary>
    /// Replaces the combo box items in each manager and selects the first one when any were given.
    /// Passing null only clears the lists.
    /// </summary>
    internal void utmSetDataValues(string key, object[] objects) {
      ComboBoxTool cb = (ComboBoxTool)_ultraToolbarsManager.Tools[key];
      cb.ValueList.ValueListItems.Clear();
      if (objects != null) {

        for (int i = 0; i < objects.Length; i++) {
          cb.ValueList.ValueListItems.Add(objects[i]);
        }
        if (objects.Length > 0) {
          cb.SelectedIndex = 0;
        }
      }
      if (_AttachedManager != null) {
        ComboBoxTool cb2 = (ComboBoxTool)_AttachedManager.Tools[key];
        cb2.ValueList.ValueListItems.Clear();
        if (objects != null) {

          for (int i = 0; i < objects.Length; i++) {
            cb2.ValueList.ValueListItems.Add(objects[i]);
          }
          if (objects.Length > 0) {
            cb2.SelectedIndex = 0;
          }
        }
      }
      if (_OriginalManager != null) {
        ComboBoxTool cb3 = (ComboBoxTool)_OriginalManager.Tools[key];
        cb3.ValueList.ValueListItems.Clear();
        if (objects != null) {

          for (int i = 0; i < objects.Length; i++) {
            cb3.ValueList.ValueListItems.Add(objects[i]);
          }
          if (objects.Length > 0) {
            cb3.SelectedIndex = 0;
          }
        }
      }
    }

    internal int utmGetSelectedIndex(string key) {
      ComboBoxTool cb = (ComboBoxTool)_ultraToolbarsManager.Tools[key];
      return cb.SelectedIndex;
    }

    internal void utmSetSelectedIndex(string key, int value) {
      ComboBoxTool cb = (ComboBoxTool)_ultraToolbarsManager.Tools[key];
      cb.SelectedIndex = value;
      if (_AttachedManager != null) {
        ComboBoxTool cb2 = (ComboBoxTool)_AttachedManager.Tools[key];
        cb2.SelectedIndex = value;
      }
      if (_OriginalManager != null) {
        ComboBoxTool cb3 = (ComboBoxTool)_OriginalManager.Tools[key];
        cb3.SelectedIndex = value;
      }
    }


    /// <summary>
    /// Unlike utmSetDataValues with null, this also sets Value to null in each manager.
    /// </summary>
    internal void utmClearValueList(string key) {
      ComboBoxTool cb = (ComboBoxTool)_ultraToolbarsManager.Tools[key];
      cb.ValueList.ValueListItems.Clear();
      cb.Value = null;
      if (_AttachedManager != null) {
        ComboBoxTool cb2 = (ComboBoxTool)_AttachedManager.Tools[key];
        cb2.ValueList.ValueListItems.Clear();
        cb2.Value = null;
      }
      if (_OriginalManager != null) {
        ComboBoxTool cb3 = (ComboBoxTool)_OriginalManager.Tools[key];
        cb3.ValueList.ValueListItems.Clear();
        cb3.Value = null;
      }
    }

    /// <summary>
    /// Adds a tab to the ribbon. The original tabs is moved to the front, thereby updating the indices if the tab were added at another index
    /// </summary>
    /// <param name="key"></param>
    private void utmAddTab(string key) {
      // Appends the tab at the end in each manager. A wanted position is stored separately by
      // utmSetTabPosition and is applied when utmMergeRibbonTabs attaches the menu.
      _ultraToolbarsManager.Ribbon.Tabs.Add(key);
      if (_AttachedManager != null) {
        _AttachedManager.Ribbon.Tabs.Add(key);
      }
      if (_OriginalManager != null) {
        _OriginalManager.Ribbon.Tabs.Add(key);
      }
    }
    /// <summary>
    /// The position in UTM is hacked into the Tag of the target RibbonTab. If set again, it will throw exception to not break anything. 
    /// </summary>
    /// <param name="tabKey"></param>
    /// <param name="value"></param>
    internal void utmSetTabPosition(string tabKey, int value) {
      // The position is stored once, in the Tag; a second call throws ArgumentException. A tab
      // from AddExistingTab already carries "Merge" in its Tag, so it cannot be positioned either.
      RibbonTab rt = _ultraToolbarsManager.Ribbon.Tabs[tabKey];
      if (rt != null) {
        if (rt.Tag == null) {
          rt.Tag = value;
        }
        else {
          throw new ArgumentException("Existing tab can't be repositioned");
        }
      }
    }
    /// <summary>
    /// Returns -1 when the Tag holds no int, which covers unpositioned tabs and merge tabs.
    /// </summary>
    internal int utmGetTabPosition(string tabKey) {
      RibbonTab rt = _ultraToolbarsManager.Ribbon.Tabs[tabKey];
      if (rt != null && rt.Tag != null && rt.Tag is int) {
        return (int)rt.Tag;
      }
      return -1;
    }
    private void utmAddExistingTab(string key) {
      RibbonTab rt = _ultraToolbarsManager.Ribbon.Tabs.Add(key);
      // Only the private copy is tagged "Merge"; the copies in the mirror managers are added
      // without a Tag.
      rt.Tag = "Merge";
      if (_AttachedManager != null) {
        _AttachedManager.Ribbon.Tabs.Add(key);
      }
      if (_OriginalManager != null) {
        _OriginalManager.Ribbon.Tabs.Add(key);
      }
    }
    private bool utmTabExists(string key) {
      return _ultraToolbarsManager.Ribbon.Tabs.Exists(key);
    }

    /// <summary>
    /// Expects the tab under the same key in every non-null manager.
    /// </summary>
    private void utmRemoveTab(string key) {
      RibbonTab rt = _ultraToolbarsManager.Ribbon.Tabs[key];
      _ultraToolbarsManager.Ribbon.Tabs.Remove(rt);
      if (_AttachedManager != null) {
        rt = _AttachedManager.Ribbon.Tabs[key];
        _AttachedManager.Ribbon.Tabs.Remove(rt);
      }
      if (_OriginalManager != null) {
        rt = _OriginalManager.Ribbon.Tabs[key];
        _OriginalManager.Ribbon.Tabs.Remove(rt);
      }
    }

    internal void utmRibbonTabProps_SetText(string key, string value) {
      _ultraToolbarsManager.Ribbon.Tabs[key].Caption = value;
      if (_AttachedManager != null) {
        _AttachedManager.Ribbon.Tabs[key].Caption = value;
      }
      if (_OriginalManager != null) {
        _OriginalManager.Ribbon.Tabs[key].Caption = value;
      }
    }

    internal string utmRibbonTabProps_GetText(string key) {
      return _ultraToolbarsManager.Ribbon.Tabs[key].Caption;
    }

    internal void utmRibbonTabProps_SetVisible(string key, bool value) {
      _ultraToolbarsManager.Ribbon.Tabs[key].Visible = value;
      if (_AttachedManager != null) {
        _AttachedManager.Ribbon.Tabs[key].Visible = value;
      }
      if (_OriginalManager != null) {
        _OriginalManager.Ribbon.Tabs[key].Visible = value;
      }
    }

    internal bool utmRibbonTabProps_GetVisible(string key) {
      return _ultraToolbarsManager.Ribbon.Tabs[key].Visible;
    }

    /// <summary>
    /// Returns false when the tab is missing, instead of failing on the group lookup.
    /// </summary>
    internal bool utmRibbonGroupExists(string tabKey, string key) {
      if (_ultraToolbarsManager.Ribbon.Tabs.Exists(tabKey) && _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups.Exists(key)) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Appends the group in each manager; utmInsertRibbonGroup is the positional variant.
    /// </summary>
    internal void utmAddRibbonGroup(string tabKey, string key) {
      _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups.Add(key);
      if (_AttachedManager != null) {
        _AttachedManager.Ribbon.Tabs[tabKey].Groups.Add(key);
      }
      if (_OriginalManager != null) {
        _OriginalManager.Ribbon.Tabs[tabKey].Groups.Add(key);
      }
    }
    internal void utmRemoveRibbonGroup(string tabKey, string key) {
      RibbonGroup rg = _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[key];
      _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups.Remove(rg);
      if (_AttachedManager != null) {
        rg = _AttachedManager.Ribbon.Tabs[tabKey].Groups[key];
        _AttachedManager.Ribbon.Tabs[tabKey].Groups.Remove(rg);
      }
      if (_OriginalManager != null) {
        rg = _OriginalManager.Ribbon.Tabs[tabKey].Groups[key];
        _OriginalManager.Ribbon.Tabs[tabKey].Groups.Remove(rg);
      }
    }
    internal Collection<ToolBase> utmAddToolToRibbonGroup(string tabKey, string groupKey, string toolKey) {
      return utmInsertToolInRibbonGroup(tabKey, groupKey, toolKey, -1);
    }
    /// <summary>
    /// Inserts at insertIndex when it lies between 0 and the private group's tool count; otherwise
    /// appends, as with the -1 from utmAddToolToRibbonGroup. On the append path a mirror is skipped
    /// if its tab or group is missing or it already holds the tool; the insert path has no such
    /// check. Returns the created instances.
    /// </summary>
    internal Collection<ToolBase> utmInsertToolInRibbonGroup(string tabKey, string groupKey, string toolKey, int insertIndex) {
      Collection<ToolBase> tbs = new Collection<ToolBase>();
      ToolsCollection tc = _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[groupKey].Tools;
      //insert at position
      if (insertIndex >= 0 && insertIndex <= tc.Count) {
        ToolBase tb = _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[groupKey].Tools.InsertTool(insertIndex, toolKey);
        tbs.Add(tb);
        if (_AttachedManager != null) {
          ToolBase tb2 = _AttachedManager.Ribbon.Tabs[tabKey].Groups[groupKey].Tools.InsertTool(insertIndex, toolKey);
          tbs.Add(tb2);
        }
        if (_OriginalManager != null) {
          ToolBase tb3 = _OriginalManager.Ribbon.Tabs[tabKey].Groups[groupKey].Tools.InsertTool(insertIndex, toolKey);
          tbs.Add(tb3);
        }
      }
      //add last
      else {
        ToolBase tb = _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[groupKey].Tools.AddTool(toolKey);
        tbs.Add(tb);
        if (_AttachedManager != null && _AttachedManager.Ribbon.Tabs.Exists(tabKey)
          && _AttachedManager.Ribbon.Tabs[tabKey].Groups.Exists(groupKey)
          && ((_AttachedManager.Ribbon.Tabs[tabKey].Groups[groupKey].Tools.Exists(toolKey) == false))) {

          ToolBase tb2 = _AttachedManager.Ribbon.Tabs[tabKey].Groups[groupKey].Tools.AddTool(toolKey);
          tbs.Add(tb2);
        }
        if (_OriginalManager != null && _OriginalManager.Ribbon.Tabs.Exists(tabKey)
          && _OriginalManager.Ribbon.Tabs[tabKey].Groups.Exists(groupKey)
          && (_OriginalManager.Ribbon.Tabs[tabKey].Groups[groupKey].Tools.Exists(toolKey) == false)) {
          ToolBase tb3 = _OriginalManager.Ribbon.Tabs[tabKey].Groups[groupKey].Tools.AddTool(toolKey);
          tbs.Add(tb3);
        }
      }
      return tbs;
    }

    /// <summary>
    /// Checks only the private manager, testing the tab, then the group, then the tool.
    /// </summary>
    internal bool utmRibbonGroupToolExists(string tabKey, string groupKey, string toolKey) {
      if (_ultraToolbarsManager.Ribbon.Tabs.Exists(tabKey) && _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups.Exists(groupKey) && _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[groupKey].Tools.Exists(toolKey)) {
        return true;
      }
      return false;
    }
    /// <summary>
    /// Removes the tool by key in each manager, expecting it in every non-null one.
    /// </summary>
    internal void utmRemoveToolFromRibbonGroup(string tabKey, string groupKey, string toolKey) {
      RibbonGroup rg = _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[groupKey];
      ToolBase tb = rg.Tools[toolKey];
      rg.Tools.Remove(tb);
      if (_AttachedManager != null) {
        rg = _AttachedManager.Ribbon.Tabs[tabKey].Groups[groupKey];
        tb = rg.Tools[toolKey];
        rg.Tools.Remove(tb);
      }
      if (_OriginalManager != null) {
        rg = _OriginalManager.Ribbon.Tabs[tabKey].Groups[groupKey];
        tb = rg.Tools[toolKey];
        rg.Tools.Remove(tb);
      }
    }

    internal string utmRibbonTabGroupProps_GetText(string tabKey, string groupKey) {
      return _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[groupKey].Caption;
    }

    internal void utmRibbonTabGroupProps_SetText(string tabKey, string groupKey, string value) {
      _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[groupKey].Caption = value;
      if (_AttachedManager != null) {
        // For a tab tagged "Merge" in the private manager, the group lives in the host's existing
        // tab, so the mirrors are addressed under the plain key from CreateOriginalKey. Other tabs
        // use the prefixed key. The visibility, alignment and layout setters below follow the same
        // rule.
        if (_ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag != null && _ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag is string && (string)_ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag == "Merge") {
          _AttachedManager.Ribbon.Tabs[CreateOriginalKey(tabKey)].Groups[groupKey].Caption = value;
        }
        else {
          _AttachedManager.Ribbon.Tabs[tabKey].Groups[groupKey].Caption = value;
        }
      }
      if (_OriginalManager != null) {
        if (_ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag != null && _ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag is string && (string)_ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag == "Merge") {
          _OriginalManager.Ribbon.Tabs[CreateOriginalKey(tabKey)].Groups[groupKey].Caption = value;
        }
        else {
          _OriginalManager.Ribbon.Tabs[tabKey].Groups[groupKey].Caption = value;
        }
      }
    }

    internal bool utmRibbonTabGroupProps_GetVisible(string tabKey, string groupKey) {
      return _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[groupKey].Visible;
    }

    internal void utmRibbonTabGroupProps_SetVisible(string tabKey, string groupKey, bool value) {
      _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[groupKey].Visible = value;
      if (_AttachedManager != null) {
        if (_ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag != null && _ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag is string && (string)_ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag == "Merge") {
          _AttachedManager.Ribbon.Tabs[CreateOriginalKey(tabKey)].Groups[groupKey].Visible = value;
        }
        else {
          _AttachedManager.Ribbon.Tabs[tabKey].Groups[groupKey].Visible = value;
        }
      }
      if (_OriginalManager != null) {
        if (_ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag != null && _ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag is string && (string)_ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag == "Merge") {
          _OriginalManager.Ribbon.Tabs[CreateOriginalKey(tabKey)].Groups[groupKey].Visible = value;
        }
        else {
          _OriginalManager.Ribbon.Tabs[tabKey].Groups[groupKey].Visible = value;
        }
      }
    }

    /// <summary>
    /// RibbonGroupLayoutAlignment.Left and any value not listed both read as Near.
    /// </summary>
    internal StringAlignment utmGetRibbonGroupAlignment(string tabKey, string groupKey) {
      switch (_ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[groupKey].LayoutAlignment) {
        case RibbonGroupLayoutAlignment.Center:
          return StringAlignment.Center;
        case RibbonGroupLayoutAlignment.Far:
          return StringAlignment.Far;
        case RibbonGroupLayoutAlignment.Left:
          return StringAlignment.Near;
        default:
          return StringAlignment.Near;
      }
    }

    /// <summary>
    /// Near maps to Left, and Center and Far map to themselves. The private group is set first,
    /// then each mirror under the key chosen by the "Merge" rule.
    /// </summary>
    internal void utmSetRibbonGroupAlignment(string tabKey, string groupKey, StringAlignment value) {
      switch (value) {
        case StringAlignment.Center:
          _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[groupKey].LayoutAlignment = RibbonGroupLayoutAlignment.Center;
          break;
        case StringAlignment.Far:
          _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[groupKey].LayoutAlignment = RibbonGroupLayoutAlignment.Far;
          break;
        case StringAlignment.Near:
          _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[groupKey].LayoutAlignment = RibbonGroupLayoutAlignment.Left;
          break;
        default:
          break;
      }
      if (_AttachedManager != null) {
        if (_ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag != null && _ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag is string && (string)_ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag == "Merge") {
          switch (value) {
            case StringAlignment.Center:
              _AttachedManager.Ribbon.Tabs[CreateOriginalKey(tabKey)].Groups[groupKey].LayoutAlignment = RibbonGroupLayoutAlignment.Center;
              break;
            case StringAlignment.Far:
              _AttachedManager.Ribbon.Tabs[CreateOriginalKey(tabKey)].Groups[groupKey].LayoutAlignment = RibbonGroupLayoutAlignment.Far;
              break;
            case StringAlignment.Near:
              _AttachedManager.Ribbon.Tabs[CreateOriginalKey(tabKey)].Groups[groupKey].LayoutAlignment = RibbonGroupLayoutAlignment.Left;
              break;
            default:
              break;
          }
        }
        else {
          switch (value) {
            case StringAlignment.Center:
              _AttachedManager.Ribbon.Tabs[tabKey].Groups[groupKey].LayoutAlignment = RibbonGroupLayoutAlignment.Center;
              break;
            case StringAlignment.Far:
              _AttachedManager.Ribbon.Tabs[tabKey].Groups[groupKey].LayoutAlignment = RibbonGroupLayoutAlignment.Far;
              break;
            case StringAlignment.Near:
              _AttachedManager.Ribbon.Tabs[tabKey].Groups[groupKey].LayoutAlignment = RibbonGroupLayoutAlignment.Left;
              break;
            default:
              break;
          }
        }
      }
      if (_OriginalManager != null) {
        if (_ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag != null && _ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag is string && (string)_ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag == "Merge") {
          switch (value) {
            case StringAlignment.Center:
              _OriginalManager.Ribbon.Tabs[CreateOriginalKey(tabKey)].Groups[groupKey].LayoutAlignment = RibbonGroupLayoutAlignment.Center;
              break;
            case StringAlignment.Far:
              _OriginalManager.Ribbon.Tabs[CreateOriginalKey(tabKey)].Groups[groupKey].LayoutAlignment = RibbonGroupLayoutAlignment.Far;
              break;
            case StringAlignment.Near:
              _OriginalManager.Ribbon.Tabs[CreateOriginalKey(tabKey)].Groups[groupKey].LayoutAlignment = RibbonGroupLayoutAlignment.Left;
              break;
            default:
              break;
          }
        }
        else {
          switch (value) {
            case StringAlignment.Center:
              _OriginalManager.Ribbon.Tabs[tabKey].Groups[groupKey].LayoutAlignment = RibbonGroupLayoutAlignment.Center;
              break;
            case StringAlignment.Far:
              _OriginalManager.Ribbon.Tabs[tabKey].Groups[groupKey].LayoutAlignment = RibbonGroupLayoutAlignment.Far;
              break;
            case StringAlignment.Near:
              _OriginalManager.Ribbon.Tabs[tabKey].Groups[groupKey].LayoutAlignment = RibbonGroupLayoutAlignment.Left;
              break;
            default:
              break;
          }
        }
      }
    }

    /// <summary>
    /// Any direction other than LeftToRight reads as vertical.
    /// </summary>
    internal bool utmGetRibbonIsInHorizontalLayout(string tabKey, string groupKey) {
      return _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[groupKey].LayoutDirection == RibbonGroupToolLayoutDirection.LeftToRight;
    }

    /// <summary>
    /// True sets LeftToRight and false sets TopToBottom in each manager, using the "Merge" key rule
    /// for the mirrors.
    /// </summary>
    internal void utmSetRibbonGroupIsInHorizontalLayout(string tabKey, string groupKey, bool value) {
      if (value) {
        _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[groupKey].LayoutDirection = RibbonGroupToolLayoutDirection.LeftToRight;
      }
      else {
        _ultraToolbarsManager.Ribbon.Tabs[tabKey].Groups[groupKey].LayoutDirection = RibbonGroupToolLayoutDirection.TopToBottom;
      }
      if (_AttachedManager != null) {
        if (_ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag != null && _ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag is string && (string)_ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag == "Merge") {
          if (value) {
            _AttachedManager.Ribbon.Tabs[CreateOriginalKey(tabKey)].Groups[groupKey].LayoutDirection = RibbonGroupToolLayoutDirection.LeftToRight;
          }
          else {
            _AttachedManager.Ribbon.Tabs[CreateOriginalKey(tabKey)].Groups[groupKey].LayoutDirection = RibbonGroupToolLayoutDirection.TopToBottom;
          }
        }
        else {
          if (value) {
            _AttachedManager.Ribbon.Tabs[tabKey].Groups[groupKey].LayoutDirection = RibbonGroupToolLayoutDirection.LeftToRight;
          }
          else {
            _AttachedManager.Ribbon.Tabs[tabKey].Groups[groupKey].LayoutDirection = RibbonGroupToolLayoutDirection.TopToBottom;
          }
        }
      }
      if (_OriginalManager != null) {
        if (_ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag != null && _ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag is string && (string)_ultraToolbarsManager.Ribbon.Tabs[tabKey].Tag == "Merge") {
          if (value) {
            _OriginalManager.Ribbon.Tabs[CreateOriginalKey(tabKey)].Groups[groupKey].LayoutDirection = RibbonGroupToolLayoutDirection.LeftToRight;
          }
          else {
            _OriginalManager.Ribbon.Tabs[CreateOriginalKey(tabKey)].Groups[groupKey].LayoutDirection = RibbonGroupToolLayoutDirection.TopToBottom;
          }
        }
        else {
          if (value) {
            _OriginalManager.Ribbon.Tabs[tabKey].Groups[groupKey].LayoutDirection = RibbonGroupToolLayoutDirection.LeftToRight;
          }
          else {
            _OriginalManager.Ribbon.Tabs[tabKey].Groups[groupKey].LayoutDirection = RibbonGroupToolLayoutDirection.TopToBottom;
          }
        }
      }
    }

    /// <summary>
    /// The private tab appends the group and keeps position in the group's Tag, which
    /// utmMergeRibbonTabs uses to insert the group at that index when attaching. The mirror
    /// managers insert at position right away.
    /// </summary>
    internal void utmInsertRibbonGroup(string tabKey, string key, int position) {
      RibbonTab rt = _ultraToolbarsManager.Ribbon.Tabs[tabKey];
      RibbonGroup rg = rt.Groups.Add(key);
      rg.Tag = position;
      if (_AttachedManager != null) {
        _AttachedManager.Ribbon.Tabs[tabKey].Groups.Insert(position, key);
      }
      if (_OriginalManager != null) {
        _OriginalManager.Ribbon.Tabs[tabKey].Groups.Insert(position, key);
      }
    }
   
    #endregion
  }
}
