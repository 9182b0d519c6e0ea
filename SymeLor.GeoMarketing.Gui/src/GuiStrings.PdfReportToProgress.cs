/*
 * Exposes localized GUI text as read-only static string properties of the partial GuiStrings
 * class, one property per resource key. The keys cover PDF report and pictogram labels, chart and
 * geometry names, presentation kinds and dialogs, printing and printer status, project explorer
 * commands, and progress messages. Every getter passes a literal key identical to its own property
 * name to ResourceManager.GetString, together with resourceCulture, and returns the result
 * unchanged. The getters cache and store nothing, so each read performs a fresh lookup that uses
 * whatever resourceCulture holds at that moment. The entries follow a case-insensitive
 * alphabetical order of their keys, from PdfReportKeywordsLayout through Progress_BuildGrid.
 */
namespace SymeLor.GeoMarketing.Gui {
    using System;
    
    internal partial class GuiStrings {

        /// <summary>
        /// Opens the PdfReport group of four entries: KeywordsLayout, Layer, Layout and Statistics.
        /// As with every getter here, the string literal is the real link to the resource data.
        /// Renaming the property alone leaves the lookup intact, while editing the literal alone
        /// points the getter at a different entry.
        /// </summary>
        internal static string PdfReportKeywordsLayout {
            get {
                // The culture argument is read on each call, not captured once. Two reads of this
                // property with resourceCulture changed in between can therefore return two
                // different texts for the same key.
                return ResourceManager.GetString("PdfReportKeywordsLayout", resourceCulture);
            }
        }
        
        internal static string PdfReportLayer {
            get {
                return ResourceManager.GetString("PdfReportLayer", resourceCulture);
            }
        }
        
        internal static string PdfReportLayout {
            get {
                return ResourceManager.GetString("PdfReportLayout", resourceCulture);
            }
        }
        
        /// <summary>
        /// Last of the PdfReport entries. Its text is returned exactly as stored, with no trimming
        /// or formatting applied here.
        /// </summary>
        internal static string PdfReportStatistics {
            get {
                return ResourceManager.GetString("PdfReportStatistics", resourceCulture);
            }
        }
        
        /// <summary>
        /// The two PictogramPresentationControl keys, Column and Symbol, share a prefix with
        /// nothing else in this file. They are independent entries, and each is resolved separately
        /// on every read.
        /// </summary>
        internal static string PictogramPresentationControlColumn {
            get {
                return ResourceManager.GetString("PictogramPresentationControlColumn", resourceCulture);
            }
        }
        
        /// <summary>
        /// Symbol is a separate key from PresentationDescription_Symbol and PresentationText_Symbol
        /// further down. Editing one of these texts changes none of the others.
        /// </summary>
        internal static string PictogramPresentationControlSymbol {
            get {
                return ResourceManager.GetString("PictogramPresentationControlSymbol", resourceCulture);
            }
        }
        
        /// <summary>
        /// Pie2D, PieLying and PieStanding form a three-entry set of independent keys. Adding
        /// another pie variant needs both a resource entry and a getter whose literal key matches
        /// it.
        /// </summary>
        internal static string Pie2D {
            get {
                return ResourceManager.GetString("Pie2D", resourceCulture);
            }
        }
        
        internal static string PieLying {
            get {
                return ResourceManager.GetString("PieLying", resourceCulture);
            }
        }
        
        internal static string PieStanding {
            get {
                return ResourceManager.GetString("PieStanding", resourceCulture);
            }
        }
        
        /// <summary>
        /// No string formatting happens in this getter. Any placeholders contained in the stored
        /// text stay unfilled until the value is passed to a formatting call by its user.
        /// </summary>
        internal static string PivotFormulaInvalid {
            get {
                return ResourceManager.GetString("PivotFormulaInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        /// PngDescription is a plain lookup like the others. The returned text is not checked or
        /// altered here, so any null or empty result from the lookup reaches the reader as is.
        /// </summary>
        internal static string PngDescription {
            get {
                return ResourceManager.GetString("PngDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Point, Polygon and PolyLine are three geometry-related keys. Because alphabetical
        /// placement in this file ignores case, PolyLine sorts after Polygon ("polyg" before
        /// "polyl").
        /// </summary>
        internal static string Point {
            get {
                return ResourceManager.GetString("Point", resourceCulture);
            }
        }
        
        internal static string Polygon {
            get {
                return ResourceManager.GetString("Polygon", resourceCulture);
            }
        }
        
        /// <summary>
        /// The literal keeps the capital L in "PolyLine". It must stay spelled exactly like the
        /// resource entry's key for the lookup to reach that entry.
        /// </summary>
        internal static string PolyLine {
            get {
                return ResourceManager.GetString("PolyLine", resourceCulture);
            }
        }
        
        /// <summary>
        /// Three PortfolioColorGradient entries follow: Diagonal, Horizontal and Vertical. Each
        /// direction has its own key, so there is no shared base text that the three derive from.
        /// </summary>
        internal static string PortfolioColorGradientDiagonal {
            get {
                return ResourceManager.GetString("PortfolioColorGradientDiagonal", resourceCulture);
            }
        }
        
        internal static string PortfolioColorGradientHorizontal {
            get {
                return ResourceManager.GetString("PortfolioColorGradientHorizontal", resourceCulture);
            }
        }
        
        internal static string PortfolioColorGradientVertical {
            get {
                return ResourceManager.GetString("PortfolioColorGradientVertical", resourceCulture);
            }
        }
        
        /// <summary>
        /// Portrait stands alone here and is a different key from PrintPageOrientationPortraitTitle
        /// further down. Changing the text of one leaves the other as it was.
        /// </summary>
        internal static string Portrait {
            get {
                return ResourceManager.GetString("Portrait", resourceCulture);
            }
        }
        
        /// <summary>
        /// Opens a run of Potential entries. There are three NotProperlySet keys, for Column, Layer
        /// and Project, plus PotentialLayerOf. Each getter simply looks up its own key.
        /// </summary>
        internal static string PotentialColumnNotProperlySet {
            get {
                return ResourceManager.GetString("PotentialColumnNotProperlySet", resourceCulture);
            }
        }
        
        internal static string PotentialLayerNotProperlySet {
            get {
                return ResourceManager.GetString("PotentialLayerNotProperlySet", resourceCulture);
            }
        }
        
        /// <summary>
        /// Any insertion points contained in this text are not handled here. The getter returns the
        /// raw stored string.
        /// </summary>
        internal static string PotentialLayerOf {
            get {
                return ResourceManager.GetString("PotentialLayerOf", resourceCulture);
            }
        }
        
        internal static string PotentialProjectNotProperlySet {
            get {
                return ResourceManager.GetString("PotentialProjectNotProperlySet", resourceCulture);
            }
        }
        
        /// <summary>
        /// PowerFunction sits between the Potential and PreparePotentialLayerRecommendation entries
        /// purely because of the alphabetical ordering of keys.
        /// </summary>
        internal static string PowerFunction {
            get {
                return ResourceManager.GetString("PowerFunction", resourceCulture);
            }
        }
        
        /// <summary>
        /// A single entry with no companion keys in this file. It is looked up freshly on each
        /// read, like every other property.
        /// </summary>
        internal static string PreparePotentialLayerRecommendation {
            get {
                return ResourceManager.GetString("PreparePotentialLayerRecommendation", resourceCulture);
            }
        }
        
        /// <summary>
        /// The two Presentation_LocationMatch keys, LocationsNotRequired and LocationsRequired,
        /// come first in the Presentation block. The underscore after "Presentation" sorts before
        /// the letter C under the case-insensitive ordering the file follows.
        /// </summary>
        internal static string Presentation_LocationMatch_LocationsNotRequired {
            get {
                return ResourceManager.GetString("Presentation_LocationMatch_LocationsNotRequired", resourceCulture);
            }
        }
        
        internal static string Presentation_LocationMatch_LocationsRequired {
            get {
                return ResourceManager.GetString("Presentation_LocationMatch_LocationsRequired", resourceCulture);
            }
        }
        
        /// <summary>
        /// Opens the six PresentationControl entries: ActivePresentationIsInvalid,
        /// MapLayerIsIndividual, MapLayerIsTransparent, NoElementSelected,
        /// PresentationNotSupportedForLayerType and PresentationSelectionLabel.
        /// </summary>
        internal static string PresentationControl_ActivePresentationIsInvalid {
            get {
                return ResourceManager.GetString("PresentationControl_ActivePresentationIsInvalid", resourceCulture);
            }
        }
        
        internal static string PresentationControl_MapLayerIsIndividual {
            get {
                return ResourceManager.GetString("PresentationControl_MapLayerIsIndividual", resourceCulture);
            }
        }
        
        /// <summary>
        /// MapLayerIsIndividual and MapLayerIsTransparent are distinct keys. The words Individual
        /// and Transparent also appear as suffixes in the PresentationDescription_ and
        /// PresentationText_ groups, but those entries are resolved independently of these.
        /// </summary>
        internal static string PresentationControl_MapLayerIsTransparent {
            get {
                return ResourceManager.GetString("PresentationControl_MapLayerIsTransparent", resourceCulture);
            }
        }
        
        internal static string PresentationControl_NoElementSelected {
            get {
                return ResourceManager.GetString("PresentationControl_NoElementSelected", resourceCulture);
            }
        }
        
        internal static string PresentationControl_PresentationNotSupportedForLayerType {
            get {
                return ResourceManager.GetString("PresentationControl_PresentationNotSupportedForLayerType", resourceCulture);
            }
        }
        
        internal static string PresentationControl_PresentationSelectionLabel {
            get {
                return ResourceManager.GetString("PresentationControl_PresentationSelectionLabel", resourceCulture);
            }
        }
        
        /// <summary>
        /// Opens the PresentationDescription_ group of 26 entries, from Abc to Transparent. Each of
        /// these 26 suffixes also appears exactly once in the PresentationText_ group that starts
        /// at PresentationText_Abc. Adding a presentation kind to one group without the other
        /// leaves the two lists unmatched.
        /// </summary>
        internal static string PresentationDescription_Abc {
            get {
                return ResourceManager.GetString("PresentationDescription_Abc", resourceCulture);
            }
        }
        
        /// <summary>
        /// AbcLimited sorts directly after Abc because the shorter key is a prefix of the longer
        /// one. The same pairing recurs in the PresentationText_ group.
        /// </summary>
        internal static string PresentationDescription_AbcLimited {
            get {
                return ResourceManager.GetString("PresentationDescription_AbcLimited", resourceCulture);
            }
        }
        
        internal static string PresentationDescription_Categories {
            get {
                return ResourceManager.GetString("PresentationDescription_Categories", resourceCulture);
            }
        }
        
        internal static string PresentationDescription_Charts {
            get {
                return ResourceManager.GetString("PresentationDescription_Charts", resourceCulture);
            }
        }
        
        internal static string PresentationDescription_Cluster {
            get {
                return ResourceManager.GetString("PresentationDescription_Cluster", resourceCulture);
            }
        }
        
        /// <summary>
        /// Delaunay, like every Description entry, has a PresentationText_ twin with the same
        /// suffix. The two are separate resource keys with separate texts.
        /// </summary>
        internal static string PresentationDescription_Delaunay {
            get {
                return ResourceManager.GetString("PresentationDescription_Delaunay", resourceCulture);
            }
        }
        
        /// <summary>
        /// DistanceToMatchedLocation and DistanceToNextLocation differ only in the middle word of
        /// the key. The literals must keep that distinction exactly, or both getters would read the
        /// same entry.
        /// </summary>
        internal static string PresentationDescription_DistanceToMatchedLocation {
            get {
                return ResourceManager.GetString("PresentationDescription_DistanceToMatchedLocation", resourceCulture);
            }
        }
        
        internal static string PresentationDescription_DistanceToNextLocation {
            get {
                return ResourceManager.GetString("PresentationDescription_DistanceToNextLocation", resourceCulture);
            }
        }
        
        internal static string PresentationDescription_DotDensity {
            get {
                return ResourceManager.GetString("PresentationDescription_DotDensity", resourceCulture);
            }
        }
        
        internal static string PresentationDescription_Flow {
            get {
                return ResourceManager.GetString("PresentationDescription_Flow", resourceCulture);
            }
        }
        
        internal static string PresentationDescription_Grid {
            get {
                return ResourceManager.GetString("PresentationDescription_Grid", resourceCulture);
            }
        }
        
        internal static string PresentationDescription_Individual {
            get {
                return ResourceManager.GetString("PresentationDescription_Individual", resourceCulture);
            }
        }
        
        internal static string PresentationDescription_Pictogram {
            get {
                return ResourceManager.GetString("PresentationDescription_Pictogram", resourceCulture);
            }
        }
        
        /// <summary>
        /// Portfolio also appears as the tail of Symbol3DPortfolio and SymbolPortfolio further down
        /// this group. These are three unrelated keys, not variations computed from one base text.
        /// </summary>
        internal static string PresentationDescription_Portfolio {
            get {
                return ResourceManager.GetString("PresentationDescription_Portfolio", resourceCulture);
            }
        }
        
        internal static string PresentationDescription_Prism {
            get {
                return ResourceManager.GetString("PresentationDescription_Prism", resourceCulture);
            }
        }
        
        internal static string PresentationDescription_Radial {
            get {
                return ResourceManager.GetString("PresentationDescription_Radial", resourceCulture);
            }
        }
        
        /// <summary>
        /// Radial and RadialMatched follow the same prefix pattern as Abc and AbcLimited, with the
        /// longer key sorting second.
        /// </summary>
        internal static string PresentationDescription_RadialMatched {
            get {
                return ResourceManager.GetString("PresentationDescription_RadialMatched", resourceCulture);
            }
        }
        
        /// <summary>
        /// RubiniCategories and RubiniDistances, followed later by StarCategories and
        /// StarDistances, form two Categories/Distances pairs. Each of the four has its own key in
        /// both the Description and Text groups.
        /// </summary>
        internal static string PresentationDescription_RubiniCategories {
            get {
                return ResourceManager.GetString("PresentationDescription_RubiniCategories", resourceCulture);
            }
        }
        
        internal static string PresentationDescription_RubiniDistances {
            get {
                return ResourceManager.GetString("PresentationDescription_RubiniDistances", resourceCulture);
            }
        }
        
        internal static string PresentationDescription_Simple {
            get {
                return ResourceManager.GetString("PresentationDescription_Simple", resourceCulture);
            }
        }
        
        internal static string PresentationDescription_StarCategories {
            get {
                return ResourceManager.GetString("PresentationDescription_StarCategories", resourceCulture);
            }
        }
        
        internal static string PresentationDescription_StarDistances {
            get {
                return ResourceManager.GetString("PresentationDescription_StarDistances", resourceCulture);
            }
        }
        
        internal static string PresentationDescription_Symbol {
            get {
                return ResourceManager.GetString("PresentationDescription_Symbol", resourceCulture);
            }
        }
        
        /// <summary>
        /// The digit in Symbol3DPortfolio sorts before the letter P under this ordering, which is
        /// why it precedes SymbolPortfolio.
        /// </summary>
        internal static string PresentationDescription_Symbol3DPortfolio {
            get {
                return ResourceManager.GetString("PresentationDescription_Symbol3DPortfolio", resourceCulture);
            }
        }
        
        internal static string PresentationDescription_SymbolPortfolio {
            get {
                return ResourceManager.GetString("PresentationDescription_SymbolPortfolio", resourceCulture);
            }
        }
        
        /// <summary>
        /// Last Description entry. Its twin, PresentationText_Transparent, closes the
        /// PresentationText_ group further down.
        /// </summary>
        internal static string PresentationDescription_Transparent {
            get {
                return ResourceManager.GetString("PresentationDescription_Transparent", resourceCulture);
            }
        }
        
        /// <summary>
        /// Opens the ten PresentationDialog_Label_ entries. Seven begin with No:
        /// NoActiveDocumentOrTable, NoSelectionInDocument, and five NoXSelected keys for Line,
        /// MapElement, Object, Point and Polygon. The other three are SelectedElement,
        /// SelectedLayoutElement and SelectLevel.
        /// </summary>
        internal static string PresentationDialog_Label_NoActiveDocumentOrTable {
            get {
                return ResourceManager.GetString("PresentationDialog_Label_NoActiveDocumentOrTable", resourceCulture);
            }
        }
        
        internal static string PresentationDialog_Label_NoLineSelected {
            get {
                return ResourceManager.GetString("PresentationDialog_Label_NoLineSelected", resourceCulture);
            }
        }
        
        internal static string PresentationDialog_Label_NoMapElementSelected {
            get {
                return ResourceManager.GetString("PresentationDialog_Label_NoMapElementSelected", resourceCulture);
            }
        }
        
        internal static string PresentationDialog_Label_NoObjectSelected {
            get {
                return ResourceManager.GetString("PresentationDialog_Label_NoObjectSelected", resourceCulture);
            }
        }
        
        internal static string PresentationDialog_Label_NoPointSelected {
            get {
                return ResourceManager.GetString("PresentationDialog_Label_NoPointSelected", resourceCulture);
            }
        }
        
        /// <summary>
        /// Line, Object, Point and Polygon appear here as Label_NoXSelected keys and again as
        /// TabHeader_SelectedX keys below. MapElement has a label here but no matching tab header
        /// in this file.
        /// </summary>
        internal static string PresentationDialog_Label_NoPolygonSelected {
            get {
                return ResourceManager.GetString("PresentationDialog_Label_NoPolygonSelected", resourceCulture);
            }
        }
        
        internal static string PresentationDialog_Label_NoSelectionInDocument {
            get {
                return ResourceManager.GetString("PresentationDialog_Label_NoSelectionInDocument", resourceCulture);
            }
        }
        
        /// <summary>
        /// SelectedElement and SelectedLayoutElement are distinct keys. The shorter one sorts first
        /// because "SelectedE" precedes "SelectedL".
        /// </summary>
        internal static string PresentationDialog_Label_SelectedElement {
            get {
                return ResourceManager.GetString("PresentationDialog_Label_SelectedElement", resourceCulture);
            }
        }
        
        internal static string PresentationDialog_Label_SelectedLayoutElement {
            get {
                return ResourceManager.GetString("PresentationDialog_Label_SelectedLayoutElement", resourceCulture);
            }
        }
        
        /// <summary>
        /// SelectLevel sorts after the Selected keys because "SelectL" compares after "Selecte"
        /// letter by letter.
        /// </summary>
        internal static string PresentationDialog_Label_SelectLevel {
            get {
                return ResourceManager.GetString("PresentationDialog_Label_SelectLevel", resourceCulture);
            }
        }
        
        /// <summary>
        /// Opens the five PresentationDialog_TabHeader_ entries. LayoutElement pairs in wording
        /// with Label_SelectedLayoutElement, while the other four pair with the Label_NoXSelected
        /// keys above.
        /// </summary>
        internal static string PresentationDialog_TabHeader_LayoutElement {
            get {
                return ResourceManager.GetString("PresentationDialog_TabHeader_LayoutElement", resourceCulture);
            }
        }
        
        internal static string PresentationDialog_TabHeader_SelectedLine {
            get {
                return ResourceManager.GetString("PresentationDialog_TabHeader_SelectedLine", resourceCulture);
            }
        }
        
        internal static string PresentationDialog_TabHeader_SelectedObject {
            get {
                return ResourceManager.GetString("PresentationDialog_TabHeader_SelectedObject", resourceCulture);
            }
        }
        
        internal static string PresentationDialog_TabHeader_SelectedPoint {
            get {
                return ResourceManager.GetString("PresentationDialog_TabHeader_SelectedPoint", resourceCulture);
            }
        }
        
        internal static string PresentationDialog_TabHeader_SelectedPolygon {
            get {
                return ResourceManager.GetString("PresentationDialog_TabHeader_SelectedPolygon", resourceCulture);
            }
        }
        
        /// <summary>
        /// Opens the four PresentationDialog_Tooltip_ entries for buttons:
        /// ChangeLabelVisibilityRange, ChangeObjectVisibilityRange, ChangeQuickInfo and SearchLink.
        /// Each is a plain lookup with no shared text between them.
        /// </summary>
        internal static string PresentationDialog_Tooltip_BtnChangeLabelVisibilityRange {
            get {
                return ResourceManager.GetString("PresentationDialog_Tooltip_BtnChangeLabelVisibilityRange", resourceCulture);
            }
        }
        
        internal static string PresentationDialog_Tooltip_BtnChangeObjectVisibilityRange {
            get {
                return ResourceManager.GetString("PresentationDialog_Tooltip_BtnChangeObjectVisibilityRange", resourceCulture);
            }
        }
        
        internal static string PresentationDialog_Tooltip_BtnChangeQuickInfo {
            get {
                return ResourceManager.GetString("PresentationDialog_Tooltip_BtnChangeQuickInfo", resourceCulture);
            }
        }
        
        internal static string PresentationDialog_Tooltip_BtnSearchLink {
            get {
                return ResourceManager.GetString("PresentationDialog_Tooltip_BtnSearchLink", resourceCulture);
            }
        }
        
        /// <summary>
        /// Load and save failures each have two keys, a message and a Caption. Each getter returns
        /// only its own half, so showing both requires reading both properties.
        /// </summary>
        internal static string PresentationLoadFailure {
            get {
                return ResourceManager.GetString("PresentationLoadFailure", resourceCulture);
            }
        }
        
        internal static string PresentationLoadFailureCaption {
            get {
                return ResourceManager.GetString("PresentationLoadFailureCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Save pair mirrors the Load pair above it key for key. Their texts remain independent
        /// resource entries.
        /// </summary>
        internal static string PresentationSaveFailure {
            get {
                return ResourceManager.GetString("PresentationSaveFailure", resourceCulture);
            }
        }
        
        internal static string PresentationSaveFailureCaption {
            get {
                return ResourceManager.GetString("PresentationSaveFailureCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// Opens the PresentationText_ group. It contains the same 26 suffixes, in the same order,
        /// as the PresentationDescription_ group. Only the prefix in each literal differs, and that
        /// prefix decides which of the two texts a getter returns.
        /// </summary>
        internal static string PresentationText_Abc {
            get {
                return ResourceManager.GetString("PresentationText_Abc", resourceCulture);
            }
        }
        
        internal static string PresentationText_AbcLimited {
            get {
                return ResourceManager.GetString("PresentationText_AbcLimited", resourceCulture);
            }
        }
        
        internal static string PresentationText_Categories {
            get {
                return ResourceManager.GetString("PresentationText_Categories", resourceCulture);
            }
        }
        
        internal static string PresentationText_Charts {
            get {
                return ResourceManager.GetString("PresentationText_Charts", resourceCulture);
            }
        }
        
        internal static string PresentationText_Cluster {
            get {
                return ResourceManager.GetString("PresentationText_Cluster", resourceCulture);
            }
        }
        
        internal static string PresentationText_Delaunay {
            get {
                return ResourceManager.GetString("PresentationText_Delaunay", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Matched and Next variants are told apart only by this word in the key. A slip in
        /// either literal would make this getter return the other entry's text.
        /// </summary>
        internal static string PresentationText_DistanceToMatchedLocation {
            get {
                return ResourceManager.GetString("PresentationText_DistanceToMatchedLocation", resourceCulture);
            }
        }
        
        internal static string PresentationText_DistanceToNextLocation {
            get {
                return ResourceManager.GetString("PresentationText_DistanceToNextLocation", resourceCulture);
            }
        }
        
        internal static string PresentationText_DotDensity {
            get {
                return ResourceManager.GetString("PresentationText_DotDensity", resourceCulture);
            }
        }
        
        internal static string PresentationText_Flow {
            get {
                return ResourceManager.GetString("PresentationText_Flow", resourceCulture);
            }
        }
        
        internal static string PresentationText_Grid {
            get {
                return ResourceManager.GetString("PresentationText_Grid", resourceCulture);
            }
        }
        
        internal static string PresentationText_Individual {
            get {
                return ResourceManager.GetString("PresentationText_Individual", resourceCulture);
            }
        }
        
        internal static string PresentationText_Pictogram {
            get {
                return ResourceManager.GetString("PresentationText_Pictogram", resourceCulture);
            }
        }
        
        internal static string PresentationText_Portfolio {
            get {
                return ResourceManager.GetString("PresentationText_Portfolio", resourceCulture);
            }
        }
        
        internal static string PresentationText_Prism {
            get {
                return ResourceManager.GetString("PresentationText_Prism", resourceCulture);
            }
        }
        
        internal static string PresentationText_Radial {
            get {
                return ResourceManager.GetString("PresentationText_Radial", resourceCulture);
            }
        }
        
        internal static string PresentationText_RadialMatched {
            get {
                return ResourceManager.GetString("PresentationText_RadialMatched", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Rubini and Star Categories/Distances entries appear here in the same order as in the
        /// Description group, so matching lines across the two groups stay easy to find.
        /// </summary>
        internal static string PresentationText_RubiniCategories {
            get {
                return ResourceManager.GetString("PresentationText_RubiniCategories", resourceCulture);
            }
        }
        
        internal static string PresentationText_RubiniDistances {
            get {
                return ResourceManager.GetString("PresentationText_RubiniDistances", resourceCulture);
            }
        }
        
        internal static string PresentationText_Simple {
            get {
                return ResourceManager.GetString("PresentationText_Simple", resourceCulture);
            }
        }
        
        internal static string PresentationText_StarCategories {
            get {
                return ResourceManager.GetString("PresentationText_StarCategories", resourceCulture);
            }
        }
        
        internal static string PresentationText_StarDistances {
            get {
                return ResourceManager.GetString("PresentationText_StarDistances", resourceCulture);
            }
        }
        
        internal static string PresentationText_Symbol {
            get {
                return ResourceManager.GetString("PresentationText_Symbol", resourceCulture);
            }
        }
        
        /// <summary>
        /// Same placement rule as in the Description group: the digit in Symbol3DPortfolio sorts
        /// before SymbolPortfolio.
        /// </summary>
        internal static string PresentationText_Symbol3DPortfolio {
            get {
                return ResourceManager.GetString("PresentationText_Symbol3DPortfolio", resourceCulture);
            }
        }
        
        internal static string PresentationText_SymbolPortfolio {
            get {
                return ResourceManager.GetString("PresentationText_SymbolPortfolio", resourceCulture);
            }
        }
        
        /// <summary>
        /// Closes the PresentationText_ group. The next key, PrintAllPagesSubtitle, starts the
        /// printing entries.
        /// </summary>
        internal static string PresentationText_Transparent {
            get {
                return ResourceManager.GetString("PresentationText_Transparent", resourceCulture);
            }
        }
        
        /// <summary>
        /// Print options come as Subtitle/Title pairs for AllPages, CurrentPage, DoubleSidedLong,
        /// DoubleSidedShort, OneSided and SelectedPages. Subtitle sorts before Title within each
        /// pair.
        /// </summary>
        internal static string PrintAllPagesSubtitle {
            get {
                return ResourceManager.GetString("PrintAllPagesSubtitle", resourceCulture);
            }
        }
        
        internal static string PrintAllPagesTitle {
            get {
                return ResourceManager.GetString("PrintAllPagesTitle", resourceCulture);
            }
        }
        
        internal static string PrintCurrentPageSubtitle {
            get {
                return ResourceManager.GetString("PrintCurrentPageSubtitle", resourceCulture);
            }
        }
        
        internal static string PrintCurrentPageTitle {
            get {
                return ResourceManager.GetString("PrintCurrentPageTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// DoubleSidedLong and DoubleSidedShort are separate pairs. A two-sided option therefore
        /// has four keys in all, each resolved on its own.
        /// </summary>
        internal static string PrintDoubleSidedLongSubtitle {
            get {
                return ResourceManager.GetString("PrintDoubleSidedLongSubtitle", resourceCulture);
            }
        }
        
        internal static string PrintDoubleSidedLongTitle {
            get {
                return ResourceManager.GetString("PrintDoubleSidedLongTitle", resourceCulture);
            }
        }
        
        internal static string PrintDoubleSidedShortSubtitle {
            get {
                return ResourceManager.GetString("PrintDoubleSidedShortSubtitle", resourceCulture);
            }
        }
        
        internal static string PrintDoubleSidedShortTitle {
            get {
                return ResourceManager.GetString("PrintDoubleSidedShortTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Opens the nine PrinterError entries: DoorOpen, Jammed, LowPaper, LowToner, Offline,
        /// Other, OuputBinFull, ServiceRequest and Unknown. Because these sort case-insensitively,
        /// they appear before PrintOneSided even though their keys begin with "Printer".
        /// </summary>
        internal static string PrinterErrorDoorOpen {
            get {
                return ResourceManager.GetString("PrinterErrorDoorOpen", resourceCulture);
            }
        }
        
        internal static string PrinterErrorJammed {
            get {
                return ResourceManager.GetString("PrinterErrorJammed", resourceCulture);
            }
        }
        
        internal static string PrinterErrorLowPaper {
            get {
                return ResourceManager.GetString("PrinterErrorLowPaper", resourceCulture);
            }
        }
        
        internal static string PrinterErrorLowToner {
            get {
                return ResourceManager.GetString("PrinterErrorLowToner", resourceCulture);
            }
        }
        
        internal static string PrinterErrorOffline {
            get {
                return ResourceManager.GetString("PrinterErrorOffline", resourceCulture);
            }
        }
        
        internal static string PrinterErrorOther {
            get {
                return ResourceManager.GetString("PrinterErrorOther", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key literal is spelled exactly as the property name, "OuputBinFull". It has to match
        /// the resource entry's key character for character for the lookup to find it.
        /// </summary>
        internal static string PrinterErrorOuputBinFull {
            get {
                return ResourceManager.GetString("PrinterErrorOuputBinFull", resourceCulture);
            }
        }
        
        internal static string PrinterErrorServiceRequest {
            get {
                return ResourceManager.GetString("PrinterErrorServiceRequest", resourceCulture);
            }
        }
        
        internal static string PrinterErrorUnknown {
            get {
                return ResourceManager.GetString("PrinterErrorUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        /// PrinterShareName sits between the error and state groups only because of alphabetical
        /// ordering. It shares no text with either group.
        /// </summary>
        internal static string PrinterShareName {
            get {
                return ResourceManager.GetString("PrinterShareName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Opens the seven PrinterState entries: Idle, Offline, Other, Printing, Stopped, Unknown
        /// and WarmingUp. Offline, Other and Unknown also exist as PrinterError keys, but those are
        /// different entries with their own texts.
        /// </summary>
        internal static string PrinterStateIdle {
            get {
                return ResourceManager.GetString("PrinterStateIdle", resourceCulture);
            }
        }
        
        internal static string PrinterStateOffline {
            get {
                return ResourceManager.GetString("PrinterStateOffline", resourceCulture);
            }
        }
        
        internal static string PrinterStateOther {
            get {
                return ResourceManager.GetString("PrinterStateOther", resourceCulture);
            }
        }
        
        internal static string PrinterStatePrinting {
            get {
                return ResourceManager.GetString("PrinterStatePrinting", resourceCulture);
            }
        }
        
        internal static string PrinterStateStopped {
            get {
                return ResourceManager.GetString("PrinterStateStopped", resourceCulture);
            }
        }
        
        internal static string PrinterStateUnknown {
            get {
                return ResourceManager.GetString("PrinterStateUnknown", resourceCulture);
            }
        }
        
        internal static string PrinterStateWarmingUp {
            get {
                return ResourceManager.GetString("PrinterStateWarmingUp", resourceCulture);
            }
        }
        
        /// <summary>
        /// The OneSided pair resumes the Print Subtitle/Title series. It falls here because
        /// "PrintO" sorts after every "Printer" key.
        /// </summary>
        internal static string PrintOneSidedSubtitle {
            get {
                return ResourceManager.GetString("PrintOneSidedSubtitle", resourceCulture);
            }
        }
        
        internal static string PrintOneSidedTitle {
            get {
                return ResourceManager.GetString("PrintOneSidedTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// The two orientation entries carry only a Title, with no Subtitle counterpart. The
        /// Landscape key sorts first.
        /// </summary>
        internal static string PrintPageOrientationLandscapeTitle {
            get {
                return ResourceManager.GetString("PrintPageOrientationLandscapeTitle", resourceCulture);
            }
        }
        
        internal static string PrintPageOrientationPortraitTitle {
            get {
                return ResourceManager.GetString("PrintPageOrientationPortraitTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Opens the four PrintPreviewDlg_ entries: Print, ShowAllPages, Title and Zoom.
        /// </summary>
        internal static string PrintPreviewDlg_Print {
            get {
                return ResourceManager.GetString("PrintPreviewDlg_Print", resourceCulture);
            }
        }
        
        internal static string PrintPreviewDlg_ShowAllPages {
            get {
                return ResourceManager.GetString("PrintPreviewDlg_ShowAllPages", resourceCulture);
            }
        }
        
        internal static string PrintPreviewDlg_Title {
            get {
                return ResourceManager.GetString("PrintPreviewDlg_Title", resourceCulture);
            }
        }
        
        internal static string PrintPreviewDlg_Zoom {
            get {
                return ResourceManager.GetString("PrintPreviewDlg_Zoom", resourceCulture);
            }
        }
        
        /// <summary>
        /// SelectedPages is the only print option with a Hint key in addition to its Subtitle and
        /// Title. The three keys sort in the order Hint, Subtitle, Title.
        /// </summary>
        internal static string PrintSelectedPagesHint {
            get {
                return ResourceManager.GetString("PrintSelectedPagesHint", resourceCulture);
            }
        }
        
        internal static string PrintSelectedPagesSubtitle {
            get {
                return ResourceManager.GetString("PrintSelectedPagesSubtitle", resourceCulture);
            }
        }
        
        internal static string PrintSelectedPagesTitle {
            get {
                return ResourceManager.GetString("PrintSelectedPagesTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// PrintSelectionInvalid comes after the SelectedPages entries because "PrintSelecti"
        /// follows "PrintSelecte" in the ordering.
        /// </summary>
        internal static string PrintSelectionInvalid {
            get {
                return ResourceManager.GetString("PrintSelectionInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        /// Opens the PrjExpl_ctx entries. Six commands come as _Active/_Inactive pairs: CopyLayer,
        /// CopyLayout, ExportLayer, ExportLayoutAsDefaultTemplate, ExportLayoutAsTemplate and
        /// ExportLayoutToFile. Each pair is two independent keys, so the two texts can differ.
        /// </summary>
        internal static string PrjExpl_ctxActivateAggregation {
            get {
                return ResourceManager.GetString("PrjExpl_ctxActivateAggregation", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxCopyLayer_Active {
            get {
                return ResourceManager.GetString("PrjExpl_ctxCopyLayer_Active", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxCopyLayer_Inactive {
            get {
                return ResourceManager.GetString("PrjExpl_ctxCopyLayer_Inactive", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxCopyLayout_Active {
            get {
                return ResourceManager.GetString("PrjExpl_ctxCopyLayout_Active", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxCopyLayout_Inactive {
            get {
                return ResourceManager.GetString("PrjExpl_ctxCopyLayout_Inactive", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Delete, Duplicate, Import, New, Open, Paste, Refresh and Rename entries have a
        /// single key each, with no _Active/_Inactive split.
        /// </summary>
        internal static string PrjExpl_ctxDeleteLayer {
            get {
                return ResourceManager.GetString("PrjExpl_ctxDeleteLayer", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxDeleteLayout {
            get {
                return ResourceManager.GetString("PrjExpl_ctxDeleteLayout", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxDuplicateAggregation {
            get {
                return ResourceManager.GetString("PrjExpl_ctxDuplicateAggregation", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxDuplicateLayout {
            get {
                return ResourceManager.GetString("PrjExpl_ctxDuplicateLayout", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxExportLayer_Active {
            get {
                return ResourceManager.GetString("PrjExpl_ctxExportLayer_Active", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxExportLayer_Inactive {
            get {
                return ResourceManager.GetString("PrjExpl_ctxExportLayer_Inactive", resourceCulture);
            }
        }
        
        /// <summary>
        /// ExportLayoutAsDefaultTemplate sorts before ExportLayoutAsTemplate because D precedes T.
        /// Both are paired entries.
        /// </summary>
        internal static string PrjExpl_ctxExportLayoutAsDefaultTemplate_Active {
            get {
                return ResourceManager.GetString("PrjExpl_ctxExportLayoutAsDefaultTemplate_Active", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxExportLayoutAsDefaultTemplate_Inactive {
            get {
                return ResourceManager.GetString("PrjExpl_ctxExportLayoutAsDefaultTemplate_Inactive", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxExportLayoutAsTemplate_Active {
            get {
                return ResourceManager.GetString("PrjExpl_ctxExportLayoutAsTemplate_Active", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxExportLayoutAsTemplate_Inactive {
            get {
                return ResourceManager.GetString("PrjExpl_ctxExportLayoutAsTemplate_Inactive", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxExportLayoutToFile_Active {
            get {
                return ResourceManager.GetString("PrjExpl_ctxExportLayoutToFile_Active", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxExportLayoutToFile_Inactive {
            get {
                return ResourceManager.GetString("PrjExpl_ctxExportLayoutToFile_Inactive", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxImportLayoutFromFile {
            get {
                return ResourceManager.GetString("PrjExpl_ctxImportLayoutFromFile", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxImportLayoutFromTemplate {
            get {
                return ResourceManager.GetString("PrjExpl_ctxImportLayoutFromTemplate", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxNewAggregation {
            get {
                return ResourceManager.GetString("PrjExpl_ctxNewAggregation", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxNewFolder {
            get {
                return ResourceManager.GetString("PrjExpl_ctxNewFolder", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxNewLayout {
            get {
                return ResourceManager.GetString("PrjExpl_ctxNewLayout", resourceCulture);
            }
        }
        
        /// <summary>
        /// OpenLayer and OpenLayerDesign are separate keys even though one key is a prefix of the
        /// other. The shorter key sorts first.
        /// </summary>
        internal static string PrjExpl_ctxOpenLayer {
            get {
                return ResourceManager.GetString("PrjExpl_ctxOpenLayer", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxOpenLayerDesign {
            get {
                return ResourceManager.GetString("PrjExpl_ctxOpenLayerDesign", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxOpenLayout {
            get {
                return ResourceManager.GetString("PrjExpl_ctxOpenLayout", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxOpenView {
            get {
                return ResourceManager.GetString("PrjExpl_ctxOpenView", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxPasteLayer {
            get {
                return ResourceManager.GetString("PrjExpl_ctxPasteLayer", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxPasteLayout {
            get {
                return ResourceManager.GetString("PrjExpl_ctxPasteLayout", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxRefresh {
            get {
                return ResourceManager.GetString("PrjExpl_ctxRefresh", resourceCulture);
            }
        }
        
        internal static string PrjExpl_ctxRename {
            get {
                return ResourceManager.GetString("PrjExpl_ctxRename", resourceCulture);
            }
        }
        
        /// <summary>
        /// From here the PrjExpl_ keys lack the ctx prefix: Delete, MapMaximized, MasterPage,
        /// msg_FolderExists, NewPage, NewSection, and the two TabCaption entries. Under
        /// case-insensitive ordering, "ctx" sorts before all of these.
        /// </summary>
        internal static string PrjExpl_Delete {
            get {
                return ResourceManager.GetString("PrjExpl_Delete", resourceCulture);
            }
        }
        
        internal static string PrjExpl_MapMaximized {
            get {
                return ResourceManager.GetString("PrjExpl_MapMaximized", resourceCulture);
            }
        }
        
        internal static string PrjExpl_MasterPage {
            get {
                return ResourceManager.GetString("PrjExpl_MasterPage", resourceCulture);
            }
        }
        
        /// <summary>
        /// The lowercase "msg" segment is kept exactly in the literal. It sorts between MasterPage
        /// and NewPage only because the ordering ignores case.
        /// </summary>
        internal static string PrjExpl_msg_FolderExists {
            get {
                return ResourceManager.GetString("PrjExpl_msg_FolderExists", resourceCulture);
            }
        }
        
        internal static string PrjExpl_NewPage {
            get {
                return ResourceManager.GetString("PrjExpl_NewPage", resourceCulture);
            }
        }
        
        internal static string PrjExpl_NewSection {
            get {
                return ResourceManager.GetString("PrjExpl_NewSection", resourceCulture);
            }
        }
        
        /// <summary>
        /// The TabCaption keys, for Layer and Layout, close the PrjExpl_ entries.
        /// </summary>
        internal static string PrjExpl_TabCaption_Layer {
            get {
                return ResourceManager.GetString("PrjExpl_TabCaption_Layer", resourceCulture);
            }
        }
        
        internal static string PrjExpl_TabCaption_Layout {
            get {
                return ResourceManager.GetString("PrjExpl_TabCaption_Layout", resourceCulture);
            }
        }
        
        /// <summary>
        /// Progress on its own comes before every Progress_ key, since the shorter key sorts first.
        /// It is a separate entry from all of them.
        /// </summary>
        internal static string Progress {
            get {
                return ResourceManager.GetString("Progress", resourceCulture);
            }
        }
        
        /// <summary>
        /// Opens the Progress_ entries. Each is a plain lookup returning its stored text unchanged,
        /// with no formatting done here.
        /// </summary>
        internal static string Progress_AddLayerToMap {
            get {
                return ResourceManager.GetString("Progress_AddLayerToMap", resourceCulture);
            }
        }
        
        internal static string Progress_AddLinesToGrid {
            get {
                return ResourceManager.GetString("Progress_AddLinesToGrid", resourceCulture);
            }
        }
        
        internal static string Progress_AggregateLayer {
            get {
                return ResourceManager.GetString("Progress_AggregateLayer", resourceCulture);
            }
        }
        
        /// <summary>
        /// AggregateLayer and AggregateObjects are distinct keys, as are AnalyzeLayer and
        /// AnalyzeTemplate below.
        /// </summary>
        internal static string Progress_AggregateObjects {
            get {
                return ResourceManager.GetString("Progress_AggregateObjects", resourceCulture);
            }
        }
        
        internal static string Progress_AnalyzeLayer {
            get {
                return ResourceManager.GetString("Progress_AnalyzeLayer", resourceCulture);
            }
        }
        
        internal static string Progress_AnalyzeTemplate {
            get {
                return ResourceManager.GetString("Progress_AnalyzeTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        /// ArrangeLabels, ArrangeLabelsChild and ArrangeLabelsPrepare are three independent keys.
        /// Both longer keys begin with ArrangeLabels but are separate entries, not derived from it.
        /// </summary>
        internal static string Progress_ArrangeLabels {
            get {
                return ResourceManager.GetString("Progress_ArrangeLabels", resourceCulture);
            }
        }
        
        internal static string Progress_ArrangeLabelsChild {
            get {
                return ResourceManager.GetString("Progress_ArrangeLabelsChild", resourceCulture);
            }
        }
        
        internal static string Progress_ArrangeLabelsPrepare {
            get {
                return ResourceManager.GetString("Progress_ArrangeLabelsPrepare", resourceCulture);
            }
        }
        
        internal static string Progress_AssignLocations {
            get {
                return ResourceManager.GetString("Progress_AssignLocations", resourceCulture);
            }
        }
        
        /// <summary>
        /// Autosave, like every other Progress_ key, is resolved anew on each read, so it follows
        /// the current resourceCulture whenever it is fetched.
        /// </summary>
        internal static string Progress_Autosave {
            get {
                return ResourceManager.GetString("Progress_Autosave", resourceCulture);
            }
        }
        
        /// <summary>
        /// Last entry of this part of the class. A key that sorts after Progress_BuildGrid in the
        /// case-insensitive ordering belongs below it.
        /// </summary>
        internal static string Progress_BuildGrid {
            get {
                return ResourceManager.GetString("Progress_BuildGrid", resourceCulture);
            }
        }
    }
}
