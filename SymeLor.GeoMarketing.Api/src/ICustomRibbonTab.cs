/*
 * Declares a ribbon tab whose groups are added, inserted, removed and fetched either by string key
 * or by integer index, alongside the tab's own key, text, visibility, position and merge flag.
 */
namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// A ribbon tab belongs to the CustomMenu that created it and holds its groups.
    /// </summary>
    public interface ICustomRibbonTab
    {
        bool Merge
        {
            get;
            set;
        }

        int Position
        {
            get;
            set;
        }

        ICustomRibbonTabGroup AddGroup(string key);
        ICustomRibbonTabGroup InsertGroup(string key, int position);
        void RemoveGroup(string key);
        void RemoveGroup(int index);
        ICustomRibbonTabGroup GetGroup(int index);
        ICustomRibbonTabGroup GetGroup(string key);

        int GroupCount
        {
            get;
        }

        string Key
        {
            get;
        }

        /// <summary>
        /// Read-only, like Key and GroupCount, so the owning menu cannot be changed through the
        /// tab.
        /// </summary>
        ICustomMenu CustomMenu
        {
            get;
        }

        string Text
        {
            get;
            set;
        }

        bool Visible
        {
            get;
            set;
        }
    }
}
