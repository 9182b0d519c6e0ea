/*
 * Describes the Lambert azimuthal equal-area projection through fixed properties and builds it
 * from an argument array or a packed projection code. Its two parameters, the longitude and
 * latitude of the central point, take their name, range and default from parallel static arrays
 * read with the same index.
 */
using System;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Projections
{
    public class LambertAzimuthalEqualareaProjectionFactory : IProjectionFactory
    {
        /// <summary>
        /// Bounds are in MicroDegree units: longitude -180 to 180 and latitude -90 to 90 degrees,
        /// so any point on the globe may be the centre.
        /// </summary>
        private static Int32[] _minValues = new Int32[] { -180 * MicroDegree.C, -90 * MicroDegree.C};
        private static Int32[] _maxValues = new Int32[] { 180 * MicroDegree.C, 90 * MicroDegree.C};
        private static Int32[] _defaultValues = new Int32[] { 0, 0 };
        private static String[] _paramNames = new String[] { "ProjectionParam_CentralPointLongitude", "ProjectionParam_CentralPointLatitude" };

        #region IProjectionFactory Members

        public ProjectionClass ProjectionClass
        {
            get { return ProjectionClass.Azimuthal; }
        }

        public Int32 ParamCount
        {
            get { return 2; }
        }

        public bool IsConformal
        {
            get { return false; }
        }

        public Int32 GetParamDefaultValue(Int32 index)
        {
            // Indexes other than 0 and 1 throw IndexOutOfRangeException from the array lookup, as
            // in the other getters.
            return _defaultValues[index];
        }

        public Int32 GetParamMaxValue(Int32 index)
        {
            return _maxValues[index];
        }

        public Int32 GetParamMinValue(Int32 index)
        {
            return _minValues[index];
        }

        public IProjection CreateProjection(Int32[] args)
        {
            // args holds longitude then latitude; the values are passed on unchecked against the
            // bounds.
            return new LambertAzimuthalEqualareaProjection(args[0], args[1]);
        }

        unsafe public IProjection CreateProjection(byte* projectionCode)
        {
            // After the 16-bit type tag, longitude sits at offset 2 and latitude at offset 6.
            return new LambertAzimuthalEqualareaProjection(*(Int32*)(projectionCode + 2), *(Int32*)(projectionCode + 6));
        }

        public UInt16 ProjectionType
        {
            get { return (UInt16)ProjectionFamilies.Azimuthal | (UInt16)ProjectionClasses.EqualArea; }
        }

        public Boolean IsSpherical
        {
            get { return true; }
        }

        public String Name
        {
            get { return "Projection_LambertAzimuthalEqualarea"; }
        }

        public bool IsEqualarea
        {
            get { return true; }
        }

        public String GetParamName(Int32 index)
        {
            return _paramNames[index];
        }

        public bool IsEquidistant
        {
            get { return false; }
        }
        #endregion
    }
}
