using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
	/// <summary>
	/// The standard plugin for country specific parsing and transformation.
	/// </summary>
	public class NorwayCountryPlugin: GenericCountryPlugin
	{
		//Object to store stopwords
		private static Dictionary<string, bool> _StopWords = null;

		private static Dictionary<string, bool> _UnspecificWords = null;

		// you may use this instead of a file
		private static string[] _StopWordsList = new string[0];

		/// <summary>
		/// These entries must be unique, because Dictionary.Add in the static constructor throws on
		/// a duplicate.
		/// </summary>
		private static string[] _UnspecificWordsList = new string[] { "ostre", "vestre", "sondre", "nordre", "sor", "oystre", "og", "midtre" };

		// The following table together with the _TitleWord table below is used to replace words in street names
		// Keep in mind, that this filter will be applied to additional house information as well!
		//
		//The first table has the street/house long forms
		static string[] _OriginalWords = new string[] {
			"asen",
			"bakken",
			"bakken",
			"bakke",
			"bakke",
			"doktor",
			"faret",
			"gamle",
			"garden",
			"gatan",
			"gatan",
			"gata",
			"gata",
			"gate",
			"gate",
			"grenda",
			"hagen",
			"kroken",
			"lille",
			"nedre",
			"nordre",
			"ostre",
			"ovre",
			"plassen",
			"plassen",
			"plass",
			"plass",
			"skogen",
			"sletta",
			"sondre",
			"torget",
			"torget",
			"torvet",
			"torvet",
			"tunnelen",
			"tunnelen",
			"vegen",
			"vegen",
			"veg",
			"veg",
			"veien",
			"veien",
			"vei",
			"vei",
			"vestre"
			};

		//The second table has the short forms of the above words.
		static string[] _Abbreviations = new string[]  {
			"as",
			"bakk",
			"bakk",
			"bakk",
			"bakk",
			"dr",
			"far",
			"gam",
			"gard",
			"g",
			"g",
			"g",
			"g",
			"g",
			"g",
			"gr",
			"hag",
			"krok",
			"l",
			"ne",
			"n",
			"o",
			"ov",
			"pl",
			"pl",
			"pl",
			"pl",
			"skog",
			"sl",
			"s",
			"torg",
			"torg",
			"torv",
			"torv",
			"tunn",
			"tunn",
			"v",
			"v",
			"v",
			"v",
			"v",
			"v",
			"v",
			"v",
			"v"
		};

		static bool[] _TitleWord = new bool[] {
			false,
			false,
			true,
			false,
			true,
			true,
			false,
			true,
			false,
			false,
			true,
			false,
			true,
			false,
			true,
			false,
			false,
			false,
			true,
			true,
			true,
			true,
			true,
			false,
			true,
			false,
			true,
			false,
			false,
			true,
			false,
			true,
			false,
			true,
			false,
			true,
			false,
			true,
			false,
			true,
			false,
			true,
			false,
			true,
			true			
		};

		private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

		private static SpecialCharacterFilter _specialCharFilter;

		static NorwayCountryPlugin()
		{
			// Create stop word lookup table
			_StopWords = new Dictionary<string, bool>();
			for (int i = 0; i < _StopWordsList.Length; i++)
			{
				_StopWords.Add(_StopWordsList[i], true);
			}

			_UnspecificWords = new Dictionary<string, bool>();
			for (int i = 0; i < _UnspecificWordsList.Length; i++)
			{
				_UnspecificWords.Add(_UnspecificWordsList[i], true);
			}


			Dictionary<char, string> specialChars = new Dictionary<char, string>();
			specialChars.Add('à', "a");
			specialChars.Add('á', "a");
			specialChars.Add('â', "a");
			specialChars.Add('å', "a");
			specialChars.Add('ä', "ae");
			specialChars.Add('ç', "c");
			specialChars.Add('č', "c");
			specialChars.Add('é', "e");
			specialChars.Add('è', "e");
			specialChars.Add('ê', "e");
			specialChars.Add('ë', "e");
			specialChars.Add('î', "i");
			specialChars.Add('í', "i");
			specialChars.Add('ì', "i");
			specialChars.Add('ï', "i");
			specialChars.Add('ô', "o");
			specialChars.Add('ò', "o");
			specialChars.Add('ó', "o");
			specialChars.Add('ö', "oe");
			specialChars.Add('ø', "o");
			specialChars.Add('û', "u");
			specialChars.Add('ù', "u");
			specialChars.Add('ú', "u");
			specialChars.Add('ü', "ue");
			specialChars.Add('ÿ', "y");
			specialChars.Add('ñ', "n");
			specialChars.Add('æ', "ae");
			specialChars.Add('œ', "oe");
			specialChars.Add('ß', "ss");
			specialChars.Add('õ', "o");
			specialChars.Add('ã', "a");
			specialChars['ñ'] = "n";
			specialChars.Add('ý', "y");
			specialChars.Add('đ', "d");
			specialChars.Add('š', "s");
			specialChars.Add('ŧ', "t");
			specialChars.Add('ŋ', "n");
			specialChars.Add('ž', "z");
			specialChars.Add('À', "a");
			specialChars.Add('Á', "a");
			specialChars.Add('Â', "a");
			specialChars.Add('Å', "a");
			specialChars.Add('Ä', "ae");
			specialChars.Add('Ç', "c");
			specialChars.Add('Č', "c");
			specialChars.Add('É', "e");
			specialChars.Add('È', "e");
			specialChars.Add('Ê', "e");
			specialChars.Add('Ë', "e");
			specialChars.Add('Î', "i");
			specialChars.Add('Ì', "i");
			specialChars.Add('Í', "i");
			specialChars.Add('Ï', "i");
			specialChars.Add('Ô', "o");
			specialChars.Add('Ò', "o");
			specialChars.Add('Ó', "o");
			specialChars.Add('Ö', "oe");
			specialChars.Add('Ø', "o");
			specialChars.Add('Ù', "u");
			specialChars['Ù'] = "u";
			specialChars.Add('Ú', "u");
			specialChars.Add('Ü', "ue");
			// 'Û' is mapped to plain 'u', like the other capitals.
			specialChars.Add('Û', "u");
			specialChars.Add('Ÿ', "y");
			specialChars.Add('Ý', "y");
			specialChars.Add('Ñ', "n");
			specialChars.Add('Æ', "ae");
			specialChars.Add('Œ', "oe");
			specialChars.Add('Õ', "o");
			specialChars.Add('Ã', "a");
			specialChars['Ñ'] = "n";
			specialChars.Add('Đ', "d");
			specialChars.Add('Š', "s");
			specialChars.Add('Ŧ', "t");
			specialChars.Add('Ž', "z");

			_specialCharFilter = new SpecialCharacterFilter(specialChars);

		}

		public override string[] GetCityMainWords(string cityName)
		{
			if (cityName == null)
			{
				return new string[0];
			}

			// Remove everything between ( ) and after the first /, because this is not 
			// relevant for a city lookup (Maricourt (60239) -> Maricourt)
			int tmpPos1, tmpPos2;
			// Only the first "(" and the first ")" are used, and they must be in that order; then
			// everything after the first "/" is cut off.
			if (cityName.Contains("(") && cityName.Contains(")"))
			{
				tmpPos1 = cityName.IndexOf("(");
				tmpPos2 = cityName.IndexOf(")");

				if (tmpPos1 < tmpPos2)
				{
					cityName = cityName.Remove(tmpPos1, tmpPos2 - tmpPos1 + 1);
				}
			}
			if (cityName.Contains("/"))
			{
				cityName = cityName.Remove(cityName.IndexOf("/"));
			}

			cityName = NormalizeCityName(cityName);

			string[] split = cityName.Split(new char[] { ' ', '-' });
			List<string> list = new List<string>();

			for (int i = 0; i < split.Length; i++)
			{
				if (_StopWords.ContainsKey(split[i]))
				{
					break;
				}
				else if (!_UnspecificWords.ContainsKey(split[i]))
				{
					list.Add(split[i]);
				}
			}

			return list.ToArray();
		}

		public override int GetNonFuzzyLength()
		{
			// Two leading characters have to match exactly before fuzzy matching is used.
			return 2;
		}

		public override bool HasPostcodeFormat(string postcode)
		{
			// The raw input has to be exactly four characters, all digits; "0150 " fails.
			if (String.IsNullOrEmpty(postcode) || postcode.Length != 4)
			{
				return false;
			}

			postcode = NO_NUMBER.Replace(postcode, "");
			if (postcode.Length != 4)
			{
				return false;
			}

			return true;
		}

		public override string NormalizePostcode(string postcode)
		{
			if (String.IsNullOrEmpty(postcode))
			{
				return String.Empty;
			}

			postcode = NO_NUMBER.Replace(postcode, "");

			/* begin 2 Normalisierung in 4 length postcode */
			if (postcode.Length != 4)
			{
				// Lost leading zeros are put back: "150" becomes "0150" and "15" becomes "0015";
				// any other length gives empty.
				if (postcode.Length == 3 || postcode.Length == 2)
				{
					postcode = postcode.PadLeft(4, '0');
				}
				else
				{
					postcode = "";
				}
			}
			/* end 2 Normalisierung */

			return postcode;

		}
		public override string Normalize(string s)
		{
			StringBuilder ret = new StringBuilder(2 * s.Length);

			foreach (Char c in _specialCharFilter.ApplyTo(s))
			{
				ret.Append(c);
			}

			return ret.ToString();
		}

		public override string NormalizeStreetName(string street)
		{
			// Remove all (...) which demotes an alternativ name
			int temporarYpos1, temporarYpos2;
			// Only the first bracketed part is removed, and only when ")" comes after "(".
			if (street.Contains("(") && street.Contains(")"))
			{
				temporarYpos1 = street.IndexOf("(");
				temporarYpos2 = street.IndexOf(")");

				if (temporarYpos2 > temporarYpos1)
				{
					street = street.Remove(temporarYpos1, temporarYpos2 - temporarYpos1 + 1);
				}
			}

			StringBuilder retStreet = new StringBuilder(2 * street.Length);
			int checkLength = 0; // all characters, that need to be replaced

			foreach (Char c in _specialCharFilter.ApplyTo(street))
			{
				switch (c)
				{
					case ' ':
					case '-':
						// There are many street-names and attribute-values without any characters, for example 40399 or kö or platz.
						// So we cannot deny the points here, because k.ö. (for Königsstrasse) is a vallid spelling.
						// Otherwise we would loose valid matches here in the geocoder.
						break;
					default:
						if (!IsNumber(c))
						{
							checkLength++;
							retStreet.Append(c);
							continue;
						}
						// else: its a number -> run CheckStreetReplace directly (as above)
						break;
				}

				CheckStreetReplace_NoMulti(retStreet, checkLength, _OriginalWords, _Abbreviations, _TitleWord);
				checkLength = 0;

				// A separator is not written while the output is still empty, so leading spaces
				// and hyphens are removed; digits are always kept.
				if (retStreet.Length > 0 || IsNumber(c))
				{
					retStreet.Append(c);
				}
			}

			CheckStreetReplace_NoMulti(retStreet, checkLength, _OriginalWords, _Abbreviations, _TitleWord);

			return retStreet.ToString();
		}

		public override string GetFormattedHouse(int houseNumber, Char houseLetter)
		{
			// The letter is uppercased the same way in every culture: 12 and 'b' give "12B".
			if (IsLetter(houseLetter))
			{
				return houseNumber.ToString() + houseLetter.ToString().ToUpper(CultureInfo.InvariantCulture);
			}

			return houseNumber.ToString();
		}

		public override string NormalizeInputStreetName(string street)
		{
			// The c/o search below depends on this lowercasing, which the culture-sensitive
			// ToLower does here.
			street = street.ToLower();

			// Remove c/o
			int index = street.IndexOf("c/o");
			if (index > -1)
			{
				// "c/o" counts only at the start or after a comma, semicolon or space, and only
				// with a space or the end of the string after it.
				if (index == 0 || street[index - 1].Equals(',') || street[index - 1].Equals(';') || street[index - 1].Equals(' '))
				{
					if (street.Length == index + 3 || (street.Length > index + 3 && street[index + 3].Equals(' ')))
					{
						string substr = string.Empty;
						if (index + 3 < street.Length)
						{
							substr = street.Substring(index + 3);
						}
						int subindex = substr.IndexOf(',');
						if (subindex < 0)
						{
							subindex = substr.IndexOf(';');
						}
						if (index > 0)
						{
							// The character before "c/o" is removed as well, so the separator goes
							// with it.
							index--;
						}
						// The text up to the next comma, or failing that the next semicolon, is
						// dropped as the care-of name; with neither, everything from "c/o" on is
						// cut.
						if (subindex > -1 && subindex + 1 < substr.Length)
						{
							street = street.Substring(0, index) + substr.Substring(subindex + 1);
						}
						else
						{
							street = street.Substring(0, index);
						}
					}
				}
			}

			return NormalizeStreetName(street);
		}


		public override bool IsPostbox(string streetName)
		{
			// "p o b" also matches "p o box"; matching is case sensitive and streetName must not
			// be null.
			return (streetName.Contains("postboks") || streetName.Contains("post-office box") || streetName.Contains("postfach") || streetName.Contains("po box") || streetName.Contains("p o box") || streetName.Contains("p o b"));
		}

		public override string CountryCode
		{
			get
			{
				return "NO";
			}
		}

		public override bool HouseNumberBeforeStreetName
		{
			get
			{
				return false;
			}
		}

		// This function is used to parse the housenumber
		public override void ParseHouseNumber(String house, out int houseNumber, out char houseLetter)
		{
			// Set the defaults
			houseNumber = -1;
			houseLetter = '\0';

			// Search for numbers from the end
			for (int i = house.Length - 1; i >= 0; --i)
			{
				if (IsNumber(house[i]))
				{
					// Number detected. Do a second search for the beginning of the number
					int beginn = i;
					while (beginn - 1 >= 0)
					{
						if (!IsNumber(house[beginn - 1]))
						{
							break;
						}
						beginn--;
					}

					// Set the number.
					houseNumber = -1;
					// If parsing fails, for example on overflow, houseNumber is left at 0 rather
					// than -1.
					Int32.TryParse(house.Substring(beginn, i - beginn + 1), out houseNumber);

					// Search for the Alpha characters
					i++;
					while (i < house.Length)
					{
						if (IsLetter(house[i]))
						{
							houseLetter = house[i];
							break;
						}
						i++;
					}

					// Remove the character sequence that contains the numbers out of the original string
					house = house.Remove(beginn);

					// House may look something like '56-78'.
					// We just use the end numbers here. Then we average the numbers
					if (house != "" && house.Contains("-"))
					{
						// Everything from the last hyphen onward is removed, so "56-78" gives the
						// range start 56, which is combined with 78.
						house = house.Remove(house.LastIndexOf('-'));

						for (i = house.Length - 1; i >= 0; --i)
						{
							if (IsNumber(house[i]))
							{
								// Number detected. Do a second search for the beginning of the number
								beginn = i;
								while (beginn - 1 >= 0)
								{
									if (!IsNumber(house[beginn - 1]))
									{
										break;
									}
									beginn--;
								}

								int zweiteHausnummer = -1;
								// Set the temporary number.
								Int32.TryParse(house.Substring(beginn, i - beginn + 1), out zweiteHausnummer);
								if (zweiteHausnummer > -1)
								{
									houseNumber = MiddleHouseNumber(houseNumber, zweiteHausnummer);
								}

								houseLetter = '\0';

								// Remove the character sequence that contains the numbers out of the original string
								house = house.Remove(beginn);

								break;
							}
						}
					}

					break;
				}
			}
		}
	}
}
