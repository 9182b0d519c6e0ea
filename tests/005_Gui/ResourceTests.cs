/*
 * Checks the GUI resources against the code that uses them. One test formats a GuiStrings entry
 * and another loads the pipette cursor bytes. The main test walks up to the solution folder and
 * scans every project's C# files for string table calls with a literal key. It maps each call's
 * receiver to a Tables row and counts the arguments through ArgumentCount. It then reads each
 * key's value from that row's ResourceManager and fails once with the whole list of mismatches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Resources;
using System.Windows.Forms;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// The resources the main window reads while it starts: the string table with its
    /// placeholders, and the pipette cursor GuiManager.Initialize builds first; and every part's
    /// string table values against the calls in the parts' code.
    /// </summary>
    public class ResourceTests
    {
        /// <summary>
        /// Both GuiStrings and the Properties resources are embedded in this assembly, so it is
        /// found through a type it contains.
        /// </summary>
        private static readonly Assembly GuiAssembly = typeof(SymeLor.GeoMarketing.Gui.IntrinsicMenuController).Assembly;

        [Fact]
        public void StringTable_FormatsTheArgumentsItsCallersPass()
        {
            SymeLor.GeoMarketing.Shared.StringTable table = new SymeLor.GeoMarketing.Shared.StringTable("SymeLor.GeoMarketing.Gui.GuiStrings", GuiAssembly);
            // The value must place its first argument; without the placeholder the file name would
            // not appear in the result.
            Assert.Contains("a.rgp", table.Get("Msg_CannotOpenProject", "a.rgp"));
        }

        // the receiver of a call (how the code reads the table) and the table: assembly (whose
        // folder's own bare StringTable.Get reads it) and base name
        private static readonly string[][] Tables =
        {
            new[] { @"GuiManager\.StringTable\.Get|GuiComponentAccessor\.Instance\.StringTable\.Get|GetGuiString|InfoBrowserControl\.GetString", "SymeLor.GeoMarketing.Gui", "GuiStrings" },
            new[] { @"DistrictManager\.StringTable\.Get", "SymeLor.GeoMarketing.DistrictApi", "DistrictApiStrings" },
            new[] { @"EditorManager\.StringTable\.Get", "SymeLor.GeoMarketing.EditorApi", "EditorApiStrings" },
            new[] { @"DataManager\.StringTable\.Get", "SymeLor.GeoMarketing.DataApi", "DataApiStrings" },
            new[] { @"RegioApplication\.StringTable\.Get", "SymeLor.GeoMarketing.Api", "ApiStrings" },
            new[] { @"QuickStartManager\.StringTable\.Get|GetLocalString", "SymeLor.GeoMarketing.QuickStart", "QuickStartStrings" },
            new[] { @"ReportManager\.StringTable\.Get", "SymeLor.GeoMarketing.Reporting", "ReportStrings" },
            new[] { @"Skin\.StringTable\.Get", "SymeLor.GeoMarketing.Skin", "SkinStrings" },
            new[] { @"RouterApi\.StringTable\.Get", "SymeLor.GeoMarketing.RouterApi", "RouterApiStrings" },
            new[] { @"^Strings\.Get", "SymeLor.GeoMarketing.RegioControls", "RcStrings" },
            new[] { @"StringManager\.GetString", "SymeLor.GeoMarketing.Filters", "FilterStrings" },
        };

        /// <summary>
        /// Each value formats only the placeholders every call of its key passes (021 StringTable
        /// formats always: a missing argument throws), shows the arguments where every call passes
        /// some, and a value set as a file dialog's Filter is "text|pattern" pairs.
        /// </summary>
        [Fact]
        public void ResourceValues_AgreeWithTheirCalls()
        {
            // Walks up from the test binary's folder to the one holding the solution file; the
            // source folders are searched beneath it.
            string root = Path.GetDirectoryName(typeof(ResourceTests).Assembly.Location);
            while (!File.Exists(Path.Combine(root, "SymeLor.GeoMarketing.slnx")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            // Built in Tables order, so a row's index into Tables also indexes rms.
            ResourceManager[] rms = Tables.Select(t => new ResourceManager(t[1] + "." + t[2], Assembly.Load(t[1]))).ToArray();
            // Anchors each row's pattern to the end of the receiver, after its start or a dot:
            // "x.GuiManager.StringTable.Get" matches row 0, but "MyGuiManager.StringTable.Get"
            // matches no row.
            Regex[] receivers = Tables.Select(t => new Regex("(^|\\.)(" + t[0] + ")$")).ToArray();
            var calls = new Dictionary<string, List<int>>();
            var filterKeys = new HashSet<string>();
            // Only calls whose first argument is a plain string literal are found; keys held in
            // variables or constants are not checked.
            Regex call = new Regex(@"(?:StringTable\.Get|Strings\.Get|GetString|GetLocalString|GetGuiString)\s*\(\s*""(?<key>[^""]+)""");
            foreach (string file in Directory.GetDirectories(root, "SymeLor.GeoMarketing.*").SelectMany(d => Directory.GetFiles(d, "*.cs", SearchOption.AllDirectories)))
            {
                // folder is the first path segment below root, which is compared with a row's
                // assembly name.
                string code = File.ReadAllText(file), folder = file.Substring(root.Length + 1).Split(Path.DirectorySeparatorChar)[0];
                foreach (Match m in call.Matches(code))
                {
                    int from = m.Index;
                    // Steps back over identifier characters and dots, so recv holds the whole
                    // dotted receiver, such as "GuiManager.StringTable.Get".
                    while (from > 0 && (char.IsLetterOrDigit(code[from - 1]) || code[from - 1] == '_' || code[from - 1] == '.'))
                        from--;
                    string recv = code.Substring(from, code.IndexOf('(', m.Index) - from).TrimEnd();
                    // && binds tighter than ||, so a bare StringTable.Get, or a bare GetString in
                    // InfoBrowserControl.cs, goes to the row whose assembly is the file's own
                    // folder. The first matching row wins, and -1 skips calls that read no known
                    // table.
                    int table = Enumerable.Range(0, Tables.Length).Where(t => receivers[t].IsMatch(recv)
                        || (recv == "StringTable.Get" || recv == "GetString" && file.EndsWith("InfoBrowserControl.cs")) && Tables[t][1] == folder).DefaultIfEmpty(-1).First();
                    if (table < 0)
                        continue;
                    // Prefixing the row index, as in "0:Msg_CannotOpenProject", keeps one key read
                    // from two tables apart.
                    string key = table + ":" + m.Groups["key"].Value;
                    if (!calls.ContainsKey(key))
                        calls[key] = new List<int>();
                    // Every call adds its own count, so the check below judges all callers of a
                    // key together.
                    calls[key].Add(ArgumentCount(code, m.Index + m.Length));
                }
                // Filter keys are taken either from quoted words or from the member named after a
                // class ending in Strings.
                foreach (Match m in Regex.Matches(code, @"\.Filter\s*=([^;]*);"))
                    foreach (Match k in Regex.Matches(m.Groups[1].Value, @"""(\w+)""|\w+Strings\.(\w+)\b"))
                        filterKeys.Add(k.Groups[1].Success ? k.Groups[1].Value : k.Groups[2].Value);
            }
            List<string> faults = new List<string>();
            foreach (var c in calls)
            {
                string key = c.Key.Substring(c.Key.IndexOf(':') + 1), value = rms[int.Parse(c.Key.Split(':')[0])].GetString(key);
                // A key missing from its table is not judged here.
                if (value == null)
                    continue;
                // Escaped braces are removed first, so "{{0}}" is no placeholder; "{1:N0}" counts
                // as index 1.
                MatchCollection holders = Regex.Matches(value.Replace("{{", "").Replace("}}", ""), @"\{(\d+)[^}]*\}");
                // The result is the highest index plus one: "{0} of {2}" needs 3 arguments, and a
                // value with no placeholders needs 0.
                int needed = holders.Cast<Match>().Select(h => int.Parse(h.Groups[1].Value) + 1).DefaultIfEmpty(0).Max();
                // Faults include "Open {0}" called with counts 1/0, where one caller passes too
                // few, and "Done" called with 2, whose arguments never show.
                if (c.Value.Any(n => n < needed) || needed == 0 && c.Value.All(n => n > 0))
                    faults.Add(key + " = \"" + value + "\" called with " + string.Join("/", c.Value) + " arguments");
            }
            // Each table's value for a filter key is formatted with three dummy arguments and
            // assigned; OpenFileDialog rejects a malformed filter with ArgumentException.
            using (OpenFileDialog dialog = new OpenFileDialog())
                foreach (string key in filterKeys)
                    foreach (string value in rms.Select(rm => rm.GetString(key)).Where(v => v != null))
                        try { dialog.Filter = string.Format(value, "x", "x", "x"); }
                        catch (ArgumentException) { faults.Add(key + " = \"" + value + "\" is set as a file dialog filter"); }
            // Keeps a scan that found almost nothing, such as one under a wrong root, from passing
            // with no faults.
            Assert.True(calls.Count > 2000, "string table calls found: " + calls.Count);
            Assert.Empty(faults);
        }

        /// <summary>The arguments a call passes after its key; code[at] follows the key.</summary>
        private static int ArgumentCount(string code, int at)
        {
            int depth = 0, commas = 0, start = at;
            // Stops on the bracket that takes depth below zero, the call's closing parenthesis,
            // leaving at one past it.
            for (; depth >= 0; at++)
            {
                char ch = code[at];
                // String and char literals are skipped over their escapes, so commas and brackets
                // inside them are not counted.
                if (ch == '"' || ch == '\'')
                    while (code[++at] != ch)
                        at += code[at] == '\\' ? 1 : 0;
                else if ("([{".IndexOf(ch) >= 0)
                    depth++;
                else if (")]}".IndexOf(ch) >= 0)
                    depth--;
                else if (ch == ',' && depth == 0)
                    commas++;
            }
            // rest is the text between the key and the closing parenthesis: ", a, b" for Get("K",
            // a, b), counted as 2.
            string rest = code.Substring(start, at - 1 - start);
            // A single array argument stands for its elements: ", new object[] { a, b }" counts 2
            // and ", new object[3]" counts 3.
            Match array = Regex.Match(rest, @"^\s*,\s*new\s+\w+\s*\[\s*(\d*)\s*\]\s*(\{(.*)\})?\s*$", RegexOptions.Singleline);
            if (array.Success)
                return array.Groups[2].Success ? array.Groups[3].Value.Split(',').Count(a => a.Trim().Length > 0) : int.Parse(array.Groups[1].Value);
            // An explicit null counts as no arguments; otherwise each top-level comma is one
            // argument.
            return Regex.IsMatch(rest, @"^\s*,\s*null\s*$") ? 0 : commas;
        }

        [Fact]
        public void PipetteCursor_IsACursor()
        {
            ResourceManager rm = new ResourceManager("SymeLor.GeoMarketing.Gui.Properties.Resources", GuiAssembly);
            // The resource holds raw bytes; loading them as a Cursor and reading a 32-pixel width
            // shows they form a cursor.
            using (Cursor cursor = new Cursor(new MemoryStream((byte[])rm.GetObject("Cursor_Pipette"))))
                Assert.Equal(32, cursor.Size.Width);
        }
    }
}
