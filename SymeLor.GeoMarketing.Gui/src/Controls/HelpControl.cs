/*
 * Builds an about-and-help panel that shows the application name, serial, about text, license
 * state and a list of news items rendered as HTML in an embedded browser, plus buttons and labels
 * that open help, web pages, the log and the license dialog. After construction the host calls
 * Initialize with the news items. Initialize fills the labels and sets the browser's DocumentText
 * from GetRssString, which HTML-encodes each item and passes its link through GetLinkUrl. The
 * _fromLoad flag lets that first load through the Navigating handler, while later link clicks are
 * cancelled and handed to the system browser. ImageButton paints its own symbol, caption and
 * description instead of the button's text and image. MyPrintPreviewControl replaces a failing
 * preview paint with a centred message.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Controls
{
	/// <summary>
	/// Has no data until Initialize is called; the constructor only builds the designer layout.
	/// </summary>
	internal class HelpControl : UserControl
	{
		#region Vars

		/// <summary>
		/// News items kept from Initialize so that GetRssString can read them; null until
		/// Initialize runs.
		/// </summary>
		RssData[] _RssData;
		/// <summary>
		/// True only while Initialize is loading the news HTML, so that wbRssStream_Navigating
		/// allows that navigation instead of cancelling it.
		/// </summary>
		bool _fromLoad;
		#endregion Vars

		#region Constructor, Initialize
        public HelpControl()
		{
			//initialisiert den Designer
			this.InitializeComponent();
		}

		/// <summary>
		/// Must be called on the UI thread after construction, because it writes control properties
		/// and sets the browser document.
		/// </summary>
		internal void Initialize(RssData[] rssData)
		{
			// Any exception aborts the remaining steps silently, so later labels keep their
			// designer text; the finally block still resets the navigation flag.
			try
			{
				// Set before DocumentText is assigned, because that assignment raises the
				// Navigating event that must not be cancelled.
				_fromLoad = true;
				_RssData = rssData;
				//Application Name
	            label3.Text = Skin.Instance.LongApplicationName + " (" +
	                GuiComponentAccessor.Instance.StringTable.Get("Bitness", Shared.Tools.Bitness) + ")";

				//RegioGraph-ID
	            label4.Text = GuiComponentAccessor.Instance.RegioApplication.Settings.Serial;

				//about text
	            label5.Text = GuiComponentAccessor.Instance.StringTable.Get("AboutText2");

				//Rss News
				this.wbRssStream.DocumentText = this.GetRssString();


	            //### Gültigkeit bis

	            // without a valid licence it says so, as the licence update below does
	            LicenseData license = LicenseManager.CheckLicense(null);
	            // Any status other than Known_Valid shows the invalid-license text; a valid
	            // license shows its expiry as a short date, for example "LicenseValidUntil"
	            // formatted with the local short date of Expires. The null path here differs from
	            // llLicenseUpdate_LinkClicked, which passes the chosen file.
	            this.lbLicenceValid.Text = license.Status != LicenseStatus.Known_Valid ? GuiManager.StringTable.Get("LicenseInvalid") :
	                GuiComponentAccessor.Instance.StringTable.Get("LicenseValidUntil", license.Expires.ToShortDateString());
			}
			catch
			{
			}
			finally
			{
				// Either this line or the first Navigating event clears the flag, whichever runs
				// first; after that, every navigation is treated as a user click.
				_fromLoad = false;
			}
		}

		/// <summary>
		/// erstellt HTML-Source für die Rss-Darstellung
		/// </summary>
		private string GetRssString()
		{
			// Stays empty if _RssData is null or any item throws, so the browser then shows an
			// empty page.
			string rssStr = "";
			System.Text.StringBuilder rssStrB = new StringBuilder();
			
			try
			{
				// Each item becomes its own borderless table with an empty first cell and a second
				// cell holding the bold link title above the body text; an empty array yields an
				// empty string.
				foreach (RssData iRss in this._RssData)
				{
					// Title and text are HTML-encoded so that markup in feed data is shown as
					// plain text rather than interpreted.
					string title = System.Net.WebUtility.HtmlEncode(iRss.Title);
					// The link is first restricted by GetLinkUrl and then encoded, so quotes or
					// ampersands cannot break out of the href attribute.
					string url = System.Net.WebUtility.HtmlEncode(GetLinkUrl(iRss.Url));
					string text = System.Net.WebUtility.HtmlEncode(iRss.Text);
					// Read but not written into the HTML.
					string image = iRss.Icon;

					rssStrB.AppendLine("<table border=\"0\" cellpadding=\"4\" cellspacing=\"0\">");
					rssStrB.AppendLine("  <tr>");
					rssStrB.AppendLine("    <td valign=\"top\">");
					rssStrB.AppendLine("    </td>");
					rssStrB.AppendLine("    <td style=\"line-height: 15px;\">");
					rssStrB.AppendLine("      <a href=\"" + url + "\" style=\"font-family: Verdana, Arial, Helvetica, sans-serif; font-size: 11px; color: #46617D; text-decoration: underline;font-weight: bold;\">");
					rssStrB.AppendLine(title);
					rssStrB.AppendLine("      </a><br/>");
					rssStrB.AppendLine("      <font style=\"font-family: Verdana, Arial, Helvetica, sans-serif; font-size: 11px; color: #333; \">");
					rssStrB.AppendLine(text);
					rssStrB.AppendLine("      </font>");
					rssStrB.AppendLine("    </td>");
					rssStrB.AppendLine("  </tr>");
					rssStrB.AppendLine("</table>");
				}
				rssStr = rssStrB.ToString();
			}
			catch
			{
				rssStr = "";
			}

			return rssStr;
		}

		/// <summary>
		/// liefert die Link-Adresse, sofern sie http, https oder mailto verwendet
		/// </summary>
		private static string GetLinkUrl(string url)
		{
			// Only absolute URIs with scheme http, https or mailto are returned, normalised via
			// AbsoluteUri; surrounding whitespace is trimmed first. A null value, a relative path
			// such as "news/1", or an ftp address all yield "#".
			Uri uri;
			if (url != null && Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri)
				&& (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto))
			{
				return uri.AbsoluteUri;
			}
			return "#";
		}

		/// <summary>
		/// öffnet Links im Betriebssystem-Browser, statt im eingebetteten
		/// (außer für die erste Navigation beim Laden)
		/// <param name="e">Link-Navigation</param>
		/// </summary>
		private void wbRssStream_Navigating(object sender, WebBrowserNavigatingEventArgs e)
		{
			// Outside the initial load every navigation is cancelled, so the embedded browser
			// keeps showing the generated news page.
			if (!_fromLoad)
			{
				e.Cancel = true; //verhindert, dass der Link im WebBrowser-Control geöffnet wird

				//öffnet Link im Betriebssystem-Browser
				try
				{
					//### ansonsten standardmaessig den Browser starten
					if (e.Url != null && (e.Url.Scheme == Uri.UriSchemeHttp || e.Url.Scheme == Uri.UriSchemeHttps || e.Url.Scheme == Uri.UriSchemeMailto))
					{
						// Only the same three schemes that GetLinkUrl allows are passed to the
						// shell; any other scheme is cancelled and not opened, and a failure of
						// Process.Start is ignored.
						Process.Start(e.Url.AbsoluteUri);
					}
				}
				catch
				{
				}
			}
			else
			{
				// The first navigation after Initialize is the DocumentText load itself; clearing
				// the flag here makes the next one count as a click.
				_fromLoad = false; //erste Navigation bei Form-Load
			}
		}

        /// <summary>
        /// starte die Online-Hilfe
        /// </summary>
		private void ibHelp_Click(object sender, EventArgs e)
		{
			// Opens the help relative to the application's MDI parent window, passing no topic.
			HelpManager.Instance.ShowHelp(GuiComponentAccessor.Instance.MdiParent, null);
		}

		
		/// <summary>
		/// öffnet Browser auf First Steps-Seite
		/// </summary>
		private void ibFirstSteps_Click(object sender, EventArgs e)
		{
            // The URL is the string-table value with build number and edition appended as a query,
            // so the table entry must not already contain a query string. Unlike the portal links
            // below, an exception from Process.Start here is not caught.
            Process.Start(GuiManager.StringTable.Get("SymeLorGeoMarketingWebsiteFirstSteps") 
                + "?build=" + AppConfig.VersionNumber + "&edition=" + AppConfig.VersionEdition);
		}

		/// <summary>
		/// öffnet Browser auf Kontakt-Seite
		/// </summary>
		private void ibContact_Click(object sender, EventArgs e)
		{
            Process.Start(GuiManager.StringTable.Get("SymeLorGeoMarketingWebsite")
                + "?build=" + AppConfig.VersionNumber + "&edition=" + AppConfig.VersionEdition);
		}

		/// <summary>
		/// öffnet Dialog, in dem sich der Nutzer ausweisen muss
		/// </summary>
		private void ibLicense_Click(object sender, EventArgs e)
		{
			//öffnet den Registrierungsdialog
			ShowLicense();
		}

        /// <summary>
        /// Shows the license dialog
        /// </summary>
        void ShowLicense()
        {
            // Shown modally with this control as owner; the call blocks until the dialog closes,
            // and the license label is not refreshed afterwards.
            frmLicense frm = new frmLicense();
            frm.ShowDialog(this);
        }

        /// <summary>
        /// Startet die Browseranzeige des Portales
        /// </summary>
        private void lbMarketData_Click(object sender, EventArgs e)
        {
            try
            {
                // Same query scheme as the other site links: base address plus "?build=" and
                // "&edition=" from AppConfig; a failure to start the browser is ignored.
                Process.Start(GuiManager.StringTable.Get("SymeLorGeoMarketingWebsiteMarketData")
                    + "?build=" + AppConfig.VersionNumber + "&edition=" + AppConfig.VersionEdition);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Startet die Browseranzeige des Portales
        /// </summary>
        private void lbDigitalMaps_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start(GuiManager.StringTable.Get("SymeLorGeoMarketingWebsiteMaps")
                    + "?build=" + AppConfig.VersionNumber + "&edition=" + AppConfig.VersionEdition);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Startet die Browseranzeige des Portales
        /// </summary>
        private void lbConsulting_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start(GuiManager.StringTable.Get("SymeLorGeoMarketingWebsiteOverview")
                    + "?build=" + AppConfig.VersionNumber + "&edition=" + AppConfig.VersionEdition);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Startet die Browseranzeige des Portales
        /// </summary>
        private void ibRegister_Click(object sender, EventArgs e)
        {
            try
            {
                // The registration page gets the same build and edition query as the site links,
                // and launch errors are ignored.
                Process.Start(GuiManager.StringTable.Get("HelpUrlRegister")
                    + "?build=" + AppConfig.VersionNumber + "&edition=" + AppConfig.VersionEdition);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Wired to the Click of label7; the shop address is opened as stored, with no build or
        /// edition query.
        /// </summary>
        private void lbShop_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start(GuiManager.StringTable.Get("WebShopAddress"));
            }
            catch
            {
            }
        }

        private void label1_Click(object sender, EventArgs e)
        {
            // Wired to the Click of label1, which opens the application log.
            Api.RegioApplication.ShowLog();
        }
        
        #endregion Constructor, Initialize

        #region Private vars
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label28;
        private ImageButton ibHelp;
        private ImageButton ibContact;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lbMarketData;
        private System.Windows.Forms.Label lbDigitalMaps;
        private System.Windows.Forms.Label lbConsulting;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.WebBrowser wbRssStream;
        private ImageButton ibLicense;
        private ImageButton ibRegister;
        private System.Windows.Forms.Label label7;
        private ImageButton ibSupportPortal;
        private ImageButton ibSupportRegister;
        private System.Windows.Forms.Label lbLicenceValid;
        /// <summary>
        /// Lets llLicenseUpdate_LinkClicked pick a license file; its default extension is "lic".
        /// </summary>
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.LinkLabel llLicenseUpdate;
        
        #endregion



        #region CallBacks

        /// <summary>
        /// Opens the support portal address as stored, without query parameters and without
        /// catching launch errors.
        /// </summary>
        private void ibSupportPortal_Click(object sender, EventArgs e)
        {
            Process.Start(GuiManager.StringTable.Get("SymeLorGeoMarketingSupportPortal"));
        }

        private void ibSupportRegister_Click(object sender, EventArgs e)
        {
            Process.Start(GuiManager.StringTable.Get("SymeLorGeoMarketingSupportPortalRegister"));
        }

        private void llLicenseUpdate_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Clears the designer default "openFileDialog1" so the dialog does not open with that
            // name prefilled.
            openFileDialog1.FileName = "";
            if (openFileDialog1.ShowDialog(this.ParentForm) == DialogResult.OK)
            {
                // Checks the selected file. Only a Known_Valid result updates the label with the
                // new expiry; any other status shows an error and leaves the previous label text
                // unchanged.
                LicenseData ld = LicenseManager.CheckLicense(openFileDialog1.FileName);
                if (ld.Status == LicenseStatus.Known_Valid)
                {
                    lbLicenceValid.Text = GuiComponentAccessor.Instance.StringTable.Get("LicenseValidUntil", ld.Expires.ToShortDateString());
                }
                else
                {
                    GuiMessages.ShowError(GuiManager.StringTable.Get("LicenseInvalid"));
                }
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose, not when called from a
            // finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region designer
		/// <summary>
		/// Designer layout. SuspendLayout defers layout until every property is set, and
		/// ApplyResources loads the localised position, size and text of each control from the
		/// resource file. Controls added earlier sit higher in the z-order. The minimum size is 700
		/// by 670, and every ImageButton gets Border 8, so its symbol is inset by 8 pixels.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HelpControl));
			this.label28 = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.lbMarketData = new System.Windows.Forms.Label();
			this.lbDigitalMaps = new System.Windows.Forms.Label();
			this.lbConsulting = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.wbRssStream = new System.Windows.Forms.WebBrowser();
			this.label7 = new System.Windows.Forms.Label();
			this.lbLicenceValid = new System.Windows.Forms.Label();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.llLicenseUpdate = new System.Windows.Forms.LinkLabel();
			this.ibSupportRegister = new ImageButton();
			this.ibSupportPortal = new ImageButton();
			this.ibRegister = new ImageButton();
			this.ibLicense = new ImageButton();
			this.ibContact = new ImageButton();
			this.ibHelp = new ImageButton();
			this.SuspendLayout();
			// label28
			resources.ApplyResources(this.label28, "label28");
			this.label28.ForeColor = System.Drawing.Color.FromArgb(0, 65, 134);
			this.label28.Name = "label28";
			// label1
			this.label1.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.label1, "label1");
			this.label1.ForeColor = System.Drawing.SystemColors.GrayText;
			this.label1.Name = "label1";
			this.label1.Click += new System.EventHandler(this.label1_Click);
			// label2
			resources.ApplyResources(this.label2, "label2");
			this.label2.ForeColor = System.Drawing.Color.FromArgb(0, 65, 134);
			this.label2.Name = "label2";
			// label3
			resources.ApplyResources(this.label3, "label3");
			this.label3.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.label3.Name = "label3";
			// label4
			resources.ApplyResources(this.label4, "label4");
			this.label4.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.label4.Name = "label4";
			// label5
			this.label5.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// label6
			resources.ApplyResources(this.label6, "label6");
			this.label6.ForeColor = System.Drawing.Color.FromArgb(0, 65, 134);
			this.label6.Name = "label6";
			// lbMarketData
			this.lbMarketData.BackColor = System.Drawing.Color.Transparent;
			this.lbMarketData.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.lbMarketData, "lbMarketData");
			this.lbMarketData.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.lbMarketData.Name = "lbMarketData";
			this.lbMarketData.Click += new System.EventHandler(this.lbMarketData_Click);
			// lbDigitalMaps
			this.lbDigitalMaps.BackColor = System.Drawing.Color.Transparent;
			this.lbDigitalMaps.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.lbDigitalMaps, "lbDigitalMaps");
			this.lbDigitalMaps.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.lbDigitalMaps.Name = "lbDigitalMaps";
			this.lbDigitalMaps.Click += new System.EventHandler(this.lbDigitalMaps_Click);
			// lbConsulting
			this.lbConsulting.BackColor = System.Drawing.Color.Transparent;
			this.lbConsulting.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.lbConsulting, "lbConsulting");
			this.lbConsulting.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.lbConsulting.Name = "lbConsulting";
			this.lbConsulting.Click += new System.EventHandler(this.lbConsulting_Click);
			// label8
			resources.ApplyResources(this.label8, "label8");
			this.label8.ForeColor = System.Drawing.Color.FromArgb(0, 65, 134);
			this.label8.Name = "label8";
			// wbRssStream
			this.wbRssStream.AllowWebBrowserDrop = false;
			resources.ApplyResources(this.wbRssStream, "wbRssStream");
			this.wbRssStream.IsWebBrowserContextMenuEnabled = false;
			this.wbRssStream.Name = "wbRssStream";
			this.wbRssStream.ScriptErrorsSuppressed = true;
			this.wbRssStream.ScrollBarsEnabled = false;
			this.wbRssStream.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.wbRssStream_Navigating);
			// label7
			this.label7.BackColor = System.Drawing.Color.Transparent;
			this.label7.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.label7, "label7");
			this.label7.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.label7.Name = "label7";
			this.label7.Click += new System.EventHandler(this.lbShop_Click);
			// lbLicenceValid
			resources.ApplyResources(this.lbLicenceValid, "lbLicenceValid");
			this.lbLicenceValid.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.lbLicenceValid.Name = "lbLicenceValid";
			// openFileDialog1
			this.openFileDialog1.DefaultExt = "lic";
			this.openFileDialog1.FileName = "openFileDialog1";
			resources.ApplyResources(this.openFileDialog1, "openFileDialog1");
			// llLicenseUpdate
			resources.ApplyResources(this.llLicenseUpdate, "llLicenseUpdate");
			this.llLicenseUpdate.Name = "llLicenseUpdate";
			this.llLicenseUpdate.TabStop = true;
			this.llLicenseUpdate.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llLicenseUpdate_LinkClicked);
			// ibSupportRegister
			this.ibSupportRegister.Border = 8;
			resources.ApplyResources(this.ibSupportRegister, "ibSupportRegister");
			this.ibSupportRegister.CaptionColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.ibSupportRegister.CaptionFont = new System.Drawing.Font("Segoe UI", 12F);
			this.ibSupportRegister.DescriptionColor = System.Drawing.SystemColors.ControlDarkDark;
			this.ibSupportRegister.DescriptionFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ibSupportRegister.ForeColor = System.Drawing.SystemColors.Control;
			this.ibSupportRegister.Name = "ibSupportRegister";
			this.ibSupportRegister.Symbol = IconResources.clipboard_check_edit_48;
			this.ibSupportRegister.UseVisualStyleBackColor = true;
			this.ibSupportRegister.Click += new System.EventHandler(this.ibSupportRegister_Click);
			// ibSupportPortal
			this.ibSupportPortal.Border = 8;
			resources.ApplyResources(this.ibSupportPortal, "ibSupportPortal");
			this.ibSupportPortal.CaptionColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.ibSupportPortal.CaptionFont = new System.Drawing.Font("Segoe UI", 12F);
			this.ibSupportPortal.DescriptionColor = System.Drawing.SystemColors.ControlDarkDark;
			this.ibSupportPortal.DescriptionFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ibSupportPortal.ForeColor = System.Drawing.SystemColors.Control;
			this.ibSupportPortal.Name = "ibSupportPortal";
			this.ibSupportPortal.Symbol = IconResources.document_information_48;
			this.ibSupportPortal.UseVisualStyleBackColor = true;
			this.ibSupportPortal.Click += new System.EventHandler(this.ibSupportPortal_Click);
			// ibRegister
			this.ibRegister.Border = 8;
			resources.ApplyResources(this.ibRegister, "ibRegister");
			this.ibRegister.CaptionColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.ibRegister.CaptionFont = new System.Drawing.Font("Segoe UI", 12F);
			this.ibRegister.DescriptionColor = System.Drawing.SystemColors.ControlDarkDark;
			this.ibRegister.DescriptionFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ibRegister.ForeColor = System.Drawing.SystemColors.Control;
			this.ibRegister.Name = "ibRegister";
			this.ibRegister.Symbol = IconResources.cabinet_open_48;
			this.ibRegister.UseVisualStyleBackColor = true;
			this.ibRegister.Click += new System.EventHandler(this.ibRegister_Click);
			// ibLicense
			this.ibLicense.Border = 8;
			resources.ApplyResources(this.ibLicense, "ibLicense");
			this.ibLicense.CaptionColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.ibLicense.CaptionFont = new System.Drawing.Font("Segoe UI", 12F);
			this.ibLicense.DescriptionColor = System.Drawing.SystemColors.ControlDarkDark;
			this.ibLicense.DescriptionFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ibLicense.ForeColor = System.Drawing.SystemColors.Control;
			this.ibLicense.Name = "ibLicense";
			this.ibLicense.Symbol = IconResources.box_software_48;
			this.ibLicense.UseVisualStyleBackColor = true;
			this.ibLicense.Click += new System.EventHandler(this.ibLicense_Click);
			// panel1
			this.panel1.BackgroundImage = IconResources.NIQ_SymeLor_logo;
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// ibContact
			this.ibContact.Border = 8;
			resources.ApplyResources(this.ibContact, "ibContact");
			this.ibContact.CaptionColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.ibContact.CaptionFont = new System.Drawing.Font("Segoe UI", 12F);
			this.ibContact.DescriptionColor = System.Drawing.SystemColors.ControlDarkDark;
			this.ibContact.DescriptionFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ibContact.ForeColor = System.Drawing.SystemColors.Control;
			this.ibContact.Name = "ibContact";
			this.ibContact.Symbol = IconResources.user_message_48;
			this.ibContact.UseVisualStyleBackColor = true;
			this.ibContact.Click += new System.EventHandler(this.ibContact_Click);
			// ibHelp
			this.ibHelp.Border = 8;
			resources.ApplyResources(this.ibHelp, "ibHelp");
			this.ibHelp.CaptionColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.ibHelp.CaptionFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ibHelp.DescriptionColor = System.Drawing.SystemColors.ControlDarkDark;
			this.ibHelp.DescriptionFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ibHelp.ForeColor = System.Drawing.SystemColors.Control;
			this.ibHelp.Name = "ibHelp";
			this.ibHelp.Symbol = IconResources.book2_48;
			this.ibHelp.UseVisualStyleBackColor = true;
			this.ibHelp.Click += new System.EventHandler(this.ibHelp_Click);
			// HelpControl
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.llLicenseUpdate);
			this.Controls.Add(this.lbLicenceValid);
			this.Controls.Add(this.ibSupportRegister);
			this.Controls.Add(this.ibSupportPortal);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.ibRegister);
			this.Controls.Add(this.ibLicense);
			this.Controls.Add(this.wbRssStream);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.lbMarketData);
			this.Controls.Add(this.lbDigitalMaps);
			this.Controls.Add(this.lbConsulting);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.ibContact);
			this.Controls.Add(this.ibHelp);
			this.Controls.Add(this.label28);
			this.MinimumSize = new System.Drawing.Size(700, 670);
			this.Name = "HelpControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion designer
    }



    // ImageButton is a button, which can be paintet with symbols, headliens and descriptions
    internal class ImageButton : Button
    {
        /// <summary>
        /// Inner margin in pixels around the symbol and text; it is used on both sides, so it
        /// counts twice in each size calculation.
        /// </summary>
        private int _Border = 3;
        private Font _CaptionFont = SystemFonts.CaptionFont;
        private Font _DescriptionFont = SystemFonts.DefaultFont;
        /// <summary>
        /// The casts assume the system brushes are SolidBrush instances, because the color
        /// properties read the brush's Color.
        /// </summary>
        private SolidBrush _CaptionBrush = (SolidBrush)SystemBrushes.ActiveCaptionText;
        private SolidBrush _DescriptionBrush = (SolidBrush)SystemBrushes.ControlText;

        /// <summary>
        /// Every visual property setter calls Invalidate, so a change is repainted on the next
        /// paint cycle.
        /// </summary>
        public int Border
        {
            get { return _Border; }
            set
            {
                _Border = value;
                Invalidate();
            }
        }


        // reset the text property
        // text not yet supported by this class
        public override string Text
        {
            get
            {
                // Always empty, so the base Button paint never draws text over the custom caption
                // and description.
                return "";
            }
            set
            {
                base.Text = "";
            }
        }

        // reset the image property
        // image not yet supported by this class
        public new Image Image
        {
            get
            {
                return null;
            }
            // Because the property is declared with new rather than override, this null assignment
            // applies only when the button is accessed as ImageButton; a Button reference still
            // reaches the base Image.
            set
            {
                base.Image = null;
            }
        }

        /// <summary>
        /// Localizable makes the designer store the caption in the resource file, which is where
        /// ApplyResources in HelpControl reads it from.
        /// </summary>
        [Localizable(true)]
        public string Caption
        {
            get { return _Caption; }
            set
            {
                _Caption = value;
                Invalidate();
            }
        }
        string _Caption;

        [Localizable(true)]
        public string Description
        {
            get { return _Description; }
            set
            {
                _Description = value;
                Invalidate();
            }
        }
        string _Description;

        public Image Symbol
        {
            get { return _Symbol; }
            set
            {
                _Symbol = value;
                Invalidate();
            }
        }
        Image _Symbol;

        public Font CaptionFont
        {
            get { return _CaptionFont; }
            set
            {
                _CaptionFont = value;
                Invalidate();
            }
        }

        public Font DescriptionFont
        {
            get { return _DescriptionFont; }
            set
            {
                _DescriptionFont = value;
                Invalidate();
            }
        }

        public Color CaptionColor
        {
            get { return _CaptionBrush.Color; }
            set
            {
                // A new brush is created on each set; the getter reports its color.
                _CaptionBrush = new SolidBrush(value);
                Invalidate();
            }
        }

        public Color DescriptionColor
        {
            get { return _DescriptionBrush.Color; }
            set
            {
                _DescriptionBrush = new SolidBrush(value);
                Invalidate();
            }
        }


        public ImageButton()
            : base()
        {
            base.Text = "";
        }


        // fills the button with information from symbol, caption and description
        protected override void OnPaint(PaintEventArgs pevent)
        {
            // The base draws the button frame and background first; symbol and text are then
            // painted on top, and the symbol's returned width tells DrawText where to start.
            base.OnPaint(pevent);
            int left = DrawSymbol(pevent.Graphics);
            DrawText(pevent.Graphics, left);
        }

        // draw the symbol if there is one and return the width of the symbol available for the text
        private int DrawSymbol(Graphics graphics)
        {
            if (Symbol == null)
            {
                // no symbol
                return Border;
            }

            // The strict comparison means the symbol is drawn unscaled only if it fits with room
            // to spare. With Border 8 and a 48×48 symbol, Height 70 gives 64 < 70, so it is drawn
            // at top (70−48)/2 = 11 and 64 is returned.
            if (Symbol.Height + 2 * Border < Height)
            {
                // the button is high enough
                // do not change the height ore the width but draw the symbol vertically centered at the left border

                int top = (Height - Symbol.Height) / 2;
                int left = Border;

                graphics.DrawImageUnscaled(Symbol, new Point(left, top));

                return Symbol.Width + 2 * Border;

            }
            else
            {
                // to height

                int top = Border;
                int left = Border;

                // Scaled case, keeping the aspect ratio: Height 60 with Border 8 gives height 44
                // and width 44/48×48 = 44, drawn at (8, 8), and the method returns 44 + 16 = 60.
                int height = Height - 2 * Border;                                       // symbol height
                int width = (int)((double)height / (double)Symbol.Height * Symbol.Width);       // symbol width

                graphics.DrawImage(Symbol, new Rectangle(new Point(left, top), new Size(width, height)));


                return width + 2 * Border;

            }

        }

        private void DrawText(Graphics graphics, int left)
        {
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Near;
            format.LineAlignment = StringAlignment.Center;

            // Whitespace-only strings count as absent. When both are present, the inner height is
            // split into two equal halves. With Height 60 and Border 8 each half is 22 pixels, so
            // the caption sits in y 8 to 30 and the description in y 30 to 52, both vertically
            // centred and left-aligned.
            if ((Caption != null && Caption.Trim() != "") &&
                (Description != null && Description.Trim() != ""))
            {
                RectangleF captionRect = new RectangleF(left, Border, Width - (left + Border), (Height - 2 * Border) / 2);
                RectangleF descriptionRect = new RectangleF(left, captionRect.Bottom, Width - (left + Border), (Height - 2 * Border) / 2);

                graphics.DrawString(Caption, CaptionFont, _CaptionBrush, captionRect, format);
                graphics.DrawString(Description, DescriptionFont, _DescriptionBrush, descriptionRect, format);
            }
            else if (Caption != null && Caption.Trim() != "")
            {
                // With only one text present it takes the whole inner height; if neither is
                // present, nothing is drawn beyond the symbol.
                RectangleF textRect = new RectangleF(left, Border, Width - (left + Border), Height - 2 * Border);

                graphics.DrawString(Caption, CaptionFont, _CaptionBrush, textRect, format);
            }
            else if (Description != null && Description.Trim() != "")
            {
                RectangleF textRect = new RectangleF(left, Border, Width - (left + Border), Height - 2 * Border);

                graphics.DrawString(Description, DescriptionFont, _DescriptionBrush, textRect, format);
            }

            format.Dispose();
        }

    }

    public class MyPrintPreviewControl : PrintPreviewControl
    {
        private System.ComponentModel.IContainer components;

        public MyPrintPreviewControl()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any exception from the base preview painting is swallowed and replaced by a message, so
        /// a failing print document does not abort painting.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pevent)
        {
            try
            {
                base.OnPaint(pevent);
            }
            catch (Exception)
            {
                PointF point = new PointF();
                SizeF size = pevent.Graphics.MeasureString(GuiStrings.Msg_NoPrintPreview, SystemFonts.DefaultFont);
                // Centres by the clip rectangle's size, not its offset. A 400×300 clip and a
                // 120×14 text give the point (200−60, 150−7) = (140, 143).
                point.X = (pevent.ClipRectangle.Right - pevent.ClipRectangle.Left) / 2 - size.Width / 2;
                point.Y = (pevent.ClipRectangle.Bottom - pevent.ClipRectangle.Top) / 2 - size.Height / 2;

                pevent.Graphics.DrawString(GuiStrings.Msg_NoPrintPreview, SystemFonts.DefaultFont, Brushes.Black, point);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the container that Dispose releases.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
