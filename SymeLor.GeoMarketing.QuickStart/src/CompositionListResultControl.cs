/*
 * Shows a spreadsheet path as a clickable link inside a group box. A caller passes the path to
 * ShowExcelPath, which puts it in the link and reveals the link and its caption label. Clicking
 * the link then opens that same text as a path. Text and layout for each child come from the
 * control's resources, keyed by the names set in InitializeComponent.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;


using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.QuickStart {
    internal class CompositionListResultControl : UserControl {
        private IContainer components;
        private GroupBox groupBox1;
        private Label excelPathLabel;
        private LinkLabel excelLinkLabel;

        public CompositionListResultControl() {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while the children are configured and resumed at the end, so the
        /// control lays out once with every resource value applied.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CompositionListResultControl));
            groupBox1 = new GroupBox();
            excelPathLabel = new Label();
            excelLinkLabel = new LinkLabel();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(excelPathLabel);
            groupBox1.Controls.Add(excelLinkLabel);
            resources.ApplyResources(groupBox1, "groupBox1");
            groupBox1.Name = "groupBox1";
            groupBox1.TabStop = false;
            // 
            // excelPathLabel
            // 
            resources.ApplyResources(excelPathLabel, "excelPathLabel");
            excelPathLabel.Name = "excelPathLabel";
            // 
            // excelLinkLabel
            // 
            resources.ApplyResources(excelLinkLabel, "excelLinkLabel");
            excelLinkLabel.Name = "excelLinkLabel";
            excelLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabel1_LinkClicked);
            // 
            // CompositionListResultControl
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Window;
            BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(groupBox1);
            Name = "CompositionListResultControl";
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// The link text doubles as the path opened on click.
        /// </summary>
        internal void ShowExcelPath(string path) {
            excelLinkLabel.Text = path;
            // A later call replaces the link text, so the next click opens the newest path.
            excelLinkLabel.Visible = true;
            excelPathLabel.Visible = true;
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            try {
                // The path is opened through the shell with its associated program; any exception
                // is swallowed, so a missing file or no handler makes the click do nothing.
                Process.Start(excelLinkLabel.Text);
            } catch { }
        }
    }
}
