/*
 * Declares the editing-session contract over a virtual layout, covering vertex selection, snap and
 * hit queries, vertex and object edits, splitting, merging, generalization, per-layer error
 * tracking and polygon clipping, along with the enum and structs used for selection modes and snap
 * results. Queries that start from a screen position take pixel points together with a
 * LayoutDisplayContext and a maximum pixel snap distance. Most edit methods take geo points
 * instead. IErrorTracker is reached through the session by layer and hands back its owning session
 * through Session.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces.Editor
{
	/// <summary>
	/// The session extends IDisposable, so whoever holds one is expected to dispose it when editing
	/// ends.
	/// </summary>
	public interface IEditorSession : IDisposable
	{
		ILayout VirtualLayout { get; }

		Point[] SelectedVertices { get; }
		void SelectVertices(Point[] vertices, ObjectAutoSelectionMode autoSelectionMode);
		void SelectVerticesByRectangle(RECTANGLE pixelRect, LayoutDisplayContext ldc, ObjectAutoSelectionMode autoSelectionMode);
		void UnselectVertex(Point vertex);
		void UnselectAllVertices();

		IMapLayer[] SnapLayers { get; }
		void AddSnapLayer(IMapLayer ml);
		void RemoveSnapLayer(IMapLayer ml);

		IMapLayer[] VertexDisplayLayers { get; }
		void SetVertexDisplay(IMapLayer ml, bool active);

		PairOf<int> GetObjectPartAt(Point pixelClickPosition, LayoutDisplayContext ldc, bool onlyVisibleObjects, bool onlySelectedObjects, int maxPixelSnapDistance);
		EditorCentroidDescription[] GetSelectedCentroids(Point pixelClickPosition, LayoutDisplayContext ldc, int maxPixelSnapDistance);
		/// <summary>
		/// The return type is nullable, so callers must handle the case where no snap point is
		/// returned.
		/// </summary>
		SnapPointDescription? GetNearestSnapPoint(Point pixelClickPosition, LayoutDisplayContext ldc, bool onlyOnWorkLayer, bool onlySelectedObjects, int maxPixelSnapDistance, bool preferSegmentEndpoints);
		PairOf<Point>? GetNearestWorkLayerEdge(Point pixelClickPosition, LayoutDisplayContext ldc, bool onlySelectedObjects, int maxPixelSnapDistance);
		/// <summary>
		/// Each SnapPathDescription pairs a computed point path and its length with the snap point
		/// the path ends at.
		/// </summary>
		SnapPathDescription[] GetSnappedPaths(Point geoStartPoint, Point pixelEndPosition, LayoutDisplayContext ldc, bool onlyOnWorkLayer, bool onlySelectedObjects, int maxPixelSnapDistance, bool preferSegmentEndpoints, string ignoreLayerKey, int ignoreObjectIndex);
		int[] GetContainingObjects(Point geoPoint, bool onlySelectedObjects);
		PairOf<int>[] GetUnselectedContainingObjectsAllLayers(Point geoPoint);
		Point[] GetNeighbors(Point geoPoint);

		void ShiftSelectedVertices(Vector pixelVector, LayoutDisplayContext ldc, List<Point[]> sections, int chosenSection);
		void ShiftSingleVertex(Point oldGeoPosition, Point newGeoPosition, bool onlyInSelectedObjects);
		void ReplaceSection(Point[] oldSection, Point[] newSection);
		void DeleteSelectedVertices();
		void DeleteSingleVertex(Point geoPosition, bool onlyInSelectedObjects);
		void InsertPoints(Point geoPrevPoint, Point geoNextPoint, Point[] insertedPoints, bool onlyInSelectedObjects);

		void DeletePartialObject(int objectIndex, int partIndex);
		int SeparatePartialObject(int objectIndex, int partIndex);
		int[] SeparatePartialObjects(int objectIndex);
		int MergeSelectedObjects(object[] tableValues);
		void MergeByValue(int mergeColumnIndex, int charactersToKeep, ImportAction[] mergeActions);

		bool CanSplitPolygonObject(int objectIndex, Point start, Point end);
		int[] SplitObject(int objectIndex, Point[] geoSplitLine);

		void Generalize(double maxError, double maxVertexDistance, string[] layerKeys);

		bool HasErrorTracker(ILayer layer);
		IErrorTracker GetErrorTracker(ILayer layer);
		void DestroyErrorTrackers();

		void SelectSnapVertices(Point[] vertices, string layerKey);
		Point[] GetSnapVertices();
	    void Clip(ILayer subjectLayer, int[] subjectKeys, ILayer clipLayer, int[] clipKeys, PolygonClipOperation clipOperation);
	}

	/// <summary>
	/// Errors can be read by enumeration or by index up to Count, and all three change events share
	/// the ErrorTrackerChangeDelegate signature.
	/// </summary>
	public interface IErrorTracker : IEnumerable<IEditorError>
	{
		void InitErrorList(bool onlySelectedObjects);

		IEditorSession Session { get; }
		ILayer TrackedLayer { get; }
		ILayer[] ReferenceLayers { get; set; }

		int Count { get; }
		IEditorError this[int index] { get; }
		event ErrorTrackerChangeDelegate Added;
		event ErrorTrackerChangeDelegate Removed;
		event ErrorTrackerChangeDelegate Changed;

		void CorrectAll();
		void FitInEnabledErrors();
	}

	/// <summary>
	/// DontChange is the first member, so an unassigned ObjectAutoSelectionMode value equals
	/// DontChange.
	/// </summary>
	public enum ObjectAutoSelectionMode
	{
		DontChange,
		AllIfNone,
		SelectAll
	}

	/// <summary>
	/// In a default instance Path is null and PathLength is zero, so a caller reading Path must
	/// check for null first.
	/// </summary>
	public struct SnapPathDescription
	{
		public SnapPointDescription EndPoint;
		public Point[] Path;
		public double PathLength;
	}

	/// <summary>
	/// Describes one snap hit in both geo and pixel coordinates, with a separate distance for each.
	/// In a default instance Layer is null and every index is zero.
	/// </summary>
	public struct SnapPointDescription
	{
		public ILayer Layer;
		public int ObjectIndex;
		public int PartIndex;
		public int PointIndex;
		public Point PointCoordinates;
		public Point PixelCoordinates;
		public double PixelDistance;
		public double GeoDistance;
		public bool IsSegmentEndpoint;
	}
}
