using System;
using System.Drawing;
using System.Drawing.Text;
using System.Xml.Serialization;

namespace SymeLor.GeoMarketing.Api
{
  /// <summary>
  /// Implements font behaviour.
  /// </summary>
  [System.Serializable()]
  public class RgFont : System.ICloneable
  {
    /// <summary>
    /// Font description of the font.
    /// </summary>
    private SymeLor.GeoMarketing.Shared.FontDescription _InternalFont;

    /// <summary>
    /// Array of available FontFamily objects. Is read on first use.
    /// </summary>
    private static FontFamily[] _families;

    #region Constructor
    /// <summary>
    /// Creates a new instance of a font. All members receive default values.
    /// </summary>
    public RgFont()
    {
      // CreateDefault is followed by a fixed 12 pt size, so the parameterless font never uses the
      // default size.
      _InternalFont = SymeLor.GeoMarketing.Shared.FontDescription.CreateDefault();
      _InternalFont.Size = 12f;
    }

    /// <summary>
    /// Creates a deep copy of the specified RgFont object.
    /// </summary>
    /// <param name="font">Font object to copy.</param>
    public RgFont(RgFont font)
    {
      // A real copy only if FontDescription is a value type; otherwise both objects share one
      // description.
      _InternalFont = font.InternalFont;
    }

    /// <summary>
    /// Creates a new RgFont object from System.Drawing.Font object.
    /// Automatically sets Fixation to Points.
    /// </summary>
    /// <param name="font">Font object to copy.</param>
    public RgFont(Font font)
    {
      _InternalFont = SymeLor.GeoMarketing.Shared.FontDescription.CreateDefault();
      _InternalFont.FontFamily = font.FontFamily.Name;
      _InternalFont.Size = font.Size;
      _InternalFont.Style = font.Style;
    }

    /// <summary>
    /// Creates a new RgFont object from System.Drawing.Font object. Uses the specified colors.
    /// Automatically sets Fixation to Points.
    /// </summary>
    /// <param name="font">Font object to copy.</param>
    /// <param name="TextColor">Sets the text color of the font.</param>
    /// <param name="BackColor">Sets the background color of the font.</param>
    public RgFont(Font font, Color TextColor, Color BackColor)
    {
      _InternalFont = SymeLor.GeoMarketing.Shared.FontDescription.CreateDefault();
      _InternalFont.FontFamily = font.FontFamily.Name;
      _InternalFont.Size = font.Size;
      _InternalFont.Style = font.Style;

      _InternalFont.Foreground = TextColor;
      _InternalFont.Background = BackColor;
    }
    #endregion

    #region Implement Equals, ==, != and GetHashCode
    /// <summary>
    /// Returns the hash code for this RgFont object.
    /// </summary>
    /// <returns>Returns the hash code for this RgFont object.</returns>
    public override int GetHashCode()
    {
      return this._InternalFont.GetHashCode();
    }

    /// <summary>
    /// Tests whether two RgFont objects are equal.
    /// </summary>
    /// <param name="obj">Object to compare.</param>
    /// <returns>True, if obj is an RgFont object with an equal font description. Otherwise false.</returns>
    public override bool Equals(object obj)
    {
      // Equality goes by the description's == operator, while MembersEqual compares the fields one
      // by one.
      if (obj is RgFont)
        return (this.InternalFont == ((RgFont)obj).InternalFont);
      else
        return false;
    }

    /// <summary>
    /// Gets a value indicating whether the member variables contained
    /// in the other RgFont object are equal to those of this
    /// object.
    /// </summary>
    /// <param name="other">Another RgFont object for testing equality.</param>
    /// <returns>Returns true, if the member variables are equal. Otherwise false.</returns>
    public bool MembersEqual(RgFont other)
    {
      if (other == null)
        return false;
      SymeLor.GeoMarketing.Shared.FontDescription f1 = this.InternalFont;
      SymeLor.GeoMarketing.Shared.FontDescription f2 = other.InternalFont;

      // A null family matches only another null family; Fixation is not compared.
      return ((f1.FontFamily == null ? f2.FontFamily == null : f1.FontFamily.Equals(f2.FontFamily)) && f1.Style == f2.Style &&
        f1.Size == f2.Size && f1.MinSize == f2.MinSize && f1.MaxSize == f2.MaxSize &&
        f1.Foreground == f2.Foreground && f1.Background == f2.Background && f1.Effect == f2.Effect);
    }
    #endregion

    #region Properties
    /// <summary>
    /// Gets or sets the font family of this font.
    /// </summary>
    public string FontFamily
    {
      get { return this._InternalFont.FontFamily; }
      set { this._InternalFont.FontFamily = value; }
    }

    /// <summary>
    /// Gets or sets the combination of style elements for this font.
    /// This member can be one or more members from the System.Drawing.FontStyle.
    /// </summary>
    public System.Drawing.FontStyle Style
    {
      get { return this._InternalFont.Style; }
      set { this._InternalFont.Style = value; }
    }

    /// <summary>
    /// Gets or sets the size in points of this font.
    /// </summary>
    public float Size
    {
      get { return this._InternalFont.Size; }
      set { this._InternalFont.Size = value; }
    }

    /// <summary>
    /// Gets or sets the color for this font.
    /// </summary>
    [XmlIgnore()]
    public Color ForeColor
    {
      get { return this._InternalFont.Foreground; }
      set { this._InternalFont.Foreground = value; }
    }

    /// <summary>
    /// Gets or sets the color of the background for this font.
    /// </summary>
    [XmlIgnore()]
    public Color BackColor
    {
      get { return this._InternalFont.Background; }
      set { this._InternalFont.Background = value; }
    }

    /// <summary>
    /// Gets or sets the color for this font in HTML format.
    /// </summary>
    [XmlElement("ForeColor")]
    public string ForeColorHtml
    {
      // Saved settings hold the colour as an HTML code; ForeColor itself is excluded from XML.
      get { return ColorTranslator.ToHtml(_InternalFont.Foreground); }
      // FromHtml throws on text it cannot parse, so a bad saved value makes deserialization fail.
      set { this._InternalFont.Foreground = ColorTranslator.FromHtml(value); }
    }

    /// <summary>
    /// Gets or sets the color of the background for this font in HTML format.
    /// </summary>
    [XmlElement("BackColor")]
    public string BackColorHtml
    {
      get { return ColorTranslator.ToHtml(_InternalFont.Background); }
      set { this._InternalFont.Background = ColorTranslator.FromHtml(value); }
    }

    /// <summary>
    /// Gets or sets a graphical effect for the font (incl. reflected fonts).
    /// </summary>
    public RegioFontEffect Effect
    {
      get { return ApiTools.ToApi(_InternalFont.Effect); }
      set { this._InternalFont.Effect = ApiTools.ToShared(value); }
    }
    #endregion

    #region Cloning
    /// <summary>
    /// Creates a copy of this instance. Every member is replicated.
    /// </summary>
    /// <returns>The clone.</returns>
    public object Clone()
    {
      return new RgFont(this);
    }

    /// <summary>
    /// Creates a copy of this instance. Every member is replicated.
    /// </summary>
    /// <returns>The clone.</returns>
    public RgFont DeepClone()
    {
      return new RgFont(this);
    }
    #endregion

    #region Methods
    /// <summary>
    /// Draws the font for preview purpose.
    /// </summary>
    /// <param name="g">Graphics to use for drawing.</param>
    /// <param name="previewText">Preview text.</param>
    /// <param name="pb">Represents the background color.</param>
    public void DrawTo(Graphics g, string previewText, PreviewBackground pb)
    {
      // Only a copy of the description is changed here when FontDescription is a struct, which the
      // copy constructor relies on; otherwise this conversion would overwrite the stored size on
      // every preview.
      SymeLor.GeoMarketing.Shared.FontDescription f = _InternalFont;
      // Converts the stored point size to device pixels for this Graphics, e.g. 12 pt at 96 dpi is
      // about 4.23 mm and then about 16 px.
      f.Size = (float)SymeLor.GeoMarketing.Shared.UnitConverter.MmToPixel(SymeLor.GeoMarketing.Shared.UnitConverter.PointToMm(f.Size), g.DpiY);
      // Pixel fixation makes the renderer take the size as pixels already, so it is not scaled a
      // second time.
      f.Fixation = SymeLor.GeoMarketing.Shared.SizeFixationType.Pixel;

      // The preview background is a static setting on AttributePreview, so it must be set before
      // every render call.
      SymeLor.GeoMarketing.Shared.AttributePreview.Background = ApiTools.ToShared(pb);
      SymeLor.GeoMarketing.Shared.AttributePreview.RenderFont(f, previewText, g);
    }

    /// <summary>
    /// Draws the font for preview purpose.
    /// </summary>
    /// <param name="g">Graphics to use for drawing.</param>
    /// <param name="previewText">Preview text.</param>
    /// <param name="pb">Represents the background color.</param>
    /// <param name="alignment">Alignment option.</param>
    public void DrawTo(Graphics g, string previewText, PreviewBackground pb, System.Drawing.ContentAlignment alignment)
    {
      // Same conversion as the overload above; keep both in step when one changes.
      SymeLor.GeoMarketing.Shared.FontDescription f = _InternalFont;
      f.Size = (float)SymeLor.GeoMarketing.Shared.UnitConverter.MmToPixel(SymeLor.GeoMarketing.Shared.UnitConverter.PointToMm(f.Size), g.DpiY);
      f.Fixation = SymeLor.GeoMarketing.Shared.SizeFixationType.Pixel;

      SymeLor.GeoMarketing.Shared.AttributePreview.Background = ApiTools.ToShared(pb);
      SymeLor.GeoMarketing.Shared.AttributePreview.RenderFont(f, previewText, g, alignment);
    }

    /// <summary>
    /// Converts the font to a System.Drawing.Font object.
    /// </summary>
    /// <returns>GDI+ font.</returns>
    public Font ToFont()
    {
      // No check of styles is made here; see ToValidFont for a style limited to the installed
      // family.
      return new Font(_InternalFont.FontFamily, _InternalFont.Size, _InternalFont.Style, GraphicsUnit.Point);
    }

    /// <summary>
    /// Converts the font to a System.Drawing.Font object ensuring that the font will be a valid font in
    /// terms of the available styles of its Name.
    /// </summary>
    /// <returns>GDI+ font.</returns>
    public Font ToValidFont()
    {
      Font f = null;
      FontStyle fs = GetSupportedFontStyle(this._InternalFont.FontFamily, this._InternalFont.Style);
      f = new Font(_InternalFont.FontFamily, _InternalFont.Size, fs, GraphicsUnit.Point);
      return f;
    }

    /// <summary>
    /// Updates the Style property of the font so it contains only styles supported by its font family.
    /// </summary>
    public void SetSupportedStyle()
    {
      this._InternalFont.Style = GetSupportedFontStyle(this._InternalFont.FontFamily, this._InternalFont.Style);
    }

    /// <summary>
    /// Evaluates if the specified family exists on the system.
    /// </summary>
    /// <param name="family">Family name.</param>
    /// <returns>True, if the family exists on the system. False, if the family
    /// does not exist on the system.</returns>
    public static bool FamilyExists(string family)
    {
      // The family list is read once and cached for the whole process, so fonts installed later
      // are not seen.
      if (_families == null)
      {
        _families = System.Drawing.FontFamily.Families;
      }
      for (int i = 0; i < _families.Length; i++)
      {
        // The name comparison is exact and case-sensitive.
        if (_families[i].Name.Equals(family))
          return true;
      }
      return false;
    }

    /// <summary>
    /// Determines a supported font style for the provided original font style. Unavailable
    /// styles are omitted.
    /// </summary>
    /// <param name="fontFamily">Name of the font family.</param>
    /// <param name="fontStyle">Original font style.</param>
    /// <returns>New font style.</returns>
    public static FontStyle GetSupportedFontStyle(string fontFamily, FontStyle fontStyle)
    {
      // Unknown families fall back to Regular before a FontFamily is created for the name.
      if (!FamilyExists(fontFamily))
        return FontStyle.Regular;

      FontStyle fs = FontStyle.Regular;
      try
      {
        FontFamily fam = new FontFamily(fontFamily);

        // The full requested style is kept whenever the family supports it as a whole.
        if (fam.IsStyleAvailable(fontStyle))
        {
          fam.Dispose();
          return fontStyle;
        }

        // For families without a Regular face, one base style is picked in the order Bold, Italic,
        // Strikeout, Underline.
        if (!fam.IsStyleAvailable(fs))
        {
          if (fam.IsStyleAvailable(FontStyle.Bold))
            fs = fs | FontStyle.Bold;
          else if (fam.IsStyleAvailable(FontStyle.Italic))
            fs = fs | FontStyle.Italic;
          else if (fam.IsStyleAvailable(FontStyle.Strikeout))
            fs = fs | FontStyle.Strikeout;
          else if (fam.IsStyleAvailable(FontStyle.Underline))
            fs = fs | FontStyle.Underline;
        }
        // Each requested flag is added only if the combination built so far stays available, so
        // flags drop out one at a time.
        if ((fontStyle & FontStyle.Bold) != 0)
        {
          if (fam.IsStyleAvailable(fs | FontStyle.Bold))
            fs = fs | FontStyle.Bold;
        }
        if ((fontStyle & FontStyle.Italic) != 0)
        {
          if (fam.IsStyleAvailable(fs | FontStyle.Italic))
            fs = fs | FontStyle.Italic;
        }
        if ((fontStyle & FontStyle.Underline) != 0)
        {
          if (fam.IsStyleAvailable(fs | FontStyle.Underline))
            fs = fs | FontStyle.Underline;
        }
        if ((fontStyle & FontStyle.Strikeout) != 0)
        {
          if (fam.IsStyleAvailable(fs | FontStyle.Strikeout))
            fs = fs | FontStyle.Strikeout;
        }

        // The family is not disposed when an exception is thrown above; any failure yields
        // Regular.
        fam.Dispose();
      }
      catch (Exception)
      {
        return FontStyle.Regular;
      }
      return fs;
    }
    #endregion

    #region Internal/private members
    /// <summary>
    /// Wraps the given description as it is, without making a copy.
    /// </summary>
    internal RgFont(SymeLor.GeoMarketing.Shared.FontDescription f)
    {
      this._InternalFont = f;
    }

    internal SymeLor.GeoMarketing.Shared.FontDescription InternalFont
    {
      get { return this._InternalFont; }
    }

    internal SymeLor.GeoMarketing.Shared.SizeFixationType Fixation
    {
      get { return this._InternalFont.Fixation; }
      set { this._InternalFont.Fixation = value; }
    }
    #endregion

  }
}
