using System;
using System.Xml;
using System.Drawing;
using System.IO;
using System.Collections.Generic;

using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
	/// <summary>
	/// Class representing a Stream renderer.
	/// </summary>
	public class FlowRenderer : IBackendRenderer
	{
		#region members / construction
		protected enum Direction { RightDown = 0, RightUp = 1, LeftDown = 2, LeftUp = 3 };

		//factor by which the stacked object widths will be multiplied
		//by the factor, above the real objects' width there is some kind of space
		//left for paddings (that area could cause "falsely" overlapping objects)
		const float PADDING_FACTOR = 1.1f;
		//threshold for combining stream objects that overlap in layout
		const int COMBINE_THRESHOLD = 500;
		//maximum layout width of the top level group box
		//the top level group box represents all objects and has the given
		//maximum width. the other groups get smaller and smaller dependent
		//of their own value sum and that of all other groups
		const float MAX_WIDTH = 2000;

		private class GroupDescription
		{
			public object Value;

			public int SourceIndex;

			public int[] TargetIndices;
		}

		// Owner, can be Layout or Layer or Map or Project
		private ProjectMember _owner;

		// Key and actual MapLayer object this renderer belongs to
		// may be null if this renderer belongs to a Layer
		private MapLayer _mapLayer;

		private Layer _layer;

		// Custom data object for this renderer
		private FlowRendererData _data;

		private bool _disposed;

		// Cache
		private Dictionary<object, GroupDescription> _groups;

		private Column locationColumn;

		private Column _sourceColumn;

		private Column _streamColumn;

		private Layer _sourceLayer;

		private MapLayer _sourceMapLayer;

		private IndividualRenderer _objectRenderer;

		//used for indexing the _values array
		private NaturalStringComparer _stringComparer = new NaturalStringComparer();

		/// <summary>
		/// Simple constructor for runtime only
		/// </summary>
		public FlowRenderer(Layer owner)
		{
			_owner = owner;
			_layer = owner;
			_mapLayer = null;

			_data = new FlowRendererData();
		
			_disposed = false;
		}

		/// <summary>
		/// Simple constructor for runtime only
		/// </summary>
		public FlowRenderer(MapLayer owner)
		{
			// The owner here is the layout of the map rather than the layer, so transactions and
			// locks go through the layout.
			_owner = (Layout)((ILayoutElement)owner.Map).Layout;
			_layer = (Layer)owner.Layer;
			_mapLayer = owner;

			_data = new FlowRendererData();

			_disposed = false;
		}

		/// <summary>
		/// Constructor for loading from file, <see cref="Backend.RendererClasses.LoadRenderer"/>
		/// </summary>
		public FlowRenderer(Layer owner, XmlElement element)
		{
			_owner = owner;
			_layer = owner;
			_mapLayer = null;

			_disposed = false;

			LoadData(element);
		}

		/// <summary>
		/// Constructor for loading from file, <see cref="Backend.RendererClasses.LoadRenderer"/>
		/// </summary>
		public FlowRenderer(MapLayer owner, XmlElement element)
		{
			_owner = (Layout)((ILayoutElement)owner.Map).Layout;
			_layer = (Layer)owner.Layer;
			_mapLayer = owner;

			_disposed = false;

			LoadData(element);
		}

		#endregion

		/// <summary>
		/// Used for event sending
		/// </summary>
		public object[] ChangePath { get { if (_mapLayer != null) return _mapLayer.ChangePath; return _layer.ChangePath; } }

		public bool SaveForReplay(EventHub.EventType type)
		{
			return true;
		}

		#region draw methods
		/// <summary>
		/// main draw method for the renderer: 
		/// first, draw all layer objects in the given colors
		/// then draw the markers as descirbed by this renderer.
		/// <param name="geoBox">Part of the layer to draw</param>
		/// <param name="dm">DrawManager to draw with</param>
		/// <param name="safeGeoDistance">How far (in mm) can relevant map objects lie outside of geoBox?</param>
		/// <param name="sortedIndices">A sorted array of unsorted layer indices that will be passed to the drawing method</param>
		/// </summary>
		public void Draw(BoundingBox geoBox, DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance, int[] sortedIndices)
		{
			// don't draw if column settings invalid
			if (_data.LocationColumnID < 0 || _data.StreamColumnID < 0 || _data.SourceColumnID < 0)
				return;

			// draw objects first
			if (_data.DrawObjects && _objectRenderer == null)
			{
				foreach (ILayerRenderer renderer in _mapLayer.Renderers)
				{
					IBackendRenderer cast = (IBackendRenderer)renderer;
					if (cast.Type == 1)
					{
						_objectRenderer = (IndividualRenderer)cast;
						break;
					}
				}
			}

			if (_data.DrawObjects && _layer.Type != LayerType.Point && _objectRenderer != null)
				_objectRenderer.DrawTransparent(geoBox, dm, dmBuffer, safeGeoDistance, sortedIndices);

			// draw anchor points of points layers
			dm.LayerType = LayerType.Area;

			if (_groups == null)
				CacheValues();

			if (_groups == null || _groups.Count == 0)
				return; // all positions for flow renderer have been invalid

			dm.InitBrushes(_data.Brushes.Length);

			for (int i = 0; i < _data.Brushes.Length; ++i)
			{
				dm.SetupBrush(i, _data.Brushes[i]);
			}

			dm.InitPens(_data.Brushes.Length);

			for (int i = 0; i < _data.Brushes.Length; ++i)
			{
				PenDescription pen = PenDescription.CreateDefault();
				pen.Parts[0].Foreground = _data.Brushes[i].Foreground;
				dm.SetupPen(i, pen);
			}

			Transformation transformation = dm.Transformation;
			IProjection projection = dm.Projection;

			RectF rectangle = new RectF(dm.EffectiveMapRectangle);
			Point referencePoint = dm.ReferencePoint;

			//calculate the width of the incoming streams
			//also store them in a dictionary for overall use in a faster way
			//also store all the target points coordinates in a dictionary for overall use in a faster way
			Dictionary<int, float> weightedStreamWidths = new Dictionary<int, float>();
			Dictionary<int, PointF> targetLayoutCoords = new Dictionary<int, PointF>();
			for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
			{
				if (!_layer.IsDeletedOrGrouped_Impl(i) && _mapLayer.IsObjectVisible_Impl(i))
				{
					if (!_streamColumn.IsNullable_Impl || !_streamColumn.IsNull_Impl(i))
					{
						float strangWidth = (float)_streamColumn.GetValueAsDecimal(i);
						weightedStreamWidths.Add(i, strangWidth);

						//save mapping from PhysicalObjecktIndex to Layoutcoordinates
						Point geoPoint = _layer.GetGeoObjectCentroid_Unsorted_Impl(i);
						targetLayoutCoords.Add(i, transformation.ApplyForward(projection.Project(geoPoint)));
					}
				}
			}

			//step 1:
			//summary of total target width
			//the total width is simply the sum of all group sums
			//could be any value greater or equal the sum of the largest group found so far
			Dictionary<object, float> groupSums = new Dictionary<object, float>(); //stores all group sums as pixel value
			float combinedGroupSums = 0.0f; //sum of all group sums

			foreach (GroupDescription group in _groups.Values)
			{
				float combinedTargetHeight = 0.0f; //aggregate all stream's width to calculate the height for the group
				foreach (int index in group.TargetIndices)
				{
					combinedTargetHeight += weightedStreamWidths[index];
				}
				//store the group sums
				groupSums.Add(group.Value, combinedTargetHeight);
				combinedGroupSums += combinedTargetHeight;
			}

			//step 2:
			//use a maximum height of all stream widths combined
			//also calculate the width of each stream dependent to the new given height
			float wholeWidth = MAX_WIDTH; //fixed maximum width of the total summarized stream
			//store weighted widths of stream values for each aggregared group
			Dictionary<object, float> groupWidths = new Dictionary<object, float>(); //stores all group widths as pixel value

			foreach (object key in groupSums.Keys)
			{
				// basic calculation of all group widths
				groupWidths.Add(key, wholeWidth * (groupSums[key] / combinedGroupSums));
			}

			//adapt wholeWidth and thus all groupWidths depending on pixelsize of objects
			DetermineWholeWidth(_sourceLayer, _groups, transformation, projection, weightedStreamWidths, targetLayoutCoords, ref wholeWidth, ref groupSums, ref groupWidths);

			//step 3:
			//calculate all four intersections per group and draw all four types of stream

			//loop over the same loop as before, but this time use for calculating the strang coordinates
			foreach (GroupDescription group in _groups.Values)
			{
				//remember the index to extract relevant values
				int brushIndex = this.GetValueIndex(group.Value);

				//get the accordant index in the PHYSICAL table to determine the parameters of the strings
				Point sourceGeoCoords = _sourceLayer.GetGeoObjectCentroid_Unsorted_Impl(group.SourceIndex);
				//translate into layout coords
				PointF sourceLayoutCoords = transformation.ApplyForward(projection.Project(sourceGeoCoords));

				// Each target lands in one of eight octants around the source. Index 0/1 feed the
				// down stream, 2/3 the left, 4/5 the up and 6/7 the right one. A target straight
				// beside, above or below the source goes to the stream of that side; only one at
				// the source itself is not drawn.
				List<int>[] sections = new List<int>[8];
				for (int i = 0; i < 8; ++i)
				{
					sections[i] = new List<int>();
				}

				foreach (int valueIndex in group.TargetIndices)
				{
					//if first and seconds cast are < 0, its up left
					//if first cast is <0 and seconds >0, its down left and so on
					float size_x = targetLayoutCoords[valueIndex].X - sourceLayoutCoords.X;
					float size_y = targetLayoutCoords[valueIndex].Y - sourceLayoutCoords.Y;
					if (size_x < 0 && size_y <= 0)
					{
						if (Math.Abs(size_x) <= Math.Abs(size_y))
							sections[0].Add(valueIndex);
						else
							sections[3].Add(valueIndex);
					}
					else
						if (size_x <= 0 && size_y > 0)
						{
							if (Math.Abs(size_x) <= Math.Abs(size_y))
								sections[4].Add(valueIndex);
							else
								sections[2].Add(valueIndex);
						}
						else
							if (size_x >= 0 && size_y < 0)
							{
								if (Math.Abs(size_x) <= Math.Abs(size_y))
									sections[1].Add(valueIndex);
								else
									sections[7].Add(valueIndex);
							}
							else
								if (size_x > 0 && size_y >= 0)
								{
									if (Math.Abs(size_x) <= Math.Abs(size_y))
										sections[5].Add(valueIndex);
									else
										sections[6].Add(valueIndex);
								}
				}

				//calculate the value sum and the width of each of the four streams
				//left stream
				float leftSum = 0.0f;
				foreach (int index in sections[2])
				{
					leftSum += weightedStreamWidths[index];
				}
				foreach (int index in sections[3])
				{
					leftSum += weightedStreamWidths[index];
				}
				// The widths use combinedGroupSums and wholeWidth, not the per-group width, so
				// streams of different sources share one scale. wholeWidth has already been shrunk
				// by DetermineWholeWidth at this point.
				float leftWidth = leftSum / combinedGroupSums * wholeWidth;
				//right stream
				float rightSum = 0.0f;
				foreach (int index in sections[6])
				{
					rightSum += weightedStreamWidths[index];
				}
				foreach (int index in sections[7])
				{
					rightSum += weightedStreamWidths[index];
				}
				float rightWidth = rightSum / combinedGroupSums * wholeWidth;
				//down stream
				float downSum = 0.0f;
				foreach (int index in sections[0])
				{
					downSum += weightedStreamWidths[index];
				}
				foreach (int index in sections[1])
				{
					downSum += weightedStreamWidths[index];
				}
				float downWidth = downSum / combinedGroupSums * wholeWidth;
				//up stream
				float upSum = 0.0f;
				foreach (int index in sections[4])
				{
					upSum += weightedStreamWidths[index];
				}
				foreach (int index in sections[5])
				{
					upSum += weightedStreamWidths[index];
				}
				float upWidth = upSum / combinedGroupSums * wholeWidth;

				//get maximum stream width out of all 4 streams (will be taken 
				//as length for the split positions)
				float distanceFromSource = 0.5f * Math.Max(Math.Max(leftWidth, rightWidth), Math.Max(downWidth, upWidth));

				//left stream
				DrawLeftStrang(dm, ref rectangle, weightedStreamWidths, targetLayoutCoords, brushIndex, ref sourceLayoutCoords, sections, leftSum, leftWidth, groupSums[group.Value], distanceFromSource);
				//right stream
				DrawRightStrang(dm, ref rectangle, weightedStreamWidths, targetLayoutCoords, brushIndex, ref sourceLayoutCoords, sections, rightSum, rightWidth, groupSums[group.Value], distanceFromSource);
				//up stream
				DrawUpStrang(dm, ref rectangle, weightedStreamWidths, targetLayoutCoords, brushIndex, ref sourceLayoutCoords, sections, upSum, upWidth, groupSums[group.Value], distanceFromSource);
				//down stream
				DrawDownStrang(dm, ref rectangle, weightedStreamWidths, targetLayoutCoords, brushIndex, ref sourceLayoutCoords, sections, downSum, downWidth, groupSums[group.Value], distanceFromSource);
			}

			// draw objects last so that the markers are over it in case they're transparent
			if (_data.DrawObjects && _layer.Type == LayerType.Point && _objectRenderer != null)
				_objectRenderer.Draw(geoBox, dm, dmBuffer, safeGeoDistance, sortedIndices);
		}

		private void DrawUpStrang(DrawManager dm, ref RectF mapRect, Dictionary<int, float> values, Dictionary<int, PointF> targetLayoutCoords, int brushIndex, ref PointF sourceLayoutCoords, List<int>[] sections, float strangSum, float strangWidth, float groupSum, float distanceFromSource)
		{
			//left arrow up
			List<float> xCoords = new List<float>();
			List<List<int>> groups = new List<List<int>>();

			int[] curIndices = sections[5].ToArray();
			float[] yCoords = new float[curIndices.Length];
			for (int i = 0; i < curIndices.Length; ++i)
			{
				yCoords[i] = targetLayoutCoords[curIndices[i]].Y;
			}
			// Targets are sorted by coordinate, so the clustering below only ever compares a group
			// with its nearest following neighbour.
			Array.Sort(yCoords, curIndices);
			List<int> groupList = new List<int>();
			List<float> posList = new List<float>();
			for (int i = 0; i < curIndices.Length; ++i)
			{
				//add first element to a new group and remember its position
				groupList.Add(curIndices[i]);
				posList.Add(yCoords[i]);
				//loop over remaining indices to examine possible groups
				while (i + 1 < yCoords.Length)
				{
					float groupPosition = 0;
					for (int j = 0; j < posList.Count; ++j)
					{
						groupPosition += posList[j];
					}
					groupPosition /= posList.Count;

					float width = 0;
					for (int j = 0; j < groupList.Count; ++j)
					{
						width += values[groupList[j]];
					}

					float distanceToNextNotInclGroup = yCoords[i + 1] - groupPosition;

					float widthSum = width * 0.5f + values[curIndices[i + 1]];
					float overlappingPercentage = widthSum / strangSum;
					float streamWidthInGroup = ((float)strangWidth * overlappingPercentage);

					if (streamWidthInGroup > distanceToNextNotInclGroup)
					{
						//! add
						++i;
						groupList.Add(curIndices[i]);
						posList.Add(yCoords[i]);
					}
					else
					{
						break;
					}
				}
				//add the group to the total list
				//replace the current group with a new empty group as this group is full and we need a new one
				//calculate the x coordinate for this group
				float meanPos = 0.0f;
				for (int j = 0; j < posList.Count; ++j)
				{
					meanPos += posList[j];
				}
				meanPos /= posList.Count;
				float summarySum = 0.0f;
				for (int j = 0; j < groupList.Count; ++j)
				{
					summarySum += values[groupList[j]];
				}
				float groupWidth = summarySum / strangSum * strangWidth;
				// The stored value is where the group leaves the trunk, offset by its own width
				// from the mean target position. Groups are then walked in the order of this
				// value.
				xCoords.Add(meanPos - groupWidth);
				groups.Add(groupList);
				groupList = new List<int>();
				//clear elements in empty group
				posList.Clear();
			}
			//right arrow up
			curIndices = sections[4].ToArray();
			yCoords = new float[curIndices.Length];
			for (int i = 0; i < curIndices.Length; ++i)
			{
				yCoords[i] = targetLayoutCoords[curIndices[i]].Y;
			}
			Array.Sort(yCoords, curIndices);
			groupList = new List<int>();
			posList = new List<float>();
			for (int i = 0; i < curIndices.Length; ++i)
			{
				//add first element to a new group and remember its position
				groupList.Add(curIndices[i]);
				posList.Add(yCoords[i]);
				//loop over remaining indices to examine possible groups
				while (i + 1 < yCoords.Length)
				{
					float groupPosition = 0;
					for (int j = 0; j < posList.Count; ++j)
					{
						groupPosition += posList[j];
					}
					groupPosition /= posList.Count;

					float width = 0.0f;
					for (int j = 0; j < groupList.Count; ++j)
					{
						width += values[groupList[j]];
					}
					float distanceToNextNotInclGroup = yCoords[i + 1] - groupPosition;

					float widthSum = width * 0.5f + values[curIndices[i + 1]];
					float overlappingPercentage = widthSum / strangSum;
					float streamWidthInGroup = ((float)strangWidth * overlappingPercentage);

					if (streamWidthInGroup > distanceToNextNotInclGroup)
					{
						//! add
						++i;
						groupList.Add(curIndices[i]);
						posList.Add(yCoords[i]);
					}
					else
					{
						break;
					}
				}
				//add the group to the total list
				//replace the current group with a new empty group as this group is full and we need a new one
				//calculate the x coordinate for this group
				float meanPos = 0.0f;
				for (int j = 0; j < posList.Count; ++j)
				{
					meanPos += posList[j];
				}
				meanPos /= posList.Count;
				float summarySum = 0.0f;
				for (int j = 0; j < groupList.Count; ++j)
				{
					summarySum += values[groupList[j]];
				}
				float groupWidth = summarySum / strangSum * strangWidth;
				xCoords.Add(meanPos - groupWidth);
				groups.Add(groupList);
				groupList = new List<int>();
				//clear elements in empty group
				posList.Clear();
			}

			//combine groups and draw
			//now we have apparently x-sorted groups and their x position
			//since we wanna loop from left to right, sort by x coordinate
			List<int>[] groupArr = groups.ToArray();
			float[] xCoordArr = xCoords.ToArray();
			// Array.Sort with a key array reorders groupArr in step with xCoordArr, keeping each
			// group paired with its leave position.
			Array.Sort(xCoordArr, groupArr);
			float xstep = sourceLayoutCoords.X;
			float ystep = sourceLayoutCoords.Y;
			bool foundbranch = false;
			float branchpoint = sourceLayoutCoords.Y + distanceFromSource;
			for (int i = 0; i < xCoordArr.Length; ++i)
			{
				//get new widthstep
				float summarySum = 0.0f;
				for (int j = 0; j < groupArr[i].Count; ++j)
				{
					summarySum += values[groupArr[i][j]];
				}
				float widthstep = summarySum / strangSum * strangWidth;

				// Nothing is drawn until the first group lies beyond the branch point. Groups
				// before it are still subtracted from strangWidth and strangSum below, so the
				// trunk narrows even where it is not drawn.
				if (!foundbranch && xCoordArr[i] > branchpoint) // => our branch
				{
					//draw initial down arrow, if desired
					if (_data.IncomingArrows)
						DrawDownArrow(dm, brushIndex, new PointF(sourceLayoutCoords.X, branchpoint), mapRect, strangWidth);
					foundbranch = true;
					ystep = Math.Max(branchpoint, ystep);
				}

				if (foundbranch) //only draw stuff if we've reached our branch point already
					DrawVerticalStraight(dm, brushIndex, new PointF(xstep, Math.Max(ystep, branchpoint)), new PointF(xstep, Math.Max(xCoordArr[i], branchpoint)), mapRect, strangWidth, strangSum, groupSum, 270.0f);
				ystep = xCoordArr[i];
				if (ystep >= branchpoint) //only jump to the left / right if we've already reached the branch
				{
					//get its corresponding row position
					PointF targetLayoutCoord = targetLayoutCoords[groupArr[i][0]];
					float x = targetLayoutCoord.X;
					//if its left, lets go there horizontally
					if (xstep < x)
					{
						if (groupArr[i].Count > 1 || x - xstep >= widthstep * 0.5f + strangWidth * 0.5f)
						{
							//draw multiple records
							float sizesum = 0.0f;
							for (int j = 0; j < groupArr[i].Count; ++j)
							{
								targetLayoutCoord = targetLayoutCoords[groupArr[i][j]];
								x = targetLayoutCoord.X;
								//get a substep width
								float stepwidth = values[groupArr[i][j]] / strangSum * strangWidth;

								// draw final arrow to target only if arrows are desired
								if (!_data.IncomingArrows)
									x -= stepwidth * 0.5f;
								float ytemp = xCoordArr[i] + widthstep * 0.5f + sizesum + stepwidth * 0.5f;
								if (foundbranch && x - xstep >= widthstep * 0.5f + strangWidth * 0.5f)
								{
									DrawHorizontalStraight(dm, brushIndex, new PointF(xstep + widthstep * 0.5f + strangWidth * 0.5f, ytemp), new PointF(x, ytemp), mapRect, stepwidth, values[groupArr[i][j]], groupSum);
									if (!_data.IncomingArrows)
										DrawRightArrow(dm, brushIndex, new PointF(x, ytemp), mapRect, stepwidth);
								}
								else
								{
									if (foundbranch && !_data.IncomingArrows)
										DrawRightArrow(dm, brushIndex, new PointF(xstep + strangWidth * 0.5f + widthstep * 0.5f, ytemp), mapRect, stepwidth);
								}
								sizesum += stepwidth;
							}

							//draw the resulting split
							PointF origin = new PointF(xstep + strangWidth * 0.5f + widthstep * 0.5f, ystep);
							if (foundbranch)
								DrawBranch(dm, brushIndex, origin, mapRect, widthstep * 0.5f, widthstep * 1.5f, Direction.LeftDown);
						}
						// only draw up arrow if arrows are desired
						else if (!_data.IncomingArrows)
						{
							//only one record found
							if (foundbranch)
								DrawUpArrow(dm, brushIndex, new PointF(xstep + (strangWidth - widthstep) * 0.5f, ystep), mapRect, widthstep);
						}
						xstep -= widthstep * 0.5f;
					}
					//if its right, lets go there horizontally
					else
					{
						if (groupArr[i].Count > 1 || xstep - x >= widthstep * 0.5f + strangWidth * 0.5f)
						{
							//draw multiple records
							float sizesum = 0.0f;
							for (int j = 0; j < groupArr[i].Count; ++j)
							{
								x = targetLayoutCoords[groupArr[i][j]].X;
								//get a substep width
								float stepwidth = values[groupArr[i][j]] / strangSum * strangWidth;

								// draw final arrow to target only if arrows are desired
								if (!_data.IncomingArrows)
									x += stepwidth * 0.5f;
								float ytemp = xCoordArr[i] + widthstep * 0.5f + sizesum + stepwidth * 0.5f;
								if (foundbranch && xstep - x >= widthstep * 0.5f + strangWidth * 0.5f)
								{
									DrawHorizontalStraight(dm, brushIndex, new PointF(xstep - widthstep * 0.5f - strangWidth * 0.5f, ytemp), new PointF(x, ytemp), mapRect, stepwidth, values[groupArr[i][j]], groupSum);
									if (!_data.IncomingArrows)
										DrawLeftArrow(dm, brushIndex, new PointF(x, ytemp), mapRect, stepwidth);
								}
								else
								{
									if (foundbranch && !_data.IncomingArrows)
										DrawLeftArrow(dm, brushIndex, new PointF(xstep - strangWidth * 0.5f - widthstep * 0.5f, ytemp), mapRect, stepwidth);
								}
								sizesum += stepwidth;
							}

							//draw the resulting split
							PointF origin = new PointF(xstep - strangWidth * 0.5f - widthstep * 0.5f, ystep);
							if (foundbranch)
								DrawBranch(dm, brushIndex, origin, mapRect, widthstep * 0.5f, widthstep * 1.5f, Direction.RightDown);
						}
						// only draw up arrow if arrows are desired
						else if (!_data.IncomingArrows)
						{
							//only one record found
							if (foundbranch)
								DrawUpArrow(dm, brushIndex, new PointF(xstep - (strangWidth - widthstep) * 0.5f, ystep), mapRect, widthstep);
						}
						xstep += widthstep * 0.5f;
					}
				}
				//decrement the overall width
				strangWidth -= widthstep;
				//sum must also be decremented!!!
				strangSum -= summarySum;
				//calculate next ystep, depending on the next xCoordArr's y coordinates
				//this is just for not looking into the future, since it can loop over
				//yCoordArr everytime (prone to error, since rounding errors (pos values can be > 0 but still same row)
				if (i + 1 < xCoordArr.Length)
				{
					//if its not the branch point anymore, the coordinates will be managed above
					ystep = Math.Min(ystep, xCoordArr[i + 1]);
				}
			}
		}

		private void DrawDownStrang(DrawManager dm, ref RectF mapRect, Dictionary<int, float> values, Dictionary<int, PointF> targetLayoutCoords, int brushIndex, ref PointF sourceLayoutCoords, List<int>[] sections, float strangSum, float strangWidth, float groupSum, float distanceFromSource)
		{
			//left arrow down
			List<float> xCoords = new List<float>();
			List<List<int>> groups = new List<List<int>>();

			int[] curIndices = sections[1].ToArray();
			float[] yCoords = new float[curIndices.Length];
			for (int i = 0; i < curIndices.Length; ++i)
			{
				yCoords[i] = targetLayoutCoords[curIndices[i]].Y;
			}
			// Sorted ascending then reversed, so the down stream is walked from the source
			// outward, toward smaller y.
			Array.Sort(yCoords, curIndices);
			Array.Reverse(yCoords);
			Array.Reverse(curIndices);

			List<int> groupList = new List<int>();
			List<float> posList = new List<float>();
			for (int i = 0; i < curIndices.Length; ++i)
			{
				//add first element to a new group and remember its position
				groupList.Add(curIndices[i]);
				posList.Add(yCoords[i]);
				//loop over remaining indices to examine possible groups
				while (i + 1 < yCoords.Length)
				{
					float groupPosition = 0;
					for (int j = 0; j < posList.Count; ++j)
					{
						groupPosition += posList[j];
					}
					groupPosition /= posList.Count;

					float width = 0;
					for (int j = 0; j < groupList.Count; ++j)
					{
						width += values[groupList[j]];
					}
					float distanceToNextNotInclGroup = groupPosition - yCoords[i + 1];

					float widthSum = width * 0.5f + values[curIndices[i + 1]];
					float overlappingPercentage = widthSum / strangSum;
					float streamWidthInGroup = ((float)strangWidth * overlappingPercentage);

					if (streamWidthInGroup > distanceToNextNotInclGroup)
					{
						//! add
						++i;
						groupList.Add(curIndices[i]);
						posList.Add(yCoords[i]);
					}
					else
					{
						break;
					}
				}
				//add the group to the total list
				//replace the current group with a new empty group as this group is full and we need a new one
				//calculate the x coordinate for this group
				float meanPos = 0.0f;
				for (int j = 0; j < posList.Count; ++j)
				{
					meanPos += posList[j];
				}
				meanPos /= posList.Count;
				float summarySum = 0.0f;
				for (int j = 0; j < groupList.Count; ++j)
				{
					summarySum += values[groupList[j]];
				}
				float groupWidth = summarySum / strangSum * strangWidth;
				xCoords.Add(meanPos + groupWidth);
				groups.Add(groupList);
				groupList = new List<int>();
				//clear elements in empty group
				posList.Clear();
			}
			//right arrow down
			curIndices = sections[0].ToArray();
			yCoords = new float[curIndices.Length];
			for (int i = 0; i < curIndices.Length; ++i)
			{
				yCoords[i] = targetLayoutCoords[curIndices[i]].Y;
			}
			Array.Sort(yCoords, curIndices);
			Array.Reverse(yCoords);
			Array.Reverse(curIndices);

			groupList = new List<int>();
			posList = new List<float>();
			for (int i = 0; i < curIndices.Length; ++i)
			{
				//add first element to a new group and remember its position
				groupList.Add(curIndices[i]);
				posList.Add(yCoords[i]);
				//loop over remaining indices to examine possible groups
				while (i + 1 < yCoords.Length)
				{
					float groupPosition = 0;
					for (int j = 0; j < posList.Count; ++j)
					{
						groupPosition += posList[j];
					}
					groupPosition /= posList.Count;

					float width = 0;
					for (int j = 0; j < groupList.Count; ++j)
					{
						width += values[groupList[j]];
					}
					float distanceToNextNotInclGroup = groupPosition - yCoords[i + 1];

					float widthSum = width * 0.5f + values[curIndices[i + 1]];
					float overlappingPercentage = widthSum / strangSum;
					float streamWidthInGroup = ((float)strangWidth * overlappingPercentage);

					if (streamWidthInGroup > distanceToNextNotInclGroup)
					{
						//! add
						++i;
						groupList.Add(curIndices[i]);
						posList.Add(yCoords[i]);
					}
					else
					{
						break;
					}
				}
				//add the group to the total list
				//replace the current group with a new empty group as this group is full and we need a new one
				//calculate the x coordinate for this group
				float meanPos = 0.0f;
				for (int j = 0; j < posList.Count; ++j)
				{
					meanPos += posList[j];
				}
				meanPos /= posList.Count;
				float summarySum = 0.0f;
				for (int j = 0; j < groupList.Count; ++j)
				{
					summarySum += values[groupList[j]];
				}
				float groupWidth = summarySum / strangSum * strangWidth;
				xCoords.Add(meanPos + groupWidth);
				groups.Add(groupList);
				groupList = new List<int>();
				//clear elements in empty group
				posList.Clear();
			}

			//combine groups and draw
			//now we have apparently x-sorted groups and their x position
			//since we wanna loop from left to right, sort by x coordinate
			List<int>[] groupArr = groups.ToArray();
			float[] xCoordArr = xCoords.ToArray();
			Array.Sort(xCoordArr, groupArr);
			Array.Reverse(xCoordArr);
			Array.Reverse(groupArr);
			float xstep = sourceLayoutCoords.X;
			float ystep = sourceLayoutCoords.Y;
			bool foundbranch = false;
			float branchpoint = sourceLayoutCoords.Y - distanceFromSource;
			for (int i = 0; i < xCoordArr.Length; ++i)
			{
				//get new widthstep
				float summarySum = 0.0f;
				for (int j = 0; j < groupArr[i].Count; ++j)
				{
					summarySum += values[groupArr[i][j]];
				}
				float widthstep = summarySum / strangSum * strangWidth;

				if (!foundbranch && xCoordArr[i] < branchpoint) // => our branch
				{
					//draw initial up arrow, if desired
					if (_data.IncomingArrows)
						DrawUpArrow(dm, brushIndex, new PointF(sourceLayoutCoords.X, branchpoint), mapRect, strangWidth);
					foundbranch = true;
					ystep = Math.Min(branchpoint, ystep);
				}

				if (foundbranch) //only draw stuff if we've reached our branch point already
					DrawVerticalStraight(dm, brushIndex, new PointF(xstep, Math.Min(ystep, branchpoint)), new PointF(xstep, Math.Min(xCoordArr[i], branchpoint)), mapRect, strangWidth, strangSum, groupSum, 90.0f);
				ystep = xCoordArr[i];
				if (ystep <= branchpoint) //only jump to the left / right if we've already reached the branch
				{
					//get its corresponding row position
					PointF targetLayoutCoord = targetLayoutCoords[groupArr[i][0]];
					float x = targetLayoutCoord.X;
					//if its left, lets go there horizontally
					if (xstep < x)
					{
						if (groupArr[i].Count > 1 || x - xstep >= widthstep * 0.5f + strangWidth * 0.5f)
						{
							//draw multiple records
							float sizesum = 0.0f;
							for (int j = 0; j < groupArr[i].Count; ++j)
							{
								targetLayoutCoord = targetLayoutCoords[groupArr[i][j]];
								x = targetLayoutCoord.X;
								//get a substep width
								float stepwidth = values[groupArr[i][j]] / strangSum * strangWidth;

								// draw final arrow to target only if arrows are desired
								if (!_data.IncomingArrows)
									x -= stepwidth * 0.5f;
								float ytemp = xCoordArr[i] - widthstep * 0.5f - sizesum - stepwidth * 0.5f;
								if (foundbranch && x - xstep >= widthstep * 0.5f + strangWidth * 0.5f)
								{
									DrawHorizontalStraight(dm, brushIndex, new PointF(xstep + widthstep * 0.5f + strangWidth * 0.5f, ytemp), new PointF(x, ytemp), mapRect, stepwidth, values[groupArr[i][j]], groupSum);
									if (!_data.IncomingArrows)
										DrawRightArrow(dm, brushIndex, new PointF(x, ytemp), mapRect, stepwidth);
								}
								else
								{
									if (foundbranch && !_data.IncomingArrows)
										DrawRightArrow(dm, brushIndex, new PointF(xstep + strangWidth * 0.5f + widthstep * 0.5f, ytemp), mapRect, stepwidth);
								}
								sizesum += stepwidth;
							}

							//draw the resulting split
							PointF origin = new PointF(xstep + strangWidth * 0.5f + widthstep * 0.5f, ystep);
							if (foundbranch)
								DrawBranch(dm, brushIndex, origin, mapRect, widthstep * 0.5f, widthstep * 1.5f, Direction.LeftUp);
						}
						else if (!_data.IncomingArrows)
						{
							//only one record found
							if (foundbranch)
								DrawDownArrow(dm, brushIndex, new PointF(xstep + (strangWidth - widthstep) * 0.5f, ystep), mapRect, widthstep);
						}
						xstep -= widthstep * 0.5f;
					}
					//if its right, lets go there horizontally
					else
					{
						if (groupArr[i].Count > 1 || xstep - x >= widthstep * 0.5f + strangWidth * 0.5f)
						{
							//draw multiple records
							float sizesum = 0.0f;
							for (int j = 0; j < groupArr[i].Count; ++j)
							{
								x = targetLayoutCoords[groupArr[i][j]].X;
								//get a substep width
								float stepwidth = values[groupArr[i][j]] / strangSum * strangWidth;

								// draw final arrow to target only if arrows are desired
								if (!_data.IncomingArrows)
									x += stepwidth * 0.5f;
								float ytemp = xCoordArr[i] - widthstep * 0.5f - sizesum - stepwidth * 0.5f;
								if (foundbranch && xstep - x >= widthstep * 0.5f + strangWidth * 0.5f)
								{
									DrawHorizontalStraight(dm, brushIndex, new PointF(xstep - widthstep * 0.5f - strangWidth * 0.5f, ytemp), new PointF(x, ytemp), mapRect, stepwidth, values[groupArr[i][j]], groupSum);
									if (!_data.IncomingArrows)
										DrawLeftArrow(dm, brushIndex, new PointF(x, ytemp), mapRect, stepwidth);
								}
								else
								{
									if (foundbranch && !_data.IncomingArrows)
										DrawLeftArrow(dm, brushIndex, new PointF(xstep - strangWidth * 0.5f - widthstep * 0.5f, ytemp), mapRect, stepwidth);
								}
								sizesum += stepwidth;
							}

							//draw the resulting split
							PointF origin = new PointF(xstep - strangWidth * 0.5f - widthstep * 0.5f, ystep);
							if (foundbranch)
								DrawBranch(dm, brushIndex, origin, mapRect, widthstep * 0.5f, widthstep * 1.5f, Direction.RightUp);
						}
						else if (!_data.IncomingArrows)
						{
							//only one record found
							if (foundbranch)
								DrawDownArrow(dm, brushIndex, new PointF(xstep - (strangWidth - widthstep) * 0.5f, ystep), mapRect, widthstep);
						}
						xstep += widthstep * 0.5f;
					}
				}
				//decrement the overall width
				strangWidth -= widthstep;
				//sum must also be decremented!!!
				strangSum -= summarySum;
				//calculate next x, depending on the next xCoordArr's x coordinates
				//this is just for not looking into the future, since it can loop over
				//xCoordArr everytime
				if (i + 1 < xCoordArr.Length)
				{
					//if its not the branch point anymore, the coordinates will be managed above
					ystep = Math.Max(ystep, xCoordArr[i]);
				}
			}
		}
		private void DrawLeftStrang(DrawManager dm, ref RectF mapRect, Dictionary<int, float> values, Dictionary<int, PointF> targetLayoutCoords, int brushIndex, ref PointF sourceLayoutCoords, List<int>[] sections, float strangSum, float strangWidth, float groupSum, float distanceFromSource)
		{
			//left arrow left
			List<float> yCoords = new List<float>();
			List<List<int>> groups = new List<List<int>>();

			int[] curIndices = sections[2].ToArray();
			float[] xCoords = new float[curIndices.Length];
			for (int i = 0; i < curIndices.Length; ++i)
			{
				xCoords[i] = targetLayoutCoords[curIndices[i]].X;
			}
			Array.Sort(xCoords, curIndices);
			Array.Reverse(xCoords);
			Array.Reverse(curIndices);

			List<int> groupList = new List<int>();
			List<float> posList = new List<float>();
			for (int i = 0; i < curIndices.Length; ++i)
			{
				//add first element to a new group and remember its position
				groupList.Add(curIndices[i]);
				posList.Add(xCoords[i]);
				//loop over remaining indices to examine possible groups
				while (i + 1 < xCoords.Length)
				{
					float groupPosition = 0;
					for (int j = 0; j < posList.Count; ++j)
					{
						groupPosition += posList[j];
					}
					groupPosition /= posList.Count;

					float width = 0;
					for (int j = 0; j < groupList.Count; ++j)
					{
						width += values[groupList[j]];
					}
					float distanceToNextNotInclGroup = groupPosition - xCoords[i + 1];

					float widthSum = width * 0.5f + values[curIndices[i + 1]];
					float overlappingPercentage = widthSum / strangSum;
					float streamWidthInGroup = ((float)strangWidth * overlappingPercentage);

					if (streamWidthInGroup > distanceToNextNotInclGroup)
					{
						//! add
						++i;
						groupList.Add(curIndices[i]);
						posList.Add(xCoords[i]);
					}
					else
					{
						break;
					}
				}
				//add the group to the total list
				//replace the current group with a new empty group as this group is full and we need a new one
				//calculate the x coordinate for this group
				float meanPos = 0.0f;
				for (int j = 0; j < posList.Count; ++j)
				{
					meanPos += posList[j];
				}
				meanPos /= posList.Count;
				float summarySum = 0.0f;
				for (int j = 0; j < groupList.Count; ++j)
				{
					summarySum += values[groupList[j]];
				}
				float groupWidth = summarySum / strangSum * strangWidth;
				yCoords.Add(meanPos + groupWidth);
				groups.Add(groupList);
				groupList = new List<int>();
				//clear elements in empty group
				posList.Clear();
			}
			//right arrow left
			curIndices = sections[3].ToArray();
			xCoords = new float[curIndices.Length];
			for (int i = 0; i < curIndices.Length; ++i)
			{
				xCoords[i] = targetLayoutCoords[curIndices[i]].X;
			}
			Array.Sort(xCoords, curIndices);
			Array.Reverse(xCoords);
			Array.Reverse(curIndices);

			groupList = new List<int>();
			posList = new List<float>();
			for (int i = 0; i < curIndices.Length; ++i)
			{
				//add first element to a new group and remember its position
				groupList.Add(curIndices[i]);
				posList.Add(xCoords[i]);
				//loop over remaining indices to examine possible groups
				while (i + 1 < xCoords.Length)
				{
					float groupPosition = 0;
					for (int j = 0; j < posList.Count; ++j)
					{
						groupPosition += posList[j];
					}
					groupPosition /= posList.Count;

					float width = 0;
					for (int j = 0; j < groupList.Count; ++j)
					{
						width += values[groupList[j]];
					}
					float distanceToNextNotInclGroup = groupPosition - xCoords[i + 1];

					float widthSum = width * 0.5f + values[curIndices[i + 1]];
					float overlappingPercentage = widthSum / strangSum;
					float streamWidthInGroup = ((float)strangWidth * overlappingPercentage);

					if (streamWidthInGroup > distanceToNextNotInclGroup)
					{
						//! add
						++i;
						groupList.Add(curIndices[i]);
						posList.Add(xCoords[i]);
					}
					else
					{
						break;
					}
				}
				//add the group to the total list
				//replace the current group with a new empty group as this group is full and we need a new one
				//calculate the x coordinate for this group
				float meanPos = 0.0f;
				for (int j = 0; j < posList.Count; ++j)
				{
					meanPos += posList[j];
				}
				meanPos /= posList.Count;
				float summarySum = 0.0f;
				for (int j = 0; j < groupList.Count; ++j)
				{
					summarySum += values[groupList[j]];
				}
				float groupWidth = summarySum / strangSum * strangWidth;
				yCoords.Add(meanPos + groupWidth);
				groups.Add(groupList);
				groupList = new List<int>();
				//clear elements in empty group
				posList.Clear();
			}

			//combine groups and draw
			//now we have apparently y-sorted groups and their y position
			//since we wanna loop from up to down, sort by y coordinate
			List<int>[] groupArr = groups.ToArray();
			float[] yCoordArr = yCoords.ToArray();
			Array.Sort(yCoordArr, groupArr);
			Array.Reverse(yCoordArr);
			Array.Reverse(groupArr);
			float xstep = sourceLayoutCoords.X;
			float ystep = sourceLayoutCoords.Y;
			bool foundbranch = false;
			float branchpoint = sourceLayoutCoords.X - distanceFromSource;
			for (int i = 0; i < yCoordArr.Length; ++i)
			{
				//get new widthstep
				float summarySum = 0.0f;
				for (int j = 0; j < groupArr[i].Count; ++j)
				{
					summarySum += values[groupArr[i][j]];
				}
				float widthstep = summarySum / strangSum * strangWidth;

				if (!foundbranch && yCoordArr[i] < branchpoint) // => our branch
				{
					//draw initial right arrow, if desired
					if (_data.IncomingArrows)
						DrawRightArrow(dm, brushIndex, new PointF(branchpoint, sourceLayoutCoords.Y), mapRect, strangWidth);
					foundbranch = true;
					xstep = Math.Min(branchpoint, xstep);
				}

				if (foundbranch) //only draw stuff if we've reached our branch point already
					DrawHorizontalStraight(dm, brushIndex, new PointF(Math.Min(xstep, branchpoint), ystep), new PointF(Math.Min(yCoordArr[i], branchpoint), ystep), mapRect, strangWidth, strangSum, groupSum);
				xstep = yCoordArr[i];
				if (xstep <= branchpoint) //only jump to the left / right if we've already reached the branch
				{
					//get its corresponding row position
					PointF targetLayoutCoord = targetLayoutCoords[groupArr[i][0]];
					float y = targetLayoutCoord.Y;
					//if its up, lets go there vertically
					if (ystep < y)
					{
						if (groupArr[i].Count > 1 || y - ystep >= widthstep * 0.5f + strangWidth * 0.5f)
						{
							//draw multiple records
							float sizesum = 0.0f;
							for (int j = 0; j < groupArr[i].Count; ++j)
							{
								targetLayoutCoord = targetLayoutCoords[groupArr[i][j]];
								y = targetLayoutCoord.Y;
								//get a substep width
								float stepwidth = values[groupArr[i][j]] / strangSum * strangWidth;

								// draw final arrow to target only if arrows are desired
								if (!_data.IncomingArrows)
									y -= stepwidth * 0.5f;
								float xtemp = yCoordArr[i] - widthstep * 0.5f - sizesum - stepwidth * 0.5f;
								if (foundbranch && y - ystep >= widthstep * 0.5f + strangWidth * 0.5f)
								{
									DrawVerticalStraight(dm, brushIndex, new PointF(xtemp, ystep + widthstep * 0.5f + strangWidth * 0.5f), new PointF(xtemp, y), mapRect, stepwidth, values[groupArr[i][j]], groupSum, 270.0f);
									if (!_data.IncomingArrows)
										DrawUpArrow(dm, brushIndex, new PointF(xtemp, y), mapRect, stepwidth);
								}
								else
								{
									if (foundbranch && !_data.IncomingArrows)
										DrawUpArrow(dm, brushIndex, new PointF(xtemp, ystep + strangWidth * 0.5f + widthstep * 0.5f), mapRect, stepwidth);
								}
								sizesum += stepwidth;
							}

							//draw the resulting split
							PointF origin = new PointF(xstep, ystep + strangWidth * 0.5f + widthstep * 0.5f);
							if (foundbranch)
								DrawBranch(dm, brushIndex, origin, mapRect, widthstep * 0.5f, widthstep * 1.5f, Direction.LeftUp);
						}
						// only draw left arrow if arrows are desired
						else if (!_data.IncomingArrows)
						{
							//only one record found
							if (foundbranch)
								DrawLeftArrow(dm, brushIndex, new PointF(xstep, ystep + (strangWidth - widthstep) * 0.5f), mapRect, widthstep);
						}
						ystep -= widthstep * 0.5f;
					}
					//if its down, lets go there vertically
					else
					{
						if (groupArr[i].Count > 1 || ystep - y >= widthstep * 0.5f + strangWidth * 0.5f)
						{
							//draw multiple records
							float sizesum = 0.0f;
							for (int j = 0; j < groupArr[i].Count; ++j)
							{
								y = targetLayoutCoords[groupArr[i][j]].Y;
								//get a substep width
								float stepwidth = values[groupArr[i][j]] / strangSum * strangWidth;

								// draw final arrow to target only if arrows are desired
								if (!_data.IncomingArrows)
									y += stepwidth * 0.5f;
								float xtemp = yCoordArr[i] - widthstep * 0.5f - sizesum - stepwidth * 0.5f;
								if (foundbranch && ystep - y >= widthstep * 0.5f + strangWidth * 0.5f)
								{
									DrawVerticalStraight(dm, brushIndex, new PointF(xtemp, ystep - widthstep * 0.5f - strangWidth * 0.5f), new PointF(xtemp, y), mapRect, stepwidth, values[groupArr[i][j]], groupSum, 90.0f);
									if (!_data.IncomingArrows)
										if (foundbranch)
											DrawDownArrow(dm, brushIndex, new PointF(xtemp, y), mapRect, stepwidth);
								}
								else
								{
									if (foundbranch && !_data.IncomingArrows)
										if (foundbranch)
											DrawDownArrow(dm, brushIndex, new PointF(xtemp, ystep - strangWidth * 0.5f - widthstep * 0.5f), mapRect, stepwidth);
								}
								sizesum += stepwidth;
							}

							//draw the resulting split
							PointF origin = new PointF(xstep, ystep - strangWidth * 0.5f - widthstep * 0.5f);
							if (foundbranch)
								DrawBranch(dm, brushIndex, origin, mapRect, widthstep * 0.5f, widthstep * 1.5f, Direction.LeftDown);
						}
						else if (!_data.IncomingArrows)
						{
							//only one record found
							if (foundbranch)
								DrawLeftArrow(dm, brushIndex, new PointF(xstep, ystep - (strangWidth - widthstep) * 0.5f), mapRect, widthstep);
						}
						ystep += widthstep * 0.5f;
					}
				}
				//decrement the overall width
				strangWidth -= widthstep;
				//sum must also be decremented!!!
				strangSum -= summarySum;
				//calculate next x, depending on the next yCoordArr's x coordinates
				//this is just for not looking into the future, since it can loop over
				//xCoordArr everytime
				if (i + 1 < yCoordArr.Length)
				{
					//if its not the branch point anymore, the coordinates will be managed above
					xstep = Math.Max(xstep, yCoordArr[i + 1]);
				}
			}
		}
		private void DrawRightStrang(DrawManager dm, ref RectF mapRect, Dictionary<int, float> values, Dictionary<int, PointF> targetLayoutCoords, int brushIndex, ref PointF sourceLayoutCoords, List<int>[] sections, float strangSum, float strangWidth, float groupSum, float distanceFromSource)
		{
			//left arrow right
			List<float> yCoords = new List<float>();
			List<List<int>> groups = new List<List<int>>();

			int[] curIndices = sections[6].ToArray();
			float[] xCoords = new float[curIndices.Length];
			for (int i = 0; i < curIndices.Length; ++i)
			{
				xCoords[i] = targetLayoutCoords[curIndices[i]].X;
			}
			Array.Sort(xCoords, curIndices);
			List<int> groupList = new List<int>();
			List<float> posList = new List<float>();
			for (int i = 0; i < curIndices.Length; ++i)
			{
				//add first element to a new group and remember its position
				groupList.Add(curIndices[i]);
				posList.Add(xCoords[i]);
				//loop over remaining indices to examine possible groups
				while (i + 1 < xCoords.Length)
				{
					float groupPosition = 0;
					for (int j = 0; j < posList.Count; ++j)
					{
						groupPosition += posList[j];
					}
					groupPosition /= posList.Count;

					float width = 0;
					for (int j = 0; j < groupList.Count; ++j)
					{
						width += values[groupList[j]];
					}
					float distanceToNextNotInclGroup = xCoords[i + 1] - groupPosition;

					float widthSum = width * 0.5f + values[curIndices[i + 1]];
					float overlappingPercentage = widthSum / strangSum;
					float streamWidthInGroup = ((float)strangWidth * overlappingPercentage);

					if (streamWidthInGroup > distanceToNextNotInclGroup)
					{
						//! add
						++i;
						groupList.Add(curIndices[i]);
						posList.Add(xCoords[i]);
					}
					else
					{
						break;
					}
				}
				//add the group to the total list
				//replace the current group with a new empty group as this group is full and we need a new one
				//calculate the x coordinate for this group
				float meanPos = 0.0f;
				for (int j = 0; j < posList.Count; ++j)
				{
					meanPos += posList[j];
				}
				meanPos /= posList.Count;
				float summarySum = 0.0f;
				for (int j = 0; j < groupList.Count; ++j)
				{
					summarySum += values[groupList[j]];
				}
				float groupWidth = summarySum / strangSum * strangWidth;
				yCoords.Add(meanPos - groupWidth);
				groups.Add(groupList);
				groupList = new List<int>();
				//clear elements in empty group
				posList.Clear();
			}
			//right arrow right
			curIndices = sections[7].ToArray();
			xCoords = new float[curIndices.Length];
			for (int i = 0; i < curIndices.Length; ++i)
			{
				xCoords[i] = targetLayoutCoords[curIndices[i]].X;
			}
			Array.Sort(xCoords, curIndices);
			groupList = new List<int>();
			posList = new List<float>();
			for (int i = 0; i < curIndices.Length; ++i)
			{
				//add first element to a new group and remember its position
				groupList.Add(curIndices[i]);
				posList.Add(xCoords[i]);
				//loop over remaining indices to examine possible groups
				while (i + 1 < xCoords.Length)
				{
					float groupPosition = 0;
					for (int j = 0; j < posList.Count; ++j)
					{
						groupPosition += posList[j];
					}
					groupPosition /= posList.Count;

					float width = 0;
					for (int j = 0; j < groupList.Count; ++j)
					{
						width += values[groupList[j]];
					}
					float distanceToNextNotInclGroup = xCoords[i + 1] - groupPosition;

					float widthSum = width * 0.5f + values[curIndices[i + 1]];
					float overlappingPercentage = widthSum / strangSum;
					float streamWidthInGroup = ((float)strangWidth * overlappingPercentage);

					if (streamWidthInGroup > distanceToNextNotInclGroup)
					{
						//! add
						++i;
						groupList.Add(curIndices[i]);
						posList.Add(xCoords[i]);
					}
					else
					{
						break;
					}
				}
				//add the group to the total list
				//replace the current group with a new empty group as this group is full and we need a new one
				//calculate the x coordinate for this group
				float meanPos = 0.0f;
				for (int j = 0; j < posList.Count; ++j)
				{
					meanPos += posList[j];
				}
				meanPos /= posList.Count;
				float summarySum = 0.0f;
				for (int j = 0; j < groupList.Count; ++j)
				{
					summarySum += values[groupList[j]];
				}
				float groupWidth = summarySum / strangSum * strangWidth;
				yCoords.Add(meanPos - groupWidth);
				groups.Add(groupList);
				groupList = new List<int>();
				//clear elements in empty group
				posList.Clear();
			}

			//combine groups and draw
			//now we have apparently y-sorted groups and their y position
			//since we wanna loop from up to down, sort by y coordinate
			List<int>[] groupArr = groups.ToArray();
			float[] yCoordArr = yCoords.ToArray();
			Array.Sort(yCoordArr, groupArr);
			float xstep = sourceLayoutCoords.X;
			float ystep = sourceLayoutCoords.Y;
			bool foundbranch = false;
			float branchpoint = sourceLayoutCoords.X + distanceFromSource;
			for (int i = 0; i < yCoordArr.Length; ++i)
			{
				//get new widthstep
				float summarySum = 0.0f;
				for (int j = 0; j < groupArr[i].Count; ++j)
				{
					summarySum += values[groupArr[i][j]];
				}
				float widthstep = summarySum / strangSum * strangWidth;

				if (!foundbranch && yCoordArr[i] > branchpoint) // => our branch
				{
					//draw initial left arrow, if desired
					if (_data.IncomingArrows)
						DrawLeftArrow(dm, brushIndex, new PointF(branchpoint, sourceLayoutCoords.Y), mapRect, strangWidth);
					foundbranch = true;
					xstep = Math.Max(branchpoint, xstep);
				}

				if (foundbranch) //only draw stuff if we've reached our branch point already
					DrawHorizontalStraight(dm, brushIndex, new PointF(Math.Max(xstep, branchpoint), ystep), new PointF(Math.Max(yCoordArr[i], branchpoint), ystep), mapRect, strangWidth, strangSum, groupSum);
				xstep = yCoordArr[i];
				if (xstep >= branchpoint) //only jump to the left / right if we've already reached the branch
				{
					//get its corresponding row position
					PointF targetLayoutCoord = targetLayoutCoords[groupArr[i][0]];
					float y = targetLayoutCoord.Y;
					//if its up, lets go there vertically
					if (ystep < y)
					{
						if (groupArr[i].Count > 1 || y - ystep >= widthstep * 0.5f + strangWidth * 0.5f)
						{
							//draw multiple records
							float sizesum = 0.0f;
							for (int j = 0; j < groupArr[i].Count; ++j)
							{
								targetLayoutCoord = targetLayoutCoords[groupArr[i][j]];
								y = targetLayoutCoord.Y;
								//get a substep width
								float stepwidth = values[groupArr[i][j]] / strangSum * strangWidth;

								// draw final arrow to target only if arrows are desired
								if (!_data.IncomingArrows)
									y -= stepwidth * 0.5f;
								float xtemp = yCoordArr[i] + widthstep * 0.5f + sizesum + stepwidth * 0.5f;
								if (foundbranch && y - ystep >= widthstep * 0.5f + strangWidth * 0.5f)
								{
									DrawVerticalStraight(dm, brushIndex, new PointF(xtemp, ystep + widthstep * 0.5f + strangWidth * 0.5f), new PointF(xtemp, y), mapRect, stepwidth, values[groupArr[i][j]], groupSum, 270.0f);
									if (!_data.IncomingArrows)
										DrawUpArrow(dm, brushIndex, new PointF(xtemp, y), mapRect, stepwidth);
								}
								else
								{
									if (foundbranch && !_data.IncomingArrows)
										DrawUpArrow(dm, brushIndex, new PointF(xtemp, ystep + strangWidth * 0.5f + widthstep * 0.5f), mapRect, stepwidth);
								}
								sizesum += stepwidth;
							}

							//draw the resulting split
							PointF origin = new PointF(xstep, ystep + strangWidth * 0.5f + widthstep * 0.5f);
							if (foundbranch)
								DrawBranch(dm, brushIndex, origin, mapRect, widthstep * 0.5f, widthstep * 1.5f, Direction.RightUp);
						}
						// only draw right arrow if arrows are desired
						else if (!_data.IncomingArrows)
						{
							//only one record found
							if (foundbranch)
								DrawRightArrow(dm, brushIndex, new PointF(xstep, ystep + (strangWidth - widthstep) * 0.5f), mapRect, widthstep);
						}
						ystep -= widthstep * 0.5f;
					}
					//if its down, lets go there vertically
					else
					{
						if (groupArr[i].Count > 1 || ystep - y >= widthstep * 0.5f + strangWidth * 0.5f)
						{
							//draw multiple records
							float sizesum = 0.0f;
							for (int j = 0; j < groupArr[i].Count; ++j)
							{
								y = targetLayoutCoords[groupArr[i][j]].Y;
								//get a substep width
								float stepwidth = values[groupArr[i][j]] / strangSum * strangWidth;

								// draw final arrow to target only if arrows are desired
								if (!_data.IncomingArrows)
									y += stepwidth * 0.5f;
								float xtemp = yCoordArr[i] + widthstep * 0.5f + sizesum + stepwidth * 0.5f;
								if (foundbranch && ystep - y >= widthstep * 0.5f + strangWidth * 0.5f)
								{
									DrawVerticalStraight(dm, brushIndex, new PointF(xtemp, ystep - widthstep * 0.5f - strangWidth * 0.5f), new PointF(xtemp, y), mapRect, stepwidth, values[groupArr[i][j]], groupSum, 90.0f);
									if (!_data.IncomingArrows)
										DrawDownArrow(dm, brushIndex, new PointF(xtemp, y), mapRect, stepwidth);
								}
								else
								{
									if (foundbranch && !_data.IncomingArrows)
										DrawDownArrow(dm, brushIndex, new PointF(xtemp, ystep - strangWidth * 0.5f - widthstep * 0.5f), mapRect, stepwidth);
								}
								sizesum += stepwidth;
							}

							//draw the resulting split
							PointF origin = new PointF(xstep, ystep - strangWidth * 0.5f - widthstep * 0.5f);
							if (foundbranch)
								DrawBranch(dm, brushIndex, origin, mapRect, widthstep * 0.5f, widthstep * 1.5f, Direction.RightDown);
						}
						// only draw right arrow if arrows are desired
						else if (!_data.IncomingArrows)
						{
							//only one record found
							if (foundbranch)
								DrawRightArrow(dm, brushIndex, new PointF(xstep, ystep - (strangWidth - widthstep) * 0.5f), mapRect, widthstep);
						}
						ystep += widthstep * 0.5f;
					}
				}
				//decrement the overall width
				strangWidth -= widthstep;
				//sum must also be decremented!!!
				strangSum -= summarySum;

				//calculate next x, depending on the next yCoordArr's x coordinates
				//this is just for not looking into the future, since it can loop over
				//xCoordArr everytime
				if (i + 1 < yCoordArr.Length)
				{
					//if its not the branch point anymore, the coordinates will be managed above
					xstep = Math.Min(xstep, yCoordArr[i + 1]);
				}
			}
		}
		private void DetermineWholeWidth(Layer sourceLayer, Dictionary<object, GroupDescription> result, Transformation transformation, IProjection projection, Dictionary<int, float> values, Dictionary<int, PointF> targetLayoutCoords, ref float wholeWidth, ref Dictionary<object, float> groupSums, ref Dictionary<object, float> groupWidths)
		{
			foreach (GroupDescription currentgroup in result.Values)
			{
				Point sourceGeoCoords = sourceLayer.GetGeoObjectCentroid_Unsorted_Impl(currentgroup.SourceIndex);
				//translate into layout coords
				PointF sourceLayoutCoords = transformation.ApplyForward(projection.Project(sourceGeoCoords));

				// This octant split must stay identical to the one in Draw, otherwise the widths
				// adapted here no longer fit the streams actually drawn.
				List<int>[] sections = new List<int>[8];
				for (int i = 0; i < 8; ++i)
				{
					sections[i] = new List<int>();
				}

				foreach (int valueIndex in currentgroup.TargetIndices)
				{
					//if first and seconds cast are < 0, its up left
					//if first cast is <0 and seconds >0, its down left and so on
					float size_x = targetLayoutCoords[valueIndex].X - sourceLayoutCoords.X;
					float size_y = targetLayoutCoords[valueIndex].Y - sourceLayoutCoords.Y;
					if (size_x < 0 && size_y <= 0)
					{
						if (Math.Abs(size_x) <= Math.Abs(size_y))
							sections[0].Add(valueIndex);
						else
							sections[3].Add(valueIndex);
					}
					else
						if (size_x <= 0 && size_y > 0)
						{
							if (Math.Abs(size_x) <= Math.Abs(size_y))
								sections[4].Add(valueIndex);
							else
								sections[2].Add(valueIndex);
						}
						else
							if (size_x >= 0 && size_y < 0)
							{
								if (Math.Abs(size_x) <= Math.Abs(size_y))
									sections[1].Add(valueIndex);
								else
									sections[7].Add(valueIndex);
							}
							else
								if (size_x > 0 && size_y >= 0)
								{
									if (Math.Abs(size_x) <= Math.Abs(size_y))
										sections[5].Add(valueIndex);
									else
										sections[6].Add(valueIndex);
								}
				}

				AdaptWholeWidthHorizontal(sourceLayoutCoords.X, targetLayoutCoords, values, currentgroup.Value, sections[2], ref wholeWidth, ref groupSums, ref groupWidths, true);
				AdaptWholeWidthHorizontal(sourceLayoutCoords.X, targetLayoutCoords, values, currentgroup.Value, sections[3], ref wholeWidth, ref groupSums, ref groupWidths, true);
				AdaptWholeWidthVertical(sourceLayoutCoords.Y, targetLayoutCoords, values, currentgroup.Value, sections[4], ref wholeWidth, ref groupSums, ref groupWidths, true);
				AdaptWholeWidthVertical(sourceLayoutCoords.Y, targetLayoutCoords, values, currentgroup.Value, sections[5], ref wholeWidth, ref groupSums, ref groupWidths, true);
				AdaptWholeWidthHorizontal(sourceLayoutCoords.X, targetLayoutCoords, values, currentgroup.Value, sections[6], ref wholeWidth, ref groupSums, ref groupWidths, false);
				AdaptWholeWidthHorizontal(sourceLayoutCoords.X, targetLayoutCoords, values, currentgroup.Value, sections[7], ref wholeWidth, ref groupSums, ref groupWidths, false);
				AdaptWholeWidthVertical(sourceLayoutCoords.Y, targetLayoutCoords, values, currentgroup.Value, sections[0], ref wholeWidth, ref groupSums, ref groupWidths, false);
				AdaptWholeWidthVertical(sourceLayoutCoords.Y, targetLayoutCoords, values, currentgroup.Value, sections[1], ref wholeWidth, ref groupSums, ref groupWidths, false);
			}
		}

		private Dictionary<object, GroupDescription> GetGroups(MapLayer sourceMapLayer, Column sourceColumn, Column locationColumn, Column streamColumn)
		{
			Layer sourceLayer = (Layer)sourceColumn.Layer;

			//key is the accordant target layer value
			//value is the source physical table index
			Dictionary<object, GroupDescription> result = new Dictionary<object, GroupDescription>();

			//hash all indices according to their value (will help for comparing sorted lists)
			Dictionary<object, List<int>> valueGroups = new Dictionary<object, List<int>>();

			int physCount = this._layer.PhysicalObjectCount_Impl;
			//loop over the target locationColumn
			for (int curObj = 0; curObj < physCount; ++curObj)
			{
				if (!_layer.IsDeletedOrGrouped_Impl(curObj) && _mapLayer.IsObjectVisible_Impl(curObj))
				{
					//prohibit null values for the values' target record id
					//also prohibit null values in stream column
					if (!locationColumn.IsNullable_Impl || !locationColumn.IsNull_Impl(curObj))
					{
						if (!streamColumn.IsNullable_Impl || !streamColumn.IsNull_Impl(curObj))
						{
							object value = locationColumn[curObj];
							// Empty string location values never form a group.
							if (!"".Equals(value))
							{
								List<int> list;

								//if the value is already known => get the list of it
								if (valueGroups.ContainsKey(value))
									list = valueGroups[value];
								//else create a new list in hashtable
								else
								{
									list = new List<int>();
									valueGroups[value] = list;
								}

								//either way we now add this index to the accordant group
								list.Add(curObj);
							}
						}
					}
				}
			}

			//ok we now have merged all values of targetlayer in a stringtable including all target
			//indices => now we will merge them with the source layer targets
			//to merge both tables properly, we loop only over the sorted source layer and hit the accordant
			//list in the merged sorted list => hashing is 
			//O(valueList * newHashLookupWhichIs1)
			//O(valueList) < O(sortedSourceIndicesCount * valueList)
			for (int i = 0; i < sourceLayer.LogicalObjectCount_Impl; ++i)
			{
				int curObj = sourceLayer.SortedIndexToUnsortedIndex_Impl(i);
				if (sourceMapLayer == null || sourceMapLayer.IsObjectVisible_Impl(curObj))
				{
					//only process non-null target ids
					if (!sourceColumn.IsNullable_Impl || !sourceColumn.IsNull_Impl(curObj))
					{
						//because of regexp filter and conversion errors
						//we need to check this within a try catch block
						object value = null;
						// A source value that cannot be converted to the location column's type
						// raises FormatException and is skipped silently.
						try
						{
							value = locationColumn.ConvertToColumnType_TypeSafe(sourceColumn[curObj]);
							if (Convert.IsDBNull(value))
							{
								// DBNull becomes null so that the ContainsKey test below never
								// looks up DBNull.
								value = null; //prevent IsDBNull and null problems
							}
						}
						catch (FormatException)
						{
							continue;
						}

						if (value != null && valueGroups.ContainsKey(value))
						{
							GroupDescription groupObj = new GroupDescription();
							groupObj.SourceIndex = curObj;
							groupObj.Value = value;
							groupObj.TargetIndices = valueGroups[value].ToArray();
							result[groupObj.Value] = groupObj;

							//we need each group only once
							//so remove that group
							valueGroups.Remove(value);

							//if no groups are left, exit the loop
							if (valueGroups.Count == 0)
								break;
						}
					}
				}
			}

			return result;
		}

		protected unsafe void DrawHorizontalStraight(DrawManager dm, int brushIndex, PointF origin, PointF target, RectF mapRect, float width, float labelValue, float groupSum)
		{
			RectF straightRect = new RectF(Math.Min(origin.X, target.X - width / 2), Math.Max(origin.Y, target.Y + width / 2), Math.Max(origin.X, target.X + width / 2), Math.Min(origin.Y, target.Y - width / 2));
			if (straightRect.IntersectsL(mapRect) && width > 0.0f)
			{
				Point* pixList = stackalloc Point[4];
				pixList[0] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(origin.X, origin.Y - width / 2));
				pixList[1] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(origin.X, origin.Y + width / 2));
				pixList[2] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(target.X, target.Y + width / 2));
				pixList[3] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(target.X, target.Y - width / 2));

				// When the band collapses to zero pixels after rounding, a one-pixel line is drawn
				// instead of a degenerate polygon.
				if (pixList[0].Y - pixList[1].Y > 0)
				{
					dm.DrawPixelPolygon(pixList, 4, brushIndex, -1);
				}
				else
				{
					PointF* tmpPixList = stackalloc PointF[2];
					tmpPixList[0] = new PointF(pixList[0].X, pixList[0].Y);
					tmpPixList[1] = new PointF(pixList[2].X, pixList[0].Y);
					dm.DrawPixelPolyline(tmpPixList, 2, brushIndex);
				}

				//safety check for drawing text
				if (_data.ShowLabels)
				{
					dm.InitFonts(1);
					FontDescription desc = _data.FontDescription;
					// The font grows with the stream width but never falls below MinimumLabelSize,
					// and the label is skipped if it is longer than the straight piece.
					desc.Size = Math.Max(_data.MinimumLabelSize, width);
					dm.SetupFont(0, desc);
					string labelText = String.Empty;
					if (labelValue > 0.0f)
					{
						if (_data.UseAbsoluteValues)
							labelText = labelValue.ToString("N" + _streamColumn.DecimalPlaces.ToString());
						else
							labelText = (labelValue / groupSum).ToString("P1");
					}
					if (!String.IsNullOrEmpty(labelText))
					{
						labelText = " " + labelText + " ";
						labelText.ToCharArray();
						float textWidth = dm.StringWidth(labelText, desc);
						if (textWidth < Math.Abs(origin.X - target.X))
						{
							dm.DrawTextAtLayoutPoint(new Point((int)((origin.X + target.X) * 0.5f), (int)origin.Y), 0.0f, labelText, System.Drawing.ContentAlignment.MiddleCenter, 0);
						}
					}
				}
			}

		}

		protected unsafe void DrawVerticalStraight(DrawManager dm, int brushIndex, PointF origin, PointF target, RectF mapRect, float width, float labelValue, float groupSum, float angle)
		{
			RectF straightRect = new RectF(Math.Min(origin.X - width / 2, target.X), Math.Max(origin.Y + width / 2, target.Y), Math.Max(origin.X + width / 2, target.X), Math.Min(origin.Y - width / 2, target.Y));
			if (straightRect.IntersectsL(mapRect) && width > 0.0f)
			{
				Point* pixList = stackalloc Point[4];
				pixList[0] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(origin.X - width / 2, origin.Y));
				pixList[1] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(origin.X + width / 2, origin.Y));
				pixList[2] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(target.X + width / 2, target.Y));
				pixList[3] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(target.X - width / 2, target.Y));

				if (pixList[1].X - pixList[0].X > 0)
				{
					dm.DrawPixelPolygon(pixList, 4, brushIndex, -1);
				}
				else
				{
					PointF* tmpPixList = stackalloc PointF[2];
					tmpPixList[0] = new PointF(pixList[0].X, pixList[0].Y);
					tmpPixList[1] = new PointF(pixList[0].X, pixList[2].Y);
					dm.DrawPixelPolyline(tmpPixList, 2, brushIndex);
				}

				//safety check for drawing text
				if (_data.ShowLabels)
				{
					dm.InitFonts(1);
					FontDescription desc = _data.FontDescription;
					desc.Size = Math.Max(_data.MinimumLabelSize, width);
					dm.SetupFont(0, desc);
					string labelText = String.Empty;
					if (labelValue > 0.0f)
					{
						if (_data.UseAbsoluteValues)
							labelText = labelValue.ToString("N" + _streamColumn.DecimalPlaces.ToString());
						else
							labelText = (labelValue / groupSum).ToString("P1");
					}
					if (!String.IsNullOrEmpty(labelText))
					{
						labelText = " " + labelText + " ";
						labelText.ToCharArray();
						float textWidth = dm.StringWidth(labelText, desc);
						if (textWidth < Math.Abs(origin.Y - target.Y))
						{
							dm.DrawTextAtLayoutPoint(new Point((int)origin.X, (int)((origin.Y + target.Y) * 0.5f)), angle, labelText, System.Drawing.ContentAlignment.MiddleCenter, 0);
						}
					}
				}
			}
		}

		private float NormalizeCenters(float[] centerPositions, char[] charList, float paddingFactor)
		{
			//sorting array
			Array.Sort(centerPositions, charList);
			//decrement to 0 and increment using "paddingFactor" as step factor
			for (int i = centerPositions.Length - 1; i >= 0; --i)
			{
				centerPositions[i] = (centerPositions[i] - centerPositions[0]) * paddingFactor;
			}
			//extract the size of the panel
			return centerPositions[centerPositions.Length - 1];
		}

		/// <summary>
		/// draw arrow pointing upwards for stream origin
		/// </summary>
		/// <param name="origin">root of arrow in layout coords</param>
		/// <param name="width">width of the stream (must fit to outgoing stream)</param>
		protected unsafe void DrawUpArrow(DrawManager dm, int brushIndex, PointF origin, RectF mapRect, float width)
		{
			RectF rect = new RectF(origin.X - width * 0.5f, origin.Y + width * 0.5f, origin.X + width * 0.5f, origin.Y);
			if (rect.IntersectsL(mapRect) && width > 0.0f)
			{
				Point* pixList = stackalloc Point[3];
				pixList[0] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(origin.X - width * 0.5f, origin.Y));
				pixList[1] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(origin.X + width * 0.5f, origin.Y));

				if (_data.IncomingArrows) // draw arrows
					pixList[2] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(origin.X, origin.Y + width * 0.4f));
				else
					pixList[2] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(origin.X, origin.Y + width * 0.5f));

				dm.DrawPixelPolygon(pixList, 3, brushIndex, -1);
			}
		}

		/// <summary>
		/// draw arrow pointing downwards for stream origin
		/// </summary>
		/// <param name="origin">root of arrow in layout coords</param>
		/// <param name="width">width of the stream (must fit to outgoing stream)</param>
		protected unsafe void DrawDownArrow(DrawManager dm, int brushIndex, PointF origin, RectF mapRect, float width)
		{
			RectF rect = new RectF(origin.X - width * 0.5f, origin.Y, origin.X + width * 0.5f, origin.Y - width * 0.5f);
			if (rect.IntersectsL(mapRect) && width > 0.0f)
			{
				Point* pixList = stackalloc Point[3];
				pixList[0] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(origin.X - width * 0.5f, origin.Y));
				pixList[1] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(origin.X + width * 0.5f, origin.Y));
				if (_data.IncomingArrows) // draw arrows
					pixList[2] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(origin.X, origin.Y - width * 0.4f));
				else
					pixList[2] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(origin.X, origin.Y - width * 0.5f));

				dm.DrawPixelPolygon(pixList, 3, brushIndex, -1);
			}
		}

		/// <summary>
		/// draw arrow pointing to the left for stream origin
		/// </summary>
		/// <param name="origin">root of arrow in layout coords</param>
		/// <param name="width">width of the stream (must fit to outgoing stream)</param>
		protected unsafe void DrawLeftArrow(DrawManager dm, int brushIndex, PointF origin, RectF mapRect, float width)
		{
			RectF rect = new RectF(origin.X - width * 0.5f, origin.Y - width * 0.5f, origin.X, origin.Y + width * 0.5f);
			if (rect.IntersectsL(mapRect) && width > 0.0f)
			{
				Point* pixList = stackalloc Point[3];
				pixList[0] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(origin.X, origin.Y - width * 0.5f));
				pixList[1] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(origin.X, origin.Y + width * 0.5f));

				if (_data.IncomingArrows) // draw arrows
					pixList[2] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(origin.X - width * 0.4f, origin.Y));
				else
					pixList[2] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(origin.X - width * 0.5f, origin.Y));

				dm.DrawPixelPolygon(pixList, 3, brushIndex, -1);
			}
		}

		/// <summary>
		/// draw arrow pointing to the right for stream origin
		/// </summary>
		/// <param name="origin">root of arrow in layout coords</param>
		/// <param name="width">width of the stream (must fit to outgoing stream)</param>
		protected unsafe void DrawRightArrow(DrawManager dm, int brushIndex, PointF origin, RectF mapRect, float width)
		{
			RectF rect = new RectF(origin.X, origin.Y - width * 0.5f, origin.X + width * 0.5f, origin.Y + width * 0.5f);
			if (rect.IntersectsL(mapRect) && width > 0.0f)
			{
				Point* pixList = stackalloc Point[3];
				pixList[0] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(origin.X, origin.Y - width * 0.5f));
				pixList[1] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(origin.X, origin.Y + width * 0.5f));

				if (_data.IncomingArrows) // draw arrows
					pixList[2] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(origin.X + width * 0.4f, origin.Y));
				else
					pixList[2] = dm.LDC.FromLayoutToClipBoxPixel(new PointF(origin.X + width * 0.5f, origin.Y));

				dm.DrawPixelPolygon(pixList, 3, brushIndex, -1);
			}
		}

		/// <summary>
		/// draws a circle segement (fraction of a circle)
		/// </summary>
		/// <param name="origin">center of the circle</param>
		/// <param name="innerRadius">inner size of the circle</param>
		/// <param name="outerRadius">outer size of the circle</param>
		/// <param name="direction">direction of the opening angle of 90 degree</param>
		protected void DrawBranch(DrawManager dm, int brushIndex, PointF origin, RectF mapRect, float innerRadius, float outerRadius, Direction direction)
		{
			// negative sizes are not drawn
			if ((innerRadius < 0) || (outerRadius <= 0))
				return;

			// The ring segment is drawn only if its whole outer square touches the visible map
			// rectangle.
			RectF opRect = new RectF(origin.X - outerRadius, origin.Y + outerRadius, origin.X + outerRadius, origin.Y - outerRadius);
			if (opRect.IntersectsL(mapRect))
			{
				SizeF innerRadiusPix = new SizeF(innerRadius, innerRadius);
				innerRadiusPix = dm.LDC.FromLayoutToClipBoxPixel(innerRadiusPix);
				SizeF outerRadiusPix = new SizeF(outerRadius, outerRadius);
				outerRadiusPix = dm.LDC.FromLayoutToClipBoxPixel(outerRadiusPix);
				switch (direction)
				{
					case Direction.RightDown:
						dm.DrawPixelRingSegment(dm.LDC.FromLayoutToClipBoxPixel(origin), outerRadiusPix.Width, innerRadiusPix.Width, outerRadiusPix.Height, innerRadiusPix.Height, 270, 90, brushIndex);
						break;
					case Direction.RightUp:
						dm.DrawPixelRingSegment(dm.LDC.FromLayoutToClipBoxPixel(origin), outerRadiusPix.Width, innerRadiusPix.Width, outerRadiusPix.Height, innerRadiusPix.Height, 0, 90, brushIndex);
						break;
					case Direction.LeftDown:
						dm.DrawPixelRingSegment(dm.LDC.FromLayoutToClipBoxPixel(origin), outerRadiusPix.Width, innerRadiusPix.Width, outerRadiusPix.Height, innerRadiusPix.Height, 180, 90, brushIndex);
						break;
					case Direction.LeftUp:
						dm.DrawPixelRingSegment(dm.LDC.FromLayoutToClipBoxPixel(origin), outerRadiusPix.Width, innerRadiusPix.Width, outerRadiusPix.Height, innerRadiusPix.Height, 90, 90, brushIndex);
						break;
				}
			}
		}

		/// <summary>
		/// combines layout values and may adapt the widh of streams if overlapping between vertical strings exist and are wider than a given borderline
		/// </summary>
		/// <param name="source_y">y value of stream source layout point</param>
		/// <param name="targets">layout coordinates of all target objects</param>
		/// <param name="values">stream values of all target objects</param>
		/// <param name="id">value (corresponding to a source)</param>
		/// <param name="group">indices of the targets in this section</param>
		/// <param name="wholeWidth">complete summary of values widths</param>
		/// <param name="groupSums">width of the summary of values widths (for each source)</param>
		/// <param name="groupWidths">width of the source arrow</param>
		/// <param name="upOrDown">up or down arrows</param>
		private void AdaptWholeWidthVertical(float source_y, Dictionary<int, PointF> targets, Dictionary<int, float> values, object id, List<int> group, ref float wholeWidth, ref Dictionary<object, float> groupSums, ref Dictionary<object, float> groupWidths, bool upOrDown)
		{
			//get unsorted y values
			List<float> yCoords = new List<float>();
			List<int> indices = new List<int>();
			foreach (int index in group)
			{
				yCoords.Add(targets[index].Y);
				indices.Add(index);
			}
			//need sorted arrays
			float[] yCoordArr = yCoords.ToArray();
			int[] indicesArr = indices.ToArray();
			Array.Sort(yCoordArr, indicesArr);

			int number = yCoordArr.Length;
			if (number > 0)
			{
				float height;
				if (upOrDown)
					height = yCoordArr[0] - source_y;
				else
					height = source_y - yCoordArr[number - 1];
				// Distances below COMBINE_THRESHOLD are left alone, so streams to very close
				// targets may overlap instead of shrinking everything.
				if (!(height < COMBINE_THRESHOLD))
				{
					float tmp;
					if (upOrDown)
						tmp = values[indicesArr[0]] / groupSums[id];
					else
						tmp = values[indicesArr[number - 1]] / groupSums[id];
					//take the branchpoint into consideration
					//distance from branchpoint = 0.5f
					if (groupWidths[id] * tmp * 1.5f + groupWidths[id] > height)
					{
						// Solves width * (1 + tmp) = height, the break-even point of the test
						// above. Example: height 1000 and tmp 0.25 give width 800. Every group
						// width and wholeWidth are then scaled by 800 / groupWidths[id].
						float width = height / (1 + tmp);
						float normalization = width / groupWidths[id];

						//adapt all widths
						List<object> groupIds = new List<object>();
						foreach (object ids in groupWidths.Keys)
						{
							groupIds.Add(ids);
						}
						foreach (object ids in groupIds)
						{
							groupWidths[ids] = groupWidths[ids] * normalization;
						}
						wholeWidth *= normalization;
					}
				}

				//normalize the height to a "minimum stream width pixel height" (loop over all nummber - 1)
				//use comparison with the half of both values
				//e.g. checking the distance between value[1] and [2]
				//normalize widths accordingly (get factor, loop over groupWidth and wholeWidth)
				if (number > 1)
				{
					for (int i = 0; i < number - 1; ++i)
					{
						float tmp;
						if (upOrDown)
							tmp = values[indicesArr[i]] + values[indicesArr[i + 1]] * 0.5f;
						else
							tmp = values[indicesArr[i]] * 0.5f + values[indicesArr[i + 1]];
						float tmp2 = yCoordArr[i + 1] - yCoordArr[i];
						if (!(tmp2 < COMBINE_THRESHOLD))
						{
							// share is the fraction of the group sum that must fit between two
							// neighbouring targets. If the scaled width exceeds the gap,
							// everything is scaled so that groupWidths[id] * share equals the gap
							// exactly.
							float share = tmp / groupSums[id];
							if (groupWidths[id] * share > tmp2)
							{
								float width = tmp2 / share;
								float normalization = width / groupWidths[id];

								//adapt all widths
								List<object> groupIds = new List<object>();
								foreach (object ids in groupWidths.Keys)
								{
									groupIds.Add(ids);
								}
								foreach (object ids in groupIds)
								{
									groupWidths[ids] = groupWidths[ids] * normalization;
								}
								wholeWidth *= normalization;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// combines layout values and may adapt the widh of streams if overlapping between horizontal strings exist and are wider than a given borderline
		/// </summary>
		/// <param name="source_x">x value of stream source layout point</param>
		/// <param name="targets">layout coordinates of all target objects</param>
		/// <param name="values">stream values of all target objects</param>
		/// <param name="id">value (corresponding to a source)</param>
		/// <param name="group">indices of the targets in this section</param>
		/// <param name="wholeWidth">complete summary of values widths</param>
		/// <param name="groupSums">width of the summary of values widths (for each source)</param>
		/// <param name="groupWidths">width of the source arrow</param>
		/// <param name="leftOrRight">left or right arrows</param>
		private void AdaptWholeWidthHorizontal(float source_x, Dictionary<int, PointF> targets, Dictionary<int, float> values, object id, List<int> group, ref float wholeWidth, ref Dictionary<object, float> groupSums, ref Dictionary<object, float> groupWidths, bool leftOrRight)
		{
			//get unsorted x values
			List<float> xCoords = new List<float>();
			List<int> indices = new List<int>();
			foreach (int index in group)
			{
				xCoords.Add(targets[index].X);
				indices.Add(index);
			}
			//need sorted arrays
			float[] xCoordArr = xCoords.ToArray();
			int[] indicesArr = indices.ToArray();
			Array.Sort(xCoordArr, indicesArr);

			int number = xCoordArr.Length;
			if (number > 0)
			{
				float width;
				if (leftOrRight)
					width = source_x - xCoordArr[number - 1];
				else
					width = xCoordArr[0] - source_x;
				if (!(width < COMBINE_THRESHOLD))
				{
					float tmp;
					if (leftOrRight)
						tmp = values[indicesArr[number - 1]] / groupSums[id];
					else
						tmp = values[indicesArr[0]] / groupSums[id];
					//take the branchpoint into consideration
					//distance from branchpoint = 0.5f
					if (groupWidths[id] * tmp * 1.5f + groupWidths[id] > width)
					{
						// Same break-even as the vertical case: height * (1 + tmp) = width.
						// Scaling is applied to all groups, so one tight source shrinks the whole
						// map's streams uniformly.
						float height = width / (1 + tmp);
						float normalization = height / groupWidths[id];

						//adapt all widths
						List<object> groupIds = new List<object>();
						foreach (object ids in groupWidths.Keys)
						{
							groupIds.Add(ids);
						}
						foreach (object ids in groupIds)
						{
							groupWidths[ids] = groupWidths[ids] * normalization;
						}
						wholeWidth *= normalization;
					}
				}

				//normalize the height to a "minimum stream width pixel height" (loop over all nummber - 1)
				//use comparison with the half of both values
				//e.g. checking the distance between value[1] and [2]
				//normalize widths accordingly (get factor, loop over groupWidth and wholeWidth)
				if (number > 1)
				{
					for (int i = 0; i < number - 1; ++i)
					{
						float tmp;
						if (leftOrRight)
							tmp = values[indicesArr[i]] + values[indicesArr[i + 1]] * 0.5f;
						else
							tmp = values[indicesArr[i]] * 0.5f + values[indicesArr[i + 1]];
						float tmp2 = xCoordArr[i + 1] - xCoordArr[i];
						if (!(tmp2 < COMBINE_THRESHOLD))
						{
							float share = tmp / groupSums[id];
							if (groupWidths[id] * share > tmp2)
							{
								float height = tmp2 / share;
								float normalization = height / groupWidths[id];

								//adapt all widths
								List<object> groupIds = new List<object>();
								foreach (object ids in groupWidths.Keys)
								{
									groupIds.Add(ids);
								}
								foreach (object ids in groupIds)
								{
									groupWidths[ids] = groupWidths[ids] * normalization;
								}
								wholeWidth *= normalization;
							}
						}
					}
				}
			}
		}
		#endregion

		#region Type
		public ushort Type
		{
			get { return 20; }
		}
		#endregion

		#region Save / Load
		public void SaveTo(BinaryWriter bw, bool saveBlocks, object exportHints)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// This method will be used when creating a backup to estimate buffer sizes.
		/// One should return a value SMALL ENOUGH THAN THE FINAL SIZE here!
		/// </summary>
		public int GetDataSize(object exportHints)
		{
			return 0;
		}
		#endregion

		#region selection / indices
		public void DrawSelection(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool toggle)
		{
			DrawSelection((UserLayerView)_layer.CurrentUserView, geoBox, drawManager, dmBuffer, safeGeoDistance, toggle);
		}

		public void DrawSelection(UserLayerView ulv, BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool toggle)
		{
			if (!_data.DrawObjects)
				return;

			if (_layer.Type != LayerType.Point && _objectRenderer != null)
			{
				_objectRenderer.DrawSelection(ulv, geoBox, drawManager, dmBuffer, safeGeoDistance, toggle);
				return;
			}

			RectF layoutRect = drawManager.Transformation.ApplyForward(drawManager.Projection.Project(geoBox), true);
			RECTANGLE tmp = GetMaxDrawOffset(drawManager.SkinItem, drawManager.Transformation, drawManager.Projection, drawManager.ReferencePoint);
			layoutRect.Left += tmp.Left;
			layoutRect.Right += tmp.Right;
			layoutRect.Top += tmp.Top;
			layoutRect.Bottom += tmp.Bottom;

			for (int i = 0, phys = _layer.PhysicalObjectCount_Impl; i < phys; ++i)
			{
				if (_layer.IsDeletedOrGrouped_Impl(i))
					continue;
				if (toggle)
				{
					if (!ulv.SelectionChanged_Unsorted(i))
						continue;
				}
				else
				{
					if (!ulv.IsSelected_Unsorted(i))
						continue;
				}

				Point geoPoint = _layer.Type == LayerType.Point ? _layer.GetGeoObjectCentroid_Unsorted_Impl(i) : _mapLayer.GetGeoAnchorPoint_Impl(i);
				PointF layoutPoint = drawManager.Transformation.ApplyForward(drawManager.Projection.Project(geoPoint));

				if (!layoutRect.ContainsL(layoutPoint))
					continue;

				SymbolDescription desc = (SymbolDescription)_objectRenderer.GetParameter("SYMBOL_I", i);

				drawManager.InitSymbols(1);
				drawManager.SetupSymbol(0, desc, Owner.Project);
				drawManager.MarkSymbol(geoPoint, 0);
			}

		}

		public void DrawIndices(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, List<int> mapping, bool visible)
		{
			if (!_data.DrawObjects)
				return;

			if (_layer.Type != LayerType.Point && _objectRenderer != null)
			{
				_objectRenderer.DrawIndices(geoBox, drawManager, dmBuffer, safeGeoDistance, mapping, visible);
				return;
			}

			RectF layoutRect = drawManager.Transformation.ApplyForward(drawManager.Projection.Project(geoBox), true);
			RECTANGLE tmp = GetMaxDrawOffset(drawManager.SkinItem, drawManager.Transformation, drawManager.Projection, drawManager.ReferencePoint);
			layoutRect.Left += tmp.Left;
			layoutRect.Right += tmp.Right;
			layoutRect.Top += tmp.Top;
			layoutRect.Bottom += tmp.Bottom;

			for (int i = 0, phys = _layer.PhysicalObjectCount_Impl; i < phys; ++i)
			{
				if (_layer.IsDeletedOrGrouped_Impl(i) || (visible ^ _mapLayer.IsObjectVisible_Impl(i)))
					continue;

				Point geoPoint = _layer.Type == LayerType.Point ? _layer.GetGeoObjectCentroid_Unsorted_Impl(i) : _mapLayer.GetGeoAnchorPoint_Impl(i);
				PointF layoutPoint = drawManager.Transformation.ApplyForward(drawManager.Projection.Project(geoPoint));

				if (!layoutRect.ContainsL(layoutPoint))
					continue;

				SymbolDescription desc = (SymbolDescription)_objectRenderer.GetParameter("SYMBOL_I", i);

				drawManager.InitSymbols(1);
				drawManager.SetupSymbol(0, desc, Owner.Project);

				ThreadSync.Enter(mapping);
				int j;
				try
				{
					j = mapping.Count;
					mapping.Add(i);
				}
				finally
				{
					ThreadSync.Exit(mapping);
				}
				drawManager.DrawSymbolID(geoPoint, 0, j);
			}
		}

		public void ForEachObjectInsideRegion(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, GraphicObjectAction action, bool testInvisibleObjects)
		{
			if (!_data.DrawObjects)
				return;

			if (_layer.Type != LayerType.Point && _objectRenderer != null)
			{
				_objectRenderer.ForEachObjectInsideRegion(geoBox, drawManager, dmBuffer, safeGeoDistance, action, testInvisibleObjects);
				return;
			}

			for (int i = 0, phys = _layer.PhysicalObjectCount_Impl; i < phys; ++i)
			{
				if (_layer.IsDeletedOrGrouped_Impl(i))
					continue;
				if (!testInvisibleObjects && !_mapLayer.IsObjectVisible_Impl(i))
					continue;

				Point geoPoint = _layer.GetGeoObjectCentroid_Unsorted_Impl(i);
				if (geoBox.Contains(geoPoint) && drawManager.GeoPointInsideRegion(geoPoint))
				{
					action(i);
				}
			}
		}
		#endregion
		#region undo interface

		public long WriteBackInternalOffset
		{
			get { return 0; }
			set { }
		}

		public void Revert()
		{
			Dispose();
		}
		#endregion

		#region renderer interface
		public ILayer ReferencedLayer
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction();
				try
				{
					_owner.ReadLock(ta);
					return _owner.Project.GetLayer(_data.SourceLayerKey);
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
		}

		public bool SupportsAttributeQuery
		{
			get { return false; }
		}

		public bool UsesIndividualPens
		{
			get
			{
				if (_data.DrawObjects && _layer.Type != LayerType.Point)
					return true;
				return false;
			}
		}

		public bool UsesIndividualBrushes
		{
			get { return false; }
		}

		public bool UsesIndividualSymbols
		{
			get
			{
				if (_data.DrawObjects && _layer.Type == LayerType.Point)
					return true;
				return false;
			}
		}

		public RectF GetFitRectangle(bool onlySelected, IMapItem skinItem, UserLayerView ulv, int[] keyList)
		{
			int[] sortedKeys;
			if (keyList == null)
				sortedKeys = null;
			else
			{
				sortedKeys = (int[])keyList.Clone();
				Array.Sort(sortedKeys);
			}

			IMap map = skinItem.Map;
			RectF rc = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);

			IProjection projection = map.Projection;
			Transformation transformation = map.Transformation;

			for (int i = 0, phys = _layer.PhysicalObjectCount_Impl; i < phys; ++i)
			{
				if (_layer.IsDeletedOrGrouped_Impl(i))
					continue;
				if (onlySelected && !ulv.IsSelected_Unsorted(i))
					continue;
				if (!onlySelected && !IsObjectVisible(i))
					continue;
				if (sortedKeys != null && Array.BinarySearch(sortedKeys, _layer.UnsortedIndexToKey_Impl(i)) < 0)
					continue;

				BoundingBox bb = _layer.GetGeoObjectBox_Unsorted_Impl(i);
				//project complete bounding box before subsampling, or we may miss distorted points
				RectF layoutBounds = projection.Project(bb);
				RectF layoutRect = transformation.ApplyForward(layoutBounds, true);

				if (rc.ContainsL(layoutRect))
					continue;

				IGeoObject geoObject = _layer.GetGeoObject_Unsorted_Impl(i);
				foreach (Point[] pts in geoObject.GetCoords())
				{
					foreach (Point geo in pts)
					{
						rc = rc.AddL(transformation.ApplyForward(projection.Project(geo)));
					}
				}
			}

			return rc;
		}

		/// <summary>
		/// see <see cref="Map.GetFitRectangle"/>.
		/// </summary>
		protected bool IsObjectVisible(int unsortedIndex)
		{
			if (_mapLayer != null)
				return _mapLayer.IsObjectVisible_Impl(unsortedIndex);
			return _layer.IsObjectDefaultVisible_Impl(unsortedIndex);
		}

		public RECTANGLE GetMaxDrawOffset(IMapItem skinItem, Transformation transf, IProjection proj, Point refPoint)
		{
			_owner.ReadLock();
			RECTANGLE offsets = new RECTANGLE(0, 0, 0, 0);
			if (_objectRenderer != null && _data.DrawObjects)
				offsets = _objectRenderer.GetMaxDrawOffset(skinItem, transf, proj, refPoint);

			// Leaves room of at least 1000 layout units on every side, because streams reach far
			// past the objects themselves.
			offsets.Left = Math.Min(offsets.Left, -1000);
			offsets.Right = Math.Max(offsets.Right, 1000);

			offsets.Top = Math.Max(offsets.Top, 1000);
			offsets.Bottom = Math.Min(offsets.Bottom, -1000);

			return offsets;
		}

		public bool AllowLabel(int unsortedObjectIndex)
		{
			return false;
		}

		public Point GetAnchorPoint(int unsortedObjectIndex, LabelPositionType lpt, Point labelPoint, ref ContentAlignment alignment, IMapItem skinItem, IProjection proj, Transformation tf, Point centralPoint)
		{
			PointF p = tf.ApplyForward(proj.Project(labelPoint));
			return new Point((int)p.X, (int)p.Y);
		}

		public void AdjustFixation(bool pensAreLayout, bool symbolsAreLayout, bool fontsAreLayout, Transaction ta)
		{
			// no resources in flow renderer to fit
		}
		#endregion

		#region xml interface
		public XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints)
		{
			if (saveBlocks)
				WriteBackInternalOffset = (long)1;

			XmlElement ge = xmlDoc.CreateElement("streamRenderer");

			ge.SetAttribute("useAbsoluteValues", XmlTools.Format(_data.UseAbsoluteValues));
			ge.SetAttribute("incomingArrows", XmlTools.Format(_data.IncomingArrows));
			ge.SetAttribute("locationColumnID", XmlTools.Format(_data.LocationColumnID));
			ge.SetAttribute("drawObjects", XmlTools.Format(_data.DrawObjects));
			ge.SetAttribute("sourceColumnID", XmlTools.Format(_data.SourceColumnID));
			ge.SetAttribute("streamColumnID", XmlTools.Format(_data.StreamColumnID));
			ge.SetAttribute("sourceLayerKey", _data.SourceLayerKey);
			ge.SetAttribute("minimumLabelSize", XmlTools.Format(_data.MinimumLabelSize));
			XmlElement f = XmlTools.CreateFontElement(xmlDoc, "font", _data.FontDescription);
			ge.AppendChild(f);

			ColumnType colType = ColumnType.String;
			// if we have at least 1 value, get its type
			if (_data.Values.Length > 0)
			{
				if (_data.Values[0] is int)
					colType = ColumnType.Integer;
				else if (_data.Values[0] is double)
					colType = ColumnType.Double;
			}
			// store it
			ge.SetAttribute("colType", colType.ToString());

			// loop over all extacted values from the specified columns in the layer
			for (int i = 0; i < _data.Values.Length; ++i)
			{
				XmlElement ov = xmlDoc.CreateElement("value");
				ge.AppendChild(ov);
				// store the source value as string and as value type
				if (_data.Values[i] == null)
					ov.SetAttribute("value", "");
				else if (_data.Values[i] is string)
					ov.SetAttribute("value", (string)_data.Values[i]);
				else if (_data.Values[i] is int)
					ov.SetAttribute("value", XmlTools.Format((int)_data.Values[i]));
				else if (_data.Values[i] is double)
					ov.SetAttribute("value", XmlTools.Format((double)_data.Values[i]));
				else
					ov.SetAttribute("value", String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", _data.Values[i]));

				ov.AppendChild(XmlTools.CreateBrushElement(xmlDoc, "brush", _data.Brushes[i]));
			}

			XmlElement legend = xmlDoc.CreateElement("legend");
			ge.AppendChild(legend);

			legend.SetAttribute("autoText", XmlTools.Format(_data.AdjustLegendAutomatically));
			legend.SetAttribute("objectCount", XmlTools.Format(_data.ShowLegendObjectCounts));
			legend.SetAttribute("columns", XmlTools.Format(_data.LegendColumns));
			if (_data.LegendTitle != null)
				legend.SetAttribute("title", _data.LegendTitle);
			if (_data.LegendSubtitle != null)
				legend.SetAttribute("subtitle", _data.LegendSubtitle);

			return ge;
		}

		private void LoadData(XmlElement element)
		{
			if (_layer == null)
				return;

			Uncache();
			_data = new FlowRendererData();

			_data.UseAbsoluteValues = XmlTools.ParseBooleanAttribute(element, "useAbsoluteValues", true);
			_data.IncomingArrows = XmlTools.ParseBooleanAttribute(element, "incomingArrows", false);
			_data.LocationColumnID = XmlTools.ParseIntAttribute(element, "locationColumnID", -1);
			_data.DrawObjects = XmlTools.ParseBooleanAttribute(element, "drawObjects", true);
			_data.SourceColumnID = XmlTools.ParseIntAttribute(element, "sourceColumnID", -1);
			_data.StreamColumnID = XmlTools.ParseIntAttribute(element, "streamColumnID", -1);
			_data.SourceLayerKey = XmlTools.GetStringAttribute(element, "sourceLayerKey", string.Empty);
			// -1 means no minimum label size, because Math.Max with the stream width then always
			// wins.
			_data.MinimumLabelSize = XmlTools.ParseFloatAttribute(element, "minimumLabelSize", -1f);

			XmlNodeList fList = element.SelectNodes("font");
			foreach (XmlElement fel in fList)
			{
				_data.FontDescription = XmlTools.ParseFontElement(fel);
			}

			List<BrushDescription> brushList = new List<BrushDescription>();

			List<object> valueList = new List<object>();
			ColumnType colType = XmlTools.ParseEnumAttribute<ColumnType>(element, "colType", ColumnType.String);
			foreach (XmlElement el in element.SelectNodes("value"))
			{
				// load the values according to their type: data is kept on always the same formation
				// LoadData() is only called on load project, so no checks for corrupted values inside the file
				switch (colType)
				{
					case ColumnType.Integer: valueList.Add(XmlTools.ParseIntAttribute(el, "value", 0)); break;
					case ColumnType.Double: valueList.Add(XmlTools.ParseDoubleAttribute(el, "value", 0)); break;
					case ColumnType.String:
					default: valueList.Add(XmlTools.GetStringAttribute(el, "value", "")); break;
				}
				XmlElement brushElement = (XmlElement)el.SelectSingleNode("brush");
				if (brushElement != null)
					brushList.Add(XmlTools.ParseBrushElement(brushElement));
				else
					brushList.Add(BrushDescription.CreateDefault());
			}
			_data.Values = valueList.ToArray();
			// When no value elements are present, Values and Brushes are both empty arrays, and
			// Draw returns without drawing once it finds no groups.
			if (brushList != null)
				_data.Brushes = brushList.ToArray();

			// load legend data
			XmlElement legendEl = (XmlElement)element.SelectSingleNode("legend");
			if (legendEl != null)
			{
				_data.AdjustLegendAutomatically = XmlTools.ParseBooleanAttribute(legendEl, "autoText", true);
				_data.ShowLegendObjectCounts = XmlTools.ParseBooleanAttribute(legendEl, "objectCount", false);
				_data.LegendColumns = XmlTools.ParseIntAttribute(legendEl, "columns", 1);
				_data.LegendTitle = XmlTools.GetStringAttribute(legendEl, "title", "");
				_data.LegendSubtitle = XmlTools.GetStringAttribute(legendEl, "subtitle", "");
			}
		}
		#endregion

		protected int GetValueIndex(object value)
		{
			// Binary search assumes _data.Values is sorted with _stringComparer, which
			// SetParameter keeps true for string values. The linear IndexOf is the fallback for
			// other orders, and -1 is possible.
			int index = Array.BinarySearch((object[])_data.Values, value, _stringComparer);
			if (index < 0)
			{
				index = Array.IndexOf((object[])_data.Values, value);
			}

			return index;
		}

		#region Copy
		public IBackendRenderer CreateCopy(IMapLayer forMapLayer)
		{
			FlowRenderer copy = new FlowRenderer((MapLayer)forMapLayer);
			copy.SetParameter("DATA", _data);
			return copy;
		}
		#endregion

		protected void CacheValues()
		{
			// The layer read lock is taken before the ThreadSync monitor, and the source layer
			// lock is taken inside it. Any other path must keep that order.
			_layer.ReadLock(); //use read locks here (recursive locks are not allowed)

			ThreadSync.Enter(this);
			try
			{
				// Checked again under the lock because Draw and RedrawOnEvent test _groups before
				// calling.
				if (_groups != null)
					return; // cache exists

				if (string.IsNullOrEmpty(_data.SourceLayerKey))
					return;

				_sourceLayer = (Layer)_owner.Project.GetLayer(_data.SourceLayerKey);
				if (_sourceLayer == null)
					return;

				_sourceLayer.ReadLock();

				_sourceMapLayer = null;
				foreach (MapLayer itm in _mapLayer.Map.MapLayers)
				{
					if (itm.Layer == _sourceLayer)
					{
						_sourceMapLayer = (MapLayer)itm;
						break;
					}
				}

				if (_sourceMapLayer == null)
					return;

				_sourceColumn = (Column)(_sourceLayer.GetColumnByID(_data.SourceColumnID));
				locationColumn = (Column)_layer.GetColumnByID(_data.LocationColumnID);
				_streamColumn = (Column)(_layer.GetColumnByID(_data.StreamColumnID));

				if (_sourceColumn == null || locationColumn == null || _streamColumn == null)
					return;

				//get matched values from both layers (both will have the same amount of matched)
				_groups = GetGroups(_sourceMapLayer, _sourceColumn, locationColumn, _streamColumn);
			}
			finally
			{
				ThreadSync.Exit(this);
			}
		}

		#region Event handling
		public void RedrawOnEvent(object[] args)
		{
			RedrawOnEvent(args, true);
		}

		private void RedrawOnEvent(object[] args, bool ownObjects)
		{
			if (_groups == null)
				CacheValues();

			IProjection projection = _mapLayer.Map.Projection;
			Transformation transformation = _mapLayer.Map.Transformation;
			Point referencePoint = _mapLayer.Map.CentralPoint;
			RectF rectangle = new RectF(((Map)(_mapLayer.Map)).EffectiveRectangle);

			if (args != null && args.Length > 0 && args[0] is EventHub.ObjectRange)
			{
				// For up to 25 objects only the rectangles spanning each changed object and its
				// partner objects are redrawn. Wider or unknown ranges invalidate the whole scene.
				if (((EventHub.ObjectRange)args[0]).MaxSpan <= 25)
				{
					// lets do a smart redraw
				}
				else
				{
					// more than 25 -> several objects: redraw whole scene
					_mapLayer.AddRedrawRectangle(new RectF(float.NegativeInfinity, float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity), false);
					return;
				}
			}
			else
			{
				// no object range given: redraw whole scene
				_mapLayer.AddRedrawRectangle(new RectF(float.NegativeInfinity, float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity), false);
				return;
			}

			if (ownObjects == true)
			{
				// events from our own layer objects (target objects)
				Layer sourceLayer = _owner.Project.GetLayer(_data.SourceLayerKey) as Layer;
				Column locationColumn = _layer.GetColumnByID(_data.LocationColumnID) as Column;


				// on all labels: width is correct, height is width anyway
				float labelSize = Math.Max(MAX_WIDTH, _data.MinimumLabelSize);

				EventHub.ObjectRange range = (EventHub.ObjectRange)args[0];
				foreach (int i in range.UnsortedIndices(_layer))
				{
					Point geoObjCenter = _layer.GetGeoObjectCentroid_Unsorted_Impl(i);
					PointF layoutCoord = transformation.ApplyForward(projection.Project(geoObjCenter));
					RectF layoutLabel = new RectF(layoutCoord.X, layoutCoord.Y, layoutCoord.X, layoutCoord.Y);

					if (locationColumn != null && sourceLayer != null && _groups != null)
					{
						// add source column value label
						object value = locationColumn[i];
						if (_groups.ContainsKey(value))
						{
							int sourceLayerIndex = _groups[value].SourceIndex;

							if (!sourceLayer.IsDeletedOrGrouped_Impl(sourceLayerIndex))
							{
								geoObjCenter = sourceLayer.GetGeoObjectCentroid_Unsorted_Impl(sourceLayerIndex);
								layoutCoord = transformation.ApplyForward(projection.Project(geoObjCenter));
								layoutLabel = layoutLabel.AddL(layoutCoord);
							}
						}
					}

					// extend by halh of label size
					layoutLabel = layoutLabel.ExtendL(labelSize / 2.0f);
					_mapLayer.AddRedrawRectangle(layoutLabel, false);
				}
			}
			else
			{
				// events from the source layer objects
				Layer sourceLayer = _owner.Project.GetLayer(_data.SourceLayerKey) as Layer;
				if (sourceLayer != null)
				{
					Column sourceColumn = sourceLayer.GetColumnByID(_data.SourceColumnID) as Column;
					Column locationColumn = _layer.GetColumnByID(_data.LocationColumnID) as Column;


					// on all labels: width is correct, height is width anyway
					float labelSize = Math.Max(MAX_WIDTH, _data.MinimumLabelSize);

					EventHub.ObjectRange range = (EventHub.ObjectRange)args[0];
					foreach (int i in range.UnsortedIndices(sourceLayer))
					{
						Point geoObjCenter = sourceLayer.GetGeoObjectCentroid_Unsorted_Impl(i);
						PointF layoutCoord = transformation.ApplyForward(projection.Project(geoObjCenter));
						RectF layoutLabel = new RectF(layoutCoord.X, layoutCoord.Y, layoutCoord.X, layoutCoord.Y);

						if (sourceColumn != null && locationColumn != null && _groups != null)
						{
							// add source column value label
							object value = locationColumn.ConvertToColumnType_TypeSafe(sourceColumn[i]);
							if (_groups.ContainsKey(value))
							{
								foreach (int targetLayerIndex in _groups[value].TargetIndices)
								{
									if (!_layer.IsDeletedOrGrouped_Impl(targetLayerIndex))
									{
										geoObjCenter = _layer.GetGeoObjectCentroid_Unsorted_Impl(targetLayerIndex);
										layoutCoord = transformation.ApplyForward(projection.Project(geoObjCenter));
										layoutLabel = layoutLabel.AddL(layoutCoord);
									}
								}
							}
						}

						// extend by halh of label size
						layoutLabel = layoutLabel.ExtendL(labelSize / 2.0f);
						_mapLayer.AddRedrawRectangle(layoutLabel, false);
					}
				}
			}
		}
		#endregion

		#region Destruction
		public void Destroy()
		{
			Dispose();
		}
		#endregion

		private string[] CreateLegendItems()
		{
			string[] names = new string[_data.Values.Length];

			Column clm = (Column)_layer.GetColumnByID(_data.SourceColumnID);

			for (int i = 0; i < _data.Values.Length; ++i)
			{
				names[i] = (clm == null ? _data.Values[i].ToString() : clm.Format(_data.Values[i])).Replace("\n", " ");
			}

			return names;
		}

		#region Legend
		public bool AdjustLegendAutomatically
		{
			// All legend accessors run inside an owner transaction. Setters save a memento before
			// changing _data, so the change can be undone.
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction();
				try
				{
					_owner.ReadLock(ta);
					return _data.AdjustLegendAutomatically;
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
			set
			{
				if (_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendAdjustAutomatically");
				try
				{
					_owner.WriteLock(ta);
					if (value == _data.AdjustLegendAutomatically)
						return;

					ta.SaveObjectMemento(this);
					_data.AdjustLegendAutomatically = value;

					if (value)
						UpdateLegendAutoText();
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
		}

		//is objectcount to be shown in legend?
		public bool ShowLegendObjectCount
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction();
				try
				{
					_owner.ReadLock(ta);
					return _data.ShowLegendObjectCounts;
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
			set
			{
				if (_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction("TA_SetShowLegendObjectCount");
				try
				{
					_owner.WriteLock(ta);
					if (value == _data.ShowLegendObjectCounts)
						return;

					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);
					_data.ShowLegendObjectCounts = value;
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
		}

		public string LegendTitle
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction();
				try
				{
					_owner.ReadLock(ta);
					return _data.LegendTitle;
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
			set
			{
				if (_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendTitle");
				try
				{
					_owner.WriteLock(ta);
					if (value == null)
						value = "";

					if (value.Equals(_data.LegendTitle))
						return;

					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);
					// A manual title or subtitle switches off automatic legend texts, so
					// LegendUpdate no longer overwrites it.
					_data.AdjustLegendAutomatically = false;
					_data.LegendTitle = value;
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
		}

		public string LegendSubtitle
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction();
				try
				{
					_owner.ReadLock(ta);
					return _data.LegendSubtitle;
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
			set
			{
				if (_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendSubtitle");
				try
				{
					_owner.WriteLock(ta);
					if (value == null)
						value = "";

					if (value.Equals(_data.LegendSubtitle))
						return;

					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);
					_data.AdjustLegendAutomatically = false;
					_data.LegendSubtitle = value;
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
		}

		public int LegendColumns
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction();
				try
				{
					_owner.ReadLock(ta);
					return _data.LegendColumns;
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
			set
			{
				if (_disposed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendColumns");
				try
				{
					_owner.WriteLock(ta);
					if (value < 1)
						value = 1;
					if (value == _data.LegendColumns)
						return;

					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);
					_data.LegendColumns = value;
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
		}

		public MapLegendTextEditInfo.UpdateTextDelegate CreateLegendTextCallback(int field)
		{
			if (field == -2)
			{
				return delegate(string newText)
				{
					if (_disposed)
						throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

					Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");
					try
					{
						_owner.WriteLock(ta);
						EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
						ta.SaveObjectMemento(this);
						_data.AdjustLegendAutomatically = false;
						_data.LegendTitle = newText;
						EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
					}
					catch
					{
						_owner.RollbackTransaction();
						throw;
					}
					finally
					{
						_owner.CommitTransaction();
					}
				};
			}
			else if (field == -1)
			{
				return delegate(string newText)
				{
					if (_disposed)
						throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

					Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");
					try
					{
						_owner.WriteLock(ta);
						EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
						ta.SaveObjectMemento(this);
						_data.AdjustLegendAutomatically = false;
						_data.LegendSubtitle = newText;
						EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
					}
					catch
					{
						_owner.RollbackTransaction();
						throw;
					}
					finally
					{
						_owner.CommitTransaction();
					}
				};
			}

			return null;
		}

		public MapLegendBlock GetLegendBlock(MapItem skinItem, float effectiveScale)
		{
			GroupLegendBlock rootBlock = new GroupLegendBlock();

			if (_data.LegendTitle != null && !_data.LegendTitle.Equals(string.Empty))
				rootBlock.AddChild(new TextLegendBlock(_data.LegendTitle, LegendTextStyle.Title, StringAlignment.Near, CreateLegendTextCallback(-2)));

			if (_data.LegendSubtitle != null && !_data.LegendSubtitle.Equals(string.Empty))
				rootBlock.AddChild(new TextLegendBlock(_data.LegendSubtitle, LegendTextStyle.Subtitle, StringAlignment.Near, CreateLegendTextCallback(-1)));

			Column clm = (Column)_layer.GetColumnByID(_data.LocationColumnID);

			TableLegendBlock table = new TableLegendBlock(_data.Values.Length, 2, _data.LegendColumns);
			StringAlignment alignment = StringAlignment.Far;
			// Strings are left-aligned in the legend and other column types are right-aligned.
			if (clm == null || clm.Type == ColumnType.String)
				alignment = StringAlignment.Near;

			rootBlock.AddChild(table);
			for (int i = 0; i < _data.Values.Length; ++i)
			{
				table.SetChild(i, 0, new BrushLegendBlock(_data.Brushes[i]));

				string toString = (clm == null ? _data.Values[i].ToString() : clm.Format(_data.Values[i])).Replace("\n", " ");

				table.SetChild(i, 1, new TextLegendBlock(toString, LegendTextStyle.Item, alignment, null));
			}

			return rootBlock;
		}

		private void HandlePotentialLegendUpdate(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			if (postEvent)
				LegendUpdate();
		}

		public bool LegendUpdate()
		{
			// update the legend data, except if the user has entered them manually
			if (_data.AdjustLegendAutomatically == true)
			{
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, false);
				UpdateLegendAutoText();
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, true);
				return true;
			}
			return false;
		}

		protected void UpdateLegendAutoText()
		{
			// use title of this layer's stream column
			IColumn c = _layer.GetColumnByID(_data.StreamColumnID);
			if (c != null)
				_data.LegendTitle = c.Name;
			else
				_data.LegendTitle = "";

			_data.LegendSubtitle = _layer.Name;
		}
		#endregion

		#region Import / Export
		public void FinishImport(System.IO.Stream source, Dictionary<int, int> keyRewriteTable)
		{
			if (keyRewriteTable.ContainsKey(Tools.GetIntKey(_data.SourceLayerKey)))
				_data.SourceLayerKey = Tools.CreateResourceKey(ProjectResourceType.Layer, keyRewriteTable[Tools.GetIntKey(_data.SourceLayerKey)]);
		}

		public void FinishImport(System.IO.Stream source, Dictionary<int, int> keyRewriteTable, XmlElement rendererElement, Queue<System.Xml.XPath.XPathNavigator> pathQueue)
		{
			if (keyRewriteTable.ContainsKey(Tools.GetIntKey(_data.SourceLayerKey)))
				_data.SourceLayerKey = Tools.CreateResourceKey(ProjectResourceType.Layer, keyRewriteTable[Tools.GetIntKey(_data.SourceLayerKey)]);
		}

		public void ExportResources(Stream destination, ObjectOrderDictionary exportedKeyTable, out object exportHints, List<IProjectMember> exportedMembers)
		{
			//nothing
			exportHints = null;
		}

		public void ExportBlocks(Stream destination, IList<ImportObjectDescription> objectOrder, object exportHints)
		{
			//nothing
		}

		public void DuplicateBlocks(IBackendRenderer copiedRenderer, IList<ImportObjectDescription> objectOrder, object exportHints)
		{
			//nothing
		}
		#endregion

		#region Rectangle querying

		public bool SupportsRectangle
		{
			get
			{
				if (_data.DrawObjects && _objectRenderer == null)
				{
					foreach (ILayerRenderer renderer in _mapLayer.Renderers)
					{
						IBackendRenderer cast = (IBackendRenderer)renderer;
						if (cast.Type == 1)
						{
							_objectRenderer = (IndividualRenderer)cast;
							break;
						}
					}
				}

				if (_data.DrawObjects && _objectRenderer != null)
					return true;

				return false;
			}
		}

		public IProjectMember Owner
		{
			get { return (IProjectMember)_owner; }
		}

		public IMapLayer MapLayer
		{
			get { return _mapLayer; }
		}

		public RectF GetLayoutRectangle(int objectIndex, IMapItem skinItem)
		{
			if (_data.DrawObjects && _objectRenderer == null)
			{
				foreach (ILayerRenderer renderer in _mapLayer.Renderers)
				{
					IBackendRenderer cast = (IBackendRenderer)renderer;
					if (cast.Type == 1)
					{
						_objectRenderer = (IndividualRenderer)cast;
						break;
					}
				}
			}

			if (_data.DrawObjects && _objectRenderer != null)
				return _objectRenderer.GetLayoutRectangle(objectIndex, skinItem);

			throw new NotSupportedException();
		}

		#endregion

		#region Internal states

		public void GetUsedResources(Dictionary<string, bool> usedResourceKeys)
		{
		}

		/// <summary>
		/// Maps the label point (geo) to geo location.
		/// </summary>
		public Point UnprojectLabelPoint(int unsortedIndex, Point labelPoint, IProjection projection, Transformation transformation)
		{
			bool isInsideMap;
			return Map.LayoutToGeo(projection, transformation, labelPoint, out isInsideMap);
		}

		public void AddRedrawIndex(Column column, int objIndex, bool onlyActiveUser)
		{
		}

		public void UpdateReferences()
		{
			Uncache(); // referenced layer has gone or the column is no longer valid
		}

		public ushort GetMinimumVersion(bool keepLow)
		{
			// The smallest file format version able to hold this renderer.
			return 3072;
		}

		public void TestRealloc(Dictionary<string, long> updates)
		{
		}

		private void Uncache()
		{
			_groups = null;
		}

		public void DestroyUnnecessaryBlocks(Dictionary<string, long> updates)
		{
		}

		/// <summary>
		/// Initialize dependencies without trying to connect to other objects
		/// so these don't have to be initialized yet.
		/// </summary>
		public void InitDependencies()
		{
			_objectRenderer = null;
			foreach (ILayerRenderer renderer in _mapLayer.Renderers)
			{
				IBackendRenderer cast = (IBackendRenderer)renderer;
				if (cast.Type == 1)
				{
					_objectRenderer = (IndividualRenderer)cast;
					break;
				}
			}
			_sourceLayer = (Layer)_owner.Project.GetLayer(_data.SourceLayerKey);

			_sourceMapLayer = null;
			foreach (MapLayer itm in _mapLayer.Map.MapLayers)
			{
				if (itm.Layer == _sourceLayer)
				{
					_sourceMapLayer = (MapLayer)itm;
					break;
				}
			}

			RegisterEvents();
		}

		#endregion
		#region IMemento Support

		private class Memento : IMemento
		{
			public FlowRendererData Data;

			public int MemorySize
			{
				get
				{
					int result = 300;
					result += 4; //int LocationColumnID;
					result += 4; //int SourceColumnID;
					result += 4;
					if (Data.Values != null)
						result += Data.Values.Length * 64;
					if (Data.Brushes != null)
						result += Data.Brushes.Length * 20;
					result += 384;
					result += 256;
					return result;
				}
			}
		}

		public IMemento CreateMemento()
		{
			Memento m = new Memento();
			m.Data = _data.DeepClone();
			return m;
		}

		public void GetUndoReferenceCountChanges(IMemento memento, Dictionary<string, int> changes)
		{
		}

		public void RestoreState(IMemento memento)
		{
			FlowRendererData oldData = _data;
			_data = ((Memento)memento).Data;
			if (!_data.SourceLayerKey.Equals(oldData.SourceLayerKey))
			{
				_sourceLayer = (Layer)_owner.Project.GetLayer(_data.SourceLayerKey);

				foreach (MapLayer itm in _mapLayer.Map.MapLayers)
				{
					if (itm.Layer == _sourceLayer)
					{
						_sourceMapLayer = (MapLayer)itm;
						break;
					}
				}
			}
			// Only a change of source layer, location column or source column drops the cached
			// groups. Brush or legend changes keep them.
			if (!_data.SourceLayerKey.Equals(oldData.SourceLayerKey) ||
				_data.LocationColumnID != oldData.LocationColumnID ||
				_data.SourceColumnID != oldData.SourceColumnID)
				Uncache();
		}
		#endregion

		public long GetBaseOffset(int blockCode)
		{
			throw new NotSupportedException();
		}

		#region IDispose
		public virtual void Dispose()
		{
			Uncache();
			DeregisterEvents();

			// _data is null after disposal. Draw and the other members without a _disposed check
			// will then fail.
			_data = null;
			_disposed = true;
			GC.SuppressFinalize(this);
		}
		#endregion

		public object GetParameter(string paramKey, params object[] keys)
		{
			if (_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction();
			try
			{
				_owner.ReadLock(ta);
				switch (paramKey)
				{
					case "DATA":
						return _data.DeepClone();
					case "LEGEND_DEFAULT_TEXTS":
						_layer.ReadLock(ta);
						FlowRendererData data = (FlowRendererData)keys[0];
						IColumn col = _layer.GetColumnByID(data.StreamColumnID);
						data.LegendTitle = col == null ? "" : col.Name;
						data.LegendSubtitle = _layer.Name;
						return data;
				}
				return null;
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		public void SetParameter(string paramKey, params object[] parameters)
		{
			if (_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction("TA_FormatObject");
			try
			{
				_owner.WriteLock(ta);

				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, false);
				switch (paramKey)
				{
					case "DATA":
						{
							ta.SaveObjectMemento(this);
							FlowRendererData oldValue = _data;
							_data = ((FlowRendererData)parameters[0]).DeepClone();

							if (!_data.SourceLayerKey.Equals(oldValue.SourceLayerKey))
							{
								if (_sourceLayer != null)
								{
									EventHub.Deregister(new EventHub.Listener(HandleEvents), _sourceLayer.GetColumnByID(oldValue.SourceColumnID) as Column, EventHub.EventType.DataChanged);
									EventHub.Deregister(new EventHub.Listener(HandleEvents), _sourceLayer, EventHub.EventType.GeometryChanged);
									EventHub.Deregister(new EventHub.Listener(HandleEvents), _sourceLayer, EventHub.EventType.CentroidChanged);
									EventHub.Deregister(new EventHub.Listener(HandleEvents), _sourceLayer, EventHub.EventType.ObjectsChanged);
									EventHub.Deregister(new EventHub.Listener(HandleEvents), _sourceMapLayer, EventHub.EventType.ObjectVisibilityChanged);
									EventHub.Deregister(new EventHub.Listener(HandleDataChanged), _sourceLayer, EventHub.EventType.ColumnsChanged);
								}
								_sourceLayer = (Layer)_owner.Project.GetLayer(_data.SourceLayerKey);

								UpdateLocationMapLayer(null, 0, false, null);
								if (_sourceLayer != null)
								{
									EventHub.Register(new EventHub.Listener(HandleEvents), _sourceLayer.GetColumnByID(_data.SourceColumnID) as Column, EventHub.EventType.DataChanged);
									EventHub.Register(new EventHub.Listener(HandleEvents), _sourceLayer, EventHub.EventType.GeometryChanged);
									EventHub.Register(new EventHub.Listener(HandleEvents), _sourceLayer, EventHub.EventType.CentroidChanged);
									EventHub.Register(new EventHub.Listener(HandleEvents), _sourceLayer, EventHub.EventType.ObjectsChanged);
									EventHub.Register(new EventHub.Listener(HandleEvents), _sourceMapLayer, EventHub.EventType.ObjectVisibilityChanged);
									EventHub.Register(new EventHub.Listener(HandleDataChanged), _sourceLayer, EventHub.EventType.ColumnsChanged);
								}
							}
							//make sure there is a brush for every value, fill missing ones with defaults
							if (_data.Brushes.Length != _data.Values.Length)
							{
								BrushDescription[] array = new BrushDescription[_data.Values.Length];
								Array.Copy(_data.Brushes, array, Math.Min(_data.Brushes.Length, array.Length));
								for (int i = _data.Brushes.Length; i < array.Length; ++i)
								{
									array[i] = BrushDescription.CreateDefault();
								}
								_data.Brushes = array;
							}
							//helps the renderer to automatically broadcast new colors, because the
							//renderer needs a sorted colors array
							if (_data.Values.Length > 0 && _data.Values[0] is string)
								Array.Sort(_data.Values, _data.Brushes, _stringComparer);
							else
								Array.Sort(_data.Values, _data.Brushes);

							if (!_data.SourceLayerKey.Equals(oldValue.SourceLayerKey) ||
								_data.SourceColumnID != oldValue.SourceColumnID ||
								_data.LocationColumnID != oldValue.LocationColumnID ||
								_data.StreamColumnID != oldValue.StreamColumnID)
							{
								EventHub.Deregister(new EventHub.Listener(HandleEvents), _layer.GetColumnByID(oldValue.LocationColumnID) as Column, EventHub.EventType.DataChanged);
								EventHub.Deregister(new EventHub.Listener(HandleEvents), _layer.GetColumnByID(oldValue.StreamColumnID) as Column, EventHub.EventType.DataChanged);

								Layer srcLayer = (Layer)_owner.Project.GetLayer(oldValue.SourceLayerKey);
								if (srcLayer != null)
								{
									EventHub.Deregister(new EventHub.Listener(HandleEvents), srcLayer.GetColumnByID(oldValue.SourceColumnID) as Column, EventHub.EventType.DataChanged);
									EventHub.Deregister(new EventHub.Listener(HandleDataChanged), srcLayer, EventHub.EventType.ColumnsChanged);
								}

								EventHub.Register(new EventHub.Listener(HandleEvents), _layer.GetColumnByID(_data.LocationColumnID) as Column, EventHub.EventType.DataChanged);
								EventHub.Register(new EventHub.Listener(HandleEvents), _layer.GetColumnByID(_data.StreamColumnID) as Column, EventHub.EventType.DataChanged);

								if (_sourceLayer != null)
								{
									EventHub.Register(new EventHub.Listener(HandleEvents), _sourceLayer.GetColumnByID(_data.SourceColumnID) as Column, EventHub.EventType.DataChanged);
									EventHub.Register(new EventHub.Listener(HandleDataChanged), _sourceLayer, EventHub.EventType.ColumnsChanged);
								}
								Uncache();
							}

							if (_data.AdjustLegendAutomatically)
							{
								UpdateLegendAutoText();
							}
						}
						break;
				}
				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, true);
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		protected void UpdateLocationMapLayer(object sender, int changes, bool causedByMe, object[] parameters)
		{
			MapLayer oldLMapLayer = null;
			if (_sourceMapLayer != null)
			{
				oldLMapLayer = _sourceMapLayer;
				_sourceMapLayer = null;
			}

			foreach (MapLayer itm in _mapLayer.Map.MapLayers)
			{
				if (itm.Layer == _sourceLayer)
				{
					_sourceMapLayer = (MapLayer)itm;
					break;
				}
			}
			if (_sourceMapLayer != oldLMapLayer)
				Uncache();
		}

		#region Registering and Event Handling
		private void RegisterEvents()
		{
			EventHub.Register(new EventHub.Listener(HandleEvents), _layer, EventHub.EventType.GeometryChanged);
			EventHub.Register(new EventHub.Listener(HandleEvents), _layer, EventHub.EventType.CentroidChanged);
			EventHub.Register(new EventHub.Listener(HandleEvents), _layer, EventHub.EventType.ObjectsChanged);
			EventHub.Register(new EventHub.Listener(HandleEvents), _mapLayer, EventHub.EventType.ObjectVisibilityChanged);
			EventHub.Register(new EventHub.Listener(HandleEvents), _layer.GetColumnByID(_data.LocationColumnID) as Column, EventHub.EventType.DataChanged);
			EventHub.Register(new EventHub.Listener(HandleEvents), _layer.GetColumnByID(_data.StreamColumnID) as Column, EventHub.EventType.DataChanged);
			EventHub.Register(new EventHub.Listener(HandleDataChanged), this, EventHub.EventType.RendererDataChanged);
			EventHub.Register(new EventHub.Listener(HandleDataChanged), _layer, EventHub.EventType.ColumnsChanged);

			if (_sourceLayer != null && _sourceMapLayer != null)
			{
				EventHub.Register(new EventHub.Listener(HandleEvents), _sourceLayer.GetColumnByID(_data.SourceColumnID) as Column, EventHub.EventType.DataChanged);
				EventHub.Register(new EventHub.Listener(HandleEvents), _sourceLayer, EventHub.EventType.GeometryChanged);
				EventHub.Register(new EventHub.Listener(HandleEvents), _sourceLayer, EventHub.EventType.CentroidChanged);
				EventHub.Register(new EventHub.Listener(HandleEvents), _sourceLayer, EventHub.EventType.ObjectsChanged);
				EventHub.Register(new EventHub.Listener(HandleDataChanged), _sourceLayer, EventHub.EventType.ColumnsChanged);
				EventHub.Register(new EventHub.Listener(HandleEvents), _sourceMapLayer, EventHub.EventType.ObjectVisibilityChanged);
			}
			EventHub.Register(new EventHub.Listener(HandlePotentialLegendUpdate), _layer, EventHub.EventType.NameChanged);
			EventHub.Register(new EventHub.Listener(HandlePotentialLegendUpdate), _layer.GetColumnByID(_data.StreamColumnID) as Column, EventHub.EventType.NameChanged);
		}

		private void DeregisterEvents()
		{
			EventHub.DeregisterAllForListener(this);
		}

		private void HandleEvents(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// The cache is dropped even when no redraw follows, so hidden or inactive renderers
			// still rebuild their groups on the next draw.
			Uncache();

			//ignore events if we are not the lowest visible renderer
			if (_mapLayer == null || _mapLayer.Deleted ||
				!_mapLayer.CurrentlyVisible(_mapLayer.Map.Scale) ||
				_mapLayer.ActiveRenderer != this)
				return;

			if ((sender is Layer && sender == _sourceLayer) ||
				(sender is MapLayer && sender == _sourceMapLayer) ||
				(sender is Column && ((Column)sender).Layer == _sourceLayer))
			{
				RedrawOnEvent(args, false);
				return;
			}

			RedrawOnEvent(args);
		}

		private void HandleDataChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// A ColumnsChanged event is ignored unless its arguments name one of the three
			// configured column IDs.
			if (type == EventHub.EventType.ColumnsChanged
				&& (args == null
				|| (Array.IndexOf(args, _data.SourceColumnID) < 0
				&& Array.IndexOf(args, _data.StreamColumnID) < 0
				&& Array.IndexOf(args, _data.LocationColumnID) < 0)))
				return;

			_sourceLayer = (Layer)_owner.Project.GetLayer(_data.SourceLayerKey);
			// On the pre-event the column listeners are removed, and on the post-event they are
			// added again for the columns now found by ID, which may be different objects.
			if (postEvent == false)
			{
				EventHub.Deregister(new EventHub.Listener(HandleEvents), _layer.GetColumnByID(_data.LocationColumnID) as Column, EventHub.EventType.DataChanged);
				EventHub.Deregister(new EventHub.Listener(HandleEvents), _layer.GetColumnByID(_data.StreamColumnID) as Column, EventHub.EventType.DataChanged);
				if (_sourceLayer != null)
				{
					EventHub.Deregister(new EventHub.Listener(HandleEvents), _sourceLayer.GetColumnByID(_data.SourceColumnID) as Column, EventHub.EventType.DataChanged);
				}
				EventHub.Deregister(new EventHub.Listener(HandlePotentialLegendUpdate), _layer.GetColumnByID(_data.StreamColumnID) as Column, EventHub.EventType.NameChanged);
			}
			else
			{
				EventHub.Register(new EventHub.Listener(HandleEvents), _layer.GetColumnByID(_data.LocationColumnID) as Column, EventHub.EventType.DataChanged);
				EventHub.Register(new EventHub.Listener(HandleEvents), _layer.GetColumnByID(_data.StreamColumnID) as Column, EventHub.EventType.DataChanged);
				if (_sourceLayer != null)
				{
					EventHub.Register(new EventHub.Listener(HandleEvents), _sourceLayer.GetColumnByID(_data.SourceColumnID) as Column, EventHub.EventType.DataChanged);
				}
				EventHub.Register(new EventHub.Listener(HandlePotentialLegendUpdate), _layer.GetColumnByID(_data.StreamColumnID) as Column, EventHub.EventType.NameChanged);
			}
			HandleEvents(ta, sender, type, postEvent, null);
		}
		#endregion
	}
}
