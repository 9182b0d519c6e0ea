/*
 * Describes a two-parameter cylindrical equal-area projection to callers that list projections,
 * and builds instances either from an integer argument array or from a serialized projection code.
 * The three static tables are indexed in parallel by parameter index: 0 is the central meridian
 * and 1 the standard parallel. Any index outside 0..1 throws IndexOutOfRangeException from the
 * array access.
 */
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Projections
{
  public class CylindricalEqualareaProjectionFactory : IProjectionFactory
  {
    private static int[] _minValues = new int[2]
    {
      (int) -180000000,
      (int) 0
    };
    private static int[] _maxValues = new int[2]
    {
      (int) 180000000,
      (int) 90000000
    };
    /// <summary>
    /// Left zero-filled, so both parameters default to 0.
    /// </summary>
    private static int[] _defaultValues = new int[2];
    private static string[] _paramNames = new string[2]
    {
      "ProjectionParam_CentralMeridian",
      "ProjectionParam_StandardParallel"
    };

    public ProjectionClass ProjectionClass
    {
      get
      {
        return ProjectionClass.Cylindrical;
      }
    }

    public int ParamCount
    {
      get
      {
        return 2;
      }
    }

    public bool IsConformal
    {
      get
      {
        return false;
      }
    }

    public int GetParamDefaultValue(int index)
    {
      return CylindricalEqualareaProjectionFactory._defaultValues[index];
    }

    public int GetParamMaxValue(int index)
    {
      return CylindricalEqualareaProjectionFactory._maxValues[index];
    }

    public int GetParamMinValue(int index)
    {
      return CylindricalEqualareaProjectionFactory._minValues[index];
    }

    /// <summary>
    /// args must hold at least two values, in parameter-index order.
    /// </summary>
    public IProjection CreateProjection(int[] args)
    {
      return (IProjection) new CylindricalEqualareaProjection(args[0], args[1]);
    }

    /// <summary>
    /// Reads the two parameters as 4-byte integers at offsets 2 and 6, skipping the 16-bit value
    /// that EckertVIProjection and LambertAzimuthalEqualareaProjection write at offset 0 of their
    /// own codes.
    /// </summary>
    public unsafe IProjection CreateProjection(byte* projectionCode)
    {
      return (IProjection) new CylindricalEqualareaProjection(*(int*) (projectionCode + 2), *(int*) (projectionCode + 6));
    }

    public ushort ProjectionType
    {
      get
      {
        return 32;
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
        return "Projection_CylindricalEqualarea";
      }
    }

    public bool IsEqualarea
    {
      get
      {
        return true;
      }
    }

    public string GetParamName(int index)
    {
      return CylindricalEqualareaProjectionFactory._paramNames[index];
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
