/*
 * Doubly linked node holding an index and a point.
 */
namespace ClipperLib
{
  internal class OutPt
  {
    internal int Idx;
    internal IntPoint Pt;
    internal OutPt Next;
    internal OutPt Prev;
  };
}
