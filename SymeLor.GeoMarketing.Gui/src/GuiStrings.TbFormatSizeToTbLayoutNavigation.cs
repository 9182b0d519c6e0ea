#pragma warning disable 1591

namespace SymeLor.GeoMarketing.Gui {
    internal partial class GuiStrings {

        /// <summary>
        /// The key is a string literal that happens to equal the property name, not something
        /// derived from it. Renaming the property leaves the lookup unchanged, but editing the
        /// literal makes the getter read a different resource entry. For example, reading
        /// tbFormatSizeBoth_Caption always asks for the entry named "tbFormatSizeBoth_Caption" and
        /// for no other.
        /// </summary>
        internal static string tbFormatSizeBoth_Caption {
            get {
                return ResourceManager.GetString("tbFormatSizeBoth_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        /// Caption, ToolTip and ToolTipDescription of one command are three separate lookups that
        /// differ only in the key suffix. Any of the three texts can be reworded or translated
        /// without affecting the other two.
        /// </summary>
        internal static string tbFormatSizeBoth_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatSizeBoth_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        /// The getter caches nothing itself. Each read issues a new GetString call, so two reads,
        /// such as one when a tooltip is built and one when it is refreshed, are two lookups. Any
        /// caching is left to ResourceManager.
        /// </summary>
        internal static string tbFormatSizeBoth_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatSizeBoth_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// The returned value is exactly what GetString returns: no trimming, formatting, fallback
        /// or null check is added here. A null from the lookup therefore reaches the caller as
        /// null.
        /// </summary>
        internal static string tbFormatSizeHeight_Caption {
            get {
                return ResourceManager.GetString("tbFormatSizeHeight_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        /// resourceCulture is read at the moment of the call rather than captured earlier. If the
        /// culture changes after a control has already copied this tooltip text, that control keeps
        /// the old string until the property is read again.
        /// </summary>
        internal static string tbFormatSizeHeight_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatSizeHeight_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        /// All three height keys must exist in the resources spelled exactly as in these literals
        /// for each getter to find its own entry.
        /// </summary>
        internal static string tbFormatSizeHeight_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatSizeHeight_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Both, Height and Width each have their own three keys and share no text. The size group
        /// therefore makes nine independent lookups, three per variant.
        /// </summary>
        internal static string tbFormatSizeWidth_Caption {
            get {
                return ResourceManager.GetString("tbFormatSizeWidth_Caption", resourceCulture);
            }
        }
        
        internal static string tbFormatSizeWidth_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatSizeWidth_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbFormatSizeWidth_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatSizeWidth_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// These members are static, internal and have only a get accessor. Code anywhere in the
        /// assembly can read them without a GuiStrings instance, and none can assign them.
        /// </summary>
        internal static string tbFormatSymbol_Caption {
            get {
                return ResourceManager.GetString("tbFormatSymbol_Caption", resourceCulture);
            }
        }
        
        internal static string tbFormatSymbol_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatSymbol_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbFormatSymbol_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatSymbol_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// The tbFormat entries are SizeBoth, SizeHeight, SizeWidth, Symbol, Table and
        /// TextAlignment, each a full triple, which gives eighteen getters before the go-to entries
        /// begin.
        /// </summary>
        internal static string tbFormatTable_Caption {
            get {
                return ResourceManager.GetString("tbFormatTable_Caption", resourceCulture);
            }
        }
        
        internal static string tbFormatTable_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatTable_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbFormatTable_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatTable_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Members follow the case-insensitive alphabetical order of their keys, which is why
        /// TextAlignment comes after Table. A new entry can be placed by the same rule to keep the
        /// list searchable.
        /// </summary>
        internal static string tbFormatTextAlignment_Caption {
            get {
                return ResourceManager.GetString("tbFormatTextAlignment_Caption", resourceCulture);
            }
        }
        
        internal static string tbFormatTextAlignment_ToolTip {
            get {
                return ResourceManager.GetString("tbFormatTextAlignment_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbFormatTextAlignment_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbFormatTextAlignment_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Unlike the tbFormat commands, the go-to box begins with a ToolTip entry and has only its
        /// ToolTipDescription after it. It forms a pair of lookups rather than a triple.
        /// </summary>
        internal static string tbGoToBox_ToolTip {
            get {
                return ResourceManager.GetString("tbGoToBox_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        /// This pairs with tbGoToBox_ToolTip. A caller that shows both the tooltip and its
        /// description makes two GetString calls with the same resourceCulture value, assuming it
        /// is not changed in between.
        /// </summary>
        internal static string tbGoToBox_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbGoToBox_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// The go-to search entries repeat the two-member shape of the go-to box, a ToolTip and a
        /// ToolTipDescription, each with its own literal key.
        /// </summary>
        internal static string tbGoToSearch_ToolTip {
            get {
                return ResourceManager.GetString("tbGoToSearch_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbGoToSearch_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbGoToSearch_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key "tbHelp" has no underscore suffix, unlike the entries around it. Its lookup is
        /// otherwise the same: one GetString call with that literal and resourceCulture, returned
        /// as is.
        /// </summary>
        internal static string tbHelp {
            get {
                return ResourceManager.GetString("tbHelp", resourceCulture);
            }
        }
        
        /// <summary>
        /// The help commands that follow each have a full triple keyed as prefix plus _Caption,
        /// _ToolTip or _ToolTipDescription. Adding a help command in the same pattern means three
        /// resource entries and three getters of this form.
        /// </summary>
        internal static string tbHelpAbout_Caption {
            get {
                return ResourceManager.GetString("tbHelpAbout_Caption", resourceCulture);
            }
        }
        
        internal static string tbHelpAbout_ToolTip {
            get {
                return ResourceManager.GetString("tbHelpAbout_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbHelpAbout_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbHelpAbout_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Each getter body is a single call with no branches. What happens when a key has no
        /// usable entry is decided entirely by GetString, not by code here.
        /// </summary>
        internal static string tbHelpConsulting_Caption {
            get {
                return ResourceManager.GetString("tbHelpConsulting_Caption", resourceCulture);
            }
        }
        
        internal static string tbHelpConsulting_ToolTip {
            get {
                return ResourceManager.GetString("tbHelpConsulting_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbHelpConsulting_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbHelpConsulting_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// The suffix is part of the key, so which text a control shows depends only on which of
        /// the three properties it reads. Swapping _ToolTip for _ToolTipDescription swaps the
        /// resource entry used.
        /// </summary>
        internal static string tbHelpContent_Caption {
            get {
                return ResourceManager.GetString("tbHelpContent_Caption", resourceCulture);
            }
        }
        
        internal static string tbHelpContent_ToolTip {
            get {
                return ResourceManager.GetString("tbHelpContent_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbHelpContent_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbHelpContent_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Each key is the command prefix plus a suffix. For example, "tbHelpHotline" plus
        /// "_ToolTip" gives "tbHelpHotline_ToolTip", the key used by the next getter.
        /// </summary>
        internal static string tbHelpHotline_Caption {
            get {
                return ResourceManager.GetString("tbHelpHotline_Caption", resourceCulture);
            }
        }
        
        internal static string tbHelpHotline_ToolTip {
            get {
                return ResourceManager.GetString("tbHelpHotline_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbHelpHotline_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbHelpHotline_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// The getters read ResourceManager and resourceCulture but assign neither. Reading them in
        /// any order, or repeatedly, does not change what a later read returns while those two
        /// values stay the same.
        /// </summary>
        internal static string tbHelpIndex_Caption {
            get {
                return ResourceManager.GetString("tbHelpIndex_Caption", resourceCulture);
            }
        }
        
        internal static string tbHelpIndex_ToolTip {
            get {
                return ResourceManager.GetString("tbHelpIndex_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbHelpIndex_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbHelpIndex_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// "tbHelpMaps" sorts before "tbHelpMarketData" because "Map" comes before "Mar". This
        /// follows the same key ordering used across the class.
        /// </summary>
        internal static string tbHelpMaps_Caption {
            get {
                return ResourceManager.GetString("tbHelpMaps_Caption", resourceCulture);
            }
        }
        
        internal static string tbHelpMaps_ToolTip {
            get {
                return ResourceManager.GetString("tbHelpMaps_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbHelpMaps_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbHelpMaps_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// All getters pass the same resourceCulture member. One change to that value affects this
        /// text and every other string in the class together, not per command.
        /// </summary>
        internal static string tbHelpMarketData_Caption {
            get {
                return ResourceManager.GetString("tbHelpMarketData_Caption", resourceCulture);
            }
        }
        
        internal static string tbHelpMarketData_ToolTip {
            get {
                return ResourceManager.GetString("tbHelpMarketData_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbHelpMarketData_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbHelpMarketData_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// The caption, tooltip and tooltip description have no link between them in code. A change
        /// to one resource entry shows up only through the property whose literal names it.
        /// </summary>
        internal static string tbHelpNewFunctions_Caption {
            get {
                return ResourceManager.GetString("tbHelpNewFunctions_Caption", resourceCulture);
            }
        }
        
        internal static string tbHelpNewFunctions_ToolTip {
            get {
                return ResourceManager.GetString("tbHelpNewFunctions_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbHelpNewFunctions_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbHelpNewFunctions_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbHelpRegioGraphOnline_Caption {
            get {
                return ResourceManager.GetString("tbHelpRegioGraphOnline_Caption", resourceCulture);
            }
        }
        
        internal static string tbHelpRegioGraphOnline_ToolTip {
            get {
                return ResourceManager.GetString("tbHelpRegioGraphOnline_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbHelpRegioGraphOnline_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbHelpRegioGraphOnline_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// "tbHelpRegister" follows the previous help key because "Regis" sorts after "Regio", so
        /// the case-insensitive order of keys holds even where prefixes differ only late in the
        /// name.
        /// </summary>
        internal static string tbHelpRegister_Caption {
            get {
                return ResourceManager.GetString("tbHelpRegister_Caption", resourceCulture);
            }
        }
        
        internal static string tbHelpRegister_ToolTip {
            get {
                return ResourceManager.GetString("tbHelpRegister_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbHelpRegister_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbHelpRegister_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbHelpSearch_Caption {
            get {
                return ResourceManager.GetString("tbHelpSearch_Caption", resourceCulture);
            }
        }
        
        internal static string tbHelpSearch_ToolTip {
            get {
                return ResourceManager.GetString("tbHelpSearch_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbHelpSearch_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbHelpSearch_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// The support texts follow the same one-call getter shape. Callers receive a new lookup
        /// result on every read, never a value held by GuiStrings.
        /// </summary>
        internal static string tbHelpSupport_Caption {
            get {
                return ResourceManager.GetString("tbHelpSupport_Caption", resourceCulture);
            }
        }
        
        internal static string tbHelpSupport_ToolTip {
            get {
                return ResourceManager.GetString("tbHelpSupport_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbHelpSupport_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbHelpSupport_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// The updates triple is the last help command, which makes thirteen help triples,
        /// thirty-nine getters, besides the single tbHelp entry.
        /// </summary>
        internal static string tbHelpUpdates_Caption {
            get {
                return ResourceManager.GetString("tbHelpUpdates_Caption", resourceCulture);
            }
        }
        
        internal static string tbHelpUpdates_ToolTip {
            get {
                return ResourceManager.GetString("tbHelpUpdates_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbHelpUpdates_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbHelpUpdates_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like tbHelp, "tbInsert" is a bare prefix key with no suffix. It sorts before every
        /// "tbInsert..." key that follows, since a shorter key sorts before its longer extensions.
        /// </summary>
        internal static string tbInsert {
            get {
                return ResourceManager.GetString("tbInsert", resourceCulture);
            }
        }
        
        /// <summary>
        /// The address entries begin the insert commands' triples and use the same literal-key
        /// lookup against resourceCulture as every other member.
        /// </summary>
        internal static string tbInsertAddress_Caption {
            get {
                return ResourceManager.GetString("tbInsertAddress_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertAddress_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertAddress_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertAddress_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertAddress_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// The area layer has only a caption here, with the AutoText entries following directly. A
        /// layer caption read in code has no tooltip property under the same prefix among these
        /// members.
        /// </summary>
        internal static string tbInsertAreaLayer_Caption {
            get {
                return ResourceManager.GetString("tbInsertAreaLayer_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        /// tbInsertAutoText heads sixteen triples that all start with this prefix: itself plus
        /// Author, Company, Date, LayoutCreatedDate, LayoutCreatedTime, LayoutName,
        /// LayoutSavedDate, LayoutSavedTime, PageNumbering, PageNumberingForSection, Path,
        /// ProjectName, SectionNumbering, Time and Topic. That is forty-eight getters.
        /// </summary>
        internal static string tbInsertAutoText_Caption {
            get {
                return ResourceManager.GetString("tbInsertAutoText_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoText_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertAutoText_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoText_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertAutoText_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// "tbInsertAutoText_Caption" sorts before "tbInsertAutoTextAuthor_Caption" because the
        /// underscore comes before letters once case is ignored. The parent's triple therefore sits
        /// ahead of its sub-entries.
        /// </summary>
        internal static string tbInsertAutoTextAuthor_Caption {
            get {
                return ResourceManager.GetString("tbInsertAutoTextAuthor_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextAuthor_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertAutoTextAuthor_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextAuthor_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertAutoTextAuthor_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextCompany_Caption {
            get {
                return ResourceManager.GetString("tbInsertAutoTextCompany_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextCompany_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertAutoTextCompany_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextCompany_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertAutoTextCompany_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextDate_Caption {
            get {
                return ResourceManager.GetString("tbInsertAutoTextDate_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextDate_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertAutoTextDate_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextDate_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertAutoTextDate_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// The layout-created date and time keys differ only in their last word before the suffix.
        /// A one-letter slip in either literal would make the getter read the other entry or none.
        /// </summary>
        internal static string tbInsertAutoTextLayoutCreatedDate_Caption {
            get {
                return ResourceManager.GetString("tbInsertAutoTextLayoutCreatedDate_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextLayoutCreatedDate_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertAutoTextLayoutCreatedDate_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextLayoutCreatedDate_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertAutoTextLayoutCreatedDate_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextLayoutCreatedTime_Caption {
            get {
                return ResourceManager.GetString("tbInsertAutoTextLayoutCreatedTime_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextLayoutCreatedTime_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertAutoTextLayoutCreatedTime_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextLayoutCreatedTime_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertAutoTextLayoutCreatedTime_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextLayoutName_Caption {
            get {
                return ResourceManager.GetString("tbInsertAutoTextLayoutName_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextLayoutName_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertAutoTextLayoutName_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextLayoutName_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertAutoTextLayoutName_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// The saved-date entries mirror the created-date ones key for key. Each is still looked up
        /// on its own, so translating one set does not fill in the other.
        /// </summary>
        internal static string tbInsertAutoTextLayoutSavedDate_Caption {
            get {
                return ResourceManager.GetString("tbInsertAutoTextLayoutSavedDate_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextLayoutSavedDate_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertAutoTextLayoutSavedDate_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextLayoutSavedDate_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertAutoTextLayoutSavedDate_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextLayoutSavedTime_Caption {
            get {
                return ResourceManager.GetString("tbInsertAutoTextLayoutSavedTime_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextLayoutSavedTime_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertAutoTextLayoutSavedTime_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextLayoutSavedTime_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertAutoTextLayoutSavedTime_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextPageNumbering_Caption {
            get {
                return ResourceManager.GetString("tbInsertAutoTextPageNumbering_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextPageNumbering_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertAutoTextPageNumbering_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextPageNumbering_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertAutoTextPageNumbering_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// "tbInsertAutoTextPageNumberingForSection" extends "tbInsertAutoTextPageNumbering". It is
        /// a separate key with its own three entries, not a variant computed from the shorter one.
        /// </summary>
        internal static string tbInsertAutoTextPageNumberingForSection_Caption {
            get {
                return ResourceManager.GetString("tbInsertAutoTextPageNumberingForSection_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextPageNumberingForSection_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertAutoTextPageNumberingForSection_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextPageNumberingForSection_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertAutoTextPageNumberingForSection_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextPath_Caption {
            get {
                return ResourceManager.GetString("tbInsertAutoTextPath_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextPath_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertAutoTextPath_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextPath_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertAutoTextPath_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextProjectName_Caption {
            get {
                return ResourceManager.GetString("tbInsertAutoTextProjectName_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextProjectName_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertAutoTextProjectName_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextProjectName_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertAutoTextProjectName_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextSectionNumbering_Caption {
            get {
                return ResourceManager.GetString("tbInsertAutoTextSectionNumbering_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextSectionNumbering_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertAutoTextSectionNumbering_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextSectionNumbering_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertAutoTextSectionNumbering_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Time and Topic close the AutoText entries. "Ti" sorts before "To", so Time comes first
        /// even though the two keys share the same length up to there.
        /// </summary>
        internal static string tbInsertAutoTextTime_Caption {
            get {
                return ResourceManager.GetString("tbInsertAutoTextTime_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextTime_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertAutoTextTime_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextTime_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertAutoTextTime_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextTopic_Caption {
            get {
                return ResourceManager.GetString("tbInsertAutoTextTopic_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextTopic_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertAutoTextTopic_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertAutoTextTopic_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertAutoTextTopic_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// After AutoText, the insert commands return to single-word prefixes such as Chart, Circle
        /// and Grid, each a full triple read through the same lookup.
        /// </summary>
        internal static string tbInsertChart_Caption {
            get {
                return ResourceManager.GetString("tbInsertChart_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertChart_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertChart_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertChart_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertChart_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertCircle_Caption {
            get {
                return ResourceManager.GetString("tbInsertCircle_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertCircle_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertCircle_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertCircle_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertCircle_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertGrid_Caption {
            get {
                return ResourceManager.GetString("tbInsertGrid_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertGrid_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertGrid_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertGrid_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertGrid_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// tbInsertLayer has a Caption and a ToolTipDescription, with no ToolTip getter between
        /// them, so it yields two lookups rather than three.
        /// </summary>
        internal static string tbInsertLayer_Caption {
            get {
                return ResourceManager.GetString("tbInsertLayer_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        /// The description is keyed by the same tbInsertLayer prefix as the caption above. The two
        /// can be read independently even though no tooltip entry sits between them.
        /// </summary>
        internal static string tbInsertLayer_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertLayer_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertLegend_Caption {
            get {
                return ResourceManager.GetString("tbInsertLegend_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertLegend_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertLegend_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertLegend_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertLegend_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// The line layer is a single caption like the area layer. Across the insert commands,
        /// AreaLayer, LineLayer, ObjectLayer, PointLayer and RegionLayer each have exactly one
        /// getter here.
        /// </summary>
        internal static string tbInsertLineLayer_Caption {
            get {
                return ResourceManager.GetString("tbInsertLineLayer_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertMap_Caption {
            get {
                return ResourceManager.GetString("tbInsertMap_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertMap_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertMap_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertMap_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertMap_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// "tbInsertMapScale" comes after the whole tbInsertMap triple because "tbInsertMap_" sorts
        /// before "tbInsertMapS" when case is ignored.
        /// </summary>
        internal static string tbInsertMapScale_Caption {
            get {
                return ResourceManager.GetString("tbInsertMapScale_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertMapScale_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertMapScale_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertMapScale_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertMapScale_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertNorthArrow_Caption {
            get {
                return ResourceManager.GetString("tbInsertNorthArrow_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertNorthArrow_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertNorthArrow_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertNorthArrow_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertNorthArrow_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// ObjectLayer precedes Objects because "ObjectL" sorts before "Objects". The
        /// single-caption layer entry thus sits just ahead of a full triple with a similar prefix.
        /// </summary>
        internal static string tbInsertObjectLayer_Caption {
            get {
                return ResourceManager.GetString("tbInsertObjectLayer_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertObjects_Caption {
            get {
                return ResourceManager.GetString("tbInsertObjects_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertObjects_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertObjects_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertObjects_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertObjects_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertOle_Caption {
            get {
                return ResourceManager.GetString("tbInsertOle_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertOle_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertOle_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertOle_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertOle_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// The point triple is followed by the single PointLayer caption. The key
        /// "tbInsertPoint_Caption" sorts before "tbInsertPointLayer_Caption" because the underscore
        /// ranks below letters once case is ignored.
        /// </summary>
        internal static string tbInsertPoint_Caption {
            get {
                return ResourceManager.GetString("tbInsertPoint_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertPoint_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertPoint_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertPoint_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertPoint_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertPointLayer_Caption {
            get {
                return ResourceManager.GetString("tbInsertPointLayer_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertPolygon_Caption {
            get {
                return ResourceManager.GetString("tbInsertPolygon_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertPolygon_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertPolygon_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertPolygon_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertPolygon_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertPolyline_Caption {
            get {
                return ResourceManager.GetString("tbInsertPolyline_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertPolyline_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertPolyline_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertPolyline_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertPolyline_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Rect, RegionLayer and RoundRect appear in that order because "Rec" comes before "Reg",
        /// which comes before "Rou". RegionLayer again has only a caption.
        /// </summary>
        internal static string tbInsertRect_Caption {
            get {
                return ResourceManager.GetString("tbInsertRect_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertRect_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertRect_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertRect_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertRect_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertRegionLayer_Caption {
            get {
                return ResourceManager.GetString("tbInsertRegionLayer_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertRoundRect_Caption {
            get {
                return ResourceManager.GetString("tbInsertRoundRect_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertRoundRect_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertRoundRect_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertRoundRect_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertRoundRect_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// The symbol-from-file and symbol-from-palette entries differ only after "SymbolFrom".
        /// Each of their six keys is a separate literal lookup.
        /// </summary>
        internal static string tbInsertSymbolFromFile_Caption {
            get {
                return ResourceManager.GetString("tbInsertSymbolFromFile_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertSymbolFromFile_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertSymbolFromFile_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertSymbolFromFile_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertSymbolFromFile_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertSymbolFromPalette_Caption {
            get {
                return ResourceManager.GetString("tbInsertSymbolFromPalette_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertSymbolFromPalette_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertSymbolFromPalette_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertSymbolFromPalette_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertSymbolFromPalette_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertTable_Caption {
            get {
                return ResourceManager.GetString("tbInsertTable_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertTable_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertTable_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertTable_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertTable_ToolTipDescription", resourceCulture);
            }
        }
        
        internal static string tbInsertText_Caption {
            get {
                return ResourceManager.GetString("tbInsertText_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertText_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertText_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertText_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertText_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// "tbInsertText" precedes "tbInsertTOC" because the order ignores case. In a strict
        /// ordinal comparison the capital "O" would sort ahead of "e" and reverse the two.
        /// </summary>
        internal static string tbInsertTOC_Caption {
            get {
                return ResourceManager.GetString("tbInsertTOC_Caption", resourceCulture);
            }
        }
        
        internal static string tbInsertTOC_ToolTip {
            get {
                return ResourceManager.GetString("tbInsertTOC_ToolTip", resourceCulture);
            }
        }
        
        internal static string tbInsertTOC_ToolTipDescription {
            get {
                return ResourceManager.GetString("tbInsertTOC_ToolTipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// The layout-navigation prefix sorts after every tbInsert key, "tbL" after "tbI". Its
        /// delete-page entry starts with a caption.
        /// </summary>
        internal static string tbLayoutNavigationDeletePage_Caption {
            get {
                return ResourceManager.GetString("tbLayoutNavigationDeletePage_Caption", resourceCulture);
            }
        }
        
        internal static string tbLayoutNavigationDeletePage_ToolTip {
            get {
                return ResourceManager.GetString("tbLayoutNavigationDeletePage_ToolTip", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
