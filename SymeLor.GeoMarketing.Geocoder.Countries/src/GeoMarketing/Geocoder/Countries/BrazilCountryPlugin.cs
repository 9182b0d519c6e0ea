/*
 * Handles Brazilian addresses: city names are reduced to their distinctive words, postcodes are
 * checked and rewritten as 12345-678 or a partial mask, and raw street text is cleaned before
 * matching. All character folding goes through one static SpecialCharacterFilter built in the
 * static constructor. NormalizeInputStreetName strips notes, markers and trailing tags around a
 * call to NormalizeStreetName, which hands each word to CheckStreetReplace_NoMulti with the
 * street-type tables. ParseHouseNumber reads the last number in a house string, a letter after it
 * and an optional range start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries {
	public class BrazilCountryPlugin : GenericCountryPlugin {
		private static SpecialCharacterFilter _specialCharFilter;

		private static Dictionary<string, bool> _StopWords = null;
		private static Dictionary<string, bool> _UnspecificWords = null;

		/// <summary>
		/// A city word found here ends GetCityMainWords' scan before it is added, so it and every
		/// later word are left out; entries must be unique for Dictionary.Add.
		/// </summary>
		static readonly string[] _StopWordsList = new string[] {
		};

		/// <summary>
		/// City words dropped by GetCityMainWords; lookups are exact and case-sensitive, so a word
		/// only matches in this lowercase unaccented form, and entries must be unique for
		/// Dictionary.Add.
		/// </summary>
		static readonly string[] _UnspecificWordsList = new string[] {
			"alta",
			"bairro",
			"campo",
			"casa",
			"castelo",
			"central",
			"centro",
			"cidade",
			"conjunto",
			"costa",
			"das",
			"da",
			"del",
			"de",
			"distrito",
			"dos",
			"do",
			"habitacional",
			"ilha",
			"industrial",
			"jardim",
			"jardins",
			"lago",
			"leste",
			"loteamento",
			"monte",
			"morada",
			"morro",
			"norte",
			"nova",
			"novo",
			"nucleo",
			"oeste",
			"park",
			"parque",
			"ponte",
			"ponta",
			"recreio",
			"residencial",
			"rio",
			"santa",
			"santo",
			"san",
			"sao",
			"serra",
			"setor",
			"sitio",
			"sta",
			"subsetor",
			"sul",
			"um",
			"vale",
			"velha",
			"velho",
			"vila",
			"village",
			"ville",
			"zona",
		};

		/// <summary>
		/// These words, the abbreviations and the flags below each hold 18 entries and are passed
		/// together to CheckStreetReplace_NoMulti, so an entry added to one needs a partner at the
		/// same position in the other two.
		/// </summary>
		static readonly string[] _OriginalWords = new string[] {
			"alameda",
			"avenida",
			"bairro",
			"beco",
			"calcada",
			"caminho",
			"escadaria",
			"escada",
			"estrada",
			"general",
			"ladeira",
			"largo",
			"patio",
			"ponte",
			"praca",
			"Rodovia",
			"rua",
			"travessa",
		};
		static readonly string[] _Abbreviations = new string[] {
			"al",
			"av",
			"bo",
			"bc",
			"cc",
			"cam",
			"esc",
			"esc",
			"est",
			"gen",
			"ld",
			"lg",
			"pa",
			"pte",
			"pc",
			"rod",
			"r",
			"t",
		};
		static readonly bool[] _TitleWord = new bool[] {
			true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true
		};

		/// <summary>
		/// Matches each run of characters other than 0-9, so replacing with "" keeps only digits,
		/// e.g. "01310-100" becomes "01310100".
		/// </summary>
		private static readonly Regex NO_NUMBER = new Regex("[^0-9]+",
		                                      RegexOptions.Compiled | RegexOptions.CultureInvariant);


		/// <summary>
		/// Runs once before the class is first used; a duplicate in either word list makes
		/// Dictionary.Add throw here and the class fails to initialise.
		/// </summary>
		static BrazilCountryPlugin() {
			_StopWords = new Dictionary<string, bool>();
			for (int i = 0; i < _StopWordsList.Length; i++) {
				_StopWords.Add(_StopWordsList[i], true);
			}

			_UnspecificWords = new Dictionary<string, bool>();
			for (int i = 0; i < _UnspecificWordsList.Length; i++) {
				_UnspecificWords.Add(_UnspecificWordsList[i], true);
			}

			// Filled through the indexer, so a key set twice keeps its last value; entries such as
			// 'æ' to "ae" make output longer than input, hence the normalisers reserve twice the
			// input length.
			Dictionary<char, String> dic = new Dictionary<char, string>();
			dic['à'] = "a"; dic['á'] = "a"; dic['â'] = "a"; dic['ã'] = "a";
			dic['ç'] = "c";
			dic['é'] = "e"; dic['è'] = "e"; dic['ê'] = "e"; dic['ë'] = "e";
			dic['î'] = "i"; dic['í'] = "i"; dic['ì'] = "i"; dic['ï'] = "i";
			dic['ô'] = "o"; dic['ò'] = "o"; dic['ó'] = "o"; dic['õ'] = "o";
			dic['û'] = "u"; dic['ù'] = "u"; dic['ú'] = "u"; dic['ü'] = "ue";
			dic['û'] = "u";
			dic['ÿ'] = "y";
			dic['ñ'] = "n";
			dic['æ'] = "ae";
			dic['œ'] = "oe";

			dic['À'] = "a"; dic['Á'] = "a"; dic['Â'] = "a"; dic['Ã'] = "a";
			dic['Ç'] = "c";
			dic['É'] = "e"; dic['È'] = "e"; dic['Ê'] = "e"; dic['Ë'] = "e";
			dic['Î'] = "i"; dic['Ì'] = "i"; dic['Í'] = "i"; dic['Ï'] = "i";
			dic['Ô'] = "o"; dic['Ò'] = "o"; dic['Ó'] = "o"; dic['Õ'] = "o";
			dic['Ù'] = "u"; dic['Ù'] = "u"; dic['Ú'] = "u"; dic['Ü'] = "ue"; dic['Û'] = "u";
			dic['Ÿ'] = "y";
			dic['Ñ'] = "n";
			dic['Æ'] = "ae";
			dic['Œ'] = "oe";

			// The degree sign is folded into the ordinal sign so both spellings leave the filter
			// as one character.
			dic['°'] = "º";

			_specialCharFilter = new SpecialCharacterFilter(dic);
		}

		#region inherited methods
		/// <summary>
		/// A null name gives an empty array; otherwise the first bracketed part and everything from
		/// the first '/' are cut, e.g. "Campinas/SP" to "Campinas", then the name is normalised and
		/// split on spaces and hyphens.
		/// </summary>
		public override string[] GetCityMainWords(string cityName) {
			if (cityName == null)
				return new string[0];

			// Only the first '(' and first ')' count, and only with '(' first, e.g. "Santos (SP)"
			// becomes "Santos ".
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

		public override int GetNonFuzzyLength() {
			return 2; // Brazil postcodes have 8 digits in total : 01234567
		}

		/// <summary>
		/// Keeps the first two digits and masks the rest, e.g. "01310-100" gives "01...-..."; under
		/// two digits gives an empty string.
		/// </summary>
		public override string GetShortPostcode(string postcode) {
			if (string.IsNullOrEmpty(postcode))
				return string.Empty;
			postcode = NO_NUMBER.Replace(postcode, "");

			if (postcode.Length < 2)
				return string.Empty;

			return postcode.Substring(0, 2) + "...-...";
		}

		/// <summary>
		/// Accepts exactly "01310100" or "01310-100" shapes; nothing is stripped first, so spaces
		/// or any other length fail.
		/// </summary>
		public override bool HasPostcodeFormat(string postcode) {
			if (string.IsNullOrEmpty(postcode))
				return false;
			if (postcode.Length == 8 &&
			    IsNumber(postcode[0]) && IsNumber(postcode[1]) &&
			    IsNumber(postcode[2]) && IsNumber(postcode[3]) &&
			    IsNumber(postcode[4]) && IsNumber(postcode[5]) &&
			    IsNumber(postcode[6]) && IsNumber(postcode[7]))
				return true;
			if (postcode.Length == 9 &&
			    IsNumber(postcode[0]) && IsNumber(postcode[1]) &&
			    IsNumber(postcode[2]) && IsNumber(postcode[3]) &&
			    IsNumber(postcode[4])) {
				if (postcode[5].Equals('-') &&
				    IsNumber(postcode[6]) && IsNumber(postcode[7]) &&
				    IsNumber(postcode[8])) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Strips non-digits, then eight digits give "01310-100", five to seven give "01310-...",
		/// two to four give "01...-...", and fewer than two or more than eight give an empty
		/// string.
		/// </summary>
		public override string NormalizePostcode(string postcode) {
			if (string.IsNullOrEmpty(postcode))
				return string.Empty;
			postcode = NO_NUMBER.Replace(postcode, "");

			if (postcode.Length < 2 || postcode.Length > 8)
				return string.Empty;

			if (postcode.Length == 8)
				postcode = postcode.Substring(0, 5) + "-" + postcode.Substring(5, 3);
			else if (postcode.Length >= 5)
				postcode = postcode.Substring(0, 5) + "-...";
			else
				postcode = postcode.Substring(0, 2) + "...-...";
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
		/// stringOffset counts the characters of the word in progress; spaces, hyphens and digits
		/// end a word and hand that count to CheckStreetReplace_NoMulti, and the final call covers
		/// the last word.
		/// </summary>
		public override string NormalizeStreetName(string street) {
			StringBuilder normalizedName = new StringBuilder(2 * street.Length);
			int stringOffset = 0;

			foreach (char c in _specialCharFilter.ApplyTo(street)) {
				if ((c == ' ') || (c == '-') || IsNumber(c)) {
					CheckStreetReplace_NoMulti(normalizedName, stringOffset, _OriginalWords, _Abbreviations, _TitleWord);
					stringOffset = 0;
					// Spaces and hyphens are copied only once something has been written, so
					// leading separators are dropped; digits are always kept.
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
		/// Order matters: bracketed note, number markers, c/v, s/n and r/c tags, ordinals and
		/// section signs on raw text, then NormalizeStreetName, then piso, andar, res do chao and
		/// lj tags; street must not be null.
		/// </summary>
		public override string NormalizeInputStreetName(string street) {
			int iEnd, iStart;
			if (street.Contains("(") && street.Contains(")")) {
				iStart = street.IndexOf("(");
				iEnd = street.IndexOf(")");
				if (iEnd > iStart) {
					street = street.Remove(iStart, iEnd - iStart + 1); // remove ?
				}
			}

			street = street.Replace("N°", "");
			street = street.Replace("n°", "");
			street = street.Replace("Nº", "");
			street = street.Replace("nº", "");

			// For each tag the lowercase form is tried first, the uppercase only when no lowercase
			// exists; only the first occurrence counts, and it cuts the street when it ends the
			// text or is followed by a space, e.g. "Rua A s/n bloco 2" becomes "Rua A".
			int index = street.IndexOf(" c/v");
			if (index > -1) {
				if ((street.Length == index + 4) || ((street.Length > index + 4) && street[index + 4].Equals(' ')))
					street = street.Substring(0, index);
			} else {
				index = street.IndexOf(" C/V");
				if (index > -1) {
					if ((street.Length == index + 4) || ((street.Length > index + 4) && street[index + 4].Equals(' ')))
						street = street.Substring(0, index);
				}
			}
			index = street.IndexOf(" s/n");
			if (index > -1) {
				if ((street.Length == index + 4) || ((street.Length > index + 4) && street[index + 4].Equals(' ')))
					street = street.Substring(0, index);
			} else {
				index = street.IndexOf(" S/N");
				if (index > -1) {
					if ((street.Length == index + 4) || ((street.Length > index + 4) && street[index + 4].Equals(' ')))
						street = street.Substring(0, index);
				}
			}
			index = street.IndexOf(" r/c");
			if (index > -1) {
				if ((street.Length == index + 4) || ((street.Length > index + 4) && street[index + 4].Equals(' ')))
					street = street.Substring(0, index);
			} else {
				index = street.IndexOf(" R/C");
				if (index > -1) {
					if ((street.Length == index + 4) || ((street.Length > index + 4) && street[index + 4].Equals(' ')))
						street = street.Substring(0, index);
				}
			}

			// Each 'º' goes together with the digits right before it, e.g. "Rua 2º Travessa"
			// becomes "Rua  Travessa"; scanning backwards keeps the positions still to be read
			// unchanged by each removal.
			iEnd = street.Length - 1;
			for (int i = iEnd; i >= 0; i--) {
				char o = street[i];
				if (o.Equals('º')) {
					iStart = i;
					for (; i > 0 && IsNumber(street[i - 1]); i--) { }
					street = street.Remove(i, (iStart - i + 1));
				}
			}

			// Remove paragraph
			iEnd = street.Length - 1;
			for (int i = iEnd; i >= 0; i--) {
				char o = street[i];
				if (o.Equals('§')) {
					// One lone digit before the § goes with it, so "6§ C" becomes " C" and the
					// scan resumes left of it; two or more digits, as in "30§", keep the digits
					// and only the § goes.
					if (i - 1 >= 0 && IsNumber(street[i - 1])) {
						if (i - 2 >= 0 && IsNumber(street[i - 2])) {
							// We have something like "30§", so we'll simply remove the "§"
						} else {
							// We have something like "6§ C", so we'll remove the "6§" along with the following space
							street = street.Remove(i - 1, 2);
							i--;
							continue; // KEEP SPACE !
						}
					}
					// We have something like "§ C", so we'll simply remove "§"
					if (i + 1 < street.Length) {
						street = street.Remove(i, 1);
					} else {
						street = street.Substring(0, i);
					}
				}
			}

			// The tags below are matched after normalisation, in lowercase unaccented form, on
			// their first occurrence only, and cut when followed by a space or the end.
			street = NormalizeStreetName(street);

			index = street.IndexOf(" piso");
			if (index > -1) {
				if ((street.Length == index + 5) || ((street.Length > index + 5) && street[index + 5].Equals(' ')))
					street = street.Substring(0, index);
			}
			index = street.IndexOf(" andar");
			if (index > -1) {
				if ((street.Length == index + 6) || ((street.Length > index + 6) && street[index + 6].Equals(' ')))
					street = street.Substring(0, index);
			}
			index = street.IndexOf(" res do chao");
			if (index > -1) {
				if ((street.Length == index + 12) || ((street.Length > index + 12) && street[index + 12].Equals(' ')))
					street = street.Substring(0, index);
			}
			// "lj" followed by a space and a shop number: the leading space, the tag and the
			// number up to the next space are removed, so "lj 12" and "lj 1a" both go and the
			// space after them keeps the words apart.
			index = street.IndexOf(" lj");
			int iStreet;
			if (index > -1) {
				if ((street.Length == index + 3) || ((street.Length > index + 3) && street[index + 3].Equals(' '))) {
					if (street.Length > index + 4) {
						// Remove "lj" together with a following number
						iStreet = index + 4;
						// Moves iStreet to the last character before the next space: in "rua x lj
						// 12 fundos" index is 5, iStreet stops at 10, and Remove(5, 6) leaves "rua
						// x fundos".
						for (; iStreet + 1 < street.Length; iStreet++) {
							if (street[iStreet + 1].Equals(' '))
								break;
						}
						street = street.Remove(index, iStreet - index + 1);
					} else {
						street = street.Substring(0, index);
					}
				}
			}

			return street;
		}

		/// <summary>
		/// Case-sensitive substring checks, so "caixa" also matches inside a longer word;
		/// streetName must not be null.
		/// </summary>
		public override bool IsPostbox(string streetName) {
			return streetName.Contains("po box") || streetName.Contains("p o box") ||
				streetName.Contains("caixa") || streetName.Contains("apartado");
		}
		#endregion

		#region abstract properties and methods
		public override string CountryCode {
			[System.Diagnostics.DebuggerStepThrough]
			get { return "BR"; }
		}

		public override bool HouseNumberBeforeStreetName {
			[System.Diagnostics.DebuggerStepThrough]
			get { return false; }
		}

		/// <summary>
		/// Gives "district, city", e.g. "Copacabana, Rio de Janeiro"; with one part null or empty
		/// only the other is returned, with both an empty string.
		/// </summary>
		public override string FormatCity(string city, string district) {
			StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrEmpty(district))
				sb.Append(district);
			if (!string.IsNullOrEmpty(city)) {
				if (sb.Length > 0)
					sb.Append(", ");
				sb.Append(city);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Takes the last digit run as the number and the first IsLetter character after it as the
		/// letter; with no digits the outputs stay -1 and '\0'.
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
					// A digit run too long for an int makes TryParse fail and set houseNumber to
					// 0.
					houseNumber = -1; int.TryParse(house.Substring(iStart, i - iStart + 1), out houseNumber);

					// Non-letters after the number are skipped, so "12 B" gives 'B' as "12B" does.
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
						// For "223-227" the text left is "223-", cut to "223", so 227 and 223 go
						// to MiddleHouseNumber and any letter is dropped.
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
