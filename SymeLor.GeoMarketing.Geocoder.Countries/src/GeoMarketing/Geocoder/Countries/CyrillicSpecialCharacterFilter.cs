/*
 * Normalizes a string lazily into lowercase words separated by single spaces or hyphens, yielding
 * one character at a time. A state value remembers what came last, so a separator is held back and
 * written only when the next word character arrives. Leading and trailing separators are therefore
 * dropped, and runs of separators collapse into one. For example, "  Hello--World!" yields
 * "hello-world".
 */
using System;
using System.Collections.Generic;
using State = SymeLor.GeoMarketing.Backend.Geocoder.GenericCountryPlugin.State;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    public class CyrillicSpecialCharacterFilter
    {
        #region private fields

        /// <summary>
        /// Replacement text for characters outside the built-in letter and digit ranges. The
        /// reference is stored, not copied, so later changes to the dictionary affect filtering. It
        /// is consulted only for characters that no earlier branch matched.
        /// </summary>
        private Dictionary<char, string> _characters;
        /// <summary>
        /// When true, '/' is written through instead of being handled as a separator.
        /// </summary>
        private bool _keepSlashes;

        #endregion

        public CyrillicSpecialCharacterFilter(Dictionary<char, string> characters) : this(characters, false) { }
        public CyrillicSpecialCharacterFilter(Dictionary<char, string> characters, bool keepSlashes)
	    {
            _characters = characters;
            _keepSlashes = keepSlashes;            
	    }

        /// <summary>
        /// Applies the filter on a string
        /// </summary>
        /// <param name="s">string to apply the filter on</param>
        /// <returns>enumeration of characters that have been passed through the filter</returns>
        public IEnumerable<char> ApplyTo(string s)
        {
            // Start means nothing has been written yet. AfterSpace and AfterDash mean a separator
            // is pending. AfterWord means the last output was word text.
            State state = State.Start;

            foreach (char c in s)
            {
                // 1. Latin and Cyrillic lower letters and digits, kept as they are
                if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || (c >= 'а' && c <= 'я'))
                {
                    // The pending separator is written only here, just before real word text,
                    // which is why a trailing separator never appears.
                    if (state == State.AfterSpace)
                    {
                        yield return ' ';
                    }
                    else if (state == State.AfterDash)
                    {
                        yield return '-';
                    }

                    yield return c;

                    state = State.AfterWord;
                }

                // 2. Convert Latin uppers characters to lowers
                else if (c >= 'A' && c <= 'Z')
                {
                    if (state == State.AfterSpace)
                    {
                        yield return ' ';
                    }
                    else if (state == State.AfterDash)
                    {
                        yield return '-';
                    }

                    // The offset keeps ASCII order, for example 'C' minus 'A' is 2, giving 'c'.
                    yield return (char)((c - 'A') + 'a');

                    state = State.AfterWord;
                }

                // 3. Convert Cyrillic uppers characters to lowers
                else if (c >= 'А' && c <= 'Я')
                {
                    if (state == State.AfterSpace)
                    {
                        yield return ' ';
                    }
                    else if (state == State.AfterDash)
                    {
                        yield return '-';
                    }

                    // This relies on А through Я and а through я being contiguous, parallel
                    // blocks. Cyrillic letters outside them, such as Ё, fall through to the
                    // mapping.
                    yield return (char)((c - 'А') + 'а');

                    state = State.AfterWord;
                }

                // manage hyphen separations
                else if (c == '-')
                {
                    // if at the beginning we ignore it
                    if(state == State.Start)
                    {
                        continue;
                    }

                    // A hyphen replaces any pending space, so "a -b" yields "a-b".
                    state = State.AfterDash;
                }
                else if (_keepSlashes && c == '/')
                {
                    // A pending space is discarded here and never written, so "a /b" yields "a/b".
                    if (state == State.AfterDash)
                    {
                        yield return '-';
                    }

                    yield return '/';

                    state = State.AfterSlash;
                }

                // 4. Replace special characters using the mapping
                else if (_characters.ContainsKey(c))
                {
                    if (state == State.AfterSpace)
                    {
                        yield return ' ';
                    }
                    else if (state == State.AfterDash)
                    {
                        yield return '-';
                    }

                    // An empty mapping writes nothing but still counts as a word, so a following
                    // separator can appear.
                    foreach (char m in this._characters[c])
                    {
                        yield return m;
                    }

                    state = State.AfterWord;
                }
                else
                {
                    // Letters and digits that are not mapped and lie outside the ranges above are
                    // dropped, and the state is left as it was.
                    if (!char.IsLetterOrDigit(c))
                    {
                        switch (state)
                        {
                            case State.Start:
                                continue;
                                
                            case State.AfterWord:
                                break;
                                
                            case State.AfterSpace:
                                continue;
                                
                            case State.AfterDash:
                                continue;

                            case State.AfterSlash:
                                continue;
                                
                            default:
                                continue;
                                
                        }
                        // This point is reached only from AfterWord, because every other state
                        // skips ahead with continue.
                        state = State.AfterSpace;
                    }
                }
            }
        }
    }
}
