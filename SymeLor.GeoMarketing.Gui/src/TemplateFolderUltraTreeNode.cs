/*
 * A tree node that holds a TemplateFolder, shows its Name as the node text and starts with one
 * placeholder child.
 */
using SymeLor.GeoMarketing.Api;
using Infragistics.Win.UltraWinTree;

namespace SymeLor.GeoMarketing.Gui
{
  internal class TemplateFolderUltraTreeNode : UltraTreeNode
  {
    private TemplateFolder _TemplateFolder;

    public TemplateFolder TemplateFolder
    {
      get
      {
        return _TemplateFolder;
      }
      set
      {
        _TemplateFolder = value;
        base.Text = _TemplateFolder.Name;
      }
    }

    public TemplateFolderUltraTreeNode(TemplateFolder aTemplateFolder)
    {
      TemplateFolder = aTemplateFolder;
      // With a child present, the tree draws an expansion indicator for the node; code that later
      // reads Nodes will find this "..." entry first.
      UltraTreeNode dummyNode = new UltraTreeNode();
      dummyNode.Text = "...";
      base.Nodes.Add(dummyNode);
    }
  }

}
