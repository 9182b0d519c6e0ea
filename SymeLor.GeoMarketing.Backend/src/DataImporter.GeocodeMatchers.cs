/*
 * Three matchers turn one source row into a point and find the polygons in the importer's target
 * layer that contain it. AddressMatcher geocodes postcode, city and street with several geocoders
 * and keeps the best result that meets both quality thresholds; LatLongMatcher reads latitude and
 * longitude and scales them to millionths of a degree; IPMatcher asks IP geocoders in order. In
 * each matcher the constructor checks the column indices against the importer's source schema.
 * GetTargetIndices calls GetGeometry, then tests candidate objects by bounding box and by
 * point-in-polygon. InitUpdateGC must run before UpdatePreGCCheckConfig returns anything other
 * than null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SymeLor.GeoMarketing.Backend.Geocoder;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System.IO;
using SymeLor.GeoMarketing.Compatibility;
using System.Xml.Serialization;
using System.Drawing;

namespace SymeLor.GeoMarketing.Backend
{
    internal partial class DataImporter : IDataImporter, IDisposable
    {

        /// <summary>
        /// Komponente für zeichenweise strukturiertes Geocoding.
        /// </summary>
        public class AddressMatcher : IMatcher
        {
            /// <summary>
            /// Owning importer; every member reads its source schema, target columns or target
            /// layer.
            /// </summary>
            private DataImporter _importer;
            /// <summary>
            /// Concrete geocoders in caller order, which decides ties in GetGeometry; stored only
            /// after every supplied geocoder passed the disposed check.
            /// </summary>
            private Geocoder.Geocoder[] _geocoders;
            /// <summary>
            /// Source column positions of postcode, city and street, each checked by the
            /// constructor to lie in [0, schema length).
            /// </summary>
            private int _postcodeIndex, _cityIndex, _streetIndex;
            /// <summary>
            /// Minimum city and street quality a geocode result must reach before its address
            /// quality is compared at all.
            /// </summary>
            private int _minCityQuality, _minStreetQuality;
            /// <summary>
            /// Stays null until InitUpdateGC finds a target column for every source column.
            /// </summary>
            private MatchColumnConfiguration[] _updateConfigs;

            /// <summary>
            /// Initialisiert den AddressMatcher.
            /// </summary>
            /// <param name="geocoders">Zuzuordnende Geokodierer-Komponenten.</param>
            /// <param name="postCodeColIdx">Index der Postleitzahlen-Spalte.</param>
            /// <param name="cityColIdx">Index der Stadtnamen-Spalte.</param>
            /// <param name="streetColIdx">Index der Straßennamen-Spalte.</param>
            /// <param name="importer">Verwendeter <see cref="DataImporter"/>.</param>
            /// <param name="minCityQuality">Mindest-Güte des Stadtnamens.</param>
            /// <param name="minStreetQuality">Mindest-Güte des Straßennamens.</param>
            public AddressMatcher(IGeocoder[] geocoders, int postCodeColIdx, int cityColIdx, int streetColIdx, DataImporter importer, int minCityQuality, int minStreetQuality)
            {
                // Null or empty arrays are rejected, so GetGeometry always has at least one
                // geocoder to ask.
                if (geocoders == null)
                    throw new InvalidOperationException();
                if (geocoders.Length == 0)
                    throw new InvalidOperationException();
                // Assigned before the range checks because they read the source schema through it.
                this._importer = importer;
                
                // Valid indices run from 0 to schema length minus one; with five source columns,
                // an index of 5 or -1 throws.
                if (postCodeColIdx < 0 || postCodeColIdx >= this._importer._sourceSchema.Length)
                    throw new InvalidOperationException();
                this._postcodeIndex = postCodeColIdx;

                if (cityColIdx < 0 || cityColIdx >= this._importer._sourceSchema.Length)
                    throw new InvalidOperationException();
                this._cityIndex = cityColIdx;

                if (streetColIdx < 0 || streetColIdx >= this._importer._sourceSchema.Length)
                    throw new InvalidOperationException();
                this._streetIndex = streetColIdx;

                // All geocoders are checked before any is copied, so one disposed geocoder
                // anywhere in the array aborts construction before the array field is set; an
                // IGeocoder of another type fails the cast with InvalidCastException.
                foreach (IGeocoder _geocoder in geocoders)
                {
                    Geocoder.Geocoder gc = (Geocoder.Geocoder)_geocoder;
                    if (gc.Disposed)
                        throw new InvalidOperationException();
                }
                // A new array is built, so later changes to the caller's array do not change the
                // geocoders this matcher uses.
                this._geocoders = new Geocoder.Geocoder[geocoders.Length];
                for (int i = 0; i < geocoders.Length; i++)
                    this._geocoders[i] = (Geocoder.Geocoder)geocoders[i];
                this._minCityQuality = minCityQuality;
                this._minStreetQuality = minStreetQuality;
            }

            public void Dispose() { }

            /// <summary>
            /// Erstellt die Konfiguration zur Lauzeit.
            /// </summary>
            public void InitUpdateGC()
            {
                // Cleared first, so a run that stops early leaves null instead of configurations
                // from an earlier call.
                this._updateConfigs = null;
                List<MatchColumnConfiguration> configs;
                configs = new List<MatchColumnConfiguration>();


                IColumn tc;
                MatchColumnConfiguration mcfg;
                // Walks postcode, city and street in that order, and the resulting array keeps the
                // same order.
                foreach (int columnIndex in this.SourceColumnIndices)
                {
                    tc = null;
                    foreach (TargetColumnConfiguration t in this._importer.TargetColumns)
                    {
                        // Only the first target column fed from this source column is used; the
                        // break skips any others.
                        if (t.SourceColumnIndex == columnIndex)
                        {
                            tc = t.TargetColumn;
                            mcfg = new MatchColumnConfiguration();
                            mcfg.LayerColumn = tc;
                            // Address parts are compared as text, exactly, with nothing trimmed
                            // and no additional matchings.
                            mcfg.CompareAsText = true;
                            mcfg.MatchType = ImportMatchType.Exact;
                            mcfg.SourceColumnIndex = columnIndex;
                            mcfg.TrimmedCharacters = 0;
                            mcfg.UseAdditionalMatchings = false;
                            configs.Add(mcfg);
                            break;
                        }
                    }
                    // A source column with no target column ends the method with _updateConfigs
                    // still null, and configurations already built for earlier columns are
                    // dropped.
                    if (tc == null)
                        return;
                }
                this._updateConfigs = configs.ToArray();
            }

            /// <summary>
            /// Konfiguration der Match-Spalten
            /// </summary>
            public MatchColumnConfiguration[] UpdatePreGCCheckConfig
            {
                get
                {
                    return this._updateConfigs;
                }
            }

            /// <summary>
            /// indices der zugeordneten Spalten
            /// </summary>
            public IEnumerable<int> SourceColumnIndices
            {
                get
                {
                    // This fixed order of postcode, city and street is the order InitUpdateGC
                    // uses.
                    yield return this._postcodeIndex;
                    yield return this._cityIndex;
                    yield return this._streetIndex;
                }
            }

            /// <summary>
            /// Liefert die auf die übergebene Zeile passenden Indizes in der Ziel-Komponente.
            /// </summary>
            public IEnumerable<KeyValuePair<int, bool>> GetTargetIndices(int rowIndex, object[] row, ImportMatchType? matchTypeOverride)
            {
                // Other layer types have no polygons to test, so they yield nothing.
                if (this._importer._targetLayer.Type != LayerType.GeoLayer)
                    yield break;
                // Starting with null result and geocoder makes GetGeometry geocode afresh instead
                // of taking its cached-result shortcut.
                GeocodeResult? gcr = null;
                Geocoder.Geocoder gc = null;
                bool autoCorrected = false;
                // Because this method is an iterator, geocoding runs only when enumeration begins,
                // and again each time the sequence is enumerated.
                Point? point = this.GetGeometry(row, ref gcr, ref gc, matchTypeOverride, ref autoCorrected);
                if (!point.HasValue)
                    yield break;

                // A zero-size box at the point asks the layer for objects whose bounds overlap it,
                // which narrows the candidates before the exact polygon test.
                int[] unsortedIndices = this._importer._targetLayer.GetOverlappingUnsortedIndices_Impl(new BoundingBox(point.Value.X, point.Value.Y, point.Value.X, point.Value.Y));
                for (int i = 0; i < unsortedIndices.Length; i++)
                {
                    int unsortedIndex = unsortedIndices[i];
                    IGeoObject go = this._importer._targetLayer.GetGeoObject_Unsorted_Impl(unsortedIndex);
                    // Overlapping bounds do not prove containment, so each candidate's coordinates
                    // are tested. Only containing objects are yielded, with their unsorted index
                    // turned into the sorted index, paired with autoCorrected, which none of the
                    // GetGeometry methods here changes from false.
                    if (GeometryTools.PointInPolygon(point.Value, go.GetCoords()))
                        yield return new KeyValuePair<int, bool>(this._importer._targetLayer.UnsortedIndexToSortedIndex_Impl(unsortedIndex), autoCorrected);
                }
            }

            /// <summary>
            /// Liefert den passenden Zielindex für den übergebenen CompareValue.
            /// </summary>
            public int FindBestMatch(object compareValue, ImportMatchType imt)
            {
                return -1;
            }

            /// <summary>
            /// Liefert die Geokodiergeometrie mit der höchsten Güte. Sofern die möglichen Geokodierer sich technisch unterscheiden liefern sie die darauf verwendete Geokodierkomponente.
            /// </summary>
            public Point? GetGeometry(object[] row, ref GeocodeResult? gcr, ref Geocoder.Geocoder gc, ImportMatchType? matchTypeOverride, ref bool autoCorrected)
            {
                // When the caller passes both a geocoder and a result from an earlier call, that
                // result's position is returned without geocoding again.
                if ((gc != null) && gcr != null)
                    return gcr.Value.GeoPosition;
                // Otherwise both outputs are reset, so a failed lookup hands nulls back to the
                // caller.
                gcr = null;
                gc = null;

                // Each address part is converted to a string before it goes to the geocoders.
                string pc = Column.ConvertToColumnType_TypeSafe(row[this._postcodeIndex], ColumnType.String, this._importer._sourceSchema[this._postcodeIndex].NumberFormat, false).ToString();
                string c = Column.ConvertToColumnType_TypeSafe(row[this._cityIndex], ColumnType.String, this._importer._sourceSchema[this._postcodeIndex].NumberFormat, false).ToString();
                string s = Column.ConvertToColumnType_TypeSafe(row[this._streetIndex], ColumnType.String, this._importer._sourceSchema[this._postcodeIndex].NumberFormat, false).ToString();

                // The empty result is the baseline; a candidate must beat its address quality to
                // be kept.
                GeocodeResult bestResult = GeocodeResult.CreateEmpty();
                Geocoder.Geocoder bestGc = null;
                // Every geocoder is asked; the loop does not stop at the first usable result.
                foreach (Geocoder.Geocoder nextGc in this._geocoders)
                {
                    GeocodeResult nextResult;
                    nextResult = nextGc.Geocode(pc, c, s);
                    // Both thresholds must be met. With minimum city 50 and street 30, a result
                    // with city 60 and street 20 is dropped whatever its address quality. Among
                    // the remaining results only a strictly higher address quality replaces the
                    // best, so on a tie the earlier geocoder in the array wins.
                    if (nextResult.CityQuality >= this._minCityQuality && nextResult.StreetQuality >= this._minStreetQuality)
                        if (nextResult.AddressQuality > bestResult.AddressQuality)
                        {
                            bestResult = nextResult;
                            bestGc = nextGc;
                        }
                }

                // A best address quality of 0 means no accepted result, so no point is returned
                // and both outputs stay null.
                if (bestResult.AddressQuality == 0)
                    return null;

                // Outputs are filled only on success; passed back in, they trigger the shortcut at
                // the top of this method.
                gcr = bestResult;
                gc = bestGc;

                return (bestResult.GeoPosition);
            }

            /// <summary>
            /// Verbucht die auf der <i>keyColIndex</i>-te Spalte bezogenen Fehler in einen die <i>index</i>-te Zeile umfassenden Sammelbehälter, markiert als Matching-Fehler.
            /// </summary>
            public void StoreMatchError(int index, object[] record)
            {
                // The matcher's position in the importer is passed with each stored error.
                int corr_o = this._importer.GetMatcherIndex(this);

                // All three address columns get an error, one per column, whatever the reason the
                // row failed.
                this._importer.StoreError(ErrorDescription.ErrorType.MatchErrorPostcode, index, this._postcodeIndex, corr_o);
                this._importer.StoreError(ErrorDescription.ErrorType.MatchErrorCity, index, this._cityIndex, corr_o);
                this._importer.StoreError(ErrorDescription.ErrorType.MatchErrorStreet, index, this._streetIndex, corr_o);
            }
        }

        /// <summary>
        /// Komponente für Breiten- und Längengradbasiertes Geocoding.
        /// </summary>
        public class LatLongMatcher : IMatcher
        {
            /// <summary>
            /// Owning importer; its source schema bounds the indices and its target layer is
            /// searched.
            /// </summary>
            private DataImporter _importer;
            /// <summary>
            /// Source column positions of latitude and longitude, range-checked in the constructor.
            /// </summary>
            private int _latitudeIndex, _longitudeIndex;

            /// <summary>
            /// Initialisiert den LatLongMatcher.
            /// </summary>
            /// <param name="latColIdx">Index der Breitengrad-Spalte.</param>
            /// <param name="longColIdx">Index der Längengrad-Spalte.</param>
            /// <param name="importer">Verwendeter <see cref="DataImporter"/>.</param>
            public LatLongMatcher(int latColIdx, int longColIdx, DataImporter importer)
            {
                // Assigned before the range checks because they read the importer's source schema.
                this._importer = importer;

                // Same bound as the other matchers: index from 0 to schema length minus one,
                // otherwise InvalidOperationException.
                if (latColIdx < 0 || latColIdx >= this._importer._sourceSchema.Length)
                    throw new InvalidOperationException();
                this._latitudeIndex = latColIdx;

                if (longColIdx < 0 || longColIdx >= this._importer._sourceSchema.Length)
                    throw new InvalidOperationException();
                this._longitudeIndex = longColIdx;
            }

            public void Dispose() { }

            public void InitUpdateGC()
            {
                // Same procedure as AddressMatcher.InitUpdateGC: null unless every coordinate
                // column has a target column.
                this._updateConfigs = null;
                List<MatchColumnConfiguration> configs;
                configs = new List<MatchColumnConfiguration>();


                IColumn tc;
                MatchColumnConfiguration mcfg;
                foreach (int columnIndex in this.SourceColumnIndices)
                {
                    tc = null;
                    foreach (TargetColumnConfiguration t in this._importer.TargetColumns)
                    {
                        if (t.SourceColumnIndex == columnIndex)
                        {
                            tc = t.TargetColumn;
                            mcfg = new MatchColumnConfiguration();
                            mcfg.LayerColumn = tc;
                            // Coordinates are compared as values rather than as text, unlike the
                            // address and IP matchers.
                            mcfg.CompareAsText = false;
                            mcfg.MatchType = ImportMatchType.Exact;
                            mcfg.SourceColumnIndex = columnIndex;
                            mcfg.TrimmedCharacters = 0;
                            mcfg.UseAdditionalMatchings = false;
                            configs.Add(mcfg);
                            break;
                        }
                    }
                    if (tc == null)
                        return;
                }
                this._updateConfigs = configs.ToArray();
            }

            /// <summary>
            /// Konfiguration der Match-Spalten
            /// </summary>
            MatchColumnConfiguration[] _updateConfigs;
            /// <summary>
            /// Returns null until InitUpdateGC has completed for all coordinate columns.
            /// </summary>
            public MatchColumnConfiguration[] UpdatePreGCCheckConfig
            {
                get
                {
                    return this._updateConfigs;
                }
            }

            /// <summary>
            /// indices der zugeordneten Spalten
            /// </summary>
            public IEnumerable<int> SourceColumnIndices
            {
                get
                {
                    // Latitude first, then longitude; InitUpdateGC builds its array in this order.
                    yield return this._latitudeIndex;
                    yield return this._longitudeIndex;
                }
            }

            /// <summary>
            /// Liefert die auf die übergebene Zeile passenden Layer-Indizes.
            /// </summary>
            public IEnumerable<KeyValuePair<int, bool>> GetTargetIndices(int rowIndex, object[] row, ImportMatchType? matchTypeOverride)
            {
                // Only geo layers are searched; other layer types yield nothing.
                if (this._importer._targetLayer.Type != LayerType.GeoLayer)
                    yield break;
                GeocodeResult? gcr = null;
                Geocoder.Geocoder gc = null;
                bool autoCorrected = false;
                // Runs lazily, when enumeration begins, as this method is an iterator.
                Point? point = this.GetGeometry(row, ref gcr, ref gc, matchTypeOverride, ref autoCorrected);
                if (!point.HasValue)
                    yield break;

                // The zero-size box around the point gives candidates by bounds; the loop then
                // keeps only objects whose polygon contains the point.
                int[] unsortedIndices = this._importer._targetLayer.GetOverlappingUnsortedIndices_Impl(new BoundingBox(point.Value.X, point.Value.Y, point.Value.X, point.Value.Y));
                for (int i = 0; i < unsortedIndices.Length; i++)
                {
                    int unsortedIndex = unsortedIndices[i];
                    IGeoObject go = this._importer._targetLayer.GetGeoObject_Unsorted_Impl(unsortedIndex);
                    if (GeometryTools.PointInPolygon(point.Value, go.GetCoords()))
                        yield return new KeyValuePair<int, bool>(this._importer._targetLayer.UnsortedIndexToSortedIndex_Impl(unsortedIndex), autoCorrected);
                }
            }

            /// <summary>
            /// Liefert den passenden Zielindex für den übergebenen CompareValue.
            /// </summary>
            public int FindBestMatch(object compareValue, ImportMatchType imt)
            {
                return -1;
            }

            /// <summary>
            /// Liefert die aus Breiten- und Längengrad der Zeile gebildete Geometrie.
            /// </summary>
            public Point? GetGeometry(object[] row, ref GeocodeResult? gcr, ref Geocoder.Geocoder gc, ImportMatchType? matchTypeOverride, ref bool autoCorrected)
            {
                // Coordinates come straight from the row, so no geocode result or geocoder is ever
                // returned.
                gcr = null;
                gc = null;

                object latO, longO;
                // A null or DBNull conversion result ends the method with no point, before
                // longitude is read.
                latO = Column.ConvertToColumnType_TypeSafe(row[this._latitudeIndex], ColumnType.Double, this._importer._sourceSchema[this._latitudeIndex].NumberFormat, true);
                if ((latO == null) || Convert.IsDBNull(latO))
                    return null;

                // Longitude is converted with its own column's number format.
                longO = Column.ConvertToColumnType_TypeSafe(row[this._longitudeIndex], ColumnType.Double, this._importer._sourceSchema[this._longitudeIndex].NumberFormat, true);
                if ((longO == null) || Convert.IsDBNull(longO))
                    return null;


                double lat, lon;

                // Non-null results of the double conversion are unboxed directly.
                lat = (double)latO;

                // Latitude must lie in [-90, 90]; 90.5 gives no point.
                if ((lat < -90) || (lat > 90))
                    return null;

                lon = (double)longO;
                // Longitude must lie in [-180, 180]; the bounds themselves are accepted.
                if ((lon < -180) || (lon > 180))
                    return null;

                // Scaled to millionths of a degree and rounded, longitude as X and latitude as Y:
                // lat 48.137154 and lon 11.576124 give Point(11576124, 48137154). The range checks
                // keep values within ±180,000,000, inside int range.
                return new Point((int)Math.Round(lon * 1000000.0d), (int)Math.Round(lat * 1000000.0d));

            }

            /// <summary>
            /// Verbucht die auf der <i>keyColIndex</i>-te Spalte bezogenen Fehler in einen die <i>index</i>-te Zeile umfassenden Sammelbehälter, markiert als Matching-Fehler.
            /// </summary>
            public void StoreMatchError(int index, object[] row)
            {
                // The matcher's position in the importer goes with each stored error.
                int corr_o = this._importer.GetMatcherIndex(this);

                object latO, longO;
                // Repeats the latitude test from GetGeometry, so the error lands on the column
                // that failed.
                latO = Column.ConvertToColumnType_TypeSafe(row[this._latitudeIndex], ColumnType.Double, this._importer._sourceSchema[this._latitudeIndex].NumberFormat, true);
                // A missing value and an out-of-range value both count as a latitude error.
                if ((latO == null) || Convert.IsDBNull(latO))
                {
                    this._importer.StoreError(ErrorDescription.ErrorType.MatchErrorLatitude, index, this._latitudeIndex, corr_o);
                }
                else
                {
                    double latwert;
                    latwert = (double)latO;
                    if ((latwert < -90) || (latwert > 90))
                        this._importer.StoreError(ErrorDescription.ErrorType.MatchErrorLatitude, index, this._latitudeIndex, corr_o);
                }

                // The conversion uses the same arguments as in GetGeometry, so both treat this
                // cell alike.
                longO = Column.ConvertToColumnType_TypeSafe(row[this._longitudeIndex], ColumnType.Double, this._importer._sourceSchema[this._longitudeIndex].NumberFormat, true);
                // Longitude is judged on its own, so a row can get no error, one, or both.
                if ((longO == null) || Convert.IsDBNull(longO))
                {
                    this._importer.StoreError(ErrorDescription.ErrorType.MatchErrorLongitude, index, this._longitudeIndex, corr_o);
                }
                else
                {
                    double longitudewert;
                    longitudewert = (double)longO;
                    if ((longitudewert < -180) || (longitudewert > 180))

                        this._importer.StoreError(ErrorDescription.ErrorType.MatchErrorLongitude, index, this._longitudeIndex, corr_o);
                }
            }
        }

        /// <summary>
        /// Komponente für IP-Adressen-basiertes Geocoding.
        /// </summary>
        public class IPMatcher : IMatcher
        {
            /// <summary>
            /// Owning importer; its schema bounds the IP column index and its target layer is
            /// searched.
            /// </summary>
            private DataImporter _importer;
            /// <summary>
            /// Concrete IP geocoders in the order GetGeometry asks them.
            /// </summary>
            private Geocoder.IPGeocoder[] _ipGeocoders;
            private int _ipColIndex;

            /// <summary>
            /// Initialisiert den IPMatcher.
            /// </summary>
            /// <param name="ipGeocoders">Zuzuordnende Geokodier-Komponenten.</param>
            /// <param name="ipColIdx">Index der IP-Spalte.</param>
            /// <param name="importer">Verwendeter <see cref="DataImporter"/>.</param>
            public IPMatcher(IIPGeocoder[] ipGeocoders, int ipColIdx, DataImporter importer)
            {
                // Assigned before the range check because it reads the importer's source schema.
                this._importer = importer;

                if (ipColIdx < 0 || ipColIdx >= this._importer._sourceSchema.Length)
                    throw new InvalidOperationException();
                this._ipColIndex = ipColIdx;

                // Each geocoder is checked for disposal before any is copied; no length check is
                // made, so an empty array is accepted and GetGeometry then always returns null.
                foreach (IIPGeocoder _geocoder in ipGeocoders)
                {
                    Geocoder.IPGeocoder gc = (Geocoder.IPGeocoder)_geocoder;
                    if (gc.Disposed)
                        throw new InvalidOperationException();
                }
                this._ipGeocoders = new Geocoder.IPGeocoder[ipGeocoders.Length];
                for (int i = 0; i < ipGeocoders.Length; i++)
                    this._ipGeocoders[i] = (Geocoder.IPGeocoder)ipGeocoders[i];
            }

            public void Dispose() { }

            public void InitUpdateGC()
            {
                this._updateConfigs = null;
                List<MatchColumnConfiguration> configs;
                configs = new List<MatchColumnConfiguration>();


                IColumn tc;
                MatchColumnConfiguration mcfg;
                foreach (int columnIndex in this.SourceColumnIndices)
                {
                    tc = null;
                    foreach (TargetColumnConfiguration t in this._importer.TargetColumns)
                    {
                        if (t.SourceColumnIndex == columnIndex)
                        {
                            tc = t.TargetColumn;
                            mcfg = new MatchColumnConfiguration();
                            mcfg.LayerColumn = tc;
                            // IP addresses are compared as text, exactly and untrimmed.
                            mcfg.CompareAsText = true;
                            mcfg.MatchType = ImportMatchType.Exact;
                            mcfg.SourceColumnIndex = columnIndex;
                            mcfg.TrimmedCharacters = 0;
                            mcfg.UseAdditionalMatchings = false;
                            configs.Add(mcfg);
                            break;
                        }
                    }
                    // A missing target column for the IP column leaves _updateConfigs null.
                    if (tc == null)
                        return;
                }
                this._updateConfigs = configs.ToArray();
            }

            /// <summary>
            /// Konfiguration der Match-Spalten
            /// </summary>
            MatchColumnConfiguration[] _updateConfigs;
            public MatchColumnConfiguration[] UpdatePreGCCheckConfig
            {
                get
                {
                    return this._updateConfigs;
                }
            }

            /// <summary>
            /// indices der zugeordneten Spalten
            /// </summary>
            public IEnumerable<int> SourceColumnIndices
            {
                get
                {
                    // The IP column is the only source column.
                    yield return this._ipColIndex;
                }
            }

            /// <summary>
            /// Liefert die auf die übergebene Zeile passenden Layer-Indizes.
            /// </summary>
            public IEnumerable<KeyValuePair<int, bool>> GetTargetIndices(int rowIndex, object[] row, ImportMatchType? matchTypeOverride)
            {
                // Only geo layers are searched; other layer types yield nothing.
                if (this._importer._targetLayer.Type != LayerType.GeoLayer)
                    yield break;
                GeocodeResult? gcr = null;
                Geocoder.Geocoder gc = null;
                bool autoCorrected = false;
                Point? point = this.GetGeometry(row, ref gcr, ref gc, matchTypeOverride, ref autoCorrected);
                if (!point.HasValue)
                    yield break;

                // Bounding-box candidates at the point, filtered by the exact point-in-polygon
                // test below.
                int[] unsortedIndices = this._importer._targetLayer.GetOverlappingUnsortedIndices_Impl(new BoundingBox(point.Value.X, point.Value.Y, point.Value.X, point.Value.Y));
                for (int i = 0; i < unsortedIndices.Length; i++)
                {
                    int unsortedIndex = unsortedIndices[i];
                    IGeoObject go = this._importer._targetLayer.GetGeoObject_Unsorted_Impl(unsortedIndex);
                    if (GeometryTools.PointInPolygon(point.Value, go.GetCoords()))
                        yield return new KeyValuePair<int, bool>(this._importer._targetLayer.UnsortedIndexToSortedIndex_Impl(unsortedIndex), autoCorrected);
                }
            }

            /// <summary>
            /// Liefert den passenden Zielindex für den übergebenen CompareValue.
            /// </summary>
            public int FindBestMatch(object compareValue, ImportMatchType imt)
            {
                return -1;
            }

            /// <summary>
            /// Liefert die Geometrie des ersten Geokodierers, der die IP-Adresse der Zeile auflösen kann.
            /// </summary>
            public Point? GetGeometry(object[] row, ref GeocodeResult? gcr, ref Geocoder.Geocoder gc, ImportMatchType? matchTypeOverride, ref bool autoCorrected)
            {
                // IP lookups produce no GeocodeResult, so both outputs stay null even on success.
                gcr = null;
                gc = null;

                object ipO;
                // The IP cell is converted to a string; null or DBNull means no lookup is made.
                ipO = Column.ConvertToColumnType_TypeSafe(row[this._ipColIndex], ColumnType.String, this._importer._sourceSchema[this._ipColIndex].NumberFormat, true);
                if ((ipO == null) || Convert.IsDBNull(ipO))
                    return null;

                string ip;
                ip = ipO.ToString();
                // Geocoders are tried in array order, and the first one reporting a coordinate
                // decides the point; later ones are not asked.
                foreach (Geocoder.IPGeocoder ipGeocoder in this._ipGeocoders)
                {
                    bool foundCoord;
                    Point point = ipGeocoder.Geocode(ip, out foundCoord);
                    if (foundCoord)
                        return point;
                }
                // Reached when no geocoder reported a coordinate, including when the array is
                // empty.
                return null;
            }

            /// <summary>
            /// Verbucht die auf der <i>keyColIndex</i>-te Spalte bezogenen Fehler in einen die <i>index</i>-te Zeile umfassenden Sammelbehälter, markiert als Matching-Fehler.
            /// </summary>
            public void StoreMatchError(int index, object[] row)
            {
                int corr_o = this._importer.GetMatcherIndex(this);

                // Only the IP column is booked, with one error per failed row.
                this._importer.StoreError(ErrorDescription.ErrorType.MatchErrorIP, index, this._ipColIndex, corr_o);
            }
        }
    }
}
