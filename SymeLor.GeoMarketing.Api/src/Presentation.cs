using System;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
/// <summary>
/// Provides access to the different presentation variants of a layer.
/// </summary>
/// <remarks>Does not support any exchange functionality (ICloneable etc.).</remarks>
public class Presentation
{
    private MapLayer _MapLayer;
    private SymeLor.GeoMarketing.Interfaces.ILayerRenderer _Renderer;
    private LayerPresentationType _Type;
    private Presentations _Presentations;

    /// <summary>
    /// Presentation Type
    /// </summary>
    public LayerPresentationType Type { get { return _Type; } }

    /// <summary>
    /// <para>Use this Method to make the current Presentation, the active Variant.</para>
    /// </summary>
    public void Activate()
    {
        // Activation is delegated to the owning Presentations collection, which decides which
        // variant is active.
        _Presentations.PresentationActivated(this);
    }
    /// <summary>
    ///	<para>Establishes a range table in accordance with the indicated range parameters.</para>      
    /// <para>Ranges are used for colouring with solid colors, for exploiting objects with value intervals and dynamic colouring with formulas.</para>
    /// </summary>
    /// <param name="ColumnKey"></param>
    /// <param name="CalcMode"></param>
    /// <param name="BoundsMode"></param>
    /// <param name="ranges"></param>
    public void CreateRanges(string ColumnKey, RangeCalcMode CalcMode, RangeBoundsMode BoundsMode, Range[] ranges)
    {
        // CreateRanges and CountObjectsInRanges forward directly to the layer, so ranges belong to
        // the MapLayer and not to this variant.
        _MapLayer.CreateRanges(ColumnKey, CalcMode, BoundsMode, ranges);
    }
    /// <summary>
    /// Counts the number of RealGraph objects that are in the passed Ranges
    /// </summary>
    /// <param name="ColumnKey"></param>
    /// <param name="ranges"></param>
    /// <param name="BoundsMode"></param>
    /// <returns></returns>
    public int[] CountObjectsInRanges(string ColumnKey, Range[] ranges, RangeBoundsMode BoundsMode)
    {
        return _MapLayer.CountObjectsInRanges(ColumnKey, ranges, BoundsMode);
    }
    /// <summary>
    /// The Presentations Maplayer
    /// </summary>
    public MapLayer MapLayer { get { return _MapLayer; } }

    /// <summary>
    /// Indicates whether the current individual presentation's renderer uses individual pens.
    /// </summary>
    public bool IndividualPensVisible 
    { 
        get
        {
           // An Object layer always reports individual pens, brushes and symbols, without asking
           // the renderer.
           if (this._MapLayer.Layer.Type == LayerType.Object)
                return true;
            else
                return _Renderer.UsesIndividualPens;
        } 
    }

    /// <summary>
    /// Indicates whether the current individual presentations renderer uses individual brushes.
    /// </summary>
    public bool IndividualBrushsVisible
    {
        get
        {
            // Object layers answer true here too, whatever the renderer reports.
            if (this._MapLayer.Layer.Type == LayerType.Object)
                return true;
            else
                return _Renderer.UsesIndividualBrushes;
        }
    }


    /// <summary>
    /// Indicates whether the current individual presentation's renderer has different symbols for different RealGraph objects.
    /// </summary>
    public bool IndividualSymbolsVisible
    {
        get
        {
            // The same Object-layer override applies to symbols.
            if (this._MapLayer.Layer.Type == LayerType.Object)
                return true;
            else
                return _Renderer.UsesIndividualSymbols;
        }
    }

    /// <summary>
    /// checks if given Attribute is an individual attribute
    /// </summary>
    /// <param name="formatType">Attribute to check</param>
    /// <returns>true if the attribute is an individual attribute</returns>
    public virtual bool IsFormatTypeUsedForColoring(FormatType formatType)
    {           
            // The base answer is false for every format type. Variants that support individual
            // attributes override this.
            return false;           
    }


    /// <summary>
    /// checks if given Attribute is an individual attribute
    /// </summary>
    /// <param name="formatType">Attribute to check</param>
    /// <returns>true if the attribute is an individual attribute</returns>
    public virtual bool IsFormatTypeAssignableAsIndividualAttribute(FormatType formatType)
    {         
            return false;
    }

    /// <summary>
    /// Enables additionally the possibility to assign individual bgcolors 
    /// from now on, that means individual bgbrushes are used.
    /// </summary>
    public virtual void EnableIndividualBrushes()
    {

    }



    #region internal stuff

    /// <summary>
    /// Created only by the API with its owning layer, renderer and collection. The Renderer setter
    /// later allows the renderer to be swapped.
    /// </summary>
    internal Presentation(MapLayer ml, SymeLor.GeoMarketing.Interfaces.ILayerRenderer ilr, LayerPresentationType type, Presentations presentations)
    {
        _MapLayer = ml;
        _Renderer = ilr;
        _Type = type;
        _Presentations = presentations;
    }
    internal SymeLor.GeoMarketing.Interfaces.ILayerRenderer Renderer
    {
        get
        {
            return _Renderer;
        }
        set
        {
            _Renderer = value;
        }
    }                
    #endregion
	}
}
