using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using static SymeLor.GeoMarketing.Api.Settings;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{

  /// <summary>
  /// Eingabefenster für Fahrdistanz, Fahrzeit, Radius oder Puffer.
	/// Let's the user specifiy the driving distance/time, the radius or the buffer width
	/// for the info tool.
  /// </summary>
  internal class frmDistanceOrTime : System.Windows.Forms.Form
  {
    #region Components and variables
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.NumericUpDown numericUpDown1;
    private System.Windows.Forms.Label lbUnit;
    /// <summary>
    /// Flag if it is for diplaying the distance or the time
    /// </summary>
    private bool _IsDistance = false;
    /// <summary>
    /// flag if it is for displaying the radius instead
    /// </summary>
    private bool _IsRadius = false;
    /// <summary>
    /// flag if it is for displaying the buffer instead
    /// </summary>
    private bool _IsBuffer = false;

		/// <summary>
		/// Every setter reloads value, unit label and title from the settings. Once the constructor
		/// has run, a changed value also raises ValueChanged and so is stored again. When several
		/// flags are true, radius wins, then buffer, then distance, otherwise drive time.
		/// </summary>
		public bool IsDistance
    {
      get { return _IsDistance; }
      set
      {
        _IsDistance = value;
        Initialize();
      }
    }

    public bool IsRadius
    {
      get { return _IsRadius; }
      set
      {
        _IsRadius = value;
        Initialize();
      }
    }

    public bool IsBuffer
    {
      get { return _IsBuffer; }
      set
      {
        _IsBuffer = value;
        Initialize();
      }
    }

    #endregion

    /// <summary>
    /// Konstruktor
    /// </summary>
    /// <param name="isDistance">true für distance</param>
    public frmDistanceOrTime(bool isDistance)
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
      _IsDistance = isDistance;
      // Runs before ValueChanged is subscribed below, so loading the stored value does not write
      // it back to the settings.
      Initialize();

      // The application object outlives this form. The handler is removed again in FormClosing and
      // in Dispose. Otherwise the form stays referenced and keeps receiving setting changes.
      GuiComponentAccessor.Instance.RegioApplication.SettingChanged += new SettingChangedHandler(RegioApplication_SettingChanged);
      numericUpDown1.ValueChanged += new EventHandler(numericUpDown1_ValueChanged);
    }

    #region Clean up
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }

      // Removing a handler that is no longer attached does nothing, so repeating the removal after
      // FormClosing has no effect. A new delegate for the same method and instance matches the
      // attached one.
      GuiComponentAccessor.Instance.RegioApplication.SettingChanged -= new SettingChangedHandler(RegioApplication_SettingChanged);
      numericUpDown1.ValueChanged -= new EventHandler(numericUpDown1_ValueChanged);

      base.Dispose(disposing);
    }
    #endregion

    #region settingchange
    /// <summary>
    /// reagiert auf Einstellungsänderungen für Fahrzeit/distanz, Puffer bzw den InfoToolRadius in einstellungen
    /// </summary>
    private void RegioApplication_SettingChanged(SettingType st, object OldValue, object NewValue)
    {
      // Only the first matching branch runs. NewValue must be a boxed float, or the unboxing cast
      // throws. Distances come in metres and are shown in the display units, as Initialize shows
      // them. Assigning Value raises ValueChanged when it differs from the current value, and that
      // handler writes it back into the settings.
      if (st == SettingType.InfoToolDriveDistance && _IsDistance)
      {
        ShowMeters((float)NewValue);
      }
      else if (st == SettingType.InfoToolDriveTime && !_IsDistance && !_IsRadius && !_IsBuffer)
      {
        numericUpDown1.Value = (decimal)(float)NewValue;
      }
      else if (st == SettingType.InfoToolBufferWidth && _IsBuffer)
      {
        ShowMeters((float)NewValue);
      }
      else if (st == SettingType.InfoToolRadius && _IsRadius)
      {
        ShowMeters((float)NewValue);
      }
      else if (st == SettingType.DistanceDisplayUnits)
      {
        // the distance and its unit shown anew in the new display unit
        Initialize();
      }
    }

    /// <summary>
    /// Shows a distance given in metres in the display units.
    /// </summary>
    private void ShowMeters(float meters)
    {
      numericUpDown1.Value = (decimal)ApiTools.ConvertDistanceUnits(meters, Api.GeoLengthUnit.Meter,
        GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
    }
    #endregion

    #region initialize
    
    /// <summary>
    /// initialisiert je nach einstellung
    /// </summary>
    private void Initialize()
    {
      // The control accepts 0 to 10000 and shows two decimals. A converted value outside that
      // range makes the Value assignment throw ArgumentOutOfRangeException. For example, 2500 m
      // with kilometres as display unit is shown as 2.50.
      if (_IsRadius)
      {
        // eingehende distanz ist immer Meter, angezeigt wird in den Anzeigeeinheiten
        ShowMeters(GuiComponentAccessor.Instance.RegioApplication.Settings.InfoToolRadius);
          lbUnit.Text = GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
          this.Text = GuiManager.StringTable.Get("str_Radius");
      }
      else if(_IsBuffer)
      {
        // eingehende distanz ist immer Meter, angezeigt wird in den Anzeigeeinheiten
        ShowMeters(GuiComponentAccessor.Instance.RegioApplication.Settings.InfoToolBufferWidth);
          lbUnit.Text = GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
          this.Text = GuiManager.StringTable.Get("str_Buffer");
      }
      else if (_IsDistance)
      {
        // eingehende distanz ist immer Meter, angezeigt wird in den Anzeigeeinheiten
        ShowMeters(GuiComponentAccessor.Instance.RegioApplication.Settings.InfoToolDriveDistance);
          lbUnit.Text = GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
          this.Text = GuiManager.StringTable.Get("RoutedDistance");
      }
      else
      {
        // Drive time stays in minutes, so there is no unit conversion here or when storing it.
        numericUpDown1.Value = (decimal)GuiComponentAccessor.Instance.RegioApplication.Settings.InfoToolDriveTime;
        lbUnit.Text = GuiTools.GetMinutesUnitString();
        this.Text = GuiManager.StringTable.Get("RoutedTime");
      }
    }
    #endregion

    /// <summary>
    /// reagiert wenn der Benutzer den Wert selbst ändert und übergibt an die Einstellungen
    /// </summary>
    private void numericUpDown1_ValueChanged(object sender, EventArgs e)
    {
      if (_IsRadius)
      {
        // eingegebener wert ist in den Anzeigeeinheiten, gespeichert wird in Meter
        GuiComponentAccessor.Instance.RegioApplication.Settings.InfoToolRadius = 
          (float)ApiTools.ConvertDistanceUnits((double)numericUpDown1.Value, 
            GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits, Api.GeoLengthUnit.Meter);
      }
      else if (_IsBuffer)
      {
        // eingegebener wert ist in den Anzeigeeinheiten, gespeichert wird in Meter
        GuiComponentAccessor.Instance.RegioApplication.Settings.InfoToolBufferWidth = 
          (float)ApiTools.ConvertDistanceUnits((double)numericUpDown1.Value, 
            GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits, Api.GeoLengthUnit.Meter);
      }
      else if (_IsDistance)
      {
        // eingegebener wert ist in den Anzeigeeinheiten, gespeichert wird in Meter
        GuiComponentAccessor.Instance.RegioApplication.Settings.InfoToolDriveDistance = 
          (float)ApiTools.ConvertDistanceUnits((double)numericUpDown1.Value, 
            GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits, Api.GeoLengthUnit.Meter);
      }
      else
      {
        GuiComponentAccessor.Instance.RegioApplication.Settings.InfoToolDriveTime=(float)(float)numericUpDown1.Value;
      }
    }

   

    private void frmDistanceOrTime_FormClosing(object sender, FormClosingEventArgs e)
    {
      GuiComponentAccessor.Instance.RegioApplication.SettingChanged -= new SettingChangedHandler(RegioApplication_SettingChanged);
      numericUpDown1.ValueChanged -= new EventHandler(numericUpDown1_ValueChanged);
    }

    private void InitializeComponent() {
			this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this.lbUnit = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
			this.SuspendLayout();
			// 
			// numericUpDown1
			// 
			this.numericUpDown1.DecimalPlaces = 2;
			this.numericUpDown1.Location = new System.Drawing.Point(10, 11);
			this.numericUpDown1.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.numericUpDown1.Name = "numericUpDown1";
			this.numericUpDown1.Size = new System.Drawing.Size(90, 20);
			this.numericUpDown1.TabIndex = 0;
			// 
			// lbUnit
			// 
			this.lbUnit.AutoSize = true;
			this.lbUnit.Location = new System.Drawing.Point(106, 15);
			this.lbUnit.Name = "lbUnit";
			this.lbUnit.Size = new System.Drawing.Size(21, 13);
			this.lbUnit.TabIndex = 1;
			this.lbUnit.Text = "km";
			// 
			// frmDistanceOrTime
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(136, 36);
			this.Controls.Add(this.lbUnit);
			this.Controls.Add(this.numericUpDown1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MaximumSize = new System.Drawing.Size(0, 75);
			this.MinimumSize = new System.Drawing.Size(152, 75);
			this.Name = "frmDistanceOrTime";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Fahrdistanz";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmDistanceOrTime_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

    }
  }
}
