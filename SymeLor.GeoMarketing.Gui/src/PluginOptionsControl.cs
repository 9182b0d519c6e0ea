using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// The option pages a plug-in hands to the options dialog: one panel per category, each
    /// shown under the name at the same index.
    /// </summary>
    public class PluginOptionsControl
    {
        public Collection<string> CategoryNames { get; set; }

        public Collection<Panel> CategoryPanels { get; set; }
    }
}
