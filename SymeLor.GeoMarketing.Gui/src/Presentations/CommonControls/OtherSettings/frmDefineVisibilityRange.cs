/*
 * Modal dialog that edits a VisibilityRange through two map-scale combo boxes, one for the lower
 * and one for the upper scale. Both combos get the same list: an entry -1 followed by the
 * application's default map scales. The VisibilityRange property translates between range and
 * combos: a scale of 0 in the range is shown as the -1 entry, and a -1 read from a combo becomes 0
 * again. Callers set the property before showing the dialog and read it back after an OK result.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui.Properties;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings
{
    internal partial class frmDefineVisibilityRange : DefaultModalFormBase
    {
        private VisibilityRange _visibilityRange;

        public frmDefineVisibilityRange()
        {
            InitializeComponent();

            // Without a running GuiManager the constructor stops after InitializeComponent, so
            // there are no click handlers, no localized button texts and no scale lists.
            if (GuiManager.Instance == null)
                return;

            btnOk.Click += new EventHandler(handle_btnOk_Click);
            btnCancel.Click += new EventHandler(handle_btnCancel_Click);

            this.HelpTopic = "weitere_einstellungen.htm";

            initStrings();

            cbFrom.AllowsIrrelevantEntry = true;
            cbTo.AllowsIrrelevantEntry = true;
            
            initMapScaleCombos();
            _visibilityRange.FromScale = 0;
            _visibilityRange.ToScale = 0;
        }

        public void SetDescriptionText(string text)
        {
            lblDescription.Text = text;
        }

        #region "Properties"

        public VisibilityRange VisibilityRange
        {
            // Writes the combos' current scales into the stored range and returns it, so every
            // member other than FromScale and ToScale comes from the last value given to the
            // setter. A NaN scale, the designer default, is not equal to -1 and is passed on
            // unchanged.
            get 
            {
                if (cbFrom.ScaleValue == -1)
                    _visibilityRange.FromScale = 0;
                else
                    _visibilityRange.FromScale = (float)cbFrom.ScaleValue;

                
                if (cbTo.ScaleValue == -1)
                    _visibilityRange.ToScale = 0;
                else
                    _visibilityRange.ToScale = (float)cbTo.ScaleValue;

                return _visibilityRange;
            }
            set 
            {
                _visibilityRange = value;

                // Example: FromScale 0 and ToScale 25000 select the -1 entry in cbFrom and 25000
                // in cbTo.
                if (value.FromScale == (float)0)
                    cbFrom.ScaleValue = -1;
                else
                    cbFrom.ScaleValue = value.FromScale;

                if (value.ToScale == (float)0)
                    cbTo.ScaleValue = -1;
                else
                    cbTo.ScaleValue = value.ToScale;
            }
        }

        #endregion


        #region "private Functions"

        private void initStrings()
        {
            btnOk.Text = GuiStrings.ButtonText_OK;
            btnCancel.Text = GuiStrings.ButtonText_Cancel;
        }

        private void initMapScaleCombos()
        {
            System.Collections.ObjectModel.Collection<float> myList = new System.Collections.ObjectModel.Collection<float>();

            float[] settingsMap = GuiManager.RegioApplication.Settings.DefaultMapScales;

            // -1 goes first so it is the top entry of both lists, and the property maps it to and
            // from a scale of 0. Example: defaults {5000, 10000} give {-1, 5000, 10000}.
            myList.Add(-1);

            for (int i = 0; i < settingsMap.Length; i++)
            {
                myList.Add(settingsMap[i]);
            }


            // Each combo is initialized with its own array, since ToArray is called once per
            // combo.
            this.cbFrom.Init(myList.ToArray());
            this.cbTo.Init(myList.ToArray());
        }

        #endregion

        #region "Eventhandler"
        private void handle_btnOk_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        private void handle_btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
        #endregion
    }
}
