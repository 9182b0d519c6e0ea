/*
 * Lets the user link a layer of locations to the shading target. The step shows the target layer's
 * name and offers the ShadingHandler's location map layers behind a leading "no location layer"
 * string. It also lists the columns of both layers. ShowStep fills the controls once and
 * preselects that leading entry, and choosing a layer refills the location column list.
 * ValidateStep writes the location layer and both column keys into the shared ShadingHandler, or
 * cancels while a needed column is unselected. The handler must be assigned before the step is
 * shown, because ShowStep reads its TargetLayer.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Wizard;


namespace SymeLor.GeoMarketing.Gui.Wizards.ShadingWizard
{
  /// <summary>
  /// The step is used during shading wizard to choose the location layer and the columns that link it to the target layer.
  /// </summary>
  internal class ChooseLocationLayer : BaseInteriorStep
  {
    #region Members
    private ShadingHandler _ShadingHandler;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ListBox lbTarget;
    private System.Windows.Forms.ListBox lbLocation;
    private System.Windows.Forms.ToolTip toolTip1;
    private System.Windows.Forms.TextBox textBox1;
    private System.Windows.Forms.ComboBox cbLocationLayer;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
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
    public ChooseLocationLayer()
    {
      InitializeComponent();
      // Runs after InitializeComponent, so the string table texts replace the designer's default
      // title and description.
      InitStrings();
    }

    private void InitStrings()
    {
      StepTitle = GuiManager.StringTable.Get("ChooseLocationLayerStepTitle");
      StepDescription = GuiManager.StringTable.Get("ChooseLocationLayerStepDescription");
    }
    #endregion


    #region Event methods
    private void ChooseLocationLayer_ShowStep(object
              sender, SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventArgs e)
    {
      try
      {
        // This runs on every display, outside the guard below, so the name follows the current
        // target layer. The layer is cast to ProjectResource only to read its Name.
        textBox1.Text = ((ProjectResource)_ShadingHandler.TargetLayer.Layer).Name;
        // The lists are filled only on the first display; later displays keep their items and the
        // user's selections.
        if (cbLocationLayer.Items.Count == 0)
        {
          cbLocationLayer.Items.Add(GuiManager.StringTable.Get("ShadingWizard_NoLocationLayer"));
          cbLocationLayer.Items.AddRange(_ShadingHandler.GetLocationMapLayers().ToArray());
          // Index 0 is the placeholder string, so this raises cbLocationLayer_SelectedIndexChanged
          // with no layer and the location column list stays empty.
          cbLocationLayer.SelectedIndex = 0;

          // The columns are copied into an array so they can be added in one AddRange call; each
          // Column's ToString text is what the list and its tooltip show.
          Column[] columns = new Column[_ShadingHandler.TargetLayer.Layer.Columns.Count];
          for (int i = 0; i < _ShadingHandler.TargetLayer.Layer.Columns.Count; i++)
            columns[i] = _ShadingHandler.TargetLayer.Layer.Columns[i];
          lbTarget.Items.AddRange(columns);
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void cbLocationLayer_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      try
      {
        // Cleared first so the columns of a previously chosen layer never mix with the new layer's
        // columns.
        lbLocation.Items.Clear();
        // Index 0 holds the placeholder string, not a MapLayer, so the cast below is reached only
        // for real layers.
        if (cbLocationLayer.SelectedIndex > 0)
        {
          Layer layer = ((MapLayer)cbLocationLayer.SelectedItem).Layer;
          Column[] columns = new Column[layer.Columns.Count];
          for (int i = 0; i < layer.Columns.Count; i++)
          {
            columns[i] = layer.Columns[i];
          }
          lbLocation.Items.AddRange(columns);
        }
        toolTip1.SetToolTip(cbLocationLayer, cbLocationLayer.Text);
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void ChooseLocationLayer_ValidateStep(
                                    object sender, System.ComponentModel.CancelEventArgs e)
    {
      try
      {
        // With the placeholder chosen, no location column is needed: the handler gets no location
        // layer and the same fixed key string ChooseLocationLayer2 writes when no columns are
        // matched.
        if (cbLocationLayer.SelectedIndex == 0)
        {
          _ShadingHandler.LocationLayer = null;
          _ShadingHandler.LocationColumnKey = "-2147483648";
        }
        else
        {
          if (lbLocation.SelectedItem == null)
          {
            GuiMessages.ShowHint(GuiManager.StringTable.Get("ShadingWizard_ChooseColumn"));
            lbLocation.Focus();
            e.Cancel = true;
            return;
          }

          _ShadingHandler.LocationLayer = (MapLayer)cbLocationLayer.SelectedItem;
          _ShadingHandler.LocationColumnKey = ((Column)lbLocation.SelectedItem).Key;
        }

        // The target column is required in both branches. The location values are already in the
        // handler by this point, so a cancel here leaves them updated.
        if (lbTarget.SelectedItem == null)
        {
          GuiMessages.ShowHint(GuiManager.StringTable.Get("ShadingWizard_ChooseColumn"));
          lbTarget.Focus();
          e.Cancel = true;
          return;
        }
        _ShadingHandler.TargetColumnKey = ((Column)lbTarget.SelectedItem).Key;
      }
      catch (Exception ex)
      {
        // Any failure also keeps the wizard on this step.
        e.Cancel = true;
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void textBox1_TextChanged(object sender, EventArgs e)
    {
      // The text box is read-only, so its tooltip is where a long target layer name can be read in
      // full.
      toolTip1.SetToolTip(textBox1, textBox1.Text);
    }

    #region Tooltip for Listboxes (do not change!)
    /// <summary>
    /// Shows the text of the item under the mouse as the list's tooltip. IndexFromPoint returns a
    /// negative value over empty space, which leaves the text empty. The text is set only when it
    /// changes, so moving within one item does not set it again on each event.
    /// </summary>
    private void OnAnyListBoxMouseMove(object sender, MouseEventArgs e)
    {
      // set the tooltip
      string newToolTip = "";

      if (sender is System.Windows.Forms.ListBox)
      {
        int index = ((ListBox)sender).IndexFromPoint(e.Location);
        if ((index >= 0) && (index < ((ListBox)sender).Items.Count))
        {
          newToolTip = ((ListBox)sender).Items[index].ToString();
        }
      }
      else if (sender is System.Windows.Forms.CheckedListBox)
      {
        int index = ((CheckedListBox)sender).IndexFromPoint(e.Location);
        if ((index >= 0) && (index < ((CheckedListBox)sender).Items.Count))
        {
          newToolTip = ((CheckedListBox)sender).Items[index].ToString();
        }
      }

      if (toolTip1.GetToolTip(((Control)sender)) != newToolTip)
      {
        toolTip1.SetToolTip(((Control)sender), newToolTip);
      }
    }

    /// <summary>
    /// Clears the tooltip so the last hovered item's text does not stay on the list.
    /// </summary>
    private void OnAnyListboxMouseLeave(object sender, System.EventArgs e)
    {
      toolTip1.SetToolTip(((Control)sender), "");
    }
    #endregion Tooltip for Listboxes (do not change!)
    #endregion

    #region Component Designer generated code
    /// <summary>
    /// components owns toolTip1, which was created with it, so disposing components releases the
    /// tooltip too.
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseLocationLayer));
      this.lbTarget = new System.Windows.Forms.ListBox();
      this.lbLocation = new System.Windows.Forms.ListBox();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.textBox1 = new System.Windows.Forms.TextBox();
      this.cbLocationLayer = new System.Windows.Forms.ComboBox();
      this.label3 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // Description
      // 
      resources.ApplyResources(this.Description, "Description");
      // 
      // lbTarget
      // 
      resources.ApplyResources(this.lbTarget, "lbTarget");
      this.lbTarget.Name = "lbTarget";
      this.lbTarget.MouseLeave += new System.EventHandler(this.OnAnyListboxMouseLeave);
      this.lbTarget.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnAnyListBoxMouseMove);
      // 
      // lbLocation
      // 
      resources.ApplyResources(this.lbLocation, "lbLocation");
      this.lbLocation.Name = "lbLocation";
      this.lbLocation.MouseLeave += new System.EventHandler(this.OnAnyListboxMouseLeave);
      this.lbLocation.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnAnyListBoxMouseMove);
      // 
      // textBox1
      // 
      resources.ApplyResources(this.textBox1, "textBox1");
      this.textBox1.Name = "textBox1";
      this.textBox1.ReadOnly = true;
      this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
      // 
      // cbLocationLayer
      // 
      this.cbLocationLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      resources.ApplyResources(this.cbLocationLayer, "cbLocationLayer");
      this.cbLocationLayer.Name = "cbLocationLayer";
      this.cbLocationLayer.SelectedIndexChanged += new System.EventHandler(this.cbLocationLayer_SelectedIndexChanged);
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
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
      // ChooseLocationLayer
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.label2);
      this.Controls.Add(this.lbTarget);
      this.Controls.Add(this.lbLocation);
      this.Controls.Add(this.textBox1);
      this.Controls.Add(this.cbLocationLayer);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.label1);
      this.Name = "ChooseLocationLayer";
      this.StepDescription = "Wählen Sie aus, welche Standorte verwendet werden sollen und wie sie verknüpft werden.";
      this.StepTitle = "Wie sollen die Linien gezogen werden?";
      this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ChooseLocationLayer_ShowStep);
      this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ChooseLocationLayer_ValidateStep);
      this.Controls.SetChildIndex(this.Description, 0);
      this.Controls.SetChildIndex(this.label1, 0);
      this.Controls.SetChildIndex(this.label3, 0);
      this.Controls.SetChildIndex(this.cbLocationLayer, 0);
      this.Controls.SetChildIndex(this.textBox1, 0);
      this.Controls.SetChildIndex(this.lbLocation, 0);
      this.Controls.SetChildIndex(this.lbTarget, 0);
      this.Controls.SetChildIndex(this.label2, 0);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
  }
}
