using System;

// LicenseManager stands in SymeLor.GeoMarketing rather than in .Shared: its callers also import
// System.ComponentModel, whose LicenseManager would otherwise make the name ambiguous.
namespace SymeLor.GeoMarketing
{
    /// <summary>
    /// The licence check. There is no licence server and no licence key here: every licence,
    /// the installed one (null) or a file given, is refused, so every licensed feature is off.
    /// </summary>
    public static class LicenseManager
    {
        public static LicenseData CheckLicense(string licenseFile)
        {
            return new LicenseData(LicenseStatus.Unknown, DateTime.MinValue);
        }
    }

    /// <summary>
    /// The result of a licence check: its status and the day it expires.
    /// </summary>
    public class LicenseData
    {
        private readonly LicenseStatus _status;
        private readonly DateTime _expires;

        public LicenseData(LicenseStatus status, DateTime expires)
        {
            _status = status;
            _expires = expires;
        }

        public LicenseStatus Status
        {
            get { return _status; }
        }

        public DateTime Expires
        {
            get { return _expires; }
        }
    }

    /// <summary>
    /// Unknown: no licence that could be checked; Known_Valid: a checked, valid licence.
    /// </summary>
    public enum LicenseStatus
    {
        Unknown = 0,
        Known_Valid = 1
    }
}
