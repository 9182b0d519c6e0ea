/*
 * Shows an import record's longitude and latitude on a button and raises GeocodeClicked with them
 * when the button is clicked. SetCoordinates validates the two strings and stores them. The map
 * button goes through the same method with a position picked on the map, so every value that is
 * passed on has passed that check. Initialize must be called before the map button is used,
 * because that button reads the handler's map form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;
using System.Globalization;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    internal partial class FixErrors_CoordinatesControl : UserControl
    {
        /// <summary>
        /// Arguments come in longitude, latitude order.
        /// </summary>
        internal delegate void GeocodeClickedHandler(string longtitude, string latitude);
        public event GeocodeClickedHandler GeocodeClicked;

        /// <summary>
        /// The last values accepted by SetCoordinates, kept as their original text; both are null
        /// until it is first called.
        /// </summary>
        string _longtitude;
        string _latitude;

        private DynamicImportHandler _DataHandler;
        
        public FixErrors_CoordinatesControl()
        {
            InitializeComponent();

            btnGeocodeLocation.Click += new EventHandler(Handle_btnGeocodeLocation_Click);
        }

        public void Initialize(DynamicImportHandler dataHandler)
        {
            _DataHandler = dataHandler;
        }

        public void SetCoordinates(string longtitude, string latitude)
        {
            double dummy;
            // Each value is parsed with the current culture and replaced by "0" when it does not
            // parse or lies outside its range: -180 to 180 for longitude and -90 to 90 for
            // latitude, bounds included. Example: "200" and "abc" both become "0", while "12.5" is
            // kept exactly as written.
            if (double.TryParse(longtitude, out dummy))
            {
                if ((dummy < -180.0) || (dummy > +180.0))
                {
                    longtitude = "0";
                }
            }
            else
            {
                longtitude = "0";
            }
            
            if (double.TryParse(latitude, out dummy))
            {
                if ((dummy < -90.0) || (dummy > +90.0))
                {
                    latitude = "0";
                }
            }
            else
            {
                latitude = "0";
            }

            _longtitude = longtitude;
            _latitude = latitude;
            // The button shows the stored strings, not a reformatted number.
            btnGeocodeLocation.Text = GuiManager.StringTable.Get("FixErrorsCoordinates_btnGeocode_Text", longtitude, latitude);
        }

        public void DisableAll()
        {
            grpCoordinates.Enabled = false;
        }

        private void Handle_btnGeocodeLocation_Click(object sender, EventArgs e)
        {
            // No event is raised when no handler is attached.
            if (GeocodeClicked != null)
            {
                GeocodeClicked(_longtitude, _latitude);
            }
        }

        private bool ConvertStringsToFloatCoordinates(string strLongtitude, string strLatitude, out float fltLongtitude, out float fltLatitude)
        {
            double dblLongtitude;
            double dblLatitude;
            
            bool boLongtitude = false;
            bool boLatitude = false;

            fltLongtitude = 0;
            fltLatitude = 0;

            if(Double.TryParse(
                strLongtitude, 
                System.Globalization.NumberStyles.Float, 
                System.Globalization.CultureInfo.CurrentCulture.NumberFormat, 
                out dblLongtitude)
                &&
                (dblLongtitude >= -180.0) 
                &&
                (dblLongtitude <= 180.0))
            {
                fltLongtitude = (float)dblLongtitude;
                boLongtitude = true;
            }
            if (Double.TryParse(
                strLatitude,
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.CurrentCulture.NumberFormat,
                out dblLatitude)
                &&
                (dblLatitude >= -90.0)
                &&
                (dblLatitude <= 90.0))
            {
                fltLatitude = (float)dblLatitude;
                boLatitude = true;
            }
            return (boLongtitude && boLatitude);
        }

        private void ultraButton1_Click(object sender, EventArgs e)
        {
            // The old click marker is removed first, and the map is initialized only on first use,
            // with the handler's default scale and centre.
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

                // Map positions are integers scaled by one million, so X = 8400000 gives 8.4. The
                // current-culture text is then checked by SetCoordinates, so X = 181000000 gives
                // 181 and becomes "0".
                string longitude = (pos.X / 1000000.0).ToString();
                string latitude = (pos.Y / 1000000.0).ToString();
                SetCoordinates(longitude, latitude);
            }
        }
    }
}
