/*
 * Hosts a MapPreview control for one map in a sizable tool window. Callers construct the form,
 * then call Init, which hands the GuiManager and map to the preview and attaches it. Closing the
 * form detaches the preview again.
 */
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Controls;
using System;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Windows.MAPOVERVIEW arbeitet auf Karten.
    /// </summary>
    internal class frmMapOverview : Form
    {
        private System.ComponentModel.IContainer components = null;
        private MapPreview mapPreview1;

        public frmMapOverview()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Kontext wird initialisiert.
        /// </summary>
        public void Init(GuiManager guiManager, Map map)
        {
            mapPreview1.Init(guiManager, map);
            // Attach runs after Init, so the preview already holds its manager and map when it
            // attaches.
            mapPreview1.Attach();
        }

        #region Vom Windows Form Designer generierter Code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMapOverview));
            this.mapPreview1 = new SymeLor.GeoMarketing.Gui.Controls.MapPreview();
            this.SuspendLayout();
            // 
            // mapPreview1
            // 
            resources.ApplyResources(this.mapPreview1, "mapPreview1");
            this.mapPreview1.Name = "mapPreview1";
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.mapPreview1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmMapOverview";
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMapOverview_FormClosing);
            this.ResumeLayout(false);

        }

        private void frmMapOverview_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            try
            {
                // Detach undoes the Attach done in Init. Any exception goes to GuiTools with this
                // form as owner, and since e.Cancel is never set, the form still closes.
                mapPreview1.Detach();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        #endregion
    }
}
