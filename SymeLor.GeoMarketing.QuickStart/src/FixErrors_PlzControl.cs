using System;
using System.Windows.Forms;
using System.ComponentModel;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;

namespace SymeLor.GeoMarketing.QuickStart
{
	/// <summary>
	/// This is a control for assigning locations of PLZ-CITY-combos.
	/// </summary>
	internal partial class FixErrors_PlzControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Used to obtain PLZ-CITY combinations.
		/// </summary>
		IImportSettings _importSettings;

		/// <summary>
		/// Buffer for the attributes of the PLZ.
		/// </summary>
		object[] _plzObjectValuesBuffer;

		ListViewItem _listViewItem;

		string _searchPlz;

		#region Constructor
		/// <summary>
		/// The constructor.
		/// </summary>
		public FixErrors_PlzControl()
		{
			// Required for Windows.Forms Class Composition Designer support
			InitializeComponent();
			lvPlzCity.SelectedIndexChanged += new EventHandler(Handle_lvPlzCity_SelectedIndexChanged);
			this.btnGeocodeLocation.Click += new EventHandler(this.Handle_btnGeocodeLocation_Click);
			// Virtual mode takes its row count from VirtualListSize and builds every row through
			// RetrieveVirtualItem.
			this.lvPlzCity.VirtualMode = true;
			this.lvPlzCity.RetrieveVirtualItem += new RetrieveVirtualItemEventHandler(this.Handle_lvPlzCity_RetrieveVirtualItem);
		}
		#endregion

		#region Initialization
		/// <summary>
		/// Initialializes the control.
		/// </summary>
		/// <param name="importSettings">Connector to the Api.</param>
		public void Initialize(IImportSettings importSettings)
		{
			_importSettings = importSettings;
			_plzObjectValuesBuffer = new object[_importSettings.PlzMatchLayer.Columns.Count];

			// The list shows one row per object in the match layer.
			lvPlzCity.VirtualListSize = _importSettings.PlzMatchLayer.ObjectCount;
			lvPlzCity.FindItemWithText("0000");
		}
		#endregion

		#region Other public members
		/// <summary>
		/// Sets a PLZ and tries to select it.
		/// </summary>
		/// <param name="plz"></param>
		public void SetPlz(string plz)
		{
			_searchPlz = plz;
			this.searchPlzInList(plz);
		}

		/// <summary>
		/// Disables all buttons.
		/// </summary>
		public void DisableAll()
		{
			// Disabling the group disables both the list and the button.
			grpPlzMatching.Enabled = false;
		}
		#endregion

		/// <summary>
		/// Handler for the event when an item of the listview is retrieved
		/// because we are in the virtual mode.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void Handle_lvPlzCity_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
		{
			// Each retrieval makes an item of its own, as a list in virtual mode keeps the item it
			// is handed for a row; it fills the two sub-items, so it is created with two entries.
			_listViewItem = new System.Windows.Forms.ListViewItem(new string[] { "", "" });
			// The first two columns of the match layer are taken to hold postal code and city, in
			// that order.
			_plzObjectValuesBuffer = _importSettings.PlzMatchLayer.GetValues(e.ItemIndex);
			string plz = _plzObjectValuesBuffer[0].ToString();
			string city = _plzObjectValuesBuffer[1].ToString();
			_listViewItem.SubItems[0].Text = plz;
			_listViewItem.SubItems[1].Text = city;
			e.Item = _listViewItem;
		}

		private void Handle_lvPlzCity_SelectedIndexChanged(object sender, EventArgs e)
		{
			setGeocodeButtonText();
		}

		private void Handle_btnGeocodeLocation_Click(object sender, EventArgs e)
		{
			if (GeocodeClicked != null)
				GeocodeClicked(getSelectedPlzCity());
		}

		#region Helpers
		private void searchPlzInList(string plz)
		{
			// A result of -1 means no match. The previous selection then stays, but the button
			// text is still refreshed.
			int i = _importSettings.DataHandler.PreviousExecutionImportAdapter.FindBestMatch(plz, LayerImportMatching.FirstWordOnly);
			if (i != -1)
			{
				lvPlzCity.SelectedIndices.Add(i);
				lvPlzCity.EnsureVisible(i);
			}
			setGeocodeButtonText();
		}

		private void setGeocodeButtonText()
		{
			string plz = getSelectedPlzCity();
			if (plz == null)
				btnGeocodeLocation.Text = "";
			else
				btnGeocodeLocation.Text = QuickStartTools.GetLocalString("FixErrorsPlzMatching_btnGeocode_Text",
				                                                         plz);
		}

		internal string getSelectedPlzCity()
		{
			// Anything but exactly one selected row yields null. This blanks the button and is
			// passed unchanged to GeocodeClicked.
			if (lvPlzCity.SelectedIndices.Count != 1) return null;
			int i = lvPlzCity.SelectedIndices[0];
			// Reading an item in virtual mode goes through RetrieveVirtualItem. Text is the postal
			// code only.
			return lvPlzCity.Items[i].Text;
		}
		#endregion

		#region Events
		public event GeocodeClickedHandler GeocodeClicked;
		internal delegate void GeocodeClickedHandler(string plz);
		#endregion
	}
}
