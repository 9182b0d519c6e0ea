/*
 * Hosts the map layout in an MDI child window and turns mouse and keyboard input into edits of the
 * active map's work layer. The constructor attaches the editor manager's layout, hooks
 * layout-control and application events, and builds cursors, snappers and the object highlighter.
 * Each mouse move decides what a left click at that spot would do, from the editor click type, the
 * layout click type, held keys and the nearest vertex, edge or part; it stores that in
 * _MouseDownActionParams and sets a matching cursor. A mouse down then runs only that stored
 * action, often through a RubberBandTools loop that calls back into this form through
 * IRubberBandToolsCallbacks. Layer changes are wrapped in layer transactions. Closing asks about
 * unsaved changes, then detaches the layout, disposes cursors and unhooks the application events.
 */
#region Using directives

using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Shared.WinTypes;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.Editor;
using SymeLor.GeoMarketing.RegioControls;

#endregion

namespace SymeLor.GeoMarketing.EditorApi
{
    /// <summary>
    /// The form is itself the IRubberBandToolsCallbacks object handed to RubberBandTools, so the
    /// tools' loops map coordinates, pan, zoom, clip and set cursors through the explicit interface
    /// members at the end of the class.
    /// </summary>
    internal class frmEditor : frmPluginMdiChild, IRubberBandToolsCallbacks
    {
        /// <summary>
        /// Editor modes that sit on top of the layout control's own click type. Any value other
        /// than Default puts the layout control into Pan through the ClickType setter. MouseMove
        /// then reads this value instead of the layout click type.
        /// </summary>
        internal enum EditorClickType
        {
            Default,
            SeparateObjectPart,
            DeleteObjectPart,
            SplitObject,
            SetAdjustImageRefPoint
        }


        /// <summary>
        /// The action a mouse move has prepared for the next left press. MouseDown reads only this,
        /// not the current keys or cursor position. The exception is MovePoint, which checks Shift
        /// and Ctrl again at press time.
        /// </summary>
        private enum MouseDownAction
        {
            None,
            InsertObject,
            MovePoint,
            DeletePoint,
            InsertPoint,
            SeparateObjectPart,
            DeleteObjectPart,
            SplitObject,
            MoveObject,
            SetAdjustImageRefPoint
        }


        /// <summary>
        /// A snapshot of a prepared action plus the data it needs. Which fields are meaningful
        /// depends on Action. Fields that an action does not use keep their defaults: -1 indices,
        /// (0,0) points and a null SnapPoint.
        /// </summary>
        private struct MouseDownActionParams
        {
            public MouseDownAction Action;
            public Point GeoPoint;
            public int ObjectIndex;
            public int ObjectPartIndex;
            public Point Edge0;
            public Point Edge1;
            public SnapPointDescription? SnapPoint;


            /// <summary>
            /// Layout of args by action: MovePoint and DeletePoint take [geo point]. InsertPoint
            /// takes [geo point, edge start, edge end]. SeparateObjectPart and DeleteObjectPart
            /// take [object index, part index]. SplitObject takes [nullable snap point]. Other
            /// actions are never indexed, so callers pass null. An element of the wrong boxed type
            /// throws InvalidCastException when it is unboxed.
            /// </summary>
            public MouseDownActionParams(MouseDownAction action, object[] args)
            {
                // A C# struct constructor must assign every field before it returns. So each field
                // gets its default here, and the switch below then overwrites only the fields that
                // belong to the chosen action.
                Action = MouseDownAction.None;
                GeoPoint = new Point();
                ObjectIndex = -1;
                ObjectPartIndex = -1;
                Edge0 = new Point();
                Edge1 = new Point();
                SnapPoint = null;

                this.Action = action;
                switch(action)
                {
                    case MouseDownAction.MovePoint:
                        // The vertex or cursor position in geo coordinates. MouseDown later uses
                        // it as the start point of the rubber-band move.
                        GeoPoint = (Point)args[0];
                        break;

                    case MouseDownAction.InsertPoint:
                        // The cursor's geo position becomes the new vertex. Edge0 and Edge1 are
                        // the endpoints of the nearest edge, which InsertPoints receives as the
                        // place for the new vertex.
                        GeoPoint = (Point)args[0];
                        this.Edge0 = (Point)args[1];
                        this.Edge1 = (Point)args[2];
                        break;

                    case MouseDownAction.DeletePoint:
                        GeoPoint = (Point)args[0];
                        break;

                    case MouseDownAction.SeparateObjectPart:
                        // The part indices come from EditorManager.GetObjectPartAt, which
                        // MouseMove checks for -1 before it builds these parameters.
                        ObjectIndex = (int)args[0];
                        ObjectPartIndex = (int)args[1];
                        break;

                    case MouseDownAction.DeleteObjectPart:
                        ObjectIndex = (int)args[0];
                        ObjectPartIndex = (int)args[1];
                        break;

                    case MouseDownAction.SplitObject:
						// The argument is a boxed SnapPointDescription?. Boxing a nullable without
						// a value gives null, so SnapPoint stays null when the snapper has nothing
						// snapped. A nullable with a value boxes as the plain struct, so the cast
						// below succeeds. MouseDown ignores a SplitObject action whose SnapPoint
						// is null.
						if (args[0] != null)
							this.SnapPoint = (SnapPointDescription)args[0];
                        break;
                }
            }
        }


        #region Attributes

        /// <summary>
        /// Returned by GetKey to identify this form to the hosting GUI.
        /// </summary>
        string _FormKey = "EditorForm";

        bool _CanHandleLayoutEvent = true;

        /// <summary>
        /// Taken from EditorManager in the constructor. It is attached to the layout control,
        /// supplies the application whose events are hooked, gives the key for the save prompt on
        /// close, and gives the size for the arrow-key pan steps.
        /// </summary>
        Api.Layout _Layout = null;
        /// <summary>
        /// Set once closing has been confirmed, just before the layout is detached. From then on
        /// UpdateLayout stops resizing the layout control.
        /// </summary>
        bool _IsClosing = false;
        /// <summary>
        /// Keeps FormClosing from tearing down twice. It is set in the finally block whenever the
        /// close was not cancelled, even if a teardown step threw, so a later FormClosing returns
        /// straight away.
        /// </summary>
        bool _IsClosed = false;

        /// <summary>
        /// Null means a left click has no editor meaning, and MouseDown returns early. Every
        /// MouseMove clears it first and may set it again, so it always describes the spot under
        /// the last move.
        /// </summary>
        MouseDownActionParams? _MouseDownActionParams = null;

        /// <summary>
        /// The cursors from here through _SetAdjustImageRefPointCursor are loaded in CreateCursors
        /// and disposed in DisposeCursors during FormClosing. They belong to this form.
        /// </summary>
        System.Windows.Forms.Cursor _MovePointCursor = null;
        System.Windows.Forms.Cursor _InsertPointCursor = null;
        System.Windows.Forms.Cursor _DeletePointCursor = null;
        System.Windows.Forms.Cursor _SeparateObjectPartCursor = null;
        System.Windows.Forms.Cursor _DeleteObjectPartCursor = null;
        /// <summary>
        /// Holds the display control's cursor while a blocked message loop shows the default
        /// cursor. It is restored and cleared again in MessageLoopBlocked(false).
        /// </summary>
        System.Windows.Forms.Cursor _SavedCursor = null;
        /// <summary>
        /// Captured in MouseDown just before several rubber-band loops start. MousePositionChanged
        /// puts it back whenever the cursor returns to a valid geo position after the
        /// invalid-position cursor was shown.
        /// </summary>
        System.Windows.Forms.Cursor _BeforeRubberBandLoopCursor = null;
        System.Windows.Forms.Cursor _InvalidGeoPositionCursor = null;
        System.Windows.Forms.Cursor _InsertPointObjectCursor = null;
        System.Windows.Forms.Cursor _InsertPolygonObjectCursor = null;
        System.Windows.Forms.Cursor _InsertPolylineObjectCursor = null;
        System.Windows.Forms.Cursor _SplitObjectCursor = null;
        System.Windows.Forms.Cursor _MoveObjectCursor = null;
        System.Windows.Forms.Cursor _SetAdjustImageRefPointCursor = null;

        /// <summary>
        /// Only the ClickType setter writes this, so the layout control's click type, the snapper
        /// reset and the button state stay in step with it.
        /// </summary>
        EditorClickType _ClickType = EditorClickType.Default;

        /// <summary>
        /// While this is false, Handle_layoutControl1_ClickTypeChanged ignores changes. The
        /// ClickType setter turns it off around its own change of the layout click type. Otherwise
        /// that change would call the setter again with Default and cancel the mode being set.
        /// </summary>
        bool _LayoutControlClickTypeChangedHandlerEnabled = true;
        /// <summary>
        /// When true, FormClosing skips both the dirty check and the save dialog and goes straight
        /// to teardown.
        /// </summary>
        bool _CloseWithoutSaveRequest = false;

        /// <summary>
        /// Snapping strategy for inserting objects and for moving points, sections and objects with
        /// Ctrl. It is passed to _PointSnapper during insert modes and straight to RubberBandTools.
        /// </summary>
        InsertObjectPointSnapper _InsertObjectPointSnapper = null;
        /// <summary>
        /// Snapping strategy for split lines. MouseDown primes it with the selected object through
        /// SnapFirstPoint before digitising a polygon split, and resets it afterwards.
        /// </summary>
        SplitPolygonPointSnapper _SplitPolygonPointSnapper = null;

        /// <summary>
        /// Shared snap driver. The first mouse move in an insert or split mode initialises it with
        /// the matching strategy. It then stays bound to that strategy until Reset, which the
        /// ClickType setter calls whenever the layout click type is not an insert type.
        /// </summary>
        DefaultPointSnapper _PointSnapper = new DefaultPointSnapper();

        /// <summary>
        /// Highlights the object part under the cursor in the separate and delete part modes. It is
        /// reset before zoom changes, before a part is deleted and on close.
        /// </summary>
        ObjectHighlighter _ObjectHighlighter = null;

        /// <summary>
        /// Created on first use by ShowDialog_AdjustImage. DialogAdjustImageClosed sets it back to
        /// null. The SetAdjustImageRefPoint action uses it without a null check.
        /// </summary>
        DialogAdjustImage _DialogAdjustImage = null;

        #endregion

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private SymeLor.GeoMarketing.RegioControls.LayoutControl layoutControl1;
        private System.Windows.Forms.Panel frmEditor_Fill_Panel;

        /// <summary>
        /// Disposes only the designer container. The cursors are freed separately in FormClosing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.layoutControl1 = new SymeLor.GeoMarketing.RegioControls.LayoutControl();
            this.frmEditor_Fill_Panel = new System.Windows.Forms.Panel();
            this.frmEditor_Fill_Panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // layoutControl1
            // 
            this.layoutControl1.ActiveMap = null;
            this.layoutControl1.AutoCalcSize = true;
            this.layoutControl1.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.layoutControl1.ClickType = SymeLor.GeoMarketing.Api.LayoutClickType.Select;
            this.layoutControl1.CollectRefreshRects = false;
            this.layoutControl1.ContextMenuLocked = false;
            this.layoutControl1.DrawControlBorderAndShadow = true;
            this.layoutControl1.InitialLayoutPosition = new System.Drawing.Point(0, 0);
            this.layoutControl1.InitialZoom = 100F;
            this.layoutControl1.InitialZoomType = SymeLor.GeoMarketing.Api.LayoutZoomType.Page;
            this.layoutControl1.LayoutPosition = new System.Drawing.Point(40, 40);
            this.layoutControl1.Location = new System.Drawing.Point(0, 0);
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.RefreshEnabled = true;
            this.layoutControl1.Size = new System.Drawing.Size(292, 273);
            this.layoutControl1.TabIndex = 0;
            this.layoutControl1.TooltipsEnabled = true;
            this.layoutControl1.Zoom = 100F;
            this.layoutControl1.ZoomType = SymeLor.GeoMarketing.Api.LayoutZoomType.Page;
            // 
            // frmEditor_Fill_Panel
            // 
            this.frmEditor_Fill_Panel.Controls.Add(this.layoutControl1);
            this.frmEditor_Fill_Panel.Cursor = System.Windows.Forms.Cursors.Default;
            this.frmEditor_Fill_Panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.frmEditor_Fill_Panel.Location = new System.Drawing.Point(0, 0);
            this.frmEditor_Fill_Panel.Name = "frmEditor_Fill_Panel";
            this.frmEditor_Fill_Panel.Size = new System.Drawing.Size(292, 273);
            this.frmEditor_Fill_Panel.TabIndex = 0;
            // 
            // frmEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Controls.Add(this.frmEditor_Fill_Panel);
            this.Name = "frmEditor";
            this.Text = "frmEditor";
            this.frmEditor_Fill_Panel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Order matters here. InitializeComponent must run first because every later step uses
        /// layoutControl1. The snappers are built after AttachLayout and keep the ActiveMap and
        /// DisplayContext the control has at that point. Any exception goes to
        /// HandleUnexpectedException and leaves the form partly set up, for example with null
        /// cursors.
        /// </summary>
        public frmEditor()
        {
            try
            {
                InitializeComponent();

                //setting the icon
                this.Icon = SymeLor.GeoMarketing.EditorApi.Properties.Resources.Editor;

                // attaching to the layout
                _Layout = EditorManager.Instance.Layout;

                // formating the display
                this.MdiParent = GuiComponentAccessor.Instance.MdiParent;
                this.SetDisplayImage(SymeLor.GeoMarketing.EditorApi.Properties.Resources.ButtonImage_StartEditor);

                // WindowState depends on the active MDI - es taken
                Form activeMDI = GuiComponentAccessor.Instance.ActiveMdiChild;
                // The new window copies the maximised state of the active MDI child. It opens
                // Normal when that child is not maximised, and Maximized when it is or when there
                // is no active child. InitialWindowState is kept equal to WindowState in each
                // case.
                if (activeMDI != null)
                {
                    if (activeMDI.WindowState != FormWindowState.Maximized)
                    {
                        this.WindowState = FormWindowState.Normal;
                        this.InitialWindowState = FormWindowState.Normal;
                    }
                    else
                    {
                        this.WindowState = FormWindowState.Maximized;
                        this.InitialWindowState = FormWindowState.Maximized;
                    }
                }
                else
                {
                    this.WindowState = FormWindowState.Maximized;
                    this.InitialWindowState = FormWindowState.Maximized;
                }

                this.layoutControl1.SetFullMappingMode(true);
                this.layoutControl1.AttachLayout(_Layout);

                // set handlers
                this.FormClosing += new FormClosingEventHandler(Handle_frmEditor_FormClosing);
                // Mouse moves prepare an action and mouse downs run it, so both handlers must stay
                // attached together.
                this.layoutControl1.MouseMove += new SymeLor.GeoMarketing.RegioControls.LayoutControl.MouseHandler(Handle_layoutControl1_MouseMove);
                this.layoutControl1.MouseDown += new SymeLor.GeoMarketing.RegioControls.LayoutControl.MouseHandler(Handle_layoutControl1_MouseDown);
                this.layoutControl1.ClickTypeChanged += new EventHandler(Handle_layoutControl1_ClickTypeChanged);
                // Two key paths: the display control's KeyDown drives the snap-distance key, and
                // the layout control's KeyPressed drives arrow panning and F6.
                this.layoutControl1.DisplayControl.KeyDown += new KeyEventHandler(Handle_DisplayControl_KeyDown);
                this.layoutControl1.KeyPressed += new SymeLor.GeoMarketing.RegioControls.LayoutControl.KeyHandler(Handle_layoutControl1_KeyDown);

                //set api listemers
                InitApiListeners();

                // create cursors
                CreateCursors();

                // init snap
                DefaultPointSnapper.SnappedPathColor = System.Drawing.Color.LightBlue;
                // These are static members set through the type, so the snapped-path colour and
                // width apply to every DefaultPointSnapper, not just _PointSnapper.
                DefaultPointSnapper.SnappedPathWidth = 8;
                _InsertObjectPointSnapper = new InsertObjectPointSnapper(this.layoutControl1.ActiveMap, this.layoutControl1.DisplayContext);
                _SplitPolygonPointSnapper = new SplitPolygonPointSnapper(this.layoutControl1.ActiveMap, this.layoutControl1.DisplayContext);

                // init ObjectHighlighter
                _ObjectHighlighter = new ObjectHighlighter();
                // Init receives the form itself and runs after the layout has been attached.
                _ObjectHighlighter.Init(this);

                _IsClosed = false;

                this.Text = EditorManager.StringTable.Get("WindowText_Editor");
			}
            catch (Exception ex)
            {
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }
        #endregion

        # region Overrides

        /// <summary>
        /// Ties the form to the editor plugin by returning the EditorManager's guid.
        /// </summary>
        public override Guid GetGuid()
        {
            return EditorManager.Guid;
        }


        public override string GetKey()
        {
            return _FormKey;
        }


        /// <summary>
        /// Only acts once an editor session exists. While the form is active, its layout control is
        /// published as the GUI's external active layout control. On deactivation that is cleared
        /// to null, and the insert-object buttons are refreshed either way.
        /// </summary>
        public override void MdiChildActivated(bool activated)
        {
            try
            {
                // nur wenn Editor bereits inizialisiert wurde
                if (EditorManager.Instance.EditorSession != null)
                {
                    EditorManager.Instance.EditorFormActivated(activated);
                    SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ExternalActiveLayoutControl = activated ? layoutControl1 : null;
                    EditorManager.Instance.GuiController.UpdateInsertObjectButtons();
                }
            }
            catch (Exception ex)
            {
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }


        /// <summary>
        /// Ignores calls while closing or with a zero width or height, and otherwise makes the
        /// layout control fill the client area from the origin. Exceptions are reported, not
        /// thrown.
        /// </summary>
        public override void UpdateLayout(int NewWidth, int NewHeight)
        {
            try
            {
                if (!_IsClosing && layoutControl1 != null && NewWidth != 0 && NewHeight != 0) 
				{
					this.layoutControl1.Location = new Point(0,0);
					this.layoutControl1.ClientSize = new System.Drawing.Size(NewWidth, NewHeight);
				}
            }
            catch (Exception ex)
            {
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }


        /// <summary>
        /// Always reports navigation state, with no conditions.
        /// </summary>
        public override bool HasNavigationState()
        {
            return true;
        }

        /// <summary>
        /// Delegates to EditorManager, which owns the editor state that goes into the workspace.
        /// </summary>
        public override MemoryStream GetWorkspaceItemData()
        {
            return EditorManager.Instance.CreateWorkspaceData();
        }

		/// <summary>
		/// Only the SaveResourceAs tab menu item is handled, and it calls EditorManager.mcSave.
		/// Every other item is ignored.
		/// </summary>
		public override void TabContextMenuItemClicked(ResourceFormTabContextMenuItem menuItem)
		{
			if (menuItem == ResourceFormTabContextMenuItem.SaveResourceAs) // Tab-ContextMenu "SaveAs"
			{
				EditorManager.Instance.mcSave();
			}
		}

        public override void CloseAndWaitForRestoreWorkspace()
        {
            EditorManager.Instance.CloseAndWaitForRestoreWorkspace();
        }

        #endregion


        #region Properties

        public bool CanHandleLayoutEvent
        {
            get { return _CanHandleLayoutEvent; }
            set { _CanHandleLayoutEvent = value; }
        }

        /// <summary>
        /// changes the LayoutControl.ClickType
        /// </summary>
        public EditorClickType ClickType
        {
            get { return _ClickType; }
            // Both changes to the layout click type run with the changed handler switched off, and
            // its earlier state is restored afterwards. A non-Default mode forces Pan. Going back
            // to Default switches to Select only if the control is still in Pan, so a click type
            // set by the user is kept. Example: setting SplitObject puts the control in Pan. Pan
            // is not an insert type, so the snapper is reset, and the next split move initialises
            // it with the split strategy.
            set
            {
                if (value != EditorClickType.Default)
                {
                    bool oldHandlerEnablement = EnableLayoutControlClickTypeChangedHandler(false);
                    layoutControl1.ClickType = SymeLor.GeoMarketing.Api.LayoutClickType.Pan;
                    EnableLayoutControlClickTypeChangedHandler(oldHandlerEnablement);
                }

                if (layoutControl1.ClickType == SymeLor.GeoMarketing.Api.LayoutClickType.Pan && value == EditorClickType.Default)
                {
                    bool oldHandlerEnablement = EnableLayoutControlClickTypeChangedHandler(false);
                    layoutControl1.ClickType = SymeLor.GeoMarketing.Api.LayoutClickType.Select;
                    EnableLayoutControlClickTypeChangedHandler(oldHandlerEnablement);
                }

                _ClickType = value;

                // The check reads the layout click type after any change above, so snap state
                // survives only while an insert click type is active.
                if (!IsInsertObjectClickType())
                {
                    _PointSnapper.Reset();
                }

                // Refreshes the toolbar state on every assignment, even when the value does not
                // change.
                EditorManager.Instance.GuiController.UpdateStateButtons();
            }
        }

        /// <summary>
        /// Property:    CloseWithoutSaveRequest
        /// Description: reset IsDirty-Flag bevor layoutcontrol detached wird, so dass keine Rueckfrage "Sollen die Aenderungen gepsiechert werden?" stattfinden kann
        /// </summary>
        public bool CloseWithoutSaveRequest
        {
            get { return _CloseWithoutSaveRequest; }
            set { _CloseWithoutSaveRequest = value; }
        }

        public RegioControls.LayoutControl LayoutControl
        {
            get { return layoutControl1; }
        }

        public Api.Map Map
        {
            get { return this.layoutControl1.ActiveMap; }
        }

        /// <summary>
        /// Null when there is no active map. Otherwise this is the map's work layer, which can
        /// itself be null.
        /// </summary>
        public Api.MapLayer WorkLayer
        {
            get
            {
                if (this.layoutControl1.ActiveMap != null)
                    return this.layoutControl1.ActiveMap.WorkLayer;

                return null;
            }
        }

        public bool IsClosing
        {
            get { return _IsClosing; }
        }

        #endregion


		// our methods -------------------------------------------------------------

		#region set/detach api listener

        private void InitApiListeners()
        {
            // These subscriptions let the application reach this form until DetachApiListeners
            // removes them in FormClosing. All three handlers first check IsDisposed.
            _Layout.Application.BeforeChangeZoomRect += new BeforeChangeZoomRectHandler(Handle_Application_BeforeChangeZoomRect);
            _Layout.Application.LayerSelectionChanged += new LayerSelectionChangedHandler(Handle_Application_LayerSelectionChanged);
            _Layout.Application.MapLayerStateChanged += new Api.MapLayerStateChangedHandler(Handle_Application_MapLayerStateChanged);
        }

        private void DetachApiListeners()
        {
            // Removing through new delegate instances works because .NET delegates compare equal
            // when their target and method match.
            _Layout.Application.BeforeChangeZoomRect -= new BeforeChangeZoomRectHandler(Handle_Application_BeforeChangeZoomRect);
            _Layout.Application.LayerSelectionChanged -= new LayerSelectionChangedHandler(Handle_Application_LayerSelectionChanged);
            _Layout.Application.MapLayerStateChanged -= new Api.MapLayerStateChangedHandler(Handle_Application_MapLayerStateChanged);
        }

        #endregion

        /// <summary>
        /// Returns the previous state so that callers can restore it, which keeps nested disable
        /// and restore pairs correct.
        /// </summary>
        private bool EnableLayoutControlClickTypeChangedHandler(bool enable)
        {
            bool oldEnablement = _LayoutControlClickTypeChangedHandlerEnabled;
            _LayoutControlClickTypeChangedHandlerEnabled = enable;
            return oldEnablement;
        }

        /// <summary>
        /// Tells EditorManager before the base class raises Closed. An exception from
        /// EditorFormClosed skips base.OnClosed and is only reported.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            try
            {
                EditorManager.Instance.EditorFormClosed();
                base.OnClosed(e);
            }
            catch (Exception ex)
            {
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        #region create/delete cursors

        /// <summary>
        /// Each cursor is built from a resource byte array through a MemoryStream, and the stream
        /// is closed right after the Cursor is constructed. The order only matters for which
        /// cursors already exist if one resource fails to load.
        /// </summary>
        private void CreateCursors()
        {
            System.IO.MemoryStream ms = new MemoryStream(SymeLor.GeoMarketing.EditorApi.Properties.Resources.Cursor_MovePoint);
            _MovePointCursor = new Cursor(ms);
            ms.Close();

            ms = new MemoryStream(SymeLor.GeoMarketing.EditorApi.Properties.Resources.Cursor_InsertPoint);
            _InsertPointCursor = new Cursor(ms);
            ms.Close();

            ms = new MemoryStream(SymeLor.GeoMarketing.EditorApi.Properties.Resources.Cursor_DeletePoint);
            _DeletePointCursor = new Cursor(ms);
            ms.Close();

            ms = new MemoryStream(SymeLor.GeoMarketing.EditorApi.Properties.Resources.Cursor_SeparateObjectPart);
            _SeparateObjectPartCursor = new Cursor(ms);
            ms.Close();

            ms = new MemoryStream(SymeLor.GeoMarketing.EditorApi.Properties.Resources.Cursor_DeleteObjectPart);
            _DeleteObjectPartCursor = new Cursor(ms);
            ms.Close();

            ms = new MemoryStream(SymeLor.GeoMarketing.EditorApi.Properties.Resources.Cursor_InvalidGeoPosition);
            _InvalidGeoPositionCursor = new Cursor(ms);
            ms.Close();
            
            ms = new MemoryStream(SymeLor.GeoMarketing.EditorApi.Properties.Resources.Cursor_InsertObject_Polygon);
            _InsertPolygonObjectCursor = new Cursor(ms);
            ms.Close();

            ms = new MemoryStream(SymeLor.GeoMarketing.EditorApi.Properties.Resources.Cursor_InsertObject_Polyline);
            _InsertPolylineObjectCursor = new Cursor(ms);
            ms.Close();

            ms = new MemoryStream(SymeLor.GeoMarketing.EditorApi.Properties.Resources.Cursor_InsertObject_Point);
            _InsertPointObjectCursor = new Cursor(ms);
            ms.Close();

            ms = new MemoryStream(SymeLor.GeoMarketing.EditorApi.Properties.Resources.Cursor_SplitObject);
            _SplitObjectCursor = new Cursor(ms);
            ms.Close();

            ms = new MemoryStream(SymeLor.GeoMarketing.EditorApi.Properties.Resources.Cursor_CanMove);
            _MoveObjectCursor = new Cursor(ms);
            ms.Close();

            ms = new MemoryStream(SymeLor.GeoMarketing.EditorApi.Properties.Resources.Cursor_SetAdjustImageRefPoint);
            _SetAdjustImageRefPointCursor = new Cursor(ms);
            ms.Close();
        }


        /// <summary>
        /// Precondition: CreateCursors ran to completion, because every field is dereferenced.
        /// _SavedCursor and _BeforeRubberBandLoopCursor are not disposed here because they only
        /// refer to cursors taken from the display control.
        /// </summary>
        private void DisposeCursors()
        {
            _MovePointCursor.Dispose();
            _InsertPointCursor.Dispose();
            _DeletePointCursor.Dispose();
            _SeparateObjectPartCursor.Dispose();
            _DeleteObjectPartCursor.Dispose();
            _InvalidGeoPositionCursor.Dispose();
            _InsertPointObjectCursor.Dispose();
            _InsertPolygonObjectCursor.Dispose();
            _InsertPolylineObjectCursor.Dispose();
            _SplitObjectCursor.Dispose();
            _MoveObjectCursor.Dispose();
            _SetAdjustImageRefPointCursor.Dispose();
        }

        #endregion set/delete cursors

        /// <summary>
        /// Maps pixel to layout to geo and keeps only the validity flag from LayoutToGeo. It uses
        /// ActiveMap without a null check, so an active map is required.
        /// </summary>
        private bool IsGeoPositionValid(Point pixelPoint)
        {
            Point layoutPoint = this.layoutControl1.DisplayContext.ToLayout(pixelPoint);
            bool geoPointValid = false;

            layoutPoint = this.layoutControl1.ActiveMap.LayoutToGeo(layoutPoint, out geoPointValid);

            return geoPointValid;
        }

        /// <summary>
        /// Maps pixel to layout through the display context, then layout to geo through the map.
        /// The validity flag is dropped. Without an active map it returns (0,0), which callers
        /// cannot tell apart from a real origin.
        /// </summary>
        internal Point TransformPixelToGeo(Point pixelPoint)
        {
            if (this.layoutControl1.ActiveMap != null)
            {
                bool geoPointValid = true;

                Point layoutPoint = this.layoutControl1.DisplayContext.ToLayout(pixelPoint);

                return this.layoutControl1.ActiveMap.LayoutToGeo(layoutPoint, out geoPointValid);
            }

            return new Point(0, 0);
        }

        /// <summary>
        /// The reverse path: geo to layout through the map, then layout to pixel. The validity flag
        /// is again dropped, and (0,0) is returned without an active map.
        /// </summary>
        internal Point TransformGeoToPixel(Point geoPoint)
        {
            if (this.layoutControl1.ActiveMap != null)
            {
                bool geoPointValid = true;

                Point layoutPoint = this.layoutControl1.ActiveMap.GeoToLayout(geoPoint, out geoPointValid);

                return this.layoutControl1.DisplayContext.ToPixel(layoutPoint);
            }

            return new Point(0, 0);
        }

        /// <summary>
        /// True only for the point, polyline and polygon insert click types of the layout control.
        /// </summary>
        private bool IsInsertObjectClickType()
        {
            return (this.layoutControl1.ClickType == SymeLor.GeoMarketing.Api.LayoutClickType.InsertPointObject ||
                this.layoutControl1.ClickType == SymeLor.GeoMarketing.Api.LayoutClickType.InsertPolylineObject ||
                this.layoutControl1.ClickType == SymeLor.GeoMarketing.Api.LayoutClickType.InsertPolygonObject);
        }

        /// <summary>
        /// Polyline parts must keep at least two points after a deletion, so they need more than
        /// two now. Polygon parts need more than three. Example: a polyline part with 3 points may
        /// lose one and a part with 2 may not; a polygon part with 4 stored points may lose one and
        /// one with 3 may not. Other layer types, a missing map or work layer, and an out-of-range
        /// part index all give false.
        /// </summary>
        private bool CanDeleteVertex(int objectIndex, int partIndex)
        {
            if (this.layoutControl1.ActiveMap != null)
            {
                if (this.layoutControl1.ActiveMap.WorkLayer != null)
                {
                    if ((this.layoutControl1.ActiveMap.WorkLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Polygon) ||
                        this.layoutControl1.ActiveMap.WorkLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Polyline)
                    {
                        // objectIndex is passed on unchecked. Only partIndex is range-checked
                        // against the returned parts.
                        System.Drawing.Point[][] objParts = this.layoutControl1.ActiveMap.WorkLayer.Layer.GetGeoObjectCoordinates(objectIndex);

                        if (partIndex >= 0 && partIndex < objParts.Length)
                        {
                            if (this.layoutControl1.ActiveMap.WorkLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Polyline)
                            {
                                return (objParts[partIndex].Length > 2);
                            }
                            else
                            {
                                if (this.layoutControl1.ActiveMap.WorkLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Polygon)
                                {
                                    // zwei gemeinsame Punkte sind immmer da
                                    return (objParts[partIndex].Length > 3);
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// check whether a LayoutElement of type Image exists and is selected 
        /// </summary>
        internal bool IsOneImageElementSelected()
        {
            // True only for an image work layer with exactly one selected element whose layout
            // element type is Graphic. The two enums are compared as ints because they are
            // different enum types.
            Api.Map map = EditorManager.Instance.Map;

            if (map == null || map.WorkLayer == null ||
                map.WorkLayer.Layer.Type != Api.LayerType.Image ||
                map.WorkLayer.Layer.SelectedIndices == null)
            {
                return false;
            }

            if (map.WorkLayer.Layer.SelectedIndices.Length != 1)
            {
                return false;
            }

            Api.LayoutElement objElem = map.WorkLayer.Layer.GetObjectLayerElement((int)map.WorkLayer.Layer.SelectedIndices.GetValue(0));

            if (objElem == null || ((int)objElem.Type) != ((int)(RgLayoutElementType.Graphic)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Can have side effects. Unless the work layer is an image layer with exactly one selected
        /// element, it asks for an image file, may create and insert a new image layer that becomes
        /// the work layer, adds an image element and selects it. It returns null when there is no
        /// map, when the dialog is cancelled or the file does not exist, or when the one selected
        /// element is not Graphic.
        /// </summary>
        private Api.ImageElement GetSelectedImage()
        {
            Api.Map map = EditorManager.Instance.Map;

            if (map == null)
            {
                return null;
            }

            // find out, whether we need a new image layer
            bool createImageLayer = false;
            if (map.WorkLayer == null || map.WorkLayer.Layer.Type != Api.LayerType.Image)
                createImageLayer = true;

            // Find out if we need to add a new ImageElement
            bool addImageElement = false;
            // If createImageLayer is true, the short-circuit stops the WorkLayer from being
            // dereferenced, since it may be null.
            if (createImageLayer || map.WorkLayer.Layer.SelectedIndices == null || map.WorkLayer.Layer.SelectedIndices.Length != 1)
                addImageElement = true;

            // Add an element if not exactly one image-element is selected
            if (addImageElement)
            {
                // Request an image-path from a dialog
                string imagePath = this.RequestImageFromFile();

                // A cancelled dialog returns "", so IsNullOrEmpty ends the method with null before
                // anything is created.
                if (!String.IsNullOrEmpty(imagePath) && File.Exists(imagePath))
                {
                    if (createImageLayer)
                    {
                        // Create a new layer
                        Api.Layer newImgLayer = map.Project.NewLayer(this.CreateNameForNewObjectLayer(map.Application), Api.LayerType.Image, null);
                        // The new layer takes the map's projection as its default before it is
                        // inserted at position -1 and made the work layer.
                        newImgLayer.DefaultProjection = map.Projection;

                        // Add that new layer to the map
                        Api.MapLayer newMapLayer = map.InsertLayer(newImgLayer.Key, -1);

                        // Take that new layer as worklayer
                        map.WorkLayer = newMapLayer;
                    }

                    // Create a 'recommended' georeferencepoint
                    RECTANGLE layoutMapImageRect = map.Rectangle;
                    // The suggested placement is the map rectangle shrunk by a tenth of its width
                    // on every side, the top and bottom included. Example: left 0, right 1000, top
                    // 800, bottom 0 gives itemSize 100 and an item rectangle of left 100, top 700,
                    // right 900, bottom 100. Top is decreased and bottom increased, so layout Y
                    // grows upward here.
                    int itemSize = layoutMapImageRect.AbsWidth / 10;
                    RECTANGLE itemRect = new RECTANGLE(layoutMapImageRect.Left + itemSize, layoutMapImageRect.Top - itemSize, layoutMapImageRect.Right - itemSize, layoutMapImageRect.Bottom + itemSize);
                    // AddImage takes the placement in projected coordinates together with the map
                    // projection, so the layout rectangle is converted first.
                    RectF layMapImageRect_Proj = map.LayoutToProjected(itemRect);

                    // Add the new image-layerelement to the worklayer-map
                    Api.ImageElement newImgElement = map.WorkLayer.Layer.AddImage(layMapImageRect_Proj, map.Projection, imagePath);

                    // Select the element in the MapLayerElemntAccessor
                    map.WorkLayer.Layer.SelectObject(newImgElement.Index, true);
                }
                else
                {
                    // No image-element was created
                    return null;
                }
            }

            // Reached either with exactly one selection already in place or after the new element
            // was selected. The first selected index is unboxed through Array.GetValue.
            Api.LayoutElement objElem = map.WorkLayer.Layer.GetObjectLayerElement((int)map.WorkLayer.Layer.SelectedIndices.GetValue(0));
            if (((int)objElem.Type) == ((int)(RgLayoutElementType.Graphic)))
            {
                return (Api.ImageElement)objElem;
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// CheckFileExists is off, so any typed name is accepted. GetSelectedImage checks
        /// File.Exists itself. Cancel returns "" rather than null.
        /// </summary>
        private string RequestImageFromFile()
        {
            System.Windows.Forms.OpenFileDialog oFileDialog = new System.Windows.Forms.OpenFileDialog();
            oFileDialog.Filter = EditorManager.StringTable.Get("DlgFilter_Pictures");
            oFileDialog.CheckFileExists = false;
            oFileDialog.Title = EditorManager.StringTable.Get("DlgCaption_SelectPicture");

            if (oFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return oFileDialog.FileName;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Tries the base name first, then "Name (1)", "Name (2)" and so on until SearchLayer finds
        /// nothing. Example: if the base name and "(1)" exist, the result is the base name plus "
        /// (2)". After 10000 numbered attempts it gives up and returns the base name, even though
        /// that name is taken.
        /// </summary>
        private string CreateNameForNewObjectLayer(Api.RegioApplication application)
        {
            int iLayerNr = 0;
            int maxNoOfLayersTested = 10000;
            string baseName = EditorManager.StringTable.Get("DefaultNewObjectLayerName");
            string newName = baseName;
            Api.Layer layer = application.Project.SearchLayer(newName);

            while (layer != null)
            {
                iLayerNr++;
                newName = baseName + " (" + iLayerNr.ToString() + ")";
                layer = application.Project.SearchLayer(newName);

                if (iLayerNr >= maxNoOfLayersTested)
                {
                    return baseName;
                }
            }

            return newName;
        }

        /// <summary>
        /// display dialog to position reference points on selected image element 
        /// </summary>
        internal void ShowDialog_AdjustImage()
        {
            // The dialog object is reused while it exists. It is only set up and shown if it is
            // not already visible, and only when GetSelectedImage yields an image, which may first
            // prompt for a file and create a layer. The form is the owner.
            if (_DialogAdjustImage == null)
            {
                _DialogAdjustImage = new DialogAdjustImage();
            }

            if (!_DialogAdjustImage.Visible)
            {
                var image = this.GetSelectedImage();
                if (image != null)
                {
                    _DialogAdjustImage.Init(image, this.Map);
                    _DialogAdjustImage.Show(this);
                }
            }
        }

        /// <summary>
        /// Asks a visible dialog to close. The field is kept until DialogAdjustImageClosed clears
        /// it.
        /// </summary>
        internal void CloseDialog_AdjustImage()
        {
            if (_DialogAdjustImage != null)
            {
                if (_DialogAdjustImage.Visible)
                {
                    _DialogAdjustImage.CloseDialog();
                }
            }
        }

        /// <summary>
        /// Resets the editor mode to Default, which also leaves SetAdjustImageRefPoint and returns
        /// the layout control from Pan to Select. Dropping the reference means the next
        /// ShowDialog_AdjustImage creates a fresh dialog.
        /// </summary>
        internal void DialogAdjustImageClosed()
        {
            this.ClickType = EditorClickType.Default;
            _DialogAdjustImage = null;
        }

        /// <summary>
        /// Keeps an open dialog tied to its image. It closes the dialog when the work layer is
        /// missing or not an image layer, when exactly one image element is no longer selected, or
        /// when a different image is selected. IsOneImageElementSelected is tested first, so
        /// GetSelectedImage here never prompts for a file or creates anything.
        /// </summary>
        private void CheckAdjustImageDialog()
        {
            if (_DialogAdjustImage != null)
            {
                if (_DialogAdjustImage.Visible)
                {
                    // Dialog ist geoeffnet
                    if (this.Map.WorkLayer == null || this.Map.WorkLayer.Layer.Type != Api.LayerType.Image)
                    {
                        // Worklayer existiert nicht: Close
                        this.CloseDialog_AdjustImage();
                        return;
                    }

                    // Pruefe, ob ein Image im Worklayer selektiert ist
                    var image = this.IsOneImageElementSelected() ? this.GetSelectedImage() : null;
                    if (image == null)
                    {
                        // kein Bild selektiert: Dialog wieder schliessen
                        this.CloseDialog_AdjustImage();
                        return;
                    }

                    // ueberpruefe, ob das Bild noch dasselbe ist
                    if (image.Key != _DialogAdjustImage.ImageElement.Key)
                    {
                        // nicht mehr dasselbe Bild selektiert: Dialog schliessen
                        this.CloseDialog_AdjustImage();
                        return;
                    }
                }
            }
        }


        #region event-callbacks

        /// <summary>
        /// Acts only for this form's own map, and only while the form and its control are alive.
        /// The current snap and the part highlight are dropped before the zoom rectangle changes.
        /// The CancelEventArgs is left alone, so the change goes ahead.
        /// </summary>
        void Handle_Application_BeforeChangeZoomRect(Api.Map map, System.ComponentModel.CancelEventArgs e)
        {
            if (IsDisposed || layoutControl1 == null || layoutControl1.IsDisposed)
                return;

            if (layoutControl1.ActiveMap == null || !layoutControl1.ActiveMap.Equals(map))
                return;

            if (_PointSnapper.Initialized)
                _PointSnapper.ResetCurrentSnap();

            this._ObjectHighlighter.Reset();
        }

        /// <summary>
        /// A change in selection can add or remove the single selected image. So the adjust-image
        /// button is refreshed, and an open dialog is checked against the new selection.
        /// </summary>
        void Handle_Application_LayerSelectionChanged(Api.Layer layer, int[] Indices)
        {
            if (this.IsDisposed || this.layoutControl1 == null || this.layoutControl1.IsDisposed)
                return;

            EditorManager.Instance.GuiController.UpdateAdjustImageButton();

            this.CheckAdjustImageDialog();
        }

        /// <summary>
        /// A change in work layer or layer state can remove the image work layer, which triggers
        /// the same button refresh and dialog check as a selection change.
        /// </summary>
        void Handle_Application_MapLayerStateChanged(MapLayer.StateChangeStyle changestyle, MapLayer maplayer, MapLayer OldWorkLayer)
        {
            if (this.IsDisposed || this.layoutControl1 == null || this.layoutControl1.IsDisposed)
                return;

            EditorManager.Instance.GuiController.UpdateAdjustImageButton();

            this.CheckAdjustImageDialog();
        }


        /// <summary>
        /// Close sequence: the manager's dirty check, then the save dialog for this layout's key,
        /// and either one can cancel. After that: mark closing, detach the layout, clear the
        /// external control, hide the error checker, dispose cursors, unhook the application
        /// events, reset the highlighter and close the adjust dialog. Exceptions are reported and
        /// do not cancel the close.
        /// </summary>
        void Handle_frmEditor_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (IsDisposed)
                return;

            try
            {
                // problems seemed to occur again and again. seems to be a kind of recursion caused by another layoutcontrol is closed. seems not to happem t any time
                if (_IsClosed)
                    return;

                // With CloseWithoutSaveRequest set, neither the dirty check nor the save dialog
                // runs.
                if (!_CloseWithoutSaveRequest)
                {
                    if (!EditorManager.Instance.ContinueClosingIfDirty())
                    {
                        e.Cancel = true;
                        return;
                    }

                    Collection<string> keys = new Collection<string>();
                    keys.Add(_Layout.Key);

                    if (!SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ShowSaveDialogBeforeCloseResource(_Layout, keys))
                    {
                        e.Cancel = true;
                        return;
                    }
                }

            	// _IsClosing is set before the detach so that UpdateLayout ignores any resize that
            	// comes in from this point on.
            	this._IsClosing = true;
            	this.layoutControl1.DetachLayout();
            	SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ExternalActiveLayoutControl = null;

            	EditorManager.Instance.GuiController.SetDockableErrorCheckerControlVisible(false);

            	// api listener
            	this.DisposeCursors();
            	this.DetachApiListeners();

            	// destroy objecthighlighter
            	this._ObjectHighlighter.Reset();

            	// Closing the dialog may run DialogAdjustImageClosed, which calls the ClickType
            	// setter and therefore touches the layout control and the GUI controller. So this
            	// step comes after the detach.
            	this.CloseDialog_AdjustImage();
            }
            catch (Exception ex)
            {
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
            finally
            {
                // e.Cancel is read here after either cancel path has returned, so _IsClosed only
                // becomes true for a close that goes through.
                if (!e.Cancel)
                    _IsClosed = true;
            }
        }

        /// <summary>
        /// Decides what a left press here would do and shows it with the cursor. The checks run in
        /// order: the action is cleared; a missing map or work layer, or a work layer with a
        /// MemberLayer, ends the method; an invalid geo position shows the invalid cursor and ends
        /// it; adjust mode falls back to Default without a single image selected; then the
        /// mode-specific preparation runs. A prepared action shows the geo position and sets
        /// Cancel; otherwise the default cursor is shown.
        /// </summary>
        void Handle_layoutControl1_MouseMove(SymeLor.GeoMarketing.RegioControls.LayoutControl sender, MouseEventArgs e, ref bool Cancel)
        {
            if (IsDisposed)
                return;

            try
            {
                // Clearing first means that moving onto empty space drops whatever the last move
                // prepared. A click only ever acts on what lies under the cursor now.
                _MouseDownActionParams = null;

                if (layoutControl1.ActiveMap == null || layoutControl1.ActiveMap.WorkLayer == null || layoutControl1.ActiveMap.WorkLayer.Layer.MemberLayer != null)
                    return;

                // Check geocoordinate
                bool geoPointValid = false;
                Point layoutPoint = this.layoutControl1.DisplayContext.ToLayout(e.Location);
                Point geoPoint = layoutControl1.ActiveMap.LayoutToGeo(layoutPoint, out geoPointValid);

                // Set InvalidGeoPositionCursor
                if (geoPointValid == false)
                {
                    // This path returns with no action and Cancel untouched, and the invalid
                    // cursor stays until a later move over a valid position.
                    layoutControl1.Cursor = _InvalidGeoPositionCursor;

                    return;
                }

                // Adjust mode is only kept while exactly one image element is selected. Leaving it
                // through the setter also returns the layout control from Pan to Select.
                if (
                    (this.ClickType == EditorClickType.SetAdjustImageRefPoint)&&(!this.IsOneImageElementSelected())
                    )
                {
                    this.ClickType = EditorClickType.Default;
                }


                if (this.ClickType == EditorClickType.Default)
                {
                    // Insert types: the display control takes focus so that its KeyDown, which
                    // holds the snap-distance key, receives keys. The snapper is initialised with
                    // the insert strategy on first use, then gets the move. The cursor matches the
                    // geometry type, and a data-less InsertObject action is prepared.
                    if (layoutControl1.ClickType == Api.LayoutClickType.InsertPolygonObject || layoutControl1.ClickType == Api.LayoutClickType.InsertPolylineObject || layoutControl1.ClickType == Api.LayoutClickType.InsertPointObject)
                    {
                        if (!layoutControl1.DisplayControl.Focused)
                            layoutControl1.DisplayControl.Focus();

                        // init snapper if necessary
                        if (!_PointSnapper.Initialized)
                            _PointSnapper.Init(e.Location, _InsertObjectPointSnapper, layoutControl1.DisplayControl);

                        _PointSnapper.MouseMove(e.Location);

                        // Set Cursor
                        if (this.layoutControl1.ClickType == Api.LayoutClickType.InsertPolygonObject)
                            this.layoutControl1.Cursor = _InsertPolygonObjectCursor;
                        else if (this.layoutControl1.ClickType == Api.LayoutClickType.InsertPolylineObject)
                            this.layoutControl1.Cursor = _InsertPolylineObjectCursor;
                        else if (this.layoutControl1.ClickType == SymeLor.GeoMarketing.Api.LayoutClickType.InsertPointObject)
                            this.layoutControl1.Cursor = _InsertPointObjectCursor;

                        _MouseDownActionParams = new MouseDownActionParams(MouseDownAction.InsertObject, null);
                    }
                    else if (this.layoutControl1.ClickType == Api.LayoutClickType.Select)
                    {
                        // Check if one or more objects are selected and if the user is holding the associated key
                        if (SymeLor.GeoMarketing.Shared.Tools.IsKeyDown((short)VIRTUAL_KEYS.VK_CONTROL))
                        {
                            // Ctrl has priority in Select mode. It only prepares MoveObject on
                            // polygon layers, and only when the object under the cursor is already
                            // selected.
                            if (this.layoutControl1.ActiveMap.WorkLayer.Layer.Type == Api.LayerType.Polygon)
                            {
                                // GetObjectKeyAt returns an object key, with -1 for none. The key
                                // is turned into an index through GetObjectIndex before the
                                // selection test.
                                int iObjectKey = this.layoutControl1.ActiveMap.WorkLayer.GetObjectKeyAt(layoutPoint, this.layoutControl1.DisplayContext, false);

                                if (iObjectKey != -1)
                                {
                                    if (this.layoutControl1.ActiveMap.WorkLayer.Layer.IsSelected(this.layoutControl1.ActiveMap.WorkLayer.Layer.GetObjectIndex(iObjectKey)))
                                    {
                                        // Set Cursor
                                        layoutControl1.Cursor = _MoveObjectCursor;

                                        // Set Mousedown-Action
                                        _MouseDownActionParams = new MouseDownActionParams(MouseDownAction.MoveObject, null);
                                    }
                                }
                            }
                        }
                        else if (EditorManager.Instance.IsVertexDisplayOn(this.Map.WorkLayer) && SymeLor.GeoMarketing.Shared.Tools.IsKeyDown((short)VIRTUAL_KEYS.VK_A))
                        {
                            // With vertex display on and A held, the nearest work-layer edge
                            // within tolerance 5 is searched. Its two endpoints are stored as
                            // Edge0 and Edge1, and the cursor's geo position becomes the new
                            // vertex.
                            PairOf<Point>? nearestEdge = EditorManager.Instance.EditorSession.GetNearestWorkLayerEdge(e.Location, layoutControl1.DisplayContext.InternalDisplayContext, true, 5);

                            if (nearestEdge.HasValue)
                            {
                                // Set Cursor
                                layoutControl1.Cursor = _InsertPointCursor;
                                // Set Mousedown-Action
                                _MouseDownActionParams = new MouseDownActionParams(MouseDownAction.InsertPoint, new object[] { geoPoint, nearestEdge.Value[0], nearestEdge.Value[1] });
                            }
                        }
                        else if (EditorManager.Instance.IsVertexDisplayOn(this.Map.WorkLayer))
                        {
                            // Otherwise the nearest snap point within tolerance 5 decides. With X
                            // or Delete held it prepares deletion, but only if CanDeleteVertex
                            // allows it for that object part. Without those keys it prepares a
                            // move of that vertex. The stored GeoPoint is the vertex's own
                            // coordinate, not the cursor's.
                            SnapPointDescription? nearestVertex = EditorManager.Instance.EditorSession.GetNearestSnapPoint(e.Location, layoutControl1.DisplayContext.InternalDisplayContext, true, true, 5, true);

                            if (nearestVertex != null)
                            {
                                if (SymeLor.GeoMarketing.Shared.Tools.IsKeyDown((short)VIRTUAL_KEYS.VK_X) || SymeLor.GeoMarketing.Shared.Tools.IsKeyDown((short)VIRTUAL_KEYS.VK_DELETE))
                                {
                                    if (CanDeleteVertex(nearestVertex.Value.ObjectIndex, nearestVertex.Value.PartIndex))
                                    {
                                        // Set Cursor
                                        layoutControl1.Cursor = _DeletePointCursor;

                                        _MouseDownActionParams = new MouseDownActionParams(MouseDownAction.DeletePoint, new object[] { nearestVertex.Value.PointCoordinates });
                                    }
                                }
                                else
                                {
                                    // Set Cursor
                                    layoutControl1.Cursor = _MovePointCursor;

                                    _MouseDownActionParams = new MouseDownActionParams(MouseDownAction.MovePoint, new object[] { nearestVertex.Value.PointCoordinates });
                                }
                            }
                        }
                    }
                }
                else if (this.ClickType == EditorClickType.SeparateObjectPart || this.ClickType == EditorClickType.DeleteObjectPart)
                {
                    // GetObjectPartAt returns an (object, part) pair, where -1 in either slot
                    // means nothing was found. The highlighter receives the pair even with -1
                    // values, so it is updated on every move in these modes.
                    PairOf<int> result = EditorManager.Instance.GetObjectPartAt(layoutControl1.ActiveMap.WorkLayer, e.Location, layoutControl1.DisplayContext, true, true, 5);

                    int objectIndex = result[0];
                    int partIndex = result[1];

                    if (objectIndex != -1 && partIndex != -1)
                    {
                        if (this.ClickType == EditorClickType.SeparateObjectPart)
                        {
                            // Set Cursor
                            layoutControl1.Cursor = _SeparateObjectPartCursor;

                            _MouseDownActionParams = new MouseDownActionParams(MouseDownAction.SeparateObjectPart, new object[] { objectIndex, partIndex });
                        }
                        else if (this.ClickType == EditorClickType.DeleteObjectPart)
                        {
                            // Set Cursor
                            layoutControl1.Cursor = _DeleteObjectPartCursor;

                            _MouseDownActionParams = new MouseDownActionParams(MouseDownAction.DeleteObjectPart, new object[] { objectIndex, partIndex });
                        }
                    }

                    _ObjectHighlighter.MouseMove(e.Location, objectIndex, partIndex);
                }
                else if (this.ClickType == EditorClickType.SplitObject)
                {
                    // Split mode follows the insert pattern but with the split strategy. The
                    // snapper's current SnappedPoint, which may be null, is stored with the
                    // action. MouseDown only splits when that point is present.
                    if (!layoutControl1.DisplayControl.Focused)
                        layoutControl1.DisplayControl.Focus();

                    // init snapper if necessary
                    if (!_PointSnapper.Initialized)
                        _PointSnapper.Init(e.Location, _SplitPolygonPointSnapper, layoutControl1.DisplayControl);

                    _PointSnapper.MouseMove(e.Location);

                    layoutControl1.Cursor = _SplitObjectCursor;

                    // The field was cleared when the handler started, so this condition holds and
                    // every move captures the latest snapped point.
                    if (!_MouseDownActionParams.HasValue || _MouseDownActionParams.Value.Action != MouseDownAction.SplitObject)
                        _MouseDownActionParams = new MouseDownActionParams(MouseDownAction.SplitObject, new object[] { _PointSnapper.SnappedPoint });
                }
                else if (this.ClickType == EditorClickType.SetAdjustImageRefPoint)
                {
                    // Set Cursor
                    layoutControl1.Cursor = _SetAdjustImageRefPointCursor;

                    // Adjust mode needs no data at prepare time. MouseDown gets the reference
                    // point from a rubber-band loop.
                    if (!_MouseDownActionParams.HasValue || _MouseDownActionParams.Value.Action != MouseDownAction.SetAdjustImageRefPoint)
                        _MouseDownActionParams = new MouseDownActionParams(MouseDownAction.SetAdjustImageRefPoint, null);
                }

                // Cancel is set only when an action was prepared, which marks the move as handled
                // by the editor. Moves with nothing prepared reset to the default cursor.
                if (_MouseDownActionParams.HasValue)
                {
                    EditorManager.Instance.GuiController.GuiComponentAccessor.ShowGeoPositionInStatusbar(geoPoint);

                    Cancel = true;
                }
                else
                {
                    this.layoutControl1.Cursor = Cursors.Default;
                }
            }
            catch (Exception ex)
            {
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Runs the action the last mouse move prepared. The cursor saved on entry is restored in
        /// finally, so wait cursors set below never outlast the handler. A middle-button pan is
        /// handled first, regardless of the prepared action. Everything else needs a prepared
        /// action, a map, a work layer without a MemberLayer, and the left button.
        /// </summary>
        void Handle_layoutControl1_MouseDown(SymeLor.GeoMarketing.RegioControls.LayoutControl sender, MouseEventArgs e, ref bool Cancel)
        {
            if (IsDisposed)
                return;

            Cursor savedCursor = layoutControl1.Cursor;

            try
            {
                // Bugzilla #3879
                // middle button pan
                if (e.Button == MouseButtons.Middle && this.layoutControl1.ClickType == SymeLor.GeoMarketing.Api.LayoutClickType.Pan)
                {
                    // The middle button pans only while the layout control is in Pan, which the
                    // ClickType setter forces for every editor mode. The current snap is dropped
                    // first.
                    if (_PointSnapper.Initialized)
                        _PointSnapper.ResetCurrentSnap();

                    this.layoutControl1.Pan();
                    Cancel = true;
                    return;
                }

                if (!_MouseDownActionParams.HasValue || this.layoutControl1.ActiveMap == null || this.layoutControl1.ActiveMap.WorkLayer == null || this.layoutControl1.ActiveMap.WorkLayer.Layer.MemberLayer != null)
                    return;

                // Only respond left mouse button
                if (e.Button != MouseButtons.Left)
                    return;

                // Get geo point
                Point geoPoint = this.TransformPixelToGeo(e.Location);

                // Every action except MovePoint first clears the vertex selection. MovePoint with
                // Shift builds on the existing selection, so it must survive until then.
                if (_MouseDownActionParams.Value.Action != MouseDownAction.MovePoint)
                {
                    // Unselect all vertices
                    BoundingBox refreshBoundingBox = new BoundingBox();
                    Point[] selectedVertices = EditorManager.Instance.EditorSession.SelectedVertices;
                    for (int index = 0; index < selectedVertices.Length; index++)
                        refreshBoundingBox.Extend(selectedVertices[index]);
                    EditorManager.Instance.EditorSession.UnselectAllVertices();
                    this.layoutControl1.ActiveMap.InternalMap.RedrawFromEditor(refreshBoundingBox);
                }

                // Check for mouse action
                if (_MouseDownActionParams.Value.Action == MouseDownAction.MovePoint)
                {
                    // Image layers have no vertices to move, so the press is ignored without
                    // setting Cancel.
                    if (layoutControl1.ActiveMap.WorkLayer.Layer.Type == Api.LayerType.Image)
                        return;

                    // Shift with exactly one other vertex selected tries to select the section
                    // between that vertex and the clicked one. Every other case falls through to
                    // selecting only the clicked vertex.
                    if (Tools.IsKeyDown((short)VIRTUAL_KEYS.VK_SHIFT))
                    {
                        Point clickedVertex = _MouseDownActionParams.Value.GeoPoint;
                        bool foundSection = false;

                        if (EditorManager.Instance.EditorSession.SelectedVertices.Length == 1 && !EditorManager.Instance.EditorSession.SelectedVertices[0].Equals(clickedVertex))
                        {
                            // Check if there is a common section
                            List<int> commonObjectIDs;
                            List<int> partIndices;
                            List<PairOf<int>> vertexIndices;
                            List<PairOf<int>> referenceObjects;
                            // Returns parallel lists with one entry for each pair of occurrences
                            // of the two vertices in the same part of a work-layer object. It also
                            // returns the unselected objects from every layer that contain both
                            // vertices, given as (layer key, object index) pairs.
                            this.GetSelectedSections(clickedVertex, out commonObjectIDs, out partIndices, out vertexIndices, out referenceObjects);

                            List<PairOf<int>> commonRefObjects = new List<PairOf<int>>();
                            List<int> commonPartIndices = new List<int>();
                            List<PairOf<int>> commonVertexIndices = new List<PairOf<int>>();
                            int[] tmpPartIndices = new int[0]; 
                            int[] tmpVertexIndices = new int[0];
                            int[] tmpPartIndices2 = new int[0];
                            int[] tmpVertexIndices2 = new int[0];

                            // Find common reference objects
                            for (int refObjectIndex = 0; refObjectIndex < referenceObjects.Count; refObjectIndex++)
                            {
                                Api.Layer refLayer = this.layoutControl1.ActiveMap.Project.Layers["LY" + System.Convert.ToString(referenceObjects[refObjectIndex][0])];
                                Point[][] parts = refLayer.GetGeoObjectCoordinates(referenceObjects[refObjectIndex][1]);

                                this.FindVertex(parts, EditorManager.Instance.EditorSession.SelectedVertices[0], out tmpPartIndices, out tmpVertexIndices);
                                this.FindVertex(parts, clickedVertex, out tmpPartIndices2, out tmpVertexIndices2);

                                for (int pointIndex = 0; pointIndex < tmpPartIndices.Length; pointIndex++)
                                {
                                    for (int pointIndex2 = 0; pointIndex2 < tmpPartIndices2.Length; pointIndex2++)
                                    {
                                        if (tmpPartIndices[pointIndex] == tmpPartIndices2[pointIndex2])
                                        {
                                            commonRefObjects.Add(referenceObjects[refObjectIndex]);
                                            commonPartIndices.Add(tmpPartIndices[pointIndex]);
                                            commonVertexIndices.Add(new PairOf<int>(tmpVertexIndices[pointIndex], tmpVertexIndices2[pointIndex2]));
                                        }
                                    }
                                }
                            }

                            // Common objects found
                            if (commonObjectIDs.Count > 0)
                            {
                                foundSection = true;

                                List<Point[]> splittedSections = new List<Point[]>();
                                // Create all possible sections
                                for (int i = 0; i < commonObjectIDs.Count; i++)
                                {
                                    Point[] part = this.layoutControl1.ActiveMap.WorkLayer.Layer.GetGeoObjectCoordinates(commonObjectIDs[i])[partIndices[i]];

                                    // On a polyline the section is the contiguous run between the
                                    // two vertex indices, both included. Example: indices 5 and 2
                                    // give min 2, max 5, length 4, and the section is part[2]
                                    // through part[5].
                                    if (layoutControl1.ActiveMap.WorkLayer.Layer.Type == Api.LayerType.Polyline)
                                    {
                                        int min;
                                        int max;

                                        if (vertexIndices[i][0] > vertexIndices[i][1])
                                        {
                                            min = vertexIndices[i][1];
                                            max = vertexIndices[i][0];
                                        }
                                        else
                                        {
                                            min = vertexIndices[i][0];
                                            max = vertexIndices[i][1];
                                        }

                                        int length = max - min + 1;
                                        Point[] newSection = new Point[length];

                                        for (int index = 0; index < length; index++)
                                            newSection[index] = part[min + index];

                                        this.AddIfNew(splittedSections, newSection);
                                    }
                                    else if (layoutControl1.ActiveMap.WorkLayer.Layer.Type == Api.LayerType.Polygon)
                                    {
                                        // A polygon gives two candidate arcs, each walking forward
                                        // and wrapping at the part length. Example: a part of
                                        // length 6 with indices 1 and 4 gives 1,2,3,4 and 4,5,0,1.
                                        // Both are offered.
                                        int pointIndex = vertexIndices[i][0];
                                        List<Point> newSection = new List<Point>();

                                        while (true)
                                        {
                                            if (pointIndex == part.Length) pointIndex = 0;
                                            newSection.Add(part[pointIndex]);

                                            if (pointIndex == vertexIndices[i][1])
                                                break;
                                            pointIndex++;
                                        }
                                        this.AddIfNew(splittedSections, newSection.ToArray());

                                        pointIndex = vertexIndices[i][1];
                                        newSection = new List<Point>();

                                        while (true)
                                        {
                                            if (pointIndex == part.Length)
                                                pointIndex = 0;
                                            newSection.Add(part[pointIndex]);

                                            if (pointIndex == vertexIndices[i][0])
                                                break;

                                            pointIndex++;
                                        }
                                        this.AddIfNew(splittedSections, newSection.ToArray());
                                    }
                                }

                                // The whole interactive selection runs in one work-layer
                                // transaction. On an exception, the catch releases mouse capture
                                // and rolls back before rethrowing.
                                this.layoutControl1.ActiveMap.WorkLayer.Layer.StartTransaction("SelectSectionVertices");
                                try
                                {
                                    // The shortest candidate starts as the shown section, and ties
                                    // keep the earlier one. Example: lengths 4, 3, 3 pick index 1.
                                    int index = -1;
                                    int minLength = int.MaxValue;
                                    for (int sectionIndex = 0; sectionIndex < splittedSections.Count; sectionIndex++)
                                    {
                                        if (splittedSections[sectionIndex].Length < minLength)
                                        {
                                            minLength = splittedSections[sectionIndex].Length;
                                            index = sectionIndex;
                                        }
                                    }

                                    // A modal loop with its own message handling. The mouse is
                                    // captured to the layout control, and messages are taken with
                                    // PeekMessage and PM_REMOVE without waiting. They are handled
                                    // here and never dispatched, so other windows do not see them.
                                    // finite ends the loop. repeatLoop becomes false after a
                                    // rubber-band move, after which S no longer acts.
                                    MSG msg = new MSG();
                                    bool finite = false;
                                    int oldIndex = -1;
                                    BoundingBox refreshBoundingBox = new BoundingBox();
                                    Point lastPos = Control.MousePosition;
                                    bool repeatLoop = true;
                                    Win.SetCapture(layoutControl1.Handle);
                                    do
                                    {
                                        // Show new Section on map
                                        if (oldIndex != index)
                                        {
                                            // The section is reselected and redrawn only when the
                                            // index has changed, so the loop does not redraw on
                                            // every poll.
                                            oldIndex = index;

                                            Point[] selectedVertices = EditorManager.Instance.EditorSession.SelectedVertices;
                                            for (int pointIndex = 0; pointIndex < selectedVertices.Length; pointIndex++)
                                                refreshBoundingBox.Extend(selectedVertices[pointIndex]);

                                            EditorManager.Instance.EditorSession.UnselectAllVertices();
                                            // The candidate's vertices become the vertex
                                            // selection, so the chosen section is what gets drawn,
                                            // deleted or replaced.
                                            EditorManager.Instance.EditorSession.SelectVertices(splittedSections[index], ObjectAutoSelectionMode.SelectAll);

                                            for (int pointIndex = 0; pointIndex < splittedSections[index].Length; pointIndex++)
                                                refreshBoundingBox.Extend(splittedSections[index][pointIndex]);
                                            this.layoutControl1.ActiveMap.InternalMap.RedrawFromEditor(refreshBoundingBox);
                                        }

                                        // Look for system messages
                                        if (Win.PeekMessage(ref msg, IntPtr.Zero, 0, 0, (uint)REMOVE_MSG.PM_REMOVE) == 1)
                                        {
                                            // System-Messages
                                            switch (msg.message)
                                            {
                                                case (uint)WINDOW_MESSAGE.WM_KEYDOWN:
                                                    // S confirms. With common reference objects, the
                                                    // user picks a reference section to replace the
                                                    // work-layer section; without any, the selection is
                                                    // just cleared. In both cases the outer loop ends.
                                                    if ((int)msg.wParam == (int)VIRTUAL_KEYS.VK_S && repeatLoop)
                                                    {
                                                        // Check if user want to replace the section
                                                        if (commonRefObjects.Count > 0)
                                                        {
                                                            // Reference sections are built in the same way as
                                                            // work-layer sections. Each one's layer key is kept
                                                            // in sectionLayerKeys at the same position, so it
                                                            // can be highlighted as snap vertices on that layer.
                                                            List<Point[]> allPossibleOuterSections = new List<Point[]>();
                                                            List<int> sectionLayerKeys = new List<int>();
                                                            // Create all section of these objects
                                                            for (int refObjectIndex = 0; refObjectIndex < commonRefObjects.Count; refObjectIndex++)
                                                            {
                                                                Api.Layer refLayer = this.layoutControl1.ActiveMap.Project.Layers["LY" + System.Convert.ToString(commonRefObjects[refObjectIndex][0])];
                                                                Point[] part = refLayer.GetGeoObjectCoordinates(commonRefObjects[refObjectIndex][1])[commonPartIndices[refObjectIndex]];

                                                                if (refLayer.Type == Api.LayerType.Polyline)
                                                                {
                                                                    int min;
                                                                    int max;

                                                                    if (commonVertexIndices[refObjectIndex][0] > commonVertexIndices[refObjectIndex][1])
                                                                    {
                                                                        min = commonVertexIndices[refObjectIndex][1];
                                                                        max = commonVertexIndices[refObjectIndex][0];
                                                                    }
                                                                    else
                                                                    {
                                                                        min = commonVertexIndices[refObjectIndex][0];
                                                                        max = commonVertexIndices[refObjectIndex][1];
                                                                    }

                                                                    int length = max - min + 1;
                                                                    Point[] newSection = new Point[length];

                                                                    for (int vertexIndex = 0; vertexIndex < length; vertexIndex++)
                                                                        newSection[vertexIndex] = part[min + vertexIndex];

                                                                    this.AddIfNew(allPossibleOuterSections, sectionLayerKeys, newSection, commonRefObjects[refObjectIndex][0]);
                                                                }
                                                                else if (refLayer.Type == Api.LayerType.Polygon)
                                                                {
                                                                    int pointIndex = commonVertexIndices[refObjectIndex][0];
                                                                    List<Point> newSection = new List<Point>();

                                                                    while (true)
                                                                    {
                                                                        if (pointIndex == part.Length)
                                                                            pointIndex = 0;

                                                                        newSection.Add(part[pointIndex]);

                                                                        if (pointIndex == commonVertexIndices[refObjectIndex][1])
                                                                            break;

                                                                        pointIndex++;
                                                                    }
                                                                    this.AddIfNew(allPossibleOuterSections, sectionLayerKeys, newSection.ToArray(), commonRefObjects[refObjectIndex][0]);

                                                                    pointIndex = commonVertexIndices[refObjectIndex][1];
                                                                    newSection = new List<Point>();
                                                                    while (true)
                                                                    {
                                                                        if (pointIndex == part.Length)
                                                                            pointIndex = 0;

                                                                        newSection.Add(part[pointIndex]);

                                                                        if (pointIndex == commonVertexIndices[refObjectIndex][0])
                                                                            break;

                                                                        pointIndex++;
                                                                    }
                                                                    this.AddIfNew(allPossibleOuterSections, sectionLayerKeys, newSection.ToArray(), commonRefObjects[refObjectIndex][0]);
                                                                }
                                                            }

                                                            // The shortest reference section is shown first,
                                                            // with ties going to the earlier one, just as for
                                                            // the work-layer candidates.
                                                            int numberOfOuterSection = -1;
                                                            minLength = int.MaxValue;
                                                            for (int sectionIndex = 0; sectionIndex < allPossibleOuterSections.Count; sectionIndex++)
                                                            {
                                                                if (allPossibleOuterSections[sectionIndex].Length < minLength)
                                                                {
                                                                    minLength = allPossibleOuterSections[sectionIndex].Length;
                                                                    numberOfOuterSection = sectionIndex;
                                                                }
                                                            }

                                                            // Inner picker loop. Enter or a left press confirms
                                                            // the shown reference section, and Tab moves to the
                                                            // next one. Arrows, plus and minus, the mouse wheel
                                                            // and edge scrolling act as in the outer loop. No
                                                            // other key ends it.
                                                            bool finite2 = false;
                                                            int oldIndex2 = -1;
                                                            BoundingBox refreshBoundingBox2 = new BoundingBox();
                                                            do
                                                            {
                                                                // Show new ReferenceSection on map
                                                                if (oldIndex2 != numberOfOuterSection)
                                                                {
                                                                    // The old snap highlight's area and the new
                                                                    // section's points are both added to
                                                                    // refreshBoundingBox2, so one redraw clears the old
                                                                    // highlight and draws the new.
                                                                    oldIndex2 = numberOfOuterSection;

                                                                    Point[] oldSelectedVertices = EditorManager.Instance.EditorSession.GetSnapVertices();
                                                                    for (int vertexIndex = 0; vertexIndex < oldSelectedVertices.Length; vertexIndex++)
                                                                        refreshBoundingBox2.Extend(oldSelectedVertices[vertexIndex]);

                                                                    EditorManager.Instance.EditorSession.SelectSnapVertices(allPossibleOuterSections[numberOfOuterSection], "LY" + sectionLayerKeys[numberOfOuterSection].ToString());
                                                                    for (int vertexIndex = 0; vertexIndex < allPossibleOuterSections[numberOfOuterSection].Length; vertexIndex++)
                                                                        refreshBoundingBox2.Extend(allPossibleOuterSections[numberOfOuterSection][vertexIndex]);
                                                                    this.layoutControl1.ActiveMap.InternalMap.RedrawFromEditor(refreshBoundingBox2);
                                                                }

                                                                // Look for system messages
                                                                if (Win.PeekMessage(ref msg, IntPtr.Zero, 0, 0, (uint)REMOVE_MSG.PM_REMOVE) == 1)
                                                                {
                                                                    // System-Messages
                                                                    switch (msg.message)
                                                                    {
                                                                        case (uint)WINDOW_MESSAGE.WM_KEYDOWN:
                                                                            if ((int)msg.wParam == (int)VIRTUAL_KEYS.VK_RETURN)
                                                                                finite2 = true;
                                                                            else if ((int)msg.wParam == (int)VIRTUAL_KEYS.VK_TAB)
                                                                                numberOfOuterSection = (numberOfOuterSection + 1) % allPossibleOuterSections.Count;

                                                                            else if ((int)msg.wParam == (int)VIRTUAL_KEYS.VK_LEFT)
                                                                            {
                                                                                // Shifts by a fifth of the form's client width or
                                                                                // height in pixels through ShiftMapCentralPoint.
                                                                                // Example: a width of 500 gives a step of -100
                                                                                // pixels.
                                                                                int dx = -(this.ClientRectangle.Width / 5);
                                                                                this.ShiftMapCentralPoint(dx, 0);
                                                                            }
                                                                            else if ((int)msg.wParam == (int)VIRTUAL_KEYS.VK_UP)
                                                                            {
                                                                                int dx = -(this.ClientRectangle.Height / 5);
                                                                                this.ShiftMapCentralPoint(0, dx);
                                                                            }
                                                                            else if ((int)msg.wParam == (int)VIRTUAL_KEYS.VK_RIGHT)
                                                                            {
                                                                                int dx = (this.ClientRectangle.Width / 5);
                                                                                this.ShiftMapCentralPoint(dx, 0);
                                                                            }
                                                                            else if ((int)msg.wParam == (int)VIRTUAL_KEYS.VK_DOWN)
                                                                            {
                                                                                int dx = (this.ClientRectangle.Height / 5);
                                                                                this.ShiftMapCentralPoint(0, dx);
                                                                            }
                                                                            else if ((int)msg.wParam == (int)VIRTUAL_KEYS.VK_ADD || (int)msg.wParam == (int)VIRTUAL_KEYS.VK_SUBTRACT)
                                                                            {
                                                                                bool zoomIn = ((int)msg.wParam == (int)VIRTUAL_KEYS.VK_ADD);
                                                                                this.ChangeMapZoom(zoomIn);
                                                                            }
                                                                            break;
                                                                        case (uint)WINDOW_MESSAGE.WM_LBUTTONDOWN:
                                                                            finite2 = true;
                                                                            break;
                                                                        case (uint)WINDOW_MESSAGE.WM_MOUSEMOVE:
                                                                            // continue inside a do-while jumps to the loop
                                                                            // condition, so mouse-move messages that report an
                                                                            // unchanged position are skipped. lastPos holds
                                                                            // screen coordinates from Control.MousePosition.
                                                                            if (Control.MousePosition.Equals(lastPos))
                                                                                continue;
                                                                            lastPos = new Point(Control.MousePosition.X, Control.MousePosition.Y);
                                                                            if (this.IsPointOutside(this.PointToClient(Control.MousePosition)))
                                                                                this.ScrollMap(this.PointToClient(Control.MousePosition));
                                                                            break;
                                                                        case (uint)WINDOW_MESSAGE.WM_MOUSEWHEEL:
                                                                            // For WM_MOUSEWHEEL the high word of wParam is the
                                                                            // wheel delta. A positive value zooms in, which is
                                                                            // factor 0.6 in ChangeMapZoom.
                                                                            this.ChangeMapZoom((WinTools.HiWord((int)msg.wParam) > 0));
                                                                            break;
                                                                    }
                                                                }
                                                            }
                                                            while (!finite2);
                                                            // remove the highlighted selection
                                                            EditorManager.Instance.EditorSession.SelectSnapVertices(new Point[0], "LY" + sectionLayerKeys[numberOfOuterSection].ToString());
                                                            this.layoutControl1.ActiveMap.InternalMap.RedrawFromEditor(refreshBoundingBox2);

                                                            // Replace selected vertices
                                                            Point[] newSelectedVertices = EditorManager.Instance.EditorSession.SelectedVertices;
                                                            EditorManager.Instance.EditorSession.UnselectAllVertices();
                                                            this.layoutControl1.ActiveMap.InternalMap.RedrawFromEditor(refreshBoundingBox);
                                                            EditorManager.Instance.EditorSession.SelectVertices(newSelectedVertices, ObjectAutoSelectionMode.SelectAll);
                                                            EditorManager.Instance.EditorSession.ReplaceSection(splittedSections[index], allPossibleOuterSections[numberOfOuterSection]);
                                                            EditorManager.Instance.EditorSession.UnselectAllVertices();
                                                        }
                                                        else
                                                        {
                                                            EditorManager.Instance.EditorSession.UnselectAllVertices();
                                                            this.layoutControl1.ActiveMap.InternalMap.RedrawFromEditor(refreshBoundingBox);
                                                        }
                                                        finite = true;
                                                    }
                                                    else if ((int)msg.wParam == (int)VIRTUAL_KEYS.VK_ESCAPE)
                                                    {
                                                        EditorManager.Instance.EditorSession.UnselectAllVertices();
                                                        this.layoutControl1.ActiveMap.InternalMap.RedrawFromEditor(refreshBoundingBox);
                                                        finite = true;

                                                    }
                                                    else if ((int)msg.wParam == (int)VIRTUAL_KEYS.VK_TAB)
                                                    {
                                                        // Only the index changes here. The reselect and
                                                        // redraw happen at the top of the next pass because
                                                        // index then differs from oldIndex.
                                                        index = (index + 1) % splittedSections.Count;
                                                    }
                                                    else if ((int)msg.wParam == (int)VIRTUAL_KEYS.VK_LEFT)
                                                    {
                                                        int dx = -(this.ClientRectangle.Width / 5);
                                                        this.ShiftMapCentralPoint(dx, 0);
                                                    }
                                                    else if ((int)msg.wParam == (int)VIRTUAL_KEYS.VK_UP)
                                                    {
                                                        int dx = -(this.ClientRectangle.Height / 5);
                                                        this.ShiftMapCentralPoint(0, dx);
                                                    }
                                                    else if ((int)msg.wParam == (int)VIRTUAL_KEYS.VK_RIGHT)
                                                    {
                                                        int dx = (this.ClientRectangle.Width / 5);
                                                        this.ShiftMapCentralPoint(dx, 0);
                                                    }
                                                    else if ((int)msg.wParam == (int)VIRTUAL_KEYS.VK_DOWN)
                                                    {
                                                        int dx = (this.ClientRectangle.Height / 5);
                                                        this.ShiftMapCentralPoint(0, dx);
                                                    }
                                                    else if ((int)msg.wParam == (int)VIRTUAL_KEYS.VK_ADD || (int)msg.wParam == (int)VIRTUAL_KEYS.VK_SUBTRACT)
                                                    {
                                                        bool zoomIn = ((int)msg.wParam == (int)VIRTUAL_KEYS.VK_ADD);
                                                        this.ChangeMapZoom(zoomIn);
                                                    }
                                                    else if ((int)msg.wParam == (int)VIRTUAL_KEYS.VK_X || (int)msg.wParam == (int)VIRTUAL_KEYS.VK_DELETE)
                                                    {
                                                        // X or Delete removes the shown section's vertices.
                                                        // The selection is refreshed in the same read,
                                                        // clear, redraw, reselect order before
                                                        // DeleteSelectedVertices.
                                                        Point[] lastSelectedVertices = EditorManager.Instance.EditorSession.SelectedVertices;
                                                        EditorManager.Instance.EditorSession.UnselectAllVertices();
                                                        this.layoutControl1.ActiveMap.InternalMap.RedrawFromEditor(refreshBoundingBox);
                                                        EditorManager.Instance.EditorSession.SelectVertices(lastSelectedVertices, ObjectAutoSelectionMode.SelectAll);
                                                        EditorManager.Instance.EditorSession.DeleteSelectedVertices();
                                                        EditorManager.Instance.EditorSession.UnselectAllVertices();
                                                        finite = true;
                                                    }
                                                    break;
                                                case (uint)WINDOW_MESSAGE.WM_MOUSEMOVE:
                                                    if (Control.MousePosition.Equals(lastPos))
                                                        continue;
                                                    lastPos = new Point(Control.MousePosition.X, Control.MousePosition.Y);
                                                    if (this.IsPointOutside(this.PointToClient(Control.MousePosition)))
                                                        this.ScrollMap(this.PointToClient(Control.MousePosition));
                                                    break;
                                                case (uint)WINDOW_MESSAGE.WM_MOUSEWHEEL:
                                                    this.ChangeMapZoom((WinTools.HiWord((int)msg.wParam) > 0));
                                                    break;
                                                case (uint)WINDOW_MESSAGE.WM_LBUTTONDOWN:
                                                    // Mouse-message lParam holds client coordinates.
                                                    // They are turned into a geo point, and the system
                                                    // cursor is moved to the same spot in screen space
                                                    // through this form's PointToScreen.
                                                    Point clientClickPoint = this.TransformPixelToGeo(WinTools.LParamToPoint(msg.lParam));
                                                    System.Windows.Forms.Cursor.Position = this.PointToScreen(WinTools.LParamToPoint(msg.lParam));

                                                    // #4172 Hier ggf. Cursor, der temporaer geschaltet wird, wiederherstellen
                                                    _BeforeRubberBandLoopCursor = this.layoutControl1.DisplayControl.Cursor;

                                                    // The rubber-band anchors are the neighbours of the
                                                    // section's first and last vertices that lie outside
                                                    // the section. Example: for section A,B,C, if A's
                                                    // neighbours are B,Z then the source anchor is Z; if
                                                    // they are Z,B it is also Z. If A's only neighbour
                                                    // is B, the anchor stays (0,0).
                                                    Point[] errechne = EditorManager.Instance.EditorSession.GetNeighbors(splittedSections[index][0]);
                                                    Point[] errechne2 = EditorManager.Instance.EditorSession.GetNeighbors(splittedSections[index][splittedSections[index].Length - 1]);

                                                    Point srcRefLinePoint = new Point();

                                                    if (errechne[0].Equals(splittedSections[index][1]))
                                                    {
                                                        if (errechne.Length > 1)
                                                            srcRefLinePoint = errechne[1];
                                                    }
                                                    else
                                                        srcRefLinePoint = errechne[0];

                                                    Point dstRefLinePoint = new Point();
                                                    // Same rule for the end anchor. The end neighbour
                                                    // that equals the second-to-last section vertex is
                                                    // skipped.
                                                    if (errechne2[0].Equals(splittedSections[index][splittedSections[index].Length - 2]))
                                                    {
                                                        if (errechne2.Length > 1)
                                                            dstRefLinePoint = errechne2[1];
                                                    }
                                                    else
                                                        dstRefLinePoint = errechne2[0];

                                                    // The tool gets a copy, so splittedSections[index]
                                                    // stays unchanged whatever the tool does with its
                                                    // argument.
                                                    Point[] tempArray = new Point[splittedSections[index].Length];
                                                    Array.Copy(splittedSections[index], tempArray, splittedSections[index].Length);

                                                    bool MoveOrDeleteCalled = false;
                                                    // Three outcomes. If MoveOrDeleteCalled is set, the
                                                    // section is deleted and the loop ends. If a
                                                    // destination comes back, the selection is shifted
                                                    // and the loop keeps running with S disabled. If
                                                    // neither, the selection is cleared and the loop
                                                    // ends.
                                                    Point? destinationPoint = RubberBandTools.MoveOrDeletePolygonSection(clientClickPoint, tempArray, srcRefLinePoint, dstRefLinePoint, this, this._InsertObjectPointSnapper, ref MoveOrDeleteCalled);

                                                    if (MoveOrDeleteCalled)
                                                    {
                                                        Point[] newSelectedVertices = EditorManager.Instance.EditorSession.SelectedVertices;
                                                        EditorManager.Instance.EditorSession.UnselectAllVertices();
                                                        this.layoutControl1.ActiveMap.InternalMap.RedrawFromEditor(refreshBoundingBox);
                                                        EditorManager.Instance.EditorSession.SelectVertices(newSelectedVertices, ObjectAutoSelectionMode.SelectAll);
                                                        EditorManager.Instance.EditorSession.DeleteSelectedVertices();
                                                        EditorManager.Instance.EditorSession.UnselectAllVertices();
                                                        finite = true;
                                                    }
                                                    else if (destinationPoint != null)
                                                    {
                                                        Point oldP = this.layoutControl1.DisplayContext.FromLayoutToClipBoxPixel(this.layoutControl1.ActiveMap.GeoToLayout(clientClickPoint));
                                                        Point newP = this.layoutControl1.DisplayContext.FromLayoutToClipBoxPixel(this.layoutControl1.ActiveMap.GeoToLayout((Point)destinationPoint));
                                                        // The shift is measured in clip-box pixels between
                                                        // the click and the destination. Example: a click at
                                                        // (100,200) and a destination at (130,180) give the
                                                        // vector (30,-20).
                                                        Vector shiftVector = new Vector(newP.X - oldP.X, newP.Y - oldP.Y);
                                                        EditorManager.Instance.EditorSession.ShiftSelectedVertices(shiftVector, this.layoutControl1.DisplayContext.InternalDisplayContext, splittedSections, index);
                                                        this.layoutControl1.ActiveMap.InternalMap.RedrawFromEditor(refreshBoundingBox);

                                                        repeatLoop = false;
                                                        finite = false;
                                                    }
                                                    else
                                                    {
                                                        EditorManager.Instance.EditorSession.UnselectAllVertices();
                                                        this.layoutControl1.ActiveMap.InternalMap.RedrawFromEditor(refreshBoundingBox);
                                                        finite = true;
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                    while (!finite);
                                    // Capture is released only after the loop has ended, so the
                                    // layout control receives the mouse input for the whole
                                    // selection.
                                    Win.ReleaseCapture();
                                }
                                catch
                                {
                                    Win.ReleaseCapture();
                                    this.layoutControl1.ActiveMap.WorkLayer.Layer.RollbackTransaction();
                                    throw;
                                }
                                finally
                                {
                                    this.layoutControl1.ActiveMap.WorkLayer.Layer.CommitTransaction();
                                }
                            }
                        }

                        // Fallback: no section was formed, no Shift section was possible, or the
                        // clicked vertex was already the one selected. The selection becomes just
                        // the clicked vertex, inside a transaction of its own.
                        if (!foundSection)
                        {
                            this.layoutControl1.ActiveMap.WorkLayer.Layer.StartTransaction("SelectVertex");
                            try
                            {
                                BoundingBox refreshBoundingBox = new BoundingBox();
                                Point[] selectedVertices = EditorManager.Instance.EditorSession.SelectedVertices;
                                for (int index = 0; index < selectedVertices.Length; index++)
                                    refreshBoundingBox.Extend(selectedVertices[index]);

                                // The redraw box covers the old selection markers and the newly
                                // selected vertex.
                                refreshBoundingBox.Extend(clickedVertex);

                                // unselect all and select the clicked vertex
                                EditorManager.Instance.EditorSession.UnselectAllVertices();
                                Point[] point = new Point[1];
                                point[0] = clickedVertex;
                                EditorManager.Instance.EditorSession.SelectVertices(point, ObjectAutoSelectionMode.SelectAll);
                                refreshBoundingBox.Extend(point[0]);
                                this.layoutControl1.ActiveMap.InternalMap.RedrawFromEditor(refreshBoundingBox);
                            }
                            catch
                            {
                                this.layoutControl1.ActiveMap.WorkLayer.Layer.RollbackTransaction();
                                throw;
                            }
                            finally
                            {
                                this.layoutControl1.ActiveMap.WorkLayer.Layer.CommitTransaction();
                            }

                        }
                    }
                    else if (Tools.IsKeyDown((short)VIRTUAL_KEYS.VK_CONTROL))
                    {
                        // ID #4127; Teilselektion von Images 
                        if (layoutControl1.ActiveMap.WorkLayer.Layer.Type == Api.LayerType.Image)
                            return;

                        // Ctrl on a vertex moves every selected polygon or polyline object by
                        // rubber band, starting at that vertex and snapping with the insert
                        // snapper. When MovePolys returns true, the coordinate arrays collected
                        // here are written back object by object in one transaction.
                        if (layoutControl1.ActiveMap.WorkLayer.Layer.Type == Api.LayerType.Polygon || layoutControl1.ActiveMap.WorkLayer.Layer.Type == Api.LayerType.Polyline)
                        {
                            Collection<Point[][]> selectedObjParts = new Collection<Point[][]>();

                            // selectedObjParts is filled in SelectedIndices order. The write-back
                            // below pairs the two by position, so the selection has to stay the
                            // same while the tool runs.
                            for (int selectedObjIndex = 0; selectedObjIndex < layoutControl1.ActiveMap.WorkLayer.Layer.SelectedIndices.Length; selectedObjIndex++)
                            {
                                selectedObjParts.Add(layoutControl1.ActiveMap.WorkLayer.Layer.GetGeoObjectCoordinates(layoutControl1.ActiveMap.WorkLayer.Layer.SelectedIndices[selectedObjIndex]));
                            }

                            if (RubberBandTools.MovePolys(_MouseDownActionParams.Value.GeoPoint, selectedObjParts, layoutControl1.ActiveMap.WorkLayer.Layer.Type == Api.LayerType.Polygon, this, this._InsertObjectPointSnapper))
                            {
                                layoutControl1.Cursor = System.Windows.Forms.Cursors.WaitCursor;

                                this.layoutControl1.ActiveMap.WorkLayer.Layer.StartTransaction("TA_Editor_MoveObjects");

                                try
                                {
                                    for (int selectedObjIndex = 0; selectedObjIndex < layoutControl1.ActiveMap.WorkLayer.Layer.SelectedIndices.Length; selectedObjIndex++)
                                    {
                                        this.layoutControl1.ActiveMap.WorkLayer.Layer.SetGeoObjectCoordinates(layoutControl1.ActiveMap.WorkLayer.Layer.SelectedIndices[selectedObjIndex], selectedObjParts[selectedObjIndex]);
                                    }
                                }
                                catch (Exception exc)
                                {
                                    this.layoutControl1.ActiveMap.WorkLayer.Layer.RollbackTransaction();

                                    Cancel = true;
                                    throw exc;
                                }
                                finally
                                {
                                    this.layoutControl1.ActiveMap.WorkLayer.Layer.CommitTransaction();
                                }
                            }

                            Cancel = true;
                        }
                    }
                    else
                    {
                        // unselect all and select the clicked vertex
                        BoundingBox refreshBoundingBox = new BoundingBox();
                        Point[] selectedVertices = EditorManager.Instance.EditorSession.SelectedVertices;
                        for (int index = 0; index < selectedVertices.Length; index++)
                            refreshBoundingBox.Extend(selectedVertices[index]);
                        EditorManager.Instance.EditorSession.UnselectAllVertices();
                        this.layoutControl1.ActiveMap.InternalMap.RedrawFromEditor(refreshBoundingBox);

                        // Move single point
                        Point[] neighbors = EditorManager.Instance.EditorSession.GetNeighbors(_MouseDownActionParams.Value.GeoPoint);

                        // Captured so that MousePositionChanged can restore this cursor during the
                        // loop after it has shown the invalid-position cursor.
                        _BeforeRubberBandLoopCursor = this.layoutControl1.DisplayControl.Cursor;

                        // The vertex's neighbours are passed to the tool. A null result means the
                        // move was abandoned, and nothing changes. Otherwise the vertex is moved
                        // from its old coordinate to the destination.
                        Point? destinationPoint = RubberBandTools.MovePolygonPoint(_MouseDownActionParams.Value.GeoPoint, neighbors, this, this._InsertObjectPointSnapper);


                        if (destinationPoint != null)
                        {
                            EditorManager.Instance.EditorSession.ShiftSingleVertex(_MouseDownActionParams.Value.GeoPoint, (Point)destinationPoint, true);
                        }
                    }

                    // Every MovePoint path that reaches here reports the press as handled.
                    Cancel = true;
                }
                else if (_MouseDownActionParams.Value.Action == MouseDownAction.InsertPoint)
                {
                    if (layoutControl1.ActiveMap.WorkLayer.Layer.Type == Api.LayerType.Image)
                        return;

                    // Set WaitCursor
                    layoutControl1.Cursor = System.Windows.Forms.Cursors.WaitCursor;

                    // The new vertex is the cursor's geo position captured during the mouse move,
                    // not the press position. Edge0 and Edge1 pick the edge it goes into.
                    EditorManager.Instance.EditorSession.InsertPoints(_MouseDownActionParams.Value.Edge0, _MouseDownActionParams.Value.Edge1, new Point[] { _MouseDownActionParams.Value.GeoPoint }, true);

                    Cancel = true;
                }
                else if (_MouseDownActionParams.Value.Action == MouseDownAction.DeletePoint)
                {
                    if (layoutControl1.ActiveMap.WorkLayer.Layer.Type == Api.LayerType.Image)
                        return;

                    // Set WaitCursor
                    layoutControl1.Cursor = System.Windows.Forms.Cursors.WaitCursor;

                    // Deletes the vertex at the coordinate captured during the mouse move.
                    // CanDeleteVertex was already checked then.
                    EditorManager.Instance.EditorSession.DeleteSingleVertex(_MouseDownActionParams.Value.GeoPoint, true);

                    Cancel = true;
                }
                else if (_MouseDownActionParams.Value.Action == MouseDownAction.MoveObject)
                {
                    if (layoutControl1.ActiveMap.WorkLayer.Layer.Type == Api.LayerType.Image)
                        return;

                    // MoveObject only applies to polygon layers, matching the condition under
                    // which MouseMove prepares it. No snapper is passed here, unlike the
                    // Ctrl-on-vertex move.
                    if (layoutControl1.ActiveMap.WorkLayer.Layer.Type == Api.LayerType.Polygon)
                    {
                        Collection<Point[][]> selectedObjParts = new Collection<Point[][]>();

                        for (int selectedObjIndex = 0; selectedObjIndex < layoutControl1.ActiveMap.WorkLayer.Layer.SelectedIndices.Length; selectedObjIndex++)
                        {
                            selectedObjParts.Add(layoutControl1.ActiveMap.WorkLayer.Layer.GetGeoObjectCoordinates(layoutControl1.ActiveMap.WorkLayer.Layer.SelectedIndices[selectedObjIndex]));
                        }

                        if (RubberBandTools.MovePolys(geoPoint, selectedObjParts, true, this, null))
                        {
                            layoutControl1.Cursor = System.Windows.Forms.Cursors.WaitCursor;

                            this.layoutControl1.ActiveMap.WorkLayer.Layer.StartTransaction("TA_Editor_MoveObjects");

                            try
                            {
                                for (int selectedObjIndex = 0; selectedObjIndex < layoutControl1.ActiveMap.WorkLayer.Layer.SelectedIndices.Length; selectedObjIndex++)
                                {
                                    this.layoutControl1.ActiveMap.WorkLayer.Layer.SetGeoObjectCoordinates(layoutControl1.ActiveMap.WorkLayer.Layer.SelectedIndices[selectedObjIndex], selectedObjParts[selectedObjIndex]);
                                }
                            }
                            catch (Exception exc)
                            {
                                this.layoutControl1.ActiveMap.WorkLayer.Layer.RollbackTransaction();

                                Cancel = true;
                                throw exc;
                            }
                            finally
                            {
                                this.layoutControl1.ActiveMap.WorkLayer.Layer.CommitTransaction();
                            }
                        }

                        Cancel = true;
                    }
                }
                else if (_MouseDownActionParams.Value.Action == MouseDownAction.SeparateObjectPart)
                {
                    if (layoutControl1.ActiveMap.WorkLayer.Layer.Type == Api.LayerType.Image)
                        return;

                    // Separating needs confirmation through ClickOk. On refusal the cursor is
                    // reset, and the finally block restores the saved one anyway.
                    if (RubberBandTools.ClickOk(this))
                    {
                        // Set WaitCursor
                        layoutControl1.Cursor = System.Windows.Forms.Cursors.WaitCursor;

						EditorManager.Instance.SeparateObjectPart(layoutControl1.ActiveMap.WorkLayer, _MouseDownActionParams.Value.ObjectIndex, _MouseDownActionParams.Value.ObjectPartIndex);
                    }
                    else
                    {
                        this.layoutControl1.Cursor = System.Windows.Forms.Cursors.Default;
                    }

                    Cancel = true;
                }
                else if (_MouseDownActionParams.Value.Action == MouseDownAction.DeleteObjectPart)
                {
                    if (layoutControl1.ActiveMap.WorkLayer.Layer.Type == Api.LayerType.Image)
                        return;

                    // The part highlight is cleared before the confirmation and before the part
                    // may disappear.
                    _ObjectHighlighter.Reset();

                    if (RubberBandTools.ClickOk(this))
                    {
                        // Set WaitCursor
                        layoutControl1.Cursor = System.Windows.Forms.Cursors.WaitCursor;

                        EditorManager.Instance.DeleteObjectPart(layoutControl1.ActiveMap.WorkLayer, _MouseDownActionParams.Value.ObjectIndex, _MouseDownActionParams.Value.ObjectPartIndex);
                    }
                    else
                    {
                        this.layoutControl1.Cursor = System.Windows.Forms.Cursors.Default;
                    }

                    Cancel = true;
                }
                else if (_MouseDownActionParams.Value.Action == MouseDownAction.InsertObject)
                {
                    if (layoutControl1.ActiveMap.WorkLayer.Layer.Type == Api.LayerType.Image)
                        return;

                    // Dirty hack, #4172
                    this._BeforeRubberBandLoopCursor = this.layoutControl1.DisplayControl.Cursor;
                    // The shared snapper is reset before the digitising loop, which uses
                    // _InsertObjectPointSnapper directly. The next mouse move initialises the
                    // shared snapper again.
                    this._PointSnapper.Reset();


                    if (this.layoutControl1.ClickType == Api.LayoutClickType.InsertPointObject)
                    {
                        // A point object snaps to the nearest snap point at the click, or falls
                        // back to the raw click position when nothing snaps.
                        SnapPointDescription? spd = ((IPointSnapper)_InsertObjectPointSnapper).GetSnapPoint(e.Location);
                        Point remarkablePoint = (spd == null) ? geoPoint : spd.Value.PointCoordinates;

                        // 12.01.2012; Bug-ID #3611 - Doppelte Objekt-Ids sind im Editor nur erlaubt, wenn das neue Projekt-Flag #20 zu neuer
                        // Params-Eigenschaft "Plugins.Editor.AllowDuplicateIDs = true" gesetzt ist, dann mit CheckIdType.None
                        // aufrufen. Wenn der neue Parameter nicht gesetzt ist, oder der Wert nicht auf 'true' gesetzt ist, dann wird mit
                        // CheckIdType.MustNotExist aufgerufen, Doppelte Objekt-IDs also im Editor nicht zugelassen. 
                        string newObjId = String.Empty;
                        if (EditorManager.Instance.AreDuplicateObjectsAllowed())
                        {
                            newObjId = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ShowDialog_RequestNewObjectId(
                                this, EditorManager.StringTable.Get("DialogGetNewObjectID_Label"), this.layoutControl1.ActiveMap.WorkLayer.Layer, CheckIdType.None);
                        }
                        else
                        {
                            newObjId = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ShowDialog_RequestNewObjectId(
                                this, EditorManager.StringTable.Get("DialogGetNewObjectID_Label"), this.layoutControl1.ActiveMap.WorkLayer.Layer, CheckIdType.MustNotExist);
                        }

                        // An empty ID skips creation. Otherwise the object and its ID value are
                        // added in one transaction, so both belong to the same undo step.
                        if (newObjId != "")
                        {
                            this.WorkLayer.Layer.StartTransaction("TA_Editor_NewGeoObject");
                            try
                            {
                                layoutControl1.Cursor = System.Windows.Forms.Cursors.WaitCursor;

                                int newIndex = EditorApi.AddGeoObject(layoutControl1.ActiveMap.WorkLayer.Layer, new Point[] { remarkablePoint });
                                int colIndex = layoutControl1.ActiveMap.WorkLayer.Layer.IdColumnIndex;
                                layoutControl1.ActiveMap.WorkLayer.Layer.SetValue(newIndex, colIndex, newObjId);
                            }
                            catch (Exception exc)
                            {
                                this.WorkLayer.Layer.RollbackTransaction();
                                throw exc;
                            }
                            finally
                            {
                                this.WorkLayer.Layer.CommitTransaction();
                            }
                        }
                    }

                    // The click type is tested again here. Only one insert type can be active, so
                    // only one branch creates an object.
                    if (this.layoutControl1.ClickType == Api.LayoutClickType.InsertPolygonObject)
                    {
                        if (layoutControl1.ActiveMap.WorkLayer.Layer.Type == Api.LayerType.Image)
                            return;

                        // A closed figure is digitised from the click, with the flag set to true.
                        // A null or empty result creates nothing and asks for no ID.
                        Collection<Point> result = RubberBandTools.DigitizePolyline(geoPoint, true, this, this._InsertObjectPointSnapper);

                        if (result != null)
                        {
                            if (result.Count > 0)
                            {
                                // 12.01.2012; Bug-ID #3611 - Doppelte Objekt-Ids sind im Editor nur erlaubt, wenn das neue Projekt-Flag #20 zu neuer
                                // Params-Eigenschaft "Plugins.Editor.AllowDuplicateIDs = true" gesetzt ist, dann mit CheckIdType.None
                                // aufrufen. Wenn der neue Parameter nicht gesetzt ist, oder der Wert nicht auf 'true' gesetzt ist, dann wird mit
                                // CheckIdType.MustNotExist aufgerufen, Doppelte Objekt-IDs also im Editor nicht zugelassen. 
                                string newObjId = String.Empty;
                                if (EditorManager.Instance.AreDuplicateObjectsAllowed())
                                {
                                    newObjId = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ShowDialog_RequestNewObjectId(
                                        this, EditorManager.StringTable.Get("DialogGetNewObjectID_Label"), this.layoutControl1.ActiveMap.WorkLayer.Layer, CheckIdType.None);
                                }
                                else
                                {
                                    newObjId = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ShowDialog_RequestNewObjectId(
                                        this, EditorManager.StringTable.Get("DialogGetNewObjectID_Label"), this.layoutControl1.ActiveMap.WorkLayer.Layer, CheckIdType.MustNotExist);
                                }

                                if (newObjId != "")
                                {
                                    // The digitised collection is copied into the array that
                                    // AddGeoObject takes.
                                    Point[] newPolygon = new Point[result.Count];
                                    result.CopyTo(newPolygon, 0);

                                    this.layoutControl1.ActiveMap.WorkLayer.Layer.StartTransaction("TA_Editor_NewGeoObject");
                                    try
                                    {
                                        layoutControl1.Cursor = System.Windows.Forms.Cursors.WaitCursor;

                                        int newIndex = EditorApi.AddGeoObject(layoutControl1.ActiveMap.WorkLayer.Layer, newPolygon);
										int colIndex = layoutControl1.ActiveMap.WorkLayer.Layer.IdColumnIndex;
										layoutControl1.ActiveMap.WorkLayer.Layer.SetValue(newIndex, colIndex, newObjId);
                                    }
                                    catch (Exception exc)
                                    {
                                        this.layoutControl1.ActiveMap.WorkLayer.Layer.RollbackTransaction();
                                        throw exc;
                                    }
                                    finally
                                    {
                                        this.layoutControl1.ActiveMap.WorkLayer.Layer.CommitTransaction();
                                    }
                                }
                            }
                        }
                    }
                    else if (this.layoutControl1.ClickType == Api.LayoutClickType.InsertPolylineObject)
                    {
                        if (layoutControl1.ActiveMap.WorkLayer.Layer.Type == Api.LayerType.Image)
                            return;

                        // The same digitising as for polygons, but with the closed flag false for
                        // an open line.
                        Collection<Point> result = RubberBandTools.DigitizePolyline(geoPoint, false, this, this._InsertObjectPointSnapper);

                        if (result != null)
                        {
                            if (result.Count > 0)
                            {
                                // 12.01.2012; Bug-ID #3611 - Doppelte Objekt-Ids sind im Editor nur erlaubt, wenn das neue Projekt-Flag #20 zu neuer
                                // Params-Eigenschaft "Plugins.Editor.AllowDuplicateIDs = true" gesetzt ist, dann mit CheckIdType.None
                                // aufrufen. Wenn der neue Parameter nicht gesetzt ist, oder der Wert nicht auf 'true' gesetzt ist, dann wird mit
                                // CheckIdType.MustNotExist aufgerufen, Doppelte Objekt-IDs also im Editor nicht zugelassen. 
                                string newObjId = String.Empty;
                                if (EditorManager.Instance.AreDuplicateObjectsAllowed())
                                {
                                    newObjId = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ShowDialog_RequestNewObjectId(
                                        this, EditorManager.StringTable.Get("DialogGetNewObjectID_Label"), this.layoutControl1.ActiveMap.WorkLayer.Layer, CheckIdType.None);
                                }
                                else
                                {
                                    newObjId = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ShowDialog_RequestNewObjectId(
                                        this, EditorManager.StringTable.Get("DialogGetNewObjectID_Label"), this.layoutControl1.ActiveMap.WorkLayer.Layer, CheckIdType.MustNotExist);
                                }

                                if (newObjId != "")
                                {
                                    Point[] newPolyline = new Point[result.Count];
                                    result.CopyTo(newPolyline, 0);

                                    this.layoutControl1.ActiveMap.WorkLayer.Layer.StartTransaction("TA_Editor_NewGeoObject");
                                    try
                                    {
                                        layoutControl1.Cursor = System.Windows.Forms.Cursors.WaitCursor;

                                        int newIndex = EditorApi.AddGeoObject(layoutControl1.ActiveMap.WorkLayer.Layer, newPolyline);
										int colIndex = layoutControl1.ActiveMap.WorkLayer.Layer.IdColumnIndex;
										layoutControl1.ActiveMap.WorkLayer.Layer.SetValue(newIndex, colIndex, newObjId);
                                    }
                                    catch (Exception exc)
                                    {
                                        this.layoutControl1.ActiveMap.WorkLayer.Layer.RollbackTransaction();

                                        throw exc;
                                    }
                                    finally
                                    {
                                        this.layoutControl1.ActiveMap.WorkLayer.Layer.CommitTransaction();
                                    }
                                }
                            }
                        }
                    }
                    // Every insert path that was not ended early by an image-layer check reports
                    // the press as handled.
                    Cancel = true;
                }
                else if (_MouseDownActionParams.Value.Action == MouseDownAction.SplitObject)
                {
                    // only on object must be selected
                    if (_MouseDownActionParams.Value.SnapPoint != null)
                    {
                        // Split needs a snap point from the last move, a non-image layer and
                        // exactly one selected object. Otherwise it returns without setting
                        // Cancel.
                        if (layoutControl1.ActiveMap.WorkLayer.Layer.Type == Api.LayerType.Image)
                            return;

                        if (Map.WorkLayer.Layer.SelectedIndices == null)
                            return;
                        if (Map.WorkLayer.Layer.SelectedIndices.Length != 1)
                            return;

                        geoPoint = TransformPixelToGeo(e.Location);

                        // BeforeRubberRandLoop
                        _BeforeRubberBandLoopCursor = this.layoutControl1.DisplayControl.Cursor;

                        // Polygonobjekt
                        if (layoutControl1.ActiveMap.WorkLayer.Layer.Type == Api.LayerType.Polygon)
                        {
                            // Primes the split snapper with the selected object, which is unboxed
                            // from SelectedIndices through GetValue. The split line is then
                            // digitised from the captured snap point, and the split uses the snap
                            // point's ObjectIndex.
                            this._SplitPolygonPointSnapper.SnapFirstPoint(Map.WorkLayer.Layer.Key, (int)Map.WorkLayer.Layer.SelectedIndices.GetValue(0));

                            Collection<Point> result = RubberBandTools.DigitizeSplitline(_MouseDownActionParams.Value.SnapPoint, this, this._SplitPolygonPointSnapper);

                            if (result != null)
                            {
                                if (result.Count > 0)
                                {
                                    Point[] splittedSection = new Point[result.Count];
                                    result.CopyTo(splittedSection, 0);

                                    layoutControl1.Cursor = System.Windows.Forms.Cursors.WaitCursor;

                                    EditorManager.Instance.SplitObject(layoutControl1.ActiveMap.WorkLayer, _MouseDownActionParams.Value.SnapPoint.Value.ObjectIndex, splittedSection);
                                }
                            }

                            // The split snapper is reset whether or not a line was digitised, so
                            // the next split starts fresh.
                            this._SplitPolygonPointSnapper.Reset();
                        }
                        else if (layoutControl1.ActiveMap.WorkLayer.Layer.Type == Api.LayerType.Polyline)
                        {
                            // A polyline is split at the single snapped point, and no line is
                            // digitised.
                            EditorManager.Instance.SplitObject(layoutControl1.ActiveMap.WorkLayer, _MouseDownActionParams.Value.SnapPoint.Value.ObjectIndex, new Point[] { _MouseDownActionParams.Value.SnapPoint.Value.PointCoordinates });
                        }

                        Cancel = true;
                    }
                }
                else if (_MouseDownActionParams.Value.Action == MouseDownAction.SetAdjustImageRefPoint)
                {
                    // BeforeRubberBandLoop
                    _BeforeRubberBandLoopCursor = this.layoutControl1.DisplayControl.Cursor;

                    // Reference-Point
                    Point? imageRefPoint = RubberBandTools.GetAdjustImageRefPoint(geoPoint, this);

                    // A null point means the pick was abandoned. Otherwise the selected image's
                    // reference points are copied into an array one longer, and the new pair goes
                    // last. Example: 2 existing points give a new array of 3, with the new pair at
                    // index 2. MouseMove keeps this mode only while one image is selected, so
                    // GetSelectedImage returns it without prompting.
                    if (imageRefPoint.HasValue)
                    {
                        SymeLor.GeoMarketing.Api.ImageElement selImg = this.GetSelectedImage();

                        var currReferencePoints = selImg.GeoReferencePoints;

                        Api.ImageGeoReferencePoint[] updatedReferencePoints = new Api.ImageGeoReferencePoint[currReferencePoints.Length + 1];

                        Array.Copy(currReferencePoints, updatedReferencePoints, currReferencePoints.Length);

                        // The pair is the point returned by the tool together with
                        // GeoToImagePosition of the click's geo position. Assigning the array back
                        // and calling Init again refreshes the dialog.
                        updatedReferencePoints[currReferencePoints.Length] = new Api.ImageGeoReferencePoint(imageRefPoint.Value, selImg.GeoToImagePosition(geoPoint, this.Map));

                        selImg.GeoReferencePoints = updatedReferencePoints;
                        _DialogAdjustImage.Init(selImg, this.Map);
                    }

                    Cancel = true;
                }
            }
            catch (Exception ex)
            {
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
            finally
            {
                // Restores the cursor from before the press, which overrides any wait cursor set
                // by the action.
                this.layoutControl1.Cursor = savedCursor;
            }
        }


        /// <summary>
        /// Rectangle.Contains leaves out the right and bottom edges. Outside the client rectangle
        /// the answer is true, except on the lines x=0, x=width, y=0 or y=height. Inside, it is
        /// true only in the last 5 pixels before the right edge. Example with width 400: x=396
        /// gives true, x=200 false, x=-3 true, and x=400 false.
        /// </summary>
        private bool IsPointOutside(Point p)
        {
            Rectangle rect = this.ClientRectangle;

            if (!rect.Contains(p))
            {
                if (p.X == 0 || p.X == this.ClientRectangle.Width || p.Y == 0 || p.Y == this.ClientRectangle.Height)
                    return false;
                return true;
            }
            else
            {
                if (p.X > (this.ClientRectangle.Width - 5))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// The centre is taken from geo to layout to pixel, offset in pixels, then taken back to
        /// geo. The validity flags are ignored. Example: xPxl 100 moves the central point to the
        /// geo position 100 pixels right of the current centre.
        /// </summary>
        private void ShiftMapCentralPoint(int xPxl, int yPxl)
        {
            if (this.layoutControl1.ActiveMap != null)
            {
                bool coordValid = true;

                Point p = layoutControl1.ActiveMap.GeoToLayout(layoutControl1.ActiveMap.CentralPoint, out coordValid);
                p = this.layoutControl1.DisplayContext.ToPixel(p);

                p.X += xPxl;
                p.Y += yPxl;

                p = layoutControl1.DisplayContext.ToLayout(p);
                layoutControl1.ActiveMap.CentralPoint = layoutControl1.ActiveMap.LayoutToGeo(p, out coordValid);
            }
        }

        /// <summary>
        /// Each loop keeps shifting while the cursor stays beyond an edge, and reads
        /// Control.MousePosition again after every shift. That value is the live cursor position,
        /// so a loop ends once the cursor moves back. A right-edge step is the larger of a tenth of
        /// the width and the overshoot. Example: width 400 and cursor x 420 give max(40, 25) = 40.
        /// </summary>
        private void ScrollMap(Point currentPoint)
        {
            for (; currentPoint.X < 0; currentPoint = this.PointToClient(Control.MousePosition))
                this.ShiftMapCentralPoint(currentPoint.X, 0);

            for (; currentPoint.X > (this.ClientRectangle.Width - 5); currentPoint = this.PointToClient(Control.MousePosition))
            {
                System.Drawing.Rectangle clientRect = this.ClientRectangle;
                int dx = (int)System.Math.Max(clientRect.Width / 10, currentPoint.X - this.ClientRectangle.Width + 5);

                this.ShiftMapCentralPoint(dx, 0);
            }

            for (; currentPoint.Y < 0; currentPoint = this.PointToClient(Control.MousePosition))
                this.ShiftMapCentralPoint(0, currentPoint.Y);

            for (; currentPoint.Y > this.ClientRectangle.Height; currentPoint = this.PointToClient(Control.MousePosition))
                this.ShiftMapCentralPoint(0, currentPoint.Y - this.ClientRectangle.Height);

        }

        private void ChangeMapZoom(bool zoomIn)
        {
            if (this.layoutControl1.ActiveMap != null)
            {
                // Zooming in passes 0.6 and zooming out passes 1.4. The explicit callback does the
                // same.
                this.layoutControl1.ActiveMap.Zoom((zoomIn == true) ? 0.6f : 1.4f);
            }
        }

        /// <summary>
        /// Precondition: at least one vertex is selected, because SelectedVertices[0] is the
        /// section start. For each object containing both points, every pair of occurrences in the
        /// same part adds one entry to the three parallel lists. Example: object 7 with the start
        /// at part 0, index 2 and the clicked vertex at part 0, index 6 gives 7, 0 and (2,6).
        /// Reference objects must match on both layer key and object index.
        /// </summary>
        private void GetSelectedSections(Point geoPoint, out List<int> commonObjectIDs, out List<int> partIndices, out List<PairOf<int>> vertexIndices, out List<PairOf<int>> referenceObjects)
        {
            // Find all objects containing both points
            int[] objects = EditorManager.Instance.EditorSession.GetContainingObjects(EditorManager.Instance.EditorSession.SelectedVertices[0], true);
            int[] objects2 = EditorManager.Instance.EditorSession.GetContainingObjects(geoPoint, true);

            List<int> containedInBoth = new List<int>();

            for (int k = 0; k < objects.Length; k++)
            {
                for (int l = 0; l < objects2.Length; l++)
                {
                    if (objects[k] == objects2[l])
                    {
                        containedInBoth.Add(objects[k]);
                    }
                }
            }

            // Get the common objects
            commonObjectIDs = new List<int>();
            partIndices = new List<int>();
            vertexIndices = new List<PairOf<int>>();

            int[] tmpPartIndices = new int[0]; 
            int[] tmpVertexIndices = new int[0];
            int[] tmpPartIndices2 = new int[0];
            int[] tmpVertexIndices2 = new int[0];

            for (int i = 0; i < containedInBoth.Count; i++)
            {
                Point[][] parts = this.layoutControl1.ActiveMap.WorkLayer.Layer.GetGeoObjectCoordinates(containedInBoth[i]);

                this.FindVertex(parts, EditorManager.Instance.EditorSession.SelectedVertices[0], out tmpPartIndices, out tmpVertexIndices);
                this.FindVertex(parts, geoPoint, out tmpPartIndices2, out tmpVertexIndices2);

                for (int j = 0; j < tmpPartIndices.Length; j++)
                {
                    for (int l = 0; l < tmpPartIndices2.Length; l++)
                    {
                        if (tmpPartIndices[j] == tmpPartIndices2[l])
                        {
                            partIndices.Add(tmpPartIndices[j]);
                            vertexIndices.Add(new PairOf<int>(tmpVertexIndices[j], tmpVertexIndices2[l]));
                            commonObjectIDs.Add(containedInBoth[i]);
                        }
                    }
                }
            }

            PairOf<int>[] refObjects = EditorManager.Instance.EditorSession.GetUnselectedContainingObjectsAllLayers(EditorManager.Instance.EditorSession.SelectedVertices[0]);
            PairOf<int>[] refObjects2 = EditorManager.Instance.EditorSession.GetUnselectedContainingObjectsAllLayers(geoPoint);

            referenceObjects = new List<PairOf<int>>();
            for (int pos1 = 0; pos1 < refObjects.Length; pos1++)
            {
                for (int pos2 = 0; pos2 < refObjects2.Length; pos2++)
                {
                    if (refObjects[pos1][0] == refObjects2[pos2][0] && refObjects[pos1][1] == refObjects2[pos2][1])
                    {
                        referenceObjects.Add(refObjects[pos1]);
                    }
                }
            }
        }

        /// <summary>
        /// Skips a section that already exists with the same points in the same order or in
        /// reverse. Sections of different length are never compared. Example: with A,B,C stored,
        /// C,B,A is not added.
        /// </summary>
        private void AddIfNew(List<Point[]> sections, Point[] section)
        {
            for (int i = 0; i < sections.Count; i++)
            {
                if (sections[i].Length == section.Length)
                {
                    bool foundEquality = true;
                    for (int j = 0; j < sections[i].Length; j++)
                    {
                        if (sections[i][j].Equals(section[j]))
                            continue;

                        foundEquality = false;
                        break;
                    }

                    if (foundEquality)
                        return;

                    foundEquality = true;
                    for (int j = 0; j < sections[i].Length; j++)
                    {
                        if (sections[i][j].Equals(section[section.Length - 1 - j]))
                            continue;
                        foundEquality = false;
                        break;
                    }

                    if (foundEquality)
                        return;
                }
            }
            sections.Add(section);
        }

        /// <summary>
        /// Same rule, with the layer key kept at the same position as its section. A duplicate from
        /// another layer is dropped as well, so the first layer's key is kept.
        /// </summary>
        private void AddIfNew(List<Point[]> sections, List<int> layerKeys, Point[] section, int layer)
        {
            for (int i = 0; i < sections.Count; i++)
            {
                if (sections[i].Length == section.Length)
                {
                    bool foundEquality = true;
                    for (int j = 0; j < sections[i].Length; j++)
                    {
                        if (sections[i][j].Equals(section[j]))
                            continue;

                        foundEquality = false;
                        break;
                    }

                    if (foundEquality)
                        return;

                    foundEquality = true;
                    for (int j = 0; j < sections[i].Length; j++)
                    {
                        if (sections[i][j].Equals(section[section.Length - 1 - j]))
                            continue;
                        foundEquality = false;
                        break;
                    }

                    if (foundEquality)
                        return;
                }
            }
            sections.Add(section);
            layerKeys.Add(layer);
        }

        /// <summary>
        /// Finds every occurrence of the point by exact Point equality and returns parallel part
        /// and vertex index arrays. Example: a point stored at indices 0 and 4 of part 0 gives part
        /// indices 0,0 and vertex indices 0,4. No match gives empty arrays.
        /// </summary>
        private void FindVertex(Point[][] coords, Point point, out int[] partIndices, out int[] vertexIndices)
        {
            List<int> tmpPartIndex = new List<int>();
            List<int> tmpVertexIndex = new List<int>();

            for (int j = 0; j < coords.Length; j++)
            {
                for (int k = 0; k < coords[j].Length; k++)
                {
                    if (coords[j][k].Equals(point))
                    {
                        tmpPartIndex.Add(j);
                        tmpVertexIndex.Add(k);
                    }
                }
            }

            partIndices = tmpPartIndex.ToArray();
            vertexIndices = tmpVertexIndex.ToArray();
        }


        private void Handle_DisplayControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (IsDisposed)
                return;

            // Only while an insert click type is active does key value 226 change the snap
            // distance, with the current Shift state passed along.
            if (IsInsertObjectClickType() && e.KeyValue == 226)
            {
                _PointSnapper.ChangeSnapDistance(SymeLor.GeoMarketing.Shared.Tools.IsShiftKeyDown());
            }
        }

        private void Handle_layoutControl1_KeyDown(SymeLor.GeoMarketing.RegioControls.LayoutControl sender, Keys keydata, ref bool Cancel)
        {
            if (IsDisposed)
                return;

            switch (keydata)
            {
                #region Pan

                // Arrow keys pan in layout units by a fifth of the layout's width or height,
                // unlike the loop arrows, which step in pixels. Example: a layout 1000 wide moves
                // the centre 200 layout units. Up adds to layout Y and Down subtracts. Cancel is
                // not set for arrows.
                case Keys.Left:
                    {
                        // Pan current map
                        if (layoutControl1.ActiveMap == null)
                            break;

                        bool coordValid = true;
                        Point p = layoutControl1.ActiveMap.GeoToLayout(layoutControl1.ActiveMap.CentralPoint, out coordValid);
                        p.X = p.X - (_Layout.Size.Width / 5);
                        layoutControl1.ActiveMap.CentralPoint = layoutControl1.ActiveMap.LayoutToGeo(p, out coordValid);
                        break;
                    }

                case Keys.Up:
                    {
                        // Pan current map
                        if (layoutControl1.ActiveMap == null)
                            break;

                        bool coordValid = true;
                        Point p = layoutControl1.ActiveMap.GeoToLayout(layoutControl1.ActiveMap.CentralPoint, out coordValid);
                        p.Y = p.Y + (_Layout.Size.Height / 5);
                        layoutControl1.ActiveMap.CentralPoint = layoutControl1.ActiveMap.LayoutToGeo(p, out coordValid);

                        break;
                    }

                case Keys.Right:
                    {
                        // Pan current map
                        if (layoutControl1.ActiveMap == null)
                            break;

                        bool coordValid = true;
                        Point p = layoutControl1.ActiveMap.GeoToLayout(layoutControl1.ActiveMap.CentralPoint, out coordValid);
                        p.X = p.X + (_Layout.Size.Width / 5);
                        layoutControl1.ActiveMap.CentralPoint = layoutControl1.ActiveMap.LayoutToGeo(p, out coordValid);

                        break;
                    }

                case Keys.Down:
                    {
                        // Pan current map
                        if (layoutControl1.ActiveMap == null)
                            break;

                        bool coordValid = true;
                        Point p = layoutControl1.ActiveMap.GeoToLayout(layoutControl1.ActiveMap.CentralPoint, out coordValid);
                        p.Y = p.Y - (_Layout.Size.Height / 5);
                        layoutControl1.ActiveMap.CentralPoint = layoutControl1.ActiveMap.LayoutToGeo(p, out coordValid);
                        break;
                    }
                #endregion

                // F6 switches a polygon work layer to polygon insertion and marks the key as
                // handled. Any ClickTypeChanged the control raises goes through the enabled
                // handler, which resets the editor mode to Default.
                case Keys.F6:
                    if (layoutControl1.ActiveMap != null && layoutControl1.ActiveMap.WorkLayer != null)
                    {
						if (layoutControl1.ActiveMap.WorkLayer.Layer.Type == LayerType.Polygon)
                        {
                            layoutControl1.ClickType = LayoutClickType.InsertPolygonObject;
                            Cancel = true;
                        }
                    }

                break;
            }
        }

        /// <summary>
        /// A click-type change from outside the editor drops the editor mode. The setter then
        /// resets the snapper unless an insert type is active and refreshes the buttons. The
        /// setter's own changes are filtered out by the enable flag.
        /// </summary>
        void Handle_layoutControl1_ClickTypeChanged(object sender, EventArgs e)
        {
            if (IsDisposed)
                return;

            try
            {
                if (_LayoutControlClickTypeChangedHandlerEnabled)
                {
                    // reset editor click type
                    this.ClickType = EditorClickType.Default;
                }
            }
            catch (Exception ex)
            {
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        #endregion

        #region IRubberBandToolsCallbacks

        /// <summary>
        /// The display context is the pixel-to-layout mapper, the same one the form's own
        /// conversions use.
        /// </summary>
        ICoordinateMapper IRubberBandToolsCallbacks.GetCoordinateMapper()
        {
            return layoutControl1.DisplayContext;
        }

        RectF IRubberBandToolsCallbacks.GetClipRectangle()
        {
            // The tools' clip area is the active map's rectangle, so an active map must exist
            // during a tool loop.
            return new RectF(layoutControl1.ActiveMap.Rectangle);
        }

        Control IRubberBandToolsCallbacks.GetControl()
        {
            return layoutControl1.DisplayControl;
        }

        /// <summary>
        /// Called from the tools' loops for each cursor position. An invalid geo position shows the
        /// invalid cursor and returns false. A valid one restores the cursor captured before the
        /// loop, shows the position and passes it to an open adjust dialog. Any exception is
        /// swallowed and reported as true.
        /// </summary>
        bool IRubberBandToolsCallbacks.MousePositionChanged(Point pixelMousePosition)
        {
            try
            {
                Point layoutPoint = this.layoutControl1.DisplayContext.ToLayout(pixelMousePosition);
                bool geoPointValid = false;
                Point geoPoint = this.layoutControl1.ActiveMap.LayoutToGeo(layoutPoint, out geoPointValid);

                // Set InvalidGeoPositionCursor and return on invalid coordinates
                if (geoPointValid == false)
                {
                    this.layoutControl1.DisplayControl.Cursor = _InvalidGeoPositionCursor;
                    return false;
                }

                this.layoutControl1.DisplayControl.Cursor = _BeforeRubberBandLoopCursor;

                EditorManager.Instance.GuiController.GuiComponentAccessor.ShowGeoPositionInStatusbar(geoPoint);

                if ((this._DialogAdjustImage != null)&&(this._DialogAdjustImage.Visible))
                {
                    this._DialogAdjustImage.UpdateCursorPosition(pixelMousePosition);
                }

                return true;
            }
            catch
            {
                // this may seem a bit harsh, but has worked quite well since. 
                return true;
           }
        }

        /// <summary>
        /// Forwards to the private check, so the tools apply the same validity rule as the form.
        /// </summary>
        bool IRubberBandToolsCallbacks.IsGeoPositionValid(Point pixelPoint)
        {
            return IsGeoPositionValid(pixelPoint);
        }

        void IRubberBandToolsCallbacks.ChangeMapZoom(bool zoomIn)
        {
            if (this.layoutControl1.ActiveMap != null)
            {
                this.layoutControl1.ActiveMap.Zoom((zoomIn == true) ? 0.6f : 1.4f);
            }
        }

        Point IRubberBandToolsCallbacks.TransformPixelToGeo(Point pixelPoint)
        {
            return TransformPixelToGeo(pixelPoint);
        }

        Point IRubberBandToolsCallbacks.TransformGeoToPixel(Point geoPoint)
        {
            return TransformGeoToPixel(geoPoint);
        }

        /// <summary>
        /// The same pixel-offset computation as the private ShiftMapCentralPoint, used by the tools
        /// during their loops.
        /// </summary>
        void IRubberBandToolsCallbacks.ShiftMapCentralPoint(int xPxl, int yPxl)
        {
            if (this.layoutControl1.ActiveMap != null)
            {
                bool coordValid = true;

                Point p = layoutControl1.ActiveMap.GeoToLayout(layoutControl1.ActiveMap.CentralPoint, out coordValid);
                p = this.layoutControl1.DisplayContext.ToPixel(p);

                p.X += xPxl;
                p.Y += yPxl;

                p = layoutControl1.DisplayContext.ToLayout(p);
                layoutControl1.ActiveMap.CentralPoint = layoutControl1.ActiveMap.LayoutToGeo(p, out coordValid);
            }
        }

        /// <summary>
        /// Calls must come in pairs: true saves the current cursor and shows the default one, and
        /// false restores it and clears the field. Two calls with true in a row would overwrite the
        /// saved cursor with the default one.
        /// </summary>
        void IRubberBandToolsCallbacks.MessageLoopBlocked(bool blocked)
        {
            if (blocked)
            {
                _SavedCursor = layoutControl1.DisplayControl.Cursor;
                layoutControl1.DisplayControl.Cursor = System.Windows.Forms.Cursors.Default;
            }
            else
            {
                layoutControl1.DisplayControl.Cursor = _SavedCursor;
                _SavedCursor = null;
            }
        }

        /// <summary>
        /// Passes on a mouse message that a blocked loop caught. lParam is taken as display-control
        /// client coordinates and converted to screen space. The target is the control under the
        /// current system cursor, not under the message's own point. The message is re-addressed to
        /// that control's client coordinates and sent synchronously. Example: (10,20) on a control
        /// at screen (100,100) becomes (110,120), and for a target at (105,110) that is (5,10).
        /// </summary>
        void IRubberBandToolsCallbacks.SendMouseMessageFromBlockedLoop(MSG msg)
        {
            // the layout's mouse coordinates are transformed to the screen coordinates
            Point mousePosition = WinTools.LParamToPoint(msg.lParam);
            Point screenPoint = layoutControl1.DisplayControl.PointToScreen(mousePosition);

            // get which control is focused
            Control focusedControl = EditorManager.Instance.GuiController.GuiComponentAccessor.GetControlFromPoint(System.Windows.Forms.Control.MousePosition);

            if (focusedControl != null)
            {
                // the screens mouse coordinates are transformed to the focused control's coordinates
                Point newMousePosition = focusedControl.PointToClient(screenPoint);
                msg.lParam = WinTools.PointToLParam(newMousePosition);

                Win.SendMessage(focusedControl.Handle, msg.message, msg.wParam, msg.lParam);
            }
        }

        void IRubberBandToolsCallbacks.Pan(Point clickPoint)
        {
            // clickPoint is ignored, and the layout control's own Pan runs.
            this.layoutControl1.Pan();
        }

        /// <summary>
        /// A split is only possible with both snap points, a work layer and exactly one selected
        /// object. The session then decides, for the selected object, using the two snap
        /// coordinates.
        /// </summary>
        bool IRubberBandToolsCallbacks.CanSplitObject(SnapPointDescription? spdFirst, SnapPointDescription? spdCurrent)
        {
            if (!spdFirst.HasValue || !spdCurrent.HasValue || this.Map.WorkLayer == null)
            {
                return false;
            }

            if (this.Map.WorkLayer.Layer.SelectedIndices.Length != 1)
            {
                return false;
            }

            int objectIndex = (int)this.Map.WorkLayer.Layer.SelectedIndices.GetValue(0);

            return EditorManager.Instance.EditorSession.CanSplitPolygonObject(objectIndex, spdFirst.Value.PointCoordinates, spdCurrent.Value.PointCoordinates);
        }


        #endregion
    }
}
