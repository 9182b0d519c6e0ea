/*
 * Maps each dialog, wizard and presentation of the interface to the file name of a help page, held
 * as string constants. A value may end in # and an anchor name, which points to a section within
 * the page. Many keys share one page, so several parts of the interface open the same help topic.
 * The class holds no logic and only supplies these names.
 */
namespace SymeLor.GeoMarketing.Gui {
    /// <summary>
    /// Being const, each value is copied into the code that uses it at compile time, so a changed
    /// page name takes effect only after that code is rebuilt.
    /// </summary>
    internal class HelpTopics {

        /// <summary>
        /// Both replace-project-layer keys give the same page.
        /// </summary>
        public const string TaskReplaceProjectLayerPrologDialog = "Kartenstand_aktualisieren.htm";
        public const string TaskReplaceProjectLayerDialog = "Kartenstand_aktualisieren.htm";
        public const string TaskCalcGrowthOptionsDialog = "Gebietsbewertung_Wachstumschan.htm";
        public const string TaskCompareDistrictsDialog = "Gebietsbericht_erstellen.htm";
        /// <summary>
        /// All three TaskLocationRanking keys give the same page.
        /// </summary>
        public const string TaskLocationRankingDialog = "Standortpotenziale_ermitteln.htm";
        public const string TaskLocationRanking_ReportColumnsDialog = "Standortpotenziale_ermitteln.htm";
        public const string TaskLocationRanking_ZoneParamsDialog = "Standortpotenziale_ermitteln.htm";
        public const string TaskCompositionListDialog = "Zuordnungslisten_erstellen.htm";
        /// <summary>
        /// From here through TableStructureDialog the keys are sorted alphabetically, ignoring
        /// case; a key added to this block should keep that order.
        /// </summary>
        public const string ABCPresentation = "abc-analyse.htm";
        public const string AdvancedLabelOptions = "schrift_formatieren.htm";
        /// <summary>
        /// The text after # names an anchor, so the help opens at that section instead of at the
        /// top of the page.
        /// </summary>
        public const string AutoImportChooseTargetLayer = "Zusammenfassung.htm#aufzeichnen";
        public const string CalcLocalPotential = "potenziallayer_berechnen.htm";
        public const string CharacteristicsPresentation = "merkmale.htm";
        public const string ChartsPresentation = "diagramme.htm";
        public const string ColorGradient = "farbe_einstellen.htm";
        /// <summary>
        /// ColorPicker, DefineFillDialog and TransparencyValue give the same page without an
        /// anchor.
        /// </summary>
        public const string ColorPicker = "fuellung_formatieren.htm";
        /// <summary>
        /// ColorRamp, FillDistribution and SelectColorRamp give the same page and the same anchor.
        /// </summary>
        public const string ColorRamp = "fuellung_formatieren.htm#verteilung";
        public const string ColorRampPalette = "palette.htm";
        public const string ColumnPropertiesDialog = "tabellenspalten.htm";
        public const string CommonCalculations = "tabellenwerte.htm";
        public const string CreateCirclesWizard = "kreise_erzeugen.htm";
        public const string CreateVoronois = "voronoi-layer.htm";
        public const string CreateZones = "zonen_berechnen.htm";
        public const string DataTransferWizard = "layerdaten_transferieren.htm";
        public const string DefineFillDialog = "fuellung_formatieren.htm";
        public const string DefineFontDialog = "schrift_formatieren.htm";
        public const string DefinePenDialog = "linie_formatieren.htm";
        public const string DefineShadowDialog = "schatten_formatieren.htm";
        public const string DefineSymbolDialog = "symbol_formatieren.htm";
        public const string DelaunayPresentation = "delaunay-analyse.htm";
        public const string DeleteResourcesDeniedDialog = "projektinhalt_ansicht.htm";
        public const string DistanceTableWizard = "entfernungstabelle.htm";
        public const string DistanceToAssignedLocation = "entfernung_zum_zugeordneten_standort.htm";
        public const string DistanceToLocation = "entfernung_zum_naechsten_standort.htm";
        public const string DotDensityPresentation = "punktdichte.htm";
        /// <summary>
        /// ExportDefaultLayoutTemplate and ExportLayout share page and anchor, while
        /// ExportLayoutWithMap gives the same page without the anchor.
        /// </summary>
        public const string ExportDefaultLayoutTemplate = "dokumente.htm#dokumentvorlage";
        /// <summary>
        /// This key gives an anchor within layer.htm, the page that several other keys give without
        /// an anchor.
        /// </summary>
        public const string ExportLayerAsTemplate = "layer.htm#layer_in_kartenbibliothek_speichern";
        public const string ExportLayout = "dokumente.htm#dokumentvorlage";
        public const string ExportLayoutWithMap = "dokumente.htm";
        public const string ExportWizard = "exportieren.htm";
        public const string FillDistribution = "fuellung_formatieren.htm#verteilung";
        public const string FormatTable = "tabelle_einstellen.htm#darstellungsoptionen";
        public const string GetBookmarkName = "lesezeichen.htm";
        public const string GetColumnTitle = "tabellenspalten.htm#eigenschaften";
        /// <summary>
        /// GetCorrectAddress, LookupValue and ShowImportGeocodeErrors name the same page;
        /// LookupValue writes the name all in lower case.
        /// </summary>
        public const string GetCorrectAddress = "Aufgetretene_Fehler_beheben.htm";
        public const string GetId = "glossar.htm#kennung";
        /// <summary>
        /// GetId2 gives a page of its own, not an anchor within the page that GetId gives.
        /// </summary>
        public const string GetId2 = "zusammenfassen.htm";
        public const string GetProjectFilename = "Projekt_oeffnen.htm";
        public const string GridPresentation = "3d-gitternetz.htm";
        public const string Huff = "huff-modell_berechnen.htm";
        public const string ImportDuplicateLayersDialog = "layer.htm";
        public const string ImportWizard = "importieren.htm";
        public const string InfoToolSettings = "infos_abrufen.htm";
        /// <summary>
        /// LabelColumnsDialog and LabelFontsDialog give the same anchor; their page names differ
        /// only in the case of the first letter.
        /// </summary>
        public const string LabelColumnsDialog = "schrift_formatieren.htm#spalten";
        /// <summary>
        /// LabelDialog, DefineFontDialog, AdvancedLabelOptions and LabelSettings give this page
        /// without an anchor.
        /// </summary>
        public const string LabelDialog = "schrift_formatieren.htm";
        public const string LabelFontsDialog = "Schrift_formatieren.htm#spalten";
        public const string LayoutElementProperties = "Layoutobjekte.htm";
        public const string LayoutGenerator = "layoutgenerator.htm";
        public const string LinkColumn = "Tabellendaten_verknuepfen.htm";
        public const string LoadDefaultLayerSettings = "karteninhalt.htm";
        public const string LookupValue = "aufgetretene_fehler_beheben.htm";
        public const string MapBookmarksDialog = "lesezeichen.htm";
        public const string MapGrid = "gradnetz_einstellen.htm";
        public const string MapLegendSettings = "legende_einfuegen.htm";
        /// <summary>
        /// ImportDuplicateLayersDialog, MapObjectProperties, PreDeleteResourcesDialog and
        /// SaveDefaultLayerSettings all give layer.htm.
        /// </summary>
        public const string MapObjectProperties = "layer.htm";
        public const string MapScale = "massstab.htm";
        public const string NewColumnDialog = "tabellenspalten.htm#neue_spalte";
        public const string NorthArrow = "nordpfeil.htm";
        public const string OptimizeCaptions = "beschriftung_automatisch_anordnen.htm";
        public const string PageSetupDialog = "seite_einrichten.htm";
        public const string PictogramPresentation = "piktogramme.htm";
        public const string PortfolioPresentation = "portfolio.htm";
        public const string PreDeleteResourcesDialog = "layer.htm";
        public const string PrintSelected = "seriendruck.htm";
        public const string PrismPresentation = "3d-prismen.htm";
        public const string ProjectionProperties = "projektion_einstellen.htm";
        /// <summary>
        /// QuickInfoColumnsDialog is the only key with an anchor into this page;
        /// FormVisibilityRange and SettingsControl give the page without one.
        /// </summary>
        public const string QuickInfoColumnsDialog = "weitere_einstellungen.htm#quickinfo";
        public const string RadialPresentation = "radial-analyse.htm";
        public const string RegABCPresentation = "regionale_abc-analyse.htm";
        public const string RegioGraphOptions = "optionen.htm";
        public const string RegRadialPresentation = "regionale_radial-analyse.htm";
        public const string ReportConfig = "darstellungs-standards.htm";
        public const string RubiniCharPresentation = "baeume_nach_merkmalen.htm";
        public const string RubiniDistPresentation = "baeume_nach_distanzen.htm";
        public const string SaveDefaultLayerSettings = "layer.htm";
        public const string SaveDocumentDialog = "projekt_schliessen.htm";
        /// <summary>
        /// SearchInLayer and SearchInMap give the same page, and so do SelectColumn and
        /// SortColumnDialog.
        /// </summary>
        public const string SearchInLayer = "suchen.htm";
        public const string SearchInMap = "suchen.htm";
        public const string SelectColorRamp = "fuellung_formatieren.htm#verteilung";
        public const string SelectColumn = "sortieren.htm";
        public const string Selection = "selektion.htm";
        public const string ShadingWizard = "Analyse_Assistent.htm";
        public const string ShowImportGeocodeErrors = "Aufgetretene_Fehler_beheben.htm";
        public const string SimplePresentation = "flaechen_und_linien_nach_klassen.htm";
        public const string Slideshow = "vollbild.htm";
        public const string SortColumnDialog = "sortieren.htm";
        public const string StarCharPresentation = "sterne_nach_merkmalen.htm";
        public const string StarDistPresentation = "sterne_nach_distanzen.htm";
        /// <summary>
        /// StartGeocodeWizard, StartImportWizard and ImportWizard all give the same page.
        /// </summary>
        public const string StartGeocodeWizard = "importieren.htm";
        public const string StartImportWizard = "importieren.htm";
        public const string StreamPresentation = "warenstromanalyse.htm";
        /// <summary>
        /// The three Symbol3D keys share one page.
        /// </summary>
        public const string Symbol3DPortfolio = "multidimensionale_symbole.htm";
        public const string Symbol3DRanges = "multidimensionale_symbole.htm";
        public const string Symbol3DValues = "multidimensionale_symbole.htm";
        public const string SymbolDefiner = "symbol_formatieren.htm";
        public const string SymbolPortfolio = "Symbol_Portfolio.htm";
        public const string SymbolPresentation = "symbole_nach_klassen.htm";
        public const string SymbolRamp = "symbole_nach_klassen.htm";
        public const string TableShowHideColumnsDialog = "tabellenspalten.htm#ein_ausblenden";
        public const string TableStructureDialog = "Layertabelle.htm";
        /// <summary>
        /// From here on the keys are arranged in groups rather than in alphabetical order, so look
        /// for an existing key before adding one.
        /// </summary>
        public const string IndividualPresentation = "individuelle_formatierung.htm";
        public const string TransparentPresentation = "transparente_darstellung.htm";
        /// <summary>
        /// These four keys name the same pages as DefineFillDialog, DefinePenDialog,
        /// DefineSymbolDialog and DefineShadowDialog, except that the first letter is upper case.
        /// </summary>
        public const string Presentation_FormatFill = "Fuellung_formatieren.htm";
        public const string Presentation_FormatPen = "Linie_formatieren.htm";
        public const string Presentation_FormatSymbol = "Symbol_formatieren.htm";
        public const string Presentation_FormatShadow = "Schatten_formatieren.htm";

        /// <summary>
        /// All four keys in this group give the same page.
        /// </summary>
        public const string Presentation_FormatFontFont = "Schrift_formatieren.htm";
        public const string Presentation_FormatFontColumns = "Schrift_formatieren.htm";
        public const string Presentation_FormatFontSettings = "Schrift_formatieren.htm";
        public const string Presentation_FormatLabels = "Schrift_formatieren.htm";

        public const string Presentation_LayoutChart = "diagramm_einstellen.htm";
        public const string Presentation_LayoutTable = "dokument-tabelle_einfuegen.htm";
        public const string Presentation_LayoutToc = "inhaltsverzeichnis_einfuegen.htm";
        /// <summary>
        /// These match MapScale and NorthArrow except for the case of the first letter.
        /// </summary>
        public const string Presentation_MapScale = "Massstab.htm";
        public const string Presentation_NorthArrow = "Nordpfeil.htm";
        public const string InsertLegend_SelectMap = "Legende_einfuegen.htm";

        public const string SetSymbolAndPenSizes = "Schnipsel_Symbole_festlegen.htm";
        /// <summary>
        /// Matches GridPresentation except for letter case.
        /// </summary>
        public const string GridSettings = "3D-Gitternetz.htm";
        public const string LabelSettings = "schrift_formatieren.htm";
        public const string WebApplication = "webviewer.htm";
        public const string FormVisibilityRange = "weitere_einstellungen.htm";
        /// <summary>
        /// ChartColumnsDialog and DataSeriesTypeDialog share one anchor; ChartTypeDialog,
        /// ChartDisplayAndLabelsDialog and ChartsTooMuchColumnsDefained give the same page as
        /// ChartsPresentation, without an anchor.
        /// </summary>
        public const string ChartColumnsDialog = "diagramme.htm#datenreihen_einstellen";
        public const string ChartTypeDialog = "diagramme.htm";
        public const string DataSeriesTypeDialog = "diagramme.htm#datenreihen_einstellen";
        public const string ChartDisplayAndLabelsDialog = "diagramme.htm";
        public const string ClusterPresentation = "cluster.htm";
        public const string TransparencyValue = "fuellung_formatieren.htm";
        public const string ChartsTooMuchColumnsDefained = "diagramme.htm";
        public const string SettingsControl = "weitere_einstellungen.htm";
        /// <summary>
        /// Each key from here to the end of the class gives a page that no other key uses.
        /// </summary>
        public const string AssignFormatToMapLayers = "layerformant_uebertragen.htm";
        public const string RemoveDuplicatePoints = "doppelte_punkte_aufloesen.htm";
        public const string Score = "score_berechnen.htm";
        public const string Index = "index_berechnen.htm";
        public const string CalculateVisitsPerYear = "besuche_schaetzen.htm";
        public const string CutLayers = "layer_zuschneiden.htm";
        public const string CreateCountColumns = "zaehlspalte_erstellen.htm";
    }
}
