/*
 * Looks up localized strings from a ResourceManager in one culture shared by all instances. Before
 * each lookup it sets the calling thread's UI culture, which GetString uses when no culture is
 * passed.
 */
using System.Text;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Globalization;

namespace SymeLor.GeoMarketing.Shared
{
    public class StringTable
    {
        static private CultureInfo _uiCulture = null;
        private ResourceManager _rm;

        /// <summary>
        /// The culture is built once from AppConfig.Culture; if that throws, the current UI culture
        /// is cached instead and never retried.
        /// </summary>
        private static void SetThreadLanguage()
        {
            if (_uiCulture == null)
            {
                try
                {
                    _uiCulture = new CultureInfo(AppConfig.Culture);
                }
                catch
                {
                    _uiCulture = CultureInfo.CurrentUICulture;
                }
            }
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
        }

        public StringTable(string baseName, Assembly assembly)
        {
            _rm = new ResourceManager(baseName, assembly);
        }

        /// <summary>
        /// A null key gives an empty string, and a missing key returns the key unformatted. Since
        /// args is params, Get(key) passes an empty array, not null, so the text still goes through
        /// string.Format.
        /// </summary>
        public string Get(string key, params object[] args)
        {
            if (key == null)
                return "";
            SetThreadLanguage();

            string localizedText = _rm.GetString(key);
            if (localizedText == null)
            {
                return key;
            }
            if (args == null)
                return localizedText;
            else
                return string.Format(localizedText, args);
        }

        public bool Contains(string key)
        {
            SetThreadLanguage();
            return _rm.GetString(key) != null;
        }

    }
}
