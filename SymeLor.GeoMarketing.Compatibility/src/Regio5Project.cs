/*
 * Imports an older project from a storage file, whose named streams are opened through SS_Storage,
 * into an empty target IProject. ConvertInto reads the resource table of the "Header" stream and
 * converts the layer containers first. Each container becomes a base layer with a chain of owner
 * layers above it, or a single object layer. It then converts the layouts in ascending ID order
 * and rebuilds slide shows from the optional "LayoutPres" stream. A dictionary from Regio5LayerID
 * to Regio5LayerData is the state all steps share: layer converters register each new layer's key,
 * column ID mapping and projection, and layouts and slide shows look layers up in it, so
 * containers have to come first. The per-object import methods stream geometry, table values and
 * renderer parameters into the new layer, and the base layer hands owner indices up to the owner
 * layer that aggregates its objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Storage;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Compatibility
{
    /// <summary>
    /// Importiert vormalige GeoMarketing-2007-Projekte in ein neues GeoMarketing-5.1-Projekt.
    /// </summary>
    public class Regio5Project : IDisposable
    {
        /// <summary>
        /// Opened by the constructor and released by Dispose; every conversion step opens its
        /// streams from it by name, either "Header", "LayoutPres" or a resource ID written in
        /// decimal.
        /// </summary>
        SS_Storage _storage;
        /// <summary>
        /// Set once by Dispose so that a second call, or the finalizer after an explicit Dispose,
        /// does nothing.
        /// </summary>
        bool _disposed;
        /// <summary>
        /// Filled by ConvertInto as (major &lt;&lt; 8) | minor, cut to 16 bits; major 5 and minor 1
        /// give 0x0501, that is 1281.
        /// </summary>
        ushort _version;

        /// <summary>
        /// Konstruktor für ein neues Objekt vom Typ Regio5Project
        /// </summary>
        /// <param name="filename">Dateiname des zu importierenden Regio_5-Dokuments</param>
        public Regio5Project(string filename)
        {
            // Any exception from opening the storage, whatever its kind, is turned into a
            // ProjectFileException for this file name with the reason FileDiskForamtInvalid.
            try
            {
                _storage = new SS_Storage(filename);
            }
            catch
            {
                throw new ProjectFileException(filename, ProjectFileExceptionReason.FileDiskForamtInvalid);
            }

            // The reported version stays 0 until ConvertInto has read the header.
            _disposed = false;
            _version = 0;
        }

        /// <summary>
        /// Maps a stored layer type to the target layer type: Region and Area both become Region
        /// layers, Line and Point keep their kind, and Object becomes an Individual layer.
        /// </summary>
        LayerType Convert(Regio5LayerType regio5lt)
        {
            switch (regio5lt)
            {
                case Regio5LayerType.Region:
                case Regio5LayerType.Area:
                    return LayerType.Region;
                    
                case Regio5LayerType.Line:
                    return LayerType.Line;
                case Regio5LayerType.Point:
                    return LayerType.Point;
                case Regio5LayerType.Object:
                    return LayerType.Individual;
                default:
                    // An unknown code does not throw here; it yields -1 cast to LayerType, and the
                    // value is passed on unchanged to CreateEmptyLayer.
                    return unchecked((LayerType)(-1));
            }
        }

        /// <summary>
        /// Konvertiert das in den Konstruktor angegebene Regio_5-Projekt in ein neues GeoMarketing Version 5.1 Projekt.
        /// </summary>
        /// <param name="target">Ziel-GeoMarketing-Version-5.1-Projekt - das Projekt muss neu, also völlig leer sein!</param>
        public unsafe void ConvertInto(IProject target)
        {
            // Shared registry filled by the layer and layout converters; keys are (container ID,
            // layer ID) pairs for layers and (resource ID, 0) for layouts, values hold the new
            // resource key, the column ID map and the source projection.
            Dictionary<Regio5LayerID, Regio5LayerData> resources = new Dictionary<Regio5LayerID, Regio5LayerData>();
            // Layout resources are only collected during the first pass; the sorted dictionary
            // makes the second pass convert them in ascending resource ID order, after every layer
            // they may refer to has been registered.
            SortedDictionary<int, string> layouts = new SortedDictionary<int, string>();
            using (Stream s = _storage.OpenStream("Header"))
            {
                using (BinaryReader br = new BinaryReader(s))
                {
                    // The first 128 bytes of the header, and of every container and layout stream
                    // below, are skipped unread; the two Int32 values after them are the major and
                    // minor version.
                    br.ReadBytes(128);
                    int majorVersion = br.ReadInt32();
                    int minorVersion = br.ReadInt32();

                    // Example: major 5 and minor 0 give (5 << 8) | 0 = 1280; a minor number above
                    // 255 would run into the major byte, since the two are simply ORed.
                    _version = (ushort)((majorVersion << 8) | minorVersion);
                    br.ReadInt64();

                    // The resource count is read as a signed 16-bit value; it is also the maximum
                    // of the progress bar, which advances once per container and once per layout.
                    int numResources = br.ReadInt16();
                    Progress progress = new Progress("Progress_ConvertProject", 0, numResources, 1, true);
                    EventProgressParam param = target.Backend.CreateProgress(progress);
                    // FireStart is paired with the FireReset in the finally below, so the progress
                    // display is reset even when a cancel or another exception leaves the method.
                    param.FireStart();
                    try
                    {                   
                        // Two more header fields, 2 + 4 + 4 bytes in all, are skipped; the
                        // resource records begin right after them.
                        br.ReadInt16();
                        br.ReadInt32();
                        br.ReadInt32();

                        int i = 0;
                        for (int resource = 0; resource < numResources; resource++)
                        {
                            // Each resource record is length-prefixed, so the whole record is read
                            // into a block and the reader always stays aligned on the next record,
                            // even when converting this one fails.
                            int length = br.ReadInt32();
                            byte[] block = br.ReadBytes(length);
                            try
                            {
                                fixed (byte* p = block)
                                {
                                    // The block starts with a TpResourceRecord; its ID names the
                                    // stream holding the resource's data, and its Type decides
                                    // between layer container and layout.
                                    TpResourceRecord* pResRec = (TpResourceRecord*)p;
                                    int id = pResRec->ID;
                                    Regio5ResourceType type = (Regio5ResourceType)pResRec->Type;
                                    // The resource name occupies 100 bytes from offset 4 of the
                                    // block, decoded with the system's default ANSI code page and
                                    // cut at the first NUL; a name filling all 100 bytes keeps its
                                    // full length.
                                    string resName = new string((sbyte*)p, 4, 100, Encoding.Default);
                                    int zeroPosition = resName.IndexOf('\0');
                                    if (zeroPosition >= 0)
                                    {
                                        resName = resName.Substring(0, zeroPosition);
                                    }

                                    // Only layer containers are converted in this pass; every
                                    // other resource type is treated as a layout and merely
                                    // remembered under its ID.
                                    if (type == Regio5ResourceType.LayerContainer)
                                    {
                                        // The step counter i is shared with the layout loop below,
                                        // so containers and layouts together count up to at most
                                        // numResources.
                                        param.FireStep(i++);
                                        if (param.Cancelled)
                                        {
                                            throw new TransactionCancelledException();
                                        }
                                        // Offset into the block where the container's first layer
                                        // entry starts, after the record struct, 264 further bytes
                                        // and the 2-byte layer count; each entry then takes 106
                                        // bytes, as ConvertLayerContainer steps through them.
                                        int position = sizeof(TpResourceRecord) + 264;
                                        position += 2; // mLayerCount
                                        ConvertLayerContainer(target, id, resources, p, position, progress);
                                    }
                                    else
                                    {
                                        // A second resource with the same ID replaces the earlier
                                        // name, so that layout is converted once, under the later
                                        // name.
                                        layouts[id] = resName;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Only a cancel ends the import; any other exception from one
                                // resource is swallowed and the next record is processed, so one
                                // bad container leaves just its own layers out of the project.
                                if (ex is TransactionCancelledException)
                                {
                                    throw;
                                }
                            }
                        }

                        // Layouts come after all containers because ConvertElement can only place
                        // layers that the container pass has already put into resources.
                        foreach (KeyValuePair<int, string> pair in layouts)
                        {
                            try
                            {
                                param.FireStep(i++);
                                if (param.Cancelled)
                                {
                                    throw new TransactionCancelledException();
                                }
                                ConvertLayout(target, pair.Key, pair.Value, resources, progress);
                            }
                            catch (Exception ex)
                            {
                                // As in the first pass, a failing layout is skipped and the loop
                                // goes on; only a cancel propagates.
                                if (ex is TransactionCancelledException)
                                {
                                    throw;
                                }
                            }
                        }
                    }
                    finally
                    {
                        param.FireReset();
                    }
                }
            }

            // Slide-Shows um-/nachbauen
            try
            {
                // The slide-show stream is optional: a missing stream, or any read error inside
                // it, is caught by the empty catch below, and the slide shows created before the
                // error stay in the project.
                using (Stream s = _storage.OpenStream("LayoutPres"))
                {
                    using (BinaryReader br = new BinaryReader(s))
                    {
                        // The stream holds a count, then per slide show a length-prefixed name and
                        // a list of Int32 slide keys.
                        int sscount = br.ReadInt32();
                        for (int i = 0; i < sscount; i++)
                        {
                            int namelength = br.ReadInt32();
                            byte[] name = br.ReadBytes(namelength);
                            // Slide show names are decoded with the default ANSI code page, like
                            // the resource names in the header.
                            string ssname = Encoding.Default.GetString(name);
                            int slidecount = br.ReadInt32();
                            List<string> slidekeys = new List<string>();
                            for (int j = 0; j < slidecount; j++)
                            {
                                // Each slide key is a layout's resource ID; ConvertLayout
                                // registered layouts under (ID, 0), so that pair is looked up
                                // here.
                                int regioKey = br.ReadInt32();
                                Regio5LayerID id = new Regio5LayerID(regioKey, 0);
                                // Folien die aus dem Projekt herausgenommen wurden, tauchen auch nicht im Slide-Show auf
                                if (resources.ContainsKey(id))
                                {
                                    // The new layout key is taken from the registry; slides whose
                                    // layout failed or was never converted are dropped, so the
                                    // slide show may end up shorter or empty.
                                    slidekeys.Add(resources[id].LayerKey);
                                }
                            }

                            // A slide show is created and saved even when none of its slides could
                            // be mapped.
                            ISlideShow sls = target.CreateSlideShow(ssname);
                            sls.SlideKeys = slidekeys.ToArray();
                            sls.Save();
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Converts one layer container stream: after its header and shared point block it holds
        /// one record per layer, and the layer names and IDs come from the entries at position in
        /// the header block tocBlock. The first layer becomes a base layer and each further one an
        /// owner layer of the layer below; if any record is an object layer, the whole container
        /// becomes a single object layer instead.
        /// </summary>
        unsafe void ConvertLayerContainer(IProject target, int containerID, Dictionary<Regio5LayerID, Regio5LayerData> layers, byte* tocBlock, int position, Progress outerProgress)
        {
            // The container's data lives in the stream named after its resource ID in decimal, for
            // example "17" for ID 17.
            using (Stream s = _storage.OpenStream(containerID.ToString()))
            {
                using (BinaryReader br = new BinaryReader(s))
                {
                    // Header: 128 skipped bytes, major and minor version, 8 skipped bytes, 260
                    // more skipped bytes, then the 16-bit layer count.
                    br.ReadBytes(128);
                    int majorVersion = br.ReadInt32();
                    int minorVersion = br.ReadInt32();
                    br.ReadInt64();
                    br.ReadBytes(260);
                    int layerCount = br.ReadInt16();
                    // An empty container registers nothing, so maps and slides that refer to its
                    // layers simply leave them out.
                    if (layerCount == 0)
                    {
                        // Container ist leer; tu gar nix
                        return;
                    }
                    // The stored projection is read here once and passed to every layer of the
                    // container, which unproject their coordinates through it.
                    br.ReadInt16(); // [A5]
                    Regio5Projection originalProjection = new Regio5Projection(br);
                    // The point block is shared by all region objects of the container: region
                    // segments refer to points in it by byte offset, and ConvertBaseLayer writes
                    // it to the segment stream.
                    int pointSize = br.ReadInt32();
                    br.ReadInt64();
                    byte[] pDots = null;
                    if (pointSize > 0)
                    {
                        pDots = br.ReadBytes(pointSize);
                    }
                    // The first layer's ID and name are read from the header block; the name's 100
                    // bytes are decoded as Latin-1 so that every byte maps to one char and
                    // ConvertBaseLayer can turn them back into bytes for the layer's own code
                    // page.
                    int layerID0 = *(int*)(tocBlock + position);
                    string layerName0 = new string((sbyte*)(tocBlock + position + 4), 0, 100, Encoding.GetEncoding(28591));
                    // One entry is 4 bytes of ID, 100 bytes of name and 2 further bytes.
                    position += 106; // 4 + 100 + 2
                    int zeroPosition = layerName0.IndexOf('\0');
                    if (zeroPosition >= 0)
                    {
                        layerName0 = layerName0.Substring(0, zeroPosition);
                    }

                    // Start of the first layer record; the reader comes back here after the scan
                    // below has found where the records end.
                    long offset0 = br.BaseStream.Position;

                    // First pass over all layer records, done only to find their end: each
                    // record's sizes are read and the rest is skipped, so the position after the
                    // loop is the start of the container's shared attribute table.
                    for (int i = 0; i < layerCount; i++)
                    {
                        Regio5LayerType layerType0 = (Regio5LayerType)br.ReadInt16();
                        // As soon as any record reads as an object layer, the reader returns to
                        // the first record and the container is converted as one object layer
                        // under the first entry's ID and name; no other layer of the container is
                        // converted.
                        if (layerType0 == Regio5LayerType.Object)
                        {
                            br.BaseStream.Position = offset0;
                            ILayer rgpLayer = ConvertObjectLayer(target, new Regio5LayerID(containerID, layerID0), br, layers, majorVersion, minorVersion, originalProjection, layerName0, outerProgress);
                            rgpLayer.AutoFillMetadata();
                            rgpLayer.Save();
                            return;
                        }

                        // The skip sequence mirrors the record layout: 0x76 bytes after the type,
                        // the point count, 4 skipped bytes, the owner attribute size, then 636
                        // bytes up to the column structure.
                        br.BaseStream.Seek(0x76, SeekOrigin.Current);
                        int dotcount0 = br.ReadInt32();
                        br.ReadInt32();
                        int ownerAttrSize0 = br.ReadInt32();
                        br.BaseStream.Seek(636, SeekOrigin.Current);

                        // Column structure
                        ReadTableStructure(br, Encoding.Default, false);

                        int objectCount0 = br.ReadInt32(); // Anzahl der Objekte
                        // Label data takes 72 bytes per object, followed by a table whose size is
                        // stored in front of it.
                        br.BaseStream.Seek(objectCount0 * 72, SeekOrigin.Current);
                        int mTableSize = br.ReadInt32();            // Table mit Attributen
                        br.BaseStream.Seek(mTableSize, SeekOrigin.Current);

                        br.BaseStream.Seek(ownerAttrSize0, SeekOrigin.Current);
                        if (layerType0 != Regio5LayerType.Point)
                        {
                            // Only non-point layers carry 4 bytes per point count here; point
                            // records have no such block.
                            br.BaseStream.Seek(4 * dotcount0, SeekOrigin.Current);
                        }
                        // The record ends with a count of owner entries of 4 bytes each.
                        int owners0 = br.ReadInt32();
                        br.BaseStream.Seek(4 * owners0, SeekOrigin.Current);
                    }

                    // End of the last layer record, where the attribute table shared by all layers
                    // of the container begins; base and owner layers read it from this offset.
                    long orig = br.BaseStream.Position;

                    // Back to the first record, now to convert it for real.
                    br.BaseStream.Position = offset0;

                    int[] pOwnerIndices = null;

                    // ConvertBaseLayer returns in pOwnerIndices, for each of its objects, the
                    // index of the object it belongs to in the next layer up; each owner layer
                    // then replaces the array with its own indices for the layer above.
                    ILayer rgpbase = ConvertBaseLayer(target, new Regio5LayerID(containerID, layerID0), br, layers, majorVersion, minorVersion, originalProjection, layerName0, orig, pDots, out pOwnerIndices, outerProgress);
                    Regio5LayerID prevID = new Regio5LayerID(containerID, layerID0);
                    // Every further layer is built as an owner layer on top of the previous
                    // result; prevID lets it find the column order registered for the layer
                    // directly below.
                    for (int i = 1; i < layerCount; i++)
                    {
                        layerID0 = *(int*)(tocBlock + position);
                        layerName0 = new string((sbyte*)(tocBlock + position + 4), 0, 100, Encoding.GetEncoding(28591));
                        // Next entry in the header block; entries follow each other in layer
                        // order.
                        position += 106; // 4 + 100 + 2
                        zeroPosition = layerName0.IndexOf('\0');
                        if (zeroPosition >= 0)
                        {
                            layerName0 = layerName0.Substring(0, zeroPosition);
                        }
                        // Each ConvertOwnerLayer call reads one record from the reader's current
                        // position and leaves the reader at the end of that record, so the calls
                        // have to run in file order.
                        rgpbase = ConvertOwnerLayer(rgpbase, new Regio5LayerID(containerID, layerID0), br, layers, majorVersion, minorVersion, originalProjection, layerName0, orig, ref pOwnerIndices, outerProgress, prevID);
                        prevID = new Regio5LayerID(containerID, layerID0);
                    }

                    // rgpbase is now the topmost layer, which is given its metadata and saved once
                    // more; with a single layer this saves the base layer a second time.
                    rgpbase.AutoFillMetadata();

                    rgpbase.Save();
                }
            }
        }

        /// <summary>
        /// Converts a container holding an object layer into an Individual layer. The column
        /// structure, the element headers and value records, the symbolic attribute block, the
        /// element order and the attribute table are read in file order. The layer is registered in
        /// layers before its elements are converted, and the columns are finished and their
        /// formulas rewritten at the end. The transaction is committed even when an element throws,
        /// but the layer is then not saved here.
        /// </summary>
        unsafe ILayer ConvertObjectLayer(IProject target, Regio5LayerID layerID, BinaryReader br, Dictionary<Regio5LayerID, Regio5LayerData> layers, int majorVersion, int minorVersion, Regio5Projection originalProjection, string layerName, Progress outerProgress)
        {
            // These 120 bytes cover the same record header that ConvertBaseLayer reads as type,
            // padding, two Int64 values and 100 bytes; here type and padding are taken together as
            // one Int32.
            br.ReadInt32();
            br.ReadInt64();
            br.ReadInt64();
            br.ReadBytes(100);

            // The new layer is created in the root folder of the project's layer tree, under the
            // raw name; the name is decoded properly further down once the text encoding is known.
            ILayer rgpLayer = target.CreateEmptyLayer(layerName, LayerType.Individual, target.GetProjectFolderTree(ProjectResourceType.Layer).Folder, false);
            // Every change is made within one transaction with undo turned off; the finally block
            // commits it even when reading fails halfway.
            rgpLayer.StartTransaction("");
            try
            {
                rgpLayer.WriteLock();
                target.DeactivateUndoForCurrentTransaction();

                // The target projection is built from the code of the stored projection, so the
                // layer keeps the coordinate system of the old project.
                IProjection regioProjection = target.Backend.CreateProjection(originalProjection.CreateProjectionCode());
                rgpLayer.DefaultProjection = regioProjection;

                int numGeoObjects = br.ReadInt32();
                br.ReadInt16(); // [A5]
                br.ReadInt16(); // [A6]
                // Size in bytes of the symbolic attribute block read further below.
                int symbolAttrSize0 = br.ReadInt32();
                br.ReadInt64();
                br.ReadInt32(); // [A7]
                // Byte length of one table record as stored in the file; records may be longer
                // than the sum of the column lengths.
                int tableSize = br.ReadInt32();

                // The default symbol, brush, pen, font, arrow and shadow descriptions have to be
                // read in exactly this order, as each reader call moves the stream past its own
                // structure.
                SymbolDescription symbol = SymbolDescription.CreateDefault();
                Regio5AttributeTable.ReadSymbolDescription(br, ref symbol);
                BrushDescription brush = BrushDescription.CreateDefault();
                Regio5AttributeTable.ReadBrushDescription(br, ref brush);
                PenDescription pen = PenDescription.CreateDefault();
                Regio5AttributeTable.ReadPenDescription(br, ref pen);
                FontDescription font = FontDescription.CreateDefault();
                float fDegree = 0.0f;
                Encoding encoding = null;
                // The font reader may return the code page of the layer's texts in encoding; it
                // stays null when none is stored.
                Regio5AttributeTable.ReadFontDescription(br, ref font, ref fDegree, ref encoding);
                Regio5AttributeTable.ReadArrowDescription(br, ref pen);
                ShadowDescription shadow = ShadowDescription.CreateDefault();
                Regio5AttributeTable.ReadShadowDescription(br, ref shadow);
                bool bActive = br.ReadInt32() != 0;
                bool bRotate = br.ReadInt32() != 0;
                bool evalLab = br.ReadInt32() != 0;

                // The three flags read just before are passed on as stored: rotation, active state
                // and the third flag for label evaluation.
                rgpLayer.AdjustFixation(bRotate, bActive, evalLab);

                // Four display-size limits in model space follow: minimum and maximum for objects,
                // then for labels.
                double dOpaqueMinDispSizeMSpace = br.ReadDouble();
                double dOpaqueMaxDispSizeMSpace = br.ReadDouble();
                double dTextMinDispSizeMSpace = br.ReadDouble();
                double dTextMaxDispSizeMSpace = br.ReadDouble();

                VisibilityScaleBounds bounds = new VisibilityScaleBounds();
                // A limit of 0 or less means no minimum and a limit of 40000 or more means no
                // maximum; any other value is multiplied by 3367, so a minimum of 2.5 becomes a
                // scale bound of 8417.5.
                if (dOpaqueMinDispSizeMSpace > 0)
                {
                    bounds.MinimumObjectScale = (float)(dOpaqueMinDispSizeMSpace * 3367.0);
                }
                if (dOpaqueMaxDispSizeMSpace < 40000)
                {
                    bounds.MaximumObjectScale = (float)(dOpaqueMaxDispSizeMSpace * 3367.0);
                }
                if (dTextMinDispSizeMSpace > 0)
                {
                    bounds.MinimumLabelScale = (float)(dTextMinDispSizeMSpace * 3367.0);
                }
                if (dTextMaxDispSizeMSpace < 40000)
                {
                    bounds.MaximumLabelScale = (float)(dTextMaxDispSizeMSpace * 3367.0);
                }
                rgpLayer.VisibilityScaleBounds = bounds;

                // A second font description gives the font of the table view; it is read with the
                // projection so that its size can be converted.
                FontDescription tableFont = FontDescription.CreateDefault();
                Regio5AttributeTable.ReadFontDescription(br, ref tableFont, ref fDegree, originalProjection, ref encoding, true);

                br.ReadInt64();

                // Without a stored code page the system's default ANSI code page is used for the
                // layer name and the column names.
                if (encoding == null)
                {
                    encoding = Encoding.Default;
                }
                // the name's bytes, taken as Latin-1 characters, are in the code page of the layer's texts
                rgpLayer.Name = encoding.GetString(Encoding.GetEncoding(28591).GetBytes(layerName));

                // Column structure
                Regio5ColumnDescription[] cols = ReadTableStructure(br, encoding, true);

                // Objektbeschriftung
                int mObjectCount = br.ReadInt32();  // Anzahl der Objekte
                // The label data of the layer is skipped at 72 bytes per object, then the
                // attribute table stored in front of its own size.
                br.BaseStream.Seek(mObjectCount * 72, SeekOrigin.Current);
                int mTableSize = br.ReadInt32();            // Table mit Attributen
                br.BaseStream.Seek(mTableSize, SeekOrigin.Current);

                // recordLen is the sum of the column byte lengths; for columns of 4, 8 and 20
                // bytes each element's value record is 32 bytes long.
                int recordLen = 0;
                for (int i = 0; i < cols.Length; i++)
                {
                    recordLen += cols[i].ByteLength;
                }

                byte[][] symbolicAttr = new byte[numGeoObjects][];
                TpLayoutElementHeader[] elemHeaders = new TpLayoutElementHeader[numGeoObjects];
                // The file stores, for each element, a TpLayoutElementHeader immediately followed
                // by its value record of recordLen bytes; the header bytes are pinned and copied
                // into the struct array.
                for (int i = 0; i < numGeoObjects; i++)
                {
                    byte[] headerBytes = br.ReadBytes(sizeof(TpLayoutElementHeader));
                    fixed (byte* h = headerBytes)
                    {
                        elemHeaders[i] = *(TpLayoutElementHeader*)h;
                    }

                    symbolicAttr[i] = br.ReadBytes(recordLen);
                }

                // The symbolic attribute block is kept whole and passed to each element conversion
                // as table data.
                byte[] mTableData = br.ReadBytes(symbolAttrSize0);
                int mLAROrderSize = br.ReadInt32();
                // The retrieval list of the objects is skipped; its length still serves as the
                // maximum of the progress bar below.
                br.BaseStream.Seek(4 * mLAROrderSize, SeekOrigin.Current); // Abrufungsliste der Objekte

                // Elements are converted in this stored order, which holds indices into
                // elemHeaders.
                int numAggregate = br.ReadInt32();
                int[] pAggregateOrder = new int[numAggregate];
                for (int i = 0; i < numAggregate; i++)
                {
                    pAggregateOrder[i] = br.ReadInt32();
                }

                // An object layer reads its attribute table from the current position, after the
                // order list, unlike base and owner layers, which read it from the end of the
                // container.
                Regio5AttributeTable regTable = new Regio5AttributeTable(br);

                // Files of major version below 5, or of version 5.0, get their fonts adjusted; 5.1
                // and later are used as stored.
                if (majorVersion < 5 || (majorVersion == 5 && minorVersion == 0))
                {
                    regTable.AdjustFontsForRG50();
                }

                // The layer is registered before any element is converted, with no index table;
                // its ColumnIDTable is filled by the column loop below through the shared
                // dictionary reference.
                Regio5LayerData layerData = new Regio5LayerData(rgpLayer.Key, null, originalProjection);
                layers[layerID] = layerData;

                // Tabellenspalten provisorisch einlesen
                for (int i = 0; i < cols.Length; i++)
                {
                    for (int j = 0; j < cols.Length; j++)
                    {
                        if (cols[j].ColumnPosition == i)
                        {
                            // The target length is one less than the stored byte length and never
                            // below zero, so a 21-byte text column becomes a column of length 20.
                            cols[j].TargetObject = rgpLayer.AddColumn(i, cols[j].Name, cols[j].Type, Math.Max(cols[j].ByteLength - 1, 0));
                            // Maps the file's column ID to the new column ID; formulas below are
                            // rewritten through this table.
                            layerData.ColumnIDTable[cols[j].OriginalID] = cols[j].TargetObject.ColumnID;
                            // Statistics stay off while values are written and are turned on and
                            // recalculated once all objects are in.
                            cols[j].TargetObject.StatCalculationActive = false;
                            FontDescription fd = cols[j].TargetObject.TableFont;
                            fd.ChangeFontTo(tableFont.GetFont());
                            fd.Foreground = cols[j].ForeColor;
                            fd.Background = cols[j].BackColor;
                            cols[j].TargetObject.TableFont = fd;
                            cols[j].TargetObject.AggregationMode = cols[j].AggregationMode;
                            cols[j].TargetObject.Alignment = cols[j].Alignment;
                            cols[j].TargetObject.DecimalPlaces = cols[j].Decimals;
                            cols[j].TargetObject.DisplayMode = cols[j].DisplayMode;
                            cols[j].TargetObject.DisplayWidth = cols[j].DisplayWidth;
                            cols[j].TargetObject.IsLocked = cols[j].Locked;
                            cols[j].TargetObject.IsMultiline = cols[j].Multiline;
                            cols[j].TargetObject.IsVisible = cols[j].Visible;
                            cols[j].TargetObject.ShowThousandSeparator = cols[j].UseSeparator;
                            // Values are streamed straight into the column's data stream; text is
                            // written as UTF-16 characters.
                            cols[j].TargetWriter = new BinaryWriter(cols[j].TargetObject.GetDataStream(false), Encoding.Unicode);
                            break;
                        }
                    }
                }

                // The child progress runs from 0 to the order list length while the loop below
                // steps through the aggregate order.
                Progress p = outerProgress.CreateChild("Progress_ConvertLayer", 0, mLAROrderSize, true);
                p.SetFormatArgs(layerName);
                p.IsLast = false;
                EventProgressParam param = target.Backend.CreateProgress(p);
                param.FireStart();

                for (int aggIndex = 0; aggIndex < numAggregate; aggIndex++)
                {
                    param.FireStep(aggIndex);
                    if (param.Cancelled)
                    {
                        throw new TransactionCancelledException();
                    }
                    param.Progress.Value += 1;
                    ConvertElement_ObjLayer(rgpLayer, elemHeaders, pAggregateOrder[aggIndex], regTable, mTableData, param, originalProjection, regioProjection, bRotate, evalLab, layerData.KeyTable, symbolicAttr, cols, layerID);
                }

                // Runs from the last index down to 0 and hides index i when bit 1 of the state of
                // the element at that position in the aggregate order is set.
                for (int i = numAggregate - 1; i >= 0; i--)
                {
                    if ((elemHeaders[pAggregateOrder[i]].State & 1) != 0)
                    {
                        rgpLayer.SetObjectDefaultHidden_Impl(i);
                    }
                }

                // Finishing pass for each column: statistics are turned on and recalculated, then
                // the column at display position i has its formula rewritten if it uses one.
                for (int i = 0; i < cols.Length; i++)
                {
                    cols[i].TargetObject.StatCalculationActive = true;
                    cols[i].TargetObject.RecalcStats();
                    for (int j = 0; j < cols.Length; j++)
                    {
                        if (cols[j].ColumnPosition == i)
                        {
                            if (!cols[j].UseFormula)
                            {
                                break;
                            }
                            // Column references in a stored formula are written as '#' followed by
                            // the file's column ID; each one is replaced by the new ID in
                            // brackets. With the ID 12 mapped to 5, "#12*2" becomes "[5]*2"; an ID
                            // missing from the table becomes "[-1]". The loop ends because every
                            // pass removes one '#'.
                            int posColumnID = cols[j].FormulaString.IndexOf('#');
                            while (posColumnID >= 0)
                            {
                                int posColumnIDEnd = 1;
                                // The reference ends at the first character that is not a digit or
                                // at the end of the string; a '#' with no digits after it leaves
                                // an empty number, which int.Parse rejects with a FormatException.
                                while (posColumnID + posColumnIDEnd < cols[j].FormulaString.Length && char.IsDigit(cols[j].FormulaString[posColumnID + posColumnIDEnd]))
                                {
                                    posColumnIDEnd++;
                                }
                                string idString = cols[j].FormulaString.Substring(posColumnID, posColumnIDEnd);
                                int originalColID = int.Parse(idString.Substring(1));
                                int targetColID = -1;
                                if (layerData.ColumnIDTable.ContainsKey(originalColID))
                                {
                                    targetColID = layerData.ColumnIDTable[originalColID];
                                }
                                cols[j].FormulaString = cols[j].FormulaString.Substring(0, posColumnID) + "[" + targetColID + "]" + cols[j].FormulaString.Substring(posColumnID + posColumnIDEnd);
                                posColumnID = cols[j].FormulaString.IndexOf('#');
                            }
                            cols[j].TargetObject.FormulaString = cols[j].FormulaString;
                            cols[j].TargetObject.UseFormula = true;
                            break;
                        }
                    }
                }
                rgpLayer.AutoFillMetadata();
            }
            finally
            {
                // The commit also runs when an exception leaves the try block, so the changes made
                // up to that point stay in the layer.
                rgpLayer.CommitTransaction();
            }

            // Saving is reached only when the conversion finished without an exception.
            rgpLayer.Save();

            return rgpLayer;
        }

        /// <summary>
        /// Builds an owner layer on top of layerBelow from the next layer record at the reader's
        /// position. Objects are read in the order given by the record's order list and added to
        /// the new layer by aggregating the lower objects whose owner index points at them. Their
        /// values go into the table columns, their styles and label positions into the renderers.
        /// On return, ownerIndices holds the new layer's owner indices for the next layer up, and
        /// the reader stands at the end of this record.
        /// </summary>
        ILayer ConvertOwnerLayer(ILayer layerBelow, Regio5LayerID layerID, BinaryReader br, Dictionary<Regio5LayerID, Regio5LayerData> layers, int majorVersion, int minorVersion, Regio5Projection originalProjection, string layerName, long attribTableOffset, ref int[] ownerIndices, Progress outerProgress, Regio5LayerID layerIDBelow)
        {
            // The owner layer is created through the layer below, so that layer's transaction,
            // undo setting and final Save cover the whole operation.
            layerBelow.StartTransaction("");
            try
            {
                layerBelow.WriteLock();
                layerBelow.Project.DeactivateUndoForCurrentTransaction();
                layerBelow.CreateOwnerLayer();
                // The new layer is fetched through the OwnerLayer property after CreateOwnerLayer;
                // its name is set raw here and decoded again once the text encoding is known.
                ILayer rgpLayer = layerBelow.OwnerLayer;
                rgpLayer.Name = layerName;

                // Same 120-byte record header as in ConvertObjectLayer, with type and padding read
                // as one Int32.
                br.ReadInt32();
                br.ReadInt64();
                br.ReadInt64();
                br.ReadBytes(100);
                int numGeoObjects = br.ReadInt32();
                br.ReadInt16(); // [A5]
                br.ReadInt16(); // [A6]
                int symbolAttrSize0 = br.ReadInt32();
                br.ReadInt64();
                br.ReadInt32(); // [A7]
                int tableSize = br.ReadInt32();

                SymbolDescription symbol = SymbolDescription.CreateDefault();
                Regio5AttributeTable.ReadSymbolDescription(br, ref symbol);
                BrushDescription brush = BrushDescription.CreateDefault();
                Regio5AttributeTable.ReadBrushDescription(br, ref brush);
                PenDescription pen = PenDescription.CreateDefault();
                Regio5AttributeTable.ReadPenDescription(br, ref pen);
                FontDescription font = FontDescription.CreateDefault();
                float fDegree = 0.0f;
                Encoding encoding = null;
                Regio5AttributeTable.ReadFontDescription(br, ref font, ref fDegree, ref encoding);
                Regio5AttributeTable.ReadArrowDescription(br, ref pen);
                ShadowDescription shadow = ShadowDescription.CreateDefault();
                Regio5AttributeTable.ReadShadowDescription(br, ref shadow);
                bool bActive = br.ReadInt32() != 0;
                bool bRotate = br.ReadInt32() != 0;
                bool evalLab = br.ReadInt32() != 0;
                rgpLayer.AdjustFixation(bRotate, bActive, evalLab);

                // The attribute table is shared by the whole container and lies at
                // attribTableOffset, past the last record; the reader jumps there, parses it and
                // returns to savedOffset to go on with this record.
                long savedOffset = br.BaseStream.Position;

                br.BaseStream.Position = attribTableOffset;
                Regio5AttributeTable regTable = new Regio5AttributeTable(br);

                // Files of major version below 5, or of version 5.0, get their fonts adjusted, as
                // in the other layer converters.
                if (majorVersion < 5 || (majorVersion == 5 && minorVersion == 0))
                {
                    regTable.AdjustFontsForRG50();
                }

                br.BaseStream.Position = savedOffset;

                double dOpaqueMinDispSizeMSpace = br.ReadDouble();
                double dOpaqueMaxDispSizeMSpace = br.ReadDouble();
                double dTextMinDispSizeMSpace = br.ReadDouble();
                double dTextMaxDispSizeMSpace = br.ReadDouble();

                VisibilityScaleBounds bounds = new VisibilityScaleBounds();
                // Same mapping as in ConvertBaseLayer: a minimum of 0 or less and a maximum of
                // 40000 or more stay unbounded, any other value is multiplied by 3367.
                if (dOpaqueMinDispSizeMSpace > 0)
                {
                    bounds.MinimumObjectScale = (float)(dOpaqueMinDispSizeMSpace * 3367.0);
                }
                if (dOpaqueMaxDispSizeMSpace < 40000)
                {
                    bounds.MaximumObjectScale = (float)(dOpaqueMaxDispSizeMSpace * 3367.0);
                }
                if (dTextMinDispSizeMSpace > 0)
                {
                    bounds.MinimumLabelScale = (float)(dTextMinDispSizeMSpace * 3367.0);
                }
                if (dTextMaxDispSizeMSpace < 40000)
                {
                    bounds.MaximumLabelScale = (float)(dTextMaxDispSizeMSpace * 3367.0);
                }
                rgpLayer.VisibilityScaleBounds = bounds;

                FontDescription tableFont = FontDescription.CreateDefault();
                Regio5AttributeTable.ReadFontDescription(br, ref tableFont, ref fDegree, originalProjection, ref encoding, true);

                br.ReadInt64();

                if (encoding == null)
                {
                    encoding = Encoding.Default;
                }
                // the name's bytes, taken as Latin-1 characters, are in the code page of the layer's texts
                rgpLayer.Name = encoding.GetString(Encoding.GetEncoding(28591).GetBytes(layerName));

                // Column structure
                Regio5ColumnDescription[] cols = ReadTableStructure(br, encoding, true);

                // Objektbeschriftung
                int mObjectCount = br.ReadInt32();  // Anzahl der Objekte
                // The label data and the attribute table in front of its own size are skipped, as
                // in the other converters.
                br.BaseStream.Seek(mObjectCount * 72, SeekOrigin.Current);
                int mTableSize = br.ReadInt32();            // Table mit Attributen
                br.BaseStream.Seek(mTableSize, SeekOrigin.Current);

                // Start of the object data; the per-object offsets read below are relative to this
                // position.
                int offset0 = (int)br.BaseStream.Position;

                // The object data itself is skipped for now; the table of object offsets follows
                // it, and the objects are visited later by absolute position.
                br.BaseStream.Seek(symbolAttrSize0, SeekOrigin.Current);

                int[] nextOrigIndex = new int[numGeoObjects];
                int[] invertedOrder = new int[numGeoObjects];
                for (int i = 0; i < numGeoObjects; i++)
                {
                    // Each object offset is turned into an absolute stream position: with offset0
                    // at 5000 and a stored offset of 240, the object starts at 5240.
                    nextOrigIndex[i] = offset0 + br.ReadInt32();
                    invertedOrder[i] = -1;
                }

                // The order list names original object indices in the order in which the objects
                // are added to the owner layer.
                int mLAROrderSize = br.ReadInt32();
                int[] origIndex = new int[mLAROrderSize];
                for (int i = 0; i < mLAROrderSize; i++)
                {
                    int index = br.ReadInt32();
                    // invertedOrder maps an original index back to its place in the order list:
                    // for the list [2, 0] of three objects, invertedOrder is [1, -1, 0], where -1
                    // marks an object the list leaves out.
                    invertedOrder[index] = i;
                    origIndex[i] = index;
                }

                // End of this record; the reader is set back here at the end so the next owner
                // layer starts at its own record.
                long offset2 = br.BaseStream.Position;

                Progress p = outerProgress.CreateChild("Progress_ConvertLayer", 0, mLAROrderSize, true);
                p.SetFormatArgs(layerName);
                p.IsLast = false;
                EventProgressParam param = layerBelow.Project.Backend.CreateProgress(p);
                try
                {
                    param.FireStart();

                    // Tabellenspalten provisorisch einlesen

                    Regio5LayerData layerData = new Regio5LayerData(rgpLayer.Key, invertedOrder, originalProjection);
                    // Requires the layer below to be registered already; ConvertBaseLayer or the
                    // previous ConvertOwnerLayer call did that, with its ColumnOrder filled.
                    Regio5LayerData prevLayerData = layers[layerIDBelow];
                    layerData.ColumnOrder = new int[cols.Length];
                    layers[layerID] = layerData;

                    // Set to the ID column's index in cols and to its display position; the object
                    // loop below needs both to read and check each object's key.
                    int idOrigIndex = -1;
                    int idTargIndex = -1;
                    for (int i = 0; i < cols.Length; i++)
                    {
                        for (int j = 0; j < cols.Length; j++)
                        {
                            if (cols[j].ColumnPosition == i)
                            {
                                // The file's ID column is mapped to the owner layer's own ID
                                // column, which is renamed, resized and moved to the stored
                                // position.
                                if (cols[j].AggregationMode == ColumnAggregationMode.ID)
                                {
                                    cols[j].TargetObject = rgpLayer.IDColumn;
                                    layerData.ColumnOrder[j] = cols[j].TargetObject.ColumnID;
                                    layerData.ColumnIDTable[cols[j].OriginalID] = cols[j].TargetObject.ColumnID;
                                    cols[j].TargetObject.Name = cols[j].Name;
                                    cols[j].TargetObject.Length = Math.Max(cols[j].ByteLength - 1, 0);
                                    rgpLayer.SetColumnPosition(cols[j].TargetObject.ColumnID, i);

                                    idOrigIndex = j;
                                    idTargIndex = i;
                                }
                                else if (cols[j].AggregationMode == ColumnAggregationMode.Owner)
                                {
                                    // The owner column is likewise the layer's existing owner
                                    // column, moved to its stored position.
                                    cols[j].TargetObject = rgpLayer.OwnerColumn;
                                    layerData.ColumnOrder[j] = cols[j].TargetObject.ColumnID;
                                    layerData.ColumnIDTable[cols[j].OriginalID] = cols[j].TargetObject.ColumnID;
                                    cols[j].TargetObject.Name = cols[j].Name;
                                    cols[j].TargetObject.Length = Math.Max(cols[j].ByteLength - 1, 0);
                                    rgpLayer.SetColumnPosition(cols[j].TargetObject.ColumnID, i);
                                }
                                else
                                {
                                    // Every other column j looks up the column ID that the layer
                                    // below gave its column j and uses the owner layer's column of
                                    // that ID; if the owner layer has none, a new column is added
                                    // at position i. This relies on the layer below having at
                                    // least as many columns.
                                    int originalColID = prevLayerData.ColumnOrder[j];
                                    cols[j].TargetObject = rgpLayer.GetColumnByID(originalColID);
                                    if (cols[j].TargetObject == null)
                                    {
                                        cols[j].TargetObject = rgpLayer.AddColumn(i, cols[j].Name, cols[j].Type, Math.Max(cols[j].ByteLength - 1, 0));
                                    }
                                    else
                                    {
                                        cols[j].TargetObject.Name = cols[j].Name;
                                        rgpLayer.SetColumnPosition(cols[j].TargetObject.ColumnID, i);
                                    }
                                    layerData.ColumnOrder[j] = cols[j].TargetObject.ColumnID;
                                    layerData.ColumnIDTable[cols[j].OriginalID] = cols[j].TargetObject.ColumnID;
                                    cols[j].TargetObject.AggregationMode = cols[j].AggregationMode;
                                }

                                // No writer is set here: owner-layer values are stored through the
                                // column indexer in the object loop, not streamed by
                                // ImportDataRecord.
                                cols[j].TargetWriter = null;
                                cols[j].TargetObject.StatCalculationActive = false;
                                FontDescription fd = cols[j].TargetObject.TableFont;
                                fd.ChangeFontTo(tableFont.GetFont());
                                fd.Foreground = cols[j].ForeColor;
                                fd.Background = cols[j].BackColor;
                                cols[j].TargetObject.TableFont = fd;
                                cols[j].TargetObject.Alignment = cols[j].Alignment;
                                cols[j].TargetObject.DecimalPlaces = cols[j].Decimals;
                                cols[j].TargetObject.DisplayMode = cols[j].DisplayMode;
                                cols[j].TargetObject.DisplayWidth = cols[j].DisplayWidth;
                                cols[j].TargetObject.IsLocked = cols[j].Locked;
                                cols[j].TargetObject.IsMultiline = cols[j].Multiline;
                                cols[j].TargetObject.IsVisible = cols[j].Visible;
                                cols[j].TargetObject.ShowThousandSeparator = cols[j].UseSeparator;
                                break;
                            }
                        }
                    }

                    // Beschriftungsspalten ermitteln
                    List<int> columnIDs = new List<int>();
                    for (int i = 0; i < cols.Length; i++)
                    {
                        for (int j = 0; j < cols.Length; j++)
                        {
                            if (cols[j].LabelOrder == i)
                            {
                                columnIDs.Add(cols[j].TargetObject.ColumnID);
                                break;
                            }
                        }
                    }

                    // Labelling-Renderer
                    ILayerRenderer labelRenderer = layerBelow.Project.CreateLayerRenderer(2, rgpLayer);
                    rgpLayer.DefaultLabelRenderer = labelRenderer;
                    labelRenderer.SetParameter("COLUMNS", new object[] { columnIDs.ToArray() });

                    // Renderer für Symbol, Stift und Brush
                    ILayerRenderer renderer = rgpLayer.DefaultRenderer;

                    // The aggregation of lower objects is gathered in one bundle and completed by
                    // FinishMultiAggregation after the loop.
                    object layerBundle = layerBelow.StartMultiAggregation();

                    int[] originalIndices = new int[mLAROrderSize];
                    Point[] pLabels = new Point[mLAROrderSize];
                    Point[] pCenters = new Point[mLAROrderSize];

                    List<int> pHiddenObjects = new List<int>();

                    for (int aggIndex = 0; aggIndex < mLAROrderSize; aggIndex++)
                    {
                        param.FireStep(aggIndex);
                        if (param.Cancelled)
                        {
                            throw new TransactionCancelledException();
                        }

                        // Each object is read at the absolute position found through its original
                        // index, so objects are visited in list order and not in file order.
                        br.BaseStream.Position = nextOrigIndex[origIndex[aggIndex]];

                        br.ReadInt32();                     // szObject
                        int id = br.ReadInt32();
                        int objStatus = br.ReadInt16();
                        // Status bit 0x0001 marks an object that is hidden by default; its place
                        // in the list is kept for hiding after the loop.
                        if ((objStatus & 0x0001) != 0)
                        {
                            pHiddenObjects.Add(aggIndex);
                        }
                        // 26 bytes of range and label settings are skipped before the brush, pen
                        // and font indices.
                        br.BaseStream.Seek(26, System.IO.SeekOrigin.Current);  // Bereichmin  Bereichmax  Labelkonfig
                        int brushIndex = br.ReadInt32();
                        int penIndex = br.ReadInt32();
                        int fontIndex = br.ReadInt32();

                        // One value per column: ints, doubles and trimmed strings, with null for
                        // owner columns.
                        object[] attrBytes = ImportTableValues(br, tableSize, cols);

                        pCenters[aggIndex].X = br.ReadInt32();
                        pCenters[aggIndex].Y = br.ReadInt32();
                        // Centers and label points are stored projected; Unproject turns them back
                        // into geographic coordinates before they are kept.
                        pCenters[aggIndex] = originalProjection.Unproject(pCenters[aggIndex]);
                        pLabels[aggIndex].X = br.ReadInt32();
                        pLabels[aggIndex].Y = br.ReadInt32();
                        pLabels[aggIndex] = originalProjection.Unproject(pLabels[aggIndex]);

                        originalIndices[aggIndex] = br.ReadInt32(); // Originalindex

                        // The object's key is its trimmed ID column value; a key already in the ID
                        // column is made unique by CreateUniqueID from key + " (#)", and the ID
                        // column is widened when the new key is longer than it.
                        string key = ((string)attrBytes[idOrigIndex]).Trim();
                        if (rgpLayer.FindValue(idTargIndex, key) >= 0)
                        {
                            key = rgpLayer.CreateUniqueID(key + " (#)");
                            if (key.Length > rgpLayer.IDColumn.Length)
                            {
                                rgpLayer.IDColumn.Length = key.Length;
                            }
                        }

                        // Every object of the layer below whose owner index equals this object's
                        // original index is aggregated into it under the key; k is the lower
                        // object's position in the lower layer's import order. The search runs
                        // over all lower objects for each owner, so its cost is their product.
                        for (int k = 0; k < ownerIndices.Length; k++)
                        {
                            if (ownerIndices[k] == origIndex[aggIndex])
                            {
                                layerBelow.AggregateObject(k, key, layerBundle);
                            }
                        }

                        // Values are written at the unsorted index that belongs to the sorted
                        // position aggIndex.
                        int unsorted = rgpLayer.SortedIndexToUnsortedIndex_Impl(aggIndex);
                        for (int j = 0; j < attrBytes.Length; j++)
                        {
                            // Only columns in Regular mode receive the values read; ID, owner and
                            // the other aggregation modes are not written here.
                            if (cols[j].AggregationMode == ColumnAggregationMode.Regular && cols[j].TargetObject != null)
                            {
                                cols[j].TargetObject[unsorted] = attrBytes[j];
                            }
                        }

                        // Maps the file's object ID to the new object key for later lookups.
                        layerData.KeyTable[id] = rgpLayer.GetObjectKey(aggIndex);

                        brush = regTable.GetBrush(brushIndex);
                        pen = regTable.GetPen(penIndex, -1, bRotate, originalProjection);
                        font = regTable.GetFont(fontIndex, evalLab, originalProjection);

                        // The label position starts out anchored at the object's center, with
                        // alignment and visibility from the status bits and the angle of the
                        // object's font.
                        LabelPosition lp = CreateLabelPosition(pCenters[aggIndex], objStatus, regTable.GetFontAngle(fontIndex));

                        // The first object's brush, pen and font go under the index -3 rather than
                        // 0; every later object uses its own index.
                        if (aggIndex == 0)
                        {
                            // ACHTUNG: SORTED Index 0 korrekt? Scheint so...
                            renderer.SetParameter("BRUSH_I", new object[] { -3, brush });
                            renderer.SetParameter("PEN_I", new object[] { -3, pen });
                            labelRenderer.SetParameter("FONT_I", new object[] { -3, font });
                        }
                        else
                        {
                            renderer.SetParameter("BRUSH_I", new object[] { aggIndex, brush });
                            renderer.SetParameter("PEN_I", new object[] { aggIndex, pen });
                            labelRenderer.SetParameter("FONT_I", new object[] { aggIndex, font });
                        }

                        labelRenderer.SetParameter("POSITION_I", new object[] { aggIndex, lp });
                    }

                    layerBelow.FinishMultiAggregation(layerBundle);

                    // Once aggregation is finished, each object's centroid is set to the label
                    // point read, and its label position is read back from the renderer and given
                    // the center point as anchor again.
                    for (int aggIndex = 0; aggIndex < mLAROrderSize; aggIndex++)
                    {
                        // Centroid setzen
                        rgpLayer.SetGeoObjectCentroid(aggIndex, pLabels[aggIndex]);

                        LabelPosition lp = (LabelPosition)labelRenderer.GetParameter("POSITION_I", new object[] { aggIndex });
                        lp.LabelAnchor = pCenters[aggIndex];
                        labelRenderer.SetParameter("POSITION_I", new object[] { aggIndex, lp });
                    }

                    // Hidden objects are hidden from the highest index down.
                    pHiddenObjects.Sort();
                    for (int i = pHiddenObjects.Count - 1; i >= 0; i--)
                    {
                        rgpLayer.SetObjectDefaultHidden_Impl(pHiddenObjects[i]);
                    }

                    // Hands this layer's original indices back through the ref parameter, so the
                    // next owner layer aggregates this layer's objects.
                    ownerIndices = originalIndices;

                    br.BaseStream.Position = offset2;
                }
                finally
                {
                    param.FireReset();
                }


                // Same column finishing as in the other converters, except that a rewritten
                // formula is only applied when TestFormula returns null; otherwise the column is
                // left without a formula.
                for (int i = 0; i < cols.Length; i++)
                {
                    cols[i].TargetObject.StatCalculationActive = true;
                    cols[i].TargetObject.RecalcStats();
                    for (int j = 0; j < cols.Length; j++)
                    {
                        if (cols[j].ColumnPosition == i)
                        {
                            if (!cols[j].UseFormula)
                            {
                                break;
                            }
                            int posColumnID = cols[j].FormulaString.IndexOf('#');
                            while (posColumnID >= 0)
                            {
                                int posColumnIDEnd = 1;
                                while (posColumnID + posColumnIDEnd < cols[j].FormulaString.Length && char.IsDigit(cols[j].FormulaString[posColumnID + posColumnIDEnd]))
                                {
                                    posColumnIDEnd++;
                                }
                                string idString = cols[j].FormulaString.Substring(posColumnID, posColumnIDEnd);
                                int originalColID = int.Parse(idString.Substring(1));
                                int targetColID = -1;
                                if (layers[layerID].ColumnIDTable.ContainsKey(originalColID))
                                {
                                    targetColID = layers[layerID].ColumnIDTable[originalColID];
                                }
                                cols[j].FormulaString = cols[j].FormulaString.Substring(0, posColumnID) + "[" + targetColID + "]" + cols[j].FormulaString.Substring(posColumnID + posColumnIDEnd);
                                posColumnID = cols[j].FormulaString.IndexOf('#');
                            }
                            if (cols[j].TargetObject.TestFormula(cols[j].FormulaString) == null)
                            {
                                cols[j].TargetObject.FormulaString = cols[j].FormulaString;
                                cols[j].TargetObject.UseFormula = true;
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
                layerBelow.AutoFillMetadata();
            }
            finally
            {
                // The commit runs on the layer below, whose transaction also covers the owner
                // layer; Save and the return below are reached only without an exception.
                layerBelow.CommitTransaction();
            }
            layerBelow.Save();

            return layerBelow.OwnerLayer;
        }

        /// <summary>
        /// Converts the first layer record of a container into a new layer. A pre-scan over all
        /// objects in their order list builds the bounding boxes, Hilbert codes and size estimates;
        /// the objects are then sorted and written in that order by the Import* method of their
        /// type. The layer's geometry, index and key streams are written directly, and ownerIndices
        /// receives each object's owner index for the first owner layer.
        /// </summary>
        unsafe ILayer ConvertBaseLayer(IProject target, Regio5LayerID layerID, BinaryReader br, Dictionary<Regio5LayerID, Regio5LayerData> layers, int majorVersion, int minorVersion, Regio5Projection originalProjection, string layerName, long attribTableOffset, byte[] pointBlock, out int[] ownerIndices, Progress outerProgress)
        {
            // The stored type decides the target layer type; only Region layers pass true as the
            // last argument of CreateEmptyLayer.
            Regio5LayerType regioLayerType = (Regio5LayerType)br.ReadInt16();
            br.ReadInt16();
            br.ReadInt64();
            br.ReadInt64();
            br.ReadBytes(100);
            ILayer rgpLayer = target.CreateEmptyLayer(layerName, Convert(regioLayerType), target.GetProjectFolderTree(ProjectResourceType.Layer).Folder, regioLayerType == Regio5LayerType.Region);
            rgpLayer.StartTransaction("");
            try
            {
                rgpLayer.WriteLock();
                target.DeactivateUndoForCurrentTransaction();

                IProjection regioProjection = target.Backend.CreateProjection(originalProjection.CreateProjectionCode());
                rgpLayer.DefaultProjection = regioProjection;

                // Region layers take their points from the container's point block: every point is
                // unprojected in place, then the whole block is written to the segment stream. The
                // pre-scan and ImportRegionObject read the same array afterwards, which is why
                // they do not unproject region points again.
                if (regioLayerType == Regio5LayerType.Region && pointBlock != null)
                {
                    rgpLayer.AllocationHint(0, 0, 0, pointBlock.Length + 1024);
                    LayerStreamBundle bundle = rgpLayer.GetStreamBundle(false, false);
                    fixed (byte* pData = pointBlock)
                    {
                        System.Drawing.Point* pPoints = (System.Drawing.Point*)pData;
                        // The block is read as an array of System.Drawing.Point of 8 bytes each;
                        // 800 bytes give 100 points, and trailing bytes that do not fill a point
                        // are left as they are.
                        int numPoints = pointBlock.Length / sizeof(System.Drawing.Point);
                        for (int i = 0; i < numPoints; i++)
                        {
                            pPoints[i] = originalProjection.Unproject(pPoints[i]);
                        }
                    }
                    bundle.SegmentDataStream.Write(pointBlock, 0, pointBlock.Length);
                    bundle.SegmentDataStream.Close();
                }

                int numGeoObjects = br.ReadInt32();
                // The column count read here serves only as a size hint for the allocation below.
                int numColumns = br.ReadInt16(); // [A5]
                br.ReadInt16(); // [A6]
                int symbolAttrSize0 = br.ReadInt32();
                br.ReadInt64();
                br.ReadInt32(); // [A7]
                int tableSize = br.ReadInt32();

                SymbolDescription symbol = SymbolDescription.CreateDefault();
                Regio5AttributeTable.ReadSymbolDescription(br, ref symbol);
                BrushDescription brush = BrushDescription.CreateDefault();
                Regio5AttributeTable.ReadBrushDescription(br, ref brush);
                PenDescription pen = PenDescription.CreateDefault();
                Regio5AttributeTable.ReadPenDescription(br, ref pen);
                FontDescription font = FontDescription.CreateDefault();
                float fDegree = 0.0f;
                Encoding encoding = null;
                Regio5AttributeTable.ReadFontDescription(br, ref font, ref fDegree, ref encoding);
                Regio5AttributeTable.ReadArrowDescription(br, ref pen);
                ShadowDescription shadow = ShadowDescription.CreateDefault();
                Regio5AttributeTable.ReadShadowDescription(br, ref shadow);
                bool bActive = br.ReadInt32() != 0;
                bool bRotate = br.ReadInt32() != 0;
                bool evalLab = br.ReadInt32() != 0;

                rgpLayer.AdjustFixation(bRotate, bActive, evalLab);

                // The attribute table shared by the container lies at attribTableOffset; the
                // reader jumps there, parses it and returns to savedOffset.
                long savedOffset = br.BaseStream.Position;

                br.BaseStream.Position = attribTableOffset;
                Regio5AttributeTable regTable = new Regio5AttributeTable(br);

                if (majorVersion < 5 || (majorVersion == 5 && minorVersion == 0))
                {
                    regTable.AdjustFontsForRG50();
                }

                br.BaseStream.Position = savedOffset;

                double dOpaqueMinDispSizeMSpace = br.ReadDouble();
                double dOpaqueMaxDispSizeMSpace = br.ReadDouble();
                double dTextMinDispSizeMSpace = br.ReadDouble();
                double dTextMaxDispSizeMSpace = br.ReadDouble();

                VisibilityScaleBounds bounds = new VisibilityScaleBounds();
                // A minimum of 0 or less and a maximum of 40000 or more stay unbounded; any other
                // limit is multiplied by 3367, so a maximum of 10 becomes 33670.
                if (dOpaqueMinDispSizeMSpace > 0)
                {
                    bounds.MinimumObjectScale = (float)(dOpaqueMinDispSizeMSpace * 3367.0);
                }
                if (dOpaqueMaxDispSizeMSpace < 40000)
                {
                    bounds.MaximumObjectScale = (float)(dOpaqueMaxDispSizeMSpace * 3367.0);
                }
                if (dTextMinDispSizeMSpace > 0)
                {
                    bounds.MinimumLabelScale = (float)(dTextMinDispSizeMSpace * 3367.0);
                }
                if (dTextMaxDispSizeMSpace < 40000)
                {
                    bounds.MaximumLabelScale = (float)(dTextMaxDispSizeMSpace * 3367.0);
                }
                rgpLayer.VisibilityScaleBounds = bounds;

                FontDescription tableFont = FontDescription.CreateDefault();
                Regio5AttributeTable.ReadFontDescription(br, ref tableFont, ref fDegree, originalProjection, ref encoding, true);

                br.ReadInt64();

                if (encoding == null)
                {
                    encoding = Encoding.Default;
                }
                // the name's bytes, taken as Latin-1 characters, are in the code page of the layer's texts
                rgpLayer.Name = encoding.GetString(Encoding.GetEncoding(28591).GetBytes(layerName));

                // Column structure
                Regio5ColumnDescription[] cols = ReadTableStructure(br, encoding, true);

                // Objektbeschriftung
                int mObjectCount = br.ReadInt32();  // Anzahl der Objekte
                // The label data is skipped at 72 bytes per object, then the attribute table
                // stored in front of its own size.
                br.BaseStream.Seek(mObjectCount * 72, SeekOrigin.Current);
                int mTableSize = br.ReadInt32();            // Table mit Attributen
                br.BaseStream.Seek(mTableSize, SeekOrigin.Current);

                // An individual renderer of kind 1 and a label renderer of kind 2 become the
                // layer's defaults; the Import* methods give them one entry per object.
                ILayerRenderer renderer = target.CreateLayerRenderer(1, rgpLayer);
                ILayerRenderer labelRenderer = target.CreateLayerRenderer(2, rgpLayer);
                rgpLayer.DefaultRenderer = renderer;
                rgpLayer.DefaultLabelRenderer = labelRenderer;

                // Reference fixing is switched off on both renderers while objects are added and
                // switched on again after the last one.
                renderer.SetParameter("REFERENCE_FIXING_ACTIVE", new object[] { false });
                labelRenderer.SetParameter("REFERENCE_FIXING_ACTIVE", new object[] { false });
                // Only point layers get a transparent renderer.
                if (regioLayerType == Regio5LayerType.Point)
                {
                    renderer.SetParameter("TRANSPARENT", new object[] { true });
                }
                else
                {
                    renderer.SetParameter("TRANSPARENT", new object[] { false });
                }

                // Start of the object data; object offsets below are relative to this position.
                int dataStart0 = (int)br.BaseStream.Position;

                br.BaseStream.Seek(symbolAttrSize0, System.IO.SeekOrigin.Current);

                List<ImportObjectDescription> objDescrs = new List<ImportObjectDescription>(numGeoObjects);
                for (int i = 0; i < numGeoObjects; i++)
                {
                    ImportObjectDescription objDescr = new ImportObjectDescription();
                    if (regioLayerType == Regio5LayerType.Point)
                    {
                        // Point records have a fixed length of 80 + tableSize bytes, so their
                        // offsets are computed and no offset table is read: with dataStart0 at
                        // 1000 and tableSize 20, object 3 starts at 1000 + 100 * 3 = 1300.
                        objDescr.TemplateOffset = dataStart0 + (80 + tableSize) * i;
                    }
                    else
                    {
                        // Other layer types store one Int32 offset per object, relative to
                        // dataStart0.
                        objDescr.TemplateOffset = dataStart0 + br.ReadInt32();
                    }
                    // -1 marks an object that the order list does not name.
                    objDescr.ObjectIndex = -1;
                    objDescrs.Add(objDescr);
                }

                int mLAROrderSize = br.ReadInt32();

                Progress p = outerProgress.CreateChild("Progress_AnalyzeLayer", 0, mLAROrderSize, true);
                p.SetFormatArgs(layerName);
                p.IsLast = false;
                EventProgressParam param = target.Backend.CreateProgress(p);
                try
                {
                    param.FireStart();

                    // Each object gets its place in the order list as ObjectIndex; an index
                    // outside 0..numGeoObjects-1 throws.
                    for (int i = 0; i < mLAROrderSize; i++)
                    {
                        int idx = br.ReadInt32();
                        ImportObjectDescription objDescr = objDescrs[idx];
                        objDescr.ObjectIndex = i;
                        objDescrs[idx] = objDescr;
                    }

                    // Objects missing from the order list are removed; walking backwards keeps the
                    // indices of the not yet visited entries valid.
                    for (int i = numGeoObjects - 1; i >= 0; i--)
                    {
                        if (objDescrs[i].ObjectIndex < 0)
                        {
                            objDescrs.RemoveAt(i);
                        }
                    }

                    // End of the order list, which is the end of this record; the reader is set
                    // back here after the objects have been read.
                    long offsetLayer = br.BaseStream.Position;

                    // Bounding Box pre-scan
                    BoundingBox bb = BoundingBox.CreateEmptyBoundingBox();
                    // The projected bounds start empty, with infinities on all sides, so the first
                    // point added sets them.
                    RectF projectedBounds = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);

                    // Array sizing
                    int rgpRecLen = 0;
                    int rgxRecLen = 0;
                    // The pre-scan reads only the coordinates of each object to get its bounding
                    // box, its Hilbert code for sorting and the bytes its geometry will take in
                    // the geo data stream.
                    for (int i = 0; i < objDescrs.Count; i++)
                    {
                        param.FireStep(i);
                        if (param.Cancelled)
                        {
                            throw new TransactionCancelledException();
                        }

                        ImportObjectDescription objDescr = objDescrs[i];
                        br.BaseStream.Seek(objDescr.TemplateOffset, SeekOrigin.Begin);

                        switch (regioLayerType)
                        {
                            case Regio5LayerType.Point:
                                {
                                    // 44 bytes after the record start, plus the value record, lies
                                    // the point's own coordinate pair: 4 + 4 + 2 + 2 + 3 * 8 + 4 +
                                    // 4 = 44 bytes come before the record in ImportPointObject.
                                    br.BaseStream.Seek(44 + tableSize, SeekOrigin.Current);
                                    System.Drawing.Point point = new System.Drawing.Point();
                                    point.X = br.ReadInt32();
                                    point.Y = br.ReadInt32();
                                    point = originalProjection.Unproject(point);
                                    projectedBounds = projectedBounds.AddL(regioProjection.Project(point));
                                    objDescr.BoundingBox = new BoundingBox(point);
                                    objDescr.HilbertCode = GeometryTools.CalcHilbertCode(point);
                                    // A point object takes a geo object header plus one coordinate
                                    // pair of two ints.
                                    rgxRecLen += sizeof(RGX_GeoObjectHeader) + sizeof(int) * 2;
                                }
                                break;
                            case Regio5LayerType.Line:
                            case Regio5LayerType.Area:
                                // Line and area records carry their part count 0x4c (76) bytes
                                // after the start plus the value record, matching the fields
                                // ImportLineObject and ImportAreaObject read before it.
                                br.BaseStream.Seek(0x4c + tableSize, SeekOrigin.Current);
                                int numGeo = br.ReadInt16();
                                br.ReadInt16();
                                BoundingBox owner = BoundingBox.CreateEmptyBoundingBox();
                                // The size estimate adds one header per object, one part header
                                // per part and 8 bytes per point; 2 parts of 3 and 4 points add 2
                                // part headers and 56 bytes.
                                rgxRecLen += sizeof(RGX_GeoObjectHeader) + numGeo * sizeof(RGX_ObjectPartHeader);
                                for (int k = 0; k < numGeo; k++)
                                {
                                    int numPoints = br.ReadInt32();
                                    rgxRecLen += numPoints * sizeof(int) * 2;
                                    System.Drawing.Point point = new System.Drawing.Point();
                                    // The box is reset before each part, and the object's box is
                                    // taken from owner after the last part.
                                    owner.ResetExtend();
                                    for (int j = 0; j < numPoints; j++)
                                    {
                                        point.X = br.ReadInt32();
                                        point.Y = br.ReadInt32();
                                        point = originalProjection.Unproject(point);
                                        owner.Extend(point);
                                        projectedBounds = projectedBounds.AddL(regioProjection.Project(point));
                                    }
                                }
                                objDescr.BoundingBox = owner;
                                objDescr.HilbertCode = GeometryTools.CalcHilbertCode(owner.Center);
                                break;
                            case Regio5LayerType.Region:
                                // Region records reach their part count at the same 0x4c +
                                // tableSize offset, but each part lists segment references into
                                // the point block instead of points.
                                br.BaseStream.Seek(0x4c + tableSize, SeekOrigin.Current);
                                int numGeo0 = br.ReadInt16();
                                br.ReadInt16();
                                BoundingBox owner0 = BoundingBox.CreateEmptyBoundingBox();
                                rgxRecLen += sizeof(RGX_GeoObjectHeader) + numGeo0 * sizeof(RGX_ObjectPartHeader);
                                for (int k = 0; k < numGeo0; k++)
                                {
                                    int numSegments = br.ReadInt16();
                                    // Region geometry stores segment references, not points, so
                                    // only the references count towards the size.
                                    rgxRecLen += sizeof(RGX_SegmentReference) * numSegments;
                                    System.Drawing.Point point = new System.Drawing.Point();
                                    owner0.ResetExtend();
                                    for (int j = 0; j < numSegments; j++)
                                    {
                                        int numPoints = br.ReadInt32();
                                        // The stored value is a byte offset into the point block
                                        // with its top bit as a direction flag; it is masked off
                                        // and divided by 8 to get the first point index, so
                                        // 0x80000010 names point 2.
                                        int position = br.ReadInt32() & 0x7fffffff; // Highest bit is a negative flag, cut off
                                        // Checks that all points of the segment lie inside the
                                        // point block before the block is pinned and read through
                                        // a pointer.
                                        CheckPointRange(pointBlock, position / 8, numPoints);
                                        fixed (byte* b = pointBlock)
                                        {
                                            System.Drawing.Point* pPoints = (System.Drawing.Point*)b;
                                            for (int l = 0; l < numPoints; l++)
                                            {
                                                // These points were unprojected in place above, so
                                                // they are used as they are.
                                                point = pPoints[position / 8 + l];
                                                owner0.Extend(point);
                                                projectedBounds = projectedBounds.AddL(regioProjection.Project(point));
                                            }
                                        }
                                    }
                                }
                                objDescr.BoundingBox = owner0;
                                objDescr.HilbertCode = GeometryTools.CalcHilbertCode(owner0.Center);
                                break;
                        }

                        objDescrs[i] = objDescr;
                        bb.Merge(objDescr.BoundingBox);
                    }

                    // The layer gets both the merged box of all objects and the bounds in the
                    // target projection.
                    rgpLayer.SetBoundingBox(bb, projectedBounds);
                    // The descriptors are sorted with their own ordering, and that order is the
                    // order in which objects are written.
                    objDescrs.Sort();

                    // sortedIndices maps each object's list position to its position after
                    // sorting; it is sized for all objects, so entries beyond the order list
                    // length stay -1.
                    int[] sortedIndices = new int[numGeoObjects];
                    for (int i = 0; i < numGeoObjects; i++)
                    {
                        sortedIndices[i] = -1;
                    }
                    // Relies on the order list naming each object once, so that exactly
                    // mLAROrderSize descriptors remain.
                    for (int gpInd = 0; gpInd < mLAROrderSize; gpInd++)
                    {
                        sortedIndices[objDescrs[gpInd].ObjectIndex] = gpInd;
                    }

                    // OK, now we know
                    // - the slang order of the objects
                    // - the bounding boxes of the objects
                    // Now we can write out the .geoindex-File...

                    Regio5LayerData layerData = new Regio5LayerData(rgpLayer.Key, sortedIndices, originalProjection);

                    layerData.ColumnOrder = new int[cols.Length];
                    layers[layerID] = layerData;

                    // ...determine the original indices...
                    ownerIndices = new int[mLAROrderSize];

                    // ...allocate space in the storage object...
                    rgpLayer.AllocationHint(objDescrs.Count, numColumns, rgxRecLen, rgpRecLen);

                    // ...get writers...
                    LayerStreamBundle bundle = rgpLayer.GetStreamBundle(false, false);
                    // Each writer is created only when the bundle has the matching stream; the
                    // object loop writes to all of them.
                    BinaryWriter geoDataWriter = bundle.GeoDataStream == null ? null : new BinaryWriter(bundle.GeoDataStream);
                    BinaryWriter geoIndexWriter = bundle.GeoPointerStream == null ? null : new BinaryWriter(bundle.GeoPointerStream);
                    BinaryWriter objectKeyWriter = bundle.ObjectKeyStream == null ? null : new BinaryWriter(bundle.ObjectKeyStream);
                    BinaryWriter keyIndexWriter = bundle.KeyIndexStream == null ? null : new BinaryWriter(bundle.KeyIndexStream);
                    BinaryWriter sortedIndexWriter = bundle.SortOrderStream == null ? null : new BinaryWriter(bundle.SortOrderStream);
                    BinaryWriter unsortedIndexWriter = bundle.SortIndexStream == null ? null : new BinaryWriter(bundle.SortIndexStream);
                    BinaryWriter mapAnchorsWriter = bundle.MapAnchorsStream == null ? null : new BinaryWriter(bundle.MapAnchorsStream);
                    // The data blocks are marked as changed before the streams are written.
                    rgpLayer.MarkDataBlocksDirty();

                    // Tabellenspalten provisorisch einlesen
                    for (int i = 0; i < cols.Length; i++)
                    {
                        for (int j = 0; j < cols.Length; j++)
                        {
                            if (cols[j].ColumnPosition == i)
                            {
                                cols[j].TargetObject = rgpLayer.AddColumn(i, cols[j].Name, cols[j].Type, Math.Max(cols[j].ByteLength - 1, 0));
                                layerData.ColumnOrder[j] = cols[j].TargetObject.ColumnID;
                                layerData.ColumnIDTable[cols[j].OriginalID] = cols[j].TargetObject.ColumnID;
                                cols[j].TargetObject.StatCalculationActive = false;
                                FontDescription fd = cols[j].TargetObject.TableFont;
                                fd.ChangeFontTo(tableFont.GetFont());
                                fd.Foreground = cols[j].ForeColor;
                                fd.Background = cols[j].BackColor;
                                cols[j].TargetObject.TableFont = fd;
                                cols[j].TargetObject.AggregationMode = cols[j].AggregationMode;
                                cols[j].TargetObject.Alignment = cols[j].Alignment;
                                cols[j].TargetObject.DecimalPlaces = cols[j].Decimals;
                                cols[j].TargetObject.DisplayMode = cols[j].DisplayMode;
                                cols[j].TargetObject.DisplayWidth = cols[j].DisplayWidth;
                                cols[j].TargetObject.IsLocked = cols[j].Locked;
                                cols[j].TargetObject.IsMultiline = cols[j].Multiline;
                                cols[j].TargetObject.IsVisible = cols[j].Visible;
                                cols[j].TargetObject.ShowThousandSeparator = cols[j].UseSeparator;
                                // Each column streams its values through this writer as
                                // ImportDataRecord reads the records, one value per object in
                                // sorted order.
                                cols[j].TargetWriter = new BinaryWriter(cols[j].TargetObject.GetDataStream(false), Encoding.Unicode);
                                break;
                            }
                        }
                    }

                    // Beschriftungsspalten ermitteln
                    List<int> columnIDs = new List<int>();
                    for (int i = 0; i < cols.Length; i++)
                    {
                        for (int j = 0; j < cols.Length; j++)
                        {
                            if (cols[j].LabelOrder == i)
                            {
                                columnIDs.Add(cols[j].TargetObject.ColumnID);
                                break;
                            }
                        }
                    }
                    // Label columns are set in their stored label order, as in the owner layer
                    // converter.
                    labelRenderer.SetParameter("COLUMNS", new object[] { columnIDs.ToArray() });
                    // The analysis progress ends here and a second one, with the same range,
                    // covers writing the objects.
                    param.FireReset();

                    p = outerProgress.CreateChild("Progress_ConvertLayer", 0, mLAROrderSize, true);
                    p.SetFormatArgs(layerName);
                    p.IsLast = false;
                    param = target.Backend.CreateProgress(p);
                    param.FireStart();

                    List<int> pHiddenObjects = new List<int>();

                    for (int gpInd = 0; gpInd < mLAROrderSize; gpInd++)
                    {
                        param.FireStep(gpInd);
                        if (param.Cancelled)
                        {
                            throw new TransactionCancelledException();
                        }

                        // The object count grows by one before each object is imported and is set
                        // to the total after the loop.
                        rgpLayer.ObjectCount = gpInd + 1;

                        ImportObjectDescription objDescr = objDescrs[gpInd];
                        // The geo pointer stream gets the offset of each object's geometry in
                        // sorted order; the object key stream gets its list position.
                        geoIndexWriter.Write(geoDataWriter.BaseStream.Position);
                        objectKeyWriter.Write(objDescr.ObjectIndex);
                        // The sort order and key index streams are written at slot ObjectIndex, so
                        // they map a list position to its sorted position; if the object with list
                        // position 5 comes first, slot 5 of both receives 0 and the unsorted index
                        // stream receives 5 as its first value.
                        sortedIndexWriter.BaseStream.Position = sizeof(int) * objDescr.ObjectIndex;
                        sortedIndexWriter.Write(gpInd);
                        keyIndexWriter.BaseStream.Position = sizeof(int) * objDescr.ObjectIndex;
                        keyIndexWriter.Write(gpInd);
                        unsortedIndexWriter.Write(objDescr.ObjectIndex);
                        // The offset of the object's geometry in the geo data stream is kept in
                        // the descriptor for CreateGeoIndex.
                        objDescr.RgpOffset = geoDataWriter.BaseStream.Position;
                        objDescrs[gpInd] = objDescr;

                        // The reader jumps to the object's record, whose layout each Import*
                        // method reads in full.
                        br.BaseStream.Position = objDescr.TemplateOffset;

                        switch (regioLayerType)
                        {
                            case Regio5LayerType.Region:
                                // The owner index returned is stored at the object's list
                                // position.
                                ownerIndices[objDescr.ObjectIndex] = ImportRegionObject(objDescr, tableSize, br, cols, regTable, renderer, labelRenderer, geoDataWriter, gpInd, originalProjection, pointBlock, bRotate, evalLab, layerData.KeyTable, pHiddenObjects);
                                // Every object takes 8 bytes in the map anchor stream; only point
                                // objects store a real offset there, the other types write zero.
                                mapAnchorsWriter.Write((long)0);
                                break;
                            case Regio5LayerType.Line:
                                ownerIndices[objDescr.ObjectIndex] = ImportLineObject(objDescr, tableSize, br, cols, regTable, renderer, labelRenderer, geoDataWriter, gpInd, originalProjection, bRotate, evalLab, layerData.KeyTable, pHiddenObjects);
                                mapAnchorsWriter.Write((long)0);
                                break;
                            case Regio5LayerType.Point:
                                ownerIndices[objDescr.ObjectIndex] = ImportPointObject(objDescr, tableSize, br, cols, regTable, renderer, labelRenderer, geoDataWriter, gpInd, originalProjection, bActive, evalLab, layerData.KeyTable, mapAnchorsWriter, pHiddenObjects);
                                break;
                            case Regio5LayerType.Area:
                                ownerIndices[objDescr.ObjectIndex] = ImportAreaObject(objDescr, tableSize, br, cols, regTable, renderer, labelRenderer, geoDataWriter, gpInd, originalProjection, bRotate, evalLab, layerData.KeyTable, pHiddenObjects);
                                mapAnchorsWriter.Write((long)0);
                                break;
                        }
                    }

                    renderer.SetParameter("REFERENCE_FIXING_ACTIVE", new object[] { true });
                    labelRenderer.SetParameter("REFERENCE_FIXING_ACTIVE", new object[] { true });

                    // The position after the last object is the total size of the geo data; the
                    // index is only built when some geometry was written.
                    long localOffset = bundle.GeoDataStream == null ? 0 : bundle.GeoDataStream.Position;

                    // Stream-Writers schließen:
                    if (geoDataWriter != null)
                    {
                        geoDataWriter.Close();
                    }
                    if (geoIndexWriter != null)
                    {
                        geoIndexWriter.Close();
                    }
                    if (objectKeyWriter != null)
                    {
                        objectKeyWriter.Close();
                    }
                    if (keyIndexWriter != null)
                    {
                        keyIndexWriter.Close();
                    }
                    if (sortedIndexWriter != null)
                    {
                        sortedIndexWriter.Close();
                    }
                    if (unsortedIndexWriter != null)
                    {
                        unsortedIndexWriter.Close();
                    }
                    if (mapAnchorsWriter != null)
                    {
                        mapAnchorsWriter.Close();
                    }

                    rgpLayer.ObjectCount = mLAROrderSize;

                    // .geoindex-Datei anlegen, RgpIDs eintragen:
                    if (localOffset > 0)
                    {
                        rgpLayer.CreateGeoIndex(objDescrs, localOffset, mLAROrderSize);
                    }

                    // Hidden objects are hidden from the highest sorted index down.
                    pHiddenObjects.Sort();
                    for (int i = pHiddenObjects.Count - 1; i >= 0; i--)
                    {
                        rgpLayer.SetObjectDefaultHidden_Impl(pHiddenObjects[i]);
                    }

                    // The reader returns to the end of the record so the first owner layer starts
                    // at its own record.
                    br.BaseStream.Position = offsetLayer;
                }
                finally
                {
                    param.FireReset();
                }

                // Jetzt noch die Tabellenspalten finalisieren:
                for (int i = 0; i < cols.Length; i++)
                {
                    cols[i].TargetObject.StatCalculationActive = true;
                    cols[i].TargetObject.RecalcStats();
                    for (int j = 0; j < cols.Length; j++)
                    {
                        if (cols[j].ColumnPosition == i)
                        {
                            if (!cols[j].UseFormula)
                            {
                                break;
                            }
                            int posColumnID = cols[j].FormulaString.IndexOf('#');
                            while (posColumnID >= 0)
                            {
                                int posColumnIDEnd = 1;
                                while (posColumnID + posColumnIDEnd < cols[j].FormulaString.Length && char.IsDigit(cols[j].FormulaString[posColumnID + posColumnIDEnd]))
                                {
                                    posColumnIDEnd++;
                                }
                                string idString = cols[j].FormulaString.Substring(posColumnID, posColumnIDEnd);
                                int originalColID = int.Parse(idString.Substring(1));
                                int targetColID = -1;
                                if (layers[layerID].ColumnIDTable.ContainsKey(originalColID))
                                {
                                    targetColID = layers[layerID].ColumnIDTable[originalColID];
                                }
                                cols[j].FormulaString = cols[j].FormulaString.Substring(0, posColumnID) + "[" + targetColID + "]" + cols[j].FormulaString.Substring(posColumnID + posColumnIDEnd);
                                posColumnID = cols[j].FormulaString.IndexOf('#');
                            }
                            cols[j].TargetObject.FormulaString = cols[j].FormulaString;
                            cols[j].TargetObject.UseFormula = true;
                            break;
                        }
                    }
                }
                rgpLayer.AutoFillMetadata();
            }
            finally
            {
                rgpLayer.CommitTransaction();
            }
            rgpLayer.Save();

            return rgpLayer;
        }

        /// <summary>
        /// Reads one point record at the reader's position and writes its geometry, a header and
        /// one coordinate pair, at the sorted position rgxIndex. The anchor offset goes to
        /// mapAnchorsWriter, the values to the column writers and the symbol, font and label
        /// position to the renderers. Returns the owner index stored in the record.
        /// </summary>
        unsafe int ImportPointObject(ImportObjectDescription objDescr, int recordLength, BinaryReader br, Regio5ColumnDescription[] cols, Regio5AttributeTable attribTable, ILayerRenderer individualRenderer, ILayerRenderer labelRenderer, BinaryWriter geoDataWriter, int rgxIndex, Regio5Projection originalProjection, bool symbolsFix, bool fontsFix, Dictionary<int, int> keyTable, BinaryWriter mapAnchorsWriter, List<int> hiddenObjects)
        {
            RGX_GeoObjectHeader geoObjHeader = new RGX_GeoObjectHeader();
            geoObjHeader.ObjectIndex = rgxIndex;

            br.ReadInt32(); // szObject

            int originalIndex = br.ReadInt32(); // ID

            // The key table maps the file's object ID to the object's place in the order list.
            keyTable[originalIndex] = objDescr.ObjectIndex;

            int objStatus = br.ReadInt16();
            // Status bit 1 hides the object; it is recorded under its sorted position.
            if ((objStatus & 1) != 0)
            {
                hiddenObjects.Add(rgxIndex);
            }
            // Padding and three 8-byte fields are skipped; together with the fields before them
            // they make the 44 bytes the pre-scan skips.
            br.ReadInt16(); //wPadding
            br.ReadInt64(); //dminXCoord
            br.ReadInt64(); //dmaxXCoord
            br.ReadInt64(); //dminYCoord

            int symbolIndex = br.ReadInt32();   // symAtrOffset
            int fontIndex = br.ReadInt32();        // Attribute Offset

            // The value record follows the symbol and font indices and is read in full even when
            // the columns cover fewer bytes than recordLength.
            ImportDataRecord(br, recordLength, cols);

            // Six ints follow: the point itself, its anchor and its label point.
            int x0 = br.ReadInt32();
            int y0 = br.ReadInt32();
            int xanchor = br.ReadInt32();
            int yanchor = br.ReadInt32();
            int xlabel = br.ReadInt32();
            int ylabel = br.ReadInt32();

            System.Drawing.Point Labelpos = originalProjection.Unproject(new System.Drawing.Point(xlabel, ylabel));

            System.Drawing.Point mAnchorPoint = originalProjection.Unproject(new System.Drawing.Point(xanchor, yanchor));
            // The point's own coordinates become both the stored geometry and the centroid.
            System.Drawing.Point mLabelPoint = originalProjection.Unproject(new System.Drawing.Point(x0, y0));

            // The owner index is returned to ConvertBaseLayer, followed by 8 skipped bytes that
            // end the 80 + tableSize byte record.
            int originalIndex2 = br.ReadInt32();
            br.ReadInt64();

            SymbolDescription symbol = attribTable.GetSymbol(symbolIndex, symbolsFix, originalProjection);
            FontDescription font = attribTable.GetFont(fontIndex, fontsFix, originalProjection);
            LabelPosition lp = CreateLabelPosition(Labelpos, (int)objStatus, attribTable.GetFontAngle(fontIndex));

            geoObjHeader.BoundingBox = new RGX_BoundingBox(objDescr.BoundingBox);
            geoObjHeader.Centroid = mLabelPoint;
            geoObjHeader.ChildCount = 1;
            // Object size: the header plus one coordinate pair of 8 bytes.
            geoObjHeader.ObjectSize = sizeof(RGX_GeoObjectHeader) + 8;
            // Status bit 0x1000 locks the object against aggregation.
            if ((objStatus & 0x1000) != 0)
            {
                geoObjHeader.AggregationLocked = 1;
            }
            else
            {
                geoObjHeader.AggregationLocked = 0;
            }
            geoObjHeader.WriteTo(geoDataWriter);

            geoDataWriter.Write(mLabelPoint.X);
            geoDataWriter.Write(mLabelPoint.Y);

            // The anchor is stored relative to the point: with the point at (1000, 2000) and the
            // anchor at (1010, 1990), 10 and -10 are written.
            mapAnchorsWriter.Write(mAnchorPoint.X - mLabelPoint.X);
            mapAnchorsWriter.Write(mAnchorPoint.Y - mLabelPoint.Y);

            // The first object's symbol and font go under the index -3 rather than 0; every later
            // object uses its own index.
            if (rgxIndex == 0)
            {
                individualRenderer.SetParameter("SYMBOL_I", new object[] { -3, symbol });
                labelRenderer.SetParameter("FONT_I", new object[] { -3, font });
            }
            else
            {
                individualRenderer.SetParameter("SYMBOL_I", new object[] { rgxIndex, symbol });
                labelRenderer.SetParameter("FONT_I", new object[] { rgxIndex, font });
            }

            labelRenderer.SetParameter("POSITION_I", new object[] { rgxIndex, lp });

            return originalIndex2;
        }

        /// <summary>
        /// Reads one line record at the reader's position and writes its geometry, a header, one
        /// part header per part and the unprojected points, at the sorted position rgxIndex. The
        /// values go to the column writers and the pen, font and label position to the renderers.
        /// Returns the owner index stored in the record.
        /// </summary>
        unsafe int ImportLineObject(ImportObjectDescription objDescr, int recordLength, BinaryReader br, Regio5ColumnDescription[] cols, Regio5AttributeTable attribTable, ILayerRenderer individualRenderer, ILayerRenderer labelRenderer, BinaryWriter geoDataWriter, int rgxIndex, Regio5Projection originalProjection, bool pensFix, bool fontsFix, Dictionary<int, int> keyTable, List<int> hiddenObjects)
        {
            RGX_GeoObjectHeader geoObjHeader = new RGX_GeoObjectHeader();
            geoObjHeader.ObjectIndex = rgxIndex;

            br.ReadInt32(); // szObject

            int originalIndex = br.ReadInt32(); // ID

            keyTable[originalIndex] = objDescr.ObjectIndex;

            int objStatus = br.ReadInt16();
            if ((objStatus & 1) != 0)
            {
                hiddenObjects.Add(rgxIndex);
            }
            br.ReadInt16(); //wPadding
            br.ReadInt64(); //dminXCoord
            br.ReadInt64(); //dmaxXCoord
            br.ReadInt64(); //dminYCoord

            int penIndex = br.ReadInt32();   // symAtrOffset
            int fontIndex = br.ReadInt32();        // Attribute Offset
            // The third index is passed to GetPen together with the pen index.
            int unknownIndex = br.ReadInt32();      // unknown offset
            ImportDataRecord(br, recordLength, cols);

            int xlabel = br.ReadInt32();
            int ylabel = br.ReadInt32();
            int xc = br.ReadInt32();
            int yc = br.ReadInt32();

            System.Drawing.Point Labelpos = originalProjection.Unproject(new System.Drawing.Point(xlabel, ylabel));
            // The second coordinate pair becomes the object's centroid; the first one anchors the
            // label.
            System.Drawing.Point mWord = originalProjection.Unproject(new System.Drawing.Point(xc, yc));

            geoObjHeader.Centroid = mWord;

            int originalIndex2 = br.ReadInt32();

            br.ReadInt64();

            PenDescription pen = attribTable.GetPen(penIndex, unknownIndex, pensFix, originalProjection);
            FontDescription font = attribTable.GetFont(fontIndex, fontsFix, originalProjection);
            LabelPosition lp = CreateLabelPosition(Labelpos, (int)objStatus, attribTable.GetFontAngle(fontIndex));

            // The geometry follows the 76 bytes of record fields and the value record: a 16-bit
            // part count with 2 bytes of padding, then per part a point count and its points.
            int numGeo = br.ReadInt16();
            br.ReadInt16();

            System.Drawing.Point[][] points = new System.Drawing.Point[numGeo][];
            BoundingBox[] partBboxes = new BoundingBox[numGeo];
            int objectSize = 0;
            for (int i = 0; i < numGeo; i++)
            {
                int numPoints = br.ReadInt32();
                points[i] = new System.Drawing.Point[numPoints];
                partBboxes[i] = BoundingBox.CreateEmptyBoundingBox();
                for (int j = 0; j < numPoints; j++)
                {
                    objectSize++;
                    points[i][j].X = br.ReadInt32();
                    points[i][j].Y = br.ReadInt32();
                    points[i][j] = originalProjection.Unproject(points[i][j]);
                    // Each part's bounding box is built from its unprojected points; the object's
                    // box comes from the pre-scan.
                    partBboxes[i].Extend(points[i][j]);
                }
            }

            geoObjHeader.BoundingBox = new RGX_BoundingBox(objDescr.BoundingBox);
            geoObjHeader.ChildCount = numGeo;
            // Object size: the header, one part header per part and 8 bytes per point; parts of 3
            // and 4 points give header + 2 part headers + 56 bytes.
            geoObjHeader.ObjectSize = sizeof(RGX_GeoObjectHeader) + (numGeo * sizeof(RGX_ObjectPartHeader)) + 8 * objectSize;
            if ((objStatus & 0x1000) != 0)
            {
                geoObjHeader.AggregationLocked = 1;
            }
            else
            {
                geoObjHeader.AggregationLocked = 0;
            }
            geoObjHeader.WriteTo(geoDataWriter);

            for (int i = 0; i < numGeo; i++)
            {
                RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();
                partHeader.BoundingBox = new RGX_BoundingBox(partBboxes[i]);
                partHeader.ChildCount = points[i].Length;
                partHeader.ObjectSize = sizeof(RGX_ObjectPartHeader) + 8 * points[i].Length;
                partHeader.WriteTo(geoDataWriter);
                for (int j = 0; j < points[i].Length; j++)
                {
                    geoDataWriter.Write(points[i][j].X);
                    geoDataWriter.Write(points[i][j].Y);
                }
            }

            // The first object's pen and font go under the index -3 rather than 0; every later
            // object uses its own index.
            if (rgxIndex == 0)
            {
                individualRenderer.SetParameter("PEN_I", new object[] { -3, pen });
                labelRenderer.SetParameter("FONT_I", new object[] { -3, font });
            }
            else
            {
                individualRenderer.SetParameter("PEN_I", new object[] { rgxIndex, pen });
                labelRenderer.SetParameter("FONT_I", new object[] { rgxIndex, font });
            }

            labelRenderer.SetParameter("POSITION_I", new object[] { rgxIndex, lp });

            return originalIndex2;
        }

        /// <summary>
        /// Reads one area record at the reader's position; geometry and size follow the same layout
        /// as a line. It differs in having brush, pen and font indices, whose styles go to the
        /// renderers. Returns the owner index stored in the record.
        /// </summary>
        unsafe int ImportAreaObject(ImportObjectDescription objDescr, int recordLength, BinaryReader br, Regio5ColumnDescription[] cols, Regio5AttributeTable attribTable, ILayerRenderer individualRenderer, ILayerRenderer labelRenderer, BinaryWriter geoDataWriter, int rgxIndex, Regio5Projection originalProjection, bool pensFix, bool fontsFix, Dictionary<int, int> keyTable, List<int> hiddenObjects)
        {
            RGX_GeoObjectHeader geoObjHeader = new RGX_GeoObjectHeader();
            geoObjHeader.ObjectIndex = rgxIndex;

            br.ReadInt32(); // szObject

            int originalIndex = br.ReadInt32(); // ID

            keyTable[originalIndex] = objDescr.ObjectIndex;

            int objStatus = br.ReadInt16();
            if ((objStatus & 1) != 0)
            {
                hiddenObjects.Add(rgxIndex);
            }
            br.ReadInt16(); //wPadding
            br.ReadInt64(); //dminXCoord
            br.ReadInt64(); //dmaxXCoord
            br.ReadInt64(); //dminYCoord

            // The three indices are used as brush, pen and font, whatever the trailing field
            // comments call them.
            int brushIndex = br.ReadInt32();   // symAtrOffset
            int penIndex = br.ReadInt32();        // Attribute Offset
            int fontIndex = br.ReadInt32();      // unknown offset
            ImportDataRecord(br, recordLength, cols);

            int xlabel = br.ReadInt32();
            int ylabel = br.ReadInt32();
            int xc = br.ReadInt32();
            int yc = br.ReadInt32();

            System.Drawing.Point Labelpos = originalProjection.Unproject(new System.Drawing.Point(xlabel, ylabel));
            System.Drawing.Point mWord = originalProjection.Unproject(new System.Drawing.Point(xc, yc));

            geoObjHeader.Centroid = mWord;

            int originalIndex2 = br.ReadInt32();

            br.ReadInt64();

            BrushDescription brush = attribTable.GetBrush(brushIndex);
            PenDescription pen = attribTable.GetPen(penIndex, -1, pensFix, originalProjection);
            FontDescription font = attribTable.GetFont(fontIndex, fontsFix, originalProjection);
            LabelPosition lp = CreateLabelPosition(Labelpos, (int)objStatus, attribTable.GetFontAngle(fontIndex));

            int numGeo = br.ReadInt16();
            br.ReadInt16();

            System.Drawing.Point[][] points = new System.Drawing.Point[numGeo][];
            BoundingBox[] partBboxes = new BoundingBox[numGeo];
            int objectSize = 0;
            for (int i = 0; i < numGeo; i++)
            {
                int numPoints = br.ReadInt32();
                points[i] = new System.Drawing.Point[numPoints];
                partBboxes[i] = BoundingBox.CreateEmptyBoundingBox();
                for (int j = 0; j < numPoints; j++)
                {
                    objectSize++;
                    points[i][j].X = br.ReadInt32();
                    points[i][j].Y = br.ReadInt32();
                    points[i][j] = originalProjection.Unproject(points[i][j]);
                    partBboxes[i].Extend(points[i][j]);
                }
            }

            geoObjHeader.BoundingBox = new RGX_BoundingBox(objDescr.BoundingBox);
            geoObjHeader.ChildCount = numGeo;
            // Object size: the header, one part header per part and 8 bytes per point.
            geoObjHeader.ObjectSize = sizeof(RGX_GeoObjectHeader) + (numGeo * sizeof(RGX_ObjectPartHeader)) + 8 * objectSize;
            if ((objStatus & 0x1000) != 0)
            {
                geoObjHeader.AggregationLocked = 1;
            }
            else
            {
                geoObjHeader.AggregationLocked = 0;
            }
            geoObjHeader.WriteTo(geoDataWriter);

            for (int i = 0; i < numGeo; i++)
            {
                RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();
                partHeader.BoundingBox = new RGX_BoundingBox(partBboxes[i]);
                partHeader.ChildCount = points[i].Length;
                partHeader.ObjectSize = sizeof(RGX_ObjectPartHeader) + 8 * points[i].Length;
                partHeader.WriteTo(geoDataWriter);
                for (int j = 0; j < points[i].Length; j++)
                {
                    geoDataWriter.Write(points[i][j].X);
                    geoDataWriter.Write(points[i][j].Y);
                }
            }

            // The first object's brush, pen and font go under the index -3 rather than 0; every
            // later object uses its own index.
            if (rgxIndex == 0)
            {
                individualRenderer.SetParameter("BRUSH_I", new object[] { -3, brush });
                individualRenderer.SetParameter("PEN_I", new object[] { -3, pen });
                labelRenderer.SetParameter("FONT_I", new object[] { -3, font });
            }
            else
            {
                individualRenderer.SetParameter("BRUSH_I", new object[] { rgxIndex, brush });
                individualRenderer.SetParameter("PEN_I", new object[] { rgxIndex, pen });
                labelRenderer.SetParameter("FONT_I", new object[] { rgxIndex, font });
            }

            labelRenderer.SetParameter("POSITION_I", new object[] { rgxIndex, lp });

            return originalIndex2;
        }

        /// <summary>
        /// Reads one region record at the reader's position. Its parts refer to runs of points in
        /// the shared point block instead of holding points, so its geometry is a header and one
        /// part header per part, followed by segment references. The brush, pen, font and label
        /// position go to the renderers and the values to the column writers. Returns the owner
        /// index stored in the record.
        /// </summary>
        unsafe int ImportRegionObject(ImportObjectDescription objDescr, int recordLength, BinaryReader br, Regio5ColumnDescription[] cols, Regio5AttributeTable attribTable, ILayerRenderer individualRenderer, ILayerRenderer labelRenderer, BinaryWriter geoDataWriter, int rgxIndex, Regio5Projection originalProjection, byte[] pointBlock, bool pensFix, bool fontsFix, Dictionary<int, int> keyTable, List<int> hiddenObjects)
        {
            RGX_GeoObjectHeader geoObjHeader = new RGX_GeoObjectHeader();
            geoObjHeader.ObjectIndex = rgxIndex;

            br.ReadInt32(); // szObject

            int originalIndex = br.ReadInt32(); // ID

            keyTable[originalIndex] = objDescr.ObjectIndex;

            int objStatus = br.ReadInt16();
            if ((objStatus & 1) != 0)
            {
                hiddenObjects.Add(rgxIndex);
            }
            br.ReadInt16(); //wPadding
            br.ReadInt64(); //dminXCoord
            br.ReadInt64(); //dmaxXCoord
            br.ReadInt64(); //dminYCoord

            int brushIndex = br.ReadInt32();   // symAtrOffset
            int penIndex = br.ReadInt32();        // Attribute Offset
            int fontIndex = br.ReadInt32();      // unknown offset
            ImportDataRecord(br, recordLength, cols);

            int xlabel = br.ReadInt32();
            int ylabel = br.ReadInt32();
            int xc = br.ReadInt32();
            int yc = br.ReadInt32();

            System.Drawing.Point Labelpos = originalProjection.Unproject(new System.Drawing.Point(xlabel, ylabel));
            System.Drawing.Point mWord = originalProjection.Unproject(new System.Drawing.Point(xc, yc));

            geoObjHeader.Centroid = mWord;

            int originalIndex2 = br.ReadInt32();

            br.ReadInt64();

            BrushDescription brush = attribTable.GetBrush(brushIndex);
            PenDescription pen = attribTable.GetPen(penIndex, -1, pensFix, originalProjection);
            FontDescription font = attribTable.GetFont(fontIndex, fontsFix, originalProjection);
            LabelPosition lp = CreateLabelPosition(Labelpos, (int)objStatus, attribTable.GetFontAngle(fontIndex));

            // The geometry follows the 76 bytes of record fields and the value record: a 16-bit
            // part count with 2 bytes of padding, then per part a 16-bit segment count and per
            // segment a point count and an offset.
            int numPart = br.ReadInt16();
            br.ReadInt16();

            SGO_SegmentDescription[][] segments = new SGO_SegmentDescription[numPart][];
            BoundingBox[] partBboxes = new BoundingBox[numPart];
            int numRefs = 0;
            fixed (byte* b = pointBlock)
            {
                System.Drawing.Point* points = (System.Drawing.Point*)b;

                for (int i = 0; i < numPart; i++)
                {
                    int numSeg = br.ReadInt16();
                    segments[i] = new SGO_SegmentDescription[numSeg];
                    partBboxes[i] = BoundingBox.CreateEmptyBoundingBox();
                    for (int j = 0; j < numSeg; j++)
                    {
                        numRefs++;
                        int segLength = br.ReadInt32();
                        segments[i][j].Length = segLength;
                        // The raw offset holds the byte offset into the point block in its lower
                        // 31 bits and the direction in its top bit.
                        uint offset = (uint)br.ReadInt32();
                        CheckPointRange(pointBlock, (offset & 0x7fffffff) / sizeof(System.Drawing.Point), segLength);
                        // The masked byte offset is stored as is; 0x80000010 gives offset 16, that
                        // is point 2, with Forward false, while 0x00000010 gives the same offset
                        // with Forward true.
                        segments[i][j].Offset = offset & 0x7fffffff; // High bit is the negative flag
                        segments[i][j].Forward = (offset & 0x80000000) == 0 ? true : false;

                        for (int k = 0; k < segments[i][j].Length; k++)
                        {
                            // The part's box is built from the points in the block, which
                            // ConvertBaseLayer has already unprojected.
                            partBboxes[i].Extend(points[(int)((offset & 0x7fffffff) / sizeof(System.Drawing.Point) + k)]);
                        }
                    }
                }
            }

            geoObjHeader.BoundingBox = new RGX_BoundingBox(objDescr.BoundingBox);
            geoObjHeader.ChildCount = numPart;
            // Object size: the header, one part header per part and one segment reference per
            // segment in all parts.
            geoObjHeader.ObjectSize = sizeof(RGX_GeoObjectHeader) + (numPart * sizeof(RGX_ObjectPartHeader)) + numRefs * sizeof(RGX_SegmentReference);
            if ((objStatus & 0x1000) != 0)
            {
                geoObjHeader.AggregationLocked = 1;
            }
            else
            {
                geoObjHeader.AggregationLocked = 0;
            }
            geoObjHeader.WriteTo(geoDataWriter);

            for (int i = 0; i < numPart; i++)
            {
                RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();
                partHeader.BoundingBox = new RGX_BoundingBox(partBboxes[i]);
                partHeader.ChildCount = segments[i].Length;
                partHeader.ObjectSize = sizeof(RGX_ObjectPartHeader) + (segments[i].Length) * sizeof(RGX_SegmentReference);
                partHeader.WriteTo(geoDataWriter);
                for (int j = 0; j < segments[i].Length; j++)
                {
                    RGX_SegmentReference segRef = new RGX_SegmentReference();
                    segRef.Offset = segments[i][j].Offset;
                    segRef.Length = segments[i][j].Length;
                    segRef.Forward = segments[i][j].Forward ? (byte)1 : (byte)0;
                    segRef.WriteTo(geoDataWriter);
                }
            }

            // The first object's brush, pen and font go under the index -3 rather than 0; every
            // later object uses its own index.
            if (rgxIndex == 0)
            {
                individualRenderer.SetParameter("BRUSH_I", new object[] { -3, brush });
                individualRenderer.SetParameter("PEN_I", new object[] { -3, pen });
                labelRenderer.SetParameter("FONT_I", new object[] { -3, font });
            }
            else
            {
                individualRenderer.SetParameter("BRUSH_I", new object[] { rgxIndex, brush });
                individualRenderer.SetParameter("PEN_I", new object[] { rgxIndex, pen });
                labelRenderer.SetParameter("FONT_I", new object[] { rgxIndex, font });
            }

            labelRenderer.SetParameter("POSITION_I", new object[] { rgxIndex, lp });

            return originalIndex2;
        }

        /// <summary>
        /// Sets the label's outer alignment from bits 0x78 of the status and its visibility from
        /// bit 0x04: a status of 0x14 gives 0x10, MiddleLeft, and the label is always shown; with
        /// bit 0x04 clear it is always hidden.
        /// </summary>
        void SetAlignment(ref LabelPosition lp, int objStatus)
        {
            lp.InnerAlignment = ContentAlignment.MiddleCenter;
            // Values not listed, such as 0x00 or 0x58, leave the outer alignment as it was.
            switch (objStatus & 0x78)
            {
                case 0x08:
                    // Only 0x08 also turns the label from a free position into an aligned one.
                    lp.OuterAlignment = ContentAlignment.MiddleCenter;
                    lp.PositionType = LabelPositionType.Aligned;
                    break;
                case 0x10:
                    lp.OuterAlignment = ContentAlignment.MiddleLeft;
                    break;
                case 0x18:
                    lp.OuterAlignment = ContentAlignment.MiddleRight;
                    break;
                case 0x20:
                    lp.OuterAlignment = ContentAlignment.TopCenter;
                    break;
                case 0x28:
                    lp.OuterAlignment = ContentAlignment.BottomCenter;
                    break;
                case 0x30:
                    lp.OuterAlignment = ContentAlignment.MiddleCenter;
                    break;
                case 0x38:
                    lp.OuterAlignment = ContentAlignment.TopRight;
                    break;
                case 0x40:
                    lp.OuterAlignment = ContentAlignment.BottomRight;
                    break;
                case 0x48:
                    lp.OuterAlignment = ContentAlignment.BottomLeft;
                    break;
                case 0x50:
                    lp.OuterAlignment = ContentAlignment.TopLeft;
                    break;
            }

           // Zur Sicherheit setzen:
            if ((objStatus & 0x04) == 0)
            {
                // Deaktiviert
                lp.Visibility = LabelVisibility.AlwaysHide;
            }
            else
            {
                // Aktiviert
                lp.Visibility = LabelVisibility.Always;
            }
        }

        /// <summary>
        /// Builds a free label position anchored at labelPoint with the given angle, then applies
        /// the alignment and visibility of the status bits.
        /// </summary>
        LabelPosition CreateLabelPosition(System.Drawing.Point labelPoint, int objStatus, float angle)
        {
            LabelPosition lp = new LabelPosition();
            lp.PositionType = LabelPositionType.Free;
            lp.LabelAnchor = labelPoint;
            lp.Angle = angle;
            SetAlignment(ref lp, objStatus);
            return lp;
        }

        /// <summary>
        /// Converts one layout stream into a new layout: the header gives size and object count,
        /// then come the element headers, the dynamic data, the element order, the LAR blocks, the
        /// attribute table and the colors. Each element is converted in the stored order. The
        /// layout is registered under (id, 0) before its elements, so slide shows can find it.
        /// </summary>
        unsafe void ConvertLayout(IProject target, int id, string name, Dictionary<Regio5LayerID, Regio5LayerData> resources, Progress outerProgress)
        {
            // The layout's data lives in the stream named after its resource ID in decimal.
            using (Stream stream = _storage.OpenStream(id.ToString()))
            {
                using (BinaryReader br = new BinaryReader(stream))
                {
                    br.ReadBytes(128);
                    int majorVersion = br.ReadInt32();
                    int minorVersion = br.ReadInt32();
                    // Only version 5.0 gets its fonts adjusted in layouts.
                    bool bRG50 = false;
                    if (majorVersion == 5 && minorVersion == 0)
                    {
                        bRG50 = true;
                    }
                    br.ReadInt64();
                    // The fixed-size TpLayoutHeader is read as bytes and pinned to take the page
                    // size, the object count and the size of the dynamic data.
                    byte[] data = br.ReadBytes(sizeof(TpLayoutHeader));
                    int lNumObjects = 0;
                    uint dwDynamicDataSize = 0;
                    System.Drawing.Size size;
                    fixed (byte* pData = data)
                    {
                        TpLayoutHeader* pLayoutHdr = (TpLayoutHeader*)pData;
                        size = new System.Drawing.Size(pLayoutHdr->width, pLayoutHdr->height);
                        lNumObjects = pLayoutHdr->lNumObjects;
                        dwDynamicDataSize = pLayoutHdr->dwDynamicDataSize;
                    }

                    // The child progress runs over the element count and is stepped by
                    // ConvertElement with the element index.
                    Progress p = outerProgress.CreateChild("Progress_ConvertLayout", 0, lNumObjects, true);
                    p.SetFormatArgs(name);
                    p.IsLast = false;
                    EventProgressParam param = target.Backend.CreateProgress(p);
                    param.FireStart();
                    try
                    {
                        // Layout im Zielprojekt anlegen und füllen
                        ILayout layout = target.CreateLayout(name, size, target.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);

                        Regio5LayerID newID = new Regio5LayerID(id, 0);

                        // A layout has no index table and no projection; only its key is needed by
                        // the slide shows.
                        Regio5LayerData newData = new Regio5LayerData(layout.Key, null, null);

                        // Add throws when the same (id, 0) pair is already registered.
                        resources.Add(newID, newData);

                        layout.StartTransaction("");
                        try
                        {
                            layout.WriteLock();
                            target.DeactivateUndoForCurrentTransaction();

                            // The layer container references of the layout are skipped, 8 bytes
                            // each.
                            int layerContainerCount = br.ReadInt16();
                            for (int i = 0; i < layerContainerCount; i++)
                            {
                                br.ReadInt64();
                            }

                            TpLayoutElementHeader[] elemHeaders = new TpLayoutElementHeader[lNumObjects];
                            if (lNumObjects == 0)
                            {
                                // A layout without elements jumps past the rest; the finally still
                                // commits the transaction, and the layout is saved empty.
                                goto saveLayout;
                            }
                            // All element headers are read as one block and copied out of the
                            // pinned bytes.
                            byte[] headerBytes = br.ReadBytes(lNumObjects * sizeof(TpLayoutElementHeader));
                            fixed (byte* h = headerBytes)
                            {
                                for (int i = 0; i < lNumObjects; i++)
                                {
                                    elemHeaders[i] = ((TpLayoutElementHeader*)h)[i];
                                }
                            }
                            headerBytes = null;

                            // Elements refer to their own data by position inside this block.
                            byte[] dynamicData = br.ReadBytes((int)dwDynamicDataSize);

                            // Elements are converted in this stored order, which holds indices
                            // into the header array.
                            int numAggregate = br.ReadInt32();
                            int[] elements = new int[numAggregate];
                            for (int i = 0; i < numAggregate; i++)
                            {
                                elements[i] = br.ReadInt32();
                            }

                            // Each LAR block has a header with ID, layer type, 2 padding bytes,
                            // object count and entry size, and object count times entry size bytes
                            // of data.
                            short mNumLARs = br.ReadInt16();
                            byte[][] lars = new byte[mNumLARs][];

                            TpHeaderLAR[] larHeaders = new TpHeaderLAR[mNumLARs];
                            for (int i = 0; i < mNumLARs; i++)
                            {
                                larHeaders[i].lID = br.ReadInt32();
                                larHeaders[i].LayerType = br.ReadInt16();
                                br.ReadInt16();
                                larHeaders[i].lNumObjects = br.ReadInt32();
                                larHeaders[i].lEntrySize = br.ReadInt32();
                                lars[i] = br.ReadBytes(larHeaders[i].lNumObjects * larHeaders[i].lEntrySize);
                            }

                            Regio5AttributeTable attrTable = new Regio5AttributeTable(br);

                            // A count of color bytes is read and the bytes skipped.
                            int numColors = br.ReadInt32();
                            br.ReadBytes(numColors);

                            if (bRG50)
                            {
                                attrTable.AdjustFontsForRG50();
                            }

                            // SMaps bauen, sonst funktionieren die Legendenelemente nicht

                            Dictionary<int, object> cachedMaps = new Dictionary<int, object>();

                            // larStart gives each element the index of its first LAR block, as
                            // GetLARsNeeded computes.
                            int[] pLarStart = new int[lNumObjects];
                            GetLARsNeeded(elemHeaders, dynamicData, pLarStart);

                            // Elemente bauen
                            for (int i = 0; i < numAggregate; i++)
                            {
                                // An exception from an element ends this loop; the transaction is
                                // committed, the layout is not saved, and ConvertInto goes on with
                                // the next layout.
                                ConvertElement(layout, elemHeaders, elements[i], attrTable, resources, dynamicData, param, cachedMaps, larHeaders, lars, pLarStart, id);
                            }

                            // Nicht im Projekt verwendete Karten später löschen
                            foreach (KeyValuePair<int, object> pair in cachedMaps)
                            {
                                // Cached entries that are map legend elements are deleted after
                                // all elements are built.
                                if (pair.Value is IMapLegendElement)
                                {
                                    // Das Löschen der Karte löscht auch das Legendenelement
                                    ((IMapLegendElement)pair.Value).Delete();
                                }
                            }
                        }
                        finally
                        {
                            layout.CommitTransaction();
                        }

                    // The save follows the commit; a layout without elements reaches it through
                    // the goto.
                    saveLayout:
                        layout.Save();
                    }
                    finally
                    {
                        param.FireReset();
                    }
                }
            }
        }

        /// <summary>
        /// Maps a stored bound type to a bound inclusion mode; the invalid code and any unknown
        /// value give Invalid.
        /// </summary>
        BoundInclusionMode Convert(Regio5BoundType t)
        {
            switch (t)
            {
                case Regio5BoundType.rltLT:
                    return BoundInclusionMode.LessThan;
                case Regio5BoundType.rltGT:
                    return BoundInclusionMode.GreaterThan;
                default:
                case Regio5BoundType.rltInvalid:
                    return BoundInclusionMode.Invalid;
                case Regio5BoundType.rltGTEQ:
                    return BoundInclusionMode.GreaterThanEqual;
                case Regio5BoundType.rltGT_LTEQ:
                    return BoundInclusionMode.GreaterThan_LessThanEqual;
                case Regio5BoundType.rltGTEQ_LT:
                    return BoundInclusionMode.GreaterThanEqual_LessThan;
            }
        }

        /// <summary>
        /// Converts one element of an object layer into an object of the target layer. The files
        /// define the element header, its attribute indices and its value record, but the layout
        /// of no element kind an object layer holds, so every element throws here and the layer
        /// is left unconverted.
        /// </summary>
        void ConvertElement_ObjLayer(ILayer layer, TpLayoutElementHeader[] elemHeaders, int index, Regio5AttributeTable attrTable, byte[] tableData, EventProgressParam param, Regio5Projection originalProjection, IProjection projection, bool pensFix, bool fontsFix, Dictionary<int, int> keyTable, byte[][] symbolicAttr, Regio5ColumnDescription[] cols, Regio5LayerID layerID)
        {
            throw new NotSupportedException("Regio5 object layer element type " + elemHeaders[index].Type);
        }

        /// <summary>
        /// Converts one layout element. A map (type 4) keeps its rectangle, its layers in their
        /// order with their visibility, work layer and zoom ranges, and its map section; it is
        /// remembered under its ID for the legend elements. Element types whose data the files do
        /// not define throw.
        /// </summary>
        unsafe void ConvertElement(ILayout layout, TpLayoutElementHeader[] elemHeaders, int index, Regio5AttributeTable attrTable, Dictionary<Regio5LayerID, Regio5LayerData> resources, byte[] dynamicData, EventProgressParam param, Dictionary<int, object> cachedMaps, TpHeaderLAR[] larHeaders, byte[][] lars, int[] larStart, int layoutID)
        {
            // The progress is stepped with the element's index, not its place in the element
            // order.
            param.FireStep(index);
            if (param.Cancelled)
            {
                throw new TransactionCancelledException();
            }

            TpLayoutElementHeader header = elemHeaders[index];
            if (header.Type != 4)
            {
                throw new NotSupportedException("Regio5 layout element type " + header.Type);
            }

            TpMap map;
            TpMapLayerInfo[] layerInfos;
            // The map struct must fit inside the dynamic data before it is read through a pointer;
            // a negative position or one too close to the end throws InvalidDataException.
            if (header.ulPosition < 0 || header.ulPosition + sizeof(TpMap) > dynamicData.Length)
            {
                throw new InvalidDataException();
            }
            fixed (byte* d = dynamicData)
            {
                map = *(TpMap*)(d + header.ulPosition);
                // The layer entries that follow the map struct must fit too, NumLayers of them.
                if (header.ulPosition + sizeof(TpMap) + map.NumLayers * sizeof(TpMapLayerInfo) > dynamicData.Length)
                {
                    throw new InvalidDataException();
                }
                layerInfos = new TpMapLayerInfo[map.NumLayers];
                TpMapLayerInfo* pInfo = (TpMapLayerInfo*)(d + header.ulPosition + sizeof(TpMap));
                for (int i = 0; i < layerInfos.Length; i++)
                {
                    layerInfos[i] = pInfo[i];
                }
            }

            // Layers that were not converted are left out of the map
            List<ILayer> layers = new List<ILayer>();
            List<TpMapLayerInfo> infos = new List<TpMapLayerInfo>();
            Regio5Projection mapProjection = null;
            for (int i = 0; i < layerInfos.Length; i++)
            {
                Regio5LayerID id = new Regio5LayerID(layerInfos[i].ContainerID, layerInfos[i].LayerID);
                // Layers that were never converted, and keys that no longer find a layer, are left
                // out.
                if (!resources.ContainsKey(id))
                {
                    continue;
                }
                ILayer layer = layout.Project.GetLayer(resources[id].LayerKey);
                if (layer == null)
                {
                    continue;
                }
                layers.Add(layer);
                infos.Add(layerInfos[i]);
                if (mapProjection == null)
                {
                    // The map takes the projection of the first layer kept; a map without any kept
                    // layer keeps its default projection and zoom.
                    mapProjection = resources[id].Projection;
                }
            }

            // The map is added with the kept layers in their stored order, and the layer settings
            // below are paired with the map layers by that same index.
            IMap rgpMap = layout.AddMap(new RECTANGLE(header.left, header.top, header.right, header.bottom), layers.ToArray());
            // The map is cached under the element ID; a later element with the same ID replaces
            // it.
            cachedMaps[header.ID] = rgpMap;

            // The loop stops at the shorter of the two lists, so a map with fewer layers than
            // settings leaves the extra settings unused.
            for (int i = 0; i < infos.Count && i < rgpMap.MapLayers.Count; i++)
            {
                IMapLayer mapLayer = (IMapLayer)rgpMap.MapLayers[i];
                mapLayer.Visible = infos[i].bIsVisible != 0;
                VisibilityScaleBounds bounds = new VisibilityScaleBounds();
                // Same zoom mapping as for layers: a minimum of 0 or less and a maximum of 40000
                // or more stay unbounded, any other value is multiplied by 3367.
                if (infos[i].dObjectZoomRangeMin > 0)
                {
                    bounds.MinimumObjectScale = (float)(infos[i].dObjectZoomRangeMin * 3367.0);
                }
                if (infos[i].dObjectZoomRangeMax < 40000)
                {
                    bounds.MaximumObjectScale = (float)(infos[i].dObjectZoomRangeMax * 3367.0);
                }
                if (infos[i].dLabelZoomRangeMin > 0)
                {
                    bounds.MinimumLabelScale = (float)(infos[i].dLabelZoomRangeMin * 3367.0);
                }
                if (infos[i].dLabelZoomRangeMax < 40000)
                {
                    bounds.MaximumLabelScale = (float)(infos[i].dLabelZoomRangeMax * 3367.0);
                }
                mapLayer.VisibilityScaleBounds = bounds;
                if (infos[i].bIsWorkLayer != 0)
                {
                    // When several layers are marked as work layer, the last one wins.
                    rgpMap.WorkLayer = mapLayer;
                }
            }

            // Kartenausschnitt: in der Projektion der ersten Ebene gespeichert
            if (mapProjection != null)
            {
                rgpMap.Projection = layout.Project.Backend.CreateProjection(mapProjection.CreateProjectionCode());
                RECTANGLE section = map.rcMapSection;
                BoundingBox box = BoundingBox.CreateEmptyBoundingBox();
                // All four corners of the stored section are unprojected and merged, so the box
                // covers the section even when the projection does not keep its edges straight.
                box.Extend(mapProjection.Unproject(new Point(section.Left, section.Top)));
                box.Extend(mapProjection.Unproject(new Point(section.Right, section.Top)));
                box.Extend(mapProjection.Unproject(new Point(section.Right, section.Bottom)));
                box.Extend(mapProjection.Unproject(new Point(section.Left, section.Bottom)));
                // The geographic box is turned into layout units and set as the map's zoom
                // rectangle.
                rgpMap.SetZoomRectangle(rgpMap.GeoToLayout(box));
            }
        }

        /// <summary>
        /// Fills larStart with each element's first LAR index, a running sum of the layer counts of
        /// the map elements (type 4) before it: for a map with 3 layers, a non-map element and a
        /// map with 2 layers, larStart is [0, 3, 3].
        /// </summary>
        unsafe void GetLARsNeeded(TpLayoutElementHeader[] elementHeaders, byte[] dynamicData, int[] larStart)
        {
            int currentLAR = 0;
            for (int i = 0; i < larStart.Length; i++)
            {
                larStart[i] = currentLAR;
                if (elementHeaders[i].Type == 4)
                {
                    fixed (byte* d = dynamicData)
                    {
                        byte* localdata = d + elementHeaders[i].ulPosition;
                        TpMap* pMap = (TpMap*)localdata;
                        currentLAR += pMap->NumLayers;
                    }
                }
            }
        }

        /// <summary>
        /// Throws InvalidDataException unless points firstPoint to firstPoint + count - 1 lie in
        /// the point block; with 800 bytes, that is 100 points, a start of 95 and a count of 6
        /// reach 101 and throw. A count of 0 or less returns at once, even without a point block.
        /// </summary>
        static unsafe void CheckPointRange(byte[] pointBlock, long firstPoint, int count)
        {
            if (count <= 0)
            {
                return;
            }
            long available = pointBlock == null ? 0 : pointBlock.Length / sizeof(System.Drawing.Point);
            if (firstPoint < 0 || firstPoint + count > available)
            {
                throw new InvalidDataException();
            }
        }

        /// <summary>
        /// Returns the new column ID for a file column ID, or -1 when the layer has no table or the
        /// ID is not in it.
        /// </summary>
        static int ConvertColumnID(Regio5LayerData layerData, int oldID)
        {
            if (layerData.ColumnIDTable == null)
            {
                return -1;
            }
            if (!layerData.ColumnIDTable.ContainsKey(oldID))
            {
                return -1;
            }
            return layerData.ColumnIDTable[oldID];
        }

        /// <summary>
        /// Dictionary key for registered resources; layers use (container ID, layer ID) and layouts
        /// (resource ID, 0). It has no equality overrides, so the default value-type comparison of
        /// both fields decides equality and hash.
        /// </summary>
        private struct Regio5LayerID
        {
            public int ContainerID;
            public int LayerID;

            public Regio5LayerID(int containerID, int layerID)
            {
                ContainerID = containerID;
                LayerID = layerID;
            }
        }

        /// <summary>
        /// Value type held in the resource dictionary; copies share the same index array,
        /// dictionaries and column order array, so the converters can fill them after the struct
        /// has been stored.
        /// </summary>
        private struct Regio5LayerData
        {
            public string LayerKey;
            /// <summary>
            /// For a base layer, the sorted position of each object's list position; for an owner
            /// layer, the list place of each original object, -1 when left out; null for object
            /// layers and layouts.
            /// </summary>
            public int[] OriginalIndices;
            /// <summary>
            /// Maps the file's object ID to the object's list position or to the new object key,
            /// depending on the converter that filled it.
            /// </summary>
            public Dictionary<int, int> KeyTable;
            /// <summary>
            /// Maps the file's column ID to the new column ID; formulas are rewritten through it.
            /// </summary>
            public Dictionary<int, int> ColumnIDTable;
            /// <summary>
            /// For each file column index, the new column ID; the owner layer above reads it to
            /// find its inherited columns.
            /// </summary>
            public int[] ColumnOrder;
            /// <summary>
            /// Source projection, used by layouts to unproject map sections; null for layouts.
            /// </summary>
            public Regio5Projection Projection;

            public Regio5LayerData(string newKey, int[] originalIndices, Regio5Projection projection)
            {
                LayerKey = newKey;
                OriginalIndices = originalIndices;
                Projection = projection;
                KeyTable = new Dictionary<int, int>();
                ColumnIDTable = new Dictionary<int, int>();
                ColumnOrder = null;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Schließt die Ressourcen für das Regio_5-Dokument
        /// </summary>
        public void Dispose()
        {
            // A repeated call returns at once.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            if (_storage != null)
            {
                _storage.Dispose();
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// d'tor
        /// </summary>
        ~Regio5Project()
        {
            // The finalizer disposes only when Dispose has not run, which would have suppressed
            // it.
            if (!_disposed)
            {
                Dispose();
            }
        }
        #endregion

        /// <summary>
        /// Reads the column structure of a GeoMarketing-5-table and returns
        /// a Regio5ColumnDescription that describes that column.
        /// </summary>
        /// <param name="br">BinaryReader to perform the reading with</param>
        /// <param name="encoding">The encoding the column names are stored with</param>
        /// <param name="columnDisplayModeValid">true, if the display mode is stored in the table</param>
        /// <returns>Array of Generic.Regio5ColumnDescription containing the read column descriptions</returns>
        public static Regio5ColumnDescription[] ReadTableStructure(BinaryReader br, Encoding encoding, bool columnDisplayModeValid)
        {
            // The structure starts with 12 skipped bytes and the column count, followed by one
            // fixed-size entry per column, a 16-byte gap, the display positions, two skipped
            // fields and the label column list.
            br.ReadBytes(12);

            int colCount = br.ReadInt32();
            Regio5ColumnDescription[] cols = new Regio5ColumnDescription[colCount];
            Dictionary<int, int> originalColumnIndices = new Dictionary<int, int>();
            for (int i = 0; i < colCount; i++)
            {
                int ord = br.ReadInt32();
                // Maps a file column ID to its index in cols; a repeated ID keeps the later index.
                originalColumnIndices[ord] = i;
                byte[] colNameBytes = br.ReadBytes(32);
                // Column names take 32 bytes in the given encoding and are cut at the first NUL.
                string colName = encoding.GetString(colNameBytes);
                int zeroPosition = colName.IndexOf('\0');
                if (zeroPosition >= 0)
                {
                    colName = colName.Substring(0, zeroPosition);
                }
                cols[i].Name = colName;
                cols[i].OriginalID = ord;

                short per_typ = br.ReadInt16();     // Datentyp (1=int, 2=double, 3=string)
                short per_prec = br.ReadInt16();
                // Integer columns are 4 bytes and double columns 8 bytes; text columns take their
                // stored precision as byte length. Any other type code leaves type and byte length
                // at their defaults.
                switch (per_typ)
                {
                    case 1:
                        cols[i].Type = ColumnType.Integer;
                        cols[i].ByteLength = 4;
                        break;
                    case 2:
                        cols[i].Type = ColumnType.Double;
                        cols[i].ByteLength = 8;
                        break;
                    case 3:
                        cols[i].Type = ColumnType.Blob;
                        cols[i].ByteLength = per_prec;
                        break;
                }

                cols[i].ImportEncoding = encoding;
                cols[i].Decimals = per_prec;
                cols[i].Visible = (br.ReadInt16() != 0);
                cols[i].Locked = (br.ReadInt16() != 0);
                double per_wdth = br.ReadDouble();
                // The stored width is multiplied by 6.5 points and converted to layout units, so a
                // width of 10 gives 65 points.
                cols[i].DisplayWidth = (int)UnitConverter.PointToLayoutUnits(6.5 * per_wdth);

                // Alignment
                short per_just = br.ReadInt16();
                switch (per_just)
                {
                    case 0:
                    default:
                        // 1 aligns right and 2 centers; any other value aligns left.
                        cols[i].Alignment = ContentAlignment.MiddleLeft;
                        break;
                    case 1:
                        cols[i].Alignment = ContentAlignment.MiddleRight;
                        break;
                    case 2:
                        cols[i].Alignment = ContentAlignment.MiddleCenter;
                        break;
                }

                // Separator, Multiline
                cols[i].UseSeparator = (br.ReadInt16() != 0);
                cols[i].Multiline = (br.ReadInt16() != 0);

                /* mAttributeAdjustment = */
                br.ReadInt16();
                cols[i].UseFormula = (br.ReadInt16() != 0);
                // The formula takes 100 bytes in the default ANSI code page, cut at the first zero
                // byte; without one all 100 bytes are kept.
                byte[] formbytes = br.ReadBytes(100);
                zeroPosition = Array.IndexOf<byte>(formbytes, 0);
                if (zeroPosition >= 0)
                {
                    cols[i].FormulaString = Encoding.Default.GetString(formbytes, 0, zeroPosition);
                }
                else
                {
                    cols[i].FormulaString = Encoding.Default.GetString(formbytes, 0, 100);
                }
                /* mByteAligned = */
                br.ReadInt16();
                /* mNotCalcValues  */
                br.ReadInt16();
                /* mConstRight  */
                br.ReadInt16();
                /* mTuningFactor  */
                br.ReadDouble();

                int per_stat = br.ReadInt16(); // Berechnung
                // The ID and owner flags read next override the mode chosen here; a column with
                // both flags set ends up as an owner column. Any other code leaves the mode at its
                // default.
                switch (per_stat)   // 0=none, 1=sum, 2=avg, 3=temp, 4=static
                {
                    case 0:
                        cols[i].AggregationMode = ColumnAggregationMode.Regular;
                        break;
                    case 1:
                        cols[i].AggregationMode = ColumnAggregationMode.Sum;
                        break;
                    case 2:
                        cols[i].AggregationMode = ColumnAggregationMode.Avg;
                        break;
                    case 3:
                        // Bei Regio_5 "Temporär"
                        cols[i].AggregationMode = ColumnAggregationMode.Temporary;
                        break;
                    case 4:
                        // Bei Regio_5 "Statisch"
                        cols[i].AggregationMode = ColumnAggregationMode.Static;
                        break;
                }

                if (br.ReadInt16() != 0)          // ID-Spalte?
                {
                    cols[i].AggregationMode = ColumnAggregationMode.ID;
                }
                if (br.ReadInt16() != 0)          // Eigentümerspalte?
                {
                    cols[i].AggregationMode = ColumnAggregationMode.Owner;
                }

                /* mKeepHyphenation */
                br.ReadInt16();
                cols[i].ForeColor = Regio5AttributeTable.ConvertColorRef(br.ReadUInt32());
                cols[i].BackColor = Regio5AttributeTable.ConvertColorRef(br.ReadUInt32());
                // Only the low four bits are used for the display mode, and only when
                // columnDisplayModeValid is true; 3, 5 to 7 and 9 to 15 leave the mode at its
                // default.
                int per_style = br.ReadInt32();  // Style der Spalte; höchstwertiges Nibble: Sichtbarkeit (fest, Wert<>0, Wert>Mathe, Wert<Mathe, alle(fest+Wert), verbunden, kumulativ)
                if (columnDisplayModeValid)
                {
                    per_style &= 15;
                    switch (per_style)
                    {
                        case 0:
                            cols[i].DisplayMode = ColumnDisplayMode.Unchanged;
                            break;
                        case 1:
                            cols[i].DisplayMode = ColumnDisplayMode.NotZero;
                            break;
                        case 2:
                            cols[i].DisplayMode = ColumnDisplayMode.Minimum;
                            break;
                        case 4:
                            cols[i].DisplayMode = ColumnDisplayMode.Medium;
                            break;
                        case 8:
                            cols[i].DisplayMode = ColumnDisplayMode.UnchangedOrReading;
                            break;
                    }
                }

                br.ReadInt32(); /* mAttributeType */
            }

            // nächste Zeile sind 16 byte, die nicht gelesen werden:
            br.ReadBytes(16);
            // an welcher Position ist welche Spalte?
            for (int i = 0; i < colCount; i++)
            {
                // For each display position i the file names a column ID; that column gets
                // ColumnPosition i. An ID missing from the column list throws
                // KeyNotFoundException.
                int ord1 = br.ReadInt32();
                int ind = originalColumnIndices[ord1];
                cols[ind].ColumnPosition = i;
            }

            /* mNonspatialColumn */
            br.ReadInt64();

            /* mIsNoName */
            br.ReadInt32();

            // Anzahl der Label-Spalten
            int labelSpalten = br.ReadInt32();
            // Columns are unlabelled until the label list names them.
            for (int i = 0; i < colCount; i++)
            {
                cols[i].LabelOrder = -1;
            }
            int labelCount = 0;
            for (int i = 0; i < labelSpalten; i++)
            {
                int columnID = br.ReadInt32();
                // Label orders are numbered 0, 1, 2 in list order, and unknown IDs are skipped
                // without using up a number: for the list 7, 99, 2 with 99 unknown, column 7 gets
                // 0 and column 2 gets 1.
                if (originalColumnIndices.ContainsKey(columnID))
                {
                    int col = originalColumnIndices[columnID];
                    cols[col].LabelOrder = labelCount++;
                }
            }

            return cols;
        }

        /// <summary>
        /// Reads one value record and streams each column's value into its TargetWriter, so each
        /// column needs a writer. Columns are read in cols order, which must be the byte order in
        /// the record.
        /// </summary>
        public static void ImportDataRecord(BinaryReader br, int recordLength, Regio5ColumnDescription[] cols)
        {
            int byteCount = 0;
            for (int i = 0; i < cols.Length; i++)
            {
                byteCount += cols[i].ByteLength;
                if (cols[i].AggregationMode == ColumnAggregationMode.Owner)
                {
                    // Eigentümerspalten: Bytes nicht auswerten, NULL schreiben
                    cols[i].TargetWriter.Write((int)-1); // NULL
                    // Owner columns write -1 as their value; their stored bytes are skipped.
                    if (cols[i].ByteLength > 0)
                    {
                        br.ReadBytes(cols[i].ByteLength);
                    }
                }
                else
                {
                    switch (cols[i].Type)
                    {
                        case ColumnType.Integer:
                            int iVal = br.ReadInt32();
                            cols[i].TargetWriter.Write(iVal);
                            break;
                        case ColumnType.Double:
                            double dVal = br.ReadDouble();
                            cols[i].TargetWriter.Write(dVal);
                            break;
                        case ColumnType.Blob:
                            if (cols[i].ByteLength == 0)
                            {
                                // A text column of length 0 writes one NUL character and reads
                                // nothing.
                                cols[i].TargetWriter.Write('\0');
                            }
                            else
                            {
                                byte[] bVal = br.ReadBytes(cols[i].ByteLength);
                                string cVal;
                                int zeroIndex = Array.IndexOf<byte>(bVal, 0);
                                if (zeroIndex < 0)
                                {
                                    // Text is decoded up to the first zero byte and trimmed.
                                    cVal = cols[i].ImportEncoding.GetString(bVal).Trim();
                                }
                                else
                                {
                                    cVal = cols[i].ImportEncoding.GetString(bVal, 0, zeroIndex).Trim();
                                }

                                // The text is written as exactly ByteLength characters, padded
                                // with NULs, so every value of the column has the same size in the
                                // stream; a 20-byte column holding "Bonn" writes 4 letters and 16
                                // NULs.
                                char[] cValC = new char[cols[i].ByteLength];
                                cVal.CopyTo(0, cValC, 0, cVal.Length);
                                cols[i].TargetWriter.Write(cValC);
                            }
                            break;
                    }
                }
            }
            // Bytes of the record beyond the columns are skipped: columns of 32 bytes in a 40-byte
            // record leave 8 bytes to skip, so the reader ends at the next field.
            if (byteCount < recordLength)
            {
                br.ReadBytes(recordLength - byteCount);
            }
        }

        /// <summary>
        /// Reads one value record like ImportDataRecord but returns the values instead of writing
        /// them: an int, a double or a trimmed string per column, null for owner columns and an
        /// empty string for text columns of length 0.
        /// </summary>
        public static object[] ImportTableValues(BinaryReader br, int recordLength, Regio5ColumnDescription[] cols)
        {
            int byteCount = 0;
            object[] fields = new object[cols.Length];
            for (int i = 0; i < cols.Length; i++)
            {
                byteCount += cols[i].ByteLength;
                if (cols[i].AggregationMode == ColumnAggregationMode.Owner)
                {
                    // Eigentümerspalten: Bytes nicht auswerten, NULL schreiben
                    if (cols[i].ByteLength > 0)
                    {
                        br.ReadBytes(cols[i].ByteLength);
                    }
                    fields[i] = null;
                }
                else
                {
                    switch (cols[i].Type)
                    {
                        case ColumnType.Integer:
                            int iVal = br.ReadInt32();
                            fields[i] = iVal;
                            break;
                        case ColumnType.Double:
                            double dVal = br.ReadDouble();
                            fields[i] = dVal;
                            break;
                        case ColumnType.Blob:
                            if (cols[i].ByteLength == 0)
                            {
                                fields[i] = string.Empty;
                            }
                            else
                            {
                                byte[] bVal = br.ReadBytes(cols[i].ByteLength);
                                string cVal;
                                int zeroIndex = Array.IndexOf<byte>(bVal, 0);
                                if (zeroIndex < 0)
                                {
                                    cVal = cols[i].ImportEncoding.GetString(bVal).Trim();
                                }
                                else
                                {
                                    cVal = cols[i].ImportEncoding.GetString(bVal, 0, zeroIndex).Trim();
                                }
                                fields[i] = cVal;
                            }
                            break;
                    }
                }
            }
            // Trailing bytes beyond the columns are skipped, so the reader always moves exactly
            // recordLength bytes when the columns fit within it.
            if (byteCount < recordLength)
            {
                br.ReadBytes(recordLength - byteCount);
            }
            return fields;
        }
    }
}
