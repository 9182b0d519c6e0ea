using System;
using System.Security;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.ComponentModel;
using System.Runtime.ConstrainedExecution;
using Microsoft.Win32;
using Infragistics.Win;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinChart;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinTree;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Gui
{
	//
	// IGuiManager interface is used to permit other applications to use the
	// GuiManager to perform basic presentation tasks.
	// GuiManager also holds variables, object and common methods
	//
	internal partial class GuiManager : SymeLor.GeoMarketing.Api.IGuiManager, SymeLor.GeoMarketing.RegioControls.IGuiContext
	{
		#region Private static member variables

		private static GuiManager _Instance = null;

		// splash screen
		private static System.Windows.Forms.Form _SplashScreen = null;

		// StringTable
		private static StringTable _StringTable = new StringTable("SymeLor.GeoMarketing.Gui.GuiStrings", System.Reflection.Assembly.GetExecutingAssembly());

		// GuiPluginManager
		private static SymeLor.GeoMarketing.Api.IGuiPluginManager _GuiPluginManager = null;

		#endregion

        private static System.Windows.Forms.Cursor _PipetteCursor = null;

		// additional members for saving/restoring label zoom dialog size and position

		// label zoom range dialogs last saved position
		private static System.Drawing.Point _LabelZoomRangeDialogLocation = new System.Drawing.Point(0,0);

		#region Private methods



		// create a new zero-length layer of type point from a normal area layer
		// with the same name (plus _Centroids) in same folder as input layer
		private void CreateCentroidLayer(string resourceKey)
		{
			Layer srcLayer = GuiComponentAccessor.Instance.RegioApplication.Project.Layers[resourceKey];

			if (srcLayer.Type == LayerType.Layout)
				return; // resource is a layout layer => cannot create centroid layer

			Layer dstLayer = RegioApplication.Project.NewLayer(RegioApplication.Project.GetUniqueResourceName(StringTable.Get("CentroidLayer", new Object[] { srcLayer.Name }), SymeLor.GeoMarketing.Api.ProjectResourceType.Layer), LayerType.Point, srcLayer.Folder);

			// Both layers are loaded before the transaction starts and are closed again in the
			// finally block, so every load is paired with a close.
			dstLayer.Project.LoadResource(dstLayer);
			srcLayer.Project.LoadResource(srcLayer);

			dstLayer.StartTransaction("TA_CreateCentroidLayer");
			// Progress runs from 0 to ObjectCount. With 250 objects, steps are raised at values
			// 100 and 200, and the reset in the finally block ends the display.
			Progress progress = new Progress("PRG_CreateCentroids", 0, srcLayer.ObjectCount, 0);
			bool rolledBack = false;

			try
			{
				RegioApplication.Raise_ProgressStart(progress);
                for (int i = 0; i < srcLayer.ObjectCount; i++)
                {
                    Point location = srcLayer.GetObjectCentroid(i);

                    dstLayer.AddGeoObject(new Point[] {location});
                    // Writes to row i of the new layer. This assumes AddGeoObject appends and that
                    // the new layer starts empty, so that row i matches source object i.
                    dstLayer.SetValue(i, dstLayer.IdColumn.Index, srcLayer.GetFormattedValue(i, srcLayer.IdColumn.Index));

                    progress.Value++;
                    // Raising a step only every 100 objects keeps progress events from firing once
                    // per object on large layers.
                    if (progress.Value % 100 == 0)
                        RegioApplication.Raise_ProgressStep(progress);
                }

        		// The projection is copied after all the objects are added, and it is skipped if
        		// the loop throws.
        		dstLayer.DefaultProjection = srcLayer.DefaultProjection;
				
			}
			catch
			{
				dstLayer.RollbackTransaction();
				rolledBack = true;
				throw;
			}

			finally
			{
				RegioApplication.Raise_ProgressReset(progress);

                // CommitTransaction and Save are called only when the transaction was not rolled
                // back.
                if (!rolledBack)
                {
                    dstLayer.CommitTransaction();
                    dstLayer.Save();
                }

				dstLayer.Project.CloseResource(dstLayer);
				srcLayer.Project.CloseResource(srcLayer);
			}
		}

        /// <summary>
        /// Reinitialize palette, after changing keyFallback for palette
        /// </summary>
        private void ReinitPalette()
        {
            // The individual format control is told about the palette change before the colour,
            // pen and symbol controls are rebuilt and redrawn.
            _mainForm.PresentationsControl.IndividualFormatControl.PaletteChanged();

            _mainForm.SolidColorControl.Init();
            _mainForm.SolidColorControl.Refresh();
            _mainForm.TextColorControl.Init();
            _mainForm.TextColorControl.Refresh();
            _mainForm.PenColorControl.Init();
            _mainForm.PenColorControl.Refresh();
            _mainForm.PenTypeControl.init();
            _mainForm.PenTypeControl.Refresh();
            _mainForm.SymbolControl.init();
            _mainForm.SymbolControl.Refresh();
        }

        #endregion


        #region Public methods

        internal ContextMenus ContextMenus
        {
            get { return _ContextMenus; }
        }

        internal void ShowExtentInStatusbar(float horizontalExtent, float verticalExtent)
        {
            _StatusBar.ShowTrackInfo(CreateGeoTrackRectString(horizontalExtent, verticalExtent));
        }

        internal void ShowGeoRadiusInStatusbar(float radius)
        {
            _StatusBar.ShowTrackInfo(CreateGeoTrackCircleString(radius));
        }

        internal void ResetGeoExtentOrRadiusInStatusbar()
        {
                _StatusBar.ShowTrackInfo("");
        }

		internal void UpdateZoomDisplay(Map map)
		{
			if (IsMapActive(map))
			{
				// toolbar shows bookmarks instead of numbers
 				_Toolbar.SelectMapBookmark(map.CentralPoint, map.Scale);

				ShowMapExtentInStatusBar(map);
				ShowMapScaleInStatusBar(map);

                // Format tools are only updated when the changed map holds the activated work
                // layer.
                if ((GuiComponentAccessor.Instance.ActivatedWorkLayer != null) &&  map == GuiComponentAccessor.Instance.ActivatedWorkLayer.Map)
                {
                    RgFont key = null;
                    RgPen penBarDiagram = null;
                    RgSymbol _SymbolKey = null;

                    int[] objects = GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer.SelectedKeys;

                    MapLayer layer = GuiComponentAccessor.Instance.ActivatedWorkLayer;
                    // With objects selected, the formatting of the first selected key is shown.
                    // With no selection, the layer's last used font, pen or symbol is shown.
                    // Layout layers with no selection leave every tool null.
                    if (objects != null && objects.Length > 0)
                    {    
                        if (layer.Layer.Type == LayerType.Layout)
                        {
                            LayoutElement leLayer = layer.Layer.SearchObjectLayerElement(objects[0]);
                            if (leLayer.HasFont)
                                key = leLayer.Font;
                        }
                        else
                        {
                            key = layer.GetLabelFont(objects[0]);
                            // Point layers with a Symbol presentation show a symbol. Line layers,
                            // and other layers with a Symbol presentation, show a pen instead.
                            if ((layer.Layer.Type == LayerType.Point) && (layer.Presentations.ActivePresentation.Type == LayerPresentationType.Symbol))
                                _SymbolKey = layer.Presentations.Individual.GetSymbol(objects[0]);
                            else if (layer.Layer.Type == LayerType.Line)
                                penBarDiagram = layer.Presentations.Individual.GetPen(objects[0]);
                            else if (layer.Presentations.ActivePresentation.Type == LayerPresentationType.Symbol)
                                penBarDiagram = layer.Presentations.Individual.GetPen(objects[0]);
                        }
                    }
                    else
                    {
                        if (layer.Layer.Type != LayerType.Layout)
                        {
                            key = layer.LastUsedLabelFont;
                            if ((layer.Layer.Type == LayerType.Point) && (layer.Presentations.ActivePresentation.Type == LayerPresentationType.Symbol))
                                _SymbolKey = layer.Presentations.Individual.LastUsedSymbol;
                            else if (layer.Layer.Type == LayerType.Line)
                                penBarDiagram = layer.Presentations.Individual.LastUsedPen;
                            else if (layer.Presentations.ActivePresentation.Type == LayerPresentationType.Symbol)
                                penBarDiagram = layer.Presentations.Individual.LastUsedPen;
                        }
                    }

                    // The first and last arguments are always null here, so those tools get
                    // nothing from this call.
                    UpdateFormatTools(null, penBarDiagram, key, _SymbolKey, null);
                }
			}
		}

		internal void UpdateLayoutNavigation (Layout layout, object[] pageKeys)
		{
			// update page navigation on status bar
			LayoutControl lc = GetActiveLayoutControl();
			if (lc != null)
			{
				// Only the layout shown in the active layout control updates the toolbar, and only
				// when it has an active page.
				if (
					lc.ApiLayout == layout &&
					lc.ActivePage != null
					)
				{
					int activePageIndex = lc.ActivePageIndex;
					// If the active page index is out of range, the last page is shown. With
					// PageCount 0 that passes -1.
					if ((activePageIndex >= 0) &&
						(activePageIndex < lc.PageCount))
					{
						_Toolbar.SetActivePageNumber(activePageIndex, lc.PageCount);
					}
					else
					{
						_Toolbar.SetActivePageNumber(lc.PageCount - 1, lc.PageCount);
					}
				}
			}
		}

        internal void MapElementsInserted(Map map, Collection<MapElement> mapElements)
        {
            // activate only one map element possibly with its descendants (here: groupId & childIndex are ignored)
            // if several elements are inserted. do not process elements if no map is open

			if (!_mainForm.MapControl.Enabled || ((_mainForm.MapControl.Map == null) || !_mainForm.MapControl.Map.Equals(map)))
				return;

            // The element with the highest DrawPosition wins. Only strictly higher values replace
            // the current pick, so on a tie the first one in the collection stays. The -1 start
            // means any element with a draw position of 0 or more can be picked.
            int lastDP = -1;
            MapLayer csLayer = null;
			MapElement lastMapElement = null;

            foreach (MapElement mapElement in mapElements)
            {
                int drawPos = mapElement.DrawPosition;
                if (drawPos > lastDP)
                {
                    lastDP = drawPos;
                    // csLayer is set only when the winning element is a MapLayer. It keeps an
                    // earlier MapLayer if a later element with a higher position is not a layer.
                    if (mapElement is MapLayer)
                        csLayer = (MapLayer)mapElement;
					lastMapElement = mapElement;
                }
            }
				
            // A MapLayer among the highest elements is preferred; otherwise the topmost element of
            // any kind is selected.
            if (csLayer != null)
            {
                // set combobox to map element with max. draw position
                bool lastEnableEventHandlers = _mainForm.PresentationsControl.EnableEventHandlers(false);
                _mainForm.MapControl.ClearSelection();

                Collection<MapElement> mapElementSelection = new Collection<MapElement>();
                mapElementSelection.Add(csLayer);

                _mainForm.PresentationsControl.EnableEventHandlers(lastEnableEventHandlers);

                // make csLayer active work layer in all maps
                map.WorkLayer = csLayer;

                _mainForm.MapControl.SelectedMapElements = mapElementSelection;
            }
			else if (lastMapElement != null)
			{
                // set combobox to other map element with max. draw position
                bool lastEnableEventHandlers = _mainForm.PresentationsControl.EnableEventHandlers(false);
                _mainForm.MapControl.ClearSelection();

                Collection<MapElement> mapElementSelection = new Collection<MapElement>();
                mapElementSelection.Add(lastMapElement);

                _mainForm.PresentationsControl.EnableEventHandlers(lastEnableEventHandlers);

                // make csLayer active work layer in all maps
                map.WorkLayer = csLayer;

                _mainForm.MapControl.SelectedMapElements = mapElementSelection;
			}	
        }
			
		private bool CheckMovable(MapLayer ml)
		{
			// Returns true only for layer and presentation pairs listed below. Unknown, Layout and
			// any unlisted presentation give false.
			switch (ml.Layer.Type)
			{
				case LayerType.Unknown: 
					return false;
				
				case LayerType.Point:
				
				// Point layers are movable in every listed presentation.
				switch (ml.Presentations.ActivePresentation.Type)
				{
					case LayerPresentationType.Labels:
					case LayerPresentationType.Symbol:
					case LayerPresentationType.Image:
					case LayerPresentationType.Statistics:
					case LayerPresentationType.Histogram:
						return true;
				}
					
					return false;

				case LayerType.Area:
				case LayerType.Line:

					// Area and line layers are movable only with Individual, Charts or DotDensity
					// presentations.
					switch (ml.Presentations.ActivePresentation.Type)
					{
						case LayerPresentationType.Pen:

						case LayerPresentationType.PieChart:

						case LayerPresentationType.Density:
							return true;
					}

					return false;


				case LayerType.Layout:
					return false;
			}

			return false;
		}

        /// <summary>
        /// Does the function an open document context menu item calls.
        /// </summary>
        /// <param name="mi">Context menu item whose action is called.</param>
        internal void OpenDocTabContextMenuClicked(ResourceFormTabContextMenuItem mi)
        {
            try
            {
                switch (mi)
                {
                    case ResourceFormTabContextMenuItem.Save:
                        mcFileSave();
                        break;

                    case ResourceFormTabContextMenuItem.Close:
                        mcFileCloseDocument();
                        break;
                }
                // If open document is a dynamic report, the specific tab context menu items
                // will be delegated to.
                if (_mainForm.ActiveMdiChild is frmPluginMdiChild)
                    ((frmPluginMdiChild)_mainForm.ActiveMdiChild).TabContextMenuItemClicked(mi);
            }
            catch (Exception ex)
            {
                // log exception and display error message
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Shows a message and returns false as soon as any page of the active layout already holds
        /// a TOCElement. It assumes GetActiveLayout returns a layout.
        /// </summary>
        private bool canInsertToc()
        {
            Layout currentLayout = GetActiveLayout();
            Section[] laySection = currentLayout.GetSections();
            foreach (Section s in laySection)
            {
                Page[] pages = s.GetPages();
                foreach (Page p in pages)
                {
                    for (int i = 0; i < p.ElementCount; i++)
                    {
                        LayoutElement lay = p.Element(i);
                        if (lay is TOCElement)
                        {
                            GuiMessages.ShowMessage(GuiStrings.OnlyOneTocAllowed);
                            return false;
                        }
                    }

                }
            }
            return true;
        }

        // called from layout form deactivation, if this layout form gets closed
        internal void KeepActivePageOfClosingLayout(frmLayout layoutForm)
        {
            // When keeping pages is switched off, nothing is recorded for closing layouts.
            if (!_keepActivePageOfClosingLayouts)
            {
                return;
            }

            // One entry per layout key; closing the same layout again overwrites the stored page
            // key.
            if (!_closedLayoutPageKeys.ContainsKey(layoutForm.LayoutControl.ApiLayout.Key))
            {
                _closedLayoutPageKeys.Add(layoutForm.LayoutControl.ApiLayout.Key, layoutForm.LayoutControl.ActivePage.Key);
            }
            else
            {
                _closedLayoutPageKeys[layoutForm.LayoutControl.ApiLayout.Key] = layoutForm.LayoutControl.ActivePage.Key;
            }
        }

        // called from layout form activated, to restore a closed layout's previous page
        internal Dictionary<string, int> ClosedLayoutPageKeys
        {
            get { return _closedLayoutPageKeys; }
        }

        #endregion


        #region GuiManager-specific methods

        // raise GUI-specific MainWindowClosing event,
        // raise API-specific MainWindowClosing event, if not canceled
        internal void Raise_MainWindowClosing(CancelEventArgs e)
        {
            GuiComponentAccessor.Instance.Raise_MainWindowClosing(e);

            // The automation interface only hears of the event when no GUI handler cancelled it;
            // the same shared args object is passed on.
            if (!e.Cancel)
            // do not raise API event again, if it was canceled
            {
                if (_Application.Gui != null)
                {
                    _Application.Gui.OnMainWindowClosing(e);
                }
            }
        }

        // raise GUI-specific BeforeRemoveCustomMenus event,
        // raise API-specific BeforeRemoveCustomMenus event
        internal void Raise_BeforeRemoveCustomMenus()
        {
            GuiComponentAccessor.Instance.Raise_BeforeRemoveCustomMenus();

            if (_Application.Gui != null)
            {
                _Application.Gui.OnBeforeRemoveCustomMenus();
            }
        }

        // raise GUI-specific BeforeCustomToolDropDown event,
        // raise API-specific BeforeCustomToolDropDown event
        internal void Raise_BeforeCustomToolDropDown(string ToolKey)
        {
            GuiComponentAccessor.Instance.Raise_BeforeCustomToolDropDown(ToolKey);

            if (_Application.Gui != null)
            {
                _Application.Gui.OnBeforeCustomToolDropDown(ToolKey);
            }
        }

        // raise GUI-specific AfterCustomToolCloseUp event,
        // API-side workaround for closing popup window of combo boxes
        internal void Raise_AfterCustomToolCloseUp(string ToolKey)
        {
            GuiComponentAccessor.Instance.Raise_AfterCustomToolCloseUp(ToolKey);
        }

        // raise GUI-specific CustomToolClick event,
        // raise API-specific CustomToolClick event
        private void Raise_OnCustomToolClick(string ToolKey)
        {
            GuiComponentAccessor.Instance.Raise_CustomToolClick(ToolKey);

            if (_Application.Gui != null)
            {
                _Application.Gui.OnCustomToolClick(ToolKey);
            }
        }

        // raise GUI-specific CustomToolValueChanged event,
        private void Raise_OnCustomToolValueChanged(string ToolKey)
        {
            GuiComponentAccessor.Instance.Raise_CustomToolValueChanged(ToolKey);
        }

        // raise GUI-specific RegioToolClick event,
        // raise API-specific RegioToolClick event, if not canceled
        private void Raise_RegioToolClick(string ToolKey, CancelEventArgs e)
        {
            GuiComponentAccessor.Instance.Raise_RegioToolClick(ToolKey, e);

            if (!e.Cancel)
            // do not raise API event again, if it was canceled
            {
                if (_Application.Gui != null)
                {
                    _Application.Gui.OnRegioToolClick(ToolKey, e);
                }
            }
        }


        // raise GUI-specific BeforeDisplayCustomizeDialog event,
        // raise API-specific BeforeDisplayCustomizeDialog event, if not canceled
        private void Raise_BeforeDisplayCustomizeDialog(CancelEventArgs e)
        {
            GuiComponentAccessor.Instance.Raise_BeforeDisplayCustomizeDialog(e);

            if (!e.Cancel)
            // do not raise API event again, if it was canceled
            {
                if (_Application.Gui != null)
                {
                    _Application.Gui.OnBeforeDisplayCustomizeDialog(e);
                }
            }
        }
        // raise GUI-specific ActiveMapChanged event
        // raise API-specific ActiveMapChanged event
        private void Raise_ActiveMapChanged(Layout layout)
        {
            // While this flag is set, neither the GUI event nor the API event is raised for a
            // change of active map.
            if (_activeMapChangedEventLocked)
                return;

            GuiComponentAccessor.Instance.Raise_ActiveMapChanged(layout);

            if (_Application.Gui != null)
            {
                _Application.Gui.OnActiveMapChanged(layout);
            }
        }

        // raise GUI-specific MapMaximizedChanged event
        private void Raise_MapMaximizedChanged(Layout layout)
        {
            GuiComponentAccessor.Instance.Raise_MapMaximizedChanged(layout);
        }

        // raise GUI-specific ResourceActivated event
        // raise API-specific ResourceActivated event
        private void Raise_ResourceActivated(ProjectResource resource)
        {
            GuiComponentAccessor.Instance.Raise_ResourceActivated(resource);

            if (_Application.Gui != null)
            {
                _Application.Gui.OnResourceActivated(resource);
            }
        }

        // raise GUI-specific ActivePageChanged event
        private void Raise_ActivePageChanged(LayoutControl lc)
        {
            GuiComponentAccessor.Instance.Raise_ActivePageChanged(lc);
        }

        // raise GUI-specific ResourceVisibleChanged event
        // raise API-specific ResourceVisibleChanged event
        private void Raise_ResourceVisibleChanged(ProjectResource resource, bool IsVisible)
        {
            GuiComponentAccessor.Instance.Raise_ResourceVisibleChanged(resource, IsVisible);

            if (_Application.Gui != null)
            {
                _Application.Gui.OnResourceVisibleChanged(resource, IsVisible);
            }
        }

        internal void Raise_BeforeSetResourceVisible(ProjectResource resource, CancelEventArgs e)
        {
            GuiComponentAccessor.Instance.Raise_BeforeSetResourceVisible(resource, e);

            // A cancel from the GUI handlers stops the event here, before the automation interface
            // sees it.
            if (e.Cancel) return; // event already cancelled by Gui

            if (_Application.Gui != null)
            {
                _Application.Gui.OnBeforeSetResourceVisible(resource, e);
            }
        }

        private void Raise_LayoutZoomChanged(Layout layout)
        {
            GuiComponentAccessor.Instance.Raise_LayoutZoomChanged(layout);

            if (_Application.Gui != null)
            {
                _Application.Gui.OnLayoutZoomChanged(layout);
            }
        }

        private void Raise_LayoutMouseDown(Layout layout, MouseEventArgs e, ref bool Cancel)
        {
            // Cancel is passed by reference, so GUI handlers can stop the API event and the API
            // handler can set it for the caller.
            GuiComponentAccessor.Instance.Raise_LayoutMouseDown(layout, e, ref Cancel);

            if (!Cancel)
            // do not raise API event again, if it was canceled
            {
                if (_Application.Gui != null)
                {
                    _Application.Gui.OnLayoutMouseDown(layout, e, ref Cancel);
                }
            }
        }

        private void Raise_LayoutMouseUp(Layout layout, MouseEventArgs e, ref bool Cancel)
        {
            GuiComponentAccessor.Instance.Raise_LayoutMouseUp(layout, e, ref Cancel);

            if (!Cancel)
            // do not raise API event again, if it was canceled
            {
                if (_Application.Gui != null)
                {
                    _Application.Gui.OnLayoutMouseUp(layout, e, ref Cancel);
                }
            }
        }

        private void Raise_LayoutMouseMove(Layout layout, MouseEventArgs e, ref bool Cancel)
        {
            GuiComponentAccessor.Instance.Raise_LayoutMouseMove(layout, e, ref Cancel);

            if (!Cancel)
            // do not raise API event again, if it was canceled
            {
                if (_Application.Gui != null)
                {
                    _Application.Gui.OnLayoutMouseMove(layout, e, ref Cancel);
                }
            }
        }
        private void Raise_LayoutMouseWheel(Layout layout, System.Windows.Forms.MouseEventArgs e, ref bool Cancel)
        {
            GuiComponentAccessor.Instance.Raise_LayoutMouseWheel(layout, e, ref Cancel);

            if (!Cancel)
            // do not raise API event again, if it was canceled
            {
                if (_Application.Gui != null)
                {
                    _Application.Gui.OnLayoutMouseWheel(layout, e, ref Cancel);
                }
            }
        }
        private void Raise_LayoutMouseDoubleClick(Layout layout, MouseEventArgs e, ref bool Cancel)
        {
            GuiComponentAccessor.Instance.Raise_LayoutMouseDoubleClick(layout, e, ref Cancel);

            if (!Cancel)
            // do not raise API event again, if it was canceled
            {
                if (_Application.Gui != null)
                {
                    _Application.Gui.OnLayoutMouseDoubleClick(layout, e, ref Cancel);
                }
            }
        }

        private void Raise_ToolbarStartDrag()
        {
            GuiComponentAccessor.Instance.Raise_ToolbarStartDrag();

            if (_Application.Gui != null)
            {
                _Application.Gui.OnToolbarStartDrag();
            }
        }

        private void Raise_ToolbarEndDrag()
        {
            GuiComponentAccessor.Instance.Raise_ToolbarEndDrag();

            if (_Application.Gui != null)
            {
                _Application.Gui.OnToolbarEndDrag();
            }
        }

        private void Raise_BeginEditCell(Layer Layer, int ObjectIndex, int ColumnIndex, CancelEventArgs e)
        {
            GuiComponentAccessor.Instance.Raise_BeginEditCell(Layer, ObjectIndex, ColumnIndex, e);

            if (!e.Cancel)
            // do not raise API event again, if it was canceled
            {
                if (_Application.Gui != null)
                {
                    _Application.Gui.OnBeginEditCell(Layer, ObjectIndex, ColumnIndex, e);
                }
            }
        }

        private void Raise_BeforePasteValue(Layer Layer, int ObjectIndex, int ColumnIndex, CancelEventArgs e)
        {
            GuiComponentAccessor.Instance.Raise_BeforePasteValue(Layer, ObjectIndex, ColumnIndex, e);

            if (!e.Cancel)
            // do not raise API event again, if it was canceled
            {
                if (_Application.Gui != null)
                {
                    _Application.Gui.OnBeforePasteValue(Layer, ObjectIndex, ColumnIndex, e);
                }
            }
        }

		internal void Raise_QueryEndSessionMessageReceived()
		{
			GuiComponentAccessor.Instance.Raise_QueryEndSessionMessageReceived();

			if (_Application.Gui != null)
			{
                _Application.Gui.OnQueryEndSessionMessageReceived();
			}
		}
    
        #endregion

    }
}
