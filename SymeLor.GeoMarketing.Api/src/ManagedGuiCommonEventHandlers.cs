/*
 * Callback types for GUI events such as tool clicks, cell editing, pasting, layout mouse and zoom
 * changes, resource activation and visibility. Every delegate here except GuiToolbarStateHandler
 * carries an obsolete mark without the error flag, so existing code still builds. Handlers can
 * cancel in two ways: most receive a CancelEventArgs, and the mouse handler takes a ref Boolean
 * instead.
 */
using System;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Api {
    /// <summary>
    /// The parameter is a Layout, even though the name speaks of a map.
    /// </summary>
    [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
    public delegate void GuiActiveMapChangedHandler(Layout layout);
    [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
    public delegate void GuiBeforeCustomToolDropDownHandler(string ToolKey);
    /// <summary>
    /// Unlike its neighbours this delegate carries no obsolete mark and receives only a
    /// MenuToolState.
    /// </summary>
    public delegate void GuiToolbarStateHandler(MenuToolState state);
    /// <summary>
    /// The object index and column index together select one cell of the layer, and setting Cancel
    /// in the CancelEventArgs lets a handler cancel.
    /// </summary>
    [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
    public delegate void GuiBeforePasteValueHandler(Layer Layer, int ObjectIndex, int ColumnIndex, System.ComponentModel.CancelEventArgs e);
    [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
    public delegate void GuiBeforeSetResourceVisibleHandler(ProjectResource resource, System.ComponentModel.CancelEventArgs e);
    /// <summary>
    /// This has the same layer, object index, column index and CancelEventArgs shape as the paste
    /// handler, so both address a cell in the same way.
    /// </summary>
    [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
    public delegate void GuiBeginEditCellHandler(Layer Layer, int ObjectIndex, int ColumnIndex, System.ComponentModel.CancelEventArgs e);
    [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
    public delegate void GuiCustomToolClickHandler(string ToolKey);
    /// <summary>
    /// Here cancelling uses a ref Boolean written back to the caller, not a CancelEventArgs, while
    /// the MouseEventArgs carries the button and position.
    /// </summary>
    [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
    public delegate void GuiLayoutMouseHandler(Layout Layout, MouseEventArgs e, ref Boolean Cancel);
    [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
    public delegate void GuiLayoutZoomChangedHandler(Layout Layout);
    /// <summary>
    /// This differs from GuiCustomToolClickHandler only by the added CancelEventArgs, so a handler
    /// can cancel this click.
    /// </summary>
    [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
    public delegate void GuiRegioToolClickHandler(string ToolKey, System.ComponentModel.CancelEventArgs cea);
    [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
    public delegate void GuiResourceActivatedHandler(ProjectResource resource);
}
