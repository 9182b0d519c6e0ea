/*
 * Edits the position, size, hyperlink, rotation, tilt, center point, scale and background detail
 * of one Map layout element in a WinForms user control. Init copies the map's values into the
 * controls and into the _data buffer, then gives that buffer to DirtyChecker as its baseline. Each
 * control's change handler parses its input back into _data and reports the change to
 * DirtyChecker. ApplySettings writes the _data values that differ to the map inside one layout
 * transaction, and DisplaySettingsChanged reloads the controls when the same map reports a change.
 * Positions and sizes are held as integer micrometres and shown as millimetres, with top measured
 * downward from the section's upper edge.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Data;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings
{
	/// <summary>
	/// Shows one of two children at a time: the placeholder label when no map is loaded, or the
	/// editing panel when one is.
	/// </summary>
	internal class MapSettingsControl : UserControl
	{
        #region Fields

        /// <summary>
        /// Placeholder shown instead of pnlControlContainer while Init has been given null.
        /// </summary>
        private Label _lblNothingSelected = new Label();
        /// <summary>
        /// Map being edited, or null; every handler that touches the map checks this first.
        /// </summary>
        Map _map;
        /// <summary>
        /// Working copy of the edited values in layout units (micrometres, and the center point in
        /// millionths). It is what ApplySettings writes to the map and what DirtyChecker compares
        /// against its baseline.
        /// </summary>
        MapSettingsControlData _data;
        OpenFileDialog _openFileDialog;
        /// <summary>
        /// True only while ApplySettings runs, so that DisplaySettingsChanged ignores calls made
        /// during the map property assignments instead of re-running Init on half-applied values.
        /// </summary>
        bool _applyingSettings;

        /// <summary>
        /// With the aspect link on, these hold the last width and height pair, and the new value on
        /// one side is scaled by their ratio.
        /// </summary>
        private double _OldWidth, _OldHeight;   // former values of layout rect in µm
        /// <summary>
        /// Set while one size handler writes the other size box, so the handler fired by that write
        /// returns at once instead of scaling back.
        /// </summary>
        private bool _AspectRatioSetting;

		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pnlControlContainer;
        private System.Windows.Forms.Button btnSearchLink;
        private System.Windows.Forms.TextBox tbLink;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox tbHeight;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tbWidth;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tbTop;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbLeft;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.TextBox tbCenterLatitude;
        private System.Windows.Forms.TextBox tbCenterLongtitude;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label14;
        /// <summary>
        /// Track bar runs from 0 to 200 and is converted to and from the map's background scale
        /// factor by getDetailSliderValue and getBackgroundScaleFactor.
        /// </summary>
        private System.Windows.Forms.TrackBar trbMapDetail;
        private System.Windows.Forms.Label label15;
        private MapScaleComboBox cbMapScale;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.NumericUpDown nudTiltAxis;
        private System.Windows.Forms.NumericUpDown nudTilt;
        private System.Windows.Forms.NumericUpDown nudRotate;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label lblDetail_100;
        private System.Windows.Forms.Label lblDetail_500;
        private System.Windows.Forms.Label lblDetail_5;
        private System.Windows.Forms.Label lblSelectedElement;
        /// <summary>
        /// Checked by default; while checked, editing the width or the height rescales the other to
        /// keep the ratio.
        /// </summary>
        private System.Windows.Forms.CheckBox ckbLink;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;

        #endregion Fields

        #region Constructor

        public MapSettingsControl()
		{
			// Must run first so that every control referenced below exists before its event is
			// hooked.
			InitializeComponent();

            // At design time there is no GuiManager, so the event wiring and Init below, which use
            // application settings and strings, are skipped.
            if (GuiManager.Instance == null)
            {
                return; //Instance not created in designer!
            }

            this.SizeChanged += new EventHandler(handle_MapSettingsControl_SizeChanged);
            tbLeft.TextChanged += new EventHandler(handle_tbLeft_TextChanged);
            tbTop.TextChanged += new EventHandler(handle_tbTop_TextChanged);
            tbWidth.TextChanged += new EventHandler(handle_tbWidth_TextChanged);
            tbHeight.TextChanged += new EventHandler(handle_tbHeight_TextChanged);
            tbLink.TextChanged += new EventHandler(handle_tbLink_TextChanged);
            btnSearchLink.Click += new EventHandler(handle_btnSearchLink_Click);
            nudRotate.ValueChanged += new EventHandler(handle_nudRotate_ValueChanged);
            nudTilt.ValueChanged += new EventHandler(handle_nudTilt_ValueChanged);
            nudTiltAxis.ValueChanged += new EventHandler(handle_nudTiltAxis_ValueChanged);

            tbCenterLongtitude.TextChanged += new EventHandler(handle_tbCenterLongtitude_TextChanged);
            tbCenterLatitude.TextChanged += new EventHandler(handle_tbCenterLatitude_TextChanged);
            
            cbMapScale.ScaleValueChanged += new EventHandler(handle_cbMapScale_ScaleValueChanged);
            trbMapDetail.ValueChanged += new EventHandler(handle_trbMapDetail_ValueChanged);
            
            _openFileDialog = new OpenFileDialog();
            _openFileDialog.AddExtension = false;
            _openFileDialog.Title = GuiStrings.LinkDialogCaption;
            _openFileDialog.Filter = GuiStrings.LinkFilter;


            _lblNothingSelected.Text = GuiStrings.PresentationDialog_Label_NoSelectionInDocument;
            _lblNothingSelected.TextAlign = ContentAlignment.MiddleCenter;

            this.toolTip1.SetToolTip(this.btnSearchLink, GuiStrings.PresentationDialog_Tooltip_BtnSearchLink);

            // cbMapScale.Init fills the scale list and can raise ScaleValueChanged, whose handler
            // calls DirtyChecker.DataChanged; the checker is switched off around it.
            DirtyChecker.IsActive = false;
            cbMapScale.Init(GuiManager.RegioApplication.Settings.DefaultMapScales);
            DirtyChecker.IsActive = true;
            
            // Starts in the no-selection state, so the placeholder label fills the control until a
            // map is passed in.
            Init(null);
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// I can only do 2 different controls. _lblNorthingSelected is displayed for no Map selected. Propertystuff for Map.
        /// </summary>
        /// <param name="control"></param>
        private void setControlVisible(Control control)
        {
            // Returns early when the requested control is already the only child, so repeated Init
            // calls don't rebuild the child list.
            while (this.Controls.Count == 1 && this.Controls[0].Equals(control))
                return;
            while(this.Controls.Count > 0)
                this.Controls.RemoveAt(0);

            this.Controls.Add(control);
            // Anchoring is cleared while Location and Size are set, then set on all four sides.
            // WinForms records anchor distances from the bounds at the moment the anchor is set,
            // so the child then grows and shrinks with this control.
            control.Anchor = AnchorStyles.None;
            control.Location = new Point(0, 0);
            control.Size = this.ClientSize;
            control.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        }

        /// <summary>
        /// Loads a map into the controls, or shows the placeholder when map is null. Also called by
        /// DisplaySettingsChanged to refresh from the map.
        /// </summary>
        public void Init(Map map)
        {
            _map = map;

            if (map == null)
            {
                this.setControlVisible(_lblNothingSelected);
                return;
            }
            this.setControlVisible(pnlControlContainer);

              
            lblSelectedElement.Text = GuiStrings.PresentationDialog_Label_SelectedElement + " " + GuiTools.GetLabelOf(RgLayoutElementType.Map);

            // Each Text and Value assignment below fires its change handler, which parses the text
            // back into _data and calls DirtyChecker.DataChanged; the checker is off so these
            // loads are not taken as edits.
            DirtyChecker.IsActive = false;

            int left = map.Rectangle.Left;
            tbLeft.Text = Tools.NumberToString(((float)left) / 1000, 2);

            // Rectangle.Top counts upward from the section bottom, while the box shows distance
            // from the section top. Example: section height 297000 and Rectangle.Top 287000 give
            // top 10000, shown as "10.00".
            int top = map.Section.Height - map.Rectangle.Top;
            tbTop.Text = Tools.NumberToString(((float)top) / 1000, 2);

            int width = map.Rectangle.AbsWidth;
            // Seeds the aspect ratio pair so that the first linked width or height edit scales
            // from the map's current size.
            _OldWidth = width;
            tbWidth.Text = Tools.NumberToString(((float)width) / 1000, 2);

            int height = map.Rectangle.AbsHeight;
            _OldHeight = height;
            tbHeight.Text = Tools.NumberToString(((float)height) / 1000, 2);

            string link = (map.Hyperlink == null) ? "" : map.Hyperlink;
            tbLink.Text = link;

            // NumericUpDown throws ArgumentOutOfRangeException for a value outside its Minimum and
            // Maximum (Maximum is 360 for rotation and tilt axis, 85 for tilt), and such an
            // exception is not caught here.
            nudRotate.Value =  (decimal)map.RotationAngle;
            nudTilt.Value = (decimal)map.TiltAngle;
            nudTiltAxis.Value = (decimal)map.TiltAxisAngle;

            int longitude = map.CentralPoint.X;
            // The integer coordinate is shown divided by 1,000,000 with four decimals; for
            // example, 8123456 is shown as "8.1235".
            tbCenterLongtitude.Text = Tools.NumberToString(((float)longitude) / 1000000, 4);

            int latitude = map.CentralPoint.Y;
            tbCenterLatitude.Text = Tools.NumberToString(((float)latitude) / 1000000, 4);

            
            cbMapScale.ScaleValue = map.Scale;
            // Example: factor 3.0 gives slider 150 and factor 0.525 gives slider 50.
            trbMapDetail.Value = getDetailSliderValue(map.BackgroundScaleFactor);

            // The handlers fired above stored values parsed back from rounded text (two decimals
            // of a millimetre, four of a degree). Copying the exact map values here keeps the
            // baseline equal to the map, so rounding alone never makes the control dirty.
            _data.LayoutElementSettings.LeftPosition = left;
            _data.LayoutElementSettings.TopPosition = top;
            _data.LayoutElementSettings.Width = map.Rectangle.AbsWidth;
            _data.LayoutElementSettings.Height = map.Rectangle.AbsHeight;
            _data.LayoutElementSettings.Link = map.Hyperlink;

            _data.RotationAngle = map.RotationAngle;
            _data.TiltAngle = map.TiltAngle;
            _data.TiltAxisAngle = map.TiltAxisAngle;

            _data.CenterPoint = map.CentralPoint;
            
            _data.Scale = map.Scale;
            _data.BackgroundScaleFactor = map.BackgroundScaleFactor;


            DirtyChecker.IsActive = true;
            // Records the loaded values as the clean state that later DataChanged calls are
            // compared with.
            DirtyChecker.SetInitialData(_data);
        }


		/// <summary>
		/// Writes the edited values to the map in one layout transaction. Does nothing when no map
		/// is loaded.
		/// </summary>
		public void ApplySettings()
		{
            if (_map == null)
            {
                return;
            }

            _map.Layout.StartTransaction("TA_ChangeLayoutobjectProperties");
			try
			{
				_applyingSettings = true;
				
				// Turns the top-down values back into the map's bottom-up rectangle. Example:
				// section height 297000, TopPosition 10000 and Height 50000 give rect top 287000
				// and bottom 237000.
				SymeLor.GeoMarketing.Shared.RECTANGLE rect = 
					new SymeLor.GeoMarketing.Shared.RECTANGLE(_data.LayoutElementSettings.LeftPosition,
					_map.Section.Height - _data.LayoutElementSettings.TopPosition,
					_data.LayoutElementSettings.LeftPosition + _data.LayoutElementSettings.Width,
					_map.Section.Height - (_data.LayoutElementSettings.TopPosition + _data.LayoutElementSettings.Height));

				// Rejects a rectangle that reaches into the header margin or sticks out to the
				// left or right of the section. The bottom edge is not checked here.
				if (rect.Top > _map.Section.Height - _map.Section.HeaderMargin ||
					rect.Left < 0 ||
					rect.Right > _map.Section.Width)
				{
                    MessageBox.Show(null, GuiManager.StringTable.Get("frmPropertiesSizeInvalid"),
						GuiManager.StringTable.Get("frmPropertiesCaptionSizeInvalid"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // The transaction is committed before this return (nothing is written yet),
                    // and the finally block still resets _applyingSettings.
                    _map.Layout.CommitTransaction();
                    return;
				}

				// Each property is assigned only when it differs, so unchanged values cause no
				// assignment on the map.
				if (!_map.Rectangle.Equals(rect))
				{
					_map.Rectangle = rect;
				}

				if (_map.Hyperlink != _data.LayoutElementSettings.Link)
				{
					_map.Hyperlink = _data.LayoutElementSettings.Link;
				}

				if (_map.RotationAngle != _data.RotationAngle)
				{
					_map.RotationAngle = _data.RotationAngle;
				}

				if (_map.TiltAngle != _data.TiltAngle)
				{
					_map.TiltAngle = _data.TiltAngle;
				}
                if (_map.TiltAxisAngle != _data.TiltAxisAngle)
				{
					_map.TiltAxisAngle = _data.TiltAxisAngle;
				}


				if (_map.CentralPoint.X != _data.CenterPoint.X ||
					_map.CentralPoint.Y != _data.CenterPoint.Y)
				{
					_map.CentralPoint = _data.CenterPoint;
				}

				if (_map.Scale != _data.Scale)
				{
					_map.Scale = _data.Scale;
				}

                if (_map.BackgroundScaleFactor != _data.BackgroundScaleFactor)
                {
                    _map.BackgroundScaleFactor = _data.BackgroundScaleFactor;
                }

                // After a successful apply the written values become the new clean baseline,
                // before the transaction is committed.
                DirtyChecker.SetInitialData(_data);
                _map.Layout.CommitTransaction();
			}
			catch (Exception ex)
			{
                // Any exception thrown while setting map properties undoes all changes made in
                // this transaction before it is reported.
                _map.Layout.RollbackTransaction();
				GuiTools.HandleUnexpectedException(this, ex);
			}
			finally
			{
			    // Cleared on every exit path, including the early return after the size warning,
			    // so DisplaySettingsChanged reacts again.
			    _applyingSettings = false;
			}
		}


		/// <summary>
		/// Refreshes the controls from map only if it is the map being edited and no apply is
		/// running; notifications for other maps are ignored.
		/// </summary>
		public void DisplaySettingsChanged(Map map)
		{
			if (_applyingSettings)
			{
				return;
			}

            if (_map == null)
            {
                return;
            }
			if (!_map.Equals(map))
			{
				return;
			}

			Init(map);
		}


		public Map Map
		{
			get
			{
				return _map;
			}
		}

        /// <summary>
        /// Re-reports the current _data so DirtyChecker can recompute the dirty state without any
        /// control change.
        /// </summary>
        public void UpdateDirtyState()
        {
            DirtyChecker.DataChanged(_data);
        }

        /// <summary>
        /// Covers the text boxes as well as the three numeric up-downs and the scale combo box,
        /// meaning any control that takes typed input.
        /// </summary>
        public bool HasAnyTextboxFocus()
        {
            return (tbLeft.Focused ||
                    tbTop.Focused ||
                    tbWidth.Focused ||
                    tbHeight.Focused ||
                    tbLink.Focused ||
                    nudRotate.Focused ||
                    nudTilt.Focused ||
                    nudTiltAxis.Focused ||
                    tbCenterLongtitude.Focused ||
                    tbCenterLatitude.Focused ||
                    cbMapScale.Focused);
        }

        /// <summary>
        /// Maps a background scale factor to the 0 to 200 slider in two linear pieces: 0.05 to 1
        /// onto 0 to 100, and 1 to 5 onto 100 to 200. Results outside 0 to 200, from factors below
        /// 0.05 or above 5, are clamped to the slider range.
        /// </summary>
        private int getDetailSliderValue(float backgroundScaleFactor)
        {
            int detailSliderValue = 100;

            if(backgroundScaleFactor < 1.0)
                detailSliderValue = (int)Math.Round((((backgroundScaleFactor - 0.05)/(1 - 0.05))) * 100);
            else
                detailSliderValue = (int)Math.Round((((backgroundScaleFactor - 1)/(5 - 1))) * 100 + 100);

            if (detailSliderValue < 0)
                detailSliderValue = 0;
            if (detailSliderValue > 200)
                detailSliderValue = 200;

            return detailSliderValue;
        }

        /// <summary>
        /// Inverse of getDetailSliderValue. Example: 50 gives 0.05 + 0.95 * 0.5 = 0.525, and 150
        /// gives 1 + 4 * 0.5 = 3.0.
        /// </summary>
        private float getBackgroundScaleFactor(int detailSliderValue)
        {
            double backgroundScaleFactor = 1;

            if (detailSliderValue < 100)
                backgroundScaleFactor = 0.05 + 0.95 * (((double)detailSliderValue) / ((double)100));
            else
                backgroundScaleFactor = 1 + (5 - 1) * ((((double)detailSliderValue) - 100) / ((double)100));

            return (float)backgroundScaleFactor;
        }


        /// <summary>
        /// Places the three scale labels under the track bar: first at its left edge, second
        /// centred on its middle and third flush with its right edge.
        /// </summary>
        private void handle_MapSettingsControl_SizeChanged(object sender, EventArgs e)
        {           
            this.lblDetail_5.Left = trbMapDetail.Left;

            int middle = trbMapDetail.Left + trbMapDetail.Width / 2;
            this.lblDetail_100.Left = middle - (this.lblDetail_100.Width / 2);

            this.lblDetail_500.Left = trbMapDetail.Right - this.lblDetail_500.Width;
        }

        private void handle_tbLeft_TextChanged(object sender, System.EventArgs e)
        {
            try
            {
                double left = 0;
                // NumberStyles.Any with the current culture accepts group separators, signs and
                // currency symbols. Empty or unparsable text fails and restores the last stored
                // value.
                if (double.TryParse(tbLeft.Text, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.CurrentInfo, out left))
                {
                        // Millimetres to micrometres, truncated toward zero; "12.345" gives 12345.
                        _data.LayoutElementSettings.LeftPosition = (int)(left * 1000);
                        DirtyChecker.DataChanged(_data);
                }
                else
                {
                    // Writing the restored text raises TextChanged again, and that pass parses and
                    // stores the same value.
                    tbLeft.Text = Tools.NumberToString(((float)_data.LayoutElementSettings.LeftPosition) / 1000, 2);
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void handle_tbTop_TextChanged(object sender, System.EventArgs e)
        {
            try
            {
                double top = 0;
                if (double.TryParse(tbTop.Text, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.CurrentInfo, out top))
                {
                        // Stored as distance from the section top; ApplySettings converts it back
                        // to the bottom-up rectangle.
                        _data.LayoutElementSettings.TopPosition = (int)(top * 1000);
                        DirtyChecker.DataChanged(_data);
                }
                else
                {
                    tbTop.Text = Tools.NumberToString(((float)_data.LayoutElementSettings.TopPosition) / 1000, 2);
                }
                
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void handle_tbWidth_TextChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Linked scaling below writes tbHeight, whose handler returns at once on the same
                // flag.
                if (_AspectRatioSetting) return;    // reentrant by tbHeight

                double width = 0;
                if (double.TryParse(tbWidth.Text, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.CurrentInfo, out width))
                {
                        _data.LayoutElementSettings.Width = (int)(width * 1000);

                        // Höhe in Proportion anpassen und Rückwirkung unterbinden
                        if (ckbLink.Checked)
                        {
                            _AspectRatioSetting = true;
                            // _OldWidth is a double, so the division is not integer division.
                            // Example: old size 100000 x 50000 and new width 80.00 give height
                            // 40000, shown as "40.00".
                            double height = _data.LayoutElementSettings.Width / _OldWidth * _OldHeight;
                            _data.LayoutElementSettings.Height = (int)height;
                            this.tbHeight.Text = Tools.NumberToString(height/1000, 2);
                            _AspectRatioSetting = false;
                            // After a linked change the new pair becomes the ratio for the next
                            // edit.
                            _OldWidth = _data.LayoutElementSettings.Width;
                            _OldHeight = _data.LayoutElementSettings.Height;
                        }
                        else
                            _OldWidth = width * 1000;

                        DirtyChecker.DataChanged(_data);
                }
                else
                {
                    tbWidth.Text = Tools.NumberToString(((float)_data.LayoutElementSettings.Width) / 1000, 2);
                }

                
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void handle_tbHeight_TextChanged(object sender, System.EventArgs e)
        {
            try
            {
                if (_AspectRatioSetting) return;    // reentrant by tbWidth

                double height = 0;
                if (double.TryParse(tbHeight.Text, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.CurrentInfo, out height))
                {
                        _data.LayoutElementSettings.Height = (int)(height * 1000);

                        // Breite in Proportion anpassen und Rückwirkung unterbinden
                        if (ckbLink.Checked)
                        {
                            _AspectRatioSetting = true;
                            // Mirror of the width case. Example: old 100000 x 50000 and new height
                            // 25.00 give width 50000.
                            double width = _data.LayoutElementSettings.Height / _OldHeight * _OldWidth;
                            _data.LayoutElementSettings.Width = (int)width;
                            this.tbWidth.Text = Tools.NumberToString(width/1000, 2);
                            _AspectRatioSetting = false;
                            _OldWidth = _data.LayoutElementSettings.Width;
                            _OldHeight = _data.LayoutElementSettings.Height;
                        }
                        else
                            _OldHeight = height * 1000;

                        DirtyChecker.DataChanged(_data);
                }
                else
                {
                    tbHeight.Text = Tools.NumberToString(((float)_data.LayoutElementSettings.Height) / 1000, 2);
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
        
        private void handle_btnSearchLink_Click(object sender, EventArgs e)
        {
            try
            {
                // A chosen file path goes into tbLink, whose TextChanged handler copies it into
                // _data.
                if (_openFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    tbLink.Text = _openFileDialog.FileName;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void handle_tbLink_TextChanged(object sender, EventArgs e)
        {
            // Takes any text as is, including empty text. Init shows a null hyperlink as empty
            // text but then stores the null back in _data.
            _data.LayoutElementSettings.Link = tbLink.Text;
            DirtyChecker.DataChanged(_data);
        }

        private void handle_nudRotate_ValueChanged(object sender, EventArgs e)
        {
            // NumericUpDown values are decimals; they are narrowed to float to match the map's
            // angle properties.
            _data.RotationAngle = (float)this.nudRotate.Value;
            DirtyChecker.DataChanged(_data);
        }

        private void handle_nudTilt_ValueChanged(object sender, EventArgs e)
        {
            _data.TiltAngle = (float)this.nudTilt.Value;
            DirtyChecker.DataChanged(_data);
        }

        private void handle_nudTiltAxis_ValueChanged(object sender, EventArgs e)
        {
            _data.TiltAxisAngle = (float)this.nudTiltAxis.Value;
            DirtyChecker.DataChanged(_data);
        }

        private void handle_tbCenterLongtitude_TextChanged(object sender, EventArgs e)
        {
            try
            {
                double longitude = 0;
                if (double.TryParse(tbCenterLongtitude.Text, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.CurrentInfo, out longitude))
                {
                    // Degrees to millionths, truncated toward zero; "8.1235" gives 8123500.
                    _data.CenterPoint.X = (int)(longitude * 1000000);
                    DirtyChecker.DataChanged(_data);
                }
                else
                {
                    tbCenterLongtitude.Text = Tools.NumberToString(((float)_data.CenterPoint.X) / 1000000, 4);
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void handle_tbCenterLatitude_TextChanged(object sender, EventArgs e)
        {
            try
            {
                double latitude = 0;
                if (double.TryParse(tbCenterLatitude.Text, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.CurrentInfo, out latitude))
                {
                    // Same conversion as the longitude handler, for the Y coordinate.
                    _data.CenterPoint.Y = (int)(latitude * 1000000);
                    DirtyChecker.DataChanged(_data);
                }
                else
                {
                    tbCenterLatitude.Text = Tools.NumberToString(((float)_data.CenterPoint.Y) / 1000000, 4);
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void handle_cbMapScale_ScaleValueChanged(object sender, EventArgs e)
        {
            // Assigning ScaleValue in Init also raises this event, while DirtyChecker is off.
            _data.Scale = cbMapScale.ScaleValue;
            DirtyChecker.DataChanged(_data);
        }

        private void handle_trbMapDetail_ValueChanged(object sender, EventArgs e)
        {
            // The tooltip shows the factor as a percentage, for example slider 150 gives factor 3
            // and the text "300.00%".
            string text = GuiStrings.tbMapDetailLevel_ToolTip + ": " + (getBackgroundScaleFactor(trbMapDetail.Value) * 100f).ToString("F2") + "%";
            toolTip1.SetToolTip(trbMapDetail, text);

            _data.BackgroundScaleFactor = getBackgroundScaleFactor(trbMapDetail.Value);
            DirtyChecker.DataChanged(_data);
        }

        private void ckbLink_CheckedChanged(object sender, EventArgs e)
        {
            // Switches the icon between linked and unlinked; the proportional sizing itself reads
            // ckbLink.Checked in the size handlers.
            if (ckbLink.Checked)
                ckbLink.BackgroundImage = global::SymeLor.GeoMarketing.Gui.IconResources.link_16;
            else
                ckbLink.BackgroundImage = global::SymeLor.GeoMarketing.Gui.IconResources.unlink_16;
        }

        #endregion Methods

        #region Form code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			// Only managed cleanup runs here: the designer container owns toolTip1.
			// _openFileDialog is not in that container.
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MapSettingsControl));
			this.pnlControlContainer = new System.Windows.Forms.Panel();
			this.lblSelectedElement = new System.Windows.Forms.Label();
			this.lblDetail_100 = new System.Windows.Forms.Label();
			this.lblDetail_500 = new System.Windows.Forms.Label();
			this.lblDetail_5 = new System.Windows.Forms.Label();
			this.trbMapDetail = new System.Windows.Forms.TrackBar();
			this.label15 = new System.Windows.Forms.Label();
			this.cbMapScale = new MapScaleComboBox();
			this.label16 = new System.Windows.Forms.Label();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.tbCenterLatitude = new System.Windows.Forms.TextBox();
			this.tbCenterLongtitude = new System.Windows.Forms.TextBox();
			this.label13 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.nudTiltAxis = new System.Windows.Forms.NumericUpDown();
			this.nudTilt = new System.Windows.Forms.NumericUpDown();
			this.nudRotate = new System.Windows.Forms.NumericUpDown();
			this.label12 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label7 = new System.Windows.Forms.Label();
			this.tbHeight = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.tbWidth = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.tbTop = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.tbLeft = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.btnSearchLink = new System.Windows.Forms.Button();
			this.tbLink = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.ckbLink = new System.Windows.Forms.CheckBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.pnlControlContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trbMapDetail)).BeginInit();
			this.groupBox3.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudTiltAxis)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudTilt)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudRotate)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlControlContainer
			// 
			resources.ApplyResources(this.pnlControlContainer, "pnlControlContainer");
			this.pnlControlContainer.Controls.Add(this.lblSelectedElement);
			this.pnlControlContainer.Controls.Add(this.lblDetail_100);
			this.pnlControlContainer.Controls.Add(this.lblDetail_500);
			this.pnlControlContainer.Controls.Add(this.lblDetail_5);
			this.pnlControlContainer.Controls.Add(this.trbMapDetail);
			this.pnlControlContainer.Controls.Add(this.label15);
			this.pnlControlContainer.Controls.Add(this.cbMapScale);
			this.pnlControlContainer.Controls.Add(this.label16);
			this.pnlControlContainer.Controls.Add(this.groupBox3);
			this.pnlControlContainer.Controls.Add(this.groupBox2);
			this.pnlControlContainer.Controls.Add(this.groupBox1);
			this.pnlControlContainer.Controls.Add(this.btnSearchLink);
			this.pnlControlContainer.Controls.Add(this.tbLink);
			this.pnlControlContainer.Controls.Add(this.label9);
			this.pnlControlContainer.Name = "pnlControlContainer";
			// 
			// lblSelectedElement
			// 
			resources.ApplyResources(this.lblSelectedElement, "lblSelectedElement");
			this.lblSelectedElement.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblSelectedElement.Name = "lblSelectedElement";
			// 
			// lblDetail_100
			// 
			resources.ApplyResources(this.lblDetail_100, "lblDetail_100");
			this.lblDetail_100.Name = "lblDetail_100";
			// 
			// lblDetail_500
			// 
			resources.ApplyResources(this.lblDetail_500, "lblDetail_500");
			this.lblDetail_500.Name = "lblDetail_500";
			// 
			// lblDetail_5
			// 
			resources.ApplyResources(this.lblDetail_5, "lblDetail_5");
			this.lblDetail_5.Name = "lblDetail_5";
			// 
			// trbMapDetail
			// 
			resources.ApplyResources(this.trbMapDetail, "trbMapDetail");
			this.trbMapDetail.BackColor = System.Drawing.Color.White;
			this.trbMapDetail.Maximum = 200;
			this.trbMapDetail.Name = "trbMapDetail";
			this.trbMapDetail.TickFrequency = 100;
			this.trbMapDetail.Value = 100;
			// 
			// label15
			// 
			resources.ApplyResources(this.label15, "label15");
			this.label15.Name = "label15";
			// 
			// cbMapScale
			// 
			this.cbMapScale.AllowsIrrelevantEntry = false;
			resources.ApplyResources(this.cbMapScale, "cbMapScale");
			this.cbMapScale.FormattingEnabled = true;
			this.cbMapScale.Name = "cbMapScale";
			this.cbMapScale.ScaleValue = float.NaN;
			// 
			// label16
			// 
			resources.ApplyResources(this.label16, "label16");
			this.label16.Name = "label16";
			// 
			// groupBox3
			// 
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Controls.Add(this.tbCenterLatitude);
			this.groupBox3.Controls.Add(this.tbCenterLongtitude);
			this.groupBox3.Controls.Add(this.label13);
			this.groupBox3.Controls.Add(this.label14);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// 
			// tbCenterLatitude
			// 
			resources.ApplyResources(this.tbCenterLatitude, "tbCenterLatitude");
			this.tbCenterLatitude.Name = "tbCenterLatitude";
			// 
			// tbCenterLongtitude
			// 
			resources.ApplyResources(this.tbCenterLongtitude, "tbCenterLongtitude");
			this.tbCenterLongtitude.Name = "tbCenterLongtitude";
			// 
			// label13
			// 
			resources.ApplyResources(this.label13, "label13");
			this.label13.Name = "label13";
			// 
			// label14
			// 
			resources.ApplyResources(this.label14, "label14");
			this.label14.Name = "label14";
			// 
			// groupBox2
			// 
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Controls.Add(this.nudTiltAxis);
			this.groupBox2.Controls.Add(this.nudTilt);
			this.groupBox2.Controls.Add(this.nudRotate);
			this.groupBox2.Controls.Add(this.label12);
			this.groupBox2.Controls.Add(this.label11);
			this.groupBox2.Controls.Add(this.label10);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// nudTiltAxis
			// 
			resources.ApplyResources(this.nudTiltAxis, "nudTiltAxis");
			this.nudTiltAxis.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
			this.nudTiltAxis.Name = "nudTiltAxis";
			// 
			// nudTilt
			// 
			resources.ApplyResources(this.nudTilt, "nudTilt");
			this.nudTilt.Maximum = new decimal(new int[] {
            85,
            0,
            0,
            0});
			this.nudTilt.Name = "nudTilt";
			// 
			// nudRotate
			// 
			resources.ApplyResources(this.nudRotate, "nudRotate");
			this.nudRotate.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
			this.nudRotate.Name = "nudRotate";
			// 
			// label12
			// 
			resources.ApplyResources(this.label12, "label12");
			this.label12.Name = "label12";
			// 
			// label11
			// 
			resources.ApplyResources(this.label11, "label11");
			this.label11.Name = "label11";
			// 
			// label10
			// 
			resources.ApplyResources(this.label10, "label10");
			this.label10.Name = "label10";
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this.label7);
			this.groupBox1.Controls.Add(this.tbHeight);
			this.groupBox1.Controls.Add(this.label8);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.tbWidth);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.tbTop);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.tbLeft);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.ckbLink);
			this.groupBox1.Controls.Add(this.panel1);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// tbHeight
			// 
			resources.ApplyResources(this.tbHeight, "tbHeight");
			this.tbHeight.Name = "tbHeight";
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// tbWidth
			// 
			resources.ApplyResources(this.tbWidth, "tbWidth");
			this.tbWidth.Name = "tbWidth";
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// tbTop
			// 
			resources.ApplyResources(this.tbTop, "tbTop");
			this.tbTop.Name = "tbTop";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// tbLeft
			// 
			resources.ApplyResources(this.tbLeft, "tbLeft");
			this.tbLeft.Name = "tbLeft";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// btnSearchLink
			// 
			resources.ApplyResources(this.btnSearchLink, "btnSearchLink");
			this.btnSearchLink.Name = "btnSearchLink";
			this.btnSearchLink.UseVisualStyleBackColor = true;
			// 
			// tbLink
			// 
			resources.ApplyResources(this.tbLink, "tbLink");
			this.tbLink.Name = "tbLink";
			// 
			// label9
			// 
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			// 
			// ckbLink
			// 
			resources.ApplyResources(this.ckbLink, "ckbLink");
			this.ckbLink.BackColor = System.Drawing.Color.White;
			this.ckbLink.BackgroundImage = global::SymeLor.GeoMarketing.Gui.IconResources.link_16;
			this.ckbLink.Checked = true;
			this.ckbLink.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ckbLink.ForeColor = System.Drawing.SystemColors.ControlText;
			this.ckbLink.Name = "ckbLink";
			this.toolTip1.SetToolTip(this.ckbLink, resources.GetString("ckbLink.ToolTip"));
			this.ckbLink.UseVisualStyleBackColor = false;
			this.ckbLink.CheckedChanged += new System.EventHandler(this.ckbLink_CheckedChanged);
			// 
			// panel2
			// 
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.ForeColor = System.Drawing.Color.White;
			this.panel2.Name = "panel2";
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.panel2);
			this.panel1.Name = "panel1";
			// 
			// MapSettingsControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.pnlControlContainer);
			this.MinimumSize = new System.Drawing.Size(260, 451);
			this.Name = "MapSettingsControl";
			this.pnlControlContainer.ResumeLayout(false);
			this.pnlControlContainer.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.trbMapDetail)).EndInit();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudTiltAxis)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudTilt)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudRotate)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

        #endregion

    }
}
