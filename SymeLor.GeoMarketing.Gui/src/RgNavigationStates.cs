/*
 * Names the navigation states as static string keys with an "Rg" prefix; the fields are writable,
 * so comparisons use their current values.
 */
namespace SymeLor.GeoMarketing.Gui
{
    class RgNavigationStates
    {
        public static string NoProject = "RgNoProject";
        public static string ProjectLoaded = "RgProjectLoaded";
        public static string MapLayer = "RgMapLayer";
        public static string Layout = "RgLayout";
        public static string Table = "RgTable";
        public static string None = "RgNone";
        public static string PluginMdiChild = "RgPluginMdiChild";
    }
}
