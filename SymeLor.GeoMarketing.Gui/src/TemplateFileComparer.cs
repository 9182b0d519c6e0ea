/*
 * Orders two objects cast to TemplateFile by Name, using string CompareTo; non-TemplateFile
 * arguments throw InvalidCastException.
 */
using System.Collections;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    class TemplateFileComparer : IComparer
    {
        public int Compare(object a, object b)
        {
            return ((TemplateFile)a).Name.CompareTo(((TemplateFile)b).Name);
        }
    }
}
