/*
 * Describes the cylindrical equidistant projection through fixed properties and builds instances
 * from either an integer argument array or a packed projection code. Its two parameters, central
 * meridian at index 0 and standard parallel at index 1, take their name, range and default from
 * parallel static arrays read with the same index.
 */
using System;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Projections
{
    public class CylindricalEquidistantProjectionFactory : IProjectionFactory
    {
        /// <summary>
        /// Bounds are in MicroDegree units: the meridian may span -180 to 180 degrees, but the
        /// standard parallel only 0 to 90.
        /// </summary>
        private static Int32[] _minValues = new Int32[] { -180 * MicroDegree.C, 0 * MicroDegree.C };
        private static Int32[] _maxValues = new Int32[] { 180 * MicroDegree.C, 90 * MicroDegree.C };
        private static Int32[] _defaultValues = new Int32[] { 0, 0 };
        private static String [] _paramNames = new String[] { "ProjectionParam_CentralMeridian", "ProjectionParam_StandardParallel" };

        #region IProjectionFactory Members

        public ProjectionClass ProjectionClass
        {
          get { return ProjectionClass.Cylindrical; }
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
            // Expects at least two values in parameter order; they are passed on without being
            // checked against the min and max arrays.
            return new CylindricalEquidistantProjection(args[0], args[1]);
        }

        unsafe public IProjection CreateProjection(byte* projectionCode)
        {
            // The first two bytes of a code hold the type tag, so the two Int32 parameters sit at
            // offsets 2 and 6, in the same order as args.
            return new CylindricalEquidistantProjection(*(Int32*)(projectionCode + 2), *(Int32*)(projectionCode + 6));
        }

        public UInt16 ProjectionType
        {
          get { return (UInt16)ProjectionFamilies.Cylindrical | (UInt16)ProjectionClasses.Equidistant; }
        }

        public Boolean IsSpherical
        {
            get { return true; }
        }

        public String Name
        {
            get { return "Projection_CylindricalEquidistant"; }
        }

        public bool IsEqualarea
        {
            get { return false; }
        }

        public String GetParamName(Int32 index)
        {
            return _paramNames[index];
        }

        public bool IsEquidistant
        {
            get { return true; }
        }
        #endregion
    }
}
