/*
 * Keeps the toolbar, navigation, overview and format controls in step with whatever is active
 * (project, layer table, layout, map and work layer), and runs the close paths that prompt for
 * unsaved work. GetCurrentToolbarState turns the active resource into a bit value, and
 * UpdateToolbarState hands that value to the toolbar, overview control, main-form navigation and
 * status-bar navigation. updateFormatTools reads brush, pen, font, symbol and shadow from the
 * active work layer or the last selected layout element and passes them through UpdateFormatTools
 * to the fast-format tools, color pickers and presentation format control. Close paths ask plugins
 * first, then prompt through ContinueClosingIfDirty or frmSaveDocuments before the project closes
 * resources. _DistanceOrTimeForm holds at most one drive distance/time window, shared by the
 * methods that open and close it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Properties;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Gui.Presentations;

namespace SymeLor.GeoMarketing.Gui
{

  /// <summary>
  /// Provides methods to perform operations on the used resources.
  /// </summary>
  internal partial class GuiManager : IGuiManager, IGuiContext
  {
    #region Private GUI-Methods

    internal bool IsActiveMapLayerTransparent()
    {
      // Transparency only counts for a polygon work layer shown with the individual presentation;
      // every other case reports false.
      MapLayer ml = GetActiveWorkLayer();
      if (ml == null) return false;
      if (ml.Layer.Type != LayerType.Polygon) return false;
      if (ml.Presentations.ActivePresentation != ml.Presentations.Individual) return false;
      return ml.Presentations.Individual.Transparent;
    }

    /// <summary>
    /// Close distance or time setting form
    /// </summary>
    internal void CloseDistanceOrTimeForm()
    {
      // A form that is closed, disposed and set to null lets UpdateDistanceOrTimeForm build a
      // fresh window the next time one is needed.
      if (_DistanceOrTimeForm != null)
      {
        _DistanceOrTimeForm.Close();
        _DistanceOrTimeForm.Dispose();
        _DistanceOrTimeForm = null;
      }
    }
    /// <summary>
    /// Update distance /time setting form
    /// </summary>
    private void UpdateDistanceOrTimeForm()
    {
      // Without an active layout control the window is closed. Otherwise the info browser's drive
      // distance or drive time tool is checked before the layout's select-by-drive tools.
      LayoutControl lc = GetActiveLayoutControl();
      if (lc != null)
      {
        if (_mainForm.InfoBrowser.ClickType == InfoBrowserClickType.InfosWithinDriveDistance ||
            _mainForm.InfoBrowser.ClickType == InfoBrowserClickType.InfosWithinDriveTime)
        {
          // The distance/time mode is passed only to the constructor, so an existing form is kept
          // while the mode matches and replaced when it differs.
          if (_DistanceOrTimeForm == null)
          {
            _DistanceOrTimeForm = new frmDistanceOrTime(_mainForm.InfoBrowser.ClickType == InfoBrowserClickType.InfosWithinDriveDistance);
            _DistanceOrTimeForm.Show(_mainForm);
          }
          else
          {
            // Switching the info tool from drive distance to drive time gives IsDistance true
            // against false, so the old form is closed and disposed and a time form is shown in
            // its place.
            if (_DistanceOrTimeForm.IsDistance != (_mainForm.InfoBrowser.ClickType == InfoBrowserClickType.InfosWithinDriveDistance))
            {
              _DistanceOrTimeForm.Close();
              _DistanceOrTimeForm.Dispose();
              _DistanceOrTimeForm = null;

              _DistanceOrTimeForm = new frmDistanceOrTime(_mainForm.InfoBrowser.ClickType == InfoBrowserClickType.InfosWithinDriveDistance);
              _DistanceOrTimeForm.Show(_mainForm);
            }
          }
        }
        else if (lc.ClickType == LayoutClickType.SelectByDriveDistance ||
                 lc.ClickType == LayoutClickType.SelectByDriveTime)
        {
          if (_DistanceOrTimeForm == null)
          {
            _DistanceOrTimeForm = new frmDistanceOrTime(lc.ClickType == LayoutClickType.SelectByDriveDistance);
            _DistanceOrTimeForm.Show(_mainForm);
          }
          else
          {
            // Same mode check as for the info browser tools, here driven by the layout control's
            // click type.
            if (_DistanceOrTimeForm.IsDistance != (lc.ClickType == LayoutClickType.SelectByDriveDistance))
            {
              _DistanceOrTimeForm.Close();
              _DistanceOrTimeForm.Dispose();
              _DistanceOrTimeForm = null;
              _DistanceOrTimeForm = new frmDistanceOrTime(lc.ClickType == LayoutClickType.SelectByDriveDistance);
              _DistanceOrTimeForm.Show(_mainForm);
            }
          }
        }
        else if (_mainForm.InfoBrowser.ClickType != InfoBrowserClickType.InfosInsideRadius &&
                 _mainForm.InfoBrowser.ClickType != InfoBrowserClickType.InfosInsideBuffer)
        {
          // Any other click type closes the window; the radius and buffer info tools keep the one
          // mcMapInfo opened for them.
          if (_DistanceOrTimeForm != null)
          {
            _DistanceOrTimeForm.Close();
            _DistanceOrTimeForm.Dispose();
            _DistanceOrTimeForm = null;
          }
        }
      }
      else
      {
        if (_DistanceOrTimeForm != null)
        {
          _DistanceOrTimeForm.Close();
          _DistanceOrTimeForm.Dispose();
          _DistanceOrTimeForm = null;
        }
      }
    }

    /// <summary>
    /// Applies an angle of the perspective window to the active map and redraws it.
    /// </summary>
    private void SetMapPerspective(Action<Map> setAngle)
    {
      // Without an active layout control or active map the angle setter is never called.
      LayoutControl lc = GetActiveLayoutControl();
      if (lc == null || lc.ActiveMap == null) return;
      setAngle(lc.ActiveMap);
      // The map is redrawn right after the setter so the new angle shows at once.
      lc.RefreshMap(lc.ActiveMap);
    }

    /// <summary>
    /// With no active map the perspective window is disabled and shows zero rotation, tilt and
    /// tilt-axis angles.
    /// </summary>
    private void UpdateMapPrespectiveWindow()
    {
      LayoutControl lc = GetActiveLayoutControl();
      if (lc != null && lc.ActiveMap != null)
        _Toolbar.UpdateMapPerspectiveWindow(true, lc.ActiveMap.RotationAngle, lc.ActiveMap.TiltAngle, lc.ActiveMap.TiltAxisAngle);
      else
        _Toolbar.UpdateMapPerspectiveWindow(false, 0, 0, 0);
    }

    /// <summary>
    /// With no active map the detail window is disabled and reset to a background scale factor of
    /// 1.
    /// </summary>
    private void UpdateMapDetailWindow()
    {
      LayoutControl lc = GetActiveLayoutControl();
      if (lc != null && lc.ActiveMap != null)
        _Toolbar.UpdateMapDetailWindow(true, lc.ActiveMap.BackgroundScaleFactor);
      else
        _Toolbar.UpdateMapDetailWindow(false, 1f);
    }

    internal void UpdateToolbarState()
    {
      // While _updateGuiStateEnabled is false the whole refresh is skipped, so callers can hold it
      // off during batch changes.
      if (!_updateGuiStateEnabled) return;
      int toolbarState = GetCurrentToolbarState();

      if (_Toolbar != null)
      {
        _Toolbar.SetFilterOptions();
        _Toolbar.SetCurrentState(toolbarState);
        _Toolbar.UpdateInsertObjectTools(CanAddPolyline(), CanAddPolygon(), CanAddPoint());

        LayoutControl lc = GetActiveLayoutControl();
        // Mapping mode is on only when the active layout control has a maximized map; no layout
        // control or no maximized map turns it off.
        if (lc == null)
        {
          _Toolbar.SetMappingModeState(false);
        }
        else if (lc.MaximizedMap != null)
        {
          _Toolbar.SetMappingModeState(true);
        }
        else
        {
          _Toolbar.SetMappingModeState(false);
        }
        Map activeMap = GetActiveMap();
        if (activeMap != null && activeMap.WorkLayer != null)
        {
          _Toolbar.SetCurrentPresentation(activeMap.WorkLayer.Presentations.ActivePresentation);
        }
      }
      if (_mainForm.OverViewControl != null)
      {
        // The overview control takes the same integer cast to MenuToolState, so its enum values
        // must match the bits from GetCurrentToolbarState.
        _mainForm.OverViewControl.SetCurrentState((MenuToolState)toolbarState);
      }
      if (_mainForm.Navigation != null)
      {
        _mainForm.Navigation.SetCurrentState(toolbarState);
      }

      if (_Toolbar.StatusbarNavigation != null)
      {
        _Toolbar.StatusbarNavigation.SetCurrentState(toolbarState);
      }

      // The table design view tool follows the active frmLayer child; any other MDI child, or
      // none, disables it.
      if (_mainForm.ActiveMdiChild != null && _mainForm.ActiveMdiChild is frmLayer)
      {
        _Toolbar.SetTableDesignViewEnabled(((frmLayer)_mainForm.ActiveMdiChild).DesignViewEnabled);
      }
      else
      {
        _Toolbar.SetTableDesignViewEnabled(false);
      }
    }
    /// <summary>
    /// Sources are tried in order and the first present wins: the active map's work layer, then the
    /// last selected element of the active layout control, then the active layer table.
    /// </summary>
    private void updateFormatTools()
    {
      RgBrush brush = null;
      RgPen pen = null;
      RgFont font = null;
      RgSymbol symbol = null;
      RgShadow shadow = null;

      LayoutControl lc = GetActiveLayoutControl();
      Map map = lc != null ? lc.ActiveMap : null;
      MapLayer workLayer = map != null ? map.WorkLayer : null;
      Layer layer = GetActiveLayerTable();

      if (workLayer != null)
      {
        // Work layers get content alignment; symbol and shadow come from GuiTools together with
        // brush, pen and font.
        _mainForm.PresentationsControl.IndividualFormatControl.InitExtraControls(new FontControl.AlignmentParams(true, FontControl.AlignmentType.ContentAlignment), false);

        GuiTools.GetDialogAttributes(workLayer, out brush, out pen, out font, out symbol, out shadow);

        _mainForm.PresentationsControl.IndividualFormatControl.MapLayerActivated(workLayer);
        _mainForm.PresentationsControl.IndividualFormatControl.MapLayerSelectionChanged(workLayer);
        // The table format tool is enabled only for a selected table element, so it is turned off
        // for work layers.
        _Toolbar.UpdateFormatTableTool(false);
        if (workLayer.Layer.Type == LayerType.Label)
        {
          // For label layers the alignment shown is that of the first selected key's text element;
          // with no selection the alignment control keeps its previous value.
          int[] keys = workLayer.Layer.SelectedKeys;
          if (keys != null && keys.Length > 0)
          {
            int idx = workLayer.Layer.GetObjectIndex(keys[0]);
            LayoutElement le = workLayer.Layer.GetObjectLayerElement(idx);
            if (le != null && le is TextElement)
              _mainForm.PresentationsControl.IndividualFormatControl.SetContentAlignment(((TextElement)le).Alignment);
          }
        }
        UpdateFormatTools(brush, pen, font, symbol, shadow);
        return;
      }
      // A layout control with no active map reaches this branch; its return keeps the layer-table
      // branch below from running.
      if (lc != null)
      {
        LayoutElement element = GuiTools.GetLastSelectedLayoutElement(lc);
        if (element != null)
        {
          element.GetAttributes(out brush, out pen, out font, out shadow);
          if (element is TextElement)
          {
            updateParagraphStyle(((TextElement)element).HeadingLevel);
            _mainForm.PresentationsControl.IndividualFormatControl.InitExtraControls(new FontControl.AlignmentParams(true, FontControl.AlignmentType.ContentAlignment), true);
            _mainForm.PresentationsControl.IndividualFormatControl.InitFont(font, ((TextElement)element).Alignment, ((TextElement)element).HeadingLevel);
            // The text element's font was handed to the font control together with alignment and
            // heading level, so only the fast format tools take it here, and it is cleared to keep
            // UpdateFormatTools from setting it in the font control a second time.
            _Toolbar.SetFastFormat_Font(font.Size, font.FontFamily);
            _Toolbar.SetFastFormat_SolidColor("FastFormatFontColor", font.ForeColor);
            _Toolbar.SetFastFormat_FontStyle(font.Style);
            _Toolbar.SetFastFormat_FontEffect(font.Effect);
            _mainForm.TextColorControl.SelectedColor = font.ForeColor;
            font = null;
          }
          else if (element is TOCElement)
          {
            // Table-of-contents elements use string alignment, and their font settings go through
            // UpdateTocFontSettings.
            _mainForm.PresentationsControl.IndividualFormatControl.InitExtraControls(new FontControl.AlignmentParams(true, FontControl.AlignmentType.StringAlignment), false);
            _mainForm.PresentationsControl.UpdateTocFontSettings();
          }
          else if (element is TableElement)
          {
            _mainForm.PresentationsControl.IndividualFormatControl.InitExtraControls(new FontControl.AlignmentParams(true, FontControl.AlignmentType.StringAlignment), false);
          }
          else
          {
            // Elements other than text, table-of-contents and table elements have no alignment and
            // no paragraph style.
            _mainForm.PresentationsControl.IndividualFormatControl.InitExtraControls(new FontControl.AlignmentParams(false, FontControl.AlignmentType.ContentAlignment), false);
            updateParagraphStyle(TextElementCategory.NoFormat);
          }
          _Toolbar.UpdateFormatTableTool(element is TableElement);
          UpdateFormatTools(brush, pen, font, symbol, shadow);
        }
        else
        {
          // Without a selected element the paragraph style and alignment controls are reset, and
          // the format tools keep their values.
          updateParagraphStyle(TextElementCategory.NoFormat);
          _mainForm.PresentationsControl.IndividualFormatControl.InitExtraControls(new FontControl.AlignmentParams(false, FontControl.AlignmentType.ContentAlignment), false);
        }
        return;
      }
      if (layer != null)
      {
        // Only the alignment controls are reset for an active layer table; no attributes are read.
        _mainForm.PresentationsControl.IndividualFormatControl.InitExtraControls(new FontControl.AlignmentParams(false, FontControl.AlignmentType.ContentAlignment), false);
      }
    }

    /// <summary>
    /// Null arguments leave the matching tools untouched. Toolbar colors and color pickers always
    /// follow the values given, but the format control's selections are not written while it is
    /// assigning settings to a layout element, and the brush also not while a brush distribution is
    /// active.
    /// </summary>
    private void UpdateFormatTools(RgBrush brush, RgPen pen, RgFont font, RgSymbol symbol, RgShadow shadow)
    {
      PresentationsControl_v13 pc = _mainForm.PresentationsControl;
      if (brush != null)
      {
        // The string names which fast-format color button receives the color.
        _Toolbar.SetFastFormat_SolidColor("FastFormatSolidBrush", brush.ForeColor);
        _mainForm.SolidColorControl.SelectedColor = brush.ForeColor;
        if (!pc.IndividualFormatControl.IsBrushDistributionActive &&
            !pc.IsAssigningSettingsToLayoutElement)
        {
          pc.IndividualFormatControl.SelectedBrush = brush;
        }
      }

      if (pen != null)
      {
        _Toolbar.SetFastFormat_SolidColor("FastFormatPenColor", pen.Color);
        _mainForm.PenColorControl.SelectedColor = pen.Color;
        if (!pc.IsAssigningSettingsToLayoutElement)
        {
          pc.IndividualFormatControl.SelectedPen = pen;
        }
      }

      if (font != null)
      {
        _Toolbar.SetFastFormat_Font(font.Size, font.FontFamily);
        _Toolbar.SetFastFormat_SolidColor("FastFormatFontColor", font.ForeColor);
        _Toolbar.SetFastFormat_FontStyle(font.Style);
        _Toolbar.SetFastFormat_FontEffect(font.Effect);
        _mainForm.TextColorControl.SelectedColor = font.ForeColor;
        if (!pc.IsAssigningSettingsToLayoutElement)
        {
          pc.IndividualFormatControl.SelectedFont = font;
        }
      }
      if (symbol != null && !pc.IsAssigningSettingsToLayoutElement)
      {
        pc.IndividualFormatControl.SelectedSymbol = symbol;
      }
      if (shadow != null && !pc.IsAssigningSettingsToLayoutElement)
      {
        pc.IndividualFormatControl.SelectedShadow = shadow;
      }
    }

    private void UpdateFastFormatFontSize()
    {
      MapLayer wl = GetActiveWorkLayer();
      // Label layers are skipped, and so is the case with no active work layer.
      if (wl == null || wl.Layer.Type == LayerType.Label) return;
      RgFont font = null;
      int[] keys = wl.Layer.SelectedKeys;
      // The font shown is that of the first selected object, or the layer's last used label font
      // when nothing is selected.
      if (keys != null && keys.Length > 0)
      {
        font = wl.GetLabelFont(keys[0]);
      }
      else
      {
        font = wl.LastUsedLabelFont;
      }
      _Toolbar.SetFastFormat_Font(font.Size, font.FontFamily);
    }

    private void updateParagraphStyle(TextElementCategory level)
    {
      // Unknown disables the paragraph style tool; any other level enables it and selects that
      // level.
      if (level == TextElementCategory.NoFormat)
      {
        _Toolbar.EnableParagraphStyle(false);
        return;
      }
      _Toolbar.EnableParagraphStyle(true);
      _Toolbar.SetFastFormat_ParagraphStyle(level);
    }

    /// <summary>
    /// Values handed out: 1 with no open project, 2 when no layer table or layout applies,
    /// 256/512/1024/2048 for a point/polygon/polyline/label layer table; layouts are resolved by
    /// the overload. An external layout control, when set, takes precedence over the active
    /// resource.
    /// </summary>
    internal int GetCurrentToolbarState()
    {
      if (!_Application.IsProjectOpen) return 1;

      if (_ExternalActiveLayoutControl != null)
      {
        return GetCurrentToolbarState(_ExternalActiveLayoutControl);
      }

      ProjectResource pr = GetActiveResource();
      if (pr == null) return 2;

      if (pr is Layer)
      {
        Layer layer = (Layer)pr;
        switch (layer.Type)
        {
          case LayerType.Polygon:
            return 512;
          case LayerType.Polyline:
            return 1024;
          case LayerType.Point:
            return 256;
          case LayerType.Label:
            return 2048;
        }
        // A layer table of any type other than the four listed falls back to 2.
        return 2;
      }
      else
      if (pr is Layout)
      {
        Layout layout = (Layout)pr;
        LayoutControl lc = GetLayoutControl(layout);

        return GetCurrentToolbarState(lc);
      }

      return 2;
    }

    /// <summary>
    /// Returns the state of the <see cref="SymeLor.GeoMarketing.RegioControls.LayoutControl"/> passed as parameter.
    /// </summary>
    internal int GetCurrentToolbarState(LayoutControl lc)
    {
      // Results: 2 without a control, 4 without an active map, 8 without a work layer, and
      // otherwise one bit per layer type (16 point, 32 polygon, 64 polyline, 128 label).
      int res = 0;
      if (lc == null) return 2;

      if (lc.ActiveMap == null)
      {
        res = 4;
      }
      else
      {
        // Selected map layers come from the main form's map control, not from lc; with none
        // selected, only the work layer's type counts.
        MapLayer[] ml = _mainForm.MapControl.SelectedMapLayers;
        if (ml == null || ml.Length == 0)
        {
          if (lc.ActiveMap.WorkLayer == null) return 8;

          switch (lc.ActiveMap.WorkLayer.Layer.Type)
          {
            case LayerType.Polygon:
              return 32;
            case LayerType.Polyline:
              return 64;
            case LayerType.Point:
              return 16;
            case LayerType.Label:
              return 128;
          }
          // A work layer of a type not listed gives 0 here.
          return res;
        }
        int i;
        // Bits are OR-ed across all selected layers: a polygon and a point layer selected give 32
        // | 16 = 48; repeats of one type add nothing.
        for (i = 0; i < ml.Length; i++)
        {
          switch (ml[i].Layer.Type)
          {
            case LayerType.Polygon:
              res |= 32;
              break;
            case LayerType.Polyline:
              res |= 64;
              break;
            case LayerType.Point:
              res |= 16;
              break;
            case LayerType.Label:
              res |= 128;
              break;
          }
        }
      }
      return res;
    }

    /// <summary>
    /// Without an active map, polygons may be drawn on any active layout. On a map the work layer
    /// must be a polygon or label layer that is a base layer and not segmented.
    /// </summary>
    private bool CanAddPolygon()
    {
      Map map = GetActiveMap();
      if (map == null)
      {
        return GetActiveLayout() != null;
      }
      else
      {
        if (map.WorkLayer == null || (map.WorkLayer.Layer.Type != LayerType.Polygon && map.WorkLayer.Layer.Type != LayerType.Label)) return false;
        return !map.WorkLayer.Layer.IsSegmented && map.WorkLayer.Layer.IsBaseLayer;
      }
    }

    /// <summary>
    /// Without an active map, polylines may be drawn on any active layout; on a map the work layer
    /// must be a polyline or label layer.
    /// </summary>
    private bool CanAddPolyline()
    {
      Map map = GetActiveMap();

      if (map == null)
      {
        return GetActiveLayout() != null;
      }
      else
      {
        if (map.WorkLayer == null || (map.WorkLayer.Layer.Type != LayerType.Polyline && map.WorkLayer.Layer.Type != LayerType.Label)) return false;
        return true;

      }
    }

    /// <summary>
    /// Points can be added only to a point work layer on an active map, never to a layout alone.
    /// </summary>
    private bool CanAddPoint()
    {
      Map map = GetActiveMap();
      if (map == null) return false;
      if (map.WorkLayer == null) return false;
      return map.WorkLayer.Layer.Type == LayerType.Point;
    }

    internal void UpdateUndoRedoButton()
    {
      String undoLabel, redoLabel;
      bool undoOn, redoOn;
      ProjectResource undoResource = GetUndoResource();
      ProjectResource redoResource = GetRedoResource();

      // A missing resource disables its button with an empty label; otherwise the button follows
      // CanUndo or CanRedo and shows a label only when enabled.
      if (undoResource == null)
      {
        _Toolbar.EnableUndoButton(false, "");
      }
      else
      {
        if (undoResource.IsDisposed) return;
        undoOn = undoResource.CanUndo();
        undoLabel = undoOn ? undoResource.UndoLabel() : "";
        _Toolbar.EnableUndoButton(undoOn, undoLabel);
      }

      if (redoResource == null)
      {
        _Toolbar.EnableRedoButton(false, "");
      }
      else
      {
        if (redoResource.IsDisposed) return;
        redoOn = redoResource.CanRedo();
        redoLabel = redoOn ? redoResource.RedoLabel() : "";
        _Toolbar.EnableRedoButton(redoOn, redoLabel);
      }
      return;
    }

    /// <summary>
    /// Returns true at once when no project is open. It returns false, leaving the resource open,
    /// when ContinueClosingIfDirty declines.
    /// </summary>
    internal bool CloseResource(ProjectResource resource)
    {
      if (!_Application.IsProjectOpen) return true;
      if (ContinueClosingIfDirty(resource, null))
      {
        _Application.Project.CloseResource(resource);
        return true;
      }
      return false;
    }


    /// <summary>
    /// Plugins are asked first; only if they agree are all dirty resources checked, with null
    /// standing for every resource.
    /// </summary>
    public bool BeforeCloseAllDocuments()
    {
      if (!_Application.IsProjectOpen) return true;

      if (!GuiPluginManager.BeforeCloseAllResources()) return false;
      return ContinueClosingIfDirty(null, null);
    }

    #endregion

    #region IGuiManager Interface
    /// <summary>
    /// Closes all resources after saving the modified resources and in case the flag <paramref name="saveSessionToProject"/> is true,
    ///  saves the current session to the project metadata collection.
    /// </summary>
    /// <param name="saveSessionToProject">Specifies if the current session to be saved to the project metadata collection.</param>
    /// <returns>
    /// False if the user canceled the selected operation (save, save as)
    /// </returns>
    /// <seealso cref="SaveSessionToProject"/>
    public bool CloseAllResources(bool saveSessionToProject)
    {
      // Defaults to showing save dialogs.
      return CloseAllResources(true, saveSessionToProject);
    }

    /// <summary>
    /// Closes all resources after saving the modified resources and in case the flag <paramref name="saveSessionToProject"/> is true,
    /// saves the current session to the project metadata collection.
    /// Show save dialogs.
    /// </summary>
    /// <param name="showSaveDialogs">Specifies if save dialogs for document (resources) to be shown.</param>
    /// <param name="saveSessionToProject">Specifies if the current session to be saved to the project metadata collection.</param>
    /// <returns>
    /// False if the user canceled the selected operation (save, save as)
    /// </returns>
    /// <seealso cref="SaveSessionToProject"/>
    public bool CloseAllResources(bool showSaveDialogs, bool saveSessionToProject)
    {
      if (!_Application.IsProjectOpen) return true;

      // Without save dialogs neither the plugin check nor the dirty-resource prompt runs, so
      // everything is closed without asking.
      bool doClose = true;
      if (showSaveDialogs)
      {
        doClose = GuiPluginManager.BeforeCloseAllResources();
      }
      if (doClose)
      {
        // The session is written before plugins and resources close, so it still lists the
        // resources that are open.
        if (saveSessionToProject)
          SaveSessionToProject();
        GuiPluginManager.CloseAllResources();
      }
      else return false;
      if (showSaveDialogs)
      {
        doClose = ContinueClosingIfDirty(null, null);
      }
      if (doClose)
      {
        // OverViewControl updates are bracketed by BeginActions and EndActions on both the success
        // and failure paths.
        _mainForm.OverViewControl.BeginActions();
        // Saving the session clears _keepActivePageOfClosingLayouts while the resources close; it
        // is set back to true in both outcomes.
        if (saveSessionToProject)
          _keepActivePageOfClosingLayouts = false;

        // A failed close shows an error and returns false after restoring the flag and ending the
        // overview actions.
        if (!_Application.Project.CloseResources())
        {
          GuiMessages.ShowError(StringTable.Get("Msg_CannotCloseResources"));
          _keepActivePageOfClosingLayouts = true;
          _mainForm.OverViewControl.EndActions();
          return false;
        }
        _keepActivePageOfClosingLayouts = true;
        _mainForm.OverViewControl.EndActions();
        return true;
      }
      return false;
    }


    #endregion

    #region Methods

    /// <summary>
    /// Saves the current session to the the <see cref="SymeLor.GeoMarketing.Api.Project"/> metadata collection.
    /// </summary>
    public void SaveSessionToProject()
    {
      // SaveSession writes into a StringBuilder; the text is stored under the
      // "ProjectOpenResources" key, replaced if present and added if not, so the metadata holds
      // one entry that LoadSessionFromProject reads back.
      if (_Application.Project != null)
      {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        SaveSession(sb);
        if (_Application.Project.Metadata.ContainsKey("ProjectOpenResources"))
        {
          _Application.Project.Metadata["ProjectOpenResources"] = sb.ToString();
        }
        else
        {
          _Application.Project.Metadata.Add("ProjectOpenResources", sb.ToString());
        }
      }
    }

    /// <summary>
    /// Opens the <see cref="SymeLor.GeoMarketing.Api.Project"/> resources, previously saved with the method <see cref="SaveSessionToProject"/>
    /// </summary>
    public void LoadSessionFromProject()
    {
      // Restoring runs only when the RestoreWorkspace setting is on and the metadata key exists;
      // any exception is caught and ignored, so opening the project goes on.
      try
      {
        if (_Application.Project != null)
        {
          if (_Application.Settings.RestoreWorkspace && _Application.Project.Metadata.ContainsKey("ProjectOpenResources"))
          {
            OpenSessionFromXml(_Application.Project.Metadata["ProjectOpenResources"]);
          }
        }
      }
      catch { }
    }


    /// <summary>
    /// Counts dirty map layers per base-layer key. A table is offered for saving only when the
    /// count equals its GlobalOpenInstances, that is when removal would drop its last open
    /// instance. Example: a dirty table open in three map layers, with two of them removed, gives 2
    /// against 3 and no prompt; removing all three prompts.
    /// </summary>
    internal bool ContinueRemoveLayersFromMap(System.Collections.ObjectModel.Collection<MapLayer> mapLayers)
    {
      System.Collections.Hashtable htLayerTypes = new System.Collections.Hashtable();
      for (int i = 0; i < mapLayers.Count; i++)
      {
        if (mapLayers[i].Layer.IsDirty)
        {
          if (htLayerTypes.ContainsKey(mapLayers[i].Layer.BaseLayer.Key))
          {
            int n = (int)htLayerTypes[mapLayers[i].Layer.BaseLayer.Key];
            n++;
            htLayerTypes[mapLayers[i].Layer.BaseLayer.Key] = n;
          }
          else
          {
            htLayerTypes.Add(mapLayers[i].Layer.BaseLayer.Key, 1);
          }
        }
      }
      if (htLayerTypes.Count == 0)
        return true;

      System.Collections.ArrayList tables = new System.Collections.ArrayList();

      foreach (object layerKey in htLayerTypes.Keys)
      {
        Layer tbl = RegioApplication.Project.Layers[(string)layerKey];
        if (tbl.GlobalOpenInstances == (int)htLayerTypes[(string)layerKey])
        {
          tables.Add(tbl);
        }
      }
      // Dirty layers whose tables stay open elsewhere need no prompt, so removal goes on.
      if (tables.Count == 0)
        return true;

      Layer[][] structures = new Layer[tables.Count][];
      for (int j = 0; j < tables.Count; j++)
      {
        Layer t = (Layer)tables[j];
        structures[j] = t.CreateStructure();
      }

      frmSaveDocuments f = new frmSaveDocuments();
      f.Init(null, structures);
      f.StartPosition = FormStartPosition.CenterParent;
      DialogResult dr = f.ShowDialog(_mainForm);
      // Cancel stops the removal and returns false; Yes saves the documents chosen in the dialog;
      // any other result goes on without saving.
      if (dr == DialogResult.Cancel)
      {
        f.Dispose();
        return false;
      }
      else if (dr == DialogResult.Yes)
      {
        for (int i = 0; i < f.DocumentsToSave.Length; i++)
        {
          f.DocumentsToSave[i].Save();
        }
      }
      f.Dispose();
      return true;
    }

    /// <summary>
    /// Check if we have a layout layer that should be saved before the LayoutContainer is delete
    /// </summary>
    internal bool ContinueDeleteLayoutElements(Layout layout, System.Collections.ObjectModel.Collection<LayoutElement> LayerContainers)
    {
      frmSaveDocuments f = new frmSaveDocuments();
      // The layout reports the keys of tables that need saving before the given containers are
      // deleted; no keys means no prompt.
      string[] strTableKeys = layout.GetLayersToSaveBeforeClose(LayerContainers);
      if (strTableKeys == null || strTableKeys.Length == 0) return true;

      Layer[][] structures = new Layer[strTableKeys.Length][];
      for (int i = 0; i < strTableKeys.Length; i++)
      {
        Layer t = _Application.Project.Layers[strTableKeys[i]];
        structures[i] = t.CreateStructure();
      }

      f.Init(null, structures);
      f.StartPosition = FormStartPosition.CenterParent;

      // Cancel returns false so the elements stay; Yes saves the chosen documents; any other
      // result goes on without saving.
      DialogResult result = f.ShowDialog(_mainForm);
      if (result == DialogResult.Cancel)
      {
        f.Dispose();
        return false;
      }
      else if (result == DialogResult.Yes)
      {
        for (int i = 0; i < f.DocumentsToSave.Length; i++)
        {
          f.DocumentsToSave[i].Save();
        }
      }
      f.Dispose();

      return true;
    }

    #endregion
  }
}
