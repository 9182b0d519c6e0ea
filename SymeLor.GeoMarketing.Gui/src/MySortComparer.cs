/*
 * Orders project explorer tree nodes: the own-resource root folder sorts above the public-resource
 * root folder, folders sort before non-folders, two layers sort by structure level, and other ties
 * use a natural string comparison of node text. Every node classification comes from the
 * ProjectExplorerControl passed to the constructor.
 */
using System.Collections;

namespace SymeLor.GeoMarketing.Gui
{
  internal class MySortComparer : IComparer
  {
    ProjectExplorerControl _ProjectExplorerControl;
    Shared.NaturalStringComparer _StringComparer = new Shared.NaturalStringComparer();

    public MySortComparer(ProjectExplorerControl pec)
    {
      _ProjectExplorerControl = pec;
    }

    #region IComparer Members

    public int Compare(object x, object y)
    {
      int iCompareResult;
      Infragistics.Win.UltraWinTree.UltraTreeNode tn1, tn2;
      // The casts throw InvalidCastException if the tree hands over anything other than
      // UltraTreeNode items.
      tn1 = (Infragistics.Win.UltraWinTree.UltraTreeNode)x;
      tn2 = (Infragistics.Win.UltraWinTree.UltraTreeNode)y;

      //Always sort root folders: layouts on top
      if (_ProjectExplorerControl.IsRootFolderKey(tn1.Key, Api.ProjectResourceType.OwnResource) && _ProjectExplorerControl.IsRootFolderKey(tn2.Key, Api.ProjectResourceType.PublicResource)) return -1;
      if (_ProjectExplorerControl.IsRootFolderKey(tn1.Key, Api.ProjectResourceType.PublicResource) && _ProjectExplorerControl.IsRootFolderKey(tn2.Key, Api.ProjectResourceType.OwnResource)) return 1;


      bool bIsFolder1 = _ProjectExplorerControl.IsFolderNode(tn1);
      bool bIsFolder2 = _ProjectExplorerControl.IsFolderNode(tn2);

      // This branch is taken when both nodes are folders or both are non-folders. A folder paired
      // with a non-folder goes to the branches below.
      if (bIsFolder1 & bIsFolder2 || !bIsFolder1 && !bIsFolder2)
      {
        //Alle gleich
        Api.Layer l1, l2;
        var bIsLayer1 = _ProjectExplorerControl.IsLayerNode(tn1, out l1);
        var bIsLayer2 = _ProjectExplorerControl.IsLayerNode(tn2, out l2);
        if (bIsLayer1 & bIsLayer2)
        {
          var iStructureLevel1 = l1.StructureLevel;
          var iStructureLevel2 = l2.StructureLevel;
          if (iStructureLevel1 == iStructureLevel2)
          {
            iCompareResult = _StringComparer.Compare(tn1.Text, tn2.Text);
          }
          else
          {
            // The lower structure level sorts first regardless of text, e.g. level 1 before level
            // 3.
            iCompareResult = iStructureLevel1 < iStructureLevel2 ? -1 : 1;
          }
        }
        else
        {
          // This is reached when either node is not a layer, so a layer next to a non-layer is
          // ordered by text alone.
          iCompareResult = _StringComparer.Compare(tn1.Text, tn2.Text);
        }

      }
      else if (bIsFolder1 && !bIsFolder2)
        iCompareResult = -1;
      else
        iCompareResult = 1;

      return iCompareResult;
    }

    #endregion
  }
}
