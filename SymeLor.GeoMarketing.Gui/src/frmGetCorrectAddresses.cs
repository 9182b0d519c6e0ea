/*
 * Reads street, postcode and city from one sheet row and asks the geocoder in two steps: first for
 * the best postcode and city pairs, then, for each pair, for the best streets. Every street result
 * is listed in the geocoder's own format. Initialize fills the list and remembers the sheet and
 * row; OK or a double click writes the chosen result back, and Cancel leaves the row untouched.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Offers the addresses the geocoder finds for a row of frmShowDataset that an address
    /// geocoding could not place. The error table of an address geocoding starts with street,
    /// postcode and city; the chosen address is written back into those cells of the row.
    /// </summary>
    internal class frmGetCorrectAddresses : DefaultModalFormBase
    {
        private const int STREETCOLUMN = 0;
        private const int ZIPCOLUMN = 1;
        private const int CITYCOLUMN = 2;

        private ListBox lbAddresses;
        private Button btnOK;
        private Button btnCancel;

        private FarPoint.Win.Spread.SheetView _Sheet;
        private int _Row;
        /// <summary>
        /// Kept in list order, so list item i is the formatted text of _Results[i]; btnOK_Click
        /// relies on this to map the selected index back to a result. Both are only appended to, so
        /// Initialize is meant to run once per dialog.
        /// </summary>
        private List<AddressGeocodeResult> _Results = new List<AddressGeocodeResult>();

        public frmGetCorrectAddresses()
        {
            lbAddresses = new ListBox();
            btnOK = new Button();
            btnCancel = new Button();
            lbAddresses.SetBounds(8, 8, 420, 220);
            lbAddresses.DoubleClick += new EventHandler(lbAddresses_DoubleClick);
            btnOK.SetBounds(272, 236, 75, 23);
            btnOK.Text = GuiManager.StringTable.Get("OK");
            btnOK.Click += new EventHandler(btnOK_Click);
            btnCancel.SetBounds(353, 236, 75, 23);
            btnCancel.Text = GuiManager.StringTable.Get("Cancel");
            btnCancel.DialogResult = DialogResult.Cancel;
            ClientSize = new System.Drawing.Size(436, 267);
            Controls.Add(lbAddresses);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Text = GuiManager.StringTable.Get("GetCorrectAddressesCaption");
        }

        /// <summary>Lists the addresses for the street, postcode and city of the given row.</summary>
        public void Initialize(frmShowDataset owner, FarPoint.Win.Spread.SheetView sheet, IAddressLocator geocoder,
                               Layer geocodeLayer, DataHandler dataHandler, ImportAdapter importAdapter, int row)
        {
            _Sheet = sheet;
            _Row = row;
            string street = sheet.Cells[row, STREETCOLUMN].Text;
            string zip = sheet.Cells[row, ZIPCOLUMN].Text;
            string city = sheet.Cells[row, CITYCOLUMN].Text;
            foreach (PlzCityCombi combi in geocoder.GetBestPlzCityCombinations(zip, city))
            {
                foreach (AddressGeocodeResult result in geocoder.GetBestStreets(combi, street))
                {
                    _Results.Add(result);
                    lbAddresses.Items.Add(geocoder.FormatAddress(result));
                }
            }
            // Preselects the first result so OK works at once. With no results the index stays -1,
            // and OK then returns without closing.
            if (lbAddresses.Items.Count > 0)
                lbAddresses.SelectedIndex = 0;
        }

        private void lbAddresses_DoubleClick(object sender, EventArgs e)
        {
            btnOK_Click(sender, e);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (lbAddresses.SelectedIndex < 0)
                return;
            AddressGeocodeResult result = _Results[lbAddresses.SelectedIndex];
            string street = result.Street;
            // Joins the house number to the street: street "Main Street" and number "12" give
            // "Main Street 12". Without a number the street stands alone.
            if (!String.IsNullOrEmpty(result.HouseNumber))
                street += " " + result.HouseNumber;
            _Sheet.Cells[_Row, STREETCOLUMN].Value = street;
            _Sheet.Cells[_Row, ZIPCOLUMN].Value = result.PostCode;
            _Sheet.Cells[_Row, CITYCOLUMN].Value = result.City;
            // btnOK has no DialogResult of its own, so the result is set here before Close. A
            // double click reaches this point through the same method.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
