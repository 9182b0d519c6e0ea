using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// IGuiContext: what the layout controls of the document windows tell the GUI (mouse,
	/// keys, selection, click type, pages, inserted elements) and what they ask of it (context
	/// menus, quick info layers, templates to import). The events are handed on to the toolbar,
	/// the status bar and the GuiComponentAccessor events plug-ins listen to.
	/// </summary>
	internal partial class GuiManager
	{
		#region IGuiContext

		/// <summary>
		/// The layers of the map whose quick infos are set are the ones the quick info shows.
		/// </summary>
		Collection<MapLayer> IGuiContext.GetQuickInfoMapLayers(Map activeMap)
		{
			Collection<MapLayer> layers = new Collection<MapLayer>();
			for (int i = 0; i < activeMap.MapLayers.Count; i++)
			{
				QuickInfoDescription[] qids = activeMap.MapLayers[i].QuickInfos;
				if (qids != null && qids.Length > 0)
					layers.Add(activeMap.MapLayers[i]);
			}
			return layers;
		}

		void IGuiContext.TrackRectangleChanging(LayoutControl layoutcontrol, RECTANGLE CurrentRectangle, LayoutTrackType ltt)
		{
		}

		void IGuiContext.TrackRectangleChanged(LayoutControl layoutcontrol, RECTANGLE Rect, LayoutTrackType ltt)
		{
			ResetGeoExtentOrRadiusInStatusbar();
		}

		void IGuiContext.TrackMousePositionChanged(LayoutControl sender, Point pxlPosition, LayoutTrackType ltt)
		{
		}

		/// <summary>
		/// The pipette picked the format of an object; the layout control transfers it to the
		/// objects clicked next, the format tools show it.
		/// </summary>
		void IGuiContext.FormatPipetteClicked(RgBrush brush, RgPen pen, RgSymbol symbol, RgFont font, RgShadow shadow)
		{
			CurrentStateChanged();
		}

		/// <summary>
		/// A new object takes the text it was created with as its name.
		/// </summary>
		string IGuiContext.QueryIdForNewObject(string LabelText, Layer layer, CheckIdType chkType)
		{
			return LabelText;
		}

		void IGuiContext.ShowLayoutContextMenu(LayoutControl sender)
		{
			_ContextMenus.ShowLayoutContextMenu(sender);
		}

		void IGuiContext.ShowLayoutContextMenu(LayoutControl lc, string[] visibleToolKeys)
		{
			_ContextMenus.ShowLayoutContextMenu(lc, visibleToolKeys);
		}

		void IGuiContext.ShowMapContextMenu(LayoutControl sender)
		{
			_ContextMenus.ShowMapContextMenu(sender);
		}

		void IGuiContext.ShowMapContextMenu(LayoutControl lc, string[] visibleToolKeys)
		{
			_ContextMenus.ShowMapContextMenu(lc, visibleToolKeys);
		}

		/// <summary>
		/// The user picks the symbol from the symbol palette.
		/// </summary>
		RgSymbol IGuiContext.QuerySymbolFromPalette()
		{
			return ShowSymbolDialog(_mainForm, null);
		}

		void IGuiContext.LayerObjectsByClickSelected(LayoutControl sender, MapLayer mapLayer, int ObjectIndex)
		{
			CurrentStateChanged();
		}

		void IGuiContext.HandleClipboardCopyError(LayoutControl sender)
		{
			GuiMessages.ShowError(StringTable.Get("Msg_ClipboardCopyError"));
		}

		void IGuiContext.UpdateZoomDisplay(Map map)
		{
			UpdateZoomDisplay(map);
		}

		/// <summary>
		/// The user chooses which template layers of an imported layout come into the project.
		/// </summary>
		void IGuiContext.BeforeImportTemplates(ArrayList templates, out bool cancelled, out ArrayList templatesToImport, out ArrayList projectLayers)
		{
			cancelled = !ContinueImportingLayers(templates, out templatesToImport, out projectLayers);
		}

		void IGuiContext.ActiveMapChanged()
		{
			OnActiveMapChanged();
		}

		void IGuiContext.MapMaximizedChanged()
		{
			OnMapMaximizedChanged();
		}

		void IGuiContext.ViewMasterPageChanged()
		{
			OnViewMasterPageChanged();
		}

		void IGuiContext.ActivePageChanged(LayoutControl lc)
		{
			OnActivePageChanged(lc);
		}

		void IGuiContext.MasterPageDisplayChanged(LayoutControl lc)
		{
			OnMasterPageDisplayChanged(lc);
		}

		/// <summary>
		/// The insert and select tools of the ribbon follow the click type of the active layout.
		/// </summary>
		void IGuiContext.ClickTypeChanged(LayoutControl lc)
		{
			if (lc == GetActiveLayoutControl())
				_Toolbar.SetCurrentClickType(lc.ClickType);
			GuiComponentAccessor.Instance.Raise_LayoutClickTypeChanged(lc);
		}

		/// <summary>
		/// True while another document window is maximized over the window of the layout.
		/// </summary>
		bool IGuiContext.IsHiddenByMaximizedMdiChild(LayoutControl lc)
		{
			Form form = lc.FindForm();
			Form active = _mainForm == null ? null : _mainForm.ActiveMdiChild;
			return form != null && active != null && active != form && active.WindowState == FormWindowState.Maximized;
		}

		void IGuiContext.BeforeDoEventsWhileDrawFeedback(LayoutControl sender)
		{
		}

		void IGuiContext.AfterDoEventsWhileDrawFeedback(LayoutControl sender)
		{
		}

		void IGuiContext.DisplayContextChanged(LayoutControl sender)
		{
			if (sender.ApiLayout != null)
				Raise_LayoutZoomChanged(sender.ApiLayout);
		}

		void IGuiContext.MouseDown(LayoutControl layoutcontrol, MouseEventArgs e, ref bool Cancel)
		{
			Raise_LayoutMouseDown(layoutcontrol.ApiLayout, e, ref Cancel);
		}

		void IGuiContext.MouseMove(LayoutControl layoutcontrol, MouseEventArgs e, ref bool Cancel)
		{
			Raise_LayoutMouseMove(layoutcontrol.ApiLayout, e, ref Cancel);
		}

		void IGuiContext.MouseUp(LayoutControl layoutcontrol, MouseEventArgs e, ref bool Cancel)
		{
			Raise_LayoutMouseUp(layoutcontrol.ApiLayout, e, ref Cancel);
		}

		void IGuiContext.MouseWheel(LayoutControl layoutcontrol, MouseEventArgs e, ref bool Cancel)
		{
			Raise_LayoutMouseWheel(layoutcontrol.ApiLayout, e, ref Cancel);
		}

		void IGuiContext.MouseDoubleClick(LayoutControl layoutcontrol, MouseEventArgs e, ref bool Cancel)
		{
			Raise_LayoutMouseDoubleClick(layoutcontrol.ApiLayout, e, ref Cancel);
		}

		void IGuiContext.MouseEnter(LayoutControl layoutcontrol)
		{
		}

		/// <summary>
		/// The mouse position and the tracking extent are no longer shown once the mouse left
		/// the layout.
		/// </summary>
		void IGuiContext.MouseLeave(LayoutControl layoutcontrol)
		{
			_StatusBar.ShowMousePosition("");
			ResetGeoExtentOrRadiusInStatusbar();
		}

		void IGuiContext.KeyPressed(LayoutControl layoutcontrol, Keys keyData, ref bool Cancel)
		{
		}

		void IGuiContext.LayoutSelectionChanged(LayoutControl layoutcontrol)
		{
			GuiComponentAccessor.Instance.Raise_LayoutSelectionChanged(layoutcontrol);
			CurrentStateChanged();
		}

		void IGuiContext.MapElementsInserted(LayoutControl layoutcontrol, Map map, Collection<MapElement> mapElements)
		{
			MapElementsInserted(map, mapElements);
		}

		void IGuiContext.BeforeRefreshImage(LayoutControl layoutcontrol, CancelEventArgs e)
		{
		}

		void IGuiContext.UnexpectedExceptionOccured(LayoutControl sender, Exception e, ref bool cancel)
		{
			GuiTools.HandleUnexpectedException(sender, e);
		}

		void IGuiContext.AfterPaint(LayoutControl layoutControl, PaintEventArgs e)
		{
			GuiComponentAccessor.Instance.Raise_AfterPaint(layoutControl, e);
		}

		void IGuiContext.AfterImageRefresh(LayoutControl layoutControl)
		{
		}

		/// <summary>
		/// A legend the layout control drew is selected and its settings are opened.
		/// </summary>
		void IGuiContext.LegendInserted(MapLegendElement mle)
		{
			LayoutControl layoutControl = GetActiveLayoutControl();
			if (layoutControl == null || mle == null)
				return;
			layoutControl.SelectAllElements(false);
			layoutControl.SelectElement(mle.Key, true);
			SetDockableComponentVisible(DockableComponent.Presentation, true);
			ActivateDockableComponent(DockableComponent.Presentation);
			_mainForm.PresentationsControl.SetActivePath(Gui.Presentations.TabPath.LayoutLegendSettings);
		}

		void IGuiContext.ChartInserted(RECTANGLE r)
		{
			AddNewLayoutChart(r);
		}

		void IGuiContext.TOCInserted(RECTANGLE r)
		{
			AddNewToc(r);
		}

		void IGuiContext.MapScaleInserted(RECTANGLE r)
		{
			AddNewMapScale(r);
		}

		void IGuiContext.NorthArrowInserted(RECTANGLE r)
		{
			AddNewNorthArrow(r);
		}

		/// <summary>
		/// A table the layout control added is selected and its settings are opened.
		/// </summary>
		void IGuiContext.TableInserted(TableElement te)
		{
			LayoutControl layoutControl = GetActiveLayoutControl();
			if (layoutControl == null || te == null)
				return;
			layoutControl.SelectAllElements(false);
			layoutControl.SelectElement(te.Key, true);
			SetDockableComponentVisible(DockableComponent.Presentation, true);
			ActivateDockableComponent(DockableComponent.Presentation);
			_mainForm.PresentationsControl.SetActivePath(Gui.Presentations.TabPath.LayoutTableSettings);
		}

		void IGuiContext.HandleBlockingLayoutElements(Layout layout, int[] elementKeys)
		{
			HandleBlockingLayoutElements(layout, elementKeys);
		}

		#endregion
	}
}
