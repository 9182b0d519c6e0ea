using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// A plug-in window that shows the results of the info browser in place of its own object
    /// lists (the data browser): the layers it asks for, the objects found per layer, and the
    /// objects of a selection.
    /// </summary>
    public interface IInfoBrowserResultDisplay
    {
        MapLayer[] GetInfoLayers();
        void ShowResult(int[][] objectKeys, bool shiftKeyDown);
        void ShowSelectionResult(Layer layer, int[] objectKeys, bool add);
    }
}
