using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Implementation of the <c>CustomToolbar</c> interface.
	/// </summary>
	internal class CustomToolbar : ICustomToolbar
	{
		#region Private variables, constructor

		/// <summary>
		/// Reference to the class containing the custom menu build-up management.
		/// </summary>
		private CustomMenu _CustomMenu;

		/// <summary>
		/// Collection of items contained on this toolbar.
		/// </summary>
		private Collection<CustomTool> _Tools = new Collection<CustomTool>();

		/// <summary>
		/// Collection of instances created for the items contained on this toolbar.
		/// </summary>
		private Collection<Collection<Infragistics.Win.UltraWinToolbars.ToolBase>> _ToolInstances = new Collection<Collection<Infragistics.Win.UltraWinToolbars.ToolBase>>();

		/// <summary>
		/// Key to identify this toolbar.
		/// </summary>
		private string _Key;

		/// <summary>
		/// Identifies whether this tool is visible as main menu.
		/// </summary>
		private bool _IsMainMenu;

		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="gm">Reference to the class containing the custom menu build-up management.</param>
		/// <param name="key">Key for the custom tool.</param>
		internal CustomToolbar( CustomMenu gm, string key )
		{
			// The menu reference must be set before any other member runs, since every tool and
			// property call goes through it and its custom-key scheme.
			_CustomMenu = gm;
			_Tools = new Collection<CustomTool>();
			_Key = key;
			// A new toolbar is never the main menu; AddToMainMenu is the only place that sets this
			// flag to true.
			_IsMainMenu = false;
		}

		#endregion

		#region ICustomMenu interface methods

		/// <summary>
		/// Add a tool to this toolbar.
		/// </summary>
		/// <param name="key">Key for the custom tool.</param>
		/// <param name="tooltype">Type of tool.</param>
		/// <param name="ts">Defines whether this tool is visible or hidden (default is visible).</param>
		/// <returns>Returns the newly added tool.</returns>
		public ICustomTool AddTool( string key, CustomToolType tooltype, MenuToolState ts )
		{
			// The tool is registered with the custom menu first, then its toolbar instances are
			// created; both lists grow together so that an index into _Tools also addresses
			// _ToolInstances.
			CustomTool ct = this._CustomMenu.AddTool( tooltype, key, ts );
			this._Tools.Add( ct );

			// Both keys pass through CreateCustomKey, so the toolbar layer only ever sees custom
			// keys, never the plain keys callers use.
			Collection<Infragistics.Win.UltraWinToolbars.ToolBase> tools = this._CustomMenu.utmAddToolToToolbar( this._CustomMenu.CreateCustomKey( this._Key ), this._CustomMenu.CreateCustomKey( key ) );
			// One entry per added tool, even if the returned collection is empty; the separator
			// and removal code rely on this one-to-one pairing by index.
			this._ToolInstances.Add( tools );

			return ct;
		}

		/// <summary>
		/// Insert a tool at the specified position.
		/// </summary>
		/// <param name="ct">Tool to insert.</param>
		/// <param name="position">Position where to insert the tool with this toolbar group.</param>
		public void InsertTool( ICustomTool ct, Int32 position )
		{
			// Only key, type and state are copied; a new tool is built rather than the passed
			// instance being reused.
			this.InsertTool( ct.Key, ct.ToolType, ct.ToolState, position );
		}

		/// <summary>
		/// Insert a tool at the specified position.
		/// </summary>
		/// <param name="key">Key for the custom tool.</param>
		/// <param name="tooltype">Type of tool.</param>
		/// <param name="ts">Defines whether this tool is visible or hidden (default is visible).</param>
		/// <param name="position">Position where to insert the tool with this toolbar group.</param>
		/// <returns>Returns the newly inserted tool.</returns>
		public ICustomTool InsertTool( string key, CustomToolType tooltype, MenuToolState ts, Int32 position )
		{
			// The tool is placed in _Tools at the same position the toolbar uses, so the list
			// order here follows the displayed order after an insert.
			CustomTool ct = this._CustomMenu.AddTool( tooltype, key, ts );
			Int32 listPos = ( position >= 0 && position <= this._Tools.Count ) ? position : this._Tools.Count;
			this._Tools.Insert( listPos, ct );

			Collection<Infragistics.Win.UltraWinToolbars.ToolBase> tools = this._CustomMenu.utmInsertToolInToolbar( this._CustomMenu.CreateCustomKey( this._Key ), this._CustomMenu.CreateCustomKey( key ), position );
			this._ToolInstances.Insert( listPos, tools );

			return ct;
		}

		/// <summary>
		/// Add a tool to this toolbar.
		/// </summary>
		/// <param name="ct">Tool to add.</param>
		public void AddTool( ICustomTool ct )
		{
			this.AddTool( ct.Key, ct.ToolType, ct.ToolState );
		}

		/// <summary>
		/// Remove a tool from this toolbar.
		/// </summary>
		/// <param name="index">Index of the tool to remove.</param>
		public void RemoveTool( Int32 index )
		{
			if( index < 0 || index >= this._Tools.Count )
				return;

			CustomTool ct = this._Tools[index];
			// A menu tool is emptied first, always removing index 0 until no child tools remain,
			// so nested tools are released before their parent.
			if( ct.ToolType == CustomToolType.PopupTool )
			{
				while( ct.ToolCount > 0 )
					ct.RemoveTool( 0 );
			}

			String sTool = this._CustomMenu.CreateCustomKey( ct.Key );
			String sBar = this._CustomMenu.CreateCustomKey( this._Key );
			// The toolbar is checked by key, but removal there is by index; this assumes the
			// toolbar order matches _Tools.
			if( this._CustomMenu.utmToolbarToolExists( sBar, sTool ) )
				this._CustomMenu.utmRemoveToolFromToolbar( sBar, index );

			// Both lists are shortened at the same index to keep them paired, and only then is the
			// tool dropped from the custom menu by key.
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
		/// Returns the number of tools contained by this toolbar group.
		/// </summary>
		public Int32 ToolCount
		{
			get { return this._Tools.Count; }
		}

		/// <summary>
		/// Returns the key set for the toolbar.
		/// </summary>
		public String Key
		{
			get { return this._Key; }
		}

		/// <summary>
		/// Returns a reference to the custom menu containing this toolbar.
		/// </summary>
		public ICustomMenu CustomMenu
		{
			get { return this._CustomMenu; }
		}

		/// <summary>
		/// Add toolbars to the main windows menu. By default all toolbars are part of the main window menu,
		/// but if this method is called first, then only the specified toolbar is accessible from the main window menu.
		/// </summary>
		/// <param name="ToolPositions">Defines where to place the tools in the main window menu (optional).</param>
		public void AddToMainMenu( Int32[] ToolPositions )
		{
			// Calling this twice is a no-op, so ToolPositions from a second call are ignored.
			if( this._IsMainMenu )
				return;

			// Every other toolbar gives up main-menu status first, so at most one toolbar is the
			// main menu at a time.
			for( Int32 i = 0; i < this._CustomMenu.ToolbarCount; i++ )
			{
				CustomToolbar ct = (CustomToolbar)this._CustomMenu.GetToolbar( i );
				if( ct.Key != this.Key )
					ct.RemoveFromMainMenu();
			}

			// The flag is set only after the toolbar has been switched, so it never claims
			// main-menu status before that call has run.
			this._CustomMenu.utmToolbarIsMainMenu( this._CustomMenu.CreateCustomKey( this._Key ), true, ToolPositions );
			this._IsMainMenu = true;
		}
		/// <summary>
		/// Does nothing unless this toolbar is the main menu; positions are passed as null when
		/// clearing.
		/// </summary>
		public void RemoveFromMainMenu()
		{
			if( !this._IsMainMenu )
				return;

			this._CustomMenu.utmToolbarIsMainMenu( this._CustomMenu.CreateCustomKey( this._Key ), false, null );
			this._IsMainMenu = false;
		}

		/// <summary>
		/// Returns/Sets the row in which the toolbar is displayed when docked.
		/// </summary>
		public Int32 DockedRow
		{
			set { this._CustomMenu.utmToolbarProps_SetDockedRow( this._CustomMenu.CreateCustomKey( this._Key ), value ); }
			get { return this._CustomMenu.utmToolbarProps_GetDockedRow( this._CustomMenu.CreateCustomKey( this._Key ) ); }
		}

		/// <summary>
		/// Returns/Sets the text displayed for the toolbar in the "Customize toolbar" dialog.
		/// </summary>
		public String Text
		{
			set { this._CustomMenu.utmToolbarProps_SetText( this._CustomMenu.CreateCustomKey( this._Key ), value ); }
			get { return this._CustomMenu.utmToolbarProps_GetText( this._CustomMenu.CreateCustomKey( this._Key ) ); }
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
			// Only the first instance is read; the result is false for an empty instance list or
			// missing instance properties.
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
			// All instances of the tool are updated, so the separator shows the same wherever the
			// tool appears.
			foreach( Infragistics.Win.UltraWinToolbars.ToolBase t in tb )
			{
				if( t.InstanceProps != null )
					t.InstanceProps.IsFirstInGroup = show;
			}
		}

		/// <summary>
		/// Returns/Sets if the current toolbar is visible.
		/// </summary>
		public Boolean Visible
		{
			set { this._CustomMenu.utmToolbarProps_SetVisible( this._CustomMenu.CreateCustomKey( this.Key ), value ); }
			get { return this._CustomMenu.utmToolbarProps_GetVisible( this._CustomMenu.CreateCustomKey( this.Key ) ); }
		}

		/// <summary>
		/// Returns/Sets if the current toolbar is visible in the customizer dialog when a user wants to assign a toolbar to the menu.
		/// </summary>
		public Boolean VisibleInCustomizer
		{
			set { this._CustomMenu.utmToolbarProps_SetVisibleInCustomizer( this._CustomMenu.CreateCustomKey( this.Key ), value ); }
			get { return this._CustomMenu.utmToolbarProps_GetVisibleInCustomizer( this._CustomMenu.CreateCustomKey( this.Key ) ); }
		}

		#endregion
	}
}
