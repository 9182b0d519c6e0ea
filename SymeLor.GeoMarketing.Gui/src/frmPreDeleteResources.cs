/*
 * Shows a modal list of project resources as a checkbox tree and reports which ones the user kept
 * checked. Init builds one checked root node per distinct resource key, and under each layer it
 * nests that layer's owner chain and alternative owners. Clicking OK collects the keys of the
 * checked root nodes into DocumentKeysToDelete and sets DialogResult to Yes. Init has to run
 * before the dialog is shown. DocumentKeysToDelete stays null unless the OK handler finishes.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
  /// <summary>
  /// Dialog listing the resources to delete.
  /// </summary>
  internal class frmPreDeleteResources : SymeLor.GeoMarketing.Shared.DefaultModalFormBase
  {
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button btnOK;
    private System.Windows.Forms.Button btnCancel;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;
    private Infragistics.Win.UltraWinTree.UltraTree ultraTree1;
    /// <summary>
    /// Filled only by btnOK_Click, so it is null after Cancel or if collecting the keys threw.
    /// </summary>
    private string[] _DocsToDelete;

    #region Constructing

    public frmPreDeleteResources()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
      
      // Tree settings are applied after InitializeComponent so that they override what the
      // designer set up.
      this.ultraTree1.ShowRootLines = false;
      this.ultraTree1.Override.SelectionType = Infragistics.Win.UltraWinTree.SelectType.ExtendedAutoDrag;
      this.ultraTree1.Override.NodeDoubleClickAction = Infragistics.Win.UltraWinTree.NodeDoubleClickAction.ToggleExpansion;
      this.ultraTree1.Override.NodeSpacingBefore = 4;
      this.ultraTree1.Override.ReserveCheckBoxSpace = Infragistics.Win.DefaultableBoolean.True;

      // Hook up events
      this.btnOK.Click += new EventHandler(btnOK_Click);
      this.btnCancel.Click += new EventHandler(btnCancel_Click);

      // HelpTopic
      this.HelpTopic = "layer.htm";

      InitStrings();
    }

    private void InitStrings()
    {
      this.btnOK.Text = SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("ButtonText_OK");
      this.btnCancel.Text = SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("ButtonText_Cancel");
    }
    /// <summary>
    /// Initializes the dialog with the list of resources to choose from.
    /// </summary>
    /// <param name="resources"></param>
    public void Init(ProjectResource[] resources)
    {
      // A null array leaves the tree empty, and OK then yields an empty key array.
      if (resources == null)
      {
        return;
      }

      for (int i = 0; i < resources.Length; i++)
      {
        // Resources are matched by Key, so if the same key appears twice only the first one is
        // listed.
        if (!this.ultraTree1.Nodes.Exists(resources[i].Key))
        {
          Infragistics.Win.UltraWinTree.UltraTreeNode root = new Infragistics.Win.UltraWinTree.UltraTreeNode(resources[i].Key, resources[i].Name);
          // Only root nodes get the checkbox style, and only they are read on OK. The owner nodes
          // nested below are informational.
          root.Override.NodeStyle = Infragistics.Win.UltraWinTree.NodeStyle.CheckBox;
          root.CheckedState = System.Windows.Forms.CheckState.Checked;
          root.Tag = resources[i];

          // Layouts and the layer types handled below get an icon. Any other resource type, or
          // layer type, is shown without an image.
          if (resources[i] is SymeLor.GeoMarketing.Api.Layout)
          {
            // adding icons
            root.Override.NodeAppearance.Image = SymeLor.GeoMarketing.Gui.IconResources.document_earth_16;
          }
          else if (resources[i] is SymeLor.GeoMarketing.Api.Layer)
          {
            SymeLor.GeoMarketing.Api.Layer layer = (SymeLor.GeoMarketing.Api.Layer)resources[i];

            // adding icons
            switch (layer.Type)
            {
              case LayerType.Point:
                root.Override.NodeAppearance.Image = SymeLor.GeoMarketing.Gui.IconResources.LayerTypePoint_16;
                break;
              case LayerType.Line:
                root.Override.NodeAppearance.Image = SymeLor.GeoMarketing.Gui.IconResources.LayerTypeLine_16;
                break;
              case LayerType.Area:
                // Area layers are split further: segmented layers get the region icon and others
                // get the plain area icon.
                if (layer.IsSegmented)
                {
                  root.Override.NodeAppearance.Image = SymeLor.GeoMarketing.Gui.IconResources.LayerTypeRegion_16;
                }
                else
                {
                  root.Override.NodeAppearance.Image = SymeLor.GeoMarketing.Gui.IconResources.LayerTypeArea_16;
                }
                break;
              case LayerType.EPS:
                root.Override.NodeAppearance.Image = SymeLor.GeoMarketing.Gui.IconResources.LayerTypeObject_16;
                break;
            }

            // Add alternative owners, if any.
            if (layer.OwnerLayer != null)
            {
              // The direct owner is nested first, then each alternative owner, each one followed
              // down its own ownership chain.
              InsertAlternativeOwnersRecursive(root, layer.OwnerLayer);
            }
            foreach (Layer aoLayer in layer.AlternativeOwnerLayers)
            {
              InsertAlternativeOwnersRecursive(root, aoLayer);
            }

            // Expand all nodes
            root.Expanded = true;
          }

          // The root is added only after its subtree is built, which is why the recursion checks
          // the detached node's ancestors.
          if (!this.ultraTree1.Nodes.Exists(root.Key))
          {
            this.ultraTree1.Nodes.Add(root);
          }
        }
      }
    }

    /// <summary>
    /// Adds layer as a child of node, then recurses into that layer's owner and alternative owners.
    /// </summary>
    private void InsertAlternativeOwnersRecursive(Infragistics.Win.UltraWinTree.UltraTreeNode node, Layer layer)
    {
      // A layer whose key is already in the tree's node collection is not nested again, so what
      // appears here depends on which resources Init added earlier.
      if (this.ultraTree1.Nodes.Exists(layer.Key))
      {
        return;
      }
      // The subtree may not be attached to the tree yet, so its own ancestors are checked as well.
      for (Infragistics.Win.UltraWinTree.UltraTreeNode ancestor = node; ancestor != null; ancestor = ancestor.Parent)
      {
        // This ancestor check stops cycles. If A is owned by B and B by A, the chain under root A
        // becomes A→B, and then stops when A turns up among B's ancestors.
        if (ancestor.Key == layer.Key)
        {
          return;
        }
      }

      Infragistics.Win.UltraWinTree.UltraTreeNode aoLayerNode = new Infragistics.Win.UltraWinTree.UltraTreeNode(layer.Key, layer.Name);
      aoLayerNode.Tag = layer;
      node.Nodes.Add(aoLayerNode);

      // continue recursively
      if (layer.OwnerLayer != null)
      {
        InsertAlternativeOwnersRecursive(aoLayerNode, layer.OwnerLayer);
      }
      foreach (Layer aoLayer in layer.AlternativeOwnerLayers)
      {
        InsertAlternativeOwnersRecursive(aoLayerNode, aoLayer);
      }
    }

    #endregion // Constructing

    #region Properties

    /// <summary>
    /// Gets an array of resource keys of all checked root nodes.
    /// </summary>
    public string[] DocumentKeysToDelete
    {
      get { return this._DocsToDelete; }
    }
    #endregion // Properties

    #region Events

    private void btnOK_Click(object sender, System.EventArgs e)
    {
      try
      {
        // collect all checked Keys

        ArrayList list = new ArrayList();
        // Only top-level nodes are visited, so nested owner nodes never contribute keys.
        foreach (Infragistics.Win.UltraWinTree.UltraTreeNode node in this.ultraTree1.Nodes)
        {
          // Nodes without a Tag are skipped before the cast to ProjectResource.
          if (node.Tag != null && node.CheckedState == CheckState.Checked)
          {
            ProjectResource resource = (ProjectResource)node.Tag; 
            list.Add(resource.Key);
          }
        }
        // The keys are returned in tree order, and an empty array means nothing was checked.
        this._DocsToDelete = (string[])list.ToArray(typeof(string));
        // Confirmation is reported as Yes rather than OK, so callers have to test for
        // DialogResult.Yes.
        DialogResult = DialogResult.Yes;
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }
    
    private void btnCancel_Click(object sender, System.EventArgs e)
    {
      try
      {
        // Setting DialogResult closes the modal dialog, and DocumentKeysToDelete is left
        // unchanged.
        DialogResult = DialogResult.Cancel;
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    #endregion // Events

    #region Windows Forms Designer generated code
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // The designer container is disposed only on an explicit Dispose, not during finalization.
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }
		
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymeLor.GeoMarketing.Gui.frmPreDeleteResources));
			this.label1 = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.ultraTree1 = new Infragistics.Win.UltraWinTree.UltraTree();
			((System.ComponentModel.ISupportInitialize)(this.ultraTree1)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// ultraTree1
			// 
			resources.ApplyResources(this.ultraTree1, "ultraTree1");
			this.ultraTree1.Name = "ultraTree1";
			// 
			// frmPreDeleteResources
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.ultraTree1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.label1);
			this.Name = "frmPreDeleteResources";
			((System.ComponentModel.ISupportInitialize)(this.ultraTree1)).EndInit();
			this.ResumeLayout(false);

    }
    #endregion
  }
}
