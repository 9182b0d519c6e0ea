/*
 * Declares a layout page that belongs to a section, holds layout elements and creates new elements
 * of many kinds from a rectangle, a point list or data. Elements are added through the Add
 * methods, reordered with SetElementZPosition and grouped with Group. The page itself can be moved
 * to another section or duplicated into one. Output goes through Draw, the metafile and bitmap
 * exporters and GetPreview, while the Changed and RedrawNeeded events notify listeners.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Shared.WinTypes;

namespace SymeLor.GeoMarketing.Interfaces
{
	public interface IPage
	{
		Metafile DrawElementsToMetafile(int[] elementKeys, int dpi);
		Bitmap DrawElementsToBitmap(int[] elementKeys, int dpi, int maxEdgePixel);

		event RedrawNeededHandler RedrawNeeded;

		ISection Section { get; }

		IGroupElement Group(ILayoutElement[] elements);
		int Key { get; }
		/// <summary>
		/// Draw takes several clip boxes, a feedback delegate with a TimeSpan frequency for it, the
		/// work layers, and a choice between vector drawing and a target bitmap.
		/// </summary>
		void Draw(Graphics g, RECTANGLE[] clipBoxes, LayoutDisplayContext dc, TimeSpan feedbackFrequency, DrawFeedbackDelegate feedback, IMapLayer[] workLayers, bool drawAsVectors, Bitmap targetBitmap, bool directDraw);

		event ChangeEventHandler Changed;

		IChartElement AddChart(RECTANGLE r, ChartDescription[] partialCharts, ChartDataSourceMode[] dataSourceMode, int[][] objectKeys, string[] formula, IMapLayer mapLayer, ILayer layer);
		IEllipseElement AddEllipse(RECTANGLE r);
		IImageElement AddImage(RECTANGLE r, byte[] imageData);
		IImageElement AddImage(RECTANGLE r, string filename);
		IMapLegendElement AddLegend(RECTANGLE r, IMap map);
		IMap AddMap(RECTANGLE r);
		IMap AddMap(RECTANGLE r, ILayer[] layers);
		IMapScaleElement AddMapScale(RECTANGLE r, IMap map, MapScaleDescription description);
		INorthArrowElement AddNorthArrow(RECTANGLE r, IMap map, NorthArrowDescription description);
		/// <summary>
		/// The four overloads build an OLE element from insert-dialog data, from a data object
		/// placed at a center point, from an embedded resource, or from a file that may be linked;
		/// only the first reports through an out flag whether to activate it at once.
		/// </summary>
		IOleElement AddOleObject(RECTANGLE r, OLEUIINSERTOBJECT oleData, byte[] filenameBuffer, out bool activateImmediately);
		IOleElement AddOleObject(Point center, IDataObject iDataObject);
		IOleElement AddOleObject(RECTANGLE r, IEmbeddedResource resource, bool displayAsIcon);
		IOleElement AddOleObject(RECTANGLE r, string filename, bool asLink);
		IPolygonElement AddPolygon(Point[] points);
		IPolylineElement AddPolyline(Point[] points);
		IRectangleElement AddRectangle(RECTANGLE r);
		IRectangleElement AddRoundedRectangle(RECTANGLE r, int roundRadius);
		
		[Obsolete]
		ITextElement AddText(RECTANGLE r, string text, FontDescription font);
		ITextElement AddText(RECTANGLE r, string text, FontDescription font, int headingLevel);
		
		ITableElement AddTable(string[][] content, RECTANGLE r, float[] widths, string[] statisticStrings, bool repeatTitle, bool supportMultiLineText);
		ITOCElement AddTOC(RECTANGLE r, bool supportMultiLineText, TOCFormat tocFormat);

		/// <summary>
		/// These overloads bind a table to selected columns of a layer's objects by key, of a map
		/// layer, or of a layer with a formula string.
		/// </summary>
		ITableElement AddTable(ILayer layer, int[] columnIDs, int[] objectKeys, RECTANGLE r, float[] widths, int[] statisticKeys, string[] statisticStrings, bool showColumnTitles, bool repeatTitle, bool supportMultiLineText);
		ITableElement AddTable(IMapLayer mapLayer, int[] columnIDs, RECTANGLE r, float[] widths, int[] statisticKeys, string[] statisticStrings, bool showColumnTitles, bool repeatTitle, bool supportMultiLineText);
		ITableElement AddTable(ILayer layer, int[] columnIDs, string formula, RECTANGLE r, float[] widths, int[] statisticKeys, string[] statisticStrings, bool showColumnTitles, bool repeatTitle, bool supportMultiLineText);

		ILayoutElement[] Elements { get; }
		int ElementCount { get; }

		void MoveTo(ISection section, int index);
		/// <summary>
		/// CanDuplicateTo tests a target section and index before DuplicateTo, which returns the
		/// new page.
		/// </summary>
		bool CanDuplicateTo(ISection isection, int index);
		IPage DuplicateTo(ISection section, int index);
		void SetElementZPosition(int position, int newPosition);

		Bitmap GetPreview(int pixelSize);

		void SaveElementsToStream(Stream ms, int[] objectKeys);
		void InvalidateDrawCache();

		int[] GetExternalReferencingKeys();

		Size GetLayoutTextSize( string text, FontDescription font, int availableWidth, IPage activePage );
	}
}
