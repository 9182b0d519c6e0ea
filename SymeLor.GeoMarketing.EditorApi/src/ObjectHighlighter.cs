/*
 * Draws a temporary hatched overlay on the work-layer polygon part the pointer is over and removes
 * it again by repainting the saved screen pixels. Init must run first, since MouseMove and Reset
 * draw on the editor's display control. MouseMove compares the incoming object and part indices
 * with the stored ones. Before drawing, it copies the part's clipped pixel bounding box into a
 * bitmap, and it paints that bitmap back when the pointer leaves or moves elsewhere.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using LayoutDisplayContext = SymeLor.GeoMarketing.Api.LayoutDisplayContext;

namespace SymeLor.GeoMarketing.EditorApi
{
	/// <summary>
	/// Highlights the polygon part of the work layer under the mouse.
	/// </summary>
	internal class ObjectHighlighter
	{
		frmEditor				_editorWindow;
		LayoutDisplayContext	_displayContext;

		/// <summary>
		/// Both indices are -1 while nothing is highlighted.
		/// </summary>
		int _objectIndex		= -1;
		int _partIndex			= -1;

		// saved Bitmap
		Bitmap 					_bmpSave;
		Point					_bitmapLocation;


		public void Init( frmEditor editorWindow )
		{
			_editorWindow = editorWindow;
			_displayContext = editorWindow.LayoutControl.DisplayContext;
		}

		public void MouseMove( Point pixelPoint, int objInx, int partInx )
		{
			RECTANGLE rbox = new RECTANGLE();
			Point[][] coords = null;
			Point[] latoutCoordsPixel = null;

			bool isAlreadyHighlighted	 = (objInx == _objectIndex && partInx == _partIndex);
			bool needHighlight			 = (_objectIndex == -1 && objInx != -1);
			bool needReset				 = (_objectIndex != -1 && objInx == -1);
			// A new part of the same object also counts as a change. For example, stored (3,0) and
			// incoming (3,1) restores, saves and highlights.
			bool needHighlightAndReset	 = (_objectIndex != -1 && objInx != -1 && (_objectIndex != objInx || (_objectIndex == objInx && _partIndex != partInx)));

			if ( isAlreadyHighlighted )
				return;

			if ( needHighlight || needHighlightAndReset )
			{
				coords              = _editorWindow.Map.WorkLayer.Layer.GetGeoObjectCoordinates( objInx );
				latoutCoordsPixel   = _editorWindow.Map.GeoToLayout( coords[partInx] );
				latoutCoordsPixel   = _displayContext.FromLayoutToClipBoxPixel( latoutCoordsPixel );
				// The box is clipped so the capture stays inside the visible display area.
				rbox				= Tools.CalcBoxP( latoutCoordsPixel );
				// clip to displaybox
				rbox = rbox.IntersectP( _displayContext.ClipBox );
			}

			Graphics g = _editorWindow.LayoutControl.DisplayControl.CreateGraphics();

			if ( needHighlight )
			{
				SaveImage( g, rbox );
				Highlight( g, latoutCoordsPixel );
			}
			else if( needReset )
			{
				RestoreImage( g );
			}
			else if ( needHighlightAndReset )
			{
				// The restore comes first so that any overlap of old and new areas is saved
				// without the old hatch.
				RestoreImage( g );
				SaveImage( g, rbox );
				Highlight( g, latoutCoordsPixel );
			}

			g.Dispose();

			_objectIndex	= objInx;
			_partIndex		= partInx;
		}

		public void Reset()
		{
			Graphics g = _editorWindow.LayoutControl.DisplayControl.CreateGraphics();
			RestoreImage( g );
			g.Dispose();
			// With the indices cleared, the next hit is handled as a fresh highlight.
			_objectIndex	= -1;
			_partIndex		= -1;
		}

		private void SaveImage( Graphics g, RECTANGLE r )
		{
			_bitmapLocation = new Point( r.Left, r.Top );
			_bmpSave		= new Bitmap( r.SizeP.Width, r.SizeP.Height );
			Tools.CaptureImage( g, r.RectangleP, _bmpSave );
		}


		private void RestoreImage( Graphics g )
		{
			// Without a saved bitmap this does nothing. Disposing it afterwards means each capture
			// is restored only once.
			if ( _bmpSave != null )
			{
				g.DrawImage( _bmpSave, _bitmapLocation );
				_bmpSave.Dispose();
				_bmpSave = null;
			}
		}

		private void Highlight( Graphics g, Point[] polygon )
		{
			// The alpha of 100 and the transparent background let the map show through the hatch.
			HatchBrush b = new HatchBrush( System.Drawing.Drawing2D.HatchStyle.DottedDiamond, Color.FromArgb( 100, SystemColors.Highlight ), Color.Transparent );
			g.FillPolygon( b, polygon );

			b.Dispose();
		}

	}
}
