/*
 * Lets the user pick the format, resolution, format options and folder, and exports in
 * ValidateStep. Every layout chosen on the ChooseLayouts step is loaded if needed, passed to
 * Export through ExportWizard.AsThePageViewShows, and closed again. After a successful export the
 * settings are kept in static fields, so the next instance of the step starts from them. Export
 * maps FormatIndex to an extension and a Page save call, taking the pixel size from GetPixelSize.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Export wizard step that writes the layouts chosen on ChooseLayouts as image files: the format
    /// (in the order of ExportConfig.FormatIndex: PNG, JPG, TIFF, GIF, BMP, EMF), the resolution in
    /// dpi, the options of the format and the target folder. Each layout's first page is saved as
    /// "&lt;layout name&gt;.&lt;extension&gt;"; the folder becomes the wizard's TargetToOpen.
    /// </summary>
    internal class ExportLayoutAsGraphic : BaseInteriorStep
    {
        /// <summary>
        /// Indexed by FormatIndex, so its order must stay that of the combo box items.
        /// </summary>
        private static readonly string[] Extensions = { "png", "jpg", "tif", "gif", "bmp", "emf" };

        /// <summary>
        /// Static, so the last used settings are shared by every instance of the step for the rest
        /// of the process; they change only after a successful export.
        /// </summary>
        private static ExportConfig _LastConfig = new ExportConfig(0, 0, "96", "", "");
        private static string _LastFolder;

        private ComboBox cbFormat;
        private NumericUpDown nudDpi;
        private TextBox tbFolder;
        private Button btnFolder;
        private NumericUpDown nudJpgQuality;
        private Panel pnlOptions;
        private PngOptions pngOptions;
        private BmpOptions bmpOptions;
        private GifOptions gifOptions;
        private TiffOptions tiffOptions;
        private Label lblFormat;
        private Label lblDpi;
        private Label lblFolder;

        public ExportLayoutAsGraphic()
        {
            InitializeComponent();
            StepTitle = GuiManager.StringTable.Get("ExportLayoutAsGraphicStepTitle");
            StepDescription = GuiManager.StringTable.Get("ExportLayoutAsGraphicStepDescription");
        }

        /// <summary>
        /// Format index of ExportConfig: 0 PNG, 1 JPG, 2 TIFF, 3 GIF, 4 BMP, 5 EMF.
        /// </summary>
        public int FormatIndex
        {
            get { return cbFormat.SelectedIndex; }
            set { cbFormat.SelectedIndex = value; }
        }

        public string TargetFolder
        {
            get { return tbFolder.Text; }
            set { tbFolder.Text = value; }
        }

        public int Dpi
        {
            get { return (int)nudDpi.Value; }
            set { nudDpi.Value = value; }
        }

        /// <summary>
        /// Pixel size of a layout at the chosen resolution (layout units are hundredths of a millimetre).
        /// </summary>
        public static Size GetPixelSize(Layout layout, int dpi)
        {
            Size size = layout.Size;
            // Hundredths of a millimetre divided by 2540 give inches, and inches times dpi give
            // pixels: a layout 21000 wide at 96 dpi is 21000 / 2540 * 96 = 793.7, rounded to 794.
            // Math.Max keeps each side at least 1 pixel.
            return new Size(Math.Max(1, (int)Math.Round(size.Width / 2540.0 * dpi)), Math.Max(1, (int)Math.Round(size.Height / 2540.0 * dpi)));
        }

        /// <summary>
        /// Writes the first page of the layout in the chosen format; returns the file name.
        /// </summary>
        public string Export(Layout layout)
        {
            // The layout name is turned into a valid file name first, e.g. A/B and A:B both become
            // A_B.png, so such layouts share one path.
            string fileName = Path.Combine(TargetFolder, GetSafeName(layout.Name) + "." + Extensions[FormatIndex]);
            Size size = GetPixelSize(layout, Dpi);
            Page page = layout.GetFirstPage();
            // EMF is saved by file name and returns before the stream is opened, which is why the
            // switch has no case for index 5.
            if (FormatIndex == 5)
            {
                page.SaveToEmf(fileName, size.Width, size.Height);
                return fileName;
            }
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                switch (FormatIndex)
                {
                    case 0:
                        page.SaveToPng(stream, size.Width, size.Height, Dpi, Dpi, pngOptions.UsePalette);
                        break;
                    case 1:
                        page.SaveToJpg(stream, size.Width, size.Height, Dpi, Dpi, (long)nudJpgQuality.Value);
                        break;
                    case 2:
                        page.SaveToTiff(stream, size.Width, size.Height, Dpi, Dpi, tiffOptions.SelectedColorDepth, tiffOptions.SelectedCompression);
                        break;
                    case 3:
                        // GIF takes no resolution, only the pixel size, which is still derived
                        // from the disabled dpi box.
                        page.SaveToGif(stream, size.Width, size.Height, gifOptions.Colors, gifOptions.Optimized);
                        break;
                    case 4:
                        page.SaveToBmp(stream, size.Width, size.Height, Dpi, Dpi, bmpOptions.UseEightBit);
                        break;
                }
            }
            return fileName;
        }

        private static string GetSafeName(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return name;
        }

        private void ExportLayoutAsGraphic_ShowStep(object sender, ShowStepEventArgs e)
        {
            // A selected format shows the step was already set up, so later visits keep what the
            // user changed.
            if (cbFormat.SelectedIndex < 0)
            {
                cbFormat.SelectedIndex = _LastConfig.FormatIndex;
                int dpi;
                // A stored dpi is clamped to the box's range of 10 to 1200, e.g. 2000 becomes
                // 1200; text that is not a number falls back to 96.
                nudDpi.Value = int.TryParse(_LastConfig.Dpi, out dpi) ? Math.Max(nudDpi.Minimum, Math.Min(nudDpi.Maximum, dpi)) : 96;
                nudJpgQuality.Value = _LastConfig.JPGQuality;
                pngOptions.UsePalette = _LastConfig.PNG8Bit;
                bmpOptions.UseEightBit = _LastConfig.BMP8Bit;
                // The last successful folder wins over the export folder from the settings.
                tbFolder.Text = _LastFolder ?? ((ExportWizard)Wizard).CurrentProject.Application.Settings.ExportPath;
            }
        }

        private void ExportLayoutAsGraphic_ValidateStep(object sender, CancelEventArgs e)
        {
            Layout[] layouts = ((ChooseLayouts)Wizard.GetStep("ChooseLayouts")).Layouts;
            if (layouts == null || layouts.Length == 0)
            {
                GuiMessages.ShowError(GuiManager.StringTable.Get("ExportWizardNoLayoutSelected"));
                e.Cancel = true;
                return;
            }
            if (!Directory.Exists(TargetFolder))
            {
                GuiMessages.ShowError(GuiManager.StringTable.Get("ExportWizardPathNotFound"));
                e.Cancel = true;
                return;
            }
            // The cursor is restored in finally, whether the export succeeds or fails.
            Cursor old = Wizard.Cursor;
            Wizard.Cursor = Cursors.WaitCursor;
            try
            {
                foreach (Layout layout in layouts)
                {
                    // A closed layout is loaded for its picture and closed again, as the PDF export does.
                    bool loaded = !layout.IsLocalOpen;
                    // IsLocalOpen is read before loading, so only layouts this loop loaded are
                    // closed, in finally, even when the export throws.
                    if (loaded)
                        layout.Project.LoadResource(layout);
                    try
                    {
                        ExportWizard.AsThePageViewShows(layout, () => Export(layout));
                    }
                    finally
                    {
                        if (loaded)
                            layout.Project.CloseResource(layout);
                    }
                }
                // Reached only when every layout was written; a failure midway leaves the files
                // already written but keeps the old settings.
                _LastConfig.FormatIndex = FormatIndex;
                _LastConfig.Dpi = Dpi.ToString();
                _LastConfig.JPGQuality = (long)nudJpgQuality.Value;
                _LastConfig.PNG8Bit = pngOptions.UsePalette;
                _LastConfig.BMP8Bit = bmpOptions.UseEightBit;
                _LastFolder = TargetFolder;
                ((ExportWizard)Wizard).TargetToOpen = TargetFolder;
            }
            catch (Exception ex)
            {
                // Cancelling keeps the wizard on this step after the error is shown.
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                Wizard.Cursor = old;
            }
        }

        private void cbFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            pngOptions.Visible = FormatIndex == 0;
            nudJpgQuality.Visible = FormatIndex == 1;
            tiffOptions.Visible = FormatIndex == 2;
            gifOptions.Visible = FormatIndex == 3;
            bmpOptions.Visible = FormatIndex == 4;
            // Only the chosen format's options are visible, and EMF has none; the dpi box is
            // disabled for GIF and EMF, whose save calls take no dpi.
            nudDpi.Enabled = FormatIndex != 3 && FormatIndex != 5;
        }

        private void btnFolder_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.SelectedPath = tbFolder.Text;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    tbFolder.Text = dlg.SelectedPath;
                }
            }
        }

        /// <summary>
        /// All option controls share pnlOptions and start hidden; the format change handler makes
        /// the matching one visible.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblFormat = new Label();
            this.cbFormat = new ComboBox();
            this.lblDpi = new Label();
            this.nudDpi = new NumericUpDown();
            this.lblFolder = new Label();
            this.tbFolder = new TextBox();
            this.btnFolder = new Button();
            this.pnlOptions = new Panel();
            this.nudJpgQuality = new NumericUpDown();
            this.pngOptions = new PngOptions();
            this.bmpOptions = new BmpOptions();
            this.gifOptions = new GifOptions();
            this.tiffOptions = new TiffOptions();
            ((ISupportInitialize)this.nudDpi).BeginInit();
            ((ISupportInitialize)this.nudJpgQuality).BeginInit();
            this.SuspendLayout();

            this.lblFormat.AutoSize = true;
            this.lblFormat.Location = new Point(16, 14);
            this.lblFormat.Text = GuiManager.StringTable.Get("ExportLayoutAsGraphicFormat");
            this.cbFormat.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbFormat.Location = new Point(216, 10);
            this.cbFormat.Name = "cbFormat";
            this.cbFormat.Size = new Size(160, 21);
            this.cbFormat.Items.AddRange(new object[] { "PNG", "JPG", "TIFF", "GIF", "BMP", "EMF" });
            this.cbFormat.SelectedIndexChanged += new EventHandler(this.cbFormat_SelectedIndexChanged);

            this.lblDpi.AutoSize = true;
            this.lblDpi.Location = new Point(16, 44);
            this.lblDpi.Text = GuiManager.StringTable.Get("ExportLayoutAsGraphicDpi");
            this.nudDpi.Location = new Point(216, 40);
            this.nudDpi.Name = "nudDpi";
            this.nudDpi.Minimum = 10;
            this.nudDpi.Maximum = 1200;
            this.nudDpi.Value = 96;
            this.nudDpi.Size = new Size(80, 20);

            this.lblFolder.AutoSize = true;
            this.lblFolder.Location = new Point(16, 74);
            this.lblFolder.Text = GuiManager.StringTable.Get("ExportLayoutAsGraphicFolder");
            this.tbFolder.Location = new Point(216, 70);
            this.tbFolder.Name = "tbFolder";
            this.tbFolder.Size = new Size(200, 20);
            this.btnFolder.Location = new Point(422, 69);
            this.btnFolder.Name = "btnFolder";
            this.btnFolder.Size = new Size(32, 22);
            this.btnFolder.Text = "...";
            this.btnFolder.Click += new EventHandler(this.btnFolder_Click);

            this.pnlOptions.Location = new Point(16, 104);
            this.pnlOptions.Size = new Size(432, 120);
            this.nudJpgQuality.Minimum = 1;
            this.nudJpgQuality.Maximum = 100;
            this.nudJpgQuality.Value = 70;
            this.nudJpgQuality.Location = new Point(124, 4);
            Control[] options = { this.pngOptions, this.bmpOptions, this.gifOptions, this.tiffOptions, this.nudJpgQuality };
            foreach (Control option in options)
            {
                option.Visible = false;
                this.pnlOptions.Controls.Add(option);
            }

            this.Controls.Add(this.pnlOptions);
            this.Controls.Add(this.btnFolder);
            this.Controls.Add(this.tbFolder);
            this.Controls.Add(this.lblFolder);
            this.Controls.Add(this.nudDpi);
            this.Controls.Add(this.lblDpi);
            this.Controls.Add(this.cbFormat);
            this.Controls.Add(this.lblFormat);
            this.Name = "ExportLayoutAsGraphic";
            this.NextStep = "ExportFinished";
            this.PreviousStep = "ChooseLayouts";
            this.Size = new Size(472, 236);
            this.ShowStep += new ShowStepEventHandler(this.ExportLayoutAsGraphic_ShowStep);
            this.ValidateStep += new CancelEventHandler(this.ExportLayoutAsGraphic_ValidateStep);
            ((ISupportInitialize)this.nudDpi).EndInit();
            ((ISupportInitialize)this.nudJpgQuality).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
