/*
 * Form that displays the values passed to Set: four strings in labels, plus two lists, one of left
 * limits and one of raster positions.
 */
using System.Windows.Forms;
using System.Collections.ObjectModel;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19.HistogramControlHelpers;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.v19
{
    internal partial class frmTest : Form
    {
        public frmTest()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both lists are cleared and refilled on each call rather than appended to. A raster
        /// position with Value 5 and XPosition 12 appears as "5 ; 12". Neither collection may be
        /// null, since each is iterated directly.
        /// </summary>
        public void Set(string bmpPos, string pbPos, string roundedValue, string exactValue, string[] leftLimits, ReadOnlyCollection<DisplayValueCalculator.RasterPosition> rasterPositions)
        {
            lblBmpPos.Text = bmpPos;
            lblPBPos.Text = pbPos;
            lblRoundedValue.Text = roundedValue;
            lblExactValue.Text = exactValue;
            lbLeftLimits.Items.Clear();
            for (int i = 0; i < leftLimits.Length; i++)
            {
                lbLeftLimits.Items.Add(leftLimits[i]);
            }
            lbRasterPositions.Items.Clear();
            for (int i = 0; i < rasterPositions.Count; i++)
            {
                lbRasterPositions.Items.Add(rasterPositions[i].Value.ToString() + " ; " + rasterPositions[i].XPosition.ToString());
            }
        }
    }
}
