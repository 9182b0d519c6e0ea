/*
 * Reports the metadata of a projection whose only parameter is the central meridian, and builds
 * EckertIIIProjection instances from an argument array or a serialized projection code. The min,
 * max, default and name members ignore their index and return the same value for any index, so
 * ParamCount is the only bound callers get.
 */
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Projections
{
    public class EckertIIIProjectionFactory : IProjectionFactory
    {
        #region Members

        /// <summary>
        /// The meridian range is in millionths of a degree: plus or minus 180000000, with a default
        /// of 0.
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
            // Only args[0] is read, and an empty array throws IndexOutOfRangeException.
            return new EckertIIIProjection(args[0]);
        }

        public unsafe IProjection CreateProjection(byte* projectionCode)
        {
            // The meridian is the int at byte offset 2, after the two-byte type field, so at least
            // 6 bytes must be readable.
            return new EckertIIIProjection(*(int*)(projectionCode + 2));
        }

        public ushort ProjectionType
        {
            get { return (ushort)ProjectionEnum.ECKERT_III; }
        }

        public bool IsSpherical
        {
            get { return true; }
        }

        public string Name
        {
            get { return "Projection_EckertIII"; }
        }

        public bool IsEqualarea
        {
            get { return false; }
        }

        public string GetParamName(int index) { return _paramName; }

        public bool IsEquidistant
        {
            get { return true; }
        }

        #endregion
    }
}
