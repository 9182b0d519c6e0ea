using System.Windows.Forms;

using System.Drawing;
using System;
using System.Reflection;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Skin
{

	/// <summary>
	/// Skin plug-in for the host application. It owns one splash screen for the whole process and
	/// one toolbar object that builds and handles the help menu.
	/// </summary>
	public class DistrictSkin : ISkin
	{
		// currently we do not use geomarketing specific strings, that is why we can use an assembly StringTable here
		public static StringTable StringTable = new StringTable("SymeLor.GeoMarketing.Skin.SkinStrings", Assembly.GetExecutingAssembly());

		private DistrictSkinToolbar _RegioSkinToolbar = new DistrictSkinToolbar();

		// master splashscreen
		static Form _SplashScreen = new frmSplashScreen();

		// called to show the splash screen
		public void ShowSplashScreen(SplashScreenOptions sso, string culture)
		{
			if (_SplashScreen != null)
			{
				// DoEvents lets the splash screen paint before startup goes on to block the UI
				// thread.
				_SplashScreen.Show();
				Application.DoEvents();
			}
		}

		// called to hide the splash screen
		public void HideSplashScreen()
		{
			if (_SplashScreen != null)
			{
				_SplashScreen.Close();
				_SplashScreen.Dispose();
				// Setting the field to null makes a second hide call do nothing and makes any
				// later show call do nothing, so the splash screen can only be shown once per
				// process.
				_SplashScreen = null;
			}
		}

		public void ShowAboutDialog()
		{
			frmAboutSplash frmAbout = new frmAboutSplash();
			frmAbout.StartPosition = FormStartPosition.CenterParent;
			frmAbout.ShowDialog(GuiComponentAccessor.Instance.MdiParent);
			// ShowDialog does not dispose the form when it closes, so it is disposed here.
			frmAbout.Dispose();
		}

		// after successfully starting the start dialog comes up
		public void ShowApplicationStartDialog()
		{
			frmAdvancedApplicationStart frmSelect = new frmAdvancedApplicationStart();
			frmSelect.StartPosition = FormStartPosition.CenterParent;
			frmSelect.ShowDialog(GuiComponentAccessor.Instance.MdiParent);
			frmSelect.Dispose();
			// Pumps pending messages so the main window repaints after the modal start dialog
			// closes.
			System.Windows.Forms.Application.DoEvents();
		}

		public System.Drawing.Icon GetApplicationIcon()
		{
			return SkinStrings.ApplicationIcon;
		}

		// if this skin is used on this product this method should be called because only the skin knows which functions are 
		// neccessary for the help menu
		public void InitializeHelpMenu()
		{
			// Repeated calls rebuild the help menu's captions but attach the click handler only
			// once.
			this._RegioSkinToolbar.CreateHelpMenu();
		}


		// return the guid of the districtskintoolbar
		public Guid SkinGuid { get { return _RegioSkinToolbar.GUID; } }

		public string GetProductName()
		{
			return StringTable.Get("ProductName");
		}

		public string GetVersionName()
		{
			return StringTable.Get("VersionName");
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
	}

}
