/*
 * Declares a filled layout element whose shape is a settable array of points.
 */
using System.Drawing;

namespace SymeLor.GeoMarketing.Interfaces
{
	public interface IPolygonElement : IFilledLayoutElement
	{
		int PointCount { get; }
		Point[] Points { get; set; }
	}
}
