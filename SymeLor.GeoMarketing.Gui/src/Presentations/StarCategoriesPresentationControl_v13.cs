/*
 * Hosts an inner StarCharPresentationControl on a single "Data" tab. Init first requires the map
 * to hold a location layer other than the one being edited. If there is none, Init records a
 * localized error, shows it as a hint when asked, and returns false without initializing the inner
 * control. InitializationErrorMessage returns that local text when it is not empty and the inner
 * control's text otherwise. SetPresentationToMapLayer initializes, caches, records and activates
 * the star-characteristics presentation inside a layout transaction. Column and map change
 * notifications are forwarded only when they touch the layers or map that the presentation uses.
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
  internal class StarCategoriesPresentationControl_v13 : PresentationBaseControl_v13
  {

    #region Construction / Finalization

    public StarCategoriesPresentationControl_v13()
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
      this.ultraTabControl1.Tabs["Data"].ToolTipText = GuiManager.StringTable.Get("TT_PresentationTab_Data", GuiTools.GetPresentationString(LayerPresentationType.StarCharacteristics));
      this.ultraTabControl1.Tabs["Data"].Appearance.Image = GuiTools.GetPresentationImage(LayerPresentationType.StarCharacteristics);
      this.ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = Infragistics.Win.HAlign.Center;
      this.ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = Infragistics.Win.VAlign.Middle;
      this.ultraTabControl1.SelectedTabChanged += this.handle_ultraTabControl1_SelectedTabChanged;

      this.starCharPresentationControl1.Toolbar.LegendSettingsClicked += this.handle_PresentationToolbar_ShowLegendSettingsClicked;

      this.HelpTopic = "sterne_nach_merkmalen.htm";

      // Runs last, after the Data tab has been styled; "Data" is the key given to the only tab in
      // InitializeComponent.
      this.InitForMergedFormatTabs(this.ultraTabControl1, "Data");
    }
    #endregion


    #region Public Methods

    public override bool Init(MapLayer mapLayer, bool showErrorMessage)
    {
      // Reset on every call so that a message from an earlier failed Init does not hide a later
      // successful one, because InitializationErrorMessage prefers this field whenever it is not
      // empty.
      this._initializationErrorMessage = "";

      // StarCategoryPresentation no longer exists! replaced by StarDiagramPresentation:
      // But now, all diagrams and star characteristics need one location layer as the base of the starpresentation.

      // If this location layer does not exist, the Star-Representation can not be generated anymore!
      if (!this.isLocationLayerAvailable(mapLayer))
      {
        this._initializationErrorMessage = GuiManager.StringTable.Get("NoPointLayerPresent");
        if (showErrorMessage)
        {
          GuiMessages.ShowHint(this._initializationErrorMessage);
        }
        // Returns before the inner control is initialized and before the legend button visibility
        // is set.
        return false;
      }

      // When the location layer check passes, the inner control's result is returned unchanged,
      // and the legend button visibility is set whether or not that call succeeded.
      bool result = this.starCharPresentationControl1.Init(mapLayer, showErrorMessage);

      // disable the legend-settings button, if the app is displayed in full screen mode
      this.starCharPresentationControl1.Toolbar.ButtonVisible_LegendSettings = !FullScreenManager.IsFullScreenActive;

      return result;
    }

    public override string InitializationErrorMessage
    {
      get
      {
        // A message recorded by Init takes precedence; when it is empty, the inner control's
        // message is returned.
        if (this._initializationErrorMessage != "")
        {
          return this._initializationErrorMessage;
        }
        return this.starCharPresentationControl1.InitializationErrorMessage;
      }
    }

    public override void SetPresentationToMapLayer()
    {
      MapLayer layer = this.starCharPresentationControl1.MapLayer;
      // The steps below run in one layout transaction and are either committed together or rolled
      // back together.
      layer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
      try
      {
        // Unlike the range handling used for class bounds, this description is applied exactly as
        // the inner control supplies it.
        StarCharacteristicsPresentationDescription pd = this.starCharPresentationControl1.PresentationDescription;

        // create and activate presentation to the map-layer
        layer.Presentations.StarCharacteristics.Initialize(pd, this.starCharPresentationControl1.SizingInfo);

        // cache the presentation description
        DialogManager.Instance.AddStarCharacteristicsPresentationDescription(layer.Layer.Key, pd.LocationLayerKey, pd.LocationGroupColumnKey, pd.GroupColumnKey, pd);

        // cache the initial data to allow changes detection
        DirtyChecker.SetInitialData(layer, pd, this.starCharPresentationControl1.SizingInfo);

        // activate the newly created presentation
        layer.Presentations.StarCharacteristics.Activate();
        // Reached only when every step above has succeeded, including activation.
        layer.Map.Layout.CommitTransaction();
      }
      catch (Exception ex)
      {
        // Rolls back before reporting.
        layer.Map.Layout.RollbackTransaction();
        // The exception is not rethrown, so the caller gets no signal that the step failed.
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    /// <summary>
    /// Returns true for Font or Fill on area layers and for Symbol or Font on location layers; any
    /// other layer type returns false for every format.
    /// </summary>
    public override bool IsFormatTypeVisible(FormatType formatType)
    {
      if (this.starCharPresentationControl1.MapLayer.Layer.Type == LayerType.AreaLayer)
      {
        return formatType == FormatType.Font || formatType == FormatType.Fill || formatType == FormatType.Font;
      }
      else if (this.starCharPresentationControl1.MapLayer.Layer.Type == LayerType.LocationLayer)
      {
        return formatType == FormatType.Symbol || formatType == FormatType.Font;
      }

      return false;
    }

    /// <summary>
    /// Returns true without forwarding when the changed layer is neither the edited layer nor the
    /// location layer in the current description. The column and the change details are never used.
    /// </summary>
    public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
    {
      // did the layer data change first?
      if (layer.Key != this.starCharPresentationControl1.MapLayer.Layer.Key && layer.Key != this.starCharPresentationControl1.PresentationDescription.LocationLayerKey) return true;
      return this.starCharPresentationControl1.UpdateAfterColumnsChanged();
    }

    /// <summary>
    /// Changes to any map other than the edited layer's map are acknowledged with true and not
    /// forwarded.
    /// </summary>
    public override bool UpdateAfterMapContentChanged(Map map)
    {
      // did map data change?
      if (!map.Equals(this.starCharPresentationControl1.MapLayer.Map)) return true;
      return this.starCharPresentationControl1.UpdateAfterMapContentChanged();
    }

    public override bool UpdateAfterProjectContentChanged()
    {
      return this.starCharPresentationControl1.UpdateAfterProjectContentChanged();
    }

    public override bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
    {
      return this.starCharPresentationControl1.UpdateAfterMaplayerFilterChanged(mapLayer);
    }

    public override bool UpdateAfterLayerContentChanged(Layer layer)
    {
      // Any change to layer content is forwarded as an object-count change.
      return this.starCharPresentationControl1.UpdateAfterLayerObjectCountChanged(layer);
    }

    public override bool HasAnyTextboxFocus()
    {
      return this.starCharPresentationControl1.HasAnyTextboxFocus();
    }
    #endregion


    #region Protected Methods

    /// <summary>
    /// On area layers Font and Fill are shown and Symbol is hidden. On location layers Font is
    /// first set hidden and then visible, so the later call leaves it shown along with Symbol.
    /// Other layer types leave the tabs unchanged.
    /// </summary>
    protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
    {
      if (this.starCharPresentationControl1.MapLayer.Layer.Type == LayerType.AreaLayer)
      {
        formatControl.SetTabVisible(FormatType.Font, true);
        formatControl.SetTabVisible(FormatType.Fill, true);
        formatControl.SetTabVisible(FormatType.Symbol, false);
        formatControl.SetTabVisible(FormatType.Font, true);
        formatControl.SetTabVisible(FormatType.Unknown, false);
      }
      else if (this.starCharPresentationControl1.MapLayer.Layer.Type == LayerType.LocationLayer)
      {
        formatControl.SetTabVisible(FormatType.Font, false);
        formatControl.SetTabVisible(FormatType.Fill, false);
        formatControl.SetTabVisible(FormatType.Symbol, true);
        formatControl.SetTabVisible(FormatType.Font, true);
        formatControl.SetTabVisible(FormatType.Unknown, false);
      }
    }
    #endregion


    #region Private Methods

    /// <summary>
    /// Check, if there is another point layer on which the star-characteristics should be based...
    /// </summary>
    private bool isLocationLayerAvailable(MapLayer workLayer)
    {
      // Scans the layers from last to first and stops at the first location layer whose key
      // differs from the work layer's key. A map whose only location layer is the one being
      // edited, or a map with no layers, returns false.
      Map map = workLayer.Map;

      for (int i = map.MapLayers.Count - 1; i >= 0; i--)
      {
        MapLayer ml = map.MapLayers[i];
        if (ml.Layer.Type == LayerType.LocationLayer & ml.Layer.Key != workLayer.Layer.Key)
        {
          return true;
        }
      }

      return false;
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
        this.starCharPresentationControl1.UpdateDirtyState();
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
      base.ShowLegendSettings(this.starCharPresentationControl1.MapLayer);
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StarCategoriesPresentationControl_v13));
      Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
      Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
      Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
      this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
      this.starCharPresentationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.StarCharPresentationControl();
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
      this.ultraTabPageControl1.Controls.Add(this.starCharPresentationControl1);
      this.ultraTabPageControl1.Name = "ultraTabPageControl1";
      // 
      // starCharPresentationControl1
      // 
      resources.ApplyResources(this.starCharPresentationControl1, "starCharPresentationControl1");
      this.starCharPresentationControl1.Name = "starCharPresentationControl1";
      // 
      // ultraTabControl1
      // 
      appearance5.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
      appearance5.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(230)))), ((int)(((byte)(234)))));
      appearance5.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
      this.ultraTabControl1.Appearance = appearance5;
      appearance6.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
      this.ultraTabControl1.ClientAreaAppearance = appearance6;
      this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
      this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
      resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
      this.ultraTabControl1.Name = "ultraTabControl1";
      this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
      this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.NotePage;
      ultraTab2.Key = "Data";
      ultraTab2.TabPage = this.ultraTabPageControl1;
      resources.ApplyResources(ultraTab2, "ultraTab2");
      ultraTab2.ForceApplyResources = "";
      this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab2});
      this.ultraTabControl1.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
      // 
      // ultraTabSharedControlsPage1
      // 
      resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
      this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
      // 
      // StarCategoriesPresentationControl_v13
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      resources.ApplyResources(this, "$this");
      this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
      this.Controls.Add(this.ultraTabControl1);
      this.Name = "StarCategoriesPresentationControl_v13";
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
    /// The inner control that holds the layer and the star-characteristics description, and to
    /// which most members here delegate.
    /// </summary>
    private StarCharPresentationControl starCharPresentationControl1;
    #region Private Fields
    /// <summary>
    /// Empty means that Init recorded no error of its own; it is set only when no other location
    /// layer exists.
    /// </summary>
    string _initializationErrorMessage = "";
    #endregion
  }
}
