/*
 * A tree node that holds a TemplateFile and shows its Name as the node text.
 */
using SymeLor.GeoMarketing.Api;
using Infragistics.Win.UltraWinTree;

namespace SymeLor.GeoMarketing.Gui
{
  internal class TemplateFileUltraTreeNode : UltraTreeNode
  {
    TemplateFile myTemplateFile;

    public TemplateFile TemplateFile
    {
      get
      {
        return this.myTemplateFile;
      }
      set
      {
        this.myTemplateFile = value;
        // Text is copied only when the property is set, so a later change to the file's Name stays
        // hidden until it is set again.
        this.Text = myTemplateFile.Name;
      }
    }
    
    public TemplateFileUltraTreeNode(TemplateFile aTemplateFile)
    {
      TemplateFile = aTemplateFile;
    }
    
  }

}
