/*
 * Converts lengths between print-layout units (points, millimetres, centimetres, inches, pixels
 * and an internal layout unit of one hundredth of a millimetre) and ground units (feet, yards,
 * miles, metres, kilometres), and squares a length factor for areas. All members are static and
 * hold no state, so they can be called in any order. The simple helpers use the layout unit as a
 * hub: MmToPoint, for example, multiplies into layout units and then divides out into points. The
 * Convert overloads choose a fixed factor through nested switches on the source and target enums,
 * and return the input unchanged for any pairing they do not list.
 */
using System;

namespace SymeLor.GeoMarketing.Shared
{
    public class UnitConverter
    {
        /// <summary>
        /// Layout units per typographic point: a point is 1/72 inch and an inch is 2540 layout
        /// units (see the Inch case in Convert), so 2540 / 72 = 35.2777..., which makes 1 pt about
        /// 0.3528 mm. The literal has more digits than a Double keeps, so the stored value is
        /// rounded.
        /// </summary>
        public const Double POINT_TO_LAYOUT_UNITS = 35.2777777777777777777777777778;

        /// <summary>
        /// One layout unit is therefore 0.01 mm, and Convert uses the same scale when it maps one
        /// layout unit to 0.01 mm or 0.001 cm.
        /// </summary>
        public const Double MM_TO_LAYOUT_UNITS = 100;

        /// <summary>
        /// Converts a point length into a layout unit length value
        /// </summary>
        /// <param name="point">Value in point units</param>
        /// <returns>layout unit length value</returns>
        public static Double PointToLayoutUnits(Double point)
        {
            // Example: 10 pt * 35.2777... = 352.777... layout units, about 3.53 mm.
            return point * POINT_TO_LAYOUT_UNITS;
        }
        /// <summary>
        /// Converts a layout unit length into a point length value 
        /// </summary>
        /// <param name="lu">Valiue in layout units</param>
        /// <returns>point length value</returns>
        public static Double LayoutUnitsToPoint(Double lu)
        {
            // Inverse of PointToLayoutUnits: 2540 layout units (one inch) give 72 points.
            return lu / POINT_TO_LAYOUT_UNITS;
        }
        /// <summary>
        /// Converts millimeters to layout units
        /// </summary>
        /// <param name="mm">Value in mm</param>
        /// <returns>Value in layout units</returns>
        public static Double MmToLayoutUnits(Double mm)
        {
            return mm * MM_TO_LAYOUT_UNITS;
        }
        /// <summary>
        /// Converts layout units into mm
        /// </summary>
        /// <param name="lu">Value in layout units</param>
        /// <returns>Value in Millimeters</returns>
        public static Double LayoutUnitsToMm(Double lu)
        {
            return lu / MM_TO_LAYOUT_UNITS;
        }
        /// <summary>
        /// Converts milliemters into point
        /// </summary>
        /// <param name="mm">Value in Millimeters</param>
        /// <returns>Value in point units</returns>
        public static Double MmToPoint(Double mm)
        {
            // Passes through layout units: 25.4 mm * 100 = 2540 lu, then 2540 / 35.2777... = 72
            // pt. Rounding in the two steps can leave a tiny error in the last digits.
            return LayoutUnitsToPoint(MmToLayoutUnits(mm));
        }
        /// <summary>
        /// Converts point into mm
        /// </summary>
        /// <param name="point">Value in point units</param>
        /// <returns>Value in millimeters</returns>
        public static Double PointToMm(Double point)
        {
            // Reverse path of MmToPoint: 72 pt become 2540 lu and then 25.4 mm.
            return LayoutUnitsToMm(PointToLayoutUnits(point));
        }
        /// <summary>
        /// Converts mm into pixel
        /// </summary>
        /// <param name="mm">Value in mm</param>
        /// <param name="dpi">resolution</param>
        /// <returns>Value in pixel</returns>
        public static Double MmToPixel(Double mm, Double dpi)
        {
            // dpi is pixels per inch and an inch is 25.4 mm, so 25.4 mm at 300 dpi gives 300
            // pixels. The result is not rounded to whole pixels.
            return mm * dpi / 25.4;
        }
        /// <summary>
        /// Converts pixel into mm
        /// </summary>
        /// <param name="pxl">Value in pixel</param>
        /// <param name="dpi">resolution</param>
        /// <returns>Value in millimeters</returns>
        public static Double PixelToMm(Double pxl, Double dpi)
        {
            // A dpi of zero is a Double division by zero, which yields infinity or NaN instead of
            // throwing. Example: 600 px at 300 dpi gives 50.8 mm.
            return 25.4 * pxl / dpi;
        }

        /// <summary>
        /// Conversion from one layout unit to another
        /// </summary>
        /// <param name="from">InternalLengthUnit</param>
        /// <param name="to">InternalLengthUnit</param>
        /// <param name="value">value in from units</param>
        public static Double Convert(InternalLengthUnit from, LayoutLengthUnit to, Double value)
        {
            // The outer switch selects the source unit and the inner switch the target. The
            // factors follow from 1 lu = 0.01 mm, so 2540 lu is one inch and 1000 lu is one
            // centimetre. A target without its own case, or a source other than the two listed,
            // returns value unchanged.
            switch (from)
            {
                case InternalLengthUnit.LayoutUnit:
                    switch (to)
                    {
                        case LayoutLengthUnit.Centimeter:
                            return 0.001 * value;
                        case LayoutLengthUnit.Inch:
                            return value / 2540;
                        case LayoutLengthUnit.Millimeter:
                            return 0.01 * value;
                        default:
                            return value;
                    }
                // Point factors use 1 pt = 1/72 in = 0.352777... mm, so 72 pt gives 1 in, 2.54 cm
                // or 25.4 mm.
                case InternalLengthUnit.Point:
                    switch (to)
                    {
                        case LayoutLengthUnit.Centimeter:
                            return 0.035277777777777776 * value;
                        case LayoutLengthUnit.Inch:
                            return value / 72;
                        case LayoutLengthUnit.Millimeter:
                            return 0.35277777777777775 * value;
                        default:
                            return value;
                    }
                default:
                    return value;
            }
        }

        /// <summary>
        /// Conversion from one layout unit to a geo unit
        /// </summary>
        public static Double Convert(InternalLengthUnit from, GeoLengthUnit to, Double value)
        {
            // Layout-unit factors scale 0.01 mm up to ground units: 1 m = 100000 lu, 1 ft = 30480
            // lu, 1 yd = 91440 lu and 1 mi = 160934400 lu. Unlisted targets or sources return
            // value unchanged.
            switch (from)
            {
                case InternalLengthUnit.LayoutUnit:
                    switch (to)
                    {
                        case GeoLengthUnit.Foot:
                            return value / 30480;
                        case GeoLengthUnit.Kilometer:
                            return 1e-08 * value;
                        case GeoLengthUnit.Meter:
                            return 1e-05 * value;
                        case GeoLengthUnit.Mile:
                            return value / 160934400;
                        case GeoLengthUnit.Yard:
                            return value / 91440;
                        default:
                            return value;
                    }
                // Point factors come from 72 pt per inch: 864 per foot, 2592 per yard and 4561920
                // per mile, while 1 pt = 0.000352777... m.
                case InternalLengthUnit.Point:
                    switch (to)
                    {
                        case GeoLengthUnit.Foot:
                            return value / 864;
                        case GeoLengthUnit.Kilometer:
                            return 3.5277777777778e-07 * value;
                        case GeoLengthUnit.Meter:
                            return 0.00035277777777778 * value;
                        case GeoLengthUnit.Mile:
                            return value / 4561920;
                        case GeoLengthUnit.Yard:
                            return value / 2592;
                        default:
                            return value;
                    }
                default:
                    return value;

            }
        }
        /// <summary>
        /// Conversion between Areas
        /// </summary>
        public static Double ConvertArea(GeoLengthUnit from, GeoLengthUnit to, Double value)
        {
            // An area scales by the square of the length factor, so the same length conversion is
            // applied twice. For example, 1 square mile becomes 1.609344 * 1.609344, about 2.59
            // square kilometres. When from equals to, both passes return the value unchanged.
            return Convert(from, to, Convert(from, to, value));
        }
        public static Double Convert(GeoLengthUnit from, GeoLengthUnit to, Double value)
        {
            // Same-unit requests return early, so the nested switches only need cases that cross
            // units.
            if (from == to) { return value; }
            // Imperial-to-metric factors here are exact, such as 0.3048 m per foot, while
            // metric-to-imperial ones are rounded decimals such as 3.2808399. A round trip from
            // metres to feet and back can therefore drift slightly in the last digits.
            switch (from)
            {
                case GeoLengthUnit.Foot:
                    switch (to)
                    {
                        case GeoLengthUnit.Kilometer:
                            return 0.0003048 * value;
                        case GeoLengthUnit.Meter:
                            return 0.3048 * value;
                        case GeoLengthUnit.Mile:
                            return value/5280;
                        case GeoLengthUnit.Yard:
                            return value / 3;
                        default:
                            return value;
                    }
                case GeoLengthUnit.Kilometer:
                    switch (to)
                    {
                        case GeoLengthUnit.Foot:
                            return 3280.8399 * value;
                        case GeoLengthUnit.Meter:
                            return 1000 * value;
                        case GeoLengthUnit.Mile:
                            return 0.621371192 * value;
                        case GeoLengthUnit.Yard:
                            return 1093.6133 * value;
                        default:
                            return value;
                    }
                case GeoLengthUnit.Meter:
                    switch (to)
                    {
                        case GeoLengthUnit.Foot:
                            return 3.2808399 * value;
                        case GeoLengthUnit.Kilometer:
                            return 0.001 * value;
                        case GeoLengthUnit.Mile:
                            return 0.000621371192 * value;
                        case GeoLengthUnit.Yard:
                            return 1.0936133 * value;
                        default:
                            return value;
                    }
                case GeoLengthUnit.Mile:
                    switch (to)
                    {
                        case GeoLengthUnit.Foot:
                            return 5280 * value;
                        case GeoLengthUnit.Kilometer:
                            return 1.609344 * value;
                        case GeoLengthUnit.Meter:
                            return 1609.344 * value;
                        case GeoLengthUnit.Yard:
                            return 1760 * value;
                        default:
                            return value;
                    }
                case GeoLengthUnit.Yard:
                    switch (to)
                    {
                        case GeoLengthUnit.Foot:
                            return 3 * value;
                        case GeoLengthUnit.Kilometer:
                            return 0.0009144 * value;
                        case GeoLengthUnit.Meter:
                            return 0.9144 * value;
                        case GeoLengthUnit.Mile:
                            return value/1760;
                        default:
                            return value;
                    }
                default:
                    return value;
            }
        }
        /// <summary>
        /// Converts a paper length to a ground length with fixed factors derived from 1 in = 2.54
        /// cm = 0.0254 m; for example, 10 cm gives 0.1 m and 12 in gives 1 ft. Any other source
        /// unit returns value unchanged.
        /// </summary>
        public static Double Convert(LayoutLengthUnit from, GeoLengthUnit to, Double value)
        {
            // A millimetre value is turned into metres first and then converted to the target
            // unit.
            switch (from)
            {
                case LayoutLengthUnit.Centimeter:
                    switch (to)
                    {
                        case GeoLengthUnit.Foot:
                            return 0.0328083990 * value;
                        case GeoLengthUnit.Kilometer:
                            return 1e-05 * value;
                        case GeoLengthUnit.Meter:
                            return 0.01 * value;
                        case GeoLengthUnit.Mile:
                            return 6.21371192e-06 * value;
                        case GeoLengthUnit.Yard:
                            return 0.0109361330 * value;
                        default:
                            return value;
                    }
                case LayoutLengthUnit.Inch:
                    switch (to)
                    {
                        case GeoLengthUnit.Foot:
                            return value / 12;
                        case GeoLengthUnit.Kilometer:
                            return 2.54e-05 * value;
                        case GeoLengthUnit.Meter:
                            return 0.0254 * value;
                        case GeoLengthUnit.Mile:
                            return value / 63360;
                        case GeoLengthUnit.Yard:
                            return value / 36;
                        default:
                            return value;
                    }
                case LayoutLengthUnit.Millimeter:
                    // Reuses the ground-unit overload, so millimetres need no table of their own.
                    // With to set to Meter, that overload returns early, so 500 mm gives 0.5 m.
                    return Convert(GeoLengthUnit.Meter, to, value / 1000);
                default:
                    return value;
            }
        }
        /// <summary>
        /// Unit to text converter (short names)
        /// </summary>
        /// <param name="unit">LayoutLengthUnit</param>
        /// <returns>several strings</returns>
        public static String UnitToString(LayoutLengthUnit unit)
        {
            // Short labels for showing a layout length. A unit without a case gets an empty
            // string, so a caller that appends the label shows a bare number.
            switch (unit)
            {
                case LayoutLengthUnit.Centimeter: return "cm";
                case LayoutLengthUnit.Inch: return "in";
                case LayoutLengthUnit.Millimeter: return "mm";
                default: return "";
            }
        }
        /// <summary>
        /// Unit to text converter (short names)
        /// </summary>
        /// <param name="unit">GeoLengthUnit</param>
        /// <returns>several strings</returns>
        public static String UnitToString(GeoLengthUnit unit)
        {
            // Short labels for the ground units handled by Convert. Any other value yields an
            // empty string.
            switch (unit)
            {
                case GeoLengthUnit.Foot: return "ft";
                case GeoLengthUnit.Kilometer: return "km";
                case GeoLengthUnit.Meter: return "m";
                case GeoLengthUnit.Mile: return "mi";
                case GeoLengthUnit.Yard: return "yd";
                default: return "";
            }
        }
    }
}
