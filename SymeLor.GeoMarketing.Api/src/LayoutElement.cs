using System;
using SymeLor.GeoMarketing.Interfaces;
using System.Drawing;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// Base class for layout elements.
	/// </summary>
	public abstract class LayoutElement
	{
		// Members
		private ILayoutElement _backendElement;
		private Layout _Layout;
		private Layer _Layer;
		private RgLayoutElementType _Type;
		private int _Key;              // backup from _backendElement.Key for special cases (after dispose)
		protected bool _IsObjectLayerElement;
		private RegioApplication _Application;

		/// <summary>
		/// Page property (to determine the Page of this element)
		/// </summary>
		public Page Page
		{
			get { return _Layout.SearchPage(this.InternalLayoutElement.PageKey); }
		}

		/// <summary>
		/// Type property (to determine the Type of this element)
		/// </summary>
		public RgLayoutElementType Type
		{
			get { return _Type; }
		}

		/// <summary>
		/// Flag to indicate that this layout element has been disposed 
		/// </summary>
		public bool IsDisposed
		{
			get
			{
				return BackendElement.Disposed;
			}
		}

		/// <summary>
		/// Property to access the key of this element
		/// </summary>
		public int Key
		{
			get { return _backendElement.Key; }
		}

		/// <summary>
		/// Returns the index of the layout element (among all layout elements of the parent container). 
		/// Do not use this index to retrieve the layout element. It's rather a alternative sort criteria 
		/// 
		/// This method is deprecated since the concept of absolute indices is error prone
		/// 
		/// Leaving it here for compatibility. Better to compare a key with the returned collection.
		/// </summary>		
		[Obsolete]
		public int Index
		{
			get
			{
				// Regular elements are counted on the first page only. IndexOnPage uses the page
				// that owns the element.
				if (_IsObjectLayerElement == false)
					return _Layout.GetFirstPage().GetElementIndex(this.Key);
				else
					return _Layer.GetObjectIndex(this.Key);
			}
		}

		/// <summary>
		/// Returns the index of the layout element (relative to all layout elements of the owning page). 
		/// Do not use this index to retrieve the layout element. It's rather a alternative sort criteria 
		///
		/// This index is therefore backwards compatible with the old Layout.Index  
		/// </summary>        
		public int IndexOnPage
		{
			get
			{
				if (_IsObjectLayerElement == false)
					return this.Page.GetElementIndex(this.Key);
				else
					return _Layer.GetObjectIndex(this.Key);
			}
		}


		/// <summary>
		/// Returns the application to which this layout element belongs
		/// </summary>
		public RegioApplication Application
		{
			get { return _Application; }
		}

		/// <summary>
		/// Returns the project to which this layout belongs.
		/// </summary>
		public Project Project
		{
			get { return _Layout.Project; }
		}

		/// <summary>
		/// Returns the Layout object (using the key to search among all accessible Layouts)
		/// </summary>
		/// <remarks>
		/// Might return the wrong Layout object if it was disposed Layout in mapping mode 
		/// and one element is retrieved after subsequently opening two lauyouts with the same name.
		/// </remarks>
		public Layout Layout
		{
			get
			{
				return _Layout;
			}
		}

		/// <summary>
		/// Get the section hosting this layout element.
		/// </summary>
		public Section Section
		{
			get
			{
				Section[] sections = Layout != null ? Layout.GetSections() : null;

				// Matches by reference against the layout's sections. Returns null when the
				// element has no section or no sections are found.
				if(InternalLayoutElement.Section != null && Layout != null && sections != null && sections.Length > 0)
					foreach(Section s in sections)
						if (s.InternalSection == InternalLayoutElement.Section)
							return s;

				return null;
			}
		}

		/// <summary>
		/// The object layer that contains this object layer element, or null if this
		/// is a regular layout element.
		/// </summary>
		public Layer Layer
		{
			get { return _Layer; }
		}

		/// <summary>
		/// Whether this element is contained in a layout or in an
		/// object layer.
		/// </summary>
		public LayoutElementContainerType ContainerType
		{
			get
			{
				// The layer is checked first. The constructor sets only one of layer and layout.
				if (_Layer != null)
					return LayoutElementContainerType.ObjectLayer;

				if (_Layout != null)
					return LayoutElementContainerType.Layout;

				return LayoutElementContainerType.Unknown;
			}
		}

		/// <summary>
		/// Rectangle property (to set and read the position of this element). Deprecated.
		/// </summary>
		public SymeLor.GeoMarketing.Shared.RECTANGLE Rectangle
		{
			get 
			{
				// A map in map-only mode reports the extended map rectangle of the layout instead
				// of its own element rectangle.
				if (Type == RgLayoutElementType.Map && _Layout.InternalLayout.MapOnlyMode)
					return _Layout.InternalLayout.ExtendedMapRectangle;

				if (_IsObjectLayerElement == false)
					return InternalLayoutElement.Rectangle; 
				else                                        
					return new SymeLor.GeoMarketing.Shared.RECTANGLE(0, 0, 0, 0);
			}
			set
			{
				// Writes are ignored for object layer elements. SetProjectedRectangle is the
				// setter for those.
				if (_IsObjectLayerElement == false)
				{
					SymeLor.GeoMarketing.Shared.Vector shift, stretch;
					LayoutElementStretchType st;

					GetShiftStretchParams(this.InternalLayoutElement.Rectangle, value, 
						out stretch, out shift, out st);
                    // Shift and stretch run in one transaction, so the resize appears as a single
                    // step.
                    this._Layout.StartTransaction("TA_Layout_ChangeElementRectangle");
					(this.Page).ShiftElements(new int[] { Key }, stretch, false);
					(this.Page).StretchElements(new int[] { Key }, shift, st, false, true);
                    this._Layout.CommitTransaction();
				}
			}
		}

		/// <summary>
		/// Returns the rectangle of this layout element after the projection of the object layer.
		/// If this is not an object layer element, this method returns zeroes instead.
		/// </summary>
		/// <param name="projection">The projection of the the object layer.</param>
		/// <returns>The projected rectangle.</returns>
		public SymeLor.GeoMarketing.Shared.RectF GetProjectedRectangle(Projection projection)
		{
			if (_IsObjectLayerElement == false)
				return new SymeLor.GeoMarketing.Shared.RectF(0, 0, 0, 0);
			else
				return InternalLayoutElement.GetMapRectangle(projection.InternalProjection);
		}

		/// <summary>
		/// Sets the rectangle of this layout element by interpreting the given coordintes according
		/// to the projection of the parent layer. This only works if this is an object layer element.
		/// 
		/// This replaces the read/write "Rectangle" property, which is only allowed for non-object-layer
		/// elements. If this is an object layer element, the "Rectangle" property does nothing.
		/// </summary>
		/// <param name="newRect">The new rectangle to set.</param>
		/// <param name="projection">The projection of the parent object layer.</param>
		public void SetProjectedRectangle(SymeLor.GeoMarketing.Shared.RectF newRect, Projection projection)
		{
			if (_IsObjectLayerElement)
			{
				SymeLor.GeoMarketing.Shared.VectorF shift, stretch;
				LayoutElementStretchType st;

				// The current rectangle is taken in the same projection as newRect, so both deltas
				// are in the same units.
				GetShiftStretchParams(this.GetProjectedRectangle(projection), newRect,
					out shift, out stretch, out st);

				// Shift is applied before stretch because the stretch is anchored at the bottom
				// right corner of the already shifted rectangle.
				this._Layer.StartTransaction("TA_Layout_ChangeElementRectangle");
				
				(_Layer).ShiftObjectLayerElements(new int[] { Key }, shift, projection);
				(_Layer).StretchObjectLayerElements(new int[] { Key }, stretch, st, false, projection);

				this._Layer.CommitTransaction();
			}
		}       

		/// <summary>
		/// Returns true, if the given point is inside the bounding
		/// box of this layout element. The point coordinates are interpreted
		/// as layout units.
		/// 
		/// This method returns false if this is an object layer element.
		/// </summary>
		/// <param name="p">The examined point.</param>
		/// <returns></returns>
		public virtual bool IsPointInside(System.Drawing.Point p)
		{
			if (_IsObjectLayerElement == false)
			{
				SymeLor.GeoMarketing.Shared.RECTANGLE rect = Rectangle;

				// Inclusive on all edges. Bottom is the lower bound and Top the upper, because Y
				// grows upward.
				return p.X >= rect.Left &&
					   p.X <= rect.Right &&
					   p.Y >= rect.Bottom &&
					   p.Y <= rect.Top;
			}

			return false;
		}

		/// <summary>
		/// Returns true, if the given point is inside the bounding
		/// box of this layout element. The point coordinates are interpreted
		/// as projected geographic coordinates.
		/// 
		/// This method returns false if this is not an object layer element.
		/// </summary>
		/// <param name="p">The examined point.</param>
		/// <param name="projection">The projection of the (parent) object layer.</param>
		/// <returns></returns>
		public virtual bool IsPointInside(System.Drawing.PointF p, Projection projection)
		{
			if (_IsObjectLayerElement)
			{
				SymeLor.GeoMarketing.Shared.RectF rect = this.GetProjectedRectangle(projection);

				// Same inclusive test in projected coordinates. Any point returns false for a
				// regular layout element.
				return p.X >= rect.Left &&
						p.X <= rect.Right &&
						p.Y >= rect.Bottom &&
						p.Y <= rect.Top;
			}

			return false;
		}

		/// <summary>
		/// Returns a 5 point polygon InI Tiguration for this layout element.
		/// This circumscribing polygon is always of rectangular shape and build
		/// using the rectangle InI Tiguration of this layout element.
		/// </summary>
		/// <result>The points of the circumscribing polygon.</result>
		public virtual Point[] Points
		{
			get
			{
				if(_IsObjectLayerElement == false)
				{
					Point[] points = new Point[5];
					// The polygon has 5 points, with the last repeating the first to close the
					// rectangle.
					SymeLor.GeoMarketing.Shared.Tools.RectangleToPolygon(Rectangle, points);
					return points;
				}
				else
					return new Point[0];
			}
		}

		/// <summary>
		/// Returns a 5 point polygon using the projection to convert
		/// the location of this object to x, y coordinates. The resulting polygon is
		/// simply a polygonized  circumscribing square.
		/// </summary>
		/// <param name="projection">The projection.</param>
		/// <result>The points of the circumscribing polygon.</result>
		public virtual PointF[] GetProjectedPoints(Projection projection)
		{
			if (_IsObjectLayerElement == true)
			{
				PointF[] points = SymeLor.GeoMarketing.Shared.Tools.RectangleToPolygon(GetProjectedRectangle(projection));
				return points;
			}
			else
				return new PointF[0];		
		}

		/// <summary>
		/// Reserved for future enhancements; currently has no effect.
		/// </summary>
		public virtual void SetPoints(Point[] points)
		{
		}

		/// <summary>
		/// Reserved for future enhancements; currently has no effect.
		/// </summary>
		public virtual void SetPoints(PointF[] points, Projection projection)
		{
		}

		/// <summary>
		/// HasBrush property over LayoutElement.
		/// </summary>
		public virtual bool HasBrush
		{ get { return _backendElement is IFilledLayoutElement; } }

		/// <summary>
		/// Brush property over LayoutElement.
		/// </summary>
		public virtual RgBrush Brush
		{
			get
			{
				if (_IsObjectLayerElement == true) return null;

				if (_backendElement is IFilledLayoutElement)
					return new RgBrush(((IFilledLayoutElement)_backendElement).Brush);
				else
					return null;
			}
			set
			{
				if (_IsObjectLayerElement == true) return;

				if (_backendElement is IFilledLayoutElement && value != null)
				{
					((IFilledLayoutElement)_backendElement).Brush = value.InternalBrush;
					// A null brush is ignored rather than clearing the fill.
					Layout.SetLastUsedBrush(value);
				}
			}
		}

		
		/// <summary>
		/// HasPen property over LayoutElement.
		/// </summary>
		public virtual bool HasPen
		{ get { return _backendElement is IDrawnLayoutElement; } }

		/// <summary>
		/// Pen property over LayoutElement.
		/// </summary>
		public virtual RgPen Pen
		{
			get
			{
				if (_IsObjectLayerElement == true) return null;

				if (_backendElement is IDrawnLayoutElement)
				{
					SymeLor.GeoMarketing.Shared.PenDescription pd = ((IDrawnLayoutElement)_backendElement).Pen;
					// The backend stores pen size in layout units, and the API works in
					// millimetres. The setter converts back.
					pd.Size = (float)SymeLor.GeoMarketing.Shared.UnitConverter.LayoutUnitsToMm(pd.Size);
					return new RgPen(pd);
				}
				return null;
			}
			set
			{
				if (_IsObjectLayerElement == true) return;

				if (_backendElement is IDrawnLayoutElement)
				{
					SymeLor.GeoMarketing.Shared.PenDescription pd = value.InternalPen;
					// Converts millimetres to layout units. A fixation of 0 is unset, so it is
					// replaced by FixedLayoutUnits.
					pd.Size = (float)SymeLor.GeoMarketing.Shared.UnitConverter.MmToLayoutUnits(pd.Size);
					if (pd.Fixation == 0)
						pd.Fixation = SymeLor.GeoMarketing.Shared.SizeFixationType.Layout;
					((IDrawnLayoutElement)_backendElement).Pen = pd;
					// Records the last used pen on the layout. An object layer element returns
					// earlier, before Layout is used.
					Layout.SetLastUsedPen(value);
				}
			}
		}

		/// <summary>
		/// HasFont property over LayoutElement.
		/// </summary>
		public virtual bool HasFont
		{
			get { return (_backendElement is ITextElement || _backendElement is ITableElement); }
		}
		
		/// <summary>
		/// Font property over LayoutElement.
		/// </summary>
		public virtual RgFont Font
		{
			get
			{
				if (_IsObjectLayerElement == true) return null;

				if (HasFont == true)
				{
					// The default font is used only as an initial value, because HasFont ensures
					// one of the two branches below replaces it.
					SymeLor.GeoMarketing.Shared.FontDescription fd = SymeLor.GeoMarketing.Shared.FontDescription.CreateDefault();

					if (_backendElement is ITextElement)
						fd = ((ITextElement)_backendElement).Font;
					else if (_backendElement is ITableElement)
						fd = ((ITableElement)_backendElement).Font;

					// The backend stores font size in layout units, and the API works in
					// typographic points. The setter converts back.
					fd.Size = (float)SymeLor.GeoMarketing.Shared.UnitConverter.LayoutUnitsToPoint((double)fd.Size);

					return new RgFont(fd);
				}
				return null;
			}
			set
			{
				if (_IsObjectLayerElement == true) return;

				if (HasFont == true)
				{
					SymeLor.GeoMarketing.Shared.FontDescription fd = value.InternalFont;
					fd.Size = (float)SymeLor.GeoMarketing.Shared.UnitConverter.PointToLayoutUnits((double)fd.Size);

					if (_backendElement is ITextElement)
						((ITextElement)_backendElement).Font = fd;
					else if (_backendElement is ITableElement)
						((ITableElement)_backendElement).Font = fd;

				}
			}
		}

		/// <summary>
		/// Changes the font family of this layout element.
		/// </summary>
		/// <param name="familyName"></param>
		public virtual void SetFontFamily(string familyName)
		{
			if (HasFont)
			{
				// Read, modify and write back, because Font returns a new wrapper each time and
				// changing it alone has no effect on the element.
				RgFont font = Font;
				ApiTools.SetFamilyAndCheckStyle(font, familyName);
				Font = font;
			}
		}

		/// <summary>
		/// Changes the font size of this layout element's font, 
		/// measured in typographic points.
		/// </summary>
		/// <param name="size"></param>
		public virtual void SetFontSize(float size)
		{
			if (HasFont)
			{
				RgFont font = Font;
				font.Size = size;
				Font = font;
			}
		}

		/// <summary>
		/// Changes the font color of this layout element.
		/// </summary>
		/// <param name="color"></param>
		public virtual void SetFontColor(System.Drawing.Color color)
		{
			if (HasFont)
			{
				RgFont font = Font;
				font.ForeColor = color;
				Font = font;
			}
		}

		/// <summary>
		/// Set the size of this elements pen.
		/// </summary>
		/// <param name="size"></param>
		public virtual void SetPenSize(float size)
		{
			if (HasPen)
			{
				RgPen pen = Pen;
				pen.Size = size;
				Pen = pen;
			}
		}

		/// <summary>
		/// Set the style of this elements pen.
		/// </summary>
		/// <param name="penWithStyles"></param>
		public virtual void SetPenStyle(RgPen penWithStyles)
		{
			if (HasPen)
			{
				// CopyStyle's result is assigned back because changes to the returned pen alone
				// are not stored.
				Pen = Pen.CopyStyle(penWithStyles);
			}
		}

		/// <summary>
		/// Set the color of this elements pen.
		/// </summary>
		/// <param name="color"></param>
		public virtual void SetPenColor(System.Drawing.Color color)
		{
			if (HasPen)
			{
				// Copies the pen before changing its color, then writes it back so the unit
				// conversion runs.
				RgPen pen = new RgPen(Pen);
				pen.Color = color;
				Pen = pen;
			}
		}

		/// <summary>
		/// GetAttributes over LayoutElement.
		/// </summary>
		/// <param name="brush"></param>
		/// <param name="pen"></param>
		/// <param name="font"></param>
		/// <param name="shadow"></param>
		public virtual void GetAttributes(out RgBrush brush, out RgPen pen, out RgFont font, out RgShadow shadow)
		{
			// Outputs start as null, so an attribute the element lacks comes back as null. Object
			// layer elements return null for all four.
			brush = null;
			pen = null;
			font = null;
			shadow = null;

			if (HasBrush)
				brush = Brush;
			if (HasPen)
				pen = Pen;
			if (HasFont)
				font = Font;
			if (HasShadow)
				shadow = Shadow;
		}

		/// <summary>
		/// HasShadow property over LayoutElement.
		/// </summary>
		public virtual bool HasShadow
		{ get { return _backendElement is IDrawnLayoutElement; } }

		/// <summary>
		/// Shadow property over LayoutElement.
		/// </summary>
		public virtual RgShadow Shadow
		{
			get
			{
				if (_IsObjectLayerElement == true) return null;

				if (_backendElement is IDrawnLayoutElement == true)
				{
					return new RgShadow(((IDrawnLayoutElement)_backendElement).Shadow);
				}
				return null;
			}
			set
			{
				if (_IsObjectLayerElement == true) return;

				if (_backendElement is IDrawnLayoutElement == true)
				{
					((IDrawnLayoutElement)_backendElement).Shadow = value.InternalShadow;
				}
			}
		}

		/// <summary>
		/// Can be used to attach hyperlinks to layout elements
		/// Recognized by MediaFiles and SER files.
		/// </summary>
		public string Hyperlink
		{
			get
			{
				// Elements without a pen report an empty link, and setting a link on them is
				// ignored.
				if (_backendElement is IDrawnLayoutElement == true)
					return ((IDrawnLayoutElement)_backendElement).Hyperlink;
				else
					return "";
			}
			set
			{
				if (_backendElement is IDrawnLayoutElement == true)
					((IDrawnLayoutElement)_backendElement).Hyperlink = value;
			}
		}

		/// <summary>
		/// Identifies whether this is an object layer element or not
		/// </summary>
		public bool IsObjectLayerElement
		{
			get
			{
				return _IsObjectLayerElement;
			}
		}

		// SECOND LAYER BACKEND accessor
		//--------------------------------------------------
		public ILayoutElement InternalLayoutElement
		{
			get { return _backendElement; }
		}
		//--------------------------------------------------


		// internal
		//--------------------------------------------------     

		internal LayoutElement(ILayoutElement ile, ProjectResource resource)
		{
			_backendElement = ile;
			// Kept so the key stays known after the backend element has been disposed.
			_Key = ile.Key;
			
			// The resource decides the mode: a Layout gives a regular element and a Layer gives an
			// object layer element. Only one of _Layout and _Layer is set.
			if (resource is Layout)
			{
				_Layout = (Layout)resource;
				_Layer = null;
				_IsObjectLayerElement = false;
				_Application = _Layout.Application;
			}
			else if (resource is Layer)
			{
				_Layer = (Layer)resource;
				_Layout = null;
				_IsObjectLayerElement = true;
				_Application = _Layer.Application;
			}
			InitListeners();	   
		}

		public int ListenerCount = 0;

		protected virtual void InitListeners()
		{
						
			// Each InitListeners call must be matched by RemoveListeners. ListenerCount tracks the
			// balance.
			_backendElement.Changed += new ChangeEventHandler(handle_backendElement_Changed);
			ListenerCount++;
		}

		internal virtual void RemoveListeners()
		{
			_backendElement.Changed -= new ChangeEventHandler(handle_backendElement_Changed);
			ListenerCount--;
		}

		private void handle_backendElement_Changed(object sender, int changes, bool causedByYou, object[] data)
		{
			BackendElementChanged(sender, changes, causedByYou, data);
		}

		protected virtual void BackendElementChanged(object sender, int changes, bool causedByYou, object[] data)
		{
			LayoutElementChangeTypes x = (LayoutElementChangeTypes)changes;

			// Only attribute, content, position and size changes are forwarded. Other change bits
			// raise no event.
			if ((x & (LayoutElementChangeTypes.PenChanged | LayoutElementChangeTypes.BrushChanged | LayoutElementChangeTypes.ShadowChanged | LayoutElementChangeTypes.FontChanged | LayoutElementChangeTypes.AlignmentChanged | LayoutElementChangeTypes.RoundnessChanged | LayoutElementChangeTypes.TransparencyChanged)) > 0 ||
				(x & LayoutElementChangeTypes.ChangedContent) > 0 ||
				(x & LayoutElementChangeTypes.ChangedPosition) > 0 ||
				(x & LayoutElementChangeTypes.ChangedSize) > 0)
			{
				// The event names the container that holds the element, either the layer or the
				// layout.
				ProjectResource res = (_IsObjectLayerElement ? (ProjectResource)Layer : (ProjectResource)Layout);

				Application.Raise_LayoutElementAttributeChanged(res, Key);
			}
		}
				
		//--------------------------------------------------
		// layer 2 access

		internal ILayoutElement BackendElement
		{
			get { return _backendElement; }
		}

		//--------------------------------------------------

		// boundary checks
		//--------------------------------------------------

		internal virtual bool CheckRectangle(SymeLor.GeoMarketing.Shared.RECTANGLE r)
		{
			// Rejects empty or inverted rectangles first, because Left must be below Right and
			// Bottom below Top in this Y-up system.
			if (r.Left >= r.Right || r.Bottom >= r.Top) return false;
			// Allowed area is the section width by the band between the footer margin and the
			// height minus the header margin. Example: width 2000, height 3000, header 200, footer
			// 100 allows Left and Right in 0..2000 and Top and Bottom in 100..2800.
			int w = Section.Width; 
			int h = Section.Height - Section.HeaderMargin;
			int f = Section.FooterMargin;

			return (r.Left >= 0 && r.Left <= w &&
						r.Right >= 0 && r.Right <= w &&
						r.Top >= f && r.Top <= h &&
						r.Bottom >= f && r.Bottom <= h);
		}

		//--------------------------------------------------

		internal static void GetShiftStretchParams(
			SymeLor.GeoMarketing.Shared.RECTANGLE oldRect,
			SymeLor.GeoMarketing.Shared.RECTANGLE newRect,
			out SymeLor.GeoMarketing.Shared.Vector shiftVector,
			out SymeLor.GeoMarketing.Shared.Vector stretchVector,
			out LayoutElementStretchType st)
		{
			// Y grows upward, so the shift uses the top edge and the stretch height is old minus
			// new. Example: old Left 10 Top 50 size 20x30, new Left 15 Top 60 size 25x40 gives
			// shift (5, 10) and stretch (5, -10), anchored at the bottom right corner.
			shiftVector = new SymeLor.GeoMarketing.Shared.Vector(newRect.Left - oldRect.Left, newRect.Top - oldRect.Top);
			stretchVector = new SymeLor.GeoMarketing.Shared.Vector(newRect.AbsWidth - oldRect.AbsWidth, oldRect.AbsHeight - newRect.AbsHeight);
			st = LayoutElementStretchType.BottomRight;
		}

		internal static void GetShiftStretchParams(
			SymeLor.GeoMarketing.Shared.RectF oldRect,
			SymeLor.GeoMarketing.Shared.RectF newRect,
			out SymeLor.GeoMarketing.Shared.VectorF shiftVector,
			out SymeLor.GeoMarketing.Shared.VectorF stretchVector,
			out LayoutElementStretchType st)
		{
			// Same arithmetic as the integer overload, in projected map coordinates. Example: old
			// Left 1.0 Top 5.0 size 2x3, new Left 1.5 Top 6.0 size 2.5x4 gives shift (0.5, 1.0)
			// and stretch (0.5, -1.0).
			shiftVector = new SymeLor.GeoMarketing.Shared.VectorF(newRect.Left - oldRect.Left, newRect.Top - oldRect.Top);
			stretchVector = new SymeLor.GeoMarketing.Shared.VectorF(newRect.AbsWidth - oldRect.AbsWidth, oldRect.AbsHeight - newRect.AbsHeight);
			st = LayoutElementStretchType.BottomRight;
		}

		internal virtual void ReArrange_LayoutSizeChanged(Size size, Point centerOld, Point centerNew, double dScale)
		{
			// Goes through the Rectangle setter so the change uses the same shift and stretch
			// transaction as other moves.
			Rectangle = _Layout.ReArrange(
				size,
				InternalLayoutElement.Rectangle,
				centerOld,
				centerNew,
				dScale);
		}

		internal void InitType(RgLayoutElementType type)
		{
			_Type = type;
		}
	}
}
