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
				case ChartType.Line:
				case ChartType.Bars2D:
				case ChartType.BarsSymbol:
				case ChartType.BarsBox:
				case ChartType.BarsCylinder:
				case ChartType.BarsPyramid:
				case ChartType.BarsCone:
				case ChartType.BarsPyramidFrustum:
				case ChartType.BarsConeFrustum:
				case ChartType.LineWithArea:
					// These chart types keep both counts as given, so every column and every
					// object can be shown.
					return new PairOf<int>(maxCol, maxObj);
				case ChartType.Stack2D:
					// With single objects the column count is capped at one and every object
					// stays; with single values it is the other way round. For example, maxCol 5
					// and maxObj 7 give (1, 7) or (5, 1).
					if (singleObjects)
						return new PairOf<int>(Math.Min(maxCol, 1), maxObj);
					return new PairOf<int>(maxCol, Math.Min(maxObj, 1));
				case ChartType.Count2D:
				case ChartType.Count25D:
				case ChartType.ScaledSymbol:
				case ChartType.ScaledCube:
				case ChartType.ScaledSphere:
					// Both counts are capped at one, so at most one column of one object is shown.
					return new PairOf<int>(Math.Min(maxCol, 1), Math.Min(maxObj, 1));
				case ChartType.Klaiber2D:
					return new PairOf<int>(Math.Min(maxCol, 2), Math.Min(maxObj, 1));
				// Caps at four here and at three for the 3D and stacked plot charts. For example,
				// maxCol 6 and maxObj 2 with single values give (4, 1).
				case ChartType.AreaPartitionedSquare:
					if (singleObjects)
						return new PairOf<int>(Math.Min(maxCol, 1), Math.Min(maxObj, 4));
					return new PairOf<int>(Math.Min(maxCol, 4), Math.Min(maxObj, 1));
				case ChartType.AreaPartitionedTriangle:
					if (singleObjects)
						return new PairOf<int>(Math.Min(maxCol, 1), Math.Min(maxObj, 3));
					return new PairOf<int>(Math.Min(maxCol, 3), Math.Min(maxObj, 1));
				case ChartType.AreaStripedTriangle:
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
