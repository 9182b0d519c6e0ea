namespace SymeLor.GeoMarketing.Gui.Wizards.ShadingWizard
{
    /// <summary>
    /// What the user wants to show, chosen on the first level of the shading wizard: absolute or relative
    /// values, several columns, values of categories, or a relation to a location layer (by line or by
    /// the location's own default presentation).
    /// </summary>
    internal enum ShadingWizardEndPoints
    {
        Absolute,
        Relative,
        Multiple,
        Values,
        Location,
        LocationLine,
        LocationDefault
    }

    /// <summary>
    /// The presentations the shading wizard can offer for the chosen end point and columns.
    /// </summary>
    internal enum Shadings
    {
        Simple,
        Abc,
        RegAbc,
        SymbolAbsolute,
        SymbolRelative,
        SymbolPortfolio,
        Symbol3D,
        DiagramAbsolute,
        DiagramRelative,
        DiagramMultiple,
        Grid,
        Delaunay,
        DotDensity,
        Pictograms,
        Portfolio,
        Prism,
        Radial,
        RegRadial,
        Flow,
        CharacteristicValues,
        RubiniValues,
        RubiniDistances,
        StarValues,
        StarDistances,
        DistanceToNextLocation,
        DistanceToAssignedLocation
    }
}
