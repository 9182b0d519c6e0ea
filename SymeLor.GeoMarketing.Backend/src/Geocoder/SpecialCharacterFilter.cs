/*
 * Lazily lowercases a string into a plain ASCII key: lowercase letters and digits pass, capitals
 * are lowered, and characters in the supplied map are replaced by their text. Runs of other
 * non-letter, non-digit characters become a single space or dash, emitted only once another kept
 * character arrives, so the key never begins or ends with one. Slashes are kept only if the
 * constructor says so. Enumeration drives the work; nothing is done at the call.
 */
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    public class SpecialCharacterFilter
    {
        #region Privat members

        /// <summary>
        /// Looked up only for characters no earlier branch handles, so entries for ASCII letters,
        /// digits or '-' are never used.
        /// </summary>
        private Dictionary<char, string> _characters;
        private bool _keepSlashes;
        #endregion

        #region Konstruktoren

        public SpecialCharacterFilter(Dictionary<char, string> characters) : this(characters, false)
        {
        }

        public SpecialCharacterFilter(Dictionary<char, string> characters, bool keepSlashes)
        {
            _characters = characters;
            _keepSlashes = keepSlashes;
        }
        #endregion

        #region Methoden

        public IEnumerable<char> ApplyTo(string s)
        {
            // Example: "Foo -- Bar!" gives "foo", a pending space, a pending dash that replaces
            // it, then "-bar", and the final '!' is never written, so the result is "foo-bar".
            var state = GenericCountryPlugin.State.Start;
            
            // check all characters individually and keep only the allowed ones                  
            foreach (var originalChar in s)
            {
                // note: uppercase letters are converted to lowercase here!
                if ((originalChar >= 'a' && originalChar <= 'z') || (originalChar >= '0' && originalChar <= '9'))
                {
                    // insert pending blank or dash
                    if (state == GenericCountryPlugin.State.AfterSpace)
                        yield return ' ';
                    else if (state == GenericCountryPlugin.State.AfterDash)
                        yield return '-';

                    yield return originalChar;
                    state = GenericCountryPlugin.State.AfterWord;
                }
                else if (originalChar >= 'A' && originalChar <= 'Z')
                {
                    // insert pending blank or dash
                    if (state == GenericCountryPlugin.State.AfterSpace)
                        yield return ' ';
                    else if (state == GenericCountryPlugin.State.AfterDash)
                        yield return '-';

                    yield return (char)(originalChar - 'A' + 'a');
                    state = GenericCountryPlugin.State.AfterWord;
                }
                else if (originalChar == '-')
                {
                    // At the start a dash is ignored; elsewhere it replaces a pending space and
                    // stays pending through further separators.
                    if (state != GenericCountryPlugin.State.Start) state = GenericCountryPlugin.State.AfterDash;
                }
                else if (_keepSlashes && originalChar == '/')
                {
                    // A pending dash is written before the slash, but a pending space is lost, so
                    // "a /b" gives "a/b".
                    if (state == GenericCountryPlugin.State.AfterDash)
                        yield return '-';

                    yield return '/';
                    state = GenericCountryPlugin.State.AfterSlash;
                }
                else if (_characters.ContainsKey(originalChar))
                {
                    // insert pending blank or dash, as necessary
                    if (state == GenericCountryPlugin.State.AfterSpace)
                        yield return ' ';
                    else if (state == GenericCountryPlugin.State.AfterDash)
                        yield return '-';

                    // replace characters by their mapped text instead of removing them
                    string s2 = _characters[originalChar];
                    // The mapped text is written unchanged and then treated like a word.
                    foreach (var c in s2)
                        yield return c;
                    state = GenericCountryPlugin.State.AfterWord;
                }
                else if (!char.IsLetterOrDigit(originalChar))
                {
                    // Only non-letters and non-digits get here; letters such as 'ü' with no map
                    // entry fall through every branch and vanish, so "Müller" gives "mller".
                    switch (state)
                    {
                        case GenericCountryPlugin.State.Start:
                            break;

                        case GenericCountryPlugin.State.AfterWord:    // non-alphanumeric after a word is a space
                            state = GenericCountryPlugin.State.AfterSpace;
                            break;

                        case GenericCountryPlugin.State.AfterSpace:
                        case GenericCountryPlugin.State.AfterDash:
                        case GenericCountryPlugin.State.AfterSlash:
                            break;  // no change
                    }
                }
            }
        }
        #endregion
    }
}
