/*
 * Holds a Huff calculation's outputs as public fields with no methods. Apart from the defaults set
 * here, its values come from the code that fills it.
 */
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Shared.Huff
{
    /// <summary>
    /// What a Huff calculation hands back to its caller: the keys of the layers it made, the IDs
    /// of their columns (-1 where none was made), the computed potentials and the progress it
    /// ran under.
    /// </summary>
    public class HuffResult
    {
        public Progress OuterProgress;

        /// <summary>
        /// These keys, column IDs and arrays start as null or 0. Only the what-if fields below
        /// start at the empty-string and -1 markers, so a CoverageColumnID of 0 cannot by itself
        /// show that no column was made.
        /// </summary>
        public string CoverageLayerKey;
        public int CoverageColumnID;
        public string SalesZonesLayerKey;
        public string MarketShareLayerKey;
        public string[] AllocationLayerKeys;
        public int[] AllocatedPotentialColumnIDs;
        public int[] AllocatedMarketShareColumnIDs;
        public int[] ResultColumnIDs;

        /// <summary>
        /// The what-if outputs start as empty keys and -1 column IDs. A result from a run that made
        /// none of these layers can be recognised by those markers.
        /// </summary>
        public string NewLocationsLayerKey = string.Empty;
        public string ClosingLocationsLayerKey = string.Empty;
        public string UnchangedLocationsLayerKey = string.Empty;
        public string ReallocationSourceLayerKey = string.Empty;
        public int ReallocationSourceFromColumnID = -1;
        public int ReallocationSourceToColumnID = -1;
        public int[] ReallocationSourceFlowColumnIDs;
        public string ReallocationTargetLayerKey = string.Empty;
        public int ReallocationTargetFromColumnID = -1;
        public int ReallocationTargetToColumnID = -1;
        public int[] ReallocationTargetFlowColumnIDs;
        public string NettoChangesLayerKey = string.Empty;
        public int PositiveNettoChangesColumnID = -1;
        public int NegativeNettoChangesColumnID = -1;
        public string[] MarketShareChangesLayerKeys;
        public int[] MarketShareChangesColumnIDs;
        /// <summary>
        /// Keyed by PairOf&lt;int&gt;, whose equality compares both values in order, so the pairs
        /// (1, 2) and (2, 1) are separate entries.
        /// </summary>
        public Dictionary<PairOf<int>, double[][]> RelocationBruttoChanges;

        public string[] BalkXValues;
        public double[][] BalkPotential;
        public double[][] BalkTotalPotential;
        public double[][] Data;
        public double[][] OldData;
        public string[] ColumnNames;
        public string[] SourceNames;
        public int[] SourceKeys;
        public int[] OwnSourceKeys;
        public int[] FocusedKeys;

        public string MarketShareZonesSourceColumnKey;
        public string SalesZonesSourceColumnKey;
        /// <summary>
        /// These use the same PairOf&lt;int&gt; keys as RelocationBruttoChanges, so the order
        /// within a pair matters for lookups.
        /// </summary>
        public Dictionary<PairOf<int>, int> MarketShareZonesIndices;
        public Dictionary<PairOf<int>, int> SalesZonesIndices;
    }
}
