/*
 * Describes the Orthographic projection to callers and creates instances of it from an argument
 * array or from a stored projection code. Its two parameters, center longitude and center
 * latitude, take their names, bounds and defaults from static arrays indexed by parameter
 * position. The pointer overload reads two ints at byte offsets 2 and 6, after the short type tag
 * at offset 0.
 */
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Projections
{
    /// <summary>
    ///     Class <c>OrthographicProjectionFactory</c> implements the factory for the Orthographic projection.
    /// </summary>
    public class OrthographicProjectionFactory : IProjectionFactory
    {
        /// <summary>
        /// Index 0 is the longitude and index 1 the latitude; the getters index these arrays
        /// directly, so any other index throws IndexOutOfRangeException.
        /// </summary>
        private static int[] _minValues = new int[] { -180000000, -90000000 };
        private static int[] _maxValues = new int[] { 180000000, 90000000 };
        /// <summary>
        /// Both defaults are 0, so a default projection is centered at (0, 0).
        /// </summary>
        private static int[] _defaultValues = new int[] { 0, 0 };
        private static string[] _paramNames = new string[] { "ProjectionParam_CentralPointLongitude",
                                                            "ProjectionParam_CentralPointLatitude" };

        /// <inheritdoc />
        public ProjectionClass ProjectionClass => ProjectionClass.Azimuthal;

        /// <inheritdoc />
        public ushort ProjectionType => (ushort)ProjectionEnum.ORTHOGRAPHIC;

        /// <inheritdoc />
        public bool IsSpherical => true;

        /// <inheritdoc />
        public string Name => "Projection_Orthographic";

        /// <inheritdoc />
        public bool IsEqualarea => false;

        /// <inheritdoc />
        public int ParamCount => 2;

        /// <inheritdoc />
        public string GetParamName(int index) => _paramNames[index];

        /// <inheritdoc />
        public bool IsEquidistant => false;

        /// <inheritdoc />
        public bool IsConformal => false;

        /// <inheritdoc />
        public int GetParamDefaultValue(int index) => _defaultValues[index];

        /// <inheritdoc />
        public int GetParamMaxValue(int index) => _maxValues[index];

        /// <inheritdoc />
        public int GetParamMinValue(int index) => _minValues[index];

        /// <inheritdoc />
        public IProjection CreateProjection(int[] args) => new OrthographicProjection(args[0], args[1]);

        /// <inheritdoc />
        public unsafe IProjection CreateProjection(byte* projectionCode) =>
            new OrthographicProjection(*(int*)(projectionCode + 2), *(int*)(projectionCode + 6));
    }
}
