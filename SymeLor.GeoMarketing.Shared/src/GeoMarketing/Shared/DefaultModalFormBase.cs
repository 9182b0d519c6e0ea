/*
 * Base class for modal dialogs that fixes the dialog chrome: a fixed border, a help button, no
 * maximize or minimize box, and no taskbar entry. Help requests reaching WndProc, whether a
 * WM_HELP message or the caption's help button, are handled by ShowHelp. ShowHelp opens this
 * instance's HelpTopic in the help file named by the static HelpFileName, which every dialog
 * shares. HelpFileName must be set before any dialog can show help.
 */
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Shared
{
    public class DefaultModalFormBase : System.Windows.Forms.Form
    {
        private System.ComponentModel.Container components;
        private string _HelpTopic;
        /// <summary>
        /// Static, so one assignment serves every dialog deriving from this class.
        /// </summary>
        private static string _HelpFileName;

        public DefaultModalFormBase()
        {
            InitializeComponent();
        }

        public static string HelpFileName
        {
            get { return DefaultModalFormBase._HelpFileName; }
            set { DefaultModalFormBase._HelpFileName = value; }
        }

        public string HelpTopic
        {
            get { return _HelpTopic; }
            set { this._HelpTopic = value; }
        }
        /// <summary>
        /// These "new" properties hide the Form members, so every set writes the fixed value. Code
        /// that reaches the property through a Form-typed reference still sets the base value
        /// directly.
        /// </summary>
        public new bool HelpButton
        {
            get { return true; }
            set { base.HelpButton = true; }
        }
        public new bool MaximizeBox
        {
            get { return false; }
            set { base.MaximizeBox = false; }
        }
        public new bool MinimizeBox
        {
            get { return false; }
            set { base.MinimizeBox = false; }
        }
        public new bool ShowInTaskbar
        {
            get { return false; }
            set { base.ShowInTaskbar = false; }
        }



        protected override void WndProc(ref Message msg)
        {
            try
            {
                // WM_HELP, sent when F1 is pressed, is consumed here and not passed to the base.
                if (msg.Msg == 0x53)
                {
                    ShowHelp();
                    return;
                }

                if (msg.Msg == 0x112)
                {
                    // SC_CONTEXTHELP comes from the caption help button. Returning early skips the
                    // default context-help cursor mode.
                    if ((int)msg.WParam == 0xf180)
                    {
                        ShowHelp();
                        return;
                    }
                }
                if (msg.Msg == 0x1c)
                {
                    // A WParam of 1 means the application is being activated, so the owner window
                    // is repainted.
                    if ((int)msg.WParam == 1)
                    {
                        if (this.Owner != null)
                        {
                            this.Owner.Refresh();
                        }
                    }
                }
                // Every message not consumed above still reaches the default handling.
                base.WndProc(ref msg);

            }
            catch
            {
                throw;
            }
        }

        private void ShowHelp()
        {
            // Help opens only with a help file name and a non-empty topic.
            if (this._HelpTopic != "" & _HelpFileName != null)
            {
                Help.ShowHelp(null, _HelpFileName, HelpNavigator.Topic, this._HelpTopic);
            }
        }

        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only managed components are disposed, and only when called from Dispose().
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Vom Windows Form-Designer generierter Code
        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DefaultModalFormBase));
            this.SuspendLayout();
            // 
            // DefaultModalFormBase
            // 
            resources.ApplyResources(this, "$this");
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DefaultModalFormBase";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

        }
        #endregion

    }
}
