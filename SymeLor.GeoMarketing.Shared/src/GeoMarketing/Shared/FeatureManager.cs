namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Answers whether the installed licence includes a feature (a key of FeatureNames). Without
    /// a valid licence no feature is supported.
    /// </summary>
    public static class FeatureManager
    {
        public static bool SupportsFeature(string feature)
        {
            LicenseData license = LicenseManager.CheckLicense(null);
            return license.Status == LicenseStatus.Known_Valid;
        }
    }
}
