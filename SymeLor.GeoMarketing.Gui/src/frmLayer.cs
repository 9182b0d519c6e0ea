/*
 * Shows one layer's data in a table inside an MDI child window, with a table design view that sits
 * on top of the table and can be switched on and off. The constructor attaches the layer to the
 * table control and passes its cell-edit, paste and context-menu events on to the main form's
 * GuiManager. Closing first turns the design view off, which can offer to create pending links. It
 * then asks GuiManager whether a changed layer may be closed, and sets _IsClosing once the close
 * goes ahead. Dispose runs only once: it hides the resource in the main form, detaches both
 * controls from the layer and disposes them.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Gui.Controls;
using Infragistics.Win.UltraWinGrid;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Zusammenfassung für frmLayer.
	/// </summary>
	internal class frmLayer : frmResource
	{
		private System.ComponentModel.Container components = null;

		private LayerTableControl _layerTableControl1;
		private SymeLor.GeoMarketing.Api.Layer _Layer;
		private frmMain	_mainForm;
		/// <summary>
		/// Set by the Closing handler once the close goes ahead; after that UpdateLayout and Enable
		/// leave the child controls untouched, and a repeated Closing passes straight through.
		/// </summary>
		private bool _IsClosing;
		private SymeLor.GeoMarketing.Gui.Controls.TableDesign _tableDesign;

		/// <summary>
		/// flag
		/// </summary>
		private bool _Disposed;

		/// <summary>
		/// L must not be null, since its Name becomes the caption; the context-menu lock state is
		/// read from GuiManager for the layer browse menu.
		/// </summary>
		public frmLayer(frmMain mdiParent, SymeLor.GeoMarketing.Api.Layer L)
		{
			InitializeComponent();
			_IsClosing = false;
			_Layer = L;
			_mainForm = mdiParent;
			_Disposed = false;

			this.MdiParent = mdiParent;
			this.Text = L.Name;

			_layerTableControl1.AttachLayer(_Layer);
			_layerTableControl1.ContextMenuLocked = this.GuiManager.IsContextMenuLocked(ApplicationContextMenu.LayerBrowseContextMenu);
			
			// Cell edit and paste events go straight to the main form's GuiManager, which may
			// cancel them through the CancelEventArgs.
			_layerTableControl1.BeginEditCell += new GuiComponentAccessor.BeginEditCellHandler(Handle_layerTableControl1_BeginEditCell);
			_layerTableControl1.BeforePasteValue += new GuiComponentAccessor.BeforePasteValueHandler(Handle_layerTableControl1_BeforePasteValue);
			_layerTableControl1.ShowContextMenu += new LayerTableControl.ShowContextMenuHandler(Handle_layerTableControl1_ShowContextMenu);

			Closing += new CancelEventHandler(Handle_frmLayer_Closing);
		}

		/// <summary>
		/// Setting only acts on a change. Turning it off while visible first offers to create
		/// links, but only when PendingLinkCount is above zero and the user agrees; it then hides
		/// and detaches the design. Turning it on attaches the table control's current layer and
		/// shows the design. Setting the current value again does nothing.
		/// </summary>
		public bool DesignViewEnabled
		{
			get { return _tableDesign.Visible; }
			set 
			{
				if (_tableDesign.Visible) 
				{
					if (value == false) 
					{
						if ((_tableDesign.PendingLinkCount > 0) && (GuiMessages.Ask(GuiManager.StringTable.Get("AskCreatePendingLinks")))) 
						{
							_tableDesign.CreateLinks();
						}
						_tableDesign.Visible = false;
						_tableDesign.DetachLayer();
					}
				} 
				else 
				{
					if (value == true) 
					{
						_tableDesign.AttachLayer(this.LayerTableControl.Layer);
						_tableDesign.Visible = true;
					}
				}
			}
		}

		public SymeLor.GeoMarketing.Api.Layer LayerClass { get { return _Layer; } }
		public LayerTableControl LayerTableControl { get { return _layerTableControl1; } }
		public TableDesign TableDesign { get { return _tableDesign; } }

		/// <summary>
		/// macht im Rahmen einer manuellen Größenänderung einen Layout-Refresh
		/// </summary>
		/// <param name="NewWidth">Breite des Layouts</param>
		/// <param name="NewHeight">Höhe des Layouts</param>
		public override void UpdateLayout(int NewWidth,int NewHeight)
		{
			// Both controls are placed at the origin and stretched to the full given size, so they
			// cover the same area.
			if (!_IsClosing )
			{
				if (_layerTableControl1 != null)
				{
					_layerTableControl1.Location = new System.Drawing.Point(0, 0);
					_layerTableControl1.ClientSize = new Size(NewWidth, NewHeight);
				}
			}
			if (!_IsClosing)
			{
				if (_tableDesign != null)
				{
					// Brought to front before it is sized, so when it is visible the design view
					// covers the table.
					_tableDesign.BringToFront();
					_tableDesign.Location = new System.Drawing.Point(0,0);
					_tableDesign.ClientSize = new Size(NewWidth, NewHeight);
				}
			}
		}
 
		/// <summary>
		/// bereinigt die von diesem Fenster genutzen Ressourcen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// nur einmal disposen
			if (_Disposed) return;
			// The layer is detached from both controls and the reference cleared before the
			// controls are disposed; _Disposed is set only at the very end, so a second call
			// returns at the guard.
			IsDisposing = true;
			_mainForm.SetResourceVisible(_Layer, false);

			_layerTableControl1.DetachLayer();
			_tableDesign.DetachLayer();
			_Layer = null;
		
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			if (_layerTableControl1 != null)
			{
				_layerTableControl1.Dispose();
				_layerTableControl1 = null;
			}
							
			if (_tableDesign != null)
			{
				_tableDesign.Dispose();
				_tableDesign = null;
			}
			base.Dispose( disposing );
			_Disposed = true;
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLayer));
			this._layerTableControl1 = new SymeLor.GeoMarketing.Gui.LayerTableControl();
			this._tableDesign = new SymeLor.GeoMarketing.Gui.Controls.TableDesign();
			this.SuspendLayout();
			// 
			// _layerTableControl1
			// 
			this._layerTableControl1.ContextMenuLocked = false;
			this._layerTableControl1.Location = new System.Drawing.Point(172, 159);
			this._layerTableControl1.Name = "_layerTableControl1";
			this._layerTableControl1.Size = new System.Drawing.Size(188, 171);
			this._layerTableControl1.TabIndex = 0;
			// 
			// _tableDesign
			// 
			this._tableDesign.Location = new System.Drawing.Point(456, 50);
			this._tableDesign.Name = "tableDesign1";
			this._tableDesign.Size = new System.Drawing.Size(246, 170);
			this._tableDesign.TabIndex = 1;
			this._tableDesign.Visible = false;
			// 
			// frmLayer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.ClientSize = new System.Drawing.Size(714, 407);
			this.Controls.Add(this._tableDesign);
			this.Controls.Add(this._layerTableControl1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "frmLayer";
			this.Text = "frmLayer";
			this.ResumeLayout(false);

		}
		/// <summary>
		/// Bietet die Möglichkeit, das Layer-Control im Nutzungskontext zu verstecken (wenn zum Beispiel ein Fenster
		/// gerade geschlossen wird).
		/// </summary>
		internal override void SetContainedControlVisible(bool visible)
		{
			LayerTableControl.Visible = visible;
		}

		private void Handle_layerTableControl1_BeginEditCell(Layer Layer, int ObjectIndex, int ColumnIndex, CancelEventArgs e)
		{
			_mainForm.GuiManager.OnBeginEditCell(Layer, ObjectIndex, ColumnIndex, e);
		}

		private void Handle_layerTableControl1_BeforePasteValue(Layer Layer, int ObjectIndex, int ColumnIndex, CancelEventArgs e)
		{
			_mainForm.GuiManager.OnBeforePasteValue(Layer, ObjectIndex, ColumnIndex, e);
		}

		private void Handle_layerTableControl1_ShowContextMenu(int columnIndex, LayerTableControl sender)
		{
			// Activating first makes this window the active MDI child before GuiManager shows the
			// layer table context menu for the clicked column.
			this.Activate();
			// Kontextmenu auf die Position von ContextManager zeigen lassen
			_mainForm.GuiManager.ContextMenus.ShowLayerTableContextMenu(sender, columnIndex);
		}
		
		private void Handle_frmLayer_Closing(object sender, CancelEventArgs e)
		{
			try 
			{
				// The design view is switched off before any other check, so pending links are
				// offered even if the close is later cancelled or forced.
				DesignViewEnabled = false;
				// A forced close, or a second Closing after the user has already agreed, skips the
				// check for unsaved changes.
				if ((CloseWithoutSaveRequest) || (_IsClosing)) 
				{
					e.Cancel = false;
					return;
				}
				// A false result means the user stopped the close, so Cancel is set and _IsClosing
				// stays false for a later attempt.
				if (!GuiManager.ContinueClosingIfDirty(_Layer, null)) 
				{
					// Ressource ist dirty und der Anwender will abbrechen -> dementsprechend den Close abbrechen
					e.Cancel = true;
					return;
				} 
				else 
				{
					e.Cancel = false;
					_IsClosing = true;
				}
			} 
			catch (Exception ex) 
			{
				// Exceptions are reported instead of propagating; e.Cancel keeps whatever value
				// was set before the throw.
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		#region TabRessource-Methoden

		/// <summary>
		/// Liefert den eindeutigen Key der der durch die Resource repräsentiert wird (auch bei NewResources)
		/// </summary>
		internal override string ResourceKey
		{
			get 
			{ 
				// Returns an empty string once Dispose has cleared _Layer.
				if (_Layer != null) 
				{
					return _Layer.Key;
				} 
				else 
				{
					return "";
				}
			}
		}

		/// <summary>
		/// Displaytext der Resource (z. B. für Tab-Beschriftung)
		/// </summary>
		internal override string DisplayText
		{
			get 
			{ 
				if (_Layer != null) 
				{
					return _Layer.Name;
				} 
				else 
				{
					return "";
				}
			}
		}
		internal override System.Drawing.Image DisplayImage
		{
			get 
			{ 
				return IconResources.window_table_16;
			}
		}

		internal override void Enable(bool enable)
		{
			if (_IsClosing == false) 
			{
				if (_layerTableControl1 != null) 
				{
					_layerTableControl1.Enabled = enable;
				}
			}
			if (_IsClosing == false) 
			{
				if (_tableDesign != null) 
				{
					_tableDesign.Enabled = enable;
				}
			}
		}

		internal override string InternalKey
		{
			// Same as ResourceKey, so it also becomes empty after disposal.
			get { return this.ResourceKey; }
		}
		#endregion

	}
}
