/*
 * Provides a settings panel with one outer tab named "Settings". The tab holds a panel that shows
 * either a message label or a nested tab control with seven pages: layout element, map, map layer,
 * and point, line, polygon and object layer element. UpdateControl and the private showSettings
 * methods decide which nested tabs are visible from the activated layout control, its active map
 * and the last selected element. The public Update_ methods first check that a change concerns the
 * activated layout or map, then forward it to the matching child settings control. ApplySettings,
 * UpdateDirtyState and HasAnyTextboxFocus forward to the settings control of the active nested tab
 * only. SizeChanged handlers refit each page's scrolling panel, and MergeTo and UnMerge move the
 * Settings tab into a host tab control and back.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ApiRes = SymeLor.GeoMarketing.Api;
using SharedRes = SymeLor.GeoMarketing.Shared;
using RgCtls = SymeLor.GeoMarketing.RegioControls;
using Ig = Infragistics.Win.UltraWinToolbars;
using Igtlbr = Infragistics.Win.UltraWinToolbars;

#endregion

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings
{
	/// <summary>
	/// At any moment pnlControlContainer holds only one child, either _lblInactive or
	/// utc_SettingsContainer, and setControlVisible swaps between them.
	/// </summary>
	internal class OtherSettingsControl : UserControl
	{
		#region Class members

		#region Fields

		private PresentationsControl_v13            _presentationsControl   ;

		/// <summary>
		/// Keys of the seven nested tabs. They must match the Key values given to the UltraTab
		/// objects in InitializeComponent, because every switch and Tabs[...] lookup in this class
		/// goes by these strings.
		/// </summary>
		private const string	TABKEY_LAYOUT_ELEMENT			= "LayoutElement"		;
		private const string	TABKEY_MAP						= "Map"					;
		private const string	TABKEY_MAPLAYER					= "MapLayer"			;
		private const string	TABKEY_POINTLAYER_ELEMENT		= "PointLayerElement"	;
		private const string	TABKEY_LINELAYER_ELEMENT		= "LineLayerElement"	;
		private const string	TABKEY_POLYGONLAYER_ELEMENT		= "PolygonLayerElement"	;
		private const string	TABKEY_OBJECTLAYER_ELEMENT		= "ObjectLayerElement"	;

		/// <summary>
		/// Created in code rather than by the designer and never placed on a tab page.
		/// setControlVisible swaps it into pnlControlContainer whenever there is nothing to edit,
		/// and updateControlSizes sizes it to fill that panel.
		/// </summary>
		private Label                               _lblInactive            = new Label();

		#endregion

		#endregion

		#region Construction and Destruction

		/// <summary>
		/// Builds only the designer layout: no event wiring, no localized captions and no initial
		/// label state. Without the SizeChanged handlers, resizing does not refit the pages.
		/// </summary>
		public OtherSettingsControl()
		{
			InitializeComponent	();
			if( GuiManager.Instance == null ) return;
		}

		/// <summary>
		/// Wires the handlers, sets captions and icons, enables scrolling on every page panel and
		/// finally shows the no-document message. If GuiManager.Instance is null it returns right
		/// after InitializeComponent and leaves the same unwired state as the parameterless
		/// constructor.
		/// </summary>
		public OtherSettingsControl(PresentationsControl_v13 presentationsControl)
		{
			InitializeComponent	();
			if( GuiManager.Instance == null ) return;

            _presentationsControl   = presentationsControl   ;
			// Switching the nested tab refreshes the dirty state of the newly active page through
			// UpdateDirtyState.
			utc_SettingsContainer.SelectedTabChanged    += new Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventHandler(handle_utc_SettingsContainer_SelectedTabChanged   );
			// A resize of the outer panel refits every level. The page-level handlers below refit
			// only their own container when the nested tab control resizes a page.
			pnlControlContainer.SizeChanged             += new EventHandler                                                      (handle_pnlControlContainer_SizeChanged            );
			utpc_LayoutElement.SizeChanged              += new EventHandler                                                      (handle_utpc_LayoutElement_SizeChanged             );
			utpc_Map.SizeChanged                        += new EventHandler                                                      (handle_utpc_Map_SizeChanged                       );
			utpc_MapLayer.SizeChanged                   += new EventHandler                                                      (handle_utpc_MapLayer_SizeChanged                  );
			utpc_PointLayerElement.SizeChanged          += new EventHandler                                                      (handle_utpc_PointLayerElement_SizeChanged         );
			utpc_LineLayerElement.SizeChanged           += new EventHandler                                                      (handle_utpc_LineLayerElement_SizeChanged          );
			utpc_PolygonLayerElement.SizeChanged        += new EventHandler                                                      (handle_utpc_PolygonLayerElement_SizeChanged       );
			utpc_ObjectLayerElement.SizeChanged         += new EventHandler                                                      (handle_utpc_ObjectLayerElement_SizeChanged        );

			// The outer Settings tab shows only the centred gearwheel icon, and its caption moves
			// into the tooltip, so the designer text is cleared here.
			ultraTabControl1                .Tabs["Settings"]       .Text                   = ""                                                 ;
			ultraTabControl1                .Tabs["Settings"]       .ToolTipText            = GuiManager.StringTable.Get("TT_PresentationTab_Settings"    );
			ultraTabControl1                .Tabs["Settings"]       .Appearance.Image       = IconResources.gearwheels_16                        ;
			ultraTabControl1                .Tabs["Settings"]       .Appearance.ImageHAlign = Infragistics.Win.HAlign.Center                     ;
			ultraTabControl1                .Tabs["Settings"]       .Appearance.ImageVAlign = Infragistics.Win.VAlign.Middle                     ;

			// Tab captions come from GuiTools and localized strings at run time and overwrite the
			// plain key text the designer assigns.
			utc_SettingsContainer.Tabs[TABKEY_MAP]           .Text                   = GuiTools.GetLabelOf(ApiRes.RgLayoutElementType.Map);
			utc_SettingsContainer.Tabs[TABKEY_MAP]           .Appearance.Image       = IconResources.earth_32;

			utc_SettingsContainer.Tabs[TABKEY_MAPLAYER]      .Text                   = GuiStrings.MapLayerSettings;
			utc_SettingsContainer.Tabs[TABKEY_MAPLAYER]      .Appearance.Image       = IconResources.layercontrol_16;

			utc_SettingsContainer.Tabs[TABKEY_POINTLAYER_ELEMENT]        .Text       = GuiStrings.PresentationDialog_TabHeader_SelectedPoint;
			utc_SettingsContainer.Tabs[TABKEY_POINTLAYER_ELEMENT]        .Appearance.Image       = IconResources.mouse_pointer_16;

			utc_SettingsContainer.Tabs[TABKEY_LINELAYER_ELEMENT]         .Text       = GuiStrings.PresentationDialog_TabHeader_SelectedLine;
			utc_SettingsContainer.Tabs[TABKEY_LINELAYER_ELEMENT]         .Appearance.Image       = IconResources.mouse_pointer_16;

			utc_SettingsContainer.Tabs[TABKEY_POLYGONLAYER_ELEMENT]      .Text       = GuiStrings.PresentationDialog_TabHeader_SelectedPolygon;
			utc_SettingsContainer.Tabs[TABKEY_POLYGONLAYER_ELEMENT]      .Appearance.Image       = IconResources.mouse_pointer_16;

			utc_SettingsContainer.Tabs[TABKEY_OBJECTLAYER_ELEMENT]       .Text       = GuiStrings.PresentationDialog_TabHeader_SelectedObject;
			utc_SettingsContainer.Tabs[TABKEY_OBJECTLAYER_ELEMENT]       .Appearance.Image       = IconResources.mouse_pointer_16;

			// The layout element tab gets a caption but, unlike the others, no image.
			utc_SettingsContainer.Tabs[TABKEY_LAYOUT_ELEMENT]            .Text       = GuiStrings.PresentationDialog_TabHeader_LayoutElement;

			_lblInactive.TextAlign              = ContentAlignment.MiddleCenter;

            // Setting AutoScrollMinSize to each settings control's MinimumSize makes the panel
            // scroll instead of squeezing the control once the page is smaller. For example, the
            // map settings control's designer minimum of 260 x 451 inside a page 257 pixels high
            // yields a vertical scroll bar.
            pnlLayoutElementSettingsContainer.AutoScroll        = true;
            pnlLayoutElementSettingsContainer.AutoScrollMinSize = layoutElementSettingsControl1.MinimumSize;
            pnlMapSettingsContainer.AutoScroll                  = true;
            pnlMapSettingsContainer.AutoScrollMinSize           = mapSettingsControl1.MinimumSize;
            pnlMapLayerSettingsContainer.AutoScroll             = true;
            pnlMapLayerSettingsContainer.AutoScrollMinSize      = mapLayerSettingsControl1.MinimumSize;
            pnlPointLayerElementSettingsContainer.AutoScroll        = true;
            pnlPointLayerElementSettingsContainer.AutoScrollMinSize = pointLayerElementSettingsControl1.MinimumSize;
            pnlLineLayerElementSettingsContainer.AutoScroll         = true;
            pnlLineLayerElementSettingsContainer.AutoScrollMinSize  = lineLayerElementSettingsControl1.MinimumSize;
            pnlPolygonLayerElementSettingsContainer.AutoScroll          = true;
            pnlPolygonLayerElementSettingsContainer.AutoScrollMinSize   = polygonLayerElementSettingsControl1.MinimumSize;
            pnlObjectLayerElementSettingsContainer.AutoScroll           = true;
            pnlObjectLayerElementSettingsContainer.AutoScrollMinSize    = objectLayerElementSettingsControl1.MinimumSize;
            // Starts in the no-document state, so the label rather than the tab control occupies
            // pnlControlContainer until UpdateControl runs.
            showSettings_NoActiveDocumentOrTable();
		}


		#endregion

		#region Public Members


		/// <summary>
		/// Rebuilds the visible tabs from the current state. Without an activated layout control it
		/// shows the no-document message. With an active map it shows the map-layer settings.
		/// Otherwise the last selected layout element picks between the Map tab, the layout element
		/// tab and the no-selection message. Any exception goes to
		/// GuiTools.HandleUnexpectedException instead of propagating to the caller.
		/// </summary>
		public void UpdateControl()
		{
            try
            {
                // The as cast also yields null when the activated control is of another type, and
                // that case is handled the same as having no document.
                RgCtls.LayoutControl     layoutControl          = GuiComponentAccessor.Instance.ActivatedLayoutControl      as RgCtls.LayoutControl;
                if(layoutControl == null) { showSettings_NoActiveDocumentOrTable(); return; }

                
                ApiRes.Map          map                 = layoutControl.ActiveMap;
                if(        map == null)
                {
					// This path is reached only when the layout control has no active map, so a
					// selected Map here is a map element on the page rather than a map being
					// edited.
					ApiRes.LayoutElement le=GuiTools.GetLastSelectedLayoutElement(layoutControl);
					if(le==null) showSettings_NoSelectionInDocument();
					else showSettings_DocumentElementSelected(le);
                }
                else                            { showSettings_MapIsActive(map); return; }
            }
            catch(Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}


		/// <summary>
		/// Acts only when the layer is the work layer of the activated map. Any other layer, a
		/// missing map or work layer, or null SelectedIndices returns with no change. Only the
		/// first selected index is forwarded, wrapped in a one-element array, and with nothing
		/// selected the array is {-1}. For example, SelectedIndices {7, 3, 12} gives {7}.
		/// </summary>
		public void Update_LayerSelectionChanged(ApiRes.Layer layer)
		{
			ApiRes.Map      activeMap       = GuiComponentAccessor.Instance.ActivatedMap                                                            ;
			if(     activeMap == null
              || activeMap.WorkLayer == null
              || !activeMap.WorkLayer.Layer.Equals(layer)
              )                             { return; }

			int[]   selIndices      = layer.SelectedIndices;
			if(     selIndices == null
              )                             { return; }

			int         selIdx      = selIndices.Length >= 1 ? selIndices[0] : -1   ;
            int[]       selIdxs     = new int[]{selIdx}                             ;

            // The matching settings control is re-initialised whether or not its tab is visible.
            // Layer types other than the four listed are ignored.
            if(     layer.Type == ApiRes.LayerType.Point
               )                            { pointLayerElementSettingsControl1.Init(activeMap.WorkLayer, selIdxs);   }
			else if(layer.Type == ApiRes.LayerType.Line
                   )                            { lineLayerElementSettingsControl1.Init(activeMap.WorkLayer, selIdxs);    }
			else if(layer.Type == ApiRes.LayerType.Polygon
                   )                            { polygonLayerElementSettingsControl1.Init(activeMap.WorkLayer, selIdxs); }
			else if(layer.Type == ApiRes.LayerType.Object
                   )                            { objectLayerElementSettingsControl1.Init(activeMap.WorkLayer, selIdxs);  }
		}


		/// <summary>
		/// Re-initialises the map layer page with the selected map elements, passing true to
		/// GetSelectedMapElements as showSettings_MapIsActive does.
		/// </summary>
		public void Update_MapControlSelectionChanged()
		{
			mapLayerSettingsControl1.Init(GuiComponentAccessor.Instance.GetSelectedMapElements(true));
		}


		/// <summary>
		/// Refreshes the display only when the change touches the active page of the activated
		/// layout control's layout. With an active map, the map settings control is refreshed.
		/// Otherwise the last selected element goes to the map or layout element control, and
		/// nothing happens when no element is selected. Unlike UpdateControl, it never changes
		/// which tabs are visible.
		/// </summary>
		public void Update_LayoutElementsChanged(ApiRes.Layout layout, int[] pageKeys)
		{
			RgCtls.LayoutControl    layoutControl       = GuiComponentAccessor.Instance.ActivatedLayoutControl as RgCtls.LayoutControl  ;
			if(layoutControl == null
               || layoutControl.ApiLayout == null
               || !layoutControl.ApiLayout.Equals(layout)
               || layoutControl.ActivePage == null
			   )						    { return; }

			bool    pageAffected    = false;
			// Linear scan for the active page's key. For example, active key 4 and pageKeys {2, 4}
			// set pageAffected on the second entry. An empty array leaves the flag false and the
			// method returns. pageKeys must be non-null.
			for(int iPagesIdx = 0; iPagesIdx < pageKeys.Length; iPagesIdx++)

			{ if(layoutControl.ActivePage.Key == pageKeys[iPagesIdx]) { pageAffected = true; break; }}
			if(!pageAffected						)	{ return; }

			if(layoutControl.ActiveMap == null)
            {
			    ApiRes.LayoutElement    layoutElement   = GuiTools.GetLastSelectedLayoutElement(layoutControl);

			    if(layoutElement != null)
			    {
				    if(layoutElement is ApiRes.Map) { mapSettingsControl1.DisplaySettingsChanged(layoutElement as ApiRes.Map); }
				    else                            { layoutElementSettingsControl1.DisplaySettingsChanged(layoutElement); }

			    }
            }
            else { mapSettingsControl1.DisplaySettingsChanged(layoutControl.ActiveMap); return; }
		}


			/// <summary>
			/// Does the same refresh as the overload above, but takes the affected page directly.
			/// The page must equal the active page and belong to the activated layout control's
			/// layout.
			/// </summary>
			public void Update_LayoutElementsChanged(ApiRes.Page page)
			{	
				RgCtls.LayoutControl	layoutControl		= GuiComponentAccessor.Instance.ActivatedLayoutControl as RgCtls.LayoutControl	;
				if(	    layoutControl == null
					||	layoutControl.ApiLayout == null
					||	!layoutControl.ApiLayout.Equals(page.Layout)
					||	layoutControl.ActivePage == null
					||	!layoutControl.ActivePage.Equals(page)
					)						{ return; }


				if(layoutControl.ActiveMap == null)
				{
					ApiRes.LayoutElement	layoutElement		= GuiTools.GetLastSelectedLayoutElement(layoutControl)			;

					if(layoutElement != null)
					{
						if(layoutElement is ApiRes.Map)		{ mapSettingsControl1.DisplaySettingsChanged(layoutElement as ApiRes.Map)	; }
						else								{ layoutElementSettingsControl1.DisplaySettingsChanged(layoutElement)		; }
					}
				}
					else	{ mapSettingsControl1.DisplaySettingsChanged(layoutControl.ActiveMap); return; }
			}

			/// <summary>
			/// Forwards to the map settings control when the map belongs to the activated layout
			/// control's layout. It does not check whether the map is the active map or the
			/// selected element.
			/// </summary>
			public void Update_MapChanged(ApiRes.Map map)
			{
				RgCtls.LayoutControl	layoutControl		= GuiComponentAccessor.Instance.ActivatedLayoutControl as RgCtls.LayoutControl	;
				if(	    layoutControl == null
					||	layoutControl.ApiLayout == null
					||	!layoutControl.ApiLayout.Equals(map.Layout) 
					)						{ return; }

				mapSettingsControl1.DisplaySettingsChanged(map);
			}


			/// <summary>
			/// Uses the same layout check as Update_MapChanged but refreshes the map layer settings
			/// control instead of the map settings control.
			/// </summary>
			public void Update_MapElementsChanged(ApiRes.Map map)
			{	
				RgCtls.LayoutControl	layoutControl		= GuiComponentAccessor.Instance.ActivatedLayoutControl as RgCtls.LayoutControl	;
				if(	    layoutControl == null
					||	layoutControl.ApiLayout == null
					||	!layoutControl.ApiLayout.Equals(map.Layout) 
					)						{ return; }

				mapLayerSettingsControl1.DisplaySettingsChanged(map);
			}


		/// <summary>
		/// Only the map layer settings control is told about renames. The element settings pages
		/// are not notified here.
		/// </summary>
		public void Update_LayerNameChanged(ApiRes.Layer layer)
		{
			mapLayerSettingsControl1.LayerNameChanged(layer);
		}


		/// <summary>
		/// Dispatches by layer type to the matching element settings control. Other types fall
		/// through the switch with no effect, and no work-layer check is made in this method.
		/// </summary>
		public void Update_LayerChanged(ApiRes.Layer layer)
		{
			switch(layer.Type)
			{
				case ApiRes.LayerType.Polygon:	{ polygonLayerElementSettingsControl1   .LayerChanged(layer);   break; }
				case ApiRes.LayerType.Line   :	{ lineLayerElementSettingsControl1      .LayerChanged(layer);   break; }
				case ApiRes.LayerType.Point  :	{ pointLayerElementSettingsControl1     .LayerChanged(layer);   break; }
				case ApiRes.LayerType.Object :	{ objectLayerElementSettingsControl1   .LayerChanged(layer);   break; }
			}
		}

		/// <summary>
		/// A content change is handled as a selection change, so the element pages are
		/// re-initialised with the current first selected index under the same work-layer check.
		/// </summary>
		public void Update_LayerContentChanged(ApiRes.Layer layer)
		{
			Update_LayerSelectionChanged(layer);
		}

		/// <summary>
		/// Only the settings control of the active nested tab applies its settings, so edits on
		/// other pages are not applied by this call. Does nothing while this control is disabled or
		/// no nested tab is active.
		/// </summary>
		public void ApplySettings()
		{
			if(    !Enabled
				||	utc_SettingsContainer.ActiveTab == null
				)									{ return; }

			string      tabKey      = utc_SettingsContainer.ActiveTab.Key;
			switch(tabKey)
			{
				case TABKEY_LAYOUT_ELEMENT			:   { layoutElementSettingsControl1.ApplySettings();	break; }
				case TABKEY_MAP						:   { mapSettingsControl1.ApplySettings();              break; }
				case TABKEY_MAPLAYER				:   { mapLayerSettingsControl1.ApplySettings();         break; }
				case TABKEY_POINTLAYER_ELEMENT		:   { pointLayerElementSettingsControl1.ApplySettings();break; }
				case TABKEY_LINELAYER_ELEMENT		:   { lineLayerElementSettingsControl1.ApplySettings(); break; }
				case TABKEY_POLYGONLAYER_ELEMENT	:   { polygonLayerElementSettingsControl1.ApplySettings();break; }
				case TABKEY_OBJECTLAYER_ELEMENT		:   { objectLayerElementSettingsControl1.ApplySettings(); break; }
			}
		}

		/// <summary>
		/// Returns false unless the outer Settings tab is both visible and selected. Otherwise it
		/// asks the active nested page's settings control, and an unknown key gives false.
		/// </summary>
		public bool HasAnyTextboxFocus()
		{
			if(!IsTabActive)			{ return false; }

			if(utc_SettingsContainer.ActiveTab == null) return false;

			switch(utc_SettingsContainer.ActiveTab.Key)
			{
				case TABKEY_LAYOUT_ELEMENT			:	{ return layoutElementSettingsControl1.HasAnyTextboxFocus();    }
				case TABKEY_MAP						:	{ return mapSettingsControl1.HasAnyTextboxFocus();              }
				case TABKEY_MAPLAYER				:	{ return mapLayerSettingsControl1.HasAnyTextboxFocus();         }
				case TABKEY_POINTLAYER_ELEMENT		:	{ return pointLayerElementSettingsControl1.HasAnyTextboxFocus();}
				case TABKEY_LINELAYER_ELEMENT		:	{ return lineLayerElementSettingsControl1.HasAnyTextboxFocus(); }
				case TABKEY_POLYGONLAYER_ELEMENT	:	{ return polygonLayerElementSettingsControl1.HasAnyTextboxFocus();}
				case TABKEY_OBJECTLAYER_ELEMENT		:	{ return objectLayerElementSettingsControl1.HasAnyTextboxFocus(); }
				default								:	{ return false;                                                 }
			}

		}

		/// <summary>
		/// Moves the Settings page control and its UltraTab from ultraTabControl1 into the given
		/// tab control, so the settings appear as a tab of the host. The page is removed from its
		/// current control collection before it is added to the new one.
		/// </summary>
		public void MergeTo(Infragistics.Win.UltraWinTabControl.UltraTabControl tabControl)
		{
			// BeginUpdate and EndUpdate bracket only ultraTabControl1, not the target control.
			ultraTabControl1.BeginUpdate();

			Infragistics.Win.UltraWinTabControl.UltraTab        tab     = ultraTabControl1.Tabs["Settings"];
			ultraTabControl1.Controls.Remove(utpcSettings);
			tabControl.Controls.Add(utpcSettings);

			// The tab keeps the key, icon and tooltip set in the constructor, so IsTabVisible and
			// IsTabActive still find it as "Settings" through utpcSettings.Tab.TabControl.
			tabControl.Tabs.Add(tab);
			ultraTabControl1.EndUpdate();
		}
		/// <summary>
		/// Reverses MergeTo. tabControl must still contain the Settings tab, because it is looked
		/// up there by key to move it back.
		/// </summary>
		public void UnMerge(Infragistics.Win.UltraWinTabControl.UltraTabControl tabControl)
		{
			ultraTabControl1.BeginUpdate();

			Infragistics.Win.UltraWinTabControl.UltraTab        tab     = tabControl.Tabs["Settings"];
			tabControl.Controls.Remove(utpcSettings);
			ultraTabControl1.Controls.Add(utpcSettings);

			ultraTabControl1.Tabs.Add(tab);
			ultraTabControl1.EndUpdate();
		}

		/// <summary>
		/// Goes through utpcSettings.Tab.TabControl rather than ultraTabControl1, so it works
		/// whether or not the page is merged into a host control. Any null link or a missing
		/// Settings key makes the getter return false and the setter do nothing.
		/// </summary>
		public bool IsTabVisible 
		{
			get 
			{	
				if(utpcSettings.Tab == null)
					return false;
			
				if(utpcSettings.Tab.TabControl == null)
					return false;
			
				if(utpcSettings.Tab.TabControl.Tabs.Exists("Settings") == false)
					return false;
				
				return utpcSettings.Tab.TabControl.Tabs["Settings"].Visible;
			}
		
		
			set 
			{ 
				if(utpcSettings.Tab == null)
					return;

				if(utpcSettings.Tab.TabControl == null)
					return;
			
				if(utpcSettings.Tab.TabControl.Tabs.Exists("Settings") == false)
					return;
			
				utpcSettings.Tab.TabControl.Tabs["Settings"].Visible = value;
			}
		}


		/// <summary>
		/// True only when the Settings tab is visible and selected in whichever tab control
		/// currently owns it.
		/// </summary>
		public bool IsTabActive
		{
			get
			{
				if(!IsTabVisible)	return false;

				return utpcSettings.Tab.TabControl.Tabs["Settings"].Selected;
			}
		}


		/// <summary>
		/// Selects a nested tab only if it is already visible and never makes a tab visible. Map
		/// and MapLayer select those tabs directly. Object picks by the activated map: with a work
		/// layer, the element tab of its type; with a map but no work layer, nothing; with no
		/// activated map, the layout element tab.
		/// </summary>
		public void ActivateTab(OtherSettingsTabPath tabPath)
		{
			if(tabPath == OtherSettingsTabPath.Map)
			{
				if(utc_SettingsContainer.Tabs[TABKEY_MAP].Visible)
				{
					// Active and Selected are set together here, as they are in the showSettings
					// methods.
					utc_SettingsContainer.Tabs[TABKEY_MAP].Active = true;
					utc_SettingsContainer.Tabs[TABKEY_MAP].Selected = true;
				}
			}
			else if(tabPath == OtherSettingsTabPath.MapLayer)
			{
				if(utc_SettingsContainer.Tabs[TABKEY_MAPLAYER].Visible)
				{
					utc_SettingsContainer.Tabs[TABKEY_MAPLAYER].Active = true;
					utc_SettingsContainer.Tabs[TABKEY_MAPLAYER].Selected = true;
				}
			}
			else if(tabPath == OtherSettingsTabPath.Object)
			{
				// Reads GuiComponentAccessor.Instance.ActivatedMap, as
				// Update_LayerSelectionChanged does, rather than the layout control's ActiveMap
				// used by UpdateControl.
				ApiRes.Map		map	= GuiComponentAccessor.Instance.ActivatedMap;

				if(	map != null)
				{
					if(map.WorkLayer == null)
					{
						return;
					}
					if(map.WorkLayer.Layer.Type == ApiRes.LayerType.Polygon)
					{
						if(utc_SettingsContainer.Tabs[TABKEY_POLYGONLAYER_ELEMENT].Visible)
						{
							utc_SettingsContainer.Tabs[TABKEY_POLYGONLAYER_ELEMENT].Active = true;
							utc_SettingsContainer.Tabs[TABKEY_POLYGONLAYER_ELEMENT].Selected = true;
						}
					}
					else if(map.WorkLayer.Layer.Type == ApiRes.LayerType.Point)
					{
						if(utc_SettingsContainer.Tabs[TABKEY_POINTLAYER_ELEMENT].Visible)
						{
							utc_SettingsContainer.Tabs[TABKEY_POINTLAYER_ELEMENT].Active = true;
							utc_SettingsContainer.Tabs[TABKEY_POINTLAYER_ELEMENT].Selected = true;
						}
					}
					else if(map.WorkLayer.Layer.Type == ApiRes.LayerType.Line)
					{
						if(utc_SettingsContainer.Tabs[TABKEY_LINELAYER_ELEMENT].Visible)
						{
							utc_SettingsContainer.Tabs[TABKEY_LINELAYER_ELEMENT].Active = true;
							utc_SettingsContainer.Tabs[TABKEY_LINELAYER_ELEMENT].Selected = true;
						}
					}
					else if(map.WorkLayer.Layer.Type == ApiRes.LayerType.Object)
					{
						if(utc_SettingsContainer.Tabs[TABKEY_OBJECTLAYER_ELEMENT].Visible)
						{
							utc_SettingsContainer.Tabs[TABKEY_OBJECTLAYER_ELEMENT].Active = true;
							utc_SettingsContainer.Tabs[TABKEY_OBJECTLAYER_ELEMENT].Selected = true;
						}
					}
				}
				else
				{
					if(utc_SettingsContainer.Tabs[TABKEY_LAYOUT_ELEMENT].Visible)
					{
						utc_SettingsContainer.Tabs[TABKEY_LAYOUT_ELEMENT].Active = true;
						utc_SettingsContainer.Tabs[TABKEY_LAYOUT_ELEMENT].Selected = true;
					}
				}
			}
		}



		/// <summary>
		/// Only the active nested page refreshes its dirty state. The SelectedTabChanged handler
		/// calls this method, so each switch refreshes the page now shown.
		/// </summary>
		public void UpdateDirtyState()
		{
			if(utc_SettingsContainer.ActiveTab == null) { return; }

			string		tabKey	= utc_SettingsContainer.ActiveTab.Key;
			switch(tabKey)
			{
				case TABKEY_LAYOUT_ELEMENT		:   { layoutElementSettingsControl1.UpdateDirtyState();break; }
				case TABKEY_MAP					:   { mapSettingsControl1.UpdateDirtyState();          break; }
				case TABKEY_MAPLAYER			:   { mapLayerSettingsControl1.UpdateDirtyState();     break; }
				case TABKEY_POINTLAYER_ELEMENT	:   { pointLayerElementSettingsControl1.UpdateDirtyState();break; }
				case TABKEY_LINELAYER_ELEMENT	:   { lineLayerElementSettingsControl1.UpdateDirtyState();break; }
				case TABKEY_POLYGONLAYER_ELEMENT:   { polygonLayerElementSettingsControl1.UpdateDirtyState();break; }
				case TABKEY_OBJECTLAYER_ELEMENT	:   { objectLayerElementSettingsControl1.UpdateDirtyState();break; }
			}
		}

		/// <summary>
		/// Key of the outer tab. It matches the literal "Settings" used by the constructor,
		/// MergeTo, UnMerge and the visibility properties.
		/// </summary>
		public string MainTabKey 
		{
			get { return "Settings"; }
		}

		/// <summary>
		/// Returns the same help topic whichever nested tab is active.
		/// </summary>
		public string GetActiveHelpTopic()
		{
			return "weitere_einstellungen.htm";
		}

		#endregion

		#region Eventhandling

		#region PresentationPanelControl

		#region Methods

		/// <summary>
		/// Both message methods reuse the one label, changing only its text before swapping it in.
		/// </summary>
		private	void	showSettings_NoActiveDocumentOrTable()
		{
			_lblInactive.Text   = GuiStrings.PresentationDialog_Label_NoActiveDocumentOrTable   ;
			setControlVisible(_lblInactive);
		}


		private	void	showSettings_NoSelectionInDocument()
		{
			_lblInactive.Text   = GuiStrings.PresentationDialog_Label_NoSelectionInDocument   ;
			setControlVisible(_lblInactive);
		}

		/// <summary>
		/// For a map element, only the Map tab is left visible; for any other element, only the
		/// layout element tab. All seven visibilities are set explicitly so that tabs left from an
		/// earlier state are hidden. The chosen tab is activated before its settings control is
		/// initialised, and the tab control is swapped in last.
		/// </summary>
		private	void	showSettings_DocumentElementSelected(ApiRes.LayoutElement layoutElement)
		{
			// The style is applied again on every call, using the same Office2007Ribbon value the
			// designer sets.
			utc_SettingsContainer.Style						= Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.Office2007Ribbon;

			if(layoutElement is ApiRes.Map)
			{
				utc_SettingsContainer.Tabs[TABKEY_LAYOUT_ELEMENT]       .Visible        = false;
				utc_SettingsContainer.Tabs[TABKEY_MAP]					.Visible        = true;
				utc_SettingsContainer.Tabs[TABKEY_MAPLAYER]				.Visible        = false;
				utc_SettingsContainer.Tabs[TABKEY_POINTLAYER_ELEMENT]   .Visible        = false;
				utc_SettingsContainer.Tabs[TABKEY_LINELAYER_ELEMENT]    .Visible        = false;
				utc_SettingsContainer.Tabs[TABKEY_POLYGONLAYER_ELEMENT] .Visible        = false;
				utc_SettingsContainer.Tabs[TABKEY_OBJECTLAYER_ELEMENT]  .Visible        = false;

				utc_SettingsContainer.Tabs[TABKEY_MAP]					.Active         = true;
				utc_SettingsContainer.Tabs[TABKEY_MAP]					.Selected       = true;

				mapSettingsControl1.Init(layoutElement as ApiRes.Map);	
			}
			else
			{
				utc_SettingsContainer.Tabs[TABKEY_LAYOUT_ELEMENT]       .Visible    = true;
				utc_SettingsContainer.Tabs[TABKEY_MAP]					.Visible    = false;
				utc_SettingsContainer.Tabs[TABKEY_MAPLAYER]				.Visible    = false;
				utc_SettingsContainer.Tabs[TABKEY_POINTLAYER_ELEMENT]   .Visible    = false;
				utc_SettingsContainer.Tabs[TABKEY_LINELAYER_ELEMENT]    .Visible    = false;
				utc_SettingsContainer.Tabs[TABKEY_POLYGONLAYER_ELEMENT] .Visible    = false;
				utc_SettingsContainer.Tabs[TABKEY_OBJECTLAYER_ELEMENT]  .Visible    = false;

				utc_SettingsContainer.Tabs[TABKEY_LAYOUT_ELEMENT]       .Active     = true;
				utc_SettingsContainer.Tabs[TABKEY_LAYOUT_ELEMENT]       .Selected   = true;

				layoutElementSettingsControl1.Init(layoutElement)			;
			}

			setControlVisible(utc_SettingsContainer);
		}

		/// <summary>
		/// Shows the MapLayer tab plus at most one element tab that matches the work layer's type.
		/// The Map tab is hidden, yet mapSettingsControl1 is still initialised with the map and has
		/// its dirty state refreshed at the end.
		/// </summary>
		private	void	showSettings_MapIsActive(ApiRes.Map map)
		{
			utc_SettingsContainer.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.Office2007Ribbon;

			utc_SettingsContainer.Tabs[TABKEY_LAYOUT_ELEMENT]       .Visible    = false;
			utc_SettingsContainer.Tabs[TABKEY_MAP]					.Visible    = false;
			utc_SettingsContainer.Tabs[TABKEY_MAPLAYER]				.Visible    = true;

			utc_SettingsContainer.Tabs[TABKEY_MAPLAYER] .Active     = true;
			utc_SettingsContainer.Tabs[TABKEY_MAPLAYER] .Selected   = true;

			mapSettingsControl1     .Init(map);
			mapLayerSettingsControl1.Init(GuiComponentAccessor.Instance.GetSelectedMapElements(true));

            // All four element tabs are hidden first so that only the one matching the current
            // work layer is shown again below. Without a work layer, none of them stay visible.
            utc_SettingsContainer                       .Tabs[TABKEY_POINTLAYER_ELEMENT]    .Visible    = false;
            utc_SettingsContainer                       .Tabs[TABKEY_LINELAYER_ELEMENT]     .Visible    = false;
            utc_SettingsContainer                       .Tabs[TABKEY_POLYGONLAYER_ELEMENT]  .Visible    = false;
            utc_SettingsContainer                       .Tabs[TABKEY_OBJECTLAYER_ELEMENT]   .Visible    = false;

            if(map.WorkLayer != null)
            {
                // As in Update_LayerSelectionChanged, only the first selected index is passed, or
                // {-1} when nothing is selected.
                int[]   selIndices      = map.WorkLayer.Layer.SelectedIndices;
                int     selIdx          = selIndices.Length >= 1 ? selIndices[0] : -1   ;
                int[]   selIdxs         = new int[]{selIdx}                             ;
                    
                if(map.WorkLayer.Layer.Type == ApiRes.LayerType.Point)
                { 
                    utc_SettingsContainer.Tabs[TABKEY_POINTLAYER_ELEMENT].Visible = true;
                    pointLayerElementSettingsControl1.Init(map.WorkLayer, selIdxs);
                }
			    else if(map.WorkLayer.Layer.Type == ApiRes.LayerType.Line)
                { 
                    utc_SettingsContainer.Tabs[TABKEY_LINELAYER_ELEMENT].Visible = true;
                    lineLayerElementSettingsControl1.Init(map.WorkLayer, selIdxs);
                }
			    else if(map.WorkLayer.Layer.Type == ApiRes.LayerType.Polygon)
                { 
                    utc_SettingsContainer.Tabs[TABKEY_POLYGONLAYER_ELEMENT].Visible = true;
                    polygonLayerElementSettingsControl1.Init(map.WorkLayer, selIdxs);
                }
			    else if(map.WorkLayer.Layer.Type == ApiRes.LayerType.Object)
                { 
                    utc_SettingsContainer.Tabs[TABKEY_OBJECTLAYER_ELEMENT].Visible = true;
                    objectLayerElementSettingsControl1.Init(map.WorkLayer, selIdxs);
                }
            }

			// The swap happens after initialisation. setControlVisible skips it when the tab
			// control is already the only child.
			setControlVisible(utc_SettingsContainer);
			mapSettingsControl1.UpdateDirtyState();
		}

		#endregion

		#endregion

		#region ControlContainer

		#region Methods

		/// <summary>
		/// Keeps exactly one child in pnlControlContainer. If the requested control is already the
		/// only child, it returns without resizing. Otherwise it removes every child, adds the
		/// control and recomputes all sizes so the new child fits. RemoveAt does not dispose the
		/// removed controls, so the label and the tab control can be swapped back in later.
		/// </summary>
		private void setControlVisible(Control control)
		{
			if(pnlControlContainer.Controls.Count == 1)
				if(pnlControlContainer.Controls[0].Equals(control)) return;

			while(pnlControlContainer.Controls.Count > 0)
			{
				pnlControlContainer.Controls.RemoveAt(0);
			}
			pnlControlContainer.Controls.Add(control);

			updateControlSizes();
		}


		/// <summary>
		/// Lays out from the outside in. The panel is inset 1 pixel inside utpcSettings, the nested
		/// tab control 5 pixels inside the panel, and the label fills the panel. For example, a
		/// panel client area of 297 x 321 gives a tab control of 287 x 311 at (5, 5). Each page's
		/// container is then refitted.
		/// </summary>
		private void updateControlSizes()
		{
			pnlControlContainer.Location		= new Point(1, 1);
			pnlControlContainer.Size			= new Size(utpcSettings.ClientSize.Width - 2, utpcSettings.ClientSize.Height - 2);

			// SuspendLayout and ResumeLayout around the move and resize let the nested tab control
			// lay out its pages once rather than after each assignment.
			utc_SettingsContainer.SuspendLayout();
			utc_SettingsContainer.Location		= new Point(5, 5)	;
			utc_SettingsContainer.Size			= new Size(pnlControlContainer.ClientSize.Width - 10, pnlControlContainer.ClientSize.Height - 10);
			utc_SettingsContainer.ResumeLayout();

			_lblInactive.Location               = new Point(0,0);
			_lblInactive.Size                   = pnlControlContainer.ClientSize ;

            updateControlSizes_LayoutElementSettings        ();
            updateControlSizes_MapSettings                  ();
            updateControlSizes_MapLayerSettings             ();
			updateControlSizes_PointLayerElementSettings    ();
			updateControlSizes_LineLayerElementSettings     ();
			updateControlSizes_PolygonLayerElementSettings  ();
			updateControlSizes_ObjectLayerElementSettings   ();
		}

 		/// <summary>
 		/// Fits the container panel 1 pixel inside its tab page, then stretches the settings
 		/// control to the panel width less a 2-pixel margin on each side, keeping the control's own
 		/// height. The control's height is read here but never changed.
 		/// </summary>
 		private void updateControlSizes_LayoutElementSettings()
		{
            bool        vertScrollBarVisible     = false                     ;
            int         controlWidth             = 0                         ;
			Size        controlSize				= new Size(utpc_LayoutElement.ClientSize.Width - 2, utpc_LayoutElement.ClientSize.Height - 2);

            // Returns early when the panel already has the target size, so an unchanged page costs
            // nothing.
            if(controlSize == pnlLayoutElementSettingsContainer.Size) return;
			// AutoScroll is off while resizing so that scroll bars left from the old size do not
			// shrink ClientSize during the measurement below. It is turned back on at the end.
			pnlLayoutElementSettingsContainer.AutoScroll        = false;
			pnlLayoutElementSettingsContainer.Location			= new Point(1, 1);
			pnlLayoutElementSettingsContainer.Size				= controlSize;

            // If the control is taller than the panel, a vertical scroll bar appears once
            // AutoScroll is back on, so its width is reserved now. For example, with client width
            // 260, client height 255 and control height 503, the width is 260 - 4 -
            // VerticalScrollBarWidth, which is 239 with a 17-pixel bar.
            vertScrollBarVisible     = layoutElementSettingsControl1.Height > pnlLayoutElementSettingsContainer.ClientSize.Height;
            controlWidth             = vertScrollBarVisible ? pnlLayoutElementSettingsContainer.ClientSize.Width - 4 - SystemInformation.VerticalScrollBarWidth : pnlLayoutElementSettingsContainer.ClientSize.Width - 4;

			// The 2-pixel offset plus the 4 pixels subtracted above leave a 2-pixel margin on both
			// sides.
			layoutElementSettingsControl1.Location       = new Point(  2, 2);
			layoutElementSettingsControl1.Size           =  new Size(controlWidth, layoutElementSettingsControl1.Height);

            pnlLayoutElementSettingsContainer.AutoScroll        = true;
		}

        /// <summary>
        /// Applies the same fitting as updateControlSizes_LayoutElementSettings to the map page.
        /// The panel size is computed again from utpc_Map instead of reusing controlSize, with the
        /// same result.
        /// </summary>
        private void updateControlSizes_MapSettings()
		{
            bool        vertScrollBarVisible     = false                     ;
            int         controlWidth             = 0                         ;
			Size        controlSize				= new Size(utpc_Map.ClientSize.Width - 2, utpc_Map.ClientSize.Height - 2);

            if(controlSize == pnlMapSettingsContainer.Size) return;
			pnlMapSettingsContainer.AutoScroll = false;
			pnlMapSettingsContainer.Location			= new Point(1, 1);
			pnlMapSettingsContainer.Size				= new Size(utpc_Map.ClientSize.Width - 2, utpc_Map.ClientSize.Height - 2);

            vertScrollBarVisible     = mapSettingsControl1.Height > pnlMapSettingsContainer.ClientSize.Height;
            controlWidth             = vertScrollBarVisible ? pnlMapSettingsContainer.ClientSize.Width - 4 - SystemInformation.VerticalScrollBarWidth : pnlMapSettingsContainer.ClientSize.Width - 4;

			mapSettingsControl1.Location       = new Point(  2, 2);
			mapSettingsControl1.Size           =  new Size(controlWidth, mapSettingsControl1.Height);

            pnlMapSettingsContainer.AutoScroll = true;
		}

        /// <summary>
        /// Applies the same fitting to the map layer page, with the early return, scroll-bar
        /// reservation and 2-pixel margins described above.
        /// </summary>
        private void updateControlSizes_MapLayerSettings()
		{
            bool        vertScrollBarVisible     = false                     ;
            int         controlWidth             = 0                         ;
			Size        controlSize				= new Size(utpc_MapLayer.ClientSize.Width - 2, utpc_MapLayer.ClientSize.Height - 2);

            if(controlSize == pnlMapLayerSettingsContainer.Size) return;
			pnlMapLayerSettingsContainer.AutoScroll = false;
			pnlMapLayerSettingsContainer.Location			= new Point(1, 1);
			pnlMapLayerSettingsContainer.Size				= new Size(utpc_MapLayer.ClientSize.Width - 2, utpc_MapLayer.ClientSize.Height - 2);

            vertScrollBarVisible     = mapLayerSettingsControl1.Height > pnlMapLayerSettingsContainer.ClientSize.Height;
            controlWidth             = vertScrollBarVisible ? pnlMapLayerSettingsContainer.ClientSize.Width - 4 - SystemInformation.VerticalScrollBarWidth : pnlMapLayerSettingsContainer.ClientSize.Width - 4;

			mapLayerSettingsControl1.Location       = new Point(  2, 2);
			mapLayerSettingsControl1.Size           =  new Size(controlWidth, mapLayerSettingsControl1.Height);

            pnlMapLayerSettingsContainer.AutoScroll = true;
		}


        /// <summary>
        /// Applies the same fitting to the point element page. The width is computed from the panel
        /// and the height is taken from the settings control as it stands.
        /// </summary>
        private void updateControlSizes_PointLayerElementSettings()
		{
            bool    vertScrollBarVisible     = false                     ;
            int     controlWidth             = 0                         ;
			Size    controlSize				= new Size(utpc_PointLayerElement.ClientSize.Width - 2, utpc_PointLayerElement.ClientSize.Height - 2);

            if(controlSize == pnlPointLayerElementSettingsContainer.Size) return;
			pnlPointLayerElementSettingsContainer.AutoScroll = false;
			pnlPointLayerElementSettingsContainer.Location			= new Point(1, 1);
			pnlPointLayerElementSettingsContainer.Size				= new Size(utpc_PointLayerElement.ClientSize.Width - 2, utpc_PointLayerElement.ClientSize.Height - 2);

            vertScrollBarVisible     = pointLayerElementSettingsControl1.Height > pnlPointLayerElementSettingsContainer.ClientSize.Height;
            controlWidth             = vertScrollBarVisible ? pnlPointLayerElementSettingsContainer.ClientSize.Width - 4 - SystemInformation.VerticalScrollBarWidth : pnlPointLayerElementSettingsContainer.ClientSize.Width - 4;

			pointLayerElementSettingsControl1.Location       = new Point(  2, 2);
			pointLayerElementSettingsControl1.Size           =  new Size(controlWidth, pointLayerElementSettingsControl1.Height);

            pnlPointLayerElementSettingsContainer.AutoScroll = true;
		}

		/// <summary>
		/// Applies the same fitting to the line element page, using
		/// lineLayerElementSettingsControl1's height to decide whether a scroll bar is reserved.
		/// </summary>
		private void updateControlSizes_LineLayerElementSettings()
		{
            bool    vertScrollBarVisible     = false                     ;
            int     controlWidth             = 0                         ;
			Size    controlSize				= new Size(utpc_LineLayerElement.ClientSize.Width - 2, utpc_LineLayerElement.ClientSize.Height - 2);

            if(controlSize == pnlLineLayerElementSettingsContainer.Size) return;
			pnlLineLayerElementSettingsContainer.AutoScroll = false;
			pnlLineLayerElementSettingsContainer.Location			= new Point(1, 1);
			pnlLineLayerElementSettingsContainer.Size				= new Size(utpc_LineLayerElement.ClientSize.Width - 2, utpc_LineLayerElement.ClientSize.Height - 2);

            vertScrollBarVisible     = lineLayerElementSettingsControl1.Height > pnlLineLayerElementSettingsContainer.ClientSize.Height;
            controlWidth             = vertScrollBarVisible ? pnlLineLayerElementSettingsContainer.ClientSize.Width - 4 - SystemInformation.VerticalScrollBarWidth : pnlLineLayerElementSettingsContainer.ClientSize.Width - 4;

			lineLayerElementSettingsControl1.Location       = new Point(  2, 2);
			lineLayerElementSettingsControl1.Size           =  new Size(controlWidth, lineLayerElementSettingsControl1.Height);

            pnlLineLayerElementSettingsContainer.AutoScroll = true;
		}


		/// <summary>
		/// Applies the same fitting to the polygon element page, using
		/// polygonLayerElementSettingsControl1's height to decide whether a scroll bar is reserved.
		/// </summary>
		private void updateControlSizes_PolygonLayerElementSettings()
		{
            bool    vertScrollBarVisible     = false                     ;
            int     controlWidth             = 0                         ;
			Size    controlSize				= new Size(utpc_PolygonLayerElement.ClientSize.Width - 2, utpc_PolygonLayerElement.ClientSize.Height - 2);

            if(controlSize == pnlPolygonLayerElementSettingsContainer.Size) return;
			pnlPolygonLayerElementSettingsContainer.AutoScroll = false;
			pnlPolygonLayerElementSettingsContainer.Location			= new Point(1, 1);
			pnlPolygonLayerElementSettingsContainer.Size				= new Size(utpc_PolygonLayerElement.ClientSize.Width - 2, utpc_PolygonLayerElement.ClientSize.Height - 2);

            vertScrollBarVisible     = polygonLayerElementSettingsControl1.Height > pnlPolygonLayerElementSettingsContainer.ClientSize.Height;
            controlWidth             = vertScrollBarVisible ? pnlPolygonLayerElementSettingsContainer.ClientSize.Width - 4 - SystemInformation.VerticalScrollBarWidth : pnlPolygonLayerElementSettingsContainer.ClientSize.Width - 4;

			polygonLayerElementSettingsControl1.Location       = new Point(  2, 2);
			polygonLayerElementSettingsControl1.Size           =  new Size(controlWidth, polygonLayerElementSettingsControl1.Height);

            pnlPolygonLayerElementSettingsContainer.AutoScroll = true;
		}

		/// <summary>
		/// Applies the same fitting to the object element page, using
		/// objectLayerElementSettingsControl1's height to decide whether a scroll bar is reserved.
		/// </summary>
		private void updateControlSizes_ObjectLayerElementSettings()
		{
            bool    vertScrollBarVisible     = false                     ;
            int     controlWidth             = 0                         ;
			Size    controlSize				= new Size(utpc_ObjectLayerElement.ClientSize.Width - 2, utpc_ObjectLayerElement.ClientSize.Height - 2);

            if(controlSize == pnlObjectLayerElementSettingsContainer.Size) return;
			pnlObjectLayerElementSettingsContainer.AutoScroll = false;
			pnlObjectLayerElementSettingsContainer.Location			= new Point(1, 1);
			pnlObjectLayerElementSettingsContainer.Size				= new Size(utpc_ObjectLayerElement.ClientSize.Width - 2, utpc_ObjectLayerElement.ClientSize.Height - 2);

            vertScrollBarVisible     = objectLayerElementSettingsControl1.Height > pnlObjectLayerElementSettingsContainer.ClientSize.Height;
            controlWidth             = vertScrollBarVisible ? pnlObjectLayerElementSettingsContainer.ClientSize.Width - 4 - SystemInformation.VerticalScrollBarWidth : pnlObjectLayerElementSettingsContainer.ClientSize.Width - 4;

			objectLayerElementSettingsControl1.Location       = new Point(  2, 2);
			objectLayerElementSettingsControl1.Size           =  new Size(controlWidth, objectLayerElementSettingsControl1.Height);

            pnlObjectLayerElementSettingsContainer.AutoScroll = true;
		}


		#endregion

		#region Eventhandling

		/// <summary>
		/// Keeps the dirty indicator in step with the page now showing.
		/// </summary>
		private void handle_utc_SettingsContainer_SelectedTabChanged(	object sender, Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventArgs e)
		{
			UpdateDirtyState();
		}


		/// <summary>
		/// Refits every level when the outer panel changes size. Each page-level refit returns
		/// early if its panel size is unchanged.
		/// </summary>
		private void handle_pnlControlContainer_SizeChanged(object sender, EventArgs e)
		{
			updateControlSizes();
		}

		/// <summary>
		/// Page-level handler that refits only this page's container. It covers the case where the
		/// nested tab control resizes its pages while the outer panel keeps its size.
		/// </summary>
		private void handle_utpc_LayoutElement_SizeChanged(object sender, EventArgs e)
		{
			updateControlSizes_LayoutElementSettings();
		}

		private void handle_utpc_Map_SizeChanged(object sender, EventArgs e)
		{
			updateControlSizes_MapSettings();
		}

		private void handle_utpc_MapLayer_SizeChanged(object sender, EventArgs e)
		{
			updateControlSizes_MapLayerSettings();
		}

		private void handle_utpc_PointLayerElement_SizeChanged(object sender, EventArgs e)
		{
			updateControlSizes_PointLayerElementSettings();
		}

		private void handle_utpc_LineLayerElement_SizeChanged(object sender, EventArgs e)
		{
			updateControlSizes_LineLayerElementSettings();
		}

		private void handle_utpc_PolygonLayerElement_SizeChanged(object sender, EventArgs e)
		{
			updateControlSizes_PolygonLayerElementSettings();
		}

		private void handle_utpc_ObjectLayerElement_SizeChanged(object sender, EventArgs e)
		{
			updateControlSizes_ObjectLayerElementSettings();
		}

		#endregion

		#endregion

		#endregion

	    #region Component Designer generated code

	    /// <summary> 
	    /// Clean up any resources being used.
	    /// </summary>
	    protected override void Dispose( bool disposing )
	    {
		    // Components in the designer container are disposed only when disposing is true.
		    // Controls that currently have this control as an ancestor are disposed by
		    // base.Dispose through the Controls collection.
		    if( disposing )
		    {
			    if(components != null)
			    {
				    components.Dispose();
			    }
		    }
		    base.Dispose( disposing );
	    }

	    #region Windows Form Designer generated code

	    /// <summary> 
	    /// Required method for Designer support - do not modify 
	    /// the contents of this method with the code editor.
	    /// </summary>
	    private void InitializeComponent()
	    {
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab4 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab5 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab6 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab7 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab8 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.utpc_LayoutElement = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.pnlLayoutElementSettingsContainer = new System.Windows.Forms.Panel();
            this.layoutElementSettingsControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings.LayoutElementSettingsControl();
            this.utpc_Map = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.pnlMapSettingsContainer = new System.Windows.Forms.Panel();
            this.mapSettingsControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings.MapSettingsControl();
            this.utpc_MapLayer = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.pnlMapLayerSettingsContainer = new System.Windows.Forms.Panel();
            this.mapLayerSettingsControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings.MapLayerSettingsControl();
            this.utpc_PointLayerElement = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.pnlPointLayerElementSettingsContainer = new System.Windows.Forms.Panel();
            this.pointLayerElementSettingsControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings.PointLayerElementSettingsControl();
            this.utpc_LineLayerElement = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.pnlLineLayerElementSettingsContainer = new System.Windows.Forms.Panel();
            this.lineLayerElementSettingsControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings.LineLayerElementSettingsControl();
            this.utpc_PolygonLayerElement = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.pnlPolygonLayerElementSettingsContainer = new System.Windows.Forms.Panel();
            this.polygonLayerElementSettingsControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings.PolygonLayerElementSettingsControl();
            this.utpc_ObjectLayerElement = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.pnlObjectLayerElementSettingsContainer = new System.Windows.Forms.Panel();
            this.objectLayerElementSettingsControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings.ObjectLayerElementSettingsControl();
            this.utpcSettings = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.pnlControlContainer = new System.Windows.Forms.Panel();
            this.utc_SettingsContainer = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage2 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.utpc_LayoutElement.SuspendLayout();
            this.pnlLayoutElementSettingsContainer.SuspendLayout();
            this.utpc_Map.SuspendLayout();
            this.pnlMapSettingsContainer.SuspendLayout();
            this.utpc_MapLayer.SuspendLayout();
            this.pnlMapLayerSettingsContainer.SuspendLayout();
            this.utpc_PointLayerElement.SuspendLayout();
            this.pnlPointLayerElementSettingsContainer.SuspendLayout();
            this.utpc_LineLayerElement.SuspendLayout();
            this.pnlLineLayerElementSettingsContainer.SuspendLayout();
            this.utpc_PolygonLayerElement.SuspendLayout();
            this.pnlPolygonLayerElementSettingsContainer.SuspendLayout();
            this.utpc_ObjectLayerElement.SuspendLayout();
            this.pnlObjectLayerElementSettingsContainer.SuspendLayout();
            this.utpcSettings.SuspendLayout();
            this.pnlControlContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.utc_SettingsContainer)).BeginInit();
            this.utc_SettingsContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // utpc_LayoutElement
            // 
            this.utpc_LayoutElement.Controls.Add(this.pnlLayoutElementSettingsContainer);
            this.utpc_LayoutElement.Location = new System.Drawing.Point(1, 20);
            this.utpc_LayoutElement.Name = "utpc_LayoutElement";
            this.utpc_LayoutElement.Size = new System.Drawing.Size(262, 257);
            // 
            // pnlLayoutElementSettingsContainer
            // 
            this.pnlLayoutElementSettingsContainer.AutoScroll = true;
            this.pnlLayoutElementSettingsContainer.AutoScrollMinSize = new System.Drawing.Size(247, 189);
            this.pnlLayoutElementSettingsContainer.Controls.Add(this.layoutElementSettingsControl1);
            this.pnlLayoutElementSettingsContainer.Location = new System.Drawing.Point(0, 0);
            this.pnlLayoutElementSettingsContainer.Name = "pnlLayoutElementSettingsContainer";
            this.pnlLayoutElementSettingsContainer.Size = new System.Drawing.Size(227, 221);
            this.pnlLayoutElementSettingsContainer.TabIndex = 0;
            // 
            // layoutElementSettingsControl1
            // 
            this.layoutElementSettingsControl1.BackColor = System.Drawing.SystemColors.Window;
            this.layoutElementSettingsControl1.Location = new System.Drawing.Point(0, 0);
            this.layoutElementSettingsControl1.MinimumSize = new System.Drawing.Size(247, 189);
            this.layoutElementSettingsControl1.Name = "layoutElementSettingsControl1";
            this.layoutElementSettingsControl1.Size = new System.Drawing.Size(247, 232);
            this.layoutElementSettingsControl1.TabIndex = 1;
            // 
            // utpc_Map
            // 
            this.utpc_Map.Controls.Add(this.pnlMapSettingsContainer);
            this.utpc_Map.Location = new System.Drawing.Point(-10000, -10000);
            this.utpc_Map.Name = "utpc_Map";
            this.utpc_Map.Size = new System.Drawing.Size(262, 257);
            // 
            // pnlMapSettingsContainer
            // 
            this.pnlMapSettingsContainer.AutoScroll = true;
            this.pnlMapSettingsContainer.AutoScrollMinSize = new System.Drawing.Size(260, 451);
            this.pnlMapSettingsContainer.Controls.Add(this.mapSettingsControl1);
            this.pnlMapSettingsContainer.Location = new System.Drawing.Point(0, 0);
            this.pnlMapSettingsContainer.Name = "pnlMapSettingsContainer";
            this.pnlMapSettingsContainer.Size = new System.Drawing.Size(244, 183);
            this.pnlMapSettingsContainer.TabIndex = 0;
            // 
            // mapSettingsControl1
            // 
            this.mapSettingsControl1.BackColor = System.Drawing.SystemColors.Window;
            this.mapSettingsControl1.Location = new System.Drawing.Point(0, 0);
            this.mapSettingsControl1.MinimumSize = new System.Drawing.Size(260, 451);
            this.mapSettingsControl1.Name = "mapSettingsControl1";
            this.mapSettingsControl1.Size = new System.Drawing.Size(260, 503);
            this.mapSettingsControl1.TabIndex = 0;
            // 
            // utpc_MapLayer
            // 
            this.utpc_MapLayer.Controls.Add(this.pnlMapLayerSettingsContainer);
            this.utpc_MapLayer.Location = new System.Drawing.Point(-10000, -10000);
            this.utpc_MapLayer.Name = "utpc_MapLayer";
            this.utpc_MapLayer.Size = new System.Drawing.Size(262, 257);
            // 
            // pnlMapLayerSettingsContainer
            // 
            this.pnlMapLayerSettingsContainer.AutoScroll = true;
            this.pnlMapLayerSettingsContainer.Controls.Add(this.mapLayerSettingsControl1);
            this.pnlMapLayerSettingsContainer.Location = new System.Drawing.Point(0, 0);
            this.pnlMapLayerSettingsContainer.Name = "pnlMapLayerSettingsContainer";
            this.pnlMapLayerSettingsContainer.Size = new System.Drawing.Size(234, 178);
            this.pnlMapLayerSettingsContainer.TabIndex = 0;
            // 
            // mapLayerSettingsControl1
            // 
            this.mapLayerSettingsControl1.Location = new System.Drawing.Point(0, 0);
            this.mapLayerSettingsControl1.MinimumSize = new System.Drawing.Size(219, 393);
            this.mapLayerSettingsControl1.Name = "mapLayerSettingsControl1";
            this.mapLayerSettingsControl1.Size = new System.Drawing.Size(219, 429);
            this.mapLayerSettingsControl1.TabIndex = 0;
            // 
            // utpc_PointLayerElement
            // 
            this.utpc_PointLayerElement.Controls.Add(this.pnlPointLayerElementSettingsContainer);
            this.utpc_PointLayerElement.Location = new System.Drawing.Point(-10000, -10000);
            this.utpc_PointLayerElement.Name = "utpc_PointLayerElement";
            this.utpc_PointLayerElement.Size = new System.Drawing.Size(262, 257);
            // 
            // pnlPointLayerElementSettingsContainer
            // 
            this.pnlPointLayerElementSettingsContainer.AutoScroll = true;
            this.pnlPointLayerElementSettingsContainer.Controls.Add(this.pointLayerElementSettingsControl1);
            this.pnlPointLayerElementSettingsContainer.Location = new System.Drawing.Point(0, 0);
            this.pnlPointLayerElementSettingsContainer.Name = "pnlPointLayerElementSettingsContainer";
            this.pnlPointLayerElementSettingsContainer.Size = new System.Drawing.Size(239, 182);
            this.pnlPointLayerElementSettingsContainer.TabIndex = 2;
            // 
            // pointLayerElementSettingsControl1
            // 
            this.pointLayerElementSettingsControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pointLayerElementSettingsControl1.Location = new System.Drawing.Point(0, 0);
            this.pointLayerElementSettingsControl1.MinimumSize = new System.Drawing.Size(317, 265);
            this.pointLayerElementSettingsControl1.Name = "pointLayerElementSettingsControl1";
            this.pointLayerElementSettingsControl1.Size = new System.Drawing.Size(317, 265);
            this.pointLayerElementSettingsControl1.TabIndex = 0;
            // 
            // utpc_LineLayerElement
            // 
            this.utpc_LineLayerElement.Controls.Add(this.pnlLineLayerElementSettingsContainer);
            this.utpc_LineLayerElement.Location = new System.Drawing.Point(-10000, -10000);
            this.utpc_LineLayerElement.Name = "utpc_LineLayerElement";
            this.utpc_LineLayerElement.Size = new System.Drawing.Size(262, 257);
            // 
            // pnlLineLayerElementSettingsContainer
            // 
            this.pnlLineLayerElementSettingsContainer.AutoScroll = true;
            this.pnlLineLayerElementSettingsContainer.Controls.Add(this.lineLayerElementSettingsControl1);
            this.pnlLineLayerElementSettingsContainer.Location = new System.Drawing.Point(0, 0);
            this.pnlLineLayerElementSettingsContainer.Name = "pnlLineLayerElementSettingsContainer";
            this.pnlLineLayerElementSettingsContainer.Size = new System.Drawing.Size(239, 188);
            this.pnlLineLayerElementSettingsContainer.TabIndex = 0;
            // 
            // lineLayerElementSettingsControl1
            // 
            this.lineLayerElementSettingsControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lineLayerElementSettingsControl1.Location = new System.Drawing.Point(0, 0);
            this.lineLayerElementSettingsControl1.MinimumSize = new System.Drawing.Size(314, 329);
            this.lineLayerElementSettingsControl1.Name = "lineLayerElementSettingsControl1";
            this.lineLayerElementSettingsControl1.Size = new System.Drawing.Size(314, 329);
            this.lineLayerElementSettingsControl1.TabIndex = 0;
            // 
            // utpc_PolygonLayerElement
            // 
            this.utpc_PolygonLayerElement.Controls.Add(this.pnlPolygonLayerElementSettingsContainer);
            this.utpc_PolygonLayerElement.Location = new System.Drawing.Point(-10000, -10000);
            this.utpc_PolygonLayerElement.Name = "utpc_PolygonLayerElement";
            this.utpc_PolygonLayerElement.Size = new System.Drawing.Size(262, 257);
            // 
            // pnlPolygonLayerElementSettingsContainer
            // 
            this.pnlPolygonLayerElementSettingsContainer.AutoScroll = true;
            this.pnlPolygonLayerElementSettingsContainer.Controls.Add(this.polygonLayerElementSettingsControl1);
            this.pnlPolygonLayerElementSettingsContainer.Location = new System.Drawing.Point(0, 0);
            this.pnlPolygonLayerElementSettingsContainer.Name = "pnlPolygonLayerElementSettingsContainer";
            this.pnlPolygonLayerElementSettingsContainer.Size = new System.Drawing.Size(237, 181);
            this.pnlPolygonLayerElementSettingsContainer.TabIndex = 0;
            // 
            // polygonLayerElementSettingsControl1
            // 
            this.polygonLayerElementSettingsControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.polygonLayerElementSettingsControl1.Location = new System.Drawing.Point(0, 0);
            this.polygonLayerElementSettingsControl1.MinimumSize = new System.Drawing.Size(347, 321);
            this.polygonLayerElementSettingsControl1.Name = "polygonLayerElementSettingsControl1";
            this.polygonLayerElementSettingsControl1.Size = new System.Drawing.Size(347, 321);
            this.polygonLayerElementSettingsControl1.TabIndex = 0;
            // 
            // utpc_ObjectLayerElement
            // 
            this.utpc_ObjectLayerElement.Controls.Add(this.pnlObjectLayerElementSettingsContainer);
            this.utpc_ObjectLayerElement.Location = new System.Drawing.Point(-10000, -10000);
            this.utpc_ObjectLayerElement.Name = "utpc_ObjectLayerElement";
            this.utpc_ObjectLayerElement.Size = new System.Drawing.Size(262, 257);
            // 
            // pnlObjectLayerElementSettingsContainer
            // 
            this.pnlObjectLayerElementSettingsContainer.AutoScroll = true;
            this.pnlObjectLayerElementSettingsContainer.Controls.Add(this.objectLayerElementSettingsControl1);
            this.pnlObjectLayerElementSettingsContainer.Location = new System.Drawing.Point(0, 0);
            this.pnlObjectLayerElementSettingsContainer.Name = "pnlObjectLayerElementSettingsContainer";
            this.pnlObjectLayerElementSettingsContainer.Size = new System.Drawing.Size(233, 191);
            this.pnlObjectLayerElementSettingsContainer.TabIndex = 0;
            // 
            // objectLayerElementSettingsControl1
            // 
            this.objectLayerElementSettingsControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.objectLayerElementSettingsControl1.Location = new System.Drawing.Point(0, 0);
            this.objectLayerElementSettingsControl1.MinimumSize = new System.Drawing.Size(223, 212);
            this.objectLayerElementSettingsControl1.Name = "objectLayerElementSettingsControl1";
            this.objectLayerElementSettingsControl1.Size = new System.Drawing.Size(233, 212);
            this.objectLayerElementSettingsControl1.TabIndex = 0;
            // 
            // utpcSettings
            // 
            this.utpcSettings.Controls.Add(this.pnlControlContainer);
            this.utpcSettings.Location = new System.Drawing.Point(1, 20);
            this.utpcSettings.Name = "utpcSettings";
            this.utpcSettings.Size = new System.Drawing.Size(299, 323);
            // 
            // pnlControlContainer
            // 
            this.pnlControlContainer.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            this.pnlControlContainer.Controls.Add(this.utc_SettingsContainer);
            this.pnlControlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlControlContainer.Location = new System.Drawing.Point(0, 0);
            this.pnlControlContainer.Name = "pnlControlContainer";
            this.pnlControlContainer.Size = new System.Drawing.Size(299, 323);
            this.pnlControlContainer.TabIndex = 0;
            // 
            // utc_SettingsContainer
            // 
            appearance1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            appearance1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(230)))), ((int)(((byte)(234)))));
            this.utc_SettingsContainer.Appearance = appearance1;
            this.utc_SettingsContainer.Controls.Add(this.ultraTabSharedControlsPage2);
            this.utc_SettingsContainer.Controls.Add(this.utpc_LayoutElement);
            this.utc_SettingsContainer.Controls.Add(this.utpc_Map);
            this.utc_SettingsContainer.Controls.Add(this.utpc_MapLayer);
            this.utc_SettingsContainer.Controls.Add(this.utpc_PointLayerElement);
            this.utc_SettingsContainer.Controls.Add(this.utpc_LineLayerElement);
            this.utc_SettingsContainer.Controls.Add(this.utpc_PolygonLayerElement);
            this.utc_SettingsContainer.Controls.Add(this.utpc_ObjectLayerElement);
            this.utc_SettingsContainer.Location = new System.Drawing.Point(13, 15);
            this.utc_SettingsContainer.Name = "utc_SettingsContainer";
            this.utc_SettingsContainer.SharedControlsPage = this.ultraTabSharedControlsPage2;
            this.utc_SettingsContainer.Size = new System.Drawing.Size(264, 278);
            this.utc_SettingsContainer.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.Office2007Ribbon;
            this.utc_SettingsContainer.TabIndex = 1;
            ultraTab1.Key = "LayoutElement";
            ultraTab1.TabPage = this.utpc_LayoutElement;
            ultraTab1.Text = "LayoutElement";
            ultraTab2.Key = "Map";
            ultraTab2.TabPage = this.utpc_Map;
            ultraTab2.Text = "Map";
            ultraTab3.Key = "MapLayer";
            ultraTab3.TabPage = this.utpc_MapLayer;
            ultraTab3.Text = "MapLayer";
            ultraTab4.Key = "PointLayerElement";
            ultraTab4.TabPage = this.utpc_PointLayerElement;
            ultraTab4.Text = "PointLayerElement";
            ultraTab5.Key = "LineLayerElement";
            ultraTab5.TabPage = this.utpc_LineLayerElement;
            ultraTab5.Text = "LineLayerElement";
            ultraTab6.Key = "PolygonLayerElement";
            ultraTab6.TabPage = this.utpc_PolygonLayerElement;
            ultraTab6.Text = "PolygonLayerElement";
            ultraTab7.Key = "ObjectLayerElement";
            ultraTab7.TabPage = this.utpc_ObjectLayerElement;
            ultraTab7.Text = "ObjectLayerElement";
            this.utc_SettingsContainer.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1,
            ultraTab2,
            ultraTab3,
            ultraTab4,
            ultraTab5,
            ultraTab6,
            ultraTab7});
            this.utc_SettingsContainer.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
            this.utc_SettingsContainer.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // ultraTabSharedControlsPage2
            // 
            this.ultraTabSharedControlsPage2.Location = new System.Drawing.Point(-10000, -10000);
            this.ultraTabSharedControlsPage2.Name = "ultraTabSharedControlsPage2";
            this.ultraTabSharedControlsPage2.Size = new System.Drawing.Size(262, 257);
            // 
            // ultraTabControl1
            // 
            appearance1 = new Infragistics.Win.Appearance();
            appearance1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            appearance1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(230)))), ((int)(((byte)(234)))));
            this.ultraTabControl1.Appearance = appearance1;
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.utpcSettings);
            this.ultraTabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ultraTabControl1.Location = new System.Drawing.Point(0, 0);
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            this.ultraTabControl1.Size = new System.Drawing.Size(301, 344);
            this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.Office2007Ribbon;
            this.ultraTabControl1.TabIndex = 2;
            ultraTab8.Key = "Settings";
            ultraTab8.TabPage = this.utpcSettings;
            ultraTab8.Text = "Einstellungen";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab8});
            this.ultraTabControl1.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
            this.ultraTabControl1.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            // 
            // ultraTabSharedControlsPage1
            // 
            this.ultraTabSharedControlsPage1.Location = new System.Drawing.Point(-10000, -10000);
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            this.ultraTabSharedControlsPage1.Size = new System.Drawing.Size(299, 323);
            // 
            // OtherSettingsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "OtherSettingsControl";
            this.Size = new System.Drawing.Size(301, 344);
            this.utpc_LayoutElement.ResumeLayout(false);
            this.pnlLayoutElementSettingsContainer.ResumeLayout(false);
            this.utpc_Map.ResumeLayout(false);
            this.pnlMapSettingsContainer.ResumeLayout(false);
            this.utpc_MapLayer.ResumeLayout(false);
            this.pnlMapLayerSettingsContainer.ResumeLayout(false);
            this.utpc_PointLayerElement.ResumeLayout(false);
            this.pnlPointLayerElementSettingsContainer.ResumeLayout(false);
            this.utpc_LineLayerElement.ResumeLayout(false);
            this.pnlLineLayerElementSettingsContainer.ResumeLayout(false);
            this.utpc_PolygonLayerElement.ResumeLayout(false);
            this.pnlPolygonLayerElementSettingsContainer.ResumeLayout(false);
            this.utpc_ObjectLayerElement.ResumeLayout(false);
            this.pnlObjectLayerElementSettingsContainer.ResumeLayout(false);
            this.utpcSettings.ResumeLayout(false);
            this.pnlControlContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.utc_SettingsContainer)).EndInit();
            this.utc_SettingsContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

	    }
	    #endregion

        /// <summary>
        /// Designer container. It stays null unless the designer adds components that need
        /// disposal, which is why Dispose checks it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Outer tab control that holds only the Settings tab. MergeTo moves that tab and its page
        /// out of it.
        /// </summary>
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        /// <summary>
        /// Page of the Settings tab. IsTabVisible and IsTabActive reach its current owning tab
        /// control through its Tab property.
        /// </summary>
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl utpcSettings;
        private System.Windows.Forms.Panel pnlControlContainer;
        /// <summary>
        /// Nested tab control whose seven tabs use the TABKEY constants as keys. It and
        /// _lblInactive take turns as the only child of pnlControlContainer.
        /// </summary>
        private Infragistics.Win.UltraWinTabControl.UltraTabControl utc_SettingsContainer;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage2;
        /// <summary>
        /// Each nested page holds one scrolling panel, and each panel holds one settings control.
        /// The per-page resize methods fit these two levels.
        /// </summary>
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl utpc_LayoutElement;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl utpc_Map;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl utpc_MapLayer;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl utpc_PointLayerElement;
        private System.Windows.Forms.Panel pnlLayoutElementSettingsContainer;
        private LayoutElementSettingsControl layoutElementSettingsControl1;
        private System.Windows.Forms.Panel pnlMapSettingsContainer;
        private MapSettingsControl mapSettingsControl1;
        private System.Windows.Forms.Panel pnlMapLayerSettingsContainer;
        private MapLayerSettingsControl mapLayerSettingsControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl utpc_LineLayerElement;
        private System.Windows.Forms.Panel pnlLineLayerElementSettingsContainer;
        private LineLayerElementSettingsControl lineLayerElementSettingsControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl utpc_PolygonLayerElement;
        private System.Windows.Forms.Panel pnlPolygonLayerElementSettingsContainer;
        private PolygonLayerElementSettingsControl polygonLayerElementSettingsControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl utpc_ObjectLayerElement;
        private System.Windows.Forms.Panel pnlObjectLayerElementSettingsContainer;
        private ObjectLayerElementSettingsControl objectLayerElementSettingsControl1;
        private System.Windows.Forms.Panel pnlPointLayerElementSettingsContainer;
        private PointLayerElementSettingsControl pointLayerElementSettingsControl1;

	    #endregion
	}
}
