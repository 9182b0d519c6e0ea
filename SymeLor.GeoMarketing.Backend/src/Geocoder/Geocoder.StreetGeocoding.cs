using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    public partial class Geocoder : ProjectMember, IGeocoder
    {
        /// <summary>
        /// Geocode using a valid postcode and candidate list
        /// </summary>
        /// <param name="candidates">List of 'PartId's which define areas in which to search</param>
        /// <param name="candidateScores">The likelihood of the candidates list existing</param>
        /// <param name="street">The street we are looking for</param>
        /// <param name="cityLength">The number of letters in the city that was used to get the candidate list</param>
        /// <param name="correctPostcodeIndex">The known-correct postcode index</param>
        /// <param name="correctPostcode">The known-correct postcode</param>
        /// <param name="nonLatinCityInput">Whether or not the supplied city name was in a non-latin script</param>
        /// <returns>A complete GeocodeResult, with street and city filed in (used in GeocodeAddress</returns>
        private GeocodeResult GeocodeStreet_WithPostcodeAndCandidates(List<PartId> candidates,
            List<int> candidateScores, String street, int cityLength, int correctPostcodeIndex,
            String correctPostcode, bool nonLatinCityInput)
        {
            // For bestResult
            StreetId bestStreetId = new StreetId(); 
            // The best* fields hold the winner across every candidate and postcode pair. The
            // currBest* fields inside the loop hold only the winner within one pair.
            int bestStreetIdx = -1;
            int bestHouseIndex = -1;
            char bestLetter = '\0';
            // Starts at Int32.MinValue so the first candidate and postcode pair is always taken,
            // even when its average is negative.
            int bestFinalStreetScore = Int32.MinValue;
            float bestCandidateListScore = -1;
            int bestFinalCityScore = -1; // Not the sum
            int bestFinalStreetQuality = -1; // To compare
            int bestHouseScore = -1;
            // For candidate in candidate list
            StreetSorter ss = new StreetSorter(street);
            int streetScore = Int32.MinValue;
            int streetScoreCandIdx = -1;

            // Parse the input street for numbers and letters
            List<int> inputHousenumHyphenIndices;
            List<char> potentialHouseLetters;
            int[] inputNonNumberStarts;
            int[] inputNonNumberEnds;
            // The starts, ends, hyphen indices and letters parsed here are reused unchanged for
            // every street comparison below.
            _countryPlugin.ParsePossibleHouseNumbers(street, out inputHousenumHyphenIndices, out potentialHouseLetters, out inputNonNumberStarts, out inputNonNumberEnds);

            char[] toCharArray = { '-', ' ' };
            int inputSpaceLength = 0;
            // Separators are dropped, so inputSpaceLength counts only the non-separator
            // characters. For example, "Main St 12-14" gives 4 + 2 + 2 + 2 = 10.
            string[] inputWords = street.Split(toCharArray);
            List<string> inputWordList = new List<string>();
            for (int i = 0; i < inputWords.Length; i++)
            {
                inputWordList.Add(inputWords[i]);
                inputSpaceLength += inputWords[i].Length;
            }
            // This is the input length without the longest house-number run. The sorter uses it to
            // compare against street-name lengths.
            int adjSpaceLength = AdjustLengthsForHouseNumbers(inputSpaceLength,
                street, inputNonNumberStarts, inputNonNumberEnds);

            // Candidate List Score * Street Score (max 100)... 
            // lowest effective candidate list score is 100 * Input Score + Max Street Score
            // lowest effective street score is Candidate List Score + (100 * Input Score)
            //  (works when either one is above average whereas multiplication penalizes one average score)
            for (int i = 0; i < candidates.Count; i++)
            {
                // This records whether the caller's postcode belongs to this candidate at all,
                // independent of the postcode being iterated.
                bool postcodeIsCorrect = _citypartToPostcodeIndex.GetValueList(candidates[i]).Contains(correctPostcodeIndex);
                foreach (int postcode in _citypartToPostcodeIndex.GetValues(candidates[i]))
                {
                    // Reset for each postcode so that scores from a previous pair never carry
                    // over.
                    streetScore = Int32.MinValue;
                    StreetId currBestStreetId = new StreetId();
                    int currBestStreetIdx = -1;
                    int currBestHouseIndex = -1;
                    int currBestHouseScore = -1;
                    char currBestLetter = '\0';
                    ss.Reset();
                    foreach (KeyValuePair<StreetId, int> streetKeyPair in 
                        _streetIdToIndex.GetValuesPCP(postcode, candidates[i].CityIndex, 
                            -1 /* streetId.PartIndex*/))
                    {
                        String body = GetNormalizedStreetName(streetKeyPair.Key.StreetNameIndex);
                        ss.Add(streetKeyPair.Key, streetKeyPair.Value, body, adjSpaceLength);
                    }
                    ss.Sort();
                    foreach (KeyValuePair<StreetId, int> currStreetIdPair in ss.GetAll())
                    {
                        string sName = ss.GetName(currStreetIdPair.Key.StreetNameIndex);
                        int currHouseHyphenIndex = -1;
                        char currLetter = '\0';

                        int tempStreetScore = LocalAlignmentCalculator.CompareStreet(sName, street, inputWordList, inputSpaceLength,
                            inputNonNumberStarts, inputNonNumberEnds, inputHousenumHyphenIndices.ToArray(), potentialHouseLetters.ToArray(), out currHouseHyphenIndex, out currLetter, _countryPlugin.HouseNumberBeforeStreetName);
                        if (candidates[i].PartIndex >= 0 && currStreetIdPair.Key.PartIndex != candidates[i].PartIndex)
                        {
                            // A street outside the candidate's district loses 10 points. Unlike
                            // the other two methods, this penalty is not clamped at zero.
                            tempStreetScore -= 10; // this is more complicated
                        }
                        if (tempStreetScore > streetScore)
                        {
                            // The cutoff rises only on a strict improvement. Streets that tie the
                            // best score are still visited by the tie branch below.
                            ss.SetCutoffScore(tempStreetScore);
                            streetScore = tempStreetScore;
                            currBestStreetId = currStreetIdPair.Key;
                            currBestStreetIdx = currStreetIdPair.Value;
                            currBestLetter = currLetter;
                            currBestHouseIndex = currHouseHyphenIndex;
                            currBestHouseScore = GetHouseNumberScore(currStreetIdPair.Value, currHouseHyphenIndex, currLetter);
                        }
                        else if (tempStreetScore == streetScore && currBestHouseScore < 100)
                        {
                            int currHouseScore = GetHouseNumberScore(currStreetIdPair.Value, currHouseHyphenIndex, currLetter);
                            if (currBestHouseScore < currHouseScore)
                            {
                                // this is longer because we are sorted on street length first
                                currBestStreetId = currStreetIdPair.Key;
                                currBestStreetIdx = currStreetIdPair.Value;
                                currBestLetter = currLetter;
                                currBestHouseIndex = currHouseHyphenIndex;
                                currBestHouseScore = currHouseScore;
                            }
                        }
                    }

                    float postcodeScore = GetPostcodeScore(GetPostcode(currBestStreetId.PostcodeIndex), correctPostcode);
                    // give a weak postcode bonus...something in between original exact postcode score and those other spellings of that postcode
                    if (postcodeIsCorrect)
                    {
                        // Any candidate that owns the correct postcode gets a postcode score of at
                        // least 0.8, even if the matched street lies in another postcode of that
                        // candidate.
                        postcodeScore = Math.Max(postcodeScore, .8f);
                    }

                    // The city score is capped at 1. For example, a candidate score of 4 with a
                    // city length of 5 gives 0.8.
                    float candidateListScore = Math.Min(1, (float)candidateScores[i] / (float)cityLength);
                    // This averages the postcode and city fractions on a 0..100 scale. For
                    // example, 1.0 and 0.8 give (int)(100 * 0.9) = 90.
                    int candidateListScoreInt = (int)(100 * ((postcodeScore + candidateListScore) / 2));
                    int streetScoreInt = streetScore;

                    // Averaging rather than multiplying keeps a pair competitive when only one of
                    // the two scores is high. For example, 90 and 70 give 80.
                    int avgScore = (candidateListScoreInt + streetScoreInt) / 2;
                    // Ties on the average are broken first by the higher city score, then by the
                    // higher house-number score.
                    if ((bestFinalStreetScore < avgScore ||
                        (bestFinalStreetScore == avgScore && candidateListScoreInt > bestFinalCityScore) ||
                        ((bestFinalStreetScore == avgScore) && (candidateListScoreInt == bestFinalCityScore)) &&
                        bestHouseScore < currBestHouseScore))
                    {
                        bestFinalStreetScore = avgScore;
                        bestFinalStreetQuality = streetScoreInt;
                        bestFinalCityScore = candidateListScoreInt;
                        bestHouseScore = currBestHouseScore;
                        streetScoreCandIdx = i;
                        bestStreetId = currBestStreetId;
                        bestStreetIdx = currBestStreetIdx;
                        bestHouseIndex = currBestHouseIndex;
                        bestLetter = currBestLetter;
                        bestCandidateListScore = candidateListScore;
                    }
                }
            }

            // handle special situations
            if (correctPostcodeIndex != bestStreetId.PostcodeIndex)
            {
                // Is the output not in the correct postcode?

                // Look for a matching street at the selected output locale
                //   if we get a match, use that instead
                if (!ExistsHouseNumber(bestStreetIdx, bestHouseIndex, bestLetter))
                {
                    List<StreetId> sameCityAndStreetNameButOtherPostcode = new List<StreetId>();

                    // This requires a winning candidate. With an empty candidate list,
                    // streetScoreCandIdx stays -1 and indexing fails.
                    foreach (int currPostcode in _citypartToPostcodeIndex.GetValues(new PartId(candidates[streetScoreCandIdx].CityIndex, candidates[streetScoreCandIdx].PartIndex)))
                    {
                        foreach (KeyValuePair<StreetId, int> streetKeyPair in
                            _streetIdToIndex.GetValuesPCN(currPostcode, candidates[streetScoreCandIdx].CityIndex,
                                bestStreetId.StreetNameIndex))
                        {
                            // A candidate without a district (PartIndex -1) accepts streets from
                            // every district. Otherwise the district must match.
                            if (candidates[streetScoreCandIdx].PartIndex == -1 ||
                                streetKeyPair.Key.PartIndex == candidates[streetScoreCandIdx].PartIndex)
                            {
                                if (ExistsHouseNumber(streetKeyPair.Value, bestHouseIndex, bestLetter))
                                {
                                    sameCityAndStreetNameButOtherPostcode.Add(streetKeyPair.Key);
                                }
                            }
                        }
                    }

                    // Among those matches, select the one which is closest to the postcode
                    if (sameCityAndStreetNameButOtherPostcode.Count > 0)
                    {
                        int bestMatchIndex = -1;
                        float bestMatchScore = -1;
                        for (int i = 0; i < sameCityAndStreetNameButOtherPostcode.Count; i++)
                        {
                            String postcodeCorrected = GetPostcode(sameCityAndStreetNameButOtherPostcode[i].PostcodeIndex);
                            float matchScore = GetPostcodeScore(postcodeCorrected, correctPostcode);
                            // The strict comparison keeps the earliest of several equally close
                            // postcodes.
                            if (bestMatchScore < matchScore)
                            {
                                bestMatchScore = matchScore;
                                bestMatchIndex = i;
                            }
                        }

                        bestStreetId = new StreetId(
                            sameCityAndStreetNameButOtherPostcode[bestMatchIndex].PostcodeIndex,
                            sameCityAndStreetNameButOtherPostcode[bestMatchIndex].CityIndex,
                            sameCityAndStreetNameButOtherPostcode[bestMatchIndex].PartIndex,
                            sameCityAndStreetNameButOtherPostcode[bestMatchIndex].StreetNameIndex);
                        bestStreetIdx = _streetIdToIndex.GetValue(bestStreetId);

                        // The city score is recomputed with the replacement postcode's similarity.
                        // For example, a match score of 0.6 and a candidate fraction of 0.8 give
                        // 70.
                        bestFinalCityScore = (int)(100 * ((bestMatchScore + bestCandidateListScore) / 2f));
                    }
                }
            }

            // Using the best matching street change, get back the object for returning
            GeocodeResult result = GeocodeResult.CreateEmpty();
            // Script selector 1 returns the non-Latin city name so that the output matches the
            // input script. District names always use 0.
            if (nonLatinCityInput)
            {
                result.City = GetCityName(new NameId(bestStreetId.CityIndex, -1, 1));
            }
            else
            {
                result.City = GetCityName(new NameId(bestStreetId.CityIndex, -1, 0));
            }
            if (bestStreetId.PartIndex >= 0)
            {
                result.District = GetCityName(new NameId(bestStreetId.CityIndex, bestStreetId.PartIndex, 0));
            }
            result.Postcode = GetPostcode(bestStreetId.PostcodeIndex);
            result.Street = GetStreetName(bestStreetId.StreetNameIndex);
            result.Country = _countryCode;

            //Clamp following values to [0,100]
            result.CityQuality = Math.Max(0, Math.Min(100, bestFinalCityScore));
            result.StreetQuality = Math.Max(0, Math.Min(100, bestFinalStreetQuality));

            result.AddressQuality = AddressQuality(result.CityQuality, result.StreetQuality);
            int houseNumber = bestHouseIndex;
            char houseLetter = bestLetter;
            // GetStreetSection may move houseNumber and houseLetter to a number that actually
            // exists. The originals are kept in bestHouseIndex and bestLetter for the check below.
            SectionData data = GetStreetSection(bestStreetIdx, ref houseNumber, ref houseLetter);

            result.ObjectId = data.ObjectId;
            if (data.ObjectId >= 0)
            {
                if (houseNumber > -1)
                {
                    result.HouseNumber = _countryPlugin.GetFormattedHouse(houseNumber, houseLetter);
                }

                result.GeoPosition = Interpolate(data, houseNumber, houseLetter);
            }

            // Subtract quality if the actual matched housnumberindex is different from the matching candidate
            if ((bestHouseIndex < 0 || (bestHouseIndex != houseNumber || bestLetter != houseLetter)))
            {
                if (result.StreetQuality == 100)
                {
                    result.StreetQuality = 99;
                }
            }

            result.BoundingBox = GetStreetBoundingBox(bestStreetIdx);

            // When the street match is weak but the postcode is known, every street in that
            // postcode is rescored regardless of city. The first result is replaced only if the
            // new score exceeds 85.
            if (result.StreetQuality < 70 && correctPostcodeIndex >= 0)
            {
                // Starts at -1, so streets scoring below zero are never selected by the retry.
                bestFinalStreetScore = -1;
                bestStreetId = new StreetId();
                bestStreetIdx = -1;
                bestHouseIndex = -1;
                bestHouseScore = -1;
                bestLetter = '\0';
                ss.Reset();
                foreach (KeyValuePair<StreetId, int> streetKeyPair in
                    _streetIdToIndex.GetValuesP(correctPostcodeIndex))
                {
                    String body1 = GetNormalizedStreetName(streetKeyPair.Key.StreetNameIndex);
                    ss.Add(streetKeyPair.Key, streetKeyPair.Value, body1, adjSpaceLength);
                }
                ss.Sort();
                foreach (KeyValuePair<StreetId, int> currStreetIdPair in ss.GetAll())
                {
                    string sName = ss.GetName(currStreetIdPair.Key.StreetNameIndex);
                    int currHouseHyphenIndex = -1;
                    char currLetter = '\0';

                    int tempStreetScore = LocalAlignmentCalculator.CompareStreet(sName, street, inputWordList, inputSpaceLength,
                        inputNonNumberStarts, inputNonNumberEnds, inputHousenumHyphenIndices.ToArray(), potentialHouseLetters.ToArray(), out currHouseHyphenIndex, out currLetter, _countryPlugin.HouseNumberBeforeStreetName);
                    if (tempStreetScore > bestFinalStreetScore)
                    {
                        ss.SetCutoffScore(tempStreetScore);
                        bestFinalStreetScore = tempStreetScore;
                        bestStreetId = currStreetIdPair.Key;
                        bestStreetIdx = currStreetIdPair.Value;
                        bestHouseIndex = currHouseHyphenIndex;
                        bestHouseScore = GetHouseNumberScore(currStreetIdPair.Value, currHouseHyphenIndex, currLetter);
                        bestLetter = currLetter;
                    }
                    else if (tempStreetScore == bestFinalStreetScore && bestHouseScore < 100)
                    {
                        int currHouseScore = GetHouseNumberScore(currStreetIdPair.Value, currHouseHyphenIndex, currLetter);
                        if (bestHouseScore < currHouseScore)
                        {
                            // this is longer because we are sorted on street length first
                            bestStreetId = currStreetIdPair.Key;
                            bestStreetIdx = currStreetIdPair.Value;
                            bestHouseIndex = currHouseHyphenIndex;
                            bestHouseScore = currHouseScore;
                            bestLetter = currLetter;
                        }
                    }
                }
                int adjustedStreetScore = bestFinalStreetScore;
                if (adjustedStreetScore > 85)
                {
                    result = GeocodeResult.CreateEmpty();
                    if (nonLatinCityInput)
                    {
                        result.City = GetCityName(new NameId(bestStreetId.CityIndex, -1, 1));
                    }
                    else
                    {
                        result.City = GetCityName(new NameId(bestStreetId.CityIndex, -1, 0));
                    }
                    if (bestStreetId.PartIndex >= 0)
                    {
                        result.District = GetCityName(new NameId(bestStreetId.CityIndex, bestStreetId.PartIndex, 0));
                    }
                    result.Postcode = GetPostcode(bestStreetId.PostcodeIndex);
                    result.Street = GetStreetName(bestStreetId.StreetNameIndex);
                    result.Country = _countryCode;

                    //only postcode match:
                    result.CityQuality = 50;
                    // The raw alignment score is used without clamping. It is above 85 at this
                    // point.
                    result.StreetQuality = adjustedStreetScore;

                    result.AddressQuality = AddressQuality(result.CityQuality, result.StreetQuality);
                    houseNumber = bestHouseIndex;
                    houseLetter = bestLetter;
                    data = GetStreetSection(bestStreetIdx, ref houseNumber, ref houseLetter);

                    result.ObjectId = data.ObjectId;
                    if (data.ObjectId >= 0)
                    {
                        if (houseNumber > -1)
                        {
                            result.HouseNumber = _countryPlugin.GetFormattedHouse(houseNumber, houseLetter);
                        }

                        result.GeoPosition = Interpolate(data, houseNumber, houseLetter);
                    }

                    // Subtract quality if the actual matched housnumberindex is different from the matching candidate
                    if (bestHouseIndex < 0 || bestHouseIndex != houseNumber || bestLetter != houseLetter)
                    {
                        if (result.StreetQuality == 100)
                        {
                            result.StreetQuality = 99;
                        }
                    }

                    result.BoundingBox = GetStreetBoundingBox(bestStreetIdx);
                }
            }

            return result;
        } // of GeocodeStreet_WithPostcodeAndCandidates()

        /// <summary>
        /// Look up a street given a list of possible postcodes, without knowing the city components ahead of time
        /// Essentially used to geocode a street when a postcode has been specified incorrectly and is not in the GMI.
        /// </summary>
        /// <param name="postcodeList">List of GMI Indices of postcodes to try. Generally this was created from
        ///     levenshtein distance string comparison</param>
        /// <param name="street">the street we are looking for</param>
        /// <param name="basispoints">how much to discount the postcode score by. 
        ///     Generally this was the weighted lev distance between the supplied postcode and a matched postcode</param>
        /// <param name="correctPostcodeIndex">The known-correct postcode index</param>
        /// <param name="correctPostcode">The known-correct postcode</param>
        /// <param name="nonLatinCityInput">Whether or not the supplied city name was in a non-latin script</param>
        /// <returns>A GeocodeResult object, with partial fields set.
        /// On fail, a GeocodeResult with no fields set</returns>
        private GeocodeResult GeocodeStreet_NoCandidates(List<int> postcodeList, String street, 
            int basispoints, int correctPostcodeIndex, String correctPostcode, bool nonLatinCityInput)
        {
            // This is returned unchanged (empty) when postcodeList is empty.
            GeocodeResult closestSoFar = GeocodeResult.CreateEmpty();

            // Parse and split the input body
            List<int> inputHousenumHyphenIndices;
            List<char> potentialHouseLetters;
            int[] inputNonNumberStarts;
            int[] inputNonNumberEnds;
            _countryPlugin.ParsePossibleHouseNumbers(street, out inputHousenumHyphenIndices, out potentialHouseLetters, out inputNonNumberStarts, out inputNonNumberEnds);

            char[] toCharArray = { '-', ' ' };
            int inputSpaceLength = 0;
            string[] inputWords = street.Split(toCharArray);
            List<string> inputWordList = new List<string>();
            for (int i = 0; i < inputWords.Length; i++)
            {
                inputWordList.Add(inputWords[i]);
                inputSpaceLength += inputWords[i].Length;
            }
            int adjSpaceLength = AdjustLengthsForHouseNumbers(inputSpaceLength,
                street, inputNonNumberStarts, inputNonNumberEnds);

            // find the best street in these postcode

            // For bestResult
            int bestHouseIndex = -1;
            char bestLetter = '\0';
            // Despite its name, this tracks the house-number score of the current winner and is
            // used only as the last tie-breaker.
            int bestStreetScore = -1;
            // For candidate in candidate list
            int streetScore = Int32.MinValue;
            StreetSorter ss = new StreetSorter(street);

            for (int j = 0; j < postcodeList.Count; j++ )
            {
                int postcode = postcodeList[j];
                streetScore = Int32.MinValue;
                StreetId currBestStreetId = new StreetId();
                int currBestStreetIdx = -1;
                int currBestHouseIndex = -1;
                int currBestHouseScore = -1;
                char currBestLetter = '\0';
                ss.Reset();
                foreach (KeyValuePair<StreetId, int> streetKeyPair in
                    _streetIdToIndex.GetValuesP(postcode))
                {
                    String body = GetNormalizedStreetName(streetKeyPair.Key.StreetNameIndex);
                    ss.Add(streetKeyPair.Key, streetKeyPair.Value, body, adjSpaceLength);
                }
                ss.Sort();
                foreach (KeyValuePair<StreetId, int> currStreetIdPair in ss.GetAll())
                {
                    int currHouseHyphenIndex = -1;
                    char currLetter = '\0';

                    string sName = ss.GetName(currStreetIdPair.Key.StreetNameIndex);

                    int tempStreetScore = LocalAlignmentCalculator.CompareStreet(sName, street, inputWordList, inputSpaceLength,
                        inputNonNumberStarts, inputNonNumberEnds, inputHousenumHyphenIndices.ToArray(), potentialHouseLetters.ToArray(), out currHouseHyphenIndex, out currLetter, _countryPlugin.HouseNumberBeforeStreetName);
                    // Streets outside the known-correct postcode, or all streets when it is
                    // unknown, lose 10 points, clamped at zero.
                    if (correctPostcodeIndex < 0 || currStreetIdPair.Key.PostcodeIndex != correctPostcodeIndex)
                    {
                        tempStreetScore = Math.Max(0, tempStreetScore - 10);
                    }
                    if (tempStreetScore > streetScore)
                    {
                        ss.SetCutoffScore(tempStreetScore);
                        streetScore = tempStreetScore;
                        currBestStreetId = currStreetIdPair.Key;
                        currBestStreetIdx = currStreetIdPair.Value;
                        currBestHouseIndex = currHouseHyphenIndex;
                        currBestHouseScore = GetHouseNumberScore(currStreetIdPair.Value, currHouseHyphenIndex, currLetter);
                        currBestLetter = currLetter;
                    }
                    else if (tempStreetScore == streetScore && currBestHouseScore < 100)
                    {
                        int currHouseScore = GetHouseNumberScore(currStreetIdPair.Value, currHouseHyphenIndex, currLetter);
                        if (currBestHouseScore < currHouseScore)
                        {
                            // this is longer because we are sorted on street length first
                            currBestStreetId = currStreetIdPair.Key;
                            currBestStreetIdx = currStreetIdPair.Value;
                            currBestHouseIndex = currHouseHyphenIndex;
                            currBestHouseScore = currHouseScore;
                            currBestLetter = currLetter;
                        }
                    }
                }
                // The city quality is the postcode similarity scaled by basispoints. For example,
                // 80 * 0.5 gives 40.
                int matchPoints = (int)(basispoints * this.GetPostcodeScore(this.GetPostcode(postcodeList[j]), correctPostcode));
                int bestMatchedAddQuality = AddressQuality(matchPoints, streetScore);
                // A pair wins on address quality, then on city quality, then on house-number
                // score.
                if (bestMatchedAddQuality > closestSoFar.AddressQuality || 
                    ((bestMatchedAddQuality == closestSoFar.AddressQuality) &&
                     (matchPoints > closestSoFar.CityQuality || (matchPoints == closestSoFar.CityQuality && (bestStreetScore < currBestHouseScore)))))
                {
                    bestStreetScore = currBestHouseScore;
                    closestSoFar.StreetQuality = streetScore;
                    closestSoFar.CityQuality = matchPoints;
                    closestSoFar.AddressQuality = bestMatchedAddQuality;
                    closestSoFar.Street = GetStreetName(currBestStreetId.StreetNameIndex); 
                    if (nonLatinCityInput)
                    {
                        closestSoFar.City = GetCityName(new NameId(currBestStreetId.CityIndex, -1, 1)); 
                    }
                    else
                    {
                        closestSoFar.City = GetCityName(new NameId(currBestStreetId.CityIndex, -1, 0)); 
                    }
                    if (currBestStreetId.PartIndex >= 0)
                    {
                        closestSoFar.District = GetCityName(new NameId(currBestStreetId.CityIndex, currBestStreetId.PartIndex, 0)); 
                    }
                    closestSoFar.Postcode = GetPostcode(currBestStreetId.PostcodeIndex); 
                    closestSoFar.Country = this._countryCode;
                    bestHouseIndex = currBestHouseIndex;
                    bestLetter = currBestLetter;

                    int houseNumber = bestHouseIndex;
                    char houseLetter = bestLetter;
                    SectionData data = GetStreetSection(currBestStreetIdx, ref houseNumber, ref houseLetter);
                    closestSoFar.ObjectId = data.ObjectId; 
                    if (data.ObjectId >= 0)
                    {
                        if (houseNumber > -1)
                        {
                            closestSoFar.HouseNumber = _countryPlugin.GetFormattedHouse(houseNumber, houseLetter);
                        }

                        closestSoFar.GeoPosition = Interpolate(data, houseNumber, houseLetter);
                        // The bounding box is set only when a section object was found. Otherwise
                        // it keeps the value from CreateEmpty or from an earlier winner.
                        closestSoFar.BoundingBox = GetStreetBoundingBox(currBestStreetIdx);
                    }

                    // Subtract quality if the actual matched housnumberindex is different from the matching candidate
                    if (bestHouseIndex < 0 || (bestHouseIndex != houseNumber || bestLetter != houseLetter))
                    {
                        if (closestSoFar.StreetQuality == 100)
                        {
                            closestSoFar.StreetQuality = 99;
                        }
                    }
                }
            }

            return closestSoFar;
        }

        /// <summary>
        /// Unless it turns out to be empty, this is the official house length we will search with
        /// </summary>
        /// <param name="inputLength">the length of input, ignoring number differences</param>
        /// <param name="street">Street of the input string</param>
        /// <param name="houseNumberBeginnings">array of ints for the beginning of the number in the street</param>
        /// <param name="houseNumberEndings">array of ints for the end of the number in the street</param>
        /// <returns>adjusted length</returns>
        private static int AdjustLengthsForHouseNumbers(int inputLength, string street,
            int[] houseNumberBeginnings, int[] houseNumberEndings)
        {
            // The longest house-number run is removed from the length. Its separators are added
            // back because Split already excluded them from inputLength.
            int adjustedLength = inputLength;

            int maxLength = 0;
            int indexToRemove = -1;
            // Start and end arrays must be the same length. With no runs, the length is returned
            // unchanged.
            for (int i = 0; i < houseNumberBeginnings.Length; i++)
            {
                int actualLength = (houseNumberEndings[i] - houseNumberBeginnings[i]) + 1;
                // The strict comparison keeps the first of several runs of equal length.
                if (maxLength < actualLength)
                {
                    maxLength = actualLength;
                    indexToRemove = i;
                }
            }

            if (indexToRemove > -1)
            {
                for (int i = houseNumberBeginnings[indexToRemove]; i <= houseNumberEndings[indexToRemove]; i++)
                {
                    // Example: for the run "12-14", maxLength is 5 with one hyphen. So 10 + 1 - 5
                    // = 6 letters of street name remain.
                    if (street[i].Equals(' ') || street[i].Equals('-'))
                    {
                        adjustedLength++;
                    }
                }
                adjustedLength -= maxLength;
            }

            return adjustedLength;
        }

        /// <summary>
        /// Select a street from a list of candidates, without knowing the postcode
        /// 
        /// Score is determined by:
        ///   Postcode score * Street score
        ///   Actual candidate score + ( 100 * confidence score for the candidate )
        /// Values less than 100 of either score are therefore used as weight factors
        /// Essentially an extension of the above postcode function.
        /// 
        /// </summary>
        /// <param name="candidates">PartIds of citypart combinations to search</param>
        /// <param name="candidateScores">confidence score of the candidate</param>
        /// <param name="street">The street the user supplied, to look for</param>
        /// <param name="cityLength">The user-supplied length of the city string. Use to predict user postal laziness</param>
        /// <param name="basispoints">hmm seems sketchy?</param>
        /// <param name="nonLatinCityInput">true if the city input given is not latin</param>
        /// <returns>An unscored GeocodeResult (postcode id, city id, streetid and HN filled in)</returns>
        private GeocodeResult GeocodeStreet_NoPostcode(List<PartId> candidates, List<int> candidateScores,  
            String street, int cityLength, int basispoints, bool nonLatinCityInput)
        {
            // For bestResult

            StreetId bestStreetId = new StreetId();
            // Tracks the raw street score of the winner, which is reported as StreetQuality.
            int bestStreetIdx = -1;
            int bestHouseIndex = -1;
            char bestLetter = '\0';
            int bestStreetScore = -1;
            // Starts at Int32.MinValue so the first candidate always wins.
            int bestFinalStreetScore = Int32.MinValue;
            int bestFinalCityScore = -1;
            int bestHouseScore = -1;
            int bestCandIdx = -1; // final

            // For candidate in candidate list
            int streetScore = Int32.MinValue;

            StreetSorter ss = new StreetSorter(street);
            
            // Parse the body
            List<int> inputHousenumHyphenIndices;
            List<char> potentialHouseLetters;
            int[] inputNonNumberStarts;
            int[] inputNonNumberEnds;
            _countryPlugin.ParsePossibleHouseNumbers(street, out inputHousenumHyphenIndices, out potentialHouseLetters, out inputNonNumberStarts, out inputNonNumberEnds);

            char[] toCharArray = { '-', ' ' };
            int inputSpaceLength = 0;
            string[] inputWords = street.Split(toCharArray);
            List<string> inputWordList = new List<string>();
            for (int i = 0; i < inputWords.Length; i++)
            {
                inputWordList.Add(inputWords[i]);
                inputSpaceLength += inputWords[i].Length;
            }
            int adjSpaceLength = AdjustLengthsForHouseNumbers(inputSpaceLength,
                street, inputNonNumberStarts, inputNonNumberEnds);

            //connect to this stack of citypartIds
            for (int i = 0; i < candidates.Count; i++)
            {
                streetScore = Int32.MinValue;

                StreetId currBestStreetId = new StreetId();
                int currBestStreetIdx = -1;
                int currBestHouseIndex = -1;
                int currBestHouseScore = -1;
                char currBestLetter = '\0';

                ss.Reset();
                // All postcodes of the whole city are searched, not just those of the candidate's
                // district. The district only affects the penalty below.
                foreach (int postcode in _citypartToPostcodeIndex.GetValues(new PartId(candidates[i].CityIndex, -1)))
                {
                    foreach (KeyValuePair<StreetId, int> streetKeyPair in
                        _streetIdToIndex.GetValuesPCP(postcode, candidates[i].CityIndex,
                        -1 /* streetId.PartIndex*/))
                    {
                        String body1 = GetNormalizedStreetName(streetKeyPair.Key.StreetNameIndex);
                        ss.Add(streetKeyPair.Key, streetKeyPair.Value, body1, adjSpaceLength);
                    }
                }
                ss.Sort();

                int currInputHouseIndex;
                char currInputLetter;
                foreach (KeyValuePair<StreetId, int> currStreetIdPair in ss.GetAll())
                {
                    string sName = ss.GetName(currStreetIdPair.Key.StreetNameIndex);

                    int tempStreetScore = LocalAlignmentCalculator.CompareStreet(sName, street, inputWordList, inputSpaceLength,
                        inputNonNumberStarts, inputNonNumberEnds, inputHousenumHyphenIndices.ToArray(), potentialHouseLetters.ToArray(), out currInputHouseIndex, out currInputLetter, _countryPlugin.HouseNumberBeforeStreetName);
                    if (candidates[i].PartIndex >= 0 && candidates[i].PartIndex != currStreetIdPair.Key.PartIndex)
                    {
                        // A street outside the candidate's district loses 10 points, clamped at
                        // zero.
                        tempStreetScore = Math.Max(0, tempStreetScore - 10); // this is more complicated
                    }
                    if (tempStreetScore > streetScore)
                    {
                        ss.SetCutoffScore(tempStreetScore);
                        streetScore = tempStreetScore;
                        currBestStreetId = currStreetIdPair.Key;
                        currBestStreetIdx = currStreetIdPair.Value;
                        currBestHouseIndex = currInputHouseIndex;
                        currBestHouseScore = GetHouseNumberScore(currStreetIdPair.Value, currInputHouseIndex, currInputLetter);
                        currBestLetter = currInputLetter;
                    }
                    else if (tempStreetScore == streetScore && currBestHouseScore < 100)
                    {
                        int currHouseScore = GetHouseNumberScore(currStreetIdPair.Value, currInputHouseIndex, currInputLetter);
                        if (currBestHouseScore < currHouseScore)
                        {
                            // this is longer because we are sorted on street length first
                            currBestStreetId = currStreetIdPair.Key;
                            currBestStreetIdx = currStreetIdPair.Value;
                            currBestHouseIndex = currInputHouseIndex;
                            currBestHouseScore = currHouseScore;
                            currBestLetter = currInputLetter;
                        }
                    }
                }

                //Scores og best street combination go here
                    int avgScore = candidateScores[i] + (streetScore * street.Length / 100); 
                    // Equal totals can still win: either through a higher city score, or through
                    // the same street score with a better house-number score.
                    if (avgScore >= bestFinalStreetScore)
                    {
                        if (avgScore > bestFinalStreetScore ||
                            candidateScores[i] > bestFinalCityScore)
                        {
                            bestFinalStreetScore = avgScore;
                            bestStreetId = currBestStreetId;
                            bestStreetIdx = currBestStreetIdx;
                            bestHouseIndex = currBestHouseIndex;
                            bestHouseScore = currBestHouseScore;
                            bestLetter = currBestLetter;
                            bestCandIdx = i;
                            bestStreetScore = streetScore;
                            bestFinalCityScore = candidateScores[i];
                        }
                        else if (streetScore == bestStreetScore &&
                            bestHouseScore < currBestHouseScore)
                        {
                            bestStreetId = currBestStreetId;
                            bestStreetIdx = currBestStreetIdx;
                            bestHouseIndex = currBestHouseIndex;
                            bestHouseScore = currBestHouseScore;
                            bestLetter = currBestLetter;
                            bestCandIdx = i;
                        }
                    }
                }

            //figure out if we need to render the selected candidate strings
            GeocodeResult result  = GeocodeResult.CreateEmpty();
            if (nonLatinCityInput)
            {
                result.City = GetCityName(new NameId(bestStreetId.CityIndex, -1, 1)); 
            }
            else
            {
                result.City = GetCityName(new NameId(bestStreetId.CityIndex, -1, 0)); 
            }
            if (bestStreetId.PartIndex >= 0)
            {
                result.District = GetCityName(new NameId(bestStreetId.CityIndex, bestStreetId.PartIndex, 0)); 
            }
            // The city weight is set to 50 here regardless of the argument.
            basispoints = 50;
            // If the winner's district differs from the candidate's, the 10 points deducted during
            // scoring are added back to the street quality. The city weight is cut to 40 instead.
            if (candidates[bestCandIdx].PartIndex >= 0 && candidates[bestCandIdx].PartIndex != bestStreetId.PartIndex)
            {
                bestStreetScore += 10; // this is more complicated
                basispoints = (int)(.8 * basispoints);
            }
            // Only the first three candidates are considered. When the winner has a district, only
            // candidates from other cities count toward the sum.
            int candCount = Math.Min(3, candidates.Count);
            int candScoreSum = candidateScores[bestCandIdx];
            for (int i = 0; i < candCount; i++)
            {
                if ((candidates[bestCandIdx].PartIndex < 0 && candidates.Count > 3) ||
                    candidates[bestCandIdx].CityIndex != candidates[i].CityIndex)
                {
                    if (i != bestCandIdx)
                    {
                        // Each competitor adds its score minus its gap to the winner, floored at
                        // 0. For example, with a winner of 10, a competitor of 8 adds 6 and a
                        // competitor of 4 adds 0.
                        candScoreSum += Math.Max(0, candidateScores[i] -
                            Math.Max(0, candidateScores[bestCandIdx] - candidateScores[i]));
                    }
                }
            }
            result.Postcode = GetPostcode(bestStreetId.PostcodeIndex); 
            // With no postcode found, the city score carries full weight. Otherwise it is halved.
            if (String.IsNullOrEmpty(result.Postcode))
            {
                // Example: weight 50, winner 10, sum 16, city length 8 gives 50 * (0.625 + min(1,
                // 10/10)) = 81.
                result.CityQuality = (int)(basispoints * ((float)bestFinalCityScore / (float)candScoreSum +
                    Math.Min(1, ((float)bestFinalCityScore / (float)(cityLength + 2)))));
            }
            else
            {
                result.CityQuality = (int)(.5 * basispoints * 
                    ((float)bestFinalCityScore / (float)candScoreSum + 
                        Math.Min(1, ((float)bestFinalCityScore / (float)(cityLength + 2)))));
            }
            result.Street = GetStreetName(bestStreetId.StreetNameIndex); 
            result.Country = _countryCode;
            result.StreetQuality = bestStreetScore; 
            result.AddressQuality = AddressQuality(result.CityQuality, result.StreetQuality);
            int houseNumber = bestHouseIndex;
            char houseLetter = bestLetter;
            SectionData data = GetStreetSection(bestStreetIdx, ref houseNumber, ref houseLetter);
            result.ObjectId = data.ObjectId;
            if (data.ObjectId >= 0)
            {
                if (houseNumber > - 1)
                {
                    result.HouseNumber = _countryPlugin.GetFormattedHouse(houseNumber, houseLetter);
                }
                result.GeoPosition = Interpolate(data, houseNumber, houseLetter);
            }

            // Subtract quality if the actual matched housnumberindex is different from the matching candidate
            if ((bestHouseIndex < 0 || (bestHouseIndex != houseNumber || bestLetter != houseLetter)))
            {
                if (result.StreetQuality == 100)
                {
                    result.StreetQuality = 99;
                }
            }

            result.BoundingBox = GetStreetBoundingBox(bestStreetIdx);
            return result;
        }
        /// <summary>
        /// Make sure all the IDs we got came from the same city. Generally ISteet.Geocode is 
        /// constrained to a single city, so we don't expect this to be a problem
        /// </summary>
        /// <param name="partIds">a list of street candidates to check</param>
        /// <returns>true iff all candidates are from the same city</returns>
        private bool AllInOneCity(List<PartId> partIds)
        {
            // The first entry sets the city. An empty list returns true, and entries with
            // CityIndex -1 are skipped until a city is set.
            int cityIndex = -1;
            for (int i = 0; i < partIds.Count; i++)
            {
                if (cityIndex == -1)
                {
                     cityIndex = partIds[i].CityIndex;
                }
                else if (cityIndex != partIds[i].CityIndex)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// This PG will not return an image. No centroid.
        /// </summary>
        /// <param name="pg">a supplied pg object to look for</param>
        /// <returns>The BBox for that PG or empty BBox</returns>
        internal BoundingBox GetPGBoundingBox(PG pg)
        {
            if (!this._pgToBBox.ContainsKey(pg))
            {
                // The fallback drops the district first, then the postcode, before giving up with
                // an empty box.
                if (pg.PartIndex >= 0)
                {
                    pg.PartIndex = -1;
                    return GetPGBoundingBox(pg);
                }
                if (pg.PostcodeIndex >= 0)
                {
                    pg.PostcodeIndex = -1;
                    return GetPGBoundingBox(pg);
                }
                return BoundingBox.CreateEmptyBoundingBox();
            }
            return _pgToBBox.GetValue(pg);
        }

        /// <summary>
        /// Get the centroid of a PG mostly superceded by GeoObjectWithCentroid
        /// </summary>
        /// <param name="pg">PG object identifier to look up</param>
        /// <returns></returns>
        internal Point GetPGCentroid(PG pg)
        {
            if (!this._pgToCentroid.ContainsKey(pg))
            {
                // Uses the same fallback order as GetPGBoundingBox: district first, then postcode,
                // then Point.Empty.
                if (pg.PartIndex >= 0)
                {
                    pg.PartIndex = -1;
                    return GetPGCentroid(pg);
                }
                if (pg.PostcodeIndex >= 0)
                {
                    pg.PostcodeIndex = -1;
                    return GetPGCentroid(pg);
                }
                return Point.Empty;

            }
            return _pgToCentroid.GetValue(pg);
        }
        /// <summary>
        /// Create a 26-bit bitmap indicating whether each letter of the alphabet is included
        /// in this string
        /// </summary>
        /// <param name="s">Any string</param>
        /// <returns>An int, to be used as a bitmap</returns>
        public static int CalcBitmap(String s)
        {
            int bitmap = 0;
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                // Only ASCII letters count, case-folded. For example, both 'e' and 'E' set bit 4.
                // Digits, accents and other scripts are ignored.
                if (ch >= 'a' && ch <= 'z')
                {
                    bitmap |= 1 << (ch - 'a');
                }
                else if (ch >= 'A' && ch <= 'Z')
                {
                    bitmap |= 1 << (ch - 'A');
                }
            }
            return bitmap;
        }
        /// <summary>
        /// Count the number of missing bits in newname that are found in targetBitmap
        /// </summary>
        /// <param name="name">A supplied string</param>
        /// <param name="targetBitmap">A bitmap to compare to the string letters</param>
        /// <returns>Returns the sum of the number of letters missing in name</returns>
        private static int MissingChars(String name, int targetBitmap)
        {
            int newnameBitmap = Geocoder.CalcBitmap(name);
            // This counts distinct letters, not occurrences. For example, a target of "abc"
            // against the name "ab" gives 1.
            int missing = ~newnameBitmap & targetBitmap;
            int missingCount = 0;
            int val = 1;
            for (int i = 0; i < 26; i++)
            {
                if ((missing & val) != 0)
                {
                    missingCount++;
                }
                val <<= 1;
            }

            return missingCount;
        }
        /// <summary>
        /// Count the number of extra bits in newname that are found in targetBitmap
        /// </summary>
        /// <param name="name">A supplied string</param>
        /// <param name="targetBitmap">A bitmap to compare to the string letters</param>
        /// <returns>Returns the sum of the number of extra letters present in name</returns>
        private static int ExtraChars(String name, int targetBitmap)
        {
            int newnameBitmap = Geocoder.CalcBitmap(name);
            // This counts distinct letters in name that are absent from the target.
            int extra = newnameBitmap & ~targetBitmap;
            int extraCount = 0;
            int val = 1;
            for (int i = 0; i < 26; i++)
            {
                if ((extra & val) != 0)
                {
                    extraCount++;
                }
                val <<= 1;
            }

            return extraCount;
        }
        /// <summary>
        /// Measures the distance between all points (in GeocoordinatesInMetres) and store them in an array
        /// </summary>
        /// <param name="coords">The points to measure</param>
        /// <returns>An array containing the cumulative distance between the first point and the subsequent points. Last element contains the total distance</returns>
        private double[] CalcLengths(Point[] coords)
        {
            // Requires at least one point. With an empty array, the final store indexes -1.
            double[] lengths = new double[coords.Length];

            double totalLength = 0;
            for (int i=0; i < coords.Length-1; i++)
            {
                // Entry i holds the length of segment i to i+1, scaled by 1000. These lengths are
                // not cumulative.
                lengths[i] = 1000.0 * GeometryTools.GeoDistance(coords[i], coords[i+1]);
                totalLength += lengths[i];
            }

            // The last slot is free because the loop stops one short. It receives the total, which
            // is 0 for a single point.
            lengths[lengths.Length - 1] = totalLength;

            return lengths;
        }
        /// <summary>
        /// Estimate the position of a house number along the geometry of a street section
        /// </summary>
        /// <param name="sd"> the street with the SectionData</param>
        /// <param name="houseNumber">the houseNumber with no Letters to match in the sequence (if possible)</param>
        /// <param name="houseNumberLetter">the letter to match in the sequence (if possible)</param>
        /// <returns>Point interpolated between the ends of a line representing the approximate target</returns>
        private Point Interpolate(SectionData sd, int houseNumber, char houseNumberLetter)
        {
            IGeoObject geoObj = GetGeoObject(sd.ObjectId);

            Point[] coords = null;
            double[] lengths = null;
            // Only the first coordinate part of the object is used.
            coords = geoObj.GetCoords()[0];
            lengths = CalcLengths(coords);

            bool isLetterSequence = false;
            double distanceFromGeometry;

            // Right-side sections are offset 5 units to one side of the line and left-side
            // sections 5 units to the other.
            if (sd.IsRightSide)
            {
                //this is the value we should use if we are querying from the 'right side' of a two way street
                distanceFromGeometry = 5.0 * 1.0;
            }
            else
            {
                //this is the value we should use if we are querying from the 'left side' of a two way street
                distanceFromGeometry = -5.0 * 1.0;
            }

            // Any nonzero start or end letter switches to letter-sequence placement.
            if ((sd.StartLetter > '\0') || (sd.EndLetter > '\0'))
            {
                isLetterSequence = true;
            }

            if (sd.StartNumber == sd.EndNumber && !isLetterSequence)
            {
                // A single number with no letters is placed at the middle of the section.
                return Interpolate(coords, lengths, 0.5, distanceFromGeometry);
            }
            else if (isLetterSequence)
            {
                return Interpolate(houseNumber, houseNumberLetter, sd.StartNumber, sd.StartLetter, sd.EndNumber, sd.EndLetter, sd.OrderInfo, coords, lengths, distanceFromGeometry);
            }
            else if (sd.StartNumber < sd.EndNumber)
            {
                return Interpolate(houseNumber, sd.StartNumber, sd.EndNumber, sd.OrderInfo, coords, lengths, distanceFromGeometry);
            }
            else
            {
                // For descending ranges, the points and segment lengths are reversed, but not the
                // total in the last slot. The offset sign is flipped because the direction of
                // travel reverses.
                Array.Reverse(coords);
                Array.Reverse(lengths, 0, lengths.Length - 1);
                return Interpolate(houseNumber, sd.EndNumber, sd.StartNumber, sd.OrderInfo, coords, lengths, -distanceFromGeometry);
            }
        }
        /// <summary>
        /// Find a point along a polygon that roughly represents the target house location
        /// </summary>
        /// <param name="houseNumber">HN to look for</param>
        /// <param name="firstNum">HN associated with the offset parameter</param>
        /// <param name="lastNum">HN to be found at the end of the polygon</param>
        /// <param name="numberStructure">Address structure pattern indicator - generally even/odd or all</param>
        /// <param name="coords">Points in the polygon array</param>
        /// <param name="lengths">Lengths of the respective points in coords</param>
        /// <param name="offset">an experimentally determined offset from the linestring</param>
        /// <returns>The coords of houseNumber, an average of the coords of nearby housenumbers, 
        ///  or the result of Interpolate(coords,0.5) as a fallback.</returns>
        private Point Interpolate(int houseNumber, int firstNum, int lastNum, 
            HouseNumberOrder numberStructure, Point[] coords, double[] lengths, double offset)
        {
            double addsPerSegment;
            double evensOddsPerSegment;

            HouseNumberOrder enumHelper = numberStructure;
            switch (enumHelper)
            {
                case HouseNumberOrder.Irregular:
                    // Irregular numbering cannot be spaced out, so the midpoint is used.
                    return Interpolate(coords, lengths, 0.5, offset);
                case HouseNumberOrder.Mixed:
                case HouseNumberOrder.AlphaNumericMixed:
                    // Every number occupies one slot, centred. For example, in the range 1..10,
                    // house 4 sits at 3.5 / 10 = 0.35.
                    addsPerSegment = (lastNum - firstNum + 1);
                    return Interpolate(coords, lengths, (houseNumber - firstNum + .5) / addsPerSegment, offset);
                case HouseNumberOrder.Even:
                case HouseNumberOrder.Odd:
                    // Even and odd ranges use (n + 1) / (last - first + 2). For example, in the
                    // range 2..10, house 6 sits at 5 / 10 = 0.5.
                    evensOddsPerSegment = (lastNum - firstNum + 2);
                    return Interpolate(coords, lengths, (houseNumber - firstNum + 1) / evensOddsPerSegment, offset);
            }

            // An unhandled order gives a default Point, which is (0,0).
            return new Point();
        }

        /// <summary>
        /// Find a point along a polygon that roughly represents the target house location
        /// using sequenced target ranges rather than just simple odd/even/all ranges
        /// </summary>
        /// <param name="houseNumber">HN to look for</param>
        /// <param name="houseNumLetter">L to look for</param>
        /// <param name="firstNum">HN associated with the offset parameter</param>
        /// <param name="firstLetter">First L associated with the offset parameter</param>
        /// <param name="lastNum">HN to be found at the end of the polygon</param>
        /// <param name="lastLetter">Last letter to be found at the end of the polygonl</param>
        /// <param name="numberStructure">Address structure pattern indicator - generally even/odd or all</param>
        /// <param name="coords">Points in the polygon array</param>
        /// <param name="lengths">Lengths of the respective points in coords</param>
        /// <param name="offset">An experimentally determined offset from the linestring</param>
        /// <returns>The coords of houseNumber, an average of the coords of nearby housenumbers, 
        ///  or the result of Interpolate(coords,0.5) as a fallback.</returns>
        private Point Interpolate(int houseNumber, char houseNumLetter,
            int firstNum, char firstLetter, int lastNum, char lastLetter,
            HouseNumberOrder numberStructure, Point[] coords, double[] lengths, double offset)
        {
            // Must figure out the sequence before we can count it
            int[] nums = null;
            char[] letters = null;

            GetSequence(firstNum, firstLetter, lastNum, lastLetter, numberStructure, out nums, out letters);

            int halfBlockLetterBase = -1;
            int targetLetter = -1;
            // An exact number-and-letter match wins. Otherwise the fallback is the last entry with
            // that number and no letter, or failing that the first entry with that number.
            for (int i = 0; i < nums.Length; i++)
            {
                if (nums[i] == houseNumber)
                {
                    if (letters[i] == houseNumLetter)
                    {
                        targetLetter = i;
                        break;
                    }
                    else if (halfBlockLetterBase < 0 || letters[i] == '\0')
                    {
                        halfBlockLetterBase = i;
                    }
                }
            }

            int indexToUse = halfBlockLetterBase;
            if (targetLetter >= 0)
            {
                indexToUse = targetLetter;
            }

            if (indexToUse < 0)
            {
                return Interpolate(coords, lengths, 0.5, offset);
            }
            // The entry is centred in its slot. For example, index 1 of 3 gives 1.5 / 3 = 0.5.
            return Interpolate(coords, lengths, (indexToUse + .5) / nums.Length, offset);
        }
        /// <summary>
        /// Generates a number sequence based on the endpoints of a string and a structure instruction
        /// </summary>
        /// <param name="firstNum">The first house number (int) in a string of numbers</param>
        /// <param name="firstLetter">The first house letter (char) in a string of numbers with letters</param>
        /// <param name="lastNum">The last house number (int) in a string of numbers</param>
        /// <param name="lastLetter">The last house letter (char) in a string of numbers with letters</param>
        /// <param name="structure">An instruction about how to generate the numbers between the endpoints</param>
        /// <param name="nums">out param: Carrier array for sequenced housenumbers generated from firstNum/lastNum</param>
        /// <param name="letters">out param: Carrier array for sequence housnumber letters generated from firstLetter/lastLetter</param>
        private void GetSequence(int firstNum, char firstLetter, int lastNum, char lastLetter,
            HouseNumberOrder structure, out int[] nums, out char[] letters)
        {
            if (structure == HouseNumberOrder.Irregular)
            {
                // Irregular sequences hold only the two endpoints.
                nums = new int[]{firstNum, lastNum};
                letters = new char[]{firstLetter, lastLetter};
                return;
            }

            if (firstNum > lastNum)
            {
                // Descending ranges are generated ascending and then reversed, so the output
                // always runs from firstNum to lastNum.
                GetSequence(lastNum, lastLetter, firstNum, firstLetter, structure, out nums, out letters);
                Array.Reverse(nums);
                Array.Reverse(letters);
                return;
            }

            //firstNum <= lastNum
            if (firstNum == lastNum)
            {
                // A single number expands only by letters. Each letter gets that same number.
                GetLetterSequence(firstLetter, lastLetter, out letters);
                nums = new int[letters.Length];
                for (int i = 0; i < nums.Length; i++)
                {
                    nums[i] = firstNum;
                }
                return;
            }

            // at this point, we've already checked, there's something in
            // between firstNum and lastNum
            List<int> numList = new List<int>();
            List<char> letterList = new List<char>();
            numList.Add(firstNum);
            letterList.Add(firstLetter);
            AddNumSequence(firstNum, lastNum, structure, numList);
            // numList now contains a sequence from firstNum to lastNum

            // letters are complicated. We don't know in what sequence numbers are split
            // So we may have to backfill the set of letters with nulls
            while (letterList.Count < numList.Count)
            {
                // Numbers added by AddNumSequence get null letters so that the two lists stay
                // aligned.
                letterList.Add('\0');
            }

            char[] letterSeq = null;
            // The letters up to lastLetter are appended after the numbers. Each one is paired with
            // lastNum by the padding below.
            GetLetterSequence('\0', lastLetter, out letterSeq);
            letterList.AddRange(letterSeq);

            while (letterList.Count > numList.Count)
            { // need a number for each letter
                numList.Add(lastNum);
            }
            
            // convert to arrays
            nums = numList.ToArray();
            letters = letterList.ToArray();
        }
    }

}
