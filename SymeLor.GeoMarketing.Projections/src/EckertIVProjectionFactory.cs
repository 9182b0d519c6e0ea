/*
 * Describes the Eckert IV projection through fixed properties and builds it from an argument array
 * or a packed projection code. It has a single parameter, the central meridian, so the
 * index-taking getters ignore their index and return the same name, range and default for any
 * value, never throwing.
 */
using System;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Projections
{
    public class EckertIVProjectionFactory : IProjectionFactory
    {
        /// <summary>
        /// Bounds are in MicroDegree units, from -180 to 180 degrees.
        /// </summary>
        private static Int32 _minValue = -180 * MicroDegree.C;
        private static Int32 _maxValue = 180 * MicroDegree.C;
        private static Int32 _defaultValue = 0;
        private static String _paramName = "ProjectionParam_CentralMeridian";

        #region IProjectionFactory Members

        public ProjectionClass ProjectionClass
        {
            get { return ProjectionClass.Pseudocylindrical; }
        }

        public Int32 ParamCount
        {
            get { return 1; }
        }

        public bool IsConformal
        {
            get { return false; }
        }

        public Int32 GetParamDefaultValue(Int32 index)
        {
            return _defaultValue;
        }

        public Int32 GetParamMaxValue(Int32 index)
        {
            return _maxValue;
        }

        public Int32 GetParamMinValue(Int32 index)
        {
            return _minValue;
        }

        public IProjection CreateProjection(Int32[] args)
        {
            // Only the first value is used, and it is not checked against the min and max.
            return new EckertIVProjection(args[0]);
        }

        unsafe public IProjection CreateProjection(byte* projectionCode)
        {
            // The central meridian sits at offset 2, after the 16-bit type tag at the start of the
            // code.
            return new EckertIVProjection(*(Int32*)(projectionCode + 2));
        }

        public UInt16 ProjectionType
        {
            // Running number 1 within the equal-area pseudocylindricals (0x620 is Mollweide): the
            // tag must equal the 0x621 that EckertIVProjection writes into its code.
            get { return (UInt16)ProjectionFamilies.Pseudocylindrical | (UInt16)ProjectionClasses.EqualArea | 1; }
        }

        public Boolean IsSpherical
        {
            get { return true; }
        }

        public String Name
        {
            get { return "Projection_EckertIV"; }
        }

        public bool IsEqualarea
        {
            get { return true; }
        }

        public String GetParamName(Int32 index)
        {
            // Any index yields this one name.
            return _paramName;
        }

        public bool IsEquidistant
        {
            get { return false; }
        }
        #endregion
    }

}
