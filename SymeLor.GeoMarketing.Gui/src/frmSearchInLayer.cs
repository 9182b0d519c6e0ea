using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// The search and replace window of a layer table; it holds a SearchInLayer control.
	/// </summary>
	internal class frmSearchInLayer : Form
	{
		private SearchInLayer searchInLayer1;

		public frmSearchInLayer()
		{
			searchInLayer1 = new SearchInLayer();
			SuspendLayout();
			searchInLayer1.Dock = DockStyle.Fill;
			searchInLayer1.Name = "searchInLayer1";
			Controls.Add(searchInLayer1);
			ClientSize = new Size(searchInLayer1.Width, searchInLayer1.Height);
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = GuiManager.StringTable.Get("frmSearchInLayer_Caption");
			ResumeLayout(false);
		}

		public SearchInLayer SearchInLayer
		{
			get { return searchInLayer1; }
		}

		/// <summary>
		/// With a subset shown in the table, the title says that only the subset is searched.
		/// </summary>
		public void SearchOnlyInSubset(bool onlyInSubset)
		{
			Text = GuiManager.StringTable.Get(onlyInSubset ? "frmSearchInLayer_CaptionSubset" : "frmSearchInLayer_Caption");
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
				BeginInvoke(new MethodInvoker(searchInLayer1.FireClose));
			}
			base.OnFormClosing(e);
		}

		public void AttachProgress()
		{
			searchInLayer1.AttachProgress();
		}

		public void DetachProgress()
		{
			searchInLayer1.DetachProgress();
		}
	}
}
