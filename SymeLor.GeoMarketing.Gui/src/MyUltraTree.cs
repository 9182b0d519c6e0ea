using System;
using Infragistics.Win.UltraWinTree;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Ultra tree that keeps track of the node being edited.
    /// </summary>
    internal class MyUltraTree : UltraTree
    {
        /// <summary>
        /// EditingNode of the tree
        /// This is an internal variable provided by Ultra.
        /// But for some reasons, they didn't expose it.
        /// </summary>
        UltraTreeNode _EditingNode;

        /// <summary>
        /// Constructor
        /// </summary>
        public MyUltraTree()
        {
            // The handlers are attached once in the constructor so the editing node is recorded
            // for every label edit for the whole lifetime of the tree.
            base.BeforeLabelEdit += new BeforeNodeChangedEventHandler(MyUltraTree_BeforeLabelEdit);
            base.AfterLabelEdit += new AfterNodeChangedEventHandler(MyUltraTree_AfterLabelEdit);
        }

        /// <summary>
        /// Keep track of the editing node. 
        /// This will help us know if the user is currently editing in which node.
        /// </summary>
        void MyUltraTree_BeforeLabelEdit(object sender, CancelableNodeEventArgs e)
        {
            _EditingNode = e.TreeNode;
        }

        /// <summary>
        /// Reset the editing node once the editing is finished. 
        /// </summary>
        void MyUltraTree_AfterLabelEdit(object sender, NodeEventArgs e)
        {
            // Cleared after every edit so EndEdit does not act on a node that has already finished
            // editing.
            _EditingNode = null;
        }

        /// <summary>
        /// Required when deleting the tree node.
        /// The tree control must be out of the editing mode.
        /// </summary>
        public void EndEdit()
        {
            // check if any node is being edited
            if (_EditingNode != null && _EditingNode.IsEditing)
            {
                // The IsEditing check above guards against a stale reference, for example when
                // AfterLabelEdit did not run; false is passed as EndEdit's cancel argument.
                _EditingNode.EndEdit(false);
            }
        }

        /// <summary>
        /// Same as normal ultra tree except that exceptions thrown while
        /// handling the mouse down event are caught and traced.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // Any exception from the base mouse handling is only traced and then discarded, so
                // the click has no further effect and the caller never sees the error.
                base.OnMouseDown(e);
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine("Tree MouseDown Exception");
            }
        }
    }
}
