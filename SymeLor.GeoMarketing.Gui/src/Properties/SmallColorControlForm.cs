/*
 * Shows a small fixed tool window around a ColorControl so the caller can preset and read a colour
 * through SelectedColor, which forwards to that control. Picking a colour raises ColorSelected,
 * whose handler sets DialogResult to OK and closes the form, so one click both chooses and
 * dismisses. On load the form checks the screen DPI and asks the control to resize its buttons
 * above 96 DPI, and init forwards to the control's Init.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace SymeLor.GeoMarketing.Gui.Properties
{
    /// <summary>
    /// Summary description for SmallColorControlForm.
    /// </summary>
    internal class SmallColorControlForm : Form
    {
        private ColorControl colorControl1;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private Container components;

        /// <summary>
        /// Gets/Sets the selected color
        /// </summary>
        public Color SelectedColor
        {
            get { return colorControl1.SelectedColor; }
            set { colorControl1.SelectedColor = value; }
        }

        public SmallColorControlForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        public void init()
        {
            colorControl1.Init();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SmallColorControlForm));
            this.colorControl1 = new SymeLor.GeoMarketing.Gui.Properties.ColorControl();
            this.SuspendLayout();
            // 
            // colorControl1
            // 
            resources.ApplyResources(this.colorControl1, "colorControl1");
            this.colorControl1.BackColor = System.Drawing.SystemColors.Control;
            this.colorControl1.ButtonSize = 10;
            this.colorControl1.Name = "colorControl1";
            this.colorControl1.SelectedColor = System.Drawing.Color.Transparent;
            this.colorControl1.ShowSelected = true;
            this.colorControl1.ColorSelected += new System.EventHandler(this.colorControl1_ColorSelected);
            // 
            // SmallColorControlForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.colorControl1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "SmallColorControlForm";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.SmallColorControlForm_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private void colorControl1_ColorSelected(object sender, EventArgs e)
        {
            try
            {
                base.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        private void SmallColorControlForm_Load(object sender, EventArgs e)
        {
            Graphics grfx = CreateGraphics();
            // 96 DPI is the standard 100% scale, so SetButtonSize runs only on scaled displays and
            // at normal scale the designer's ButtonSize of 10 stands.
            if (grfx.DpiX > 96f)
            {
                this.colorControl1.SetButtonSize();
            }
            grfx.Dispose();
        }
    }
}
