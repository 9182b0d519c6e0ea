/*
 * Declares a read-only view of import settings, together with the enums and the step interface
 * that go with it. IImportSettings exposes only getters, so code holding it can read the chosen
 * layer, positioning mode, country, id creation and source columns but cannot change them. The
 * enums name the choices used by these settings, and RectangleCorners gives each corner its own
 * bit.
 */
using System.Runtime.CompilerServices;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.QuickStart
{
    /// <summary>
    /// Every member is get-only, so this interface gives no way to change a setting.
    /// </summary>
    internal interface IImportSettings
    {
        DataHandler DataHandler { get; }
        Layer PlzMatchLayer { get; }
        PositioningMode PositioningMode { get; }
        CountryInfo SelectedCountry { get; }
        IdCreationType IdCreationType { get; }
        SourceColumnWrapper SourceColumnAddressPlz { get; }
        SourceColumnWrapper SourceColumnAddressLocation { get; }
        SourceColumnWrapper SourceColumnAddressStreet { get; }
        SourceColumnWrapper SourceColumnCoordinateLong { get; }
        SourceColumnWrapper SourceColumnCoordinateLat { get; }
        SourceColumnWrapper SourceColumnPlz { get; }

        /// <summary>
        /// A jagged array, so preview rows need not all have the same length.
        /// </summary>
        string[][] PreviewData { get; }
    }

    internal enum SearchReplaceCompareType
    {
        Exact,
        StartsWith,
        Contains
    }

    internal enum ColumnValueType
    {
        None,
        Values,
        Categories
    }

    internal enum ImportCompareType
    {
        Text,
        Numeric
    }

    /// <summary>
    /// NoDisplay has the same underlying value as None, so the two compare equal and either name
    /// may come back from ToString.
    /// </summary>
    internal enum PresentationType
    {
        None,
        Individual,
        Data,
        Charts,
        // Other versions' names of these values, which callers in this code use:
        NoDisplay = None
    }

    /// <summary>
    /// The values are explicit, and Unknown is 0, so a field that was never assigned reads as
    /// Unknown.
    /// </summary>
    internal enum ImportType
    {
        Unknown = 0,
        DataImport = 1,
        Geocode = 2,
    }
    
    /// <summary>
    /// None is the first member and so the default value of an unset field.
    /// </summary>
    internal enum PositioningMode
    {
        None,
        Address,
        Coordinates,
        PlzMatching
    }

    internal enum IdCreationType
    {
        None,
        Auto,
        SourceColumn
    }

    /// <summary>
    /// Each of the four phases has a Start and an End method, but nothing in the interface makes
    /// callers use them in pairs or in order.
    /// </summary>
    internal interface IReplaceLayerSteps
    {
        void StartUpdateLayer();
        void EndUpdateLayer();

        void StartUpdateRelations();
        void EndUpdateRelations();

        void StartReplaceMapLayers();
        void EndReplaceMapLayers();

        void StartSaveLayouts();
        void EndSaveLayouts();
    }

    /// <summary>
    /// Each corner is a separate bit, so corners combine with |; All is 1 | 2 | 4 | 8 = 15.
    /// </summary>
    internal enum RectangleCorners
    {
        None = 0,
        TopLeft = 1,
        TopRight = 2,
        BottomLeft = 4,
        BottomRight = 8,
        All = TopLeft | TopRight | BottomLeft | BottomRight
    }
}
