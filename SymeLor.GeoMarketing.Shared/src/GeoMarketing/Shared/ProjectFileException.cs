namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Thrown when a project file cannot be opened, locked or read. The message is the string
    /// table key "Err_ProjectFileException_" followed by the reason.
    /// </summary>
    public class ProjectFileException : System.Exception
    {
        private readonly string _fileName;
        private readonly ProjectFileExceptionReason _reason;

        public ProjectFileException(string fileName, ProjectFileExceptionReason reason)
            : base("Err_ProjectFileException_" + reason)
        {
            _fileName = fileName;
            _reason = reason;
        }

        /// <summary>
        /// The file's version does not match the supported one: higher files need a newer
        /// program, lower ones an older.
        /// </summary>
        public ProjectFileException(string fileName, int supportedVersion, int fileVersion)
            : this(fileName, fileVersion > supportedVersion ? ProjectFileExceptionReason.VersionTooHigh : ProjectFileExceptionReason.VersionTooLow)
        {
        }

        public string FileName
        {
            get { return _fileName; }
        }

        public ProjectFileExceptionReason Reason
        {
            get { return _reason; }
        }
    }
}
