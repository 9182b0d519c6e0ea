using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Win.UltraWinDock;
using Infragistics.Win.UltraWinStatusBar;
using Infragistics.Win.UltraWinTabControl;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win.UltraWinExplorerBar;
using Infragistics.Win;
using Infragistics.Shared;
using Infragistics.Win.Misc;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinChart;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Reporting;
using System.Resources;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Internal 
    /// For communication inside the clipboard.
    /// </summary>
    [Serializable] // für Listen kann das auch von null-Werten 
    internal class MyWrapper
    {
        public MyWrapper(string key, object load)
        {
            this.Key = key;
            this.Load = load;
        }
        public string Key;
        public object Load;
    }
    /// <summary>
    ///  Internal class for Communication inside the CopyArea-Module
    ///  Wie SrcGraphics
    /// </summary>
    internal class CopyAreaWrapper
    {
        /// <summary>
        /// Layout für das der Msi geholt werden soll.
        /// Mehr für Debugzwecke in Form von MessageBoxes
        /// </summary>
        public Layout SrcLayout;
        public int MapKey;
        public string SrcMapLayerKey;
        public int ObjectKey;
    }


    /// <summary>
    /// Derived from IUICreationFilter from Infragistics
    /// It is used to create additional buttons in Dock-Panes of the Gui
    /// </summary>
    internal class DockCreationFilter : Infragistics.Win.IUIElementCreationFilter
    {
        /// <summary>
        /// Restore information is used for a MyMaximizeButton to restore the size and the location before clicking the button
        /// </summary>
        public class RestoreInformation
        {
            public Point location;
            public Size PrevSize;
        }

        //------------------------------------------------------------------------------------------
        #region IUIElementCreationFilter Members

        /// <summary>
        /// When the child elements have been created, check if there's a Pane
        /// Then create a new MyMaximizeButton mbutton and add it to the Parent-Container
        /// </summary>
        /// <param name="parent"></param>
        public void AfterCreateChildElements(Infragistics.Win.UIElement parent)
        {
            // Runs on every child-element build, so the icon choice tracks the pane's current size
            // each time the caption is recreated.
            Screen scr = Screen.FromControl(parent.Control);
            Size MaxSize = new Size(scr.WorkingArea.Size.Width - 10, scr.WorkingArea.Size.Height - 10);
            Size CurentSize = parent.Control.Size;            
            Image ButtonImage;
            // MaxSize is the working area minus 10 pixels each way, the same value
            // button_ElementClick sets. A pane exactly at that size is treated as maximised and
            // shows the floating icon; any other size shows the maximise icon. Example: a
            // 1920x1040 working area gives 1910x1030.
            if (MaxSize == CurentSize )//wenn das Pane so groß wie möglich ist, wird das ein Floatingknopf
            {                
                ButtonImage = IconResources.floating_15;
            }
            else //wenn es noch nicht maximiert ist und erst noch dazu wird es ein MaximizeKnopf
            {
                ButtonImage = IconResources.Maximize_15;
            }

            PaneCaptionButtonUIElement el = parent as PaneCaptionButtonUIElement;
            // The extra button is added only next to the Pin caption button of a floating pane.
            // Its 15x15 rectangle is placed at the Pin button's own location. The element chain is
            // assumed to be caption button, then one parent, then PaneUIElement; the cast throws
            // if that chain differs.
            if ((el != null) && (el.PaneButtonType == PaneButton.Pin) && (((PaneUIElement)el.Parent.Parent).Pane.DockedState == DockedState.Floating))
            {
                MyMaximizeButton mbutton = new MyMaximizeButton(parent, ButtonImage);
                mbutton.Rect = new Rectangle(el.Rect.Location.X, el.Rect.Location.Y, 15, 15);
                mbutton.ElementClick += new Infragistics.Win.UIElementEventHandler(button_ElementClick);
                parent.ChildElements.Add(mbutton);
            }
        }

        /// <summary>
        /// Change behaviour of the pane, depending if the button is clicked in maximized state or not
        /// If the tag-property is not set -> it is not maximized
        /// Change the location and the size of the pane/window
        /// </summary>        
        void button_ElementClick(object sender, UIElementEventArgs e)
        {
            // The cast assumes the control of a clicked MyMaximizeButton is a DockableWindow.
            // window.Parent is sized and window.Parent.Parent is moved, so the size and the
            // location apply to different controls.
            DockableWindow window = (DockableWindow)e.Element.Control;
            //set the restore information        
            RestoreInformation RI = new RestoreInformation();
            // RI captures the current size and location before anything changes. It is stored in
            // Tag only when the pane gets maximised, so a restore always goes back to the state
            // before the last maximise.
            RI.location = window.Parent.Parent.Location;
            RI.PrevSize = window.Parent.Size;
            Screen scr = Screen.FromControl(e.Element.Control);
            Size MaxSize = new Size(scr.WorkingArea.Size.Width - 10, scr.WorkingArea.Size.Height - 10);
            if (window.Tag is RestoreInformation) // wenn Pane maximiert war und wieder "normalisiert" wird                 
            {                
                // Restore happens only if the Tag holds restore data and the pane still sits
                // exactly at MaxSize at the working-area origin. If the user has moved or resized
                // it since, the click maximises again and overwrites the saved state.
                if ((window.Parent.Size == MaxSize) &&   //wenn es maximiert ist und die restoreinformation stimmt, werden location und Size wieder in den alten Zustand versetzt
                     (window.Parent.Parent.Location == scr.WorkingArea.Location))
                {
                    window.Parent.Size = ((RestoreInformation)window.Tag).PrevSize;
                    window.Parent.Parent.Location = ((RestoreInformation)window.Tag).location;
                    return;
                }


            }
            // Sonst wird es maxmiert, wobei die alte Size und Location in der Restore-Information gespeichert wird.
            window.Parent.Size = MaxSize;

            window.Parent.Parent.Location = scr.WorkingArea.Location;
            // Tag is set after the resize, so the next click can recognise the maximised state.
            window.Tag = RI;
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public bool BeforeCreateChildElements(Infragistics.Win.UIElement parent)
        {
            // Returning false leaves child creation to Infragistics; only AfterCreateChildElements
            // adds elements.
            return false;
        }

        #endregion
    }
    /// <summary>
    /// Derived from ButtonUIElement from Infragistics.
    /// It is used to create buttons that maximize panes
    /// </summary>
    internal class MyMaximizeButton : Infragistics.Win.ButtonUIElement
    {
        public MyMaximizeButton(Infragistics.Win.UIElement parent, Image image)
            : base(parent)
        {
            _Image = image;
        }

        public override UIElementButtonStyle ButtonStyle
        {
            get
            {
                return UIElementButtonStyle.FlatButton;
            }
        }
        #region hovering
        //--------------------------------------------------------------------------------------------------------------------
        //Stuff to highlight the buttons when the mouse is over them

        bool _MouseHoveringOnElement = false;

        /// <summary>
        /// Invokes when the mouse hovers over the element
        /// </summary>
        protected override void OnMouseHover()
        {
            _MouseHoveringOnElement = true;
            this.DirtyChildElements();
        }

        /// <summary>
        /// Specifies whether or not to get mouse hover notification
        /// </summary>
        protected override bool WantsMouseHoverNotification
        {
            get
            {
                return true;
            }
        }

        bool _MouseEnteredElement = false;

        /// <summary>
        /// Invokes when the mouse enters an element
        /// </summary>
        protected override void OnMouseEnter()
        {
            _MouseEnteredElement = true;
            // Invalidate is skipped while drawing, to avoid asking for a repaint from inside a
            // paint pass.
            if (! this.IsDrawing)
                this.Invalidate(); //neuzeichnen, nötig, da sonst der Knopf nur einmal kurz aufleuchtet   
        }

        /// <summary>
        /// Invokes when the mouse leaves an element
        /// </summary>
        protected override void OnMouseLeave()
        {
            _MouseHoveringOnElement = false;
            _MouseEnteredElement = false;
            if (!this.IsDrawing)
                this.Invalidate(); //neuzeichnen, nötig, da sonst der Knopf die Farbe nicht wechselt
        }
        //-------------------------------Ende aufleuchten---------------------------

        #endregion
        private Image _Image;
        /// <summary>
        /// Initializes the appearance for this element that is reflected.
        /// </summary>
        /// <param name="appearance">The structure to be populated</param>
        /// <param name="requestedProps">The requested properties</param>
        protected override void InitAppearance(ref AppearanceData appearance, ref AppearancePropFlags requestedProps)
        {
            base.InitAppearance(ref appearance, ref requestedProps);
            // Hover and enter both switch to the highlight colour. Leave clears both flags, so the
            // button returns to the normal background.
            if (_MouseEnteredElement || _MouseHoveringOnElement)
            {
                appearance.BackColor = Color.FromArgb(182, 228, 247);
            }
            else
            {
                appearance.BackColor = Color.FromArgb(246, 250, 254);
            }
            appearance.ImageBackground = _Image;
            appearance.ImageBackgroundStyle = ImageBackgroundStyle.Centered;
            

        }
    }
    /// <summary>
    /// Wrapper for the UltraDockManager in the Gui
    /// </summary>
    internal class DockManager : IDockManager
    {
        // Interface implementation
        private GuiManager _GuiManager;
        private UltraDockManager _DockManager;
        private const string PLUGIN_KEY = "PluginKey";

        public void AddDockableControl(IDockableControl DockControl)
        {
            DockableControl dockctrl = (DockableControl)DockControl;

            // Each InternalKey may exist only once in the dock manager; a second add throws
            // instead of creating a duplicate pane.
            if (_DockManager.ControlPanes.Exists(dockctrl.InternalKey) == true)
            {
                throw new RegioApplicationException(ExceptionReason.DockableControlAlreadyExists, dockctrl.Key);
            }

            // Tab im Dockmanager suchen oder anlegen.
            DockAreaPane pane = GetDockAreaPane(dockctrl.DockPosition);
            if (pane != null)
            {
                DockableControlPane ctrlpane = new DockableControlPane(dockctrl.InternalKey, dockctrl.Text, dockctrl.Control);
                pane.Panes.Add(ctrlpane);
                // Property Initialization.
                dockctrl.Image = dockctrl.Image;
                dockctrl.IsVisible = dockctrl.IsVisible;
                dockctrl.AllowClose = dockctrl.AllowClose;
                dockctrl.AllowDragging = dockctrl.AllowDragging;
                // Dockmanager control setzen.
                if (dockctrl.IsFloating == true)
                {
                    // A floating pane from GetDockAreaPane is new and not yet registered, so it is
                    // added to DockAreas before Float. The docked areas were already added by
                    // GetDockAreaPane.
                    _DockManager.DockAreas.Add(pane);
                    pane.Float();
                }

            }

        }
        public void AddDockableControl(IDockableControl DockControl,Size size, Point location)
        {
            DockableControl dockctrl = (DockableControl)DockControl;

            if (_DockManager.ControlPanes.Exists(dockctrl.InternalKey) == true)
            {
                throw new RegioApplicationException(ExceptionReason.DockableControlAlreadyExists, dockctrl.Key);
            }

            // Tab im Dockmanager suchen oder anlegen.
            DockAreaPane pane = GetDockAreaPane(dockctrl.DockPosition);
            if (pane != null)
            {
                DockableControlPane ctrlpane = new DockableControlPane(dockctrl.InternalKey, dockctrl.Text, dockctrl.Control);
                pane.Panes.Add(ctrlpane);
                // Property Initialization.
                dockctrl.Image = dockctrl.Image;
                dockctrl.IsVisible = dockctrl.IsVisible;
                dockctrl.AllowClose = dockctrl.AllowClose;
                dockctrl.AllowDragging = dockctrl.AllowDragging;                
                // Dockmanager control setzen.
                if (dockctrl.IsFloating == true)
                {
                    _DockManager.DockAreas.Add(pane);
                    // The same as the other overload, except that the floating window is given an
                    // explicit bounds rectangle built from location and size.
                    pane.Float(false, new Rectangle(location, size));
                }

            }

        }

        public void AddDockableControls(IDockableControl[] DockableControls, DockPosition DockPos, DockableGroupChildPaneStyle style)
        {            
            DockAreaPane pane = null;
            if (DockPos == DockPosition.Floating)
            {
                // A floating group is first attached to the right dock area and then floated out
                // of it with gpane.Float.
                pane = GetDockAreaPane(DockPosition.Right);                
            }
            else
            {
                pane = GetDockAreaPane(DockPos);
            }
            if (pane == null) return;

            DockableGroupPane gpane = new DockableGroupPane();
            // Controls in Group einhängen.
            for (int i = 0; i < DockableControls.Length; i++)
            {
                DockableControl dockctrl = (DockableControl)DockableControls[i];
                dockctrl.DockPosition = DockPos;
                // Controls whose key already exists are skipped here and not given a new pane.
                // Unlike AddDockableControl, duplicates do not throw.
                if (_DockManager.ControlPanes.Exists(dockctrl.InternalKey) == false)
                {
                    DockableControlPane ctrlpane = new DockableControlPane(dockctrl.InternalKey, dockctrl.Text, dockctrl.Control);
                    gpane.Panes.Add(ctrlpane);
                }
            }
            gpane.ChildPaneStyle = ToUltraChildPaneStyle(style);
            pane.Panes.Add(gpane);

            // Controls an Group ranhängen und  Controlproperties initialisieren.
            for (int i = 0; i < DockableControls.Length; i++)
            {
                DockableControl dockctrl = (DockableControl)DockableControls[i];
                // The second loop runs only after gpane has been added to a dock area, so that the
                // property setters reach panes the manager already knows.
                if (_DockManager.ControlPanes.Exists(dockctrl.InternalKey) == true)
                {
                    // Property Initialization.
                    dockctrl.Image = dockctrl.Image;
                    dockctrl.IsVisible = dockctrl.IsVisible;
                    dockctrl.AllowClose = dockctrl.AllowClose;
                    dockctrl.AllowDragging = dockctrl.AllowDragging;
                }
            }
            // aufblasen wenn auf dem Desktop verortet.
            if (DockPos == DockPosition.Floating)
            {
                gpane.Float(true);
                
            }
        }
        public void AddDockableControls(IDockableControl[] DockableControls, DockPosition DockPos, DockableGroupChildPaneStyle style, Size size, Point location)
        {
            DockAreaPane pane = null;
            if (DockPos == DockPosition.Floating)
            {
                pane = GetDockAreaPane(DockPosition.Right);
            }
            else
            {
                pane = GetDockAreaPane(DockPos);
            }
            if (pane == null) return;

            DockableGroupPane gpane = new DockableGroupPane();
            // Controls in Group einhängen.
            for (int i = 0; i < DockableControls.Length; i++)
            {
                DockableControl dockctrl = (DockableControl)DockableControls[i];
                dockctrl.DockPosition = DockPos;
                if (_DockManager.ControlPanes.Exists(dockctrl.InternalKey) == false)
                {
                    DockableControlPane ctrlpane = new DockableControlPane(dockctrl.InternalKey, dockctrl.Text, dockctrl.Control);
                    gpane.Panes.Add(ctrlpane);
                }
            }
            gpane.ChildPaneStyle = ToUltraChildPaneStyle(style);
            pane.Panes.Add(gpane);

            // Controls an Group ranhängen und  Controlproperties initialisieren.
            for (int i = 0; i < DockableControls.Length; i++)
            {
                DockableControl dockctrl = (DockableControl)DockableControls[i];
                if (_DockManager.ControlPanes.Exists(dockctrl.InternalKey) == true)
                {
                    // Property Initialization.
                    dockctrl.Image = dockctrl.Image;
                    dockctrl.IsVisible = dockctrl.IsVisible;
                    dockctrl.AllowClose = dockctrl.AllowClose;
                    dockctrl.AllowDragging = dockctrl.AllowDragging;
                }
            }
            // The size goes onto the group's dock area, which on the floating path is the right
            // dock area found above, before the group is floated to location.
            gpane.DockAreaPane.Size = size;
            // aufblasen wenn auf dem Desktop verortet.
            if (DockPos == DockPosition.Floating)
            {
                gpane.Float(true, location);
                
            }
        }
        public void RemoveDockableControl(IDockableControl DockControl)
        {
            DockableControl dockctrl = (DockableControl)DockControl;
            if (_DockManager.ControlPanes.Exists(dockctrl.InternalKey) == false)
            {
                throw new RegioApplicationException(ExceptionReason.CouldNotFindDockableControl, dockctrl.Key);
            }
            DockableControlPane ctrlpane = _DockManager.ControlPanes[dockctrl.InternalKey];
            _DockManager.ControlPanes.Remove(ctrlpane);
            // The control may have been reparented onto MainForm, so it is detached there too in
            // order not to leave it on the form.
            if (_GuiManager.MainForm.Controls.Contains(ctrlpane.Control))
            {
                _GuiManager.MainForm.Controls.Remove(ctrlpane.Control);
            }
        }

        //---------zum Schutz vor mehrmaligem Plugin laden begin-----------
        public IDockableControl CreateDockableControl(System.Guid SenderGuid, string Key, Control control)
        {
            DockableControl DockControl = new DockableControl(this, SenderGuid, Key);
            DockControl.Control = control;
            return DockControl;
        }

        /// <summary>
        /// Lets callers see whether a plugin control is already docked, so that it is not created
        /// twice.
        /// </summary>
        public bool DockablePluginControlExists(Guid ownerGuid, string key)
        {
            return _DockManager.ControlPanes.Exists(CreateCombinedKey(ownerGuid, key));
        }
        public bool DockableControlExists(IDockableControl DockControl)
        {
            return _DockManager.ControlPanes.Exists(((DockableControl)DockControl).InternalKey);
        }
        //---------zum Schutz vor mehrmaligem Plugin laden end-----------

        #region SetDockAreaPaneSize
        public void SetDockAreaPaneSize(DockPosition dockPosition, int size)
        {
            DockAreaPane pane = GetDockAreaPane(dockPosition);
            if (pane != null)
            {
                if ((dockPosition == DockPosition.Left) || (dockPosition == DockPosition.Right))
                {
                    // Only the dimension across the dock edge matters: width for left and right,
                    // height for top and bottom. The other dimension is passed as 0. The Floating
                    // position leaves the size unchanged.
                    pane.Size = new Size(size, 0);
                }
                else if ((dockPosition == DockPosition.Bottom) || (dockPosition == DockPosition.Top))
                {
                    pane.Size = new Size(0, size);
                }
            }
        }
        #endregion

        private void Handle_DockManager_InitializePane(object sender, InitializePaneEventArgs e)
        {
            // Only plugin panes that come without a control are rebuilt here, for example panes
            // restored from a saved layout. The plugin manager supplies a fresh control for the
            // guid and key taken from the pane key. If it returns null the pane stays empty.
            if ((e.Pane is DockableControlPane) && (true == IsPluginKey(e.Pane.Key)) && (null == ((DockableControlPane)e.Pane).Control))
            {
                System.Guid guid;
                string Key;
                ExtractFromCombinedKey(e.Pane.Key, out guid, out Key);
                DockableControl dc = (DockableControl)GuiManager.GuiPluginManager.CreateDockableControl(guid, Key);
                if (dc != null)
                {
                    ((DockableControlPane)e.Pane).Control = dc.Control;
                    dc.SynchWithPane((DockableControlPane)e.Pane);
                }
            }
        }
        private void Handle_DockManager_AfterPaneButtonClick(object sender, PaneButtonEventArgs e)
        {
            // Wenn der Close Btn. gedrückt wurde, will der Pluginmanager informiert werden.
            if (e.Button == PaneButton.Close)
            {
                if (true == IsPluginKey(e.Pane.Key))
                {
                    System.Guid guid;
                    string Key;
                    ExtractFromCombinedKey(e.Pane.Key, out guid, out Key);
                    GuiManager.GuiPluginManager.DockableControlClosed(guid, Key);
                }
            }
        }
        private void Handle_DockManager_BeforePaneButtonClick(object sender, CancelablePaneButtonEventArgs e)
        {
            // Wenn der Close Btn. gedrückt wurde, will der Pluginmanager informiert werden.
            if (e.Button == PaneButton.Close)
            {
                if (true == IsPluginKey(e.Pane.Key))
                {
                    System.Guid guid;
                    string Key;
                    ExtractFromCombinedKey(e.Pane.Key, out guid, out Key);
                    // Gives the plugin a veto over closing. Cancelling here stops the close, and
                    // AfterPaneButtonClick then does not send DockableControlClosed for that
                    // click.
                    if (false == GuiManager.GuiPluginManager.BeforeCloseDockableControl(guid, Key))
                    {
                        e.Cancel = true;
                    }
                }
            }
        }
        // Plugin Folder behandeln.
        // internal constructor.
        internal DockManager(GuiManager guimanager, UltraDockManager dockmanager)
        {
            this._GuiManager = guimanager;
            this._DockManager = dockmanager;
            _DockManager.InitializePane += new InitializePaneEventHandler(Handle_DockManager_InitializePane);
            _DockManager.BeforePaneButtonClick += new CancelablePaneButtonEventHandler(Handle_DockManager_BeforePaneButtonClick);
            _DockManager.AfterPaneButtonClick += new PaneButtonEventHandler(Handle_DockManager_AfterPaneButtonClick);
        }
        internal UltraDockManager UltraDockManager
        {
            get
            {
                return this._DockManager;
            }
        }

        internal void RemovePluginControls()
        {
            for (int i = 0; i < _DockManager.ControlPanes.Count; ++i)
            {
                if (true == IsPluginKey(_DockManager.ControlPanes[i].Key))
                {
                    DockableControlPane ctrlpane = _DockManager.ControlPanes[i];
                    // The control is hidden and the pane closed before it leaves the collection.
                    // Afterwards it is also detached from MainForm if it ended up as a direct
                    // child there, so that no orphaned control stays on the form.
                    if (ctrlpane.Control != null)
                        ctrlpane.Control.Visible = false;
                    ctrlpane.Close();
                    _DockManager.ControlPanes.Remove(ctrlpane);
                    if (_GuiManager.MainForm.Controls.Contains(ctrlpane.Control))
                    {
                        _GuiManager.MainForm.Controls.Remove(ctrlpane.Control);
                    }
                    // ControlPanes.Remove shifts the following panes down one index, so i is
                    // stepped back to look at the pane that moved into slot i. Without it, every
                    // pane directly after a removed plugin pane would be skipped.
                    --i;
                }
            }
        }

        internal DockAreaPane GetDockAreaPane(DockPosition DockPos)
        {
            // Floating-Schwimmender Tab ohne Dock.
            if (DockPos == DockPosition.Floating)
            {
                // Floating always gets a new, unregistered area; callers add it to DockAreas
                // themselves. Each docked edge has at most one area, created on first use.
                return new DockAreaPane(DockedLocation.FloatingDockable);
            }

            // für ein Docking-Panel gibt es immer genau einen Tab im Dockmanager.
            DockAreaPane pane = FindDockArea(DockPos);
            if (pane == null)
            {
                pane = new DockAreaPane(DockManager.ToDockedLocation(DockPos));
                _DockManager.DockAreas.Add(pane);
            }
            return pane;
        }

        private DockAreaPane FindDockArea(DockPosition DockPos)
        {
            DockedLocation location = DockManager.ToDockedLocation(DockPos);
            for (int i = 0; i < _DockManager.DockAreas.Count; ++i)
            {
                if (_DockManager.DockAreas[i].DockedLocation == location)
                {
                    return _DockManager.DockAreas[i];
                }
            }
            return null;
        }
        internal static DockedLocation ToDockedLocation(DockPosition dp)
        {
            switch (dp)
            {
                case DockPosition.Left:
                    return DockedLocation.DockedLeft;
                case DockPosition.Right:
                    return DockedLocation.DockedRight;
                case DockPosition.Top:
                    return DockedLocation.DockedTop;
                case DockPosition.Bottom:
                    return DockedLocation.DockedBottom;
                default:
                    return DockedLocation.FloatingDockable;
            }
        }
        internal static DockPosition ToDockPosition(DockedLocation dl)
        {
            switch (dl)
            {
                case DockedLocation.DockedLeft:
                    return DockPosition.Left;
                case DockedLocation.DockedRight:
                    return DockPosition.Right;
                case DockedLocation.DockedTop:
                    return DockPosition.Top;
                case DockedLocation.DockedBottom:
                    return DockPosition.Bottom;
                default:
                    return DockPosition.Floating;
            }
        }
        internal static DefaultableBoolean ToDefaultableBoolean(bool boolValue)
        {
            // ToBool treats Default the same as False.
            return boolValue ? DefaultableBoolean.True : DefaultableBoolean.False;
        }
        internal static bool ToBool(DefaultableBoolean defbValue)
        {
            return DefaultableBoolean.True == defbValue ? true : false;
        }
        internal static ChildPaneStyle ToUltraChildPaneStyle(DockableGroupChildPaneStyle style)
        {
            switch (style)
            {
                case DockableGroupChildPaneStyle.HorizontalSplit:
                    {
                        return ChildPaneStyle.HorizontalSplit;
                    }
                case DockableGroupChildPaneStyle.TabGroup:
                    {
                        return ChildPaneStyle.TabGroup;
                    }
                case DockableGroupChildPaneStyle.SlidingGroup:
                    {
                        return ChildPaneStyle.SlidingGroup;
                    }
                case DockableGroupChildPaneStyle.VerticalSplit:
                    {
                        return ChildPaneStyle.VerticalSplit;
                    }
                // Unknown styles fall back to HorizontalSplit, the same in both directions.
                default:
                    {
                        return ChildPaneStyle.HorizontalSplit;
                    }
            }

        }

        internal static DockableGroupChildPaneStyle ToGroupChildPaneStyle(ChildPaneStyle style)
        {
            switch (style)
            {
                case ChildPaneStyle.HorizontalSplit:
                    {
                        return DockableGroupChildPaneStyle.HorizontalSplit;
                    }
                case ChildPaneStyle.TabGroup:
                    {
                        return DockableGroupChildPaneStyle.TabGroup;
                    }
                case ChildPaneStyle.SlidingGroup:
                    {
                        return DockableGroupChildPaneStyle.SlidingGroup;
                    }
                case ChildPaneStyle.VerticalSplit:
                    {
                        return DockableGroupChildPaneStyle.VerticalSplit;
                    }
                default:
                    {
                        return DockableGroupChildPaneStyle.HorizontalSplit;
                    }
            }
        }
        /// <summary>
        /// Creates the dock key for plugin controls.
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        internal string CreateCombinedKey(System.Guid guid, string key)
        {
            // Plugin pane keys take the form "PluginKey|<guid>|<key>". IsPluginKey and
            // ExtractFromCombinedKey split on '|' and need exactly three parts, so a key that
            // itself contains '|' yields a pane that is never recognised as a plugin pane. Close
            // notifications and InitializePane then skip it, and RemovePluginControls leaves it in
            // place.
            return PLUGIN_KEY + "|" + guid + "|" + key;
        }
        internal void ExtractFromCombinedKey(string CombinedKey, out Guid guid, out string Key)
        {
            guid = Guid.Empty;
            Key = "";
            string[] si = CombinedKey.Split('|');
            // When the split does not give three parts, guid stays Guid.Empty and Key stays "",
            // and callers get those values without any error. When it does, new Guid throws a
            // FormatException if the middle part is not a valid Guid.
            if ((si == null) || (si.Length != 3)) return;
            guid = new Guid(si[1]);
            Key = si[2];
        }
        private bool IsPluginKey(string CombinedKey)
        {
            // Cheap pre-check: a key no longer than the prefix cannot hold the prefix plus two
            // separators. A null key counts as "not a plugin key" rather than throwing.
            if ((CombinedKey == null) || (CombinedKey.Length <= PLUGIN_KEY.Length)) return false;
            string[] si = CombinedKey.Split('|');
            if ((si == null) || (si.Length != 3)) return false;
            return si[0] == PLUGIN_KEY;
        }
    }
}
