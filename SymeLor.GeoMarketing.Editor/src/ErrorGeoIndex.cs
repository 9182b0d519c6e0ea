/*
 * A spatial index of ErrorGeoIndexElement values, keyed by their bounding boxes. It answers
 * queries for elements starting at a point, overlapping a box, containing a box, contained in a
 * box or matching a box exactly. Four root nodes share the work: one holds boxes that report
 * SmallerFromBack, one holds boxes crossing 0 as flat lists, and two binary trees cover the west
 * and east halves. Each tree node splits its region alternately at its horizontal and vertical
 * center, keeps the elements that cross that line and passes the rest to a child it creates on
 * demand. Every query appends to the caller's list without clearing it.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using System.Drawing;

namespace SymeLor.GeoMarketing.Editor
{
	internal class ErrorGeoIndex
	{
		/// <summary>
		/// The back and front nodes are only ever filled through AddLocal, so they never get
		/// children and their queries look only at their own lists.
		/// </summary>
		private ErrorGeoIndex.Node _backNode;
		private ErrorGeoIndex.Node _frontNode;
		private ErrorGeoIndex.Node _westNode;
		private ErrorGeoIndex.Node _eastNode;
		
		public ErrorGeoIndex()
		{
			// Back and front are vertical nodes whose west equals east, so Node.Remove treats them
			// as plain lists; west and east split horizontally first.
			_backNode = new Node(180000000, -90000000, 180000000, 90000000, false);
			_frontNode = new Node(0, -90000000, 0, 90000000, false);
			_westNode = new Node(-180000000, -90000000, 0, 90000000, true);
			_eastNode = new Node(0, -90000000, 180000000, 90000000, true);
		}

		public bool IsEmpty
		{
			get
			{
				return _backNode.IsEmpty && _frontNode.IsEmpty && _westNode.IsEmpty && _eastNode.IsEmpty;
			}
		}

		public int Count
		{
			get
			{
				return _backNode.Count + _frontNode.Count + _westNode.Count + _eastNode.Count;
			}
		}

		/// <summary>
		/// Routing example: West=-5, East=5 goes to the front node; West=10, East=20 goes to the
		/// east tree; West=-20, East=-10 goes to the west tree. A box with East exactly 0 still
		/// goes to the front node because the test is inclusive.
		/// </summary>
		public void Add(ErrorGeoIndexElement element)
		{
			BoundingBox bbox = element.BoundingBox;
			if(bbox.SmallerFromBack)
			{
				_backNode.AddLocal(ref element);
			}
			else if (bbox.West <= 0 && bbox.East >= 0)
			{
				_frontNode.AddLocal(ref element);
			}
			else if (bbox.West > 0)
			{
				_eastNode.Add(ref element);
			}
			else
			{
				_westNode.Add(ref element);
			}
		}

		/// <summary>
		/// Uses the same tests as Add so the element is looked for where it was stored; this
		/// assumes the element is present and its bounding box has not changed since it was added.
		/// </summary>
		public void Remove(ErrorGeoIndexElement element)
		{
			BoundingBox bbox = element.BoundingBox;
			if (bbox.SmallerFromBack)
			{
				_backNode.Remove(ref element);
			}
			else if (bbox.West <= 0 && bbox.East >= 0)
			{
				_frontNode.Remove(ref element);
			}
			else if (bbox.West > 0)
			{
				_eastNode.Remove(ref element);
			}
			else
			{
				_westNode.Remove(ref element);
			}
		}

		/// <summary>
		/// Searches front, back, west and east in that order, and within a node its own list before
		/// its children; throws InvalidOperationException when the whole index is empty.
		/// </summary>
		public ErrorGeoIndexElement GetFirst()
		{
			if (!_frontNode.IsEmpty)
				return _frontNode.GetFirst();
			if (!_backNode.IsEmpty)
				return _backNode.GetFirst();
			if (!_westNode.IsEmpty)
				return _westNode.GetFirst();
			if (!_eastNode.IsEmpty)
				return _eastNode.GetFirst();
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Front and back hold elements of any extent, so they are always searched; a half tree is
		/// entered only when its region contains the point.
		/// </summary>
		public void GetStartingAt(Point p, List<ErrorGeoIndexElement> list)
		{
			_frontNode.GetStartingAt(p, list);
			_backNode.GetStartingAt(p, list);
			BoundingBox westNodeBBox = new BoundingBox(-180000000, -90000000, 0, 90000000);
			if (westNodeBBox.Contains(p))
				_westNode.GetStartingAt(p, list);
			BoundingBox eastNodeBBox = new BoundingBox(0, -90000000, 180000000, 90000000);
			if(eastNodeBBox.Contains(p))
				_eastNode.GetStartingAt(p, list);
		}

		public void GetOverlapping(BoundingBox bbox, List<ErrorGeoIndexElement> list)
		{
			_frontNode.GetOverlapping(bbox, list);
			_backNode.GetOverlapping(bbox, list);
			BoundingBox westNodeBBox = new BoundingBox(-180000000, -90000000, 0, 90000000);
			if (westNodeBBox.Overlaps(bbox))
				_westNode.GetOverlapping(bbox, list);
			BoundingBox eastNodeBBox = new BoundingBox(0, -90000000, 180000000, 90000000);
			if (eastNodeBBox.Overlaps(bbox))
				_eastNode.GetOverlapping(bbox, list);
		}

		/// <summary>
		/// A tree element lies inside its half, so it can contain the query box only if that half
		/// contains the box; other halves are skipped.
		/// </summary>
		public void GetContaining(BoundingBox bbox, List<ErrorGeoIndexElement> list)
		{
			_frontNode.GetContaining(bbox, list);
			_backNode.GetContaining(bbox, list);
			BoundingBox westNodeBBox = new BoundingBox(-180000000, -90000000, 0, 90000000);
			if (westNodeBBox.Contains(bbox))
				_westNode.GetContaining(bbox, list);
			BoundingBox eastNodeBBox = new BoundingBox(0, -90000000, 180000000, 90000000);
			if (eastNodeBBox.Contains(bbox))
				_eastNode.GetContaining(bbox, list);
		}

		/// <summary>
		/// Front and back elements cross their dividing test, so a box can contain one of them only
		/// if it passes the same test; this is why just one of them is searched. A tree element can
		/// lie inside the query only where the query overlaps that tree's half.
		/// </summary>
		public void GetContained(BoundingBox bbox, List<ErrorGeoIndexElement> list)
		{
			if (bbox.SmallerFromBack)
				_backNode.GetContained(bbox, list);
			else if (bbox.West <= 0 && bbox.East >= 0)
				_frontNode.GetContained(bbox, list);

			BoundingBox westNodeBBox = new BoundingBox(-180000000, -90000000, 0, 90000000);
			if (westNodeBBox.Overlaps(bbox))
				_westNode.GetContained(bbox, list);
			BoundingBox eastNodeBBox = new BoundingBox(0, -90000000, 180000000, 90000000);
			if (eastNodeBBox.Overlaps(bbox))
				_eastNode.GetContained(bbox, list);
		}

		public void GetExactMatches(BoundingBox bbox, List<ErrorGeoIndexElement> list)
		{
			//no need to invoke functions of other nodes, because nodes do not really overlap
			if(bbox.SmallerFromBack)
				_backNode.GetExactMatches(bbox, list);
			else if (bbox.West <= 0 && bbox.East >= 0)
				_frontNode.GetExactMatches(bbox, list);
			else if (bbox.West > 0)
				_eastNode.GetExactMatches(bbox, list);
			else
				_westNode.GetExactMatches(bbox, list);
		}

		#region Private classes

		/// <summary>
		/// Node of a binary space split: it stores elements whose box crosses _center and sends
		/// each other element to the child on its side. Children split in the other direction, so
		/// levels alternate between latitude and longitude splits.
		/// </summary>
		private class Node
		{
			private const int INITIAL_SIZE = 4;

			private int _west, _south, _east, _north;
			private bool _horizontal;
			/// <summary>
			/// Split line: the middle latitude for horizontal nodes, the middle longitude for
			/// vertical ones. Integer division truncates toward zero.
			/// </summary>
			private int _center;

			/// <summary>
			/// Own elements in the first _count slots; it is null exactly when _count is 0, which
			/// IsEmpty relies on.
			/// </summary>
			private ErrorGeoIndexElement[] _segments;
			private int _count;

			/// <summary>
			/// Children are created by Add only when needed and dropped by Remove once empty.
			/// </summary>
			private ErrorGeoIndex.Node _firstChild;
			private ErrorGeoIndex.Node _secondChild;

			public Node(int west, int south, int east, int north, bool horizontalDivision)
			{
				_west = west;
				_south = south;
				_east = east;
				_north = north;
				_horizontal = horizontalDivision;
				if (_horizontal)
				{
					// Example: the west root has south -90000000 and north 90000000, so _center is
					// 0; its first child, spanning longitudes -180000000 to 0, gets _center
					// -90000000.
					_center = (_north + _south) / 2;
				}
				else
				{
					_center = (_west + _east) / 2;
				}
				_segments = null;
				_count = 0;

				_firstChild = _secondChild = null;
			}

			public bool IsEmpty
			{
				get
				{
					return _segments == null && _firstChild == null && _secondChild == null;
				}
			}

			public int Count
			{
				get
				{
					int count = _count;
					if (_firstChild != null)
					{
						count += _firstChild.Count;
					}
					if (_secondChild != null)
					{
						count += _secondChild.Count;
					}
					return count;
				}
			}

			/// <summary>
			/// An element touching the center line is kept here because both comparisons are
			/// inclusive; only boxes strictly below or strictly above it (left or right for
			/// vertical nodes) go down.
			/// </summary>
			public void Add(ref ErrorGeoIndexElement element)
			{
				if (_horizontal)
				{
					if (element.BoundingBox.North >= _center && element.BoundingBox.South <= _center)
					{
						this.AddLocal(ref element);
					}
					else if (element.BoundingBox.North < _center)
					{
						if (_firstChild == null)
						{
							CreateFirstChild();
						}
						_firstChild.Add(ref element);
					}
					else
					{
						if (_secondChild == null)
						{
							CreateSecondChild();
						}
						_secondChild.Add(ref element);
					}
				}
				else //vertical node
				{
					// A zero-width vertical node has nothing to split, so every element stays
					// local.
					if(_west == _east)
					{
						AddLocal(ref element);
					}
					else if (element.BoundingBox.East >= _center && element.BoundingBox.West <= _center)
					{
						this.AddLocal(ref element);
					}
					else if (element.BoundingBox.East < _center)
					{
						if (_firstChild == null)
						{
							CreateFirstChild();
						}
						_firstChild.Add(ref element);
					}
					else
					{
						if (_secondChild == null)
						{
							CreateSecondChild();
						}
						_secondChild.Add(ref element);
					}
				}
			}

			/// <summary>
			/// Mirrors the branch choice of Add so the descent reaches the node that stored the
			/// element. An emptied child is dropped so that IsEmpty and GetFirst stay accurate.
			/// </summary>
			public void Remove(ref ErrorGeoIndexElement element)
			{
				if (_horizontal)
				{
					if (element.BoundingBox.North >= _center && element.BoundingBox.South <= _center)
					{
						this.RemoveLocal(ref element);
					}
					else if (element.BoundingBox.North < _center)
					{
						_firstChild.Remove(ref element);
						if (_firstChild.IsEmpty)
						{
							_firstChild = null;
						}
					}
					else
					{
						_secondChild.Remove(ref element);
						if (_secondChild.IsEmpty)
						{
							_secondChild = null;
						}
					}
				}
				else
				{
					if(_west == _east)
					{
						RemoveLocal(ref element);
					}
					else if(element.BoundingBox.East >= _center && element.BoundingBox.West <= _center)
					{
						this.RemoveLocal(ref element);
					}
					else if (element.BoundingBox.East < _center)
					{
						_firstChild.Remove(ref element);
						if (_firstChild.IsEmpty)
						{
							_firstChild = null;
						}
					}
					else
					{
						_secondChild.Remove(ref element);
						if (_secondChild.IsEmpty)
						{
							_secondChild = null;
						}
					}
				}
			}

			/// <summary>
			/// Returns a stored element without removing it: the oldest local one first, otherwise
			/// it descends into the first child and then the second. Throws when the subtree holds
			/// nothing.
			/// </summary>
			public ErrorGeoIndexElement GetFirst()
			{
				if (_count > 0)
					return _segments[0];
				if (_firstChild != null)
					return _firstChild.GetFirst();
				if (_secondChild != null)
					return _secondChild.GetFirst();
				throw new InvalidOperationException();
			}

			/// <summary>
			/// Doubles capacity, so a list grows 4, 8, 16 and so on, and appends cost constant time
			/// on average.
			/// </summary>
			private void ReallocArray()
			{
				ErrorGeoIndexElement[] newArr = new ErrorGeoIndexElement[2 * _segments.Length];
				Array.Copy(_segments, newArr, _segments.Length);
				_segments = newArr;
			}

			/// <summary>
			/// The array is allocated on the first insert, not in the constructor, which keeps
			/// empty nodes cheap and keeps the null-means-empty rule.
			/// </summary>
			public void AddLocal(ref ErrorGeoIndexElement element)
			{
				if (_segments == null)
				{
					_segments = new ErrorGeoIndexElement[INITIAL_SIZE];
				}
				else if (_count == _segments.Length)
				{
					ReallocArray();
				}
				_segments[_count++] = element;
			}

			/// <summary>
			/// Removes at most one element equal by Equals, so a duplicate added twice needs two
			/// removals.
			/// </summary>
			public void RemoveLocal(ref ErrorGeoIndexElement element)
			{
				if (_segments == null)
				{
					return;
				}
				// Scans from the end, so among equal entries the most recently added one is
				// removed. The Array.Copy shifts the later entries left to keep the list
				// contiguous and in order.
				for (int i = _count - 1; i >= 0; i--)
				{
					if(_segments[i].Equals(element))
					{
						Array.Copy(_segments, i + 1, _segments, i, _count - i - 1);
						_count--;
						break;
					}
				}
				// Resetting to null restores the invariant that IsEmpty checks.
				if (_count == 0)
				{
					_segments = null;
				}
			}

			/// <summary>
			/// A horizontal node's first child is the southern half below _center; a vertical
			/// node's is the western half left of _center.
			/// </summary>
			private void CreateFirstChild()
			{
				if (_horizontal)
				{
					_firstChild = new Node(_west, _south, _east, _center, false);
				}
				else
				{
					_firstChild = new Node(_west, _south, _center, _north, true);
				}
			}

			private void CreateSecondChild()
			{
				if (_horizontal)
				{
					_secondChild = new Node(_west, _center, _east, _north, false);
				}
				else
				{
					_secondChild = new Node(_center, _south, _east, _north, true);
				}
			}

			/// <summary>
			/// Children are skipped when their region does not contain the point, since their
			/// elements lie inside that region.
			/// </summary>
			public void GetStartingAt(Point p, List<ErrorGeoIndexElement> list)
			{
				if (_segments != null)
				{
					GetLocalStartingAt(p, list);
				}

				if (_horizontal)
				{
					if (_firstChild != null)
					{
						BoundingBox fcBBox = new BoundingBox(_west, _south, _east, _center);
						if (fcBBox.Contains(p))
						{
							_firstChild.GetStartingAt(p, list);
						}
					}
					if (_secondChild != null)
					{
						BoundingBox scBBox = new BoundingBox(_west, _center, _east, _north);
						if (scBBox.Contains(p))
						{
							_secondChild.GetStartingAt(p, list);
						}
					}
				}
				else
				{
					if (_firstChild != null)
					{
						BoundingBox fcBBox = new BoundingBox(_west, _south, _center, _north);
						if (fcBBox.Contains(p))
						{
							_firstChild.GetStartingAt(p, list);
						}
					}
					if (_secondChild != null)
					{
						BoundingBox scBBox = new BoundingBox(_center, _south, _east, _north);
						if (scBBox.Contains(p))
						{
							_secondChild.GetStartingAt(p, list);
						}
					}
				}
			}

			/// <summary>
			/// Every local element is tested because local boxes can extend anywhere across the
			/// split line; children are visited only if their region overlaps the query.
			/// </summary>
			public void GetOverlapping(BoundingBox bbox, List<ErrorGeoIndexElement> list)
			{
				if (_segments != null)
				{
					GetLocalOverlapping(bbox, list);
				}

				if (_horizontal)
				{
					if (_firstChild != null)
					{
						BoundingBox fcBBox = new BoundingBox(_west, _south, _east, _center);
						if (bbox.Overlaps(fcBBox))
						{
							_firstChild.GetOverlapping(bbox, list);
						}
					}
					if (_secondChild != null)
					{
						BoundingBox scBBox = new BoundingBox(_west, _center, _east, _north);
						if (bbox.Overlaps(scBBox))
						{
							_secondChild.GetOverlapping(bbox, list);
						}
					}
				}
				else
				{
					if (_firstChild != null)
					{
						BoundingBox fcBBox = new BoundingBox(_west, _south, _center, _north);
						if (bbox.Overlaps(fcBBox))
						{
							_firstChild.GetOverlapping(bbox, list);
						}
					}
					if (_secondChild != null)
					{
						BoundingBox scBBox = new BoundingBox(_center, _south, _east, _north);
						if (bbox.Overlaps(scBBox))
						{
							_secondChild.GetOverlapping(bbox, list);
						}
					}
				}
			}

			public void GetContaining(BoundingBox bbox, List<ErrorGeoIndexElement> list)
			{
				if (_segments != null)
				{
					GetLocalContaining(bbox, list);
				}

				if (_horizontal)
				{
					if (_firstChild != null)
					{
						BoundingBox fcBBox = new BoundingBox(_west, _south, _east, _center);
						if (fcBBox.Contains(bbox))
						{
							_firstChild.GetContaining(bbox, list);
						}
					}
					if (_secondChild != null)
					{
						BoundingBox scBBox = new BoundingBox(_west, _center, _east, _north);
						if (scBBox.Contains(bbox))
						{
							_secondChild.GetContaining(bbox, list);
						}
					}
				}
				else
				{
					if (_firstChild != null)
					{
						BoundingBox fcBBox = new BoundingBox(_west, _south, _center, _north);
						if (fcBBox.Contains(bbox))
						{
							_firstChild.GetContaining(bbox, list);
						}
					}
					if (_secondChild != null)
					{
						BoundingBox scBBox = new BoundingBox(_center, _south, _east, _north);
						if (scBBox.Contains(bbox))
						{
							_secondChild.GetContaining(bbox, list);
						}
					}
				}
			}

			/// <summary>
			/// Local elements cross _center, so one can lie inside the query only if the query
			/// crosses _center too; otherwise the local scan is skipped. Degenerate vertical nodes
			/// always scan.
			/// </summary>
			public void GetContained(BoundingBox bbox, List<ErrorGeoIndexElement> list)
			{
				if (_horizontal)
				{
					if (_segments != null && bbox.North >= _center && bbox.South <= _center)
					{
						GetLocalContained(bbox, list);
					}
					if (_firstChild != null)
					{
						BoundingBox fcBBox = new BoundingBox(_west, _south, _east, _center);
						if (bbox.Overlaps(fcBBox))
						{
							_firstChild.GetContained(bbox, list);
						}
					}
					if (_secondChild != null)
					{
						BoundingBox scBBox = new BoundingBox(_west, _center, _east, _north);
						if (bbox.Overlaps(scBBox))
						{
							_secondChild.GetContained(bbox, list);
						}
					}
				}
				else
				{
					if (_segments != null && (_west == _east || (bbox.East >= _center && bbox.West <= _center)))
					{
						GetLocalContained(bbox, list);
					}
					if (_firstChild != null)
					{
						BoundingBox fcBBox = new BoundingBox(_west, _south, _center, _north);
						if (bbox.Overlaps(fcBBox))
						{
							_firstChild.GetContained(bbox, list);
						}
					}
					if (_secondChild != null)
					{
						BoundingBox scBBox = new BoundingBox(_center, _south, _east, _north);
						if (bbox.Overlaps(scBBox))
						{
							_secondChild.GetContained(bbox, list);
						}
					}
				}
			}

			/// <summary>
			/// An equal box would have been stored here only if it crosses _center, and in a child
			/// only if that child's region contains it, so at most one path is followed.
			/// </summary>
			public void GetExactMatches(BoundingBox bbox, List<ErrorGeoIndexElement> list)
			{
				if (_horizontal)
				{
					if (_segments != null && bbox.North >= _center && bbox.South <= _center)
					{
						GetLocalExactMatches(bbox, list);
					}
					if (_firstChild != null)
					{
						BoundingBox fcBBox = new BoundingBox(_west, _south, _east, _center);
						if (fcBBox.Contains(bbox))
						{
							_firstChild.GetExactMatches(bbox, list);
						}
					}
					if (_secondChild != null)
					{
						BoundingBox scBBox = new BoundingBox(_west, _center, _east, _north);
						if (scBBox.Contains(bbox))
						{
							_secondChild.GetExactMatches(bbox, list);
						}
					}
				}
				else
				{
					if (_segments != null && (_west == _east || (bbox.East >= _center && bbox.West <= _center)))
					{
						GetLocalExactMatches(bbox, list);
					}
					if (_firstChild != null)
					{
						BoundingBox fcBBox = new BoundingBox(_west, _south, _center, _north);
						if (fcBBox.Contains(bbox))
						{
							_firstChild.GetExactMatches(bbox, list);
						}
					}
					if (_secondChild != null)
					{
						BoundingBox scBBox = new BoundingBox(_center, _south, _east, _north);
						if (scBBox.Contains(bbox))
						{
							_secondChild.GetExactMatches(bbox, list);
						}
					}
				}
			}

			/// <summary>
			/// Compares each element's P with the point by Equals and adds every match.
			/// </summary>
			private void GetLocalStartingAt(Point p, List<ErrorGeoIndexElement> list)
			{
				for (int i = 0; i < _count; i++)
				{
					if (_segments[i].P.Equals(p))
					{
						list.Add(_segments[i]);
					}
				}
			}

			private void GetLocalOverlapping(BoundingBox bbox, List<ErrorGeoIndexElement> list)
			{
				for (int i = 0; i < _count; i++)
				{
					if (bbox.Overlaps(_segments[i].BoundingBox))
					{
						list.Add(_segments[i]);
					}
				}
			}

			private void GetLocalContained(BoundingBox bbox, List<ErrorGeoIndexElement> list)
			{
				for (int i = 0; i < _count; i++)
				{
					if (bbox.Contains(_segments[i].BoundingBox))
					{
						list.Add(_segments[i]);
					}
				}
			}

			private void GetLocalContaining(BoundingBox bbox, List<ErrorGeoIndexElement> list)
			{
				for (int i = 0; i < _count; i++)
				{
					if (_segments[i].BoundingBox.Contains(bbox))
					{
						list.Add(_segments[i]);
					}
				}
			}

			private void GetLocalExactMatches(BoundingBox bbox, List<ErrorGeoIndexElement> list)
			{
				for (int i = 0; i < _count; i++)
				{
					if (bbox.Equals(_segments[i].BoundingBox))
					{
						list.Add(_segments[i]);
					}
				}
			}

		}

		#endregion
	}
}
