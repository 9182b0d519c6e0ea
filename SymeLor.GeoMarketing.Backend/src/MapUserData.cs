using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Supplementary data for MapData linked to UserData 
	/// </summary>
	internal class MapUserData : UserEventData
	{
		private float _zoomFactor;
		/// <summary>
		/// The zoom factor of the map
		/// </summary>
		public float ZoomFactor
		{
			get
			{
				return _zoomFactor;
			}
		}
		
		private Point _centralPoint;
		/// <summary>
		/// The center of the map in display units
		/// </summary>
		public Point CentralPoint
		{
			get
			{
				return _centralPoint;
			} 
		}
		
		public int WorkLayerKey;
		
		public BeforeAndAfterFiringHandler MapLayersFiring;
		
		/// <summary>
		/// Update the zoom and center data for later recovery after re-calculation of the MapData
		/// </summary>
		/// <param name="newCentralPoint">The map center after zoom</param>
		/// <param name="newZoomFactor">The zoom factor after zoom</param>
		public void Update(Point newCentralPoint, float newZoomFactor)
		{
			// Zooming out or staying equal drops every saved step at or above the new zoom, so the
			// stack stays strictly increasing from bottom to top and its top is always below the
			// current zoom.
			if(_zoomFactor >= newZoomFactor )
			{
				// Both stacks are pushed and popped together and must always have the same count.
				while(_zoomStack.Count > 0 && _zoomStack.Peek() >= newZoomFactor )
				{
					_zoomStack.Pop();
					_centerStack.Pop();
				}
			}
			else if( !Single.IsNaN(_zoomFactor) && _zoomFactor > 0.0f )
			{
				_zoomStack.Push(_zoomFactor);
				_centerStack.Push(_centralPoint);
			}
			_zoomFactor = newZoomFactor;
			_centralPoint = newCentralPoint;
		}
		
		/// <summary>
		/// Recover the data of the last data from the zoom stack
		/// </summary>
		/// <param name="map">The last created map</param>
		/// <returns>True, if the last value has been taken from the stack. False if the stack was empty</returns>
		public bool PopZoomFactor(Map map)
		{
			if(_zoomStack.Count > 0)
			{
				var projection = map.Projection;
				//Compute the map rectangle visible in the Frame in the current zoom
				var pCenter = projection.Project(_centralPoint);
				var effectiveRec = map.EffectiveRectangle;
				var t = new Transformation(new PointF(-pCenter.X, -pCenter.Y),
				                           _zoomFactor,
				                           _zoomFactor,
				                           0.0,
				                           0.0,
				                           0.0,
				                           new PointF(0.5f * (effectiveRec.Left + effectiveRec.Right), 0.5f * (effectiveRec.Top + effectiveRec.Bottom)), 1.0);
				// The current visible area in projected units, taken before the stacks are popped
				// because it uses the current zoom and centre.
				var mapVisibleRectangle = t.ApplyBackward(new RectF(effectiveRec), true);
				
				var newZoomFactor = _zoomStack.Pop();
				var newCenter = _centerStack.Pop();
				var newProjCenter = projection.Project(newCenter);
				// Scale the visible extent by old/new zoom; e.g. extent 100 at zoom 4 restored to
				// zoom 2 gives 200. Despite the names these hold full width and height, hence the
				// 0.5 factors below.
				var newHalfWidth = mapVisibleRectangle.AbsWidth * _zoomFactor / newZoomFactor;
				var newHalfHeight = mapVisibleRectangle.AbsHeight * _zoomFactor / newZoomFactor;
				var newVisibleRectangle = new RectF(newProjCenter.X - 0.5f * newHalfWidth,
				                                    newProjCenter.Y + 0.5f * newHalfHeight,
				                                    newProjCenter.X + 0.5f * newHalfWidth,
				                                    newProjCenter.Y - 0.5f * newHalfHeight);
                // If the restored view already covers the current view, the saved centre is used
                // unchanged; otherwise it is shifted just enough that the current view stays
                // inside.
                if (newVisibleRectangle.ContainsL(mapVisibleRectangle))
                {
                    _centralPoint = newCenter;
                }
                else
                {
                    if (mapVisibleRectangle.Left < newVisibleRectangle.Left)
                    {
                        newProjCenter.X -= newVisibleRectangle.Left - mapVisibleRectangle.Left;
                    }
                    else if (mapVisibleRectangle.Right > newVisibleRectangle.Right)
                    {
                        newProjCenter.X += mapVisibleRectangle.Right - newVisibleRectangle.Right;
                    }
                    // Bottom is the smaller Y here, matching the rectangle built above with Top =
                    // centre + half height.
                    if (mapVisibleRectangle.Bottom < newVisibleRectangle.Bottom)
                    {
                        newProjCenter.Y -= newVisibleRectangle.Bottom - mapVisibleRectangle.Bottom;
                    }
                    else if (mapVisibleRectangle.Top > newVisibleRectangle.Top)
                    {
                        newProjCenter.Y += mapVisibleRectangle.Top - newVisibleRectangle.Top;
                    }
                    _centralPoint = projection.Unproject(newProjCenter);
                }
			    // Applied on both branches, so a restored centre never lands on a projection
			    // singularity.
			    _centralPoint = projection.CorrectSingularity(_centralPoint);
				_zoomFactor = newZoomFactor;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Delete  the values in the zoom stack
		/// </summary>
		public void ClearZoomStack()
		{
			_zoomStack.Clear();
			_centerStack.Clear();
		}
		
		private Stack<float> _zoomStack = new Stack<float>();
		private Stack<Point> _centerStack = new Stack<Point>();
		
	}
}
