using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Implementation of the <c>CustomRibbonTab</c> interface.
	/// </summary>
	internal class CustomRibbonTab : ICustomRibbonTab
	{
		#region Private variables, constructor

		/// <summary>
		/// Reference to the class containing the custom menu build-up management.
		/// </summary>
		private CustomMenu _CustomMenu;

		/// <summary>
		/// Collection of groups contained on this tab.
		/// </summary>
		private Collection<CustomRibbonTabGroup> _Groups = new Collection<CustomRibbonTabGroup>();

		/// <summary>
		/// Key to identify this ribbon tab.
		/// </summary>
		private String _Key;

		/// <summary>
		/// Zero-based position of this ribbon tab in the collection of tabs.
		/// </summary>
		private Int32 _Position;

		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="cm">Reference to the class containing the custom menu build-up management.</param>
		/// <param name="key">Key for the custom tool.</param>
		internal CustomRibbonTab( CustomMenu cm, String key )
		{
			// The tab keeps its groups itself; group objects reach the menu through this tab
			// reference.
			this._CustomMenu = cm;
			this._Groups = new Collection<CustomRibbonTabGroup>();
			this._Key = key;
		}

		#endregion

		#region ICustomRibbonTab interface methods

		/// <summary>
		/// Returns/Sets whether to allow the ribbon tab to be added to an existing tab during a
		/// merge operation, has no effect on the menu structure.
		/// </summary>
		public Boolean Merge { get; set; }

		/// <summary>
		/// Returns/Sets the zero-based position of this ribbon tab in the collection of tabs.
		/// </summary>
		public Int32 Position
		{
			get { return this._CustomMenu.utmGetTabPosition( this._CustomMenu.CreateCustomKey( this._Key ) ); }
			set { this._CustomMenu.utmSetTabPosition( this._CustomMenu.CreateCustomKey( this._Key ), value ); }
		}

		/// <summary>
		/// Add a group to this ribbon tab.
		/// </summary>
		/// <param name="key">Key for the custom tool.</param>
		public ICustomRibbonTabGroup AddGroup( String key )
		{
			String sGroup = this._CustomMenu.CreateCustomKey( key );
			// Adding an existing key returns the group already held here, so duplicate keys never
			// create a second group object.
			if( this._CustomMenu.utmRibbonGroupExists( this._CustomMenu.CreateCustomKey( this._Key ), sGroup ) )
				return this.GetGroup( key );

			this._CustomMenu.utmAddRibbonGroup( this._CustomMenu.CreateCustomKey( this._Key ), sGroup );

			// The group is created after the ribbon has it, so a new group object always has a
			// ribbon group behind it.
			CustomRibbonTabGroup grp = new CustomRibbonTabGroup( this, key );
			this._Groups.Add( grp );

			return grp;
		}

		/// <summary>
		/// Insert a group to this ribbon tab.
		/// </summary>
		/// <param name="key">Key for the custom tool.</param>
		/// <param name="position">Position where to insert the tool with this ribbon tab.</param>
		public ICustomRibbonTabGroup InsertGroup( String key, Int32 position )
		{
			String sGroup = this._CustomMenu.CreateCustomKey( key );
			if( this._CustomMenu.utmRibbonGroupExists( this._CustomMenu.CreateCustomKey( this._Key ), sGroup ) )
				return this.GetGroup( key );

			// As with adding, the new group is appended to _Groups, so its index here need not
			// equal position on the ribbon.
			this._CustomMenu.utmInsertRibbonGroup( this._CustomMenu.CreateCustomKey( this._Key ), sGroup, position );

			CustomRibbonTabGroup grp = new CustomRibbonTabGroup( this, key );
			this._Groups.Add( grp );

			return grp;
		}

		/// <summary>
		/// Remove a group from this ribbon tab.
		/// </summary>
		/// <param name="key">Key of the group to remove.</param>
		public void RemoveGroup( String key )
		{
			CustomRibbonTabGroup grp = (CustomRibbonTabGroup)this.GetGroup( key );
			if( grp == null )
				return;

			// Tools are removed one by one from index 0, so each tool also leaves the custom menu
			// before the group goes.
			while( grp.ToolCount > 0 )
				grp.RemoveTool( 0 );

			String sGroup = this._CustomMenu.CreateCustomKey( key );
			if( this._CustomMenu.utmRibbonGroupExists( this._CustomMenu.CreateCustomKey( this._Key ), sGroup ) )
				this._CustomMenu.utmRemoveRibbonGroup( this._CustomMenu.CreateCustomKey( this._Key ), sGroup );

			// Only the first group with the key is removed; AddGroup and InsertGroup keep keys
			// unique.
			for( Int32 i = 0; i < this._Groups.Count; i++ )
			{
				if( this._Groups[i].Key == key )
				{
					this._Groups.RemoveAt( i );
					break;
				}
			}
		}

		/// <summary>
		/// Remove a group from this ribbon tab.
		/// </summary>
		/// <param name="index">Index of the group to remove.</param>
		public void RemoveGroup( Int32 index )
		{
			// An out-of-range index is ignored silently rather than throwing.
			if( index < 0 || index >= this._Groups.Count )
				return;

			CustomRibbonTabGroup grp = this._Groups[index];
			if( grp == null )
				return;

			while( grp.ToolCount > 0 )
				grp.RemoveTool( 0 );

			String sGroup = this._CustomMenu.CreateCustomKey( grp.Key );
			if( this._CustomMenu.utmRibbonGroupExists( this._CustomMenu.CreateCustomKey( this._Key ), sGroup ) )
				this._CustomMenu.utmRemoveRibbonGroup( this._CustomMenu.CreateCustomKey( this._Key ), sGroup );

			this._Groups.RemoveAt( index );
		}

		/// <summary>
		/// Returns a reference to a group.
		/// </summary>
		/// <param name="index">Index of the group.</param>
		/// <returns>Returns a reference to the group or <c>null</c> if not existing.</returns> 
		public ICustomRibbonTabGroup GetGroup( Int32 index )
		{
			if( index < 0 || index >= this._Groups.Count )
				return null;

			return this._Groups[index];
		}

		/// <summary>
		/// Returns a reference to a group.
		/// </summary>
		/// <param name="key">Key of the group.</param>
		/// <returns>Returns a reference to the group or <c>null</c> if not existing.</returns>
		public ICustomRibbonTabGroup GetGroup( String key )
		{
			// Key comparison is ordinal and case-sensitive; null is returned when no group
			// matches.
			for( Int32 i = 0; i < this._Groups.Count; i++ )
			{
				if( this._Groups[i].Key == key )
					return this._Groups[i];
			}

			return null;
		}

		/// <summary>
		/// Returns the number of groups contained by this ribbon tab.
		/// </summary>
		public Int32 GroupCount
		{
			get { return this._Groups.Count; }
		}

		/// <summary>
		/// Returns the key set for the custom ribbon tab.
		/// </summary>
		public String Key
		{
			get { return this._Key; }
		}

		/// <summary>
		/// Returns a reference to the custom menu containing this ribbon tab.
		/// </summary>
		public ICustomMenu CustomMenu
		{
			get { return this._CustomMenu; }
		}

		/// <summary>
		/// Returns/Sets the title/caption of the custom ribbon tab.
		/// </summary>
		public String Text
		{
			set { this._CustomMenu.utmRibbonTabProps_SetText( this._CustomMenu.CreateCustomKey( this._Key ), value ); }
			get { return this._CustomMenu.utmRibbonTabProps_GetText( this._CustomMenu.CreateCustomKey( this._Key ) ); }
		}

		/// <summary>
		/// Returns/Sets if the ribbon tab is visible.
		/// </summary>
		public Boolean Visible
		{
			set { this._CustomMenu.utmRibbonTabProps_SetVisible( this._CustomMenu.CreateCustomKey( this._Key ), value ); }
			get { return this._CustomMenu.utmRibbonTabProps_GetVisible( this._CustomMenu.CreateCustomKey( this._Key ) ); }
		}

		#endregion
	}
}
