/*
 * Builds ranked postcode/city candidates from free-text input, then ranks the streets inside one
 * chosen candidate, as part of the partial Geocoder class. PostcodeAndCityname gathers candidates
 * from several sources: city main words, cities that have streets under the input postcode, and a
 * city-name trigram index. It scores each candidate with GetCombiAlignment, which averages a city
 * alignment score with GetPostcodeScore. GetBestStreets takes one such PlzCityCombi and scores
 * each street name in its scope by local alignment and house-number closeness; for an empty or
 * postbox input it lists streets through AllCombiStreetsAlphabetically. Every method reads the
 * same lookup indexes and country plugin, and here only GetBestStreets opens a transaction, takes
 * the read lock and loads extended data before reading them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using SymeLor.GeoMarketing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Geocoder {
	/// <summary>
	/// Geocoder offers a method to geocode addresses and
	/// can be used as a geocoding plugin as well.
	/// </summary>
	public partial class Geocoder : ProjectMember, IGeocoder, IProjectMember {
		/// <summary>
		/// Returns the postcode/city combinations that fit the input, sorted by descending Quality,
		/// or null when none is found. Candidates come from four sources, and each skips entries
		/// the list already contains by PlzCityCombi's equality; only the final pass sets Quality.
		/// </summary>
		private PlzCityCombi[] PostcodeAndCityname(string postcode, string city) {
			// Get needed info.
			int normalizedCityNameCountryIndex = _countryPlugin.UsesCountrySpecificAlphabet(city) ? 1 : 0;
			List<PlzCityCombi> plzCityCombiResults = new List<PlzCityCombi>();

			int pcodeIndex = _postcodeToIndex.GetValue(postcode);
			string[] cityMainWords = _countryPlugin.GetCityMainWords(city);

			// Set of all city main words of city.
			List<NameId> cityIdSet = new List<NameId>();
			// IDs from all main words are merged without duplicates, so a city matched by two of
			// its words is considered once.
			for(int i = 0; i < cityMainWords.Length; i++) {
				foreach(NameId cityId in _cityMainWordToIndex.GetValues(cityMainWords[i])) {
					if(!cityIdSet.Contains(cityId)) {
						cityIdSet.Add(cityId);
					}
				}
			}

			// foundStreetsInCity[i] records whether the index holds any street for the input
			// postcode in cityIdSet[i]'s city and part.
			bool[] foundStreetsInCity = new bool[cityIdSet.Count];

			// Check existing streets in dataset in cities with
			// similar names to the name of the input city.
			for(int i = 0; i < cityIdSet.Count; i++) {
				if(_streetIdToIndex.ContainsPCP(pcodeIndex, cityIdSet[i].ObjectIndex, cityIdSet[i].PartIndex)) {
					foundStreetsInCity[i] = true;
				}
			}

			List<NameId> foundCityIds = new List<NameId>();
			// Cities without known streets.
			List<NameId> unknownStreetCities = new List<NameId>();

			// Add known city names to result list.
			for(int i = 0; i < cityIdSet.Count; i++) {
				// Store city IDs separately.
				if(foundStreetsInCity[i]) {
					// A city with streets under the input postcode is paired with that postcode.
					// If its part spans more than one postcode it also goes to
					// unknownStreetCities, so its other postcodes become candidates too. Cities
					// without such streets contribute all their postcodes.
					foundCityIds.Add(cityIdSet[i]);
					if(_citypartToPostcodeIndex.GetValueList(new PartId(cityIdSet[i].ObjectIndex, cityIdSet[i].PartIndex)).Count > 1) {
						unknownStreetCities.Add(cityIdSet[i]);
					}
				} else {
					unknownStreetCities.Add(cityIdSet[i]);
				}
			}

			// Add found results to candidate result list.
			List<int> qualityList = new List<int>();

			// Add found cities to result list.
			for(int i = 0; i < foundCityIds.Count; i++) {
				PlzCityCombi plzCityCombi = new PlzCityCombi(
					foundCityIds[i].ObjectIndex,
					foundCityIds[i].PartIndex,
					pcodeIndex,
					GetCityAndDistrictName(new NameId(foundCityIds[i].ObjectIndex, foundCityIds[i].PartIndex, normalizedCityNameCountryIndex)),
					GetPostcode(pcodeIndex)
				);
				if(!plzCityCombiResults.Contains(plzCityCombi)) {
					plzCityCombiResults.Add(plzCityCombi);
				}
			}

			// Add all cities without known street.
			for(int i = 0; i < unknownStreetCities.Count; i++) {
				List<int> cityObjectPostcodeIndexList = _citypartToPostcodeIndex.GetValueList(new PartId(unknownStreetCities[i].ObjectIndex, unknownStreetCities[i].PartIndex));
				for(int j = 0; j < cityObjectPostcodeIndexList.Count; j++) {
					PlzCityCombi plzCityCombi = new PlzCityCombi(
						unknownStreetCities[i].ObjectIndex,
						unknownStreetCities[i].PartIndex,
						cityObjectPostcodeIndexList[j],
						GetCityAndDistrictName(new NameId(unknownStreetCities[i].ObjectIndex, unknownStreetCities[i].PartIndex, normalizedCityNameCountryIndex)),
						GetPostcode(cityObjectPostcodeIndexList[j])
					);
					if(!plzCityCombiResults.Contains(plzCityCombi)) {
						plzCityCombiResults.Add(plzCityCombi);
					}
				}
			}

			// Add all neighbour cities without known street.
			List<PartId> cityPartIdList = new List<PartId>();

			// Every city part with a street under the input postcode contributes all its
			// postcodes, which brings in cities sharing the postcode even when the input name
			// matches none of them.
			foreach(KeyValuePair<StreetId, int> results in _streetIdToIndex.GetValuesP(pcodeIndex)) {
				PartId pid = new PartId(results.Key.CityIndex, results.Key.PartIndex);
				if(!cityPartIdList.Contains(pid)) {
					cityPartIdList.Add(pid);
				}
			}

			for(int i = 0; i < cityPartIdList.Count; i++) {
				List<int> cityObjectPostcodeIndexList = _citypartToPostcodeIndex.GetValueList(cityPartIdList[i]);
				for(int j = 0; j < cityObjectPostcodeIndexList.Count; j++) {
					PlzCityCombi plzCityCombi = new PlzCityCombi(
						cityPartIdList[i].CityIndex,
						cityPartIdList[i].PartIndex,
						cityObjectPostcodeIndexList[j],
						GetCityAndDistrictName(new NameId(cityPartIdList[i].CityIndex, cityPartIdList[i].PartIndex, normalizedCityNameCountryIndex)),
						GetPostcode(cityObjectPostcodeIndexList[j])
					);
					if(!plzCityCombiResults.Contains(plzCityCombi)) {
						plzCityCombiResults.Add(plzCityCombi);
					}
				}
			}

			// Check trigram index.
			Dictionary<NameId, int> triScoreDict = new Dictionary<NameId, int>();

			// Counts, per indexed city name, the overlapping three-character windows it shares
			// with the raw input: "abcd" yields "abc" and "bcd", and an input shorter than three
			// characters yields none, so this source then adds nothing.
			for(int i = 0; i + 2 < city.Length; i++) {
				string currentTrigram = city.Substring(i, 3);
				foreach(NameId key in _cityTrigramToIndex.GetValues(currentTrigram)) {
					if(triScoreDict.ContainsKey(key)) {
						++triScoreDict[key];
					} else {
						triScoreDict.Add(key, 1);
					}
				}
			}

			// Find top 100 matching city IDs.
			Dictionary<PartId, int> topPartScoreDict = new Dictionary<PartId, int>();

			foreach(KeyValuePair<NameId, int> pair in triScoreDict) {
				int score = pair.Value;
				PartId currentPartId = new PartId(pair.Key.ObjectIndex, pair.Key.PartIndex);
				// GetCityTrigramScore may rewrite the hit count through ref; different name IDs of
				// the same city part keep only the highest resulting score.
				GetCityTrigramScore(currentPartId, city, ref score);

				if(!topPartScoreDict.ContainsKey(currentPartId)) {
					topPartScoreDict.Add(currentPartId, score);
				} else if(score > topPartScoreDict[currentPartId]) {
					topPartScoreDict[currentPartId] = score;
				}
			}
			PartId[] topPartIdArray = new PartId[topPartScoreDict.Count];
			int[] topPartScoreArray = new int[topPartScoreDict.Count];

			int tmpIndex = 0;
			foreach(KeyValuePair<PartId, int> pair in topPartScoreDict) {
				topPartIdArray[tmpIndex] = pair.Key;
				topPartScoreArray[tmpIndex] = pair.Value;
				++tmpIndex;
			}

			// Sorts the scores ascending and moves the part IDs with them, so reading from the end
			// yields the best first: A=5, B=9, C=7 give B, C, A, and the 100 cap drops the lowest.
			// Ties keep no guaranteed order.
			Array.Sort<int, PartId>(topPartScoreArray, topPartIdArray);

			List<PartId> topPartIds = new List<PartId>();

			// max 100 results.
			for(int i = topPartIdArray.Length - 1; i >= 0 && topPartIds.Count < 100; --i) {
				topPartIds.Add(topPartIdArray[i]);
				qualityList.Add(topPartScoreArray[i]);
			}

			// Find cities with keys in trigram index.
			for(int i = 0; i < topPartIds.Count; i++) {
				// Each kept part contributes all of its postcodes.
				List<int> cityObjectPostcodeIndexList = _citypartToPostcodeIndex.GetValueList(topPartIds[i]);
				for(int j = 0; j < cityObjectPostcodeIndexList.Count; j++) {
					PlzCityCombi plzCityCombi = new PlzCityCombi(
						topPartIds[i].CityIndex,
						topPartIds[i].PartIndex,
						cityObjectPostcodeIndexList[j],
						GetCityAndDistrictName(new NameId(topPartIds[i].CityIndex, topPartIds[i].PartIndex, normalizedCityNameCountryIndex)),
						GetPostcode(cityObjectPostcodeIndexList[j])
					);
					if(!plzCityCombiResults.Contains(plzCityCombi)) {
						plzCityCombiResults.Add(plzCityCombi);
					}
				}
			}

			// Now choose from possible cities for every plzCityCombi only the best.
			if(plzCityCombiResults.Count > 0) {
				// Walks backwards so that RemoveAt(i) or a replacement at i leaves the entries
				// still to visit at their indices. Each combi is scored with name variant 0.
				for(int i = plzCityCombiResults.Count - 1; i >= 0; i--) {
					bool choosePart;
					plzCityCombiResults[i].Quality = GetCombiAlignment(city, new NameId(plzCityCombiResults[i].CityIndex, plzCityCombiResults[i].PartIndex, 0),
						postcode, plzCityCombiResults[i].PostCode, out choosePart);

					// When the alignment prefers the whole city name over city plus district, the
					// combi becomes a whole-city combi (PartIndex -1) with the same Quality, or is
					// dropped if that combi is already listed.
					if(!choosePart) {
						PlzCityCombi nonPartCityCombi = new PlzCityCombi(
							plzCityCombiResults[i].CityIndex,
							-1,
							plzCityCombiResults[i].PostcodeIndex,
							GetCityName(new NameId(plzCityCombiResults[i].CityIndex, -1, normalizedCityNameCountryIndex)),
							plzCityCombiResults[i].PostCode
						);
						nonPartCityCombi.Quality = plzCityCombiResults[i].Quality;
						if(!plzCityCombiResults.Contains(nonPartCityCombi)) {
							plzCityCombiResults[i] = nonPartCityCombi;
						} else {
							plzCityCombiResults.RemoveAt(i);
						}
					}
				}

				// Additionally add a combi which contains the input postcode without a city.
				if(GetCityIndex(pcodeIndex) < 0) {
					PlzCityCombi inputCombi = new PlzCityCombi(
						-1,
						-1,
						pcodeIndex,
						string.Empty,
						postcode
					);
					inputCombi.Quality = 99;
					plzCityCombiResults.Add(inputCombi);
				}

				// Descending Quality; List.Sort is not stable, so equal qualities keep no
				// particular order.
				plzCityCombiResults.Sort(delegate(PlzCityCombi a, PlzCityCombi b) {
					return b.Quality.CompareTo(a.Quality);
				});
				return plzCityCombiResults.ToArray();
			}
			return null;
		}

		/// <summary>
		/// Returns the results with best quality for the input plz city
		/// combi and the street. The result is ordered by decreasing quality.
		/// </summary>
		/// <param name="combi">A combination of postcode and city.</param>
		/// <param name="street">The street name as string.</param>
		/// <returns>Array with GeocodeResult, ordered by
		/// decreasing quality.</returns>
		public GeocodeResult[] GetBestStreets(PlzCityCombi combi, string street) {
			if(_disposed) {
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			// All work below runs inside the transaction: an exception rolls it back and is
			// rethrown, and the finally block calls CommitTransaction on every exit, including the
			// early null returns.
			Transaction transaction = StartAndGetTransaction(null);
			try {
				ReadLock(transaction);

				// Extended data is loaded on the first call that finds it missing, after the read
				// lock is held.
				if(!_extendedDataCached) {
					LoadExtendedData();
				}				

				if(combi == null) {
					return null;
				}

				// alignment for streets.
				street = _countryPlugin.NormalizeInputStreetName(street);

				// An empty normalized street or a postbox entry skips scoring and lists every
				// street in the combi's scope by name.
				if(street.Equals(string.Empty) || _countryPlugin.IsPostbox(street)) {
					return AllCombiStreetsAlphabetically(combi);
				}
				List<int> candStreetNumbers;
				List<char> candHousesuppl;
				int[] houseStartIndex;
				int[] houseEndIndex;

				// Candidate house numbers, supplement characters and the two index arrays are
				// parsed once and passed unchanged to every CompareStreet call.
				_countryPlugin.ParsePossibleHouseNumbers(street, out candStreetNumbers, out candHousesuppl,
					out houseStartIndex, out houseEndIndex);

				char[] splitChars = { '-', ' ' };
				// sumlen is the total length of the pieces without separators: "ab-cd 12" gives
				// "ab", "cd", "12" and 6. Empty pieces from doubled separators are kept but add 0.
				int sumlen = 0;
				string[] tmpSplitStreet = street.Split(splitChars);
				List<string> inputStreets = new List<string>();

				for(int i = 0; i < tmpSplitStreet.Length; i++) {
					inputStreets.Add(tmpSplitStreet[i]);
					sumlen += tmpSplitStreet[i].Length;
				}

				// Storage for the final results.
				List<StreetId> searchedStreetIds = new List<StreetId>();
				// searchedStreetIds and streetQualityList are parallel: entry k of one belongs to
				// entry k of the other. The dictionaries below are keyed by street name index, so
				// streets sharing a name share the matched house number and supplement.
				List<int> streetQualityList = new List<int>();
				// Storing the input match house number for every result.
				Dictionary<int, int> houseNumberMatchDict = new Dictionary<int, int>();
				// Storing the input match housesuppl for every result.
				Dictionary<int, char> housesupplMatchDict = new Dictionary<int, char>();

				if(combi.CityIndex > -1) {
					// Search for given streets first.
					List<int> postcodeSearchList = new List<int>();

					// PostcodeIndex -1 means the combi names no postcode, so every postcode of the
					// city part is searched; otherwise only the given one is searched.
					if(combi.PostcodeIndex == -1) {
						postcodeSearchList = _citypartToPostcodeIndex.GetValueList(new PartId(combi.CityIndex, combi.PartIndex));
					} else {
						postcodeSearchList = new List<int>();
						postcodeSearchList.Add(combi.PostcodeIndex);
					}
					for(int i = 0; i < postcodeSearchList.Count; i++) {
						int postcodeIndex = postcodeSearchList[i];
						List<StreetId> streetIdList = new List<StreetId>();
						Dictionary<int, int> streetNameMatchDict = new Dictionary<int, int>();
						// Streets of the whole city are fetched (part -1), but only names
						// occurring in the requested part, or in any part when the combi has none,
						// are scored. The loop after this one then keeps every city street whose
						// name was scored, so same-named streets in other districts keep that
						// score and are penalised by 3 later.
						foreach(KeyValuePair<StreetId, int> result in _streetIdToIndex.GetValuesPCP(postcodeIndex, combi.CityIndex, -1)) {
							streetIdList.Add(result.Key);
							if(combi.PartIndex == -1 || result.Key.PartIndex == combi.PartIndex) {
								if(!streetNameMatchDict.ContainsKey(result.Key.StreetNameIndex)) {
									string normalizedStreet = GetNormalizedStreetName(result.Key.StreetNameIndex);
									int matchHouseNumber;
									char matchHousesuppl;
									int match = LocalAlignmentCalculator.CompareStreet(
										normalizedStreet, street, inputStreets,
										sumlen, houseStartIndex, houseEndIndex, candStreetNumbers.ToArray(), candHousesuppl.ToArray(),
										out matchHouseNumber, out matchHousesuppl,
										_countryPlugin.HouseNumberBeforeStreetName);

									// streetNameMatchDict is rebuilt for each postcode, so a name
									// is rescored per postcode, while the house-number
									// dictionaries keep the match from the first postcode that
									// scored it.
									streetNameMatchDict.Add(result.Key.StreetNameIndex, match);
									if(!housesupplMatchDict.ContainsKey(result.Key.StreetNameIndex)) {
										houseNumberMatchDict.Add(result.Key.StreetNameIndex, matchHouseNumber);
										housesupplMatchDict.Add(result.Key.StreetNameIndex, matchHousesuppl);
									}
								}
							}
						}
						foreach(StreetId streetId in streetIdList) {
							if(streetNameMatchDict.ContainsKey(streetId.StreetNameIndex)) {
								searchedStreetIds.Add(streetId);
								streetQualityList.Add(streetNameMatchDict[streetId.StreetNameIndex]);
							}
						}
					}
				} else if(combi.PostcodeIndex > -1) {
					// Search for given streets first.
					Dictionary<int, int> streetNameMatchDict = new Dictionary<int, int>();
					// A combi with a postcode but no city keeps every street under the postcode,
					// scoring each name once and reusing the score for later streets of that name.
					foreach(KeyValuePair<StreetId, int> result in _streetIdToIndex.GetValuesP(combi.PostcodeIndex)) {
						if(!streetNameMatchDict.ContainsKey(result.Key.StreetNameIndex)) {
							string normalizedStreet = GetNormalizedStreetName(result.Key.StreetNameIndex);
							int matchHouseNumber;
							char matchHousesuppl;
							int match = LocalAlignmentCalculator.CompareStreet(
								normalizedStreet, street, inputStreets,
								sumlen, houseStartIndex, houseEndIndex, candStreetNumbers.ToArray(), candHousesuppl.ToArray(),
								out matchHouseNumber, out matchHousesuppl,
								_countryPlugin.HouseNumberBeforeStreetName);

							streetNameMatchDict.Add(result.Key.StreetNameIndex, match);
							houseNumberMatchDict.Add(result.Key.StreetNameIndex, matchHouseNumber);
							housesupplMatchDict.Add(result.Key.StreetNameIndex, matchHousesuppl);
						}
						searchedStreetIds.Add(result.Key);
						streetQualityList.Add(streetNameMatchDict[result.Key.StreetNameIndex]);
					}
				}

				// No street in scope yields null, as a null combi does.
				if(searchedStreetIds == null || searchedStreetIds.Count == 0) {
					return null;
				}
				// Now evaluate the results: sort first by quality and then by length.
				StreetId[] searchedStreetIdsArray = searchedStreetIds.ToArray();
				int[] streetQualityArray = streetQualityList.ToArray();

				#region MaximalResults
				// Avoid memory exceptions for largest zipcodes.
				if(searchedStreetIdsArray.Length > 1000) {
					// Remove zero quality results first.
					int notNullCount = 0;
					// Only with more than 1000 candidates are entries of quality 0 or less
					// dropped; the order and the pairing of IDs with qualities are kept.
					for(int i = 0; i < searchedStreetIdsArray.Length; i++) {
						if(streetQualityArray[i] > 0) {
							notNullCount++;
						}
					}

					int[] qualityArrayTemp = new int[notNullCount];
					StreetId[] searchedStreetIdsArrayTemp = new StreetId[notNullCount];

					int count = 0;
					for(int i = 0; i < searchedStreetIdsArray.Length; i++) {
						if(streetQualityArray[i] > 0) {
							qualityArrayTemp[count] = streetQualityArray[i];
							searchedStreetIdsArrayTemp[count] = searchedStreetIdsArray[i];
							count++;
						}
					}

					streetQualityArray = new int[notNullCount];
					searchedStreetIdsArray = new StreetId[notNullCount];

					Array.Copy(qualityArrayTemp, streetQualityArray, notNullCount);
					Array.Copy(searchedStreetIdsArrayTemp, searchedStreetIdsArray, notNullCount);
				}
				#endregion

				GeocodeResult[] searchedStreetResults = new GeocodeResult[searchedStreetIdsArray.Length];

				for(int i = 0; i < searchedStreetIdsArray.Length; i++) {
					StreetId streetId = searchedStreetIdsArray[i];

					int fuzzy = int.MaxValue;
					int houseNumber = houseNumberMatchDict[streetId.StreetNameIndex];
					char housesuppl = housesupplMatchDict[streetId.StreetNameIndex];

					int inputHouseNumber = houseNumber;
					char inputHousesuppl = housesuppl;

					int streetDataIndex = _streetIdToIndex.GetValue(streetId);
					// GetStreetSection receives the matched house number and supplement by ref and
					// may change them. The changed values are formatted and interpolated, and
					// their distance from the input values gives fuzzy.
					SectionData sectionData = GetStreetSection(streetDataIndex, ref houseNumber, ref housesuppl);

					// Punish getting wrong house number and housesuppl.
					fuzzy = 2 * Math.Abs(houseNumber - inputHouseNumber);

					// fuzzy counts a house-number gap twice and a supplement change once: 12a
					// resolved to 14a gives 4, 12a to 12b gives 1, an exact hit gives 0.
					if(!inputHousesuppl.Equals(housesuppl)) {
						fuzzy++;
					}

					// Fill result.
					searchedStreetResults[i].Street = GetStreetName(streetId.StreetNameIndex);
					searchedStreetResults[i].Postcode = GetPostcode(streetId.PostcodeIndex);

					// The city name variant follows the alphabet of the street name; the district
					// always uses variant 0.
					if(_countryPlugin.UsesCountrySpecificAlphabet(searchedStreetResults[i].Street)) {
						searchedStreetResults[i].City = GetCityName(new NameId(streetId.CityIndex, -1, 1));
					} else {
						searchedStreetResults[i].City = GetCityName(new NameId(streetId.CityIndex, -1, 0));
					}

					if(streetId.PartIndex >= 0) {
						searchedStreetResults[i].District = GetCityName(new NameId(streetId.CityIndex, streetId.PartIndex, 0));
					}

					// Quality cannot be complete search quality.
					if(streetQualityArray[i] == 100) {
						// A perfect name score is shown as 100 only when house number and
						// supplement were hit exactly, otherwise as 99; other scores are shown
						// unchanged.
						if(fuzzy > 0) {
							searchedStreetResults[i].StreetQuality = 99;
						} else {
							searchedStreetResults[i].StreetQuality = 100;
						}
					} else {
						searchedStreetResults[i].StreetQuality = streetQualityArray[i];
					}

					// These penalties change only the sort key, not the StreetQuality shown: name
					// score 100 with fuzzy 4 in another district shows 99 but sorts as 95.
					if(combi.PartIndex > -1 && streetId.PartIndex > -1 && streetId.PartIndex != combi.PartIndex) {
						streetQualityArray[i] = streetQualityArray[i] - 3;
					}

					if(fuzzy > 1) {
						streetQualityArray[i] = streetQualityArray[i] - 2;
					} else if(fuzzy == 1) {
						streetQualityArray[i] = streetQualityArray[i] - 1;
					}

					searchedStreetResults[i].Country = _countryCode;

					// Add position and postcode if available.
					if(sectionData.ObjectId >= 0) {
						// A house number is formatted only when a section was found and a number
						// other than -1 came back; the position is interpolated for any found
						// section.
						if(houseNumber != -1) {
							searchedStreetResults[i].HouseNumber = _countryPlugin.GetFormattedHouse(houseNumber, housesuppl);
						}
						searchedStreetResults[i].GeoPosition = Interpolate(sectionData, houseNumber, housesuppl);
					}
					searchedStreetResults[i].BoundingBox = GetStreetBoundingBox(streetDataIndex);
				}

				// Sorts results ascending by the penalised key, then Reverse puts the best first.
				// Equal keys keep no guaranteed order.
				Array.Sort<int, GeocodeResult>(streetQualityArray, searchedStreetResults);
				Array.Reverse(searchedStreetResults);

				return searchedStreetResults;
			} catch {
				RollbackTransaction();
				throw;
			} finally {
				CommitTransaction();
			}
		}

		/// <summary>
		/// Lists every street in the combi's scope sorted by name. With no postcode, the scope is
		/// all postcodes of the city part; with no city, every street of the postcode; otherwise
		/// the streets of that postcode, city and part.
		/// </summary>
		private GeocodeResult[] AllCombiStreetsAlphabetically(PlzCityCombi combi) {
			List<StreetId> streetIdResults = new List<StreetId>();
			List<string> streetStringResult = new List<string>();

			// All streets alphabetically.
			if(combi.PostcodeIndex < 0) {
				foreach(int pci in _citypartToPostcodeIndex.GetValues(new PartId(combi.CityIndex, combi.PartIndex))) {
					foreach(KeyValuePair<StreetId, int> results in _streetIdToIndex.GetValuesPCP(pci, combi.CityIndex, combi.PartIndex)) {
						streetIdResults.Add(results.Key);
						streetStringResult.Add(GetStreetName(results.Key.StreetNameIndex));
					}
				}
			} else if(combi.CityIndex < 0) {
				foreach(KeyValuePair<StreetId, int> results in _streetIdToIndex.GetValuesP(combi.PostcodeIndex)) {
					streetIdResults.Add(results.Key);
					streetStringResult.Add(GetStreetName(results.Key.StreetNameIndex));
				}
			} else {
				foreach(KeyValuePair<StreetId, int> results in _streetIdToIndex.GetValuesPCP(combi.PostcodeIndex, combi.CityIndex, combi.PartIndex)) {
					streetIdResults.Add(results.Key);
					streetStringResult.Add(GetStreetName(results.Key.StreetNameIndex));
				}
			}

			StreetId[] searchedStreetIdsArray = streetIdResults.ToArray();
			string[] streetStringArray = streetStringResult.ToArray();

			// String keys use the default culture-sensitive comparer and carry their IDs along;
			// duplicate names keep no guaranteed order.
			Array.Sort<string, StreetId>(streetStringArray, searchedStreetIdsArray);

			GeocodeResult[] searchedStreetResults = new GeocodeResult[searchedStreetIdsArray.Length];
			for(int i = 0; i < searchedStreetIdsArray.Length; i++) {
				searchedStreetResults[i].Street = streetStringArray[i];
				searchedStreetResults[i].Postcode = GetPostcode(searchedStreetIdsArray[i].PostcodeIndex);

				if(_countryPlugin.UsesCountrySpecificAlphabet(searchedStreetResults[i].Street)) {
					searchedStreetResults[i].City = GetCityName(new NameId(searchedStreetIdsArray[i].CityIndex, -1, 1));
				} else {
					searchedStreetResults[i].City = GetCityName(new NameId(searchedStreetIdsArray[i].CityIndex, -1, 0));
				}
				if(searchedStreetIdsArray[i].PartIndex >= 0) {
					searchedStreetResults[i].District = GetCityName(new NameId(searchedStreetIdsArray[i].CityIndex, searchedStreetIdsArray[i].PartIndex, 0));
				}

				searchedStreetResults[i].Country = _countryCode;

				StreetId streetId = searchedStreetIdsArray[i];
				int streetDataIndex = _streetIdToIndex.GetValue(streetId);
				// fuzzy holds a house number here and starts at -1 with no supplement. A number
				// other than -1 written back by GetStreetSection is formatted into HouseNumber.
				int fuzzy = -1;
				char housesuppl = '\0';
				SectionData sectionData = GetStreetSection(streetDataIndex, ref fuzzy, ref housesuppl);

				if(sectionData.ObjectId >= 0) {
					if(fuzzy != -1) {
						searchedStreetResults[i].HouseNumber = _countryPlugin.GetFormattedHouse(fuzzy, housesuppl);
					}
					searchedStreetResults[i].GeoPosition = Interpolate(sectionData, fuzzy, housesuppl);
				}
				searchedStreetResults[i].BoundingBox = GetStreetBoundingBox(streetDataIndex);
			}

			return searchedStreetResults;
		}

		/// <summary>
		/// Scores a candidate against the input as the truncated mean of a 0-100 city score and a
		/// 0-100 postcode score: 60 and 75 give 67. choosePart stays true unless the whole city
		/// name alone aligns better than the district.
		/// </summary>
		private int GetCombiAlignment(string city, NameId compareCity, string postcode, string comparePostcode, out bool choosePart) {
			choosePart = true;

			city = _countryPlugin.NormalizeCityName(city);

			int cityQuality = 0;
			if(city.Length > 0) {
				int lenghtForMapping = 0;
				int maxLength = int.MinValue;

				// With a district, the district alone sets the baseline. Each normalized variant
				// of the parent city (indices 0, 1, ... while present in _cityNameIdToName) is
				// then tried together with it, and a better score also sets choosePart and the
				// length used as denominator.
				if(compareCity.PartIndex >= 0) {
					string normalizedPart = GetNormalizedCityName(compareCity);
					int quality = LocalAlignmentCalculator.OptimalLocalAlignment(normalizedPart, city, true);
					int normalizedCityCount = 0;

					lenghtForMapping = quality;
					maxLength = normalizedPart.Length;

					for(; _cityNameIdToName.ContainsKey(new NameId(compareCity.ObjectIndex, -1, normalizedCityCount)); normalizedCityCount++) {
						string normalizedCity = GetNormalizedCityName(new NameId(compareCity.ObjectIndex, -1, normalizedCityCount));
						bool currentChoosePart;
						int currentBestScore = LocalAlignmentCalculator.OptimalCityAndDistrictAlignment(normalizedCity, normalizedPart, city, true, out currentChoosePart);

						if(lenghtForMapping < currentBestScore) {
							lenghtForMapping = currentBestScore;
							choosePart = currentChoosePart;
							if(choosePart) {
								maxLength = (normalizedPart.Length + normalizedCity.Length);
							} else {
								maxLength = normalizedCity.Length;
							}
						}
					}
				} else {
					int normalizedCount = 0;
					lenghtForMapping = int.MinValue;
					// Without a district, the best alignment over all normalized variants of the
					// city counts, measured against that variant's length.
					for(; _cityNameIdToName.ContainsKey(new NameId(compareCity.ObjectIndex, -1, normalizedCount)); normalizedCount++) {
						string normalizedCity = GetNormalizedCityName(new NameId(compareCity.ObjectIndex, -1, normalizedCount));
						int currentBestScore = LocalAlignmentCalculator.OptimalLocalAlignment(normalizedCity, city, true);

						if(lenghtForMapping < currentBestScore) {
							lenghtForMapping = currentBestScore;
							maxLength = normalizedCity.Length;
						}
					}
				}

				// The score loses 2 and is divided by the longer of matched and input length:
				// alignment 8, matched length 10 and input length 9 give (8 - 2) / 10 = 60, then
				// clamped to 0..100.
				maxLength = Math.Max(maxLength, city.Length);
				lenghtForMapping -= 2;

				cityQuality = (int)( 100f * ((float)lenghtForMapping / (float)maxLength));
				cityQuality = Math.Max(0, Math.Min(100, cityQuality));
			}

			int postcodeQuality = 0;
			// Without an input postcode the postcode half is 0, so the result is at most 50.
			if(!string.IsNullOrEmpty(postcode)) {
				postcodeQuality = (int)(100f * GetPostcodeScore(postcode, comparePostcode));
			} else {
				postcodeQuality = 0;
			}

			return (int)((postcodeQuality + cityQuality) / 2f);
		}

		/// <summary>
		/// Returns a 0..1 similarity. After the fixed prefix, positions up to the shorter length
		/// count when equal or when either side has '.'. A '-' or ' ' in the input at such a
		/// position leaves the denominator instead of counting.
		/// </summary>
		private float GetPostcodeScore(string postcode, string correctPostcode) {
			if(string.IsNullOrEmpty(postcode) || string.IsNullOrEmpty(correctPostcode)) {
				return 0f;
			}

			int nonFuzzyLength = _countryPlugin.GetNonFuzzyLength();
			// A postcode shorter than nonFuzzyLength on either side has no fuzzy part and scores
			// only an exact match. A differing prefix scores 0 however well the rest matches.
			if(postcode.Length < nonFuzzyLength || correctPostcode.Length < nonFuzzyLength) {
				return postcode.Equals(correctPostcode) ? 1f : 0f;
			}
			if(!postcode.Substring(0, nonFuzzyLength).Equals(correctPostcode.Substring(0, nonFuzzyLength))) {
				return 0f;
			}

			int quality = 0;

			// With nonFuzzyLength 2, input "12345" against "12385" gives 2 / 3; against "123.5" it
			// gives 1. The denominator uses the stored length, so a shorter input loses its
			// missing positions.
			if(nonFuzzyLength < correctPostcode.Length) {
				int min = Math.Min(postcode.Length, correctPostcode.Length);
				int fuzzy = 0;
				for(int i = min - 1; i >= nonFuzzyLength; i--) {
					if(postcode[i] != correctPostcode[i] && !postcode[i].Equals('.') && !correctPostcode[i].Equals('.')) {
						continue;
					}
					if(postcode[i].Equals('-') || postcode[i].Equals(' ')) {
						fuzzy++;
					} else {
						quality++;
					}
				}

				return (float)quality / (float)((correctPostcode.Length - nonFuzzyLength) - fuzzy);
			} else {
				if(postcode.Equals(correctPostcode)) {
					return 1f;
				}
				return 0f;
			}
		}

		/// <summary>
		/// Appends, best first, the indices of postcodes the index returns for the input's first
		/// nonFuzzyLength characters (fewer if the input is shorter). Each weight counts positions
		/// after the prefix, up to the shorter length, where the stored character equals the input
		/// or is '.'.
		/// </summary>
		private void GetPossiblePostcodes(string postcode, List<int> postcodeList) {
			if(string.IsNullOrEmpty(postcode)) {
				return;
			}

			int nonFuzzyLength = _countryPlugin.GetNonFuzzyLength();
			string inputNonFuzzy = postcode.Substring(0, Math.Min(nonFuzzyLength, postcode.Length));
			List<int> weights = new List<int>();

			foreach(KeyValuePair<string, int> results in _postcodeToIndex.GetPrefixValues(inputNonFuzzy)) {
				int quality = 0;
				for(int a = nonFuzzyLength, min = Math.Min(postcode.Length, results.Key.Length); a < min; a++) {
					if(results.Key[a] != postcode[a] && !results.Key[a].Equals('.')) {
						continue;
					}
					quality++;
				}
				postcodeList.Add(results.Value);
				weights.Add(quality);
			}

			int[] weightArray = new int[postcodeList.Count];
			int[] postcodeIndexArray = new int[weights.Count];

			postcodeIndexArray = postcodeList.ToArray();
			weightArray = weights.ToArray();

			postcodeList.Clear();

			// With nonFuzzyLength 2 and input "1234", "12.4" weighs 2 and "1230" weighs 1;
			// refilling from the end of the ascending sort puts "12.4" first. Equal weights keep
			// no guaranteed order.
			Array.Sort<int, int>(weightArray, postcodeIndexArray);

			for(int i = postcodeIndexArray.Length - 1; i >= 0; i--) {
				postcodeList.Add(postcodeIndexArray[i]);
			}
		}

		/// <summary>
		/// Cuts CityQuality to 80 percent, truncated, when the input and result postcodes are both
		/// non-empty and differ: 90 becomes 72, and a second call makes it 57.
		/// </summary>
		private static void DevaluateForWrongPostcode(string postcode, List<GeocodeResult> findings) {
			// Devaluate all results whose postcode differs from the input postcode.

			for(int i = 0; i < findings.Count; i++) {
				GeocodeResult currentresult = findings[i];
				if(postcode != null && postcode != "" && currentresult.Postcode != "" && currentresult.Postcode != null && postcode != currentresult.Postcode) {
					currentresult.CityQuality = (int)(0.8 * (float)currentresult.CityQuality);
					findings[i] = currentresult;
				}
			}
		}

		/// <summary>
		/// Truncated mean of two qualities: 75 and 80 give 77.
		/// </summary>
		private static int AddressQuality(int q1, int q2) {
			return (int)((q1 + q2) / 2f);
		}
	}
}
