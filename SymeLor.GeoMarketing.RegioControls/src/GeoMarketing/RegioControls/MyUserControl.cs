/*
 * Passes command keys to an attached LayoutControl before normal key handling, and can turn off
 * background painting. LayoutControl must be assigned before any key arrives, because
 * ProcessCmdKey calls it directly.
 */
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.RegioControls
{
    class MyUserControl : System.Windows.Forms.UserControl
    {
        private LayoutControl _LayoutControl;
        internal LayoutControl LayoutControl
        {
            get { return _LayoutControl; }
            set { _LayoutControl = value; }
        }

        private bool _PaintBackgroundEventEnabled = true;
        internal bool PaintBackgroundEventEnabled
        {
            get { return _PaintBackgroundEventEnabled; }
            set { _PaintBackgroundEventEnabled = value; }
        }

        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
        {
            // A true result marks the key as handled, so base processing is skipped.
            if (_LayoutControl.ProcessKey(keyData))
            {
                return true;
            }
            else
            {
                return base.ProcessCmdKey(ref msg, keyData);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // When false, the background is not filled before painting.
            if (_PaintBackgroundEventEnabled)
            {
                base.OnPaintBackground(e);
            }
        }
    }
}
