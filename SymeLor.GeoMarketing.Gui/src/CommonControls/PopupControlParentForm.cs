/*
 * Top-level window that hosts popup content. It is shown without a taskbar button, and its window
 * styles are replaced in CreateParams. ControlComboBox sets its location and shows and hides it.
 */
using System.Drawing;
using System.Windows.Forms;


namespace SymeLor.GeoMarketing.Gui.CommonControls
{
    internal class PopupControlParentForm : Form
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Outer size used when the window handle is created. It stays 0 x 0, which keeps the base
        /// size, until SetClientSize is called.
        /// </summary>
        private Size _windowSize = new Size(0, 0);

        #region private static class WindowsMessages

        private static class WindowsMessages
        {
            public static readonly int WM_SIZE = 0x5;
        }
        #endregion

        #region private static class WindowStyles

        private static class WindowStyles
        {
            public static readonly int WS_THICKFRAME = 0x40000;
            public static readonly int WS_BORDER = 0x800000;
            public static readonly int WS_CHILD = 0x40000000;
          
            public static readonly int WS_EX_NOACTIVATE = 0x08000000;
            public static readonly int WS_EX_TOOLWINDOW = 0x80;
           
            public static readonly int WS_POPUP = unchecked((int)0x80000000);
        }
        #endregion

        public void SetClientSize(Size newSize)
        {
            ClientSize = newSize;
            // The stored outer size is 2 pixels larger in each dimension than the client size, so
            // 200 x 100 gives 202 x 102. Only CreateParams reads it, so it affects handles created
            // afterwards.
            this._windowSize = new Size(newSize.Width + 2, newSize.Height + 2);
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // The style is assigned rather than combined, so all of the base form's style bits
                // are replaced; only the extended tool-window bit is added to the base extended
                // style.
                cp.Style = WindowStyles.WS_BORDER | WindowStyles.WS_CHILD
                    | WindowStyles.WS_POPUP;
                cp.ExStyle |= WindowStyles.WS_EX_TOOLWINDOW;
                // The stored size is applied only when both dimensions are non-zero.
                if (this._windowSize.Width != 0 && this._windowSize.Height != 0)
                {
                    cp.Width = this._windowSize.Width;
                    cp.Height = this._windowSize.Height;
                }

                return cp;
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
        }
        #region Construction

        public PopupControlParentForm()
        {
            InitializeComponent();
            this.StartPosition = FormStartPosition.Manual;
            this.ShowInTaskbar = false;
            
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PopupControlParentForm));
            this.SuspendLayout();
            // 
            // PopupControlParentForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "PopupControlParentForm";
            this.ResumeLayout(false);
        }
    }
}
