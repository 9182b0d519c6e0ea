using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace SymeLor.GeoMarketing.Gui
{
  /// <summary>
  /// Base class for all MDI childs created by the API from a plugin implementing IFormData.
  /// </summary>
  public abstract class frmPluginMdiChild : frmResource
  {
    #region Members
    private System.Drawing.Image _DisplayImage;

    /// <summary>
    /// First segment of every combined key. ExtractFromCombinedKey compares the first segment
    /// against this value, so changing it stops keys saved under the old prefix from being
    /// recognised.
    /// </summary>
    private const string PLUGIN_FORM_KEY = "PluginForm";
    #endregion //Members

    public frmPluginMdiChild()
    {
      // Hook up events
      this.Closed += new System.EventHandler(Handle_frmPluginMdiChild_Closed);
    }

    #region Virtual methods

    /// <summary>
    /// Called when the MDI child gets it's activated state changed
    /// </summary>
    /// <param name="activated">True if activated, false if not</param>
    public virtual void MdiChildActivated(bool activated)
    {

    }
    #endregion

    #region Public

    /// <summary>
    /// Gets the guid of the plugin that created this form.
    /// </summary>
    /// <returns></returns>
    public abstract Guid GetGuid();

    /// <summary>
    /// Gets the key of the form, which was passed to the API from the plugin
    /// upon the creation of the form
    /// </summary>
    /// <returns></returns>
    public abstract string GetKey();
    
    /// <summary>
    /// Returns true if the form has any state that must be stored in the ITEM_FORMSTATES item,
    /// otherwise false, if no state item should be stored in the workspace.
    /// </summary>
    /// <returns></returns>
    public abstract bool HasNavigationState();

    /// <summary>
    /// Called when a tab context menu item like 'Close' is clicked. The standard handler
    /// does nothing.
    /// </summary>
    /// <param name="menuItem">The clicked item</param>
    public virtual void TabContextMenuItemClicked(ResourceFormTabContextMenuItem menuItem)
    {
    }

    /// <summary>
    /// Called upon save workspace, if workspace has state determined by HasNavigationState()
    /// </summary>
    /// <returns></returns>
    public virtual System.IO.MemoryStream GetWorkspaceItemData()
    {
      return null;
    }

    /// <summary>
    /// Closes the form, no dialog is shown - then waits until
    /// the restore workspace candidate search matching for identifying another neigbour plugin which closed before this plugin
    /// is completed
    /// </summary>
    public abstract void CloseAndWaitForRestoreWorkspace();

    /// <summary>
    /// Shows this form.
    /// </summary>
    new public void Show()
    {
      // Registers the tab and the window-list entry before the form appears, so both exist by the
      // time the form becomes visible.
      BeforeShow();
      base.Show();
    }

    /// <summary>
    /// Shows this form.
    /// </summary>
    /// <param name="owner">Owner window.</param>
    new public void Show(System.Windows.Forms.IWin32Window owner)
    {
      BeforeShow();
      base.Show(owner);
    }

    /// <summary>
    /// Sets the image shown in Gui.Manager's window manager for this mdi child.
    /// </summary>
    /// <param name="image"></param>
    public void SetDisplayImage(System.Drawing.Image image)
    {
      _DisplayImage = image;
    }
    #endregion //Public

    #region Internal
    /// <summary>
    /// Hides the base property so that setting Visible goes through the same tab and window-list
    /// bookkeeping as Show() and closing. This applies only when the call is made through this
    /// type; a call through a Form reference reaches the base property directly.
    /// </summary>
    new public bool Visible
    {
      get
      {
        return base.Visible;
      }
      set
      {
        if (value)
        {
          BeforeShow();
          base.Visible = true;
        }
        else
        {
          // Unregisters before hiding, mirroring the setter's true branch, so a hidden form leaves
          // no tab or window-list entry behind.
          BeforeHide();
          base.Visible = false;
        }
      }
    }

    public void ActivateForm()
    {
      // The main form finds the resource by InternalKey, so this depends on GetGuid() and GetKey()
      // returning the same values as when the form was shown.
      SymeLor.GeoMarketing.Gui.GuiManager.Instance.MainForm.SetFocusToResource(this.InternalKey);
    }

    internal override Image DisplayImage
    {
      get
      {
        return this._DisplayImage;
      }
    }
    /// <summary>
    /// Composed from several form specific strings that makes this form unique
    /// </summary>
    internal override string InternalKey
    {
      get
      {
        // Example: "PluginForm|<guid>|Report1". A plugin key that contains '|' yields more than
        // three segments, so ExtractFromCombinedKey rejects it.
        return PLUGIN_FORM_KEY + "|" + GetGuid().ToString() + "|" + GetKey();
      }
    }

    /// <summary>
    /// Tests if a key is actually a PluginForm key.
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    internal static bool IsPluginFormKey(string key)
    {
      Guid guid;
      string theKey;
      // The extracted parts are discarded; only whether the split succeeded matters.
      return ExtractFromCombinedKey(key, out guid, out theKey);
    }
    /// <summary>
    /// Extracts guid and plugin key from <paramref name="CombinedKey"/>
    /// </summary>
    /// <param name="CombinedKey">Combined plugin and application specific form key</param>
    /// <param name="guid">The guid of the plugin creating the form</param>
    /// <param name="Key">The form key which was used when the form was opened</param>
    /// <returns>True if split into plugin guid and plugin specific form key succeeded</returns>
    internal static bool ExtractFromCombinedKey(string CombinedKey, out System.Guid guid, out string Key)
    {
      // The out values are reset first, so callers get Guid.Empty and an empty key whenever this
      // returns false.
      guid = System.Guid.Empty;
      Key = "";

      string[] parts = CombinedKey.Split(new char[] { '|' });

      // Exactly three segments are required. Extra '|' characters in the plugin key, or a key
      // without separators, make this return false.
      if (parts == null || parts.Length != 3)
      {
        return false;
      }

      if (parts[0] != PLUGIN_FORM_KEY)
      {
        return false;
      }

      // Once the prefix matches, a malformed middle segment makes the Guid constructor throw a
      // FormatException rather than return false.
      guid = new Guid(parts[1]);
      Key = parts[2];

      return true;
    }

    #endregion //Internal
    #region Private
    /// <summary>
    /// Called just before showing the form.
    /// </summary>
    private void BeforeShow()
    {
      try
      {
        // MdiParent is null when the form is not an MDI child, and then nothing is registered. A
        // parent of another Form type makes the cast throw, which the catch below reports.
        frmMain main = (frmMain)this.MdiParent;
        if (main != null)
        {
          main.AddToTabControl(this.DisplayText, this.InternalKey, this.DisplayImage);
          main.GuiManager.Toolbar.AddToWindowList(this.InternalKey, this.DisplayText, this.DisplayImage);
        }
      }
      catch (Exception e)
      {
        // Failures are reported here instead of propagating, so Show(), or setting Visible, still
        // goes ahead even if registration fails.
        GuiTools.HandleUnexpectedException(this, e);
      }
    }

    /// <summary>
    /// Called just before the form is hidden or closed
    /// </summary>
    private void BeforeHide()
    {
      try
      {
        frmMain main = (frmMain)this.MdiParent;
        if (main != null)
        {
          main.RemoveFromTabControl(this.InternalKey);
          main.GuiManager.Toolbar.RemoveFromWindowList(this.InternalKey);
        }
      }
      catch (Exception e)
      {
        GuiTools.HandleUnexpectedException(this, e);
      }
    }

    private void Handle_frmPluginMdiChild_Closed(object sender, EventArgs e)
    {
      // Closing does not go through the Visible setter, so the tab and window-list entries are
      // removed here.
      BeforeHide();
    }

    #endregion //Private
  }
}
