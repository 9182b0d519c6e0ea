/*
 * Shows a fixed tool-window dialog that wraps a PatternDefiner control between OK and Cancel
 * buttons, letting the caller preset or read a brush through SelectedBrush, which forwards
 * straight to that control. The constructor builds the controls first and then replaces the button
 * captions with entries from GuiManager.StringTable. Either button sets DialogResult and closes
 * the form, and any exception while doing so goes to GuiTools.HandleUnexpectedException instead of
 * escaping the click handler.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

#endregion

namespace SymeLor.GeoMarketing.Gui.Properties
{
    /// <summary>
    /// Summary description for PatternDefinerForm.
    /// </summary>
    internal class PatternDefinerForm : Form
    {
        /// <summary>
        /// Hidden from the property grid; the brush is held only by the hosted PatternDefiner, so
        /// this property works only after InitializeComponent has created that control.
        /// </summary>
        [Browsable(false)]
        public RgBrush SelectedBrush
        {
            get { return patternDefiner1.SelectedBrush; }
            set { patternDefiner1.SelectedBrush = value; }
        }

        #region Designer Clalled Methods

        private Button btnCancel;
        private Button btnOK;

        #endregion

        #region Methods

        #region Constructors

        // Private variables
        private PatternDefiner patternDefiner1;

        public PatternDefinerForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Must run after InitializeComponent, because the buttons are null until then, and
            // running it later overrides the captions that ApplyResources loaded.
            initStrings();
        }
        
        #endregion

        private void initStrings()
        {
            btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
        }

        #endregion

        #region Designer Mandatory Parts

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private Container components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PatternDefinerForm));
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.patternDefiner1 = new SymeLor.GeoMarketing.Gui.Properties.PatternDefiner();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// patternDefiner1
			// 
			resources.ApplyResources(this.patternDefiner1, "patternDefiner1");
			this.patternDefiner1.Name = "patternDefiner1";
			this.patternDefiner1.PixelSize = 18;
			// 
			// PatternDefinerForm
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.patternDefiner1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "PatternDefinerForm";
			this.ResumeLayout(false);

        }

        #endregion

        #endregion

        #region Designer Event Handlers

        /// <summary>
        /// Occurs when the user clicks the ok button
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                // DialogResult is set before Close so that a caller of ShowDialog sees OK rather
                // than the Cancel result that closing a modal form reports by default.
                base.DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        /// <summary>
        /// Occurs when the user clicks the cancel button
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                // btnCancel is also the form's CancelButton and carries DialogResult.Cancel, so
                // pressing Escape and clicking here both end with Cancel; the explicit set keeps
                // that result even if the button's own setting is changed.
                base.DialogResult = DialogResult.Cancel;
                Close();
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        #endregion

        #region Form Movements

        private Point getLocation(Control c)
        {
            Point loc = Control.MousePosition;
            if (loc.X + c.Width >
                Screen.FromControl(this).Bounds.Right)
                loc.X = Screen.FromControl(this).Bounds.Right - (c.Width + 50);
            if (loc.Y + c.Height >
                Screen.FromControl(this).Bounds.Bottom)
                loc.Y = Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);

            return loc;
        }

        #endregion
    }
}
