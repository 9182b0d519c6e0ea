/*
 * Orders two objects cast to TemplateFolder by Name, using string CompareTo; non-TemplateFolder
 * arguments throw InvalidCastException.
 */
using System.Collections;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    class TemplateFolderComparer : IComparer
    {
        public int Compare(object a, object b)
        {
            return ((TemplateFolder)a).Name.CompareTo(((TemplateFolder)b).Name);
        }
    }
}
