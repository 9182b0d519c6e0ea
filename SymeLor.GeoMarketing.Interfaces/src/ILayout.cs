using System;
using System.Collections.Generic;
using System.IO;

using SymeLor.GeoMarketing.Shared;
using System.Drawing;
using System.Runtime.InteropServices.ComTypes;
using System.Drawing.Imaging;

namespace SymeLor.GeoMarketing.Interfaces
{
	/// <summary>
	/// Represents a layout of cartographic elements. The ILayout provides control over drawing and manipulation of various elements often defined by geometric objects.
	/// </summary>    
	public interface ILayout : IProjectMember
	{
		#region Construction, Destruction, Basic Properties
		/// <summary>
		/// Temporary layouts are not meant to be kept.
		/// </summary>
		bool IsTemporary { get; }
		/// <summary>
		/// Template layouts are applied to other layouts through ApplyTemplate.
		/// </summary>
		bool IsTemplate { get; }
		/// <summary>
		/// Counts elements across the whole layout.
		/// </summary>
		int ElementCount { get; }
		#endregion

		/// <summary>
		/// An event which is fired whenever the layout (or one of its elements) is changed. Might be fired in batches.
		/// </summary>
		event ChangeEventHandler Changed;

		/// <summary>
		/// Clears dirty flag of layout. Layout author is responsible.
		/// </summary>
		void ResetDirty();

		#region Adding layout elements, Already existing ILayers
		/// <summary>
		/// The RECTANGLE-based Add methods are obsolete. Adding per page via sections is the path
		/// this interface offers.
		/// </summary>
		[Obsolete]
		IRectangleElement AddRectangle(RECTANGLE r);
		[Obsolete]
		IRectangleElement AddRoundedRectangle(RECTANGLE r, int roundRadius);
		[Obsolete]
		IEllipseElement AddEllipse(RECTANGLE r);
		[Obsolete]
		IMap AddMap(RECTANGLE r);
		[Obsolete]
		IMap AddMap(RECTANGLE r, ILayer[] layers);
		/// <summary>
		/// The points are client coordinates in pixels, not geo coordinates.
		/// </summary>
		[Obsolete]
		IPolygonElement AddPolygon(Point[] points); // Punkte in client coordinates (Pixels)
		/// <summary>
		/// The points are client coordinates in pixels.
		/// </summary>
		[Obsolete]
		IPolylineElement AddPolyline(Point[] points); // Punkte in client coordinates (Pixels)
		[Obsolete]
		ITextElement AddText(RECTANGLE r, string text, FontDescription font);
		[Obsolete]
		IImageElement AddImage(RECTANGLE r, byte[] imageData);
		[Obsolete]
		IImageElement AddImage(RECTANGLE r, string filename);
		/// <summary>
		/// The returned legend is bound to no map layer.
		/// </summary>
		IMapLegendElement AddUnboundLegend();
		/// <summary>
		/// The legend is bound to mapLayer and formatted with settings.
		/// </summary>
		IMapLegendElement AddLegend(IMapLayer mapLayer, LegendSettings settings);
		/// <summary>
		/// Obsolete like the other OLE overloads here.
		/// </summary>
		[Obsolete]
		IOleElement AddOleObject(Point center, IDataObject iDataObject);
		[Obsolete]
		IOleElement AddOleObject(RECTANGLE r, Shared.WinTypes.OLEUIINSERTOBJECT oleData, byte[] filenameBuffer, out bool activateImmediately);
		[Obsolete]
		IOleElement AddOleObject(RECTANGLE r, IEmbeddedResource resource, bool displayAsIcon);
		#endregion

		#region MapOnlyMode
		/// <summary>
		/// Toggles map only printing mode. Always use the MapOnlyRectangle property to resize or reposition this map if not in PrintSectionMaps mode!
		/// </summary>
		bool MapOnlyMode { get; set; }

		/// <summary>
		/// gets/sets the map that shall be printed when map only mode is on. This map is not contained in a section.
		/// </summary>
		IMap MapOnlyMap { get; set; }

		/// <summary>
		/// Gets or sets the extended map rectangle, dependent on the current <see cref="LayoutDrawMode"/>
		/// </summary>
		RECTANGLE ExtendedMapRectangle
		{
			get;
			set;
		}
		#endregion

		/// <summary>
		/// wendet ein Layouttemplate auf dieses Objekt an.
		/// </summary>
		/// <param name="template">das anzuwendende Template</param>
		void ApplyTemplate(ILayout template, bool applyTemplateFormats);

		/// <summary>
		/// Draws the layout onto a graphics context. Update/Create flags must be set externally.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="clipBoxes"></param>
		/// <param name="dc"></param>
		/// <param name="feedbackFrequency"></param>
		/// <param name="feedback"></param>
		/// <param name="workLayers"></param>
		/// <param name="drawAsVectors"></param>
		/// <param name="targetBitmap"></param>
		void Draw(Graphics g, RECTANGLE[] clipBoxes, LayoutDisplayContext dc,
			TimeSpan feedbackFrequency, DrawFeedbackDelegate feedback, 
			IMapLayer[] workLayers, bool drawAsVectors, Bitmap targetBitmap);

		/// <summary>
		/// Draw a layout to a specific page
		/// </summary>
		/// <param name="page"></param>
		/// <param name="g"></param>
		/// <param name="clipBoxes"></param>
		/// <param name="dc"></param>
		/// <param name="feedbackFrequency"></param>
		/// <param name="feedback"></param>
		/// <param name="workLayers"></param>
		/// <param name="drawAsVectors"></param>
		/// <param name="targetBitmap"></param>
		void Draw(IPage page, Graphics g, RECTANGLE[] clipBoxes, LayoutDisplayContext dc,
			TimeSpan feedbackFrequency, DrawFeedbackDelegate feedback,
			IMapLayer[] workLayers, bool drawAsVectors, Bitmap targetBitmap);

		/// <summary>
		/// Directly creates a printed PDF document instead of using a Graphics and screen DPI special settings. Only <see cref="LayoutDisplayContext.IsPrintMode"/> are allowed - otherwise false is returned.
		/// </summary>
		/// <param name="targetStream">stream dedicated for output: The output is surrounded by PDF stream begin and end markers, starting at 0 relative to the stream position.</param>
		/// <param name="mapDpi">the resolution to use for smaller objects (0 for use exactly the printer output). So the PDF generator takes the smallest map dot size of the whole layout, scales it by the map DPi and estimates the resulting DPI.</param>
		/// <returns></returns>
		bool CreatePdf(Stream targetStream, int mapDpi);

		/// <summary>
		/// switches a map from a primary map to another given map layer.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="targetBitmap"></param>
		/// <param name="ldc"></param>
		/// <param name="from"></param>
		/// <param name="to"></param>
		void Draw_SwitchMapLayer(IPage page, Bitmap targetBitmap,  LayoutDisplayContext ldc, IMapLayer from, IMapLayer to);

		/// <summary>
		/// switches a map from a primary map to another given map layer.
		/// </summary>
		/// <param name="targetBitmap"></param>
		/// <param name="ldc"></param>
		/// <param name="from"></param>
		/// <param name="to"></param>
		void Draw_SwitchMapLayer(Bitmap targetBitmap, LayoutDisplayContext ldc, IMapLayer from, IMapLayer to);

		/// <summary>
		/// updates all selections on all maps of this layout that were already
		/// drawn onto the given bitmap
		/// </summary>
		/// <param name="targetBitmap"></param>
		/// <param name="ldc"></param>
		/// <param name="workLayers"></param>
		void Draw_UpdateSelections(Bitmap targetBitmap, LayoutDisplayContext ldc, IMapLayer[] workLayers);

		/// <summary>
		/// updates all selections on all maps of this layout that were already
		/// drawn onto the given bitmap
		/// </summary>
		/// <param name="page"></param>
		/// <param name="targetBitmap"></param>
		/// <param name="ldc"></param>
		/// <param name="workLayers"></param>
		void Draw_UpdateSelections(IPage page, Bitmap targetBitmap, LayoutDisplayContext ldc, IMapLayer[] workLayers);

		/// <summary>
		/// Notifies about a Redo or Undo step becomeing available.
		/// </summary>
		event UndoEventHandler UndoStackChanged;

		/// <summary>
		/// Duplicates this layout on given project folder.
		/// </summary>
		/// <param name="targetFolder"></param>
		/// <param name="newName"></param>
		/// <returns></returns>
		ILayout DuplicateTo(IProjectFolder targetFolder, string newName);

		/// <summary>
		/// Duplicates this layout to the virtual project layout folder.
		/// </summary>
		/// <param name="newName"></param>
		/// <returns></returns>
		ILayout DuplicateToVirtualLayout(string newName);

		/// <summary>
		/// Exports the layout to a stream.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="asTemplate"></param>
		/// <param name="saveLayers"></param>
		/// <param name="logicalName"></param>
		void SaveToStream(Stream stream, bool asTemplate, bool saveLayers, string logicalName);

		/// <summary>
		/// Copies elements from the layout to a stream.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="elementKeys"></param>
		void SaveElementsToStream(Stream stream, int[] elementKeys);

		/// <summary>
		/// Inserts elements from a stream to a layout without saving them.
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		ILayoutElement[] InsertElementsFromStream(Stream stream);

		/// <summary>
		/// Inserts elements from a stream to a layout, optionally placing them in a new section.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="stream"></param>
		ILayoutElement[] InsertElementsFromStream(IPage page, Stream stream);

		/// <summary>
		/// Returns a metafile representing the given elements. Utility function to copy elements to the clipboard.
		/// </summary>
		/// <param name="elementKeys"></param>
		/// <param name="dpi"></param>
		/// <returns></returns>
		[Obsolete]
		Metafile DrawElementsToMetafile(int[] elementKeys, int dpi);

		/// <summary>
		/// Returns a bitmap representing the given elements. Utility function to copy a part of a layout to the clipboard for word. Size is computed that fits the region and fills
		/// the given pixel space. The layout always uses 96 DPI if not overridden by the dpi parameter, respecting rubber bounds.
		/// </summary>
		/// <param name="elementKeys">Element keys to draw on to output bitmap. Empty set or null for entire layout.</param>
		/// <param name="dpi">resolution of the output bitmap</param>
		/// <param name="maxEdgePixel">Maximum extension of the resulting bitmap</param>
		/// <returns></returns>
		[Obsolete]
		Bitmap DrawElementsToBitmap(int[] elementKeys, int dpi, int maxEdgePixel);

		/// <summary>
		/// Merges multiple <see cref="ILayoutElement"/>s of a layout. The effect is that copies the elements into a <see cref="IGroupElement"/> and delete the existing copies. The effect is that their extend is joint, the layout positions of similar elements is saved and the referenced map indices are stored.
		/// </summary>
		/// <param name="elements"></param>
		/// <returns></returns>
		[Obsolete]
		IGroupElement Group(ILayoutElement[] elements);

		/// <summary>
		/// Merges multiple elements on the given page into a group element.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="elements"></param>
		/// <returns></returns>
		IGroupElement Group(IPage page, ILayoutElement[] elements);

		/// <summary>
		/// Obsolete - use ExtendedMapRectangle instead.
		/// </summary>
		[Obsolete]
		Size Size { get; }

		/// <summary>
		/// Entry point for page-wise drawing with the Draw overloads that take an IPage.
		/// </summary>
		IPage GetFirstPage();

		/// <summary>
		/// Sections in layout order. Positions match GetSectionPosition.
		/// </summary>
		IList<ISection> GetSections();

		/// <summary>
		/// Equals the count returned by GetSections.
		/// </summary>
		int SectionCount
		{
			// Read-only. It changes through InsertSection and DeleteSection.
			get;
		}

		/// <summary>
		/// Inserts at index with the given page size and header and footer margins.
		/// </summary>
		ISection InsertSection(int index, Size size, int headerMargin, int footerMargin);

		/// <summary>
		/// Inserts a section that copies the settings of prototype.
		/// </summary>
		ISection InsertSection(int index, ISection prototype);

		/// <summary>
		/// The section must belong to this layout.
		/// </summary>
		void DeleteSection(ISection section);

		/// <summary>
		/// Returns the index as used by InsertSection and SetSectionPosition.
		/// </summary>
		int GetSectionPosition(ISection section);

		/// <summary>
		/// Moves the section to index.
		/// </summary>
		void SetSectionPosition(ISection section, int index);

		/// <summary>
		/// Merges the given sections into one.
		/// </summary>
		void Fusion(ISection[] sections);

		/// <summary>
		/// Returns the keys among elementKeys that are referenced from outside the given set.
		/// </summary>
		int[] GetExternalReferencingKeys(int[] elementKeys);

		/// <summary>
		/// Set when the zoom state has changed and a redraw is needed.
		/// </summary>
		bool ZoomDirty
		{
			// Read-only. ResetDirty is the reset this interface offers.
			get;
		}
	}
}
