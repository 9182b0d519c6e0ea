using System;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// Symbol
	/// </summary>	
	[Serializable]
	public class RgSymbol : ICloneable
	{
        /// <summary>
        /// Runs after binary deserialization. The symbol key is dropped so that a restored symbol
        /// is compared by its raw image and is not treated as bound to a stored symbol of another
        /// project.
        /// </summary>
        [OnDeserialized]		
        void OnDeserialized(StreamingContext context)
        {
            _Symbol.SymbolKey = null;
        }

		/// <summary>
		/// Creates a default symbol.
		/// </summary>
		public RgSymbol()
		{
			_Symbol = SymbolDescription.CreateDefault();
		}
		
		/// <summary>
		/// Creates a  symbol, which consists of a bitmap which 
		/// has been filled with the specified color.
        /// </summary>
		public RgSymbol(Color color)
		{
			_Symbol = SymbolDescription.CreateDefault();
            Color = color;  
		}
		
		/// <summary>
		/// Creates a symbol by loading the specified image from the disk.
		/// </summary>		
		/// <param name="filename">Full path and filename of the image.</param>
		public RgSymbol(string filename)
		{
            _Symbol = SymbolDescription.FromFile(filename);
        }

        /// <summary>
        /// Creates a symbol by loading the specified image from the byte array.
        /// </summary>		
        /// <param name="ImageData">image in memory</param>
        public RgSymbol(byte[] ImageData) 
        {
            _Symbol = SymbolDescription.CreateDefault();
            _Symbol.RawImage = ImageData;
        }

    /// <summary>
    /// Creates a default symbol
    /// </summary>
        /// <returns>default symbol</returns>
        public static RgSymbol CreateDefault()
        {
            SymbolDescription sysdesc = SymbolDescription.CreateDefault();
            return new RgSymbol(ref sysdesc);
        }

        /// <summary>
        /// Compares the Rawimage of 2 symbols
        /// </summary>
        /// <param name="sym"></param>
        /// <returns></returns>
        public bool RawImageEquals(ref RgSymbol sym) 
        {
            byte[] hash1 = Tools.CalcHashcode(RawImage);
            byte[] hash2 = Tools.CalcHashcode(sym.RawImage);
            // Equal hashes are taken to mean equal images; the length check only guards
            // EqualArrays against arrays of different length.
            return hash1.Length == hash2.Length && Tools.EqualArrays(hash1, hash2);
        }

        /// <summary>
        /// Get or set the raw image
        /// </summary>
        public byte[] RawImage
        {
            get { return _Symbol.RawImage; }
            set 
            {
                _Symbol.RawImage = value;
                // Any change to the raw image clears the key, because MembersEqual skips the raw
                // image comparison whenever a key is present, and a stale key would hide the new
                // image.
                _Symbol.SymbolKey = null;
            }
        }

        /// <summary>
        /// Get the image with current symbol size without alpha and color considerations
        /// </summary>
        public Image Image 
        {
            get 
            {
                return _Symbol.OriginalImage;
            }
        }


        /// <summary>
        /// Get if the symbol is a metafile symbol.
        /// </summary>
		public bool IsMetafile
        {
            get 
            {
                // OriginalImage is disposed after the type check, so each call is taken to build a
                // new image; the same holds for callers of the Image property.
                using (Image img = _Symbol.OriginalImage)
                {
                    return(img is Metafile);
                }
            }
        }

        /// <summary>
        /// Get or set the active color of the symbol.
        /// </summary>
        [XmlIgnore()]
        public Color ActiveColor
        {
            get 
            {
                // VariableColor is returned only when both flags are set; in every other case the
                // plain Color is the active one.
                if(UsesVariableColor) 
                {
                    if(UsesOriginalColor) 
                    {
                        return VariableColor;
                    }
                    else
                    {
                        return Color;
                    }
                }
                else 
                {
                    return Color;
                }
            }
            // Setting the active colour forces the plain Color to be used: with UsesOriginalColor
            // false and UsesVariableColor true, the getter returns Color.
            set
            {
                // disable original color usage and enable variable color usage
                UsesOriginalColor = false;
                UsesVariableColor = true;
                this.Color = value;
            }
        }

        /// <summary>
        /// Indicates whether this symbol uses the original color of the symbol or not.
        /// </summary>
        public bool UsesOriginalColor 
        {
            get 
            {
                return _Symbol.UsesOriginalColor;
            }
            set 
            {
                _Symbol.UsesOriginalColor = value;
            }
        }
        /// <summary>
        /// Indicates whether the color of this symbol is variable or not.
        /// </summary>
        public bool UsesVariableColor 
        {
            get 
            {
                return _Symbol.UsesVariableColor;
            }
            set 
            {
                _Symbol.UsesVariableColor = value;
            }
        }

        /// <summary>
        /// Get or set the color which is used for drawing when MyMetafile is true.
        /// </summary>
        [XmlIgnore()]
        public Color Color 
        {
            get 
            { 
                return _Symbol.Color;
            }
            set 
            {
                _Symbol.Color = value;
            }
        }
        /// <summary>
        /// Get or set the web color which is used for drawing when MyMetafile is true.
        /// </summary>
        [XmlElement("Color")]        
        public string ColorHtml 
        {
			get {return ColorTranslator.ToHtml(_Symbol.Color);}
			set {_Symbol.Color = ColorTranslator.FromHtml(value);}
        }

        /// <summary>
        /// Get or set the variable color.
        /// Used when symbol is not a metafile.
        /// </summary>
        [XmlIgnore()]
        public Color VariableColor 
        {
            get 
            { 
                return _Symbol.VariableColor;
            }
            set 
            {                
                _Symbol.VariableColor = value;
            }
        }
        /// <summary>
        /// Get or set the variable web color.
        /// Used when symbol is not a metafile.
        /// </summary>
        [XmlElement("VariableColor")]        
        public string VariableColorHtml
        {
            get {return ColorTranslator.ToHtml(_Symbol.VariableColor);}
            set {_Symbol.VariableColor = ColorTranslator.FromHtml(value);}
        }

        /// <summary>
        /// Get or set the color of the background that should be treated as transparent (default : Color.White).
        /// </summary>
        [XmlIgnore()]
        public Color TransparentColor 
        {
            get
            {
                return _Symbol.TransparentColor;
            }
            set
            {
                _Symbol.TransparentColor = value;
            }
        }
        /// <summary>
        /// Get or set the HTML color of the background that should be treated as transparent (default : Color.White).
        /// </summary>
        [XmlElement("TransparentColor")]        
        public string TransparentColorHtml 
        {
			get {return ColorTranslator.ToHtml(_Symbol.TransparentColor);}
			set {_Symbol.TransparentColor = ColorTranslator.FromHtml(value);}
        }

        /// <summary>
        /// Specifies the alpha coefficient that can be used for drawing this symbol.
        /// Allowed values are 0 (invisible) to 100 (completely opaque).
        /// </summary>
        public byte Alpha 
        {
            get { return _Symbol.Alpha; }
            set { _Symbol.Alpha = value; }
        }
        /// <summary>
        /// Determines the relative size factor of the symbol (that is the factor which is used for calculating the symbol's size).
        /// </summary>
        public float Size 
        {
            get { return _Symbol.Size; }
            set { _Symbol.Size = value; }
        }
        /// <summary>
        /// Determines a HotSpot of the symbol. Hotspot is a point that is used for positioning the symbol.
        /// To define your own point, the one that is relative to the symbol size. 
        /// Use PointF(0.5f, 0.5f) if you want a point in the upper left corner of the symbol.
        /// </summary>
        public PointF HotSpot 
        {
            get { return _Symbol.HotSpot; }
            set { _Symbol.HotSpot = value; }
        }

		/// <summary>
		/// Draws the symbol to the specified object.g
		/// </summary>
		/// <param name="g">Graphics object</param>
		/// <param name="DrawHotspot">Enables/disables drawing of the symbol hotspot</param>
		public void DrawTo(Graphics g, bool DrawHotspot, PreviewBackground pb, bool antialias) 
        {
            // AttributePreview.Background is static, so the chosen background stays in effect for
            // later previews until it is set again.
            AttributePreview.Background = ApiTools.ToShared(pb);
            AttributePreview.RenderSymbol(_Symbol, g, DrawHotspot, antialias);
		}
        #region ICloneable Members

        /// <summary>
        /// Creates a copy of the visible color attributes of this symbol.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            RgSymbol sym = new RgSymbol();
            // This copies only the reference to the description, so it depends on whether
            // SymbolDescription is a value type; if it is, the copy is independent.
            sym._Symbol = _Symbol;
            return sym;
        }

        #endregion
        /// <summary>
        /// Returns a clone of this object.
        /// </summary>
        /// <returns></returns>
        public RgSymbol DeepClone() 
        {
            RgSymbol clone = new RgSymbol();
            // This is the same shallow assignment as Clone, so DeepClone copies no more than Clone
            // does.
            clone._Symbol = _Symbol;
            return clone;
        }

        public override bool Equals(object obj)
        {
            return obj is RgSymbol ? MembersEqual((RgSymbol)obj) : false;
        }
        /// <summary>
        /// Compare members wise
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool MembersEqual(RgSymbol other) 
        {
            if(other == null)
                return false;
            SymbolDescription sd1 = this.InternalSymbol;
            SymbolDescription sd2 = other.InternalSymbol;
            
            // Symbols match only if both have no key or both have equal keys; a key on one side
            // alone always means unequal.
            if(sd1.SymbolKey == null) 
            {
                if(sd2.SymbolKey != null) 
                    return false;
            }
            else
            {
                if (sd2.SymbolKey == null || !sd1.SymbolKey.Equals(sd2.SymbolKey)) 
                    return false;
            }
            
            // The raw image is compared byte by byte only for symbols without a key; for keyed
            // symbols the key is taken to stand for the image.
            if(sd1.SymbolKey == null) 
            {
                if(sd1.RawImage == null) 
                {
                    if(sd2.RawImage != null) 
                        return false;
                }
                else
                {
                    if(sd2.RawImage == null || !Tools.EqualArrays(sd1.RawImage, sd2.RawImage)) 
                        return false;
                }
            }

            // ActiveColor is compared rather than Color, so two symbols with different stored
            // colours still match when the colour that is actually used is the same.
            if(sd1.HotSpot != sd2.HotSpot ||
                ActiveColor != other.ActiveColor ||
                sd1.TransparentColor != sd2.TransparentColor ||
                sd1.Alpha != sd2.Alpha ||
                sd1.Size != sd2.Size ||
                sd1.MinSize != sd2.MinSize ||
                sd1.MaxSize != sd2.MaxSize) 
            {
                return false;
            }

            return true;
        }

		#region Read and Write to XML

		/// <summary>
		/// Writes the symbol definition to the specified text file. No formated xml output.
		/// </summary>		
		/// <param name="writer">Output file.</param>
		/// <returns>True, if symbol could be written to xml</returns>
		public bool WriteToXml(System.Xml.XmlWriter writer)
		{
			try
			{
				// Each byte is written as two upper-case hex digits, for example 0x0A becomes
				// "0A", so the text is twice the byte count and string2raw can read it back.
				byte[] value = RawImage;
				StringBuilder s = new StringBuilder();
				for(int i=0; i<value.Length; i++) 
				{
					s.Append(value[i].ToString("X2"));
				}

                string raw = s.ToString();
                writer.WriteStartElement("Symbol");
                // Numbers are written with the invariant culture so that a decimal comma never
                // appears; ReadFromXml parses them the same way.
                writer.WriteAttributeString("alpha", Alpha.ToString());
                writer.WriteAttributeString("size", Size.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("usesoriginalcolor", UsesOriginalColor.ToString());
                writer.WriteAttributeString("usesvariablecolor", UsesVariableColor.ToString());
                writer.WriteStartElement("Color"); 
                writer.WriteAttributeString("a", Color.A.ToString(CultureInfo.InvariantCulture)); 
                writer.WriteAttributeString("r", Color.R.ToString(CultureInfo.InvariantCulture)); 
                writer.WriteAttributeString("g", Color.G.ToString(CultureInfo.InvariantCulture)); 
                writer.WriteAttributeString("b", Color.B.ToString(CultureInfo.InvariantCulture)); 
                writer.WriteEndElement(); 
                writer.WriteStartElement("Hotspot"); 
                writer.WriteAttributeString("x", HotSpot.X.ToString(CultureInfo.InvariantCulture)); 
                writer.WriteAttributeString("y", HotSpot.Y.ToString(CultureInfo.InvariantCulture)); 
                writer.WriteEndElement(); 
                writer.WriteStartElement("Rawimage"); 
                writer.WriteString(raw); 
                writer.WriteEndElement(); 
                writer.WriteStartElement("Transparentcolor"); 
                writer.WriteAttributeString("a", TransparentColor.A.ToString(CultureInfo.InvariantCulture)); 
                writer.WriteAttributeString("r", TransparentColor.R.ToString(CultureInfo.InvariantCulture)); 
                writer.WriteAttributeString("g", TransparentColor.G.ToString(CultureInfo.InvariantCulture)); 
                writer.WriteAttributeString("b", TransparentColor.B.ToString(CultureInfo.InvariantCulture)); 
                writer.WriteEndElement(); 
                writer.WriteStartElement("Variablecolor"); 
                writer.WriteAttributeString("a", VariableColor.A.ToString(CultureInfo.InvariantCulture)); 
                writer.WriteAttributeString("r", VariableColor.R.ToString(CultureInfo.InvariantCulture)); 
                writer.WriteAttributeString("g", VariableColor.G.ToString(CultureInfo.InvariantCulture)); 
                writer.WriteAttributeString("b", VariableColor.B.ToString(CultureInfo.InvariantCulture)); 
                writer.WriteEndElement(); 
                writer.WriteEndElement();

				return true;
			}
			catch 
			{
				return false;
			}          
		}


		/// <summary>
		/// Reads a symbol from XML file.
		/// </summary>
		/// <param name="reader">Input file.</param>
		/// <returns>True, if symbol could be readed from xml</returns>
		public bool ReadFromXml(System.Xml.XmlReader reader)
		{
			try
			{
				while (reader.Read())
				{
                    if(reader.NodeType == System.Xml.XmlNodeType.Element || reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                    {
                        // The closing Symbol tag ends a successful read. If the input ends without
                        // that tag, the method returns false even though some properties have
                        // already been set.
                        if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "SYMBOL" && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                            return true;
                        else if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "SYMBOL")
                        {
                            // Alpha is parsed as an int and then cast to byte, so a value above
                            // 255 wraps around (for example 300 becomes 44) instead of failing.
                            Alpha = (byte)int.Parse(reader.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                            Size = float.Parse(reader.GetAttribute("size"), CultureInfo.InvariantCulture);
                            // This match is exact and case-sensitive against bool.ToString output,
                            // so "true" is read as false. A missing attribute throws and the read
                            // returns false.
                            UsesOriginalColor = 
                                reader.GetAttribute("usesoriginalcolor").Equals("True");
                            UsesVariableColor = 
                                reader.GetAttribute("usesvariablecolor").Equals("True");
                        }
                        else if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "COLOR" && reader.IsStartElement())
                        {
                            int a = int.Parse(reader.GetAttribute("a"), CultureInfo.InvariantCulture);
                            int r = int.Parse(reader.GetAttribute("r"), CultureInfo.InvariantCulture);
                            int g = int.Parse(reader.GetAttribute("g"), CultureInfo.InvariantCulture);
                            int b = int.Parse(reader.GetAttribute("b"), CultureInfo.InvariantCulture);
                            Color = Color.FromArgb(a, r, g, b);
                        }
                        else if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "TRANSPARENTCOLOR" && reader.IsStartElement())
                        {
                            int a = int.Parse(reader.GetAttribute("a"), CultureInfo.InvariantCulture);
                            int r = int.Parse(reader.GetAttribute("r"), CultureInfo.InvariantCulture);
                            int g = int.Parse(reader.GetAttribute("g"), CultureInfo.InvariantCulture);
                            int b = int.Parse(reader.GetAttribute("b"), CultureInfo.InvariantCulture);
                            TransparentColor = Color.FromArgb(a, r, g, b);
                        }
                        else if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "VARIABLECOLOR" && reader.IsStartElement())
                        {
                            int a = int.Parse(reader.GetAttribute("a"), CultureInfo.InvariantCulture);
                            int r = int.Parse(reader.GetAttribute("r"), CultureInfo.InvariantCulture);
                            int g = int.Parse(reader.GetAttribute("g"), CultureInfo.InvariantCulture);
                            int b = int.Parse(reader.GetAttribute("b"), CultureInfo.InvariantCulture);
                            VariableColor = Color.FromArgb(a, r, g, b);
                        }
                        else if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "RAWIMAGE" && reader.IsStartElement())
                        {
                            // ReadString consumes the text content, so the loop goes on after the
                            // Rawimage element.
                            RawImage = string2raw(reader.ReadString());                            
                        }
                        else if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "HOTSPOT" && reader.IsStartElement())
                        {
                            PointF p = new PointF(float.Parse(reader.GetAttribute("x"), CultureInfo.InvariantCulture), 
                                                  float.Parse(reader.GetAttribute("y"), CultureInfo.InvariantCulture));
                            HotSpot = p;
                        }
                    } 
				}
				return false;
			}
			catch 
			{
				return false;
			}
		}

		/// <summary>
		/// Reads a symbol from xml file.
		/// </summary>
		/// <param name="reader">reader</param>
		/// <returns>symbol</returns>
		public static RgSymbol CreateFromXml(System.Xml.XmlReader reader)
		{
			RgSymbol sym = new RgSymbol();			
			if (!sym.ReadFromXml(reader))
				return null;				
			else
				return sym;
		}

		#endregion

        /// <summary>
        /// Get the internal symbol. Should not be used by API users.
        /// </summary>
        /// <returns>Internal symbol or null in error case.</returns>      
        public SymbolDescription InternalSymbol
        {
            get { return _Symbol; }
        }


        #region internal stuff
        internal RgSymbol(ref SymbolDescription sym) 
        {
            _Symbol = sym;
        }

        internal RgSymbol(Project Project, ref SymbolDescription sym) 
        {            
            _Symbol = sym;
            // Only bound symbols are loaded from the project; without a project the description is
            // used as given.
            if ( _Symbol.IsBound && Project != null)
            {
                    Project.InternalProject.LoadSymbol(ref _Symbol);
            }
        }

        internal SizeFixationType Fixation
        {
            get { return _Symbol.Fixation; }
            set { _Symbol.Fixation = value; }
        }


        private static string raw2string(byte[] raw) 
        {
            StringBuilder s = new StringBuilder();
            for(int i=0; i<raw.Length; i++) 
            {
                s.Append(raw[i].ToString("X2"));
            }
            return s.ToString();
        }
        private static byte[] string2raw(string symbolstring) 
        {
            // Expects an even number of upper-case hex digits. An odd length throws at i+1, which
            // the catch in ReadFromXml turns into false. Any other character, including lower
            // case, adds 0 for that digit. For example "1F" gives 1<<4 | 15 = 31.
            byte[] value = new byte[symbolstring.Length/2];
            for(int i=0; i<symbolstring.Length; i+=2) 
            {
                switch(symbolstring[i]) 
                {
                    case '0' : case '1' : case '2' : case '3' : case '4' : 
                    case '5' : case '6' : case '7' : case '8' : case '9' : 
                            value[i/2] = (byte)(symbolstring[i] - 48); break;
                    case 'A' : case 'B' : case 'C' : case 'D' : case 'E' : case 'F' : 
                            value[i/2] = (byte)(symbolstring[i] - 65 + 10); break;
                    default :
                        break;
                }
                // The first digit is moved to the high nibble before the second digit is added
                // with OR.
                value[i/2] <<= 4;
                switch(symbolstring[i+1]) 
                {
                    case '0' : case '1' : case '2' : case '3' : case '4' : 
                    case '5' : case '6' : case '7' : case '8' : case '9' : 
                        value[i/2] |= (byte)(symbolstring[i+1] - 48); break;
                    case 'A' : case 'B' : case 'C' : case 'D' : case 'E' : case 'F' : 
                        value[i/2] |= (byte)(symbolstring[i+1] - 65 + 10); break;
                    default :
                        break;
                }
            }

            return value;
        }

        private SymbolDescription _Symbol;
        #endregion internal 
    }
}
