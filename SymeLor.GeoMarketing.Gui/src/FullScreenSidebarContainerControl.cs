/*
 * Declares an empty user control whose constructor only runs the designer initialisation.
 */
namespace SymeLor.GeoMarketing.Gui
{
    internal partial class FullScreenSidebarContainerControl : System.Windows.Forms.UserControl
    {
        public FullScreenSidebarContainerControl()
        {
            this.InitializeComponent();
        }
    }
}
