/*
 * Declares lookups that import macros resolve by layer key: choosing a target layer, creating its
 * import adapter, and finding a column.
 */
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
    public interface IImportMacroAdapter
    {
        string BestMatchingTargetLayer(string Key, string name, LayerType type);
        IImportAdapter CreateImportAdapter(string layerKey);
        int SearchColumnName(string layerKey, string columnName);
    }
}
