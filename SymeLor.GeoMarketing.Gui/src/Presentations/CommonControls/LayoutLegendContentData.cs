/*
 * Takes a snapshot of a map legend's content so that two points in time can be compared. Init
 * reads the legend items. For each item that resolves to a map layer, it also stores the layer's
 * active presentation type and a deep copy of that presentation's description, and it copies the
 * element's four fonts and four alignments. DeepClone copies a snapshot so that no array, item,
 * description or font is shared with the source. MembersEqual compares two snapshots field by
 * field, in this order: item content, presentation tags, descriptions, fonts, alignments. Both
 * DeepClone and MembersEqual use the tag at each index to choose the concrete description type.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    /// <summary>
    /// Value-type snapshot, so plain assignment copies only the array and font references and both
    /// copies then share them; use DeepClone for an independent copy. Items,
    /// PresentationDescriptions and PresentationTypes are parallel arrays: index i in each refers
    /// to the same legend entry.
    /// </summary>
    internal struct LayoutLegendContentData
    {
        /// <summary>
        /// Copies of the legend entries, in the order Init received them. A null array and an empty
        /// array are different states: MembersEqual returns false for null against empty, because
        /// it checks the null cases before it looks at lengths.
        /// </summary>
        public RgMapLegendItem[] Items;
        /// <summary>
        /// Holds a different description type per entry, chosen by PresentationTypes at the same
        /// index; DeepClone and MembersEqual cast by that tag, so a mismatched pair fails there
        /// with an InvalidCastException or a false result.
        /// </summary>
        public object[] PresentationDescriptions;
        /// <summary>
        /// One tag per entry. It is Undefined for free-text entries and for keys that do not
        /// resolve to a map layer. Otherwise it is the active presentation type that the layer had
        /// when Init ran. MembersEqual compares these tags before any description, so this array
        /// decides which cast is applied to each description slot.
        /// </summary>
        public LayerPresentationType[] PresentationTypes;
        /// <summary>
        /// The four fonts are copies owned by this snapshot and taken from the legend element.
        /// DeepClone and MembersEqual call methods on all four with no null check, so a snapshot
        /// whose fonts were never set cannot be cloned or compared past its arrays.
        /// </summary>
        public RgFont Heading1Font;
        public RgFont Heading2Font;
        public RgFont Heading3Font;
        public RgFont NormalFont;
        /// <summary>
        /// Alignments are copied straight from the legend element. They are enums, so they need no
        /// cloning and MembersEqual compares them by value.
        /// </summary>
        public StringAlignment Heading1Alignment;
        public StringAlignment Heading2Alignment;
        public StringAlignment Heading3Alignment;
        public StringAlignment NormalAlignment;
        
        /// <summary>
        /// Fills every field from the legend element and the given items and replaces any earlier
        /// content. items and each of its entries must be non-null, otherwise this throws. An empty
        /// array gives three empty arrays, not null ones.
        /// </summary>
        public void Init(MapLegendElement legendElement, RgMapLegendItem[] items)
        {
            // Items are cloned so later edits to the live legend do not leak into this snapshot
            // and make a later comparison report no change.
            this.Items = new RgMapLegendItem[items.Length];
            // Every entry is dereferenced here. A null entry stops Init partway: Items already
            // points to the new, partly filled array, while the other fields still hold whatever
            // they held before the call.
            for (int i=0; i < items.Length; i++)
            {
                // How independent each stored entry is depends on the item's own DeepClone. This
                // loop only supplies a new array to hold the results.
                this.Items[i] = items[i].DeepClone();
            }
            // Both arrays are sized to items.Length so they stay index-aligned with Items. A slot
            // not set below keeps the array default: null, or the enum's zero value.
            this.PresentationDescriptions = new object[items.Length];
            // The tag array is created here and filled in the loop below. Every path through that
            // loop writes slot i before moving on, either through a continue branch or just before
            // the switch.
            this.PresentationTypes = new LayerPresentationType[items.Length];
            // This second pass reads Type and MapItemKey from the caller's items, not from the
            // clones stored above. The clones are used only for later comparison.
            for (int i=0; i < items.Length; i++)
            {
                // Headings have no map layer behind them, so they get no presentation data.
                if (items[i].Type == RgMapLegendItemType.FreeText)
                {
                    // Example: a legend of [heading, layer item with a Simple presentation] gives
                    // Items of length 2, tags [Undefined, Simple] and descriptions [null, copy].
                    // The heading still takes index 0 in all three arrays, so the layer entry
                    // stays at index 1 everywhere.
                    this.PresentationDescriptions[i] = null;
                    this.PresentationTypes[i] = LayerPresentationType.Undefined;
                    // The continue skips the key lookup, so a free-text item's MapItemKey is never
                    // read.
                    continue;
                }

                // MapItemKey is resolved against the whole element tree of the legend's map at the
                // time of the call, so the stored presentation reflects the layer state at this
                // moment.
                MapElement mapElement = legendElement.Map.ElementRoot.SearchElementByKey(items[i].MapItemKey);
                // A key that no longer resolves, or resolves to a non-layer element, is recorded
                // as Undefined with no description instead of throwing.
                if (mapElement == null || (!(mapElement is MapLayer)))
                {
                    // An unresolved key gets the same Undefined tag and null description as a
                    // heading. The tags and descriptions alone therefore do not tell the two cases
                    // apart; only the entries in Items can differ.
                    this.PresentationTypes[i] = LayerPresentationType.Undefined;
                    this.PresentationDescriptions[i] = null;
                    continue;
                }
                // The as cast cannot return null here, because the type check above has already
                // confirmed that the element is a MapLayer.
                MapLayer layer = (mapElement as MapLayer);
                // The tag is stored before the switch, so a presentation type missing from the
                // switch still gets its real tag but a null description.
                this.PresentationTypes[i] = layer.Presentations.ActivePresentation.Type;
                switch (layer.Presentations.ActivePresentation.Type)
                {
                    // Undefined and None get no description; the tag alone records the state. A
                    // change between these two and any real presentation type is caught by the tag
                    // comparison in MembersEqual.
                    case LayerPresentationType.Undefined:
                        this.PresentationDescriptions[i] = null;
                        break;
                    // None stores the same null description as Undefined, but keeps its own tag. A
                    // layer with no presentation and an entry whose key no longer resolves
                    // therefore still compare unequal through their tags.
                    case LayerPresentationType.None:
                        this.PresentationDescriptions[i] = null;
                        break;
                    case LayerPresentationType.Simple:
                        // Each description is cloned so the snapshot does not change when the user
                        // edits the layer's presentation afterwards.
                        this.PresentationDescriptions[i] = layer.Presentations.Simple.GetDescription().DeepClone();
                        break;
                    case LayerPresentationType.Prism:
                        // Prism follows the common pattern: it reads the presentation with the
                        // same name as the tag, calls GetDescription, then clones the result.
                        this.PresentationDescriptions[i] = layer.Presentations.Prism.GetDescription().DeepClone();
                        break;
                    case LayerPresentationType.Chart:
                        // Chart and Cluster are read with GetData rather than
                        // GetDescription; DeepClone and MembersEqual expect
                        // ChartPresentationDescription15, CharacteristicsPresentationDescription
                        // and ClusterPresentationDescription for these slots.
                        this.PresentationDescriptions[i] = layer.Presentations.Charts.GetData().DeepClone();
                        break;
                    case LayerPresentationType.Grid:
                        this.PresentationDescriptions[i] = layer.Presentations.Grid.GetDescription().DeepClone();
                        break;
                    case LayerPresentationType.Portfolio:
                        // Portfolio and SymbolPortfolio read from separate presentation objects,
                        // even though both end up holding the same description type.
                        this.PresentationDescriptions[i] = layer.Presentations.Portfolio.GetDescription().DeepClone();
                        break;
                    case LayerPresentationType.Characteristics:
                        this.PresentationDescriptions[i] = layer.Presentations.Characteristics.GetDescription().DeepClone();
                        break;
                    case LayerPresentationType.StandaloneSymbol:
                        // StandaloneSymbol is read from the Symbol presentation; DeepClone and
                        // MembersEqual treat its value as a SimplePresentationDescription.
                        this.PresentationDescriptions[i] = layer.Presentations.Symbol.GetDescription().DeepClone();
                        break;
                    case LayerPresentationType.SymbolPortfolio:
                        // SymbolPortfolio shares PortfolioPresentationDescription with Portfolio;
                        // the tag is what tells the two apart.
                        this.PresentationDescriptions[i] = layer.Presentations.SymbolPortfolio.GetDescription().DeepClone();
                        break;
                    case LayerPresentationType.DotDensity:
                        this.PresentationDescriptions[i] = layer.Presentations.DotDensity.GetDescription().DeepClone();
                        break;
                    // Abc and AbcLimited read separate presentations, and DeepClone and
                    // MembersEqual cast them to separate description types, so a slot under one
                    // tag is never handled as the other.
                    case LayerPresentationType.Abc:
                        this.PresentationDescriptions[i] = layer.Presentations.Abc.GetDescription().DeepClone();
                        break;
                    case LayerPresentationType.AbcLimited:
                        this.PresentationDescriptions[i] = layer.Presentations.AbcLimited.GetDescription().DeepClone();
                        break;
                    // In the distance, radial, star and Rubini cases, each reads its own
                    // presentation object. The types DeepClone casts these slots to use the tag
                    // name followed by PresentationDescription.
                    case LayerPresentationType.DistanceToNextLocation:
                        this.PresentationDescriptions[i] = layer.Presentations.DistanceToNextLocation.GetDescription().DeepClone();
                        break;
                    case LayerPresentationType.DistanceToMatchedLocation:
                        this.PresentationDescriptions[i] = layer.Presentations.DistanceToMatchedLocation.GetDescription().DeepClone();
                        break;
                    // Radial and MatchedRadial also have distinct description types. Which cast
                    // the later methods apply is decided only by the stored tag.
                    case LayerPresentationType.Radial:
                        this.PresentationDescriptions[i] = layer.Presentations.Radial.GetDescription().DeepClone();
                        break;
                    case LayerPresentationType.MatchedRadial:
                        this.PresentationDescriptions[i] = layer.Presentations.MatchedRadial.GetDescription().DeepClone();
                        break;
                    // The distance and characteristics variants of the star and Rubini families
                    // each get their own tag and their own description type, so each pair is never
                    // compared against the other.
                    case LayerPresentationType.StarDistances:
                        this.PresentationDescriptions[i] = layer.Presentations.StarDistances.GetDescription().DeepClone();
                        break;
                    case LayerPresentationType.StarCharacteristics:
                        this.PresentationDescriptions[i] = layer.Presentations.StarCharacteristics.GetDescription().DeepClone();
                        break;
                    case LayerPresentationType.RubiniDistances:
                        this.PresentationDescriptions[i] = layer.Presentations.RubiniDistances.GetDescription().DeepClone();
                        break;
                    case LayerPresentationType.RubiniCharacteristics:
                        this.PresentationDescriptions[i] = layer.Presentations.RubiniCharacteristics.GetDescription().DeepClone();
                        break;
                    case LayerPresentationType.Pictogram:
                        this.PresentationDescriptions[i] = layer.Presentations.Pictogram.GetDescription().DeepClone();
                        break;
                    case LayerPresentationType.Symbol3D:
                        // The Symbol3D tag maps to the Symbol3DPortfolio presentation and
                        // Symbol3DPortfolioPresentationDescription.
                        this.PresentationDescriptions[i] = layer.Presentations.Symbol3DPortfolio.GetDescription().DeepClone();
                        break;
                    case LayerPresentationType.Delaunay:
                        this.PresentationDescriptions[i] = layer.Presentations.Delaunay.GetDescription().DeepClone();
                        break;
                    case LayerPresentationType.Stream:
                        // This value is stored under the Stream tag, and that tag is the one the
                        // later casts handle as FlowPresentationDescription.
                        this.PresentationDescriptions[i] = layer.Presentations.Stream.GetDescription().DeepClone();
                        break;
                    case LayerPresentationType.Cluster:
                        // Cluster's slot is one of only two whose descriptions MembersEqual
                        // compares with a MembersEqual call instead of the != operator; Chart is
                        // the other. Every other tag with a description uses the operator.
                        this.PresentationDescriptions[i] = layer.Presentations.Cluster.GetData().DeepClone();
                        break;
                }
            }
            // Fonts are cloned for the same reason as the items; alignments are enums and copy by
            // value.
            this.Heading1Font = legendElement.GetHeading1Font().DeepClone();
            this.Heading2Font = legendElement.GetHeading2Font().DeepClone();
            this.Heading3Font = legendElement.GetHeading3Font().DeepClone();
            this.NormalFont = legendElement.GetNormalFont().DeepClone();
            // Alignments are read last, so by this point the arrays and fonts already hold the new
            // content.
            this.Heading1Alignment = legendElement.Heading1Alignment;
            this.Heading2Alignment = legendElement.Heading2Alignment;
            this.Heading3Alignment = legendElement.Heading3Alignment;
            this.NormalAlignment = legendElement.NormalAlignment;
        }

        /// <summary>
        /// Returns a copy that shares no arrays, items, descriptions or fonts with this one. A null
        /// array stays null in the copy. The four fonts are cloned unconditionally, so they must be
        /// set, as Init does, before calling this.
        /// </summary>
        public LayoutLegendContentData DeepClone()
        {
            // Starts from the struct's default value: every array and font is null and each
            // alignment holds its zero value. The steps below then fill the fields one by one.
            LayoutLegendContentData clone = new LayoutLegendContentData();
            // Each array is copied only when it is present, so a null array stays null. This keeps
            // MembersEqual between source and clone true for that field, since two nulls count as
            // equal there.
            if (this.Items != null)
            {
                // The new array has the same length as the source. The loop calls DeepClone on
                // every entry, so a null entry in Items throws here.
                clone.Items = new RgMapLegendItem[this.Items.Length];
                // The bound is the source's Items.Length, the same value the clone was sized from,
                // so source and copy keep the same length.
                for (int i = 0; i < Items.Length; i++)
                {
                    clone.Items[i] = this.Items[i].DeepClone();
                }
            }
            if (this.PresentationTypes != null)
            {
                // The tags go into a new array, so writing to the clone's tags later cannot change
                // the source's tags.
                clone.PresentationTypes = new LayerPresentationType[this.PresentationTypes.Length];
                for (int i = 0; i < PresentationTypes.Length; i++)
                {
                    // Enum values copy by value, so an element copy is enough here.
                    clone.PresentationTypes[i] = this.PresentationTypes[i];
                }
            }
            // This loop reads PresentationTypes[i] for each description, so PresentationTypes must
            // be non-null and at least as long as PresentationDescriptions; Init keeps both the
            // same length.
            if (this.PresentationDescriptions != null)
            {
                // The description copy has the length of the source's descriptions, independent of
                // the tag array's length, so each array keeps its own size in the clone.
                clone.PresentationDescriptions = new object[this.PresentationDescriptions.Length];
                for (int i = 0; i < PresentationDescriptions.Length; i++)
                {
                    // The tag is read from this snapshot, not from the clone's tag array. The two
                    // hold the same values here because the tags were copied above.
                    LayerPresentationType presentationType = this.PresentationTypes[i];
                    // The tag selects the concrete type to cast to before cloning, because the
                    // array is typed as object and has no common clone method. If the stored
                    // object is not that type, the cast throws.
                    switch (presentationType)
                    {
                        // Entries without presentation data stay null in the copy. A tag missing
                        // from this switch also leaves null, even if a description was stored.
                        case LayerPresentationType.Undefined:
                            clone.PresentationDescriptions[i] = null;
                            break;
                        case LayerPresentationType.None:
                            clone.PresentationDescriptions[i] = null;
                            break;
                        case LayerPresentationType.Simple:
                            // Example: tag Simple with a SimplePresentationDescription in slot 2
                            // gives a cloned SimplePresentationDescription in the clone's slot 2.
                            // The clone's tag at index 2 is also Simple, so the clone passes
                            // MembersEqual's type checks for that slot.
                            SimplePresentationDescription simpleDescription = (SimplePresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = simpleDescription.DeepClone();
                            break;
                        case LayerPresentationType.Prism:
                            PrismPresentationDescription prismDescription = (PrismPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = prismDescription.DeepClone();
                            break;
                        case LayerPresentationType.Chart:
                            ChartPresentationDescription15 chartDescription = (ChartPresentationDescription15)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = chartDescription.DeepClone();
                            break;
                        // Every remaining case follows one pattern: cast the object to the
                        // description type for the tag, call its DeepClone, and store the result
                        // at the same index.
                        case LayerPresentationType.Grid:
                            GridPresentationDescription gridDescription = (GridPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = gridDescription.DeepClone();
                            break;
                        // Portfolio and SymbolPortfolio use the same cast, so a description stored
                        // under either tag clones the same way.
                        case LayerPresentationType.Portfolio:
                            PortfolioPresentationDescription portfolioDescription = (PortfolioPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = portfolioDescription.DeepClone();
                            break;
                        case LayerPresentationType.Characteristics:
                            CharacteristicsPresentationDescription characteristicsDescription = (CharacteristicsPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = characteristicsDescription.DeepClone();
                            break;
                        case LayerPresentationType.StandaloneSymbol:
                            // StandaloneSymbol entries are SimplePresentationDescription, matching
                            // what Init stores from the Symbol presentation.
                            SimplePresentationDescription symbolDescription = (SimplePresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = symbolDescription.DeepClone();
                            break;
                        case LayerPresentationType.SymbolPortfolio:
                            // SymbolPortfolio reuses PortfolioPresentationDescription, as in Init.
                            PortfolioPresentationDescription symbolPortfolioDescription = (PortfolioPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = symbolPortfolioDescription.DeepClone();
                            break;
                        case LayerPresentationType.DotDensity:
                            DotDensityPresentationDescription dotDensityDescription = (DotDensityPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = dotDensityDescription.DeepClone();
                            break;
                        case LayerPresentationType.Abc:
                            AbcPresentationDescription abcDescription = (AbcPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = abcDescription.DeepClone();
                            break;
                        case LayerPresentationType.AbcLimited:
                            AbcLimitedPresentationDescription abclDescription = (AbcLimitedPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = abclDescription.DeepClone();
                            break;
                        case LayerPresentationType.DistanceToNextLocation:
                            DistanceToNextLocationPresentationDescription dtnsDescription = (DistanceToNextLocationPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = dtnsDescription.DeepClone();
                            break;
                        case LayerPresentationType.DistanceToMatchedLocation:
                            DistanceToMatchedLocationPresentationDescription dtmlDescription = (DistanceToMatchedLocationPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = dtmlDescription.DeepClone();
                            break;
                        case LayerPresentationType.Radial:
                            RadialPresentationDescription radialDescription = (RadialPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = radialDescription.DeepClone();
                            break;
                        case LayerPresentationType.MatchedRadial:
                            MatchedRadialPresentationDescription mradialDescription = (MatchedRadialPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = mradialDescription.DeepClone();
                            break;
                        case LayerPresentationType.StarDistances:
                            StarDistancesPresentationDescription stardDescription = (StarDistancesPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = stardDescription.DeepClone();
                            break;
                        case LayerPresentationType.StarCharacteristics:
                            StarCharacteristicsPresentationDescription starcDescription = (StarCharacteristicsPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = starcDescription.DeepClone();
                            break;
                        case LayerPresentationType.RubiniDistances:
                            RubiniDistancesPresentationDescription rubdDescription = (RubiniDistancesPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = rubdDescription.DeepClone();
                            break;
                        case LayerPresentationType.RubiniCharacteristics:
                            RubiniCharacteristicsPresentationDescription rubcDescription = (RubiniCharacteristicsPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = rubcDescription.DeepClone();
                            break;
                        case LayerPresentationType.Pictogram:
                            PictogramPresentationDescription pictogrDescription = (PictogramPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = pictogrDescription.DeepClone();
                            break;
                        // The Symbol3D tag casts to the portfolio description type. This matches
                        // Init, which fills the slot from Symbol3DPortfolio.
                        case LayerPresentationType.Symbol3D:
                            Symbol3DPortfolioPresentationDescription sym3dDescription = (Symbol3DPortfolioPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = sym3dDescription.DeepClone();
                            break;
                        case LayerPresentationType.Delaunay:
                            DelaunayPresentationDescription delunDescription = (DelaunayPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = delunDescription.DeepClone();
                            break;
                        case LayerPresentationType.Stream:
                            // Stream entries are stored as FlowPresentationDescription.
                            FlowPresentationDescription stream = (FlowPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = stream.DeepClone();
                            break;
                        case LayerPresentationType.Cluster:
                            ClusterPresentationDescription clusterData = (ClusterPresentationDescription)this.PresentationDescriptions[i];
                            clone.PresentationDescriptions[i] = clusterData.DeepClone();
                            break;
                    }
                }
            }
           // Fonts are cloned only after all three arrays are copied. A null font therefore throws
           // only once the array copies are finished, and the partly built local clone is lost
           // with the exception.
           clone.Heading1Font = this.Heading1Font.DeepClone();
           clone.Heading2Font = this.Heading2Font.DeepClone();
           clone.Heading3Font = this.Heading3Font.DeepClone();
           clone.NormalFont = this.NormalFont.DeepClone();
           // Alignments are enums, so plain assignment gives the clone its own values.
           clone.Heading1Alignment = this.Heading1Alignment;
           clone.Heading2Alignment = this.Heading2Alignment;
           clone.Heading3Alignment = this.Heading3Alignment;
           clone.NormalAlignment = this.NormalAlignment;
            // The struct is returned by value. The caller gets a copy whose references point to
            // the arrays, descriptions and fonts newly created in this method.
            return clone;
        }

        /// <summary>
        /// Reports whether the two snapshots describe the same legend content, stopping at the
        /// first difference. Order matters: entries are compared index by index, so the same items
        /// in a different order are unequal. Two null arrays count as equal; null against non-null
        /// does not.
        /// </summary>
        public bool MembersEqual(LayoutLegendContentData other)
        {
            // other arrives as a struct copy, but its arrays are the same objects the caller
            // holds. This method only reads them. For each array, the two one-sided null cases are
            // checked first, and elements are compared only when both sides are present.
            if (this.Items == null && other.Items != null)
            {
                return false;
            }

            if ((this.Items != null) && (other.Items == null))
            {
                return false;
            }

            // When both Items are null, this block is skipped and the comparison moves on to the
            // tags.
            if ((this.Items != null) && (other.Items != null))
            {
                // Different lengths mean entries were added or removed; this check also keeps the
                // index loop below within other's bounds.
                if (this.Items.Length != other.Items.Length)
                {
                    return false;
                }
                // Example: with three items on each side, if item 1 differs, false is returned
                // without looking at item 2, the tags, the descriptions or the fonts.
                for (int i = 0; i < this.Items.Length; i++)
                {
                    // Item comparison is by content through MembersEqual, not by reference, so a
                    // cloned item equals its source.
                    if (!this.Items[i].MembersEqual(other.Items[i]))
                    {
                        return false;
                    }
                }
            }

            // Tags are checked separately from Items. For snapshots built by Init, the two arrays
            // are always present together, so these null checks matter only for snapshots whose
            // public fields were set by hand or left at their defaults.
            if (this.PresentationTypes == null && other.PresentationTypes != null)
            {
                return false;
            }

            if ((this.PresentationTypes != null) && (other.PresentationTypes == null))
            {
                return false;
            }

            if ((this.PresentationTypes != null) && (other.PresentationTypes != null))
            {
                // This length check stops the loop below from reading past the end of other's
                // tags. Init sizes the tag array to the item count, so two Init-built snapshots
                // that passed the item length check also pass this one.
                if (this.PresentationTypes.Length != other.PresentationTypes.Length)
                {
                    return false;
                }
                // A change of the active presentation type on any layer makes the snapshots
                // unequal even when the descriptions match.
                for (int i = 0; i < this.PresentationTypes.Length; i++)
                {
                    // Example: tags [Undefined, Simple] against [Undefined, Prism] return false at
                    // index 1. The description at that index is then never cast on either side.
                    if (this.PresentationTypes[i] != other.PresentationTypes[i])
                    {
                        return false;
                    }
                }
            }

            // Descriptions are compared last among the arrays, so a tag mismatch has already
            // returned false before any cast below runs.
            if (this.PresentationDescriptions == null && other.PresentationDescriptions != null)
            {
                return false;
            }

            if (this.PresentationDescriptions != null && other.PresentationDescriptions == null)
            {
                return false;
            }

            if (this.PresentationDescriptions != null && other.PresentationDescriptions != null)
            {
                // Equal lengths here make it safe to index other's descriptions with the same i in
                // the loop below.
                if (this.PresentationDescriptions.Length != other.PresentationDescriptions.Length)
                {
                    return false;
                }
                // PresentationTypes[i] is read for each non-null pair below, so this snapshot's
                // PresentationTypes must be at least as long as its PresentationDescriptions. The
                // tags were already found equal above, so reading the tag from this side alone is
                // enough.
                for (int i = 0; i < this.PresentationDescriptions.Length; i++)
                {
                    // Exactly one null at a position is a difference; both null counts as equal
                    // and skips the type check.
                    if (this.PresentationDescriptions[i] == null && other.PresentationDescriptions[i] != null)
                    {
                        return false;
                    }
                    if (this.PresentationDescriptions[i] != null && other.PresentationDescriptions[i] == null)
                    {
                        return false;
                    }
                    // The descriptions are actually compared only inside this block, which runs
                    // once for each index where both sides hold a value.
                    if (this.PresentationDescriptions[i] != null && other.PresentationDescriptions[i] != null)
                    {
                        LayerPresentationType presentationType = this.PresentationTypes[i];

                        // For tags missing from this switch, non-null descriptions pass without
                        // any comparison.
                        switch (presentationType)
                        {
                            // Undefined and None hold no description under Init, so any non-null
                            // pair here is accepted without comparing.
                            case LayerPresentationType.Undefined: break;
                            case LayerPresentationType.None: break;
                            case LayerPresentationType.Simple:
                                {
                                    // The is checks guard the casts below: a slot holding the
                                    // wrong type for its tag gives false instead of an
                                    // InvalidCastException.
                                    if (!(this.PresentationDescriptions[i] is SimplePresentationDescription) || !(other.PresentationDescriptions[i] is SimplePresentationDescription))
                                    {
                                        // Example: a slot tagged Simple on the other side that
                                        // holds a PrismPresentationDescription ends the comparison
                                        // here with false.
                                        return false;
                                    }
                                    SimplePresentationDescription thisDescription = (SimplePresentationDescription)this.PresentationDescriptions[i];
                                    SimplePresentationDescription otherDescription = (SimplePresentationDescription)other.PresentationDescriptions[i];
                                    // Uses the type's != operator, so the result depends on
                                    // whether SimplePresentationDescription defines one; without
                                    // it this is a reference comparison.
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.Prism:
                                {
                                    if (!(this.PresentationDescriptions[i] is PrismPresentationDescription) || !(other.PresentationDescriptions[i] is PrismPresentationDescription))
                                    {
                                        return false;
                                    }
                                    PrismPresentationDescription thisDescription = (PrismPresentationDescription)this.PresentationDescriptions[i];
                                    PrismPresentationDescription otherDescription = (PrismPresentationDescription)other.PresentationDescriptions[i];
                                    // Prism and the tags that follow, except Chart and Cluster,
                                    // repeat the Simple pattern: two type checks, two casts, then
                                    // the type's != operator.
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.Chart:
                                {
                                    if (!(this.PresentationDescriptions[i] is ChartPresentationDescription15) || !(other.PresentationDescriptions[i] is ChartPresentationDescription15))
                                    {
                                        return false;
                                    }
                                    ChartPresentationDescription15 thisDescription = (ChartPresentationDescription15)this.PresentationDescriptions[i];
                                    ChartPresentationDescription15 otherDescription = (ChartPresentationDescription15)other.PresentationDescriptions[i];
                                    // Chart entries are compared by content through MembersEqual,
                                    // so a cloned chart description equals its source.
                                    if (!thisDescription.MembersEqual(otherDescription))
                                        return false;
                                }
                                break;
                            case LayerPresentationType.Grid:
                                {
                                    if (!(this.PresentationDescriptions[i] is GridPresentationDescription) || !(other.PresentationDescriptions[i] is GridPresentationDescription))
                                    {
                                        return false;
                                    }
                                    GridPresentationDescription thisDescription = (GridPresentationDescription)this.PresentationDescriptions[i];
                                    GridPresentationDescription otherDescription = (GridPresentationDescription)other.PresentationDescriptions[i];
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            // Portfolio and SymbolPortfolio slots hold the same description type.
                            // The tag check earlier still keeps a Portfolio slot from being
                            // compared against a SymbolPortfolio slot, because their tags would
                            // differ first.
                            case LayerPresentationType.Portfolio:
                                {
                                    if (!(this.PresentationDescriptions[i] is PortfolioPresentationDescription) || !(other.PresentationDescriptions[i] is PortfolioPresentationDescription))
                                    {
                                        return false;
                                    }
                                    PortfolioPresentationDescription thisDescription = (PortfolioPresentationDescription)this.PresentationDescriptions[i];
                                    PortfolioPresentationDescription otherDescription = (PortfolioPresentationDescription)other.PresentationDescriptions[i];
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.Characteristics:
                                {
                                    if (!(this.PresentationDescriptions[i] is CharacteristicsPresentationDescription) || !(other.PresentationDescriptions[i] is CharacteristicsPresentationDescription))
                                    {
                                        return false;
                                    }
                                    CharacteristicsPresentationDescription thisDescription = (CharacteristicsPresentationDescription)this.PresentationDescriptions[i];
                                    CharacteristicsPresentationDescription otherDescription = (CharacteristicsPresentationDescription)other.PresentationDescriptions[i];
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.StandaloneSymbol:
                                {
                                    // StandaloneSymbol shares SimplePresentationDescription with
                                    // Simple, as in Init and DeepClone.
                                    if (!(this.PresentationDescriptions[i] is SimplePresentationDescription) || !(other.PresentationDescriptions[i] is SimplePresentationDescription))
                                    {
                                        return false;
                                    }
                                    SimplePresentationDescription thisDescription = (SimplePresentationDescription)this.PresentationDescriptions[i];
                                    SimplePresentationDescription otherDescription = (SimplePresentationDescription)other.PresentationDescriptions[i];
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.SymbolPortfolio:
                                {
                                    // SymbolPortfolio shares PortfolioPresentationDescription with
                                    // Portfolio.
                                    if (!(this.PresentationDescriptions[i] is PortfolioPresentationDescription) || !(other.PresentationDescriptions[i] is PortfolioPresentationDescription))
                                    {
                                        return false;
                                    }
                                    PortfolioPresentationDescription thisDescription = (PortfolioPresentationDescription)this.PresentationDescriptions[i];
                                    PortfolioPresentationDescription otherDescription = (PortfolioPresentationDescription)other.PresentationDescriptions[i];
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.DotDensity:
                                {
                                    if (!(this.PresentationDescriptions[i] is DotDensityPresentationDescription) || !(other.PresentationDescriptions[i] is DotDensityPresentationDescription))
                                    {
                                        return false;
                                    }
                                    DotDensityPresentationDescription thisDescription = (DotDensityPresentationDescription)this.PresentationDescriptions[i];
                                    DotDensityPresentationDescription otherDescription = (DotDensityPresentationDescription)other.PresentationDescriptions[i];
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.Abc:
                                {
                                    // Abc and AbcLimited are checked against their own separate
                                    // types, in line with the distinct casts in DeepClone.
                                    if (!(this.PresentationDescriptions[i] is AbcPresentationDescription) || !(other.PresentationDescriptions[i] is AbcPresentationDescription))
                                    {
                                        return false;
                                    }
                                    AbcPresentationDescription thisDescription = (AbcPresentationDescription)this.PresentationDescriptions[i];
                                    AbcPresentationDescription otherDescription = (AbcPresentationDescription)other.PresentationDescriptions[i];
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.AbcLimited:
                                {
                                    if (!(this.PresentationDescriptions[i] is AbcLimitedPresentationDescription) || !(other.PresentationDescriptions[i] is AbcLimitedPresentationDescription))
                                    {
                                        return false;
                                    }
                                    AbcLimitedPresentationDescription thisDescription = (AbcLimitedPresentationDescription)this.PresentationDescriptions[i];
                                    AbcLimitedPresentationDescription otherDescription = (AbcLimitedPresentationDescription)other.PresentationDescriptions[i];
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.DistanceToNextLocation:
                                {
                                    if (!(this.PresentationDescriptions[i] is DistanceToNextLocationPresentationDescription) || !(other.PresentationDescriptions[i] is DistanceToNextLocationPresentationDescription))
                                    {
                                        return false;
                                    }
                                    DistanceToNextLocationPresentationDescription thisDescription = (DistanceToNextLocationPresentationDescription)this.PresentationDescriptions[i];
                                    DistanceToNextLocationPresentationDescription otherDescription = (DistanceToNextLocationPresentationDescription)other.PresentationDescriptions[i];
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.DistanceToMatchedLocation:
                                {
                                    if (!(this.PresentationDescriptions[i] is DistanceToMatchedLocationPresentationDescription) || !(other.PresentationDescriptions[i] is DistanceToMatchedLocationPresentationDescription))
                                    {
                                        return false;
                                    }
                                    DistanceToMatchedLocationPresentationDescription thisDescription = (DistanceToMatchedLocationPresentationDescription)this.PresentationDescriptions[i];
                                    DistanceToMatchedLocationPresentationDescription otherDescription = (DistanceToMatchedLocationPresentationDescription)other.PresentationDescriptions[i];
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.Radial:
                                {
                                    if (!(this.PresentationDescriptions[i] is RadialPresentationDescription) || !(other.PresentationDescriptions[i] is RadialPresentationDescription))
                                    {
                                        return false;
                                    }
                                    RadialPresentationDescription thisDescription = (RadialPresentationDescription)this.PresentationDescriptions[i];
                                    RadialPresentationDescription otherDescription = (RadialPresentationDescription)other.PresentationDescriptions[i];
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.MatchedRadial:
                                {
                                    if (!(this.PresentationDescriptions[i] is MatchedRadialPresentationDescription) || !(other.PresentationDescriptions[i] is MatchedRadialPresentationDescription))
                                    {
                                        return false;
                                    }
                                    MatchedRadialPresentationDescription thisDescription = (MatchedRadialPresentationDescription)this.PresentationDescriptions[i];
                                    MatchedRadialPresentationDescription otherDescription = (MatchedRadialPresentationDescription)other.PresentationDescriptions[i];
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.StarDistances:
                                {
                                    if (!(this.PresentationDescriptions[i] is StarDistancesPresentationDescription) || !(other.PresentationDescriptions[i] is StarDistancesPresentationDescription))
                                    {
                                        return false;
                                    }
                                    StarDistancesPresentationDescription thisDescription = (StarDistancesPresentationDescription)this.PresentationDescriptions[i];
                                    StarDistancesPresentationDescription otherDescription = (StarDistancesPresentationDescription)other.PresentationDescriptions[i];
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.StarCharacteristics:
                                {
                                    if (!(this.PresentationDescriptions[i] is StarCharacteristicsPresentationDescription) || !(other.PresentationDescriptions[i] is StarCharacteristicsPresentationDescription))
                                    {
                                        return false;
                                    }
                                    StarCharacteristicsPresentationDescription thisDescription = (StarCharacteristicsPresentationDescription)this.PresentationDescriptions[i];
                                    StarCharacteristicsPresentationDescription otherDescription = (StarCharacteristicsPresentationDescription)other.PresentationDescriptions[i];
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.RubiniDistances:
                                {
                                    if (!(this.PresentationDescriptions[i] is RubiniDistancesPresentationDescription) || !(other.PresentationDescriptions[i] is RubiniDistancesPresentationDescription))
                                    {
                                        return false;
                                    }
                                    RubiniDistancesPresentationDescription thisDescription = (RubiniDistancesPresentationDescription)this.PresentationDescriptions[i];
                                    RubiniDistancesPresentationDescription otherDescription = (RubiniDistancesPresentationDescription)other.PresentationDescriptions[i];
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.RubiniCharacteristics:
                                {
                                    if (!(this.PresentationDescriptions[i] is RubiniCharacteristicsPresentationDescription) || !(other.PresentationDescriptions[i] is RubiniCharacteristicsPresentationDescription))
                                    {
                                        return false;
                                    }
                                    RubiniCharacteristicsPresentationDescription thisDescription = (RubiniCharacteristicsPresentationDescription)this.PresentationDescriptions[i];
                                    RubiniCharacteristicsPresentationDescription otherDescription = (RubiniCharacteristicsPresentationDescription)other.PresentationDescriptions[i];
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.Pictogram:
                                {
                                    if (!(this.PresentationDescriptions[i] is PictogramPresentationDescription) || !(other.PresentationDescriptions[i] is PictogramPresentationDescription))
                                    {
                                        return false;
                                    }
                                    PictogramPresentationDescription thisDescription = (PictogramPresentationDescription)this.PresentationDescriptions[i];
                                    PictogramPresentationDescription otherDescription = (PictogramPresentationDescription)other.PresentationDescriptions[i];
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.Symbol3D:
                                {
                                    // The Symbol3D tag is checked against the portfolio
                                    // description type, the same type DeepClone casts to for this
                                    // tag.
                                    if (!(this.PresentationDescriptions[i] is Symbol3DPortfolioPresentationDescription) || !(other.PresentationDescriptions[i] is Symbol3DPortfolioPresentationDescription))
                                    {
                                        return false;
                                    }
                                    Symbol3DPortfolioPresentationDescription thisDescription = (Symbol3DPortfolioPresentationDescription)this.PresentationDescriptions[i];
                                    Symbol3DPortfolioPresentationDescription otherDescription = (Symbol3DPortfolioPresentationDescription)other.PresentationDescriptions[i];
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.Delaunay:
                                {
                                    if (!(this.PresentationDescriptions[i] is DelaunayPresentationDescription) || !(other.PresentationDescriptions[i] is DelaunayPresentationDescription))
                                    {
                                        return false;
                                    }
                                    DelaunayPresentationDescription thisDescription = (DelaunayPresentationDescription)this.PresentationDescriptions[i];
                                    DelaunayPresentationDescription otherDescription = (DelaunayPresentationDescription)other.PresentationDescriptions[i];
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.Stream:
                                {
                                    // Stream entries are held as FlowPresentationDescription.
                                    if (!(this.PresentationDescriptions[i] is FlowPresentationDescription) || !(other.PresentationDescriptions[i] is FlowPresentationDescription))
                                    {
                                        return false;
                                    }
                                    FlowPresentationDescription thisDescription = (FlowPresentationDescription)this.PresentationDescriptions[i];
                                    FlowPresentationDescription otherDescription = (FlowPresentationDescription)other.PresentationDescriptions[i];
                                    if (thisDescription != otherDescription)
                                        return false;
                                }
                                break;
                            case LayerPresentationType.Cluster:
                                {
                                    if (!(this.PresentationDescriptions[i] is ClusterPresentationDescription) || !(other.PresentationDescriptions[i] is ClusterPresentationDescription))
                                    {
                                        return false;
                                    }
                                    ClusterPresentationDescription thisDescription = (ClusterPresentationDescription)this.PresentationDescriptions[i];
                                    ClusterPresentationDescription otherDescription = (ClusterPresentationDescription)other.PresentationDescriptions[i];
                                    // Cluster is compared by content through MembersEqual, as
                                    // Chart is, so a cloned cluster description equals its source.
                                    if (!thisDescription.MembersEqual(otherDescription))
                                        return false;
                                }
                                break;
                        }
                    }
                }
            }

            // Fonts are compared by content. This side's fonts must be non-null, as they are after
            // Init or DeepClone; a default-constructed snapshot throws here once the arrays have
            // matched.
            if (!this.Heading1Font.MembersEqual(other.Heading1Font))
                return false;
            // other's fonts are passed as arguments, so whether a null font on the other side
            // counts as unequal or throws depends on RgFont.MembersEqual. The fonts are checked
            // from Heading1 down to Normal and stop at the first mismatch.
            if (!this.Heading2Font.MembersEqual(other.Heading2Font))
                return false;
            if (!this.Heading3Font.MembersEqual(other.Heading3Font))
                return false;
            if (!this.NormalFont.MembersEqual(other.NormalFont))
                return false;
            // Alignments are enums and compare by value.
            if (this.Heading1Alignment != other.Heading1Alignment)
                return false;
            // Example: content that is identical except for NormalAlignment, Near on one side and
            // Center on the other, passes every earlier check and returns false only at the last
            // comparison.
            if (this.Heading2Alignment != other.Heading2Alignment)
                return false;
            if (this.Heading3Alignment != other.Heading3Alignment)
                return false;
            if (this.NormalAlignment != other.NormalAlignment)
                return false;
            // Reaching this line means every present array matched element by element, any null
            // arrays were null on both sides, and all four fonts and all four alignments matched.
            return true;
        }
    }
}
