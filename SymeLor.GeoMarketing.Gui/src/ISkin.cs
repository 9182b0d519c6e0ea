using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// What a skin assembly offers the GUI: the product's names and icon, its splash screen,
    /// about and start dialogs, and its help menu. Skin loads the assembly named in the
    /// configuration and creates the type implementing this interface.
    /// </summary>
    public interface ISkin
    {
        Guid SkinGuid { get; }
        string ApplicationName { get; }
        string ApplicationAndVersionName { get; }
        string LongApplicationName { get; }
        string GetVersionName();
        void ShowSplashScreen(SplashScreenOptions sso, string culture);
        void HideSplashScreen();
        void ShowAboutDialog();
        void ShowApplicationStartDialog();
        Icon GetApplicationIcon();
        void InitializeHelpMenu();
    }
}
