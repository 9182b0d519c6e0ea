/*
 * A fixed-size dialog without icon or taskbar entry that shows the given message in a read-only
 * box and closes through its OK button.
 */
#region USED NAMESPACES
using System.Windows.Forms;
#endregion

namespace SymeLor.GeoMarketing.Gui.Forms.Kruscht
{
    partial class frmLocationAllocationResult : Form
    {
        public frmLocationAllocationResult(string message)
        {
            InitializeComponent();
            // This has to follow InitializeComponent, which is where textBox1 is created.
            textBox1.Text = message;
        }
    }
}
