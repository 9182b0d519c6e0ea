/*
 * Handles keyboard commands, format pasting, feedback-tool callbacks, tooltip hiding and backward
 * page navigation for the layout editor. ProcessKey refuses input for a read-only or missing
 * layout and while an edit box is open, then turns key combinations into moves, resizes, selection
 * steps, page changes and zoom. Format pasting has two halves: PasteFormat_GetAttributes finds the
 * brush, pen, font, symbol and shadow shared by the whole selection, and PasteFormat_SetAttributes
 * applies given attributes to the single object under a click inside a layout transaction. Almost
 * every path branches on _ActiveMap: when a map is active, objects of its work layer are handled,
 * otherwise page elements.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.RegioControls
{
    ///<summary>
    ///Benutzersteuerelement zur Anzeige des Layouts.
    ///</summary>
    public partial class LayoutControl : System.Windows.Forms.UserControl
    {
        #region Tastatur-Behandlung
        /// <summary>
        /// Returns true when this method consumed the key and false for keys it leaves alone.
        /// Nothing happens without both a layout and a display context, or when the layout is
        /// read-only.
        /// </summary>
        internal bool ProcessKey(Keys keyData)
        {
			// Size of one keyboard move or resize step, in layout units. Every arrow combination
			// below uses it.
			const int STEP = 50; // in L-Units
            if ((_Layout == null) || (_DisplayContext == null) || _Layout.IsReadOnly) return false;

            // A false result from Signal_KeyPressed makes the key count as consumed, so none of
            // the built-in handling below runs for it.
            if (!Signal_KeyPressed(keyData))
                return true;
            // Return while a legend item is being edited closes that edit box, and nothing else
            // happens for that key.
            if (_LegendItemTextBox.Visible)
            {
                if (keyData == Keys.Return)
                {
                    ResetLegendItemTextBox();
                    return true;
                }
            }
            // Tab and Shift+Tab in an open table cell editor save the cell and move the editor
            // forward or back. The method still returns false afterwards, because the edit-box
            // check on the next statement applies to every key.
            if (keyData == Keys.Tab && _TableTextBox.Visible)
                EditNextTableCell(false);
            if (keyData == (Keys.Shift | Keys.Tab) && _TableTextBox.Visible)
                EditNextTableCell(true);

            // Solange ein Textfenster aktiv ist, alle Pfeil-Tastenfunktionen ausschalten!
            if (_TextBox.Visible || _LegendItemTextBox.Visible || _TableTextBox.Visible) return false;

            // ein oder mehrere Objekte selektiert
            Vector stepVector;
            // The selected keys are read before the switch for every key, although only the shift
            // and stretch cases use them.
            int[] keys = GetKeysOfSelectedObjects();
            // Control+arrow moves the selection and Shift+arrow resizes it. Up gives a positive y
            // step and Down a negative one, so layout y grows upward; for example Control+Up moves
            // each selected element 50 units up.
            switch (keyData)
            {
                case Keys.Control | Keys.Left:
                    stepVector.x = STEP * -1;
                    stepVector.y = 0;
                    WorkingPage.ShiftElements(keys, stepVector);
                    return true;
                case Keys.Shift | Keys.Left:
                    stepVector.x = STEP * -1;
                    stepVector.y = 0;
                    // Shift+Left and Shift+Right both resize with the Left stretch type and differ
                    // only in the sign of x. The same holds for Shift+Up and Shift+Down with the
                    // Top type.
                    WorkingPage.StretchElements(keys, stepVector, LayoutElementStretchType.Left, false);
                    return true;
                case Keys.Control | Keys.Up:
                    stepVector.x = 0;
                    stepVector.y = STEP;
                    WorkingPage.ShiftElements(keys, stepVector);
                    return true;
                case Keys.Shift | Keys.Up:
                    stepVector.x = 0;
                    stepVector.y = STEP;
                    WorkingPage.StretchElements(keys, stepVector, LayoutElementStretchType.Top, false);
                    return true;
                case Keys.Control | Keys.Right:
                    stepVector.x = STEP;
                    stepVector.y = 0;
                    WorkingPage.ShiftElements(keys, stepVector);
                    return true;
                case Keys.Shift | Keys.Right:
                    stepVector.x = STEP;
                    stepVector.y = 0;
                    WorkingPage.StretchElements(keys, stepVector, LayoutElementStretchType.Left, false);
                    return true;
                case Keys.Control | Keys.Down:
                    stepVector.x = 0;
                    stepVector.y = STEP * -1;
                    WorkingPage.ShiftElements(keys, stepVector);
                    return true;
                case Keys.Shift | Keys.Down:
                    stepVector.x = 0;
                    stepVector.y = STEP * -1;
                    WorkingPage.StretchElements(keys, stepVector, LayoutElementStretchType.Top, false);
                    return true;
                // Reached only when the table editor is closed. When it is open, Shift+Tab was
                // already handled above and the edit-box check returned false.
                case Keys.Shift | Keys.Tab:
                    SelectPreviousElement();
                    return true;
                // The new click mode follows the geometry type of the active map's work layer. For
                // a segmented polygon layer, and for any other layer type, the mode stays as it
                // was. The key is reported as consumed even when nothing changed.
                case Keys.F6: // Set LayoutClickType for selected Layer
                    if (_ActiveMap != null)
                    {
                        MapLayer mapLayer = ActiveMap.WorkLayer;
                        if (mapLayer != null)
                        {
                            switch (mapLayer.Layer.Type)
                            {
                                case LayerType.Point:
                                    this.ClickType = LayoutClickType.InsertPointObject;
                                    break;
                                case LayerType.Polyline:
                                    this.ClickType = LayoutClickType.InsertPolylineObject;
                                    break;
                                case LayerType.Polygon:
                                    if (!mapLayer.Layer.IsSegmented)
                                        this.ClickType = LayoutClickType.InsertPolygonObject;
                                    break;
                            }
                        }
                    }
                    return true;
                case Keys.Delete:
                    DeleteSelectedElements();
                    return true;
                case Keys.Add:
                    // Add and Subtract pass reciprocal factors (1/1.5 and 1.5) to the active map's
                    // zoom. Without an active map the key is still consumed.
                    if (_ActiveMap != null) _ActiveMap.Zoom(1f / 1.5f);
                    return true;
                case Keys.Subtract:
                    if (_ActiveMap != null) _ActiveMap.Zoom(1.5f);
                    return true;
                // An empty key value is reported as not handled, the same as the default branch.
                case Keys.None:
                    return false; // do nothing here!
                case Keys.Tab:
                    SelectNextElement();
                    return true;
                case Keys.PageUp:
                    PreviousPage();
                    return true;
                case Keys.PageDown:
                    NextPage();
                    return true;
                case Keys.End:
                    LastPage();
                    return true;
                case Keys.Home:
                    FirstPage();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Saves the text of the cell being edited and reopens the table editor on the next or
        /// previous cell. The cell, which may lie on another page, is found through the table's own
        /// navigation. Nothing happens unless the table's data source mode is Enabled.
        /// </summary>
        private void EditNextTableCell(bool backwards)
        {
            // The editor's Tag holds the table and the row and column being edited. It is set to a
            // new cookie at the end of this method, so it always names the cell currently shown.
            EditTableTextCookie cookie = (EditTableTextCookie)_TableTextBox.Tag;
            if (cookie.Table.DataSourceMode != TableDataSourceMode.Enabled) return;
            int col = cookie.Column;
            int row = cookie.Row;

            Page page = ActivePage;
            RECTANGLE cellRect;
            bool found = false;
            if (backwards)
            {
                // page, row and col are passed by ref and come back pointing at the target cell.
                // When the table continues on another page, page comes back as that page.
                found = cookie.Table.GetPreviousCell(ref page, ref row, ref col, out cellRect);
            }
            else
            {
                found = cookie.Table.GetNextCell(ref page, ref row, ref col, out cellRect);
            }
            // When no further cell exists, the method returns before saving, so the typed text
            // stays in the open editor.
            if (!found) return;

            // The text is written to the old cell from the cookie, before any page switch and
            // before the active cell changes.
            cookie.Table.SetText(cookie.Row, cookie.Column, _TableTextBox.Text);

            // The target cell is on another page, so its index is searched linearly and made
            // current. If the page is not found among the layout's pages, the active page stays
            // unchanged.
            if (page != ActivePage) // === different section!
            {
                int i;
                for (i = 0; i < _Layout.PageCount; i++)
                {
                    if (_Layout.GetPage(i) == page)
                    {
                        SetPage(i);
                        break;
                    }
                }
            }

            // The active cell is set on ActivePage, which SetPage may just have changed. It is
            // then read back to get the cell rectangle and format actually used, and these replace
            // the rectangle from the navigation call.
            cookie.Table.SetActiveCell(ActivePage, row, col);
            Page test_page;
            RgCellFormat cellFormat;
            int test_mergedWidth;
            int test_mergedHeight;
            cookie.Table.GetActiveCell(out test_page, out cellRect, out cellFormat, out test_mergedWidth, out test_mergedHeight);
            RgFont tableFont = cellFormat.Font;
            string txt = cookie.Table.GetText(row, col);
            // The cell font is scaled by the display zoom, which is a percentage. A 10 pt cell
            // font at _Zoom 150 gives a 15 pt editor font.
            float size = tableFont.Size * (_Zoom / 100.0f);
            RECTANGLE cellRectP = _DisplayContext.ToPixel(cellRect);
            // The editor is placed one pixel up and left of the cell and given the cell's pixel
            // size as its client area, so that it covers the cell border.
            _TableTextBox.Location = new System.Drawing.Point(cellRectP.Left - 1, cellRectP.Top - 1);
            _TableTextBox.ClientSize = new System.Drawing.Size(cellRectP.SizeP.Width, cellRectP.SizeP.Height);
            _TableTextBox.Font = new Font(tableFont.FontFamily, size, tableFont.Style, GraphicsUnit.Point);
            _TableTextBox.Text = txt;
            _TableTextBox.Tag = new EditTableTextCookie(cookie.Table, row, col);
            // All existing text is selected, so typing replaces the cell content.
            if (_TableTextBox.Text.Length > 0)
            {
                _TableTextBox.SelectionStart = 0;
                _TableTextBox.SelectionLength = _TableTextBox.Text.Length;
            }
            _TableTextBox.Visible = true;
        }

        #endregion Tastatur-Behandlung

        #region FrameworkBase (Additional for Drawing)
        /// <summary>
        /// Shrinks rect so that it fits inside the active page's section, keeping its aspect ratio
        /// and its left and top edges. Each axis gets the share of the rectangle that lies inside
        /// the section, and the smaller share is applied to both. For example, a 200×100 rectangle
        /// with 150×100 inside gives shares 0.75 and 1.0, so it becomes 150×75. Bottom is computed
        /// as Top minus height because y grows upward.
        /// </summary>
        private RECTANGLE CheckRectangle(RECTANGLE rect)
        {
            // The section rectangle in layout units runs from 0 to the section width and from 0 to
            // the section height.
            RECTANGLE content = new RECTANGLE(0, _ActivePage.Section.Size.Height, _ActivePage.Section.Size.Width, 0);
            RECTANGLE check = content.IntersectL(rect);
            float prozWidth = (float)check.AbsWidth / (float)rect.AbsWidth;
            float prozHeight = (float)check.AbsHeight / (float)rect.AbsHeight;
            int right = rect.Left + (int)(rect.AbsWidth * Math.Min(prozWidth, prozHeight));
            int bottom = rect.Top - (int)(rect.AbsHeight * Math.Min(prozWidth, prozHeight));
            rect.Right = right;
            rect.Bottom = bottom;
            return rect;
        }
        /// <summary>
        /// Applies the stored _PasteFormat_* attributes to the object at ClickPointL. Filtered
        /// events during feedback drawing are switched off for the call, and the earlier setting is
        /// restored afterwards.
        /// </summary>
        private void PasteFormat(Point ClickPointL, Page page)
        {
            bool _save = _DoFilteredEventsWhileDrawFeedback;
            _DoFilteredEventsWhileDrawFeedback = false;

            PasteFormat_SetAttributes(page, ClickPointL, _PasteFormat_Brush, _PasteFormat_Pen, _PasteFormat_Font, _PasteFormat_Symbol, _PasteFormat_Shadow);
            
            _DoFilteredEventsWhileDrawFeedback = _save;
        }
        /// <summary>
        /// Finds each attribute that every selected object has and that is equal across all of
        /// them. Any attribute that is missing on some object or differs between objects comes back
        /// as null. The first value seen becomes the candidate, and a later value that is not Equal
        /// to it clears the candidate for good. With brushes A, A, B the result is A after two
        /// objects and null after the third. With nothing selected, all five outputs stay null.
        /// </summary>
        private void PasteFormat_GetAttributes(out RgBrush commonBrush, out RgPen commonPen, out RgFont commonFont, out RgSymbol commonSymbol, out RgShadow commonShadow)
        {
            commonBrush = null;
            commonPen = null;
            commonFont = null;
            commonSymbol = null;
            commonShadow = null;
            
            bool buseCommonBrush = true;
            bool buseCommonPen = true;
            bool buseCommonFont = true;
            bool buseCommonSymbol = true;
            bool buseCommonShadow = true;

            // get & set new state
            RgBrush brush = null;
            RgPen pen = null;
            RgFont font = null;
            RgSymbol symbol = null;
            RgShadow shadow = null;

            bool hasBrush = false;
            bool hasPen = false;
            bool hasFont = false;
            bool hasSymbol = false;
            bool hasShadow = false;

            // With an active map only the selection of its work layer is inspected, and the method
            // returns after that loop, so page elements are never considered. A missing work layer
            // or an empty selection gives five nulls.
            if (_ActiveMap != null) // put the common attributes in the common-variables and return (should only be one layer)
            {
                if (_ActiveMap.WorkLayer == null) return;
                
                int[] processIndices = _ActiveMap.WorkLayer.Layer.SelectedIndices;
                if (processIndices == null) return;
                if (processIndices.Length == 0) return;

                for (int i = 0; i < processIndices.Length; i++)
                {
                    // Text-layer elements are looked up by selection index, their formats (as those
                    // of the other layer types) by object key. Text layers never yield a symbol.
                    if (_ActiveMap.WorkLayer.Layer.Type == LayerType.Object)
                    {
                        LayoutElement layoutElement = _ActiveMap.WorkLayer.Layer.GetObjectLayerElement(processIndices[i]);
                        int elementKey = _ActiveMap.WorkLayer.Layer.GetObjectKey(processIndices[i]);
                        hasBrush = layoutElement.HasBrush;
                        if (hasBrush)
                            brush = _ActiveMap.WorkLayer.Presentations.Individual.GetBrush(elementKey);
                        hasPen = layoutElement.HasPen;
                        if (hasPen)
                            pen = _ActiveMap.WorkLayer.Presentations.Individual.GetPen(elementKey);
                        hasFont = layoutElement.HasFont;
                        if (hasFont)
                            font = _ActiveMap.WorkLayer.Presentations.Individual.GetFont(elementKey);
                        hasShadow = layoutElement.HasShadow;
                        if (hasShadow)
                            shadow = _ActiveMap.WorkLayer.Presentations.Individual.GetShadow(elementKey);
                    }
                    else
                    {
                        // For map layers other than object layers, the attributes a layer has
                        // follow from its geometry type: brush only for polygons, pen for polygons
                        // and polylines, symbol only for points, and never a shadow. The label
                        // font is always read.
                        int objectKey = _ActiveMap.WorkLayer.Layer.GetObjectKey(processIndices[i]);
                        hasBrush = (_ActiveMap.WorkLayer.Layer.Type == LayerType.Polygon);
                        if (hasBrush)
                            brush = _ActiveMap.WorkLayer.Presentations.Individual.GetBrush(objectKey);

                        hasPen = (_ActiveMap.WorkLayer.Layer.Type == LayerType.Polygon ||
                                (_ActiveMap.WorkLayer.Layer.Type == LayerType.Polyline));
                        if (hasPen)
                            pen = _ActiveMap.WorkLayer.Presentations.Individual.GetPen(objectKey);

                        // this works for all layers (point, polygon, graph, ...)
                        hasFont = true;
                        font = _ActiveMap.WorkLayer.GetLabelFont(objectKey);

                        hasSymbol = (_ActiveMap.WorkLayer.Layer.Type == LayerType.Point);
                        if (hasSymbol)
                            symbol = _ActiveMap.WorkLayer.Presentations.Individual.GetSymbol(objectKey);

                        hasShadow = false;
                    }
                    
                    // get & set common attributes
                    if (!hasBrush) buseCommonBrush = false;
                    if (buseCommonBrush)
                    {
                        if (commonBrush == null)
                            commonBrush = brush;
                        else if (!commonBrush.Equals(brush))
                        {
                            buseCommonBrush = false;
                            commonBrush = null;
                        }
                    }
                    else commonBrush = null;

                    if (!hasPen) buseCommonPen = false;
                    if (buseCommonPen)
                    {
                        if (commonPen == null)
                            commonPen = pen;
                        else if (!commonPen.Equals(pen))
                        {
                            buseCommonPen = false;
                            commonPen = null;
                        }
                    }
                    else commonPen = null;

                    if (!hasFont) buseCommonFont = false;
                    if (buseCommonFont)
                    {
                        if (commonFont == null)
                            commonFont = font;
                        else if (!commonFont.Equals(font))
                        {
                            buseCommonFont = false;
                            commonFont = null;
                        }
                    }
                    else commonFont = null;

                    if (!hasSymbol) buseCommonSymbol = false;
                    if (buseCommonSymbol)
                    {
                        if (commonSymbol == null)
                            commonSymbol = symbol;
                        else if (!commonSymbol.Equals(symbol))
                        {
                            buseCommonSymbol = false;
                            commonSymbol = null;
                        }
                    }
                    else commonSymbol = null;

                    if (!hasShadow) buseCommonShadow = false;
                    if (buseCommonShadow == true)
                    {
                        if (commonShadow == null)
                            commonShadow = shadow;
                        else if (!commonShadow.Equals(shadow))
                        {
                            buseCommonShadow = false;
                            commonShadow = null;
                        }
                    }
                    else commonShadow = null;
                }

                return;
            }

            // page-object-handling --> common attributes for all selected (page-) objects
            foreach (int objectKey in this.SelectedObjectKeys)
            {
                int index = WorkingPage.GetElementIndex(objectKey);
                // A selected key that is not on the working page ends the whole operation with an
                // exception instead of being skipped.
                if (index < 0) throw new System.IO.InvalidDataException("Selected object not on page!");

                LayoutElement element = WorkingPage.Element(index);

                hasBrush = element.HasBrush;
                if (hasBrush) brush = element.Brush;

                hasPen = element.HasPen;
                if (hasPen) pen = element.Pen;

                hasFont = element.HasFont;
                if (hasFont) font = element.Font;

                hasShadow = element.HasShadow;
                if (hasShadow) shadow = element.Shadow;


                // get & set common attributes
                if (!hasBrush) buseCommonBrush = false;
                if (buseCommonBrush)
                {
                    if (commonBrush == null)
                        commonBrush = brush;
                    else if (!commonBrush.Equals(brush))
                    {
                        buseCommonBrush = false;
                        commonBrush = null;
                    }
                }
                else commonBrush = null;

                if (!hasPen) buseCommonPen = false;
                if (buseCommonPen)
                {
                    if (commonPen == null)
                        commonPen = pen;
                    else if (!commonPen.Equals(pen))
                    {
                        buseCommonPen = false;
                        commonPen = null;
                    }
                }
                else commonPen = null;

                if (!hasFont) buseCommonFont = false;
                if (buseCommonFont)
                {
                    if (commonFont == null)
                        commonFont = font;
                    else if (!commonFont.Equals(font))
                    {
                        buseCommonFont = false;
                        commonFont = null;
                    }
                }
                else commonFont = null;

                if (hasSymbol == false) buseCommonSymbol = false;
                if (buseCommonSymbol == true)
                {
                    if (commonSymbol == null)
                        commonSymbol = symbol;
                    else if (!commonSymbol.Equals(symbol))
                    {
                        buseCommonSymbol = false;
                        commonSymbol = null;
                    }
                }
                else commonSymbol = null;

                if (!hasShadow) buseCommonShadow = false;
                if (buseCommonShadow)
                {
                    if (commonShadow == null)
                        commonShadow = shadow;
                    else if (!commonShadow.Equals(shadow))
                    {
                        buseCommonShadow = false;
                        commonShadow = null;
                    }
                }
                else commonShadow = null;
            }
        }
        /// <summary>
        /// Hit-tests the click and formats only the object found there. A null argument means that
        /// attribute is left unchanged. Changes go into one "TA_FormatObject" transaction, which is
        /// opened only after an object was found, so a click on empty space records nothing.
        /// </summary>
        private void PasteFormat_SetAttributes(Page page, Point ClickPointL, RgBrush brush, RgPen pen, RgFont font, RgSymbol symbol, RgShadow shadow)
        {
            if (_ActiveMap != null && _ActiveMap.WorkLayer != null)
            {
                // map object handling
                int objectKey = _ActiveMap.WorkLayer.GetObjectKeyAt(ClickPointL, _DisplayContext, false);
                // -1 from the hit test means no work-layer object lies under the click.
                if (objectKey == -1) return;
                _ActiveMap.Layout.StartTransaction("TA_FormatObject");
                // Object-layer elements take each attribute only if they support it, as their Has*
                // flags say. Polygons take brush, pen and label font; polylines take pen and label
                // font; points take label font and symbol. Shadows are applied only on object
                // layers.
                if (_ActiveMap.WorkLayer.Layer.Type == LayerType.Object)
                {
                    int index = _ActiveMap.WorkLayer.Layer.GetObjectIndex(objectKey);
                    LayoutElement layoutElement = _ActiveMap.WorkLayer.Layer.GetObjectLayerElement(index);
                    if (layoutElement.HasBrush && brush != null)
                        _ActiveMap.WorkLayer.Presentations.Individual.SetBrush(objectKey, brush);
                    if (layoutElement.HasPen && pen != null)
                        _ActiveMap.WorkLayer.Presentations.Individual.SetPen(objectKey, pen, AttributeUpdateType.All);
                    if (layoutElement.HasFont && font != null)
                        _ActiveMap.WorkLayer.Presentations.Individual.SetFont(objectKey, font, AttributeUpdateType.All);
                    if (layoutElement.HasShadow && shadow != null)
                        _ActiveMap.WorkLayer.Presentations.Individual.SetShadow(objectKey, shadow);
                }
                else if (_ActiveMap.WorkLayer.Layer.Type == LayerType.Polygon)
                {
                    if (brush != null)
                        _ActiveMap.WorkLayer.Presentations.Individual.SetBrush(objectKey, brush);
                    if (pen != null)
                        _ActiveMap.WorkLayer.Presentations.Individual.SetPen(objectKey, pen, AttributeUpdateType.All);
                    if (font != null)
                        _ActiveMap.WorkLayer.SetLabelFont(objectKey, font, AttributeUpdateType.All);
                }
                else if (_ActiveMap.WorkLayer.Layer.Type == LayerType.Polyline)
                {
                    if (pen != null)
                        _ActiveMap.WorkLayer.Presentations.Individual.SetPen(objectKey, pen, AttributeUpdateType.All);
                    if (font != null)
                        _ActiveMap.WorkLayer.SetLabelFont(objectKey, font, AttributeUpdateType.All);
                }
                else if (_ActiveMap.WorkLayer.Layer.Type == LayerType.Point)
                {
                    if (font != null)
                        _ActiveMap.WorkLayer.SetLabelFont(objectKey, font, AttributeUpdateType.All);
                    if (symbol != null)
                        _ActiveMap.WorkLayer.Presentations.Individual.SetSymbol(objectKey, symbol, AttributeUpdateType.All);
                }
                _ActiveMap.Layout.CommitTransaction();
            }
            else
            {
                // page-object-handling
                LayoutElement layoutElement = page.GetElementAt(ClickPointL);
                if (layoutElement == null) return;

                _Layout.StartTransaction("TA_FormatObject");
                if (layoutElement.HasBrush && brush != null)
                    layoutElement.Brush = brush;
                if (layoutElement.HasPen && pen != null)
                    layoutElement.Pen = pen;
                if (layoutElement.HasFont && font != null)
                    layoutElement.Font = font;
                if (layoutElement.HasShadow && shadow != null)
                    layoutElement.Shadow = shadow;
                _Layout.CommitTransaction();
            }
        }
        #endregion

        /// <summary>
        /// Lets callers outside the control feed wheel events into the same handler that the layout
        /// display uses.
        /// </summary>
        internal void DoMouseWheel(object sender, MouseEventArgs e)
        {
            Handle_pictLayout_MouseWheel(sender, e);
        }

        /// <summary>
        /// Tells whether drag data carries one of the two map-layer format names. Format names must
        /// match exactly, and an empty array gives false.
        /// </summary>
        private bool IsMapControlDragObject(string[] formats)
        {
            for (int i = 0; i < formats.Length; i++)
            {
                if (formats[i] == "SymeLor.GeoMarketing.Api.MapLayer[]" || formats[i] == "SymeLor.GeoMarketing.Gui.MapControl.MapLayerGroup") return true;
            }
            return false;
        }

		#region Tooltip-handling
        /// <summary>
        /// Clears and hides the layout tooltip unless the pointer is still over pictLayout.
        /// GetChildAtPoint looks only at the form's direct children, so the tooltip stays only when
        /// pictLayout is a direct child of the form and under the pointer. Without a parent form
        /// the tooltip is always hidden.
        /// </summary>
        internal void CheckTooltipOnMouseLeave()
        {
            Form parentForm = FindForm();
            if (parentForm == null)
            {
                _LastTooltipText = "";
                HideTooltip();
                return;
            }
            Control control = parentForm.GetChildAtPoint(parentForm.PointToClient(Control.MousePosition));
            if (control == null || !control.Equals(pictLayout))
            {
                _LastTooltipText = "";
                HideTooltip();
                return;
            }
        }
		#endregion // Tooltip-handling

        #region Something used in FrameworkBase
        /// <summary>
        /// Returns a rectangle in projected coordinates, centred on the map frame and half its
        /// width and height. For a map spanning x 0..1000 and y 0..800, the centre is (500, 400)
        /// and the rectangle runs over x 250..750 and y 200..600.
        /// </summary>
        private RectF GetRectFForInsert(Map activeMap)
        {
            RECTANGLE MapRect = activeMap.Rectangle;
            RectF MapRectMI = activeMap.LayoutToProjected(MapRect);
            PointF CenterMapColumn = new PointF((MapRectMI.Left + MapRectMI.Right) / 2f, (MapRectMI.Top + MapRectMI.Bottom) / 2f);
            RectF rectangle = new RectF(CenterMapColumn.X - MapRectMI.AbsWidth / 4f, CenterMapColumn.Y - MapRectMI.AbsHeight / 4f, CenterMapColumn.X + MapRectMI.AbsWidth / 4f, CenterMapColumn.Y + MapRectMI.AbsHeight / 4f);
            return rectangle;
        }
        /// <summary>
        /// Asks the GUI context for the ID of a new object. Without a GUI context, an empty string
        /// is returned.
        /// </summary>
        private string QueryIdForNewObject(string LabelText, Layer layer, CheckIdType chkType)
        {
            if (_GuiContext != null)
                return _GuiContext.QueryIdForNewObject(LabelText, layer, chkType);
            return "";
        }
        #endregion

        /// <summary>
        /// These three helpers forward to the GUI context and do nothing when none is set.
        /// </summary>
        private void ShowLayoutContextMenu()
        {
            if (_GuiContext != null) _GuiContext.ShowLayoutContextMenu(this, _visibleContextMenuToolKeys);
        }
        private void ShowMapContextMenu()
        {
            if (_GuiContext != null) _GuiContext.ShowMapContextMenu(this, _visibleContextMenuToolKeys);
        }
        private void LayerObjectByClickSelected(MapLayer maplayer, int ObjectIndex)
        {
            if (_GuiContext != null) _GuiContext.LayerObjectsByClickSelected(this, maplayer, ObjectIndex);
        }

        #region Event-functions for FeedbackTools
        private void FbtDel_TrackRectangleChanging(RECTANGLE currentRect)
        {
            if (_GuiContext != null) _GuiContext.TrackRectangleChanging(this, currentRect, _LayoutTrackType);
        }
        private void FbtDel_TrackRectangleChanged(RECTANGLE currentRect)
        {
            if (_GuiContext != null) _GuiContext.TrackRectangleChanged(this, currentRect, _LayoutTrackType);
        }
        /// <summary>
        /// Converts the pixel position to layout and then geo coordinates to find out whether it
        /// lies on the active map's geo area. The cursor changes only if args[0] is a Cursor: to
        /// that cursor inside the area and to the No cursor outside it. Without an active map,
        /// false is returned and the cursor is left alone.
        /// </summary>
        private bool FbtDel_CheckMousePosition_SetCursor(System.Drawing.Point MousePosP, params object[] args)
        {
            bool IsInGeoMap = false;

            if (ActiveMap != null)
            {
                System.Drawing.Point MousePosL = this._DisplayContext.ToLayout(new System.Drawing.Point(MousePosP.X, MousePosP.Y));

                System.Drawing.Point MousePosGeoL = ActiveMap.LayoutToGeo(MousePosL, out IsInGeoMap);

                // The else belongs to the inner if, so the No cursor is set only when a cursor
                // argument was passed.
                if (args != null && args.Length > 0 && args[0] is System.Windows.Forms.Cursor)
                    if(IsInGeoMap)
                        this.pictLayout.Cursor = (System.Windows.Forms.Cursor)args[0];
                    else
                        this.pictLayout.Cursor = SymeLor.GeoMarketing.RegioControls.MyResources.Cursors.No;
                    
            }
            return IsInGeoMap;
        }
        /// <summary>
        /// Like the mouse check above, but the top-left and bottom-right corners of r, given in
        /// pixels, must also lie on the geo area. The first point outside sets the No cursor and
        /// returns false. Only when all three points pass is the cursor from args[0], if any,
        /// applied.
        /// </summary>
        private bool FbtDel_CheckMousePositionAndBox_SetCursor(System.Drawing.Point MousePosP, RECTANGLE r, params object[] args)
        {
            bool IsInGeoMap = false;
            
            if (ActiveMap != null)
            {
                System.Drawing.Point MousePosL = this._DisplayContext.ToLayout(new System.Drawing.Point(MousePosP.X, MousePosP.Y));

                System.Drawing.Point MousePosGeoL = ActiveMap.LayoutToGeo(MousePosL, out IsInGeoMap);
                if (IsInGeoMap == false) 
                {
                    this.pictLayout.Cursor = SymeLor.GeoMarketing.RegioControls.MyResources.Cursors.No;
                    return false;
                }

                MousePosL = this._DisplayContext.ToLayout(new System.Drawing.Point(r.Left, r.Top));

                MousePosGeoL = ActiveMap.LayoutToGeo(MousePosL, out IsInGeoMap);
                if (IsInGeoMap == false)
                {
                    this.pictLayout.Cursor = SymeLor.GeoMarketing.RegioControls.MyResources.Cursors.No;
                    return false;
                }

                MousePosL = this._DisplayContext.ToLayout(new System.Drawing.Point(r.Right, r.Bottom));

                MousePosGeoL = ActiveMap.LayoutToGeo(MousePosL, out IsInGeoMap);
                if (IsInGeoMap == false)
                {
                    this.pictLayout.Cursor = SymeLor.GeoMarketing.RegioControls.MyResources.Cursors.No;
                    return false;
                }

                if (args != null && args.Length > 0 && args[0] is System.Windows.Forms.Cursor)
                    this.pictLayout.Cursor = (System.Windows.Forms.Cursor)args[0];
            
                return true;
            }

            return false;
        }
        private void FbtDel_CurrentMousePositionChanged(System.Drawing.Point pxlPoint)
        {
            // Absolute Position anzeigen
            if (_GuiContext != null)
                _GuiContext.TrackMousePositionChanged(this, pxlPoint, _LayoutTrackType);
        }
        /// <summary>
        /// Returns the geographic distance between two layout points. It returns 0 when no map is
        /// active or either point falls outside the map's geo area, so 0 also stands for "not
        /// measurable".
        /// </summary>
        private Single FbtDel_GetDistance_ShowDistance(Point pL0, Point pL1)
        {
            if (ActiveMap == null) return 0;
            bool p0def = false;
            bool p1def = false;
            Point pG0 = ActiveMap.LayoutToGeo(pL0, out p0def);
            Point pG1 = ActiveMap.LayoutToGeo(pL1, out p1def);
            if (!p0def || !p1def) return 0;
            return GeometryTools.GeoDistance(pG0, pG1);
        }
        private void FbtDel_PolylineLengthChanged_ShowDistance(Single TotalLength, Single LastSectorLength)
        {
            // The distance tooltip is placed at the current screen pointer position converted into
            // pictLayout client coordinates, not at a position passed by the tool.
            ShowDistanceTooltipAt(new Point(this.pictLayout.PointToClient(Control.MousePosition).X, this.pictLayout.PointToClient(Control.MousePosition).Y), TotalLength, LastSectorLength);
        }

        /// <summary>
        /// While distances are shown, leaving the active map area hides a visible tooltip.
        /// </summary>
        private void FbtDel_CurrentMousePositionChanged_WhileShowDistance(Point pxlPoint)
        {
            if (!ActiveMapHit(pxlPoint) && IsTooltipVisible)
                HideTooltip();
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// pictLayout has TabStop false, so the Tab key does not move focus onto the drawing
        /// surface.
        /// </summary>
        private void InitializeComponent()
        {
            this.hScrollBar1 = new System.Windows.Forms.HScrollBar();
            this.vScrollBar1 = new System.Windows.Forms.VScrollBar();
            this.label1 = new System.Windows.Forms.Label();
            this.pictLayout = new LayoutDisplayControl();
            this.SuspendLayout();
            // hScrollBar1
            this.hScrollBar1.Location = new System.Drawing.Point(40, 224);
            this.hScrollBar1.Name = "hScrollBar1";
            this.hScrollBar1.Size = new System.Drawing.Size(112, 16);
            this.hScrollBar1.TabIndex = 1;
            // vScrollBar1
            this.vScrollBar1.Location = new System.Drawing.Point(200, 56);
            this.vScrollBar1.Name = "vScrollBar1";
            this.vScrollBar1.Size = new System.Drawing.Size(16, 104);
            this.vScrollBar1.TabIndex = 2;
            // label1
            this.label1.BackColor = System.Drawing.SystemColors.Control;
            this.label1.Location = new System.Drawing.Point(192, 216);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(16, 16);
            this.label1.TabIndex = 3;
            // pictLayout
            this.pictLayout.BackColor = System.Drawing.SystemColors.Window;
            this.pictLayout.Location = new System.Drawing.Point(27, 16);
            this.pictLayout.Name = "pictLayout";
            this.pictLayout.Size = new System.Drawing.Size(113, 144);
            this.pictLayout.TabIndex = 0;
            this.pictLayout.TabStop = false;
            // LayoutControl
            this.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.hScrollBar1);
            this.Controls.Add(this.vScrollBar1);
            this.Controls.Add(this.pictLayout);
            this.Name = "LayoutControl";
            this.Size = new System.Drawing.Size(272, 272);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Moves to the page before the active one, in section order and then page order across the
        /// whole layout. Nothing happens in master-page view or while a map is active. Open text,
        /// legend and table editors are reset first. On the very first page, previousPage is still
        /// that page, so the page stays the same but the selection and display are rebuilt anyway.
        /// </summary>
        public void PreviousPage()
        {
            if (_ShowMasterPage) return;
            if (_ActiveMap != null) return;

            ResetEditingTextbox(true);
            ResetLegendItemTextBox();
            ResetTableTextBox();

            // Starts at the first page, so that the first page has a predecessor to fall back on.
            Page previousPage = _Layout.GetFirstPage();
            Section[] sections = _Layout.GetSections();
            foreach (Section section in sections)
            {
                Page[] pages = section.GetPages();
                foreach (Page page in pages)
                {
                    if (page.Key == _ActivePage.Key)
                    {
                        // The selection is cleared before the switch and its keys kept. Only keys
                        // that also exist on the new page are selected again.
                        int[] selectedKeys = ClearSelectionWithKeys();
                        // A section of a different size needs a full re-arrangement, while the
                        // same size only needs a redraw.
                        bool sizeChanged = !_ActivePage.Section.Size.Equals(previousPage.Section.Size);
                        _ActivePage = previousPage;
                        if (sizeChanged)
                            ReArrangeAll();
                        else
                            RefreshLayout();
                        SetSelectedTables(selectedKeys);
                        Signal_ActivePageChanged();
                        return;
                    }
                    previousPage = page;
                }
            }
        }

        /// <summary>
        /// Selects again every key that exists on the active page, whatever type of element it
        /// names. Keys not found there, where GetElementIndex is negative, are skipped.
        /// </summary>
        private void SetSelectedTables(int[] tableKeys)
        {
            foreach (int key in tableKeys)
            {
                if (_ActivePage.GetElementIndex(key) >= 0)
                    SelectElement(key, true);
            }
        }
    }
}
