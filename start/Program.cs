using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing
{
    /// <summary>
    /// The program's start: the settings file beside the program is read, then the application loads
    /// the user settings, the Backend and the Gui and shows the main window; the message loop runs
    /// until the main window closes.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            AppConfig.Load(Application.ExecutablePath + ".config");
            RegioApplication app = new RegioApplication();
#pragma warning disable 618
            Application.Run(app.Gui.MdiParent);
#pragma warning restore 618
        }
    }
}
