using System.Collections.Generic;

using Clipper2Lib;

namespace ClipperLib
{
  /// <summary>
  /// Hands the clipping work on to Clipper2 (Clipper2Lib.Clipper64); this engine is not part of
  /// the project. Only the members PolygonClipper calls are here. Both fills are even-odd.
  /// </summary>
  public class Clipper
  {
    private readonly Clipper64 m_Clipper = new Clipper64();

    public void Clear()
    {
      m_Clipper.Clear();
    }

    public bool AddPaths(List<List<IntPoint>> ppg, PolyType polyType, bool closed)
    {
      Paths64 paths = new Paths64(ppg.Count);
      foreach (List<IntPoint> pg in ppg)
      {
        Path64 path = new Path64(pg.Count);
        foreach (IntPoint pt in pg)
          path.Add(new Point64(pt.X, pt.Y));
        paths.Add(path);
      }
      if (polyType == PolyType.ptClip)
        m_Clipper.AddClip(paths);
      else if (closed)
        m_Clipper.AddSubject(paths);
      else
        m_Clipper.AddOpenSubject(paths);
      return paths.Count > 0;
    }

    public bool Execute(ClipType clipType, List<List<IntPoint>> solution)
    {
      Paths64 result = new Paths64();
      bool succeeded = m_Clipper.Execute(ToClipper2(clipType), FillRule.EvenOdd, result);
      solution.Clear();
      foreach (Path64 path in result)
      {
        List<IntPoint> pg = new List<IntPoint>(path.Count);
        foreach (Point64 pt in path)
          pg.Add(new IntPoint(pt.X, pt.Y));
        solution.Add(pg);
      }
      return succeeded;
    }

    private static Clipper2Lib.ClipType ToClipper2(ClipType clipType)
    {
      switch (clipType)
      {
        case ClipType.ctIntersection: return Clipper2Lib.ClipType.Intersection;
        case ClipType.ctUnion: return Clipper2Lib.ClipType.Union;
        case ClipType.ctDifference: return Clipper2Lib.ClipType.Difference;
        default: return Clipper2Lib.ClipType.Xor;
      }
    }
  }

  public struct IntPoint
  {
    public long X;
    public long Y;

    public IntPoint(long X, long Y)
    {
      this.X = X; this.Y = Y;
    }
  }

  /// <summary>
  /// An edge of the engine's scan; the engine itself is Clipper2's, so nothing fills these.
  /// </summary>
  internal class TEdge
  {
  }

  public class PolyNode
  {
    internal List<PolyNode> m_Childs = new List<PolyNode>();
  }
}
