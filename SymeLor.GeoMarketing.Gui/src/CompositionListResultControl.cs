/*
 * Shows a file path as a link that opens the file when clicked. ShowExcelPath sets the link text
 * and reveals both labels. The click handler hands that text to Process.Start, which opens it with
 * the program associated with the file.
 */
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using Infragistics.Win;


namespace SymeLor.GeoMarketing.Gui
{
	internal partial class CompositionListResultControl : UserControl
	{
		#region Construction and destruction

		public CompositionListResultControl()
		{
			InitializeComponent();
		}

        #endregion


        #region Invocation / Visualization
		/// <param name="path"></param>
		internal void ShowExcelPath(string path)
		{
			this.excelLinkLabel.Text = path;

			this.excelLinkLabel.Visible = true;
			this.excelPathLabel.Visible = true;
		}

		#endregion



		private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				// Any exception from launching is caught and ignored, so a bad path produces no
				// message.
				System.Diagnostics.Process.Start(this.excelLinkLabel.Text);
			}
			catch
			{
			}
		}
	}
}
