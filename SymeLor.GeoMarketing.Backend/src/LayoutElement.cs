/*
 * Serves as the abstract base for elements that sit either on a page of a Layout or in a Layer,
 * both reached through the ProjectMember owner. Static factories rebuild the concrete subclass
 * from a binary record (type byte, size int, then key, index and bounding box as StoreTo writes
 * them) or from an XML node whose name matches XmlElementName. Bounding-box changes go through
 * SetBoundingRectangle or SetMapRectangle, which save an undo memento and fire paired pre and post
 * events. Readers take the owner's read lock inside a transaction, and change listeners are kept
 * per user in MultiUserManager under the key ownerKey\elementKey, which Dispose removes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Shared;
using LayoutElementType = SymeLor.GeoMarketing.Shared.LayoutElementType;
using SymeLor.GeoMarketing.LowLevelBackend;
using Infragistics.Documents.Reports.Graphics;
using Point = System.Drawing.Point;
using Infragistics.Documents.Reports.Utils;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Backend.Renderers;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Basisklasse für alle geometrischen Kartenausgabe-Elemente (LayoutObjects)
	/// </summary>
    public abstract class LayoutElement : ILayoutElement, IUndoSubject, IEventSource
	{
		#region Attribute
		// alle
		protected int _key;
		protected ProjectMember _owner;							// ProjectMember oder Layout zum Element (null, falls das Element in einer kopierten Grp auf der Zwischenablage steht)
		protected Page _page;									// Referenz auf die Page, auf der das Element liegt
		protected RECTANGLE _rect;								// BoundingBox
		protected LayoutElementType _type;						// auf was für ein Element zeigt der Key
		protected GroupElement _group;							// Referenz auf die zurÃ¼cksetzen StruckturÃ¤nderungsgruppe, ("Hauptgruppe"), falls das Objekt in einer liegt

		/// <summary>
		/// Position in the owning Layer's unsorted collection; Layer owners translate it into a
		/// sorted index and an object key when firing range events or deleting. Layout-owned
		/// elements still read and write it in the binary record.
		/// </summary>
		protected int _unsortedIndex = -1;				/// Index innerhalb der Collection auf der Projektebene
		/// <summary>
		/// Set by every constructor to the owner followed by the element itself, and exposed
		/// unchanged through ChangePath.
		/// </summary>
		protected object[] _changePath = null;
		/// <summary>
		/// Holds -1 for elements not yet stored or marked as removed, 1 after an XML import or a
		/// CreateXml call with saveBlocks, and the real record offset after a binary load or
		/// StoreTo.
		/// </summary>
		protected long _writeBackInternalOffset;				/// Dateioffset dieses Elements (für WriteObject bzw ModifyStruct)
		protected bool _disposed = false;
		#endregion

		#region "Virtual Methods"

		#region Drawing

		/// <summary>
		/// Area that HandleMyEvents queues for redraw and that DrawPdfBitmap renders to a bitmap.
		/// </summary>
		internal abstract RECTANGLE FormattedRectangle { get; }

		/// <summary>
		/// stellt das Element in den aktuellen DrawingContext dar
		/// </summary>
		/// <param name="backend">zeichnen soll in diesen backend gemacht werden</param>
		protected internal abstract void Draw(DrawManager drawManager, DrawManagerBuffer dmBuffer, RECTANGLE clipBox, LayoutDisplayContext dc,
			bool directDraw, bool drawInteractiveExtras, Page activePage);

		protected internal abstract void DrawPdf(IGraphics igraphics, Page activePage, int mapDpi, FileBuffer fileBuffer, EventProgressParam epp);

		#endregion
        #region MapLayer-Rendering

        protected internal abstract void ObjLayer_Draw(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml);
        protected internal abstract void ObjLayer_DrawIndex(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml, int id);
        protected internal abstract bool ObjLayer_IsInsideRegion(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml);

        #endregion

        #region Undo/Redo
        /// <summary>
		/// erzeugt und liefert das ObjektMemento nach dem aktuellen Zustand des Elements
		/// </summary>
		/// <returns></returns>
		public abstract IMemento CreateMemento();

		/// <summary>
		/// stellt einen durch ein ObjektMemento dargestellten Zustand wieder her
		/// </summary>
		/// <param name="memento"></param>
		public abstract void RestoreState(IMemento memento);
		#endregion
		#endregion

		#region "Constructors"
		/// <summary>
		/// Konstruktor LadeSatz aus Datenbank
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="br"></param>
		public LayoutElement(ProjectMember owner, Page page, GroupElement group, BinaryReader br, LayoutElementType type, long offset)
		{
			this._owner = owner;
			this._page = page;
			this._group = group;
			this._type = type;

			// The read order key, unsorted index, Left, Bottom, Right, Top must match StoreTo and
			// Export; the type byte and size int have already been consumed by LoadFrom or
			// FinishImport before the subclass constructor is called.
			this._key = br.ReadInt32();
			this._unsortedIndex = br.ReadInt32();
			this._rect.Left = br.ReadInt32();
			this._rect.Bottom = br.ReadInt32();
			this._rect.Right = br.ReadInt32();
			this._rect.Top = br.ReadInt32();

			this._changePath = new object[] { this._owner, this };
			this._writeBackInternalOffset = offset;
			// Only Layout-owned elements subscribe here, so their own events become page redraws
			// in HandleMyEvents; the element is passed as the listener identity that Dispose later
			// deregisters.
			if(owner is Layout) {
				EventHub.Register(new EventHub.Listener(this.HandleMyEvents), this);
			}
		}

		/// <summary>
		/// Konstruktor für komplett neue Sätze
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="type"></param>
		/// <param name="rect"></param>
		public LayoutElement(ProjectMember owner, Page page, GroupElement group,
			LayoutElementType type, RECTANGLE rect, int key, int unsortedIndex)
		{
			this._owner = owner;
			this._page = page;
			this._group = group;
			this._key = key;
			this._unsortedIndex = unsortedIndex;
			this._type = type;
			this._rect = rect;

			this._changePath = new object[] { this._owner, this };
			// -1 marks a brand-new element that has no record in the file yet.
			this._writeBackInternalOffset = -1;
			if(owner is Layout) {
				EventHub.Register(new EventHub.Listener(this.HandleMyEvents), this);
			}
		}

		/// <summary>
		/// Konstruktor für Import
		/// </summary>
		/// <param name="element"> </param>
		/// <param name="owner"> </param>
		/// <param name="page"> </param>
		/// <param name="group"> </param>
		/// <param name="type"> </param>
		public LayoutElement(XmlElement element, ProjectMember owner, Page page, GroupElement group, LayoutElementType type)
		{
			this._owner = owner;
			this._page = page;
			this._group = group;
			// A missing id attribute yields key -1 and a missing unsortedIndex yields 0, which
			// fits CreateXml writing unsortedIndex only for Layer owners.
			this._key = XmlTools.ParseIntAttribute(element, "id", -1);
			this._unsortedIndex = XmlTools.ParseIntAttribute(element, "unsortedIndex", 0);
			this._type = type;

			this._rect = XmlTools.ParseRectangleElement((XmlElement) element.SelectSingleNode("rectangle"));

			this._changePath = new object[] { this._owner, this };
			this._writeBackInternalOffset = 1;		// nur markieren, daß der Wert nicht 0 oder <0 ist, im richtigen Import-Verfahren kommt es nicht darauf an, was als Offset und Länge gesetzt wird

			if(owner is Layout) {
				EventHub.Register(new EventHub.Listener(this.HandleMyEvents), this);
			}
		}

		public object[] ChangePath
		{
			get { return this._changePath; }
		}

		/// <summary>
		/// Returns true for every event type.
		/// </summary>
		public bool SaveForReplay(EventHub.EventType type)
		{
			return true;
		}
		#endregion

		#region get/laden/import
		/// <summary>
		/// Reads the 5-byte header (one type byte, one size int) and hands the reader, now at the
		/// element body, to the matching subclass constructor. Types without a case, MapScale and
		/// NorthArrow included, skip size bytes and return null, so callers must accept null while
		/// the stream stays on the next record.
		/// </summary>
		internal static LayoutElement LoadFrom(BinaryReader br, ProjectMember owner, Page page, GroupElement group, long offset)
		{
			LayoutElementType t = (LayoutElementType) br.ReadByte();
			int size = br.ReadInt32();
			switch(t) {
				case LayoutElementType.Rectangle:
					return new RectangleElement(owner, page, group, br, false, offset);
				case LayoutElementType.Square:
					return new RectangleElement(owner, page, group, br, true, offset);
				case LayoutElementType.Ellipse:
					return new EllipseElement(owner, page, group, br, offset);
				case LayoutElementType.Polygon:
					return new PolygonElement(owner, page, group, br, offset);
				case LayoutElementType.Polyline:
					return new PolylineElement(owner, page, group, br, offset);
				case LayoutElementType.Text:
					return new TextElement(owner, page, group, br, offset);
				case LayoutElementType.Image:
					return new ImageElement(owner, page, group, br, offset);
				case LayoutElementType.Map:
					// size steht noch für die Versionsnummer der Map drin
					return new Map(owner, page, group, br, offset - br.BaseStream.Position + 1 + 4);
				case LayoutElementType.ElementGroup:
					return new GroupElement(owner, page, group, br, offset);
				case LayoutElementType.Legend:
					// The legend is built through MapLegendElement.Load and receives no offset.
					return MapLegendElement.Load(owner, page, group, br);
				case LayoutElementType.ActiveX:
					return new OleElement(owner, page, group, br, offset);
                case LayoutElementType.MapScale:
                case LayoutElementType.NorthArrow:
				default:
					// zur Sicherheit noch die richtige Anzahl an Bytes ab Offset+9 überspringen - vielleicht gibt es aus Zukunft feste Elementgröße zusätzlich zu den bisher schon variabel aufgezeichneten Sätzen...
					if(size > 0)
						br.ReadBytes(size);
					return null;
			}
		}

		/// <summary>
		/// Erstellt neues Objekt aus XmlDokument
		/// </summary>
		/// <param name="elemElement">XmlKnoten mit dem Objekt-Inhalt</param>
		/// <param name="owner"> </param>
		/// <param name="page"> </param>
		/// <param name="group"></param>
		/// <returns>Neues, zum Xml-Dokument passendes LayoutElement</returns>
		public static LayoutElement LoadFrom(XmlElement elemElement, ProjectMember owner, Page page, GroupElement group)
		{
			// Dispatches on the node name, not on an attribute; names not listed, including the
			// unknownElement that XmlElementName produces for unmapped types, give null.
			string name = elemElement.Name;
			switch(name) {
				case "rectangleElement":
					return new RectangleElement(elemElement, owner, page, group);
				case "ellipse":
					return new EllipseElement(elemElement, owner, page, group);
				case "polygon":
					return new PolygonElement(elemElement, owner, page, group);
				case "polyline":
					return new PolylineElement(elemElement, owner, page, group);
				case "textbox":
					return new TextElement(elemElement, owner, page, group);
				case "image":
					return new ImageElement(elemElement, owner, page, group);
				case "map":
					return new Map(elemElement, owner, page, group);
				case "mapLegend":
					return new MapLegendElement(elemElement, owner, page, group);
				case "elementGroup":
					return new GroupElement(elemElement, owner, page, group);
				case "ole":
					return new OleElement(elemElement, owner, page, group, null);
				case "table":
				case "toc":
					return new TableElement(elemElement, owner, page, null);
				case "chart":
					return new ChartElement(elemElement, owner, page, group, null);
                case "mapScale":
                    return new MapScaleElement(elemElement, owner, page, group);
                case "northArrow":
                    return new NorthArrowElement(elemElement, owner, page, group);
				default:
					break;
			}
			return null;
		}

		/// <summary>
		/// Erstellt neues Objekt bei Datenaustausch aus mld-Datei
		/// </summary>
		/// <param name="elemElement">XmlKnoten mit dem Objekt-Inhalt</param>
		/// <returns>Neues, zum Xml-Dokument passendes LayoutElement</returns>
		internal static LayoutElement FinishImport(XmlElement elemElement, ProjectMember owner, Page page, GroupElement group, Stream additionalBlockStream,
			Dictionary<int, int> keyRewriteTable, ProgressUpdateCallback progressCallback, Queue<System.Xml.XPath.XPathNavigator> pathQueue)
		{
			// Uses the same name dispatch as LoadFrom(XmlElement), but passes the import context
			// (extra block stream, key rewrite table, progress callback, XPath queue) into the
			// map, group, OLE, table and chart constructors.
			string name = elemElement.Name;
			switch(name) {
				case "rectangleElement":
					return new RectangleElement(elemElement, owner, page, group);
				case "ellipse":
					return new EllipseElement(elemElement, owner, page, group);
				case "polygon":
					return new PolygonElement(elemElement, owner, page, group);
				case "polyline":
					return new PolylineElement(elemElement, owner, page, group);
				case "textbox":
					return new TextElement(elemElement, owner, page, group);
				case "image":
					ImageElement imgElement = new ImageElement(elemElement, owner, page, group);
					string key = imgElement.ResourceKey;
					// Image resource keys are remapped through the import table. A key missing
					// from it (elements copied within the project) stays as it is.
					int resKey = Tools.GetIntKey(key);
					if (keyRewriteTable != null && keyRewriteTable.ContainsKey(resKey))
						resKey = keyRewriteTable[resKey];
					// The rebuilt key is always of the Bitmap resource type, whatever type the
					// incoming key named; for example, an incoming number 17 that maps to 42 in
					// the table becomes the Bitmap key for 42.
					imgElement.ResourceKey = Tools.CreateResourceKey(ProjectResourceType.Bitmap, resKey);
					return imgElement;
				case "map":
					return new Map(elemElement, owner, page, group, additionalBlockStream, keyRewriteTable, progressCallback, pathQueue);
				case "mapLegend":
					return new MapLegendElement(elemElement, owner, page, group);
				case "elementGroup":
					return new GroupElement(elemElement, owner, page, group, additionalBlockStream, keyRewriteTable, progressCallback, pathQueue);
				case "ole":
					return new OleElement(elemElement, owner, page, group, keyRewriteTable);
				case "table":
				case "toc":
					return new TableElement(elemElement, owner, page, keyRewriteTable);
				case "chart":
					return new ChartElement(elemElement, owner, page, group, keyRewriteTable);
                case "mapScale":
                    return new MapScaleElement(elemElement, owner, page, group);
                case "northArrow":
                    return new NorthArrowElement(elemElement, owner, page, group);
            default:
					break;
			}
			return null;

		}

		/// <summary>
		/// Erstellt neues Objekt bei Datenaustausch aus mld-Datei
		/// </summary>
		/// <param name="br">Datenstrom mit dem Objekt-Inhalt</param>
		/// <returns>Neues, zum Datenstrom passendes LayoutElement</returns>
		internal static LayoutElement FinishImport(BinaryReader br, ProjectMember owner, Page page, GroupElement group, long offset, Stream additionalBlockStream,
			Dictionary<int, int> keyRewriteTable, ProgressUpdateCallback progressCallback)
		{
			// Binary counterpart of the XML import: it handles and skips the header exactly as
			// LoadFrom does, and passes the import context to maps, groups and OLE elements.
			LayoutElementType t = (LayoutElementType) br.ReadByte();
			int size = br.ReadInt32();
			switch(t) {
				case LayoutElementType.Rectangle:
					return new RectangleElement(owner, page, group, br, false, offset);
				case LayoutElementType.Square:
					return new RectangleElement(owner, page, group, br, true, offset);
				case LayoutElementType.Ellipse:
					return new EllipseElement(owner, page, group, br, offset);
				case LayoutElementType.Polygon:
					return new PolygonElement(owner, page, group, br, offset);
				case LayoutElementType.Polyline:
					return new PolylineElement(owner, page, group, br, offset);
				case LayoutElementType.Text:
					return new TextElement(owner, page, group, br, offset);
				case LayoutElementType.Image:
					ImageElement imgElement = new ImageElement(owner, page, group, br, offset);
					string key = imgElement.ResourceKey;
					// Unlike the XML path, the number must be present in keyRewriteTable: a
					// missing number makes the Dictionary indexer throw KeyNotFoundException, and
					// a null table throws as well.
					int resKey = keyRewriteTable[Tools.GetIntKey(key)];
					imgElement.ResourceKey = Tools.CreateResourceKey(ProjectResourceType.Bitmap, resKey);
					return imgElement;
				case LayoutElementType.Map:
					// Same relative offset as in LoadFrom: zero when offset is the position of the
					// type byte.
					return new Map(owner, page, group, br, offset - br.BaseStream.Position + 1 + 4, additionalBlockStream, keyRewriteTable, progressCallback);
				case LayoutElementType.ElementGroup:
					return new GroupElement(owner, page, group, br, offset, additionalBlockStream, keyRewriteTable, progressCallback);
				case LayoutElementType.Legend:
					return MapLegendElement.Load(owner, page, group, br);
				case LayoutElementType.ActiveX:
					return new OleElement(owner, page, group, br, offset, keyRewriteTable);
                case LayoutElementType.MapScale:
                case LayoutElementType.NorthArrow:
				default:
					// zur Sicherheit noch die richtige Anzahl an Bytes ab Offset+9 überspringen - vielleicht gibt es aus Zukunft feste Elementgröße zusätzlich zu den bisher schon variabel aufgezeichneten Sätzen...
					if(size > 0)
						br.ReadBytes(size);
					return null;
			}
		}
		#endregion

		#region properties
		/// <summary>
		/// 
		/// </summary>
		public IGroupElement Group
		{
			get {
				if(this._disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				// Opens or joins a transaction on the owner and reads _group under its read lock;
				// the catch rolls back and rethrows, and CommitTransaction in finally runs on
				// every path, including after that rollback.
				Transaction ta = this._owner.StartAndGetTransaction(null);
				try {
					this._owner.ReadLock(ta);
					return _group;
				} catch {
					this._owner.RollbackTransaction();
					throw;
				} finally {
					this._owner.CommitTransaction();
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public IProjectMember Owner
		{
			get { return this._owner; }
		}

		/// <summary>
		/// 
		/// </summary>
		public ILayout Layout
		{
			// Null for Layer-owned elements and for clipboard copies whose owner is null.
			get { return this._owner is Layout ? (Layout)this._owner : null; }
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="ge"></param>
		/// <param name="ta"></param>
		internal void SetGroup(IGroupElement ge, Transaction ta)
		{
			if(this._disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			// Saves a memento before reassigning so that undo can restore the previous group; with
			// a null transaction the change is not recorded. No events fire and neither group's
			// box is updated.
			if(ta != null)
				ta.SaveObjectMemento(this);
			this._group = (GroupElement)ge;
		}

		/// <summary>
		/// 
		/// </summary>
		public int Key
		{
			get { return this._key; }
		}

		/// <summary>
		/// 
		/// </summary>
		public virtual RECTANGLE Rectangle
		{
			get {
				if(this._disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				// Same transaction and read-lock pattern as Group.
				Transaction ta = this._owner.StartAndGetTransaction(null);
				try {
					_owner.ReadLock(ta);
					return _rect;
				} catch {
					this._owner.RollbackTransaction();
					throw;
				} finally {
					this._owner.CommitTransaction();
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="proj"></param>
		/// <returns></returns>
		public virtual RectF GetMapRectangle(IProjection proj)
		{
			if(this._disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction ta = this._owner.StartAndGetTransaction(null);
			try {
				this._owner.ReadLock(ta);
				RECTANGLE r = this._rect;
				// Integer centre of the box; integer division rounds toward zero, so Left 0 and
				// Right 5 give 2.
				Point center = new Point((r.Left + r.Right) / 2, (r.Top + r.Bottom) / 2);
				PointF centerMap = proj.Project(center);
				// Starts as a zero-size box at the projected centre, then is widened by half the
				// projected extent on each side.
				RectF rectMap = new RectF(centerMap.X, centerMap.Y, centerMap.X, centerMap.Y);
				int width = r.Right - r.Left;
				// The integer width is scaled by π·6378.137/(180·1000000) before projection at the
				// centre; for example, width 1000000 gives about 111.32 as the length handed to
				// proj.Project.
				float dxmap = proj.Project(width / (180 * 1000000.0) * Math.PI * 6378.137f, center);
				// Top minus Bottom, so boxes are expected to have Top above Bottom; a flipped box
				// gives a negative extent, and the widening below then moves Bottom above Top.
				int height = r.Top - r.Bottom;
				float dymap = proj.Project(height / (180 * 1000000.0) * Math.PI * 6378.137f, center);
				rectMap.Left -= dxmap / 2;
				rectMap.Right += dxmap / 2;
				rectMap.Bottom -= dymap / 2;
				rectMap.Top += dymap / 2;
				return rectMap;
			} catch {
				this._owner.RollbackTransaction();
				throw;
			} finally {
				this._owner.CommitTransaction();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="newRectangle"></param>
		protected internal void SetBoundingRectangle(RECTANGLE newRectangle)
		{
			if(this._disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction ta = Backend.CurrentTransaction;
			// An equal box returns early: no events, no memento and no group update.
			if(newRectangle.Equals(this._rect))
				return;
			// The pre event fires on the element itself before the memento and the assignment, so
			// HandleMyEvents sees the old area; the post event after the assignment sees the new
			// one.
			EventHub.FireEvent(ta, this, EventHub.EventType.SizeOrPositionChanged, false);
			if(ta != null)
				ta.SaveObjectMemento(this);

			this._rect = newRectangle;
			// The enclosing group's box is recomputed before listeners get the post event.
			if(this._group != null)
				this._group.UpdateBBox();

			EventHub.FireEvent(ta, this, EventHub.EventType.SizeOrPositionChanged, true);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="rect"></param>
		/// <param name="proj"></param>
		protected internal virtual void SetMapRectangle(RectF rect, IProjection proj)
		{
			if(this._disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction ta = Backend.CurrentTransaction;
			// Unlike SetBoundingRectangle, this path requires a Layer owner (the casts throw
			// InvalidCastException otherwise) and a current transaction, since ta is used
			// directly. The events go to the owning layer with the element's index range, not to
			// the element.
			EventHub.ObjectRange range = new EventHub.ObjectRange(UnsortedIndex, ((Layer)_owner).UnsortedIndexToSortedIndex_Impl(UnsortedIndex), ((Layer)_owner).UnsortedIndexToKey_Impl(UnsortedIndex));
			EventHub.FireEvent(ta, this._owner, EventHub.EventType.GeometryChanged, false, range);
			EventHub.FireEvent(ta, this._owner, EventHub.EventType.CentroidChanged, false, range);
			ta.SaveObjectMemento(this);
			Point center = proj.Unproject(new PointF((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2));
			// Inverse of the scaling in GetMapRectangle: the map extent is multiplied by
			// 180·1000000/(π·6378.137), unprojected at the centre and truncated to int.
			int width = (int)proj.Unproject((float)(rect.AbsWidth * (180 * 1000000.0) / Math.PI / 6378.137f), center);
			int height = (int)proj.Unproject((float)(rect.AbsHeight * (180 * 1000000.0) / Math.PI / 6378.137f), center);
			// Odd sizes put the extra unit on the right and bottom: centre (100, 200), width 5 and
			// height 3 give Left 98, Top 201, Right 103, Bottom 198, which keeps width 5 and
			// height 3.
			RECTANGLE r = new RECTANGLE(center.X - width / 2, center.Y + height / 2, center.X + (width + 1) / 2, center.Y - (height + 1) / 2);
			// This path neither checks for an unchanged box nor updates an enclosing group.
			this._rect = r;
			EventHub.FireEvent(ta, this._owner, EventHub.EventType.GeometryChanged, true, range);
			EventHub.FireEvent(ta, this._owner, EventHub.EventType.CentroidChanged, true, range);
		}

		/// <summary>
		/// 
		/// </summary>
		public LayoutElementType Type
		{
			get {
				if(this._disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				return this._type;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public IPage Page
		{
			get {
				if(this._disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				return this._owner is Layout ? this._page : null;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public ISection Section
		{
			get {
				if(this._disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				if(this._owner is Layout)
					return this._page.Section;
				return null;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int PageKey
		{
			// Goes through Page, which is null for non-Layout owners, so reading this on a layer
			// element throws NullReferenceException.
			get { return Page.Key; }
		}

		/// <summary>
		/// 
		/// </summary>
		public Page ManagedPage
		{
			get {
				if(this._disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				// The getter hides the page for non-Layout owners, while the setter stores the
				// value as given, so a page set on a layer element is kept but not returned.
				return this._owner is Layout ? this._page : null;
			}
			set {
				if(this._disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				this._page = value;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public ILayer Layer
		{
			get {
				if(this._disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				return this._owner is Layer ? (Layer)this._owner : null;
			}
		}
		#endregion

		#region drawing (aus Klasse LayoutElement)
		/// <summary>
		/// Rasterises the element instead of drawing vectors: a display context maps
		/// FormattedRectangle onto a pixel canvas sized from dpi, Draw renders into a buffer with
		/// direct drawing on and interactive extras off, and the resulting bitmap is placed into
		/// the PDF rectangle for the same area, between SaveState and RestoreState.
		/// </summary>
		protected void DrawPdfBitmap(IGraphics igraphics, Page activePage, int dpi, FileBuffer fileBuffer, EventProgressParam epp)
		{
			igraphics.SaveState();
			// 1. nach bitmap rendern
			RECTANGLE rect = FormattedRectangle;
			RectangleF rectPdf = PdfHelper.ToPdfCoords(rect, activePage);
			Size sizeDraw = PdfHelper.ToPixelSize(rect, dpi);
			LayoutDisplayContext dc = new LayoutDisplayContext();
			// Maps the element area onto a pixel rectangle anchored at (0, 0) with the canvas
			// size; the same rectangle serves as the clip box for Draw.
			dc.Init(rect, new RECTANGLE(0, 0, sizeDraw.Width, sizeDraw.Height), 1);
			using(DrawManager drawManager = new DrawManager(dc, sizeDraw.Width, sizeDraw.Height, dpi, Backend.CacheManager, true)) {
				using(DrawManagerBuffer dmBuffer = drawManager.CreateBuffer()) {
					this.Draw(drawManager, dmBuffer, new RECTANGLE(0, 0, sizeDraw.Width, sizeDraw.Height), dc, true, false, activePage);
				}
				// Result is read only after the buffer's using block has closed, and the bitmap is
				// disposed once it has been placed into the PDF.
				using(Bitmap bitmap = drawManager.Result) {
					// 2. bitmap lo-res mit exakter Größe als pdf in igraphics drucken
					PdfHelper.DrawImage(bitmap, igraphics, rectPdf, System.Drawing.Color.Transparent, 1.0f, dpi, fileBuffer, true);
				}
			}
			igraphics.RestoreState();
		}

		/// <summary>
		/// Methode, die von mehreren LayoutElementen überschrieben wird: Routine, die als Auswahlzeichnung durch das Layout benutzt wird
		/// </summary>
		protected internal virtual void DrawSelection(DrawManager drawManager, DrawManagerBuffer dmBuffer, RECTANGLE clipBox, LayoutDisplayContext dc, SymeLor.GeoMarketing.Interfaces.IMapLayer[] workLayers, bool toggle)
		{}
		#endregion

		#region verschieben / strecken / andere Geometrieoperationen

		/// <summary>
		/// Moves all four edges by the same integer vector and commits through
		/// SetBoundingRectangle, which handles undo, events and the group box; a zero vector gives
		/// an equal box and so changes nothing.
		/// </summary>
		protected internal virtual void Shift(Vector v)
		{
			if(_disposed) {
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			RECTANGLE r = _rect;
			r.Left += v.x;
			r.Right += v.x;
			r.Top += v.y;
			r.Bottom += v.y;
			this.SetBoundingRectangle(r);
		}

		/// <summary>
		/// Shifts in projected map coordinates: the box is projected, moved and unprojected through
		/// SetMapRectangle, so it carries that method's Layer-owner and transaction requirements.
		/// </summary>
		protected internal virtual void Shift(VectorF v, IProjection proj)
		{
			if(_disposed) {
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			RectF r = GetMapRectangle(proj);
			r.Left += v.x;
			r.Right += v.x;
			r.Top += v.y;
			r.Bottom += v.y;
			this.SetMapRectangle(r, proj);
		}

		/// <summary>
		/// Turns the box into a polygon of its corners, lets Tools.StretchPolygon move the points
		/// relative to box according to st and proportional, and takes the new bounding box of the
		/// points as the element's box.
		/// </summary>
		protected internal virtual void Stretch(Vector v, StretchType st, bool proportional, RECTANGLE box)
		{
			if(_disposed) {
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			Polygon p = new Polygon(this._rect);
			Point[] pts = p.Points;
			Tools.StretchPolygon(st, v, pts, box, proportional);
			p.Points = pts;
			p.UpdateBox();
			this.SetBoundingRectangle(p.Box);
		}

		/// <summary>
		/// Map-coordinate version of Stretch, committed through SetMapRectangle with the same
		/// requirements.
		/// </summary>
		protected internal virtual void Stretch(VectorF v, StretchType st, bool proportional, RectF box, IProjection proj)
		{
			if(_disposed) {
				throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			PolygonF p = new PolygonF(this.GetMapRectangle(proj));
			PointF[] pts = p.Points;
			Tools.StretchPolygon(st, v, pts, box, proportional);
			p.Points = pts;
			p.UpdateBox();
			this.SetMapRectangle(p.Box, proj);
		}
		#endregion

		#region Dispose & Delete
		internal virtual void DeleteData(bool deletingLayout)
		{
			// The base element holds nothing else to delete, so it only disposes, and
			// deletingLayout is not used here.
			Dispose();
		}

		/// <summary>
		/// Haben wir dispose schon mal aufgerufen?
		/// </summary>
		public bool Disposed { get { return this._disposed; } }

		/// <summary>
		/// Wird aufgerufen, wenn event für den Zugriff von dieser Layoutsklasse angemeldet wurde (vor allem fuer Redraw und InvalBounds)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="type"></param>
		protected virtual void HandleMyEvents(Transaction ta, object sender, EventHub.EventType type, bool postEvent, params object[] args)
		{
			if(sender != this)		// Änderungen im Element erlauben, aber die sollen sich ja nur ins Layout auswirken
				return;
			// Disposed elements, elements of closed owners and elements already removed from their
			// container ignore events.
			if(this._disposed)
				return;
			if(!_owner.IsOpen)
				return;
			if(this.Deleted)
				return;
			// For Layout owners the formatted area is queued on the page for both pre and post
			// events, which covers the area before and after a change; other owners forward the
			// event to their layer as LayerElementChanged with the same pre/post flag.
			if(_owner is Layout) {
				_page.AddRedrawRectangle(FormattedRectangle, true);
			} else {
				Debug.Assert(args.Length == 1 && args[0] is EventHub.ObjectRange);
				FireLayerElementChanged(ta, postEvent);
			}
		}

		/// <summary>Tells the element's layer of a change of the element, as LayerElementChanged with its range.</summary>
		protected void FireLayerElementChanged(Transaction ta, bool postEvent)
		{
			// Requires a Layer owner; the range holds the unsorted index, its sorted index and its
			// key.
			EventHub.FireEvent(ta, this._owner, EventHub.EventType.LayerElementChanged, postEvent, new EventHub.ObjectRange(this._unsortedIndex, ((Layer)_owner).UnsortedIndexToSortedIndex_Impl(this._unsortedIndex), ((Layer)_owner).UnsortedIndexToKey_Impl(this._unsortedIndex)));
		}

		// Destruktor, nur von der geerbten Klasse aufrufbar
		protected internal virtual void Dispose()
		{
			// Repeated calls return at once. The steps deregister listeners, call Revert, remove
			// the per-user object stored under ownerKey\elementKey (owner key 12 and element key 7
			// give 12\7), and set the flag last.
			if(this._disposed)
				return;
			// Anmeldungen für events abmelden
			EventHub.DeregisterAllForListener(this);
			Revert();
			MultiUserManager.RemoveUserObject(((Project)_owner.Project).ID, this._owner.Key + "\\" + this._key);
			this._disposed = true;
			GC.SuppressFinalize(this);
		}

		// Destruktor, für Klassen, die im Undo halten müssen
		protected internal virtual void DisposeWithoutRevert()
		{
			// Skips Revert; everything else matches Dispose.
			if(this._disposed)
				return;
			// Anmeldungen für events abmelden
			EventHub.DeregisterAllForListener(this);
			MultiUserManager.RemoveUserObject(((Project)_owner.Project).ID, this._owner.Key + "\\" + this._key);
			this._disposed = true;
			GC.SuppressFinalize(this);
		}
		#endregion

		#region IGeoSubject Members

		public virtual event ChangeEventHandler Changed
		{
			add
			{
				if(this._disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				// Listeners are kept per user: the MapUserData under the project ID and the
				// ownerKey\elementKey string is created on the first subscription, and each
				// handler is combined into its ChangedDelegate.
				MapUserData md = null;
				object o = MultiUserManager.GetUserObject(((Project)_owner.Project).ID, this._owner.Key + "\\" + this._key);
				if(o is MapUserData)
					md = (MapUserData)o;
				if(md == null) {
					md = new MapUserData();
					MultiUserManager.SetUserObject(((Project)_owner.Project).ID, this._owner.Key + "\\" + this._key, md);
				}
				if(md.ChangedDelegate == null)
					md.ChangedDelegate = value;
				else
					md.ChangedDelegate += value;
			}
			remove
			{
				// Removing a handler after disposal is silently ignored, whereas adding one
				// throws.
				if(this._disposed)
					return;

				MapUserData md = null;
				object o = MultiUserManager.GetUserObject(((Project)_owner.Project).ID, this._owner.Key + "\\" + this._key);
				if(o is MapUserData)
					md = (MapUserData)o;
				if(md != null && md.ChangedDelegate != null)
					md.ChangedDelegate -= value;
			}
		}

		protected void FireChanged(LayoutElementChangeTypes changes, bool onlyActiveUser, params object[] data)
		{
			// Delivers the change to every user's handler for this element; the active user's own
			// entry gets true as its third argument, and onlyActiveUser limits delivery to that
			// entry. The direct casts expect every object stored for this key to be a MapUserData.
			MapUserData activeUser = (MapUserData)MultiUserManager.GetUserObject(((Project)_owner.Project).ID, this._owner.Key + "\\" + this._key);
			foreach(MapUserData md in ((Dictionary<string, object>)MultiUserManager.GetObjectForAllUsers(((Project)_owner.Project).ID, this._owner.Key + "\\" + this._key)).Values) {
				if(md.ChangedDelegate != null) {
					if(!onlyActiveUser || md == activeUser)
						md.ChangedDelegate(this, (int)changes, md == activeUser, data);
				}
			}
		}

		public virtual void FireChangeEvents(Hashtable changes, bool onlyActiveUser)
		{
			// Only the keys of changes are used, OR-ed into one flag set: keys with values 1 and 4
			// give 5, and an empty table fires with 0.
			LayoutElementChangeTypes c = 0;
			foreach(LayoutElementChangeTypes o in changes.Keys) {
				c |= o;
			}
			this.FireChanged(c, onlyActiveUser, null);
		}
		#endregion

		public virtual void Delete()
		{
			if(this._disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			// Removal goes to the innermost container: the group if there is one, else the page
			// for Layout owners, else the layer by sorted index, all under the owner's write lock
			// in the TA_DeleteElement transaction.
			Transaction ta = _owner.StartAndGetTransaction("TA_DeleteElement");
			try {
				this._owner.WriteLock(ta);
				if(this._group != null)
					this._group.RemoveElement(this, ta);
				else if(this._owner is Layout)
					_page.RemoveElement(this, ta);
				else {
					Layer l = (Layer)_owner;
					l.DeleteObject(l.UnsortedIndexToSortedIndex_Impl(_unsortedIndex));
				}
			} catch {
				this._owner.RollbackTransaction();
				throw;
			} finally {
				this._owner.CommitTransaction();
			}
		}

		internal bool Deleted
		{
			get {
				// An element in a group counts as deleted when the group no longer holds it or the
				// group itself is deleted, which checks up through nested groups.
				if(this._group != null)
					return !this._group.ContainsElement(this) || this._group.Deleted;
				else if(this._owner is Layout)
					return !this._page.ContainsElement(this);
				else
					return !((Layer)_owner).ContainsElement(this);
			}
		}

		#region Schreiben in die Datenbank / Verwaltung in Xml-Datei
		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		internal virtual int GetStorageSize()
		{
			return 5 + 4 + 4 + 4 * 4; // Typ + Blockgröße + Elementnr + Index + Rechteck (Left, Bottom, Right, Top) = 29 Byte
		}

		internal virtual void StoreTo(BinaryWriter bw, long offset)
		{
			// Writes the header and base fields in the order the binary constructor reads them.
			// The size field, GetStorageSize()-5 (24 for this base class), counts the bytes after
			// the type byte and size int, which lets loaders skip types they cannot build.
			this._writeBackInternalOffset = offset;
			bw.Write((Byte)this._type);
			bw.Write(GetStorageSize() - 5);
			bw.Write(this._key);
			bw.Write(this._unsortedIndex);
			bw.Write(this._rect.Left);
			bw.Write(this._rect.Bottom);
			bw.Write(this._rect.Right);
			bw.Write(this._rect.Top);
		}

		internal virtual int PrepareExport(
			Stream stream,
			ObjectOrderDictionary exportedKeyTable,
			LayoutExportCoverage coverage,
			Dictionary<IBackendRenderer, object> rendererList,
			ObjectRenderer objRenderer,
			List<IProjectMember> exportedMembers,
			ref bool projectDependent)
		{
			// Base elements need no export preparation and report only their record size.
			return GetStorageSize();
		}

		internal virtual void Export(BinaryWriter bw, LayoutExportCoverage coverage, Dictionary<IBackendRenderer, object> rendererHints)
		{
			// Writes the same record as StoreTo and passes the current offset, so the remembered
			// offset stays as it is.
			this.StoreTo(bw, this._writeBackInternalOffset);
		}

		internal virtual void Export(BinaryWriter bw, ObjectRenderer objRenderer)
		{
			// Same bytes as StoreTo; objRenderer is not used, and the offset is not touched.
			bw.Write((Byte)this._type);
			bw.Write(GetStorageSize() - 5);
			bw.Write(this._key);
			bw.Write(this._unsortedIndex);
			bw.Write(this._rect.Left);
			bw.Write(this._rect.Bottom);
			bw.Write(this._rect.Right);
			bw.Write(this._rect.Top);
		}

		static string XmlElementName(LayoutElementType elementType)
		{
			// Rectangle and Square share one name, and every name listed has a case in the XML
			// loaders; unmapped types give unknownElement, which those loaders turn into null.
			switch(elementType) {
				case LayoutElementType.Rectangle:
				case LayoutElementType.Square:
					return "rectangleElement";
				case LayoutElementType.Ellipse:
					return "ellipse";
				case LayoutElementType.Polygon:
					return "polygon";
				case LayoutElementType.Polyline:
					return "polyline";
				case LayoutElementType.Text:
					return "textbox";
				case LayoutElementType.Image:
					return "image";
				case LayoutElementType.ActiveX:
					return "ole";
				case LayoutElementType.Map:
					return "map";
				case LayoutElementType.ElementGroup:
					return "elementGroup";
				case LayoutElementType.MapLegend:
					return "mapLegend";
				case LayoutElementType.ActiveXTable:
					return "table";
				case LayoutElementType.TableOfContents:
					return "toc";
				case LayoutElementType.Chart:
					return "chart";
				case LayoutElementType.MapScale:
					return "mapScale";
				case LayoutElementType.NorthArrow:
					return "northArrow";
				default:
					return "unknownElement";
			}
		}


		internal virtual XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, ObjectRenderer objRenderer, LayoutExportCoverage coverage, Dictionary<IBackendRenderer, object> rendererHints)
		{
            // With saveBlocks the offset is set to 1, the same marker an XML import sets.
            if(saveBlocks)
                _writeBackInternalOffset = 1;

            XmlElement se = xmlDoc.CreateElement(XmlElementName(this._type));
            se.SetAttribute("id", XmlTools.Format(this._key));
            if(_owner is Layer) {
                se.SetAttribute("unsortedIndex", XmlTools.Format(_unsortedIndex));
            }
            se.AppendChild(XmlTools.CreateRectangleElement(xmlDoc, "rectangle", this._rect));
			return se;
		}
		#endregion

		#region UndoReferenceCount only for classes with endings (writableKey==0)

		public virtual void GetUndoReferenceCountChanges(IMemento memento, Dictionary<string, int> changes)
		{
		}

		public virtual void GetUndoReferenceCountChanges(Dictionary<string, int> changes, int count)
		{
		}
		#endregion

		#region BlockBackend Interna

		/// <summary>
		/// IBlockBasedObject-Methode.
		/// </summary>
		/// <param name="blockCode"></param>
		/// <returns></returns>
		public virtual long GetBaseOffset(int blockCode)
		{
			// Base elements have no blocks, so any request throws NotSupportedException.
			throw new NotSupportedException();
		}

		internal long WriteBackInternalOffset { get { return _writeBackInternalOffset; } }

		internal virtual void MarkAsRemoved()
		{
			// -1 is the value a new, never-stored element carries.
			this._writeBackInternalOffset = -1;
		}

		internal virtual void Revert()
		{
		}

		#endregion
		#region aux Methoden
		internal virtual void SetKey()
		{
			// Layout-owned elements draw a fresh key from the page's layout; Layer-owned ones must
			// use SetKey(int, int), and each overload throws for the other kind of owner.
			if(this._owner is Layout)
				this._key = this._page.Layout.CreateElementKey();
			else
				throw new NotSupportedException("Err_NotSupportedOnObjectLayers");
		}

		internal void SetKey(int objKey, int unsortedIndex)
		{
			if(this._owner is Layer) {
				this._key = objKey;
				this._unsortedIndex = unsortedIndex;
			} else
				throw new NotSupportedException("Err_NotSupportedOnLayouts");
		}

		internal int UnsortedIndex { get { return this._unsortedIndex; } }
		internal virtual void RememberMapsAndAccessories(List<Map> maps, List<MapLegendElement> legends, List<MapScaleElement> mapScales, List<NorthArrowElement> northArrows)
		{ }

		internal virtual void ExportBlocks(Stream stream,
			ObjectOrderDictionary exportedMembers,
			Dictionary<IBackendRenderer, object> rendererList,
			LayoutExportCoverage coverage)
		{
		}

		internal virtual void GetUsedResources(Dictionary<string, bool> usedResourceKeys)
		{
		}

		internal virtual void DuplicateBlocks(LayoutElement copiedLayoutElement,
			Dictionary<IBackendRenderer, object> rendererList,
			ObjectOrderDictionary layerObjectOrders)
		{
		}

		internal virtual void UpdateReferences(int count)
		{
		}

		public virtual UInt16 GetMinimumVersion(bool branchIntoLayers, bool branchIntoMapLayers, bool forExport)
		{
			// Base elements report 256; subclasses can override this value.
			return 256;
		}

        public virtual void ReallocMapLayers(Layer layer, Dictionary<string, long> updates)
        {
            // default nothing - only maps are affected
        }

        public virtual void DestroyUnnecessaryBlocks(Dictionary<string, long> updates)
        {
            // default nothing - only maps are affected
        }

        internal virtual void CloneFormat(LayoutElement original, Transaction ta)
        {
        }

        internal void SetRectangleWithoutSectionArrangement(RECTANGLE rect)
        {
            // Only page elements are changed; for Layer owners nothing happens. The section
            // applies the shift first and the stretch second, and addresses the element by its
            // key.
            bool notOnSection = this._owner is Layer;
            if(!notOnSection) {
                Vector v1, v2;
                StretchType str;
                // Note the order of the out arguments: v2 receives the shift vector and v1 the
                // stretch vector.
                GetShiftStretchParams(this.Rectangle, rect, out v2, out v1, out str);
                _page.Section.ShiftElements(new int[] { this.Key }, v2, false);
                _page.Section.StretchElements(new int[] { this.Key }, v1, str, false, false);
            }
        }

		// Position und Größe berechnen für Stretch() und Shift()
		private static void GetShiftStretchParams(RECTANGLE oldRect, RECTANGLE newRect, out Vector shiftVector, out Vector stretchVector, out StretchType st)
		{
			// The shift moves the Left/Top corner, and the stretch is the width gain and the
			// height loss with a bottom-right StretchType. Old Left 0, Top 100, width 50, height
			// 100 and new Left 10, Top 90, width 70, height 60 give shift (10, -10) and stretch
			// (20, 40).
			shiftVector = new Vector(newRect.Left - oldRect.Left, newRect.Top - oldRect.Top);
			stretchVector = new Vector(newRect.AbsWidth - oldRect.AbsWidth, oldRect.AbsHeight - newRect.AbsHeight);
			st = StretchType.BottomRight;
		}

        internal virtual void ReArrange_PageSizeChanged(Size size, Point centerOld, Point centerNew, double dScale)
		{
			// Assigns _rect directly, without memento, events or group update; ManagedPage is null
			// for Layer owners.
			this._rect = this.ManagedPage.ReArrange(size, this.Rectangle, centerOld, centerNew, dScale);
		}

		internal virtual void InvalidateDrawCache()
		{
			// nothing
		}

		internal virtual void CollectReferencingElements(int[] refKeys, List<int> result)
		{
			// nothing
		}

		internal virtual void CollectReferencingElements(int mapKey, int[] mapLayerKeys, List<int> result)
		{
		}

		internal virtual void CollectMapKeys(List<int> result)
		{
		}

		internal virtual void UpdateMapKey(Dictionary<int, int> mapKeyDict, Transaction ta)
		{
		}

		internal virtual void UpdateLanguage(string languageCode)
		{}

		public virtual int SingleElementCount
		{
			// A single element counts as 1; subclasses can override this count.
			get { return 1; }
		}
		#endregion
    }
}
