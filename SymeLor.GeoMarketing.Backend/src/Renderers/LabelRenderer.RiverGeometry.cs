/*
 * Turns river geometry into placement runs for a label that follows the river, and builds river
 * polylines from stored segments. Label placement chains three steps over shared lists of runs: a
 * run is split where the river bends too far away from it, every point is moved sideways off the
 * river line, and the run is split again where it crosses segments already held in the layout
 * index. The resulting runs are then offered in order to CreateFreeLabel until one is accepted.
 * Separately, stored point lists are clipped to the layout box, and segments are joined into
 * sequences at shared end points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Shared;
using Project = SymeLor.GeoMarketing.Backend.Project;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
	public partial class LabelRenderer : IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource
	{
		/// <summary>
		/// Splits riverRun into sub-runs wherever the river points between the river indices
		/// matched to a run segment's two ends stray more than allowedDistance from that segment.
		/// correspondingPoints[i] holds the river indices for riverRun[i] and riverRun[i + 1].
		/// choice selects a forward or backward walk, and the walk wraps around the end of river.
		/// Sub-runs with fewer than two points are dropped. riverRun must be non-empty.
		/// </summary>
		private List<List<PointF>> RemoveLargeDistanceParts(PointF[] riverRun, PointF[] river, List<PairOf<int>> correspondingPoints, float allowedDistance, bool choice)
		{
			List<List<PointF>> newRun = new List<List<PointF>>();
			List<PointF> currentRun = new List<PointF>();
			currentRun.Add(riverRun[0]);
			for (int i = 0; i < riverRun.Length - 1; i++)
			{
				// When both ends of a segment map to the same river index, nothing is tested and
				// riverRun[i + 1] is not added to the run.
				if (correspondingPoints[i][0] != correspondingPoints[i][1])
				{
					// partLength ends as the number of steps minus one. Forward on a 10-point
					// river from 3 to 7 is 4 steps, so 3 points (4, 5, 6) are tested. From 8 to 1
					// the path is 9, 0, 1: 3 steps, so 2 points (9, 0) are tested.
					int partLength = -1;
					// This only counts the steps. The loop relies on the target index being
					// reachable, which holds for any index inside river.
					for (int k = correspondingPoints[i][0]; k != correspondingPoints[i][1]; partLength++)
					{
						if (choice)
						{
							if (k != river.Length - 1)
							{
								k++;
							}
							else
							{
								k = 0;
							}
						}
						else if (k != 0)
						{
							k--;
						}
						else
						{
							k = river.Length - 1;
						}
					}
					if (partLength > 0)
					{
						PointF[] partOfRiver = new PointF[partLength];
						// Starts one step past the first matched index in the walk direction.
						// Backward from 0 on a 10-point river gives (0 + 10 - 1) % 10 = 9.
						for (int k = choice ? (correspondingPoints[i][0] + 1) % river.Length : (correspondingPoints[i][0] + river.Length - 1) % river.Length, j = 0; j < partLength; j++)
						{
							PointF pf = river[k];
							// The river points are truncated toward zero to whole coordinates
							// before the distance test.
							partOfRiver[j] = new PointF((int)pf.X, (int)pf.Y);
							if (choice)
							{
								if (k != river.Length - 1)
								{
									k++;
								}
								else
								{
									k = 0;
								}
							}
							else if (k != 0)
							{
								k--;
							}
							else
							{
								k = river.Length - 1;
							}
						}
						bool added = false;
						// A single point beyond allowedDistance is enough to split the run at this
						// segment.
						for (int j = 0; j < partLength; j++)
						{
							double length = DistanceToLine(riverRun[i], riverRun[i + 1], partOfRiver[j]);
							if (length > allowedDistance)
							{
								added = true;
								break;
							}
						}
						if (added)
						{
							// Ends the current run here. A one-point run is discarded, so the next
							// run begins at riverRun[i + 1].
							if (currentRun.Count > 1)
							{
								newRun.Add(currentRun);
								currentRun = new List<PointF>();
							}
							else if (currentRun.Count == 1)
							{
								currentRun = new List<PointF>();
							}
						}
					}
					currentRun.Add(riverRun[i + 1]);
				}
			}
			// Keeps the trailing run only if it forms at least one segment.
			if (currentRun.Count > 1)
			{
				newRun.Add(currentRun);
			}
			return newRun;
		}

		/// <summary>
		/// Rounds each run to integer points and splits it where a segment crosses any segment
		/// stored in layoutIndex. The index is first queried with the segment's bounding box, and
		/// each candidate is then tested exactly with Intersection. Runs of exactly two points are
		/// never split, and forced skips the test entirely, so in either case a run is only
		/// rounded.
		/// </summary>
		private List<List<Point>> RemoveOverlappingParts(List<List<PointF>> riverRun, Generic2DIndex<PairOf<Point>> layoutIndex, bool forced)
		{
			List<List<Point>> newRun = new List<List<Point>>();
			List<PairOf<Point>> overlapping = new List<PairOf<Point>>();
			for (int j = 0; j < riverRun.Count; j++)
			{
				List<Point> currentRun = new List<Point>();
				currentRun.Add(PointFToPoint(riverRun[j][0]));
				for (int i = 0; i < riverRun[j].Count - 1; i++)
				{
					Point[] points = new Point[2];
					points[0] = PointFToPoint(riverRun[j][i]);
					points[1] = PointFToPoint(riverRun[j][i + 1]);
					// The query box starts at the first end point and is then grown by the second.
					RECTANGLE box = new RECTANGLE(points[0].X, points[0].Y, points[0].X, points[0].Y);
					box = box.AddL(points[1]);
					// A fresh list is used for every query, so hits from an earlier segment are
					// not counted again.
					overlapping = new List<PairOf<Point>>();
					layoutIndex.GetOverlapping(box, overlapping);
					bool overlapped = false;
					if (riverRun[j].Count > 2)
					{
						if (!forced)
						{
							for (int k = 0; k < overlapping.Count; k++)
							{
								if (Intersection(points[0], points[1], overlapping[k][0], overlapping[k][1]))
								{
									overlapped = true;
									break;
								}
							}
						}
						if (overlapped)
						{
							if (currentRun.Count > 1)
							{
								newRun.Add(currentRun);
								currentRun = new List<Point>();
							}
							else if (currentRun.Count == 1)
							{
								currentRun = new List<Point>();
							}
						}
					}
					currentRun.Add(points[1]);
				}
				if (currentRun.Count > 1)
				{
					newRun.Add(currentRun);
				}
			}
			return newRun;
		}

		/// <summary>
		/// Reports whether two segments cross or touch. Neither segment may have both end points of
		/// the other strictly on the same side of its line, so sharing an end point or a collinear
		/// overlap counts as an intersection.
		/// </summary>
		private bool Intersection(Point l1p1, Point l1p2, Point l2p1, Point l2p2)
		{
			return CounterClockwise(l1p1, l1p2, l2p1) * CounterClockwise(l1p1, l1p2, l2p2) <= 0
				&& !(CounterClockwise(l2p1, l2p2, l1p1) * CounterClockwise(l2p1, l2p2, l1p2) > 0);
		}

		/// <summary>
		/// Gives the orientation of p2 relative to the directed line p0 to p1, using the sign of
		/// the cross product a*d - b*c. For collinear points the result depends on where p2 lies
		/// along the line. With p0=(0,0) and p1=(2,0), p2=(1,0) gives 0, p2=(3,0) gives 1 because
		/// it lies past p1, and p2=(-1,0) gives -1 because it lies behind p0.
		/// </summary>
		private static int CounterClockwise(Point p0, Point p1, Point p2)
		{
			int a = p1.X - p0.X;
			int b = p1.Y - p0.Y;
			int c = p2.X - p0.X;
			int d = p2.Y - p0.Y;
			if (a * d > b * c)
			{
				return 1;
			}
			if (a * d < b * c)
			{
				return -1;
			}
			if (a * c < 0 || b * d < 0)
			{
				return -1;
			}
			if (a * a + b * b >= c * c + d * d)
			{
				return 0;
			}
			return 1;
		}
		/// <summary>
		/// The same orientation test as the integer overload, computed in float.
		/// </summary>
		private static int CounterClockwise(PointF p0, PointF p1, PointF p2)
		{
			float a = p1.X - p0.X;
			float b = p1.Y - p0.Y;
			float c = p2.X - p0.X;
			float d = p2.Y - p0.Y;
			if (a * d > b * c)
			{
				return 1;
			}
			if (a * d < b * c)
			{
				return -1;
			}
			if (a * c < 0 || b * d < 0)
			{
				return -1;
			}
			if (a * a + b * b >= c * c + d * d)
			{
				return 0;
			}
			return 1;
		}

		/// <summary>
		/// Moves every point of every run in place by one offset perpendicular to the chord from
		/// the river's first point to its last. The direction is the same for all points, so bends
		/// along the river do not change the offset.
		/// </summary>
		private static void ShiftOutward(ref List<List<PointF>> riverRun, PointF[] river, bool rightOrLeft, double fontSize, float lineWidth)
		{

			VectorF shift = default(VectorF);
			VectorF temp = default(VectorF);
			// The vector (dy, -dx) is perpendicular to the chord (dx, dy). It is then passed
			// through UnitVector.
			shift = new VectorF(river[river.Length - 1].Y - river[0].Y, -river[river.Length - 1].X + river[0].X);
			shift = shift.UnitVector();
			temp = new VectorF((float)(river[0].X + shift.x), (float)(river[0].Y + shift.y));
			// Flips the vector so that a point moved by it from river[0] falls on the side where
			// RightOrLeftToLine returns true. rightOrLeft then chooses that side or the opposite
			// one.
			if (!RightOrLeftToLine(river[0], river[river.Length - 1], VectorToPoint(temp)))
			{
				shift.x = -shift.x;
				shift.y = -shift.y;
			}
			foreach (List<PointF> run in riverRun)
			{
				for (int i = 0; i < run.Count; i++)
				{
					if (rightOrLeft)
					{
						// The offset is 0.8 * fontSize + 0.55 * lineWidth. A 10-unit font on a
						// 2-unit line moves each point 8 + 1.1 = 9.1 units.
						run[i] = new PointF((float)(run[i].X + shift.x * (0.8f * fontSize + 0.55 * lineWidth)), (float)(run[i].Y + shift.y * (0.8f * fontSize + 0.55 * lineWidth)));
					}
					else
					{
						run[i] = new PointF((float)(run[i].X - shift.x * (0.8f * fontSize + 0.55 * lineWidth)), (float)(run[i].Y - shift.y * (0.8f * fontSize + 0.55 * lineWidth)));
					}
				}
			}
		}
		
		/// <summary>
		/// Math.Round uses round-half-to-even here, so 2.5 becomes 2 and 3.5 becomes 4.
		/// </summary>
		private static Point PointFToPoint(PointF pointf)
		{
			return new Point((int)Math.Round(pointf.X), (int)Math.Round(pointf.Y));
		}
		private static PointF VectorToPoint(VectorF vector)
		{
			return new PointF(vector.x, vector.y);
		}

		/// <summary>
		/// Converts the run to floats and measures every segment, then asks WriteCenteredCaptions
		/// to center the text over the full length, from 0 to runLength. If that fails and forced
		/// is set, ForceCaptions draws the text anyway and the method reports success. A one-point
		/// run yields no segments and a length of 0.
		/// </summary>
		private bool WriteRiverLabel(List<Point> run, int fontIndex, FontDescription[] layoutFont, char[][] charList, DrawManager drawManager, Generic2DIndex<bool> overlapData, Generic2DIndex<bool> borderOverlapData, List<MapLayerOverlapData.FreeLabel> drawnLabels, float[][] characterCenters, float[] columnTextWidths, float totalTextWidth, bool forced)
		{

			PointF[] riverRun = new PointF[run.Count];
			for (int i = 0; i < riverRun.Length; i++)
			{
				riverRun[i] = new PointF(run[i].X, run[i].Y);
			}
			// Each entry holds the segment's dx, dy and Euclidean length. For example, (0,0) to
			// (3,4) gives 3, 4 and 5.
			PathSegmentDescription[] descriptionList = new PathSegmentDescription[riverRun.Length - 1];
			double runLength = 0;
			for (int i = 0; i < riverRun.Length - 1; i++)
			{
				descriptionList[i].dx = (float)(riverRun[i + 1].X - riverRun[i].X);
				descriptionList[i].dy = (float)(riverRun[i + 1].Y - riverRun[i].Y);
				descriptionList[i].Length = (float)Math.Sqrt(descriptionList[i].dx * descriptionList[i].dx + descriptionList[i].dy * descriptionList[i].dy);
				runLength += descriptionList[i].Length;
			}
			bool result = WriteCenteredCaptions(drawManager, charList, fontIndex, layoutFont, totalTextWidth, 0, runLength, characterCenters, descriptionList, riverRun, overlapData, borderOverlapData, drawnLabels, true);
			if (forced && !result)
			{
				ForceCaptions(drawManager, charList, fontIndex, layoutFont, totalTextWidth, 0, runLength, characterCenters, descriptionList, riverRun, overlapData, borderOverlapData, drawnLabels);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Single-font form of the method above. It uses WriteCenteredCaption and ForceCaption with
		/// the same fallback when forced is set.
		/// </summary>
		private bool WriteRiverLabel(List<Point> run, int fontIndex, FontDescription layoutFont, char[] charList, DrawManager drawManager, Generic2DIndex<bool> overlapData, Generic2DIndex<bool> borderOverlapData, List<MapLayerOverlapData.FreeLabel> drawnLabels, float[] characterCenters, float totalTextWidth, bool forced)
		{

			PointF[] riverRun = new PointF[run.Count];
			for (int i = 0; i < riverRun.Length; i++)
			{
				riverRun[i] = new PointF(run[i].X, run[i].Y);
			}
			PathSegmentDescription[] descriptionList = new PathSegmentDescription[riverRun.Length - 1];
			double runLength = 0;
			for (int i = 0; i < riverRun.Length - 1; i++)
			{
				descriptionList[i].dx = (float)(riverRun[i + 1].X - riverRun[i].X);
				descriptionList[i].dy = (float)(riverRun[i + 1].Y - riverRun[i].Y);
				descriptionList[i].Length = (float)Math.Sqrt(descriptionList[i].dx * descriptionList[i].dx + descriptionList[i].dy * descriptionList[i].dy);
				runLength += descriptionList[i].Length;
			}
			bool result = WriteCenteredCaption(drawManager, charList, fontIndex, layoutFont, totalTextWidth, 0, runLength, characterCenters, descriptionList, riverRun, overlapData, borderOverlapData, drawnLabels, true);
			if (forced && !result)
			{
				ForceCaption(drawManager, charList, fontIndex, layoutFont, totalTextWidth, 0, runLength, characterCenters, descriptionList, riverRun, overlapData, borderOverlapData, drawnLabels);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Runs the placement pipeline: split at large distances, shift outward, then split at
		/// overlaps. Each resulting run is tried with CreateFreeLabel, and the method returns true
		/// at the first run that is accepted. It returns false when no run is accepted or none
		/// survive.
		/// </summary>
		private bool WriteRiverName(PointF[] riverRun, PointF[] river, bool rightOrLeft, float[] fontSize, int fontIndex, FontDescription[][] layoutFonts, string[] labelList, Generic2DIndex<PairOf<Point>> layoutIndex, List<PairOf<int>> correspondingPoints, bool choice, DrawManager drawManager, Generic2DIndex<bool> overlapData, List<MapLayerOverlapData.FreeLabel> drawnLabels, StreetLabelData sld, float lineWidth, float[] columnTextWidths, float totalTextWidth, bool forced)
		{
			bool result = false;

			// The allowed deviation comes from the first font size only. A size of 10 allows 16
			// units.
			List<List<PointF>> newRiverRun = RemoveLargeDistanceParts(riverRun, river, correspondingPoints, 1.6f * fontSize[0], choice);
			float maxFontSize = 0;
			for (int i = 0; i < fontSize.Length; i++)
			{
				maxFontSize = Math.Max(maxFontSize, fontSize[i]);
			}
			// The shift uses the largest font size so that the tallest line of text clears the
			// river.
			ShiftOutward(ref newRiverRun, river, rightOrLeft, maxFontSize, lineWidth);
			List<List<Point>> pointRuns = RemoveOverlappingParts(newRiverRun, layoutIndex, forced);
			for (int i = 0; i < pointRuns.Count; i++)
			{
				// Every attempt gets a new, empty dictionary.
				if (CreateFreeLabel(drawManager, sld, new Dictionary<Point, bool>(), overlapData, forced, drawnLabels, layoutFonts, fontIndex, labelList, pointRuns[i].ToArray()))
				{
					result = true;
					break;
				}
			}
			return result;
		}


		/// <summary>
		/// Joins sequences that share end points, doing the straightest joints first. A single
		/// sequence is returned unchanged. The Start of sequence i is written as i and its End as
		/// ~i, so index 2 stands for the start of sequence 2 and -3 for its end. Pairs affected by
		/// a merge are removed or renumbered. Angles keep the values computed before any merge.
		/// </summary>
		private void MergeSequences(List<Sequence> seqList, IProjection proj)
		{
			if (seqList.Count == 1)
			{
				return;
			}
			List<PairOf<int>> correspondingSequences = new List<PairOf<int>>();
			List<double> angle = new List<double>();
			for (int i = 0; i < seqList.Count; i++)
			{
				for (int j = i + 1; j < seqList.Count; j++)
				{
					// Each of the four checks records one coinciding end pair, together with the
					// angle at the shared point between the two far ends.
					if (seqList[i].Start.Equals(seqList[j].Start))
					{
						correspondingSequences.Add(new PairOf<int>(i, j));
						angle.Add(Angle(seqList[i].End, seqList[i].Start, seqList[j].End, proj));
					}
					if (seqList[i].End.Equals(seqList[j].Start))
					{
						correspondingSequences.Add(new PairOf<int>(~i, j));
						angle.Add(Angle(seqList[i].Start, seqList[i].End, seqList[j].End, proj));
					}
					if (seqList[i].Start.Equals(seqList[j].End))
					{
						correspondingSequences.Add(new PairOf<int>(i, ~j));
						angle.Add(Angle(seqList[i].End, seqList[i].Start, seqList[j].Start, proj));
					}
					if (seqList[i].End.Equals(seqList[j].End))
					{
						correspondingSequences.Add(new PairOf<int>(~i, ~j));
						angle.Add(Angle(seqList[i].Start, seqList[i].End, seqList[j].Start, proj));
					}
				}
			}
			PairOf<int>[] correspondingSequencesArray = correspondingSequences.ToArray();
			double[] angles = angle.ToArray();
			// Sorts the pairs by ascending angle, and the loop below takes pairs from the end.
			// Angles near pi, meaning nearly straight continuations, are therefore merged first.
			Array.Sort(angles, correspondingSequencesArray);
			correspondingSequences = new List<PairOf<int>>(correspondingSequencesArray);
			while (correspondingSequences.Count > 0)
			{
				PairOf<int> lastSeqPair = correspondingSequences[correspondingSequences.Count - 1];
				int first = lastSeqPair[0];
				int second = correspondingSequences[correspondingSequences.Count - 1][1];
				correspondingSequences.RemoveAt(correspondingSequences.Count - 1);
				// After renumbering, a pair can name both ends of one sequence, such as (~3, 3).
				// That would close a loop, so such a pair is skipped.
				if (first != ~second)
				{
					// The sequence that stays is ~first or first, and the one removed is ~second
					// or second. The second sequence is reversed when it meets with the same kind
					// of end as the first, end to end or start to start.
					if (first < 0)
					{
						if (second < 0)
						{
							Sequence temp = seqList[~second];
							temp.Reverse();
							seqList[~first].AddLastSequence(temp);
							seqList.RemoveAt(~second);
						}
						else
						{
							Sequence temp = seqList[second];
							seqList[~first].AddLastSequence(temp);
							seqList.RemoveAt(second);
						}
					}
					else
					{
						if (second < 0)
						{
							Sequence temp = seqList[~second];
							seqList[first].AddFirstSequence(temp);
							seqList.RemoveAt(~second);
						}
						else
						{
							Sequence temp = seqList[second];
							temp.Reverse();
							seqList[first].AddFirstSequence(temp);
							seqList.RemoveAt(second);
						}
					}
					// A pair that uses either merged end is dropped, so at a junction only the
					// chosen continuation is joined.
					for (int j = correspondingSequences.Count - 1; j >= 0; j--)
					{
						PairOf<int> rp = correspondingSequences[j];
						if (rp[0] == first || rp[1] == first || rp[0] == second || rp[1] == second)
						{
							correspondingSequences.RemoveAt(j);
						}
						else
						{
							// The removed sequence's other end becomes the surviving sequence's
							// end on that side, so references to it are redirected to first.
							if (rp[0] == ~second)
							{
								rp[0] = first;
							}
							if (rp[1] == ~second)
							{
								rp[1] = first;
							}
							// Shifts indices past the removed entry down by one. For example, with
							// check = 2, index 3 becomes 2 and ~3 (-4) becomes ~2 (-3).
							int check = second;
							if (check < 0)
							{
								check = ~check;
							}
							if (rp[0] > check)
							{
								rp[0] -= 1;
							}
							if (rp[1] > check)
							{
								rp[1] -= 1;
							}
							if (rp[0] < ~check)
							{
								rp[0] += 1;
							}
							if (rp[1] < ~check)
							{
								rp[1] += 1;
							}
							correspondingSequences[j] = rp;
						}
					}
				}
			}
		}
		/// <summary>
		/// Returns the angle at v between the directions toward p and toward q, measured after
		/// projection, in radians from 0 to pi. A straight line through v gives pi.
		/// </summary>
		private double Angle(Point p, Point v, Point q, IProjection proj)
		{
			PointF PROJ_P = proj.Project(p);
			PointF PROJ_Q = proj.Project(q);
			PointF PROJ_V = proj.Project(v);
			PointF vec_1 = new PointF(PROJ_V.X - PROJ_P.X, PROJ_V.Y - PROJ_P.Y);
			PointF vec_2 = new PointF(PROJ_V.X - PROJ_Q.X, PROJ_V.Y - PROJ_Q.Y);
			double temp = ((vec_1.X * vec_2.X + vec_1.Y * vec_2.Y) / Math.Sqrt(vec_1.X * vec_1.X + vec_1.Y * vec_1.Y) / Math.Sqrt(vec_2.X * vec_2.X + vec_2.Y * vec_2.Y));
			return Math.Acos(temp);
		}

		private static float Distance2D(PointF p1, PointF p2)
		{
			return (float)Math.Sqrt((p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y));
		}
		private static double Distance2D(Point p1, Point p2)
		{
			return Math.Sqrt((p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y));
		}

		/// <summary>
		/// Reads the first part's point list of a geo object from the project's geodata block. It
		/// returns null when the object has no parts or the part has fewer than two points.
		/// </summary>
		unsafe private Point[] GetPointsAtOffset(long geoObjectOffset)
		{
			Project project = (Project)_layer.Project;
			SymeLor.GeoMarketing.Interfaces.RGX_GeoObjectHeader geoObjHead = default(SymeLor.GeoMarketing.Interfaces.RGX_GeoObjectHeader);

			project.ReadTo(_layer.GeodataBlockOffset, geoObjectOffset, &geoObjHead, sizeof(SymeLor.GeoMarketing.Interfaces.RGX_GeoObjectHeader), _layer.Key);
			if (geoObjHead.ChildCount == 0)
			{
				return null;
			}
			SymeLor.GeoMarketing.Interfaces.RGX_ObjectPartHeader partHead = default(SymeLor.GeoMarketing.Interfaces.RGX_ObjectPartHeader);

			// The first part header sits directly after the object header.
			project.ReadTo(_layer.GeodataBlockOffset, geoObjectOffset + sizeof(SymeLor.GeoMarketing.Interfaces.RGX_GeoObjectHeader), &partHead, sizeof(SymeLor.GeoMarketing.Interfaces.RGX_ObjectPartHeader), _layer.Key);
			if (partHead.ChildCount < 2)
			{
				return null;
			}

			Point[] pts = new Point[partHead.ChildCount];
			// The array is pinned while ReadTo writes into it. Each Point takes 8 bytes, two
			// 32-bit ints, which gives the byte count below.
			fixed (Point* ptsptr = pts)
			{
				project.ReadTo(_layer.GeodataBlockOffset, geoObjectOffset + sizeof(SymeLor.GeoMarketing.Interfaces.RGX_GeoObjectHeader) + sizeof(SymeLor.GeoMarketing.Interfaces.RGX_ObjectPartHeader), ptsptr, 8 * partHead.ChildCount, _layer.Key);
			}
			return pts;
		}

		/// <summary>
		/// Lazily yields each maximal stretch of consecutive points that lies inside layoutBox
		/// after projection and tf, as a pair of index bounds and a pair of end points. Stretches
		/// of one point are skipped. With inside flags F,T,T,T,F,T, only (1,3) is yielded. The
		/// object is read on the first enumeration.
		/// </summary>
		private IEnumerable<KeyValuePair<PairOf<int>, PairOf<Point>>> GetStartEndPoints(int unsortedIndex, IProjection projection, Transformation tf, RectF layoutBox)
		{
			long geoObjectOffset = _layer.GetGeoObjectOffset_Unsorted_Impl(unsortedIndex);
			Point[] pts = GetPointsAtOffset(geoObjectOffset);
			if (pts != null)
			{
				int startValid = -1;
				for (int i = 0; i < pts.Length; i++)
				{
					if (layoutBox.IsPointInsideL(tf.ApplyForward(projection.Project(pts[i]))))
					{
						if (startValid < 0)
						{
							startValid = i;
						}
					}
					else
					{
						// The stretch ended at the previous point and is yielded only if it spans
						// at least two points.
						if (startValid >= 0 && startValid < i - 1)
						{
							yield return new KeyValuePair<PairOf<int>, PairOf<Point>>(new PairOf<int>(startValid, i - 1), new PairOf<Point>(pts[startValid], pts[i - 1]));
						}
						startValid = -1;
					}
				}
				// Handles a stretch that runs to the last point, which no outside point closes.
				if (startValid >= 0 && startValid < pts.Length - 1)
				{
					yield return new KeyValuePair<PairOf<int>, PairOf<Point>>(new PairOf<int>(startValid, pts.Length - 1), new PairOf<Point>(pts[startValid], pts[pts.Length - 1]));
				}
			}
		}

		/// <summary>
		/// Wraps each segment in a Sequence and joins them once through checkConnections. The loop
		/// body runs a single time because checkConnections returns true on every path.
		/// </summary>
		private List<Sequence> CombineSegmentsToSequences(List<StreetSatelliteRecord> segments)
		{
			List<Sequence> seqs = new List<Sequence>();
			foreach (StreetSatelliteRecord pair in segments)
			{
				Sequence seq = new Sequence(pair);
				seqs.Add(seq);
			}
			while (!checkConnections(ref seqs)) ;
			return seqs;
		}

		/// <summary>
		/// Counts how many sequences end at each point, then joins the two sequences at every point
		/// counted exactly twice. The counts are taken once, before any join.
		/// </summary>
		private bool checkConnections(ref List<Sequence> segments)
		{
			Dictionary<Point, int> pointsMap = new Dictionary<Point, int>();
			for (int i = 0; i < segments.Count; i++)
			{
				var seg = segments[i];
				if (pointsMap.ContainsKey(seg.Start)) { pointsMap[seg.Start] += 1; } else { pointsMap.Add(seg.Start, 1); }
				// A sequence whose Start equals its End counts once at that point.
				if (pointsMap.ContainsKey(seg.End) && seg.Start != seg.End) { pointsMap[seg.End] += 1; } else if (!pointsMap.ContainsKey(seg.End)) { pointsMap.Add(seg.End, 1); }
			}
			foreach (KeyValuePair<Point, int> p in pointsMap)
			{
				if (p.Value == 2)
				{
					Sequence s = null, found = null;
					int index = 0;
					// Finds the first two sequences that touch the point. If the first one is
					// closed at that point, the search stops and no join is made.
					while (found == null)
					{
						if (segments[index].Start == p.Key || segments[index].End == p.Key)
							if (s == null)
							{
								s = segments[index];
								if (segments[index].Start == p.Key && segments[index].End == p.Key) break;
							}
							else
								found = segments[index];
						index++;
					}
					// found is attached at the matching end of s and removed from the list.
					if (found != null)
					{
						if (s.Start == p.Key)
							s.AddFirstSequence(found);
						else
							s.AddLastSequence(found);
						segments.Remove(found);
					}
				}
			}
			return true;
		}
	}
}
