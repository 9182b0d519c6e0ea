/*
 * Keeps a culture identifier string alongside the CultureInfo built from it, and displays the
 * culture's native name.
 */
using System.Globalization;

namespace SymeLor.GeoMarketing.Gui
{
    class CultureInfoWrapper
    {
        private CultureInfo _Culture;
        private string _CultureString;
        public string CultureString
        {
            get { return _CultureString; }
        }

        public CultureInfoWrapper(string culture)
        {
            _CultureString = culture;
            // An unrecognised culture name throws here, so no wrapper is created for it.
            _Culture = new CultureInfo(culture);
        }

        public override string ToString()
        {
            return _Culture.NativeName;
        }
    }
}
