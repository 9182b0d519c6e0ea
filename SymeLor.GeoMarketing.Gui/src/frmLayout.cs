using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Zusammenfassung für frmLayout.
	/// </summary>
	internal class frmLayout : frmResource
	{
		private SymeLor.GeoMarketing.RegioControls.LayoutControl _layoutControl1;
		private SymeLor.GeoMarketing.Api.Layout _Layout;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// flag
		/// </summary>
		private bool _Disposed;

		/// <summary>
		/// flag
		/// </summary>
		private bool _IsClosing;

		/// <summary>
		/// flag um zu markieren, dass das LayoutControl gerade am Zeichnen ist
		/// </summary>
		private bool _LayoutControlIsDrawing;

		private frmMain	_mainForm;

		public frmLayout(frmMain mdiParent, SymeLor.GeoMarketing.Api.Layout L, CreateResourceWindowParams crwParams)
		{
			InitializeComponent();
			_IsClosing = false;
			// Restored window parameters, when given, override the designer size before the
			// control is sized to the client area.
			if (crwParams != null) 
			{
				this.Size = crwParams.WindowSize;
			}
			
			this._layoutControl1.Size = this.ClientSize;
			if (crwParams != null) 
			{
				// Automatic sizing is switched off so the restored zoom, zoom type and page
				// position are kept and not recomputed.
				this._layoutControl1.AutoCalcSize = false;
				this._layoutControl1.InitialZoom = crwParams.LayoutZoom;
				this._layoutControl1.InitialZoomType = crwParams.LayoutZoomType;
				this._layoutControl1.InitialLayoutPosition = crwParams.LayoutPosition;
			}

			_Layout = L;
			_mainForm = mdiParent;
			_Disposed = false;
			
			this.MdiParent = mdiParent;
			this.Text = L.Name;
			  
			// Attaching needs the layout set; L must not be null, since its Name is read on the
			// line above.
			LayoutControl.AttachLayout(_Layout);
			LayoutControl.ContextMenuLocked = GuiManager.Instance.IsContextMenuLocked(ApplicationContextMenu.LayoutContextMenu);
			LayoutControl.GuiContext = GuiManager.Instance;
			Closing += new CancelEventHandler(Handle_frmLayout_Closing);
		}

		public SymeLor.GeoMarketing.Api.Layout LayoutClass { get { return _Layout; } }
		public LayoutControl LayoutControl { get { return _layoutControl1; } }

		/// <summary>
		/// Bietet die Möglichkeit, das Map-Control im Nutzungskontext zu verstecken (wenn zum Beispiel ein Fenster
		/// gerade geschlossen wird).
		/// </summary>
		internal override void SetContainedControlVisible(bool visible)
		{
			_layoutControl1.Visible = visible;
		}

		#region TabRessource-Methoden

		/// <summary>
		/// Liefert den eindeutigen Key der der durch die Resource repräsentiert wird (auch bei NewResources)
		/// </summary>
		internal override string ResourceKey
		{
			get 
			{ 
				if (_Layout != null) 
				{
					return _Layout.Key;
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
				if (_Layout != null) 
				{
					return _Layout.Name;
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
				return IconResources.document_earth_16;
			}
		}

		internal override void Enable(bool enable)
		{
			LayoutControl.Enabled = enable;
		}

		internal override string InternalKey
		{
			get { return this.ResourceKey; }
		}
		#endregion

		/// <summary>
		/// bereinigt die von diesem Fenster genutzen Ressourcen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// nur einmal disposen
			if (_Disposed) return;
			IsDisposing = true;
			// Runs before the layout is detached and released, so the active page can still be
			// read from this window.
			GuiManager.Instance.KeepActivePageOfClosingLayout(this);
			_mainForm.SetResourceVisible(_Layout, false);
			
			// Detached before _Layout is cleared and before the base dispose.
			_layoutControl1.DetachLayout();
			_Layout = null;
			
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
			_Disposed = true;
		}

		/// <summary>
		/// macht im Rahmen einer manuellen Größenänderung einen Layout-Refresh
		/// </summary>
		/// <param name="NewWidth">Breite des Layouts</param>
		/// <param name="NewHeight">Höhe des Layouts</param>
		public override void UpdateLayout(int NewWidth,int NewHeight)
		{
			// A zero width or height, as reported when the window is minimized, is ignored so the
			// control keeps its last size.
			if (!_IsClosing && _layoutControl1 != null && NewWidth != 0 && NewHeight != 0)
			{
				_layoutControl1.Location = new System.Drawing.Point(0, 0);
				_layoutControl1.ClientSize = new Size(NewWidth, NewHeight);
			}			
		}
 
		/// <summary>
		/// Flag um zu markieren, dass das LayoutControl gerade am Zeichnen ist
		/// </summary>
		public bool LayoutControlIsDrawingFlag
		{
			set { _LayoutControlIsDrawing = value; }
			get { return _LayoutControlIsDrawing; }
		}
 
		/// <summary>
		/// lässt unter bestimmten Umständen zu, dass eine Message nicht ans Framework geht.
		/// </summary>
		/// <param name="msg">empfangene Windows-Message.</param>
		protected override void WndProc(ref Message msg) 
		{
			// Wenn gerade gezeichnet wird und die Window-Message WM_CLOSE ist,
			// wird die Message nicht verarbeitet.
			if (msg.Msg == 0x10 && _LayoutControlIsDrawing) return;
			// Every other message, and WM_CLOSE while nothing is drawing, goes to the base
			// handling unchanged.
			base.WndProc(ref msg);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLayout));
			this._layoutControl1 = new SymeLor.GeoMarketing.RegioControls.LayoutControl();
			this.SuspendLayout();
			// 
			// _layoutControl1
			// 
			this._layoutControl1.ActiveMap = null;
			this._layoutControl1.AutoCalcSize = true;
			this._layoutControl1.AutoText = null;
			this._layoutControl1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(240)), ((System.Byte)(240)));
			this._layoutControl1.CheckIsHiddenByMaximizedMdiChild = true;
			this._layoutControl1.ClickType = SymeLor.GeoMarketing.Api.LayoutClickType.Select;
			this._layoutControl1.CollectRefreshRects = false;
			this._layoutControl1.ContextMenuLocked = false;
			this._layoutControl1.DoubleClickMaximizeMapAllowed = false;
			this._layoutControl1.DrawControlBorderAndShadow = true;
			this._layoutControl1.GuiContext = null;
			this._layoutControl1.InitialLayoutPosition = new System.Drawing.Point(0, 0);
			this._layoutControl1.InitialZoom = 100F;
			this._layoutControl1.InitialZoomType = SymeLor.GeoMarketing.Api.LayoutZoomType.Custom;
			this._layoutControl1.LayoutPosition = new System.Drawing.Point(27, 16);
			this._layoutControl1.Location = new System.Drawing.Point(12, 9);
			this._layoutControl1.Name = "_layoutControl1";
			this._layoutControl1.RefreshEnabled = true;
			this._layoutControl1.RenderAsync = true;
			this._layoutControl1.ShowMasterPage = false;
			this._layoutControl1.Size = new System.Drawing.Size(227, 243);
			this._layoutControl1.SizeChangedHandlerEnabled = true;
			this._layoutControl1.TabIndex = 0;
			this._layoutControl1.TooltipsEnabled = true;
			this._layoutControl1.VisibleContextMenuToolKeys = null;
			this._layoutControl1.Zoom = 100F;
			this._layoutControl1.ZoomType = SymeLor.GeoMarketing.Api.LayoutZoomType.Custom;
			// 
			// frmLayout
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(240)), ((System.Byte)(240)));
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.Controls.Add(this._layoutControl1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Name = "frmLayout";
			this.Text = "frmLayout";
			this.ResumeLayout(false);

		}

		private void Handle_frmLayout_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try 
			{
				// A forced close, or one already confirmed, skips the dirty prompt so the user is
				// asked at most once.
				if ((CloseWithoutSaveRequest) || (_IsClosing)) 
				{
					e.Cancel = false;
					return;
				}

				if (!GuiManager.ContinueClosingIfDirty(_Layout, null)) 
				{
					// Ressource ist dirty und der Anwender will abbrechen -> dementsprechend den Close abbrechen
					e.Cancel = true;
					return;
				} 
				else 
				{
					e.Cancel = false;
					// Marks the window as closing; from here on UpdateLayout ignores resizes.
					_IsClosing = true;
				}
			}
			catch (Exception ex) 
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
	}
}
