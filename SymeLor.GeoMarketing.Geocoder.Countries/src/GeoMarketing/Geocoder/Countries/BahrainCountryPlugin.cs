/*
 * Adapts the generic country plugin to Bahraini addresses, where text may be Latin or Arabic and
 * postcodes are three- or four-digit numbers. A static constructor builds the shared word sets and
 * an Arabic-aware character filter once, and instances only read them. The letter tests accept the
 * Unicode Arabic blocks, so ParseHouseNumber and UsesCountrySpecificAlphabet treat Arabic script
 * as letters. Street input is normalized first and then stripped of "house", "no" and "number"
 * markers, while postcodes are reduced to their digits and padded to four characters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
	public class BahrainCountryPlugin : GenericCountryPlugin
	{
		private static ArabianSpecialCharacterFilter _specialCharFilter;
		
		private static Dictionary<string,bool> _StopWords = null;
		private static Dictionary<string,bool> _UnspecificWords = null;
		
		private static string[] _StopWordsList = new string[] {};
		/// <summary>
		/// Includes Arabic forms. Entries must be unique, because Dictionary.Add throws on a
		/// duplicate during type initialization.
		/// </summary>
		private static string[] _UnspecificWordsList = new string[] {"al" , "abu" , "umm" , "madinat" , "ام" , "بو" , "مدينة" , "area" , "الصناعية"  };

		/// <summary>
		/// Index-aligned with _Abbreviations and _TitleWord, so entry i is paired with abbreviation
		/// i; all entries are single words.
		/// </summary>
		private static string[] _OriginalWords = new string[] {"avenue" , "bridge" , "causeway" , "highway" , "junction" , "road"  };
		private static string[] _Abbreviations = new string[] {"ave" , "brdge" , "cswy" , "hwy" , "jct" , "rd"  };
		private static bool[] _TitleWord = new bool[] {true , true , true , true , true , true  };

		private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.CultureInvariant | RegexOptions.Compiled);

		static BahrainCountryPlugin()
		{
			_StopWords = new Dictionary<string,bool>();
			for (int i=0; i<_StopWordsList.Length; i++)
			{
				_StopWords.Add(_StopWordsList[i],true);
			}
			_UnspecificWords = new Dictionary<string,bool>();
			for (int i=0; i<_UnspecificWordsList.Length; i++)
			{
				_UnspecificWords.Add(_UnspecificWordsList[i],true);
			}

			Dictionary<char,string> sf = new Dictionary<char,string>();
			// Only the apostrophe is mapped here, to an empty replacement; all other handling is
			// left to ArabianSpecialCharacterFilter.
			sf['\''] = "";
			
			_specialCharFilter = new ArabianSpecialCharacterFilter(sf);
		}

		public override string Normalize(string s)
		{
			StringBuilder sb = new StringBuilder(2*s.Length);

			foreach (char c in _specialCharFilter.ApplyTo(s))
			{
				sb.Append(c);
			}

			return sb.ToString();
		}

		public override string CountryCode
		{
			get { return "BH"; }
		}

		public override string[] GetCityMainWords(string cityName)
		{
			if (cityName != null)
			{
				cityName = NormalizeCityName(cityName);

                // Use dash as a space for city name, e.g. Winterthur-Töss, St. Gallen-St. Fiden
				string[] ma = cityName.Split(' ', '-');
				
				List<string> s = new List<string>();

				for (int i=0; i<ma.Length; i++)
				{
					if (_StopWords.ContainsKey(ma[i]))
						break;

					if (!_UnspecificWords.ContainsKey(ma[i]))
						s.Add(ma[i]);
				}

				return s.ToArray();
			}
			return new string[] {};
		}		
		
		public override int GetNonFuzzyLength()
		{
			return 2;
		}
		
		/// <summary>
		/// Keeps the first two digits: "Block 308" gives "30..", and fewer than two digits gives an
		/// empty string.
		/// </summary>
		public override string GetShortPostcode(string postcode)
		{
			if (string.IsNullOrEmpty(postcode))
				return string.Empty;

			postcode = NO_NUMBER.Replace(postcode,"");
			if (postcode.Length < 2)
				return string.Empty;

			return postcode.Substring(0,2) + "..";
		}

		public virtual bool HasPostcodeFormat(string postcode)
		{		
			// Both the raw length and the digit count must be 3 or 4: "B308" passes, while
			// "12-34-5" fails on its raw length.
			if (string.IsNullOrEmpty(postcode) || postcode.Length < 3 || postcode.Length > 4)
				return false;

			postcode = NO_NUMBER.Replace(postcode,"");
			if (postcode.Length < 3 || postcode.Length > 4)
				return false;

			return true;
		}

		public override string NormalizePostcode(string postcode)
		{
			if (string.IsNullOrEmpty(postcode))
				return string.Empty;

			// Pads the digits to four characters: "7" gives "07..", "31" gives "31..", "308" gives
			// "0308". More than four digits, or none, gives an empty string.
			postcode = NO_NUMBER.Replace(postcode,"");
			if (string.IsNullOrEmpty(postcode) || postcode.Length > 4)
				return string.Empty;

			if (postcode.Length == 1)
				return "0" + postcode + "..";

			if (postcode.Length == 2)
				return postcode.Substring(0,2) + "..";

			if (postcode.Length == 3)
				return "0" + postcode;

			return postcode;
		}

			// latin, arabian
		public override bool IsLetter(char c)
		{
			// ASCII letters plus the Unicode Arabic, Arabic Supplement and both Arabic
			// Presentation Forms blocks.
			if ( (c >= 0x61 && c <= 0x7a) || (c >= 0x41 && c <= 0x5A) || (c >= 1536 && c <= 1791) || (c >= 1872 && c <= 1919) || (c >= 64336 && c <= 65023) || (c >= 65136 && c <= 65279)  ) 
				return true;

			return false;
		}

		// latin, arabian
		public override bool IsLowerLetter(char c)
		{
			// Arabic has no case, so every Arabic-range character counts as lower case; only Latin
			// upper case is left out.
			if ( (c >= 0x61 && c <= 0x7a) || (c >= 1536 && c <= 1791) || (c >= 1872 && c <= 1919) || (c >= 64336 && c <= 65023) || (c >= 65136 && c <= 65279)  ) 
				return true;

			return false;
		}

		public override bool UsesCountrySpecificAlphabet(string str)
		{
			foreach (char c in str)
			{
				// Returns true at the first Arabic-block character; Latin letters never count.
				if ( (c >= 1536 && c <= 1791) || (c >= 1872 && c <= 1919) || (c >= 64336 && c <= 65023) || (c >= 65136 && c <= 65279) )
					return true;
			}
			return false;
		}

		public override string NormalizeStreetName(string street)
		{
			StringBuilder sb = new StringBuilder(2*street.Length);

			int state = 0;

			foreach (char c in _specialCharFilter.ApplyTo(street))
			{			
				switch(c)
				{
					case ' ': 
						break;
					case '-':
						break;
					default:
						if (IsNumber(c))
							break;
                        
						sb.Append(c);
						state++;
						continue;
				}

				// Same word-by-word walk as above, but it uses the NoMulti replacement check with
				// the single-word tables.
				GenericCountryPlugin.CheckStreetReplace_NoMulti(sb, state, _OriginalWords, _Abbreviations, _TitleWord);
				state = 0;
				
				if (sb.Length>0 || IsNumber(c)) 
					sb.Append(c);
			}

			GenericCountryPlugin.CheckStreetReplace_NoMulti(sb, state, _OriginalWords, _Abbreviations, _TitleWord);

			return sb.ToString();
		}

		public override string NormalizeInputStreetName(string street)
		{
			// Normalization runs first, so the markers below are matched against the normalized
			// text.
			street = NormalizeStreetName(street);

			//remove house
			int index = street.IndexOf("house ");
			// Removes the first "house " only at the start or after a space: "house 12" gives
			// "12".
			if (index > -1)
			{
				if (index == 0 || street[index-1].Equals(' '))
				{
					if (index + 6 < street.Length)
						street = street.Substring(0, index) + street.Substring(index+6);
					else
						street = street.Substring(0, index);
				}
			}

			//remove no
			index = street.IndexOf("no ");
			if (index > 0 && !street[index-1].Equals(' '))
			{
				// An in-word hit such as "casino " is skipped; a standalone "no " further on is
				// still removed.
				index = street.IndexOf(" no ", index);
				if (index > -1)
					index++;
			}
			// Removes "no " with its trailing space: normalized text "rd 3 no 5" gives "rd 3 5".
			if (index > -1)
			{
				if (index + 3 < street.Length)
					street = street.Substring(0, index) + street.Substring(index+3);
				else
					street = street.Substring(0, index);
			}
			else
			{
				//remove number
				index = street.IndexOf("number ");
				// Reached only when no standalone "no " was found.
				if (index > -1)
				{
					if (index == 0 || street[index-1].Equals(' '))
					{
						if (index + 7 < street.Length)
							street = street.Substring(0, index) + street.Substring(index+7);
						else
							street = street.Substring(0, index);
					}
				}
			}
		
			return street.Trim();
		}

		/// <summary>
		/// Appends the postcode after a space: ("317", "Manama", "Hoora") gives "Hoora, Manama
		/// 317".
		/// </summary>
		public override string FormatCity(string postcode, string cityName, string districtName)
		{
			StringBuilder sb = new StringBuilder(); 

			string tmp = FormatCity(cityName, districtName);
			if (!string.IsNullOrEmpty(tmp))
				sb.Append(tmp);

			if (!string.IsNullOrEmpty(postcode))
			{
				if (sb.Length > 0)
					sb.Append(" ");
				sb.Append(postcode);
			}

			return sb.ToString();
		}

		public override string FormatCity(string city, string district)
		{
			StringBuilder sb = new StringBuilder();

			if (!string.IsNullOrEmpty(district))
				sb.Append(district);
			if (!string.IsNullOrEmpty(city))
			{
				if (sb.Length > 0)
					sb.Append(", ");
				sb.Append(city);
			}

			return sb.ToString();
		}

		public override bool IsPostbox(string streetName)
		{
			// Contains is case-sensitive here, so the Latin forms match only in lower case.
			return	streetName.Contains("post-office box") ||
				streetName.Contains("po box") ||
				streetName.Contains("p o box") ||
				streetName.Contains("علبة البريد") ||
				streetName.Contains("صندوق البريد");
		}

		public override string[] GetLanguageOrder()
		{
			// English comes before Arabic.
			return new string[] {"ENG", "ARA"};
		}

		public override bool HouseNumberBeforeStreetName
		{
			get
			{ 
				return true; 
			}
		}

		/// <summary>
		/// Takes the last digit run as the number and the first letter found anywhere after it,
		/// with any characters in between: "1250A" gives 1250 and 'A'. For "10-12",
		/// MiddleHouseNumber(12, 10) is used and the letter is cleared. With no digit, the outputs
		/// stay -1 and '\0'.
		/// </summary>
		public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
		{
			houseNumber = -1;
			houseLetter = '\0';

			for (int i=house.Length-1; i>=0; i--)
			{
				if (IsNumber(house[i]))
				{
					int end = i;
					while(--i >= 0 && IsNumber(house[i]))
					{}

					houseNumber = -1;

					int.TryParse(house.Substring(i+1, end - i), out houseNumber);

					int start = i + 1;
					i = end;
					while(++i < house.Length)
					{
						if (IsLetter(house[i]))
						{
							houseLetter = house[i];
							break;
						}
					}

					house = house.Remove(start);

					if (house != "")
					{
						if (!house.Contains("-"))
							break;

						house = house.Remove(house.LastIndexOf('-'));

						for (i = house.Length-1; i>=0; i--)
						{
							if (IsNumber(house[i]))
							{
								end = i;
								while(--i >= 0 && IsNumber(house[i]))
								{}

								int secHN = -1;
								int.TryParse(house.Substring(i+1, end - i), out secHN);
								if (secHN > -1)
								{
									houseNumber = MiddleHouseNumber(houseNumber, secHN);
								}

								houseLetter = '\0';
								house = house.Remove(i+1);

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
