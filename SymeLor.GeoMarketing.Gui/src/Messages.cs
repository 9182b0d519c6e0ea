/*
 * Shows modal WinForms message boxes for errors, warnings, plain messages and yes/no questions,
 * with titles from GuiManager's string table or its product name, and runs frmGetId modally to ask
 * for a new object id.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
  class Messages
  {
    //
    // Constructor
    //
    public Messages()
    {
    }
    //
    // public static
    //
    public static void ShowError(String msg)
    {     
      MessageBox.Show(msg, GuiManager.StringTable.Get("MsgTitle_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    public static void ShowError(String msg, String caption)
    {
      MessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    public static void ShowHint(String msg)
    {
      MessageBox.Show(msg, GuiManager.StringTable.Get("MsgTitle_Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

    public static void ShowMessage(String msg)
    {
      MessageBox.Show(msg, GuiManager.ProductName, MessageBoxButtons.OK);    
    }


    /// <summary>
    /// True only when the user picks Yes; the text comes from the Msg_OverwriteFile entry filled
    /// with the file name.
    /// </summary>
    public static Boolean OverwriteExistingFile(String filename)
    {
      DialogResult result;
      result = MessageBox.Show(GuiManager.StringTable.Get("Msg_OverwriteFile", filename), GuiManager.StringTable.Get("MsgTitle_Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
      return result == DialogResult.Yes;
    }

    /// <summary>
    /// With a selection no question is asked and ASSIGN_SELECTED is returned; otherwise Yes maps to
    /// ASSIGN_ALL and No to ASSIGN_JUST_CURRENT.
    /// </summary>
    public static Int32 RequestAssignKey(bool IsAnySelected)
    {
      Int32 res;
      if(IsAnySelected)
        res = (Int32)frmRetainWork.RetAssignKey.ASSIGN_SELECTED;
      else
        res = MessageBox.Show(GuiManager.StringTable.Get("Msg_DoForAll"), GuiManager.ProductName, MessageBoxButtons.YesNo) == DialogResult.Yes ? (Int32)frmRetainWork.RetAssignKey.ASSIGN_ALL : (Int32)frmRetainWork.RetAssignKey.ASSIGN_JUST_CURRENT;
        
      return res;
    }

    public static String RequestNewObjectId(Form OwnerForm, String LabelText, Layer layer, CheckIdType chkType)
    {
      // Stays empty unless the dialog closes with OK, so a cancel yields an empty string.
      String res = "";
      
      frmGetId frmP = new frmGetId();
      frmP.Init(LabelText, layer, chkType);
      frmP.StartPosition = FormStartPosition.CenterScreen;
      if (frmP.ShowDialog(OwnerForm) == DialogResult.OK)
        res = frmP.Id;
      
      // Disposed explicitly since ShowDialog leaves a closed form undisposed; Id was read before
      // this.
      frmP.Dispose();
      return res;
    }

  }
  
}
