/*
 * Groups two TEdge references and a point; MyIntersectNodeSort orders these by Y.
 */
namespace ClipperLib
{
  public class IntersectNode
  {
    internal TEdge Edge1;
    internal TEdge Edge2;
    internal IntPoint Pt;
  };
}
