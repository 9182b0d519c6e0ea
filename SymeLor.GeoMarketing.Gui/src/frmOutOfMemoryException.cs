/*
 * Shows a modal error report for an exception and lets the user save it to a text file. The
 * constructor stores the sender, exception and description, sizes the dialog from the details
 * check box, then fills a read-only text box with the report. The save button writes the same
 * report text again, followed by the current project's structure data when a project is open.
 * Ticking the check box grows the dialog to reveal the report text, and clearing it hides the
 * text.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    internal class frmOutOfMemoryException : DefaultModalFormBase
    {
        /// <summary>
        /// Set once in the constructor and read by both report builders; sender and exception are
        /// dereferenced without checks, so both must be non-null.
        /// </summary>
        private object _Sender;
        private Exception _Exception;
        private string _Description;
        private System.ComponentModel.IContainer components;
        private Label label1;
        private Label label2;
        private Button button1;
        private Button btnSaveReport;
        private Panel panel1;
        private CheckBox checkBox1;
        private RichTextBox richTextBox1;

        public frmOutOfMemoryException( object sender, Exception ex, string description )
        {
            InitializeComponent();
            _Sender = sender;
            _Exception = ex;
            _Description = description;
            // Called with null arguments only to apply the initial collapsed or expanded height
            // before the form is shown; the handler ignores both arguments.
            this.checkBox1_CheckedChanged( this, null );

            // Overwrites the placeholder text that InitializeComponent puts in the report box.
            setText();
        }
        private void setText()
        {
            StringBuilder a = new StringBuilder();
            AppDomain b = AppDomain.CurrentDomain;
            a.AppendLine( DateTime.Now.ToLongDateString() );
            a.AppendLine( AppConfig.LongApplicationName );
            a.AppendLine();
            // Lists every assembly loaded in the current domain at the moment the dialog is built,
            // one full name per line.
            foreach (System.Reflection.Assembly c in b.GetAssemblies())
            {
                a.AppendLine( c.FullName );
            }
            a.AppendLine();
            a.AppendLine( _Sender.ToString() );
            a.AppendLine();
            a.AppendLine( _Description );
            a.AppendLine();
            a.AppendLine( _Exception.Message );
            a.AppendLine();
            a.AppendLine( _Exception.StackTrace );
            Exception e;
            // Walks the whole InnerException chain, outermost first, adding a blank line, the
            // message, another blank line and the stack trace for each level.
            if ((e = _Exception.InnerException) != null)
            {
                do
                {
                    a.AppendLine();
                    a.AppendLine( e.Message );
                    a.AppendLine();
                    a.AppendLine( e.StackTrace );
                }
                while ((e = e.InnerException) != null);
            }

            this.richTextBox1.Text = a.ToString();
        }
        private void btnSaveReport_Click( object sender, EventArgs e )
        {
            SaveFileDialog a;
            a = new SaveFileDialog();
            a.Filter = GuiManager.StringTable.Get( "DlgFilter_ErrorReport" );
            a.Title = GuiManager.StringTable.Get( "DlgCaption_SaveErrorReport" );
            a.CheckFileExists = false;
            a.AddExtension = true;
            a.CheckPathExists = true;
            a.OverwritePrompt = true;
            a.ValidateNames = true;
            if (a.ShowDialog( this ) == DialogResult.OK)
            {
                System.IO.FileStream b;
                System.IO.StreamWriter c;
                b = null;
                c = null;
                try
                {
                    // FileMode.Create truncates an existing file; the dialog's overwrite prompt
                    // has already asked the user about replacing it.
                    b = new System.IO.FileStream( a.FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write );
                    c = new System.IO.StreamWriter( b );
                    c.WriteLine( DateTime.Now.ToLongDateString() );
                    c.WriteLine( AppConfig.LongApplicationName );
                    c.WriteLine();
                    AppDomain d = AppDomain.CurrentDomain;
                    foreach (System.Reflection.Assembly e1 in d.GetAssemblies())
                    {
                        c.WriteLine( e1.FullName );
                    }
                    c.WriteLine();
                    c.WriteLine( _Sender.ToString() );
                    c.WriteLine();
                    c.WriteLine( _Description );
                    c.WriteLine();
                    c.WriteLine( _Exception.Message );
                    c.WriteLine();
                    c.WriteLine( _Exception.StackTrace );
                    Exception e2;
                    if ((e2 = _Exception.InnerException) != null)
                    {
                        do
                        {
                            c.WriteLine();
                            c.WriteLine( e2.Message );
                            c.WriteLine();
                            c.WriteLine( e2.StackTrace );
                        }
                        while ((e2 = e2.InnerException) != null);
                    }

                    string f;
                    // Any failure while reading project data is swallowed, so the report written
                    // so far is still flushed and kept.
                    try
                    {
                        if (GuiManager.RegioApplication.Project != null)
                        {
                            f = GuiManager.RegioApplication.Project.GetStructureData();
                            c.WriteLine( "--- PROJECT DATA ---" );
                            c.WriteLine( f );
                            c.WriteLine( "--- END DATA ---" );
                        }
                    }
                    catch
                    {
                    }
                    // Flushed here so that a failed write is reported to the user before closing.
                    c.Flush();
                }
                catch (System.IO.IOException ex)
                {
                    // Only I/O failures are shown to the user; any other exception type leaves
                    // this handler.
                    MessageBox.Show( this, ex.Message, a.Title, MessageBoxButtons.OK, MessageBoxIcon.Error );
                }
                finally
                {
                    try
                    {
                        // Errors while closing are swallowed, including the case where the stream
                        // or writer was never created because opening the file failed.
                        c.Close();
                        c.Dispose();
                        b.Close();
                        b.Dispose();
                    }
                    catch
                    {
                    }
                    c = null;
                    b = null;
                }
            }
        }
        private void checkBox1_CheckedChanged( object sender, EventArgs e )
        {
            Size a = this.ClientSize;
            if (this.checkBox1.Checked)
            {
                // Expanded height runs to the bottom of the report box plus a 2-pixel gap and the
                // button panel; for a box at Y 60 with height 200 and a 40-pixel panel, the height
                // is 302.
                this.ClientSize = new Size( a.Width, this.richTextBox1.Location.Y + this.richTextBox1.Height + 2 + this.panel1.Height );
            }
            else
            {
                // Collapsed height stops at the top of the report box and adds only the panel, so
                // with the same numbers the height is 100; the width never changes.
                this.ClientSize = new Size( a.Width, this.richTextBox1.Location.Y + this.panel1.Height );
            }
        }
        protected override void Dispose( bool disposing )
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( frmOutOfMemoryException ) );
            this.label1 = new Label();
            this.label2 = new Label();
            this.button1 = new Button();
            this.btnSaveReport = new Button();
            this.panel1 = new Panel();
            this.checkBox1 = new CheckBox();
            this.richTextBox1 = new RichTextBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources( this.label1, "label1" );
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources( this.label2, "label2" );
            this.label2.Name = "label2";
            // 
            // button1
            // 
            resources.ApplyResources( this.button1, "button1" );
            this.button1.DialogResult = DialogResult.OK;
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // btnSaveReport
            // 
            resources.ApplyResources( this.btnSaveReport, "btnSaveReport" );
            this.btnSaveReport.Name = "btnSaveReport";
            this.btnSaveReport.UseVisualStyleBackColor = true;
            this.btnSaveReport.Click += new EventHandler( this.btnSaveReport_Click );
            // 
            // panel1
            // 
            this.panel1.Controls.Add( this.checkBox1 );
            this.panel1.Controls.Add( this.button1 );
            this.panel1.Controls.Add( this.btnSaveReport );
            resources.ApplyResources( this.panel1, "panel1" );
            this.panel1.Name = "panel1";
            // 
            // checkBox1
            // 
            resources.ApplyResources( this.checkBox1, "checkBox1" );
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new EventHandler( this.checkBox1_CheckedChanged );
            // 
            // richTextBox1
            // 
            resources.ApplyResources( this.richTextBox1, "richTextBox1" );
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Text = GuiStrings.CategoryControlCategoryFormat;
            // 
            // frmOutOfMemoryException
            // 
            resources.ApplyResources( this, "$this" );
            this.Controls.Add( this.panel1 );
            this.Controls.Add( this.label1 );
            this.Controls.Add( this.richTextBox1 );
            this.Controls.Add( this.label2 );
            this.Name = "frmOutOfMemoryException";
            this.panel1.ResumeLayout( false );
            this.ResumeLayout( false );
        }
    }
}
