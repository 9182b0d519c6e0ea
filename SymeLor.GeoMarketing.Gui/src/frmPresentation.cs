using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Tool window that holds the presentations control while the map is shown full screen; the
    /// full screen toolbar puts the control in and takes it out again.
    /// </summary>
    internal class frmPresentation : Form
    {
        public frmPresentation()
        {
            this.SuspendLayout();
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.ShowInTaskbar = false;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.Name = "frmPresentation";
            this.Text = GuiManager.StringTable.Get("frmPresentation_Caption");
            this.ResumeLayout(false);
        }
    }
}
