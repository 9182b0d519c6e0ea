using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Implementation of the <c>CustomRibbonTabGroup</c> interface.
	/// </summary>
	internal class CustomRibbonTabGroup : ICustomRibbonTabGroup
	{
		#region Private variables, constructor

		/// <summary>
		/// Reference to the class containing the custom menu build-up management.
		/// </summary>
		private CustomMenu _CustomMenu;

		/// <summary>
		/// Collection of items contained in this ribbon group.
		/// </summary>
		private Collection<CustomTool> _Tools = new Collection<CustomTool>();

		/// <summary>
		/// Collection of instances created for the items contained on this ribbon group.
		/// </summary>
		private Collection<Collection<Infragistics.Win.UltraWinToolbars.ToolBase>> _ToolInstances = new Collection<Collection<Infragistics.Win.UltraWinToolbars.ToolBase>>();

		/// <summary>
		/// Key to identify this ribbon group.
		/// </summary>
		private String _Key;

		/// <summary>
		/// Reference to the ribbon tab containing this ribbon group.
		/// </summary>
		private CustomRibbonTab _CustomRibbonTab;

		/// <summary>
		/// Class construcor.
		/// </summary>
		/// <param name="tab">Reference to the ribbon tab containing this ribbon group.</param>
		/// <param name="key">Key identifying the ribbon group.</param>
		internal CustomRibbonTabGroup( CustomRibbonTab tab, String key )
		{
			// The tab must already be linked to its custom menu, since the menu reference is taken
			// from it by cast.
			this._CustomRibbonTab = tab;
			this._CustomMenu = (CustomMenu)tab.CustomMenu;
			this._Tools = new Collection<CustomTool>();
			this._Key = key;
		}

		#endregion

		#region ICustomRibbonTabGroup interface methods

		/// <summary>
		/// Add a tool to this ribbon group.
		/// </summary>
		/// <param name="key">Key for the custom tool.</param>
		/// <param name="tooltype">Type of tool.</param>
		/// <param name="ts">Defines whether this tool is visible or hidden (default is visible).</param>
		/// <returns>Returns the newly added tool.</returns>
		public ICustomTool AddTool( String key, CustomToolType tooltype, MenuToolState ts )
		{
			CustomTool ct = this._CustomMenu.AddTool( tooltype, key, ts );
			this._Tools.Add( ct );

			// Ribbon groups are addressed by tab and group key together, so both go through
			// CreateCustomKey along with the tool key.
			Collection<Infragistics.Win.UltraWinToolbars.ToolBase> tools = this._CustomMenu.utmAddToolToRibbonGroup( this._CustomMenu.CreateCustomKey( this._CustomRibbonTab.Key ), this._CustomMenu.CreateCustomKey( this._Key ), this._CustomMenu.CreateCustomKey( key ) );
			// Kept in step with _Tools: one instance list per tool, at the same index.
			this._ToolInstances.Add( tools );

			return ct;
		}

		/// <summary>
		/// Add a tool to this ribbon group.
		/// </summary>
		/// <param name="ct">Tool to add.</param>
		public void AddTool( ICustomTool ct )
		{
			this.AddTool( ct.Key, ct.ToolType, ct.ToolState );
		}

		/// <summary>
		/// Insert a tool at the specified position.
		/// </summary>
		/// <param name="key">Key for the custom tool.</param>
		/// <param name="tooltype">Type of tool.</param>
		/// <param name="ts">Defines whether this tool is visible or hidden (default is visible).</param>
		/// <param name="position">Position where to insert the tool with this ribbon group.</param>
		/// <returns>Returns the newly added tool.</returns>
		public ICustomTool InsertTool( String key, CustomToolType tooltype, MenuToolState ts, Int32 position )
		{
			CustomTool ct = this._CustomMenu.AddTool( tooltype, key, ts );
			// The tool is placed in _Tools at the same position the ribbon uses, so indexes here
			// follow the displayed order.
			Int32 listPos = ( position >= 0 && position <= this._Tools.Count ) ? position : this._Tools.Count;
			this._Tools.Insert( listPos, ct );

			Collection<Infragistics.Win.UltraWinToolbars.ToolBase> tools = this._CustomMenu.utmInsertToolInRibbonGroup( this._CustomMenu.CreateCustomKey( this._CustomRibbonTab.Key ), this._CustomMenu.CreateCustomKey( this._Key ), this._CustomMenu.CreateCustomKey( key ), position );
			this._ToolInstances.Insert( listPos, tools );

			return ct;
		}

		/// <summary>
		/// Insert a tool at the specified position.
		/// </summary>
		/// <param name="ct">Tool to insert.</param>
		/// <param name="position">Position where to insert the tool with this ribbon group.</param>
		public void InsertTool( ICustomTool ct, Int32 position )
		{
			this.InsertTool( ct.Key, ct.ToolType, ct.ToolState, position );
		}

		/// <summary>
		/// Remove a tool from this ribbon group.
		/// </summary>
		/// <param name="index">Index of the tool to remove.</param>
		public void RemoveTool( Int32 index )
		{
			if( index < 0 || index >= this._Tools.Count )
				return;

			CustomTool ct = this._Tools[index];
			// Child tools of a menu are released first, always from index 0, until none remain.
			if( ct.ToolType == CustomToolType.PopupTool )
			{
				while( ct.ToolCount > 0 )
					ct.RemoveTool( 0 );
			}

			String sTool = this._CustomMenu.CreateCustomKey( ct.Key );
			String sTab = this._CustomMenu.CreateCustomKey( this._CustomRibbonTab.Key );
			String sBar = this._CustomMenu.CreateCustomKey( this._Key );
			// Unlike the toolbar, the ribbon group removes the tool by key, so the removal does
			// not depend on the displayed order.
			if( this._CustomMenu.utmRibbonGroupToolExists( sTab, sBar, sTool ) )
				this._CustomMenu.utmRemoveToolFromRibbonGroup( sTab, sBar, sTool );

			// Both lists lose the same index to stay paired before the tool is dropped from the
			// menu by key.
			this._Tools.RemoveAt( index );
			this._ToolInstances.RemoveAt( index );
			this._CustomMenu.RemoveTool( ct.Key );
		}

		/// <summary>
		/// Returns the tool specified by the index.
		/// </summary>
		/// <param name="index">Index of the tool to return.</param>
		/// <returns>Returns the requested tool or <c>null</c> if the index is invalid.</returns>
		public ICustomTool GetTool( Int32 index )
		{
			if( index < 0 || index >= this._Tools.Count )
				return null;

			return this._Tools[index];
		}

		/// <summary>
		/// Returns the number of tools contained by this ribbon group.
		/// </summary>
		public Int32 ToolCount
		{
			get { return this._Tools.Count; }
		}

		/// <summary>
		/// Returns the key set for the custom ribbon tab group.
		/// </summary>
		public String Key
		{
			get { return this._Key; }
		}

		/// <summary>
		/// Returns a reference to the custom menu containing this ribbon group.
		/// </summary>
		public ICustomMenu CustomMenu
		{
			get { return this._CustomMenu; }
		}

		/// <summary>
		/// Returns/Sets the title/caption of the ribbon group.
		/// </summary>
		public String Text
		{
			set { this._CustomMenu.utmRibbonTabGroupProps_SetText( this._CustomMenu.CreateCustomKey( this._CustomRibbonTab.Key ), this._CustomMenu.CreateCustomKey( this._Key ), value ); }
			get { return this._CustomMenu.utmRibbonTabGroupProps_GetText( this._CustomMenu.CreateCustomKey( this._CustomRibbonTab.Key ), this._CustomMenu.CreateCustomKey( this._Key ) ); }
		}

		/// <summary>
		/// Returns/Sets if the ribbon group is visible.
		/// </summary>
		public Boolean Visible
		{
			set { this._CustomMenu.utmRibbonTabGroupProps_SetVisible( this._CustomMenu.CreateCustomKey( this._CustomRibbonTab.Key ), this._CustomMenu.CreateCustomKey( this._Key ), value ); }
			get { return this._CustomMenu.utmRibbonTabGroupProps_GetVisible( this._CustomMenu.CreateCustomKey( this._CustomRibbonTab.Key ), this._CustomMenu.CreateCustomKey( this._Key ) ); }
		}

		/// <summary>
		/// Returns whether a separator bar is shown before the tool specified by its index.
		/// </summary>
		/// <param name="index">Index of tool.</param>
		public Boolean IsSeparatorVisibleBeforeTool( Int32 index )
		{
			if( index < 0 || index >= this._ToolInstances.Count )
				return false;

			Collection<Infragistics.Win.UltraWinToolbars.ToolBase> tb = this._ToolInstances[index];
			// The first instance stands for all of them, since ShowSeparatorBeforeTool sets every
			// instance alike.
			return ( tb.Count > 0 && tb[0].InstanceProps != null && tb[0].InstanceProps.IsFirstInGroup );
		}

		/// <summary>
		/// Displays or removes the separator bar before the tool specified by its index.
		/// </summary>
		/// <param name="index">Index of tool.</param>
		/// <param name="show">Show (true) or hide (false) the separator.</param>
		public void ShowSeparatorBeforeTool( Int32 index, Boolean show )
		{
			if( index < 0 || index >= this._ToolInstances.Count )
				return;

			Collection<Infragistics.Win.UltraWinToolbars.ToolBase> tb = this._ToolInstances[index];
			foreach( Infragistics.Win.UltraWinToolbars.ToolBase t in tb )
			{
				if( t.InstanceProps != null )
					t.InstanceProps.IsFirstInGroup = show;
			}
		}

		/// <summary>
		/// When true, then if the GeoMarketing window can recede, this ribbon group aligns with the corresponding border.
		/// <c>StringAlignment.near</c> aligns with the left border.
		/// <c>StringAlignment.center</c> aligns with the center border.
		/// <c>StringAlignment.far</c> aligns with the right border.
		/// The tools inside the ribbon group can be arranged in a horizontal layout when the alignment is set
		/// to <c>StringAlignment.far</c> and the corresponsinding flag is set.
		/// </summary>
		public StringAlignment GroupAlignment
		{
			set { this._CustomMenu.utmSetRibbonGroupAlignment( this._CustomMenu.CreateCustomKey( this._CustomRibbonTab.Key ), this._CustomMenu.CreateCustomKey( this._Key ), value ); }
			get { return this._CustomMenu.utmGetRibbonGroupAlignment( this._CustomMenu.CreateCustomKey( this._CustomRibbonTab.Key ), this._CustomMenu.CreateCustomKey( this._Key ) ); }
		}

		/// <summary>
		/// Specifies if the ribbon group is in a horizontal layout.
		/// </summary>
		/// <remarks>
		/// When true, then the tools inside the ribbon are arranged in a horizontal layout and not in a grid, has only effect if
		/// the alignment is <c>StringAlignment.far</c>.
		/// </remarks>
		public Boolean IsInHorizontalLayout
		{
			set { this._CustomMenu.utmSetRibbonGroupIsInHorizontalLayout( this._CustomMenu.CreateCustomKey( this._CustomRibbonTab.Key ), this._CustomMenu.CreateCustomKey( this._Key ), value ); }
			get { return this._CustomMenu.utmGetRibbonIsInHorizontalLayout( this._CustomMenu.CreateCustomKey( this._CustomRibbonTab.Key ), this._CustomMenu.CreateCustomKey( this._Key ) ); }
		}

		/// <summary>
		/// Returns the desired view for the tool specified by its index inside the ribbon.
		/// </summary>
		/// <param name="index">Index of the tool.</param>
		/// <returns>Returns the desired view or <c>unspecified</c> if the tool index is invalid or the view is not set.</returns>
		public ToolViewOnRibbon GetToolViewOfTool( Int32 index )
		{
			if( index < 0 || index >= this._ToolInstances.Count )
				return ToolViewOnRibbon.unspecified;

			Collection<Infragistics.Win.UltraWinToolbars.ToolBase> tb = this._ToolInstances[index];
			if( tb.Count > 0 )
			{
				// Large maps to large, Normal to smallWithText and ImageOnly to
				// smallWithTextGroupingText; any other size, including Default, reads as
				// unspecified.
				switch( tb[0].InstanceProps.PreferredSizeOnRibbon )
				{
					case Infragistics.Win.UltraWinToolbars.RibbonToolSize.Large:
						return ToolViewOnRibbon.large;
					case Infragistics.Win.UltraWinToolbars.RibbonToolSize.Normal:
						return ToolViewOnRibbon.smallWithText;
					case Infragistics.Win.UltraWinToolbars.RibbonToolSize.ImageOnly:
						return ToolViewOnRibbon.smallWithTextGroupingText;
					default:
						return ToolViewOnRibbon.unspecified;
				}
			}

			return ToolViewOnRibbon.unspecified;
		}

		/// <summary>
		/// Set the desired view for the tool specified by its index inside the ribbon.
		/// </summary>
		/// <param name="index">Index of the tool.</param>
		/// <param name="view">Desired view for the tool.</param>
		public void SetToolViewOfTool( Int32 index, ToolViewOnRibbon view )
		{
			if( index < 0 || index >= this._ToolInstances.Count )
				return;

			Collection<Infragistics.Win.UltraWinToolbars.ToolBase> tb = this._ToolInstances[index];
			if( tb.Count > 0 )
			{
				// Every instance gets the same size, so reading the first one later reflects the
				// whole tool.
				foreach( Infragistics.Win.UltraWinToolbars.ToolBase t in tb )
				{
					switch( view )
					{
						case ToolViewOnRibbon.large:
							t.InstanceProps.PreferredSizeOnRibbon = Infragistics.Win.UltraWinToolbars.RibbonToolSize.Large;
							break;
						case ToolViewOnRibbon.smallWithText:
							t.InstanceProps.PreferredSizeOnRibbon = Infragistics.Win.UltraWinToolbars.RibbonToolSize.Normal;
							break;
						case ToolViewOnRibbon.smallWithTextGroupingText:
							t.InstanceProps.PreferredSizeOnRibbon = Infragistics.Win.UltraWinToolbars.RibbonToolSize.ImageOnly;
							break;
						// unspecified and any other value set Default, which reads back as
						// unspecified.
						default:
							t.InstanceProps.PreferredSizeOnRibbon = Infragistics.Win.UltraWinToolbars.RibbonToolSize.Default;
							break;
					}
				}
			}
		}

		/// <summary>
		/// Returns the mininum desired view for the tool specified by its index inside the ribbon.
		/// </summary>
		/// <param name="index">Index of the tool.</param>
		/// <returns>Returns the desired view or <c>unspecified</c> if the tool index is invalid or the view is not set.</returns>
		public ToolViewOnRibbon GetMinimumToolViewOfTool( Int32 index )
		{
			if( index < 0 || index >= this._ToolInstances.Count )
				return ToolViewOnRibbon.unspecified;

			Collection<Infragistics.Win.UltraWinToolbars.ToolBase> tb = this._ToolInstances[index];
			if( tb.Count > 0 )
			{
				// The same mapping as the preferred size, read from the minimum size of the first
				// instance.
				switch( tb[0].InstanceProps.MinimumSizeOnRibbon )
				{
					case Infragistics.Win.UltraWinToolbars.RibbonToolSize.Large:
						return ToolViewOnRibbon.large;
					case Infragistics.Win.UltraWinToolbars.RibbonToolSize.Normal:
						return ToolViewOnRibbon.smallWithText;
					case Infragistics.Win.UltraWinToolbars.RibbonToolSize.ImageOnly:
						return ToolViewOnRibbon.smallWithTextGroupingText;
					default:
						return ToolViewOnRibbon.unspecified;
				}
			}

			return ToolViewOnRibbon.unspecified;
		}

		/// <summary>
		/// Set the minimum desired view for the tool specified by its index inside the ribbon.
		/// </summary>
		/// <param name="index">Index of the tool.</param>
		/// <param name="view">Desired view for the tool.</param>
		public void SetMinimumToolViewOfTool( Int32 index, ToolViewOnRibbon view )
		{
			if( index < 0 || index >= this._ToolInstances.Count )
				return;

			Collection<Infragistics.Win.UltraWinToolbars.ToolBase> tb = this._ToolInstances[index];
			if( tb.Count > 0 )
			{
				// The minimum size is applied to every instance, mirroring SetToolViewOfTool.
				foreach( Infragistics.Win.UltraWinToolbars.ToolBase t in tb )
				{
					switch( view )
					{
						case ToolViewOnRibbon.large:
							t.InstanceProps.MinimumSizeOnRibbon = Infragistics.Win.UltraWinToolbars.RibbonToolSize.Large;
							break;
						case ToolViewOnRibbon.smallWithText:
							t.InstanceProps.MinimumSizeOnRibbon = Infragistics.Win.UltraWinToolbars.RibbonToolSize.Normal;
							break;
						case ToolViewOnRibbon.smallWithTextGroupingText:
							t.InstanceProps.MinimumSizeOnRibbon = Infragistics.Win.UltraWinToolbars.RibbonToolSize.ImageOnly;
							break;
						default:
							t.InstanceProps.MinimumSizeOnRibbon = Infragistics.Win.UltraWinToolbars.RibbonToolSize.Default;
							break;
					}
				}
			}
		}

		#endregion
	}
}
