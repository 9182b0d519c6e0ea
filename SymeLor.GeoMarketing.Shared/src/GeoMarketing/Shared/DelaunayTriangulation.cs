using System;
using System.Drawing;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Shared
{
	/// <summary>
	/// Delaunay triangulation of a set of points.
	/// </summary>
	public class DelaunayTriangulation
	{
		/// <summary>
		/// Working point array: indexes 0 to 2 are the enclosing start triangle, and the caller's
		/// points follow from index 3 on. Every Triangle built here stores indexes into this array.
		/// </summary>
		private Point[] Points;

		/// <summary>
		/// Incremental insertion. Each point is located in a history tree of triangles, the
		/// containing triangle is split, and the new edges are legalized. Skipped points leave gaps
		/// in the index range, and the returned triangles use indexes into the caller's array
		/// because of the final Shift.
		/// </summary>
		public Triangle[] Triangulate(Point[] p)
		{
			// Calculate and set a starting triangle
			Points = GetStartTriangle(p);
			
			// No longer need this.
			p = null;

			// Initial values
			Triangle t = new Triangle(0, 1, 2);
			// Root of the history tree. Split nodes keep their children, so every earlier triangle
			// stays searchable from here.
			Node response = new Node(t, null, null, null);
			// Grid cells taken by points already inserted. EnoughSpace fills this, and it drops a
			// point that lands too close to an earlier one.
			Dictionary<Point, bool> preventDoublePoints = new Dictionary<Point, bool>();
			
			// Run through each point. One by one.
			for(int i = 3; i < Points.Length; i++)
			{
				// Check whether this point is too near the other ones in the triangulation
				if(EnoughSpace(Points[i], ref preventDoublePoints))
				{
					// Search through the tree to find the leaf where the new point is inside of it.
					int notOnEdge;
					// notOnEdge is 1, 2 or 3 when the point lies on edge AB, BC or CA of a leaf.
					// Otherwise it is -1.
					Node triangle = GetTriangle(response, i, out notOnEdge);

					// notOnEdge is -1 if point is not on its own on the edge.
					// That's the normal way.
					if(notOnEdge < 0)
					{
						// Point lies inside the triangle, so it is split into three fans around
						// p4.
						int[] points = triangle.Triangle.GetPoints();

						int p1 = points[0];
						int p2 = points[1];
						int p3 = points[2];
						int p4 = i;

						Node[] newNodes = new Node[3];

						// Each child keeps the old edge as its edge 2 (p1-p2, p2-p3, p3-p1), so
						// the outer neighbour moves to Neighbour2 unchanged.
						Node newTriangle1 = new Node
							(
							new Triangle(p4, p1, p2),
							null,
							triangle.Neighbour1,
							null
							);

						// The outer neighbour still points at the old node for this edge and must
						// be redirected to the child.
						if(triangle.Neighbour1 != null)
							SetNeighbour(triangle.Neighbour1, p1, p2, newTriangle1);

						Node newTriangle2 = new Node
							(
							new Triangle(p4, p2, p3),
							null,
							triangle.Neighbour2,
							null
							);

						if(triangle.Neighbour2 != null)
							SetNeighbour(triangle.Neighbour2, p2, p3, newTriangle2);

						Node newTriangle3 = new Node
							(
							new Triangle(p4, p3, p1),
							null,
							triangle.Neighbour3,
							null
							);

						if(triangle.Neighbour3 != null)
							SetNeighbour(triangle.Neighbour3, p3, p1, newTriangle3);

						// Inner edges: edge 1 (p4-first corner) and edge 3 (last corner-p4) of
						// each child meet the other two children.
						newTriangle1.Neighbour1 = newTriangle3;
						newTriangle1.Neighbour3 = newTriangle2;

						newTriangle2.Neighbour1 = newTriangle1;
						newTriangle2.Neighbour3 = newTriangle3;

						newTriangle3.Neighbour1 = newTriangle2; 
						newTriangle3.Neighbour3 = newTriangle1;

						// Add children to the parent in the tree.
						newNodes[0] = newTriangle1;
						newNodes[1] = newTriangle2;
						newNodes[2] = newTriangle3;

						// The old node becomes an inner node of the tree. GetTriangle then
						// descends into these children.
						triangle.Split(newNodes);
					
						// Must do recursice legalize edge update on the new triangles.
						LegalizeEdge(newTriangle1);
						LegalizeEdge(newTriangle2);
						LegalizeEdge(newTriangle3);
					}
					else // notOnEdge has a value other than -1, so point is on the edge of two triangles. That's the special case.
					{
						// points contains 3 numbers, one for each corner in the triangle. 
						// The values are the indexes in the Points array, so that points[0] = 0, says that this corner is the 
						// first point in the Points array.
						int[] points = triangle.Triangle.GetPoints();
						// Corners of the triangle across the edge that holds the point.
						int[] points2 = new int[3];

						// Which edge (1, 2 or 3) of adjacentTriangle is shared with triangle, in
						// that triangle's own numbering.
						int adjacentEdge = -1;

						// Save a reference to the other triangle. 
						// We will need this reference later.
						Node adjacentTriangle = null;

						// Each case compares the two ends of the shared edge in both orders,
						// because neighbours may store the edge reversed.
						switch(notOnEdge)
						{
							case 1:
								// The edge the point lies on has a neighbour. A point on an outer
								// edge of the start triangle would leave this null.
								adjacentTriangle = triangle.Neighbour1;
								points2 = adjacentTriangle.Triangle.GetPoints();

								if( (points[0]==points2[0] && points[1]==points2[1]) ||
									(points[0]==points2[1] && points[1]==points2[0]))
									adjacentEdge = 1;
								else if( (points[0]==points2[1] && points[1]==points2[2]) ||
									(points[0]==points2[2] && points[1]==points2[1]))
									adjacentEdge = 2;
								else adjacentEdge = 3;

								break;
							case 2:
								adjacentTriangle = triangle.Neighbour2;
								points2 = adjacentTriangle.Triangle.GetPoints();

								if( (points[1]==points2[0] && points[2]==points2[1]) ||
									(points[1]==points2[1] && points[2]==points2[0]))
									adjacentEdge = 1;
								else if( (points[1]==points2[1] && points[2]==points2[2]) ||
									(points[1]==points2[2] && points[2]==points2[1]))
									adjacentEdge = 2;
								else adjacentEdge = 3;

								break;
							case 3:
								adjacentTriangle = triangle.Neighbour3;
								points2 = adjacentTriangle.Triangle.GetPoints();

								if( (points[2]==points2[0] && points[0]==points2[1]) ||
									(points[2]==points2[1] && points[0]==points2[0]))
									adjacentEdge = 1;
								else if( (points[2]==points2[1] && points[0]==points2[2]) ||
									(points[2]==points2[2] && points[0]==points2[1]))
									adjacentEdge = 2;
								else adjacentEdge = 3;
								break;
						}

						// Split triangle into two halves on the far side of the point. The shared
						// edge is cut at i, so each half keeps one untouched outer edge as edge 2.
						Node newTriangle1 = null,newTriangle2 = null;
						switch(notOnEdge)
						{
							case 1:
								newTriangle1 = new Node
									(
									new Triangle(i, points[2], points[0]),
									null,
									triangle.Neighbour3,
									null
									);

								if(triangle.Neighbour3 != null)
									SetNeighbour(triangle.Neighbour3, points[0], points[2], newTriangle1);

								newTriangle2 = new Node
									(
									new Triangle(i, points[1], points[2]),
									null,
									triangle.Neighbour2,
									null
									);

								if(triangle.Neighbour2 != null)
									SetNeighbour(triangle.Neighbour2, points[1], points[2], newTriangle2);

								newTriangle1.Neighbour1 = newTriangle2;
								newTriangle2.Neighbour3 = newTriangle1;
								break;
							case 2:
								newTriangle1 = new Node
									(
									new Triangle(i, points[0], points[1]),
									null,
									triangle.Neighbour1,
									null
									);

								if(triangle.Neighbour1 != null)
									SetNeighbour(triangle.Neighbour1, points[1], points[0], newTriangle1);

								newTriangle2 = new Node
									(
									new Triangle(i, points[2], points[0]),
									null,
									triangle.Neighbour3,
									null
									);

								if(triangle.Neighbour3 != null)
									SetNeighbour(triangle.Neighbour3, points[2], points[0], newTriangle2);

								newTriangle1.Neighbour1 = newTriangle2;
								newTriangle2.Neighbour3 = newTriangle1;
								break;
							case 3:
								newTriangle1 = new Node
									(
									new Triangle(i, points[1], points[2]),
									null,
									triangle.Neighbour2,
									null
									);

								if(triangle.Neighbour2 != null)
									SetNeighbour(triangle.Neighbour2, points[2], points[1], newTriangle1);

								newTriangle2 = new Node
									(
									new Triangle(i, points[0], points[1]),
									null,
									triangle.Neighbour1,
									null
									);

								if(triangle.Neighbour1 != null)
									SetNeighbour(triangle.Neighbour1, points[0], points[1], newTriangle2);

								newTriangle1.Neighbour1 = newTriangle2;
								newTriangle2.Neighbour3 = newTriangle1;
								break;
						}

						Node newTriangle3 = null, newTriangle4 = null;

						// Same split for the triangle across the edge. Its halves still have to be
						// linked to triangle's halves.
						switch(adjacentEdge)
						{
							case 1:
								{
									newTriangle3 = new Node
										(
										new Triangle(i, points2[2], points2[0]),
										null,
										adjacentTriangle.Neighbour3,
										null
										);

									if(adjacentTriangle.Neighbour3 != null)
										SetNeighbour(adjacentTriangle.Neighbour3, points2[0], points2[2], newTriangle3);

									newTriangle4 = new Node
										(
										new Triangle(i, points2[1], points2[2]),
										null,
										adjacentTriangle.Neighbour2,
										null
										);

									if(adjacentTriangle.Neighbour2 != null)
										SetNeighbour(adjacentTriangle.Neighbour2, points2[1], points2[2], newTriangle4);

									newTriangle3.Neighbour1 = newTriangle4;
									newTriangle4.Neighbour3 = newTriangle3;
									break;
								}
							case 2:
								{
									newTriangle3 = new Node
										(
										new Triangle(i, points2[0], points2[1]),
										null,
										adjacentTriangle.Neighbour1,
										null
										);

									if(adjacentTriangle.Neighbour1 != null)
										SetNeighbour(adjacentTriangle.Neighbour1, points2[1], points2[0], newTriangle3);

									newTriangle4 = new Node
										(
										new Triangle(i, points2[2], points2[0]),
										null,
										adjacentTriangle.Neighbour3,
										null
										);

									if(adjacentTriangle.Neighbour3 != null)
										SetNeighbour(adjacentTriangle.Neighbour3, points2[2], points2[0], newTriangle4);

									newTriangle3.Neighbour1 = newTriangle4;
									newTriangle4.Neighbour3 = newTriangle3;
									break;
								}
							case 3:
								{
									newTriangle3 = new Node
										(
										new Triangle(i, points2[1], points2[2]),
										null,
										adjacentTriangle.Neighbour2,
										null
										);

									if(adjacentTriangle.Neighbour2 != null)
										SetNeighbour(adjacentTriangle.Neighbour2, points2[2], points2[1], newTriangle3);

									newTriangle4 = new Node
										(
										new Triangle(i, points2[0], points2[1]),
										null,
										adjacentTriangle.Neighbour1,
										null
										);

									if(adjacentTriangle.Neighbour1 != null)
										SetNeighbour(adjacentTriangle.Neighbour1, points2[0], points2[1], newTriangle4);

									newTriangle3.Neighbour1 = newTriangle4;
									newTriangle4.Neighbour3 = newTriangle3;
									break;
								}
						}

						// Pair the halves across the cut edge. If newTriangle1 and newTriangle3
						// share the segment from i to the same far end, they are neighbours.
						// Otherwise the pairing crosses over.
						if(newTriangle1.Triangle.GetPoints()[0] == newTriangle3.Triangle.GetPoints()[0] && 
							newTriangle1.Triangle.GetPoints()[2] == newTriangle3.Triangle.GetPoints()[1] ||
							newTriangle1.Triangle.GetPoints()[0] == newTriangle3.Triangle.GetPoints()[1] && 
							newTriangle1.Triangle.GetPoints()[2] == newTriangle3.Triangle.GetPoints()[0])
						{
							newTriangle1.Neighbour3 = newTriangle3;
							newTriangle2.Neighbour1 = newTriangle4;
							newTriangle3.Neighbour3 = newTriangle1;
							newTriangle4.Neighbour1 = newTriangle2;
						}
						else
						{
							newTriangle1.Neighbour3 = newTriangle4;
							newTriangle2.Neighbour1 = newTriangle3;
							newTriangle3.Neighbour3 = newTriangle2;
							newTriangle4.Neighbour1 = newTriangle1;
						}

						// Both old triangles get split, each into its own two children.
						Node[] newNodes = new Node[2];

						newNodes[0] = newTriangle1;
						newNodes[1] = newTriangle2;
						triangle.Split(newNodes);

						newNodes = new Node[2];

						newNodes[0] = newTriangle3;
						newNodes[1] = newTriangle4;
						adjacentTriangle.Split(newNodes);

						// All four halves have an outer edge as edge 2 that may now be illegal.
						LegalizeEdge(newTriangle1);
						LegalizeEdge(newTriangle2);
						LegalizeEdge(newTriangle3);
						LegalizeEdge(newTriangle4);
					}
				}
			}

			// Retrieve a list of all triangles at the leaves of the tree.
			Dictionary<Triangle, bool> finalResponse = new Dictionary<Triangle, bool>();
			// The history tree is a DAG, because a flip gives both old nodes the same children.
			// This set stops leaves from being collected twice.
			Dictionary<Node, bool> visitedNodes = new Dictionary<Node, bool>();
			GetLeaves(response, ref finalResponse, ref visitedNodes);

			// Copy all triangles into a list
			List<Triangle> listOfTriangles = new List<Triangle>();
			foreach(KeyValuePair<Triangle, bool> pair in finalResponse)
				listOfTriangles.Add(pair.Key);

			// Runs backwards so RemoveAt does not shift entries still to be checked.
			for(int i = listOfTriangles.Count - 1; i >= 0; i--)
			{
				int[] points = listOfTriangles[i].GetPoints();
				for(int j = 0; j < 3; j++)
					if(points[j] < 3)
					{
						// This one triangle contained a point of the start triangle and thus was not wanted.
						listOfTriangles.RemoveAt(i);
						break;
					}
			}

			// Change all points so the first point has a value of zero instead of three.
			foreach(Triangle tt in listOfTriangles)
				tt.Shift();
			return listOfTriangles.ToArray();
		}

		/// <summary>
		/// Sets the neighbour of a node on the edge defined by two points.
		/// </summary>
		/// <param name="node">Node to update.</param>
		/// <param name="p1">First point index of the edge.</param>
		/// <param name="p2">Second point index of the edge.</param>
		/// <param name="neighbour">New neighbour on that edge.</param>
		private void SetNeighbour(Node node, int p1, int p2, Node neighbour)
		{
			// Callers pass neighbours that may be null on the outer hull.
			if(node == null)
				return;

			int[] nodePoints = node.Triangle.GetPoints();

			// Edge numbering: 1 = corners 0-1, 2 = corners 1-2, 3 = corners 2-0. Both orders are
			// accepted.
			if((nodePoints[0] == p1 && nodePoints[1] == p2) ||
				(nodePoints[0] == p2 && nodePoints[1] == p1))
			{
				node.Neighbour1 = neighbour;
				return;
			}
			if((nodePoints[1] == p1 && nodePoints[2] == p2) ||
				(nodePoints[1] == p2 && nodePoints[2] == p1))
			{
				node.Neighbour2 = neighbour;
				return;
			}
			// Falls through to edge 3 without checking that the node really holds p1-p2.
			node.Neighbour3 = neighbour;
		}

		/// <summary>
		/// Calculate the starting triangle. All points will be within this triangle.
		/// </summary>
		/// <param name="p">Points to triangulate.</param>
		/// <returns>The 3 starting points followed by the given points.</returns>
		private Point[] GetStartTriangle(Point[] p)
		{
			// Highest number found
			int max = 0;

			// Loop until we found the highest number
			for(int i = 0; i < p.Length; i++)
			{
				// Get the x-value. Make it absolute.
				int test = Math.Abs(p[i].X);
				// max is the largest absolute coordinate. An empty input or all-zero points give
				// max 0, and then all three start points collapse onto the origin.
				if(test > max)  // Is it higher than our current max?
					max = test; // Yes, so store it.

				// Get the y-value. Make it absolute.
				test = Math.Abs(p[i].Y);
				if(test > max)	// Is it higher than our current max?
					max = test; // Yes, so store it.
			}

			// Create new array with a length + 3, so we have space for the 
			// 3 starting points. 
			Point[] response = new Point[p.Length + 3];

			// Create the 3 points
			response[0] = new Point(4*max, 0);
			// Example: with max 10 the corners are (40,0), (0,40) and (-40,-40), which enclose the
			// square from -10 to 10. Coordinates near int.MaxValue/4 overflow here.
			response[1] = new Point(0, 4*max);
			response[2] = new Point(-4*max, -4*max);

			// Copy the rest of the array over.
			for(int i = 0; i < p.Length; i++)
				response[i+3] = p[i];

			// Return the finished array.
			return response;
		}

		/// <summary>
		/// Find all triangles in the leaves of the tree.
		/// </summary>
		/// <param name="node">Start node to search from.</param>
		/// <param name="triangles">Collects all triangles at the leaves.</param>
		/// <param name="visitedNodes">Nodes already visited.</param>
		private void GetLeaves(Node node, ref Dictionary<Triangle, bool> triangles, ref Dictionary<Node, bool> visitedNodes)
		{
			// Nodes shared by two parents after a flip are reached more than once.
			if(visitedNodes.ContainsKey(node))
				return;

			visitedNodes.Add(node, true);

			// Are we at a leaf?
			if(node.Next.Length == 0)
			{
				if(!triangles.ContainsKey(node.Triangle))
					triangles.Add(node.Triangle, true);
			}
			else
			{
				// Are we at a node?
				for(int i = 0; i < node.Next.Length; i++)
					GetLeaves(node.Next[i], ref triangles, ref visitedNodes);
			}
		}

		/// <summary>
		/// Recursive legalisation of adjacent triangles.
		/// </summary>
		/// <param name="node1">Node to legalice.</param>
		private void LegalizeEdge(Node node1)
		{
			// First, get the corners for this triangle
			int[] Points1 = node1.Triangle.GetPoints();
			// A is the corner facing edge 2. Only edge B-C is tested, because that is the edge
			// opposite the newly inserted corner.
			int P1A = Points1[0];
			int P1B = Points1[1];
			int P1C = Points1[2];

			// Check if the node has a neighbour related to the second edge
			if(node1.Neighbour2 != null)
			{
				// Get a reference to the other node
				Node node2 = node1.Neighbour2;

				// P2 receives the corner of node2 that is not on edge B-C. The P2x values are
				// positions 0 to 2 inside node2, not point indexes.
				int P2= -1;
				int P2A = -1, P2B = -1, P2C = -1; // Indexes in node2.Triangle.GetPoints return values

				// Loop through the corners
				// We need to find two corners with the same indexes as P1B and P1C and one corner 
				// with another index. If, like in this example, there is no matching corner, 
				// there will be no need for an update and we exit the function.
				int[] Points2 = node2.Triangle.GetPoints();

				// Loop through the 3 corners in node2
				for(int i = 0; i < 3; i++)
				{
					// Have we found the first matching corner
					if(Points2[i] == P1B)
					{
						P2B = i; // Store corner index
					}
					else if(Points2[i] == P1C) // .. the second one
					{
						P2C = i; // .. and store that one too
					}
					else
					{
						P2 = Points2[i]; // .. and store the third one
						P2A = i; // .. and the indexes
					}
				}

				// No matching corner, no need to update
				if(P2 < 0)
					return;

				// Flip edge B-C into A-P2 when P2 lies inside the circumcircle of A, B, C.
				if(!IsLegal(P1B, P1C, P1A, P2))
				{
					// We need two new nodes
					Node[] newNodes = new Node[2];
					// Corner A comes first in both new triangles, so the edge facing A is edge 2
					// again and the recursion keeps checking the edges opposite the new point.
					Node newNode1 = new Node
						(
						new Triangle(P1A, P1B, P2),  // one of the corners have moved over
						null,
						null,
						null
						);

					// Makes attachment easier if statement
					// Does the node have a first neighbour
					if(node1.Neighbour1 != null)
					{
						// Attach new node to neighbour
						newNode1.Neighbour1 = node1.Neighbour1;
						// Inform the neighbour about the change in triangles.
						SetNeighbour(node1.Neighbour1, P1A, P1B, newNode1);
					}

					// Attach the neighbour of the other node that is now adjacent to the new node.
					if((P2B == 0 && P2A == 1) || (P2B == 1 && P2A == 0))
					{
						// The positions of B and P2 in node2 tell which of its edges is B-P2. That
						// outer neighbour becomes edge 2 of newNode1.
						if(node2.Neighbour1 != null)
						{
							newNode1.Neighbour2 = node2.Neighbour1;
							SetNeighbour(node2.Neighbour1, P1B, P2, newNode1);
						}
					}
					else if(P2B == 1 && P2A == 2 || (P2B == 2 && P2A == 1))
					{
						if(node2.Neighbour2 != null)
						{
							newNode1.Neighbour2 = node2.Neighbour2;
							SetNeighbour(node2.Neighbour2, P1B, P2, newNode1); // inform neighbour about change
						}
					}
					else
					{
						if(node2.Neighbour3 != null)
						{
							newNode1.Neighbour2 = node2.Neighbour3;
							SetNeighbour(node2.Neighbour3, P1B, P2, newNode1); // inform neighbour about change
						}
					}
					
					// Create the other node
					Node newNode2 = new Node
						(
						new Triangle(P1A, P2, P1C),
						null,
						null,
						null
						);

					// Attach the neighbour of the other node that is now adjacent to the new node.
					if((P2A == 0 && P2C == 1) || (P2A == 1 && P2C == 0))
					{
						// The same lookup for edge P2-C, which becomes edge 2 of newNode2.
						if(node2.Neighbour1 != null)
						{
							newNode2.Neighbour2 = node2.Neighbour1;
							SetNeighbour(node2.Neighbour1, P2, P1C, newNode2);
						}
					}
					else if(P2A == 1 && P2C == 2 || (P2A == 2 && P2C == 1))
					{
						if(node2.Neighbour2 != null)
						{
							newNode2.Neighbour2 = node2.Neighbour2;
							SetNeighbour(node2.Neighbour2, P2, P1C, newNode2);
						}
					}
					else
					{
						if(node2.Neighbour3 != null)
						{
							newNode2.Neighbour2 = node2.Neighbour3;
							SetNeighbour(node2.Neighbour3, P2, P1C, newNode2); // inform neighbour about a change
						}
					}
					if(node1.Neighbour3 != null)
					{
						// Do the same as above.
						newNode2.Neighbour3 = node1.Neighbour3;
						SetNeighbour(node1.Neighbour3, P1C, P1A, newNode2);
					}

					// Attach the new nodes to eachother
					newNode1.Neighbour3 = newNode2;
					newNode2.Neighbour1 = newNode1;

					// Attach the new nodes to the tree
					newNodes[0] = newNode1;
					newNodes[1] = newNode2;
					// Both flipped triangles get the same two children. This is why GetLeaves must
					// guard against visits it has already made.
					node1.Split(newNodes);
					node2.Split(newNodes);

					// Recursive call on the new nodes.
					LegalizeEdge(newNode1);
					LegalizeEdge(newNode2);
				}
			}
		}
		
		/// <summary>
		/// Find the triangle in the tree where a point is. The point is already in the triangulation to be.
		/// </summary>
		/// <param name="root">Root node for the tree.</param>
		/// <param name="r">Index in Points array for new point.</param>
		/// <param name="edge">Returns -1 if point is not on an edge or 1, 2 or 3 when it is. 1 = AB, 2 = BC and 3 = CA.</param>
		/// <returns>Node containing the point.</returns>
		private Node GetTriangle(Node root, int r, out int edge)
		{
			// This is still a node
			Node parent = root;
			// Descends from the root into the child that contains the point, until it reaches a
			// leaf.
			edge = -1;

			while(parent.Next.Length > 0) 
			{
				for(int i = 0; i < parent.Next.Length; i++)
				{
					int[] indPoints = parent.Next[i].Triangle.GetPoints();
					
					// Workaround.
					Point[] points = new Point[3];
					for(int j = 0; j < 3; j++)
						points[j] = Points[indPoints[j]];

					// Edge tests run only on leaves. Inner triangles are merely passed through.
					if(parent.Next[i].Next.Length == 0)
					{
						if(PointOnLine(Points[r], points[0], points[1]))
						{
							edge = 1;
							return parent.Next[i];
						}
						if(PointOnLine(Points[r], points[1], points[2]))
						{
							edge = 2;
							return parent.Next[i];
						}
						if(PointOnLine(Points[r], points[2], points[0]))
						{
							edge = 3;
							return parent.Next[i];
						}
					}

					// If no child contains the point, parent stays the same and the loop does not
					// end.
					if(GeometryTools.PointInPolygon(Points[r], points))
					{
						parent = parent.Next[i];
						break;
					}
				}
			}
			// The point lies inside this leaf and not on any of its edges.
			return parent;
		}

		/// <summary>
		/// Checks whether the two triangles adjacent to an edge is legal.
		/// </summary>
		/// <param name="i">First point index.</param>
		/// <param name="j">Second point index.</param>
		/// <param name="k">Third point index.</param>
		/// <param name="l">Fourth point index.</param>
		/// <returns>True if the edge is legal.</returns>
		private bool IsLegal(int i, int j, int k, int l)
		{
			// Both points are from the start triangle
			if(i < 3 && j < 3)
					return true;

			// No points are from the start triangle
			if(i > 2 && j > 2 && k > 2 && l > 2)
			{
				// Only real points are involved, so the plain circumcircle test decides.
				if(IsInsideCircle(Points[l], Points[i], Points[j], Points[k]))
					return false;

				return true;
			}

			// At least one point is from the start triangle
			// Calculate how many
			int count = 0;

			// We want to know if 1, 2, or 3 points are from the start triangle. 
			// We can count that by using an integer and increasing it by one 
			// every time a point is from the start triangle.

			// is i in the start triangle?
			if(i < 3) 
				count++;
			// j?
			if(j < 3) 
				count++;
			// k?
			if(k < 3) 
				count++;
			// l?
			if(l < 3) 
				count++;

			// case 1
			if(count == 1)
			{
				// With one start-triangle point only on the edge's far corner (k or l), the edge
				// counts as legal.
				if(i < 3 || j < 3) // i or j is the single point
				{
					// An edge with a start-triangle end is flipped when that start point falls in
					// the circle of the other three. The real opposite point l is tested as well.
					if(i < 3 && IsInsideCircle(Points[i], Points[l], Points[j], Points[k]))
						return false;

					if(j < 3 && IsInsideCircle(Points[j], Points[l], Points[i], Points[k]))
						return false;

					if(IsInsideCircle(Points[l], Points[i], Points[j], Points[k]))
						return false;
				}
				return true;
			}
			// case 2
			if(count == 2)
			{
				// With two start-triangle points, only the circumcircle test for l is used.
				if(IsInsideCircle(Points[l], Points[i], Points[j], Points[k]))
					return false;

				return true;
			}
			return false; // Logically, this is an exception. But, for all intents, it will never happen.
		}
		
		/// <summary>
		/// Find out if a point is on the line between two other points.
		/// </summary>
		/// <param name="point">Point to check.</param>
		/// <param name="start">Start of the line.</param>
		/// <param name="end">End of the line.</param>
		/// <returns>True if the point lies strictly between start and end.</returns>
		private bool PointOnLine(Point point, Point start, Point end)
		{
			// skip this line if it is no line segment
			if(start.X == end.X && start.Y == end.Y)
				return false;

			// if the line is vertical we must use a other way to find the answer
			if(start.X == end.X)
			{
				// The point must share the vertical line. pFac is then its fraction along the
				// segment, and the ends are excluded.
				if(point.X != start.X)
					return false;

				double pFac = ((double)point.Y - (double)start.Y) / ((double)end.Y - (double)start.Y);
				if(pFac > 0 && pFac < 1)
					return true;

				return false;

			}

			// if the line is horisontal we must use an other way to find the answer
			if(start.Y == end.Y)
			{
				// The point must share the horizontal line, and is then measured the same way
				// along X.
				if(point.Y != start.Y)
					return false;

				double pFac = ((double)point.X - (double)start.X) / ((double)end.X - (double)start.X);
				if(pFac > 0 && pFac < 1)
					return true;

				return false;
			}
			
			// calculate a factor for the point referenced to the line

			double pFactorX = ((double)point.X - (double)start.X) / ((double)end.X - (double)start.X);
			// Collinear points have the same fraction on both axes. An exact double comparison
			// means rounding can miss points that lie on the line.
			double pFactorY = ((double)point.Y - (double)start.Y) / ((double)end.Y - (double)start.Y);
			if(pFactorX == pFactorY && pFactorX > 0 && pFactorX < 1)
				return true;

			return false;
		}
		
		/// <summary>
		/// Checks if there is enough space in the triangulation for another point. 
		/// Points too close gives problems in the code.
		/// </summary>
		/// <param name="point">Point to check.</param>
		/// <param name="preventDoublePoints">All points already in the triangulation.</param>
		private bool EnoughSpace(Point point, ref Dictionary<Point, bool> preventDoublePoints)
		{
			// Points are bucketed into cells 20 units wide. For example, (45,31) falls into cell
			// (2,2). Math.Round on decimal rounds halves to the even number, so 50/20 = 2.5 gives
			// cell 2.
			Point newPoint = new Point((int)Math.Round((decimal)point.X/20), (int)Math.Round((decimal)point.Y/20));
			// A new point is rejected when its cell is marked, and the 3x3 block around each
			// accepted point is marked. Points in cells up to 2 apart can therefore be dropped.
			if(preventDoublePoints.ContainsKey(newPoint))
				return false;

			if(preventDoublePoints.ContainsKey(new Point(newPoint.X + 1, newPoint.Y + 1)))
				return false;

			if(preventDoublePoints.ContainsKey(new Point(newPoint.X + 1, newPoint.Y)))
				return false;

			if(preventDoublePoints.ContainsKey(new Point(newPoint.X + 1, newPoint.Y - 1)))
				return false;

			if(preventDoublePoints.ContainsKey(new Point(newPoint.X, newPoint.Y + 1)))
				return false;

			if(preventDoublePoints.ContainsKey(new Point(newPoint.X, newPoint.Y - 1)))
				return false;

			if(preventDoublePoints.ContainsKey(new Point(newPoint.X - 1, newPoint.Y + 1)))
				return false;

			if(preventDoublePoints.ContainsKey(new Point(newPoint.X - 1, newPoint.Y)))
				return false;

			if(preventDoublePoints.ContainsKey(new Point(newPoint.X - 1, newPoint.Y - 1)))
				return false;

			// Marks the cell and its eight neighbours. None of these keys can already exist, or
			// the checks above would have returned false.
			preventDoublePoints.Add(newPoint, true);

			preventDoublePoints.Add(new Point(newPoint.X + 1, newPoint.Y + 1), true);
			preventDoublePoints.Add(new Point(newPoint.X + 1, newPoint.Y), true);
			preventDoublePoints.Add(new Point(newPoint.X + 1, newPoint.Y - 1), true);
			preventDoublePoints.Add(new Point(newPoint.X, newPoint.Y + 1), true);
			preventDoublePoints.Add(new Point(newPoint.X, newPoint.Y - 1), true);
			preventDoublePoints.Add(new Point(newPoint.X - 1, newPoint.Y + 1), true);
			preventDoublePoints.Add(new Point(newPoint.X - 1, newPoint.Y), true);
			preventDoublePoints.Add(new Point(newPoint.X - 1, newPoint.Y - 1), true);

			return true;
		}

		/// <summary>
		/// Checks if a point lies within a circle defined from three points (a, b, c).
		/// </summary>
		/// <param name="inner">Point to check.</param>
		/// <param name="a">First point on the circle.</param>
		/// <param name="b">Second point on the circle.</param>
		/// <param name="c">Third point on the circle.</param>
		/// <returns>True if the point lies inside the circle.</returns>
		static bool IsInsideCircle(Point inner, Point a, Point b, Point c)
		{
			// Build the circle
			double temporaryD = 2 * (a.X * ((double)b.Y - c.Y) + b.X * ((double)c.Y - a.Y) + c.X * ((double)a.Y - b.Y));

			// They are all on the same line. Give up; fail.
			if(temporaryD == 0)
				return false;

			// Calculate x-value on circle center.
			double xValueCenter = (((double)a.X * a.X + (double)a.Y * a.Y) * ((double)b.Y - c.Y) + ((double)b.X * b.X + (double)b.Y * b.Y) * ((double)c.Y - a.Y) + ((double)c.X * c.X + (double)c.Y * c.Y) * ((double)a.Y - b.Y)) / temporaryD;
			
			// Calculate y-value on circle center.
			double yValueCenter = (((double)a.X * a.X + (double)a.Y * a.Y) * ((double)c.X - b.X) + ((double)b.X * b.X + (double)b.Y * b.Y) * ((double)a.X - c.X) + ((double)c.X * c.X + (double)c.Y * c.Y) * ((double)b.X - a.X)) / temporaryD;

			// Calculate distance from circle center to one of the corners using pythagoras
			double xDiff;
			// A is on the circle, so its distance from the centre is the radius.
			if(a.X > xValueCenter)
				xDiff = a.X - xValueCenter;
			else
				xDiff = xValueCenter - a.X;

			double yDiff;
			if(a.Y > yValueCenter)
				yDiff = a.Y - yValueCenter;
			else
				yDiff = yValueCenter - a.Y;

			// Comparing squared distances would give the same result without the square roots.
			double distanceFromCenter = Math.Sqrt(xDiff * xDiff + yDiff * yDiff);
			
			// Calculate the distance between the point and the circle.
			if(inner.X > xValueCenter)
				xDiff = inner.X - xValueCenter;
			else
				xDiff = xValueCenter - inner.X;

			if(inner.Y > yValueCenter)
				yDiff = inner.Y - yValueCenter;
			else
				yDiff = yValueCenter - inner.Y;

			double distanceBetweenPointAndCircle = Math.Sqrt(xDiff * xDiff + yDiff * yDiff);

			// If the distance between the point and the circle is within the circle, return true
			if(distanceBetweenPointAndCircle < distanceFromCenter)
				return true;

			// otherwise false
			return false;
		}
	}
}
