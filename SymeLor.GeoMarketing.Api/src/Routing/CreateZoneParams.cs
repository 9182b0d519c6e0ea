using System.Collections.Generic;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api.Routing
{
    /// <summary>
    /// Parameters to calculate zones using routing
    /// </summary>
    public class CreateZoneParams
    {
        #region Private Fields
        /// <summary>
        /// This is a plain settings holder. Nothing is validated or defaulted here, so reference
        /// members start as null, Smoothing as 0 and MakeCompact as false.
        /// </summary>
        private Layer _ZoneLayer;

        private IRoutingProvider[] _RoutingProviders;
        private IsochronCalcMode _IsochronCalcMode;
        private IsochronDirection _IsochronDirection;
        private IsochronOverlapMode _IsochronOverlapMode;
        private SpeedProfile _SpeedProfile;
        private bool _MakeCompact;
        private int _Smoothing;

        private string _LimitColumnKey;
        private string _LocationColumnKey;
        private string _TypeColumnKey;
        private string _ProfileColumnKey;
        private string[] _ZoneColumnKeys;
        /// <summary>
        /// ZoneParams has one entry per zone limit, and each limit is paired with its own fill
        /// brush.
        /// </summary>
        private ZoneParams[] _ZoneParams;
        /// <summary>
        /// ZoneLocationParams has one entry per center location, given as a point and a name.
        /// </summary>
        private ZoneLocationParams[] _ZoneLocationParams;
        private string[] _DataColumnNames;
        /// <summary>
        /// This field is exposed as BoundColumnKeys.
        /// </summary>
        private string[] _BoundColumnIds;
        private Layer _CenterLayer;
        /// <summary>
        /// The keys are int here, while DistanceFactors is keyed by long.
        /// </summary>
        private int[] _CenterKeys;
        /// <summary>
        /// There is one dictionary per array position, each mapping a key to a weight.
        /// </summary>
        private Dictionary<long, float>[] _DistanceFactors;
        #endregion

        #region Public Properties

        /// <summary>
        /// The layer to create zones on.
        /// </summary>
        public Layer ZoneLayer { get { return _ZoneLayer; } set { _ZoneLayer = value; } }

        /// <summary>
        /// The zone parameters.
        /// </summary>
        public ZoneParams[] ZoneParams { get { return _ZoneParams; } set { _ZoneParams = value; } }

        /// <summary>
        /// The Zone location parameters.
        /// </summary>
        public ZoneLocationParams[] ZoneLocationParams { get { return _ZoneLocationParams; } set { _ZoneLocationParams = value; } }

        /// <summary>
        /// The routing provider for the calculation.
        /// </summary>
        public IRoutingProvider[] RoutingProviders { get { return _RoutingProviders; } set { _RoutingProviders = value; } }

        /// <summary>
        /// The isochron calculation mode, usially only 'Isochrons'
        /// </summary>
        public IsochronCalcMode IsochronCalcMode { get { return _IsochronCalcMode; } set { _IsochronCalcMode = value; } }

        /// <summary>
        /// Outgoing or incoming routing (_regular_ or _inverse_).
        /// </summary>
        public IsochronDirection IsochronDirection { get { return _IsochronDirection; } set { _IsochronDirection = value; } }

        /// <summary>
        /// The isochron overlap mode.
        /// </summary>
        public IsochronOverlapMode IsochronOverlapMode { get { return _IsochronOverlapMode; } set { _IsochronOverlapMode = value; } }

        /// <summary>
        /// The speed profile for the routing.
        /// </summary>
        public SpeedProfile SpeedProfile { get { return _SpeedProfile; } set { _SpeedProfile = value; } }

        /// <summary>
        /// True if the calculated zone regions should be simplified.
        /// </summary>
        public bool MakeCompact { get { return _MakeCompact; } set { _MakeCompact = value; } }

        /// <summary>
        /// The percent of edge smoothing of the calculated zone regions.
        /// </summary>
        public int Smoothing { get { return _Smoothing; } set { _Smoothing = value; } }

        /// <summary>
        /// The name of the column on the zone layer that contains the name of the zone on the ZoneLocationLayer.
        /// </summary>
        public string LimitColumnKey { get { return _LimitColumnKey; } set { _LimitColumnKey = value; } }

        /// <summary>
        /// The name of the column on the zone location layer that contains the name of the zone location layer.
        /// </summary>
        public string LocationColumnKey { get { return _LocationColumnKey; } set { _LocationColumnKey = value; } }

        /// <summary>Column of the zone layer that receives the zone type.</summary>
        public string TypeColumnKey { get { return _TypeColumnKey; } set { _TypeColumnKey = value; } }

        /// <summary>Column of the zone layer that receives the speed profile's name.</summary>
        public string ProfileColumnKey { get { return _ProfileColumnKey; } set { _ProfileColumnKey = value; } }

        /// <summary>Columns of the center layer holding each location's own zone limits; null for fixed limits.</summary>
        public string[] ZoneColumnKeys { get { return _ZoneColumnKeys; } set { _ZoneColumnKeys = value; } }

        /// <summary>
        /// The column names that should be additionally added to the zone region.
        /// </summary>
        public string[] DataColumnNames { get { return _DataColumnNames; } set { _DataColumnNames = value; } }

        /// <summary>
        /// The ids of the columns that should be bound (Eg: 999_POINT_ID)
        /// </summary>
        public string[] BoundColumnKeys { get { return _BoundColumnIds; } set { _BoundColumnIds = value; } }

        /// <summary>
        /// The layer that should be bound to zones (Eg: POINTS).
        /// </summary>
        public Layer CenterLayer { get { return _CenterLayer; } set { _CenterLayer = value; } }

        /// <summary>
        /// The keys on the center layer that should be bound to zones.
        /// </summary>
        public int[] CenterKeys { get { return _CenterKeys; } set { _CenterKeys = value; } }

        /// <summary>
        /// weight data that should be integrated into the zone 
        /// based on routing distances.
        /// </summary>
        public Dictionary<long, float>[] DistanceFactors { get { return _DistanceFactors; } set { _DistanceFactors = value; } }
        #endregion
    }
}
