namespace SymeLor.GeoMarketing.Gui.Forms
{
    partial class frmGeocodeAddress
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGeocodeAddress));
            this.tbPostcode = new System.Windows.Forms.TextBox();
            this.tbCity = new System.Windows.Forms.TextBox();
            this.tbStreet = new System.Windows.Forms.TextBox();
            this.lStreet = new System.Windows.Forms.Label();
            this.lPostcode = new System.Windows.Forms.Label();
            this.lMunicipality = new System.Windows.Forms.Label();
            this.bValidate = new System.Windows.Forms.Button();
            this.bReset = new System.Windows.Forms.Button();
            this.lFoundAddress = new System.Windows.Forms.Label();
            this.bOk = new System.Windows.Forms.Button();
            this.bClose = new System.Windows.Forms.Button();
            this.lID = new System.Windows.Forms.Label();
            this.tbID = new System.Windows.Forms.TextBox();
            this.lLayer = new System.Windows.Forms.Label();
            this.cbLayer = new System.Windows.Forms.ComboBox();
            this.virtualMapControl = new SymeLor.GeoMarketing.RegioControls.LayoutControl();
            this.lInitializeMap = new System.Windows.Forms.Label();
            this.cbCountries = new System.Windows.Forms.ComboBox();
            this.lCountry = new System.Windows.Forms.Label();
            this.SuspendLayout();
            resources.ApplyResources(this.tbPostcode, "tbPostcode");
            this.tbPostcode.Name = "tbPostcode";
            this.tbPostcode.TextChanged += new System.EventHandler(this.tb_TextChanged);
            resources.ApplyResources(this.tbCity, "tbCity");
            this.tbCity.Name = "tbCity";
            this.tbCity.TextChanged += new System.EventHandler(this.tb_TextChanged);
            resources.ApplyResources(this.tbStreet, "tbStreet");
            this.tbStreet.Name = "tbStreet";
            this.tbStreet.TextChanged += new System.EventHandler(this.tb_TextChanged);
            resources.ApplyResources(this.lStreet, "lStreet");
            this.lStreet.Name = "lStreet";
            resources.ApplyResources(this.lPostcode, "lPostcode");
            this.lPostcode.Name = "lPostcode";
            resources.ApplyResources(this.lMunicipality, "lMunicipality");
            this.lMunicipality.Name = "lMunicipality";
            resources.ApplyResources(this.bValidate, "bValidate");
            this.bValidate.Name = "bValidate";
            this.bValidate.UseVisualStyleBackColor = true;
            this.bValidate.Click += new System.EventHandler(this.bValidate_Click);
            resources.ApplyResources(this.bReset, "bReset");
            this.bReset.Name = "bReset";
            this.bReset.UseVisualStyleBackColor = true;
            this.bReset.Click += new System.EventHandler(this.bReset_Click);
            resources.ApplyResources(this.lFoundAddress, "lFoundAddress");
            this.lFoundAddress.ForeColor = System.Drawing.Color.Green;
            this.lFoundAddress.Name = "lFoundAddress";
            resources.ApplyResources(this.bOk, "bOk");
            this.bOk.Name = "bOk";
            this.bOk.UseVisualStyleBackColor = true;
            this.bOk.Click += new System.EventHandler(this.bOk_Click);
            resources.ApplyResources(this.bClose, "bClose");
            this.bClose.Name = "bClose";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            resources.ApplyResources(this.lID, "lID");
            this.lID.Name = "lID";
            resources.ApplyResources(this.tbID, "tbID");
            this.tbID.Name = "tbID";
            resources.ApplyResources(this.lLayer, "lLayer");
            this.lLayer.Name = "lLayer";
            this.cbLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLayer.FormattingEnabled = true;
            resources.ApplyResources(this.cbLayer, "cbLayer");
            this.cbLayer.Name = "cbLayer";
            this.virtualMapControl.ActiveMap = null;
            resources.ApplyResources(this.virtualMapControl, "virtualMapControl");
            this.virtualMapControl.AutoCalcSize = true;
            this.virtualMapControl.AutoText = null;
            this.virtualMapControl.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.virtualMapControl.CheckIsHiddenByMaximizedMdiChild = false;
            this.virtualMapControl.ClickType = SymeLor.GeoMarketing.Api.LayoutClickType.Select;
            this.virtualMapControl.CollectRefreshRects = false;
            this.virtualMapControl.ContextMenuLocked = true;
            this.virtualMapControl.DoubleClickMaximizeMapAllowed = false;
            this.virtualMapControl.DrawControlBorderAndShadow = false;
            this.virtualMapControl.GuiContext = null;
            this.virtualMapControl.InitialLayoutPosition = new System.Drawing.Point(0, 0);
            this.virtualMapControl.InitialZoom = 100F;
            this.virtualMapControl.InitialZoomType = SymeLor.GeoMarketing.Api.LayoutZoomType.Page;
            this.virtualMapControl.LayoutPosition = new System.Drawing.Point(27, 16);
            this.virtualMapControl.Name = "virtualMapControl";
            this.virtualMapControl.RefreshEnabled = true;
            this.virtualMapControl.RenderAsync = true;
            this.virtualMapControl.ShowMasterPage = false;
            this.virtualMapControl.SizeChangedHandlerEnabled = true;
            this.virtualMapControl.TooltipsEnabled = true;
            this.virtualMapControl.VisibleContextMenuToolKeys = null;
            this.virtualMapControl.Zoom = 100F;
            this.virtualMapControl.ZoomType = SymeLor.GeoMarketing.Api.LayoutZoomType.Page;
            resources.ApplyResources(this.lInitializeMap, "lInitializeMap");
            this.lInitializeMap.Name = "lInitializeMap";
            this.cbCountries.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCountries.FormattingEnabled = true;
            resources.ApplyResources(this.cbCountries, "cbCountries");
            this.cbCountries.Name = "cbCountries";
            resources.ApplyResources(this.lCountry, "lCountry");
            this.lCountry.Name = "lCountry";
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cbCountries);
            this.Controls.Add(this.lCountry);
            this.Controls.Add(this.cbLayer);
            this.Controls.Add(this.lLayer);
            this.Controls.Add(this.tbID);
            this.Controls.Add(this.lID);
            this.Controls.Add(this.bClose);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.lFoundAddress);
            this.Controls.Add(this.bReset);
            this.Controls.Add(this.bValidate);
            this.Controls.Add(this.lMunicipality);
            this.Controls.Add(this.lPostcode);
            this.Controls.Add(this.lStreet);
            this.Controls.Add(this.tbStreet);
            this.Controls.Add(this.tbCity);
            this.Controls.Add(this.tbPostcode);
            this.Controls.Add(this.lInitializeMap);
            this.Controls.Add(this.virtualMapControl);
            this.Name = "frmGeocodeAddress";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmGeocodeAddress_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TextBox tbPostcode;
        private System.Windows.Forms.TextBox tbCity;
        private System.Windows.Forms.TextBox tbStreet;
        private System.Windows.Forms.Label lStreet;
        private System.Windows.Forms.Label lPostcode;
        private System.Windows.Forms.Label lMunicipality;
        private System.Windows.Forms.Button bValidate;
        private System.Windows.Forms.Button bReset;
        private System.Windows.Forms.Label lFoundAddress;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Button bClose;
        private System.Windows.Forms.Label lID;
        private System.Windows.Forms.TextBox tbID;
        private System.Windows.Forms.Label lLayer;
        private System.Windows.Forms.ComboBox cbLayer;
        private SymeLor.GeoMarketing.RegioControls.LayoutControl virtualMapControl;
        private System.Windows.Forms.Label lInitializeMap;
        private System.Windows.Forms.ComboBox cbCountries;
        private System.Windows.Forms.Label lCountry;
    }
}
