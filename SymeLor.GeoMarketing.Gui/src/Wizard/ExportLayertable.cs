/*
 * Holds the layer set through CurrentLayer and a file name, and proposes a name when shown. The
 * export itself runs in ValidateStep, so moving on from the step is what writes the file. Export
 * is static and depends only on its arguments, and Quote applies the same separator rule to column
 * names and values.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Export wizard step that writes the table of the current layer as a text file: one header line with
    /// the column names, then one line per object, the values formatted as the table shows them,
    /// separated by semicolons (a value holding the separator, a quote or a line break is quoted).
    /// The file becomes the wizard's TargetToOpen.
    /// </summary>
    internal class ExportLayertable : BaseInteriorStep
    {
        private const char Separator = ';';

        private Layer _CurrentLayer;
        private Label lblLayer;
        private TextBox tbLayer;
        private Label lblFile;
        private TextBox tbFile;
        private Button btnFile;

        public ExportLayertable()
        {
            InitializeComponent();
            StepTitle = GuiManager.StringTable.Get("ExportLayertableStepTitle");
            StepDescription = GuiManager.StringTable.Get("ExportLayertableStepDescription");
        }

        public Layer CurrentLayer
        {
            get { return _CurrentLayer; }
            set { _CurrentLayer = value; }
        }

        public string FileName
        {
            get { return tbFile.Text; }
            set { tbFile.Text = value; }
        }

        /// <summary>
        /// The step exports the layer the wizard was opened with and opens none of its own, so there
        /// is no layer to close.
        /// </summary>
        public void CloseLayerIfNecessary()
        {
        }

        /// <summary>
        /// Writes the table of the layer to the file.
        /// </summary>
        public static void Export(Layer layer, string fileName)
        {
            // false overwrites an existing file; Encoding.UTF8 makes the writer start the file
            // with a byte order mark.
            using (StreamWriter writer = new StreamWriter(fileName, false, Encoding.UTF8))
            {
                int columnCount = layer.Columns.Count;
                StringBuilder line = new StringBuilder();
                for (int c = 0; c < columnCount; c++)
                {
                    if (c > 0) line.Append(Separator);
                    line.Append(Quote(layer.Columns[c].Name));
                }
                writer.WriteLine(line.ToString());
                for (int i = 0; i < layer.ObjectCount; i++)
                {
                    // One StringBuilder is reused for all lines; setting its length to zero
                    // empties it before each object.
                    line.Length = 0;
                    for (int c = 0; c < columnCount; c++)
                    {
                        if (c > 0) line.Append(Separator);
                        object value = layer.GetValue(i, c);
                        // Missing values become empty fields; all others go through the layer's
                        // own formatting for the column, so the file holds the text the table
                        // shows.
                        line.Append(Quote(value == null || value is DBNull ? "" : layer.FormatValue(value, c)));
                    }
                    writer.WriteLine(line.ToString());
                }
            }
        }

        private static string Quote(string text)
        {
            // Text is returned unchanged unless it holds the separator, a quote, a line feed or a
            // carriage return; then it is wrapped in quotes with inner quotes doubled, e.g. He
            // said "hi" becomes "He said ""hi""".
            if (text.IndexOf(Separator) < 0 && text.IndexOf('"') < 0 && text.IndexOf('\n') < 0 && text.IndexOf('\r') < 0)
            {
                return text;
            }
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        private void ExportLayertable_ShowStep(object sender, ShowStepEventArgs e)
        {
            tbLayer.Text = _CurrentLayer != null ? _CurrentLayer.Name : "";
            // A name is proposed only while the box is empty, so a name the user typed or picked
            // survives a return to the step; the default is the export folder from the settings
            // plus the layer name and .csv.
            if (tbFile.Text.Length == 0 && _CurrentLayer != null)
            {
                tbFile.Text = Path.Combine(_CurrentLayer.Application.Settings.ExportPath, _CurrentLayer.Name + ".csv");
            }
        }

        private void ExportLayertable_ValidateStep(object sender, CancelEventArgs e)
        {
            // Without a layer or a file name, the step stays open with a message and nothing is
            // written.
            if (_CurrentLayer == null)
            {
                GuiMessages.ShowError(GuiManager.StringTable.Get("ExportWizardNoLayers"));
                e.Cancel = true;
                return;
            }
            if (tbFile.Text.Trim().Length == 0)
            {
                GuiMessages.ShowError(GuiManager.StringTable.Get("ExportWizardFilenameMissing"));
                e.Cancel = true;
                return;
            }
            try
            {
                // TargetToOpen is set only after Export has returned; a failure cancels the step
                // so the user can change the name and try again.
                Export(_CurrentLayer, tbFile.Text);
                ((ExportWizard)Wizard).TargetToOpen = tbFile.Text;
            }
            catch (Exception ex)
            {
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void btnFile_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = GuiManager.StringTable.Get("ExportWizardFilterCSV");
                dlg.FileName = tbFile.Text;
                // Cancelling the dialog keeps the current file name, which is also the dialog's
                // starting point.
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    tbFile.Text = dlg.FileName;
                }
            }
        }

        private void InitializeComponent()
        {
            this.lblLayer = new Label();
            this.tbLayer = new TextBox();
            this.lblFile = new Label();
            this.tbFile = new TextBox();
            this.btnFile = new Button();
            this.SuspendLayout();
            this.lblLayer.AutoSize = true;
            this.lblLayer.Location = new Point(16, 14);
            this.lblLayer.Text = GuiManager.StringTable.Get("ExportWizardLayer");
            this.tbLayer.Location = new Point(140, 10);
            this.tbLayer.ReadOnly = true;
            this.tbLayer.Size = new Size(270, 20);
            this.lblFile.AutoSize = true;
            this.lblFile.Location = new Point(16, 44);
            this.lblFile.Text = GuiManager.StringTable.Get("ExportWizardFile");
            this.tbFile.Location = new Point(140, 40);
            this.tbFile.Name = "tbFile";
            this.tbFile.Size = new Size(270, 20);
            this.btnFile.Location = new Point(416, 39);
            this.btnFile.Size = new Size(32, 22);
            this.btnFile.Text = "...";
            this.btnFile.Click += new EventHandler(this.btnFile_Click);
            this.Controls.Add(this.btnFile);
            this.Controls.Add(this.tbFile);
            this.Controls.Add(this.lblFile);
            this.Controls.Add(this.tbLayer);
            this.Controls.Add(this.lblLayer);
            this.Name = "ExportLayertable";
            this.NextStep = "ExportFinished";
            this.PreviousStep = "ChooseAction";
            this.Size = new Size(472, 236);
            this.ShowStep += new ShowStepEventHandler(this.ExportLayertable_ShowStep);
            this.ValidateStep += new CancelEventHandler(this.ExportLayertable_ValidateStep);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
