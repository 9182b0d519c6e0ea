/*
 * Contract for a menu that adds, fetches and removes tools and toolbars by string key and also
 * fetches each by int index. It reports both counts, says whether a key exists, and writes itself
 * into a MemoryStream that the caller supplies and owns.
 */
using System.IO;

namespace SymeLor.GeoMarketing.Api
{
    public interface ICustomMenu
    {
        /// <summary>
        /// Returns an ICustomTool whose kind is one of the CustomToolType values and whose initial
        /// state is the given MenuToolState.
        /// </summary>
        ICustomTool AddTool(string key, CustomToolType tooltype, MenuToolState ts);
        void RemoveTool(string key);
        ICustomToolbar AddToolbar(string key);
        void RemoveToolbar(string key);
        ICustomToolbar GetToolbar(int index);
        ICustomToolbar GetToolbar(string key);

        int ToolbarCount
        {
            get;
        }

        int ToolCount
        {
            get;
        }

        /// <summary>
        /// ToolExists lets a caller test a key before calling GetTool(string), whose behaviour on
        /// an unknown key the interface does not define.
        /// </summary>
        bool ToolExists(string key);
        ICustomTool GetTool(string key);
        ICustomTool GetTool(int index);
        void SaveAsBinary(MemoryStream ms);

        /// <summary>
        /// Only a flag is exposed here; how SaveAsBinary honours it is left to the implementation.
        /// </summary>
        bool SaveWithDefaultMenu
        {
            get;
            set;
        }

        void BeginUpdate();
        void EndUpdate();
    }
}
