/*
 * Fills a bordered panel with a localized result text built from a positioning mode and two
 * counts, and forwards clicks on the error-details link as the ShowErrorDetailsClicked event.
 * InitializeGeocode must run before the panel shows a result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.QuickStart
{
    /// <summary>
    /// Result panel of an import: how many rows were positioned and how many were not; the link
    /// to the error details shows only when there are errors.
    /// </summary>
    internal class ResultDisplayControl : UserControl
    {
        private Label lblResult;
        private LinkLabel lnkShowErrorDetails;

        public event EventHandler ShowErrorDetailsClicked;

        public ResultDisplayControl()
        {
            lblResult = new Label();
            lblResult.Dock = DockStyle.Top;
            lblResult.Height = 60;
            lnkShowErrorDetails = new LinkLabel();
            lnkShowErrorDetails.Dock = DockStyle.Top;
            lnkShowErrorDetails.Text = QuickStartTools.GetLocalString("ResultDisplayControl_ShowErrorDetails");
            lnkShowErrorDetails.LinkClicked += Handle_lnkShowErrorDetails_LinkClicked;
            // Docked-top controls added last are laid out first, so adding the link before the
            // label places the label above the link.
            Controls.Add(lnkShowErrorDetails);
            Controls.Add(lblResult);
            BackColor = SystemColors.Window;
            BorderStyle = BorderStyle.FixedSingle;
        }

        public void InitializeGeocode(PositioningMode positioningMode, int matchedCount, int errorCount)
        {
            // The resource key ends with the enum value's name, and the text receives the matched
            // count and then the error count as its arguments.
            lblResult.Text = QuickStartTools.GetLocalString("ResultDisplayControl_Result_" + positioningMode, matchedCount, errorCount);
            lnkShowErrorDetails.Visible = errorCount > 0;
        }

        private void Handle_lnkShowErrorDetails_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // When nothing is subscribed, the click is ignored.
            if (ShowErrorDetailsClicked != null)
                ShowErrorDetailsClicked(this, EventArgs.Empty);
        }
    }
}
