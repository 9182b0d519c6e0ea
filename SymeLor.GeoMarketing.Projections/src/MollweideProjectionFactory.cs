/*
 * Describes the Mollweide projection as a spherical, equal-area, non-conformal projection with one
 * parameter, the central meridian, and creates MollweideProjection instances from an argument
 * array or from a projection code.
 */
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Projections
{
    public unsafe class MollweideProjectionFactory : IProjectionFactory
    {
        static readonly int _minValue = -180000000;
        static readonly int _maxValue = 180000000;
        static readonly int _defaultValue = 0;
        static readonly string _paramName = "ProjectionParam_CentralMeridian";

        public ProjectionClass ProjectionClass
        {
            get { return ProjectionClass.Miscellaneous; }
        }

        public int ParamCount
        {
            get { return 1; }
        }

        public bool IsConformal
        {
            get { return false; }
        }

        /// <summary>
        /// Each metadata getter ignores index and returns the single parameter's value, so no index
        /// throws.
        /// </summary>
        public int GetParamDefaultValue(int index)
        {
            return _defaultValue;
        }

        public int GetParamMaxValue(int index)
        {
            return _maxValue;
        }

        public int GetParamMinValue(int index)
        {
            return _minValue;
        }

        /// <summary>
        /// Only args[0] is used, and any further entries are ignored.
        /// </summary>
        public IProjection CreateProjection(int[] args)
        {
            return new MollweideProjection(args[0]);
        }

        /// <summary>
        /// Skips the two-byte type tag and reads the central meridian as an int at offset 2.
        /// </summary>
        public IProjection CreateProjection(byte* projectionCode)
        {
            return new MollweideProjection(*(int*)(projectionCode + 2));
        }

        public ushort ProjectionType
        {
            get 
            {
                return 0x620;
            }
        }

        public bool IsSpherical
        {
            get { return true; }
        }

        public string Name
        {
            get { return "Projection_Mollweide"; }
        }

        public bool IsEqualarea
        {
            get { return true; }
        }

        public string GetParamName(int index)
        {
            return _paramName;
        }

        public bool IsEquidistant
        {
            get { return false; }
        }
    }
}
