using System.Globalization;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// A column of an import source as the import wizard shows it. Decimals is -1 when the
    /// source does not tell; NumberFormat, when set, is how the source writes numbers.
    /// </summary>
    public class SourceColumnDescription
    {
        public string Name;
        public ColumnType Type;
        public int Index;
        public int ID;
        public bool IsPrimaryKey;
        public int Decimals;
        public NumberFormatInfo NumberFormat;

        public override string ToString()
        {
            return Name;
        }
    }
}
