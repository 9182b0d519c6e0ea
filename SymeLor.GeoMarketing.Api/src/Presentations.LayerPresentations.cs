/*
 * Maps a map layer's backend renderer list onto typed presentation objects and tracks which one is
 * active. Each presentation getter checks whether the layer type allows it, looks for a backend
 * renderer with the matching numeric code (and, for codes shared by two presentations, matching
 * DATA settings), adds a renderer when none is found, and caches the wrapper it builds. Init runs
 * once at construction and activates the presentation that matches the backend's current active
 * renderer. PresentationActivated goes the other way: it turns a presentation type into a renderer
 * code and activates the first backend renderer that fits. A handler on the backend's Changed
 * event refreshes the individual presentation's renderer and works out the saved active type again
 * from the renderer list.
 */
using System;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    #region --- Presentations-Class ---
    /// <summary> This class exposes all available presentations
    /// <para>This class is a property of <see cref="MapLayer"/></para>
    /// </summary>
    public class Presentations
    {
        #region --- Member variables ---

        // Renderer types
        private const ushort RENDERER_TYPE_INDIVIDUAL = 1;
        /// <summary>
        /// Numeric renderer codes, compared with ILayerRenderer.Type and passed to AddRenderer.
        /// Some codes back two presentations each: 12 (Abc and AbcLimited), 13 (distance to next or
        /// matched location), 14 (radial and matched radial), 15 and 16 (star and Rubini, each as
        /// distances or characteristics). For those codes the renderer's DATA parameter tells the
        /// two variants apart, so every lookup, activation and type mapping for them must read DATA
        /// as well as the code.
        /// </summary>
        private const ushort RENDERER_TYPE_SIMPLE = 3;
        private const ushort RENDERER_TYPE_PORTFOLIO = 4;
        private const ushort RENDERER_TYPE_CHARACTERISTICS = 5;
        private const ushort RENDERER_TYPE_SYMBOL = 6;
        private const ushort RENDERER_TYPE_SYMBOLPORTFOLIO = 7;
        private const ushort RENDERER_TYPE_DOTDENSITY = 8;
        private const ushort RENDERER_TYPE_GRID = 9;
        private const ushort RENDERER_TYPE_PRISM = 10;
        private const ushort RENDERER_TYPE_CHARTS = 11;
        private const ushort RENDERER_TYPE_ABC = 12;
        private const ushort RENDERER_TYPE_DISTANCE_TO_LOCATION = 13;
        private const ushort RENDERER_TYPE_RADIAL = 14;
        private const ushort RENDERER_TYPE_STAR = 15;
        private const ushort RENDERER_TYPE_RUBINI = 16;
        private const ushort RENDERER_TYPE_PICTOGRAM = 17;
        private const ushort RENDERER_TYPE_SYMBOL3DPORTFOLIO = 18;
        private const ushort RENDERER_TYPE_DELAUNAY = 19;
        private const ushort RENDERER_TYPE_STREAM = 20;
        private const ushort RENDERER_TYPE_CLUSTER = 21;
        /// <summary>
        /// Code used in place of the individual code whenever the layer's type is LayerType.Object.
        /// The Individual getter, PresentationActivated and the Changed handler all switch to it
        /// for such layers, and Init and GetPresentationType map it back to the individual
        /// presentation.
        /// </summary>
        private const ushort RENDERER_TYPE_OBJECT = 255;
        
        /// <summary>
        /// Owning map layer, set once in the constructor. Every lookup reads its Layer.Type and its
        /// BackendMapLayer renderer list, and every presentation is built with it.
        /// </summary>
        private MapLayer _MapLayer;

        // saved type of presentation to reactivate it
        private LayerPresentationType _ActivePresentation;

        /// <summary>
        /// Lazily built presentation caches, one per presentation kind. Each stays null until its
        /// getter first runs. For every kind except Individual, the getter replaces the cached
        /// wrapper whenever no matching renderer is found in the backend list at the time of the
        /// call.
        /// </summary>
        private IndividualPresentation _Individual;
        private SimplePresentation _Simple;
        private PrismPresentation _Prism;
        private ChartPresentation _Charts;
        private GridPresentation _Grid;
        private PortfolioPresentation _Portfolio;
        private CharacteristicsPresentation _Characteristics;
        private SymbolPresentation _Symbol;
        private SymbolPortfolioPresentation _SymbolPortfolio;
        private DotDensityPresentation _DotDensity;
        private AbcPresentation _Abc;
        private AbcLimitedPresentation _AbcLimited;
        private DistanceToNextLocationPresentation _DistanceToNextLocation;
        private DistanceToMatchedLocationPresentation _DistanceToMatchedLocation;
        private RadialPresentation _Radial;
        private MatchedRadialPresentation _MatchedRadial;
        private StarDistancesPresentation _StarDistances;
        private StarCharacteristicsPresentation _StarCharacteristics;
        private RubiniDistancesPresentation _RubiniDistances;
        private RubiniCharacteristicsPresentation _RubiniCharacteristics;
        private PictogramPresentation _Pictogram;
        private Symbol3DPortfolioPresentation _Symbol3DPortfolio;
        private DelaunayPresentation _Delaunay;
        private FlowPresentation _Stream;
        private ClusterPresentation _Cluster;

        #endregion --- Member variables ---

        #region
        /// <summary>
        /// The currently active presentation
        /// </summary>
        public Presentation ActivePresentation
        {
            // Resolves the saved type by calling the public getter for that kind. Reading this
            // property can therefore build a presentation and, when no matching renderer exists,
            // add one to the backend. It yields null when that getter refuses the current layer
            // type, for example Prism on a Point layer.
            get
            {
                switch (_ActivePresentation)
                {
                    case LayerPresentationType.Individual:
                        return Individual;
                    case LayerPresentationType.Simple:
                        return Simple;
                    case LayerPresentationType.Prism:
                        return Prism;
                    case LayerPresentationType.Charts:
                        return Charts;
                    case LayerPresentationType.Grid:
                        return Grid;
                    case LayerPresentationType.Portfolio:
                        return Portfolio;
                    case LayerPresentationType.Characteristics:
                        return Characteristics;
                    case LayerPresentationType.Symbol:
                        return Symbol;
                    case LayerPresentationType.SymbolPortfolio:
                        return SymbolPortfolio;
                    case LayerPresentationType.DotDensity:
                        return DotDensity;
                    case LayerPresentationType.Abc:
                        return Abc;
                    case LayerPresentationType.AbcLimited:
                        return AbcLimited;
                    case LayerPresentationType.DistanceToNextLocation:
                        return DistanceToNextLocation;
                    case LayerPresentationType.DistanceToMatchedLocation:
                        return DistanceToMatchedLocation;
                    case LayerPresentationType.Radial:
                        return Radial;
                    case LayerPresentationType.MatchedRadial:
                        return MatchedRadial;
                    case LayerPresentationType.StarDistances:
                        return StarDistances;
                    case LayerPresentationType.StarCharacteristics:
                        return StarCharacteristics;
                    case LayerPresentationType.RubiniDistances:
                        return RubiniDistances;
                    case LayerPresentationType.RubiniCharacteristics:
                        return RubiniCharacteristics;
                    case LayerPresentationType.Pictogram:
                        return Pictogram;
                    case LayerPresentationType.Symbol3DPortfolio:
                        return Symbol3DPortfolio;
                    case LayerPresentationType.Delaunay:
                        return Delaunay;
                    case LayerPresentationType.Stream:
                        return Stream;
                    case LayerPresentationType.Cluster:
                        return Cluster;
                }

                // Reached only when the saved type matches none of the cases above.
                return null;
            }
        }

        /// <summary>
        /// The individual presentation
        /// </summary>
        public IndividualPresentation Individual
        {
            // Unlike the other getters, this one never refuses a layer type and never adds a
            // backend renderer. It looks up code 255 on Object layers and code 1 otherwise, and
            // passes on whatever the lookup returns, including null when the list has no such
            // code. Once built, the cached object is returned on every later call without a new
            // lookup. The Changed handler keeps its renderer current.
            get
            {                
                if (_Individual == null)
                {
                    ushort rendererType = (_MapLayer.Layer.Type == LayerType.Object) ? RENDERER_TYPE_OBJECT : RENDERER_TYPE_INDIVIDUAL;
                    ILayerRenderer renderer = GetRendererFromList(rendererType);
                    _Individual = new IndividualPresentation(_MapLayer, renderer, this);
                    return _Individual;
                }
                else
                {
                    return _Individual;
                }
            }
        }

        /// <summary>
        /// The simple presentation
        /// </summary>
        public SimplePresentation Simple
        {
            // Pattern shared by the remaining getters: refuse unsupported layer types, look up a
            // matching renderer, and rebuild the cached wrapper when it is missing or when no
            // matching renderer exists. Example: on the first call with no code-3 renderer in the
            // list, the getter adds one through AddRenderer, reads it back at the returned index
            // and caches a new wrapper. A second call finds that renderer and returns the same
            // object. If the renderer later leaves the list, the next call adds another one and
            // replaces the cache.
            get
            {
                if (_MapLayer.Layer.Type == LayerType.Object)
                {
                    // not available for OBJECT type layer!
                    return null;
                }

                // The lookup runs on every call, before the cache is consulted, because the cache
                // is only reused while a renderer of this code is still in the backend list.
                ILayerRenderer renderer = GetRendererFromList(RENDERER_TYPE_SIMPLE);

                if ((_Simple == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        // AddRenderer returns the new renderer's position in Renderers, and that
                        // position is used to fetch the renderer just added.
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_SIMPLE);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    // When the cache was empty but a renderer was found, nothing is added to the
                    // backend; the new wrapper is built around the existing renderer. When both a
                    // cache and a renderer exist, the cached object is returned unchanged.
                    _Simple = new SimplePresentation(_MapLayer, renderer, this);
                }
                return _Simple;
            }
        }

        /// <summary>
        /// The prism presentation
        /// </summary>
        public PrismPresentation Prism
        {
            get
            {
                // Prism is offered only for LayerType.Individual layers, a narrower rule than the
                // Object-only exclusion most getters use. Point, Object and every other layer type
                // get null.
                if (_MapLayer.Layer.Type != LayerType.Individual)
                {
                    // only available for individual type
                    return null;
                }

                ILayerRenderer renderer = GetRendererFromList(RENDERER_TYPE_PRISM);

                if ((_Prism == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_PRISM);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _Prism = new PrismPresentation(_MapLayer, renderer, this);
                }
                return _Prism;
            }
        }

        /// <summary>
        /// The chart presentation
        /// </summary>
        public ChartPresentation Charts
        {
            get
            {
                if (_MapLayer.Layer.Type == LayerType.Object)
                {
                    // not available for OBJECT type layer!
                    return null;
                }

                ILayerRenderer renderer = GetRendererFromList(RENDERER_TYPE_CHARTS);

                if ((_Charts == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_CHARTS);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _Charts = new ChartPresentation(_MapLayer, renderer, this);
                }
                return _Charts;
            }
        }

        /// <summary>
        /// The grid presentation
        /// </summary>
        public GridPresentation Grid
        {
            get
            {
                if (_MapLayer.Layer.Type == LayerType.Object)
                {
                    // not available for OBJECT type layer!
                    return null;
                }

                ILayerRenderer renderer = GetRendererFromList(RENDERER_TYPE_GRID);

                if ((_Grid == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_GRID);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _Grid = new GridPresentation(_MapLayer, renderer, this);
                }
                return _Grid;
            }
        }

        /// <summary>
        /// The portfolio presentation
        /// </summary>
        public PortfolioPresentation Portfolio
        {
            get
            {
                if (_MapLayer.Layer.Type == LayerType.Object)
                {
                    // not available for OBJECT type layer!
                    return null;
                }

                ILayerRenderer renderer = GetRendererFromList(RENDERER_TYPE_PORTFOLIO);

                if ((_Portfolio == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_PORTFOLIO);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _Portfolio = new PortfolioPresentation(_MapLayer, renderer, this);
                }
                return _Portfolio;
            }
        }

        /// <summary>
        /// The characteristics presentation
        /// </summary>
        public CharacteristicsPresentation Characteristics
        {
            get
            {
                if (_MapLayer.Layer.Type == LayerType.Object)
                {
                    // not available for OBJECT type layer!
                    return null;
                }

                ILayerRenderer renderer = GetRendererFromList(RENDERER_TYPE_CHARACTERISTICS);

                if ((_Characteristics == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_CHARACTERISTICS);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _Characteristics = new CharacteristicsPresentation(_MapLayer, renderer, this);
                }
                return _Characteristics;
            }
        }

        /// <summary>
        /// The symbol presentation
        /// </summary>
        public SymbolPresentation Symbol
        {
            get
            {
                if (_MapLayer.Layer.Type == LayerType.Object)
                {
                    // not available for OBJECT type layer!
                    return null;
                }

                ILayerRenderer renderer = GetRendererFromList(RENDERER_TYPE_SYMBOL);

                if ((_Symbol == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_SYMBOL);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _Symbol = new SymbolPresentation(_MapLayer, renderer, this);
                }

                return _Symbol;
            }
        }

        /// <summary>
        /// The symbol portfolio presentation
        /// </summary>
        public SymbolPortfolioPresentation SymbolPortfolio
        {
            get
            {
                if (_MapLayer.Layer.Type == LayerType.Object)
                {
                    // not available for OBJECT type layer!
                    return null;
                }

                ILayerRenderer renderer = GetRendererFromList(RENDERER_TYPE_SYMBOLPORTFOLIO);

                if ((_SymbolPortfolio == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_SYMBOLPORTFOLIO);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _SymbolPortfolio = new SymbolPortfolioPresentation(_MapLayer, renderer, this);
                }
                return _SymbolPortfolio;
            }
        }

        /// <summary>
        /// The dot density presentation
        /// </summary>
        public DotDensityPresentation DotDensity
        {
            get
            {
                // Same Individual-only rule as Prism; every other layer type gets null and no
                // renderer is added.
                if (_MapLayer.Layer.Type != LayerType.Individual)
                {
                    // only available for individual type
                    return null;
                }

                ILayerRenderer renderer = GetRendererFromList(RENDERER_TYPE_DOTDENSITY);

                if ((_DotDensity == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_DOTDENSITY);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _DotDensity = new DotDensityPresentation(_MapLayer, renderer, this);
                }
                return _DotDensity;
            }
        }

        /// <summary>
        /// The Abc presentation
        /// </summary>
        public AbcPresentation Abc
        {
            get
            {
                if (_MapLayer.Layer.Type == LayerType.Object)
                {
                    // not available for OBJECT type layer!
                    return null;
                }

                // Abc and AbcLimited share renderer code 12, so this lookup also checks the DATA
                // settings. Passing false asks for a code-12 renderer whose GroupByColumnID is -1.
                ILayerRenderer renderer = GetAbcRendererFromList(false);

                if ((_Abc == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        // A code-12 renderer is added whenever none with the wanted grouping
                        // setting exists, even if a code-12 renderer with the other setting is
                        // already in the list. The list can therefore hold one of each variant.
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_ABC);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _Abc = new AbcPresentation(_MapLayer, renderer, this);
                }
                return _Abc;
            }
        }

        /// <summary>
        /// The AbcLimited presentation
        /// </summary>
        public AbcLimitedPresentation AbcLimited
        {
            get
            {
                if (_MapLayer.Layer.Type == LayerType.Object)
                {
                    // not available for OBJECT type layer!
                    return null;
                }

                // Passing true asks for a code-12 renderer whose GroupByColumnID is not -1. When
                // none fits, the same code as Abc is added.
                ILayerRenderer renderer = GetAbcRendererFromList(true);

                if ((_AbcLimited == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_ABC);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _AbcLimited = new AbcLimitedPresentation(_MapLayer, renderer, this);
                }
                return _AbcLimited;
            }
        }

        /// <summary>
        /// The DistanceToNextLocation presentation
        /// </summary>
        public DistanceToNextLocationPresentation DistanceToNextLocation
        {
            get
            {
                if (_MapLayer.Layer.Type == LayerType.Object)
                {
                    // not available for OBJECT type layer!
                    return null;
                }

                // The distance presentations share code 13. Passing false asks for a renderer
                // whose LocalMatchColumnID and LocationMatchColumnID are both -1.
                ILayerRenderer renderer = GetDistanceToLocationRendererFromList(false);

                if ((_DistanceToNextLocation == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_DISTANCE_TO_LOCATION);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _DistanceToNextLocation = new DistanceToNextLocationPresentation(_MapLayer, renderer, this);
                }
                return _DistanceToNextLocation;
            }
        }

        /// <summary>
        /// The DistanceToMatchedLocation presentation
        /// </summary>
        public DistanceToMatchedLocationPresentation DistanceToMatchedLocation
        {
            get
            {
                if (_MapLayer.Layer.Type == LayerType.Object)
                {
                    // not available for OBJECT type layer!
                    return null;
                }

                // Passing true asks for a code-13 renderer with both match column IDs set, that
                // is, neither equal to -1.
                ILayerRenderer renderer = GetDistanceToLocationRendererFromList(true);

                if ((_DistanceToMatchedLocation == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_DISTANCE_TO_LOCATION);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _DistanceToMatchedLocation = new DistanceToMatchedLocationPresentation(_MapLayer, renderer, this);
                }
                return _DistanceToMatchedLocation;
            }
        }

        /// <summary>
        /// The Radial presentation
        /// </summary>
        public RadialPresentation Radial
        {
            get
            {
                if (_MapLayer.Layer.Type == LayerType.Object)
                {
                    // not available for OBJECT type layer!
                    return null;
                }

                // Radial and MatchedRadial share code 14 and are told apart by the same two match
                // column IDs as the distance presentations.
                ILayerRenderer renderer = GetRadialRendererFromList(false);

                if ((_Radial == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_RADIAL);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _Radial = new RadialPresentation(_MapLayer, renderer, this);
                }
                return _Radial;
            }
        }

        /// <summary>
        /// The MatchedRadial presentation
        /// </summary>
        public MatchedRadialPresentation MatchedRadial
        {
            get
            {
                if (_MapLayer.Layer.Type == LayerType.Object)
                {
                    // not available for OBJECT type layer!
                    return null;
                }

                ILayerRenderer renderer = GetRadialRendererFromList(true);

                if ((_MatchedRadial == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_RADIAL);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _MatchedRadial = new MatchedRadialPresentation(_MapLayer, renderer, this);
                }
                return _MatchedRadial;
            }
        }

        /// <summary>
        /// The StarDistances presentation
        /// </summary>
        public StarDistancesPresentation StarDistances
        {
            get
            {
                if (_MapLayer.Layer.Type == LayerType.Object)
                {
                    // not available for OBJECT type layer!
                    return null;
                }

                // The star presentations share code 15. Passing false asks for a renderer whose
                // DATA has FormatByValue false; StarCharacteristics passes true for FormatByValue
                // true.
                ILayerRenderer renderer = GetStarRubiniRendererFromList(RENDERER_TYPE_STAR, false);

                if ((_StarDistances == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_STAR);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _StarDistances = new StarDistancesPresentation(_MapLayer, renderer, this);
                }
                return _StarDistances;
            }
        }

        /// <summary>
        /// The StarCharacteristics presentation
        /// </summary>
        public StarCharacteristicsPresentation StarCharacteristics
        {
            get
            {
                if (_MapLayer.Layer.Type == LayerType.Object)
                {
                    // not available for OBJECT type layer!
                    return null;
                }

                ILayerRenderer renderer = GetStarRubiniRendererFromList(RENDERER_TYPE_STAR, true);

                if ((_StarCharacteristics == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_STAR);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _StarCharacteristics = new StarCharacteristicsPresentation(_MapLayer, renderer, this);
                }
                return _StarCharacteristics;
            }
        }

        /// <summary>
        /// The RubiniDistances presentation
        /// </summary>
        public RubiniDistancesPresentation RubiniDistances
        {
            get
            {
                if (_MapLayer.Layer.Type == LayerType.Object)
                {
                    // not available for OBJECT type layer!
                    return null;
                }


                // Rubini uses the same StarRubiniRendererData test as Star, with code 16.
                ILayerRenderer renderer = GetStarRubiniRendererFromList(RENDERER_TYPE_RUBINI, false);

                if ((_RubiniDistances == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_RUBINI);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _RubiniDistances = new RubiniDistancesPresentation(_MapLayer, renderer, this);
                }
                return _RubiniDistances;
            }
        }

        /// <summary>
        /// The RubiniCharacteristics presentation
        /// </summary>
        public RubiniCharacteristicsPresentation RubiniCharacteristics
        {
            get
            {
                if (_MapLayer.Layer.Type == LayerType.Object)
                {
                    // not available for OBJECT type layer!
                    return null;
                }


                ILayerRenderer renderer = GetStarRubiniRendererFromList(RENDERER_TYPE_RUBINI, true);

                if ((_RubiniCharacteristics == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_RUBINI);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _RubiniCharacteristics = new RubiniCharacteristicsPresentation(_MapLayer, renderer, this);
                }
                return _RubiniCharacteristics;
            }
        }

        /// <summary>
        /// The Pictogram presentation
        /// </summary>
        public PictogramPresentation Pictogram
        {
            get
            {
                if (_MapLayer.Layer.Type == LayerType.Object)
                {
                    // not available for OBJECT type layer!
                    return null;
                }


                ILayerRenderer renderer = GetRendererFromList(RENDERER_TYPE_PICTOGRAM);

                if ((_Pictogram == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_PICTOGRAM);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _Pictogram = new PictogramPresentation(_MapLayer, renderer, this);
                }
                return _Pictogram;
            }
        }

        /// <summary>
        /// The Symbol3DPortfolio presentation
        /// </summary>
        public Symbol3DPortfolioPresentation Symbol3DPortfolio
        {
            get
            {
                if (_MapLayer.Layer.Type == LayerType.Object)
                {
                    // not available for OBJECT type layer!
                    return null;
                }


                ILayerRenderer renderer = GetRendererFromList(RENDERER_TYPE_SYMBOL3DPORTFOLIO);

                if ((_Symbol3DPortfolio == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_SYMBOL3DPORTFOLIO);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _Symbol3DPortfolio = new Symbol3DPortfolioPresentation(_MapLayer, renderer, this);
                }
                return _Symbol3DPortfolio;
            }
        }

        /// <summary>
        /// The Delaunay presentation
        /// </summary>
        public DelaunayPresentation Delaunay
        {
            get
            {
                // Delaunay is the only getter limited to LayerType.Point. Every other layer type,
                // Object included, gets null.
                if (_MapLayer.Layer.Type != LayerType.Point)
                {
                    // not available for Delaunay because it is only supported for points onLayer!
                    return null;
                }


                ILayerRenderer renderer = GetRendererFromList(RENDERER_TYPE_DELAUNAY);

                if ((_Delaunay == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_DELAUNAY);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _Delaunay = new DelaunayPresentation(_MapLayer, renderer, this);
                }
                return _Delaunay;
            }
        }

        /// <summary>
        /// The stream presentation
        /// </summary>
        public FlowPresentation Stream
        {
            get
            {
                if (_MapLayer.Layer.Type == LayerType.Object)
                {
                    // not available for OBJECT type layer!
                    return null;
                }


                ILayerRenderer renderer = GetRendererFromList(RENDERER_TYPE_STREAM);

                if ((_Stream == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_STREAM);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _Stream = new FlowPresentation(_MapLayer, renderer, this);
                }
                return _Stream;
            }
        }

        /// <summary>
        /// The cluster presentation
        /// </summary>
        public ClusterPresentation Cluster
        {
            get
            {
                // Cluster has no layer-type check, so it is built for every layer type, Object
                // included.
                ILayerRenderer renderer = GetRendererFromList(RENDERER_TYPE_CLUSTER);

                if ((_Cluster == null) || (renderer == null))
                {
                    if (renderer == null)
                    {
                        int index = _MapLayer.BackendMapLayer.AddRenderer(RENDERER_TYPE_CLUSTER);
                        renderer = _MapLayer.BackendMapLayer.Renderers[index];
                    }

                    _Cluster = new ClusterPresentation(_MapLayer, renderer, this);
                }
                return _Cluster;
            }
        }
        #endregion

        /// <summary> 
        /// internal constructor 
        /// </summary>
        internal Presentations(MapLayer ml)
        {
            // The layer must be set first, because both the subscription and Init below read its
            // BackendMapLayer.
            _MapLayer = ml;

            // All caches start empty; each getter fills its own entry on first use.
            _Individual = null;
            _Simple = null;
            _Prism = null;
            _Charts = null;
            _Grid = null;
            _Portfolio = null;
            _Characteristics = null;
            _Symbol = null;
            _SymbolPortfolio = null;
            _DotDensity = null;
            _Abc = null;
            _AbcLimited = null;
            _DistanceToNextLocation = null;
            _DistanceToMatchedLocation = null;
            _Radial = null;
            _MatchedRadial = null;
            _StarDistances = null;
            _StarCharacteristics = null;
            _RubiniDistances = null;
            _RubiniCharacteristics = null;
            _Pictogram = null;
            _Symbol3DPortfolio = null;
            _Delaunay = null;
            _Stream = null;
            _Cluster = null;


            // Subscribed before Init runs, so any Changed event the backend raises while Init
            // activates a presentation already reaches the handler.
            _MapLayer.BackendMapLayer.Changed += new ChangeEventHandler(Handle_BackendMapLayer_Changed);

            // Init runs a getter, which can add a backend renderer when none matches, and then
            // calls Activate on the presentation it returns.
            Init();
        }
        //-----------------------------------------------------------------------
        /// <summary> 
        /// Init 
        /// </summary>
        private void Init()
        {


            // select active presentation
            switch (_MapLayer.BackendMapLayer.ActiveRenderer.Type)
            {
                // Chooses the presentation for the backend's current active renderer. A code that
                // none of the cases lists activates nothing here.
                case RENDERER_TYPE_INDIVIDUAL:
                    Individual.Activate();
                    break;
                // Object layers use code 255 for what is otherwise the individual presentation, so
                // both codes activate Individual.
                case RENDERER_TYPE_OBJECT:
                    Individual.Activate();
                    break;
                case RENDERER_TYPE_SIMPLE:
                    Simple.Activate();
                    break;
                case RENDERER_TYPE_PRISM:
                    Prism.Activate();
                    break;
                case RENDERER_TYPE_CHARTS:
                    Charts.Activate();
                    break;
                case RENDERER_TYPE_GRID:
                    Grid.Activate();
                    break;
                case RENDERER_TYPE_PORTFOLIO:
                    Portfolio.Activate();
                    break;
                case RENDERER_TYPE_CHARACTERISTICS:
                    Characteristics.Activate();
                    break;
                case RENDERER_TYPE_SYMBOL:
                    Symbol.Activate();
                    break;
                case RENDERER_TYPE_SYMBOLPORTFOLIO:
                    SymbolPortfolio.Activate();
                    break;
                case RENDERER_TYPE_DOTDENSITY:
                    DotDensity.Activate();
                    break;
                case RENDERER_TYPE_ABC:
                    // Shared codes need the DATA parameter to pick a presentation. Example:
                    // GroupByColumnID 4 activates AbcLimited, and GroupByColumnID -1 activates
                    // Abc.
                    AbcRendererData DataAbc = (AbcRendererData)_MapLayer.BackendMapLayer.ActiveRenderer.GetParameter("DATA");
                    if (DataAbc.GroupByColumnID != -1)
                    {
                        AbcLimited.Activate();
                    }
                    else
                    {
                        Abc.Activate();
                    }
                    break;
                case RENDERER_TYPE_DISTANCE_TO_LOCATION:
                    LocationDistanceRendererData DataDistancate = (LocationDistanceRendererData)_MapLayer.BackendMapLayer.ActiveRenderer.GetParameter("DATA");

                    // Both match columns must be set for the matched variant; if either one is -1,
                    // the next-location variant is chosen.
                    if (DataDistancate.LocalMatchColumnID != -1 && DataDistancate.LocationMatchColumnID != -1)
                    {
                        DistanceToMatchedLocation.Activate();
                    }
                    else
                    {
                        DistanceToNextLocation.Activate();
                    }
                    break;
                case RENDERER_TYPE_RADIAL:
                    RadialRendererData DataRadial = (RadialRendererData)_MapLayer.BackendMapLayer.ActiveRenderer.GetParameter("DATA");
                    // Same two-column rule as the distance case, applied to RadialRendererData.
                    if (DataRadial.LocalMatchColumnID != -1 && DataRadial.LocationMatchColumnID != -1)
                    {

                        MatchedRadial.Activate();
                    }
                    else
                    {
                        Radial.Activate();
                    }
                    break;
                case RENDERER_TYPE_STAR:
                    StarRubiniRendererData DataStar = (StarRubiniRendererData)_MapLayer.BackendMapLayer.ActiveRenderer.GetParameter("DATA");
                    // FormatByValue true selects the characteristics variant and false selects the
                    // distances variant.
                    if (DataStar.FormatByValue)
                    {
                        StarCharacteristics.Activate();
                    }
                    else
                    {
                        StarDistances.Activate();
                    }
                    break;
                case RENDERER_TYPE_RUBINI:
                    // Rubini uses the same StarRubiniRendererData and the same FormatByValue rule
                    // as Star.
                    StarRubiniRendererData DataRubini = (StarRubiniRendererData)_MapLayer.BackendMapLayer.ActiveRenderer.GetParameter("DATA");
                    if (DataRubini.FormatByValue)
                    {
                        RubiniCharacteristics.Activate();
                    }
                    else
                    {
                        RubiniDistances.Activate();
                    }
                    break;
                case RENDERER_TYPE_PICTOGRAM:
                    Pictogram.Activate();
                    break;
                case RENDERER_TYPE_SYMBOL3DPORTFOLIO:
                    Symbol3DPortfolio.Activate();
                    break;
                case RENDERER_TYPE_DELAUNAY:
                    Delaunay.Activate();
                    break;
                case RENDERER_TYPE_STREAM:
                    Stream.Activate();
                    break;
                // Activated for every layer type, since the Cluster getter never returns null.
                case RENDERER_TYPE_CLUSTER:
                    Cluster.Activate();
                    break;
                    
            }
        }

        #region --- FindActivate Helpers ---
        /// <summary>
        /// Returns the first renderer, in backend list order, whose Type equals the given code. It
        /// returns null when none matches, including when the list is empty. Any later renderer
        /// with the same code is never returned.
        /// </summary>
        private ILayerRenderer GetRendererFromList(ushort Type)
        {
            foreach(ILayerRenderer renderer in _MapLayer.BackendMapLayer.Renderers)
            {
                if(renderer.Type == Type)
                {
                    return renderer;
                }
            }
            return null;
        }
        /// <summary>
        /// Scans code-12 renderers only and reads each one's DATA parameter as AbcRendererData. The
        /// first renderer whose grouping setting fits the request wins; null means none fits.
        /// </summary>
        private ILayerRenderer GetAbcRendererFromList(bool limited)
        { 
            foreach (ILayerRenderer renderer in _MapLayer.BackendMapLayer.Renderers)
            {
                if (renderer.Type == RENDERER_TYPE_ABC)
                {
                    AbcRendererData data = (AbcRendererData)renderer.GetParameter("DATA");
                    // limited true accepts any GroupByColumnID other than -1, and limited false
                    // accepts exactly -1. Every code-12 renderer therefore fits exactly one of the
                    // two requests.
                    if ((limited && (data.GroupByColumnID != -1) || (!limited && (data.GroupByColumnID == -1))))
                    {
                        return renderer;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the first code-13 renderer whose match columns fit the request, or null when
        /// none does.
        /// </summary>
        private ILayerRenderer GetDistanceToLocationRendererFromList(bool locationsMatched)
        {
            foreach (ILayerRenderer renderer in _MapLayer.BackendMapLayer.Renderers)
            {
                if (renderer.Type == RENDERER_TYPE_DISTANCE_TO_LOCATION)
                {
                    LocationDistanceRendererData data = (LocationDistanceRendererData)renderer.GetParameter("DATA");
                    // A matched request needs both IDs other than -1, and an unmatched request
                    // needs both equal to -1. A renderer with exactly one ID at -1 fits neither
                    // request.
                    if ((locationsMatched && ((data.LocalMatchColumnID != -1) && (data.LocationMatchColumnID != -1))) || (!locationsMatched && ((data.LocalMatchColumnID == -1) && (data.LocationMatchColumnID == -1))))
                    {
                        return renderer;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Same rule as the distance lookup, applied to code-14 renderers and RadialRendererData.
        /// </summary>
        private ILayerRenderer GetRadialRendererFromList(bool locationsMatched)
        {
            foreach (ILayerRenderer renderer in _MapLayer.BackendMapLayer.Renderers)
            {
                if (renderer.Type == RENDERER_TYPE_RADIAL)
                {
                    RadialRendererData data = (RadialRendererData)renderer.GetParameter("DATA");
                    if ((locationsMatched && ((data.LocalMatchColumnID != -1) && (data.LocationMatchColumnID != -1))) || (!locationsMatched && ((data.LocalMatchColumnID == -1) && (data.LocationMatchColumnID == -1))))
                    {
                        return renderer;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Shared by Star and Rubini: the code is passed in, and both read StarRubiniRendererData.
        /// </summary>
        private ILayerRenderer GetStarRubiniRendererFromList(ushort Type, bool Characteristics)
        {
            foreach (ILayerRenderer renderer in _MapLayer.BackendMapLayer.Renderers)
            {
                if (renderer.Type == Type)
                {
                    StarRubiniRendererData data = (StarRubiniRendererData)renderer.GetParameter("DATA");
                    // Because && binds tighter than ||, this reads as (Characteristics and
                    // FormatByValue) or (not Characteristics and not FormatByValue). In other
                    // words, the flag must equal FormatByValue.
                    if (Characteristics && data.FormatByValue || !Characteristics && !data.FormatByValue)
                    {
                        return renderer;
                    }
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Makes the backend's active renderer follow a presentation. It records the presentation's
        /// type, turns it into a renderer code, and walks Renderers by index so ActivateRenderer
        /// can be given the position of the first renderer that fits. For shared codes, the DATA
        /// settings must also fit the presentation variant. When no renderer fits, nothing is
        /// activated, but the saved type has already changed.
        /// </summary>
        internal void PresentationActivated(Presentation p)
        {
            _ActivePresentation = p.Type;

            // On Object layers the code is always 255, whatever presentation is passed, so any
            // presentation on such a layer activates the first code-255 renderer. The layer type
            // is read from the presentation's own MapLayer.
            ushort type = (p.MapLayer.Layer.Type == LayerType.Object) ? RENDERER_TYPE_OBJECT : GetRendererType(p.Type);

            // The array is read once, and the loop index is the position ActivateRenderer takes.
            ILayerRenderer[] renderers = _MapLayer.BackendMapLayer.Renderers;
            for (int index = 0; index < renderers.Length; index++)
            {
                ILayerRenderer renderer = renderers[index];
                
                if (renderer.Type == type) 
                {
                    // Only codes 12 to 16 carry two variants. For each of them, the DATA check
                    // mirrors the matching finder, so the renderer activated here is the one the
                    // getter would find. Example: for AbcLimited with renderers [Abc with
                    // GroupByColumnID -1, Abc with GroupByColumnID 7], index 0 is skipped and
                    // index 1 is activated.
                    if (type == RENDERER_TYPE_ABC)
                    {

                        AbcRendererData data = (AbcRendererData)renderer.GetParameter("DATA");
                        // AbcLimited accepts a renderer with a grouping column and Abc accepts one
                        // without. A code-12 renderer that fits the other variant is skipped, and
                        // the scan goes on.
                        if ((p.Type == LayerPresentationType.AbcLimited && data.GroupByColumnID != -1) || (p.Type == LayerPresentationType.Abc && data.GroupByColumnID == -1))
                        {
                            _MapLayer.BackendMapLayer.ActivateRenderer(index);
                            break;
                        }
                    }
                    else if (type == RENDERER_TYPE_DISTANCE_TO_LOCATION)
                    {
                        LocationDistanceRendererData data = (LocationDistanceRendererData)renderer.GetParameter("DATA");
                        // Both match columns must be set for DistanceToMatchedLocation, and both
                        // must be -1 for DistanceToNextLocation. Any other code-13 renderer is
                        // skipped.
                        if ((p.Type == LayerPresentationType.DistanceToMatchedLocation && (data.LocalMatchColumnID != -1) && (data.LocationMatchColumnID != -1)) || (p.Type == LayerPresentationType.DistanceToNextLocation && data.LocalMatchColumnID == -1 && data.LocationMatchColumnID == -1))
                        {
                            _MapLayer.BackendMapLayer.ActivateRenderer(index);
                            break;
                        }
                    }
                    else if (type == RENDERER_TYPE_RADIAL)
                    {
                        RadialRendererData data = (RadialRendererData)renderer.GetParameter("DATA");
                        if ((p.Type == LayerPresentationType.MatchedRadial && data.LocalMatchColumnID != -1 && data.LocationMatchColumnID != -1) || (p.Type == LayerPresentationType.Radial && data.LocalMatchColumnID == -1 && data.LocationMatchColumnID == -1))
                        {
                            _MapLayer.BackendMapLayer.ActivateRenderer(index);
                            break;
                        }

                    }
                    else if (type == RENDERER_TYPE_STAR)
                    {
                        StarRubiniRendererData data = (StarRubiniRendererData)renderer.GetParameter("DATA");
                        // The distances variant wants FormatByValue false and the characteristics
                        // variant wants it true. Rubini below applies the same test to code 16.
                        if ((p.Type == LayerPresentationType.StarDistances && !data.FormatByValue) || (p.Type == LayerPresentationType.StarCharacteristics && data.FormatByValue))
                        {
                            _MapLayer.BackendMapLayer.ActivateRenderer(index);
                            break;
                        }
                    }
                    else if (type == RENDERER_TYPE_RUBINI)
                    {
                        StarRubiniRendererData data = (StarRubiniRendererData)renderer.GetParameter("DATA");
                        if ((p.Type == LayerPresentationType.RubiniDistances && !data.FormatByValue) || (p.Type == LayerPresentationType.RubiniCharacteristics && data.FormatByValue))
                        {
                            _MapLayer.BackendMapLayer.ActivateRenderer(index);
                            break;
                        }
                    }
                    else
                    {
                        // Codes without variants activate the first renderer of that code. Every
                        // branch breaks at its first hit, so a later renderer with the same code
                        // is never activated.
                        _MapLayer.BackendMapLayer.ActivateRenderer(index);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Maps a presentation type to its renderer code. Each variant pair maps to one code; for
        /// example, both Radial and MatchedRadial give 14.
        /// </summary>
        private ushort GetRendererType(LayerPresentationType type)
        {
            switch (type)
            {
                case LayerPresentationType.Individual:
                    return RENDERER_TYPE_INDIVIDUAL;
                case LayerPresentationType.Simple:
                    return RENDERER_TYPE_SIMPLE;
                case LayerPresentationType.Prism:
                    return RENDERER_TYPE_PRISM;
                case LayerPresentationType.Charts:
                    return RENDERER_TYPE_CHARTS;
                case LayerPresentationType.Grid:
                    return RENDERER_TYPE_GRID;
                case LayerPresentationType.Portfolio:
                    return RENDERER_TYPE_PORTFOLIO;
                case LayerPresentationType.Characteristics:
                    return RENDERER_TYPE_CHARACTERISTICS;
                case LayerPresentationType.Symbol:
                    return RENDERER_TYPE_SYMBOL;
                case LayerPresentationType.SymbolPortfolio:
                    return RENDERER_TYPE_SYMBOLPORTFOLIO;
                case LayerPresentationType.DotDensity:
                    return RENDERER_TYPE_DOTDENSITY;
                case LayerPresentationType.Abc:
                    return RENDERER_TYPE_ABC;
                case LayerPresentationType.AbcLimited:
                    return RENDERER_TYPE_ABC;
                case LayerPresentationType.DistanceToNextLocation:
                    return RENDERER_TYPE_DISTANCE_TO_LOCATION;
                case LayerPresentationType.DistanceToMatchedLocation:
                    return RENDERER_TYPE_DISTANCE_TO_LOCATION;
                case LayerPresentationType.Radial:
                    return RENDERER_TYPE_RADIAL;
                case LayerPresentationType.MatchedRadial:
                    return RENDERER_TYPE_RADIAL;
                case LayerPresentationType.StarDistances:
                    return RENDERER_TYPE_STAR;
                case LayerPresentationType.StarCharacteristics:
                    return RENDERER_TYPE_STAR;
                case LayerPresentationType.RubiniDistances:
                    return RENDERER_TYPE_RUBINI;
                case LayerPresentationType.RubiniCharacteristics:
                    return RENDERER_TYPE_RUBINI;
                case LayerPresentationType.Pictogram:
                    return RENDERER_TYPE_PICTOGRAM;
                case LayerPresentationType.Symbol3DPortfolio:
                    return RENDERER_TYPE_SYMBOL3DPORTFOLIO;
                case LayerPresentationType.Delaunay:
                    return RENDERER_TYPE_DELAUNAY;
                case LayerPresentationType.Stream:
                    return RENDERER_TYPE_STREAM;
                case LayerPresentationType.Cluster:
                    return RENDERER_TYPE_CLUSTER;
            }
            // Types outside the switch give 0, which equals none of the codes defined here.
            // PresentationActivated then matches no renderer that carries one of these codes.
            return 0;
        }
        /// <summary>
        /// Reverse of GetRendererType for codes that back a single presentation; code 255 maps back
        /// to Individual.
        /// </summary>
        private LayerPresentationType GetPresentationType(ushort RendererType)
        {
            switch (RendererType)
            {
                case RENDERER_TYPE_INDIVIDUAL:
                    return LayerPresentationType.Individual;
                case RENDERER_TYPE_OBJECT:
                    return LayerPresentationType.Individual;
                case RENDERER_TYPE_SIMPLE:
                    return LayerPresentationType.Simple;
                case RENDERER_TYPE_PRISM:
                    return LayerPresentationType.Prism;
                case RENDERER_TYPE_CHARTS:
                    return LayerPresentationType.Charts;
                case RENDERER_TYPE_GRID:
                    return LayerPresentationType.Grid;
                case RENDERER_TYPE_PORTFOLIO:
                    return LayerPresentationType.Portfolio;
                case RENDERER_TYPE_CHARACTERISTICS:
                    return LayerPresentationType.Characteristics;
                case RENDERER_TYPE_SYMBOL:
                    return LayerPresentationType.Symbol;
                case RENDERER_TYPE_SYMBOLPORTFOLIO:
                    return LayerPresentationType.SymbolPortfolio;
                case RENDERER_TYPE_DOTDENSITY:
                    return LayerPresentationType.DotDensity;
                case RENDERER_TYPE_PICTOGRAM:
                    return LayerPresentationType.Pictogram;
                case RENDERER_TYPE_SYMBOL3DPORTFOLIO:
                    return LayerPresentationType.Symbol3DPortfolio;
                case RENDERER_TYPE_DELAUNAY:
                    return LayerPresentationType.Delaunay;
                case RENDERER_TYPE_STREAM:
                    return LayerPresentationType.Stream;
                case RENDERER_TYPE_CLUSTER:
                    return LayerPresentationType.Cluster;
            }
            // Codes not listed, including the shared codes 12 to 16, fall back to Individual. The
            // Changed handler resolves those shared codes from DATA before it ever calls this.
            return LayerPresentationType.Individual;
        }

        //-------------------------------------------------------
        /// <summary>
        /// BackendMapLayer.Changed EventHandler (NOT Presentation!)
        /// </summary>
        private void Handle_BackendMapLayer_Changed(object sender, int changes, bool causedByYou, object[] changeData)
        {
            // The int carries flag bits, which are tested one by one against MapLayerChangeTypes
            // values.
            MapLayerChangeTypes change = (MapLayerChangeTypes)changes;

            // renderer settings changed
            if (((change & MapLayerChangeTypes.RendererSettings) != 0) && ((change & MapLayerChangeTypes.ActiveRenderer) != 0))
            {
                // This block runs only when the change sets both RendererSettings and
                // ActiveRenderer. The cached Individual wrapper is given a fresh lookup result,
                // which is null if no such renderer remains. The other cached presentations are
                // left as they are, and nothing happens if Individual was never built.
                if (_Individual != null)
                {
                    // The lookup uses the same code as the Individual getter, so Object layers
                    // look for the object code 255.
                    _Individual.UpdateRenderer(GetRendererFromList((_MapLayer.Layer.Type == LayerType.Object) ? RENDERER_TYPE_OBJECT : RENDERER_TYPE_INDIVIDUAL));
                }
            }
            
            // active renderer changed (or a new one was added)
            if (((change & MapLayerChangeTypes.ActiveRenderer) != 0) || ((change & MapLayerChangeTypes.Renderers) != 0))
            {
                // Either flag is enough for this block. The first renderer in the list is read as
                // the one now in effect, so the list must hold at least one renderer here or the
                // index throws. Only the saved type changes; no presentation is built or
                // activated.
                ILayerRenderer renderer = _MapLayer.BackendMapLayer.Renderers[0];
                ushort type = renderer.Type;
                // The variant choices match Init's. For example, a code-13 renderer with
                // LocalMatchColumnID 2 and LocationMatchColumnID -1 yields DistanceToNextLocation.
                if (type == RENDERER_TYPE_ABC)
                {
                    AbcRendererData data = (AbcRendererData)renderer.GetParameter("DATA");
                    if (data.GroupByColumnID != -1)
                    {
                        _ActivePresentation = LayerPresentationType.AbcLimited;
                    }
                    else
                    {
                        _ActivePresentation = LayerPresentationType.Abc;
                    }
                }
                else if (type == RENDERER_TYPE_DISTANCE_TO_LOCATION)
                {
                    LocationDistanceRendererData data = (LocationDistanceRendererData)renderer.GetParameter("DATA");
                    if (data.LocalMatchColumnID != -1 && data.LocationMatchColumnID != -1)
                    {
                        _ActivePresentation = LayerPresentationType.DistanceToMatchedLocation;
                    }
                    else
                    {
                        _ActivePresentation = LayerPresentationType.DistanceToNextLocation;
                    }
                }
                else if (type == RENDERER_TYPE_RADIAL)
                {
                    RadialRendererData data = (RadialRendererData)renderer.GetParameter("DATA");
                    if (data.LocalMatchColumnID != -1 && data.LocationMatchColumnID != -1)
                    {
                        _ActivePresentation = LayerPresentationType.MatchedRadial;
                    }
                    else
                    {
                        _ActivePresentation = LayerPresentationType.Radial;
                    }

                }
                else if (type == RENDERER_TYPE_STAR)
                {
                    StarRubiniRendererData data = (StarRubiniRendererData)renderer.GetParameter("DATA");
                    if (data.FormatByValue)
                    {
                        _ActivePresentation = LayerPresentationType.StarCharacteristics;
                    }
                    else
                    {
                        _ActivePresentation = LayerPresentationType.StarDistances;
                    }
                }
                else if (type == RENDERER_TYPE_RUBINI)
                {
                    StarRubiniRendererData data = (StarRubiniRendererData)renderer.GetParameter("DATA");
                    if (data.FormatByValue)
                    {
                        _ActivePresentation = LayerPresentationType.RubiniCharacteristics;
                    }
                    else
                    {
                        _ActivePresentation = LayerPresentationType.RubiniDistances;
                    }
                }
                else
                {
                    // Single-presentation codes go through GetPresentationType, where an unknown
                    // code yields Individual.
                    _ActivePresentation = GetPresentationType(type);
                }
            }
        }

    }
    #endregion
}
