/*
 * Lets the user choose a replacement address for an import record from two linked virtual lists,
 * or choose a position on a map instead. SetAddress stores the search postcode, city and street
 * and asks the geocoder API for the best postcode/city combinations. Selecting a combination fills
 * the street list from the locator registered for that combination's country. getSelectedAddress
 * resolves the current choice, preferring a map position in _ResultFromMap over the street
 * selection; that choice drives the button text and the GeocodeClicked event. Initialize must run
 * before SetAddress or the map button, because both read the handler it stores.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    internal partial class FixErrors_AddressesControl : UserControl
    {
        internal delegate void GeoCodeAllPlzCityHandler(string sourcePlz, string sourceCity, AddressGeocodeResult agResult);
        internal delegate void GeocodeClickedHandler(AddressGeocodeResult agResult);
        /// <summary>
        /// Raised with the chosen address when the geocode button is clicked, but only when that
        /// choice has a non-null country.
        /// </summary>
        public event GeocodeClickedHandler GeocodeClicked;

        private DynamicImportHandler _DataHandler;

        // Timer used to work around the problem that after the drag&drop resizing of the form,
        // the scroll bar in the streets list does not resize way fast enough.
        private Timer _DragTimer = new Timer();

        /// <summary>
        /// One item per list is shared by every virtual row; the retrieve handlers rewrite its text
        /// on each request instead of creating new items.
        /// </summary>
        private ListViewItem _listViewItem_PlzCity;
        private ListViewItem _listViewItem_Street;

        /// <summary>
        /// These arrays back the two virtual lists, and a list's selected index is used directly as
        /// an index into its array.
        /// </summary>
        private PlzCityCombi[] _plzCityCombies;
        private AddressGeocodeResult[] _streets;

        private string _searchPlz;
        private string _searchCity;
        private string _searchStreet;

        /// <summary>
        /// Holds a position chosen on the map. While it has a value it overrides the street
        /// selection, and any list selection change or a new SetAddress clears it.
        /// </summary>
        private AddressGeocodeResult? _ResultFromMap = null;


        /// <summary>
        /// Locators are keyed by country code. Lookups use the indexer, so a result whose country
        /// has no entry throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, IAddressLocator> _Geocoders = new Dictionary<string, IAddressLocator>();

        public FixErrors_AddressesControl()
        {
            InitializeComponent();

            // The timer is restarted on each layout of the street list, so it ticks once 500 ms
            // after the last layout.
            _DragTimer.Interval = 500;
            _DragTimer.Tick += new EventHandler(Handle_DragTimer_Tick);
            
            lvPlzCity.Items.Clear();
            lvStreets.Items.Clear();

            // In virtual mode the lists hold no items of their own: rows come from the
            // RetrieveVirtualItem handlers and the row count from VirtualListSize.
            lvPlzCity.VirtualMode = true;
            lvStreets.VirtualMode = true;

            _listViewItem_PlzCity = new ListViewItem(new string[]{"", ""});
            _listViewItem_Street = new ListViewItem("");

            lvPlzCity.RetrieveVirtualItem += new RetrieveVirtualItemEventHandler(Handle_lvPlzCity_RetrieveVirtualItem);
            lvPlzCity.SelectedIndexChanged += new EventHandler(Handle_lvPlzCity_SelectedIndexChanged);

            lvStreets.RetrieveVirtualItem += new RetrieveVirtualItemEventHandler(Handle_lvStreets_RetrieveVirtualItem);
            lvStreets.SelectedIndexChanged += new EventHandler(Handle_lvStreets_SelectedIndexChanged);

            btnGeocodeLocation.Click += new EventHandler(Handle_btnGeocodeLocation_Click);

            // Any failure while loading the locators is swallowed. _Geocoders then keeps whatever
            // dictionary it held at that moment, which may be empty or partly filled.
            try
            {
                if (GuiComponentAccessor.Instance.RegioApplication.IsGeocoderPresent)
                {
                    IAddressLocator[] geocoders = GuiComponentAccessor.Instance.RegioApplication.GeocoderApi.GetAvailableGeocoders();
                    _Geocoders = new Dictionary<string, IAddressLocator>();
                    foreach( IAddressLocator locator in geocoders )
                    {
                        // When two locators share a country code, the later one replaces the
                        // earlier one.
                        _Geocoders[ locator.CountryCode ] = locator;
                    }
                    
                }
                else
                {
                    _Geocoders = new Dictionary<string, IAddressLocator>();
                }
            }
            catch
            {
            }
        }

        public void Initialize(DynamicImportHandler dataHandler)
        {
            _DataHandler = dataHandler;
            btnGeocodeLocation.Text = GuiManager.StringTable.Get("DynamicImportWizard_NoValueChosen");
        }

        public void SetAddress(string plz, string city, string street)
        { 
            _searchPlz = plz;
            _searchCity = city;
            _searchStreet = street;
            // Rebuilds both lists from the new search terms.
            initAvailableAdresses();
        }

        public void DisableAll()
        {
            lvPlzCity.Enabled = false;
            lvStreets.Enabled = false;
            grpAddressMatching.Enabled = false;
        }

        private void Handle_lvPlzCity_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            // Blank text is supplied when no data is loaded or the index is past the end of the
            // array, so the list can still draw the row.
            if ((_plzCityCombies == null) || (e.ItemIndex >= _plzCityCombies.Length))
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
            if ((_streets == null) || (e.ItemIndex >= _streets.Length))
            {
                _listViewItem_Street.SubItems[0].Text = "";
            }
            else
            {

                // The street is formatted by the locator of that result's own country.
                _listViewItem_Street.SubItems[0].Text = _Geocoders[_streets[e.ItemIndex].Country].FormatStreetAddress(_streets[e.ItemIndex].Street, _streets[e.ItemIndex].HouseNumber);
            }

            e.Item = _listViewItem_Street;
        }

        private void Handle_lvPlzCity_SelectedIndexChanged(object sender, EventArgs e)
        {
            _ResultFromMap = null;
            // Reloads streets for the newly selected combination; when there is no single
            // selection, the street list is simply emptied.
            initStreets();
            updateGeocodeButtonText();
        }

        private void Handle_lvStreets_SelectedIndexChanged(object sender, EventArgs e)
        {
            _ResultFromMap = null; // remove the selection from the map
            updateGeocodeButtonText();
        }

        private void Handle_btnGeocodeLocation_Click(object sender, EventArgs e)
        {
            // A click needs either a map position or exactly one selected street. Otherwise a hint
            // is shown and no event is raised.
            if((!_ResultFromMap.HasValue) && (lvStreets.SelectedIndices.Count != 1))
            {
                GuiMessages.ShowHint(GuiManager.StringTable.Get("Import_FixErrors_NoLocationSelected"));
                return;
            }
            if (GeocodeClicked != null)
            {
                if (getSelectedAddress().Country != null)
                {
                    GeocodeClicked(getSelectedAddress());
                }
            }
        }

        internal void initAvailableAdresses()
        {
            _ResultFromMap = null;

            bool plzWasSelected = false;
            // Only a selection of exactly the first row is remembered, because the first row is
            // the one selected again below.
            if ((lvPlzCity.SelectedIndices.Count == 1) && (lvPlzCity.SelectedIndices[0] == 0))
            {
                plzWasSelected = true;
            }

            // 0.) reset
            lvPlzCity.VirtualListSize = 0;
            lvPlzCity.FindItemWithText("0000");

            _plzCityCombies = GuiComponentAccessor.Instance.RegioApplication.GeocoderApi.GetBestPlzCityCombinations(_DataHandler.FirstPointConfiguration.Geocoders, _searchPlz, _searchCity);

            // no result at all => no more streets => but update the text of the "set address from view" button anyway!
            if (_plzCityCombies == null)
            {
                initStreets();
                updateGeocodeButtonText();
                return;
            }

            lvPlzCity.VirtualListSize = _plzCityCombies.Length;
            lvPlzCity.FindItemWithText("0000");
            lvPlzCity.Refresh();    // see documentation of ListView

            // In virtual mode Items.Count equals VirtualListSize, so this is false when the API
            // returns an empty array. Example: three combinations give a list size of 3, with row
            // 0 selected and scrolled into view.
            if (lvPlzCity.Items.Count > 0)
            {
                lvPlzCity.Focus();
                lvPlzCity.Items[0].Selected = true;
                lvPlzCity.EnsureVisible(0);
            }

            // NOTE: the streets have to be initialized manually, since the first item in the list of plz/city combies
            // might already have been selected, so selecting it again raises no change event.
            if (plzWasSelected)
            {
                initStreets();
            }

            updateGeocodeButtonText();
        }

        private void initStreets()
        {
            // The street list is emptied first, so the early return below leaves it blank.
            lvStreets.VirtualListSize = 0;
            lvStreets.FindItemWithText("0000");

            PlzCityCombi plzCity = getSelectedPlzCity();
            if (plzCity == null)
            {
                return; // no selected plzCity
            }

            // Streets come from the locator for the selected combination's country, searched with
            // the stored street text.
            _streets = _Geocoders[plzCity.Country].GetBestStreets(plzCity, _searchStreet);

            lvStreets.VirtualListSize = _streets.Length;
            lvStreets.FindItemWithText("0000");

            if (lvStreets.Items.Count > 0)
            {
                // Selecting the first street raises the street selection handler, which clears any
                // map position and updates the button text.
                lvStreets.Items[0].Selected = true;
                lvStreets.EnsureVisible(0);
            }
        }


        private void updateGeocodeButtonText()
        {
            AddressGeocodeResult selectedAddress = getSelectedAddress();
            // A null country is treated as no choice. That is what getSelectedAddress produces
            // when nothing is selected, since it then returns a default-constructed result.
            if (selectedAddress.Country != null)
            {
                string street = _Geocoders[selectedAddress.Country].FormatStreetAddress(selectedAddress.Street, selectedAddress.HouseNumber);
                string city = _Geocoders[selectedAddress.Country].FormatCityAddress(selectedAddress.PostCode, selectedAddress.City, selectedAddress.District);
                // When both formatted parts are empty, the placeholder text is shown instead of a
                // blank address.
                if ((street == "") && (city == ""))
                {
                    btnGeocodeLocation.Text = GuiManager.StringTable.Get("DynamicImportWizard_NoValueChosen");
                }
                else
                {
                    btnGeocodeLocation.Text = GuiManager.StringTable.Get("FixErrorsAddresses_btnGeocode_Text", city, street);
                }
            }
            else
            {
                btnGeocodeLocation.Text = GuiManager.StringTable.Get("DynamicImportWizard_NoValueChosen");
            }
        }

        internal PlzCityCombi getSelectedPlzCity()
        {
            // Returns null unless exactly one row is selected.
            if (lvPlzCity.SelectedIndices.Count != 1)
            {
                return null;
            }
            int index = lvPlzCity.SelectedIndices[0];
            return _plzCityCombies[index];
        }

        private AddressGeocodeResult getSelectedAddress()
        {
            // The order of precedence is the map position first, then a single selected street,
            // and otherwise a default-constructed result.
            if (_ResultFromMap != null)
            {
                return (AddressGeocodeResult)_ResultFromMap;
            }
            if (lvStreets.SelectedIndices.Count != 1)
            {
                return new AddressGeocodeResult();
            }
            int index = lvStreets.SelectedIndices[0];
            return (AddressGeocodeResult)_streets[index];
        }

        private void ultraButton1_Click(object sender, EventArgs e)
        {
            // The previous click marker is removed before the dialog opens. The map is initialized
            // only once, with the handler's default scale and centre.
            _DataHandler.FrmSelectFromMap.RemoveClickLayer();
            if (!_DataHandler.FrmSelectFromMap.MapInitialized)
            {
                Point mapCenter;
                float scale = _DataHandler.GetDefaultMapScale(out mapCenter);
                _DataHandler.FrmSelectFromMap.Initialize(scale, mapCenter);
            }
            if (_DataHandler.FrmSelectFromMap.ShowDialog(ParentForm) == DialogResult.OK)
            {
                Point pos = _DataHandler.FrmSelectFromMap.SelectedPosition;
                // store for use when the user indeed chooses to "use electronic map"
                _ResultFromMap = new AddressGeocodeResult(GuiManager.StringTable.Get("ManuallySelectedCity"), 100, pos, "", GuiManager.StringTable.Get("ManuallySelectedPostcode"), GuiManager.StringTable.Get("ManuallySelectedStreet"), 100, 100, "");

                // set the text of selected coordinates on the button
                string longitude = (pos.X / 1000000.0).ToString();
                // Map positions are integers scaled by one million, so Y = 48100000 gives 48.1.
                // ToString uses the current culture, so the separator may be a comma. Latitude
                // goes first in the formatted text, and the next list selection change replaces
                // this text.
                string latitude = (pos.Y / 1000000.0).ToString();
                btnGeocodeLocation.Text = GuiManager.StringTable.Get("FixErrorsPositionChosen_btnGeocode_Text", latitude, longitude);
            }
        }
        private void Handle_DragTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (lvStreets.Columns.Count > 0)
                {
                    lvStreets.SuspendLayout();
                    // The column width is the list width minus two borders, the vertical scroll
                    // bar and 6 pixels. For example, a 300-pixel list with 1-pixel borders and a
                    // 17-pixel scroll bar gives a 275-pixel column.
                    lvStreets.Columns[0].Width = lvStreets.Width - 2 * SystemInformation.BorderSize.Width - SystemInformation.VerticalScrollBarWidth - 6;
                    lvStreets.ResumeLayout();
                }
            }
            finally
            {
                // Stopping in finally means each start yields at most one tick, even if the resize
                // throws.
                _DragTimer.Stop();
            }
        }

        private void lvStreets_Layout(object sender, LayoutEventArgs e)
        {
            // Stopping and then starting resets the countdown, so a run of layout events during a
            // drag leads to a single resize 500 ms after the last one.
            _DragTimer.Stop();
            _DragTimer.Start();
        }
    }
}
