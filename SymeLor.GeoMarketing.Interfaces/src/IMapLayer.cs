using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	/// <summary>
	/// A layer of data on a map. Also known as map theme.
	/// </summary>
	public interface IMapLayer : IMapItem
	{
		/// <summary>
		/// The data layer whose objects this map layer shows.
		/// </summary>
		ILayer Layer { get; }

		bool Disposed { get; }

		/// <summary>
		/// The renderer in use; selected from Renderers by ActivateRenderer.
		/// </summary>
		ILayerRenderer ActiveRenderer { get; }
		ILayerRenderer LabelRenderer { get; set; }
		/// <summary>
		/// type must be a valid renderer type, as for AddRenderer.
		/// </summary>
		ILayerRenderer CreateLabelRenderer(ushort type);

		/// <summary>
		/// The number of renderers that have been added to this map layer.
		/// </summary>
		int RendererCount { get; }

		/// <summary>
		/// The renderers of the map layer.<para/>
		/// Attention: Never modify this array. To add or remove renderers, call the corresponding functions.
		/// </summary>
		ILayerRenderer[] Renderers { get; }

		/// <summary>
		/// Adds a new renderer to the renderer list.
		/// </summary>
		/// <param name="type">A valid renderer type.</param>
		int AddRenderer(ushort type);

		/// <summary>
		/// Adds a new renderer by copying the settings from another renderer instance.
		/// </summary>
		/// <param name="renderer">The renderer to copy the settings from.</param>
		/// <returns>The index of the newly added renderer.</returns>
		int AddRenderer(ILayerRenderer renderer);

		/// <summary>
		/// index refers to the Renderers array, which shifts after a removal.
		/// </summary>
		void RemoveRenderer(int index);
		void ActivateRenderer(int index);

		/// <summary>
		/// Visibility is kept per object and is separate from the map layer's Visible flag.
		/// </summary>
		bool IsObjectVisible(int objectKey);

		bool IsAnyObjectVisible();

		void SetObjectVisible(int objectKey, bool visible);

		/// <summary>
		/// Return the key of a project object at a given position on the parent map, or -1, if no object is at the given point (in pixels).<para/>
		/// Returns objects shown within labels or buffers only if the renderer currently in use supports it, so make sure to use consistent ldc.<para/>
		/// Make sure that the map layer shows some contents or the returned object key might be irrelevant.
		/// </summary>
		int GetObjectKeyAt( Point pixelPoint, LayoutDisplayContext ldc, bool testInvisibleObjects, IMapItem skinItem );

		/// <summary>
		/// Like GetObjectKeyAt, but finds a label; skinItem selects the appearance used for the hit
		/// test.
		/// </summary>
		int GetLabelKeyAt( Point pixelPoint, LayoutDisplayContext ldc, IMapItem skinItem );

		/// <summary>
		/// With toggle true, objects already selected are unselected instead of added.
		/// </summary>
		void SelectWithRectangle( RECTANGLE pixelRect, LayoutDisplayContext ldc, bool toggle, IMapItem skinItem );
		int[] GetObjectKeysInsideRectangle( RECTANGLE pixelRect, LayoutDisplayContext ldc, bool testInvisibleObjects, IMapItem skinItem );
		void SelectWithEllipse( RECTANGLE pixelEllipseBounds, LayoutDisplayContext ldc, bool toggle, IMapItem skinItem );
		int[] GetObjectKeysInsideEllipse( RECTANGLE pixelEllipseBounds, LayoutDisplayContext ldc, bool testInvisibleObjects, IMapItem skinItem );
		void SelectWithPolygon( Point[] pixelPolygon, LayoutDisplayContext ldc, bool toggle, IMapItem skinItem );
		int[] GetObjectKeysInsidePolygon( Point[] pixelPolygon, LayoutDisplayContext ldc, bool testInvisibleObjects, IMapItem skinItem );

		/// <summary>
		/// Returns the keys of this layer's objects that lie inside one object of the other layer.
		/// </summary>
		int[] GetObjectKeysInObject( ILayer layer, int objectKey, bool testInvisibleObjects, IMapItem skinItem );
		int[] GetObjectKeysInRadius( Point geoPoint, float radiusInKm, bool testInvisibleObjects, IMapItem skinItem );
		int[] GetObjectKeysInBuffer( ILayer layer, int[] objectKeys, float radiusInKm, bool testInvisibleObjects, IMapItem skinItem );

		/// <summary>
		/// Selects the objects that are on your drive distance using the specified kilometer distance. 
		/// </summary>
		void SelectObjectsInDriveDistance( IRoutingIndex[] routingIndices, Point centralPoint, float kmDistance, IsochronDirection direction, bool toggle, bool testInvisibleObjects );
		/// <summary>
		/// Returns the same objects as SelectObjectsInDriveDistance without changing the selection.
		/// </summary>
		int[] GetObjectKeysInDriveDistance( IRoutingIndex[] routingIndices, Point centralPoint, float kmDistance, IsochronDirection direction, bool testInvisibleObjects );

		/// <summary>
		/// Selects the objects that are on your drive distance using the specified time distance. This considers the specified speed profile.</summary>
		void SelectObjectsInDriveTime( IRoutingIndex[] routingIndices, Point centralPoint, float minutes, SpeedProfile speedProfile, IsochronDirection direction, bool toggle, bool testInvisibleObjects );
		/// <summary>
		/// Returns the same objects as SelectObjectsInDriveTime without changing the selection.
		/// </summary>
		int[] GetObjectKeysInDriveTime( IRoutingIndex[] routingIndices, Point centralPoint, float minutes, SpeedProfile speedProfile, IsochronDirection direction, bool testInvisibleObjects );

		/// <summary>
		/// Returns the rectangle the buffer was drawn in.
		/// </summary>
		RECTANGLE DrawBuffer( IMapItem skinItem );

		event ChangeEventHandler Changed;

		/// <summary>
		/// Visibility in MapLayer now also works on the object level, so we need
		/// - an individual visibility space, so that objects may be made visible and invisible by data
		/// - a set of methods to define and query a range where a MapLayer is to be drawn
		/// </summary>
		VisibilityScaleBounds VisibilityScaleBounds {get; set;}

		/// <summary>
		///  Return true if the MapLayer is currently displayable, ie. the given scale value lies within
		///  VisibilityScaleBounds
		/// </summary>
		bool CurrentlyVisible( float scale );

		/// <summary>
		/// True means pen widths stay fixed in layout units and do not scale with zoom.
		/// </summary>
		bool PensAreLayoutFixed { get; }
		bool SymbolsAreLayoutFixed { get; }
		bool FontsAreLayoutFixed { get; }

		///<summary>If the value changes for a group where all items are mixins (i.e. the group contains no layers), nothing will happen.</summary>
		void AdjustFixation( bool pensAreLayoutFixed, bool symbolsAreLayoutFixed, bool fontsAreLayoutFixed );

		// if true: display labels over the 2D pixel version of the map, not in the 3D glob
		bool LabelsOnTop { get; set; }

		/// <summary>
		/// Links a legend to this map layer.
		/// </summary>
		void Connect(IMapLegendElement legend);
		/// <summary>
		/// The geo anchor point of the object's label or symbol.
		/// </summary>
		Point GetGeoAnchorPoint(int objectKey);
		void SetGeoAnchorPoint(int objectKey, Point anchor);
		string FindValue(string value, int[] columnIDs, FindFlags findType, ref int lastMatchIndex, ref int lastMatchColumn, IMap activeMap);
		/// <summary>
		/// Creates one layout per object from the template, named from layoutNameColumnID and
		/// filled from sourceColumnIDs.
		/// </summary>
		ILayout[] CookieCut(int layoutNameColumnID, ILayout layoutTemplate, int targetMapKey, int[] targetTextBoxes, int[] sourceColumnIDs, bool onlySelected);
		ILayout CookieCut(int objectIndex, string layoutName, ILayout layoutTemplate, int targetMapKey, int[] targetTextBoxes, int[] sourceColumnIDs, Progress outerProgress);
		/// <summary>
		/// Maps source object keys to the keys of their copies on targetMap.
		/// </summary>
		System.Collections.Generic.Dictionary<int,int> CopyRegions( int objectKey, IMap targetMap );
		void SaveDefaultSettings( DefaultSaveLoadFlags what );
		void LoadDefaultSettings( DefaultSaveLoadFlags what );
		QuickinfoLine[] Quickinfo { get; set; }
		/// <summary>
		/// Returns the object keys written into the image map.
		/// </summary>
		int[] CreateHTMLImageMap(TextWriter writer, string imgMapName, LayoutDisplayContext ldc, QuickinfoLine[] tooltip, bool createLinks, int linkColumnID, string autoLinkPattern, bool xhtml, string linkTarget, Progress outerProgress);
		void SaveObjectsToStream(Stream stream, int[] objectKeys);
		Metafile DrawObjectsToMetafile(int[] objectKeys, int dpi);
		/// <summary>
		/// maxEdgePixel limits the longest side of the bitmap.
		/// </summary>
		Bitmap DrawObjectsToBitmap(int[] objectKeys, int dpi, int maxEdgePixel);
		IMapLayer CloneTo(IMapItemGroup group);
		void DrawLegend(Graphics g, LayoutDisplayContext dc, RECTANGLE targetRectangle);
	}
}
