using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Layer
	{
		#region Memento
		/// <summary>
		/// The state of a layer that undo restores (see CreateMemento and RestoreState).
		/// </summary>
		internal class Memento : IMemento
		{
			public int PhysicalObjectCount;
			public int LogicalObjectCount;
			public bool UseTiles;
			public bool Segmented;
			public FixFlags FixFlags;
			public int SegmentPointCount;
			public IProjection DefaultProjection;
			public BoundingBox BoundingBox;
			public RectF ProjectedBoundingBox;
			public VisibilityScaleBounds DefaultScaleBounds;
			public Column[] Columns;
			public LayoutElement[] Elements;
			public IBackendRenderer DefaultRenderer;
			public IBackendRenderer LabelRenderer;
			public QuickinfoLine[] DefaultQuickinfo;
			public KeyValuePair<string, string>[] Metadata;
			public Column MemberColumn;

			public int MemorySize
			{
				get
				{
					// Rough estimate: a fixed overhead plus the references kept.
					int result = 128;
					if (Columns != null) result += 8 * Columns.Length;
					if (Elements != null) result += 8 * Elements.Length;
					if (DefaultQuickinfo != null) result += 16 * DefaultQuickinfo.Length;
					if (Metadata != null) result += 16 * Metadata.Length;
					return result;
				}
			}
		}
		#endregion

		/// <summary>
		/// The pen colours a new owner layer takes, the first one not yet used in the hierarchy.
		/// </summary>
		private static readonly Color[] DEFAULT_OWNER_COLOR = new Color[]
		{
			Color.Red, Color.Blue, Color.Green, Color.Magenta, Color.DarkOrange, Color.DarkCyan, Color.Purple, Color.Brown
		};

		/// <summary>
		/// Indices that stand for a set of objects instead of one object.
		/// </summary>
		internal enum SpecialIndex
		{
			All = -3,
			Selection = -2
		}

		/// <summary>
		/// Orders result pairs by sorted A index, then by sorted B index.
		/// </summary>
		int CompareASortedBSorted(DistanceMatrixPair a, DistanceMatrixPair b)
		{
			if (a.SortedIndexA != b.SortedIndexA) return a.SortedIndexA.CompareTo(b.SortedIndexA);
			else return a.SortedIndexB.CompareTo(b.SortedIndexB);
		}

		/// <summary>
		/// Takes the member rows handed to Delegate away from their owner; Done then removes the
		/// owners left without members.
		/// </summary>
		private sealed class UnaggregateIterator
		{
			private readonly Column _memberColumn;
			private readonly AggregationHelperSet _helpers;

			public UnaggregateIterator(Column memberColumn)
			{
				_memberColumn = memberColumn;
				_helpers = new AggregationHelperSet(memberColumn.Layer.BaseLayer, false);
			}

			public Column.RowHandler Delegate
			{
				get { return Unaggregate; }
			}

			private void Unaggregate(int unsortedIndex)
			{
				_memberColumn.AggregateObject(_memberColumn.Layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex), null, _helpers);
			}

			public void Done()
			{
				_helpers.RemoveEmptyOwners();
				_helpers.Finish();
			}
		}

		/// <summary>
		/// Compares unsorted object indices by the values of the given columns, one after the
		/// other. A column index i sorts ascending, ~i descending; empty values come first. Equal
		/// rows keep their unsorted order.
		/// </summary>
		private sealed class MultiColumnComparer : IComparer<int>, IComparer
		{
			private readonly Column[] _columns;
			private readonly bool[] _descending;

			public MultiColumnComparer(Layer layer, int[] columnIndices)
			{
				_columns = new Column[columnIndices.Length];
				_descending = new bool[columnIndices.Length];
				for (int i = 0; i < columnIndices.Length; i++)
				{
					_descending[i] = columnIndices[i] < 0;
					_columns[i] = layer._columns[_descending[i] ? ~columnIndices[i] : columnIndices[i]];
				}
			}

			public int Compare(int x, int y)
			{
				for (int i = 0; i < _columns.Length; i++)
				{
					int result = CompareValues(_columns[i][x], _columns[i][y]);
					if (result != 0)
						return _descending[i] ? -result : result;
				}
				return x.CompareTo(y);
			}

			int IComparer.Compare(object x, object y)
			{
				return Compare((int)x, (int)y);
			}

			private static int CompareValues(object a, object b)
			{
				bool aEmpty = a == null || Convert.IsDBNull(a);
				bool bEmpty = b == null || Convert.IsDBNull(b);
				if (aEmpty || bEmpty)
					return aEmpty == bEmpty ? 0 : (aEmpty ? -1 : 1);
				string sa = a as string;
				if (sa != null)
					return string.Compare(sa, (string)b, StringComparison.CurrentCultureIgnoreCase);
				return ((IComparable)a).CompareTo(b);
			}
		}

		/// <summary>
		/// Builds the segmented form of a new object of this segmented layer: every stretch of an
		/// outline that runs along a whole segment of an object nearby (in either direction) takes
		/// that segment, the rest of the outline is stored as new segments of the base layer.
		/// Objects at excludedUnsortedIndices (the object being replaced) are not looked at.
		/// </summary>
		private SegmentedGeoObject SegmentateNewObject(IGeoObject obj, Transaction ta, object aggregationCookie, params int[] excludedUnsortedIndices)
		{
			Layer segmentLayer = BaseLayer;

			BoundingBox box = BoundingBox.CreateEmptyBoundingBox();
			for (int p = 0; p < obj.PartCount; p++)
				box.Merge(new BoundingBox(obj.GetCoords(p)));

			// known segments by their first point, each in both directions
			var byStart = new Dictionary<Point, List<KeyValuePair<SGO_SegmentDescription, Point[]>>>();
			foreach (int key in GetOverlappingKeys_Impl(box))
			{
				int unsortedIndex = GetUnsortedObjectIndex(key);
				if (unsortedIndex < 0 || Array.IndexOf(excludedUnsortedIndices, unsortedIndex) >= 0)
					continue;
				SegmentedGeoObject sgo = GetGeoObject_Unsorted_Impl(unsortedIndex) as SegmentedGeoObject;
				if (sgo == null)
					continue;
				foreach (SGO_SegmentDescription[] part in sgo.GetSegmentedCoords())
				{
					foreach (SGO_SegmentDescription d in part)
					{
						if (d.Length < 2)
							continue;
						Point[] points = segmentLayer.GetGeoSegment(d.Offset, d.Length);
						Point[] reversed = (Point[])points.Clone();
						Array.Reverse(reversed);
						AddKnownSegment(byStart, new SGO_SegmentDescription { Offset = d.Offset, Length = d.Length, Forward = true }, points);
						AddKnownSegment(byStart, new SGO_SegmentDescription { Offset = d.Offset, Length = d.Length, Forward = false }, reversed);
					}
				}
			}

			SGO_SegmentDescription[][] parts = new SGO_SegmentDescription[obj.PartCount][];
			for (int p = 0; p < obj.PartCount; p++)
			{
				// the outline is open: its last point joins the first one
				Point[] ring = obj.GetCoords(p);
				int n = ring.Length;
				var result = new List<SGO_SegmentDescription>();
				var pending = new List<Point>();

				// start where a known segment starts, so that a shared stretch is not cut in two
				int start = 0;
				for (int k = 0; k < n; k++)
				{
					if (byStart.ContainsKey(ring[k]))
					{
						start = k;
						break;
					}
				}

				int i = 0;
				while (i < n)
				{
					Point current = ring[(start + i) % n];
					Point[] match = null;
					SGO_SegmentDescription matchDesc = new SGO_SegmentDescription();
					List<KeyValuePair<SGO_SegmentDescription, Point[]>> candidates;
					if (byStart.TryGetValue(current, out candidates))
					{
						foreach (var candidate in candidates)
						{
							Point[] points = candidate.Value;
							if (i + points.Length - 1 > n)
								continue;
							bool equal = true;
							for (int j = 1; j < points.Length && equal; j++)
								equal = points[j] == ring[(start + i + j) % n];
							if (equal)
							{
								match = points;
								matchDesc = candidate.Key;
								break;
							}
						}
					}

					if (match != null)
					{
						if (pending.Count > 0)
						{
							pending.Add(current);
							result.Add(segmentLayer.AddSegment(pending.ToArray(), ta));
							pending.Clear();
						}
						result.Add(matchDesc);
						i += match.Length - 1;
					}
					else
					{
						pending.Add(current);
						i++;
					}
				}
				if (pending.Count > 0)
				{
					pending.Add(ring[start]);
					result.Add(segmentLayer.AddSegment(pending.ToArray(), ta));
				}
				parts[p] = result.ToArray();
			}

			return new SegmentedGeoObject(segmentLayer, parts, obj.Centroid);
		}

		private static void AddKnownSegment(Dictionary<Point, List<KeyValuePair<SGO_SegmentDescription, Point[]>>> byStart,
			SGO_SegmentDescription description, Point[] points)
		{
			List<KeyValuePair<SGO_SegmentDescription, Point[]>> list;
			if (!byStart.TryGetValue(points[0], out list))
			{
				list = new List<KeyValuePair<SGO_SegmentDescription, Point[]>>();
				byStart[points[0]] = list;
			}
			list.Add(new KeyValuePair<SGO_SegmentDescription, Point[]>(description, points));
		}
	}
}
