/*
 * Puts a recorded metafile and three bytes for a point layer on the clipboard, then reads them
 * back under several layer types. The bytes come back only for the point layer, and the metafile
 * stays readable after the test disposes its own copy. Setting plain text afterwards replaces the
 * clipboard's content, and every getter then reports nothing.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Shared
{
    /// <summary>
    /// Copy and paste of map objects (J27): the objects paste back only into a layer of the type
    /// they were copied from, and their picture stays on the clipboard after the copier disposes it.
    /// </summary>
    public class ClipboardTests
    {
        [Fact]
        public void CopiedLayerObjects_PasteIntoSameLayerTypeOnly_WithTheirMetafile()
        {
            Metafile mf;
            using (Bitmap b = new Bitmap(10, 10))
            using (Graphics g = Graphics.FromImage(b))
            {
                IntPtr hdc = g.GetHdc();
                // The metafile records against the bitmap's device context with a 100 by 50 pixel
                // frame; the handle is released before the Graphics is disposed.
                mf = new Metafile(new MemoryStream(), hdc, new RectangleF(0, 0, 100, 50), MetafileFrameUnit.Pixel);
                g.ReleaseHdc(hdc);
            }

            Assert.True(ClipboardHelper.PutDataOnClipboard(IntPtr.Zero, mf, new byte[] { 1, 2, 3 }, false, LayerType.Point));
            mf.Dispose();

            Assert.Equal(new byte[] { 1, 2, 3 }, ClipboardHelper.GetDataFromClipboard(IntPtr.Zero, false, LayerType.Point));
            // The same data asked for under a polygon layer gives null, as lookups go by layer
            // type.
            Assert.Null(ClipboardHelper.GetDataFromClipboard(IntPtr.Zero, false, LayerType.Polygon));
            Assert.False(ClipboardHelper.IsClipboardFormatAvailable(false, LayerType.Line));
            Assert.True(ClipboardHelper.IsClipboardFormatAvailable(true, LayerType.Table));
            Assert.True(ClipboardHelper.IsOldEmfAvailable());
            using (Metafile pasted = ClipboardHelper.GetMetaFileFromClipboard(IntPtr.Zero))
                Assert.NotNull(pasted);

            // Text replaces what the clipboard held, so both the metafile and the layer bytes are
            // gone.
            Clipboard.SetText("text");
            Assert.False(ClipboardHelper.IsOldEmfAvailable());
            Assert.Null(ClipboardHelper.GetMetaFileFromClipboard(IntPtr.Zero));
            Assert.Null(ClipboardHelper.GetDataFromClipboard(IntPtr.Zero, true, LayerType.Point));
        }
    }
}
