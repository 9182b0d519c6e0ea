/*
 * A named map view: the constructor stores a name, a central point and a scale, and get-only
 * properties return them unchanged.
 */
using System.Drawing;

namespace SymeLor.GeoMarketing.Interfaces
{
	public class MapBookmark
	{
		string _name;
		Point _centralPoint;
		float _scale;
		
		public MapBookmark(string name, Point centralPoint, float scale)
		{
			_name = name;
			_centralPoint = centralPoint;
			_scale = scale;
		}
		
		public string Name
		{
			get { return _name; }
		}
		public Point CentralPoint
		{
			get { return _centralPoint; }
		}
		public float Scale
		{
			get { return _scale; }
		}
	}
}
