/*
 * Describes a conformal, spherical azimuthal projection defined by a central point's longitude and
 * latitude, and builds StereographicProjection instances from an argument array or from a
 * serialized projection code. Metadata for parameter i is read from the parallel static arrays at
 * index i.
 */
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Projections
{
    public unsafe class StereographicProjectionFactory : IProjectionFactory
    {
        static readonly int[] _minValues = new int[] { -180000000, -90000000 };
        static readonly int[] _maxValues = new int[] { 180000000, 90000000 };
        /// <summary>
        /// Both defaults are 0 because a new int array is zero-filled.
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
            get { return true; }
        }

        public int GetParamMaxValue(int index)
        {
            return _maxValues[index];
        }

        public int GetParamDefaultValue(int index)
        {
            return _defaultValues[index];
        }

        /// <summary>
        /// An index other than 0 or 1 throws IndexOutOfRangeException from the array access.
        /// </summary>
        public int GetParamMinValue(int index)
        {
            return _minValues[index];
        }

        public IProjection CreateProjection(int[] args)
        {
            // args needs at least two entries, and their values are passed on without being
            // checked against the min/max tables.
            return new StereographicProjection(args[0], args[1]);
        }

        public IProjection CreateProjection(byte* projectionCode)
        {
            // The first two bytes are the type tag, so the longitude sits at offset 2 and the
            // latitude at offset 6, each as a 4-byte int.
            return new StereographicProjection(*(int*)(projectionCode + 2), *(int*)(projectionCode + 6));
        }

        public ushort ProjectionType
        {
            get 
            {
                return 0x5C0;
            }
        }

        public bool IsSpherical
        {
            get { return true; }
        }

        public string Name
        {
            get { return "Projection_Stereographic"; }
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
            get { return false; }
        }
    }
}
