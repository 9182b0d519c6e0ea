/*
 * A modal dialog lists, as checked items, the MapLayerSettingsSaveLoadFlags values that fit the
 * layer type, titled for saving or loading; after it closes, the caller reads Settings for the
 * flags left checked.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Chooses which parts of a map layer's settings are saved as, or loaded from, the defaults.
    /// Symbols are offered for point layers only, brushes not for line layers.
    /// </summary>
    internal class frmLoadSaveDefaultSettings : DefaultModalFormBase
    {
        private Label lblInfo;
        private CheckedListBox lbSettings;
        private Button btnOK;
        private Button btnCancel;

        public frmLoadSaveDefaultSettings(bool save, LayerType layerType)
        {
            InitializeComponent();
            Text = save ? "Save Default Settings" : "Load Default Settings";
            lblInfo.Text = save ? "Save these settings as defaults:" : "Load these settings from the defaults:";
            foreach (MapLayerSettingsSaveLoadFlags flag in Enum.GetValues(typeof(MapLayerSettingsSaveLoadFlags)))
            {
                // None and All are never listed, so only the other flags can be checked.
                if (flag == MapLayerSettingsSaveLoadFlags.None || flag == MapLayerSettingsSaveLoadFlags.All)
                    continue;
                // Both symbol flags appear only for point layers; any other layer type skips them.
                if ((flag == MapLayerSettingsSaveLoadFlags.Symbols || flag == MapLayerSettingsSaveLoadFlags.SymbolPoints) && layerType != LayerType.Point)
                    continue;
                if (flag == MapLayerSettingsSaveLoadFlags.Brushes && layerType == LayerType.Line)
                    continue;
                // Every item starts checked, so accepting unchanged selects all offered flags.
                lbSettings.Items.Add(flag, true);
            }
        }

        /// <summary>
        /// The checked settings.
        /// </summary>
        public MapLayerSettingsSaveLoadFlags Settings
        {
            get
            {
                // Starting from None means unchecking every item yields None.
                MapLayerSettingsSaveLoadFlags flags = MapLayerSettingsSaveLoadFlags.None;
                foreach (MapLayerSettingsSaveLoadFlags flag in lbSettings.CheckedItems)
                    flags |= flag;
                return flags;
            }
        }

        /// <summary>
        /// OK and Cancel set DialogResult and are the accept and cancel buttons, so Enter and Esc
        /// close the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblInfo = new Label();
            this.lbSettings = new CheckedListBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblInfo.Location = new System.Drawing.Point(12, 9);
            this.lblInfo.Size = new System.Drawing.Size(250, 18);
            this.lbSettings.CheckOnClick = true;
            this.lbSettings.Location = new System.Drawing.Point(12, 30);
            this.lbSettings.Size = new System.Drawing.Size(250, 200);
            this.lbSettings.Name = "lbSettings";
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(106, 240);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(187, 240);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(274, 275);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.lbSettings);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "frmLoadSaveDefaultSettings";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
