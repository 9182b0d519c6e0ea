/*
 * Represents an image from one of the project's embedded resources, placed either on a page or on
 * an object layer. The image can be loaded from binary storage or XML, or created from a resource.
 * Property reads go through Read, which takes the owner's read lock. Property writes go through
 * Write, which takes the write lock, saves a memento for undo and fires events before and after
 * the change. On an object layer, ImageToGeo gives an affine pixel-to-geo mapping, fitted to the
 * anchors by FitAffine and Solve3 or taken from the rectangle. GeoCorners turns that mapping into
 * corners for drawing, hit regions, index drawing and bounds. WriteData must keep the same field
 * order as the binary constructor and the same byte count as GetStorageSize.
 */
namespace SymeLor.GeoMarketing.Backend
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Xml;

    using SymeLor.GeoMarketing.Backend.Renderers;
    using SymeLor.GeoMarketing.Interfaces;
    using SymeLor.GeoMarketing.LowLevelBackend;
    using SymeLor.GeoMarketing.Shared;

    using IGraphics = Infragistics.Documents.Reports.Graphics.IGraphics;

    /// <summary>
    /// An image held by an embedded resource of the project, on a page or as an object of an
    /// object layer. The image can be drawn with transparency, with one colour made transparent
    /// and one colour replaced by another. On an object layer its rectangle holds its geo centre
    /// and its size on the ground, and with rubbersheeting anchors (image pixel to geo point) the
    /// image is laid onto the map by the affine mapping that fits the anchors best.
    /// </summary>
    public class ImageElement : FilledLayoutElement, IImageElement
    {
        /// <summary>
        /// Null means the element has no image: Resource then returns null, nothing is drawn and
        /// the key is left out of XML, export and used resources.
        /// </summary>
        private string _resourceKey;
        /// <summary>
        /// Defaults to 255, the largest byte value, and goes unchanged to the draw manager and to
        /// SettingsAsSymbol.
        /// </summary>
        private byte _alpha = 255;
        private Color _transparentColor = Color.Transparent;
        /// <summary>
        /// When source and target colours are equal, SettingsAsSymbol reports the original colours,
        /// so Transparent for both means no recolouring.
        /// </summary>
        private Color _sourceColor = Color.Transparent;
        private Color _targetColor = Color.Transparent;
        private bool _usesRubbersheeting;
        /// <summary>
        /// Kept non-null by every constructor, by the anchor setter and by the cloned array in each
        /// memento.
        /// </summary>
        private RubbersheetingAnchor[] _anchors = new RubbersheetingAnchor[0];
        /// <summary>
        /// Its setter writes the field directly, with no transaction, event or memento, and Memento
        /// does not hold it, so undo leaves it unchanged.
        /// </summary>
        private bool _showAnchorsInEditor;

        /// <summary>
        /// Reads the element's own fields after the base part, in exactly the order WriteData
        /// writes them; any change to one side must be made to the other and to GetStorageSize.
        /// </summary>
        public ImageElement(ProjectMember owner, Page page, GroupElement group, BinaryReader br, long offset)
            : base(owner, page, group, br, LayoutElementType.Image, offset)
        {
            // The resource key is stored as an integer and turned back into a string key here, the
            // reverse of Tools.GetIntKey in WriteData.
            _resourceKey = Tools.CreateResourceKey(ProjectResourceType.EmbeddedResource, br.ReadInt32());
            _alpha = br.ReadByte();
            _transparentColor = Color.FromArgb(br.ReadInt32());
            _sourceColor = Color.FromArgb(br.ReadInt32());
            _targetColor = Color.FromArgb(br.ReadInt32());
            _usesRubbersheeting = br.ReadBoolean();
            _showAnchorsInEditor = br.ReadBoolean();
            // The anchor count comes straight from the stream; a negative count makes the array
            // creation throw.
            _anchors = new RubbersheetingAnchor[br.ReadInt32()];
            for (int i = 0; i < _anchors.Length; i++)
            {
                // Each anchor takes 16 bytes: two Int32 values for the geo point, then two Single
                // values for the image pixel.
                _anchors[i].GeoAnchor = new Point(br.ReadInt32(), br.ReadInt32());
                _anchors[i].ImageAnchor = new PointF(br.ReadSingle(), br.ReadSingle());
            }
        }

        /// <summary>
        /// Missing attributes fall back to defaults: no resource, alpha 255, Transparent colours
        /// and both flags false.
        /// </summary>
        public ImageElement(XmlElement element, ProjectMember owner, Page page, GroupElement group)
            : base(element, owner, page, group, LayoutElementType.Image)
        {
            _resourceKey = XmlTools.GetStringAttribute(element, "resource", null);
            _alpha = (byte)XmlTools.ParseIntAttribute(element, "alpha", 255);
            _transparentColor = XmlTools.ConvertColor(XmlTools.GetStringAttribute(element, "transparentColor", XmlTools.ConvertColor(Color.Transparent)));
            _sourceColor = XmlTools.ConvertColor(XmlTools.GetStringAttribute(element, "sourceColor", XmlTools.ConvertColor(Color.Transparent)));
            _targetColor = XmlTools.ConvertColor(XmlTools.GetStringAttribute(element, "targetColor", XmlTools.ConvertColor(Color.Transparent)));
            _usesRubbersheeting = XmlTools.ParseBooleanAttribute(element, "rubbersheeting", false);
            _showAnchorsInEditor = XmlTools.ParseBooleanAttribute(element, "showAnchors", false);
            List<RubbersheetingAnchor> anchors = new List<RubbersheetingAnchor>();
            // Each child "anchor" element becomes one anchor in document order; a missing geo or
            // image attribute falls back to "0;0".
            foreach (XmlElement anchor in element.SelectNodes("anchor"))
            {
                anchors.Add(new RubbersheetingAnchor(XmlTools.ConvertPoint(XmlTools.GetStringAttribute(anchor, "geo", "0;0")),
                                                     XmlTools.ConvertPointF(XmlTools.GetStringAttribute(anchor, "image", "0;0"))));
            }
            _anchors = anchors.ToArray();
        }

        /// <summary>
        /// A new image from a resource gets an invisible pen and a transparent brush foreground, so
        /// only the image shows in its box; the colours keep their defaults and there are no
        /// anchors.
        /// </summary>
        public ImageElement(ProjectMember owner, Page page, GroupElement group, int key, RECTANGLE rect, EmbeddedResource resource, int unsortedIndex)
            : base(owner, page, group, LayoutElementType.Image, rect, key, unsortedIndex)
        {
            _resourceKey = resource.Key;
            _pen = PenDescription.CreateInvisible();
            _brush.Foreground = Color.Transparent;
        }

        /// <summary>
        /// The key of the embedded resource that holds the image data.
        /// </summary>
        internal string ResourceKey
        {
            get { return _resourceKey; }
            set { _resourceKey = value; }
        }

        /// <summary>
        /// Runs a getter under the owner's read lock inside an unnamed transaction. Every
        /// StartAndGetTransaction is matched by CommitTransaction in finally, and a failing getter
        /// is also rolled back before the exception is rethrown.
        /// </summary>
        private T Read<T>(Func<T> get)
        {
            if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }
            Transaction ta = _owner.StartAndGetTransaction(null);
            try
            {
                _owner.ReadLock(ta);
                return get();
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
        /// Changes the element inside a transaction, with undo and the given change event around it.
        /// </summary>
        private void Write(string transactionName, EventHub.EventType type, Action change)
        {
            // Throws ObjectDisposedException before a transaction is opened, so a disposed element
            // never locks its owner.
            if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }
            Transaction ta = _owner.StartAndGetTransaction(transactionName);
            try
            {
                _owner.WriteLock(ta);
                // The event is fired with false before the change and with true after it, around
                // the memento and the change itself.
                EventHub.FireEvent(ta, this, type, false);
                // In an object layer the layer is told too, as HandleMyEvents forwards a layout element's own
                // events (the element's event alone reaches no map layer): its map layers redraw it at once.
                if (_owner is Layer)
                    FireLayerElementChanged(ta, false);
                // The memento has to be saved before change() runs, or undo would restore the new
                // values instead of the old ones.
                ta.SaveObjectMemento(this);
                change();
                EventHub.FireEvent(ta, this, type, true);
                if (_owner is Layer)
                    FireLayerElementChanged(ta, true);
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
        /// Moves or resizes the element as one undoable step named TA_ChangeElementPosition. Unlike
        /// Write, it fires no event of its own around SetBoundingRectangle.
        /// </summary>
        public void SetRectangle(RECTANGLE r)
        {
            if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }
            Transaction t = _owner.StartAndGetTransaction("TA_ChangeElementPosition");
            try
            {
                _owner.WriteLock(t);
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

        private IEmbeddedResource Resource
        {
            get
            {
                // Returns null when there is no key, when there is no owner, or when the project's
                // resource is not an IEmbeddedResource. It takes no lock itself, so callers use it
                // inside Read or while drawing.
                if (_resourceKey == null || _owner == null) { return null; }
                return _owner.Project.GetResource(_resourceKey) as IEmbeddedResource;
            }
        }

        public IEmbeddedResource ImageResource
        {
            get { return Read(() => Resource); }
            // Setting null clears the key, which leaves the element without an image.
            set { Write("TA_ChangeImage", EventHub.EventType.ImageChanged, () => _resourceKey = value == null ? null : value.Key); }
        }

        /// <summary>
        /// The image, read from the resource; null when the resource is missing.
        /// </summary>
        public Image Image
        {
            get
            {
                return Read(() =>
                {
                    IEmbeddedResource res = Resource;
                    if (res == null) { return (Image)null; }
                    // Each call decodes a new Image that the caller owns and should dispose.
                    using (Stream stream = res.ResourceStream)
                    {
                        // GDI+ needs the stream behind an Image for the Image's whole life.
                        // Copying into a MemoryStream lets the resource stream be disposed here
                        // while the image keeps its own copy.
                        MemoryStream ms = new MemoryStream();
                        stream.CopyTo(ms);
                        ms.Position = 0;
                        return Image.FromStream(ms);
                    }
                });
            }
        }

        public byte Alpha
        {
            get { return Read(() => _alpha); }
            // All four colour properties share the transaction name TA_ChangeImageColors and the
            // ColorsChanged event.
            set { Write("TA_ChangeImageColors", EventHub.EventType.ColorsChanged, () => _alpha = value); }
        }

        public Color TransparentColor
        {
            get { return Read(() => _transparentColor); }
            set { Write("TA_ChangeImageColors", EventHub.EventType.ColorsChanged, () => _transparentColor = value); }
        }

        public Color SourceColor
        {
            get { return Read(() => _sourceColor); }
            set { Write("TA_ChangeImageColors", EventHub.EventType.ColorsChanged, () => _sourceColor = value); }
        }

        public Color TargetColor
        {
            get { return Read(() => _targetColor); }
            set { Write("TA_ChangeImageColors", EventHub.EventType.ColorsChanged, () => _targetColor = value); }
        }

        /// <summary>
        /// The image settings as a symbol of the image's resource: the source colour is the
        /// symbol's variable colour and the target colour its colour; equal colours mean the
        /// original colours. Setting it takes over alpha, transparent colour and the recolouring.
        /// </summary>
        public SymbolDescription SettingsAsSymbol
        {
            get
            {
                return Read(() =>
                {
                    SymbolDescription sd = SymbolDescription.CreateEmpty();
                    sd.SymbolKey = _resourceKey;
                    sd.Alpha = _alpha;
                    sd.TransparentColor = _transparentColor;
                    // The variable colour is always enabled, so the source colour always travels
                    // as VariableColor and the target colour as Color.
                    sd.UsesVariableColor = true;
                    sd.VariableColor = _sourceColor;
                    sd.Color = _targetColor;
                    sd.UsesOriginalColor = _sourceColor == _targetColor;
                    return sd;
                });
            }
            set
            {
                Write("TA_ChangeImageColors", EventHub.EventType.ColorsChanged, () =>
                {
                    _alpha = value.Alpha;
                    _transparentColor = value.TransparentColor;
                    _sourceColor = value.VariableColor;
                    // The target becomes Color only when the symbol uses a variable colour and not
                    // the original colours; otherwise it equals the source, which turns
                    // recolouring off. The symbol's SymbolKey is ignored, so the image resource
                    // stays the same.
                    _targetColor = value.UsesVariableColor && !value.UsesOriginalColor ? value.Color : value.VariableColor;
                });
            }
        }

        public bool UsesRubbersheeting
        {
            get { return Read(() => _usesRubbersheeting); }
            set { Write("TA_ChangeImageAnchors", EventHub.EventType.AnchorsChanged, () => _usesRubbersheeting = value); }
        }

        public RubbersheetingAnchor[] RubbersheetingAnchors
        {
            // Both the getter and the setter work on a clone of the array, so a caller changing
            // the array afterwards does not alter the element; setting null stores an empty array.
            get { return Read(() => (RubbersheetingAnchor[])_anchors.Clone()); }
            set { Write("TA_ChangeImageAnchors", EventHub.EventType.AnchorsChanged, () => _anchors = value == null ? new RubbersheetingAnchor[0] : (RubbersheetingAnchor[])value.Clone()); }
        }

        public bool ShowAnchorsInEditor
        {
            get { return Read(() => _showAnchorsInEditor); }
            set { _showAnchorsInEditor = value; }
        }

        /// <summary>
        /// The size of the image in pixels, or an empty size when it cannot be read.
        /// </summary>
        private Size ImagePixelSize()
        {
            // Decodes the whole image just to read its size, then disposes it. This is not cached,
            // and it runs on every call from ImageToGeo and GeoCorners.
            IEmbeddedResource res = Resource;
            if (res == null) { return Size.Empty; }
            using (Stream stream = res.ResourceStream)
            using (Image img = Image.FromStream(stream))
            {
                return img.Size;
            }
        }

        /// <summary>
        /// The affine mapping from image pixels to geo coordinates: geo = (a*x + b*y + c, d*x + e*y + f).
        /// With rubbersheeting and at least three anchors it is the least-squares fit of the
        /// anchors; otherwise it maps the image onto the element's rectangle, pixel (0,0) at the
        /// top left corner.
        /// </summary>
        private double[] ImageToGeo()
        {
            // A fit needs at least three anchors that are not all on one line. Otherwise the
            // mapping falls back to the rectangle.
            if (_usesRubbersheeting && _anchors.Length >= 3)
            {
                double[] fit = FitAffine(_anchors);
                if (fit != null) { return fit; }
            }
            Size size = ImagePixelSize();
            // Max(1, …) prevents division by zero when the size cannot be read; an empty size then
            // maps the whole geo extent onto one pixel.
            double w = Math.Max(1, size.Width);
            double h = Math.Max(1, size.Height);
            // The rectangle holds the centre and the size on the ground, as GetMapRectangle reads it.
            IProjection projection = ((Layer)_owner).DefaultProjection;
            RectF map = base.GetMapRectangle(projection);
            // Example: topLeft (1000, 5000), bottomRight (3000, 4000) and a 200 x 100 image give a
            // = 10, e = -10, c = 1000 and f = 5000, so pixel (200, 100) maps to (3000, 4000).
            Point topLeft = projection.Unproject(new PointF(map.Left, map.Top)), bottomRight = projection.Unproject(new PointF(map.Right, map.Bottom));
            // The fallback has no rotation or shear: b and d are 0, and the order a, b, c, d, e, f
            // matches FitAffine's result.
            return new double[] { (bottomRight.X - topLeft.X) / w, 0, topLeft.X, 0, (bottomRight.Y - topLeft.Y) / h, topLeft.Y };
        }

        /// <summary>
        /// Least squares of the affine mapping image to geo through the anchors (normal
        /// equations, solved per coordinate); null when the anchors lie on one line.
        /// </summary>
        internal static double[] FitAffine(RubbersheetingAnchor[] anchors)
        {
            // Builds the normal equations. m is the sum of v·vᵀ with v = (x, y, 1) over all
            // anchors, and bx and by are the sums of v times the geo X and the geo Y. The same m
            // therefore solves both coordinates.
            double[,] m = new double[3, 3];
            double[] bx = new double[3];
            double[] by = new double[3];
            foreach (RubbersheetingAnchor a in anchors)
            {
                double[] v = { a.ImageAnchor.X, a.ImageAnchor.Y, 1.0 };
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        m[i, j] += v[i] * v[j];
                    }
                    bx[i] += v[i] * a.GeoAnchor.X;
                    by[i] += v[i] * a.GeoAnchor.Y;
                }
            }
            double[] px = Solve3(m, bx);
            double[] py = Solve3(m, by);
            // Example with exactly three anchors, (0,0)->(100,200), (10,0)->(120,200) and
            // (0,10)->(100,170): the fit passes through all three and gives a=2, b=0, c=100, d=0,
            // e=-3, f=200.
            if (px == null || py == null) { return null; }
            return new double[] { px[0], px[1], px[2], py[0], py[1], py[2] };
        }

        /// <summary>
        /// Solves a 3x3 linear system by Cramer's rule; null when it is singular.
        /// </summary>
        private static double[] Solve3(double[,] m, double[] b)
        {
            // The determinant is expanded by cofactors along the first row.
            Func<double[,], double> det = (a) =>
                a[0, 0] * (a[1, 1] * a[2, 2] - a[1, 2] * a[2, 1])
                - a[0, 1] * (a[1, 0] * a[2, 2] - a[1, 2] * a[2, 0])
                + a[0, 2] * (a[1, 0] * a[2, 1] - a[1, 1] * a[2, 0]);
            double d = det(m);
            // The singularity test uses a fixed absolute threshold, not one scaled to the size of
            // the entries.
            if (Math.Abs(d) < 1e-12) { return null; }
            double[] result = new double[3];
            for (int col = 0; col < 3; col++)
            {
                // Cramer's rule: the unknown for column col is the determinant with that column
                // replaced by b, divided by the determinant of m.
                double[,] c = (double[,])m.Clone();
                for (int row = 0; row < 3; row++)
                {
                    c[row, col] = b[row];
                }
                result[col] = det(c) / d;
            }
            return result;
        }

        /// <summary>
        /// The image pixel position of a geo point: the inverse of the image's mapping onto the
        /// map. The map is not needed for that mapping, which is in geo coordinates.
        /// </summary>
        public PointF GeoToImagePosition(Point geoPoint, IMap m)
        {
            return Read(() =>
            {
                // Inverts the 2x2 linear part of the mapping. The map parameter is not used.
                double[] t = ImageToGeo();
                double det = t[0] * t[4] - t[1] * t[3];
                // A degenerate mapping returns PointF.Empty, which looks the same as pixel (0, 0).
                if (Math.Abs(det) < 1e-12) { return PointF.Empty; }
                double gx = geoPoint.X - t[2];
                double gy = geoPoint.Y - t[5];
                // Example with the fit a=2, b=0, c=100, d=0, e=-3, f=200: geo (120, 170) gives
                // gx=20, gy=-30 and det=-6, hence pixel (10, 10).
                return new PointF((float)((t[4] * gx - t[1] * gy) / det), (float)((t[0] * gy - t[3] * gx) / det));
            });
        }

        /// <summary>
        /// The three corners top left, top right, bottom left of the image in geo coordinates.
        /// </summary>
        private Point[] GeoCorners()
        {
            double[] t = ImageToGeo();
            Size size = ImagePixelSize();
            // Uses the raw pixel size without the Max(1) guard, so an unreadable image gives three
            // equal corners.
            double[][] pixels = { new double[] { 0, 0 }, new double[] { size.Width, 0 }, new double[] { 0, size.Height } };
            Point[] result = new Point[3];
            for (int i = 0; i < 3; i++)
            {
                double x = pixels[i][0], y = pixels[i][1];
                // Geo coordinates are integers, so each corner is rounded to the nearest whole
                // unit.
                result[i] = new Point((int)Math.Round(t[0] * x + t[1] * y + t[2]), (int)Math.Round(t[3] * x + t[4] * y + t[5]));
            }
            return result;
        }

        /// <summary>
        /// The projected bounds of the image where it is drawn: moved by its reference points, else
        /// its rectangle (the selection frame and the layer's extent read them).
        /// </summary>
        public override RectF GetMapRectangle(IProjection proj)
        {
            // FitAffine is run here only to choose the branch; ImageToGeo inside GeoCorners runs
            // it again to get the mapping itself.
            Point[] c = Read(() => _usesRubbersheeting && _anchors.Length >= 3 && FitAffine(_anchors) != null ? GeoCorners() : null);
            if (c == null) { return base.GetMapRectangle(proj); }
            // The rectangle starts from extreme float values, and each projected corner is added
            // to it with AddL.
            RectF r = new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);
            // The fourth corner c1 + c2 - c0 completes the parallelogram. Example: c0 (0,0), c1
            // (10,0) and c2 (0,5) give (10,5).
            foreach (Point p in new[] { c[0], c[1], c[2], new Point(c[1].X + c[2].X - c[0].X, c[1].Y + c[2].Y - c[0].Y) }) { r = r.AddL(proj.Project(p)); }
            return r;
        }

        private void DrawImageData(DrawManager drawManager, Point[] layoutCorners)
        {
            // Without a resource, nothing is drawn and no error is raised.
            IEmbeddedResource res = Resource;
            if (res == null) { return; }
            using (Stream stream = res.ResourceStream)
            {
                // The corners are top left, top right and bottom left, the same order GeoCorners
                // uses. The stream is disposed as soon as the draw call returns.
                drawManager.DrawLayoutImage(stream, layoutCorners, _alpha, _transparentColor, _sourceColor, _targetColor);
            }
        }

        protected internal override void Draw(DrawManager drawManager, DrawManagerBuffer dmBuffer, RECTANGLE clipBox,
                                              LayoutDisplayContext dc, bool directDraw, bool drawInteractiveExtras, Page activePage)
        {
            // The box is drawn twice around the image. Before it, the shadow is drawn and
            // DrawObject is called with only its third index set. After it, DrawObject is called
            // with only its first index set, so that pass lands on top of the image.
            drawManager.ClearObject(dmBuffer);
            drawManager.LayerType = Shared.LayerType.Polygon;
            drawManager.InitBrushes(1);
            drawManager.SetupBrush(0, _brush);
            drawManager.InitPens(1);
            drawManager.SetupPen(0, _pen);
            drawManager.InitShadows(1);
            drawManager.SetupShadow(0, _shadow);
            drawManager.AddLayoutBox(_rect, dmBuffer);
            drawManager.EndPart(dmBuffer);
            drawManager.DrawObjectShadow(0, 0, 0, dmBuffer);
            drawManager.DrawObject(-1, -1, 0, dmBuffer);

            // On a page the rectangle is in layout units with Top above Bottom.
            DrawImageData(drawManager, new Point[] { new Point(_rect.Left, _rect.Top), new Point(_rect.Right, _rect.Top), new Point(_rect.Left, _rect.Bottom) });

            // The buffer is cleared and the box added again, so the second pass starts from a
            // fresh object.
            drawManager.ClearObject(dmBuffer);
            drawManager.AddLayoutBox(_rect, dmBuffer);
            drawManager.EndPart(dmBuffer);
            drawManager.DrawObject(0, -1, -1, dmBuffer);
        }

        protected internal override void DrawPdf(IGraphics igraphics, Page activePage, int mapDpi, Infragistics.Documents.Reports.Utils.FileBuffer fileBuffer, EventProgressParam epp)
        {
            // Cancellation is checked after the step event and before any drawing; the image then
            // goes into the PDF as a bitmap.
            epp.FireStep();
            if (epp.Cancelled) { return; }
            epp.Progress.Value += 1;
            DrawPdfBitmap(igraphics, activePage, mapDpi, fileBuffer, epp);
        }

        /// <summary>
        /// Geo corners to layout through the map's projection and transformation.
        /// </summary>
        private static PointF[] ToLayout(DrawManager drawManager, Point[] geo)
        {
            PointF[] result = new PointF[geo.Length];
            for (int i = 0; i < geo.Length; i++)
            {
                // Either step is skipped when the draw manager has no projection or no
                // transformation, and the geo point is then used as map coordinates.
                PointF map = drawManager.Projection != null ? drawManager.Projection.Project(geo[i]) : new PointF(geo[i].X, geo[i].Y);
                result[i] = drawManager.Transformation != null ? drawManager.Transformation.ApplyForward(map) : map;
            }
            return result;
        }

        protected internal override void ObjLayer_Draw(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml)
        {
            // Hidden objects are skipped by their unsorted index before any corner is computed.
            if (!ml.IsObjectVisible_Impl(_unsortedIndex))
            {
                return;
            }
            // The cast throws when the layer's active renderer is not an ObjectRenderer.
            ObjectRenderer renderer = (ObjectRenderer)ml.ActiveRenderer;
            renderer.DrawImage(drawManager, ToLayout(drawManager, GeoCorners()), this);
        }

        protected internal override unsafe void ObjLayer_DrawIndex(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml, int id)
        {
            Point[] c = GeoCorners();
            // The fourth corner completes the parallelogram of the image.
            Point[] quad = { c[0], c[1], new Point(c[1].X + c[2].X - c[0].X, c[1].Y + c[2].Y - c[0].Y), c[2] };
            drawManager.LayerType = Shared.LayerType.Polygon;
            drawManager.ClearObject(dmBuffer);
            // fixed pins the array while its pointer is passed to AddGeoPoints.
            fixed (Point* p = quad)
            {
                drawManager.AddGeoPoints(p, quad.Length, dmBuffer);
            }
            drawManager.EndPart(dmBuffer);
            // The polygon is drawn under the given id, not with the element's pen and brush.
            drawManager.DrawObjectID(-1, id, dmBuffer);
        }

        protected internal override unsafe bool ObjLayer_IsInsideRegion(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml)
        {
            Point[] c = GeoCorners();
            // The same four-corner polygon as in ObjLayer_DrawIndex is built and tested against
            // the draw manager's current region.
            Point[] quad = { c[0], c[1], new Point(c[1].X + c[2].X - c[0].X, c[1].Y + c[2].Y - c[0].Y), c[2] };
            drawManager.LayerType = Shared.LayerType.Polygon;
            drawManager.ClearObject(dmBuffer);
            fixed (Point* p = quad)
            {
                drawManager.AddGeoPoints(p, quad.Length, dmBuffer);
            }
            drawManager.EndPart(dmBuffer);
            return drawManager.ObjectInsideRegion(dmBuffer);
        }

        internal override void GetUsedResources(Dictionary<string, bool> usedResourceKeys)
        {
            if (_resourceKey != null)
            {
                // An element without a resource key adds nothing.
                usedResourceKeys[_resourceKey] = true;
            }
        }

        internal override int PrepareExport(Stream stream, ObjectOrderDictionary exportedKeyTable,
            LayoutExportCoverage coverage, Dictionary<IBackendRenderer, object> rendererList,
            ObjectRenderer objRenderer, List<IProjectMember> exportedMembers, ref bool projectDependent)
        {
            // The image resource goes ahead of the element, once per key table.
            if (_resourceKey != null && exportedKeyTable != null && !exportedKeyTable.ContainsKey(_resourceKey))
            {
                Project project = (Project)_owner.Project;
                project.ExportResource(_resourceKey, stream);
                exportedKeyTable[_resourceKey] = null;
                if (exportedMembers != null)
                    exportedMembers.Add(project.GetResource(_resourceKey));
            }
            // The size returned is that of the element record only; the exported resource is not
            // counted.
            return GetStorageSize();
        }

        /// <summary>
        /// Resource key, alpha, three colours, two flags, the anchor count and per anchor the geo
        /// point and the image point: 4 + 1 + 12 + 2 + 4 + 16 per anchor bytes after the base.
        /// </summary>
        internal override int GetStorageSize()
        {
            // Example: with two anchors this is 4 + 1 + 12 + 2 + 4 + 32 = 55 bytes more than the
            // base.
            return base.GetStorageSize() + 4 + 1 + 12 + 2 + 4 + 16 * _anchors.Length;
        }

        internal override void StoreTo(BinaryWriter bw, long offset)
        {
            base.StoreTo(bw, offset);
            WriteData(bw);
        }

        private void WriteData(BinaryWriter bw)
        {
            // BinaryWriter writes each colour as a 4-byte int, each flag as one byte and each
            // anchor as two ints and two floats, which matches GetStorageSize.
            bw.Write(Tools.GetIntKey(_resourceKey));
            bw.Write(_alpha);
            bw.Write(_transparentColor.ToArgb());
            bw.Write(_sourceColor.ToArgb());
            bw.Write(_targetColor.ToArgb());
            bw.Write(_usesRubbersheeting);
            bw.Write(_showAnchorsInEditor);
            bw.Write(_anchors.Length);
            foreach (RubbersheetingAnchor a in _anchors)
            {
                bw.Write(a.GeoAnchor.X);
                bw.Write(a.GeoAnchor.Y);
                bw.Write(a.ImageAnchor.X);
                bw.Write(a.ImageAnchor.Y);
            }
        }

        internal override void Export(BinaryWriter bw, ObjectRenderer objRenderer)
        {
            // Without a renderer, the whole element is stored at its write-back offset. With one,
            // the base export comes first and the same element data follows.
            if (objRenderer == null)
            {
                StoreTo(bw, _writeBackInternalOffset);
                return;
            }
            base.Export(bw, objRenderer);
            WriteData(bw);
        }

        internal override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, ObjectRenderer objRenderer, LayoutExportCoverage coverage, Dictionary<IBackendRenderer, object> rendererHints)
        {
            XmlElement elem = base.CreateXml(xmlDoc, saveBlocks, objRenderer, coverage, rendererHints);
            // The attribute is left out when there is no key, and the XML constructor then reads
            // its default null.
            if (_resourceKey != null)
            {
                elem.SetAttribute("resource", _resourceKey);
            }
            elem.SetAttribute("alpha", XmlTools.Format((int)_alpha));
            elem.SetAttribute("transparentColor", XmlTools.ConvertColor(_transparentColor));
            elem.SetAttribute("sourceColor", XmlTools.ConvertColor(_sourceColor));
            elem.SetAttribute("targetColor", XmlTools.ConvertColor(_targetColor));
            elem.SetAttribute("rubbersheeting", XmlTools.Format(_usesRubbersheeting));
            elem.SetAttribute("showAnchors", XmlTools.Format(_showAnchorsInEditor));
            // Each anchor becomes one "anchor" child, in array order, which the XML constructor
            // reads back in the same order.
            foreach (RubbersheetingAnchor a in _anchors)
            {
                XmlElement anchor = xmlDoc.CreateElement("anchor");
                anchor.SetAttribute("geo", XmlTools.ConvertPoint(a.GeoAnchor));
                anchor.SetAttribute("image", XmlTools.ConvertPointF(a.ImageAnchor));
                elem.AppendChild(anchor);
            }
            return elem;
        }

        /// <summary>
        /// Holds everything undo restores, apart from _showAnchorsInEditor.
        /// </summary>
        private class Memento : IMemento
        {
            public BrushDescription Brush;
            public PenDescription Pen;
            public ShadowDescription Shadow;
            public RECTANGLE Position;
            public GroupElement Group;
            public string Hyperlink;
            public string ResourceKey;
            public byte Alpha;
            public Color TransparentColor;
            public Color SourceColor;
            public Color TargetColor;
            public bool UsesRubbersheeting;
            public RubbersheetingAnchor[] Anchors;

            public int MemorySize
            {
                // A fixed estimate plus 16 bytes per anchor, the same per-anchor size as in
                // storage.
                get { return 288 + 16 * (Anchors == null ? 0 : Anchors.Length); }
            }
        }

        public override IMemento CreateMemento()
        {
            // The pen and the anchor array are cloned; brush, shadow and the other fields are
            // assigned as they are.
            return new Memento
            {
                Brush = _brush,
                Pen = _pen.Clone(),
                Shadow = _shadow,
                Position = _rect,
                Group = _group,
                Hyperlink = _hyperlink,
                ResourceKey = _resourceKey,
                Alpha = _alpha,
                TransparentColor = _transparentColor,
                SourceColor = _sourceColor,
                TargetColor = _targetColor,
                UsesRubbersheeting = _usesRubbersheeting,
                Anchors = (RubbersheetingAnchor[])_anchors.Clone()
            };
        }

        public override void RestoreState(IMemento memento)
        {
            // The cast throws for a memento of another type. The fields are set without any
            // transaction, lock or event.
            Memento m = (Memento)memento;
            _brush = m.Brush;
            _pen = m.Pen;
            _shadow = m.Shadow;
            _rect = m.Position;
            _group = m.Group;
            _hyperlink = m.Hyperlink;
            _resourceKey = m.ResourceKey;
            _alpha = m.Alpha;
            _transparentColor = m.TransparentColor;
            _sourceColor = m.SourceColor;
            _targetColor = m.TargetColor;
            _usesRubbersheeting = m.UsesRubbersheeting;
            // Takes over the memento's anchor array itself, not a clone.
            _anchors = m.Anchors;
        }
    }
}
