/*
 * Handles Icelandic addresses: three-digit postcodes, Icelandic letters folded by a static
 * SpecialCharacterFilter (þ to "th", ð to "d"), and city names reduced to their distinctive words.
 * Raw street input only loses a bracketed note before NormalizeStreetName, whose word tables are
 * empty, and house numbers come from the last digit run with an optional letter and range start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries {

	public class IcelandCountryPlugin : GenericCountryPlugin {
		private static SpecialCharacterFilter _specialCharFilter;

		private static Dictionary<string, bool> _UnspecificWords = null;
		private static Dictionary<string, bool> _StopWords = null;

		/// <summary>
		/// City words dropped by GetCityMainWords; matched exactly and case-sensitively, and
		/// entries must be unique because the static constructor uses Dictionary.Add.
		/// </summary>
		static readonly string[] _UnspecificWordsList = new string[] {
			"og", "vestra", "eystra", "sveitarfelagid"
		};

		static readonly string[] _StopWordsList = new string[] {
		};

		/// <summary>
		/// Empty but passed to CheckStreetReplace_NoMulti on every word end, so any entry added
		/// must get partners at the same position in all three arrays.
		/// </summary>
		static readonly string[] _OriginalWords = new string[] { };
		static readonly string[] _Abbreviations = new string[] { };
		static readonly bool[] _TitleWord = new bool[] { };

		private static readonly Regex NO_NUMBER = new Regex("[^0-9]+",
		                                      RegexOptions.Compiled | RegexOptions.CultureInvariant);


		static IcelandCountryPlugin() {
			_UnspecificWords = new Dictionary<string, bool>();
			for (int i = 0; i < _UnspecificWordsList.Length; i++) {
				_UnspecificWords.Add(_UnspecificWordsList[i], true);
			}
			_StopWords = new Dictionary<string, bool>();
			for (int i = 0; i < _StopWordsList.Length; i++) {
				_StopWords.Add(_StopWordsList[i], true);
			}

			// Filled through the indexer, so a repeated key keeps its last value; "ae" and "th"
			// make output longer, hence the doubled buffer sizes.
			Dictionary<char, String> dic = new Dictionary<char, string>();
			dic['Á'] = "a"; dic['á'] = "a";
			dic['Æ'] = "ae"; dic['æ'] = "ae";
			dic['Ð'] = "d"; dic['ð'] = "d";
			dic['É'] = "e"; dic['é'] = "e";
			dic['Í'] = "i"; dic['í'] = "i";
			dic['Ó'] = "o"; dic['ó'] = "o";
			dic['Ö'] = "o"; dic['ö'] = "o";
			dic['ò'] = "o";
			dic['Ú'] = "u"; dic['ú'] = "u";
			dic['û'] = "u";
			dic['Ÿ'] = "y"; dic['ÿ'] = "y";
			dic['Þ'] = "th"; dic['þ'] = "th";

			_specialCharFilter = new SpecialCharacterFilter(dic);
		}


		#region inherited methods

		/// <summary>
		/// A null name gives an empty array; the first bracketed part and everything from the first
		/// '/' are cut, then the normalised name is split on spaces and hyphens and unspecific
		/// words are dropped.
		/// </summary>
		public override string[] GetCityMainWords(string cityName) {
			if (cityName == null)
				return new string[0];

			if (cityName.Contains("(") && cityName.Contains(")")) {
				int iStart = cityName.IndexOf("(");
				int iEnd = cityName.IndexOf(")");
				if (iStart < iEnd) {
					cityName = cityName.Remove(iStart, iEnd - iStart + 1);
				}
			}

			if (cityName.Contains("/")) {
				cityName = cityName.Remove(cityName.IndexOf("/"));
			}
			cityName = NormalizeCityName(cityName);
			string[] words = cityName.Split(' ', '-');
			List<string> filteredWords = new List<string>();
			for (int i = 0; i < words.Length; i++) {
				if (_StopWords.ContainsKey(words[i]))
					break;
				if (!_UnspecificWords.ContainsKey(words[i]))
					filteredWords.Add(words[i]);
			}

			return filteredWords.ToArray();
		}

		/// <summary>
		/// The raw text must be three characters long and all digits, e.g. "101" passes while "1a1"
		/// strips to "11" and fails, as does "IS-101" on length.
		/// </summary>
		public override bool HasPostcodeFormat(string postcode) {
			if (string.IsNullOrEmpty(postcode) || postcode.Length != 3)
				return false;
			postcode = NO_NUMBER.Replace(postcode, "");

			if (postcode.Length != 3)
				return false;

			return true;
		}

		/// <summary>
		/// Unlike HasPostcodeFormat this strips non-digits first, so "IS-101" gives "101"; any
		/// digit count other than three gives an empty string.
		/// </summary>
		public override string NormalizePostcode(string postcode) {
			if (string.IsNullOrEmpty(postcode))
				return string.Empty;
			postcode = NO_NUMBER.Replace(postcode, "");

			if (postcode.Length != 3)
				return string.Empty;

			return postcode;
		}

		/// <summary>
		/// s must not be null, since its Length is read before filtering.
		/// </summary>
		public override string Normalize(string s) {
			StringBuilder normalizedName = new StringBuilder(2 * s.Length);

			foreach (char c in _specialCharFilter.ApplyTo(s)) {
				normalizedName.Append(c);
			}

			return normalizedName.ToString();
		}

		/// <summary>
		/// Spaces, hyphens and digits end a word; leading separators are dropped, digits always
		/// kept, and the last call covers the final word.
		/// </summary>
		public override string NormalizeStreetName(string street) {
			StringBuilder normalizedName = new StringBuilder(2 * street.Length);
			int stringOffset = 0;

			foreach (char c in _specialCharFilter.ApplyTo(street)) {
				if ((c == ' ') || (c == '-') || IsNumber(c)) {
					CheckStreetReplace_NoMulti(normalizedName, stringOffset, _OriginalWords, _Abbreviations, _TitleWord);
					stringOffset = 0;
					if (normalizedName.Length > 0 || IsNumber(c))
						normalizedName.Append(c);
				} else {
					stringOffset++;
					normalizedName.Append(c);
				}
			}
			CheckStreetReplace_NoMulti(normalizedName, stringOffset, _OriginalWords, _Abbreviations, _TitleWord);

			return normalizedName.ToString();
		}

		/// <summary>
		/// Only the first '(' and first ')' count, and only with '(' first; street must not be
		/// null.
		/// </summary>
		public override string NormalizeInputStreetName(string street) {
			if (street.Contains("(") && street.Contains(")")) {
				int iStart = street.IndexOf("(");
				int iEnd = street.IndexOf(")");
				if (iEnd > iStart) {
					street = street.Remove(iStart, iEnd - iStart + 1); // Just remove, can this really happen in the data ?
				}
			}

			return NormalizeStreetName(street);
		}

		/// <summary>
		/// Gives "district, city"; with one part empty only the other, with both an empty string.
		/// </summary>
		public override string FormatCity(string cityName, string districtName) {
			StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrEmpty(districtName))
				sb.Append(districtName);
			if (!string.IsNullOrEmpty(cityName)) {
				if (sb.Length > 0)
					sb.Append(", ");
				sb.Append(cityName);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Case-sensitive substring checks on the whole street name; streetName must not be null.
		/// </summary>
		public override bool IsPostbox(string streetName) {
			return streetName.Contains("post office box") ||
				streetName.Contains("po box") || streetName.Contains("p o box") ||
				streetName.Contains("postholf");
		}
		#endregion

		#region abstract properties and methods
		public override string CountryCode {
			[System.Diagnostics.DebuggerStepThrough]
			get { return "IS"; }
		}

		public override bool HouseNumberBeforeStreetName {
			[System.Diagnostics.DebuggerStepThrough]
			get { return false; }
		}

		/// <summary>
		/// One leading postcode digit is treated as exact.
		/// </summary>
		public override int GetNonFuzzyLength() {
			return 1;
		}

		/// <summary>
		/// With no digits the outputs stay -1 and '\0'; for "223-227" the number is 227, the text
		/// before is cut at its last '-', and 227 and 223 go to MiddleHouseNumber with the letter
		/// reset.
		/// </summary>
		public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter) {
			houseNumber = -1;
			houseLetter = '\0';

			int iEnd = house.Length - 1;
			for (int i = iEnd; i >= 0; i--) {
				if (IsNumber(house[i])) {
					int iStart = i; // Extract a number
					for (; iStart - 1 >= 0; iStart--) {
						if (!IsNumber(house[iStart - 1]))
							break;
					}
					// An overlong digit run makes TryParse fail and set houseNumber to 0.
					houseNumber = -1; int.TryParse(house.Substring(iStart, i - iStart + 1), out houseNumber);

					// Skips non-letters, so "12 B" gives 'B' just as "12B" does.
					while (i + 1 < house.Length) { // Extract a letter
						i++;
						if (IsLetter(house[i])) {
							houseLetter = house[i];
							break;
						}
					}

					house = house.Remove(iStart);

					// Deal with house ranges (223-227)
					if (house != "" && house.Contains("-")) {
						house = house.Remove(house.LastIndexOf('-'));
						i = house.Length - 1;
						for (; i >= 0; i--) {
							if (IsNumber(house[i])) {
								iStart = i; // Extract a number
								for (; iStart - 1 >= 0 && IsNumber(house[iStart - 1]); iStart--) { }
								int middleHouseNumber = -1; int.TryParse(house.Substring(iStart, i - iStart + 1), out middleHouseNumber);
								if (middleHouseNumber > -1) {
									houseNumber = MiddleHouseNumber(houseNumber, middleHouseNumber);
								}
								houseLetter = '\0';
								house = house.Remove(iStart);
								// We don't care on the rest of the string either
								break;
							}
						}
					}
					break;
				}
			}
		}
		#endregion
	}
}
