using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	/// <summary>
	/// The central representation of a geographical data view to be shown on the layout.
	/// Also takes care of user interactions like zooming and panning.
	/// </summary>
	public interface IMap: IFilledLayoutElement
	{
		/// <summary>
		/// The number of map layers in the flat list behind the obsolete indexer.
		/// </summary>
		int MapLayerCount { get; }

		/// <summary>
		/// Index is 0-based in Z-order, matching the positions used by AddLayer.
		/// </summary>
		[Obsolete( "Use IMapItemGroup.Items" )]
		IMapLayer this[ int index ] { get; }

		/// <summary>
		/// Add data from the given layer as a new layer on the map.
		/// </summary>
		/// <remarks>
		/// See Layout.AddLayer for function needed to use a layer from a background project.
		/// </remarks>
		/// <param name="position">The 0-based position where to add. Use -1 or the layer count to insert at the top.</param>
		/// <param name="layer">The layer to add data from.</param>
		/// <returns>The added map layer.</returns>
		[Obsolete( "Use IMapLayerGroup.AddLayer()" )]
		IMapLayer AddLayer( int position, ILayer layer );

		/// <summary>
		/// Lets the map choose the Z-order position for the new layer instead of taking an index.
		/// </summary>
		IMapLayer InsertLayerAtOptimalPosition( ILayer layer );
		IMapMixin InsertMixinAtOptimalPosition( string key );
		/// <summary>
		/// With suppressFitIn true, the map keeps its current scale and center after adding the
		/// mixin.
		/// </summary>
		IMapMixin InsertMixinAtOptimalPosition( string key, bool suppressFitIn );

		/// <summary>
		/// Delete the map layer with the given index.
		/// </summary>
		[Obsolete( "Use IMapItem.Remove()" )]
		void RemoveLayer( int index );

		/// <summary>
		/// Set a new position (Z-order) for the map layer with the specified index.
		/// </summary>
		[Obsolete( "Use IMapItem.MoveTo()" )]
		void SetLayerPosition( int position, int newPosition );

		/// <summary>
		/// The current projection for display.
		/// </summary>
		IProjection Projection { get; set; }

		/// <summary>
		/// The projection the map would pick for its content; used when AutoAdjustProjection is
		/// true.
		/// </summary>
		IProjection OptimalProjection { get; }
		bool AutoAdjustProjection { get; set; }

		/// <summary>
		/// The point (in geo units) to be shown in the center of the map.
		/// </summary>
		Point CentralPoint { get; set; }

		/// <summary>
		/// The scale factor to be applied to the basic scaling (so that the map fits into its bounding rectangle unscaled) as a percentage.<para/>
		/// Will be changed by zooming operations affecting the zoom factor.
		/// </summary>
		float Scale { get; set; }

		/// <summary>
		/// Similar to Scale, but in relation to the raster background of maps.
		/// </summary>
		float ZoomFactor { get; set; }

		/// <summary>
		/// The rotation angle
		/// </summary>
		float RotationAngle { get; set; }

		/// <summary>
		/// The tilt angle
		/// </summary>
		float TiltAngle { get; set; }

		/// <summary>
		/// The tilt axis angle
		/// </summary>
		float TiltAxisAngle { get; set; }

		/// <summary>
		/// If there still is a raster background, make it larger by the specified factor.<para/>
		/// The representation of the map data will be unchanged.<para/>
		/// To stay within the original rectangle the background will be clipped.
		/// </summary>
		float BackgroundScaleFactor { get; set; }

		/// <summary>
		/// Change scale and center point so that all objects given by layer index and object keys are shown within the map bounding rectangle.
		/// </summary>
		void FitIn( int[] mapItemKeys );

		/// <summary>
		/// Change scale and center point so that all objects given by layer and object keys are shown within the map bounding rectangle.
		/// </summary>
		void FitInByKey( IMapLayer layer, int[] keyList );

		/// <summary>
		/// keyList is parallel to layers: keyList[i] holds the object keys for layers[i].
		/// </summary>
		[Obsolete( "Use the IMapLayer instances" )]
		void FitInByKey( IMapLayer[] layers, int[][] keyList );

		[Obsolete( "Use the IMapLayer instances" )]
		void FitInByKey( ILayer layer, int[] keyList );

		/// <summary>
		/// Change scale and center point so that all objects belonging to the selection are shown within the map bounding rectangle.
		/// </summary>
		void FitInSelected( IMapLayer layer );

		/// <summary>
		/// Returns the scale that would fit the given objects and passes the matching center in
		/// centralPoint without changing the map.
		/// </summary>
		[Obsolete( "Do not use, this is of little use" )]
		float GetScaleByKey( IMapLayer layer, int[] keyList, out Point centralPoint );

		/// <summary>
		/// Adjust scale and center point so that all layers are shown within the map bounding rectangle.
		/// </summary>
		void FitInAll();

		/// <summary>
		/// The current transformation object.
		/// </summary>
		Transformation Transformation { get; }

		/// <summary>
		/// Zoom to show a part of the map within a given layout rectangle.
		/// </summary>
		void SetZoomRectangle( RECTANGLE layoutRect );

		/// <summary>
		/// Shift zoom rectangle by moving it.
		/// </summary>
		void ShiftZoomRectangle( Vector v );

		/// <summary>
		/// Double the current zoom factor and center the zoomed part around zoomCenter.
		/// </summary>
		void ZoomIn( Point zoomCenter );

		/// <summary>
		/// Double the current zoom factor and center the zoomed part around the center of the current zoom rectangle.
		/// </summary>
		void ZoomIn();

		/// <summary>
		/// Halve the current zoom factor and center the zoomed part around zoomCenter.
		/// </summary>
		void ZoomOut( Point zoomCenter );

		/// <summary>
		/// Halve the current zoom factor and center the zoomed part around the center of the current zoom rectangle.
		/// </summary>
		void ZoomOut();

		/// <summary>
		/// Restore the zoom in effect before the previous zoom command.
		/// </summary>
		void PopZoomStack();

		/// <summary>
		/// [Undocumented internal function for MapEditor]
		/// </summary>
		void RedrawFromEditor( BoundingBox box );

		/// <summary>
		/// Project the given geo coordinates from into layout space using the current transformation.
		/// </summary>
		/// <param name="coordValid">tells whether an error occured in transforming the point</param>
		Point GeoToLayout( Point geoPoint, out bool coordValid );

		/// <summary>
		/// Project the given geo coordinates from into layout space using the current transformation.
		/// </summary>
		Point[] GeoToLayout( Point[] geoPoints );

		/// <summary>
		/// Project the given geo BoundingBox from into layout space using the current transformation.
		/// </summary>
		RECTANGLE GeoToLayout( BoundingBox box );

		/// <summary>
		/// Project the given layout coordinates from into geo space using the current transformation.
		/// </summary>
		/// <param name="coordValid">tells whether an error occured in transforming the point</param>
		Point LayoutToGeo( Point layoutPoint, out bool coordValid );

		/// <summary>
		/// Project the given layout coordinates from into geo space using the current transformation.
		/// </summary>
		Point[] LayoutToGeo( Point[] layoutPoints );

		/// <summary>
		/// Transform the given distances (in geo space) to layout space using the current scale and unit settings of the transformation.
		/// </summary>
		double GeoToLayout( double geoUnits );

		/// <summary>
		/// Transform the given distances (in layout space) to geo space using the current scale and unit settings of the transformation.
		/// </summary>
		double LayoutToGeo( double layoutUnits );

		/// <summary>
		/// <para>The map layers on the map.</para>
		/// <para>Attention: The returned instance provides only the base functionlity of an IList:<br/>
		/// To add or remove map layers, use the corresponding functions directly at the IMap instance.</para> 
		/// </summary>
		IList MapLayers { get; }

		/// <summary>
		/// The map layer user interactions act on; WorkLayerIndex is its index form.
		/// </summary>
		IMapLayer WorkLayer { get; set; }

		[Obsolete( "Set WorkLayer instead" )]
		int WorkLayerIndex { get; set; }

		/// <summary>
		/// The list of defined bookmarks.<para/> 
		/// Bookmarks are a feature for quick switching between different zoom levels and settings overview by the user.<para/>
		/// Attention: The returned instance provides only the base functionlity of an IList:<br/>
		/// To add or remove map bookmarks, use the corresponding functions directly at the IMap instance.
		/// </summary>
		IList Bookmarks { get; }

		/// <summary>
		/// Save the current zoom parameters as a named bookmark.
		/// </summary>
		void AddBookmark( string name, Point centralPoint, float scale );

		/// <summary>
		/// Save the current zoom parameters as a named bookmark.
		/// </summary>
		void AddBookmark( string name );

		/// <summary>
		/// Remove the specified bookmark.
		/// </summary>
		void RemoveBookmark( int index );

		/// <summary>
		/// Make the specified bookmark the current view.
		/// </summary>
		void RestoreBookmark( int index );

		/// <summary>
		/// Deprecated: Use the IMapItemGroup interface!
		/// </summary>
		[Obsolete( "Use IMapItemGroup.CreateGroup()" )]
		IMapLayerGroup CreateGroup( string name, int startIndex, int layerCount );

		/// <summary>
		/// Deprecated: Use the IMapItemGroup interface!
		/// </summary>
		[Obsolete( "Use IMapItemGroup.CreateGroup()" )]
		IMapLayerGroup CreateGroup( int key, string name, int startIndex, int layerCount );

		/// <summary>
		/// Groups the existing map items with the given keys under a new named group.
		/// </summary>
		IMapItemGroup CreateGroup( string name, int[] mapItemKeys );

		/// <summary>
		/// Deprecated: Use the IMapItemGroup interface!
		/// </summary>
		[Obsolete( "IMapLayerGroup is obsolete; use IMapItemGroup instead" )]
		IList LayerGroups { get; }

		/// <summary>
		/// testLayer holds one flag per map layer index and limits which layers are tested.
		/// </summary>
		int[] GetObjectKeysAt( Point pixelPoint, LayoutDisplayContext ldc, bool testInvisibleObjects, bool[] testLayer );

		/// <summary>
		/// Calculate a list of all objects in the given layout rectangle on this map
		/// and add them to the current selection.
		/// </summary>
		int[][] GetObjectKeysInsideRectangle( RECTANGLE pixelRect, LayoutDisplayContext ldc, bool testInvisibleObjects, bool[] testLayer );
		
		/// <summary>
		/// Add all objects in the given layout ellipse to the current selection.
		/// </summary>
		int[][] GetObjectKeysInsideEllipse( RECTANGLE pixelEllipseBounds, LayoutDisplayContext ldc, bool testInvisibleObjects, bool[] testLayer );

		/// <summary>
		/// Add all objects in the given layout polygon to the current selection.
		/// </summary>
		int[][] GetObjectKeysInsidePolygon( Point[] pixelPolygon, LayoutDisplayContext ldc, bool testInvisibleObjects, bool[] testLayer );

		/// <summary>
		/// Result is indexed first by map layer, then by match; the radius is in kilometres around
		/// a point in geo units.
		/// </summary>
		int[][] GetObjectKeysInRadius( Point geoPoint, float radiusInKm, bool testInvisibleObjects, bool[] testLayer );

		/// <summary>
		/// upper parameter array index: layer index
		/// lower parameter array index: match index
		/// </summary>
		int[][] GetObjectKeysInObject( ILayer matchLayer, int matchObjectKey, bool testInvisibleObjects, bool[] testLayer );

		/// <summary>
		/// upper parameter array index: layer index
		/// lower parameter array index: match index
		/// </summary>
		int[][] GetObjectKeysInBuffer( ILayer matchLayer, int[] matchObjectKeys, float radiusInKm, bool testInvisibleObjects, bool[] testLayer );

		/// <summary>
		/// upper parameter array index: layer index
		/// lower parameter array index: match index
		/// </summary>
		int[][] GetObjectKeysInDriveDistance( IRoutingIndex[] routingIndices, Point centralPoint, float kmDistance, IsochronDirection direction, bool testInvisibleObjects, bool[] testLayer );

		/// <summary>
		/// upper parameter array index: layer index
		/// lower parameter array index: match index
		/// </summary>
		int[][] GetObjectKeysInDriveTime( IRoutingIndex[] routingIndices, Point centralPoint, float minutes, SpeedProfile speedProfile, IsochronDirection direction, bool testInvisibleObjects, bool[] testLayer );

		/// <summary>
		/// Return the maximum possible extent of the project of the map in Layout
		/// units at the current zoom level.
		/// </summary>
		RectF GetMaxMapExtent();

		/// <summary>
		/// Draws only the outlines of the map in three flat colors: one for the background, one for
		/// areas and one for lines and points.
		/// </summary>
		void DrawSilhouette( LayoutDisplayContext ldc,
												Graphics g,
												RECTANGLE clipBox,
												Color background,
												Color areas,
												Color linesPoints
												);

		/// <summary>
		/// Grid Parameters
		/// </summary>
		MapGridDescription Grid { get; set; }

		/// <summary>
		/// True as long as the map sees the need for calculating new backgrounds.<para/>
		/// Set to false always as soon as any change has been acknowledged.<para/>
		/// Also true if background drawing is suppressed.<para/>
		/// Used while drawing the map in background.
		/// </summary>
		bool NeedsCompleteRedraw { get; }

		/// <summary>
		/// Adjust positions of the labels. If hard parameters are used, set the values to the labels,
		/// otherwise the new values are calculated automatically. 
		/// </summary>
		/// <param name="changedMapLayers">MapLayers to be arranged (if null: all)</param>
		/// <param name="allowEnable">If true, new labels are shown if they fit unobstructedly.</param>
		/// <param name="allowShift">If true, shown labels are moved into a nicer position if possible.</param>
		/// <param name="allowDisable">If true, labels are hidden that cannot be displayed unobstructedly.</param>
		/// <param name="includeObjects">if false: do not ever change visibility of objects, just sort labels and perhaps move objects</param>
		/// <param name="hardSettings">if true: do not recalculate anything, just set the given arguments to the labels (needs exactly one map layer to be given)</param>
		void ArrangeLabels(int[] changedMapLayers,
											bool allowEnable,
											bool allowShift,
											bool allowDisable,
											bool includeObjects,
											bool hardSettings);

		/// <summary>
		/// captions are expected parallel to mapLayerKeys, one caption per map layer.
		/// </summary>
		IMapLegendElement CreateIndividualLegend( int columnCount, int[] mapLayerKeys, string[] captions, FontDescription itemFont, string legendTitle, FontDescription titleFont, string legendSubtitle, FontDescription subtitleFont );

		/// <summary>
		/// Occurs before the map is changed, but only if one or more map layers are to be added or removed.
		/// </summary>
		event BeforeAndAfterFiringHandler MapLayersFiring;

		/// <summary>
		/// The ref arguments carry the last match so repeated calls continue the search after it.
		/// </summary>
		string FindInBackgroundProject( string value, FindFlags findType, ref string lastMatchLayer, ref int lastMatchIndex, ref int lastMatchColumn );

		IMapItemGroup RootGroup { get; }

		GoToResult[] GoToSearch( string query );

		/// <summary>
		/// Converts a geo bounding box into the central point and scale the map would need to show
		/// it, without applying them.
		/// </summary>
		void ConvertToMapSettings( BoundingBox bbox, out Point centralPoint, out float scale );

		/// <summary>
		/// The returned dictionary maps each source item to its copy on targetMap.
		/// </summary>
		Dictionary<IMapItem, IMapItem> CopyContentsTo( IMap targetMap );
		
		IMapSelectionPane CreateMapSelectionPane();
		IMapLegendElement CreateLegend(RECTANGLE rect, IPage page);
		/// <summary>
		/// Attaches an existing legend to this map; GetLegends then returns it.
		/// </summary>
		void Connect(IMapLegendElement legend);

		IMapLegendElement[] GetLegends();
		IMapScaleElement[] GetMapScales();
		INorthArrowElement[] GetNorthArrows();

		/// <summary>
		/// True while the map is drawing in the background; pairs with NeedsCompleteRedraw.
		/// </summary>
		bool DrawingInBackground { get; }

		/// <summary>
		/// Keys of items referencing the given map layers from outside the map.
		/// </summary>
		int[] GetExternalReferencingKeys( int[] mapLayerKeys );
		IMapScaleElement GetFirstMapScale();
		INorthArrowElement GetFirstNorthArrow();
		/// <summary>
		/// Returns the paths of the SVG files written to targetDirectory.
		/// </summary>
		string[] CreateSVG(SVGLayerDescription[] clickableLayerConfig, float dpi, int additionalZoomLevels, bool inlineImages, string templateDirectory, string targetDirectory, SvgDynamicMode dynamicMode );
	}
}
