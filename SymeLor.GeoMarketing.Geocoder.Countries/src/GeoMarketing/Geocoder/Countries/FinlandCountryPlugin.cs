/*
 * Normalizes Finnish address parts for a geocoder that extends a generic country plugin: names,
 * postcodes, street names, postbox detection and house numbers. Accented letters are folded
 * through a SpecialCharacterFilter built once in the static constructor. Street names go through
 * that filter first. At each word boundary, the length of the word just added is handed to
 * CheckStreetReplace_NoMulti together with three parallel word tables. NormalizeInputStreetName
 * builds on NormalizeStreetName and then strips number keywords, so both depend on the same filter
 * output.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
	public class FinlandCountryPlugin : GenericCountryPlugin
	{
		static private SpecialCharacterFilter _specialCharFilter;

		/// <summary>
		/// The three arrays are parallel, 13 entries each: index i of _OriginalWords,
		/// _Abbreviations and _TitleWord describe one entry, so any edit must change all three at
		/// the same position.
		/// </summary>
		static string[] _OriginalWords = new string[] { 
			"asema",
			"etela",
			"ita",
			"katu",
			"kuja",
			"kylatie",
			"lansi",
			"maantie",
			"pohjoinen",
			"polku",
			"puistotie",
			"rakennus",
			"tie"
		};

		static string[] _Abbreviations = new string[] {
			"as",
			"e",
			"i",
			"k",
			"kj",
			"kylaet",
			"laensi",
			"mnt",
			"pohj",
			"p",
			"puistot",
			"rak",
			"t"
		};

		static bool[] _TitleWord = new bool[] {
			false,
			true,
			true,
			false,
			false,
			false,
			true,
			false,
			true,
			false,
			false,
			false,
			false
		};

		/// <summary>
		/// Matches runs of non-digits; replacing them with "" leaves only the digits.
		/// </summary>
		static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

		/// <summary>
		/// Upper- and lowercase letters both map to lowercase ASCII, and some map to two letters
		/// ("ae", "ss"), so filtered text can be longer than the input; that is why the builders
		/// reserve twice the length.
		/// </summary>
		static FinlandCountryPlugin()
		{
			Dictionary<char, string> _charMappings = new Dictionary<char, string>();
			_charMappings['à'] = "a";
			_charMappings['á'] = "a";
			_charMappings['â'] = "a";
			_charMappings['å'] = "a";
			_charMappings['ä'] = "a";

			_charMappings['ç'] = "c";
			_charMappings['č'] = "c";

			_charMappings['đ'] = "d";

			_charMappings['é'] = "e";
			_charMappings['è'] = "e";
			_charMappings['ê'] = "e";
			_charMappings['ë'] = "e";

			_charMappings['î'] = "i";
			_charMappings['í'] = "i";
			_charMappings['ì'] = "i";
			_charMappings['ï'] = "i";

			_charMappings['ô'] = "o";
			_charMappings['ò'] = "o";
			_charMappings['ó'] = "o";
			_charMappings['ö'] = "o";
			_charMappings['õ'] = "o";
			_charMappings['ø'] = "o";

			_charMappings['š'] = "s";
			_charMappings['ŧ'] = "t";

			_charMappings['û'] = "u";
			_charMappings['ù'] = "u";
			_charMappings['ú'] = "u";
			_charMappings['ü'] = "u";

			_charMappings['ÿ'] = "y";

			_charMappings['ñ'] = "n";
			_charMappings['ŋ'] = "n";

			_charMappings['ž'] = "z";

			_charMappings['æ'] = "ae";

			_charMappings['œ'] = "oe";

			_charMappings['ß'] = "ss";

			_charMappings['À'] = "a";
			_charMappings['Á'] = "a";
			_charMappings['Â'] = "a";
			_charMappings['Å'] = "a";
			_charMappings['Ä'] = "a";

			_charMappings['Ç'] = "c";
			_charMappings['Č'] = "c";

			_charMappings['Đ'] = "d";

			_charMappings['É'] = "e";
			_charMappings['È'] = "e";
			_charMappings['Ê'] = "e";
			_charMappings['Ë'] = "e";

			_charMappings['Î'] = "i";
			_charMappings['Ì'] = "i";
			_charMappings['Í'] = "i";
			_charMappings['Ï'] = "i";

			_charMappings['Ŋ'] = "n";

			_charMappings['Ô'] = "o";
			_charMappings['Ò'] = "o";
			_charMappings['Ó'] = "o";
			_charMappings['Ö'] = "o";
			_charMappings['Õ'] = "o";
			_charMappings['Ø'] = "o";

			_charMappings['Š'] = "s";
			_charMappings['Ŧ'] = "t";

			_charMappings['Ù'] = "u";
			_charMappings['Ù'] = "u";
			_charMappings['Ú'] = "u";
			_charMappings['Ü'] = "u";

			_charMappings['Û'] = "u";
			_charMappings['Ÿ'] = "y";

			_charMappings['Ž'] = "z";

			_charMappings['Ñ'] = "n";

			_charMappings['Æ'] = "ae";

			_charMappings['Œ'] = "oe";

			_specialCharFilter = new SpecialCharacterFilter(_charMappings);
		}

		public override string[] GetCityMainWords(string cityName)
		{
			// A null name gives an empty array rather than throwing.
			if (cityName == null)
				return new string[] { };

			// Only the first "(...)" group is removed, and only when '(' comes before ')'; "Vantaa
			// (Tikkurila)" becomes "Vantaa ".
			if (cityName.Contains("(") && cityName.Contains(")"))
			{
				int br1 = cityName.IndexOf("(");
				int br2 = cityName.IndexOf(")");
				if (br1 < br2)
					cityName = cityName.Remove(br1, br2 - br1 + 1);
			}

			// Everything from the first '/' is dropped, so "Espoo/Esbo" keeps only "Espoo".
			if (cityName.Contains("/"))
				cityName = cityName.Remove(cityName.IndexOf("/"));

			cityName = NormalizeCityName(cityName);

			// Consecutive separators produce empty strings, and they are kept in the result.
			string[] words = cityName.Split(new Char[] { ' ', '-' });

			List<string> res = new List<string>();

			for (int i = 0; i < words.Length; i++)
			{
				res.Add(words[i]);
			}

			return res.ToArray();
		}

		public override int GetNonFuzzyLength()
		{
			return 2;
		}

		public override bool HasPostcodeFormat(string postcode)
		{
			if (String.IsNullOrEmpty(postcode))
				return false;

			// Case is lowered so that an "FI-" prefix is stripped as well, e.g. "FI-00100" becomes
			// "00100".
			postcode = postcode.ToLower();

			if (postcode.StartsWith("fi-"))
				postcode = postcode.Substring(3);

			if (postcode.Length != 5)
				return false;

			// The length must be 5 both before and after non-digits are removed, so "0010a" fails
			// because only "0010" remains.
			postcode = NO_NUMBER.Replace(postcode, "");

			if (postcode.Length != 5)
				return false;

			return true;
		}

		public override string NormalizePostcode(string postcode)
		{
			if (String.IsNullOrEmpty(postcode))
				return String.Empty;

			// No prefix handling is needed here because only the digits are kept, so "FI-00100"
			// gives "00100".
			postcode = NO_NUMBER.Replace(postcode, "");

			if (postcode.Length != 5)
			{
				// Three or four digits are zero-padded, so "100" gives "00100"; any other digit
				// count yields "".
				if ((postcode.Length == 4) || (postcode.Length == 3))
					postcode = postcode.PadLeft(5, '0');
				else
					postcode = "";
			}

			return postcode;
		}

		public override string Normalize(string s)
		{
			// A null s throws here because s.Length is read.
			StringBuilder sb = new StringBuilder(2 * s.Length);
			foreach (char c in _specialCharFilter.ApplyTo(s))
			{
				sb.Append(c);
			}
			return sb.ToString();

		}

		public override string NormalizeStreetName(string street)
		{
			StringBuilder sb = new StringBuilder(2 * street.Length);
			// stack counts the non-digit characters of the current word since the last boundary,
			// so the replace check can look at the tail of sb.
			int stack = 0;
			foreach (char c in _specialCharFilter.ApplyTo(street))
			{
				switch (c)
				{
					case ' ':
						CheckStreetReplace_NoMulti(sb, stack, _OriginalWords, _Abbreviations, _TitleWord);
						stack = 0;
						// Leading spaces and hyphens are dropped because a separator is only
						// appended once sb holds text.
						if ((sb.Length > 0) || IsNumber(c))
							sb.Append(c);
						break;
					case '-':
						CheckStreetReplace_NoMulti(sb, stack, _OriginalWords, _Abbreviations, _TitleWord);
						stack = 0;
						if ((sb.Length > 0) || IsNumber(c))
							sb.Append(c);
						break;
					default:
						if (!IsNumber(c))
						{
							stack++;
						}
						else
						{
							// A digit also ends the word, so in "katu12" the check runs on "katu"
							// before the '1' is appended.
							CheckStreetReplace_NoMulti(sb, stack, _OriginalWords, _Abbreviations, _TitleWord);
							stack = 0;
						}
						sb.Append(c);
						break;
				}
			}

			// Flushes the last word, which has no trailing separator.
			CheckStreetReplace_NoMulti(sb, stack, _OriginalWords, _Abbreviations, _TitleWord);
			return sb.ToString();
		}

		public override string NormalizeInputStreetName(string street)
		{
			if (street.Contains("(") && street.Contains(")"))
			{
				int br1 = street.IndexOf("(");
				int br2 = street.IndexOf(")");
				if (br2 > br1)
					street = street.Remove(br1, br2 - br1 + 1);
			}

			street = NormalizeStreetName(street);

			// This only matches when "numero " starts the text or follows a space. In
			// "asuntonumero 5" the hit is preceded by 'o', so the else branch removes the
			// 13-character "asuntonumero " instead.
			int numero = street.IndexOf("numero ");
			if ((numero > -1)
				&& (
				   (numero == 0)
				   || street[numero - 1].Equals(' ')
				   )
				)
			{
				// 7 is the length of "numero "; when nothing follows it, the text is cut at the
				// keyword.
				if (numero + 7 < street.Length)
					street = street.Substring(0, numero) + street.Substring(numero + 7);
				else
					street = street.Substring(0, numero);

			}
			else
			{
				numero = street.IndexOf("asuntonumero ");
				if ((numero > -1)
					&& (
					   (numero == 0)
					   || street[numero - 1].Equals(' ')
					   )
					)
				{
					if (numero + 13 < street.Length)
						street = street.Substring(0, numero) + street.Substring(numero + 13);
					else
						street = street.Substring(0, numero);
				}

			}


			// Trim removes the spaces left around a removed keyword.
			return street.Trim();
		}

		public override bool IsPostbox(string streetName)
		{
			// Only the first "pl " is examined; it counts when it starts the text or follows a
			// space and a digit comes next, so "pl 123" matches and "pl abc" falls through to the
			// phrase checks.
			int pl = streetName.IndexOf("pl ");
			if ((pl > -1)
				&& (
				   (pl == 0)
				   || streetName[pl - 1].Equals(' ')
				   )
				&& ((pl + 3 < streetName.Length)
				   && (IsNumber(streetName[pl + 3])))
				)
				return true;

			return (streetName.Contains("post office box") || streetName.Contains("po box") || streetName.Contains("p o box") || streetName.Contains("postfach") || streetName.Contains("postilokero"));
		}

		public override string CountryCode
		{
			get { return "FI"; }
		}

		public override string[] GetLanguageOrder()
		{
			return new string[] { "FIN", "SWE" };
		}

		public override bool HouseNumberBeforeStreetName
		{
			get { return false; }
		}

		public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
		{
			// With no digits in house, the results stay -1 and '\0'.
			houseNumber = -1;
			houseLetter = '\0';

			// Scans from the end so that the last digit run is the number. For "12-14b", c stops
			// on '4' and sc walks back to '1', giving 14.
			for (int c = house.Length - 1; c >= 0; c--)
			{
				if (IsNumber(house[c]))
				{
					int sc = c;
					for (; sc - 1 >= 0; sc--)
					{
						if (!IsNumber(house[sc - 1]))
							break;
					}
					houseNumber = -1;
					// TryParse sets houseNumber to 0 if the run is too long for an int.
					int.TryParse(house.Substring(sc, c - sc + 1), out houseNumber);


					// Takes the first letter after the digit run as the house letter, e.g. 'b'.
					while (c + 1 < house.Length)
					{
						c++;
						if (IsLetter(house[c]))
						{
							houseLetter = house[c];
							break;
						}

					}

					// Cuts the number off, leaving "12-" for a possible range.
					house = house.Remove(sc);

					// For a range, the text from the last hyphen on is dropped ("12"). Its last
					// digit run is combined with the first number through MiddleHouseNumber, and
					// the letter is cleared.
					if ((house != "") && (house.Contains("-")))
					{
						house = house.Remove(house.LastIndexOf('-'));
						c = house.Length - 1;
						for (; c >= 0; c--)
						{
							if (IsNumber(house[c]))
							{
								sc = c;
								for (; sc - 1 >= 0; sc--)
								{
									if (!IsNumber(house[sc - 1]))
										break;
								}

								int houseNumber2 = -1;
								int.TryParse(house.Substring(sc, c - sc + 1), out houseNumber2);
								if (houseNumber2 > -1)
									houseNumber = MiddleHouseNumber(houseNumber, houseNumber2);

								houseLetter = '\0';
								house = house.Remove(sc);

								return;
							}

						}
						return;

					}

					// Without a range, only the last digit run is used.
					break;
				}
			}
		}


	}
}
