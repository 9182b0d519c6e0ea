/*
 * Reports metadata for a projection whose only parameter is the central meridian and builds
 * SinusoidalProjection instances from an argument array or a serialized projection code. Every
 * per-index getter returns the same stored value whatever index it receives. Both IsEqualarea and
 * IsEquidistant report true.
 */
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Projections
{
    public class SinusoidalProjectionFactory : IProjectionFactory
    {
        #region Members

        /// <summary>
        /// The meridian range is in millionths of a degree: -180000000 to 180000000, defaulting to
        /// 0.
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
            // Only args[0] is read, so an empty array throws IndexOutOfRangeException.
            return new SinusoidalProjection(args[0]);
        }

        public unsafe IProjection CreateProjection(byte* projectionCode)
        {
            // The central meridian is the int at byte offset 2, after the two-byte type field, so
            // at least 6 bytes must be readable.
            return new SinusoidalProjection(*(int*)(projectionCode + 2));
        }


        public ushort ProjectionType
        {
            get { return (ushort)ProjectionEnum.SINUSOIDAL; }
        }

        public bool IsSpherical
        {
            get { return true; }
        }

        public string Name
        {
            get { return "Projection_Sinusoidal"; }
        }

        public bool IsEqualarea
        {
            get { return true; }
        }

        public string GetParamName(int index) { return _paramName; }

        public bool IsEquidistant
        {
            get { return true; }
        }
        #endregion
    }
}
