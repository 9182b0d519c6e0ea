/*
 * Groups the inputs of a composition-list task: the progress control, the layers, the report
 * columns and the PDF and Excel output choices.
 */
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.QuickStart.TaskCompositionList
{
    /// <summary>
    /// Being a struct, an assignment copies the fields, but layers and arrays stay shared
    /// references.
    /// </summary>
    internal struct TaskParams
    {
        public CompositionListProgressControl ProgressControl;

        public Layer ZonesLayer;

        public Layer BaseLayer;
        public string[] BaseLayerColumnsInReport;
        public bool UseCityPoints;

        public bool CreatePDF;
        public string ExcelPath;

        public bool OnlySelected;
    }
}
