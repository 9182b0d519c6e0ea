/*
 * Hosts an inner SimplePresentationControl on a single "Data" tab and forwards initialization,
 * error text, change notifications and textbox-focus queries to it. The constructor styles the
 * Data tab with the simple presentation's icon and tooltip, wires the tab-switch and
 * legend-settings events, and then hands the tab control to InitForMergedFormatTabs.
 * SetPresentationToMapLayer, IsFormatTypeVisible and AdjustFormatTabsVisibility all read the
 * MapLayer held by the inner control, which Init passes to it. Applying the presentation first
 * aligns the range bounds, then initializes, caches, records and activates it inside one layout
 * transaction, which is committed on success and rolled back on any exception.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using Infragistics.Win.UltraWinTabControl;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
  /// <summary>
  /// Keeps this control out of the designer toolbox.
  /// </summary>
  [ToolboxItem(false)]
  internal class SimplePresentationControl_v13 : PresentationBaseControl_v13
  {

    #region Construction / Finalization

    public SimplePresentationControl_v13()
    {
      this.InitializeComponent();

      // With no GuiManager instance, the tab styling and the event wiring below are skipped, so
      // only the layout built by InitializeComponent remains.
      if (GuiManager.Instance == null)
      {
        return;
      }

      // The tab text is cleared so that only the centered image shows; the localized presentation
      // name is shown in the tooltip instead.
      this.ultraTabControl1.Tabs["Data"].Text = "";
      this.ultraTabControl1.Tabs["Data"].ToolTipText = GuiManager.StringTable.Get("TT_PresentationTab_Data", GuiTools.GetPresentationString(LayerPresentationType.Simple));
      this.ultraTabControl1.Tabs["Data"].Appearance.Image = GuiTools.GetPresentationImage(LayerPresentationType.Simple);
      this.ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = Infragistics.Win.HAlign.Center;
      this.ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = Infragistics.Win.VAlign.Middle;
      this.ultraTabControl1.SelectedTabChanged += this.handle_ultraTabControl1_SelectedTabChanged;

      this.simplePresentationControl1.Toolbar.LegendSettingsClicked += this.handle_PresentationToolbar_ShowLegendSettingsClicked;

      this.HelpTopic = "flaechen_und_linien_nach_klassen.htm";

      // Runs last, after the Data tab has been styled; "Data" is the key given to the only tab in
      // InitializeComponent.
      this.InitForMergedFormatTabs(this.ultraTabControl1, "Data");
    }

    #endregion


    #region Public Methods

    /// <summary>
    /// Returns the inner control's result unchanged; the legend-settings button visibility is set
    /// whether or not that initialization succeeded.
    /// </summary>
    public override bool Init(MapLayer mapLayer, bool showErrorMessage)
    {
      bool result = this.simplePresentationControl1.Init(mapLayer, showErrorMessage);

      // disable the legend-settings button, if the app is displayed in full screen mode
      this.simplePresentationControl1.Toolbar.ButtonVisible_LegendSettings = !FullScreenManager.IsFullScreenActive;

      return result;
    }

    public override string InitializationErrorMessage
    {
      get
      {
        return this.simplePresentationControl1.InitializationErrorMessage;
      }
    }

    public override void SetPresentationToMapLayer()
    {
      MapLayer layer = this.simplePresentationControl1.MapLayer;
      // Every step below runs in one layout transaction, so a failure in any step rolls back the
      // others.
      layer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
      try
      {
        // check, if the ranges of the description should be corrected - this will also set the new values to the description!
        SimplePresentationDescription pd = this.simplePresentationControl1.PresentationDescription;
        // Runs before Initialize so that the presentation is built from the corrected bounds.
        this.checkRanges(pd);

        // create and activate presentation to the map-layer
        layer.Presentations.Simple.Initialize(pd, this.simplePresentationControl1.SizingInfo);

        // cache the presentation description
        DialogManager.Instance.AddSimplePresentationDescription(layer.Layer.Key, pd.ColumnKey, pd);

        // cache the initial data to allow changes detection
        DirtyChecker.SetInitialData_Simple(layer, pd, this.simplePresentationControl1.SizingInfo);

        // activate the newly created presentation
        layer.Presentations.Simple.Activate();
        // Reached only when every step above has succeeded, including activation.
        layer.Map.Layout.CommitTransaction();
      }
      catch (Exception ex)
      {
        // The exception is reported and then the transaction is rolled back; nothing is rethrown,
        // so the caller gets no signal that the step failed.
        GuiTools.HandleUnexpectedException(this, ex);
        layer.Map.Layout.RollbackTransaction();
      }
    }

    /// <summary>
    /// Area layers get fill and pen formats, line layers only pen; any other layer type shows
    /// none.
    /// </summary>
    public override bool IsFormatTypeVisible(FormatType formatType)
    {
      if (this.simplePresentationControl1.MapLayer.Layer.Type == LayerType.AreaLayer)
      {
        if (formatType == FormatType.Fill || formatType == FormatType.Pen)
        {
          return true;
        }
        return false;
      }

      if (this.simplePresentationControl1.MapLayer.Layer.Type == LayerType.LineLayer)
      {
        if (formatType == FormatType.Pen)
        {
          return true;
        }
        return false;
      }

      return false;
    }

    /// <summary>
    /// Only the layer is passed on; the column and the change details are not used.
    /// </summary>
    public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
    {
      return this.simplePresentationControl1.UpdateAfterColumnsChanged(layer);
    }

    public override bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
    {
      return this.simplePresentationControl1.UpdateAfterMaplayerFilterChanged(mapLayer);
    }

    /// <summary>
    /// Any change to layer content is forwarded as an object-count change.
    /// </summary>
    public override bool UpdateAfterLayerContentChanged(Layer layer)
    {
      return this.simplePresentationControl1.UpdateAfterLayerObjectCountChanged(layer);
    }

    public override bool HasAnyTextboxFocus()
    {
      return this.simplePresentationControl1.HasAnyTextboxFocus();
    }
    #endregion


    #region Protected Methods

    /// <summary>
    /// Area layers show the Fill and Pen tabs and line layers show only Pen; for any other layer
    /// type no tab is touched, so the format control keeps its current visibility.
    /// </summary>
    protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
    {
      if (this.simplePresentationControl1.MapLayer.Layer.Type == LayerType.AreaLayer)
      {
        formatControl.SetTabVisible(FormatType.Font, false);
        formatControl.SetTabVisible(FormatType.Fill, true);
        formatControl.SetTabVisible(FormatType.Symbol, false);
        formatControl.SetTabVisible(FormatType.Pen, true);
        formatControl.SetTabVisible(FormatType.Shadow, false);
      }
      else if (this.simplePresentationControl1.MapLayer.Layer.Type == LayerType.LineLayer)
      {
        formatControl.SetTabVisible(FormatType.Font, false);
        formatControl.SetTabVisible(FormatType.Fill, false);
        formatControl.SetTabVisible(FormatType.Symbol, false);
        formatControl.SetTabVisible(FormatType.Pen, true);
        formatControl.SetTabVisible(FormatType.Shadow, false);
      }
    }
    #endregion




    #region Private Methods

    /// <summary>
    /// Changes the ranges of sd in place, and only for the four class and top-value bound modes; in
    /// any other mode the ranges stay as they are.
    /// </summary>
    private void checkRanges(SimplePresentationDescription sd)
    {
      // in classes, the LowValue of a range is always to be equal to the HighValue of the next lower range.
      // so e.g. when preceding ranges are deleted, the LowValue of the range must be updated
      if (sd.RangeBoundsMode == RangeBoundsMode.ClassesWithEqualDistances || sd.RangeBoundsMode == RangeBoundsMode.ClassesWithEqualSizes)
      {
        // Each range except the last takes its HighValue from the next range's LowValue; with
        // ranges 0–10 and 15–20 the first becomes 0–15. An array with zero or one range is left
        // unchanged.
        for (int i = 0; i < sd.Ranges.Length - 1; i++)
        {
          sd.Ranges[i].HighValue = sd.Ranges[i + 1].LowValue;
        }
      }
      // in top-ranges, the high value is always to be equal to the low value of the next heigher range
      // so e.g. when succeding ranges are deleted, the HighValue of the range must be updated
      else if (sd.RangeBoundsMode == RangeBoundsMode.TopValuesDownToEqualDistances || sd.RangeBoundsMode == RangeBoundsMode.TopValuesDownToEqualSizes)
      {
        // Each range except the first takes its LowValue from the previous range's HighValue; with
        // ranges 0–10 and 15–20 the second becomes 10–20, and the first range's LowValue is never
        // changed.
        for (int i = 1; i < sd.Ranges.Length; i++)
        {
          sd.Ranges[i].LowValue = sd.Ranges[i - 1].HighValue;
        }
      }
    }

    #endregion

    #region Event Handling

    private void handle_ultraTabControl1_SelectedTabChanged(object sender, SelectedTabChangedEventArgs e)
    {
      if (e.Tab == null)
      {
        return; // sometimes this happens when control is destroyed
      }

      // The Data tab refreshes the inner control, the settings tab refreshes the attached settings
      // control if one exists, and any other key is treated as a format tab.
      if (e.Tab.Key == "Data")
      {
        this.simplePresentationControl1.UpdateDirtyState();
      }
      else if (e.Tab.Key == TAB_KEY_SETTINGS)
      {
        if (this._attachedSettingsControl != null)
        {
          this._attachedSettingsControl.UpdateDirtyState();
        }
      }
      else
      {
        if (this.AttachedFormatControl != null)
        {
          this.AttachedFormatControl.UpdateDirtyState();
        }
      }
    }


    void handle_PresentationToolbar_ShowLegendSettingsClicked(object sender, EventArgs e)
    {
      // Opens the legend settings for the layer that the inner control is editing.
      base.ShowLegendSettings(this.simplePresentationControl1.MapLayer);
    }

    #endregion

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      // The designer container is disposed only on an explicit Dispose; the base class is always
      // called.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimplePresentationControl_v13));
      Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
      Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
      Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
      this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
      this.simplePresentationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.SimplePresentationControl();
      this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
      this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
      this.ultraTabPageControl1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
      this.ultraTabControl1.SuspendLayout();
      this.SuspendLayout();
      // 
      // ultraTabPageControl1
      // 
      resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
      this.ultraTabPageControl1.Controls.Add(this.simplePresentationControl1);
      this.ultraTabPageControl1.Name = "ultraTabPageControl1";
      // 
      // simplePresentationControl1
      // 
      this.simplePresentationControl1.BackColor = System.Drawing.Color.White;
      resources.ApplyResources(this.simplePresentationControl1, "simplePresentationControl1");
      this.simplePresentationControl1.Name = "simplePresentationControl1";
      // 
      // ultraTabControl1
      // 
      appearance1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
      appearance1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(230)))), ((int)(((byte)(234)))));
      appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
      this.ultraTabControl1.Appearance = appearance1;
      appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
      this.ultraTabControl1.ClientAreaAppearance = appearance2;
      this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
      this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
      resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
      this.ultraTabControl1.Name = "ultraTabControl1";
      this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
      this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.NotePage;
      ultraTab1.Key = "Data";
      ultraTab1.TabPage = this.ultraTabPageControl1;
      resources.ApplyResources(ultraTab1, "ultraTab1");
      ultraTab1.ForceApplyResources = "";
      this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1});
      this.ultraTabControl1.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
      // 
      // ultraTabSharedControlsPage1
      // 
      resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
      this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
      // 
      // SimplePresentationControl_v13
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      resources.ApplyResources(this, "$this");
      this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
      this.Controls.Add(this.ultraTabControl1);
      this.Name = "SimplePresentationControl_v13";
      this.ultraTabPageControl1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
      this.ultraTabControl1.ResumeLayout(false);
      this.ResumeLayout(false);

    }


    #endregion

    private IContainer components;
    private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
    private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
    private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
    /// <summary>
    /// The inner control that holds the layer and the presentation description, and to which nearly
    /// every member here delegates.
    /// </summary>
    private SimplePresentationControl simplePresentationControl1;
  }
}
