using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
	/// <summary>
	/// Plugin for country specific processing in Ukraine
	/// </summary>
	public class UkraineCountryPlugin : GenericCountryPlugin
	{
		#region private member fiels

		/// <summary>
		/// Built once in the static constructor from the character map there and shared by
		/// Normalize and NormalizeStreetName, so every instance folds characters the same way.
		/// </summary>
		private static CyrillicSpecialCharacterFilter _specialCharFilter;
		/// <summary>
		/// Filled from _StopWordsList; in GetCityMainWords a match ends the word list. The source
		/// list is empty, so no word stops the scan. Lookups use the default comparer, so they are
		/// exact and case-sensitive.
		/// </summary>
		private static Dictionary<String, bool> _StopWords = null;
		/// <summary>
		/// Filled from _UnspecificWordsList; matching city words are dropped but the scan
		/// continues, e.g. "obukhivskyi rayon" keeps only "obukhivskyi".
		/// </summary>
		private static Dictionary<String, bool> _UnspecificWords = null;

		private static String[] _StopWordsList = new String[] { };
		/// <summary>
		/// Adding a duplicate entry to either list would make Dictionary.Add throw in the static
		/// constructor, so the type could not be initialized.
		/// </summary>
		private static String[] _UnspecificWordsList = new String[] { "rayon", "район" };

		/// <summary>
		/// Street-type words in Cyrillic and Latin spelling. They line up by index with
		/// _Abbreviations and _TitleWord, so all three arrays must keep the same length (12) and
		/// order.
		/// </summary>
		private static String[] _OriginalWords = { "вулиця", "vulytsya", "бульвар", "bulvar", 
						"квартал", "kvartal", "площа", "ploshcha", "проспект", 
						"prospekt", "провулок", "provulok" };

		private static String[] _Abbreviations = { "вул", "vul", "бул", "bul", "кв", "kv", "пл", "pl", 
						"просп", "prosp", "пров", "prov" };

		/// <summary>
		/// One flag per entry of _OriginalWords, passed through unchanged to
		/// CheckStreetReplace_NoMulti.
		/// </summary>
		private static Boolean[] _TitleWord = { true, true, true, true, true, true, true, true, 
						true, true, true, true };

		/// <summary>
		/// Matches any run of non-digits, so Replace(s, "") keeps only ASCII digits, e.g. "01-001"
		/// becomes "01001".
		/// </summary>
		private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);
		#endregion

		// Create system word list
		static UkraineCountryPlugin()
		{
			// Static field initializers run before this body, so the word arrays are already
			// filled when the loops read them.
			int i, j;
			// add stop words
			_StopWords = new Dictionary<String, bool>();
			for (i = 0; i < _StopWordsList.Length; ++i)
			{
				_StopWords.Add(_StopWordsList[i], true);
			}
			// add unspecific words
			_UnspecificWords = new Dictionary<string, bool>();
			for (j = 0; j < _UnspecificWordsList.Length; ++j)
			{
				_UnspecificWords.Add(_UnspecificWordsList[j], true);
			}

			Dictionary<char, String> map = new Dictionary<char, string>();
			map.Add('\'', "");
			map.Add('\u0450', "е");
			map.Add('\u0454', "е");
			map.Add('\u0456', "и");
			map.Add('\u045d', "и");
			map.Add('\u0400', "е");
			map.Add('\u0404', "е");
			map.Add('\u0406', "и");
			map.Add('\u040d', "и");

			map.Add('\u0490', "g");
			map.Add('\u0491', "g");
			map.Add('\u0407', "y");
			map.Add('\u0457', "y");

			_specialCharFilter = new CyrillicSpecialCharacterFilter(map);
		}

		public override bool IsLetter(char c)
		{
			if ((c >= '\u0410' && c <= '\u044F') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z'))
				return true;

			return false;
		}

		public override bool IsLowerLetter(char c)
		{
			if ((c >= '\u0430' && c <= '\u044F') || (c >= 'a' && c <= 'z'))
				return true;

			return false;
		}

		/// <summary>
		/// Copies whatever sequence the shared filter yields into a new string; the doubled
		/// capacity is only an initial size hint. A null argument throws because s.Length is read
		/// first.
		/// </summary>
		public override String Normalize(String s)
		{
			StringBuilder buffer = new StringBuilder(2 * s.Length);
			foreach (char character in _specialCharFilter.ApplyTo(s))
				buffer.Append(character);
			return buffer.ToString();
		}

		/// <summary>
		/// Removes only the first bracket pair, and only when the first '(' comes before the first
		/// ')'. "Kyiv (city)" becomes "Kyiv " with its trailing space before filtering, while ")a("
		/// is left as is.
		/// </summary>
		public override String NormalizeCityName(String cityName)
		{
			if (cityName.Contains("(") && cityName.Contains(")"))
			{
				// Contains (...)
				int posOpeningBracket = cityName.IndexOf("(");
				int posClosingBracket = cityName.IndexOf(")");
				if (posOpeningBracket < posClosingBracket)
				{
					cityName = cityName.Remove(posOpeningBracket, posClosingBracket - posOpeningBracket + 1);
				}
			}
			return Normalize(cityName);
		}

		/// <summary>
		/// Omit any non-specific words of the cities' name.
		/// </summary>
		/// <param name="cityName">Name of the city to analyze</param>
		/// <returns>Returns the words of the split name up to the first stop word</returns>
		public override String[] GetCityMainWords(String cityName)
		{
			// A null name yields an empty array instead of an exception.
			if (cityName != null)
			{
				// The bracket removal is repeated in NormalizeCityName, so a second pair is also
				// removed: "A (b) C (d)" becomes "A  C (d)" here and "A  C " there.
				if (cityName.Contains("(") && cityName.Contains(")"))
				{
					// Contains (...)
					int posOpeningBracket = cityName.IndexOf("(");
					int posClosingBracket = cityName.IndexOf(")");
					if (posOpeningBracket < posClosingBracket)
					{
						cityName = cityName.Remove(posOpeningBracket, posClosingBracket - posOpeningBracket + 1);
					}
				}
				// Everything from the first slash on is cut, so "Beregovoe Alushtinskiy/…" keeps
				// only the part before the slash.
				if (cityName.Contains("/"))
				{
					cityName = cityName.Remove(cityName.IndexOf("/")); // Beregovoe Alushtinskiy/Бере́говое Алуштинский
				}
				cityName = NormalizeCityName(cityName);
				// Adjacent or trailing separators give empty strings, which match neither
				// dictionary and so are kept in the result.
				String[] names = cityName.Split(' ', '-');
				var list = new List<String>();

				for (int i = 0; i < names.Length; i++)
				{
					// A stop word ends the scan, so later words are never returned; an unspecific
					// word is only skipped.
					if (_StopWords.ContainsKey(names[i]))
						break;
					else if (!_UnspecificWords.ContainsKey(names[i]))
						list.Add(names[i]);
				}

				return list.ToArray();
			}
			return new String[0];
		}

		public override Int32 GetNonFuzzyLength()
		{
			return 2;
		}

		public override bool HasPostcodeFormat(String postcode)
		{
			// Exactly five characters, all of them digits, since removing non-digits must leave
			// the length at 5: "01001" passes, "0100A" shrinks to 4 and fails.
			if (string.IsNullOrEmpty(postcode) || postcode.Length != 5)
				return (false);
	
			postcode = NO_NUMBER.Replace(postcode, "");

			if (postcode.Length != 5)
				return (false);

			return (true);
		}

		public override String NormalizePostcode(String postcode)
		{
			// Returns either a five-digit code, a three-digit prefix followed by "..", or the
			// empty string for anything else.
			if (String.IsNullOrEmpty(postcode))
				return string.Empty;

			postcode = NO_NUMBER.Replace(postcode, ""); // remove all except numbers
			
			if (String.IsNullOrEmpty(postcode))
				return string.Empty;
			
			if (postcode.Length != 5)
			{
				// Exactly three digits are read as a prefix: "0-10" becomes "010..", while four
				// digits such as "0100" give "".
				if (postcode.Length == 3)
				{
					postcode += "..";
					return postcode;
				}

				return string.Empty;
			}

			return (postcode);
		}

		public override String GetShortPostcode(String postcode)
		{
			if (String.IsNullOrEmpty(postcode))
				return string.Empty;

			postcode = NO_NUMBER.Replace(postcode, ""); // remove all except numbers
			
			// Takes the first three digits of any code with at least three: "01001" gives "010..",
			// and so does "0100123"; fewer digits give "".
			if (postcode.Length < 3)
				return string.Empty;

			return (postcode.Substring(0, 3) + "..");
		}

		/// <summary>
		/// Normalize the street name by either removing parts or translating them to a different language 
		/// </summary>
		/// <param name="street">street name to be normalized</param>
		/// <returns>normalized street name</returns>
		public override String NormalizeStreetName(String street)
		{
			// Counts the letters of the current word in wordLength so CheckStreetReplace_NoMulti
			// can look at the word that just ended at the buffer's tail.
			StringBuilder buffer = new StringBuilder(2 * street.Length);

			int wordLength = 0;
			foreach (char character in _specialCharFilter.ApplyTo(street))
			{
				// Spaces, dashes and digits all close the current word; a digit ends the word
				// before it even without a space.
				if (character == ' ' || character == '-' || IsNumber(character))
				{
					CheckStreetReplace_NoMulti(buffer, wordLength, _OriginalWords, _Abbreviations, _TitleWord);
					wordLength = 0;

					// A space or dash is dropped while the buffer is still empty, so leading
					// separators vanish; digits are always kept.
					if (buffer.Length > 0 || IsNumber(character))
						buffer.Append(character);
				}
				else
				{
					wordLength++;
					buffer.Append(character);
				}
			}

			// Handles the last word, which has no separator after it.
			CheckStreetReplace_NoMulti(buffer, wordLength, _OriginalWords, _Abbreviations, _TitleWord);
			return buffer.ToString();
		}

		public override String NormalizeInputStreetName(string street)
		{
			// Only the first bracket pair is removed, as in NormalizeCityName, before lowercasing.
			if (street.Contains("(") && street.Contains(")"))
			{
				// Contains (...)
				int posOpeningBracket = street.IndexOf("(");
				int posClosingBracket = street.IndexOf(")");
				if (posClosingBracket > posOpeningBracket)
				{
					street = street.Remove(posOpeningBracket, posClosingBracket - posOpeningBracket + 1);
				}
			}
			// Lowercasing uses the current culture; it comes first because every marker below is
			// searched in lowercase only.
			street = street.ToLower();

			// 1. remove no.
			int posCharOld = street.IndexOf("no.");
			// Each marker step acts only on its first occurrence, and only when it starts the
			// string or follows a space, comma or semicolon, so "casino." stays intact.
			if (posCharOld > -1)
			{
				if (posCharOld == 0 || street[posCharOld - 1].Equals(' ') || street[posCharOld - 1].Equals(',') || street[posCharOld - 1].Equals(';'))
				{
					// Removes the marker plus one following space when present, otherwise only the
					// marker; the number after "no." is kept.
					if (posCharOld + 3 < street.Length)
					{
						if (street[posCharOld + 3].Equals(' '))
						{
							street = street.Remove(posCharOld, 4);
						}
						else
						{
							street = street.Remove(posCharOld, 3);
						}
					}
					else
					{
						street = street.Remove(posCharOld, 3);
					}
				}
			}
			// 2. remove блок
			posCharOld = street.IndexOf("блок ");
			// The Latin form is searched only when the Cyrillic one is absent; if the first one
			// found fails the boundary test, nothing is removed.
			if (posCharOld < 0)
			{
				posCharOld = street.IndexOf("blok ");
			}
			if (posCharOld > -1)
			{
				if (posCharOld == 0 || street[posCharOld - 1].Equals(' ') || street[posCharOld - 1].Equals(',') || street[posCharOld - 1].Equals(';'))
				{
					// The fixed length 5 covers the marker and its space; the block value after it
					// stays.
					street = street.Remove(posCharOld, 5);
				}
			}
			// 3. remove бл.
			posCharOld = street.IndexOf("бл.");
			if (posCharOld < 0)
			{
				posCharOld = street.IndexOf("bl.");
			}
			if (posCharOld > -1)
			{
				if (posCharOld == 0 || street[posCharOld - 1].Equals(' ') || street[posCharOld - 1].Equals(',') || street[posCharOld - 1].Equals(';'))
				{
					if (posCharOld + 3 < street.Length)
					{
						if (street[posCharOld + 3].Equals(' '))
						{
							street = street.Remove(posCharOld, 4);
						}
						else
						{
							street = street.Remove(posCharOld, 3);
						}
					}
					else
					{
						street = street.Remove(posCharOld, 3);
					}
				}
			}
			// 4. remove вход
			posCharOld = street.IndexOf("вход ");
			if (posCharOld > -1)
			{
				if (posCharOld == 0 || street[posCharOld - 1].Equals(' ') || street[posCharOld - 1].Equals(',') || street[posCharOld - 1].Equals(';'))
				{
					street = street.Remove(posCharOld, 5);
				}
				// Drops a lone letter or digit left where the marker stood, e.g. "вход 2, ..."
				// becomes ", ...". If the boundary test failed, the marker's own letters sit here
				// and nothing is removed.
				if (posCharOld < street.Length)
				{
					if (IsLetter(street[posCharOld]) || IsNumber(street[posCharOld]))
					{
						if (posCharOld + 1 == street.Length || !(IsLetter(street[posCharOld + 1]) || (IsNumber(street[posCharOld + 1]))))
						{
							street = street.Remove(posCharOld, 1);
						}
					}
				}
			}
			// 5. remove vkhod
			posCharOld = street.IndexOf("vkhod ");
			if (posCharOld > -1)
			{
				if (posCharOld == 0 || street[posCharOld - 1].Equals(' ') || street[posCharOld - 1].Equals(',') || street[posCharOld - 1].Equals(';'))
				{
					street = street.Remove(posCharOld, 6);
				}
				if (posCharOld < street.Length)
				{
					if (IsLetter(street[posCharOld]) || IsNumber(street[posCharOld]))
					{
						if (posCharOld + 1 == street.Length || !(IsLetter(street[posCharOld + 1]) || (IsNumber(street[posCharOld + 1]))))
						{
							street = street.Remove(posCharOld, 1);
						}
					}
				}
			}
			// 6. remove вх
			posCharOld = street.IndexOf("вх.");
			if (posCharOld < 0)
			{
				posCharOld = street.IndexOf("vh.");
			}
			if (posCharOld > -1)
			{
				if (posCharOld == 0 || street[posCharOld - 1].Equals(' ') || street[posCharOld - 1].Equals(',') || street[posCharOld - 1].Equals(';'))
				{
					if (posCharOld + 3 < street.Length)
					{
						if (street[posCharOld + 3].Equals(' '))
						{
							street = street.Remove(posCharOld, 4);
						}
						else
						{
							street = street.Remove(posCharOld, 3);
						}
					}
					else
					{
						street = street.Remove(posCharOld, 3);
					}
				}
				if (posCharOld < street.Length)
				{
					if (IsLetter(street[posCharOld]) || IsNumber(street[posCharOld]))
					{
						if (posCharOld + 1 == street.Length || !(IsLetter(street[posCharOld + 1]) || (IsNumber(street[posCharOld + 1]))))
						{
							street = street.Remove(posCharOld, 1);
						}
					}
				}
			}
			// 7. remove entrance
			posCharOld = street.IndexOf("entrance");
			// Removes only the word "entrance" and one following space; any value after it stays.
			if (posCharOld > -1)
			{
				if (posCharOld == 0 || street[posCharOld - 1].Equals(' ') || street[posCharOld - 1].Equals(',') || street[posCharOld - 1].Equals(';'))
				{
					if (posCharOld + 8 < street.Length)
					{
						if (street[posCharOld + 8].Equals(' '))
						{
							street = street.Remove(posCharOld, 9);
						}
						else
						{
							street = street.Remove(posCharOld, 8);
						}
					}
					else
					{
						street = street.Remove(posCharOld, 8);
					}
				}
			}
			// 8. remove et.
			posCharOld = street.IndexOf("et.");
			// Latin "et." is tried first, so the Cyrillic form is ignored whenever the Latin one
			// occurs anywhere.
			if (posCharOld < 0)
			{
				posCharOld = street.IndexOf("ет.");
			}
			if (posCharOld > -1)
			{
				if (posCharOld == 0 || street[posCharOld - 1].Equals(' ') || street[posCharOld - 1].Equals(',') || street[posCharOld - 1].Equals(';'))
				{
					if (posCharOld + 3 < street.Length)
					{
						if (street[posCharOld + 3].Equals(' '))
						{
							street = street.Remove(posCharOld, 4);
						}
						else
						{
							street = street.Remove(posCharOld, 3);
						}
					}
					else
					{
						street = street.Remove(posCharOld, 3);
					}
					// After a floor marker, a value starting with a digit is removed too, covering
					// digits and dashes plus one following space. Trace: ", ет. 3-4 ап. 12" loses
					// "ет. " and then "3-4 ".
					if (posCharOld < street.Length)
					{
						if (IsNumber(street[posCharOld]))
						{
							int countNum = 1;
							// The first character was already checked as a digit, so counting
							// starts at 1.
							while (posCharOld + countNum < street.Length && (IsNumber(street[posCharOld + countNum]) || (street[posCharOld + countNum]).Equals('-')))
							{
								countNum++;
							}
							if (posCharOld + countNum < street.Length && (street[posCharOld + countNum]).Equals(' '))
							{
								countNum++;
							}
							street = street.Remove(posCharOld, countNum);
						}
					}
				}
			}
			// 9. remove етаж
			posCharOld = street.IndexOf("етаж");
			if (posCharOld > -1)
			{
				if (posCharOld == 0 || street[posCharOld - 1].Equals(' ') || street[posCharOld - 1].Equals(',') || street[posCharOld - 1].Equals(';'))
				{
					if (posCharOld + 4 < street.Length)
					{
						if (street[posCharOld + 4].Equals(' '))
						{
							street = street.Remove(posCharOld, 5);
						}
						else
						{
							street = street.Remove(posCharOld, 4);
						}
					}
					else
					{
						street = street.Remove(posCharOld, 4);
					}
					if (posCharOld < street.Length)
					{
						if (IsNumber(street[posCharOld]))
						{
							int countNum = 1;
							while (posCharOld + countNum < street.Length && (IsNumber(street[posCharOld + countNum]) || (street[posCharOld + countNum]).Equals('-')))
							{
								countNum++;
							}
							if (posCharOld + countNum < street.Length && (street[posCharOld + countNum]).Equals(' '))
							{
								countNum++;
							}
							street = street.Remove(posCharOld, countNum);
						}
					}
				}
			}
			// 10. remove etazh
			posCharOld = street.IndexOf("etazh");
			if (posCharOld < 0)
			{
				posCharOld = street.IndexOf("floor");
			}
			if (posCharOld > -1)
			{
				if (posCharOld == 0 || street[posCharOld - 1].Equals(' ') || street[posCharOld - 1].Equals(',') || street[posCharOld - 1].Equals(';'))
				{
					if (posCharOld + 5 < street.Length)
					{
						if (street[posCharOld + 5].Equals(' '))
						{
							street = street.Remove(posCharOld, 6);
						}
						else
						{
							street = street.Remove(posCharOld, 5);
						}
					}
					else
					{
						street = street.Remove(posCharOld, 5);
					}
					if (posCharOld < street.Length)
					{
						if (IsNumber(street[posCharOld]))
						{
							int countNum = 1;
							while (posCharOld + countNum < street.Length && (IsNumber(street[posCharOld + countNum]) || (street[posCharOld + countNum]).Equals('-')))
							{
								countNum++;
							}
							if (posCharOld + countNum < street.Length && (street[posCharOld + countNum]).Equals(' '))
							{
								countNum++;
							}
							street = street.Remove(posCharOld, countNum);
						}
					}
				}
			}
			// 10. remove апартамент
			posCharOld = street.IndexOf("апартамент");
			if (posCharOld < 0)
			{
				posCharOld = street.IndexOf("apartament");
			}
			if (posCharOld > -1)
			{
				if (posCharOld == 0 || street[posCharOld - 1].Equals(' ') || street[posCharOld - 1].Equals(',') || street[posCharOld - 1].Equals(';'))
				{
					if (posCharOld + 10 < street.Length)
					{
						if (street[posCharOld + 10].Equals(' '))
						{
							street = street.Remove(posCharOld, 11);
						}
						else
						{
							street = street.Remove(posCharOld, 10);
						}
					}
					else
					{
						street = street.Remove(posCharOld, 10);
					}
					if (posCharOld < street.Length)
					{
						if (IsNumber(street[posCharOld]))
						{
							int countNum = 1;
							while (posCharOld + countNum < street.Length && (IsNumber(street[posCharOld + countNum]) || (street[posCharOld + countNum]).Equals('-')))
							{
								countNum++;
							}
							if (posCharOld + countNum < street.Length && (street[posCharOld + countNum]).Equals(' '))
							{
								countNum++;
							}
							street = street.Remove(posCharOld, countNum);
						}
					}
				}
			}
			// 11. remove ап.
			posCharOld = street.IndexOf("ап.");
			if (posCharOld < 0)
			{
				posCharOld = street.IndexOf("ap.");
			}
			if (posCharOld > -1)
			{
				if (posCharOld == 0 || street[posCharOld - 1].Equals(' ') || street[posCharOld - 1].Equals(',') || street[posCharOld - 1].Equals(';'))
				{
					if (posCharOld + 3 < street.Length)
					{
						if (street[posCharOld + 3].Equals(' '))
						{
							street = street.Remove(posCharOld, 4);
						}
						else
						{
							street = street.Remove(posCharOld, 3);
						}
					}
					else
					{
						street = street.Remove(posCharOld, 3);
					}
					if (posCharOld < street.Length)
					{
						if (IsNumber(street[posCharOld]))
						{
							int countNum = 1;
							while (posCharOld + countNum < street.Length && (IsNumber(street[posCharOld + countNum]) || (street[posCharOld + countNum]).Equals('-')))
							{
								countNum++;
							}
							if (posCharOld + countNum < street.Length && (street[posCharOld + countNum]).Equals(' '))
							{
								countNum++;
							}
							street = street.Remove(posCharOld, countNum);
						}
					}
				}
			}
			// All further character folding and street-type handling is left to
			// NormalizeStreetName.
			street = NormalizeStreetName(street);
			return street;
		}

		/// <summary>
		/// Determine whether a given address is a post box.
		/// </summary>
		/// <param name="streetName">street name of the address</param>
		/// <returns>true if the given address is a post box</returns>
		public override bool IsPostbox(String streetName)
		{
			// Matches are case-sensitive and "п к " must start the name, so the input is expected
			// to be lowercase.
			return streetName.Contains("post-office box") || streetName.Contains("po box") || streetName.Contains("p o box") ||
				   streetName.StartsWith("п к ") || streetName.Contains("пост контейнер") || streetName.Contains("поштова скринька");
		}

		/// <summary>
		/// Returns the ISO 3166 alpha country code
		/// </summary>
		public override String CountryCode
		{
			get { return "UA"; }
		}

		/// <summary>
		/// Returns the language priority
		/// </summary>
		public override String[] GetLanguageOrder()
		{
			// A new array is built on each call, so callers may change it without affecting later
			// calls.
			return new String[] { "UKL", "UKR" };
		}

		public override bool UsesCountrySpecificAlphabet(String str)
		{
			foreach (char c in str)
			{
				if (c >= '\u0410' && c <= '\u044F')
					return (true);
			}

			return (false);
		}

		public override bool HouseNumberBeforeStreetName
		{
			get { return (false); }
		}

		public override String GetFormattedHouse(Int32 houseNumber, Char houseLetter)
		{
			// (12, 'b') gives "12B"; '\0' or any non-letter gives "12".
			if (IsLetter(houseLetter))
				return (houseNumber + houseLetter.ToString().ToUpper(CultureInfo.InvariantCulture));

			return (houseNumber.ToString());
		}

		public override void ParseHouseNumber(String house, out Int32 houseNumber, out Char houseLetter)
		{
			// If the string has no digit, these defaults are what the caller receives: -1 and
			// '\0'. A null house throws on house.Length.
			houseNumber = -1;
			houseLetter = '\0';

			// Scans from the end, so the last run of digits becomes the house number: "12-15b"
			// yields 15.
			for (int pos = (house.Length - 1); pos >= 0; pos--)
			{
				if (IsNumber(house[pos]))
				{
					int curPos = pos;
					while ((curPos - 1) >= 0)
					{
						if (!IsNumber(house[curPos - 1]))
							break;
						curPos--;
					}

					houseNumber = -1;
					// TryParse sets 0 on failure, e.g. when the digits exceed Int32, so a failed
					// parse yields 0 rather than -1.
					Int32.TryParse(house.Substring(curPos, (pos - curPos) + 1), out houseNumber);

					// Walks forward past the number and takes the first letter anywhere after it,
					// so "15 b" gives 'b'.
					while ((pos + 1) < house.Length)
					{
						pos++;

						if (IsLetter(house[pos]))
						{
							houseLetter = house[pos];
							break;
						}
					}

					// Cuts the string at the number's start, so only text before it is left to
					// check for a range such as "12-".
					house = house.Remove(curPos);
					//could be subdiv, is * or .. -> leave house as zero and ignore subdiv
					if (house != "" && house.Contains("-"))
					{
						// Drops the last dash and what follows; in "12-15b" this leaves "12",
						// whose last digit run is read next.
						house = house.Remove(house.LastIndexOf('-'));

						pos = house.Length - 1;
						while (pos >= 0)
						{
							if (IsNumber(house[pos]))
							{
								curPos = pos;
								while (((curPos - 1) >= 0) && IsNumber(house[curPos - 1]))
									curPos--;

								int subdiv = -1;
								Int32.TryParse(house.Substring(curPos, (pos - curPos) + 1), out subdiv);
								// A failed parse still yields 0, which passes this check. For
								// "12-15b", MiddleHouseNumber(15, 12) gives the number and the
								// letter is cleared.
								if (subdiv > -1)
									houseNumber = MiddleHouseNumber(houseNumber, subdiv);

								houseLetter = '\0';
								house = house.Remove(curPos);
								return;
							}

							pos--;
						}
					}

					return;
				}
			}
		}

	}
}
