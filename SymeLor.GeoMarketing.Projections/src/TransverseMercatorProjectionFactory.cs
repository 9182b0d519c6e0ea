/*
 * Describes the transverse Mercator projection type and builds TransverseMercatorProjection
 * instances. The projection's constructor writes its type as a short at byte 0 and its central
 * meridian as an int at byte 2. CreateProjection(byte*) reads that same layout back, so a
 * projection's ProjectionCode can be fed to it to rebuild an equivalent projection. The per-index
 * getters ignore their index.
 */
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Projections
{
    public class TransverseMercatorProjectionFactory : IProjectionFactory
    {
        #region Members

        /// <summary>
        /// The meridian range is in millionths of a degree: plus or minus 180000000, with 0 as the
        /// default.
        /// </summary>
        private static int _minValue = -180 * (int)1E6;
        private static int _maxValue = 180 * (int)1E6;
        private static int _defaultValue = 0;

        private static string _paramName = "ProjectionParam_CentralMeridian";

        #endregion

        #region IProjectionFactory Members

        public ProjectionClass ProjectionClass
        {
            get { return ProjectionClass.Azimuthal; }
        }

        public int ParamCount
        {
            get { return 1; }
        }

        public bool IsConformal
        {
            // Among the factories in this set, this is the only one that reports conformal.
            get { return true; }
        }

        public int GetParamMaxValue(int index) { return _maxValue; }
        public int GetParamMinValue(int index) { return _minValue; }
        public int GetParamDefaultValue(int index) { return _defaultValue; }

        public IProjection CreateProjection(int[] args)
        {
            // Only args[0] is read, and an empty array throws IndexOutOfRangeException.
            return new TransverseMercatorProjection(args[0]);
        }

        public unsafe IProjection CreateProjection(byte* projectionCode)
        {
            // Reads the meridian at offset 2, matching where the projection's constructor writes
            // it. The type short at offset 0 is not read here.
            int centralMeridian = *(int*)(projectionCode + 2);

            return new TransverseMercatorProjection(centralMeridian);
        }

        public ushort ProjectionType
        {
            get { return (ushort)ProjectionEnum.TRANSVERSE_MERCATOR; }
        }

        public bool IsSpherical
        {
            get { return true; }
        }

        public string Name
        {
            get { return "Projection_TransverseMercator"; }
        }

        public bool IsEqualarea
        {
            get { return false; }
        }

        public string GetParamName(int index) { return _paramName; }

        public bool IsEquidistant
        {
            get { return false; }
        }

        #endregion
    }
}
