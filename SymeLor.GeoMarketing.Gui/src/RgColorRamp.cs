/*
 * Builds colour sequences for thematic rendering from the ramp's base colours, chosen by the ramp
 * type. GetColors picks an interpolation helper by type: straight RGB or HLS ramps, dark-to-light
 * shades of each base colour, or reordered versions of these. It caches its last result together
 * with the requested length and reverse flag, and the Colors and ColorRampType setters and Refresh
 * drop that cache. GetBrushes and GetPens wrap the colours in solid brushes or pens, and
 * WriteToXml writes out the type and base colours. The static CalculateTwoColors and
 * CalculateThreeColors do the interpolation and can be called without an instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    public class RgColorRamp
    {

        /// <summary>
        /// The type selects which helper GetColors uses; changing it through the property clears
        /// the cached result.
        /// </summary>
        private ColorRampType _colorRampType = ColorRampType.CalcRgb;
        /// <summary>
        /// The base colours. The calculated types use two or three of them, and the shade-based
        /// types index the first two or three directly.
        /// </summary>
        private Color[] _colors = new Color[] { Color.Green, Color.Yellow, Color.Red };

        /// <summary>
        /// The reverse flag that the cached sequence was built with; GetColors only reuses the
        /// cache when the caller asks for the same flag.
        /// </summary>
        private bool _latestReverse;
        /// <summary>
        /// Cache of the last GetColors result, or null when it must be recomputed. The stored array
        /// itself is handed back on a cache hit.
        /// </summary>
        private Color[] _latestRequestedColors;

        /// <summary>
        /// Seeded from the clock ticks truncated to int; only read by getRandomValue.
        /// </summary>
        System.Random _Random = new System.Random((int)DateTime.Now.Ticks);

        /// <summary>
        /// Static default base colours: green, yellow and red, the same as a new instance starts
        /// with.
        /// </summary>
        private static Color[] _defColors = new Color[] { Color.Green, Color.Yellow, Color.Red };
        public RgColorRamp()
        {
        }
        public static Color[] DefaultColors
        {
            get { return _defColors; }
        }
        public static ColorRampType DefaultColorRampType
        {
            get { return ColorRampType.CalcRgb; }
        }
        /// <summary>
        /// Copies the type, the reverse flag and fresh arrays for both the cache and the base
        /// colours, so writing into the copy's arrays leaves this instance unchanged; null arrays
        /// stay null.
        /// </summary>
        public RgColorRamp CreateCopy()
        {
            RgColorRamp copy = new RgColorRamp();

            copy._colorRampType = this._colorRampType; 
            copy._latestReverse = this._latestReverse;

            if (_latestRequestedColors != null)
            {
                copy._latestRequestedColors = new Color[_latestRequestedColors.Length];
                if (_latestRequestedColors.Length > 0)
                {
                    _latestRequestedColors.CopyTo(copy._latestRequestedColors, 0);
                }
            }
            else
            {
                copy._latestRequestedColors = null;
            }
            if (_colors != null)
            {
                copy._colors = new Color[_colors.Length];
                if (_colors.Length > 0)
                {
                    _colors.CopyTo(copy._colors, 0);
                }
            }
            else
            {
                copy._colors = null;
            }
            return copy;
        }
        /// <summary>
        /// Swaps only the first and last base colours and flips the stored reverse flag. With three
        /// colours the middle one stays in place; with four, [a, b, c, d] becomes [d, b, c, a]. The
        /// cache is dropped so the copy recomputes on first use.
        /// </summary>
        public RgColorRamp CreateRevertedCopy()
        {
            RgColorRamp copy = this.CreateCopy();

            copy._latestRequestedColors = null;
            copy._latestReverse = !copy._latestReverse;

            if (copy.Colors.Length >= 2)
            {
                Color col = copy._colors[0];
                copy._colors[0] = copy._colors[copy._colors.Length - 1];
                copy._colors[copy._colors.Length - 1] = col;
            }
            return copy;
        }
        /// <summary>
        /// Same end swap as CreateRevertedCopy, but done in place on this instance; fewer than two
        /// colours leaves the array as it is.
        /// </summary>
        public void Reverse()
        {
            _latestReverse = !_latestReverse;

            if (_colors.Length >= 2)
            {
                Color col = _colors[0];
                _colors[0] = _colors[_colors.Length - 1];
                _colors[_colors.Length - 1] = col;
            }
        }
        public ColorRampType ColorRampType
        {
            get { return _colorRampType; }
            set
            {
                _colorRampType = value;
                _latestRequestedColors = null;
            }
        }
        /// <summary>
        /// The setter stores the given array as it is and clears the cache. If a caller edits
        /// elements of this array in place, Refresh is needed before the next GetColors.
        /// </summary>
        public Color[] Colors
        {
            get { return _colors; }
            set
            {
                _colors = value;
                _latestRequestedColors = null;
            }
        }
        /// <summary>
        /// Forces the next GetColors call to rebuild the sequence instead of returning the cached
        /// one.
        /// </summary>
        public void Refresh()
        {
            _latestRequestedColors = null;
        }
        /// <summary>
        /// Returns colorCount colours for the current type, reversed end to end when reverse is
        /// set. A call with the same length and flag as the previous one returns the previous array
        /// without recalculating.
        /// </summary>
        public Color[] GetColors(int colorCount, bool reverse)
        {
            if (_latestRequestedColors != null && _latestRequestedColors.Length == colorCount && _latestReverse == reverse)
            {
                return _latestRequestedColors;
            }

            Color[] colors = null;

            switch (_colorRampType)
            {
                case ColorRampType.CalcRgb:
                    colors = getCalcRgb(colorCount);
                    break;
                case ColorRampType.CalcHls:
                    colors = getCalcHls(colorCount);
                    break;
                case ColorRampType.RandomHls:
                    colors = getRandomHls(colorCount);
                    break;
                case ColorRampType.RandomRgb:
                    colors = getRandomRgb(colorCount);
                    break;
                // The "3" variants share the generators of their plain counterparts.
                case ColorRampType.RandomHls3:
                    colors = getRandomHls(colorCount);
                    break;
                case ColorRampType.RandomRgb3:
                    colors = getRandomRgb(colorCount);
                    break;
                case ColorRampType.CalcTwoColors:
                    colors = getTwoColorRamps(colorCount);
                    break;
                case ColorRampType.CalcThreeColors:
                    colors = getThreeColorRamps(colorCount);
                    break;
                case ColorRampType.RandomThreeColors:
                    colors = getRandomThreeColors(colorCount);
                    break;
                case ColorRampType.CustomColorCombination:
                    // The ramp's own colours, repeated in order as a colour combination repeats
                    // its brushes.
                    colors = new Color[colorCount];
                    for (int i = 0; i < colorCount; i++)
                        colors[i] = _colors[i % _colors.Length];
                    break;
                // An unknown type yields an empty array, and nothing is cached for it.
                default:
                    return new Color[0];
            }

            // Reversing writes into a new array rather than the generator's result, and that
            // reversed array is what gets cached.
            if (reverse)
            {
                _latestRequestedColors = new Color[colors.Length];
                for (int j = 0; j < colors.Length; j++)
                {
                    _latestRequestedColors[j] = colors[colors.Length - 1 - j];
                }
            }
            else
            {
                _latestRequestedColors = colors;
            }
            _latestReverse = reverse;
            
            return _latestRequestedColors;
        }
        /// <summary>
        /// Erzeugt die gewünschte Anzahl von RgBrushes. Keine Berücksichtigung von Fehlfarben!
        /// </summary>
        /// <param name="count">Gewünschte Anzahl gewünschte Farben</param>
        public RgBrush[] GetBrushes(int count)
        {
            // Every brush is built from a plain colour, so all are solid, and the sequence is
            // never reversed here. A call also leaves the cache holding this count.
            RgBrush[] brushes = new RgBrush[count];
            Color[] colors = GetColors(count, false);
            for (int i = 0; i < count; i++)
            {
                brushes[i] = new RgBrush(colors[i]);
            }
            return brushes;
        }

        /// <summary>
        /// Pen counterpart of GetBrushes: one solid pen per colour.
        /// </summary>
        public RgPen[] GetPens(int count)
        {
            // Same colour source as GetBrushes: one new pen per colour, unreversed.
            RgPen[] pens = new RgPen[count];
            Color[] colors = GetColors(count, false);
            for (int i = 0; i < count; i++)
            {
                pens[i] = new RgPen(colors[i]);
            }
            return pens;
        }
        /// <summary>
        /// Copy whose colours all take the given alpha value.
        /// </summary>
        public RgColorRamp CreateTransparentCopy(int transparency)
        {
            // Color.FromArgb(alpha, baseColor) keeps each colour's RGB and replaces only its
            // alpha, so transparency must lie in 0–255. The copy's cache is cleared because its
            // colours changed.
            RgColorRamp copy = this.CreateCopy();
            copy._latestRequestedColors = null;
            for (int i = 0; i < copy._colors.Length; i++)
            {
                copy._colors[i] = Color.FromArgb(transparency, copy._colors[i]);
            }
            return copy;
        }
        /// <summary>
        /// Writes the ramp as the palette reader expects it: ColorRamp with its type, then
        /// Colors with their count and one Color element per colour.
        /// </summary>
        public void WriteToXml(System.Xml.XmlWriter x)
        {
            // Writes one complete ColorRamp element, so the writer must be positioned where an
            // element may start. The reverse flag and cache are not written.
            x.WriteStartElement("ColorRamp");
            x.WriteAttributeString("type", _colorRampType.ToString());
            x.WriteStartElement("Colors");
            // Invariant culture keeps the numbers free of locale-specific formatting.
            x.WriteAttributeString("count", _colors.Length.ToString(System.Globalization.CultureInfo.InvariantCulture));
            foreach (Color c in _colors)
            {
                x.WriteStartElement("Color");
                x.WriteAttributeString("r", c.R.ToString(System.Globalization.CultureInfo.InvariantCulture));
                x.WriteAttributeString("g", c.G.ToString(System.Globalization.CultureInfo.InvariantCulture));
                x.WriteAttributeString("b", c.B.ToString(System.Globalization.CultureInfo.InvariantCulture));
                x.WriteAttributeString("alpha", c.A.ToString(System.Globalization.CultureInfo.InvariantCulture));
                x.WriteEndElement();
            }
            x.WriteEndElement();
            x.WriteEndElement();
        }

        /// <summary>
        /// Solid brushes over a two-colour ramp; a count of zero or less gives an empty array.
        /// </summary>
        public static RgBrush[] CreateDefaultBrushRamp(Color start, Color end, int count, bool rgb)
        {
            Color[] cols = CalculateTwoColors(start, end, count, rgb);
            RgBrush[] brush = new RgBrush[cols.Length];
            for (int i = 0; i < cols.Length; i++)
            {
                brush[i] = new RgBrush(cols[i]);
            }
            return brush;
        }
        /// <summary>
        /// Interpolates linearly from start to end, with both ends exact and each channel of the
        /// inner colours truncated toward zero. For example, R from 0 to 100 over 4 colours gives
        /// steps of 33.33, so the reds are 0, 33, 66, 100.
        /// </summary>
        public static Color[] CalculateTwoColors(Color start, Color end, int colorCount, bool rgb)
        {
            if (colorCount <= 0)
            {
                return new Color[0];
            }

            Color[] colors = new Color[colorCount];

            // The number of steps between the two ends; a single colour has no steps and is just
            // start.
            double colLength = colors.Length - 1;
            if (colLength == 0)
            {
                colors[0] = start;
                return colors;
            }
            if (rgb)
            {

                double diffR = (double)(end.R - start.R) / colLength;
                double diffG = (double)(end.G - start.G) / colLength;
                double diffB = (double)(end.B - start.B) / colLength;
                // Alpha is interpolated too, so ramps between colours of different transparency
                // fade smoothly.
                double diffA = (double)(end.A - start.A) / colLength;

                colors[0] = start;
                colors[colors.Length - 1] = end;

                for (int i = 1; i < colors.Length - 1; i++)
                {
                    int valR = (int)(start.R + ((double)i) * diffR);
                    int valG = (int)(start.G + ((double)i) * diffG);
                    int valB = (int)(start.B + ((double)i) * diffB);
                    int valA = (int)(start.A + ((double)i) * diffA);
                    colors[i] = Color.FromArgb(valA, valR, valG, valB);
                }

            }
            else
            {
                // In HLS mode each of hue, lightness and saturation is interpolated as a plain
                // number, and Tools.HLSToRGB turns the result back into a colour.
                int hueS, hueE, lumS, lumE, satS, satE;
                Tools.RGBToHLS(start, out hueS, out lumS, out satS);
                Tools.RGBToHLS(end, out hueE, out lumE, out satE);

                double diffH = (double)(hueE - hueS) / colLength;
                double diffL = (double)(lumE - lumS) / colLength;
                double diffS = (double)(satE - satS) / colLength;
                double diffA = (double)(end.A - start.A) / colLength;

                colors[0] = start;
                colors[colors.Length - 1] = end;

                Color c = start;
                for (int i = 1; i < colors.Length - 1; i++)
                {
                    int valH = (int)(hueS + ((double)i) * diffH);
                    int valL = (int)(lumS + ((double)i) * diffL);
                    int valS = (int)(satS + ((double)i) * diffS);
                    int valA = (int)(start.A + ((double)i) * diffA);
                    c = Tools.HLSToRGB(valH, valL, valS, valA);
                    colors[i] = c;
                }
            }

            return colors;
        }
        [Obsolete("Use ColorCombinationPalette.GetDefaultColorRampColors instead")]
        public static Color[] CalculateColors(int count, ColorRampType type)
        {
            return ColorCombinationPalette.GetDefaultColorRampColors(count, type);
        }
        /// <summary>
        /// Two linear segments, start to intermediate and intermediate to end, with start and end
        /// always exact; count 0 gives an empty array and count 1 gives [start]. An odd count puts
        /// intermediate exactly in the middle slot, while an even count leaves it between the two
        /// middle slots.
        /// </summary>
        public static Color[] CalculateThreeColors(
            int count, bool rgb, Color start, Color intermediate, Color end)
        {
            if (count == 0)
            {
                return (new Color[0]);
            }

            Color[] cols = new Color[count];
            cols[0] = start;
            if (cols.Length == 1)
            {
                return cols;
            }
            cols[count - 1] = end;
            // For odd counts the middle index is count / 2, for example index 2 of 5.
            if (count % 2 == 1)
            {
                cols[(int)Math.Floor((double)count / 2)] = intermediate;
            }

            double limit = 1;

            if (rgb)
            {
                if (count % 2 == 1)
                {
                    // Odd count: each half has count / 2 steps. For count 5 the step is half the
                    // gap, so slot 1 is halfway from start to intermediate and slot 3 is halfway
                    // from intermediate to end.
                    limit = count / 2;

                    double diffR = (double)(intermediate.R - start.R) / limit;
                    double diffG = (double)(intermediate.G - start.G) / limit;
                    double diffB = (double)(intermediate.B - start.B) / limit;
                    double diffA = (double)(intermediate.A - start.A) / limit;
                    for (int i = 1; i < count / 2; i++)
                    {
                        int valR = (int)(start.R + ((double)i) * diffR);
                        int valG = (int)(start.G + ((double)i) * diffG);
                        int valB = (int)(start.B + ((double)i) * diffB);
                        int valA = (int)(start.A + ((double)i) * diffA);
                        cols[i] = Color.FromArgb(valA, valR, valG, valB);
                    }

                    diffR = (double)(end.R - intermediate.R) / limit;
                    diffG = (double)(end.G - intermediate.G) / limit;
                    diffB = (double)(end.B - intermediate.B) / limit;
                    diffA = (double)(end.A - intermediate.A) / limit;
                    for (int i = 1; i < count / 2; i++)
                    {
                        int valR = (int)(intermediate.R + ((double)i) * diffR);
                        int valG = (int)(intermediate.G + ((double)i) * diffG);
                        int valB = (int)(intermediate.B + ((double)i) * diffB);
                        int valA = (int)(intermediate.A + ((double)i) * diffA);
                        cols[i + count / 2] = Color.FromArgb(valA, valR, valG, valB);
                    }
                }
                else
                {
                    // Even count: steps are sized so intermediate falls half a step past the last
                    // slot of the first half. For count 6, limit is 2.5, and slots 1 and 2 lie 0.4
                    // and 0.8 of the way to intermediate. Slots 3 and 4 then lie 0.2 and 0.6 of
                    // the way on to end, giving one even spacing across the whole ramp.
                    limit = (double)count / 2 - 0.5;

                    double diffR = (double)(intermediate.R - start.R) / limit;
                    double diffG = (double)(intermediate.G - start.G) / limit;
                    double diffB = (double)(intermediate.B - start.B) / limit;
                    double diffA = (double)(intermediate.A - start.A) / limit;
                    for (int i = 1; i < count / 2; i++)
                    {
                        int valR = (int)(start.R + ((double)i) * diffR);
                        int valG = (int)(start.G + ((double)i) * diffG);
                        int valB = (int)(start.B + ((double)i) * diffB);
                        int valA = (int)(start.A + ((double)i) * diffA);
                        cols[i] = Color.FromArgb(valA, valR, valG, valB);
                    }

                    diffR = (double)(end.R - intermediate.R) / limit;
                    diffG = (double)(end.G - intermediate.G) / limit;
                    diffB = (double)(end.B - intermediate.B) / limit;
                    diffA = (double)(end.A - intermediate.A) / limit;
                    for (int i = 1; i < count / 2; i++)
                    {
                        // The half-step offset makes the second half continue that spacing past
                        // intermediate instead of starting at it.
                        int valR = (int)(intermediate.R + ((double)i - 0.5) * diffR);
                        int valG = (int)(intermediate.G + ((double)i - 0.5) * diffG);
                        int valB = (int)(intermediate.B + ((double)i - 0.5) * diffB);
                        int valA = (int)(intermediate.A + ((double)i - 0.5) * diffA);
                        // The second half begins at index count / 2 - 1 + 1, so for count 6 the
                        // loop fills slots 3 and 4.
                        cols[i + count / 2 - 1] = Color.FromArgb(valA, valR, valG, valB);
                    }
                }
            }
            else
            {
                int hueS, hueI, hueE, lumS, lumI, lumE, satS, satI, satE;
                Tools.RGBToHLS(start, out hueS, out lumS, out satS);
                Tools.RGBToHLS(intermediate, out hueI, out lumI, out satI);
                Tools.RGBToHLS(end, out hueE, out lumE, out satE);
                // Same odd and even layouts as the RGB branch, applied to the HLS components.
                if (count % 2 == 1)
                {
                    limit = count / 2;

                    double diffH = (double)(hueI - hueS) / limit;
                    double diffL = (double)(lumI - lumS) / limit;
                    double diffS = (double)(satI - satS) / limit;
                    double diffA = (double)(intermediate.A - start.A) / limit;

                    for (int i = 1; i < count / 2; i++)
                    {
                        int valH = (int)(hueS + ((double)i) * diffH);
                        int valL = (int)(lumS + ((double)i) * diffL);
                        int valS = (int)(satS + ((double)i) * diffS);
                        int valA = (int)(start.A + ((double)i) * diffA);
                        cols[i] = Tools.HLSToRGB(valH, valL, valS, valA);
                    }

                    diffH = (double)(hueE - hueI) / limit;
                    diffL = (double)(lumE - lumI) / limit;
                    diffS = (double)(satE - satI) / limit;
                    diffA = (double)(end.A - intermediate.A) / limit;

                    for (int i = 1; i < count / 2; i++)
                    {
                        int valH = (int)(hueI + ((double)i) * diffH);
                        int valL = (int)(lumI + ((double)i) * diffL);
                        int valS = (int)(satI + ((double)i) * diffS);
                        int valA = (int)(intermediate.A + ((double)i) * diffA);
                        cols[i + count / 2] = Tools.HLSToRGB(valH, valL, valS, valA);
                    }

                }
                else
                {
                    limit = (double)count / 2 - 0.5;

                    double diffH = (double)(hueI - hueS) / limit;
                    double diffL = (double)(lumI - lumS) / limit;
                    double diffS = (double)(satI - satS) / limit;
                    double diffA = (double)(intermediate.A - start.A) / limit;

                    for (int i = 1; i < count / 2; i++)
                    {
                        int valH = (int)(hueS + ((double)i) * diffH);
                        int valL = (int)(lumS + ((double)i) * diffL);
                        int valS = (int)(satS + ((double)i) * diffS);
                        int valA = (int)(start.A + ((double)i) * diffA);
                        cols[i] = Tools.HLSToRGB(valH, valL, valS, valA);
                    }

                    diffH = (double)(hueE - hueI) / limit;
                    diffL = (double)(lumE - lumI) / limit;
                    diffS = (double)(satE - satI) / limit;
                    diffA = (double)(end.A - intermediate.A) / limit;

                    for (int i = 1; i < count / 2; i++)
                    {
                        int valH = (int)(hueI + ((double)i - 0.5) * diffH);
                        int valL = (int)(lumI + ((double)i - 0.5) * diffL);
                        int valS = (int)(satI + ((double)i - 0.5) * diffS);
                        int valA = (int)(intermediate.A + ((double)i - 0.5) * diffA);
                        cols[i + count / 2 - 1] = Tools.HLSToRGB(valH, valL, valS, valA);
                    }
                }
            }


            return cols;
        }

        /// <summary>
        /// Reorders a three-colour shade ramp by taking one colour at a time from the first, third
        /// and second parts in turn, skipping parts that are used up. For 7 colours (parts 2, 2 and
        /// 3) the source indices come out as 0, 4, 2, 1, 5, 3, 6. Ramps with fewer than four
        /// colours are returned unchanged.
        /// </summary>
        private Color[] getRandomThreeColors(int colorCount)
        {
            Color[] coll = getThreeColorRamps(colorCount);

            if (coll.Length < 4)
            {
                return coll;
            }

            // The part sizes match those of getThreeColorRamps, so the index ranges line up with
            // its parts.
            int soll1 = colorCount / 3;
            int soll2 = colorCount / 3;
            int soll3 = colorCount / 3;
            if (colorCount % 3 > 0)
            {
                soll3++;
            }

            if (colorCount % 3 > 1)
            {
                soll2++;
            }

            Color[] colors = new Color[colorCount];
            int ist1 = 0;
            int ist2 = soll1;
            int ist3 = soll1 + soll2;
            int j = 0;
            int statement = 0;

            // Together the three parts hold exactly colorCount colours, so every pass takes at
            // least one until all are used and j never passes the array end.
            while (j < colorCount)
            {
                if (statement == 0)
                {
                    if (ist1 < soll1)
                    {
                        colors[j] = coll[ist1];
                        j++;
                        ist1++;
                    }
                    statement = 2;
                }

                if (statement == 2)
                {
                    if (ist3 < colorCount)
                    {
                        colors[j] = coll[ist3];
                        j++;
                        ist3++;
                    }
                    statement = 1;
                }

                if (statement == 1)
                {
                    if (ist2 < soll1 + soll2)
                    {
                        colors[j] = coll[ist2];
                        j++;
                        ist2++;
                    }
                    statement = 0;
                }
            }
            return colors;
        }
        /// <summary>
        /// Splits colorCount into three parts: remainder 1 enlarges the third part, and remainder 2
        /// enlarges the second and third (7 gives 2, 2, 3). The parts are HLS shades of base
        /// colours 0, 1 and 2, so at least three base colours are needed.
        /// </summary>
        private Color[] getThreeColorRamps(int colorCount)
        {
            int fst = colorCount / 3;
            int sec = colorCount / 3;
            int trd = colorCount / 3;

            if (colorCount % 3 > 0)
            {
                trd++;
            }
            if (colorCount % 3 > 1)
            {
                sec++;
            }

            Color[] total = new Color[colorCount];
            // The first and second parts run dark to light, and the third runs light to dark.
            Color[] a = CalculateTwoColors(this.getDark(this._colors[0]), this.getLight(this._colors[0]), fst, false);

            // A one-colour part gets the base colour itself, because a one-colour ramp would hold
            // only the dark shade. A zero-length part copies nothing.
            if (fst == 1)
            {
                total[0] = this._colors[0];
            }
            else
            {
                System.Array.Copy(a, 0, total, 0, fst);
            }

            Color[] b = CalculateTwoColors(this.getDark(this._colors[1]), this.getLight(this._colors[1]), sec, false);

            if (sec == 1)
            {
                total[fst] = this._colors[1];
            }
            else
            {
                System.Array.Copy(b, 0, total, fst, sec);
            }

            Color[] c = CalculateTwoColors(this.getLight(this._colors[2]), this.getDark(this._colors[2]), trd, false);

            if (trd == 1)
            {
                total[fst + sec] = this._colors[2];
            }
            else
            {
                System.Array.Copy(c, 0, total, fst + sec, trd);
            }
            return total;
        }
        /// <summary>
        /// The first half (count / 2 colours) runs from dark to light of base colour 0, and the
        /// second half (one larger for odd counts) runs from light to dark of base colour 1. The
        /// two light shades meet in the middle, and a one-colour half uses the base colour itself.
        /// </summary>
        private Color[] getTwoColorRamps(int colorCount)
        {
            int left = colorCount / 2;
            int right = colorCount / 2;

            if (colorCount % 2 != 0)
            {
                right++;
            }
            int point = left;

            Color[] total = new Color[colorCount];
            Color[] a = CalculateTwoColors(this.getDark(this._colors[0]), this.getLight(this._colors[0]), left, false);

            if (left == 1)
            {
                total[0] = _colors[0];
            }
            else
            {
                System.Array.Copy(a, 0, total, 0, left);
            }

            Color[] b = CalculateTwoColors(this.getLight(this._colors[1]), this.getDark(this._colors[1]), right, false);

            if (right == 1)
            {
                total[point] = _colors[1];
            }
            else
            {
                System.Array.Copy(b, 0, total, point, right);
            }
            return total;
        }
        /// <summary>
        /// Keeps hue and saturation, caps lightness at 40, and forces the result opaque, so the
        /// input alpha is lost.
        /// </summary>
        private Color getDark(Color color)
        {
            int hue, lum, sat;
            Tools.RGBToHLS(color, out hue, out lum, out sat);
            return Tools.HLSToRGB(hue, Math.Min(40, lum), sat, 255);
        }
        /// <summary>
        /// Keeps hue and saturation, raises lightness to at least 80, and forces the result opaque.
        /// </summary>
        private Color getLight(Color color)
        {
            int hue, lum, sat;
            Tools.RGBToHLS(color, out hue, out lum, out sat);
            return Tools.HLSToRGB(hue, Math.Max(80, lum), sat, 255);
        }
        /// <summary>
        /// Interleaves the RGB ramp: even positions take the first half in order and odd positions
        /// take the second half. For 5 colours this gives ramp indices 0, 3, 1, 4, 2; for 4 it
        /// gives 0, 2, 1, 3.
        /// </summary>
        private Color[] getRandomRgb(int colorCount)
        {
            Color[] rampPoints = getCalcRgb(colorCount);
            Color[] colors = new Color[colorCount];
            int first = 0;
            int second = colorCount / 2;

            if (colorCount % 2 == 1)
            {
                second++;
            }

            for (int i = 0; i < colorCount; i++)
            {
                if (i % 2 == 0)
                {
                    colors[i] = rampPoints[first];
                    first++;
                }
                else
                {
                    colors[i] = rampPoints[second];
                    second++;
                }
            }
            return colors;
        }
        /// <summary>
        /// Euclidean distance over R, G and B; alpha is ignored.
        /// </summary>
        private double getRgbDistance(System.Drawing.Color color1, System.Drawing.Color color2)
        {
            int quadDist = 0;

            quadDist += (color1.R - color2.R) * (color1.R - color2.R);
            quadDist += (color1.G - color2.G) * (color1.G - color2.G);
            quadDist += (color1.B - color2.B) * (color1.B - color2.B);
            
            return Math.Sqrt(quadDist);
        }
        /// <summary>
        /// Euclidean distance over the three HLS components, treated as plain numbers.
        /// </summary>
        private double getHlsDistance(int h1, int h2, int l1, int l2, int s1, int s2)
        {
            int quadDist = 0;

            quadDist += (h1 - h2) * (h1 - h2);
            quadDist += (l1 - l2) * (l1 - l2);
            quadDist += (s1 - s2) * (s1 - s2);

            return Math.Sqrt(quadDist);
        }
        /// <summary>
        /// Same interleaving as getRandomRgb, applied to the HLS ramp.
        /// </summary>
        private Color[] getRandomHls(int colorCount)
        {
            Color[] rampPoints = getCalcHls(colorCount);
            Color[] colors = new Color[colorCount];

            int first = 0;
            int second = colorCount / 2;

            if (colorCount % 2 == 1)
            {
                second++;
            }

            for (int i = 0; i < colorCount; i++)
            {
                if (i % 2 == 0)
                {
                    colors[i] = rampPoints[first];
                    first++;
                }
                else
                {
                    colors[i] = rampPoints[second];
                    second++;
                }
            }
            return colors;
        }

        /// <summary>
        /// True as soon as any colour lies strictly closer than diff, so an empty array, or a diff
        /// of 0, always gives false.
        /// </summary>
        private bool contains(Color[] colors, Color color, double diff, bool hls)
        {
            double distance;
            for (int i = 0; i < colors.Length; i++)
            {
                distance = 0;

                if (hls)
                {
                    int hue1, hue2, sat1, sat2, lum1, lum2;

                    Tools.RGBToHLS(colors[i], out hue1, out sat1, out lum1);
                    Tools.RGBToHLS(color, out hue2, out sat2, out lum2);
                    distance = this.getHlsDistance(hue1, hue2, sat1, sat2, lum1, lum2);
                }
                else
                {
                    distance = this.getRgbDistance(colors[i], color);
                }

                if (distance < diff)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Two base colours give a two-colour HLS ramp and three give a three-colour one; any other
        /// number returns null.
        /// </summary>
        private Color[] getCalcHls(int colorCount)
        {
            if (_colors.Length == 2)
            {
                return CalculateTwoColors(_colors[0], _colors[1], colorCount, false);
            }
            else if (_colors.Length == 3)
            {
                return CalculateThreeColors(colorCount, false, _colors[0], _colors[1], _colors[2]);
            }
            return null;
        }
        /// <summary>
        /// RGB counterpart of getCalcHls, with the same rule on the number of base colours.
        /// </summary>
        private Color[] getCalcRgb(int colorCount)
        {
            if (_colors.Length == 2)
            {
                return CalculateTwoColors(_colors[0], _colors[1], colorCount, true);
            }
            else if (_colors.Length == 3)
            {
                return CalculateThreeColors(colorCount, true, _colors[0], _colors[1], _colors[2]);
            }
            return null;
        }
        /// <summary>
        /// System.Random.Next includes from and excludes to.
        /// </summary>
        private int getRandomValue(int from, int to)
        {
            return this._Random.Next(from, to);
        }
        /// <summary>
        /// Prüft, ob die übergebenen Brushes einfarbig sind und den Farben dieser Farbrampe entsprechen.
        /// </summary>
        public bool ColorsEquals(RgBrush[] brushes, int count)
        {
            // A null array, or one whose length differs from count, never matches.
            if (brushes == null || brushes.Length != count)
            {
                return false;
            }
            // Compares against the unreversed sequence, and this call also sets the cache to that
            // count. System.Drawing.Color equality also compares named-colour state, so a known
            // colour and the same ARGB value from FromArgb count as different.
            Color[] cols = GetColors(count, false);
            for (int i = 0; i < count; i++)
            {
                if (brushes[i] == null)
                {
                    return false;
                }
                if (brushes[i].Type != RegioBrushType.Solid)
                {
                    return false;
                }
                if (brushes[i].ForeColor != cols[i])
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Two ramps are equal when their types match and their base colours match element by
        /// element; the cache and reverse flag are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is RgColorRamp)
            {
                RgColorRamp other = (RgColorRamp)obj;
                if (this.ColorRampType != other.ColorRampType)
                {
                    return false;
                }
                if (this.Colors.Length != other.Colors.Length)
                {
                    return false;
                }
                for (int i = 0; i < other.Colors.Length; i++)
                {
                    if (!this.Colors[i].Equals(other.Colors[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
