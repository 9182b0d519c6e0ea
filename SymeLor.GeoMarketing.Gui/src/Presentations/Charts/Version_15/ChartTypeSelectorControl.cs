/*
 * Offers a two-level chart type picker: a group combo and a type combo whose entries carry icons
 * from two image lists. InitContainerSpecific fills the group combo with ChartGroup entries, and
 * each of those holds a fixed array of ChartGroupType entries that pair a GlobalChartType with a
 * ChartType. Each entry's stored group and chart indexes double as combo positions. Choosing a
 * group refills the type combo and selects its first entry, and a change of type raises
 * ChartTypeChanged unless the SelectedChart setter has turned that off. findChartType maps a pair
 * back to the two combo positions, and both the SelectedChart setter and
 * ShowDataSeriesParamsDialog depend on it, so the group list has to be built before either is
 * used.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations.Charts.Version_15
{
    internal partial class ChartTypeSelectorControl : UserControl
    {
        /// <summary>
        /// Raised after the type combo's selection changes, but only while
        /// _throwChartTypeChangedEventAllowed is true. Setting SelectedChart does not raise it. The
        /// sender is this control and the event args are null.
        /// </summary>
        public event EventHandler ChartTypeChanged;

        /// <summary>
        /// One entry of the group combo. It holds the display text, the group icon, its own
        /// position in cmbGroup and the fixed list of chart types shown in the type combo.
        /// </summary>
        class ChartGroup
        {
            /// <summary>
            /// The name is compared against the localized group names, so only those exact strings
            /// build a group. Any other name leaves _types null, and code that reads
            /// ChartGroupTypes would then fail on it. The index passed in has to match the position
            /// at which the caller adds the group to cmbGroup, because findChartType returns it as
            /// a combo index.
            /// </summary>
            public ChartGroup(String name, Int32 index, ImageList groupImages, ImageList chartImages, ChartControl.ChartContainerType containerType)
            {
                // In each branch, the chartIndex given to ChartGroupType must equal its slot in
                // _types. findChartType's standard search returns ChartIndex as the position in
                // cmbType, and updateChartTypeCombo adds the types in array order.
                if (name == SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Pies)
                {
                    _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Pies;
                    // The group icon is looked up by key in groupImages, which is ilGroups here.
                    // If the key is not in the list, the lookup yields null, and
                    // handle_cmbGroup_DrawItem then fails when it reads the height of that image.
                    _image = groupImages.Images["Pie2D_16.png"];
                    // The same index value is also passed into every ChartGroupType of this group.
                    // findChartType's standard search reads the group position from those entries,
                    // not from this field.
                    _index = index;
                    // The Pies group has nine entries in three trios, full pies at 0 to 2, half
                    // pies at 3 to 5 and mirrored half pies at 6 to 8. Within each trio the order
                    // is flat, lying, standing.
                    _types = new ChartGroupType[9];
                    // Worked case: slot 0 pairs GaugePie with Pie_2D. ChartGroupType turns that
                    // pair into key Pie2D_16.png and the pie name. Because Pies is position 0 in
                    // both container layouts, findChartType maps (GaugePie, Pie_2D) to group 0 and
                    // chart 0.
                    _types[0] = new ChartGroupType(GlobalChartType.GaugePie, ChartType.Pie_2D, index, 0, chartImages);
                    _types[1] = new ChartGroupType(GlobalChartType.GaugePieLying, ChartType.Pie_3D_Fake_Lying, index, 1, chartImages);
                    _types[2] = new ChartGroupType(GlobalChartType.GaugePieStanding, ChartType.Pie_3D_Fake_Standing, index, 2, chartImages);
                    _types[3] = new ChartGroupType(GlobalChartType.GaugeHalfPie, ChartType.Pie_Half_2D, index, 3, chartImages);
                    _types[4] = new ChartGroupType(GlobalChartType.GaugeHalfPieLying, ChartType.Pie_Half_3D_Fake_Lying, index, 4, chartImages);
                    _types[5] = new ChartGroupType(GlobalChartType.GaugeHalfPieStanding, ChartType.Pie_Half_3D_Fake_Standing, index, 5, chartImages);
                    // The mirrored entries reuse the half-pie ChartType values. They differ from
                    // slots 3 to 5 only by their GlobalChartType, so the standard lookup tells
                    // them apart by that value alone.
                    _types[6] = new ChartGroupType(GlobalChartType.GaugeMirroredHalfPie, ChartType.Pie_Half_2D, index, 6, chartImages);
                    _types[7] = new ChartGroupType(GlobalChartType.GaugeMirroredHalfPieLying, ChartType.Pie_Half_3D_Fake_Lying, index, 7, chartImages);
                    _types[8] = new ChartGroupType(GlobalChartType.GaugeMirroredHalfPieStanding, ChartType.Pie_Half_3D_Fake_Standing, index, 8, chartImages);
                }
                else if (name == SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Rings)
                {
                    _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Rings;
                    _image = groupImages.Images["Ring2D_16.png"];
                    _index = index;
                    // The rings reuse the gauge global types of the pies, GaugePie through
                    // GaugeHalfPieStanding, so only the ChartType tells a ring entry from the pie
                    // entry in the same slot. The standard search compares both values, so
                    // (GaugePie, Ring_2D) skips pie slot 0 and lands on group 1, slot 0.
                    _types = new ChartGroupType[6];
                    _types[0] = new ChartGroupType(GlobalChartType.GaugePie, ChartType.Ring_2D, index, 0, chartImages);
                    _types[1] = new ChartGroupType(GlobalChartType.GaugePieLying, ChartType.Ring_3D_Fake_Lying, index, 1, chartImages);
                    _types[2] = new ChartGroupType(GlobalChartType.GaugePieStanding, ChartType.Ring_3D_Fake_Standing, index, 2, chartImages);
                    // (GaugeHalfPie, HalfRing_2D) gets the half-ring icon and text from the
                    // ChartType test inside the GaugeHalfPie case of ChartGroupType.
                    _types[3] = new ChartGroupType(GlobalChartType.GaugeHalfPie, ChartType.HalfRing_2D, index, 3, chartImages);
                    _types[4] = new ChartGroupType(GlobalChartType.GaugeHalfPieLying, ChartType.HalfRing_3D_Fake_Lying, index, 4, chartImages);
                    _types[5] = new ChartGroupType(GlobalChartType.GaugeHalfPieStanding, ChartType.HalfRing_3D_Fake_Standing, index, 5, chartImages);
                }
                else if (name == SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Bars)
                {
                    _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Bars;
                    _image = groupImages.Images["Bars.png"];
                    _index = index;
                    // The Bars group has nine entries. Slot 0 is the flat bar, slots 1 to 6 are
                    // solid shapes that share LinearBarBox, slot 7 is the owner-drawn symbol bar
                    // and slot 8 is the LinearBarBox3D entry.
                    _types = new ChartGroupType[9];
                    // Slots 1 and 8 both carry Bar_3D_AsBox. Only the GlobalChartType,
                    // LinearBarBox or LinearBarBox3D, tells them apart.
                    _types[0] = new ChartGroupType(GlobalChartType.LinearValue, ChartType.Bar_2D, index, 0, chartImages);
                    _types[1] = new ChartGroupType(GlobalChartType.LinearBarBox, ChartType.Bar_3D_AsBox, index, 1, chartImages);
                    _types[2] = new ChartGroupType(GlobalChartType.LinearBarBox, ChartType.Bar_3D_AsCylinder, index, 2, chartImages);
                    _types[3] = new ChartGroupType(GlobalChartType.LinearBarBox, ChartType.Bar_3D_AsPyramid, index, 3, chartImages);
                    _types[4] = new ChartGroupType(GlobalChartType.LinearBarBox, ChartType.Bar_3D_AsFrustumPyramid, index, 4, chartImages);
                    _types[5] = new ChartGroupType(GlobalChartType.LinearBarBox, ChartType.Bar_3D_AsCone, index, 5, chartImages);
                    _types[6] = new ChartGroupType(GlobalChartType.LinearBarBox, ChartType.Bar_3D_AsFrustumCone, index, 6, chartImages);
                    // Bar_2D_OwnerDraw shares LinearValue with slot 0, so the ChartType alone
                    // decides both the icon chosen in ChartGroupType and the hit in
                    // findChartType's standard search.
                    _types[7] = new ChartGroupType(GlobalChartType.LinearValue, ChartType.Bar_2D_OwnerDraw, index, 7, chartImages);
                    _types[8] = new ChartGroupType(GlobalChartType.LinearBarBox3D, ChartType.Bar_3D_AsBox, index, 8, chartImages);
                }
                else if (name == SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Segments)
                {
                    _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Segments;
                    _image = groupImages.Images["Segments.png"];
                    _index = index;
                    // Each segment entry has its own global type. ChartGroupType therefore picks
                    // the icon and text from the global type alone, and the ChartType here matters
                    // only for the standard search, which still compares it.
                    _types = new ChartGroupType[6];
                    _types[0] = new ChartGroupType(GlobalChartType.AreaSegment, ChartType.Segmente_2D, index, 0, chartImages);
                    _types[1] = new ChartGroupType(GlobalChartType.AreaSegmentLying, ChartType.Segmente_3D_Fake_Lying, index, 1, chartImages);
                    _types[2] = new ChartGroupType(GlobalChartType.AreaSegmentStanding, ChartType.Segmente_3D_Fake_Standing, index, 2, chartImages);
                    _types[3] = new ChartGroupType(GlobalChartType.AreaSegmentHalf, ChartType.HalfSegmente_2D, index, 3, chartImages);
                    _types[4] = new ChartGroupType(GlobalChartType.AreaSegmentHalfLying, ChartType.HalfSegmente_3D_Fake_Lying, index, 4, chartImages);
                    _types[5] = new ChartGroupType(GlobalChartType.AreaSegmentHalfStanding, ChartType.HalfSegmente_3D_Fake_Standing, index, 5, chartImages);
                }
                else if (name == SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Stacks)
                {
                    _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Stacks;
                    _image = groupImages.Images["Stacks.png"];
                    _index = index;
                    // Slot 0 uses StackedBar, and slots 1 to 6 share StackedBarBox. The shape
                    // order here is box, cylinder, cone, frustum cone, pyramid, frustum pyramid,
                    // which is not the bars group's order, so a bar slot number does not point to
                    // the same shape in stacks. The pyramid is bar slot 3 but stack slot 5.
                    _types = new ChartGroupType[7];
                    _types[0] = new ChartGroupType(GlobalChartType.StackedBar, ChartType.Stack_2D, index, 0, chartImages);
                    _types[1] = new ChartGroupType(GlobalChartType.StackedBarBox, ChartType.Stack_3D_AsBox, index, 1, chartImages);
                    _types[2] = new ChartGroupType(GlobalChartType.StackedBarBox, ChartType.Stack_3D_AsCylinder, index, 2, chartImages);
                    _types[3] = new ChartGroupType(GlobalChartType.StackedBarBox, ChartType.Stack_3D_AsCone, index, 3, chartImages);
                    _types[4] = new ChartGroupType(GlobalChartType.StackedBarBox, ChartType.Stack_3D_AsFrustumCone, index, 4, chartImages);
                    _types[5] = new ChartGroupType(GlobalChartType.StackedBarBox, ChartType.Stack_3D_AsPyramid, index, 5, chartImages);
                    _types[6] = new ChartGroupType(GlobalChartType.StackedBarBox, ChartType.Stack_3D_AsFrustumPyramid, index, 6, chartImages);
                }
                else if (name == SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Stars)
                {
                    _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Stars;
                    _image = groupImages.Images["Stars.png"];
                    _index = index;
                    // All four star entries share GlobalChartType.Star and differ only by
                    // ChartType, so both values have to match in the standard search to tell them
                    // apart.
                    _types = new ChartGroupType[4];
                    _types[0] = new ChartGroupType(GlobalChartType.Star, ChartType.Star_Bars, index, 0, chartImages);
                    _types[1] = new ChartGroupType(GlobalChartType.Star, ChartType.Star_Ties, index, 1, chartImages);
                    _types[2] = new ChartGroupType(GlobalChartType.Star, ChartType.Star_New, index, 2, chartImages);
                    _types[3] = new ChartGroupType(GlobalChartType.Star, ChartType.Star_Areas, index, 3, chartImages);
                }
                else if (name == SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Counts)
                {
                    _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Counts;
                    _image = groupImages.Images["Counts.png"];
                    _index = index;
                    // Each count entry has its own global type. ChartGroupType also gives icons to
                    // Count_Multi and Count_Multi_25D, but this group lists only the three
                    // single-count types, so findChartType returns false for the multi pairs.
                    _types = new ChartGroupType[3];
                    _types[0] = new ChartGroupType(GlobalChartType.PupilsCount, ChartType.Count_2D, index, 0, chartImages);
                    _types[1] = new ChartGroupType(GlobalChartType.PupilsCount1, ChartType.Count_25D, index, 1, chartImages);
                    _types[2] = new ChartGroupType(GlobalChartType.PupilsCount2, ChartType.Count_3D, index, 2, chartImages);
                }
                else if (name == SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Lines)
                {
                    _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Lines;
                    _image = groupImages.Images["Lines.png"];
                    _index = index;
                    // The Lines group has two entries, and each has its own global type.
                    // ChartGroupType ignores the ChartType for both of them.
                    _types = new ChartGroupType[2];
                    _types[0] = new ChartGroupType(GlobalChartType.LineLinear, ChartType.Line_Linear_With_Marks, index, 0, chartImages);
                    _types[1] = new ChartGroupType(GlobalChartType.LineArea, ChartType.Line_Area, index, 1, chartImages);
                }
                else if (name == SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_ScaledSymbol)
                {
                    _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_ScaledSymbol;
                    _image = groupImages.Images["ScaledSymbol.png"];
                    _index = index;
                    // These three entries share AreaColors with the area shapes of the Other
                    // group. Their ChartType values differ from those shapes, so the standard
                    // search finds each pair in one group only. The ScaledSymbol group is added
                    // only for Atlas, so in a Document container these pairs are not found.
                    _types = new ChartGroupType[3];
                    _types[0] = new ChartGroupType(GlobalChartType.AreaColors, ChartType.ScaledSymbol, index, 0, chartImages);
                    _types[1] = new ChartGroupType(GlobalChartType.AreaColors, ChartType.ScaledSphere, index, 1, chartImages);
                    _types[2] = new ChartGroupType(GlobalChartType.AreaColors, ChartType.ScaledCube, index, 2, chartImages);
                }
                else if (name == SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Other)
                {
                    // Unlike every other group, _types is assigned only inside the container
                    // checks below, so the text, icon and index are set even when _types stays
                    // null.
                    _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Other;
                    _image = groupImages.Images["Other.png"];
                    _index = index;

                    // The Other group depends on the container. Atlas adds the two diffusion
                    // triangles, giving 7 entries with Combined at slot 6. Document has 5 entries
                    // with Combined at slot 4. For any other container type, _types stays null.
                    if (containerType == ChartControl.ChartContainerType.Atlas)
                    {
                        _types = new ChartGroupType[7];
                        // Slots 0 to 3 are the same four area shapes in both container variants,
                        // so their chart indexes do not depend on the container.
                        _types[0] = new ChartGroupType(GlobalChartType.AreaColors, ChartType.Area_NStripedTriangle, index, 0, chartImages);
                        _types[1] = new ChartGroupType(GlobalChartType.AreaColors, ChartType.Area_NPartitionedTriangle, index, 1, chartImages);
                        _types[2] = new ChartGroupType(GlobalChartType.AreaColors, ChartType.Area_NPartitionedQuadrangle, index, 2, chartImages);
                        _types[3] = new ChartGroupType(GlobalChartType.AreaColors, ChartType.Area_NConcentricCircles, index, 3, chartImages);
                        // These two diffusion triangles appear only in the Atlas variant.
                        // ShowDataSeriesParamsDialog also tests initialType against the same two
                        // ChartType values to show the line-area colour control.
                        _types[4] = new ChartGroupType(GlobalChartType.AreaColors, ChartType.Area_NPartitionedTriangleDiffusion, index, 4, chartImages);
                        _types[5] = new ChartGroupType(GlobalChartType.AreaColors, ChartType.Area_NPartitionedTriangleDiffusion3D, index, 5, chartImages);
                        // Combined is paired with Pie_Half_2D only to fill the slot. findChartType
                        // finds Combined by its GlobalChartType alone and ignores the ChartType.
                        _types[6] = new ChartGroupType(GlobalChartType.Combined, ChartType.Pie_Half_2D, index, 6, chartImages);
                    } 
                    else if (containerType == ChartControl.ChartContainerType.Document)
                    {
                        // The Document list is the Atlas list without the two diffusion triangles,
                        // so Combined moves up from slot 6 to slot 4.
                        _types = new ChartGroupType[5];
                        _types[0] = new ChartGroupType(GlobalChartType.AreaColors, ChartType.Area_NStripedTriangle, index, 0, chartImages);
                        _types[1] = new ChartGroupType(GlobalChartType.AreaColors, ChartType.Area_NPartitionedTriangle, index, 1, chartImages);
                        _types[2] = new ChartGroupType(GlobalChartType.AreaColors, ChartType.Area_NPartitionedQuadrangle, index, 2, chartImages);
                        _types[3] = new ChartGroupType(GlobalChartType.AreaColors, ChartType.Area_NConcentricCircles, index, 3, chartImages);
                        // Combined sits at slot 4 here. findChartType's Combined branch scans the
                        // Other group for it, so the different slot in each container needs no
                        // separate handling.
                        _types[4] = new ChartGroupType(GlobalChartType.Combined, ChartType.Pie_Half_2D, index, 4, chartImages);
                    }
                }
            }

            /// <summary>
            /// The getter hands out the group's own array, not a copy, so writing into the returned
            /// array would change what updateChartTypeCombo later puts into cmbType.
            /// </summary>
            public ChartGroupType[] ChartGroupTypes
            {
                get { return _types; }
            }
            /// <summary>
            /// handle_cmbGroup_DrawItem reads this text. ChartGroup does not override ToString, so
            /// a combo that is not owner-drawn would show the type name instead of this text.
            /// </summary>
            public String Text 
            {
                get { return _text; }
            }
            public Image Image
            {
                get { return _image; }
            }
            /// <summary>
            /// This equals the index given to the constructor, which InitContainerSpecific keeps in
            /// step with the order in which it adds the groups.
            /// </summary>
            public Int32 Index
            {
                get { return _index; }
            }

            private ChartGroupType[] _types;
            private Image _image;
            private String _text = "";
            /// <summary>
            /// The -1 default remains only when the name matched none of the constructor's
            /// branches, and then _text also stays empty and _image null.
            /// </summary>
            private Int32 _index = -1;
        }

        /// <summary>
        /// One selectable chart type. It pairs a GlobalChartType with a ChartType and carries the
        /// icon, icon key and text for owner drawing, plus the group and chart positions that
        /// findChartType reports.
        /// </summary>
        class ChartGroupType
        {
            /// <summary>
            /// The icon and text come from the pair. If a pair has no matching branch below, _image
            /// and _imageKey stay null and _text stays empty. The combo draw handlers read
            /// img.Height, so a null image would throw there.
            /// </summary>
            public ChartGroupType(GlobalChartType globalChartType, ChartType chartType, Int32 groupIndex, Int32 chartIndex, ImageList chartImages)
            {
                // The four positional values are stored before the switch, so a pair that has no
                // icon branch still carries valid indexes and can still be found by findChartType.
                _globalChartType = globalChartType;
                _chartType = chartType;
                _groupIndex = groupIndex;
                _chartIndex = chartIndex;

                // The switch chooses the icon key and the text from the global type first. Where
                // one global type covers several shapes, it then picks by ChartType. For example,
                // GaugeHalfPie with Pie_Half_2D gives HalfPie2D_16.png, while GaugeMirroredHalfPie
                // with the same ChartType gives MirroredHalfPies2D_16.png.
                switch (globalChartType)
                {
                    case GlobalChartType.GaugePie:

                        if (chartType == ChartType.Pie_2D)
                        {
                            _imageKey = "Pie2D_16.png";
                            // ImageList lookup by key returns null when the key is absent. Every
                            // key used here must therefore be added in InitializeImageLists.
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_Pie2D;
                        }
                        else if (chartType == ChartType.Ring_2D)
                        {
                            _imageKey = "Ring2D_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_Ring2D;
                        }
   
                        // A ChartType other than the two tested falls through to this break and
                        // leaves the key and image null and the text empty.
                        break;

                    case GlobalChartType.GaugePieLying:

                        if (chartType == ChartType.Pie_3D_Fake_Lying)
                        {
                            _imageKey = "PieLying_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_PieLying;
                        }
                        else if (chartType == ChartType.Ring_3D_Fake_Lying)
                        {
                            _imageKey = "RingLying_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_RingLying;
                        }

                        break;

                    case GlobalChartType.GaugePieStanding:

                        if (chartType == ChartType.Pie_3D_Fake_Standing)
                        {
                            _imageKey = "PieStanding_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_PieStanding;
                        }
                        else if (chartType == ChartType.Ring_3D_Fake_Standing)
                        {
                            _imageKey = "RingStanding_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_RingStanding;
                        }

                        break;

                    // Each gauge global type serves both a pie and a ring shape. This is why the
                    // group constructor can reuse GaugePie through GaugeHalfPieStanding for the
                    // rings and tell them apart only by ChartType.
                    case GlobalChartType.GaugeHalfPie:

                        if (chartType == ChartType.Pie_Half_2D)
                        {
                            _imageKey = "HalfPie2D_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_HalfPie2D;
                        }
                        else if (chartType == ChartType.HalfRing_2D)
                        {
                            _imageKey = "HalfRing2D_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_HalfRing2D;
                        }

                        break;

                    case GlobalChartType.GaugeHalfPieLying:

                        if (chartType == ChartType.Pie_Half_3D_Fake_Lying)
                        {
                            _imageKey = "HalfPieLying_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_HalfPieLying;
                        }
                        else if (chartType == ChartType.HalfRing_3D_Fake_Lying)
                        {
                            _imageKey = "HalfRingLying_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_HalfRingLying;
                        }

                        break;

                    case GlobalChartType.GaugeHalfPieStanding:

                        if (chartType == ChartType.Pie_Half_3D_Fake_Standing)
                        {
                            _imageKey = "HalfPieStanding_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_HalfPieStanding;
                        }
                        else if (chartType == ChartType.HalfRing_3D_Fake_Standing)
                        {
                            _imageKey = "HalfRingStanding_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_HalfRingStanding;
                        }

                        break;

                    // The mirrored cases ignore chartType, so any ChartType paired with these
                    // global types gets the same icon and text.
                    case GlobalChartType.GaugeMirroredHalfPie:
                        _imageKey = "MirroredHalfPies2D_16.png";
                        _image = chartImages.Images[_imageKey];
                        _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_MirroredHalfPie2D;
                        break;

                    case GlobalChartType.GaugeMirroredHalfPieLying:
                        _imageKey = "MirroredHalfPiesLying_16.png";
                        _image = chartImages.Images[_imageKey];
                        _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_MirroredHalfPieLying;
                        break;

                    case GlobalChartType.GaugeMirroredHalfPieStanding:
                        _imageKey = "MirroredHalfPiesStanding_16.png";
                        _image = chartImages.Images[_imageKey];
                        _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_MirroredHalfPieStanding;
                        break;

                    // The flat bar and the owner-drawn symbol bar share LinearValue, so this is
                    // the only case where the ChartType separates them.
                    case GlobalChartType.LinearValue:

                        if (chartType == ChartType.Bar_2D)
                        {
                            _imageKey = "Bars2D_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_Bar2D;
                        }
                        else if (chartType == ChartType.Bar_2D_OwnerDraw)
                        {
                            _imageKey = "BarsSymbol_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_BarSymbol;
                        }

                        break;

                    // Six shapes share LinearBarBox, and each gets its own key and text. A seventh
                    // ChartType under this global type would get no icon.
                    case GlobalChartType.LinearBarBox:

                        if (chartType == ChartType.Bar_3D_AsBox)
                        {
                            _imageKey = "BarsBox_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_BarBox;
                        }
                        else if (chartType == ChartType.Bar_3D_AsCylinder)
                        {
                            _imageKey = "BarsCylinder_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_BarCylinder;
                        }
                        else if (chartType == ChartType.Bar_3D_AsPyramid)
                        {
                            _imageKey = "BarsPyramid_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_BarPyramid;
                        }
                        else if (chartType == ChartType.Bar_3D_AsFrustumPyramid)
                        {
                            _imageKey = "BarsPyramidFrustum_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_BarPyramidFrustum;
                        }
                        else if (chartType == ChartType.Bar_3D_AsCone)
                        {
                            _imageKey = "BarsCone_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_BarCone;
                        }
                        else if (chartType == ChartType.Bar_3D_AsFrustumCone)
                        {
                            _imageKey = "BarsConeFrustum_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_BarConeFrustum;
                        }

                        break;

                    // LinearBarBox3D ignores the ChartType. Its icon resource is the same one used
                    // for BarsBox_16.png, so bars slots 1 and 8 look alike in the drop-down and
                    // differ only by their text.
                    case GlobalChartType.LinearBarBox3D:
                        _imageKey = "Bars3D_16.png";
                        _image = chartImages.Images[_imageKey];
                        _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_Bar3D;
                        break;

                    // Every segment case, full and half, ignores the ChartType and keys only on
                    // the global type.
                    case GlobalChartType.AreaSegment:
                        _imageKey = "Segments2D_16.png";
                        _image = chartImages.Images[_imageKey];
                        _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_Segment2D;
                        break;

                    case GlobalChartType.AreaSegmentLying:
                        _imageKey = "SegmentsLying_16.png";
                        _image = chartImages.Images[_imageKey];
                        _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_SegmentLying;
                        break;

                    case GlobalChartType.AreaSegmentStanding:
                        _imageKey = "SegmentsStanding_16.png";
                        _image = chartImages.Images[_imageKey];
                        _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_SegmentStanding;
                        break;

                    case GlobalChartType.AreaSegmentHalf:
                        _imageKey = "HalfSegments2D_16.png";
                        _image = chartImages.Images[_imageKey];
                        _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_HalfSegment2D;
                        break;

                    case GlobalChartType.AreaSegmentHalfLying:
                        _imageKey = "HalfSegmentsLying_16.png";
                        _image = chartImages.Images[_imageKey];
                        _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_HalfSegmentLying;
                        break;

                    case GlobalChartType.AreaSegmentHalfStanding:
                        _imageKey = "HalfSegmentsStanding_16.png";
                        _image = chartImages.Images[_imageKey];
                        _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_HalfSegmentStanding;
                        break;

                    // StackedBar ignores the ChartType. Only the box variants under StackedBarBox
                    // below check it.
                    case GlobalChartType.StackedBar:
                        _imageKey = "Stack2D_16.png";
                        _image = chartImages.Images[_imageKey];
                        _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_Stack2D;
                        break;

                    case GlobalChartType.StackedBarBox:

                        if (chartType == ChartType.Stack_3D_AsBox)
                        {
                            _imageKey = "StackBox_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_StackBox;
                        }
                        else if (chartType == ChartType.Stack_3D_AsCylinder)
                        {
                            _imageKey = "StackCylinder_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_StackCylinder;
                        }
                        else if (chartType == ChartType.Stack_3D_AsCone)
                        {
                            _imageKey = "StackCone_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_StackCone;
                        }
                        else if (chartType == ChartType.Stack_3D_AsFrustumCone)
                        {
                            _imageKey = "StackConeFrustum_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_StackConeFrustum;
                        }
                        else if (chartType == ChartType.Stack_3D_AsPyramid)
                        {
                            _imageKey = "StackPyramid_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_StackPyramid;
                        }
                        else if (chartType == ChartType.Stack_3D_AsFrustumPyramid)
                        {
                            _imageKey = "StackPyramidFrustum_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_StackPyramidFrustum;
                        }

                        break;

                    // Count_Multi is given an icon and text here, but the Counts group lists only
                    // Count_2D under PupilsCount, so the Count_Multi branch is not reached when
                    // the groups are built.
                    case GlobalChartType.PupilsCount:

                        if (chartType == ChartType.Count_2D)
                        {
                            _imageKey = "Count2D_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_Count2D;
                        }
                        else if (chartType == ChartType.Count_Multi)
                        {
                            _imageKey = "MultiCount_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_MultiCount;
                        }

                        break;

                    case GlobalChartType.PupilsCount1:

                        if (chartType == ChartType.Count_25D)
                        {
                            _imageKey = "Count25D_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_Count25D;
                        }
                        else if (chartType == ChartType.Count_Multi_25D)
                        {
                            _imageKey = "MultiCount25D_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_MultiCount25D;
                        }

                        break;

                    // PupilsCount2 ignores the ChartType and yields the 3D count icon and text for
                    // any pairing.
                    case GlobalChartType.PupilsCount2:
                        _imageKey = "Count3D_16.png";
                        _image = chartImages.Images[_imageKey];
                        _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_Count3D;
                        break;

                    case GlobalChartType.LineLinear:
                        _imageKey = "Line_16.png";
                        _image = chartImages.Images[_imageKey];
                        _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_Line;
                        break;

                    case GlobalChartType.LineArea:
                        _imageKey = "LineWithArea_16.png";
                        _image = chartImages.Images[_imageKey];
                        _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_LineWithArea;
                        break;

                    // The four star shapes share this global type, so each needs its own ChartType
                    // branch to get a distinct icon.
                    case GlobalChartType.Star:

                        if (chartType == ChartType.Star_Bars)
                        {
                            _imageKey = "StarBars_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_StarBar;
                        }
                        else if (chartType == ChartType.Star_Ties)
                        {
                            _imageKey = "StarTies_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_StarTie;
                        }
                        else if (chartType == ChartType.Star_New)
                        {
                            _imageKey = "Star_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_Star;
                        }
                        else if (chartType == ChartType.Star_Areas)
                        {
                            _imageKey = "StarAreas_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_StarArea;
                        }

                        break;

                    // AreaColors covers the area shapes of the Other group and the three scaled
                    // shapes of the ScaledSymbol group. Nine ChartType branches pick among them,
                    // and any other ChartType gets no icon.
                    case GlobalChartType.AreaColors:

                        if (chartType == ChartType.Area_NStripedTriangle)
                        {
                            _imageKey = "AreaStripedTriangle_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_AreaStripedTriangle;
                        }
                        else if (chartType == ChartType.Area_NPartitionedTriangle)
                        {
                            _imageKey = "AreaPartitionedTriangle_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_AreaPartitionedTriangle;
                        }
                        else if (chartType == ChartType.Area_NPartitionedQuadrangle)
                        {
                            _imageKey = "AreaPartitionedSquare_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_AreaPartitionedSquare;
                        }
                        else if (chartType == ChartType.Area_NConcentricCircles)
                        {
                            _imageKey = "AreaConcentricCircles_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_AreaConcentricCircles;
                        }
                        else if (chartType == ChartType.Area_NPartitionedTriangleDiffusion)
                        {
                            _imageKey = "TriangleDiffusion2D_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_Klaiber2D;
                        }
                        else if (chartType == ChartType.Area_NPartitionedTriangleDiffusion3D)
                        {
                            _imageKey = "TriangleDiffusion3D_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_Klaiber3D;
                        }
                        else if (chartType == ChartType.ScaledSymbol)
                        {
                            _imageKey = "ScaledSymbol_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_ScaledSymbol;
                        }
                        else if (chartType == ChartType.ScaledSphere)
                        {
                            _imageKey = "ScaledSphere_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_ScaledSphere;
                        }
                        else if (chartType == ChartType.ScaledCube)
                        {
                            _imageKey = "ScaledCube_16.png";
                            _image = chartImages.Images[_imageKey];
                            _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_ScaledCube;
                        }

                        break;

                    // Combined ignores the ChartType, so the Pie_Half_2D placeholder in the Other
                    // group still receives the combined icon and text.
                    case GlobalChartType.Combined:
                        _imageKey = "Combined_16.png";
                        _image = chartImages.Images[_imageKey];
                        _text = SymeLor.GeoMarketing.Gui.GuiStrings.ChartName_Combined;
                        break;
                }
            }

            public GlobalChartType GlobalChartType
            {
                get { return _globalChartType; }
            }
            public ChartType ChartType
            {
                get { return _chartType; }
            }
            public String Text
            {
                get { return _text; }
            }
            public Image Image
            {
                get { return _image; }
            }
            /// <summary>
            /// The dialog receives this key, not the Image. ShowDataSeriesParamsDialog passes the
            /// keys together with ilTypes, the list they were looked up in.
            /// </summary>
            public String ImageKey
            {
                get { return _imageKey; }
            }
            public Int32 GroupIndex
            {
                get { return _groupIndex; }
            }
            /// <summary>
            /// findChartType's standard search returns this value as the cmbType position, and
            /// ShowDataSeriesParamsDialog uses it to index the group's array.
            /// </summary>
            public Int32 ChartIndex
            {
                get { return _chartIndex; }
            }

            private GlobalChartType _globalChartType;
            private ChartType _chartType;
            private Image _image;
            private String _imageKey;
            private String _text = "";
            private Int32 _groupIndex = -1;
            /// <summary>
            /// These -1 defaults are overwritten by the constructor for every instance, so they
            /// never stay on a built entry.
            /// </summary>
            private Int32 _chartIndex = -1;
        }

        /// <summary>
        /// InitializeImageLists runs before the GuiManager check, so icons exist even when no
        /// GuiManager instance is present. The resize handler and combo setup run only when one
        /// exists.
        /// </summary>
        public ChartTypeSelectorControl()
        {
            InitializeComponent();

            InitializeImageLists();

            // With no GuiManager instance, the combos are left as InitializeComponent made them
            // and no handlers are attached. Choosing a group then never fills the type combo.
            if (SymeLor.GeoMarketing.Gui.GuiManager.Instance == null) return;

            // The resize handler is attached only when a GuiManager instance exists. It is not
            // called here, so the code layout takes effect at the first size change.
            SizeChanged += new EventHandler(handle_ChartTypeSelectorControl_SizeChanged);

            initTypeCombos();
        }

        ///////////////////////////////////////////////////////////////////////
        // Specific container types
        ///////////////////////////////////////////////////////////////////////

        public void InitContainerSpecific(ChartControl.ChartContainerType containerType)
        {
            // This must be called before SelectedChart, findChartType or
            // ShowDataSeriesParamsDialog is used. Those index cmbGroup.Items through the
            // _groupIndex fields, which stay -1 until set here. The groups must be added in the
            // same order as their index values, because the indexes double as combo positions.
            cmbGroup.Items.Clear();

            // Atlas has ten groups, including ScaledSymbols. Document has nine: there is no
            // ScaledSymbol group, and Other moves from 9 to 8. For Document,
            // _groupIndexScaledSymbols keeps its earlier value.
            if (containerType == ChartControl.ChartContainerType.Atlas)
            {
                // Positions 0 to 9 follow the order of the Add calls below. For a container type
                // other than Atlas and Document, neither branch runs: cmbGroup stays empty after
                // the Clear and every index field keeps its previous value.
                _groupIndexPies = 0;
                _groupIndexRings = 1;
                _groupIndexBars = 2;
                _groupIndexSegments = 3;
                _groupIndexStacks = 4;
                _groupIndexStars = 5;
                _groupIndexCounts = 6;
                _groupIndexLines = 7;
                _groupIndexScaledSymbols = 8;
                _groupIndexOther = 9;

                // Each ChartGroup receives ilGroups for its own icon and ilTypes for the icons of
                // its entries. It also receives the container type, which only the Other group
                // reads.
                cmbGroup.Items.Add(new ChartGroup(SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Pies, _groupIndexPies, ilGroups, ilTypes, containerType));
                cmbGroup.Items.Add(new ChartGroup(SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Rings, _groupIndexRings, ilGroups, ilTypes, containerType));
                cmbGroup.Items.Add(new ChartGroup(SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Bars, _groupIndexBars, ilGroups, ilTypes, containerType));
                cmbGroup.Items.Add(new ChartGroup(SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Segments, _groupIndexSegments, ilGroups, ilTypes, containerType));
                cmbGroup.Items.Add(new ChartGroup(SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Stacks, _groupIndexStacks, ilGroups, ilTypes, containerType));
                cmbGroup.Items.Add(new ChartGroup(SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Stars, _groupIndexStars, ilGroups, ilTypes, containerType));
                cmbGroup.Items.Add(new ChartGroup(SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Counts, _groupIndexCounts, ilGroups, ilTypes, containerType));
                cmbGroup.Items.Add(new ChartGroup(SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Lines, _groupIndexLines, ilGroups, ilTypes, containerType));
                cmbGroup.Items.Add(new ChartGroup(SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_ScaledSymbol, _groupIndexScaledSymbols, ilGroups, ilTypes, containerType));
                cmbGroup.Items.Add(new ChartGroup(SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Other, _groupIndexOther, ilGroups, ilTypes, containerType));
            }
            else if (containerType == ChartControl.ChartContainerType.Document)
            {
                _groupIndexPies = 0;
                _groupIndexRings = 1;
                _groupIndexBars = 2;
                _groupIndexSegments = 3;
                _groupIndexStacks = 4;
                _groupIndexStars = 5;
                _groupIndexCounts = 6;
                _groupIndexLines = 7;
                _groupIndexOther = 8;

                // containerType is passed on here as well, so the Other group builds its
                // five-entry variant without the diffusion triangles.
                cmbGroup.Items.Add(new ChartGroup(SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Pies, _groupIndexPies, ilGroups, ilTypes, containerType));
                cmbGroup.Items.Add(new ChartGroup(SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Rings, _groupIndexRings, ilGroups, ilTypes, containerType));
                cmbGroup.Items.Add(new ChartGroup(SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Bars, _groupIndexBars, ilGroups, ilTypes, containerType));
                cmbGroup.Items.Add(new ChartGroup(SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Segments, _groupIndexSegments, ilGroups, ilTypes, containerType));
                cmbGroup.Items.Add(new ChartGroup(SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Stacks, _groupIndexStacks, ilGroups, ilTypes, containerType));
                cmbGroup.Items.Add(new ChartGroup(SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Stars, _groupIndexStars, ilGroups, ilTypes, containerType));
                cmbGroup.Items.Add(new ChartGroup(SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Counts, _groupIndexCounts, ilGroups, ilTypes, containerType));
                cmbGroup.Items.Add(new ChartGroup(SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Lines, _groupIndexLines, ilGroups, ilTypes, containerType));
                // Other is the last group added, at position 8. That matches _groupIndexOther,
                // which findChartType's Combined branch uses to index cmbGroup directly.
                cmbGroup.Items.Add(new ChartGroup(SymeLor.GeoMarketing.Gui.GuiStrings.ChartGroupName_Other, _groupIndexOther, ilGroups, ilTypes, containerType));
            }

            // Starting with no group selected leaves cmbType empty, so SelectedChart returns the
            // invalid identifier until a group is chosen.
            cmbGroup.SelectedIndex = -1;
        }

        ///////////////////////////////////////////////////////////////////////
        // Properties
        ///////////////////////////////////////////////////////////////////////

        public ApiChartIdentifier SelectedChart
        {
            get
            {
                // When no type is selected, the getter returns an invalid identifier instead of
                // throwing.
                if (cmbType.SelectedItem == null) return ApiChartIdentifier.CreateInvalid();

                // updateChartTypeCombo clears cmbType before it adds ChartGroupType entries, so
                // after any group change this cast holds.
                GlobalChartType globalType = ((ChartGroupType)cmbType.SelectedItem).GlobalChartType;
                ChartType chartType = ((ChartGroupType)cmbType.SelectedItem).ChartType;
                // Worked case: bars slot 8 yields (LinearBarBox3D, Bar_3D_AsBox), while bars slot
                // 1 yields (LinearBarBox, Bar_3D_AsBox). The two share a ChartType, so a caller
                // must compare the GlobalType as well.
                return new ApiChartIdentifier(globalType, chartType);
            }
            set
            {
                // This suppresses ChartTypeChanged while the selection is set from code. Changing
                // the group refills cmbType and selects its first entry, which would otherwise
                // raise the event for an intermediate type. The flag is not restored if
                // setChartType throws.
                _throwChartTypeChangedEventAllowed = false;

                // setChartType may change both combos. Their SelectedIndexChanged handlers run
                // synchronously from those assignments, so selectedChartChanged sees the flag
                // false and raises nothing.
                setChartType(value);

                // After the flag is set back, later user changes raise the event again. No event
                // is raised for the selection made here, so the caller already knows the value it
                // assigned.
                _throwChartTypeChangedEventAllowed = true;
            }
        }

        /// <summary>
        /// Shows a modal dialog listing availableTypes with their icons and text, preselecting
        /// initialType. It returns the chosen type and the line-area colour. If nothing is
        /// selected, it returns Cancel with Pie_2D and a new RgBrush, whatever button was pressed.
        /// </summary>
        public DsParamsResult ShowDataSeriesParamsDialog(GlobalChartType globalType, ChartType[] availableTypes, ChartType initialType, RgBrush lineAreaColor)
        {

            // These -1 starting values serve only as declarations. findChartType resets both
            // outputs to -1 on every call before it searches.
            Int32 groupIndex = -1;
            Int32 chartIndex = -1;
            Int32 initialIndex = -1;
            // Schleife für Auflistung der möglichen Chart-Typen
            String[] texts = new String[availableTypes.Length];
            String[] imageKeys = new String[availableTypes.Length];
            // Each element becomes one dialog row at the same position, so
            // frmDSParams.SelectedIndex later maps straight back into availableTypes. With an
            // empty array, both lists are empty and initialIndex stays -1.
            for (Int32 i = 0; i < availableTypes.Length; i++)
            {
                // For most global types, all availableTypes are looked up under the caller's
                // globalType.
                GlobalChartType gct = globalType;

                // These five global types stand for mixed entries. Their findChartType branches
                // match on the global type alone and would give the same entry for every element.
                // Resolving each element's own global type gives each entry its own text and icon.
                if (globalType == GlobalChartType.Combined
                    || globalType == GlobalChartType.GaugeMirroredHalfPie
                    || globalType == GlobalChartType.GaugeMirroredHalfPieLying
                    || globalType == GlobalChartType.GaugeMirroredHalfPieStanding
                    || globalType == GlobalChartType.LinearBarBox3D)
                {
                    // The resolved value replaces gct for this element only. The next element
                    // starts again from the caller's globalType.
                    gct = ChartPresentationDescription15.GetGlobalChartType(availableTypes[i]);
                }

                // The lookup's result is not checked. If a type is not found, groupIndex stays -1,
                // and indexing cmbGroup.Items with it throws.
                findChartType(gct, availableTypes[i], out groupIndex, out chartIndex);
                ChartGroup g = (ChartGroup)cmbGroup.Items[groupIndex];
                // chartIndex is the slot within the group's array, which is also the entry's
                // position in cmbType. This indexes the array directly, whether or not that group
                // is selected in the combo.
                ChartGroupType t = g.ChartGroupTypes[chartIndex];
                texts[i] = t.Text;
                imageKeys[i] = t.ImageKey;

                // If initialType occurs more than once, the last occurrence is the one
                // preselected. If it is absent, initialIndex stays -1.
                if (availableTypes[i] == initialType)
                {
                    initialIndex = i;
                }
            }

            // Dialog erstellen und anzeigen
            frmDataSerieParams frmDSParams = new frmDataSerieParams();
            // The keys refer to ilTypes, the same list that ChartGroupType looked them up in, so
            // every key gathered above names an image in the list passed here.
            frmDSParams.Init(texts, imageKeys, ilTypes, initialIndex);

            // The colour control is shown for line-area charts and for the two diffusion triangle
            // types. For every other type, the passed colour is not given to the dialog.
            if (globalType == GlobalChartType.LineArea || initialType == ChartType.Area_NPartitionedTriangleDiffusion || initialType == ChartType.Area_NPartitionedTriangleDiffusion3D)
            {
                frmDSParams.SetExtControlVisibility(frmDataSerieParams.ExtControlVisibility.LineAreaColor);

                // Only this branch hands the incoming colour to the dialog. In the other branch,
                // the LineAreaColor read afterwards is whatever the dialog holds without it, and
                // that is the value the result carries.
                frmDSParams.LineAreaColor = lineAreaColor;
            }
            else
            {
                frmDSParams.SetExtControlVisibility(frmDataSerieParams.ExtControlVisibility.None);
            }


            // Every modal dialog is wrapped in this Before/After pair. AfterShowModalDialog is not
            // reached if ShowDialog throws.
            GuiManager.Instance.BeforeShowModalDialog();
            // Passing MainForm makes it the owner, so the dialog is modal to the main window.
            DialogResult result = frmDSParams.ShowDialog(GuiManager.Instance.MainForm);
            GuiManager.Instance.AfterShowModalDialog();

            if (frmDSParams.SelectedIndex == -1)
            {
                // The dialog is disposed on both return paths, each after its values have been
                // read. A form shown with ShowDialog is not disposed when it closes.
                frmDSParams.Dispose();
                return new DsParamsResult(DialogResult.Cancel, ChartType.Pie_2D, new RgBrush());
            }

            // The result keeps the dialog's own DialogResult, so a selection together with Cancel
            // is returned as Cancel with that type.
            DsParamsResult dsResult = new DsParamsResult(result, availableTypes[frmDSParams.SelectedIndex], frmDSParams.LineAreaColor);
            frmDSParams.Dispose();
            return dsResult;
        }

        /// <summary>
        /// True only when the selected group index equals _groupIndexPies. Before
        /// InitContainerSpecific both are -1, so with nothing selected this is true.
        /// </summary>
        public Boolean PiesSelected
        {
            get
            {
                // In both container layouts Pies is position 0, so after InitContainerSpecific
                // this is true exactly when the first group is selected.
                return cmbGroup.SelectedIndex == _groupIndexPies;
            }
        }

        ///////////////////////////////////////////////////////////////////////
        // Methods
        ///////////////////////////////////////////////////////////////////////

        private void InitializeImageLists()
        {
            // Group images

            ilGroups.Images.Clear();
            // The keys added here are the ones the ChartGroup constructor looks up. Clearing first
            // discards the designer's image stream. Several keys intentionally share one resource:
            // the mirrored half pies reuse the half-pie icons, and Bars3D reuses BarsBox.
            ilGroups.Images.Add("Pie2D_16.png", ChartResources.ChartGroup_Pie_16);
            ilGroups.Images.Add("Ring2D_16.png", ChartResources.ChartGroup_Ring_16);
            ilGroups.Images.Add("Bars.png", ChartResources.ChartGroup_Bars_16);
            ilGroups.Images.Add("Segments.png", ChartResources.ChartGroup_Segments_16);
            ilGroups.Images.Add("Stacks.png", ChartResources.ChartGroup_Stacks_16);
            ilGroups.Images.Add("Stars.png", ChartResources.ChartGroup_Stars_16);
            ilGroups.Images.Add("Counts.png", ChartResources.ChartGroup_Counts_16);
            ilGroups.Images.Add("Lines.png", ChartResources.ChartGroup_Lines_16);
            ilGroups.Images.Add("ScaledSymbol.png", ChartResources.ChartGroup_ScaledSymbol_16);
            ilGroups.Images.Add("Other.png", ChartResources.ChartGroup_Other_16);

            // Chart images

            ilTypes.Images.Clear();
            // The code here looks up images only by key, so the order of these Add calls does not
            // matter to it. Clearing first keeps a second call from adding duplicate keys.
            ilTypes.Images.Add("Pie2D_16.png", ChartResources.ChartType_Pie_16);
            ilTypes.Images.Add("PieStanding_16.png", ChartResources.ChartType_PieStanding_16);
            ilTypes.Images.Add("PieLying_16.png", ChartResources.ChartType_PieLying_16);
            ilTypes.Images.Add("HalfPie2D_16.png", ChartResources.ChartType_HalfPie_16);
            ilTypes.Images.Add("HalfPieLying_16.png", ChartResources.ChartType_HalfPieLying_16);
            ilTypes.Images.Add("HalfPieStanding_16.png", ChartResources.ChartType_HalfPieStanding_16);
            ilTypes.Images.Add("Ring2D_16.png", ChartResources.ChartType_Ring_16); 
            ilTypes.Images.Add("RingLying_16.png", ChartResources.ChartType_RingLying_16);
            ilTypes.Images.Add("RingStanding_16.png", ChartResources.ChartType_RingStanding_16);
            ilTypes.Images.Add("HalfRing2D_16.png", ChartResources.ChartType_HalfRing_16);
            ilTypes.Images.Add("HalfRingLying_16.png", ChartResources.ChartType_HalfRingLying_16);
            ilTypes.Images.Add("HalfRingStanding_16.png", ChartResources.ChartType_HalfRingStanding_16);
            ilTypes.Images.Add("MirroredHalfPies2D_16.png", ChartResources.ChartType_HalfPie_16);            
            ilTypes.Images.Add("MirroredHalfPiesLying_16.png", ChartResources.ChartType_HalfPieLying_16);
            ilTypes.Images.Add("MirroredHalfPiesStanding_16.png", ChartResources.ChartType_HalfPieStanding_16);
            ilTypes.Images.Add("Bars2D_16.png", ChartResources.ChartType_Bars_16);
            ilTypes.Images.Add("BarsBox_16.png", ChartResources.ChartType_BarsBox_16);
            ilTypes.Images.Add("BarsCylinder_16.png", ChartResources.ChartType_BarsCylinder_16);
            ilTypes.Images.Add("BarsCone_16.png", ChartResources.ChartType_BarsCone_16);
            ilTypes.Images.Add("BarsConeFrustum_16.png", ChartResources.ChartType_BarsConeFrustum_16);
            ilTypes.Images.Add("BarsPyramid_16.png", ChartResources.ChartType_BarsPyramid_16);
            ilTypes.Images.Add("BarsPyramidFrustum_16.png", ChartResources.ChartType_BarsPyramidFrustum_16);
            ilTypes.Images.Add("Bars3D_16.png", ChartResources.ChartType_BarsBox_16);
            ilTypes.Images.Add("BarsSymbol_16.png", ChartResources.ChartType_BarsSymbol_16);
            ilTypes.Images.Add("HalfSegments2D_16.png", ChartResources.ChartType_HalfSegments_16);
            ilTypes.Images.Add("HalfSegmentsLying_16.png", ChartResources.ChartType_HalfSegmentsLying_16);
            ilTypes.Images.Add("HalfSegmentsStanding_16.png", ChartResources.ChartType_HalfSegmentsStanding_16);
            ilTypes.Images.Add("SegmentsLying_16.png", ChartResources.ChartType_SegmentsLying_16);
            ilTypes.Images.Add("SegmentsStanding_16.png", ChartResources.ChartType_SegmentsStanding_16);
            ilTypes.Images.Add("Segments2D_16.png", ChartResources.ChartType_Segments_16);
            ilTypes.Images.Add("Stack2D_16.png", ChartResources.ChartType_Stacks_16);
            ilTypes.Images.Add("StackBox_16.png", ChartResources.ChartType_StackBox_16);
            ilTypes.Images.Add("StackCylinder_16.png", ChartResources.ChartType_StackCylinder_16);
            ilTypes.Images.Add("StackCone_16.png", ChartResources.ChartType_StackCone_16);
            ilTypes.Images.Add("StackConeFrustum_16.png", ChartResources.ChartType_StackConeFrustum_16);
            ilTypes.Images.Add("StackPyramid_16.png", ChartResources.ChartType_StackPyramid_16);
            ilTypes.Images.Add("StackPyramidFrustum_16.png", ChartResources.ChartType_StackPyramidFrustum_16);
            ilTypes.Images.Add("Star_16.png", ChartResources.ChartType_Star_16);
            ilTypes.Images.Add("StarAreas_16.png", ChartResources.ChartType_StarAreas_16);
            ilTypes.Images.Add("StarBars_16.png", ChartResources.ChartType_StarBars_16);
            ilTypes.Images.Add("StarTies_16.png", ChartResources.ChartType_StarTies_16);
            ilTypes.Images.Add("Count2D_16.png", ChartResources.ChartType_Counts_16);
            ilTypes.Images.Add("Count3D_16.png", ChartResources.ChartType_Count3D_16);
            ilTypes.Images.Add("Count25D_16.png", ChartResources.ChartType_Count25D_16);
            ilTypes.Images.Add("MultiCount_16.png", ChartResources.ChartType_MultiCount_16);
            ilTypes.Images.Add("MultiCount25D_16.png", ChartResources.ChartType_MultiCount25D_16);
            ilTypes.Images.Add("AreaConcentricCircles_16.png", ChartResources.ChartType_AreaConcentricCircles_16);
            ilTypes.Images.Add("AreaPartitionedSquare_16.png", ChartResources.ChartType_AreaPartitionedSquare_16);
            ilTypes.Images.Add("AreaPartitionedTriangle_16.png", ChartResources.ChartType_AreaPartitionedTriangle_16);
            ilTypes.Images.Add("AreaStripedTriangle_16.png", ChartResources.ChartType_StripedTriangle_16);
            ilTypes.Images.Add("Line_16.png", ChartResources.ChartType_Lines_16);
            ilTypes.Images.Add("LineWithArea_16.png", ChartResources.ChartType_LinesWithAreas_16);
            ilTypes.Images.Add("Combined_16.png", ChartResources.ChartType_Combined_16);
            // These two keys are used only by the diffusion triangle entries, which appear in the
            // Atlas variant of the Other group.
            ilTypes.Images.Add("TriangleDiffusion2D_16.png", ChartResources.ChartType_Klaiber_16);
            ilTypes.Images.Add("TriangleDiffusion3D_16.png", ChartResources.ChartType_Klaiber3D_16);
            ilTypes.Images.Add("ScaledCube_16.png", ChartResources.ChartType_ScaledCube_16);
            ilTypes.Images.Add("ScaledSphere_16.png", ChartResources.ChartType_ScaledSphere16);
            ilTypes.Images.Add("ScaledSymbol_16.png", ChartResources.ChartType_ScaledSymbol_16);
        }

        /// <summary>
        /// These settings override the designer values. ItemHeight is 25 rather than 20, and both
        /// combos become DropDownList, so only listed entries can be chosen.
        /// </summary>
        private void initTypeCombos()
        {
            // cmbGroup
            cmbGroup.DrawMode = DrawMode.OwnerDrawFixed;
            cmbGroup.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbGroup.IntegralHeight = false;
            // In OwnerDrawFixed mode every row has this height. The draw handlers centre their
            // icons vertically inside it.
            cmbGroup.ItemHeight = 25;
            // Twelve is more than the ten Atlas groups and the longest type list of nine bars or
            // pies, so every list fits in the drop-down.
            cmbGroup.MaxDropDownItems = 12;
            cmbGroup.DrawItem += new DrawItemEventHandler(this.handle_cmbGroup_DrawItem);
            // Changing the group refills the type combo and selects its first entry. That
            // selection raises cmbType's SelectedIndexChanged and therefore ChartTypeChanged,
            // unless it is suppressed.
            cmbGroup.SelectedIndexChanged += new EventHandler(this.handle_cmbGroup_SelectedIndexChanged);

            // cmbType
            cmbType.DrawMode = DrawMode.OwnerDrawFixed;
            cmbType.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbType.IntegralHeight = false;
            cmbType.ItemHeight = 25;
            cmbType.MaxDropDownItems = 12;
            cmbType.DrawItem += new DrawItemEventHandler(this.handle_cmbType_DrawItem);
            // This handler only forwards to selectedChartChanged, so the event flag is checked at
            // one place for both user and code changes.
            cmbType.SelectedIndexChanged += new EventHandler(this.handle_cmbType_SelectedIndexChanged);
        }

        /// <summary>
        /// The group is selected first. That refills cmbType, and only afterwards can the chart
        /// index be applied to the new list. If the chart is not found, both selections are left as
        /// they were.
        /// </summary>
        private void setChartType(ApiChartIdentifier apiCId)
        {
            Int32 groupIndex = -1;
            Int32 chartIndex = -1;

            // The boolean result is not read. The range checks below do its job, since a failed
            // search leaves both indexes at -1 and both checks then skip.
            findChartType(apiCId.GlobalType, apiCId.ChartType, out groupIndex, out chartIndex);

            // A ComboBox raises SelectedIndexChanged only when the index actually changes, so
            // choosing the group that is already current leaves cmbType as it is instead of
            // resetting it to entry 0.
            if (groupIndex >= 0 && groupIndex < cmbGroup.Items.Count) cmbGroup.SelectedIndex = groupIndex;
            // When the group changes, cmbType already holds entry 0 from the refill, so the target
            // type is a second selection change.
            if (chartIndex >= 0 && chartIndex < cmbType.Items.Count) cmbType.SelectedIndex = chartIndex;
        }

        /// <summary>
        /// Returns the cmbGroup position and the cmbType position of the entry for this pair, or
        /// -1/-1 and false. Requires cmbGroup to be filled by InitContainerSpecific.
        /// </summary>
        private Boolean findChartType(GlobalChartType globalType, ChartType chartType, out Int32 groupIndex, out Int32 chartIndex)
        {
            groupIndex = -1;
            chartIndex = -1;
            // Every path returns through ret, so a search that finds nothing reports false
            // together with -1/-1.
            bool ret = false;

            // Sonderregeln bzw. Zusammenfassungen
            if (globalType == GlobalChartType.Combined)
            {
                ret = false;
                // _groupIndexOther is used directly as an index. Before InitContainerSpecific it
                // is -1 and the indexer throws, and for a Document container it is 8, the position
                // where Other was added.
                ChartGroupType[] chartTypes = ((ChartGroup)cmbGroup.Items[_groupIndexOther]).ChartGroupTypes;

                // The loop does not break, so if several entries were Combined the last slot would
                // be returned. The Other group holds one such entry.
                for (Int32 c = 0; c < chartTypes.Length; c++)
                {
                    if (chartTypes[c].GlobalChartType == GlobalChartType.Combined)
                    {
                        chartIndex = c;
                        groupIndex = _groupIndexOther;
                        ret = true;
                    }
                }

                // The chartType argument is not compared on this path, so any ChartType paired
                // with Combined maps to the same entry.
                return ret;
            }

            // The mirrored half pies and LinearBarBox3D are matched by global type alone within
            // their fixed group, because their ChartType values repeat those of other entries.
            if (globalType == GlobalChartType.GaugeMirroredHalfPie)
            {
                ret = false;
                // Worked case: GaugeMirroredHalfPie returns _groupIndexPies and slot 6, whatever
                // chartType is passed.
                ChartGroupType[] chartTypes = ((ChartGroup)cmbGroup.Items[_groupIndexPies]).ChartGroupTypes;

                for (Int32 c = 0; c < chartTypes.Length; c++)
                {
                    if (chartTypes[c].GlobalChartType == GlobalChartType.GaugeMirroredHalfPie)
                    {
                        chartIndex = c;
                        groupIndex = _groupIndexPies;
                        ret = true;
                    }
                }
                return ret;
            }

            if (globalType == GlobalChartType.GaugeMirroredHalfPieStanding)
            {
                ret = false;
                // GaugeMirroredHalfPieStanding resolves to pies slot 8 in the same way, again
                // without looking at chartType.
                ChartGroupType[] chartTypes = ((ChartGroup)cmbGroup.Items[_groupIndexPies]).ChartGroupTypes;

                for (Int32 c = 0; c < chartTypes.Length; c++)
                {
                    if (chartTypes[c].GlobalChartType == GlobalChartType.GaugeMirroredHalfPieStanding)
                    {
                        chartIndex = c;
                        groupIndex = _groupIndexPies;
                        ret = true;
                    }
                }
                return ret;
            }

            if (globalType == GlobalChartType.GaugeMirroredHalfPieLying)
            {
                ret = false;
                // GaugeMirroredHalfPieLying resolves to pies slot 7. The order of these checks
                // does not matter, because each global type is tested exactly once.
                ChartGroupType[] chartTypes = ((ChartGroup)cmbGroup.Items[_groupIndexPies]).ChartGroupTypes;

                for (Int32 c = 0; c < chartTypes.Length; c++)
                {
                    if (chartTypes[c].GlobalChartType == GlobalChartType.GaugeMirroredHalfPieLying)
                    {
                        chartIndex = c;
                        groupIndex = _groupIndexPies;
                        ret = true;
                    }
                }
                return ret;
            }

            if (globalType == GlobalChartType.LinearBarBox3D)
            {
                ret = false;
                // LinearBarBox3D resolves to bars slot 8 for any chartType, which keeps it apart
                // from (LinearBarBox, Bar_3D_AsBox) at slot 1.
                ChartGroupType[] chartTypes = ((ChartGroup)cmbGroup.Items[_groupIndexBars]).ChartGroupTypes;

                for (Int32 c = 0; c < chartTypes.Length; c++)
                {
                    if (chartTypes[c].GlobalChartType == GlobalChartType.LinearBarBox3D)
                    {
                        chartIndex = c;
                        groupIndex = _groupIndexBars;
                        ret = true;
                    }
                }
                return ret;
            }

            // Standardprüfung
            ret = false;
            // The standard search matches both values and returns the first hit in group order.
            // The result is the entry's stored indexes, not the loop counters, so those stored
            // indexes must equal the combo positions.
            for (Int32 i = 0; i < cmbGroup.Items.Count; i++)
            {
                ChartGroupType[] chartTypes = ((ChartGroup)cmbGroup.Items[i]).ChartGroupTypes;

                for (Int32 j = 0; j < chartTypes.Length; j++)
                {
                    // Worked case: (LinearBarBox, Bar_3D_AsCone) matches nothing in groups 0 and
                    // 1, then matches bars slot 5 and returns 2 and 5. (AreaColors, ScaledSphere)
                    // matches slot 1 of the ScaledSymbol group, which is position 8 in Atlas.
                    if (globalType == chartTypes[j].GlobalChartType && chartTypes[j].ChartType == chartType)
                    { 
                        groupIndex = chartTypes[j].GroupIndex;
                        chartIndex = chartTypes[j].ChartIndex;
                        ret = true;
                        // This break leaves only the inner loop, and the ret check below ends the
                        // outer one.
                        break;
                    }
                }

                if (ret)
                    break;
            }

            return ret;
        }

        private void selectedChartChanged()
        {
            // Both conditions must hold. The SelectedChart setter clears the flag, and with no
            // subscriber attached there is nothing to call.
            if (_throwChartTypeChangedEventAllowed && ChartTypeChanged != null) 
                ChartTypeChanged(this, null);
        }
        
        /// <summary>
        /// Clearing the items resets the selection. An empty or unselected group leaves cmbType
        /// empty, and SelectedChart then reports invalid.
        /// </summary>
        private void updateChartTypeCombo()
        {
            // cmbType
            cmbType.Items.Clear();

            if (cmbGroup.SelectedItem == null)
                return;

            ChartGroupType[] chartTypes = ((ChartGroup)cmbGroup.SelectedItem).ChartGroupTypes;

            for (Int32 i = 0; i < chartTypes.Length; i++) cmbType.Items.Add(chartTypes[i]);

            if (cmbType.Items.Count > 0) cmbType.SelectedIndex = 0;
        }

        private void handle_cmbGroup_DrawItem(object sender, DrawItemEventArgs e)
        {
            // DrawBackground paints the highlight colour for a selected row, which is why the text
            // colour below switches to HighlightText in that state.
            e.DrawBackground();
            e.DrawFocusRectangle();

            // Background and focus are drawn even for index -1, so the empty edit area is still
            // painted.
            if (e.Index == -1) return;
          
            // e.Index is a position in cmbGroup.Items, and that combo only receives ChartGroup
            // objects from InitContainerSpecific, so the cast is direct.
            Image img = ((ChartGroup)cmbGroup.Items[e.Index]).Image;
            String text = ((ChartGroup)cmbGroup.Items[e.Index]).Text;

            Single groupTypeSize = img.Height;
            // This centres the icon vertically. With the 25-pixel item height and a 16-pixel icon,
            // (25-16)/2 = 4.5 rounds up to 5, so the icon starts 5 pixels in from the left and the
            // top.
            Single groupTypeSpace = (Single)Math.Max(0, Math.Ceiling((e.Bounds.Height - groupTypeSize) / 2.0f));

            SizeF size = e.Graphics.MeasureString(text, e.Font);
            Boolean selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
            // The text is drawn 2 points larger than the combo's font. It is measured with the
            // unenlarged font, though, so the vertical centring uses the smaller height.
            Font font = new Font(e.Font.FontFamily, e.Font.SizeInPoints + 2);
            Color color = (selected) ? SystemColors.HighlightText : ForeColor;
            // The image is drawn with both its width and its height set to its own height, so a
            // non-square icon would be scaled to a square.
            e.Graphics.DrawImage(img, e.Bounds.Left + groupTypeSpace, e.Bounds.Top + groupTypeSpace, groupTypeSize, groupTypeSize);
            // Text starts after the icon plus 2.5 times the margin. With a 16-pixel icon and a
            // 5-pixel margin, that is 16 + 12.5 = 28.5 pixels from the left edge.
            using (SolidBrush brush = new SolidBrush(color))
                e.Graphics.DrawString(text, font, brush, e.Bounds.Left + groupTypeSize + 2.5f * groupTypeSpace, (e.Bounds.Top + e.Bounds.Bottom) / 2 - size.Height / 2 - 1);
            // The enlarged font is created for each draw call and disposed here after the text is
            // drawn.
            font.Dispose();
        }

        private void handle_cmbType_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            e.DrawFocusRectangle();

            if (e.Index == -1) return;

            // The item's Image comes from the ilTypes lookup in ChartGroupType, so an entry built
            // without a matching branch has no image to draw here.
            Image img = ((ChartGroupType)cmbType.Items[e.Index]).Image;

            String text = ((ChartGroupType)cmbType.Items[e.Index]).Text;

            Single chartTypeSize = img.Height;
            // This is the same centring as in the group combo: a 25-pixel row and a 16-pixel icon
            // give a 5-pixel margin.
            Single chartTypeSpace = (Single)Math.Max(0, Math.Ceiling((e.Bounds.Height - chartTypeSize) / 2.0f));

            SizeF size = e.Graphics.MeasureString(text, e.Font);
            Boolean selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
            // This uses the same 2-point enlargement as the group combo, with the text still
            // measured in the unenlarged font.
            Font font = new Font(e.Font.FontFamily, e.Font.SizeInPoints + 2);
            Color color = (selected) ? SystemColors.HighlightText : ForeColor;
            // Worked case: with the 5-pixel margin, the icon occupies x 5 to 21 and the text
            // starts at 16 + 12.5 = 28.5 pixels from the left edge of the row.
            e.Graphics.DrawImage(img, e.Bounds.Left + chartTypeSpace, e.Bounds.Top + chartTypeSpace, chartTypeSize, chartTypeSize);
            using (SolidBrush brush = new SolidBrush(color))
                e.Graphics.DrawString(text, font, brush, e.Bounds.Left + chartTypeSize + 2.5f * chartTypeSpace, (e.Bounds.Top + e.Bounds.Bottom) / 2 - size.Height / 2 - 1);
            // The font is released after each row is drawn, so one font object exists per draw
            // call.
            font.Dispose();
        }

        private void handle_cmbGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Every group change passes through here, whether the user made it or setChartType
            // did, so cmbType always matches the selected group.
            updateChartTypeCombo();
        }

        private void handle_cmbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // User and code selections both arrive here. The flag checked in selectedChartChanged
            // is what tells them apart.
            selectedChartChanged();
        }

        /// <summary>
        /// The layout is set in code: the group combo spans the full width at the top, and the type
        /// combo fills the space right of panel1, 3 pixels below the group combo.
        /// </summary>
        private void handle_ChartTypeSelectorControl_SizeChanged(object sender, EventArgs e)
        {
            // Only positions and widths are set, and the combos keep their own heights, so this
            // runs on every resize without changing the row layout.
            cmbGroup.Location = new Point(0, 0);
            cmbGroup.Size = new Size(Width, cmbGroup.Height);

            // cmbType's left edge follows panel1.Right plus 2. With the designer's panel at x 0
            // and 30 pixels wide, that puts cmbType at x 32.
            cmbType.Location = new Point(panel1.Right + 2, cmbGroup.Bottom + 3);
            // Worked case: with Width 200 and panel1.Right 30, cmbType is 200 - 30 - 2 = 168
            // pixels wide, starts at x 32 and ends at 32 + 168 = 200, flush with the right edge.
            cmbType.Size = new Size(Width - panel1.Right - 2, cmbType.Height);
        }

        ///////////////////////////////////////////////////////////////////////
        // Variables
        ///////////////////////////////////////////////////////////////////////

        Int32 _groupIndexPies = -1;
        /// <summary>
        /// Each index field must equal the position at which InitContainerSpecific added that
        /// group, because findChartType uses them to reach a group in cmbGroup.Items directly.
        /// </summary>
        Int32 _groupIndexRings = -1;
        Int32 _groupIndexBars = -1;
        Int32 _groupIndexSegments = -1;
        Int32 _groupIndexStacks = -1;
        Int32 _groupIndexStars = -1;
        Int32 _groupIndexCounts = -1;
        Int32 _groupIndexLines = -1;
        /// <summary>
        /// This is set only in the Atlas branch. Scaled-symbol pairs are found by the scan in the
        /// standard search rather than through this field.
        /// </summary>
        Int32 _groupIndexScaledSymbols = -1;
        Int32 _groupIndexOther = -1;

        /// <summary>
        /// Checked by selectedChartChanged. It is false only while SelectedChart is being set.
        /// </summary>
        Boolean _throwChartTypeChangedEventAllowed = true;
    }
}
