/*
 * Keeps wizard page settings in static fields, so values chosen on one page outlive the dialog
 * instance and can be read again when the user moves between pages. Presentation, location-update
 * and import choices each sit in their own class. The import choices get their starting values
 * from InitDefault, which picks a layer from the country data or the open project. Assigning
 * SelectedLayer also refreshes SelectedLayerName, which keeps the last name seen.
 */
using SymeLor.GeoMarketing.Api;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.QuickStart
{
  #region common settings --------------------------------------------
  // Keeps Settings independent from Dialoginstances for multiple calls
  // between the wizard pages.
  internal class DialogSettingsCommon
  {
    public static PresentationType LayerPresentationType = PresentationType.Individual;
    public static string PresentationColumnName = "";
    public static ColumnValueType PresentationColumnValueType = ColumnValueType.None;
    public static string[] PresentationChartColumnNames = null;
    public static bool IsLayerPresentationTypeTouched = false;
    public static string CountryCode = null;
  }
  #endregion

  #region ResetMarkupLayerPageImpl--------------------------------------

  internal class DialogSettingsUpdateLocations
  {
    public static bool OverwriteData = true;
    public static bool DeleteUnmatchedObjects = true;
    public static bool RepositionLocations = true;
    public static bool CreateBackupLayer = true;
  }
  #endregion

  #region ImportDataPageImpl ---------------------------------------------

  internal class DialogSettingsImportData
  {
    /// <summary>
    /// The setter copies the layer's name into SelectedLayerName only for a non-null layer, so
    /// assigning null keeps the previous name.
    /// </summary>
    public static Layer SelectedLayer
    {
      get
      {
        return _selectedLayer;
      }
      set
      {
        _selectedLayer = value;
        if (_selectedLayer != null)
        {
          SelectedLayerName = _selectedLayer.Name;
        }
      }
    }

    private static Layer _selectedLayer = null;
    public static CountryInfo CountryInfo = null;
    public static bool IsDefaultLayer = false;
    public static string SelectedLayerName = "";

    /// <summary>
    /// The layer comes from the first of these that applies: the default country's default layers,
    /// then the first entry in CountryInfos that has any, then the project's first layer. If
    /// DefaultCountryInfo is null, only the project layer is tried. If nothing applies, every field
    /// keeps its earlier value.
    /// </summary>
    public static void InitDefault()
    {
      CountryInfo cInfo = QuickStartManager.DefaultCountryInfo;
      if (cInfo != null)
      {
        if (cInfo.DefaultLayers.Length > 0)
        {
          // Init with first layer of the default country
          DialogSettingsImportData.CountryInfo = cInfo;
          DialogSettingsImportData.SelectedLayer = SymeLor.GeoMarketing.Api.Import.ImportTools.GetPostcodeLayer(cInfo.DefaultLayers);
          DialogSettingsImportData.IsDefaultLayer = true;
          return;
        }
        else
        {
          // This loop runs only when the default country has no default layers, and it stops at
          // the first country in list order that has some.
          foreach (CountryInfo tmpCInfo in QuickStartManager.CountryInfos)
          {
            if (tmpCInfo.DefaultLayers.Length > 0)
            {
              DialogSettingsImportData.CountryInfo = tmpCInfo;
              DialogSettingsImportData.SelectedLayer = SymeLor.GeoMarketing.Api.Import.ImportTools.GetPostcodeLayer(tmpCInfo.DefaultLayers);
              DialogSettingsImportData.IsDefaultLayer = true;
              return;
            }
          }
        }
      }
      // CountryInfo is left as it was here, and IsDefaultLayer is set to false because the layer
      // comes from the project, not from country defaults.
      if (QuickStartManager.RegioApplication.Project.Layers.Count > 0)
      {
        // Init with first layer of the current opened project
        Layer layer = QuickStartManager.RegioApplication.Project.Layers[0];
        DialogSettingsImportData.IsDefaultLayer = false;
        DialogSettingsImportData.SelectedLayer = layer;
        return;
      }
    }
  }
  #endregion
}
