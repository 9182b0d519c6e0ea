/*
 * Holds plain data for the location-ranking task: the columns and values shown for one location,
 * and the parameters for a ranking run.
 */
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.QuickStart.TaskLocationRanking
{
    internal struct LocationDisplayData
    {
        public string[] ColumnNames;
        public bool[] ColumnIsNumeric;
        public string[] Values;
    }

    /// <summary>
    /// This struct has the same name as the composition-list TaskParams and only its namespace
    /// tells them apart, so callers must import the right one.
    /// </summary>
    internal struct TaskParams
    {
        public LocationRankingProgressControl ProgressControl;

        public SymeLor.GeoMarketing.Api.Layer LocationLayer;
        public SymeLor.GeoMarketing.Api.Column MarketDataColumn;
        public List<SymeLor.GeoMarketing.Api.Column> LinkedColumnsInReport;
        public List<SymeLor.GeoMarketing.Api.Column> LocationLayerColumnsInReport;
        public SymeLor.GeoMarketing.Shared.IsochronCalcMode ZoneCalcMode;
        public double ZoneLimit;
        public SymeLor.GeoMarketing.Shared.SpeedProfile SpeedProfile;
        public SymeLor.GeoMarketing.Shared.IsochronOverlapMode ZoneOverlapMode;
        public SymeLor.GeoMarketing.Api.Routing.IRoutingProvider[] RoutingProviders;
        public int ZoneSmoothingFactor;
        public bool MakeZonesCompact;
    }
}
