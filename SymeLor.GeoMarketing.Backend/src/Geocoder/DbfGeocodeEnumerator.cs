/*
 * Streams GeocoderSourceItem values out of dBase table files, either one file or every .dbf file
 * directly inside a directory. Enumerate reads the fixed 32-byte table header and the field
 * descriptors, remembering where each known column sits inside a record. It then walks the
 * records, skipping deleted ones and those with certain name types, and slices the remembered
 * columns out of each record as text. Text is decoded with an encoding that GetEncoding picks from
 * an optional .cpg file next to the table, falling back to Encoding.Default. All work is lazy:
 * files are opened and read only as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using SymeLor.GeoMarketing.Interfaces;
using System.Globalization;
using SymeLor.GeoMarketing.Shared;
namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    /// <summary>
    /// Every member is static, and the only state is local to one enumeration.
    /// </summary>
    class DbfGeocodeEnumerator
    {
        /// <summary>
        /// Yields the items of each .dbf file in the directory in turn, so callers see one flat
        /// sequence; a missing directory yields nothing instead of throwing.
        /// </summary>
        public static IEnumerable<GeocoderSourceItem> EnumerateAll(string path)
        {
            DirectoryInfo di = new DirectoryInfo(path);
            if (di.Exists)
            {
                // GetFiles with only a pattern searches the top directory, not its subdirectories.
                FileInfo[] dbfArray = di.GetFiles("*.dbf");
                foreach (FileInfo fi in dbfArray)
                    foreach (GeocoderSourceItem gsi in Enumerate(fi.FullName))
                        yield return gsi;
            }
        }

        /// <summary>
        /// Iterator: nothing runs, not even the .cpg lookup, until the first MoveNext, and the file
        /// stays open until enumeration finishes or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<GeocoderSourceItem> Enumerate(string filename)
        {
            Encoding encoding = Encoding.Default;
            // The code page comes from a file with the same path and a .cpg extension; only its
            // first line is read, and an empty file gives "", which GetEncoding maps to
            // Encoding.Default.
            string cpgName = Path.ChangeExtension(filename, ".cpg");
            if (File.Exists(cpgName))
                using (StreamReader tr = new StreamReader(cpgName, Encoding.Default))
                    encoding = GetEncoding(tr.ReadLine() ?? "");
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            using (BinaryReader br = new BinaryReader(fs))
            {
                // Skips the version byte and the three date bytes, four bytes in total.
                br.ReadInt32();
                int recordCount = br.ReadInt32();
                // headerSize counts the 32-byte table header, all 32-byte field descriptors and
                // the single terminator byte.
                ushort headerSize = br.ReadUInt16();
                ushort recordSize = br.ReadUInt16();
                // recordSize includes the leading deletion flag, which the record loop reads
                // separately as status, so the payload buffer is one byte shorter.
                --recordSize; //reserve byte
                // Skips the 20 reserved bytes, leaving the reader at the first field descriptor at
                // byte 32.
                br.ReadInt64(); br.ReadInt64(); br.ReadInt32();
                // Integer division drops the terminator byte; for example a header of 32 + 21 * 32
                // + 1 = 705 bytes gives (705 - 32) / 32 = 21 fields.
                int fieldCount = (headerSize - 32) / 32;

                // Each pair holds a column's start within the record payload and its width, read
                // back as [0] and [1]; columns not present in the file keep the default pair.
                PairOf<ushort> idOffset = default(PairOf<ushort>);
                PairOf<ushort> nameOffset = default(PairOf<ushort>);
                PairOf<ushort> nameTypeOffset = default(PairOf<ushort>);
                PairOf<ushort> lorderOffset = default(PairOf<ushort>);
                PairOf<ushort> rorderOffset = default(PairOf<ushort>);
                PairOf<ushort> lstructOffset = default(PairOf<ushort>);
                PairOf<ushort> rstructOffset = default(PairOf<ushort>);
                PairOf<ushort> lpcOffset = default(PairOf<ushort>);
                PairOf<ushort> rpcOffset = default(PairOf<ushort>);
                PairOf<ushort> lffOffset = default(PairOf<ushort>);
                PairOf<ushort> rffOffset = default(PairOf<ushort>);
                PairOf<ushort> ltfOffset = default(PairOf<ushort>);
                PairOf<ushort> rtfOffset = default(PairOf<ushort>);
                PairOf<ushort> llaxordOffset = default(PairOf<ushort>);
                PairOf<ushort> rlaxordOffset = default(PairOf<ushort>);
                PairOf<ushort> llaxonOffset = default(PairOf<ushort>);
                PairOf<ushort> rlaxonOffset = default(PairOf<ushort>);
                PairOf<ushort> laxonOffset = default(PairOf<ushort>);
                PairOf<ushort> raxonOffset = default(PairOf<ushort>);
                PairOf<ushort> rlaxonlcOffset = default(PairOf<ushort>);
                PairOf<ushort> llaxonlcOffset = default(PairOf<ushort>);
                // Running sum of the widths of the preceding fields, which equals the start of the
                // current field because dBase fields are laid out back to back in descriptor
                // order.
                ushort offset = 0;
                for (int i = 0; i < fieldCount; i++)
                {
                    // Each descriptor is 32 bytes: an 11-byte NUL-padded name, a type byte, four
                    // address bytes, the length byte, and 15 remaining bytes skipped at the end of
                    // the iteration.
                    byte[] field_name = br.ReadBytes(11);
                    string field = ExtractDBFString(field_name, 0, 11, Encoding.ASCII);
                    br.ReadByte();
                    br.ReadInt32();
                    byte field_length = br.ReadByte();
                    // Matching is case-insensitive; unknown columns are ignored but their width is
                    // still added to offset, and if a name appears twice the later descriptor
                    // wins.
                    switch (field.ToLowerInvariant())
                    {
                        case "id":
                            idOffset = new PairOf<ushort>(offset, field_length);
                            break;
                        case "fullname":
                            nameOffset = new PairOf<ushort>(offset, field_length);
                            break;
                        case "nametyp":
                            nameTypeOffset = new PairOf<ushort>(offset, field_length);
                            break;
                        case "l_order08":
                            lorderOffset = new PairOf<ushort>(offset, field_length);
                            break;
                        case "r_order08":
                            rorderOffset = new PairOf<ushort>(offset, field_length);
                            break;
                        case "l_pc":
                            lpcOffset = new PairOf<ushort>(offset, field_length);
                            break;
                        case "r_pc":
                            rpcOffset = new PairOf<ushort>(offset, field_length);
                            break;
                        case "l_struct":
                            lstructOffset = new PairOf<ushort>(offset, field_length);
                            break;
                        case "r_struct":
                            rstructOffset = new PairOf<ushort>(offset, field_length);
                            break;
                        case "l_f_f_add":
                            lffOffset = new PairOf<ushort>(offset, field_length);
                            break;
                        case "l_t_f_add":
                            ltfOffset = new PairOf<ushort>(offset, field_length);
                            break;
                        case "r_f_f_add":
                            rffOffset = new PairOf<ushort>(offset, field_length);
                            break;
                        case "r_t_f_add":
                            rtfOffset = new PairOf<ushort>(offset, field_length);
                            break;
                        case "l_laxord":
                            llaxordOffset = new PairOf<ushort>(offset, field_length);
                            break;
                        case "r_laxord":
                            rlaxordOffset = new PairOf<ushort>(offset, field_length);
                            break;
                        case "l_laxon":
                            llaxonOffset = new PairOf<ushort>(offset, field_length);
                            break;
                        case "r_laxon":
                            rlaxonOffset = new PairOf<ushort>(offset, field_length);
                            break;
                        case "l_axon":
                            laxonOffset = new PairOf<ushort>(offset, field_length);
                            break;
                        case "r_axon":
                            raxonOffset = new PairOf<ushort>(offset, field_length);
                            break;
                        case "l_laxonlc":
                            llaxonlcOffset = new PairOf<ushort>(offset, field_length);
                            break;
                        case "r_laxonlc":
                            rlaxonlcOffset = new PairOf<ushort>(offset, field_length);
                            break;
                    }
                    // Must run for every field, matched or not, or every later column start would
                    // be wrong.
                    offset += field_length;
                    br.ReadInt64(); br.ReadInt32(); br.ReadInt16(); br.ReadByte();
                }
                // Consumes the header terminator byte so the stream sits on the first record's
                // deletion flag.
                br.ReadByte();

                for (int i = 0; i < recordCount; i++)
                {
                    byte status = br.ReadByte();
                    byte[] record = br.ReadBytes(recordSize);
                    // An asterisk in the flag byte marks a deleted record, which is read past but
                    // not yielded.
                    if (status != '*')
                    {
                        // Lowercased before comparison, so the "rn" test below ignores case.
                        string nameType = ExtractDBFString(record, nameTypeOffset[0], nameTypeOffset[1], encoding).ToLowerInvariant();
                        // Records with any of these five name types are dropped; all others become
                        // items.
                        if (!nameType.Equals("rn") && !nameType.Equals("4") && !nameType.Equals("8") && !nameType.Equals("20") && !nameType.Equals("66"))
                        {
                            GeocoderSourceItem gsi = default(GeocoderSourceItem);
                            gsi.Id = ExtractDBFString(record, idOffset[0], idOffset[1], encoding);
                            gsi.Name = ExtractDBFString(record, nameOffset[0], nameOffset[1], encoding);
                            gsi.CityCodeLeft = ExtractDBFString(record, lorderOffset[0], lorderOffset[1], encoding);
                            gsi.CityCodeRight = ExtractDBFString(record, rorderOffset[0], rorderOffset[1], encoding);
                            gsi.PostcodeLeft = ExtractDBFString(record, lpcOffset[0], lpcOffset[1], encoding);
                            gsi.PostcodeRight = ExtractDBFString(record, rpcOffset[0], rpcOffset[1], encoding);
                            // byte.Parse throws a FormatException for empty or non-numeric text
                            // and an OverflowException above 255; the exception surfaces from the
                            // caller's MoveNext and ends the enumeration of this file.
                            gsi.HouseNumberStructLeft = byte.Parse(ExtractDBFString(record, lstructOffset[0], lstructOffset[1], encoding));
                            gsi.HouseNumberStructRight = byte.Parse(ExtractDBFString(record, rstructOffset[0], rstructOffset[1], encoding));
                            gsi.FromHouseNumberLeft = ExtractDBFString(record, lffOffset[0], lffOffset[1], encoding);
                            gsi.ToHouseNumberLeft = ExtractDBFString(record, ltfOffset[0], ltfOffset[1], encoding);
                            gsi.FromHouseNumberRight = ExtractDBFString(record, rffOffset[0], rffOffset[1], encoding);
                            gsi.ToHouseNumberRight = ExtractDBFString(record, rtfOffset[0], rtfOffset[1], encoding);
                            string llaxord = ExtractDBFString(record, llaxordOffset[0], llaxordOffset[1], encoding);
                            string rlaxord = ExtractDBFString(record, rlaxordOffset[0], rlaxordOffset[1], encoding);
                            // The order value picks which columns name the city: "9" takes the
                            // city from the l_axon column and the district from l_laxon, "8" takes
                            // the city from l_laxon with no district, and anything else gives an
                            // empty city name and a null district.
                            if (llaxord.Equals("9"))
                            {
                                gsi.CityNameLeft = ExtractDBFString(record, laxonOffset[0], laxonOffset[1], encoding);
                                gsi.CityDistrictNameLeft = ExtractDBFString(record, llaxonOffset[0], llaxonOffset[1], encoding);
                            }
                            else if (llaxord.Equals("8"))
                            {
                                gsi.CityNameLeft = ExtractDBFString(record, llaxonOffset[0], llaxonOffset[1], encoding);
                                gsi.CityDistrictNameLeft = null;
                            }
                            else
                            {
                                gsi.CityNameLeft = "";
                                gsi.CityDistrictNameLeft = null;
                            }
                            // Same choice for the right side, using the r_ columns.
                            if (rlaxord.Equals("9"))
                            {
                                gsi.CityNameRight = ExtractDBFString(record, raxonOffset[0], raxonOffset[1], encoding);
                                gsi.CityDistrictNameRight = ExtractDBFString(record, rlaxonOffset[0], rlaxonOffset[1], encoding);
                            }
                            else if (rlaxord.Equals("8"))
                            {
                                gsi.CityNameRight = ExtractDBFString(record, rlaxonOffset[0], rlaxonOffset[1], encoding);
                                gsi.CityDistrictNameRight = null;
                            }
                            else
                            {
                                gsi.CityNameRight = "";
                                gsi.CityDistrictNameRight = null;
                            }
                            // Language codes are copied for both sides whatever the order value
                            // is.
                            gsi.CityLanguageCodeRight = ExtractDBFString(record, rlaxonlcOffset[0], rlaxonlcOffset[1], encoding);
                            gsi.CityLanguageCodeLeft = ExtractDBFString(record, llaxonlcOffset[0], llaxonlcOffset[1], encoding);

                            yield return gsi;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decodes a fixed-width dBase field, stopping at the first NUL byte within it, then trims
        /// the padding spaces; for example the bytes "AB  " and "AB\0\0" both give "AB".
        /// </summary>
        static string ExtractDBFString(byte[] buffer, int offset, int length, Encoding enc)
        {
            // A negative length means the field runs to the end of the buffer.
            if (length < 0)
                length = buffer.Length - offset;
            // Searching only within offset..offset+length keeps a NUL belonging to the next field
            // from cutting this one.
            int eos = Array.IndexOf(buffer, (byte)0, offset, length);
            if (eos < 0)
                return enc.GetString(buffer, offset, length).Trim();

            // eos is an absolute index into buffer, so the byte count is eos minus offset.
            return enc.GetString(buffer, offset, eos - offset).Trim();
        }

        /// <summary>
        /// Maps the text of a .cpg file to an Encoding; unrecognized or empty text gives
        /// Encoding.Default.
        /// </summary>
        private static Encoding GetEncoding(string encodingName)
        {
            Encoding result = null;
            // Normalizes for matching: "UTF-8" becomes "utf8" and "ISO 8859-1" becomes "iso
            // 88591".
            encodingName = encodingName.Trim().ToLower(CultureInfo.InvariantCulture).Replace("-", "");
            // Only text before the first semicolon counts, split into space-separated tokens.
            string[] elements = encodingName.Split(new Char[] { ';' })[0].Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Tokens are tried from the last one back, so the code page number in text such as
            // "ANSI 1252" is found first.
            Array.Reverse(elements);
            // Every switch case, including the default, sets a non-null result, so the loop only
            // ever examines the last token.
            foreach (string element in elements)
            {
                switch (element.Trim().ToLowerInvariant())
                {
                    // The token "oem" maps to code page 437.
                    case "oem":
                        result = Encoding.GetEncoding(437);
                        break;
                    case "437":
                    case "708":
                    case "720":
                    case "737":
                    case "775":
                    case "850":
                    case "852":
                    case "855":
                    case "857":
                    case "860":
                    case "861":
                    case "862":
                    case "863":
                    case "864":
                    case "865":
                    case "866":
                    case "869":
                    case "932":
                    case "936":
                    case "950":
                        // These tokens are plain numeric code pages, so the token itself is parsed
                        // as the code page number.
                        result = Encoding.GetEncoding(int.Parse(element));
                        break;
                    case "1250":
                    case "1251":
                    case "1252":
                    case "1253":
                    case "1254":
                    case "1255":
                    case "1256":
                    case "1257":
                    case "1258":
                        // A bare Windows code page number such as "1251" becomes the name
                        // "windows-1251".
                        result = Encoding.GetEncoding("windows-" + element); //IANA standard
                        break;
                    case "windows1250":
                    case "windows1251":
                    case "windows1252":
                    case "windows1253":
                    case "windows1254":
                    case "windows1255":
                    case "windows1256":
                    case "windows1257":
                    case "windows1258":
                        // Hyphens were removed earlier, so "windows-1251" arrives as "windows1251"
                        // and Substring(7) recovers "1251".
                        result = Encoding.GetEncoding("windows-" + element.Substring(7)); //IANA standard
                        break;
                    case "big5":
                        result = Encoding.GetEncoding("big5");
                        break;
                    case "sjis":
                        result = Encoding.GetEncoding("shift_jis");
                        break;
                    case "88591":
                    case "88592":
                    case "88593":
                    case "88594":
                    case "88595":
                    case "88596":
                    case "88597":
                    case "88598":
                    case "88599":
                    case "885910":
                    case "885913":
                    case "885915":
                        // Splits after the first four digits: "88591" becomes "ISO-8859-1" and
                        // "885915" becomes "ISO-8859-15".
                        result = Encoding.GetEncoding("ISO-" + element.Substring(0, 4) + "-" + element.Substring(4)); //IANA standard
                        break;
                    case "euc":
                        result = Encoding.GetEncoding("euc-jp"); //IANA standard
                        break;
                    case "utf8":
                        result = Encoding.UTF8;
                        break;
                    // Any unknown last token falls back to the default, even if an earlier token
                    // would have matched.
                    default:
                        result = Encoding.Default;
                        break;
                }
                if (result != null)
                    break;
            }
            // Reached with null only when there were no tokens, such as an empty or all-space
            // line.
            if (result == null)
                result = Encoding.Default;
            return result;
        }
    }
}
