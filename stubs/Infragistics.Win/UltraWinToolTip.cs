// Stand-in for the Infragistics WinForms library (namespace Infragistics.Win.UltraWinToolTip: tool tips
// with a title per control), written from the program's calls on the plain Windows Forms ToolTip.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinToolTip
{
    /// <summary>The tool tip of one control.</summary>
    public class UltraToolTipInfo
    {
        public UltraToolTipInfo() { Enabled = DefaultableBoolean.True; }
        public UltraToolTipInfo(string toolTipText, ToolTipImage toolTipImage, string toolTipTitle, DefaultableBoolean enabled)
        {
            ToolTipText = toolTipText; ToolTipImage = toolTipImage; ToolTipTitle = toolTipTitle; Enabled = enabled;
        }
        public string ToolTipText { get; set; }
        public string ToolTipTitle { get; set; }
        public ToolTipImage ToolTipImage { get; set; }
        public DefaultableBoolean Enabled { get; set; }
    }

    /// <summary>Shows the tool tips set for controls.</summary>
    public class UltraToolTipManager : Component
    {
        readonly System.Windows.Forms.ToolTip _tip = new System.Windows.Forms.ToolTip();
        readonly Dictionary<Control, UltraToolTipInfo> _infos = new Dictionary<Control, UltraToolTipInfo>();
        Control _shownOn;
        public UltraToolTipManager() { }
        public UltraToolTipManager(IContainer container) { if (container != null) container.Add(this); }
        public ContainerControl ContainingControl { get; set; }
        /// <summary>
        /// This is only stored and the tip always looks like a plain Windows Forms tip, unlike
        /// Infragistics, which draws each display style differently.
        /// </summary>
        public ToolTipDisplayStyle DisplayStyle { get; set; }
        public int InitialDelay { get { return _tip.InitialDelay; } set { _tip.InitialDelay = value; } }
        public int AutoPopDelay { get { return _tip.AutoPopDelay; } set { _tip.AutoPopDelay = value; } }

        public UltraToolTipInfo GetUltraToolTip(Control control)
        {
            UltraToolTipInfo i;
            if (!_infos.TryGetValue(control, out i)) { i = new UltraToolTipInfo(); SetUltraToolTip(control, i); }
            return i;
        }

        /// <summary>Sets the tool tip shown when the mouse rests on the control.</summary>
        public void SetUltraToolTip(Control control, UltraToolTipInfo info)
        {
            _infos[control] = info;
            bool on = info != null && info.Enabled != DefaultableBoolean.False && !string.IsNullOrEmpty(info.ToolTipText);
            _tip.SetToolTip(control, on ? Compose(info) : null);
        }

        /// <summary>
        /// The title becomes just the first line of the plain tip text and ToolTipImage is never
        /// drawn, unlike Infragistics, which shows the title as a separate heading beside the
        /// image.
        /// </summary>
        static string Compose(UltraToolTipInfo info) { return string.IsNullOrEmpty(info.ToolTipTitle) ? info.ToolTipText : info.ToolTipTitle + Environment.NewLine + info.ToolTipText; }

        /// <summary>Shows the control's tool tip now, at the mouse.</summary>
        public void ShowToolTip(Control control)
        {
            UltraToolTipInfo info;
            if (control == null || !_infos.TryGetValue(control, out info) || info == null || string.IsNullOrEmpty(info.ToolTipText)) return;
            Point p = control.PointToClient(Cursor.Position);
            _shownOn = control;
            _tip.Show(Compose(info), control, p.X + 16, p.Y + 16, _tip.AutoPopDelay);
        }

        public void HideToolTip() { if (_shownOn != null && !_shownOn.IsDisposed) _tip.Hide(_shownOn); _shownOn = null; }

        protected override void Dispose(bool disposing) { if (disposing) _tip.Dispose(); base.Dispose(disposing); }
    }
}
