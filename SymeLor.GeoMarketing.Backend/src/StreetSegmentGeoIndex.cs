/*
 * Keeps street segments in a cached B-tree keyed by the Hilbert code of each segment's start
 * point, so several segments can share one key. Lookups find an entry with the key and then scan
 * its neighbours, matching start, end, owner and zone. Add either inserts or replaces the matching
 * record in place. Query turns a bounding box into one code range by recursive quadrant descent,
 * reads every record in that range and then drops those whose start point lies outside the box.
 */
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Drawing;

namespace SymeLor.GeoMarketing.Backend
{
  public class StreetSegmentGeoIndex : IDisposable
  {
    /// <summary>
    /// Pack = 1 with sequential layout leaves no padding: two Points of two ints, two floats and
    /// two ushorts make 28 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Record
    {
      /// <summary>Start point of the segment</summary>
      public Point StartPoint;
      /// <summary>End point of the segment</summary>
      public Point EndPoint;
      public float StartDistance;
      /// <summary>Road length at end of segment</summary>
      public float EndDistance;
      /// <summary>
      /// Owner and Zone, with both points, form the identity that Position, Get and Contains
      /// compare; the distances are never compared.
      /// </summary>
      public ushort Owner;
      public ushort Zone;
    }

    private CachedBTree<uint, Record> _bTree;

    public StreetSegmentGeoIndex()
    {
      _bTree = new CachedBTree<uint, Record>(Backend.CacheManager, true);
    }

    public bool IsEmpty { get { return _bTree.Count == 0; } }

    public void Add(Point startPoint, float startDist, Point endPoint, float endDist, UInt16 owner, UInt16 zone, Point overwriteStart, Point overwriteEnd)
    {
      uint startCode = GeometryTools.CalcHilbertCode(startPoint);
      // When overwriteStart differs from startPoint, no existing entry is looked up or replaced;
      // the record goes straight to Insert.
      if (overwriteStart != startPoint)
      {
        Add(startCode, startPoint, startDist, endPoint, endDist, owner, zone);
        return;
      }

      // Only an exact match on points, owner and zone is replaced, so in effect only the two
      // distances change.
      PairOf<int> pos = Position(startCode, startPoint, endPoint, owner, zone);
      if (pos[0] < 0)
      {
        // Fall noch nicht vorhanden
        Add(startCode, startPoint, startDist, endPoint, endDist, owner, zone);
      }
      else
      {
        // Fall vorhanden -> also overwriteStart == startPoint !
        Record val = new Record() { StartPoint = startPoint, StartDistance = startDist, 
          EndPoint = endPoint, EndDistance = endDist, 
          Owner = owner, Zone = zone};
        _bTree.ReplaceAt(pos, val);
      }
    }

    /// <summary>
    /// Returns the position of the entry whose key is hilbert and whose record matches all four
    /// fields, or (-1, -1); a negative first component means not found.
    /// </summary>
    private PairOf<int> Position(uint hilbert, Point startPoint, Point endPoint, UInt16 owner, UInt16 zone)
    {
      // This may land inside a run of equal keys, so the scan goes both ways: backward from pos
      // itself, then forward from the entry after it.
      PairOf<int> pos = _bTree.Position(hilbert);
      if (pos[0] < 0)
        return pos;

      // rückwärts
      PairOf<int> backPos = pos;
      while (backPos[0] >= 0)
      {
        KeyValuePair<uint, Record> cur = _bTree.Get(backPos);
        if (cur.Key != hilbert)
          break;
        if (cur.Value.StartPoint == startPoint && cur.Value.EndPoint == endPoint && cur.Value.Owner == owner && cur.Value.Zone == zone)
          return backPos;
        backPos = _bTree.Previous(backPos);        
      }

      // vorwärts
      PairOf<int> forwardPos = _bTree.Next(pos);
      while (forwardPos[0] >= 0)
      {
        KeyValuePair<uint, Record> cur = _bTree.Get(forwardPos);
        if (cur.Key != hilbert)
          break;
        if (cur.Value.StartPoint == startPoint && cur.Value.EndPoint == endPoint && cur.Value.Owner == owner && cur.Value.Zone == zone)
          return forwardPos;
        forwardPos = _bTree.Next(forwardPos);
      }

      return new PairOf<int>(-1, -1);
    }

    private void Add(uint hilbert, Point startPoint, float startDist, Point endPoint, float endDist, UInt16 owner, UInt16 zone)
    {
      Record val = new Record()
      {
        StartPoint = startPoint,
        StartDistance = startDist,
        EndPoint = endPoint,
        EndDistance = endDist,
        Owner = owner,
        Zone = zone
      };
      _bTree.Insert(hilbert, val);
    }

    public Record[] Query(BoundingBox bbox)
    {
      uint minCode, maxCode;
      // The range spans the lowest to highest code of every cell the box touches, so it also
      // covers cells outside the box.
      CalcHilbertCodes(bbox, out minCode, out maxCode);
      List<Record> resultList = new List<Record>();
      // The filter runs from the end so RemoveAt never shifts an unchecked entry; only the start
      // point is tested, so a segment entering the box from outside is dropped.
      _bTree.CollectValues(minCode, maxCode, resultList);
      // post-filter
      for (int ix = resultList.Count - 1; ix >= 0; ix--)
        if (!bbox.Contains(resultList[ix].StartPoint))
          resultList.RemoveAt(ix);
      return resultList.ToArray();
    }

    public Record Get(Point start, Point end, UInt16 owner, UInt16 zone)
    {
      uint hilbert = GeometryTools.CalcHilbertCode(start);
      bool found;
      // Search yields one record with the key; if it is not the wanted segment, SearchAll goes
      // through every record with that key.
      Record key = _bTree.Search(hilbert, out found);
      // No match gives default(Record), with zero points, distances, owner and zone.
      if (!found)
        return default(Record);

      if (key.StartPoint == start && key.EndPoint == end && key.Owner == owner && key.Zone == zone)
        return key;
      foreach (Record rec in _bTree.SearchAll(hilbert))
        if (rec.StartPoint == start && rec.EndPoint == end && rec.Owner == owner && rec.Zone == zone)
          return rec;

      return default(Record);
    }

    public bool Contains(Point start, Point end, UInt16 owner, UInt16 zone)
    {
      // Accepts the segment stored in either direction; owner and zone must still agree.
      return Contains_Asymm(start, end, owner, zone) || Contains_Asymm(end, start, owner, zone);
    }

    private bool Contains_Asymm(Point start, Point end, UInt16 owner, UInt16 zone)
    {
      uint hilbert = GeometryTools.CalcHilbertCode(start);
      bool found;
      Record key = _bTree.Search(hilbert, out found);
      if (!found)
        return false;
      if (key.StartPoint == start && key.EndPoint == end && key.Owner == owner && key.Zone == zone)
        return true;
      foreach (Record rec in _bTree.SearchAll(hilbert))
        if (rec.StartPoint == start && rec.EndPoint == end && rec.Owner == owner && rec.Zone == zone)
          return true;
      return false;
    }

    public IEnumerable<Record> GetAll()
    {
      // Lazy iterator: the tree is read step by step as the caller enumerates.
      PairOf<int> scanPos = _bTree.First();
      while (scanPos[0] >= 0)
      {
        yield return _bTree.Get(scanPos).Value;
        scanPos = _bTree.Next(scanPos);
      }
    }

    private static void CalcHilbertCodes(BoundingBox bbox, out uint minCode, out uint maxCode)
    {
      // When SmallerFromBack is set, the whole code range is read and Query's post-filter alone
      // picks the records.
      if (bbox.SmallerFromBack)
      {
        minCode = 0;
        maxCode = uint.MaxValue;
        return;
      }

      minCode = uint.MaxValue;
      maxCode = 0;
      // West/East map from -180E6..180E6 and South/North from -90E6..90E6 onto 0..1; 16 levels of
      // two bits fill a 32-bit code.
      CalcHilbertCodes(
        (bbox.West + 180E6) / 360E6,
        (bbox.South + 90E6) / 180E6,
        (bbox.East + 180E6) / 360E6,
        (bbox.North + 90E6) / 180E6,
        0, 16, ref minCode, ref maxCode);
    }

    /// <summary>
    /// Splits the unit square into digit 0 lower left, 1 upper left, 2 upper right and 3 lower
    /// right. It recurses into each quadrant the box overlaps, rescaling the box into that
    /// quadrant's frame (transposed for 0, mirrored for 3). Only the overall minimum and maximum
    /// codes are kept.
    /// </summary>
    private static void CalcHilbertCodes(double minX, double minY, double maxX, double maxY, uint prefix, int stepsLeft, ref uint minCode, ref uint maxCode)
    {
      // After the decrement, stepsLeft is the number of levels below, so this level's digit is
      // shifted by 2 * stepsLeft bits.
      stepsLeft--;
      if (minX == 0 && minY == 0 && maxX == 1 && maxY == 1)
      {
        minCode = Math.Min(minCode, prefix);
        // A fully covered cell spans every code with this prefix: at the top, stepsLeft 15,
        // (uint)4 << 30 wraps to 0 and minus 1 gives uint.MaxValue; at stepsLeft 14 it gives
        // 0x3FFFFFFF, a quarter of all codes.
        maxCode = Math.Max(maxCode, prefix | ((uint)4 << 2 * stepsLeft) - 1);
        return;
      }
      if (minX < 0.5)
      {
        if (minY < 0.5)
        {
          uint newPrefix = prefix;
          // At the last level nothing is subdivided, so the prefix itself is this cell's code.
          if (stepsLeft > 0)
            CalcHilbertCodes(2 * minY, Math.Min(2 * minX, 1), 2 * maxY, Math.Min(2 * maxX, 1), newPrefix, stepsLeft, ref minCode, ref maxCode);
          else 
          {
            minCode = Math.Min(newPrefix, minCode);
            maxCode = Math.Max(newPrefix, maxCode);
          }
        }
        if (maxY >= 0.5)
        {
          uint newPrefix = prefix | ((uint)1) << 2 * stepsLeft;
          if (stepsLeft > 0)
            CalcHilbertCodes(2 * minX, Math.Max(0, 2 * minY - 1), Math.Min(2 * maxX, 1), 2 * maxY - 1, newPrefix, stepsLeft, ref minCode, ref maxCode);
          else 
          {
            minCode = Math.Min(newPrefix, minCode);
            maxCode = Math.Max(newPrefix, maxCode);
          }
        }
      }
      if (maxX >= 0.5)
      {
        if (minY < 0.5)
        {
          uint newPrefix = prefix | ((uint)3) << 2 * stepsLeft;
          // Mirror across the anti-diagonal: x becomes 1 - 2y and y becomes 2 - 2x, with min and
          // max swapped to stay ordered.
          if (stepsLeft > 0)
            CalcHilbertCodes(Math.Max(0, 1 - 2 * maxY), 2 - 2 * maxX, 1 - 2 * minY, Math.Min(2 - 2 * minX, 1), newPrefix, stepsLeft, ref minCode, ref maxCode);
          else 
          {
            minCode = Math.Min(newPrefix, minCode);
            maxCode = Math.Max(newPrefix, maxCode);
          }
        }
        if (maxY >= 0.5)
        {
          uint newPrefix = prefix | ((uint)2) << 2 * stepsLeft;
          if (stepsLeft > 0)
            CalcHilbertCodes(Math.Max(0, 2 * minX - 1), Math.Max(0, 2 * minY - 1), 2 * maxX - 1, 2 * maxY - 1, newPrefix, stepsLeft, ref minCode, ref maxCode);
          else
          {
            minCode = Math.Min(newPrefix, minCode);
            maxCode = Math.Max(newPrefix, maxCode);
          }
        }
      }
    }

    public void Dispose()
    {
      // The null check lets a repeated call skip the already released tree.
      if (_bTree != null)
        _bTree.Dispose();
      _bTree = null;
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Runs only if Dispose was never called, since Dispose suppresses finalization.
    /// </summary>
    ~StreetSegmentGeoIndex()
    {
      Dispose();
    }
  }
}
