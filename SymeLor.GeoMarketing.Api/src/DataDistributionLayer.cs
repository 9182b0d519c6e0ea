/*
 * Internal mutable struct that pairs a layer with one column; being a struct, it is copied on
 * assignment.
 */
namespace SymeLor.GeoMarketing.Api
{
    internal struct DataDistributionLayer
    {
        public Layer Layer;
        public Column WeightColumn;
    }
}
