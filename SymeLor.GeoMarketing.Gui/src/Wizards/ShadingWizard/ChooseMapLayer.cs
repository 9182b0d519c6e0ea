/*
 * Opens the shading wizard by letting the user pick the map layer to be shaded. ShowStep fills a
 * sorted drop-down once from the ShadingHandler's map layers and preselects the handler's current
 * TargetLayer. ValidateStep keeps the wizard on this step until a layer is chosen, then stores it
 * as the handler's TargetLayer for the later steps. The handler must be assigned before the step
 * is shown.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Wizard;
using System.Collections.Generic;


namespace SymeLor.GeoMarketing.Gui.Wizards.ShadingWizard
{
  /// <summary>
  /// The step is used during shading wizard to choose the map layer that is shaded.
  /// </summary>
  internal class ChooseMapLayer : BaseExteriorStep
  {
    #region Members
    private ShadingHandler _ShadingHandler;
    private IContainer components;
    private ComboBox cbImportLayer;
    private Label label1;
    private Label label2;
    private ToolTip toolTip1;
    #endregion

    #region Properties
    public ShadingHandler ShadingHandler
    {
      get { return _ShadingHandler; }
      set { _ShadingHandler = value; }
    }
    #endregion

    #region Construction and Destruction
    /// ----------------------------------------------------------------------------------
    /// <summary>
    /// Constructor
    /// </summary>
    /// ----------------------------------------------------------------------------------
    public ChooseMapLayer()
    {
      InitializeComponent();
      // Runs after InitializeComponent, so the string table texts replace the designer's default
      // title and description.
      InitStrings();
    }

    private void InitStrings()
    {
      StepTitle = GuiManager.StringTable.Get("ChooseMapLayerStepTitle");
      StepDescription = GuiManager.StringTable.Get("ChooseMapLayerStepDescription");
    }
    #endregion


    #region Event methods
    private void ChooseMapLayer_ShowStep(object
              sender, SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventArgs e)
    {
      try
      {
        // The list is filled only on the first display, so returning to this step keeps the user's
        // earlier choice.
        if (cbImportLayer.Items.Count == 0)
        {
          cbImportLayer.Items.AddRange(_ShadingHandler.GetMapLayers().ToArray());
          if (cbImportLayer.Items.Count > 0)
          {
            // The combo is Sorted, so the preselection is made by object, not by index.
            cbImportLayer.SelectedItem = _ShadingHandler.TargetLayer;
          }
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void ChooseMapLayer_ValidateStep(
                                  object sender, System.ComponentModel.CancelEventArgs e)
    {
      try
      {
        // Without a selection the wizard stays on this step, so the target layer is never set to
        // null; the next step reads this layer before anything else.
        if (cbImportLayer.SelectedItem == null)
        {
          e.Cancel = true;
          return;
        }
        // ChooseLocationLayer reads this layer's name and columns when it is shown.
        _ShadingHandler.TargetLayer = (MapLayer)cbImportLayer.SelectedItem;
      }
      catch (Exception ex)
      {
        e.Cancel = true;
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void cbImportLayer_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      // Shows the selected layer's text as the tooltip so a long name can be read in full.
      toolTip1.SetToolTip(cbImportLayer, cbImportLayer.Text);
    }
    #endregion

    #region Component Designer generated code
    /// <summary>
    /// components owns toolTip1, so disposing components releases the tooltip too.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseMapLayer));
      this.cbImportLayer = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.SuspendLayout();
      // 
      // Description
      // 
      resources.ApplyResources(this.Description, "Description");
      // 
      // cbImportLayer
      // 
      this.cbImportLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      resources.ApplyResources(this.cbImportLayer, "cbImportLayer");
      this.cbImportLayer.Name = "cbImportLayer";
      this.cbImportLayer.Sorted = true;
      this.cbImportLayer.SelectedIndexChanged += new System.EventHandler(this.cbImportLayer_SelectedIndexChanged);
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // ChooseMapLayer
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.cbImportLayer);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.label2);
      this.Name = "ChooseMapLayer";
      this.StepDescription = "Willkommen im Darstellungs-Assistenten!";
      this.StepTitle = "Willkommen im Analyse-Assistenten";
      this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ChooseMapLayer_ShowStep);
      this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ChooseMapLayer_ValidateStep);
      this.Controls.SetChildIndex(this.Description, 0);
      this.Controls.SetChildIndex(this.label2, 0);
      this.Controls.SetChildIndex(this.label1, 0);
      this.Controls.SetChildIndex(this.cbImportLayer, 0);
      this.ResumeLayout(false);
    }
    #endregion
  }
}
