using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing
{
    /// <summary>
    /// The program's start: the application loads the settings, the Backend and the Gui and shows
    /// the main window; the message loop runs until the main window closes.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            RegioApplication app = new RegioApplication();
#pragma warning disable 618
            Application.Run(app.Gui.MdiParent);
#pragma warning restore 618
        }
    }
}
