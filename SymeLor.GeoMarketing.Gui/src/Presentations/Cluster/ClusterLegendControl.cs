/*
 * Edits four legend texts (title, subtitle, single-object label and cluster label) and a
 * default-text checkbox, loading them from a ClusterPresentationDescription in Init and writing
 * them back in GetSettings. Text edits are reported in batches: LegendChanged fires only when a
 * changed textbox gets Return or loses focus, not on every keystroke. Typing in a box also clears
 * the checkbox, and checking the box raises SetDefaultTextClicked so a listener can supply default
 * texts. A shared flag switches off the change handlers while Init loads values, so loading raises
 * neither event.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.Cluster
{
    internal class ClusterLegendControl : UserControl
    {
        #region --- Fields ---

        /// <summary>
        /// Set when a focused textbox's text changes and cleared on focus gain or once
        /// LegendChanged is raised; one flag serves all four textboxes because only the focused box
        /// can set it.
        /// </summary>
        private bool _textChanged;
        /// <summary>
        /// False only while Init runs; it gates the KeyDown, TextChanged and CheckedChanged
        /// handlers but not the focus handlers.
        /// </summary>
        private bool _controlEventHandlersEnabled = true;

        private System.ComponentModel.IContainer components;
        private TextBox tbSubTitle;
        private TextBox tbTitle;
        private TextBox tbSingleObjects;
        private TextBox tbCluster;
        private CheckBox ckbDefaultText;
        #endregion

        #region --- Events ---

        public event EventHandler LegendChanged;
        public event EventHandler SetDefaultTextClicked;
        #endregion

        #region --- Constructors ---

        /// <summary>
        /// Handlers are attached only at run time when GuiManager.Instance exists; in the designer
        /// the control stays inert. All four textboxes share the same four handlers.
        /// </summary>
        public ClusterLegendControl()
        {
            InitializeComponent();

            // only for designer
            if (GuiManager.Instance == null) { return; }

            // Add event handlers
            tbTitle .GotFocus   += new EventHandler(handle_textbox_GotFocus);
            tbTitle.LostFocus   += new EventHandler(handle_textbox_LostFocus);
            tbTitle.KeyDown     += new KeyEventHandler(handle_textbox_KeyDown);
            tbTitle.TextChanged += new EventHandler(handle_textbox_TextChanged);
            tbSubTitle .GotFocus   += new EventHandler(handle_textbox_GotFocus);
            tbSubTitle.LostFocus   += new EventHandler(handle_textbox_LostFocus);
            tbSubTitle.KeyDown     += new KeyEventHandler(handle_textbox_KeyDown);
            tbSubTitle.TextChanged += new EventHandler(handle_textbox_TextChanged);
            tbSingleObjects.GotFocus   += new EventHandler(handle_textbox_GotFocus);
            tbSingleObjects.LostFocus   += new EventHandler(handle_textbox_LostFocus);
            tbSingleObjects.KeyDown     += new KeyEventHandler(handle_textbox_KeyDown);
            tbSingleObjects.TextChanged += new EventHandler(handle_textbox_TextChanged);
            tbCluster.GotFocus   += new EventHandler(handle_textbox_GotFocus);
            tbCluster.LostFocus   += new EventHandler(handle_textbox_LostFocus);
            tbCluster.KeyDown     += new KeyEventHandler(handle_textbox_KeyDown);
            tbCluster.TextChanged += new EventHandler(handle_textbox_TextChanged);
            ckbDefaultText.CheckedChanged += new EventHandler(handle_ckbDefaultText_CheckedChanged);
        }
        #endregion

        #region --- Init and get settings ---

        /// <summary>
        /// Handlers are off for the whole load, so the text assignments do not mark a change and
        /// setting UseDefaultText does not raise SetDefaultTextClicked. Any exception is swallowed,
        /// leaving whatever fields were assigned before it, and the finally block always turns
        /// handlers back on.
        /// </summary>
        public void Init(ClusterPresentationDescription clusterData)
        {
            this._controlEventHandlersEnabled = false;
            try
            {
                this.tbTitle.Text    = clusterData.LegendTitle;
                this.tbSubTitle.Text = clusterData.LegendSubTitle;
                this.tbSingleObjects.Text   = clusterData.LegendSinglePointSymbolLabel;
                this.tbCluster.Text  = clusterData.LegendClusterSymbolLabel;

                this.UseDefaultText  = clusterData.UseDefaultLegendText;
            }
            catch
            {
                // do not crash 
            }
            finally
            {
                this._controlEventHandlersEnabled = true;
            }
        }

        /// <summary>
        /// Copies the current textbox contents, including edits not yet committed with Return or
        /// focus loss.
        /// </summary>
        public void GetSettings(ClusterPresentationDescription clusterData)
        {
            clusterData.LegendTitle    = this.tbTitle.Text;
            clusterData.LegendSubTitle = this.tbSubTitle.Text;
            clusterData.LegendSinglePointSymbolLabel   = this.tbSingleObjects.Text;
            clusterData.LegendClusterSymbolLabel  = this.tbCluster.Text;
            clusterData.UseDefaultLegendText = this.UseDefaultText;
        }
        #endregion

        #region --- Update default text legend ---

        /// <summary>
        /// Unlike the checkbox handler this is not gated by the Init flag; it raises
        /// SetDefaultTextClicked only if the box is checked and someone subscribed.
        /// </summary>
        public void UpdateDefaultText()
        {
            if (this.ckbDefaultText.Checked && this.SetDefaultTextClicked != null)
                this.SetDefaultTextClicked(this, null);
        }
        #endregion

        #region --- Properties ---

        public bool UseDefaultText
        {
            get { return ckbDefaultText.Checked; }
            set { ckbDefaultText.Checked = value; }
        }
        #endregion

        #region --- Has any texbox focus? ---

        public bool HasAnyTextboxFocus()
        {
            return (this.tbTitle.Focused ||
                this.tbSubTitle.Focused ||
                this.tbSingleObjects.Focused ||
                this.tbCluster.Focused);
        }

        #endregion

        #region --- Event Handlers ---

        private void raiseLegendChanged()
        {
            if (this.LegendChanged != null)
                this.LegendChanged(this, null);
        }

        #region --- Textboxes ---

        /// <summary>
        /// Resetting here means only edits made during the current focus period count as a change.
        /// </summary>
        private void handle_textbox_GotFocus(object sender, System.EventArgs e)
        {
            this._textChanged = false;
        }

        /// <summary>
        /// Commits a pending edit on leaving the box, then clears the flag so a later focus loss
        /// without new typing raises nothing.
        /// </summary>
        private void handle_textbox_LostFocus(object sender, System.EventArgs e)
        {
            if (this._textChanged)
            {
                raiseLegendChanged();
                this._textChanged = false;
            }
        }

        private void handle_textbox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (!this._controlEventHandlersEnabled) return;

            // Return commits the same way as focus loss: typing then pressing Return raises
            // LegendChanged once, and a second Return without more typing raises nothing.
            if (e.KeyCode == System.Windows.Forms.Keys.Return)
            {
                if (this._textChanged)
                {
                    raiseLegendChanged();
                    this._textChanged = false;
                }
            }
        }

        private void handle_textbox_TextChanged(object sender, System.EventArgs e)
        {
            if (!this._controlEventHandlersEnabled) return;

            // Only a focused box counts, so text assigned to a box that is not focused neither
            // marks a change nor clears the checkbox.
            if (sender is TextBox && ((TextBox)sender).Focused)
            {
                this._textChanged = true;
                // Unchecking fires CheckedChanged, but that handler acts only when checked, so no
                // SetDefaultTextClicked results.
                this.ckbDefaultText.Checked = false; // default text is now false
            }
        }

        /// <summary>
        /// Only the transition to checked raises SetDefaultTextClicked; unchecking raises no event.
        /// </summary>
        private void handle_ckbDefaultText_CheckedChanged(object sender, EventArgs e)
        {
            if (!this._controlEventHandlersEnabled) return;
            if (this.ckbDefaultText.Checked && this.SetDefaultTextClicked != null)
                this.SetDefaultTextClicked(this, null);
        }
        #endregion

        #endregion

        #region --- Dispose ---

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region --- InitializeComponent ---

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClusterLegendControl));
            this.tbSubTitle = new System.Windows.Forms.TextBox();
            this.tbTitle = new System.Windows.Forms.TextBox();
            this.tbSingleObjects = new System.Windows.Forms.TextBox();
            this.tbCluster = new System.Windows.Forms.TextBox();
            this.ckbDefaultText = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // tbSubTitle
            // 
            resources.ApplyResources(this.tbSubTitle, "tbSubTitle");
            this.tbSubTitle.BackColor = System.Drawing.Color.White;
            this.tbSubTitle.Name = "tbSubTitle";
            // 
            // tbTitle
            // 
            resources.ApplyResources(this.tbTitle, "tbTitle");
            this.tbTitle.BackColor = System.Drawing.Color.White;
            this.tbTitle.Name = "tbTitle";
            // 
            // tbSingleObjects
            // 
            resources.ApplyResources(this.tbSingleObjects, "tbSingleObjects");
            this.tbSingleObjects.BackColor = System.Drawing.Color.White;
            this.tbSingleObjects.Name = "tbSingleObjects";
            // 
            // tbCluster
            // 
            resources.ApplyResources(this.tbCluster, "tbCluster");
            this.tbCluster.BackColor = System.Drawing.Color.White;
            this.tbCluster.Name = "tbCluster";
            // 
            // ckbDefaultText
            // 
            resources.ApplyResources(this.ckbDefaultText, "ckbDefaultText");
            this.ckbDefaultText.Name = "ckbDefaultText";
            // 
            // ClusterLegendControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ckbDefaultText);
            this.Controls.Add(this.tbCluster);
            this.Controls.Add(this.tbSingleObjects);
            this.Controls.Add(this.tbSubTitle);
            this.Controls.Add(this.tbTitle);
            this.Name = "ClusterLegendControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
