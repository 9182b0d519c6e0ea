/*
 * Geocodes a single record of a text import, either from a fixed-width line (geocodeFixed) or from
 * a separator-delimited line (geocodeSplit). Each method first splits the line into field texts
 * and copies the configured attribute columns in ImportColumnMatchings order, updating a running
 * per-column maximum. It then reads the key fields for the chosen mode (match value, coordinates
 * or address; one set for points, two for lines) and hands them with the attribute columns to the
 * ImportAdapter. Failed results go to the optional ErrorWriter, and, depending on SkipUnmatched,
 * SkipFormatError and MAXERRORS, into geocodeErrors plus a row of the first DataSet table. Both
 * methods share the _TextImportTooManyErrors flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;



namespace SymeLor.GeoMarketing.Gui.Wizard
{
    public partial class DataHandler
    {
        #region geocode
        /// <summary>
        /// Geocodes one fixed-width line and returns the adapter's result, or a FormatError built
        /// here when coordinates do not parse or are out of range. The Start/End wrappers are read
        /// only in the branch that needs them: match columns for Match, X/Y columns for
        /// Coordinates, city/zip/street for any other GeocodeType. columnMaxValues, geocodeErrors
        /// and ds are shared across calls and updated in place. ew may be null, in which case
        /// nothing is written to the error file.
        /// </summary>
        private LayerImportResult geocodeFixed(GeocodeType geocodeType,
                                        LayerType geocodeTargetLayerType,
                                        SourceColumnWrapper geocodeSourceStartMatchColumn,
                                        SourceColumnWrapper geocodeSourceEndMatchColumn,
                                        SourceColumnWrapper geocodeSourceStartXColumn,
                                        SourceColumnWrapper geocodeSourceStartYColumn,
                                        SourceColumnWrapper geocodeSourceEndXColumn,
                                        SourceColumnWrapper geocodeSourceEndYColumn,
                                        SourceColumnWrapper geocodeSourceStartCity,
                                        SourceColumnWrapper geocodeSourceStartZip,
                                        SourceColumnWrapper geocodeSourceStartStreet,
                                        SourceColumnWrapper geocodeSourceEndCity,
                                        SourceColumnWrapper geocodeSourceEndZip,
                                        SourceColumnWrapper geocodeSourceEndStreet,
                                        string line,
                                        char textMarker,
                                        ImportAdapter ia,
                                        DataSet ds,
                                        ArrayList geocodeErrors,
                                        SortedList columnIndices,
                                        int cutDigits,
                                        double[] columnMaxValues,
                                        ErrorWriter ew)
        {
            // Every SourceColumnIndex used below indexes columnsText without a bounds check. That
            // covers the matchings and the key-field wrappers, so each one must be lower than the
            // number of fields this split returns.
            string[] columnsText = splitLineFixed(line, textMarker, columnIndices);

            // The matching order fixes the order of the attribute values passed to GeocodeData. It
            // also fixes the order of the trailing part of each error row.
            ImportColumnMatching[] ims = ia.ImportColumnMatchings;
            object[] columns = new object[ims.Length];
            object[] matchvalues = null;
            // Each Point or Line branch below replaces this result. If the layer type is neither,
            // it stays Ok and matchvalues stays null; an Ok result is never recorded, so the null
            // array never reaches Rows.Add.
            LayerImportResult lir = new LayerImportResult(LayerImportResultType.Ok, -1, -1);

            // convert values to target column type and save max value (start-end)
            for (int i = 0; i < ims.Length; ++i)
            {
                // In the fixed-width variant, field text is taken as returned by the split, with
                // no trimming or text-marker replacement.
                columns[i] = columnsText[ims[i].SourceColumnIndex];

                // compare max value only for real external attribute columns
                if (ims[i].TargetColumnType == LayerColumnType.External)
                {
                    double t = 0;
                    // Parsing uses the current culture and ignores values that do not parse.
                    // columnMaxValues is indexed like ims and keeps a running maximum across
                    // lines; for example, values 3, 7 and 5 on three lines leave 7.
                    if (Double.TryParse((string)columns[i], out t))
                    {
                        columnMaxValues[i] = Math.Max(columnMaxValues[i], t);
                    }
                }
            }

            // check if geocode per match, per coordinates or per address (point, line)
            if (geocodeType == GeocodeType.Match)
            {// per match

                // A point needs a single match value, taken from the start match column.
                if(geocodeTargetLayerType == LayerType.PointLayer)
                {
                    // get matchvalue of line
                    string m = columnsText[geocodeSourceStartMatchColumn.SourceColumnIndex];
                    // The last cutDigits characters are dropped. For example, "12345" with
                    // cutDigits 2 gives "123", while "12" with cutDigits 2 gives "", because the
                    // remaining length is not greater than zero.
                    if (m.Length - cutDigits > 0)
                        m = m.Substring(0, m.Length - cutDigits);
                    else
                        m = "";

                    // add matchvalue to differ between matched and unmatched rows
                    matchvalues = new object[columns.Length + 1];
                    // Error rows for point matching hold one key column (the shortened match
                    // value) followed by all attribute columns.
                    matchvalues[0] = m;
                    for (int i = 0; i < columns.Length; ++i)
                    {
                        matchvalues[i+1] = columns[i];
                    }


                    // geocode line
                    lir = ia.GeocodeData(m, columns);

                    // The error writer receives every FormatError and NotFound, whatever the Skip
                    // flags and the MAXERRORS cap say; those only govern the in-memory error list
                    // below.
                    if ((lir.ResultType == LayerImportResultType.FormatError ||
                         lir.ResultType == LayerImportResultType.NotFound) && ew != null)
                    {	// write error and close file at end of geocoding
                        ew.AppendPointMatch(columns, m,  lir);
                    }
                }
                else if (geocodeTargetLayerType == LayerType.LineLayer)
                {
                    // get matchvalue of line
                    string m = columnsText[geocodeSourceStartMatchColumn.SourceColumnIndex];
                    // Start and end match values are shortened with the same cutDigits rule, each
                    // on its own.
                    if (m.Length - cutDigits > 0)
                        m = m.Substring(0, m.Length - cutDigits);
                    else
                        m = "";

                    // get matchvalue of end if line
                    string m2 = columnsText[geocodeSourceEndMatchColumn.SourceColumnIndex];
                    if (m2.Length - cutDigits > 0)
                        m2 = m2.Substring(0, m2.Length - cutDigits);
                    else
                        m2 = "";

                    // add matchvalue to differ between matched and unmatched rows
                    matchvalues = new object[columns.Length + 2];
                    // Line error rows start with two key columns, start match then end match, so
                    // the error table must have that layout.
                    matchvalues[0] = m;
                    matchvalues[1] = m2;
                    for (int i = 0; i < columns.Length; ++i)
                    {
                        matchvalues[i+2] = columns[i];
                    }

                    // geocode line
                    lir = ia.GeocodeData(m, m2, columns);

                    if ((lir.ResultType == LayerImportResultType.FormatError ||
                         lir.ResultType == LayerImportResultType.NotFound) && ew != null)
                    {	// write error and close file at end of geocoding

                        ew.AppendLineMatch(columns, m, m2, lir);
                    }
                }
            }
            else if (geocodeType == GeocodeType.Coordinates)
            {// per coordinates
                if (geocodeTargetLayerType == LayerType.PointLayer)
                {
                    // The X field text becomes the first Point component (held in lat) and Y the
                    // second (held in lon).
                    string x = columnsText[geocodeSourceStartXColumn.SourceColumnIndex];
                    string y = columnsText[geocodeSourceStartYColumn.SourceColumnIndex];

                    // Int32.MinValue lies outside both accepted ranges, so a field that fails to
                    // parse also fails the range check below and stays a FormatError.
                    int lat = Int32.MinValue;
                    int lon = Int32.MinValue;

                    // conversion for x,y if possible
                    double d = 0;
                    // The wrapper's NumberFormat controls decimal and group separators. Degrees
                    // are scaled to millionths, so "8.123456" becomes 8123456 and "-0.5" becomes
                    // -500000.
                    if (Double.TryParse(x, NumberStyles.Float, geocodeSourceStartXColumn.NumberFormat, out d))
                        lat = (int)(d * 1000000);
                    else
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 0, -1);

                    // The second field of a FormatError tells which coordinate failed: 0 for the
                    // first field, 1 for the second.
                    if (Double.TryParse(y, NumberStyles.Float, geocodeSourceStartYColumn.NumberFormat, out d))
                        lon = (int)(d * 1000000);
                    else
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 1, -1);

                    // The error row keeps the original X and Y text, not the scaled integers, so
                    // the user sees what was in the file.
                    matchvalues = new object[columns.Length + 2];
                    matchvalues[0] = x;
                    matchvalues[1] = y;
                    for (int i = 0; i < columns.Length; ++i)
                    {
                        matchvalues[i+2] = columns[i];
                    }


                    // X must lie within ±360 degrees and Y within ±90 (scaled). The range check
                    // sets the reported index even after a parse error: if both fields fail,
                    // parsing last set index 1, but lat is still MinValue, so index 0 is reported.
                    if (lat < -360000000 || lat > 360000000)
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 0, -1);
                    else if (lon < -90000000 || lon > 90000000)
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 1, -1);
                    else
                    {
                        // valid coordinates -> geocode
                        Point startPoint = new Point(lat, lon);
                        // The adapter is called only when both values are in range, so its result
                        // replaces any earlier FormatError only in that case.
                        lir = ia.GeocodeData(startPoint, columns);
                    }

                    if ((lir.ResultType == LayerImportResultType.FormatError ||
                         lir.ResultType == LayerImportResultType.NotFound) && ew != null)
                    {	// write error and close file at end of geocoding
                        // The writer gets the raw coordinate texts together with the result, which
                        // carries the failing index.
                        ew.AppendPointCoordinates(columns, x, y, lir);
                    }
                }
                else if (geocodeTargetLayerType == LayerType.LineLayer)
                {
                    // A line has four coordinate fields, mapped to FormatError indices 0 to 3 in
                    // the order start X, start Y, end X, end Y.
                    string x1 = columnsText[geocodeSourceStartXColumn.SourceColumnIndex];
                    string y1 = columnsText[geocodeSourceStartYColumn.SourceColumnIndex];
                    string x2 = columnsText[geocodeSourceEndXColumn.SourceColumnIndex];
                    string y2 = columnsText[geocodeSourceEndYColumn.SourceColumnIndex];

                    // All four begin at the out-of-range sentinel, so any field that fails to
                    // parse is caught again by the range chain.
                    int lat1 = Int32.MinValue;
                    int lon1 = Int32.MinValue;
                    int lat2 = Int32.MinValue;
                    int lon2 = Int32.MinValue;

                    // conversion for x1,y1
                    double d = 0;
                    // Each failed parse overwrites lir, so after all four only the last failing
                    // index is kept until the range chain decides.
                    if (Double.TryParse(x1, NumberStyles.Float, geocodeSourceStartXColumn.NumberFormat, out d))
                        lat1 = (int)(d * 1000000);
                    else
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 0, -1);

                    if (Double.TryParse(y1, NumberStyles.Float, geocodeSourceStartYColumn.NumberFormat, out d))
                        lon1 = (int)(d * 1000000);
                    else
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 1, -1);

                    // conversion for x2,y2
                    if (Double.TryParse(x2, NumberStyles.Float, geocodeSourceEndXColumn.NumberFormat, out d))
                        lat2 = (int)(d * 1000000);
                    else
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 2, -1);

                    if (Double.TryParse(y2, NumberStyles.Float, geocodeSourceEndYColumn.NumberFormat, out d))
                        lon2 = (int)(d * 1000000);
                    else
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 3, -1);

                    // Line error rows start with four key columns holding the raw texts x1, y1,
                    // x2, y2.
                    matchvalues = new object[columns.Length + 4];
                    matchvalues[0] = x1;
                    matchvalues[1] = y1;
                    matchvalues[2] = x2;
                    matchvalues[3] = y2;
                    for (int i = 0; i < columns.Length; ++i)
                    {
                        matchvalues[i+4] = columns[i];
                    }


                    // The else-if chain reports only the first bad coordinate in field order. For
                    // example, if start Y and end X are both bad, index 1 is reported.
                    if (lat1 < -360000000 || lat1 > 360000000)
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 0, -1);
                    else if (lon1 < -90000000 || lon1 > 90000000)
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 1, -1);
                    else if (lat2 < -360000000 || lat2 > 360000000)
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 2, -1);
                    else if (lon2 < -90000000 || lon2 > 90000000)
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 3, -1);
                    else
                    {
                        // valid coordinates -> geocode
                        Point startPoint = new Point(lat1, lon1);
                        Point endPoint = new Point(lat2, lon2);
                        // Both points must be valid before the adapter is called; there is no
                        // partial geocoding of one end.
                        lir = ia.GeocodeData(startPoint, endPoint, columns);
                    }

                    if ((lir.ResultType == LayerImportResultType.FormatError ||
                         lir.ResultType == LayerImportResultType.NotFound) && ew != null)
                    {	// write error and close file at end of geocoding
                        // The writer receives all four raw texts, even when only one of them was
                        // bad.
                        ew.AppendLineCoordinates(columns, x1, y1, x2, y2, lir);
                    }
                }
            }
            else
            {// per address
                if (geocodeTargetLayerType == LayerType.PointLayer)
                {
                    // Any GeocodeType other than Match or Coordinates takes this address path.
                    string city = columnsText[geocodeSourceStartCity.SourceColumnIndex];
                    string zip = columnsText[geocodeSourceStartZip.SourceColumnIndex];
                    string street = columnsText[geocodeSourceStartStreet.SourceColumnIndex];

                    // The error row stores street, zip, city, which is a different order from the
                    // GeocodeData arguments (zip, city, street). Keep each order where it is when
                    // editing.
                    matchvalues = new object[columns.Length + 3];
                    matchvalues[0] = street;
                    matchvalues[1] = zip;
                    matchvalues[2] = city;
                    for (int i = 0; i < columns.Length; ++i)
                    {
                        matchvalues[i+3] = columns[i];
                    }

                    // The cast requires the adapter to implement IAddressImportAdapter; otherwise
                    // it throws InvalidCastException, and no result is recorded for the line.
                    lir = ((IAddressImportAdapter)ia).GeocodeData(zip, city, street, columns);

                    if ((lir.ResultType == LayerImportResultType.FormatError ||
                         lir.ResultType == LayerImportResultType.NotFound) && ew != null)
                    {	// write error and close file at end of geocoding
                        // The writer takes the address parts in zip, city, street order, matching
                        // the geocode call.
                        ew.AppendPointAddress(columns, zip, city, street, lir);
                    }
                }
                else if (geocodeTargetLayerType == LayerType.LineLayer)
                {
                    string startcity = columnsText[geocodeSourceStartCity.SourceColumnIndex];
                    string startzip = columnsText[geocodeSourceStartZip.SourceColumnIndex];
                    string startstreet = columnsText[geocodeSourceStartStreet.SourceColumnIndex];
                    string endcity = columnsText[geocodeSourceEndCity.SourceColumnIndex];
                    string endzip = columnsText[geocodeSourceEndZip.SourceColumnIndex];
                    string endstreet = columnsText[geocodeSourceEndStreet.SourceColumnIndex];

                    // Line address error rows have six key columns: start street, zip, city, then
                    // end street, zip, city.
                    matchvalues = new object[columns.Length + 6];
                    matchvalues[0] = startstreet;
                    matchvalues[1] = startzip;
                    matchvalues[2] = startcity;
                    matchvalues[3] = endstreet;
                    matchvalues[4] = endzip;
                    matchvalues[5] = endcity;
                    for (int i = 0; i < columns.Length; ++i)
                    {
                        matchvalues[i+6] = columns[i];
                    }

                    // The start and end addresses are geocoded in one adapter call, which returns
                    // a single result for the whole line.
                    lir = ((IAddressImportAdapter)ia).GeocodeData(startzip, startcity, startstreet, endzip, endcity, endstreet, columns);

                    if (lir.ResultType == LayerImportResultType.FormatError ||
                         lir.ResultType == LayerImportResultType.NotFound)
                    {
                        if (ew != null)
                        {	// write error and close file at end of geocoding
                            // The nested null check has the same effect as the combined condition
                            // used in the other branches.
                            ew.AppendLineAddress(columns, startzip, startcity, startstreet, endzip, endcity, endstreet, lir);
                        }
                    }
                }
            }

            // record errors
            if ((lir.ResultType == LayerImportResultType.NotFound && !SkipUnmatched) ||
                 (lir.ResultType == LayerImportResultType.FormatError && !SkipFormatError))
            {
                // The list holds at most MAXERRORS entries. Each result in geocodeErrors has
                // exactly one matching row added to ds.Tables[0] in the same step, so list index
                // and row index stay aligned.
                if (geocodeErrors.Count < MAXERRORS)
                {
                    geocodeErrors.Add(lir);
                    // The row layout depends on the branch taken (1, 2, 3, 4 or 6 key columns
                    // followed by the attributes), so the first table must have been built for the
                    // same mode and layer type.
                    ds.Tables[0].Rows.Add(matchvalues);
                    // The flag describes only the latest recordable error: a later error that
                    // still fits under the cap sets it back to false.
                    _TextImportTooManyErrors = false;
                }
                else
                {
                    // Once the cap is reached, further errors are neither listed nor added as
                    // rows, but the error writer above still received them.
                    _TextImportTooManyErrors = true;
                }
            }

            // Callers get the result even when it was not recorded, so they can count or react to
            // skipped failures.
            return lir;
        }



        /// <summary>
        /// Geocodes one separator-delimited line with the same modes, error handling and row
        /// layouts as the fixed-width variant. Unlike that variant, it treats a source index beyond
        /// the fields of the line as an empty value. textmarker is used both by the split and to
        /// clean attribute values.
        /// </summary>
        private LayerImportResult geocodeSplit(GeocodeType geocodeType,
                                        LayerType geocodeTargetLayerType,
                                        SourceColumnWrapper geocodeSourceStartMatchColumn,
                                        SourceColumnWrapper geocodeSourceEndMatchColumn,
                                        SourceColumnWrapper geocodeSourceStartXColumn,
                                        SourceColumnWrapper geocodeSourceStartYColumn,
                                        SourceColumnWrapper geocodeSourceEndXColumn,
                                        SourceColumnWrapper geocodeSourceEndYColumn,
                                        SourceColumnWrapper geocodeSourceStartCity,
                                        SourceColumnWrapper geocodeSourceStartZip,
                                        SourceColumnWrapper geocodeSourceStartStreet,
                                        SourceColumnWrapper geocodeSourceEndCity,
                                        SourceColumnWrapper geocodeSourceEndZip,
                                        SourceColumnWrapper geocodeSourceEndStreet,
                                        string line,
                                        char separator,
                                        char textmarker,
                                        ImportAdapter ia,
                                        DataSet ds,
                                        ArrayList geocodeErrors,
                                        int cutDigits,
                                        double[] columnMaxValues,
                                        ErrorWriter ew)
        {

            // The matchings, the result and the matchvalues array are prepared before splitting,
            // exactly as in the fixed-width path.
            ImportColumnMatching[] ims = ia.ImportColumnMatchings;
            object[] columns = new object[ims.Length];
            object[] matchvalues = null;
            LayerImportResult lir = new LayerImportResult(LayerImportResultType.Ok, -1, -1);


            // A line may have fewer fields than the configuration expects, for example a short
            // last record. Each read below is guarded against that.
            string[] columnsText = splitLine(line, separator, textmarker);
            // convert values to target column type and save max value (start-end)
            for (int i = 0; i < ims.Length; ++i)
            {
                // For example, with 5 fields, a matching with SourceColumnIndex 7 gets "" instead
                // of throwing.
                if (ims[i].SourceColumnIndex < columnsText.Length)
                {
                    string item = columnsText[ims[i].SourceColumnIndex];
                    // Any text-marker character still in the field becomes a space and is then
                    // trimmed off. This cleaning applies only to attribute columns, not to the key
                    // fields read further down.
                    item = item.Replace(textmarker.ToString(), " ");

                    columns[i] = item.Trim();

                }
                else
                {// missing column
                    // An empty string still counts as a value, so every position of columns is
                    // filled before it is passed on.
                    columns[i] = "";
                }

                // compare max value only for real external attribute columns
                if (ims[i].TargetColumnType == LayerColumnType.External)
                {
                    double t = 0;
                    if (Double.TryParse((string)columns[i], out t))
                    {
                        columnMaxValues[i] = Math.Max(columnMaxValues[i], t);
                    }
                }
            }

            // check if geocode per match, per coordinates or per address (point, line)
            if (geocodeType == GeocodeType.Match)
            {// per match

                if (geocodeTargetLayerType == LayerType.PointLayer)
                {
                    // get matchvalue of line
                    string m = "";
                    // The match value is read from the raw split text without the marker
                    // replacement and trimming applied to attributes. A missing field gives "",
                    // which the cutDigits rule keeps as "".
                    if (geocodeSourceStartMatchColumn.SourceColumnIndex < columnsText.Length)
                        m = columnsText[geocodeSourceStartMatchColumn.SourceColumnIndex];
                    if (m.Length - cutDigits > 0)
                        m = m.Substring(0, m.Length - cutDigits);
                    else
                        m = "";

                    // add matchvalue to differ between matched and unmatched rows
                    matchvalues = new object[columns.Length + 1];
                    matchvalues[0] = m;
                    for (int i = 0; i < columns.Length; ++i)
                    {
                        matchvalues[i + 1] = columns[i];
                    }
                

                    // geocode line
                    lir = ia.GeocodeData(m, columns);

                    if ((lir.ResultType == LayerImportResultType.FormatError ||
                         lir.ResultType == LayerImportResultType.NotFound) && ew != null)
                    {	// write error and close file at end of geocoding
                        ew.AppendPointMatch(columns, m, lir);
                    }
                }
                else if (geocodeTargetLayerType == LayerType.LineLayer)
                {
                    // get matchvalue of line
                    string m = "";
                    // Each end reads its own match column with its own bounds check, so a missing
                    // end column gives an empty end value while the start value stays usable.
                    if (geocodeSourceStartMatchColumn.SourceColumnIndex < columnsText.Length)
                        m = columnsText[geocodeSourceStartMatchColumn.SourceColumnIndex];
                    if (m.Length - cutDigits > 0)
                        m = m.Substring(0, m.Length - cutDigits);
                    else
                        m = "";

                    // get matchvalue of end if line
                    string m2 = "";
                    if (geocodeSourceEndMatchColumn.SourceColumnIndex < columnsText.Length)
                        m2 = columnsText[geocodeSourceEndMatchColumn.SourceColumnIndex];
                    if (m2.Length - cutDigits > 0)
                        m2 = m2.Substring(0, m2.Length - cutDigits);
                    else
                        m2 = "";

                    // add matchvalue to differ between matched and unmatched rows
                    matchvalues = new object[columns.Length + 2];
                    matchvalues[0] = m;
                    matchvalues[1] = m2;
                    for (int i = 0; i < columns.Length; ++i)
                    {
                        matchvalues[i + 2] = columns[i];
                    }

                    // geocode line
                    lir = ia.GeocodeData(m, m2, columns);

                    if ((lir.ResultType == LayerImportResultType.FormatError ||
                         lir.ResultType == LayerImportResultType.NotFound) && ew != null)
                    {	// write error and close file at end of geocoding

                        ew.AppendLineMatch(columns, m, m2, lir);
                    }
                }
            }
            else
            if (geocodeType == GeocodeType.Coordinates)
            {// per coordinates
                if (geocodeTargetLayerType == LayerType.PointLayer)
                {
                    // A missing X or Y field leaves "", which fails TryParse and so becomes a
                    // FormatError for that index.
                    string x = "";
                    string y = "";
                    if (geocodeSourceStartXColumn.SourceColumnIndex < columnsText.Length)
                    {
                        x = columnsText[geocodeSourceStartXColumn.SourceColumnIndex];
                    }

                    if (geocodeSourceStartYColumn.SourceColumnIndex < columnsText.Length)
                    {
                        y = columnsText[geocodeSourceStartYColumn.SourceColumnIndex];
                    }

                    int lat = Int32.MinValue;
                    int lon = Int32.MinValue;

                    // conversion for x,y if possible
                    double d = 0;
                    // Scaling and sentinel handling match the fixed-width path; for example,
                    // "48.1" becomes 48100000.
                    if (Double.TryParse(x, NumberStyles.Float, geocodeSourceStartXColumn.NumberFormat, out d))
                        lat = (int)(d * 1000000);
                    else
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 0, -1);

                    if (Double.TryParse(y, NumberStyles.Float, geocodeSourceStartYColumn.NumberFormat, out d))
                        lon = (int)(d * 1000000);
                    else
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 1, -1);

                    // Here the error row is built after parsing, but parsing does not change x or
                    // y, so the row holds the raw text either way.
                    matchvalues = new object[columns.Length + 2];
                    matchvalues[0] = x;
                    matchvalues[1] = y;
                    for (int i = 0; i < columns.Length; ++i)
                    {
                        matchvalues[i + 2] = columns[i];
                    }


                    // As above, the first out-of-range value in X, Y order decides the reported
                    // index, including values that failed to parse.
                    if (lat < -360000000 || lat > 360000000)
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 0, -1);
                    else if (lon < -90000000 || lon > 90000000)
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 1, -1);
                    else
                    {
                        // valid coordinates -> geocode
                        Point startPoint = new Point(lat, lon);
                        lir = ia.GeocodeData(startPoint, columns);
                    }

                    if ((lir.ResultType == LayerImportResultType.FormatError ||
                         lir.ResultType == LayerImportResultType.NotFound) && ew != null)
                    {	// write error and close file at end of geocoding
                        ew.AppendPointCoordinates(columns, x, y, lir);
                    }
                }
                else if (geocodeTargetLayerType == LayerType.LineLayer)
                {
                    // Each of the four coordinate texts has its own bounds check and defaults to
                    // "" when the field is missing.
                    string x1 = "";
                    string y1 = "";
                    string x2 = "";
                    string y2 = "";
                    if (geocodeSourceStartXColumn.SourceColumnIndex < columnsText.Length)
                    {
                        x1 = columnsText[geocodeSourceStartXColumn.SourceColumnIndex];
                    }
                    if (geocodeSourceStartYColumn.SourceColumnIndex < columnsText.Length)
                    {
                        y1 = columnsText[geocodeSourceStartYColumn.SourceColumnIndex];
                    }
                    if (geocodeSourceEndXColumn.SourceColumnIndex < columnsText.Length)
                    {
                        x2 = columnsText[geocodeSourceEndXColumn.SourceColumnIndex];
                    }
                    if (geocodeSourceEndYColumn.SourceColumnIndex < columnsText.Length)
                    {
                        y2 = columnsText[geocodeSourceEndYColumn.SourceColumnIndex];
                    }

                    // Building the error row before parsing gives the same row as in the
                    // fixed-width path, because only the raw texts go into it.
                    matchvalues = new object[columns.Length + 4];
                    matchvalues[0] = x1;
                    matchvalues[1] = y1;
                    matchvalues[2] = x2;
                    matchvalues[3] = y2;
                    for (int i = 0; i < columns.Length; ++i)
                    {
                        matchvalues[i + 4] = columns[i];
                    }


                    int lat1 = Int32.MinValue;
                    int lon1 = Int32.MinValue;
                    int lat2 = Int32.MinValue;
                    int lon2 = Int32.MinValue;

                    // conversion for x1,y1
                    double d = 0;
                    if (Double.TryParse(x1, NumberStyles.Float, geocodeSourceStartXColumn.NumberFormat, out d))
                        lat1 = (int)(d * 1000000);
                    else
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 0, -1);

                    if (Double.TryParse(y1, NumberStyles.Float, geocodeSourceStartYColumn.NumberFormat, out d))
                        lon1 = (int)(d * 1000000);
                    else
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 1, -1);

                    // conversion for x2,y2
                    if (Double.TryParse(x2, NumberStyles.Float, geocodeSourceEndXColumn.NumberFormat, out d))
                        lat2 = (int)(d * 1000000);
                    else
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 2, -1);

                    if (Double.TryParse(y2, NumberStyles.Float, geocodeSourceEndYColumn.NumberFormat, out d))
                        lon2 = (int)(d * 1000000);
                    else
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 3, -1);

                    // The range chain replaces any parse-time index with the first failing
                    // coordinate in the order start X, start Y, end X, end Y.
                    if (lat1 < -360000000 || lat1 > 360000000)
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 0, -1);
                    else if (lon1 < -90000000 || lon1 > 90000000)
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 1, -1);
                    else if (lat2 < -360000000 || lat2 > 360000000)
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 2, -1);
                    else if (lon2 < -90000000 || lon2 > 90000000)
                        lir = new LayerImportResult(LayerImportResultType.FormatError, 3, -1);
                    else
                    {
                        // valid coordinates -> geocode
                        Point startPoint = new Point(lat1, lon1);
                        Point endPoint = new Point(lat2, lon2);
                        lir = ia.GeocodeData(startPoint, endPoint, columns);
                    }

                    if ((lir.ResultType == LayerImportResultType.FormatError ||
                         lir.ResultType == LayerImportResultType.NotFound) && ew != null)
                    {	// write error and close file at end of geocoding
                        ew.AppendLineCoordinates(columns, x1, y1, x2, y2, lir);
                    }
                }
            }
            else
            {// per address
                if(geocodeTargetLayerType == LayerType.PointLayer)
                {
                    // Missing address fields stay "" and are still passed to the adapter; the
                    // adapter's result decides whether that counts as NotFound or FormatError.
                    string city = "";
                    string zip = "";
                    string street = "";
                    if (geocodeSourceStartCity.SourceColumnIndex < columnsText.Length)
                    {
                        city = columnsText[geocodeSourceStartCity.SourceColumnIndex];
                    }

                    if (geocodeSourceStartZip.SourceColumnIndex < columnsText.Length)
                    {
                        zip = columnsText[geocodeSourceStartZip.SourceColumnIndex];
                    }

                    if (geocodeSourceStartStreet.SourceColumnIndex < columnsText.Length)
                    {
                        street = columnsText[geocodeSourceStartStreet.SourceColumnIndex];
                    }
                    
                    // The error-row order (street, zip, city) again differs from the call order
                    // below.
                    matchvalues = new object[columns.Length + 3];
                    matchvalues[0] = street;
                    matchvalues[1] = zip;
                    matchvalues[2] = city;
                    for (int i = 0; i < columns.Length; ++i)
                    {
                        matchvalues[i + 3] = columns[i];
                    }

                    // The same IAddressImportAdapter cast as in the fixed-width path; an adapter
                    // without that interface throws here.
                    lir = ((IAddressImportAdapter)ia).GeocodeData(zip, city, street, columns);

                    if ((lir.ResultType == LayerImportResultType.FormatError ||
                         lir.ResultType == LayerImportResultType.NotFound) && ew != null)
                    {	// write error and close file at end of geocoding
                        ew.AppendPointAddress(columns, zip, city, street, lir);
                    }
                }
                else if (geocodeTargetLayerType == LayerType.LineLayer)
                {
                    string startcity = "";
                    string startzip = "";
                    string startstreet = "";
                    string endcity = "";
                    string endzip = "";
                    string endstreet = "";
                    if (geocodeSourceStartCity.SourceColumnIndex < columnsText.Length)
                    {
                        startcity = columnsText[geocodeSourceStartCity.SourceColumnIndex];
                    }
                    if (geocodeSourceStartZip.SourceColumnIndex < columnsText.Length)
                    {
                        startzip = columnsText[geocodeSourceStartZip.SourceColumnIndex];
                    }
                    if (geocodeSourceStartStreet.SourceColumnIndex < columnsText.Length)
                    {
                        startstreet = columnsText[geocodeSourceStartStreet.SourceColumnIndex];
                    }
                    if (geocodeSourceEndCity.SourceColumnIndex < columnsText.Length)
                    {
                        endcity = columnsText[geocodeSourceEndCity.SourceColumnIndex];
                    }
                    if (geocodeSourceEndZip.SourceColumnIndex < columnsText.Length)
                    {
                        endzip = columnsText[geocodeSourceEndZip.SourceColumnIndex];
                    }
                    if (geocodeSourceEndStreet.SourceColumnIndex < columnsText.Length)
                    {
                        endstreet = columnsText[geocodeSourceEndStreet.SourceColumnIndex];
                    }


                    matchvalues = new object[columns.Length + 6];
                    matchvalues[0] = startstreet;
                    matchvalues[1] = startzip;
                    matchvalues[2] = startcity;
                    matchvalues[3] = endstreet;
                    matchvalues[4] = endzip;
                    matchvalues[5] = endcity;
                    for (int i = 0; i < columns.Length; ++i)
                    {
                        matchvalues[i + 6] = columns[i];
                    }

                    // The six address parts go to the adapter as zip, city, street for the start,
                    // then the same for the end.
                    lir = ((IAddressImportAdapter)ia).GeocodeData(startzip, startcity, startstreet, endzip, endcity, endstreet, columns);

                    if (lir.ResultType == LayerImportResultType.FormatError ||
                         lir.ResultType == LayerImportResultType.NotFound)
                    {
                        if (ew != null)
                        {	// write error and close file at end of geocoding
                            ew.AppendLineAddress(columns, startzip, startcity, startstreet, endzip, endcity, endstreet, lir);
                        }
                    }
                }
            }

                // record errors
            if ((lir.ResultType == LayerImportResultType.NotFound && !SkipUnmatched) ||
                 (lir.ResultType == LayerImportResultType.FormatError && !SkipFormatError))
            {
                // The same cap and flag rules as in the fixed-width path. Both methods share
                // geocodeErrors and _TextImportTooManyErrors, so the cap counts errors from either
                // kind of line.
                if (geocodeErrors.Count < MAXERRORS)
                {
                    geocodeErrors.Add(lir);
                    ds.Tables[0].Rows.Add(matchvalues);
                    _TextImportTooManyErrors = false;
                }
                else
                {
                    _TextImportTooManyErrors = true;
                }
            }

            // Returns the final result whether or not it was recorded as an error.
            return lir;
        }
        #endregion
    }
}
