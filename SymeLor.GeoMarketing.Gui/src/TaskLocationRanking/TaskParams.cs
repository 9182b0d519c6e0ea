/*
 * Carries the inputs of a location ranking task: location layer, market data column, report
 * columns, zone settings and routing providers.
 */
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Routing;
using SymeLor.GeoMarketing.Shared;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Gui.TaskLocationRanking
{
    /// <summary>
    /// Assigning the struct copies its fields, but the lists and the provider array stay shared
    /// between copies, so changing one copy's list changes the other's.
    /// </summary>
    struct TaskParams
    {
        public LocationRankingProgressControl ProgressControl;
        public Layer LocationLayer;
        public Column MarketDataColumn;
        public List<Column> LinkedColumnsInReport;
        public List<Column> LocationLayerColumnsInReport;
        public IsochronCalcMode ZoneCalcMode;
        public double ZoneLimit;
        public SpeedProfile SpeedProfile;
        public IsochronOverlapMode ZoneOverlapMode;
        public IRoutingProvider[] RoutingProviders;
        public int ZoneSmoothingFactor;
        public bool MakeZonesCompact;
    }
}
