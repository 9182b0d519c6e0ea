using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
	/// <summary>
	/// Dichtereliefrenderer (d.h. alle Punkte in einem Polygon in Pixelrenderern rendern)
	/// </summary>
	public class DotDensityRenderer : IBackendRenderer
	{
		#region Private fields

		private const int MAX_QUEUE_SIZE = 256;

		private ProjectMember _owner;
		private MapLayer _mapLayer;
		private Layer _layer;         //Owner, falls wirklich ein Layer (AKA Themenkarte), sonst NULL
		private bool _disposed;
		private long _writeBackInternalOffset;
		private IndividualRenderer _objectRenderer;	//Responsible for Focus rendering and stuff
		private DotDensityRendererData _data;

		#endregion

		#region Constructor

		/// <summary>
		/// Erzeugung eines Renderers für einen Themenkarten-Hintergrund (also den "binnenliegenden" Renderer dafür)
		/// </summary>
		/// <param name="owner">Besitzer, muss eine Instanz Themenkarte sein</param>
		/// <param name="br">Reader, defekter Wert für null, falls aus einer XML-Datei geladen werden soll</param>
		/// <param name="offset">Block-Offset, nicht relevant falls br = null</param>
		public DotDensityRenderer(Layer owner, BinaryReader br, long offset)
		{
			_owner = owner;
			_layer = owner;
			_mapLayer = null;
			_disposed = false;
			_writeBackInternalOffset = offset;
			LoadData(br, null);
		}

		/// <summary>
		/// Erzeugung eines Renderers für einen Kartenebenen-Hintergrund, auf andere Benutzung prüfen!
		/// </summary>
		/// <param name="owner">Besitzer, muss eine Kartenebene sein, kricht aus dem Layout ein Ebenen-Symbolfixations - Flag</param>
		/// <param name="br">Reader, defekter Wert für null, falls aus einer XML-Datei geladen werden soll</param>
		/// <param name="offset">Block-Offset, nicht relevant falls br = null</param>
		/// <param name="legendSettings">Festlegung der Schriftarten nach dem Laden (nach neuem Muster)</param>
		public DotDensityRenderer(MapLayer owner, BinaryReader br, long offset, LegendSettings legendSettings)
		{
			_owner = (Layout)((ILayoutElement)owner.Map).Layout;
			_layer = (Layer)owner.Layer;
			_mapLayer = owner;
			_disposed = false;
			_writeBackInternalOffset = offset;
			LoadData(br, legendSettings);
		}

		/// <summary>
		/// Erzeugung eines Renderers für einen Themenkarten-Hintergrund (also den "binnenliegenden" Renderer dafür) aus einem
		/// XML-Element
		/// </summary>
		/// <param name="owner">Besitzer, muss eine Instanz Themenkarte sein</param>
		/// <param name="element">XML-Element, das die Renderer-Parameter enthält</param>
		public DotDensityRenderer(Layer owner, XmlElement element)
		{
			_owner = owner;
			_layer = owner;
			_mapLayer = null;
			_disposed = false;
			// XML-loaded renderers get offset 1, the same value CreateXml sets when blocks are
			// saved.
			_writeBackInternalOffset = 1L;
			LoadData(element);
		}

		/// <summary>
		/// Erzeugung eines Renderers für einen Kartenebenen-Hintergrund aus einem XML Dokument, auf andere Benutzung prüfen!
		/// </summary>
		/// <param name="owner">Besitzer, muss eine Kartenebene sein, kricht lokale Ebenenschriften aus der Layouttabelle</param>
		/// <param name="element">XML Element, das die Speicherung ab diesem Renderer enthält</param>
		public DotDensityRenderer(MapLayer owner, XmlElement element)
		{
			_owner = (Layout)((ILayoutElement)owner.Map).Layout;
			_layer = (Layer)owner.Layer;
			_mapLayer = owner;
			_disposed = false;
			_writeBackInternalOffset = 1L;
			LoadData(element);
		}

		/// <summary>
		/// Liefert unterschiedliche Pfade (in ihrer Wurzel) für Composite-Elemente und also auch Renderer (jedoch nicht für
		/// den Guppenrenderer. Falls es keinen unterschiedlichen Pfad gibt, wird Null zurückgeliefert.
		/// </summary>
		public object[] ChangePath
		{
			get
			{
				if (_mapLayer != null)
					return _mapLayer.ChangePath;
				return _layer.ChangePath;
			}
		}

		/// <summary>
		/// Teilt dem Projektrenderer(!) mit, ob der Event für eine Serialisierung zur amBILD-Datei gespeichert werden soll. Auf
		/// ein Event kann mit RenderDependent geantwortet werden, INSIDE-Dependent bedeutet, dass den Event bloss der Projektrenderer
		/// bekommt, echte Abhängigkeit, dass es vom Projektrenderer an andere Elemente weitergeleitet wird und ANTIDependent heisst,
		/// dass der Event wirklich alleine im Backend zu verarbeiten ist. Für Events, die wirklich nur das Backend brauchen, kann
		/// hier false zurückgeliefert werden, dann wird der Event nicht in der Datei gespeichert.
		/// </summary>
		/// <param name="type">Art des Events</param>
		/// <returns>True, falls der Event gespeichert werden soll, sonst False</returns>
		public bool SaveForReplay(EventHub.EventType type)
		{
			// Every event type is kept for replay.
			return true;
		}

		#endregion

		#region Load data

		private void LoadData(XmlElement element)
		{
			//Z.B. element sein:
			//<dotDensityRenderer columnId="0" dotColor="#FFFFFF" dotSize="0.1" dotFixation="Layout"
			//	unitsPerDot="1.1">
			//	<legend autoText="true" title="Fnal" subtitle="gubse"></legend>
			//</dotDensityRenderer>

			_data = new DotDensityRendererData();
			// Missing attributes fall back to defaults: column -1, dot size 0, Layout fixation,
			// one unit per dot, and both drawing flags on.
			_data.ColumnID = XmlTools.ParseIntAttribute(element, "columnId", -1);
			_data.DotColor = XmlTools.ConvertColor(element.GetAttribute("dotColor"));
			_data.DotSize = XmlTools.ParseFloatAttribute(element, "dotSize", 0);
			_data.DotSizeFixation = XmlTools.ParseEnumAttribute<SizeFixationType>(element, "dotFixation", SizeFixationType.Layout);
			_data.UnitsPerDot = XmlTools.ParseFloatAttribute(element, "unitsPerDot", 1);
			_data.DrawObjects = XmlTools.ParseBooleanAttribute(element, "drawObjects", true);
			_data.DrawTransparent = XmlTools.ParseBooleanAttribute(element, "drawTransparent", true);

			XmlElement legend = (XmlElement)element.SelectSingleNode("legend");
			// Without a legend child, the legend fields keep the defaults of a new
			// DotDensityRendererData.
			if (legend != null) {
				_data.AdjustLegendAutomatically = XmlTools.ParseBooleanAttribute(legend, "autoText", true);
				_data.LegendTitle = XmlTools.GetStringAttribute(legend, "title", "");
				_data.LegendSubtitle = XmlTools.GetStringAttribute(legend, "subtitle", "");
				_data.LegendDescription = XmlTools.GetStringAttribute(legend, "description", "");
			}
		}

		/// <summary>
		/// Meldet den Zeichner bei seinen Abhaengigkeiten
		/// </summary>
		public void InitDependencies()
		{
			//find a sibling IndividualRenderer
			_objectRenderer = null;
			IBackendRenderer irr;
			// _mapLayer must be set here. The first sibling of individual type becomes the outline
			// renderer, and it stays null if there is none.
			foreach (ILayerRenderer ilr in _mapLayer.Renderers) {
				irr = (IBackendRenderer) ilr;
				if (irr.Type == (ushort) BuiltinLayerRendererType.IndividualRenderer) {
					_objectRenderer = (IndividualRenderer)irr;
					break;
				}
			}
			// Events are registered only when a layer exists, because every registration refers to
			// _layer or its columns.
			if (_layer != null)
				RegisterEvents();
		}

		private void LoadData(BinaryReader br, LegendSettings legendSettings)
		{
			// A null reader yields default settings. CreateCopy relies on this and sets the data
			// afterwards.
			if (br != null) {
				RGX_DotDensityRenderer rgx = RGX_DotDensityRenderer.ReadFrom(br);

				_data = new DotDensityRendererData();
				_data.ColumnID = rgx.ColumnID;
				_data.DotColor = Color.FromArgb(rgx.DotColor);
				_data.DotSize = rgx.DotSize;
				_data.DotSizeFixation = (SizeFixationType) rgx.DotSizeFixation;
				_data.DrawObjects = rgx.DrawObjectOutlines != 0;
				// The binary record has no field for transparency, so binary loads always draw
				// transparently.
				_data.DrawTransparent = true;
				_data.UnitsPerDot = rgx.UnitsPerDot;
				_data.AdjustLegendAutomatically = rgx.AdjustLegendAutomatically != 0;
				
				// Fonts stored in the binary record only go to the layout's legend settings. The
				// description font fills both Heading3 and Normal.
				if (legendSettings != null) {
					//new fonts
					legendSettings.Heading1Font = rgx.LegendTitleFont.ToFontDescription();
					legendSettings.Heading2Font = rgx.LegendSubtitleFont.ToFontDescription();
					legendSettings.Heading3Font = legendSettings.NormalFont = rgx.LegendDescriptionFont.ToFontDescription();
				}
				// The three legend strings follow the fixed struct directly as UTF-8 bytes. They
				// come in the order title, subtitle, description, with lengths taken from the
				// struct. This order must match SaveTo.
				_data.LegendTitle = Encoding.UTF8.GetString(br.ReadBytes(rgx.TitleLength));
				_data.LegendSubtitle = Encoding.UTF8.GetString(br.ReadBytes(rgx.SubtitleLength));
				_data.LegendDescription = Encoding.UTF8.GetString(br.ReadBytes(rgx.DescriptionLength));
			} else
				_data = new DotDensityRendererData();	//Create defaults
		}

		#endregion

		#region Renderer interface implementation

		/// <summary>
		/// Speichert die Attribute des Zeichners inklusive der Referenzlisten in die übergebene Datei
		/// </summary>
		/// <param name="bw">Schreiber</param>
		/// <param name="saveBlocks"></param>
		/// <param name="exportHints"></param>
		public void SaveTo(BinaryWriter bw, bool saveBlocks, object exportHints)
		{
			// The layout is: renderer type, then the remaining byte count, then the struct, then
			// the title, subtitle and description bytes. The count must equal what GetDataSize
			// computes, or readers that skip blocks by size will lose their place.
			bw.Write(Type);
			//Größe des Rests
			int dataSize = GetDataSize(exportHints);
			bw.Write(dataSize);

			RGX_DotDensityRenderer rgx = new RGX_DotDensityRenderer();
			rgx.ColumnID = _data.ColumnID;
			rgx.DotColor = _data.DotColor.ToArgb();
			rgx.DotSize = _data.DotSize;
			rgx.DotSizeFixation = (byte) _data.DotSizeFixation;
			rgx.DrawObjectOutlines = (byte) (_data.DrawObjects ? 1 : 0);
			rgx.UnitsPerDot = _data.UnitsPerDot;
			rgx.AdjustLegendAutomatically = (byte) (_data.AdjustLegendAutomatically ? 1 : 0);
			//Fonts here, but are not used from this file but a layout
			rgx.LegendDescriptionFont = new RGX_FontDescription(FontDescription.CreateDefault());
			rgx.LegendTitleFont = new RGX_FontDescription(FontDescription.CreateDefault());
			rgx.LegendSubtitleFont = new RGX_FontDescription(FontDescription.CreateDefault());
			byte[] titleBytes = Encoding.UTF8.GetBytes(_data.LegendTitle);
			byte[] subtitleBytes = Encoding.UTF8.GetBytes(_data.LegendSubtitle);
			byte[] descriptionBytes = Encoding.UTF8.GetBytes(_data.LegendDescription);
			rgx.TitleLength = titleBytes.Length;
			rgx.SubtitleLength = subtitleBytes.Length;
			rgx.DescriptionLength = descriptionBytes.Length;
			rgx.WriteTo(bw);

			bw.Write(titleBytes);
			bw.Write(subtitleBytes);
			bw.Write(descriptionBytes);
		}


		/// <summary>
		/// Liefert die Standardgröße des Renderers in Bytes - falls sie liefert, ansonsten -1
		/// </summary>
		/// <returns>Größe, falls fix, sonst -1</returns>
		public unsafe int GetDataSize(object exportHints)
		{
			// The size is the fixed struct plus the UTF-8 byte counts of the three strings, not
			// their character counts. For example, a title "Müll" counts 5 bytes, because ü takes
			// two.
			int dataSize = sizeof(RGX_DotDensityRenderer);
			dataSize += Encoding.UTF8.GetByteCount(_data.LegendTitle);
			dataSize += Encoding.UTF8.GetByteCount(_data.LegendSubtitle);
			dataSize += Encoding.UTF8.GetByteCount(_data.LegendDescription);
			return dataSize;
		}

		/// <summary>
		/// Zeichnet die Objekte aus der Geogr. Umrandung in das Ausgabemedium
		/// </summary>
		/// <param name="geoBox">Zu zeichnende Geogr.Umrandung</param>
		/// <param name="drawManager">Zu zeichnende(s) Ausgabemedium/dc</param>
		/// <param name="dmBuffer">Puffer für die Zeichenvorgänge</param>
		/// <param name="safeGeoDistance">Maß für Randklippungen, das sichergestellt sein muss</param>
		/// <param name="sortedIndices">Liste der indizes (unsortiert) sortierter, zu zeichnender Objekte oder null für alle Objekte</param>
		public unsafe void Draw(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, int[] sortedIndices)
		{
			//First we're drawing the surrounding (minus holes) of all regarded objects
			if (_data.DrawObjects && _objectRenderer != null) {
				if (_layer.Type == LayerType.Geometric && !_data.DrawTransparent)
					_objectRenderer.Draw(geoBox, drawManager, dmBuffer, safeGeoDistance, sortedIndices);
				else
					_objectRenderer.DrawTransparent(geoBox, drawManager, dmBuffer, safeGeoDistance, sortedIndices);
			}

			//Now we can render the dots
			if (_layer.Type != LayerType.Geometric)
				return;

			//Generate the renderBuffer
			_layer.ReadLock();
			Column column = (Column)_layer.GetColumnByID(_data.ColumnID);
			// If the configured column no longer exists, there is nothing to count, so no dots are
			// drawn.
			if (column == null)
				return;

			// DotSize is in layout units unless fixed to Geo. In that case it is converted with
			// the current transformation first, so dots scale with the map.
			float dotSize = _data.DotSize;
			if (_data.DotSizeFixation == SizeFixationType.Geo)
				dotSize = (float)Map.GeoToLayout(drawManager.Transformation, (double)dotSize);
			SizeF pixelSize = drawManager.LDC.FromLayoutToClipBoxPixel(new SizeF(dotSize, dotSize));
			// Each dimension is clamped to at least one pixel, so tiny or zero sizes still produce
			// a visible dot.
			pixelSize.Width = Math.Max(pixelSize.Width, 1);
			pixelSize.Height = Math.Max(pixelSize.Height, 1);

			//Setup Brush
			drawManager.InitBrushes(1);
			BrushDescription bd = BrushDescription.CreateDefault();
			bd.Foreground = _data.DotColor;
			drawManager.SetupBrush(0, bd);
			drawManager.LayerType = LayerType.Geometric;

			//Iterate over all objects (both tile and normal storage)
			int numTiles = 0;
			// -1 never equals a valid objRef, so without tiles the tile branch is never entered.
			int nextTile = -1;
			if (_layer.UseTiles_Impl)
				nextTile = 0;
			// Futures run ahead of drawing so point generation can overlap with it. The queue is
			// capped at MAX_QUEUE_SIZE so that at most 256 computed point arrays are held in
			// memory at once.
			Queue<Future<Point[]>> objectPointQueue = new Queue<Future<Point[]>>(MAX_QUEUE_SIZE); //Do not allow more than 256 queued futures (otherwise can lead to high memory consumption)
			for (int objRef = 0; objRef < _layer.PhysicalObjectCount_Impl; objRef++) {
				// With tiled storage, objects come in consecutive runs, one per tile. nextTile
				// holds the first object index of the next tile, so a new tile description is read
				// exactly at each run boundary.
				if (objRef == nextTile) {
					// The descriptions sit after a block header and one int in the geo index
					// block, one fixed-size record per tile. Tile n starts at
					// sizeof(RGX_BlockHeader) + sizeof(int) + n * sizeof(RGX_TileDescription).
					// numTiles counts the tiles read so far, so it picks the next record.
					RGX_TileDescription rgxTile = new RGX_TileDescription();
					((Project)_layer.Project).ReadTo(_layer.GeoIndexBlockOffset,
						sizeof(RGX_BlockHeader) + sizeof(int) + numTiles * sizeof(RGX_TileDescription),
						&rgxTile, sizeof(RGX_TileDescription), _layer.Key);
					++numTiles;
					nextTile = rgxTile.FirstObjectIndex + rgxTile.ObjectCount;
					if (!rgxTile.BoundingBox.ToBoundingBox().Overlaps(geoBox)) {
						// A tile outside geoBox is skipped whole. objRef is set to the tile's last
						// index, so the loop's ++ lands on the first index of the following tile,
						// which equals nextTile. For example, FirstObjectIndex 100 and ObjectCount
						// 50 set objRef to 149, and the next pass starts at 150.
						objRef = rgxTile.FirstObjectIndex + rgxTile.ObjectCount - 1;
						continue;
					}
				}
				if (_layer.IsDeletedOrGrouped_Impl(objRef) || !_mapLayer.IsObjectVisible_Impl(objRef))
					continue;
				// Array.BinarySearch only gives correct results if sortedIndices is in ascending
				// order. A null list means every object is drawn.
				if (sortedIndices != null && Array.BinarySearch(sortedIndices, objRef) < 0)
					continue;

				// Objects with a null value get no dots at all, rather than being counted as zero.
				if (column.IsNullable_Impl && column.IsNull_Impl(objRef))
					continue; // We don't allow holes in the field renderer, since most of those renderers don't support them

				float value = (float)column.GetValueAsDecimal(objRef);
				// Dot count is the value divided by UnitsPerDot, rounded. For example, 1234 with
				// 100 units per dot gives 12.34, which becomes 12 dots. Math.Round rounds halves
				// to the even number, so 2.5 gives 2 and 3.5 gives 4. Zero or negative results are
				// skipped.
				int dots = (int)Math.Round(value / _data.UnitsPerDot);
				if (dots <= 0)
					continue;

				// The box test comes after the value test, so objects without dots never have
				// their box fetched.
				BoundingBox box = _layer.GetGeoObjectBox_Unsorted_Impl(objRef);
				if (!box.Overlaps(geoBox))
					continue;

				// This draining step keeps results in enqueue order. Only futures whose result is
				// already available are taken off the front, so the render thread does not block
				// on unfinished work. The one exception is when the queue is full: then the oldest
				// future is awaited to make room.
				while (objectPointQueue.Count > 0) { //Dequeue all tasks which aren't worth waiting (have no result ready) and store result
					Future<Point[]> f = objectPointQueue.Peek();
					// Peek comes before Dequeue on purpose. A future that is neither ready nor
					// forced by a full queue stays queued, and the loop stops at the first such
					// entry.
					if (f.IsAvailable || objectPointQueue.Count >= MAX_QUEUE_SIZE) {
						//Only when it's worth waiting for the result, may we actually stop for it. otherwise remove the future from the queue
						//But be careful NOT to do a dequeue earlier since a Future might not have a value, yet. Otherwise the rendering thread is blocked
						//for a pixel renderer until the computation for it's one-and-only future is finished.
						objectPointQueue.Dequeue();

						DrawResult(f, geoBox, drawManager, pixelSize);
					} else
						break;
				}

				// Checking cancellation once per object lets a long draw stop early. Results
				// already queued are still drawn below.
				drawManager.ClearObject(dmBuffer);
				if (drawManager.Cancelled)
					break; //External test for cancel

				// The delegate runs later, possibly after the loop has moved on. It must capture a
				// per-iteration copy of objRef, because the loop variable itself keeps changing.
				// dots is declared inside the loop body, so it is already a fresh variable on
				// every iteration.
				int localIndex = objRef;
				Future<Point[]> future = new Future<Point[]>(delegate(FutureCancelCallback cancelCallback) {
						// The worker takes its own read lock in the current transaction with the
						// cancel callback. A cancelled future gives an empty array instead of
						// null.
						_layer.ReadLock(Backend.CurrentTransaction, cancelCallback);
						//Test for cancellation
						if (cancelCallback())
							return new Point[0];
						return _layer.GetGeoRandomPoints_Unsorted(localIndex, dots); //Cancellation is checked regularly
					}
				);
				objectPointQueue.Enqueue(future);
			}

			//Wait for still computed tasks and draw/dispose it
			while (objectPointQueue.Count > 0)
				DrawResult(objectPointQueue.Dequeue(), geoBox, drawManager, pixelSize);
		}

		private static void DrawResult(Future<Point[]> points, BoundingBox geoBox, DrawManager drawManager, SizeF pixelSize)
		{
			Point[] result = points.Value;
			// A future can give a null Value, and then there is nothing to draw for it.
			if (result == null) return;
			for (int i = 0; i < result.Length; i++) {
				// Random points can fall outside the requested region when an object only partly
				// overlaps it. Only points inside geoBox are projected and drawn.
				if (geoBox.Contains(result[i])) {
					// The point is converted geo to projected, then to layout through the
					// transformation, then to clip-box pixels.
					PointF draw = drawManager.Transformation.ApplyForward(drawManager.Projection.Project(result[i]));
					PointF pixel = drawManager.LDC.FromLayoutToClipBoxPixel_Float(draw);
					drawManager.DrawPixelEllipse(pixel, pixelSize.Width, pixelSize.Height, 0, -1);
				}
			}	
		}

		public void DrawSelection(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool toggle)
		{
			DrawSelection((UserLayerView) _layer.CurrentUserView, geoBox, drawManager, dmBuffer, safeGeoDistance, toggle);
		}
	
		public void DrawSelection(UserLayerView ulv, BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool toggle)
		{
			_objectRenderer.DrawSelection(ulv, geoBox, drawManager, dmBuffer, safeGeoDistance, toggle);
		}

		/// <summary>
		/// Render indices of found objects
		/// </summary>
		public void DrawIndices(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, List<int> mapping, bool visible)
		{
			_objectRenderer.DrawIndices(geoBox, drawManager, dmBuffer, safeGeoDistance, mapping, visible);
		}

		public void ForEachObjectInsideRegion(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, GraphicObjectAction action, bool testInvisibleObjects)
		{
			_objectRenderer.ForEachObjectInsideRegion(geoBox, drawManager, dmBuffer, safeGeoDistance, action, testInvisibleObjects);
		}

		/// <summary>
		/// Liefert den Offset des Renderers im Backend, nur bei Themenkarten interessant, nach einem Commit.
		/// </summary>
		public long WriteBackInternalOffset
		{
			get { return _writeBackInternalOffset; }
			set { _writeBackInternalOffset = value; }
		}

		/// <summary>
		/// Ungültig machen des Renderers, also Freigabe aller Resourcen, damit der Renderer
		/// wirklich weggeworfen werden kann - oder Vorbereitung auf Wiederherstellung eines alten Ursprungs -
		/// Rücksetzen der Aktion.
		/// </summary>
		public void Revert()
		{
			Dispose();
		}

		/// <summary>
		/// Test, ob das Objekt eine Beschriftung bekommen soll
		/// </summary>
		/// <param name="unsortedObjectIndex">unsortierter Index des Objektes</param>
		/// <returns>true für Beschriftung, false andernfalls</returns>
		public bool AllowLabel(int unsortedObjectIndex)
		{
			return true;
		}

		/// <summary>
		/// Liefert eine Ankerposition an, falls sinnvoll, sonst der übergebene Wert
		/// </summary>
		/// <param name="unsortedObjectIndex">unsortierter Index des Objektes</param>
		/// <param name="lpt">Position outside/inside</param>
		/// <param name="labelPoint">übergebener Wert</param>
		/// <param name="alignment">Ausrichtung der Beschriftung</param>
		/// <param name="skinItem">Das Objekt, dem der Renderer hier zugeordnet ist, muss von der Logik gestellt werden,
		/// da dort die ganze Skinverwaltung zur Verfügung steht.</param>
		/// <param name="proj">aktuelle Projektion</param>
		/// <param name="tf">aktuelle Transformation</param>
		/// <param name="centralPoint">Mittelpunkt der Karte</param>
		/// <returns>Ankerposition</returns>
		public Point GetAnchorPoint(int unsortedObjectIndex, LabelPositionType lpt, Point labelPoint,
		                            ref ContentAlignment alignment, IMapItem skinItem, IProjection proj, Transformation tf,
		                            Point centralPoint)
		{
			return _objectRenderer.GetAnchorPoint(unsortedObjectIndex, lpt, labelPoint, ref alignment, skinItem, proj, tf, centralPoint);
		}

		/// <summary>
		/// Fordert Renderer auf, ein ohne Clipping horizontal/vertikal ausgerichtetes Rechteck für die ausgewählten/alle Objekte in
		/// Layoutkoordinaten zurückzuliefern
		/// </summary>
		/// <param name="onlySelected">True, falls nur ausgewählte Objekte betrachtet werden</param>
		/// <param name="skinItem">Das Objekt, dem der Renderer hier zugeordnet ist, muss von der Logik gestellt werden,
		/// da dort die ganze Skinverwaltung zur Verfügung steht.</param>
		/// <param name="ulv">User-View, die benutzt wird, die aktuelle oder eine permanente, null für aktuelle.</param>
		/// <param name="keyList">Liste der im Datensatz zu betrachtenden Schlüsselobjekte, null für alle.</param>
		/// <returns>Berechnetes Rechteck oder Unknown, falls leere Liste, Auswahl oder nicht benutzt. Das Koordinatensystem
		/// der Kartenebene Die Koordinaten sind in meistens positiv, ausser der Y-Wert bei ganzweltlichen Projektionen.</returns>
		public RectF GetFitRectangle(bool onlySelected, IMapItem skinItem, UserLayerView ulv, int[] keyList)
		{
			return _objectRenderer.GetFitRectangle(onlySelected, skinItem, ulv, keyList);
		}

		/// <summary>
		/// Gibt die maximale Reichweite in x- und y-Richtung, die der Renderer beim Zeichnen verbrauchen kann, vom Aufhängepunkt aus
		/// </summary>
		/// <param name="skinItem">Das Objekt, dem der Renderer hier zugeordnet ist, muss von der Logik gestellt werden, da dort die ganze Skinverwaltung zur Verfügung steht.</param>
		/// <param name="transf">Aktuelle geometrische Transformation</param>
		/// <param name="proj">Aktuelle Projektion</param>
		/// <param name="refPoint">Geographischer Mittelpunkt der Karte</param>
		/// <returns>Rechteck, enthält maximale Werte, die in +-Koordinaten in der Ausgabe liegt</returns>
		public RECTANGLE GetMaxDrawOffset(IMapItem skinItem, Transformation transf, IProjection proj, Point refPoint)
		{
			RECTANGLE res = new RECTANGLE(0, 0, 0, 0);
			if (_objectRenderer != null)
				res = _objectRenderer.GetMaxDrawOffset(skinItem, transf, proj, refPoint);
			// The offset is half the dot size, rounded up. For example, a size of 3 gives 2. For
			// Geo fixation the size is scaled by the geometric mean of the absolute x and y scale
			// factors: size 4 with factors 2 and 0.5 gives sqrt(1) = 1, so ceiling(2 * 1) = 2.
			int size = (int) Math.Ceiling(_data.DotSize / 2);
			if (_data.DotSizeFixation == SizeFixationType.Geo)
				size = (int) Math.Ceiling(_data.DotSize / 2 * Math.Sqrt(Math.Abs(transf.XScaleFactor * transf.YScaleFactor)));
			// The result only grows the outline renderer's extent, never shrinks it. Top is
			// positive and Bottom negative here.
			res.Left = Math.Min(res.Left, -size);
			res.Right = Math.Max(res.Right, size);
			res.Top = Math.Max(res.Top, size);
			res.Bottom = Math.Min(res.Bottom, -size);
			return res;
		}

		#endregion

		#region IProjectMember Members

		/// <summary>
		/// Erstellt eine Kopie des Renderers und ordnet ihn der gegebenen Karte zu
		/// </summary>
		/// <param name="forMapLayer">Die Kartenebene, die der Renderer zugewiesen bekommen soll</param>
		/// <returns>Kopie</returns>
		public IBackendRenderer CreateCopy(IMapLayer forMapLayer)
		{
			//We are reading all needed data too, because we don't know in which
			//context we are.
			DotDensityRenderer copy = new DotDensityRenderer((MapLayer)forMapLayer, null, -1, null);
			// The copy receives its data through SetParameter. That clones it and applies the same
			// normalisation and fixation conversion against the new map layer.
			copy.SetParameter("DATA", new object[] {_data});
			return copy;
		}

		/// <summary>
		/// Liefert den Besitzer des Objektes, bei dunklen Objekten NULL. Hier kann der Besitzer nicht ersetzt werden.
		/// </summary>
		public IProjectMember Owner
		{
			get { return _owner; }
		}

		/// <summary>
		/// Liefert den Wert für einen Key für eine vorgegebene, objektspezifische Datenstruktur/Eigenschaft. Dabei kann es sich
		/// um private Datenstrukturen handeln, die mit GetParameter geholt und mit SetParameter gesetzt werden. So können
		/// Funktionen realisiert werden, die in der Art der Datenstrukturen nicht vordefiniert sind. Dabei können
		/// verschiedene Typen (CommandHandle, ...) definiert werden, aber auch Aktionen gestartet werden. Die Semantik muss
		/// für jeden Typ vereinbart werden.
		/// </summary>
		/// <param name="paramKey">Bezeichner der Eigenschaft (Typ)</param>
		/// <param name="keys">Spezifische Parameter, falls für die Art der Eigenschaft benutzt</param>
		/// <returns>Rückgabewert</returns>
		public object GetParameter(string paramKey, params object[] keys)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction(null);
			try {
				_owner.ReadLock(ta);

				switch (paramKey) {
					case "DATA":
						//Create copy to not break encapsulation
						return _data.DeepClone();
					case "LEGEND_DEFAULT_TEXTS":
						_layer.ReadLock(ta);
						//Keys interpretation: 0 = Renderer data
						DotDensityRendererData data = (DotDensityRendererData) keys[0];
						Column column = (Column)_layer.GetColumnByID(data.ColumnID);
						if (column != null) {
							data.LegendTitle = column.Name;
							// Example: a prefix "€", 100 units per dot and no suffix give "= €"
							// followed by the column's formatting of 100.
							data.LegendDescription = "= " + column.Prefix + column.Format(data.UnitsPerDot) + column.Suffix;
						} else {
							data.LegendTitle = "";
							data.LegendDescription = "= " + data.UnitsPerDot;
						}
						data.LegendSubtitle = _layer.Name;
						return data;
				}
				return null;
			} 
			catch {
				_owner.RollbackTransaction(); //for sure
				throw;
			}
			finally {
				_owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Registriert sich bei Zeichnerrelevanten Events (Innere Routine)
		/// </summary>
		private void RegisterEvents()
		{
			//STRUCTURE_DEPENDENCIES
			EventHub.Register(new EventHub.Listener(HandleEvents), _layer, EventHub.EventType.GeometryChanged);
			EventHub.Register(new EventHub.Listener(HandleEvents), _layer, EventHub.EventType.ObjectsChanged);
			EventHub.Register(new EventHub.Listener(HandleEvents), _mapLayer, EventHub.EventType.ObjectVisibilityChanged);
			//DATA_DEPENDENCIES
			EventHub.Register(new EventHub.Listener(HandleEvents), _layer.GetColumnByID(_data.ColumnID) as Column, 
				EventHub.EventType.DataChanged);
			EventHub.Register(new EventHub.Listener(HandleDataChanged), this, EventHub.EventType.RendererDataChanged);
			EventHub.Register(new EventHub.Listener(HandleDataChanged), _layer, EventHub.EventType.ColumnsChanged);
			//PEN_DEPENDENCIES
			EventHub.Register(new EventHub.Listener(HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
			//BRUSH_DEPENDENCIES
			EventHub.Register(new EventHub.Listener(HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.BrushChanged);
			//META_DEPENDENCIES
			EventHub.Register(new EventHub.Listener(HandleRenderersChanged), _mapLayer, EventHub.EventType.RenderersChanged);
			//LEGEND_DEPENDENCIES
			EventHub.Register(new EventHub.Listener(HandlePotentialLegendUpdate), _layer, EventHub.EventType.NameChanged);
			EventHub.Register(new EventHub.Listener(HandlePotentialLegendUpdate), _layer.GetColumnByID(_data.ColumnID) as Column,
				EventHub.EventType.NameChanged);
		}

		/// <summary>
		/// Deregistriert sich
		/// </summary>
		private void DeregisterEvents()
		{
			EventHub.DeregisterAllForListener(this);
		}

		/// <summary>
		/// Wird aufgerufen, wenn der Kartenebene die Stiftquelle ausgetauscht wird, hier auch nur für den eigenen Renderer bemerkenswert
		/// </summary>
		/// <param name="ta">Transaktion für die Änderung</param>
		/// <param name="sender">Die auslösende Instanz</param>
		/// <param name="type">Die Art der Änderung</param>
		/// <param name="postEvent">true für Nachritt des Events (falls NotifyParent explizit aufgerufen bzw. für Write-Transaktionen), false, falls Vorwarnung</param>
		/// <param name="args">Weitere Parameter (hier nicht verwendet)</param>
		private void HandleRenderersChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// The individual renderer can be exchanged by this event. Pen and brush listeners are
			// therefore moved from the old one before the change to the new one after it.
			if (!postEvent) {
				EventHub.Deregister(new EventHub.Listener(HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
				EventHub.Deregister(new EventHub.Listener(HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.BrushChanged);
			} else {
				EventHub.Register(new EventHub.Listener(HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
				EventHub.Register(new EventHub.Listener(HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.BrushChanged);
			}
			HandleEvents(ta, sender, type, postEvent, args);
		}

		/// <summary>
		/// Wird aufgerufen, wenn ein Spaltenwert im Projekt ausgetauscht worden ist. Für diesen Zeichner bedeutet dies, dass die
		/// betroffene Spalte auch bemerkt wird, falls sie ausgetauscht wurde, da eine andere Spalte benutzt wird
		/// </summary>
		/// <param name="ta">Transaktion für die Änderung</param>
		/// <param name="sender">Die auslösende Instanz</param>
		/// <param name="type">Die Art der Änderung</param>
		/// <param name="postEvent">true für Nachritt des Events (falls NotifyParent explizit aufgerufen bzw. für Write-Transaktionen), false, falls Vorwarnung</param>
		/// <param name="args">Weitere Parameter (hier nicht verwendet)</param>
		private void HandleDataChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// A ColumnsChanged event concerns this renderer only if its column ID appears in args.
			// Null args are ignored as well.
			if (type == EventHub.EventType.ColumnsChanged) {
				//Check for the weird case that the column data changes but regards another column
				if (args == null || Array.IndexOf(args, _data.ColumnID) < 0)
					return;
			}

			// Before a change, listeners come off the current column. After the change, they go
			// onto whatever column the ID now resolves to, so listeners follow a replaced column.
			if (!postEvent) {
				EventHub.Deregister(new EventHub.Listener(HandleEvents), _layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.DataChanged);
				EventHub.Deregister(new EventHub.Listener(HandlePotentialLegendUpdate), _layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.NameChanged);
			} else {
				EventHub.Register(new EventHub.Listener(HandleEvents), _layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.DataChanged);
				EventHub.Register(new EventHub.Listener(HandlePotentialLegendUpdate), _layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.NameChanged);
			}

			HandleEvents(ta, sender, type, postEvent, null);
		}

		/// <summary>
		/// Wird aufgerufen, wenn Abhängigkeit zutritt
		/// </summary>
		/// <param name="ta">Transaktion der Änderung</param>
		/// <param name="sender">Auslöser des Events</param>
		/// <param name="type">Art des Events</param>
		/// <param name="postEvent">True, wenn nach der Änderung</param>
		/// <param name="args">Zusatzargumente (nicht benutzt)</param>
		private void HandleEvents(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// Events are ignored unless this renderer is the active, visible renderer of a live
			// map layer, because otherwise nothing it draws is on screen.
			if (_mapLayer == null || _mapLayer.Deleted || !_mapLayer.CurrentlyVisible(_mapLayer.Map.Scale) 
				|| _mapLayer.ActiveRenderer != this)
				return;
			if (type == EventHub.EventType.SymbolRedrawn)
				return;		//no change in dot density renderer

			// Changes coming from the individual renderer only matter when outlines are drawn, and
			// its own redraw logic handles them.
			if (sender is IndividualRenderer) {
				if (!_data.DrawObjects)
					return;

				//We always process the drawing of the IndividualRenderer, because its the way it's handled in all
				//other tools - they just call the object renderers
				((IndividualRenderer)_mapLayer.GetIndividualRenderer()).RedrawOnEvent(ta, postEvent, args);
				return;
			}

			//Otherwise it's always a RendererDataChanged event
			RedrawOnEvent(args);
		}

		public void RedrawOnEvent(object[] args)
		{
			//In this case all sorts of dependencies are covered by the individual renderer, we just need to redraw the object
			//areas
			IProjection proj = _mapLayer.Map.Projection;
			Transformation tf = _mapLayer.Map.Transformation;
			Point cp = _mapLayer.Map.CentralPoint;

			// Small ranges are redrawn object by object. For example, a range spanning 10 objects
			// adds up to 10 small rectangles. Anything over 25, or without a range, redraws a
			// larger area.
			if (args != null && args.Length > 0 && args[0] is EventHub.ObjectRange) {
				EventHub.ObjectRange range = (EventHub.ObjectRange) args[0];
				if (range.MaxSpan <= 25) {
					foreach (int unsortedIndex in range.UnsortedIndices(_layer)) {
						BoundingBox geoBox = _layer.GetGeoObjectBox_Unsorted_Impl(unsortedIndex);
						RectF layoutBox = tf.ApplyForward(proj.Project(geoBox), true);
						_mapLayer.AddRedrawRectangle(layoutBox, false);
					}
					return;
				}
			}

			// If the map uses the layer's default projection, the layer's precomputed projected
			// box can be transformed directly. Otherwise the whole map is invalidated with an
			// infinite rectangle.
			if (_layer.DefaultProjection.Equals(proj)) {
				RectF layoutBox = tf.ApplyForward(_layer.ProjectedBoundingBox, true);
				_mapLayer.AddRedrawRectangle(layoutBox, false);
			} else {
				//Rewrite everything
				_mapLayer.AddRedrawRectangle(new RectF(float.NegativeInfinity, float.PositiveInfinity, 
					float.PositiveInfinity, float.NegativeInfinity), false);
			}
		}

		#endregion

		/// <summary>
		/// Aufräumen von sich selbst
		/// </summary>
		public void Destroy()
		{
			Dispose();
		}

		/// <summary>
		/// Setzt den Wert für einen Key für eine vorgegebene, objektspezifische Datenstruktur/Eigenschaft.
		/// </summary>
		/// <param name="paramKey">Bezeichner der Eigenschaft (Typ)</param>
		/// <param name="parameters">Spezifische Parameter, falls für die Art der Eigenschaft benutzt</param>
		/// <returns>Rückgabewert</returns>
		public void SetParameter(string paramKey, params object[] parameters)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction("TA_FormatObject");
			try {
				_owner.WriteLock(ta);
				//Send event before change
				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, false);

				switch (paramKey) {
					case "DATA":
						// The memento is taken before _data is replaced, so undo restores the
						// previous settings.
						ta.SaveObjectMemento(this);
						_data = ((DotDensityRendererData) parameters[0]).DeepClone();

						// A zero or negative UnitsPerDot is replaced by 1. Draw divides by it, so
						// this keeps the dot count finite and meaningful.
						if (_data.UnitsPerDot <= 0)
							_data.UnitsPerDot = 1;

						// For layouts, the incoming size is converted so its fixation agrees with
						// the map layer's symbol policy. For example, a Geo size on a layout-fixed
						// layer is turned into the equivalent layout size.
						if (_owner is Layout) {
							if (_mapLayer.SymbolsAreLayoutFixed) {
								if (_data.DotSizeFixation == SizeFixationType.Geo) {
									_data.DotSizeFixation = SizeFixationType.Layout;
									_data.DotSize = (float)_mapLayer.Map.GeoToLayout(_data.DotSize);
								}
							} else {
								if (_data.DotSizeFixation == SizeFixationType.Layout) {
									_data.DotSizeFixation = SizeFixationType.Geo;
									_data.DotSize = (float)_mapLayer.Map.LayoutToGeo(_data.DotSize);
								}
							}
						}

						//Update legend
						if (_data.AdjustLegendAutomatically)
							UpdateLegendAutoText();
						break;
				}

				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, true);
			} 
			catch {
				_owner.RollbackTransaction(); //for sure
				throw;
			}
			finally {
				_owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Liefert den Typ zurück
		/// </summary>
		public ushort Type
		{
			get { return (ushort) BuiltinLayerRendererType.DotDensityRenderer; }
		}

		/// <summary>
		/// Liefert die MapLayer, falls zugeordnet, ansonsten null
		/// </summary>
		public IMapLayer MapLayer
		{
			get { return _mapLayer; }
		}

		/// <summary>
		/// Liefert einem Wert das aktuell vom Renderer referenzierte Datenobjekt vom Typ ILayer zurück.
		/// </summary>
		/// <remarks>
		/// Dies ist für den MapLayerRenderer immer NULL.
		/// </remarks>
		public ILayer ReferencedLayer
		{
			get { return null; }
		}

		/// <summary>
		/// Erzeugt einen Undo-Speicherpunkt für alle Änderungen an diesem Objekt
		/// </summary>
		/// <returns>Memento</returns>
		public IMemento CreateMemento()
		{
			return new Memento {Data = _data.DeepClone()};
		}

		/// <summary>
		/// Das Objekt bekommt die Gelegenheit, seine Referenzzählungen offenzulegen für nachfolgende Verarbeitungsschritte
		/// </summary>
		/// <param name="memento">Zu verarbeitender Memento</param>
		/// <param name="changes">Liste aus den Schlüsseln und den neuen Referenzzählungen (bzw. deren Änderungen)</param>
		public void GetUndoReferenceCountChanges(IMemento memento, Dictionary<string, int> changes)
		{
		}

		/// <summary>
		/// Das Objekt wird auf den Sollzustand (memento) gesetzt, es müssen also alle Attribute, die überschrieben sind,
		/// auf den Wert des Mementos gesetzt werden.
		/// </summary>
		/// <param name="memento">Zustand, der verwendet werden soll</param>
		public void RestoreState(IMemento memento)
		{
			// The memento's data object is adopted as is. CreateMemento stores a deep clone, so it
			// is not shared with live state.
			_data = ((Memento) memento).Data;
		}

		#region Import support interface

		/// <summary>
		/// Liefert den Offset der RGX/AS-Datei in der Backend-Datei, in der der entsprechende Block-Code
		/// steht. Darf bloss von Blocken aus den Dateien ab/is, aufgerufen werden (ist nur dann notwendig).
		/// </summary>
		/// <param name="blockCode">Block-Code</param>
		public long GetBaseOffset(int blockCode)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Schreibt ein XML-Element, das diese Objekt beschreibt, in ein vorgegebenes XML-Dokument.
		/// </summary>
		/// <param name="xmlDoc">XML-Dokument, in das das Element geschrieben wird</param>
		/// <param name="saveBlocks">True, falls die Blöcke auch gespeichert werden sollen</param>
		/// <param name="exportHints">Exporttipps, die dem Target mitteilt, welcher Datentyp an ExportBlocks hier rein_kommt, mit dieser Version null</param>
		/// <returns>XML-Element, muss kein Wurzelement sein (bei einige Objekten mit Kindobjekten)</returns>
		public XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints)
		{
			// Saving blocks to XML resets the internal offset to 1, matching the XML-loading
			// constructors.
			if (saveBlocks)
				_writeBackInternalOffset = 1;

			//Z.B. Element sein:
			//<dotDensityRenderer columnId="0" dotColor="#FFFFFF" dotSize="0.1" dotFixation="Layout" unitsPerDot="1.1">
			//	<legend autoText="true" title="Fnal" subtitle="gubse"></legend>
			//</dotDensityRenderer>

			XmlElement xml = xmlDoc.CreateElement("dotDensityRenderer");
			xml.SetAttribute("columnId", XmlTools.Format(_data.ColumnID));						
			xml.SetAttribute("dotColor", XmlTools.ConvertColor(_data.DotColor));
			xml.SetAttribute("dotSize", XmlTools.Format(_data.DotSize));
			xml.SetAttribute("dotFixation", _data.DotSizeFixation.ToString());
			xml.SetAttribute("unitsPerDot", XmlTools.Format(_data.UnitsPerDot));
			xml.SetAttribute("drawObjects", XmlTools.Format(_data.DrawObjects));
			xml.SetAttribute("drawTransparent", XmlTools.Format(_data.DrawTransparent));

			XmlElement legend = xmlDoc.CreateElement("legend");
			xml.AppendChild(legend);
			legend.SetAttribute("autoText", XmlTools.Format(_data.AdjustLegendAutomatically));
			// Null legend strings are left out, so loading falls back to an empty string for them.
			if (_data.LegendTitle != null)
				legend.SetAttribute("title", _data.LegendTitle);
			if (_data.LegendSubtitle != null)
				legend.SetAttribute("subtitle", _data.LegendSubtitle);
			if (_data.LegendDescription != null)
				legend.SetAttribute("description", _data.LegendDescription);

			return xml;
		}

		/// <summary>
		/// Ergänzt mehrere geerbte Schlüsselwerte im Backend, nachdem sie alle importiert worden sind. Wird für alle Objekte
		/// aufgerufen, nachdem der Import (inkl. des Löschens zu löschender Objekte und Referenzen) erfolgt und das Commit
		/// aufgerufen worden ist, jedoch noch im Transaktionskontext der importierenden Transaktion.
		/// </summary>
		/// <remarks>
		/// Vorsicht: Hier gibt es dieselbe Methode noch einmal! Diese ruft sie dann aus Backwärtskompatibilität auf, da die Signatur
		/// falsch gewählt wurde...
		/// </remarks>
		/// <param name="source">Strom, aus dem die Daten geholt werden</param>
		/// <param name="keyRewriteTable">Umsetztabelle für die neuen Keys der Objekte</param>
		/// <param name="rendererElement">Element dieses Renderers</param>
		/// <param name="pathQueue">Schlangen-Navigatoren, Rückgabewert, enthält dann alle Restpfade, die bearbeitet werden müssen.</param>
		public void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable, XmlElement rendererElement, Queue<System.Xml.XPath.XPathNavigator> pathQueue)
		{
			FinishImport(source, keyRewriteTable);
		}

		/// <summary>
		/// Ergänzt mehrere geerbte Schlüsselwerte im Backend, nachdem sie alle importiert worden sind. Wird für alle Objekte
		/// aufgerufen, nachdem der Import (inkl. des Löschens zu löschender Objekte und Referenzen) erfolgt und das Commit
		/// aufgerufen worden ist, jedoch noch im Transaktionskontext der importierenden Transaktion.
		/// </summary>
		/// <param name="source">Strom, aus dem die Daten geholt werden</param>
		/// <param name="keyRewriteTable">Umsetztabelle für die neuen Keys der Objekte</param>
		public void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable)
		{
		}

		/// <summary>
		/// Fordert das Projekt auf, die genutzten Ressourcen in eine Datei zu exportieren, in dem alle Ressoucen in der angegebenen Reihenfolge
		/// gespeichert werden müssen. Bei diesem Aufruf müssen die Referenzen auf die exportierten Schriften aktuell sein, ebenso die Anzahl der Benutzer. Dies ist
		/// der erste Aufruf beim Export. Beim Aufruf dieser Methode wird ein Konsistenzzustand sichergestellt. Für die Sicherung von geerbten IDs im Backend
		/// kann in das internen Tabellen gespeichert werden, diese muss deterministisch mittels der speichernden Ressource auflösbar sein, also ohne äußere
		/// Informationen, außer vielleicht die der Ressource selber. Die Reihenfolge der Aufrufe der Objektmethoden ExportResources ist nicht vorgeschrieben
		/// und kann sich ändern, wenn Skins hierarchisch aufgebaut sind.
		/// </summary>
		/// <param name="destination">Strom, in den die Ressourcen geschrieben werden sollen, existiert dument, ist evtl. leer</param>
		/// <param name="exportedKeyTable">Liste der geordneten zu exportierenden Keys in der Reihenfolge, in der die Objekte exportiert werden und mindestens
		/// einen Tipp, welche Daten unter welchem Key (Objekttyp) nützlich sind, falls welche geschrieben wurden.</param>
		/// <param name="exportHints">Liste der exportierenden Objekte und für jedes Objekt evtl. weitere nützliche Daten, keine Vorgabe, was reingeschrieben wird.</param>
		/// <param name="exportedMembers">Liste der exportierten Objekte (Mitglieder des Projekts), diese enthalten die internen Tabellen. Falls dies die Plotabelle ist, dann gleich für den Import die interne Tabelle neu aufbauen!</param>
		public void ExportResources(Stream destination, ObjectOrderDictionary exportedKeyTable, out object exportHints, List<IProjectMember> exportedMembers)
		{
			exportHints = null;
		}

		/// <summary>
		/// Fordert das Projekt auf, die genutzten Blöcke in eine Datei zu exportieren, in der die Blöcke in der angegebenen Reihenfolge gespeichert werden müssen,
		/// es muss auch die Offsets im Backend korrigiert werden, die zu den Blöcken gehören, falls notwendig. Beim Aufruf dieser Methode müssen die Referenzen
		/// auf die exportierten Schriften und die Lieferzustände der Blöcke aktuell sein. Die Reihenfolge der Aufrufe der Objektmethoden ExportBlocks ist nicht
		/// vorgeschrieben und kann sich ändern, wenn Skins hierarchisch aufgebaut sind. Es darf außer den Blöcken außer auf Inhalt in der BEK und abhängigen
		/// Ressourcen geschrieben werden.
		/// </summary>
		/// <param name="destination">Strom, in den die Blöcke geschrieben werden sollen, existiert dument, ist evtl. leer</param>
		/// <param name="objectOrder">Liste der geordneten zu exportierenden Blöcke in der Reihenfolge, in der die Objekte exportiert werden soll und
		/// mindestens einen Tipp, welche Daten unter welchem Key (Objekttyp) nützlich sind, falls welche geschrieben wurden.</param>
		/// <param name="exportHints">Zusätzliche Exporttipps, dieselben Daten_die bei der Ressourcenspeicherung auchin der Veriable exportHints landen</param>
		public void ExportBlocks(Stream destination, IList<ImportObjectDescription> objectOrder, object exportHints)
		{
		}

		/// <summary>
		/// Kopiert die Blöcke des angegeben, bereits importierten Renderers in den eigenen Renderer.
		/// </summary>
		/// <remarks>
		/// Funktioniert nur bei DRP-/DRW-Backends, nicht bei DFP- und DFW-Backends, da dort die Blöcke nicht frei beschreibbar sind: 
		/// bei DRP-/DRW-Backends muss das Dictionary mit der Blockcode -> Blocksize Zuordnung gefüllt sein!
		/// </remarks>
		/// <param name="copiedRenderer">der IBackendRenderer, dessen Blöcke kopiert werden sollen</param>
		/// <param name="objectOrder">Liste aller Projektbestandteile (Skins im Falle des RPP)</param>
		/// <param name="exportHints">die exportHints Daten aus ExportResources</param>
		public void DuplicateBlocks(IBackendRenderer copiedRenderer, IList<ImportObjectDescription> objectOrder, object exportHints)
		{
		}

		#endregion

		#region Symbolglaettungswechsel

		/// <summary>
		/// Schaltet zwischen geo- und layoutfixierten Strichen um. Diese Methode sollte nur vom Logiklayer aufgerufen werden, wenn sich die jeweilige Richtlinie
		/// ändert. Wird eine Änderung mitgemacht, so rufen die Ebenen die Änderung im enthaltenen Renderer auf.
		/// </summary>
		/// <param name="pensAreLayout">True, falls Symbole fixiert werden sollen (in Layoutmaßstab), false falls variabel (wie in Geomaßstab).</param>
		/// <param name="symbolsAreLayout">True, falls Plotsymbole fixiert werden sollen (in Layoutmaßstab), false falls variabel (wie in Geomaßstab).</param>
		/// <param name="fontsAreLayout">True, falls Schriften fixiert werden sollen (in Layoutmaßspalte), false falls variabel (wie in Geomaßstab).</param>
		/// <param name="ta">Transaktion, auf die sich der Realisierer stützt.</param>
		public void AdjustFixation(bool pensAreLayout, bool symbolsAreLayout, bool fontsAreLayout, Transaction ta)
		{
			if (symbolsAreLayout) {
				if (_data.DotSizeFixation == SizeFixationType.Layout)
					return;

				ta.SaveObjectMemento(this);
				_data.DotSize = (float) _mapLayer.Map.GeoToLayout(_data.DotSize);
				_data.DotSizeFixation = SizeFixationType.Layout;
			}
			else {
				if (_data.DotSizeFixation == SizeFixationType.Geo)
					return;

				ta.SaveObjectMemento(this);
				_data.DotSize = (float) _mapLayer.Map.LayoutToGeo(_data.DotSize);
				_data.DotSizeFixation = SizeFixationType.Geo;
			}
		}

		#endregion

		#region Aufräumen

		/// <summary>
		/// Explizites Aufräumen
		/// </summary>
		public void Dispose()
		{
			// Deregistering drops every event subscription made for this listener, so the hub no
			// longer calls into a disposed renderer.
			DeregisterEvents();
			_data = null;

			_disposed = true;
			// Once disposed explicitly, the finalizer is suppressed. The _disposed flag stops a
			// second Dispose from a finalizer that still runs.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Destruktor
		/// </summary>
		~DotDensityRenderer()
		{
			// Dispose here also deregisters events when the object was never disposed explicitly.
			if (!_disposed)
				Dispose();
		}
		#endregion

		#region Legendenwho-is-who

		/// <summary>
		/// Liefert und legt fest, ob der Automatische Modus benutzt werden soll (Zu diesem Zeitpunkt haben die Eigenschaften keine
		/// Auswirkungen)
		/// </summary>
		public bool AdjustLegendAutomatically
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction(null);
				try {
					_owner.ReadLock(ta);
					return _data.AdjustLegendAutomatically;
				}
				catch {
					_owner.RollbackTransaction();
					throw;
				}
				finally {
					_owner.CommitTransaction();
				}
			}

			set
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendAdjustAutomatically");
				try {
					_owner.WriteLock(ta);

					// Setting the current value again returns early, without events or a memento,
					// so no empty undo step is recorded.
					if (value == _data.AdjustLegendAutomatically) //no change
						return;

					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);
					_data.AdjustLegendAutomatically = value;
					// Switching automatic mode on immediately regenerates the texts. Switching it
					// off keeps the current texts.
					if (value)
						UpdateLegendAutoText();
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
				}
				catch {
					_owner.RollbackTransaction();
					throw;
				}
				finally {
					_owner.CommitTransaction();
				}
			}
		}

		private void UpdateLegendAutoText()
		{
			//No read lock necessary, as locked by caller anyway
			Column column = (Column)_layer.GetColumnByID(_data.ColumnID);
			if (column != null) {
				_data.LegendTitle = column.Name;
				_data.LegendDescription = "= " + column.Prefix + column.Format(_data.UnitsPerDot) + column.Suffix;
			} else {
				_data.LegendTitle = "";
				_data.LegendDescription = "= " + _data.UnitsPerDot;
			}
			_data.LegendSubtitle = _layer.Name;
		}

		/// <summary>
		/// Wenn das eigene Label automatisch ist, dann sich updaten
		/// </summary>
		/// <param name="ta">Transaktion</param>
		/// <param name="sender">Event sender</param>
		/// <param name="type">Event-Typ</param>
		/// <param name="postEvent">Nachher</param>
		/// <param name="args">Zusatzargumente</param>
		private void HandlePotentialLegendUpdate(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// The update runs only after the change, when the new layer or column name can be
			// read.
			if (postEvent)
				LegendUpdate();
		}

		/// <summary>
		/// Von der Kartenebene rufbarer Handler
		/// </summary>
		public bool LegendUpdate()
		{
			// Without automatic mode the legend is left alone. The return value tells the caller
			// whether anything was rewritten.
			if (_data.AdjustLegendAutomatically)
			{
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, false);
				UpdateLegendAutoText();
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, true);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Wird die Anzahl der Objekte in der geographischen Umrandung ausgegeben
		/// </summary>
		public bool ShowLegendObjectCount {
			get { return false; }
			set { }
		}

		/// <summary>
		/// Liefert und legt fest, wie der Titel lautet
		/// </summary>
		public string LegendTitle
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction(null);
				try {
					_owner.ReadLock(ta);
					return _data.LegendTitle;
				}
				catch {
					_owner.RollbackTransaction();
					throw;
				}
				finally {
					_owner.CommitTransaction();
				}
			}

			set
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendTitle");
				try {
					_owner.WriteLock(ta);

					// Null is stored as an empty string. This keeps the UTF-8 encoding in SaveTo
					// and the comparison here working.
					if (value == null)
						value = "";
					if (value.Equals(_data.LegendTitle))
						return;

					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);
					// Any manual edit of a legend text turns automatic mode off, so later column
					// or layer renames do not overwrite it.
					_data.AdjustLegendAutomatically = false;
					_data.LegendTitle = value;
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
				}
				catch {
					_owner.RollbackTransaction();
					throw;
				}
				finally {
					_owner.CommitTransaction();
				}
			}
		}

		/// <summary>
		/// Liefert und legt fest, wie der Untertitel lautet
		/// </summary>
		public string LegendSubtitle 
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction(null);
				try {
					_owner.ReadLock(ta);
					return _data.LegendSubtitle;
				}
				catch {
					_owner.RollbackTransaction();
					throw;
				}
				finally {
					_owner.CommitTransaction();
				}
			}

			set
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendSubtitle");
				try {
					_owner.WriteLock(ta);

					if (value == null)
						value = "";
					if (value.Equals(_data.LegendSubtitle))
						return;

					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);
					_data.AdjustLegendAutomatically = false;
					_data.LegendSubtitle = value;
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
				}
				catch {
					_owner.RollbackTransaction();
					throw;
				}
				finally {
					_owner.CommitTransaction();
				}
			}
		}

		/// <summary>
		/// Liefert und legt fest, wie viele Spalten in der Legendenliste sind
		/// </summary>
		public int LegendColumns 
		{ 
			get { return 1; } 
			set {} 
		}

		/// <summary>
		/// Liefert für einen bestimmten Parameter, so wie er in der enthaltenen Renderer-Liste geliefert wird, eine Callbackdelegate, die in den LegendBlock
		/// geschoben wird, zwecks Meldung der Editierung. Der Index (field) entspricht dabei der Konstanten, die im GroupLegendBlock WHO_IS_WHO_LAYERNAME und WHO_IS_WHO_GEOOBJECTS sind.
		/// </summary>
		/// <param name="field">Titel ist der Wert, der im WHO_IS_WHO_LAYERNAME steht, Untertitel im WHO_IS_WHO_GEOOBJECTS und die folgenden im entsprechenden Zeilenindex + 1.</param>
		/// <returns>Callback</returns>
		public MapLegendTextEditInfo.UpdateTextDelegate CreateLegendTextCallback(int field)
		{
			// Field -2 edits the title and -1 the subtitle. Values from 0 up index the
			// '#'-separated parts of the description.
			if (field == -2)
				return delegate(string newText) {
					if (_disposed)
						throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

					Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");
					try {
						_owner.WriteLock(ta);
						EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
						ta.SaveObjectMemento(this);
						_data.AdjustLegendAutomatically = false;
						_data.LegendTitle = newText;
						EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
					}
					catch {
						_owner.RollbackTransaction();
						throw;
					}
					finally {
						_owner.CommitTransaction();
					}
				};

			if (field == -1)
				return delegate(string newText) {
					if (_disposed)
						throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

					Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");
					try {
						_owner.WriteLock(ta);
						EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
						ta.SaveObjectMemento(this);
						_data.AdjustLegendAutomatically = false;
						_data.LegendSubtitle = newText;
						EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
					}
					catch {
						_owner.RollbackTransaction();
						throw;
					}
					finally {
						_owner.CommitTransaction();
					}
				};

			string[] parts = _data.LegendDescription.Split('#');
			// Indices outside the current description parts get no callback.
			if (field < 0 || field >= parts.Length)
				return null;

			return delegate(string newText)
				{
					if (_disposed)
						throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

					Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");
					try {
						_owner.WriteLock(ta);
						EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
						ta.SaveObjectMemento(this);
						_data.AdjustLegendAutomatically = false;
						// The description is split again at edit time and the part replaced in
						// place. For example, "a#b#c" with field 1 set to "x" becomes "a#x#c".
						string[] parts2 = _data.LegendDescription.Split('#');
						parts2[field] = newText;
						_data.LegendDescription = string.Join("#", parts2);
						EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
					}
					catch {
						_owner.RollbackTransaction();
						throw;
					}
					finally {
						_owner.CommitTransaction();
					}
				};
		}

		/// <summary>
		/// Liefert den LegendenBlock oder Nilpointer
		/// </summary>
		/// <param name="skinItem">Skin-Objekt</param>
		/// <param name="effectiveScale">Tatsächlicher Massstab</param>
		/// <returns>Legendenblock oder Nilpointer</returns>
		public MapLegendBlock GetLegendBlock(MapItem skinItem, float effectiveScale)
		{
			GroupLegendBlock gb = new GroupLegendBlock();

			// Empty or null title and subtitle produce no text block at all.
			if (_data.LegendTitle != null && !_data.LegendTitle.Equals(string.Empty))
				gb.AddChild(new TextLegendBlock(_data.LegendTitle, LegendTextStyle.Heading1, StringAlignment.Near,
					CreateLegendTextCallback(-2)));

			if (_data.LegendSubtitle != null && !_data.LegendSubtitle.Equals(string.Empty))
				gb.AddChild(new TextLegendBlock(_data.LegendSubtitle, LegendTextStyle.Heading2, StringAlignment.Near,
					CreateLegendTextCallback(-1)));

			string[] parts = _data.LegendDescription.Split('#');
			// The table has one column. Row 0 holds the sample dot, and each description part
			// takes the row below it. A description without '#' therefore gives two rows.
			TableLegendBlock table = new TableLegendBlock(1, parts.Length + 1, 1);
			gb.AddChild(table);
			table.SetChild(0, 0, new DotLegendBlock(_data.DotColor, _data.DotSize, _data.DotSizeFixation));
			for (int i = 0; i < parts.Length; i++)
				table.SetChild(0, i + 1, new TextLegendBlock(parts[i], LegendTextStyle.Normal, StringAlignment.Near,
					CreateLegendTextCallback(i)));

			return gb;
		}

		#endregion

		/// <summary>
		/// Test, ob der Renderer eine umgebende Box liefern kann
		/// </summary>
		public bool SupportsRectangle
		{
			get { return false; }
		}

		/// <summary>
		/// Liefert das Rechteck des unsortierten Objektes, falls SupportsRectangle wahr ist und das Objekt ein Rechteck besitzt, sonst eine NotSupportedException
		/// </summary>
		/// <param name="objectIndex">Unsortierter Index des Objektes</param>
		/// <param name="skinItem">Skinobjekt</param>
		/// <returns>Layoutrechteck des Objektes</returns>
		public RectF GetLayoutRectangle(int objectIndex, IMapItem skinItem)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Aufzählung der benutzen Ressourcen für den Export - leider sind nicht alle direkt in der amBILD zugreifbar...
		/// </summary>
		public void GetUsedResources(Dictionary<string, bool> usedResources)
		{
		}

		/// <summary>
		/// Liefert, ob der Renderer seine Stifte separat verwendet
		/// </summary>
		public bool UsesIndividualPens
		{
			get 
			{
				// Outlines use pens on every layer type except labels, but only when object
				// drawing is on.
				if (_layer.Type != LayerType.Point && _data.DrawObjects)
					return true;
				return false;
			}
		}

		/// <summary>
		/// Liefert, ob der Renderer seine Brushes separat verwendet
		/// </summary>
		public bool UsesIndividualBrushes
		{
			get
			{
				// Brushes matter only for the filled outline draw, which is the same condition
				// Draw uses to call the non-transparent path.
				if (_layer.Type == LayerType.Geometric && _data.DrawObjects && !_data.DrawTransparent)
					return true;
				return false;
			}
		}

		/// <summary>
		/// Liefert, ob der Renderer seine Symbole separat verwendet
		/// </summary>
		public bool UsesIndividualSymbols
		{
			get { return false; }
		}

		/// <summary>
		/// Liefert die Punktposition als Layoutposition zurück
		/// </summary>
		/// <param name="unsortedIndex">Unsortierter Index des Objekts</param>
		/// <param name="labelPoint">Ankerposition im Clipbox</param>
		/// <param name="projection">Projektion</param>
		/// <param name="transformation">Transformation</param>
		/// <returns>Layoutberechnete Position</returns>
		public Point UnprojectLabelPoint(int unsortedIndex, Point labelPoint, IProjection projection, Transformation transformation)
		{
			bool dummy;
			// The label point is converted from layout back to geo coordinates. The out flag is
			// not needed here.
			return Map.LayoutToGeo(projection, transformation, labelPoint, out dummy);
		}

		/// <summary>
		/// Liste aller redrawndeten Objekte vereinigen: Alle ermittelten Zeichenobjekte
		/// </summary>
		/// <param name="column">Datenspalte</param>
		/// <param name="objIndex">Unsortierter Objektindex</param>
		/// <param name="onlyActiveUser">Nur für aktuellen Drawingpool</param>
		public void AddRedrawIndex(Column column, int objIndex, bool onlyActiveUser)
		{
		}

		public bool SupportsAttributeQuery
		{
			get{ return false; }
		}

		#region Loading helper classes

		/// <summary>
		/// Speichert sich zur Ruhe, aktualisiert die Datenstruktur
		/// </summary>
		public void UpdateReferences()
		{
		}

		public void TestRealloc(Dictionary<string, long> updates)
		{
		}

		public void DestroyUnnecessaryBlocks(Dictionary<string, long> updates)
		{
		}
		#endregion

        #region IBackendRenderer Members
        public virtual ushort GetMinimumVersion(bool keepLow) {
            ushort min = 256;
            //Non-transparent drawing needs a newer version
            if (!_data.DrawTransparent) {
                min = (ushort)Math.Max(min, (ushort)3584);
            }
            return min;
        }
        #endregion

        /// <summary>
        /// Hilfsklasse für die Undo-Operation
        /// </summary>
        private class Memento : IMemento
		{
			public DotDensityRendererData Data;

			public int MemorySize
			{
				get
				{
					int size = 326;    //Struct + short
					size += 256;
					return size;
				}
			}
		}
	}
}
