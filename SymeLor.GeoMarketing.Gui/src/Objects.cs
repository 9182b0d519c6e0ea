/*
 * Plain data holders without methods or validation: three subclasses add string keys to a shared
 * base, and any unset key field stays null.
 */
namespace SymeLor.GeoMarketing.Gui
{
    internal class Match
    {
        public int ElementIndex;
        public int ElementKey;
        public bool MatchColumn;
    }

    internal class TextboxMatch : Match
    {
        public string ColumnKey;
    }

    internal class TableMatch : Match
    {
        public string MapLayerKey;
        public string[] ColumnKeys;
    }

    internal class ChartMatch : Match
    {
        public string MapLayerKey;
        public string NameColumnKey;
        /// <summary>
        /// Jagged array, so the inner arrays may differ in length.
        /// </summary>
        public string[][] ColumnKeys;
    }
}
