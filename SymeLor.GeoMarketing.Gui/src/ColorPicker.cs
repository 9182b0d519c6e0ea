/*
 * Edits one colour through three numeric boxes of 0 to 255 and shows it in a preview panel that
 * follows each change. Reading CurrentColor builds an opaque colour from the boxes, so any alpha
 * of an assigned colour is lost.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Picks one colour by its red, green and blue parts, with a preview; callers set
    /// CurrentColor and Location, show it as a dialog and read CurrentColor back on OK.
    /// </summary>
    internal class ColorPicker : Form
    {
        private Panel pnlPreview;
        private NumericUpDown nudRed;
        private NumericUpDown nudGreen;
        private NumericUpDown nudBlue;
        private Button btnOk;
        private Button btnCancel;
        /// <summary>
        /// Set while the CurrentColor setter writes the three boxes, so the preview is painted once
        /// afterwards instead of once for each half-set colour.
        /// </summary>
        private bool _Updating;

        public ColorPicker()
        {
            InitializeComponent();
        }

        public Color CurrentColor
        {
            get { return Color.FromArgb((int)nudRed.Value, (int)nudGreen.Value, (int)nudBlue.Value); }
            set
            {
                _Updating = true;
                nudRed.Value = value.R;
                nudGreen.Value = value.G;
                nudBlue.Value = value.B;
                _Updating = false;
                pnlPreview.BackColor = CurrentColor;
            }
        }

        private void Handle_Value_Changed(object sender, EventArgs e)
        {
            if (!_Updating)
                pnlPreview.BackColor = CurrentColor;
        }

        /// <summary>
        /// Each box spans 0 to 255 and updates the preview when it changes; its label sits 2 pixels
        /// lower to line up with the box.
        /// </summary>
        private NumericUpDown CreatePart(string name, int top)
        {
            Label label = new Label();
            label.Location = new Point(80, top + 2);
            label.Size = new Size(20, 20);
            label.Text = name;
            this.Controls.Add(label);
            NumericUpDown nud = new NumericUpDown();
            nud.Location = new Point(100, top);
            nud.Size = new Size(60, 20);
            nud.Maximum = 255;
            nud.Name = "nud" + name;
            nud.ValueChanged += Handle_Value_Changed;
            this.Controls.Add(nud);
            return nud;
        }

        /// <summary>
        /// The three parts are placed 26 pixels apart. StartPosition is Manual, so the form opens
        /// at the Location the caller sets.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlPreview = new Panel();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // pnlPreview
            // 
            this.pnlPreview.BorderStyle = BorderStyle.FixedSingle;
            this.pnlPreview.Location = new Point(12, 12);
            this.pnlPreview.Name = "pnlPreview";
            this.pnlPreview.Size = new Size(56, 72);
            this.pnlPreview.BackColor = Color.Black;
            this.nudRed = CreatePart("R", 12);
            this.nudGreen = CreatePart("G", 38);
            this.nudBlue = CreatePart("B", 64);
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(12, 96);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(72, 23);
            this.btnOk.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(90, 96);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(72, 23);
            this.btnCancel.Text = "Cancel";
            // 
            // ColorPicker
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(174, 131);
            this.Controls.Add(this.pnlPreview);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "ColorPicker";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.ResumeLayout(false);
        }
    }
}
