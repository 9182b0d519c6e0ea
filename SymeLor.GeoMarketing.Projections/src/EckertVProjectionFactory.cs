/*
 * Exposes the metadata of a one-parameter projection and creates EckertVProjection instances,
 * either from an argument array or from a serialized projection code. The single parameter is the
 * central meridian. The min, max, default and name getters return the same value for every index
 * rather than looking it up.
 */
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Projections
{
    public class EckertVProjectionFactory : IProjectionFactory
    {
        #region Members

        /// <summary>
        /// The limits are in millionths of a degree: plus or minus 180000000, which is 180 degrees,
        /// with a default of 0.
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
            // args[0] is the central meridian. Any other elements are ignored, and an empty array
            // throws IndexOutOfRangeException.
            return new EckertVProjection(args[0]);
        }

        public unsafe IProjection CreateProjection(byte* projectionCode)
        {
            // Reads the int at offset 2, past the two-byte type field, so the buffer needs at
            // least 6 readable bytes.
            return new EckertVProjection(*(int*)(projectionCode + 2));
        }

        public ushort ProjectionType
        {
            get { return (ushort)ProjectionEnum.ECKERT_V; }
        }

        public bool IsSpherical
        {
            get { return true; }
        }

        public string Name
        {
            get { return "Projection_EckertV"; }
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
