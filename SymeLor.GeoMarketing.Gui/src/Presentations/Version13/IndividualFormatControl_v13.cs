/*
 * Hosts a presentation's format tabs (fill, pen, symbol, font, shadow and, for layout tables,
 * table themes) in one Infragistics tab control, and passes format values between callers and the
 * child controls. The change events of the fill, pen, symbol, font and shadow controls all run
 * into handle_format_Changed. That handler raises PropertySet unless a format is being loaded
 * (_loading), and subscribers then read SelectedType or the Selected* properties. SetState sets
 * tab visibility from a MenuToolState bit mask. MergeTo/RestoreAfterMerge and
 * AttachSettingsControl/DetachSettingsControl move tabs between tab controls, so tabs and pages
 * are found by key or page rather than by position. TableThemesControl lists the palette's table
 * formats and applies a picked one through GuiManager.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PointF=System.Drawing.PointF;
using SizeF=System.Drawing.SizeF;
using SymeLor.GeoMarketing.Gui.Properties;
using Infragistics.Win;
using Infragistics.Win.UltraWinTabControl;
using Infragistics.Win.UltraWinToolbars;
using Api = SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings;

namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
  /// <summary>
  /// Summary description for IndividualFormatControl.
  /// </summary>
  internal class IndividualFormatControl_v13 : PresentationBaseControl_v13
  {
    /// <summary>
    /// Values returned by SelectedType, one per basic format tab; NONE covers no selection and any
    /// tab without a string of its own, such as the table themes tab.
    /// </summary>
    public const string FILL = "FILL";
    public const string PEN = "PEN";
    public const string SYMBOL = "SYMBOL";
    public const string FONT = "FONT";
    public const string SHADOW = "SHADOW";
    public const string NONE = "NONE";
    /// <summary>
    /// Backing field of PropertySet; handle_format_Changed invokes it directly, which is why the
    /// event has explicit accessors.
    /// </summary>
    private EventHandler PropertySetEvent;
    public event EventHandler PropertySet
    {
      // Adds a handler without a lock: the combined delegate is stored only if the field still
      // holds the delegate read before; otherwise the loop takes the newer value and tries again,
      // so concurrent adds and removes are not lost.
      add
      {
        EventHandler eventHandler;
        EventHandler eventHandler2 = PropertySetEvent;
        do
        {
          eventHandler = eventHandler2;
          EventHandler value2 = (EventHandler)System.Delegate.Combine(eventHandler, value);
          eventHandler2 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref PropertySetEvent, value2, eventHandler);
        } while (eventHandler2 != eventHandler);
      }
      // Same retry loop as add; removing a handler that was never added leaves the delegate
      // unchanged, and without interference from another thread the loop ends after one pass.
      remove
      {
        EventHandler eventHandler;
        EventHandler eventHandler2 = PropertySetEvent;
        do
        {
          eventHandler = eventHandler2;
          EventHandler value2 = (EventHandler)System.Delegate.Remove(eventHandler, value);
          eventHandler2 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref PropertySetEvent, value2, eventHandler);
        } while (eventHandler2 != eventHandler);
      }
    }

    /// <summary>
    /// Another tab of the format control was selected.
    /// </summary>
    public event EventHandler SelectedTabChanged;

    #region Variablen

    private System.ComponentModel.IContainer components;
    private UltraTabControl utcProperties;
    private UltraTabSharedControlsPage ultraTabSharedControlsPage1;
    private UltraTabPageControl utpFill;
    private UltraTabPageControl utpPen;
    private PenControl penControl1;
    private UltraTabPageControl utpSymbol;
    private SymbolControl symbolControl1;
    private UltraTabPageControl utpFont;
    private FontControl fontControl1;
    private UltraTabPageControl utpShadow;
    private ExtendedFillControl fillControl1;
    private ShadowControl shadowControl1;
    private UltraTabPageControl utpTableThemes;
    private TableGridLinesFormatControl tableGridLinesFormatControl1;
    private TableThemesControl tableThemesControl1;

    /// <summary>
    /// The five format tabs, in their order; they move while merged into a presentation's tabs.
    /// </summary>
    private UltraTab[] _formatTabs;
    /// <summary>
    /// The tab control the format tabs are merged into, or null.
    /// </summary>
    private UltraTabControl _mergedInto;
    /// <summary>
    /// The settings control whose tab is merged into the format tabs, or null.
    /// </summary>
    private OtherSettingsControl _attachedSettingsControl;
    /// <summary>
    /// True while a format is loaded into the tabs; a change the tabs raise then is no pick.
    /// </summary>
    private bool _loading;

    #endregion
    #region Konstruktoren

    /// <summary>
    /// Builds the designer tabs, then adds the table controls and the fill control, wires the
    /// change events and resets the five format controls through Init. The TableThemes tab must
    /// exist before _formatTabs is filled by key.
    /// </summary>
    public IndividualFormatControl_v13()
    {

      // This call is required by the Windows.Forms Designer.
      InitializeComponent();

      // The table controls are built here too. The grid lines control shares the pen tab with
      // penControl1 and the table themes get a tab of their own; both show only while a layout
      // table is formatted (ActivateLayoutTableFormatting).
      this.tableGridLinesFormatControl1 = new TableGridLinesFormatControl();
      this.tableGridLinesFormatControl1.Dock = DockStyle.Fill;
      this.tableGridLinesFormatControl1.Name = "tableGridLinesFormatControl1";
      // Hidden at start so the pen page shows penControl1 until a table or a table of contents is
      // formatted.
      this.tableGridLinesFormatControl1.Visible = false;
      this.utpPen.Controls.Add(tableGridLinesFormatControl1);
      this.tableThemesControl1 = new TableThemesControl();
      this.tableThemesControl1.Dock = DockStyle.Fill;
      this.tableThemesControl1.Name = "tableThemesControl1";
      // This page is not made by InitializeComponent, so it is added both to the tab control's
      // Controls and, through a new tab, to its Tabs.
      this.utpTableThemes = new UltraTabPageControl();
      this.utpTableThemes.Name = "utpTableThemes";
      this.utpTableThemes.Controls.Add(tableThemesControl1);
      this.utcProperties.Controls.Add(utpTableThemes);
      UltraTab tableThemesTab = new UltraTab();
      tableThemesTab.Key = "TableThemes";
      tableThemesTab.TabPage = this.utpTableThemes;
      tableThemesTab.ToolTipText = GuiStrings.TT_PresentationTab_TableThemes;
      // Stays hidden until a caller shows it through SetTabVisible;
      // ActivateLayoutTableFormatting(false) and ActivateLayoutTocFormatting hide it again.
      tableThemesTab.Visible = false;
      this.utcProperties.Tabs.Add(tableThemesTab);

      // Forwards the tab control's selection change as this control's own SelectedTabChanged
      // event.
      this.utcProperties.SelectedTabChanged += new SelectedTabChangedEventHandler(handle_utcProperties_SelectedTabChanged);
      // Captured by key once all six tabs exist; the array keeps the tabs reachable while MergeTo
      // has moved them out of utcProperties.Tabs.
      _formatTabs = new UltraTab[] { utcProperties.Tabs["Fill"], utcProperties.Tabs["Pen"], utcProperties.Tabs["Symbol"], utcProperties.Tabs["Font"], utcProperties.Tabs["Shadow"], utcProperties.Tabs["TableThemes"] };

      // InitializeComponent leaves utpFill empty; its control is created and added here.
      this.fillControl1 = new ExtendedFillControl();
      this.fillControl1.Dock = DockStyle.Fill;
      this.fillControl1.Location = new System.Drawing.Point(-2, 0);
      this.fillControl1.Name = "fillControl1";
      this.fillControl1.Size = new System.Drawing.Size(204, 196);
      // All five change events share one handler, so PropertySet itself does not say which tab
      // changed; subscribers read SelectedType for that.
      this.fillControl1.BrushChanged += new EventHandler(handle_format_Changed);
      this.utpFill.Controls.Add(fillControl1);
      this.penControl1.PenSelected += new EventHandler(handle_format_Changed);
      this.symbolControl1.SymbolSelected += new EventHandler(handle_format_Changed);
      this.fontControl1.SelectedFontChanged += new EventHandler(handle_format_Changed);
      this.shadowControl1.ShadowChanged += new EventHandler(handle_format_Changed);

      
      // Both palettes are set to scale, which overrides the designer's ScalePalette = false for
      // the symbol control.
      fillControl1.ScalePalettes(true);
      this.symbolControl1.ScalePalette = true;
      
      _standardSize = new Size(240, 240);
      // Init runs after every change handler is wired; it sets _loading so resetting the controls
      // raises no PropertySet.
      Init();
    }

    #endregion
    #region Tab aktivieren

    /// <summary>
    /// Each Activate method sets ActiveTab, Active and Selected on the tab with its key in
    /// utcProperties.Tabs, so the tab must be there and not moved out by MergeTo.
    /// </summary>
    public void ActivateFill()
    {
      this.utcProperties.ActiveTab = utcProperties.Tabs["Fill"];
      this.utcProperties.Tabs["Fill"].Active = true;
      this.utcProperties.Tabs["Fill"].Selected = true;
    }

    public void ActivatePen()
    {
      this.utcProperties.ActiveTab = utcProperties.Tabs["Pen"];
      this.utcProperties.Tabs["Pen"].Active = true;
      this.utcProperties.Tabs["Pen"].Selected = true;
    }

    public void ActivateSymbol()
    {
      this.utcProperties.ActiveTab = utcProperties.Tabs["Symbol"];
      this.utcProperties.Tabs["Symbol"].Active = true;
      this.utcProperties.Tabs["Symbol"].Selected = true;
    }

    public void ActivateFont()
    {
      this.utcProperties.ActiveTab = utcProperties.Tabs["Font"];
      this.utcProperties.Tabs["Font"].Active = true;
      this.utcProperties.Tabs["Font"].Selected = true;
    }

    public void ActivateShadow()
    {
      this.utcProperties.ActiveTab = utcProperties.Tabs["Shadow"];
      this.utcProperties.Tabs["Shadow"].Active = true;
      this.utcProperties.Tabs["Shadow"].Selected = true;
    }
    public bool ApplyLabelFontToAllLabelColumnsSelected
    {
      get
      {
        return this.fontControl1.ApplyLabelFontToAllLabelColumnsSelected;
      }
    }

    /// <summary>
    /// Compares the selected tab's page with the page fields, so the answer does not depend on tab
    /// order. The table themes tab and any merged settings tab give NONE.
    /// </summary>
    public string SelectedType
    {
      get
      {
        if (this.utcProperties.SelectedTab == null)
          return NONE;

        if (this.utcProperties.SelectedTab.TabPage == this.utpFill)
          return FILL;
        if (this.utcProperties.SelectedTab.TabPage == this.utpFont)
          return FONT;
        if (this.utcProperties.SelectedTab.TabPage == this.utpPen)
          return PEN;
        if (this.utcProperties.SelectedTab.TabPage == this.utpSymbol)
          return SYMBOL;
        if (this.utcProperties.SelectedTab.TabPage == this.utpShadow)
          return SHADOW;

        return NONE;
      }
    }
    /// <summary>
    /// Like SelectedType, but also knows the table themes page. A tab from an attached settings
    /// control gives Unknown, which GetActiveTab turns into OtherSettings.
    /// </summary>
    public Api.FormatType ActivatedFormatType
    {
      get
      {
        if (this.utcProperties.SelectedTab == null)
          return Api.FormatType.Unknown;

        if (this.utcProperties.SelectedTab.TabPage == this.utpFill)
          return Api.FormatType.Fill;
        if (this.utcProperties.SelectedTab.TabPage == this.utpFont)
          return Api.FormatType.Font;
        if (this.utcProperties.SelectedTab.TabPage == this.utpPen)
          return Api.FormatType.Pen;
        if (this.utcProperties.SelectedTab.TabPage == this.utpSymbol)
          return Api.FormatType.Symbol;
        if (this.utcProperties.SelectedTab.TabPage == this.utpShadow)
          return Api.FormatType.Shadow;
        if (this.utcProperties.SelectedTab.TabPage == this.utpTableThemes)
          return Api.FormatType.TableThemes;

        return Api.FormatType.Unknown;
      }
      // Only the five basic types select a tab; TableThemes, Unknown and any other value leave the
      // selection as it is.
      set
      {
        switch (value)
        {
          case Api.FormatType.Fill:
            ActivateFill();
            break;
          case Api.FormatType.Pen:
            ActivatePen();
            break;
          case Api.FormatType.Symbol:
            ActivateSymbol();
            break;
          case Api.FormatType.Font:
            ActivateFont();
            break;
          case Api.FormatType.Shadow:
            ActivateShadow();
            break;
        }
      }
    }

    /// <summary>
    /// Opens the topic of the selected tab in the application's help file. For the table themes
    /// tab, or when no format tab is selected, no case matches and nothing is shown. The topics are
    /// the same as in GetActiveHelpTopic.
    /// </summary>
    public void ShowHelp()
    {
      switch (this.ActivatedFormatType)
      {
        case Api.FormatType.Fill:
          Help.ShowHelp(null, Api.RegioApplication.HelpFile, HelpNavigator.Topic, "fuellung_formatieren.htm");
          break;
        case Api.FormatType.Pen:
          Help.ShowHelp(null, Api.RegioApplication.HelpFile, HelpNavigator.Topic, "linie_formatieren.htm");
          break;
        case Api.FormatType.Symbol:
          Help.ShowHelp(null, Api.RegioApplication.HelpFile, HelpNavigator.Topic, "symbol_formatieren.htm");
          break;
        case Api.FormatType.Font:
          Help.ShowHelp(null, Api.RegioApplication.HelpFile, HelpNavigator.Topic, "Schrift_formatieren.htm#Spalten");
          break;
        case Api.FormatType.Shadow:
          Help.ShowHelp(null, Api.RegioApplication.HelpFile, HelpNavigator.Topic, "schatten_formatieren.htm");
          break;
      }
    }

    /// <summary>
    /// The help topic of the selected tab; null when no format tab is selected.
    /// </summary>
    public string GetActiveHelpTopic()
    {
      switch (this.ActivatedFormatType)
      {
        case Api.FormatType.Fill:
          return "fuellung_formatieren.htm";
        case Api.FormatType.Pen:
          return "linie_formatieren.htm";
        case Api.FormatType.Symbol:
          return "symbol_formatieren.htm";
        case Api.FormatType.Font:
          return "Schrift_formatieren.htm#Spalten";
        case Api.FormatType.Shadow:
          return "schatten_formatieren.htm";
        default:
          return null;
      }
    }

    /// <summary>
    /// The path of the selected tab; the fill tab tells which of its own tabs is selected.
    /// </summary>
    public TabPath GetActiveTab()
    {
      // Example: with the fill tab selected, the result comes from fillControl1 and names its
      // inner tab, such as FormatFillGradient. The font tab always reports FormatFontFont,
      // whatever its inner tab.
      switch (this.ActivatedFormatType)
      {
        case Api.FormatType.Fill:
          return fillControl1.GetActiveTab();
        case Api.FormatType.Pen:
          return TabPath.FormatPen;
        case Api.FormatType.Symbol:
          return TabPath.FormatSymbol;
        case Api.FormatType.Font:
          return TabPath.FormatFontFont;
        case Api.FormatType.Shadow:
          return TabPath.FormatShadow;
        case Api.FormatType.TableThemes:
          return TabPath.FormatTableThemes;
        default:
          // The tab of an attached settings control is the one other tab the format tabs hold.
          if (_attachedSettingsControl != null && _attachedSettingsControl.IsTabActive)
            return TabPath.OtherSettings;
          return TabPath.Undefined;
      }
    }

    /// <summary>
    /// Selects the tab of the given path; paths of no format tab are ignored.
    /// </summary>
    public void SetActiveTab(TabPath tabPath)
    {
      // The three font paths all open the same font tab without changing its inner tab. Fill paths
      // first open the fill tab and then hand the path to fillControl1 for its inner tab.
      switch (tabPath)
      {
        case TabPath.FormatFillSolid:
        case TabPath.FormatFillGradient:
        case TabPath.FormatFillPattern:
        case TabPath.FormatFillTexture:
        case TabPath.FormatFillDistribution:
          ActivateFill();
          fillControl1.SetActiveTab(tabPath);
          break;
        case TabPath.FormatPen:
          ActivatePen();
          break;
        case TabPath.FormatSymbol:
          ActivateSymbol();
          break;
        case TabPath.FormatFontFont:
        case TabPath.FormatFontColumns:
        case TabPath.FormatFontSettings:
          ActivateFont();
          break;
        case TabPath.FormatShadow:
          ActivateShadow();
          break;
        case TabPath.FormatTableThemes:
          // The table themes tab has no Activate method, so only SelectedTab is set here.
          this.utcProperties.SelectedTab = this.utcProperties.Tabs["TableThemes"];
          break;
        case TabPath.OtherSettings:
          // Exists guards against a settings control whose tab is not, or no longer, in
          // utcProperties.
          if (_attachedSettingsControl != null && this.utcProperties.Tabs.Exists(_attachedSettingsControl.MainTabKey))
            this.utcProperties.SelectedTab = this.utcProperties.Tabs[_attachedSettingsControl.MainTabKey];
          break;
      }
    }

    /// <summary>
    /// Moves the format tabs with their pages into the tab control of a presentation, as the
    /// settings tabs are merged; RestoreAfterMerge moves them back.
    /// </summary>
    public void MergeTo(UltraTabControl tabControl)
    {
      // BeginUpdate/EndUpdate hold off redrawing this tab control while the tabs are taken out one
      // by one.
      utcProperties.BeginUpdate();
      foreach (UltraTab tab in _formatTabs)
      {
        UltraTabPageControl page = tab.TabPage;
        // Tab and page leave this control and join the target in array order; Tabs.Add appends, so
        // the format tabs keep their order after the tabs the target already holds.
        utcProperties.Tabs.Remove(tab);
        utcProperties.Controls.Remove(page);
        tabControl.Controls.Add(page);
        tabControl.Tabs.Add(tab);
      }
      utcProperties.EndUpdate();
      // RestoreAfterMerge reads this; null means nothing is merged.
      _mergedInto = tabControl;
    }

    /// <summary>
    /// Takes the format tabs back from the tab control they were merged into.
    /// </summary>
    public void RestoreAfterMerge()
    {
      // Without a prior MergeTo there is nothing to take back.
      if (_mergedInto == null) return;
      utcProperties.BeginUpdate();
      foreach (UltraTab tab in _formatTabs)
      {
        UltraTabPageControl page = tab.TabPage;
        _mergedInto.Tabs.Remove(tab);
        // A tab with the same key still in utcProperties is removed first, so the key is not added
        // twice.
        if (utcProperties.Tabs.Exists(tab.Key))
          utcProperties.Tabs.Remove(tab);
        utcProperties.Tabs.Add(tab);
        // The page may still be a child of another control; it is detached first so it ends up
        // with a single parent.
        if (page.Parent != null)
          page.Parent.Controls.Remove(page);
        utcProperties.Controls.Add(page);
      }
      utcProperties.EndUpdate();
      _mergedInto = null;
    }

    /// <summary>
    /// The map's extent changed. Nothing on the format tabs depends on it; they are repainted.
    /// </summary>
    public void MapZoomRectChanged(Api.Map map)
    {
      this.Refresh();
    }
    #endregion

    #region Properties

    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), System.ComponentModel.Browsable(false)]
    public Api.RgShadow SelectedShadow
    {
      get
      {
        return shadowControl1.SelectedShadow;
      }
      set
      {
        shadowControl1.SelectedShadow = value;
      }
    }

    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), System.ComponentModel.Browsable(false)]
    public Api.RgBrush SelectedBrush
    {
      get
      {
        return fillControl1.SelectedBrush;
      }
      set
      {
        // Loading a brush can move the transparency slider, which raises BrushChanged.
        _loading = true;
        fillControl1.SelectedBrush = value;
        _loading = false;
      }
    }
    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), System.ComponentModel.Browsable(false)]
    public Api.RgPen SelectedPen
    {
      get
      {
        return penControl1.SelectedPen;
      }
      set
      {
        penControl1.SelectedPen = value;
      }
    }
    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), System.ComponentModel.Browsable(false)]
    public Api.RgSymbol SelectedSymbol
    {
      get
      {
        return symbolControl1.SelectedSymbol;
      }
      set
      {
        symbolControl1.SelectedSymbol = value;
      }
    }

    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), System.ComponentModel.Browsable(false)]
    public Api.RgFont SelectedFont
    {
      get
      {
        return fontControl1.SelectedFont;
      }
      set
      {
        fontControl1.SelectedFont = value;
      }
    }

    public Api.RgFont[] LabelFonts
    {
      get
      {
        return this.fontControl1.LabelFonts;
      }
    }

    #endregion

    #region SetState

    /// <summary>
    /// Until SetState is first called, the state is All.
    /// </summary>
    private Api.MenuToolState _MenuToolState = Api.MenuToolState.All;

    // The object kinds the tabs were tied to, as the states the toolbar reports here (the
    // active layout, map, map layer or table): filled objects are polygons and the elements of
    // a layout, texts and drawn objects stand in object layers, the map element has its own
    // frame, lines carry pens, points and objects carry symbols, tables carry fonts.
    private const Api.MenuToolState OObjektFill = Api.MenuToolState.PolygonMapLayer | Api.MenuToolState.Layout;
    private const Api.MenuToolState OObjektText = Api.MenuToolState.ObjectMapLayer;
    private const Api.MenuToolState OObjektOStruct = Api.MenuToolState.Map;
    private const Api.MenuToolState OObjektPenPattern = Api.MenuToolState.LineMapLayer;
    private const Api.MenuToolState OObjektSymbol = Api.MenuToolState.PointMapLayer | Api.MenuToolState.ObjectMapLayer;
    private const Api.MenuToolState OObjektFs = Api.MenuToolState.PointTable | Api.MenuToolState.PolygonTable;
    private const Api.MenuToolState OObjektFv = Api.MenuToolState.LineTable;
    private const Api.MenuToolState OObjektTmPlus = Api.MenuToolState.ObjectTable;
    private const Api.MenuToolState OObjektTmMinus = Api.MenuToolState.Never;

    /// <summary>
    /// When false, SetState returns at once and tab visibility stays as callers set it with
    /// SetTabVisible.
    /// </summary>
    private bool _setToolStateEnabled = true;
    public bool SetToolStateEnabled
    {
      get { return this._setToolStateEnabled; }
      set { this._setToolStateEnabled = value; }
    }

    /// <summary>
    /// Shows or hides one tab by key; Unknown and any other type are ignored. Unlike SetState, this
    /// does not move the selection off a hidden tab.
    /// </summary>
    public void SetTabVisible(Api.FormatType formatType, bool visible)
    {
      switch (formatType)
      {
        case Api.FormatType.Fill:
          this.utcProperties.Tabs["Fill"].Visible = visible;
          break;
        case Api.FormatType.Pen:
          this.utcProperties.Tabs["Pen"].Visible = visible;
          break;
        case Api.FormatType.Symbol:
          this.utcProperties.Tabs["Symbol"].Visible = visible;
          break;
        case Api.FormatType.Font:
          this.utcProperties.Tabs["Font"].Visible = visible;
          break;
        case Api.FormatType.Shadow:
          this.utcProperties.Tabs["Shadow"].Visible = visible;
          break;
        case Api.FormatType.TableThemes:
          this.utcProperties.Tabs["TableThemes"].Visible = visible;
          break;
      }
    }
    /// <summary>
    /// Reads the visibility back by key; any type without a tab gives false.
    /// </summary>
    public override bool IsFormatTypeVisible(Api.FormatType formatType)
    {
      switch (formatType)
      {
        case Api.FormatType.Fill:
          return this.utcProperties.Tabs["Fill"].Visible;
        case Api.FormatType.Pen:
          return this.utcProperties.Tabs["Pen"].Visible;
        case Api.FormatType.Symbol:
          return this.utcProperties.Tabs["Symbol"].Visible;
        case Api.FormatType.Font:
          return this.utcProperties.Tabs["Font"].Visible;
        case Api.FormatType.Shadow:
          return this.utcProperties.Tabs["Shadow"].Visible;
        case Api.FormatType.TableThemes:
          return this.utcProperties.Tabs["TableThemes"].Visible;
        default:
          return false;
      }

    }
    /// <summary>
    /// Tabs[0] is simply the first tab in the collection, whatever its kind; with no tabs nothing
    /// happens.
    /// </summary>
    public override void ActivateDefaultTab()
    {
      if (this.utcProperties.Tabs.Count>0)
      {
        this.utcProperties.Tabs[0].Active = true;
        this.utcProperties.Tabs[0].Selected = true;
      }
    }
    public override void ActivateFormatControl()
    {
    }
    /// <summary>
    /// Recomputes tab visibility from the toolbar state: a tab shows when the state shares at least
    /// one bit with the masks of the object kinds it serves. Example: a state of LineMapLayer
    /// matches OObjektPenPattern, which is part of the Pen and Font masks but not of the Symbol or
    /// Shadow masks.
    /// </summary>
    public void SetState(Api.MenuToolState toolState, bool activeMapLayerIsTransparent)
    {
      if (!_setToolStateEnabled) return;

      this._MenuToolState = toolState;
      // A transparent work layer hides the fill tab whatever the state holds.
      if (activeMapLayerIsTransparent)
      {
        this.utcProperties.Tabs["Fill"].Visible = false;
      }
      else
        if ((_MenuToolState &
              (OObjektFill |
              OObjektText |
              OObjektOStruct ))!=0)
      {
        this.utcProperties.Tabs["Fill"].Visible = true;
      }
      else
      {
        this.utcProperties.Tabs["Fill"].Visible = false;
      }
      if ((_MenuToolState &
              (OObjektFill |
              OObjektText |
              OObjektPenPattern |
              OObjektOStruct ))!=0)
      {
        this.utcProperties.Tabs["Pen"].Visible = true;
      }
      else
      {
        this.utcProperties.Tabs["Pen"].Visible = false;
      }
      if ((_MenuToolState & OObjektSymbol)!=0)
      {
        this.utcProperties.Tabs["Symbol"].Visible = true;
      }
      else
      {
        this.utcProperties.Tabs["Symbol"].Visible = false;
      }

      if ((_MenuToolState &
              (OObjektFill |
              OObjektOStruct ))!=0)
      {
        this.utcProperties.Tabs["Shadow"].Visible = true;
      }
      else
      {
        this.utcProperties.Tabs["Shadow"].Visible = false;
      }

      if ((_MenuToolState &
              (OObjektFill |
              OObjektText |
              OObjektPenPattern |
              OObjektSymbol |
              OObjektOStruct |
              OObjektFs |
              OObjektFv |
              OObjektTmPlus |
              OObjektTmMinus ))!=0)
      {
        this.utcProperties.Tabs["Font"].Visible = true;
      }
      else
      {
        this.utcProperties.Tabs["Font"].Visible = false;
      }
      // When nothing is selected or the selected tab is disabled, the selection moves to the first
      // enabled tab in the order Fill, Pen, Symbol, Font, Shadow. If none of them is enabled, the
      // selection is left as it is.
      if (this.utcProperties.SelectedTab ==  null || (this.utcProperties.SelectedTab.Enabled==false))
      {
        if (this.utcProperties.Tabs["Fill"].Enabled)
        {
          this.utcProperties.ActiveTab =  this.utcProperties.Tabs["Fill"];
          this.utcProperties.Tabs["Fill"].Active = true;
          this.utcProperties.Tabs["Fill"].Selected = true;
        }
        else
          if (this.utcProperties.Tabs["Pen"].Enabled)
        {
          this.utcProperties.ActiveTab =  this.utcProperties.Tabs["Pen"];
          this.utcProperties.Tabs["Pen"].Active = true;
          this.utcProperties.Tabs["Pen"].Selected = true;
        }
        else
          if (this.utcProperties.Tabs["Symbol"].Enabled)
        {
          this.utcProperties.ActiveTab =  this.utcProperties.Tabs["Symbol"];
          this.utcProperties.Tabs["Symbol"].Active = true;
          this.utcProperties.Tabs["Symbol"].Selected = true;
        }
        else
          if (this.utcProperties.Tabs["Font"].Enabled)
        {
          this.utcProperties.ActiveTab =  this.utcProperties.Tabs["Font"];
          this.utcProperties.Tabs["Font"].Active = true;
          this.utcProperties.Tabs["Font"].Selected = true;
        }
        else
          if (this.utcProperties.Tabs["Shadow"].Enabled)
        {
          this.utcProperties.ActiveTab =  this.utcProperties.Tabs["Shadow"];
          this.utcProperties.Tabs["Shadow"].Active = true;
          this.utcProperties.Tabs["Shadow"].Selected = true;
        }
      }




    }
    #endregion

    #region Palette

    public void InitLayerColumnSelection(Api.MapLayer mapLayer)
    {
      this.fontControl1.InitLayerColumnSelection(mapLayer);
    }

    /// <summary>
    /// A map layer became the work layer: its objects can be given a distribution of brushes,
    /// and the font tab shows its label font.
    /// </summary>
    public void MapLayerActivated(Api.MapLayer mapLayer)
    {
      // The distribution inner tab is offered only while there is a work layer; with null, the
      // font tab keeps what it showed.
      fillControl1.SetFillDistributionVisible(mapLayer != null);
      if (mapLayer != null)
        fontControl1.InitFont(mapLayer);
    }

    /// <summary>
    /// The selection of the work layer changed: the font tab offers its label columns.
    /// </summary>
    public void MapLayerSelectionChanged(Api.MapLayer mapLayer)
    {
      InitLayerColumnSelection(mapLayer);
    }

    /// <summary>
    /// Opens the fill tab at the distribution of brushes (when that tab is offered).
    /// </summary>
    public void ActivateBrushDistribution()
    {
      ActivateFill();
      fillControl1.SetActiveTab(TabPath.FormatFillDistribution);
    }

    /// <summary>
    /// True while the fill tab shows the distribution of brushes.
    /// </summary>
    public bool IsBrushDistributionActive
    {
      // Both conditions are needed, because the fill control can still have its distribution tab
      // active while another format tab is selected.
      get { return SelectedType == FILL && fillControl1.IsFillDistributionActive; }
    }

    public void InitExtraControls(FontControl.AlignmentParams alignmentParams, bool headingLevelVisible)
    {
      fontControl1.InitExtraControls(alignmentParams, headingLevelVisible);
    }

    /// <summary>
    /// Shows the font of a text element together with its alignment and heading level.
    /// </summary>
    public void InitFont(Api.RgFont font, ContentAlignment alignment, Api.TextElementCategory headingLevel)
    {
      fontControl1.Init(font, alignment, headingLevel);
    }

    public void SetContentAlignment(ContentAlignment alignment)
    {
      fontControl1.SetContentAlignment(alignment);
    }

    /// <summary>
    /// Resets the five format controls to their start state. _loading is held true throughout so
    /// these resets raise no PropertySet, and it is cleared at the end.
    /// </summary>
    public  void Init()
    {
      _loading = true;

      fillControl1.init();
        // After its own reset, the fill control also gets a fresh default brush.
        fillControl1.Init(new Api.RgBrush());
      shadowControl1.init();
      penControl1.init();
      symbolControl1.init();
      fontControl1.Init();
      _loading = false;
    }

    /// <summary>
    /// Unlike Init() and the SelectedBrush setter, this does not set _loading, so any change event
    /// the controls raise while loading goes on to PropertySet.
    /// </summary>
    public void Init(Api.RgBrush brush, Api.RgPen pen,Api.RgSymbol symbol,Api.RgFont font,Api.RgShadow shadow)
    {
      fillControl1.Init(brush);
      penControl1.Init(pen);
      shadowControl1.Init(shadow);
      symbolControl1.Init(symbol);
      penControl1.Init(pen);
      fontControl1.Init(font);
    }

    /// <summary>
    /// Switches the format tabs to formatting a layout table and back: the pen tab then shows the
    /// table's grid lines instead of a single pen, and the table themes tab can be shown.
    /// </summary>
    public void ActivateLayoutTableFormatting(bool active)
    {
      // Only one of the two controls on the pen page is visible at a time. The grid lines control
      // reports to the DirtyChecker only while it is shown.
      this.penControl1.Visible = !active;
      this.tableGridLinesFormatControl1.Visible = active;
      this.tableGridLinesFormatControl1.CallDirtyChecker = active;
      // Switching table formatting on does not show the table themes tab; callers do that through
      // SetTabVisible.
      if (!active)
        this.utcProperties.Tabs["TableThemes"].Visible = false;
    }

    /// <summary>
    /// Switches the format tabs to formatting a table of contents and back: the pen tab then shows
    /// the lines of the table of contents, and the font tab reports its changes to the
    /// DirtyChecker. The table themes tab stays hidden.
    /// </summary>
    public void ActivateLayoutTocFormatting(bool active)
    {
      this.penControl1.Visible = !active;
      this.tableGridLinesFormatControl1.Visible = active;
      this.tableGridLinesFormatControl1.CallDirtyChecker = active;
      this.fontControl1.CallDirtyChecker = active;
      // Hidden in both directions, whereas ActivateLayoutTableFormatting hides it only when
      // switching off.
      this.utcProperties.Tabs["TableThemes"].Visible = false;
    }

    /// <summary>
    /// Whether the font tab offers the font size; the scale bar sizes its text itself.
    /// </summary>
    public bool FontSizeSelectionEnabled
    {
      get { return this.fontControl1.SizeSelectionEnabled; }
      set { this.fontControl1.SizeSelectionEnabled = value; }
    }

    /// <summary>
    /// The alignment chosen on the font tab.
    /// </summary>
    public ContentAlignment GetContentAlignment()
    {
      return fontControl1.GetContentAlignment();
    }

    /// <summary>
    /// The font tab's settings were written to the element: they become the DirtyChecker's
    /// initial data.
    /// </summary>
    public void FontSettingsAssigned()
    {
      fontControl1.SettingsAssigned();
    }

    /// <summary>
    /// Merges the tab of a settings control into the format tabs (for a presentation that hosts
    /// the format control whole) and selects it; a settings control attached before is detached.
    /// </summary>
    public void AttachSettingsControl(OtherSettingsControl settingsControl)
    {
      // The previous control gets its tab back before another tab is merged in, so at most one
      // settings tab is attached.
      if (_attachedSettingsControl != null)
        DetachSettingsControl();
      settingsControl.MergeTo(this.utcProperties);
      _attachedSettingsControl = settingsControl;
      // Selects the newly merged tab through its MainTabKey.
      SetActiveTab(TabPath.OtherSettings);
    }

    /// <summary>
    /// Gives the settings control its tab back; nothing happens when none is attached.
    /// </summary>
    public void DetachSettingsControl()
    {
      if (_attachedSettingsControl == null)
        return;
      // UnMerge runs before the field is cleared, while the control is still known here.
      _attachedSettingsControl.UnMerge(this.utcProperties);
      _attachedSettingsControl = null;
    }

    /// <summary>
    /// The grid lines control of the pen tab, used while a layout table is formatted.
    /// </summary>
    public TableGridLinesFormatControl TableGridLinesFormatControl
    {
      get { return this.tableGridLinesFormatControl1; }
    }

    /// <summary>
    /// The control of the table themes tab.
    /// </summary>
    public TableThemesControl TableThemesControl
    {
      get { return this.tableThemesControl1; }
    }

    /// <summary>
    /// Reports the data of the selected tab to the DirtyChecker.
    /// </summary>
    public void UpdateDirtyState()
    {
      // Only the selected tab reports. Symbol and shadow have no report, and the pen tab reports
      // only through the grid lines control while that control is shown.
      switch (this.ActivatedFormatType)
      {
        case Api.FormatType.Fill:
          fillControl1.UpdateDirtyState();
          break;
        case Api.FormatType.Font:
          fontControl1.UpdateDirtyState();
          break;
        case Api.FormatType.Pen:
          if (tableGridLinesFormatControl1.Visible)
            tableGridLinesFormatControl1.UpdateDirtyState();
          break;
        case Api.FormatType.TableThemes:
          tableThemesControl1.UpdateDirtyState();
          break;
      }
    }

    /// <summary>
    /// Asks the pen, symbol and font controls in turn; the first one with a focused text box gives
    /// true.
    /// </summary>
    public override bool HasAnyTextboxFocus()
    {
      if (penControl1.HasAnyTextboxFocus())
        return true;
      if (symbolControl1.HasAnyTextboxFocus())
          return true;
      if (fontControl1.HasAnyTextboxFocus())
          return true;

      return false;
    }

    public void PaletteChanged()
    {
      // Resetting through Init drops any selection the controls held; _loading keeps the reset
      // from raising PropertySet.
      Init();
      this.Refresh();
    }

    /// <summary>
    /// Computes a position for c at the mouse, pulled back onto this control's screen. Example: on
    /// a 1920-pixel-wide screen starting at 0, a 300-wide c at mouse X 1800 overflows (2100 &gt;
    /// 1920) and moves to X = 1920 - 350 = 1570. The vertical case keeps a 75-pixel margin instead
    /// of 50.
    /// </summary>
    private Point getLocation(Control c)
    {
      Point p = Control.MousePosition;
      if (p.X + c.Width > Screen.FromControl(this).Bounds.Right)
      {
        Rectangle bounds = Screen.FromControl(this).Bounds;
        p.X = (bounds.Right - (c.Width + 50));
      }
      if (p.Y + c.Height > Screen.FromControl(this).Bounds.Bottom)
      {
        p.Y = (Screen.FromControl(this).Bounds.Bottom - (c.Height + 75));
      }
      return p;
    }

    #endregion

    #region dispose

    protected override void Dispose(bool disposing)
    {
      // components is disposed only when disposing is true; the base class's Dispose always runs
      // afterwards.
      if (disposing)
        if (components != null)
          components.Dispose();

      base.Dispose(disposing);
    }

    #endregion

    #region EventHandler

    private void handle_utcProperties_SelectedTabChanged(object sender, SelectedTabChangedEventArgs e)
    {
      // The tab control's event arguments are dropped; subscribers read ActivatedFormatType or
      // GetActiveTab to learn which tab is selected.
      if (SelectedTabChanged != null)
        SelectedTabChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// A pick in the fill, pen, symbol, font or shadow tab sets the property: PropertySet is
    /// raised, and SelectedType tells which. Any exception thrown by a PropertySet subscriber is
    /// passed to GuiTools.HandleUnexpectedException instead of escaping the handler.
    /// </summary>
    private void handle_format_Changed(object sender, EventArgs e)
    {
      try
      {
        // _loading filters out the events that fire while Init or the SelectedBrush setter load
        // values.
        if (PropertySetEvent != null && !_loading)
        {
          PropertySetEvent(this, new EventArgs());
        }
      }
      catch (Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    #endregion

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      Infragistics.Win.UltraWinTabControl.UltraTab ultraTab7 = new Infragistics.Win.UltraWinTabControl.UltraTab();
      Infragistics.Win.Appearance appearance10 = new Infragistics.Win.Appearance();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IndividualFormatControl_v13));
      Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
      Infragistics.Win.Appearance appearance15 = new Infragistics.Win.Appearance();
      Infragistics.Win.UltraWinTabControl.UltraTab ultraTab4 = new Infragistics.Win.UltraWinTabControl.UltraTab();
      Infragistics.Win.Appearance appearance13 = new Infragistics.Win.Appearance();
      Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
      Infragistics.Win.Appearance appearance18 = new Infragistics.Win.Appearance();
      Infragistics.Win.UltraWinTabControl.UltraTab ultraTab5 = new Infragistics.Win.UltraWinTabControl.UltraTab();
      Infragistics.Win.Appearance appearance17 = new Infragistics.Win.Appearance();
      this.utpFill = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
      this.utpPen = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
      this.penControl1 = new SymeLor.GeoMarketing.Gui.Properties.PenControl();
      this.utpSymbol = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
      this.symbolControl1 = new SymeLor.GeoMarketing.Gui.Properties.SymbolControl();
      this.utpFont = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
      this.fontControl1 = new SymeLor.GeoMarketing.Gui.Properties.FontControl();
      this.utpShadow = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
      this.shadowControl1 = new SymeLor.GeoMarketing.Gui.Properties.ShadowControl();
      this.utcProperties = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
      this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
      this.utpPen.SuspendLayout();
      this.utpSymbol.SuspendLayout();
      this.utpFont.SuspendLayout();
      this.utpShadow.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.utcProperties)).BeginInit();
      this.utcProperties.SuspendLayout();
      this.SuspendLayout();
      // 
      // utpFill
      // 
      this.utpFill.Location = new System.Drawing.Point(-10000, -10000);
      this.utpFill.Name = "utpFill";
      this.utpFill.Size = new System.Drawing.Size(239, 217);
      // 
      // utpPen
      // 
      this.utpPen.Controls.Add(this.penControl1);
      this.utpPen.Location = new System.Drawing.Point(-10000, -10000);
      this.utpPen.Name = "utpPen";
      this.utpPen.Size = new System.Drawing.Size(239, 217);
      // 
      // penControl1
      // 
      this.penControl1.Cursor = System.Windows.Forms.Cursors.Hand;
      this.penControl1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.penControl1.Location = new System.Drawing.Point(0, 0);
      this.penControl1.MinimumSize = new System.Drawing.Size(200, 100);
      this.penControl1.Name = "penControl1";
      this.penControl1.ShowSelected = true;
      this.penControl1.Size = new System.Drawing.Size(239, 217);
      this.penControl1.TabIndex = 4;
      // 
      // utpSymbol
      // 
      this.utpSymbol.Controls.Add(this.symbolControl1);
      this.utpSymbol.Location = new System.Drawing.Point(-10000, -10000);
      this.utpSymbol.Name = "utpSymbol";
      this.utpSymbol.Size = new System.Drawing.Size(239, 217);
      // 
      // symbolControl1
      // 
      this.symbolControl1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.symbolControl1.Location = new System.Drawing.Point(0, 0);
      this.symbolControl1.MinimumSize = new System.Drawing.Size(166, 93);
      this.symbolControl1.Name = "symbolControl1";
      this.symbolControl1.ScalePalette = false;
      this.symbolControl1.ShowSelected = false;
      this.symbolControl1.ShowSize = true;
      this.symbolControl1.Size = new System.Drawing.Size(239, 217);
      this.symbolControl1.TabIndex = 0;
      // 
      // utpFont
      // 
      this.utpFont.Controls.Add(this.fontControl1);
      this.utpFont.Location = new System.Drawing.Point(1, 1);
      this.utpFont.Name = "utpFont";
      this.utpFont.Size = new System.Drawing.Size(239, 217);
      // 
      // fontControl1
      // 
      this.fontControl1.SizeSelectionEnabled = true;
      this.fontControl1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.fontControl1.EnableEffect = true;
      this.fontControl1.Location = new System.Drawing.Point(0, 0);
      this.fontControl1.MinimumSize = new System.Drawing.Size(130, 169);
      this.fontControl1.Name = "fontControl1";
      this.fontControl1.Size = new System.Drawing.Size(239, 217);
      this.fontControl1.TabIndex = 0;
      // 
      // utpShadow
      // 
      this.utpShadow.Controls.Add(this.shadowControl1);
      this.utpShadow.Location = new System.Drawing.Point(-10000, -10000);
      this.utpShadow.Name = "utpShadow";
      this.utpShadow.Size = new System.Drawing.Size(239, 217);
      // 
      // shadowControl1
      // 
      this.shadowControl1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.shadowControl1.Location = new System.Drawing.Point(0, 0);
      this.shadowControl1.MinimumSize = new System.Drawing.Size(150, 150);
      this.shadowControl1.Name = "shadowControl1";
      this.shadowControl1.Size = new System.Drawing.Size(239, 217);
      this.shadowControl1.TabIndex = 0;
      // 
      // utcProperties
      // 
      this.utcProperties.Controls.Add(this.ultraTabSharedControlsPage1);
      this.utcProperties.Controls.Add(this.utpFill);
      this.utcProperties.Controls.Add(this.utpPen);
      this.utcProperties.Controls.Add(this.utpSymbol);
      this.utcProperties.Controls.Add(this.utpFont);
      this.utcProperties.Controls.Add(this.utpShadow);
      this.utcProperties.Dock = System.Windows.Forms.DockStyle.Fill;
      this.utcProperties.Location = new System.Drawing.Point(0, 0);
      this.utcProperties.Name = "utcProperties";
      this.utcProperties.SharedControlsPage = this.ultraTabSharedControlsPage1;
      this.utcProperties.ShowButtonSeparators = true;
      this.utcProperties.Size = new System.Drawing.Size(241, 238);
      this.utcProperties.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.Office2003;
      this.utcProperties.TabButtonStyle = Infragistics.Win.UIElementButtonStyle.SoftEdge;
      this.utcProperties.TabIndex = 2;
      this.utcProperties.TabOrientation = Infragistics.Win.UltraWinTabs.TabOrientation.BottomLeft;
      appearance10.Image = ((object)(resources.GetObject("appearance1.Image")));
      appearance10.ImageHAlign = Infragistics.Win.HAlign.Left;
      ultraTab7.Appearance = appearance10;
      ultraTab7.Key = "Fill";
      ultraTab7.TabPage = this.utpFill;
      appearance15.Image = ((object)(resources.GetObject("appearance2.Image")));
      appearance15.ImageHAlign = Infragistics.Win.HAlign.Left;
      ultraTab2.Appearance = appearance15;
      ultraTab2.Key = "Pen";
      ultraTab2.TabPage = this.utpPen;
      appearance13.Image = ((object)(resources.GetObject("appearance3.Image")));
      appearance13.ImageHAlign = Infragistics.Win.HAlign.Left;
      ultraTab4.Appearance = appearance13;
      ultraTab4.Key = "Symbol";
      ultraTab4.TabPage = this.utpSymbol;
      appearance18.Image = ((object)(resources.GetObject("appearance4.Image")));
      appearance18.ImageHAlign = Infragistics.Win.HAlign.Left;
      ultraTab3.Appearance = appearance18;
      ultraTab3.Key = "Font";
      ultraTab3.TabPage = this.utpFont;
      appearance17.Image = ((object)(resources.GetObject("appearance5.Image")));
      appearance17.ImageHAlign = Infragistics.Win.HAlign.Left;
      ultraTab5.Appearance = appearance17;
      ultraTab5.Key = "Shadow";
      ultraTab5.TabPage = this.utpShadow;
      this.utcProperties.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab7,
            ultraTab2,
            ultraTab4,
            ultraTab3,
            ultraTab5});
      // 
      // ultraTabSharedControlsPage1
      // 
      this.ultraTabSharedControlsPage1.Location = new System.Drawing.Point(-10000, -10000);
      this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
      this.ultraTabSharedControlsPage1.Size = new System.Drawing.Size(239, 217);
      // 
      // IndividualFormatControl
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      this.Controls.Add(this.utcProperties);
      this.Name = "IndividualFormatControl";
      this.Size = new System.Drawing.Size(241, 238);
      this.utpPen.ResumeLayout(false);
      this.utpSymbol.ResumeLayout(false);
      this.utpFont.ResumeLayout(false);
      this.utpShadow.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.utcProperties)).EndInit();
      this.utcProperties.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion
  }

  /// <summary>
  /// Lists the table formats of the palette as previews. Choosing one applies it to the selected
  /// layout tables.
  /// </summary>
  internal class TableThemesControl : UserControl
  {
    private ListBox lbThemes;
    /// <summary>
    /// The format last loaded or picked; UpdateDirtyState reports it.
    /// </summary>
    private Api.RgTableFormat _tableFormat;
    /// <summary>
    /// True while the list is being filled, so selecting the table's own format does not apply it
    /// again.
    /// </summary>
    private bool _initializing;

    public TableThemesControl()
    {
      this.lbThemes = new ListBox();
      this.lbThemes.Dock = DockStyle.Fill;
      this.lbThemes.DrawMode = DrawMode.OwnerDrawFixed;
      // Items are drawn by hand at a fixed 68-pixel height, enough for a table preview.
      this.lbThemes.ItemHeight = 68;
      this.lbThemes.DrawItem += new DrawItemEventHandler(handle_lbThemes_DrawItem);
      this.lbThemes.SelectedIndexChanged += new EventHandler(handle_lbThemes_SelectedIndexChanged);
      this.Controls.Add(this.lbThemes);
    }

    /// <summary>
    /// Shows the palette's table formats and selects the one equal to the table's format.
    /// </summary>
    public void Intitialize(Api.RgTableFormat tableFormat)
    {
      // The flag is cleared in finally, so an exception from the palette still leaves the list
      // responding to picks.
      _initializing = true;
      try
      {
        _tableFormat = tableFormat;
        // The DirtyChecker gets the table's format as its baseline before any pick can call
        // DataChanged.
        Presentations.CommonControls.DirtyChecker.SetInitialData(tableFormat);
        lbThemes.Items.Clear();
        foreach (Api.RgTableFormat format in PaletteManager.GetManager().GetTableFormatPalette())
        {
          lbThemes.Items.Add(format);
          // Equals decides the selection: if several palette formats equal the table's format, the
          // last one stays selected, and if none does, nothing is selected because Clear emptied
          // the list.
          if (format.Equals(tableFormat))
            lbThemes.SelectedItem = format;
        }
      }
      finally
      {
        _initializing = false;
      }
    }

    /// <summary>
    /// Reports the chosen table format to the DirtyChecker.
    /// </summary>
    public void UpdateDirtyState()
    {
      Presentations.CommonControls.DirtyChecker.DataChanged(_tableFormat);
    }

    private void handle_lbThemes_DrawItem(object sender, DrawItemEventArgs e)
    {
      e.DrawBackground();
      // Index is -1 when the list has no items; only the background and the focus rectangle are
      // drawn then.
      if (e.Index >= 0)
      {
        Api.RgTableFormat format = (Api.RgTableFormat)lbThemes.Items[e.Index];
        // The preview is 104 pixels wide and inset by 2 pixels, so with the 68-pixel item height
        // it is 64 pixels high.
        format.DrawPreview(e.Graphics, new Rectangle(e.Bounds.X + 2, e.Bounds.Y + 2, 104, e.Bounds.Height - 4), format.ColumnHeaderVisible);
      }
      e.DrawFocusRectangle();
    }

    private void handle_lbThemes_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Selections made while Intitialize runs, and a selection cleared to nothing, are not
      // applied.
      if (_initializing || lbThemes.SelectedItem == null)
        return;

      _tableFormat = (Api.RgTableFormat)lbThemes.SelectedItem;
      // The picked format is applied to the tables at once, then reported to the DirtyChecker.
      GuiManager.Instance.ApplyTableTheme(_tableFormat);
      UpdateDirtyState();
    }
  }
}
