using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.IO;
using System.Timers;

using System.Runtime.InteropServices;
using Microsoft.Win32;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using LayoutDisplayContext = SymeLor.GeoMarketing.Api.LayoutDisplayContext;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Gui
{
    internal class MapOverview : UserControl
    {
        private LayoutControl _layoutControl;
        
        private Layout _virtualLayout;

        // the layout and the map referring to the currently active map (its section will be drawn)
        private Map _activeMap;

        // image of the earlier drawn _layoutControlImage is stored in the bitmap below - it is an
        // easy way to restore the _layoutControlImage after the active map's section is destroyed
        // (avoids the need to redraw the whole _layoutControlImage after the section is destroyed)
        private Bitmap _bmpLayoutControl;

        // boolean that indicates if the cursor is inside, or outside of the active map's section rectangle
        // according to this boolean the cursor will be changed after a next mouse movement
        private bool _cursorInsideSectionRect;

        // mouse action vars
        private MouseAction _mouseAction;
        private bool _mouseAction_PositionChanged;
        // additional point where the mouse button was pressed first
        private Point _mouseAction_MouseDownPosition = Point.Empty;
        // additional graphics variable needed to draw during mouse move
        private Graphics _mouseAction_Graphics;
        // section rectangle that was drawn before the mouse action
        private Rectangle _mouseAction_StartSectionRect = Rectangle.Empty;
        // current position of the drawn section rectangle
        private Rectangle _mouseAction_CurrentSectionRect = Rectangle.Empty;
        // current position of the drawn zoom rectangle (spyglass)
        private Rectangle _mouseAction_CurrentZoomRect = Rectangle.Empty;
        private System.Windows.Forms.Timer _mouseAction_Timer;

        // defines in which stretch type the mouse action was started on the active map's section rectangle
        // depending on the rectangle's corners you can only stretch in 4 ways (NW,NE,SE,SW)
        private StretchType _stretchType;

        // cursors for freely moving the active map's section (_CursorMove is used while moving)
        // and for stretching the section (two cursors are required only - NW/SE and NE/SW are equal)
        private Cursor _CursorCanMove;
        private Cursor _CursorMove;
        private Cursor _CursorStretchNWSE;
        private Cursor _CursorStretchNESW;

        // boolean that indicates whether the world project and its background map does exist (has been loaded successfully)
        private bool _worldExists;

        // stream that holds the world background map as xml byte stream
        // in order to save multiple loadings/buildings of the world project, glass and continents
        private System.IO.MemoryStream _overviewMapStream;

        // designer vars
        private System.Windows.Forms.Panel pnlMap;
        private System.Windows.Forms.Panel pnlNoMap;
        private System.Windows.Forms.Label lblNoMap;
        private IContainer components;

        #region Konstruktor

        public MapOverview()
        {
            InitializeComponent();

            // Without a GuiManager instance, no layout control is created and no events are
            // hooked. _layoutControl then stays null, and EnableRefresh and the drawing helpers
            // dereference it.
            if ( GuiManager.Instance != null )
            {
                // core event handling
                GuiManager.RegioApplication.ProjectLoaded += new DefaultHandler( Handle_RegioApplication_ProjectLoaded );
                GuiManager.RegioApplication.StartClosingProject += new DefaultHandler( Handle_RegioApplication_StartClosingProject );
                GuiManager.RegioApplication.ZoomRectChanged += new ZoomRectChangedHandler( Handle_RegioApplication_ZoomRectChanged );
                GuiManager.RegioApplication.BeforeReorganizeProject += new DefaultCancelHandler( Handle_RegioApplication_BeforeReorganizeProject );
                GuiManager.RegioApplication.AfterReorganizeProject += new DefaultHandler( Handle_RegioApplication_AfterReorganizeProject );
                GuiManager.RegioApplication.SettingChanged += new SettingChangedHandler( Handle_RegioApplication_SettingChanged ); 
                GuiComponentAccessor.Instance.ActiveMapChanged += new GuiComponentAccessor.ActiveMapChangedHandler( Handle_Gui_ActiveMapChanged );
                GuiComponentAccessor.Instance.ResourceVisibleChanged += new GuiComponentAccessor.ResourceVisibleChangedHandler( Handle_Gui_ResourceVisibleChanged );
                SizeChanged += new EventHandler( Handle_MapOverview_SizeChanged );
                Disposed += new EventHandler( Handle_MapOverview_Disposed );

                // control initialization
                _layoutControl = new LayoutControl();
                // Rendering is asynchronous, so the finished image arrives through
                // AfterImageRefresh. That handler captures it.
                _layoutControl.RenderAsync = true;
                _layoutControl.DoubleClickMaximizeMapAllowed = false;
                pnlMap.Controls.Add( _layoutControl );
                _layoutControl.Dock = DockStyle.Fill;
                _layoutControl.ClickType = LayoutClickType.Select;
                _layoutControl.VisibleChanged += new EventHandler( handle__layoutControl_VisibleChanged );
                _layoutControl.AfterPaint += new LayoutControl.AfterPaintHandler( handle_layoutControl_AfterPaint );
                _layoutControl.MouseWheel += new LayoutControl.MouseHandler( Handle_layoutControl_MouseWheel );
                _layoutControl.MouseDown += new LayoutControl.MouseHandler( Handle_layoutControl_MouseDown );
                _layoutControl.MouseMove += new LayoutControl.MouseHandler( Handle_layoutControl_MouseMove );
                _layoutControl.MouseUp += new LayoutControl.MouseHandler( Handle_layoutControl_MouseUp );
                _layoutControl.MouseLeave += new EventHandler( Handle_layoutControl_MouseLeave );
                _layoutControl.SizeChanged += new EventHandler( Handle_layoutControl_SizeChanged );
                _layoutControl.KeyPressed += new LayoutControl.KeyHandler( Handle_layoutControl_KeyPressed );
                _layoutControl.AfterImageRefresh += new EventHandler( Handle_layoutControl_AfterImageRefresh );

                loadCursors();

                // initially nothing else to do than show the "no map" panel
                setPanelVisible( pnlNoMap );
            }

            return;
        }

        public void EnableRefresh( bool enabled )
        {
            bool oldValue = _layoutControl.RefreshEnabled;
            _layoutControl.RefreshEnabled = enabled;
            // The map is refreshed only on the change from disabled to enabled. Enabling twice in
            // a row refreshes once. Without a world project, and from the start of a project's
            // close (resetOverviewMap), the overview has no map to refresh.
            if ( ! oldValue )
            {
                if ( enabled && _layoutControl.ActiveMap != null )
                {
                      _layoutControl.RefreshMap( _layoutControl.ActiveMap );
                }
            }
        }

        #endregion

        #region Threaded Event Handling (core)

        private void Handle_RegioApplication_ProjectLoaded()
        {
            try
            {
                createOverviewMap( true );
            }
            catch
            {
                // Keine Fehlermeldung anzeigen, einfach ignorieren (not really beautifull, but working)
            }
        }

        private void Handle_RegioApplication_StartClosingProject()
        {
            try
            {
                resetOverviewMap();
            }
            catch
            {
                // Keine Fehlermeldung anzeigen, einfach ignorieren (not really beautifull, but working)
            }
        }

        private void Handle_RegioApplication_BeforeReorganizeProject( CancelEventArgs e )
        {
            try
            {
                resetOverviewMap();
            }
            catch
            {
                // Keine Fehlermeldung anzeigen, einfach ignorieren (not really beautifull, but working)
            }
        }

        private void Handle_RegioApplication_AfterReorganizeProject()
        {
            try
            {
                createOverviewMap( true );
            }
            catch
            {
                // Keine Fehlermeldung anzeigen, einfach ignorieren (not really beautifull, but working)
            }
        }

        private void Handle_RegioApplication_SettingChanged( Settings.SettingType st, object OldValue, object NewValue )
        {
            try
            {
                if ( st == Settings.SettingType.OverviewMapPath )
                {
                    // With no project open, only the cache is dropped, so the next ProjectLoaded
                    // builds from the new path. With a project open, the map is rebuilt at once
                    // and the cache is bypassed.
                    if ( ! GuiManager.RegioApplication.IsProjectOpen )
                    {
                        if ( _overviewMapStream != null )
                        {
                            _overviewMapStream.Dispose();
                        }
                        _overviewMapStream = null; // cause a new loading
                    }
                    else
                    {
                        createOverviewMap( false );
                    }
                }
            }
            catch
            {
                // Keine Fehlermeldung anzeigen, einfach ignorieren (not really beautifull, but working)
            }
        }
    
        private void Handle_RegioApplication_ZoomRectChanged( Map map )
        {
            try
            {
                // Zoom changes of maps other than the active one are ignored.
                if ( _worldExists && map != null && map.Equals( _activeMap ) )
                {
                    updateOverviewZoom();
                }
            }
            catch
            {
                // Keine Fehlermeldung anzeigen, einfach ignorieren (not really beautifull, but working)
            }
        }

        private void Handle_Gui_ResourceVisibleChanged( ProjectResource resource, bool IsVisible )
        {
            try
            {
                if ( _worldExists )
                {
                    _activeMap = GuiComponentAccessor.Instance.ActivatedMap;
                    updateOverview();
                }
            }
            catch
            {
                // Keine Fehlermeldung anzeigen, einfach ignorieren (not really beautifull, but working)
            }
        }

        private void Handle_Gui_ActiveMapChanged( Layout layout )
        {
            try
            {
                if ( _worldExists )
                {
                    // The zoom is updated before the map panel is shown, so the panel appears at
                    // the new zoom.
                    _activeMap = GuiComponentAccessor.Instance.ActivatedMap;
                    updateOverviewZoom();
                    updateOverview();                    
                }
            }
            catch
            {
                // Keine Fehlermeldung anzeigen, einfach ignorieren (not really beautifull, but working)
            }
        }

        private void Handle_MapOverview_SizeChanged( object sender, EventArgs e )
        {
            try
            {
                updateOverviewZoom();
            }
            catch
            {
                // Keine Fehlermeldung anzeigen, einfach ignorieren (not really beautifull, but working)
            }
        }

        private void Handle_MapOverview_Disposed( object sender, EventArgs e )
        {
            try
            {
                // restore old mouse cursor
                disposeCursors();

                // clean up the image
                if ( _bmpLayoutControl != null )
                {
                    _bmpLayoutControl.Dispose();
                    _bmpLayoutControl = null;
                }

                if ( _overviewMapStream != null )
                {
                    _overviewMapStream.Dispose();
                    _overviewMapStream = null;
                }
            }
            catch ( Exception ) { }
        }

        #endregion

        #region Event Handling (layoutControl)

        private void handle__layoutControl_VisibleChanged( object sender, EventArgs e )
        {
            try
            {
                // The control is already painted when it becomes visible again, so only the
                // rectangle has to be added.
                if ( this.Visible )
                {
                    // when the layoutControl is made visible again, its image has already been drawn, so we have to
                    // draw the section rectangle again
                    drawActiveMapSection( null );
                }

            }
            catch { /* ignore errors and do nothing */ }
        }

        private void handle_layoutControl_AfterPaint( LayoutControl sender, PaintEventArgs e )
        {
            try
            {
                if ( this.Visible )
                {
                    // draw the section rectangle after the whole drawing parts (capital cities, rivers etc.) have been drawn
                    drawActiveMapSection( null );
                }
            }
            catch
            {
            }
        }

        private void Handle_layoutControl_AfterImageRefresh( object sender, EventArgs e )
        {
            try
            {
                if ( _worldExists )
                {
                    // replace the current temporary image (_layoutControlImage) by a new one holding another moved section
                    // here, because until the last move was finished (the mouse button is still pressed),
                    // we had not captured the last image
                    // activeMap and activeLayout of the GUI can be still different, because they are only updated
                    // when the mouse is released (gui.MouseButtonsPressed == false) - see LayoutManager.update()
                    captureLayoutImage();
                    drawActiveMapSection( null );
                }
            }
            catch
            {
            }
        }

        private void Handle_layoutControl_SizeChanged( object sender, EventArgs e )
        {
            try
            {
                drawActiveMapSection( null );
                centerLabelOfNoMapPanel();
            }
            catch
            {
            }
        }

        // scrollWheel disabled by returning true in cancel variable
        void Handle_layoutControl_MouseWheel( LayoutControl sender, System.Windows.Forms.MouseEventArgs e, ref bool Cancel )
        {
            // Setting Cancel suppresses wheel zooming on the overview.
            Cancel = true;
        }

        private void Handle_layoutControl_MouseDown( LayoutControl sender, MouseEventArgs e, ref bool Cancel )
        {
            try
            {
                // begin the mouse move, thus at this point in most cases we will
                // move the green active map's section rectangle only
                if ( _cursorInsideSectionRect || _stretchType != StretchType.None )
                {
                    mouseActionBegin( MouseAction.DragSectionRectangle, e.Location );
                }
                else
                {
                    mouseActionBegin( MouseAction.EnterZoomRect, e.Location );
                }
            }
            catch ( Exception ) { /* ignore errors and do nothing */  }
        }

        private void Handle_layoutControl_MouseUp( LayoutControl sender, MouseEventArgs e, ref bool Cancel )
        {
            try
            {
                // end a mouse action, which is normally either moving/stretching
                // the active maps section rectangle or drawing a zoom rectangle
                mouseActionEnd();
            }
            catch ( Exception ) { /* ignore errors and do nothing */  }
        }

        private void Handle_layoutControl_MouseMove( LayoutControl sender, MouseEventArgs e, ref bool Cancel )
        {
            try
            {
                // only handle the mouse if the active map exists
                if ( _activeMap != null )
                {
                    // mouse button not pressed --> we only show a different cursor type
                    if ( ( e.Button & MouseButtons.Left ) == 0 )
                    {
                        // get the green section rectangle of the active map
                        // this rectangle is our guideline and will be updated, if the active map is changed
                        // if the active map is the maximized map, then the returned section rectangle will be empty
                        Rectangle sectionRect = getSectionRectangle( true );

                        // no section = no rect to stretch
                        if ( sectionRect.IsEmpty )
                        {
                            // The returned rectangle is empty if the active map is the maximized
                            // map, is disposed, or if the scale limit applies. In that case there
                            // are no corners or inside area to hover.
                            return;
                        }

                        // get the stretchType (4 different corners where you can stretch in 2 ways or not stretch at all)
                        StretchType st = getStretchType( sectionRect, e.Location );
                        // Corners are tested before containment. Their 3-pixel zone reaches
                        // outside the rectangle, so a stretch can start just outside the edge.
                        if ( st != StretchType.None )
                        {
                            // set the right cursor for pointing
                            setStretchCursor( st );

                            // highlight the active map's section in the overview
                            // if the user changed the cursor only, but still has the same stretchtype
                            // then we will not update the highlighted section
                            if ( _stretchType != st )
                            {
                                highlightActiveMapSection();
                            }

                            // and remember the new stretchType to use it on a mouseDown
                            _stretchType = st;

                            // quit here: if stretching was possible, then don't proceed down with the other checks
                            return;
                        }
                        else
                        {
                            // maybe the user has now left a corner but is still inside the section rectangle:
                            // update then
                            if ( _stretchType != st )
                            {
                                // highlight the active map's section in the overview
                                resetHighlightedActiveMapSection();
                                _cursorInsideSectionRect = false;
                            }
                            
                            // remember the new stretchType to use it on a mouseDown (no stretching here) and
                            // continue with other tests below
                            _stretchType = StretchType.None;
                        }

                        // if the cursor moved over the active map's rectangle, then change the cursor type
                        // and highlight the section
                        if ( sectionRect.Contains( e.Location ) )
                        {
                            _layoutControl.Cursor = _CursorCanMove;  // a move cursor to show that we are over the active map's section
                            // The highlight is drawn only on the transition from outside to
                            // inside; it is removed on the reverse transition.
                            if ( !_cursorInsideSectionRect )
                            {
                                highlightActiveMapSection();
                            }
                            _cursorInsideSectionRect = true;
                        }
                        else
                        {
                            // otherwise set the normal cursor type and restore the layout control's image
                            _layoutControl.Cursor = Cursors.Default;   // normal cursor (not move cursor)
                            if ( _cursorInsideSectionRect )
                            {
                                resetHighlightedActiveMapSection();
                            }
                            _cursorInsideSectionRect = false;
                        }

                    }
                    else
                    {
                        // mouse button is pressed - we simply show a rectangle that copies the active map's
                        // current position and dimension
                        // so in order to move the active map's section, we make a mouseDown and a mouseMove and
                        // finally a mouseUp - like you do with usual sizables/movables in windows
                        mouseActionMouseMove( e.Location );
                    }
                }
            }
            catch ( Exception )
            {
                // ignore errors and do nothing
                Debugger.Break();
            }

        }

        private void Handle_layoutControl_MouseLeave( object sender, EventArgs e )
        {
            try
            {
                _layoutControl.Cursor = Cursors.Default;   // normal cursor (not move cursor)
            }
            catch ( Exception )
            {
                Debugger.Break();
            }
        }

        private void Handle_layoutControl_KeyPressed( LayoutControl sender, Keys keydata, ref bool Cancel )
        {
            // cancel all pressed keys
            Cancel = true;
        }

        private void Handle_mouseAction_Timer_Tick( object sender, EventArgs e )
        {
            if ( Tools.IsKeyDown( (short)Keys.Escape ) )
            {
                mouseActionCancel();
            }
        }

        #endregion

        #region Methods (various)

        private void createOverviewMap( bool useCachedMap )
        {
            // see if a overview map is available (defined in settings)
            // in this case, this overview map will be displayed instead of the world project

            // create a dummy size for a layout object
            Size size = new Size( 100, 100 );

            // close a virtual layout left from an earlier build
            if ( _virtualLayout != null )
            {
                GuiManager.RegioApplication.Project.CloseResource( _virtualLayout );
                _virtualLayout = null;
                _layoutControl.ResetMaximizedMap();
            }

            // create virtual layout
            _virtualLayout = GuiManager.RegioApplication.Project.CreateTempLayout(
                    GuiManager.RegioApplication.Project.InternalProject.CreateVirtualLayout( size, 0, 0 ) );
            GuiManager.RegioApplication.Project.LoadResource( _virtualLayout );

            // speed optimization - reuse the cached overview map stream if available
            if ( useCachedMap && _overviewMapStream != null )
            {
                // insert the cached map into the virtual layout
                _overviewMapStream.Seek( 0, SeekOrigin.Begin );
                _virtualLayout.GetFirstPage().InsertElementsFromStream( _overviewMapStream );

                // The cached stream is used only if it yields exactly one Map element. Otherwise
                // execution falls through and the background map is built again.
                if ( _virtualLayout.GetFirstPage().ElementCount == 1 && _virtualLayout.GetFirstPage().Element( 0 ) is Map )
                {
                    // copy the first map (world project map in this "context" = see cashed world project stream) to the layout control
                    _layoutControl.SetMaximizedMap( (Map)_virtualLayout.GetFirstPage().Element( 0 ), true );

                    _worldExists = true;
                    return;
                }
            }

            // add a map to the layout
            Map map = _virtualLayout.GetFirstPage().AddMap( new RECTANGLE( 0, size.Height, size.Width, 0 ), null );
            map.AutoAdjustProjection = true;

            // add all necessary mixins from all registered background projects
            string overviewPath = null;
            
            // try to find the background map using an absolute path
            string dir = AppConfig.OverviewMapPath;
            if ( String.IsNullOrEmpty( dir ) )
            {
                // by default the overview map is stored in the user directory
                dir = RegioApplication.UserDirectory;
            }
            else
            {
                dir = Tools.FinalizePath( dir );
            }

            // The file name is appended directly to dir, so dir must already end with a path
            // separator.
            if ( File.Exists( dir + "world.zgfk" ) )
            {
                overviewPath = dir + "world.zgfk";
            }

            // If the file is missing or the overview project fails to initialise, nothing is shown
            // and _worldExists keeps its previous value.
            if ( !String.IsNullOrEmpty( overviewPath ) && GuiManager.RegioApplication.InternalApplication.InitOverviewProject( overviewPath ) )
            {
                string overviewKey = AppConfig.OverviewLayoutKey;

                // build a progress object and raise the event for listeners (main status bar)
                Progress progress = new Progress( "Build background map", 1, GuiManager.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects.Length, 0 );
                progress.CanCancel = false;
                progress.Value = 1;
                progress.Text = GuiManager.StringTable.Get( "Progress_CreateBackgroundMap" );
                progress.UseText = true;
                GuiManager.RegioApplication.Raise_ProgressStart( progress );

                _virtualLayout.StartTransaction( "Build background map" );

                try
                {
                    // The root mixin is added at index 0 first, so the offsets of the other mixins
                    // count from 1.
                    IMapMixin rootMixin = map.InternalMap.RootGroup.AddMixin( overviewKey, 0 );

                    // iterate over all available background projects
                    int offsetRoot = 1;
                    int offsetCity = 1;
                    int offsetHydro = 1;
                    foreach ( BackgroundProject project in GuiManager.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects )
                    {
                        for ( int j = 0; j < project.BackgroundMaps.Count; j++ )
                        {
                            string key = project.BackgroundMaps[j].MetadataKey;
                            // The first two characters of the key are dropped before comparing,
                            // and the compared strings include their leading space exactly as
                            // written.
                            string mapID = key.Substring( 2 );

                            if ( mapID.Equals( " transport" ) )
                            {
                                map.InternalMap.RootGroup.AddMixin( key, offsetRoot );
                                offsetRoot++;
                                offsetCity++;
                            }
                            else if ( mapID.Equals( " hydro" ) )
                            {
                                map.InternalMap.RootGroup.AddMixin( key, offsetHydro );
                                offsetHydro++;                                
                                offsetRoot++;
                                offsetCity++;
                            }
                            else if ( mapID.Equals( " cities" ) )
                            {
                                map.InternalMap.RootGroup.AddMixin( key, offsetCity );
                                offsetCity++;
                            }
                        }

                        // indicate the progress status
                        progress.Value++;
                        GuiManager.RegioApplication.Raise_ProgressStep( progress );
                    }

                    // and move the root mixin under the map (so that also polygons don't cover up the layers)
                    rootMixin.MoveTo( map.ElementRoot.InternalGroup, 0 );
                }
                finally
                {
                    // The transaction is committed and the progress reset even if building throws,
                    // so the status bar is not left in progress mode.
                    _virtualLayout.CommitTransaction();
                    GuiManager.RegioApplication.Raise_ProgressReset( progress );
                }

                // release old image to load a new one
                if ( _overviewMapStream != null )
                {
                    _overviewMapStream.Dispose();
                    _overviewMapStream = null;
                }

                // store the world project layout to memory stream to speed up
                _overviewMapStream = new System.IO.MemoryStream();
                // Only this map's key is saved, so a later cached load inserts exactly one
                // element. That is what the ElementCount == 1 check expects.
                _virtualLayout.SaveElementsToStream( _overviewMapStream, new int[] { map.Key } );

                // avoid flickering during map loading
                _layoutControl.RefreshEnabled = false;

                // copy the first map (world project map in this "context" = see cashed world project stream) to the layout control
                _layoutControl.SetMaximizedMap( map, true );

                _layoutControl.RefreshEnabled = true;

                // The zoom is applied after refresh is re-enabled.
                updateOverviewZoom();

                _worldExists = true;
            }
        }

        private void resetOverviewMap()
        {
            if ( _virtualLayout != null )
            {
                // The virtual layout is closed before the maximized map is reset and the layout
                // detached. The no-map panel then covers the emptied control.
                GuiManager.RegioApplication.Project.CloseResource( _virtualLayout );
                _virtualLayout = null;
            }

            // clear layoutControl, when there is no maximized map
            _layoutControl.ResetMaximizedMap();
            _layoutControl.DetachLayout();

            setPanelVisible( pnlNoMap );
        }

        private void loadCursors()
        {
            try
            {
                MemoryStream cursorStream;

                // moving cursor
                cursorStream = new MemoryStream( global::SymeLor.GeoMarketing.Gui.Properties.Resources.Cursor_CanMove );
                _CursorCanMove = new Cursor( cursorStream );
                // Each resource stream is closed right after its cursor is created. If loading
                // fails, the remaining cursors stay null, and setting a null cursor falls back to
                // the default.
                cursorStream.Close();

                // moving cursor
                cursorStream = new MemoryStream( global::SymeLor.GeoMarketing.Gui.Properties.Resources.Cursor_Move );
                _CursorMove = new Cursor( cursorStream );
                cursorStream.Close();

                // used for stretching a rectangle: NESW
                cursorStream = new MemoryStream( global::SymeLor.GeoMarketing.Gui.Properties.Resources.Cursor_TrackNESW );
                _CursorStretchNESW = new Cursor( cursorStream );
                cursorStream.Close();

                // used for stretching a rectangle: NWSE
                cursorStream = new MemoryStream( global::SymeLor.GeoMarketing.Gui.Properties.Resources.Cursor_TrackNWSE );
                _CursorStretchNWSE = new Cursor( cursorStream );
                cursorStream.Close();
            }
            catch ( Exception )
            {
            }
        }

        private void disposeCursors()
        {
            // free the cursor objects 
            if ( _CursorCanMove != null )
            {
                _CursorCanMove.Dispose();
                _CursorCanMove = null;
            }

            if ( _CursorMove != null )
            {
                _CursorMove.Dispose();
                _CursorMove = null;
            }

            if ( _CursorStretchNESW != null )
            {
                _CursorStretchNESW.Dispose();
                _CursorStretchNESW = null;
            }

            if ( _CursorStretchNWSE != null )
            {
                _CursorStretchNWSE.Dispose();
                _CursorStretchNWSE = null;
            }
        }

        private void updateOverview()
        {
            if ( _activeMap != null )
            {
                setPanelVisible( pnlMap );
            }
        }

        private void highlightActiveMapSection()
        {
            // draw the layoutimage first, to restore the old content (e.g. the green rectangle was moved a lot)
            drawLayoutControlImage();
            drawActiveMapSection( null, true );
        }
        
        private void resetHighlightedActiveMapSection()
        {
            // draw the layoutimage first, to restore the old content (e.g. the green rectangle was moved a lot)
            // otherwise the green rectangle would stay in the image at a position it was drawn before
            drawLayoutControlImage();
            drawActiveMapSection( null, false );
        }

        private void drawActiveMapSection( Graphics g )
        {
            drawActiveMapSection( g, false );
        }

        private void drawActiveMapSection( Graphics g, bool highlight )
        {
            // Nothing is drawn while refresh is disabled or no map is active.
            if ( _activeMap == null || !_layoutControl.RefreshEnabled )
            {
                return;
            }

            // true means, the scale of the active map is checked - e.g. if the complete world is
            // shown in active map, than no section is drawn at all
            bool disposeGraphics = false;
            // A graphics object created here is disposed here; one passed in belongs to the
            // caller.
            if ( g == null )
            {
                g = _layoutControl.DisplayControl.CreateGraphics();
                disposeGraphics = true;
            }

            drawSection( g, getSectionRectangle( true ), highlight );

            // dispose the graphics object, if its the gui's layoutcontrol control (display) that
            // was used to draw the section
            if ( disposeGraphics )
            {
                g.Dispose();
            }

        }

        private void drawSection( Graphics g, Rectangle rect, bool highlight )
        {
            // The highlighted outline is opaque, while the normal one uses alpha 100. The fill is
            // always translucent gray, so the map stays visible under it.
            Pen Pen = highlight ? new Pen( Color.OrangeRed, 2 ) : new Pen( Color.FromArgb( 100, Color.OrangeRed ), 2 );
            Brush Brush = new SolidBrush( Color.FromArgb( 100, Color.Gray ) );

            // draw rect outline
            g.DrawRectangle( Pen, rect );
            g.FillRectangle( Brush, rect );

            Pen.Dispose();
            Brush.Dispose();
        }

        private void drawLayoutControlImage()
        {
            if ( _bmpLayoutControl == null )
            {
                return;
            }

            // draw control image
            Graphics gfx = null;
            try
            {
                gfx = _layoutControl.DisplayControl.CreateGraphics();
                // The capture is drawn at (0,0), covering the whole display with the clean image.
                gfx.DrawImage( _bmpLayoutControl, new Point( 0, 0 ) );
                gfx.Dispose();
                gfx = null;
            }
            catch ( Exception )
            {
                if ( gfx != null )
                {
                    gfx.Dispose();
                    gfx = null;
                }
            }
        }

        private void captureLayoutImage()
        {
            // A Bitmap cannot have a zero width or height, so capturing is skipped while the
            // display has no area, for example when minimised.
            if ( _layoutControl.DisplayControl.ClientSize.Width == 0 || _layoutControl.DisplayControl.ClientSize.Height == 0 )
            {
                return;
            }

            // recreate the image if necessary (first time or after size has changed)
            if ( _bmpLayoutControl == null || !_bmpLayoutControl.Size.Equals( _layoutControl.DisplayControl.ClientSize ) )
            {
                if ( _bmpLayoutControl != null )
                {
                    _bmpLayoutControl.Dispose();
                }

                try
                {
                    // create a bitmap with the size of the display control
                    _bmpLayoutControl = new Bitmap( _layoutControl.DisplayControl.ClientSize.Width, _layoutControl.DisplayControl.ClientSize.Height );
                }
                catch
                {
                    // In case there is not enough memory available -> just ignore capturing the represenation
                }
            }

            Graphics gfx = _layoutControl.DisplayControl.CreateGraphics();
            Tools.CaptureImage( gfx, new Rectangle( 0, 0, _bmpLayoutControl.Width, _bmpLayoutControl.Height ), _bmpLayoutControl );
            gfx.Dispose();
        }

        #endregion

        #region Methods only for section Rectangle handling

        /// <summary>
        /// Returns the section rectangle of the _activeMap with respect to the shown extents on the
        /// _layoutControl when the active map is different from the maximized map.
        /// If the active map is the same as the maximized map, then a rectangle will *not* be returned, but
        /// an empty rectangle.
        /// If the scale is above a defined limit, then a rectangle will also *not* be returned, but an empty rectangle.
        /// 
        /// The returned section rectangle is useful for updating the active map's section display in the overview map
        /// and is considered in concatenation with the concrete mouse positions and mouseaction_stretch for moving the active
        /// map's section via mouse. It is NOT useful for drawing (it represents the same position as the active map),
        /// because it has to be converted to the maximized maps extents (to draw it at the same position - with respect to the offset).
        /// </summary>
        private Rectangle getSectionRectangle( bool useScaleLimit )
        {
            try
            {
                if ( _activeMap == null || _activeMap.IsDisposed || _layoutControl.MaximizedMap == null )
                {
                    return Rectangle.Empty;
                }

                // return no rect for min. extent = once a section rectangle reaches this size, it is not drawn
                // reason for using it: the section rectangle can easily get problematic dimensions, which may 
                // look terrible on the overview map
                if ( useScaleLimit && _activeMap.Scale >= 60000000 )
                {
                    return Rectangle.Empty;
                }

                // The _activeMap's (layout dim. units) central point in projected coordinates:
                Point gCenterPoint = new Point(
                ( _activeMap.Rectangle.Left + _activeMap.Rectangle.Right ) / 2,
                ( _activeMap.Rectangle.Bottom + _activeMap.Rectangle.Top ) / 2 );
                gCenterPoint = _activeMap.LayoutToGeo( gCenterPoint );

                // Coordinate (point) relative to the center of the _activeMap's section position in the
                // upper/left corner of both distance vectors X and Y (new width and height):
                float relW, relH;
                _activeMap.GetExtent( out relW, out relH );

                // The width and height of the active map's extent are converted into layout units
                // of the maximized map. Example: relW 5 at an overview scale of 20,000,000 gives
                // 100,000,000 / 20,000,000 * 5 = 25 units.
                int newWidth = (int)( 100000000f / _layoutControl.MaximizedMap.Scale * relW );
                int newHeight = (int)( 100000000f / _layoutControl.MaximizedMap.Scale * relH );

                // now translate the current point from lat/long coordinates to pixel coordinates
                // by transforming it to X/Y coordinates in the maximized map context (pixel coordinates)
                gCenterPoint = _layoutControl.MaximizedMap.GeoToLayout( gCenterPoint );

                // information in top/left & right/bottom (X/Y)
                Point tl = new Point( gCenterPoint.X - newWidth / 2, gCenterPoint.Y + newHeight / 2 );
                Point br = new Point( gCenterPoint.X + newWidth / 2, gCenterPoint.Y - newHeight / 2 );

                // in => out
                LayoutDisplayContext dc = _layoutControl.DisplayContext;
                Point topleft = dc.ToPixel( tl );
                Point bottomright = dc.ToPixel( br );

                // now set the new location & size
                return new Rectangle( topleft, new Size( bottomright.X - topleft.X, bottomright.Y - topleft.Y ) );
            }
            catch ( Exception )
            {
                return Rectangle.Empty;
            }
        }

        /// <summary>
        /// Applies the sectionRectangle to the _activeMap.
        /// The sectionRectangle is expected to be in terms of the _layoutControls's @display observed coordinates.
        /// </summary>        
        private void setSectionRectangleToActiveMap( Rectangle sectionRect )
        {
            try
            {
                LayoutDisplayContext dc = _layoutControl.DisplayContext;
                // The pixel rectangle is converted to layout units first. Its center is then
                // mapped through the maximized map to a geo point for ShowSection.
                RECTANGLE dc_Rect = dc.ToLayout( new RECTANGLE( sectionRect.Left, sectionRect.Top, sectionRect.Right, sectionRect.Bottom ) );

                // The "new _activeMap" central point in geo coordinates:
                Point newGeoCenterPoint = new Point( ( dc_Rect.Left + dc_Rect.Right ) / 2, ( dc_Rect.Bottom + dc_Rect.Top ) / 2 );
                bool valid;
                newGeoCenterPoint = _layoutControl.MaximizedMap.LayoutToGeo( newGeoCenterPoint, out valid );
                // a section whose centre lies beyond the world (north of a pole) shows no place: the map stays
                if ( !valid )
                    return;
                
                // The "new _activeMap" <width> in [cm] (layout units) to display the new active map is
                //
                // _layoutControl.MaximizedMap.Scale (the Projections Coordinates Factor = [cm] per [m]),
                // magically / 100000f 
                // magically * dc_Rect.AbsWidth / 1000
                // This 1000 is a strange constant in the application, one could name this the "Verhaeltniszahl".
                //
                float l_new_Width = (_layoutControl.MaximizedMap.Scale / 100000f *(dc_Rect.AbsWidth / 1000f));
 
                // _activeMap.Rectangle.AbsWidth units => l_new_Width units
                // Now find the _activeMap new scale by the layout! This is, what might offer the use of the
                // overview feature to simply update the _activeMap's scale (see AbsWidth local variable)!
                float gScale = ((l_new_Width *1000 ) / _activeMap.Rectangle.AbsWidth ) * 100000f;
                _activeMap.ShowSection( newGeoCenterPoint, gScale );
            }
            catch ( Exception ) { }
        }

        /// <summary>
        /// Updates the section rectangle of the maximized map _layoutContol.MaximizedMap according to _activeMap rectangle.
        /// So the _layoutControl shows the _activeMap using it's own maximized map.
        /// </summary>        
        private bool updateOverviewZoom()
        {
        try
            {
            if ( _activeMap != null && _layoutControl.MaximizedMap != null )
                {
                // We need the maps rectangle in projected coordinates and the central point of it.
                // Note: The PROJECTED system is the geographic projection system, however the
                // GEO system is the geographic latitude/longitude system!
                RectF mapRectF = _activeMap.LayoutToProjected( _activeMap.Rectangle );
                PointF centerPoint = new PointF( ( mapRectF.Left + mapRectF.Right ) / 2f, ( mapRectF.Top + mapRectF.Bottom ) / 2f );

                // ...convert the central point to "point of layout units" (like cm => mm => inch) AND
                // convert it to geographic coordinates (because the Map.ShowSection only handles this system):
                Point centerPoint1 = _activeMap.ProjectedToLayout( centerPoint );
                centerPoint1 = _activeMap.LayoutToGeo( centerPoint1 );

                // The scale factor of the current _activeMap is the starting scaling factor for the _layoutControl.MaximizedMap:
                // (we do limit the factor to a minimum where the section encloses the whole world project map).
                float newScale = Math.Min(_activeMap.Scale *20f, 250000000f);

                // The result is true only if the scale or the center actually changes. ShowSection
                // is called in either case.
                bool ret = (newScale != _layoutControl.MaximizedMap.Scale || !_layoutControl.MaximizedMap.CentralPoint.Equals( centerPoint1 ) );
                _layoutControl.MaximizedMap.ShowSection( centerPoint1, newScale );

                return ret;
                }
            else
                {
                return false;
                }
            }
        catch (Exception)                                                      
            {
            Debugger.Break();
            return false;
            }
        }

        #endregion

        #region Methods for MouseAction

        private void mouseActionBegin( MouseAction mouseAction, Point location )
        {
            // A second mouse-down while an action is running is ignored. The graphics object and
            // timer are created before _mouseAction is set, and mouseActionEnd and
            // mouseActionCancel dispose them only when _mouseAction is not None.
            if ( _mouseAction == MouseAction.None )
            {
                // get mouse down position
                _mouseAction_PositionChanged = false;
                _mouseAction_MouseDownPosition = location;

                // get and save the section rect of the _activeMap (before moving it)
                _mouseAction_StartSectionRect = getSectionRectangle( false );
                _mouseAction_CurrentSectionRect = _mouseAction_StartSectionRect;
                _mouseAction_CurrentZoomRect = Rectangle.Empty;

                // go on to main drawing pane
                _mouseAction_Graphics = _layoutControl.DisplayControl.CreateGraphics();

                // create a timer to check the Escape key every 200 milliseconds
                _mouseAction_Timer = new System.Windows.Forms.Timer();
                _mouseAction_Timer.Interval = 200; // milliseconds
                _mouseAction_Timer.Tick += new EventHandler(Handle_mouseAction_Timer_Tick);
                _mouseAction_Timer.Start();

                // after these preparations, set the new action type
                _mouseAction = mouseAction;
            }
        }

       
        private void mouseActionMouseMove( Point location )
        {
            // some mouseAction vars
            Point offset = Point.Empty;
            int zoomBoxSize = 10; // pixels


            // position (destination) moved - we use this var to decide if we do have a drag and
            // drop operation for the section rect. or just a click
            _mouseAction_PositionChanged = true;

            if ( _mouseAction == MouseAction.DragSectionRectangle )
            {
                // restore last layoutControl image (display the current image to be able
                // to draw with the section rectangle again)
                drawLayoutControlImage();

                // align rectangle to mouse movement
                // first calculate the delta
                int deltaX = location.X - _mouseAction_MouseDownPosition.X;
                int deltaY = location.Y - _mouseAction_MouseDownPosition.Y;

                if ( _stretchType == StretchType.None )
                {
                    // by default the section rectangle is moved - we only change its location,
                    // not dimensions
                    offset = new Point(
                        _mouseAction_StartSectionRect.Left + deltaX,
                        _mouseAction_StartSectionRect.Top + deltaY );

                    _mouseAction_CurrentSectionRect = new Rectangle( offset, _mouseAction_StartSectionRect.Size );

                    drawSection( _mouseAction_Graphics, _mouseAction_CurrentSectionRect, true );

                    // quit here - we did not stretch, but move the rectangle
                    return;
                }
                else
                {
                    // when we enter this part, we stretch the active map's section rectangle
                    // change its dimensions and size

                    // get the PolyPoints of the section rectangle AS IF it would be at location (0,0) - we
                    // simply need these polypoints to run the stretcher
                    PointF[] polyStretch = new PointF[4];
                    polyStretch[0] = new PointF( 0, 0 );
                    polyStretch[1] = new PointF( 0, _mouseAction_StartSectionRect.Height );
                    polyStretch[2] = new PointF( _mouseAction_StartSectionRect.Width, _mouseAction_StartSectionRect.Height );
                    polyStretch[3] = new PointF( _mouseAction_StartSectionRect.Width, 0 );

                    // convert the delta to an equivalent vector - see tools.stretchpolygon
                    // which is the underlying stretch method we use here
                    VectorF delta = new VectorF( deltaX, deltaY * ( -1f ) );

                    // use tools.stretch to mirror according to the corner
                    // (stretchtype represents the corner that has been magnetised when starting the stretch operation)
                    SymeLor.GeoMarketing.Shared.StretchType st = SymeLor.GeoMarketing.Shared.StretchType.UpperLeft;
                    // The control's own StretchType is mapped onto the shared one. None never
                    // reaches this point because that case returns above.
                    switch ( _stretchType )
                    {
                        case StretchType.NW: st = SymeLor.GeoMarketing.Shared.StretchType.UpperLeft; break;
                        case StretchType.NE: st = SymeLor.GeoMarketing.Shared.StretchType.UpperRight; break;
                        case StretchType.SE: st = SymeLor.GeoMarketing.Shared.StretchType.BottomRight; break;
                        case StretchType.SW: st = SymeLor.GeoMarketing.Shared.StretchType.BottomLeft; break;
                    }
                    RectF boxer = Tools.CalcBoxL( polyStretch );

                    // note: bool createHandler and last param (so both) must always be the same (important when stretching to NE, NW, SE, SW only)
                    Tools.StretchPolygon( st, delta, polyStretch, boxer, true, (float)zoomBoxSize );

                    // translate the poly from (0,0)-corner to upper/left section rect. corner
                    for ( int i = 0; i < 4; i++ )
                    {
                        // Same mirroring as below. Y is taken against the start rectangle's Bottom
                        // because the stretched polygon was built with y growing upward.
                        polyStretch[i].X += _mouseAction_StartSectionRect.Left;
                        polyStretch[i].Y = _mouseAction_StartSectionRect.Bottom - polyStretch[i].Y;
                    }

                    // calc section rect. boundaries
                    RectF newBounds = Tools.CalcBoxP( polyStretch );

                    // update the current section rectangle
                    _mouseAction_CurrentSectionRect = new Rectangle( (int)newBounds.Left, (int)newBounds.Top, (int)newBounds.AbsWidth, (int)newBounds.AbsHeight );
                    drawSection( _mouseAction_Graphics, _mouseAction_CurrentSectionRect, true );

                    // quit here - we stretched the section rectangle, so we don't need to
                    // read/make any other actions etc.
                    return;
                }
            }
            else if ( _mouseAction == MouseAction.EnterZoomRect )
            {
                // restore last layoutControl image (display the current image to be able
                // to draw with the section rectangle again)
                drawLayoutControlImage();

                // align rectangle to mouse movement
                // first calculate the delta - this time delta movement arises from the mouse down point to stay
                // located in the bottom/right corner of the zoom rectangle
                int deltaX = location.X - _mouseAction_MouseDownPosition.X;
                int deltaY = location.Y - _mouseAction_MouseDownPosition.Y;

                // get the dimension for a zoom rectangle - we make it to have the same aspect ratio for simple
                // drawing it around the _activeMap section
                // note - the dummy initial dimensions are irrelevant, because the zoom rectangle is always calculated using the size of the section rectangle
                float ratio = (float)_mouseAction_CurrentSectionRect.Width / (float)_mouseAction_CurrentSectionRect.Height;
                // The height is rounded from the 10-pixel width.
                Rectangle zoomRect = new Rectangle( _mouseAction_MouseDownPosition.X, _mouseAction_MouseDownPosition.Y, zoomBoxSize, (int)( Math.Round( zoomBoxSize / ratio ) ) );

                // the zoom rect grows / braces according to mouseDownPoint, so calc offset now to ensure that down point
                // keeps in the just expanded bottom/right corner
                deltaX -= zoomRect.Width;
                deltaY -= zoomRect.Height;

                // get the PolyPoints of the zoom rectangle AS IF it would be at location (0,0) - we
                // simply need these polypoints to run the stretcher
                PointF[] polyStretch = new PointF[4];
                polyStretch[0] = new PointF( 0, 0 );
                polyStretch[1] = new PointF( 0, zoomRect.Height );
                polyStretch[2] = new PointF( zoomRect.Width, zoomRect.Height );
                polyStretch[3] = new PointF( zoomRect.Width, 0 );

                // convert the delta to an equivalent vector - see tools.stretchpolygon
                // which is the underlying stretch method we use here
                VectorF delta = new VectorF( deltaX, deltaY * ( -1f ) );

                // use tools.stretch to mirror according to the corner
                // (stretchtype represents the corner that has been magnetised when starting the stretch operation)
                SymeLor.GeoMarketing.Shared.StretchType st = SymeLor.GeoMarketing.Shared.StretchType.BottomRight;

                // note: create handler and last param must be the same (indices of point array - see stretch polygon)
                RectF boxer = Tools.CalcBoxL( polyStretch );
                Tools.StretchPolygon( st, delta, polyStretch, boxer, true, (float)zoomBoxSize );

                // translate the poly from (0,0)-corner to bottom/right section rect. corner
                // which is always the start corner for drawing the zoom rect. anyway,
                // but with use of tools.stretchPolygon, we can even stretch zoomrects to the other corners if necessary
                for ( int i = 0; i < 4; i++ )
                {
                    polyStretch[i].X += zoomRect.Left;
                    polyStretch[i].Y = zoomRect.Bottom - polyStretch[i].Y;
                }

                // calc section rect. boundaries
                RectF newBounds = Tools.CalcBoxP( polyStretch );

                // update the current section rectangle
                _mouseAction_CurrentZoomRect = new Rectangle( (int)newBounds.Left, (int)newBounds.Top, (int)newBounds.AbsWidth, (int)newBounds.AbsHeight );
                Pen zoomPen = new Pen( Color.FromArgb( 100, Color.Black ) );
                Brush zoomBrush = new SolidBrush( Color.FromArgb( 100, Color.Gray ) );

                // draw rect outline
                _mouseAction_Graphics.DrawRectangle( zoomPen, _mouseAction_CurrentZoomRect );
                _mouseAction_Graphics.FillRectangle( zoomBrush, _mouseAction_CurrentZoomRect );

                zoomPen.Dispose();
                zoomBrush.Dispose();
            }


            return;
        }

        private void mouseActionCancel()
        {
            if ( _mouseAction != MouseAction.None )
            {
                // restore layoutControl image
                drawLayoutControlImage();

                // but draw current section rect. again
                drawSection( _mouseAction_Graphics, _mouseAction_StartSectionRect, false );

                _mouseAction_Graphics.Dispose();

                // kill timer
                _mouseAction_Timer.Stop();
                _mouseAction_Timer.Dispose();

                _mouseAction = MouseAction.None;
                _mouseAction_PositionChanged = false;
            }
        }

        private void mouseActionEnd()
        {
            if ( _mouseAction != MouseAction.None )
            {
                // The graphics object and timer are released before the result is applied. Each
                // action creates new ones in mouseActionBegin.
                _mouseAction_Graphics.Dispose();

                // kill timer
                _mouseAction_Timer.Stop();
                _mouseAction_Timer.Dispose();

                if ( _mouseAction == MouseAction.DragSectionRectangle )
                {
                    // An unchanged rectangle is not applied, so a click inside the section without
                    // moving leaves the active map as it is.
                    if ( !_mouseAction_StartSectionRect.Equals( _mouseAction_CurrentSectionRect ) )
                    {
                        // apply rectangle values to activeMap
                        setSectionRectangleToActiveMap( _mouseAction_CurrentSectionRect );
                    }
                }
                else if ( _mouseAction == MouseAction.EnterZoomRect )
                {
                    // A press and release without movement counts as a click. The section keeps
                    // its size and is recentred on the clicked point instead of zooming to the
                    // tiny start box.
                    if ( _mouseAction_PositionChanged )
                    {
                        // apply zoom rect values to activeMap
                        setSectionRectangleToActiveMap( _mouseAction_CurrentZoomRect );
                    }
                    else
                    {
                        // move the section rectangle to the clicked position (which is a usual habit)
                        Rectangle sectionRect = shiftRectangleTo( _mouseAction_StartSectionRect, _mouseAction_MouseDownPosition );
                        setSectionRectangleToActiveMap( sectionRect );
                    }
                }

                // _mouseAction is reset last, so a new press is accepted only after the result has
                // been applied.
                _mouseAction = MouseAction.None;
            }
        }

        #endregion

        #region Mouse action methods (helper)

        /// <summary>
        /// Shifts the sectionRectangle to make the given newCenterPoint be the new center point
        /// of the sectionRectangle.
        /// </summary>        
        private Rectangle shiftRectangleTo( Rectangle rc, Point newCenterPoint )
        {
            // The new center is applied by shifting the rectangle, so its size is unchanged.
            // Example: rect (10,20,40,30) has center (30,35). Moving it to (50,50) gives
            // (30,35,40,30).
            int centerX = ( rc.Left + rc.Right ) / 2;
            int centerY = ( rc.Top + rc.Bottom ) / 2;
            int deltaX = newCenterPoint.X - centerX;
            int deltaY = newCenterPoint.Y - centerY;

            return new Rectangle( new Point( rc.Left + deltaX, rc.Top + deltaY ), rc.Size );
        }


        /// <summary>
        /// Gets the stretch type for a specific mouse point regarding the sectionRect.
        /// </summary>        
        private StretchType getStretchType( Rectangle sectionRect, Point p )
        {
            // The corners are tested in the order NW, NE, SE, SW, and the first match wins. In a
            // rectangle 6 pixels wide or less the zones overlap. Example: with width 4, a point on
            // the left edge near the top is within 3 pixels of both top corners and returns NW.
            int sensitiveDistance = 3; // pixels around the corner to be active

            // is there a nw corner ?
            if ( p.X >= sectionRect.Left - sensitiveDistance && p.X <= sectionRect.Left + sensitiveDistance
                    && p.Y >= sectionRect.Top - sensitiveDistance && p.Y <= sectionRect.Top + sensitiveDistance )
            {
                return StretchType.NW;
            }

            // ne corner ?
            if ( p.X >= sectionRect.Right - sensitiveDistance && p.X <= sectionRect.Right + sensitiveDistance
                   && p.Y >= sectionRect.Top - sensitiveDistance && p.Y <= sectionRect.Top + sensitiveDistance )
            {
                return StretchType.NE;
            }

            // se corner ?
            if ( p.X >= sectionRect.Right - sensitiveDistance && p.X <= sectionRect.Right + sensitiveDistance
                    && p.Y >= sectionRect.Bottom - sensitiveDistance && p.Y <= sectionRect.Bottom + sensitiveDistance )
            {
                return StretchType.SE;
            }

            // sw corner ?
            if ( p.X >= sectionRect.Left - sensitiveDistance && p.X <= sectionRect.Left + sensitiveDistance
                && p.Y >= sectionRect.Bottom - sensitiveDistance && p.Y <= sectionRect.Bottom + sensitiveDistance )
            {
                return StretchType.SW;
            }

            // no stretch is possible/desired
            return StretchType.None;
        }

        private void setStretchCursor( StretchType st )
        {
            switch ( st )
            {
                // nwse for diagonal corner drags
                case StretchType.NW: _layoutControl.Cursor = _CursorStretchNWSE; break;
                case StretchType.NE: _layoutControl.Cursor = _CursorStretchNESW; break;
                case StretchType.SE: _layoutControl.Cursor = _CursorStretchNWSE; break;
                case StretchType.SW: _layoutControl.Cursor = _CursorStretchNESW; break;
            }
        }

        #endregion

        #region Methods for DesignHelper (show/hide panel)

        private void setPanelVisible( Panel panel )
        {
            // Any panel other than these two is ignored.
            if ( panel.Equals( pnlNoMap ) )
            {
                // _layoutControl image has been restored after the time by which it has been
                // hidden behind the pnlMap - see Next drawLayoutImage and drawActiveMapSection

                pnlMap.Visible = false;
                pnlNoMap.Visible = true;
                return;
            }
            else if ( panel.Equals( pnlMap ) )
            {
                pnlNoMap.Visible = false;
                pnlMap.Visible = true;
            }
        }

        private void centerLabelOfNoMapPanel()
        {
            // Example: a panel 200 wide and a label 80 wide give X = 100 - 40 = 60.
            int newX = pnlNoMap.ClientSize.Width / 2 - lblNoMap.ClientSize.Width / 2;
            int newY = pnlNoMap.ClientSize.Height / 2 - lblNoMap.ClientSize.Height / 2;
            lblNoMap.Location = new Point( newX, newY );

        }

        #endregion

        #region Dispose of control

        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }

            base.Dispose( disposing );
        }

        private enum MouseAction
        {
                    None = 0,
                    DragSectionRectangle = 1,
                    EnterZoomRect = 2
        }

        private enum StretchType
        {
                    None = 0,
                    NW = 1,
                    NE = 2,
                    SE = 3,
                    SW = 4
        }

        #endregion

        #region Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( MapOverview ) );
            this.pnlMap = new System.Windows.Forms.Panel();
            this.pnlNoMap = new System.Windows.Forms.Panel();
            this.lblNoMap = new System.Windows.Forms.Label();
            this.pnlNoMap.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMap
            // 
            this.pnlMap.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources( this.pnlMap, "pnlMap" );
            this.pnlMap.Name = "pnlMap";
            // 
            // pnlNoMap
            // 
            this.pnlNoMap.BackColor = System.Drawing.SystemColors.Window;
            this.pnlNoMap.Controls.Add( this.lblNoMap );
            resources.ApplyResources( this.pnlNoMap, "pnlNoMap" );
            this.pnlNoMap.Name = "pnlNoMap";
            // 
            // lblNoMap
            // 
            resources.ApplyResources( this.lblNoMap, "lblNoMap" );
            this.lblNoMap.ForeColor = System.Drawing.SystemColors.GrayText;
            this.lblNoMap.Name = "lblNoMap";
            // 
            // MapOverview
            // 
            resources.ApplyResources( this, "$this" );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add( this.pnlNoMap );
            this.Controls.Add( this.pnlMap );
            this.Name = "MapOverview";
            this.pnlNoMap.ResumeLayout( false );
            this.pnlNoMap.PerformLayout();
            this.ResumeLayout( false );

        }

        #endregion
    }
}
