/*
 * Shows the options dialog as a modal form owned by the main window, through one shared instance.
 * Before the form is built, plugins get an empty collection through Raise_BeforeShowOptionsDialog
 * and may add option controls, which the form then receives. On OK the edited settings are read
 * back and Copy is called with the application settings, and the form is disposed in every case.
 * Init must run before Show, since Show takes the owner window from the stored GuiManager.
 */
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;
using SymeLor.GeoMarketing.Gui;


namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// In dieser Klasse wird die Dialoge für die Optionen erzeugt und angezeigt
	/// Alle Klasse die Optionen enthalten, werden hier hinzugefügt 
	/// </summary>
	class OptionDialog
	{
		private GuiManager _GuiManager;

		private frmOptions _frmOptions;

		private static OptionDialog _Instance = new OptionDialog();

		public static OptionDialog Instance
		{
			get { return _Instance; }
		}

		public void Show()
		{
			// The field is non-null only while the modal dialog is open, so a nested call during
			// that time does not open a second dialog.
			if (this._frmOptions == null)
			{
				Collection<PluginOptionsControl> pLUGINOC = new Collection<PluginOptionsControl>();

				GuiComponentAccessor.Instance.Raise_BeforeShowOptionsDialog(pLUGINOC);
				
				_frmOptions = new frmOptions(GuiManager.RegioApplication.Settings);

				_frmOptions.AddPluginOptionSets(pLUGINOC);
				
				if (_frmOptions.ShowDialog(_GuiManager.MainForm) == DialogResult.OK)
				{
					try
					{
						SymeLor.GeoMarketing.Api.Settings primarySettings = _frmOptions.GetSettings();
						SymeLor.GeoMarketing.Api.Settings currentSettings = GuiManager.RegioApplication.Settings;

						// check if background maps lay has changed
						if (primarySettings.BackgroundMapsPath != currentSettings.BackgroundMapsPath)
						{
							// start wait cursor
							GuiManager.Instance.MainForm.Cursor = Cursors.WaitCursor;
						}
					
						// copy settings
						primarySettings.Copy(currentSettings);
					}
					finally
					{
						// Runs even if Copy throws, so the wait cursor set above is always reset.
						GuiManager.Instance.MainForm.Cursor = Cursors.Default;
					}
				}

				_frmOptions.Dispose();
				// Cleared so ActivateCategory does nothing once the dialog has closed.
				_frmOptions = null;
			}
		}

		public void ActivateCategory(string categoryName)
		{
			if (_frmOptions != null)
			{
				_frmOptions.ActivateCategory(categoryName);
			}
		}

		internal void Init(GuiManager guiManager)
		{
			this._GuiManager = guiManager;
		}
	}
}
