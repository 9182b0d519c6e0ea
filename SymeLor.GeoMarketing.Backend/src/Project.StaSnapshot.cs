/*
 * Produces diagnostic views of a project's binary storage file for inspection. A flat text listing
 * walks the block chain from the end of the header to the file size. A table-based set of helpers
 * follows the serialized layout data: layout elements lead to maps, maps to layers or to
 * deprecated item groups, and layers to style entries, adding a row through MarkBlock for each
 * referenced block offset. CheckBlock fills or adds table rows to flag blocks whose stored length
 * disagrees with the offset of the next known block.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Filters;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Project : IProject, IDisposable, IMetadataOwner, IEventSource
    {
        private static object[] CHANGE_PATH = new object[0];

        /// <summary>
        /// Lists the header fields, then one line per block with its offset, size and owner. Each
        /// block's size moves the offset to the next block. A non-positive size raises an exception
        /// so the walk cannot loop forever. Any exception is caught and ends the listing with a
        /// marker line, so the caller still gets the partial text.
        /// </summary>
        public unsafe string GetBlockList()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                // The version is packed as major times 256 plus minor; for example 0x0203 prints
                // as "2.3".
                sb.AppendLine("Version " + _header.Version / 0x100 + "." + _header.Version % 0x100);
                sb.AppendLine("TOC @ " + _header.TocOffset);
                sb.AppendLine("Erster freier Block: " + _header.FirstFreeBlockOffset);
                sb.AppendLine();

                long offset = sizeof(RGX_ProjectHeader);
                long fileLength = Backend.CacheManager.GetProjectFileSize(_projectID);
                while (offset < fileLength)
                {
                    long blockSize = GetBlockSize(offset);

                    sb.AppendLine(offset + " | " + blockSize + " | Owner: " + GetBlockOwner(offset));

                    if (blockSize <= 0)
                        throw new InvalidDataException();

                    offset += blockSize;
                }
            }
            catch
            {
                sb.AppendLine("=== Exception; might be incomplete ===");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Walks elementCount sibling elements. Each element has a 5-byte head (type byte, then an
        /// int payload size), so the next element starts at offset + size + 5 whatever the type.
        /// Types other than Map and Group are skipped without inspection.
        /// </summary>
        private void ProcessBinaryLayoutElements(DataTable table, long offset, int elementCount, string layoutKey)
        {
            CacheManager backend = Backend.CacheManager;
            for (int i = 0; i < elementCount; i++)
            {
                byte type = backend.ReadByte(_projectID, offset + 0);
                int size = backend.ReadInt(_projectID, offset + 1);
                switch ((LayoutElementType)type)
                {
                    case LayoutElementType.Map:
                        ProcessBinaryMap(table, offset, layoutKey);
                        break;

                    case LayoutElementType.Group:
                        // The child count is the stored int divided by 8; for example, a value of
                        // 24 means three children, read from offset + 37 onward.
                        ProcessBinaryLayoutElements(table, offset + 37, backend.ReadInt(_projectID, offset + 33) / 8, layoutKey); // 5 (Head) + 28 (data) in SymeLorGroupItem + 4 (Children header)
                        break;
                }

                offset += size + 5;
            }
        }

        /// <summary>
        /// Reads the map key and a variable-length bitmap whose size sits at +121. The layer count
        /// follows the bitmap, and offset is moved past that count, so layers or the legacy group
        /// start right after it. A negative count marks the deprecated layout, where layers are
        /// nested inside item groups.
        /// </summary>
        private void ProcessBinaryMap(DataTable table, long offset, string layoutKey)
        {
            CacheManager backend = Backend.CacheManager;
            int key = backend.ReadInt(_projectID, offset + 5);
            int bitmap_size = backend.ReadInt(_projectID, offset + 121);
            int layer_count = backend.ReadInt(_projectID, offset + 375 + bitmap_size);
            offset += 379 + bitmap_size;

            string mapKey = layoutKey + " - " + key;
            if (layer_count >= 0) // new style
            {
                for (int i = 0; i < layer_count; i++)
                    ProcessBinaryMapLayer(table, ref offset, mapKey);
            }
            else // deprecated
            {
                ProcessBinaryMapItemGroup(table, ref offset, mapKey);
            }
        }

        /// <summary>
        /// Advances offset by reference so the caller resumes after the whole group. The header
        /// holds a name length at +4 and an item count after the name; for example, nameLen 10
        /// moves offset by 22.
        /// </summary>
        private void ProcessBinaryMapItemGroup(DataTable table, ref long offset, string mapKey)
        {
            CacheManager backend = Backend.CacheManager;
            int nameLen = backend.ReadInt(_projectID, offset + 4);
            int count = backend.ReadInt(_projectID, offset + 8 + nameLen);
            offset += 12 + nameLen;

            for (int i = 0; i < count; i++)
            {
                byte type = backend.ReadByte(_projectID, offset);
                offset++;
                // Each item starts with one type byte: 0 is a nested group, handled recursively, 1
                // is a layer, and 2 is an opaque record skipped as 9 bytes plus its stored size.
                switch (type)
                {
                    case 0:
                        ProcessBinaryMapItemGroup(table, ref offset, mapKey);
                        break;
                    case 1:
                        ProcessBinaryMapLayer(table, ref offset, mapKey);
                        break;
                    case 2:
                        int size = backend.ReadInt(_projectID, offset + 4);
                        offset += 9 + size;
                        break;
                }
            }
        }

        /// <summary>
        /// Records the block offsets referenced by one layer record and advances offset past the
        /// whole record, including its style entries and thematic maps. A layer that can no longer
        /// be resolved still produces rows, using a placeholder name.
        /// </summary>
        private void ProcessBinaryMapLayer(DataTable table, ref long offset, string mapKey)
        {
            CacheManager backend = Backend.CacheManager;

            int key = backend.ReadInt(_projectID, offset + 0);
            int layerID = backend.ReadInt(_projectID, offset + 4);
            Layer layer = GetLayer(Tools.CreateResourceKey(ProjectResourceType.Layer, layerID)) as Layer;
            string layerName = layer != null ? layer.Name : "(Layer gelöscht?)";

            MarkBlock(table, backend.ReadLong(_projectID, offset + 8), mapKey + " - " + key, "Objektsichtbarkeiten: " + layerName, false);
            MarkBlock(table, backend.ReadLong(_projectID, offset + 16), mapKey + " - " + key, "Ankerpunkte: " + layerName, false);

            int styleCount = backend.ReadInt(_projectID, offset + 173);
            offset += 177;
            // The loop runs styleCount + 1 times, so one more entry than the stored count is
            // consumed.
            for (int i = 0; i < styleCount + 1; i++)
            {
                // Each style entry is a ushort type followed by an int body length, 6 bytes of
                // head in total. Offsets of the referenced format blocks sit at type-specific
                // positions inside the body.
                ushort type = backend.ReadUShort(_projectID, offset);
                switch (type)
                {
                    case 1:
                        MarkBlock(table, backend.ReadLong(_projectID, offset + 19), mapKey + " - " + key, "Füllformat: " + layerName, false);
                        MarkBlock(table, backend.ReadLong(_projectID, offset + 27), mapKey + " - " + key, "Linienformat: " + layerName, false);
                        MarkBlock(table, backend.ReadLong(_projectID, offset + 35), mapKey + " - " + key, "Symbolformat: " + layerName, false);
                        MarkBlock(table, backend.ReadLong(_projectID, offset + 43), mapKey + " - " + key, "Schlüsselabgleich Format: " + layerName, false);
                        break;

                    case 2:
                        MarkBlock(table, backend.ReadLong(_projectID, offset + 18), mapKey + " - " + key, "Schriftformat: " + layerName, false);
                        break;

                    case 255:
                        MarkBlock(table, backend.ReadLong(_projectID, offset + 26), mapKey + " - " + key, "Füllformat: " + layerName, false);
                        MarkBlock(table, backend.ReadLong(_projectID, offset + 34), mapKey + " - " + key, "Linienformat: " + layerName, false);
                        MarkBlock(table, backend.ReadLong(_projectID, offset + 42), mapKey + " - " + key, "Schattenformat: " + layerName, false);
                        MarkBlock(table, backend.ReadLong(_projectID, offset + 50), mapKey + " - " + key, "Schriftformat: " + layerName, false);
                        MarkBlock(table, backend.ReadLong(_projectID, offset + 58), mapKey + " - " + key, "Symbolformat: " + layerName, false);
                        MarkBlock(table, backend.ReadLong(_projectID, offset + 66), mapKey + " - " + key, "Schlüsselabgleich Format: " + layerName, false);
                        break;
                }

                offset += 6 + backend.ReadInt(_projectID, offset + 2);
            }

            int thematicMapCount = backend.ReadInt(_projectID, offset);
            offset += 4;
            // Each thematic map is skipped as two length-prefixed parts: first 8 bytes plus the
            // int at +4, then 4 bytes plus the int at the new offset.
            for (int i = 0; i < thematicMapCount; i++)
            {
                offset += 8 + backend.ReadInt(_projectID, offset + 4);
                offset += 4 + backend.ReadInt(_projectID, offset);
            }
        }

        /// <summary>
        /// Validates one block against the offset where the next known block begins. A rowIndex of
        /// -1 means the block was not referenced elsewhere, so a new row is added for it. If the
        /// block ends before nextOffset, the remaining gap is checked recursively as another block.
        /// For example, block 100 with length 40 and next 200 leads to a check of 140.
        /// </summary>
        private void CheckBlock(long blockOffset, long nextOffset, int rowIndex, DataTable table)
        {
            CacheManager backend = Backend.CacheManager;
            int owner = backend.ReadInt(_projectID, blockOffset + 0); // 4 byte: data type
            long length = backend.ReadLong(_projectID, blockOffset + 4); // 8 byte: length of whole block

            DataRow row;
            if (rowIndex < 0)
            {
                row = table.NewRow();
                row["Offset"] = blockOffset;
                table.Rows.Add(row);

                if (owner == -1) // PROJECT_RESOURCE_ID_EMPTY
                {
                    long next = backend.ReadLong(_projectID, blockOffset + 12);
                    // A negative link stores the project end as its bitwise complement; for
                    // example, -1001 shows 1000.
                    if (next >= 0)
                        row["Inhalt"] = "(frei, nächster: " + next + ")";
                    else
                        row["Inhalt"] = "(frei, Projektende: " + ~next + ")";
                }
            }
            else
            {
                row = table.Rows[rowIndex];
            }
            row["Länge"] = length;
            row["Block-Owner"] = owner;

            // Lengths under 12 cannot hold the owner and length fields. Returning here also stops
            // the recursion, which a zero length would otherwise repeat at the same offset.
            if (length < 12)
            {
                row["Längeninfo"] = "zu kurz (" + (nextOffset - blockOffset) + " erwartet)";
                return;
            }
            if (length + blockOffset > nextOffset)
                row["Längeninfo"] = "zu lang (" + (nextOffset - blockOffset) + " erwartet)";

            if (blockOffset + length < nextOffset)
                CheckBlock(blockOffset + length, nextOffset, -1, table);
        }

        private static void MarkBlock(DataTable dt, long dataOffset, string key, string descr, bool inXml)
        {
            // A negative offset stands for no referenced block, so no row is added.
            if (dataOffset < 0)
                return;

            DataRow dr = dt.NewRow();
            if (key != null)
                dr["Key"] = key;
            dr["Inhalt"] = descr;
            dr["Offset"] = dataOffset;
            dr["Blockformat"] = inXml ? "XML" : "binär";

            dt.Rows.Add(dr);
        }

        /// <summary>
        /// Writes to a desktop file named with the current time to the second. The writer appends,
        /// so a second snapshot in the same second joins the existing file.
        /// </summary>
        internal void SaveStaSnapshot(string description)
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string name = Path.Combine(desktop, "sta_snapshot_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".sta");
            using (StreamWriter sw = new StreamWriter(name, true))
            {
                sw.WriteLine(description);
                sw.WriteLine(CreateProjectStructureDescription());
                sw.WriteLine();
            }
        }
    }
}
