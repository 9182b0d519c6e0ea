/*
 * Describes a projection type with three parameters and builds ConicEquidistantProjection
 * instances from an argument array or from a serialized projection code. The parameter metadata
 * sits in parallel static arrays, all indexed 0 to 2: first the central meridian, then the two
 * standard parallels. The name, minimum, maximum and default for the same index therefore describe
 * the same parameter.
 */
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Projections
{
    public class ConicEquidistantProjectionFactory : IProjectionFactory
    {
        #region Members

        /// <summary>
        /// Values are in millionths of a degree, so -180 * 1E6 is -180000000. An index outside 0..2
        /// throws IndexOutOfRangeException in the getters below.
        /// </summary>
        private static int[] _minValues = new int[] { -180 * (int)1E6, -90 * (int)1E6, -90 * (int)1E6 };
        private static int[] _maxValues = new int[] { 180 * (int)1E6, 90 * (int)1E6, 90 * (int)1E6 };
        /// <summary>
        /// The defaults are a meridian of 0 and parallels of 45000000 and 60000000, which are 45
        /// and 60 degrees.
        /// </summary>
        private static int[] _defaultValues = new int[] { 0, 45 * (int)1E6, 60 * (int)1E6 };

        private static string[] _paramNames = new string[] { "ProjectionParam_CentralMeridian", "ProjectionParam_StandardParallel1", "ProjectionParam_StandardParallel2" };

        #endregion

        #region IProjectionFactory Members

        public ProjectionClass ProjectionClass
        {
            get { return ProjectionClass.Conic; }
        }

        public int ParamCount
        {
            get { return 3; }
        }

        public bool IsConformal
        {
            get { return false; }
        }

        public int GetParamMaxValue(int index) { return _maxValues[index]; }
        public int GetParamMinValue(int index) { return _minValues[index]; }
        public int GetParamDefaultValue(int index) { return _defaultValues[index]; }

        public IProjection CreateProjection(int[] args)
        {
            // args must hold at least three values, in the order of _paramNames. Any further
            // values are ignored.
            return new ConicEquidistantProjection(args[0], args[1], args[2]);
        }

        public unsafe IProjection CreateProjection(byte* projectionCode)
        {
            // The first two bytes are skipped as the type field. The three parameters are then
            // read as consecutive ints at offsets 2, 6 and 10, so at least 14 bytes must be
            // readable.
            int centralMeridian = *(int*)(projectionCode + 2);
            int stdparallel1 = *(int*)(projectionCode + 6);
            int stdparallel2 = *(int*)(projectionCode + 10);

            return new ConicEquidistantProjection(centralMeridian, stdparallel1, stdparallel2);
        }

        public ushort ProjectionType
        {
            get { return (ushort)ProjectionEnum.CONIC_EQUIDISTANT; }
        }

        public bool IsSpherical
        {
            get { return true; }
        }

        public string Name
        {
            get { return "Projection_ConicEquidistant"; }
        }

        public bool IsEqualarea
        {
            get { return false; }
        }

        public string GetParamName(int index) { return _paramNames[index]; }

        public bool IsEquidistant
        {
            get { return true; }
        }
        #endregion
    }
}
