/*
 * Wraps a backend page (IPage) as an API object that keeps a local list of element wrappers, adds
 * and validates new layout elements, measures, shifts and stretches groups of them, and renders
 * the page to screens and image files. Each Add method follows the same path: it checks that the
 * layout is loaded and that the rectangle fits the section, then creates the element in the
 * backend. While a transaction runs it also adds a wrapper locally, and it returns the wrapper
 * found by key in _Elements. The backend's Changed event rebuilds _Elements through
 * RefreshObjectList, which reuses wrappers by key and balances layer reference counts for maps,
 * tables, charts and groups. Tables and TOCs that span pages are wrapped once by their first page
 * and shared with the later pages.
 */
namespace SymeLor.GeoMarketing.Api
{
	using SymeLor.GeoMarketing.Interfaces;
	using SymeLor.GeoMarketing.Shared;
	using SymeLor.GeoMarketing.Shared.WinTypes;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;

	/// <summary>
	/// A page reads its section for coordinate limits and its layout for loading state,
	/// transactions and events; Element, ElementCount and the Add methods call Layout.CheckLoaded
	/// before touching elements.
	/// </summary>
	public class Page
	{
		#region Member variables

		private Layout _Layout;
		private Section _Section;
		/// <summary>
		/// Copied from the backend page at construction; compared with table and TOC page keys and
		/// with the layout's first page to decide ownership and which events to raise.
		/// </summary>
		private int _Key;
		/// <summary>
		/// Wrappers for the backend page's elements, in backend order after a refresh; a table or
		/// TOC continuing from an earlier page appears here as the same wrapper object held by its
		/// first page.
		/// </summary>
		private Collection<LayoutElement> _Elements;

		private IPage _InternalPage;
		#endregion

	/// <summary>
		/// Determines all external identifier keys pointing into layout space
		/// of this page, where the keys are equal to the keys in a table element.
		/// </summary>
		/// <returns>Array of integer keys that are referenced into the layout.
		/// The caller must not modify the array that this function returns.
		/// </returns>
		public int[] GetExternalReferencingKeys()
		{
			return this.InternalPage.GetExternalReferencingKeys();
		}

		public void InvalidateDrawCache()
		{
			this.InternalPage.InvalidateDrawCache();
		}

		/// <summary>
		/// Requests a Bitmap of this page with an approximate longest side length of the specified value in pixel.
		/// </summary>
		/// <param name="longerSide">Desired approximate longest size of the bitmap.</param>
		/// <returns>Bitmap of the page with shorter => this page did not change since last time.</returns>
		public Bitmap GetPreviewBitmap(int longerSide)
		{
			return this.InternalPage.GetPreview(longerSide);
		}

		public void SetElementPosition(int index, int newIndex)
		{
			// Only the backend page is reordered by this call; _Elements itself is not touched
			// here.
			this.InternalPage.SetElementZPosition(index, newIndex);
		}

		/// <summary>
		/// Add Rectangle from Shared.
		/// </summary>
		public RectangleElement AddRectangle(RECTANGLE r)
		{
			Layout.CheckLoaded();
			// Throws InvalidLayoutObjectPosition unless the rectangle has positive width and
			// height and lies inside the section, e.g. (100, 500, 300, 200) fits a 2100 x 2970
			// section, but (100, 200, 300, 500) fails because Bottom is above Top.
			CheckPosition(r, _Section.Size);

			ILayoutElement eb = InternalPage.AddRectangle(r);
			// Inside a transaction the wrapper is added here so the lookup below finds it;
			// otherwise the lookup relies on _Elements already holding the element, for example
			// after RefreshObjectList ran from the backend's Changed event, and the cast yields
			// null when it does not.
			if (Layout.IsTransactionRunning)
			{
				AddToObjectList(new RectangleElement((IRectangleElement)eb, this.Layout));
			}
			return (RectangleElement)SearchElement(eb.Key);
		}

		/// <summary>
		/// Add Ellipse from Shared. Ellipse is drawn in Rectangle.
		/// </summary>
		/// <param name="r">Section-based Rect</param>
		/// <returns>The added Ellipse</returns>
		public EllipseElement AddEllipse(RECTANGLE r)
		{
			Layout.CheckLoaded();
			CheckPosition(r, this.Section.Size);
			// Same flow as AddRectangle: the ellipse is created in the checked bounds and wrapped
			// locally only during a transaction.
			ILayoutElement eb = InternalPage.AddEllipse(r);
			if (Layout.IsTransactionRunning)
			{
				AddToObjectList(new EllipseElement((IEllipseElement)eb, this.Layout));
			}

			return (EllipseElement)SearchElement(eb.Key);
		}

		public TableElement AddTable(
			string[,] content, RECTANGLE r, float[] colwidths, string[] statisticStrings, bool repeatTitle, bool supportMultiLineText)
		{
			// Tables and TOCs may not go on the section's master page; this check runs before the
			// loaded and position checks, so a master page fails with ActionNotAllowed even for a
			// bad rectangle.
			if (Section.MasterPage == this) throw new RegioApplicationException(ExceptionReason.ActionNotAllowed);

			Layout.CheckLoaded();
			this.CheckPosition(r, this.Section.Size);

			// Backend function takes string[][].
			string[][] contenta = new string[content.GetLength(0)][];
			// Copies the rectangular array row by row into a jagged array of the same shape, e.g.
			// a 2 x 3 content array becomes two rows of three strings; zero rows give an empty
			// outer array.
			int ncols = content.GetLength(1);
			for (int r1 = 0; r1 < content.GetLength(0); ++r1)
			{
				contenta[r1] = new string[ncols];
				for (int col = 0; col < ncols; ++col)
					contenta[r1][col] = content[r1, col];
			}

			ITableElement eb = InternalPage.AddTable(contenta, r, colwidths, statisticStrings, repeatTitle, supportMultiLineText);
			if (Layout.IsTransactionRunning)
			{
				AddToObjectList(new TableElement(eb, this.Layout));
			}

			return (TableElement)SearchElement(eb.Key);
		}

		public TOCElement AddTOC(RECTANGLE r, TOCFormat tocFormat)
		{
			// It is not allowed to place an TableElement or a TOCElement on the master page.
			if (Section.MasterPage == this)
				throw new RegioApplicationException(ExceptionReason.ActionNotAllowed);

			Layout.CheckLoaded();
			this.CheckPosition(r, this.Section.Size);

			// It is not allowed to have more than one toc. 
			Section[] sections = _Layout.GetSections();
			// Every page of every section is scanned, so one TOC anywhere in the layout blocks a
			// second; a TOC spanning several pages throws on the first page where it is met.
			foreach (Section s in sections)
			{
				Page[] pages = s.GetPages();
				foreach (Page p in pages)
				{
					for (int i = 0; i < p.ElementCount; i++)
					{
						LayoutElement el = p.Element(i);
						if (el is TOCElement)
						{
							throw new RegioApplicationException(ExceptionReason.ActionNotAllowed);
						}
					}
				}
			}

			// The backend TOC is created with the fixed flag true and the caller's format.
			ITOCElement eb = InternalPage.AddTOC(r, true, tocFormat);

			if (this.Layout.IsTransactionRunning)
			{
				this.AddToObjectList(new TOCElement(eb, this.Layout));
			}

			return (TOCElement)this.SearchElement(eb.Key);
		}

		/// <summary>
		/// Add a table to the page
		/// </summary>
		/// <param name="layer">Layer the table content is taken from</param>
		/// <param name="columnKeys">columns be shown</param>
		/// <param name="objectKeys">objects be shown</param>
		/// <param name="r">rectangle</param>
		/// <param name="colwidths">column widths</param>
		/// <param name="showColumnTitles">true: shows titles</param>
		/// <param name="repeatTitle">true: repeat title on new pages</param>
		public TableElement AddTable(
			Layer layer, string[] columnKeys, int[] objectKeys, RECTANGLE r, float[] colwidths,
			int[] statisticKeys, string[] statisticStrings,
			bool showColumnTitles, bool repeatTitle, bool supportMultiLineText)
		{
			// It is not allowed to place an TableElement on the master page.
			if (Section.MasterPage == this)
				throw new RegioApplicationException(ExceptionReason.ActionNotAllowed);

			this.Layout.CheckLoaded();
			this.CheckPosition(r, this.Section.Size);

			// Each string column key is translated to the backend's integer key in order, so
			// backendColumnKeys[i] matches columnKeys[i]; a null columnKeys throws when its Length
			// is read, before the backend is called.
			int[] backendColumnKeys = new int[columnKeys.Length];
			for (int i = 0; i < columnKeys.Length; i++)
			{
				backendColumnKeys[i] = ApiTools.ToBackendColumnKey(columnKeys[i]);
			}

			// The layer's backend object, the translated keys and the object keys go to the
			// backend unchanged together with the column widths and statistic lists.
			ITableElement eb = InternalPage.AddTable(
				layer.InternalLayer, backendColumnKeys, objectKeys, r, colwidths,
				statisticKeys, statisticStrings, showColumnTitles, repeatTitle, supportMultiLineText);
			if (this.Layout.IsTransactionRunning)
			{
				TableElement te = new TableElement(eb, this.Layout);
				this.AddToObjectList(te);
			}

			return (TableElement)SearchElement(eb.Key);
		}

		/// <summary>
		/// Add a table to the page
		/// </summary>
		/// <param name="layer">Layer the table content is taken from</param>
		/// <param name="columnKeys">columns be shown</param>
		/// <param name="formula">formula</param>
		/// <param name="r">rectangle</param>
		/// <param name="colwidths">column widths</param>
		/// <param name="showColumnTitles">true: shows titles</param>
		/// <param name="repeatTitle">true: repeat title on new pages</param>
		public TableElement AddTable(
			Layer layer, string[] columnKeys, string formula, RECTANGLE r, float[] colwidths,
			int[] statisticKeys, string[] statisticStrings,
			bool showColumnTitles, bool repeatTitle, bool supportMultiLineText)
		{
			// It is not allowed to place an TableElement on the master page.
			if (Section.MasterPage == this)
				throw new RegioApplicationException(ExceptionReason.ActionNotAllowed);

			this.Layout.CheckLoaded();
			this.CheckPosition(r, this.Section.Size);

			int[] backendColumnKeys = new int[columnKeys.Length];
			for (int i = 0; i < columnKeys.Length; i++)
			{
				backendColumnKeys[i] = ApiTools.ToBackendColumnKey(columnKeys[i]);
			}

			// Identical to the objectKeys overload except that the formula string goes to the
			// backend in place of the key array.
			ITableElement eb = InternalPage.AddTable(
				layer.InternalLayer, backendColumnKeys, formula, r, colwidths,
				statisticKeys, statisticStrings, showColumnTitles, repeatTitle, supportMultiLineText);
			if (this.Layout.IsTransactionRunning)
			{
				TableElement te = new TableElement(eb, this.Layout);
				this.AddToObjectList(te);
			}

			return (TableElement)SearchElement(eb.Key);
		}

		/// <summary>
		/// Add a table to the page
		/// </summary>
		public TableElement AddTable(MapLayer mapLayer, string[] columnKeys, RECTANGLE r, float[] colwidths,
			int[] statisticKeys, string[] statisticStrings,
			bool showColumnTitles, bool repeatTitle, bool supportMultiLineText)
		{
			// It is not allowed to place an TableElement on the master page.
			if (Section.MasterPage == this)
				throw new RegioApplicationException(ExceptionReason.ActionNotAllowed);

			Layout.CheckLoaded();
			CheckPosition(r, this.Section.Size);

			int[] backendColumnKeys = new int[columnKeys.Length];
			for (int i = 0; i < columnKeys.Length; i++)
			{
				backendColumnKeys[i] = ApiTools.ToBackendColumnKey(columnKeys[i]);
			}

			// The map layer's backend object is passed instead of a layer, so the table draws on
			// what that map layer supplies; a null mapLayer throws when InternalMapLayer is read.
			ITableElement eb = InternalPage.AddTable(
				mapLayer.InternalMapLayer, backendColumnKeys, r, colwidths,
				statisticKeys, statisticStrings, showColumnTitles, repeatTitle, supportMultiLineText);
			if (Layout.IsTransactionRunning)
			{
				TableElement te = new TableElement(eb, this.Layout);
				AddToObjectList(te);
			}

			return (TableElement)SearchElement(eb.Key);
		}

		/// <summary>
		/// Adds a chart of a version 15 description that takes its values from a map layer or a
		/// layer; each series keeps its source mode, with no fixed objects and no filter.
		/// </summary>
		public ChartElement AddChart(RECTANGLE r, object dataSource, ChartPresentationDescription15 description)
		{
			// Builds parallel arrays with one entry per data series: modes[i] and formulas[i] come
			// from series i, and objectKeys[i] is an empty array, so three series give three
			// modes, three filter strings and three empty key arrays.
			ChartDataSourceMode[] modes = new ChartDataSourceMode[description.DataSeries.Length];
			Int32[][] objectKeys = new Int32[modes.Length][];
			string[] formulas = new string[modes.Length];
			for (int i = 0; i < modes.Length; i++)
			{
				modes[i] = description.DataSeries[i].SourceMode;
				objectKeys[i] = new Int32[0];
				formulas[i] = description.DataSeries[i].Filter;
			}
			// A MapLayer source also supplies its Layer; any other source is cast to Layer, so a
			// null source yields null for both and a source of another type throws
			// InvalidCastException.
			MapLayer mapLayer = dataSource as MapLayer;
			Layer layer = mapLayer != null ? mapLayer.Layer : (Layer)dataSource;
			return AddChart(r, description.ToChartDescriptions(), modes, objectKeys, formulas, mapLayer, layer);
		}

		/// <summary>
		/// Add chart.
		/// </summary>
		public ChartElement AddChart(RECTANGLE r, ChartDescription[] chartDescriptions, ChartDataSourceMode[] modes, Int32[][] objectKeys, string[] formulas,
			MapLayer mapLayer, Layer layer)
		{
			this.Layout.CheckLoaded();
			this.CheckPosition(r, this.Section.Size);

			// Each description is converted with layout fixation and its label font size changed
			// from points to layout units, so the backend receives sizes already in page units.
			var interop_chart_descriptions = new SymeLor.GeoMarketing.Interfaces.ChartDescription[chartDescriptions.Length];
			for (int i = 0; i < chartDescriptions.Length; ++i)
			{
				interop_chart_descriptions[i] = ApiTools.ToInterfaces(chartDescriptions[i], SizeFixationType.Layout);
				interop_chart_descriptions[i].LabelFont.Size = (float)UnitConverter.PointToLayoutUnits(interop_chart_descriptions[i].LabelFont.Size);
				interop_chart_descriptions[i].LabelFont.Fixation = SizeFixationType.Layout;
			}

			// A null mapLayer or layer is passed to the backend as null instead of being
			// dereferenced.
			IChartElement eb = this.InternalPage.AddChart(r, interop_chart_descriptions, modes, objectKeys, formulas,
				(mapLayer == null) ? null : mapLayer.InternalMapLayer,
				(layer == null) ? null : layer.InternalLayer);
			if (this.Layout.IsTransactionRunning)
			{
				// A chart created here takes one set of layer references; RefreshObjectList
				// instead adds LocalOpenInstances sets for charts it wraps itself.
				ChartElement ce = new ChartElement(eb, this.Layout);
				ce.AddLayerRefs();
				AddToObjectList(ce);
			}

			return (ChartElement)this.SearchElement(eb.Key);
		}

		public MapLegendElement AddLegend(RECTANGLE rectangle, Map map)
		{
			this.Layout.CheckLoaded();
			this.CheckPosition(rectangle, this.Section.Size);

			IMapLegendElement l = this.InternalPage.AddLegend(rectangle, map.InternalMap);
			if (this.Layout.IsTransactionRunning)
			{
				MapLegendElement le = new MapLegendElement(l, this.Layout);
				AddToObjectList(le);
			}

			return (MapLegendElement)this.SearchElement(l.Key);
		}

		public RoundRectangleElement AddRoundRectangle(RECTANGLE r, int roundRadius)
		{
			Layout.CheckLoaded();
			this.CheckPosition(r, this.Section.Size);

			ILayoutElement eb = InternalPage.AddRoundedRectangle(r, roundRadius);
			if (Layout.IsTransactionRunning)
			{
				AddToObjectList(new RoundRectangleElement((IRectangleElement)eb, this.Layout));
			}

			return (RoundRectangleElement)SearchElement(eb.Key);
		}

		public Map AddMap(RECTANGLE rect, string[] LayerKeys)
		{
			IMap m = null;

			Layout.CheckLoaded();
			CheckPosition(rect, this.Section.Size);

			// With null LayerKeys the backend map is created without a layer list; otherwise each
			// key is resolved through the project's resources and its backend member cast to
			// ILayer, which throws InvalidCastException for a resource that is not a layer.
			if (LayerKeys == null)
			{
				m = this.InternalPage.AddMap(rect);
			}
			else
			{
				SymeLor.GeoMarketing.Interfaces.ILayer[] Layers = new SymeLor.GeoMarketing.Interfaces.ILayer[LayerKeys.Length];
				for (int i = 0; i < LayerKeys.Length; ++i)
				{
					Layers[i] = (SymeLor.GeoMarketing.Interfaces.ILayer)this.Layout.Project.GetResource(LayerKeys[i]).BackendMember;
				}
				m = this.InternalPage.AddMap(rect, Layers);
			}

			if (Layout.IsTransactionRunning)
			{
				// The new map takes its layer references before it joins _Elements, as charts do.
				Map map = new Map(m, Layout);
				map.AddLayerRefs();
				AddToObjectList(map);
			}

			return (Map)SearchElement(m.Key);
		}

		public MapScaleElement AddMapScale(RECTANGLE rect, Map map, MapScaleDescription description)
		{
			IMapScaleElement mse = null;

			this.Layout.CheckLoaded();
			this.CheckPosition(rect, this.Section.Size);

			// The map is checked only after the loaded and position checks, so an invalid
			// rectangle is reported before a missing map.
			if (map == null)
			{
				throw new ArgumentNullException();
			}

			// The scale's font size is changed from points to layout units and fixed to the
			// layout, as for chart labels; AddNorthArrow passes its description without such a
			// conversion.
			var interop_description = ApiTools.ToInterfaces(description);
			interop_description.Font.Size = (float)UnitConverter.PointToLayoutUnits(interop_description.Font.Size);
			interop_description.Font.Fixation = SizeFixationType.Layout;

			mse = this.InternalPage.AddMapScale(rect, map.BackendMap, interop_description);
			if (this.Layout.IsTransactionRunning)
			{
				MapScaleElement mapScaleElement = new MapScaleElement(mse, this.Layout);
				AddToObjectList(mapScaleElement);
			}
			return (MapScaleElement)this.SearchElement(mse.Key);
		}

		public NorthArrowElement AddNorthArrow(RECTANGLE rect, Map map, NorthArrowDescription description)
		{
			INorthArrowElement ane = null;

			this.Layout.CheckLoaded();
			this.CheckPosition(rect, this.Section.Size);

			if (map == null)
			{
				throw new ArgumentNullException();
			}

			ane = this.InternalPage.AddNorthArrow(rect, map.BackendMap, ApiTools.ToInterfaces(description));

			if (this.Layout.IsTransactionRunning)
			{
				NorthArrowElement nae = new NorthArrowElement(ane, this.Layout);
				AddToObjectList(nae);
			}

			return (NorthArrowElement)this.SearchElement(ane.Key);
		}

		public PolygonElement AddPolygon(System.Drawing.Point[] points)
		{
			Layout.CheckLoaded();
			// Every point must lie inside the section, edges included; an empty array passes the
			// check and goes to the backend unchanged.
			this.CheckPosition(points, this.Section.Size);

			IPolygonElement eb = InternalPage.AddPolygon(points);
			if (Layout.IsTransactionRunning)
			{
				AddToObjectList(new PolygonElement(eb, this.Layout));
			}
			return (PolygonElement)SearchElement(eb.Key);
		}

		public PolylineElement AddPolyline(System.Drawing.Point[] points)
		{
			Layout.CheckLoaded();
			this.CheckPosition(points, this.Section.Size);

			IPolylineElement eb = InternalPage.AddPolyline(points);
			if (Layout.IsTransactionRunning)
			{
				AddToObjectList(new PolylineElement(eb, this.Layout));
			}
			return (PolylineElement)SearchElement(eb.Key);
		}

		[Obsolete]
		public TextElement AddText(RECTANGLE r, string text, RgFont Font, bool insertionMode)
		{
			this.Layout.CheckLoaded();
			this.CheckPosition(r, this.Section.Size);

			var intern_font = Font.InternalFont;
			// The font size is changed from points to layout units on the object returned by
			// InternalFont, just before it goes to the backend.
			intern_font.Size = (float)UnitConverter.PointToLayoutUnits(intern_font.Size);

			ITextElement eb = InternalPage.AddText(r, text, intern_font, -1);
			if (Layout.IsTransactionRunning)
			{
				AddToObjectList(new TextElement(eb, this.Layout));
			}
			return (TextElement)SearchElement(eb.Key);
		}

		[Obsolete]
		public TextElement AddText(RECTANGLE r, string text, RgFont font)
		{
			// The literal -1 cannot bind to the bool insertionMode parameter, so this call
			// resolves to the headingLevel overload and not to the obsolete one.
			return AddText(r, text, font, -1);
		}

		public TextElement AddText(RECTANGLE r, string text, RgFont font, int headingLevel)
		{
			this.Layout.CheckLoaded();
			this.CheckPosition(r, this.Section.Size);

			var intern_font = font.InternalFont;
			// Same point-to-layout-unit conversion as the obsolete overload; headingLevel is
			// passed through unchanged.
			intern_font.Size = (float)UnitConverter.PointToLayoutUnits(intern_font.Size);

			ITextElement eb = InternalPage.AddText(r, text, intern_font, headingLevel);
			if (Layout.IsTransactionRunning)
			{
				AddToObjectList(new TextElement(eb, this.Layout));
			}
			return (TextElement)SearchElement(eb.Key);
		}

		public ImageElement AddImage(RECTANGLE r, string filename)
		{
			this.Layout.CheckLoaded();
			this.CheckPosition(r, this.Section.Size);

			IImageElement eb = InternalPage.AddImage(r, filename);
			if (Layout.IsTransactionRunning)
			{
				AddToObjectList(new ImageElement(eb, this.Layout));
			}

			return (ImageElement)SearchElement(eb.Key);
		}

		/// <summary>
		/// Add Image to page
		/// </summary>
		/// <param name="r">Section rectangle</param>
		/// <param name="ImageData">read from file (e.g. byte[] ImageData = File.ReadAllBytes(f))</param>
		public ImageElement AddImage(RECTANGLE r, byte[] ImageData)
		{
			this.Layout.CheckLoaded();
			this.CheckPosition(r, this.Section.Size);

			// The raw bytes go to the backend as they are; the other overload passes a file name
			// instead.
			IImageElement eb = InternalPage.AddImage(r, ImageData);
			if (Layout.IsTransactionRunning)
			{
				AddToObjectList(new ImageElement(eb, this.Layout));
			}

			return (ImageElement)SearchElement(eb.Key);
		}

		public OleElement AddOleObject(RECTANGLE r, OLEUIINSERTOBJECT oleData,
						byte[] filenameBuffer, out bool activateImmediately)
		{
			this.Layout.CheckLoaded();
			this.CheckPosition(r, this.Section.Size);

			IOleElement eb = InternalPage.AddOleObject(r, oleData, filenameBuffer, out activateImmediately);
			// When the backend returns no element, null is returned and no wrapper is created;
			// activateImmediately still carries the value the backend set.
			if (eb == null)
			{
				return null;
			}
			if (Layout.IsTransactionRunning)
			{
				AddToObjectList(new OleElement(eb, this.Layout));
			}

			return (OleElement)SearchElement(eb.Key);
		}

		public OleElement AddOleObject(System.Drawing.Point center,
			System.Runtime.InteropServices.ComTypes.IDataObject iDataObject)
		{
			this.Layout.CheckLoaded();
			// This overload checks no position; the backend places the object around the given
			// center point.
			IOleElement eb = InternalPage.AddOleObject(center, iDataObject);
			if (Layout.IsTransactionRunning)
			{
				AddToObjectList(new OleElement(eb, this.Layout));
			}

			return (OleElement)this.SearchElement(eb.Key);
		}

		public RECTANGLE GetBoundingBox(int[] objectKeys)
		{
			LayoutElement el = null;
			// The start rectangle is inverted (Left and Bottom at Int32.MaxValue, Top and Right at
			// Int32.MinValue) so the first element's edges replace it through Min and Max; if no
			// key matches an element, this inverted rectangle is returned unchanged.
			RECTANGLE bb = new RECTANGLE(Int32.MaxValue, Int32.MinValue, Int32.MinValue, Int32.MaxValue);
			for (int i = 0; i < objectKeys.Length; i++)
			{
				el = this.SearchElement(objectKeys[i]);
				if (el != null)
				{
					RECTANGLE r = new RECTANGLE();
					// A table can span pages, so its rectangle is taken for its part on this page
					// through GetRectangle(this) and not from the element's own Rectangle.
					if (el is TableElement)
						r = ((TableElement)el).GetRectangle(this);
					else
						r = el.Rectangle;
					// Y grows upward in layout space, so the union keeps the largest Top and the
					// smallest Bottom.
					bb.Left = Math.Min(bb.Left, r.Left);
					bb.Top = Math.Max(bb.Top, r.Top);
					bb.Right = Math.Max(bb.Right, r.Right);
					bb.Bottom = Math.Min(bb.Bottom, r.Bottom);
				}
			}
			return bb;
		}

		/// <summary>
		/// Get Bouning box for objects to shift. A table with more than 
		/// one page is shortened to the minimum (at least header and one entry)
		/// </summary>
		public RECTANGLE GetShiftBoundingBox(int[] objectKeys)
		{
			LayoutElement el = null;
			RECTANGLE bb = new RECTANGLE(Int32.MaxValue, Int32.MinValue, Int32.MinValue, Int32.MaxValue);
			for (int i = 0; i < objectKeys.Length; i++)
			{
				el = this.SearchElement(objectKeys[i]);
				if (el != null)
				{
					RECTANGLE r = new RECTANGLE();
					if (el is TableElement)
					{
						r = ((TableElement)el).GetRectangle(this);
						// A table taller than its minimal height is cut down from its Top, e.g.
						// Top 2000, Bottom 500 and a minimal height of 300 give Bottom 1700, so a
						// long table does not restrict how far the group can be shifted.
						int mintablehight = ((TableElement)el).GetMinimalTableHeight();
						if (r.AbsHeight > mintablehight)
							r = new RECTANGLE(r.Left, r.Top, r.Right, r.Top - mintablehight);
					}
					else
						r = el.Rectangle;

					bb.Left = Math.Min(bb.Left, r.Left);
					bb.Top = Math.Max(bb.Top, r.Top);
					bb.Right = Math.Max(bb.Right, r.Right);
					bb.Bottom = Math.Min(bb.Bottom, r.Bottom);
				}
			}
			return bb;
		}

		public void ShiftElements(int[] keys, Vector vector)
		{
			// Public callers always get the vector clamped to the section's limits.
			this.ShiftElements(keys, vector, true);
		}

		public void StretchElements(int[] keys, Vector vector, LayoutElementStretchType st, bool Proportional)
		{
			this.StretchElements(keys, vector, st, Proportional, true);
		}


		public Map GetFirstMap()
		{
			// Maps never returns null, so only the empty case leads to null here.
			if (this.Maps == null || this.Maps.Length == 0)
				return null;
			else
				return this.Maps[0];
		}

		/// <summary>
		/// The position of a map among the maps of this page (as Maps lists them), -1 if it is not on
		/// this page.
		/// </summary>
		public int GetMapIndex(Map map)
		{
			// Only top-level maps count, as Maps lists them; a map inside a group gives -1. Maps
			// are matched by Key, not by reference.
			Map[] maps = this.Maps;
			for (int i = 0; i < maps.Length; i++)
			{
				if (maps[i].Key == map.Key)
					return i;
			}
			return -1;
		}

		public Map[] Maps
		{
			get
			{
				List<Map> al = new List<Map>();
				for (int i = 0; i < ElementCount; i++)
				{
					LayoutElement el = this.Element(i);
					// Maps inside groups are left out here; Maps13 collects them as well.
					if (el.Type == RgLayoutElementType.Map)
						al.Add((Map)el);
				}
				if (al.Count > 0)
					return al.ToArray();
				else
					return new Map[0];
			}
		}

		public Map[] Maps13
		{
			get
			{
				List<Map> al = new List<Map>();
				for (int i = 0; i < this.ElementCount; i++)
				{
					LayoutElement el = this.Element(i);
					if (el.Type == RgLayoutElementType.Map)
						al.Add((Map)el);
					else if (el.Type == RgLayoutElementType.Group)
						al.AddRange(((GroupElement)el).Maps13);
				}
				if (al.Count > 0)
					return al.ToArray();
				else
					return new Map[0];
			}
		}

		public LayoutElement Element(int index)
		{
			Layout.CheckLoaded();
			// Valid indices run from 0 to ElementCount - 1; any other value throws IndexOutOfRange
			// as a RegioApplicationException rather than the collection's own exception.
			if (index < 0 || index >= ElementCount) throw new RegioApplicationException(ExceptionReason.IndexOutOfRange);
			return _Elements[index];
		}

		public int GetElementIndex(int objKey)
		{
			// Unlike Element, this lookup does not check that the layout is loaded; it returns -1
			// when no element has the key.
			for (int i = 0; i < _Elements.Count; i++)
				if (_Elements[i].Key == objKey)
					return i;
			return -1;
		}

		public int ElementCount
		{
			get
			{
				Layout.CheckLoaded();
				return _Elements.Count;
			}
		}

		public bool IsFirstPageOfTable(TableElement tableElement)
		{
			// A table's page keys start with its first page, so this is true only on the page that
			// owns the wrapper; an empty key array throws.
			return tableElement.GetPageKeys()[0] == this.Key;
		}

		public IPage InternalPage
		{
			get { return _InternalPage; }
		}
		public int Key { get { return _Key; } }
		public Section Section { get { return _Section; } }
		public Layout Layout { get { return _Layout; } }

		public void DrawTo(Graphics g, RECTANGLE DestRect, bool DrawVectors)
		{
			// The source covers the whole section with Top at Height and Bottom at 0, e.g. (0,
			// 2970, 2100, 0) for a 2100 x 2970 section.
			RECTANGLE SrcRect = new RECTANGLE(0, this._Section.Height, this._Section.Width, 0);
			this.DrawTo(g, SrcRect, DestRect, DrawVectors);
		}

		public void DrawTo(Graphics g, RECTANGLE DestRect, bool DrawVectors, DrawFeedbackDelegate drawFeedback)
		{
			RECTANGLE SrcRect = new RECTANGLE(0, this._Section.Height, this._Section.Width, 0);
			this.DrawTo(g, SrcRect, DestRect, DrawVectors, drawFeedback);
		}

		public void DrawTo(Graphics g, RECTANGLE SourceRect, RECTANGLE DestRect, bool DrawVectors, DrawFeedbackDelegate drawFeedback)
		{
			// The display context maps SourceRect in layout units onto DestRect on the Graphics.
			LayoutDisplayContext ctx = this._Layout.CreateDisplayContext(g, SourceRect, DestRect);
			RECTANGLE[] ar_r = new RECTANGLE[1];
			// The source is converted to pixels and widened by 5 on Right and Bottom, and Draw
			// adds 2 more, so the redraw area reaches 7 pixels past the converted edges.
			ar_r[0] = ctx.ToPixel(SourceRect);
			ar_r[0].Right += 5;
			ar_r[0].Bottom += 5;
			// Feedback is requested every 500 milliseconds and no target bitmap is passed.
			this.Draw(g, ar_r, ctx, TimeSpan.FromMilliseconds(500), drawFeedback, DrawVectors, null);
		}

		public void Draw(Graphics g, RECTANGLE[] r, LayoutDisplayContext ctx,
			TimeSpan FeedbackTime, DrawFeedbackDelegate FeedbackMethod, bool DrawVectors, Bitmap bmpTarget)
		{
			_Layout.CheckLoaded();

			// The caller's rectangles are widened in place by 2 on Right and Bottom, so an array
			// passed again grows by another 2 each time.
			for (int i = 0; i < r.Length; ++i)
			{
				r[i].Right += 2;
				r[i].Bottom += 2;
			}

			// The work layers of the page's top-level maps are passed along with each draw.
			_InternalPage.Draw(g, r, ctx.InternalDisplayContext, FeedbackTime, FeedbackMethod,
				this.GetWorkMapLayers(), DrawVectors, bmpTarget, true);
		}

		public void DrawCached(Graphics g, RECTANGLE[] r, LayoutDisplayContext ctx,
			TimeSpan FeedbackTime, DrawFeedbackDelegate FeedbackMethod, bool DrawVectors, Bitmap bmpTarget)
		{
			_Layout.CheckLoaded();

			for (int i = 0; i < r.Length; ++i)
			{
				r[i].Right += 2;
				r[i].Bottom += 2;
			}

			// Identical to Draw except for the last backend argument, which is false here and true
			// in Draw.
			this.InternalPage.Draw(g, r, ctx.InternalDisplayContext, FeedbackTime, FeedbackMethod,
				this.GetWorkMapLayers(), DrawVectors, bmpTarget, false);
		}

		public void DrawLayerSelections(LayoutDisplayContext ctx, Bitmap bmpTarget)
		{
			this._Layout.InternalLayout.Draw_UpdateSelections(this._InternalPage, bmpTarget, ctx.InternalDisplayContext, this.GetWorkMapLayers());
		}

		public void DrawWorkLayerSwitch(LayoutDisplayContext ctx, Bitmap bmpTarget, MapLayer oldMl, MapLayer newMl)
		{
			// A null map layer on either side is passed to the backend as null.
			IMapLayer ML_oldBackend = (oldMl == null) ? null : oldMl.BackendMapLayer;
			IMapLayer ML_newBackend = (newMl == null) ? null : newMl.BackendMapLayer;

			this._Layout.InternalLayout.Draw_SwitchMapLayer(this._InternalPage, bmpTarget, ctx.InternalDisplayContext, ML_oldBackend, ML_newBackend);
		}

		public void DrawTo(Graphics g, RECTANGLE SourceRect, RECTANGLE DestRect, bool DrawVectors)
		{
			this.DrawTo(g, SourceRect, DestRect, DrawVectors, null);
		}

		public Metafile DrawElementsToMetafile(int[] elementKeys, int dpi)
		{
			return _InternalPage.DrawElementsToMetafile(elementKeys, dpi);
		}

		public Bitmap DrawElementsToBitmap(int[] elementKeys, int dpi, int maxEdgePixels)
		{
			return this._InternalPage.DrawElementsToBitmap(elementKeys, dpi, maxEdgePixels);
		}

		public GroupElement GroupElements(int[] keys)
		{
			// Tables and unknown keys are skipped; grouping needs at least two remaining elements,
			// otherwise null is returned without calling the backend.
			ArrayList als = new ArrayList();
			for (int i = 0; i < keys.Length; i++)
			{
				LayoutElement el = this.SearchElement(keys[i]);
				if (el != null)
				{
					if (!(el is TableElement))
					{
						als.Add(el.BackendElement);
					}
				}
			}

			if (als.Count < 2)
				return null;

			ILayoutElement[] a = new ILayoutElement[als.Count];
			als.CopyTo(a);
			IGroupElement g = this._InternalPage.Group(a);

			// The group wrapper is returned only if _Elements already holds it by key; the backend
			// result itself is not wrapped here.
			if (g != null)
			{
				return (GroupElement)SearchElement(g.Key);
			}

			return null;
		}

		public LayoutElement GetElementAt(System.Drawing.Point p)
		{
			this.Layout.CheckLoaded();

			// The search runs inside a transaction that the finally block commits, also when an
			// element is found and returned early.
			_Layout.StartTransaction(null);
			try
			{
				// Elements are tested from the last index down, so an element later in the list
				// wins over an earlier one at the same point.
				for (int i = this.ElementCount - 1; i >= 0; i--)
				{
					LayoutElement el = this.Element(i);
					if (el is TableElement)
					{
						RECTANGLE r = ((TableElement)el).GetRectangle(this);

						// A table is hit-tested against its rectangle on this page, edges
						// included, with Y upward (Bottom <= y <= Top).
						if (!(p.X >= r.Left && p.X <= r.Right && p.Y >= r.Bottom && p.Y <= r.Top))
						{
							continue;
						}
						return el;
					}
					else
					{
						if (el.IsPointInside(p))
							return el;
					}
				}
				return null;
			}
			finally
			{
				_Layout.CommitTransaction();
			}
		}

		public void DeleteElements(int[] keys)
		{
			// Null or empty keys return at once without raising any event.
			if (keys == null || keys.Length == 0)
				return;

			List<Section> pagesToRemove = new List<Section>();
			// All keys are checked before any event is raised, so one unknown key throws
			// ObjectKeyNotRegistered and nothing is deleted; sections of tables spanning more than
			// one page are collected once each for the page clean-up below.
			for (int i = 0; i < keys.Length; i++)
			{
				LayoutElement el = this.SearchElement(keys[i]);
				if (el == null)
				{
					throw new RegioApplicationException(ExceptionReason.ObjectKeyNotRegistered, keys[i].ToString());
				}

				if (el is TableElement && ((TableElement)el).PageCount > 1)
				{
					if (!pagesToRemove.Contains(el.Page.Section))
						pagesToRemove.Add(el.Page.Section);
				}
			}

			// A handler can cancel the whole delete through Cancel; then neither the deleting
			// event nor the transaction happens.
			CancelEventArgs e = new CancelEventArgs();
			this._Layout.Application.Raise_BeforeDeleteLayoutElements(this._Layout, keys, e);
			if (e.Cancel)
				return;

			this._Layout.Application.Raise_LayoutElementsDeleting(this._Layout, keys);

			_Layout.StartTransaction("TA_Layout_DeleteElement");
			try
			{
				// Elements are looked up again by key, since the validation loop kept none of
				// them.
				for (int i = 0; i < keys.Length; i++)
				{
					LayoutElement el = this.SearchElement(keys[i]);
					el.BackendElement.Delete();
				}

				// Emptied pages of multi-page tables are removed inside the same transaction as
				// the deletes.
				foreach (Section s in pagesToRemove)
				{
					s.RemoveEmptyPages();
				}
			}
			catch
			{
				// Any failure rolls back the transaction and rethrows, so
				// AfterDeleteLayoutElements is raised only after a successful commit.
				_Layout.RollbackTransaction();
				throw;
			}
			_Layout.CommitTransaction();
			this._Layout.Application.Raise_AfterDeleteLayoutElements(this._Layout);
		}

		public LayoutElement SearchElement(int elementKey)
		{
			// Linear search that skips null entries; the first wrapper with the key wins, and null
			// is returned when none has it.
			foreach (LayoutElement el in _Elements)
			{
				if (el != null && el.Key == elementKey)
					return el;
			}
			return null;
		}

		public LayoutElement[] InsertElementsFromStream(Stream stream)
		{
			LayoutElement[] ret = null;

			ILayoutElement[] eb = _Layout.InternalLayout.InsertElementsFromStream(this.InternalPage, stream);

			// Null from the backend gives null; otherwise the result has one entry per inserted
			// element, null where _Elements does not yet hold a wrapper for that key.
			if (eb != null)
			{
				ret = new LayoutElement[eb.Length];

				for (int i = 0; i < eb.Length; ++i)
					ret[i] = this.SearchElement(eb[i].Key);
			}

			return ret;
		}

		public Page DuplicateTo(Section section, int index)
		{
			// The index may equal PageCount, which places the copy after the last page; negative
			// or larger values throw.
			if (index < 0 || index > section.PageCount)
			{
				throw new IndexOutOfRangeException("Section index invalid");
			}

			// Returns null when duplication is not allowed or the backend returns no page; after a
			// copy the whole layout's object lists are refreshed so the new page wrapper can be
			// found by key.
			if (this.CanDuplicateTo())
			{
				IPage eb = this._InternalPage.DuplicateTo(section.InternalSection, index);
				if (eb != null)
				{
					section.Layout.RefreshObjectList();
					return section.Layout.SearchPage(eb.Key);
				}
			}

			return null;
		}

		public bool CanDuplicateTo()
		{
			// Duplication is allowed exactly when the section would allow deleting the page at
			// this page's index.
			return this._InternalPage.Section.CanDeletePage(_InternalPage.Section.GetPages().IndexOf(_InternalPage));
		}

		public void MoveTo(Section section, int index)
		{
			// Same index rule as DuplicateTo: 0 up to PageCount inclusive.
			if (index < 0 || index > section.PageCount)
			{
				throw new IndexOutOfRangeException("Section index invalid");
			}

			// Unlike DuplicateTo, no object list is refreshed here.
			this._InternalPage.MoveTo(section.InternalSection, index);
		}

		public void SaveToTiff(Stream stream, Int32 width, Int32 height, float xDpi, float yDpi, long colorDepth, EncoderValue compression)
		{
			//Test for valid parameter
            if (width <= 0 || height <= 0 || (colorDepth != 1L && colorDepth != 4L && colorDepth != 8L
                && colorDepth != 24L && colorDepth != 32L))
			{
				throw new ArgumentException("Parameter invalid");
			}

			// Only LZW, RLE and no compression are accepted; any other EncoderValue throws before
			// anything is drawn.
			switch (compression)
			{
				case EncoderValue.CompressionLZW:
				case EncoderValue.CompressionRle:
				case EncoderValue.CompressionNone:
					break;
				default:
					throw new ArgumentException("Compression invalid");
			}

			ImageCodecInfo	tiffcodec = null;
			// The first installed encoder with MIME type image/tiff is used.
			ImageCodecInfo[] acodec = ImageCodecInfo.GetImageEncoders();
			foreach (ImageCodecInfo ici in acodec)
			{
				if (ici.MimeType == "image/tiff")
				{
					tiffcodec = ici;
					break;
				}
			}

			Encoder enc = Encoder.ColorDepth;
			Encoder enc2 = Encoder.Compression;
			// Colour depth and compression go to the encoder as two parameters; the depth has
			// already been limited to 1, 4, 8, 24 or 32.
			EncoderParameter epar = new EncoderParameter(enc, colorDepth);
			EncoderParameter epar2 = new EncoderParameter(enc2, (Int64)compression);
			EncoderParameters eparams = new EncoderParameters(2);
			eparams.Param[0] = epar;
			eparams.Param[1] = epar2;

			Bitmap bmp = null;

			try
			{
				// Memory is cleaned up before the full-size bitmap is allocated.
				_Layout.Project.Application.MemoryCleanup();

				// The page is drawn onto a white 32-bit ARGB bitmap of the requested size with
				// destination (0, 0, width - 1, height - 1), e.g. (0, 0, 799, 599) for 800 x 600,
				// so the whole section is stretched over the bitmap.
				bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
				Graphics g = Graphics.FromImage(bmp);
				g.Clear(Color.White);
				this.DrawTo(g, new RECTANGLE(0, 0, width - 1, height - 1), true);

				g.Dispose();
				// SetResolution only records the DPI values; the pixel size stays width x height.
				bmp.SetResolution(xDpi, yDpi);
				bmp.Save(stream, tiffcodec, eparams);
			}
			catch (Exception ex)
			{
				string str = ex.StackTrace;
				throw;
			}
			finally
			{
				// The bitmap is disposed whether the save succeeded or threw.
				if (bmp != null)
				{
					bmp.Dispose();
					bmp = null;
				}
			}
		}

		public void SaveToGif(Stream stream, Int32 width, Int32 height, int colors, bool optimized)
		{
			// Test for valid parameter
			if (width <= 0 || height <= 0 || colors < 1 || colors > 256)
			{
				throw new ArgumentException("Parameter invalid");
			}

			// bmpEff holds the quantized copy when one is made; the finally block disposes both
			// bitmaps.
			Bitmap bmp = null;
			Bitmap bmpEff = null;

			try
			{
				_Layout.Project.Application.MemoryCleanup();

				// Create bitmap containing page
				bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
				Graphics g = Graphics.FromImage(bmp);
				g.Clear(Color.White);
				this.DrawTo(g, new RECTANGLE(0, 0, width - 1, height - 1), true);
				g.Dispose();

				// Create quantized version if required
				if (optimized)
				{
					// With optimized set, the bitmap goes through OctreeQuantizer with the
					// requested colour count and the quantized copy is saved; otherwise the 32-bit
					// bitmap is saved directly as GIF.
					Imaging.OctreeQuantizer qtz = new Imaging.OctreeQuantizer(colors, 8);
					bmpEff = qtz.Quantize(bmp);
					// Save as GIF
					bmpEff.Save(stream, ImageFormat.Gif);
				}
				else // Save non-quantized version
				{
					bmp.Save(stream, ImageFormat.Gif);
				}
			}
			finally
			{
				// Clean up
				if (bmp != null)
				{
					bmp.Dispose();
					bmp = null;
				}
				if (bmpEff != null)
				{
					bmpEff.Dispose();
					bmpEff = null;
				}
			}
		}


		public void SaveToJpg(Stream stream, Int32 width, Int32 height, float xDpi, float yDpi, long quality)
		{
			//Test for valid parameter
			if (width <= 0 || height <= 0 || quality < 0L || quality > 100L)
			{
				throw new ArgumentException("Parameter invalid");
			}

			Bitmap bmp = null;

			try
			{
				_Layout.Project.Application.MemoryCleanup();

				bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
				Graphics g = Graphics.FromImage(bmp);
				g.Clear(Color.White);
				this.DrawTo(g, new RECTANGLE(0, 0, width - 1, height - 1), true);
				g.Dispose();

				ImageCodecInfo[] acodec = ImageCodecInfo.GetImageEncoders();
				ImageCodecInfo jpgcodec = null;
				// The loop has no break, so the last installed encoder with MIME type image/jpeg
				// is used.
				foreach (ImageCodecInfo ici in acodec)
				{
					if (ici.MimeType == "image/jpeg")
						jpgcodec = ici;
				}

				// A default EncoderParameters has one slot, which carries the quality already
				// limited to 0..100.
				EncoderParameters eparams = new EncoderParameters();
				eparams.Param[0] = new EncoderParameter(Encoder.Quality, quality);
				bmp.SetResolution(xDpi, yDpi);
				bmp.Save(stream, jpgcodec, eparams);
			}
			finally
			{
				if (bmp != null)
				{
					bmp.Dispose();
					bmp = null;
				}
			}
		}

		public void SaveToPng(Stream stream, Int32 width, Int32 height, float xDpi, float yDpi, bool usePalette)
		{
			//Test for valid parameter
            if (width <= 0 || height <= 0)
			{
				throw new ArgumentException("Parameter invalid");
			}

			Bitmap bmp = null;
			Bitmap bmpEff = null;

			try
			{
				_Layout.Project.Application.MemoryCleanup();

				// A palette is not supported directly by System.Drawing, so the bitmap is quantized
				bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
				Graphics g = Graphics.FromImage(bmp);
				g.Clear(Color.White);
				this.DrawTo(g, new RECTANGLE(0, 0, width - 1, height - 1), true);
				g.Dispose();

				// With usePalette the bitmap is quantized with 255 colours and that copy is saved;
				// resolution is set on whichever bitmap is written.
				if (usePalette)
				{
					Imaging.OctreeQuantizer qtz = new Imaging.OctreeQuantizer(255, 8);
					bmpEff = qtz.Quantize(bmp);

					bmpEff.SetResolution(xDpi, yDpi);
					bmpEff.Save(stream, ImageFormat.Png);
				}
				else
				{
					bmp.SetResolution(xDpi, yDpi);
					bmp.Save(stream, ImageFormat.Png);
				}
			}
			finally
			{
				if (bmp != null)
				{
					bmp.Dispose();
					bmp = null;
				}
				if (bmpEff != null)
				{
					bmpEff.Dispose();
					bmpEff = null;
				}
			}
		}

		public void SaveToBmp(Stream stream, Int32 width, Int32 height, float xDpi, float yDpi, bool useEightBit)
		{
			//Test for valid parameter
            if (width <= 0 || height <= 0)
			{
				throw new ArgumentException("Parameter invalid");
			}

			Bitmap bmp = null;
			Bitmap bmpEff = null;
			Bitmap bmpTemp = null;

			try
			{
				_Layout.Project.Application.MemoryCleanup();

				// A palette is not supported directly by GDI, so the bitmap is quantized
				// and saved to a temporary location
				bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
				Graphics g = Graphics.FromImage(bmp);
				g.Clear(Color.White);
				this.DrawTo(g, new RECTANGLE(0, 0, width - 1, height - 1), true);
				g.Dispose();

				if (useEightBit)	// Quantizing to 8bit leads to very bad raster layers (graduated colours are gone)
				{
					Imaging.OctreeQuantizer qtz = new Imaging.OctreeQuantizer(255, 8);
					bmpEff = qtz.Quantize(bmp);	// bmpEff now quantized

					// GetTempFileName creates an empty file with a unique name, which the GIF save
					// then overwrites; the file is deleted once the BMP has been written.
					string strTemp = System.IO.Path.GetTempFileName();
					bmpEff.Save(strTemp, ImageFormat.Gif);	// Create temporary Gif version of image (??), preserves resolution of orig bitmap 

					// open this as a bitmap so it has the right resolution then save as bmp
					bmpTemp = new Bitmap(strTemp);
					bmpTemp.SetResolution(xDpi, yDpi);
					bmpTemp.Save(stream, ImageFormat.Bmp);
					// The reloaded bitmap is disposed before File.Delete because a Bitmap loaded
					// from a file keeps that file open until it is disposed.
					bmpTemp.Dispose();
					bmpTemp = null;
					System.IO.File.Delete(strTemp);
				}
				else	// This has better quality (can be directly done into the output stream)
				{
					// The unquantized bitmap is written directly to the stream at the requested
					// resolution.
					bmp.SetResolution(xDpi, yDpi);
					bmp.Save(stream, ImageFormat.Bmp);
				}
			}
			finally
			{
				if (bmp != null)
				{
					bmp.Dispose();
					bmp = null;
				}

				if (bmpEff != null)
				{
					bmpEff.Dispose();
					bmpEff = null;
				}

				if (bmpTemp != null)
				{
					bmpTemp.Dispose();
					bmpTemp = null;
				}
			}
		}


		public void SaveToEmf(String fileName, Int32 width, Int32 height)
		{
			//Test for valid parameter
            if (width <= 0 || height <= 0)
			{
				throw new ArgumentException("Parameter invalid");
			}
			// Mono's libgdiplus records nothing into a metafile, and drawing through the HDC of a
			// metafile's Graphics ends the process there.
			if (Type.GetType("Mono.Runtime") != null)
			{
				throw new NotSupportedException("EMF cannot be written here: Mono's libgdiplus does not record metafiles.");
			}

			Bitmap bmp = null;
			Metafile metaf = null;

			try
			{
				_Layout.Project.Application.MemoryCleanup();

				// The bitmap only supplies a reference device context for the metafile; its HDC is
				// released as soon as the metafile exists.
				bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
				Graphics g = Graphics.FromImage(bmp);
				IntPtr hdc = g.GetHdc();
				// The metafile frame is width x height in pixel units, it records EMF records only
				// and is written to fileName.
				metaf = new Metafile(fileName, hdc, new RectangleF(0, 0, width, height), MetafileFrameUnit.Pixel, EmfType.EmfOnly);
				g.ReleaseHdc(hdc);
				g.Dispose();
				// The page is drawn through a Graphics created on the metafile, so the drawing is
				// recorded into the metafile instead of the bitmap.
				g = Graphics.FromImage(metaf);
				this.DrawTo(g, new RECTANGLE(0, 0, width - 1, height - 1), true);
				g.Dispose();
			}
			finally
			{
				if (bmp != null)
				{
					bmp.Dispose();
					bmp = null;
				}
				if (metaf != null)
				{
					metaf.Dispose();
					metaf = null;
				}
			}
		}

		public void SaveElementsToStream(Stream stream, int[] objectKeys)
		{
			InternalPage.SaveElementsToStream(stream, objectKeys);
		}

		public System.Drawing.Size GetLayoutTextSize(string text, RgFont font, int availableWidth, Page activePage)
		{
			// check layout fonts before call backend
			RgFont lfont = new RgFont(font);
			// The font passed to the backend is a new RgFont built from font, with its size
			// changed from points to layout units and fixed to the layout; the size is measured
			// against availableWidth using activePage's backend page.
			lfont.Size = (float)UnitConverter.PointToLayoutUnits(lfont.Size);
			lfont.Fixation = SizeFixationType.Layout;
			return this.InternalPage.GetLayoutTextSize(text, lfont.InternalFont, availableWidth, activePage.InternalPage);
		}

		#region Constructor
		internal Page(Layout layout, Section section, IPage ip)
		{
			// _Key, _Layout and _Section must be set before Initialize, because InitObjectList
			// reads Key, Layout and Section while wrapping elements; listeners attach only after
			// the list is built.
			this._InternalPage = ip;
			_Key = ip.Key;
			_Layout = layout;
			_Section = section;
			Initialize();
			InitListeners();
		}
		#endregion

		#region Internal/Private methods

		internal void StretchElements(int[] keys, Vector vector, LayoutElementStretchType st, bool Proportional, bool CheckVector)
		{
			Vector normalizedVect = vector;

			if (CheckVector)
			{
				// A table among the keys limits the clipping area to the space between header and
				// footer margins, e.g. Height 2970, HeaderMargin 200 and FooterMargin 150 give (0,
				// 2770, Width, 150); otherwise the whole section is used.
				bool hasSectionRelatedElements = false;
				foreach (LayoutElement el in _Elements)
				{
					if (el is TableElement && Array.IndexOf(keys, el.Key) >= 0)
					{
						hasSectionRelatedElements = true;
						break;
					}
				}

				RECTANGLE bb = this.GetBoundingBox(keys);
				RECTANGLE clippingRect;
				if (hasSectionRelatedElements)
				{
					clippingRect = new RECTANGLE(0, this.Section.Height - this.Section.HeaderMargin, this.Section.Width, this.Section.FooterMargin);
				}
				else
				{
					clippingRect = new RECTANGLE(0, this.Section.Height, this.Section.Width, 0);
				}

				Vector minV, maxV;
				// Each component is clamped between the limits, e.g. x = 500 with limits -100 and
				// 300 becomes 300, and y is clamped the same way.
				Tools.GetStretchLimits(bb, clippingRect, ApiTools.ToShared(st), Proportional, out minV, out maxV);
				normalizedVect.x = Math.Max(normalizedVect.x, minV.x);
				normalizedVect.x = Math.Min(normalizedVect.x, maxV.x);
				normalizedVect.y = Math.Max(normalizedVect.y, minV.y);
				normalizedVect.y = Math.Min(normalizedVect.y, maxV.y);
			}

			// The section performs the stretch with the clamped vector and the full key list; the
			// last argument is always true here.
			this._Section.InternalSection.StretchElements(keys, normalizedVect, ApiTools.ToShared(st), Proportional, true);
		}

		/// <param name="CheckVector">true: normalize vector, so move no more
		/// then possible</param>
		internal void ShiftElements(int[] keys, Vector vector, bool CheckVector)
		{
			Vector normalizedVect = vector;

			if (CheckVector)
			{
				bool hasSectionRelatedElements = false;

				// for more than one page tables shorten object list
				List<int> objlist = new List<int>();
				// Only elements on this page with a listed key are kept, and a table only when
				// this is its first page, so keys of elements elsewhere drop out of the shift.
				foreach (LayoutElement el in _Elements)
				{
					if (el is TableElement && Array.IndexOf(keys, el.Key) >= 0)
					{
						hasSectionRelatedElements = true;
					}

					if (el is TableElement && Array.IndexOf(keys, el.Key) >= 0
						&& ((TableElement)el).GetPages()[0] == this)
					{
						objlist.Add(el.Key);
					}
					else if (!(el is TableElement) && Array.IndexOf(keys, el.Key) >= 0)
					{
						// add all other elements
						objlist.Add(el.Key);
					}
				}
				// Long tables are shortened in this box, so the limits computed below allow a
				// larger shift than the full table height would.
				RECTANGLE bb = this.GetShiftBoundingBox(objlist.ToArray());

				RECTANGLE clippingRect;
				if (hasSectionRelatedElements)
				{
					clippingRect = new RECTANGLE(0, this.Section.Height - this.Section.HeaderMargin, this.Section.Width, this.Section.FooterMargin);
				}
				else
				{
					clippingRect = new RECTANGLE(0, this.Section.Height, this.Section.Width, 0);
				}

				Vector minV, maxV;
				Tools.GetShiftLimits(bb, clippingRect, out minV, out maxV);
				normalizedVect.x = Math.Max(normalizedVect.x, minV.x);
				normalizedVect.x = Math.Min(normalizedVect.x, maxV.x);
				normalizedVect.y = Math.Max(normalizedVect.y, minV.y);
				normalizedVect.y = Math.Min(normalizedVect.y, maxV.y);

				// The reduced key list goes to the section; without CheckVector the original keys
				// and unclamped vector are passed instead.
				this.Section.InternalSection.ShiftElements(objlist.ToArray(), normalizedVect, CheckVector);
			}
			else
				this._Section.InternalSection.ShiftElements(keys, normalizedVect, true);
		}

		/// <summary>
		/// Called from Backend-Notifications
		/// </summary>
		internal void RefreshObjectList()
		{
			// Keys and wrappers of elements holding layer references (maps, charts, groups, and
			// tables on their first page) are recorded before the rebuild, so the references of
			// any that vanish can be released afterwards.
			Collection<int> oldObjKeys = new Collection<int>();
			Collection<LayoutElement> oldObjs = new Collection<LayoutElement>();

			for (int i = 0; i < this.ElementCount; i++)
			{
				if (this.Element(i) is Map
					|| this.Element(i) is TableElement
					|| this.Element(i) is ChartElement
					|| this.Element(i) is GroupElement)
				{
					if (!(this.Element(i) is TableElement)
						|| ((TableElement)this.Element(i)).GetPageKeys()[0] == this.Key)
					{
						oldObjKeys.Add(this.Element(i).Key);
						oldObjs.Add(this.Element(i));
					}
				}
			}

			Collection<LayoutElement> newelements = new Collection<LayoutElement>();
			// The new list follows the backend's order; existing wrappers are reused by key so
			// their state and listeners survive, and only unknown keys get new wrappers; backend
			// types missing from the switch get none and are left out.
			for (int i = 0; i < this.InternalPage.ElementCount; i++)
			{
				ILayoutElement b_el = this.InternalPage.Elements[i];
				LayoutElement el = this.SearchElement(b_el.Key);
				if (el == null)
				{
					switch (b_el.Type)
					{
						case LayoutElementType.Map:
							Map map = new Map((IMap)b_el, this.Layout);
							// A new map or chart takes one set of references per local open
							// instance of the layout, matching the count released below when it
							// disappears.
							for (int j = 0; j < this.Layout.LocalOpenInstances; j++)
							{
								map.AddLayerRefs();
							}
							newelements.Add(map);
							break;
						case LayoutElementType.Polygon:
							newelements.Add(new PolygonElement((IPolygonElement)b_el, this.Layout));
							break;
						case LayoutElementType.Polyline:
							newelements.Add(new PolylineElement((IPolylineElement)b_el, this.Layout));
							break;
						case LayoutElementType.Rectangle:
							newelements.Add(new RectangleElement((IRectangleElement)b_el, this.Layout));
							break;
						case LayoutElementType.RoundedRectangle:
							newelements.Add(new RoundRectangleElement((IRectangleElement)b_el, this.Layout));
							break;
						case LayoutElementType.Ellipse:
							newelements.Add(new EllipseElement((IEllipseElement)b_el, this.Layout));
							break;
						case LayoutElementType.Ole:
							newelements.Add(new OleElement((IOleElement)b_el, this.Layout));
							break;
						case LayoutElementType.Group:
							GroupElement ge = new GroupElement((IGroupElement)b_el, this.Layout);
							ge.UpdateContainedLayerRefs(true);
							newelements.Add(ge);
							break;
						case LayoutElementType.Text:
							newelements.Add(new TextElement((ITextElement)b_el, this.Layout));
							break;
						case LayoutElementType.Image:
							newelements.Add(new ImageElement((IImageElement)b_el, this.Layout));
							break;
						case LayoutElementType.Legend:
							newelements.Add(new LegendElement((ILegendElement)b_el, this.Layout));
							break;
						case LayoutElementType.MapLegend:
							newelements.Add(new MapLegendElement((IMapLegendElement)b_el, this.Layout));
							break;
						case LayoutElementType.Table:
						    // A table continuing from an earlier page reuses the wrapper from the
						    // section's first page when one exists; references are added only on
						    // the table's first page, so a multi-page table is counted once.
						    TableElement tblEl = (TableElement)this.Section.FindTableElementOnFirstPage(b_el.Key)
						        ?? new TableElement((ITableElement)b_el, this.Layout);
						    if (this.Key == (tblEl).GetPageKeys()[0])
								for (int j = 0; j < this.Layout.LocalOpenInstances; j++)
								{
									tblEl.AddLayerRefs();
								}
							newelements.Add(tblEl);
							break;
						case LayoutElementType.TOC:
						    // A TOC reuses its first page's wrapper the same way but takes no
						    // layer references.
						    TOCElement tocEl = (TOCElement)this.Section.FindTocElementOnFirstPage(b_el.Key)
						        ?? new TOCElement((ITOCElement)b_el, this.Layout);
						    newelements.Add(tocEl);
						    break;
						case LayoutElementType.Chart:
							ChartElement ce = new ChartElement((IChartElement)b_el, this.Layout);
							for (int j = 0; j < this.Layout.LocalOpenInstances; j++)
							{
								ce.AddLayerRefs();
							}

							newelements.Add(ce);
							break;
						case LayoutElementType.MapScale:
							newelements.Add(new MapScaleElement((IMapScaleElement)b_el, this.Layout));
							break;
						case LayoutElementType.NorthArrow:
							newelements.Add(new NorthArrowElement((INorthArrowElement)b_el, this.Layout));
							break;
					}
				}
				else
					newelements.Add(el);
			}
			// Old wrappers not carried over lose their listeners; tables are handled only by their
			// first page, since later pages share that wrapper.
			foreach (LayoutElement old in this._Elements)
			{
				if (!(old is TableElement) || this.IsFirstPageOfTable((TableElement)old))
				{
					if (!newelements.Contains(old))
						old.RemoveListeners();
				}
			}
			// Clearing the old collection does not affect oldObjs, which holds its own references
			// to the recorded wrappers.
			this._Elements.Clear();
			this._Elements = newelements;

			// no more references -> map layers can be deleted
			for (int i = 0; i < oldObjKeys.Count; i++)
			{
				// A recorded element whose key is gone releases its references: LocalOpenInstances
				// times for maps, tables and charts, and through UpdateContainedLayerRefs(false)
				// for groups.
				LayoutElement el_new = this.SearchElement(oldObjKeys[i]);
				if (el_new == null)
				{
					if (oldObjs[i] is Map)
					{
						for (int j = 0; j < this.Layout.LocalOpenInstances; j++)
						{
							((Map)oldObjs[i]).RemoveLayerRefs();
						}
					}
					else if (oldObjs[i] is TableElement)
					{
						for (int j = 0; j < this.Layout.LocalOpenInstances; j++)
						{
							((TableElement)oldObjs[i]).RemoveLayerRefs();
						}
					}
					else if (oldObjs[i] is ChartElement)
					{
						for (int j = 0; j < this.Layout.LocalOpenInstances; j++)
						{
							((ChartElement)oldObjs[i]).RemoveLayerRefs();
						}
					}
					else if (oldObjs[i] is GroupElement)
					{
						((GroupElement)oldObjs[i]).UpdateContainedLayerRefs(false);
					}
				}
			}
		}

		internal void AddLayerRefs(bool AddRef)
		{
			// Adds or releases one set of references per map and chart, per table only on its
			// first page, and through the group for grouped content; AddRef false reverses exactly
			// what true does.
			for (int i = 0; i < this._Elements.Count; i++)
			{
				if (this._Elements[i].Type == RgLayoutElementType.Map)
				{
					Map el = (Map)this._Elements[i];
					if (AddRef)
						el.AddLayerRefs();
					else
						el.RemoveLayerRefs();
				}
				if (this._Elements[i].Type == RgLayoutElementType.Table)
				{
					TableElement el = (TableElement)this._Elements[i];
					if (el.GetPageKeys()[0] == this.Key)
					{
						if (AddRef)
							el.AddLayerRefs();
						else
							el.RemoveLayerRefs();
					}
				}
				if (this._Elements[i].Type == RgLayoutElementType.Chart)
				{
					ChartElement el = (ChartElement)this._Elements[i];
					if (AddRef)
						el.AddLayerRefs();
					else
						el.RemoveLayerRefs();
				}
				if (this._Elements[i].Type == RgLayoutElementType.Group)
				{
					((GroupElement)this._Elements[i]).UpdateContainedLayerRefs(AddRef);
				}
			}
		}

		/// <summary>
		/// Converts the given Legend-Element into a Group with a corresponding ObjectElementCollection
		/// </summary>
		/// <param name="el">The Legend-Element</param>
		/// <returns>The Group-Element</returns>
		internal GroupElement ConvertLegendToGroup(LegendElement el)
		{
			// The backend converts the legend; inside a transaction the group wrapper is added and
			// the legend wrapper removed locally, otherwise the result depends on an earlier
			// refresh and can be null.
			IGroupElement ge = ((ILegendElement)el.BackendElement).ConvertToGroup();
			if (this.Layout.IsTransactionRunning)
			{
				this.AddToObjectList(new GroupElement(ge, this.Layout));
				this.RemoveFromObjectList(el);
			}
			return (GroupElement)this.SearchElement(ge.Key);
		}

		/// <summary>
		/// Converts the given MapLegend-Element into a Group with a corresponding ObjectElementCollection
		/// </summary>
		/// <param name="mle">The MapLegend-Element</param>
		/// <returns>The Group-Element</returns>
		internal GroupElement ConvertLegendToGroup(MapLegendElement mle)
		{
			IGroupElement ge = ((IMapLegendElement)mle.BackendElement).ConvertToGroup();
			if (this.Layout.IsTransactionRunning)
			{
				this.AddToObjectList(new GroupElement(ge, Layout));
				this.RemoveFromObjectList(mle);
			}
			return (GroupElement)this.SearchElement(ge.Key);
		}

		internal void DetachListeners()
		{
			foreach (LayoutElement le in _Elements)
			{
				if (le != null)
					le.RemoveListeners();
			}
			// Removal works because a new delegate for the same instance and method compares equal
			// to the one added in InitListeners.
			_InternalPage.RedrawNeeded -= new RedrawNeededHandler(this.Handle_BackendPage_RedrawNeeded);
			_InternalPage.Changed -= new ChangeEventHandler(this.Handle_BackendPage_Changed);
		}

		internal IMapLayer[] GetWorkMapLayers()
		{
			// Only top-level maps with a work layer contribute; the result is an empty array,
			// never null, when none do.
			ArrayList als = new ArrayList();
			for (int i = 0; i < this.ElementCount; i++)
			{
				if (this.Element(i).Type == RgLayoutElementType.Map)
				{
					Map map = (Map)this.Element(i);
					if (map.WorkLayer != null)
						als.Add(map.WorkLayer.BackendMapLayer);
				}
			}
			IMapLayer[] mls = new IMapLayer[als.Count];
			if (als.Count > 0)
			{
				als.CopyTo(mls);
			}
			return mls;
		}

		internal void ReArrangeObjects(int objInx, System.Drawing.Size oldSize)
		{
			RECTANGLE BoundingRect;

			double sf;

			System.Drawing.Size s = this._Section.Size;

			this._Layout.StartTransaction("");
			try
			{
				// objInx -3 rearranges every element using the bounding box of all elements except
				// tables and TOCs; any other value rearranges just the element at that index,
				// throwing if it is out of range.
				if (objInx == -3)
				{
					BoundingRect = new RECTANGLE(Int32.MaxValue, Int32.MinValue, Int32.MinValue, Int32.MaxValue);
					for (int i = 0; i < this.ElementCount; i++)
					{
						LayoutElement el = this.Element(i);
						if (el.Type != RgLayoutElementType.Table && el.Type != RgLayoutElementType.TOC)
							BoundingRect = BoundingRect.CombineL(el.Rectangle);
					}
				}
				else
					BoundingRect = this.Element(objInx).Rectangle;


				// The scale factor depends on how the box fits the new size s: fitting both or
				// neither uses the smaller ratio, fitting only the width uses the height ratio,
				// and fitting only the height uses the width ratio, e.g. 2100 x 2970 to 2970 x
				// 2100 gives min(1.414, 0.707) = 0.707.
				if (BoundingRect.AbsWidth <= s.Width && BoundingRect.AbsHeight <= s.Height)
				{
					//Scale with both factors or max possible factor

					double sfx = (double)s.Width / (double)oldSize.Width;
					double sfy = (double)s.Height / (double)oldSize.Height;

					sf = Math.Min(sfx, sfy);
				}
				else if (BoundingRect.AbsWidth <= s.Width && BoundingRect.AbsHeight > s.Height)
				{
					//Scale with y factor
					sf = (double)s.Height / (double)oldSize.Height;
				}
				else if (BoundingRect.AbsWidth > s.Width && BoundingRect.AbsHeight <= s.Height)
				{
					//Scale with x factor
					sf = (double)s.Width / (double)oldSize.Width;
				}
				else
				{
					//Scale with both factors or max possible factor

					double sfx = (double)s.Width / (double)oldSize.Width;
					double sfy = (double)s.Height / (double)oldSize.Height;

					sf = Math.Min(sfx, sfy);
				}

				System.Drawing.Point center_l = new System.Drawing.Point(0, 0);
				System.Drawing.Point center_r = new System.Drawing.Point(0, 0);
				// The box centre is moved proportionally to the new size, e.g. centre (1000, 1500)
				// with old 2000 x 3000 and new 3000 x 2000 becomes (1500, 1000); the sums are
				// halved with integer division.
				center_l.X = ((int)(BoundingRect.Right + BoundingRect.Left) / 2);
				center_l.Y = ((int)(BoundingRect.Top + BoundingRect.Bottom) / 2);

				center_r.X = (int)System.Math.Round((double)center_l.X / oldSize.Width * s.Width);
				center_r.Y = (int)System.Math.Round((double)center_l.Y / oldSize.Height * s.Height);

				if (objInx == -3)
				{
					for (int i = 0; i < this.ElementCount; i++)
					{
						LayoutElement el = this.Element(i);
						// Tables and TOCs rearrange themselves from the old size, once, on their
						// first page; all other elements are scaled by sf about the moved centre.
						if (el.Type == RgLayoutElementType.Table)
						{
							if (this.Key == ((TableElement)el).GetPageKeys()[0])
								((TableElement)el).ReArrange_LayoutSizeChanged(oldSize);
						}
						else if (el.Type == RgLayoutElementType.TOC)
						{
							if (this.Key == ((TOCElement)el).GetPageKeys()[0])
								((TOCElement)el).ReArrange_LayoutSizeChanged(oldSize);
						}
						else
							el.ReArrange_LayoutSizeChanged(this.Section.Size, center_l, center_r, sf);
					}

				}
				else
					this.Element(objInx).ReArrange_LayoutSizeChanged(this.Section.Size, center_l, center_r, sf);
			}
			finally
			{
				// The transaction is committed in finally, also after an exception.
				_Layout.CommitTransaction();
			}
		}

		internal TableElement[] Tables
		{
			get
			{
				List<TableElement> al = new List<TableElement>();
				// Only top-level tables are listed, including tables continuing from earlier
				// pages; an empty array is returned when there are none.
				for (int i = 0; i < ElementCount; i++)
				{
					LayoutElement el = this.Element(i);
					if (el.Type == RgLayoutElementType.Table)
						al.Add((TableElement)el);
				}
				if (al.Count > 0)
					return al.ToArray();
				else
					return new TableElement[0];
			}
		}

		internal ChartElement[] Charts
		{
			get
			{
				List<ChartElement> al = new List<ChartElement>();
				// Only top-level charts are listed; an empty array is returned when there are
				// none.
				for (int i = 0; i < ElementCount; i++)
				{
					LayoutElement el = this.Element(i);
					if (el.Type == RgLayoutElementType.Chart)
						al.Add((ChartElement)el);
				}
				if (al.Count > 0)
					return al.ToArray();
				else
					return new ChartElement[0];
			}
		}

		#endregion

		#region ObjectList (private)

		private void AddToObjectList(LayoutElement el)
		{
			_Elements.Add(el);
		}

		private void RemoveFromObjectList(LayoutElement el)
		{
			_Elements.Remove(el);
		}

		private void ClearObjectList()
		{
			_Elements.Clear();
		}

		private void InitObjectList()
		{
			// Each backend element is wrapped according to its type; types without a case here are
			// skipped.
			foreach (ILayoutElement be_el in this.InternalPage.Elements)
			{
				switch (be_el.Type)
				{
					case LayoutElementType.Rectangle:
						AddToObjectList(new RectangleElement((IRectangleElement)be_el, this.Layout));
						break;
					case LayoutElementType.RoundedRectangle:
						AddToObjectList(new RoundRectangleElement((IRectangleElement)be_el, this.Layout));
						break;
					case LayoutElementType.Ellipse:
						AddToObjectList(new EllipseElement((IEllipseElement)be_el, this.Layout));
						break;
					case LayoutElementType.Group:
						AddToObjectList(new GroupElement((IGroupElement)be_el, this.Layout));
						break;
					case LayoutElementType.Map:
						AddToObjectList(new Map((IMap)be_el, this.Layout));
						break;
					case LayoutElementType.Ole:
						AddToObjectList(new OleElement((IOleElement)be_el, this.Layout));
						break;
					case LayoutElementType.Polygon:
						AddToObjectList(new PolygonElement((IPolygonElement)be_el, this.Layout));
						break;
					case LayoutElementType.Polyline:
						AddToObjectList(new PolylineElement((IPolylineElement)be_el, this.Layout));
						break;
					case LayoutElementType.Image:
						AddToObjectList(new ImageElement((IImageElement)be_el, this.Layout));
						break;
					case LayoutElementType.Text:
						AddToObjectList(new TextElement((ITextElement)be_el, this.Layout));
						break;
					case LayoutElementType.Legend:
						AddToObjectList(new LegendElement((ILegendElement)be_el, this.Layout));
						break;
					case LayoutElementType.MapLegend:
						AddToObjectList(new MapLegendElement((IMapLegendElement)be_el, this.Layout));
						break;
					case LayoutElementType.Table:
						// A table is wrapped by its first page; a later page reuses that page's
						// wrapper from Section.GetPages(), so the first page's Page must already
						// be listed there; if no page has that key the table is left out, and a
						// found page lacking the element makes Element throw.
						int ElementKey = ((ITableElement)be_el).GetPageKeys()[0];
						if (this.Key == (int)ElementKey)
							AddToObjectList(new TableElement((ITableElement)be_el, this.Layout));
						else
						{
							Page[] pgs = this.Section.GetPages();
							for (int j = 0; j < pgs.Length; j++)
							{
								if (pgs[j].Key == ElementKey)
								{
									AddToObjectList((TableElement)pgs[j].Element(pgs[j].GetElementIndex(be_el.Key)));
									break;
								}
							}
						}
						break;
					case LayoutElementType.Chart:
						AddToObjectList(new ChartElement((IChartElement)be_el, this.Layout));
						break;
					case LayoutElementType.TOC:
						// TOCs follow the same first-page rule as tables.
						int tocElementKey = ((ITOCElement)be_el).GetPageKeys()[0];
						if (this.Key == tocElementKey)
							AddToObjectList(new TOCElement((ITOCElement)be_el, this.Layout));
						else
						{
							Page[] pgs = this.Section.GetPages();
							for (int j = 0; j < pgs.Length; j++)
							{
								if (pgs[j].Key == tocElementKey)
								{
									AddToObjectList((TOCElement)pgs[j].Element(pgs[j].GetElementIndex(be_el.Key)));
									break;
								}
							}
						}
						break;
					case LayoutElementType.MapScale:
						AddToObjectList(new MapScaleElement((IMapScaleElement)be_el, this.Layout));
						break;
					case LayoutElementType.NorthArrow:
						AddToObjectList(new NorthArrowElement((INorthArrowElement)be_el, this.Layout));
						break;
				}
			}
		}
		#endregion

		#region Initializers
		private void Initialize()
		{
			// The list is created fresh and then filled from the backend page's elements.
			_Elements = new Collection<LayoutElement>();
			this.InitObjectList();
		}

		private void InitListeners()
		{
			_InternalPage.RedrawNeeded += new RedrawNeededHandler(this.Handle_BackendPage_RedrawNeeded);
			_InternalPage.Changed += new ChangeEventHandler(this.Handle_BackendPage_Changed);
		}
		#endregion

		#region event handlers
		private void Handle_BackendPage_RedrawNeeded(RECTANGLE[] layoutClipBoxes)
		{
			// An empty clip list raises nothing; the layout-wide refresh is raised only when this
			// is the layout's first page.
			if (layoutClipBoxes.Length > 0)
			{
				this._Layout.Application.Raise_PageRefreshRequired(this, layoutClipBoxes);
				
				if( this._Layout.InternalLayout.GetFirstPage().Key == this._Key )
				{
					this._Layout.Application.Raise_LayoutRefreshRequired(this._Layout, layoutClipBoxes);
				}
			}
		}

		private void Handle_BackendPage_Changed(object sender, int changes, bool causedByYou, object[] data)
		{
			// changes is a flag set, so a content change and a section change in one notification
			// are both handled, and neither is handled unless the layout is locally open.
			PageChangeTypes pChanges = (PageChangeTypes)changes;

			if (((pChanges & PageChangeTypes.Content) != 0) && this._Layout.IsLocalOpen)
			{
				// The list is refreshed before the events are raised, so handlers see the updated
				// elements.
				this.RefreshObjectList();

				this._Layout.Application.Raise_PageContentChanged(this);
				if (this._Layout.InternalLayout.GetFirstPage().Key == this._Key)
					this._Layout.Project.Application.Raise_LayoutContentChanged(this._Layout);
			}

			if (((pChanges & PageChangeTypes.Section) != 0) && this._Layout.IsLocalOpen)
			{
				// Size events follow the same rule: the layout-wide one only from the layout's
				// first page.
				this._Layout.Application.OnPageSizeChanged(this._Layout, this);
				if (this._Layout.InternalLayout.GetFirstPage().Key == this._Key)
				{
					this._Layout.Application.OnLayoutSizeChanged(this._Layout);
				}
			}
		}

		#endregion

		#region private functions

		private void CheckPosition(RECTANGLE r, System.Drawing.Size s)
		{
			// Zero width or height is rejected, and so is any edge outside 0..Width or 0..Height;
			// edges on the section border are allowed.
			if (r.Left >= r.Right || r.Bottom >= r.Top)
			{
				throw new RegioApplicationException(ExceptionReason.InvalidLayoutObjectPosition);
			}

			if (r.Left < 0 || r.Right > s.Width || r.Bottom < 0 || r.Top > s.Height)
			{
				throw new RegioApplicationException(ExceptionReason.InvalidLayoutObjectPosition);
			}
		}

		private void CheckPosition(System.Drawing.Point[] points, System.Drawing.Size s)
		{
			// Each point is checked on its own against the section, borders included; points need
			// no particular order.
			for (int i = 0; i < points.Length; i++)
			{
				if (points[i].X < 0 || points[i].X > s.Width || points[i].Y < 0 || points[i].Y > s.Height)
				{
					throw new RegioApplicationException(ExceptionReason.InvalidLayoutObjectPosition);
				}
			}

		}


		#endregion
	}
}
