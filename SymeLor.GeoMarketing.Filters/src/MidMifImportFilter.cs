/*
 * Imports a MIF geometry file and its companion MID attribute file into project layers, one layer
 * per geometry kind met: symbols, lines or regions. The header is parsed first up to DATA
 * (coordinate system check, CHARSET, DELIMITER, TRANSFORM, COLUMNS). AnalyzeSource then scans
 * every object once and records, in a LayerDescription per kind, its file offset, MID record
 * offset, bounding box, Hilbert code and a size estimate. ImportLicensed then creates each layer,
 * sorts the recorded objects and seeks back into both files for each one, writing attributes,
 * index streams and geometry through the Import methods, which also turn PEN, BRUSH and SYMBOL
 * clauses into per-object renderer parameters. All MIF parsing goes through the whitespace
 * tokenizer ReadToken, whose one-token pushback lives in _storedToken.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SymeLor.GeoMarketing.Filters
{
    /// <summary>
    /// Implements IImportFilter for file names only: SupportsStreams is false and both Stream
    /// overloads throw NotSupportedException. CanImport(string), PreviewType, GetBoundingBox and
    /// Import check the MidMifImport feature before touching the file; CanImport then answers
    /// false, and the others throw NotSupportedException.
    /// </summary>
    public class MidMifImportFilter:IImportFilter
    {
        /// <summary>
        /// Built-in symbol shapes for symbol numbers 31 to 67, stored at index number minus 31. The
        /// static constructor fills the array once, and CreateSymbol reads it.
        /// </summary>
        private static SymbolDescription[] _symbols;
        /// <summary>
        /// Hash of each symbol's raw image, parallel to _symbols, so GetInternalSymbol can map an
        /// image back to its symbol number.
        /// </summary>
        private static Byte[][] _symbolHashes;
        /// <summary>
        /// One-token pushback for ReadToken(BinaryReader, bool). UnreadToken stores a token, and
        /// the next such call returns it as stored, without reading or upper-casing. The delimiter
        /// overload of ReadToken never looks at it. Because it is an instance field, every call on
        /// the same filter instance shares it.
        /// </summary>
        private string _storedToken;

        public MidMifImportFilter()
        {
        }

        /// <summary>
        /// Linear search over _symbolHashes with Tools.EqualArrays. It returns the symbol number of
        /// the first match, index plus 31, so a match at index 4 gives 35. When no hash matches it
        /// returns -1. The runtime runs the static constructor, which fills the table, before this
        /// can be called.
        /// </summary>
        internal static int GetInternalSymbol(Byte[] hash)
        {
            for (int i = 0; i < _symbolHashes.Length; i++)
            {
                if (Tools.EqualArrays(_symbolHashes[i], hash))
                {
                    return i + 31;
                }
            }
            return -1;
        }

        /// <summary>
        /// Loads the 37 symbol images SYMBOL_31 through SYMBOL_67 from the embedded MidMifSymbols
        /// resource set, hashes each one for GetInternalSymbol, and sets its variable colour and,
        /// for a few, a hot spot. An exception here, for example a missing resource stream, makes
        /// every later use of the class fail with TypeInitializationException, as for any failing
        /// static constructor.
        /// </summary>
        static MidMifImportFilter()
        {
            int i;
            _symbols = new SymbolDescription[37];
            _symbolHashes = new byte[37][];
            Assembly asm = Assembly.GetExecutingAssembly();
            using (Stream s = asm.GetManifestResourceStream("SymeLor.GeoMarketing.Filters.MidMifSymbols.resources"))
            {
                using (ResourceSet resources = new ResourceSet(s))
                {
                    for (i = 0; i < 37; i++)
                    {
                        // The entry names run from SYMBOL_31 to SYMBOL_67 because i starts at 0.
                        // The array index is always the symbol number minus 31.
                        byte[] tok = (byte[])resources.GetObject("SYMBOL_" + (i + 31));
                        _symbols[i] = SymbolDescription.CreateEmpty();
                        _symbols[i].RawImage = tok;
                        _symbolHashes[i] = Tools.CalcHashcode(tok);
                        // Every symbol starts with a variable colour. The switch then picks that
                        // colour by symbol number, with black for numbers not listed. Only number
                        // 31 turns the variable colour off.
                        _symbols[i].UsesVariableColor = true;
                        switch (i+31)
                        {
                            default:
                                _symbols[i].VariableColor = Color.Black;
                                break;
                            case 31:
                                _symbols[i].UsesVariableColor = false;
                                break;
                            case 32:
                                _symbols[i].VariableColor = Color.FromArgb(255, 115, 0);
                                break;
                            case 33:
                                _symbols[i].VariableColor = Color.FromArgb(191, 17, 11);
                                break;
                            case 34:
                            case 38:
                            case 39:
                            case 40:
                            case 41:
                            case 42:
                            case 43:
                                _symbols[i].VariableColor = Color.FromArgb(251, 15, 12);
                                break;
                            case 35:
                                _symbols[i].VariableColor = Color.FromArgb(255, 255, 0);
                                break;
                            case 36:
                                _symbols[i].VariableColor = Color.FromArgb(107, 186, 32);
                                break;
                            case 37:
                                _symbols[i].VariableColor = Color.FromArgb(41, 64, 154);
                                break;
                            case 44:
                            case 45:
                            case 46:
                            case 53:
                            case 59:
                            case 65:
                            case 66:
                                _symbols[i].VariableColor = Color.Red;
                                break;
                            // Numbers 47, 48, 54 and 67 are the only ones that also get a hot
                            // spot. CreateSymbol halves the size of exactly these four numbers.
                            case 47:
                                _symbols[i].VariableColor = Color.Red;
                                _symbols[i].HotSpot = new PointF(100f, 0f);
                                break;
                            case 48:
                                _symbols[i].VariableColor = Color.Red;
                                _symbols[i].HotSpot = new PointF(0f, 100f);
                                break;
                            case 49:
                            case 50:
                                _symbols[i].VariableColor = Color.FromArgb(255, 102, 0);
                                break;
                            case 51:
                                _symbols[i].VariableColor = Color.FromArgb(10, 80, 161);
                                break;
                            case 52:
                                _symbols[i].VariableColor = Color.FromArgb(46, 176, 208);
                                break;
                            case 54:
                            case 67:
                                _symbols[i].VariableColor = Color.Red;
                                _symbols[i].HotSpot = new PointF(50f, 100f);
                                break;
                        }
                    }
                }
            }
        }

        #region IImportFilter Member

        /// <summary>
        /// Only the .mif half of the pair is offered. The .mid file is found from it by name, as in
        /// GetTouchedFiles.
        /// </summary>
        public string FileFilter
        {
            get { return "*.mif"; }
        }

        public string Name
        {
            get { return StringManager.GetString("Filter_MidMif"); }
        }

        /// <summary>
        /// Returns false, so callers must use the file-name overloads; the Stream overloads below
        /// throw NotSupportedException.
        /// </summary>
        public bool SupportsStreams
        {
            get { return false; }
        }

        public bool CanImport(Stream stream)
        {
            throw new NotSupportedException();
        }

        public ILayer[] Import(IBackend backend, IProject project, Stream stream, 
            Progress outerProgress, IProjectFolder targetFolder)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Cheap sniff of the header. The file must start with VERSION, and any COORDSYS must be
        /// "Earth Projection 1". Returns true once DATA is reached, and false when the file ends
        /// first (ReadToken yields "" at end of stream). The header's bytes are read as Latin-1
        /// characters, as in PreviewType: its column names are in the code page CHARSET names.
        /// </summary>
        public bool CanImport(string filename)
        {
            // Without the MidMifImport feature the file is refused without being opened.
            if (!FeatureManager.SupportsFeature("MidMifImport")) return false;
            return CanImportLicensed(filename);
        }

        /// <summary>
        /// The extension test upper-cases with the invariant culture, so .mif, .MIF and .Mif all
        /// pass. The finally block closes the reader on every return path, including the early
        /// false returns inside the loop.
        /// </summary>
        private bool CanImportLicensed(string filename)
        {
            if (!filename.ToUpper(CultureInfo.InvariantCulture).EndsWith(".MIF")) return false;
            BinaryReader sr = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read), Encoding.GetEncoding(28591));
            try
            {
                // The very first token must be VERSION. Anything else is rejected at once,
                // including an empty file, where ReadToken yields "".
                string token = ReadToken(sr, true);
                if (!token.Equals("VERSION")) return false;
                do
                {
                    token = ReadToken(sr, true);
                    if (token.Equals("COORDSYS"))
                    {
                        token = ReadToken(sr, true);
                        if (!token.Equals("EARTH")) return false;
                        token = ReadToken(sr, true);
                        if (!token.Equals("PROJECTION")) return false;
                        // The projection number is read without upper-casing and cut at the first
                        // comma, so a token such as "1," becomes "1". Any other number, such as
                        // "8,", rejects the file. A file without any COORDSYS clause is accepted.
                        token = ReadToken(sr, false);
                        if (token.IndexOf(",") >= 0) token = token.Substring(0, token.IndexOf(","));
                        if (!token.Equals("1")) return false;
                    }
                    // An empty token means the stream ended before DATA was found.
                    if (token.Equals("")) return false;
                }while(!token.Equals("DATA"));
                return true;
            }
            finally
            {
                sr.Close();
            }
        }

        /// <summary>
        /// Guesses the layer type only from the first object keyword after DATA. POINT and
        /// MULTIPOINT give Symbol, LINE and PLINE give Line, REGION and RECT give Region. Any other
        /// first keyword, such as NONE or TEXT, a file without DATA, or any exception while reading
        /// gives (LayerType)(-1). Later objects of other kinds are not looked at, although Import
        /// builds a layer for every kind it meets.
        /// </summary>
        public LayerType PreviewType(string filename)
        {
            if (!FeatureManager.SupportsFeature("MidMifImport")) throw new NotSupportedException();
            BinaryReader sr = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read), Encoding.GetEncoding(28591));
            string token;
            LayerType lt;
            try
            {
                token = ReadToken(sr, true);
                while (!token.Equals("DATA") && !token.Equals("")) token = ReadToken(sr, true);
                // When DATA was never found, the loop stopped on "" at the end of the stream. This
                // read then returns "" too, which falls to the default case.
                token = ReadToken(sr, true);
                switch (token)
                {
                    case "POINT":
                    case "MULTIPOINT":
                        lt = LayerType.Symbol;
                        break;
                    case "LINE":
                    case "PLINE":
                        lt = LayerType.Line;
                        break;
                    case "REGION":
                    case "RECT":
                        lt = LayerType.Region;
                        break;
                    default:
                        lt = (LayerType)(-1);
                        break;
                }
            }
            catch { lt = (LayerType)(-1); }
            finally
            {
                sr.Close();
            }
            return lt;
        }

        public bool PreviewSegmented(string filename)
        {
            // MIFs are not segmented
            return false;
        }

        /// <summary>
        /// Swaps the last three characters for "mid", so "roads.mif" is checked as "roads.mid". The
        /// pair counts as incomplete only when that file is missing. Import still runs without it:
        /// every MID offset stays -1, and no attribute values are read.
        /// </summary>
        public bool IsIncomplete(string filename)
        {
            FileInfo fi = new FileInfo(filename.Substring(0, filename.Length - 3) + "mid");
            return !fi.Exists;
        }

        public string GetName(string filename)
        {
            return Path.GetFileNameWithoutExtension(filename);
        }

        /// <summary>
        /// No metadata preview is offered; the result is always a new empty dictionary.
        /// </summary>
        public IDictionary<string, string> GetMetadataPreview(string filename)
        {
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Reads the BOUNDS clause that follows an Earth Projection 1 COORDSYS and returns its
        /// first four numbers, each multiplied by 1,000,000 and rounded. Neither the TRANSFORM
        /// values nor the range checks of TransformPoint are applied. An empty box is returned when
        /// the COORDSYS is another projection, when COLUMNS or DATA comes before BOUNDS, or when
        /// the stream ends. Unlike CanImport and PreviewType, this reader decodes with
        /// Encoding.Default instead of code page 28591.
        /// </summary>
        public BoundingBox GetBoundingBox(string filename)
        {
            if (!FeatureManager.SupportsFeature("MidMifImport")) throw new NotSupportedException();
            BinaryReader sr = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read), Encoding.Default);
            try
            {
                bool projFound = false;
                string token = null;
                do
                {
                    token = ReadToken(sr, true);
                    if (token.Equals("COORDSYS"))
                    {
                        token = ReadToken(sr, true);
                        if (!token.Equals("EARTH")) return BoundingBox.CreateEmptyBoundingBox();
                        token = ReadToken(sr, true);
                        if (!token.Equals("PROJECTION")) return BoundingBox.CreateEmptyBoundingBox();
                        token = ReadToken(sr, false);
                        if (token.IndexOf(",") >= 0) token = token.Substring(0, token.IndexOf(","));
                        if (!token.Equals("1")) return BoundingBox.CreateEmptyBoundingBox();
                        // Setting the flag without leaving the loop lets a later COORDSYS be
                        // checked as well; each one must also be Earth Projection 1, or the result
                        // is empty.
                        projFound = true;
                        // maybe multiple coordsys are used,  so do not end here... (autobahnkm1958)
                    }
                    else
                    {
                        if (token.Equals("COLUMNS") || token.Equals("DATA"))
                        { 
                            // sometimes the transform line is completely missing!
                            return BoundingBox.CreateEmptyBoundingBox();
                        }
                        // BOUNDS counts only after a matching projection. StartsWith also accepts
                        // the keyword when it is glued to its opening parenthesis.
                        if(projFound && token.StartsWith("BOUNDS"))
                        {
                            // Drops the keyword and joins the following tokens, separated by
                            // spaces, until a ')' follows index fb. With separate tokens BOUNDS
                            // (-180, -90) (180, 90), the text first grows to " (-180, -90)". fb
                            // then becomes 11, the index of that ')', so the loop goes on until
                            // "90)" supplies a ')' after it, and both coordinate pairs are
                            // collected.
                            token = token.Substring(6);
                            int fb = token.IndexOf('(');
                            while(fb < 0 || token.IndexOf(')', fb + 1) < 0)
                            {
                                string next = ReadToken(sr, true);
                                // At the end of the stream the tokenizer returns only empty strings.
                                if (next.Equals("")) return BoundingBox.CreateEmptyBoundingBox();
                                token = token + " " + next;
                                if (fb < 0) fb = token.IndexOf(')');
                            }
                            // Splitting on commas, spaces and both parentheses leaves empty
                            // entries: the example above starts with two empty strings before
                            // "-180". The backward loop removes every empty entry, so parts ends
                            // as -180, -90, 180, 90.
                            string[] parts = token.Split(new char[] { ',', ' ', '(', ')' });
                            // Walking backwards keeps the indices still to be visited valid while
                            // entries are cut out, so runs of several empty entries are all
                            // removed.
                            for (int i = parts.Length - 1; i >= 0; i--)
                            {
                                if (parts[i].Equals(string.Empty))
                                {
                                    string[] _parts = new string[parts.Length - 1];
                                    Array.Copy(parts, 0, _parts, 0, i);
                                    Array.Copy(parts, i + 1, _parts, i, _parts.Length - i);
                                    parts = _parts;
                                }
                            }
                            // never mind that this value specifies the whole metadata bounding box
                            // and not only the objects box, become BOUNDS always exists
                            int[] oldBBox = new int[4];
                            // Degrees are stored as integer millionths, the same scale
                            // TransformPoint uses, so -180 becomes -180000000. The four numbers go
                            // to the BoundingBox constructor in file order.
                            for (int i = 0; i < 4; i++)
                            {
                                oldBBox[i] = (int)Math.Round(
                                    double.Parse(
                                        parts[i],
                                        CultureInfo.InvariantCulture)
                                    * 1000000d);
                            }
                            return new BoundingBox(oldBBox[0], oldBBox[1], oldBBox[2], oldBBox[3]);
                        }
                    }   
                } while (!token.Equals(""));
                return BoundingBox.CreateEmptyBoundingBox();
            }
            finally
            {
                sr.Close();
            }
        }
        #endregion

        /// <summary>
        /// Scans the header up to DATA for a CHARSET clause and maps its name to an Encoding. The
        /// header is read with Encoding.Default here, and the keywords compared are ASCII. Without
        /// a CHARSET clause, and for NEUTRAL, ANSI or any name not listed, the result is
        /// Encoding.Default. ImportLicensed reads both the MIF and the MID with the encoding
        /// returned.
        /// </summary>
        private Encoding GetStringEncoding(string filename)
        {
            BinaryReader sr = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read), Encoding.Default);
            try
            {
                string token = " ";
                while (!token.Equals("") && !token.Equals("DATA"))
                {
                    token = ReadToken(sr, true);
                    if (token == null) return Encoding.Default;
                    if (token.Equals("CHARSET"))
                    {
                        string charSet = ReadToken(sr, true);
                        // The name is quoted in the file, and ReadToken keeps the quotes in the
                        // token. After upper-casing and this Replace, "WindowsLatin1" becomes
                        // WINDOWSLATIN1.
                        charSet = charSet.Replace("\"", "");
                        // CODEPAGE followed by digits selects that code page directly, so
                        // CODEPAGE1252 gives code page 1252. A number that does not parse, or a
                        // code page the runtime cannot provide, falls back to Encoding.Default
                        // through the catch.
                        if (charSet.StartsWith("CODEPAGE"))
                        {
                            try
                            {
                                int codepage = int.Parse(charSet.Substring(8));
                                return Encoding.GetEncoding(codepage);
                            }
                            catch { return Encoding.Default; }
                        }
                        // Several names share a target: WINDOWSTURKISH and WINDOWSLATIN5 both give
                        // Windows-1254, and each Latin alias shares its case with the ISO or
                        // Windows page listed next to it. An exception from GetEncoding in this
                        // switch is not caught and comes out of ImportLicensed before any layer
                        // exists.
                        switch (charSet)
                        {
                            case "WINDOWSLATIN1":
                                return Encoding.GetEncoding("Windows-1252");
                            case "WINDOWSLATIN2":
                                return Encoding.GetEncoding("Windows-1250");
                            case "WINDOWSARABIC":
                                return Encoding.GetEncoding("Windows-1256");
                            case "WINDOWSCYRILLIC":
                                return Encoding.GetEncoding("Windows-1251");
                            case "WINDOWSGREEK":
                                return Encoding.GetEncoding("Windows-1253");
                            case "WINDOWSHEBREW":
                                return Encoding.GetEncoding("Windows-1255");
                            case "WINDOWSTURKISH":
                                return Encoding.GetEncoding("Windows-1254");
                            case "WINDOWSLATIN3":
                            case "ISO8859_3":
                                return Encoding.GetEncoding("ISO-8859-3");
                            case "WINDOWSLATIN4":
                            case "WINDOWSBALTICRIM":
                            case "WINDOWSLATIN7":
                                return Encoding.GetEncoding("windows-1257");
                            case "WINDOWSLATIN5":
                                return Encoding.GetEncoding("windows-1254");
                            case "WINDOWSLATIN6":
                            case "ISO8859_10":
                                return Encoding.GetEncoding("ISO-8859-10");
                            case "WINDOWSLATIN8":
                            case "ISO8859_14":
                                return Encoding.GetEncoding("ISO-8859-14");
                            case "WINDOWSLATIN9":
                            case "ISO8859_15":
                                return Encoding.GetEncoding("ISO-8859-15");
                            case "WINDOWSTRADCHINESE":
                                return Encoding.GetEncoding("big5");
                            case "WINDOWSSIMPCHINESE":
                                return Encoding.GetEncoding("gb2312");
                            case "WINDOWSJAPANESE":
                                return Encoding.GetEncoding("shift_jis");
                            case "WINDOWSKOREAN":
                                return Encoding.GetEncoding("ks_c_5601-1987");
                            case "WINDOWSVIETNAMESE":
                                return Encoding.GetEncoding("Windows-1258");
                            case "WINDOWSTHAI":
                                return Encoding.GetEncoding("Windows-874");
                            case "ISO8859_1":
                                return Encoding.GetEncoding("ISO-8859-1");
                            case "ISO8859_2":
                                return Encoding.GetEncoding("ISO-8859-2");
                            case "ISO8859_4":
                                return Encoding.GetEncoding("ISO-8859-4");
                            case "ISO8859_5":
                                return Encoding.GetEncoding("ISO-8859-5");
                            case "ISO8859_6":
                                return Encoding.GetEncoding("ISO-8859-6");
                            case "ISO8859_7":
                                return Encoding.GetEncoding("ISO-8859-7");
                            case "ISO8859_8":
                                return Encoding.GetEncoding("ISO-8859-8");
                            case "ISO8859_9":
                                return Encoding.GetEncoding("ISO-8859-9");
                            case "ISO8859_11":
                                return Encoding.GetEncoding("ISO-8859-11");
                            case "ISO8859_12":
                                return Encoding.GetEncoding("ISO-8859-12");
                            case "ISO8859_13":
                                return Encoding.GetEncoding("ISO-8859-13");
                            case "MACROMAN":
                                return Encoding.GetEncoding("Macintosh");
                            case "NEUTRAL":
                            case "ANSI":
                            default:
                                return Encoding.Default;
                        }
                    }
                }
                return Encoding.Default;
            }
            finally
            {
                sr.Close();
            }
        }

        /// <summary>
        /// Checks the MidMifImport feature; all the work happens in ImportLicensed.
        /// </summary>
        public ILayer[] Import(IBackend backend, IProject project, string filename, 
            Progress outerProgress, IProjectFolder targetFolder)
        {
            if (!FeatureManager.SupportsFeature("MidMifImport")) throw new NotSupportedException();
            return ImportLicensed(backend, project, filename, outerProgress, targetFolder);
        }

        /// <summary>
        /// Makes two passes over the MIF. The header loop and AnalyzeSource build one
        /// LayerDescription per geometry kind; then each layer is created and filled by seeking
        /// back to every recorded object. The outer finally closes the MIF reader, and the inner
        /// finally closes the MID reader when that file exists. On any exception, each layer
        /// created so far is deleted from the project before the exception is rethrown, so a failed
        /// or cancelled import leaves no partial layers.
        /// </summary>
        private ILayer[] ImportLicensed(IBackend backend, IProject project, string filename, Progress outerProgress, IProjectFolder targetFolder)
        {
            string name = GetName(filename);
            // The encoding comes from CHARSET, found by a separate read of the file before this
            // reader is opened. The MID file is read with the same encoding.
            Encoding encoding = GetStringEncoding(filename);
            BinaryReader sr = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read), encoding);
                        Progress p;
            // The analysis progress runs from 0 to 1000, driven by the byte position in
            // AnalyzeSource. It becomes a child of outerProgress when one is given.
            if (outerProgress == null)
                p = new Progress("Progress_AnalyzeTemplate",
                    0, 1000, 0, false);
            else
                p = outerProgress.CreateChild("Progress_AnalyzeTemplate",
                    0, 1000, false);
            p.SetFormatArgs(name);
            p.IsLast = false;
            // pp is replaced by a new progress for each layer below; the outer finally resets
            // whichever progress is current at that point.
            EventProgressParam pp = backend.CreateProgress(p);
            pp.FireStart();
            // Analyse source file
            Dictionary<LayerType, LayerDescription> layerTable = new Dictionary<LayerType, LayerDescription>();
            try
            {
                // The delimiter is a tab until a DELIMITER clause says otherwise. The transform
                // starts as the identity, scales 1 and offsets 0, and TransformPoint applies it as
                // x * t[0] + t[2] and y * t[1] + t[3].
                char delimiter = '\t';
                double[] transform = { 1, 1, 0, 0 };
                ColumnDescription[] cols = new ColumnDescription[] { };
                string tok;
                // The header loop reads tokens until DATA; any token not handled below is read and
                // ignored.
                do
                {
                    tok = ReadToken(sr, true);
                    // A COORDSYS other than Earth Projection 1 aborts the import with a
                    // FormatException, where CanImport would only answer false.
                    if (tok.Equals("COORDSYS"))
                    {
                        tok = ReadToken(sr, true);
                        if (!tok.Equals("EARTH")) throw new FormatException("Err_TemplateFormat");
                        tok = ReadToken(sr, true);
                        if (!tok.Equals("PROJECTION")) throw new FormatException("Err_TemplateFormat");
                        tok = ReadToken(sr, false);
                        if (tok.IndexOf(",") >= 0) tok = tok.Substring(0, tok.IndexOf(","));
                        if (!tok.Equals("1")) throw new FormatException("Err_TemplateFormat");
                    }
                    else if (tok.Equals("CHARSET"))
                        ReadToken(sr, false); // already have encoding here!
                    else if (tok.Equals("DELIMITER"))
                    {
                        // The delimiter token keeps its quotes and case, so tok[1] is the
                        // character after the opening quote: Delimiter "," gives ','. A token of
                        // one character or less keeps the tab.
                        tok = ReadToken(sr, false);
                        if (tok.Length > 1) delimiter = tok[1];
                    }
                    else if (tok.Equals("TRANSFORM"))
                    {
                        // The four TRANSFORM values come from one token, split at commas.
                        // "2,2,100,0" gives x and y scales of 2 and offsets 100 and 0, so x = 5
                        // becomes 5 * 2 + 100 = 110.
                        tok = ReadToken(sr, false).Trim();
                        for (int i = 0; i < 4; )
                        {
                            string[] parts = tok.Split(',');
                            foreach (string part in parts)
                                transform[i++] = double.Parse(part.Trim(), CultureInfo.InvariantCulture);
                        }
                        // A zero scale is replaced by 1, so a zero in the file cannot collapse
                        // every coordinate onto its offset.
                        if (transform[0] == 0) transform[0] = 1;
                        if (transform[1] == 0) transform[1] = 1;
                    }
                    else if (tok.Equals("COLUMNS"))
                    {
                        // Each column is a name, kept as written, followed by an upper-cased type.
                        // ReadCount limits the column count by the bytes left in the file.
                        int colCount = ReadCount(sr);
                        cols = new ColumnDescription[colCount];
                        for (int i = 0; i < colCount; i++)
                        {
                            cols[i].name = ReadToken(sr, false);
                            string colType = ReadToken(sr, true);
                            switch (colType)
                            {
                                default:
                                    // Types with parameters, such as CHAR(20) or DECIMAL(12,2),
                                    // are gathered up to their ')' even when written with a space,
                                    // so "CHAR" and "(20)" become "CHAR(20)". The split then
                                    // yields the type name and its numbers: CHAR(20) gives "CHAR"
                                    // and "20".
                                    colType = ReadToParenthesis(sr, colType, false);
                                    // it is a char type of undefined length
                                    string[] parts = colType.Split(',', ')', '(');
                                    // DECIMAL(w,d) with d = 0 and w below 10 fits an integer
                                    // column, as in DECIMAL(8,0). DECIMAL(12,0) becomes floating
                                    // point with 0 decimals. Any d above 0, as in DECIMAL(12,2),
                                    // gives floating point with d decimals.
                                    if (parts[0].Equals("DECIMAL"))
                                    {
                                        int decimals = int.Parse(parts[2]);
                                        if (decimals == 0)
                                        {
                                            int length = int.Parse(parts[1]);
                                            if (length < 10)
                                                cols[i].type = ColumnType.integer;
                                            else
                                            {
                                                cols[i].type = ColumnType.floatingPoint;
                                                cols[i].decimals = 0;
                                            }
                                        }
                                        else
                                        {
                                            cols[i].type = ColumnType.floatingPoint;
                                            cols[i].decimals = decimals;
                                        }
                                    }
                                    else
                                    {
                                        // Any other type in this branch becomes a text column
                                        // whose length is its first number.
                                        cols[i].type = ColumnType.text;
                                        cols[i].length = int.Parse(parts[1]);
                                    }
                                    break;
                                // Fixed-size types take no parameters, and length and decimals
                                // keep their default of 0.
                                case "SMALLINT":
                                case "INTEGER":
                                    // it is an long value with fixed length
                                    cols[i].type = ColumnType.integer;
                                    break;
                                case "FLOAT":
                                    cols[i].type = ColumnType.floatingPoint;
                                    break;
                                case "DATE":
                                    cols[i].type = ColumnType.text;
                                    // strings are always longer than time
                                    cols[i].length = 32;
                                    break;
                                case "LOGICAL":
                                    cols[i].type = ColumnType.text;
                                    // strings are always longer than logical values
                                    // write "TRUE" instead of true
                                    cols[i].length = 5;
                                    break;
                            }
                        }
                    }
                    // An empty token means the file ended before DATA, which is a format error
                    // here.
                    if (tok.Equals("")) throw new FormatException("Err_TemplateFormat");
                }while(!tok.Equals("DATA"));
                // The MID name replaces only the last character, so "roads.mif" becomes
                // "roads.mid". When no such file exists, midSR stays null and the objects get no
                // attribute values.
                string midFileName = filename.Substring(0, filename.Length - 1) + "d";
                BinaryReader midSR = File.Exists(midFileName) 
                    ? new BinaryReader(new FileStream(midFileName, FileMode.Open, FileAccess.Read), encoding) 
                    : null;
                try
                {
                    // AnalyzeSource leaves the MIF reader at the end of the file; every later read
                    // first seeks to a recorded offset.
                    AnalyzeSource(sr, midSR, cols, delimiter, layerTable, pp, transform);
                    int pCnt = 0;
                    foreach (KeyValuePair<LayerType, LayerDescription> layerPair in layerTable)
                    {
                        pCnt++;
                        LayerType lt = layerPair.Key;
                        LayerDescription ld = layerPair.Value;
                        string title;
                        // With more than one geometry kind, each layer title gets a running
                        // number, such as "roads (1)" and "roads (2)". A single layer keeps the
                        // plain name.
                        if (layerTable.Count != 1)
                            title = name + " (" + pCnt + ")";
                        else
                            title = name;
                        // The analysis progress is reset, and each layer starts its own progress
                        // that runs up to its object count, ld.NextKey.
                        pp.FireReset();
                        if (outerProgress == null)
                            p = new Progress("Progress_Import",
                                0, ld.NextKey, 0, false);
                        else
                            p = outerProgress.CreateChild("Progress_Import",
                                0, ld.NextKey, false);
                        p.SetFormatArgs(title);
                        pp = backend.CreateProgress(p);
                        pp.FireStart();
                        // Sorting sets the order in which objects are written, and so each
                        // object's write index. ObjectIndex still carries the key given during
                        // analysis; it selects the object's MID offset and its slot in the
                        // key-ordered streams.
                        ld.ImportRefs.Sort();
                        // The layer is created only now, when NextKey and GeoDataSize are known
                        // for its allocation hint.
                        ld.CreateLayer(project, lt, title, cols, targetFolder);
                        // The objects are written in their own transaction with undo off.
                        // ObjectCount is set up front from the number of recorded objects.
                        ld.Layer.StartTransaction("");
                        try
                        {
                            ld.Layer.WriteLock();
                            project.DeactivateUndoForCurrentTransaction();
                            ld.Layer.ObjectCount = ld.ImportRefs.Count;
                            for (int ob = 0; ob < ld.ImportRefs.Count; ob++)
                            {
                                ImportObjectDescription objDescr = ld.ImportRefs[ob];
                                pp.FireStep(ld.NextIndex);
                                if (pp.Cancelled) throw new TransactionCancelledException();
                                // Seeks the MIF back to the object's start; ReadToken skips any
                                // whitespace before the keyword. The pushback slot is empty here,
                                // because each UnreadToken is taken by the next ReadCount.
                                sr.BaseStream.Position = objDescr.TemplateOffset;
                                // Column values are appended to each column stream in write order,
                                // so they line up with the write indices. An offset of -1, meaning
                                // no MID file, skips them.
                                if (ld.MidOffsets[objDescr.ObjectIndex] >= 0)
                                {
                                    midSR.BaseStream.Position = ld.MidOffsets[objDescr.ObjectIndex];
                                    ImportData(ld, cols, midSR, delimiter);
                                }
                                // prepare for a -> a.geodata.write
                                objDescr.RgpOffset = ld.GeoDataWriter.BaseStream.Position;
                                // Stores the entry back into the list so that the geo index built
                                // in Done sees this object's geometry offset.
                                ld.ImportRefs[ob] = objDescr;
                                // object records in import order
                                int index = ld.NextIndex++;
                                // The geo pointer and object key streams are appended in write
                                // order: entry n holds the geometry offset and the key of the n-th
                                // object written.
                                ld.GeoPointerWriter.Write(objDescr.RgpOffset);
                                ld.ObjectKeyWriter.Write(objDescr.ObjectIndex);
                                // sorting arrays in key order
                                ld.KeyIndexWriter.BaseStream.Position = 4 * objDescr.ObjectIndex;
                                ld.KeyIndexWriter.Write(index);
                                ld.SortOrderWriter.BaseStream.Position = 4 * objDescr.ObjectIndex;
                                ld.SortOrderWriter.Write(index);
                                // sortindex must not change!
                                ld.SortIndexWriter.Write(objDescr.ObjectIndex);
                                // Each object gets an 8-byte zero map anchor.
                                ld.MapAnchorsWriter.Write((long)0);
                                // Reads again the keyword found at TemplateOffset. Kinds passed to
                                // AnalyzeEmpty never reach this switch, because they have no entry
                                // in any layer.
                                tok = ReadToken(sr, true);
                                switch (tok)
                                {
                                    case "POINT":
                                        ImportPoint(ld, sr, objDescr, transform);
                                        break;
                                    case "LINE":
                                        ImportLine(ld, sr, objDescr, transform);
                                        break;
                                    case "PLINE":
                                        ImportPline(ld, sr, objDescr, transform);
                                        break;
                                    case "REGION":
                                        ImportRegion(ld, sr, objDescr, transform);
                                        break;
                                    case "RECT":
                                        ImportRectangle(ld, sr, objDescr, transform);
                                        break;
                                    case "MULTIPOINT":
                                        ImportMultipoint(ld, sr, objDescr, transform);
                                        break;
                                }
                            }
                            // Done closes every stream of the layer and builds its geo index. The
                            // finally commits the transaction even when the loop throws, before
                            // the outer catch deletes the layer.
                            ld.Done();
                        }
                        finally
                        {
                            ld.Layer.CommitTransaction();
                        }
                    }
                    // ensure positions of column values
                    ILayer[] result = new ILayer[layerTable.Count];
                    int laCount = 0;
                    // The second pass over all layers runs once every layer is written. It
                    // switches statistics back on, sets REFERENCE_FIXING_ACTIVE on the default
                    // renderer, then saves each layer and collects it for the result.
                    foreach (LayerDescription ld in layerTable.Values)
                    {
                        ld.Layer.StartTransaction("");
                        try
                        {
                            ld.Layer.WriteLock();
                            project.DeactivateUndoForCurrentTransaction();
                            for (int i = 0; i < ld.Layer.ColumnCount; i++)
                            {
                                ld.Layer.GetColumn(i).StatCalculationActive = true;
                                ld.Layer.GetColumn(i).StatCalculationActive = true;
                            }
                            ld.DefaultRenderer.SetParameter("REFERENCE_FIXING_ACTIVE", true);
                            // When CreateLayer chose a text column as the ID column, that column
                            // becomes the only default quick info line, shown as its name, a colon
                            // and the value, and the only label column.
                            IColumn idColumn = ld.Layer.IDColumn;
                            if (idColumn != null)
                            {
                                QuickinfoLine[] quickinfo = new QuickinfoLine[1];
                                quickinfo[0].ColumnID = idColumn.ColumnID;
                                quickinfo[0].Prefix = idColumn.Name + ": ";
                                quickinfo[0].Suffix = null;
                                ld.Layer.DefaultQuickinfo = quickinfo;
                                ld.Layer.DefaultLabelRenderer.SetParameter("COLUMNS",
                                    new object[] { new int[] { idColumn.ColumnID } });
                            }
                            ld.Layer.AutoFillMetadata();
                        }
                        finally
                        {
                            ld.Layer.CommitTransaction();
                        }
                        ld.Layer.Save();
                        result[laCount++] = ld.Layer;
                    }
                    return result;
                }
                finally
                {
                    if (midSR != null) midSR.Close();
                }
            }
            catch
            {
                // Deletes each layer created so far, including one that was only partly written,
                // then rethrows the exception. Descriptions whose layer was never created are
                // skipped.
                foreach (LayerDescription ld in layerTable.Values)
                    if(ld.Layer != null)
                        project.DeleteMember(ld.Layer.Key);
                throw;
            }
            finally
            {
                sr.Close();
                // remove finish progress -> layer is loaded afterwards in frontend
                // reseting the progress here too early, results in desynchronisation of GUI
                // progress fire -> 1. fire dialog is already closing but 2. is first handled now
                // so that the progress bar freezes afterwards
                pp.Progress.IsLast = true;
                pp.FireReset();
            }
        }
		
        /// <summary>
        /// Makes one pass over the object part of the MIF. Each outer iteration takes one MID
        /// record and then searches for the next object keyword, so the n-th object in the file, of
        /// whatever kind, is paired with the n-th MID record. Tokens that are not object keywords,
        /// such as style clauses and their values, are skipped. TemplateOffset is refreshed before
        /// every token, so it ends up just before the keyword. At the end of the stream one last
        /// iteration takes an empty MID read and stops on the empty token.
        /// </summary>
        private void AnalyzeSource(BinaryReader mifReader, BinaryReader midReader, 
            ColumnDescription[] cols, char delimiter, Dictionary<LayerType, LayerDescription> layerTable,
            EventProgressParam pp, double[] transform)
        {
            // Read file
            string token = null;
            do
            {
                // Progress is the fraction of the file read, scaled to 0..1000, so byte 5000 of
                // 20000 reports 250. Position is a long, so 1000 times the position does not
                // overflow for large files.
                pp.FireStep((int)(1000 * mifReader.BaseStream.Position / mifReader.BaseStream.Length));
                if (pp.Cancelled) throw new TransactionCancelledException();
                ImportObjectDescription currentObject = new ImportObjectDescription();
                // The MID offset is taken before the record is skipped, so it points at the start
                // of this object's record. Without a MID file it is -1.
                long currentMidOffset = 0;
                if (midReader != null)
                {
                    currentMidOffset = midReader.BaseStream.Position;
                    SkipRecord(midReader, cols, delimiter);
                }
                else
                    currentMidOffset = -1;
                bool abort = false;
                while (!abort)
                {
                    currentObject.TemplateOffset = mifReader.BaseStream.Position;
                    token = ReadToken(mifReader, true);
                    // At the end of the stream this leaves the inner loop, and the outer condition
                    // sees the same empty token and ends.
                    if (token.Equals("")) break;
                    switch (token)
                    {
                        // An object without geometry, or of a kind not imported: it takes its
                        // attribute record but gets no key and lands in no layer.
                        case "NONE":
                        case "ARC":
                        case "ELLIPSE":
                        case "ROUNDRECT":
                        case "TEXT":
                            AnalyzeEmpty(layerTable, mifReader, currentObject, currentMidOffset, transform);
                            abort = true;
                            break;
                        case "POINT":
                            AnalyzePoint(layerTable, mifReader, currentObject, currentMidOffset, transform);
                            abort = true;
                            break;
                        case "LINE":
                            AnalyzeLine(layerTable, mifReader, currentObject, currentMidOffset, transform);
                            abort = true;
                            break;
                        case "PLINE":
                            AnalyzePline(layerTable, mifReader, currentObject, currentMidOffset, transform);
                            abort = true;
                            break;
                        case "REGION":
                            AnalyzeRegion(layerTable, mifReader, currentObject, currentMidOffset, transform);
                            abort = true;
                            break;
                        case "RECT":
                            AnalyzeRectangle(layerTable, mifReader, currentObject, currentMidOffset, transform);
                            abort = true;
                            break;
                        case "MULTIPOINT":
                            AnalyzeMultipoint(layerTable, mifReader, currentObject, currentMidOffset, transform);
                            abort = true;
                            break;
                    }
                }
            }while(!token.Equals(""));
        }

        /// <summary>
        /// Leaves the reader just after the keyword. AnalyzeSource then skips the object's
        /// coordinates and clauses one token at a time, because it ignores every token that is not
        /// an object keyword; quoted text stays one token with its quotes, so it never equals a
        /// keyword.
        /// </summary>
        private void AnalyzeEmpty(Dictionary<LayerType, LayerDescription> layerTable,
            BinaryReader mifReader, ImportObjectDescription currentObject, long currentMidOffset, double[] transform)
        {
            // nothing to do here!
        }

        /// <summary>
        /// Parses the point and uses it as the object's box and Hilbert code, filing the object
        /// under the Symbol layer and creating that entry on first use. The key is the layer's
        /// running NextKey, so keys count 0, 1, 2 and on per layer, in file order. The size
        /// estimate is one object header plus 8 bytes for the two 4-byte coordinates, which is what
        /// ImportPoint writes. TransformPoint throws for coordinates outside the degree range,
        /// which ends the whole import.
        /// </summary>
        private unsafe void AnalyzePoint(Dictionary<LayerType, LayerDescription> layerTable,
            BinaryReader mifReader, ImportObjectDescription currentObject, long currentMidOffset, double[] transform)
        {
            Point p = TransformPoint(
                double.Parse(
                    ReadToken(mifReader, false),
                    CultureInfo.InvariantCulture),
                double.Parse(
                    ReadToken(mifReader, false),
                    CultureInfo.InvariantCulture), 
                transform);
            currentObject.BoundingBox = new BoundingBox(p);
            LayerDescription ld;
            if (!layerTable.ContainsKey(LayerType.Symbol))
                ld = AddLayerToTable(layerTable, LayerType.Symbol);
            else
                ld = layerTable[LayerType.Symbol];
            currentObject.ObjectIndex = ld.NextKey++;
            currentObject.HilbertCode = GeometryTools.CalcHilbertCode(p);
            ld.ImportRefs.Add(currentObject);
            ld.MidOffsets.Add(currentMidOffset);
            ld.GeoDataSize += sizeof(RGX_GeoObjectHeader) + 8;
        }

        /// <summary>
        /// A LINE has exactly two points. The box spans both, and the Hilbert code comes from its
        /// centre. The size estimate is an object header, one part header and 16 bytes for two
        /// points, the same layout ImportLine writes.
        /// </summary>
        private unsafe void AnalyzeLine(Dictionary<LayerType, LayerDescription> layerTable,
            BinaryReader mifReader, ImportObjectDescription currentObject, long currentMidOffset, double[] transform)
        {
            Point p1 = TransformPoint(
                double.Parse(
                    ReadToken(mifReader, false), 
                    CultureInfo.InvariantCulture),
                double.Parse(
                    ReadToken(mifReader, false),
                    CultureInfo.InvariantCulture),
                transform);
            BoundingBox boundingRect = new BoundingBox(p1);
            boundingRect.Extend(TransformPoint(
                double.Parse(
                    ReadToken(mifReader, false),
                    CultureInfo.InvariantCulture),
                double.Parse(
                    ReadToken(mifReader, false),
                    CultureInfo.InvariantCulture), 
                transform));
            currentObject.BoundingBox = boundingRect;
            LayerDescription ld;
            if (!layerTable.ContainsKey(LayerType.Line))
                ld = AddLayerToTable(layerTable, LayerType.Line);
            else
                ld = layerTable[LayerType.Line];
            currentObject.ObjectIndex = ld.NextKey++;
            currentObject.HilbertCode = GeometryTools.CalcHilbertCode(
                boundingRect.Center);
            ld.ImportRefs.Add(currentObject);
            ld.MidOffsets.Add(currentMidOffset);
            ld.GeoDataSize += sizeof(RGX_GeoObjectHeader) + sizeof(RGX_ObjectPartHeader) + 16;
        }

        /// <summary>
        /// PLINE may be followed by MULTIPLE and a section count. Otherwise the token just read is
        /// the point count of the single section and is pushed back so that ReadCount reads it
        /// again: PLINE 3 gives the token "3", partCnt 1, and ReadCount then returns 3. The size
        /// estimate adds one object header, one part header per section and 8 bytes per point.
        /// </summary>
        private unsafe void AnalyzePline(Dictionary<LayerType, LayerDescription> layerTable,
            BinaryReader mifReader, ImportObjectDescription currentObject, long currentMidOffset, double[] transform)
        {
            string token = ReadToken(mifReader, true);
            int partCnt = 0;
            if (token.Equals("MULTIPLE")) partCnt = ReadCount(mifReader);
            else 
            { 
                partCnt = 1;
                UnreadToken(token);
            }
            LayerDescription ld;
            if (!layerTable.ContainsKey(LayerType.Line))
                ld = AddLayerToTable(layerTable, LayerType.Line);
            else
                ld = layerTable[LayerType.Line];
            ld.GeoDataSize += sizeof(RGX_GeoObjectHeader) + partCnt * sizeof(RGX_ObjectPartHeader);
            BoundingBox objBBox = BoundingBox.CreateEmptyBoundingBox();
            for (int i = 0; i < partCnt; i++)
            {
                // Each section starts a new edge, so no edge joins the last point of one section
                // to the first of the next; the box still spans every section. Each point adds 8
                // bytes.
                objBBox.ResetExtend();
                int pCnt = ReadCount(mifReader);
                ld.GeoDataSize += 8 * pCnt;
                for (int j = 0; j < pCnt; j++)
                {
                    Point p = TransformPoint(
                        double.Parse(
                            ReadToken(mifReader, false), 
                            CultureInfo.InvariantCulture),
                        double.Parse(ReadToken(mifReader, false),
                            CultureInfo.InvariantCulture), 
                        transform);
                    objBBox.Extend(p);
                }
            }
            currentObject.ObjectIndex = ld.NextKey++;
            currentObject.BoundingBox = objBBox;
            currentObject.HilbertCode = GeometryTools.CalcHilbertCode(
                objBBox.Center);
            ld.ImportRefs.Add(currentObject);
            ld.MidOffsets.Add(currentMidOffset);
        }

        /// <summary>
        /// REGION n is followed by n polygons, each a point count and that many coordinate pairs.
        /// The size estimate counts one header, one part header per polygon and 8 bytes per point,
        /// as given in the file.
        /// </summary>
        private unsafe void AnalyzeRegion(Dictionary<LayerType, LayerDescription> layerTable,
            BinaryReader mifReader, ImportObjectDescription currentObject, long currentMidOffset, double[] transform)
        {
            int partCnt = ReadCount(mifReader);
            LayerDescription ld;
            if (!layerTable.ContainsKey(LayerType.Region))
                ld = AddLayerToTable(layerTable, LayerType.Region);
            else
                ld = layerTable[LayerType.Region];
            ld.GeoDataSize += sizeof(RGX_GeoObjectHeader) + partCnt * sizeof(RGX_ObjectPartHeader);
            BoundingBox objBBox = BoundingBox.CreateEmptyBoundingBox();
            for (int i = 0; i < partCnt; i++)
            {
                int pCnt = ReadCount(mifReader);
                ld.GeoDataSize += 8 * pCnt;
                objBBox.ResetExtend();
                for (int j = 0; j < pCnt; j++)
                {
                    string xPart = ReadToken(mifReader, false);
                    string yPart = ReadToken(mifReader, false);
                    Point p = TransformPoint(
                        double.Parse(
                            xPart, 
                            CultureInfo.InvariantCulture),
                        double.Parse(
                            yPart, 
                            CultureInfo.InvariantCulture), 
                        transform);
                    objBBox.Extend(p);
                }
            }
            currentObject.ObjectIndex = ld.NextKey++;
            currentObject.BoundingBox = objBBox;
            currentObject.HilbertCode = GeometryTools.CalcHilbertCode(
                objBBox.Center);
            ld.ImportRefs.Add(currentObject);
            ld.MidOffsets.Add(currentMidOffset);
        }

        /// <summary>
        /// RECT gives two opposite corners, and the box is their extent. The estimate reserves 32
        /// bytes for the four corners that ImportRectangle writes.
        /// </summary>
        private unsafe void AnalyzeRectangle(Dictionary<LayerType, LayerDescription> layerTable,
            BinaryReader mifReader, ImportObjectDescription currentObject, long currentMidOffset, double[] transform)
        {
            LayerDescription ld;
            if (!layerTable.ContainsKey(LayerType.Region))
                ld = AddLayerToTable(layerTable, LayerType.Region);
            else
                ld = layerTable[LayerType.Region];
            ld.GeoDataSize += sizeof(RGX_GeoObjectHeader) + sizeof(RGX_ObjectPartHeader) + 32;
            BoundingBox objBBox = BoundingBox.CreateEmptyBoundingBox();
            objBBox.ResetExtend();
            for (int j = 0; j < 2; j++)
            {
                string xPart = ReadToken(mifReader, false);
                string yPart = ReadToken(mifReader, false);
                Point p = TransformPoint(
                    double.Parse(
                        xPart, 
                        CultureInfo.InvariantCulture),
                    double.Parse(
                        yPart, 
                        CultureInfo.InvariantCulture), 
                    transform);
                objBBox.Extend(p);
            }
            currentObject.ObjectIndex = ld.NextKey++;
            currentObject.BoundingBox = objBBox;
            currentObject.HilbertCode = GeometryTools.CalcHilbertCode(
                objBBox.Center);
            ld.ImportRefs.Add(currentObject);
            ld.MidOffsets.Add(currentMidOffset);
        }

        /// <summary>
        /// Reads all n coordinate pairs to move past them, but only the first goes into the box, so
        /// the Hilbert code is that point's. The size estimate is one header plus one point, as
        /// ImportMultipoint writes.
        /// </summary>
        private unsafe void AnalyzeMultipoint(Dictionary<LayerType, LayerDescription> layerTable,
            BinaryReader mifReader, ImportObjectDescription currentObject, long currentMidOffset, double[] transform)
        {
            // A count of zero or less reads no points and leaves the box empty.
            int pointCount = int.Parse(ReadToken(mifReader, false));
            BoundingBox boundingRect = BoundingBox.CreateEmptyBoundingBox();
            for (int i = 0; i < pointCount; i++)
            {
                Point p = TransformPoint(
                    double.Parse(
                        ReadToken(mifReader, false), 
                        CultureInfo.InvariantCulture),
                    double.Parse(
                        ReadToken(mifReader, false), 
                        CultureInfo.InvariantCulture), 
                    transform);
                if (i == 0) boundingRect.Add(p);
            }
            LayerDescription ld;
            if (!layerTable.ContainsKey(LayerType.Symbol))
                ld = AddLayerToTable(layerTable, LayerType.Symbol);
            else
                ld = layerTable[LayerType.Symbol];
            currentObject.ObjectIndex = ld.NextKey++;
            currentObject.BoundingBox = boundingRect;
            currentObject.HilbertCode = GeometryTools.CalcHilbertCode(boundingRect.Center);
            ld.ImportRefs.Add(currentObject);
            ld.MidOffsets.Add(currentMidOffset);

            ld.GeoDataSize += sizeof(RGX_GeoObjectHeader) + 8;
        }

        /// <summary>
        /// Moves the MID reader past one record. Every column but the last ends at the delimiter
        /// and the last at a newline; quoted text may hold either without ending the field. With no
        /// columns nothing is read, so every object gets the same MID offset.
        /// </summary>
        private void SkipRecord(BinaryReader midReader, ColumnDescription[] cols, char delimiter)
        {
            for (int i = 0; i < cols.Length; i++)
            {
                if (i == cols.Length - 1) ReadToken(midReader, '\n', false);
                else ReadToken(midReader, delimiter, false);
            }
        }

        /// <summary>
        /// Adds a fresh description. Dictionary.Add throws on a duplicate type, so every Analyze
        /// method checks ContainsKey before calling this.
        /// </summary>
        private LayerDescription AddLayerToTable(Dictionary<LayerType, LayerDescription> layerTable, LayerType type)
        {
            LayerDescription ld = new LayerDescription();
            layerTable.Add(type, ld);
            return ld;
        }

        /// <summary>
        /// Reads one MID record from the current position and appends one value per column to that
        /// column's stream, in column order, so the streams grow in step with the objects written.
        /// </summary>
        private void ImportData(LayerDescription ld, ColumnDescription[] cols,
            BinaryReader midSR, char delimiter)
        {
            string tok = null;
            for (int i = 0; i < cols.Length; i++)
            {
                // Trimming also removes the '\r' left before the newline that ends the last field
                // of a CRLF record.
                if (i == cols.Length - 1) tok = ReadToken(midSR, '\n', false).Trim();
                else tok = ReadToken(midSR, delimiter, false).Trim();
                // accept some invalid files; a quote inside a text is written twice
                if (tok.StartsWith("\"")) tok = tok.Substring(1, tok.Length - 2).Replace("\"\"", "\"");
                // Each value is written in its column's stored format: text as a fixed block,
                // numbers as binary int or double. By this point a quoted field such as "A ""B""
                // C" has become A "B" C.
                switch (cols[i].type)
                {
                    case ColumnType.text:
                        // A text value always takes length + 1 chars, zero-filled, through the
                        // column's Unicode writer: a CHAR(20) value takes 21 chars, 42 bytes,
                        // whatever its length. Longer input is cut to 21 chars.
                        char[] cBuffer = new char[cols[i].length + 1];
                        tok.CopyTo(0, cBuffer, 0, Math.Min(tok.Length, cBuffer.Length));
                        ld.ColumnWriters[i].Write(cBuffer);
                        break;
                    case ColumnType.integer:
                        // Only FormatException is caught, so an empty or non-numeric field stores
                        // int.MinValue. A number too large for int raises OverflowException, which
                        // is not caught and ends the import.
                        try { ld.ColumnWriters[i].Write(int.Parse(tok.Trim(), CultureInfo.InvariantCulture)); }
                        catch (FormatException) { ld.ColumnWriters[i].Write(int.MinValue); }
                        break;
                    case ColumnType.floatingPoint:
                        // An unparseable floating-point field stores NaN. With the invariant
                        // culture the decimal separator is always a point.
                        try { ld.ColumnWriters[i].Write(double.Parse(tok.Trim(), CultureInfo.InvariantCulture)); }
                        catch (FormatException) { ld.ColumnWriters[i].Write(double.NaN); }
                        break;
                }
            }
        }

        /// <summary>
        /// Writes a single point. The coordinates are parsed again from the file and projected to
        /// extend the layer's projected box. They are written after an object header whose index is
        /// the write index just assigned, NextIndex - 1. A following SYMBOL clause becomes this
        /// object's SYMBOL_I renderer parameter. Any other token read here is dropped, which does
        /// no harm because the next object is reached by seeking.
        /// </summary>
        private unsafe void ImportPoint(LayerDescription ld, BinaryReader mifSR, 
            ImportObjectDescription objDescr, double[] transform)
        {
            Point p = TransformPoint(
                double.Parse(
                    ReadToken(mifSR, false), 
                    CultureInfo.InvariantCulture),
                double.Parse(
                    ReadToken(mifSR, false), 
                    CultureInfo.InvariantCulture), 
                transform);
            PointF projP = ld.Projection.Project(p);
            ld.AddBBox(objDescr.BoundingBox, new RectF(projP.X, projP.Y, projP.X, projP.Y));
            RGX_GeoObjectHeader head = new RGX_GeoObjectHeader();
            head.BoundingBox = new RGX_BoundingBox(objDescr.BoundingBox);
            head.Centroid = p;
            head.ChildCount = 1;
            head.ObjectIndex = ld.NextIndex - 1;
            head.ObjectSize = sizeof(RGX_GeoObjectHeader) + 8;
            head.AggregationLocked = 0;
            head.WriteTo(ld.GeoDataWriter);
            ld.GeoDataWriter.Write(p.X);
            ld.GeoDataWriter.Write(p.Y);
            string tok = ReadToken(mifSR, true);
            if (tok.StartsWith("SYMBOL"))
            {
                // The clause may be split over several tokens, such as "SYMBOL" and "(35,0,12)",
                // and is joined up to its ')'. Upper-casing leaves the numbers unchanged.
                tok = ReadToParenthesis(mifSR, tok, true);
                string[] symbVals = tok.Split(',', '(', ')');
                SymbolDescription sd = CreateSymbol(symbVals);
                // Only for the first object written, when NextIndex is 1, is the same value also
                // stored under -3 besides its own index; every PEN_I, BRUSH_I and SYMBOL_I setting
                // in this file follows this pattern.
                if(ld.NextIndex == 1)
                    ld.DefaultRenderer.SetParameter("SYMBOL_I", new object[]{-3, sd});
                ld.DefaultRenderer.SetParameter("SYMBOL_I", new object[]{head.ObjectIndex, sd});
            }
        }

        /// <summary>
        /// Unpacks a packed colour: bits 16 to 23 are red, 8 to 15 green, 0 to 7 blue, and alpha is
        /// 255 minus bits 24 to 31. 0x00FF0000 gives opaque red, and a top byte of 0x80 gives alpha
        /// 127.
        /// </summary>
        private static Color ConvertColor(uint colorRef)
        {
            return Color.FromArgb(
                255 - (byte)(colorRef >> 24),
                (byte)(colorRef >> 16),
                (byte)(colorRef >> 8),
                (byte)(colorRef));
        }

        /// <summary>
        /// Chooses a symbol by how many entries the SYMBOL clause has once empty entries are
        /// removed; the first entry is the word SYMBOL itself. Four entries select a built-in
        /// shape, five a default symbol with the given colour and size, and seven a font glyph. Any
        /// other count gives the default symbol.
        /// </summary>
        private SymbolDescription CreateSymbol(string[] symbVals)
        {
            // SYMBOL(35,0,12) splits into SYMBOL, 35, 0, 12 and a trailing empty string. Removing
            // the empty entries, working backwards so the indices still to be visited stay valid,
            // leaves four entries.
            for (int i = symbVals.Length - 1; i >= 0 ; i--) // ensure variable column count
            {
                if (symbVals[i].Equals(""))
                {
                    string[] symbVals1 = new string[symbVals.Length - 1];
                    Array.Copy(symbVals, 0, symbVals1, 0, i);
                    Array.Copy(symbVals, i + 1, symbVals1, i, symbVals1.Length - i);
                    symbVals = symbVals1;
                }
            }
            switch (symbVals.Length)
            {
                case 4: // (type, color, size)
                    // The shape number indexes the built-in table at number - 31, so 35 picks
                    // _symbols[4]. Only 31 to 67 are in range; other numbers throw
                    // IndexOutOfRangeException.
                    int body = int.Parse(symbVals[1]);
                    SymbolDescription symb = _symbols[body - 31];
                    symb.UsesOriginalColor = false;
                    // The colour is parsed as uint and passed through ConvertColor; the size is in
                    // points and is converted to layout units.
                    symb.Color = ConvertColor(uint.Parse(symbVals[2]));
                    symb.Size = (float)UnitConverter.PointToLayoutUnits(int.Parse(symbVals[3]));
                    // correct center
                    if (body == 47 || body == 48 || body == 54 || body == 67) symb.Size /= 2;
                    return symb;
                case 5: // (type, color, size, angle?)
                    SymbolDescription anySymb = SymbolDescription.CreateDefault();
                    anySymb.Color = ConvertColor(uint.Parse(symbVals[2]));
                    anySymb.Size = (float)UnitConverter.PointToLayoutUnits(int.Parse(symbVals[3]));
                    return anySymb;
                case 7: // (type, char, color, size, font, style, angle?)
                    // The font name is the text between the first two quotes of entry 4. With no
                    // quote, fNameStart is 0 and the whole entry is used. Only bit 1 of the style
                    // value counts, choosing bold or regular. The glyph is the character whose
                    // code is entry 1, drawn at the angle in entry 6, and the font is disposed
                    // once FromGlyph has returned.
                    int fNameStart = symbVals[4].IndexOf("\"") + 1;
                    int fNameEnd = fNameStart == 0 ? symbVals[4].Length : symbVals[4].IndexOf("\"", fNameStart);
                    int fStyle = int.Parse(symbVals[5]);
                    string fName = symbVals[4].Substring(fNameStart, fNameEnd - fNameStart);
                    Font f = new Font(
                        fName, 10,
                        (fStyle & 1) == 0 ? FontStyle.Regular : FontStyle.Bold);
                    float angle = float.Parse(symbVals[6], CultureInfo.InvariantCulture);
                    SymbolDescription charSymb = SymbolDescription.FromGlyph(
                        ((char)int.Parse(symbVals[1])).ToString(),
                        f, angle);
                    f.Dispose();
                    charSymb.UsesVariableColor = true;
                    charSymb.VariableColor = Color.Black;
                    charSymb.UsesOriginalColor = false;
                    charSymb.Color = ConvertColor(uint.Parse(symbVals[2]));
                    charSymb.Size = (float)UnitConverter.PointToLayoutUnits(int.Parse(symbVals[3]));
                    return charSymb;
                default: // unknown
                    return SymbolDescription.CreateDefault();
            }
        }

        /// <summary>
        /// Writes a two-point line as one part: the object header, one part header with two
        /// children, and the four coordinates in 16 bytes, matching AnalyzeLine's estimate. The
        /// centroid comes from UnboundGeoObject.CalcCentroid. A following PEN clause becomes this
        /// object's PEN_I parameter.
        /// </summary>
        private unsafe void ImportLine(LayerDescription ld, BinaryReader mifSR,
            ImportObjectDescription objDescr, double[] transform)
        {
            Point[][] points = new Point[][]{ new Point[2] };
            points[0][0] = TransformPoint(
                double.Parse(ReadToken(mifSR, false),
                    CultureInfo.InvariantCulture),
                double.Parse(ReadToken(mifSR, false),
                    CultureInfo.InvariantCulture), 
                transform);
            points[0][1] = TransformPoint(
                double.Parse(ReadToken(mifSR, false),
                    CultureInfo.InvariantCulture),
                double.Parse(ReadToken(mifSR, false),
                    CultureInfo.InvariantCulture), 
                transform);
            // The projected box starts from infinities, and the projected points added with AddL
            // make up the box.
            RectF projRect = new RectF(
                float.PositiveInfinity, float.NegativeInfinity,
                float.NegativeInfinity, float.PositiveInfinity);
            projRect = projRect.AddL(
                ld.Projection.Project(points[0][0])).AddL(
                ld.Projection.Project(points[0][1]));
            ld.AddBBox(objDescr.BoundingBox, projRect);
            UnboundGeoObject obj = new UnboundGeoObject(points, Point.Empty);
            obj.CalcCentroid(LayerType.Line);
            RGX_GeoObjectHeader head = new RGX_GeoObjectHeader();
            head.BoundingBox = new RGX_BoundingBox(
                objDescr.BoundingBox);
            head.Centroid = obj.Centroid;
            head.ChildCount = 1;
            head.ObjectIndex = ld.NextIndex - 1;
            head.ObjectSize = sizeof(RGX_GeoObjectHeader) + sizeof(RGX_ObjectPartHeader) + 16;
            head.AggregationLocked = 0;
            head.WriteTo(ld.GeoDataWriter);
            RGX_ObjectPartHeader ophead = new RGX_ObjectPartHeader();
            ophead.BoundingBox = head.BoundingBox;
            ophead.ChildCount = 2;
            ophead.ObjectSize = sizeof(RGX_ObjectPartHeader) + 16;
            ophead.WriteTo(ld.GeoDataWriter);
            ld.GeoDataWriter.Write(points[0][0].X);
            ld.GeoDataWriter.Write(points[0][0].Y);
            ld.GeoDataWriter.Write(points[0][1].X);
            ld.GeoDataWriter.Write(points[0][1].Y);
            string tok = ReadToken(mifSR, true);
            if (tok.StartsWith("PEN"))
            {
                tok = ReadToParenthesis(mifSR, tok, true);
                // PEN(1,2,0) splits into PEN, 1, 2, 0 and an empty string, and the loop shifts
                // each empty entry to the end. Entry 1 is then the width, entry 2 the pattern and
                // entry 3 the colour, and they are passed to TransformPen in the order pattern,
                // width, colour.
                string[] penVals = tok.Split(',', '(', ')');
                for (int i = 0; i < penVals.Length; i++ ) 
                {
                    if (penVals[i].Equals(string.Empty)) 
                    {
                        for (int j = i; j < penVals.Length - 1; j++)
                        {
                            penVals[j] = penVals[j + 1];
                        }
                        penVals[penVals.Length-1] = "";
                    }
                }
                PenDescription pen = TransformPen(int.Parse(penVals[2]),
                    int.Parse(penVals[1]), int.Parse(penVals[3]));
                if (ld.NextIndex == 1)
                    ld.DefaultRenderer.SetParameter("PEN_I", new object[] { -3, pen });
                ld.DefaultRenderer.SetParameter("PEN_I", new object[] { ld.NextIndex - 1, pen });
            }
        }
        
        /// <summary>
        /// Builds a pen from a MIF pattern, width and colour. A width of 1 or less gives a hairline
        /// fixed to the layout. 2 to 9 gives a width in geo units equal to the value. 10 or more
        /// gives a layout width of (width - 10) / 10 points, so 35 gives 2.5 points. The colour
        /// uses bits 16 to 23, 8 to 15 and 0 to 7 as red, green and blue at full opacity.
        /// </summary>
        private PenDescription TransformPen(int type, int width, int color)
        {
            PenDescription pen = PenDescription.CreateDefault();
            // width
            if (width <= 1) // hairline and single width fixed
            {
                pen.Fixation = SizeFixationType.Layout;
                pen.Size = 0;
            }
            else if (width < 10) // scalable and width 2..9
            {
                pen.Fixation = SizeFixationType.Geo;
                pen.Size = width;
            }
            else
            { // fixed and width 10 and more
                pen.Fixation = SizeFixationType.Layout;
                pen.Size = (float)UnitConverter.PointToLayoutUnits(((double)width - 10) / 10);
            }

            int tfColor = color;
            Color penColor = Color.FromArgb(
                    (byte)(tfColor >> 16),
                    (byte)(tfColor >> 8),
                    (byte)(tfColor));

            // Only the pattern modulo 128 is used, so 130 is treated as 2 and 131 as 3. Unlisted
            // values draw solid in the colour. Pattern 1 returns an invisible pen in place of the
            // one built above, so the width is discarded.
            switch (type % 128)
            {
                default:
                    pen.Parts[0].Foreground = penColor;
                    break;
                case 1:  // Empty
                    return PenDescription.CreateInvisible();
                case 2:  // Solid; fallback for some random types, seen somewhere...
                    pen.Parts[0].Foreground = penColor;
                    break;
                case 3: // Dash:
                case 4: // Dot:
                case 10: // Wide Dot
                case 11: // Super Wide Dot
                case 46: // Very Wide Dot do
                case 47: // Superwide Dot (QDot=0mm)
                case 57: // 'dsPat24_1_MM_DOT_SEPARATOR: Hairline Dot
				case 58: // 'dsPat24_2_MM_DOT_SEPARATOR: Single Dot
				case 82: //  dsPat24_26_MM_DOT_SEPARATOR: Wide Dot
                case 83: //  dsPat24_27_MM_DOT_SEPARATOR: Super Wide Dot (QDot = 0mm)
				case 90: //  dsPat24_34_MM_DOT_SEPARATOR: X-Wide Dot(4mm) - newer Mapinfo version!
                case 98: // 'dsPat24_42_MM_DOT_SEPARATOR: X-Wide Dot(3mm) - newer Mapinfo version!
				case 106: // dsPat24_50_MM_DOT_SEPARATOR: X-Wide Dot(1mm) - newer Mapinfo version!
                    pen.Parts[0].DashStyle = RegioDashStyle.Dot;
                    pen.Parts[0].Foreground = penColor;
                    break;
                case 5: //  Regular dash:
				case 6: // (Short dash = 3mm)
				case 7: // (Tight Dash = 2mm + 2mm)
                case 8: // (Tighter Dash = 2mm + 3mm)
				case 9: // (Diagonal Dash = 1mm)
				case 12: // (Tight Dash = 5mm)
                case 13: //  (Tight Dash = 10mm)
				case 32: // (Dash = 1mm + QDot)
                case 33: // (Dash = 1mm+Dot)
				case 34: // (Dash = 1mm+Wide Dot)
				case 35: // (Dash = 1mm+Super Wide Dot (QDot = 0mm))
				case 36: // (Dash = 2mm+Dot)
				case 37: // (Dash = 2mm+Wide Dot)
				case 52: //  4mm+Dot
				case 53: //  2mm+Super Wide Dot
				case 68: //  6mm+Dot
				case 77: //  4mm+Super Wide Dot (QDot = 0mm)
                    pen.Parts[0].DashStyle = RegioDashStyle.Dash;
                    pen.Parts[0].Foreground = penColor;
                    break;
                case 14: // Dash0.8 "0.8pt {3, 2, 0, 2}" }
				case 15: // Dash0.4 "0.4pt {3, 3, 0, 2}" }
				case 16: // Dash0.2 "0.2pt {4, 4, 0, 3}" }
				case 17: // Dash0.1 "0.1pt {7, 7, 0, 6}" }
				case 23: // Dash0.6 "0.6pt {3, 2, 0, 2}" }
				case 25: // Dash0.5 "0.5pt {3, 3, 0, 2}" }
				case 39: // Dash Narrow
				case 40: // DotTight    dsPat16_1_MM_DASH_OR_DOT; MapInfo: DOTTIGHT "Tight Dot"
                    pen.Parts[0].DashStyle = RegioDashStyle.DashDot;
                    pen.Parts[0].Foreground = penColor;
                    break;
                case 18: // Dash0.6alt "0.6pt {4, 2, 0, 2}
                case 19: // Dash0.4alt"0.4pt {5, 3, 0, 3}" }
				case 20: // Dash0.2alt "0.2pt {7, 4, 0, 4}" }
                case 21: // Dash0.1alt "0.1pt {13, 7, 0, 7}" }
				case 22: // dsPat22_11_MM_DOT_SEPARATOR Thick Dot "1.2pt {5, 2, 0, 2}" }
				case 24: // Dash0.4alt  "0.4pt {5,5,0,2}" }
                    pen.Parts[0].DashStyle = RegioDashStyle.DashDotDot;
                    pen.Parts[0].Foreground = penColor;
                    break;
                case 26: // 1 pt 3x dash + dot
				case 27: // 1 pt 3x dash, 1 pt gap
				case 28: // 1 pt 2x dash, 1 pt gap
				case 29: // 1 pt dash + dot;  "1pt dasheddot"
				case 30: // 1 pt dash, 1 pt gap;  "1pt dashed" 
				case 38: // 1 pt dash+Wide Dot
				case 41: // Dot-1mm-Dot-Dot-1mm, =="MM_DASH_AND_DOTS"
				case 42: // Dot-2mm-Dot-Dot-2mm
				case 43: // 2mm Dot - 1mm Dot, =="MM_DASH_OR_DOT"
				case 44: // 1 mm Dot - 1 mm Dot
				case 45: // 0.5 mm Dot - 0.5 mm Dot
				case 54: // Dot-1mm-Dot, "1mmdashdot"
				case 55: // Dot-2mm-Dot, "MM_LARGEDASHDOT"
				case 56: // 2mm Dot - 2mm Dot
				case 69: // 2 pt-2pt dashed, 2pt gap "2pt dashed"
				case 81: //  dsPat24_25_MM_DOT_SEPARATOR: Steep Double Leader (<1mm)
				case 89: //  dsPat24_33_MM_DOT_SEPARATOR: Plain High Voltage (2.5mm)
                case 91:
				case 97: //  dsPat24_41_MM_DOT_SEPARATOR: High Voltage
                case 99:
				case 105: // dsPat24_49_MM_DOT_SEPARATOR: Segmented High Voltage
				case 107: // dsPat24_51_MM_DOT_SEPARATOR: High Freqency
				case 114: // dsPat24_58_MM_DOT_SEPARATOR: Coaxial Cable
				case 115: // dsPat24_59_MM_DOT_SEPARATOR: Multiple Pairs
				case 116: // dsPat24_60_MM_DOT_SEPARATOR: "Shielded Multiple Pairs"
				case 117: // dsPat24_61_MM_DOT_SEPARATOR: Generic Ped. Path  "Paved Trail"
                    // These patterns become two parts in the pen colour: a dotted part at 300
                    // percent width and a plain part at 100 percent. NormalizeSize is called once
                    // both parts are set.
                    pen.Parts[0].DashStyle = RegioDashStyle.Dot;
                    pen.Parts[0].Foreground = penColor;
                    pen.Parts[0].PercentWidth = 300;
                    pen.Parts[1] = PenPartDescription.CreateDefault();
                    pen.Parts[1].Foreground = penColor;
                    pen.Parts[1].PercentWidth = 100;
                    pen.NormalizeSize();
                    break;
                // The arrow patterns keep a solid line in the pen colour and add a triangle,
                // diamond, fancy or V arrow at the end, the start or both, with the lengths and
                // widths given in each case.
                case 59: // dsPat24_3_MM_DOT_SEPARATOR: "Arrow Line PenPat3"
                    pen.Parts[0].Foreground = penColor;
                    pen.EndArrow.Style = ArrowStyle.TriangleArrow;
                    pen.EndArrow.Length = 4;
                    pen.EndArrow.Width = 7;
                    break;
                case 60: // dsPat24_4_MM_DOT_SEPARATOR: "Rev Arrow Line PenPat4"
                    pen.Parts[0].Foreground = penColor;
                    pen.StartArrow.Style = ArrowStyle.TriangleArrow;
                    pen.StartArrow.Length = 4;
                    pen.StartArrow.Width = 7;
                    break;
                case 61: // dsPat24_5_MM_DOT_SEPARATOR: "2Ended Arrow Line PenPat5"
                    pen.Parts[0].Foreground = penColor;
                    pen.StartArrow.Style = ArrowStyle.TriangleArrow;
                    pen.StartArrow.Length = 4;
                    pen.StartArrow.Width = 7;
                    pen.EndArrow.Style = ArrowStyle.TriangleArrow;
                    pen.EndArrow.Length = 4;
                    pen.EndArrow.Width = 7;
                    break;
                case 62: // dsPat24_6_MM_DOT_SEPARATOR: "Rev Arrv Line PenPat6"
                    pen.Parts[0].Foreground = penColor;
                    pen.StartArrow.Style = ArrowStyle.Diamond;
                    pen.StartArrow.Length = 7;
                    pen.StartArrow.Width = 4;
                    break;
                // The border lines pair a wide part in the pen colour with a narrower white part,
                // or half-transparent white with alpha 127 in the translucent cases 65 and 66. The
                // triple variants add a third default part in the pen colour, and 67 swaps which
                // part is half-transparent.
                case 63: // dsPat24_7_MM_DOT_SEPARATOR: Double Border Line"
                    pen.Parts[0].PercentWidth = 400;
                    pen.Parts[0].Foreground = penColor;
                    pen.Parts[1] = PenPartDescription.CreateDefault();
                    pen.Parts[1].PercentWidth = 200;
                    pen.Parts[1].Foreground = Color.White;
                    pen.NormalizeSize();
                    break;
                case 64: // dsPat24_8_MM_DOT_SEPARATOR: Triple Border Line
                    pen.Parts[0].PercentWidth = 500;
                    pen.Parts[0].Foreground = penColor;
                    pen.Parts[1] = PenPartDescription.CreateDefault();
                    pen.Parts[1].PercentWidth = 300;
                    pen.Parts[1].Foreground = Color.White;
                    pen.Parts[2] = PenPartDescription.CreateDefault();
                    pen.Parts[2].Foreground = penColor;
                    pen.NormalizeSize();
                    break;
                case 65: // dsPat24_9_MM_DOT_SEPARATOR: Translucent Double Border Line"
                    pen.Parts[0].PercentWidth = 400;
                    pen.Parts[0].Foreground = penColor;
                    pen.Parts[1] = PenPartDescription.CreateDefault();
                    pen.Parts[1].PercentWidth = 200;
                    pen.Parts[1].Foreground = Color.FromArgb(127, Color.White);
                    pen.NormalizeSize();
                    break;
                case 66: // dsPat24_10_MM_DOT_SEPARATOR: Translucent Triple Bdr Line"
                    pen.Parts[0].PercentWidth = 500;
                    pen.Parts[0].Foreground = penColor;
                    pen.Parts[1] = PenPartDescription.CreateDefault();
                    pen.Parts[1].PercentWidth = 300;
                    pen.Parts[1].Foreground = Color.FromArgb(127, Color.White);
                    pen.Parts[2] = PenPartDescription.CreateDefault();
                    pen.Parts[2].Foreground = penColor;
                    pen.NormalizeSize();
                    break;
                case 67:  // dsPat24_11_MM_DOT_SEPARATOR"
                    pen.Parts[0].PercentWidth = 400;
                    pen.Parts[0].Foreground = Color.FromArgb(127, penColor);
                    pen.Parts[1] = PenPartDescription.CreateDefault();
                    pen.Parts[1].PercentWidth = 200;
                    pen.Parts[1].Foreground = penColor;
                    pen.NormalizeSize();
                    break;
                // These dash in the pen colour over a half-transparent copy of it as background.
                // Cases 73, 75 and 76 below instead dash in the half-transparent colour alone.
                case 70: // dsPat24_14_MM_DOT_SEPARATOR: "1.4pt 70D gray 1.4pt"
				case 71: // dsPat24_15_MM_DOT_SEPARATOR: "1.6pt 80D gray 1.6pt"
				case 72: // dsPat24_16_MM_DOT_SEPARATOR: "1.8pt 90D gray 1.8pt"
				case 74: // dsPat24_18_MM_DOT_SEPARATOR: "1.0pt 50D gray 1.0pt"
                    pen.Parts[0].DashStyle = RegioDashStyle.Dash;
                    pen.Parts[0].Foreground = penColor;
                    pen.Parts[0].Background = Color.FromArgb(127, penColor);
                    break;
                case 73: // dsPat24_17_MM_DOT_SEPARATOR: "2.0pt 100D gray 2.0pt"
				case 75: // dsPat24_19_MM_DOT_SEPARATOR: "0.8pt 40D gray 0.8pt"
				case 76: // dsPat24_20_MM_DOT_SEPARATOR: "0.6pt 30D gray 0.6pt"
                    pen.Parts[0].DashStyle = RegioDashStyle.Dash;
                    pen.Parts[0].Foreground = Color.FromArgb(127,penColor);
                    break;
                case 78: // dsPat24_22_MM_DOT_SEPARATOR: "Classic Arrowhead"
                    pen.Parts[0].Foreground = penColor;
                    pen.EndArrow.Style = ArrowStyle.FancyArrow;
                    pen.EndArrow.Length = 7;
                    pen.EndArrow.Width = 7;
                    break;
                case 79: // dsPat24_23_MM_DOT_SEPARATOR: "Rev Classic Arrowhead"
                    pen.Parts[0].Foreground = penColor;
                    pen.StartArrow.Style = ArrowStyle.FancyArrow;
                    pen.StartArrow.Length = 7;
                    pen.StartArrow.Width = 7;
                    break;
                case 80: // dsPat24_24_MM_DOT_SEPARATOR: "2Endd Class Arrowhead"
                    pen.Parts[0].Foreground = penColor;
                    pen.StartArrow.Style = ArrowStyle.FancyArrow;
                    pen.StartArrow.Length = 7;
                    pen.StartArrow.Width = 7;
                    pen.EndArrow.Style = ArrowStyle.FancyArrow;
                    pen.EndArrow.Length = 7;
                    pen.EndArrow.Width = 7;
                    break;
                // These draw a 400 percent solid part plus a 200 percent dotted part in the pen
                // colour on a white background.
                case 84: // dsPat24_28_MM_DOT_SEPARATOR: "Single Crs-Buck Route2"
				case 85: // dsPat24_29_MM_DOT_SEPARATOR: "Single Crs-Buck Route4"
				case 92: // dsPat24_36_MM_DOT_SEPARATOR: "Fence Line Fire Hazard Area"
				case 93: // dsPat24_37_MM_DOT_SEPARATOR: "Water Line"
				case 100: // dsPat24_44_MM_DOT_SEPARATOR: "Pipeline - Coated Regular"
				case 101: // dsPat24_45_MM_DOT_SEPARATOR: "36-Inch Pipeline"
				case 108: // dsPat24_52_MM_DOT_SEPARATOR: "Overhead Cable Systems"
				case 109: // dsPat24_53_MM_DOT_SEPARATOR: "Utility Line"
				case 118: // dsPat24_62_MM_DOT_SEPARATOR: "Abandoned RR - Tracksd"
                    pen.Parts[0].Foreground = penColor;
                    pen.Parts[0].PercentWidth = 400;
                    pen.Parts[1] = PenPartDescription.CreateDefault();
                    pen.Parts[1].Foreground = penColor;
                    pen.Parts[1].Background = Color.White;
                    pen.Parts[1].PercentWidth = 200;
                    pen.Parts[1].DashStyle = RegioDashStyle.Dot;
                    pen.NormalizeSize();
                    break;
                case 86: // dsPat24_30_MM_DOT_SEPARATOR: "Close-Buck Route1"
                    pen.Parts[0].Foreground = penColor;
                    pen.EndArrow.Style = ArrowStyle.Diamond;
                    pen.EndArrow.Length = 7;
                    pen.EndArrow.Width = 7;
                    break;
                case 87: // dsPat24_31_MM_DOT_SEPARATOR: "Rev Close-Buck Route1"
                    pen.Parts[0].Foreground = penColor;
                    pen.StartArrow.Style = ArrowStyle.Diamond;
                    pen.StartArrow.Length = 7;
                    pen.StartArrow.Width = 7;
                    break;
                case 88: // dsPat24_32_MM_DOT_SEPARATOR: "2Ended Close-Buck"
                    pen.Parts[0].Foreground = penColor;
                    pen.StartArrow.Style = ArrowStyle.Diamond;
                    pen.StartArrow.Length = 7;
                    pen.StartArrow.Width = 7;
                    pen.EndArrow.Style = ArrowStyle.Diamond;
                    pen.EndArrow.Length = 7;
                    pen.EndArrow.Width = 7;
                    break;
                case 94: // dsPat24_38_MM_DOT_SEPARATOR: "Pipeline - Black regular"
                    pen.Parts[0].Foreground = penColor;
                    pen.EndArrow.Style = ArrowStyle.VArrow;
                    pen.EndArrow.Length = 4;
                    pen.EndArrow.Width = 7;
                    break;
                case 95: // dsPat24_39_MM_DOT_SEPARATOR: "Rev Pipeline - Black reg"
                    pen.Parts[0].Foreground = penColor;
                    pen.StartArrow.Style = ArrowStyle.VArrow;
                    pen.StartArrow.Length = 4;
                    pen.StartArrow.Width = 7;
                    break;
                case 96: // dsPat24_40_MM_DOT_SEPARATOR: "2Ended Pipeline - Black"
                    pen.Parts[0].Foreground = penColor;
                    pen.StartArrow.Style = ArrowStyle.VArrow;
                    pen.StartArrow.Length = 4;
                    pen.StartArrow.Width = 7;
                    pen.EndArrow.Style = ArrowStyle.VArrow;
                    pen.EndArrow.Length = 4;
                    pen.EndArrow.Width = 7;
                    break;
                case 102: // dsPat24_46_MM_DOT_SEPARATOR: "Pipeline - Blk bold reg"
                    pen.Parts[0].Foreground = penColor;
                    pen.EndArrow.Style = ArrowStyle.TriangleArrow;
                    pen.EndArrow.Length = 7;
                    pen.EndArrow.Width = 7;
                    break;
                case 103: // dsPat24_47_MM_DOT_SEPARATOR: "Rev Pipeline - Blk bold"
                    pen.Parts[0].Foreground = penColor;
                    pen.StartArrow.Style = ArrowStyle.TriangleArrow;
                    pen.StartArrow.Length = 7;
                    pen.StartArrow.Width = 7;
                    break;
                case 104: // dsPat24_48_MM_DOT_SEPARATOR: "2Ended Pipeline - Blk bold"
                    pen.Parts[0].Foreground = penColor;
                    pen.StartArrow.Style = ArrowStyle.TriangleArrow;
                    pen.StartArrow.Length = 7;
                    pen.StartArrow.Width = 7;
                    pen.EndArrow.Style = ArrowStyle.TriangleArrow;
                    pen.EndArrow.Length = 7;
                    pen.EndArrow.Width = 7;
                    break;
            }
            return pen;
        }

        /// <summary>
        /// Builds a brush from a MIF pattern and packed foreground and background colours, read as
        /// red from bits 16 to 23, green from 8 to 15 and blue from 0 to 7, at full opacity. A
        /// negative background, which the callers pass when the clause has no third value, gives a
        /// transparent background. Listed patterns become a hatch style or an 8-byte bit pattern;
        /// pattern 1 makes the foreground transparent. Any other value keeps the brush from
        /// CreateDefault with the colours set here.
        /// </summary>
        private BrushDescription TransformBrush(int pattern, int foreground, int background)
        {
            BrushDescription brush = BrushDescription.CreateDefault();
            brush.Foreground = Color.FromArgb(
                    (byte)(foreground >> 16),
                    (byte)(foreground >> 8),
                    (byte)(foreground));

            // background color of the brush
            if (background >= 0)
            {
                brush.Background = Color.FromArgb(
                        (byte)(background >> 16),
                        (byte)(background >> 8),
                        (byte)(background));
            }
            else
            {
                brush.Background = Color.Transparent;
            }

            switch (pattern)
            {
                case 1:  // transparent; not in MapBasic
                    brush.Foreground = Color.Transparent;
                    break;

                case 3: // dsPat1_3_Light Horizontal
                case 21:  // dsPat1_21	HATCH_DIAGCROSS	Chart_Pie_PathToFillOpAlpha_TFDiamond1
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.LightHorizontal);
                    break;

                case 4: // dsPat1_4_Vertical VERT	Arrows just named North-South 
                case 26: // dsPat1_26_Checker BORDER_S_r2 Chart_Pie_PathToFillOpColor_TFCheckered 
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.LightVertical);
                    break;

                case 5: // dsPat1_5_Solid
                case 29: // Chart_Pie_PathToFillOpColor_TFFloral2
                    brush.Type = BrushType.Pattern;
                    //This could just be a solid; did not find support for this in Java; it may apply.
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.BackwardDiagonal);
                    break;

                case 6: // dsPat1_6_gray
                case 34: // dsPat1_34_Angular Gradient Type of Hatching CROSS	Chart_Pie_PathToFillOpAlpha_TFDiamond2				
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.ForwardDiagonal);
                    break;

                case 7: // dsPat1_7_Diagonal Line
                case 41: // dsPat1_41_Small Grid Check F_GARDEN_3 Chart_Pie_PathToFillOpAlpha_TFShape12          
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.SmallGrid);
                    break;

                case 8: // dsPat1_8_Diag Nbr
                case 44: // dsPat1_44_Fine Weaves NONE? Apex Chart_Pie_PathToFillOpBmp_TFDiamond1	Imported Symbol	Imported Bitmap Fill
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.DiagonalCross);
                    break;

                case 12: // dsPat1_12_Diag Oth1
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.Percent80);
                    break;

                case 13: // dsPat1_13_Grid BORDER_S
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.Percent75);
                    break;

                case 14: // dsPat1_14_Hollow F_GARDEN_6 CrisscrossSTD Apex Chart_Pie_PathToFillOpBmp_TFPapyrus Crisscross=Simple Cross; STD=Standard   HerringBoneZalewa
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.Percent70);
                    break;

                case 15: // dsPat1_15_Gift Gland SHINGLE DIAGBRICK BORDER_S SpeckleSTD Star Leather, Fowlpox, Clouds Spot=Spot	STD=Standard	F_GARDEN_5	MISC_13	MISC_50	Cool Light
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.Percent50);
                    break;

                case 16: // dsPat1_16_Boxes
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.Percent25);
                    break;

                case 17: // dsPat1_17_Cross Diag CHECKER Chart_Pie_PathToFillOpColor_TFOrchid
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.Percent20);
                    break;

                case 18: // dsPat1_18_Lattice1, CONCRETE Chart_Pie_PathToFillOpBmp_TFPastelBlue Other Crosshatch type
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.Percent10);
                    break;

                case 19: // dsPat1_19_Lattice2, Vertical Siding Chart_Pie_PathToFillOpColor_TFOrchid2
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.Horizontal);
                    break;

                case 20: // dsPat1_20_Wood Grain, horizontal Chart_Pie_PathToFillOpUsePicture_TFCheckered
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x00, 0x00, 0x00, 0xFF, 0xFF, 0x00, 0x00, 0x00, };
                    break;

                case 22: // dsPat1_22	Thick-Diagonal-Up	Chart_Pie_PathToFillOpColor_TFEmpty
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.DarkHorizontal);
                    break;

                case 23: // dsPat1_23	CROSS	Chart_Pie_PathToFillOpAlpha_TFDiamond2
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.NarrowHorizontal);
                    break;

                case 24: // dsPat1_24	F_GARDEN_1	Chart_Pie_PathToFillOpBmp_TFOrchid2
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.Vertical);
                    break;

                case 25: // dsPat1_25
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x18, 0x18, 0x18, 0x18, 0x18, 0x18, 0x18, 0x18 };
                    break;

                case 27: // dsPat1_27_Heavy Vertical, Seigaiha Chart_Pie_PathToFillOpBmp_TFWhiteMarble
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.DarkVertical);
                    break;

                case 28: // dsPat1_28_Light Hatch BITMAP1		Chart_Pie_PathToFillOpBmp_TFWhiteMarble
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.NarrowVertical);
                    break;

                case 30: // dsPat1_30_Thick-Diagonal-Up Chart_Pie_PathToFillOpColor_TFPapyrus Wide Upward Diagonal=Pin Stripe
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.WideUpwardDiagonal);
                    break;

                case 31: // dsPat1_31_Light-Diagonal-Up Chart_Pie_PathToFillOpColor_TFApex
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.LightUpwardDiagonal);
                    break;

                case 32: // dsPat1_32_DIAG1	FABRIC Chart_Pie_PathToFillOpColor_TFWhiteMarble
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.DarkUpwardDiagonal);
                    break;

                case 33: // dsPat1_33_Strong Texture Chart_Pie_PathToFillOpBmp_TFApex
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 238, 221, 187, 119, 238, 221, 187, 119 };
                    break;

                case 35: //dsPat1_35_Thick-Diagonal-Down	Chart_Pie_PathToFillOpPicture_TFApex				
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.WideDownwardDiagonal);
                    break;

                case 36: // dsPat1_36_Light-Diagonal-Down	Chart_Pie_PathToFillOpBmp_TFApex				
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.LightDownwardDiagonal);
                    break;

                case 37: //dsPat1_37_Heavy Diagonal	Chart_Pie_PathToFillOpBmp_TFApex				
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.DarkDownwardDiagonal);
                    break;

                case 38: // dsPat1_38_Strong Bubbles Reversed	Chart_Pie_PathToFillOpBmp_TFApex				
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 119, 187, 221, 238, 119, 187, 221, 238 };
                    break;

                case 39: // dsPat1_39_Crosshatch	Chart_Pie_PathToFillOpBmp_TFApex				
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.Cross);
                    break;

                case 40: // dsPat1_40_Crisscross, Cross Hachure   Vail; Strauss; Diocles Ramp1 Chart_Pie_PathToFillOpBmp_TFApex				
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x18, 0x18, 0x18, 0xff, 0xff, 0x18, 0x18, 0x18 };
                    break;

                case 42: // dsPat1_42_Ceiling Panel	BITMAP2 Chart_Pie_PathToFillOpBmp_TFApex				
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x18, 0xff, 0xff, 0x18, 0x18, 0xff, 0xff, 0x18 };
                    break;

                case 43: // dsPat1_43_Coarse Sieve Chart_Pie_PathToFillOpBmp_TFApex				
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x55, 0xff, 0x55, 0xff, 0x55, 0xff, 0x55, 0xff };
                    break;

                case 45: // dsPat1_45_Fine Weaves 2 Chart_Pie_PathToFillOpBmp_TFApex				
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x0f, 0x99, 0xf0, 0x60, 0xf0, 0x99, 0x0f, 0x06 };
                    break;

                case 46: // dsPat1_46_Small Brick Chart_Pie_PathToFillOpBmp_TFApex		BICK4			
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0xaa, 0x44, 0xaa, 0x11, 0xaa, 0x44, 0xaa, 0x11 };
                    break;

                case 47: // dsPat1_47_Squares	Chart_Pie_PathToFillOpBmp_TFApex				
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.SmallCheckerBoard);
                    break;

                case 48: // dsPat1_48_Big Confetti BITMAP3		Chart_Pie_PathToFillOpBmp_TFApex	
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.LargeConfetti);
                    break;

                case 49: // dsPat1_49_Mini Confetti Chart_Pie_PathToFillOpBmp_TFApex	
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.SmallConfetti);
                    break;

                case 50: // dsPat1_50_Small Spots Diocles Ramp 2 F_GARDEN_4 Chart_Pie_PathToFillOpBmp_TFOrchid3
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x00, 0xaa, 0x00, 0xaa, 0x00, 0xaa, 0x00, 0xaa };
                    break;

                case 51: // dsPat1_51_Radial Line
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x00, 0x08, 0x04, 0x02, 0x00, 0x20, 0x40, 0x80 };
                    break;

                case 52: // dsPat1_52_Few Dots
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.Percent05);
                    break;

                case 53: // dsPat1_53_Little Stone bitmap 7 Chart_Pie_PathToFillOpBmp_TFOrchid2 Mi http://www.w3.org/TR/SVG11/painting.html
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x08, 0x00, 0x00, 0x00 };
                    break;

                case 54: // dsPat1_54_Gift     1.2m or 1/8 in BORDER_N Chart_Pie_PathToFillOpBmp_TFApex
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x28, 0x44, 0x93, 0x44, 0x28, 0x10, 0x10, 0x10 };
                    break;

                case 55: // dsPat1_55_String Chart_Pie_PathToFillOpUsePicture_TFApex
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x22, 0x74, 0xf8, 0x71, 0x22, 0x17, 0x8f, 0x47 };
                    break;

                case 56: // dsPat1_56_Textile3 Chart_Pie_PathToFillOpUsePicture_TFApex
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0xa0, 0x40, 0x40, 0x55, 0x0a, 0x04, 0x04, 0x55 };
                    break;

                case 57: // dsPat1_57_Straw Webbing Chart_Pie_PathToFillOpUsePicture_TFApex:
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x02, 0x05, 0x88, 0x88, 0x88, 0x88, 0x50, 0x20 };
                    break;

                case 58: // dsPat1_58_Part Checker Chart_Pie_PathToFillOpUsePicture_TFPapyrus
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0xfb, 0xfb, 0x0b, 0x0b, 0x0b, 0x0b, 0xfb, 0x00 };
                    break;

                case 59: // dsPat1_59_Brick	F_GARDEN_15 Chart_Pie_PathToFillOpBmp_TFShape13
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.HorizontalBrick);
                    break;

                case 60: // dsPat1_60_Grain CONCRETE Chart_Pie_PathToFillOpUsePicture_TFGreen1
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0xaa, 0x00, 0x08, 0x00, 0x88, 0x00, 0x08, 0x00 };
                    break;

                case 61: // dsPat1_61_4 Squares Chart_Pie_PathToFillOpBmp_TFApex
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x22, 0x1c, 0x08, 0x10, 0x20, 0x40, 0x80, 0xc1 };
                    break;

                case 62: // dsPat1_62_Left Slit WallS10	Chart_Pie_PathToFillOpColor_TFApex
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x00, 0xaa, 0x00, 0x88, 0x41, 0x22, 0x14, 0x88 };
                    break;

                case 63: // dsPat1_63_Right Slit	Chart_Pie_PathToFillOpColor_TFApex
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x04, 0x0a, 0x00, 0x00, 0x40, 0xa0, 0x00, 0x00 };
                    break;

                case 64: // dsPat1_64_Pantile Chart_Pie_PathToFillOpBmp_TFModern1
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.Shingle);
                    break;

                case 65: // dsPat1_65_Right Slit2 Chart_Pie_PathToFillOpUsePicture_TFApex
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x02, 0x05, 0xf8, 0x20, 0x20, 0x50, 0x8f, 0x02 };
                    break;

                case 66: // dsPat1_66_Left Slit Chart_Pie_PathToFillOpBmp_TFModern1
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x02, 0x04, 0x08, 0x25, 0xaa, 0xff, 0x80, 0x01 };
                    break;

                case 67: // dsPat1_67_Hollow Round Chart_Pie_PathToFillOpBmp_TFGreen1
                    brush.Type = BrushType.Pattern;
                    brush.TextureStyle = BrushDescription.HatchToPattern(HatchStyle.Sphere);
                    break;

                case 68: // dsPat1_68_Bullets Valance
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x8a, 0x05, 0x002, 0x00, 0x02, 0x05, 0x8a, 0x55 };
                    break;

                case 69: // dsPat1_69_Checker Chart_Pie_PathToFillOpBmp_TFApex
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x0a, 0x05, 0x88, 0x52, 0x27, 0x4e, 0xa4, 0x11 };
                    break;

                case 70: // dsPat1_70_Grid0.1-QDot QDot Chart_Pie_PathToFillOpBmp_TF
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x81, 0x00, 0x18, 0x18, 0x18, 0x00, 0x81, 0x81 };
                    break;

                case 71: // dsPat1_71_Grid0.1-0dot
                    brush.Type = BrushType.Pattern;
                    brush.BitPattern = new byte[] { 0x44, 0x44, 0x7c, 0x44, 0x44, 0x44, 0xc7, 0x44 };
                    break;
            }

            return brush;
        }

        /// <summary>
        /// Reads the polyline again, as one section or MULTIPLE n sections, keeping a box per
        /// section and growing the projected box point by point. After Repair and CalcCentroid, the
        /// header counts parts and points from the repaired object, not from the file, and each
        /// part is written with the box of the file section at the same position. PEN clauses and
        /// SMOOTH are then consumed; the first other token is read and dropped, which is harmless
        /// since each object is reached by seeking.
        /// </summary>
        private unsafe void ImportPline(LayerDescription ld, BinaryReader mifSR,
            ImportObjectDescription objDescr, double[] transform)
        {
            string tok = ReadToken(mifSR, true);
            int partCnt = 0;
            if (tok.Equals("MULTIPLE")) partCnt = ReadCount(mifSR);
            else
            {
                partCnt = 1;
                // The token just read was the point count of the only section. It goes back into
                // the pushback slot for ReadCount, as in AnalyzePline.
                UnreadToken(tok);
            }
            Point[][] points = new Point[partCnt][];
            RectF projRect = new RectF(
                float.PositiveInfinity, float.NegativeInfinity,
                float.NegativeInfinity, float.PositiveInfinity);
            BoundingBox[] partRects = new BoundingBox[partCnt];
            for (int i = 0; i < partCnt; i++)
            {
                partRects[i] = BoundingBox.CreateEmptyBoundingBox();
                int pCnt = ReadCount(mifSR);
                points[i] = new Point[pCnt];
                for (int j = 0; j < pCnt; j++)
                {
                    points[i][j] = TransformPoint(
                        double.Parse(
                            ReadToken(mifSR, false),
                            CultureInfo.InvariantCulture),
                        double.Parse(
                            ReadToken(mifSR, false),
                            CultureInfo.InvariantCulture), 
                        transform);
                    partRects[i].Extend(points[i][j]);
                    projRect = projRect.AddL(ld.Projection.Project(points[i][j]));
                }
            }
            ld.AddBBox(objDescr.BoundingBox, projRect);
            UnboundGeoObject obj = new UnboundGeoObject(points, Point.Empty);
            obj.Repair(LayerType.Line);
            obj.CalcCentroid(LayerType.Line);
            RGX_GeoObjectHeader head = new RGX_GeoObjectHeader();
            head.BoundingBox = new RGX_BoundingBox(
                objDescr.BoundingBox);
            head.Centroid = obj.Centroid;
            head.ChildCount = obj.PartCount;
            head.ObjectIndex = ld.NextIndex - 1;
            head.ObjectSize = sizeof(RGX_GeoObjectHeader) + obj.PartCount * sizeof(RGX_ObjectPartHeader) +
                obj.TotalPointCount * 8;
            head.AggregationLocked = 0;
            head.WriteTo(ld.GeoDataWriter);

            for(int i = 0; i < obj.PartCount; i++)
            {
                Point[] t_points = obj.GetCoords(i);
                RGX_ObjectPartHeader ophead = new RGX_ObjectPartHeader();
                ophead.BoundingBox = new RGX_BoundingBox(partRects[i]);
                ophead.ChildCount = t_points.Length;
                ophead.ObjectSize = sizeof(RGX_ObjectPartHeader) + t_points.Length * 8;
                ophead.WriteTo(ld.GeoDataWriter);
                foreach (Point p in t_points)
                {
                    ld.GeoDataWriter.Write(p.X);
                    ld.GeoDataWriter.Write(p.Y);
                }
            }
            tok = ReadToken(mifSR, true);
            // The loop runs while the token is a PEN clause or SMOOTH. SMOOTH is consumed without
            // any effect on the pen or the geometry.
            for (; tok.StartsWith("PEN") || tok.Equals("SMOOTH"); tok = ReadToken(mifSR, true))
            {
                if (tok.StartsWith("PEN"))
                {
                    tok = ReadToParenthesis(mifSR, tok, true);
                    string[] penVals = tok.Split(',', '(', ')');
                    for (int i = 0; i < penVals.Length; i++)
                    {
                        if (penVals[i].Equals(string.Empty))
                        {
                            for (int j = i; j < penVals.Length - 1; j++)
                            {
                                penVals[j] = penVals[j + 1];
                            }
                            penVals[penVals.Length - 1] = "";
                        }
                    }
                    PenDescription pen = TransformPen(int.Parse(penVals[2]),
                        int.Parse(penVals[1]), int.Parse(penVals[3]));
                    if (ld.NextIndex == 1)
                        ld.DefaultRenderer.SetParameter("PEN_I", new object[] { -3, pen });
                    ld.DefaultRenderer.SetParameter("PEN_I", new object[] { ld.NextIndex - 1, pen });
                }
            }
        }

        /// <summary>
        /// Reads n polygons as AnalyzeRegion does, repairs the object as a region and computes its
        /// centroid. PEN, BRUSH and CENTER clauses are consumed before the header is written,
        /// because CENTER replaces the centroid that the header stores. With the identity
        /// transform, CENTER 8.5 49.2 sets the centroid to (8500000, 49200000).
        /// </summary>
        private unsafe void ImportRegion(LayerDescription ld, BinaryReader mifSR,
            ImportObjectDescription objDescr, double[] transform)
        {
            int partCnt = ReadCount(mifSR);
            Point[][] points = new Point[partCnt][];
            RectF projRect = new RectF(
                float.PositiveInfinity, float.NegativeInfinity,
                float.NegativeInfinity, float.PositiveInfinity);
            BoundingBox[] partRects = new BoundingBox[partCnt];
            for (int i = 0; i < partCnt; i++)
            {
                partRects[i] = BoundingBox.CreateEmptyBoundingBox();
                int pCnt = ReadCount(mifSR);
                points[i] = new Point[pCnt];
                for (int j = 0; j < pCnt; j++)
                {
                    string s1 = ReadToken(mifSR, false);
                    string s2 = ReadToken(mifSR, false);
                    points[i][j] = TransformPoint(
                        double.Parse(
                            s1,
                            CultureInfo.InvariantCulture),
                        double.Parse(
                            s2,
                            CultureInfo.InvariantCulture), 
                        transform);
                    partRects[i].Extend(points[i][j]);
                    projRect = projRect.AddL(ld.Projection.Project(points[i][j]));
                }
            }
            ld.AddBBox(objDescr.BoundingBox, projRect);
            UnboundGeoObject obj = new UnboundGeoObject(points, Point.Empty);
            obj.Repair(LayerType.Region);
            obj.CalcCentroid(LayerType.Region);
            string tok = ReadToken(mifSR, true);
            for (; tok.StartsWith("PEN") || tok.StartsWith("BRUSH") || tok.Equals("CENTER"); tok = ReadToken(mifSR, true))
            {
                if (tok.StartsWith("PEN"))
                {
                    tok = ReadToParenthesis(mifSR, tok, true);
                    string[] penVals = tok.Split(',', '(', ')');
                    for (int i = 0; i < penVals.Length; i++)
                    {
                        if (penVals[i].Equals(string.Empty))
                        {
                            for (int j = i; j < penVals.Length - 1; j++)
                            {
                                penVals[j] = penVals[j + 1];
                            }
                            penVals[penVals.Length - 1] = "";
                        }
                    }
                    PenDescription pen = TransformPen(int.Parse(penVals[2]),
                        int.Parse(penVals[1]), int.Parse(penVals[3]));
                    if (ld.NextIndex == 1)
                        ld.DefaultRenderer.SetParameter("PEN_I", new object[] { -3, pen });
                    ld.DefaultRenderer.SetParameter("PEN_I", new object[] { ld.NextIndex - 1, pen });
                }
                else if(tok.StartsWith("BRUSH"))
                {
                    tok = ReadToParenthesis(mifSR, tok, true);
                    string[] brushVals = tok.Split(',', '(', ')');
                    for (int i = 0; i < brushVals.Length; i++)
                    {
                        if (brushVals[i].Equals(string.Empty))
                        {
                            for (int j = i; j < brushVals.Length - 1; j++)
                            {
                                brushVals[j] = brushVals[j + 1];
                            }
                            brushVals[brushVals.Length - 1] = "";
                        }
                    }
                    BrushDescription brush;
                    // BRUSH(2,16777215,0) leaves BRUSH, 2, 16777215, 0 after the shift, so the
                    // pattern is 2, the foreground 16777215 and the background 0. With only two
                    // values, as in BRUSH(1,0), entry 3 is the shifted empty string and the
                    // background becomes -1, which means transparent.
                    if (brushVals.Length < 4 || brushVals[3].Equals(string.Empty))
                    {
                        brush = TransformBrush(int.Parse(brushVals[1]), int.Parse(brushVals[2]), -1);
                    }
                    else
                    {
                        brush = TransformBrush(int.Parse(brushVals[1]), int.Parse(brushVals[2]), int.Parse(brushVals[3]));
                    }
                    if (ld.NextIndex == 1)
                        ld.DefaultRenderer.SetParameter("BRUSH_I", new object[] { -3, brush });
                    ld.DefaultRenderer.SetParameter("BRUSH_I", new object[] { ld.NextIndex - 1, brush });
                }
                else
                {
                    Point p = TransformPoint(
                    double.Parse(
                        ReadToken(mifSR, false),
                        CultureInfo.InvariantCulture),
                    double.Parse(
                        ReadToken(mifSR, false),
                        CultureInfo.InvariantCulture),
                    transform);
                    obj.Centroid = p;
                }
            }
            // The header and part sizes come from the repaired object, and each part gets the box
            // of the polygon read at the same position.
            RGX_GeoObjectHeader head = new RGX_GeoObjectHeader();
            head.BoundingBox = new RGX_BoundingBox(
                objDescr.BoundingBox);
            head.Centroid = obj.Centroid;
            head.ChildCount = obj.PartCount;
            head.ObjectIndex = ld.NextIndex - 1;
            head.ObjectSize = sizeof(RGX_GeoObjectHeader) + obj.PartCount * sizeof(RGX_ObjectPartHeader) +
                obj.TotalPointCount * 8;
            head.AggregationLocked = 0;
            head.WriteTo(ld.GeoDataWriter);

            for (int i = 0; i < obj.PartCount; i++)
            {
                Point[] t_points = obj.GetCoords(i);
                RGX_ObjectPartHeader ophead = new RGX_ObjectPartHeader();
                ophead.BoundingBox = new RGX_BoundingBox(partRects[i]);
                ophead.ChildCount = t_points.Length;
                ophead.ObjectSize = sizeof(RGX_ObjectPartHeader) + t_points.Length * 8;
                ophead.WriteTo(ld.GeoDataWriter);
                foreach (Point p in t_points)
                {
                    ld.GeoDataWriter.Write(p.X);
                    ld.GeoDataWriter.Write(p.Y);
                }
            }
        }

        /// <summary>
        /// Turns the two corners into a four-point ring: corners (0,0) and (10,5) give (0,0),
        /// (10,0), (10,5), (0,5). The ring is treated as a one-part region, so PEN, BRUSH and
        /// CENTER are handled as in ImportRegion, and the single part header reuses the object's
        /// box.
        /// </summary>
        private unsafe void ImportRectangle(LayerDescription ld, BinaryReader mifSR,
            ImportObjectDescription objDescr, double[] transform)
        {
            RectF projRect = new RectF(
                float.PositiveInfinity, float.NegativeInfinity,
                float.NegativeInfinity, float.PositiveInfinity);
            Point p1 = TransformPoint(
                    double.Parse(
                        ReadToken(mifSR, false),
                        CultureInfo.InvariantCulture),
                    double.Parse(
                        ReadToken(mifSR, false),
                        CultureInfo.InvariantCulture),
                    transform);
            Point p3 = TransformPoint(
                double.Parse(
                    ReadToken(mifSR, false),
                    CultureInfo.InvariantCulture),
                double.Parse(
                    ReadToken(mifSR, false),
                    CultureInfo.InvariantCulture),
                transform);
            Point[] points = new Point[]{p1, new Point(p3.X, p1.Y), p3, new Point(p1.X, p3.Y)};
            foreach (Point p in points) projRect = projRect.AddL(ld.Projection.Project(p));
            ld.AddBBox(objDescr.BoundingBox, projRect);
            UnboundGeoObject obj = new UnboundGeoObject(new Point[][] { points }, Point.Empty);
            obj.Repair(LayerType.Region); // fake for the ring computasion dll
            obj.CalcCentroid(LayerType.Region);
            string tok = ReadToken(mifSR, true);
            for (; tok.StartsWith("PEN") || tok.StartsWith("BRUSH") || tok.Equals("CENTER"); tok = ReadToken(mifSR, true))
            {
                if (tok.StartsWith("PEN"))
                {
                    tok = ReadToParenthesis(mifSR, tok, true);
                    string[] penVals = tok.Split(',', '(', ')');
                    for (int i = 0; i < penVals.Length; i++)
                    {
                        if (penVals[i].Equals(string.Empty))
                        {
                            for (int j = i; j < penVals.Length - 1; j++)
                            {
                                penVals[j] = penVals[j + 1];
                            }
                            penVals[penVals.Length - 1] = "";
                        }
                    }
                    PenDescription pen = TransformPen(int.Parse(penVals[2]),
                        int.Parse(penVals[1]), int.Parse(penVals[3]));
                    if (ld.NextIndex == 1)
                        ld.DefaultRenderer.SetParameter("PEN_I", new object[] { -3, pen });
                    ld.DefaultRenderer.SetParameter("PEN_I", new object[] { ld.NextIndex - 1, pen });
                }
                else if (tok.StartsWith("BRUSH"))
                {
                    tok = ReadToParenthesis(mifSR, tok, true);
                    string[] brushVals = tok.Split(',', '(', ')');
                    for (int i = 0; i < brushVals.Length; i++)
                    {
                        if (brushVals[i].Equals(string.Empty))
                        {
                            for (int j = i; j < brushVals.Length - 1; j++)
                            {
                                brushVals[j] = brushVals[j + 1];
                            }
                            brushVals[brushVals.Length - 1] = "";
                        }
                    }
                    BrushDescription brush;
                    if (brushVals.Length < 4 || brushVals[3].Equals(string.Empty))
                    {
                        brush = TransformBrush(int.Parse(brushVals[1]), int.Parse(brushVals[2]), -1);
                    }
                    else
                    {
                        brush = TransformBrush(int.Parse(brushVals[1]), int.Parse(brushVals[2]), int.Parse(brushVals[3]));
                    }
                    if (ld.NextIndex == 1)
                        ld.DefaultRenderer.SetParameter("BRUSH_I", new object[] { -3, brush });
                    ld.DefaultRenderer.SetParameter("BRUSH_I", new object[] { ld.NextIndex - 1, brush });
                }
                else
                {
                    Point p = TransformPoint(
                    double.Parse(
                        ReadToken(mifSR, false),
                        CultureInfo.InvariantCulture),
                    double.Parse(
                        ReadToken(mifSR, false),
                        CultureInfo.InvariantCulture),
                    transform);
                    obj.Centroid = p;
                }
            }
            RGX_GeoObjectHeader head = new RGX_GeoObjectHeader();
            head.BoundingBox = new RGX_BoundingBox(
                objDescr.BoundingBox);
            head.Centroid = obj.Centroid;
            head.ChildCount = obj.PartCount;
            head.ObjectIndex = ld.NextIndex - 1;
            head.ObjectSize = sizeof(RGX_GeoObjectHeader) + obj.PartCount * sizeof(RGX_ObjectPartHeader) +
                obj.TotalPointCount * 8;
            head.AggregationLocked = 0;
            head.WriteTo(ld.GeoDataWriter);

            for (int i = 0; i < obj.PartCount; i++)
            {
                Point[] t_points = obj.GetCoords(i);
                RGX_ObjectPartHeader ophead = new RGX_ObjectPartHeader();
                ophead.BoundingBox = new RGX_BoundingBox(objDescr.BoundingBox);
                ophead.ChildCount = t_points.Length;
                ophead.ObjectSize = sizeof(RGX_ObjectPartHeader) + t_points.Length * 8;
                ophead.WriteTo(ld.GeoDataWriter);
                foreach (Point p in t_points)
                {
                    ld.GeoDataWriter.Write(p.X);
                    ld.GeoDataWriter.Write(p.Y);
                }
            }
        }

        /// <summary>
        /// Writes a Symbol-layer object whose header size counts no part header, only the points of
        /// part 0; a SYMBOL clause is handled as in ImportPoint.
        /// </summary>
        private unsafe void ImportMultipoint(LayerDescription ld, BinaryReader mifSR, 
            ImportObjectDescription objDescr, double[] transform)
        {
            // MULTIPOINT n: all n coordinates are read so the reader moves past them, but only the
            // first becomes geometry, the one point the header counts.
            int pointCount = int.Parse(ReadToken(mifSR, false));
            Point[][] points = new Point[1][];
            points[0] = new Point[1];
            RectF projRect = new RectF(
                float.PositiveInfinity, float.NegativeInfinity,
                float.NegativeInfinity, float.PositiveInfinity);
            for (int i = 0; i < pointCount; i++)
            {
                Point p = TransformPoint(
                        double.Parse(
                            ReadToken(mifSR, false),
                            CultureInfo.InvariantCulture),
                        double.Parse(
                            ReadToken(mifSR, false),
                            CultureInfo.InvariantCulture), 
                        transform);
                if (i == 0)
                {
                    points[0][0] = p;
                    projRect = projRect.AddL(ld.Projection.Project(p));
                }
            }
            ld.AddBBox(objDescr.BoundingBox, projRect);
            UnboundGeoObject obj = new UnboundGeoObject(points, Point.Empty);
            obj.Repair(LayerType.Symbol);
            obj.CalcCentroid(LayerType.Symbol);
            RGX_GeoObjectHeader head = new RGX_GeoObjectHeader();
            head.BoundingBox = new RGX_BoundingBox(objDescr.BoundingBox);
            head.Centroid = obj.Centroid;
            head.ChildCount = 1;
            head.ObjectIndex = ld.NextIndex - 1;
            head.ObjectSize = sizeof(RGX_GeoObjectHeader) + obj.TotalPointCount * 8;
            head.AggregationLocked = 0;
            head.WriteTo(ld.GeoDataWriter);
            foreach (Point p in obj.GetCoords(0))
            {
                ld.GeoDataWriter.Write(p.X);
                ld.GeoDataWriter.Write(p.Y);
            }
            string tok = ReadToken(mifSR, true);
            if (tok.StartsWith("SYMBOL"))
            {
                tok = ReadToParenthesis(mifSR, tok, true);
                string[] symbVals = tok.Split(',', '(', ')');
                SymbolDescription sd = CreateSymbol(symbVals);
                if(ld.NextIndex == 1)
                    ld.DefaultRenderer.SetParameter("SYMBOL_I", new object[]{-3, sd});
                ld.DefaultRenderer.SetParameter("SYMBOL_I", new object[]{head.ObjectIndex, sd});
            }
        }

        /// <summary>
        /// Applies TRANSFORM as x * t[0] + t[2] and y * t[1] + t[3], then stores degrees as rounded
        /// integer millionths. Results outside plus or minus 360 in x or 90 in y throw
        /// FormatException with Err_NoGeoCoordinates, so coordinates in large units such as metres
        /// fail here. An x beyond plus or minus 180 is wrapped once: 190.5 becomes 190500000 -
        /// 360000000 = -169500000.
        /// </summary>
        private Point TransformPoint(double x, double y, double[] transform)
        {
            int nx = (int)Math.Round((x * transform[0] + transform[2]) * 1000000);
            int ny = (int)Math.Round((y * transform[1] + transform[3]) * 1000000);
            if (nx < -360000000 || nx > 360000000) throw new FormatException("Err_NoGeoCoordinates");
            if (ny < -90000000 || ny > 90000000) throw new FormatException("Err_NoGeoCoordinates");
            if (nx < -180000000) nx += 360000000;
            if (nx > 180000000) nx -= 360000000;
            return new Point(
                nx,
                ny);
        }

        /// <summary>
        /// Only one token can be held; a second call before the next read replaces the first.
        /// </summary>
        private void UnreadToken(string token)
        {
            _storedToken = token;
        }

        /// <summary>
        /// Parses the next token as a count. A token that is not an integer makes int.Parse throw
        /// FormatException or OverflowException.
        /// </summary>
        private int ReadCount(BinaryReader sr)
        {
            int count = int.Parse(ReadToken(sr, false));
            // every counted entry needs at least one more byte of the file
            if (count < 0 || count > sr.BaseStream.Length - sr.BaseStream.Position)
                throw new FormatException("Err_TemplateFormat");
            return count;
        }

        /// <summary>
        /// Splits the MIF into tokens at whitespace. Leading whitespace is skipped, and a token
        /// ends at the next whitespace outside double quotes. The quote characters stay in the
        /// token, so "My Roads" comes back with its quotes and its inner space. At the end of the
        /// stream, whatever was gathered is returned, or "" when nothing was, and every later call
        /// returns "" again, which the callers use as the end marker.
        /// </summary>
        private string ReadToken(BinaryReader sr, bool toUpper)
        {
            if (_storedToken != null)
            {
                string result = _storedToken;
                _storedToken = null;
                return result;
            }
            bool isString = false;
            StringBuilder resultBuilder = new StringBuilder();
            while (true)
            {
                int c = sr.Read();
                // A quote toggles string mode and is still appended below, since it is not
                // whitespace.
                if (c == '"') isString = !isString;
                if (c < 0)
                {
                    if (!toUpper) return resultBuilder.ToString();
                    return resultBuilder.ToString().ToUpper(CultureInfo.InvariantCulture);
                }
                if (char.IsWhiteSpace((char)c) && !isString)
                {
                    if (resultBuilder.Length > 0)
                    {
                        if (!toUpper) return resultBuilder.ToString();
                        return resultBuilder.ToString().ToUpper(CultureInfo.InvariantCulture);
                    }
                }
                else resultBuilder.Append((char)c);
            }
        }

        /// <summary>
        /// Appends tokens until the text ends with ')'. At the end of the stream the tokenizer
        /// returns only empty strings, so that ends the file as malformed.
        /// </summary>
        private string ReadToParenthesis(BinaryReader sr, string tok, bool toUpper)
        {
            while (!tok.EndsWith(")"))
            {
                string next = ReadToken(sr, toUpper);
                if (next.Equals("")) throw new FormatException("Err_TemplateFormat");
                // Tokens are joined without a space, so "SYMBOL" and "(35,0,12)" give
                // "SYMBOL(35,0,12)". Only a ')' at the very end stops the loop.
                tok += next;
            }
            return tok;
        }

        /// <summary>
        /// Reads one MID field: every character up to the delimiter outside quotes, with no
        /// whitespace skipping, so spaces and a '\r' stay in the value for ImportData to trim. The
        /// delimiter itself is consumed. At the end of the stream the gathered text is returned, or
        /// "" when nothing was left. This overload never uses the pushback slot.
        /// </summary>
        private string ReadToken(BinaryReader sr, char delimiter, bool toUpper)
        {
            bool isString = false;
            StringBuilder resultBuilder = new StringBuilder();
            while (true)
            {
                int c = sr.Read();
                if (c == '"') isString = !isString;
                if (c < 0)
                {
                    if (!toUpper) return resultBuilder.ToString();
                    return resultBuilder.ToString().ToUpper(CultureInfo.InvariantCulture);
                }
                if (c == delimiter && !isString)
                {
                    if (!toUpper) return resultBuilder.ToString();
                    return resultBuilder.ToString().ToUpper(CultureInfo.InvariantCulture);
                }
                else resultBuilder.Append((char)c);
            }
        }

        /// <summary>
        /// Holds everything gathered for one geometry kind. The analysis fills keys, offsets and
        /// size estimates; CreateLayer opens the layer and one writer per stream and column; the
        /// write loop fills them; and Done closes them and finishes the layer. NextKey counts
        /// objects found during analysis and NextIndex objects written, so after a complete write
        /// loop both equal the object count.
        /// </summary>
        private class LayerDescription
        {
            public ILayer Layer;
            public BinaryWriter GeoDataWriter;
            public BinaryWriter SortOrderWriter;
            public BinaryWriter SortIndexWriter;
            public BinaryWriter GeoPointerWriter;
            public BinaryWriter ObjectKeyWriter;
            public BinaryWriter KeyIndexWriter;
            public BinaryWriter MapAnchorsWriter;
            public ILayerRenderer DefaultRenderer;
            public int NextKey = 0;
            public int NextIndex = 0;
            /// <summary>
            /// Byte estimate of the geometry stream, passed to AllocationHint.
            /// </summary>
            public long GeoDataSize = 0;
            public IProjection Projection = null;
            public BinaryWriter[] ColumnWriters = null;
            public List<ImportObjectDescription> ImportRefs = new List<ImportObjectDescription>();
            /// <summary>
            /// MID record offset per key, or -1 without a MID file. It is indexed by ObjectIndex
            /// because each Analyze method adds the offset in the same step that assigns the key.
            /// </summary>
            public List<long> MidOffsets = new List<long>();
            /// <summary>
            /// Geo and projected extents of all objects written, merged in AddBBox and passed to
            /// SetBoundingBox in Done.
            /// </summary>
            public BoundingBox BoundingBox = BoundingBox.CreateEmptyBoundingBox();
            public RectF ProjectedBoundingBox = new RectF(
                float.PositiveInfinity, float.NegativeInfinity,
                float.NegativeInfinity, float.PositiveInfinity);

            /// <summary>
            /// Creates the layer with the object count and geometry size from the analysis as
            /// allocation hint, adds one column per MID column at positions from 1, and opens
            /// writers on the layer's streams, all in one committed transaction with undo off.
            /// Column data goes through Unicode writers, so each char of a text block takes two
            /// bytes.
            /// </summary>
            public void CreateLayer(IProject project, LayerType lt,
                string title, ColumnDescription[] cols, IProjectFolder targetFolder)
            {
                Layer = project.CreateLayer(title, lt, targetFolder);
                Layer.StartTransaction("");
                try
                {
                    Layer.WriteLock();
                    Layer.Project.DeactivateUndoForCurrentTransaction();
                    Layer.AllocationHint(NextKey, cols.Length + 2, GeoDataSize, 0);
                    bool hasIDColumn = false;
                    ColumnWriters = new BinaryWriter[cols.Length];
                    for (int i = 0; i < cols.Length; i++)
                    {
                        IColumn column = Layer.AddColumn(
                            i + 1,
                            cols[i].name,
                            cols[i].type, 
                            cols[i].length);
                        // The first text column becomes the layer's ID column, used later for
                        // quick info and labels; only when one was chosen is the column at index 0
                        // removed.
                        if (cols[i].type == ColumnType.text && !hasIDColumn)
                        {
                            hasIDColumn = true;
                            Layer.IDColumn = column;
                        }
                        if (cols[i].type == ColumnType.floatingPoint)
                        {
                            column.DecimalPlaces = cols[i].decimals;
                            column.ShowThousandSeparator = true;
                        }
                        column.StatCalculationActive = false; // for better performance -> fix later
                        ColumnWriters[i] = new BinaryWriter(column.GetDataStream(false), Encoding.Unicode);
                    }
                    if (hasIDColumn) Layer.RemoveColumn(Layer.GetColumn(0).ColumnID);
                    LayerStreamBundle bundle = Layer.GetStreamBundle(false, false);
                    GeoDataWriter = new BinaryWriter(bundle.GeoDataStream);
                    SortOrderWriter = new BinaryWriter(bundle.SortOrderStream);
                    SortIndexWriter = new BinaryWriter(bundle.SortIndexStream);
                    GeoPointerWriter = new BinaryWriter(bundle.GeoPointerStream);
                    ObjectKeyWriter = new BinaryWriter(bundle.ObjectKeyStream);
                    KeyIndexWriter = new BinaryWriter(bundle.KeyIndexStream);
                    MapAnchorsWriter = new BinaryWriter(bundle.MapAnchorsStream);
                    DefaultRenderer = project.CreateLayerRenderer(1, Layer);
                    Layer.DefaultRenderer = DefaultRenderer;
                    // REFERENCE_FIXING_ACTIVE stays false while objects are written;
                    // ImportLicensed's second pass sets it to true.
                    DefaultRenderer.SetParameter("REFERENCE_FIXING_ACTIVE", false);
                    Projection = Layer.DefaultProjection;
                }
                finally
                {
                    Layer.CommitTransaction();
                }
            }

            public void AddBBox(BoundingBox bbox, RectF projectedBBox)
            {
                BoundingBox.Merge(bbox);
                ProjectedBoundingBox = ProjectedBoundingBox.CombineL(projectedBBox);
            }

            /// <summary>
            /// The geometry length must be read before GeoDataWriter is closed. The geo index is
            /// built from ImportRefs, whose entries carry the RgpOffset stored back in the write
            /// loop.
            /// </summary>
            public void Done()
            {
                long geoDataLength = GeoDataWriter.BaseStream.Position;
                GeoDataWriter.Close();
                SortOrderWriter.Close();
                SortIndexWriter.Close();
                GeoPointerWriter.Close();
                ObjectKeyWriter.Close();
                KeyIndexWriter.Close();
                MapAnchorsWriter.Close();
                foreach(BinaryWriter w in ColumnWriters) w.Close();
                Layer.ObjectCount = NextIndex;
                Layer.SetBoundingBox(BoundingBox, ProjectedBoundingBox);
                Layer.CreateGeoIndex(ImportRefs, geoDataLength, NextIndex);
            }
        }

        /// <summary>
        /// Parsed MID column type. length is set only for text columns and decimals only for
        /// floating-point columns; both are 0 otherwise.
        /// </summary>
        private struct ColumnDescription
        {
            public ColumnType type;
            public string name;
            public int length, decimals;
        };

        #region IImportFilter Member


        /// <summary>
        /// Lists the MIF and, when present, the MID found by replacing the last character with 'd',
        /// the same rule ImportLicensed uses; IsIncomplete builds its name by replacing the last
        /// three characters.
        /// </summary>
        public string[] GetTouchedFiles(string filename)
        {
            string midFileName = filename.Substring(0, filename.Length - 1) + "d";
            if (File.Exists(midFileName)) return new string[] { filename, midFileName };
            return new string[] { filename };
        }

        #endregion

    }
}
