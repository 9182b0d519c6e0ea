/*
 * Works out where the charts of a map layer's objects lie in layout space, finds which object's
 * chart lies under a layout point, and exposes the legend settings of the chart renderer.
 * GetChartRectangle_UnsortedIndex converts an object's geographic anchor to layout units and
 * merges the bounds of every partial chart in _data.PartialCharts, choosing a per-type helper for
 * each. GetChartKeyAt uses that rectangle for hit testing once a cheap offset test has passed.
 * CacheExtrema lazily fills the shared _columns, _maxima, _minima, _maxSpan, _maxSum and
 * _maxPosNeg arrays, which must be filled before label code indexes _columns. UncacheExtrema
 * clears them so the next call rebuilds them. The legend properties wrap every read and write in
 * an owner transaction with locks, undo mementos and change events.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System.Reflection;
using System.Drawing;





namespace SymeLor.GeoMarketing.Backend.Renderers
{
	public partial class ChartRenderer: IBackendRenderer
	{
		#region Location methods

		/// <summary>
		/// Returns the layout bounds of one chart's x-axis labels for object objIndex. It places
		/// one caption per value along the chart edge that cd.FaceDirection points to, measures
		/// each caption's text box and merges the boxes. In caption mode the text comes from
		/// ColumnCaptions, then from column names, then from the value index. Otherwise it is the
		/// object's formatted column value wrapped in the column prefix and suffix.
		/// </summary>
		RectF GetChartAxisLabelRectangle(RectF chartRectangle,
			ref ChartDescription cd, float chartSize, bool withPrefix, int valueCount,
			int objIndex, Column[] columns, Transformation transformation)
		{
			// This runs before the count is clamped, so it sees the caller's valueCount even when
			// that is zero, and it changes the rectangle that the anchors below are taken from.
			ChartDrawHelper.AdjustRectangleForBase_Layout(
				ref chartRectangle, cd.FaceDirection, cd, valueCount);

			// Clamping keeps the caption array non-empty and the spacing below finite. With no
			// values, one label is still measured: "0" in caption mode or an empty string
			// otherwise.
			if (valueCount < 1)
				valueCount = 1;

			FontDescription font = cd.LabelFont;
			// A geographic font size is changed to layout units on this copy, because cd is passed
			// by ref and LabelFont is read as a value here. Later measuring uses this copy.
			if (font.Fixation == SizeFixationType.Geo)
			{
				font.Size = (float)Map.GeoToLayout(transformation, font.Size);
				font.Fixation = SizeFixationType.Layout;
			}

			// For example, a font size of 9 gives a step of 10, so for FaceDirection.Down the
			// anchor sits 5 units right of the left edge.
			float step = font.Size/0.9f;
			string[] captions = new string[valueCount];
			// The first pass gathers raw caption text. In value mode this is the
			// unformatted-with-prefix value that the second pass wraps.
			for (int value = 0; value < valueCount; value++)
			{
				string caption;
				if (cd.XAxisLabelType == ChartLabelType.Captions)
				{
					if (cd.ColumnCaptions != null && cd.ColumnCaptions.Length > value && cd.ColumnCaptions[value] != null)
						caption = cd.ColumnCaptions[value];
					else if (columns != null && columns.Length > value && columns[value] != null)
						caption = columns[value].Name;
					else
						caption = value.ToString();
				}
				else
				{
					if (columns != null && columns.Length > value && columns[value] != null)
						caption = GetFormattedColumnValue(columns[value], objIndex);
					else
						caption = "";
				}
				captions[value] = caption;
			}

			// fraction is the spacing per value along the labelled edge: a width of 80 with 4
			// values gives 20.
			float fraction = 0.0f;
			PointF anchor = new PointF();
			switch (cd.FaceDirection)
			{
				case ChartFaceDirection.Down:
					anchor.X = chartRectangle.Left + 0.5f*step; // erster Wert in der Mitte des ersten Balkens
					anchor.Y = chartRectangle.Bottom - 0.1f*chartRectangle.AbsHeight; // Rand des Diagramms
					fraction = chartRectangle.AbsWidth/valueCount;
					break;
				case ChartFaceDirection.Up:
					anchor.X = chartRectangle.Left - 0.5f*step; // erster Wert in der Mitte des ersten Balkens
					anchor.Y = chartRectangle.Top + 0.1f*chartRectangle.AbsHeight; // Rand des Diagramms
					fraction = chartRectangle.AbsWidth/valueCount;
					break;
				case ChartFaceDirection.Right:
					anchor.X = chartRectangle.Right + 0.1f*chartRectangle.AbsWidth; // Rand des Diagramms
					anchor.Y = chartRectangle.Top; // erster Wert am oberen Rand des ersten Balkens
					fraction = chartRectangle.AbsHeight/valueCount;
					break;
				case ChartFaceDirection.Left:
					anchor.X = chartRectangle.Left - 0.1f*chartRectangle.AbsWidth; // Rand des Diagramms
					anchor.Y = chartRectangle.Top; // erster Wert am oberen Rand des ersten Balkens
					fraction = chartRectangle.AbsHeight/valueCount;
					break;
			}

			// The accumulator starts with each edge on the far wrong side (left at +infinity,
			// right at -infinity and so on), so it encloses nothing until label boxes are merged
			// into it.
			RectF caprect = new RectF(float.PositiveInfinity,float.NegativeInfinity,
				float.NegativeInfinity,float.PositiveInfinity);

			for (int value = 0; value < valueCount; value++)
			{
				string textDisplayed;
				if (cd.XAxisLabelType == ChartLabelType.Captions)
				{
					if (cd.ColumnCaptions != null && cd.ColumnCaptions.Length > value && cd.ColumnCaptions[value] != null)
						textDisplayed = cd.ColumnCaptions[value];
					else if (columns != null && columns.Length > value && columns[value] != null)
						textDisplayed = columns[value].Name;
					else
						textDisplayed = value.ToString();
				}
				else
				{
					if (columns != null && columns.Length > value && columns[value] != null)
						textDisplayed = columns[value].Prefix+ columns[value].Format(captions[value]) +columns[value].Suffix;
					else
						textDisplayed = captions[value];
				}

				// Each caption sits at the middle of its slot. Value 2 with a fraction of 20 moves
				// 2.5 × 20 = 50 units from the anchor.
				PointF caption = anchor;
				switch (cd.FaceDirection)
				{
					case ChartFaceDirection.Down:
					case ChartFaceDirection.Up:
						caption.X += (value+0.5f)*fraction;
						break;
					case ChartFaceDirection.Left:
					case ChartFaceDirection.Right:
						// Y goes down here because in these rectangles Top is the larger Y, as in
						// GetDefaultChartRectangle, where top is anchor Y plus half the size.
						caption.Y -= (value+0.5f)*fraction;
						break;
				}

				// The point is rounded to whole layout units before the text box is positioned, so
				// all later offsets are integers.
				Point pt = new Point((int)Math.Round(caption.X), (int)Math.Round(caption.Y));
				switch (cd.FaceDirection)
				{
					case ChartFaceDirection.Down:
					{
						// The text is measured at the origin with a 315-degree rotation. The box
						// is then moved so its right/top corner lands on the caption point, and
						// the slanted label hangs from there.
						RectF textbounds = LowLevelBackend.DrawManager.GetLayoutTextBoundingRect(
							new PointF(0, 0), 315, textDisplayed, ContentAlignment.MiddleCenter, font);
						PointF relAnchor = new PointF(textbounds.Right, textbounds.Top);

						pt.X -= (int)Math.Round(relAnchor.X);
						pt.Y -= (int)Math.Round(relAnchor.Y);

						textbounds.Left += pt.X;
						textbounds.Right += pt.X;
						textbounds.Top += pt.Y;
						textbounds.Bottom += pt.Y;

						caprect = caprect.CombineL(textbounds);
						break;
					}

					case ChartFaceDirection.Up:
					{
						RectF textbounds = LowLevelBackend.DrawManager.GetLayoutTextBoundingRect(
							new PointF(0, 0), 315, textDisplayed, ContentAlignment.MiddleCenter, font);
						// For FaceDirection.Up it is the left/bottom corner of the rotated box
						// that is placed on the caption point.
						PointF relAnchor = new PointF(textbounds.Left, textbounds.Bottom);

						pt.X -= (int)Math.Round(relAnchor.X);
						pt.Y -= (int)Math.Round(relAnchor.Y);

						textbounds.Left += pt.X;
						textbounds.Right += pt.X;
						textbounds.Top += pt.Y;
						textbounds.Bottom += pt.Y;

						caprect = caprect.CombineL(textbounds);
						break;
					}

					case ChartFaceDirection.Left:
					{
						// Side-facing labels stay horizontal and are measured right at the caption
						// point, aligned middle-left here and middle-right for Right.
						RectF textbounds = LowLevelBackend.DrawManager.GetLayoutTextBoundingRect(pt, 0,
							textDisplayed, ContentAlignment.MiddleLeft, font);
						caprect = caprect.CombineL(textbounds);
						break;
					}

					case ChartFaceDirection.Right:
					{
						RectF textbounds = LowLevelBackend.DrawManager.GetLayoutTextBoundingRect(pt, 0,
							textDisplayed, ContentAlignment.MiddleRight, font);
						caprect = caprect.CombineL(textbounds);
						break;
					}
				}
			}

			return caprect;
		}

		/// <summary>
		/// Resolves the object key to its unsorted index and returns that object's combined chart
		/// bounds.
		/// </summary>
		RectF GetChartRectangle(int objectKey, SymeLor.GeoMarketing.Interfaces.IMap map, bool withLabels)
		{
			int idx = _layer.GetUnsortedObjectIndex(objectKey);
			return GetChartRectangle_UnsortedIndex (idx, map, withLabels);
		}

		/// <summary>
		/// Returns the union of the layout bounds of every partial chart drawn for one object. When
		/// withLabels is true, the label areas are included.
		/// </summary>
		RectF GetChartRectangle_UnsortedIndex(int unsortedObjectIndex, SymeLor.GeoMarketing.Interfaces.IMap map, bool withLabels)
		{
			Point gp = _mapLayer.GetGeoAnchorPoint_Impl(unsortedObjectIndex);
			bool success;
			gp = map.GeoToLayout(gp, out success);
			// If the geographic anchor can't be converted, this inverted rectangle, which encloses
			// nothing, is returned as it is.
			RectF rClip = new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);
			if (!success)
				return rClip;
			Transformation transf = map.Transformation;

			// Each chart type picks its own bounds helper. Types not listed in the switch add
			// nothing to the union.
			for (int part = 0; part < _data.PartialCharts.Length; part++)
			{
				switch (_data.PartialCharts[part].Type)
				{
					case ChartType.Bars2D:
					case ChartType.StackedBarLeft:
					case ChartType.ParallelBar:
					case ChartType.PositivNegativeBar:
					case ChartType.RelativeBar:
					case ChartType.SummarizedBar:
					case ChartType.SegmentedBar:
					case ChartType.DeviationBar:
						// Passing the array element by ref lets the helper work on, and change,
						// the description stored in _data itself.
						rClip = rClip.CombineL(GetBarChartRectangle(ref _data.PartialCharts[part],
							gp, part, unsortedObjectIndex, transf, withLabels));
						break;

					case ChartType.Line:
					case ChartType.LineWithArea:
					{
						rClip = rClip.CombineL(GetDefaultChartRectangle(ref _data.PartialCharts[part],
							gp, part, unsortedObjectIndex, transf, withLabels));
						break;
					}

					case ChartType.Star:
					case ChartType.RelativeStar:
					case ChartType.PositivNegativeStar:
					case ChartType.Radar:
					rClip = rClip.CombineL(GetStarChartRectangle(ref _data.PartialCharts[part],
						gp, part, unsortedObjectIndex, transf, withLabels));
					break;

				case ChartType.Count2D:
				case ChartType.Horizon:
				case ChartType.OrderedBar:
				case ChartType.GroupedLine:
				case ChartType.StackedLine:
					rClip = rClip.CombineL(GetCountChartRectangle(ref _data.PartialCharts[part],
						gp, part, unsortedObjectIndex, transf, withLabels));
					break;

				case ChartType.Pie2D:
				case ChartType.PieMarked:
				case ChartType.PieExploded:
				case ChartType.Donut:
				case ChartType.DonutMarked:
				case ChartType.DonutExploded:
				case ChartType.DoubleDonut:
				case ChartType.DoubleDonutMarked:
				case ChartType.DoubleDonutExploded:
				case ChartType.TripleDonut:
				case ChartType.TripleDonutMarked:
				case ChartType.TripleDonutExploded:
				case ChartType.HalfPie:
				case ChartType.HalfPieMarked:
				case ChartType.HalfPieExploded:
				case ChartType.HalfDonut:
				case ChartType.HalfDonutMarked:
				case ChartType.HalfDonutExploded:
					rClip = rClip.CombineL(GetPieChartRectangle(ref _data.PartialCharts[part],
						gp, part, unsortedObjectIndex, transf, withLabels));
					break;

				case ChartType.StackedBarSum:
				case ChartType.StackedBarAverage:
				case ChartType.StackedBarMinimum:
				case ChartType.StackedBarMaximum:
				case ChartType.StackedBarMedian:
				case ChartType.StackedBarRange:
				case ChartType.StackedBarDeviation:
					rClip = rClip.CombineL(GetStackChartRectangle(ref _data.PartialCharts[part],
						gp, part, unsortedObjectIndex, transf, withLabels));
					break;

				case ChartType.ScaledPie:
				case ChartType.ScaledBar:
				case ChartType.ScaledStar:
						rClip = rClip.CombineL(GetScaledObjectChartRectangle(ref _data.PartialCharts[part],
							gp, part, unsortedObjectIndex, transf, withLabels));
					break;

				case ChartType.PolarArea:
				case ChartType.GroupedPolarArea:
				case ChartType.StackedPolarArea:
				case ChartType.RoseWheel:
					rClip = rClip.CombineL(GetAreaChartRectangle (ref _data.PartialCharts[part],
						gp, part, unsortedObjectIndex, transf, withLabels));
					break;

				case ChartType.Klaiber2D:
				case ChartType.Klaiber3D:
					rClip = rClip.CombineL(GetKlaiberChartRectangle (ref _data.PartialCharts[part],
						gp, part, unsortedObjectIndex, transf, withLabels));
					break;
				}
			}

			return rClip;
		}

		/// <summary>
		/// Bounds for line charts: a square of side MaximumChartSize, converted to layout units
		/// when it is geo-fixed, around the aligned anchor, plus label bounds when requested.
		/// </summary>
		RectF GetDefaultChartRectangle(ref ChartDescription cd, PointF layoutAnchor,
			int chartIndex, int objIndex, Transformation transformation, bool withLabels)
		{
			float size = cd.MaximumChartSize;
			if (cd.SizeFixation == SizeFixationType.Geo)
				size = (float)Map.GeoToLayout(transformation, cd.MaximumChartSize);

			layoutAnchor = ChartDrawHelper.AlignLayoutAnchor(layoutAnchor, cd.Alignment,
				new SizeF(size, size));

			// With an anchor of (100, 200) and a size of 40, this gives left 80, top 220, right
			// 120 and bottom 180.
			RectF rClip = new RectF(
				layoutAnchor.X - size / 2, layoutAnchor.Y + size / 2,
				layoutAnchor.X + size / 2, layoutAnchor.Y - size / 2);

			if (withLabels
				&& (cd.LabelType != ChartLabelType.None
				|| cd.XAxisLabelType != ChartLabelType.None || cd.DrawYAxis))
			{
					// CacheExtrema must run first because _columns is only filled there and is
					// indexed on the next line.
					CacheExtrema();
					rClip = rClip.CombineL(GetChartLabelRectangle(rClip,
						ref cd, cd.MaximumChartSize, true,
						_columns[chartIndex].Length, objIndex,
						_columns[chartIndex], transformation));
			}

			return rClip;
		}
		#endregion

		#region Object hooks on operator events

		/// <summary>
		/// Returns the key of the first visible, non-deleted, non-grouped object whose chart body
		/// contains layoutPoint, or -1 if none does.
		/// </summary>
		int GetChartKeyAt(PointF layoutPoint, IMapItem skinItem)
		{
			// object hooked when layout point is within any of the charts
			// belonging to the skin item
			((Layout)_mapLayer.Map.Layout).ReadLock();
			_layer.ReadLock();
			Map map = skinItem.Map as Map;
			Transformation transf = map.Transformation;
			SymeLor.GeoMarketing.Interfaces.IProjection proj = map.Projection;
			Point cp = map.CentralPoint;
			// The largest drawing offset, shifted to the query point, serves as a prefilter. Only
			// objects whose projected anchor falls inside it pay for the full chart rectangle
			// test.
			RectF maxdo = new RectF(GetMaxDrawOffset(skinItem, transf, proj, cp));
			maxdo.Left += layoutPoint.X;
			maxdo.Right += layoutPoint.X;
			maxdo.Top += layoutPoint.Y;
			maxdo.Bottom += layoutPoint.Y;
			// Objects are tested in unsorted index order, so when charts overlap, the lowest index
			// wins.
			for (int uidx = 0; uidx < _layer.PhysicalObjectCount_Impl; uidx++)
				if (!_layer.IsDeletedOrGrouped_Impl(uidx) && _mapLayer.IsObjectVisible_Impl(uidx))
				{
					Point pt = _mapLayer.GetGeoAnchorPoint_Impl(uidx);
					PointF p = transf.ApplyForward(proj.Project(pt));
					if (maxdo.ContainsL(p))
						if (GetChartRectangle_UnsortedIndex(uidx, map, false)
							.IsPointInsideL(layoutPoint))
							return _layer.UnsortedIndexToKey_Impl(uidx);
				}

			return -1;
		}
		#endregion

		#region Helper: Caching of column extrema
		/// <summary>
		/// Fills the per-part column lists and the value extrema once, under the layer and owner
		/// read locks and the ThreadSync monitor on this renderer. Later calls do nothing until
		/// UncacheExtrema clears _maxima.
		/// </summary>
		private void CacheExtrema()
		{
			_layer.ReadLock();
			_owner.ReadLock();

			ThreadSync.Enter(this);
			try
			{
				if (_maxima == null)
				{
					_columns = new Column[_data.PartialCharts.Length][];
					decimal[][] maxima = new decimal[_data.PartialCharts.Length][];
					decimal[][] minima = new decimal[_data.PartialCharts.Length][];
					_maxSpan = new decimal[_data.PartialCharts.Length];
					_maxSum = new decimal[_data.PartialCharts.Length];
					_maxPosNeg = new decimal[_data.PartialCharts.Length];
					for (int part = 0; part < _data.PartialCharts.Length; part++)
					{
						_columns[part] = new Column[_data.PartialCharts[part].ColumnIDs.Length];
						for (int inx = 0; inx < _data.PartialCharts[part].ColumnIDs.Length; inx++)
							_columns[part][inx] = (Column)_layer.GetColumnByID(_data.PartialCharts[part].ColumnIDs[inx]);

						maxima[part] = new decimal[_columns[part].Length];
						minima[part] = new decimal[_columns[part].Length];
						_maxSpan[part] = 0;
						_maxSum[part] = 0;
						_maxPosNeg[part] = 0;
						for (int uidx = 0; uidx < _layer.PhysicalObjectCount_Impl; uidx++)
						{
							if (!_layer.IsDeletedOrGrouped_Impl(uidx)
								&& _mapLayer.IsObjectVisible_Impl(uidx))
							{
								// Per-object min and max start at 0, so each span includes zero.
								// Values 3 and 5 give a span of 5. Values -2 and 4 give a span of
								// 6, an absolute sum of 6, a positive sum of 4 and a negative sum
								// of 2.
								decimal min = 0, max = 0, sumAbs = 0, sumPos = 0, sumNeg = 0;
								for (int c = 0; c < _columns[part].Length; c++)
								{
									decimal val = GetColumnValue(_columns[part][c], uidx);
									if (val < min) min = val;
									// The per-column arrays start at decimal zero, so a column's
									// maximum is never below 0 and its minimum never above 0.
									if (val < minima[part][c]) minima[part][c] = val; 
									if (val > max) max = val;
									if (val > maxima[part][c]) maxima[part][c] = val;
									sumAbs += Math.Abs(val);
									if (val >= 0) sumPos += val;
									else sumNeg -= val;
								}
								if (sumAbs > _maxSum[part]) _maxSum[part] = sumAbs;
								if (sumPos > _maxPosNeg[part]) _maxPosNeg[part] = sumPos;
								// _maxPosNeg keeps the largest of both the positive sums and the
								// magnitudes of the negative sums.
								if (sumNeg > _maxPosNeg[part]) _maxPosNeg[part] = sumNeg;
								if (max - min > _maxSpan[part]) _maxSpan[part] = max - min;
							}
						}
					}
					// _maxima is published last, so the null check above stays true until every
					// array is complete. If the build throws, the next call starts it over.
					_maxima = maxima;
					_minima = minima;
				}
			}
			finally
			{
				ThreadSync.Exit(this);
			}
		}
		/// <summary>
		/// Clears the cached extrema and columns. _maxSpan, _maxSum and _maxPosNeg stay but are
		/// overwritten on the next rebuild.
		/// </summary>
		private void UncacheExtrema()
		{
			_maxima = _minima = null;
			_columns = null;
		}
		#endregion

		/// <summary>
		/// Number of legend entries for one partial chart, capped by chart type. Klaiber2D with 5
		/// columns gives 2, and any type with no columns gives 0.
		/// </summary>
		int PartialLegendItemCount(int part)
		{
			switch (_data.PartialCharts[part].Type)
			{
				case ChartType.Count2D:
				case ChartType.Horizon:
				case ChartType.OrderedBar:
				case ChartType.ScaledPie:
				case ChartType.ScaledBar:
				case ChartType.ScaledStar:
					return Math.Min(_data.PartialCharts[part].ColumnIDs.Length, 1);
				case ChartType.Klaiber2D:
					return Math.Min(_data.PartialCharts[part].ColumnIDs.Length, 2);
				case ChartType.GroupedPolarArea:
				case ChartType.Klaiber3D:
					return Math.Min(_data.PartialCharts[part].ColumnIDs.Length, 3);
				case ChartType.StackedPolarArea:
					return Math.Min(_data.PartialCharts[part].ColumnIDs.Length, 4);
				default:
					return _data.PartialCharts[part].ColumnIDs.Length;
			}
		}

		#region Exported Methods

		/// <summary>
		/// Each accessor starts an owner transaction and takes a read or write lock. On an
		/// exception it rolls back and rethrows, and the finally block commits.
		/// </summary>
		public bool AdjustLegendAutomatically
		{
			get { if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
				  Transaction tx = _owner.StartAndGetTransaction();
				  try
				  {
					  _owner.ReadLock(tx);
					  return _data.AdjustLegendAutomatically;
				  }
				  catch { _owner.RollbackTransaction(); throw; }
				  finally { _owner.CommitTransaction(); }
			}
			set { if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
				  Transaction tx = _owner.StartAndGetTransaction("TA_SetLegendAdjustAutomatically");
				  try
				  {
					  _owner.WriteLock(tx);
					  // An unchanged value returns early, so no events fire and no memento is
					  // saved.
					  if (value == _data.AdjustLegendAutomatically)
						  return;
					  // The change event fires before and after the edit, and the memento is saved
					  // before the value changes so the transaction holds the old state.
					  EventHub.FireEvent(tx, this, EventHub.EventType.LegendSettingsChanged, false);
					  tx.SaveObjectMemento(this);
					  _data.AdjustLegendAutomatically = value;
					  EventHub.FireEvent(tx, this, EventHub.EventType.LegendSettingsChanged, true);
				  }
				  catch { _owner.RollbackTransaction(); throw; }
				  finally { _owner.CommitTransaction(); }
			}
		}

		public bool ShowLegendObjectCount
		{

			get { return false; }
			set { }
		}

		public string LegendTitle
		{
			get { if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
				  Transaction tx = _owner.StartAndGetTransaction();
				  try
				  {
					  _owner.ReadLock(tx);
					  return _data.LegendTitle;
				  }
				  catch { _owner.RollbackTransaction(); throw; }
				  finally { _owner.CommitTransaction(); }
			}
			set { if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
				  Transaction tx = _owner.StartAndGetTransaction("TA_SetLegendTitle");
				  try
				  {
					  _owner.WriteLock(tx);
					  // A null title is stored as an empty string, so null and "" count as the
					  // same value.
					  if (value == null)
						  value = "";
					  if (value.Equals(_data.LegendTitle))
						  return;
					  EventHub.FireEvent(tx, this, EventHub.EventType.LegendSettingsChanged, false);
					  tx.SaveObjectMemento(this);
					  // Setting a title by hand switches automatic legend adjustment off, and the
					  // memento saved above covers both fields. The subtitle setter does the same.
					  _data.AdjustLegendAutomatically = false;
					  _data.LegendTitle = value;
					  EventHub.FireEvent(tx, this, EventHub.EventType.LegendSettingsChanged, true);
				  }
				  catch { _owner.RollbackTransaction(); throw; }
				  finally { _owner.CommitTransaction(); }
			}
		}

		public string LegendSubtitle
		{
			get { if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
				  Transaction tx = _owner.StartAndGetTransaction();
				  try
				  {
					  _owner.ReadLock(tx);
					  return _data.LegendSubtitle;
				  }
				  catch { _owner.RollbackTransaction(); throw; }
				  finally { _owner.CommitTransaction(); }
			}
			set { if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
				  Transaction tx = _owner.StartAndGetTransaction("TA_SetLegendSubtitle");
				  try
				  {
					  _owner.WriteLock(tx);
					  if (value == null)
						  value = "";
					  if (value.Equals(_data.LegendSubtitle))
						  return;
					  EventHub.FireEvent(tx, this, EventHub.EventType.LegendSettingsChanged, false);
					  tx.SaveObjectMemento(this);
					  _data.AdjustLegendAutomatically = false;
					  _data.LegendSubtitle = value;
					  EventHub.FireEvent(tx, this, EventHub.EventType.LegendSettingsChanged, true);
				  }
				  catch { _owner.RollbackTransaction(); throw; }
				  finally { _owner.CommitTransaction(); }
			}
		}

		/// <summary>
		/// Reports one legend column per partial chart, or 0 when no partial charts are set.
		/// </summary>
		public int LegendColumns
		{
			get {
				if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
				Transaction tx = _owner.StartAndGetTransaction();
				try
				{
					_owner.ReadLock(tx);
					if (_data.PartialCharts == null)
						return 0;
					else
						return _data.PartialCharts.Length;
				}
				catch { _owner.RollbackTransaction(); throw; }
				finally { _owner.CommitTransaction(); }
			}
			set { }
		}
		#endregion Exported Methods

		/// <summary>
		/// Flattens the path, which changes it in place, rounds its points to whole units and drops
		/// consecutive duplicates. For closed paths, a start point equal to the end point is
		/// dropped as well.
		/// </summary>
		internal static Point[] PointsFromPath(System.Drawing.Drawing2D.GraphicsPath path, bool closed)
		{
			using (System.Drawing.Drawing2D.Matrix identity = new System.Drawing.Drawing2D.Matrix())
				path.Flatten(identity, 0.025f);
			PointF[] ptf = path.PathPoints;
			// Startpunkt, auf den der Endpunkt von closed-Pfaden gefiltert werden soll
			Point last = closed
				? new Point(
					(int)Math.Round(ptf[ptf.Length - 1].X),
					(int)Math.Round(ptf[ptf.Length - 1].Y))
				: new Point(int.MinValue, int.MinValue);
			List<Point> dest = new List<Point>();
			foreach (PointF f in ptf)
			{
				Point next = new Point((int)Math.Round(f.X), (int)Math.Round(f.Y));
				// For a closed path of (0,0), (0.2,0.1), (5,0), (0,0): the first two points round
				// to the final (0,0) and are skipped, giving (5,0), (0,0). An open path keeps its
				// first point unless it rounds to int.MinValue.
				if (next == last) continue;
				dest.Add(next);
				last = next;
			}

			return dest.ToArray();
		}
	}
}
