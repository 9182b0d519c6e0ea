/*
 * Pastes clipboard content into the layout and groups or ungroups the selected elements. It also
 * exposes a few wrapper properties. There are two paste paths: ClipboardPasteLayer works on the
 * active map's work layer, and ClipboardPasteLayout works on the page. Each path tests clipboard
 * formats in a fixed order and hands the first match to a helper that creates an element and
 * places it. Every paste sets a wait cursor through the Cursor wrapper, restores it in a finally
 * block and passes unexpected exceptions to CommonThings.HandleUnexpectedException. Grouping acts
 * either on ActiveMap's layout work layer or on WorkingPage, depending on whether ActiveMap is
 * set, and brackets its selection changes with Begin/End calls.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Resources;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.RegioControls
{
    public partial class LayoutControl : UserControl
    {
        #region Copy & Paste

        /// <summary>
        /// Pastes into the active map's work layer. Serialized objects for the layer's type come
        /// first. After that, and only on a Layout-type layer, the branches try OLE data, an
        /// old-style EMF, a GDI image, text and a DIB, in that order. The first match creates one
        /// element at GetRectFForInsert, and the selection is then reduced to that element alone.
        /// </summary>
        private void ClipboardPasteLayer(List<string> formats)
        {
            // With no work layer the method does nothing, not even show a hint.
            if (_ActiveMap.WorkLayer != null)
            {
                // A layer that has a MemberLayer gets a hint instead of a paste, and the clipboard
                // is not read at all.
                if (_ActiveMap.WorkLayer.Layer.MemberLayer != null)
                {
                    Messages.ShowHint(RcStrings.CantPasteToOwnerLayer);
                    return;
                }

                // The layer type is converted to the shared enum before the helper sees it. Only a
                // byte[] result counts as native data; any other result falls through to the
                // Layout-only branches below.
                if (ClipboardHelper.GetDataFromClipboard(Handle, false, CommonThings.ToShared(_ActiveMap.WorkLayer.Layer.Type)) is byte[] serializedObjects)
                {
                    MemoryStream stream = new MemoryStream(serializedObjects);

                    System.Windows.Forms.Cursor oldCursor = Cursor;
                    Cursor = Cursors.WaitCursor;

                    try
                    {
                        _ActiveMap.WorkLayer.InsertObjectsFromStream(stream);
                    }
                    catch (Exception ex)
                    {
                        // An exception whose message is exactly "Err_WrongProject" is dropped
                        // without any message. The finally block still closes the stream and
                        // restores the cursor.
                        if (ex.Message != "Err_WrongProject")
                        {
                            CommonThings.HandleUnexpectedException(this, ex);
                        }
                    }
                    finally
                    {
                        stream.Close();
                        stream.Dispose();
                        Cursor = oldCursor;
                    }
                }
                else if (_ActiveMap.WorkLayer.Layer.Type == LayerType.Layout)
                    // Einfügen von OLE-Objekten auf Layout-Ebene unterstützen
                {
                    // OLE paste is chosen when link, embed or file-drop formats are offered and no
                    // DeviceIndependentBitmap is among them. If a bitmap is present, the later
                    // image branches handle the content instead.
                    if ((formats.Contains("SymbolicLink") || formats.Contains("Embed Source") || formats.Contains("FileDrop"))
                        && !(formats.Contains("DeviceIndependentBitmap")))
                    {
                        System.Windows.Forms.Cursor oldCursor = Cursor;
                        Cursor = Cursors.WaitCursor;

                        try
                        {
                            IDataObject dataObject = Clipboard.GetDataObject();
                            // If the WinForms data object does not also implement the COM
                            // IDataObject, nothing is inserted and no error is shown.
                            if (dataObject is System.Runtime.InteropServices.ComTypes.IDataObject oleDataObject)
                            {
                                _ = _ActivePage.Section.Size;
                                // The new OLE object goes at the rectangle GetRectFForInsert
                                // computes for the active map, in millimetres as the variable name
                                // states.
                                RectF newPositionInMM = GetRectFForInsert(_ActiveMap);
                                OleElement ole = _ActiveMap.WorkLayer.Layer.AddOleObject(newPositionInMM, oleDataObject, _ActiveMap.Projection);
                                if (ole != null)
                                {
                                    // A null result from AddOleObject leaves the selection as it
                                    // was; otherwise only the new object stays selected.
                                    ole.Layer.SelectAll(false);
                                    ole.Layer.SelectObject(ole.IndexOnPage, true);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex.Message != "Err_WrongProject")
                            {
                                CommonThings.HandleUnexpectedException(this, ex);
                            }
                        }
                        finally
                        {
                            Cursor = oldCursor;
                        }
                    }
                    else if (ClipboardHelper.IsOldEmfAvailable())
                    {
                        // Old-style EMF branch: the clipboard metafile is redrawn into a new
                        // metafile recorded into a memory stream, and those bytes become the image
                        // data.
                        Metafile mf = ClipboardHelper.GetMetaFileFromClipboard(Handle);
                        MemoryStream stream = new MemoryStream();

                        System.Windows.Forms.Cursor oldCursor = Cursor;
                        Cursor = Cursors.WaitCursor;

                        // This function must always be returned with owndraw=true, i.e. the Cursor
                        // must also be changed in any case before the 'return' statement. 
                        Graphics g = CreateGraphics();
                        GraphicsUnit units = GraphicsUnit.Pixel;
                        Metafile newMetafile = null;
                        try
                        {
                            // The bounds are requested in pixels, and the new metafile is recorded
                            // against the control's device context with the same pixel frame, so
                            // the copy covers the source's full extent.
                            RectangleF metafileBounds = mf.GetBounds(ref units);
                            newMetafile = new Metafile(stream, g.GetHdc(), metafileBounds, MetafileFrameUnit.Pixel);

                            Graphics gr = Graphics.FromImage(newMetafile);
                            gr.DrawImage(mf, metafileBounds);
                            gr.Dispose();

                            // The stream is read only after the recording Graphics has been
                            // disposed, so the bytes include the drawing that was recorded.
                            byte[] metafileData = stream.ToArray();

                            float w = _ActivePage.Section.Size.Width;
                            float h = _ActivePage.Section.Size.Height;
                            float mfh = mf.PhysicalDimension.Height;
                            float mfw = mf.PhysicalDimension.Width;
                            float ratioW = w / mfw;
                            float ratioH = h / mfh;
                            float ratio = Math.Min(ratioW, ratioH);
                            if (ratio < 1)
                            {
                                mfh *= ratio;
                                mfw *= ratio;
                            }

                            // The image is placed at GetRectFForInsert for the active map, like
                            // every other branch here.
                            RectF imgRect = GetRectFForInsert(_ActiveMap);
                            ImageElement image = _ActiveMap.WorkLayer.Layer.AddImage(imgRect, _ActiveMap.Projection, metafileData);

                            // A transparent colour of Color.Transparent is set on each pasted
                            // image.
                            image.TransparentColor = Color.Transparent;

                            _ActiveMap.WorkLayer.Layer.SelectAll(false);
                            _ActiveMap.WorkLayer.Layer.SelectObject(image.IndexOnPage, true);
                        }
                        catch (Exception ex)
                        {
                            // Unlike the native and OLE branches, this branch does not filter
                            // "Err_WrongProject"; every exception is reported.
                            CommonThings.HandleUnexpectedException(this, ex);
                        }
                        finally
                        {
                            // The finally block disposes the recorded copy, the control Graphics,
                            // the stream and the clipboard metafile, then restores the cursor,
                            // whether or not the insert succeeded.
                            if (newMetafile != null)
                            {
                                newMetafile.Dispose();
                                newMetafile = null;
                            }
                            g.Dispose();
                            stream.Close();
                            stream.Dispose();
                            mf.Dispose();
                            Cursor = oldCursor;
                        }
                    }
                    else if (Clipboard.ContainsImage())
                    {
                        // GDI image branch: the clipboard image is encoded as PNG, and the PNG
                        // bytes are handed to AddImage.
                        Image gdiImage = Clipboard.GetImage();
                        MemoryStream stream = new MemoryStream();
                        System.Windows.Forms.Cursor oldCursor = Cursor;
                        Cursor = Cursors.WaitCursor;

                        try
                        {
                            gdiImage.Save(stream, ImageFormat.Png);
                            byte[] metafileData = stream.ToArray();
                            RectF newrect = GetRectFForInsert(_ActiveMap);
                            ImageElement image = _ActiveMap.WorkLayer.Layer.AddImage(newrect, _ActiveMap.Projection, metafileData);
                            image.TransparentColor = Color.Transparent;
                            _ActiveMap.WorkLayer.Layer.SelectAll(false);
                            _ActiveMap.WorkLayer.Layer.SelectObject(image.IndexOnPage, true);
                        }
                        catch (Exception ex)
                        {
                            CommonThings.HandleUnexpectedException(this, ex);
                        }
                        finally
                        {
                            stream.Close();
                            stream.Dispose();
                            // The null-conditional dispose covers a null from Clipboard.GetImage;
                            // in that case Save has already thrown and been reported.
                            gdiImage?.Dispose();
                            Cursor = oldCursor;
                        }
                    }
                    else if (Clipboard.ContainsText())
                    {
                        System.Windows.Forms.Cursor oldCursor = Cursor;
                        Cursor = Cursors.WaitCursor;
                        try
                        {
                            // On a map layer, text always becomes a plain text element with a
                            // default RgFont; no table detection is done here.
                            string text = Clipboard.GetText();
                            RectF newrect = GetRectFForInsert(_ActiveMap);
                            TextElement ele = _ActiveMap.WorkLayer.Layer.AddText(newrect, _ActiveMap.Projection, text, new RgFont());
                            _ActiveMap.WorkLayer.Layer.SelectAll(false);
                            _ActiveMap.WorkLayer.Layer.SelectObject(ele.IndexOnPage, true);
                        }
                        catch (Exception ex)
                        {
                            CommonThings.HandleUnexpectedException(this, ex);
                        }
                        finally
                        {
                            Cursor = oldCursor;
                        }
                    }
                    else if (Clipboard.ContainsData(DataFormats.Dib))
                    {
                        // DIB branch: ClipboardHelper turns the DIB into a Bitmap, which is stored
                        // as PNG, just as in the image branch.
                        Bitmap bMap = ClipboardHelper.GetClipboardDibAsBitmap();
                        MemoryStream stream = new MemoryStream();
                        System.Windows.Forms.Cursor oldCursor = Cursor;
                        Cursor = Cursors.WaitCursor;
                        try
                        {
                            bMap.Save(stream, ImageFormat.Png);
                            byte[] metafileData = stream.ToArray();
                            RectF newrect = GetRectFForInsert(_ActiveMap);
                            ImageElement image = _ActiveMap.WorkLayer.Layer.AddImage(newrect, _ActiveMap.Projection, metafileData);
                            image.TransparentColor = Color.Transparent;
                            _ActiveMap.WorkLayer.Layer.SelectAll(false);
                            _ActiveMap.WorkLayer.Layer.SelectObject(image.IndexOnPage, true);
                        }
                        catch (Exception ex)
                        {
                            CommonThings.HandleUnexpectedException(this, ex);
                        }
                        finally
                        {
                            stream.Close();
                            stream.Dispose();
                            bMap?.Dispose();
                            Cursor = oldCursor;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pastes onto the page. The order is: serialized layout elements, OLE link or embed data,
        /// old-style EMF, map-layer table data from this layout, GDI image, copied layer data,
        /// text, DIB. If none of them matches, nothing happens.
        /// </summary>
        private void ClipboardPasteLayout(List<string> formats)
        {
            // over here we get only objects from layout, which means format must be "RegioGraphX_LayoutElements"!!!
            byte[] dragData = (byte[])Clipboard.GetData("RegioGraphX_LayoutElements");
            // A non-null byte array under this format skips every other check.
            if (dragData != null)
            {
                ClipboardPasteLayoutElements(dragData);
            }
            else if ((formats.Contains("SymbolicLink") || formats.Contains("Embed Source") || formats.Contains("FileDrop"))
                     && !(formats.Contains("DeviceIndependentBitmap")))
            {
                // Even when OLE formats are offered, text that passes CheckForTableFormat is
                // pasted as a table. For example, a spreadsheet selection that offers both Embed
                // Source and tab-separated text becomes a table, not an OLE object.
                if (Clipboard.ContainsText())
                {
                    var clipboardString = Clipboard.GetText();
                    // The parsed content is thrown away here; ClipboardPasteText reads the
                    // clipboard again and parses the text a second time.
                    if (CheckForTableFormat(clipboardString, out var _))
                    {
                        ClipboardPasteText();
                        return;
                    }
                    else
                    {
                        ClipboardPasteOleObject(); // Versuch der PowerPoint-Kopie
                    }
                }
                else
                {
                    ClipboardPasteOleObject(); // Versuch der PowerPoint-Kopie
                }

            }
            else if (ClipboardHelper.IsOldEmfAvailable())
            {
                // first check for old clipboard emf (ca. 4-5x times faster with new emf, but hmm, needs some ressources)
                ClipboardPasteMetafile();
            }
            else
            {
                // now we have to check several kinds of allowed image formats
                if (COPIED_MAPLAYER_DATA != null && COPIED_MAPLAYER_DATA.LayoutKey == _Layout.Key)
                {
                    // COPIED_MAPLAYER_DATA is used only when its LayoutKey matches this layout's
                    // key. Data copied from another layout falls through to the image, layer-data,
                    // text and DIB checks.
                    ClipboardPasteMaplayerTable();
                }
                else if (Clipboard.ContainsImage())
                {
                    ClipboardPasteImage();
                }
                else if (formats.Contains("RgCopiedLayerData"))
                {
                    ClipboardPasteLayerTable();
                }
                else if (Clipboard.ContainsText())
                {
                    ClipboardPasteText();
                }
                else if (Clipboard.ContainsData(DataFormats.Dib))
                {
                    ClipboardPasteDib();
                }
            }
        }

        /// <summary>
        /// Pastes clipboard text either as a table (when CheckForTableFormat accepts it) or as a
        /// text element, in both cases in a fixed box.
        /// </summary>
        private void ClipboardPasteText()
        {
            System.Windows.Forms.Cursor oldCursor = this.Cursor;
            Cursor = Cursors.WaitCursor;
            try
            {
                string text = Clipboard.GetText();

                if (CheckForTableFormat(text, out var content))
                {
                    // A fixed box from (10,10) to (410,310) in clip-box pixels, given as left,
                    // upper, right, lower. DisplayContext converts it into layout coordinates.
                    RECTANGLE rect = new RECTANGLE(10, 310, 410  , 10);
                    RECTANGLE newrect = DisplayContext.FromClipBoxPixelToLayout(rect);
                    // The table is added with the converted rectangle as is, while the text branch
                    // first passes its rectangle through CheckRectangle.
                    AddTable(newrect, content, true);
                }
                else
                {
                    RECTANGLE rect = new RECTANGLE(10, 310, 410, 10);
                    RECTANGLE newrect = DisplayContext.FromClipBoxPixelToLayout(rect);

                    // The text element uses a default RgFont, and the element AddText returns is
                    // not selected.
                    _ = WorkingPage.AddText(CheckRectangle(newrect), text, new RgFont(), false);
                }
            }
            catch (Exception ex)
            {
                CommonThings.HandleUnexpectedException(this, ex);
            }
            finally
            {
                Cursor = oldCursor;
            }
        }

        /// <summary>
        /// Pastes copied layer data from the "RgCopiedLayerData" format as a table in a band sized
        /// from the page.
        /// </summary>
        private void ClipboardPasteLayerTable()
        {
            System.Windows.Forms.Cursor oldCursor = Cursor;
            Cursor = Cursors.WaitCursor;

            try
            {
                Size pageSize = ActivePage.Section.Size;
                // The band spans 10% to 90% of the page width and 80% to 90% of the height. For a
                // 2000×1000 page it becomes RECTANGLE(200, 900, 1800, 800). No pixel-to-layout
                // conversion is applied here.
                RECTANGLE rect = new RECTANGLE((int)(pageSize.Width * 0.1), (int)(pageSize.Height * 0.9), (int)(pageSize.Width * 0.9), (int)(pageSize.Height * 0.8));

                IDataObject data = Clipboard.GetDataObject();
                if (data == null)
                {
                    // Returning early inside the try still runs the finally block, so the cursor
                    // is restored on these early exits too.
                    return;
                }
                else
                {
                    if (!data.GetDataPresent("RgCopiedLayerData"))
                        return;

                    // The object stored under the format is cast straight to CopiedLayerData; a
                    // failed cast ends up in the generic exception handler.
                    CopiedLayerData resultData = (CopiedLayerData)data.GetData("RgCopiedLayerData");
                    if (resultData != null)
                    {
                        AddTable(rect, resultData, true);
                    }
                }
            }
            catch (Exception ex)
            {
                CommonThings.HandleUnexpectedException(this, ex);
            }
            finally
            {
                Cursor = oldCursor;
            }
        }

        /// <summary>
        /// Pastes a clipboard DIB as a PNG image, sized from its pixel dimensions.
        /// </summary>
        private void ClipboardPasteDib()
        {
            Bitmap bMap = ClipboardHelper.GetClipboardDibAsBitmap();

            MemoryStream stream = new MemoryStream();
            System.Windows.Forms.Cursor oldCursor = Cursor;
            Cursor = Cursors.WaitCursor;
            try
            {
                bMap.Save(stream, ImageFormat.Png);
                byte[] metafileData = stream.ToArray();

                // The box is the bitmap's pixel size, offset by 10 from the corner. A 200×100
                // bitmap gives RECTANGLE(10, 110, 210, 10) before the conversion to layout units.
                RECTANGLE rect = new RECTANGLE(10, bMap.Height + 10, bMap.Width + 10, 10);
                RECTANGLE newrect = DisplayContext.FromClipBoxPixelToLayout(rect);

                ImageElement image = WorkingPage.AddImage(CheckRectangle(newrect), metafileData);
                image.TransparentColor = Color.Transparent;
            }
            catch (Exception ex)
            {
                CommonThings.HandleUnexpectedException(this, ex);
            }
            finally
            {
                stream.Close();
                stream.Dispose();
                bMap?.Dispose();
                Cursor = oldCursor;
            }
        }

        /// <summary>
        /// Pastes a GDI clipboard image as a PNG image, placed and sized exactly like
        /// ClipboardPasteDib.
        /// </summary>
        private void ClipboardPasteImage()
        {
            Image gdiImage = Clipboard.GetImage();
            MemoryStream stream = new MemoryStream();
            System.Windows.Forms.Cursor oldCursor = Cursor;
            Cursor = Cursors.WaitCursor;
            try
            {
                gdiImage.Save(stream, ImageFormat.Png);
                byte[] metafileData = stream.ToArray();

                RECTANGLE rect = new RECTANGLE(10, gdiImage.Height + 10, gdiImage.Width + 10, 10);
                RECTANGLE newrect = DisplayContext.FromClipBoxPixelToLayout(rect);

                ImageElement image = WorkingPage.AddImage(CheckRectangle(newrect), metafileData);
                image.TransparentColor = Color.Transparent;
            }
            catch (Exception ex)
            {
                CommonThings.HandleUnexpectedException(this, ex);
            }
            finally
            {
                stream.Close();
                stream.Dispose();
                gdiImage?.Dispose();
                Cursor = oldCursor;
            }
        }

        /// <summary>
        /// Pastes COPIED_MAPLAYER_DATA as a table in the same fixed 400×300 pixel box that
        /// ClipboardPasteText uses. ClipboardPasteLayout calls it only after checking the layout
        /// key.
        /// </summary>
        private void ClipboardPasteMaplayerTable()
        {
            System.Windows.Forms.Cursor oldCursor = Cursor;
            Cursor = Cursors.WaitCursor;

            try
            {
                RECTANGLE rect = new RECTANGLE(10, 310, 410, 10);
                RECTANGLE newrect = DisplayContext.FromClipBoxPixelToLayout(rect);

                AddTable(newrect, COPIED_MAPLAYER_DATA, true);
            }
            catch (Exception ex)
            {
                CommonThings.HandleUnexpectedException(this, ex);
            }
            finally
            {
                Cursor = oldCursor;
            }
        }

        /// <summary>
        /// Pastes an old-style clipboard EMF. The metafile is re-recorded as in
        /// ClipboardPasteLayer, shrunk to fit the working page section when too large, and centred
        /// on it.
        /// </summary>
        private void ClipboardPasteMetafile()
        {
            Metafile mf = ClipboardHelper.GetMetaFileFromClipboard(Handle);
            MemoryStream stream = new MemoryStream();
            System.Windows.Forms.Cursor oldCursor = Cursor;
            Cursor = Cursors.WaitCursor;

            // This function must always be returned with owndraw=true, i.e. the Cursor
            // must also be changed in any case before the 'return' statement. 
            Graphics g = CreateGraphics();
            GraphicsUnit units = GraphicsUnit.Pixel;
            Metafile newMetafile = null;
            try
            {
                RectangleF metafileBounds = mf.GetBounds(ref units);
                newMetafile = new Metafile(stream, g.GetHdc(), metafileBounds, MetafileFrameUnit.Pixel);

                Graphics gr = Graphics.FromImage(newMetafile);
                gr.DrawImage(mf, metafileBounds);
                gr.Dispose();

                byte[] metafileData = stream.ToArray();

                // The size comes from WorkingPage.Section, so the image is centred on the working
                // page and not in a map rectangle.
                float w = WorkingPage.Section.Width;
                float h = WorkingPage.Section.Height;
                float mfh = mf.PhysicalDimension.Height;
                float mfw = mf.PhysicalDimension.Width;
                float ratioW = w / mfw;
                float ratioH = h / mfh;
                // The smaller of the two ratios decides the scale, so the image fits in both
                // directions, and the image is only ever shrunk. Example: a 200×100 section and a
                // 400×100 metafile give ratios 0.5 and 1, so the image becomes 200×50.
                float ratio = Math.Min(ratioW, ratioH);
                if (ratio < 1)
                {
                    mfh *= ratio;
                    mfw *= ratio;
                }
                // Centring puts equal margins on each side. For the example above: left 0, upper
                // (100−50)/2+50 = 75, right 200, lower 25. The int casts truncate fractional
                // margins.
                RECTANGLE imgRect = new RECTANGLE((int)((w - mfw) / 2), (int)((h - mfh) / 2 + mfh), (int)((w - mfw) / 2 + mfw), (int)((h - mfh) / 2));
                ImageElement image = WorkingPage.AddImage(CheckRectangle(imgRect), metafileData);
                image.TransparentColor = Color.Transparent;
            }
            catch (Exception ex)
            {
                CommonThings.HandleUnexpectedException(this, ex);
            }
            finally
            {
                if (newMetafile != null)
                {
                    newMetafile.Dispose();
                    newMetafile = null;
                }
                g.Dispose();
                stream.Close();
                stream.Dispose();
                mf.Dispose();
                Cursor = oldCursor;
            }
        }

        /// <summary>
        /// Pastes clipboard data as an OLE object anchored at the centre of the working page.
        /// </summary>
        private void ClipboardPasteOleObject()
        {
            System.Windows.Forms.Cursor oldCursor = Cursor;
            Cursor = Cursors.WaitCursor;
            try
            {
                IDataObject dataObject = Clipboard.GetDataObject();
                if (dataObject is System.Runtime.InteropServices.ComTypes.IDataObject oleDataObject)
                {
                    Size pageSize = WorkingPage.Section.Size;
                    // Integer division truncates the centre; a 2101×2970 section gives the point
                    // (1050, 1485).
                    _ = WorkingPage.AddOleObject(new Point(pageSize.Width / 2, pageSize.Height / 2), oleDataObject);
                }
            }
            catch (Exception ex)
            {
                CommonThings.HandleUnexpectedException(this, ex);
            }
            finally
            {
                Cursor = oldCursor;
            }
        }

        /// <summary>
        /// Inserts serialized layout elements into the working page and selects exactly the
        /// inserted ones.
        /// </summary>
        private void ClipboardPasteLayoutElements(byte[] bytes)
        {
            MemoryStream stream = new MemoryStream(bytes);
            System.Windows.Forms.Cursor oldCursor = Cursor;
            Cursor = Cursors.WaitCursor;

            try
            {
                LayoutElement[] inserted = WorkingPage.InsertElementsFromStream(stream);
                // A null or empty result leaves the current selection untouched; otherwise the
                // selection is cleared first, so only the pasted elements end up selected.
                if (inserted != null && inserted.Length > 0)
                {
                    ClearSelection();
                    for (int i = 0; i < inserted.Length; i++)
                    {
                        SelectElement(inserted[i].Key, true);
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != "Err_WrongProject")
                {
                    CommonThings.HandleUnexpectedException(this, ex);
                }
            }
            finally
            {
                stream.Close();
                stream.Dispose();
                Cursor = oldCursor;
            }
        }

        /// <summary>
        /// Decides whether text is a table and, if it is, fills a row-by-column grid with the
        /// cells. The text counts as a table when at least 75% of its lines contain a tab or a
        /// semicolon.
        /// </summary>
        private bool CheckForTableFormat(string text, out string[,] content)
        {
            int[] columnCount = new int[2];
            float lineCount = 0;
            float normSeparatorCount = 0;
            char usedSeparator = '\t';
            using (StringReader reader = new StringReader(text))
            {
                string line = reader.ReadLine();
                while (line != null)
                {
                    // A line with both a tab and a semicolon counts only as a tab line, and each
                    // line is counted once however many separators it has.
                    if (line.Contains("\t"))
                    {
                        columnCount[0]++;
                        normSeparatorCount++;
                    }
                    else if (line.Contains(";"))
                    {
                        columnCount[1]++;
                        normSeparatorCount++;
                    }
                    lineCount++;
                    line = reader.ReadLine();
                }
            }
            // Example: 4 lines, 3 of them with a tab, give 3/4 = 0.75. That is not below the
            // threshold, so the text is treated as a table.
            if (normSeparatorCount / lineCount < 0.75)
            {
                content = new string[0, 0];
                return false;
            }
            else
            {
                // Semicolon is the separator only when strictly more lines use it than tabs; a tie
                // keeps the tab.
                if (columnCount[1] > columnCount[0])
                {
                    usedSeparator = ';';
                }

                int x = 0;
                int y = 0;

                // Counting lines here splits on CRLF and bare LF breaks.
                string[] lines = text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                // The first pass sizes the grid: x is the widest row, and y counts only the lines
                // that split into at least one value, so blank lines add no rows.
                foreach (string line in lines)
                {
                    string[] values = splitLine(line, usedSeparator, '"');
                    x = Math.Max(x, values.Length);
                    if (values.Length > 0)
                    {
                        y++;
                    }
                }

                // Lines that produce no values are skipped again in the second pass, so the nextY
                // rows line up with y.
                content = new string[y, x];

                int nextY = 0;
                foreach (string line in lines)
                {
                    string[] values = splitLine(line, usedSeparator, '"');
                    if (values.Length != 0)
                    {
                        for (int nextX = 0; nextX < x; nextX++)
                        {
                            if (values.Length > nextX)
                            {
                                content[nextY, nextX] = values[nextX];
                            }
                            else
                            {
                                // Short rows are padded with empty strings. Rows "a;b;c" and "d"
                                // give [a,b,c] and [d,"",""].
                                content[nextY, nextX] = "";
                            }
                        }
                        nextY++;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Splits a line on the separator while treating text between marker characters as one
        /// field. A space marker means plain splitting with no marker handling.
        /// </summary>
        private string[] splitLine(string line, char separator, char textmarker)
        {
            string[] lineelements = null;
            if (textmarker == ' ')
            {
                lineelements = line.Split(separator);
            }
            else
            {
                ArrayList zElements = new ArrayList();
                string runvalue = "";
                bool marker = false;
                for (int i = 0; i < line.Length; i++)
                {
                    // A separator between markers is kept as text, so `"x;y";z` splits into x;y
                    // and z.
                    if (line[i] == separator)
                    {
                        if (!marker)
                        {
                            zElements.Add(runvalue);
                            runvalue = "";
                        }
                        else
                        {
                            runvalue += line[i];
                        }
                    }
                    else if (line[i] == textmarker)
                    {
                        // Marker characters are never copied into the value; they only toggle
                        // quoted mode. That means `a""b` yields ab.
                        marker = !marker;
                    }
                    else
                    {
                        runvalue += line[i];
                    }
                }
                // A trailing empty field is dropped, so "a;b;" gives [a,b] while "a;;b" keeps its
                // middle empty field. An empty line gives an empty array.
                if (runvalue != "")
                {
                    zElements.Add(runvalue);
                }
                string[] rString = new string[zElements.Count];
                for (int i = 0; i < zElements.Count; i++)
                {
                    rString[i] = (string)zElements[i];
                }
                lineelements = rString;
            }
            return lineelements;
        }
        #endregion


        #region Gruppieren & Löschen von Gruppen
        /// <summary>
        /// Reports whether the current selection can be grouped, using the same rules
        /// GroupSelectedObjects applies, so a caller can check before grouping.
        /// </summary>
        public CanGroupResult CanGroupSelectedObjects()
        {
            if (_Layout == null)
            {
                return CanGroupResult.NotInitialized;
            }

            if (ActiveMap != null)
            {
                // ActiveMap.WorkLayer is checked for null here, as in GroupSelectedObjects.
                if (ActiveMap.WorkLayer != null && ActiveMap.WorkLayer.Layer.Type == LayerType.Layout)
                {
                    Layer layoutLayer = ActiveMap.WorkLayer.Layer;
                    int[] layoutKeys = layoutLayer.SelectedKeys;
                    // On a map, the layout work layer needs at least two selected keys.
                    if (layoutKeys == null || layoutKeys.Length < 2)
                    {
                        return CanGroupResult.NoObjectsOnMapLayer;
                    }
                }
                else
                {
                    // With an active map, a null work layer or one that is not of Layout type both
                    // give WrongMapLayerType.
                    return CanGroupResult.WrongMapLayerType;
                }
            }
            else
            {
                int[] selectedKeys = GetKeysOfSelectedObjects();
                int tableCount = 0;

                for (int i = 0; i < selectedKeys.Length; i++)
                {
                    LayoutElement element = WorkingPage.Element(WorkingPage.GetElementIndex(selectedKeys[i]));
                    // tableCount counts the selected elements that are not TableElement, which are
                    // the ones GroupSelectedObjects would group.
                    if (!(element is TableElement))
                    {
                        tableCount += 1;
                    }
                }

                // Example: 3 selected with 1 table gives a count of 2, so OkButTableSkipped; 2
                // selected with 1 table gives a count of 1, so TableSkipped; no tables and at
                // least two elements gives OK.
                if (tableCount < 2)
                {
                    return CanGroupResult.TableSkipped;
                }
                else if (selectedKeys.Length > tableCount)
                {
                    return CanGroupResult.OkButTableSkipped;
                }
            }

            return CanGroupResult.OK;
        }

        /// <summary>
        /// Groups the selected objects
        /// </summary>
        public void GroupSelectedObjects()
        {
            // Groups the selection on the map's layout work layer or, when there is no active map,
            // the non-table elements on the working page. Afterwards the new group is the only
            // selected element.
            if (_Layout == null)
            {
                return;
            }

            if (ActiveMap != null)
            {
                if (ActiveMap.WorkLayer != null && ActiveMap.WorkLayer.Layer.Type == LayerType.Layout)
                {
                    Layer layoutLayer = ActiveMap.WorkLayer.Layer;
                    int[] layoutKeys = layoutLayer.SelectedKeys;
                    // With fewer than two selected keys on the map layer nothing changes;
                    // CanGroupSelectedObjects reports this case as NoObjectsOnMapLayer.
                    if (layoutKeys != null && layoutKeys.Length > 1)
                    {
                        // Deselecting the members inside BeginSelection and EndSelection batches
                        // the change. The selection then ends up holding just the new group.
                        layoutLayer.BeginSelection();
                        for (int i = 0; i < layoutKeys.Length; i++)
                        {
                            layoutLayer.SelectObjectByKey(layoutKeys[i], false);
                        }
                        GroupElement newEle = ActiveMap.WorkLayer.Layer.GroupElements(layoutKeys);
                        layoutLayer.SelectObjectByKey(newEle.Key, true);
                        layoutLayer.EndSelection();
                    }
                }
            }
            else
            {
                // Page path: every selected element is deselected first, and tables are filtered
                // out before grouping.
                int[] keys = GetKeysOfSelectedObjects();
                if (keys != null && keys.Length > 0)
                {
                    BeginLayoutSelection();
                    for (int i = 0; i < keys.Length; i++)
                    {
                        SelectElement(keys[i], false);
                    }
                    List<int> toGroup = new List<int>();
                    for (int i = 0; i < keys.Length; i++)
                    {
                        LayoutElement element = WorkingPage.Element(WorkingPage.GetElementIndex(keys[i]));
                        if (!(element is TableElement))
                        {
                            toGroup.Add(keys[i]);
                        }
                    }
                    // With fewer than two groupable elements nothing is grouped; the previous
                    // selection is restored and the layout selection ended before returning.
                    if (toGroup.Count < 2)
                    {
                        for (int i = 0; i < keys.Length; i++)
                        {
                            SelectElement(keys[i], true);
                        }
                        EndLayoutSelection();
                        return;
                    }
                    // A null group leaves nothing selected, because the members were already
                    // deselected.
                    GroupElement newEle = WorkingPage.GroupElements(toGroup.ToArray());
                    if (newEle != null)
                    {
                        SelectElement(newEle.Key, true);
                    }
                    EndLayoutSelection();
                }
            }
        }

        /// <summary>
        /// UnGroups All Selected Groups on Object Level
        /// </summary>
        public void UnGroupSelectedObjects()
        {
            // Dissolves each selected group and selects the released children. Non-group elements
            // in the selection are ignored.
            if (_Layout == null)
            {
                return;
            }

            // elementsToBeEmptied holds the groups found in the selection, and unGroupedElements
            // collects the child keys that UnGroup returns, to be reselected later.
            ArrayList unGroupedElements = new ArrayList();
            ArrayList elementsToBeEmptied = new ArrayList();
            if (ActiveMap != null)
            {
                if (ActiveMap.WorkLayer != null && ActiveMap.WorkLayer.Layer.Type == LayerType.Layout)
                {
                    Layer layoutLayer = ActiveMap.WorkLayer.Layer;
                    // Ungrouping runs in a transaction named "TA_UnGroupElements"; any exception
                    // rolls it back and is rethrown.
                    layoutLayer.StartTransaction("TA_UnGroupElements");
                    try
                    {
                        int[] keys = layoutLayer.SelectedKeys;
                        if (keys != null && keys.Length > 0)
                        {
                            layoutLayer.BeginSelection();
                            for (int i = 0; i < keys.Length; i++)
                            {
                                // Groups are collected before any is dissolved, so the walk over
                                // the selected keys finishes before deselection and UnGroup change
                                // the layer.
                                LayoutElement ele = layoutLayer.SearchObjectLayerElement(keys[i]);
                                if (ele is GroupElement)
                                {
                                    elementsToBeEmptied.Add(ele);
                                }
                            }
                            for (int i = 0; i < elementsToBeEmptied.Count; i++)
                            {
                                GroupElement ele = (GroupElement)elementsToBeEmptied[i];
                                layoutLayer.SelectObjectByKey(ele.Key, false);
                                // Each group is deselected before it is dissolved, and the keys
                                // UnGroup returns are queued for reselection.
                                int[] children = ele.UnGroup();
                                for (int j = 0; j < children.Length; j++)
                                {
                                    unGroupedElements.Add(children[j]);
                                }
                            }
                            layoutLayer.EndSelection();
                        }
                        layoutLayer.CommitTransaction();
                    }
                    catch
                    {
                        layoutLayer.RollbackTransaction();
                        throw;
                    }
                    // The children are selected only after a successful commit; after a rollback
                    // the exception leaves this method before reaching this point.
                    layoutLayer.BeginSelection();
                    for (int i = 0; i < unGroupedElements.Count; i++)
                    {
                        layoutLayer.SelectObjectByKey((int)unGroupedElements[i], true);
                    }
                    layoutLayer.EndSelection();
                }
            }
            else
            {
                // Page path: the same collect, deselect, ungroup and reselect steps, on _Layout's
                // transaction and WorkingPage.
                _Layout.StartTransaction("TA_UnGroupElements");
                try
                {
                    for (int i = 0; i < SelectedObjectCount; i++)
                    {
                        LayoutElement element = WorkingPage.SearchElement(_SelectedObjectKeys[i]);
                        // Only elements found on the working page whose Type is Group are
                        // dissolved; keys that SearchElement cannot resolve are skipped.
                        if (element != null && element.Type == RgLayoutElementType.Group)
                        {
                            elementsToBeEmptied.Add(element);
                        }
                    }

                    for (int i = 0; i < elementsToBeEmptied.Count; i++)
                    {
                        GroupElement item = (GroupElement)elementsToBeEmptied[i];
                        SelectElement(item.Key, false);
                        int[] children = item.UnGroup();
                        for (int j = 0; j < children.Length; j++)
                        {
                            unGroupedElements.Add(children[j]);
                        }
                    }
                    _Layout.CommitTransaction();
                }
                catch
                {
                    _Layout.RollbackTransaction();
                    throw;
                }
                BeginLayoutSelection();
                for (int i = 0; i < unGroupedElements.Count; i++)
                {
                    SelectElement((int)unGroupedElements[i], true);
                }
                EndLayoutSelection();
            }
        }
        #endregion

        #region Paste Format Copy
        /// <summary>
        /// Saves the format attributes of the selected object
        /// </summary>
        public void SaveAttributesOfSelectedObjects()
        {
            // get all current attributes of selection to be pasted later
            PasteFormat_GetAttributes(out _PasteFormat_Brush, out _PasteFormat_Pen, out _PasteFormat_Font, out _PasteFormat_Symbol, out _PasteFormat_Shadow);
        }
        #endregion

        #region Wrap Methods
        /// <summary>
        /// Hides UserControl.Cursor and forwards to pictLayout. Every wait cursor set in this file
        /// therefore appears on pictLayout and not on the control's own surface.
        /// </summary>
        public new System.Windows.Forms.Cursor Cursor
        {
            get
            {
                return pictLayout.Cursor;
            }
            set
            {
                pictLayout.Cursor = value;
            }
        }

        /// <summary>
        /// Exposes the pictLayout control itself.
        /// </summary>
        public Control DisplayControl
        {
            get { return pictLayout; }
        }
        #endregion

        #region Public Methods

        public bool IsTextBoxFocused
        {
            get
            {
                // Checks whether any of the three inline editors is visible. It looks only at
                // Visible, so a visible editor counts even when it does not have keyboard focus.
                return _TextBox.Visible || _LegendItemTextBox.Visible || _TableTextBox.Visible;
            }
        }

        /// <summary>
        /// Closes all three inline editors; the text editor is reset with false.
        /// </summary>
        public void ResetEditModeTextbox()
        {
            ResetEditingTextbox(false);
            ResetLegendItemTextBox();
            ResetTableTextBox();
        }

        /// <summary>
        /// Both flags only read the _NorthArrowSelected and _MapScaleSelected fields.
        /// </summary>
        public bool IsNorthArrowSelected { get { return _NorthArrowSelected; } }
        public bool IsMapScaleSelected { get { return _MapScaleSelected; } }

        /// <summary>
        /// A plain stored flag; setting it does nothing else here, not even trigger a redraw.
        /// </summary>
        public bool DrawControlBorderAndShadow
        {
            get { return _DrawControlBorderAndShadow; }
            set { _DrawControlBorderAndShadow = value; }
        }
        #endregion
    }
}
