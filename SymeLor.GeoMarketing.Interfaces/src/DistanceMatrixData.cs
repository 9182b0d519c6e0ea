namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// Describes the temporary matrix file a distance matrix calculation wrote; the reports and
    /// exports read the matrix back from it.
    /// </summary>
    public class DistanceMatrixData
    {
        /// <summary>
        /// Path of the temporary matrix file.
        /// </summary>
        public string TempPath;
        /// <summary>
        /// Number of distances written.
        /// </summary>
        public int DistancesCount;
        /// <summary>
        /// When set, the lines of the file are the columns of the matrix.
        /// </summary>
        public bool Transpose;
        /// <summary>
        /// Names of the matrix columns, in file order.
        /// </summary>
        public string[] Names;
        /// <summary>
        /// File position of each matrix line, sorted with the line names.
        /// </summary>
        public long[] FilePositions;
    }
}
