/*
 * Supplies the default address rules that country plugins inherit and may override: ASCII text
 * normalization by a small state machine, assembly of street, city and full address strings, and
 * extraction of house numbers and number ranges from free text. BuildAddress joins FormatStreet
 * and FormatCity, and the three-argument FormatCity calls the two-argument one; because most
 * members are virtual, an override of HouseNumberBeforeStreetName or FormatCity also changes
 * BuildAddress output. The input-side normalizers delegate to the stored-data normalizers, which
 * delegate to Normalize. SearchHouseNumber trims to the first digit and hands the rest by
 * reference to FindHouseNumber, which consumes a number and a letter; a dash-joined second number
 * is then combined through MiddleHouseNumber, which ParsePossibleHouseNumbers also uses for
 * ranges. The only shared state is the static compiled regular expressions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
	/// <summary>
	/// This is a base class for all country plugins. There might be no direct instance.
	/// </summary>
	public class GenericCountryPlugin : ICountryPlugin
	{
		private static Regex NUMBER = new Regex(@"[0-9]", RegexOptions.CultureInvariant | RegexOptions.Compiled);
		private static Regex LETTER = new Regex(@"[a-z]", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Compiled);

		public static readonly Regex MULTISPACE_REGEX = new Regex(@"\s+", RegexOptions.CultureInvariant | RegexOptions.Compiled);

		/// <summary>
		/// Captures the first run of digits and, after optional spaces, at most one letter in
		/// either case; the pattern is not anchored, so "Nr. 12 b" yields "12" and "b".
		/// ParseHouseNumber is its only user here.
		/// </summary>
		private static Regex HOUSENUMBER = new Regex(@"([0-9]+)\s*([a-z]?)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Compiled);

		public virtual string NormalizeCityName(string cityName)
		{
			return Normalize(cityName);
		}

		/// <summary>
		/// Input names go through the same rules as stored names unless a derived plugin overrides
		/// this method separately.
		/// </summary>
		public virtual string NormalizeInputCityName(string cityName)
		{
			return NormalizeCityName( cityName );
		}

		///<summary>See interface</summary>
		public virtual string[] GetCityMainWords( string cityName )
		{
			// Separators are not collapsed: "a - b" yields "a", "", "", "b", and a null name
			// throws.
			return cityName.Split( ' ', '-' );
		}

		///<summary>See interface description</summary>
		public virtual string GetShortPostcode(string postcode)
		{
			// An empty string here means the default plugin has no short postcode form.
			return string.Empty;
		}

		/// <summary>Create a string representation of the composed address, where postcode, city and district are concatenated in a standard way.</summary>
		public string BuildAddress(string postcode, string city, string district, string street, string houseNumber )
		{
			// The street part and the city part are joined with ", " only when both are non-empty,
			// and a house number without a street is dropped. Example: ("10115", "Berlin",
			// "Mitte", "Hauptstr", "5") gives "Hauptstr 5, 10115 Berlin-Mitte" when the number
			// goes after the street.
			StringBuilder sb = new StringBuilder();

			if( ! String.IsNullOrEmpty(street) )
			{
				sb.Append(FormatStreet(street, houseNumber));
			}

			string cityf = FormatCity( postcode, city, district );

			if( ! String.IsNullOrEmpty(cityf) )
			{
				if( sb.Length > 0 )
				{
					sb.Append(", ");
				}

				sb.Append(cityf);
			}

			return sb.ToString();
		}

		///<summary>See interface description</summary>
		public virtual string NormalizePostcode(string postCode)
		{
			return Normalize( postCode );
		}

		///<summary>See interface description</summary>
		public virtual bool HasPostcodeFormat(string postcode)
		{
			// With the default normalizer, any input holding an ASCII letter or digit passes; "--"
			// or " . " normalize to "" and fail, and null throws inside Normalize.
			if ( ! String.IsNullOrEmpty( NormalizePostcode(postcode) ))
			{
				return true;
			}

			return false;
		}

		///<summary>See interface description</summary>
		public virtual string NormalizeStreetName(string streetName)
		{
			return Normalize(streetName);
		}

		///<summary>See interface description</summary>
		public virtual string NormalizeInputStreetName(string streetName)
		{
			return NormalizeStreetName(streetName);
		}

		/// <summary>
		/// Replaces at most one street-type word at the end of sb by its abbreviation, trying
		/// origWords in array order so the first hit wins; abbr and title are parallel to origWords
		/// and must be at least as long. Title entries must be exactly lastPartCount long and must
		/// start a word. Other entries may be any length up to lastPartCount and can match inside a
		/// word, e.g. "hauptstrasse" with "strasse" to "str" becomes "hauptstr".
		/// </summary>
		protected static void CheckStreetReplace_NoMulti(
			StringBuilder sb, int lastPartCount,
			string[] origWords, string[] abbr, bool[] title )
		{
			string sbs = sb.ToString();
			for (int i = 0; i < origWords.Length; ++i)
			{
				if (title[i])
				{
					if (lastPartCount != origWords[i].Length) continue;
				}
				else if (lastPartCount < origWords[i].Length) continue;
				if (sbs.EndsWith( origWords[i], StringComparison.Ordinal ))
				{
					// check if a whole word start
					if (title[i]
						&& (sb.Length > origWords[i].Length))
					{
						// The character before the match must be a space or dash, so "x strasse"
						// matches a title "strasse" but "xstrasse" does not; a match covering the
						// whole buffer needs no check.
						char c = sb[sb.Length-origWords[i].Length-1];
						if (c != ' ' && c != '-') continue;
					}
					// replace with street abbreviation
					sb.Length -= origWords[i].Length;
					sb.Append( abbr[i] );
					// remove preceeding space or dash
					if (sb.Length > 0 && (sb[sb.Length-1] == ' ' || sb[sb.Length-1] == '-'))
					{
						--sb.Length;
						return;
					}
					break;
				}
			}
		}

		/// <summary>
		/// Performs the same replacement as CheckStreetReplace_NoMulti, but candidates are not
		/// filtered by lastPartCount: the first entry the buffer ends with (at a word start for
		/// title entries) is applied whatever its length.
		/// </summary>
		protected static void CheckStreetReplace_Multi(
			StringBuilder sb, int lastPartCount,
			string[] origWords, string[] abbr, bool[] title )
		{
			string sbs = sb.ToString();
			for (int i = 0; i < origWords.Length; ++i)
			{
				if (sbs.EndsWith( origWords[i], StringComparison.Ordinal ))
				{
					// check if a whole word start
					if (title[i]
						&& (sb.Length > origWords[i].Length))
					{
						char c = sb[sb.Length-origWords[i].Length-1];
						if (c != ' ' && c != '-') continue;
					}
					// replace with street abbreviation
					sb.Length -= origWords[i].Length;
					sb.Append( abbr[i] );
					// remove preceeding space or dash
					if (sb.Length > 0 && (sb[sb.Length-1] == ' ' || sb[sb.Length-1] == '-'))
					{
						--sb.Length;
						return;
					}
					break;
				}
			}
		}

		///<summary>See interface description</summary>
		public virtual bool IsOnlyHouseNumber(string s)
		{
			// Returns true only when s holds no ASCII letter and no space and at least one digit;
			// other marks are allowed, so "12-14" and "3/1" pass while "12a", "12 " and "" fail.
			if (s.Length > 0)
			{
				for (int i = 0; i < s.Length; ++i)
				{
					if (!IsLetter(s[i]))
					{
						if (!s[i].Equals(' '))
						{ continue; }
					}
					return false;
				}
				for (int j = 0; j < s.Length; ++j)
				{
					if (IsNumber(s[j]))
					{
						//house number is in this part of the search string
						return true;
					}
				}
			}
			return false;
		}

		///<summary>See interface description</summary>
		public string FormatStreet( string street, string number )
		{
			StringBuilder sb = new StringBuilder();

			// When this property is true the number leads, so "35" and "Rue X" give "35 Rue X";
			// otherwise the result is "Rue X 35".
			if (HouseNumberBeforeStreetName)
			{
				if(!string.IsNullOrEmpty(number))
				{
					sb.Append(number + " ");
				}
				sb.Append(street);
			}
			else
			{
				sb.Append(street);
				if(!string.IsNullOrEmpty(number))
				{
					sb.Append(" " + number);
				}
			}

			return sb.ToString();
		}

		///<summary>See interface description</summary>
		public virtual string FormatCity(string postcode, string cityName, string districtName)
		{
			// Produces "postcode city-district" with a single space only between present parts,
			// e.g. ("75001", "Paris", "") gives "75001 Paris" and ("", "", "x") gives "".
			StringBuilder sb = new StringBuilder();

			if( ! string.IsNullOrEmpty( postcode ) )
			{
				sb.Append( postcode );
			}

			string city = FormatCity(cityName, districtName);

			if( ! string.IsNullOrEmpty( city ) )
			{
				if( sb.Length > 0 )
				{
					sb.Append(" ");
				}

				sb.Append(city);
			}

			return sb.ToString();
		}

		///<summary>See interface description</summary>
		public virtual string FormatCity(string city, string district)
		{
			StringBuilder sb = new StringBuilder();

			// A district is only appended after a city; with no city the district is dropped.
			if( ! string.IsNullOrEmpty( city ) )
			{
				sb.Append( city );

				if( ! String.IsNullOrEmpty( district ) )
				{
					sb.Append("-" + district);
				}
			}

			return sb.ToString();
		}

		/// <summary>See interface.</summary>
		public virtual bool IsNumber(char c)
		{
			return ( c >= '0' && c <= '9' );
		}

		/// <summary>See interface.</summary>
		public virtual bool IsLetter(char c)
		{
			// This is an ASCII-only test: accented letters such as 'é' count as neither letters
			// nor digits here or in the neighbouring character tests.
			return ( ( c >= 'A' && c <= 'Z' ) || ( c >= 'a' && c <= 'z' ) );
		}

		/// <summary>See interface.</summary>
		public virtual bool IsNumberNotZero(char c)
		{
			return ( c >= '1' && c <= '9' );
		}

		/// <summary>See interface.</summary>
		public virtual bool IsLowerLetter(char c)
		{
			return ( c >= 'a' && c <= 'z' );
		}

		/// <summary>See interface description.</summary>
		/// <remarks>Default implementation: Convert the string into lower case, keep dashes and replace every run of other characters by a single space " ". 
		/// Leading and trailing spaces and dashes are removed.</remarks>
		public virtual string Normalize( string s )
		{
			// Trace of "  St.-Martin  Str. ": leading spaces are skipped in Start, 'S' becomes
			// 's', '.' appends a space, the following '-' overwrites that space, a run of spaces
			// collapses to one and the final space is trimmed, giving "st-martin str". Non-ASCII
			// letters act as separators, and a null string throws.
			StringBuilder sb = new StringBuilder(2 * s.Length);

			State state = State.Start;
			char c;
			foreach (char c2 in s)
			{
				c = c2;
				if (c >= 'a' && c <= 'z' || c >= '0' && c <= '9')
				{
					sb.Append(c);
					state = State.AfterWord;
				}
				else if (c >= 'A' && c <= 'Z')
				{
					sb.Append((char)(c - 'A' + 'a'));
					state = State.AfterWord;
				}
				else if (c == '-')
				{
					// A dash at the start or after another dash is dropped, so "--a--b" gives
					// "a-b".
					switch (state)
					{
					case State.Start:
					case State.AfterDash:
						break; //ignore
					case State.AfterSpace:
						// Turns " - " and " -" into a single dash: the space just appended is
						// overwritten, and spaces after the dash are ignored because AfterDash
						// skips separators.
						sb[sb.Length-1] = '-';
						state = State.AfterDash;
						break;
					case State.AfterWord:
						sb.Append('-');
						state = State.AfterDash;
						break;
					default: break;
					}
				}
				else if (state == State.Start || state == State.AfterSpace || state == State.AfterDash)
				{
					//ignore
				}
				else
				{
					sb.Append(' ');
					state = State.AfterSpace;
				}
			}

			// Separators collapse to one, so at most one trailing space or dash needs removing;
			// input with no ASCII letters or digits stays in Start and returns "".
			if (state == State.AfterDash || state == State.AfterSpace)
			{
				--sb.Length; //remove trailing space or dash
			}

			return sb.ToString();
		}

		/// <summary>States for the Normalize state-machine.</summary>
		public enum State {
			Start, //outside of any word
			AfterWord, //just after a word char
			AfterSpace, //just after a space
			AfterDash, //just after a dash
			AfterSlash, //just after a slash

			// Names the character filters of the country plug-ins use for the same states.
			Init = Start,
			Initial = Start,
			NonWord = Start,
			Space = Start,
			InWord = AfterWord,
			Word = AfterWord,
			WordPart = AfterWord,
			Char = AfterWord,
			InBeginWord = AfterSpace,
			Blank = AfterSpace,
			Whitespace = AfterSpace,
			Char2 = AfterSpace,
			InSuperSeparatedWord = AfterDash,
			Dash = AfterDash,
			WhitespaceDash = AfterDash,
			CharMinus = AfterDash,
			Slash = AfterSlash,
			Postbox = AfterSlash,
			Space2 = AfterSlash
		}

		public virtual int GetNonFuzzyLength()
		{
			return 1;
		}

		public virtual bool IsPostbox(string streetName)
		{
			// This is a case-insensitive substring test, so any street name containing "post"
			// anywhere counts; null throws.
			if (streetName.ToLower(CultureInfo.InvariantCulture).Contains("post"))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>See interface description.</summary>
		/// <remarks>Default implementation: Returns a fake code "xx", this must be overriden.</remarks>
		public virtual string CountryCode
		{
			get
			{
				return "xx";
			}
		}

		/// <summary>See interface description.</summary>
		/// <remarks>Default implementation: Returns <code>null</code>, this must be overriden.</remarks>
		public virtual string[] GetLanguageOrder()
		{
			return null;
		}

		///<summary>See interface description</summary>
		public virtual bool UsesCountrySpecificAlphabet(string str)
		{
			return false;
		}

		/// <summary>True tells the object that the house number is the first part of the street, e.g. in France we have 
		/// "35 Rue ..."</summary>
		public virtual bool HouseNumberBeforeStreetName
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// A negative number means missing: with one missing the other is returned, and with both
		/// missing the result is 0. For equal parity the midpoint is moved down to keep that
		/// parity: 10 and 16 give 13, lowered to 12, while 11 and 15 give 13. Mixed parity just
		/// truncates, so 10 and 13 give 11.
		/// </summary>
		public virtual int MiddleHouseNumber(int houseNumber, int houseNumber2)
		{
			if (houseNumber < 0 && houseNumber2 < 0)
				return 0;
			if (houseNumber < 0)
				return houseNumber2;
			if (houseNumber2 < 0)
				return houseNumber;
			if (houseNumber % 2 == houseNumber2 % 2)
			{
				int mid = (houseNumber + houseNumber2) / 2;
				if (mid % 2 != houseNumber % 2)
					--mid;
				return mid;
			}
			else
			{
				return (houseNumber + houseNumber2) / 2;
			}
		}

		/// <summary>
		/// Takes the first digit run anywhere in the string and keeps the letter's case: "Nr. 7 A"
		/// gives 7 and 'A', "12" gives 12 and '\0', and no digits gives -1 and '\0'. A digit run
		/// beyond int range makes int.Parse throw OverflowException.
		/// </summary>
		public virtual void ParseHouseNumber(string houseNumber, out int number, out char letter)
		{
			Match m = HOUSENUMBER.Match(houseNumber);
			if(!m.Success)
			{
				number = -1;
				letter = '\0';
				return;
			}

			string num = m.Groups[1].Value;
			string let = m.Groups[2].Value;

			number = int.Parse(num);
			if(let.Length == 0)
			{
				letter = '\0';
			}
			else
			{
				letter = let[0];
			}
		}

		public virtual void FormatTomTomHouseNumber( string houseNumber, out int number, out char letter, bool searchEnd )
		{
			// In this default, searchEnd has no effect.
			ParseHouseNumber( houseNumber, out number, out letter );
		}

		/// <summary>
		/// Finds house-number candidates in a street string and returns them with their start and
		/// inclusive end indices; all four outputs are parallel. A first pass collects raw
		/// candidates and a second pass merges dash ranges such as "10-14". If any candidate's
		/// digits fall outside int range, all outputs come back empty.
		/// </summary>
		public virtual void ParsePossibleHouseNumbers(string street,
			out List<int> houseNumbers, out List<char> houseLetters,
			out int[] houseNumberBeginnings,
			out int[] houseNumberEndings)
		{
			List<int> houseNumberBeginnings_HELP = new List<int>();
			List<int> houseNumberLength_HELP = new List<int>();
			List<string> houseNumbers_HELP = new List<string>();
			List<char> houseLetters_HELP = new List<char>();

			for(int x = 0; x < street.Length; x++)
			{
				if(IsNumberNotZero(street[x]))                                          //find house number beginnings
				{
					// A candidate starts at a non-zero digit that is at index 0 or follows a
					// space, a dash or '0'. So "012" yields a candidate at the '1', and digits
					// inside words such as "a12" are skipped.
					if((x == 0) || (street[x - 1].Equals(' ')) || (street[x - 1].Equals('-')) || (street[x - 1].Equals('0')))
					{
						houseNumberBeginnings_HELP.Add(x);
						int length = 1;
						if(!(x + 1 < street.Length))
						{                                                               //single digit at end of string
							houseNumbers_HELP.Add(street.Substring(x, length));
							houseLetters_HELP.Add('\0');
							houseNumberLength_HELP.Add(length);
							// This break exits the for loop, which is at its last index anyway.
							break;
						}
						while(x + 1 < street.Length)                                    //find house numbers
						{
							x++;
							if(IsNumber(street[x]))
							{
								length++;

								if(!(x + 1 < street.Length))
								{                           //x == (street.Length - 1)
									houseNumbers_HELP.Add(street.Substring(houseNumberBeginnings_HELP[houseNumberBeginnings_HELP.Count - 1], length));
									houseLetters_HELP.Add('\0');
									houseNumberLength_HELP.Add(length);
								}
							}
							else                                                        //next char is not a number
							{
								// A lowercase letter directly after the digits joins the number,
								// e.g. "12a" gives 12 with 'a' and a length of 3; uppercase
								// letters do not.
								if(IsLowerLetter(street[x]))                            //extract where letter begins
								{                                                       //next char separates the house number
									houseNumbers_HELP.Add(street.Substring(houseNumberBeginnings_HELP[houseNumberBeginnings_HELP.Count - 1], length));
									houseLetters_HELP.Add(street[x]);

									length++;
									houseNumberLength_HELP.Add(length);

									break;
								}
								else if(((x + 1) < street.Length) && (IsLowerLetter(street[x + 1])) && ((!(x + 2 < street.Length)) || (street[x + 2].Equals(' ')) || (street[x + 2].Equals('-'))))          //next but one character separates the house number
								{                                                       //insert two house numbers, the second one with letter
									// One separator followed by a lone lowercase letter, as in "12
									// b", yields two candidates with the same start: 12 with no
									// letter (length 2) and 12 with 'b' (length 4). x is moved
									// onto the letter so scanning resumes after it.
									houseNumbers_HELP.Add(street.Substring(houseNumberBeginnings_HELP[houseNumberBeginnings_HELP.Count - 1], length));
									houseLetters_HELP.Add('\0');
									houseNumberLength_HELP.Add(length);

									houseNumberBeginnings_HELP.Add(houseNumberBeginnings_HELP[houseNumberBeginnings_HELP.Count - 1]);
									houseNumbers_HELP.Add(street.Substring(houseNumberBeginnings_HELP[houseNumberBeginnings_HELP.Count - 1], length));
									houseLetters_HELP.Add(street[x + 1]);

									length += 2;
									houseNumberLength_HELP.Add(length);

									x++;
									break;
								}
								else                                                    //no normal post-number
								{
									// Any other character ends the number without a letter, and
									// the outer loop then steps past that character.
									houseNumbers_HELP.Add(street.Substring(houseNumberBeginnings_HELP[houseNumberBeginnings_HELP.Count - 1], length));
									houseLetters_HELP.Add('\0');
									houseNumberLength_HELP.Add(length);
									break;
								}
							}
						}
					}
				}
			}

			houseNumbers = new List<int>();
			houseLetters = new List<char>();
			List<int> houseNumberBeginnings_Help2 = new List<int>();                   //List to collect all beginnings
			List<int> houseNumberEndings_Help2 = new List<int>();                      //List to collect all endings

			for(int i = 0; i < houseNumberBeginnings_HELP.Count; i++)                 //get real houseNumberEndings/parse houseNumberBeginnings
			{
				bool helpVar = false;
				// This ending is exclusive, whereas the stored endings are inclusive (begin +
				// length - 1).
				int houseNumberEnding = houseNumberBeginnings_HELP[i] + houseNumberLength_HELP[i];
				
				// Later candidates with the same start, such as the "12 b" pair, are skipped, and
				// the scan stops once a candidate starts more than 4 characters after this one
				// ends.
				for(int j = i + 1; j < houseNumberBeginnings_HELP.Count; j++)
				{
					if(houseNumberBeginnings_HELP[i] != houseNumberBeginnings_HELP[j])
					{                                                                       //compare where index is not the same
						if(houseNumberEnding + 4 < houseNumberBeginnings_HELP[j])
						{
							break;
						}
						string multiHouseNumberString = street.Substring(houseNumberEnding, houseNumberBeginnings_HELP[j] - houseNumberEnding);//MULTIHOUSENUMBER
						// Only a dash with at most one space on each side counts as a range. For
						// "Hauptstr. 10-14" the candidates are 10 at index 10 and 14 at index 13
						// with gap "-". The output gets 12 spanning 10..14, then 14 alone spanning
						// 13..14, because the right end of a range is still emitted by its own
						// iteration. Every qualifying later candidate adds its own range entry.
						if((multiHouseNumberString.Length == 1 && multiHouseNumberString.Equals("-")) || (multiHouseNumberString.Length == 2 && (multiHouseNumberString.Equals("- ") || multiHouseNumberString.Equals(" -")) || multiHouseNumberString.Length == 3 && multiHouseNumberString.Equals(" - ")))
						{
							//MULTIHOUSENUMBER calculate middle house number from house number at i and j
							int numberIParse;
							int numberJParse;
							if (int.TryParse(houseNumbers_HELP[i], out numberIParse)
								&& int.TryParse(houseNumbers_HELP[j], out numberJParse))
							{
								int mid = MiddleHouseNumber(numberIParse, numberJParse);
								houseNumbers.Add(mid);
								houseLetters.Add('\0');

								houseNumberBeginnings_Help2.Add(houseNumberBeginnings_HELP[i]);
								houseNumberEndings_Help2.Add(houseNumberBeginnings_HELP[j] + houseNumberLength_HELP[j] - 1);
								// Marks candidate i as used in a range so it is not also emitted
								// alone below.
								helpVar = true;
							}
							else
							{
								houseNumberBeginnings = new int[0];
								houseNumberEndings = new int[0];
								houseNumbers = new List<int>();
								houseLetters =  new List<char>();
								return;
							}
						}
					}
				}

				if(helpVar == false)
				{
					int numberParse;
					if (int.TryParse(houseNumbers_HELP[i], out numberParse))
					{
						houseNumbers.Add(numberParse);
						houseLetters.Add(houseLetters_HELP[i]);

						houseNumberBeginnings_Help2.Add(houseNumberBeginnings_HELP[i]);
						houseNumberEndings_Help2.Add(houseNumberBeginnings_HELP[i] + houseNumberLength_HELP[i] - 1);
					}
					else
					{
						houseNumberBeginnings = new int[0];
						houseNumberEndings = new int[0];
						houseNumbers = new List<int>();
						houseLetters = new List<char>();
						return;
					}
				}
			}
			houseNumberBeginnings = houseNumberBeginnings_Help2.ToArray();
			houseNumberEndings = houseNumberEndings_Help2.ToArray();
		}

		/// <summary>
		/// Skips to the first ASCII digit, reads one number and letter with FindHouseNumber, then
		/// looks for a second number joined by a dash and returns their middle. For "12 - 14" the
		/// first read leaves " - 14"; the dash at index 1 matches and 14 is read from index 3,
		/// giving 12 and '\0'. "12a-14" also gives 12 and '\0', while "Weg 7b" gives 7 and 'b'.
		/// Text without digits gives -1 and '\0'.
		/// </summary>
		public virtual void SearchHouseNumber(string text, out int number, out char letter)
		{
			int number1 = -1, number2 = -1;
			char letter1 = '\0', letter2 = '\0';

			number = -1;
			letter = '\0';
			int firstNumberIndex = -1;
			for (int i = 0; i < text.Length; ++i)
			{
				if (IsNumber(text[i]))
				{
					firstNumberIndex = i; break;
				}
			}
			if(firstNumberIndex != -1)
			{
				text = text.Substring(firstNumberIndex, text.Length - firstNumberIndex);
			}
			else
			{
				number = -1;
				letter = '\0';
				return;
			}


			FindHouseNumber(ref text, ref number1, ref letter1);

			if(number1 == -1)
			{
				number = -1;
				letter = '\0';
				return;
			}
			// This handles a dash right after the first number, after any letter has been
			// consumed. The second number may start one or two characters later, so both "12-14"
			// and "12- 14" form a range.
			if (text.Length > 0 && text[0].Equals('-'))
			{
				if(((text.Length > 1) && (IsNumber(text[1]))) || ((text.Length > 2) && (IsNumber(text[2]))))
				{
					if(IsNumber(text[1]))
					{
						text = text.Substring(1, text.Length - 1);
						FindHouseNumber(ref text, ref number2, ref letter2);
					}
					else
					{
						text = text.Substring(2, text.Length - 2);
						FindHouseNumber(ref text, ref number2, ref letter2);
					}
					// If the second read fails, the first number and its letter stand; a
					// successful range always drops the letter.
					if (number2 != -1)
					{

						number = MiddleHouseNumber(number1, number2);
 
						letter = '\0';
					}
					else
					{
						number = number1;
						letter = letter1;
					}
					return;
				}
			}
			// The first number is followed by one other character and then a dash, as in "12 - 14"
			// or "12 -14".
			if (text.Length > 1)
			{
				if (text[1].Equals('-'))
				{
					if(((text.Length > 2) && (IsNumber(text[2]))) || ((text.Length > 3) && (IsNumber(text[3]))))
					{
						if(IsNumber(text[2]))
						{
							text = text.Substring(2, text.Length - 2);
							FindHouseNumber(ref text, ref number2, ref letter2);
						}
						else
						{
							text = text.Substring(3, text.Length - 3);
							FindHouseNumber(ref text, ref number2, ref letter2);
						}
						if (number2 != -1)
						{
							number = MiddleHouseNumber(number1, number2);
  
							letter = '\0';
						}
						else
						{
							number = number1;
							letter = letter1;
						}
						return;
					}
				}
			}
			number = number1;
			letter = letter1;
		}

		/// <summary>
		/// Reads the leading digits of s as number, then an optional house letter, and leaves the
		/// unread rest in s for the caller. s must be non-empty: an empty string throws before the
		/// try, while a non-digit start gives an empty substring that Convert rejects, so number
		/// becomes -1. Paths that do not assign letter keep the caller's value, which
		/// SearchHouseNumber sets to '\0'.
		/// </summary>
		public virtual void FindHouseNumber(ref string s, ref int number, ref char letter)
		{
			int i = 0;
			while(IsNumber(s[i]))
			{
				if(s.Length > (i + 1))
				{
					i++;
				}
				else
				{
					i++;
					break;
				}
			}
			try
			{
				number = System.Convert.ToInt32(s.Substring(0, i));
				if(i < s.Length)
				{
					s = s.Substring(i);
				}
				else
				{
					// All of s was digits, so s becomes empty and letter is left untouched.
					s = "";
					return;
				}
			}
			catch
			{
				number = -1;
				letter = '\0';
				return;
			}
			if(s.Length == 0)
			{
				letter = '\0';
			}
			// A dash right after the digits is left in s for the caller's range check.
			if(s[0].Equals('-'))
			{
				return;
			}

			// A letter right after the digits is the house letter only when no letter follows it.
			// So "12b" gives 'b' and empties s, while "12bis" gives '\0' and keeps "bis" in s.
			if (IsLetter(s[0]))
			{
				if ((s.Length > 1) && IsLetter(s[1]) && (s[1] != '-'))
				{
					letter = '\0';
					return;
				}
				letter = s[0];
				s = s.Substring(1);
				return;
			}
			else 
			{
				// One non-letter, non-dash character follows the digits. A lone letter after it is
				// taken, so "12 b" gives 'b' and s becomes "", while "12 st" gives '\0'; a dash in
				// second place is left for the caller.
				if(s.Length == 1)
				{
					letter = '\0';
					return;
				}
				if(s[1].Equals('-'))
				{
					return;
				}
				else
				{
					if (IsLetter(s[1]))
					{
						if ((s.Length > 2) && IsLetter(s[2]) && (s[2] != '-'))
						{
							letter = '\0';
							return;
						}
						letter = s[1];
						s = s.Substring(2);
					}

					return;
				}
			}
		}

		public virtual string GetFormattedHouse(int houseNumber, char houseLetter)
		{
			// '\0' means no letter, so (12, 'b') gives "12b" and (12, '\0') gives "12".
			return( (houseLetter == '\0') ? houseNumber.ToString() : houseNumber.ToString() + houseLetter );
		}
	}
}
