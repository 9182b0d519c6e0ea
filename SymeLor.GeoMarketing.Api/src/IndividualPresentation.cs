using System;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// Wraps the IndividualPresentation RealGraph object and provides methods for its access.
	/// </summary>
	
	public class IndividualPresentation : Presentation
	{
		#region internal stuff
		/// <summary>
		/// Always registers this variant as LayerPresentationType.Individual.
		/// </summary>
		internal IndividualPresentation(MapLayer ml,ILayerRenderer ilr,Presentations presentations): base (ml, ilr, LayerPresentationType.Individual, presentations)
		{
		}
		#endregion

		#region Public Methods
        /// <summary>
        /// Sets the background brush of the RealGraph object with the specified key.
        /// </summary>
        ///<param name="ObjectKey">The RealGraph object that background brush should be changed.</param>
        ///<param name="brush">The new background brush to use.</param>
        public void SetBrush(int ObjectKey, RgBrush brush)
        {
            // Only Polygon and Object layers have fill brushes. Other types return without opening
            // a transaction.
            if (this.MapLayer.Layer.Type != LayerType.Polygon && this.MapLayer.Layer.Type != LayerType.Object)
                return;
            // Each setter wraps a single renderer call in a named layout transaction. A backend
            // exception rolls the transaction back and is passed to
            // RegioApplication.HandleBackendException instead of propagating. The finally block
            // runs CommitTransaction on every path, including after that rollback.
            this.MapLayer.Map.Layout.StartTransaction("TA_Layout_ChangeElementBrush");
            try
            {
                Renderer.SetParameter("BRUSH", ObjectKey, brush.InternalBrush);
            }
            catch (Exception e)
            {
                this.MapLayer.Map.Layout.RollbackTransaction();
                RegioApplication.HandleBackendException(e);
            }
            finally
            {
                this.MapLayer.Map.Layout.CommitTransaction();
            }

		}


        /// <summary>
        /// Sets the pen of the RealGraph object with the specified key. 
        /// </summary>
        /// <seealso cref="PenStyles"/>
        ///<param name="ObjectKey">The RealGraph object that pen should be changed.</param>
        ///<param name="pen">The new pen to use.</param>
        ///<param name="updType">Which properties of the pen should be updated.</param>
        public void SetPen(int ObjectKey, RgPen pen, AttributeUpdateType updType)
        {
            // Pens apply to every layer type except Point and Unknown. GetPen and LastUsedPen use
            // the same guard.
            if (this.MapLayer.Layer.Type == LayerType.Point || this.MapLayer.Layer.Type == LayerType.Unknown)
                return;
            this.MapLayer.Map.Layout.StartTransaction("TA_Layout_ChangeElementPen");
            try
            {
                // Pens, symbols and fonts pass through MapLayer.ToInternalSize before storage, and
                // the getters apply ToExternalSize. Brushes and shadows are stored without
                // conversion. The update flags limit which properties of the stored value change.
                Renderer.SetParameter("PEN", ObjectKey, this.MapLayer.ToInternalSize(pen).InternalPen, ApiTools.ToPenDescriptionUpdateFlags(updType));
            }
            catch (Exception e)
            {
                this.MapLayer.Map.Layout.RollbackTransaction();
                RegioApplication.HandleBackendException(e);
            }
            finally
            {
                this.MapLayer.Map.Layout.CommitTransaction();
            }
        }


        /// <summary>
        /// Sets the symbol of the RealGraph object with the specified key. 
        /// </summary>
        ///<param name="ObjectKey">The RealGraph object that symbol should be changed.</param>
        ///<param name="symbol">The new symbol to use.</param>
        ///<param name="updType">Which properties of the symbol should be updated.</param>
        public void SetSymbol(int ObjectKey, RgSymbol symbol, AttributeUpdateType updType)
        {
            // Symbols exist only on Point and Object layers, matching the guards in GetSymbol and
            // LastUsedSymbol.
            if (this.MapLayer.Layer.Type != LayerType.Point && this.MapLayer.Layer.Type != LayerType.Object)
                return;
            this.MapLayer.Map.Layout.StartTransaction("TA_Layout_ChangeElementSymbol");
            try
            {
                Renderer.SetParameter("SYMBOL", ObjectKey, this.MapLayer.ToInternalSize(symbol).InternalSymbol, ApiTools.ToSymbolDescriptionUpdateFlags(updType));
            }
            catch (Exception e)
            {
                this.MapLayer.Map.Layout.RollbackTransaction();
                RegioApplication.HandleBackendException(e);
            }
            finally
            {
                this.MapLayer.Map.Layout.CommitTransaction();
            }

        }

        /// <summary>
        /// Sets the font of the RealGraph object with the specified key.
        /// </summary>
        ///	<param name="ObjectKey">The RealGraph object that font should be changed.</param>
        ///	<param name="font">The new font to use.</param>
        ///	<param name="updType">Which attributes of the font should be updated.</param>
        public void SetFont(int ObjectKey, RgFont font, AttributeUpdateType updType)
        {
            // Fonts and shadows can be set per object only on Object layers. On other layer types
            // the call returns without changing anything.
            if (this.MapLayer.Layer.Type != LayerType.Object)
                return;
            this.MapLayer.Map.Layout.StartTransaction("TA_Layout_ChangeElementFont");
            try
            {
                Renderer.SetParameter("FONT", ObjectKey, this.MapLayer.ToInternalSize(font).InternalFont, ApiTools.ToFontDescriptionUpdateFlags(updType));
            }
            catch (Exception e)
            {
                this.MapLayer.Map.Layout.RollbackTransaction();
                RegioApplication.HandleBackendException(e);
            }
            finally
            {
                this.MapLayer.Map.Layout.CommitTransaction();
            }
        }

        /// <summary>
        /// Sets the font of the RealGraph object with the specified key. 
        /// </summary>
        ///<param name="ObjectKey">The RealGraph object that font should be changed.</param>
        ///<param name="font">The new font to use.</param>
        ///<param name="updType">Which attributes of the font should be updated.</param>
        /// <seealso cref="RgFont"/>
        public void SetFont(int ObjectKey, RgFont font, FontUpdateType12 updType)
        {
            if (this.MapLayer.Layer.Type != LayerType.Object)
                return;
            this.MapLayer.Map.Layout.StartTransaction("TA_Layout_ChangeElementFont");
            try
            {
                Renderer.SetParameter("FONT", ObjectKey, this.MapLayer.ToInternalSize(font).InternalFont, ApiTools.ToFontDescriptionUpdateFlags(updType));
            }
            catch (Exception e)
            {
                this.MapLayer.Map.Layout.RollbackTransaction();
                RegioApplication.HandleBackendException(e);
            }
            finally
            {
                this.MapLayer.Map.Layout.CommitTransaction();
            }
        }

        /// <summary>
        /// Sets the drop shadow of RealGraph object with the specified key.
        /// </summary>
        ///<param name="ObjectKey">The RealGraph object that shadow should be changed.</param>
        ///<param name="shadow">The new shadow to use.</param>
		public void SetShadow(int ObjectKey,RgShadow shadow)
		{
            if (this.MapLayer.Layer.Type != LayerType.Object)
                return;
            this.MapLayer.Map.Layout.StartTransaction("TA_Layout_ChangeElementShadow");
            try
            {
                Renderer.SetParameter("SHADOW", ObjectKey, shadow.InternalShadow);
            }
            catch (Exception e)
            {
                this.MapLayer.Map.Layout.RollbackTransaction();
                RegioApplication.HandleBackendException(e);
            }
            finally
            {
                this.MapLayer.Map.Layout.CommitTransaction();
            }

		}

        /// <summary>
        /// Gets the background brush of the RealGraph object with the specified key.
        /// </summary>
        ///<param name="ObjectKey">The RealGraph object that background brush is retrieved.</param>
        ///<returns>The background brush of the RealGraph object with the key from parameter 'ObjectKey'.</returns>
		public RgBrush GetBrush(int ObjectKey)
		{
			// The getters return null for a layer type that lacks the attribute, so callers must
			// check for null. The setters are silent no-ops in the same case.
			if(this.MapLayer.Layer.Type!=LayerType.Polygon && this.MapLayer.Layer.Type != LayerType.Object)
				return null;
            BrushDescription brushDesc = (BrushDescription)Renderer.GetParameter("BRUSH", ObjectKey);
            return new RgBrush(brushDesc);
		}

        /// <summary>
        /// Gets the pen of the RealGraph object with the specified key.
        /// </summary>
        ///<param name="ObjectKey">The RealGraph object that pen is retrieved.</param>
        ///<returns>The RgPen object used for drawing the borders of the RealGraph object with the key from the "ObjectKey" parameter.</returns>
        public RgPen GetPen(int ObjectKey)
        {
            if (this.MapLayer.Layer.Type == LayerType.Point || this.MapLayer.Layer.Type == LayerType.Unknown)
                return null;
            PenDescription penDesc = (PenDescription)Renderer.GetParameter("PEN", ObjectKey);
            return this.MapLayer.ToExternalSize(new RgPen(penDesc));
        }

        /// <summary>
        /// Gets the data point symbol used for representing the RealGraph object with the specified key.
        /// </summary>
        ///<param name="ObjectKey">The RealGraph object that data point symbol is retrieved.</param>
        ///<returns>The data point symbol of the RealGraph object with the key from the "ObjectKey" parameter.</returns>
        /// <seealso cref="RgSymbol"/>
        /// <seealso cref="BoundSymbol"/>
        /// <seealso cref="SpecialForms"/>
        public RgSymbol GetSymbol(int ObjectKey)
        {
            if (this.MapLayer.Layer.Type != LayerType.Point && this.MapLayer.Layer.Type != LayerType.Object)
                return null;
            RgSymbol symbol = null;
            SymbolDescription symbolDesc = (SymbolDescription)Renderer.GetParameter("SYMBOL", ObjectKey);
            // A bound symbol is rebuilt with the application's project so that its binding can be
            // resolved. An unbound symbol needs only its description. Both are converted to
            // external size before they are returned.
            if (symbolDesc.IsBound)
                symbol = new RgSymbol(this.MapLayer.Map.Application.Project, ref symbolDesc) ;
            else
                symbol = new RgSymbol(ref symbolDesc);
            return this.MapLayer.ToExternalSize(symbol);
        }

        /// <summary>
        /// Gets the font of the RealGraph object with the specified key.
        /// </summary>
        ///<param name="ObjectKey">The RealGraph object that font is retrieved.</param>
        ///<returns>The RgFont object containing the font information.</returns>
        public RgFont GetFont(int ObjectKey)
        {
            if (this.MapLayer.Layer.Type != LayerType.Object)
                return null;
            FontDescription fontDesc = (FontDescription)Renderer.GetParameter("FONT", ObjectKey);
            return this.MapLayer.ToExternalSize(new RgFont(fontDesc));
        }

        /// <summary>
        /// Gets the drop shadow of the RealGraph object with the specified key.
        /// </summary>
        ///<param name="ObjectKey">The RealGraph object that shadow is retrieved.</param>
        ///<returns>The RgShadow object containing the shadow information.</returns>
		public RgShadow GetShadow(int ObjectKey)
		{
			if (this.MapLayer.Layer.Type != LayerType.Object)
				return null;
            ShadowDescription shadowDesc = (ShadowDescription)Renderer.GetParameter("SHADOW", ObjectKey);
            return new RgShadow(shadowDesc);
		}


        /// <summary>
        /// Sets the same value of all Brushes to the Map
        /// </summary>
        /// <param name="Brushes">The new Values</param>
        /// <param name="OnlySelected">true=set brushes to all selected rgObjects, false=set brushes on all objects</param>
        public void SetMultiBrush(RgBrush[] Brushes,bool OnlySelected)
        {
            // Unlike SetBrush, only Polygon layers are accepted here; Object layers return
            // silently. No layout transaction is opened for this call.
            if (this.MapLayer.Layer.Type != LayerType.Polygon)
                return;

            // Accepts between 1 and 64 brushes, so null or an empty array is rejected as well. The
            // exception carries the bounds 1 and 64, and it is thrown before the renderer is
            // touched.
            if ((Brushes == null)||(Brushes.Length < 1)||(Brushes.Length > 64))
                throw new RegioApplicationException(ExceptionReason.ErrorArgumentOutOfRange, 1, 64);

            SymeLor.GeoMarketing.Shared.BrushDescription[] internalBrushes = new SymeLor.GeoMarketing.Shared.BrushDescription[Brushes.Length];
            for (int i = 0; i < Brushes.Length; i++)
                internalBrushes[i] = Brushes[i].InternalBrush;

            // Instead of a real object key, the renderer receives a marker key: -2 when
            // OnlySelected is true and -3 when it is false. The param doc describes these as all
            // selected objects versus all objects. Real object keys must therefore never collide
            // with these two values.
            int key = OnlySelected ? -2 : -3;
            Renderer.SetParameter("MULTIBRUSH", key, internalBrushes);
        }



        /// <summary>
        /// Gets the Rectangle where the Symbol of An individual Pointobject is painted
        /// </summary>
        /// <param name="ObjectKey">Point object</param>
        /// <returns>Specifies a rectangle by using a RECTANGLE structure to set the top-left and bottom-right coordinates of the rectangle. </returns>
        public RECTANGLE GetPointSymbolRectangle(int ObjectKey)
        {
            // For any layer type other than Point, the result is an all-zero rectangle rather than
            // null.
            if (this.MapLayer.Layer.Type == LayerType.Point)
            {
                // MapLayer.InternalMixin is passed as a third argument, unlike the other
                // GetParameter calls.
                RectF rect = (RectF)Renderer.GetParameter("RECTANGLE", ObjectKey, MapLayer.InternalMixin);
                return new RECTANGLE(rect);
            }
            else
                return new RECTANGLE(0,0, 0,0); 
        }
        #endregion Public Methods

        #region Public Properties
        /// <summary>
        /// Contains the background brush most recently used in this layer (for all selected RealGraph objects).
        /// </summary>
        public RgBrush LastUsedBrush
		{
			get
			{
				if( this.MapLayer.Layer.Type!= LayerType.Polygon && this.MapLayer.Layer.Type!= LayerType.Object)
					return null;
                // LAST_BRUSH_USED is read without an object key, because it is a single value for
                // the whole layer.
                BrushDescription brushDesc = (BrushDescription)Renderer.GetParameter("LAST_BRUSH_USED");
                return new RgBrush(brushDesc);
            }
		}
        /// <summary>
        /// Contains the graphics line RgPen object used most recently in this layer (for all selected RealGraph objects).
        /// </summary>
		public RgPen LastUsedPen
		{
			get
			{
                if (this.MapLayer.Layer.Type == LayerType.Point || this.MapLayer.Layer.Type == LayerType.Unknown)
					return null;
                PenDescription penDesc = (PenDescription)Renderer.GetParameter("LAST_PEN_USED");
                return this.MapLayer.ToExternalSize(new RgPen(penDesc));
            }
		}
        /// <summary>
        /// Contains the RgSymbol object used for representing the RealGraph objects in this layer (for all selected RealGraph objects).
        /// </summary>
        /// <seealso cref="RgSymbol"/>
        /// <seealso cref="BoundSymbol"/>
        /// <seealso cref="SpecialForms"/>
        public RgSymbol LastUsedSymbol
		{
			get
			{
                if (this.MapLayer.Layer.Type != LayerType.Point && this.MapLayer.Layer.Type != LayerType.Object)
					return null;
                // Unlike GetSymbol, this always uses the unbound constructor, even if the
                // description is bound.
                SymbolDescription symbolDesc = (SymbolDescription)Renderer.GetParameter("LAST_SYMBOL_USED");
                return this.MapLayer.ToExternalSize(new RgSymbol(ref symbolDesc));
            }
		}
        #endregion

        #region internal stuff       

        /// <summary>
        /// checks if given Attribute is an individual attribute
        /// </summary>
        /// <param name="formatType">Attribut to check</param>
        /// <returns>true if the attribute is an individual attribute</returns>
        public override bool IsFormatTypeUsedForColoring(FormatType formatType)
        {
            // For this variant, "used for colouring" means exactly the same as "assignable as an
            // individual attribute".
            return IsFormatTypeAssignableAsIndividualAttribute(formatType);
        }


        /// <summary>
        /// checks if given Attribute is an invidividual attribute
        /// </summary>
        /// <param name="formatType">Attribut to check</param>
        /// <returns>true if the attribute is an individual attribute</returns>
        public override bool IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType)
        {
            switch(this.MapLayer.Layer.Type)
            {
                case LayerType.Unknown : 
                    return false;
                case LayerType.Polygon:
                    // A transparent polygon layer has no fill, so Fill is offered only while
                    // Transparent is false. IsFormatTypeAssignableIfNotTransparent gives the same
                    // answer but ignores transparency.
                    if (this.Transparent)
                        return (formatType == FormatType.Font) || (formatType == FormatType.Pen);
                    else
                        return (formatType == FormatType.Fill) || (formatType == FormatType.Font) || (formatType == FormatType.Pen);
                    
                case LayerType.Line: 
                    return (formatType == FormatType.Font) || (formatType == FormatType.Pen);
                case LayerType.Point: 
                    return (formatType == FormatType.Font) || (formatType == FormatType.Symbol);
                case LayerType.Object:
                    return (formatType == FormatType.Fill) || (formatType == FormatType.Font) || (formatType == FormatType.Pen) || (formatType == FormatType.Shadow);
            }
            return false;
        }

        /// <summary>
        /// Answers as if the layer were not transparent. It matches
        /// IsFormatTypeAssignableAsIndividualAttribute except that the Polygon case always allows
        /// Fill.
        /// </summary>
        public bool IsFormatTypeAssignableIfNotTransparent(FormatType formatType)
        {
            switch (this.MapLayer.Layer.Type)
            {
                case LayerType.Unknown:
                    return false;
                case LayerType.Polygon:
                    return (formatType == FormatType.Fill) || (formatType == FormatType.Font) || (formatType == FormatType.Pen);
                    
                case LayerType.Line: 
                    return (formatType == FormatType.Font) || (formatType == FormatType.Pen);
                case LayerType.Point: 
                    return (formatType == FormatType.Font) || (formatType == FormatType.Symbol);
                case LayerType.Object:
                    return (formatType == FormatType.Fill) || (formatType == FormatType.Font) || (formatType == FormatType.Pen) || (formatType == FormatType.Shadow);
            }
            return false;
        }

        public bool Transparent
        {
            get
            {
                // Object layers are never transparent. Reading the flag does not touch the
                // renderer, and setting it is ignored for them.
                if (this.MapLayer.Layer.Type == LayerType.Object)
                    return false;
                else
                    return (bool)Renderer.GetParameter("TRANSPARENT");
            }
            set
            {
                if (this.MapLayer.Layer.Type != LayerType.Object)
                    Renderer.SetParameter("TRANSPARENT", value);
            }
        }
        
        /// <summary>
        /// Replaces the renderer that all later Get/Set calls go through.
        /// </summary>
        internal void UpdateRenderer(ILayerRenderer ilr)
        {
            this.Renderer = ilr;
        }
        

        
        #endregion
	}
}
