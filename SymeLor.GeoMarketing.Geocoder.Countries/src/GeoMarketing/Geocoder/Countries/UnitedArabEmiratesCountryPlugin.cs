/*
 * Holds the address rules for country code "AE". The static constructor builds word tables and an
 * apostrophe-removing character filter once, and all instances share them. Normalize and
 * NormalizeStreetName both run their input through that filter first. Street normalization then
 * walks the filtered characters, handing each run of letters to CheckStreetReplace_NoMulti
 * together with the three parallel word tables. No postcode format is recognized, and
 * ParseHouseNumber reads the house number from the right-hand end of the house text, merging a
 * hyphenated pair with MiddleHouseNumber.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SymeLor.GeoMarketing.Backend.Geocoder;


namespace SymeLor.GeoMarketing.Geocoder.Countries
{
	public class UnitedArabEmiratesCountryPlugin : GenericCountryPlugin
	{
		private static ArabianSpecialCharacterFilter _specialCharFilter;
		private static Dictionary<string, bool> _StopWords;
		private static Dictionary<string, bool> _UnspecificWords;
		private static String[] _StopWordsList;
		private static String[] _UnspecificWordsList;
		private static String[] _OriginalWords;
		private static String[] _Abbreviations;
		private static bool[] _TitleWord;
		
		#region Word Lists

		static UnitedArabEmiratesCountryPlugin()
		{
			_StopWordsList = new String[] {};

			// GetCityMainWords skips these words but keeps scanning past them, unlike stop words.
			_UnspecificWordsList = new String[] { "al", "area" };
			
			
			// These three arrays are parallel: index i pairs _OriginalWords[i] with
			// _Abbreviations[i] and _TitleWord[i], so they must keep equal length and order. For
			// example, index 6 pairs "street" with "st".
			_OriginalWords = new String[] { "bridge", "bypass", "freeway", "highway", "road", "square", "street", "tunnel", "walk" };
			_Abbreviations = new String[] { "brdge",  "byp",    "fwy",     "hwy",     "rd",   "sq",     "st",     "tunl",   "wk"   };
			_TitleWord =     new bool[]   { true,     true,     true,      true,      true,   true,     true,     true,     true   };


			// Dictionary.Add throws on a duplicate key, so a repeated entry in either list would
			// make type initialization fail.
			_StopWords = new Dictionary<string,bool>();
			for (int i = 0; i < _StopWordsList.Length; i++)
				_StopWords.Add(_StopWordsList[i], true);

			_UnspecificWords = new Dictionary<string, bool>();
			for (int i = 0; i < _UnspecificWordsList.Length; i++)
				_UnspecificWords.Add(_UnspecificWordsList[i], true);


			Dictionary<char, String> specialCharMapping = new Dictionary<char, string>();
			// Mapping the apostrophe to an empty string drops it from the text.
			specialCharMapping['\''] = ""; //General apostrophe at keyboard
			_specialCharFilter = new ArabianSpecialCharacterFilter(specialCharMapping);

		}


		#endregion

		#region Predefined Functions

		public override string Normalize(string s)
		{
			// A null input throws here.
			StringBuilder sb = new StringBuilder(2 * s.Length);

			foreach (char c in _specialCharFilter.ApplyTo(s))
					sb.Append(c);

			

			return sb.ToString();
		}




		public override String[] GetCityMainWords(string cityName)
		{
			if (cityName != null)
			{
				cityName = NormalizeCityName(cityName);
				// Consecutive separators, as in "al  ain", yield empty entries, which are kept
				// unless a word list contains "".
				String[] words = cityName.Split(' ', '-');

				List<String> CityMainWords = new List<string>();
				for (int i = 0; i < words.Length; i++)
				{
					// A stop word ends the scan and discards every later word, but the stop list
					// is empty, so this branch is never taken here. A normalized "al ain" gives
					// {"ain"}.
					if (_StopWords.ContainsKey(words[i]))
						break;
					else if (!_UnspecificWords.ContainsKey(words[i]))
						CityMainWords.Add(words[i]);
				}

				return CityMainWords.ToArray();
			}
			else
				return new string[]{};
		}

		public override bool HasPostcodeFormat(string postcode)
		{
			// Because every postcode is rejected here, NormalizePostcode likewise returns an empty
			// string.
			return false; 
		}

		public override string NormalizePostcode(string postcode)
		{
			return string.Empty;
		}

		#endregion

		#region Character Predicates

		public override bool IsLetter(char c)
		{
			// Besides ASCII Latin letters, this accepts the Arabic, Arabic Supplement and Arabic
			// Presentation Forms-A and -B blocks.
			if (	('a' <= c && c <= 'z') ||
					('A' <= c && c <= 'Z') ||
					(0x600 <= c && c <= 0x6ff) ||
					(0x750 <= c && c <= 0x77f) ||
					(0xfb50 <= c && c <= 0xfdff) ||
					(0xfe70 <= c && c <= 0xfeff)

				)
				return true;
			else
				return false;
		}


		public override bool IsLowerLetter(char c)
		{
			// Arabic script has no case, so its letters count as lower-case here.
			if (('a' <= c && c <= 'z') ||
					(0x600 <= c && c <= 0x6ff) ||
					(0x750 <= c && c <= 0x77f) ||
					(0xfb50 <= c && c <= 0xfdff) ||
					(0xfe70 <= c && c <= 0xfeff)
				)
				return true;
			else
				return false;
		}

		public override bool UsesCountrySpecificAlphabet(String str)
		{
			// Returns on the first Arabic-block character; a null string throws.
			foreach (char c in str)
				if ((0x600 <= c && c <= 0x6ff) ||
					(0x750 <= c && c <= 0x77f) ||
					(0xfb50 <= c && c <= 0xfdff) ||
					(0xfe70 <= c && c <= 0xfeff)
					)
					return true;

			return false;
		}

		#endregion

		#region Predefined Functions

		public override string NormalizeStreetName(String street)
		{
			StringBuilder res = new StringBuilder(2 * street.Length);
			// Counts the letters in the current run since the last space, hyphen or digit, so the
			// replacement check knows how long the just-ended word is.
			int nonStandardStringLength = 0;


			foreach (char c in _specialCharFilter.ApplyTo(street))
			{
				switch (c)
				{
					case ' ':
					case '-':
						break;
					default:
						if (!IsNumber(c))
						{
							nonStandardStringLength++;
							res.Append(c);
							continue;
						}
						break;
				}

				// For "main street 5", the check runs with 4 at the first space and with 6 at the
				// second space, then with 0 at the digit. The count is reset each time.
				CheckStreetReplace_NoMulti(res, nonStandardStringLength, _OriginalWords, _Abbreviations, _TitleWord);
				nonStandardStringLength = 0;

				// A space or hyphen is kept only once something precedes it, so leading separators
				// are dropped.
				if (res.Length > 0 || IsNumber(c))
					res.Append(c);
			}

			// Handles a word that ends the input, since no separator follows it.
			CheckStreetReplace_NoMulti(res, nonStandardStringLength, _OriginalWords, _Abbreviations, _TitleWord);

			return res.ToString();
		}


		public override string NormalizeInputStreetName(string street)
		{
			return NormalizeStreetName(street);
		}


		public override string FormatCity(string postcode, string cityName, string districtName)
		{
			return FormatCity(cityName, districtName);
		}

		public override string FormatCity(string city, string district)
		{
			// District comes first: ("Dubai", "Deira") gives "Deira, Dubai". A single non-empty
			// part stands alone, and two empty parts give "".
			StringBuilder cityDistrict = new StringBuilder();

			if (!string.IsNullOrEmpty(district))
				cityDistrict.Append(district);

			if (!String.IsNullOrEmpty(city))
			{
				if (cityDistrict.Length > 0)
					cityDistrict.Append(", ");

				cityDistrict.Append(city);
			}

			return cityDistrict.ToString();
		}

		public override bool IsPostbox(string streetName)
		{
			// string.Contains is ordinal and case-sensitive, so "PO Box" does not match.
			return streetName.Contains("post-office box") ||
				   streetName.Contains("po box") ||
				   streetName.Contains("p o box") ||
				   streetName.Contains("علبة البريد") ||
				   streetName.Contains("صندوق البريد");
		}




		#endregion

		#region Predefined Properties

		public override string CountryCode { get { return "AE"; } }

		public override String[] GetLanguageOrder()
		{
			String[] langCodeArray = { "ENG", "ARA" };
			return langCodeArray;
		}

		public override bool HouseNumberBeforeStreetName
		{
			get
			{
				return true;
			}
		}


		public override void ParseHouseNumber(String house, out int houseNumber, out char houseLetter)
		{
			// Initializations

			houseNumber = -1;
			houseLetter = '\0';

			// Scans from the right for the last digit. With no digits, houseNumber stays -1 and
			// houseLetter stays '\0'.
			for (int j = house.Length - 1; j >= 0; j--)
			{
				if (IsNumber(house[j]))
				{
					int j2;
					for (j2 = j; ((j2 - 1) >= 0); j2--)
						if (!(IsNumber(house[j2 - 1])))
							break;

					#region Extract first number

					houseNumber = -1;
					// On overflow, TryParse sets houseNumber to 0 rather than leaving -1.
					Int32.TryParse(house.Substring(j2, j - j2 + 1), out houseNumber);

					// The first letter after the digit run becomes the house letter. In "12b",
					// that letter is 'b'.
					while (j + 1 < house.Length)
					{
						j++;
						if (IsLetter(house[j]))
						{
							houseLetter = house[j];
							break;
						}
					}
					house = house.Remove(j2); //remove the first number

					// For "12-14b", "14" and 'b' are read first, then "12-" is cut back to "12" to
					// supply the second number.
					if ((house != "") && (house.Contains("-")))
						house = house.Remove(house.LastIndexOf('-'));
					else
						break;

					#endregion

					#region Extract second number

					j = house.Length - 1;

					for (; j >= 0; j--)
					{
						if (IsNumber(house[j]))
						{
							for (j2 = j; ((j2 - 1) >= 0) && IsNumber(house[j2 - 1]); j2--)
								;

							int houseNumber2 = -1;
							Int32.TryParse(house.Substring(j2, j - j2 + 1), out houseNumber2);


							if (houseNumber2 > -1)
								houseNumber = MiddleHouseNumber(houseNumber, houseNumber2);

							// A number range carries no letter, so any letter found earlier is
							// cleared.
							houseLetter = '\0';
							house = house.Remove(j2);

							break;
						}
					}
					#endregion
					// Only the last digit run, plus at most one run before a hyphen, is used;
					// earlier digits are ignored.
					break;

				}
			}
		}

		#endregion

	}
}
