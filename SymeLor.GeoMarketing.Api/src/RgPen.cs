namespace SymeLor.GeoMarketing.Api
{
	using System;
	using System.Globalization;
	using SymeLor.GeoMarketing.Shared;

	/// <summary>
	/// RgPen describe the appearance of the boundaries of regions. The pen is not used in the maps for rendering
	/// grids, charts or pies.
	/// </summary>
	[Serializable]
	public class RgPen: System.ICloneable
	{
		/// <summary>This is the implementation of the API object RgPen.</summary>
		private PenDescription _InternalPen;
		/// <summary>An array of 3 RgPenPart that contains information about the different parts of the pen.</summary>
		private RgPenPart[] _Parts;
		/// <summary>The StartArrow interface.</summary>
		private RgArrow _StartArrow;
		/// <summary>The EndArrow interface.</summary>
		private RgArrow _EndArrow;

		/// <summary>Constructor.</summary>
		public RgPen()
		{
			Init(PenDescription.CreateDefault());
		}

		/// <summary>Copy constructor. The underlying data is shared, but changes are only done to local references
		/// making the RPenRegion instances independent.</summary>
		public RgPen(RgPen p)
		{
			// A null p throws here.
			this.Init(p.InternalPen);
		}

		/// <summary>Constructor. Creates a default pen with a specified foreground color (line color)</summary>
		public RgPen(System.Drawing.Color color)
		{
			this.Init(PenDescription.CreateDefault());
			// Only the fore colour of part 0 is set. Parts 1 and 2 keep their defaults, unlike
			// with the Color setter.
			this[0].ForeColor = color;
		}

		/// <summary>Returns a hash code for this object.</summary>
		public override int GetHashCode()
		{
			// Equals and the hash code both come from InternalPen, so pens that are equal hash
			// alike.
			return InternalPen.GetHashCode();
		}

		/// <summary>Indicates if this RgPen instance is equal to the object provided.</summary>
		public override bool Equals(System.Object obj)
		{
			if (obj is RgPen)
				return InternalPen.Equals(((RgPen) obj).InternalPen);
			return false;
		}

		/// <summary>
		/// The underlying GeoDescription object also contains information about the predominant color. Setting this property
		/// resets the parts so that only part 0 is active. If the back color of part 0 is not transparent it is also set to
		/// the color specified.
		/// </summary>
		public System.Drawing.Color Color
		{
			get
			{
				return this[0].ForeColor;
			}
			set
			{
				this[0].ForeColor = value;
				// An alpha of zero marks a back colour that is off. It stays so, and only a
				// visible back colour follows the new colour.
				if (this[0].BackColor.A != 0)
					this[0].BackColor = value;
				// Parts 1 and 2 are cleared to transparent in both colours.
				this[1].ForeColor = System.Drawing.Color.Transparent;
				this[1].BackColor = System.Drawing.Color.Transparent;
				this[2].ForeColor = System.Drawing.Color.Transparent;
				this[2].BackColor = System.Drawing.Color.Transparent;
			}
		}

		/// <summary>Returns the color of the predominant part. If the pen is invisible System.Drawing.Color.Transparent
		/// is returned. This property can also be set in which case the predominant part takes on the new value.</summary>
		public System.Drawing.Color PredominantColor
		{
			get
			{
				return (IsInvisible) ? System.Drawing.Color.Transparent : this[PredominantPart].ForeColor;
			}
			set
			{
				// When the pen is invisible the new value is ignored.
				if (!IsInvisible)
					this[PredominantPart].ForeColor = value;
			}
		}

		/// <summary>Returns the index of the predominant part. The predominant part is the visible part that covers
		/// most of the pen width. If the pen isn't made up of visible parts (i.e.: IsInvisible is true) the
		/// method returns -1.</summary>
		public int PredominantPart
		{
			get
			{
				// This stays -1 when no part is visible.
				int CalculatedPredominantPart = -1;
				float MaxPercentWidth = 0;
				
				if (this[0].IsVisible)
				{
					MaxPercentWidth = this[0].PercentWidth;
					CalculatedPredominantPart = 0;
				}
				if (this[1].IsVisible)
				{
					// A later part replaces the current pick if it is strictly wider than that
					// pick or wider than 50 percent. On equal widths the lower index stays.
					// Example: with all three parts visible and widths 40, 60 and 30, the result
					// is 1.
					if ((this[1].PercentWidth > MaxPercentWidth) || (this[1].PercentWidth > 50f))
					{
						MaxPercentWidth = this[1].PercentWidth;
						CalculatedPredominantPart = 1;
					}
				}
				if (this[2].IsVisible)
				{
					if ((this[2].PercentWidth > MaxPercentWidth) || (this[2].PercentWidth > 50f))
					{
						MaxPercentWidth = this[2].PercentWidth;
						CalculatedPredominantPart = 2;
					}
				}
				return CalculatedPredominantPart;
			}
		}

		/// <summary>
		/// Alterations made directly to PenPart properties are immediately reflected in the RgPen that the
		/// PenPart belongs to. New "instances" of the PenParts can however be placed in the RgPen.
		/// If the index is out of bounds an exception is thrown.
		/// </summary>
		public RgPenPart this [int indexOfPenPart]
		{
			get
			{
				// The valid range follows the length of the description's parts array. -1 or
				// Length throws RegioApplicationException.
				if ((indexOfPenPart > -1) && (indexOfPenPart < _Parts.Length))
					return _Parts[indexOfPenPart];
				throw new RegioApplicationException(ExceptionReason.IndexOutOfRange);
			}
			set
			{
				if ((indexOfPenPart > -1) && (indexOfPenPart < _Parts.Length))
				{
					// PenPart members was value types so we cannot set them directly.
					// _Parts[indexOfPenPart] = value would have made _Parts[indexOfPenPart]
					// point to that new value...
					_InternalPen.Parts[indexOfPenPart] = value.InternalPenPart;
					UpdatePartsArray();
				}
				else
					throw new RegioApplicationException(ExceptionReason.IndexOutOfRange);
			}
		}

		/// <summary>
		/// The polygon pen style defines the orientation of the pen lines when rendering region polygons.
		/// PoligonPenStyleOutside indicates that the pen extends the polygon edges towards to outside.
		/// PolygonPenStyleInside indicates the opposite. And PolygonPenStyleOnEdges indicates that the pen
		/// is centered on the line.
		/// </summary>
		public PolygonPenStyle PolygonPenStyle
		{
			get
			{
				return ApiTools.ToApi(_InternalPen.PolygonPosition);
			}
			set
			{
				_InternalPen.PolygonPosition = ApiTools.ToShared(value);
			}
		}

		/// <summary>Start arrow is only applicable when the map field that contains the region occurs in an
		/// arrow layer.</summary>
		public RgArrow StartArrow
		{
			get
			{
				return _StartArrow;
			}
			set
			{
				// A null value throws here. The getter then returns a newly built wrapper, not the
				// object passed in.
				_InternalPen.StartArrow = value.InternalArrow;
				UpdateArrow("START_ARROW");
			}
		}

		/// <summary>End arrow is only applicable when the map field that contains the region occurs in an
		/// arrow layer.</summary>
		public RgArrow EndArrow
		{
			get
			{
				return _EndArrow;
			}
			set
			{
				// A null value throws here. The getter then returns a newly built wrapper, not the
				// object passed in.
				_InternalPen.EndArrow = value.InternalArrow;
				UpdateArrow("END_ARROW");
			}
		}

		/// <summary>Corresponds to the GeoDescription member with the same name.</summary>
		public bool IsInvisible
		{
			get
			{
				return _InternalPen.IsInvisible;
			}
		}

		/// <summary>Draws an example line using the pen provided.</summary>
		public void DrawTo(System.Drawing.Graphics g, System.Drawing.Point[] points, PreviewBackground pb)
		{
			PenDescription pen = _InternalPen;
			// The preview size is converted from millimetres to pixels at the vertical resolution
			// of g.
			pen.Size = (float) UnitConverter.MmToPixel(pen.Size, g.DpiY);
			pen.Fixation = SizeFixationType.Pixel;
			AttributePreview.Background = ApiTools.ToShared(pb);
			AttributePreview.RenderPen(pen, g, points);
		}

		/// <summary>Draws an example line using the pen provided.</summary>
		public void DrawTo(System.Drawing.Graphics g, PreviewBackground pb)
		{
			PenDescription pen = _InternalPen;
			pen.Size = (float) UnitConverter.MmToPixel(pen.Size, g.DpiY);
			pen.Fixation = SizeFixationType.Pixel;
			AttributePreview.Background = ApiTools.ToShared(pb);
			AttributePreview.RenderPen(pen, g);
		}

		/// <summary>Dots or millimeters depending on the value of the current FixationType. See
		/// accompanying methods RgGeo.DotsToRegioUnit, RgGeo.MillimeterToRegioUnit for conversions between
		/// dots and millimeters.</summary>
		public float Size
		{
			get
			{
				return _InternalPen.Size;
			}
			set
			{
				_InternalPen.Size = value;
			}
		}

		/// <summary>Returns a copy of the object with shared properties values.</summary>
		public object Clone()
		{
			// Clone and DeepClone both go through the copy constructor. Init gives the copy its
			// own parts array and its own part and arrow wrappers.
			return new RgPen(this);
		}
		
		/// <summary>Returns a copy of the object with properties that are independent from original copy.</summary>
		public RgPen DeepClone()
		{
			return new RgPen(this);
		}

		/// <summary>Does a comparison on all the public properties.</summary>
		public bool MembersEqual(RgPen other)
		{
			if (other == null)
				return false;

			SymeLor.GeoMarketing.Shared.PenDescription p = this.InternalPen;
			SymeLor.GeoMarketing.Shared.PenDescription q = other.InternalPen;

			// When both parts arrays are null, only the scalar members below decide the result.
			if (p.Parts == null && q.Parts != null)
				return false;
			else if (p.Parts != null && q.Parts == null)
				return false;
			else if (p.Parts != null && q.Parts != null)
			{
				if (p.Parts.Length != q.Parts.Length)
					return false;
				for (int i = 0; i < p.Parts.Length; i++)
				{
					if (p.Parts[i] != q.Parts[i])
						return false;
				}
			}
			// Fixation is not part of this comparison.
			return (
				p.Size == q.Size && 
				p.MinSize == q.MinSize && 
				p.MaxSize == q.MaxSize && 
				p.PolygonPosition == q.PolygonPosition && 
				p.StartArrow == q.StartArrow && 
				p.EndArrow == q.EndArrow);
		}

		/// <summary>A utility function that provides direct access to the underlying GeoDescription</summary>
		public SymeLor.GeoMarketing.Shared.PenDescription GetDescription()
		{
			return this._InternalPen;
		}

		/// <summary>
		/// This method copies the pen style of the pen supplied, but the size is from this pen.
		/// If this pen is visible (has a visible part) a visible pen is returned while if this pen is invisible
		/// an invisible pen is returned.
		/// </summary>
		/// <param name="penWithStyles">The pen to copy the pen-style from</param>
		/// <returns>A pen with the size of this but the style of the specified pen</returns>
		public RgPen CopyStyle(RgPen penWithStyles)
		{
			RgPen p = new RgPen(penWithStyles);
			p.Size = this.Size;

			// Only when this pen draws with part 0 alone are its fore and back colours carried
			// over. Otherwise, including when part 0 is invisible, all colours come from
			// penWithStyles.
			if (this[0].IsVisible)
			{
				bool visibleForegroundOnly = true;
				// The loop starts at 1 because part 0 was checked above.
				for (int i = 1; i < this.GetDescription().Parts.Length; i++)
				{
					if (this[i].IsVisible)
					{
						visibleForegroundOnly = false;
						break;
					}
				}
				if (visibleForegroundOnly)
				{
					p[0].ForeColor = this[0].ForeColor;
					p[0].BackColor  = this[0].BackColor;
				}
			}
			return p;
		}


		/// <summary>Write RgPen to the instance of a XmlWriter class.</summary>
		public bool WriteToXml(System.Xml.XmlWriter writer)
		{
			try
			{
				writer.WriteStartElement("Pen");
				// Enums are written by name, so ReadFromXml needs the same names to exist for
				// Enum.Parse.
				writer.WriteAttributeString("polygonposition", this.PolygonPenStyle.ToString());
				// Invariant culture keeps the decimal point as "." so that float.Parse in
				// ReadFromXml reads the value back on any locale.
				writer.WriteAttributeString("size", this.Size.ToString(System.Globalization.CultureInfo.InvariantCulture));
				// Exactly three PenPart elements are always written. If the pen has fewer parts,
				// the indexer throws and the method returns false.
				for (int i = 0; i < 3; i++)
				{
					writer.WriteStartElement("PenPart");
					writer.WriteAttributeString("percentwidth", this[i].PercentWidth.ToString(System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteStartElement("BackgroundColor");
					writer.WriteAttributeString("r", this[i].BackColor.R.ToString(System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteAttributeString("g", this[i].BackColor.G.ToString(System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteAttributeString("b", this[i].BackColor.B.ToString(System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteAttributeString("alpha", this[i].BackColor.A.ToString(System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteEndElement();
					writer.WriteStartElement("ForegroundColor");
					writer.WriteAttributeString("r", this[i].ForeColor.R.ToString(System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteAttributeString("g", this[i].ForeColor.G.ToString(System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteAttributeString("b", this[i].ForeColor.B.ToString(System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteAttributeString("alpha", this[i].ForeColor.A.ToString(System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteEndElement();
					writer.WriteStartElement("DashStyle");
					writer.WriteAttributeString("style", this[i].DashStyle.ToString());
					writer.WriteEndElement();
					writer.WriteEndElement();
				}
				writer.WriteStartElement("StartArrow");
				writer.WriteAttributeString("length", this.StartArrow.Length.ToString(System.Globalization.CultureInfo.InvariantCulture));
				writer.WriteAttributeString("width", this.StartArrow.Width.ToString(System.Globalization.CultureInfo.InvariantCulture));
				writer.WriteAttributeString("style", this.StartArrow.Style.ToString());
				writer.WriteEndElement();
				writer.WriteStartElement("EndArrow");
				writer.WriteAttributeString("length", this.EndArrow.Length.ToString(System.Globalization.CultureInfo.InvariantCulture));
				writer.WriteAttributeString("width", this.EndArrow.Width.ToString(System.Globalization.CultureInfo.InvariantCulture));
				writer.WriteAttributeString("style", this.EndArrow.Style.ToString());
				writer.WriteEndElement();
				writer.WriteEndElement();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>Assumes an XmlTextReader was advanced to a position where a valid RgPen definition begins. Reads till
		/// the end of the RgPen definition. Returns true on success, else false.</summary>
		public bool ReadFromXml(System.Xml.XmlReader reader)
		{
			try
			{
				int i = -1;
				// The current node is checked before Read() is called, so the Pen start element and
				// its polygonposition and size attributes are parsed whether the reader sits on
				// that element or before it.
				do
				{
					if (reader.NodeType == System.Xml.XmlNodeType.Element || reader.NodeType == System.Xml.XmlNodeType.EndElement)
					{
						// Element names are matched regardless of case. The method succeeds only
						// when the Pen end element is reached.
						if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "PEN" && reader.NodeType == System.Xml.XmlNodeType.EndElement)
							return true;
						else if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "PEN")
						{
							this.PolygonPenStyle = (PolygonPenStyle) Enum.Parse(typeof(PolygonPenStyle), reader.GetAttribute("polygonposition"));
							this.Size = float.Parse(reader.GetAttribute("size"), System.Globalization.CultureInfo.InvariantCulture);
						}
						else if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "PENPART" && reader.IsStartElement())
						{
							// Colours and dash style always apply to the most recent PenPart. If a
							// colour comes before any PenPart, i stays -1, and if there is a
							// fourth PenPart, i becomes 3. In both cases the indexer throws and
							// the method returns false.
							i++;
							this[i].PercentWidth = float.Parse(reader.GetAttribute("percentwidth"), System.Globalization.CultureInfo.InvariantCulture);
						}
						else if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "BACKGROUNDCOLOR" && reader.IsStartElement())
						{
							int r = int.Parse(reader.GetAttribute("r"), System.Globalization.CultureInfo.InvariantCulture);
							int g = int.Parse(reader.GetAttribute("g"), System.Globalization.CultureInfo.InvariantCulture);
							int b = int.Parse(reader.GetAttribute("b"), System.Globalization.CultureInfo.InvariantCulture);
							int alpha = int.Parse(reader.GetAttribute("alpha"), System.Globalization.CultureInfo.InvariantCulture);
							this[i].BackColor = System.Drawing.Color.FromArgb(alpha, r, g, b);
						}
						else if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "FOREGROUNDCOLOR" && reader.IsStartElement())
						{
							int r = int.Parse(reader.GetAttribute("r"), System.Globalization.CultureInfo.InvariantCulture);
							int g = int.Parse(reader.GetAttribute("g"), System.Globalization.CultureInfo.InvariantCulture);
							int b = int.Parse(reader.GetAttribute("b"), System.Globalization.CultureInfo.InvariantCulture);
							int alpha = int.Parse(reader.GetAttribute("alpha"), System.Globalization.CultureInfo.InvariantCulture);
							this[i].ForeColor = System.Drawing.Color.FromArgb(alpha, r, g, b);
						}
						else if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "DASHSTYLE" && reader.IsStartElement())
						{
							this[i].DashStyle = (PenDashStyle) Enum.Parse(typeof(PenDashStyle), reader.GetAttribute("style"));
						}
						else if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "STARTARROW" && reader.IsStartElement())
						{
							StartArrow.Style = (ArrowType) Enum.Parse(typeof(ArrowType), reader.GetAttribute("style"));
							StartArrow.Length = float.Parse(reader.GetAttribute("length"), System.Globalization.CultureInfo.InvariantCulture);
							StartArrow.Width = float.Parse(reader.GetAttribute("width"), System.Globalization.CultureInfo.InvariantCulture);
						}
						else if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "ENDARROW" && reader.IsStartElement())
						{
							EndArrow.Style = (ArrowType) Enum.Parse(typeof(ArrowType), reader.GetAttribute("style"));
							EndArrow.Length = float.Parse(reader.GetAttribute("length"), System.Globalization.CultureInfo.InvariantCulture);
							EndArrow.Width = float.Parse(reader.GetAttribute("width"), System.Globalization.CultureInfo.InvariantCulture);
						}
					}
				} while (reader.Read());
				// The input ran out before a Pen end element was seen.
				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// A factory method that attempts to create a RgPen object from an XmlTextReader positioned at
		/// a location where a RgPen definition occurs. Once the factory method return the reader is
		/// positioned at the first element following the end of the RgPen definition. If the factory method
		/// fails null is returned.
		/// </summary>
		public static RgPen CreateFromXml(System.Xml.XmlReader reader)
		{
			// The pen starts from the default description, so anything absent from the XML keeps
			// its default value.
			RgPen p = new RgPen();
			if (!p.ReadFromXml(reader))
				return null;
			return p;
		}


		// Implementation
		/// <summary>Constructor.</summary>
		internal RgPen(PenDescription pd)
		{
			Init(pd);
		}

		/// <summary>Implements initialization - the core of the constructors.</summary>
		internal void Init(PenDescription pd)
		{
			_InternalPen = pd;
			// pd.Parts must not be null or this throws. Cloning the array means that later changes
			// to parts go to this pen's own array and do not reach the array held by pd. The clone
			// is shallow: each element is copied as the array holds it.
			_InternalPen.Parts = (PenPartDescription[] ) pd.Parts.Clone();

			// Now the members of _InternalPen has the same inital values as pd, but
			// still points to the same PenPartDescription[] array. That must be
			// changed.
			UpdatePartsArray();
			UpdateArrow("START_ARROW");
			UpdateArrow("END_ARROW");
		}

		/// <summary>A utility function that provides direct access to the internal GeoDescription.</summary>
		internal PenDescription InternalPen
		{
			get
			{
				return _InternalPen;
			}
		}

		/// <summary>
		/// Called by UpdatePenPart to make the _Parts[] array point to the same object as
		/// _InternalPen.PenPart[].
		/// </summary>
		internal void UpdatePartsArray()
		{
			// The array length follows the description and is not fixed at three.
			_Parts = new RgPenPart[_InternalPen.Parts.Length];
			for (int i = 0; i < _InternalPen.Parts.Length; i++)
			{
				// Each wrapper carries its own index so that its setters can tell
				// PenPartPropertyChanged which slot to write back.
				_Parts[i] = new RgPenPart(_InternalPen.Parts[i], this, i);
			}
		}

		/// <summary>
		/// Called by PenPart setters to make the underlying PenDescription data reflect changes. The
		/// argument is 0, 1, or 2 indicating which PenPart that has been changed.
		/// </summary>
		internal void PenPartPropertyChanged(int PenPartIndex)
		{
			// PenPartIndex is not range checked here. It must be a valid index into _Parts.
			_InternalPen.Parts[PenPartIndex] = _Parts[PenPartIndex].InternalPenPart;
		}

		/// <summary>
		/// Called by StartArrow and EndArrow setters to make the underlying PenDescription data
		/// reflect changes. The argument indicates which of the start and end arrows that have
		/// been changed.
		/// </summary>
		internal void ArrowPropertyChanged(string WhichArrow)
		{
			// The keys must match "START_ARROW" or "END_ARROW" exactly. Any other string changes
			// nothing.
			if (WhichArrow == "START_ARROW")
				_InternalPen.StartArrow = StartArrow.InternalArrow;
			else if (WhichArrow == "END_ARROW")
				_InternalPen.EndArrow = EndArrow.InternalArrow;
		}

		/// <summary>
		/// Called by e.g. UpdatePen to make the arrows point to the same object as
		/// their representation does in the underlying PenDescription data.
		/// </summary>
		internal void UpdateArrow(string WhichArrow)
		{
			// The keys must match "START_ARROW" or "END_ARROW" exactly. Any other string leaves
			// both wrappers as they are.
			if (WhichArrow == "START_ARROW")
				_StartArrow = new RgArrow(_InternalPen.StartArrow, this, "START_ARROW");
			else if (WhichArrow == "END_ARROW")
				_EndArrow = new RgArrow(_InternalPen.EndArrow, this, "END_ARROW");
		}

		/// <summary>Implementation detail.</summary>
		internal SizeFixationType Fixation
		{
			get
			{
				return _InternalPen.Fixation;
			}
			set
			{
				_InternalPen.Fixation = value;
			}
		}
	}
}
