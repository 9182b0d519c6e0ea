/*
 * Wraps a BrushDescription as a public brush: every property reads or writes the one held
 * description, and Type and GradientType convert between API and shared enums through ApiTools.
 * Equality and hashing both defer to that description. WriteToXml emits one element chosen by Type
 * (Color, Gradient, Pattern or Texture). ReadFromXml scans a reader forward to the first such
 * element and fills the brush from it, so the two form a round trip. CreateFromXml starts from a
 * default brush and returns it only when reading succeeds, and DrawTo passes the description to
 * AttributePreview for rendering.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Xml.Serialization;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// Brush.
	/// </summary>
	[Serializable()]
	public class RgBrush : ICloneable
	{
        /// <summary>
        /// Sole state of the brush; each property getter and setter goes through this description
        /// rather than through fields of its own.
        /// </summary>
        private BrushDescription _InternalBrush;

		/// <summary>
		/// Creates a default brush.
		/// </summary>
		public RgBrush()
		{
            // Starts from the shared default, so fields that a caller or ReadFromXml never sets
            // keep their default values.
            _InternalBrush = BrushDescription.CreateDefault();			
		}

        public RgBrush(RgBrush brush) 
        {
            // Clone and DeepClone both come through here, so they give the same result. A null
            // brush throws NullReferenceException on this line.
            _InternalBrush = brush.InternalBrush;           
        }

		/// <summary>
		/// Creates a new solid brush instance with the specified color.
		/// </summary>
		/// <param name="color">Color</param>
		public RgBrush(System.Drawing.Color color)
		{
            // Only Type and ForeColor are overridden below. BackColor, gradient and texture
            // settings keep the defaults from CreateDefault.
            _InternalBrush = BrushDescription.CreateDefault();            
			Type = RegioBrushType.Solid;
			ForeColor = color;
		}
        

        public override int GetHashCode()
        {
            // Hashes the description, so it agrees with Equals, which also compares descriptions.
            return _InternalBrush.GetHashCode();
        }

        /// <summary>
        /// Compares members
        /// </summary>
        /// <param name="b">brush to compare with</param>
        /// <returns></returns>
        public bool MembersEqual(RgBrush b) 
        {
            // A null argument gives false. Otherwise the result is whatever the == operator yields
            // for two BrushDescription values, which is a different path from the Equals call that
            // Equals(object) uses.
            return b == null ? false : this.InternalBrush == b.InternalBrush;
        }


        /// <summary>
        /// Compares members with obj's members.
        /// </summary>
        /// <param name="obj">the other object or brush</param>
        /// <returns>true if both objects are equal, otherwise false</returns>
        public override bool Equals(object obj)
        {
            // The is test is false for null and for any other type, so both give false without
            // reaching the description.
            return obj is RgBrush ? InternalBrush.Equals(((RgBrush)obj).InternalBrush) : false;          
        }


		/// <summary>
		/// Get or set the type of brush (solid, gradient ...).
		/// </summary>
        public RegioBrushType Type
        {
            // The description stores the shared enum; ToApi maps it to RegioBrushType on read and
            // ToShared maps it back on write.
            get {return ApiTools.ToApi(_InternalBrush.Type);}
            set {_InternalBrush.Type = ApiTools.ToShared(value);}
        }

        /// <summary>
        /// Gets or sets the internal texture ID
        /// </summary>
        public int InternalTextureID
        {
            // Same backing value as TextureIndex, so setting either property changes both.
            get { return _InternalBrush.InternalTextureID; }
            set { _InternalBrush.InternalTextureID = value; }
        }


				/// <summary>
		/// Gets or sets the textrure style.
		/// </summary>
		public System.UInt64 TextureStyle
		{
            // Written and read as the TextureStyle attribute of a Pattern element in the XML
            // methods.
            get {return _InternalBrush.TextureStyle;}
            set {_InternalBrush.TextureStyle = value;}
		}

		/// <summary>
		/// Get or set the foreground color of the brush. 
		/// This color can be used for solid, gradient, pattern and image fillings.
		/// </summary>
		public System.Drawing.Color ForeColor
		{
            // Fill colour for Solid, start colour for Gradient and foreground for Pattern in the
            // XML format.
            get {return _InternalBrush.Foreground;}
            set {_InternalBrush.Foreground = value;}
		}
		
		/// <summary>
		/// Get or set a background color for the brush. 
		/// This color can be used for gradient und pattern based fillings.
		/// </summary>
		public System.Drawing.Color BackColor
		{
            // End colour for Gradient and background for Pattern; the Solid and Texture XML forms
            // do not store it.
            get {return _InternalBrush.Background;}
            set {_InternalBrush.Background = value;}
		}
        
		/// <summary>
		/// Get or set the type of the gradient.
		/// </summary>
		public RegioBrushGradientType GradientType
		{
            // Converted through ApiTools in both directions. Its enum name is written to XML and
            // parsed back with Enum.Parse.
            get {return ApiTools.ToApi(_InternalBrush.GradientType);}
            set {_InternalBrush.GradientType = ApiTools.ToShared(value);}
		}

		/// <summary>
		/// Get or set the angle for the linear gradient mode.
		/// </summary>
		public float GradientAngle
		{
            // Only stored in XML when GradientType is Linear or LinearOut; for other gradient
            // types the value is neither written nor read.
            get {return _InternalBrush.GradientAngle;}
            set {_InternalBrush.GradientAngle = value;}
		}

        /// <summary>
        /// Gets or sets the byte representation of the brush bitmap.
        /// </summary>
        public byte[] BitPattern {
            // Not part of the XML format, so it does not survive a WriteToXml and ReadFromXml
            // round trip.
            get {return _InternalBrush.BitPattern;}
            set {_InternalBrush.BitPattern = value;}
        }

		/// <summary>
		/// Gets or sets the index of a texture used for the fill.
		/// </summary>
		public int TextureIndex 
		{
            // Reads and writes InternalTextureID, which is the same value as the InternalTextureID
            // property.
            get {return _InternalBrush.InternalTextureID;}
            set {_InternalBrush.InternalTextureID = value;}
		}
        #region ICloneable Members

        public object Clone() 
        {	
            // Delegates to the copy constructor, exactly as DeepClone does.
            return new RgBrush(this);
        }

        /// <summary>
        /// Creates a clone of this object
        /// </summary>
        /// <returns>Clone</returns>
        public RgBrush DeepClone() 
        {	
            // Same construction as Clone, only with a typed return value.
            return new RgBrush(this);
        }

        #endregion

		/// <summary>
		/// Draws the brush to the specified object.g
		/// </summary>
		/// <param name="g">Graphics object</param>		
		public void DrawTo(Graphics g, PreviewBackground pb) 
        {
            // Takes the current description as it stands; nothing is changed before rendering.
            BrushDescription bd = this._InternalBrush;
            // The background is assigned before RenderBrush so that it is in place when the brush
            // is drawn.
            AttributePreview.Background = ApiTools.ToShared(pb);
            AttributePreview.RenderBrush(bd, g);
        }


        /// <summary>
        /// Get the internal brush description. Should not be used by API users.
        /// </summary>
        /// <returns>Internal brush description.</returns>        
        public Shared.BrushDescription InternalBrush
        {
            // Exposes the description itself, which Equals, MembersEqual and GetHashCode compare.
            get { return _InternalBrush; }
        }

        #region Read and Write to XML

		/// <summary>
		/// Writes the brush definition to the specified text file. No formated xml output.
		/// </summary>		
		/// <param name="writer">Output file.</param>
		/// <returns>True, if brush could be written to xml</returns>
		public bool WriteToXml(System.Xml.XmlWriter writer)
		{
			// Any exception from the writer or from formatting is caught and reported as false.
			// Elements already written stay in the writer's output.
			try
			{

				// Type values with no case below write nothing and still return true.
				switch(Type) 
				{
					// A solid red brush, for example, is written as a Color element with r=255,
					// g=0, b=0 and alpha=255. ReadFromXml rebuilds it with Color.FromArgb(255,
					// 255, 0, 0).
					case RegioBrushType.Solid:
                        writer.WriteStartElement("Color"); 
                        // InvariantCulture keeps the numbers free of culture-specific formatting
                        // so that the InvariantCulture parsing in ReadFromXml accepts them.
                        writer.WriteAttributeString("r", ForeColor.R.ToString(CultureInfo.InvariantCulture)); 
                        writer.WriteAttributeString("g", ForeColor.G.ToString(CultureInfo.InvariantCulture)); 
                        writer.WriteAttributeString("b", ForeColor.B.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("alpha", ForeColor.A.ToString(CultureInfo.InvariantCulture)); 
                        writer.WriteEndElement();
						break;

					// Writes a Gradient element holding a StartColor child taken from ForeColor
					// and an EndColor child taken from BackColor. ReadFromXml relies on the
					// closing Gradient tag to finish.
					case RegioBrushType.Gradient:
                        writer.WriteStartElement("Gradient"); 
                        // Writes the enum name, which ReadFromXml passes to Enum.Parse, so
                        // renaming an enum member breaks files that were already written.
                        writer.WriteAttributeString("style", GradientType.ToString());
                        if(GradientType == RegioBrushGradientType.Linear || GradientType==RegioBrushGradientType.LinearOut)
                        {
                            // This condition is repeated in ReadFromXml; both places must change
                            // together or the linearangle attribute will be missing on read.
                            writer.WriteAttributeString("linearangle", GradientAngle.ToString(CultureInfo.InvariantCulture));
                        }
                        writer.WriteStartElement("StartColor"); 
                        writer.WriteAttributeString("alpha", ForeColor.A.ToString(CultureInfo.InvariantCulture)); 
                        writer.WriteAttributeString("r", ForeColor.R.ToString(CultureInfo.InvariantCulture)); 
                        writer.WriteAttributeString("g", ForeColor.G.ToString(CultureInfo.InvariantCulture)); 
                        writer.WriteAttributeString("b", ForeColor.B.ToString(CultureInfo.InvariantCulture)); 
                        writer.WriteEndElement(); 
                        writer.WriteStartElement("EndColor"); 
                        writer.WriteAttributeString("alpha", BackColor.A.ToString(CultureInfo.InvariantCulture)); 
                        writer.WriteAttributeString("r", BackColor.R.ToString(CultureInfo.InvariantCulture)); 
                        writer.WriteAttributeString("g", BackColor.G.ToString(CultureInfo.InvariantCulture)); 
                        writer.WriteAttributeString("b", BackColor.B.ToString(CultureInfo.InvariantCulture)); 
                        writer.WriteEndElement(); 					
                        // Closes the Gradient element opened above. Its end tag is the node that
                        // makes ReadFromXml return true for gradients.
                        writer.WriteEndElement();
                        break;

					// Writes a Pattern element with a ForeColor child and a BackColor child. The
					// end tag of the outer element is where ReadFromXml stops.
					case RegioBrushType.Pattern:
                        writer.WriteStartElement("Pattern"); 
                        // The 64-bit style is written as a decimal number, and ReadFromXml reads
                        // it back with ulong.Parse.
                        writer.WriteAttributeString("TextureStyle", TextureStyle.ToString(CultureInfo.InvariantCulture)); 
                        writer.WriteStartElement("ForeColor"); 
                        writer.WriteAttributeString("alpha", ForeColor.A.ToString(CultureInfo.InvariantCulture)); 
                        writer.WriteAttributeString("r", ForeColor.R.ToString(CultureInfo.InvariantCulture)); 
                        writer.WriteAttributeString("g", ForeColor.G.ToString(CultureInfo.InvariantCulture)); 
                        writer.WriteAttributeString("b", ForeColor.B.ToString(CultureInfo.InvariantCulture)); 
                        writer.WriteEndElement(); 
                        writer.WriteStartElement("BackColor"); 
                        writer.WriteAttributeString("alpha", BackColor.A.ToString(CultureInfo.InvariantCulture)); 
                        writer.WriteAttributeString("r", BackColor.R.ToString(CultureInfo.InvariantCulture)); 
                        writer.WriteAttributeString("g", BackColor.G.ToString(CultureInfo.InvariantCulture)); 
                        writer.WriteAttributeString("b", BackColor.B.ToString(CultureInfo.InvariantCulture)); 
                        writer.WriteEndElement(); 					
                        writer.WriteEndElement();
						break;

                    // Only the texture ID is stored; colours and BitPattern are left out of this
                    // element.
                    case RegioBrushType.Texture:
                        writer.WriteStartElement("Texture");
                        writer.WriteAttributeString("internalid", InternalTextureID.ToString(CultureInfo.InvariantCulture));
                        writer.WriteEndElement();
                        break;
				}

                // Reached for every Type, including values that wrote nothing.
                return true;

			}
			catch
			{
				return false;
			}
		}


		/// <summary>
		/// Reads a Brush from XML file.
		/// </summary>
		/// <param name="reader">Input file.</param>
		/// <returns>True, if Brush could be readed from xml</returns>
		public bool ReadFromXml(System.Xml.XmlReader reader)
		{
			try
			{   
                // Skips any nodes before the first recognised element. Element names match without
                // regard to case because they are upper-cased with InvariantCulture.
                while (reader.Read())
				{
					if(reader.NodeType == System.Xml.XmlNodeType.Element)
					{
						// Properties are set as parsing goes on, so a failure partway leaves this
						// brush partly changed even though the method returns false.
						if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "COLOR" && reader.IsStartElement())
						{
							Type = RegioBrushType.Solid;
                            // A missing attribute makes GetAttribute return null and int.Parse
                            // throw. A component outside 0 to 255 makes Color.FromArgb throw.
                            // Either way the catch returns false.
                            int a = int.Parse(reader.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                            int r = int.Parse(reader.GetAttribute("r"), CultureInfo.InvariantCulture);
                            int g = int.Parse(reader.GetAttribute("g"), CultureInfo.InvariantCulture);
                            int b = int.Parse(reader.GetAttribute("b"), CultureInfo.InvariantCulture);
                            ForeColor = Color.FromArgb(a, r, g, b);  
                            // Solid brushes have no end element to wait for, so the method returns
                            // as soon as the Color start tag has been read.
                            return true;                          
                        }
						// The inner loop below consumes nodes up to the closing Gradient tag. If
						// the input ends first, the outer loop's Read fails and the method returns
						// false.
						if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "GRADIENT" && reader.IsStartElement())
						{
							Type = RegioBrushType.Gradient;
                            // Enum.Parse is case-sensitive here and throws on an unknown or
                            // missing style, which makes the method return false.
                            GradientType = (RegioBrushGradientType)Enum.Parse(typeof(RegioBrushGradientType), reader.GetAttribute("style"));
						    if(GradientType == RegioBrushGradientType.Linear || GradientType == RegioBrushGradientType.LinearOut)
                            {
                                GradientAngle = Single.Parse(reader.GetAttribute("linearangle"), CultureInfo.InvariantCulture);
                            }
                            while (reader.Read())
                            {
                                // End elements pass this test as well so that the closing Gradient
                                // tag can be seen. Child elements with other names are ignored.
                                if(reader.NodeType == System.Xml.XmlNodeType.Element || reader.NodeType==System.Xml.XmlNodeType.EndElement)
                                {
                                    if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "STARTCOLOR" && reader.IsStartElement())
                                    {
                                        int a = int.Parse(reader.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                                        int r = int.Parse(reader.GetAttribute("r"), CultureInfo.InvariantCulture);
                                        int g = int.Parse(reader.GetAttribute("g"), CultureInfo.InvariantCulture);
                                        int b = int.Parse(reader.GetAttribute("b"), CultureInfo.InvariantCulture);
                                        // StartColor maps to ForeColor, mirroring WriteToXml.
                                        ForeColor = Color.FromArgb(a, r, g, b);
                                    }
                                    else if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "ENDCOLOR" && reader.IsStartElement())
                                    {
                                        int a = int.Parse(reader.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                                        int r = int.Parse(reader.GetAttribute("r"), CultureInfo.InvariantCulture);
                                        int g = int.Parse(reader.GetAttribute("g"), CultureInfo.InvariantCulture);
                                        int b = int.Parse(reader.GetAttribute("b"), CultureInfo.InvariantCulture);
                                        // EndColor maps to BackColor.
                                        BackColor = Color.FromArgb(a, r, g, b);
                                    }
                                    else if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "GRADIENT" && !reader.IsStartElement())
                                    {
                                        // An end tag gives false from IsStartElement, which is how
                                        // this branch tells the closing Gradient tag from the
                                        // opening one.
                                        return true;
                                    }
                                }
                            }
                        }
                        else if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "PATTERN" && reader.IsStartElement())
						{
							// Works like the gradient branch, with FORECOLOR and BACKCOLOR
							// children and the closing Pattern tag as the stop point.
							Type = RegioBrushType.Pattern;
                            TextureStyle = ulong.Parse(reader.GetAttribute("TextureStyle"), CultureInfo.InvariantCulture);
                            while (reader.Read())
                            {
                                if(reader.NodeType == System.Xml.XmlNodeType.Element || reader.NodeType==System.Xml.XmlNodeType.EndElement)
                                {
                                    if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "FORECOLOR" && reader.IsStartElement())
                                    {
                                        int a = int.Parse(reader.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                                        int r = int.Parse(reader.GetAttribute("r"), CultureInfo.InvariantCulture);
                                        int g = int.Parse(reader.GetAttribute("g"), CultureInfo.InvariantCulture);
                                        int b = int.Parse(reader.GetAttribute("b"), CultureInfo.InvariantCulture);
                                        ForeColor = Color.FromArgb(a, r, g, b);
                                    }
                                    else if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "BACKCOLOR" && reader.IsStartElement())
                                    {
                                        int a = int.Parse(reader.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                                        int r = int.Parse(reader.GetAttribute("r"), CultureInfo.InvariantCulture);
                                        int g = int.Parse(reader.GetAttribute("g"), CultureInfo.InvariantCulture);
                                        int b = int.Parse(reader.GetAttribute("b"), CultureInfo.InvariantCulture);
                                        BackColor = Color.FromArgb(a, r, g, b);
                                    }
                                    else if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "PATTERN" && !reader.IsStartElement())
                                    {
                                        // Only a closing Pattern tag makes the pattern read
                                        // succeed.
                                        return true;
                                    }
                                }
                            }
                        }
                        else if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "TEXTURE")
                        {
                            Type = RegioBrushType.Texture;
                            InternalTextureID = int.Parse(reader.GetAttribute("internalid"), CultureInfo.InvariantCulture);
                            // Texture is written as an empty element, so the method returns right
                            // after reading its attribute.
                            return true;
                        }
					}
				}

                // Reached when the input ends without any recognised element, or inside a gradient
                // or pattern before its closing tag.
                return false;
			}
			catch
			{
                return false;
			}
		}

		/// <summary>
		/// Reads a brush from XML file.
		/// </summary>
		/// <param name="reader">Input file.</param>
		/// <returns>The brush, or null if it could not be read from xml</returns>
		public static RgBrush CreateFromXml(System.Xml.XmlReader reader)
		{
			// Starts from a default brush so that fields the XML does not cover hold defaults, and
			// a failed read discards the partly filled brush.
			RgBrush b = new RgBrush();			
			if (!b.ReadFromXml(reader))
				return null;				
			else
				return b;
		}

		#endregion

        #region internal stuff

        internal RgBrush(BrushDescription bd) 
        {
            // Wraps the given description as it is, without applying CreateDefault.
            _InternalBrush = bd;
        }

        #endregion internal stuff
    }
}
