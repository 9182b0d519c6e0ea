/*
 * Contract for a toolbar that holds tools through the same add, insert, get and remove calls as
 * ICustomTool and points back to its owning ICustomMenu. It can be placed into the main menu at
 * the given int tool positions or taken out again, docked in a row and captioned. It keeps two
 * separate visibility flags, one for the toolbar itself and one for the customizer.
 */
namespace SymeLor.GeoMarketing.Api
{
    public interface ICustomToolbar
    {
        ICustomTool AddTool(string key, CustomToolType tooltype, MenuToolState ts);
        void AddTool(ICustomTool ct);
        ICustomTool InsertTool(string key, CustomToolType tooltype, MenuToolState ts, int position);
        void InsertTool(ICustomTool ct, int position);
        void RemoveTool(int index);
        ICustomTool GetTool(int index);

        int ToolCount
        {
            get;
        }

        string Key
        {
            get;
        }

        ICustomMenu CustomMenu
        {
            get;
        }

        /// <summary>
        /// The int array gives tool positions, and the interface does not say how many entries it
        /// needs.
        /// </summary>
        void AddToMainMenu(int[] ToolPositions);
        void RemoveFromMainMenu();

        int DockedRow
        {
            get;
            set;
        }

        string Text
        {
            get;
            set;
        }

        bool IsSeparatorVisibleBeforeTool(int index);
        void ShowSeparatorBeforeTool(int index, bool show);

        bool Visible
        {
            get;
            set;
        }

        /// <summary>
        /// This flag is separate from Visible, so a toolbar can be hidden while still listed in the
        /// customizer, or the reverse.
        /// </summary>
        bool VisibleInCustomizer
        {
            get;
            set;
        }
    }
}
