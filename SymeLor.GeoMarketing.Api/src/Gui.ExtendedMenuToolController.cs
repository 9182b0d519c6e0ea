using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Api
{
    public partial class Gui
    {
        ///<summary>
        ///This class is used to control the menus, toolbars, and status bar panes configured with the Gui.
        /// </summary>
        /// <remarks>
        /// The principle formerly realized with the ExtendedMenuToolController class is retained and implemented with
        /// more specific classes.
        /// </remarks>
        [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
        public class ExtendedMenuToolController
        {
            /// <summary>
            /// When set, this check is asked before the local disabled set, and a true result from
            /// it wins. It can only add disabled tools and never re-enable one held in the set.
            /// </summary>
            private IsToolDisabledHandler _IsToolDisabledDelegate = null;

            ///<summary>
            /// Delegate to setup for checking, whether a tool is disabled
            ///</summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public IsToolDisabledHandler IsToolDisabledDelegate
            {
                get { return _IsToolDisabledDelegate; }
                set { _IsToolDisabledDelegate = value; }
            }

            ///<summary>
            ///Event that is fired when a tool is disabled
            ///</summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public event ExtendedMenuToolChangedHandler ToolDisabled;

            ///<summary>
            ///Event that is fired when a tool is enabled again
            ///</summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public event ExtendedMenuToolChangedHandler ToolDisabledReset;

            ///<summary>
            ///Event that is fired when visibility of a tool is changed
            ///</summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public event ExtendedMenuToolChangedHandler ToolVisibilityChanged;

            ///<summary>
            ///Event that is fired when visibility of a tool is queried
            ///</summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public event ExtendedMenuToolChangedHandler QueryIsToolVisible;

            ///<summary>
            ///Event that is fired when visibility of a tool in the customizer is changed
            ///</summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public event ExtendedMenuToolChangedHandler ToolVisibilityInCustomizerChanged;

            ///<summary>
            ///Event that is fired when visibility of a tool in the customizer is queried
            ///</summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public event ExtendedMenuToolChangedHandler QueryIsToolVisibleInCustomizer;

            ///<summary>
            ///Event that is fired when visibility of a toolbar is changed
            ///</summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public event ExtendedMenuToolChangedHandler ToolbarVisibilityChanged;

            /// <summary>
            ///Event that is fired when visibility of a toolbar is queried
            ///</summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public event ExtendedMenuToolChangedHandler QueryIsToolbarVisible;

            ///<summary>
            ///Event that is fired when visibility of a toolbar in the customizer is changed
            ///</summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public event ExtendedMenuToolChangedHandler ToolbarVisibilityInCustomizerChanged;

            /// <summary>
            /// Event that is fired when visibility of a toolbar in the customizer is queried
            ///</summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public event ExtendedMenuToolChangedHandler QueryIsToolbarVisibleInCustomizer;

            ///<summary>
            /// This event will be fired before a batch of any modifications should be executed
            ///</summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public event EventHandler UpdateBegin;

            ///<summary>
            /// This event will be fired after a batch of any modifications has been executed
            ///</summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public event EventHandler UpdateEnd;

            /// <summary>
            /// Holds the keys disabled through DisableTool. The stored bool is the original state a
            /// ToolDisabled handler reported, which ResetToolDisabled later passes back.
            /// </summary>
            private System.Collections.Generic.Dictionary<string, bool> _DisabledToolKeys = new Dictionary<string, bool>();
            /// <summary>
            /// Holds the click handler SetToolClickHandler set for each tool key. For a key without
            /// an entry CallClickHandler returns false.
            /// </summary>
            private System.Collections.Generic.Dictionary<string, ExtendedMenuToolClickHandler> _ClickHandlers = new Dictionary<string, ExtendedMenuToolClickHandler>();

            ///<summary>
            ///This is only for internal use
            ///</summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public ExtendedMenuToolController()
            {
            }

            ///<summary>
            /// Begins any modifications to toolbars
            ///</summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public void BeginUpdate()
            {
                Raise_UpdateBegin();
            }

            ///<summary>
            /// Ends any modifications to toolbars
            ///</summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public void EndUpdate()
            {
                Raise_UpdateEnd();
            }

            ///<summary>
            ///Disables a tool with a given key
            ///</summary>
            ///<param name="ToolKey"> key of the tool to disable</param>
            ///<exception cref="ArgumentNullException">invoked with a NULL tool key</exception>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public void DisableTool(string ToolKey) // throws ArgumentNullException
            {
                // Defaults to true when no ToolDisabled handler is attached, and the key is then
                // stored with true.
                bool OriginalState = true;

                // Disabling a key that is already disabled does nothing and raises no second
                // event, so the first original state is kept. A null key throws
                // ArgumentNullException from the dictionary.
                if ( !_DisabledToolKeys.ContainsKey(ToolKey))
                {
                    // The key is added before the event is raised, so a handler that calls
                    // IsToolDisabled already sees the tool as disabled.
                    _DisabledToolKeys.Add(ToolKey, true);
                    Raise_ToolDisabled(ToolKey, ref OriginalState);
                    // Replaces the placeholder with the state the handler may have changed, so a
                    // later reset can restore it.
                    _DisabledToolKeys[ToolKey] = OriginalState;
                }
            }

            ///<summary>
            ///Returns whether a tool with a given key is disabled
            ///</summary>
            ///<param name="ToolKey"> key of the tool to check </param>
            ///<exception cref="ArgumentNullException">invoked with a NULL tool key</exception>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public bool IsToolDisabled(string ToolKey)  // throws  ArgumentNullException
            {
                if (_IsToolDisabledDelegate != null)
                {
                    if (_IsToolDisabledDelegate.Invoke(ToolKey))
                        return true;
                }
                // A key that was only reported disabled by the delegate, and never passed to
                // DisableTool, is not in the set and cannot be reset.
                return _DisabledToolKeys.ContainsKey(ToolKey);
            }

            ///<summary>
            ///Enables a tool with a given key again if it was disabled
            ///</summary>
            ///<param name="ToolKey"> key of the tool to enable </param>
            ///<exception cref="ArgumentNullException">invoked with a NULL tool key</exception>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public void ResetToolDisabled(string ToolKey)  // throws  ArgumentNullException
            {
                // Resetting a key that was not disabled raises nothing. A null key throws.
                if (_DisabledToolKeys.ContainsKey(ToolKey))
                {
                    bool OriginalState = _DisabledToolKeys[ToolKey];
                    // The entry is removed before the event is raised, so handlers already see the
                    // tool as enabled.
                    _DisabledToolKeys.Remove(ToolKey);
                    Raise_ToolDisabledReset(ToolKey, OriginalState);
                }
            }

            ///<summary>
            ///Makes a tool with a given key visible or invisible
            ///</summary>
            ///<param name="ToolKey"> key of the tool </param>
            ///<param name="visible"> if true the tool will be visible else invisible </param>
            ///<exception cref="ArgumentNullException">invoked with a NULL tool key</exception>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public void SetToolVisible(string ToolKey, bool visible)  // throws  ArgumentNullException
            {
                Raise_ToolVisibilityChanged(ToolKey, visible);
            }

            ///<summary>
            ///Returns whether a tool with a given key is visible
            ///</summary>
            ///<param name="ToolKey"> key of the tool to check </param>
            ///<exception cref="ArgumentNullException">invoked with a NULL tool key</exception>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public bool IsToolVisible(string ToolKey)  // throws  ArgumentNullException
            {
                // False is the answer when no query handler is attached. A handler reports
                // visibility by setting OriginalState on the args.
                bool visible = false;
                Raise_QueryIsToolVisible(ToolKey, ref visible);
                return visible;
            }

            ///<summary>
            ///Changes the visibility of a tool indentified by a given key inside the customizer
            ///</summary>
            ///<param name="ToolKey"> key of the tool </param>
            ///<param name="visible"> if true, the tool will be displayed inside the customizer, otherwise not </param>
            ///<exception cref="ArgumentNullException">invoked with a NULL tool key</exception>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public void SetToolVisibleInCustomizer(string ToolKey, bool visible)  // throws  ArgumentNullException
            {
                Raise_ToolVisibilityInCustomizerChanged(ToolKey, visible);
            }

            ///<summary>
            ///Returns whether a tool with a given key is visible in the customizer
            ///</summary>
            ///<param name="ToolKey"> key of the tool to check </param>
            ///<exception cref="ArgumentNullException">invoked with a NULL tool key</exception>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public bool IsToolVisibleInCustomizer(string ToolKey)  // throws  ArgumentNullException
            {
                bool visible = false;
                Raise_QueryIsToolVisibleInCustomizer(ToolKey, ref visible);
                return visible;
            }

            ///<summary>
            ///Makes a toolbar with a given key visible or invisible
            ///</summary>
            ///<param name="ToolbarKey"> key of the tool </param>
            ///<param name="visible"> if true the tool will be visible else invisible </param>
            ///<exception cref="ArgumentNullException">invoked with a NULL tool key</exception>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public void SetToolbarVisible(string ToolbarKey, bool visible)  // throws  ArgumentNullException
            {
                Raise_ToolbarVisibilityChanged(ToolbarKey, visible);
            }

            ///<summary>
            ///Returns whether a toolbar with a given key is visible
            ///</summary>
            ///<param name="ToolbarKey"> key of the tool to check </param>
            ///<exception cref="ArgumentNullException">invoked with a NULL tool key</exception>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public bool IsToolbarVisible(string ToolbarKey)  // throws  ArgumentNullException
            {
                bool visible = false;
                Raise_QueryIsToolbarVisible(ToolbarKey, ref visible);
                return visible;
            }

            ///<summary>
            ///Changes the visibility of a toolbar indentified by a given key inside the customizer
            ///</summary>
            ///<param name="ToolbarKey"> key of the tool </param>
            ///<param name="visible"> if true, the tool will be displayed inside the customizer, otherwise not </param>
            ///<exception cref="ArgumentNullException">invoked with a NULL tool key</exception>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public void SetToolbarVisibleInCustomizer(string ToolbarKey, bool visible)  // throws  ArgumentNullException
            {
                Raise_ToolbarVisibilityInCustomizerChanged(ToolbarKey, visible);
            }

            ///<summary>
            ///Returns whether a toolbar with a given key is visible in the customizer
            ///</summary>
            ///<param name="ToolbarKey"> key of the tool to check </param>
            ///<exception cref="ArgumentNullException">invoked with a NULL tool key</exception>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public bool IsToolbarVisibleInCustomizer(string ToolbarKey)  // throws  ArgumentNullException
            {
                bool visible = false;
                Raise_QueryIsToolbarVisibleInCustomizer(ToolbarKey, ref visible);
                return visible;
            }

            ///<summary>
            /// Registers a click handler delegate for a tool with a given key
            ///</summary>
            ///<param name="ToolKey">the key of the tool </param>
            ///<param name="handler">the delegate akka the click handler</param>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public void SetToolClickHandler(string ToolKey, ExtendedMenuToolClickHandler handler)
            {
                // Replaces the handler for a key that already exists, else adds the key.
                if (_ClickHandlers.ContainsKey(ToolKey))
                {
                    _ClickHandlers[ToolKey] = handler;
                }
                else
                    _ClickHandlers.Add(ToolKey, handler);
            }

            ///<summary>
            /// Returns the handler delegate for a tool with a given key
            ///</summary>
            ///<param name="ToolKey">the key of the tool </param>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public ExtendedMenuToolClickHandler GetToolClickHandler(string ToolKey)
            {
                if (_ClickHandlers.ContainsKey(ToolKey))
                {
                    return _ClickHandlers[ToolKey];
                }
                else
                    return null;
            }

            ///<summary>
            /// Invokes the click handler delegate for a tool with a given key
            ///</summary>
            ///<param name="ToolKey">the key of the tool </param>
            ///<param name="args">the arguments</param>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public bool CallClickHandler(string ToolKey, object[] args)
            {
                if (_ClickHandlers.ContainsKey(ToolKey))
                {
                    ExtendedMenuToolClickHandler _ClickHandler = _ClickHandlers[ToolKey];
                    if (_ClickHandler != null)
                    {
                        // The args start with Cancel set to false. The handler may set Cancel to
                        // true, and that value is passed back to the caller.
                        ExtendedMenuToolClickHandlerArgs a = new ExtendedMenuToolClickHandlerArgs(false, args);
                        _ClickHandler(a);
                        return a.Cancel;
                    }
                }
                // False is returned both for an unknown key and for a null handler, so callers
                // cannot tell those cases from a handler that did not cancel.
                return false;
            }

            private void Raise_UpdateBegin()
            {
                if (UpdateBegin != null)
                {
                    // Sender is this controller, and the event args are null, not EventArgs.Empty.
                    UpdateBegin(this, null);
                }
            }

            private void Raise_UpdateEnd()
            {
                if (UpdateEnd != null)
                {
                    UpdateEnd(this, null);
                }
            }

            private void Raise_ToolDisabled(string ToolKey, ref bool OriginalState)
            {
                if (ToolDisabled != null)
                {
                    ExtendedMenuToolChangedHandlerArgs e = new ExtendedMenuToolChangedHandlerArgs(ToolKey, OriginalState);
                    // Every subscriber receives the same args object, so the last one to set
                    // OriginalState decides the value that is stored.
                    ToolDisabled(e);
                    OriginalState = e.OriginalState;
                }
            }

            private void Raise_ToolDisabledReset(string ToolKey, bool OriginalState)
            {
                if (ToolDisabledReset != null)
                {
                    ExtendedMenuToolChangedHandlerArgs e = new ExtendedMenuToolChangedHandlerArgs(ToolKey, OriginalState);
                    ToolDisabledReset(e);
                }
            }

            private void Raise_ToolVisibilityChanged(string ToolKey, bool visible)
            {
                if (ToolVisibilityChanged != null)
                {
                    ExtendedMenuToolChangedHandlerArgs e = new ExtendedMenuToolChangedHandlerArgs(ToolKey, visible);
                    ToolVisibilityChanged(e);
                }
            }

            private void Raise_QueryIsToolVisible(string ToolKey, ref bool visible)
            {
                if (QueryIsToolVisible != null)
                {
                    ExtendedMenuToolChangedHandlerArgs e = new ExtendedMenuToolChangedHandlerArgs(ToolKey, visible);
                    QueryIsToolVisible(e);
                    // The query answer is read back from OriginalState, which the handler sets.
                    visible = e.OriginalState;
                }
            }

            private void Raise_ToolVisibilityInCustomizerChanged(string ToolKey, bool visible)
            {
                if (ToolVisibilityInCustomizerChanged != null)
                {
                    ExtendedMenuToolChangedHandlerArgs e = new ExtendedMenuToolChangedHandlerArgs(ToolKey, visible);
                    ToolVisibilityInCustomizerChanged(e);
                }
            }

            private void Raise_QueryIsToolVisibleInCustomizer(string ToolKey, ref bool visible)
            {
                if (QueryIsToolVisibleInCustomizer != null)
                {
                    ExtendedMenuToolChangedHandlerArgs e = new ExtendedMenuToolChangedHandlerArgs(ToolKey, visible);
                    QueryIsToolVisibleInCustomizer(e);
                    visible = e.OriginalState;
                }
            }

            private void Raise_ToolbarVisibilityChanged(string ToolbarKey, bool visible)
            {
                if (ToolbarVisibilityChanged != null)
                {
                    ExtendedMenuToolChangedHandlerArgs e = new ExtendedMenuToolChangedHandlerArgs(ToolbarKey, visible);
                    ToolbarVisibilityChanged(e);
                }
            }

            private void Raise_QueryIsToolbarVisible(string ToolbarKey, ref bool visible)
            {
                if (QueryIsToolbarVisible != null)
                {
                    ExtendedMenuToolChangedHandlerArgs e = new ExtendedMenuToolChangedHandlerArgs(ToolbarKey, visible);
                    QueryIsToolbarVisible(e);
                    visible = e.OriginalState;
                }
            }

            private void Raise_ToolbarVisibilityInCustomizerChanged(string ToolbarKey, bool visible)
            {
                if (ToolbarVisibilityInCustomizerChanged != null)
                {
                    ExtendedMenuToolChangedHandlerArgs e = new ExtendedMenuToolChangedHandlerArgs(ToolbarKey, visible);
                    ToolbarVisibilityInCustomizerChanged(e);
                }
            }

            private void Raise_QueryIsToolbarVisibleInCustomizer(string ToolbarKey, ref bool visible)
            {
                if (QueryIsToolbarVisibleInCustomizer != null)
                {
                    ExtendedMenuToolChangedHandlerArgs e = new ExtendedMenuToolChangedHandlerArgs(ToolbarKey, visible);
                    QueryIsToolbarVisibleInCustomizer(e);
                    visible = e.OriginalState;
                }
            }
        }
        #region Delegates

        ///<summary>
        ///Event handler class used for changed events of tools
        ///</summary>
        [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
        public delegate void ExtendedMenuToolChangedHandler(ExtendedMenuToolChangedHandlerArgs e);

        ///<summary>
        ///Event handler class used for click events of tools
        ///</summary>
        [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
        public delegate void ExtendedMenuToolClickHandler(ExtendedMenuToolClickHandlerArgs e);

        ///<summary>
        ///Delegate setup for checking, whether a tool is disabled
        ///</summary>
        [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
        public delegate bool IsToolDisabledHandler(String toolKey);

        ///<summary>
        ///Represents the data of change events for tools
        ///</summary>
        [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
        public class ExtendedMenuToolChangedHandlerArgs
        {
            ///<summary>
            ///Tool key of the tool that raised the event
            ///</summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public string Key;

            ///<summary>
            ///This is the original state of a tool. May be set by a handler of the event in order to modify the state.
            ///</summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public bool OriginalState;

            ///<summary>
            ///Constructs a new <see cref="ExtendedMenuToolChangedHandlerArgs"/> object 
            ///with a tool key and the orignial tool state
            ///</summary>
            ///<param name="key">tool key of tool raising the event</param>
            ///<param name="orgState">original tool state</param>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public ExtendedMenuToolChangedHandlerArgs(string key, bool orgState)
            {
                Key = key;
                OriginalState = orgState;
            }
        }

        ///<summary>
        ///Represents the data of click events for tools
        ///</summary>
        [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
        public class ExtendedMenuToolClickHandlerArgs
        {
            ///<summary>
            /// May be set to true in order to cancel the event progress
            ///</summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public bool Cancel;
            ///<summary> An array of arguments associated with the click event for the tool </summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public object[] Args;
            ///<summary>
            /// Constructs a new <see cref="ExtendedMenuToolClickHandlerArgs"/> object 
            ///</summary>
            [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
            public ExtendedMenuToolClickHandlerArgs(bool cancel, object[] args)
            {
                Cancel = cancel;
                Args = args;
            }
        }

        #endregion

        ///<summary>
        ///The menu containers a menu tool controller can be requested for.
        ///</summary>
        [Obsolete("This enumeration is replaced by the MenuContainerType enumeration in the SymeLor.GeoMarketing.Gui assembly")]
        public enum MenuContainerType
        {
            /// <summary>
            /// The explicit values are fixed numbers that callers may store or pass to the
            /// interface module, so they must not be renumbered.
            /// </summary>
            MapControl = 0,
            ProjectExplorer = 1,
            TemplateExplorer = 2,
            LayerTable = 3,
            Layout = 4,
            Main = 5,
        }
    }
}
