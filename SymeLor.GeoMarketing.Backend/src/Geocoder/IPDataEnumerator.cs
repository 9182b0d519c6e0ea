/*
 * Streams IP-to-position records from comma-separated text files, one address per line. Each
 * method throws IOException when the file is absent, reads the file line by line, and yields an
 * IPRange only for lines with exactly three non-empty fields. The first field must parse as an IP
 * address, the second as latitude and the third as longitude. Start and end address are the same,
 * and the position stores longitude as X and latitude as Y, both scaled by one million and
 * truncated to int. Lines failing any check are skipped silently, and the two methods run
 * identical code without checking the address family.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    public class IPDataEnumerator
    {
        /// <summary>
        /// Return an enumerator that iterates over all IPv4 ranges of a file.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static IEnumerable<IPRange> EnumerateIPv4Source(string filename)
        {
            // Because the whole method is an iterator, this check and its exception happen on the
            // first MoveNext, not when the method is called.
            if (!File.Exists(filename))
            {
                throw new IOException();
            }
            // Encoding.Default is the platform's default code page, so non-ASCII bytes decode
            // according to the machine running it.
            StreamReader myFile = new StreamReader(filename, Encoding.Default);
            // The finally closes the reader both when the file is read to its end and when a
            // caller stops early, since disposing the enumerator runs it.
            try
            {
            while (!myFile.EndOfStream)
            {
                string line = myFile.ReadLine();
                if (!String.IsNullOrEmpty(line))
                {
                    var values = line.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (values.Length == 3) // only IP and coordinates, ip blocks not supported at the moment
                    {
                        IPRange range = new IPRange();
                        IPAddress startIP;
                        // A line whose first field is not an address is skipped.
                        if (IPAddress.TryParse(values[0], out startIP))
                        {
                            range.StartIP = startIP;
                            range.EndIP = startIP;
                            double latitude;
                            double longitude;
                            // Invariant culture means the decimal separator must be a dot whatever
                            // the machine's locale.
                            if (!double.TryParse(values[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out latitude) ||
                                !double.TryParse(values[2], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out longitude))
                            {
                                range.Position = new System.Drawing.Point(Int32.MinValue, Int32.MinValue);
                            }
                            else
                            {
                                // Example: latitude 48.5 and longitude 11.25 give Point(11250000,
                                // 48500000); the cast truncates toward zero, and values within
                                // ±180 degrees fit in int.
                                range.Position = new System.Drawing.Point((int)(longitude * 1000000), (int)(latitude * 1000000));
                                yield return range;
                            }
                        }
                    }
                }
            }
            }
            finally
            {
                myFile.Close();
            }
        }

        /// <summary>
        /// Return an enumerator that iterates over all IPv6 ranges of a file.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static IEnumerable<IPRange> EnumerateIPv6Source(string filename)
        {
            // Repeats the IPv4 method step for step, including the lazy existence check and
            // skipped lines.
            if (!File.Exists(filename))
            {
                throw new IOException();
            }
            StreamReader myFile = new StreamReader(filename, Encoding.Default);
            try
            {
            while (!myFile.EndOfStream)
            {
                string line = myFile.ReadLine();
                if (!String.IsNullOrEmpty(line))
                {
                    var values = line.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (values.Length == 3) // only IP and coordinates, ip blocks not supported at the moment
                    {
                        IPRange range = new IPRange();
                        IPAddress startIP;
                        if (IPAddress.TryParse(values[0], out startIP))
                        {
                            range.StartIP = startIP;
                            range.EndIP = startIP;
                            double latitude;
                            double longitude;
                            if (!double.TryParse(values[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out latitude) ||
                                !double.TryParse(values[2], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out longitude))
                            {
                                range.Position = new System.Drawing.Point(Int32.MinValue, Int32.MinValue);
                            }
                            else
                            {
                                range.Position = new System.Drawing.Point((int)(longitude * 1000000), (int)(latitude * 1000000));
                                yield return range;
                            }
                        }
                    }
                }
            }
            }
            finally
            {
                myFile.Close();
            }
        }
    }
}
