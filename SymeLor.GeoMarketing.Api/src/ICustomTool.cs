/*
 * Contract for one menu tool that can itself hold child tools, added by key or as an existing
 * ICustomTool and placed at the end or at an int position. Children are fetched and removed by
 * index, and separators are switched per child index. Key and ToolType are get-only, so they stay
 * fixed after creation, while caption, tooltip, state, shortcut, image and category can be set.
 */
using System.Windows.Forms;
using System.Drawing;

namespace SymeLor.GeoMarketing.Api
{
    public interface ICustomTool
    {
        ICustomTool AddTool(string key, CustomToolType tooltype, MenuToolState ts);
        /// <summary>
        /// The overloads taking an ICustomTool accept an existing tool instead of building one from
        /// a key, type and state.
        /// </summary>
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

        CustomToolType ToolType
        {
            get;
        }

        bool Enabled
        {
            get;
            set;
        }

        bool Checked
        {
            get;
            set;
        }

        bool Visible
        {
            get;
            set;
        }

        string TooltipText
        {
            get;
            set;
        }

        string Text
        {
            get;
            set;
        }

        /// <summary>
        /// This is the Windows Forms Shortcut enumeration, so only its predefined key combinations
        /// can be assigned.
        /// </summary>
        Shortcut Shortcut
        {
            get;
            set;
        }

        Image Image
        {
            get;
            set;
        }

        MenuToolState ToolState
        {
            get;
            set;
        }

        string Category
        {
            get;
            set;
        }

        /// <summary>
        /// Separator calls take a child index, so the separator belongs to the gap just in front of
        /// that child.
        /// </summary>
        bool IsSeparatorVisibleBeforeTool(int index);
        void ShowSeparatorBeforeTool(int index, bool show);
    }
}
