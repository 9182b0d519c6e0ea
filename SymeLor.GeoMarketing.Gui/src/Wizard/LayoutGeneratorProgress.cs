using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Progress display the layout generator steps lay over their page while the generator runs:
    /// the current action as text above a bar that goes from 0 to Maximum.
    /// </summary>
    internal class LayoutGeneratorProgress : UserControl
    {
        private Label lbAction;
        private ProgressBar progressBar;

        public LayoutGeneratorProgress()
        {
            InitializeComponent();
        }

        /// <summary>The action being carried out.</summary>
        public override string Text
        {
            get { return lbAction.Text; }
            set { lbAction.Text = value; lbAction.Refresh(); }
        }

        public int Maximum
        {
            get { return progressBar.Maximum; }
            set { progressBar.Maximum = value; }
        }

        /// <summary>The steps done so far; kept within the bar's range.</summary>
        public int Value
        {
            get { return progressBar.Value; }
            set
            {
                progressBar.Value = System.Math.Max(progressBar.Minimum, System.Math.Min(progressBar.Maximum, value));
                progressBar.Refresh();
            }
        }

        private void InitializeComponent()
        {
            this.lbAction = new Label();
            this.progressBar = new ProgressBar();
            this.SuspendLayout();
            // 
            // lbAction
            // 
            this.lbAction.Location = new Point(16, 40);
            this.lbAction.Size = new Size(400, 40);
            this.lbAction.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lbAction.Name = "lbAction";
            // 
            // progressBar
            // 
            this.progressBar.Location = new Point(16, 88);
            this.progressBar.Size = new Size(400, 20);
            this.progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.progressBar.Name = "progressBar";
            // 
            // LayoutGeneratorProgress
            // 
            this.BackColor = SystemColors.Control;
            this.Controls.Add(this.lbAction);
            this.Controls.Add(this.progressBar);
            this.Name = "LayoutGeneratorProgress";
            this.Size = new Size(432, 160);
            this.ResumeLayout(false);
        }
    }
}
