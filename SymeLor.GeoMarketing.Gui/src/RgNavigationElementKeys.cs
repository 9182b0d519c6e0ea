using System;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Diese Klasse stellt die definierten RegioGraph Navigationselemente in einer Übereinstimmenden 
    /// Art zur Verfügung.
    ///  
    /// Die Definition der RegioGraph Navigationselemente dient für die RgNavigationStates wie auch bei 
    /// den Plugins in der CreateNavigationChildItem();
    /// </summary>
    class RgNavigationElementKeys
    {
        /// <summary>
        /// These fields are public and not readonly, so assigning one at runtime changes what
        /// IsRgNavigationElement accepts.
        /// </summary>
        public static string MapControl = "RgMapControl";
        public static string ProjectExplorer = "RgProjectExplorer";
        public static string TemplateExplorer = "RgTemplateExplorer";
        [Obsolete("changed to Overview, added page overview")]
        public static string MapOverview = "RgMapOverview";
        public static string Overview = "RgOverview";

        /// <summary>
        /// Compares by string equality, so the obsolete MapOverview key is still recognised; a null
        /// key matches nothing and returns false.
        /// </summary>
        public static bool IsRgNavigationElement(string key)
        {
            if (key == MapControl) return true;
            if (key == ProjectExplorer) return true;
            if (key == TemplateExplorer) return true;
            if (key == MapOverview) return true;
            if (key == Overview) return true;
            return false;
        }
    }
}
