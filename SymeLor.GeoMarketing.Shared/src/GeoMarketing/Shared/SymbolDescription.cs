/*
 * Describes a map symbol as either a key naming a stored symbol or the raw bytes of an image,
 * together with hot spot, coloring, alpha and size settings. Every factory starts from CreateEmpty
 * and then fills in the image from an embedded resource, a file, a stream or a metafile recording.
 * Update builds a new value by taking attribute groups from another symbol. The equality members
 * compare either the key or the image bytes, plus the display settings, and OriginalImage decodes
 * the bytes on demand and caches their bounds.
 */
using System;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Reflection;


namespace SymeLor.GeoMarketing.Shared
{	
    [Serializable]
    public struct SymbolDescription
    {
        /// <summary>
        /// The baseline is unbound with no image, hot spot 50,50, size 200 with limits 0 to
        /// infinity, full alpha 255 and original colors in use. The Color and VariableColor set
        /// here stay inactive until their switches change, and OriginalBoundsValid stays false from
        /// the default constructor.
        /// </summary>
        public static SymbolDescription CreateEmpty()
        {

            SymbolDescription syd = new SymbolDescription();
            syd.RawImage = null;
            syd.SymbolKey = null;
            syd.HotSpot = new PointF(50, 50);
            syd.UsesVariableColor = false;
            syd.VariableColor = Color.White;
            syd.TransparentColor = Color.Transparent;
            syd.UsesOriginalColor = true;
            syd.Color = Color.Transparent;
            syd.Alpha = 255;
            syd.Size = 200.0F; 
            syd.MinSize = 0; 
            syd.MaxSize = float.PositiveInfinity;
            syd.Fixation = SizeFixationType.Layout;
            return syd;
        }
        /// <summary>
        /// Loads the embedded default metafile and turns on variable color red with fixed color
        /// blue. GetManifestResourceStream returns null for an unknown name, so the resource name
        /// must match the embedded one.
        /// </summary>
        public static SymbolDescription CreateDefault()
        {
            SymbolDescription syd = CreateEmpty();

            Assembly assembly = Assembly.GetExecutingAssembly();
            using (Stream stream = assembly.GetManifestResourceStream("SymeLor.GeoMarketing.Shared.DefaultSymbol.emf"))
            {
                // The buffer is sized from the stream length; each Read advances Position, and the
                // loop runs until Position reaches Length.
                syd.RawImage = new byte[(int)stream.Length];
                while (stream.Position < stream.Length )
                {
                    stream.Read(syd.RawImage, (int) stream.Position, (int)(stream.Length - stream.Position));
                }
            }
            syd.UsesVariableColor = true;
            syd.VariableColor = Color.Red;
            syd.Color = Color.Blue;
            syd.UsesOriginalColor = false;
            return syd;
        }

        /// <summary>
        /// Reads the whole file into RawImage while every other field keeps its CreateEmpty value;
        /// the bounds stay invalid until OriginalImage first decodes the bytes.
        /// </summary>
        public static SymbolDescription FromFile(string filename)
        {
            SymbolDescription syd = CreateEmpty();
            
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                // Read may return fewer bytes than asked, so count accumulates until the buffer is
                // full.
                int count = 0;
                syd.RawImage = new byte[fs.Length];
                while ( count < syd.RawImage.Length )
                {
                    int r = fs.Read(syd.RawImage, count, syd.RawImage.Length - count);
                    count += r;
                }
            }

            return syd;
        }
       
       

        /// <summary>
        /// Reads exactly length bytes from the stream's current position and leaves the stream open
        /// for the caller. Example: with length 100 and reads returning 60 then 40, count goes 60,
        /// then 100, and the loop ends; a read of 0 before that throws EndOfStreamException.
        /// </summary>
        public static SymbolDescription FromStream(Stream stream, int length)
        {
            SymbolDescription syd = CreateEmpty();

            int count = 0;
            syd.RawImage = new byte[length];
            while (count < syd.RawImage.Length)
            {
                int r = stream.Read(syd.RawImage, count, syd.RawImage.Length - count);
                if (r == 0)
                    throw new EndOfStreamException();
                count += r;
            }
            return syd;
        }

        /// <summary>
        /// Creates a new Symbol from a specific char and a font.
        /// </summary>
        /// <param name="glyph">The char, which should be printed.</param>
        /// <param name="font">The font to use.</param>
        /// <param name="rotation">The rotation angle in degrees.</param>
        /// <returns>The new Symbol.</returns>
        public static SymbolDescription FromGlyph(string glyph, Font font, float rotation)
        {
            // create a bitmap, to get a graphics object
            Bitmap bm = new Bitmap(20, 20);
            // The bitmap exists only to supply a device context that the metafile uses as its
            // reference.
            Graphics gg = Graphics.FromImage(bm);

            // create an enhanced metafile
            IntPtr hdc = gg.GetHdc();
            MemoryStream ms = new MemoryStream();
            // The metafile records into ms, so the symbol's bytes come from memory rather than
            // from a file.
            Metafile metafile = new Metafile(ms, hdc, EmfType.EmfPlusOnly);

            Graphics g = Graphics.FromImage(metafile);

            //Rotate:
            g.RotateTransform(rotation);

            // draw the string
            g.DrawString(glyph, font, Brushes.Black, 0, 0);

            // The drawing graphics is disposed and the bounds are read before the metafile itself
            // is disposed; ms.ToArray runs only after both, once recording has ended.
            g.Dispose();
            GraphicsUnit unit = GraphicsUnit.Pixel;
            RectangleF bounds = metafile.GetBounds(ref unit);
            metafile.Dispose();

            // release the graphics objects
            gg.ReleaseHdc(hdc);            
            gg.Dispose();
            bm.Dispose();

            // create a symbol from the raw image
            SymbolDescription syd = CreateEmpty();
            // The bounds come from the recording, so OriginalImage does not need to decode the
            // bytes to find them.
            syd.OriginalBoundsValid = true;
            syd.OriginalBounds = bounds;
            syd.RawImage = ms.ToArray();
            ms.Close();

            // The variable color matches the black brush used to draw the glyph.
            syd.UsesVariableColor = true;
            syd.VariableColor = Color.Black;
            return syd;
        }

        /// <summary>
        /// Creates an invisible Symbol
        /// </summary>        
        /// <returns>A new invisible symbol.</returns>
        public static SymbolDescription CreateInvisible()
        {
            // create a bitmap, to get a graphics object
            Bitmap bm = new Bitmap(20, 20);
            // Follows the same steps as FromGlyph but draws nothing, so the metafile recording is
            // empty and its bounds are those of the empty recording.
            Graphics gg = Graphics.FromImage(bm);

            // create an enhanced metafile
            IntPtr hdc = gg.GetHdc();
            MemoryStream ms = new MemoryStream();
            Metafile metafile = new Metafile(ms, hdc, EmfType.EmfPlusOnly);

            GraphicsUnit unit = GraphicsUnit.Pixel;
            RectangleF bounds = metafile.GetBounds(ref unit);
            metafile.Dispose();

            // release the graphics objects
            gg.ReleaseHdc(hdc);
            gg.Dispose();
            bm.Dispose();

            // create a symbol from the raw image
            SymbolDescription syd = CreateEmpty();
            syd.OriginalBoundsValid = true;
            syd.OriginalBounds = bounds;
            syd.RawImage = ms.ToArray();
            ms.Close();

            syd.UsesVariableColor = true;
            syd.VariableColor = Color.Black;
            return syd;
        }

        /// <summary>
        /// Flags group the attributes: Image carries the key, raw bytes and cached bounds together,
        /// and Size carries Size, MinSize, MaxSize and Fixation. All sets every bit, so every test
        /// in Update passes.
        /// </summary>
        [Flags]
        [Serializable]
        public enum UpdateFlags
        {
            None = 0,
            Image = 1,
            Color = 2,
            HotSpot = 4,
            Size = 8,
            Alpha = 16,
            VariableColor = 32,
            TransparentColor = 64,
            SourceAttribs = 0x65,
            All = unchecked((int)0xffffffff)
        }

        /// <summary>
        /// Returns a copy of this symbol, where the attributes selected by flags are taken from newSymbol.
        /// </summary>
        /// <param name="newSymbol"></param>
        /// <param name="flags"></param>
        public SymbolDescription Update(SymbolDescription newSymbol, UpdateFlags flags)
        {
            // Every field is assigned in one branch or the other, so none keeps its default from
            // new SymbolDescription(). Example: flags Image | Alpha take the key, bytes, bounds
            // and alpha from newSymbol, and the rest from this symbol.
            SymbolDescription target = new SymbolDescription();
            //what's the source attribute, image or variable color?
            if ((flags & UpdateFlags.Image) != 0)
            {
                target.SymbolKey = newSymbol.SymbolKey;
                // Only the array reference is copied, so both symbols share the same byte array.
                target.RawImage = newSymbol.RawImage;
                // The bounds travel with the image, so the cached bounds describe the bytes taken
                // here.
                target.OriginalBoundsValid = newSymbol.OriginalBoundsValid;
                target.OriginalBounds = newSymbol.OriginalBounds;
            }
            else
            {				
				target.SymbolKey = SymbolKey;
                target.RawImage = RawImage;
                target.OriginalBoundsValid = OriginalBoundsValid;
                target.OriginalBounds = OriginalBounds;
            }
            if ((flags & UpdateFlags.Color) != 0)
            {
                // Each on/off switch moves with its value: Color carries UsesOriginalColor with
                // Color, and VariableColor carries UsesVariableColor with VariableColor.
                target.UsesOriginalColor = newSymbol.UsesOriginalColor;
                target.Color = newSymbol.Color;
            }
            else
            {
                target.UsesOriginalColor = UsesOriginalColor;
                target.Color = Color;
            }
            if ((flags & UpdateFlags.HotSpot) != 0)
            {
                target.HotSpot = newSymbol.HotSpot;
            }
            else
            {
                target.HotSpot = HotSpot;
            }
            if ((flags & UpdateFlags.Size) != 0)
            {
                target.Size = newSymbol.Size;
                target.MinSize = newSymbol.MinSize;
                target.MaxSize = newSymbol.MaxSize;
                target.Fixation = newSymbol.Fixation;                
            }
            else
            {
                target.Size = Size;
                target.MinSize = MinSize;
                target.MaxSize = MaxSize;
                target.Fixation = Fixation;
            }
            if ((flags & UpdateFlags.Alpha) != 0)
            {
                target.Alpha = newSymbol.Alpha;
            }
            else
            {
                target.Alpha = Alpha;
            }

            if ((flags & UpdateFlags.VariableColor) != 0)
            {
                target.UsesVariableColor = newSymbol.UsesVariableColor;
                target.VariableColor = newSymbol.VariableColor;
            }
            else
            {
                target.UsesVariableColor = UsesVariableColor;
                target.VariableColor = VariableColor;
            }
            if ((flags & UpdateFlags.TransparentColor) != 0 )
            {
                target.TransparentColor = newSymbol.TransparentColor;
            }
            else
            {
                target.TransparentColor = TransparentColor;
            }
            return target;
        }

        public static bool operator ==(SymbolDescription a, SymbolDescription b)
        {
            // Keys are compared first. Example: two symbols with key "A" but different RawImage
            // bytes are equal. OriginalBounds and OriginalBoundsValid never take part in the
            // comparison.
            if (a.SymbolKey == null)
            {
                if (b.SymbolKey != null)
                    return false;
            }
            else
            {
                if ( b.SymbolKey == null || ! a.SymbolKey.Equals(b.SymbolKey) )
                    return false;
            }

            // Past the key check, a null a.SymbolKey means b.SymbolKey is null too, so this
            // compares two unbound symbols by their bytes.
            if (a.SymbolKey == null)
            {
                if (a.RawImage == null)
                {
                    if (b.RawImage != null)
                        return false;
                }
                else
                {
                    if (b.RawImage == null || !Tools.EqualArrays(a.RawImage, b.RawImage))
                        return false;
                }
            }

            // The remaining fields compare exactly, floats included.
            if (!(a.HotSpot == b.HotSpot))
                return false;
            if (!(a.UsesVariableColor == b.UsesVariableColor))
                return false;
            if (!(a.VariableColor == b.VariableColor))
                return false;
            if (!(a.TransparentColor == b.TransparentColor))
                return false;
            if (!(a.UsesOriginalColor == b.UsesOriginalColor))
                return false;
            if (!(a.Color == b.Color))
                return false;
            if (!(a.Alpha == b.Alpha))
                return false;
            if (!(a.Size == b.Size))
                return false;
            if (!(a.MinSize == b.MinSize))
                return false;
            if (!(a.MaxSize == b.MaxSize))
                return false;
            if (!(a.Fixation == b.Fixation))
                return false;
            return true;
        }

        public static bool operator !=(SymbolDescription a, SymbolDescription b)
        {
            return !(a == b);
        }
        public override int GetHashCode()
        {
            // XORs the display fields except VariableColor and the bounds. It then adds the key's
            // hash when bound, or else, when bytes exist, the first four bytes of
            // Tools.CalcHashcode read as an Int32. An unbound symbol without bytes adds nothing.
            int code = HotSpot.GetHashCode() ^
                UsesVariableColor.GetHashCode() ^
                TransparentColor.GetHashCode() ^
                UsesOriginalColor.GetHashCode() ^
                Color.GetHashCode() ^
                Alpha.GetHashCode() ^
                Size.GetHashCode() ^
                MinSize.GetHashCode() ^
                MaxSize.GetHashCode() ^
                Fixation.GetHashCode();
            if (SymbolKey != null)
            {
                code ^= SymbolKey.GetHashCode();
            }
            else
                if (RawImage != null)
                {
                    byte[] imageHash = Tools.CalcHashcode(RawImage);
                    code ^= BitConverter.ToInt32(imageHash, 0);
                }
            return code;
        }
        public override bool Equals(object obj)
        {
            if (obj is SymbolDescription)
            {
                return this == (SymbolDescription)obj;
            }
            else
                return false;
        }

        public bool IsBound
        {
            // True whenever a key is set, whatever RawImage holds.
            get { return (SymbolKey != null);  }            
        }

        public Image OriginalImage
        {
            // Each read decodes RawImage into a new Image that keeps using its MemoryStream, and
            // returns null when there are no bytes. The first read also fills OriginalBounds in
            // pixels and marks them valid, changing the struct instance the getter runs on.
            get { 
                if( RawImage != null )
                {
                    MemoryStream ms = new MemoryStream(RawImage);
                    Image im = Image.FromStream(ms);
                    if (OriginalBoundsValid == false)
                    {
                        OriginalBoundsValid = true;
                        GraphicsUnit unit = GraphicsUnit.Pixel;
                        OriginalBounds = im.GetBounds(ref unit);                        
                    }                    
                    return im;
                }
                else
                    return null;
            }
        }

		public string SymbolKey;  // null, if not bound to a database symbol

		public byte[] RawImage;  // null, if bound to a database symbol

        public bool OriginalBoundsValid;  // bounds needed, valid?
        public RectangleF OriginalBounds;  // orginal bounds of the image in RawImage

        /// <summary>
        /// CreateEmpty sets this to 50,50, and Update moves it only under the HotSpot flag.
        /// </summary>
        public PointF HotSpot;

	    public bool UsesVariableColor;  // if true, use entry of VariableColor to show images
	    public Color VariableColor;

	    public Color TransparentColor;	// contains the color, which should be transparent in the symbol. Alpha still used.
        
        public bool UsesOriginalColor;  // if true, ignore 'Color'
        public Color Color;

        /// <summary>
        /// Opacity from 0 to 255; CreateEmpty sets 255.
        /// </summary>
        public byte Alpha;  
        public SizeFixationType Fixation;  // set to ZoomIndependent, zoom in and zoom out uses the same image size
        /// <summary>
        /// Size, MinSize and MaxSize move together with Fixation under the Size flag; CreateEmpty
        /// sets them to 200, 0 and positive infinity.
        /// </summary>
        public float Size;  
        public float MinSize;
        public float MaxSize;      


    }
}	//namespace SymeLor.GeoMarketing.Shared
