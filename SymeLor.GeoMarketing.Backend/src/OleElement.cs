/*
 * Holds one embedded OLE object as a layout or map-layer element, with the object's data kept in a
 * project resource named by _resourceKey. The binary and XML constructors read an as-icon flag and
 * an integer resource id, can remap the id through a key rewrite table, then load the object from
 * that resource's stream. Every constructor subscribes RedrawMe to the object's RedrawNeeded
 * event, so changes inside the object raise change events. The object is drawn on screen, exported
 * to PDF in tiles, and drawn, indexed and hit-tested on map layers. StoreTo and Export write the
 * flag and the integer key after the base data, while StoreTo, CreateXml and PrepareExport save
 * the object before saving its resource.
 */
namespace SymeLor.GeoMarketing.Backend
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Xml;

    using Infragistics.Documents.Reports.Graphics;
    using Point = System.Drawing.Point;
    using Color = System.Drawing.Color;
    using Infragistics.Documents.Reports.Utils;

    using SymeLor.GeoMarketing.Backend.Renderers;
    using SymeLor.GeoMarketing.Interfaces;
    using SymeLor.GeoMarketing.LowLevelBackend;
    using SymeLor.GeoMarketing.Shared;

    using IGraphics = Infragistics.Documents.Reports.Graphics.IGraphics;

    /// <summary>
    /// OLE object is a Layout element containing one OLE object.
    /// </summary>
    public class OleElement : FilledLayoutElement, IOleElement
    {
        /// <summary>
        /// Set in every constructor; Dispose disposes it and sets it to null.
        /// </summary>
        private OleObject _oleObject;
        /// <summary>
        /// XML stores this full string, but the binary formats store only its integer part
        /// (Tools.GetIntKey) and rebuild the string with Tools.CreateResourceKey for the Ole type.
        /// </summary>
        private string _resourceKey; // id of OLE Object in resource list

        /// <summary>
        /// Initializes a new instance of the OleElement class. CAUTION: Even a new entity is initialized from memory which has been previously stored to from.
        /// </summary>
        public OleElement(ProjectMember owner, Page page, GroupElement group, BinaryReader br, long offset)
            : base(owner, page, group, br, LayoutElementType.LE_OLE, offset)
        {
            // The read order must match StoreTo: the as-icon flag first, then the integer resource
            // id, both right after the base class's data.
            bool asIcon = br.ReadBoolean();
            _resourceKey = Tools.CreateResourceKey(ProjectResourceType.Ole, br.ReadInt32());

            // The object's bytes come from this project resource, so the resource must exist
            // before the element is loaded.
            IEmbeddedResource resource = _owner.Project.GetResource(_resourceKey);
            _oleObject = OleObject.LoadEmbeddedObject(resource.ResourceStream, asIcon);
            // The loaded object can now report its own changes through RedrawMe.
            _oleObject.RedrawNeeded += RedrawMe;
        }

        
        /// <summary>
        /// Initializes a new instance of the OleElement class. CAUTION: Even a new entity is initialized from memory which has been previously stored to from.
        /// </summary>
        public OleElement(ProjectMember owner, Page page, GroupElement group, BinaryReader br, long offset, Dictionary<int, int> keyRewriteTable)
            : base(owner, page, group, br, LayoutElementType.LE_OLE, offset)
        {
            bool asIcon = br.ReadBoolean();
            int resKey = br.ReadInt32();
            // Ids found in the table are replaced; for example, stored id 5 with an entry 5→9
            // loads resource 9. Ids not in the table are used unchanged.
            if (keyRewriteTable.ContainsKey(resKey))
            {
                resKey = keyRewriteTable[resKey];
            }

            _resourceKey = Tools.CreateResourceKey(ProjectResourceType.Ole, resKey);

            IEmbeddedResource resource = _owner.Project.GetResource(_resourceKey);
            _oleObject = OleObject.LoadEmbeddedObject(resource.ResourceStream, asIcon);
            _oleObject.RedrawNeeded += RedrawMe;
        }


        /// <summary>
        /// Builds the element from an object that is already loaded and an existing resource key,
        /// so nothing is read from the project here.
        /// </summary>
        public OleElement(
            ProjectMember owner,
            Page page,
            GroupElement group,
            int key,
            RECTANGLE rect,
            OleObject oleObj,
            string resKey,
            int unsortedIndex)
            : base(owner, page, group, LayoutElementType.LE_OLE, rect, key, unsortedIndex)
        {
            _oleObject = oleObj;
            _oleObject.RedrawNeeded += RedrawMe;
            // Half-transparent white (alpha 128) is the fill that Draw paints under the OLE
            // picture.
            _brush.Foreground = Color.FromArgb(128, Color.White);
            _resourceKey = resKey;
        }

        /// <summary>
        /// Initializes a new OLE object from XML.
        /// </summary>
        public OleElement(XmlElement element, ProjectMember owner, Page page, GroupElement group, Dictionary<int, int> keyRewriteTable)
            : base(element, owner, page, group, LayoutElementType.LE_OLE)
        {
            // The flag is false when the attribute is absent.
            bool asIcon = XmlTools.ParseBooleanAttribute(element, "asIcon", false);
            _resourceKey = element.GetAttribute("resourceId");

            // The integer form is needed only for the rewrite lookup; without a rewrite, the key
            // string from the XML is used as read.
            int resKey = Tools.GetIntKey(_resourceKey);

            // A null table skips remapping. A hit rebuilds the key string from the new id.
            if ((keyRewriteTable != null) && keyRewriteTable.ContainsKey(resKey))
            {
                resKey = keyRewriteTable[resKey];
                _resourceKey = Tools.CreateResourceKey(ProjectResourceType.Ole, resKey);
            }

            IEmbeddedResource resource = _owner.Project.GetResource(_resourceKey);
            _oleObject = OleObject.LoadEmbeddedObject(resource.ResourceStream, asIcon);
            _oleObject.RedrawNeeded += RedrawMe;
        }

        /// <summary>
        /// Moves the element inside a named transaction so that the change can be undone.
        /// </summary>
        public void SetRectangle(RECTANGLE r)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }
            
            Transaction t = _owner.StartAndGetTransaction("TA_ChangeElementPosition");

            try
            {
                _owner.WriteLock(t);
                // The snapshot is taken before the rectangle changes, so undo restores the old
                // bounds.
                t.SaveObjectMemento(this);
                SetBoundingRectangle(r);
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Draws in two passes over the same box: a fill and shadow first, then the OLE picture,
        /// then the frame with pen 0. Because the frame comes last, it stays above the picture.
        /// </summary>
        protected internal override void Draw(DrawManager drawManager, DrawManagerBuffer dmBuffer, RECTANGLE clipBox, LayoutDisplayContext dc, bool directDraw, bool drawInteractiveExtras, Page activePage)
        {
            drawManager.ClearObject(dmBuffer);
            drawManager.LayerType = LayerType.Background;

            drawManager.InitBrushes(1);
            drawManager.SetupBrush(0, _brush);
            drawManager.InitShadows(1);
            drawManager.SetupShadow(0, _shadow);

            drawManager.AddLayoutBox(_rect, dmBuffer);
            drawManager.EndPart(dmBuffer);
            
            drawManager.DrawObjectShadow(0, 0, 0, dmBuffer);
            drawManager.DrawObject(-1, -1, 0, dmBuffer);

            drawManager.DrawLayoutOleObject(_oleObject, _rect);

            drawManager.InitPens(1);
            drawManager.SetupPen(0, _pen);

            // The buffer is cleared and the box added again because the frame is drawn as a
            // separate object.
            drawManager.ClearObject(dmBuffer);
            drawManager.AddLayoutBox(_rect, dmBuffer);
            drawManager.EndPart(dmBuffer);
            drawManager.DrawObject(0, -1, -1, dmBuffer);
        }

        #region export

        /// <summary>
        /// Renders the OLE object into bitmaps at mapDpi and places each one in the PDF, tile by
        /// tile. Each tile is at most 2048 pixels on a side.
        /// </summary>
        protected internal override void DrawPdf(IGraphics igraphics, Page activePage, int mapDpi, FileBuffer fileBuffer, EventProgressParam epp)
        {
            epp.FireStep();

            if (epp.Cancelled) 
                return;

            RectangleF layoutRect = DrawPdf_Before(igraphics, fileBuffer, mapDpi);

            igraphics.SaveState();
            const int blockSize = 2048;

            // Converts the layout size from PDF points (72 per inch) to pixels. For example, 144
            // pt at 300 dpi gives 600 pixels.
            int width = (int)Math.Round(layoutRect.Width / 72f * mapDpi);
            int height = (int)Math.Round(layoutRect.Height / 72f * mapDpi);

            LayoutDisplayContext outerClipBox = new LayoutDisplayContext();
            // Maps the whole layout rectangle onto the full pixel area, so that each pixel tile
            // can be converted back to layout coordinates.
            outerClipBox.Init(_rect, new RECTANGLE(0, 0, width, height), 1f);
            
            // Tiles run in both directions. For example, a width of 5000 gives tiles at 0, 2048
            // and 4096, with widths 2048, 2048 and 904.
            for (int bottomOfs = 0; bottomOfs < height; bottomOfs += blockSize)
            {
                for (int leftOfs = 0; leftOfs < width; leftOfs += blockSize)
                {
                    epp.FireStep();

                    // Cancellation is checked before every tile, and the method returns at once.
                    if (epp.Cancelled)
                        return;

                    int blockWidth = Math.Min(width - leftOfs, blockSize);
                    int blockHeight = Math.Min(height - bottomOfs, blockSize);

                    RECTANGLE outerClipBlockBox = outerClipBox.ToLayout(new RECTANGLE(leftOfs, bottomOfs, leftOfs + blockWidth, bottomOfs + blockHeight));
                    // The tile's layout box is converted to PDF coordinates for the page, so the
                    // bitmap is placed at its own slice of the element.
                    RectangleF blockLayoutRect = PdfHelper.ToPdfCoords(outerClipBlockBox, (IPage)_page);
                    
                    LayoutDisplayContext ldc = new LayoutDisplayContext();
                    // Each tile gets its own context that maps its layout box onto a pixel area
                    // the size of the tile. The DrawManager therefore draws only that slice of
                    // _rect.
                    ldc.Init(outerClipBlockBox, new RECTANGLE(0, 0, blockWidth, blockHeight), 1f);

                    using (DrawManager dm = new DrawManager(ldc, blockWidth, blockHeight, mapDpi, Backend.CacheManager, true))
                    {
                        dm.SetMainPixelClip(new RECTANGLE(0, 0, blockWidth, blockHeight));

                        dm.DrawLayoutOleObject(_oleObject, _rect);

                        // The tile bitmap is disposed once it has been drawn into the PDF.
                        using (Bitmap image = dm.Result)
                        {
                            PdfHelper.DrawImage(image, igraphics, blockLayoutRect, Color.Transparent, 1.0f, mapDpi, fileBuffer, true);
                        }
                    }
                }
            }

            igraphics.RestoreState();

            DrawPdf_After(layoutRect, igraphics, activePage, mapDpi, fileBuffer);

            // Progress advances by one per element, while FireStep is called once at the start and
            // once per tile.
            epp.Progress.Value++;
        }

        #endregion

        /// <summary>
        /// Activates the object in the window hwnd, at the element's rectangle converted to pixels
        /// through ldc. This runs under a read lock in an unnamed transaction.
        /// </summary>
        public void ActivateObject(IntPtr hwnd, LayoutDisplayContext ldc)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }
            
            Transaction t = _owner.StartAndGetTransaction(null);

            try
            {
                _owner.ReadLock(t);
                _oleObject.Activate(hwnd, ldc.FromLayoutToClipBoxPixel(Rectangle), "", _owner.Name);
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// State of Graphical element for undo and redo operations
        /// </summary>
        private class Memento : IMemento
        {
            /// <summary>
            /// These fields are filled by CreateMemento and applied back by RestoreState.
            /// </summary>
            public PenDescription Pen;
            public BrushDescription Brush;
            public ShadowDescription Shadow;
            
            public RECTANGLE Position;
            public GroupElement Group;

            public string Hyperlink;

            public int MemorySize
            {
                get
                {
                    // A fixed figure is reported; it is not computed from the fields.
                    return 224;
                }
            }
        }

        /// <summary>
        /// The pen is cloned, so later changes to the element's pen object do not alter the
        /// snapshot. The other fields are assigned directly.
        /// </summary>
        public override IMemento CreateMemento()
        {
            Memento m = new Memento();
            m.Pen = _pen.Clone();
            m.Brush = _brush;
            m.Shadow = _shadow;
            m.Position = _rect;
            m.Group = _group;
            m.Hyperlink = _hyperlink;

            return m;
        }

        public override void RestoreState(IMemento memento)
        {
            // A memento created by another class fails this cast with an InvalidCastException.
            Memento m = (Memento)memento;
            _pen = m.Pen;
            _brush = m.Brush;
            _shadow = m.Shadow;
            _rect = m.Position;
            _group = m.Group;
            _hyperlink = m.Hyperlink;
        }

        /// <summary>
        /// Skips objects the layer hides. Otherwise the renderer sets the symbol attributes, the
        /// map rectangle is projected and transformed to device coordinates, and the box, its
        /// shadow, the OLE picture and the outline are drawn in that order.
        /// </summary>
        protected internal override void ObjLayer_Draw(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml)
        {
            if (!ml.IsObjectVisible_Impl(_unsortedIndex))
            {
                return;
            }

            drawManager.LayerType = LayerType.Background;

            ObjectRenderer rp = (ObjectRenderer)ml.ActiveRenderer;

            rp.InitAttributes(drawManager, _unsortedIndex, this); // reads all symbol attributes

            drawManager.ClearObject(dmBuffer);

            IProjection proj = drawManager.Projection; 

            RectF rectOle = GetMapRectangle(proj);
            Transformation tf = drawManager.Transformation;
            RectF r = tf.ApplyForward(rectOle, true);
            
            drawManager.AddLayoutBox(r, dmBuffer);
            drawManager.DrawObjectShadow(0, 0, 0, dmBuffer);
            drawManager.DrawObject(-1, -1, 0, dmBuffer);

            drawManager.DrawLayoutOleObject(_oleObject, new RECTANGLE(r));

            drawManager.DrawObject(0, -1, -1, dmBuffer);
        }

        /// <summary>
        /// Builds the same device box as ObjLayer_Draw but draws the given id into it instead of
        /// the picture. Unlike ObjLayer_Draw, it does not check visibility first.
        /// </summary>
        protected internal override void ObjLayer_DrawIndex(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml, int id)
        {
            drawManager.LayerType = LayerType.Background;

            ObjectRenderer rp = (ObjectRenderer)ml.ActiveRenderer;

            rp.InitAttributes(drawManager, _unsortedIndex, this); // reads all symbol attributes

            drawManager.ClearObject(dmBuffer);
            
            IProjection proj = drawManager.Projection;

            RectF rectOle = GetMapRectangle(proj);
            Transformation tf = drawManager.Transformation;
            RectF r = tf.ApplyForward(rectOle, true);

            drawManager.AddLayoutBox(r, dmBuffer);

            drawManager.DrawObjectID(0, id, dmBuffer);
        }

        protected internal override bool ObjLayer_IsInsideRegion(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml)
        {
            RECTANGLE r = _rect;
            // Only the centre of _rect is tested, using integer division; for example, Left 10 and
            // Right 21 give x = 15.
            Point p = new Point((r.Left + r.Right) / 2, (r.Top + r.Bottom) / 2);

            return drawManager.GeoPointInsideRegion(p);
        }

        /// <summary>
        /// [INTERNAL USE]
        /// Gets size of memory required to store.
        /// </summary>
        /// <returns></returns>
        internal override int GetStorageSize()
        {
            // Must match what StoreTo writes after the base data: one bool (1 byte) and one int (4
            // bytes).
            return base.GetStorageSize()
                + sizeof(bool)
                + sizeof(int);
        }

        /// <summary>
        /// [INTERNAL USE]
        /// Stores this object to the specified stream.
        /// </summary>
        /// <param name="bw">BinaryWriter</param>
        internal override void StoreTo(BinaryWriter bw, long offset)
        {
            base.StoreTo(bw, offset);

            bw.Write(_oleObject.AsIcon);

            bw.Write(Tools.GetIntKey(_resourceKey));

            // The object is saved into its resource before the resource itself is saved, so the
            // stored resource holds the current object data.
            _oleObject.Save();
            _owner.Project.GetResource(_resourceKey).Save();
        }

        /// <summary>
        /// With a renderer, the base Export is used; otherwise the base data is stored at
        /// _writeBackInternalOffset. Both paths then append the same flag and key as StoreTo, but
        /// neither saves the object or its resource.
        /// </summary>
        internal override void Export(BinaryWriter bw, ObjectRenderer objRenderer)
        {
            if (objRenderer != null)
            {
                base.Export(bw, objRenderer);
            }
            else
            {
                base.StoreTo(bw, _writeBackInternalOffset);
            }

            bw.Write(_oleObject.AsIcon);

            bw.Write(Tools.GetIntKey(_resourceKey));
        }

        /// <summary>
        /// [INTERNAL USE]
        /// Stores this object in a XmlDocument.
        /// </summary>
        internal override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, ObjectRenderer objRenderer, LayoutExportCoverage coverage, Dictionary<IBackendRenderer, object> rendererHints)
        {
            XmlElement element = base.CreateXml(xmlDoc, saveBlocks, objRenderer, coverage, rendererHints);

            // The constructor that reads XML reads this full key string back.
            element.SetAttribute("resourceId", _resourceKey);
            element.SetAttribute("asIcon", XmlTools.Format(_oleObject.AsIcon));

            // The object and its resource are saved only when blocks are saved.
            if (saveBlocks)
            {
                _oleObject.Save();
                _owner.Project.GetResource(_resourceKey).Save();
            }

            return element;
        }

        /// <summary>
        /// Saves the object and its resource, then writes the resource to the stream the first time
        /// its key is seen in this export. Returns the element's storage size.
        /// </summary>
        internal override int PrepareExport(Stream stream, ObjectOrderDictionary exportedKeyTable, 
            LayoutExportCoverage coverage, Dictionary<IBackendRenderer, object> rendererList, 
            ObjectRenderer objRenderer, List<IProjectMember> exportedMembers, ref bool projectDependent)
        {
            _oleObject.Save();
            IEmbeddedResource res = _owner.Project.GetResource(_resourceKey);
            res.Save();

            // if resource not exported allready
            if (exportedKeyTable != null && !exportedKeyTable.ContainsKey(_resourceKey))
            {
                // If the table is null, no resource data is written.
                Project project = (Project)_owner.Project;
                project.ExportResource(_resourceKey, stream);
                // Only the key's presence matters; the value is never read here.
                exportedKeyTable[_resourceKey] = null;
                exportedMembers.Add(project.GetResource(_resourceKey));
            }

            return GetStorageSize();
        }

        internal override void DeleteData(bool deletingLayout)
        {
            // Removes the resource member from the project, so the element's OLE data is deleted
            // with it.
            if (_resourceKey != null)
            {
                _owner.Project.DeleteMember(_resourceKey);
            }
        }

        protected internal override void Dispose()
        {
            // A second call returns here; the object is disposed only once, and before the base
            // class.
            if (_disposed)
            {
                return;
            }

            _oleObject.Dispose();
            _oleObject = null;

            base.Dispose();
        }

        private void RedrawMe()
        {
            // A Layout owner gets an event for the element itself. Any other owner is treated as a
            // Layer, and the event carries the object's unsorted index, sorted index and key.
            if (_owner is SymeLor.GeoMarketing.Backend.Layout)
            {
                EventHub.FireEvent(null, this, EventHub.EventType.OleDataChanged, true);
            }
            else // _owner is Layer
            {
                EventHub.ObjectRange r = new EventHub.ObjectRange(UnsortedIndex, ((Layer)_owner).UnsortedIndexToSortedIndex_Impl(UnsortedIndex), ((Layer)_owner).UnsortedIndexToKey_Impl(UnsortedIndex));
                EventHub.FireEvent(null, _owner, EventHub.EventType.OleDataChanged, true, r);
            }

            // A generic commit event follows in both cases.
            Backend.FireGenericCommitEvent(true);
        }

        internal override void GetUsedResources(Dictionary<string, bool> usedResourceKeys)
        {
            // A key already seen means another element shares the resource. This element then
            // switches to a duplicate of it, so the two no longer share data.
            if (usedResourceKeys.ContainsKey(_resourceKey))
            {
                // Resource is used twice or more, so we must duplicate the resource, before it is used
                // Note that we do not need to duplicate any "sub-resources", as the whole import process here
                // is graph-based (DFS, postorder). This means at this they all have been handled already
                _resourceKey = ((Project)_owner.Project).DuplicateResource(_resourceKey);

                // The new key is saved at once when the owner is not open.
                if (!_owner.IsOpen)
                {
                    _owner.Save();
                }
            }

            // The key now in use is the one recorded, which after duplication is the new one.
            usedResourceKeys[_resourceKey] = true;
        }
    }
}
