/*
 * Finds the stored point closest to a query point, using a tree that splits a whole-earth bounding
 * box alternately on X and on Y. Points are kept only in nodes too small to split further, so
 * interior nodes hold just child links. The search goes first into the half containing the query.
 * Each closer point found shrinks a shared test box around the query to the current best distance,
 * so later branches that miss the box are skipped. The root is created on the first Add and kept
 * even after every point is removed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces {
	public class NearestNeighborIndex {
		class Node {

			const int INITIAL_SIZE = 4;

			BoundingBox _bbox;
			/// <summary>
			/// Split value for this node: the box's LongCenter, compared with X, when splitting
			/// horizontally; otherwise LatCenter, compared with Y.
			/// </summary>
			int _center;
			bool _splitHorizontally;

			Node _firstChild;
			Node _secondChild;

			/// <summary>
			/// Filled only in nodes where TooSmallToSplit holds; such nodes never get children.
			/// </summary>
			Point [] _points;
			int _count;

			public Node(BoundingBox bbox, bool splitHorizontally) {
				_bbox = bbox;
				_splitHorizontally = splitHorizontally;
				if (_splitHorizontally) {
					_center = _bbox.LongCenter;
				} else {
					_center = _bbox.LatCenter;
				}

				_firstChild = _secondChild = null;
				_points = null;
				_count = 0;
			}

			public bool IsEmpty { get { return _count == 0 && _firstChild == null && _secondChild == null; } }

			/// <summary>
			/// Points below the center go to the first child and points at or above it to the
			/// second, with the child created on first use. Descent stops at the first node whose
			/// extent on its split axis is under 5.
			/// </summary>
			public void Add(Point point) {
				if (TooSmallToSplit()) {
					AddLocal(point);
				} else if (_splitHorizontally) {
					if (point.X < _center) {
						if (_firstChild == null) {
							CreateFirstChild();
						}
						_firstChild.Add(point);
					} else {
						if (_secondChild == null) {
							CreateSecondChild();
						}
						_secondChild.Add(point);
					}
				} else {
					if (point.Y < _center) {
						if (_firstChild == null) {
							CreateFirstChild();
						}
						_firstChild.Add(point);
					} else {
						if (_secondChild == null) {
							CreateSecondChild();
						}
						_secondChild.Add(point);
					}
				}
			}

			/// <summary>
			/// Follows the same path as Add and ignores a missing child or point. Children left
			/// empty are dropped, though a leaf keeps its array after its last point is removed.
			/// </summary>
			public void Remove(Point point) {
				if (TooSmallToSplit()) {
					RemoveLocal(point);
				} else if (_splitHorizontally) {
					if (point.X < _center) {
						if (_firstChild != null) {
							_firstChild.Remove(point);
							if (_firstChild.IsEmpty) {
								_firstChild = null;
							}
						}
					} else {
						if (_secondChild != null) {
							_secondChild.Remove(point);
							if (_secondChild.IsEmpty) {
								_secondChild = null;
							}
						}
					}
				} else {
					if (point.Y < _center) {
						if (_firstChild != null) {
							_firstChild.Remove(point);
							if (_firstChild.IsEmpty) {
								_firstChild = null;
							}
						}
					} else {
						if (_secondChild != null) {
							_secondChild.Remove(point);
							if (_secondChild.IsEmpty) {
								_secondChild = null;
							}
						}
					}
				}
			}

			void ReallocArray() {
				var newSegs = new Point[_points.Length * 2];
				Array.Copy(_points, newSegs, _points.Length);
				_points = newSegs;
			}

			public void AddLocal(Point point) {
				if (_points == null) {
					_points = new Point[INITIAL_SIZE];
				} else if (_count == _points.Length) {
					ReallocArray();
				}
				_points[_count++] = point;
			}

			public void RemoveLocal(Point point) {
				if (_points == null) {
					return;
				}
				for (int i = _count - 1; i >= 0; i--) {
					// Point equality compares X and Y; only the last matching copy is removed.
					if (_points[i] == point) {
						Array.Copy(_points, i + 1, _points, i, _count - i - 1);
						_count--;
						break;
					}
				}
			}

			void CreateFirstChild() {
				if (_splitHorizontally) {
					// The first child ends at center - 1 and the second starts at center, so each
					// integer coordinate belongs to exactly one half.
					_firstChild = new Node(new BoundingBox(_bbox.West, _bbox.South, _center - 1, _bbox.North), false);
				} else {
					_firstChild = new Node(new BoundingBox(_bbox.West, _bbox.South, _bbox.East, _center - 1), true);
				}
			}

			void CreateSecondChild() {
				if (_splitHorizontally) {
					_secondChild = new Node(new BoundingBox(_center, _bbox.South, _bbox.East, _bbox.North), false);
				} else {
					_secondChild = new Node(new BoundingBox(_bbox.West, _center, _bbox.East, _bbox.North), true);
				}
			}

			bool TooSmallToSplit() {
				if (_splitHorizontally) {
					return _bbox.Width < 5;
				} else {
					return _bbox.Height < 5;
				}
			}

			/// <summary>
			/// bestResult carries the closest point and distance found so far, and testBox is a
			/// region outside which no closer point can lie; the search updates both in place. In
			/// the node containing the query, the near half is searched first so testBox shrinks
			/// before the far half is tried. The far half then prunes itself, since the query lies
			/// outside it and it is searched only if testBox overlaps its box.
			/// </summary>
			public void NearestNeighbor(Point query, ref BoundingBox testBox, ref KeyValuePair<Point, double> bestResult) {
				if (_bbox.Contains(query)) {
					if (_count > 0) {
						NearestNeighbor_Local(query, ref testBox, ref bestResult);
					} else {
						if (_splitHorizontally) {
							if (query.X < _center) {
								if (_firstChild != null)
									_firstChild.NearestNeighbor(query, ref testBox, ref bestResult);

								if (_secondChild != null)
									_secondChild.NearestNeighbor(query, ref testBox, ref bestResult);
							} else {
								if (_secondChild != null)
									_secondChild.NearestNeighbor(query, ref testBox, ref bestResult);

								if (_firstChild != null)
									_firstChild.NearestNeighbor(query, ref testBox, ref bestResult);
							}
						} else {
							if (query.Y < _center) {
								if (_firstChild != null)
									_firstChild.NearestNeighbor(query, ref testBox, ref bestResult);

								if (_secondChild != null)
									_secondChild.NearestNeighbor(query, ref testBox, ref bestResult);
							} else {
								if (_secondChild != null)
									_secondChild.NearestNeighbor(query, ref testBox, ref bestResult);

								if (_firstChild != null)
									_firstChild.NearestNeighbor(query, ref testBox, ref bestResult);
							}
						}
					}
				} else {
					if (testBox.Overlaps(_bbox)) {
						if (_count > 0) {
							NearestNeighbor_Local(query, ref testBox, ref bestResult);
						} else {
							if (_firstChild != null)
								_firstChild.NearestNeighbor(query, ref testBox, ref bestResult);

							if (_secondChild != null)
								_secondChild.NearestNeighbor(query, ref testBox, ref bestResult);
						}
					}
				}
			}

			/// <summary>
			/// Each point inside testBox is measured with GeometryTools.GeoDistance. A strictly
			/// smaller distance replaces the best result and rebuilds testBox as a buffer of that
			/// distance around the query, so on a tie the earlier point is kept.
			/// </summary>
			void NearestNeighbor_Local(Point query, ref BoundingBox testBox, ref KeyValuePair<Point, double> bestResult) {
				for (int i = 0; i < _count; i++) {
					if (testBox.Contains(_points[i])) {
						double dd = GeometryTools.GeoDistance(_points[i], query);
						if (dd < bestResult.Value) {
							bestResult = (new KeyValuePair<Point, double>(_points[i], dd));
							testBox = BoundingBox.CreateBuffer(query, (float)dd);
						}
					}
				}
			}
		}

		Node _rootNode;

		public NearestNeighborIndex() {
			_rootNode = null;
		}

		public void Add(Point p) {
			if (_rootNode == null) {
				_rootNode = new Node(BoundingBox.CreateWholeEarth(), true);
			}

			_rootNode.Add(p);
		}

		public void Remove(Point p) {
			if (_rootNode == null)
				return;

			_rootNode.Remove(p);
		}

		/// <summary>
		/// Throws NullReferenceException if no point was ever added. If every point has since been
		/// removed, it returns the starting values: Point.Empty with a distance of positive
		/// infinity.
		/// </summary>
		public KeyValuePair<Point, double> NearestNeighbor(Point query) {
			if (_rootNode == null) {
				throw new NullReferenceException();
			}
			BoundingBox testBox = BoundingBox.CreateWholeEarth();
			// Starting at infinity means the first point measured always becomes the best result.
			var bestResult = new KeyValuePair<Point, double>(Point.Empty, Double.PositiveInfinity);
			_rootNode.NearestNeighbor(query, ref testBox, ref bestResult);
			return bestResult;
		}
	}
}
