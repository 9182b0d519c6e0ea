/*
 * Reports metadata for a projection with a single central-meridian parameter and builds
 * EckertVIProjection instances from either an argument array or a serialized projection code. The
 * per-index getters ignore their index and return one shared value, so any index gives the same
 * answer. Of the three Eckert factories, this is the only one that reports IsEqualarea as true.
 */
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Projections
{
    public class EckertVIProjectionFactory : IProjectionFactory
    {
        #region Members

        /// <summary>
        /// The bounds are in millionths of a degree: -180000000 to 180000000, with 0 as the default
        /// meridian.
        /// </summary>
        private static int _minValue = -180 * (int)1E6;
        private static int _maxValue = 180 * (int)1E6;
        private static int _defaultValue = 0;

        private static string _paramName = "ProjectionParam_CentralMeridian";

        #endregion

        #region IProjectionFactory Members

        public ProjectionClass ProjectionClass
        {
            get { return ProjectionClass.Cylindrical; }
        }

        public int ParamCount
        {
            get { return 1; }
        }

        public bool IsConformal
        {
            get { return false; }
        }

        public int GetParamDefaultValue(int index) { return _defaultValue; }
        public int GetParamMaxValue(int index) { return _maxValue; }
        public int GetParamMinValue(int index) { return _minValue; }

        public IProjection CreateProjection(int[] args)
        {
            // Only the first element is used, and an empty array throws IndexOutOfRangeException.
            return new EckertVIProjection(args[0]);
        }

        public unsafe IProjection CreateProjection(byte* projectionCode)
        {
            // The meridian is the int just after the two-byte type field, at offset 2, so at least
            // 6 bytes must be readable.
            return new EckertVIProjection(*(int*)(projectionCode + 2));
        }

        public ushort ProjectionType
        {
            get { return (ushort)ProjectionEnum.ECKERT_VI; }
        }

        public bool IsSpherical
        {
            get { return true; }
        }

        public string Name
        {
            get { return "Projection_EckertVI"; }
        }

        public bool IsEqualarea
        {
            get { return true; }
        }

        public string GetParamName(int index) { return _paramName; }

        public bool IsEquidistant
        {
            get { return false; }
        }


        #endregion
    }
}
