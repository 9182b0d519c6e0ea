/*
 * Declares a drawn layout element whose shape is a settable array of points.
 */
using System.Drawing;

namespace SymeLor.GeoMarketing.Interfaces
{
	public interface IPolylineElement : IDrawnLayoutElement
	{
		int PointCount { get; }
		Point[] Points { get; set; }
	}
}
