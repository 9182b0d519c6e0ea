using System;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
	public class MontenegroCountryPlugin : GenericCountryPlugin
	{
		private static CyrillicSpecialCharacterFilter _specialCharFilter;
		private static Dictionary<string, bool> _StopWords = null;
		private static Dictionary<string, bool> _UnspecificWords = null;

		private static string[] _StopWordsList = new string[] { };
		private static string[] _UnspecificWordsList = new string[] { };

		// "Street name replacement section"
		private static string[] _OriginalWords = new string[]{
		"булевар"       , "bulevar"  , "blv",
		"улица"         , "ulica"
		};

		/// <summary>
		/// _OriginalWords, _Abbreviations and _TitleWord are parallel arrays. Entry i in one goes
		/// with entry i in the others, so all three must keep the same length and order.
		/// </summary>
		private static string[] _Abbreviations = new string[]{
		"бул"           , "bul"      , "bul",
		"ул"            , "ul"
		};

		private static bool[] _TitleWord = new bool[]{
		true            , true       , true,
		true            , true
		};

		private static System.Text.RegularExpressions.Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.CultureInvariant | RegexOptions.Compiled);
		
		#region Class
		static MontenegroCountryPlugin()
		{
			_StopWords = null;
			_UnspecificWords = null;

			// Dictionary.Add throws if a list holds the same entry twice.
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

			// create special character filter
			var specialCharacters = new Dictionary<char, string>
			{
				{'\'', string.Empty},
				{'ѐ', "е"},
				{'є', "е"},
				{'і', "и"},
				{'ѝ', "и"},
				{'Ѐ', "е"},
				{'Є', "е"},
				{'І', "и"},
				{'Ѝ', "и"},
			};

			_specialCharFilter = new CyrillicSpecialCharacterFilter(specialCharacters);
		}
		#endregion

		#region Special Char Filter
		public override bool IsLetter(char c)
		{
			// check for cyrillic characters
			if ((c >= '\u0400' && c <= '\u045F') ||
			        (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z')) return true;
			return false;
		}

		public override bool IsLowerLetter(char c)
		{
			// check for cyrillic characters
			if (c >= 'а' && c <= '\u045F' || (c >= 'a' && c <= 'z')) return true;
			return false;
		}

		public override bool UsesCountrySpecificAlphabet(string str)
		{
			// check for cyrillic characters
			foreach (char cc in str)
			{
				if (cc >= 'А' && cc <= 'я') return true;
			}
			return false;
		}

		public override string Normalize(string s)
		{
			// The capacity is doubled because the filter maps a character to a string, which may
			// be longer than one character.
			var sb = new StringBuilder(2*s.Length);
			foreach (var c in _specialCharFilter.ApplyTo(s))
				sb.Append(c);
			return sb.ToString();
		}
		#endregion
		#region City/Street Name Normalizing/Postcode Verification/Stopwords etc.
		//normalises the city name for sorting / db lookup. Different languages require different normalisations, eg. removal of capital letters, diacritic signs, etc
		public override string NormalizeCityName(string cityName)
		{
			// Only the first '(' and the first ')' are used, and the text between them is removed
			// only when they are in order. "Podgorica (Centar)" becomes "Podgorica ".
			if (cityName.Contains("(") && cityName.Contains(")"))
			{
				int pos1 = cityName.IndexOf("(");
				int pos2 = cityName.IndexOf(")");
				if (pos1 < pos2)
				{
					cityName = cityName.Remove(pos1, pos2 - pos1 + 1);
				}
			}
			return Normalize(cityName);
		}

		// returns Mainwords (split Cityname at ' ', '-' and '/'), Stopwords not included
		public override string[] GetCityMainWords(string cityName)
		{
			if (cityName != null)
			{
				if (cityName.Contains("(") && cityName.Contains(")"))
				{
					int pos1 = cityName.IndexOf("(");
					int pos2 = cityName.IndexOf(")");
					if (pos1 < pos2)
					{
						cityName = cityName.Remove(pos1, pos2 - pos1 + 1);
					}
				}
				if (cityName.Contains("/"))
				{
					// Everything from the first '/' onwards is dropped, so only the first of the
					// alternative names is kept.
					cityName = cityName.Remove(cityName.IndexOf("/"));
				}
				cityName = NormalizeCityName(cityName);
				List<string> words = new List<string>();
				// Two delimiters in a row give an empty word, and that empty word is kept.
				string[] wordsArray = cityName.Split(new char[] { ' ', '-' });
				for (int i = 0; i < wordsArray.Length; i++)
				{
					// A stop word ends the list, so later words are ignored. Unspecific words are
					// only skipped.
					if (_StopWords.ContainsKey(wordsArray[i]))
						break;
					if (!_UnspecificWords.ContainsKey(wordsArray[i]))
						words.Add(wordsArray[i]);
				}
				return words.ToArray();
			}
			return new string[] {};
		}

		public override int GetNonFuzzyLength()
		{
			return 2;
		}

		/// <summary>
		/// Check if a postcode has a valid format.
		/// </summary>
		public override bool HasPostcodeFormat(string postcode)
		{
			// The string must be exactly five characters and all of them digits. "81 00" fails the
			// check.
			if (string.IsNullOrEmpty(postcode) || postcode.Length != 5)
				return false;
			postcode = NO_NUMBER.Replace(postcode, "");
			if (postcode.Length != 5)
				return false;
			return true;
		}
		#endregion

		#region Postcode Verification
		/// <summary>
		/// If this method returns a valid length then the postcode is a proper
		/// postcode.  This method also removes any extra stuff at the left of the
		/// proper postcode like CZ-CZ234345.
		/// </summary>
		public override string NormalizePostcode(string postcode)
		{
			if (String.IsNullOrEmpty(postcode))
				return string.Empty;
			// Non-digits are stripped first, so "ME-81000" gives "81000". Any other digit count
			// gives an empty string.
			postcode = NO_NUMBER.Replace(postcode, "");
			if (postcode.Length != 5)
				return string.Empty;
			return postcode;
		}
		#endregion

		#region Strassenabkuerzung
		public override string NormalizeStreetName(string street)
		{
			var sb = new StringBuilder(2 * street.Length);
			// This counts the characters of the current word since the last delimiter. The
			// replacement check uses it to find where that word starts in sb.
			int nospace = 0;

			foreach (var c in _specialCharFilter.ApplyTo(street))
			{
				switch (c)
				{
					// Spaces, hyphens and digits all end a word, so a word is checked for
					// replacement before the delimiter is written.
					case ' ':
					case '-':
						break;
					default:
						if (IsNumber(c))
							break;
						++nospace;
						sb.Append(c);
						continue;
				}

				// handle street name replacement (on delimiter)
				CheckStreetReplace_NoMulti(sb, nospace, _OriginalWords, _Abbreviations, _TitleWord);
				nospace = 0;

				// Leading spaces and hyphens are dropped. A leading digit is kept.
				if (sb.Length == 0 && !IsNumber(c))
					continue;
				sb.Append(c);
			}
			// handle street name replacement
			CheckStreetReplace_NoMulti(sb, nospace, _OriginalWords, _Abbreviations, _TitleWord);
			return sb.ToString();
		}

		public override string NormalizeInputStreetName(string street)
		{
			if (street.Contains("(") && street.Contains(")"))
			{
				int pos1 = street.IndexOf("(");
				int pos2 = street.IndexOf(")");
				if (pos2 > pos1)
				{
					street = street.Remove(pos1, pos2 - pos1 + 1);
				}
			}
			return NormalizeStreetName(street);
		}
		#endregion

		#region PO Box
		public override bool IsPostbox(string streetName)
		{
			// The checks match case and expect lowercase input. "п к " counts only at the start of
			// the name.
			return streetName.Contains("post-office box") || streetName.Contains("po box") || 
				streetName.Contains("p o box") || streetName.StartsWith("п к ") || streetName.Contains("пост контейнер");
		}
		#endregion

		#region Infos
		//returns the CountryCode of the specified Country 
		public override string CountryCode
		{
			get { return "ME"; }
		}

		//returns the order of languages to be used for creation of City Indices
		//at the moment there are only two orders - Western one (ENG,FRE or their SEC) or 
		//EasternEurope (everything else) since we don't know which languages are used if 
		//normal SYMELOR language shortcuts are used ('AE','AR', etc.)
		public override string[] GetLanguageOrder()
		{
			return new string[] { "SML", "SMC" };
		}
		#endregion

		#region Parsing functions
		public override bool HouseNumberBeforeStreetName {
			get { return false; }
		}

// the default implementation in GenericCountryPlugin does not handle ranges like 83a-99
public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
		{
			// Both outputs are reset so that a string with no digits yields -1 and '\0'.
			houseNumber = -1; houseLetter = '\0';
			// The scan runs from the end, so only the last run of digits is read. For "12 83a-99"
			// the run "99" is read first.
			for (int i = house.Length - 1; i >= 0; i--)
			{
				if (IsNumber(house[i]))
				{
					int nStartPos = i; for (; nStartPos - 1 >= 0 && IsNumber(house[nStartPos - 1]); nStartPos--) ;
					// If the digit run is too long for an int, TryParse sets the result to 0, not
					// -1.
					houseNumber = -1; int.TryParse(house.Substring(nStartPos, i - nStartPos + 1), out houseNumber);
					// look for letters
					while (i + 1 < house.Length)
					{
						i++;
						if (IsLetter(house[i]))
						{
							houseLetter = house[i];
							break;
						}
					}
					// remove house number and letters
					house = house.Remove(nStartPos);
					// for 83a-99
					if (house != "" && house.Contains("-"))
					{
						house = house.Remove(house.LastIndexOf('-'));
						for (i = house.Length - 1; i >= 0; i--)
						{
							if (IsNumber(house[i]))
							{
								nStartPos = i;
								for (; nStartPos - 1 >= 0 && IsNumber(house[nStartPos - 1]); nStartPos--) ;
								int n2;
								n2 = -1; int.TryParse(house.Substring(nStartPos, i - nStartPos + 1), out n2);
								if (n2 > -1)
									houseNumber = MiddleHouseNumber(houseNumber, n2);
								houseLetter = '\0';
								house = house.Remove(nStartPos);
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
