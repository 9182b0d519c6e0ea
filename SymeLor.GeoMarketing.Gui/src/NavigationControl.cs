using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// The kinds of elements the navigation pane holds: the four built-in ones, and maps that
    /// plug-ins add (the data browser's navigation map, the district suggestion map).
    /// </summary>
    public enum NavigationElementType
    {
        Overview,
        MapControl,
        ProjectExplorer,
        TemplateExplorer,
        Map,
    }

    /// <summary>
    /// The navigation pane as plug-ins and the toolbar see it.
    /// </summary>
    public interface INavigation
    {
        event EventHandler NavigationStateChanged;
        int ElementCount { get; }
        void Add(Control control, string key, string caption, int position, Image image);
        void Remove(Control control);
        bool ContainsControl(Control control);
        void Expand(int index, bool expand);
        NavigationElementType GetElementType(int index);
        bool IsVisible(NavigationElementType elementType);
        void ToggleElementVisibility(NavigationElementType elementType);
        void SetExternalNavigationState(string state);
        void ResetExternalNavigationState();
        void SavePluginMdiChildSettings(bool resetState);
    }

    /// <summary>
    /// The navigation pane docked at the left of the main window: a stack of elements, each a
    /// caption bar over a control (overview, layer control, project and template explorer, and
    /// controls plug-ins add). A click on a caption bar collapses or expands its element; the
    /// expanded elements share the height. The visibility and expansion of the elements is the
    /// navigation state; a plug-in window may switch to a state of its own
    /// (SetExternalNavigationState) and back (ResetExternalNavigationState).
    /// </summary>
    internal class NavigationControl : UserControl, INavigation
    {
        private class Element
        {
            public string Key;
            public Control Control;
            public Button Header;
            public bool Expanded = true;
            public bool Visible = true;
        }

        private const int HEADER_HEIGHT = 24;

        private List<Element> _Elements = new List<Element>();

        /// <summary>
        /// Saved states by name: "" is the normal state, other names are external states.
        /// A state maps element keys to visible and expanded.
        /// </summary>
        private Dictionary<string, Dictionary<string, bool[]>> _States = new Dictionary<string, Dictionary<string, bool[]>>();

        private string _ExternalState = null;

        public event EventHandler NavigationStateChanged;

        public NavigationControl()
        {
            this.Name = "NavigationControl";
        }

        public int ElementCount
        {
            get { return _Elements.Count; }
        }

        public void Add(Control control, string key, string caption, int position, Image image)
        {
            Element el = new Element();
            el.Key = key;
            el.Control = control;
            el.Header = new Button();
            el.Header.FlatStyle = FlatStyle.Flat;
            el.Header.TextAlign = ContentAlignment.MiddleLeft;
            el.Header.ImageAlign = ContentAlignment.MiddleLeft;
            el.Header.TextImageRelation = TextImageRelation.ImageBeforeText;
            el.Header.Text = caption;
            el.Header.Image = image;
            el.Header.Click += new EventHandler(Handle_Header_Click);
            if (position < 0 || position > _Elements.Count)
                _Elements.Add(el);
            else
                _Elements.Insert(position, el);
            Controls.Add(el.Header);
            Controls.Add(control);
            control.Visible = true;
            PerformLayout();
        }

        public void Remove(Control control)
        {
            Element el = Find(control);
            if (el == null)
                return;
            _Elements.Remove(el);
            Controls.Remove(el.Header);
            Controls.Remove(control);
            el.Header.Dispose();
            PerformLayout();
        }

        public bool ContainsControl(Control control)
        {
            return Find(control) != null;
        }

        /// <summary>
        /// The key the control was added with; null for a control that is not an element.
        /// </summary>
        public string GetKey(Control control)
        {
            Element el = Find(control);
            return el == null ? null : el.Key;
        }

        /// <summary>
        /// Puts a control back into the element of the key, after another window (the full
        /// screen sidebar) borrowed it.
        /// </summary>
        public void AttachControl(string key, Control control)
        {
            foreach (Element el in _Elements)
            {
                if (el.Key == key)
                {
                    el.Control = control;
                    if (control.Parent != this)
                        Controls.Add(control);
                    PerformLayout();
                    return;
                }
            }
        }

        public string GetCaption(Control control)
        {
            Element el = Find(control);
            return el == null ? null : el.Header.Text;
        }

        public void SetCaption(Control control, string caption)
        {
            Element el = Find(control);
            if (el != null)
                el.Header.Text = caption;
        }

        public void Expand(int index, bool expand)
        {
            _Elements[index].Expanded = expand;
            StateChanged();
        }

        public NavigationElementType GetElementType(int index)
        {
            string key = _Elements[index].Key;
            if (key == RgNavigationElementKeys.Overview || key == RgNavigationElementKeys.MapOverview)
                return NavigationElementType.Overview;
            if (key == RgNavigationElementKeys.MapControl)
                return NavigationElementType.MapControl;
            if (key == RgNavigationElementKeys.ProjectExplorer)
                return NavigationElementType.ProjectExplorer;
            if (key == RgNavigationElementKeys.TemplateExplorer)
                return NavigationElementType.TemplateExplorer;
            return NavigationElementType.Map;
        }

        public bool IsVisible(NavigationElementType elementType)
        {
            for (int i = 0; i < _Elements.Count; i++)
            {
                if (GetElementType(i) == elementType && _Elements[i].Visible)
                    return true;
            }
            return false;
        }

        public void ToggleElementVisibility(NavigationElementType elementType)
        {
            bool visible = !IsVisible(elementType);
            for (int i = 0; i < _Elements.Count; i++)
            {
                if (GetElementType(i) == elementType)
                    _Elements[i].Visible = visible;
            }
            StateChanged();
        }

        /// <summary>
        /// Elements plug-ins added follow the enabled state of the GUI here; the built-in ones
        /// follow the Enabled of the whole pane.
        /// </summary>
        public void EnableLooseControls(bool enable)
        {
            foreach (Element el in _Elements)
            {
                if (!RgNavigationElementKeys.IsRgNavigationElement(el.Key))
                    el.Control.Enabled = enable;
            }
        }

        /// <summary>
        /// The project and template explorers and the layer control need an open project.
        /// </summary>
        public void SetCurrentState(int toolbarState)
        {
            bool projectLoaded = (toolbarState & Toolbar.tbsProjectLoaded) != 0;
            foreach (Element el in _Elements)
            {
                if (el.Key == RgNavigationElementKeys.ProjectExplorer || el.Key == RgNavigationElementKeys.MapControl)
                    el.Header.Enabled = projectLoaded;
            }
        }

        /// <summary>
        /// Switches to the named state of a plug-in window; the normal state is kept and comes
        /// back with ResetExternalNavigationState. A state seen before is restored.
        /// </summary>
        public void SetExternalNavigationState(string state)
        {
            if (_ExternalState == null)
                _States[""] = CaptureState();
            _ExternalState = state;
            Dictionary<string, bool[]> saved;
            if (_States.TryGetValue(state, out saved))
                ApplyState(saved);
        }

        public void ResetExternalNavigationState()
        {
            if (_ExternalState == null)
                return;
            _States[_ExternalState] = CaptureState();
            _ExternalState = null;
            Dictionary<string, bool[]> normal;
            if (_States.TryGetValue("", out normal))
                ApplyState(normal);
        }

        /// <summary>
        /// Keeps the state of the closing plug-in window for its next opening; with resetState
        /// the normal state comes back.
        /// </summary>
        public void SavePluginMdiChildSettings(bool resetState)
        {
            if (_ExternalState == null)
                return;
            _States[_ExternalState] = CaptureState();
            if (resetState)
                ResetExternalNavigationState();
        }

        /// <summary>
        /// Writes the normal state and the external states to the workspace.
        /// </summary>
        public void SaveSettings(Stream stream)
        {
            Dictionary<string, Dictionary<string, bool[]>> states = new Dictionary<string, Dictionary<string, bool[]>>(_States);
            states[_ExternalState ?? ""] = CaptureState();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(states.Count);
            foreach (KeyValuePair<string, Dictionary<string, bool[]>> state in states)
            {
                writer.Write(state.Key);
                writer.Write(state.Value.Count);
                foreach (KeyValuePair<string, bool[]> el in state.Value)
                {
                    writer.Write(el.Key);
                    writer.Write(el.Value[0]);
                    writer.Write(el.Value[1]);
                }
            }
            writer.Flush();
        }

        /// <summary>
        /// Reads the states SaveSettings wrote and applies the current one, as the start loads the
        /// workspace only through this (ReloadCurrentState applies it again).
        /// </summary>
        public void LoadSettings(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            Dictionary<string, Dictionary<string, bool[]>> states = new Dictionary<string, Dictionary<string, bool[]>>();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string name = reader.ReadString();
                int n = reader.ReadInt32();
                Dictionary<string, bool[]> state = new Dictionary<string, bool[]>();
                for (int j = 0; j < n; j++)
                {
                    string key = reader.ReadString();
                    bool visible = reader.ReadBoolean();
                    bool expanded = reader.ReadBoolean();
                    state[key] = new bool[] { visible, expanded };
                }
                states[name] = state;
            }
            _States = states;
            ReloadCurrentState();
        }

        public void ReloadCurrentState()
        {
            Dictionary<string, bool[]> state;
            if (_States.TryGetValue(_ExternalState ?? "", out state))
                ApplyState(state);
        }

        private Element Find(Control control)
        {
            foreach (Element el in _Elements)
            {
                if (el.Control == control)
                    return el;
            }
            return null;
        }

        private Dictionary<string, bool[]> CaptureState()
        {
            Dictionary<string, bool[]> state = new Dictionary<string, bool[]>();
            foreach (Element el in _Elements)
                state[el.Key] = new bool[] { el.Visible, el.Expanded };
            return state;
        }

        private void ApplyState(Dictionary<string, bool[]> state)
        {
            foreach (Element el in _Elements)
            {
                bool[] s;
                if (state.TryGetValue(el.Key, out s))
                {
                    el.Visible = s[0];
                    el.Expanded = s[1];
                }
            }
            StateChanged();
        }

        private void StateChanged()
        {
            PerformLayout();
            if (NavigationStateChanged != null)
                NavigationStateChanged(this, EventArgs.Empty);
        }

        private void Handle_Header_Click(object sender, EventArgs e)
        {
            foreach (Element el in _Elements)
            {
                if (el.Header == sender)
                {
                    el.Expanded = !el.Expanded;
                    StateChanged();
                    return;
                }
            }
        }

        /// <summary>
        /// Stacks the caption bars of the visible elements; the expanded ones share the height
        /// that is left.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            int expanded = 0;
            int headers = 0;
            foreach (Element el in _Elements)
            {
                if (!el.Visible)
                    continue;
                headers++;
                if (el.Expanded)
                    expanded++;
            }
            int free = Math.Max(0, ClientSize.Height - headers * HEADER_HEIGHT);
            int share = expanded > 0 ? free / expanded : 0;
            int y = 0;
            foreach (Element el in _Elements)
            {
                el.Header.Visible = el.Visible;
                el.Control.Visible = el.Visible && el.Expanded;
                if (!el.Visible)
                    continue;
                el.Header.SetBounds(0, y, ClientSize.Width, HEADER_HEIGHT);
                y += HEADER_HEIGHT;
                if (el.Expanded)
                {
                    el.Control.SetBounds(0, y, ClientSize.Width, share);
                    y += share;
                }
            }
        }
    }
}
