namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Describes a GeoMarketing skin. Create this from the file name of a SymeLor GeoMarketing skin file and the GeoMarketing.Skins static class.
    /// </summary>
    public struct SkinDescription
    {
        #region Properties

        /// <summary>       
        /// The skin-ID is internaly used for loading skins. You can fill it with a skin-filename,
        /// and GeoMarketing will extract the skin-information from the file.
        /// </summary>
        public string ID;

        /// <summary>
        /// The name of the skin, which SymeLor created. This name will be converted to a string code
        /// in the GeoMarketing application, so you can get the correct name for each supported
        /// language.
        /// </summary>
        public string Name;

        /// <summary>
        /// The description of the skin.
        /// </summary>
        public string Description;

        /// <summary>
        /// Returns only Name, so a skin shown in a list or combo box displays by name; a null Name
        /// shows as an empty entry.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        #endregion
    }
}
