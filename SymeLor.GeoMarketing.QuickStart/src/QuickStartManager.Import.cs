using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Gui;
using ImportTools = SymeLor.GeoMarketing.Api.Import.ImportTools;

namespace SymeLor.GeoMarketing.QuickStart {
    /// <summary>
    /// The import tasks (visualize and update locations) and what they share: the text
    /// encodings offered and the countries of the background projects.
    /// </summary>
    internal partial class QuickStartManager {
        private static Encoding[] _encodings = null;
        private Collection<CountryInfo> _countryInfos = null;

        #region tasks

        public static void ExecTask_VisualizeLocations() {
            frmTaskVisualizeLocations frm = new frmTaskVisualizeLocations();
            frm.StartPosition = FormStartPosition.CenterParent;
            frm.ShowDialog(GuiComponentAccessor.Instance.MdiParent);
            frm.Dispose();
        }

        public static void ExecTask_UpdateLocations() {
            frmTaskUpdateLocations frm = new frmTaskUpdateLocations();
            frm.StartPosition = FormStartPosition.CenterParent;
            frm.ShowDialog(GuiComponentAccessor.Instance.MdiParent);
            frm.Dispose();
        }

        #endregion

        /// <summary>
        /// The encodings a text source may be read in; the last one (Western European, Windows)
        /// is the default.
        /// </summary>
        public static Encoding[] Encodings {
            get {
                if (_encodings == null) {
                    int[] codePages = new int[] { 1256, 1257, 28592, 1250, 936, 950, 20866, 1251, 863, 1253, 1255, 861, 932, 949, 28605, 865, 437, 858, 860, 874, 1254, 65000, 65001, 1200, 1201, 20127, 1258, 850, 28591, 1252 };
                    Encoding[] encodings = new Encoding[codePages.Length];
                    for (int i = 0; i < codePages.Length; i++)
                        encodings[i] = Encoding.GetEncoding(codePages[i]);
                    _encodings = encodings;
                }
                return _encodings;
            }
        }

        /// <summary>
        /// One entry per available background project, with its geocoder, its default layers and
        /// its post code layer.
        /// </summary>
        public static Collection<CountryInfo> CountryInfos {
            get {
                if (_instance._countryInfos == null) {
                    Collection<CountryInfo> countryInfos = new Collection<CountryInfo>();
                    IAddressLocator[] geocoders = RegioApplication.IsGeocoderPresent ? RegioApplication.GeocoderApi.GetAvailableGeocoders() : new IAddressLocator[0];
                    foreach (BackgroundProject backgroundProject in RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects) {
                        CountryInfo countryInfo = new CountryInfo(backgroundProject, backgroundProject.CountryCode);
                        IAddressLocator geocoder = null;
                        foreach (IAddressLocator locator in geocoders) {
                            if (locator.CountryCode == backgroundProject.CountryCode) {
                                geocoder = locator;
                                break;
                            }
                        }
                        Layer[] defaultLayers = backgroundProject.GetDefaultLayers();
                        countryInfo.Init(geocoder, ImportTools.GetPostcodeLayer(defaultLayers), defaultLayers);
                        countryInfos.Add(countryInfo);
                    }
                    _instance._countryInfos = countryInfos;
                }
                return _instance._countryInfos;
            }
        }

        /// <summary>
        /// The country of the first background project that has a geocoder, else of the first
        /// background project; null without background projects.
        /// </summary>
        public static CountryInfo DefaultCountryInfo {
            get {
                foreach (CountryInfo countryInfo in CountryInfos) {
                    if (countryInfo.GeoCoder != null)
                        return countryInfo;
                }
                return (CountryInfos.Count > 0) ? CountryInfos[0] : null;
            }
        }

        /// <summary>
        /// The layer an import of the file goes to: named like the file without its path and
        /// extension.
        /// </summary>
        public static string CreateDefaultTargetLayerName(string fileName) {
            return Path.GetFileNameWithoutExtension(fileName);
        }
    }
}
