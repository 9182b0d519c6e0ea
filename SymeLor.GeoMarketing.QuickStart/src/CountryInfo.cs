using System;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;

namespace SymeLor.GeoMarketing.QuickStart
{
    /// <summary>
    /// gibt Auskunft über aktuell geladene Datensätze wie z.B. Länderprojekt, GeoCoder oder z.B. PLZ-Schlüsselzahlen
    /// </summary>
    public class CountryInfo
    {
        /// <summary>
        /// _geoCoder, _defaultLayers and _defMatchPostcodeLayer stay null until Init is called;
        /// only the background project and country code are set by the constructor.
        /// </summary>
        private BackgroundProject _backgroundProject;
        private IAddressLocator _geoCoder;
        private Layer[] _defaultLayers;
        private Layer _defMatchPostcodeLayer;
        private string _countryCode = "";

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="backgroundProject"></param>
        /// <param name="countryCode"></param>
        public CountryInfo(BackgroundProject backgroundProject, string countryCode)
        {
            this._backgroundProject = backgroundProject;
            this._countryCode = countryCode;

        }

        /// <summary>
        /// Gets the geo coder.
        /// </summary>
        /// <value>
        /// The geo coder.
        /// </value>
        public IAddressLocator GeoCoder
        {
            get
            {
                return _geoCoder;
            }
        }

        /// <summary>
        /// Gets the background project.
        /// </summary>
        /// <value>
        /// The background project.
        /// </value>
        public BackgroundProject BackgroundProject
        {
            get
            {
                return _backgroundProject;
            }
        }

        /// <summary>
        /// Gets the match post code layer.
        /// </summary>
        /// <value>
        /// The match post code layer.
        /// </value>
        public Layer MatchPostCodeLayer
        {
            get
            {
                return _defMatchPostcodeLayer;
            }
        }

        /// <summary>
        /// Gets the default layers.
        /// </summary>
        /// <value>
        /// The default layers.
        /// </value>
        public Layer[] DefaultLayers
        {
            get
            {
                return _defaultLayers;
            }
        }

        /// <summary>
        /// Gets the country code.
        /// </summary>
        /// <value>
        /// The country code.
        /// </value>
        public string CountryCode
        {
            get
            {
                return this._countryCode;
            }
        }

        /// <summary>
        /// Gets the name of the country.
        /// </summary>
        /// <value>
        /// The name of the country.
        /// </value>
        public string CountryName
        {
            get
            {
                // Without a geocoder the name comes from the background project: the
                // "ProjectTitle" metadata entry if present, otherwise the project file name
                // without extension, e.g. a project named "de.prj" gives "de".
                if (_geoCoder == null)
                {
                    // Needs a non-null background project passed to the constructor; this branch
                    // dereferences it with no null check.
                    if (_backgroundProject.InternalProject.Metadata.ContainsKey("ProjectTitle"))
                    {
                        return _backgroundProject.InternalProject.Metadata["ProjectTitle"];
                    }
                    else
                    {
                        return System.IO.Path.GetFileNameWithoutExtension(_backgroundProject.InternalProject.Name);
                    }
                }
                else
                    return _geoCoder.Name;

            }
        }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            // The name is worked out on each call, so the text shown for this object changes after
            // Init supplies a geocoder.
            return this.CountryName;
        }

        /// <summary>
        /// Inits the specified geo coder.
        /// </summary>
        /// <param name="geoCoder">The geo coder.</param>
        /// <param name="defMatchPlzLayer">The def match PLZ layer.</param>
        /// <param name="defLayers">The def layers.</param>
        internal void Init(IAddressLocator geoCoder, Layer defMatchPlzLayer, Layer[] defLayers)
        {
            this._geoCoder = geoCoder;
            this._defaultLayers = defLayers;
            this._defMatchPostcodeLayer = defMatchPlzLayer;

        }
    }
}
