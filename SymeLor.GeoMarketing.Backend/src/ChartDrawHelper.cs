/*
 * Prepares the drawing resources for a set of charts placed on a map and starts drawing them. Each
 * constructor stores the chart descriptions, gets each chart's maximum size in clip-box pixels,
 * and calls Init. Init reserves a block of brush, pen and font slots for each chart in the
 * DrawManager, allocates those tables, fills them, and gives each ChartHelper a cache whose shape
 * depends on the chart type. The DrawChart overloads derive value statistics, pick one label
 * alignment from the label positions of all charts, and pass the result on to LayoutInRectangle
 * and the point-based DrawChart.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
	internal partial class ChartDrawHelper
	{
		DrawManager _drawManager;
		/// <summary>
		/// Per-chart descriptions; the index into this array is also the index into _chartHelpers,
		/// _pixelSizes, _scaleFactors and the value arrays passed to DrawChart.
		/// </summary>
		SymeLor.GeoMarketing.Interfaces.ChartDescription[] _descriptions;
		/// <summary>
		/// Per-chart brush, pen and font offsets into the DrawManager tables, plus the
		/// type-specific AdditionalCache built by Init.
		/// </summary>
		ChartHelper[] _chartHelpers;
		Project _project;
		/// <summary>
		/// Maximum chart size for each chart as a square in clip-box pixels.
		/// </summary>
		SizeF[] _pixelSizes;
		/// <summary>
		/// Starts at 1 for every chart in both constructors.
		/// </summary>
		float[] _scaleFactors;

		public ChartDrawHelper(DrawManager dm, Project project, SymeLor.GeoMarketing.Interfaces.ChartDescription[] descriptions, int[] singleObjectCounts)
		{
			_drawManager = dm;
			_project = project;
			// Works on a shallow copy of the array, so the ref updates Init makes to its elements
			// go into this copy and not into the caller's array.
			_descriptions = (SymeLor.GeoMarketing.Interfaces.ChartDescription[])descriptions.Clone();
			// Must run after _descriptions and _drawManager are set, because InitPixelSizes reads
			// both.
			_pixelSizes = InitPixelSizes();
			_scaleFactors = new float[_descriptions.Length];
			for (int i = 0; i < _scaleFactors.Length; i++) {
				_scaleFactors[i] = 1;
			}
			_chartHelpers = Init(singleObjectCounts);
		}

		public ChartDrawHelper(DrawManager dm, Project project, SymeLor.GeoMarketing.Interfaces.ChartDescription[] descriptions, SizeF[] pixelSizes, int[] singleObjectCounts)
		{
			_drawManager = dm;
			_project = project;
			// Unlike the first constructor, this one keeps the caller's arrays as they are and
			// uses the given pixel sizes instead of computing them.
			_descriptions = descriptions;
			_pixelSizes = pixelSizes;
			_scaleFactors = new float[_descriptions.Length];
			for (int i = 0; i < _scaleFactors.Length; i++) {
				_scaleFactors[i] = 1;
			}
			_chartHelpers = Init(singleObjectCounts);
		}

		SizeF[] InitPixelSizes()
		{
			SizeF[] pixelSizes = new SizeF[_descriptions.Length];

			for (int i = 0; i < _descriptions.Length; i++) {
				float chartSizeFromDB = _descriptions[i].MaximumChartSize;

				// A geo-fixed size is first converted from geo units to layout units through the
				// current map transformation; any other fixation treats MaximumChartSize as layout
				// units already.
				if (_descriptions[i].SizeFixation == SizeFixationType.Geo) {
					chartSizeFromDB = (float)Map.GeoToLayout(_drawManager.Transformation, (double)_descriptions[i].MaximumChartSize);
				}

				// Width and height are both set to the one size, so every chart gets a square
				// bounding size.
				pixelSizes[i] = _drawManager.LDC.FromLayoutToClipBoxPixel(new SizeF(chartSizeFromDB, chartSizeFromDB));
			}
			return pixelSizes;
		}

		/// <summary>
		/// Works in two passes. The first pass gives each chart a running brush and pen offset, so
		/// each chart owns a contiguous block of slots. For example, a bar chart with 3 columns
		/// takes brushes 0–3 and pens 0–1, and a following line chart gets BrushOffset 4 and
		/// PenOffset 2. The totals size the DrawManager tables, and the second pass then fills the
		/// slots and builds the caches.
		/// </summary>
		ChartHelper[] Init(int[] singleObjectCounts)
		{
			ChartHelper[] chartHelpers = new ChartHelper[_descriptions.Length];
			int brushOffset = 0;
			int penOffset = 0;

			for (int chartIndex = 0; chartIndex < _descriptions.Length; chartIndex++) {
				chartHelpers[chartIndex] = new ChartHelper();
				chartHelpers[chartIndex].BrushOffset = brushOffset;
				chartHelpers[chartIndex].PenOffset = penOffset;
				// Each chart gets exactly one font slot, indexed by its position, which matches
				// InitFonts(_descriptions.Length) below.
				chartHelpers[chartIndex].FontOffset = chartIndex;

				switch (_descriptions[chartIndex].Type) {
					case ChartType.LineChart:
					case ChartType.PercentageLineChart:
						// One brush per column plus one more, the extra slot used for the
						// translucent brush written after the column brushes; line charts reserve
						// three pens.
						brushOffset += _descriptions[chartIndex].ColumnIDs.Length + 1;
						penOffset += 3;
						break;
					case ChartType.Bars2D:
					case ChartType.SymbolLineChart:
					case ChartType.WideBarChart:
					case ChartType.ThinBarChart:
					case ChartType.ThreeDBarChart:
					case ChartType.StackBarChart:
					case ChartType.DoubleBarChart:
					case ChartType.PercentageBarChart:
						brushOffset += _descriptions[chartIndex].ColumnIDs.Length + 1;
						penOffset += 2;
						break;
					case ChartType.Stack2D:
					case ChartType.WideColumnChart:
					case ChartType.ThinColumnChart:
					case ChartType.ThreeDColumnChart:
					case ChartType.StackColumnChart:
					case ChartType.DoubleColumnChart:
					case ChartType.PercentageColumnChart:
					case ChartType.Count2D:
					case ChartType.PercentagePieChart:
					case ChartType.ThreeDPieChart:
						brushOffset += _descriptions[chartIndex].ColumnIDs.Length + 1;
						penOffset += 2;
						break;
					case ChartType.ComparativeKlaiberChart:
					case ChartType.Klaiber40ComparativeChart:
						// These types reserve a single brush and no column brushes.
						brushOffset++;
						penOffset += 2;
						break;
					case ChartType.SliceChart:
					case ChartType.Klaiber40SliceChart:
						brushOffset++;
						break;
					// Image charts reserve no brushes or pens.
					case ChartType.ImageChart:
						break;
					default:
						// Any type not listed above, such as area, star, Rosen and Klaiber110
						// charts, sizes its brush block by object count in single-object mode and
						// by column count otherwise.
						if (_descriptions[chartIndex].SingleObjects) {
							brushOffset += singleObjectCounts[chartIndex] + 1;
						}
						else {
							brushOffset += _descriptions[chartIndex].ColumnIDs.Length + 1;
						}
						penOffset += 2;
						break;
				}
			}

			// The tables are allocated only after the offsets are known, and before any Setup call
			// in the second pass writes into them.
			_drawManager.InitBrushes(brushOffset);
			_drawManager.InitPens(penOffset);
			_drawManager.InitFonts(_descriptions.Length);

			for (int chartIndex = 0; chartIndex < _descriptions.Length; chartIndex++) {
				switch (_descriptions[chartIndex].Type) {
					case ChartType.LineChart:
					case ChartType.PercentageLineChart:
						// Line charts are set up by InitLineChart instead of InitChartBrushes;
						// their point cache holds two more entries than there are columns.
						InitLineChart(ref _descriptions[chartIndex], chartHelpers[chartIndex], _pixelSizes[chartIndex]);
						chartHelpers[chartIndex].AdditionalCache = new PointF[_descriptions[chartIndex].ColumnIDs.Length + 2];
						break;
					case ChartType.Bars2D:
					case ChartType.SymbolLineChart:
					case ChartType.WideBarChart:
					case ChartType.ThinBarChart:
					case ChartType.ThreeDBarChart:
					case ChartType.StackBarChart:
					case ChartType.DoubleBarChart:
					case ChartType.PercentageBarChart:
						InitChartBrushes(ref _descriptions[chartIndex], chartHelpers[chartIndex], singleObjectCounts[chartIndex]);
						// Cache sized columns by single objects for these bar-style types.
						chartHelpers[chartIndex].AdditionalCache = new decimal[_descriptions[chartIndex].ColumnIDs.Length, singleObjectCounts[chartIndex]];
						break;
					case ChartType.Stack2D:
					case ChartType.WideColumnChart:
					case ChartType.ThinColumnChart:
					case ChartType.ThreeDColumnChart:
					case ChartType.StackColumnChart:
					case ChartType.DoubleColumnChart:
					case ChartType.PercentageColumnChart:
					case ChartType.Count2D:
					case ChartType.PercentagePieChart:
					case ChartType.ThreeDPieChart:
					case ChartType.RosenPercentageChart:
					case ChartType.RosenRelativeChart:
						InitChartBrushes(ref _descriptions[chartIndex], chartHelpers[chartIndex], singleObjectCounts[chartIndex]);
						break;
					case ChartType.AreaChart:
					case ChartType.StackAreaChart:
					case ChartType.PercentageAreaChart:
					case ChartType.AreaChart_Compatibility:
					case ChartType.StackAreaChart_Compatibility:
					case ChartType.PercentageAreaChart_Compatibility:
					case ChartType.PartialLineChart:
					case ChartType.PartialAreaChart:
					case ChartType.PartialStackAreaChart:
					case ChartType.PartialLineChart_Compatibility:
					case ChartType.PartialAreaChart_Compatibility:
					case ChartType.PartialStackAreaChart_Compatibility:
						InitChartBrushes(ref _descriptions[chartIndex], chartHelpers[chartIndex], singleObjectCounts[chartIndex]);
						// Area-style caches hold one float per object in single-object mode,
						// otherwise one per column, plus one extra entry.
						if (_descriptions[chartIndex].SingleObjects) {
							chartHelpers[chartIndex].AdditionalCache = new float[singleObjectCounts[chartIndex] + 1];
						}
						else {
							chartHelpers[chartIndex].AdditionalCache = new float[_descriptions[chartIndex].ColumnIDs.Length + 1];
						}
						break;
					case ChartType.StarChart:
					case ChartType.PercentageStarChart:
					case ChartType.FilledStarChart:
					case ChartType.StarChart_Compatibility:
					case ChartType.PercentageStarChart_Compatibility:
					case ChartType.FilledStarChart_Compatibility:
						InitChartBrushes(ref _descriptions[chartIndex], chartHelpers[chartIndex], singleObjectCounts[chartIndex]);

						// Star charts keep two parallel float buffers of equal length, sized by
						// object count or column count like the area caches.
						float[][] buffers = new float[2][];
						if (_descriptions[chartIndex].SingleObjects) {
							buffers[0] = new float[singleObjectCounts[chartIndex]];
							buffers[1] = new float[singleObjectCounts[chartIndex]];
						}
						else {
							buffers[0] = new float[_descriptions[chartIndex].ColumnIDs.Length];
							buffers[1] = new float[_descriptions[chartIndex].ColumnIDs.Length];
						}
						chartHelpers[chartIndex].AdditionalCache = buffers;
						break;
					case ChartType.ImageChart:
					case ChartType.Klaiber40SliceChart:
					case ChartType.SliceChart:
						// Image and slice charts are scaled objects without a value cache; their
						// AdditionalCache is set to null explicitly.
						InitScaledObjectChart(ref _descriptions[chartIndex], chartHelpers[chartIndex]);
						chartHelpers[chartIndex].AdditionalCache = null;
						break;
					case ChartType.Klaiber40ComparativeChart:
					case ChartType.ComparativeKlaiberChart:
						InitKlaiberChart(ref _descriptions[chartIndex], chartHelpers[chartIndex]);
						chartHelpers[chartIndex].AdditionalCache = null;
						break;
					case ChartType.Klaiber110KlaiberChart:
					case ChartType.Klaiber110ComparativeChart:
					case ChartType.Klaiber110PercentageChart:
					case ChartType.Klaiber110RelativeChart:
						InitChartBrushes(ref _descriptions[chartIndex], chartHelpers[chartIndex], singleObjectCounts[chartIndex]);
						// Klaiber110 types carry a StarChartHelper with a scaled-value cache, a
						// four-point buffer and a transformation matrix, so the drawing code can
						// reuse them without allocating again.
						StarChartHelper helper = new StarChartHelper();
						if (_descriptions[chartIndex].SingleObjects) {
							helper.ScaledValueCache = new float[singleObjectCounts[chartIndex]];
						}
						else {
							helper.ScaledValueCache = new float[_descriptions[chartIndex].ColumnIDs.Length];
						}
						helper.PointBuffer = new PointF[4];
						helper.Matrix = new System.Drawing.Drawing2D.Matrix();
						chartHelpers[chartIndex].AdditionalCache = helper;
						break;
					case ChartType.KlaiberChart:
					case ChartType.FourKlaiberCharts:
					case ChartType.TwoKlaiberCharts:
					case ChartType.ThreeKlaiberCharts:
						InitChartBrushes(ref _descriptions[chartIndex], chartHelpers[chartIndex], singleObjectCounts[chartIndex]);
						// Types not matched in this switch get no brush setup and keep the
						// AdditionalCache the new ChartHelper starts with.
						chartHelpers[chartIndex].AdditionalCache = new PointF[5];
						break;
				}
			}

			return chartHelpers;
		}


		void InitChartBrushes(ref SymeLor.GeoMarketing.Interfaces.ChartDescription cd, ChartHelper pch, int singleObjectCount)
		{
			// Single-object mode only takes effect for types listed in
			// OBJECT_REPLACES_COLUMN_TYPES; for other types it falls through to per-column
			// brushes.
			if (cd.SingleObjects && Array.IndexOf(OBJECT_REPLACES_COLUMN_TYPES, cd.Type) >= 0) {
				InitSingleObjectBrushes(ref cd, pch, singleObjectCount);
				return;
			}

			// Brush count normally equals the column count; the Klaiber and count/pie overrides
			// below replace it with a fixed number.
			int brushCount = cd.ColumnIDs.Length;

			if (cd.Type == ChartType.TwoKlaiberCharts) {
				brushCount = 4;
			}
			else if (cd.Type == ChartType.FourKlaiberCharts) {
				brushCount = 3;
			}
			else if (cd.Type == ChartType.Count2D || cd.Type == ChartType.Count25D
					   || cd.Type == ChartType.ThreeDPieChart) {
				brushCount = 1;
			}

			// Symbol line charts get symbol brushes; missing symbols fall back to the default
			// symbol.
			if (cd.Type == ChartType.SymbolLineChart) {
				for (int i = 0; i < brushCount; i++) {
					if (cd.Symbols != null && cd.Symbols.Length > i) {
						_drawManager.SetupSymbolBrush(pch.BrushOffset + i, cd.Symbols[i], _project);
					}
					else {
						_drawManager.SetupSymbolBrush(pch.BrushOffset + i, SymbolDescription.CreateDefault(), _project);
					}
				}
			}
			else {
				for (int i = 0; i < brushCount; i++) {
					if (cd.Brushes != null && cd.Brushes.Length > i) {
						_drawManager.SetupBrush(pch.BrushOffset + i, cd.Brushes[i]);
					}
					else {
						BrushDescription bd = BrushDescription.CreateDefault();
						bd.Foreground = Color.White;
						_drawManager.SetupBrush(pch.BrushOffset + i, bd);
					}
				}
			}
			// The slot right after the chart's brushes gets a white brush with alpha 96.
			BrushDescription nbd = BrushDescription.CreateDefault();
			nbd.Foreground = Color.FromArgb(96, Color.White);
			_drawManager.SetupBrush(pch.BrushOffset + brushCount, nbd);

			// Pen 0 of the block is the default pen and pen 1 is the same pen with a gray
			// foreground.
			_drawManager.SetupPen(pch.PenOffset, PenDescription.CreateDefault());
			PenDescription inpen = PenDescription.CreateDefault();
			inpen.Parts[0].Foreground = Color.Gray;
			_drawManager.SetupPen(pch.PenOffset + 1, inpen);

			FontDescription fd = cd.LabelFont;
			_drawManager.SetupFont(pch.FontOffset, fd);
		}

		void InitSingleObjectBrushes(ref SymeLor.GeoMarketing.Interfaces.ChartDescription cd, ChartHelper pch, int singleObjectCount)
		{
			// An explicitly empty brush array means no brushes, pens or font are set up for this
			// chart at all.
			if (cd.Brushes != null && cd.Brushes.Length == 0) return;

			int brushCount = singleObjectCount;

			if (cd.Type == ChartType.TwoKlaiberCharts) {
				brushCount = Math.Min(brushCount, 4);
			}
			else if (cd.Type == ChartType.FourKlaiberCharts) {
				brushCount = Math.Min(brushCount, 3);
			}

			int hue;
			int light;
			int saturation;

			// All object brushes are shades of one hue, taken from the first brush's foreground or
			// from white when no brushes are given.
			if (cd.Brushes == null || cd.Brushes.Length < 1) {
				Tools.RGBToHLS(Color.White, out hue, out light, out saturation);
			}
			else {
				Tools.RGBToHLS(cd.Brushes[0].Foreground, out hue, out light, out saturation);
			}

			// When Brushes is non-null it has at least one element here, because the empty case
			// returned above.
			int alpha = cd.Brushes == null ? Color.White.A : cd.Brushes[0].Foreground.A;
			int lighter, darker;
			// The shades span 50 lightness units, shifted to stay inside the range: lightness 10
			// gives 50 down to 0, 90 gives 100 down to 50, and 50 gives 75 down to 25.
			if (light < 25) {
				lighter = 50;
				darker = 0;
			}
			else if (light > 75) {
				lighter = 100;
				darker = 50;
			}
			else {
				lighter = light + 25;
				darker = light - 25;
			}

			for (int i = 0; i < brushCount; i++) {
				float index;
				if (brushCount == 1) {
					index = light; // single object
				}
				else {
					// Lightness steps linearly from lighter to darker. With lightness 50 and 3
					// objects, the indices are 75, 50 and 25, rounded before conversion back to
					// RGB.
					index = lighter + (i * 1 * (darker - lighter) / (float)(brushCount - 1));
				}

				BrushDescription bd = BrushDescription.CreateDefault();
				bd.Foreground = Tools.HLSToRGB(hue, (int)Math.Round(index), saturation, alpha);

				_drawManager.SetupBrush(pch.BrushOffset + i, bd);
			}
			// As in InitChartBrushes, the slot after the shades holds the translucent white brush;
			// with zero objects it lands at the block's first slot.
			BrushDescription nbd = BrushDescription.CreateDefault();
			nbd.Foreground = Color.FromArgb(96, Color.White);
			_drawManager.SetupBrush(pch.BrushOffset + brushCount, nbd);

			_drawManager.SetupPen(pch.PenOffset, PenDescription.CreateDefault());
			PenDescription inpen = PenDescription.CreateDefault();
			inpen.Parts[0].Foreground = Color.Gray;
			_drawManager.SetupPen(pch.PenOffset + 1, inpen);

			FontDescription fd = cd.LabelFont;
			_drawManager.SetupFont(pch.FontOffset, fd);
		}

		/// <summary>
		/// Derives the statistics the full overload needs from values[i] alone. The per-row maxima
		/// and minima run over the second dimension, maxSums is the largest column sum of absolute
		/// values, and maxSpans is the range widened to include zero.
		/// </summary>
		public void DrawChart(RECTANGLE layoutRect, decimal[][,] values, 
							  Column[][] columns, string[][] objectNames)
		{
			decimal[][] maxima = new decimal[_descriptions.Length][];
			decimal[][] minima = new decimal[_descriptions.Length][];
			decimal[] maxSums = new decimal[_descriptions.Length];
			decimal[] maxSpans = new decimal[_descriptions.Length];

			for (int i = 0; i < _descriptions.Length; i++) {
				maxima[i] = new decimal[values[i].GetLength(0)];
				minima[i] = new decimal[values[i].GetLength(0)];
				maxSums[i] = 0;
				int j;
				// Maxima start at decimal.MinValue and minima at decimal.MaxValue, so the first
				// real value always replaces them.
				for (j = 0; j < minima[i].Length; j++) {
					maxima[i][j] = decimal.MinValue;
					minima[i][j] = decimal.MaxValue;
				}
				int k;
				decimal sum;
				int l;
				for (k = 0; k < values[i].GetLength(1); k++) {
					sum = 0;
					for (l = 0; l < values[i].GetLength(0); l++) {
						sum += Math.Abs(values[i][l, k]);
						maxima[i][l] = Math.Max(maxima[i][l], values[i][l, k]);
						minima[i][l] = Math.Min(minima[i][l], values[i][l, k]);
					}
					// maxSums takes the largest sum of absolute values in any one index of the
					// second dimension.
					maxSums[i] = Math.Max(maxSums[i], sum);
				}
				decimal max = decimal.MinValue, min = decimal.MaxValue;
				for (j = 0; j < values[i].GetLength(0); j++) {
					max = Math.Max(maxima[i][j], max);
					min = Math.Min(minima[i][j], min);
				}
				// Clamping to zero makes the span cover the axis. Values from -3 to 5 give 8,
				// values from 2 to 5 give 5. With no values at all, the sentinel values clamp to
				// 0, so the span is 0.
				maxSpans[i] = Math.Max(max, 0) - Math.Min(0, min);
			}

			DrawChart(layoutRect, values, maxima, minima, maxSums, maxSpans, columns, objectNames);
		}

		public void DrawChart(RECTANGLE layoutRect, decimal[][,] values, 
							  decimal[][] maxima, decimal[][] minima, decimal[] maxSums, decimal[] maxSpans, 
							  Column[][] columns, string[][] objectNames)
		{
			decimal[] maxForSize = new decimal[maxima.Length];
			int horz = -1;
			int vert = -1;

			// maxForSize takes the larger of the positive sum and the magnitude of the negative
			// sum for each index of the second dimension, then the maximum of those. For example,
			// the values 3, -1 and 2 give positive 5 and negative 1, so 5.
			for (int i = 0; i < maxForSize.Length; i++)
			{
				maxForSize[i] = 0;
				for (int j = 0; j < values[i].GetLength(1); j++)
				{
					decimal positiveSum = 0;
					decimal negativeSum = 0;
					for (int k = 0; k < values[i].GetLength(0); k++)
					{
						if (values[i][k, j] >= 0) positiveSum += values[i][k, j];
						else negativeSum -= values[i][k, j];
					}
					maxForSize[i] = Math.Max(maxForSize[i], Math.Max(positiveSum, negativeSum));
				}
				// Labelled charts vote on one shared alignment. -1 means no vote, 0 and 2 are the
				// two sides, and 1 means both sides were requested; once a value reaches 1 it
				// stays there.
				if (_descriptions[i].LabelType != ChartLabelType.None)
				{
					switch (_descriptions[i].LabelPosition)
					{
						case ChartLabelPosition.Left:
							if (vert == 0) vert = 1;
							else if (vert == -1) vert = 2;
							break;
						case ChartLabelPosition.Right:
							if (vert == 2) vert = 1;
							else if (vert == -1) vert = 0;
							break;
						case ChartLabelPosition.Top:
							if (horz == 0) horz = 1;
							else if (horz == -1) horz = 2;
							break;
						case ChartLabelPosition.Bottom:
							if (horz == 2) horz = 1;
							else if (horz == -1) horz = 0;
							break;
					}
				}
			}
			// horz 0, 1 or 2 picks the Left, Center or Right alignment column, and vert 0, 1 or 2
			// picks Top, Middle or Bottom; -1 counts as centered, so charts without labels give
			// MiddleCenter.
			ContentAlignment ca = ContentAlignment.MiddleCenter;
			switch (horz)
			{
				case 0:
					switch (vert)
					{
						case 0: ca = ContentAlignment.TopLeft; break;
						case 1:
						case -1:
							ca = ContentAlignment.MiddleLeft; break;
						case 2: ca = ContentAlignment.BottomLeft; break;
					}
					break;
				case 1:
				case -1:
					switch (vert)
					{
						case 0: ca = ContentAlignment.TopCenter; break;
						case 1:
						case -1:
							ca = ContentAlignment.MiddleCenter; break;
						case 2: ca = ContentAlignment.BottomCenter; break;
					}
					break;
				case 2:
					switch (vert)
					{
						case 0: ca = ContentAlignment.TopRight; break;
						case 1:
						case -1:
							ca = ContentAlignment.MiddleRight; break;
						case 2: ca = ContentAlignment.BottomRight; break;
					}
					break;
			}
			PointF layoutPoint = LayoutInRectangle(layoutRect, ca, values, columns, maxima, objectNames);
			// The point-based overload receives minima before maxima, the reverse of this method's
			// parameter order.
			DrawChart(layoutPoint, values, minima, maxima, maxSums, maxSpans, maxForSize, columns, objectNames);
		}
	}
}
