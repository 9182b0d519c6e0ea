/*
 * A user control for picking a corrected address. It asks the first geocoder in the import
 * settings for the best postcode/city combinations for a search address and shows them in one
 * virtual list. For the selected combination, it fills a second virtual list with the best
 * matching streets. Selecting a row in either list refreshes the button caption, and clicking the
 * button raises GeocodeClicked with the selected street result. Initialize must run before
 * SetAddress, because every lookup and every street format goes through the stored settings.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.QuickStart
{
  internal partial class FixErrors_AddressesControl : UserControl
  {
    /// <summary>
    /// Raised only when a handler is attached; if no street row is selected, the handler receives a
    /// new, empty AddressGeocodeResult.
    /// </summary>
    public event GeocodeClickedHandler GeocodeClicked;
    internal delegate void GeoCodeAllPlzCityHandler(string sourcePlz, string sourceCity, AddressGeocodeResult agResult);
    internal delegate void GeocodeClickedHandler(AddressGeocodeResult agResult);

    private IImportSettings _importSettings;
    private ListViewItem _listViewItem_PlzCity;
    private ListViewItem _listViewItem_Street;
    /// <summary>
    /// Backing arrays for the two virtual lists: a row index is the array index, so each array and
    /// its list's VirtualListSize must be changed together.
    /// </summary>
    private PlzCityCombi[] _plzCityCombies;
    private AddressGeocodeResult[] _streets;
    private string _searchPlz;
    private string _searchCity;
    private string _searchStreet;


    #region Init

    public FixErrors_AddressesControl()
    {
      InitializeComponent();
      lvPlzCity.Items.Clear();
      lvStreets.Items.Clear();
      // In virtual mode the lists hold no items; each row is built on demand by the
      // RetrieveVirtualItem handlers below.
      lvPlzCity.VirtualMode = true;
      lvStreets.VirtualMode = true;

      this.lvPlzCity.RetrieveVirtualItem += new RetrieveVirtualItemEventHandler(Handle_lvPlzCity_RetrieveVirtualItem);
      this.lvPlzCity.SelectedIndexChanged += new EventHandler(Handle_lvPlzCity_SelectedIndexChanged);
      this.lvStreets.RetrieveVirtualItem += new RetrieveVirtualItemEventHandler(Handle_lvStreets_RetrieveVirtualItem);
      this.lvStreets.SelectedIndexChanged += new EventHandler(Handle_lvStreets_SelectedIndexChanged);
      this.btnGeocodeLocation.Click += new EventHandler(Handle_btnGeocodeLocation_Click);
    }

    public void Initialize(IImportSettings importSettings)
    {
      _importSettings = importSettings;
    }

    /// <summary>
    /// Each call replaces both lists with results for the new search terms.
    /// </summary>
    public void SetAddress(string plz, string city, string street)
    {
      _searchPlz = plz;
      _searchCity = city;
      _searchStreet = street;
      initAvailableAdresses();
    }

    /// <summary>
    /// Disabling the group box also disables the geocode button it contains.
    /// </summary>
    public void DisableAll()
    {
      lvPlzCity.Enabled = false;
      lvStreets.Enabled = false;
      grpAddressMatching.Enabled = false;
    }

    #endregion


    #region EventHandler

    private void Handle_lvPlzCity_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
    {
      // Each requested row gets an item of its own, as a list in virtual mode keeps the item it is
      // handed for a row.
      _listViewItem_PlzCity = new ListViewItem(new string[]{"",""});
      // Rows past the end of the array, or any row requested before a search, are shown blank
      // instead of throwing.
      if (_plzCityCombies == null || e.ItemIndex >= _plzCityCombies.Length)
      {
        _listViewItem_PlzCity.SubItems[0].Text = "";
        _listViewItem_PlzCity.SubItems[1].Text = "";
      }
      else 
      {
        _listViewItem_PlzCity.SubItems[0].Text = _plzCityCombies[e.ItemIndex].PostCode;
        _listViewItem_PlzCity.SubItems[1].Text = _plzCityCombies[e.ItemIndex].CityName;
      }
      e.Item = _listViewItem_PlzCity;
    }

    private void Handle_lvStreets_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
    {
      _listViewItem_Street = new ListViewItem("");
      if (_streets == null || e.ItemIndex >= _streets.Length)
      {
        _listViewItem_Street.SubItems[0].Text = "";
      }
      else
      {
        // Streets are formatted by the same geocoder method that builds the button caption, so the
        // list and the caption read alike.
        _listViewItem_Street.SubItems[0].Text = _importSettings.DataHandler.Geocoders[0].FormatStreetAddress(_streets[e.ItemIndex].Street, _streets[e.ItemIndex].HouseNumber);
      }
      e.Item = _listViewItem_Street;
    }

    /// <summary>
    /// A new postcode/city selection reloads the streets, which also selects the first street, and
    /// only then refreshes the caption.
    /// </summary>
    private void Handle_lvPlzCity_SelectedIndexChanged(object sender, EventArgs e)
    {
      initStreets();
      updateGeocodeButtonText();
    }

    private void Handle_lvStreets_SelectedIndexChanged(object sender, EventArgs e)
    {
      updateGeocodeButtonText();
    }

    private void Handle_btnGeocodeLocation_Click(object sender, EventArgs e)
    {
      if (GeocodeClicked != null)
        GeocodeClicked(getSelectedAddress());
    }

    #endregion


    #region methods

    internal void initAvailableAdresses()
    {
      // This is recorded before the list is replaced, because afterwards the old selection no
      // longer tells whether row 0 was already selected.
      bool selectFirst = false;
      if (lvPlzCity.SelectedIndices.Count == 1 && lvPlzCity.SelectedIndices[0] == 0)
        selectFirst = true;

      _plzCityCombies = _importSettings.DataHandler.Geocoders[0].GetBestPlzCityCombinations(_searchPlz, _searchCity);
      // With no combinations found, both lists are emptied and the button text is updated.
      if (_plzCityCombies == null) { lvPlzCity.VirtualListSize = 0; initStreets(); updateGeocodeButtonText(); return; }
      lvPlzCity.VirtualListSize = _plzCityCombies.Length;
      lvPlzCity.FindItemWithText("0000");
      // In virtual mode Items.Count equals VirtualListSize, so this selects the first combination
      // whenever the lookup found at least one.
      if (lvPlzCity.Items.Count > 0)
      {
        lvPlzCity.Focus();
        lvPlzCity.Items[0].Selected = true;
      }

      // Wenn die erste PLZ ausgewählt ist, muss der SelectedChanged-Event manuell ausgelst werden, da die Index-nderung nicht erkannt wird
      if (selectFirst)
        initStreets();

      updateGeocodeButtonText();
    }

    private void initStreets()
    {
      PlzCityCombi plzCityCombi = getSelectedPlzCity();
      // With no single selection, the street list is emptied, so getSelectedAddress falls back to
      // an empty result.
      if (plzCityCombi == null) { _streets = null; lvStreets.VirtualListSize = 0; return; }
      _streets = _importSettings.DataHandler.Geocoders[0].GetBestStreets(plzCityCombi, _searchStreet);
      lvStreets.VirtualListSize = _streets.Length;
      lvStreets.FindItemWithText("0000");
      if (lvStreets.Items.Count > 0)
        lvStreets.Items[0].Selected = true;
    }

    private void updateGeocodeButtonText()
    {
      // With no street selected, addr is a new empty result, so the caption is built from its
      // default field values.
      AddressGeocodeResult addr = getSelectedAddress();
      string streetAddress = _importSettings.DataHandler.Geocoders[0].FormatStreetAddress(addr.Street, addr.HouseNumber);

      // The localized format receives three arguments: postcode, city, and the formatted street
      // address.
      btnGeocodeLocation.Text = QuickStartTools.GetLocalString("FixErrorsAddresses_btnGeocode_Text",
                                                          addr.PostCode, addr.City, streetAddress);
    }

    internal PlzCityCombi getSelectedPlzCity()
    {
      // MultiSelect is off in the designer, so in practice this returns null only when nothing is
      // selected.
      if (lvPlzCity.SelectedIndices.Count != 1) return null;
      int selIndex = lvPlzCity.SelectedIndices[0];
      return _plzCityCombies[selIndex];
    }
    private AddressGeocodeResult getSelectedAddress()
    {
      // An empty result is returned instead of null, so the caption code and event handlers can
      // read its fields without checking.
      if (lvStreets.SelectedIndices.Count != 1) return new AddressGeocodeResult();
      int selIndex = lvStreets.SelectedIndices[0];
      return _streets[selIndex];
    }
    #endregion
  }

}
