/*
 * Describes the three-parameter conic conformal projection and builds
 * LambertConicConformalProjection instances from an argument array or from a serialized projection
 * code. The static tables are indexed in parallel: 0 is the central meridian, and 1 and 2 are the
 * two standard parallels. Indexes outside 0..2 throw IndexOutOfRangeException.
 */
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Projections
{
  public class LambertConicConformalProjectionFactory : IProjectionFactory
  {
    /// <summary>
    /// Both standard parallels may range over the full ±90000000, and the longitude over
    /// ±180000000.
    /// </summary>
    private static int[] _minValues = new int[3]
    {
      -180000000,
      -90000000,
      -90000000
    };
    private static int[] _maxValues = new int[3]
    {
      180000000,
      90000000,
      90000000
    };
    /// <summary>
    /// The defaults put the standard parallels at 45000000 and 60000000, on meridian 0.
    /// </summary>
    private static int[] _defaultValues = new int[3]
    {
      0,
      45000000,
      60000000
    };
    private static string[] _paramNames = new string[3]
    {
      "ProjectionParam_CentralMeridian",
      "ProjectionParam_StandardParallel1",
      "ProjectionParam_StandardParallel2"
    };

    public ProjectionClass ProjectionClass
    {
      get
      {
        return ProjectionClass.Conic;
      }
    }

    public int ParamCount
    {
      get
      {
        return 3;
      }
    }

    public bool IsConformal
    {
      get
      {
        return true;
      }
    }

    public int GetParamMaxValue(int index)
    {
      return LambertConicConformalProjectionFactory._maxValues[index];
    }

    public int GetParamMinValue(int index)
    {
      return LambertConicConformalProjectionFactory._minValues[index];
    }

    public int GetParamDefaultValue(int index)
    {
      return LambertConicConformalProjectionFactory._defaultValues[index];
    }

    /// <summary>
    /// args needs at least three values, in parameter-index order.
    /// </summary>
    public IProjection CreateProjection(int[] args)
    {
      return (IProjection) new LambertConicConformalProjection(args[0], args[1], args[2]);
    }

    /// <summary>
    /// Reads the parameters as 4-byte integers at offsets 2, 6 and 10, after the 16-bit value at
    /// offset 0.
    /// </summary>
    public unsafe IProjection CreateProjection(byte* projectionCode)
    {
      return (IProjection) new LambertConicConformalProjection(*(int*) (projectionCode + 2), *(int*) (projectionCode + 6), *(int*) (projectionCode + 10));
    }

    public ushort ProjectionType
    {
      get
      {
        return 576;
      }
    }

    public bool IsSpherical
    {
      get
      {
        return true;
      }
    }

    public string Name
    {
      get
      {
        return "Projection_LambertConicConformal";
      }
    }

    public bool IsEqualarea
    {
      get
      {
        return false;
      }
    }

    public string GetParamName(int index)
    {
      return LambertConicConformalProjectionFactory._paramNames[index];
    }

    public bool IsEquidistant
    {
      get
      {
        return false;
      }
    }
  }
}
