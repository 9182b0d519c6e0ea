/*
 * Describes the Albers conic equal-area projection through IProjectionFactory and builds its
 * instances from three integer parameters: the central meridian and two standard parallels,
 * indexed 0 to 2. The static tables give each parameter's range and default, and CreateProjection
 * takes either those values as an array or a stored projection code.
 */
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Projections
{
  public class AlbersConicEqualareaProjectionFactory : IProjectionFactory
  {
    public AlbersConicEqualareaProjectionFactory() { }

    /// <summary>
    /// Indexed by parameter number; an index outside 0 to 2 throws IndexOutOfRangeException from
    /// the array access.
    /// </summary>
    private static int[] _minValues = new int[] { -180000000, -90000000, -90000000 };
    private static int[] _maxValues = new int[] { 180000000, 90000000, 90000000 };
    private static int[] _defaultValues = new int[] { 0, 45000000, 60000000 };
    private static string[] _paramNames = new string[] { "ProjectionParam_CentralMeridian", "ProjectionParam_StandardParallel1", "ProjectionParam_StandardParallel2" };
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

    public int GetParamMaxValue(int index)
    {
      return _maxValues[index];
    }

    public int GetParamMinValue(int index)
    {
      return _minValues[index];
    }

    public int GetParamDefaultValue(int index)
    {
      return _defaultValues[index];
    }

    public IProjection CreateProjection(int[] args)
    {
        return new AlbersConicEqualareaProjection(args[0], args[1], args[2]);
    }

    public unsafe IProjection CreateProjection(byte* projectionCode)
    {
      // Reads three unaligned 32-bit values at byte offsets 2, 6 and 10, past the two-byte type
      // field that the projections in this namespace write at offset 0.
      return new AlbersConicEqualareaProjection(*((int*)(projectionCode + 2)), *((int*)(projectionCode + 6)), *((int*)(projectionCode + 10)));
    }

    public ushort ProjectionType
    {
      get { return 0x220; }
    }

    public bool IsSpherical
    {
      get { return true; }
    }

    public string Name
    {
      get { return "Projection_AlbersConicEqualarea"; }
    }

    public bool IsEqualarea
    {
      get { return true; }
    }

    public string GetParamName(int index)
    {
      return _paramNames[index];
    }

    public bool IsEquidistant
    {
      get { return false; }
    }
  }
}
