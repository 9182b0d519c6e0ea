namespace SymeLor.GeoMarketing.Gui {
    internal partial class GuiStrings {
        

        internal static string ShadingWizard_LayerHasNoStreamColumn {
            get {
                return ResourceManager.GetString("ShadingWizard_LayerHasNoStreamColumn", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_LayoutName {
            get {
                return ResourceManager.GetString("ShadingWizard_LayoutName", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Location {
            get {
                return ResourceManager.GetString("ShadingWizard_Location", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Multiple {
            get {
                return ResourceManager.GetString("ShadingWizard_Multiple", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_NoGroupColumnFound {
            get {
                return ResourceManager.GetString("ShadingWizard_NoGroupColumnFound", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_NoLocationLayer {
            get {
                return ResourceManager.GetString("ShadingWizard_NoLocationLayer", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Relative {
            get {
                return ResourceManager.GetString("ShadingWizard_Relative", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_Abc {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_Abc", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_Categories {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_Categories", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_Delaunay {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_Delaunay", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_DiagramAbsolute {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_DiagramAbsolute", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_DiagramMultiple {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_DiagramMultiple", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_DiagramRelative {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_DiagramRelative", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_DistanceToAssignedLocation {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_DistanceToAssignedLocation", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_DistanceToNextLocation {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_DistanceToNextLocation", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_DotDensity {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_DotDensity", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_Flow {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_Flow", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_Grid {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_Grid", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_Pictograms {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_Pictograms", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_Portfolio {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_Portfolio", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_Prism {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_Prism", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_Radial {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_Radial", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_RegAbc {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_RegAbc", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_RegRadial {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_RegRadial", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_RubiniCategories {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_RubiniCategories", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_RubiniDistances {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_RubiniDistances", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_Simple {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_Simple", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_StarCategories {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_StarCategories", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_StarDistances {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_StarDistances", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_Symbol {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_Symbol", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_Symbol3D {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_Symbol3D", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_SymbolPortfolio {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_SymbolPortfolio", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShadingDescription_SymbolRelative {
            get {
                return ResourceManager.GetString("ShadingWizard_ShadingDescription_SymbolRelative", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_ShowDistance {
            get {
                return ResourceManager.GetString("ShadingWizard_ShowDistance", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_Abc {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_Abc", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_CharacteristicValues {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_CharacteristicValues", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_Delaunay {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_Delaunay", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_DiagramAbsolute {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_DiagramAbsolute", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_DiagramMultiple {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_DiagramMultiple", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_DiagramRelative {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_DiagramRelative", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_DistanceToAssignedLocation {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_DistanceToAssignedLocation", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_DistanceToNextLocation {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_DistanceToNextLocation", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_DotDensity {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_DotDensity", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_Flow {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_Flow", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_Grid {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_Grid", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_Pictograms {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_Pictograms", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_Portfolio {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_Portfolio", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_Prism {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_Prism", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_Radial {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_Radial", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_RegAbc {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_RegAbc", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_RegRadial {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_RegRadial", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_RubiniDistances {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_RubiniDistances", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_RubiniValues {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_RubiniValues", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_Simple {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_Simple", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_StarDistances {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_StarDistances", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_StarValues {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_StarValues", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_Symbol {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_Symbol", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_Symbol3D {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_Symbol3D", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_SymbolAbsolute {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_SymbolAbsolute", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_SymbolPortfolio {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_SymbolPortfolio", resourceCulture);
            }
        }
        
        internal static string ShadingWizard_Title_SymbolRelative {
            get {
                return ResourceManager.GetString("ShadingWizard_Title_SymbolRelative", resourceCulture);
            }
        }
        
        internal static string Shop {
            get {
                return ResourceManager.GetString("Shop", resourceCulture);
            }
        }
        
        internal static string ShopDescription {
            get {
                return ResourceManager.GetString("ShopDescription", resourceCulture);
            }
        }
        
        internal static string SigmoidFunction {
            get {
                return ResourceManager.GetString("SigmoidFunction", resourceCulture);
            }
        }
        
        internal static string SizeAssigner_Equal {
            get {
                return ResourceManager.GetString("SizeAssigner_Equal", resourceCulture);
            }
        }
        
        internal static string SizeAssigner_LayerDefined {
            get {
                return ResourceManager.GetString("SizeAssigner_LayerDefined", resourceCulture);
            }
        }
        
        internal static string SizeAssigner_RangeDefined {
            get {
                return ResourceManager.GetString("SizeAssigner_RangeDefined", resourceCulture);
            }
        }
        
        internal static string SizeAssigner_Scaled {
            get {
                return ResourceManager.GetString("SizeAssigner_Scaled", resourceCulture);
            }
        }
        
        internal static string SizeFixationType_Geo {
            get {
                return ResourceManager.GetString("SizeFixationType_Geo", resourceCulture);
            }
        }
        
        internal static string SizeFixationType_Layout {
            get {
                return ResourceManager.GetString("SizeFixationType_Layout", resourceCulture);
            }
        }
        
        internal static string SizeFixationType_Pixel {
            get {
                return ResourceManager.GetString("SizeFixationType_Pixel", resourceCulture);
            }
        }
        
        internal static string SizingOptionLayerDefined {
            get {
                return ResourceManager.GetString("SizingOptionLayerDefined", resourceCulture);
            }
        }
        
        internal static string SizingOptionRangeDefined {
            get {
                return ResourceManager.GetString("SizingOptionRangeDefined", resourceCulture);
            }
        }
        
        internal static string SizingOptionScaleOrEqual {
            get {
                return ResourceManager.GetString("SizingOptionScaleOrEqual", resourceCulture);
            }
        }
        
        internal static string SlideshowCopyOf {
            get {
                return ResourceManager.GetString("SlideshowCopyOf", resourceCulture);
            }
        }
        
        internal static string SlideshowFinished {
            get {
                return ResourceManager.GetString("SlideshowFinished", resourceCulture);
            }
        }
        
        internal static string SnapToElements_Caption {
            get {
                return ResourceManager.GetString("SnapToElements_Caption", resourceCulture);
            }
        }
        
        internal static string SnapToElements_Description {
            get {
                return ResourceManager.GetString("SnapToElements_Description", resourceCulture);
            }
        }
        
        internal static string SnapToGrid_Caption {
            get {
                return ResourceManager.GetString("SnapToGrid_Caption", resourceCulture);
            }
        }
        
        internal static string SnapToGrid_Description {
            get {
                return ResourceManager.GetString("SnapToGrid_Description", resourceCulture);
            }
        }
        
        internal static string SolidBackground {
            get {
                return ResourceManager.GetString("SolidBackground", resourceCulture);
            }
        }
        
        internal static string SolidPen {
            get {
                return ResourceManager.GetString("SolidPen", resourceCulture);
            }
        }
        
        internal static string SomeErrorRetry {
            get {
                return ResourceManager.GetString("SomeErrorRetry", resourceCulture);
            }
        }
        
        internal static string SomeErrorRetryCaption {
            get {
                return ResourceManager.GetString("SomeErrorRetryCaption", resourceCulture);
            }
        }
        
        internal static string SortLayers {
            get {
                return ResourceManager.GetString("SortLayers", resourceCulture);
            }
        }
        
        internal static string SourceFileNotFound {
            get {
                return ResourceManager.GetString("SourceFileNotFound", resourceCulture);
            }
        }
        
        internal static string SourceFileNotFoundCaption {
            get {
                return ResourceManager.GetString("SourceFileNotFoundCaption", resourceCulture);
            }
        }
        
        internal static string SourceLayerNotFound {
            get {
                return ResourceManager.GetString("SourceLayerNotFound", resourceCulture);
            }
        }
        
        internal static string SpeedProfileNotProperlySet {
            get {
                return ResourceManager.GetString("SpeedProfileNotProperlySet", resourceCulture);
            }
        }
        
        internal static string Stack2D {
            get {
                return ResourceManager.GetString("Stack2D", resourceCulture);
            }
        }
        
        internal static string StackBox {
            get {
                return ResourceManager.GetString("StackBox", resourceCulture);
            }
        }
        
        internal static string StackCone {
            get {
                return ResourceManager.GetString("StackCone", resourceCulture);
            }
        }
        
        internal static string StackConeFrustum {
            get {
                return ResourceManager.GetString("StackConeFrustum", resourceCulture);
            }
        }
        
        internal static string StackCylinder {
            get {
                return ResourceManager.GetString("StackCylinder", resourceCulture);
            }
        }
        
        internal static string StackPyramid {
            get {
                return ResourceManager.GetString("StackPyramid", resourceCulture);
            }
        }
        
        internal static string StackPyramidFrustum {
            get {
                return ResourceManager.GetString("StackPyramidFrustum", resourceCulture);
            }
        }
        
        internal static string StackTrace {
            get {
                return ResourceManager.GetString("StackTrace", resourceCulture);
            }
        }
        
        internal static string StandardDeviation {
            get {
                return ResourceManager.GetString("StandardDeviation", resourceCulture);
            }
        }
        
        internal static string StandardDeviationExplanation {
            get {
                return ResourceManager.GetString("StandardDeviationExplanation", resourceCulture);
            }
        }
        
        internal static string Star {
            get {
                return ResourceManager.GetString("Star", resourceCulture);
            }
        }
        
        internal static string StarAreas {
            get {
                return ResourceManager.GetString("StarAreas", resourceCulture);
            }
        }
        
        internal static string StarBars {
            get {
                return ResourceManager.GetString("StarBars", resourceCulture);
            }
        }
        
        internal static string StarGraphChar {
            get {
                return ResourceManager.GetString("StarGraphChar", resourceCulture);
            }
        }
        
        internal static string StarGraphDist {
            get {
                return ResourceManager.GetString("StarGraphDist", resourceCulture);
            }
        }
        
        internal static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }
        
        internal static string StartCityColumnName {
            get {
                return ResourceManager.GetString("StartCityColumnName", resourceCulture);
            }
        }
        
        internal static string StartGeocoderFileNameStepDescription {
            get {
                return ResourceManager.GetString("StartGeocoderFileNameStepDescription", resourceCulture);
            }
        }
        
        internal static string StartGeocoderFileNameStepTitle {
            get {
                return ResourceManager.GetString("StartGeocoderFileNameStepTitle", resourceCulture);
            }
        }
        
        internal static string StartGeocoderLayerAndColumnsStepDescription {
            get {
                return ResourceManager.GetString("StartGeocoderLayerAndColumnsStepDescription", resourceCulture);
            }
        }
        
        internal static string StartGeocoderLayerAndColumnsStepTitle {
            get {
                return ResourceManager.GetString("StartGeocoderLayerAndColumnsStepTitle", resourceCulture);
            }
        }
        
        internal static string StarTies {
            get {
                return ResourceManager.GetString("StarTies", resourceCulture);
            }
        }
        
        internal static string StartImporterColumnsAndPresentationStepDescription {
            get {
                return ResourceManager.GetString("StartImporterColumnsAndPresentationStepDescription", resourceCulture);
            }
        }
        
        internal static string StartImporterColumnsAndPresentationStepTitle {
            get {
                return ResourceManager.GetString("StartImporterColumnsAndPresentationStepTitle", resourceCulture);
            }
        }
        
        internal static string StartImporterFileNameStepDescription {
            get {
                return ResourceManager.GetString("StartImporterFileNameStepDescription", resourceCulture);
            }
        }
        
        internal static string StartImporterFileNameStepTitle {
            get {
                return ResourceManager.GetString("StartImporterFileNameStepTitle", resourceCulture);
            }
        }
        
        internal static string StartImporterFilterTargetLayerStepDescription {
            get {
                return ResourceManager.GetString("StartImporterFilterTargetLayerStepDescription", resourceCulture);
            }
        }
        
        internal static string StartImporterFilterTargetLayerStepTitle {
            get {
                return ResourceManager.GetString("StartImporterFilterTargetLayerStepTitle", resourceCulture);
            }
        }
        
        internal static string StartMatchColumnName {
            get {
                return ResourceManager.GetString("StartMatchColumnName", resourceCulture);
            }
        }
        
        internal static string StartStreetColumnName {
            get {
                return ResourceManager.GetString("StartStreetColumnName", resourceCulture);
            }
        }
        
        internal static string StartXColumnName {
            get {
                return ResourceManager.GetString("StartXColumnName", resourceCulture);
            }
        }
        
        internal static string StartYColumnName {
            get {
                return ResourceManager.GetString("StartYColumnName", resourceCulture);
            }
        }
        
        internal static string StartZipColumnName {
            get {
                return ResourceManager.GetString("StartZipColumnName", resourceCulture);
            }
        }
        
        internal static string StatusBar_GeoPos_East {
            get {
                return ResourceManager.GetString("StatusBar_GeoPos_East", resourceCulture);
            }
        }
        
        internal static string StatusBar_GeoPos_North {
            get {
                return ResourceManager.GetString("StatusBar_GeoPos_North", resourceCulture);
            }
        }
        
        internal static string StatusBar_GeoPos_South {
            get {
                return ResourceManager.GetString("StatusBar_GeoPos_South", resourceCulture);
            }
        }
        
        internal static string StatusBar_GeoPos_West {
            get {
                return ResourceManager.GetString("StatusBar_GeoPos_West", resourceCulture);
            }
        }
        
        internal static string StatusBar_LeftTop {
            get {
                return ResourceManager.GetString("StatusBar_LeftTop", resourceCulture);
            }
        }
        
        internal static string StatusBar_WidthHeight {
            get {
                return ResourceManager.GetString("StatusBar_WidthHeight", resourceCulture);
            }
        }
        
        internal static string Statusbar_X_Of_Y_FilteredObjectsSelected {
            get {
                return ResourceManager.GetString("Statusbar_X_Of_Y_FilteredObjectsSelected", resourceCulture);
            }
        }
        
        internal static string Statusbar_X_Of_Y_ObjectsSelected {
            get {
                return ResourceManager.GetString("Statusbar_X_Of_Y_ObjectsSelected", resourceCulture);
            }
        }
        
        internal static string StatusBarText_Avg {
            get {
                return ResourceManager.GetString("StatusBarText_Avg", resourceCulture);
            }
        }
        
        internal static string StatusBarText_Count {
            get {
                return ResourceManager.GetString("StatusBarText_Count", resourceCulture);
            }
        }
        
        internal static string StatusBarText_Sum {
            get {
                return ResourceManager.GetString("StatusBarText_Sum", resourceCulture);
            }
        }
        
        internal static string str_Ab {
            get {
                return ResourceManager.GetString("str_Ab", resourceCulture);
            }
        }
        
        internal static string str_Active {
            get {
                return ResourceManager.GetString("str_Active", resourceCulture);
            }
        }
        
        internal static string str_AllColumns {
            get {
                return ResourceManager.GetString("str_AllColumns", resourceCulture);
            }
        }
        
        internal static string str_Always {
            get {
                return ResourceManager.GetString("str_Always", resourceCulture);
            }
        }
        
        internal static string str_Backcolor {
            get {
                return ResourceManager.GetString("str_Backcolor", resourceCulture);
            }
        }
        
        internal static string str_BackgroundMapGroupName {
            get {
                return ResourceManager.GetString("str_BackgroundMapGroupName", resourceCulture);
            }
        }
        
        internal static string str_Bis {
            get {
                return ResourceManager.GetString("str_Bis", resourceCulture);
            }
        }
        
        internal static string str_Buffer {
            get {
                return ResourceManager.GetString("str_Buffer", resourceCulture);
            }
        }
        
        internal static string str_Close {
            get {
                return ResourceManager.GetString("str_Close", resourceCulture);
            }
        }
        
        internal static string str_ColCalcMode_Average {
            get {
                return ResourceManager.GetString("str_ColCalcMode_Average", resourceCulture);
            }
        }
        
        internal static string str_ColCalcMode_Formula {
            get {
                return ResourceManager.GetString("str_ColCalcMode_Formula", resourceCulture);
            }
        }
        
        internal static string str_ColCalcMode_Maximum {
            get {
                return ResourceManager.GetString("str_ColCalcMode_Maximum", resourceCulture);
            }
        }
        
        internal static string str_ColCalcMode_Minimum {
            get {
                return ResourceManager.GetString("str_ColCalcMode_Minimum", resourceCulture);
            }
        }
        
        internal static string str_ColCalcMode_None {
            get {
                return ResourceManager.GetString("str_ColCalcMode_None", resourceCulture);
            }
        }
        
        internal static string str_ColCalcMode_Reference {
            get {
                return ResourceManager.GetString("str_ColCalcMode_Reference", resourceCulture);
            }
        }
        
        internal static string str_ColCalcMode_Sum {
            get {
                return ResourceManager.GetString("str_ColCalcMode_Sum", resourceCulture);
            }
        }
        
        internal static string str_ColDisplay_Abbreviated {
            get {
                return ResourceManager.GetString("str_ColDisplay_Abbreviated", resourceCulture);
            }
        }
        
        internal static string str_ColDisplay_Absolute {
            get {
                return ResourceManager.GetString("str_ColDisplay_Absolute", resourceCulture);
            }
        }
        
        internal static string str_ColDisplay_AvgDistAbsolute {
            get {
                return ResourceManager.GetString("str_ColDisplay_AvgDistAbsolute", resourceCulture);
            }
        }
        
        internal static string str_ColDisplay_AvgDistPercent {
            get {
                return ResourceManager.GetString("str_ColDisplay_AvgDistPercent", resourceCulture);
            }
        }
        
        internal static string str_ColDisplay_BarAbsolute {
            get {
                return ResourceManager.GetString("str_ColDisplay_BarAbsolute", resourceCulture);
            }
        }
        
        internal static string str_ColDisplay_BarAvgDist {
            get {
                return ResourceManager.GetString("str_ColDisplay_BarAvgDist", resourceCulture);
            }
        }
        
        internal static string str_ColDisplay_BarLogarithmic {
            get {
                return ResourceManager.GetString("str_ColDisplay_BarLogarithmic", resourceCulture);
            }
        }
        
        internal static string str_ColDisplay_MaxPercent {
            get {
                return ResourceManager.GetString("str_ColDisplay_MaxPercent", resourceCulture);
            }
        }
        
        internal static string str_ColDisplay_SumPercent {
            get {
                return ResourceManager.GetString("str_ColDisplay_SumPercent", resourceCulture);
            }
        }
        
        internal static string str_Column {
            get {
                return ResourceManager.GetString("str_Column", resourceCulture);
            }
        }
        
        internal static string str_CurrentDoc {
            get {
                return ResourceManager.GetString("str_CurrentDoc", resourceCulture);
            }
        }
        
        internal static string str_DataType_Double {
            get {
                return ResourceManager.GetString("str_DataType_Double", resourceCulture);
            }
        }
        
        internal static string str_DataType_Int32 {
            get {
                return ResourceManager.GetString("str_DataType_Int32", resourceCulture);
            }
        }
        
        internal static string str_DataType_String {
            get {
                return ResourceManager.GetString("str_DataType_String", resourceCulture);
            }
        }
        
        internal static string str_DefaultMapLayerGroupName {
            get {
                return ResourceManager.GetString("str_DefaultMapLayerGroupName", resourceCulture);
            }
        }
        
        internal static string str_DefNewColumnTitle {
            get {
                return ResourceManager.GetString("str_DefNewColumnTitle", resourceCulture);
            }
        }
        
        internal static string str_DefNewIndexColumnTitle {
            get {
                return ResourceManager.GetString("str_DefNewIndexColumnTitle", resourceCulture);
            }
        }
        
        internal static string str_DefNewScenarioColumnTitle {
            get {
                return ResourceManager.GetString("str_DefNewScenarioColumnTitle", resourceCulture);
            }
        }
        
        internal static string str_DefNewScenarioLayerTitle {
            get {
                return ResourceManager.GetString("str_DefNewScenarioLayerTitle", resourceCulture);
            }
        }
        
        internal static string str_DefNewScoreColumnTitle {
            get {
                return ResourceManager.GetString("str_DefNewScoreColumnTitle", resourceCulture);
            }
        }
        
        internal static string str_DistanceUnits_Feet {
            get {
                return ResourceManager.GetString("str_DistanceUnits_Feet", resourceCulture);
            }
        }
        
        internal static string str_DistanceUnits_Feet_Long {
            get {
                return ResourceManager.GetString("str_DistanceUnits_Feet_Long", resourceCulture);
            }
        }
        
        internal static string str_DistanceUnits_Kilometer {
            get {
                return ResourceManager.GetString("str_DistanceUnits_Kilometer", resourceCulture);
            }
        }
        
        internal static string str_DistanceUnits_Kilometer_Long {
            get {
                return ResourceManager.GetString("str_DistanceUnits_Kilometer_Long", resourceCulture);
            }
        }
        
        internal static string str_DistanceUnits_Meter {
            get {
                return ResourceManager.GetString("str_DistanceUnits_Meter", resourceCulture);
            }
        }
        
        internal static string str_DistanceUnits_Meter_Long {
            get {
                return ResourceManager.GetString("str_DistanceUnits_Meter_Long", resourceCulture);
            }
        }
        
        internal static string str_DistanceUnits_Miles {
            get {
                return ResourceManager.GetString("str_DistanceUnits_Miles", resourceCulture);
            }
        }
        
        internal static string str_DistanceUnits_Miles_Long {
            get {
                return ResourceManager.GetString("str_DistanceUnits_Miles_Long", resourceCulture);
            }
        }
        
        internal static string str_DistanceUnits_Yards {
            get {
                return ResourceManager.GetString("str_DistanceUnits_Yards", resourceCulture);
            }
        }
        
        internal static string str_DistanceUnits_Yards_Long {
            get {
                return ResourceManager.GetString("str_DistanceUnits_Yards_Long", resourceCulture);
            }
        }
        
        internal static string str_Forecolor {
            get {
                return ResourceManager.GetString("str_Forecolor", resourceCulture);
            }
        }
        
        internal static string str_Inch {
            get {
                return ResourceManager.GetString("str_Inch", resourceCulture);
            }
        }
        
        internal static string str_KM {
            get {
                return ResourceManager.GetString("str_KM", resourceCulture);
            }
        }
        
        internal static string str_LayerType_Area {
            get {
                return ResourceManager.GetString("str_LayerType_Area", resourceCulture);
            }
        }
        
        internal static string str_LayerType_Line {
            get {
                return ResourceManager.GetString("str_LayerType_Line", resourceCulture);
            }
        }
        
        internal static string str_LayerType_Object {
            get {
                return ResourceManager.GetString("str_LayerType_Object", resourceCulture);
            }
        }
        
        internal static string str_LayerType_Point {
            get {
                return ResourceManager.GetString("str_LayerType_Point", resourceCulture);
            }
        }
        
        internal static string str_LayerType_Polygon {
            get {
                return ResourceManager.GetString("str_LayerType_Polygon", resourceCulture);
            }
        }
        
        internal static string str_Map {
            get {
                return ResourceManager.GetString("str_Map", resourceCulture);
            }
        }
        
        internal static string str_Minutes_long {
            get {
                return ResourceManager.GetString("str_Minutes_long", resourceCulture);
            }
        }
        
        internal static string str_Minutes_short {
            get {
                return ResourceManager.GetString("str_Minutes_short", resourceCulture);
            }
        }
        
        internal static string str_MM {
            get {
                return ResourceManager.GetString("str_MM", resourceCulture);
            }
        }
        
        internal static string str_Never {
            get {
                return ResourceManager.GetString("str_Never", resourceCulture);
            }
        }
        
        internal static string str_Page {
            get {
                return ResourceManager.GetString("str_Page", resourceCulture);
            }
        }
        
        internal static string str_Presentation_Abc {
            get {
                return ResourceManager.GetString("str_Presentation_Abc", resourceCulture);
            }
        }
        
        internal static string str_Presentation_AbcLimited {
            get {
                return ResourceManager.GetString("str_Presentation_AbcLimited", resourceCulture);
            }
        }
        
        internal static string str_Presentation_Characteristics {
            get {
                return ResourceManager.GetString("str_Presentation_Characteristics", resourceCulture);
            }
        }
        
        internal static string str_Presentation_Charts {
            get {
                return ResourceManager.GetString("str_Presentation_Charts", resourceCulture);
            }
        }
        
        internal static string str_Presentation_Cluster {
            get {
                return ResourceManager.GetString("str_Presentation_Cluster", resourceCulture);
            }
        }
        
        internal static string str_Presentation_Delaunay {
            get {
                return ResourceManager.GetString("str_Presentation_Delaunay", resourceCulture);
            }
        }
        
        internal static string str_Presentation_DistanceToMatchedLocation {
            get {
                return ResourceManager.GetString("str_Presentation_DistanceToMatchedLocation", resourceCulture);
            }
        }
        
        internal static string str_Presentation_DistanceToNextLocation {
            get {
                return ResourceManager.GetString("str_Presentation_DistanceToNextLocation", resourceCulture);
            }
        }
    }
}
