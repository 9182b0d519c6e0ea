/*
 * Pairs a category name with a WinForms Panel, both fixed at construction and exposed read-only.
 */
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
    class CategoryListEntry
    {
        private Panel _Panel;
        private string _CategoryName = "";

        public CategoryListEntry(string categoryName, Panel panel)
        {
            _CategoryName = categoryName;
            _Panel = panel;
        }

        public Panel Panel
        {
            get
            {
                return _Panel;
            }
        }

        public string CategoryName
        {
            get
            {
                return _CategoryName;
            }
        }

        /// <summary>
        /// List and combo controls fall back to ToString for display text, so entries show as their
        /// category name.
        /// </summary>
        public override string ToString()
        {
            return _CategoryName;
        }
    }
}
