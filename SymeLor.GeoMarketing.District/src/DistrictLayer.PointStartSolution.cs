/*
 * Builds a starting owner assignment by recursively splitting points in two along the longer side
 * of their bounding box. Each split divides total member value in proportion to the owner counts
 * on each side, and every final group is moved to a consecutive owner index through ShiftMember.
 * In local mode, points are first grouped by GetOwnerOwner, and owners are shared out among the
 * groups before each group is split on its own. The file also estimates a round-trip length from a
 * spanning tree over the distance graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.District
{
	internal partial class DistrictLayer : IDistrictLayer
	{
		private void GenerateStartSolution(List<GeneratePoint> points, OptimizationData optData, int firstOwnerIndex, int count, bool localMode) {
			if (localMode) {
				// create mini solution around each area owner present
				Dictionary<int, double> memberValuesPerAreaOwner = new Dictionary<int, double>();
				double total = 0;
				foreach (GeneratePoint point in points) {
					int areaOwner = GetOwnerOwner(point.ObjectIndex);
					double pointValue = optData.MemberValue[point.ObjectIndex];
					if (memberValuesPerAreaOwner.ContainsKey(areaOwner))
						memberValuesPerAreaOwner[areaOwner] += pointValue;
					else
						memberValuesPerAreaOwner[areaOwner] = pointValue;
					total += pointValue;
				}
				// With fewer owners than groups, not every group can get its own owner, so the
				// points are split globally instead.
				if (count < memberValuesPerAreaOwner.Count) {
					// generate start solution normally...
					GenerateStartSolution(points, optData, firstOwnerIndex, count);
				}
				else {
					// Each group already has one owner, so there is one candidate slot per group
					// for each further owner.
					int[] areaOwnerList = new int[memberValuesPerAreaOwner.Count * (count - memberValuesPerAreaOwner.Count)];
					double[] hopefulValues = new double[areaOwnerList.Length];

					int index = 0;
					for (int size = 0; size < count - memberValuesPerAreaOwner.Count; size++) {
						// The factor grows with size, so each further owner for the same group
						// scores lower. Example: groups A=100 and B=50 with count 4 give two extra
						// owners. Size 0 scores A 150 and B 75, and size 1 scores A 83.3 and B
						// 41.7. Both winning slots go to A, so A gets 3 owners and B gets 1.
						double factor = 1d/(1d/(size+1)+1d/(size+2));
						foreach (KeyValuePair<int, double> valuePair in memberValuesPerAreaOwner) {
							areaOwnerList[index] = valuePair.Key;
							hopefulValues[index] = valuePair.Value / factor;
							index++;
						}
					}

					Array.Sort(hopefulValues, areaOwnerList);
					// Only the owner list is reversed, which puts it in descending order of score;
					// hopefulValues is not read again.
					Array.Reverse(areaOwnerList);

					foreach (int areaOwner in memberValuesPerAreaOwner.Keys) {
						int nbMembers = 1;
						// The first (count minus group count) entries are the winning slots, and
						// each one adds an owner to its group.
						for (int i = 0; i < count - memberValuesPerAreaOwner.Count; i++)
							if (areaOwnerList[i] == areaOwner)
								nbMembers++;
						List<GeneratePoint> localPoints = new List<GeneratePoint>();
						foreach (GeneratePoint point in points) {
							if (GetOwnerOwner(point.ObjectIndex) == areaOwner)
								localPoints.Add(point);
						}
						GenerateStartSolution(localPoints, optData, firstOwnerIndex, nbMembers);
						// Each group takes the next block of owner indices, in the order the
						// dictionary enumerates its keys.
						firstOwnerIndex += nbMembers;
					}
				}
			}
			else 
				GenerateStartSolution(points, optData, firstOwnerIndex, count);
		}

		private void GenerateStartSolution(List<GeneratePoint> points, OptimizationData optData, int firstOwnerIndex, int count) {
			// With exactly one point per owner, each point gets its own owner.
			if (count == points.Count) {
				for (int i = 0; i < count; i++) {
					ShiftMember(points[i].ObjectIndex, optData.OwnerAssignment[points[i].ObjectIndex], firstOwnerIndex + i, optData);
				}
				return;
			}
			if (count == 1) {
				foreach (GeneratePoint point in points) {
					ShiftMember(point.ObjectIndex, optData.OwnerAssignment[point.ObjectIndex], firstOwnerIndex, optData);
				}
				return;
			}

			BoundingBox boundingBox = BoundingBox.CreateEmptyBoundingBox();
			foreach (GeneratePoint point in points) {
				boundingBox.Extend(point.Centroid);
			}

			double height = boundingBox.Height;
			// Width is scaled by the cosine of the centre latitude, converted to radians at
			// 1,000,000 units per degree, so the two extents are compared at a like scale.
			double width = boundingBox.Width*Math.Cos(boundingBox.LatCenter/180000000d*Math.PI);
			bool splitY = height > width;

			if (splitY) {
				points.Sort(CompareYX);
			}
			else {
				points.Sort(CompareXY);
			}
			double totalWeight = 0;
			foreach (GeneratePoint p in points) {
				totalWeight += optData.MemberValue[p.ObjectIndex];
			}
			int owners1 = count / 2;
			int owners2 = count - owners1;
			// Example: count 5 gives owners1 = 2 and owners2 = 3, so the first half aims for 40%
			// of the total value.
			double weight1 = totalWeight * owners1 / count;
			double cum = 0;
			int mid = 0;
			// mid ends as the number of leading points whose running value first reaches weight1.
			while (cum < weight1) {
				cum += optData.MemberValue[points[mid].ObjectIndex];
				mid++;
			}
			// Clamping leaves at least as many points as owners on each side, which holds as long
			// as points.Count is at least count.
			if (mid < owners1) mid = owners1;
			else if (points.Count - mid < owners2)
				mid = points.Count - owners2;
			GenerateStartSolution(points.GetRange(0, mid), optData, firstOwnerIndex, owners1);
			GenerateStartSolution(points.GetRange(mid, points.Count - mid), optData, firstOwnerIndex + owners1, owners2);
		}

		private int CompareXY(GeneratePoint a, GeneratePoint b) {
			if (a.Centroid.X != b.Centroid.X) return a.Centroid.X.CompareTo(b.Centroid.X);
			if (a.Centroid.Y != b.Centroid.Y) return a.Centroid.Y.CompareTo(b.Centroid.Y);
			// Ties fall back to ObjectIndex, so the sort order, and with it the split, comes out
			// the same each time.
			return a.ObjectIndex.CompareTo(b.ObjectIndex);
		}

		private int CompareYX(GeneratePoint a, GeneratePoint b) {
			if (a.Centroid.Y != b.Centroid.Y) return a.Centroid.Y.CompareTo(b.Centroid.Y);
			if (a.Centroid.X != b.Centroid.X) return a.Centroid.X.CompareTo(b.Centroid.X);
			return a.ObjectIndex.CompareTo(b.ObjectIndex);
		}

		/// <summary>
		/// Runs Prim's algorithm restricted to edges between members and scales the tree weight by
		/// MST_TO_ROUNDTRIP_FACTOR. Null input or fewer than two members gives 0.
		/// </summary>
		private float EstimatedRoundTrip(IDictionary<int, bool> members) {
			if (members == null) return 0;
			if (members.Count < 2) return 0;

			float mst = 0;
			PriorityQueue<float, int> queue = new PriorityQueue<float, int>(true);
			Dictionary<int, bool> connected = new Dictionary<int, bool>();

			int start = 0;
			foreach (int key in members.Keys) {
				start = key;
				break;
			}
			connected[start] = true;
			foreach (KeyValuePair<int, float> edge in _distanceGraph.GetEdges_Direct(start)) {
				if (members.ContainsKey(edge.Key)) {
					queue.Enqueue(edge.Value, edge.Key);
				}
			}

			while (queue.Count > 0) {
				KeyValuePair<float, int> entry = queue.Dequeue();
				// Queue entries for members that are already connected are skipped, because a
				// member can be queued more than once.
				if (!connected.ContainsKey(entry.Value)) {
					mst += entry.Key;
					connected[entry.Value] = true;
					// Stops as soon as every member is in the tree; members that no member edge
					// reaches add nothing.
					if (connected.Count >= members.Count) break;
					foreach (KeyValuePair<int, float> edge in _distanceGraph.GetEdges_Direct(entry.Value)) {
						if (!connected.ContainsKey(edge.Key) && members.ContainsKey(edge.Key)) {
							queue.Enqueue(edge.Value, edge.Key);
						}
					}
				}
			}

			return mst * MST_TO_ROUNDTRIP_FACTOR;
		}

		private void OptimizeDownhill(OptimizationData optimizationData, bool stopOnReachingTolerance, System.Drawing.Point[] locations, string[] locationNames, int[] keys, double maxLocalDisruption, TimeSpan autoTimeout) {
			// Forwards with both extra flags false and no dictionary.
			OptimizeDownhill(optimizationData, stopOnReachingTolerance, locations, locationNames, keys, maxLocalDisruption, false, false, (Dictionary<int, int>)null, autoTimeout);
		}
	}
}
