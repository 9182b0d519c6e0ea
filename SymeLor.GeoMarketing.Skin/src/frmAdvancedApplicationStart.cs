/*
 * Builds the start dialog in code; Skin.ShowAboutDialog opens it modally with the RSS items from
 * DesktopNotificationManager. The top row of buttons asks for a new project file or opens a
 * project, then closes the dialog and hands the work to GuiComponentAccessor. Link labels keep
 * their web address in Tag, and the news list shows one title per RSS item, in array order. Both
 * open their address through OpenUrl, which ignores any failure.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Skin
{
    /// <summary>
    /// Application start dialog of the skins: start with an empty project, a project with the
    /// default map or an existing project, open the web pages of the first steps, new functions,
    /// resources, consulting and market data, and read the news handed in.
    /// </summary>
    internal class frmAdvancedApplicationStart : Form
    {
        private Button btnEmpty;
        private Button btnDefaultMap;
        private Button btnOpen;
        private Button btnClose;
        private FlowLayoutPanel pnlStart;
        private FlowLayoutPanel pnlLinks;
        private ListBox lbNews;
        /// <summary>
        /// News items for lbNews. Item i of the list box is the title of _RssData[i], which is how
        /// a double-click finds its URL again. A null array leaves the list empty.
        /// </summary>
        private RssData[] _RssData;

        /// <summary>
        /// Shows no news, the same as passing null.
        /// </summary>
        public frmAdvancedApplicationStart()
            : this(null)
        {
        }

        public frmAdvancedApplicationStart(RssData[] rssData)
        {
            _RssData = rssData;

            pnlStart = new FlowLayoutPanel();
            pnlStart.Dock = DockStyle.Top;
            pnlStart.Height = 40;
            // Each button is added to pnlStart as it is created, so the row reads Empty, Default
            // map, Open from left to right.
            btnEmpty = AddButton(pnlStart, SkinStrings.AppStartEmpty, Handle_btnEmpty_Click);
            btnDefaultMap = AddButton(pnlStart, SkinStrings.AppStartDefaultMap, Handle_btnDefaultMap_Click);
            btnOpen = AddButton(pnlStart, SkinStrings.Open, Handle_btnOpen_Click);

            pnlLinks = new FlowLayoutPanel();
            pnlLinks.Dock = DockStyle.Top;
            pnlLinks.AutoSize = true;
            // AddLink stores each address in the label's Tag, and Handle_Link_LinkClicked reads it
            // back from there.
            AddLink(SkinStrings.AppStartFirstSteps, SkinStrings.SymeLorGeoMarketingWebsiteFirstSteps);
            AddLink(SkinStrings.AppStartNewFunctions, SkinStrings.SymeLorGeoMarketingWebsiteNewFeatures);
            AddLink(SkinStrings.AppStartResources, SkinStrings.SymeLorGeoMarketingWebsiteResources);
            AddLink(SkinStrings.AppStartCustomers, SkinStrings.SymeLorGeoMarketingWebsiteConsulting);
            AddLink(SkinStrings.AppStartData, SkinStrings.SymeLorGeoMarketingWebsiteMarketData);

            lbNews = new ListBox();
            lbNews.Dock = DockStyle.Fill;
            if (_RssData != null)
            {
                foreach (RssData rss in _RssData)
                    lbNews.Items.Add(rss.Title);
            }
            lbNews.DoubleClick += Handle_lbNews_DoubleClick;

            btnClose = new Button();
            btnClose.Dock = DockStyle.Bottom;
            btnClose.Text = SkinStrings.ButtonText_Close;
            // Paired with CancelButton, Escape or a click on Close ends the modal dialog with
            // Cancel.
            btnClose.DialogResult = DialogResult.Cancel;

            Text = AppConfig.ApplicationAndVersionName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(520, 320);
            CancelButton = btnClose;
            // Docking handles the last-added control first. btnClose takes the bottom, pnlStart
            // the top, and pnlLinks the strip below it. lbNews, added first, fills the rest.
            Controls.Add(lbNews);
            Controls.Add(pnlLinks);
            Controls.Add(pnlStart);
            Controls.Add(btnClose);
        }

        private Button AddButton(Control parent, string text, EventHandler click)
        {
            Button button = new Button();
            button.AutoSize = true;
            button.Text = text;
            button.Click += click;
            parent.Controls.Add(button);
            return button;
        }

        private void AddLink(string text, string url)
        {
            LinkLabel link = new LinkLabel();
            link.AutoSize = true;
            link.Text = text;
            link.Tag = url;
            link.LinkClicked += Handle_Link_LinkClicked;
            pnlLinks.Controls.Add(link);
        }

        /// <summary>
        /// Asks for the file of the new project; null when the user cancels.
        /// </summary>
        private string GetNewProjectFileName()
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Title = SkinStrings.DlgCaption_NewProject;
                dlg.Filter = Skin.StringTable.Get("DlgFilter_NewRegioProjects", AppConfig.ApplicationName);
                dlg.DefaultExt = SkinStrings.DlgExtension_SymelorProject;
                dlg.FileName = SkinStrings.DefaultProjectName;
                // in the project folder of the options, as File > Save as asks
                dlg.InitialDirectory = System.IO.Path.GetDirectoryName(GuiComponentAccessor.Instance.CreateNameForNewProject());
                // A cancelled save dialog gives null. Both new-project handlers then return and
                // leave the start dialog open.
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return null;
                return dlg.FileName;
            }
        }

        private void Handle_btnEmpty_Click(object sender, EventArgs e)
        {
            string fileName = GetNewProjectFileName();
            if (fileName == null)
                return;
            // The start dialog is closed first, and the empty project is then created in the same
            // handler under the chosen file name.
            Close();
            GuiComponentAccessor.Instance.CreateEmptyProject(fileName, true);
        }

        private void Handle_btnDefaultMap_Click(object sender, EventArgs e)
        {
            string fileName = GetNewProjectFileName();
            if (fileName == null)
                return;
            Close();
            GuiComponentAccessor.Instance.NewProjectWithMap(fileName, true);
        }

        private void Handle_btnOpen_Click(object sender, EventArgs e)
        {
            // Opening asks nothing here; OpenProject is left to do its own file selection once the
            // dialog is closed.
            Close();
            GuiComponentAccessor.Instance.OpenProject();
        }

        private void Handle_Link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenUrl((string)((LinkLabel)sender).Tag);
        }

        private void Handle_lbNews_DoubleClick(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected. Items exist only when _RssData was not
            // null, so any selection indexes into it.
            if (lbNews.SelectedIndex >= 0)
                OpenUrl(_RssData[lbNews.SelectedIndex].Url);
        }

        private static void OpenUrl(string url)
        {
            try
            {
                // Process.Start is given the URL string and opens it through the shell. Any
                // exception is caught and dropped, so a failed open shows nothing.
                Process.Start(url);
            }
            catch { }
        }
    }
}
