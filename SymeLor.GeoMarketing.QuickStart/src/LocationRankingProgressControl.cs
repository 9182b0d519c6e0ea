/*
 * Shows three step labels stacked at the top and a progress bar filling the rest, for a run that
 * creates zones, a map and a report. Start resets the steps, makes the GUI ignore progress events
 * and subscribes to the application's ProgressStart, so each new progress is shown here. Stop must
 * follow to unsubscribe and hand back the earlier ignore setting. Between the two calls the caller
 * marks each step as started and finished.
 */
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.QuickStart
{
    /// <summary>
    /// Progress panel of the location ranking task: the steps create zones, create map and create
    /// report, each marked when done, and a progress bar that follows the application's progress.
    /// </summary>
    internal class LocationRankingProgressControl : UserControl
    {
        /// <summary>
        /// Holds what IgnoreProgressEvents(true) returned in Start, passed back to it in Stop.
        /// </summary>
        private bool _GuiIgnoresProgressEvents;
        private Label lblCreateZones;
        private Label lblCreateMap;
        private Label lblCreateReport;
        private ProgressControl progressControl1;

        public LocationRankingProgressControl()
        {
            lblCreateZones = AddStep(QuickStartTools.GetLocalString("LocationRankingProgress_CreateZones"));
            lblCreateMap = AddStep(QuickStartTools.GetLocalString("LocationRankingProgress_CreateMap"));
            lblCreateReport = AddStep(QuickStartTools.GetLocalString("LocationRankingProgress_CreateReport"));
            progressControl1 = new ProgressControl();
            // the progress takes the room below the three steps (docked after them)
            progressControl1.Dock = DockStyle.Fill;
            Controls.Add(progressControl1);
            // Docking runs in reverse z-order, so bringing the fill control to the front docks it
            // last, and it takes only the space left below the labels.
            progressControl1.BringToFront();
            BackColor = SystemColors.Window;
            BorderStyle = BorderStyle.FixedSingle;
        }

        private Label AddStep(string text)
        {
            Label label = new Label();
            label.Dock = DockStyle.Top;
            label.Text = text;
            // The plain caption is kept in Tag so SetState can rebuild the text with or without a
            // marker.
            label.Tag = text;
            Controls.Add(label);
            // Each new label goes to the front, so it docks after the earlier ones and appears
            // below them: zones, then map, then report.
            label.BringToFront();
            return label;
        }

        public ProgressControl ProgressControl
        {
            get { return progressControl1; }
        }

        public void Start()
        {
            SetState(lblCreateZones, null);
            SetState(lblCreateMap, null);
            SetState(lblCreateReport, null);
            _GuiIgnoresProgressEvents = GuiComponentAccessor.Instance.IgnoreProgressEvents(true);
            QuickStartManager.RegioApplication.ProgressStart += new ProgressHandler(Handle_RegioApplication_ProgressStart);
        }

        public void Stop()
        {
            // A new delegate for the same method and target removes the one added in Start,
            // because delegates compare equal by method and target.
            QuickStartManager.RegioApplication.ProgressStart -= new ProgressHandler(Handle_RegioApplication_ProgressStart);
            GuiComponentAccessor.Instance.IgnoreProgressEvents(_GuiIgnoresProgressEvents);
        }

        internal void StartCreateZones() { SetState(lblCreateZones, false); }
        internal void FinishCreateZones() { SetState(lblCreateZones, true); }
        internal void StartCreateMap() { SetState(lblCreateMap, false); }
        internal void FinishCreateMap() { SetState(lblCreateMap, true); }
        internal void StartCreateReport() { SetState(lblCreateReport, false); }
        internal void FinishCreateReport() { SetState(lblCreateReport, true); }

        /// <summary>
        /// Marks a step as waiting (null), running (false) or done (true), and lets it paint
        /// before the caller goes on.
        /// </summary>
        private void SetState(Label step, bool? done)
        {
            string text = (string)step.Tag;
            // With the caption Create map, done false gives an arrow before it, true gives a check
            // mark, and null gives the bare text.
            step.Text = done == null ? text : (done.Value ? "\u2713 " : "\u2192 ") + text;
            step.Font = new Font(Font, done == false ? FontStyle.Bold : FontStyle.Regular);
            // Pending messages are processed here so the changed caption is painted before the
            // method returns.
            Application.DoEvents();
        }

        private void Handle_RegioApplication_ProgressStart(Progress p)
        {
            // Each progress the application starts while this control is subscribed is attached to
            // this bar.
            progressControl1.Init(p, false);
        }
    }
}
