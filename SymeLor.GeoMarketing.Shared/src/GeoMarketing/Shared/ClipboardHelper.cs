using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Copied layer objects and their picture on the clipboard. The objects go on as bytes under
    /// a format named after the layer type they were copied from, so they paste only into a layer
    /// of that type; the picture goes on as an enhanced metafile, which a layout pastes as an
    /// image. Only the Windows Forms clipboard is used: it hands on nothing but serializable
    /// data, so the metafile itself stays here and the clipboard carries a mark that names it.
    /// </summary>
    public static class ClipboardHelper
    {
        private const string LayerObjectsFormat = "RegioGraphX_LayerObjects_";
        private static readonly LayerType[] ObjectLayerTypes = { LayerType.Polygon, LayerType.Line, LayerType.Point, LayerType.Object };

        private static Metafile _metafile;
        private static byte[] _metafileMark;

        /// <summary>
        /// Puts the serialized objects of a layer and their picture on the clipboard, replacing
        /// what was there. With anyLayerType the objects paste into a layer of any type.
        /// </summary>
        /// <returns>false when the clipboard could not be written.</returns>
        public static bool PutDataOnClipboard(IntPtr hWnd, Metafile metafile, byte[] data, bool anyLayerType, LayerType layerType)
        {
            try
            {
                DataObject dataObject = new DataObject();
                if (data != null)
                {
                    foreach (LayerType type in anyLayerType ? ObjectLayerTypes : new[] { layerType })
                        dataObject.SetData(LayerObjectsFormat + type, false, data);
                }
                if (metafile != null)
                {
                    if (_metafile != null)
                        _metafile.Dispose();
                    _metafile = (Metafile)metafile.Clone();
                    _metafileMark = Encoding.ASCII.GetBytes(Guid.NewGuid().ToString());
                    dataObject.SetData(DataFormats.EnhancedMetafile, false, _metafileMark);
                }
                Clipboard.Clear();
                Clipboard.SetDataObject(dataObject, true);
                return true;
            }
            catch (ExternalException)
            {
                return false;
            }
        }

        /// <summary>
        /// The serialized objects copied from a layer of the given type (of any type with
        /// anyLayerType), or null when the clipboard holds none.
        /// </summary>
        public static object GetDataFromClipboard(IntPtr hWnd, bool anyLayerType, LayerType layerType)
        {
            IDataObject dataObject = Clipboard.GetDataObject();
            if (dataObject == null)
                return null;
            foreach (LayerType type in anyLayerType ? ObjectLayerTypes : new[] { layerType })
            {
                object data = dataObject.GetData(LayerObjectsFormat + type);
                if (data != null)
                    return data;
            }
            return null;
        }

        /// <summary>
        /// True when the clipboard holds objects copied from a layer of the given type (of any
        /// type with anyLayerType).
        /// </summary>
        public static bool IsClipboardFormatAvailable(bool anyLayerType, LayerType layerType)
        {
            IDataObject dataObject = Clipboard.GetDataObject();
            if (dataObject == null)
                return false;
            foreach (LayerType type in anyLayerType ? ObjectLayerTypes : new[] { layerType })
            {
                if (dataObject.GetDataPresent(LayerObjectsFormat + type))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when the clipboard holds an enhanced metafile.
        /// </summary>
        public static bool IsOldEmfAvailable()
        {
            IDataObject dataObject = Clipboard.GetDataObject();
            return dataObject != null && dataObject.GetDataPresent(DataFormats.EnhancedMetafile, false);
        }

        /// <summary>
        /// A copy of the enhanced metafile on the clipboard, or null when there is none. The
        /// caller disposes it.
        /// </summary>
        public static Metafile GetMetaFileFromClipboard(IntPtr hWnd)
        {
            IDataObject dataObject = Clipboard.GetDataObject();
            if (dataObject == null)
                return null;
            object data = dataObject.GetData(DataFormats.EnhancedMetafile, false);
            if (data is Metafile metafile)
                return (Metafile)metafile.Clone();
            byte[] bytes = ToBytes(data);
            if (bytes == null)
                return null;
            if (_metafile != null && _metafileMark != null && SameBytes(bytes, _metafileMark))
                return (Metafile)_metafile.Clone();
            try
            {
                return new Metafile(new MemoryStream(bytes));
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (ExternalException)
            {
                return null;
            }
        }

        /// <summary>
        /// The device independent bitmap on the clipboard (a BITMAPINFO followed by the bits,
        /// without the file header), or null when there is none.
        /// </summary>
        public static Bitmap GetClipboardDibAsBitmap()
        {
            IDataObject dataObject = Clipboard.GetDataObject();
            if (dataObject == null)
                return null;
            object data = dataObject.GetData(DataFormats.Dib, false);
            if (data is Image image)
                return new Bitmap(image);
            byte[] dib = ToBytes(data);
            if (dib == null || dib.Length < 40)
            {
                // Mono's X11 clipboard keeps no DIB bytes; the picture is read from the PNG copied with them.
                byte[] png = ToBytes(dataObject.GetData("PNG", false));
                if (png == null)
                    return null;
                using (Bitmap bitmap = new Bitmap(new MemoryStream(png)))
                    return new Bitmap(bitmap);
            }

            // The file header in front of the DIB: "BM", the file size, two reserved words and
            // the offset of the bits behind the info header, its colour masks and colour table.
            int headerSize = BitConverter.ToInt32(dib, 0);
            int bitCount = BitConverter.ToInt16(dib, 14);
            int compression = BitConverter.ToInt32(dib, 16);
            int colorsUsed = BitConverter.ToInt32(dib, 32);
            int colors = colorsUsed != 0 ? colorsUsed : (bitCount <= 8 ? 1 << bitCount : 0);
            int masks = (headerSize == 40 && compression == 3) ? 12 : 0;
            int offBits = 14 + headerSize + masks + colors * 4;

            MemoryStream file = new MemoryStream(14 + dib.Length);
            BinaryWriter writer = new BinaryWriter(file);
            writer.Write((byte)'B');
            writer.Write((byte)'M');
            writer.Write(14 + dib.Length);
            writer.Write(0);
            writer.Write(offBits);
            writer.Write(dib);
            writer.Flush();
            file.Position = 0;
            using (Bitmap bitmap = new Bitmap(file))
                return new Bitmap(bitmap);
        }

        private static byte[] ToBytes(object data)
        {
            if (data is byte[] bytes)
                return bytes;
            // Mono's clipboard keeps the copier's stream, closed by then; its bytes are still there.
            if (data is MemoryStream memoryStream)
                return memoryStream.ToArray();
            if (data is Stream stream)
            {
                MemoryStream ms = new MemoryStream();
                stream.Position = 0;
                stream.CopyTo(ms);
                return ms.ToArray();
            }
            return null;
        }

        private static bool SameBytes(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }
    }
}
