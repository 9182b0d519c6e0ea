using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;

namespace SymeLor.GeoMarketing.Gui
{
    // Parent-Form für Karten bzw. Tabellen (d.h. für alle öffenlichen Ressourcen)
    public class frmResource : System.Windows.Forms.Form
    {
        private bool _CloseWithoutSaveRequest;
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.FormWindowState _LastWindowState;
        private System.Windows.Forms.FormWindowState _InitialWindowState = System.Windows.Forms.FormWindowState.Maximized;
        private bool _Disposing;
        private bool _updateContentOnFormShown;
        private bool _initiallyHiddenByMaximizedChild;
        private bool _showingMultiple;


        internal frmResource()
        {
            InitializeComponent();

            _CloseWithoutSaveRequest = false;
            _LastWindowState = FormWindowState.Normal;
            this.Load += new EventHandler(handle_frmResource_Load);
            this.Shown += new EventHandler(handle_frmResource_Shown);
            this.Activated += new EventHandler(handle_frmResource_Activated);
        }

        /// <summary>
        /// Prepares showing the form in a multiple showing operation.
        /// Particularly, when showing a layout form, all updates are suspended
        /// until the Shown-event which is then called after showing the forms.
        /// Then all updates are resumed and the layout form is updated.
        /// </summary>
        public void PrepareShowMultiple()
        {
            // For layout forms, layout is suspended and the control is hidden until the Shown
            // event. WndProc also skips resize handling while _updateContentOnFormShown is set.
            if (this is frmLayout)
            {
                this._updateContentOnFormShown = true;
                ((frmLayout)this).LayoutControl.SuspendLayout();
                ((frmLayout)this).LayoutControl.Visible = false;
            }

            this._showingMultiple = true;
        }

        public bool InitiallyHiddenByMaximizedChild
        {
            get { return this._initiallyHiddenByMaximizedChild; }
            set { this._initiallyHiddenByMaximizedChild = value; }
        }

        public FormWindowState InitialWindowState
        {
            get { return this._InitialWindowState; }
            set { this._InitialWindowState = value; }
        }

        public void RestoreWindowState()
        {
            this.WindowState = this._LastWindowState;
        }

        public virtual void UpdateLayout(int NewWidth, int NewHeight)
        {
            //frmLayout will override this
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private const int WM_SIZE = 0x0005;

        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);
            // Mono's X11 driver sends no WM_SIZE, only the position change that gives the form its
            // new client size; that size goes through the WM_SIZE handling below.
            if (Type.GetType("Mono.Runtime") != null && IsHandleCreated)
            {
                Message size = Message.Create(Handle, WM_SIZE, (IntPtr)(int)WindowState, (IntPtr)((ClientSize.Height << 16) | ClientSize.Width));
                WndProc(ref size);
            }
        }

        protected override void WndProc(ref System.Windows.Forms.Message msg)
        {
            // Next/previous document commands are consumed even when the GUI is disabled. The
            // default MDI window switch never runs.
            const int SC_PREVIOUSMDIPARENTWINDOW = 0xf050; // Dokument vorherige
            const int SC_NEXTMDIPARENTWINDOW = 0xf040; // Dokument nächste
            const int WM_SYSCOMMAND = 0x112;

            const int WM_CLOSE = 0x0010;

            // Ctrl+Shift+Tab und Ctrl+Tab an die einzelnen Dokumente durchreichen (anderes Verhalten als beim Hauptfenster)
            long low = msg.WParam.ToInt64();
            if (msg.Msg == WM_SYSCOMMAND)
            {
                if (low == SC_NEXTMDIPARENTWINDOW)
                {
                    if (this.GuiManager != null && this.GuiManager.GUIEnabled)
                    {
                        this.GuiManager.ShowNextChildForm();
                    }
                    return;
                }
                else if (low == SC_PREVIOUSMDIPARENTWINDOW)
                {
                    if (this.GuiManager != null && this.GuiManager.GUIEnabled)
                    {
                        this.GuiManager.ShowPreviousChildForm();
                    }
                    return;
                }

            }

            if (msg.Msg == WM_SIZE)
            {
                // lParam holds the client width in the low word and the height in the high word.
                // For example, 0x01F40320 gives 800 by 500.
                int NewWidth = SymeLor.GeoMarketing.Shared.Tools.LoWord(msg.LParam.ToInt32());
                int NewHeight = SymeLor.GeoMarketing.Shared.Tools.HiWord(msg.LParam.ToInt32());
                bool isMaximized = (low == (long)FormWindowState.Maximized);

                if (this._updateContentOnFormShown) {
                    base.WndProc(ref msg);
                    return;
                }

                // A minimized state is never recorded, so RestoreWindowState returns to the normal
                // or maximized state.
                if (low != (long)FormWindowState.Minimized)
                {
                    this._LastWindowState = this.WindowState;
                }

                if (low == (long)FormWindowState.Normal)
                {
                    // The base handler runs first so the form already has its new size when
                    // DocumentResized is called. Other documents are notified only when none is
                    // maximized and no multiple show is in progress; otherwise only this form is
                    // laid out (sent behind a maximized one, it would keep the maximized size, as
                    // un-maximizing a window at an unchanged size passes no WM_SIZE on under Mono).
                    base.WndProc(ref msg);

                    if (this.GuiManager != null)
                    {
                        if (!(this.GuiManager.IsAnyFormMaximized) && !_showingMultiple)
                        {
                            this.GuiManager.DocumentResized(this, isMaximized, NewWidth, NewHeight);
                            this.GuiManager.RefreshHiddenChilds();
                        }
                        else
                        {
                            this.UpdateLayout(NewWidth, NewHeight);
                        }
                        return;
                    }

                }
                else if (this.GuiManager != null)
                {
                    base.WndProc(ref msg);
                    this.GuiManager.DocumentResized(this, isMaximized, NewWidth, NewHeight);
                    return;
                }
            }

            if (msg.Msg == WM_CLOSE)
            {
                // Closing is ignored while the GUI is disabled.
                if (this.GuiManager != null && !this.GuiManager.GUIEnabled) return;
            }

            base.WndProc(ref msg);

        }

        #region Handling von Load und Shown

        private void handle_frmResource_Load(object sender, EventArgs e)
        {
            try
            {
                this.ShowIcon = false;
            }
            catch (System.Exception ex)
            {
                SymeLor.GeoMarketing.Gui.GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void handle_frmResource_Shown(object sender, EventArgs e)
        {
            if (this is frmLayout)
            {
                // UpdateLayout runs with the final client size before layout resumes. The control
                // is shown again only if PrepareShowMultiple hid it.
                this.UpdateLayout(this.ClientSize.Width, this.ClientSize.Height);
                ((frmLayout)this).LayoutControl.ResumeLayout();
                this._updateContentOnFormShown = false;

                if (this._showingMultiple)
                {
                    ((frmLayout)this).LayoutControl.Visible = true;
                }
            }

            this._showingMultiple = false;
        }

        private void handle_frmResource_Activated(object sender, EventArgs e)
        {
            // A layout restored behind a maximized window is brought forward without a resize the
            // WM_SIZE handling passes on, so it is laid out to its client size and refreshed here,
            // once.
            if (this._initiallyHiddenByMaximizedChild)
            {
                this.UpdateLayout(this.ClientSize.Width, this.ClientSize.Height);
                ((frmLayout)this).LayoutControl.RefreshLayout();
                this._initiallyHiddenByMaximizedChild = false;
            }
        }
        #endregion

        #region Properties
        internal bool CloseWithoutSaveRequest
        {
            get { return _CloseWithoutSaveRequest; }
            set { _CloseWithoutSaveRequest = value; }
        }

        internal virtual bool PerformLayoutRequiredBeforeFocus()
        {
            return true; //alle geerbten Klassen überschreiben diese Funktion
        }
        internal virtual void SetContainedControlVisible(bool visible)
        {
            // Geerbte Klassen sollen das überschreiben
        }

        // Die Eigenschaften sollten von Kindformularen überschrieben werden
        internal virtual string ResourceKey
        {
            get { return ""; }
        }
        internal virtual string DisplayText
        {
            get { return this.Text; }
        }
        internal virtual Image DisplayImage
        {
            get { return null; }
        }
        internal virtual void Enable(bool enable)
        {
            // Wird von geerbten Klassen überschrieben, um optisch zu zeigen, wenn mit Maus Elemente des
            // Formulars gesperrt sind (z.B. und am besten in frmLayout)
        }

        internal bool IsDisposing
        {
            set { _Disposing = value; }
            get { return _Disposing; }
        }

		internal virtual string InternalKey
		{
			get { return "";}
		}

        internal GuiManager GuiManager
        {
            get 
            { 
                // The cast requires the MDI parent to be a frmMain. This returns null when the
                // form has no MDI parent.
                frmMain main = (frmMain)MdiParent;
                if (main != null)
                {
                    return main.GuiManager;
                }
                return null;
            }
        }


        #endregion

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmResource));
            this.SuspendLayout();
            // 
            // frmResource
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmResource";
            this.ShowIcon = false;
            this.Text = "frmResource";
            this.ResumeLayout(false);

        }
    }
}
