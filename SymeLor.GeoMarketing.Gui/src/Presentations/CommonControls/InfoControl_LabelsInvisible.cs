/*
 * Shows a fixed notice with one button and passes each button click on as a ShowLabelsClicked
 * event, with this control as the sender.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    /// <summary>
    /// Zusatz-Control des LabelControl: ersetzt die Spaltenvorschau, solange die Beschriftungen
    /// des Layers ausgeschaltet sind, und bietet an, sie wieder einzuschalten.
    /// </summary>
    internal class InfoControl_LabelsInvisible : UserControl
    {
        private Label label1;
        private Button btnShowLabels;

        /// <summary>
        /// Raised when the user asks to switch the labels on.
        /// </summary>
        public event EventHandler ShowLabelsClicked;

        public InfoControl_LabelsInvisible()
        {
            InitializeComponent();

            // The handler can only be attached after InitializeComponent, because that call
            // creates btnShowLabels.
            this.btnShowLabels.Click += new EventHandler(handle_btnShowLabels_Click);
        }

        private void handle_btnShowLabels_Click(object sender, EventArgs e)
        {
            // With no subscribers the click is ignored.
            if (ShowLabelsClicked != null)
                ShowLabelsClicked(this, EventArgs.Empty);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.btnShowLabels = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Dock = DockStyle.Top;
            this.label1.Height = 40;
            this.label1.TextAlign = ContentAlignment.MiddleCenter;
            this.label1.Name = "label1";
            this.label1.Text = "The labels of this layer are switched off.";
            // 
            // btnShowLabels
            // 
            this.btnShowLabels.Location = new Point(8, 44);
            this.btnShowLabels.Size = new Size(140, 23);
            this.btnShowLabels.Name = "btnShowLabels";
            this.btnShowLabels.Text = "Show labels";
            // 
            // InfoControl_LabelsInvisible
            // 
            this.BackColor = SystemColors.Info;
            this.Controls.Add(this.btnShowLabels);
            this.Controls.Add(this.label1);
            this.Name = "InfoControl_LabelsInvisible";
            this.Size = new Size(200, 80);
            this.ResumeLayout(false);
        }
    }
}
