/*
 * Wizard step where the user picks an optional geo layer to clip the zones with. When clipping,
 * the user also picks whether zones are matched to that layer by position or by a pair of text
 * columns. ShowStep loads the choices already stored in the shared ZoneHandler into the controls,
 * and ValidateStep writes them back. Clipping is offered only when the "Editor" feature is
 * supported; otherwise a single disabled no-clipping entry is shown. Each change of clip layer
 * refills the clip column list and resets the mode to position matching.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
  class ZonesClipping : BaseInteriorStep
  {
    #region Attributes

    /// <summary>
    /// Shared across the wizard steps and dereferenced by both step handlers, so it must be
    /// assigned before the step is shown.
    /// </summary>
    private ZoneHandler _ZoneHandler;

    #endregion

    #region Properties

    public ZoneHandler ZoneHandler
    {
      get { return _ZoneHandler; }
      set { _ZoneHandler = value; }
    }

    #endregion

    #region Methods

    //##########################################################################

    public ZonesClipping()
    {
      InitializeComponent();

      InitStrings();
    }

    //##########################################################################

    private void InitStrings()
    {
      StepTitle = GuiManager.StringTable.Get("ZonesClippingGeocodeStepTitle", new object[0]);
      StepDescription = GuiManager.StringTable.Get("ZonesClippingStepDescription", new object[0]);
    }

    //##########################################################################

    private void Handle_ZonesClipping_ShowStep(object sender, ShowStepEventArgs e)
    {
      // Without the "Editor" feature, the else branch leaves only the no-clipping entry. Selecting
      // it resets the mode to position, so validation stores a null clip layer and null columns.
      if (SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("Editor"))
      {
        FillClipLayer();

        cbClipLayer.Visible = true;
        cbClipLayer.Enabled = true;

        // Geclippten Layer anzeigen
        if(_ZoneHandler.ClipLayer != null)
        {
          // Assigning a selection raises Handle_cbClipLayer_SelectedIndexChanged, which refills
          // cbClipColumns and checks rbPosition, so the mode must be restored after this, as is
          // done below.
          cbClipLayer.SelectedItem = _ZoneHandler.ClipLayer;
        }
        else
        {
          // Index 0 is the no-clipping entry that FillClipLayer adds first.
          cbClipLayer.SelectedIndex = 0;
        }

        cbLocationColumns.Items.Clear();
        foreach (Api.Column c in _ZoneHandler.LocationLayer.Columns)
        {
          if (!(c.IsNumeric))
          {
            cbLocationColumns.Items.Add(c);
          }
        }

        // A saved location column is reselected only if it is still offered. Otherwise the first
        // offered column is taken, and an empty list leaves nothing selected.
        if (_ZoneHandler.LocationColumn != null && cbLocationColumns.Items.Contains(_ZoneHandler.LocationColumn))
        {
          cbLocationColumns.SelectedItem = _ZoneHandler.LocationColumn;
        }
        else if (cbLocationColumns.Items.Count > 0)
        {
          cbLocationColumns.SelectedIndex = 0;
        }

        // Column mode is restored only when the saved clip column belongs to the layer now
        // selected. Every other case, including no clipping, falls back to position mode.
        if (_ZoneHandler.ClipColumn != null && _ZoneHandler.ClipColumn.Layer == cbClipLayer.SelectedItem)
        {
          rbColumns.Checked = true;
        }
        else
        {
          rbPosition.Checked = true;
        }
      }
      else
      {
        cbClipLayer.Items.Add(GuiManager.StringTable.Get("ZonesNoClipping", new object[0]));
        cbClipLayer.SelectedIndex = 0;
        cbClipLayer.Enabled = false;
        label6.Enabled = false;

        label1.Visible = false;
        label2.Visible = false;
        cbLocationColumns.Visible = false;
        cbClipColumns.Visible = false;
        rbColumns.Visible = false;
        rbPosition.Visible = false;
      }
    }

    //##########################################################################

    private void FillClipLayer()
    {
      // Collects each geo layer of the activated map once, in map-layer order, even when several
      // map layers refer to the same layer.
      List<Api.Layer> geoLayers = new List<Api.Layer>();

      foreach (Api.MapLayer mapLayer in GuiComponentAccessor.Instance.ActivatedMap.MapLayers)
      {
        if (!geoLayers.Contains(mapLayer.Layer) && mapLayer.Layer.Type == Api.LayerType.Geo)
        {
          geoLayers.Add(mapLayer.Layer);
        }
      }

      cbClipLayer.Items.Clear();
      // The no-clipping text always sits at index 0, so layers start at index 1. The validate and
      // selection handlers rely on this offset.
      cbClipLayer.Items.Add(GuiManager.StringTable.Get("ZonesNoClipping", new object[0]));
      cbClipLayer.Items.AddRange(geoLayers.ToArray());
    }

    //##########################################################################

    private void Handle_ZonesClipping_ValidateStep(object sender, CancelEventArgs e)
    {
      if(cbClipLayer.SelectedIndex == 0) // Kein Clipping
      {
        _ZoneHandler.ClipLayer = null;
      }
      else
      {
        _ZoneHandler.ClipLayer = (Api.Layer)cbClipLayer.SelectedItem;
      }

      // Columns are stored only in column mode; position mode clears both, so later steps see
      // either both combo selections or two nulls.
      if (rbColumns.Checked)
      {
        _ZoneHandler.ClipColumn = (Api.Column)cbClipColumns.SelectedItem;
        _ZoneHandler.LocationColumn = (Api.Column)cbLocationColumns.SelectedItem;
      }
      else
      {
        _ZoneHandler.ClipColumn = null;
        _ZoneHandler.LocationColumn = null;
      }
    }

    //##########################################################################

    //##########################################################################

    private void Handle_rb_CheckedChanged(object sender, EventArgs e)
    {
      // Wired to both radio buttons, so each toggle keeps the column pickers and their labels
      // enabled only in column mode.
      label1.Enabled = rbColumns.Checked;
      label2.Enabled = rbColumns.Checked;
      cbLocationColumns.Enabled = rbColumns.Checked;
      cbClipColumns.Enabled = rbColumns.Checked;
    }

    //########################################################################## 

    private void Handle_cbClipLayer_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Both modes are disabled when no clip layer is chosen. Each layer change falls back to
      // position mode because the column list is rebuilt for the new layer.
      rbColumns.Enabled = cbClipLayer.SelectedIndex > 0;
      rbPosition.Enabled = cbClipLayer.SelectedIndex > 0;
      rbPosition.Checked = true;

      cbClipColumns.Items.Clear();

      if (cbClipLayer.SelectedIndex > 0)
      {
        foreach (Api.Column c in ((Api.Layer)cbClipLayer.SelectedItem).Columns)
        {
          if (!(c.IsNumeric))
          {
            cbClipColumns.Items.Add(c);
          }
        }
      }

      // Keeps a saved clip column when it is in the new list. Otherwise the first text column is
      // preselected, or nothing is if the layer has no non-numeric columns.
      if (_ZoneHandler.ClipColumn != null && cbClipColumns.Items.Contains(_ZoneHandler.ClipColumn))
      {
        cbClipColumns.SelectedItem = _ZoneHandler.ClipColumn;
      }
      else if (cbClipColumns.Items.Count > 0)
      {
        cbClipColumns.SelectedIndex = 0;
      }
    }

    //##########################################################################

    #endregion

    #region Generated Code

    //##########################################################################
    //##########################################################################

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Besides the layout, this sets the step order, with ZonesNumberAndSizes before and
    /// ZonesImportData after, and wires the ShowStep and ValidateStep handlers.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZonesClipping));
      this.cbClipLayer = new System.Windows.Forms.ComboBox();
      this.label6 = new System.Windows.Forms.Label();
      this.cbClipColumns = new System.Windows.Forms.ComboBox();
      this.label2 = new System.Windows.Forms.Label();
      this.cbLocationColumns = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.rbColumns = new System.Windows.Forms.RadioButton();
      this.rbPosition = new System.Windows.Forms.RadioButton();
      this.SuspendLayout();
      // 
      // cbClipLayer
      // 
      this.cbClipLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbClipLayer.FormattingEnabled = true;
      resources.ApplyResources(this.cbClipLayer, "cbClipLayer");
      this.cbClipLayer.Name = "cbClipLayer";
      this.cbClipLayer.SelectedIndexChanged += new System.EventHandler(this.Handle_cbClipLayer_SelectedIndexChanged);
      // 
      // label6
      // 
      resources.ApplyResources(this.label6, "label6");
      this.label6.Name = "label6";
      // 
      // cbClipColumns
      // 
      this.cbClipColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      resources.ApplyResources(this.cbClipColumns, "cbClipColumns");
      this.cbClipColumns.FormattingEnabled = true;
      this.cbClipColumns.Name = "cbClipColumns";
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // cbLocationColumns
      // 
      this.cbLocationColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      resources.ApplyResources(this.cbLocationColumns, "cbLocationColumns");
      this.cbLocationColumns.FormattingEnabled = true;
      this.cbLocationColumns.Name = "cbLocationColumns";
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // rbColumns
      // 
      resources.ApplyResources(this.rbColumns, "rbColumns");
      this.rbColumns.Name = "rbColumns";
      this.rbColumns.UseVisualStyleBackColor = true;
      this.rbColumns.CheckedChanged += new System.EventHandler(this.Handle_rb_CheckedChanged);
      // 
      // rbPosition
      // 
      resources.ApplyResources(this.rbPosition, "rbPosition");
      this.rbPosition.Checked = true;
      this.rbPosition.Name = "rbPosition";
      this.rbPosition.TabStop = true;
      this.rbPosition.UseVisualStyleBackColor = true;
      this.rbPosition.CheckedChanged += new System.EventHandler(this.Handle_rb_CheckedChanged);
      // 
      // ZonesClipping
      // 
      this.Controls.Add(this.cbClipColumns);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.cbLocationColumns);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.rbColumns);
      this.Controls.Add(this.rbPosition);
      this.Controls.Add(this.cbClipLayer);
      this.Controls.Add(this.label6);
      this.Name = "ZonesClipping";
      this.NextStep = "ZonesImportData";
      this.PreviousStep = "ZonesNumberAndSizes";
      this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.Handle_ZonesClipping_ShowStep);
      this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.Handle_ZonesClipping_ValidateStep);
      this.Controls.SetChildIndex(this.Description, 0);
      this.Controls.SetChildIndex(this.label6, 0);
      this.Controls.SetChildIndex(this.cbClipLayer, 0);
      this.Controls.SetChildIndex(this.rbPosition, 0);
      this.Controls.SetChildIndex(this.rbColumns, 0);
      this.Controls.SetChildIndex(this.label1, 0);
      this.Controls.SetChildIndex(this.cbLocationColumns, 0);
      this.Controls.SetChildIndex(this.label2, 0);
      this.Controls.SetChildIndex(this.cbClipColumns, 0);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    private System.Windows.Forms.ComboBox cbClipLayer;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.ComboBox cbClipColumns;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.ComboBox cbLocationColumns;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.RadioButton rbColumns;
    private System.Windows.Forms.RadioButton rbPosition;

    #endregion
  }
}
