/*
 * Load and Save read or write nothing and always return true, so any caller checking their result
 * always sees success.
 */
namespace SymeLor.GeoMarketing.Api
{
    internal class CommonSettings
    {
        public CommonSettings()
        {
        }

        internal bool Load()
        {
            return true;
        }

    #region Save
        internal bool Save()
        {
            return true;
        }
    #endregion // Save
    }
}
