/*
 * Shows a bordered panel whose only content is a centred, localized message filling it, for
 * display while a map is created.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.QuickStart
{
    /// <summary>
    /// Panel shown while the map of an import is being created.
    /// </summary>
    internal class CreateMapDisplayControl : UserControl
    {
        private Label lblCreatingMap;

        public CreateMapDisplayControl()
        {
            lblCreatingMap = new Label();
            lblCreatingMap.Dock = DockStyle.Fill;
            lblCreatingMap.TextAlign = ContentAlignment.MiddleCenter;
            // The text is looked up once here, so it does not change while the panel is shown.
            lblCreatingMap.Text = QuickStartTools.GetLocalString("CreateMapDisplayControl_CreatingMap");
            Controls.Add(lblCreatingMap);
            BackColor = SystemColors.Window;
            BorderStyle = BorderStyle.FixedSingle;
        }
    }
}
