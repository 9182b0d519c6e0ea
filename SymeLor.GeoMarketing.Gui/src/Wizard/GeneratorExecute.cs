using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Last step of the layout generator. The step before it has run the generator; this one
    /// shows the generator's summary of what was created, printed and exported. Finish commits
    /// the run (the created layouts are saved); closing otherwise aborts it.
    /// </summary>
    internal class GeneratorExecute : BaseExteriorStep
    {
        private TextBox tbSummary;
        private Generator _Generator;

        public Generator Generator
        {
            get { return _Generator; }
            set { _Generator = value; }
        }

        public GeneratorExecute()
        {
            InitializeComponent();
            StepTitle = GuiManager.StringTable.Get("GeneratorExecuteStepTitle");
            StepDescription = GuiManager.StringTable.Get("GeneratorExecuteStepDescription");
        }

        protected override void OnFinish()
        {
            _Generator.Commit();
            base.OnFinish();
        }

        private void InitializeComponent()
        {
            this.tbSummary = new TextBox();
            this.SuspendLayout();
            // 
            // tbSummary
            // 
            this.tbSummary.Location = new Point(16, 80);
            this.tbSummary.Size = new Size(440, 148);
            this.tbSummary.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tbSummary.Multiline = true;
            this.tbSummary.ReadOnly = true;
            this.tbSummary.ScrollBars = ScrollBars.Vertical;
            this.tbSummary.Name = "tbSummary";
            // 
            // GeneratorExecute
            // 
            this.BackColor = Color.White;
            this.Controls.Add(this.tbSummary);
            this.Name = "GeneratorExecute";
            this.IsFinished = true;
            this.PreviousStep = "LayoutsToCreate";
            this.ShowStep += new ShowStepEventHandler(this.GeneratorExecute_ShowStep);
            this.ResumeLayout(false);
        }

        private void GeneratorExecute_ShowStep(object sender, ShowStepEventArgs e)
        {
            tbSummary.Text = _Generator.Summary.Replace("\n", "\r\n").Replace("\r\r\n", "\r\n");
        }
    }
}
