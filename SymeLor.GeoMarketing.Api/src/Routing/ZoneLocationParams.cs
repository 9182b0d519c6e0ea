using System.Drawing;

namespace SymeLor.GeoMarketing.Api.Routing
{
    /// <summary>
    /// Location params for zones.
    /// </summary>
    public class ZoneLocationParams
    {
        #region Private Fields
        /// <summary>
        /// Point is a value type, so the setter and the constructor store a copy.
        /// </summary>
        private Point _CenterPoint;
        private string _CenterPointName;
        #endregion
        #region Public Constructors

        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <param name="centerPoint">see <see cref="SymeLor.GeoMarketing.Api.Routing.ZoneLocationParams.CenterPoint"/>.</param>
        /// <param name="centerPointName">see <see cref="SymeLor.GeoMarketing.Api.Routing.ZoneLocationParams.CenterPointName"/>.</param>
        public ZoneLocationParams(Point centerPoint, string centerPointName)
        {
            // Neither value is checked. The name may be null or duplicated.
            _CenterPoint = centerPoint;
            _CenterPointName = centerPointName;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The center point.
        /// </summary>
        public Point CenterPoint { get { return _CenterPoint; } set { _CenterPoint = value; } }

        /// <summary>
        /// The center point name.
        /// </summary>
        public string CenterPointName { get { return _CenterPointName; } set { _CenterPointName = value; } }
        #endregion
    }
}
