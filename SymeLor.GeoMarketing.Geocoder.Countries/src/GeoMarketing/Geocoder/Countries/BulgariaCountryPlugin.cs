/*
 * Supplies Bulgarian rules to a generic geocoder plugin: letter classes for the Cyrillic and Latin
 * alphabets, cleanup of city names, street names, postcodes and house numbers, and postbox
 * detection. A static constructor builds the word lookup tables and a character filter once, and
 * the shown methods only read them afterwards. Free-text street input enters through
 * NormalizeInputStreetName, which transliterates, lowercases and strips block, entrance, floor and
 * flat markers. It then hands the text to NormalizeStreetName, which filters characters and offers
 * each finished word to CheckStreetReplace_Multi with the word and abbreviation tables. City names
 * pass NormalizeCityName or GetCityMainWords, both ending in Normalize.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    /// <summary>
    /// Bulgaria country plugin class
    /// </summary>
    public class BulgariaCountryPlugin : GenericCountryPlugin
    {
        /// <summary>
        /// Built in the static constructor from a map of single characters to replacements;
        /// Normalize and NormalizeStreetName both run their input through it before anything else.
        /// </summary>
        static readonly CyrillicSpecialCharacterFilter _specialCharFilter;

        /// <summary>
        /// Lookup set filled from _StopWordsList; GetCityMainWords stops collecting words at the
        /// first entry found here. Only the keys are read, never the bool values.
        /// </summary>
        static Dictionary<string, bool> _StopWords =
            null;

        /// <summary>
        /// Lookup set filled from _UnspecificWordsList; GetCityMainWords drops any word found here
        /// but keeps looking at the rest of the name.
        /// </summary>
        static Dictionary<string, bool> _UnspecificWords =
            null;

        /// <summary>
        /// Empty, so _StopWords has no keys and the stop condition in GetCityMainWords never fires
        /// with this data.
        /// </summary>
        static readonly string[] _StopWordsList =
            new string[] { };

        /// <summary>
        /// Compared exactly and case-sensitively against words already passed through
        /// NormalizeCityName, so only these lowercase Latin spellings are dropped; the words of
        /// "novi pazar" become just "pazar".
        /// </summary>
        static readonly string[] _UnspecificWordsList =
            new string[] { "novi", "gorna", "dolna", "dolni" };

        /// <summary>
        /// Full street-name words in Cyrillic and Latin spelling, handed to
        /// CheckStreetReplace_Multi together with _Abbreviations and _TitleWord. Each entry sits at
        /// the same index as the abbreviation in _Abbreviations that stands for it, so a word added
        /// here needs its abbreviation at the same position there.
        /// </summary>
        static readonly string[] _OriginalWords =
            new string[]
                {
                    "улица", "ulica",
                    "булевард", "bulevard", "blvd", "blv",
                    "квартал", "kvartal",
                    "площад", "ploshtad",
                    "жилищен комплекс", "zhilishten kompleks",
                    "свети", "sveti",
                    "професор", "profesor",
                    "генерал", "general",
                    "доктор", "doktor",
                    "доцент", "dotsent",
                    "капитан", "kapitan",
                    "митрополит", "mitropolit"
                };

        /// <summary>
        /// Index-matched to _OriginalWords: "bul" is repeated so that "bulevard", "blvd" and "blv"
        /// each have a partner at their own index.
        /// </summary>
        static readonly string[] _Abbreviations =
            new string[]
                {
                    "ул", "ul",
                    "бул", "bul", "bul", "bul",
                    "кв", "kv",
                    "пл", "pl",
                    "жк", "zhk",
                    "св", "sv",
                    "проф", "prof",
                    "ген", "gen",
                    "д-р", "d-r",
                    "доц", "dots",
                    "кап", "kap",
                    "мит", "mit"
                };

        /// <summary>
        /// One flag per position, passed as the third table to CheckStreetReplace_Multi; every
        /// shown entry is true.
        /// </summary>
        static readonly bool[] _TitleWord =
            new bool[]
                {
                    true, true,
                    true, true, true, true,
                    true, true,
                    true, true,
                    true, true,
                    true, true,
                    true, true,
                    true, true,
                    true, true,
                    true, true,
                    true, true,
                    true, true
                };

        
        /// <summary>
        /// Matches each run of characters other than the ASCII digits 0 to 9, so replacing with an
        /// empty string keeps only those digits, e.g. "BG-1000" becomes "1000".
        /// </summary>
        static readonly Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.CultureInvariant | RegexOptions.Compiled);        

        /// <summary>
        /// Runs once before the type is first used, filling the lookup tables and the character
        /// filter that all instances share.
        /// </summary>
        static BulgariaCountryPlugin()
        {
            _StopWords = new Dictionary<string, bool>();
            // Dictionary.Add throws on a repeated key, and an exception here leaves the whole type
            // unusable, so the word lists must stay free of duplicates.
            for (int i = 0; i < _StopWordsList.Length; i++)
            {
                _StopWords.Add(_StopWordsList[i], true);
            }

            _UnspecificWords = new Dictionary<string, bool>();
            for (int i = 0; i < _UnspecificWordsList.Length; i++)
            {
                _UnspecificWords.Add(_UnspecificWordsList[i], true);
            }

            // Maps the apostrophe to nothing and the accented or variant Cyrillic е and и forms,
            // in both cases, to plain lowercase е or и, so spellings that differ only in these
            // letters normalize alike.
            var specialChars = new Dictionary<char, string>
            {
                //strip the apostrophe
				{'\'', ""},
                // "ѐ" -> "е", etc..
				{'ѐ', "е"},
				{'є', "е"},
				{'і', "и"},
				{'ѝ', "и"},
				{'Ѐ', "е"},
				{'Є', "е"},
				{'І', "и"},
				{'Ѝ', "и"}
			};

            _specialCharFilter = new CyrillicSpecialCharacterFilter(specialChars);
        }

        #region IsLetter
        /// <summary>
        /// Is the character a letter
        /// </summary>
        /// <param name="c">Character</param>
        /// <returns>the answer</returns>
        public override bool IsLetter(char c)
        {
            // 'А' to 'я' is the contiguous Unicode run U+0410 to U+044F holding the basic Cyrillic
            // capitals and small letters; Ё, ё, ѝ and other letters outside it do not count, nor
            // do digits or punctuation.
            if ((c >= 'А' && c <= 'я') ||((c >= 'A') && (c <= 'Z')) || ((c >= 'a') && (c <= 'z')))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Is the character a small letter
        /// </summary>
        /// <param name="c">Character</param>
        /// <returns>the answer</returns>
        public override bool IsLowerLetter(char c)
        {
            // Only the small halves of the two alphabets count: 'а' to 'я' and 'a' to 'z'.
            if ((c >= 'а' && c <= 'я') || ((c >= 'a') && (c <= 'z')))
            {
                return true;
            }

            return false;
        }
        #endregion

        #region UsesCountrySpecificAlphabet
        /// <summary>
        /// whether or not the given string uses the country specific alphabet
        /// </summary>
        /// <param name="str">string</param>
        /// <returns>the answer</returns>
        public override bool UsesCountrySpecificAlphabet(string str)
        {
            // Returns at the first character in the basic Cyrillic range, so one Cyrillic letter
            // in otherwise Latin text is enough; an empty string gives false and a null string
            // throws.
            foreach (char c in str)
            {
                if (c >= 'А' && c <= 'я')
                {
                    return true;
                }
            }
            return false;
        }
        #endregion


        #region Normalize
        /// <summary>
        /// Normalize s
        /// </summary>
        /// <param name="s">string to normalize</param>
        public override string Normalize(string s)
        {
            var sb = new StringBuilder(2 * s.Length); //upper bound of result
            // Copies each character the filter yields into the builder; the result can be shorter
            // than the input, since the apostrophe is dropped.
            foreach (char c in _specialCharFilter.ApplyTo(s))
            {
                sb.Append(c);
            }
            return sb.ToString();
        } //Normalize
        #endregion

        #region NormalizeCityName
        /// <summary>
        /// Normalize cityName
        /// </summary>
        /// <param name="cityName">cityName to normalize</param>
        public override string NormalizeCityName(string cityName)
        {
            // Removes the part from the first "(" to the first ")", inclusive, only when the
            // opening one comes first: "Sofia (grad)" becomes "Sofia " before Normalize. A ")"
            // before the first "(" leaves the name unchanged, and a null name throws.
            if (cityName.Contains("(") && cityName.Contains(")"))
            {
                int idx1 = cityName.IndexOf("(");
                int idx2 = cityName.IndexOf(")");

                if (idx1 < idx2)
                {
                    cityName = cityName.Remove(idx1, idx2 - idx1 + 1);
                }
            }

            return Normalize(cityName);
        }


        #endregion

        #region GetCityMainWords
        /// <summary>
        /// Return main words in city
        /// </summary>
        /// <param name="cityName">city name that will be splitted into main city words</param>
        public override string[] GetCityMainWords(string cityName)
        {
            // A null name yields an empty array rather than an exception.
            if (cityName != null)
            {
                // Strips the first bracketed part here; NormalizeCityName then checks again on the
                // shortened name, so a second bracketed part is removed as well.
                if (cityName.Contains("(") && cityName.Contains(")"))
	            {
                    int idx1 = cityName.IndexOf("(");
                    int idx2 = cityName.IndexOf(")");

                    if (idx1 < idx2)
                    {
                        cityName = cityName.Remove(idx1, idx2 - idx1 + 1);
                    }
	            }

                // Keeps only the text before the first "/", so for "Varna/Варна" only "Varna" is
                // split into words.
                if (cityName.Contains("/"))
                {
                    cityName = cityName.Remove(cityName.IndexOf("/"));
                }

                cityName = NormalizeCityName(cityName);
                // Splits on spaces and hyphens; a trailing or doubled separator yields an empty
                // entry, which is handled like any other word not in the tables.
                string[] optionWords = cityName.Split(new char[] { ' ', '-' });
                List<string> mainWords = new List<string>();

                for (int i = 0; i < optionWords.Length; i++)
                {
                    // A stop word ends the scan, so it and every word after it are left out; an
                    // unspecific word is only skipped and the scan goes on.
                    if (_StopWords.ContainsKey(optionWords[i]))
                    {
                        break;
                    }
                    if (!_UnspecificWords.ContainsKey(optionWords[i]))
                    {
                        mainWords.Add(optionWords[i]);
                    }
                }

                return mainWords.ToArray();
            }
            else
            {
                return (new string[] { });
            }
        }
        #endregion

        #region NonFuzzyLength
        /// <summary>
        /// string length until fuzzy search can start
        /// </summary>
        public override int GetNonFuzzyLength()
        {
            return 1;
        }
        #endregion

        #region HasPostcodeFormat
        /// <summary>
        /// Bulgarian postcodes always are four numeric digits
        /// </summary>
        /// <param name="postcode">postcode to check</param>
        /// <returns>has it the requested postcode format</returns>
        public override bool HasPostcodeFormat(string postcode)
        {
            // The length test runs on the raw string, so any separator, as in "1 000", already
            // fails here.
            if (String.IsNullOrEmpty(postcode) || postcode.Length != 4)
            {
                return false;
            }
            // After stripping, four characters remain only if all four were ASCII digits: "1000"
            // passes, while "10a0" shrinks to "100" and fails.
            postcode = NO_NUMBER.Replace(postcode, "");

            if (postcode.Length != 4)
            {
                return false;
            }

            return true;
        } //HasPostcodeFormat
        #endregion

        #region NormalizePostcode
        /// <summary>
        /// Normalize the postcode
        /// </summary>
        public override string NormalizePostcode(string postcode)
        {
            // Null and empty input give String.Empty instead of throwing.
            if (String.IsNullOrEmpty(postcode))
            {
                return String.Empty;
            }

            // Unlike HasPostcodeFormat this accepts non-digit noise around the code: "BG 1000"
            // becomes "1000", while input with other than four digits, such as "12345", yields an
            // empty string.
            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 4)
            {
                postcode = "";
            }
            return postcode;
        } //NormalizePostcode
        #endregion

        
        #region NormalizeStreetName
        /// <summary>
        /// NormalizeStreetName
        /// </summary>
        /// <param name="street">Street to be normalized</param>
        public override string NormalizeStreetName(string street)
        {
            // sb collects the output; stackTitleWords counts the characters appended since the
            // last separator or digit, which is the length of the word now at the end of sb.
            StringBuilder sb = new StringBuilder(2 * street.Length);
            int stackTitleWords = 0;

            foreach (char c in _specialCharFilter.ApplyTo(street))
            {
                // separators and numbers end a word
                if ((c == ' ') || (c == '-') || IsNumber(c))
                {
                    // A word has just ended, so the builder, the word's length and the three
                    // parallel tables go to CheckStreetReplace_Multi; the counter is then reset
                    // for the next word.
                    CheckStreetReplace_Multi(sb, stackTitleWords, _OriginalWords, _Abbreviations, _TitleWord);
                    stackTitleWords = 0;
                    // Separators are dropped while sb is still empty, so leading spaces and
                    // hyphens vanish, but digits are always kept.
                    if ((sb.Length > 0) || (IsNumber(c)))
                    {
                        sb.Append(c);
                    }
                }
                else
                {
                    // Any other character, including '.', counts toward the current word: in "ul.
                    // Vitosha" the first word handed over is "ul." with length 3.
                    stackTitleWords++;
                    sb.Append(c);
                }
            }
	        // we got up to end of string, all remaining chars are stored in string builder
	        // so trigger replacing algorithm once
            CheckStreetReplace_Multi(sb, stackTitleWords, _OriginalWords, _Abbreviations, _TitleWord);

            return sb.ToString();
        } //NormalizeStreetName
        #endregion

        #region NormalizeInputStreetName
        /// <summary>
        /// Normalize street names that got via wcf AddressQuery
        /// </summary>
        /// <returns></returns>
        public override string NormalizeInputStreetName(string street)
        {
            // Latin letters with carons are spelled out before ToLower, which is why both cases
            // are listed; each maps to a lowercase pair, so "Šipka" becomes "shipka".
            street = street.Replace("Č", "ch");
            street = street.Replace("č", "ch");
            street = street.Replace("Š", "sh");
            street = street.Replace("š", "sh");
            street = street.Replace("Ž", "zh");
            street = street.Replace("ž", "zh");

            // Same bracket rule as NormalizeCityName: the first "(" through the first ")" goes,
            // only when they are in that order.
            if (street.Contains("(") && street.Contains(")"))
            {
                int idx1 = street.IndexOf("(");
                int idx2 = street.IndexOf(")");

                if (idx2 > idx1)
                {
                    street = street.Remove(idx1, idx2 - idx1 + 1);
                }
            }

            // Lowercasing here lets every later search use lowercase markers only; ToLower uses
            // the current culture.
            street = street.ToLower();

            // Each marker below is handled alike: only its first occurrence is looked at, it is
            // removed only at the start of the string or after a space, comma or semicolon, and
            // one space directly after it goes with it, so "vitosha no. 5" becomes "vitosha 5".
            // Every step searches the string left by the step before, so the order of the steps
            // matters.
            int idx = street.IndexOf("no.");
            if (idx > -1)
            {
                if ((idx == 0) || (street[idx - 1].Equals(' ')) || (street[idx - 1].Equals(',')) || (street[idx - 1].Equals(';')))
                {
                    // mostly "NO." stands in front of a number. We strip the point and white spaces around it
                    if (idx + 3 < street.Length && street[idx + 3].Equals(' '))
                    {
                        street = street.Remove(idx, 4);
                    }
                    else
                    {
                        street = street.Remove(idx, 3);
                    }
                }
            }

            // The second spelling is searched only when the first is absent, so at most one of the
            // pair is removed; the same holds for every paired marker below.
            idx = street.IndexOf("блок ");
            if (idx < 0)
            {
                idx = street.IndexOf("blok ");
            }
            if (idx > -1)
            {
                if ((idx == 0) || (street[idx - 1].Equals(' ')) || (street[idx - 1].Equals(',')) || (street[idx - 1].Equals(';')))
                {
                    // mostly "блок " just means nothing. We strip it and the white spaces around it
                    street = street.Remove(idx, 5);
                }
            }

            idx = street.IndexOf("бл.");
            if (idx < 0)
            {
                idx = street.IndexOf("bl.");
            }
            if (idx > -1)
            {
                if ((idx == 0) || (street[idx - 1].Equals(' ')) || (street[idx - 1].Equals(',')) || (street[idx - 1].Equals(';')))
                {
                    // mostly "бл." stands in front of a number. We strip the point and white spaces around it
                    if (idx + 3 < street.Length && street[idx + 3].Equals(' '))
                    {
                        street = street.Remove(idx, 4);
                    }
                    else
                    {
                        street = street.Remove(idx, 3);
                    }
                }
            }

            // After "вход " is cut, idx points at what followed it; a lone letter or digit there,
            // followed by a non-alphanumeric character or the end, is taken as the entrance name
            // and removed, so "вход а, ет. 2" becomes ", ет. 2".
            idx = street.IndexOf("вход ");
            if (idx > -1)
            {
                if ((idx == 0) || (street[idx - 1].Equals(' ')) || (street[idx - 1].Equals(',')) || (street[idx - 1].Equals(';')))
                {
                    // mostly "вход" just means nothing. We strip it and the white spaces around it
                    street = street.Remove(idx, 5);
                }
            //mostly "А" stands after "вход" We strip it
                if (idx < street.Length && (IsLetter(street[idx]) || IsNumber(street[idx])))
                {
                    if (idx + 1 == street.Length || (!IsLetter(street[idx + 1]) && !IsNumber(street[idx + 1])))
                    {
                        street = street.Remove(idx, 1);
                    }
                }
            }

            // Latin counterpart of the previous step: "vkhod " is six characters including its
            // space.
            idx = street.IndexOf("vkhod ");
            if (idx > -1)
            {
                if ((idx == 0) || (street[idx - 1].Equals(' ')) || (street[idx - 1].Equals(',')) || (street[idx - 1].Equals(';')))
                {
                    // mostly "vkhod" just means nothing. We strip it and the white spaces around it
                    street = street.Remove(idx, 6);
                }
                //mostly "А" stands after "vkhod" We strip it
                if (idx < street.Length && (IsLetter(street[idx]) || IsNumber(street[idx])))
                {
                    if (idx + 1 == street.Length || (!IsLetter(street[idx + 1]) && !IsNumber(street[idx + 1])))
                    {
                        street = street.Remove(idx, 1);
                    }
                }
            }

            // The dotted short form: marker and following space go first, then the same
            // lone-letter check as for "вход".
            idx = street.IndexOf("вх.");
            if (idx < 0)
            {
                idx = street.IndexOf("vh.");
            }
            if (idx > -1)
            {
                if ((idx == 0) || (street[idx - 1].Equals(' ')) || (street[idx - 1].Equals(',')) || (street[idx - 1].Equals(';')))
                {
                    // mostly "вх." just mean nothing. We strip it the point and the white spaces around it
                    if (idx + 3 < street.Length && street[idx + 3].Equals(' '))
                    {
                        street = street.Remove(idx, 4);
                    }
                    else
                    {
                        street = street.Remove(idx, 3);
                    }
                }
                //mostly "А" stands after "вх." We strip it
                if (idx < street.Length && (IsLetter(street[idx]) || IsNumber(street[idx])))
                {
                    if (idx + 1 == street.Length || (!IsLetter(street[idx + 1]) && !IsNumber(street[idx + 1])))
                    {
                        street = street.Remove(idx, 1);
                    }
                }
            }

            // Only the word and one space are cut; no entrance-letter check follows, so "entrance
            // b" leaves "b".
            idx = street.IndexOf("entrance");
            if (idx > -1)
            {
                if ((idx == 0) || (street[idx - 1].Equals(' ')) || (street[idx - 1].Equals(',')) || (street[idx - 1].Equals(';')))
                {
                    // mostly "entrance" just means nothing. We strip it and the white spaces around it
                    if ((idx + 8 < street.Length && street[idx + 8].Equals(' ')))
                    {
                        street = street.Remove(idx, 9);
                    }
                    else
                    {
                        street = street.Remove(idx, 8);
                    }
                }
            }

            // Here the Latin "et." is tried first. Besides the marker, a following floor number is
            // cut: the run of digits and hyphens starting at idx plus one space, so "et. 3-4 ap.
            // 12" loses "et. " and then "3-4 ", leaving "ap. 12".
            idx = street.IndexOf("et.");
            if (idx < 0)
            {
                idx = street.IndexOf("ет.");
            }
            if (idx > -1)
            {
                if ((idx == 0) || (street[idx - 1].Equals(' ')) || (street[idx - 1].Equals(',')) || (street[idx - 1].Equals(';')))
                {
                    // mostly "et." stands in front of a number. We strip the point and white spaces around it
                    if (idx + 3 < street.Length && street[idx + 3].Equals(' '))
                    {
                        street = street.Remove(idx, 4);
                    }
                    else
                    {
                        street = street.Remove(idx, 3);
                    }

                    // Only a number directly at idx is removed; a floor written as a word stays.
                    if (idx < street.Length && IsNumber(street[idx]))
                    {
                        int pos = 1;

                        while ((idx + pos < street.Length) && (IsNumber(street[idx + pos]) || (street[idx + pos].Equals('-'))))
                        {
                            pos++;
                        }
                        if (idx + pos < street.Length)
                        {
                            if (street[idx + pos].Equals(' '))
                            {
                                pos++;
                            }
                        }
                        street = street.Remove(idx, pos);
                    }
                }
            }

            // Same marker-and-number rule for the Cyrillic word: four letters plus an optional
            // space.
            idx = street.IndexOf("етаж");
            if (idx > -1)
            {
                if ((idx == 0) || (street[idx - 1].Equals(' ')) || (street[idx - 1].Equals(',')) || (street[idx - 1].Equals(';')))
                {
                    // mostly "етаж" stands in front of a number. We strip the point and white spaces around it
                    if (idx + 4 < street.Length && street[idx + 4].Equals(' '))
                    {
                        street = street.Remove(idx, 5);
                    }
                    else
                    {
                        street = street.Remove(idx, 4);
                    }

                    if (idx < street.Length && IsNumber(street[idx]))
                    {
                        int pos = 1;

                        while ((idx + pos < street.Length) && (IsNumber(street[idx + pos]) || (street[idx + pos].Equals('-'))))
                        {
                            pos++;
                        }
                        if (idx + pos < street.Length)
                        {
                            if (street[idx + pos].Equals(' '))
                            {
                                pos++;
                            }
                        }
                        street = street.Remove(idx, pos);
                    }
                }
            }

            // The mixed-script spelling and the English "floor" share a length of five characters,
            // which lets one branch handle either.
            idx = street.IndexOf("етаzh");
            if (idx < 0)
            {
                idx = street.IndexOf("floor");
            }
            if (idx > -1)
            {
                if ((idx == 0) || (street[idx - 1].Equals(' ')) || (street[idx - 1].Equals(',')) || (street[idx - 1].Equals(';')))
                {
                    // mostly "etazh" stands in front of a number. We strip the point and white spaces around it
                    if (idx + 5 < street.Length && street[idx + 5].Equals(' '))
                    {
                        street = street.Remove(idx, 6);
                    }
                    else
                    {
                        street = street.Remove(idx, 5);
                    }

                    if (idx < street.Length && IsNumber(street[idx]))
                    {
                        int pos = 1;

                        while ((idx + pos < street.Length) && (IsNumber(street[idx + pos]) || (street[idx + pos].Equals('-'))))
                        {
                            pos++;
                        }
                        if (idx + pos < street.Length)
                        {
                            if (street[idx + pos].Equals(' '))
                            {
                                pos++;
                            }
                        }
                        street = street.Remove(idx, pos);
                    }
                }
            }

            // Ten letters for either spelling, then the same number removal as for the floor.
            idx = street.IndexOf("апартамент");
            if (idx < 0)
            {
                idx = street.IndexOf("apartament");
            }
            if (idx > -1)
            {
                if ((idx == 0) || (street[idx - 1].Equals(' ')) || (street[idx - 1].Equals(',')) || (street[idx - 1].Equals(';')))
                {
                    // mostly "апартамент" stands in front of a number. We strip the point and white spaces around it
                    if (idx + 10 < street.Length && street[idx + 10].Equals(' '))
                    {
                        street = street.Remove(idx, 11);
                    }
                    else
                    {
                        street = street.Remove(idx, 10);
                    }

                    if (idx < street.Length && IsNumber(street[idx]))
                    {
                        int pos = 1;

                        while ((idx + pos < street.Length) && (IsNumber(street[idx + pos]) || (street[idx + pos].Equals('-'))))
                        {
                            pos++;
                        }
                        if (idx + pos < street.Length)
                        {
                            if (street[idx + pos].Equals(' '))
                            {
                                pos++;
                            }
                        }
                        street = street.Remove(idx, pos);
                    }
                }
            }

            // Last marker, "ап." or "ap." with its number. Traced on "vitosha 5 et. 3 ap. 12": the
            // floor step leaves "vitosha 5 ap. 12", then this step cuts "ap. " and "12", giving
            // "vitosha 5 " for NormalizeStreetName.
            idx = street.IndexOf("ап.");
            if (idx < 0)
            {
                idx = street.IndexOf("ap.");
            }
            if (idx > -1)
            {
                if ((idx == 0) || (street[idx - 1].Equals(' ')) || (street[idx - 1].Equals(',')) || (street[idx - 1].Equals(';')))
                {
                    // mostly "ап." stands in front of a number. We strip the point and white spaces around it
                    if (idx + 3 < street.Length && street[idx + 3].Equals(' '))
                    {
                        street = street.Remove(idx, 4);
                    }
                    else
                    {
                        street = street.Remove(idx, 3);
                    }

                    if (idx < street.Length && IsNumber(street[idx]))
                    {
                        int pos = 1;

                        while ((idx + pos < street.Length) && (IsNumber(street[idx + pos]) || (street[idx + pos].Equals('-'))))
                        {
                            pos++;
                        }
                        if (idx + pos < street.Length)
                        {
                            if (street[idx + pos].Equals(' '))
                            {
                                pos++;
                            }
                        }
                        street = street.Remove(idx, pos);
                    }
                }
            }

            // The cleaned text gets the same character filtering and word handling as street names
            // from other sources.
            street = NormalizeStreetName(street);

            return street;
        }


        #endregion

        #region CountryCode
        /// <summary>
        /// Country code
        /// </summary>
        public override string CountryCode
        {
            get
            {
                // ISO 3166 alpha-2 code of Bulgaria.
                return "BG";
            }
        }
        #endregion

        #region GetLanguageOrder()
        /// <summary>
        /// Get language order
        /// </summary>
        /// 
        public override string[] GetLanguageOrder()
        {
            // A new array on each call, with the two codes in this order.
            return new string[] { "BUN", "BUL" };
        }
        #endregion

        #region HouseNumberBeforeStreetName
        // <summary>
        // Whether or not house numbers are defined before street names.
        // </summary>
        public override bool HouseNumberBeforeStreetName
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region GetFormattedHouse
        /// <summary>
        /// get formatted string from house number and house letter (optional)
        /// </summary>
        /// <param name="houseNumber">number of house</param>
        /// <param name="houseLetter">character of house</param>
        /// <returns>formatted house string</returns>
        public override string GetFormattedHouse(int houseNumber, char houseLetter)
        {
            // '\0' and any non-letter fail IsLetter, so only the number is printed: (12, 'a')
            // gives "12A" and (12, '\0') gives "12". Uppercasing is culture-invariant, so a
            // Cyrillic 'б' becomes 'Б'.
            if (IsLetter(houseLetter))
            {
                return (houseNumber.ToString() + houseLetter.ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture));
            }

            return (houseNumber.ToString());
        }


        #endregion

        #region ParseHouseNumber
        /// <summary>
        /// Parse house number and house letter from string s
        /// </summary>
        /// <param name="house">house to parse house number from</param>
        /// <param name="houseNumber">parsed house number</param>
        /// <param name="houseLetter">parsed house letter</param>
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            // These values come back when the house string has no digit at all, including the
            // empty string; a null string throws.
            houseNumber = -1;
            houseLetter = '\0';

            // start from right because number is always behind letter(s)
            for (int i = (house.Length - 1); i >= 0; i--)
            {
                // Only the rightmost digit run is used: on finding its last digit the code walks
                // left to the run's first digit, parses it and later leaves the outer loop.
                if (IsNumber(house[i]))
                {
                    //number found, extract
                    int iNumberStart = i;
                    for (; ((iNumberStart - 1) >= 0); iNumberStart--)
                    {
                        if (!(IsNumber(house[iNumberStart - 1])))
                        {
                            break;
                        }
                    } //for i

                    houseNumber = -1;
                    // TryParse leaves 0 when the run does not fit an Int32, so a digit run that
                    // long yields house number 0.
                    Int32.TryParse(house.Substring(iNumberStart, (i - iNumberStart) + 1), out houseNumber);

                    // extract letter
                    while ((i + 1) < house.Length)
                    {
                        i++;
                        // The first letter anywhere after the number becomes the house letter,
                        // skipping spaces and other signs, so "12 b" and "12b" both give 12 and
                        // 'b'.
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                    } //while house.Length

                    // check if we have numerical interval
                    house = house.Remove(iNumberStart);

                    // The text left before the number is checked for a hyphen; everything from the
                    // last hyphen on is dropped and the last digit run before it is read as
                    // endNumber. For "12-16" the first pass gives 16, the rest "12-" shrinks to
                    // "12", and MiddleHouseNumber gets (16, 12).
                    if ((house != "") && (house.Contains("-")))
                    {
                        house = house.Remove(house.LastIndexOf('-'));

                        // start from right because number is always behind letter(s)
                        for (i = (house.Length - 1); i >= 0; i--)
                        {
                            // When no digit precedes the hyphen, as in "ap-12", this loop finds
                            // nothing and the first result, 12, stands with its letter.
                            if (IsNumber(house[i]))
                            {
                                //number found, extract
                                iNumberStart = i;
                                for (; ((iNumberStart - 1) >= 0); iNumberStart--)
                                {
                                    if (!(IsNumber(house[iNumberStart - 1])))
                                    {
                                        break;
                                    }
                                } //for i

                                int endNumber = -1;
                                Int32.TryParse(house.Substring(iNumberStart, (i - iNumberStart) + 1), out endNumber);

                                if (endNumber > -1)
                                {
                                    houseNumber = MiddleHouseNumber(houseNumber, endNumber);
                                }
                                // A range keeps no letter, so any letter found after the
                                // right-hand number is cleared.
                                houseLetter = '\0';
                                house = house.Remove(iNumberStart);
                                break;
                            }
                        } //for
                    } //if

                    // Leaves the outer scan after the first digit run found, whether or not a
                    // range was read.
                    break;
                }
            } //for
        } //ParseHouseNumber
        #endregion


        #region isPostBox
        /// <summary>
        /// is the streetName a postbox?
        /// </summary>
        /// <param name="streetName">Street name</param>
        public override bool IsPostbox(string streetName)
        {
            // Checks are case-sensitive substring tests, except the Cyrillic abbreviation "п к ",
            // which counts only at the very start.
            return (streetName.Contains("post-office box") || streetName.Contains("po box") || streetName.Contains("p o box") ||
                    streetName.StartsWith("п к ") || streetName.Contains("пост контейнер"));
        }

        #endregion
    }
}
