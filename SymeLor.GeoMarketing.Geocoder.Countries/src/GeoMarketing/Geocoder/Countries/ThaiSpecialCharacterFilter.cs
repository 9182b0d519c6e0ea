/*
 * Turns a string into a lazily produced lowercase key. ASCII letters, digits and characters in the
 * listed code ranges are kept, and ASCII capitals are lowered. Characters found in the supplied
 * dictionary become their mapped strings, and slashes are kept only if asked for. Every run of
 * other characters collapses into at most one pending space or dash. A pending separator is
 * written only when another kept character follows, so separators at the start or end are dropped.
 * For example, "  Foo -Bar/" without kept slashes yields "foo-bar".
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    public class ThaiSpecialCharacterFilter
    {
        /// <summary>
        /// Replacement strings, checked only for characters that the earlier branches of ApplyTo do
        /// not already handle.
        /// </summary>
        Dictionary<Char, string> _characters;
        bool _keepSlashes;

        public ThaiSpecialCharacterFilter(Dictionary<Char, string> characters)
            : this(characters, false)
        {
        }
        public ThaiSpecialCharacterFilter(Dictionary<Char, string> characters, bool keepSlashes)
        {
            _characters = characters;
            _keepSlashes = keepSlashes;
        }

        /// <summary>
        /// Runs lazily, so nothing happens until the result is enumerated, and the state restarts
        /// on each enumeration. st records what came last and decides which separator, if any,
        /// comes before the next kept character.
        /// </summary>
        public IEnumerable<Char> ApplyTo(string s)
        {
            GenericCountryPlugin.State st = GenericCountryPlugin.State.Start;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];

                if (c >= ('a') && c <= 'z' ||
                    c >= ('0') && c <= '9' ||
                    c >= 3585 && c <= 3630 ||    
                    c >= 3632 && c <= 3642 || 
                    c >= 3648 && c <= 3662 || 
                    c >= 3664 && c <= 3673    
                   )
                {
                    if (st == GenericCountryPlugin.State.AfterSpace)
                    {
                        yield return ' ';
                    }
                    else if (st == GenericCountryPlugin.State.AfterDash)
                    {
                        yield return '-';
                    }
                    yield return c;
                    st = GenericCountryPlugin.State.AfterWord;

                }
                else if (c >= ('A') && c <= 'Z')
                {
                    if (st == GenericCountryPlugin.State.AfterSpace)
                    {
                        yield return ' ';
                    }
                    else if (st == GenericCountryPlugin.State.AfterDash)
                    {
                        yield return '-';
                    }
                    yield return (char)(c - ('A') + ('a'));
                    st = GenericCountryPlugin.State.AfterWord;
                }
                else if (c == '-')
                {
                    // A dash before any output is dropped, and a dash replaces a pending space, so
                    // " -" becomes "-".
                    if (st != GenericCountryPlugin.State.Start)
                    {
                        st = GenericCountryPlugin.State.AfterDash;
                    }
                }
                else if (_keepSlashes && (c == '/'))
                {
                    // A pending space is not written before a slash, but a pending dash is.
                    if (st == GenericCountryPlugin.State.AfterDash)
                    {
                        yield return '-';
                    }
                    yield return '/';
                    st = GenericCountryPlugin.State.AfterSlash;
                }
                else // space, or special character
                {
                    // Even an empty replacement counts as a word, so a separator after it is kept.
                    if (_characters.ContainsKey(c))
                    {
                        if (st == GenericCountryPlugin.State.AfterSpace)
                        {
                            yield return ' ';
                        }
                        else if (st == GenericCountryPlugin.State.AfterDash)
                        {
                            yield return '-';
                        }
                        var tmp = _characters[c];
                        foreach (var sc in tmp)
                        {
                            yield return sc;
                        }
                        st = GenericCountryPlugin.State.AfterWord;
                        continue;
                    }

                    // Letters or digits outside the kept ranges, such as accented letters, vanish
                    // without changing the state, so "aéb" gives "ab".
                    if (!Char.IsLetterOrDigit(c))
                    {
                        // e.g. hypen is no Letter and original content must be kept
                        switch (st)
                        {
                            case GenericCountryPlugin.State.Start:
                                break;
                            case GenericCountryPlugin.State.AfterWord:
                                // Only a preceding word makes a space pending, so whitespace after
                                // a dash or slash adds nothing.
                                st = GenericCountryPlugin.State.AfterSpace;
                                break;
                            case GenericCountryPlugin.State.AfterSpace:
                                break;
                            case GenericCountryPlugin.State.AfterDash:
                                break;
                            case GenericCountryPlugin.State.AfterSlash:
                                break;
                            default:
                                break;
                        }
                    }
                }

            }
        }
    
    }

}
