using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

using Infragistics.Shared;
using Infragistics.Win;
using Infragistics.Win.Misc;
using Infragistics.Win.UltraWinExplorerBar;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinTree;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Gui.Controls;

namespace SymeLor.GeoMarketing.Gui
{
	internal partial class GuiManager : IGuiManager, IGuiContext
	{
		#region -------------------- Methods --------------------




		#region -------------------- Interface IGuiContext --------------------

		/// <summary>
		/// Get the currently selected layer table.
		/// </summary>
		/// <returns>Currently selected Layer; <code>Null</code> or Nothing if a Layout editor is active (design mode) or another non Layer (like resource editors) is displayed or <code>ignoreDesignMode</code>=true and no Layer is displayed at all.</returns>
		internal Layer GetActiveLayerTable(bool ignoreDesignMode)
		{
			if (ignoreDesignMode)
			{
				// Compare the exact type, not "is", so subclasses of frmLayer do not count as a
				// table window.
				if (_mainForm == null || _mainForm.ActiveMdiChild == null || _mainForm.ActiveMdiChild.GetType() != typeof(frmLayer))
					return null;

				return ((frmLayer)_mainForm.ActiveMdiChild).LayerClass;
			}

			return GetActiveLayerTable();
		}

		/// <summary>
		/// Activates the given Layer as displayed Layer.
		/// </summary>
		/// <param name="layer">Layer which shall be activated (displayed and selected).</param>
		internal void SetActiveLayerTable(Layer layer)
		{
			if (_mainForm != null && layer != null)
				_mainForm.SetFocusToResource(this, layer.Key);
		}

		/// <summary>
		/// Get the Map currently activated on the active Layout (without considering the activated Layout itself).
		/// </summary>
		/// <returns><i>ActiveMap</i> of the visible Layout. If no Layout is visible <code>Nothing</code> will be returned.</returns>
		internal Map GetActiveMap()
		{
			LayoutControl lc = GetActiveLayoutControl();
			if (lc != null)
				return lc.ActiveMap;

			return null;
		}

		/// <summary>
		/// Activates the given Map on its Layout.
		/// </summary>
		/// <param name="map"><i>Map</i> which shall be activated on its Layout.</param>
		internal void SetActiveMap(Map map)
		{
			if (_mainForm != null && map != null)
			{
				// Bring the map's layout to the front first; only then can its control be looked
				// up and switched to the map's page.
				SetActiveLayout(map.Layout);

				LayoutControl lc = GetLayoutControl(map.Layout);
				if (lc != null)
				{
					// Set the page before ActiveMap, so the map is activated on the page that
					// contains it.
					lc.SetPage(map.Page);

					lc.ActiveMap = map;
				}
			}
		}

		/// <summary>
		/// Changes the <i>BackgroundScaleFactor</i> of the <i>ActiveMap</i> (if existent).
		/// </summary>
		internal void SetBackgroundScaleFactor(float factor)
		{
			// Assign only when the value differs, so an unchanged factor causes no update on the
			// map.
			if (ActivatedMap != null && ActivatedMap.BackgroundScaleFactor != factor)
			{
				ActivatedMap.BackgroundScaleFactor = factor;
			}
		}

		/// <summary>
		/// Get the activated work maplayer on active map.
		/// </summary>
		/// <returns>Active work <i>MapLayer</i> or <code>Null</code> or Nothing if there is no or no activated work MapLayer.</returns>
		internal MapLayer GetActiveWorkLayer()
		{
			Map map = GetActiveMap();
			// A disposed map is treated like no map, and its WorkLayer is not read.
			if (map == null || map.IsDisposed)
				return null;

			return map.WorkLayer;
		}

		/// <summary>
		/// Activates the given Maplayer as work layer on its Map, so it will get <code>IsWorkLayer = true</code>.
		/// </summary>
		/// <param name="maplayer">Work Maplayer which shall be activated on its Map.</param>
		internal void SetActiveWorkLayer(MapLayer maplayer)
		{
			if (_mainForm != null && maplayer != null)
			{
				// Activating the map also brings its layout and page to the front before the
				// work-layer flag is set.
				SetActiveMap(maplayer.Map);

				maplayer.IsWorkLayer = true;
			}
		}

		/// <summary>
		/// Get the currently visible LayoutControl (generally <code>null</code> if a Layer document is activated – except an external LayoutControl was activated by setting <code>ActiveLayoutControlControl</code> explicitely).
		/// </summary>
		/// <returns>Current LayoutControl.</returns>
		internal LayoutControl GetActiveLayoutControl()
		{
			return GetActiveLayoutControl(false);
		}

		/// <summary>
		/// Get the currently visible LayoutControl.
		/// </summary>
		/// <param name="onlyMdiDocuments">Only search for LayoutControl in Mdi documents (generally would return an externally activated LayoutControl if documents are closed).</param>
		/// <returns>Current LayoutControl.</returns>
		internal LayoutControl GetActiveLayoutControl(bool onlyMdiDocuments)
		{
			// An externally activated LayoutControl takes precedence over the active MDI child
			// unless the caller asks for MDI documents only.
			if (!onlyMdiDocuments && _ExternalActiveLayoutControl != null)
				return _ExternalActiveLayoutControl;

			if (_mainForm == null || _mainForm.ActiveMdiChild == null || _mainForm.ActiveMdiChild.GetType() != typeof(frmLayout))
				return null;

			return ((frmLayout)_mainForm.ActiveMdiChild).LayoutControl;
		}

		/// <summary>
		/// Searches the LayoutControl of the layout document being edited regarding the given Layout.
		/// </summary>
		/// <param name="layout">Layout of the document to search for.</param>
		/// <returns>The layout document resource editor or <code>Null</code> or Nothing if editing another layout matching the given layout.</returns>
		internal LayoutControl GetLayoutControl(Layout layout)
		{
			if (_mainForm != null)
			{
				// An open document window for the layout wins over an external LayoutControl
				// showing the same layout. layout must not be null, because its Key is read here.
				frmLayout fl = _mainForm.SearchLayoutForm(layout.Key);
				if (fl != null)
					return fl.LayoutControl;

				if (_ExternalActiveLayoutControl != null && _ExternalActiveLayoutControl.ApiLayout != null && _ExternalActiveLayoutControl.ApiLayout.Equals(layout))
					return _ExternalActiveLayoutControl;
			}

			return null;
		}

		/// <summary>
		/// Get the currently visible LayerTableControl.
		/// </summary>
		/// <returns>Current LayerTableControl.</returns>
		internal LayerTableControl GetActiveLayerTableControl()
		{
			if (_mainForm == null || _mainForm.ActiveMdiChild == null || _mainForm.ActiveMdiChild.GetType() != typeof(frmLayer))
				return null;

			// A table in design view has no usable LayerTableControl here, so null is returned;
			// GetActiveTableDesigner covers that case.
			return ((frmLayer)_mainForm.ActiveMdiChild).DesignViewEnabled ? null : ((frmLayer)_mainForm.ActiveMdiChild).LayerTableControl;
		}

		internal SelectedLayerObjectsViewer GetActiveInfoBrowser()
		{
			Control activeCtrl = SymeLor.GeoMarketing.Shared.Tools.GetFocusedControl();

			// Only a focused spread hosted directly in a SelectedLayerObjectsViewer counts; focus
			// anywhere else in the viewer gives null.
			if ((activeCtrl is MyFpSpread) && (activeCtrl.Parent != null) && (activeCtrl.Parent is SelectedLayerObjectsViewer))
				return activeCtrl.Parent as SelectedLayerObjectsViewer;

			return null;
		}

		/// <summary>
		/// Searches the TableDesigner of the table document being edited regarding the given Layer.
		/// </summary>
		/// <returns>TableDesigner or <code>Null</code> or Nothing if a Layer overview (not in design view) or no Layer is displayed.</returns>
		internal TableDesign GetActiveTableDesigner()
		{
			if (_mainForm == null || _mainForm.ActiveMdiChild == null || _mainForm.ActiveMdiChild.GetType() != typeof(frmLayer))
				return null;

			// This is the mirror of GetActiveLayerTableControl: the designer is returned only
			// while design view is on.
			return !((frmLayer)_mainForm.ActiveMdiChild).DesignViewEnabled ? null : ((frmLayer)_mainForm.ActiveMdiChild).TableDesign;
		}

		/// <summary>
		/// Search the LayerTableControl of the table document being edited regarding the given Layer.
		/// </summary>
		/// <param name="layer">Layer of the document to search for.</param>
		/// <returns>The table document resource editor or <code>Null</code> or Nothing if editing another layer or no table is displayed.</returns>
		internal LayerTableControl GetLayerTableControl(Layer layer)
		{
			if (_mainForm != null)
			{
				// layer must not be null, because its Key is read before any other check.
				frmLayer lf = _mainForm.SearchLayerForm(layer.Key);
				if (lf != null)
					return lf.LayerTableControl;
			}

			return null;
		}

		internal ProjectResource GetActiveResource()
		{
			// _mainForm must already exist here, unlike the getters above, which check it for
			// null.
			if (_mainForm.ActiveMdiChild == null)
				return null;

			if (_mainForm.ActiveMdiChild is frmLayout)
				return ((frmLayout)_mainForm.ActiveMdiChild).LayoutClass;

			if (_mainForm.ActiveMdiChild is frmLayer)
				return ((frmLayer)_mainForm.ActiveMdiChild).LayerClass;

			return null;
		}

		internal bool IsMapActive(Map map)
		{
			if (map == null)
				return false;

			LayoutControl lc = GetActiveLayoutControl();
			if (lc == null || lc.ActiveMap == null)
				return false;

			// Layout keys are compared first, because map keys alone are only checked within the
			// layout shown in the active control.
			if (lc.ApiLayout.Key != map.Layout.Key)
				return false;

			return lc.ActiveMap.Key == map.Key;
		}

		internal void OnToolbarStartDrag()
		{
			// Clear any size left over from an earlier drag so that OnToolbarEndDrag only applies
			// sizes recorded during this drag.
			_ToolbarDragging_FormToUpdate = null;
			_ToolbarDragging = true;
			Raise_ToolbarStartDrag();
		}

		internal void OnToolbarEndDrag()
		{
			_ToolbarDragging = false;

			// Nothing is applied if no maximized document was resized during the drag.
			if (_ToolbarDragging_FormToUpdate != null)
			{
				_ToolbarDragging_FormToUpdate.UpdateLayout(_ToolbarDragging_LastWidth, _ToolbarDragging_LastHeight);
				_ToolbarDragging_FormToUpdate = null;
			}

			Raise_ToolbarEndDrag();
		}

		internal void ShowNextChildForm()
		{
			if (_mainForm.ActiveMdiChild == null)
				return;

			int index = -1;
			int childCount = _mainForm.MdiChildren.Length;
			for (int i = 0; i < childCount; i++)
			{
				if (_mainForm.MdiChildren[i].Equals(_mainForm.ActiveMdiChild))
				{
					// Wrap from the last child to the first. With 3 children, active index 2 gives
					// 0, and active index 0 gives 1.
					index = (i == childCount - 1) ? 0 : i + 1;
					break;
				}
			}
			// index stays -1 only if the active child is not found in MdiChildren, and then the
			// focus is left unchanged.
			if (index != -1)
			{
				// The cast assumes every MDI child is a frmResource; any other form type here
				// would throw InvalidCastException.
				string key = ((frmResource)_mainForm.MdiChildren[index]).InternalKey;
				_mainForm.SetFocusToResource(key);
			}
		}
		internal void ShowPreviousChildForm()
		{
			if (_mainForm.ActiveMdiChild == null)
				return;

			int index = -1;
			int childCount = _mainForm.MdiChildren.Length;
			for (int i = 0; i < childCount; i++)
			{
				if (_mainForm.MdiChildren[i].Equals(_mainForm.ActiveMdiChild))
				{
					// Wrap from the first child to the last. With 3 children, active index 0 gives
					// 2, and active index 2 gives 1.
					index = (i == 0) ? childCount - 1 : i - 1;
					break;
				}
			}
			if (index != -1)
			{
				string key = ((frmResource)_mainForm.MdiChildren[index]).InternalKey;
				_mainForm.SetFocusToResource(key);
			}
		}
		internal frmResource MaximizedChild()
		{
			for (int i = 0; i < _mainForm.MdiChildren.Length; i++)
			{
				// Only frmResource children are returned; a maximized form of another type is
				// skipped and the search goes on.
				if (_mainForm.MdiChildren[i].WindowState == FormWindowState.Maximized)
					if (_mainForm.MdiChildren[i] is frmResource)
						return (frmResource)_mainForm.MdiChildren[i];
			}
			return null;
		}

		internal frmResource GetForm(ProjectResource resource)
		{
			for (int i = 0; i < _mainForm.MdiChildren.Length; i++)
			{
				if (_mainForm.MdiChildren[i] is frmLayout)
				{
					// Only layout and table windows are matched by resource key; other resource
					// windows are never returned.
					if (((frmLayout)_mainForm.MdiChildren[i]).LayoutClass.Key == resource.Key)
						return (frmResource)_mainForm.MdiChildren[i];
				}
				else if (_mainForm.MdiChildren[i] is frmLayer)
				{
					if (((frmLayer)_mainForm.MdiChildren[i]).LayerClass.Key == resource.Key)
						return (frmResource)_mainForm.MdiChildren[i];
				}
			}
			return null;
		}

		internal ProjectResource GetUndoResource()
		{
			ProjectResource undoResource = null;

			// When a table window is in front it is always the undo target, even in design view,
			// because ignoreDesignMode is true. Map and layout history are only weighed when no
			// table window is active.
			Layer layer = GetActiveLayerTable(true);
			if (layer != null)
				undoResource = layer;
			else
			{
				Layout layout = GetActiveLayout();
				if (layout != null)
				{
					MapLayer maplayer = GetActiveWorkLayer();
					if (maplayer != null)
					{
						// Compare undo timestamps so undo targets whichever of the work layer's
						// table or the layout changed last. -1 marks "nothing to undo": if neither
						// can undo, both are -1 and the layout wins the tie. For example, layer
						// 1200 against layout 1100 picks the layer.
						long laytime = maplayer.Layer.CanUndo() ? maplayer.Layer.GetUndoTimestamp() : -1;
						long layouttime = layout.CanUndo() ? layout.GetUndoTimestamp() : -1;
						if (laytime > layouttime)
							undoResource = maplayer.Layer;
						else
							undoResource = layout;
					}
					else
						undoResource = layout;
				}
			}

			return undoResource;
		}

		internal ProjectResource GetRedoResource()
		{
			ProjectResource redoResource = null;

			Layer layer = GetActiveLayerTable(true);
			if (layer != null)
				redoResource = layer;
			else
			{
				Layout layout = GetActiveLayout();
				if (layout != null)
				{
					MapLayer maplayer = GetActiveWorkLayer();
					if (maplayer != null)
					{
						// Same rule as for undo: the larger redo timestamp wins, -1 means nothing
						// to redo, and a tie goes to the layout.
						long laytime = maplayer.Layer.CanRedo() ? maplayer.Layer.GetRedoTimestamp() : -1;
						long layouttime = layout.CanRedo() ? layout.GetRedoTimestamp() : -1;
						if (laytime > layouttime)
							redoResource = maplayer.Layer;
						else
							redoResource = layout;
					}
					else
						redoResource = layout;
				}
			}

			return redoResource;
		}

		internal void DocumentResized(frmResource f, bool Maximized, int width, int height)
		{
			// With no maximized child, every document is laid out again. The resized form uses the
			// new size; all others use their current client size.
			frmResource formMaximized = MaximizedChild();

			//no child is maximized, recalculation must be done for each layout for his own and
			//for all other childs
			if (formMaximized == null)
			{
				for (int i = 0; i < _mainForm.MdiChildren.Length; i++)
				{
					if (_mainForm.MdiChildren[i] is frmResource)
					{
						frmResource c = (frmResource)_mainForm.MdiChildren[i];
						// A resize that reports Maximized while no child is maximized is handled
						// by this branch, not by the maximized branch below.
						if (c.Equals(f))
							c.UpdateLayout(width, height);
						else
							c.UpdateLayout(c.ClientSize.Width, c.ClientSize.Height);
					}
				}
				return;
			}


			//a child is maximized, if his document is being resized
			if (Maximized)
			{
				// While a toolbar is being dragged, only the latest size is kept, and
				// OnToolbarEndDrag applies it once. This avoids a relayout for every intermediate
				// size.
				if (_ToolbarDragging)
				{
					_ToolbarDragging_FormToUpdate = f;
					_ToolbarDragging_LastWidth = width;
					_ToolbarDragging_LastHeight = height;
					return;
				}

				//this does the workaround for:
				//#1532: No paint when mdi childs are not layed out.

				//a child is maximized and his document was resized, we are now able to set up 
				//the full document scenery by finally painting it.
				//Now its time to invalidate all other mdi childs
				if (!formMaximized.Equals(f))
				{
					// The flag is raised only while UpdateLayout runs for a form other than the
					// maximized one, so that layouts hidden behind the maximized child still
					// paint. It is reset right after the call, so it never leaks into later
					// layouts.
					_forceLayoutPaintWhenHiddenByMaximizedMdiChild = true;
				}

				f.UpdateLayout(width, height);

				_forceLayoutPaintWhenHiddenByMaximizedMdiChild = false;

				return;
			}
		}

		internal void MainFormResized(bool Maximized)
		{
			//fast clicking up/down with the mouse on maximize/restore will not cause
			//ChildWindowStateChanged to be fired. Seems this a workaround to keep layouts in sync
			if (Maximized)
			{
				// Refreshing the picture box of a maximized layout keeps it in sync when the
				// child's window-state change event has not fired.
				frmResource f = MaximizedChild();
				if (f != null && f is frmLayout)
				{
					((frmLayout)f).LayoutControl.RefreshPictureBox();
				}
			}

		}

		#endregion -------------------- Interface IGuiContext --------------------

		[Obsolete("Application icon is controlled by Skin assembly.")]
		internal static System.Drawing.Icon ApplicationIcon {
			get
			{
				if (_mainForm != null)
					return _mainForm.Icon;
				return null;
			}
			set
			{
				if (_mainForm != null)
					_mainForm.Icon = value;
			}
		}

		internal static bool CheckPrinter()
		{
			//No printer installed
			if (PrinterSettings.InstalledPrinters.Count == 0)
			{
				GuiMessages.ShowHint(StringTable.Get("Msg_NoPrinter"));
				return false;
			}

			//Default printer is illegal (for example PDFCreator has lost settings after uninstalling and reinstalling) 
			//--> try to reset to installer's DefaultPrinter (which is the currently default printer)
			PrintDocument pd = _Application.PrintDocument;
			// An invalid default printer gets one attempt at resetting to the default before
			// printing is refused.
			if (!_Application.PrintDocument.PrinterSettings.IsValid)
			{
				_Application.SetDefaultPrinter();

				if (!_Application.PrintDocument.PrinterSettings.IsValid)
				{
					GuiMessages.ShowHint(StringTable.Get("Msg_NoValidPrinter"));
					return false;
				}
			}
			return true;
		}

		private MapLayer[] getMapLayersToApplyAttributes()
		{
			Map map = GetActiveMap();
			// A null result means no map is active, which callers must tell apart from an empty
			// selection.
			if (map == null)
				return null;

			//use selected Maplayers
			MapLayer[] layers = _mainForm.MapControl.SelectedMapLayers;

			//if none is selected use active work layer
			if (layers == null || layers.Length == 0)
			{
				// If nothing is selected and the map has no work layer, the empty or null
				// selection is returned unchanged.
				if (map.WorkLayer != null)
					layers = new MapLayer[] { map.WorkLayer };
			}

			return layers;
		}


		// Asks Clipboard whether a layer template can be pasted.
		internal static bool IsLayerTemplateInClipboard()
		{
			// Any clipboard failure, for example when another process holds the clipboard, is
			// reported as "no template".
			try {
				if (Clipboard.GetDataObject().GetDataPresent(typeof(ProjectResourceClipboardObject)))
				{
					ProjectResourceClipboardObject prco = (ProjectResourceClipboardObject)Clipboard.GetDataObject().GetData(typeof(ProjectResourceClipboardObject));

					// GetData can return null even when the format is present, so null is checked
					// before ResourceType is read.
					if (prco == null)
						return false;

					return (prco.ResourceType == ProjectResourceType.LayerTemplate);
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		// Asks Clipboard whether a layout can be pasted.
		internal static bool IsLayoutInClipboard()
		{
			// This check has no try/catch, so clipboard exceptions reach the caller.
			if (Clipboard.GetDataObject().GetDataPresent(typeof(ProjectResourceClipboardObject)))
			{
				ProjectResourceClipboardObject prco = (ProjectResourceClipboardObject)Clipboard.GetDataObject().GetData(typeof(ProjectResourceClipboardObject));

				return (prco != null && prco.ResourceType == ProjectResourceType.Layout);
			}
			return false;
		}

		private void formatClicked(FormatType formatType, bool distributeBrushes)
		{
			MapLayer mapLayer = GetActiveWorkLayer();
			// Without a work layer there is no presentation to check, so the format panel is
			// simply opened at the requested format.
			if (mapLayer == null)
			{
				//no work layer => show presentations (format options)
				SetDockableComponentVisible(DockableComponent.Presentation, true);
				ActivateDockableComponent(DockableComponent.Presentation);

				_mainForm.PresentationsControl.ActivateFormat(formatType);
				return;
			}

			Presentation activePresentation = mapLayer.Presentations.ActivePresentation;
			// For a theme set, only formats that already drive its coloring are edited directly.
			// Other formats need a switch to the individual presentation, which is offered only
			// when the individual one is transparent and the format could be assigned to it.
			if (activePresentation.Type == LayerPresentationType.ThemeSet)
			{
				if (activePresentation.IsFormatTypeUsedForColoring(formatType))
				{
					//theme set is set and format is used for coloring => adapt format settings
					SetDockableComponentVisible(DockableComponent.Presentation, true);
					ActivateDockableComponent(DockableComponent.Presentation);

					if (distributeBrushes)
						_mainForm.PresentationsControl.ActivateBrushDistribution();
					else
						_mainForm.PresentationsControl.ActivateFormat(formatType);
				}
				else
				{
					// theme set is set but format is not used for coloring
					// if theme is transparent => ask user to switch to individual with new valid format (if possible)
					if (mapLayer.Presentations.Individual.Transparent && mapLayer.Presentations.Individual.IsFormatTypeAssignableIfNotTransparent(formatType))
					{
						askForIndividualActivation(mapLayer, formatType, distributeBrushes);
					}
				}
			}
			else
			{
				// presentation type is 'Individual' which is basically always transparent
				// if individual is transparent => nothing to do
				if (activePresentation.IsFormatTypeUsedForColoring(formatType))
				{
					// old format is used for coloring
					// is format also usable for individual coloring
					if (mapLayer.Presentations.Individual.IsFormatTypeAssignableIfNotTransparent(formatType))
					{
						// yes => ask user to stay at individual or give up his settings and switch to presentation format (if possible)
						frmResolveFormatChange frm = new frmResolveFormatChange();
						// The dialog starts from the user's last choice, which is stored only when
						// the dialog is confirmed with OK.
						frm.Init(activePresentation.Type, _frmResolveFormatChange_UsePresentation);
						if (frm.ShowDialog(_mainForm) == DialogResult.OK)
						{
							_frmResolveFormatChange_UsePresentation = frm.UsePresentation;
							if (frm.UsePresentation)
							{
								// switch to presentation
								SetDockableComponentVisible(DockableComponent.Presentation, true);
								ActivateDockableComponent(DockableComponent.Presentation);

								// this makes a activation system unnecessary
								// it's more comfortable without this
								_mainForm.PresentationsControl.ActivateDefaultTab();
							}
							else if (frm.SwitchToIndividual)
							{
								// Individual must be made non-transparent before Activate so that
								// the format can be assigned to it.
								mapLayer.Presentations.Individual.Transparent = false;
								mapLayer.Presentations.Individual.Activate();
								SetDockableComponentVisible(DockableComponent.Presentation, true);
								ActivateDockableComponent(DockableComponent.Presentation);

								if (distributeBrushes)
									_mainForm.PresentationsControl.IndividualFormatControl.ActivateBrushDistribution();
								else
									_mainForm.PresentationsControl.ActivateFormat(formatType);
							}
						}
						// The dialog is disposed whatever the result, because ShowDialog does not
						// dispose a modal form.
						frm.Dispose();
					}
					else
					{
						// no => only show the presentations form
						SetDockableComponentVisible(DockableComponent.Presentation, true);
						ActivateDockableComponent(DockableComponent.Presentation);
					}
				}
				else
				{
					// old format isn't used yet
					// is new format usable for individual coloring
					if (mapLayer.Presentations.Individual.IsFormatTypeAssignableIfNotTransparent(formatType))
					{
						// yes => is format possible as individual attribute
						if (activePresentation.IsFormatTypeAssignableAsIndividualAttribute(formatType))
						{
							// yes => activate format without asking
							SetDockableComponentVisible(DockableComponent.Presentation, true);
							ActivateDockableComponent(DockableComponent.Presentation);

							if (distributeBrushes)
								_mainForm.PresentationsControl.IndividualFormatControl.ActivateBrushDistribution();
							else
								_mainForm.PresentationsControl.ActivateFormat(formatType);
						}
						else
						{
							// stay at presentation settings or switch to individual form type? => ask first
							askForIndividualActivation(mapLayer, formatType, distributeBrushes);
						}
					}
				}
			}
		}

		private void askForIndividualActivation(MapLayer mapLayer, FormatType formatType, bool distributeBrushes)
		{
			DialogResult result = MessageBox.Show(StringTable.Get("Msg_ChangeToIndividual"), StringTable.Get("MsgHeader_ChangeToIndividual"), MessageBoxButtons.YesNo);
			if (result == DialogResult.Yes)
			{
				// Same switch as in the resolve dialog: clear Transparent, activate Individual,
				// then open the brush distribution or the requested format.
				mapLayer.Presentations.Individual.Transparent = false;
				mapLayer.Presentations.Individual.Activate();
				SetDockableComponentVisible(DockableComponent.Presentation, true);
				ActivateDockableComponent(DockableComponent.Presentation);

				if (distributeBrushes)
					_mainForm.PresentationsControl.IndividualFormatControl.ActivateBrushDistribution();
				else
					_mainForm.PresentationsControl.ActivateFormat(formatType);
			}
		}

		internal void ApplyLabelFonts(RgFont[] labelFonts)
		{
			MapLayer mapLabelLayer = GetActiveWorkLayer();
			// There must be one font per label column; a count mismatch or a missing work layer is
			// ignored silently. labelFonts must not be null.
			if (mapLabelLayer == null || labelFonts.Length != mapLabelLayer.LabelColumns.Length)
				return;

			//If there are any selections, only the selected objects are handled!
			int assignIndex = (GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer.IsAnySelected()) ? -2 : -3;

			GuiComponentAccessor.Instance.ActivatedWorkLayer.SetLabelFonts(assignIndex, labelFonts, AttributeUpdateType.All);
		}

		internal void ApplyFont(RgFont newfont)
		{
			if (newfont == null)
				return;

			Map map = GetActiveMap();
			Layout layout = GetActiveLayout();
			Layer layer = GetActiveLayerTable();
			LayoutControl lc = GetActiveLayoutControl();

			// Document kinds are tried in order: map, then layout, then table. Only the first one
			// present is changed.
			if (map != null)
			{
				#region Map-Dokument

				MapLayer[] layers = getMapLayersToApplyAttributes();
				// Only a null result stops here; an empty selection makes the loop below run zero
				// times.
				if (layers == null)
					return;

				map.Layout.StartTransaction("TA_MapLayer_FormatObject");
				try
				{
					for (int i = 0; i < layers.Length; i++)
					{
						// Each layer gets its own assign index, because selection state is per
						// layer.
						int assignIndex = GetAssignIndex(layers[i].Layer);

						// Table layers take the font through the individual presentation; all
						// other layer types take it as a label font.
						if (layers[i].Layer.Type != LayerType.Table)
							layers[i].SetLabelFont(assignIndex, newfont, AttributeUpdateType.All);
						else
							layers[i].Presentations.Individual.SetFont(assignIndex, newfont, AttributeUpdateType.All);
					}
				}
				catch
				{
					map.Layout.RollbackTransaction();
				}
				finally
				{
					map.Layout.CommitTransaction();
				}

				#endregion
			}
			else if (layout != null)
			{
				#region Layout-Dokument

				// Without selected elements the layout stays unchanged.
				if (lc != null && lc.SelectedObjectKeys.Count > 0)
				{

					LayoutElement elem = null;

					lc.ApiLayout.StartTransaction("TA_TextElement_ChangeFont");
					try
					{
						for (int i = 0; i < lc.SelectedObjectKeys.Count; i++)
						{
							elem = lc.ActivePage.SearchElement(lc.SelectedObjectKeys[i]);
							// Elements that have no font, such as pictures, are skipped.
							if (elem != null && elem.HasFont)
							{
								elem.Font = newfont;
							}
						}
					}
					catch
					{
						lc.ApiLayout.RollbackTransaction();
					}
					finally
					{
						lc.ApiLayout.CommitTransaction();
					}
				}

				#endregion Layout-Dokument
			}
			else if (layer != null)
			{
				#region Tabellen-Dokument

				// The cast-free lookup assumes the table window is open; lt is used without a null
				// check.
				LayerTableControl lt = GetLayerTableControl(layer);

				int[] cols = lt.GetSelectedColumnIndices();
				if (cols != null && cols.Length > 0)
				{
					layer.StartTransaction("TA_Column_ChangeProps");
					for (int col = 0; col < cols.Length; col++)
					{
						// Each column gets its own Font built from the RgFont, together with its
						// foreground and background colors.
						layer.Columns[cols[col]].TableFont = newfont.ToFont();
						layer.Columns[cols[col]].Textcolor = newfont.ForeColor;
						layer.Columns[cols[col]].Backcolor = newfont.BackColor;
					}
					layer.CommitTransaction();
				}
				else
				{
					int row = 0, col = 0;
					lt.GetActiveCell(out row, out col);
					// The column index is range-checked, because there may be no active cell,
					// which can give a negative col.
					if (col >= 0 && col < lt.Layer.Columns.Count)
					{
						layer.StartTransaction("TA_Column_ChangeProps");
						layer.Columns[col].TableFont = newfont.ToFont();
						layer.Columns[col].Textcolor = newfont.ForeColor;
						layer.Columns[col].Backcolor = newfont.BackColor;
						layer.CommitTransaction();
					}
				}

				#endregion
			}

			// The text-edit box of the layout is reset after any font change, whichever document
			// kind was edited.
			if (lc != null)
				lc.ResetEditModeTextbox();
		}

		internal void ApplyFont(RgFont font, ContentAlignment contentAlignment)
		{
			MapLayer mapLayer = GetActiveWorkLayer();
			Layout layout = GetActiveLayout();
			Layer layer = GetActiveLayerTable();

			//select document type and start transaction
			if (mapLayer != null)
				mapLayer.Map.Layout.StartTransaction("TA_MapLayer_FormatObject");
			else if (layout != null)
				layout.StartTransaction("TA_TextElement_ChangeFont");
			else if (layer != null)
				layer.StartTransaction("TA_Column_ChangeProps");

			// The outer transaction on the same resource encloses the transactions that the inner
			// ApplyFont starts, so font and alignment are applied under it together.
			try
			{
				ApplyFont(font);
				ApplyTextContentAlignment(contentAlignment);
				return;
			}
			catch
			{
				if (mapLayer != null)
					mapLayer.Map.Layout.RollbackTransaction();
				else if (layout != null)
					layout.RollbackTransaction();
				else if (layer != null)
					layer.RollbackTransaction();

				return;
			}
			finally
			{
				if (mapLayer != null)
					mapLayer.Map.Layout.CommitTransaction();
				else if (layout != null)
					layout.CommitTransaction();
				else if (layer != null)
					layer.CommitTransaction();
			}
		}

		internal void ApplyFont(RgFont font, ContentAlignment contentAlignment, TextElementCategory headingLevel)
		{

			Layout layout = GetActiveLayout();
			if (layout == null)
				return;
			// Heading level is applied last so that the fonts set by ApplyTextHeadingLevel are the
			// final ones.
			layout.StartTransaction("TA_TextElement_ChangeFont");
			try
			{
				ApplyFont(font);
				ApplyTextContentAlignment(contentAlignment);
				ApplyTextHeadingLevel(headingLevel);
				return;
			}
			catch
			{
				layout.RollbackTransaction();
				return;
			}
			finally
			{
				layout.CommitTransaction();
			}
		}

		private void ApplyHeadingLevel(TextElementCategory headingLevel)
		{
			LayoutControl lc = GetActiveLayoutControl();
			Layout layout = GetActiveLayout();

			if (layout != null && lc != null && lc.SelectedObjectKeys.Count > 0)
			{

				LayoutElement elem = null;

				lc.ApiLayout.StartTransaction("TA_TextElement_ChangeFont");
				try
				{
					for (int i = 0; i < lc.SelectedObjectKeys.Count; i++)
					{
						elem = lc.ActivePage.SearchElement(lc.SelectedObjectKeys[i]);
						if (elem != null && elem is TextElement)
						{
							((TextElement)elem).HeadingLevel = headingLevel;
							// Each heading level maps to its font in the report settings. A
							// category not listed here keeps its current font.
							ReportSettings rs = _Application.Settings.GetReportSettings();
							if (headingLevel == TextElementCategory.UserDefined)
								elem.Font = rs.Default;
							else if (headingLevel == TextElementCategory.Heading1)
								elem.Font = rs.Heading1;
							else if (headingLevel == TextElementCategory.Heading2)
								elem.Font = rs.Heading2;
							else if (headingLevel == TextElementCategory.Heading3)
								elem.Font = rs.Heading3;
							else if (headingLevel == TextElementCategory.Heading4)
								elem.Font = rs.Heading4;
							else if (headingLevel == TextElementCategory.Heading5)
								elem.Font = rs.Heading5;
						}
					}
					return;
				}
				catch
				{
					lc.ApiLayout.RollbackTransaction();
					return;
				}
				finally
				{
					lc.ApiLayout.CommitTransaction();
				}
			}
		}
		#endregion -------------------- Methods --------------------
	}
}
