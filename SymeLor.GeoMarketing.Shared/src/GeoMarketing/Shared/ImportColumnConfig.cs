namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Where one source column of an import goes: the target column (by key and name), how the
    /// value is parsed (Format) and combined with the values already there (Action). Initialize
    /// clears the target column before the import; Type is the
    /// type the values are compared as.
    /// </summary>
    public class ImportColumnConfig
    {
        public int SourceColIndex;
        public string SourceColName;
        public int TargetColKey;
        public string TargetColName;
        public string Format;
        public ImportAction Action;
        public bool Initialize;
        public ColumnType Type;

        public ImportColumnConfig()
        {
        }

        public ImportColumnConfig(string sourceColName, int sourceColIndex, string targetColName, ColumnType type, ImportAction action, int targetColKey, bool initialize, string format)
        {
            SourceColName = sourceColName;
            SourceColIndex = sourceColIndex;
            TargetColName = targetColName;
            Type = type;
            Action = action;
            TargetColKey = targetColKey;
            Initialize = initialize;
            Format = format;
        }
    }
}
