/*
 * Lets the user set the width, height and alignment of the HTML export's pictures and the folder
 * the pages go to. When the step is shown, the fields are filled from the Generator. When it is
 * validated, the entries are checked in order and the first bad one shows an error and cancels the
 * step. Only when all checks pass are the values written back to the Generator. The Generator
 * property must be set before the step is shown, since both handlers read it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Layout generator step for the HTML export: the size and alignment of the layout pictures
    /// and the folder the pages are written to.
    /// </summary>
    internal class HtmlBitmapAndFolder : BaseInteriorStep
    {
        private Label lbWidth;
        private TextBox tbWidth;
        private Label lbHeight;
        private TextBox tbHeight;
        private Label lbAlignment;
        private ComboBox cbAlignment;
        private Label lbFolder;
        private TextBox tbFolder;
        private Button btnFolder;

        private Generator _Generator;

        /// <summary>The alignments the generator writes into the pages, in the order of the list.</summary>
        private static readonly string[] Alignments = { "left", "center", "right" };

        public Generator Generator
        {
            get { return _Generator; }
            set { _Generator = value; }
        }

        public HtmlBitmapAndFolder()
        {
            InitializeComponent();
            StepTitle = GuiManager.StringTable.Get("HtmlBitmapAndFolderStepTitle");
            StepDescription = GuiManager.StringTable.Get("HtmlBitmapAndFolderStepDescription");
            lbWidth.Text = GuiManager.StringTable.Get("HtmlBitmapAndFolder_Width");
            lbHeight.Text = GuiManager.StringTable.Get("HtmlBitmapAndFolder_Height");
            lbAlignment.Text = GuiManager.StringTable.Get("HtmlBitmapAndFolder_Alignment");
            lbFolder.Text = GuiManager.StringTable.Get("HtmlBitmapAndFolder_Folder");
            // Items are added in the order of Alignments, so a combo index is also an index into
            // that array on show and on validate.
            foreach (string alignment in Alignments)
                cbAlignment.Items.Add(GuiManager.StringTable.Get("HtmlBitmapAndFolder_Align_" + alignment));
        }

        private void InitializeComponent()
        {
            this.lbWidth = new Label();
            this.tbWidth = new TextBox();
            this.lbHeight = new Label();
            this.tbHeight = new TextBox();
            this.lbAlignment = new Label();
            this.cbAlignment = new ComboBox();
            this.lbFolder = new Label();
            this.tbFolder = new TextBox();
            this.btnFolder = new Button();
            this.SuspendLayout();
            this.lbWidth.Location = new Point(16, 80);
            this.lbWidth.Size = new Size(150, 20);
            this.tbWidth.Location = new Point(170, 78);
            this.tbWidth.Size = new Size(80, 20);
            this.tbWidth.Name = "tbWidth";
            this.lbHeight.Location = new Point(16, 108);
            this.lbHeight.Size = new Size(150, 20);
            this.tbHeight.Location = new Point(170, 106);
            this.tbHeight.Size = new Size(80, 20);
            this.tbHeight.Name = "tbHeight";
            this.lbAlignment.Location = new Point(16, 136);
            this.lbAlignment.Size = new Size(150, 20);
            this.cbAlignment.Location = new Point(170, 134);
            this.cbAlignment.Size = new Size(120, 21);
            this.cbAlignment.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbAlignment.Name = "cbAlignment";
            this.lbFolder.Location = new Point(16, 172);
            this.lbFolder.Size = new Size(300, 20);
            this.tbFolder.Location = new Point(16, 194);
            this.tbFolder.Size = new Size(360, 20);
            this.tbFolder.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbFolder.Name = "tbFolder";
            this.btnFolder.Location = new Point(382, 192);
            this.btnFolder.Size = new Size(30, 23);
            this.btnFolder.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnFolder.Text = "...";
            this.btnFolder.Name = "btnFolder";
            this.btnFolder.Click += new EventHandler(this.btnFolder_Click);
            this.BackColor = Color.White;
            this.Controls.AddRange(new Control[] { lbWidth, tbWidth, lbHeight, tbHeight, lbAlignment, cbAlignment, lbFolder, tbFolder, btnFolder });
            this.Name = "HtmlBitmapAndFolder";
            this.NextStep = "HtmlClickActions";
            this.PreviousStep = "LayoutsToCreate";
            this.ShowStep += new ShowStepEventHandler(this.HtmlBitmapAndFolder_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.HtmlBitmapAndFolder_ValidateStep);
            this.ResumeLayout(false);
        }

        private void HtmlBitmapAndFolder_ShowStep(object sender, ShowStepEventArgs e)
        {
            tbWidth.Text = _Generator.HtmlPictureWidth.ToString();
            tbHeight.Text = _Generator.HtmlPictureHeight.ToString();
            // An alignment that is not in the list gives -1 from IndexOf, and Math.Max turns that
            // into 0. Example: "justify" gives -1, so "left" is selected.
            cbAlignment.SelectedIndex = Math.Max(0, Array.IndexOf(Alignments, _Generator.HtmlPictureAlignment));
            tbFolder.Text = _Generator.HtmlExportFolder;
        }

        private void HtmlBitmapAndFolder_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
        {
            int width, height;
            // Zero and negative numbers are rejected along with text that does not parse. Example:
            // "0" and "abc" both cancel the step.
            if (!int.TryParse(tbWidth.Text, out width) || width <= 0)
            {
                GuiMessages.ShowError(GuiManager.StringTable.Get("LayoutGeneratorWidthNotANumber"));
                e.Cancel = true;
                return;
            }
            if (!int.TryParse(tbHeight.Text, out height) || height <= 0)
            {
                GuiMessages.ShowError(GuiManager.StringTable.Get("LayoutGeneratorHeightNotANumber"));
                e.Cancel = true;
                return;
            }
            // The trimmed path must name an existing directory, because this step does not create
            // it.
            if (tbFolder.Text.Trim() == "" || !Directory.Exists(tbFolder.Text.Trim()))
            {
                GuiMessages.ShowError(GuiManager.StringTable.Get("LayoutGeneratorFolderDoesNotExist"));
                e.Cancel = true;
                return;
            }
            // These writes come after all three checks, so a cancelled step leaves the Generator
            // unchanged.
            _Generator.HtmlPictureWidth = width;
            _Generator.HtmlPictureHeight = height;
            // SelectedIndex is -1 when nothing is selected, and Math.Max then falls back to the
            // first alignment.
            _Generator.HtmlPictureAlignment = Alignments[Math.Max(0, cbAlignment.SelectedIndex)];
            _Generator.HtmlExportFolder = tbFolder.Text.Trim();
        }

        private void btnFolder_Click(object sender, EventArgs e)
        {
            try
            {
                using (FolderBrowserDialog dlg = new FolderBrowserDialog())
                {
                    // The dialog starts at the typed folder only when that folder exists.
                    if (Directory.Exists(tbFolder.Text)) dlg.SelectedPath = tbFolder.Text;
                    if (dlg.ShowDialog(this) == DialogResult.OK) tbFolder.Text = dlg.SelectedPath;
                }
            }
            catch (Exception ex)
            {
                // An exception from the dialog goes to this handler and does not leave the click
                // event.
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
    }
}
