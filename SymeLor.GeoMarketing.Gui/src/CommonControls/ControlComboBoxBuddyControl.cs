using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.CommonControls
{
    /// <summary>
    /// User control, that can hold the selection interface controls.
    /// The control must be derived from the class ControlComboBoxBuddyControl
    /// Use BuddyControl property of the ControlComboBox class
    /// for assigning an instance of the selection interface control to the ControlComboBox instance
    /// </summary>
    abstract class ControlComboBoxBuddyControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Set by ControlComboBox when this control is assigned as its buddy; while null, SetText
        /// and HideControl do nothing.
        /// </summary>
        private IControlComboBox _comboBox;

        /// <summary>
        /// set or retrieve the control combo box this user control belongs to
        /// </summary>
        public IControlComboBox ComboBox
        {
            get { return _comboBox; }
            set { _comboBox = value; }
        }

        /// <summary>
        /// try to set the controls text in the interface control, if ComboBox is set
        /// </summary>
        /// <param name="text">a text</param>
        protected void SetText(string text)
        {
            if (_comboBox != null)
            {
                _comboBox.SetText(text);
            }
        }

        /// <summary>
        /// try to hide the control, if ComboBox is set
        /// </summary>
        protected void HideControl()
        {
            if (_comboBox != null)
            {
                _comboBox.HideControl();
            }
        }

        #region private Funktionen für Windoes.Forms designer

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ControlComboBoxBuddyControl
            // 
            this.Name = "ControlComboBoxBuddyControl";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
