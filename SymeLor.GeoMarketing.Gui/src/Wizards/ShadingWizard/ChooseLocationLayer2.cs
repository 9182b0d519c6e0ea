/*
 * Asks which value the shading shows and whether target items are matched to locations through a
 * pair of key columns. ShowStep fills the controls once from the shared ShadingHandler. It loads
 * the location map layers, all columns as target columns, and a value list that starts with a
 * distance string followed by the handler's fitting columns. Choosing a location layer refills its
 * column list, and the two radio buttons enable or disable the lists used for matching.
 * ValidateStep writes the location layer, the value column and both column keys into the handler,
 * and cancels while matching lacks a column.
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
  /// The step is used during shading wizard to choose the value to show and how the locations are assigned.
  /// </summary>
  internal class ChooseLocationLayer2 : BaseInteriorStep
  {
    #region Members
    private ShadingHandler _ShadingHandler;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ComboBox cbLocationLayer;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.RadioButton rbNearest;
    private System.Windows.Forms.RadioButton rbMatched;
    private System.Windows.Forms.ListBox lbTarget;
    private System.Windows.Forms.ListBox lbLocation;
    private System.Windows.Forms.ComboBox cbValue;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label lblLocation;
    private System.Windows.Forms.Label lblTarget;
    private System.Windows.Forms.ToolTip toolTip1;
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
    public ChooseLocationLayer2()
    {
      InitializeComponent();
      // Runs after InitializeComponent, so the string table texts replace the designer's default
      // title and description.
      InitStrings();
    }

    private void InitStrings()
    {
      StepTitle = GuiManager.StringTable.Get("ChooseLocationLayer2StepTitle");
      StepDescription = GuiManager.StringTable.Get("ChooseLocationLayer2StepDescription");
    }
    #endregion


    #region Event methods
    private void ChooseLocationLayer2_ShowStep(object
              sender, SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventArgs e)
    {
      try
      {
        // The controls are filled only on the first display; later displays keep their items and
        // selections.
        if (cbLocationLayer.Items.Count == 0)
        {
          cbLocationLayer.Items.AddRange(_ShadingHandler.GetLocationMapLayers().ToArray());
          lbTarget.Items.Clear();
          List<Column> makingColumns = _ShadingHandler.GetFittingColumns();
          // Target columns come from GetAllColumns, while the value list below uses
          // GetFittingColumns, so the two lists can differ.
          lbTarget.Items.AddRange(_ShadingHandler.GetAllColumns().ToArray());

          // Clearing removes the three items the designer loads from resources before the real
          // entries are added.
          cbValue.Items.Clear();
          cbValue.Items.Add(GuiManager.StringTable.Get("ShadingWizard_ShowDistance"));
          cbValue.Items.AddRange(makingColumns.ToArray());
          // Index 0 is the distance string, not a Column, and ValidateStep reads index 0 as "no
          // value column".
          cbValue.SelectedIndex = 0;

          // With no location layers the combo stays unselected and the location column list stays
          // empty. Otherwise, selecting index 0 raises cbLocationLayer_SelectedIndexChanged, which
          // fills that list.
          if (cbLocationLayer.Items.Count > 0)
          {
            cbLocationLayer.SelectedIndex = 0;
          }
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void ChooseLocationLayer2_ValidateStep(
                                      object sender, System.ComponentModel.CancelEventArgs e)
    {
      try
      {
        // SelectedItem is null when there are no location layers, and casting null to MapLayer
        // stores null without throwing.
        _ShadingHandler.LocationLayer = (MapLayer)cbLocationLayer.SelectedItem;
        // Example: index 0 (the distance string) gives an empty column array, and index 2 gives an
        // array holding only the second fitting column.
        if (cbValue.SelectedIndex == 0)
          _ShadingHandler.SelectedColumns = new Column[] { };
        else
          _ShadingHandler.SelectedColumns = new Column[] { (Column)cbValue.SelectedItem };

        // Both columns are required only when matching. The layer and value column are already
        // written to the handler before these checks, so a cancel leaves them updated.
        if (rbMatched.Checked)
        {
          if (lbLocation.SelectedItem == null)
          {
            GuiMessages.ShowHint(GuiManager.StringTable.Get("ShadingWizard_ChooseColumn"));
            lbLocation.Focus();
            e.Cancel = true;
            return;
          }
          if (lbTarget.SelectedItem == null)
          {
            GuiMessages.ShowHint(GuiManager.StringTable.Get("ShadingWizard_ChooseColumn"));
            lbTarget.Focus();
            e.Cancel = true;
            return;
          }
          _ShadingHandler.LocationColumnKey = ((Column)lbLocation.SelectedItem).Key;
          _ShadingHandler.TargetColumnKey = ((Column)lbTarget.SelectedItem).Key;
        }
        else
        {
          // Without matching, both keys get the fixed key string that ChooseLocationLayer also
          // writes when no location layer is chosen.
          _ShadingHandler.LocationColumnKey = "-2147483648";
          _ShadingHandler.TargetColumnKey = "-2147483648";
        }
      }
      catch (Exception ex)
      {
        // Any failure also keeps the wizard on this step.
        e.Cancel = true;
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void cbLocationLayer_SelectedIndexChanged(
                                                object sender, System.EventArgs e)
    {
      try
      {
        // A missing selection casts to null and is handled by the check below.
        MapLayer layer = (MapLayer)cbLocationLayer.SelectedItem;
        lbLocation.Items.Clear();
        if (layer != null)
        {
          for (int i = 0; i < layer.Layer.Columns.Count; i++)
            lbLocation.Items.Add(layer.Layer.Columns[i]);
        }
        toolTip1.SetToolTip(cbLocationLayer, cbLocationLayer.Text);
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }


    /// <summary>
    /// Both radio buttons share this handler, so one switch raises it twice; it reads only
    /// rbMatched, so both calls give the same result. When matching is turned on, the first item is
    /// picked in any list without a selection, so ValidateStep finds a selection unless that list
    /// is empty.
    /// </summary>
    private void rb_CheckedChanged(object sender, EventArgs e)
    {
      try
      {
        if (rbMatched.Checked)
        {
          lblLocation.Enabled = true;
          lblTarget.Enabled = true;
          lbLocation.Enabled = true;
          lbTarget.Enabled = true;
          if (lbTarget.SelectedItems.Count == 0 && lbTarget.Items.Count > 0)
          {
            lbTarget.SelectedIndex = 0;
          }
          if (lbLocation.SelectedItems.Count == 0 && lbLocation.Items.Count > 0)
          {
            lbLocation.SelectedIndex = 0;
          }
        }
        else
        {
          lblLocation.Enabled = false;
          lblTarget.Enabled = false;
          lbLocation.Enabled = false;
          lbTarget.Enabled = false;
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// Uses the chosen value's text as the tooltip so a long column name can be read in full.
    /// </summary>
    private void cbValue_SelectedIndexChanged(object sender, EventArgs e)
    {
      toolTip1.SetToolTip(cbValue, cbValue.Text);
    }


    #region Tooltip for Listboxes (do not change!)
    /// <summary>
    /// The tooltip shows the item under the mouse, or nothing when IndexFromPoint returns a
    /// negative value over empty space. The text is set only when it changes, so moving within one
    /// item does not set it again on each event.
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
    /// Clears the tooltip only when it holds text, so repeated leaves do not call SetToolTip again.
    /// </summary>
    private void OnAnyListboxMouseLeave(object sender, System.EventArgs e)
    {
      if (toolTip1.GetToolTip(((Control)sender)) != "")
      {
        toolTip1.SetToolTip(((Control)sender), "");
      }
    }
    #endregion Tooltip for Listboxes (do not change!)
    #endregion

    #region Component Designer generated code
    /// <summary>
    /// components owns toolTip1, so disposing components also releases the tooltip.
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseLocationLayer2));
      this.cbLocationLayer = new System.Windows.Forms.ComboBox();
      this.label3 = new System.Windows.Forms.Label();
      this.rbNearest = new System.Windows.Forms.RadioButton();
      this.rbMatched = new System.Windows.Forms.RadioButton();
      this.lbTarget = new System.Windows.Forms.ListBox();
      this.lbLocation = new System.Windows.Forms.ListBox();
      this.cbValue = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.lblLocation = new System.Windows.Forms.Label();
      this.lblTarget = new System.Windows.Forms.Label();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.SuspendLayout();
      // 
      // Description
      // 
      resources.ApplyResources(this.Description, "Description");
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
      // rbNearest
      // 
      resources.ApplyResources(this.rbNearest, "rbNearest");
      this.rbNearest.Checked = true;
      this.rbNearest.Name = "rbNearest";
      this.rbNearest.TabStop = true;
      this.rbNearest.UseVisualStyleBackColor = true;
      this.rbNearest.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
      // 
      // rbMatched
      // 
      resources.ApplyResources(this.rbMatched, "rbMatched");
      this.rbMatched.Name = "rbMatched";
      this.rbMatched.UseVisualStyleBackColor = true;
      this.rbMatched.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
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
      // cbValue
      // 
      this.cbValue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbValue.FormattingEnabled = true;
      this.cbValue.Items.AddRange(new object[] {
            resources.GetString("cbValue.Items"),
            resources.GetString("cbValue.Items1"),
            resources.GetString("cbValue.Items2")});
      resources.ApplyResources(this.cbValue, "cbValue");
      this.cbValue.Name = "cbValue";
      this.cbValue.SelectedIndexChanged += new System.EventHandler(this.cbValue_SelectedIndexChanged);
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // lblLocation
      // 
      resources.ApplyResources(this.lblLocation, "lblLocation");
      this.lblLocation.Name = "lblLocation";
      // 
      // lblTarget
      // 
      resources.ApplyResources(this.lblTarget, "lblTarget");
      this.lblTarget.Name = "lblTarget";
      // 
      // ChooseLocationLayer2
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.lbTarget);
      this.Controls.Add(this.lbLocation);
      this.Controls.Add(this.lblTarget);
      this.Controls.Add(this.lblLocation);
      this.Controls.Add(this.cbValue);
      this.Controls.Add(this.rbMatched);
      this.Controls.Add(this.rbNearest);
      this.Controls.Add(this.cbLocationLayer);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.label1);
      this.Name = "ChooseLocationLayer2";
      this.StepDescription = "Wählen Sie aus, ob sich die Einfärbung jeweils auf den geografisch nächsten oder einen zugeordneten Standort beziehen soll.";
      this.StepTitle = "Welcher Wert und welche Standorte sollen verwendet werden?";
      this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ChooseLocationLayer2_ShowStep);
      this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ChooseLocationLayer2_ValidateStep);
      this.Controls.SetChildIndex(this.label1, 0);
      this.Controls.SetChildIndex(this.Description, 0);
      this.Controls.SetChildIndex(this.label3, 0);
      this.Controls.SetChildIndex(this.cbLocationLayer, 0);
      this.Controls.SetChildIndex(this.rbNearest, 0);
      this.Controls.SetChildIndex(this.rbMatched, 0);
      this.Controls.SetChildIndex(this.cbValue, 0);
      this.Controls.SetChildIndex(this.lblLocation, 0);
      this.Controls.SetChildIndex(this.lblTarget, 0);
      this.Controls.SetChildIndex(this.lbLocation, 0);
      this.Controls.SetChildIndex(this.lbTarget, 0);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
  }
}
