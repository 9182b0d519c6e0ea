/*
 * Keeps one process-wide store of the settings that the GUI's dialogs reuse: color gradient
 * options, geocoder quality thresholds, selection settings, huff settings and many small caches of
 * presentation descriptions. Each cache is an ArrayList of MyWrapper entries keyed by a string
 * built from layer and column keys. Add methods replace any entry with the same key and drop the
 * oldest entries, and Get methods return the stored load or a fallback. Everything reaches the
 * instance through Instance. SaveToStream and LoadFromStream move the persisted fields through one
 * BinaryFormatter stream in a fixed order, so the two methods must always list the same fields in
 * the same order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    // manager class for all dialogs.
    // singleton instance
    // used to store following data:
    // 1. Last presentation description for every dialog
    // 2. A generic wrapper cache for other dialog parameter data
    // 3. Color gradient, geocoder quality, selection and huff settings
    //
    // attention: MUST call Load/Save on exiting/entering the app to setup/persist this
    public class DialogManager
    {
        // singleton instance
        private static readonly DialogManager _SingletonManager;
        /// <summary>
        /// The static constructor runs once, before the first use of the class, so
        /// _SingletonManager is built exactly once and every Instance call returns the same object.
        /// </summary>
        static DialogManager()
        {
            _SingletonManager = new DialogManager();
        }
        #region singleton stuff
        /// <summary>
        /// This is the only way to reach the manager, because the instance constructor is private.
        /// </summary>
        public static DialogManager Instance
        {
            get { return _SingletonManager; }
        }
        #endregion

        /// <summary>
        /// This has no initializer, so it is false until SetColorGradientOptions or LoadFromStream
        /// sets it.
        /// </summary>
        private bool _UseHLS;

        #region color gradient 
        /// <summary>
        /// These are the gradient defaults used until the first SetColorGradientOptions or
        /// LoadFromStream: red to green, passing through yellow.
        /// </summary>
        Color _StartColor = Color.Red;
        Color _IntermediateColor = Color.Yellow;
        Color _EndColor = Color.Green;
        /// <summary>
        /// With this true, the intermediate color is part of the gradient by default.
        /// </summary>
        bool _UseIntermediate = true;
        #endregion

        #region presentation wrapper data definitions
        /// <summary>
        /// Each cache list pairs with a _Max field. The Add methods trim while Count is greater
        /// than that maximum and append afterwards, so with 8 a list settles at nine entries.
        /// </summary>
        ArrayList _SimpleShadingData = new ArrayList();
        int _MaxSimpleShadings = 8;

        /// <summary>
        /// This holds ChartPresentationDescription15 entries keyed by layer key alone. They are
        /// read through GetChartData, which returns null, not a default, when no entry is found.
        /// </summary>
        ArrayList _ChartData = new ArrayList();
        int _MaxCharts = 8;

        /// <summary>
        /// This list has no maximum of its own. AddChartPresentationDescription trims it with
        /// _MaxCharts, and SaveToStream does not write it, so its entries last only for the running
        /// process.
        /// </summary>
        ArrayList _ChartPresentationData = new ArrayList();

        ArrayList _GridData = new ArrayList();
        int _MaxGrids = 8;

        ArrayList _PortfolioData = new ArrayList();
        int _MaxPortfolios = 8;

        ArrayList _PrismData = new ArrayList();
        int _MaxPrismPresentations = 8;

        /// <summary>
        /// This list and _CharacteristicsData16 use the same key format but are separate, so an
        /// entry stored in one is never found through the other's Get method.
        /// </summary>
        ArrayList _CharacteristicsData = new ArrayList();
        
        //  V16 addition
        ArrayList _CharacteristicsData16 = new ArrayList();

        /// <summary>
        /// This one limit is shared by _CharacteristicsData and _CharacteristicsData16.
        /// </summary>
        int _MaxCharacteristicsPresentations = 8;

        ArrayList _SymbolPortfolioData = new ArrayList();
        int _MaxSymbolPortfolios = 8;

        ArrayList _SymbolData = new ArrayList();
        int _MaxSymbolPresentations = 8;

        ArrayList _DotDensityData = new ArrayList();
        int _MaxDotDensities = 8;

        ArrayList _AbcData = new ArrayList();
        int _MaxAbcs = 8;

        ArrayList _AbcLimitedData = new ArrayList();
        int _MaxAbcLimiteds = 8;

        ArrayList _Dist2NextLocs = new ArrayList();
        int _MaxDist2NextLocs = 8;

        ArrayList _Dist2MatchedLocs = new ArrayList();
        int _MaxDist2MatchedLocs = 8;

        ArrayList _Radials = new ArrayList();
        int _MaxRadials = 8;

        ArrayList _MatchedRadials = new ArrayList();
        int _MaxMatchedRadials = 8;

        ArrayList _StarDistances = new ArrayList();
        int _MaxStarDistances = 8;

        ArrayList _StarCharacteristics = new ArrayList();
        int _MaxStarCharacteristics = 8;

        ArrayList _Streams = new ArrayList();
        int _MaxStreams = 8;

        ArrayList _RubiniDistances = new ArrayList();
        int _MaxRubiniDistances = 8;

        ArrayList _RubiniCharacteristics = new ArrayList();
        int _MaxRubiniCharacteristics = 8;

        ArrayList _PictogramPresentations = new ArrayList();
        int _MaxPictogramPresentations = 8;

        ArrayList _Symbol3DPortfolioDescriptions = new ArrayList();
        int _MaxSymbol3DPortfolioDescriptions = 8;

        ArrayList _DelaunayPresentationDescriptions = new ArrayList();
        int _MaxDelaunayPresentationDescriptions = 8;

        ArrayList _ClusterData = new ArrayList();
        int _MaxClusters = 8;

        /// <summary>
        /// AddDialogConfig never trims this list, so it holds one entry per distinct dialog name
        /// with no upper bound.
        /// </summary>
        ArrayList _DialogConfigs = new ArrayList();

        #endregion

        /// <summary>
        /// This starts as an empty array and not null, so SaveToStream always serializes an array
        /// here even if SetDistributeBrushes was never called.
        /// </summary>
        RgBrush[] _DistributionBrushes = new RgBrush[0];

        private ArrayList _SelectionSettings = new ArrayList();
        /// <summary>
        /// This limit is much larger than the presentation caches' limit of 8 because selection
        /// settings are listed and pinned by the user. AddSelectionSetting applies it.
        /// </summary>
        private int _MaxSelectionSettings = 500;

        /// <summary>
        /// These are the default geocoder thresholds, 50 for city and 65 for street. They are kept
        /// as plain ints, and neither this class nor SetGeocoderQualitySettings checks their range.
        /// </summary>
        private int _CityQuality = 50;
        private int _StreetQuality = 65;

        /// <summary>
        /// The empty private constructor stops other code from creating a second manager.
        /// </summary>
        private DialogManager()
        {
        }

        /// <summary>
        /// The copy-area wrapper is held only in memory. Neither SaveToStream nor LoadFromStream
        /// touches it, so it is null after each start until it is set.
        /// </summary>
        internal void SetCopyAreaWrapper(CopyAreaWrapper caw)
        {
            _CopyAreaWrapper = caw;
        }

        internal CopyAreaWrapper GetCopyAreaWrapper()
        {
            return _CopyAreaWrapper;
        }

        /// <summary>
        /// The Obsolete attribute only makes the compiler warn at call sites. The brushes array is
        /// still written and read by SaveToStream and LoadFromStream.
        /// </summary>
        [Obsolete("No longer used in version 14")]
        internal void SetDistributeBrushes(RgBrush[] brushes)
        {
            _DistributionBrushes = brushes;
        }

        [Obsolete("No longer used in version 14")]
        internal RgBrush[] GetDistributeBrushes()
        {
            return _DistributionBrushes;
        }

        /// <summary>
        /// The parameters come in the order start, end, intermediate, while SaveToStream writes
        /// start, intermediate, end. Callers must match parameters by name and not by the stream
        /// layout.
        /// </summary>
        internal void SetColorGradientOptions(Color start, Color end, Color intermediate, bool useHLS, bool useIntermediate)
        {
            _StartColor = start;
            _EndColor = end;
            _IntermediateColor = intermediate;
            _UseHLS = useHLS;
            _UseIntermediate = useIntermediate;
        }

        /// <summary>
        /// This returns the stored values through out parameters in the same order
        /// SetColorGradientOptions takes them, so one can pass its results straight back to the
        /// other.
        /// </summary>
        internal void GetColorGradientOptions(out Color start, out Color end, out Color intermediate, out bool useHLS, out bool useIntermediate)
        {
            start = _StartColor;
            end = _EndColor;
            intermediate = _IntermediateColor;
            useHLS = _UseHLS;
            useIntermediate = _UseIntermediate;
        }

        /// <summary>
        /// The values are stored exactly as given, with no clamping.
        /// </summary>
        internal void SetGeocoderQualitySettings(int cityQuality, int streetQuality)
        {
            _CityQuality = cityQuality;
            _StreetQuality = streetQuality;
        }

        internal void GetGeocoderQualitySettings(out int cityQuality, out int streetQuality)
        {
            cityQuality = _CityQuality;
            streetQuality = _StreetQuality;
        }

        #region loaders and storers for generic wrapper data
        /// <summary>
        /// Stores the description for a layer/column pair. An older entry with the same key is
        /// removed, the oldest entries are dropped while the list holds more than
        /// _MaxSimpleShadings, and the new entry is appended at the end. Re-adding an existing key
        /// therefore moves it to the newest position.
        /// </summary>
        internal void AddSimplePresentationDescription(string layerKey, string columnKey, SimplePresentationDescription sd)
        {
            // restrict cache size
            foreach (MyWrapper mw in _SimpleShadingData)
            {
                // The key joins the parts with a backslash. For example, layer "L1" and column
                // "Pop" give "L1\Pop". Every Get must build the same string for the lookup to hit.
                if (mw.Key == layerKey + "\\" + columnKey)
                {
                    // The removal is followed at once by break, because going on with the foreach
                    // after changing the ArrayList would make the enumerator throw.
                    _SimpleShadingData.Remove(mw);
                    break;
                }
            }
            // Worked example: with 9 entries, the loop removes index 0, the oldest, leaving 8, and
            // the Add below brings the count back to 9. With 8 entries, nothing is removed.
            while (_SimpleShadingData.Count > _MaxSimpleShadings)
            {
                _SimpleShadingData.RemoveAt(0);
            }
            // Appending at the end keeps the list ordered from oldest to newest, which is the
            // order the RemoveAt(0) trimming relies on.
            _SimpleShadingData.Add(new MyWrapper(layerKey + "\\" + columnKey, sd));
        }

        /// <summary>
        /// This follows the same replace, trim and append steps with a layer\column key.
        /// SaveToStream does not write this list, so these entries last only for the running
        /// process.
        /// </summary>
        internal void AddDelaunayPresentationDescription(string layerKey, string columnKey, DelaunayPresentationDescription dd)
        {
            // restrict cache size
            foreach (MyWrapper mw in _DelaunayPresentationDescriptions)
            {
                if (mw.Key == layerKey + "\\" + columnKey)
                {
                    _DelaunayPresentationDescriptions.Remove(mw);
                    break;
                }
            }
            while (_DelaunayPresentationDescriptions.Count > _MaxDelaunayPresentationDescriptions)
            {
                _DelaunayPresentationDescriptions.RemoveAt(0);
            }
            _DelaunayPresentationDescriptions.Add(new MyWrapper(layerKey + "\\" + columnKey, dd));
        }

        /// <summary>
        /// This returns the first entry whose key matches. A lookup does not move the entry, so
        /// eviction follows the order of the last Add, not the last read.
        /// </summary>
        internal SimplePresentationDescription GetSimplePresentationDescription(string layerKey, string columnKey)
        {
            foreach (MyWrapper mw in _SimpleShadingData)
            {
                if (mw.Key == layerKey + "\\" + columnKey)
                {
                    return (SimplePresentationDescription)mw.Load;
                }
            }
            // A missing key gives a fresh default description and never null, so callers can use
            // the result without a null check.
            return SimplePresentationDescription.CreateDefault();
        }

        internal DelaunayPresentationDescription GetDelaunayPresentationDescription(string layerKey, string columnKey)
        {
            foreach (MyWrapper mw in _DelaunayPresentationDescriptions)
            {
                if (mw.Key == layerKey + "\\" + columnKey)
                {
                    return (DelaunayPresentationDescription)mw.Load;
                }
            }
            return DelaunayPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// The key is layer key, then location layer key. Swapping the two arguments gives a
        /// different key and a miss.
        /// </summary>
        internal void AddDistanceToNextLocationPresentationDescription(string layerKey, string locationLayerKey, DistanceToNextLocationPresentationDescription dd)
        {
            // restrict cache size
            foreach (MyWrapper mw in _Dist2NextLocs)
            {
                if (mw.Key == layerKey + "\\" + locationLayerKey)
                {
                    _Dist2NextLocs.Remove(mw);
                    break;
                }
            }
            while (_Dist2NextLocs.Count > _MaxDist2NextLocs)
            {
                _Dist2NextLocs.RemoveAt(0);
            }
            _Dist2NextLocs.Add(new MyWrapper(layerKey + "\\" + locationLayerKey, dd));
        }

        /// <summary>
        /// This rebuilds the same layer\locationLayer key as the Add method and falls back to
        /// CreateDefault when nothing matches.
        /// </summary>
        internal DistanceToNextLocationPresentationDescription GetDistanceToNextLocationPresentationDescription(string layerKey, string locationLayerKey)
        {
            foreach (MyWrapper mw in _Dist2NextLocs)
            {
                if (mw.Key == layerKey + "\\" + locationLayerKey)
                {
                    return (DistanceToNextLocationPresentationDescription)mw.Load;
                }
            }
            return DistanceToNextLocationPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// This uses a three-part key. For example, "L1", "Stores" and "Pop" give "L1\Stores\Pop".
        /// It is trimmed by _MaxRadials.
        /// </summary>
        internal void AddRadialPresentationDescription(string layerKey, string locationLayerKey, string columnKey, RadialPresentationDescription rd)
        {
            // restrict cache size
            foreach (MyWrapper mw in _Radials)
            {
                if (mw.Key == layerKey + "\\" + locationLayerKey + "\\" + columnKey)
                {
                    _Radials.Remove(mw);
                    break;
                }
            }
            while (_Radials.Count > _MaxRadials)
            {
                _Radials.RemoveAt(0);
            }
            _Radials.Add(new MyWrapper(layerKey + "\\" + locationLayerKey + "\\" + columnKey, rd));
        }

        /// <summary>
        /// A miss, including any change in the order of the three key parts, returns
        /// RadialPresentationDescription.CreateDefault().
        /// </summary>
        internal RadialPresentationDescription GetRadialPresentationDescription(string layerKey, string locationLayerKey, string columnKey)
        {
            foreach (MyWrapper mw in _Radials)
            {
                if (mw.Key == layerKey + "\\" + locationLayerKey + "\\" + columnKey)
                {
                    return (RadialPresentationDescription)mw.Load;
                }
            }
            return RadialPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// This uses a five-part key in the order layer, location layer, match column, location
        /// match column, column. Each part adds a backslash, so keys differ even when neighbouring
        /// parts are empty strings.
        /// </summary>
        internal void AddMatchedRadialPresentationDescription(string layerKey, string locationLayerKey, string matchColKey, string locationMatchColKey, string columnKey, MatchedRadialPresentationDescription rd)
        {
            // restrict cache size
            foreach (MyWrapper mw in _MatchedRadials)
            {
                if (mw.Key == layerKey + "\\" + locationLayerKey + "\\" + matchColKey + "\\" + locationMatchColKey + "\\" + columnKey)
                {
                    _MatchedRadials.Remove(mw);
                    break;
                }
            }
            while (_MatchedRadials.Count > _MaxMatchedRadials)
            {
                _MatchedRadials.RemoveAt(0);
            }
            _MatchedRadials.Add(new MyWrapper(layerKey + "\\" + locationLayerKey + "\\" + matchColKey + "\\" + locationMatchColKey + "\\" + columnKey, rd));
        }

        /// <summary>
        /// The lookup rebuilds the five-part key in the same order as the Add method. On a miss it
        /// returns a default and not null.
        /// </summary>
        internal MatchedRadialPresentationDescription GetMatchedRadialPresentationDescription(string layerKey, string locationLayerKey, string matchColKey, string locationMatchColKey, string columnKey)
        {
            foreach (MyWrapper mw in _MatchedRadials)
            {
                if (mw.Key == layerKey + "\\" + locationLayerKey + "\\" + matchColKey + "\\" + locationMatchColKey + "\\" + columnKey)
                {
                    return (MatchedRadialPresentationDescription)mw.Load;
                }
            }
            return MatchedRadialPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// This uses a four-part key in the order layer, location layer, location column, match
        /// column. Its parameter order differs from the matched-radial methods, so callers must
        /// follow this signature.
        /// </summary>
        internal void AddDistanceToMatchedLocationPresentationDescription(string layerKey, string locationLayerKey, string locationColumnKey, string matchColumnKey, DistanceToMatchedLocationPresentationDescription dd)
        {
            // restrict cache size
            foreach (MyWrapper mw in _Dist2MatchedLocs)
            {
                if (mw.Key == layerKey + "\\" + locationLayerKey + "\\" + locationColumnKey + "\\" + matchColumnKey)
                {
                    _Dist2MatchedLocs.Remove(mw);
                    break;
                }
            }
            while (_Dist2MatchedLocs.Count > _MaxDist2MatchedLocs)
            {
                _Dist2MatchedLocs.RemoveAt(0);
            }
            _Dist2MatchedLocs.Add(new MyWrapper(layerKey + "\\" + locationLayerKey + "\\" + locationColumnKey + "\\" + matchColumnKey, dd));
        }

        /// <summary>
        /// Same four-part key as the Add method above. On a miss it returns
        /// DistanceToMatchedLocationPresentationDescription.CreateDefault().
        /// </summary>
        internal DistanceToMatchedLocationPresentationDescription GetDistanceToMatchedLocationPresentationDescription(string layerKey, string locationLayerKey, string locationColumnKey, string matchColumnKey)
        {
            foreach (MyWrapper mw in _Dist2MatchedLocs)
            {
                if (mw.Key == layerKey + "\\" + locationLayerKey + "\\" + locationColumnKey + "\\" + matchColumnKey)
                {
                    return (DistanceToMatchedLocationPresentationDescription)mw.Load;
                }
            }
            return DistanceToMatchedLocationPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// The key format matches the distance-to-matched-location cache, but the entries live in
        /// the separate _StarDistances list, so equal keys in the two caches never collide.
        /// </summary>
        internal void AddStarDistancesPresentationDescription(string layerKey, string locationLayerKey, string locationColumnKey, string matchColumnKey, StarDistancesPresentationDescription sd)
        {
            // restrict cache size
            foreach (MyWrapper mw in _StarDistances)
            {
                if (mw.Key == layerKey + "\\" + locationLayerKey + "\\" + locationColumnKey + "\\" + matchColumnKey)
                {
                    _StarDistances.Remove(mw);
                    break;
                }
            }
            while (_StarDistances.Count > _MaxStarDistances)
            {
                _StarDistances.RemoveAt(0);
            }
            _StarDistances.Add(new MyWrapper(layerKey + "\\" + locationLayerKey + "\\" + locationColumnKey + "\\" + matchColumnKey, sd));
        }

        /// <summary>
        /// This returns the cached star-distances description for the four-part key, or a default
        /// one.
        /// </summary>
        internal StarDistancesPresentationDescription GetStarDistancesPresentationDescription(string layerKey, string locationLayerKey, string locationColumnKey, string matchColumnKey)
        {
            foreach (MyWrapper mw in _StarDistances)
            {
                if (mw.Key == layerKey + "\\" + locationLayerKey + "\\" + locationColumnKey + "\\" + matchColumnKey)
                {
                    return (StarDistancesPresentationDescription)mw.Load;
                }
            }
            return StarDistancesPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// This uses the same four-part key layout and replace/trim/append steps, stored in
        /// _RubiniDistances and bounded by _MaxRubiniDistances.
        /// </summary>
        internal void AddRubiniDistancesPresentationDescription(string layerKey, string locationLayerKey, string locationColumnKey, string matchColumnKey, RubiniDistancesPresentationDescription rd)
        {
            // restrict cache size 
            foreach (MyWrapper mw in _RubiniDistances)
            {
                if (mw.Key == layerKey + "\\" + locationLayerKey + "\\" + locationColumnKey + "\\" + matchColumnKey)
                {
                    _RubiniDistances.Remove(mw);
                    break;
                }
            }
            while (_RubiniDistances.Count > _MaxRubiniDistances)
            {
                _RubiniDistances.RemoveAt(0);
            }
            _RubiniDistances.Add(new MyWrapper(layerKey + "\\" + locationLayerKey + "\\" + locationColumnKey + "\\" + matchColumnKey, rd));
        }

        /// <summary>
        /// On a miss this returns RubiniDistancesPresentationDescription.CreateDefault().
        /// </summary>
        internal RubiniDistancesPresentationDescription GetRubiniDistancesPresentationDescription(string layerKey, string locationLayerKey, string locationColumnKey, string matchColumnKey)
        {
            foreach (MyWrapper mw in _RubiniDistances)
            {
                if (mw.Key == layerKey + "\\" + locationLayerKey + "\\" + locationColumnKey + "\\" + matchColumnKey)
                {
                    return (RubiniDistancesPresentationDescription)mw.Load;
                }
            }
            return RubiniDistancesPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// This uses the same four-part key in its own list, _StarCharacteristics, bounded by
        /// _MaxStarCharacteristics.
        /// </summary>
        internal void AddStarCharacteristicsPresentationDescription(string layerKey, string locationLayerKey, string locationColumnKey, string matchColumnKey, StarCharacteristicsPresentationDescription sd)
        {
            // restrict cache size
            foreach (MyWrapper mw in _StarCharacteristics)
            {
                if (mw.Key == layerKey + "\\" + locationLayerKey + "\\" + locationColumnKey + "\\" + matchColumnKey)
                {
                    _StarCharacteristics.Remove(mw);
                    break;
                }
            }
            while (_StarCharacteristics.Count > _MaxStarCharacteristics)
            {
                _StarCharacteristics.RemoveAt(0);
            }
            _StarCharacteristics.Add(new MyWrapper(layerKey + "\\" + locationLayerKey + "\\" + locationColumnKey + "\\" + matchColumnKey, sd));
        }

        /// <summary>
        /// The lookup rebuilds the four-part key. On a miss it returns the default star
        /// characteristics description.
        /// </summary>
        internal StarCharacteristicsPresentationDescription GetStarCharacteristicsPresentationDescription(string layerKey, string locationLayerKey, string locationColumnKey, string matchColumnKey)
        {
            foreach (MyWrapper mw in _StarCharacteristics)
            {
                if (mw.Key == layerKey + "\\" + locationLayerKey + "\\" + locationColumnKey + "\\" + matchColumnKey)
                {
                    return (StarCharacteristicsPresentationDescription)mw.Load;
                }
            }
            return StarCharacteristicsPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// Although the method and list are named for streams, the stored type is
        /// FlowPresentationDescription, and the matching Get casts back to that type.
        /// </summary>
        internal void AddStreamPresentationDescription(string layerKey, string locationLayerKey, string locationColumnKey, string matchColumnKey, FlowPresentationDescription sd)
        {
            // restrict cache size
            foreach (MyWrapper mw in _Streams)
            {
                if (mw.Key == layerKey + "\\" + locationLayerKey + "\\" + locationColumnKey + "\\" + matchColumnKey)
                {
                    _Streams.Remove(mw);
                    break;
                }
            }
            while (_Streams.Count > _MaxStreams)
            {
                _Streams.RemoveAt(0);
            }
            _Streams.Add(new MyWrapper(layerKey + "\\" + locationLayerKey + "\\" + locationColumnKey + "\\" + matchColumnKey, sd));
        }

        /// <summary>
        /// The cast to FlowPresentationDescription matches what AddStreamPresentationDescription
        /// stores. On a miss it returns FlowPresentationDescription.CreateDefault().
        /// </summary>
        internal FlowPresentationDescription GetStreamPresentationDescription(string layerKey, string locationLayerKey, string locationColumnKey, string matchColumnKey)
        {
            foreach (MyWrapper mw in _Streams)
            {
                if (mw.Key == layerKey + "\\" + locationLayerKey + "\\" + locationColumnKey + "\\" + matchColumnKey)
                {
                    return (FlowPresentationDescription)mw.Load;
                }
            }
            return FlowPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// This uses the four-part key, stored in _RubiniCharacteristics and bounded by
        /// _MaxRubiniCharacteristics.
        /// </summary>
        internal void AddRubiniCharacteristicsPresentationDescription(string layerKey, string locationLayerKey, string locationColumnKey, string matchColumnKey, RubiniCharacteristicsPresentationDescription rd)
        {
            // restrict cache size 
            foreach (MyWrapper mw in _RubiniCharacteristics)
            {
                if (mw.Key == layerKey + "\\" + locationLayerKey + "\\" + locationColumnKey + "\\" + matchColumnKey)
                {
                    _RubiniCharacteristics.Remove(mw);
                    break;
                }
            }
            while (_RubiniCharacteristics.Count > _MaxRubiniCharacteristics)
            {
                _RubiniCharacteristics.RemoveAt(0);
            }
            _RubiniCharacteristics.Add(new MyWrapper(layerKey + "\\" + locationLayerKey + "\\" + locationColumnKey + "\\" + matchColumnKey, rd));
        }

        /// <summary>
        /// On a miss this returns the default Rubini characteristics description.
        /// </summary>
        internal RubiniCharacteristicsPresentationDescription GetRubiniCharacteristicsPresentationDescription(string layerKey, string locationLayerKey, string locationColumnKey, string matchColumnKey)
        {
            foreach (MyWrapper mw in _RubiniCharacteristics)
            {
                if (mw.Key == layerKey + "\\" + locationLayerKey + "\\" + locationColumnKey + "\\" + matchColumnKey)
                {
                    return (RubiniCharacteristicsPresentationDescription)mw.Load;
                }
            }
            return RubiniCharacteristicsPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// This cache is keyed by layer key alone, so there is at most one pictogram description
        /// per layer.
        /// </summary>
        internal void AddPictogramPresentationDescription(string layerKey, PictogramPresentationDescription pd)
        {
            // restrict cache size 
            foreach (MyWrapper mw in _PictogramPresentations)
            {
                if (mw.Key == layerKey)
                {
                    _PictogramPresentations.Remove(mw);
                    break;
                }
            }
            while (_PictogramPresentations.Count > _MaxPictogramPresentations)
            {
                _PictogramPresentations.RemoveAt(0);
            }
            _PictogramPresentations.Add(new MyWrapper(layerKey, pd));
        }

        /// <summary>
        /// The layer key is compared as given, with no separator added. On a miss this returns a
        /// default description.
        /// </summary>
        internal PictogramPresentationDescription GetPictogramPresentationDescription(string layerKey)
        {
            foreach (MyWrapper mw in _PictogramPresentations)
            {
                if (mw.Key == layerKey)
                {
                    return (PictogramPresentationDescription)mw.Load;
                }
            }
            return PictogramPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// This is keyed by layer key only, so storing a new description for a layer replaces the
        /// previous one.
        /// </summary>
        internal void AddSymbol3DPortfolioPresentationDescription(string layerKey, Symbol3DPortfolioPresentationDescription sd)
        {
            // restrict cache size 
            foreach (MyWrapper mw in _Symbol3DPortfolioDescriptions)
            {
                if (mw.Key == layerKey)
                {
                    _Symbol3DPortfolioDescriptions.Remove(mw);
                    break;
                }
            }
            while (_Symbol3DPortfolioDescriptions.Count > _MaxSymbol3DPortfolioDescriptions)
            {
                _Symbol3DPortfolioDescriptions.RemoveAt(0);
            }
            _Symbol3DPortfolioDescriptions.Add(new MyWrapper(layerKey, sd));
        }

        /// <summary>
        /// On a miss this returns Symbol3DPortfolioPresentationDescription.CreateDefault().
        /// </summary>
        internal Symbol3DPortfolioPresentationDescription GetSymbol3DPortfolioPresentationDescription(string layerKey)
        {
            foreach (MyWrapper mw in _Symbol3DPortfolioDescriptions)
            {
                if (mw.Key == layerKey)
                {
                    return (Symbol3DPortfolioPresentationDescription)mw.Load;
                }
            }
            return Symbol3DPortfolioPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// This uses a layer\column key, stored in _AbcData and bounded by _MaxAbcs.
        /// </summary>
        internal void AddAbcPresentationDescription(string layerKey, string columnKey, AbcPresentationDescription ad)
        {
            // restrict cache size
            foreach (MyWrapper mw in _AbcData)
            {
                if (mw.Key == layerKey + "\\" + columnKey)
                {
                    _AbcData.Remove(mw);
                    break;
                }
            }
            while (_AbcData.Count > _MaxAbcs)
            {
                _AbcData.RemoveAt(0);
            }
            _AbcData.Add(new MyWrapper(layerKey + "\\" + columnKey, ad));
        }

        /// <summary>
        /// On a miss this returns AbcPresentationDescription.CreateDefault().
        /// </summary>
        internal AbcPresentationDescription GetAbcPresentationDescription(string layerKey, string columnKey)
        {
            foreach (MyWrapper mw in _AbcData)
            {
                if (mw.Key == layerKey + "\\" + columnKey)
                {
                    return (AbcPresentationDescription)mw.Load;
                }
            }
            return AbcPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// This has the same key shape as the Abc cache but its own list, so a limited and an
        /// unlimited description for the same column are kept apart.
        /// </summary>
        internal void AddAbcLimitedPresentationDescription(string layerKey, string columnKey, AbcLimitedPresentationDescription ad)
        {
            // restrict cache size
            foreach (MyWrapper mw in _AbcLimitedData)
            {
                if (mw.Key == layerKey + "\\" + columnKey)
                {
                    _AbcLimitedData.Remove(mw);
                    break;
                }
            }
            while (_AbcLimitedData.Count > _MaxAbcLimiteds)
            {
                _AbcLimitedData.RemoveAt(0);
            }
            _AbcLimitedData.Add(new MyWrapper(layerKey + "\\" + columnKey, ad));
        }

        /// <summary>
        /// On a miss this returns AbcLimitedPresentationDescription.CreateDefault().
        /// </summary>
        internal AbcLimitedPresentationDescription GetAbcLimitedPresentationDescription(string layerKey, string columnKey)
        {
            foreach (MyWrapper mw in _AbcLimitedData)
            {
                if (mw.Key == layerKey + "\\" + columnKey)
                {
                    return (AbcLimitedPresentationDescription)mw.Load;
                }
            }
            return AbcLimitedPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// This stores a SimplePresentationDescription like the shading cache, but in _SymbolData,
        /// so the same layer\column key can hold different symbol and shading settings.
        /// </summary>
        internal void AddSymbolPresentationDescription(string layerKey, string columnKey, SimplePresentationDescription sd)
        {
            // restrict cache size
            foreach (MyWrapper mw in _SymbolData)
            {
                if (mw.Key == layerKey + "\\" + columnKey)
                {
                    _SymbolData.Remove(mw);
                    break;
                }
            }
            while (_SymbolData.Count > _MaxSymbolPresentations)
            {
                _SymbolData.RemoveAt(0);
            }
            _SymbolData.Add(new MyWrapper(layerKey + "\\" + columnKey, sd));
        }

        /// <summary>
        /// On a miss this returns a default SimplePresentationDescription. It reads only
        /// _SymbolData, never _SimpleShadingData.
        /// </summary>
        internal SimplePresentationDescription GetSymbolPresentationDescription(string layerKey, string columnKey)
        {

            foreach (MyWrapper mw in _SymbolData)
            {
                if (mw.Key == layerKey + "\\" + columnKey)
                {
                    return (SimplePresentationDescription)mw.Load;
                }
            }

            return SimplePresentationDescription.CreateDefault();


        }

        /// <summary>
        /// This builds its key from the Column object. A null column makes the call do nothing.
        /// </summary>
        internal void AddCharacteristicsPresentationDescription(Column column, CharacteristicsPresentationDescription cd)
        {
            if (null == column)
                return;

            // The key has no separator between column key and type name. For example, layer "L1"
            // and a column "Age" of type Character give "L1\AgeCharacter". A change of column type
            // therefore gives a different entry.
            string key = column.Layer.Key + @"\" + column.Key + column.Type.ToString();

            // restrict cache size
            foreach (MyWrapper mw in _CharacteristicsData)
            {
                if (mw.Key == key)
                {
                    _CharacteristicsData.Remove(mw);
                    break;
                }
            }
            while (_CharacteristicsData.Count > _MaxCharacteristicsPresentations)
            {
                _CharacteristicsData.RemoveAt(0);
            }
            _CharacteristicsData.Add(new MyWrapper(key, cd));
        }
        /// <summary>
        /// New 16 characteristics
        /// </summary>
        internal void AddCharacteristicsPresentationDescription16(Column column, CharacteristicsPresentationDescription cd)
        {
            // A null column stores nothing, the same as in the non-16 method. The key is built the
            // same way, but the entry goes into _CharacteristicsData16.
            if (null == column)
                return;

            string key = column.Layer.Key + @"\" + column.Key + column.Type.ToString();

            // restrict cache size
            foreach (MyWrapper mw in _CharacteristicsData16)
            {
                if (mw.Key == key)
                {
                    _CharacteristicsData16.Remove(mw);
                    break;
                }
            }
            while (_CharacteristicsData16.Count > _MaxCharacteristicsPresentations)
            {
                _CharacteristicsData16.RemoveAt(0);
            }
            // The description passes through DeepClone before it is stored, unlike
            // _CharacteristicsData. The matching Get also clones on the way out.
            _CharacteristicsData16.Add(new MyWrapper(key, cd.DeepClone()));
        }

        /// <summary>
        /// This reads only _CharacteristicsData, using the same key rule as
        /// AddCharacteristicsPresentationDescription.
        /// </summary>
        internal CharacteristicsPresentationDescription GetCharacteristicsPresentationDescription(Column column)
        {
            // A null column gives a default description, so callers always receive an object.
            if (null == column)
                return CharacteristicsPresentationDescription.CreateDefault();

            string key = column.Layer.Key + @"\" + column.Key + column.Type.ToString();

            foreach (MyWrapper mw in _CharacteristicsData)
            {
                if (mw.Key == key)
                {
                    return (CharacteristicsPresentationDescription)mw.Load;
                }
            }
            return CharacteristicsPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// This reads only _CharacteristicsData16, with the same null handling and key rule as the
        /// non-16 lookup.
        /// </summary>
        internal CharacteristicsPresentationDescription GetCharacteristicsPresentationDescription16(Column column)
        {
            if (null == column)
                return CharacteristicsPresentationDescription.CreateDefault();

            string key = column.Layer.Key + @"\" + column.Key + column.Type.ToString();
            
            foreach (MyWrapper mw in _CharacteristicsData16)
            {
                if (mw.Key == key)
                {
                    // The stored entry passes through DeepClone before it is returned, the
                    // counterpart of the clone taken in
                    // AddCharacteristicsPresentationDescription16.
                    return ((CharacteristicsPresentationDescription)mw.Load).DeepClone();
                }
            }
            return CharacteristicsPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// This uses a layer\column key, trimmed by _MaxPrismPresentations.
        /// </summary>
        internal void AddPrismPresentationDescription(string layerKey, string columnKey, PrismPresentationDescription pd)
        {
            // restrict cache size
            foreach (MyWrapper mw in _PrismData)
            {
                if (mw.Key == layerKey + "\\" + columnKey)
                {
                    _PrismData.Remove(mw);
                    break;
                }
            }
            while (_PrismData.Count > _MaxPrismPresentations)
            {
                _PrismData.RemoveAt(0);
            }
            _PrismData.Add(new MyWrapper(layerKey + "\\" + columnKey, pd));
        }

        /// <summary>
        /// On a miss this returns PrismPresentationDescription.CreateDefault().
        /// </summary>
        internal PrismPresentationDescription GetPrismPresentationDescription(string layerKey, string columnKey)
        {

            foreach (MyWrapper mw in _PrismData)
            {
                if (mw.Key == layerKey + "\\" + columnKey)
                {
                    return (PrismPresentationDescription)mw.Load;
                }
            }
            return PrismPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// This uses a layer\column key, trimmed by _MaxGrids.
        /// </summary>
        internal void AddGridPresentationDescription(string layerKey, string columnKey, GridPresentationDescription description)
        {
            // restrict cache size
            foreach (MyWrapper mw in _GridData)
            {
                if (mw.Key == layerKey + "\\" + columnKey)
                {
                    _GridData.Remove(mw);
                    break;
                }
            }
            while (_GridData.Count > _MaxGrids)
            {
                _GridData.RemoveAt(0);
            }
            _GridData.Add(new MyWrapper(layerKey + "\\" + columnKey, description));
        }

        /// <summary>
        /// On a miss this returns GridPresentationDescription.CreateDefault().
        /// </summary>
        internal GridPresentationDescription GetGridPresentationDescription(string layerKey, string columnKey)
        {
            foreach (MyWrapper mw in _GridData)
            {
                if (mw.Key == layerKey + "\\" + columnKey)
                {
                    return (GridPresentationDescription)mw.Load;
                }
            }
            return GridPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// The key keeps the X column before the Y column. "L1", "A" and "B" give "L1\A\B", which
        /// is a different entry from "L1\B\A".
        /// </summary>
        internal void AddPortfolioPresentationDescription(string layerKey, string columnKeyX, string columnKeyY, PortfolioPresentationDescription description)
        {
            // restrict cache size
            foreach (MyWrapper mw in _PortfolioData)
            {
                if (mw.Key == layerKey + "\\" + columnKeyX + "\\" + columnKeyY)
                {
                    _PortfolioData.Remove(mw);
                    break;
                }
            }
            while (_PortfolioData.Count > _MaxPortfolios)
            {
                _PortfolioData.RemoveAt(0);
            }
            _PortfolioData.Add(new MyWrapper(layerKey + "\\" + columnKeyX + "\\" + columnKeyY, description));
        }

        /// <summary>
        /// Callers must pass the X and Y columns in the same order as when adding. On a miss this
        /// returns a default portfolio description.
        /// </summary>
        internal PortfolioPresentationDescription GetPortfolioPresentationDescription(string layerKey, string columnKeyX, string columnKeyY)
        {
            foreach (MyWrapper mw in _PortfolioData)
            {
                if (mw.Key == layerKey + "\\" + columnKeyX + "\\" + columnKeyY)
                {
                    return (PortfolioPresentationDescription)mw.Load;
                }
            }
            return PortfolioPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// This stores the same PortfolioPresentationDescription type as the portfolio cache, but
        /// in _SymbolPortfolioData with its own limit.
        /// </summary>
        internal void AddSymbolPortfolioPresentationDescription(string layerKey, string columnKeyX, string columnKeyY, PortfolioPresentationDescription description)
        {
            // restrict cache size
            foreach (MyWrapper mw in _SymbolPortfolioData)
            {
                if (mw.Key == layerKey + "\\" + columnKeyX + "\\" + columnKeyY)
                {
                    _SymbolPortfolioData.Remove(mw);
                    break;
                }
            }
            while (_SymbolPortfolioData.Count > _MaxSymbolPortfolios)
            {
                _SymbolPortfolioData.RemoveAt(0);
            }
            _SymbolPortfolioData.Add(new MyWrapper(layerKey + "\\" + columnKeyX + "\\" + columnKeyY, description));
        }

        /// <summary>
        /// This reads only _SymbolPortfolioData and falls back to
        /// PortfolioPresentationDescription.CreateDefault().
        /// </summary>
        internal PortfolioPresentationDescription GetSymbolPortfolioPresentationDescription(string layerKey, string columnKeyX, string columnKeyY)
        {
            foreach (MyWrapper mw in _SymbolPortfolioData)
            {
                if (mw.Key == layerKey + "\\" + columnKeyX + "\\" + columnKeyY)
                {
                    return (PortfolioPresentationDescription)mw.Load;
                }
            }
            return PortfolioPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// Unlike most Get methods here, this returns null when the layer has no entry, so callers
        /// must check the result.
        /// </summary>
        internal ChartPresentationDescription15 GetChartData(string layerKey)
        {
            foreach (MyWrapper mw in _ChartData)
            {
                if (mw.Key == layerKey)
                {
                    // Each time a cached entry is read, its label font size is capped at 1000
                    // before the description is returned.
                    ChartPresentationDescription15 cpd = (ChartPresentationDescription15)mw.Load;

                    // catch corrupt ladderchart settings with extreme high fontsizes
                    cpd.LabelFont.Size = Math.Min(cpd.LabelFont.Size, 1000f);

                    return cpd;
                }
            }
            return null;
        }

        /// <summary>
        /// This is keyed by layer key only and trimmed by _MaxCharts. The same limit also applies
        /// to _ChartPresentationData, which is a separate list.
        /// </summary>
        internal void AddChartData(string layerKey, ChartPresentationDescription15 description)
        {
            // restrict cache size
            foreach (MyWrapper mw in _ChartData)
            {
                if (mw.Key == layerKey)
                {
                    _ChartData.Remove(mw);
                    break;
                }
            }
            while (_ChartData.Count > _MaxCharts)
            {
                _ChartData.RemoveAt(0);
            }
            _ChartData.Add(new MyWrapper(layerKey, description));
        }

        /// <summary>
        /// This reads the older ChartPresentationDescription cache, which is separate from
        /// _ChartData. On a miss it returns a default and not null.
        /// </summary>
        internal ChartPresentationDescription GetChartPresentationDescription(string layerKey)
        {
            foreach (MyWrapper mw in _ChartPresentationData)
            {
                if (mw.Key == layerKey)
                    return (ChartPresentationDescription)mw.Load;
            }
            return ChartPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// This has the same replace/trim/append steps as the other caches, using _MaxCharts as its
        /// limit.
        /// </summary>
        internal void AddChartPresentationDescription(string layerKey, ChartPresentationDescription description)
        {
            foreach (MyWrapper mw in _ChartPresentationData)
            {
                if (mw.Key == layerKey)
                {
                    _ChartPresentationData.Remove(mw);
                    break;
                }
            }
            while (_ChartPresentationData.Count > _MaxCharts)
            {
                _ChartPresentationData.RemoveAt(0);
            }
            _ChartPresentationData.Add(new MyWrapper(layerKey, description));
        }

        /// <summary>
        /// On a miss this returns null and not a default.
        /// </summary>
        internal ClusterPresentationDescription GetClusterData(string layerKey)
        {
            foreach (MyWrapper mw in _ClusterData)
            {
                if (mw.Key == layerKey)
                {
                    return (ClusterPresentationDescription)mw.Load;
                }
            }
            return null;
        }

        /// <summary>
        /// This is keyed by layer key only and trimmed by _MaxClusters.
        /// </summary>
        internal void AddClusterData(string layerKey, ClusterPresentationDescription description)
        {
            // restrict cache size
            foreach (MyWrapper mw in _ClusterData)
            {
                if (mw.Key == layerKey)
                {
                    _ClusterData.Remove(mw);
                    break;
                }
            }
            while (_ClusterData.Count > _MaxClusters)
            {
                _ClusterData.RemoveAt(0);
            }
            _ClusterData.Add(new MyWrapper(layerKey, description));
        }

        /// <summary>
        /// This uses a layer\column key. On a miss it returns
        /// DotDensityPresentationDescription.CreateDefault().
        /// </summary>
        internal DotDensityPresentationDescription GetDotDensityPresentationDescription(string layerKey, string columnKey)
        {
            foreach (MyWrapper mw in _DotDensityData)
            {
                if (mw.Key == layerKey + "\\" + columnKey)
                {
                    return (DotDensityPresentationDescription)mw.Load;
                }
            }
            return DotDensityPresentationDescription.CreateDefault();
        }

        /// <summary>
        /// The key is layer\column, trimmed by _MaxDotDensities.
        /// </summary>
        internal void AddDotDensityPresentationDescription(string layerKey, string columnKey, DotDensityPresentationDescription description)
        {
            // restrict cache size
            foreach (MyWrapper mw in _DotDensityData)
            {
                if (mw.Key == layerKey + "\\" + columnKey)
                {
                    _DotDensityData.Remove(mw);
                    break;
                }
            }
            while (_DotDensityData.Count > _MaxDotDensities)
            {
                _DotDensityData.RemoveAt(0);
            }
            _DotDensityData.Add(new MyWrapper(layerKey + "\\" + columnKey, description));
        }

        /// <summary>
        /// This replaces any entry with the same dialog name but never trims, so the list holds one
        /// config per dialog name.
        /// </summary>
        internal void AddDialogConfig(string dialogName, object config)
        {
            foreach (MyWrapper mw in _DialogConfigs)
            {
                if (mw.Key == dialogName)
                {
                    _DialogConfigs.Remove(mw);
                    break;
                }
            }
            // The config is stored as an untyped object, and the caller of GetDialogConfig must
            // cast it back to the type that was added.
            _DialogConfigs.Add(new MyWrapper(dialogName, config));
        }

        /// <summary>
        /// This returns the stored object for the dialog name, or null when that name has never
        /// been added.
        /// </summary>
        internal object GetDialogConfig(string dialogName)
        {
            foreach (MyWrapper mw in _DialogConfigs)
            {
                if (mw.Key == dialogName)
                {
                    return mw.Load;
                }
            }
            return null;
        }
        #endregion

        #region load and save portfolio data
        /// <summary>
        /// This adds a selection setting unless an equal one, by Equals, is already present.
        /// Duplicates are skipped and not moved to the end.
        /// </summary>
        public void AddSelectionSetting(SelectionSettings ss)
        {
            // The list is trimmed before the add, and only while it holds more than 500 entries,
            // so after an add it can hold up to 501.
            while (_SelectionSettings.Count > _MaxSelectionSettings)
                _SelectionSettings.RemoveAt(0);

            bool found = false;
            foreach (SelectionSettings s in _SelectionSettings)
            {
                // Equality is whatever SelectionSettings.Equals defines. The first match ends the
                // scan.
                if (s.Equals(ss))
                {
                    found = true;
                    break;
                }
            }

            if (!found)
                _SelectionSettings.Add(ss);
        }

        /// <summary>
        /// Get an existing Selection Setting for the layer-Key. Create one if not existing.
        /// </summary>
        /// <param name="LayerKey">The Key or Name of a layer</param>
        /// <returns>The selection setting</returns>
        public SelectionSettings GetSelectionSettings(string LayerKey)
        {
            // The scan runs from the end, so the most recently added setting for the layer key
            // wins when several match.
            for (int i = _SelectionSettings.Count - 1; i >= 0; i--)
            {
                SelectionSettings ss = (SelectionSettings)_SelectionSettings[i];
                if (ss.LayerKey == LayerKey)
                {
                    return ss;
                }
            }
            // When nothing matches, a new SelectionSettings is returned but not added to the list.
            // Changes to it are not kept unless it is passed to AddSelectionSetting.
            return new SelectionSettings();
        }

        /// <summary>
        /// Get all existing Selection Settings fitting the layer, pinned ones first.
        /// </summary>
        /// <param name="layer">The layer</param>
        /// <returns>The fitting selection settings</returns>
        public object[] GetAllFittingSelectionSettings(Layer layer)
        {
            // There are two passes, pinned settings first, each walked newest first. For example,
            // list [A pinned, B, C pinned], all fitting, gives C, A, B.
            List<object> columns = new List<object>();
            for (int i = _SelectionSettings.Count - 1; i >= 0; i--)
            {
                SelectionSettings ss = (SelectionSettings)_SelectionSettings[i];
                if (ss.Pinned && CheckSelectionSetting(ss, layer))
                {
                    columns.Add(ss);
                }
            }
            // The second pass collects only unpinned settings, again newest first, so each fitting
            // setting appears exactly once.
            for (int i = _SelectionSettings.Count - 1; i >= 0; i--)
            {
                SelectionSettings ss = (SelectionSettings)_SelectionSettings[i];
                if (!ss.Pinned && CheckSelectionSetting(ss, layer))
                {
                    columns.Add(ss);
                }
            }
            return columns.ToArray();
        }

        /// <summary>
        /// ArrayList.Remove leaves the list unchanged when the setting is absent. Any exception is
        /// caught and ignored, so the call never throws.
        /// </summary>
        public void DeleteSelectionSettings(SelectionSettings ss)
        {
            try
            {
                _SelectionSettings.Remove(ss);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Decides whether a selection setting can be used on the layer. Advanced settings are
        /// checked as a formula, and simple ones column by column.
        /// </summary>
        private bool CheckSelectionSetting(SelectionSettings ss, Layer layer)
        {
            // In advanced mode only the formula counts, and the condition list is not looked at.
            if (ss.ShowAdvanced)
            {
                string errorMessage;
                int errorElement;
#pragma warning disable 0618 // Disable warning about obsolete functions
                if (layer.CheckFormula(ss.ExtendedSelectionText, ApiFormulaDataType.Boolean, out errorMessage, out errorElement))
                    return true;
#pragma warning restore 0618
            }
            else
            {

                // Each condition must name a column that exists on the layer, matched by
                // GetFirstColumnWithName.
                foreach (ConditionWrapper wrapper in ss.Conditions)
                {
                    Column column = layer.Columns.GetFirstColumnWithName(wrapper.ColumnName);
                    // A character column needs a character condition, and a numeric column rejects
                    // a character condition. A missing column also rejects the setting.
                    if (null == column || ((column.Type == LayerColumnType.Character && wrapper.ColumnType != LayerColumnType.Character) || (column.IsNumeric && wrapper.ColumnType == LayerColumnType.Character)))
                        return false;
                }
                // A setting whose conditions all pass, or that has no conditions at all, fits the
                // layer.
                return true;
            }
            // This is reached only when the advanced formula failed its check.
            return false;
        }
        #endregion

        /// <summary>
        /// The property reads and writes the same field that SaveToStream writes last and
        /// LoadFromStream reads last.
        /// </summary>
        internal SymeLor.GeoMarketing.Gui.Wizard.HuffSettings HuffSettings { get => _HuffSettings; set => _HuffSettings = value; }

        #region load & save settings
        /// <summary>
        /// This field is kept only in memory and is not part of the saved stream.
        /// </summary>
        CopyAreaWrapper _CopyAreaWrapper;
        private HuffSettings _HuffSettings;

        /// <summary>
        /// Writes the persisted state as a sequence of separately serialized objects, appended at
        /// the stream's current position. The _ChartPresentationData and
        /// _DelaunayPresentationDescriptions lists and the copy-area wrapper are not written.
        /// </summary>
        internal void SaveToStream(MemoryStream ms)
        {
            try
            {
                // One formatter writes every item, and LoadFromStream must read them back one
                // Deserialize per Serialize, in exactly this order.
                BinaryFormatter bf = new BinaryFormatter();

                // color gradient options
                bf.Serialize(ms, _StartColor);
                // The color order in the stream is start, intermediate, end, and LoadFromStream
                // reads them back in this order.
                bf.Serialize(ms, _IntermediateColor);
                bf.Serialize(ms, _EndColor);
                bf.Serialize(ms, _UseHLS);
                bf.Serialize(ms, _UseIntermediate);

                // Each ArrayList is written as a typed MyWrapper array, and LoadFromStream casts
                // each item back to MyWrapper[]. The list order here, with chart data before grid
                // data, does not follow the field declarations.
                bf.Serialize(ms, (MyWrapper[])_SimpleShadingData.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_ChartData.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_GridData.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_PrismData.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_PortfolioData.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_CharacteristicsData.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_CharacteristicsData16.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_SymbolData.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_SymbolPortfolioData.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_DotDensityData.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_AbcData.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_AbcLimitedData.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_Radials.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_MatchedRadials.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_Dist2NextLocs.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_Dist2MatchedLocs.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_StarDistances.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_StarCharacteristics.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_Streams.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_RubiniDistances.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_RubiniCharacteristics.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_PictogramPresentations.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_Symbol3DPortfolioDescriptions.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_ClusterData.ToArray(typeof(MyWrapper)));
                bf.Serialize(ms, (MyWrapper[])_DialogConfigs.ToArray(typeof(MyWrapper)));

                // The selection settings are written as a typed array so that the load side can
                // cast it straight to SelectionSettings[].
                SelectionSettings[] ssCopy = (SelectionSettings[])_SelectionSettings.ToArray(typeof(SelectionSettings));
                bf.Serialize(ms, ssCopy);
                // The brushes array is still part of the format, so it stays in place even though
                // its accessors are marked Obsolete.
                bf.Serialize(ms, _DistributionBrushes);
                bf.Serialize(ms, _CityQuality);
                bf.Serialize(ms, _StreetQuality);
                // The huff settings are the last item written, so the field order and count must
                // match LoadFromStream exactly.
                bf.Serialize(ms, _HuffSettings);
            }
            catch (Exception ex)
            {

                // The exception is reported through GuiTools and then rethrown, so the caller
                // still sees the failure.
                GuiTools.HandleUnexpectedException(this, ex);
                throw;
            }
        }

        /// <summary>
        /// Restores the state written by SaveToStream, reading from the stream's current position,
        /// so the stream must be positioned at the start of the saved data.
        /// </summary>
        internal void LoadFromStream(MemoryStream ms)
        {
            // An empty stream leaves every field at its current value, the constructor defaults on
            // a first start.
            if (ms.Length > 0)
            {
                try
                {
                    // Each Deserialize call reads the next object in the same order SaveToStream
                    // wrote them. A stream that ends early makes the read fail.
                    BinaryFormatter bf = new BinaryFormatter();
                    // color gradient options
                    _StartColor = (Color)bf.Deserialize(ms);
                    _IntermediateColor = (Color)bf.Deserialize(ms);
                    _EndColor = (Color)bf.Deserialize(ms);
                    _UseHLS = (bool)bf.Deserialize(ms);
                    _UseIntermediate = (bool)bf.Deserialize(ms);

                    // Each list is replaced by a new ArrayList filled from the stored array. The
                    // fields are set one by one, so a failure part way leaves the earlier fields
                    // loaded and the later ones unchanged.
                    _SimpleShadingData = new ArrayList();
                    _SimpleShadingData.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _ChartData = new ArrayList();
                    _ChartData.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _GridData = new ArrayList();
                    _GridData.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _PrismData = new ArrayList();
                    _PrismData.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _PortfolioData = new ArrayList();
                    _PortfolioData.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _CharacteristicsData = new ArrayList();
                    _CharacteristicsData.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _CharacteristicsData16 = new ArrayList();
                    _CharacteristicsData16.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _SymbolData = new ArrayList();
                    _SymbolData.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _SymbolPortfolioData = new ArrayList();
                    _SymbolPortfolioData.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _DotDensityData = new ArrayList();
                    _DotDensityData.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _AbcData = new ArrayList();
                    _AbcData.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _AbcLimitedData = new ArrayList();
                    _AbcLimitedData.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _Radials = new ArrayList();
                    _Radials.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _MatchedRadials = new ArrayList();
                    _MatchedRadials.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _Dist2NextLocs = new ArrayList();
                    _Dist2NextLocs.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _Dist2MatchedLocs = new ArrayList();
                    _Dist2MatchedLocs.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _StarDistances = new ArrayList();
                    _StarDistances.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _StarCharacteristics = new ArrayList();
                    _StarCharacteristics.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _Streams = new ArrayList();
                    _Streams.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _RubiniDistances = new ArrayList();
                    _RubiniDistances.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _RubiniCharacteristics = new ArrayList();
                    _RubiniCharacteristics.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _PictogramPresentations = new ArrayList();
                    _PictogramPresentations.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _Symbol3DPortfolioDescriptions = new ArrayList();
                    _Symbol3DPortfolioDescriptions.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _ClusterData = new ArrayList();
                    _ClusterData.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _DialogConfigs = new ArrayList();
                    _DialogConfigs.AddRange((MyWrapper[])bf.Deserialize(ms));
                    _SelectionSettings = new ArrayList();
                    // The cast expects the typed array written by SaveToStream. Entries are loaded
                    // as they are, with no trimming to _MaxSelectionSettings.
                    SelectionSettings[] ssCopy = (SelectionSettings[])bf.Deserialize(ms);
                    _SelectionSettings.AddRange(ssCopy);
                    _DistributionBrushes = (RgBrush[])bf.Deserialize(ms);
                    _CityQuality = (int)bf.Deserialize(ms);
                    _StreetQuality = (int)bf.Deserialize(ms);
                    // This is the final item, matching the last Serialize in SaveToStream.
                    _HuffSettings = (HuffSettings)bf.Deserialize(ms);
                }
                catch (Exception ex)
                {

                    // As in SaveToStream, the error is reported and then rethrown. Fields assigned
                    // before the failure keep their new values.
                    GuiTools.HandleUnexpectedException(this, ex);
                    throw;
                }
            }
        }
        #endregion
    }
}
