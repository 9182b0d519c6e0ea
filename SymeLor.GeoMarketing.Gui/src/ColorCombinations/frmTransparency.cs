/*
 * A modal dialog sets a value through a 0 to 255 slider and a text box that shows the slider value
 * as a rounded percentage. The two controls mirror each other through their change handlers. The
 * shared _eventListenersEnabled flag is cleared during each programmatic update so that the
 * mirrored change does not bounce back. Callers read or set TransparencyValue, which is the
 * inverse of the slider, and check DialogResult, which the OK and Cancel buttons set.
 */
using System;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.ColorCombinations
{
    internal partial class frmTransparency : SymeLor.GeoMarketing.Shared.DefaultModalFormBase
    {
        private const string CURRENT_HELP_TOPIC = "fuellung_formatieren.htm";

        private bool _eventListenersEnabled = true;

        public frmTransparency()
        {
            InitializeComponent();

            // Without a GuiManager instance, the event wiring, help topic, button texts and
            // initial value are all skipped, leaving only the designer layout.
            if (GuiManager.Instance == null)
                return;

            btnOk.Click += new EventHandler(handle_btnOk_Click);
            btnCancel.Click += new EventHandler(handle_btnCancel_Click);

            scAlpha.ValueChanged += new GeoMarketing.RegioControls.SliderControl.ValueChangedEventHandler(handle_scAlpha_ValueChanged);

            tbTransparency.TextChanged += new EventHandler(handle_tbTransparency_TextChanged);

            this.HelpTopic = CURRENT_HELP_TOPIC;
            
            initStrings();
            initAlphaValue(0);
        }

        public int TransparencyValue
        {
            get
            {
                return 255 - scAlpha.Value;
            }
            set
            {
                // The slider holds 255 minus the transparency, so a transparency of 55 puts the
                // slider at 200. Math.Abs keeps the result non-negative above 255, so 300 gives
                // 45.
                scAlpha.Value = Math.Abs(value - 255);
            }
        }

        private void initStrings()
        {
            btnOk.Text = GuiStrings.ButtonText_OK;
            btnCancel.Text = GuiStrings.ButtonText_Cancel;
        }

        private void initAlphaValue(int alpha)
        {
            // The flag is cleared while both controls are set, so the slider and text box handlers
            // return at once instead of rewriting each other.
            _eventListenersEnabled = false;
            try
            {
                scAlpha.Value = alpha;
                tbTransparency.Text = getAlphaValueText(alpha);
            }
            catch
            { }
            finally
            {
                _eventListenersEnabled = true;
            }
        }

        private string getAlphaValueText(int alpha)
        {
            // Maps 0 to 255 onto a whole percentage, so 128 gives 128 / 255 * 100 = 50.2, which is
            // shown as "50 %".
            return Math.Round(alpha / 255.0f * 100, 0).ToString() + " %";
        }

        private void handle_btnOk_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        private void handle_btnCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void handle_scAlpha_ValueChanged(int Value)
        {
            if (_eventListenersEnabled == false)
                return;

            try
            {
                _eventListenersEnabled = false;
                tbTransparency.Text = getAlphaValueText(Value);
            }
            catch
            { }
            finally
            {
                _eventListenersEnabled = true;
            }
        }

        private void handle_tbTransparency_TextChanged(object sender, EventArgs e)
        {
            if (_eventListenersEnabled == false)
                return;

            try
            {
                _eventListenersEnabled = false;
                string txt = tbTransparency.Text;
                if (txt.Contains("%"))
                {
                    txt = txt.Replace("%", "");
                }
                txt = txt.Trim();
                int result;
                // Input is accepted with or without a percent sign. Numbers outside 0 to 100 are
                // clamped and then scaled to the slider range, so 40 gives round(40 * 255 / 100) =
                // 102.
                if (Int32.TryParse(txt, out result))
                {
                    int result2 = Math.Max(0, Math.Min(100, result));
                    int newValue = (int)Math.Round(result2 * 255 / 100.0f, 0);
                    if (scAlpha.Value != newValue)
                    {
                        scAlpha.Value = newValue;
                    }
                }
                else
                {
                    // Unparsable text is replaced by the slider's current percentage. The cleared
                    // flag keeps this write from re-entering the handler.
                    tbTransparency.Text = Math.Round(scAlpha.Value / 255.0f * 100, 0).ToString() + " %";
                }
            }
            catch
            { }
            finally
            {
                _eventListenersEnabled = true;
            }
        }
    }
}
