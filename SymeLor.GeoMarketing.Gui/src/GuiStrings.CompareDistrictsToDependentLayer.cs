/*
 * Exposes localized interface texts as static, read-only string properties, each of which passes
 * its own name as a key to the shared ResourceManager together with resourceCulture. Nothing is
 * stored on the class, so every read performs a fresh lookup and reflects whatever resourceCulture
 * holds at that moment. The properties do not depend on one another, need no call order, and share
 * no state beyond those two static members.
 */
using System.Text;

namespace SymeLor.GeoMarketing.Gui
{
    #region GuiStrings

    internal partial class GuiStrings
    {
        /// <summary>
        /// The key is a string literal rather than nameof, so renaming this property leaves the
        /// lookup unchanged, while editing the literal alone changes which resource is read.
        /// Throughout this class the literal matches the property name, and keeping them equal is
        /// what lets a maintainer find the resource entry from the property.
        /// </summary>
        internal static string CompareDistricts_ReportErrorTitle
        {
            // The getter has no setter or backing field, so callers cannot override the text here;
            // a different text has to come from the resource data for the active culture.
            get
            {
                // When resourceCulture is null, GetString uses the current UI culture of the
                // calling thread. Otherwise it searches the given culture first, then that
                // culture's parents, and ends at the neutral resources. For example, with fr-CA it
                // tries fr-CA, then fr, then neutral.
                return ResourceManager.GetString("CompareDistricts_ReportErrorTitle", resourceCulture);
            }
        }

        /// <summary>
        /// If no resource set in the fallback chain holds this key, GetString returns null rather
        /// than throwing. Code that concatenates, formats or measures this text therefore has to
        /// cope with a null result.
        /// </summary>
        internal static string ComparisonOfAreas
        {
            get
            {
                // GetString throws MissingManifestResourceException when no usable resources are
                // found at all for the neutral culture. That is a failure of the whole resource
                // lookup, not of this one key.
                return ResourceManager.GetString("ComparisonOfAreas", resourceCulture);
            }
        }

        /// <summary>
        /// Each getter makes its own lookup. If two properties are read one after the other and
        /// resourceCulture changes between the reads, the two texts can come from different
        /// cultures.
        /// </summary>
        internal static string CompetitorsColumnNotProperlySet
        {
            get
            {
                // GetString throws InvalidOperationException when the entry stored under this key
                // is not a string. The entry must be stored as text for this getter to return
                // normally.
                return ResourceManager.GetString("CompetitorsColumnNotProperlySet", resourceCulture);
            }
        }

        internal static string CompetitorValueNotProperlySet
        {
            get
            {
                // Matching of the key is case-sensitive unless the ResourceManager's IgnoreCase
                // flag is set, so the stored entry must be named with exactly this casing.
                return ResourceManager.GetString("CompetitorValueNotProperlySet", resourceCulture);
            }
        }

        /// <summary>
        /// The key is used exactly as written. A stored entry whose casing differs finds no match
        /// under default matching and yields null.
        /// </summary>
        internal static string ComputingHuff
        {
            get
            {
                return ResourceManager.GetString("ComputingHuff", resourceCulture);
            }
        }

        /// <summary>
        /// Repeated reads stay cheap because the ResourceManager keeps the resource sets it has
        /// already loaded per culture. Only the dictionary lookup for this key is repeated on each
        /// read.
        /// </summary>
        internal static string ConditionControlMinMax
        {
            get
            {
                return ResourceManager.GetString("ConditionControlMinMax", resourceCulture);
            }
        }

        /// <summary>
        /// The ConfigGeocodeLabel and ConfigImportLabel keys differ only in their middle word. A
        /// caller that picks the wrong property still gets a valid, non-null text, so such a mix-up
        /// shows up only in the displayed wording.
        /// </summary>
        internal static string ConfigGeocodeLabel
        {
            get
            {
                return ResourceManager.GetString("ConfigGeocodeLabel", resourceCulture);
            }
        }

        internal static string ConfigImportLabel
        {
            get
            {
                return ResourceManager.GetString("ConfigImportLabel", resourceCulture);
            }
        }

        /// <summary>
        /// This property and ConfigSymbol are independent entries. A culture that translates one
        /// and not the other shows the translated text for one and the neutral fallback for the
        /// other.
        /// </summary>
        internal static string ConfigLine
        {
            get
            {
                return ResourceManager.GetString("ConfigLine", resourceCulture);
            }
        }

        internal static string ConfigSymbol
        {
            get
            {
                return ResourceManager.GetString("ConfigSymbol", resourceCulture);
            }
        }

        /// <summary>
        /// The Configurate…StepDescription and Configurate…StepTitle keys form Title/Description
        /// pairs that are looked up separately. If resourceCulture is de-DE and only the title
        /// exists in German, the title comes back in German and this description falls back to the
        /// neutral text, so one step can show two languages.
        /// </summary>
        internal static string ConfigurateAddressGeocodeStepDescription
        {
            get
            {
                return ResourceManager.GetString("ConfigurateAddressGeocodeStepDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Title entries are resolved on their own lookup, with the same culture fallback as the
        /// matching description above.
        /// </summary>
        internal static string ConfigurateAddressGeocodeStepTitle
        {
            get
            {
                return ResourceManager.GetString("ConfigurateAddressGeocodeStepTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Description and title for click actions follow the same pairing. Each key resolves
        /// through the culture chain on its own, with no link between the pair at run time.
        /// </summary>
        internal static string ConfigurateClickActionsStepDescription
        {
            get
            {
                return ResourceManager.GetString("ConfigurateClickActionsStepDescription", resourceCulture);
            }
        }

        internal static string ConfigurateClickActionsStepTitle
        {
            get
            {
                return ResourceManager.GetString("ConfigurateClickActionsStepTitle", resourceCulture);
            }
        }

        /// <summary>
        /// ConfigurateGeocodeStepDescription is a separate key from
        /// ConfigurateAddressGeocodeStepDescription. Both exist here, so changing the text of one
        /// leaves the other untouched.
        /// </summary>
        internal static string ConfigurateGeocodeStepDescription
        {
            get
            {
                return ResourceManager.GetString("ConfigurateGeocodeStepDescription", resourceCulture);
            }
        }

        internal static string ConfigurateGeocodeStepTitle
        {
            get
            {
                return ResourceManager.GetString("ConfigurateGeocodeStepTitle", resourceCulture);
            }
        }

        /// <summary>
        /// The import step's description and title keys both start with the prefix
        /// "ConfigurateImportStep".
        /// </summary>
        internal static string ConfigurateImportStepDescription
        {
            get
            {
                return ResourceManager.GetString("ConfigurateImportStepDescription", resourceCulture);
            }
        }

        internal static string ConfigurateImportStepTitle
        {
            get
            {
                return ResourceManager.GetString("ConfigurateImportStepTitle", resourceCulture);
            }
        }

        /// <summary>
        /// This class mixes the "Configurate" and "Configure" prefixes, for example
        /// ConfigureClassesStepDescription here and ConfigurateImportStepDescription above. The
        /// prefix is part of the key, so it has to match the stored entry exactly.
        /// </summary>
        internal static string ConfigureClassesStepDescription
        {
            get
            {
                return ResourceManager.GetString("ConfigureClassesStepDescription", resourceCulture);
            }
        }

        internal static string ConfigureClassesStepTitle
        {
            get
            {
                return ResourceManager.GetString("ConfigureClassesStepTitle", resourceCulture);
            }
        }

        /// <summary>
        /// The ConfigureDataColumns… keys (Cumulate, DataColumn, LineLayers, Location,
        /// StepDescription, StepTitle, Zones) share a prefix but are unrelated lookups. Nothing
        /// here groups or enumerates them.
        /// </summary>
        internal static string ConfigureDataColumnsCumulate
        {
            get
            {
                return ResourceManager.GetString("ConfigureDataColumnsCumulate", resourceCulture);
            }
        }

        internal static string ConfigureDataColumnsDataColumn
        {
            get
            {
                return ResourceManager.GetString("ConfigureDataColumnsDataColumn", resourceCulture);
            }
        }

        internal static string ConfigureDataColumnsLineLayers
        {
            get
            {
                return ResourceManager.GetString("ConfigureDataColumnsLineLayers", resourceCulture);
            }
        }

        internal static string ConfigureDataColumnsLocation
        {
            get
            {
                return ResourceManager.GetString("ConfigureDataColumnsLocation", resourceCulture);
            }
        }

        /// <summary>
        /// Like the other step texts, this description and the title below are two independent
        /// lookups, so adding a translation needs both entries for the step to appear fully in that
        /// culture.
        /// </summary>
        internal static string ConfigureDataColumnsStepDescription
        {
            get
            {
                return ResourceManager.GetString("ConfigureDataColumnsStepDescription", resourceCulture);
            }
        }

        internal static string ConfigureDataColumnsStepTitle
        {
            get
            {
                return ResourceManager.GetString("ConfigureDataColumnsStepTitle", resourceCulture);
            }
        }

        internal static string ConfigureDataColumnsZones
        {
            get
            {
                return ResourceManager.GetString("ConfigureDataColumnsZones", resourceCulture);
            }
        }

        /// <summary>
        /// The data-transfer step texts come in two pairs, calculation and matching. Each of the
        /// four keys resolves separately.
        /// </summary>
        internal static string ConfigureDataTransferCalculationStepDescription
        {
            get
            {
                return ResourceManager.GetString("ConfigureDataTransferCalculationStepDescription", resourceCulture);
            }
        }

        internal static string ConfigureDataTransferCalculationStepTitle
        {
            get
            {
                return ResourceManager.GetString("ConfigureDataTransferCalculationStepTitle", resourceCulture);
            }
        }

        internal static string ConfigureDataTransferMatchingStepDescription
        {
            get
            {
                return ResourceManager.GetString("ConfigureDataTransferMatchingStepDescription", resourceCulture);
            }
        }

        internal static string ConfigureDataTransferMatchingStepTitle
        {
            get
            {
                return ResourceManager.GetString("ConfigureDataTransferMatchingStepTitle", resourceCulture);
            }
        }

        /// <summary>
        /// ConfigureLayoutTemplatesStepDescription, ConfigureLayoutTemplatesStepTitle and
        /// ConfigureLayoutTemplateTemplate are three distinct keys. The last one uses the singular
        /// "Template" before a second "Template", and that spelling is what the stored entry must
        /// carry.
        /// </summary>
        internal static string ConfigureLayoutTemplatesStepDescription
        {
            get
            {
                return ResourceManager.GetString("ConfigureLayoutTemplatesStepDescription", resourceCulture);
            }
        }

        internal static string ConfigureLayoutTemplatesStepTitle
        {
            get
            {
                return ResourceManager.GetString("ConfigureLayoutTemplatesStepTitle", resourceCulture);
            }
        }

        internal static string ConfigureLayoutTemplateTemplate
        {
            get
            {
                return ResourceManager.GetString("ConfigureLayoutTemplateTemplate", resourceCulture);
            }
        }

        /// <summary>
        /// The point-layer step follows the same Description/Title pattern, with the same per-key
        /// fallback as the other step texts.
        /// </summary>
        internal static string ConfigurePointLayersStepDescription
        {
            get
            {
                return ResourceManager.GetString("ConfigurePointLayersStepDescription", resourceCulture);
            }
        }

        internal static string ConfigurePointLayersStepTitle
        {
            get
            {
                return ResourceManager.GetString("ConfigurePointLayersStepTitle", resourceCulture);
            }
        }

        /// <summary>
        /// This key is all lowercase. Under default case-sensitive matching, a stored entry named
        /// "Connected" would not be found and the result would be null.
        /// </summary>
        internal static string connected
        {
            get
            {
                return ResourceManager.GetString("connected", resourceCulture);
            }
        }

        /// <summary>
        /// ConnectionStringError and ConnectionStringErrorCaption are separate lookups, one for a
        /// message body and one for its caption. A culture can translate them independently.
        /// </summary>
        internal static string ConnectionStringError
        {
            get
            {
                return ResourceManager.GetString("ConnectionStringError", resourceCulture);
            }
        }

        internal static string ConnectionStringErrorCaption
        {
            get
            {
                return ResourceManager.GetString("ConnectionStringErrorCaption", resourceCulture);
            }
        }

        /// <summary>
        /// This key starts with a lowercase letter, unlike most keys nearby. The casing must match
        /// the stored entry exactly.
        /// </summary>
        internal static string contextGroupDesign
        {
            get
            {
                return ResourceManager.GetString("contextGroupDesign", resourceCulture);
            }
        }

        /// <summary>
        /// The ContextMenu… keys (AxeTitle, Categories, LegendText, SubTitle, Title) are five
        /// independent lookups that share nothing but the prefix.
        /// </summary>
        internal static string ContextMenuAxeTitle
        {
            get
            {
                return ResourceManager.GetString("ContextMenuAxeTitle", resourceCulture);
            }
        }

        internal static string ContextMenuCategories
        {
            get
            {
                return ResourceManager.GetString("ContextMenuCategories", resourceCulture);
            }
        }

        internal static string ContextMenuLegendText
        {
            get
            {
                return ResourceManager.GetString("ContextMenuLegendText", resourceCulture);
            }
        }

        internal static string ContextMenuSubTitle
        {
            get
            {
                return ResourceManager.GetString("ContextMenuSubTitle", resourceCulture);
            }
        }

        internal static string ContextMenuTitle
        {
            get
            {
                return ResourceManager.GetString("ContextMenuTitle", resourceCulture);
            }
        }

        /// <summary>
        /// ContextPropertiesOf is returned exactly as stored. Whatever combining with other text a
        /// caller does, it does on the returned string, since this getter takes no arguments.
        /// </summary>
        internal static string ContextPropertiesOf
        {
            get
            {
                return ResourceManager.GetString("ContextPropertiesOf", resourceCulture);
            }
        }

        internal static string CorrectedAddressValues
        {
            get
            {
                return ResourceManager.GetString("CorrectedAddressValues", resourceCulture);
            }
        }

        /// <summary>
        /// Count25D, Count2D and Count3D differ only in their digits. Swapping one for another
        /// returns a different valid text rather than null, so the error would not be caught by a
        /// null check.
        /// </summary>
        internal static string Count25D
        {
            get
            {
                return ResourceManager.GetString("Count25D", resourceCulture);
            }
        }

        internal static string Count2D
        {
            get
            {
                return ResourceManager.GetString("Count2D", resourceCulture);
            }
        }

        internal static string Count3D
        {
            get
            {
                return ResourceManager.GetString("Count3D", resourceCulture);
            }
        }

        /// <summary>
        /// The CreateCircles_ keys use an underscore after the prefix. CreateCircles_NewColumn here
        /// and CreateCirclesNewColumn further down are both defined and are separate entries, so
        /// each returns only its own text.
        /// </summary>
        internal static string CreateCircles_ColumnName
        {
            get
            {
                return ResourceManager.GetString("CreateCircles_ColumnName", resourceCulture);
            }
        }

        internal static string CreateCircles_DataColumn
        {
            get
            {
                return ResourceManager.GetString("CreateCircles_DataColumn", resourceCulture);
            }
        }

        internal static string CreateCircles_EnterLayerName
        {
            get
            {
                return ResourceManager.GetString("CreateCircles_EnterLayerName", resourceCulture);
            }
        }

        /// <summary>
        /// Because this property takes no parameters, any number or name a message needs is not
        /// inserted here. The raw stored text is returned as is.
        /// </summary>
        internal static string CreateCircles_EnterNumber
        {
            get
            {
                return ResourceManager.GetString("CreateCircles_EnterNumber", resourceCulture);
            }
        }

        internal static string CreateCircles_ErrorCheckSettings
        {
            get
            {
                return ResourceManager.GetString("CreateCircles_ErrorCheckSettings", resourceCulture);
            }
        }

        internal static string CreateCircles_ErrorCreatingCircles
        {
            get
            {
                return ResourceManager.GetString("CreateCircles_ErrorCreatingCircles", resourceCulture);
            }
        }

        /// <summary>
        /// The CreateCircles_Error… keys (CheckSettings, CreatingCircles, OpenTargetLayer) are
        /// three distinct message lookups. Each one falls back through the culture chain on its
        /// own.
        /// </summary>
        internal static string CreateCircles_ErrorOpenTargetLayer
        {
            get
            {
                return ResourceManager.GetString("CreateCircles_ErrorOpenTargetLayer", resourceCulture);
            }
        }

        internal static string CreateCircles_LayerCreated
        {
            get
            {
                return ResourceManager.GetString("CreateCircles_LayerCreated", resourceCulture);
            }
        }

        internal static string CreateCircles_LayerName
        {
            get
            {
                return ResourceManager.GetString("CreateCircles_LayerName", resourceCulture);
            }
        }

        internal static string CreateCircles_NewColumn
        {
            get
            {
                return ResourceManager.GetString("CreateCircles_NewColumn", resourceCulture);
            }
        }

        internal static string CreateCircles_NewLayer
        {
            get
            {
                return ResourceManager.GetString("CreateCircles_NewLayer", resourceCulture);
            }
        }

        internal static string CreateCircles_NoPointLayer
        {
            get
            {
                return ResourceManager.GetString("CreateCircles_NoPointLayer", resourceCulture);
            }
        }

        internal static string CreateCircles_NoPointLayersFound
        {
            get
            {
                return ResourceManager.GetString("CreateCircles_NoPointLayersFound", resourceCulture);
            }
        }

        /// <summary>
        /// CreateCircles_NoRadiuses, CreateCircles_RadiusAlreadyExists and
        /// CreateCircles_RadiusTooBig are read separately. A culture lacking one of them gets the
        /// neutral text only for that message.
        /// </summary>
        internal static string CreateCircles_NoRadiuses
        {
            get
            {
                return ResourceManager.GetString("CreateCircles_NoRadiuses", resourceCulture);
            }
        }

        internal static string CreateCircles_RadiusAlreadyExists
        {
            get
            {
                return ResourceManager.GetString("CreateCircles_RadiusAlreadyExists", resourceCulture);
            }
        }

        internal static string CreateCircles_RadiusColumn
        {
            get
            {
                return ResourceManager.GetString("CreateCircles_RadiusColumn", resourceCulture);
            }
        }

        internal static string CreateCircles_RadiusColumnName
        {
            get
            {
                return ResourceManager.GetString("CreateCircles_RadiusColumnName", resourceCulture);
            }
        }

        internal static string CreateCircles_RadiusTooBig
        {
            get
            {
                return ResourceManager.GetString("CreateCircles_RadiusTooBig", resourceCulture);
            }
        }

        internal static string CreateCircles_SameColumn
        {
            get
            {
                return ResourceManager.GetString("CreateCircles_SameColumn", resourceCulture);
            }
        }

        /// <summary>
        /// The key is spelled "Successfull", and the stored entry must use the same spelling.
        /// CreateZones_Successfull further down follows the same spelling.
        /// </summary>
        internal static string CreateCircles_Successfull
        {
            get
            {
                return ResourceManager.GetString("CreateCircles_Successfull", resourceCulture);
            }
        }

        internal static string CreateCirclesFinishedStepDescription
        {
            get
            {
                return ResourceManager.GetString("CreateCirclesFinishedStepDescription", resourceCulture);
            }
        }

        internal static string CreateCirclesFinishedStepTitle
        {
            get
            {
                return ResourceManager.GetString("CreateCirclesFinishedStepTitle", resourceCulture);
            }
        }

        /// <summary>
        /// This key has no underscore after "CreateCircles", which sets it apart from
        /// CreateCircles_NewColumn. Changing either literal to match the other would make both
        /// properties return the same text.
        /// </summary>
        internal static string CreateCirclesNewColumn
        {
            get
            {
                return ResourceManager.GetString("CreateCirclesNewColumn", resourceCulture);
            }
        }

        /// <summary>
        /// CreateCircleWizardRadiusText uses the singular "Circle" in its prefix, so it does not
        /// sort or group with the CreateCircles… keys, though it is read the same way.
        /// </summary>
        internal static string CreateCircleWizardRadiusText
        {
            get
            {
                return ResourceManager.GetString("CreateCircleWizardRadiusText", resourceCulture);
            }
        }

        /// <summary>
        /// CreateDistances_NoLayersFound and DataTransferNoLayersFound further down are different
        /// keys. They can hold different wordings and be translated separately.
        /// </summary>
        internal static string CreateDistances_NoLayersFound
        {
            get
            {
                return ResourceManager.GetString("CreateDistances_NoLayersFound", resourceCulture);
            }
        }

        internal static string CreateFilesAndFolders
        {
            get
            {
                return ResourceManager.GetString("CreateFilesAndFolders", resourceCulture);
            }
        }

        /// <summary>
        /// CreateLayout and CreateNoLayout are two independent keys. A caller that shows one or the
        /// other decides which, because this getter only returns the stored text.
        /// </summary>
        internal static string CreateLayout
        {
            get
            {
                return ResourceManager.GetString("CreateLayout", resourceCulture);
            }
        }

        internal static string CreateNewCircleLayer
        {
            get
            {
                return ResourceManager.GetString("CreateNewCircleLayer", resourceCulture);
            }
        }

        internal static string CreateNoLayout
        {
            get
            {
                return ResourceManager.GetString("CreateNoLayout", resourceCulture);
            }
        }

        internal static string CreateProject
        {
            get
            {
                return ResourceManager.GetString("CreateProject", resourceCulture);
            }
        }

        /// <summary>
        /// CreateSvgButtonText and CreateSvgProgressTitle resolve separately, so a partly
        /// translated culture can show a translated button with an untranslated progress title.
        /// </summary>
        internal static string CreateSvgButtonText
        {
            get
            {
                return ResourceManager.GetString("CreateSvgButtonText", resourceCulture);
            }
        }

        internal static string CreateSvgProgressTitle
        {
            get
            {
                return ResourceManager.GetString("CreateSvgProgressTitle", resourceCulture);
            }
        }

        /// <summary>
        /// The three CreateZones_ keys (LayerCreated, Successfull, Suppressed) are independent
        /// lookups with the same culture fallback.
        /// </summary>
        internal static string CreateZones_LayerCreated
        {
            get
            {
                return ResourceManager.GetString("CreateZones_LayerCreated", resourceCulture);
            }
        }

        internal static string CreateZones_Successfull
        {
            get
            {
                return ResourceManager.GetString("CreateZones_Successfull", resourceCulture);
            }
        }

        internal static string CreateZones_Suppressed
        {
            get
            {
                return ResourceManager.GetString("CreateZones_Suppressed", resourceCulture);
            }
        }

        /// <summary>
        /// The Creating… progress texts (Circles, DistanceTables, HtmlDataPages, Zones) are each
        /// read fresh on every access. A change of resourceCulture between two progress updates
        /// shows up at the next read.
        /// </summary>
        internal static string CreatingCircles
        {
            get
            {
                return ResourceManager.GetString("CreatingCircles", resourceCulture);
            }
        }

        internal static string CreatingDistanceTables
        {
            get
            {
                return ResourceManager.GetString("CreatingDistanceTables", resourceCulture);
            }
        }

        internal static string CreatingHtmlDataPages
        {
            get
            {
                return ResourceManager.GetString("CreatingHtmlDataPages", resourceCulture);
            }
        }

        internal static string CreatingZones
        {
            get
            {
                return ResourceManager.GetString("CreatingZones", resourceCulture);
            }
        }

        internal static string CreationDate
        {
            get
            {
                return ResourceManager.GetString("CreationDate", resourceCulture);
            }
        }

        /// <summary>
        /// The four ctg keys (ctgLocation, ctgMap, ctgMy, ctgTerritory) and the two ctx keys below
        /// start in lowercase. That casing is part of the key under default matching.
        /// </summary>
        internal static string ctgLocation
        {
            get
            {
                return ResourceManager.GetString("ctgLocation", resourceCulture);
            }
        }

        internal static string ctgMap
        {
            get
            {
                return ResourceManager.GetString("ctgMap", resourceCulture);
            }
        }

        internal static string ctgMy
        {
            get
            {
                return ResourceManager.GetString("ctgMy", resourceCulture);
            }
        }

        internal static string ctgTerritory
        {
            get
            {
                return ResourceManager.GetString("ctgTerritory", resourceCulture);
            }
        }

        /// <summary>
        /// ctxCopyAll and ctxCopySelected are separate entries. Each returns only its own stored
        /// text.
        /// </summary>
        internal static string ctxCopyAll
        {
            get
            {
                return ResourceManager.GetString("ctxCopyAll", resourceCulture);
            }
        }

        internal static string ctxCopySelected
        {
            get
            {
                return ResourceManager.GetString("ctxCopySelected", resourceCulture);
            }
        }

        /// <summary>
        /// The CutLayersUse… keys (AllObjects, NumberOfObjects, OneObject) are three parallel
        /// lookups. Adding another option needs both a resource entry and a new property here,
        /// since nothing builds keys at run time.
        /// </summary>
        internal static string CutLayersUseAllObjects
        {
            get
            {
                return ResourceManager.GetString("CutLayersUseAllObjects", resourceCulture);
            }
        }

        internal static string CutLayersUseNumberOfObjects
        {
            get
            {
                return ResourceManager.GetString("CutLayersUseNumberOfObjects", resourceCulture);
            }
        }

        internal static string CutLayersUseOneObject
        {
            get
            {
                return ResourceManager.GetString("CutLayersUseOneObject", resourceCulture);
            }
        }

        /// <summary>
        /// The DashStyle_ keys shown here are Dash, DashDot, DashDotDot, Dot, None and Solid, six
        /// in all. These properties only supply display text; nothing here maps them to drawing
        /// values.
        /// </summary>
        internal static string DashStyle_Dash
        {
            get
            {
                return ResourceManager.GetString("DashStyle_Dash", resourceCulture);
            }
        }

        internal static string DashStyle_DashDot
        {
            get
            {
                return ResourceManager.GetString("DashStyle_DashDot", resourceCulture);
            }
        }

        internal static string DashStyle_DashDotDot
        {
            get
            {
                return ResourceManager.GetString("DashStyle_DashDotDot", resourceCulture);
            }
        }

        internal static string DashStyle_Dot
        {
            get
            {
                return ResourceManager.GetString("DashStyle_Dot", resourceCulture);
            }
        }

        /// <summary>
        /// DashStyle_None is an ordinary text entry like the others. Its lookup can also yield null
        /// if the key is absent from every culture's resources.
        /// </summary>
        internal static string DashStyle_None
        {
            get
            {
                return ResourceManager.GetString("DashStyle_None", resourceCulture);
            }
        }

        internal static string DashStyle_Solid
        {
            get
            {
                return ResourceManager.GetString("DashStyle_Solid", resourceCulture);
            }
        }

        /// <summary>
        /// The property type is string, so whatever is stored under DataBrowserChartColor1 comes
        /// back as text. Any conversion to a color happens outside this getter, and an entry stored
        /// as a non-string resource makes GetString throw InvalidOperationException.
        /// </summary>
        internal static string DataBrowserChartColor1
        {
            get
            {
                return ResourceManager.GetString("DataBrowserChartColor1", resourceCulture);
            }
        }

        internal static string DataBrowserChartColor2
        {
            get
            {
                return ResourceManager.GetString("DataBrowserChartColor2", resourceCulture);
            }
        }

        internal static string DataBrowserChartLegendBackground
        {
            get
            {
                return ResourceManager.GetString("DataBrowserChartLegendBackground", resourceCulture);
            }
        }

        internal static string DataBrowserChartLegendBorder
        {
            get
            {
                return ResourceManager.GetString("DataBrowserChartLegendBorder", resourceCulture);
            }
        }

        /// <summary>
        /// The DataBrowserGrid… keys (Border, CellBackground, HeaderBackground, HeaderLine, Line)
        /// are likewise returned as plain strings. A culture-specific entry can override the
        /// neutral value for any one of them.
        /// </summary>
        internal static string DataBrowserGridBorder
        {
            get
            {
                return ResourceManager.GetString("DataBrowserGridBorder", resourceCulture);
            }
        }

        internal static string DataBrowserGridCellBackground
        {
            get
            {
                return ResourceManager.GetString("DataBrowserGridCellBackground", resourceCulture);
            }
        }

        internal static string DataBrowserGridHeaderBackground
        {
            get
            {
                return ResourceManager.GetString("DataBrowserGridHeaderBackground", resourceCulture);
            }
        }

        internal static string DataBrowserGridHeaderLine
        {
            get
            {
                return ResourceManager.GetString("DataBrowserGridHeaderLine", resourceCulture);
            }
        }

        internal static string DataBrowserGridLine
        {
            get
            {
                return ResourceManager.GetString("DataBrowserGridLine", resourceCulture);
            }
        }

        internal static string DataBrowserReportCaption
        {
            get
            {
                return ResourceManager.GetString("DataBrowserReportCaption", resourceCulture);
            }
        }

        /// <summary>
        /// The DataBrowserReportFontStyle… keys are Chart1, Chart2, Default, Footer, GridCell,
        /// GridHeader, H1 through H5, and Header. Each is looked up separately and returned as a
        /// string, so one culture can change a single style while the rest fall back.
        /// </summary>
        internal static string DataBrowserReportFontStyleChart1
        {
            get
            {
                return ResourceManager.GetString("DataBrowserReportFontStyleChart1", resourceCulture);
            }
        }

        internal static string DataBrowserReportFontStyleChart2
        {
            get
            {
                return ResourceManager.GetString("DataBrowserReportFontStyleChart2", resourceCulture);
            }
        }

        internal static string DataBrowserReportFontStyleDefault
        {
            get
            {
                return ResourceManager.GetString("DataBrowserReportFontStyleDefault", resourceCulture);
            }
        }

        internal static string DataBrowserReportFontStyleFooter
        {
            get
            {
                return ResourceManager.GetString("DataBrowserReportFontStyleFooter", resourceCulture);
            }
        }

        internal static string DataBrowserReportFontStyleGridCell
        {
            get
            {
                return ResourceManager.GetString("DataBrowserReportFontStyleGridCell", resourceCulture);
            }
        }

        internal static string DataBrowserReportFontStyleGridHeader
        {
            get
            {
                return ResourceManager.GetString("DataBrowserReportFontStyleGridHeader", resourceCulture);
            }
        }

        /// <summary>
        /// H1 through H5 are five separate keys that differ only in their final digit. A typo in
        /// the digit returns another style's text instead of null.
        /// </summary>
        internal static string DataBrowserReportFontStyleH1
        {
            get
            {
                return ResourceManager.GetString("DataBrowserReportFontStyleH1", resourceCulture);
            }
        }

        internal static string DataBrowserReportFontStyleH2
        {
            get
            {
                return ResourceManager.GetString("DataBrowserReportFontStyleH2", resourceCulture);
            }
        }

        internal static string DataBrowserReportFontStyleH3
        {
            get
            {
                return ResourceManager.GetString("DataBrowserReportFontStyleH3", resourceCulture);
            }
        }

        internal static string DataBrowserReportFontStyleH4
        {
            get
            {
                return ResourceManager.GetString("DataBrowserReportFontStyleH4", resourceCulture);
            }
        }

        internal static string DataBrowserReportFontStyleH5
        {
            get
            {
                return ResourceManager.GetString("DataBrowserReportFontStyleH5", resourceCulture);
            }
        }

        internal static string DataBrowserReportFontStyleHeader
        {
            get
            {
                return ResourceManager.GetString("DataBrowserReportFontStyleHeader", resourceCulture);
            }
        }

        internal static string DataSeries
        {
            get
            {
                return ResourceManager.GetString("DataSeries", resourceCulture);
            }
        }

        /// <summary>
        /// The DataTransfer_Result_ keys carry an underscore after "DataTransfer", unlike the
        /// DataTransfer… description keys further down. For example,
        /// DataTransfer_Result_HierarchyUsed and DataTransferHierarchyDescription are different
        /// entries.
        /// </summary>
        internal static string DataTransfer_Result_ContainingObjectsUsed
        {
            get
            {
                return ResourceManager.GetString("DataTransfer_Result_ContainingObjectsUsed", resourceCulture);
            }
        }

        internal static string DataTransfer_Result_DistributeDataUsed
        {
            get
            {
                return ResourceManager.GetString("DataTransfer_Result_DistributeDataUsed", resourceCulture);
            }
        }

        /// <summary>
        /// DataTransfer_Result_Errors, DataTransfer_Result_ErrorsCorrected and
        /// DataTransfer_Result_NoErrors are three distinct lookups. A caller chooses among them;
        /// this getter only returns the stored text for its own key.
        /// </summary>
        internal static string DataTransfer_Result_Errors
        {
            get
            {
                return ResourceManager.GetString("DataTransfer_Result_Errors", resourceCulture);
            }
        }

        internal static string DataTransfer_Result_ErrorsCorrected
        {
            get
            {
                return ResourceManager.GetString("DataTransfer_Result_ErrorsCorrected", resourceCulture);
            }
        }

        internal static string DataTransfer_Result_HierarchyUsed
        {
            get
            {
                return ResourceManager.GetString("DataTransfer_Result_HierarchyUsed", resourceCulture);
            }
        }

        internal static string DataTransfer_Result_MatchColUsed
        {
            get
            {
                return ResourceManager.GetString("DataTransfer_Result_MatchColUsed", resourceCulture);
            }
        }

        internal static string DataTransfer_Result_NextLocationUsed
        {
            get
            {
                return ResourceManager.GetString("DataTransfer_Result_NextLocationUsed", resourceCulture);
            }
        }

        internal static string DataTransfer_Result_NoErrors
        {
            get
            {
                return ResourceManager.GetString("DataTransfer_Result_NoErrors", resourceCulture);
            }
        }

        internal static string DataTransfer_Result_ObjectsContainedUsed
        {
            get
            {
                return ResourceManager.GetString("DataTransfer_Result_ObjectsContainedUsed", resourceCulture);
            }
        }

        /// <summary>
        /// DataTransfer_Result_SourceCount is returned unformatted. Any count a caller combines
        /// with it is added to the returned string, because no argument reaches this getter.
        /// </summary>
        internal static string DataTransfer_Result_SourceCount
        {
            get
            {
                return ResourceManager.GetString("DataTransfer_Result_SourceCount", resourceCulture);
            }
        }

        internal static string DataTransfer_Result_StreetPointsUsed
        {
            get
            {
                return ResourceManager.GetString("DataTransfer_Result_StreetPointsUsed", resourceCulture);
            }
        }

        /// <summary>
        /// The DataTransfer…Description keys (ContainingObjects, DistributeData, Hierarchy,
        /// MatchCol, NextLoc, ObjectsContained, SourceGeometry) each resolve on their own through
        /// the culture chain.
        /// </summary>
        internal static string DataTransferContainingObjectsDescription
        {
            get
            {
                return ResourceManager.GetString("DataTransferContainingObjectsDescription", resourceCulture);
            }
        }

        internal static string DataTransferCreatingColumnCancelled
        {
            get
            {
                return ResourceManager.GetString("DataTransferCreatingColumnCancelled", resourceCulture);
            }
        }

        internal static string DataTransferDistributeDataDescription
        {
            get
            {
                return ResourceManager.GetString("DataTransferDistributeDataDescription", resourceCulture);
            }
        }

        /// <summary>
        /// The DataTransferError… keys (Calculating, CreatingColumns, LayerNotSelected) are
        /// separate message entries. If one of them is absent from every culture, only that one
        /// reads as null.
        /// </summary>
        internal static string DataTransferErrorCalculating
        {
            get
            {
                return ResourceManager.GetString("DataTransferErrorCalculating", resourceCulture);
            }
        }

        internal static string DataTransferErrorCreatingColumns
        {
            get
            {
                return ResourceManager.GetString("DataTransferErrorCreatingColumns", resourceCulture);
            }
        }

        internal static string DataTransferErrorLayerNotSelected
        {
            get
            {
                return ResourceManager.GetString("DataTransferErrorLayerNotSelected", resourceCulture);
            }
        }

        internal static string DataTransferFinishedStepDescription
        {
            get
            {
                return ResourceManager.GetString("DataTransferFinishedStepDescription", resourceCulture);
            }
        }

        internal static string DataTransferFinishedStepTitle
        {
            get
            {
                return ResourceManager.GetString("DataTransferFinishedStepTitle", resourceCulture);
            }
        }

        internal static string DataTransferHierarchyDescription
        {
            get
            {
                return ResourceManager.GetString("DataTransferHierarchyDescription", resourceCulture);
            }
        }

        internal static string DataTransferMatchColDescription
        {
            get
            {
                return ResourceManager.GetString("DataTransferMatchColDescription", resourceCulture);
            }
        }

        internal static string DataTransferNextLocDescription
        {
            get
            {
                return ResourceManager.GetString("DataTransferNextLocDescription", resourceCulture);
            }
        }

        internal static string DataTransferNoLayersFound
        {
            get
            {
                return ResourceManager.GetString("DataTransferNoLayersFound", resourceCulture);
            }
        }

        internal static string DataTransferObjectsContainedDescription
        {
            get
            {
                return ResourceManager.GetString("DataTransferObjectsContainedDescription", resourceCulture);
            }
        }

        internal static string DataTransferObjectsStreetPoints
        {
            get
            {
                return ResourceManager.GetString("DataTransferObjectsStreetPoints", resourceCulture);
            }
        }

        internal static string DataTransferProgressCanceled
        {
            get
            {
                return ResourceManager.GetString("DataTransferProgressCanceled", resourceCulture);
            }
        }

        internal static string DataTransferSourceGeometryDescription
        {
            get
            {
                return ResourceManager.GetString("DataTransferSourceGeometryDescription", resourceCulture);
            }
        }

        /// <summary>
        /// DataTransferSourceLayerNotProperlySet and DataTransferTargetLayerNotProperlySet differ
        /// only in Source/Target. Using the wrong property gives valid but misleading text, not a
        /// failure.
        /// </summary>
        internal static string DataTransferSourceLayerNotProperlySet
        {
            get
            {
                return ResourceManager.GetString("DataTransferSourceLayerNotProperlySet", resourceCulture);
            }
        }

        internal static string DataTransferTargetLayerNotProperlySet
        {
            get
            {
                return ResourceManager.GetString("DataTransferTargetLayerNotProperlySet", resourceCulture);
            }
        }

        internal static string DataTransferWizardText
        {
            get
            {
                return ResourceManager.GetString("DataTransferWizardText", resourceCulture);
            }
        }

        internal static string Date
        {
            get
            {
                return ResourceManager.GetString("Date", resourceCulture);
            }
        }

        /// <summary>
        /// DBFFileNameIncorrect and DBFFileNameIncorrectCaption form a message/caption pair looked
        /// up independently, in the same way as the connection-string pair above.
        /// </summary>
        internal static string DBFFileNameIncorrect
        {
            get
            {
                return ResourceManager.GetString("DBFFileNameIncorrect", resourceCulture);
            }
        }

        internal static string DBFFileNameIncorrectCaption
        {
            get
            {
                return ResourceManager.GetString("DBFFileNameIncorrectCaption", resourceCulture);
            }
        }

        /// <summary>
        /// Default is a one-word key, like Date above. Short keys are matched exactly like long
        /// ones, so the stored entry must be named exactly "Default".
        /// </summary>
        internal static string Default
        {
            get
            {
                return ResourceManager.GetString("Default", resourceCulture);
            }
        }

        /// <summary>
        /// The Default… keys supply initial names and captions as plain strings. Because nothing is
        /// cached here, a caller that keeps the returned value holds the text of the culture active
        /// at the moment of reading.
        /// </summary>
        internal static string DefaultBackupLayername
        {
            get
            {
                return ResourceManager.GetString("DefaultBackupLayername", resourceCulture);
            }
        }

        internal static string DefaultCreatedTimestampColumnName
        {
            get
            {
                return ResourceManager.GetString("DefaultCreatedTimestampColumnName", resourceCulture);
            }
        }

        internal static string DefaultFormatControlCaption
        {
            get
            {
                return ResourceManager.GetString("DefaultFormatControlCaption", resourceCulture);
            }
        }

        internal static string DefaultFormatControlToolTip
        {
            get
            {
                return ResourceManager.GetString("DefaultFormatControlToolTip", resourceCulture);
            }
        }

        /// <summary>
        /// Caption and ToolTip keys for the same panel, such as DefaultInfoBrowserCaption and
        /// DefaultInfoBrowserToolTip, are independent entries. Either one can be translated without
        /// the other.
        /// </summary>
        internal static string DefaultInfoBrowserCaption
        {
            get
            {
                return ResourceManager.GetString("DefaultInfoBrowserCaption", resourceCulture);
            }
        }

        internal static string DefaultInfoBrowserToolTip
        {
            get
            {
                return ResourceManager.GetString("DefaultInfoBrowserToolTip", resourceCulture);
            }
        }

        /// <summary>
        /// The key reads "Layercontrol" with a lowercase "c", and that exact casing is what the
        /// stored entry must use.
        /// </summary>
        internal static string DefaultLayercontrolCaption
        {
            get
            {
                return ResourceManager.GetString("DefaultLayercontrolCaption", resourceCulture);
            }
        }

        internal static string DefaultLayercontrolToolTip
        {
            get
            {
                return ResourceManager.GetString("DefaultLayercontrolToolTip", resourceCulture);
            }
        }

        internal static string DefaultLayerHGP
        {
            get
            {
                return ResourceManager.GetString("DefaultLayerHGP", resourceCulture);
            }
        }

        internal static string DefaultLayerNameCustomers
        {
            get
            {
                return ResourceManager.GetString("DefaultLayerNameCustomers", resourceCulture);
            }
        }

        internal static string DefaultLayerWrapper
        {
            get
            {
                return ResourceManager.GetString("DefaultLayerWrapper", resourceCulture);
            }
        }

        internal static string DefaultLayoutName
        {
            get
            {
                return ResourceManager.GetString("DefaultLayoutName", resourceCulture);
            }
        }

        internal static string DefaultLegendText
        {
            get
            {
                return ResourceManager.GetString("DefaultLegendText", resourceCulture);
            }
        }

        internal static string DefaultMapBookmarkName
        {
            get
            {
                return ResourceManager.GetString("DefaultMapBookmarkName", resourceCulture);
            }
        }

        internal static string DefaultNavigationPaneText
        {
            get
            {
                return ResourceManager.GetString("DefaultNavigationPaneText", resourceCulture);
            }
        }

        internal static string DefaultNavigationPaneToolTip
        {
            get
            {
                return ResourceManager.GetString("DefaultNavigationPaneToolTip", resourceCulture);
            }
        }

        internal static string DefaultNewFolderName
        {
            get
            {
                return ResourceManager.GetString("DefaultNewFolderName", resourceCulture);
            }
        }

        /// <summary>
        /// The DefaultNewLayerName_ keys (Area, Line, Object, Point, Region) are five parallel
        /// entries. Adding a layer kind needs a new resource and a new property, since the key is
        /// fixed at compile time.
        /// </summary>
        internal static string DefaultNewLayerName_Area
        {
            get
            {
                return ResourceManager.GetString("DefaultNewLayerName_Area", resourceCulture);
            }
        }

        internal static string DefaultNewLayerName_Line
        {
            get
            {
                return ResourceManager.GetString("DefaultNewLayerName_Line", resourceCulture);
            }
        }

        internal static string DefaultNewLayerName_Object
        {
            get
            {
                return ResourceManager.GetString("DefaultNewLayerName_Object", resourceCulture);
            }
        }

        internal static string DefaultNewLayerName_Point
        {
            get
            {
                return ResourceManager.GetString("DefaultNewLayerName_Point", resourceCulture);
            }
        }

        internal static string DefaultNewLayerName_Region
        {
            get
            {
                return ResourceManager.GetString("DefaultNewLayerName_Region", resourceCulture);
            }
        }

        internal static string DefaultNewLegendText
        {
            get
            {
                return ResourceManager.GetString("DefaultNewLegendText", resourceCulture);
            }
        }

        internal static string DefaultOverviewCaption
        {
            get
            {
                return ResourceManager.GetString("DefaultOverviewCaption", resourceCulture);
            }
        }

        internal static string DefaultPagePreviewCaption
        {
            get
            {
                return ResourceManager.GetString("DefaultPagePreviewCaption", resourceCulture);
            }
        }

        internal static string DefaultPaletteFileInvalid
        {
            get
            {
                return ResourceManager.GetString("DefaultPaletteFileInvalid", resourceCulture);
            }
        }

        internal static string DefaultPresentationsControlCaption
        {
            get
            {
                return ResourceManager.GetString("DefaultPresentationsControlCaption", resourceCulture);
            }
        }

        internal static string DefaultPresentationsControlToolTip
        {
            get
            {
                return ResourceManager.GetString("DefaultPresentationsControlToolTip", resourceCulture);
            }
        }

        internal static string DefaultProjectExplorerCaption
        {
            get
            {
                return ResourceManager.GetString("DefaultProjectExplorerCaption", resourceCulture);
            }
        }

        internal static string DefaultProjectExplorerToolTip
        {
            get
            {
                return ResourceManager.GetString("DefaultProjectExplorerToolTip", resourceCulture);
            }
        }

        /// <summary>
        /// DefaultProjectName and DefaultTemplateFileName are plain text entries. Whatever
        /// file-name rules a caller applies, it applies to the returned string, since this getter
        /// does no checking.
        /// </summary>
        internal static string DefaultProjectName
        {
            get
            {
                return ResourceManager.GetString("DefaultProjectName", resourceCulture);
            }
        }

        internal static string DefaultSubTitle
        {
            get
            {
                return ResourceManager.GetString("DefaultSubTitle", resourceCulture);
            }
        }

        internal static string DefaultSymbol
        {
            get
            {
                return ResourceManager.GetString("DefaultSymbol", resourceCulture);
            }
        }

        internal static string DefaultTableExportFileName
        {
            get
            {
                return ResourceManager.GetString("DefaultTableExportFileName", resourceCulture);
            }
        }

        internal static string DefaultTemplateExplorerCaption
        {
            get
            {
                return ResourceManager.GetString("DefaultTemplateExplorerCaption", resourceCulture);
            }
        }

        internal static string DefaultTemplateExplorerToolTip
        {
            get
            {
                return ResourceManager.GetString("DefaultTemplateExplorerToolTip", resourceCulture);
            }
        }

        internal static string DefaultTemplateFileName
        {
            get
            {
                return ResourceManager.GetString("DefaultTemplateFileName", resourceCulture);
            }
        }

        internal static string DefaultTitle
        {
            get
            {
                return ResourceManager.GetString("DefaultTitle", resourceCulture);
            }
        }

        /// <summary>
        /// DefaultCreatedTimestampColumnName above and DefaultUpdatedTimestampColumnName here are
        /// separate keys. They can be set to different column texts per culture.
        /// </summary>
        internal static string DefaultUpdatedTimestampColumnName
        {
            get
            {
                return ResourceManager.GetString("DefaultUpdatedTimestampColumnName", resourceCulture);
            }
        }

        /// <summary>
        /// DefaultXAxis and DefaultYAxis differ by a single letter. A swap between them yields the
        /// other axis's valid text rather than null.
        /// </summary>
        internal static string DefaultXAxis
        {
            get
            {
                return ResourceManager.GetString("DefaultXAxis", resourceCulture);
            }
        }

        internal static string DefaultYAxis
        {
            get
            {
                return ResourceManager.GetString("DefaultYAxis", resourceCulture);
            }
        }

        /// <summary>
        /// DependentLayerIsOpen is read in the same way as every other property here: a fresh
        /// GetString call with the current resourceCulture, returning null if no culture in the
        /// chain holds the key.
        /// </summary>
        internal static string DependentLayerIsOpen
        {
            get
            {
                return ResourceManager.GetString("DependentLayerIsOpen", resourceCulture);
            }
        }
    }
    #endregion
}
