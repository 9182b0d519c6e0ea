/*
 * Wraps chart mode enum values as combo box entries, so a ComboBox can hold the mode and display a
 * localized label at the same time. ObjectModeComboEntry wraps DocumentChartObjectMode and
 * SourceModeComboEntry wraps ChartDataSourceMode. Each entry takes its mode in the constructor and
 * exposes it read-only, and ToString picks the label for that mode from GuiStrings.
 */
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using System;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Presentations.Charts.Version_15
{
  internal class ObjectModeComboEntry
  {
    /// <summary>
    /// Set only by the constructor, so an entry always reports the mode it was created with.
    /// </summary>
    private DocumentChartObjectMode _mode;

    public ObjectModeComboEntry(DocumentChartObjectMode mode)
    {
      _mode = mode;
    }

    public DocumentChartObjectMode DocumentChartObjectMode
    {
      get { return _mode; }
    }

    public override string ToString()
    {
      // Only Single and Combined have labels; any other mode displays as an empty string.
      if (_mode == DocumentChartObjectMode.Single)
        return GuiStrings.ChartControl_CmbEntry_Single;
      else if (_mode == DocumentChartObjectMode.Combined)
        return GuiStrings.ChartControl_CmbEntry_Combined;
      else
        return "";
    }
  }

  internal class SourceModeComboEntry
  {
    private ChartDataSourceMode _mode;

    public SourceModeComboEntry(ChartDataSourceMode mode)
    {
      _mode = mode;
    }

    public ChartDataSourceMode ChartDataSourceMode
    {
      get { return _mode; }
    }

    /// <summary>
    /// Objects is labelled with the KeepObjects string. Any mode not listed shows as an empty
    /// entry.
    /// </summary>
    public override string ToString()
    {
      if (_mode == ChartDataSourceMode.All)
        return GuiStrings.ChartControl_CmbEntry_SourceAll;
      else if (_mode == ChartDataSourceMode.Formula)
        return GuiStrings.ChartControl_CmbEntry_SourceFormula;
      else if (_mode == ChartDataSourceMode.Selection)
        return GuiStrings.ChartControl_CmbEntry_SourceSelected;
      else if (_mode == ChartDataSourceMode.Objects)
        return GuiStrings.ChartControl_CmbEntry_KeepObjects;
      else if (_mode == ChartDataSourceMode.Visibility)
        return GuiStrings.ChartControl_CmbEntry_SourceVisibility;
      else
        return "";
    }
  }
}
