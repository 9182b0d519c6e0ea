using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// A cancel button that, while attached, takes over the progress of cancellable operations
    /// from the status bar: it fills with the progress, and a click cancels it.
    /// </summary>
    internal class ProgressButton : Button, IProgressSink
    {
        private Progress _Progress;

        /// <summary>
        /// Registers the button with the GuiManager as a progress display.
        /// </summary>
        public void Attach()
        {
            GuiManager.Instance.AddProgressSink(this);
        }

        public void Detach()
        {
            GuiManager.Instance.RemoveProgressSink(this);
            _Progress = null;
            Invalidate();
        }

        protected override void OnClick(EventArgs e)
        {
            if (_Progress != null)
                _Progress.CancelAll();
            base.OnClick(e);
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);
            if (_Progress != null && _Progress.Maximum > _Progress.Minimum)
            {
                float part = (float)(_Progress.Value - _Progress.Minimum) / (_Progress.Maximum - _Progress.Minimum);
                part = Math.Max(0f, Math.Min(1f, part));
                Rectangle r = new Rectangle(2, Height - 5, (int)((Width - 4) * part), 3);
                pevent.Graphics.FillRectangle(SystemBrushes.Highlight, r);
            }
        }

        void IProgressSink.Start(Progress prg)
        {
            _Progress = prg;
            Refresh();
        }

        void IProgressSink.Step(Progress prg)
        {
            _Progress = prg;
            Refresh();
        }

        void IProgressSink.Reset(Progress prg)
        {
            _Progress = null;
            Refresh();
        }

        /// <summary>
        /// Only progresses that can be cancelled are shown here.
        /// </summary>
        bool IProgressSink.IsAcceptable(Progress prg)
        {
            return prg.CanCancel;
        }
    }
}
