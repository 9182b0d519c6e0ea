/*
 * Declares a ribbon group that creates tools from a key, tool type and state or accepts an
 * existing ICustomTool. After that, tools are reached only by integer index, as are separators and
 * each tool's view and minimum view. The System.Drawing import is for StringAlignment.
 */
using System.Drawing;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// A ribbon group belongs to a ribbon tab and holds its tools.
    /// </summary>
    public interface ICustomRibbonTabGroup
    {
        ICustomTool AddTool(string key, CustomToolType tooltype, MenuToolState ts);
        void AddTool(ICustomTool ct);
        ICustomTool InsertTool(string key, CustomToolType tooltype, MenuToolState ts, int position);
        void InsertTool(ICustomTool ct, int position);
        /// <summary>
        /// Unlike groups on ICustomRibbonTab, tools can be removed only by index, not by key.
        /// </summary>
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

        bool IsSeparatorVisibleBeforeTool(int index);
        void ShowSeparatorBeforeTool(int index, bool show);

        StringAlignment GroupAlignment
        {
            get;
            set;
        }

        bool IsInHorizontalLayout
        {
            get;
            set;
        }

        /// <summary>
        /// Each tool has two separate view settings, a current one and a minimum one.
        /// </summary>
        ToolViewOnRibbon GetToolViewOfTool(int index);
        void SetToolViewOfTool(int index, ToolViewOnRibbon view);
        ToolViewOnRibbon GetMinimumToolViewOfTool(int index);
        void SetMinimumToolViewOfTool(int index, ToolViewOnRibbon view);
    }
}
