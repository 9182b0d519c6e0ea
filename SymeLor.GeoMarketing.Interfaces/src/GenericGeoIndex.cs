/*
 * Stores values tagged with integer bounding boxes and answers overlap, containment, contained-in
 * and exact-match queries over them. Add routes each box to one of four roots. Boxes flagged
 * SmallerFromBack go to the back root, and boxes spanning longitude 0 go to the front root; both
 * keep flat lists. All other boxes go to the west or east tree. Each tree node splits its extent
 * at a midpoint, alternating latitude and longitude. A node keeps the boxes that touch its split
 * line and passes the rest to child halves, which are created on demand and pruned once empty.
 * Remove and GetExactMatches follow the same routing as Add.
 */
using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Interfaces
{
	/// <summary>
	/// This exception is thrown when multiple entities with the same value are tried to be inserted in a name index
	/// </summary>
	[Serializable]
	public class HashCollisionException : ApplicationException
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public HashCollisionException()
			: base()
		{
		}
	}

	/// <summary>
	/// Generic geo index container
	/// </summary>
	public class GenericGeoIndex<T>
	{
		/// <summary>
		/// Pairs a value with the box used to route it; removal matches on both, so a value is
		/// removed only with the box it was added with.
		/// </summary>
		private struct Element
		{
			public BoundingBox BoundingBox;
			public T Value;

			public Element(BoundingBox bbox, T v)
			{
				BoundingBox = bbox;
				Value = v;
			}
		}

		/// <summary>
		/// One node of a binary split tree over a fixed extent: boxes touching its split line stay
		/// in its own list, the rest descend into the half that wholly holds them.
		/// </summary>
		private class Node
		{
			/// <summary>
			/// Starting capacity of the local list; ReallocArray doubles it when full.
			/// </summary>
			private const int INITIAL_SIZE = 4;

			// Bounding box holding all the children
			private int _west, _south, _east, _north;

			// Single-axis division.
			private bool _horizontal;
			/// <summary>
			/// Split coordinate: latitude midpoint when horizontal, longitude midpoint otherwise;
			/// e.g. west -180000000, east 0 gives -90000000.
			/// </summary>
			private int _center;

			// Holds children that cross the center, and cannot be stored in either of the child nodes.
			private Element[] _segments;
			/// <summary>
			/// Number of used slots in _segments; slots past it hold stale entries.
			/// </summary>
			private int _count;
			/// <summary>
			/// Child for the lower half (south of or west of _center); null until first needed,
			/// reset to null once it empties.
			/// </summary>
			private Node _firstChild;
			private Node _secondChild;

			/// <summary>
			/// Children alternate the split axis, so a horizontal node creates vertical children
			/// and vice versa.
			/// </summary>
			public Node(int west, int south, int east, int north, bool horizontalDivision)
			{
				_west = west;
				_south = south;
				_east = east;
				_north = north;
				_horizontal = horizontalDivision;
				if (_horizontal)
					_center = (_north + _south) / 2;
				else
					_center = (_west + _east) / 2;

				_segments = null;
				_count = 0;
				_firstChild = _secondChild = null;
			}

			/// <summary>
			/// Relies on RemoveLocal nulling the list when it empties, so a node with nothing left
			/// reports empty and its parent drops it.
			/// </summary>
			public bool IsEmpty
			{
				get { return _segments == null && _firstChild == null && _secondChild == null; }
			}

			/// <summary>
			/// Sums this node's elements with those of both subtrees, recursively.
			/// </summary>
			public int Count
			{
				get
				{
					int r = _count;
					if (_firstChild != null)
						r += _firstChild.Count;
					if (_secondChild != null)
						r += _secondChild.Count;
					return r;
				}
			}

			/// <summary>
			/// A box touching or crossing the split line, inclusive on both sides, stays here; one
			/// wholly below goes to the first child, anything else to the second. E.g. with center
			/// 0, south 10/north 20 goes to the second child, south -5/north 0 stays local.
			/// </summary>
			public void Add(ref Element element)
			{
				if (_horizontal)
				{
					if (element.BoundingBox.North >= _center && element.BoundingBox.South <= _center)
					{
						AddLocal(ref element);
						return;
					}

					if (element.BoundingBox.North < _center)
					{
						if (_firstChild == null)
							CreateFirstChild();
						_firstChild.Add(ref element);
					}
					else
					{
						if (_secondChild == null)
							CreateSecondChild();
						_secondChild.Add(ref element);
					}
				}
				else
				{
					// A node whose west equals east, as the front and back roots, has no longitude
					// range to split, so every element stays local.
					if (_west == _east)
					{
						AddLocal(ref element);
						return;
					}

					if (element.BoundingBox.East >= _center && element.BoundingBox.West <= _center)
					{
						AddLocal(ref element);
						return;
					}

					if (element.BoundingBox.East < _center)
					{
						if (_firstChild == null)
							CreateFirstChild();
						_firstChild.Add(ref element);
					}
					else
					{
						if (_secondChild == null)
							CreateSecondChild();
						_secondChild.Add(ref element);
					}
				}
			}

			/// <summary>
			/// Mirrors Add's routing, so the element must have been added with an equal box; that
			/// guarantees the child on its path exists. Emptied children are dropped.
			/// </summary>
			public void Remove(ref Element element)
			{
				if (_horizontal)
				{
					if (element.BoundingBox.North >= _center && element.BoundingBox.South <= _center)
					{
						RemoveLocal(ref element);
						return;
					}

					if (element.BoundingBox.North < _center)
					{
						_firstChild.Remove(ref element);
						if (_firstChild.IsEmpty)
							_firstChild = null;
					}
					else
					{
						_secondChild.Remove(ref element);
						if (_secondChild.IsEmpty)
							_secondChild = null;
					}
				}
				else
				{
					if (_west == _east)
					{
						RemoveLocal(ref element);
						return;
					}

					if (element.BoundingBox.East >= _center && element.BoundingBox.West <= _center)
					{
						RemoveLocal(ref element);
						return;
					}

					if (element.BoundingBox.East < _center)
					{
						_firstChild.Remove(ref element);
						if (_firstChild.IsEmpty)
							_firstChild = null;
					}
					else
					{
						_secondChild.Remove(ref element);
						if (_secondChild.IsEmpty)
							_secondChild = null;
					}
				}
			}

			/// <summary>
			/// Returns the first local element if any, otherwise descends into the first child,
			/// then the second; throws only when the node holds nothing.
			/// </summary>
			public T GetFirst()
			{
				if (_count > 0)
					return _segments[0].Value;
				if (_firstChild != null)
					return _firstChild.GetFirst();
				if (_secondChild != null)
					return _secondChild.GetFirst();
				throw new InvalidOperationException(); // Nothing found
			}

			/// <summary>
			/// Doubles capacity, e.g. 4 slots become 8 then 16, copying existing entries.
			/// </summary>
			private void ReallocArray()
			{
				Element[] newSegments = new Element[2 * _segments.Length];
				Array.Copy(_segments, newSegments, _segments.Length);
				_segments = newSegments;
			}

			/// <summary>
			/// Appends without routing; the index calls this directly for the front and back roots.
			/// </summary>
			public void AddLocal(ref Element element)
			{
				if (_segments == null)
					_segments = new Element[INITIAL_SIZE];
				else if (_count == _segments.Length)
					ReallocArray();
				_segments[_count++] = element;
			}

			/// <summary>
			/// Scans from the end and removes only the last entry equal in both box and value; a
			/// missing element leaves the list unchanged.
			/// </summary>
			public void RemoveLocal(ref Element element)
			{
				if (_segments == null) return;
				for (int i = _count - 1; i >= 0; --i)
				{
					if (_segments[i].Equals(element))
					{
						// Shifts the tail left one slot, e.g. with count 5 removing index 1 moves
						// 3 entries.
						Array.Copy(_segments, i + 1, _segments, i, _count - i - 1);
						--_count;
						break;
					}
				}
				// Releasing the array keeps IsEmpty accurate so the parent can prune this node.
				if (_count == 0) _segments = null;
			}

			/// <summary>
			/// The child's extent is the lower half of this node's, and it splits on the other
			/// axis.
			/// </summary>
			private void CreateFirstChild()
			{
				if (_horizontal)
					_firstChild = new Node(_west, _south, _east, _center, false);
				else
					_firstChild = new Node(_west, _south, _center, _north, true);
			}

			private void CreateSecondChild()
			{
				if (_horizontal)
					_secondChild = new Node(_west, _center, _east, _north, false);
				else
					_secondChild = new Node(_center, _south, _east, _north, true);
			}

			/// <summary>
			/// Local elements are tested one by one since they can sit anywhere along the split
			/// line; a child is visited only if the query overlaps that child's half.
			/// </summary>
			public void GetOverlapping(BoundingBox bbox, List<T> list)
			{
				if (_segments != null)
					GetLocalOverlapping(bbox, list);

				if (_horizontal)
				{
					if (_firstChild != null)
					{
						BoundingBox sb = new BoundingBox(_west, _south, _east, _center);
						if (bbox.Overlaps(sb))
							_firstChild.GetOverlapping(bbox, list);
					}
					if (_secondChild != null)
					{
						BoundingBox sb = new BoundingBox(_west, _center, _east, _north);
						if (bbox.Overlaps(sb))
							_secondChild.GetOverlapping(bbox, list);
					}
				}
				else
				{
					if (_firstChild != null)
					{
						BoundingBox sb = new BoundingBox(_west, _south, _center, _north);
						if (bbox.Overlaps(sb))
							_firstChild.GetOverlapping(bbox, list);
					}
					if (_secondChild != null)
					{
						BoundingBox sb = new BoundingBox(_center, _south, _east, _north);
						if (bbox.Overlaps(sb))
							_secondChild.GetOverlapping(bbox, list);
					}
				}
			}

			/// <summary>
			/// An element containing the query that lies in one child must fit inside that child's
			/// half, so a child is visited only when its half contains the query.
			/// </summary>
			public void GetContaining(BoundingBox bbox, List<T> list)
			{
				if (_segments != null)
					GetLocalContaining(bbox, list);

				if (_horizontal)
				{
					if (_firstChild != null)
					{
						BoundingBox sb = new BoundingBox(_west, _south, _east, _center);
						if (sb.Contains(bbox))
							_firstChild.GetContaining(bbox, list);
					}
					if (_secondChild != null)
					{
						BoundingBox sb = new BoundingBox(_west, _center, _east, _north);
						if (sb.Contains(bbox))
							_secondChild.GetContaining(bbox, list);
					}
				}
				else
				{
					if (_firstChild != null)
					{
						BoundingBox sb = new BoundingBox(_west, _south, _center, _north);
						if (sb.Contains(bbox))
							_firstChild.GetContaining(bbox, list);
					}
					if (_secondChild != null)
					{
						BoundingBox sb = new BoundingBox(_center, _south, _east, _north);
						if (sb.Contains(bbox))
							_secondChild.GetContaining(bbox, list);
					}
				}
			}

			/// <summary>
			/// Local elements cross the split line, so one can lie inside the query only if the
			/// query crosses it too; otherwise the local check is skipped. Nodes with west equal to
			/// east always check locally.
			/// </summary>
			public void GetContained(BoundingBox bbox, List<T> list)
			{
				if (_horizontal)
				{
					if (_segments != null && bbox.North >= _center && bbox.South <= _center)
						GetLocalContained(bbox, list);

					if (_firstChild != null)
					{
						BoundingBox sb = new BoundingBox(_west, _south, _east, _center);
						if (bbox.Overlaps(sb))
							_firstChild.GetContained(bbox, list);
					}
					if (_secondChild != null)
					{
						BoundingBox sb = new BoundingBox(_west, _center, _east, _north);
						if (bbox.Overlaps(sb))
							_secondChild.GetContained(bbox, list);
					}
				}
				else
				{
					if (_segments != null && (_west == _east || (bbox.East >= _center && bbox.West <= _center)))
						GetLocalContained(bbox, list);

					if (_firstChild != null)
					{
						BoundingBox sb = new BoundingBox(_west, _south, _center, _north);
						if (bbox.Overlaps(sb))
							_firstChild.GetContained(bbox, list);
					}
					if (_secondChild != null)
					{
						BoundingBox sb = new BoundingBox(_center, _south, _east, _north);
						if (bbox.Overlaps(sb))
							_secondChild.GetContained(bbox, list);
					}
				}
			}

			/// <summary>
			/// An exact match has the query's own box and so was routed as the query would be:
			/// local entries are checked only when the query touches the split line, a child only
			/// when its half holds the query.
			/// </summary>
			public void GetExactMatches(BoundingBox bbox, List<T> list)
			{
				if (_horizontal)
				{
					if (_segments != null && bbox.North >= _center && bbox.South <= _center)
						GetLocalExactMatches(bbox, list);

					if (_firstChild != null)
					{
						BoundingBox sb = new BoundingBox(_west, _south, _east, _center);
						if (sb.Contains(bbox))
							_firstChild.GetExactMatches(bbox, list);
					}
					if (_secondChild != null)
					{
						BoundingBox sb = new BoundingBox(_west, _center, _east, _north);
						if (sb.Contains(bbox))
							_secondChild.GetExactMatches(bbox, list);
					}
				}
				else
				{
					if (_segments != null && (_west == _east || (bbox.East >= _center && bbox.West <= _center)))
						GetLocalExactMatches(bbox, list);

					if (_firstChild != null)
					{
						BoundingBox sb = new BoundingBox(_west, _south, _center, _north);
						if (sb.Contains(bbox))
							_firstChild.GetExactMatches(bbox, list);
					}
					if (_secondChild != null)
					{
						BoundingBox sb = new BoundingBox(_center, _south, _east, _north);
						if (sb.Contains(bbox))
							_secondChild.GetExactMatches(bbox, list);
					}
				}
			}

			/// <summary>
			/// Appends to the caller's list without clearing it; results from several calls
			/// accumulate.
			/// </summary>
			private void GetLocalOverlapping(BoundingBox bbox, List<T> list)
			{
				for (int i = 0; i < _count; ++i)
					if (bbox.Overlaps(_segments[i].BoundingBox))
						list.Add(_segments[i].Value);
			}

			private void GetLocalContained(BoundingBox bbox, List<T> list)
			{
				for (int i = 0; i < _count; ++i)
					if (bbox.Contains(_segments[i].BoundingBox))
						list.Add(_segments[i].Value);
			}
			private void GetLocalContaining(BoundingBox bbox, List<T> list)
			{
				for (int i = 0; i < _count; ++i)
					if (_segments[i].BoundingBox.Contains(bbox))
						list.Add(_segments[i].Value);
			}

			private void GetLocalExactMatches(BoundingBox bbox, List<T> list)
			{
				for (int i = 0; i < _count; ++i)
					if (bbox.Equals(_segments[i].BoundingBox))
						list.Add(_segments[i].Value);
			}
		}

		/// <summary>
		/// Back and front keep flat lists for SmallerFromBack boxes and boxes spanning longitude 0;
		/// west and east are split trees for the remaining boxes.
		/// </summary>
		private Node _backNode;
		private Node _frontNode;
		private Node _westNode;
		private Node _eastNode;



		/// <summary>
		/// Setup a new empty index
		/// </summary>
		public GenericGeoIndex()
		{
			// Back and front have zero-width longitude extents, so Node.Remove keeps their
			// elements local; west and east start with a latitude split at 0.
			_backNode = new Node(180000000, -90000000, 180000000, 90000000, false);
			_frontNode = new Node(0, -90000000, 0, 90000000, false);
			_westNode = new Node(-180000000, -90000000, 0, 90000000, true);
			_eastNode = new Node(0, -90000000, 180000000, 90000000, true);
		}

		/// <summary>
		/// Returns true if no elements were inserted
		/// </summary>
		public bool IsEmpty
		{
			get { return _backNode.IsEmpty && _frontNode.IsEmpty && _westNode.IsEmpty && _eastNode.IsEmpty; }
		}

		/// <summary>
		/// Add an element to the index with the specified bounding box
		/// </summary>
		/// <param name="bbox">Bounding box to use</param>
		/// <param name="value">Element to add</param>
		public void Add(BoundingBox bbox, T value)
		{
			Element e = new Element(bbox, value);
			// SmallerFromBack is tested first, so such a box goes to the back root even if its
			// West and East bracket 0. A box with West exactly 0 goes to the front root, not east.
			if (bbox.SmallerFromBack)
			{
				_backNode.AddLocal(ref e);
			}
			else if (bbox.West <= 0 && bbox.East >= 0)
			{
				_frontNode.AddLocal(ref e);
			}
			else if (bbox.West > 0)
			{
				_eastNode.Add(ref e);
			}
			else
			{
				_westNode.Add(ref e);
			}
		}

		/// <summary>
		/// Remove an element from the index with the specified bounding box
		/// </summary>
		/// <param name="bbox">Bounding box to use</param>
		/// <param name="value">Element to remove</param>
		public void Remove(BoundingBox bbox, T value)
		{
			// Uses the same routing as Add, so the box must equal the one given on insertion.
			Element e = new Element(bbox, value);
			if (bbox.SmallerFromBack)
			{
				_backNode.Remove(ref e);
			}
			else if (bbox.West <= 0 && bbox.East >= 0)
			{
				_frontNode.Remove(ref e);
			}
			else if (bbox.West > 0)
			{
				_eastNode.Remove(ref e);
			}
			else
			{
				_westNode.Remove(ref e);
			}
		}
		
		/// <summary>
		/// Return the first element of the index
		/// </summary>
		/// <returns>First element</returns>
		public T GetFirst()
		{
			// Could be in any of the roots
			// Default traverse the tree in this order -> { front, back, west, east }
			// because the front contains more data
			if (!_frontNode.IsEmpty)
				return _frontNode.GetFirst();
			else if (!_backNode.IsEmpty)
				return _backNode.GetFirst();
			else if (!_westNode.IsEmpty)
				return _westNode.GetFirst();
			else if (!_eastNode.IsEmpty)
				return _eastNode.GetFirst();
			else
				throw new InvalidOperationException(); // Nothing found
		}

		/// <summary>
		/// Returns the elements that overlap the specified bounding box
		/// </summary>
		public void GetOverlapping(BoundingBox bbox, List<T> list)
		{
			// Front and back are always scanned since their lists are unsorted; each half tree is
			// entered only when the query overlaps its extent.
			_frontNode.GetOverlapping(bbox, list);
			_backNode.GetOverlapping(bbox, list);
			{
				BoundingBox sb = new BoundingBox(-180000000, -90000000, 0, 90000000);
				if (sb.Overlaps(bbox))
					_westNode.GetOverlapping(bbox, list);
			}
			{
				BoundingBox sb = new BoundingBox(0, -90000000, 180000000, 90000000);
				if (sb.Overlaps(bbox))
					_eastNode.GetOverlapping(bbox, list);
			}
		}

		/// <summary>
		/// Returns the elements completely containing the specified bounding box
		/// </summary>
		public void GetContaining(BoundingBox bbox, List<T> list)
		{
			// A half tree is entered only when its whole extent contains the query, since every
			// element stored there lies within it.
			_frontNode.GetContaining(bbox, list);
			_backNode.GetContaining(bbox, list);
			{

				BoundingBox sb = new BoundingBox(-180000000, -90000000, 0, 90000000);
				if (sb.Contains(bbox))
					_westNode.GetContaining(bbox, list);
			}
			{
				BoundingBox sb = new BoundingBox(0, -90000000, 180000000, 90000000);
				if (sb.Contains(bbox))
					_eastNode.GetContaining(bbox, list);
			}
		}

		/// <summary>
		/// Returns the elements completely contained inside the specified bounding box
		/// </summary>
		public void GetContained(BoundingBox bbox, List<T> list)
		{
			// A SmallerFromBack query checks only the back root, one spanning longitude 0 only the
			// front root, any other neither; both half trees are then searched whenever the query
			// overlaps them.
			if (bbox.SmallerFromBack)
			{
				_backNode.GetContained(bbox, list);
			}
			else if (bbox.West <= 0 && bbox.East >= 0)
			{
				_frontNode.GetContained(bbox, list);
			}
			{

				BoundingBox sb = new BoundingBox(-180000000, -90000000, 0, 90000000);
				if (sb.Overlaps(bbox))
					_westNode.GetContained(bbox, list);
			}
			{
				BoundingBox sb = new BoundingBox(0, -90000000, 180000000, 90000000);
				if (sb.Overlaps(bbox))
					_eastNode.GetContained(bbox, list);
			}
		}

		/// <summary>
		/// Returns the elements that exactly match the specified bounding box
		/// </summary>
		public void GetExactMatches(BoundingBox bbox, List<T> list)
		{
			// An exact match was stored under this same routing, so only one root is searched.
			if (bbox.SmallerFromBack)
			{
				_backNode.GetExactMatches(bbox, list);
			}
			else if (bbox.West <= 0 && bbox.East >= 0)
			{
				_frontNode.GetExactMatches(bbox, list);
			}
			else if (bbox.West > 0)
			{
				_eastNode.GetExactMatches(bbox, list);
			}
			else
			{
				_westNode.GetExactMatches(bbox, list);
			}
		}
	}
}
