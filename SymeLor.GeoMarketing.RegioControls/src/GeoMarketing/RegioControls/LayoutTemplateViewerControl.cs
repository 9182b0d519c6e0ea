/*
 * Shows a layout and lets the user select only elements whose type is in a configurable list. A
 * left click finds the element under the pointer and selects it if its type is allowed. Holding
 * Shift keeps the existing selection. Mouse moves do nothing.
 */
#region  Using directives

#region  Namespaces
using System;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;


#endregion

#endregion


namespace SymeLor.GeoMarketing.RegioControls {
	public class LayoutTemplateViewerControl : LayoutControl {
		#region  Class data
		private RgLayoutElementType[] _SelectableElementTypes;
		private System.ComponentModel.IContainer components;
		#endregion

		#region  Standard functions
		#region  Constructor/Destructor

		public LayoutTemplateViewerControl() {
			InitializeComponent();
		}

		#region  Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}
		#endregion
		#endregion

		#endregion


		#region  Public functions
		/// <summary>
		/// The setter stores its own copy, so later changes to the caller's array have no effect
		/// here. Null and an empty array both make every element unselectable.
		/// </summary>
		public RgLayoutElementType[] SelectableElementTypes {
			get { return _SelectableElementTypes; }
			set {
				if (value != null) {
					_SelectableElementTypes = new RgLayoutElementType[value.Length];
					if (value.Length > 0) {
						value.CopyTo(_SelectableElementTypes, 0);
					}
				} else {
					_SelectableElementTypes = null;
				}
			}
		}


		#endregion


		#region  Array functions
		/// <summary>
		/// Does a linear search of the allowed types and returns false when no list is set.
		/// </summary>
		private bool IsSelectable(RgLayoutElementType et) {
			if (_SelectableElementTypes == null) {
				return false;
			}

			for (int i=0; i<_SelectableElementTypes.Length; i++) {
				if (et == _SelectableElementTypes[i]) {
					return true;
				}
			}
			return false;
		}
		#endregion


		#region  Event functions

		protected override void Handle_pictLayout_MouseDown(Object sender, MouseEventArgs e) {
			if (ApiLayout==null || e.Button!=MouseButtons.Left) {
				return;
			}

			System.Drawing.Point pLayout = DisplayContext.ToLayout(new System.Drawing.Point(e.X,e.Y));
			// EndLayoutSelection runs even when nothing is selected, so a plain click on empty
			// space or on a disallowed element still leaves the selection cleared.
			BeginLayoutSelection();

			// Without Shift the click replaces the selection; with Shift the hit element is added
			// to it.
			if  ( !Tools.IsShiftKeyDown() ) {
				ClearSelection();
			}

			LayoutElement le = ActivePage.GetElementAt(pLayout);
			if (le!=null  &&  IsSelectable(le.Type)) {
				SelectElement(le.Key, true);
			}
			EndLayoutSelection();
		}

		// mouse move
		protected override void Handle_pictLayout_MouseMove(Object sender, MouseEventArgs e) {
			// no mouse handler is active
		}


		#endregion
		#region  IDisposable Members
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Owned components are released only on explicit disposal, but the base class is
			// called in both cases.
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
	}
}
