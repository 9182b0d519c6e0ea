/*
 * Orders IntersectNode records by point Y, largest first; the long difference is reduced to its
 * sign for the int result.
 */
using System.Collections.Generic;

namespace ClipperLib
{
  public class MyIntersectNodeSort : IComparer<IntersectNode>
  {
    public int Compare(IntersectNode node1, IntersectNode node2)
    {
      long i = node2.Pt.Y - node1.Pt.Y;
      if (i > 0) return 1;
      else if (i < 0) return -1;
      else return 0; 
    }
  }

} //end clipper namespace
