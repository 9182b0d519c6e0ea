/*
 * Wraps one tool of a custom menu behind ICustomTool, passing each property read and write to the
 * owning CustomMenu under the menu's custom key for this tool's plain key. Combo-box members
 * (selection, values, width, value list) and popup members (child tools, separators) check the
 * tool type first, and for other types they return -1, null or false, or do nothing. A popup keeps
 * two parallel lists: its child CustomTool objects and, at the same index, the toolbar instances
 * returned when each child was placed in the popup. Adding, inserting and removing update both
 * lists together, so an index means the same child in each.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

using Infragistics.Win.UltraWinToolbars;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    internal class CustomTool : ICustomTool
    {
        private	CustomMenu		_CustomMenu;
        private	string			_Key;
        private	CustomToolType	_ToolType;
        /// <summary>
        /// Starts at 1 both here and in the constructor; only the References setter changes it, and
        /// this class itself never acts on its value.
        /// </summary>
        private	int				_References=1;
        /// <summary>
        /// Child tools of a popup, in popup order; only popups ever add to it, so it stays empty
        /// for every other tool type.
        /// </summary>
        private	Collection<CustomTool>			_Tools = new Collection<CustomTool>();
        /// <summary>
        /// For each child at the same index in _Tools, the ToolBase instances produced when it was
        /// placed in the popup; only the separator methods read these.
        /// </summary>
        private	Collection<Collection<ToolBase>>	_ToolInstances = new Collection<Collection<ToolBase>>();

        internal CustomTool(CustomMenu cm, CustomToolType tooltype, string key)
        {
            _CustomMenu = cm;
            _Key = key;
            _ToolType = tooltype;
            _References = 1;
        }

        internal	int References{get{return _References;} set{_References=value; }}

        internal	CustomMenu CustomMenu{get{return _CustomMenu;}}

        /// <summary>
        /// Recomputed from the menu on every access, so every toolbar call for this tool goes
        /// through the menu's custom form of _Key and never through the plain key.
        /// </summary>
        private string CustomKey
        {
            get { return _CustomMenu.CreateCustomKey(_Key); }
        }

        /// <summary>
        /// Reads -1 and ignores writes unless the tool is a combo box.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                if (_ToolType == CustomToolType.ComboBoxTool)
                    return _CustomMenu.utmGetSelectedIndex(CustomKey);
                return -1;
            }
            set
            {
                if (_ToolType == CustomToolType.ComboBoxTool)
                    _CustomMenu.utmSetSelectedIndex(CustomKey, value);
            }
        }

        /// <summary>
        /// Only a popup can hold children; for other types nothing is created and null is returned.
        /// The child is first registered with the menu as a tool of its own, then appended to this
        /// popup, and the instances returned are kept for separator handling.
        /// </summary>
        public ICustomTool AddTool(string key, CustomToolType tooltype, MenuToolState ts)
        {
            if (_ToolType != CustomToolType.PopupTool)
                return null;

            string parentKey = _CustomMenu.CreateCustomKey(_Key);
            string childKey = _CustomMenu.CreateCustomKey(key);
            CustomTool tool = _CustomMenu.AddTool(tooltype, key, ts);
            _Tools.Add(tool);
            Collection<ToolBase> instances = _CustomMenu.utmAddToolToPopupTool(parentKey, childKey);
            _ToolInstances.Add(instances);
            return tool;
        }

        /// <summary>
        /// The child goes into _Tools and _ToolInstances at position, the same place the popup
        /// itself gets it, so the list index and the toolbar position stay matched.
        /// </summary>
        public ICustomTool InsertTool(string key, CustomToolType tooltype, MenuToolState ts, int position)
        {
            if (_ToolType != CustomToolType.PopupTool)
                return null;

            string parentKey = _CustomMenu.CreateCustomKey(_Key);
            string childKey = _CustomMenu.CreateCustomKey(key);
            CustomTool tool = _CustomMenu.AddTool(tooltype, key, ts);
            // Clamps the list position into 0..Count so Insert cannot throw: with four children,
            // position -3 becomes 0 and position 10 becomes 4.
            int listPos = Math.Min(Math.Max(position, 0), _Tools.Count);
            _Tools.Insert(listPos, tool);
            Collection<ToolBase> instances = _CustomMenu.utmInsertToolToPopupTool(parentKey, childKey, position);
            _ToolInstances.Insert(listPos, instances);
            return tool;
        }

        /// <summary>
        /// Builds a new child with the key, type and state of the given tool instead of adding that
        /// object; the caller gets no handle to the new child.
        /// </summary>
        public void AddTool(ICustomTool ct)
        {
            AddTool(ct.Key, ct.ToolType, ct.ToolState);
        }

        public void InsertTool(ICustomTool ct, int position)
        {
            InsertTool(ct.Key, ct.ToolType, ct.ToolState, position);
        }

        /// <summary>
        /// Out-of-range indices are ignored. A nested popup is emptied first, one child at a time
        /// from index 0, so its own children leave the toolbar and the menu before it does; then
        /// the child leaves this popup, both lists and finally the menu's registry by plain key.
        /// </summary>
        public void RemoveTool(int index)
        {
            if (index < 0 || index >= _Tools.Count)
                return;

            CustomTool tool = _Tools[index];
            if (tool.ToolType == CustomToolType.PopupTool)
            {
                while (tool.ToolCount > 0)
                    tool.RemoveTool(0);
            }

            string parentKey = _CustomMenu.CreateCustomKey(_Key);
            _CustomMenu.utmRemoveToolFromPopupTool(parentKey, index);
            _Tools.RemoveAt(index);
            _ToolInstances.RemoveAt(index);
            _CustomMenu.RemoveTool(tool.Key);
        }

        public ICustomTool GetTool(int index)
        {
            if (index < 0 || index >= _Tools.Count)
                return null;
            return _Tools[index];
        }

        public int ToolCount
        {
            get { return _Tools.Count; }
        }

        /// <summary>
        /// -1 marks a tool that is not a combo box, which keeps it apart from a combo box that has
        /// zero values.
        /// </summary>
        public int ValueCount
        {
            get
            {
                if (ToolType == CustomToolType.ComboBoxTool)
                    return _CustomMenu.utmGetValueCount(CustomKey);
                return -1;
            }
        }

        /// <summary>
        /// Null for any tool that is not a combo box.
        /// </summary>
        public object Value
        {
            get
            {
                if (_ToolType == CustomToolType.ComboBoxTool)
                    return _CustomMenu.utmGetValue(CustomKey);
                return null;
            }
        }

        /// <summary>
        /// Non-combo tools read null and ignore writes, so a null here does not mean an empty list.
        /// </summary>
        public object[] DataValues
        {
            get
            {
                if (_ToolType == CustomToolType.ComboBoxTool)
                    return _CustomMenu.utmGetDataValues(CustomKey);
                return null;
            }
            set
            {
                if (_ToolType == CustomToolType.ComboBoxTool)
                    _CustomMenu.utmSetDataValues(CustomKey, value);
            }
        }

        public string Key
        {
            get { return _Key; }
        }

        public CustomToolType ToolType
        {
            get { return _ToolType; }
        }

        public bool Enabled
        {
            get { return _CustomMenu.utmToolProps_GetEnabled(CustomKey); }
            // Disabling is also registered with the main menu controller under the custom key, and
            // enabling clears that registration, before the tool's own Enabled property changes.
            set
            {
                string customKey = CustomKey;
                IntrinsicMenuController controller = GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.Main);
                if (!value)
                    controller.DisableTool(customKey);
                else
                    controller.ResetToolDisabled(customKey);
                _CustomMenu.utmToolProps_SetEnabled(customKey, value);
            }
        }

        public bool Checked
        {
            get { return _CustomMenu.utmToolProps_GetChecked(CustomKey); }
            set { _CustomMenu.utmToolProps_SetChecked(CustomKey, value); }
        }

        public bool Visible
        {
            get { return _CustomMenu.utmToolProps_GetVisible(CustomKey); }
            set { _CustomMenu.utmToolProps_SetVisible(CustomKey, value); }
        }

        public string TooltipText
        {
            get { return _CustomMenu.utmToolProps_GetTooltipText(CustomKey); }
            set { _CustomMenu.utmToolProps_SetTooltipText(CustomKey, value); }
        }

        public string TooltipTitle
        {
            get { return _CustomMenu.utmToolProps_GetTooltipTitle(CustomKey); }
            set { _CustomMenu.utmToolProps_SetTooltipTitle(CustomKey, value); }
        }

        public string TooltipDescription
        {
            get { return _CustomMenu.utmToolProps_GetTooltipTitle(CustomKey); }
            set { _CustomMenu.utmToolProps_SetTooltipTitle(CustomKey, value); }
        }

        public string Text
        {
            get { return _CustomMenu.utmToolProps_GetText(CustomKey); }
            set { _CustomMenu.utmToolProps_SetText(CustomKey, value); }
        }

        public System.Windows.Forms.Shortcut Shortcut
        {
            get { return _CustomMenu.utmToolProps_GetShortcut(CustomKey); }
            set { _CustomMenu.utmToolProps_SetShortcut(CustomKey, value); }
        }

        public System.Drawing.Image Image
        {
            get { return _CustomMenu.utmToolProps_GetImage(CustomKey); }
            set { _CustomMenu.utmToolProps_SetImage(CustomKey, value); }
        }

        /// <summary>
        /// Only combo boxes have a width here; other types read -1 and ignore writes.
        /// </summary>
        public int Width
        {
            get
            {
                if (ToolType == CustomToolType.ComboBoxTool)
                    return _CustomMenu.utmToolProps_GetWidth(CustomKey);
                return -1;
            }
            set
            {
                if (ToolType == CustomToolType.ComboBoxTool)
                    _CustomMenu.utmToolProps_SetWidth(CustomKey, value);
            }
        }

        public System.Drawing.Image LargeImage
        {
            get { return _CustomMenu.utmToolProps_GetLargeImage(CustomKey); }
            set { _CustomMenu.utmToolProps_SetLargeImage(CustomKey, value); }
        }

        /// <summary>
        /// Stored on the toolbar under the custom key, which is why AddTool(ICustomTool) can copy
        /// it from one tool to a new one.
        /// </summary>
        public MenuToolState ToolState
        {
            get { return _CustomMenu.utmToolProps_GetState(CustomKey); }
            set { _CustomMenu.utmToolProps_SetState(CustomKey, value); }
        }

        public string Category
        {
            get { return _CustomMenu.utmToolProps_GetCategory(CustomKey); }
            set { _CustomMenu.utmToolProps_SetCategory(CustomKey, value); }
        }

        /// <summary>
        /// Looks only at the child's first instance. It returns false when this is not a popup,
        /// when the index is out of range, or when that first instance is missing or has no
        /// instance properties.
        /// </summary>
        public bool IsSeparatorVisibleBeforeTool(int index)
        {
            if (_ToolType != CustomToolType.PopupTool)
                return false;
            if (index < 0 || index >= _ToolInstances.Count)
                return false;

            Collection<ToolBase> instances = _ToolInstances[index];
            return instances.Count > 0
                && instances[0].InstanceProps != null
                && instances[0].InstanceProps.IsFirstInGroup;
        }

        /// <summary>
        /// Sets the flag on every instance of the child, so each place the child appears shows or
        /// hides the separator together; instances without instance properties are skipped.
        /// </summary>
        public void ShowSeparatorBeforeTool(int index, bool show)
        {
            if (_ToolType != CustomToolType.PopupTool)
                return;
            if (index < 0 || index >= _ToolInstances.Count)
                return;

            foreach (ToolBase instance in _ToolInstances[index])
            {
                if (instance.InstanceProps != null)
                    instance.InstanceProps.IsFirstInGroup = show;
            }
        }

        /// <summary>
        /// Does nothing unless the tool is a combo box.
        /// </summary>
        public void ClearValueList()
        {
            if (_ToolType == CustomToolType.ComboBoxTool)
                _CustomMenu.utmClearValueList(CustomKey);
        }
    }
}
