#region Using directives
using System;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
#endregion

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Dialog to choose the size of some element, for example of a map in the layoutsheet
	/// </summary>
	internal class frmPageSetup : SymeLor.GeoMarketing.Shared.DefaultModalFormBase
	{
		#region private types
		private enum FormatUnit {MM, Inch};
		private struct FormatListEntry
		{
			public string Text;
			public float Width;
			public float Height;
			public FormatUnit FormatUnits;
		}
		#endregion

		#region private consts
		private const int IMAGE_PORTRAIT = 0;
		private const int IMAGE_LANDSCAPE = 1;
		private const int FORMAT_COUNT = 35;

		private const int MIN_FORMAT_SIZE_MM =  10;					//Min size in mm
		private const int MAX_FORMAT_SIZE_MM = 10000;				//Max size in mm
		private const float MIN_FORMAT_SIZE_INCH = (float)0.4;		//Min size in inch
		private const float MAX_FORMAT_SIZE_INCH = (float)393.7;	//Max size in inch
		#endregion

		#region private data members
		//* GUI-CONTROLS //
		private System.Windows.Forms.ListBox lstFormats;
		private System.Windows.Forms.TextBox txtHeight;
		private System.Windows.Forms.TextBox txtWidth;
		private System.Windows.Forms.RadioButton optUnitsInch;
		private System.Windows.Forms.RadioButton optUnitsMM;
		private System.Windows.Forms.Label labelHeightUnits;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.RadioButton optLandscape;
		private System.Windows.Forms.RadioButton optPortrait;
		private System.Windows.Forms.Label labelPicture;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.GroupBox groupBox2;

		private System.ComponentModel.IContainer components;
		

		//* OTHER VARIABLES //
		private FormatListEntry[] _Formats;			//holds the entries for predefined formats

		private string _strMM;						//string for localisation
		private string _strInch;					//"
		private string _strInvalidValue;			//"
		private FormatUnit _CurrentUnit;			//currently used unit (mm or inch)

		private String _WidthBeforeChange;			//text content of width textbox before validating (to restore it later if invalid value is given)
		private System.Windows.Forms.Label labelWidthUnits;
		private string _HeightBeforeChange;			//text content of height textbox before validating (to restore it later if invalid value is given)
		#endregion

		#region constructor / destructor
		#region added fields
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtFooter;
		private System.Windows.Forms.TextBox txtHeader;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label labelFooterUnit;
		private System.Windows.Forms.Label labelHeaderUnit;

		private String _HeaderBeforeChange;			//text content of header textbox before validating (to restore it later if invalid value is given)
		private String _FooterBeforeChange;			//text content of footer textbox before validating (to restore it later if invalid value is given)
		#endregion
		#region public frmPageSetup()
		/// <summary>
		/// Dialog to choose the size of an object (like a map) in a (layout-) sheet.
		/// </summary>
		/// <param name="size">the initial object size</param>
		/// <param name="headerMargin">the initial header margin</param>
		/// <param name="footerMargin">the initial footer margin</param>
		public frmPageSetup(Size size, int headerMargin, int footerMargin)
		{
			InitializeComponent();
			
			//Attach the event-handlers
			this.optLandscape.CheckedChanged += new System.EventHandler(this.eh_optLandscape_CheckedChanged);
			this.optPortrait.CheckedChanged += new System.EventHandler(this.eh_optPortrait_CheckedChanged);
			this.optUnitsMM.CheckedChanged += new System.EventHandler(this.eh_optUnitsMM_CheckedChanged);
			this.optUnitsInch.CheckedChanged += new System.EventHandler(this.eh_optUnitsInch_CheckedChanged);
			this.lstFormats.SelectedIndexChanged += new System.EventHandler(this.eh_lstFormats_SelectedIndexChanged);
			this.txtWidth.Enter += new System.EventHandler(this.eh_txtWidth_Enter);
			this.txtWidth.Validating += new System.ComponentModel.CancelEventHandler(this.eh_txtWidth_Validating);
			this.txtWidth.Validated += new System.EventHandler(this.eh_txtWidth_Validated);
			this.txtHeight.Enter += new System.EventHandler(this.eh_txtHeight_Enter);
			this.txtHeight.Validating += new System.ComponentModel.CancelEventHandler(this.eh_txtHeight_Validating);
			this.txtHeight.Validated += new System.EventHandler(this.eh_txtHeight_Validated);
			this.txtHeader.Enter += new System.EventHandler(this.eh_txtHeader_Enter);
			this.txtHeader.Validating += new System.ComponentModel.CancelEventHandler(this.eh_txtHeader_Validating);
			this.txtFooter.Enter += new System.EventHandler(this.eh_txtFooter_Enter);
			this.txtFooter.Validating += new System.ComponentModel.CancelEventHandler(this.eh_txtFooter_Validating);
			this.btnOK.Click += new System.EventHandler(this.eh_btnOK_Click);
			this.btnCancel.Click += new System.EventHandler(this.eh_btnCancel_Click);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(eh_frmPageSetup_FormClosing);

			//Init strings of measurement units
			_strMM = GuiManager.StringTable.Get("str_MM");		//"millimeters"
			_strInch = GuiManager.StringTable.Get("str_Inch");		//"inch"

			//Init string for invalid width/height input
			_strInvalidValue =  GuiManager.StringTable.Get("str_ValidRange")
				+ MIN_FORMAT_SIZE_MM.ToString() +" - "+ MAX_FORMAT_SIZE_MM +" "+ _strMM + "  ("
				+ MIN_FORMAT_SIZE_INCH.ToString("f1") + " - "+ MAX_FORMAT_SIZE_INCH.ToString("f1")
				+ " " + _strInch + ")";

			//Set the current unit
			_CurrentUnit = FormatUnit.MM;

			//Initiate the listbox with predefined formats
			InitFormatList();

			//Select the entry in the list box which size (if possible) has the passed width and height
			float width = size.Width / (float)100;
			float height = size.Height / (float)100;
			lstFormats.SelectedIndex = SearchInFormatList(width, height);

			//write the passed width and height to the textboxes
			txtWidth.Text = width.ToString();
			txtHeight.Text = height.ToString();

			if(headerMargin == -1)
			{
				this.labelHeaderUnit.Visible = false;
				this.label5.Visible = false;
				this.txtHeader.Visible = false;
			}
			if(footerMargin == -1)
			{
				this.labelFooterUnit.Visible = false;
				this.label4.Visible = false;
				this.txtFooter.Visible = false;
			}

			//write the passed header and footer to the textboxes
			txtHeader.Text = (headerMargin / (float)100).ToString();
			txtFooter.Text = (footerMargin / (float)100).ToString();

			//Display the currently selected measurement units
			this.optUnitsMM.Checked = true;
			this.optUnitsInch.Checked = false;

			this.labelWidthUnits.Text = _strMM;
			this.labelHeightUnits.Text = _strMM;
			this.labelHeaderUnit.Text = _strMM;
			this.labelFooterUnit.Text = _strMM;

			//indicate the orientation of the passed width and height in the GUI (like on the real format)
			optLandscape.Checked = (size.Width > size.Height);
			optPortrait.Checked = (size.Height >= size.Width);

			InitStrings();

			this.HelpTopic = "seite_einrichten.htm";
		}
		#endregion

		#endregion


		#region event-handlers

		private void eh_frmPageSetup_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			//additional validation of user input
			if(DialogResult == DialogResult.OK)
			{
				//Die Summe aus Header und Footer darf nicht größer als das Kartenformat sein!
				if(Footer + Header >= (0.9) * SelectedSize.Height)
				{
					GuiMessages.ShowHint(GuiManager.StringTable.Get("BordersWillOverlap"));
					this.txtHeader.Focus();
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// Sets the language dependend strings of the different elements.
		/// </summary>
		private void InitStrings()
		{
			this.btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			this.btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
		}
		#endregion

		#region properties

		/// <summary>
		/// contains the chosen format size (in 1/100 mm)
		/// </summary>
		public Size SelectedSize
		{
			get
			{
				float width;
				float height;
				
				TextBoxContentToValues(out width, out height);
				
				//Formats might be entered in inches. In this case convert the values
				if(_CurrentUnit == FormatUnit.Inch)
				{
					width = width * 25.4f;
					height = height * 25.4f;
				}

				width = width * 100;
				height = height * 100;

				Size size = new Size(0,0);
				size.Width  = (int)Math.Round(width,0);
				size.Height = (int)Math.Round(height,0);

				return size;
			}
		}

		/// <summary>
		/// contains the entered header size (in 1/100 mm)
		/// </summary>
		public int Header
		{
			get
			{
				float header;
				float footer;
				
				HFTextBoxContentToValues(out header, out footer);
				
				//Formats might be entered in inches. In this case convert the values
				if(_CurrentUnit == FormatUnit.Inch)
				{
					header = header * 25.4f;
				}

				header = header * 100;

				return (int)Math.Round(header,0);
			}
		}

		/// <summary>
		/// contains the entered footer size (in 1/100 mm)
		/// </summary>
		public int Footer
		{
			get
			{
				float header;
				float footer;
				
				HFTextBoxContentToValues(out header, out footer);
				
				//Formats might be entered in inches. In this case convert the values
				if(_CurrentUnit == FormatUnit.Inch)
				{
					footer = footer * 25.4f;
				}

				footer = footer * 100;

				return (int)Math.Round(footer,0);
			}
		}
		#endregion

		#region private methods

		#region InitFormatList()
		/// <summary>
		/// Initiates the ListBox which contains the pre-defined formats.
		/// </summary>
		private void InitFormatList()
		{
			//Setup Format array

			//size for iso-din formats is in millimeters
			_Formats = new FormatListEntry[FORMAT_COUNT ];
			_Formats[0].Text = "ISO DIN A0";
				_Formats[0].Width = 841f;
				_Formats[0].Height = 1189f;
				_Formats[0].FormatUnits = FormatUnit.MM;
			_Formats[1].Text = "ISO DIN A1";
				_Formats[1].Width = 594f;
				_Formats[1].Height = 841f;
				_Formats[1].FormatUnits = FormatUnit.MM;
			_Formats[2].Text = "ISO DIN A2";
				_Formats[2].Width = 420f;
				_Formats[2].Height = 594f;
				_Formats[2].FormatUnits = FormatUnit.MM;
			_Formats[3].Text = "ISO DIN A3";
				_Formats[3].Width = 297f;
				_Formats[3].Height = 420f;
				_Formats[3].FormatUnits = FormatUnit.MM;
			_Formats[4].Text = "ISO DIN A4";
				_Formats[4].Width = 210f;
				_Formats[4].Height = 297f;
				_Formats[4].FormatUnits = FormatUnit.MM;
			_Formats[5].Text = "ISO DIN A5";
				_Formats[5].Width = 148f;
				_Formats[5].Height = 210f;
				_Formats[5].FormatUnits = FormatUnit.MM;
            
			//size for MET-DIN formats is in millimeters
			_Formats[6].Text = "MET DIN A0";
				_Formats[6].Width = 881f;
				_Formats[6].Height = 1229f;
				_Formats[6].FormatUnits = FormatUnit.MM;
			_Formats[7].Text = "MET DIN A1";
				_Formats[7].Width = 634f;
				_Formats[7].Height = 881f;
				_Formats[7].FormatUnits = FormatUnit.MM;
			_Formats[8].Text = "MET DIN A2";
				_Formats[8].Width = 460f;
				_Formats[8].Height = 634f;
				_Formats[8].FormatUnits = FormatUnit.MM;
			_Formats[9].Text = "MET DIN A3";
				_Formats[9].Width = 337f;
				_Formats[9].Height = 460f;
				_Formats[9].FormatUnits = FormatUnit.MM;
			_Formats[10].Text = "MET DIN A4";
				_Formats[10].Width = 250f;
				_Formats[10].Height = 337f;
				_Formats[10].FormatUnits = FormatUnit.MM;
			
			//size for ISO-B is in millimeters
			_Formats[11].Text = "ISO B1";
				_Formats[11].Width = 707f;
				_Formats[11].Height = 1000f;
				_Formats[11].FormatUnits = FormatUnit.MM;
			_Formats[12].Text = "ISO B2";
				_Formats[12].Width = 500f;
				_Formats[12].Height = 707f;
				_Formats[12].FormatUnits = FormatUnit.MM;
			_Formats[13].Text = "ISO B3";
				_Formats[13].Width = 353f;
				_Formats[13].Height = 500f;
				_Formats[13].FormatUnits = FormatUnit.MM;
			
			//size for US-formats is in inch
			_Formats[14].Text = "US Letter";
				_Formats[14].Width = (float)8.5;
				_Formats[14].Height = (float)11.0;
				_Formats[14].FormatUnits = FormatUnit.Inch;
			_Formats[15].Text = "US Legal";
				_Formats[15].Width = (float)8.5;
				_Formats[15].Height = (float)14.0;
				_Formats[15].FormatUnits = FormatUnit.Inch;
			_Formats[16].Text = "US Statement";
				_Formats[16].Width = (float)5.5;
				_Formats[16].Height = (float)8.5;
				_Formats[16].FormatUnits = FormatUnit.Inch;
			_Formats[17].Text = "Executive";
				_Formats[17].Width = (float)7.5;
				_Formats[17].Height = (float)10.5;
				_Formats[17].FormatUnits = FormatUnit.Inch;
			
			//size for ANSI is in inch
			_Formats[18].Text = "ANSI A";
				_Formats[18].Width = (float)8.5;
				_Formats[18].Height = (float)11.0;
				_Formats[18].FormatUnits = FormatUnit.Inch;
			_Formats[19].Text = "ANSI B";
				_Formats[19].Width = (float)11.0;
				_Formats[19].Height = (float)17.0;
				_Formats[19].FormatUnits = FormatUnit.Inch;
			_Formats[20].Text = "ANSI C";
				_Formats[20].Width = (float)17.0;
				_Formats[20].Height = (float)22.0;
				_Formats[20].FormatUnits = FormatUnit.Inch;
			_Formats[21].Text = "ANSI D";
				_Formats[21].Width = (float)22.0;
				_Formats[21].Height = (float)34.0;
				_Formats[21].FormatUnits = FormatUnit.Inch;
			_Formats[22].Text = "ANSI E";
				_Formats[22].Width = (float)34.0;
				_Formats[22].Height = (float)44.0;
				_Formats[22].FormatUnits = FormatUnit.Inch;
			_Formats[23].Text = "E1";
				_Formats[23].Width = (float)30.0;
				_Formats[23].Height = (float)42.0;
				_Formats[23].FormatUnits = FormatUnit.Inch;
			_Formats[24].Text = "E2";
				_Formats[24].Width = (float)26.0;
				_Formats[24].Height = (float)38.0;
				_Formats[24].FormatUnits = FormatUnit.Inch;
			_Formats[25].Text = "E3";
				_Formats[25].Width = (float)27.0;
				_Formats[25].Height = (float)39.0;
				_Formats[25].FormatUnits = FormatUnit.Inch;
            
			//size for ARCH is in inch
			_Formats[26].Text = "ARCH A";
				_Formats[26].Width = (float)9.0;
				_Formats[26].Height = (float)12.0;
				_Formats[26].FormatUnits = FormatUnit.Inch;
			_Formats[27].Text = "ARCH B";
				_Formats[27].Width = (float)12.0;
				_Formats[27].Height = (float)18.0;
				_Formats[27].FormatUnits = FormatUnit.Inch;
			_Formats[28].Text = "ARCH C";
				_Formats[28].Width = (float)18.0;
				_Formats[28].Height = (float)24.0;
				_Formats[28].FormatUnits = FormatUnit.Inch;
			_Formats[29].Text = "ARCH D";
				_Formats[29].Width = (float)24.0;
				_Formats[29].Height = (float)36.0;
				_Formats[29].FormatUnits = FormatUnit.Inch;
			_Formats[30].Text = "ARCH E";
				_Formats[30].Width = (float)36.0;
				_Formats[30].Height = (float)48.0;
				_Formats[30].FormatUnits = FormatUnit.Inch;
            
			//Screenformats (Millimeters)
			_Formats[31].Text = "4 : 3";
				_Formats[31].Width = 280f;
				_Formats[31].Height = 210f;
				_Formats[31].FormatUnits = FormatUnit.MM;
			_Formats[32].Text = "5 : 4";
				_Formats[32].Width = 263f;
				_Formats[32].Height = 210f;
				_Formats[32].FormatUnits = FormatUnit.MM;
			_Formats[33].Text = "16 : 9";
				_Formats[33].Width = 297f;
				_Formats[33].Height = 167f;
				_Formats[33].FormatUnits = FormatUnit.MM;
			_Formats[34].Text = "16 : 10";
				_Formats[34].Width = 297f;
				_Formats[34].Height = 186f;
				_Formats[34].FormatUnits = FormatUnit.MM;

			//Load format-entries into the listbox
			lstFormats.BeginUpdate();
			for(int i=0; i<FORMAT_COUNT; i++)
			{
				//Build a text (to show in the lstFormatEntry)
				//the text shall look like this: A4        591,3 x 833,9 mm   or: Letter      8,28 x 23,62 inch
				int padCount = 15 - _Formats[i].Text.Length;
				string padStr = new string(' ', padCount);
				string units = ((int)_Formats[i].FormatUnits == (int) FormatUnit.MM) ? _strMM : _strInch ;
				string txt = _Formats[i].Text +  padStr + _Formats[i].Width.ToString() + " x " + _Formats[i].Height.ToString() + " " + units;

				lstFormats.Items.Add (txt);
			}
			lstFormats.EndUpdate();
		}
		#endregion

		#region SearchInFormatList()
		/// <summary>
		/// Searches the array with the predefined formats for a specified Width/Height-pair.
		/// The units (MM or Inch) are automatically recognized.
		/// </summary>
		/// <param name="width">width of the searched format</param>
		/// <param name="height">height of the searched format</param>
		/// <returns>the index in the _Formats array (if found), else -1</returns>
		private int  SearchInFormatList(float width, float height)
		{
			float width_inch  = width / 25.4f;
			float height_inch = height / 25.4f;

			//Find a matching format
			for(int i=0; i<FORMAT_COUNT; i++)
			{
				if((int)this._Formats[i].FormatUnits == (int) FormatUnit.MM)
				{
					//Format is defined in millimeters
					if( (width == this._Formats[i].Width) && (height == this._Formats[i].Height) )
					{
						return i;
					}
				}
				else
				{
					//Format is defined in inches
					if( (width_inch == this._Formats[i].Width) && (height_inch == this._Formats[i].Height) )
					{
						return i;
					}
				}
			}

			//noE(ntry) found
			return -1;
		}
		#endregion

		#region ValuesToTextBoxes()
		/// <summary>
		/// Writes the format values into the TextBoxes
		/// </summary>
		/// <param name="v1">value1: will be written into txtWidth or txtHeight, depending
		///					 on the selected orientation (portrait or landscape)</param>
		/// <param name="v2">value2: same as above</param>
		/// <param name="v3">value3:  will always be written into txt Header</param>
		/// <param name="v4">value4:  will always be written into txt Footer</param>
		/// <param name="nDecimals">Number of digits behind the comma</param>
		private void ValuesToTextBoxes(float v1, float v2, float v3, float v4, int nDecimals)
		{
			if(this.optPortrait.Checked)
			{
				//portrait
				txtWidth.Text =  Math.Min(v1,v2).ToString("f" + nDecimals.ToString());
				txtHeight.Text = Math.Max(v1,v2).ToString("f" + nDecimals.ToString());
			}
			else
			{
				//landscape
				txtWidth.Text =  Math.Max(v1,v2).ToString("f" + nDecimals.ToString());
				txtHeight.Text = Math.Min(v1,v2).ToString("f" + nDecimals.ToString());
			}

			txtHeader.Text = v3.ToString("f" + nDecimals.ToString());
			txtFooter.Text = v4.ToString("f" + nDecimals.ToString());
		}
		#endregion

		#region WidthHeightValuesToTextBoxes()
		/// <summary>
		/// Writes the format values into the TextBoxes
		/// </summary>
		/// <param name="v1">value1: will be written into txtWidth or txtHeight, depending
		///					 on the selected orientation (portrait or landscape)</param>
		/// <param name="v2">value2: same as above</param>
		/// <param name="nDecimals">Number of digits behind the comma</param>
		private void WidthHeightValuesToTextBoxes(float v1, float v2, int nDecimals)
		{
			if(this.optPortrait.Checked)
			{
				//portrait
				txtWidth.Text =  Math.Min(v1,v2).ToString("f" + nDecimals.ToString());
				txtHeight.Text = Math.Max(v1,v2).ToString("f" + nDecimals.ToString());
			}
			else
			{
				//landscape
				txtWidth.Text =  Math.Max(v1,v2).ToString("f" + nDecimals.ToString());
				txtHeight.Text = Math.Min(v1,v2).ToString("f" + nDecimals.ToString());
			}
		}
		#endregion

		#region TextBoxContentToValues
		/// <summary>
		/// Extracts floating point values out of the textboxes.
		/// They must be present there.
		/// </summary>
		/// <param name="width">contains the content of txtFormatWidth after calling the method</param>
		/// <param name="height">contains the content of txtFormatHeight after calling the method</param>
		private void TextBoxContentToValues(out float width, out float height)
		{
			//The TextBox-content must not contain Strings, which cannot be cast to a float value 
			width = float.Parse(txtWidth.Text, System.Globalization.NumberStyles.Float);
			height = float.Parse(txtHeight.Text, System.Globalization.NumberStyles.Float);
		}
		#endregion
		#region HFTextBoxContentToValues
		/// <summary>
		/// Extracts floating point values out of the textboxes txtHeader and txtFooter.
		/// They must be present there.
		/// </summary>
		/// <param name="header">contains the content of txtHeader after calling the method</param>
		/// <param name="footer">contains the content of txtFooter after calling the method</param>
		private void HFTextBoxContentToValues(out float header, out float footer)
		{
			//The TextBox-content must not contain Strings, which cannot be cast to a float value 
			header = float.Parse(txtHeader.Text, System.Globalization.NumberStyles.Float);
			footer = float.Parse(txtFooter.Text, System.Globalization.NumberStyles.Float);
		}
		#endregion
		#endregion


		#region GUI event handlers
		private void eh_optPortrait_CheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				if(this.optPortrait.Checked)
				{
					labelPicture.ImageIndex = IMAGE_PORTRAIT;

					//Switch entries--> Only relevant if format is not defined by listbox
					float width, height;
					TextBoxContentToValues(out width, out height);
					if(width > height)
					{
						//Switch entries
						String buf = this.txtWidth.Text;
						this.txtWidth.Text = this.txtHeight.Text;
						this.txtHeight.Text = buf;
					}
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void eh_optLandscape_CheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				if(this.optLandscape.Checked)
				{
					labelPicture.ImageIndex = IMAGE_LANDSCAPE;

					//Switch width and height --> Only relevant if format is not defined by listbox
					float width, height;
					TextBoxContentToValues(out width, out height);
					if(width < height)
					{
						//Switch entries
						String buf = this.txtWidth.Text;
						this.txtWidth.Text = this.txtHeight.Text;
						this.txtHeight.Text = buf;
					}
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void eh_optUnitsMM_CheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				if(this.optUnitsMM.Checked && (_CurrentUnit == FormatUnit.Inch))
				{
					//* CONVERT ALL VALUES //

					float width = float.Parse(txtWidth.Text, System.Globalization.NumberStyles.Float);
					float height= float.Parse(txtHeight.Text, System.Globalization.NumberStyles.Float);
					float header = float.Parse(txtHeader.Text, System.Globalization.NumberStyles.Float);
					float footer = float.Parse(txtFooter.Text, System.Globalization.NumberStyles.Float);
					width *= 25.4f;
					height *= 25.4f;
					header *= 25.4f;
					footer *= 25.4f;

					//Round the values
					width = (float)Math.Round(width, 0);
					height = (float)Math.Round(height, 0);
					header = (float)Math.Round(header, 0);
					footer = (float)Math.Round(footer, 0);

					//Write the new values to the TextBoxes
					ValuesToTextBoxes(width, height, header, footer, 0 /* nDecimals */);

					//Change the displayed unit
					labelWidthUnits.Text = _strMM;
					labelHeightUnits.Text = _strMM;
					labelHeaderUnit.Text = _strMM;
					labelFooterUnit.Text = _strMM;
					_CurrentUnit = FormatUnit.MM;
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);	
			}
		}

		private void eh_optUnitsInch_CheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				if(this.optUnitsInch.Checked && (_CurrentUnit == FormatUnit.MM) )
				{
					//* CONVERT ALL VALUES //

					float width = float.Parse(txtWidth.Text, System.Globalization.NumberStyles.Float);
					float height= float.Parse(txtHeight.Text, System.Globalization.NumberStyles.Float);
					float header= float.Parse(txtHeader.Text, System.Globalization.NumberStyles.Float);
					float footer= float.Parse(txtFooter.Text, System.Globalization.NumberStyles.Float);
					width /= 25.4f;
					height /= 25.4f;
					header /= 25.4f;
					footer /= 25.4f;


					//Write the new values to the TextBoxes
					ValuesToTextBoxes(width, height, header, footer, 1 /* nDecimals */);

					//Change the displayed unit
					labelWidthUnits.Text = _strInch;
					labelHeightUnits.Text = _strInch;
					labelHeaderUnit.Text = _strInch;
					labelFooterUnit.Text = _strInch;
					_CurrentUnit = FormatUnit.Inch;
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void eh_lstFormats_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				int index = this.lstFormats.SelectedIndex;
			
				if(index != -1)
				{
					//If the predefined item is defined in millimeters, and we want to display it in mm
					//(the dialog displayed also in millimeters)
					if( ((int)_CurrentUnit == (int)FormatUnit.MM) && ((int)_Formats[index].FormatUnits == (int)FormatUnit.MM)  )
					{
						//Copy the values to the TextBoxes
						WidthHeightValuesToTextBoxes(this._Formats[index].Width, this._Formats[index].Height, 0 /* nDecimals */);
					}
					else if( ((int)_CurrentUnit == (int)FormatUnit.Inch) && ((int)_Formats[index].FormatUnits == (int)FormatUnit.Inch)  )
					{
						//If the predefined item is defined in inch, and we want to display it in inch
						//(the dialog displayed also in inch)
						//Copy the values to the TextBoxes
						WidthHeightValuesToTextBoxes(this._Formats[index].Width, this._Formats[index].Height, 1 /* nDecimals */);
					}
					else if( ( (int)_CurrentUnit == (int)FormatUnit.MM) && ((int)_Formats[index].FormatUnits == (int)FormatUnit.Inch)  ) 
					{
						//If the predefined item is defined in inch, but we want to display it in mm
						// --> double conversion !
						
						//First do the same as above
						float width = this._Formats[index].Width;
						float height = this._Formats[index].Height;

						//Additionally convert inch to mm:
						width  = width * 25.4f;
						height = height * 25.4f;

						//Copy the values to the TextBoxes
						WidthHeightValuesToTextBoxes(width, height, 1 /* nDecimals */);
					}
					else if( ((int)_CurrentUnit == (int)FormatUnit.Inch) && ((int)_Formats[index].FormatUnits == (int)FormatUnit.MM)  )
					{
						//If the predefined item is defined in mm, but we want to display it in inch
						// --> double conversion !

						//First do the same as above
						float width = this._Formats[index].Width;
						float height = this._Formats[index].Height;

						//Additionally convert mm to inch
						width  = width / 25.4f;
						height = height / 25.4f;

						//Copy the values to the TextBoxes
						WidthHeightValuesToTextBoxes(width, height, 1 /* nDecimals */);

					}
					//In the case that all four variations are covered--> else should not be reached
				}
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// validate user input width-textbox
		/// </summary>
		private void eh_txtWidth_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				double width;
				if(!Double.TryParse(txtWidth.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out width))
				{
					//Not a number --> restore the previous content of txtWidth
					this.txtWidth.Text = _WidthBeforeChange;
					return;
				}

				//check the border --> sets the invalid value to the nearest valid value
				if(_CurrentUnit == FormatUnit.Inch)
				{
					//in inch
					if(width < MIN_FORMAT_SIZE_INCH)
					{
						txtWidth.Text = MIN_FORMAT_SIZE_INCH.ToString("f1");
					}
					else if (width > MAX_FORMAT_SIZE_INCH)
					{
						txtWidth.Text = MAX_FORMAT_SIZE_INCH.ToString("f1");
					}
				}
				else
				{
					//in millimeters
					if(width < MIN_FORMAT_SIZE_MM)
					{
						txtWidth.Text = MIN_FORMAT_SIZE_MM.ToString("f0");
					}
					else if (width > MAX_FORMAT_SIZE_MM)
					{
						txtWidth.Text = MAX_FORMAT_SIZE_MM.ToString("f0");
					}
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void eh_txtWidth_Validated(object sender, System.EventArgs e)
		{
			try
			{
				float width;
				float height;
				TextBoxContentToValues(out width, out height);

				if(width > height)
				{
					this.optLandscape.Checked = true;
				}
				else
				{
					this.optPortrait.Checked = true;
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void eh_txtHeight_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				double height;
				if(!Double.TryParse(txtHeight.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out height))
				{
					//Not a number --> return to txtFormatHeight
					this.txtHeight.Text = _HeightBeforeChange;
					return;
				}

				//check the border --> sets the invalid value to the nearest valid value
				if(_CurrentUnit == FormatUnit.Inch)
				{
					//in inch
					if(height < MIN_FORMAT_SIZE_INCH)
					{
						txtHeight.Text = MIN_FORMAT_SIZE_INCH.ToString("f1");
					}
					else if (height > MAX_FORMAT_SIZE_INCH)
					{
						txtHeight.Text = MAX_FORMAT_SIZE_INCH.ToString("f1");
					}
				}
				else
				{
					//in millimeters
					if(height < MIN_FORMAT_SIZE_MM)
					{
						txtHeight.Text = MIN_FORMAT_SIZE_MM.ToString("f0");
					}
					else if (height > MAX_FORMAT_SIZE_MM)
					{
						txtHeight.Text = MAX_FORMAT_SIZE_MM.ToString("f0");
					}
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void eh_txtHeight_Validated(object sender, System.EventArgs e)
		{
			try
			{
				float width;
				float height;
				TextBoxContentToValues(out width, out height);

				if(width > height)
				{
					this.optLandscape.Checked = true;
				}
				else
				{
					this.optPortrait.Checked = true;
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void eh_txtHeader_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				double header;
				if(!Double.TryParse(txtHeader.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out header))
				{
					//Not a number --> return to txtHeader
					this.txtHeader.Text = _HeaderBeforeChange;
					return;
				}

				float width;
				float height;
				TextBoxContentToValues(out width, out height);
				//check the border --> resets if it'sthe header is too big or too small
				if((header > height) || (header < 0))
				{
					txtHeader.Text = this._HeaderBeforeChange;
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		private void eh_txtFooter_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				double footer;
				if(!Double.TryParse(txtFooter.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out footer))
				{
					//Not a number --> return to txtFooter
					this.txtFooter.Text = _FooterBeforeChange;
					return;
				}

				float width;
				float height;
				TextBoxContentToValues(out width, out height);
				//check the border --> resets if it'sthe footer is too big or too small
				if((footer > height) || (footer < 0))
				{
					txtFooter.Text = this._FooterBeforeChange;
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void eh_btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void eh_btnCancel_Click(object sender, System.EventArgs e)
		{
			try
			{
				DialogResult = DialogResult.Cancel;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Stores the content of the txtFormatHeight
		/// </summary>
		private void eh_txtHeight_Enter(object sender, System.EventArgs e)
		{
			try
			{
				this._HeightBeforeChange = this.txtHeight.Text;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Stores the content of the txtFormatWidth
		/// </summary>
		private void eh_txtWidth_Enter(object sender, System.EventArgs e)
		{
			try
			{
				this._WidthBeforeChange = this.txtWidth.Text;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Stores the content of the txtHeader
		/// </summary>
		private void eh_txtHeader_Enter(object sender, System.EventArgs e)
		{
			try
			{
				this._HeaderBeforeChange = this.txtHeader.Text;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Stores the content of the txtFooter
		/// </summary>
		private void eh_txtFooter_Enter(object sender, System.EventArgs e)
		{
			try
			{
				this._FooterBeforeChange = this.txtFooter.Text;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		#endregion

		#region IDisposable Member

		/// <summary>
		/// releases the resources of the formwindow
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPageSetup));
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.labelPicture = new System.Windows.Forms.Label();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.optLandscape = new System.Windows.Forms.RadioButton();
			this.optPortrait = new System.Windows.Forms.RadioButton();
			this.lstFormats = new System.Windows.Forms.ListBox();
			this.txtHeight = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.txtWidth = new System.Windows.Forms.TextBox();
			this.labelHeightUnits = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.optUnitsInch = new System.Windows.Forms.RadioButton();
			this.optUnitsMM = new System.Windows.Forms.RadioButton();
			this.labelWidthUnits = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.txtFooter = new System.Windows.Forms.TextBox();
			this.txtHeader = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.labelFooterUnit = new System.Windows.Forms.Label();
			this.labelHeaderUnit = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.labelPicture);
			this.groupBox1.Controls.Add(this.optLandscape);
			this.groupBox1.Controls.Add(this.optPortrait);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// labelPicture
			// 
			resources.ApplyResources(this.labelPicture, "labelPicture");
			this.labelPicture.ImageList = this.imageList1;
			this.labelPicture.Name = "labelPicture";
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Teal;
			this.imageList1.Images.SetKeyName(0, "");
			this.imageList1.Images.SetKeyName(1, "");
			// 
			// optLandscape
			// 
			resources.ApplyResources(this.optLandscape, "optLandscape");
			this.optLandscape.Name = "optLandscape";
			// 
			// optPortrait
			// 
			resources.ApplyResources(this.optPortrait, "optPortrait");
			this.optPortrait.Name = "optPortrait";
			// 
			// lstFormats
			// 
			resources.ApplyResources(this.lstFormats, "lstFormats");
			this.lstFormats.Name = "lstFormats";
			// 
			// txtHeight
			// 
			resources.ApplyResources(this.txtHeight, "txtHeight");
			this.txtHeight.Name = "txtHeight";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// txtWidth
			// 
			resources.ApplyResources(this.txtWidth, "txtWidth");
			this.txtWidth.Name = "txtWidth";
			// 
			// labelHeightUnits
			// 
			resources.ApplyResources(this.labelHeightUnits, "labelHeightUnits");
			this.labelHeightUnits.Name = "labelHeightUnits";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.optUnitsInch);
			this.groupBox2.Controls.Add(this.optUnitsMM);
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// optUnitsInch
			// 
			resources.ApplyResources(this.optUnitsInch, "optUnitsInch");
			this.optUnitsInch.Name = "optUnitsInch";
			// 
			// optUnitsMM
			// 
			resources.ApplyResources(this.optUnitsMM, "optUnitsMM");
			this.optUnitsMM.Name = "optUnitsMM";
			// 
			// labelWidthUnits
			// 
			resources.ApplyResources(this.labelWidthUnits, "labelWidthUnits");
			this.labelWidthUnits.Name = "labelWidthUnits";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// txtFooter
			// 
			resources.ApplyResources(this.txtFooter, "txtFooter");
			this.txtFooter.Name = "txtFooter";
			// 
			// txtHeader
			// 
			resources.ApplyResources(this.txtHeader, "txtHeader");
			this.txtHeader.Name = "txtHeader";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// labelFooterUnit
			// 
			resources.ApplyResources(this.labelFooterUnit, "labelFooterUnit");
			this.labelFooterUnit.Name = "labelFooterUnit";
			// 
			// labelHeaderUnit
			// 
			resources.ApplyResources(this.labelHeaderUnit, "labelHeaderUnit");
			this.labelHeaderUnit.Name = "labelHeaderUnit";
			// 
			// frmPageSetup
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.txtFooter);
			this.Controls.Add(this.txtHeader);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.labelFooterUnit);
			this.Controls.Add(this.labelHeaderUnit);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.txtHeight);
			this.Controls.Add(this.txtWidth);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.lstFormats);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.labelHeightUnits);
			this.Controls.Add(this.labelWidthUnits);
			this.KeyPreview = true;
			this.Name = "frmPageSetup";
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
