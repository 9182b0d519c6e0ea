using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// The search window of a map; it holds a SearchInMap control.
	/// </summary>
	internal class frmSearchInMap : Form
	{
		private SearchInMap searchInMap1;

		public frmSearchInMap()
		{
			searchInMap1 = new SearchInMap();
			SuspendLayout();
			searchInMap1.Dock = DockStyle.Fill;
			searchInMap1.Name = "searchInMap1";
			Controls.Add(searchInMap1);
			ClientSize = new Size(searchInMap1.Width, searchInMap1.Height);
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = GuiManager.StringTable.Get("frmSearchInMap_Caption");
			ResumeLayout(false);
		}

		public SearchInMap SearchInMap
		{
			get { return searchInMap1; }
		}

		/// <summary>
		/// Closing the window goes the way of the control's close button, so the search manager
		/// lets go of it; the close runs after the closing message is handled.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				BeginInvoke(new MethodInvoker(searchInMap1.FireClose));
			}
			base.OnFormClosing(e);
		}

		public void AttachProgress()
		{
			searchInMap1.AttachProgress();
		}

		public void DetachProgress()
		{
			searchInMap1.DetachProgress();
		}
	}
}
