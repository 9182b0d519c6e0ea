/*
 * Stores values keyed by integer rectangles in a binary space-partition tree and answers overlap,
 * containment and exact-match queries. Generic2DIndex owns one root Node with fixed bounds. Each
 * Node splits its region at the midpoint of one axis, and its children split on the other axis, so
 * the direction alternates with depth. An element is kept at the first node on the way down whose
 * center line its box touches, or at a node too small to split, so every element stored in a child
 * lies within that child's half. Queries walk down from the root, test the elements stored at each
 * node and skip children whose region cannot hold a match. Nodes and their arrays are created on
 * first insert and dropped on removal once empty.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces {
	public class Generic2DIndex<T> {

		/// <summary>
		/// Pairs a value with the rectangle it was inserted under; RemoveLocal finds an entry by
		/// comparing both fields through the struct's default Equals.
		/// </summary>
		private struct Element {
			public RECTANGLE BoundingBox;
			public T Value;

			public Element(RECTANGLE bbox, T v) {
				this.BoundingBox = bbox;
				this.Value = v;
			}
		}

		/// <summary>
		/// A region of the plane plus the elements stored at it. When _horizontal is true, _center
		/// is a y value separating the lower first child from the upper second child; otherwise it
		/// is an x value separating the left first child from the right second child.
		/// </summary>
		class Node {
			const int INITIAL_SIZE = 4;

			int _left;
			int _bottom;
			int _right;
			int _top;

			bool _horizontal;
			/// <summary>
			/// Split coordinate on this node's own axis, fixed at construction.
			/// </summary>
			int _center;
			/// <summary>
			/// Elements stored at this node, in insertion order; null whenever none are stored,
			/// which IsEmpty relies on.
			/// </summary>
			Element [] _segments;
			/// <summary>
			/// Number of used slots in _segments; slots beyond it are not part of the node.
			/// </summary>
			int _count;

			Node _firstChild;
			Node _secondChild;

			public Node(int left, int bottom, int right, int top, bool horizontalDivision) {
				_left = left;
				_bottom = bottom;
				_right = right;
				_top = top;
				_horizontal = horizontalDivision;
				if (_horizontal) {
					// The sum is taken in long so that adding two int edges cannot overflow. For
					// the root, (1073741823 + -1073741824) / 2 truncates toward zero, giving a
					// center of 0.
					_center = (int)(((long)_top + (long)_bottom) / 2L);
				} else {
					_center = (int)(((long)left + (long)_right) / 2L);
				}
				_segments = null;
				_count = 0;
				_firstChild = _secondChild = null;
			}

			/// <summary>
			/// True only when nothing is stored here and both children have been pruned; Remove
			/// uses it to drop empty children.
			/// </summary>
			public bool IsEmpty { get { return (_segments == null) && (_firstChild == null) && (_secondChild == null); } }

			/// <summary>
			/// Recursive total over the whole subtree; it visits every node, so its cost grows with
			/// the node count.
			/// </summary>
			public int Count {
				get {
					int res = _count;
					if (_firstChild != null) {
						res += _firstChild.Count;
					}
					if (_secondChild != null) {
						res += _secondChild.Count;
					}
					return res;
				}
			}

			/// <summary>
			/// An element stays here if the node is too small to split or its box touches the
			/// center line, where an edge equal to the center counts as touching. Otherwise it goes
			/// to the child on the side it lies wholly within, and that child is created on first
			/// use. Example at the root, center 0: a box from Bottom -10 to Top 10 stays at the
			/// root, while a box from Bottom 5 to Top 20 goes to the second (upper) child.
			/// </summary>
			public void Add(ref Element element) {
				if (_horizontal) {
					if (TooSmall() || (element.BoundingBox.Top >= _center && element.BoundingBox.Bottom <= _center)) {
						AddLocal(ref element);
					} else if (element.BoundingBox.Top < _center) {
						if (_firstChild == null) {
							CreateFirstChild();
						}
						_firstChild.Add(ref element);
					} else {
						if (_secondChild == null) {
							CreateSecondChild();
						}
						_secondChild.Add(ref element);
					}
				} else {
					if (TooSmall() || (element.BoundingBox.Right >= _center && element.BoundingBox.Left <= _center)) {
						AddLocal(ref element);
					} else if (element.BoundingBox.Right < _center) {
						if (_firstChild == null) {
							CreateFirstChild();
						}
						_firstChild.Add(ref element);
					} else {
						if (_secondChild == null) {
							CreateSecondChild();
						}
						_secondChild.Add(ref element);
					}
				}
			}

			/// <summary>
			/// Subdivision stops once the span on this node's split axis is under 5, so every
			/// element reaching such a node is stored here wherever it lies.
			/// </summary>
			bool TooSmall() {
				if (_horizontal) {
					return (_top - _bottom) < 5;
				} else {
					return (_right - _left) < 5;
				}
			}

			/// <summary>
			/// Retraces the path Add took, so the rectangle must equal the one given when adding.
			/// Children left empty afterwards are discarded so empty branches do not linger.
			/// </summary>
			public void Remove(ref Element element) {
				if (_horizontal) {
					if (TooSmall() || (element.BoundingBox.Top >= _center && element.BoundingBox.Bottom <= _center)) {
						RemoveLocal(ref element);
					} else if (element.BoundingBox.Top < _center) {
						_firstChild.Remove(ref element);
						if (_firstChild.IsEmpty) {
							_firstChild = null;
						}
					} else {
						_secondChild.Remove(ref element);
						if (_secondChild.IsEmpty) {
							_secondChild = null;
						}
					}
				} else {
					if (TooSmall() || (element.BoundingBox.Right >= _center && element.BoundingBox.Left <= _center)) {
						RemoveLocal(ref element);
					} else if (element.BoundingBox.Right < _center) {
						_firstChild.Remove(ref element);
						if (_firstChild.IsEmpty) {
							_firstChild = null;
						}
					} else {
						_secondChild.Remove(ref element);
						if (_secondChild.IsEmpty) {
							_secondChild = null;
						}
					}
				}

			}

			/// <summary>
			/// Depth-first: returns the earliest remaining element stored at this node before
			/// looking into the first and then the second child. It throws
			/// InvalidOperationException only when the subtree holds nothing.
			/// </summary>
			public T GetFirst() {
				if (_count > 0) {
					return _segments[0].Value;
				}
				if (_firstChild != null) {
					return _firstChild.GetFirst();
				}
				if (_secondChild != null) {
					return _secondChild.GetFirst();
				}

				throw new InvalidOperationException();
			}

			/// <summary>
			/// Doubles the capacity, so a node's array grows 4, 8, 16 and so on and appends stay
			/// cheap on average.
			/// </summary>
			void ReallocArray() {
				var newSegs = new Element[_segments.Length * 2];
				Array.Copy(_segments, newSegs, _segments.Length);
				_segments = newSegs;
			}

			/// <summary>
			/// Appends at _count and allocates the first array only on the first insert.
			/// </summary>
			public void AddLocal(ref Element element) {
				if (_segments == null) {
					_segments = new Element[INITIAL_SIZE];
				} else if (_count == _segments.Length) {
					ReallocArray();
				}
				_segments[_count++] = element;
			}

			/// <summary>
			/// Scans from the end and removes only the last matching entry, shifting later entries
			/// left to keep their order; an element added twice needs two removals. A missing
			/// element leaves the node unchanged. When the count reaches zero the array is released
			/// so IsEmpty can become true.
			/// </summary>
			public void RemoveLocal(ref Element element) {
				if (_segments == null) {
					return;
				}
				for (int i = _count - 1; i >= 0; i--) {
					if (_segments[i].Equals(element)) {
						Array.Copy(_segments, i + 1, _segments, i, _count - i - 1);
						_count--;
						break;
					}
				}
				if (_count == 0) {
					_segments = null;
				}
			}

			/// <summary>
			/// The first child covers the half below the center (horizontal split) or left of it
			/// (vertical split) and uses the opposite split direction.
			/// </summary>
			void CreateFirstChild() {
				if (_horizontal) {
					_firstChild = new Node(_left, _bottom, _right, _center, false);
				} else {
					_firstChild = new Node(_left, _bottom, _center, _top, true);
				}
			}

			/// <summary>
			/// The second child covers the half above or right of the center; the center line
			/// itself also bounds the first child's region.
			/// </summary>
			void CreateSecondChild() {
				if (_horizontal) {
					_secondChild = new Node(_left, _center, _right, _top, false);
				} else {
					_secondChild = new Node(_center, _bottom, _right, _top, true);
				}
			}

			/// <summary>
			/// Appends every element whose box overlaps the query, in visit order. The list is not
			/// cleared, so results add to whatever the caller passed in. A child is entered only if
			/// its region overlaps the query, since its elements lie inside that region.
			/// </summary>
			public void GetOverlapping(RECTANGLE bbox, List<T> list) {
				if (_segments != null) {
					GetLocalOverlapping(bbox, list);
				}
				if (_horizontal) {
					if (_firstChild != null) {
						// RECTANGLE is built here with the upper edge listed before the lower one,
						// the reverse of the Node constructor's order.
						var firstChildBounds = new RECTANGLE(_left, _center, _right, _bottom);
						if (bbox.OverlapsL(firstChildBounds)) {
							_firstChild.GetOverlapping(bbox, list);
						}
					}
					if (_secondChild != null) {
						var secondChildBounds = new RECTANGLE(_left, _top, _right, _center);
						if (bbox.OverlapsL(secondChildBounds)) {
							_secondChild.GetOverlapping(bbox, list);
						}
					}
				} else {
					if (_firstChild != null) {
						var firstChildBounds = new RECTANGLE(_left, _top, _center, _bottom);
						if (bbox.OverlapsL(firstChildBounds)) {
							_firstChild.GetOverlapping(bbox, list);
						}
					}
					if (_secondChild != null) {
						var secondChildBounds = new RECTANGLE(_center, _top, _right, _bottom);
						if (bbox.OverlapsL(secondChildBounds)) {
							_secondChild.GetOverlapping(bbox, list);
						}
					}
				}
			}

			/// <summary>
			/// Collects elements whose own box passes IsRectInsideL(query). A child is entered only
			/// when its region passes the same test, which suffices because any element stored in a
			/// child lies within that child's region.
			/// </summary>
			public void GetContaining(RECTANGLE bbox, List<T> list) {
				if (_segments != null) {
					GetLocalContaining(bbox, list);
				}
				if (_horizontal) {
					if (_firstChild != null) {
						var firstChildBounds = new RECTANGLE(_left, _center, _right, _bottom);
						if (firstChildBounds.IsRectInsideL(bbox)) {
							_firstChild.GetContaining(bbox, list);
						}
					}
					if (_secondChild != null) {
						var secondChildBounds = new RECTANGLE(_left, _top, _right, _center);
						if (secondChildBounds.IsRectInsideL(bbox)) {
							_secondChild.GetContaining(bbox, list);
						}
					}
				} else {
					if (_firstChild != null) {
						var firstChildBounds = new RECTANGLE(_left, _top, _center, _bottom);
						if (firstChildBounds.IsRectInsideL(bbox)) {
							_firstChild.GetContaining(bbox, list);
						}
					}
					if (_secondChild != null) {
						var secondChildBounds = new RECTANGLE(_center, _top, _right, _bottom);
						if (secondChildBounds.IsRectInsideL(bbox)) {
							_secondChild.GetContaining(bbox, list);
						}
					}
				}
			}

			/// <summary>
			/// Elements stored here, except at too-small nodes, straddle this node's center line,
			/// so one lying inside the query forces the query to straddle it too. When the query
			/// lies wholly on one side, the local scan is therefore skipped. Children are still
			/// entered whenever their region overlaps the query.
			/// </summary>
			public void GetContained(RECTANGLE bbox, List<T> list) {
				if (_horizontal) {
					if (_segments != null) {
						if (TooSmall() || (bbox.Top >= _center && bbox.Bottom <= _center)) {
							GetLocalContained(bbox, list);
						}
					}
					if (_firstChild != null) {
						var firstChildBounds = new RECTANGLE(_left, _center, _right, _bottom);
						if (bbox.OverlapsL(firstChildBounds)) {
							_firstChild.GetContained(bbox, list);
						}
					}
					if (_secondChild != null) {
						var secondChildBounds = new RECTANGLE(_left, _top, _right, _center);
						if (bbox.OverlapsL(secondChildBounds)) {
							_secondChild.GetContained(bbox, list);
						}
					}
				} else {
					if (_segments != null) {
						if (TooSmall() || (bbox.Right >= _center && bbox.Left <= _center)) {
							GetLocalContained(bbox, list);
						}
					}
					if (_firstChild != null) {
						var firstChildBounds = new RECTANGLE(_left, _top, _center, _bottom);
						if (bbox.OverlapsL(firstChildBounds)) {
							_firstChild.GetContained(bbox, list);
						}
					}
					if (_secondChild != null) {
						var secondChildBounds = new RECTANGLE(_center, _top, _right, _bottom);
						if (bbox.OverlapsL(secondChildBounds)) {
							_secondChild.GetContained(bbox, list);
						}
					}
				}
			}

			/// <summary>
			/// Uses the same local gating as GetContained, since an exact copy of a straddling box
			/// also straddles. A child is entered only when its region passes IsRectInsideL(query),
			/// because a stored rectangle equal to the query lies within that region.
			/// </summary>
			public void GetExactMatches(RECTANGLE bbox, List<T> list) {
				if (_horizontal) {
					if (_segments != null) {
						if (TooSmall() || (bbox.Top >= _center && bbox.Bottom <= _center)) {
							GetLocalExactMatches(bbox, list);
						}
					}
					if (_firstChild != null) {
						var firstChildBounds = new RECTANGLE(_left, _center, _right, _bottom);
						if (firstChildBounds.IsRectInsideL(bbox)) {
							_firstChild.GetExactMatches(bbox, list);
						}
					}
					if (_secondChild != null) {
						var secondChildBounds = new RECTANGLE(_left, _top, _right, _center);
						if (secondChildBounds.IsRectInsideL(bbox)) {
							_secondChild.GetExactMatches(bbox, list);
						}
					}
				} else {
					if (_segments != null) {
						if (TooSmall() || (bbox.Right >= _center && bbox.Left <= _center)) {
							GetLocalExactMatches(bbox, list);
						}
					}
					if (_firstChild != null) {
						var firstChildBounds = new RECTANGLE(_left, _top, _center, _bottom);
						if (firstChildBounds.IsRectInsideL(bbox)) {
							_firstChild.GetExactMatches(bbox, list);
						}
					}
					if (_secondChild != null) {
						var secondChildBounds = new RECTANGLE(_center, _top, _right, _bottom);
						if (secondChildBounds.IsRectInsideL(bbox)) {
							_secondChild.GetExactMatches(bbox, list);
						}
					}
				}
			}

			/// <summary>
			/// Returns true at the first overlapping element found. Children are searched before
			/// this node's own elements, and a child whose region misses the query is skipped.
			/// </summary>
			public bool OverlapsAny(RECTANGLE bbox) {
				if (_horizontal) {
					if (_firstChild != null) {
						var firstChildBounds = new RECTANGLE(_left, _center, _right, _bottom);
						if (bbox.OverlapsL(firstChildBounds)) {
							if (_firstChild.OverlapsAny(bbox)) {
								return true;
							}
						}
					}
					if (_secondChild != null) {
						var secondChildBounds = new RECTANGLE(_left, _top, _right, _center);
						if (bbox.OverlapsL(secondChildBounds)) {
							if (_secondChild.OverlapsAny(bbox)) {
								return true;
							}
						}
					}
				} else {
					if (_firstChild != null) {
						var firstOverlaps = new RECTANGLE(_left, _top, _center, _bottom);
						if (bbox.OverlapsL(firstOverlaps)) {
							if (_firstChild.OverlapsAny(bbox)) {
								return true;
							}
						}
					}
					if (_secondChild != null) {
						var secondOverlaps = new RECTANGLE(_center, _top, _right, _bottom);
						if (bbox.OverlapsL(secondOverlaps)) {
							if (_secondChild.OverlapsAny(bbox)) {
								return true;
							}
						}
					}
				}
				if (_segments != null) {
					if (OverlapsAny_Local(bbox)) {
						return true;
					}
				}
				return false;
			}

			void GetLocalOverlapping(RECTANGLE bbox, List<T> list) {
				for (int i = 0; i < _count; i++) {
					if (bbox.OverlapsL(_segments[i].BoundingBox)) {
						list.Add(_segments[i].Value);
					}
				}
			}

			bool OverlapsAny_Local(RECTANGLE bbox) {
				for (int i = 0; i < _count; i++) {
					if (bbox.OverlapsL(_segments[i].BoundingBox)) {
						return true;
					}
				}
				return false;
			}

			void GetLocalContained(RECTANGLE bbox, List<T> list) {
				for (int i = 0; i < _count; i++) {
					if (bbox.IsRectInsideL(_segments[i].BoundingBox)) {
						list.Add(_segments[i].Value);
					}
				}
			}

			void GetLocalContaining(RECTANGLE bbox, List<T> list) {
				for (int i = 0; i < _count; i++) {
					if (_segments[i].BoundingBox.IsRectInsideL(bbox)) {
						list.Add(_segments[i].Value);
					}
				}
			}

			/// <summary>
			/// Uses RECTANGLE.Equals, so only rectangles identical to the query match, not ones
			/// that merely overlap it.
			/// </summary>
			void GetLocalExactMatches(RECTANGLE bbox, List<T> list) {
				for (int i = 0; i < _count; i++) {
					if (bbox.Equals(_segments[i].BoundingBox)) {
						list.Add(_segments[i].Value);
					}
				}
			}
		}

		/// <summary>
		/// The root always exists, so IsEmpty, the queries and GetFirst never meet a null tree.
		/// </summary>
		Node _rootNode;

		public Generic2DIndex() {
			// The root spans these fixed bounds and starts with a horizontal split, so split
			// directions alternate horizontal, vertical, horizontal going down.
			_rootNode = new Node(-1073741824, -1073741824, 1073741823, 1073741823, true);
		}

		public bool IsEmpty {
			get {
				return _rootNode.IsEmpty;
			}
		}

		public void Add(RECTANGLE bbox, T value) {
			var e = new Element(bbox, value);
			_rootNode.Add(ref e);
		}

		/// <summary>
		/// Both the rectangle and the value must equal those given to Add for the entry to be
		/// found.
		/// </summary>
		public void Remove(RECTANGLE bbox, T value) {
			var e = new Element(bbox, value);
			_rootNode.Remove(ref e);
		}

		/// <summary>
		/// Throws InvalidOperationException on an empty index; otherwise returns the element that
		/// the depth-first walk in Node.GetFirst reaches first.
		/// </summary>
		public T GetFirst() {
			if (_rootNode.IsEmpty) {
				throw new InvalidOperationException();
			}
			return _rootNode.GetFirst();
		}

		/// <summary>
		/// The caller supplies and owns the result list; matches are appended to it.
		/// </summary>
		public void GetOverlapping(RECTANGLE bbox, List<T> list) {
			_rootNode.GetOverlapping(bbox, list);
		}

		public void GetContaining(RECTANGLE bbox, List<T> list) {
			_rootNode.GetContaining(bbox, list);
		}

		public void GetContained(RECTANGLE bbox, List<T> list) {
			_rootNode.GetContained(bbox, list);
		}
		public void GetExactMatches(RECTANGLE bbox, List<T> list) {
			_rootNode.GetExactMatches(bbox, list);
		}

		public bool OverlapsAny(RECTANGLE bbox) {
			return _rootNode.OverlapsAny(bbox);
		}
	}
}
