using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.ComponentModel;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.RegioControls
{
    /// <summary>
    /// Provides events like retrieving applicatiuon specific strings for the LayoutControl.
    /// </summary>
    public interface IGuiContext
    {
        #region Methods (Communication between Client/GuiContext and LayoutControl/Mparts)

        /// <summary>
        /// Should open an editor fod map layers and return a selection of layer to be displayd within the QI panel
        /// </summary>
        /// <param name="activeMap"></param>
        /// <returns></returns>
        Collection<MapLayer> GetQuickInfoMapLayers(Map activeMap);

        /// <summary>
        /// Invoked if the user drags or clicks on the layout
        /// </summary>
        /// <param name="layoutcontrol">The LayoutControl that raises the event</param>
        /// <param name="CurrentRectangle">The current yet valid rectangle that the user currently edits</param>
        /// <param name="ltt">The current/last action initiated by LayoutControl.CurrentTask</param>
        void TrackRectangleChanging(LayoutControl layoutcontrol, RECTANGLE CurrentRectangle, LayoutTrackType ltt);

        /// <summary>
        /// Involked if the user has finished the drag or click task
        /// </summary>
        /// <param name="layoutcontrol">The LayoutControl that raises the event</param>
        /// <param name="Rect">The rectangle edited by the user</param>
        /// <param name="ltt">The current/last action initiated by LayoutControl.CurrentTask</param>
        void TrackRectangleChanged(LayoutControl layoutcontrol, RECTANGLE Rect, LayoutTrackType ltt);

        /// <summary>
        /// Invoked if the current mouse position changes
        /// </summary>
        /// <param name="sender">The LayoutControl that raises the event</param>
        /// <param name="pxlPosition">The current mouse position given in viewport coordinates (pixel).</param>
        /// <param name="ltt">The current/last action initiated by LayoutControl.CurrentTask</param>
        void TrackMousePositionChanged(LayoutControl sender, System.Drawing.Point pxlPosition, LayoutTrackType ltt);

        /// <summary>
        /// Called if the user pick an format from within the layout using the pipette.
        /// </summary>
        /// <param name="brush">The brush of the picked object</param>
        /// <param name="pen">The pen of the picked object</param>
        /// <param name="symbol">The symbol of the picked object</param>
        /// <param name="font">The font of the picked object</param>
        /// <param name="shadow">The shadow of the picked object</param>
        void FormatPipetteClicked(RgBrush brush, RgPen pen, RgSymbol symbol, RgFont font, RgShadow shadow);

        /// <summary>
        /// Called when the user wants to create a new object and the ClickMode is set to InsertTextAuto. It is expected to assign a string to the property MapElement.Name)
        /// </summary>
        /// <param name="LabelText">The initial text for the new label</param>
        /// <param name="layer">The destination layer</param>
        /// <param name="chkType">The type of checking</param>
        /// <returns></returns>
        string QueryIdForNewObject(string LabelText, Layer layer, CheckIdType chkType);

        /// <summary>
        /// Opens the layout object context menu on the clients receiver
        /// </summary>
        /// <param name="sender">The origin LayoutControl of the request</param>
        void ShowLayoutContextMenu(LayoutControl sender);

        /// <summary>
        /// Opens a context menu on the clients receiver
        /// </summary>
        /// <param name="lc"></param>
        /// <param name="visibleToolKeys">string array containing the keys of the menu entries which should be visible</param>
        void ShowLayoutContextMenu(LayoutControl lc, string[] visibleToolKeys);


        /// <summary>
        /// Opens the map context menu on the clients receiver
        /// </summary>
        /// <param name="sender"></param>
        void ShowMapContextMenu(LayoutControl sender);

        /// <summary>
        /// Opens the map context menu on the clients receiver
        /// </summary>
        /// <param name="lc"></param>
        /// <param name="visibleToolKeys">string array containing the keys of the menu entries which should be visible</param>
        void ShowMapContextMenu(LayoutControl lc, string[] visibleToolKeys);

        /// <summary>
        /// Should return a symbol selected in the symbol palette
        /// </summary>
        /// <returns>A symbol selected in the symbol palette</returns>
        RgSymbol QuerySymbolFromPalette();

        /// <summary>
        /// Raised if one or more objects has been selected by a click action and the selection has changed
        /// </summary>
        /// <param name="sender">The LayoutControl that raises this event</param>
        /// <param name="mapLayer">The affected MapLayer. Obsolete, has to be set to null.</param>
        /// <param name="ObjectIndex">The ObjectIndex of the selected MapLayer.</param>
        void LayerObjectsByClickSelected(LayoutControl sender, MapLayer mapLayer, int ObjectIndex);

        /// <summary>
        /// Raised if an error occured while doing a copy operation on clipboard
        /// </summary>
        /// <param name="sender">The LayoutControl that rasises the error</param>
		/// <remarks>This method is invoked when copy to clipboard fails. The internal representation od the cut or copied layout elements is garbage in this case.</remarks>
        void HandleClipboardCopyError(LayoutControl sender);

        /// <summary>
        /// Is raise if the zoom factor changed and the zoom factor display should be updated.
        /// </summary>
        /// <param name="map">The active map (must not necessarily be the one shown in the lc!</param>
		void UpdateZoomDisplay(Map map);

        /// <summary>
        /// Is raised before a layout is imported.
        /// Asks the client to manipulate the import process. E.g. the client could evalulate the template layers by opening a dialog.
        /// </summary>
        /// <param name="templates">The layers, the layout references</param>
        /// <param name="templatesToImport">The template layers  to import</param>
        /// <param name="cancelled"></param>
        /// <param name="projectLayers"></param>
		void BeforeImportTemplates(System.Collections.ArrayList templates, out bool cancelled, out System.Collections.ArrayList templatesToImport, out System.Collections.ArrayList projectLayers);

		/// <summary>
        /// Is raised if the called LayoutControl/RCManager has been setted as active
        /// </summary>
        void ActiveMapChanged();

        /// <summary>
        /// Occurs if the user maximize the child of an MDI-enabled container or restores it.
        /// I am afraid that this method is proprietary to the MDI-Client.
        /// </summary>
        void MapMaximizedChanged();

        /// <summary>
        /// Tells the receiver if the master page has been turned on or off.
        /// </summary>
        void ViewMasterPageChanged();

        /// <summary>
        /// Occurs if someone call a layout control method that sets the page number of the master and layout page of active map.
        /// </summary>
        /// <param name="lc"></param>
        void ActivePageChanged(LayoutControl lc);

        /// <summary>
        /// Occurs if the master page is enableded or disabled
        /// </summary>
        /// <param name="lc"></param>
        void MasterPageDisplayChanged(LayoutControl lc);

        /// <summary>
        /// A click-related clickmode has been changed.
        /// </summary>
        /// <param name="lc">The Layout</param>
        void ClickTypeChanged(LayoutControl lc);

        /// <summary>
        /// Sould deterimine wether the form that uses the LayoutControl instance is visible (e.g. MDI)
        /// </summary>
        /// <param name="lc"></param>
        /// <returns></returns>
        bool IsHiddenByMaximizedMdiChild(LayoutControl lc);

        /// <summary>
        /// Occurs within the TrackRectangle method of an LayoutControl
        /// </summary>
        /// <param name="sender"></param>
        void BeforeDoEventsWhileDrawFeedback(LayoutControl sender);

        /// <summary>
        /// Occurs within the TrackRectangle method of an LayoutControl
        /// </summary>
        /// <param name="sender"></param>
        void AfterDoEventsWhileDrawFeedback(LayoutControl sender);

        /// <summary>
        /// Occurs if some process changes the current display context (zoom factor or pan offset) 
        /// </summary>
        /// <param name="sender"></param>
        void DisplayContextChanged(LayoutControl sender);
        #endregion

        #region Events (Communication between LayoutControl/MParts and Client/GuiContext)
        /// <summary>
        /// Occurs on a MouseDown in the Layout-object.
        /// </summary>
        /// <param name="layoutcontrol">The layout control which raises this event</param>
        /// <param name="e">The mouse event parameters</param>
        /// <param name="Cancel">Set this value to true to cancel the standard processing at the MouseDown event</param>
        void MouseDown(LayoutControl layoutcontrol, MouseEventArgs e, ref bool Cancel);

        /// <summary>
        /// Occurs on a MouseMove in the Layout-object.
        /// </summary>
        /// <param name="layoutcontrol">The layout control which raises this event</param>
        /// <param name="e">The mouse event parameters</param>
        /// <param name="Cancel">Set this value to true to cancel the standard processing at the MouseMove event</param>
        void MouseMove(LayoutControl layoutcontrol, MouseEventArgs e, ref bool Cancel);

        /// <summary>
        /// Occurs on a MouseUp in the Layout-object.
        /// </summary>
        /// <param name="layoutcontrol">The layout control which raises this event</param>
        /// <param name="e">The mouse event parameters</param>
        /// <param name="Cancel">Set this value to true to cancel the standard processing at the MouseUp event</param>
        void MouseUp(LayoutControl layoutcontrol, MouseEventArgs e, ref bool Cancel);

        /// <summary>
        /// Occurs on a MouseWheel in the Layout-object.
        /// </summary>
        /// <param name="layoutcontrol">The layout control which raises this event</param>
        /// <param name="e">  The mouse event parameters</param>
        /// <param name="Cancel">Set this value to true to cancel the standard processing at the MouseWheel event</param>
        void MouseWheel(LayoutControl layoutcontrol, MouseEventArgs e, ref bool Cancel);

        /// <summary>
        /// Occurs on a MouseDoubleClick in the Layout-object.
        /// </summary>
        /// <param name="layoutcontrol">The layout control which raises this event</param>
        /// <param name="e">The mouse event parameters</param>
        /// <param name="Cancel">Set this value to true to cancel the standard processing at the MouseDoubleClick event</param>
        void MouseDoubleClick(LayoutControl layoutcontrol, MouseEventArgs e, ref bool Cancel);

        /// <summary>
        /// Occurs at MouseEnter in the Layout-object.
        /// </summary>
        /// <param name="layoutcontrol">The layout control which raises this event</param>
        void MouseEnter(LayoutControl layoutcontrol);

        /// <summary>
        /// Occurs at MouseLeave in the Map-object.
        /// </summary>
        /// <param name="layoutcontrol">Map-object which raises this event</param>
        void MouseLeave(LayoutControl layoutcontrol);

        /// <summary>
        /// Occurs on a KeyPressed in the Layout-object.
        /// </summary>
        /// <param name="layoutcontrol">The layout control which raises this event</param>
        /// <param name="keyData">key combinations</param>
		/// <param name="Cancel">Set this value to true to cancel the standard processing at the KeyPress event</param>
        void KeyPressed(LayoutControl layoutcontrol, Keys keyData, ref bool Cancel);
        
        /// <summary>
        /// Occurs if the user clicks on an layout element or a potential cursor location when the selection has been changed.
        /// </summary>
         /// <param name="layoutcontrol">The layout control which raises this event</param>
        void LayoutSelectionChanged(LayoutControl layoutcontrol);

        /// <summary>
        /// Occurs if one or more map element has been inserted into the layout of the LayoutControl instance.
        /// </summary>
        /// <param name="layoutcontrol">The layout control which raises this event</param>
        /// <param name="map">The map object the map elements refer to. Maybe needed to close the default rendering obejct of an MapElemen</param>
        /// <param name="mapElements">The map elements collection contaomning the insertered MapElements.</param>
        void MapElementsInserted(LayoutControl layoutcontrol, Map map, Collection<MapElement> mapElements);

        /// <summary>
        /// The image will be updated at the next paint process
        /// </summary>
        /// <param name="layoutcontrol">The layout control which raises this event</param>
        /// <param name="e">Parameter</param>
        void BeforeRefreshImage(LayoutControl layoutcontrol, CancelEventArgs e);

        /// <summary>
        /// Raised when the internal method CheckForAllowedCursorLocation throws an unexcpected exception.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="cancel"></param>
        void UnexpectedExceptionOccured(LayoutControl sender, System.Exception e, ref bool cancel);

        /// <summary>
        /// Occurs after a Paint
        /// </summary>
        /// <param name="layoutControl">The layout control which raises this event</param>
        /// <param name="e">Parameter</param>
        void AfterPaint(LayoutControl layoutControl, PaintEventArgs e);

        /// <summary>
        /// Occurs a call refresh image has been success complete
        /// </summary>
        /// <param name="layoutControl"></param>
        void AfterImageRefresh(LayoutControl layoutControl);

        /// <summary>
        /// Is raised if a legend has been inserted.
        /// </summary>
        /// <param name="mle">The MapLegendElement that has been inserted.</param>
        void LegendInserted(MapLegendElement mle);

        /// <summary>
        /// Is raised if an statistical chart has been inserted
        /// </summary>
        /// <param name="r">The bounding box of the chart.</param>
		void ChartInserted(RECTANGLE r);

        /// <summary>
        /// Is raised if a table of contents has been drawn; the client inserts it.
        /// </summary>
        /// <param name="r">The bounding box of the table of contents.</param>
        void TOCInserted(RECTANGLE r);

        /// <summary>
        /// Is raised if a map scale has been drawn; the client inserts it for a map.
        /// </summary>
        /// <param name="r">The bounding box of the map scale.</param>
        void MapScaleInserted(RECTANGLE r);

        /// <summary>
        /// Is raised if a north arrow has been drawn; the client inserts it for a map.
        /// </summary>
        /// <param name="r">The bounding box of the north arrow.</param>
        void NorthArrowInserted(RECTANGLE r);

        /// <summary>
        /// Is raised if the TableElement has been inserted, added via ShowTable method by the LayoutControl instance.
        /// </summary>
        /// <param name="te">The TableElement inserted</param>
        void TableInserted(TableElement te);

        /// <summary>
        /// Is raised if the client should do somthing about the locked elements. For example visualize them, show a list by name.
        /// </summary>
        /// <param name="layout">The layout these elements are stored in.</param>
        /// <param name="elementKeys">The keys of the layout elements that causes blocking of the layout process.</param>
        void HandleBlockingLayoutElements(Layout layout, int[] elementKeys);
        
        #endregion
    }
}
