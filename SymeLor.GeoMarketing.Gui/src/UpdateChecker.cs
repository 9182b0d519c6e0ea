/*
 * Reads a version list from AppConfig.UpdateUrl, one line per release, and keeps the highest
 * release newer than the running entry assembly. Releases are sorted into same-major updates and
 * different-major upgrades. The constructor seeds both candidates with the current version, the
 * skin's version name and null addresses, so UpdatePossible and UpgradePossible stay false until
 * DoCheck finds a newer line. Bad lines are skipped, but a failed download throws out of DoCheck.
 */
using System;
using System.Net;
using System.Reflection;
using System.IO;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    class UpdateChecker
    {
        System.Version _currentVersion;
        System.Version _internalUpdateVersion;
        string _externalUpdateVersion;
        Uri _updateUri;
        System.Version _internalUpgradeVersion;
        string _externalUpgradeVersion;
        Uri _upgradeUri;


        public UpdateChecker()
        {
            _currentVersion = Assembly.GetEntryAssembly().GetName().Version;
            // Starting each candidate at the current version means only strictly newer lines
            // replace it, and the Possible properties read false until one does.
            _internalUpdateVersion = (Version)_currentVersion.Clone();
            _internalUpgradeVersion = (Version)_currentVersion.Clone();
            _externalUpdateVersion = _externalUpgradeVersion = Skin.Instance.GetVersionName();
            _updateUri = null;
            _upgradeUri = null;
        }

        public void DoCheck()
        {
            using (WebClient wc = new WebClient())
            {
                using (Stream st = wc.OpenRead(AppConfig.UpdateUrl))
                {
                    using (StreamReader sr = new StreamReader(st))
                    {

                        string entry = sr.ReadLine();
                        while (entry != null)
                        {
                            try
                            {
                                // A count of three keeps any inner spaces in the last field: the
                                // line "2.1 addr Spring Release" gives "2.1", "addr" and "Spring
                                // Release". A line with fewer than three fields is ignored.
                                string[] tmp = entry.Split(new char[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                                if (tmp.Length == 3)
                                {
                                    // Unparsable version text throws here and is swallowed by the
                                    // empty catch below, so that line is skipped.
                                    Version v = new Version(tmp[0]);

                                    if (v.CompareTo(_currentVersion) > 0)
                                    {

                                        // Because v is already newer, a different major number
                                        // here can only be a higher one.
                                        if (v.Major != _currentVersion.Major)
                                        {
                                            //Upgrade
                                            if (v.CompareTo(_internalUpgradeVersion) > 0)
                                            {
                                                // The Uri is built before anything is stored, so a
                                                // bad address throws and leaves the older
                                                // candidate's version, address and name in place.
                                                Uri upgradeUri = new Uri( tmp[1] );
                                                _internalUpgradeVersion = v;
                                                _upgradeUri = upgradeUri;
                                                _externalUpgradeVersion = tmp[2];
                                            }
                                        }
                                        else
                                        {
                                            //Update
                                            if (v.CompareTo(_internalUpdateVersion) > 0)
                                            {
                                                Uri updateUri = new Uri( tmp[1] );
                                                _internalUpdateVersion = v;
                                                _updateUri = updateUri;
                                                _externalUpdateVersion = tmp[2];
                                            }
                                        }

                                    }
                                }
                            }
                            catch { }

                            // Reading goes on after a caught error, so one bad line does not stop
                            // later lines from being considered.
                            entry = sr.ReadLine();
                        }
                    }
                }
            }
        }

        public System.Version CurrentVersion
        {
            get { return _currentVersion; }
        }


        #region Update
        public bool UpdatePossible
        {
            // Becomes true only after DoCheck has stored a newer same-major version.
            get { return _internalUpdateVersion.CompareTo(_currentVersion) > 0; }
        }

        public System.Version InternalUpdateVersion
        {
            get { return _internalUpdateVersion; }
        }

        public string ExternalUpdateVersion
        {
            get { return _externalUpdateVersion; }
        }

        public Uri UpdateUri
        {
            // Stays null unless DoCheck accepted an update line.
            get { return _updateUri; }
        }
        #endregion
        #region Upgrade
        public bool UpgradePossible
        {
            get { return _internalUpgradeVersion.CompareTo(_currentVersion) > 0; }
        }

        public System.Version InternalUpgradeVersion
        {
            get { return _internalUpgradeVersion; }
        }

        public string ExternalUpgradeVersion
        {
            // Until an upgrade is found, this holds the skin's version name set in the
            // constructor.
            get { return _externalUpgradeVersion; }
        }

        public Uri UpgradeUri
        {
            get { return _upgradeUri; }
        }
        #endregion
    }
}
