namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    using SymeLor.GeoMarketing.Interfaces;
    using SymeLor.GeoMarketing.Shared;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// Implementation of a backend feature which supports searching for addresses,
    /// cities and postcodes.
    /// </summary>
    public partial class Geocoder : ProjectMember, IGeocoder
    {
        /// <summary>
        /// Builds the letters from firstLetter to lastLetter inclusive, lower-cased, and 0 stands
        /// for "no letter". A 0 start gives a rising list with 0 in slot 0, so lastLetter 'c' gives
        /// {0, 'a', 'b', 'c'}. A 0 end gives a falling list with 0 in the last slot, so firstLetter
        /// 'c' gives {'c', 'b', 'a', 0}.
        /// </summary>
        private void GetLetterSequence(char firstLetter, char lastLetter, out char[] letters)
        {
            if (firstLetter == 0)
            {
                if (lastLetter == 0)
                {
                    letters = new char[1] { (char)0 };
                }
                else if (lastLetter < 'a')
                {
                    char first = (char)0;
                    char last = Char.ToLowerInvariant(lastLetter);
                    letters = new char[last - first + 1];
                    // Slot 0 is left at its default value 0, the "no letter" entry. The loop fills
                    // the letters after the chosen base character.
                    for (int a = 1; a < letters.Length; a++)
                    {
                        letters[a] = (char)(first + a);
                    }
                }
                else if (lastLetter > 'z')
                {
                    char first = 'z';
                    char last = Char.ToLowerInvariant(lastLetter);
                    letters = new char[last - first + 1];
                    for (int a = 1; a < letters.Length; a++)
                    {
                        letters[a] = (char)(first + a);
                    }
                }
                else
                {
                    char first = '`';
                    char last = Char.ToLowerInvariant(lastLetter);
                    letters = new char[last - first + 1];
                    for (int a = 1; a < letters.Length; a++)
                    {
                        letters[a] = (char)(first + a);
                    }
                }
            }
            else if (lastLetter == 0)
            {
                if (firstLetter < 'a')
                {
                    char first = Char.ToLowerInvariant(firstLetter);
                    char last = (char)0;
                    letters = new char[first - last + 1];
                    // The last slot is left at 0 so the sequence ends with "no letter".
                    for (int a = 0; a < letters.Length - 1; a++)
                    {
                        letters[a] = (char)(first - a);
                    }
                }
                else if (firstLetter > 'z')
                {
                    char first = Char.ToLowerInvariant(firstLetter);
                    char last = 'z';
                    letters = new char[first - last + 1];
                    for (int a = 0; a < letters.Length - 1; a++)
                    {
                        letters[a] = (char)(first - a);
                    }
                }
                else
                {
                    char first = Char.ToLowerInvariant(firstLetter);
                    char last = '`';
                    letters = new char[first - last + 1];
                    for (int a = 0; a < letters.Length - 1; a++)
                    {
                        letters[a] = (char)(first - a);
                    }
                }
            }
            else
            {
                // With both letters present, the order is kept in either direction. For example,
                // 'c' to 'a' gives {'c', 'b', 'a'}.
                char first = Char.ToLowerInvariant(firstLetter);
                char last = Char.ToLowerInvariant(lastLetter);
                if (first == last)
                {
                    letters = new char[] { first };
                }
                else if (first < last)
                {
                    letters = new char[last - first + 1];
                    for (int a = 0; a < letters.Length; a++)
                    {
                        letters[a] = (char)(first + a);
                    }
                }
                else
                {
                    letters = new char[first - last + 1];
                    for (int a = 0; a < letters.Length; a++)
                    {
                        letters[a] = (char)(first - a);
                    }
                }
            }
        }
        /// <summary>
        /// Adds full list of numbers between a and b, depending on sequence type.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="structure"></param>
        /// <param name="numList"></param>
        private void AddNumSequence(int a, int b,
            HouseNumberOrder structure, List<int> numList)
        {
            // Both ends are excluded. Even and Odd step by 2, so a = 2 and b = 10 add 4, 6 and 8,
            // and any other order adds nothing.
            switch (structure)
            {
                case HouseNumberOrder.Mixed:
                case HouseNumberOrder.AlphaNumericMixed:
                    {
                        for (int i = a + 1; i < b; i++)
                            numList.Add(i);
                        break;
                    }
                case HouseNumberOrder.Even:
                    {
                        for (int i = a + 2; i < b; i += 2)
                            numList.Add(i);
                        break;
                    }
                case HouseNumberOrder.Odd:
                    {
                        for (int i = a + 2; i < b; i += 2)
                            numList.Add(i);
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// For the given vertices with the given lengths estimate the point which has
        /// the given distance fraction from the vertex 0 and an offset of meter left
        /// of the path (towards which could be determined by order of points in the vertex
        /// array).
        /// </summary>
        private Point Interpolate(Point[] coords, double[] lengths, double fraction,
            double offset)
        {
            // A single vertex has no segment to walk, so the offset is ignored and the vertex
            // itself is returned.
            if (coords.Length == 1)
            {
                return coords[0];
            }

            // The last entry of lengths is the total path length and entries 0 to Length-2 are the
            // segment lengths, so fraction scales the whole path. For example, lengths {3, 4, 7}
            // and fraction 0.5 give a target of 3.5, which lands in the second segment at (3.5 -
            // 3) / 4 = 0.125.
            double targetLength = fraction * lengths[lengths.Length - 1];
            double currentLength = 0;
            for (int a = 0; a < lengths.Length - 1; a++)
            {
                if (targetLength <= currentLength + lengths[a])
                {
                    double frac = (targetLength - currentLength) / lengths[a];
                    return Interpolate(coords[a], coords[a + 1], lengths[a], frac, offset);
                }
                currentLength += lengths[a];
            }

            // This is reached only when the target lies beyond the summed segment lengths, for
            // instance through rounding at fraction 1.0. The point is then pinned to the end of
            // the last segment.
            return Interpolate(coords[coords.Length - 2], coords[coords.Length - 1], lengths[lengths.Length - 2], 1.0, offset);
        }

        /// <summary>
        /// For the given edge with the given view plane length estimate the point which
        /// has the given distance fraction (relative to view plane length from vertex p)
        /// from point p and an offset of meter left of the edge (towards which could be
        /// determined by the arrangement of p and q)
        /// </summary>
        private Point Interpolate(Point p, Point q, double length, double fraction,
            double offset)
        {
            // The point is linear between p (fraction 0) and q (fraction 1). For example, p (0,0),
            // q (100,0) and fraction 0.25 give (25,0).
            Point r = new Point(
                (int)(Math.Round((fraction * q.X) + ((1.0 - fraction) * p.X))),
                (int)(Math.Round((fraction * q.Y) + ((1.0 - fraction) * p.Y))));

            // With no offset the point stays on the edge, which also avoids dividing by length
            // when length is zero.
            if (offset == 0.0)
            {
                return r;
            }

            Point f;
            f = new Point();

            // Coordinates are read as millionths of a degree. r.Y / 1e6 is the latitude in
            // degrees, and its cosine corrects the X (longitude) scale so the offset keeps the
            // same ground length in both axes.
            var cos = Math.Cos(
                (double)r.Y * Math.PI / 180.0 / 1000000.0);

            // (q.Y - p.Y, p.X - q.X) is the edge direction turned by a right angle, divided by
            // length to give a unit step. The side it points to flips when p and q are swapped.
            f.X = (int)Math.Round(
               (double)r.X + ((double)(q.Y - p.Y) / cos / length * offset));

            f.Y = (int)Math.Round(
                (double)r.Y + ((double)(p.X - q.X) * cos / length * offset));

            return f;
        }

        /// <summary>
        /// Find a street link with the given city (including district) name
        /// in the encapsulated component and return its StreetId if exists,
        /// otherwise return -1.
        /// This method is used when reading the intersections file
        /// and there is some uncertainty with the relative order of the
        /// related backend components.
        /// </summary>
        /// <param name="pid">The ids of the given city and district.</param>
        /// <returns>The StreetId of the street link or -1, if not exists.</returns>
        public StreetId HasStreetWithCityName(PartId pid)
        {
            // This returns the first street, in index order, whose name equals the city or
            // district name. The all -1 id signals that none was found.
            foreach (int postcodeIndex in _citypartToPostcodeIndex.GetValues(pid))
            {
                foreach (var kv in _streetIdToIndex.GetValuesPCP(postcodeIndex, pid.CityIndex, pid.PartIndex))
                {

                    if (GetStreetName(kv.Key.StreetNameIndex).Equals(GetCityName(new NameId(pid.CityIndex, pid.PartIndex, 0))))
                    {
                        return kv.Key;
                    }
                }
            }
            return new StreetId
            {
                StreetNameIndex = -1,
                CityIndex = -1,
                PartIndex = -1,
                PostcodeIndex = -1
            };
        }
        /// <summary>
        /// Returns the unique street city index of the given postcode index
        /// If not unique it returns -1 
        /// </summary>
        private int GetCityIndex(int postcodeIndex)
        {
            // Returns -1 both when the postcode has no streets and when its streets belong to more
            // than one city.
            bool unique = true;
            int id = -1;
            foreach (var kv in _streetIdToIndex.GetValuesP(postcodeIndex))
            {

                if (kv.Key.CityIndex != id)
                {
                    if (id >= 0)
                    {
                        unique = false;
                        break;
                    }
                    else
                        id = kv.Key.CityIndex;
                }
            }
            if (unique)
                return id;
            else
                return -1;
        }
        /// <summary>
        /// Gets the layers the backend functionality depends on.
        /// </summary>
        /// <value>The layers the backend functionality depends on.</value>
        public ILayer[] ReferencedLayers
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction localTransaction = StartAndGetTransaction(null);
                try
                {
                    ReadLock(localTransaction);
                    if (_extendedDataCached == false)
                    {
                        LoadExtendedData();
                    }
                    Dictionary<int, ILayer> layerDict = new Dictionary<int, ILayer>();
                    foreach (SectionData sd in _localStreetIndexToSectionData.GetAll())
                    {
                        // The upper 32 bits of an ObjectId hold the layer id. The dictionary asks
                        // the project for each layer only once.
                        int layerId = (int)(sd.ObjectId >> 32);
                        if (layerDict.ContainsKey(layerId) == false)
                        {
                            Layer layer = _project.GetLayer(Tools.CreateResourceKey(ProjectResourceType.Layer, layerId)) as Layer;
                            layerDict[layerId] = layer;
                        }
                    }
                    ILayer[] layers = new ILayer[layerDict.Count];
                    layerDict.Values.CopyTo(layers, 0);
                    return layers;
                }
                catch
                {
                    RollbackTransaction();
                    throw;
                }
                finally
                {
                    CommitTransaction();
                }
            }
        }
        /// <summary>
        /// Retrieve the geo object for the given object id.
        /// </summary>
        /// <param name="objectId">The object id.</param>
        /// <returns></returns>
        private IGeoObject GetGeoObject(long objectId)
        {
            // The upper 32 bits hold the layer id and the lower 32 bits hold the geo object id
            // inside that layer. A missing layer gives null.
            int layerId = (int)(objectId >> 32);
            int geoObjectId = (int)(objectId & 0xFFFFFFFFL);
            string key = Tools.CreateResourceKey(ProjectResourceType.Layer, layerId);
            Layer layer = _project.GetLayer(key) as Layer;
            if (layer == null)
            {
                return null;
            }
            layer.StartAndGetTransaction(null);
            try
            {
                return layer.GetGeoObject_Unsorted_Impl(geoObjectId);
            }
            catch
            {
                layer.RollbackTransaction();
                throw;
            }
            finally
            {
                layer.CommitTransaction();
            }
        }
        /// <summary>
        /// Get the bounding box of the street with uniqueStreetID.
        /// </summary>
        /// <param name="uniqueStreetID"></param>
        /// <returns></returns>
        private BoundingBox GetStreetBoundingBox(int uniqueStreetID)
        {
            BoundingBox bbox = BoundingBox.CreateEmptyBoundingBox();
            // Only the first coordinate of each section's geometry is merged, so the box spans the
            // section start points. With no sections the box stays empty.
            foreach (SectionData sd in _localStreetIndexToSectionData.GetValues(uniqueStreetID))
            {
                IGeoObject geoObj = GetGeoObject(sd.ObjectId);
                bbox.Merge(new BoundingBox(geoObj.GetCoords()[0]));
            }
            return bbox;
        }

        /// <summary>
        /// Checks if the street given by local Id exists in the encapsulating geocoding
        /// component and has the given house number and given house letter within the
        /// address range of one of the sections of the street.
        /// </summary>
        /// <param name="uniqueStreetID">The unique local Id of the street.</param>
        /// <param name="houseNumber">The given house number to find in the street's sections.</param>
        /// <param name="houseLetter">The given house letter to find in the sction's letter ranges.</param>
        /// <returns>Returns true if the SectionOnStreet exists, false otherwise.</returns>
        private bool ExistsHouseNumber(int uniqueStreetID, int houseNumber,
            char houseLetter)
        {
            // Negative house numbers never match.
            if (houseNumber < 0)
            {
                return false;
            }


            foreach (SectionData sd in _localStreetIndexToSectionData.GetValues(uniqueStreetID))
            {
                HouseNumberOrder structure = sd.OrderInfo;
                switch (structure)
                {
                    case HouseNumberOrder.Even:
                        {
                            // Parity is checked before the range, so an odd number never matches
                            // an even section even when it lies inside its bounds.
                            if (houseNumber % 2 == 0)
                            {
                                if (IsInsideRange(sd.StartNumber, sd.EndNumber, sd.StartLetter,
                                        sd.EndLetter, houseNumber, houseLetter))
                                {
                                    return true;
                                }
                            }
                            break;
                        }
                    case HouseNumberOrder.Odd:
                        {
                            if (houseNumber % 2 == 1)
                            {
                                if (IsInsideRange(sd.StartNumber, sd.EndNumber, sd.StartLetter,
                                        sd.EndLetter, houseNumber, houseLetter))
                                {
                                    return true;
                                }
                            }
                            break;
                        }
                    case HouseNumberOrder.Mixed:
                    case HouseNumberOrder.Irregular:
                        {
                            if (IsInsideRange(sd.StartNumber, sd.EndNumber, sd.StartLetter,
                                    sd.EndLetter, houseNumber, houseLetter))
                            {
                                return true;
                            }
                            break;
                        }
                    case HouseNumberOrder.AlphaNumericMixed:
                        {
                            if (IsInsideRange(sd.StartNumber, sd.EndNumber, sd.StartLetter,
                                    sd.EndLetter, houseNumber, houseLetter))
                            {
                                return true;
                            }
                            break;
                        }
                }
            }
            return false;
        }

        /// <summary>
        /// Letters fall into four classes: 0 for no letter, below 'a', 'a' to 'z', and above 'z'.
        /// Ranges compare only within one class, and a reversed range is swapped first.
        /// </summary>
        private bool RangeContainsLetter(char letter, char firstLetter, char lastLetter)
        {
            if (firstLetter > lastLetter)
            {
                return RangeContainsLetter(letter, lastLetter, firstLetter);
            }
            else if (firstLetter == 0)
            {
                if (letter == 0)
                {
                    return true;
                }
                if (lastLetter < 'a')
                {
                    return letter <= lastLetter;
                }
                if (lastLetter <= 'z')
                {
                    return (letter >= 'a' && letter <= lastLetter);
                }
                else
                {
                    return (letter > 'z' && letter <= lastLetter);
                }
            }
            else if (firstLetter < 'a' && lastLetter < 'a' && letter < 'a')
            {
                return (letter >= firstLetter && letter <= lastLetter);
            }
            else if (firstLetter >= 'a' && firstLetter <= 'z' &&
                      lastLetter >= 'a' && lastLetter <= 'z' &&
                      letter >= 'a' && letter <= 'z')
            {
                return (letter >= firstLetter && letter <= lastLetter);
            }
            else if (firstLetter > 'z' && lastLetter > 'z' && letter > 'z')
            {
                return (letter >= firstLetter && letter <= lastLetter);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks if letter is contained in a open end letter range starting at
        /// rangeStartLetter
        /// </summary>
        /// <param name="letter"></param>
        /// <param name="rangeStart"></param>
        /// <returns></returns>
        private bool OpenEndRangeContainsLetter(char letter, char rangeStart)
        {
            // A start of 0 means no lower bound, so every letter fits.
            if (rangeStart == 0)
            {
                return true;
            }
            else if (rangeStart < 'a')
            {
                return letter >= rangeStart && letter < 'a';
            }
            else if (rangeStart <= 'z')
            {
                return letter >= rangeStart && letter <= 'z';
            }
            else
            {
                return letter >= rangeStart;
            }
        }

        /// <summary>
        /// Checks if letter is contained in a open start letter range ending at
        /// rangeEndLetter
        /// </summary>
        /// <param name="letter"></param>
        /// <param name="rangeEnd"></param>
        /// <returns></returns>
        private bool OpenStartRangeContainsLetter(char letter, char rangeEnd)
        {
            // A house without a letter always fits an open-start range.
            if (letter == 0)
            {
                return true;
            }
            else if (rangeEnd < 'a')
            {
                return letter <= rangeEnd && letter > 0;
            }
            else if (rangeEnd <= 'z')
            {
                return letter <= rangeEnd && letter >= 'a';
            }
            else
            {
                return letter <= rangeEnd && letter > 'z';
            }
        }

        /// <summary>
        /// This method determines the matching score of the housenumber with
        /// the given ranges and orders for all sections of the street with the
        /// given id in the encapsulated component.
        /// The return value is -1 if there are no sections with the given id.
        /// The return value is between 100 and 0 if there are sections, but the
        /// number does not exist in the sections. The better the match the higher
        /// the score.
        /// If the return value is 100 the number matched one of the sections exactly.
        /// </summary>
        /// <param name="localStreetID">The Street id of the sections to search in.</param>
        /// <param name="houseNumber">The housenumber to search for in the given sections.</param>
        /// <param name="houseLetter">The house letter to search for in the given sections.</param>
        /// <returns>Score</returns>
        private int GetHouseNumberScore(int localStreetID, int houseNumber, char houseLetter)
        {
            // Across all sections this keeps the smallest distance to a number range and the width
            // of the range that produced it. Once any section matches exactly, only exact matches
            // may change these values.
            int minWidth = int.MaxValue;
            int closestDist = int.MaxValue;
            bool wasperfectMatch = false;
            foreach (SectionData sd in _localStreetIndexToSectionData.GetValues(localStreetID))
            {
                bool sectionIsPerfectMatch = false;
                int numberRange = Math.Abs(sd.StartNumber - sd.EndNumber);
                int currentDist = 0;
                // The range test accepts both rising and falling sections. A number inside the
                // range keeps currentDist at 0 even when parity or letter do not match, so such a
                // street still scores 99.
                if ((houseNumber >= sd.StartNumber && houseNumber <= sd.EndNumber) ||
                    (houseNumber >= sd.EndNumber && houseNumber <= sd.StartNumber))
                {
                    HouseNumberOrder structure = sd.OrderInfo;

                    switch (structure)
                    {
                        case HouseNumberOrder.Even:
                            if (houseNumber % 2 == 0 &&
                                IsInsideRange(sd.StartNumber, sd.EndNumber, sd.StartLetter, sd.EndLetter,
                                    houseNumber, houseLetter))
                            {
                                sectionIsPerfectMatch = true;
                            }
                            break;
                        case HouseNumberOrder.Odd:
                            if (houseNumber % 2 == 1 &&
                                IsInsideRange(sd.StartNumber, sd.EndNumber, sd.StartLetter, sd.EndLetter,
                                    houseNumber, houseLetter))
                            {
                                sectionIsPerfectMatch = true;
                            }

                            break;
                        case HouseNumberOrder.Mixed:
                        case HouseNumberOrder.Irregular:
                            if (IsInsideRange(sd.StartNumber, sd.EndNumber, sd.StartLetter, sd.EndLetter,
                                    houseNumber, houseLetter))
                            {
                                sectionIsPerfectMatch = true;
                            }
                            break;
                        case HouseNumberOrder.AlphaNumericMixed:
                            if (IsInsideRange(sd.StartNumber, sd.EndNumber, sd.StartLetter, sd.EndLetter,
                                    houseNumber, houseLetter))
                            {
                                sectionIsPerfectMatch = true;
                            }
                            break;
                    }
                }
                else
                {
                    // Outside the range the distance is to the nearer end. For example, section
                    // 2..10 and number 15 give a distance of 5 and a score of 94.
                    int startDist = Math.Abs(houseNumber - sd.StartNumber);
                    int endDist = Math.Abs(houseNumber - sd.EndNumber);
                    currentDist = Math.Min(startDist, endDist);
                }
                if (sectionIsPerfectMatch || !wasperfectMatch)
                {
                    if (closestDist > currentDist)
                    {
                        closestDist = currentDist;
                        minWidth = numberRange;
                    }
                    else if (closestDist == currentDist && minWidth < numberRange)
                    {
                        minWidth = numberRange;
                    }
                }
                // The first exact match resets the distance so that earlier near misses cannot
                // affect the result.
                if (!wasperfectMatch && sectionIsPerfectMatch)
                {
                    wasperfectMatch = true;
                    //rescore
                    closestDist = 0;
                    minWidth = numberRange;
                }
            }
            if (wasperfectMatch)
            {
                return 100;
            }
            else
            {
                //negative numbers to bad
                return Math.Max(0, 99 - closestDist);
            }
        }
        /// <summary>
        /// This method determines the sectionId of the given localStreetID and housenumber.
        /// If there is a perfect match of the given housenumber with the section bounds
        /// of a section then the sectionId of this section will be delivered. In this case
        /// the return value of GetHouseNumberScore should be 100.
        /// If the given housenumber is not contained in the bounds of any section id,
        /// the sectionId of the section whose bounds are closest to the given housenumber
        /// which will is then also in the given houseNumber variable. In this case the
        /// return value of GetHouseNumberScore should be < 100.
        /// </summary>
        /// <param name="localStreetID">The street's id contain the sections to search in.</param>
        /// <param name="houseNumber">The house number to search for in the sections of the street.</param>
        /// <param name="houseLetter">The house letter to search for in the ranges of the sections of the street.</param>
        /// <returns>The sectionId of the (most suitable) section.</returns>
        private SectionData GetStreetSection(int localStreetID, ref int houseNumber, ref char houseLetter)
        {
            // The search runs in stages, and each later stage is used only when the earlier ones
            // found nothing. First it collects exact matches of number, parity and letter.
            List<SectionData> sections = new List<SectionData>();
            foreach (SectionData sd in _localStreetIndexToSectionData.GetValues(localStreetID))
            {
                HouseNumberOrder structure = sd.OrderInfo;
                switch (structure)
                {
                    case HouseNumberOrder.Even:
                        if (houseNumber % 2 == 0 &&
                            IsInsideRange(sd.StartNumber, sd.EndNumber, sd.StartLetter, sd.EndLetter,
                                houseNumber, houseLetter))
                        {
                            sections.Add(sd);
                        }
                        break;
                    case HouseNumberOrder.Odd:
                        if (houseNumber % 2 == 1 &&
                            IsInsideRange(sd.StartNumber, sd.EndNumber, sd.StartLetter, sd.EndLetter,
                                houseNumber, houseLetter))
                        {
                            sections.Add(sd);
                        }
                        break;
                    case HouseNumberOrder.Mixed:
                    case HouseNumberOrder.Irregular:
                        if (IsInsideRange(sd.StartNumber, sd.EndNumber, sd.StartLetter, sd.EndLetter,
                                houseNumber, houseLetter))
                        {
                            sections.Add(sd);
                        }
                        break;
                    case HouseNumberOrder.AlphaNumericMixed:
                        if (IsInsideRange(sd.StartNumber, sd.EndNumber, sd.StartLetter, sd.EndLetter,
                                houseNumber, houseLetter))
                        {
                            sections.Add(sd);
                        }
                        break;
                }
            }

            if (sections.Count == 1)
            {
                return sections[0];
            }
            // Among several exact matches the section with the narrowest number range wins. On
            // equal widths the first one found is kept.
            if (sections.Count > 1)
            {
                int narrowIndex = -1;
                int narrowWidth = int.MaxValue;
                for (int i = 0; i < sections.Count; i++)
                {
                    int rangeWidth = Math.Abs(sections[i].StartNumber - sections[i].EndNumber);
                    if (rangeWidth < narrowWidth)
                    {
                        narrowWidth = rangeWidth;
                        narrowIndex = i;
                    }
                }
                return sections[narrowIndex];
            }
            // From here on the letter could not be matched, so it is cleared for the caller
            // through the ref parameter.
            houseLetter = (char)0;
            // This stage takes a section whose range holds the number and whose parity fits,
            // ignoring the letter.
            foreach (SectionData sd in _localStreetIndexToSectionData.GetValues(localStreetID))
            {
                if ((houseNumber >= sd.StartNumber && houseNumber <= sd.EndNumber) ||
                     (houseNumber >= sd.EndNumber && houseNumber <= sd.StartNumber))
                {
                    HouseNumberOrder structure = sd.OrderInfo;
                    switch (structure)
                    {
                        case HouseNumberOrder.Even:
                            if (houseNumber % 2 == 0)
                            {
                                return sd;
                            }
                            break;
                        case HouseNumberOrder.Odd:
                            if (houseNumber % 2 == 1)
                            {
                                return sd;
                            }
                            break;
                        case HouseNumberOrder.Mixed:
                        case HouseNumberOrder.Irregular:
                        case HouseNumberOrder.AlphaNumericMixed:
                            return sd;
                    }
                }
            }
            houseLetter = (char)0;
            //workaround if it is inside a range but not matching the numbering order
            foreach (SectionData sd in _localStreetIndexToSectionData.GetValues(localStreetID))
            {
                if ((houseNumber >= sd.StartNumber && houseNumber <= sd.EndNumber) ||
                    (houseNumber >= sd.EndNumber && houseNumber <= sd.StartNumber))
                {
                    HouseNumberOrder structure = sd.OrderInfo;
                    switch (structure)
                    {
                        case HouseNumberOrder.Even:
                            if (houseNumber % 2 != 0)
                            {
                                houseNumber = houseNumber - 1;
                            }
                            break;
                        case HouseNumberOrder.Odd:
                            if (houseNumber % 2 == 0)
                            {
                                houseNumber = houseNumber - 1;
                            }
                            break;
                    }
                    return sd;
                }
            }
            houseLetter = (char)0;

            SectionData sectionId = new SectionData();
            int minDist = int.MaxValue;
            int minDistHouseNumber = -1;
            bool sectionHasBeenFound = false;
            // In the last stage the number lies in no range. The nearest section end is chosen and
            // houseNumber is changed to that end number, with the start winning a tie.
            foreach (SectionData sd in _localStreetIndexToSectionData.GetValues(localStreetID))
            {
                int startDist = Math.Abs(houseNumber - sd.StartNumber);
                int endDist = Math.Abs(houseNumber - sd.EndNumber);
                int currDist = Math.Min(startDist, endDist);
                if (minDist > currDist || !sectionHasBeenFound)
                {
                    sectionHasBeenFound = true;
                    minDist = currDist;
                    sectionId = sd;
                    if (startDist <= endDist)
                    {
                        minDistHouseNumber = sd.StartNumber;
                    }
                    else
                    {
                        minDistHouseNumber = sd.EndNumber;
                    }
                }
            }
            // With no sections at all, the caller gets houseNumber -1 and ObjectId -1.
            if (!sectionHasBeenFound)
            {
                houseNumber = -1;
                sectionId.ObjectId = -1;
                return sectionId;
            }
            else
            {
                houseNumber = minDistHouseNumber;
                return sectionId;
            }
        }

        /// <summary>
        /// Returns true if a houseNumber and its letter ar contained within a
        /// number and letter range. 
        /// The ranges may degenerate to single points and the letter may be null.
        /// The number range is inclusive, the letter range does include the start
        /// number if equal and the end number if equal to the other number. 
        /// 
        /// </summary>
        /// <param name="startNumber"></param>
        /// <param name="endNumber"></param>
        /// <param name="startLetter"></param>
        /// <param name="endLetter"></param>
        /// <param name="houseNumber"></param>
        /// <param name="houseLetter"></param>
        /// <returns></returns>
        private bool IsInsideRange(int startNumber, int endNumber, char startLetter,
            char endLetter, int houseNumber, char houseLetter)
        {
            // Numbers strictly inside the range accept any letter. At a boundary, the letter must
            // fall in the part of the letter range that starts at the start letter or ends at the
            // end letter. The second branch handles ranges written from high to low.
            if (houseNumber >= startNumber && houseNumber <= endNumber)
            {
                if (houseNumber > startNumber && houseNumber < endNumber)
                {
                    return true;
                }
                else if (houseNumber == startNumber && houseNumber == endNumber)
                {
                    //start has to be first
                    if (RangeContainsLetter(houseLetter, startLetter, endLetter))
                    {
                        return true;
                    }
                }
                else if (houseNumber > startNumber && endNumber == houseNumber)
                {
                    if (OpenStartRangeContainsLetter(houseLetter, endLetter))
                    {
                        return true;
                    }
                }
                else if (houseNumber == startNumber && houseNumber < endNumber)
                {
                    if (OpenEndRangeContainsLetter(houseLetter, startLetter))
                    {
                        return true;
                    }
                }
            }
            else if (houseNumber <= startNumber && houseNumber >= endNumber)
            {
                if (houseNumber > endNumber && houseNumber < startNumber)
                {
                    return true;
                }
                else if (houseNumber == endNumber && houseNumber == startNumber)
                {
                    //start has to be first
                    if (RangeContainsLetter(houseLetter, endLetter, startLetter))
                    {
                        return true;
                    }
                }
                else if (houseNumber > endNumber && startNumber == houseNumber)
                {
                    if (OpenStartRangeContainsLetter(houseLetter, startLetter))
                    {
                        return true;
                    }
                }
                else if (houseNumber == endNumber && houseNumber < startNumber)
                {
                    if (OpenEndRangeContainsLetter(houseLetter, endLetter))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the original name normalized to country specific
        /// formatting rules
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private string GetNormalizedStreetName(int index)
        {
            return _countryPlugin.NormalizeStreetName(GetStreetName(index));
        }

        /// <summary>
        /// Returns the original name normalized to country specific
        /// formatting rules
        /// </summary>
        /// <param name="nid"></param>
        /// <returns></returns>
        private string GetNormalizedCityName(NameId nid)
        {
            return _countryPlugin.NormalizeCityName(GetCityName(nid));
        }
        /// <summary>
        /// Returns the original city and district name normalized to country
        /// specific formatting rules
        /// </summary>
        /// <param name="nid"></param>
        /// <returns></returns>
        private string GetCityAndDistrictName(NameId nid)
        {
            string cityName = string.Empty;
            // The city name is always read with part -1 so it stays the greater city, and the
            // district name comes from its own entry.
            NameId gnid = new NameId(nid.ObjectIndex, -1, nid.AlternativeNameIndex);
            cityName = GetCityName(gnid);
            if (nid.PartIndex == -1)
            {
                return cityName;
            }
            string districtName = GetCityName(new NameId(nid.ObjectIndex, nid.PartIndex, 0));
            return _countryPlugin.FormatCity(string.Empty, cityName, districtName);
        }
        /// <summary>
        /// Return the name of a city or part inside the encapsulated component.
        /// If no or incomplete part id is provided the name of the greater city
        /// (if existing) will be returned.
        /// </summary>
        /// <param name="nid">The Ids to identify the greater city or the city part.</param>
        /// <returns>The name according to the ids (see description of method).</returns>
        internal string GetCityName(NameId nid)
        {

            // An alternative name that is not stored falls back to the main name of the whole
            // city, which is part -1 and alternative 0.
            if (nid.AlternativeNameIndex == 0 || _cityNameIdToName.ContainsKey(nid))
                return _cityNameIdToName.GetValue(nid);
            return _cityNameIdToName.GetValue(new NameId(nid.ObjectIndex, -1, 0));
        }

        private IEnumerable<string> GetCityNames(PartId pid)
        {
            return _cityNameIdToName.GetValues(pid);
        }

        /// <summary>
        /// Return the centroid of the city given by partId inside the encapsulated
        /// component.
        /// If no or incomplete part id is provided the centroid of the greater city
        /// (if existing) will be returned.
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        private Point GetCityCentroid(PartId pid)
        {
            // PG keys use -1 for the unused fields, so here the postcode is -1 and only the city
            // or part is set.
            PG pgid = new PG(-1, pid.CityIndex, pid.PartIndex);
            return GetPGCentroid(pgid);
        }

        /// <summary>
        /// Return the bounding box of the city given by partId inside the encapsulated
        /// component.
        /// If no or incomplete part id is provided the bounding box of the greater city
        /// (if existing) will be returned.
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        private BoundingBox GetCityBoundingBox(PartId pid)
        {
            PG pgid = new PG(-1, pid.CityIndex, pid.PartIndex);
            return GetPGBoundingBox(pgid);
        }
        /// <summary>
        /// Returns an uniqueid of the postcode inside the encapsulated component.
        /// </summary>
        /// <param name="postcode"></param>
        /// <returns></returns>
        internal int GetPostcodeIndex(string postcode)
        {
            return _postcodeToIndex.GetValue_NoExc(postcode);
        }

        /// <summary>
        /// Return whether the city part inside the encapsulated
        /// component contains the postcode with postcodeIndex.
        /// </summary>
        /// <param name="postcodeIndex"></param>
        /// <param name="cityPart"></param>
        /// <returns></returns>
        internal bool PostcodeInCity(int postcodeIndex, PartId cityPart)
        {

            foreach (int postcode in _citypartToPostcodeIndex.GetValues(cityPart))
            {
                if (postcode == postcodeIndex)
                    return true;

            }
            return false;
        }

        internal IEnumerable<int> GetCityPostcodes(int cityId, int partId)
        {
            foreach (int postcode in _citypartToPostcodeIndex.GetValues(new PartId(cityId, partId)))
            {
                yield return postcode;
            }
        }

        /// <summary>
        /// Postcodes are fixed-length records stored after the block header. Record i starts at
        /// header + i * _postCodeLength, so with a length of 10, index 3 starts at header + 30.
        /// </summary>
        internal unsafe string GetPostcode(int index)
        {
            // There are no postcodes stored
            if (_postCodeOffset < 0)
                return null;

            // Return null if index is out of bounds
            if (index < 0)
                return null;

            byte[] bname = new byte[_postCodeLength];
            fixed (byte* pt = bname)
            {
                _project.ReadTo(_postCodeOffset,
                    sizeof(RGX_BlockHeader) + (long)index * _postCodeLength, pt,
                    _postCodeLength, _key);
            }
            // A record is cut at the first NUL byte. A record that fills the whole length has no
            // terminator and is decoded in full.
            int pos = Array.IndexOf(bname, (byte)'\0');
            if (pos < 0)
            {
                return Encoding.UTF8.GetString(bname);
            }
            else
            {
                return Encoding.UTF8.GetString(bname, 0, pos);
            }
        }
        /// <summary>
        /// Return the centroid of the postcode given by postcode inside the encapsulated
        /// component.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private Point GetPostcodeCentroid(int index)
        {
            // For a postcode key the city and part fields are -1.
            PG pgid = new PG(index, -1, -1);
            return GetPGCentroid(pgid);
        }

        /// <summary>
        /// Return the bounding box of the postcode given by index inside the encapsulated
        /// component.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private BoundingBox GetPostcodeBoundingBox(int index)
        {
            PG pgid = new PG(index, -1, -1);
            return GetPGBoundingBox(pgid);
        }

        private unsafe string GetStreetName(int index)
        {
            // There are no street names in files without street geocoding support
            if (_streetNameOffset < 0)
                return null;

            // Return null if index is out of bounds
            if (index < 0)
                return null;

            // Street names use the same fixed-length layout as postcodes.
            byte[] bname = new byte[_streetNameLength];
            fixed (byte* pt = bname)
            {
                _project.ReadTo(_streetNameOffset,
                    sizeof(RGX_BlockHeader) + (long)index * _streetNameLength, pt,
                    _streetNameLength, _key);
            }
            int pos = Array.IndexOf(bname, (byte)'\0');
            if (pos < 0)
            {
                return Encoding.UTF8.GetString(bname);
            }
            else
            {
                return Encoding.UTF8.GetString(bname, 0, pos);
            }
        }

        /// <summary>
        /// Writes metadata to physical storage.
        /// </summary>
        public unsafe override void Save()
        {
            if (!_extendedDataCached)
            {
                LoadExtendedData();
            }
            // The minimum version decides the storage format. Above 2816 the metadata goes to an
            // XML block, otherwise to the fixed binary layout below.
            ushort version = GetMinimumVersion();
            _project.ForceMinimumVersion(version);
            _project.ReactToSave();
            var storeInXml = version > 2816;
            if (storeInXml != StoredInXml)
            {
                _storedInXml = storeInXml;
            }
            SaveMetadata();
            if (storeInXml)
            {
                var xmlDocument = CreateXml(true);
                _dataOffset = _project.SaveXmlBlock(xmlDocument, _dataOffset, _key);
            }
            else
            {
                // The binary block holds the header plus 110 bytes for the offsets, the string
                // lengths and the country code. It is grown when an existing block is smaller.
                if (_dataOffset < 0)
                {
                    // the data block is allocated with the header and 110 extra bytes
                    // for the offsets to the indexes, the string lengths and the
                    // country code.
                    _dataOffset = _project.AllocateBlock(Tools.GetIntKey(_key),
                        sizeof(RGX_BlockHeader) + 110);
                }
                else if (_project.GetBlockSize(_dataOffset) < (sizeof(RGX_BlockHeader) + 110))
                {
                    _dataOffset = _project.ReallocateBlock(_dataOffset,
                        sizeof(RGX_BlockHeader) + 110, false);
                }
                using (BinaryWriter writer = new BinaryWriter(
                    new CacheBlockStream(_project, _dataOffset, _key)))
                {
                    // The write order forms the binary format that readers rely on: eleven
                    // offsets, then five string lengths, then the country code bytes. Each index
                    // block is saved just after its offset is written.
                    writer.Write(_postcodeToIndex.DataOffset);
                    _project.Save(_postcodeToIndex.DataOffset, _key);
                    writer.Write(_cityMainWordToIndex.DataOffset);
                    _project.Save(_cityMainWordToIndex.DataOffset, _key);
                    writer.Write(_cityTrigramToIndex.DataOffset);
                    _project.Save(_cityTrigramToIndex.DataOffset, _key);
                    writer.Write(_citypartToPostcodeIndex.DataOffset);
                    _project.Save(_citypartToPostcodeIndex.DataOffset, _key);
                    writer.Write(_streetIdToIndex.DataOffset);
                    _project.Save(_streetIdToIndex.DataOffset, _key);
                    writer.Write(_localStreetIndexToSectionData.DataOffset);
                    _project.Save(_localStreetIndexToSectionData.DataOffset, _key);
                    writer.Write(_postCodeOffset);
                    _project.Save(_postCodeOffset, _key);
                    writer.Write(_cityNameIdToName.DataOffset);
                    _project.Save(_cityNameIdToName.DataOffset, _key);
                    writer.Write(_streetNameOffset);
                    _project.Save(_streetNameOffset, _key);
                    writer.Write(_pgToCentroid.DataOffset);
                    _project.Save(_pgToCentroid.DataOffset, _key);
                    writer.Write(_pgToBBox.DataOffset);
                    _project.Save(_pgToBBox.DataOffset, _key);

                    writer.Write(_postcodeToIndex.StringLength);
                    writer.Write(_cityMainWordToIndex.StringLength);
                    writer.Write(_postCodeLength);
                    writer.Write(_cityNameIdToName.StringLength);
                    writer.Write(_streetNameLength);
                    // The country code is written as raw ASCII bytes with no length prefix, so its
                    // byte count must fit in the space left in the block.
                    var buffer = System.Text.Encoding.ASCII.GetBytes(_countryCode);
                    writer.Write(buffer);
                }
                _project.Save(_dataOffset, _key);
            }

            // The object is marked clean and the table of contents written only after every block
            // has been saved.
            _dirty = false;
            _project.SaveTOC();
        }

        public override void SaveRecoveryInformation(BinaryWriter bw)
        {
            bw.Write(Key);
            // Recovery stores the offsets as XML without flushing the blocks. Recover reads the
            // XML string and then the metadata state in this same order.
            XmlDocument recoveryInformation = CreateXml(false);
            bw.Write(recoveryInformation.OuterXml);
            _metadata.WriteState(bw);
        }

        public override void Recover(BinaryReader br)
        {
            XmlDocument recoveryInformation = new XmlDocument();
            recoveryInformation.LoadXml(br.ReadString());
            InitFromXml(recoveryInformation);
            _metadata.ReadState(br);
            // After recovery the state counts as loaded and as changed, so the next Save writes it
            // back.
            _extendedDataCached = true;
            _dirty = true;
        }

        private XmlDocument CreateXml(bool saveBlocks)
        {
            // When saveBlocks is set, every index block is saved before its offset goes into the
            // XML.
            if (saveBlocks)
            {
                _project.Save(_postcodeToIndex.DataOffset, _key);
                _project.Save(_cityMainWordToIndex.DataOffset, _key);
                _project.Save(_cityTrigramToIndex.DataOffset, _key);
                _project.Save(_citypartToPostcodeIndex.DataOffset, _key);
                _project.Save(_streetIdToIndex.DataOffset, _key);
                _project.Save(_localStreetIndexToSectionData.DataOffset, _key);
                _project.Save(_postCodeOffset, _key);
                _project.Save(_cityNameIdToName.DataOffset, _key);
                _project.Save(_streetNameOffset, _key);
                _project.Save(_pgToCentroid.DataOffset, _key);
                _project.Save(_pgToBBox.DataOffset, _key);
            }

            XmlDocument xmlDocument = new XmlDocument();

            XmlElement rootNode = xmlDocument.CreateElement("geocoder");
            xmlDocument.AppendChild(rootNode);
            rootNode.SetAttribute("countryCode", _countryCode);

            //create nodes for the encloding geocoder components
            XmlElement postcodeIndexNode = XmlTools.CreateDataBlockElement(xmlDocument,
                "postcodeIndex", _postcodeToIndex.DataOffset);
            postcodeIndexNode.SetAttribute("stringLength",
                XmlTools.Format(_postcodeToIndex.StringLength));
            rootNode.AppendChild(postcodeIndexNode);

            XmlElement cityMainWordIndexNode = XmlTools.CreateDataBlockElement(xmlDocument,
                "cityMainWordIndex", _cityMainWordToIndex.DataOffset);
            cityMainWordIndexNode.SetAttribute("stringLength", XmlTools.Format(_cityMainWordToIndex.StringLength));
            rootNode.AppendChild(cityMainWordIndexNode);

            rootNode.AppendChild(
                XmlTools.CreateDataBlockElement(xmlDocument, "cityTrigramIndex", _cityTrigramToIndex.DataOffset));

            rootNode.AppendChild(XmlTools.CreateDataBlockElement(xmlDocument,
                "cityPartPostcodeIndex", _citypartToPostcodeIndex.DataOffset));

            rootNode.AppendChild(
                XmlTools.CreateDataBlockElement(xmlDocument, "streetIdIndex", _streetIdToIndex.DataOffset));

            rootNode.AppendChild(
                XmlTools.CreateDataBlockElement(xmlDocument, "sectionIndex", _localStreetIndexToSectionData.DataOffset));

            XmlElement postcodesNode = XmlTools.CreateDataBlockElement(xmlDocument,
                "postcodes", _postCodeOffset);
            postcodesNode.SetAttribute("stringLength", XmlTools.Format(_postCodeLength));
            rootNode.AppendChild(postcodesNode);

            XmlElement cityNameIndexNode = XmlTools.CreateDataBlockElement(xmlDocument,
                "cityNameIndex", _cityNameIdToName.DataOffset);
            cityNameIndexNode.SetAttribute("stringLength", XmlTools.Format(_cityNameIdToName.StringLength));
            rootNode.AppendChild(cityNameIndexNode);

            XmlElement streetNamesNode = XmlTools.CreateDataBlockElement(xmlDocument,
                "streetNames", _streetNameOffset);
            streetNamesNode.SetAttribute("stringLength", XmlTools.Format(_streetNameLength));
            rootNode.AppendChild(streetNamesNode);

            rootNode.AppendChild(
                XmlTools.CreateDataBlockElement(xmlDocument, "pgCentroidIndex", _pgToCentroid.DataOffset));
            rootNode.AppendChild(
                XmlTools.CreateDataBlockElement(xmlDocument, "pgBBoxIndex", _pgToBBox.DataOffset));

            return xmlDocument;
        }

        public override void Revert()
        {
        }
    }
}
