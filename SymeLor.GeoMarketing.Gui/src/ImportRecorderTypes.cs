namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// How a recorded import (root ImportRecorderFile) positions its rows; read by name from the
    /// geocodeType attribute.
    /// </summary>
    public enum GeocodeType
    {
        Match,
        Coordinates,
        Address,
        // Other versions' names of these values, which callers in this code use:
        Addresses = Address
    }

    /// <summary>
    /// The kind of source of a recorded import; read by name from the sourcetype attribute.
    /// </summary>
    public enum DataSourceType
    {
        Undefined,
        File,
        ODBC,
        Clipboard
    }

    /// <summary>
    /// The kind of file of a recorded file import; read by name from the filetype attribute.
    /// </summary>
    public enum FileType
    {
        Undefined,
        Text,
        // Other versions' names of these values, which callers in this code use:
        OleDb,
        EXCEL = OleDb,
        DB = OleDb,
        Database = OleDb
    }
}
