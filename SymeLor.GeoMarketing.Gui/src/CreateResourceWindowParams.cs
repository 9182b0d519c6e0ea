/*
 * Holds a window's position, size and state together with its layout zoom, zoom type and layout
 * position, as public fields set by the constructor.
 */
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
	internal class CreateResourceWindowParams
	{
		public Point WindowPosition;
		public Size WindowSize;
		public FormWindowState WindowState;
		public float LayoutZoom;
		public LayoutZoomType LayoutZoomType;
		public Point LayoutPosition;

		/// <summary>
		/// The argument order differs from the field order: layoutPosition comes before
		/// layoutZoomType.
		/// </summary>
		public CreateResourceWindowParams(Point position, Size size, FormWindowState windowState, float layoutZoom,
			Point layoutPosition, LayoutZoomType layoutZoomType)
		{
			WindowPosition = position;
			WindowSize = size;
			WindowState = windowState;
			LayoutZoom = layoutZoom;
			LayoutZoomType = layoutZoomType;
			LayoutPosition = layoutPosition;
		}
	}
}
