/*
 * Implements the skin contract the host application uses for its splash screen, about dialog,
 * icon, names and version string. Help-menu setup and the skin GUID are handed to one private
 * SkinToolbar. The splash form is a static field created when the type is initialized, and
 * ShowSplashScreen can replace it with the form from the options. HideSplashScreen closes,
 * disposes and clears it, so a later show does nothing unless the options supply a new form.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Skin
{
    public class Skin : ISkin
    {
        /// <summary>
        /// Retrieves the <see cref="System.Guid"/> of this <see cref="ISkin"/>.
        /// </summary>
        public Guid SkinGuid
        {
            // Taken from the toolbar so the skin and its custom menu report one identity.
            get { return _SkinToolbar.GUID; }
        }

        public void ShowSplashScreen(SplashScreenOptions sso, string culture)
        {
            // A form in the options replaces the current one, while null options or a null form
            // keep the existing splash.
            if (sso != null && sso.SplashScreen != null)
                _SplashScreen = sso.SplashScreen;

            if (_SplashScreen != null)
            {
                _SplashScreen.Show();
                // Pumps pending messages so the splash paints before startup work blocks the UI
                // thread.
                Application.DoEvents();
            }
        }

        public void HideSplashScreen()
        {
            if (_SplashScreen != null)
            {
                _SplashScreen.Close();
                _SplashScreen.Dispose();
                // Cleared after disposal so a second Hide, or a Show without a new form, skips the
                // dead form.
                _SplashScreen = null;
            }
        }

        public void ShowAboutDialog()
        {
            frmAdvancedApplicationStart dlg = new frmAdvancedApplicationStart(DesktopNotificationManager.Instance.GetRssData());
            dlg.StartPosition = FormStartPosition.CenterParent;
            dlg.ShowDialog(GuiComponentAccessor.Instance.MdiParent);
            // Forms shown with ShowDialog are not disposed on close, so the dialog is released
            // here.
            dlg.Dispose();
        }

        public void ShowApplicationStartDialog()
        {
        }

        public Icon GetApplicationIcon()
        {
            return SkinStrings.ApplicationIcon;
        }

        public void InitializeHelpMenu()
        {
            _SkinToolbar.CreateHelpMenu();
        }

        public string ApplicationName
        {
            get { return AppConfig.ApplicationName; }
        }

        public string ApplicationAndVersionName
        {
            get { return AppConfig.ApplicationAndVersionName; }
        }

        public string LongApplicationName
        {
            get { return AppConfig.LongApplicationName; }
        }

        public string GetVersionName()
        {
            return StringTable.Get("VersionName");
        }

        /// <summary>
        /// Provides access to the default, intrinsic (Skin specific) strings.
        /// </summary>
        public static StringTable StringTable = new StringTable("SymeLor.GeoMarketing.Skin.SkinStrings", Assembly.GetExecutingAssembly());
 
        /// <summary>
        /// Static, so every Skin instance shares one splash form.
        /// </summary>
        private static Form _SplashScreen = new frmSplashScreen();
        private SkinToolbar _SkinToolbar = new SkinToolbar();
    }
}
