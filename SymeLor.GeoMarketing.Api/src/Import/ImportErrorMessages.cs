/*
 * Holds constant codes for import failures; ODBCDataSource reports ERROR_OPENDB when its ODBC
 * import cannot be opened.
 */
namespace SymeLor.GeoMarketing.Api.Import
{
    public class ImportErrorMessages
    {
        public const string ERROR_OPENDB = "ErrorOpenDB";
        public const string ERROR_ILLEGALFILENAME = "ErrorIllegalFileName";
        public const string ERROR_FILENOTFOUND = "ErrorFileNotFound";

        public ImportErrorMessages()
        {
        }
    }
}
