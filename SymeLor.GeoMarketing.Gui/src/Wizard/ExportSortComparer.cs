/*
 * Orders the nodes of the layout tree in ChooseLayouts. The root folder key comes first, then
 * folders come before every other node, and nodes of the same kind are ordered by a natural string
 * comparison of their text. Node classification is delegated back to the ChooseLayouts control
 * passed in.
 */
using System.Collections;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Infragistics.Win.UltraWinTree;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    internal class ExportSortComparer : IComparer
    {
        private ChooseLayouts _Control;
        private NaturalStringComparer _StringComparer = new NaturalStringComparer();


        public ExportSortComparer( ChooseLayouts pec )
        {
            _Control = pec;
        }

        /// <summary>
        /// Both arguments are cast to UltraTreeNode, so the comparer only works on tree nodes.
        /// </summary>
        public int Compare( object x, object y )
        {
            int retValue;

            UltraTreeNode nx = ( UltraTreeNode )x;
            UltraTreeNode ny = ( UltraTreeNode )y;

            // Both operands are tested for the root key, so the root always sorts first.
            bool xIsRoot = _Control.IsRootFolderKey(nx.Key);
            bool yIsRoot = _Control.IsRootFolderKey(ny.Key);
            if( xIsRoot || yIsRoot )
                return xIsRoot == yIsRoot ? 0 : ( xIsRoot ? -1 : 1 );

            bool xIsFolder = _Control.IsFolderNode(nx);
            bool yIsFolder = _Control.IsFolderNode(ny);

            if (( xIsFolder && yIsFolder) ||  // 2 Folders
                (!xIsFolder && !yIsFolder))
            {
                Layout ux;
                Layout uy;

                bool xIsLayout = _Control.IsLayoutNode( nx, out ux );
                bool yIsLayout = _Control.IsLayoutNode( ny, out uy );

                // Two folders, or two non-folders, are ordered only by natural comparison of their
                // displayed text.
                retValue = _StringComparer.Compare( nx.Text, ny.Text );
            }
            else if (xIsFolder && !yIsFolder)
                retValue = -1;
            else
                retValue = 1;
            return retValue;
        }
    }
}
