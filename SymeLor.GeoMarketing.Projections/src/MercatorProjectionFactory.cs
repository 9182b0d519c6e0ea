/*
 * Describes the one-parameter Mercator projection and builds MercatorProjection instances with the
 * given central meridian, either from an argument array or from a serialized projection code.
 */
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Projections
{
  public class MercatorProjectionFactory : IProjectionFactory
  {
    /// <summary>
    /// These are single-value fields rather than tables: the index-taking getters below ignore
    /// their index and return the same central-meridian value for any index, including out-of-range
    /// ones.
    /// </summary>
    private static int _minValue = -180000000;
    private static int _maxValue = 180000000;
    private static int _defaultValue = 0;
    private static string _paramName = "ProjectionParam_CentralMeridian";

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
        return 1;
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
      return MercatorProjectionFactory._maxValue;
    }

    public int GetParamMinValue(int index)
    {
      return MercatorProjectionFactory._minValue;
    }

    public int GetParamDefaultValue(int index)
    {
      return MercatorProjectionFactory._defaultValue;
    }

    public IProjection CreateProjection(int[] args)
    {
      // Only args[0] is read; any extra values are ignored.
      return (IProjection) new MercatorProjection(args[0]);
    }

    public unsafe IProjection CreateProjection(byte* projectionCode)
    {
      // The central meridian is the 4-byte integer at offset 2, after the 16-bit value at offset
      // 0.
      return (IProjection) new MercatorProjection(*(int*) (projectionCode + 2));
    }

    public ushort ProjectionType
    {
      get
      {
        return 64;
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
        return "Projection_Mercator";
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
      return MercatorProjectionFactory._paramName;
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
