/*
 * Keeps the browser's toolbar in step with the selected tab of ultraTabControl1. Each time the
 * selection changes, the handler looks up tools by key in ultraToolbarsManager1 and sets their
 * visibility for the form (index 0), summary (1), chart (2) or report (3) page. It first settles
 * the compare, group and layer combos and refills the summary sheet when that page comes up. It
 * then applies one block of visibility settings per tab, calling GetReport on the report tab.
 * Finally SetDnBTool shows a source-specific link tool on the form tab only, with the tab index,
 * the LayerCombo selection and _TargetLayer as the state read throughout.
 */
using System;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.RegioControls;
using Infragistics.Win;
using Infragistics.Win.UltraWinToolbars;
using System.Globalization;
using FarPoint.Win.Spread;

namespace SymeLor.GeoMarketing.DataApi
{
	/// <summary>
	/// The main control to analyze data. It contains several tab page for different
  /// representations as well as toolbars as specific tools.
	/// </summary>
	partial class FilteredDataBrowser : System.Windows.Forms.UserControl
	{
    //------------------------------ Event handling ------------------------------

    /// <summary>
    /// Detects which tab page is active and switches the toolbar.
    /// </summary>
    /// <param name="sender">Event caller.</param>
    /// <param name="e">Arguments.</param>
    private void ultraTabControl1_SelectedTabChanged(object sender, Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventArgs e)
    {
      // The compare pair is only evaluated on the summary tab (index 1); every other tab hides it
      // in the outer else branch.
      if (ultraTabControl1.SelectedTab.Index == 1)
      {
        // The layer combo's selection decides the compare case: index 0 is treated apart from any
        // higher index, the same split the form tab block uses further down.
        ComboBoxTool ct = (ComboBoxTool)ultraToolbarsManager1.Tools["LayerCombo"];
        
        // Set compare combo visible if data comes from open project
        if (ct.SelectedIndex > 0)
        {
          // _TargetLayer is compared with the application's open project through a ProjectResource
          // cast; whichever branch runs, CompareCombo and LabelCompare end up hidden.
          if ((_TargetLayer as ProjectResource).Project != GuiComponentAccessor.Instance.RegioApplication.Project)
          {
            ultraToolbarsManager1.Tools["CompareCombo"].SharedProps.Visible = false;
            ultraToolbarsManager1.Tools["LabelCompare"].SharedProps.Visible = false;
          }
          else
          {
            ultraToolbarsManager1.Tools["CompareCombo"].SharedProps.Visible = false;
            ultraToolbarsManager1.Tools["LabelCompare"].SharedProps.Visible = false;
          }
        }
        else
        {
          ultraToolbarsManager1.Tools["CompareCombo"].SharedProps.Visible = false;
          ultraToolbarsManager1.Tools["LabelCompare"].SharedProps.Visible = false;
        }
      }
      else
      {
        ultraToolbarsManager1.Tools["CompareCombo"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["LabelCompare"].SharedProps.Visible = false;
      }

      // The summary sheet is refilled each time its tab is selected, so its figures follow the
      // current data rather than what was shown last time. SetWidth runs after FillWithData.
      // Before the browser got its first objects, the sheet is not yet a summary sheet.
      if (ultraTabControl1.SelectedTab.Index == 1 && fpStatistics.Sheets[0] is SummarySheetView)
      {
        (fpStatistics.Sheets[0] as SummarySheetView).FillWithData();
        (fpStatistics.Sheets[0] as SummarySheetView).SetWidth();
      }

      // To set group combo visible / invisible depending on whether the chart tab page is currently shown
      if (ultraTabControl1.SelectedTab.Index == 2)
      {
        (ultraToolbarsManager1.Tools["GroupCombo"] as ComboBoxTool).SharedProps.Visible = true;
        // The label is switched together with the combo so the pair is always shown or hidden as
        // one.
        ultraToolbarsManager1.Tools["LabelGroup"].SharedProps.Visible = true;
      }
      else
      {
        (ultraToolbarsManager1.Tools["GroupCombo"] as ComboBoxTool).SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["LabelGroup"].SharedProps.Visible = false;
      }

      // The layer combo and its label are hidden only on the report tab (index 3) and shown on
      // every other tab, so the LayerCombo selection read later for the form tab belongs to a
      // visible control.
      if (ultraTabControl1.SelectedTab.Index == 3)
      {
        (ultraToolbarsManager1.Tools["LayerCombo"] as ComboBoxTool).SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["LabelLayer"].SharedProps.Visible = false;
      }
      else
      {
        (ultraToolbarsManager1.Tools["LayerCombo"] as ComboBoxTool).SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["LabelLayer"].SharedProps.Visible = true;
      }

      // When form view tab is selected, show all tools relevant for form view
      if (ultraTabControl1.SelectedTab.Index == 0)
      {
        // The PDFNavi toolbar and the page navigation and zoom tools belong to the report tab;
        // they are hidden here and shown only in the index 3 block.
        ultraToolbarsManager1.Toolbars["PDFNavi"].Visible = false;
        ultraToolbarsManager1.Tools["First"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["Next"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["Previous"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["Last"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["PageNumber"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["PageZoom"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["PagesCount"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ZoomIn"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ZoomOut"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ReportView"].SharedProps.Visible = false;

        // RemoveSelectedObjects, AddColumnGroup, FitInMap and SelectInMap are set again by the
        // LayerCombo check below, so the values assigned there are the ones that take effect.
        ultraToolbarsManager1.Tools["Print"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["RemoveSelectedObjects"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["AddColumnGroup"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["ShowInMap"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["FitInMap"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["SelectInMap"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["ChartType"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ReportMap"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ReportSummary"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ReportChart"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ReportList"].SharedProps.Visible = false;

        // TransferObjects is offered only when a target layer exists and belongs to a project
        // other than the application's open one; the null test comes first, so the cast is never
        // dereferenced for a null layer.
        if (_TargetLayer != null && (_TargetLayer as ProjectResource).Project != GuiComponentAccessor.Instance.RegioApplication.Project)
          {
            ultraToolbarsManager1.Tools["TransferObjects"].SharedProps.Visible = true;
          }
          else
          {
          ultraToolbarsManager1.Tools["TransferObjects"].SharedProps.Visible = false;
          }
        // The tool groups of the summary, chart and report tabs are hidden while the form view is
        // shown.
        ultraToolbarsManager1.Tools["CustomizeGroups"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["SummaryComponents"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ChartComponents"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ListComponents"].SharedProps.Visible = false;

        // Layer combo index 0 keeps RemoveSelectedObjects and AddColumnGroup visible; any other
        // index hides those two, while the filter and map tools stay visible in both cases.
        // Example: SelectedIndex 2 leaves Filter shown but AddColumnGroup hidden.
        if ((ultraToolbarsManager1.Tools["LayerCombo"] as ComboBoxTool).SelectedIndex == 0)
        {
          ultraToolbarsManager1.Tools["RemoveSelectedObjects"].SharedProps.Visible = true;
          ultraToolbarsManager1.Tools["AddColumnGroup"].SharedProps.Visible = true;
          ultraToolbarsManager1.Tools["Filter"].SharedProps.Visible = true;
          ultraToolbarsManager1.Tools["FilterDelete"].SharedProps.Visible = true;
          ultraToolbarsManager1.Tools["FitInMap"].SharedProps.Visible = true;
          ultraToolbarsManager1.Tools["SelectInMap"].SharedProps.Visible = true;
        }
        else
        {
          ultraToolbarsManager1.Tools["RemoveSelectedObjects"].SharedProps.Visible = false;
          ultraToolbarsManager1.Tools["AddColumnGroup"].SharedProps.Visible = false;
          ultraToolbarsManager1.Tools["Filter"].SharedProps.Visible = true;
          ultraToolbarsManager1.Tools["FilterDelete"].SharedProps.Visible = true;
          ultraToolbarsManager1.Tools["FitInMap"].SharedProps.Visible = true;
          ultraToolbarsManager1.Tools["SelectInMap"].SharedProps.Visible = true;
        }

        // Settings is a report tab tool and stays hidden in form view.
        ultraToolbarsManager1.Tools["Settings"].SharedProps.Visible = false;
      }

      // When summary view is selected, show all tools relevant for summary view
      else if (ultraTabControl1.SelectedTab.Index == 1)
      {
        // On the summary tab, Print, the map tools and CustomizeGroups are shown, while the object
        // editing and report tools are hidden. Filter and FilterDelete are not set in this block,
        // so they keep the visibility left by the tab shown before.
        ultraToolbarsManager1.Tools["AddColumnGroup"].SharedProps.Visible = false;
        ultraToolbarsManager1.Toolbars["PDFNavi"].Visible = false;
        ultraToolbarsManager1.Tools["First"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["Next"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["Previous"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["Last"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["PageNumber"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["PageZoom"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["PagesCount"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ZoomIn"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ZoomOut"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ReportView"].SharedProps.Visible = false;

        ultraToolbarsManager1.Tools["Print"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["RemoveSelectedObjects"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["AddColumnGroup"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ShowInMap"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["FitInMap"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["SelectInMap"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["ChartType"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["Settings"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ReportMap"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ReportSummary"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ReportChart"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ReportList"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["TransferObjects"].SharedProps.Visible = false;
        // CustomizeGroups is shown on the summary tab only; every other tab block hides it.
        ultraToolbarsManager1.Tools["CustomizeGroups"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["SummaryComponents"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ChartComponents"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ListComponents"].SharedProps.Visible = false;
      }

      // When chart view is selected, show all tools relevant for chart view
      else if (ultraTabControl1.SelectedTab.Index == 2)
      {
        // The chart tab keeps only the map tools and ChartType among the object tools. It is the
        // one tab that hides Print.
        ultraToolbarsManager1.Tools["AddColumnGroup"].SharedProps.Visible = false;
        ultraToolbarsManager1.Toolbars["PDFNavi"].Visible = false;
        ultraToolbarsManager1.Tools["First"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["Next"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["Previous"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["Last"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["PageNumber"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["PageZoom"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["PagesCount"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ZoomIn"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ZoomOut"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ReportView"].SharedProps.Visible = false;

        ultraToolbarsManager1.Tools["Print"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["RemoveSelectedObjects"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["AddColumnGroup"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ShowInMap"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["FitInMap"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["SelectInMap"].SharedProps.Visible = true;
        // ChartType is visible only on the chart tab; the form, summary and report blocks all hide
        // it.
        ultraToolbarsManager1.Tools["ChartType"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["Settings"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ReportMap"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ReportSummary"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ReportChart"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ReportList"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["TransferObjects"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["CustomizeGroups"].SharedProps.Visible = false;
        // Unlike the summary block, the chart block sets Filter and FilterDelete explicitly, so
        // they are hidden whatever tab came before.
        ultraToolbarsManager1.Tools["Filter"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["FilterDelete"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["SummaryComponents"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ChartComponents"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ListComponents"].SharedProps.Visible = false;
      }

      // When report view is selected, show all tools relevant for report view
      else if (ultraTabControl1.SelectedTab.Index == 3)
      {
        // On the report tab, the PDFNavi toolbar and the page navigation and zoom tools appear,
        // and the map, filter and object editing tools are hidden.
        ultraToolbarsManager1.Tools["AddColumnGroup"].SharedProps.Visible = false;
        ultraToolbarsManager1.Toolbars["PDFNavi"].Visible = true;
        ultraToolbarsManager1.Tools["First"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["Next"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["Previous"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["Last"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["PageNumber"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["PageZoom"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["PagesCount"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["ZoomIn"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["ZoomOut"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["ReportView"].SharedProps.Visible = true;

        ultraToolbarsManager1.Tools["Print"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["RemoveSelectedObjects"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["AddColumnGroup"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ShowInMap"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["FitInMap"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["SelectInMap"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["ChartType"].SharedProps.Visible = false;
        // Settings, the four Report tools and the three Components tools are visible only in this
        // block; every other tab hides them.
        ultraToolbarsManager1.Tools["Settings"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["ReportMap"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["ReportSummary"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["ReportChart"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["ReportList"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["TransferObjects"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["CustomizeGroups"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["Filter"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["FilterDelete"].SharedProps.Visible = false;
        ultraToolbarsManager1.Tools["SummaryComponents"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["ChartComponents"].SharedProps.Visible = true;
        ultraToolbarsManager1.Tools["ListComponents"].SharedProps.Visible = true;
        // GetReport runs after the toolbar is set up, and again each time the report tab is
        // selected.
        GetReport();
      }
      // SetDnBTool runs for every tab, after the blocks above, so the link tool's visibility
      // follows both the current tab and the current target layer.
      SetDnBTool();
    }

    /// <summary>
    /// Shows the OpenDnBPage tool on the form tab only, and only when the target layer's metadata
    /// has a LayerSource entry that, lower-cased with the invariant culture, equals a fixed source
    /// name; otherwise the tool is hidden.
    /// </summary>
    private void SetDnBTool()
    {
      // The lookup is checked for null first; when it yields null, the method changes nothing.
      if (ultraToolbarsManager1.Tools["OpenDnBPage"] != null)
      {
        // The conditions are ordered so that _TargetLayer is tested for null and ContainsKey runs
        // before the metadata indexer is read. Lower-casing with InvariantCulture makes the
        // comparison ignore case the same way in every locale, so a source value stored with
        // capitals still matches the lower-case literal.
        if (ultraTabControl1.SelectedTab.Index == 0 &&
            _TargetLayer != null && _TargetLayer.Metadata.ContainsKey("LayerSource") &&
            (_TargetLayer.Metadata["LayerSource"].ToLower(CultureInfo.InvariantCulture).Equals("dun & bradstreet, inc.")))
        {
          ultraToolbarsManager1.Tools["OpenDnBPage"].SharedProps.Visible = true;
        }
        else
        {
          ultraToolbarsManager1.Tools["OpenDnBPage"].SharedProps.Visible = false;
        }
      }
    }
	}
}
