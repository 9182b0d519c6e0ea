/*
 * Bundles the inputs of a composition list task into one struct; copies share the same layers,
 * array and control.
 */
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.TaskCompositionList
{
    struct TaskParams
    {
        public CompositionListProgressControl ProgressControl;
        public Layer ZonesLayer;
        public Layer BaseLayer;
        public string[] BaseLayerColumnsInReport;
        public bool UseCityPoints;
        public bool CreateLayout;
        public string ExcelPath;
        public bool OnlySelected;
    }
}
