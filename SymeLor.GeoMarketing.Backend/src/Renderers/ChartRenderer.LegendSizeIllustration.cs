/*
 * Draws the legend illustration for one size-scaled partial chart: three nested outline shapes,
 * largest first, each labelled with the value it stands for. The chart's maximum size (converted
 * from geo units when size fixation is Geo) and a cached maximum value are the starting pair. The
 * switch on the chart type then chooses the value source, a size correction and the outline:
 * ellipse, arc, box, pixel box or triangle. ScaleLegendSizeNice updates value and size by
 * reference before each shape, so every smaller shape is derived from the pair left by the call
 * before it. Shapes go through the DrawManagerBuffer with one default pen, and labels sit to the
 * right of the largest shape, level with each shape's top edge.
 */
namespace SymeLor.GeoMarketing.Backend.Renderers
{
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	
	using System.Xml.Serialization;

    using SymeLor.GeoMarketing.Interfaces;
	using SymeLor.GeoMarketing.Shared;
	using SymeLor.GeoMarketing.LowLevelBackend;
	

    /// <summary>
    /// ChartRenderer that uses the low level graphics of the assembly SymeLor.GeoMarketing.LowLevelBackend
    /// Everything should be kept as float, since the low level APIs operate on floats internally, see the Drawmanager
    /// </summary>
    /// <remarks>
	/// The chart renderers need to be instantiated in the rendering thread to assure that the Lowlevel renderer
	/// is correctly instantiated without threading issues with COM
	/// </remarks>
	public partial class ChartRenderer : IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource
	{
	    #region DrawLegendSizeIllustration()

		/// <summary>
		/// Draws the size illustration for the "Size scaled Continuous" legend entry <see cref="LegendSizeContinuous"/>.
		/// </summary>
		/// <param name="dm">Current Draw Manager</param>
		/// <param name="dmBuffer">Buffer that collects the drawn objects.</param>
		/// <param name="chartIndex">chart index</param>
		/// <param name="rect">Rectangle within which the size illustration should be drawn.</param>
		/// <param name="fontSize">Font size used for the labels.</param>
		internal unsafe void DrawLegendSizeIllustration(DrawManager dm, DrawManagerBuffer dmBuffer, int chartIndex, RectF rect, float fontSize)
		{
			// cache the extrema if not yet done...
			CacheExtrema();

			// Starting size of the largest shape. It is taken as a layout length unless the Geo
			// branch below replaces it, and each case then corrects it for its own geometry before
			// scaling.
			float maxChartSize = _data.PartialCharts[chartIndex].MaximumChartSize;
			// With Geo fixation the stored maximum is a geo measure, and GeoToLayout turns it into
			// a layout length, cast from double to float, so that all later arithmetic against
			// rect uses one unit system. Other fixation types use the stored value unchanged.
			if (_data.PartialCharts[chartIndex].SizeFixation == SizeFixationType.Geo)
			{
				// convert size to pixels...
				maxChartSize = (float)_mapLayer.Map.GeoToLayout(_data.PartialCharts[chartIndex].MaximumChartSize);
			}

			// Each case group fixes three things: which cached maximum becomes the first label
			// (_maxSum, _maxSpan, the largest of _maxima or its first entry), how maxChartSize is
			// corrected, and which outline is drawn. Chart types with no case here leave the
			// switch without drawing a shape or a label.
			switch (_data.PartialCharts[chartIndex].Type)
			{
				// Pie family: full circles. The value is the largest sum for this partial chart,
				// and 2 is passed as the last ScaleLegendSizeNice argument.
				case ChartType.Pie2D:
				case ChartType.PieLying:
				case ChartType.PieDonut:
				case ChartType.PieDonut3D:
				case ChartType.PieDonutMulti:
				case ChartType.PieDonutMulti3D:
				{
					decimal maximum = _maxSum[chartIndex];
					// Removes the explosion allowance so the circle matches an unexploded pie. For
					// example, size 50 with ExplosionFactor 0.25 gives 50 / 1.25 = 40 layout
					// units.
					maxChartSize /= (1.0f + _data.PartialCharts[chartIndex].ExplosionFactor);

					// ScaleLegendSizeNice receives value and size by ref, together with the
					// available height as the size target. It returns the decimal count for the
					// label. Both the label and the shape below use the updated pair, so they
					// always come from the same call.
					int decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, rect.AbsHeight, 2);
					// Centres the shrunk shape vertically in the legend slot. When Top lies above
					// Bottom, as the later rectangles built as (Bottom + size, Bottom) assume: Top
					// 100, Bottom 40 (height 60) and size 40 give dtop 10, so Top becomes 90,
					// Bottom becomes 50, and the height now equals maxChartSize.
					float dtop = (rect.AbsHeight - maxChartSize) / 2.0f;
					rect.Top -= dtop;
					rect.Bottom += dtop;

					// Sets up a single pen slot, 0, with the default description. Every
					// DrawObject(0, ...) call in this branch draws with it.
					dm.InitPens(1);
					dm.SetupPen(0, PenDescription.CreateDefault());

					// The buffer is cleared once, before the first outline of this branch is
					// added.
					dm.ClearObject(dmBuffer);
					// The first circle is as wide as the shrunk rect is high, so its diameter is
					// maxChartSize and its left edge is rect.Left.
					dm.AddLayoutEllipse( new RECTANGLE(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight, rect.Bottom)), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					// The label starts one fontSize to the right of the circle, level with its top
					// edge. The coordinates are truncated to int, so 57.8 becomes 57. The format
					// "n" plus decimals, for example n2, prints the scaled maximum with group
					// separators and that many decimals in the current culture.
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight + fontSize), (int)rect.Top), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					// The target for the middle shape is two thirds of the size just returned.
					// Because the value and size are updated by ref, this step starts from the
					// first shape's result, not from the configured size.
					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize * 2.0f / 3.0f, 2);
					// The middle circle is centred on the first circle's vertical axis (Left +
					// AbsHeight / 2) and rests on the same Bottom, with its top at Bottom +
					// maxChartSize. For example, Left 0, AbsHeight 40, Bottom 50 and size 26 give
					// x 7 to 33 and y 50 to 76.
					dm.AddLayoutEllipse( new RECTANGLE(new RectF(rect.Left + rect.AbsHeight / 2.0f - maxChartSize / 2.0f, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 2.0f + maxChartSize / 2.0f, rect.Bottom)), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					// Each smaller label is aligned with its own circle's top, still one fontSize
					// to the right of the largest circle.
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					// The third target is half of the size left by the second call, so targets
					// chain: a first size of 40 leads to about 26.7 and then about 13.3, before
					// any change made inside ScaleLegendSizeNice.
					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize / 2.0f, 2);
					dm.AddLayoutEllipse( new RECTANGLE(new RectF(rect.Left + rect.AbsHeight / 2.0f - maxChartSize / 2.0f, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 2.0f + maxChartSize / 2.0f, rect.Bottom)), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);
					break;
				}
				// Rose family: the same value source, explosion correction and scaling as the
				// pies, but the outlines are arcs instead of ellipses.
				case ChartType.Rose:
				case ChartType.Rose3D:
				case ChartType.RoseDonut:
				case ChartType.RoseDonut3D:
				case ChartType.RoseDonutMulti:
				case ChartType.RoseDonutMulti3D:
				{
					decimal maximum = _maxSum[chartIndex];
					maxChartSize /= (1.0f + _data.PartialCharts[chartIndex].ExplosionFactor);

					int decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, rect.AbsHeight, 2);
					float dtop = (rect.AbsHeight - maxChartSize) / 2.0f;
					rect.Top -= dtop;
					rect.Bottom += dtop;

					dm.InitPens(1);
					dm.SetupPen(0, PenDescription.CreateDefault());

					dm.ClearObject(dmBuffer);
					// The arc is added with 90 and 180 as its angle arguments, inside the same
					// square as the pie circle. The label x offset is only AbsHeight / 2 here, not
					// the full width used for the pies.
					dm.AddLayoutArc(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight, rect.Bottom), 90, 180, dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight / 2.0f + fontSize), (int)rect.Top), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize * 2.0f / 3.0f, 2);
					// The smaller arcs use the same horizontal centring and the shared Bottom as
					// the pie branch, so all three arcs have one axis.
					dm.AddLayoutArc(new RectF(rect.Left + rect.AbsHeight / 2.0f - maxChartSize / 2.0f, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 2.0f + maxChartSize / 2.0f, rect.Bottom), 90, 180, dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight / 2.0f + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize / 2.0f, 2);
					dm.AddLayoutArc(new RectF(rect.Left + rect.AbsHeight / 2.0f - maxChartSize / 2.0f, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 2.0f + maxChartSize / 2.0f, rect.Bottom), 90, 180, dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight / 2.0f + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);
					break;
				}
				// Dial family: after the explosion correction the size is halved, and every shape
				// is twice as wide as it is high. For example, size 60 with ExplosionFactor 0
				// gives 30, so the outline is 60 wide and 30 high.
				case ChartType.Dial:
				case ChartType.Dial3D:
				case ChartType.DialMulti:
				{
					decimal maximum = _maxSum[chartIndex];
					maxChartSize /= (1.0f + _data.PartialCharts[chartIndex].ExplosionFactor);
					maxChartSize /= 2.0f;

					int decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, rect.AbsHeight, 2);
					float dtop = (rect.AbsHeight - maxChartSize) / 2.0f;
					rect.Top -= dtop;
					rect.Bottom += dtop;

					dm.InitPens(1);
					dm.SetupPen(0, PenDescription.CreateDefault());

					dm.ClearObject(dmBuffer);
					// The first ellipse spans 2 * AbsHeight horizontally, which gives the 2:1
					// outline. The label therefore starts after that doubled width.
					dm.AddLayoutEllipse( new RECTANGLE(new RectF(rect.Left, rect.Top, rect.Left + 2.0f * rect.AbsHeight, rect.Bottom)), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + 2.0f * rect.AbsHeight + fontSize), (int)rect.Top), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize * 2.0f / 3.0f, 2);
					// The smaller ellipses are centred on Left + AbsHeight, the middle of the
					// first ellipse, and extend maxChartSize to each side, so the 2:1 ratio holds
					// for every shape.
					dm.AddLayoutEllipse( new RECTANGLE(new RectF(rect.Left + rect.AbsHeight - maxChartSize, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight + maxChartSize, rect.Bottom)), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + 2.0f * rect.AbsHeight + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize / 2.0f, 2);
					dm.AddLayoutEllipse( new RECTANGLE(new RectF(rect.Left + rect.AbsHeight - maxChartSize, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight + maxChartSize, rect.Bottom)), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + 2.0f * rect.AbsHeight + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);
					break;
				}
				// Standing half pie, half ring and multi pyramid use the same halving and 2:1
				// boxes as the dials, but draw arcs with 90 and 180 as angle arguments.
				case ChartType.HalfPieStanding:
				case ChartType.HalfRingStanding:
				case ChartType.PyramidMulti:
				{
					decimal maximum = _maxSum[chartIndex];
					maxChartSize /= (1.0f + _data.PartialCharts[chartIndex].ExplosionFactor);
					maxChartSize /= 2.0f;

					int decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, rect.AbsHeight, 2);
					float dtop = (rect.AbsHeight - maxChartSize) / 2.0f;
					rect.Top -= dtop;
					rect.Bottom += dtop;

					dm.InitPens(1);
					dm.SetupPen(0, PenDescription.CreateDefault());
					
					dm.ClearObject(dmBuffer);
					// The first arc box is twice as wide as it is high. The label starts at Left +
					// AbsHeight, the middle of that box, plus fontSize.
					dm.AddLayoutArc(new RectF(rect.Left, rect.Top, rect.Left + 2.0f * rect.AbsHeight, rect.Bottom), 90, 180, dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight + fontSize), (int)rect.Top), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize * 2.0f / 3.0f, 2);
					// The smaller arc boxes keep their centre at Left + AbsHeight and rest on the
					// shared Bottom.
					dm.AddLayoutArc(new RectF(rect.Left + rect.AbsHeight - maxChartSize, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight + maxChartSize, rect.Bottom), 90, 180, dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize / 2.0f, 2);
					dm.AddLayoutArc(new RectF(rect.Left + rect.AbsHeight - maxChartSize, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight + maxChartSize, rect.Bottom), 90, 180, dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);
					break;
				}
				// Bar and histogram family: the value comes from _maxSpan, there is no explosion
				// correction, and 1 is passed as the last ScaleLegendSizeNice argument.
				case ChartType.Bars2D:
				case ChartType.BarsBox:
				case ChartType.BarsPyramid:
				case ChartType.StackedBar3D:
				case ChartType.StackedBar100:
				case ChartType.StackedBar3D100:
				case ChartType.Histogram:
				case ChartType.Histogram3D:
				{
					decimal maximum = _maxSpan[chartIndex];

					int decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, rect.AbsHeight, 1);
					float dtop = (rect.AbsHeight - maxChartSize) / 2.0f;
					rect.Top -= dtop;
					rect.Bottom += dtop;

					dm.InitPens(1);
					dm.SetupPen(0, PenDescription.CreateDefault());
					
					dm.ClearObject(dmBuffer);
					// Every bar has a fixed width of a quarter of the shrunk height. For example,
					// height 40 gives width 10, and the label starts at Left + 10 + fontSize.
					dm.AddLayoutBox(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight / 4.0f + fontSize), (int)rect.Top), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					// Both later steps target half of the current size, so the targets chain: 40
					// leads to 20 and then to 10, before any change made inside
					// ScaleLegendSizeNice.
					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize / 2.0f, 1);
					// The smaller bars keep the same left edge and width, and only their height
					// shrinks from the common Bottom. This differs from the centred shapes of the
					// round chart types.
					dm.AddLayoutBox(new RectF(rect.Left, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight / 4.0f + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize / 2.0f, 1);
					dm.AddLayoutBox(new RectF(rect.Left, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight / 4.0f + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);
					break;
				}
				// Column, stack and spike family: drawn like the bars, but the value is _maxSum
				// and the explosion allowance is divided out first.
				case ChartType.Column:
				case ChartType.Column3D:
				case ChartType.StackCylinder:
				case ChartType.StackPyramid:
				case ChartType.StackCone:
				case ChartType.StackPyramidFrustum:
				case ChartType.Spike:
				{
					decimal maximum = _maxSum[chartIndex];
					maxChartSize /= (1.0f + _data.PartialCharts[chartIndex].ExplosionFactor);

					int decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, rect.AbsHeight, 1);
					float dtop = (rect.AbsHeight - maxChartSize) / 2.0f;
					rect.Top -= dtop;
					rect.Bottom += dtop;

					dm.InitPens(1);
					dm.SetupPen(0, PenDescription.CreateDefault());
					
					dm.ClearObject(dmBuffer);
					dm.AddLayoutBox(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight / 4.0f + fontSize), (int)rect.Top), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize / 2.0f, 1);
					dm.AddLayoutBox(new RectF(rect.Left, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight / 4.0f + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize / 2.0f, 1);
					dm.AddLayoutBox(new RectF(rect.Left, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight / 4.0f + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);
					break;
				}
				case ChartType.StackedColumn3D:
				case ChartType.StackedColumn100:
				{
					// The value is the largest entry of _maxima for this chart. The running
					// maximum starts at 0, so an empty array or all-negative entries give 0 as the
					// first label.
					decimal maximum = new decimal(0);
					for (int j = 0; j < _maxima[chartIndex].Length; j++)
					{
						maximum = Math.Max(maximum, _maxima[chartIndex][j]);
					}

					// The available size is halved for stacked columns before any further
					// correction.
					maxChartSize /= 2.0f;
					// Only StackedColumn3D applies the depth correction below. StackedColumn100
					// keeps the halved size.
					if (_data.PartialCharts[chartIndex].Type == ChartType.StackedColumn3D)
					{
						// The depth thickness is the smaller of 0.1 and 1 / column count, times
						// twice the size. For example, 4 columns and size 50 give min(0.1, 0.25) *
						// 100 = 10.
						float thickness = Math.Min(0.1f, 1.0f / _columns[chartIndex].Length) * 2.0f * maxChartSize;
						// Subtracts half the thickness times tan(pi/2 - pi/n). With n = 4 the
						// tangent is tan(pi/4) = 1, so 50 becomes 45. With n = 2 the tangent is 0
						// and the size is unchanged.
						maxChartSize -= 0.5f * thickness * (float)Math.Tan(Math.PI / 2.0f - Math.PI / _columns[chartIndex].Length);
					}
					
					int decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, rect.AbsHeight, 1);
					float dtop = (rect.AbsHeight - maxChartSize) / 2.0f;
					rect.Top -= dtop;
					rect.Bottom += dtop;

					dm.InitPens(1);
					dm.SetupPen(0, PenDescription.CreateDefault());
					
					dm.ClearObject(dmBuffer);
					dm.AddLayoutBox(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight / 4.0f + fontSize), (int)rect.Top), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize / 2.0f, 1);
					dm.AddLayoutBox(new RectF(rect.Left, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight / 4.0f + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize / 2.0f, 1);
					dm.AddLayoutBox(new RectF(rect.Left, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight / 4.0f + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);
					break;
				}
				// Grouped 3D bars and columns: the same value source and halving as the stacked
				// columns, without the depth correction.
				case ChartType.GroupedBar3D:
				case ChartType.GroupedColumn3D:
				{
					decimal maximum = new decimal(0);
					for (int j = 0; j < _maxima[chartIndex].Length; j++)
					{
						maximum = Math.Max(maximum, _maxima[chartIndex][j]);
					}

					maxChartSize /= 2.0f;

					int decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, rect.AbsHeight, 1);
					float dtop = (rect.AbsHeight - maxChartSize) / 2.0f;
					rect.Top -= dtop;
					rect.Bottom += dtop;

					dm.InitPens(1);
					dm.SetupPen(0, PenDescription.CreateDefault());
					
					dm.ClearObject(dmBuffer);
					dm.AddLayoutBox(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight / 4.0f + fontSize), (int)rect.Top), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize / 2.0f, 1);
					dm.AddLayoutBox(new RectF(rect.Left, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight / 4.0f + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize / 2.0f, 1);
					dm.AddLayoutBox(new RectF(rect.Left, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 4.0f, rect.Bottom), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight / 4.0f + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);
					break;
				}
				// Square symbols: the value is only the first entry of _maxima for this chart, 2
				// is passed as the last scaling argument, and the shapes are square boxes.
				case ChartType.SymbolSquare:
				{
					decimal maximum = _maxima[chartIndex][0];
					int decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, rect.AbsHeight, 2);
					float dtop = (rect.AbsHeight - maxChartSize) / 2.0f;
					rect.Top -= dtop;
					rect.Bottom += dtop;

					dm.InitPens(1);
					dm.SetupPen(0, PenDescription.CreateDefault());

					dm.ClearObject(dmBuffer);
					// The first square is AbsHeight on each side. The smaller squares are centred
					// on its vertical axis and share its Bottom.
					dm.AddLayoutBox(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight, rect.Bottom), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight + fontSize), (int)rect.Top), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize * 2.0f / 3.0f, 2);
					dm.AddLayoutBox(new RectF(rect.Left + rect.AbsHeight / 2.0f - maxChartSize / 2.0f, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 2.0f + maxChartSize / 2.0f, rect.Bottom), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize / 2.0f, 2);
					dm.AddLayoutBox(new RectF(rect.Left + rect.AbsHeight / 2.0f - maxChartSize / 2.0f, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 2.0f + maxChartSize / 2.0f, rect.Bottom), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);
					break;
				}
				// Diamond symbols: the value is the first _maxima entry and 3 is passed as the
				// last scaling argument. The first shape is drawn by a different path than the
				// others.
				case ChartType.SymbolDiamond:
				{
					decimal maximum = _maxima[chartIndex][0];
					// Divides the size by the square root of 2. For example, 30 becomes about
					// 21.21.
					maxChartSize /= (float)Math.Sqrt(2.0);
					// Moves Top so the slot height becomes two thirds of its previous height. For
					// example, Bottom 40 and height 60 give Top 80, and that reduced height is the
					// target of the first scaling call.
					rect.Top = rect.Bottom + rect.AbsHeight / 1.5f;

					int decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, rect.AbsHeight, 3);
					float dtop = (rect.AbsHeight - maxChartSize) / 2.0f;
					rect.Top -= dtop;
					rect.Bottom += dtop;

					// The first diamond goes straight to DrawPixelBox. The layout size and the
					// corner point are converted to clip-box pixels through LDC, and dmBuffer is
					// not used, which is why this happens before the pen is set up.
					SizeF pixelSize = dm.LDC.FromLayoutToClipBoxPixel(new SizeF(rect.AbsHeight, rect.AbsHeight));
					dm.DrawPixelBox(dm.LDC.FromLayoutToClipBoxPixel_Float(new PointF(rect.Left, rect.Bottom)), pixelSize.Width, pixelSize.Height, pixelSize.Width, -1);
					// The label x offset here is 1.5 times the height, not the single height used
					// by the square.
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + 1.5f * rect.AbsHeight + fontSize), (int)rect.Top), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					// Pens are initialised and the buffer is cleared only after the first diamond.
					// The two smaller shapes are then drawn as centred boxes through the buffer.
					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize * 2.0f / 3.0f, 3);
					dm.InitPens(1);
					dm.SetupPen(0, PenDescription.CreateDefault());
					dm.ClearObject(dmBuffer);
					dm.AddLayoutBox(new RectF(rect.Left + rect.AbsHeight / 2.0f - maxChartSize / 2.0f, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 2.0f + maxChartSize / 2.0f, rect.Bottom), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + 1.5f * rect.AbsHeight + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize / 2.0f, 3);
					dm.AddLayoutBox(new RectF(rect.Left + rect.AbsHeight / 2.0f - maxChartSize / 2.0f, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 2.0f + maxChartSize / 2.0f, rect.Bottom), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + 1.5f * rect.AbsHeight + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);
					break;
				}
				// Circle symbols: the first _maxima entry, 3 as the last scaling argument, and
				// centred ellipses like the pie branch.
				case ChartType.SymbolCircle:
				{
					decimal maximum = _maxima[chartIndex][0];
					int decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, rect.AbsHeight, 3);
					float dtop = (rect.AbsHeight - maxChartSize) / 2.0f;
					rect.Top -= dtop;
					rect.Bottom += dtop;

					dm.InitPens(1);
					dm.SetupPen(0, PenDescription.CreateDefault());

					dm.ClearObject(dmBuffer);
					dm.AddLayoutEllipse( new RECTANGLE(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight, rect.Bottom)), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight + fontSize), (int)rect.Top), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize * 2.0f / 3.0f, 3);
					dm.AddLayoutEllipse( new RECTANGLE(new RectF(rect.Left + rect.AbsHeight / 2.0f - maxChartSize / 2.0f, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 2.0f + maxChartSize / 2.0f, rect.Bottom)), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize / 2.0f, 3);
					dm.AddLayoutEllipse( new RECTANGLE(new RectF(rect.Left + rect.AbsHeight / 2.0f - maxChartSize / 2.0f, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 2.0f + maxChartSize / 2.0f, rect.Bottom)), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);
					break;
				}
				#region LipCharts
				// Circle lip charts: the value is _maxSum, 2 is passed as the last scaling
				// argument, and no explosion correction is applied.
				case ChartType.LipCircle:
				{
					decimal maximum = _maxSum[chartIndex];
					int decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, rect.AbsHeight, 2);
					float dtop = (rect.AbsHeight - maxChartSize) / 2.0f;
					rect.Top -= dtop;
					rect.Bottom += dtop;

					dm.InitPens(1);
					dm.SetupPen(0, PenDescription.CreateDefault());

					dm.ClearObject(dmBuffer);
					dm.AddLayoutEllipse( new RECTANGLE(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight, rect.Bottom)), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight + fontSize), (int)rect.Top), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize * 2.0f / 3.0f, 2);
					dm.AddLayoutEllipse( new RECTANGLE(new RectF(rect.Left + rect.AbsHeight / 2.0f - maxChartSize / 2.0f, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 2.0f + maxChartSize / 2.0f, rect.Bottom)), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize / 2.0f, 2);
					dm.AddLayoutEllipse( new RECTANGLE(new RectF(rect.Left + rect.AbsHeight / 2.0f - maxChartSize / 2.0f, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 2.0f + maxChartSize / 2.0f, rect.Bottom)), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);
					break;
				}
				// Square lip charts: the same value source and scaling as the circle lip charts,
				// drawn as centred boxes.
				case ChartType.LipSquare:
				{
					decimal maximum = _maxSum[chartIndex];
					int decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, rect.AbsHeight, 2);
					float dtop = (rect.AbsHeight - maxChartSize) / 2.0f;
					rect.Top -= dtop;
					rect.Bottom += dtop;

					dm.InitPens(1);
					dm.SetupPen(0, PenDescription.CreateDefault());

					dm.ClearObject(dmBuffer);
					dm.AddLayoutBox(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight, rect.Bottom), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight + fontSize), (int)rect.Top), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize * 2.0f / 3.0f, 2);
					dm.AddLayoutBox(new RectF(rect.Left + rect.AbsHeight / 2.0f - maxChartSize / 2.0f, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 2.0f + maxChartSize / 2.0f, rect.Bottom), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize / 2.0f, 2);
					dm.AddLayoutBox(new RectF(rect.Left + rect.AbsHeight / 2.0f - maxChartSize / 2.0f, rect.Bottom + maxChartSize, rect.Left + rect.AbsHeight / 2.0f + maxChartSize / 2.0f, rect.Bottom), dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);
					break;
				}
				// Up and down triangle lip charts share this branch. Each triangle is built from
				// three points and redrawn twice with the later points adjusted.
				case ChartType.LipTriangleUp:
				case ChartType.LipTriangleDown:
				{
					decimal maximum = _maxSum[chartIndex];
					int decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, rect.AbsHeight, 2);
					float dtop = (rect.AbsHeight - maxChartSize) / 2.0f;
					rect.Top -= dtop;
					rect.Bottom += dtop;

					// Create data for the triangle for a height that is equal to the height of the rectangle
					PointF[] aPts = new PointF[3];
					// Base width of a triangle whose height equals maxChartSize: the height
					// divided by the SIN_PI_3 constant.
					float layoutWidth = maxChartSize / (SIN_PI_3);

					// Points 0 and 1 form the base on rect.Bottom, starting at rect.Left.
					aPts[0].X = rect.Left;
					aPts[0].Y = aPts[1].Y = rect.Bottom;

					aPts[1].X = rect.Left + layoutWidth;
					// The apex x is stored so the smaller triangles stay centred under the same
					// apex axis.
					float centerX = rect.Left + (layoutWidth / 2.0f);
					aPts[2].X = centerX;

					// The apex sits on rect.Top, so the first triangle fills the shrunk slot from
					// top to bottom.
					aPts[2].Y = rect.Top;

					dm.InitPens(1);
					dm.SetupPen(0, PenDescription.CreateDefault());

					dm.ClearObject(dmBuffer);
					unsafe
					{
						// Pins aPts so its address can be passed as a PointF pointer. The pointer
						// is only valid inside the fixed block, so the call must stay inside it.
						fixed (PointF* aPtsFixed = aPts)
						{
							dm.AddLayoutPoints(aPtsFixed, 3, dmBuffer); // Lines from point 0 to 1, from 1 to 2 and from 2 to 0.
						}
					}

					dm.DrawObject(0, -1, -1, dmBuffer);
					// The label x is the first triangle's base width, derived from the shrunk slot
					// height, plus fontSize.
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight / SIN_PI_3 + fontSize), (int)rect.Top), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize * 2.0f / 3.0f, 2);
					
					// Recomputes the base width from the newly scaled size.
					layoutWidth = maxChartSize / (SIN_PI_3);
					
					// The smaller base is centred on centerX. Points 0 and 1 keep Y at rect.Bottom
					// from the first triangle, so every triangle stands on the same baseline.
					aPts[0].X = centerX - (layoutWidth / 2.0f);
					aPts[1].X = centerX + (layoutWidth / 2.0f);
					// Only the apex height changes: it is placed at Bottom + maxChartSize, the
					// scaled height above the shared base.
					aPts[2].Y = rect.Bottom + maxChartSize;

					unsafe
					{
						fixed (PointF* aPtsFixed = aPts)
						{
							dm.AddLayoutPoints(aPtsFixed, 3, dmBuffer); // Lines from point 0 to 1, from 1 to 2 and from 2 to 0.
						}
					}

					dm.DrawObject(0, -1, -1, dmBuffer);
					// The middle label is level with the new apex and uses the same x as the first
					// label.
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight / SIN_PI_3 + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);

					// The third triangle's target is half of the size left by the second call, and
					// the same point adjustments follow.
					decimals = this.ScaleLegendSizeNice(ref maximum, ref maxChartSize, maxChartSize / 2.0f, 2);
	
					layoutWidth = maxChartSize / (SIN_PI_3);
					
					aPts[0].X = centerX - (layoutWidth / 2.0f);
					aPts[1].X = centerX + (layoutWidth / 2.0f);
					aPts[2].Y = rect.Bottom + maxChartSize;

					unsafe
					{
						fixed (PointF* aPtsFixed = aPts)
						{
							dm.AddLayoutPoints(aPtsFixed, 3, dmBuffer); // Lines from point 0 to 1, from 1 to 2 and from 2 to 0.
						}
					}
					
					dm.DrawObject(0, -1, -1, dmBuffer);
					// The last label is placed at the smallest triangle's apex height, and then
					// the branch ends.
					dm.DrawTextAtLayoutPoint(new Point((int)(rect.Left + rect.AbsHeight / SIN_PI_3 + fontSize), (int)(rect.Bottom + maxChartSize)), 0, string.Format("{0:n" + decimals + "}", maximum), ContentAlignment.TopLeft, 0);
					break;
				}
				#endregion
			}
		}

		#endregion
	}
}
