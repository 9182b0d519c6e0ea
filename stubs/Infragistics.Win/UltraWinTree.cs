// Stand-in for the Infragistics WinForms library (namespace Infragistics.Win.UltraWinTree: the tree of
// nodes with its overrides, selection, label editing and cells), written from the program's calls on
// the plain Windows Forms TreeView. Each UltraTreeNode owns a TreeNode that shows it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Shared;

namespace Infragistics.Win.UltraWinTree
{
    public enum AllowAutoDragExpand { Default, Yes, No, ExpandOnDragHover, ExpandOnDragHoverWhenExpansionIndicatorVisible }
    public enum NodeConnectorStyle { Default, None, Dotted, Solid, Dashed, Inset }
    public enum NodeDoubleClickAction { Default, None, ToggleExpansion, ToggleCheckbox }
    public enum NodeStyle { Default, Standard, CheckBox, CheckBoxTriState, OptionButton, HideIfNotDataBound, OwnerDraw }
    public enum ScrollBounds { Default, ScrollToFill, ScrollToLastItem }
    public enum Scrollbar { Default, Automatic, Both, ShowIfNeeded, Show, Hide }
    public enum SelectType { Default, None, Single, SingleAutoDrag, Extended, ExtendedAutoDrag }
    public enum SortType { Default, None, Ascending, Descending }
    public enum ViewStyle { Default, Standard, OutlookExpress, Grid, FreeForm }
    public enum ShowExpansionIndicator { Default, Always, Never, CheckOnDisplay, CheckOnExpand }
    public enum NodeLayoutLabelPosition { Default, None, Top, Left, LabelOnly }

    // ---------------------------------------------------------------- events
    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(UltraTreeNode node) { TreeNode = node; }
        public UltraTreeNode TreeNode { get; private set; }
    }
    public class CancelableNodeEventArgs : CancelEventArgs
    {
        public CancelableNodeEventArgs(UltraTreeNode node) { TreeNode = node; }
        public UltraTreeNode TreeNode { get; private set; }
    }
    public class SelectEventArgs : EventArgs
    {
        public SelectEventArgs(SelectedNodesCollection newSelections) { NewSelections = newSelections; }
        public SelectedNodesCollection NewSelections { get; private set; }
    }
    public class BeforeSelectEventArgs : CancelEventArgs
    {
        public BeforeSelectEventArgs(SelectedNodesCollection newSelections) { NewSelections = newSelections; }
        public SelectedNodesCollection NewSelections { get; private set; }
    }
    public class ValidateLabelEditEventArgs : CancelEventArgs
    {
        public ValidateLabelEditEventArgs(UltraTreeNode node, string text) { Node = node; LabelEditText = text; }
        public UltraTreeNode Node { get; private set; }
        public string LabelEditText { get; set; }
        public bool StayInEditMode { get; set; }
    }
    public class AfterCellExitEditModeEventArgs : EventArgs
    {
        public AfterCellExitEditModeEventArgs(UltraTreeNode node, UltraTreeNodeCell cell) { Node = node; Cell = cell; }
        public UltraTreeNode Node { get; private set; }
        public UltraTreeNodeCell Cell { get; private set; }
    }
    public class TreeScrollEventArgs : EventArgs { }

    public delegate void AfterNodeChangedEventHandler(object sender, NodeEventArgs e);
    public delegate void BeforeNodeChangedEventHandler(object sender, CancelableNodeEventArgs e);
    public delegate void AfterNodeSelectEventHandler(object sender, SelectEventArgs e);
    public delegate void BeforeNodeSelectEventHandler(object sender, BeforeSelectEventArgs e);
    public delegate void ValidateLabelEditEventHandler(object sender, ValidateLabelEditEventArgs e);
    public delegate void AfterCellExitEditModeEventHandler(object sender, AfterCellExitEditModeEventArgs e);
    public delegate void TreeScrollEventHandler(object sender, TreeScrollEventArgs e);

    // ---------------------------------------------------------------- overrides and columns
    /// <summary>Settings of a tree, a node or the nodes of a collection; the nearest set value wins.</summary>
    public class Override : SubObjectBase
    {
        Appearance _node, _expanded, _selected;
        public AllowAutoDragExpand AllowAutoDragExpand { get; set; }
        public DefaultableBoolean AllowCopy { get; set; }
        public DefaultableBoolean AllowCut { get; set; }
        public DefaultableBoolean AllowDelete { get; set; }
        public DefaultableBoolean AllowPaste { get; set; }
        public DefaultableBoolean LabelEdit { get; set; }
        public DefaultableBoolean ReserveImageSpace { get; set; }
        public DefaultableBoolean ReserveCheckBoxSpace { get; set; }
        public SelectType SelectionType { get; set; }
        public NodeStyle NodeStyle { get; set; }
        public SortType Sort { get; set; }
        public IComparer SortComparer { get; set; }
        public NodeDoubleClickAction NodeDoubleClickAction { get; set; }
        public ShowExpansionIndicator ShowExpansionIndicator { get; set; }
        public int NodeSpacingBefore { get; set; }
        public int NodeSpacingAfter { get; set; }
        public UltraTreeColumnSet ColumnSet { get; set; }
        public Appearance NodeAppearance { get { if (_node == null) _node = new Appearance(); return _node; } set { _node = value; } }
        public Appearance ExpandedNodeAppearance { get { if (_expanded == null) _expanded = new Appearance(); return _expanded; } set { _expanded = value; } }
        public Appearance SelectedNodeAppearance { get { if (_selected == null) _selected = new Appearance(); return _selected; } set { _selected = value; } }
        internal Appearance NodeAppearanceIfSet { get { return _node; } }
        internal Appearance ExpandedNodeAppearanceIfSet { get { return _expanded; } }
    }

    public class UltraTreeNodeColumn : KeyedSubObjectBase
    {
        public UltraTreeNodeColumn() { }
        public UltraTreeNodeColumn(string key) { Key = key; }
        public string Text { get; set; }
        public DefaultableBoolean AllowCellEdit { get; set; }
        public Type DataType { get; set; }
        Appearance _cellAppearance;
        public Appearance CellAppearance { get { if (_cellAppearance == null) _cellAppearance = new Appearance(); return _cellAppearance; } set { _cellAppearance = value; } }
        public object Editor { get; set; }
        public UltraTreeNodeColumnLayoutInfo LayoutInfo { get; } = new UltraTreeNodeColumnLayoutInfo();
    }

    public class Insets { public int Left { get; set; } public int Top { get; set; } public int Right { get; set; } public int Bottom { get; set; } }
    public class UltraTreeNodeColumnLayoutInfo
    {
        public Size PreferredCellSize { get; set; }
        public Size MinimumCellSize { get; set; }
        public Insets CellInsets { get; } = new Insets();
    }

    public class UltraTreeNodeColumnsCollection : KeyedSubObjectsCollectionBase
    {
        public UltraTreeNodeColumn this[int index] { get { return (UltraTreeNodeColumn)List[index]; } }
        public UltraTreeNodeColumn this[string key] { get { return (UltraTreeNodeColumn)GetItem(key); } }
        public UltraTreeNodeColumn Add(string key) { UltraTreeNodeColumn c = new UltraTreeNodeColumn(key); List.Add(c); return c; }
        public UltraTreeNodeColumn Add(UltraTreeNodeColumn column) { List.Add(column); return column; }
        public void AddRange(UltraTreeNodeColumn[] columns) { List.AddRange(columns); }
        public void Remove(UltraTreeNodeColumn column) { List.Remove(column); }
        public void Clear() { List.Clear(); }
        public new SubObjectEnumerator<UltraTreeNodeColumn> GetEnumerator() { return new SubObjectEnumerator<UltraTreeNodeColumn>(Typed<UltraTreeNodeColumn>()); }
    }

    /// <summary>The columns of the cells a node shows.</summary>
    public class UltraTreeColumnSet : KeyedSubObjectBase
    {
        Appearance _cell;
        public UltraTreeColumnSet() { Columns = new UltraTreeNodeColumnsCollection(); }
        public UltraTreeColumnSet(string key) : this() { Key = key; }
        public UltraTreeNodeColumnsCollection Columns { get; private set; }
        public Appearance CellAppearance { get { if (_cell == null) _cell = new Appearance(); return _cell; } set { _cell = value; } }
        public NodeLayoutLabelPosition LabelPosition { get; set; }
        public DefaultableBoolean AllowCellEdit { get; set; }
    }

    public class UltraTreeColumnSettings
    {
        public UltraTreeColumnSet RootColumnSet { get; set; }
        public DefaultableBoolean AllowCellEdit { get; set; }
    }

    /// <summary>The value of a node in one column.</summary>
    public class UltraTreeNodeCell
    {
        readonly UltraTreeNode _node;
        object _value;
        internal UltraTreeNodeCell(UltraTreeNode node, UltraTreeNodeColumn column) { _node = node; Column = column; }
        public UltraTreeNodeColumn Column { get; private set; }
        public object Value { get { return _value; } set { _value = value; _node.CellsChanged(); } }
        Appearance _appearance;
        public Appearance Appearance { get { if (_appearance == null) _appearance = new Appearance(); return _appearance; } set { _appearance = value; } }
        /// <summary>The cell's element while its node is shown: an image cell's is the node's image, a text cell's the node's text.</summary>
        public UltraTreeNodeCellUIElement UIElement
        {
            get
            {
                UIElement n = _node.UIElement;
                if (n == null) return null;
                UIElementsCollection area = n.ChildElements[0].ChildElements;
                return new UltraTreeNodeCellUIElement(n, this, (_value is Image ? area[0] : area[area.Count - 1]).Rect);
            }
        }
        public string Text { get { return _value == null ? "" : _value.ToString(); } }
        public bool IsInEditMode { get { return _node.IsEditing && _node.EditingCell == this; } }
        public DefaultableBoolean AllowEdit { get; set; }
        public void Activate() { _node.ActivateCell(Column); }
        public void EndEdit(bool cancel) { _node.EndEdit(cancel); }
    }

    public class UltraTreeNodeCellsCollection
    {
        readonly UltraTreeNode _node;
        readonly List<UltraTreeNodeCell> _cells = new List<UltraTreeNodeCell>();
        internal UltraTreeNodeCellsCollection(UltraTreeNode node) { _node = node; }
        internal IEnumerable<UltraTreeNodeCell> All { get { return _cells; } }
        public bool Exists(string key)
        {
            if (_cells.Any(x => string.Equals(x.Column.Key, key, StringComparison.OrdinalIgnoreCase))) return true;
            UltraTreeColumnSet set = _node.DataColumnSetResolved;
            return set != null && set.Columns.Exists(key);
        }
        public int Count { get { return _cells.Count; } }
        public UltraTreeNodeCell this[UltraTreeNodeColumn column] { get { return this[column.Key]; } }
        public UltraTreeNodeCell this[string key]
        {
            get
            {
                UltraTreeNodeCell c = _cells.FirstOrDefault(x => string.Equals(x.Column.Key, key, StringComparison.OrdinalIgnoreCase));
                if (c != null) return c;
                UltraTreeColumnSet set = _node.DataColumnSetResolved;
                UltraTreeNodeColumn col = set != null && set.Columns.Exists(key) ? set.Columns[key] : new UltraTreeNodeColumn(key);
                c = new UltraTreeNodeCell(_node, col);
                _cells.Add(c);
                return c;
            }
        }
    }

    public class UltraTreeNodeCellUIElement : UIElement
    {
        internal UltraTreeNodeCellUIElement(UIElement parent, UltraTreeNodeCell cell, Rectangle rect) : base(parent) { Cell = cell; Rect = rect; }
        public UltraTreeNodeCell Cell { get; private set; }
        public Rectangle ClipRect { get { return Rect; } }
    }

    public class NodeSelectableAreaUIElement : UIElement
    {
        internal NodeSelectableAreaUIElement(UIElement parent, Rectangle rect) : base(parent) { Rect = rect; }
    }


    // ---------------------------------------------------------------- nodes
    public class SelectedNodesCollection : IEnumerable
    {
        internal readonly List<UltraTreeNode> List = new List<UltraTreeNode>();
        public SelectedNodesCollection() { }
        internal SelectedNodesCollection(IEnumerable<UltraTreeNode> nodes) { List.AddRange(nodes); }
        public int Count { get { return List.Count; } }
        public UltraTreeNode this[int index] { get { return List[index]; } }
        public bool Contains(UltraTreeNode node) { return List.Contains(node); }
        public UltraTreeNode[] ToArray() { return List.ToArray(); }
        internal UltraTree Tree;
        /// <summary>Unselects all nodes.</summary>
        public void Clear() { if (Tree != null) Tree.ClearSelection(); else List.Clear(); }
        public void SortByPosition() { List.Sort((a, b) => a.VisibleOrder.CompareTo(b.VisibleOrder)); }
        public SubObjectEnumerator<UltraTreeNode> GetEnumerator() { return new SubObjectEnumerator<UltraTreeNode>(List); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The child nodes of a node or the root nodes of a tree.</summary>
    public class TreeNodesCollection : IEnumerable
    {
        readonly List<UltraTreeNode> _list = new List<UltraTreeNode>();
        internal readonly UltraTreeNode ParentNode;
        internal readonly UltraTree Tree;
        Override _override;
        internal TreeNodesCollection(UltraTree tree, UltraTreeNode parent) { Tree = tree; ParentNode = parent; }

        internal UltraTree TreeResolved { get { return Tree ?? (ParentNode == null ? null : ParentNode.Control); } }
        TreeNodeCollection Shown
        {
            get
            {
                if (ParentNode != null) return ParentNode.TN.Nodes;
                return Tree == null ? null : Tree.BaseNodes;
            }
        }

        public Override Override { get { if (_override == null) _override = new Override(); return _override; } set { _override = value; } }
        internal Override OverrideIfSet { get { return _override; } }
        public int Count { get { return _list.Count; } }
        public UltraTreeNode this[int index] { get { return _list[index]; } }
        public UltraTreeNode this[string key] { get { return _list.FirstOrDefault(n => n.Key == key); } }
        public bool Exists(string key) { return _list.Any(n => n.Key == key); }
        public int IndexOf(UltraTreeNode node) { return _list.IndexOf(node); }
        public bool Contains(UltraTreeNode node) { return _list.Contains(node); }

        public UltraTreeNode Add() { return Add(new UltraTreeNode()); }
        public UltraTreeNode Add(string key) { return Add(new UltraTreeNode(key)); }
        public UltraTreeNode Add(string key, string text) { return Add(new UltraTreeNode(key, text)); }
        public UltraTreeNode Add(UltraTreeNode node) { Insert(_list.Count, node); return node; }
        public UltraTreeNode Insert(int index, string key) { UltraTreeNode n = new UltraTreeNode(key); Insert(index, n); return n; }
        public UltraTreeNode Insert(int index, string key, string text) { UltraTreeNode n = new UltraTreeNode(key, text); Insert(index, n); return n; }
        public void AddRange(UltraTreeNode[] nodes) { foreach (UltraTreeNode n in nodes) Add(n); }

        /// <summary>Puts a node at a position (it leaves its former collection); sorted collections keep their order.</summary>
        public void Insert(int index, UltraTreeNode node)
        {
            if (node.ParentCollection != null) node.ParentCollection.Detach(node);
            index = Math.Min(Math.Max(index, 0), _list.Count);
            SortType sort = SortResolved;
            if (sort == SortType.Ascending || sort == SortType.Descending)
            {
                index = 0;
                while (index < _list.Count && Compare(_list[index], node, sort) <= 0) index++;
            }
            _list.Insert(index, node);
            node.ParentCollection = this;
            TreeNodeCollection shown = Shown;
            if (shown != null) shown.Insert(index, node.TN);
            UltraTree t = TreeResolved;
            if (t != null) t.Attach(node);
        }

        SortType SortResolved
        {
            get
            {
                if (_override != null && _override.Sort != SortType.Default) return _override.Sort;
                UltraTree t = TreeResolved;
                return t == null ? SortType.Default : t.Override.Sort;
            }
        }

        static int Compare(UltraTreeNode a, UltraTreeNode b, SortType sort)
        {
            int c = string.Compare(a.Text, b.Text, StringComparison.CurrentCultureIgnoreCase);
            return sort == SortType.Descending ? -c : c;
        }

        /// <summary>Puts the nodes (and those below them) in the order of the resolved sort and comparer again.</summary>
        internal void RefreshSort()
        {
            SortType sort = SortResolved;
            if (sort == SortType.Ascending || sort == SortType.Descending)
            {
                UltraTree t = TreeResolved;
                IComparer cmp = _override != null && _override.SortComparer != null ? _override.SortComparer : (t == null ? null : t.Override.SortComparer);
                int[] order = Enumerable.Range(0, _list.Count).ToArray();
                UltraTreeNode[] nodes = _list.ToArray();
                Array.Sort(order, (x, y) =>
                {
                    int c = cmp != null ? cmp.Compare(nodes[x], nodes[y]) * (sort == SortType.Descending ? -1 : 1) : Compare(nodes[x], nodes[y], sort);
                    return c != 0 ? c : x.CompareTo(y);
                });
                List<UltraTreeNode> sorted = order.Select(i => nodes[i]).ToList();
                _list.Clear();
                _list.AddRange(sorted);
                TreeNodeCollection shown = Shown;
                if (shown != null)
                    for (int i = 0; i < _list.Count; i++)
                        if (i >= shown.Count || shown[i] != _list[i].TN) { _list[i].TN.Remove(); shown.Insert(i, _list[i].TN); }
            }
            foreach (UltraTreeNode n in _list) n.Nodes.RefreshSort();
        }

        internal void Detach(UltraTreeNode node)
        {
            if (!_list.Remove(node)) return;
            UltraTree t = TreeResolved;
            if (t != null) t.Detach(node);
            // The TreeView would select a neighbour of a removed selected node; removing a node
            // selects no other, so the node's highlight goes with it.
            if (t != null && t.SelectedNode == node.TN) t.SelectedNode = null;
            if (t != null) t.HideEditBox(node.TN);
            node.TN.Remove();
            node.ParentCollection = null;
        }

        public void Remove(UltraTreeNode node) { Detach(node); }
        public void RemoveAt(int index) { Detach(_list[index]); }
        public void Clear()
        {
            UltraTree t = TreeResolved;
            if (t != null) t.BeginUpdate();
            try { foreach (UltraTreeNode n in _list.ToArray()) Detach(n); }
            finally { if (t != null) t.EndUpdate(); }
        }
        public SubObjectEnumerator<UltraTreeNode> GetEnumerator() { return new SubObjectEnumerator<UltraTreeNode>(_list); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A node of the tree.</summary>
    public class UltraTreeNode : KeyedSubObjectBase
    {
        internal readonly TreeNode TN;
        internal TreeNodesCollection ParentCollection;
        internal UltraTreeNodeCell EditingCell;
        Override _override;
        UltraTreeNodeCellsCollection _cells;
        string _text;

        public UltraTreeNode() : this(null, null) { }
        public UltraTreeNode(string key) : this(key, null) { }
        public UltraTreeNode(string key, string text)
        {
            Key = key;
            _text = text;
            TN = new TreeNode(text ?? "") { Tag = this };
            Nodes = new TreeNodesCollection(null, this);
            LeftImages = new List<object>();
            RightImages = new List<object>();
            Visible = true;
        }

        public TreeNodesCollection Nodes { get; private set; }
        public UltraTree Control { get { return ParentCollection == null ? null : ParentCollection.TreeResolved; } }
        public UltraTreeNode Parent { get { return ParentCollection == null ? null : ParentCollection.ParentNode; } }
        public TreeNodesCollection ParentNodesCollection { get { return ParentCollection; } }
        public bool IsRootLevelNode { get { return ParentCollection != null && ParentCollection.ParentNode == null; } }
        public int Index { get { return ParentCollection == null ? -1 : ParentCollection.IndexOf(this); } }
        public int Level { get { return Parent == null ? 0 : Parent.Level + 1; } }
        public bool HasNodes { get { return Nodes.Count > 0; } }
        public List<object> LeftImages { get; private set; }
        public List<object> RightImages { get; private set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }

        public string Text
        {
            get { return _text ?? ""; }
            set { _text = value; TN.Text = value ?? ""; }
        }

        public Override Override { get { if (_override == null) _override = new Override(); UltraTree t = Control; if (t != null) t.UpdateLater(this); return _override; } set { _override = value; Refresh(); } }
        internal Override OverrideIfSet { get { return _override; } }

        public bool Expanded
        {
            get { return TN.IsExpanded; }
            set { if (value) TN.Expand(); else TN.Collapse(); }
        }
        public void ExpandAll() { TN.ExpandAll(); }
        public void CollapseAll() { TN.Collapse(false); }

        public bool Selected
        {
            get { UltraTree t = Control; return t != null && t.SelectedNodes.Contains(this); }
            set { UltraTree t = Control; if (t != null) t.SetSelected(this, value); }
        }

        /// <summary>Whether the node's own style (or its collection's) asks for a check box.</summary>
        internal bool AsksForCheckBox
        {
            get
            {
                Override o = _override != null && _override.NodeStyle != NodeStyle.Default ? _override : ParentCollection == null ? null : ParentCollection.OverrideIfSet;
                return o != null && UltraTree.ShowsCheckBox(o.NodeStyle);
            }
        }

        public CheckState CheckedState
        {
            get { return TN.Checked ? CheckState.Checked : CheckState.Unchecked; }
            set { TN.Checked = value == CheckState.Checked; }
        }

        public Rectangle Bounds { get { return TN.Bounds; } }
        public bool IsInView { get { return TN.IsVisible; } }
        public bool IsEditing { get { return TN.IsEditing; } }
        public void BringIntoView() { TN.EnsureVisible(); }
        public UltraTreeNode NextVisibleNode { get { return TN.NextVisibleNode == null ? null : TN.NextVisibleNode.Tag as UltraTreeNode; } }
        public UltraTreeNode PrevVisibleNode { get { return TN.PrevVisibleNode == null ? null : TN.PrevVisibleNode.Tag as UltraTreeNode; } }
        internal int VisibleOrder { get { int i = 0; for (TreeNode n = TN; n != null; n = n.PrevVisibleNode) i++; return i; } }

        /// <summary>The width of the node's text.</summary>
        public int TextWidth
        {
            get { UltraTree t = Control; return TextRenderer.MeasureText(Text, t == null ? System.Windows.Forms.Control.DefaultFont : t.Font).Width; }
        }
        public Size ImageSizeResolved { get { return ImageResolved == null ? Size.Empty : new Size(16, 16); } }

        /// <summary>The node's element (its bounds), while it is shown.</summary>
        public UIElement UIElement
        {
            get
            {
                UltraTree t = Control;
                if (t == null || !TN.IsVisible) return null;
                UIElement e = new UIElement(t, TN.Bounds, this);
                Rectangle r = TN.Bounds;
                // the selectable area: the node's image, then its left images (the program finds them by their place), then its text
                Size size = t.LeftImagesSize;
                int x = r.Left - t.ShownImageWidth - 3;
                NodeSelectableAreaUIElement area = new NodeSelectableAreaUIElement(e, Rectangle.FromLTRB(x, r.Top, r.Right, r.Bottom));
                e.ChildElements.Add(area);
                area.ChildElements.Add(new ImageUIElement(area, ImageResolved as Image) { Rect = new Rectangle(x, r.Top, size.Width, r.Height) });
                for (int i = 0; i < LeftImages.Count; i++)
                    area.ChildElements.Add(new ImageUIElement(area, LeftImages[i] as Image) { Rect = new Rectangle(x + size.Width * (i + 1), r.Top, size.Width, r.Height) });
                area.ChildElements.Add(new TextUIElement(area, Text) { Rect = r });
                return e;
            }
        }

        public UltraTreeColumnSet DataColumnSetResolved
        {
            get
            {
                for (UltraTreeNode n = this; n != null; n = n.Parent)
                {
                    if (n._override != null && n._override.ColumnSet != null) return n._override.ColumnSet;
                    TreeNodesCollection pc = n.ParentCollection;
                    if (pc != null && pc.OverrideIfSet != null && pc.OverrideIfSet.ColumnSet != null) return pc.OverrideIfSet.ColumnSet;
                }
                UltraTree t = Control;
                if (t == null) return null;
                return t.Override.ColumnSet ?? t.ColumnSettings.RootColumnSet;
            }
        }

        public UltraTreeNodeCellsCollection Cells { get { if (_cells == null) _cells = new UltraTreeNodeCellsCollection(this); return _cells; } }

        /// <summary>Shows the text values of the cells as the node's text, an image cell's value as its image.</summary>
        internal void CellsChanged()
        {
            string s = string.Join("  ", _cells.All.Where(c => c.Value != null && !(c.Value is Image)).Select(c => c.Text).ToArray());
            TN.Text = s.Length > 0 ? s : Text;
            Refresh();
        }

        public void ActivateCell(UltraTreeNodeColumn column) { UltraTree t = Control; if (t != null) t.ActiveNode = this; EditingCell = Cells[column.Key]; }
        public void BeginCellEdit(UltraTreeNodeColumn column) { ActivateCell(column); BeginEdit(); }

        /// <summary>Starts editing the node's text.</summary>
        public void BeginEdit()
        {
            UltraTree t = Control;
            if (t == null) return;
            t.EditAllowedOnce = true;
            t.BaseLabelEdit = true;
            TN.BeginEdit();
        }
        public void EndEdit(bool cancel) { if (TN.IsEditing) TN.EndEdit(cancel); }

        public void Remove() { if (ParentCollection != null) ParentCollection.Detach(this); }

        /// <summary>Moves the node to a position of a nodes collection.</summary>
        public void Reposition(TreeNodesCollection nodes, int index)
        {
            bool selected = Selected;
            nodes.Insert(index, this);
            if (selected) Selected = true;
        }

        public bool IsActive { get { UltraTree t = Control; return t != null && t.ActiveNode == this; } }

        internal object ImageResolved
        {
            get
            {
                Appearance own = _override == null ? null : (Expanded ? _override.ExpandedNodeAppearanceIfSet : null) ?? _override.NodeAppearanceIfSet;
                if (own != null && own.Image != null) return own.Image;
                TreeNodesCollection pc = ParentCollection;
                Override o = pc == null ? null : pc.OverrideIfSet;
                Appearance col = o == null ? null : (Expanded ? o.ExpandedNodeAppearanceIfSet : null) ?? o.NodeAppearanceIfSet;
                if (col != null && col.Image != null) return col.Image;
                UltraTree t = Control;
                Appearance tree = t == null ? null : (Expanded ? t.Override.ExpandedNodeAppearanceIfSet : null) ?? t.Override.NodeAppearanceIfSet;
                if (tree != null && tree.Image != null) return tree.Image;
                // a node without an image of its own shows that of its image cell
                return _cells == null ? null : _cells.All.Select(c => c.Value).OfType<Image>().FirstOrDefault();
            }
        }

        internal Appearance NodeAppearanceResolved
        {
            get
            {
                if (_override != null && _override.NodeAppearanceIfSet != null) return _override.NodeAppearanceIfSet;
                Override o = ParentCollection == null ? null : ParentCollection.OverrideIfSet;
                if (o != null && o.NodeAppearanceIfSet != null) return o.NodeAppearanceIfSet;
                UltraTree t = Control;
                return t == null ? null : t.Override.NodeAppearanceIfSet;
            }
        }

        /// <summary>Brings the shown node up to date with its image and colours.</summary>
        public void Refresh() { UltraTree t = Control; if (t != null) t.UpdateNode(this); }

        public override string ToString() { return Text; }
    }

    // ---------------------------------------------------------------- the tree
    /// <summary>A tree view of UltraTreeNodes.</summary>
    public class UltraTree : TreeView, ISupportInitialize
    {
        readonly Dictionary<string, UltraTreeNode> _byKey = new Dictionary<string, UltraTreeNode>();
        readonly ImageList _images = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
        // the list's images by their content (the program passes a new image of the same icon at each update of a node)
        readonly Dictionary<string, string> _imageKeys = new Dictionary<string, string>();
        // the check boxes of single nodes (unticked, ticked), shown as their state images while the tree has no check boxes of its own
        readonly ImageList _checkBoxes = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
        readonly SelectedNodesCollection _selected = new SelectedNodesCollection();
        // the selection cleared (or a highlighted node unselected, SetSelected) takes the tree view's highlight: its selected node is the one shown selected
        internal void ClearSelection() { if (ChangeSelection(new List<UltraTreeNode>())) SelectedNode = null; }
        Override _override = new Override();
        Appearance _appearance;
        bool _internalSelect;
        bool _pressRefused;
        UltraTreeNode _clicked;
        internal bool EditAllowedOnce;
        // a click on the selected node starts its label edit once the double-click time has passed without a second click
        // and the button is up (a press held and dragged is no click)
        readonly Timer _editTimer = new Timer { Interval = SystemInformation.DoubleClickTime };
        TreeNode _editNode;
        const string BlankImage = "_blank";
        Size _imageSize = new Size(16, 16);

        public UltraTree()
        {
            Nodes = new TreeNodesCollection(this, null);
            _selected.Tree = this;
            ColumnSettings = new UltraTreeColumnSettings();
            base.ImageList = _images;
            _images.Images.Add(BlankImage, new Bitmap(16, 16));
            ImageKey = SelectedImageKey = BlankImage;
            foreach (ButtonState state in new[] { ButtonState.Flat, ButtonState.Flat | ButtonState.Checked })
            {
                Bitmap box = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(box)) ControlPaint.DrawCheckBox(g, 2, 2, 13, 13, state);
                _checkBoxes.Images.Add(box);
            }
            StateImageList = _checkBoxes;
            HideSelection = false;
            _editTimer.Tick += delegate { if ((MouseButtons & MouseButtons.Left) != 0) return; _editTimer.Stop(); if (_editNode == SelectedNode) _editNode.BeginEdit(); };
        }

        internal TreeNodeCollection BaseNodes { get { return base.Nodes; } }
        internal bool BaseLabelEdit { get { return base.LabelEdit; } set { base.LabelEdit = value; } }

        public new TreeNodesCollection Nodes { get; private set; }
        public UltraTreeColumnSettings ColumnSettings { get; private set; }
        public Override Override { get { return _override; } set { _override = value ?? new Override(); ApplyOverride(); } }
        public new ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public DefaultableBoolean DrawsFocusRect { get; set; }
        public ViewStyle ViewStyle { get; set; }
        public ScrollBounds ScrollBounds { get; set; }
        public Scrollbar Scrollbars { get; set; }
        public Color NodeConnectorColor { get { return LineColor; } set { LineColor = value; } }
        public NodeConnectorStyle NodeConnectorStyle
        {
            get { return ShowLines ? NodeConnectorStyle.Dotted : NodeConnectorStyle.None; }
            set { ShowLines = value != NodeConnectorStyle.None; }
        }
        /// <summary>When the scroll bars show.</summary>
        public new Scrollbar Scrollable
        {
            get { return base.Scrollable ? Scrollbar.ShowIfNeeded : Scrollbar.Hide; }
            set { base.Scrollable = value != Scrollbar.Hide; }
        }
        /// <summary>The size of a node's image and of each of its left images.</summary>
        public Size LeftImagesSize
        {
            get { return _imageSize; }
            set { if (value.Width > 0 && value.Height > 0) { _imageSize = value; FitImages(); } }
        }
        public Size RightImagesSize { get { return _imageSize; } }
        internal int ShownImageWidth { get { return _images.ImageSize.Width; } }

        /// <summary>The list's images show a node's image and then its left images, left of its text: they are as wide as the most of them.</summary>
        void FitImages()
        {
            Size size = new Size(_imageSize.Width * (1 + _byKey.Values.Select(n => n.LeftImages.Count).DefaultIfEmpty().Max()), _imageSize.Height);
            if (size == _images.ImageSize) return;
            _images.ImageSize = size;      // this empties the list: fill it again
            _images.Images.Clear();
            _imageKeys.Clear();
            _images.Images.Add(BlankImage, new Bitmap(size.Width, size.Height));
            foreach (UltraTreeNode n in _byKey.Values.ToArray()) UpdateNode(n);
        }
        /// <summary>Space between a node's image and its text; the tree view keeps its own fixed spacing.</summary>
        public int ImagePadding { get; set; }

        public new UIElementBorderStyle BorderStyle
        {
            get { return base.BorderStyle == System.Windows.Forms.BorderStyle.None ? UIElementBorderStyle.None : UIElementBorderStyle.Solid; }
            set { base.BorderStyle = value == UIElementBorderStyle.None ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; }
        }

        public Appearance Appearance
        {
            get { if (_appearance == null) _appearance = new Appearance { BackColor = SystemColors.Window }; return _appearance; }
            set { _appearance = value; if (value != null) value.ApplyTo(this); }
        }

        public new event AfterNodeSelectEventHandler AfterSelect;
        public new event BeforeNodeSelectEventHandler BeforeSelect;
        public new event AfterNodeChangedEventHandler AfterExpand;
        public new event BeforeNodeChangedEventHandler BeforeExpand;
        public new event AfterNodeChangedEventHandler AfterCollapse;
        public new event BeforeNodeChangedEventHandler BeforeCollapse;
        public new event AfterNodeChangedEventHandler AfterCheck;
        public new event BeforeNodeChangedEventHandler BeforeLabelEdit;
        public new event AfterNodeChangedEventHandler AfterLabelEdit;
        public event ValidateLabelEditEventHandler ValidateLabelEdit;
        public event AfterNodeChangedEventHandler AfterActivate;
        public event AfterCellExitEditModeEventHandler AfterCellExitEditMode;
        public event EventHandler SelectionDragStart;
        public event TreeScrollEventHandler Scroll;

        /// <summary>Draws the tree again with the nodes' images as they are now (the program paints on an image cell's value).</summary>
        public override void Refresh() { foreach (UltraTreeNode n in _byKey.Values.ToArray()) UpdateNode(n); base.Refresh(); }

        /// <summary>Sorts all nodes again by their collections' sort settings and comparers.</summary>
        public void RefreshSort() { BeginUpdate(); try { Nodes.RefreshSort(); } finally { EndUpdate(); } }

        public void BeginInit() { BeginUpdate(); }
        public void EndInit() { EndUpdate(); ApplyOverride(); }

        // owner-drawn nodes keep their check box (the program ticks them and reads their check state)
        internal static bool ShowsCheckBox(NodeStyle ns) { return ns == NodeStyle.CheckBox || ns == NodeStyle.CheckBoxTriState || ns == NodeStyle.OwnerDraw; }

        void ApplyFlags()
        {
            bool check = ShowsCheckBox(_override.NodeStyle);
            if (CheckBoxes != check) CheckBoxes = check;
            bool edit = _override.LabelEdit == DefaultableBoolean.True;
            if (base.LabelEdit != edit) base.LabelEdit = edit;
        }

        void ApplyOverride()
        {
            ApplyFlags();
            if (_override.Sort == SortType.Ascending) TreeViewNodeSorter = Comparer<TreeNode>.Create((a, b) => string.Compare(a.Text, b.Text, StringComparison.CurrentCultureIgnoreCase));
            foreach (UltraTreeNode n in _byKey.Values.ToArray()) UpdateNode(n);
        }

        internal void Attach(UltraTreeNode node)
        {
            if (node.Parent == null) ApplyFlags();
            if (node.Key != null) _byKey[node.Key] = node;
            UpdateNode(node);
            foreach (UltraTreeNode c in node.Nodes) Attach(c);
        }

        internal void Detach(UltraTreeNode node)
        {
            if (node.Key != null) { UltraTreeNode k; if (_byKey.TryGetValue(node.Key, out k) && k == node) _byKey.Remove(node.Key); }
            _selected.List.Remove(node);
            foreach (UltraTreeNode c in node.Nodes) Detach(c);
        }

        readonly HashSet<UltraTreeNode> _later = new HashSet<UltraTreeNode>();

        /// <summary>Shows a node's look, which the program may change through its Override, once the program's handler has run.</summary>
        internal void UpdateLater(UltraTreeNode node)
        {
            if (!IsHandleCreated || !_later.Add(node) || _later.Count > 1) return;
            BeginInvoke((Action)delegate
            {
                foreach (UltraTreeNode n in _later.ToArray()) if (n.Control == this) UpdateNode(n);
                _later.Clear();
            });
        }

        /// <summary>Sets the shown node's image and colours from the resolved appearance.</summary>
        internal void UpdateNode(UltraTreeNode node)
        {
            if (node.LeftImages.Count != _images.ImageSize.Width / _imageSize.Width - 1) FitImages();
            object img = node.ImageResolved;
            Image image = img as Image;
            if (image == null && img is int && ImageList != null && (int)img >= 0 && (int)img < ImageList.Images.Count) image = ImageList.Images[(int)img];
            if (_images.ImageSize != _imageSize)
            {
                Bitmap all = new Bitmap(_images.ImageSize.Width, _images.ImageSize.Height);
                using (Graphics g = Graphics.FromImage(all))
                {
                    if (image != null) g.DrawImage(image, new Rectangle(Point.Empty, _imageSize));
                    for (int i = 0; i < node.LeftImages.Count; i++)
                        if (node.LeftImages[i] is Image) g.DrawImage((Image)node.LeftImages[i], new Rectangle(new Point(_imageSize.Width * (i + 1), 0), _imageSize));
                }
                image = all;
            }
            string key = BlankImage;
            string content = null;
            if (image != null) using (System.IO.MemoryStream m = new System.IO.MemoryStream()) { image.Save(m, System.Drawing.Imaging.ImageFormat.Png); content = Convert.ToBase64String(m.ToArray()); }
            if (image != null && !_imageKeys.TryGetValue(content, out key))
            {
                key = "i" + _imageKeys.Count;
                _images.Images.Add(key, image);
                _imageKeys[content] = key;
            }
            node.TN.ImageKey = key;
            node.TN.SelectedImageKey = key;
            // the tree view's check boxes are all or none: a node asking for its own shows it as its state image
            node.TN.StateImageIndex = node.AsksForCheckBox ? (node.TN.Checked ? 1 : 0) : -1;
            Appearance a = node.NodeAppearanceResolved;
            if (a != null)
            {
                // a node of a multiple selection keeps its highlight colours; a font reset by the program leaves the tree's font
                bool held = node.TN.BackColor == SystemColors.Highlight && _selected.Contains(node);
                if (!a.BackColor.IsEmpty && !held) node.TN.BackColor = a.BackColor;
                if (!a.ForeColor.IsEmpty && !held) node.TN.ForeColor = a.ForeColor;
                node.TN.NodeFont = a.FontData.IsSet ? a.FontData.CreateFont(Font) : null;
            }
        }

        SelectType SelectionTypeFor(UltraTreeNode node)
        {
            if (node != null && node.OverrideIfSet != null && node.OverrideIfSet.SelectionType != SelectType.Default) return node.OverrideIfSet.SelectionType;
            if (node != null && node.ParentCollection != null && node.ParentCollection.OverrideIfSet != null && node.ParentCollection.OverrideIfSet.SelectionType != SelectType.Default)
                return node.ParentCollection.OverrideIfSet.SelectionType;
            return _override.SelectionType;
        }

        bool IsExtended(UltraTreeNode node) { SelectType s = SelectionTypeFor(node); return s == SelectType.Extended || s == SelectType.ExtendedAutoDrag; }

        /// <summary>The selected nodes (several with the extended selection type and Ctrl).</summary>
        public SelectedNodesCollection SelectedNodes { get { return _selected; } }

        /// <summary>The node that has the focus.</summary>
        public UltraTreeNode ActiveNode
        {
            get { return SelectedNode == null ? null : SelectedNode.Tag as UltraTreeNode; }
            set
            {
                _internalSelect = true;
                try { SelectedNode = value == null ? null : value.TN; }
                finally { _internalSelect = false; }
            }
        }

        public new UltraTreeNode TopNode
        {
            get { return base.TopNode == null ? null : base.TopNode.Tag as UltraTreeNode; }
            set { base.TopNode = value == null ? null : value.TN; }
        }

        internal void SetSelected(UltraTreeNode node, bool selected)
        {
            List<UltraTreeNode> next = new List<UltraTreeNode>(_selected.List);
            if (selected) { if (!IsExtended(node)) next.Clear(); if (!next.Contains(node)) next.Add(node); }
            else next.Remove(node);
            bool changed = ChangeSelection(next);
            if (selected) ActiveNode = node;
            // the one node left selected takes the tree view's highlight (a group keeps its colours)
            else if (changed && (node.TN == SelectedNode || _selected.Count == 1)) ActiveNode = _selected.Count == 1 ? _selected[0] : null;
        }

        /// <summary>Changes the selection after BeforeSelect allowed it, then raises AfterSelect.</summary>
        bool ChangeSelection(List<UltraTreeNode> next)
        {
            if (next.SequenceEqual(_selected.List)) return true;
            if (SelectionTypeFor(next.Count > 0 ? next[0] : null) == SelectType.None && next.Count > 0) return false;
            BeforeSelectEventArgs b = new BeforeSelectEventArgs(new SelectedNodesCollection(next));
            if (BeforeSelect != null) BeforeSelect(this, b);
            if (b.Cancel) return false;
            foreach (UltraTreeNode n in _selected.List) { n.TN.BackColor = Color.Empty; n.TN.ForeColor = Color.Empty; UpdateNode(n); }
            _selected.List.Clear();
            _selected.List.AddRange(next);
            if (next.Count > 1)
                foreach (UltraTreeNode n in next) { n.TN.BackColor = SystemColors.Highlight; n.TN.ForeColor = SystemColors.HighlightText; }
            if (AfterSelect != null) AfterSelect(this, new SelectEventArgs(new SelectedNodesCollection(next)));
            return true;
        }

        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            base.OnBeforeSelect(e);
            UltraTreeNode node = e.Node == null ? null : e.Node.Tag as UltraTreeNode;
            if (node == null) return;
            if (_internalSelect && _selected.Contains(node)) return;
            List<UltraTreeNode> next = new List<UltraTreeNode>();
            if (IsExtended(node) && (ModifierKeys & Keys.Control) != 0 && !_internalSelect)
            {
                next.AddRange(_selected.List);
                if (next.Contains(node)) next.Remove(node); else next.Add(node);
            }
            else next.Add(node);
            // a node taken out of the selection (Ctrl) is not shown selected
            if (!ChangeSelection(next) || !next.Contains(node)) e.Cancel = true;
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            UltraTreeNode node = e.Node == null ? null : e.Node.Tag as UltraTreeNode;
            // the tree view draws its own selected node (grey without the focus), so it keeps its own colours
            if (node != null && _selected.List.Count > 1) { node.TN.BackColor = Color.Empty; node.TN.ForeColor = Color.Empty; UpdateNode(node); }
            if (node != null && AfterActivate != null) AfterActivate(this, new NodeEventArgs(node));
        }

        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            base.OnBeforeExpand(e);
            UltraTreeNode node = e.Node.Tag as UltraTreeNode;
            if (node == null || BeforeExpand == null) return;
            CancelableNodeEventArgs a = new CancelableNodeEventArgs(node);
            BeforeExpand(this, a);
            e.Cancel = a.Cancel;
        }

        protected override void OnAfterExpand(TreeViewEventArgs e)
        {
            base.OnAfterExpand(e);
            UltraTreeNode node = e.Node.Tag as UltraTreeNode;
            if (node == null) return;
            UpdateNode(node);
            if (AfterExpand != null) AfterExpand(this, new NodeEventArgs(node));
        }

        protected override void OnBeforeCollapse(TreeViewCancelEventArgs e)
        {
            base.OnBeforeCollapse(e);
            UltraTreeNode node = e.Node.Tag as UltraTreeNode;
            if (node == null || BeforeCollapse == null) return;
            CancelableNodeEventArgs a = new CancelableNodeEventArgs(node);
            BeforeCollapse(this, a);
            e.Cancel = a.Cancel;
        }

        protected override void OnAfterCollapse(TreeViewEventArgs e)
        {
            base.OnAfterCollapse(e);
            UltraTreeNode node = e.Node.Tag as UltraTreeNode;
            if (node == null) return;
            UpdateNode(node);
            if (AfterCollapse != null) AfterCollapse(this, new NodeEventArgs(node));
        }

        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            base.OnAfterCheck(e);
            UltraTreeNode node = e.Node.Tag as UltraTreeNode;
            if (node != null) UpdateNode(node);
            if (node != null && AfterCheck != null) AfterCheck(this, new NodeEventArgs(node));
        }

        protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e)
        {
            base.OnBeforeLabelEdit(e);
            _editNode = e.Node;
            UltraTreeNode node = e.Node.Tag as UltraTreeNode;
            if (node == null) return;
            bool allowed = EditAllowedOnce || LabelEditFor(node);
            EditAllowedOnce = false;
            if (!allowed) { e.CancelEdit = true; return; }
            if (BeforeLabelEdit != null)
            {
                CancelableNodeEventArgs a = new CancelableNodeEventArgs(node);
                BeforeLabelEdit(this, a);
                e.CancelEdit = a.Cancel;
            }
        }

        bool LabelEditFor(UltraTreeNode node)
        {
            if (node.OverrideIfSet != null && node.OverrideIfSet.LabelEdit != DefaultableBoolean.Default) return node.OverrideIfSet.LabelEdit == DefaultableBoolean.True;
            Override o = node.ParentCollection == null ? null : node.ParentCollection.OverrideIfSet;
            if (o != null && o.LabelEdit != DefaultableBoolean.Default) return o.LabelEdit == DefaultableBoolean.True;
            return _override.LabelEdit == DefaultableBoolean.True;
        }

        protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
        {
            base.OnAfterLabelEdit(e);
            base.LabelEdit = _override.LabelEdit == DefaultableBoolean.True;
            UltraTreeNode node = e.Node.Tag as UltraTreeNode;
            // a node removed from the tree while its edit box was open (its project closed) is not renamed when the box ends its edit later
            if (node == null || node.Control != this) return;
            UltraTreeNodeCell cell = node.EditingCell;
            node.EditingCell = null;
            if (e.Label != null)
            {
                ValidateLabelEditEventArgs v = new ValidateLabelEditEventArgs(node, e.Label);
                if (ValidateLabelEdit != null) ValidateLabelEdit(this, v);
                if (v.Cancel) { e.CancelEdit = true; if (v.StayInEditMode) BeginInvoke((MethodInvoker)node.BeginEdit); return; }
                e.CancelEdit = true;   // the node's text is set here (cells show through it)
                if (cell != null) cell.Value = v.LabelEditText;
                else node.Text = v.LabelEditText;
            }
            if (cell != null && AfterCellExitEditMode != null) AfterCellExitEditMode(this, new AfterCellExitEditModeEventArgs(node, cell));
            if (AfterLabelEdit != null) AfterLabelEdit(this, new NodeEventArgs(node));
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            // a drag of the selected node opens no edit box after it, nor selects the node pressed alone
            _editTimer.Stop();
            _clicked = null;
            base.OnItemDrag(e);
            if (SelectionDragStart != null && !_pressRefused) SelectionDragStart(this, EventArgs.Empty);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            TreeNode n = GetNodeAt(e.Location);
            // a right click selects the node under the mouse, as the tree's users expect
            if (e.Button == MouseButtons.Right)
            {
                if (n != null && !_selected.Contains(n.Tag as UltraTreeNode)) SelectedNode = n;
            }
            // a click on a node's own check box (its state image, left of its image) ticks or unticks it
            int imageLeft = n == null ? 0 : n.Bounds.Left - _images.ImageSize.Width - 3;
            if (e.Button == MouseButtons.Left && !CheckBoxes && n != null && n.StateImageIndex >= 0 && e.X >= imageLeft - 19 && e.X < imageLeft) n.Checked = !n.Checked;
            // a press selects the node (its images or text) under the mouse, as the tree's users expect, so a drag takes the node pressed
            // (with Ctrl it joins the selection); one in the selection keeps it (several nodes are dragged together). It is selected before
            // the tree view's press, which so leaves no selection of its own pending for the release (a drag's moves threw on it); a node
            // the tree refuses to select (BeforeSelect) stays pending there, so a press on it (left or right) drags nothing
            bool press = e.Button == MouseButtons.Left && n != null && !_selected.Contains(n.Tag as UltraTreeNode) && e.X >= imageLeft && e.X <= n.Bounds.Right;
            if (press) SelectedNode = n;
            _pressRefused = (press || e.Button == MouseButtons.Right && n != null) && !_selected.Contains(n.Tag as UltraTreeNode);
            bool labelEdit = base.LabelEdit;
            _editTimer.Stop();
            base.LabelEdit = false;
            base.OnMouseDown(e);
            base.LabelEdit |= labelEdit;
            // a click on the images or text of the selected node, which the press did not select
            bool onSelected = !press && e.Button == MouseButtons.Left && e.Clicks == 1 && n != null && n == SelectedNode && e.X >= imageLeft && e.X <= n.Bounds.Right;
            // the tree view would open the edit box at once on a click on the selected node (so a double click renamed it): the timer opens it,
            // though not on a click on its left images (the program's own buttons), nor on the press that selected it
            if (labelEdit && onSelected && _selected.Count < 2 && (e.X < imageLeft + _imageSize.Width || e.X >= n.Bounds.Left - 3)) { _editNode = n; _editTimer.Start(); }
            // the tree view selects nothing on a click on its own selected node: one of several selected is selected alone (taken out with Ctrl) at the release
            _clicked = onSelected && _selected.Count > 1 ? n.Tag as UltraTreeNode : null;
            // a click that ends a label edit: the tree view's end of the edit has handled the button-up before the tree marked
            // the clicked node and took the mouse, so the tree selects nothing on it and would keep the mouse (the next click
            // anywhere came to the tree); the node (its image or text) is selected here and the mouse let go
            if (e.Button == MouseButtons.Left && (MouseButtons & MouseButtons.Left) == 0)
            {
                Capture = false;
                if (n != null && n != SelectedNode && e.X >= imageLeft && e.X <= n.Bounds.Right) SelectedNode = n;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            UltraTreeNode node = _clicked;
            _clicked = null;
            if (node != null && _selected.Contains(node))
            {
                List<UltraTreeNode> next = (ModifierKeys & Keys.Control) != 0 ? _selected.List.Where(s => s != node).ToList() : new List<UltraTreeNode> { node };
                if (ChangeSelection(next) && !next.Contains(node)) ActiveNode = next[next.Count - 1];
            }
            base.OnMouseUp(e);
        }

        /// <summary>A click outside the tree ends the label edit: the edit box is hidden before it loses the focus, so the tree view's
        /// end of the edit neither takes the focus back nor handles that click's messages before the clicked control has them.</summary>
        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            _editTimer.Stop();
            TextBox box = Controls.OfType<TextBox>().FirstOrDefault();
            if (box == null || !box.Visible) return;
            TreeNode n = _editNode;
            box.Visible = false;
            BeginInvoke((MethodInvoker)delegate { if (n.IsEditing) n.EndEdit(false); });
        }

        // a node removed with its edit box open (or one above it: its project closed) takes the box along; the edit ends unrenamed
        internal void HideEditBox(TreeNode removed)
        {
            TextBox box = Controls.OfType<TextBox>().FirstOrDefault();
            for (TreeNode n = _editNode; box != null && n != null; n = n.Parent) if (n == removed) box.Visible = false;
        }

        protected override void OnNodeMouseDoubleClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseDoubleClick(e);
        }

        /// <summary>The node at a point of the control, or null.</summary>
        public UltraTreeNode GetNodeFromPoint(Point point) { TreeNode n = GetNodeAt(point); return n == null ? null : n.Tag as UltraTreeNode; }
        public UltraTreeNode GetNodeFromPoint(int x, int y) { return GetNodeFromPoint(new Point(x, y)); }

        /// <summary>The node with a key anywhere in the tree, or null.</summary>
        public UltraTreeNode GetNodeByKey(string key)
        {
            UltraTreeNode n;
            return key != null && _byKey.TryGetValue(key, out n) ? n : null;
        }

        public void ExpandAll(ExpandAllType type) { ExpandAll(); }
        public void CollapseAll(bool unused) { CollapseAll(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { _images.Dispose(); _checkBoxes.Dispose(); _editTimer.Dispose(); }
            base.Dispose(disposing);
        }
    }

    public enum ExpandAllType { Always, OnlyNodesWithChildren }
}
