/*
 * Geocodes an address given as postcode, city and street strings, and can also list every street
 * section under a known postcode, city and street that holds a given house number. Geocode trims
 * the input and normalizes it through the country plugin. It finds city candidates first by
 * main-word index lookup, then by names similar to those under the postcode, and finally by shared
 * trigrams. It then narrows the candidates and postcode indices against each other and sets a base
 * score of 50, 75, 90 or 100. GeocodeStreet takes the candidate list, a parallel score list and
 * the postcode indices, and hands them to one of four variants depending on whether a street,
 * postcodes or candidates are present. Lookups read the shared indices (_postcodeToIndex,
 * _streetIdToIndex, _citypartToPostcodeIndex, the city name maps) inside a transaction under a
 * read lock, after the extended data has been loaded once.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
	public partial class Geocoder : ProjectMember, IGeocoder
	{
		/// <summary>
		/// Nimmt eine Adresse in Form von Strings und liefert einen passenden Geocode.
		/// </summary>
		/// <param name="postcode">Die Postleitzahl</param>
		/// <param name="city">Die Stadt</param>
		/// <param name="street">Die Straße nebst Hausnummer</param>
		/// <returns>Einen Geocode vom Typ <see cref="GeocodeResult">GeocodeResult</see>, der Koordinaten zur maximal überein stimmenden
		/// Hausnummer und Quality-Informationen enthält.</returns>
        public GeocodeResult Geocode(string postcode, string city, string street)
		{
            // Any call after disposal fails at once, before a transaction is started.
            if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            // The transaction covers the whole lookup; on any exception it is rolled back and the
            // exception is rethrown unchanged.
            Transaction transaction = StartAndGetTransaction(null);
            try
            {
                // The read lock is taken before the lazy load below, so the extended data is
                // loaded and read under the same lock.
                ReadLock(transaction);

                // The extended data is loaded only on the first call that finds it missing; later
                // calls reuse the cached state.
                if (!_extendedDataCached)
                    LoadExtendedData();

                // All three arguments must be non-null, because Trim is called on them directly.
                postcode = postcode.Trim();
                city = city.Trim();
                street = street.Trim();

                // Ist der Geocode-Suchauftrag im fremdländischen Schriftbild eingegeben worden?
                bool nonLatinCityInput = _countryPlugin.UsesCountrySpecificAlphabet(city) ||
                                        (string.IsNullOrEmpty(city) && _countryPlugin.UsesCountrySpecificAlphabet(street));
                // Normalization comes after the alphabet check, so nonLatinCityInput reflects the
                // trimmed input text rather than its normalized form.
                postcode = _countryPlugin.NormalizePostcode(postcode);
                city = _countryPlugin.NormalizeInputCityName(city);
                street = _countryPlugin.NormalizeInputStreetName(street);

                // candidates holds NameId entries (city index, part index, name variant) and grows
                // without duplicates; candidateScores is filled later so that candidateScores[i]
                // always belongs to candidates[i].
                List<NameId> candidates = new List<NameId>();
                List<int> candidateScores = new List<int>();
                // basispoints records how reliable the city match is (100, 75 or 50 in this
                // method, 90 or 50 from TrigramMatching) and later scales CityQuality.
                int basispoints = Int32.MinValue;

                // postcodeList holds internal postcode indices; an empty postcode leaves it empty,
                // which later steers the flow to the branches without a postcode.
                List<int> postcodeList = new List<int>();
                if (!String.IsNullOrEmpty(postcode))
                    GetPossiblePostcodes(postcode, postcodeList);

                //finde Postleitzahl zum Straßenindex
                int correctPostcodeIndex = Int32.MinValue;
                // correctPostcode keeps the normalized postcode, or its shortened form if only
                // that is known; GetPostcodeScore later compares result postcodes against it.
                string correctPostcode = postcode; // speichert die richtige PLZ in normalisierter Form

                // An exact match of the normalized postcode gives correctPostcodeIndex; if neither
                // the full nor the short form is known, it stays at Int32.MinValue and every later
                // "correctPostcodeIndex >= 0" test fails.
                if (_postcodeToIndex.ContainsKey(postcode))
                {
                    correctPostcodeIndex = _postcodeToIndex.GetValue(postcode);
                }
                else
                {
                    // Leicht verdrehte PLZ, prüfe erste 4 / 5 Stellen
                    string shortPostcode = _countryPlugin.GetShortPostcode(postcode);
                    // A short form is used only when the plugin returns a non-empty one that is
                    // also known; in that case postcode and correctPostcode are both replaced.
                    if (!(string.IsNullOrEmpty(shortPostcode)) && _postcodeToIndex.ContainsKey(shortPostcode))
                    {
                        postcode = shortPostcode; // utilise PLZ
                        correctPostcode = postcode;
                        correctPostcodeIndex = _postcodeToIndex.GetValue(shortPostcode);
                    }
                }

                // Wenn keine Stadt angegeben ist.
                if (city.Equals(string.Empty))
                {
                    GeocodeResult resultEmpty;
                    // Without a city, the result depends only on the postcodes: with none there is
                    // nothing to look up and all qualities are 0; otherwise the street search runs
                    // with an empty candidate list at base 50.
                    if (postcodeList.Count == 0)
                    {
                        resultEmpty = GeocodeResult.CreateEmpty();
                        resultEmpty.CityQuality = 0;
                        resultEmpty.StreetQuality = 0;
                        resultEmpty.AddressQuality = 0;
                        return resultEmpty;
                    }
                    else
                    {
                        basispoints = 50;
                        return GeocodeStreet(new List<PartId>(), new List<int>(), postcodeList, street, city.Length, basispoints, correctPostcodeIndex, correctPostcode, nonLatinCityInput);
                    }
                }

                // The city is split into main words, and each word is looked up in the main-word
                // index; a NameId found through several words is added only once.
                string[] mainWords = _countryPlugin.GetCityMainWords(city);

                for (int i = 0; i < mainWords.Length; i++)
                {
                    foreach (NameId nameId in _cityMainWordToIndex.GetValues(mainWords[i]))
                    {
                        if (!candidates.Contains(nameId))
                            candidates.Add(nameId);
                    }
                }

                // If no main word matched any city, this branch is skipped and the trigram
                // fallback at the end of the method runs instead.
                if (candidates.Count != 0)
                {
                    // Eindeutige Postleitzahl bekannt:
                    if (postcodeList.Count > 0)
                    {
                        // plzCandidates is indexed like candidates and chosenPLZs like
                        // postcodeList, so that both can be pruned position by position after
                        // MatchPostcodes.
                        bool plzMatch = false;
                        bool[] plzCandidates = new bool[candidates.Count]; // merkt sich zu welchen PLZ passende Ortsindizes gehoeren
                        bool[] chosenPLZs = new bool[postcodeList.Count];  // merkt sich zu welchen PLZ Ortsindizes gehoeren

                        plzMatch = MatchPostcodes(candidates, postcodeList, plzMatch, plzCandidates, chosenPLZs);

                        // Wenn Ortsindizes zur PLZ passen -> wähle die passenden und ignoriere den Rest!
                        if (plzMatch == true)
                        {
                            // Removal runs from the end so that the indices still to be visited
                            // keep matching their flags in plzCandidates; the same holds for
                            // postcodeList and chosenPLZs below.
                            for (int i = candidates.Count - 1; i >= 0; i--)
                            {
                                if (plzCandidates[i] == false)
                                    candidates.RemoveAt(i);

                            }
                            for (int i = chosenPLZs.Length - 1; i >= 0; i--)
                            {
                                if (chosenPLZs[i] == false)
                                    postcodeList.RemoveAt(i);
                            }
                            // Both the city and the postcode agree, which is the strongest case.
                            // The scores are computed only after pruning, so that the score list
                            // lines up with the remaining candidates.
                            basispoints = 100;
                            GetCityAlignmentScore(candidates, ref candidateScores, city); // Alignment-Scoring
                        }
                        else // Sonst suche weiter und passe PLZ ggf. später noch an!
                        {
                            // furtherCitys collects each (city, part) pair that has a street under
                            // the known postcode. It also collects the same city as a whole with
                            // PartIndex -1, so that similar-name matching can check both district
                            // names and main city names.
                            Dictionary<PartId, bool> furtherCitys = new Dictionary<PartId, bool>();
                            if (correctPostcodeIndex > -1)
                                foreach (System.Collections.Generic.KeyValuePair<StreetId, int> s in _streetIdToIndex.GetValuesP(correctPostcodeIndex))
                                {
                                    // For a pair with a real part, the pair itself is added first
                                    // and then the whole-city key with PartIndex -1; a pair that
                                    // already has PartIndex -1 is added just once by the check
                                    // below.
                                    PartId pid = new PartId(s.Key.CityIndex, s.Key.PartIndex);
                                    if (pid.PartIndex != -1)
                                    {
                                        if (!furtherCitys.ContainsKey(pid))
                                            furtherCitys.Add(pid, false);
                                        pid.PartIndex = -1;
                                    }

                                    if (!furtherCitys.ContainsKey(pid))
                                        furtherCitys.Add(pid, false);
                                }

                            // When this returns true, the candidate list has been replaced by the
                            // similar-name matches, so the postcode filter below and the alignment
                            // scoring only see those.
                            bool foundSimCandidate = FillWithSimilarCandidates(candidates, mainWords, furtherCitys);

                            if (foundSimCandidate == true)
                            {
                                // Only postcodes that hold a street in at least one remaining
                                // candidate's city and part are kept. The list is walked backwards
                                // so that RemoveAt does not shift the entries still to be checked.
                                for (int i = postcodeList.Count - 1; i >= 0; i--)
                                {
                                    bool found = false;
                                    for (int j = 0; j < candidates.Count; j++)
                                    {
                                        if (_streetIdToIndex.ContainsPCP(postcodeList[i], candidates[j].ObjectIndex, candidates[j].PartIndex))
                                        {
                                            found = true;
                                            break;
                                        }
                                    }

                                    if (found == false)
                                        postcodeList.RemoveAt(i);
                                }
                                basispoints = 75;
                                GetCityAlignmentScore(candidates, ref candidateScores, city); // Alignment-Scoring

                            }
                            else // Suche wirklich weiter
                            {
                                // Neither exact nor similar names fit the postcode, so the entered
                                // postcodes are dropped. The candidates are scored first, so that
                                // the score list matches them before more candidates are appended.
                                postcodeList.Clear();
                                GetCityAlignmentScore(candidates, ref candidateScores, city); // Alignment-Scoring

                                // When the postcode index is known, it is put back alone, and
                                // every city/part under it is appended with score 0. These can
                                // still be chosen through the street, but they rank behind the
                                // name matches.
                                if (correctPostcodeIndex > 0)
                                {
                                    postcodeList.Add(correctPostcodeIndex);

                                    foreach (System.Collections.Generic.KeyValuePair<StreetId, int> s in _streetIdToIndex.GetValuesP(correctPostcodeIndex))
                                    {
                                        NameId nid = new NameId(s.Key.CityIndex, s.Key.PartIndex, 0);
                                        if (!candidates.Contains(nid))
                                        {
                                            candidates.Add(nid);
                                            candidateScores.Add(0);
                                        }
                                    }
                                }
                                basispoints = 50;
                            }
                        }


                    }
                    else // Keine PLZ von der Suche mehr uebrig
                    {
                        // With no postcode left, the name matches are scored on the city text
                        // alone at base 50.
                        postcodeList.Clear();
                        basispoints = 50;
                        GetCityAlignmentScore(candidates, ref candidateScores, city); // Alignment-Scoring
                    }

                    // Candidates that differ only in name variant collapse to one PartId here, and
                    // the dictionary keeps the highest score per PartId. For example, variants
                    // scoring 6 and 9 become a single entry with 9.
                    PartId[] indexes = new PartId[candidates.Count];

                    for (int i = 0; i < candidates.Count; i++)
                    {
                        indexes[i] = new PartId(candidates[i].ObjectIndex, candidates[i].PartIndex);
                    }

                    // Bei gefundenen mehreren CityIndex-PartIndex-Kombinationen jeweils die beste Kombination wählen
                    Dictionary<PartId, int> candidateScoresDict = new Dictionary<PartId, int>();
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        if (!candidateScoresDict.ContainsKey(indexes[i]))
                            candidateScoresDict.Add(indexes[i], candidateScores[i]);
                        else if (candidateScores[i] > candidateScoresDict[indexes[i]])
                            candidateScoresDict[indexes[i]] = candidateScores[i];
                    }
                    indexes = new PartId[candidateScoresDict.Count];
                    int[] cand = new int[candidateScoresDict.Count];
                    int idx = 0;
                    foreach (System.Collections.Generic.KeyValuePair<PartId, int> kvp in candidateScoresDict)
                    {
                        indexes[idx] = kvp.Key;
                        cand[idx] = kvp.Value;
                        idx++;
                    }
                    // Array.Sort orders the scores ascending and moves the PartIds in step with
                    // them; the loop below walks the result backwards to get highest score first.
                    Array.Sort(cand, indexes);

                    // sortiere vorn rum!
                    List<PartId> newCandidates = new List<PartId>();
                    candidateScores = new List<int>();
                    for (int i = indexes.Length - 1; i >= 0; i--)
                    {
                        newCandidates.Add(indexes[i]);
                        candidateScores.Add(cand[i]);
                    }

                    // Städteteile ohne ZahlenGruppe sortier nach vorn bei gleichem Score!
                    for (int i = newCandidates.Count - 1; i > 0; i--)
                        if (newCandidates[i].PartIndex < 0)
                            for (int j = i - 1; j >= 0 && candidateScores[i] == candidateScores[j]; j--)
                                if (newCandidates[j].PartIndex >= 0)
                                {
                                    // Swaps the two entries: removing i before j keeps j valid,
                                    // and inserting at j before i restores both positions. For
                                    // example, [P(j), Q, C(i)] becomes [Q], then [C, Q], then [C,
                                    // Q, P]. The scores are swapped the same way to stay parallel.
                                    PartId a = newCandidates[i], b = newCandidates[j];
                                    newCandidates.RemoveAt(i); newCandidates.RemoveAt(j);
                                    newCandidates.Insert(j, a); newCandidates.Insert(i, b);

                                    int ca = candidateScores[i], cb = candidateScores[j];
                                    candidateScores.RemoveAt(i); candidateScores.RemoveAt(j);
                                    candidateScores.Insert(j, ca); candidateScores.Insert(i, cb);

                                    break;
                                }

                    // The candidate list is ordered by score, best first, and a whole city wins
                    // over a district when their scores are equal.
                    return GeocodeStreet(newCandidates, candidateScores, postcodeList, street, city.Length, basispoints, correctPostcodeIndex, correctPostcode, nonLatinCityInput);
                }

                //Zuordnung mit 3-gram

                List<PartId> cand3Gram = TrigramMatching(city, ref basispoints, ref candidateScores, ref postcodeList, correctPostcodeIndex);

                // Trigram matching may narrow, extend or empty the postcode list through its ref
                // parameter, and it sets basispoints itself.
                return GeocodeStreet(cand3Gram, candidateScores, postcodeList, street, city.Length, basispoints, correctPostcodeIndex, correctPostcode, nonLatinCityInput);
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
		}

        /// <summary>
        /// Sucht unter den Orten zur Postleitzahl nach Namen, die den Hauptwörtern der Eingabe ähneln,
        /// und ersetzt bei Treffern die Kandidatenliste.
        /// </summary>
        /// <param name="candidates"></param>
        /// <param name="mainWords"></param>
        /// <param name="furtherCitys"></param>
        /// <returns>True, falls ähnliche Kandidaten gefunden wurden.</returns>
        private bool FillWithSimilarCandidates(List<NameId> candidates, string[] mainWords, Dictionary<PartId, bool> furtherCitys)
        {
            // found changes only on the first accepted match. At that point the existing
            // candidates are cleared once, so the result holds only similar-name matches,
            // collected across all words and places.
            bool found = false;
            int i, score, j;
            foreach (PartId it in furtherCitys.Keys)
            {
                for (i = 0; i < mainWords.Length; i++)
                {
                    foreach (string name in GetCityNames(it))
                    {
                        foreach (string word in _countryPlugin.GetCityMainWords(name))
                        {
                            // A name word is accepted only if it aligns with an input main word
                            // with a score of at least 4, and the score exceeds 90% of both word
                            // lengths. With lengths 10 and 10, a score of 10 passes, but a score
                            // of 9 gives exactly 0.9 and fails.
                            score = LocalAlignmentCalculator.OptimalLocalAlignment(word, mainWords[i], true);
                            if (score >= 4
                                && (float)score / (float)mainWords[i].Length > 0.9f
                                && (float)score / (float)word.Length > 0.9f)
                            {
                                // Name variants of a place use consecutive indices from 0. The
                                // loop stops at the first missing index and takes the variant
                                // whose name is the one that matched.
                                for (j = 0; _cityNameIdToName.ContainsKey(new NameId(it.CityIndex, it.PartIndex, j)); j++)
                                {
                                    NameId nid = new NameId(it.CityIndex, it.PartIndex, j);

                                    if (GetCityName(nid).Equals(name))
                                    {
                                        if (found == false)
                                        {
                                            found = true;
                                            candidates.Clear();
                                        }
                                        if (!candidates.Contains(nid))
                                            candidates.Add(nid);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Ermittelt Ortskandidaten über übereinstimmende Trigramme des Ortsnamens.
        /// </summary>
        /// <param name="city"></param>
        /// <param name="basispoints"></param>
        /// <param name="candidateScores"></param>
        /// <param name="postcodeList"></param>
        /// <param name="correctPostcodeIndex"></param>
        /// <returns>Die Liste der Kandidaten.</returns>
        private List<PartId> TrigramMatching(string city, ref int basispoints, ref List<int> candidateScores, ref List<int> postcodeList, int correctPostcodeIndex)
        {
            // Counts, for each NameId, how many trigrams of the city text it shares. A text of
            // length n gives n-2 trigrams, for example 4 for a 6-letter name, and a text shorter
            // than 3 gives none, so no candidates.
            Dictionary<NameId, int> cand = new Dictionary<NameId, int>();
            for (int i = 0; i + 2 < city.Length; i++)
            {
                string tri = city.Substring(i, 3);
                foreach (NameId nameId in _cityTrigramToIndex.GetValues(tri))
                {
                    if (cand.ContainsKey(nameId))
                        cand[nameId]++;
                    else
                    {
                        cand.Add(nameId, 1);
                    }
                }
            }
            Dictionary<PartId, int> candidateScoresDict = new Dictionary<PartId, int>();
            foreach (System.Collections.Generic.KeyValuePair<NameId, int> kvp in cand)
            {
                int trigramScore = kvp.Value;
                PartId nextNameId = new PartId(kvp.Key.ObjectIndex, kvp.Key.PartIndex);
                // District candidates may raise their count to the trigram score of
                // "city-district" built from each city name variant.
                GetCityTrigramScore(nextNameId, city, ref trigramScore);

                if (!candidateScoresDict.ContainsKey(nextNameId))
                    candidateScoresDict.Add(nextNameId, trigramScore);
                else if (kvp.Value > candidateScoresDict[nextNameId])
                {
                    candidateScoresDict[nextNameId] = trigramScore;
                }
            }

            PartId[] indexes = new PartId[candidateScoresDict.Count];
            int[] candArray = new int[candidateScoresDict.Count];
            int nextIndex = 0;
            foreach (System.Collections.Generic.KeyValuePair<PartId, int> kvp in candidateScoresDict)
            {
                indexes[nextIndex] = kvp.Key;
                candArray[nextIndex] = kvp.Value;
                nextIndex++;
            }

            Array.Sort(candArray, indexes);
            List<PartId> candidates3Gram = new List<PartId>();
            candidateScores = new List<int>();

            // At most the 50 best-scoring candidates are kept, in descending order of score.
            for (int i = indexes.Length - 1; i >= 0 && candidates3Gram.Count < 50; i--)
            {
                candidates3Gram.Add(indexes[i]);
                candidateScores.Add(candArray[i]);
            }

            // Same equal-score reordering as in Geocode: a whole city moves ahead of a district
            // with the same score.
            for (int i = candidates3Gram.Count - 1; i > 0; i--)
            {
                // Städteteile ohne ZahlenGruppe sortier nach vorn bei gleichem Score!
                if (candidates3Gram[i].PartIndex < 0)
                {
                    for (int j = i - 1; j >= 0 && candidateScores[i] == candidateScores[j]; j--)
                    {
                        if (candidates3Gram[j].PartIndex >= 0)
                        {
                            PartId a = candidates3Gram[i], b = candidates3Gram[j];
                            candidates3Gram.RemoveAt(i); candidates3Gram.RemoveAt(j);
                            candidates3Gram.Insert(j, a); candidates3Gram.Insert(i, b);

                            int ca = candidateScores[i], cb = candidateScores[j];
                            candidateScores.RemoveAt(i); candidateScores.RemoveAt(j);
                            candidateScores.Insert(j, ca); candidateScores.Insert(i, cb);

                            break;
                        }
                    }
                }
            }

            bool plzMatch = false;
            bool[] plzCandidates = new bool[candidates3Gram.Count]; // merkt sich zu welchen PLZ passende Ortsindizes gehoeren
            bool[] chosenPLZs = new bool[postcodeList.Count];  // merkt sich zu welchen PLZ Ortsindizes gehoeren
            if (postcodeList.Count > 0)
                plzMatch = MatchPostcodes(postcodeList, candidates3Gram, plzMatch, plzCandidates, chosenPLZs);

            if (plzMatch == true)
            {
                // Candidates and scores are removed together, so the two lists stay parallel.
                for (int i = candidates3Gram.Count - 1; i >= 0; i--)
                {
                    if (plzCandidates[i] == false)
                    {
                        candidates3Gram.RemoveAt(i);
                        candidateScores.RemoveAt(i);
                    }
                }
                for (int i = chosenPLZs.Length - 1; i >= 0; i--)
                    if (chosenPLZs[i] == false)
                        postcodeList.RemoveAt(i);
                // Trigram candidates that agree with the postcode get base 90. If the postcode
                // index is known, it is also kept, and its city/parts are appended with score 0 as
                // fallbacks.
                basispoints = 90;

                if (correctPostcodeIndex > 0)
                {
                    if (!postcodeList.Contains(correctPostcodeIndex))
                        postcodeList.Add(correctPostcodeIndex);
                    foreach (System.Collections.Generic.KeyValuePair<StreetId, int> s in _streetIdToIndex.GetValuesP(correctPostcodeIndex))
                    {
                        PartId pid = new PartId(s.Key.CityIndex, s.Key.PartIndex);
                        if (!candidates3Gram.Contains(pid))
                        {
                            candidates3Gram.Add(pid);
                            candidateScores.Add(0);
                        }
                    }
                }
                return candidates3Gram;
            }
            else
            {
                // Postcodes were given and one was found exactly, but no trigram candidate fits
                // it. The candidates are dropped, so the street search runs on the postcode alone
                // at base 50.
                if (postcodeList.Count > 0 && correctPostcodeIndex >= 0)
                {
                    basispoints = 50;
                    candidateScores = new List<int>();
                    return new List<PartId>();
                }
                else
                {
                    // Without a usable postcode, the trigram candidates are kept and the postcode
                    // list is cleared.
                    postcodeList.Clear();
                    basispoints = 50;
                    return candidates3Gram;
                }
            }
        }
        /// <summary>
        /// Markiert die Kandidaten und Postleitzahlen, die über die Ortsteile zueinander passen.
        /// </summary>
        /// <param name="postcodeList"></param>
        /// <param name="candidates"></param>
        /// <param name="plzMatch"></param>
        /// <param name="plzCandidates"></param>
        /// <param name="chosenPLZs"></param>
        /// <returns>True, falls mindestens ein Kandidat zu einer Postleitzahl passt.</returns>
        private bool MatchPostcodes(List<int> postcodeList, List<PartId> candidates, bool plzMatch, bool[] plzCandidates, bool[] chosenPLZs)
        {
            // plzMatch is passed by value, so the result reaches the caller only through the
            // return value. plzCandidates must have at least candidates.Count entries and
            // chosenPLZs at least postcodeList.Count entries.
            for (int i = 0; i < candidates.Count; i++)
            {
                foreach (int j in _citypartToPostcodeIndex.GetValues(candidates[i]))
                {
                    if (postcodeList.Contains(j))
                    {
                        plzMatch = true;
                        plzCandidates[i] = true;
                        chosenPLZs[postcodeList.IndexOf(j)] = true;
                    }
                }
            }
            return plzMatch;
        }


        /// <summary>
        /// Markiert die Kandidaten und Postleitzahlen, die über die Ortsteile zueinander passen.
        /// </summary>
        /// <param name="candidates"></param>
        /// <param name="postcodeList"></param>
        /// <param name="plzMatch"></param>
        /// <param name="plzCandidates"></param>
        /// <param name="chosenPLZs"></param>
        /// <returns>True, falls mindestens ein Kandidat zu einer Postleitzahl passt.</returns>
        private bool MatchPostcodes(List<NameId> candidates, List<int> postcodeList, bool plzMatch, bool[] plzCandidates, bool[] chosenPLZs)
        {
            // Same marking as the PartId overload, with the NameId reduced to its (city, part)
            // pair for the postcode lookup; the arguments come in the opposite order.
            for (int i = 0; i < candidates.Count; i++)
            {
                foreach (int j in _citypartToPostcodeIndex.GetValues(new PartId(candidates[i].ObjectIndex, candidates[i].PartIndex)))
                {
                    if (postcodeList.Contains(j))
                    {
                        plzMatch = true;
                        plzCandidates[i] = true;
                        chosenPLZs[postcodeList.IndexOf(j)] = true;
                    }
                }
            }
            return plzMatch;
        }

        /// <summary>
        /// The score is only ever raised. Whole-city candidates (PartIndex &lt; 0) keep their plain
        /// trigram count, and district candidates take the best score over the city name variants
        /// joined with "-" to the district's first name.
        /// </summary>
        private void GetCityTrigramScore(PartId part, string city, ref int trigramScore)
        {
            if (part.PartIndex >= 0)
            {
                int j = 0;
                string secondPart = GetNormalizedCityName(new NameId(part.CityIndex, part.PartIndex, 0));

                for (; _cityNameIdToName.ContainsKey(new NameId(part.CityIndex, -1, j)); j++)
                {
                    string conc = GetNormalizedCityName(new NameId(part.CityIndex, -1, j)) + "-" + secondPart;

                    trigramScore = Math.Max(trigramScore, TrigramScoreCalculator.TrigramScore(conc, city));
                }
            }
        }

        /// <summary>
        /// Appends exactly one score per candidate, in candidate order, so the caller must pass a
        /// score list aligned with the candidates' start (empty in every call here).
        /// </summary>
        private void GetCityAlignmentScore(List<NameId> candidates, ref List<int> candidateScores, string city)
        {
            for (int i = 0; i < candidates.Count; i++)
            {
                // For a district, the score is the best of the district name alone and each
                // city-name-plus-district alignment. mitReim follows only the combined alignment
                // that last raised the best score, and it stays true if the district name alone
                // stays best.
                if (candidates[i].PartIndex >= 0)
                {
                    bool mitReim = true;
                    string namepart = GetNormalizedCityName(candidates[i]);
                    int localAlignment = LocalAlignmentCalculator.OptimalLocalAlignment(namepart, city, true);

                    int j = 0;
                    int scoretemp = localAlignment;
                    for (; _cityNameIdToName.ContainsKey(new NameId(candidates[i].ObjectIndex, -1, j)); j++)
                    {
                        string subpart = GetNormalizedCityName(new NameId(candidates[i].ObjectIndex, -1, j));

                        bool mitReim2diss = false;

                        int scoretemp2 = LocalAlignmentCalculator.OptimalCityAndDistrictAlignment(subpart, namepart, city, true, out mitReim2diss);
                        if (scoretemp < scoretemp2)
                        {
                            scoretemp = Math.Max(scoretemp, scoretemp2);
                            if (mitReim2diss == true)
                            {
                                mitReim = true;
                            }
                            else mitReim = false;
                        }

                    }
                    // If the best combined alignment reports mitReim false, the candidate is
                    // turned into the whole city by setting PartIndex to -1, while its score is
                    // kept.
                    if (mitReim == false)
                    {
                        NameId nid = candidates[i];
                        nid.PartIndex = -1;
                        candidates[i] = nid;
                    }
                    candidateScores.Add(scoretemp);
                }
                else candidateScores.Add(LocalAlignmentCalculator.OptimalLocalAlignment(GetNormalizedCityName(candidates[i]), city, true));
            }
        }

		 /// <summary>
		 /// Für die übergebene Postleitzahl, Stadt und Straße wird nach weiteren Treffer gesucht, wo die Hausnummer vorkommt.
		 /// </summary>
		 /// <param name="postcode"></param>
		 /// <param name="city"></param>
		 /// <param name="street"></param>
		 /// <param name="house"></param>
		 /// <returns></returns>
		public GeocodeResult[] LookForFurtherMatches(string postcode, string city, string street, string house)
		{
			// Each empty argument, an unparsable (negative) house number, an unknown postcode,
			// city or street gives null rather than an empty array.
			if (String.IsNullOrEmpty(postcode) || String.IsNullOrEmpty(city)
				|| String.IsNullOrEmpty(street) || String.IsNullOrEmpty(house))
				return null;

			int hausNr = -1;
			char hausNrZusatz = '\0';
			_countryPlugin.ParseHouseNumber(house, out hausNr, out hausNrZusatz);

			if (hausNr < 0)
				return null;

		
			List<GeocodeResult> results = new List<GeocodeResult>();
			Dictionary<StreetId, bool> resultStreets = new Dictionary<StreetId, bool>();
			// The postcode is looked up exactly as passed, without trimming or plugin
			// normalization.
			if (!_postcodeToIndex.ContainsKey(postcode)) return null;
			int postcodeIndex = _postcodeToIndex.GetValue(postcode);
			int cityIndex = -1;

			foreach (KeyValuePair<StreetId, int> kvp in _streetIdToIndex.GetValuesP(postcodeIndex))
			{
				// The city must equal the first name variant of a whole city (part -1) that has
				// streets under this postcode; the first such city is taken.
				if (GetCityName(new NameId(kvp.Key.CityIndex, -1, 0)).Equals(city))
				{
					cityIndex = kvp.Key.CityIndex;
					break;
				}
			}
			if (cityIndex < 0) 
				return null;
			int streetIndex = -1;

			foreach (KeyValuePair<StreetId, int> kvp in _streetIdToIndex.GetValuesPC(postcodeIndex, cityIndex))
			{
				// The street is compared as given against GetStreetName, and the first matching
				// street name index under the postcode and city is used.
				if (GetStreetName(kvp.Key.StreetNameIndex).Equals(street))
				{
					streetIndex = kvp.Key.StreetNameIndex;
					break;
				}
			}
			if (streetIndex < 0) 
				return null;


            foreach (KeyValuePair<StreetId, int> kvp in _streetIdToIndex.GetValuesPCN(postcodeIndex, cityIndex, streetIndex))
            {
                // resultStreets keeps each StreetId from producing more than one result.
                if (resultStreets.ContainsKey(kvp.Key))
                    continue;

                if (ExistsHouseNumber(kvp.Value, hausNr, hausNrZusatz))
                {
					var result = new GeocodeResult();
					result.City = city;
					result.District = GetCityName(new NameId(kvp.Key.CityIndex, kvp.Key.PartIndex, 0));
					result.Postcode = postcode;
					result.Street = street;

					// Copies are passed by ref, so that a house number adjusted by the section
					// lookup does not change the number checked for the remaining streets.
					int hausnrTemp = hausNr;
					char hausnrZusatzTemp = hausNrZusatz;
					SectionData seg = GetStreetSection(kvp.Value, ref hausnrTemp, ref hausnrZusatzTemp);

                    result.ObjectId = seg.ObjectId;

					// Position and formatted house number are set only when a section was found;
					// the bounding box of the street is set in every case.
					if (seg.ObjectId >= 0)
					{
						if(hausnrTemp > -1)
							result.HouseNumber = _countryPlugin.GetFormattedHouse(hausnrTemp, hausnrZusatzTemp);
						result.GeoPosition = Interpolate(seg, hausnrTemp, hausnrZusatzTemp);
					}
					result.BoundingBox = GetStreetBoundingBox(kvp.Value); 
					results.Add(result);
                   
					resultStreets.Add(kvp.Key, true);
                }
            }
			// No street section with the house number gives null.
			if (results.Count > 0)
				return results.ToArray();
			else return null;
		}


		/// <summary>
		/// Prüft, ob der übergebene String eine Hausnummer ist.
		/// Sprich: Ist die Straße ganz nur aus Zahlen zusamengesetzt?
		/// </summary>
		/// <param name="number">Kandidat, der eine Hausnummer oder eine Straße sein könnte.</param>
		/// <param name="candidates"></param>
		/// <returns>True, falls number nach dem parsen noch eine Hausnummer ist.</returns>
		private bool IsNumberStreet(string number, List<PartId> candidates)
		{
			// Info: Diese Funktion prüft nur auf "Zahlenstraßen", also Straßen, die nur aus Zahlen bestehen, wie "2578 63".
			// Hausnummern sollten bereits vorher geparst und auf die Postfachregel (Format "number" + "whitespace" + "number" getestet worden sein.

			for (int i = 0; i < candidates.Count; i++)
			{
				// The loop runs over every candidate and reads candidates[i], so all candidates
				// are checked.
				foreach (int pcIndex in _citypartToPostcodeIndex.GetValues(candidates[i]))
				{
					// Compares the input with the normalized names of all streets of each
					// candidate's city under each of its postcodes; the first equal name ends the
					// search.
					foreach (System.Collections.Generic.KeyValuePair<StreetId, int> s in _streetIdToIndex.GetValuesPC(pcIndex, candidates[i].CityIndex))
					{
						if (GetNormalizedStreetName(s.Key.StreetNameIndex).Equals(number))
							return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Falls Überstimmung mit Straßenname gefunden wird. 
		/// Die Hausnummer wird danach gefiltert.
		/// </summary>
		/// <param name="candidates">Liste von ( ortsindex, partindex )-Tupeln.</param>
		/// <param name="candidateScores">Score des Candidates von vorheriger Suche in candidates.</param>
		/// <param name="postcodeList"></param>
		/// <param name="street">Straßenname mit Hausnummer</param>
		/// <param name="cityLength"></param>
		/// <param name="basispoints"></param>
		/// <param name="correctPostcodeIndex"></param>
		/// <param name="correctPostcode"></param>
		/// <param name="nonLatinCityInput"></param>
		/// <returns></returns>
		/// <remarks>
		/// Diese Funktion muss die Straße als eingabeparameter erhalten.
		/// Falls keine Straße übergeben wird, so soll die Funktion ein GeocodeResult mit City und Postleitzahl zurückgeben,
		/// also die Information über den Stadtbereich.
		/// </remarks>
		private GeocodeResult GeocodeStreet(List<PartId> candidates, List<int> candidateScores, List<int> postcodeList, string street, int cityLength, int basispoints, int correctPostcodeIndex, string correctPostcode, bool nonLatinCityInput)
		{
			GeocodeResult result = GeocodeResult.CreateEmpty();

			// When there are neither candidates nor postcodes, every quality is 0. Past this
			// check, at least one of the two lists is non-empty, and GeocodeStreet_NoStreet relies
			// on that when it reads postcodeList[0].
			if (postcodeList.Count == 0 && candidates.Count == 0)
			{
				result = GeocodeResult.CreateEmpty();
				result.CityQuality = 0;
				result.StreetQuality = 0;
				result.AddressQuality = 0;

				return result;
			}


            bool hasStreet = false;
            // A postbox counts as no street, just like an empty string.
            if (!street.Equals(string.Empty))
            {
                if (!_countryPlugin.IsPostbox(street))
                    hasStreet = true;
            }

            // Input that is only a house number goes to the no-street path, unless a candidate
            // city really has a street with that numeric name.
            if (!hasStreet || (_countryPlugin.IsOnlyHouseNumber(street) && !IsNumberStreet(street, candidates)))
            {
                return GeocodeStreet_NoStreet(candidates, candidateScores, postcodeList, street, cityLength, basispoints, correctPostcodeIndex, correctPostcode, nonLatinCityInput, hasStreet);
            }
            else
            {
                // only straße, but no pc -> more than one cities!
                if (postcodeList.Count == 0)
                    return GeocodeStreet_NoPostcode(candidates, candidateScores, street, cityLength, basispoints, nonLatinCityInput);
                // no city, only pc and straße
                else if (candidates.Count == 0)
                    return GeocodeStreet_NoCandidates(postcodeList, street, basispoints, correctPostcodeIndex, correctPostcode, nonLatinCityInput);

                // Only this variant is passed neither the postcode list nor basispoints.
                return GeocodeStreet_WithPostcodeAndCandidates(candidates, candidateScores, street, cityLength, correctPostcodeIndex, correctPostcode, nonLatinCityInput);
            }
		}

        private GeocodeResult GeocodeStreet_NoStreet(List<PartId> candidates, List<int> candidateScores, List<int> postcodeList, string street, int cityLength, int basispoints, int correctPostcodeIndex, string correctPostcode, bool nonLatinCityInput, bool hasStreet)
        {
            // numOfCandidatesThatMatters limits the quality spread to the top three candidates,
            // and sumOfCandidateScores is the divisor that lowers city quality when other
            // candidates score close to the best one.
            int numOfCandidatesThatMatters = -1;
            int sumOfCandidateScores = 0;

            StreetId sid = new StreetId(-1, -1, -1, -1);

            GeocodeResult result = GeocodeResult.CreateEmpty();

            bool postcodeListEmpty = postcodeList.Count == 0;



            //Teil für leere Straße
            //in diesen Teilkästen bleiben hausnummer, sectionid usw auf -1
            if (candidates.Count == 0)
            {
                // With no candidates, the first postcode gives the city (if GetCityIndex finds
                // one), the position and the box. City quality is basispoints times the postcode
                // score, so a score of 1 at base 50 gives 50.
                int cityIndex = GetCityIndex(postcodeList[0]);
                if (cityIndex >= 0)
                {
                    // Name variant 1 is used for input written in the country-specific alphabet,
                    // and variant 0 otherwise; the same choice is made for the first candidate
                    // below.
                    if (nonLatinCityInput)
                        result.City = GetCityName(new NameId(cityIndex, -1, 1));
                    else
                        result.City = GetCityName(new NameId(cityIndex, -1, 0));
                }
                result.Postcode = GetPostcode(postcodeList[0]);
                result.CityQuality = (int)(basispoints * GetPostcodeScore(GetPostcode(postcodeList[0]), correctPostcode));

                result.GeoPosition = GetPostcodeCentroid(postcodeList[0]);
                result.BoundingBox = GetPostcodeBoundingBox(postcodeList[0]);
                result.StreetQuality = 0;
                result.Country = _countryCode;
                result.AddressQuality = AddressQuality(result.CityQuality, result.StreetQuality);

                return result;
            }

            int hausnummer = -1;
            char hausnummerZusatz = '\0';

            PartId firstCand = candidates[0];
            if (nonLatinCityInput)
                result.City = GetCityName(new NameId(firstCand.CityIndex, -1, 1));
            else
                result.City = GetCityName(new NameId(firstCand.CityIndex, -1, 0));
            if (firstCand.PartIndex >= 0)
                result.District = GetCityName(new NameId(firstCand.CityIndex, firstCand.PartIndex, 0));

            numOfCandidatesThatMatters = Math.Min(3, candidates.Count);
            sumOfCandidateScores = candidateScores[0];
            // A rival adds its score minus its gap to the best, with a floor of 0. For scores [10,
            // 8, 5] in different cities, the sum is 10 + 6 + 0 = 16. Rivals from the same city
            // count only when the best candidate is a whole city and there are more than three
            // candidates.
            for (int i = 1; i < numOfCandidatesThatMatters; i++)
                if ((candidates[0].PartIndex < 0 && candidates.Count > 3) || candidates[0].CityIndex != candidates[i].CityIndex)
                    sumOfCandidateScores += Math.Max(0, candidateScores[i] - Math.Max(0, candidateScores[0] - candidateScores[i]));

            // With no postcode, the quality is 25 times the share of the best score plus its
            // coverage of the city length. With the sum 16 and a city length of 8, this gives 25 *
            // (0.625 + min(1, 10/10)), which is 40.
            if (postcodeListEmpty)
                result.CityQuality = (int)(25f * ((float)candidateScores[0] / (float)sumOfCandidateScores + Math.Min(1f, candidateScores[0] / (float)(cityLength + 2))));


            sid = new StreetId(-1, -1, -1, -1);
            // Only real street input is searched in the first candidate's city; a StreetNameIndex
            // of -1 means no such street was found.
            if (hasStreet)
                sid = HasStreetWithCityName(candidates[0]);

            if (sid.StreetNameIndex > -1)
            {
                // The internal street index gives the sections for the house-number search and the
                // street bounding box.
                int i = _streetIdToIndex.GetValue(sid);

                //Suche angegebene Hausnummer und bestimme Punkt/Section.
                _countryPlugin.SearchHouseNumber(street, out hausnummer, out hausnummerZusatz);   //evtl. unteringfo was nicht gefunden wurde

                // The house number is passed by ref, so the formatted number and the interpolation
                // use the value after the section lookup, and -1 there means no number is shown.
                SectionData section = GetStreetSection(i, ref hausnummer, ref hausnummerZusatz);

                result.ObjectId = section.ObjectId;
                if (section.ObjectId >= 0)
                {
                    if (hausnummer > -1)
                        result.HouseNumber = _countryPlugin.GetFormattedHouse(hausnummer, hausnummerZusatz);
                    result.GeoPosition = Interpolate(section, hausnummer, hausnummerZusatz);
                }


                result.Postcode = GetPostcode(sid.PostcodeIndex);
                result.BoundingBox = GetStreetBoundingBox(i);
                if (postcodeListEmpty)
                {
                    // If no postcode was entered and the street has an empty postcode, the quality
                    // from above is doubled.
                    if (string.IsNullOrEmpty(result.Postcode))
                        result.CityQuality = 2 * result.CityQuality;
                }
                else result.CityQuality = (int)(basispoints * (0.8 + 0.2 * GetPostcodeScore(GetPostcode(sid.PostcodeIndex), correctPostcode))
                                        * ((float)candidateScores[0] / (float)sumOfCandidateScores));

                result.StreetQuality = 50;
            }
            else // ohne Straße
                if (postcodeListEmpty)
                {
                    result.StreetQuality = 0;
                    // The postcode is shown only when the city part has exactly one, and quality
                    // is doubled when that single postcode is empty.
                    List<int> pcs = _citypartToPostcodeIndex.GetValueList(firstCand);
                    if (pcs.Count == 1)
                    {
                        result.Postcode = GetPostcode(pcs[0]);
                    }

                    List<int> postcodeIndexList = _citypartToPostcodeIndex.GetValueList(firstCand);
                    if (postcodeIndexList.Count == 1 && string.IsNullOrEmpty(GetPostcode(postcodeIndexList[0])))
                        result.CityQuality = 2 * result.CityQuality;

                    result.GeoPosition = GetCityCentroid(firstCand);
                    result.BoundingBox = GetCityBoundingBox(firstCand);
                }
                else
                {
                    int foundCorrect = Int32.MinValue;

                    // The known postcode is used if the best candidate's city/part has streets
                    // under it. Otherwise, a postcode from the list is used only if exactly one
                    // fits; a second fit resets foundCorrect and leaves it ambiguous.
                    if (correctPostcodeIndex >= 0 && _streetIdToIndex.ContainsPCP(correctPostcodeIndex, candidates[0].CityIndex, candidates[0].PartIndex))
                        foundCorrect = correctPostcodeIndex;
                    else
                    {
                        for (int i = 0; i < postcodeList.Count; i++)
                        {
                            if (_streetIdToIndex.ContainsPCP(postcodeList[i], candidates[0].CityIndex, candidates[0].PartIndex))
                            {
                                if (foundCorrect >= 0)
                                {
                                    foundCorrect = Int32.MinValue;
                                    break;
                                }
                                else foundCorrect = postcodeList[i];
                            }
                        }
                    }

                    if (foundCorrect >= 0)
                    {
                        result.Postcode = GetPostcode(foundCorrect);
                        PG pg = new PG();
                        pg.PostcodeIndex = foundCorrect;
                        pg.CityIndex = candidates[0].CityIndex;
                        pg.PartIndex = candidates[0].PartIndex;
                        result.CityQuality = (int)(basispoints * (0.8 + 0.2 * GetPostcodeScore(GetPostcode(postcodeList[postcodeList.IndexOf(foundCorrect)]), correctPostcode))
                                        * ((float)candidateScores[0] / (float)sumOfCandidateScores));
                        // If the centroid or box of this postcode/city/part combination cannot be
                        // computed, the position falls back to an empty point and an empty
                        // bounding box instead of failing the geocode.
                        try
                        {
                            result.GeoPosition = GetPGCentroid(pg);
                            result.BoundingBox = GetPGBoundingBox(pg);
                        }
                        catch
                        {
                            result.GeoPosition = System.Drawing.Point.Empty;
                            result.BoundingBox = new BoundingBox();
                        }
                    }
                    else
                    {
                        // Search first match in the list.
                        result.CityQuality = 10; // Nicht ganz ehrlich, aber zumindest unter 50 da wir die PLZ nicht richtig gewertet haben
                        // In the ambiguous or no-fit case, the first listed postcode belonging to
                        // the best candidate sets the quality by the usual formula. The position
                        // is always the candidate's city centroid.
                        for (int i = 0; i < postcodeList.Count; i++)
                        {
                            List<int> postcodeIndexList = _citypartToPostcodeIndex.GetValueList(candidates[0]);
                            if (postcodeIndexList.Contains(postcodeList[i]))
                            {
                                result.CityQuality = (int)(basispoints * (0.8 + 0.2 * GetPostcodeScore(GetPostcode(postcodeList[i]), correctPostcode))
                                                * ((float)candidateScores[0] / (float)sumOfCandidateScores));
                                break;
                            }
                        }

                        result.GeoPosition = GetCityCentroid(candidates[0]);
                        result.BoundingBox = GetCityBoundingBox(candidates[0]);
                    }
                    result.StreetQuality = 0;
                }
            // Every path through the candidate branch ends here, where the country is set and the
            // address quality is derived from the city and street qualities.
            result.Country = _countryCode;
            result.AddressQuality = AddressQuality(result.CityQuality, result.StreetQuality);

            return result;
        }
	}
}
