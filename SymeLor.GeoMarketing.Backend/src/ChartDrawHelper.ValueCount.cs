namespace SymeLor.GeoMarketing.Backend {
	using GeoMarketing.Shared;
	using Interfaces;
	using Math = System.Math;

	/// <summary>
	/// Helperclass ChartDrawHelper.
	/// </summary>
	internal partial class ChartDrawHelper {

		/// <summary>
		/// Calculates the value count used in stacked and normalized stacked charts.
		/// </summary>
		/// <param name="chartType">The chart type of the chart.</param>
		/// <param name="maxCol">The maximum count of columns.</param>
		/// <param name="maxObj">The maximum count of objects.</param>
		/// <param name="singleObjects">True if single objects used, otherwise single values.</param>
		/// <returns>The value count used in stacked and normalized stacked charts.</returns>
		internal static PairOf<int> GetValueCount(ChartType chartType, int maxCol, int maxObj, bool singleObjects) {
			switch (chartType) {
				case ChartType.e0:
				case ChartType.Bars2D:
				case ChartType.e16:
				case ChartType.e17:
				case ChartType.e18:
				case ChartType.e19:
				case ChartType.e20:
				case ChartType.e21:
				case ChartType.e22:
				case ChartType.e23:
					// These chart types keep both counts as given, so every column and every
					// object can be shown.
					return new PairOf<int>(maxCol, maxObj);
				case ChartType.StackedColumnChart:
					// With single objects the column count is capped at one and every object
					// stays; with single values it is the other way round. For example, maxCol 5
					// and maxObj 7 give (1, 7) or (5, 1).
					if (singleObjects)
						return new PairOf<int>(Math.Min(maxCol, 1), maxObj);
					return new PairOf<int>(maxCol, Math.Min(maxObj, 1));
				case ChartType.e96:
				case ChartType.e97:
				case ChartType.EmptyChart:
				case ChartType.e128:
				case ChartType.e129:
					// Both counts are capped at one, so at most one column of one object is shown.
					return new PairOf<int>(Math.Min(maxCol, 1), Math.Min(maxObj, 1));
				case ChartType.e160:
					return new PairOf<int>(Math.Min(maxCol, 2), Math.Min(maxObj, 1));
				// Caps at four here and at three for the 3D and stacked plot charts. For example,
				// maxCol 6 and maxObj 2 with single values give (4, 1).
				case ChartType.PlotChart:
					if (singleObjects)
						return new PairOf<int>(Math.Min(maxCol, 1), Math.Min(maxObj, 4));
					return new PairOf<int>(Math.Min(maxCol, 4), Math.Min(maxObj, 1));
				case ChartType.PlotChart3D:
					if (singleObjects)
						return new PairOf<int>(Math.Min(maxCol, 1), Math.Min(maxObj, 3));
					return new PairOf<int>(Math.Min(maxCol, 3), Math.Min(maxObj, 1));
				case ChartType.StackedPlotChart:
					if (singleObjects)
						return new PairOf<int>(Math.Min(maxCol, 1), Math.Min(maxObj, 3));
					return new PairOf<int>(Math.Min(maxCol, 3), Math.Min(maxObj, 1));
			}
			// Chart types not listed above get the same single-object or single-value split as the
			// stacked group, so a new chart type falls into that split until it is given its own
			// case.
			if (singleObjects)
				return new PairOf<int>(Math.Min(maxCol, 1), maxObj);
			return new PairOf<int>(maxCol, Math.Min(maxObj, 1));
		}
	}
}
