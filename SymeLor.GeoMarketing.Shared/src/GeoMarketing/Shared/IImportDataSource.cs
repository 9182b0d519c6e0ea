using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// A table the import reads rows from (a text file, a database, the clipboard, a layer).
    /// GetSettings and InitializeFromSettings store and restore the source's choices in saved
    /// import settings.
    /// </summary>
    public interface IImportDataSource
    {
        string Name { get; }

        SourceColumnDescription[] Schema { get; }

        /// <summary>
        /// One object[] per row, in Schema order.
        /// </summary>
        IEnumerable<object[]> GetData();

        bool SupportsRawDataPreview { get; }

        string[] RawDataPreview { get; }

        string GetSettings();

        bool InitializeFromSettings(string settings, out string errorMessage);

        event EventHandler BeforeChange;

        event EventHandler AfterChange;
    }
}
