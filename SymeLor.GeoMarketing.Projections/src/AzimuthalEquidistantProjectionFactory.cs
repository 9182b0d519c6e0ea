/*
 * Describes an azimuthal, equidistant, non-conformal spherical projection with two integer
 * parameters, the central point's longitude and latitude, and builds
 * AzimuthalEquidistantProjection instances from a parameter array or from a serialized projection
 * code. Parameter metadata comes from parallel static arrays indexed by parameter number, so index
 * 0 is longitude and index 1 is latitude.
 */
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Projections
{
    public unsafe class AzimuthalEquidistantProjectionFactory : IProjectionFactory
    {
        static readonly int[] _minValues = new int[] { -180000000, -90000000 };
        static readonly int[] _maxValues = new int[] { 180000000, 90000000 };
        /// <summary>
        /// A new int[2] is zero-filled, so both defaults are 0.
        /// </summary>
        static readonly int[] _defaultValues = new int[2];
        static readonly string[] _paramNames = new string[]{
            "ProjectionParam_CentralPointLongitude",
            "ProjectionParam_CentralPointLatitude"};

        public ProjectionClass ProjectionClass
        {
            get { return ProjectionClass.Azimuthal; }
        }

        public int ParamCount
        {
            get { return 2; }
        }

        public bool IsConformal
        {
            get { return false; }
        }

        /// <summary>
        /// An index outside 0..1 throws IndexOutOfRangeException from the array access; no other
        /// check is done here.
        /// </summary>
        public int GetParamMaxValue(int index)
        {
            return _maxValues[index];
        }

        public int GetParamMinValue(int index)
        {
            return _minValues[index];
        }

        public int GetParamDefaultValue(int index)
        {
            return _defaultValues[index];
        }

        /// <summary>
        /// args[0] is the longitude and args[1] the latitude; the values are not checked against
        /// the min/max tables here.
        /// </summary>
        public IProjection CreateProjection(int[] args)
        {
            return new AzimuthalEquidistantProjection(args[0], args[1]);
        }

        /// <summary>
        /// The code starts with a two-byte type tag, so the longitude int is read at offset 2 and
        /// the latitude int at offset 6.
        /// </summary>
        public IProjection CreateProjection(byte* projectionCode)
        {
            return new AzimuthalEquidistantProjection(*(int*)(projectionCode + 2), *(int*)(projectionCode + 6));
        }

        public ushort ProjectionType
        {
            get 
            {
                return 0x590;
            }
        }

        public bool IsSpherical
        {
            get { return true; }
        }

        public string Name
        {
            get { return "Projection_AzimuthalEquidistant"; }
        }

        public bool IsEqualarea
        {
            get { return false; }
        }

        public string GetParamName(int index)
        {
            return _paramNames[index];
        }

        public bool IsEquidistant
        {
            get { return true; }
        }
    }
}
