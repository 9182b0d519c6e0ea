namespace SymeLor.GeoMarketing.Api.Routing
{
    /// <summary>
    /// Zone Parameters
    /// </summary>
    public class ZoneParams
    {
        #region Private Fields
        /// <summary>
        /// The unit of the limit depends on the calculation mode that uses it. It is stored as
        /// given, with no range check.
        /// </summary>
        private double _Limit;
        private RgBrush _Brush;
        #endregion

        #region Public Constructors

        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <param name="limit">see <see cref="SymeLor.GeoMarketing.Api.Routing.ZoneParams.Limit"/>.</param>
        /// <param name="brush">see <see cref="SymeLor.GeoMarketing.Api.Routing.ZoneParams.Brush"/>.</param>
        public ZoneParams(double limit, RgBrush brush)
        {
            _Limit = limit;
            // The brush is stored by reference, not cloned, so later changes to it show in this
            // zone.
            _Brush = brush;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The limit of the zone.
        /// </summary>
        public double Limit { get { return _Limit; } set { _Limit = value; } }

        /// <summary>
        /// The brush to fill the zone with.
        /// </summary>
        public RgBrush Brush { get { return _Brush; } set { _Brush = value; } }
        #endregion
    }
}
