using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.QuickStart
{
    /// <summary>
    /// Panel shown while the rows of an import are geocoded; shows what is being done.
    /// </summary>
    internal class ImportProgress : UserControl
    {
        private Label lblDescription;

        public ImportProgress()
        {
            lblDescription = new Label();
            lblDescription.Dock = DockStyle.Fill;
            lblDescription.TextAlign = ContentAlignment.MiddleCenter;
            Controls.Add(lblDescription);
            BackColor = SystemColors.Window;
            BorderStyle = BorderStyle.FixedSingle;
        }

        public string DescriptionText
        {
            get { return lblDescription.Text; }
            set { lblDescription.Text = value; }
        }
    }
}
