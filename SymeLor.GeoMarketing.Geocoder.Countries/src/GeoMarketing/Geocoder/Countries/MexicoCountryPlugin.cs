/*
 * Normalizes and parses address parts for the country code MX: general text, city names,
 * five-digit postcodes, street names and house numbers. A static constructor turns the word lists
 * into lookup dictionaries and builds a shared accent-folding character filter before the class is
 * first used. After that, every method only reads this static state. Raw street input goes through
 * NormalizeInputStreetName, which strips bracketed text, ordinal numbers and s/n or c/o tails and
 * then hands the rest to NormalizeStreetName for word-by-word replacement. A house number is held
 * as an int plus a char: the parsers store the suffixes "bis" and "tri" as the markers '{' and
 * '|', GetFormattedHouse turns them back into text, and a zero char means no letter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    public class MexicoCountryPlugin : GenericCountryPlugin
    {
        #region Fields

        /// <summary>
        /// Built once by the static constructor from the character map there. Normalize and
        /// NormalizeStreetName both read it, so changing the map changes both general text and
        /// street normalization.
        /// </summary>
        private static SpecialCharacterFilter _specialCharFilter;
        /// <summary>
        /// Used as a set: only ContainsKey is consulted and every value is true. Filled from
        /// _StopWordsList in the static constructor; in GetCityMainWords a match ends the word
        /// scan.
        /// </summary>
        private static Dictionary<string, bool> _StopWords = null;
        /// <summary>
        /// Set of lowercase city words that GetCityMainWords drops. Dictionary lookups are
        /// case-sensitive, so entries must stay lowercase and match the form NormalizeCityName
        /// produces.
        /// </summary>
        private static Dictionary<string, bool> _UnspecificWords = null;

        private static string[] _StopWordsList = new string[]
        {
        };

        /// <summary>
        /// Each entry becomes a dictionary key in the static constructor, so adding a word that is
        /// already in the list makes Dictionary.Add throw, and type initialization then fails.
        /// </summary>
        private static string[] _UnspecificWordsList = new string[]
        {
            "altos"
            ,"alto"
            ,"altas"
            ,"alta"
            ,"ampliacion"
            ,"arboledas"
            ,"arboleda"
            ,"area"
            ,"barrio"
            ,"bosque"
            ,"caminos"
            ,"camino"
            ,"campestre"
            ,"campo"
            ,"casas"
            ,"casa"
            ,"central"
            ,"centro"
            ,"cerro"
            ,"ciudad"
            ,"club"
            ,"colinas"
            ,"colina"
            ,"colonia"
            ,"conjunto"
            ,"costa"
            ,"country"
            ,"cuarta"
            ,"cuatro"
            ,"cumbre"
            ,"del"
            ,"de"
            ,"ejido"
            ,"el"
            ,"ex"
            ,"fraccionamiento"
            ,"fuentes"
            ,"general"
            ,"habitacional"
            ,"haciendas"
            ,"hacienda"
            ,"iii"
            ,"ii"
            ,"iv"
            ,"industrial"
            ,"infonavit"
            ,"isla"
            ,"jardines"
            ,"jardin"
            ,"granjas"
            ,"granja"
            ,"grande"
            ,"las"
            ,"la"
            ,"lagos"
            ,"lago"
            ,"laguna"
            ,"lomas"
            ,"loma"
            ,"los"
            ,"mar"
            ,"mirador"
            ,"monte"
            ,"nacional"
            ,"norte"
            ,"nueva"
            ,"nuevo"
            ,"oriente"
            ,"parques"
            ,"parque"
            ,"playa"
            ,"poniente"
            ,"pradera"
            ,"prados"
            ,"prado"
            ,"primera"
            ,"primero"
            ,"privadas"
            ,"privada"
            ,"puebla"
            ,"pueblo"
            ,"puentes"
            ,"puente"
            ,"punta"
            ,"quintas"
            ,"quinta"
            ,"residencial"
            ,"rio"
            ,"santos"
            ,"santo"
            ,"santa"
            ,"san"
            ,"seccion"
            ,"sector"
            ,"segunda"
            ,"sierro"
            ,"sur"
            ,"tercera"
            ,"torres"
            ,"torre"
            ,"unidad"
            ,"universidad"
            ,"urbano"
            ,"valles"
            ,"valle"
            ,"villas"
            ,"villa"
            ,"zona"

        };

        /// <summary>
        /// Index-aligned with _Abbreviations and _TitleWord: entry k of each array belongs to the
        /// same street word, and all three hold 14 entries. NormalizeStreetName passes the three
        /// together to CheckStreetReplace_NoMulti, so adding or removing a word means editing the
        /// same position in all three arrays.
        /// </summary>
        private static string[] _OriginalWords = new string[]
        {
        	"avda",
        	"avenida",
        	"calle",
        	"carretera",
        	"diagonal",
        	"glorieta",
        	"prolongacion",
        	"rinconada",
        	"viaducto",
        	"via",
        	"oficina",
        	"piso",
        	"departamento",
        	"dpto",
        };

        private static string[] _Abbreviations = new string[]
        {
        	"av",
        	"av",
        	"c",
        	"ctra",
        	"diag",
        	"gta",
        	"prol",
        	"rcda",
        	"vcto",
        	"v",
        	"",
        	"",
        	"",
        	"",
        };

        private static bool[] _TitleWord = new bool[]
        {
        	true,
        	true,
        	true,
        	true,
        	true,
        	true,
        	true,
        	true,
        	true,
        	true,
        	true,
        	true,
        	true,
        	true,
        
        };

        /// <summary>
        /// Matches every run of characters other than ASCII 0 to 9, so replacing with an empty
        /// string keeps only the digits, e.g. "C.P. 06700" becomes "06700".
        /// </summary>
        static private Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.CultureInvariant | RegexOptions.Compiled);
        static private Regex ONLY_NUMBERS = new Regex("^[0-9]+$", RegexOptions.CultureInvariant | RegexOptions.Compiled);

        #endregion

        /// <summary>
        /// Runs before the class is first used. The static field initializers above run before this
        /// body, which is why the loops can read the word arrays.
        /// </summary>
        static MexicoCountryPlugin()
        {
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

            // The listed accented letters, ñ and ç, in either case, map to lowercase ASCII; ü and
            // Ü map to "ue", and the apostrophe maps to an empty replacement.
            Dictionary<char, string> dict = new Dictionary<char, string>();
            dict.Add('à', "a");
            dict.Add('á', "a");
            dict.Add('ó', "o");
            dict.Add('ò', "o");
            dict.Add('ú', "u");
            dict.Add('ù', "u");
            dict.Add('ü', "ue");
            dict.Add('è', "e");
            dict.Add('é', "e");
            dict.Add('í', "i");
            dict.Add('ì', "i");
            dict.Add('ñ', "n");
            dict.Add('ç', "c");

            dict.Add('Á', "a");
            dict.Add('À', "a");
            dict.Add('Ò', "o");
            dict.Add('Ó', "o");
            dict.Add('Ù', "u");
            dict.Add('Ú', "u");
            dict.Add('Ü', "ue");
            dict.Add('È', "e");
            dict.Add('É', "e");
            dict.Add('Í', "i");
            dict.Add('Ì', "i");
            dict.Add('Ñ', "n");
            dict.Add('Ç', "c");

            dict.Add('\'', "");
            _specialCharFilter = new SpecialCharacterFilter(dict);
        }

        public override string Normalize(string s)
        {
            // Capacity is twice the input because one character can map to two (ü to "ue"). A null
            // s throws here at s.Length.
            StringBuilder sb = new StringBuilder(2 * s.Length);
            foreach (char c in _specialCharFilter.ApplyTo(s))
                sb.Append(c);
            return sb.ToString();
        }

        /// <summary>
        /// Returns the words of a city name that are specific enough to match on. For example, if
        /// NormalizeCityName yields "villa de alvarez", then "villa" and "de" are in the unspecific
        /// set, and the result is just "alvarez".
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
        	if(cityName != null)
			{
	        	
	        	// Only the first '(' and the first ')' are used, so one bracketed part is removed
	        	// together with both brackets. If the first ')' comes before the first '(',
	        	// nothing is removed.
	        	if(cityName.Contains("(") && cityName.Contains(")"))
	        	{
	        		int indexOfP1 = cityName.IndexOf("(");
	        		int indexOfP2 = cityName.IndexOf(")");
	        		if(indexOfP1 < indexOfP2)
	        		{
	        			cityName = cityName.Remove(indexOfP1,indexOfP2 - indexOfP1 + 1);
	        		}
	        	}
	            cityName = NormalizeCityName(cityName);
	            // Hyphens also split words, so "villa-juarez" gives two separate words.
	            string[] words = cityName.Split(' ','-');
	            List<string> mainWords = new List<string>();
	            for (int i = 0; i < words.Length; i++)
	            {
	                if (_StopWords.ContainsKey(words[i]))
	                {
	                    break;
	                }
	                if (!_UnspecificWords.ContainsKey(words[i]))
	                {
	                    mainWords.Add(words[i]);
	                }
	            }
	            return mainWords.ToArray();
			}
            // A null name gives an empty array rather than null.
            return new string[]{};
        }

        public override int GetNonFuzzyLength()
        {
            return 2;
        }

        /// <summary>
        /// Keeps the first two digits followed by "...", e.g. "06700" gives "06...". Input with
        /// fewer than two digits gives an empty string.
        /// </summary>
        public override string GetShortPostcode(string postcode)
        {
            if (string.IsNullOrEmpty(postcode)) 
                return string.Empty;

            postcode = NO_NUMBER.Replace(postcode, ""); 
            if (postcode.Length < 2)
                return string.Empty;

            return postcode.Substring(0, 2) + "...";
        }

        /// <summary>
        /// Requires exactly five characters, all digits. The first check rejects other lengths. The
        /// second rejects any non-digit, because stripping it shortens the string, e.g. "0670A"
        /// becomes "0670".
        /// </summary>
        public override bool HasPostcodeFormat(string postcode)
        {
            if (string.IsNullOrEmpty(postcode) || postcode.Length != 5)
                return false;
            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 5)
                return false;
            return true;
        }

        /// <summary>
        /// Non-digits are dropped first, then the digit count decides. Five digits are returned as
        /// they are; four get a leading zero ("6700" becomes "06700"); two become a prefix with
        /// "..." as in GetShortPostcode. Any other count gives an empty string.
        /// </summary>
        public override string NormalizePostcode(string postcode)
        {
            if (string.IsNullOrEmpty(postcode)) 
                return string.Empty;

            postcode = NO_NUMBER.Replace(postcode, "");
            
            if (string.IsNullOrEmpty(postcode)) 
                return string.Empty;

            if (postcode.Length != 5)
            {
                if (postcode.Length == 4)
                {
                    postcode = "0" + postcode;
                    return postcode;
                }
                else if (postcode.Length == 2)
                {
                    postcode = postcode + "...";
                    return postcode;
                }
                return string.Empty;
            }
            return postcode;
        }
        
        /// <summary>
        /// Builds the result while counting the letters of the current word. Each space, hyphen or
        /// digit closes the word, and CheckStreetReplace_NoMulti is then called with the result and
        /// that count so it can act on the word that just ended. A null street throws at
        /// street.Length.
        /// </summary>
        public override string NormalizeStreetName(string street)
        {
            StringBuilder result = new StringBuilder(2 * street.Length);
            int letterCount = 0;

            foreach (char c in _specialCharFilter.ApplyTo(street))
            {
                if (c == ' '|| c=='-' || IsNumber(c))
                {
                	CheckStreetReplace_NoMulti(result, letterCount, _OriginalWords, _Abbreviations, _TitleWord);
                    letterCount = 0;

                    // Spaces and hyphens are kept only once something is already in the result, so
                    // separators before the first word or number are not kept. Digits are always
                    // appended.
                    if (result.Length > 0 || IsNumber(c))
                    {
                        result.Append(c);
                    }
                }
                else
                {
                    letterCount++;
                    result.Append(c);
                }
            }

            // Handles the last word, which has no separator after it to trigger the call inside
            // the loop.
            CheckStreetReplace_NoMulti(result, letterCount, _OriginalWords, _Abbreviations, _TitleWord);
            return result.ToString();
        }

        public override string NormalizeInputStreetName(string street)
        {
            // As in GetCityMainWords, only the span from the first '(' to the first ')' is
            // removed, and only when they are in that order.
            if(street.Contains("(") && street.Contains(")"))
        	{
        		int indexOfP1 = street.IndexOf("(");
        		int indexOfP2 = street.IndexOf(")");
        		if(indexOfP2 > indexOfP1)
        		{
        			street = street.Remove(indexOfP1,indexOfP2 - indexOfP1 + 1);
        		}
        	}
            
            // Scanning from the end, each 'º' is removed together with the digits directly before
            // it, e.g. "Juarez 12º" becomes "Juarez ". After Remove, i points at the start of the
            // removed run, so the loop continues with the characters to its left, whose positions
            // did not change.
            for (int i = street.Length - 1; i >= 0; i--)
            {
            	Char test = street[i];
            	if(test.Equals('º'))
				{
            		int end = i;
            		
	            	for( ; i>0 && IsNumber(street[i-1]); i--)
	            	{
	            		
	            	}
	            	street = street.Remove(i,end-i+1);
				}
            }
            
            // " s/n" is cut off together with everything after it, but only when it ends the
            // string or is followed by a space. So "Hidalgo s/n Centro" becomes "Hidalgo" while
            // "Hidalgo s/no" stays. The uppercase form is tried only when the lowercase form is
            // absent, and mixed case such as " S/n" is not matched.
            int indexOfS = street.IndexOf(" s/n");
            
            if(indexOfS > -1)
            {
            	if(street.Length == indexOfS +4)
            	{
            		street = street.Substring(0, indexOfS);
            	}
            	else if(street.Length > indexOfS + 4 && street[indexOfS+4].Equals(' '))
				{
            		street = street.Substring(0, indexOfS);
				}
            	
            }
            else
            {
            	indexOfS = street.IndexOf(" S/N");
	            if(indexOfS > -1)
	            {
	            	if(street.Length == indexOfS +4)
	            	{
	            		street = street.Substring(0, indexOfS);
	            	}
	            	else if(street.Length > indexOfS + 4 && street[indexOfS+4].Equals(' '))
					{
	            		street = street.Substring(0, indexOfS);
					}
	            	
	            }
            }
            
            // Same rule for " c/o", applied to what is left after the s/n step.
            indexOfS = street.IndexOf(" c/o");
            
            if(indexOfS > -1)
            {
            	if(street.Length == indexOfS +4)
            	{
            		street = street.Substring(0, indexOfS);
            	}
            	else if(street.Length > indexOfS + 4 && street[indexOfS+4].Equals(' '))
				{
            		street = street.Substring(0, indexOfS);
				}
            	
            }
            else
            {
            	indexOfS = street.IndexOf(" C/O");
	            if(indexOfS > -1)
	            {
	            	if(street.Length == indexOfS +4)
	            	{
	            		street = street.Substring(0, indexOfS);
	            	}
	            	else if(street.Length > indexOfS + 4 && street[indexOfS+4].Equals(' '))
					{
	            		street = street.Substring(0, indexOfS);
					}
	            	
	            }
            }
            
            // The final word-by-word pass; everything above only trims the raw input.
            street = NormalizeStreetName(street);

            return street;
        }

        /// <summary>
        /// The substring tests are case-sensitive and the patterns are lowercase, so only lowercase
        /// text matches, and a match anywhere counts, e.g. "apartado postal 45". A null name
        /// throws.
        /// </summary>
        public override bool IsPostbox(string streetName)
        {
            return streetName.Contains("p o box") || 
            		streetName.Contains("po box") || 
            		streetName.Contains("p o b") ||  
            		streetName.Contains("apartado") || 
            		streetName.Contains("apartado") ||
            		streetName.Contains("aptdo") ||
            		streetName.Contains("apdo") || 
            		streetName.Contains("casilla postal") || 
            		streetName.Contains("casilla de correo");
        }

        public override string CountryCode
        {
            get { return "MX"; }
        }

        public override bool HouseNumberBeforeStreetName
        {
            get { return false; }
        }
        
        /// <summary>
        /// District comes first, then city, joined by ", " only when both are present, e.g.
        /// ("Monterrey", "Centro") gives "Centro, Monterrey". Both empty gives an empty string.
        /// </summary>
        public override string FormatCity(string cityName, string districtName)
        {
            StringBuilder fullCity = new StringBuilder();
            if (!string.IsNullOrEmpty(districtName))
            {
                fullCity.Append(districtName);
            }
            if (!string.IsNullOrEmpty(cityName))
            {
                if (fullCity.Length > 0)
                {
                    fullCity.Append(", ");
                }
                fullCity.Append(cityName);
            }
            return fullCity.ToString();
        }
        
        /// <summary>
        /// '{' and '|' are the markers the parsers here store for "bis" and "tri". (12, '{') gives
        /// "12bis", (12, 'a') gives "12a" and (12, (char)0) gives "12", with no space between
        /// number and suffix.
        /// </summary>
        public override string GetFormattedHouse(int houseNumber, char houseLetter)
        {
        	string returnString = houseNumber.ToString();
        	string letter = string.Empty;
        	
        	if(houseLetter.Equals('{'))
			{
        		letter = "bis";
        		return returnString + letter;
			}
			if(houseLetter.Equals('|'))
			{
        		letter = "tri";
        		return returnString +letter;
			}
        	if(houseLetter.Equals((char)0))
        		return returnString;
        	
        	return returnString + houseLetter.ToString();
        }

        /// <summary>
        /// Works in two passes. The first finds every candidate number in the street with its start
        /// index, digits, letter and span length. The second merges candidates joined by a hyphen
        /// into one range value and fills the outputs with numbers, letters and the first and last
        /// index of each span. If any digit string fails int parsing, e.g. too many digits, all
        /// four outputs come back empty.
        /// </summary>
        public override void ParsePossibleHouseNumbers(string street, out List<int> houseNumbers, out List<char> houseLetters, out int[] houseNumberBeginnings, out int[] houseNumberEndings)
        {
            List<int> beginnings = new List<int>(); //for formatting
            List<int> lengths = new List<int>(); //for formatting

            List<string> hNumbersAsString = new List<string>();
            List<char> hLetters = new List<char>();
            int index;
            for (index = 0; index < street.Length; index++)
            {
                //Zahl gefunden
                if (IsNumberNotZero(street[index]))
                {
                    // A candidate starts at a nonzero digit at the start of the text or after a
                    // space, hyphen or '0'. Digits directly after a letter are skipped, and a
                    // leading zero stays outside the span ("05" starts at '5').
                    if (index != 0 && street[index - 1] != ' ' && street[index - 1] != '-' && street[index - 1] != '0')
                    {
                        continue;
                    }

                    beginnings.Add(index);
                    int length = 1;

                    // A single digit at the very end is a complete candidate on its own.
                    if (index + 1 >= street.Length)
                    {
                        hNumbersAsString.Add(street.Substring(index, 1));
                        hLetters.Add((char)0);

                        lengths.Add(1);
                        break;
                    }

                    //Hausnummer zusammenstellen
                    while (index + 1 < street.Length)
                    {
                        index++;
                        //Zahl
                        if (IsNumber(street[index]))
                        {
                            length++;
                            if (index + 1 >= street.Length)
                            {
                                hNumbersAsString.Add(street.Substring(beginnings[beginnings.Count - 1], length));
                                hLetters.Add((char)0);

                                lengths.Add(length);
                            }
                        }
                        //Buchstabe direkt nach der Nummer vorhanden
                        //Leerzeichen + Buchstabe könnte auch schon nach Integer geparst werden - setze ich in ein Array
                        else if(IsLowerLetter(street[index]))
                        {
                            hNumbersAsString.Add(street.Substring(beginnings[beginnings.Count - 1], length));

                            string templ = street.Substring(index);
                            if (templ.StartsWith("bis"))
                            {
                            	hLetters.Add('{');
                            	length += 3;
                            }
                            else
                            if (templ.StartsWith("tri"))
                            {
                            	hLetters.Add('|');
                            	length += 3;
                            }
                            else
                            {
                            	hLetters.Add(street[index]);
                            	length += 1;
                            }
                            lengths.Add(length);
                            
                            break;
                        }
                        //lerzeichen + Buchstabe - wird zur Nummer angehängt
                        //Leerzeichen ist gefolgt von Buchstaben
                        else if (index + 1 < street.Length && IsLowerLetter(street[index + 1]))
                            
                        {
                        	string templ = street.Substring(index+1);
                        	// " bis" or " tri" after the number: the span grows by 4 to cover the
                        	// space and the suffix.
                        	if (templ.StartsWith("bis"))
                            {
                        		hNumbersAsString.Add(street.Substring(beginnings[beginnings.Count - 1], length));
                                hLetters.Add('{');
                                length += 4;
                                lengths.Add(length);

                                break;
                            }
                        	if (templ.StartsWith("tri"))
                            {
                        		hNumbersAsString.Add(street.Substring(beginnings[beginnings.Count - 1], length));
                                hLetters.Add('|');
                                length += 4;
                                lengths.Add(length);

                                break;
                            }
                        	
                            // A lone letter ("12 a" or "12 a-") gives two candidates with the same
                            // start: 12 with no letter and length 2, and 12 with 'a' and length 4.
                            // index is moved past the letter so the outer loop resumes after it.
                            if (index + 2 >= street.Length || street[index + 2] == ' ' || street[index + 2] == '-')
                            {
                                hNumbersAsString.Add(street.Substring(beginnings[beginnings.Count - 1], length));
                                hLetters.Add((char)0);
                                lengths.Add(length);

                                beginnings.Add(beginnings[beginnings.Count - 1]);

                                hNumbersAsString.Add(street.Substring(beginnings[beginnings.Count - 1], length));
                                hLetters.Add(street[index + 1]);


                                length += 2;
                                lengths.Add(length);

                                index++;
                                break;
                            }
                            else
                            {
                                // A longer word after the space, e.g. "12 norte", is not taken as
                                // a house letter.
                                hNumbersAsString.Add(street.Substring(beginnings[beginnings.Count - 1], length));
                                hLetters.Add((char)0);

                                lengths.Add(length);
                                break;
                            }
                        }
                        else
                        {
                            // Any other character ends the number with no letter.
                            hNumbersAsString.Add(street.Substring(beginnings[beginnings.Count - 1], length));
                            hLetters.Add((char)0);

                            lengths.Add(length);
                            break;
                        }
                    }
                }
            }

            houseNumbers = new List<int>();
            houseLetters = new List<char>();

            List<int> begins = new List<int>();
            List<int> length2 = new List<int>();

            //Nummern der Strasse parsen: wenn 1 bis 3 dasteht

            for (int i = 0; i < beginnings.Count; i++)
            {
            	bool hasStreetNumber = false;
                // end is the index just past candidate i's span.
                int end = beginnings[i] + lengths[i];
                for (int j = i+1; j < beginnings.Count; j++)
                {
                	// Skips the twin entry from the lone-letter case, which shares the same start.
                	if (beginnings[i] == beginnings[j])
                		continue;
                	
                	// Candidates are in start order, so once one starts more than four characters
                	// after end, no later candidate can be joined.
                	if(end+4 < beginnings[j])
                		break;

                    string subst = street.Substring(end, beginnings[j]-end);
                    // Only a hyphen with at most one space on each side counts as a range. For "10
                    // - 20" the entry is the value MiddleHouseNumber returns for 10 and 20,
                    // spanning index 0 to 6. Candidate i is then not added alone, but j is still
                    // handled on its own turn.
                    if (subst.Length == 1 && subst.Equals("-") ||
                    	subst.Length == 2 && (subst.Equals("- ")||subst.Equals(" -"))||
                    	subst.Length == 3 && subst.Equals(" - "))
                    {
                        int xxx, yyy;
						if(int.TryParse(hNumbersAsString[i], out xxx) && int.TryParse(hNumbersAsString[j], out yyy))
						{
	                        int middle = MiddleHouseNumber(xxx, yyy);
	                        houseNumbers.Add(middle);
	                        houseLetters.Add((char)0);
	                        begins.Add(beginnings[i]);
	                        length2.Add(beginnings[j] + lengths[j]-1);
	                        hasStreetNumber = true;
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
                // Without a range, the candidate is added with its own letter. The ending is
                // inclusive, e.g. "12a" starting at index 7 ends at 9.
                if (!hasStreetNumber)
                {
                	int x;
                	if(int.TryParse(hNumbersAsString[i], out x))
                	{
                		houseNumbers.Add(x);
	                    houseLetters.Add(hLetters[i]);
	                    begins.Add(beginnings[i]);
	                    length2.Add(beginnings[i] + lengths[i] - 1);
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

            houseNumberBeginnings = begins.ToArray();
            houseNumberEndings = length2.ToArray();
        }
        
        /// <summary>
        /// Reads the leading digits of s into number, then looks for a suffix and removes what it
        /// used from s. s must not be empty, since s[0] is read before any check. If s starts with
        /// a non-digit or the digits overflow an int, Convert.ToInt32 throws, number becomes -1 and
        /// s stays unchanged. Several paths return without setting letter, so the caller's value
        /// stays.
        /// </summary>
        public override void FindHouseNumber(ref string s, ref int number, ref char letter)
        {
            int index = 0;
            // Stops at the first non-digit. At the end of the string, index is pushed one past the
            // last digit so the Substring below takes all of them.
            while (IsNumber(s[index]))
            {
                if (s.Length > (index + 1))
                {
                    index++;
                }
                else
                {
                    index++;
                    break;
                }
            }
            try
            {
                number = Convert.ToInt32(s.Substring(0, index));
                if (index < s.Length)
                {
                    s = s.Substring(index);
                }
                else
                {
                    // All-digit input: s is emptied and letter is left as passed in.
                    s = "";
                    return;
                }
            }
            catch
            {
                number = -1;
                letter = (char)0;
                return;
            }
            if (s.Length == 0)
            {
                letter = (char)0;
            }
            // A hyphen right after the number, e.g. "10-12", leaves s at "-12" for the caller.
            if (s[0].Equals('-'))
                return;
            // Letter right after the digits. If another letter follows, only "bis" and "tri" count
            // ("12bis x" gives '{' and s " x"); other words such as "12calle" give no letter and
            // leave s at "calle". A single letter, as in "12a", is taken and removed.
            if (IsLetter(s[0]))
            {
            	if (s.Length>1 && IsLetter(s[1]) && s[1] != '-')
            	{
            		if (s.StartsWith("bis"))
                    {
                        letter = '{';
                        s = s.Substring(3);
                        return;
                    }
                    if (s.StartsWith("tri"))
                    {
                        letter = '|';
                        s = s.Substring(3);
                        return;
                    }
                    letter = (char)0;
            		return;
            	}
                letter = s[0];
                s = s.Substring(1);
                return;
            }
            // Here s[0] is a separator such as a space, and the same tests are made one character
            // further on. " bis", " tri" or a lone " b" are consumed with their space, so "12 b"
            // gives 'b' and an empty s.
            if (s.Length == 1)
            {
                letter = (char)0;
                return;
            }
            if (s[1].Equals('-'))
            	return;
            if (IsLetter(s[1]))
            {
                if (s.Length>2 && IsLetter(s[2]) && s[2] != '-')
            	{
                	string templ = s.Substring(1);
                    if (templ.StartsWith("bis"))
                    {
                        letter = '{';
                        s = s.Substring(4);
                        return;
                    }
                    if (templ.StartsWith("tri"))
                    {
                        letter = '|';
                        s = s.Substring(4);
                        return;
                    }
                    letter = (char)0;
            		return;
            	}
                letter = s[1];
                s = s.Substring(2);
            }
        }

        /// <summary>
        /// Works from the right, so the last number in the text is the one taken. A letter found
        /// after it becomes the house letter. A range such as "10-20" gives one number of the
        /// range (MiddleHouseNumber) and no letter.
        /// </summary>
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            // Leading and trailing hyphens are removed so that "-12" or "12-" is not read as a
            // range.
            house = house.Trim('-');
            houseNumber = -1;
            houseLetter = (char)0;
            for (int i = house.Length - 1; i >= 0; i--)
            {
                //Zahl gefunden
                if (IsNumber(house[i]))
                {
                    // Walks left to the start of the digit run.
                    int beginning = i;
                    for (; (beginning - 1 >= 0); beginning--)
                    {
                        if (!IsNumber(house[beginning - 1]))
                        {
                            break;
                        }
                    }
                    houseNumber = -1;
                    // If parsing fails, e.g. on an overflowing run, TryParse sets houseNumber to
                    // 0.
                    int.TryParse(house.Substring(beginning, i - beginning + 1), out houseNumber);

                    bool all = false;
                    //Hausbuchstabe parsen
                    if (i + 1 < house.Length)
                    {
                        // Only "bis" or "tri" directly after the digits become markers. "12 bis"
                        // does not match here, and the loop below takes 'b' as the letter.
                        string part = house.Substring(i + 1);
                        if (part.StartsWith("bis"))
                        {
                            houseLetter = '{';
                            all = true;
                        }
                        if (part.StartsWith("tri"))
                        {
                            houseLetter = '|';
                            all = true;
                        }
                    }
                    if (all == false)
                    {
                        // Takes the first letter anywhere after the number, skipping spaces and
                        // other characters, so "12 - a" gives 'a'.
                        while ((i + 1) < house.Length)
                        {
                            i++;
                            if (IsLetter(house[i]))
                            {
                                houseLetter = house[i];
                                break;
                            }
                        }
                    }

                    // Cuts the text at the number's start, so only what came before it is searched
                    // for a range.
                    house = house.Remove(beginning);

                    // The hyphen need not touch either number: the digit run nearest to the left
                    // of the last hyphen is paired with the number already found. "10-20" gives
                    // MiddleHouseNumber(20, 10), the later number first, and the letter is
                    // cleared. If no digits come before the hyphen, the number and letter found so
                    // far stand.
                    if (house != "" && house.Contains("-"))
                    {
                        house = house.Remove(house.LastIndexOf('-'));
                        i = house.Length - 1;
                        for (; i >= 0; i--)
                        {
                            //Zahl gefunden
                            if (IsNumber(house[i]))
                            {
                                beginning = i;
                                for (; (beginning - 1 >= 0) && IsNumber(house[beginning - 1]); beginning--)
                                {
                                }

								int second = -1;
                                int.TryParse(house.Substring(beginning, i - beginning + 1), out second);
								if(second > -1)
								{
	                                houseNumber = MiddleHouseNumber(houseNumber, second);
								}

                                houseLetter = (char)0;
                                house = house.Remove(beginning);
                                return;
                            }
                        }
                        return;
                    }
                    // With no hyphen before it, the rightmost number is the result.
                    break;
                }

        	}
        }
    }
}
