/*
 * Answers a free-text location query by combining two sources. The first is the results of each
 * GoToIndex, whose scores are rescaled to 0–100 against the best raw score and sorted. The second
 * is the address results streamed from the geocoders through CityEnumerator within a time budget.
 * The geocoder loop keeps deduplicated city and street results, trims them to 20 after each
 * improving record, and raises the quality thresholds used for later cities and streets. Merge
 * then interleaves the two sorted lists by quality into GoToResult entries and drops those below
 * 75% of the best score.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    public static class GotoSearch
    {
        /// <summary>
        /// allowedLatency is a number of seconds counted from the start of the call, so the index
        /// searches also use up the geocoding budget.
        /// </summary>
        public static GoToResult[] Search(string address, Point position, Geocoder[] gc, GoToIndex[] gt, int allowedLatency)
        {
            DateTime start = DateTime.UtcNow;
            List<GoToResult> gotoResultArray = new List<GoToResult>();
            // Starts at 1 and only grows, so it could serve as a divisor without being zero.
            // It is used below to rescale the index scores before they are merged.
            int reference = 1;
            int i;
            for (i = 0; i < gt.Length; i++)
            {
                foreach (GoToResult gotoResult in gt[i].Search(address, position))
                {
                    gotoResultArray.Add(gotoResult);
                    // After the loop, reference holds the largest raw MatchQuality minus 2, or 1
                    // if none exceeds 3. Normalizing against it maps the best index result to 100.
                    if (reference < gotoResult.MatchQuality - 2)
                    {
                        reference = gotoResult.MatchQuality - 2;
                    }
                }
            }
            GoToResult[] gotoResults = gotoResultArray.ToArray();
            // The array is passed by ref because normalizing can replace it with a shorter array
            // when there are more than 100 hits.
            NormalizeAndSortGotoResults(ref gotoResults, reference, position);

            DateTime timeout = start + TimeSpan.FromSeconds(allowedLatency);

            CityEnumerator[] cityEnumerators = new CityEnumerator[gc.Length];
            for (i = 0; i < cityEnumerators.Length; i++)
            {
                cityEnumerators[i] = new CityEnumerator(gc[i], 85, timeout);
            }
            List<KeyValuePair<GeocodeResult, KeyValuePair<StreetId, Geocoder>>> geocodeResults = new List
                <KeyValuePair<GeocodeResult, KeyValuePair<StreetId, Geocoder>>>();
            // Both thresholds start at 60 and are only ever raised. maxQualityThreshold gates city
            // results and street searches, and cityQualityThreshold is handed to the enumerators.
            int cityQualityThreshold = 60;
            int maxQualityThreshold = 60;
            CityEnumerator.SetCutoff(cityEnumerators, cityQualityThreshold);
            const int maxResults = 20;
            const int cutoffPercent = 90;

            foreach (CityEnumerator.Record rec in CityEnumerator.Enumerate(cityEnumerators, address, position, 30.0f))
            {
                bool newGeoResult = false;

                // A record with an empty street string stands for a city-only candidate. It is
                // kept only if its quality reaches maxQualityThreshold.
                if (rec.StreetString.Equals(string.Empty))
                {
                    if (rec.Quality >= maxQualityThreshold)
                    {
                        // A city-level entry is keyed by postcode, city and part indexes with -1
                        // as the street index, together with the geocoder that produced it.
                        KeyValuePair<StreetId, Geocoder> cityAndGeocoder = new KeyValuePair<StreetId, Geocoder>
                            (
                                new StreetId(rec.Pg.PostcodeIndex, rec.Pg.CityIndex, rec.Pg.PartIndex, -1),
                                rec.Geocoder);
                        bool pgFound = false;
                        // Linear scan for the same key. An existing entry is replaced only by a
                        // strictly higher quality, so on a tie the earlier result stays.
                        for (int i2 = 0; i2 < geocodeResults.Count; i2++)
                        {
                            if (geocodeResults[i2].Value.Equals(cityAndGeocoder))
                            {
                                if (geocodeResults[i2].Key.AddressQuality < rec.Quality)
                                {
                                    GeocodeResult geoResult = rec.Geocoder.BuildCityResult(rec, true);
                                    geocodeResults[i2] = new KeyValuePair<GeocodeResult, KeyValuePair<StreetId, Geocoder>>(geoResult, cityAndGeocoder);
                                    newGeoResult = true;
                                }
                                pgFound = true;
                                break;
                            }
                        }
                        if (!pgFound)
                        {
                            GeocodeResult geoResult = rec.Geocoder.BuildCityResult(rec, true);
                            geocodeResults.Add(new KeyValuePair<GeocodeResult, KeyValuePair<StreetId, Geocoder>>(geoResult, cityAndGeocoder));
                            newGeoResult = true;
                        }
                    }
                }
                else
                {
                    // A weaker city match demands a better street match. With maxQualityThreshold
                    // 70, a city of quality 75 gives max(60, 65) = 65, and a city of quality 50
                    // gives 90.
                    int streetQualityThreshold = Math.Max(60, 2 * maxQualityThreshold - rec.Quality);
                    // A value above 100 cannot be met, so the street search is skipped. For
                    // example, maxQualityThreshold 90 with city quality 70 gives 110.
                    if (streetQualityThreshold <= 100)
                    {
                        GeocodeResult cityResult = rec.Geocoder.BuildCityResult(rec, false);
                        // Each yielded pair carries a full street result and a street index, and
                        // the street index completes the dedup key below. The same timeout bounds
                        // this search.
                        foreach (KeyValuePair<GeocodeResult, int> pair2 in rec.Geocoder.SearchStreet(cityResult, rec.Pg, rec.StreetString, streetQualityThreshold, timeout))
                        {
                            KeyValuePair<StreetId, Geocoder> streetAndGeocoder = new KeyValuePair<StreetId, Geocoder>
                                (
                                    new StreetId(rec.Pg.PostcodeIndex, rec.Pg.CityIndex, rec.Pg.PartIndex, pair2.Value),
                                    rec.Geocoder);
                            bool streetFound = false;
                            for (int i2 = 0; i2 < geocodeResults.Count; i2++)
                            {
                                if (geocodeResults[i2].Value.Equals(streetAndGeocoder))
                                {
                                    // As with cities, the existing entry is replaced only when the
                                    // new address quality is strictly higher.
                                    if (geocodeResults[i2].Key.AddressQuality < pair2.Key.AddressQuality)
                                    {
                                        geocodeResults[i2] = new KeyValuePair<GeocodeResult, KeyValuePair<StreetId, Geocoder>>(pair2.Key, streetAndGeocoder);
                                        newGeoResult = true;
                                    }
                                    streetFound = true;
                                    break;
                                }
                            }
                            if (!streetFound)
                            {
                                geocodeResults.Add(new KeyValuePair<GeocodeResult, KeyValuePair<StreetId, Geocoder>>(pair2.Key, streetAndGeocoder));
                                newGeoResult = true;
                            }
                        }
                    }
                }

                if (newGeoResult)
                {
                    // Sorting, trimming and threshold updates run only when this record added or
                    // improved a result.
                    geocodeResults.Sort(CompareByAddressQuality);
                    if (geocodeResults.Count > maxResults)
                    {
                        geocodeResults.RemoveRange(maxResults, geocodeResults.Count - maxResults);
                        // After trimming to 20, the 20th result's quality becomes the floor for
                        // later candidates, so a new city must at least equal it.
                        maxQualityThreshold = Math.Max(maxQualityThreshold, geocodeResults[maxResults - 1].Key.AddressQuality);                        
                    }
                    // With a top quality of 80, the cutoff is 80 * 90 / 100 = 72, and every
                    // trailing result below 72 is dropped.
                    int cutoff = geocodeResults[0].Key.AddressQuality * cutoffPercent / 100;
                    // The loop cannot empty the list, because the first entry always reaches the
                    // cutoff, which is at most its own quality.
                    while (geocodeResults[geocodeResults.Count - 1].Key.AddressQuality < cutoff)
                    {
                        geocodeResults.RemoveAt(geocodeResults.Count - 1);
                    }
                    maxQualityThreshold = Math.Max(maxQualityThreshold, cutoff);
                    // For example, maxQualityThreshold 85 raises the enumerator cutoff to at least
                    // 70, so cities that could no longer lead to a competitive result are filtered
                    // out earlier.
                    cityQualityThreshold = Math.Max(cityQualityThreshold, 2 * maxQualityThreshold - 100);
                    CityEnumerator.SetCutoff(cityEnumerators, cityQualityThreshold);
                }

                DateTime now = DateTime.UtcNow;
                // The clock is checked only between records, so the current record is finished
                // first. The enumerators and SearchStreet are also given the timeout.
                if (now > timeout)
                {
                    break;
                }
            }

            // The list is already in CompareByAddressQuality order, which Merge relies on.
            GeocodeResult[] geoResults = new GeocodeResult[geocodeResults.Count];
            for (i = 0; i < geocodeResults.Count; i++)
            {
                geoResults[i] = geocodeResults[i].Key;
            }

            return Merge(geoResults, gotoResults, gc);
        }

        /// <summary>
        /// Orders results by descending address quality. On equal quality, the larger bounding box
        /// (width plus height) comes first, so a result with box 10+20 sorts before one with 5+5.
        /// </summary>
        private static int CompareByAddressQuality(KeyValuePair<GeocodeResult, KeyValuePair<StreetId, Geocoder>> a, KeyValuePair<GeocodeResult, KeyValuePair<StreetId, Geocoder>> b)
        {
            if (a.Key.AddressQuality != b.Key.AddressQuality)
            {
                return b.Key.AddressQuality.CompareTo(a.Key.AddressQuality);
            }
            int aSeconds = a.Key.BoundingBox.Width + a.Key.BoundingBox.Height;
            int bSeconds = b.Key.BoundingBox.Width + b.Key.BoundingBox.Height;
            return bSeconds.CompareTo(aSeconds);
        }

        private static bool EqualBoundingBox(BoundingBox box1, BoundingBox box2)
        {
            if (box1.BackEast == box2.BackEast
                && box1.BackWest == box2.BackWest
                && box1.East == box2.East
                && box1.West == box2.West
                && box1.North == box2.North
                && box1.South == box2.South
                && box1.Center == box2.Center)
                return true;
            return false;
        }

        private static GoToResult[] Merge(GeocodeResult[] geoResults, GoToResult[] gotoResults, Geocoder[] gc)
        {
            // len is capped at 100 entries.
            int len = Math.Min(100, geoResults.Length + gotoResults.Length);
            // Returns null, not an empty array, when both inputs are empty.
            if (len == 0)
                return null;

            int bestQuality;

            // Takes the best quality from the head of each list, which assumes both are sorted in
            // descending order, as Search provides.
            if (geoResults.Length > 0 && gotoResults.Length > 0)
                bestQuality = Math.Max(geoResults[0].AddressQuality,gotoResults[0].MatchQuality);
            else
            {
                if (geoResults.Length > 0)
                    bestQuality = geoResults[0].AddressQuality;
                else
                    bestQuality = gotoResults[0].MatchQuality;
            }
            // Results scoring under 75% of the best are dropped. A best of 80 gives a minimum of
            // 60.
            int minQuality = (int)(bestQuality * 0.75f);

            int length = 0;
            int i;
            // Counts the leading geocode results at or above the minimum, then does the same for
            // the index results, to size the output.
            for (i = 0; i < geoResults.Length; i++)
            {
                if (geoResults[i].AddressQuality < minQuality)
                    break;
                length++;
                if (length == len)
                    break;
            }
            for (i = 0; i < gotoResults.Length; i++)
            {
                if (gotoResults[i].MatchQuality < minQuality)
                    break;
                length++;
                if (length == len)
                    break;
            }

            GoToResult[] resultData = new GoToResult[length];

            int iGeoRes = 0;
            int iGotoRes = 0;
            // A standard two-way merge of the descending lists. When one list runs out, the rest
            // come from the other.
            for (int j = 0; j < length; j++)
            {
                if (iGeoRes == geoResults.Length)
                {
                    resultData[j] = gotoResults[iGotoRes];
                    iGotoRes++;
                }
                else
                    if (iGotoRes == gotoResults.Length)
                    {
                        // A geocode result is turned into a GoToResult carrying its box and
                        // quality. The description comes from the first geocoder whose CountryCode
                        // equals the result's Country; if none matches, Description stays unset.
                        resultData[j] = new GoToResult();
                        resultData[j].BoundingBox = geoResults[iGeoRes].BoundingBox;
                        for (i = 0; i < gc.Length; i++)
                            if (gc[i].CountryCode.Equals(geoResults[iGeoRes].Country))
                            {
                                resultData[j].Description = gc[i].FormatAddress(geoResults[iGeoRes]);
                                break;
                            }
                        resultData[j].MatchQuality = geoResults[iGeoRes].AddressQuality;
                        iGeoRes++;
                    }
                    else
                        if (gotoResults[iGotoRes].MatchQuality > geoResults[iGeoRes].AddressQuality)
                        {
                            resultData[j] = gotoResults[iGotoRes];
                            iGotoRes++;
                        }
                        else
                        {
                            resultData[j].BoundingBox = geoResults[iGeoRes].BoundingBox;
                            for (i = 0; i < gc.Length; i++)
                                if (gc[i].CountryCode.Equals(geoResults[iGeoRes].Country))
                                {
                                    resultData[j].Description = gc[i].FormatAddress(geoResults[iGeoRes]);
                                    break;
                                }
                            resultData[j].MatchQuality = geoResults[iGeoRes].AddressQuality;
                            iGeoRes++;
                        }
            }

            return resultData;
        }

        private static void NormalizeAndSortGotoResults(ref GoToResult[] gotoResults,
            int reference,
            Point position)
        {
            int[] gotoResultsKeys = new int[gotoResults.Length];
            for (int i = 0; i < gotoResults.Length; i++)
            {
                GoToResult temp = gotoResults[i];
                // Subtracts 2, floors at 0, scales against reference and clamps to 0–100. With
                // reference 48, a raw score of 50 becomes 100 and a raw score of 26 becomes 50.
                temp.MatchQuality = Math.Max(0, Math.Min(100,
                        (int)(100.0f * ((float)(Math.Max(0, temp.MatchQuality - 2)) / (float)reference))));
                gotoResults[i] = temp;
                gotoResultsKeys[i] = temp.MatchQuality;
            }
            // Sorting ascending by the keys and then reversing both arrays gives a descending
            // order and keeps keys and results aligned.
            Array.Sort(gotoResultsKeys, gotoResults);
            Array.Reverse(gotoResults);
            Array.Reverse(gotoResultsKeys);

            // cut pefixes of results with very low match quality
            if (gotoResultsKeys.Length > 100)
            {
                // compute lower limit for match quality, relative to best result
                int cut = 100;
                // Used only when there are more than 100 results. The output keeps the prefix up
                // to the first key below 75% of the top key, and at most 100 entries; a top key of
                // 100 stops at the first key under 75.
                int minQuality = (int)(gotoResultsKeys[0] * 0.75f);
                for (int i = 0; i < 100; i++)
                {
                    if (gotoResultsKeys[i] < minQuality)
                    {
                        cut = i;
                        break;
                    }
                }
                // build result arrays of reduced sizes
                int[] keys = new int[cut];
                GoToResult[] values = new GoToResult[cut];
                for (int i = 0; i < cut; i++)
                {
                    keys[i] = gotoResultsKeys[i];
                    values[i] = gotoResults[i];
                }
                // copy references back into source arrays
                gotoResultsKeys = keys;
                // Assigning the ref parameter hands the shortened array back to the caller.
                gotoResults = values;
            }

            // Repeated passes swap neighbours that have equal keys whenever the later one's center
            // is closer to position. Passes continue until none swaps, so each run of equal
            // quality ends up sorted by ascending distance.
            bool changed = true;
            while (changed)
            {
                changed = false;
                for (int i = gotoResultsKeys.Length - 1; i > 0; i--)
                {
                    if (gotoResultsKeys[i] == gotoResultsKeys[i - 1])
                    {
                        if (GeometryTools.GeoDistance(gotoResults[i].BoundingBox.Center, position) 
                            < GeometryTools.GeoDistance(gotoResults[i-1].BoundingBox.Center, position))
                        {
                            int pre = gotoResultsKeys[i - 1];
                            gotoResultsKeys[i - 1] = gotoResultsKeys[i];
                            gotoResultsKeys[i] = pre;
                            GoToResult r = gotoResults[i - 1];
                            gotoResults[i - 1] = gotoResults[i];
                            gotoResults[i] = r;
                            changed = true;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Works like NormalizeAndSortGotoResults but with three references. AddressQuality scales
        /// the combined city and street scores, while CityQuality and StreetQuality are each scaled
        /// on their own reference.
        /// </summary>
        private static void NormalizeAndSortGeocodeResults(ref GeocodeResult[] geoResults, 
            int cityReference,
            int streetReference,
            int reference,
            Point position)
        {
            // Returns early when the array is empty, before the cut step reads index 0.
            if (geoResults.Length == 0)
                return;
            int[] geoResultsKeys = new int[geoResults.Length];
            for (int i = 0; i < geoResults.Length; i++)
            {
                GeocodeResult temp = geoResults[i];
                // Both part scores are reduced by 2 and floored at 0 before they are added. With
                // city 52, street 42 and reference 100, this gives (50 + 40) / 100 * 100 = 90.
                temp.AddressQuality = Math.Max(0, Math.Min(100, 
                    (int)(100.0f * ((float)Math.Max(0, (Math.Max(0, temp.CityQuality - 2) + Math.Max(0, temp.StreetQuality - 2)))
                    / (float)reference))));
                temp.CityQuality = Math.Max(0, Math.Min(100,
                    (int)(100.0f * ((float)Math.Max(0, temp.CityQuality - 2) / (float)cityReference))));
                temp.StreetQuality = Math.Max(0, Math.Min(100,
                    (int)(100.0f * ((float)Math.Max(0, temp.StreetQuality - 2) / (float)streetReference))));
                geoResults[i] = temp;
                geoResultsKeys[i] = temp.AddressQuality;
            }
            // Sorts ascending by AddressQuality and reverses both arrays, giving a descending
            // order with keys still aligned to results.
            Array.Sort(geoResultsKeys, geoResults);
            Array.Reverse(geoResults);
            Array.Reverse(geoResultsKeys);

            // cut prefixes of results with very low match quality
            if (geoResultsKeys.Length > 100)
            {
                // compute lower limit for match quality, relative to best result
                int cut = 100;
                // The same cut rule applies: only when there are more than 100 results, keeping
                // the top entries up to the first below 75% of the best, and at most 100.
                int minQuality = (int)(geoResultsKeys[0] * 0.75f);
                for (int i = 0; i < 100; i++)
                {
                    if (geoResultsKeys[i] < minQuality)
                    {
                        cut = i;
                        break;
                    }
                }
                // build result arrays of reduced sizes
                int[] keys = new int[cut];
                GeocodeResult[] values = new GeocodeResult[cut];
                for (int i = 0; i < cut; i++)
                {
                    keys[i] = geoResultsKeys[i];
                    values[i] = geoResults[i];
                }
                // copy references back into source arrays
                geoResultsKeys = keys;
                geoResults = values;
            }

            // change the ranking of equal results
            bool changed = true;
            while (changed)
            {
                changed = false;
                for (int i = geoResultsKeys.Length - 1; i > 0; i--)
                {
                    if (geoResultsKeys[i] == geoResultsKeys[i - 1])  // result qualities are equal, we have to rank
                    {
                        // On equal AddressQuality, a higher city quality moves up. On equal city
                        // quality, a result without a district moves above one that has a
                        // district.
                        if (geoResults[i].CityQuality > geoResults[i - 1].CityQuality || 
                            (geoResults[i].CityQuality == geoResults[i - 1].CityQuality &&
                             string.IsNullOrEmpty(geoResults[i].District) && !string.IsNullOrEmpty(geoResults[i - 1].District)))
                        {
                            // improve order
                            ChangeOrder(geoResultsKeys, geoResults, changed, i);
                            changed = true;
                        }
                        else
                        {
                            if (geoResults[i].CityQuality == geoResults[i - 1].CityQuality &&
                                (geoResults[i].CityQuality != geoResults[i - 1].CityQuality 
                                || !string.IsNullOrEmpty(geoResults[i - 1].District) || string.IsNullOrEmpty(geoResults[i].District)))
                            {
                                if (geoResults[i].StreetQuality == geoResults[i - 1].StreetQuality && 
                                    !string.IsNullOrEmpty(geoResults[i].Street) && !string.IsNullOrEmpty(geoResults[i - 1].Street))
                                {
                                    // With matching city and street quality and both street names
                                    // present, the entry with the shorter street name moves up.
                                    if (geoResults[i].Street.Length < geoResults[i - 1].Street.Length)
                                    {
                                        // improve order
                                        ChangeOrder(geoResultsKeys, geoResults, changed, i);
                                        changed = true;
                                        // After this swap the remaining checks for this pair are
                                        // skipped.
                                        continue;
                                    }
                                }

                            }
                            if (geoResults[i].CityQuality == geoResults[i - 1].CityQuality &&
                                (geoResults[i].CityQuality != geoResults[i - 1].CityQuality 
                                || !string.IsNullOrEmpty(geoResults[i - 1].District) || string.IsNullOrEmpty(geoResults[i].District)))
                            {
                                if (geoResults[i].StreetQuality == geoResults[i - 1].StreetQuality)
                                {
                                    if (string.IsNullOrEmpty(geoResults[i].Street) || string.IsNullOrEmpty(geoResults[i - 1].Street) 
                                        || geoResults[i].Street.Length == geoResults[i - 1].Street.Length)
                                    {
                                        // As a last tie-break, the result whose GeoPosition is
                                        // closer to position moves up.
                                        if (GeometryTools.GeoDistance(geoResults[i].GeoPosition, position)
                                         < GeometryTools.GeoDistance(geoResults[i - 1].GeoPosition, position))
                                        {
                                            // compare by distances from gotoPosition
                                            ChangeOrder(geoResultsKeys, geoResults, changed, i);
                                            changed = true;
                                        }
                                    }
                                }
                            }
                        }                                               
                        // in all other cases we assume tht the original order is ok
                    }
                }
            }
        }

        /// <summary>
        /// Swaps entries i-1 and i in both arrays together, so each key stays paired with its
        /// result.
        /// </summary>
        private static void ChangeOrder(int[] keys, GeocodeResult[] geoResults, bool changed, int i)
        {
            int pre = keys[i - 1];
            keys[i - 1] = keys[i];
            keys[i] = pre;
            GeocodeResult r = geoResults[i - 1];
            geoResults[i - 1] = geoResults[i];
            geoResults[i] = r;
        }
    }
}
