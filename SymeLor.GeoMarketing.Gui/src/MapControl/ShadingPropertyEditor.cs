/*
 * A property-grid editor for a ShadingProperty. It paints the icon of the layer's active
 * presentation in the grid cell and, when edited, offers a drop-down list of the presentation
 * kinds that the layer type and the enabled features allow. EditValue caches the map control and
 * layer from the edited value, builds a ListView whose icons come from the map control's image
 * list, fills it through InitListView and shows it through the editor service. On a single
 * selection, the MouseUp handler closes the drop-down, turns the item's icon index into a fixed
 * position with GetFullListPosition, and ListViewItemChanged raises a presentation-change request
 * on the map control. Three tables must agree for each layer type: the order of items in
 * InitListView, the order arrays and the case numbers.
 */
using System;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms.Design;

namespace SymeLor.GeoMarketing.Gui.MapControl
{
    /// <summary>
    /// Represents an editor for editing layer presentations
    /// </summary>
    class ShadingPropertyEditor : UITypeEditor
    {

        #region Member
        /// <summary>
        /// Service to display any forms in uiEditors
        /// </summary>
        private IWindowsFormsEditorService _edSvc = null;

        /// <summary>
        /// PropertyList
        /// </summary>
        private ListView _listView = null;

        /// <summary>
        /// The MapControl
        /// </summary>
        private MapControl _MapControl = null;

        /// <summary>
        /// The MapLayer
        /// </summary>
        private MapLayer _MapLayer = null;

        #endregion

        #region Methods

        #region Construction

        /// <summary>
        /// Default constructor
        /// </summary>
        public ShadingPropertyEditor()
            : base()
        { 
        }

        #endregion

        /// <summary>
        /// Indicates that the image of the layer presentation is painted
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            // Returning true unconditionally makes the property grid call PaintValue for every
            // cell showing this property, whatever the context.
            return true;
        }

        /// <summary>
        /// Create the image for a layer presentation and paints it
        /// </summary>
        /// <param name="e"></param>
        public override void PaintValue(PaintValueEventArgs e)
        {
            Image img = null;
            // e.Value must be a ShadingProperty; any other type throws InvalidCastException. The
            // icon is chosen from the layer's active presentation, not from fields cached by
            // EditValue, because painting can happen without any edit having started.
            ShadingProperty property = (ShadingProperty)e.Value;
            Presentation presentation = property.MapLayer.Presentations.ActivePresentation;

            // Only an Individual presentation carries a Transparent flag, so every other
            // presentation type asks for the non-transparent icon variant.
            bool bUseTransparent = false;
            if (presentation.Type == LayerPresentationType.Individual)
            {
                bUseTransparent = ((IndividualPresentation)presentation).Transparent;
            }

            // The map control supplies the icon for the presentation type and transparency. If it
            // returns null, nothing is drawn and the cell stays empty.
            img = property.MapControl.GetImage(
                    property.MapLayer.Presentations.ActivePresentation.Type,
                     bUseTransparent);

            if (img != null)
            {
                Rectangle rect;
                // Both dimensions must be strictly larger than the image. An image exactly as wide
                // or as tall as the cell goes to the scaled branch below. In this branch,
                // DrawImage with a rectangle scales the image to the full cell bounds.
                if ((e.Bounds.Width > img.Width && e.Bounds.Height > img.Height))
                {
                    e.Graphics.DrawImage(img, e.Bounds);
                }
                else
                {
                    // Builds a rectangle that keeps the image's width-to-height ratio, sizes it by
                    // one side of the cell and centres it.
                    rect = new Rectangle();
                    // The cast to Single before dividing avoids integer division: a 20x16 image
                    // gives 1.25 rather than 1.
                    Single fRationImg = ((Single)img.Width) / img.Height;
                    // A cell narrower than it is tall is fitted by width, otherwise by height. For
                    // a 32x16 image (ratio 2.0) in a 16x20 cell, the width becomes 16 and the
                    // height becomes round(16 / 2.0) = 8.
                    if (e.Bounds.Width < e.Bounds.Height)
                    {
                        rect.Width = e.Bounds.Width;
                        rect.Height = (int) Math.Round(rect.Width / fRationImg);
                    }
                    else
                    {
                        rect.Height = e.Bounds.Height;
                        // Math.Round rounds midpoints to even. For a 16x32 image (ratio 0.5) in a
                        // 20x13 cell, the height is 13 and the width is round(6.5) = 6.
                        rect.Width = (int) Math.Round(rect.Height * fRationImg);
                    }
                    // Centres the rectangle with integer halving. For the 16x8 rectangle in a cell
                    // at (0,0) sized 16x20, x = 8 - 8 = 0 and y = 10 - 4 = 6.
                    rect.Location = new Point((e.Bounds.Left + e.Bounds.Right) / 2 - rect.Width / 2, (e.Bounds.Top + e.Bounds.Bottom) / 2 - rect.Height / 2);
                    e.Graphics.DrawImage(img, rect);
                }
            }
        }

        /// <summary>
        /// Opens an editor dialog.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="provider"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without a context, an instance or a provider, no list is shown and the incoming
            // value is returned unchanged.
            if (context != null && context.Instance != null && provider != null)
            {
                // The service is kept in a field so that the MouseUp handler can close the
                // drop-down it opens here. Without the service, the edit also returns the value
                // unchanged.
                _edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (_edSvc != null)
                {
                    // The value must be a non-null ShadingProperty: a wrong type throws
                    // InvalidCastException, and null fails on the next line.
                    ShadingProperty p = (ShadingProperty)value;
                    // Both fields must be set before InitListView, which reads the layer type, and
                    // before any MouseUp, where ListViewItemChanged uses both to raise the
                    // request.
                    this._MapControl = p.MapControl;
                    this._MapLayer = p.MapLayer;
                    // A new list is built for every edit and disposed once the drop-down closes,
                    // so no items carry over between edits.
                    _listView = new ListView();
                    // With hover selection, the item under the pointer becomes selected as the
                    // mouse moves, so on release the MouseUp handler finds that item in
                    // SelectedItems.
                    _listView.HoverSelection = true;
                    // The single unnamed column holds the item texts; the Resize handler reads
                    // Columns[0], so this column must exist before the list is sized.
                    _listView.Columns.Add(new ColumnHeader());
                    //smallimagelist is equal with imagelist in mapproperty presentation
                    _listView.SmallImageList = p.MapControl.PresentationImageList;
                    _listView.View = System.Windows.Forms.View.Details;
                    // With the header hidden, the drop-down looks like a plain list of icons and
                    // names.
                    _listView.HeaderStyle = ColumnHeaderStyle.None;
                    // The MouseUp handler commits the choice; the Resize handler keeps the column
                    // as wide as the list.
                    _listView.MouseUp += new MouseEventHandler(_listView_MouseUp);
                    _listView.Resize += new EventHandler(_listView_Resize);
                    // Filled after the image list and cached fields are set, because the items
                    // refer to icons by index and depend on the layer type.
                    InitListView();

                    _listView.BorderStyle = BorderStyle.None;
                    // DropDownControl does not return until the drop-down is closed, either by
                    // CloseDropDown in the MouseUp handler or by the user leaving the drop-down.
                    _edSvc.DropDownControl(_listView);
                    _listView.Dispose();
                    // A completed edit returns null rather than a new value; the chosen
                    // presentation takes effect only through the change request that
                    // ListViewItemChanged raises on the map control.
                    value = null;
                }
            }
            return value;
        }

        /// <summary>
        /// Get the edit style to define drop down style for the propertyEditor
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Uses the same context checks as EditValue, so the grid offers the drop-down arrow
            // only when EditValue would actually show the list.
            if (context != null && context.Instance != null)
            {
                return UITypeEditorEditStyle.DropDown;
            }
            // For UITypeEditor the base result is None, so no edit button is offered.
            return base.GetEditStyle(context);
        }

        /// <summary>
        /// If a list item got selected in the list the presentation will be changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _listView_MouseUp(object sender, MouseEventArgs e)
        {
            // Releasing the mouse when nothing is selected, or when more than one item is
            // selected, does nothing and leaves the drop-down open.
            if (_listView.SelectedItems.Count == 1)
            {
                // The field is only assigned inside EditValue, hence the null check before
                // closing.
                if (_edSvc != null)
                {
                    _edSvc.CloseDropDown();
                }

                // The index passed on is the item's position in the list with every feature enabled,
                // found from the item's icon, so disabled entries do not shift it.
                ListViewItemChanged(GetFullListPosition(_listView.SelectedItems[0].ImageIndex));
            }

        }

        /// <summary>
        /// define the width of the column when resized
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _listView_Resize(object sender, EventArgs e)
        {
            // Keeps the only column exactly as wide as the list's client area, so the item texts
            // use the whole width of the drop-down.
            _listView.Columns[0].Width = _listView.ClientSize.Width;
        }

        /// <summary>
        /// Maps an item's icon index to its position in the list with all features enabled
        /// </summary>
        private int GetFullListPosition(int imageIndex)
        {
            // Each array lists, for one layer type, the icon indices in exactly the order
            // InitListView adds them when every feature is supported. An icon's position in that
            // array is the case number used by ListViewItemChanged. For example, on a Point layer
            // without ValueBasedRenderer and PictogramRenderer, the Simple entry (icon 2) sits at
            // list position 2, but IndexOf gives 4, which selects SimplePresentation rather than
            // Value.
            int[] order;
            switch (_MapLayer.Layer.Type)
            {
                case LayerType.Point:
                    // There are 24 Point entries (positions 0–23), matching cases 0–23 in
                    // ListViewItemChanged.
                    order = new int[] { 0, 1, 3, 21, 2, 6, 7, 8, 24, 11, 12, 19, 4, 9, 10, 13, 14, 5, 20, 15, 16, 17, 18, 22 };
                    break;
                case LayerType.Path:
                    // There are 16 Path entries (positions 0–15), matching cases 0–15.
                    order = new int[] { 1, 3, 21, 2, 6, 7, 8, 24, 11, 12, 4, 20, 15, 16, 17, 18 };
                    break;
                case LayerType.Polygon:
                    // There are 21 Polygon entries (positions 0–20), matching cases 0–20.
                    order = new int[] { 1, 3, 21, 6, 8, 24, 11, 12, 4, 9, 10, 13, 14, 15, 16, 17, 18, 22, 20, 23, 25 };
                    break;
                default:
                    // Reference layers and any other type return 0. The Reference branch of
                    // ListViewItemChanged ignores the index, and other types match no case.
                    return 0;
            }
            // An icon index missing from the table gives -1, which matches no case, so no change
            // request is raised.
            return Array.IndexOf(order, imageIndex);
        }

        /// <summary>
        /// build the list of possible presentation for the listview depends on 
        /// the layer type
        /// </summary>
        private void InitListView()
        {

            // Items are added in a fixed order for each layer type, and an entry whose feature is
            // unsupported is left out, so the entries after it move up one place. Feature support
            // is queried on every call. A layer type outside the four cases below gets an empty
            // list.
            switch (_MapLayer.Layer.Type)
            {
                   
                // Point lists start with the Transparent (icon 0) and Individual (icon 1) entries,
                // which are always added. Only Point lists offer Dot Density (icon 19) and Prism
                // (icon 5).
                case LayerType.Point:
                    _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Transparent"), 0);
                    _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Individual"), 1);
                    if (FeatureManager.SupportsFeature("ValueBasedRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Characteristics"), 3);
                    }

                    

                    if (FeatureManager.SupportsFeature("PictogramRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Pictogram"), 21);
                    }

                    if (FeatureManager.SupportsFeature("CategoryRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Simple"), 2);
                    }
                    if (FeatureManager.SupportsFeature("SymbolCategoryRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Symbol"), 6);
                    }
                    if (FeatureManager.SupportsFeature("PortfolioRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Portfolio"), 7);
                    }
                    if (FeatureManager.SupportsFeature("SymbolPortfolioRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_SymbolPortfolio"), 8);
                    }
                    if (FeatureManager.SupportsFeature("Symbol3DPortfolioRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Symbol3DPortfolio"), 24);
                    }
                    if (FeatureManager.SupportsFeature("AbcRenderer"))
                    {
                        // AbcRenderer gates two entries, Abc and AbcLimited;
                        // LocationDistanceRenderer, RadialRenderer, RubiniRenderer and
                        // StarRenderer likewise each add a pair of entries below.
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Abc"), 11);
                    }
                    if (FeatureManager.SupportsFeature("AbcRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_AbcLimited"), 12);
                    }
                    if (FeatureManager.SupportsFeature("DotDensityRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_DotDensity"), 19);
                    }
                    if (FeatureManager.SupportsFeature("ChartRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Charts"), 4);
                    }
                    if (FeatureManager.SupportsFeature("LocationDistanceRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_DistanceToNextLocation"), 9);
                    }
                    if (FeatureManager.SupportsFeature("LocationDistanceRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_DistanceToMatchedLocation"), 10);
                    }
                    if (FeatureManager.SupportsFeature("RadialRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Radial"), 13);
                    }
                    if (FeatureManager.SupportsFeature("RadialRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_MatchedRadial"), 14);
                    }
                    if (FeatureManager.SupportsFeature("PrismRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Prism"), 5);
                    }
                    if (FeatureManager.SupportsFeature("GridRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Grid"), 20);
                    }
                    if (FeatureManager.SupportsFeature("RubiniRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_RubiniDistances"), 15);
                    }
                    if (FeatureManager.SupportsFeature("RubiniRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_RubiniCharacteristics"), 16);
                    }
                    if (FeatureManager.SupportsFeature("StarRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_StarDistances"), 17);
                    }
                    if (FeatureManager.SupportsFeature("StarRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_StarCharacteristics"), 18);
                    }
                    if (FeatureManager.SupportsFeature("FlowRenderer"))
                    {
                        // The flow entry for point layers uses icon 22, as the polygon list does
                        // for the same entry.
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Stream"), 22);
                        
                    }
                    
                    break;
                
                // Path lists have no Transparent, location-distance, radial, dot-density, prism or
                // flow entries, and Grid (icon 20) comes right after Charts.
                case LayerType.Path:
                    // Individual is always added, with no feature check, so a Path list never
                    // starts empty.
                    _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Individual"), 1);
                    if (FeatureManager.SupportsFeature("ValueBasedRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Characteristics"), 3);
                    }
                    
                    if (FeatureManager.SupportsFeature("PictogramRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Pictogram"), 21);
                    }

                    if (FeatureManager.SupportsFeature("CategoryRenderer")) 
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Simple"), 2);
                    }
                    
                    if (FeatureManager.SupportsFeature("SymbolCategoryRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Symbol"), 6);
                    }
                    
                    if (FeatureManager.SupportsFeature("PortfolioRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Portfolio"), 7);
                    }
                    
                    if (FeatureManager.SupportsFeature("SymbolPortfolioRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_SymbolPortfolio"), 8);
                    }
                    
                    if (FeatureManager.SupportsFeature("Symbol3DPortfolioRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Symbol3DPortfolio"), 24);
                    }
                    
                    if (FeatureManager.SupportsFeature("AbcRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Abc"), 11);
                    }
                    
                    if (FeatureManager.SupportsFeature("AbcRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_AbcLimited"), 12);
                    }
                    
                    if (FeatureManager.SupportsFeature("ChartRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Charts"), 4);
                    }
                    
                    
                    
                    
                    if (FeatureManager.SupportsFeature("GridRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Grid"), 20);
                    }

                    if (FeatureManager.SupportsFeature("RubiniRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_RubiniDistances"), 15);
                    }
                    if (FeatureManager.SupportsFeature("RubiniRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_RubiniCharacteristics"), 16);
                    }
                    if (FeatureManager.SupportsFeature("StarRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_StarDistances"), 17);
                    }
                    if (FeatureManager.SupportsFeature("StarRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_StarCharacteristics"), 18);
                    }

                    break;


                // Polygon lists leave out Simple (icon 2) and Portfolio (icon 7), place Grid after
                // the flow entry, and are the only lists that offer Delaunay (icon 23) and Cluster
                // (icon 25).
                case LayerType.Polygon:
                    // As on Path, Individual is always added first, without any feature check.
                    _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Individual"), 1);
                    if (FeatureManager.SupportsFeature("ValueBasedRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Characteristics"), 3);
                    }

                    if (FeatureManager.SupportsFeature("PictogramRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Pictogram"), 21);
                    }

                    if (FeatureManager.SupportsFeature("SymbolCategoryRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Symbol"), 6);
                    }
                    
                    if (FeatureManager.SupportsFeature("SymbolPortfolioRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_SymbolPortfolio"), 8);
                    }
                    
                    if (FeatureManager.SupportsFeature("Symbol3DPortfolioRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Symbol3DPortfolio"), 24);
                    }
                    
                    if (FeatureManager.SupportsFeature("AbcRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Abc"), 11);
                    }

                    if (FeatureManager.SupportsFeature("AbcRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_AbcLimited"), 12);
                    }

                    if (FeatureManager.SupportsFeature("ChartRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Charts"), 4);
                    }

                    if (FeatureManager.SupportsFeature("LocationDistanceRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_DistanceToNextLocation"), 9);
                    }
                    if (FeatureManager.SupportsFeature("LocationDistanceRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_DistanceToMatchedLocation"), 10);
                    }
                    if (FeatureManager.SupportsFeature("RadialRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Radial"), 13);
                    }
                    if (FeatureManager.SupportsFeature("RadialRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_MatchedRadial"), 14);
                    }
                    if (FeatureManager.SupportsFeature("RubiniRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_RubiniDistances"), 15);
                    }
                    if (FeatureManager.SupportsFeature("RubiniRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_RubiniCharacteristics"), 16);
                    }
                    if (FeatureManager.SupportsFeature("StarRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_StarDistances"), 17);
                    }
                    if (FeatureManager.SupportsFeature("StarRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_StarCharacteristics"), 18);
                    }
                    if (FeatureManager.SupportsFeature("FlowRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Stream"), 22);
                    }
                    if (FeatureManager.SupportsFeature("GridRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Grid"), 20);
                    }
                    if (FeatureManager.SupportsFeature("DelaunayRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Delaunay"), 23);
                    }
                    if (FeatureManager.SupportsFeature("ClusterRenderer"))
                    {
                        _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Cluster"),25);
                    }

                    break;
                case LayerType.Reference:
                    // Reference layers offer only the Individual entry, with no feature check.
                    _listView.Items.Add(GuiManager.StringTable.Get("str_Presentation_Individual"), 1);
                    break;


            }
        }

        /// <summary>
        /// Sets the selected presentation
        /// </summary>
        /// <param name="index"></param>
        private void ListViewItemChanged(int index)
        {
            // The index is the full-list position from GetFullListPosition, and each layer type
            // has its own numbering, so the same number means different presentations. For
            // example, 2 is Value on Point but Pictogram on Path and Polygon. The entry texts do
            // not always match the presentation type names: Characteristics maps to Value,
            // Portfolio to ValuePortfolio, Simple to SimplePresentation and Stream to Flow.
            switch (_MapLayer.Layer.Type)
            {
                case LayerType.Point :
                    switch (index)
                    {
                        case 0:
                            // Only the Point Transparent entry (position 0, icon 0) passes true as
                            // the last argument. Every other request, including the plain
                            // Individual entry at position 1, passes false.
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Individual,true);
                            break;
                        case 1:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Individual,false);
                            break;
                        case 2:
                            // Position 2 is the Characteristics entry (icon 3).
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Value, false);
                            break;
                        case 3:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Pictogram, false);
                            break;
                        case 4:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.SimplePresentation, false);
                            break;
                        case 5:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Symbol, false);
                            break;
                        case 6:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.ValuePortfolio, false);
                            break;
                        case 7:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.SymbolPortfolio, false);
                            break;
                        case 8:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Symbol3DPortfolio, false);
                            break;
                        case 9:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Abc, false);
                            break;
                        case 10:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.AbcLimited, false);
                            break;
                        case 11:
                            // Position 11 is Dot Density (icon 19), which follows AbcLimited in
                            // the Point order.
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.DotDensity, false);
                            break;
                        case 12:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Charts, false);
                            break;
                        case 13:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.LocationDistance, false);
                            break;
                        case 14:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.MatchedLocationDistance, false);
                            break;
                        case 15:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Radial, false);
                            break;
                        case 16:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.MatchedRadial, false);
                            break;
                        case 17:
                            // Position 17 is Prism (icon 5), placed between MatchedRadial and Grid
                            // in the Point order.
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Prism, false);
                            break;
                        case 18:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Grid, false);
                            break;
                        case 19:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.RubiniDistances, false);
                            break;
                        case 20:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.RubiniCharacteristics, false);
                            break;
                        case 21:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.StarDistances, false);
                            break;
                        case 22:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.StarCharacteristics, false);
                            break;
                        case 23:
                            // Position 23 is the Stream entry (icon 22), the last in the Point
                            // order.
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Flow, false);
                            break;

                    }
                    break;
                case LayerType.Path :
                     // Positions 0–15 follow the Path order array; Grid is at 11, directly after
                     // Charts.
                     switch (index)
                    {
                        case 0:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Individual, false);
                            break;
                         case 1 :
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Value, false);
                            break;
                        case 2:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Pictogram, false);
                            break;
                        case 3:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.SimplePresentation, false);
                            break;
                        case 4:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Symbol, false);
                            break;
                        case 5:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.ValuePortfolio, false);
                            break;
                        case 6:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.SymbolPortfolio, false);
                            break;
                        case 7:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Symbol3DPortfolio, false);
                            break;
                        case 8 :
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Abc, false);
                            break;
                        case 9:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.AbcLimited, false);
                            break;
                        case 10 :
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Charts, false);
                            break;
                         case 11 : 
                            // Grid (icon 20) follows Charts here, matching the order in which
                            // InitListView adds the Path entries.
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Grid, false);
                            break;
                         case 12 :
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.RubiniDistances, false);
                            break;
                        case 13:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.RubiniCharacteristics, false);
                            break;
                        case 14:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.StarDistances, false);
                            break;
                        case 15:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.StarCharacteristics, false);
                            break;


                        }
                    
                    break;
                case LayerType.Polygon :
                    // Positions 0–20 follow the Polygon order array; position 3 is Symbol because
                    // Polygon lists have no Simple entry.
                    switch (index)
                    {
                        case 0:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Individual, false);
                            break;
                         case 1 :
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Value, false);
                            break;
                        case 2:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Pictogram, false);
                            break;
                        case 3 :
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Symbol, false);
                            break;
                        
                        case 4:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.SymbolPortfolio, false);
                            break;
                        case 5:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Symbol3DPortfolio, false);
                            break;
                        case 6:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Abc, false);
                            break;
                        case 7 :
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.AbcLimited, false);
                            break;
                         case 8 :
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Charts, false);
                            break;
                        case 9 : 
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.LocationDistance, false);
                            break;
                        case 10 :
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.MatchedLocationDistance, false);
                            break;
                        case 11:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Radial, false);
                            break;
                        case 12:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.MatchedRadial, false);
                            break;
                        case 13:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.RubiniDistances, false);
                            break;
                        case 14:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.RubiniCharacteristics, false);
                            break;
                        case 15:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.StarDistances, false);
                            break;
                        case 16:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.StarCharacteristics, false);
                            break;
                        case 17:
                            // Flow (icon 22) comes before Grid (icon 20) in the Polygon order,
                            // unlike the Point order.
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Flow, false);
                            break;
                        case 18:
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Grid, false);
                            break;
                        case 19 :
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Delaunay, false);
                            break;
                        case 20 :
                            // Position 20 is Cluster (icon 25), the last Polygon entry.
                            _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Cluster, false);
                            break;
                          

                    }
                    break;
                
                    case LayerType.Reference:
                       
                       
                       // Reference layers have a single entry, so Individual is requested whatever
                       // the index; GetFullListPosition returns 0 for them anyway.
                       _MapControl.Raise_LayerPresentationChangeRequest(_MapLayer, LayerPresentationType.Individual, false);

                       break;
            }
        }

        #endregion
        
    }
}
