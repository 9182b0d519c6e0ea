/*
 * Wraps an UltraStatusBar whose panels are addressed by fixed index. It shows status, mouse
 * position, extent, scale and track text, drives a throttled progress bar and raises Cancel from a
 * panel button. The constructor grabs the progress bar and clears the text panels, so the panel
 * layout must already exist. InitProgress saves the current status text and ResetProgress restores
 * it, so the two bracket a run, with ProgressValue set in between. Save and Load exchange panel
 * widths as a count followed by one int per panel.
 */
using System;
using System.IO;

using Infragistics.Win.UltraWinStatusBar;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;

namespace SymeLor.GeoMarketing.Gui
{
    class StatusBar
    {
        public event EventHandler Cancel;

        /// <summary>
        /// Panel indices must match the order of panels defined on the UltraStatusBar, since every
        /// access goes through Panels[index].
        /// </summary>
        private const int PANEL_STATUS = 0;
        private const int PANEL_PROGRESS = 1;
        private const int PANEL_CANCEL = 2;
        private const int PANEL_MOUSEPOSITION = 3;
        private const int PANEL_EXTENT = 4;
        private const int PANEL_MAP_SCALE = 5;
        private const int PANEL_TRACKINFO = 6;
        private const int PANEL_NAVIGATION = 7;

        private Infragistics.Win.UltraWinStatusBar.UltraStatusBar _usBar;
        private int _Step;
        private int _StepSum;
        private System.Windows.Forms.ProgressBar _ProgressBar;
        private float _RefreshStep = 0.05f;
        private string _statusTextBeforeProgress = "";
        private bool _progressInitialized;

        public StatusBar(UltraStatusBar usb)
        {
            _usBar = usb;
            _Step = 0;
            _StepSum = 0;
            _RefreshStep = 0.05f;
            // Throws InvalidCastException if the progress panel's control is not a ProgressBar;
            // the MapScaleComboBox getter has the same requirement.
            _ProgressBar = (System.Windows.Forms.ProgressBar)_usBar.Panels[PANEL_PROGRESS].Control;
            _usBar.Panels[PANEL_STATUS].Text = "";
            _usBar.Panels[PANEL_STATUS].WrapText = Infragistics.Win.DefaultableBoolean.False;
            _usBar.Panels[PANEL_MOUSEPOSITION].Text = "";
            _usBar.Panels[PANEL_MOUSEPOSITION].WrapText = Infragistics.Win.DefaultableBoolean.False;
            _usBar.Panels[PANEL_EXTENT].Text = "";
            _usBar.Panels[PANEL_EXTENT].WrapText = Infragistics.Win.DefaultableBoolean.False;
            _usBar.Panels[PANEL_TRACKINFO].Text = "";
            _usBar.Panels[PANEL_TRACKINFO].WrapText = Infragistics.Win.DefaultableBoolean.False;
            _usBar.ButtonClick += new PanelEventHandler(eh_usBar_ButtonClick);
            _usBar.ShowToolTips = true;
            _usBar.Panels[PANEL_NAVIGATION].SizingMode = PanelSizingMode.Fixed;
            // The navigation panel is pinned to its control's width, which is why Load never
            // restores a width for this panel.
            _usBar.Panels[PANEL_NAVIGATION].Width = Controls.StatusbarNavigation.ControlSizeInStatusBar;
            _usBar.Panels[PANEL_NAVIGATION].MinWidth = Controls.StatusbarNavigation.ControlSizeInStatusBar;

            CancelButtonEnabled = false;

            InitStrings();
        }

        public void InitProgress(int min, int max, string text)
        {
            _ProgressBar.Minimum = min;
            _ProgressBar.Maximum = max;
            _statusTextBeforeProgress = _usBar.Panels[PANEL_STATUS].Text;
            _usBar.Panels[PANEL_STATUS].Text = text;
            // Updates are throttled to steps of range times _RefreshStep: min 0, max 200 and step
            // 0.05 give _Step 10 and a first threshold of 10. A range under 20 truncates _Step to
            // 0, so every value at or above min is shown.
            _Step = (int)((max - min) * _RefreshStep);
            _StepSum = min + _Step;
            _progressInitialized = true;
        }
        public void ResetProgress()
        {
            // Without a prior InitProgress there is no saved text, and restoring it would blank
            // the status panel.
            if (!_progressInitialized)
            {
                return;
            }

            _ProgressBar.Value = _ProgressBar.Minimum;
            _usBar.Panels[PANEL_STATUS].Text = _statusTextBeforeProgress;
            _statusTextBeforeProgress = "";
            _Step = 0;
            _StepSum = 0;
            // Restores the default, so a custom ProgressRefreshStep has to be set again before
            // each InitProgress that should use it.
            _RefreshStep = 0.05f;
            _progressInitialized = false;
        }

        public int ProgressValue
        {
            set
            {
                // With _Step 10 and threshold 10, value 5 is ignored, and value 12 is shown and
                // moves the threshold to 20. The threshold advances only one step per update, so
                // after a jump to 50 the next value of 21 is shown too. Shown values are clamped
                // to the bar's range.
                if (value < _StepSum)
                    return;
                _StepSum += _Step;
                _ProgressBar.Value = System.Math.Max(_ProgressBar.Minimum, System.Math.Min(_ProgressBar.Maximum, value));
            }
        }

        public float ProgressRefreshStep
        {
            get { return _RefreshStep; }
            set { _RefreshStep = value; }
        }

        public bool CancelButtonEnabled
        {
            get { return _usBar.Panels[PANEL_CANCEL].Visible; }
            set { _usBar.Panels[PANEL_CANCEL].Visible = value; }
        }


        public UltraStatusBar UltraStatusBar
        {
            get
            {
                return _usBar;
            }
        }
        #region serialization

        public void Save(System.IO.FileStream fs)
        {
            // Layout is a 4-byte panel count, then one 4-byte width per panel, in BitConverter's
            // platform byte order.
            byte[] len = BitConverter.GetBytes(_usBar.Panels.Count);
            fs.Write(len, 0, len.Length);

            for (int i = 0; i < _usBar.Panels.Count; i++)
            {
                byte[] bwidth = BitConverter.GetBytes(_usBar.Panels[i].Width);
                fs.Write(bwidth, 0, len.Length);
            }
        }


        public void Load(System.IO.FileStream fs)
        {
            int len = 0;
            int width = 0;
            byte[] blen = BitConverter.GetBytes(len);
            byte[] bwidth = BitConverter.GetBytes(width);

            // Reads every stored width even when the file holds more panels than the bar, so the
            // stream ends up past this block; the extra widths are dropped.
            fs.Read(blen, 0, blen.Length);
            len = BitConverter.ToInt32(blen, 0);

            for (int i = 0; i < len; i++)
            {
                fs.Read(bwidth, 0, bwidth.Length);
                width = BitConverter.ToInt32(bwidth, 0);

                if (i < _usBar.Panels.Count && i != PANEL_NAVIGATION)
                {
                    _usBar.Panels[i].Width = width;
                }
            }
        }
        #endregion

        public void EnableNavigation(bool enable)
        {
            _usBar.Panels[PANEL_NAVIGATION].Control.Enabled = enable;
        }

        private void InitStrings()
        {
            _usBar.Panels[PANEL_CANCEL].Text = GuiManager.StringTable.Get("btnCancel_Text");
        }

        public void ShowMousePosition(string text)
        {
            _usBar.Panels[PANEL_MOUSEPOSITION].Text = text;
            _usBar.Panels[PANEL_MOUSEPOSITION].ToolTipText = text;
            _usBar.Refresh();
        }
        public void ShowMapScale(string text)
        {
            _usBar.Panels[PANEL_MAP_SCALE].Text = text;
            _usBar.Panels[PANEL_MAP_SCALE].ToolTipText = GuiManager.StringTable.Get("str_StatusbarTooltip_MapScale") + text;
            _usBar.Refresh();
        }
        public void ShowExtent(string text, bool MapExtent)
        {
            string tooltip;
            // The tooltip prefix depends on whether the text describes the map extent or the size
            // and position of the selected objects.
            if (MapExtent)
                tooltip = GuiManager.StringTable.Get("str_StatusbarTooltip_MapExtent");
            else
                tooltip = GuiManager.StringTable.Get("str_StatusbarTooltip_SizePos_SelectedObjects");
            _usBar.Panels[PANEL_EXTENT].Text = text;
            _usBar.Panels[PANEL_EXTENT].ToolTipText = tooltip + text;
            _usBar.Refresh();
        }
        public void ShowTrackInfo(string text)
        {
            _usBar.Panels[PANEL_TRACKINFO].Text = text;
            _usBar.Refresh();
        }

        public void ShowStatus(string text)
        {
            _usBar.Panels[PANEL_STATUS].Text = text;
            _usBar.Panels[PANEL_STATUS].ToolTipText = text;
            _usBar.Refresh();
        }

        public MapScaleComboBox MapScaleComboBox
        {
            get { return (MapScaleComboBox)_usBar.Panels[PANEL_MAP_SCALE].Control; }
        }

        #region EVENT HANDLER

        private void eh_usBar_ButtonClick(object sender, PanelEventArgs e)
        {
            // Only the cancel panel's button raises Cancel; button clicks on other panels are
            // ignored.
            if (e.Panel.Equals(_usBar.Panels[PANEL_CANCEL]))
            {
                if (Cancel != null)
                    Cancel(this, new EventArgs());
            }
        }
        #endregion
    }
}
