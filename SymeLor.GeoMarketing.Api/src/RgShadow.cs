using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Api
{
  /// <summary>
  /// Implements shadow behaviour.
  /// </summary>
  public class RgShadow : System.ICloneable
  {
    /// <summary>
    /// Current shadow description.
    /// </summary>
    private SymeLor.GeoMarketing.Shared.ShadowDescription _InternalShadow;

    #region Constructor
    /// <summary>
    /// Creates a new instance of a label shadow. All members receive default values.
    /// </summary>
    public RgShadow()
    {
      _InternalShadow = SymeLor.GeoMarketing.Shared.ShadowDescription.CreateDefault();
    }

    /// <summary>
    /// Creates a deep copy of the specified RgShadow object.
    /// </summary>
    /// <param name="shadow">RgShadow object to copy.</param>
    public RgShadow(RgShadow shadow)
    {
      // A copy only if ShadowDescription is a value type; otherwise both shadows share one
      // description.
      _InternalShadow = shadow.InternalShadow;
    }
    #endregion
    #region Cloning
    /// <summary>
    /// Creates a copy of this instance. Every member is replicated.
    /// </summary>
    /// <returns>The clone.</returns>
    public object Clone()
    {
      return new RgShadow(this);
    }

    /// <summary>
    /// Creates a copy of this instance. Every member is replicated.
    /// </summary>
    /// <returns>The clone.</returns>
    public RgShadow DeepClone()
    {
      return new RgShadow(this);
    }
    #endregion
    #region Compare
    /// <summary>
    /// Returns the hash code for this RgShadow object.
    /// </summary>
    /// <returns>Returns the hash code for this RgShadow object.</returns>
    public override int GetHashCode()
    {
      // The hash comes from the description, while equality is only checked through MembersEqual.
      return this._InternalShadow.GetHashCode();
    }

    /// <summary>
    /// Gets a value indicating whether the member variables contained
    /// in the other RgShadow object are equal to those of this
    /// object.
    /// </summary>
    /// <param name="other">Another RgShadow object for testing equality.</param>
    /// <returns>Returns true, if the member variables are equal. Otherwise false.</returns>
    public bool MembersEqual(RgShadow other)
    {
      if (other == null)
        return false;
      SymeLor.GeoMarketing.Shared.ShadowDescription f1 = this.InternalShadow;
      SymeLor.GeoMarketing.Shared.ShadowDescription f2 = other.InternalShadow;

      // Compares colour, offset and the offset limits, and nothing else.
      return f1.ShadowColor == f2.ShadowColor &&
        f1.Offset == f2.Offset && f1.MinOffset == f2.MinOffset && f1.MaxOffset == f2.MaxOffset;
    }
    #endregion
    #region Properties
    /// <summary>
    /// Gets or sets the color of the shadow.
    /// </summary>
    public Color ShadowColor
    {
      get
      {
        return _InternalShadow.ShadowColor;
      }
      set
      {
        _InternalShadow.ShadowColor = value;
      }
    }

    /// <summary>
    /// Gets or sets the distance of the shadow.
    /// </summary>
    public PointF Offset
    {
      get
      {
        return _InternalShadow.Offset;
      }
      set
      {
        _InternalShadow.Offset = value;
      }
    }
    #endregion

    #region Internal/private members
    /// <summary>
    /// Wraps the given description as it is, without making a copy.
    /// </summary>
    internal RgShadow(SymeLor.GeoMarketing.Shared.ShadowDescription sd)
    {
      this._InternalShadow = sd;
    }

    internal SymeLor.GeoMarketing.Shared.ShadowDescription InternalShadow
    {
      get { return this._InternalShadow; }
    }
    #endregion

  }
}
