using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19.HistogramControlHelpers
{
    /// <summary>
    /// This class calculates position of rasters and display values for the histogram control
    /// </summary>
    internal class DisplayValueCalculator
    {
        private List<RasterPosition> _rasterPositions = new List<RasterPosition>();
        private int _barCount;
        private Decimal _lowerBound;
        private Decimal _upperBound;
        private Decimal _rndStep;
        private Decimal _rndLowerBound;
        private Decimal _rndUpperBound;
        private const int RASTER_COUNT = 10;

        /// <summary>
        /// struct to hold informations about a single raster
        /// </summary>
        internal struct RasterPosition
        {
            /// <summary>
            /// Value is the data value of a raster; XPosition is that value mapped by
            /// getPixelPosFromRasterPos into bar units.
            /// </summary>
            public Decimal Value;
            public Decimal XPosition;
            public RasterPosition(Decimal value, Decimal xPosition)
            {
                Value = value;
                XPosition = xPosition;
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public DisplayValueCalculator() { }

        /// <summary>
        /// call this function once before using the two below to initialize all values for the calculations
        /// </summary>
        /// <param name="lowerBound">lower boun of the real data in the histogram</param>
        /// <param name="upperBound">upper bound of the real data in the histogram</param>
        /// <param name="barCount">amount of bars</param>
        public void Init(decimal lowerBound, decimal upperBound, int barCount)
        {
            // Each call replaces all earlier state, including the raster list, which is cleared
            // before it is refilled.
            _barCount = barCount;
            _lowerBound = lowerBound;
            _upperBound = upperBound;
            // barCount must not be zero, since decimal division by zero throws. Example: bounds 10
            // and 90 with 50 bars give a step of 1.6.
            Decimal step = (_upperBound - _lowerBound) / _barCount;

            //get step for intervall (10-90 -> 80 / 50 --> 2 | 100 - 999 -> 899 / 50 -> EXp(-1) ~ 12.98 -> 10)
            int steprounding = getDigitCount(step);

            // The step is rounded at its leading digit, and both bounds are snapped to that same
            // power of ten, each moved one step inward. Example: step 1.6 gives _rndStep 2,
            // _rndLowerBound 12 and _rndUpperBound 88. When both bounds are equal, _rndStep is 0
            // and GetDisplayValue returns values unrounded.
            _rndStep = Math.Round(step / (Convert.ToDecimal(Math.Pow(10, steprounding - 1)))) * Convert.ToDecimal(Math.Pow(10, steprounding - 1));
            _rndLowerBound = Math.Floor(_lowerBound / (Convert.ToDecimal(Math.Pow(10, steprounding - 1)))) * Convert.ToDecimal(Math.Pow(10, steprounding - 1))
                             + _rndStep;
            _rndUpperBound = Math.Ceiling(_upperBound / (Convert.ToDecimal(Math.Pow(10, steprounding - 1)))) * Convert.ToDecimal(Math.Pow(10, steprounding - 1))
                             - _rndStep;

            /*Following lines are to draw rasters above bar histogram*/
            _rasterPositions.Clear();
            Decimal summedRasterDistance = this.calcRasterPositionsDistance();
            Decimal firstRasterPosition = this.calcFirstRasterPosition(summedRasterDistance);

            // The distance is 1, 2, 5 or 10 times a power of ten, so it is positive and the loop
            // advances. Example: bounds 10 and 90 give rasters at 20, 30, ... 80.
            Decimal rastValue = firstRasterPosition;
            while (rastValue < _upperBound)
            {
                _rasterPositions.Add(new RasterPosition(rastValue, this.getPixelPosFromRasterPos(rastValue)));
                rastValue += summedRasterDistance;
            }
        }

        /// <summary>
        /// use this function to retrieve a rounded value for display on the "label line"
        /// </summary>
        /// <param name="value">original value</param>
        /// <returns>rounded value</returns>
        public Decimal GetDisplayValue(Decimal value)
        {
            // Math.Round on decimal rounds halves to even. Example: with _rndStep 2, 13 gives 6.5,
            // which rounds to 6, so 12 is displayed. A step of 0 (equal bounds, as when all values
            // of the column are the same, or no Init yet) leaves the value as it is.
            if (_rndStep == Decimal.Zero)
            {
                return value;
            }
            return Math.Round(value / _rndStep) * _rndStep;
        }

        /// <summary>
        /// a readonly collection that holds all raster informations (findable in _rasterPositions)
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<RasterPosition> RasterPositions
        {
            // The wrapper reads the live list, so a collection fetched earlier shows the rasters
            // of a later Init.
            get { return _rasterPositions.AsReadOnly(); }
        }

        /// <summary>
        /// This function returns the digitcount of the passed number
        /// </summary>
        /// <param name="number">Number</param>
        /// <returns>Digitcount</returns>
        private static int getDigitCount(Decimal number)
        {
            // For values of 1 or more this is the count of integer digits. Below 1 it is zero or
            // negative; for example, 0.05 gives -1. Zero returns 1 because Log10 of 0 is negative
            // infinity.
            if (number != Decimal.Zero)
            {
                double result = Math.Log10(Math.Abs(Decimal.ToDouble(number)));
                return Convert.ToInt32(Math.Floor(result) + 1);
            }
            return 1;
        }

        /// <summary>
        /// This function removes every value after the first (most important) digit.
        /// </summary>
        /// <example>
        ///  120 --> 100; 50 --> 50; 86 --> 90
        /// </example>
        private static decimal getValueRoundedToFirstDigit(decimal value)
        {
            int steprounding = getDigitCount(value);

            // Halves round to even, so 25 gives 20 and 35 gives 40.
            return Math.Round(value / (Convert.ToDecimal(Math.Pow(10, steprounding - 1)))) * Convert.ToDecimal(Math.Pow(10, steprounding - 1));
        }

        /// <summary>
        /// This function calculates the distance between two values on the histogram control.
        /// </summary>
        private decimal calcRasterPositionsDistance()
        {
            Decimal diff = _upperBound - _lowerBound;
            // Example: a range of 80 stays 80, giving 8 per raster before snapping.
            Decimal valueRndedToPlace = getValueRoundedToFirstDigit(diff);
            Decimal status = valueRndedToPlace / (new Decimal(RASTER_COUNT));

            //get step for intervall (10-90 -> 80 / 50 --> 2 | 100 - 999 -> 899 / 50 -> EXp(-1) ~ 12.98 -> 10)
            int steprounding = getDigitCount(status);

            Decimal derivationOfDistance = status / Convert.ToDecimal(Math.Pow(10, steprounding - 1));
            Decimal derivationOf1 = derivationOfDistance - Decimal.One;
            Decimal derivationOf2 = derivationOfDistance - 2;
            Decimal derivationOf5 = derivationOfDistance - 5;
            Decimal derivationOf10 = derivationOfDistance - 10;

            // This picks whichever of 1, 2, 5 and 10 lies nearest the scaled value. On a tie the
            // smaller one wins, because of the check order below. Example: 8 is nearest 10, so
            // with a scale of 1 the rasters are 10 apart.
            Decimal minDerivation = Math.Abs(derivationOf1);
            minDerivation = Math.Abs(Math.Min(minDerivation, Math.Abs(derivationOf2)));
            minDerivation = Math.Abs(Math.Min(minDerivation, Math.Abs(derivationOf5)));
            minDerivation = Math.Abs(Math.Min(minDerivation, Math.Abs(derivationOf10)));


            if (Math.Abs(derivationOf1).Equals(minDerivation))
            {
                return Decimal.One * (Convert.ToDecimal(Math.Pow(10, steprounding - 1)));
            }

            if (Math.Abs(derivationOf2).Equals(minDerivation))
            {
                return (decimal)2 * Convert.ToDecimal(Math.Pow(10, steprounding - 1));
            }

            if (Math.Abs(derivationOf5).Equals(minDerivation))
            {
                return (decimal)5 * Convert.ToDecimal(Math.Pow(10, steprounding - 1));
            }

            return (decimal)10 * Convert.ToDecimal(Math.Pow(10, steprounding - 1));
        }

        /// <summary>
        /// This function calculates the first raster position.
        /// </summary>
        /// <param name="rasterDistance">Raster distance</param>
        /// <returns>First raster position</returns>
        private decimal calcFirstRasterPosition(decimal rasterDistance)
        {
            Decimal calcValue = Math.Round((_lowerBound + rasterDistance) / rasterDistance) * rasterDistance;
            // The first raster starts one distance below the rounded value only while that still
            // lies above the lower bound. Example: with lower bound 10 and distance 10, the
            // rounded value is 20; 10 is not above 10, so the first raster is 20.
            if ((calcValue - rasterDistance) > _lowerBound)
                return (calcValue - rasterDistance);
            else
                return calcValue;
        }

        /// <summary>
        /// This function calculates the pixelposition out of the real raster position
        /// </summary>
        /// <param name="rasterPos">Rasterposition</param>
        /// <returns>Pixelposition</returns>
        private decimal getPixelPosFromRasterPos(decimal rasterPos)
        {
            // Maps the rounded range onto barCount - 2 units. Example: raster 20 with rounded
            // bounds 12 and 88 and 50 bars gives 8 / 76 * 48, about 5.05. Equal bounds are checked
            // first to avoid dividing by zero.
            if (_rndUpperBound == _rndLowerBound)
            {
                return _rndLowerBound * (_barCount - 2);
            }
            else
            {
                return ((rasterPos - _rndLowerBound) / (_rndUpperBound - _rndLowerBound)) * (_barCount - 2);
            }
        }

    }
}
