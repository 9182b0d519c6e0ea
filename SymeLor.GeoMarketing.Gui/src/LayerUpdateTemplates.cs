/*
 * Bundles one layer with its template files in a mutable struct; the constructor stores both
 * arguments unchecked.
 */
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    internal struct LayerUpdateTemplates
    {
        public Layer Layer;
        /// <summary>
        /// Copies of the struct share this array, so element changes show through every copy.
        /// </summary>
        public TemplateFile[] TemplateFiles;

        public LayerUpdateTemplates(Layer layer, TemplateFile[] templateFiles)
        {
            Layer = layer;
            TemplateFiles = templateFiles;
        }
    }
}
