/*
 * Holds a Huff wizard's settings in one struct: calculation and routing choices, the Huff function
 * and its factors, project, layer and column references, and report text.
 */
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Routing;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Shared.Huff;
using System;


namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Serializers that work on fields, such as BinaryFormatter, store these fields by name, so
    /// renaming one stops data saved earlier from loading into it.
    /// </summary>
    [Serializable]
    struct HuffSettings
    {
        internal CalculationMethods _CalculationMethod;
        internal float _RoutingLimit;
        internal SpeedProfile _SpeedProfile;
        
        internal HuffFunctions _HuffFunction;
        internal float _ConstantFactor;
        internal float _Lambda;
        internal RepresentationType _RepresentationType;

        internal bool _IsNewLocationScenario;

        internal string _PotentialProjectName;
        internal string _PotentialLayerName;

        internal string _SourceLayerName;
        
        /// <summary>
        /// Columns are referred to by int IDs; an unset struct holds zero in each of them.
        /// </summary>
        internal int _PotentialColumnID;
        internal int _AttractionColumnID;
        internal int _CompetitionColumnID;

        internal string _RoutingProjectName;
        internal int _SourceColumnID;

        internal string _OwnLocationString;
        internal string _Author;
        internal string _Logo;
    }
}
