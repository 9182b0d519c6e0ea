using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinDock;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Implementation of IDockableControl.
	/// </summary>
	internal class DockableControl : IDockableControl
	{
		#region Variablen
		/// <summary>Reference to DockManager object</summary>
		private DockManager _DockManager;
		/// <summary>Guid of our DockManager object</summary>
		private Guid _OwnerGuid;
		/// <summary>Key that was given at creation</summary>
		private string _Key;
		/// <summary>Combination of Guid and Key to get an unique string</summary>
		private string _InternalKey;
		/// <summary>Docking position</summary>
		private DockPosition _DockPosition;
		/// <summary>Reference to the control to dock</summary>
		private Control _Control;
		/// <summary>Image of our dockable pane</summary>
		private Image _Image;
		/// <summary>If pane should be visible</summary>
		private bool _IsVisible;
		/// <summary>If pane should be floating</summary>
		private bool _IsFloating;
		/// <summary>If the pane can be closed by pressing the close button</summary>
		private bool _AllowClose;
		/// <summary>if the user is allowed to move the pane</summary>
		private bool _AllowDragging;
		/// <summary>Title text of the pane</summary>
		private string _Text;
		#endregion

		#region Interface implementieren
		/// <summary>
		/// Gets a string that identifies the dockable control
		/// </summary>
		public string Key
		{
			get { return _Key; }
		}
		/// <summary>
		/// Gets or sets the control that should be created.
		/// </summary>
		public Control Control
		{
			get { return _Control; }
			set
			{

				// While the pane is not yet in UltraDockManager, the value is only stored.
				// ControlAddedToUltraDockManager re-applies the other stored settings but not
				// Control or Text.
				DockableControlPane pane = SearchMeInUltraDockManager();

				if (pane != null)
					pane.Control = value;

				_Control = value;

			}
		}
		/// <summary>
		/// Gets or sets the icon that is displayed in the header of the pane.
		/// </summary>
		public Image Image
		{
			get { return _Image; }
			set
			{
				DockableControlPane pane = SearchMeInUltraDockManager();

				if (pane != null)
					pane.Settings.Appearance.Image = value;

				_Image = value;

			}
		}
		/// <summary>
		/// Gets or sets the title of the pane.
		/// </summary>
		public string Text
		{
			get { return _Text; }
			set
			{
				DockableControlPane pane = SearchMeInUltraDockManager();

				if (pane != null)
					pane.Text = value;

				_Text = value;
			}
		}
		/// <summary>
		/// Gets or sets wheter the pane is visible.
		/// </summary>
		public bool IsVisible
		{
			get { return _IsVisible; }
			set
			{
				DockableControlPane pane = SearchMeInUltraDockManager();

				if (pane != null)
				{
					if (value)
					{
						pane.Show();
					}
					else
					{
						pane.Close();
					}
                    
					// The hosted control is forced visible only when showing. Closing leaves its
					// Visible flag as it was.
					if (value && pane.Control != null) pane.Control.Visible = true;
				}
				_IsVisible = value;

			}
		}
		/// <summary>
		/// Gets or sets if pane should be floating or standing in the docking area
		/// </summary>
		public bool IsFloating
		{
			get { return _IsFloating; }
			set
			{
				DockableControlPane pane = SearchMeInUltraDockManager();

				if (pane != null)
				{
					if (value)
					{
						pane.Float(true);
					}
					else
					{
						pane.Dock(true);
					}
				}
				_IsFloating = value;
			}
		}
		/// <summary>
		/// Gets or sets if user may close the pane
		/// </summary>
		public bool AllowClose
		{
			get { return _AllowClose; }
			set
			{
				DockableControlPane pane = SearchMeInUltraDockManager();

				if (pane != null)
					pane.Settings.AllowClose = DockManager.ToDefaultableBoolean(value);

				_AllowClose = value;

			}
		}
		/// <summary>
		/// Gets or sets if user may drag the pane
		/// </summary>
		public bool AllowDragging
		{
			get { return _AllowDragging; }
			set
			{
				DockableControlPane pane = SearchMeInUltraDockManager();

				if (pane != null)
					pane.Settings.AllowDragging = DockManager.ToDefaultableBoolean(value);

				_AllowDragging = value;
			}
		}
		/// <summary>
		/// Gets or sets the initial position to dock the control
		/// </summary>
		public DockPosition DockPosition
		{
			get { return _DockPosition; }
			set
			{
				// An equal value returns before any pane lookup, so re-assigning the stored
				// position leaves the pane where it is.
				if (_DockPosition == value)
					return;

				DockableControlPane pane = SearchMeInUltraDockManager();

				if (pane != null)
				{
					// The pane is detached from its current area before being added to the new
					// one. If no area exists for the new position, the pane stays detached.
					if (pane.Parent != null)
						pane.Parent.Panes.Remove(pane);

					DockAreaPane dap = _DockManager.GetDockAreaPane(value);

					if (dap != null)
						dap.Panes.Add(pane);
				}
				_DockPosition = value;

				// Any docked position clears the floating flag. Choosing Floating leaves
				// _IsFloating unchanged.
				if (_DockPosition != DockPosition.Floating)
					_IsFloating = false;

			}
		}
		/// <summary>
		/// Activate pane and set focus on its control
		/// </summary>
		public bool Activate()
		{
			DockableControlPane pane = SearchMeInUltraDockManager();
			// Returns false while the pane is not in UltraDockManager, otherwise true.
			bool retVal = (null != pane);
			if (retVal) pane.Activate();
			return retVal;
		}
		#endregion


		#region Konstruktor + interne Funktionen + Eigenschaften
		internal DockableControl(DockManager manager, Guid OwnerGuid, string key)
		{
			_DockManager = manager;
			_OwnerGuid = OwnerGuid;
			_Key = key;
			// The combined key is the pane key inside UltraDockManager, so the same key under two
			// owner Guids gives two distinct panes.
			_InternalKey = _DockManager.CreateCombinedKey(_OwnerGuid, _Key);

			// These defaults (floating, visible, closable, draggable) reach the pane only through
			// ControlAddedToUltraDockManager.
			_DockPosition = DockPosition.Floating;
			_IsVisible = true;
			_IsFloating = true;
			_AllowClose = true;
			_AllowDragging = true;
		}


		/// <summary>
		/// Search inside ultradockmanager for pane with our internalkey.
		/// </summary>
		/// <returns>null: Pane not inside dockmanager</returns>
		internal DockableControlPane SearchMeInUltraDockManager()
		{
			// Exists is checked first so that an unknown key yields null instead of going through
			// the indexer.
			if (_DockManager.UltraDockManager.ControlPanes.Exists(_InternalKey))
				return _DockManager.UltraDockManager.ControlPanes[_InternalKey];
			else
				return null;
		}
		/// <summary>
		/// Will be called by DockManager when pane was added to UltraDockManger.
		/// Applies the stored pane properties to the pane.
		/// </summary>
		internal void ControlAddedToUltraDockManager()
		{
			// Each setter now finds the pane and pushes the stored value onto it. IsFloating is
			// applied before DockPosition.
			Image = _Image;
			IsVisible = _IsVisible;
			IsFloating = _IsFloating;
			AllowClose = _AllowClose;
			AllowDragging = _AllowDragging;
			DockPosition position = _DockPosition;
			_DockPosition = DockPosition.Floating;
			DockPosition = position;
		}
		/// <summary>
		/// For quick access to our inner key
		/// </summary>
		internal string InternalKey
		{
			get { return _InternalKey; }
		}
		/// <summary>
		/// Refresh values from the given pane
		/// </summary>
		internal void SynchWithPane(DockableControlPane dcp)
		{
			// This copies pane state back into the fields without writing to the pane, e.g. after
			// the user has moved it. dcp.DockAreaPane must not be null.
			_Image = (Image)dcp.Settings.Appearance.Image;
			_Text = dcp.Text;
			_IsVisible = dcp.IsVisible;
			_IsFloating = (dcp.DockedState == DockedState.Floating);
			_AllowClose = DockManager.ToBool(dcp.Settings.AllowClose);
			_AllowDragging = DockManager.ToBool(dcp.Settings.AllowDragging);
			_DockPosition = DockManager.ToDockPosition(dcp.DockAreaPane.DockedLocation);

		}
		#endregion
	}
}
