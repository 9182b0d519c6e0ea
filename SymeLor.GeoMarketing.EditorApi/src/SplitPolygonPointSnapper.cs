using System.Drawing;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.Editor;

namespace SymeLor.GeoMarketing.EditorApi
{
	/// <summary>
	/// The point snapper for the split polygon mode.
	/// </summary>
	internal class SplitPolygonPointSnapper: IPointSnapper
	{
		/// <summary>
		/// Used only to convert geo path points to layout coordinates before they go to pixels.
		/// </summary>
		private Map                   _Map;                   // GeoMarketing Map object
		private LayoutDisplayContext  _DisplayContext;        // Display Context object
		private string                _layerKey = "";         // The layer key to snap on, "" = none
		private int                   _objectIndex = -1;      // The object index to snap on, -1 = none

		/// <summary>
		/// Starts a new instance of SplitPolygonPointSnapper.
		/// </summary>
		/// <param name="map">GeoMarketing.Map object.</param>
		/// <param name="ldc">LayoutDisplayContext object.</param>
		public SplitPolygonPointSnapper( Map map, LayoutDisplayContext ldc )
		{
			_Map            = map;
			_DisplayContext = ldc;
		}

		/// <summary>
		/// Records the object the first split point snapped to, so that later path snapping follows
		/// that object until Reset clears it.
		/// </summary>
		public void SnapFirstPoint( string layerKey, int objectIndex )
		{
			_layerKey     = layerKey;
			_objectIndex  = objectIndex;
		}

		public void Reset(	)
		{
			// Empty key and -1 index mean no object is fixed for path snapping.
			_layerKey     = "";
			_objectIndex  = -1;
		}

		#region IPointSnapper interface class
		/// <summary>
		/// Returns the snap point.
		/// </summary>
		/// <param name="mousePosition">The mouse position.</param>
		/// <returns>The snap point description.</returns>
		SnapPointDescription? IPointSnapper.GetSnapPoint( Point mousePosition )
		{
			SnapPointDescription? snapPoint;

			// Snap only to snap layers first and then to all active layers
			snapPoint = EditorManager.Instance.EditorSession.GetNearestSnapPoint( mousePosition, _DisplayContext.InternalDisplayContext, true, true, Settings.SnapDistance, true );
			// A hit on the first pass wins; the second, wider pass runs only when snap layers
			// exist.
			if ( snapPoint.HasValue )
				return snapPoint;
			// With no snap layers the first pass already covered everything, so a repeat search
			// could not find more.
			if ( EditorManager.Instance.EditorSession.SnapLayers.Length == 0 )
				return null;
			return EditorManager.Instance.EditorSession.GetNearestSnapPoint( mousePosition, _DisplayContext.InternalDisplayContext, false, false, Settings.SnapDistance, true );
		}

		int IPointSnapper.SnapDistance
		{
			get
			{
				return Settings.SnapDistance;
			}

			set
			{
				Settings.SnapDistance = value;
			}
		}

		/// <summary>
		/// Never returns null; when the session gives no paths the result is an empty array.
		/// </summary>
		SnapPath[] IPointSnapper.GetSnapPaths( Point geoStartPoint, Point pixelEndPoint )
		{
			SnapPath[] descrv = null;
			SnapPathDescription[] pdrv = EditorManager.Instance.EditorSession.GetSnappedPaths( geoStartPoint, pixelEndPoint, _DisplayContext.InternalDisplayContext, false, false, Settings.SnapDistance, true, _layerKey, _objectIndex );
			if ( pdrv != null )
			{
				descrv = new SnapPath[pdrv.Length];
				for ( int i = 0; i < pdrv.Length; i++ )
				{
					// SnapPath is indexed in place, so each element's arrays must be allocated
					// before the points are filled.
					descrv[i].PixelPath   = new Point[pdrv[i].Path.Length];
					descrv[i].GeoPath     = new Point[pdrv[i].Path.Length];
					for ( int j = 0; j < pdrv[i].Path.Length; j++ )
					{
						// Geo points pass through layout space to reach pixels; the geo copy is
						// kept alongside so both paths have the same length and order.
						Point layoutPoint            = _Map.GeoToLayout( pdrv[i].Path[j] );
						descrv[i].PixelPath[j]       = _DisplayContext.ToPixel( layoutPoint );
						descrv[i].GeoPath[j]         = pdrv[i].Path[j];
					}
					descrv[i].Length       = pdrv[i].PathLength;
					descrv[i].PathEndPoint = pdrv[i].EndPoint;
				}
			}

			if ( descrv != null )
				return descrv;
			return new SnapPath[0];
		}
		#endregion
	}
}
