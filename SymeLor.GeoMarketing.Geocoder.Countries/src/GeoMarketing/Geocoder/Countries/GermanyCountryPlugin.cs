/*
 * Applies German rules on top of the generic country plug-in: mapping listed characters to ASCII
 * text, picking the main words of a place name, checking and padding five-digit postcodes,
 * shortening street words, dropping "nr" or "nummer" from input streets, and splitting house
 * numbers in two styles. The static constructor fills the word dictionaries and the character
 * filter once, and Normalize and NormalizeStreetName read every character through that filter.
 * NormalizeInputStreetName removes the first bracketed part, runs NormalizeStreetName, then strips
 * the number word. ParseHouseNumber reads the last number in a string, while
 * FormatTomTomHouseNumber reads the first and can continue into a range end after a hyphen.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SymeLor.GeoMarketing.Backend.Geocoder;
using System.Text.RegularExpressions;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
	/// <summary>
	/// Location geocoder for Germany.
	/// </summary>
	public class GermanyCountryPlugin: GenericCountryPlugin
	{
		/// <summary>
		/// Some codes map to two letters, so filtered text can be longer than its input; this is
		/// why the builders reserve twice the input length.
		/// </summary>
		private static SpecialCharacterFilter _specialCharFilter = null;
		
		private static Dictionary<string, bool> _UnspecificWords = null;
		private static Dictionary<string, bool> _StopWords = null;

		/// <summary>
		/// Generic place-name parts dropped from a city's main words, e.g. "bad homburg" keeps only
		/// "homburg".
		/// </summary>
		private static string[] _UnspecificWordsList = new string[]{
            "stadt", "bad", "gross", "klein", "st", "sanct", "sankt", "alt", "neu",
			"insel", "dorf", "gau", "kloster", "kirch"
			                                          };
		/// <summary>
		/// A token from this list ends the main-word scan and drops everything after it, so
		/// "frankfurt am main" yields only "frankfurt"; matching is case-sensitive, so "gfG"
		/// matches only that exact spelling.
		/// </summary>
		private static string[] _StopWordsList = new string[]{
          "bei", "an", "gfG", "am", "ob", "unter", "a", "i", "b", "v", "auf", "der", "vor", "vorm", "in", "im"
                                          };

		/// <summary>
		/// Index-aligned with _Abbreviations and _TitleWord, so the three arrays must keep the same
		/// length and order; "strasse" appears twice, both times paired with "str", but with
		/// different _TitleWord flags.
		/// </summary>
		private static string[] _OriginalWords = new string[]{
                                                     "strasse",
                                                     "strasse",
                                                     "buergermeister",
                                                     "doktor",
                                                     "freiherr",
                                                     "gebrueder",
                                                     "ingenieur",
                                                     "platz",
                                                     "professor",
                                                     "sankt"
                                                 };


		private static string[] _Abbreviations = new string[]{
                                                     "str",
                                                     "str",
                                                     "bgm",
                                                     "dr",
                                                     "frhr",
                                                     "gebr",
                                                     "ing",
                                                     "pl",
                                                     "prof",
                                                     "st"
                                                 };


		/// <summary>
		/// False for the first "strasse" entry and for "platz", true for all others; the flag is
		/// interpreted inside CheckStreetReplace_NoMulti.
		/// </summary>
		private static bool[] _TitleWord = new bool[]{
                                                 false,
                                                 true,
                                                 true,
                                                 true,
                                                 true,
                                                 true,
                                                 true,
                                                 false,
                                                 true,
                                                 true
                                                 };


		/// <summary>
		/// Replace with "" keeps only ASCII digits, e.g. "D-10115" becomes "10115".
		/// </summary>
		protected static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);
		/// <summary>
		/// Dictionary.Add throws on a repeated key, so a duplicate in either word list would make
		/// the type initializer fail.
		/// </summary>
		static GermanyCountryPlugin()
		{
			int i = 0;
			_UnspecificWords = new Dictionary<string, bool>();
			for (i = 0; i < _UnspecificWordsList.Length; i++)
			{
				_UnspecificWords.Add(_UnspecificWordsList[i], true);
			}

			_StopWords = new Dictionary<string, bool>();
			for (i = 0; i < _StopWordsList.Length; i++)
			{
				_StopWords.Add(_StopWordsList[i], true);
			}

			// Assigned by indexer, so listing a code twice would silently keep the later mapping
			// instead of throwing.
			Dictionary<char, string> specialCharacterDictionary = new Dictionary<char, string>();
			specialCharacterDictionary[(char)0xE4] = "ae";
			specialCharacterDictionary[(char)0xF6] = "oe";
			specialCharacterDictionary[(char)0xFC] = "ue";
			specialCharacterDictionary[(char)0xDF] = "ss";
			specialCharacterDictionary[(char)0xE9] = "e";
			specialCharacterDictionary[(char)0xE1] = "a";
			specialCharacterDictionary[(char)0xFA] = "u";
			specialCharacterDictionary[(char)0xED] = "i";
			specialCharacterDictionary[(char)0xF3] = "o";
			specialCharacterDictionary[(char)0xFD] = "y";
			specialCharacterDictionary[(char)0xE8] = "e";
			specialCharacterDictionary[(char)0xE0] = "a";
			specialCharacterDictionary[(char)0xEC] = "i";
			specialCharacterDictionary[(char)0xF9] = "u";
			specialCharacterDictionary[(char)0xF2] = "o";
			specialCharacterDictionary[(char)0xE2] = "a";
			specialCharacterDictionary[(char)0xEE] = "i";
			specialCharacterDictionary[(char)0xFB] = "u";
			specialCharacterDictionary[(char)0xF4] = "o";
			specialCharacterDictionary[(char)0xEA] = "e";
			specialCharacterDictionary[(char)0xF5] = "o";
			specialCharacterDictionary[(char)0xE3] = "a";
			specialCharacterDictionary[(char)0xF1] = "n";
			specialCharacterDictionary[(char)0xEB] = "e";
			specialCharacterDictionary[(char)0xEF] = "i";
			specialCharacterDictionary[(char)0xFF] = "y";
			specialCharacterDictionary[(char)0xC4] = "ae";
			specialCharacterDictionary[(char)0xD6] = "oe";
			specialCharacterDictionary[(char)0xDC] = "ue";

			specialCharacterDictionary[(char)0xC9] = "e";
			specialCharacterDictionary[(char)0xC1] = "a";
			specialCharacterDictionary[(char)0xDA] = "u";
			specialCharacterDictionary[(char)0xCD] = "i";
			specialCharacterDictionary[(char)0xD3] = "o";
			specialCharacterDictionary[(char)0xDD] = "y";
			specialCharacterDictionary[(char)0xC8] = "e";
			specialCharacterDictionary[(char)0xC0] = "a";
			specialCharacterDictionary[(char)0xCC] = "i";
			specialCharacterDictionary[(char)0xD9] = "u";
			specialCharacterDictionary[(char)0xD2] = "o";
			specialCharacterDictionary[(char)0xC2] = "a";
			specialCharacterDictionary[(char)0xCE] = "i";
			specialCharacterDictionary[(char)0xDB] = "u";
			specialCharacterDictionary[(char)0xD4] = "o";
			specialCharacterDictionary[(char)0xCA] = "e";
			specialCharacterDictionary[(char)0xD5] = "o";
			specialCharacterDictionary[(char)0xC3] = "a";
			specialCharacterDictionary[(char)0xD1] = "n";
			specialCharacterDictionary[(char)0xCB] = "e";
			specialCharacterDictionary[(char)0xCF] = "i";
			specialCharacterDictionary[(char)0x178] = "y";
			
			_specialCharFilter = new SymeLor.GeoMarketing.Backend.Geocoder.SpecialCharacterFilter(specialCharacterDictionary);
		}

		/// <summary>
		/// Return a list of city main words
		/// </summary>
		/// <param name="cityName"></param>
		/// <returns></returns>
		public override string[] GetCityMainWords(string cityName)
		{
			// Null gives an empty array; the first bracketed part and everything from the first
			// "/" are removed before NormalizeCityName runs.
			if (cityName != null)
			{
				if (cityName.Contains("(") && cityName.Contains(")"))
				{
					int pos_open = cityName.IndexOf("(");
					int pos_close = cityName.IndexOf(")");
					if (pos_open < pos_close)
					{
						cityName = cityName.Remove(pos_open, pos_close - pos_open + 1);
					}
				}
				if (cityName.Contains("/"))
				{
					cityName = cityName.Remove(cityName.IndexOf("/"));
				}
				cityName = NormalizeCityName(cityName);

				// Empty tokens from doubled separators are kept, and since they are in neither
				// dictionary, they are added to the result.
				string[] citySplit = cityName.Split(new char[] { ' ', '-' });

				List<string> citySplitGermany = new List<string>();

				for (int i = 0; i < citySplit.Length; i++)
				{
					// Checked before the unspecific test, so a word in both lists would stop the
					// scan rather than be skipped.
					if (_StopWords.ContainsKey(citySplit[i]))
					{
						break;
					}

					if (!_UnspecificWords.ContainsKey(citySplit[i]))
					{
						citySplitGermany.Add(citySplit[i]);
					}
				}
				return citySplitGermany.ToArray();
			}
			return new string[] { };
		}

		/// <summary>
		/// Does the postcode have the right format?
		/// </summary>
		/// <param name="postcode"></param>
		/// <returns></returns>
		public override bool HasPostcodeFormat(string postcode)
		{
			// Needs exactly five raw characters, all digits; "1067" fails here even though
			// NormalizePostcode would pad it.
			if (string.IsNullOrEmpty(postcode) || postcode.Length != 5)
				return false;

			postcode = NO_NUMBER.Replace(postcode, "");

			if (postcode.Length != 5)
				return false;

			return true;
		}

		/// <summary>
		/// Normalize the postcode
		/// </summary>
		/// <param name="postcode"></param>
		/// <returns></returns>
		public override string NormalizePostcode(string postcode)
		{
			if (string.IsNullOrEmpty(postcode))
			{
				return string.Empty;
			}

			postcode = NO_NUMBER.Replace(postcode, "");

			if (string.IsNullOrEmpty(postcode))
			{
				return "";
			}

			// Four digits are left-padded, turning "1067" into "01067"; any count other than four
			// or five gives an empty string.
			if (postcode.Length != 5)
			{
				if (postcode.Length == 4)
					postcode = postcode.PadLeft(5, '0');
				else
					postcode = "";
			}
			return postcode;
		}

		/// <summary>
		/// Normalize the input string
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public override string Normalize(string s)
		{
			// A null s throws on its Length.
			StringBuilder sb = new StringBuilder(2 * s.Length);

			foreach (char c in _specialCharFilter.ApplyTo(s))
				sb.Append(c);

			return sb.ToString();
		}

		/// <summary>
		/// Normalize the street name of input data
		/// </summary>
		/// <param name="street"></param>
		/// <returns></returns>
		public override string NormalizeStreetName(string street)
		{
			// Each space, hyphen or digit hands the word ending at sb's end, with its length
			// partLength, to CheckStreetReplace_NoMulti and resets the counter.
			StringBuilder sb = new StringBuilder(2 * street.Length);
			int partLength = 0;

			foreach (char c in _specialCharFilter.ApplyTo(street))
			{
				switch (c)
				{
					case ' ':
					case '-':
						CheckStreetReplace_NoMulti(sb, partLength, _OriginalWords, _Abbreviations, _TitleWord);
						partLength = 0;
						// Separators are skipped while sb is empty, so leading spaces and hyphens
						// vanish.
						if (sb.Length > 0 || IsNumber(c))
							sb.Append(c);
						break;
					default:
						if (IsNumber(c))
						{
							CheckStreetReplace_NoMulti(sb, partLength, _OriginalWords, _Abbreviations, _TitleWord);
							partLength = 0;
							if (sb.Length > 0 || IsNumber(c))
								sb.Append(c);
						}
						else
						{
							// Only non-separator, non-digit characters grow the current word.
							partLength++;
							sb.Append(c);
						}
						break;
				}
			}
			// Flushes the final word, which has no separator after it.
			CheckStreetReplace_NoMulti(sb, partLength, _OriginalWords, _Abbreviations, _TitleWord);
			return sb.ToString();
		}

		/// <summary>
		/// Normalize the input street name
		/// </summary>
		/// <param name="street"></param>
		/// <returns></returns>
		public override string NormalizeInputStreetName(string street)
		{
			if (street.Contains("(") && street.Contains(")"))
			{
				int pos_open = street.IndexOf("(");
				int pos_close = street.IndexOf(")");
				if (pos_close > pos_open)
				{
					street = street.Remove(pos_open, pos_close - pos_open + 1);
				}
			}
			// The search runs on the normalized street, so "nr " and "nummer " are matched in
			// filtered text.
			street = NormalizeStreetName(street);
			// Only the first "nr " is checked, and it is removed only at the start or after a
			// space, e.g. "hauptstr nr 5" becomes "hauptstr 5"; if that first hit lies inside a
			// word, nothing is removed and "nummer " is not tried.
			int nrPos = street.IndexOf("nr ");
			if (nrPos > -1)
			{
				if (nrPos == 0 || street[nrPos - 1].Equals(' '))
				{
					if (nrPos + 3 < street.Length)
					{
						street = street.Substring(0, nrPos) + street.Substring(nrPos + 3);
					}
					else street = street.Substring(0, nrPos);
				}
			}
			else
			{
				// Tried only when "nr " is absent, with the same start-or-after-space rule applied
				// to its seven characters.
				nrPos = street.IndexOf("nummer ");
				if (nrPos > -1)
				{
					if (nrPos == 0 || street[nrPos - 1].Equals(' '))
					{
						if (nrPos + 7 < street.Length)
						{
							street = street.Substring(0, nrPos) + street.Substring(nrPos + 7);
						}
						else street = street.Substring(0, nrPos);
					}
				}
			}
			// Trim removes the space left at either end when the removed word was first or last.
			return street.Trim();
		}

		/// <summary>
		/// Check if the street can be a postbox
		/// </summary>
		/// <param name="streetName"></param>
		/// <returns></returns>
		public override bool IsPostbox(string streetName)
		{
			// Lowercase substring tests, so "postfach 1234" counts as a postbox but an uppercase
			// spelling does not.
			return streetName.Contains("postfach") || streetName.Contains("brieffach");
		}

		/// <summary>
		/// TwoLetter Country Code
		/// </summary>
		public override string CountryCode
		{
			get { return "DE"; }
		}

		/// <summary>
		/// True if the house number comes before street name
		/// </summary>
		/// <returns></returns>
		public override bool HouseNumberBeforeStreetName
		{
			get { return false; }
		}

		/// <summary>
		/// X first characters of a name that should not be fuzzy
		/// </summary>
		/// <returns></returns>
		public override int GetNonFuzzyLength()
		{
			return 2;
		}

		/// <summary>
		/// Parse a string to obtain housenumber and letter
		/// </summary>
		/// <param name="house"></param>
		/// <param name="houseNumber"></param>
		/// <param name="houseLetter"></param>
		public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
		{
			houseNumber = -1;
			houseLetter = '\0';
			// Works from the last digit run backwards: "12-14b" first gives 14 and letter 'b',
			// then finds 12 before the hyphen, hands both to MiddleHouseNumber and clears the
			// letter.
			for (int i = house.Length - 1; i >= 0; i--)
			{
				if (IsNumber(house[i]))
				{
					int start = i;
					while (start > 0)
					{
						if (!IsNumber(house[start - 1]))
							break;
						start--;
					}
					houseNumber = -1;
					int.TryParse(house.Substring(start, i - start + 1), out houseNumber);
					// Takes the first character after the run that IsLetter accepts, even if other
					// characters come between.
					while (i + 1 < house.Length)
					{
						i++;
						if (IsLetter(house[i]))
						{
							houseLetter = house[i];
							break;
						}
					}

					house = house.Remove(start);

					// Only the last hyphen counts, and the digit run nearest before it becomes the
					// other end of the range.
					if (house != "" && house.Contains("-"))
					{
						house = house.Remove(house.LastIndexOf('-'));
						for (i = house.Length - 1; i >= 0; i--)
						{
							if (IsNumber(house[i]))
							{
								start = i;
								while (start > 0 && IsNumber(house[start - 1]))
									start--;
								int houseNumber2 = -1;
								int.TryParse(house.Substring(start, i - start + 1), out houseNumber2);
								if (houseNumber2 > -1)
									houseNumber = MiddleHouseNumber(houseNumber, houseNumber2);
								houseLetter = '\0';
								house = house.Remove(start);
								break;
							}
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// Format the house number to tomtom addr format
		/// </summary>
		/// <param name="house"></param>
		/// <param name="houseNumber"></param>
		/// <param name="houseLetter"></param>
		/// <param name="searchEnd"></param>
		public override void FormatTomTomHouseNumber(string house, out int houseNumber, out char houseLetter, bool searchEnd)
		{
			// These defaults stay when the text holds no digit.
			houseNumber = -1;
			houseLetter = '\0';

			// Reads the first digit run instead of the last, discarding everything before it.
			for (int i = 0; i < house.Length; i++)
			{
				if (IsNumber(house[i]))
				{
					house = house.Substring(i);
					i = 1;
					while (i < house.Length)
					{
						if (!IsNumber(house[i]))
							break;
						i++;
					}
					houseNumber = -1;
					int.TryParse(house.Substring(0, i), out houseNumber);
					// A single "/" right after the digits is skipped, and a letter is taken only
					// if it follows at once: "10/a" gives 10 and 'a', while "10 a" gives no
					// letter.
					if (i < house.Length)
					{
						if (house[i].Equals('/'))
							i += 1;
					}
					houseLetter = '\0';
					if (i < house.Length && IsLetter(house[i]))
					{
						houseLetter = house[i];
						i += 1;
					}
					// Drops the consumed number, slash and letter so only the rest is left for the
					// range check.
					house = house.Remove(0, i);
					break;
				}
			}
			house = house.Trim();
			// With searchEnd, a remainder of two or more characters starting with a hyphen is read
			// as a range end whose number and letter replace the first ones, e.g. "10a-14b" gives
			// 14 and 'b'; if no digit follows the hyphen, the first values stay.
			if ((searchEnd) && (house.Length >= 2) && (house[0].Equals('-')))
			{
				house = house.Substring(1);
				for (int i = 0; i < house.Length; i++)
				{
					if (IsNumber(house[i]))
					{
						house = house.Substring(i);
						i = 1;
						while (i < house.Length)
						{
							if (!IsNumber(house[i]))
								break;
							i++;
						}
						houseNumber = -1;
						int.TryParse(house.Substring(0, i), out houseNumber);
						if (i < house.Length)
						{
							if (house[i].Equals('/'))
								i = i + 1;
						}
						houseLetter = '\0';
						if (i < house.Length && IsLetter(house[i]))
						{
							houseLetter = house[i];
						}
						break;
					}
				}
			}
		}
    public GermanyCountryPlugin()
    {
    }
	}
}
