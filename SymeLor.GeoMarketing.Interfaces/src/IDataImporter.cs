using System;
using System.Collections.Generic;
using System.Data;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// Raised when the data is ready.
    /// </summary>
    public delegate void DataReadyDelegate();

    /// <summary>
    /// Drives a data import in stages: source, matching, target, result and errors.
    /// </summary>
    public interface IDataImporter : IDisposable
    {
        #region Methods
        /// <summary>
        /// Starts or resets the matching stage and the target stage.
        /// </summary>
        void StartMatching();
        void ResetMatching();
        void StartTarget();
        void ResetTarget();
        /// <summary>
        /// Gets the target column count for the simple matcher
        /// </summary>
        int GetMatchColumnCount(int matcherId);

        /// <summary>
        /// Finds the target row for given values
        /// </summary>
        int FindBestMatch(object compareValue, int matcherId, ImportMatchType matchType);
        /// <summary>
        /// Corrects the given source rows, optionally with an automatic match type.
        /// </summary>
        void Correct(int[] sourceRowIndices, Progress progress);
        void Correct(int[] sourceRowIndices, ImportMatchType autoMatchType, Progress outerProgress);
        /// <summary>
        /// Corrects one row by hand with up to two geocoder results. A null result leaves that step
        /// out.
        /// </summary>
        void Correct(int sourceRowIndex, GeocodeResult? firstCorrectedResult,
            IGeocoder firstGeocoder, GeocodeResult? secondCorrectedResult, IGeocoder secondGeocoder);
        /// <summary>
        /// Drops the given rows from the error set.
        /// </summary>
        void RemoveErrors(int[] sourceRowIndices);
        /// <summary>
        /// Writes the result, either to the current target or to the given project.
        /// </summary>
        void WriteResult();
        void WriteResult(IProject project);

        #endregion

        #region Events

        event EventHandler ResultReady;

        #endregion

        #region Properties

        /// <summary>
        /// True while the import is running. Done is true once it has finished.
        /// </summary>
        bool ImportInProgress { get; }

        bool Done { get; }

        IImportDataSource Source { get; set; }

        event EventHandler SourcePreviewChanged;
        event EventHandler TargetPreviewChanged;
        event EventHandler ResultPreviewChanged;
        event EventHandler ErrorSetChanged;

        ILayer TargetLayer { get; set; }

        DataImportMode ImportMode { get; set; }

        MatchConfiguration FirstPointConfiguration { get; set; }

        /// <summary>
        /// M2Postcode/Citycode combination
        /// </summary>
        MatchConfiguration? SecondPointConfiguration { get; set; }

        /// <summary>
        /// How each source column goes into the target.
        /// </summary>
        TargetColumnConfiguration[] TargetColumns { get; set; }

        /// <summary>
        /// Generates a running key for new objects.
        /// </summary>
        bool CreateAutoIncrementKey { get; set; }

        /// <summary>
        /// Lets one source row match several targets.
        /// </summary>
        bool AllowMultiMatch { get; set; }

        /// <summary>
        /// Number of rows shown in the previews.
        /// </summary>
        int PreviewSize { get; set; }

        DataSet SourcePreview { get; }

        DataSet TargetLayerPreview { get; }

        DataSet ResultPreview { get; }

        DataSet ImportErrors { get; }

        /// <summary>
        /// Returns the actual amount of errors during the import process.
        /// </summary>
        int FullErrorCount { get; }

        /// <summary>
        /// The error data as pair of the source data and the expected result.
        /// If not stored in the result table, expected result will be set to null.
        /// It should be avoided to get the whole error set since this is not only inefficient,
        /// but may lead to memory overload as long as we enumerate the error rows.
        /// </summary>
        IEnumerable<PairOf<object[]>> FullErrorData { get; }

        AdvancedGeocodeSettings AdvancedGeocodeSettings { get; set; }

        /// <summary>
        /// Summary counts for the import.
        /// </summary>
        ImportResultCounts Counts { get; }

        IMap PreviewMap { get; set; }

        /// <summary>
        /// Zooms the preview layer to the data result
        /// </summary>
        void FitInPreviewMap();
        #endregion

    }
}
