/*
 * Builds an array of interpolated colours from a start, an end and an optional intermediate
 * colour, stepping either through RGB components or through HLS values converted by Tools. The
 * constructor loads the last saved choices from DialogManager. The owner then sets the array
 * length through ColorCount and pushes the anchors into the pickers with init. Every picker,
 * radio-button or checkbox change runs calculateColors, which refills _Colors and repaints the
 * preview strip, and OK writes the choices back to DialogManager. The public overloads that take a
 * count compute a gradient without touching the dialog's state.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Properties;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Beschreibung für colors.
	/// </summary>
	internal class frmColorGradient : DefaultModalFormBase
	{
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tpStartColor;
		private System.Windows.Forms.TabPage tpEndColor;
		private System.Windows.Forms.TabPage tpIntermediateColor;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.RadioButton rbHLS;
		private System.Windows.Forms.RadioButton rbRGB;
		/// <summary>
		/// Switches the intermediate colour on or off. It selects the three-anchor or the
		/// two-anchor calculation and decides whether the intermediate tab page is shown.
		/// </summary>
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.Panel pnlPreview;

		/// <summary>
		/// Picker 1 holds the start colour, 2 the end and 3 the intermediate.
		/// colorControl_ColorSelected relies on this mapping, while the tab order places the
		/// intermediate page between start and end.
		/// </summary>
		private SymeLor.GeoMarketing.Gui.Properties.ColorControl colorControl1;
		private SymeLor.GeoMarketing.Gui.Properties.ColorControl colorControl2;
		private SymeLor.GeoMarketing.Gui.Properties.ColorControl colorControl3;


		// interne Daten
		private System.Drawing.Color[] _Colors = new Color[3]{Color.FromArgb(0,255,0), Color.Yellow, Color.Red};
		/// <summary>
		/// Working copies of the anchors. The constructor overwrites these initial values with the
		/// stored options, and the pickers' ColorSelected events overwrite them later.
		/// </summary>
		private System.Drawing.Color _EndColor = System.Drawing.Color.Red;
		private System.Drawing.Color _StartColor = System.Drawing.Color.FromArgb(0, 255, 0);
		private System.Drawing.Color _IntermediateColor = Color.Yellow;

		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.Container components = null;


		//# Diese Methode nur innerhalb des GUI-Shell Namespaces verwenden.
		public bool ShowIntermediate
		{
			get
			{
				// Reads the live checkbox. Setting it raises checkBox1_CheckedChanged only when
				// the value actually changes, which adds or removes the intermediate tab and
				// recalculates.
				return this.checkBox1.Checked;
			}
			set
			{
				this.checkBox1.Checked = value;
			}
		}

		//# Diese Methode nur innerhalb des GUI-Shell Namespaces verwenden.
		public System.Drawing.Color StartColor
		{
			set
			{
				this._StartColor = value;
				// Recalculates at once with the current array length. A later ColorCount change
				// replaces this result with default colours until GetColors runs again.
				this.calculateColors();
			}
			get
			{
				return this._StartColor;
			}
		}

		//# Diese Methode nur innerhalb des GUI-Shell Namespaces verwenden.
		public System.Drawing.Color EndColor
		{
			set
			{
				this._EndColor = value;
				this.calculateColors();
			}
			get
			{
				return this._EndColor;
			}
		}

		//# Diese Methode nur innerhalb des GUI-Shell Namespaces verwenden.
		public System.Drawing.Color IntermediateColor
		{
			set 
			{
				this._IntermediateColor = value;
				this.calculateColors();
			}
			get
			{
				return this._IntermediateColor;
			}
		}

		//# Diese Methode nur innerhalb des GUI-Shell Namespaces verwenden.
		public int ColorCount
		{
			set
			{
				// Allocates a fresh array of default Color values and recalculates nothing, so
				// Colors returns those defaults until a setter, an event or GetColors runs
				// calculateColors. A value of 0 makes every calculation return early and the
				// preview draw nothing; a negative value makes the allocation throw.
				this._Colors = new Color[value];
			}
		}

		//# Diese Methode nur innerhalb des GUI-Shell Namespaces verwenden.
		public System.Drawing.Color[] Colors
		{
			get
			{
				// Returns the field without recalculating. The two-anchor path later overwrites
				// this same array in place, while the three-anchor path replaces it with a new
				// array.
				return this._Colors;
			}
		}

		//# Diese Methode nur innerhalb des GUI-Shell Namespaces verwenden.
		public bool UseHLS
		{
			get
			{
				// Only rbHLS is read, so an unchecked rbHLS is reported as RGB mode.
				return this.rbHLS.Checked;
			}
		}

		//# Diese Methode nur innerhalb des GUI-Shell Namespaces verwenden.
		public frmColorGradient()
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();

			bool b_HLS;
			bool b_Mid;

			// Loads the persisted anchors and flags straight into the fields. It must follow
			// InitializeComponent because the flags are then applied to controls created there.
			DialogManager.Instance.GetColorGradientOptions(
				out this._StartColor,
				out this._EndColor,
				out this._IntermediateColor,
				out b_HLS,
				out b_Mid);

			// The designer code attaches CheckedChanged after setting the checkbox's initial
			// state. A stored false therefore fires the handler here and removes the intermediate
			// tab during construction.
			this.checkBox1.Checked = b_Mid;
			this.rbHLS.Checked = b_HLS;
			// Both buttons are set explicitly so their states match the stored flag. Each change
			// reaches calculateColors through its handler.
			this.rbRGB.Checked = !b_HLS;

			// The captions from the string table replace the resource texts applied in
			// InitializeComponent.
			this.initStrings();

			this.HelpTopic = "farbe_einstellen.htm";
		}

		/// <summary>
		/// Zeigt alle text in der aktuellen Sprache an
		/// </summary>
		//# Diese Methode nur innerhalb des GUI-Shell Namespaces verwenden.
		private void initStrings()
		{
            this.btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
            this.btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
		}

		
		/// <summary>
		/// The constructor does not push the loaded anchors into the pickers, so the owner calls
		/// this after construction. Each picker is initialised before its selection is set.
		/// </summary>
		public void init()
		{
			colorControl1.Init();
			this.colorControl1.SelectedColor = this._StartColor;
			colorControl2.Init();
			this.colorControl2.SelectedColor = this._EndColor;
			colorControl3.Init();
			this.colorControl3.SelectedColor = this._IntermediateColor;
		}

		public System.Drawing.Color[] GetColors()
		{
			// Recomputes first so the result matches the current anchors, mode and length, even if
			// ColorCount was set after the anchors.
			this.calculateColors();

			return this._Colors;
		}

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// components is only created when the designer adds non-control components. The
				// child controls are disposed by the base class.
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Adds the intermediate tab between start and end. Each handler is wired after the
		/// control's initial Checked value is set, so these defaults raise no events.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmColorGradient));
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tpStartColor = new System.Windows.Forms.TabPage();
			this.colorControl1 = new SymeLor.GeoMarketing.Gui.Properties.ColorControl();
			this.tpIntermediateColor = new System.Windows.Forms.TabPage();
			this.colorControl3 = new SymeLor.GeoMarketing.Gui.Properties.ColorControl();
			this.tpEndColor = new System.Windows.Forms.TabPage();
			this.colorControl2 = new SymeLor.GeoMarketing.Gui.Properties.ColorControl();
			this.pnlPreview = new System.Windows.Forms.Panel();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.rbHLS = new System.Windows.Forms.RadioButton();
			this.rbRGB = new System.Windows.Forms.RadioButton();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.tabControl1.SuspendLayout();
			this.tpStartColor.SuspendLayout();
			this.tpIntermediateColor.SuspendLayout();
			this.tpEndColor.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tpStartColor);
			this.tabControl1.Controls.Add(this.tpIntermediateColor);
			this.tabControl1.Controls.Add(this.tpEndColor);
			resources.ApplyResources(this.tabControl1, "tabControl1");
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			// 
			// tpStartColor
			// 
			this.tpStartColor.Controls.Add(this.colorControl1);
			resources.ApplyResources(this.tpStartColor, "tpStartColor");
			this.tpStartColor.Name = "tpStartColor";
			this.tpStartColor.UseVisualStyleBackColor = true;
			// 
			// colorControl1
			// 
			resources.ApplyResources(this.colorControl1, "colorControl1");
			this.colorControl1.BackColor = System.Drawing.SystemColors.Control;
			this.colorControl1.ButtonSize = 14;
			this.colorControl1.Name = "colorControl1";
			this.colorControl1.SelectedColor = System.Drawing.Color.White;
			this.colorControl1.ShowSelected = true;
			this.colorControl1.ColorSelected += new System.EventHandler(this.colorControl_ColorSelected);
			// 
			// tpIntermediateColor
			// 
			this.tpIntermediateColor.Controls.Add(this.colorControl3);
			resources.ApplyResources(this.tpIntermediateColor, "tpIntermediateColor");
			this.tpIntermediateColor.Name = "tpIntermediateColor";
			this.tpIntermediateColor.UseVisualStyleBackColor = true;
			// 
			// colorControl3
			// 
			resources.ApplyResources(this.colorControl3, "colorControl3");
			this.colorControl3.BackColor = System.Drawing.SystemColors.Control;
			this.colorControl3.ButtonSize = 14;
			this.colorControl3.Name = "colorControl3";
			this.colorControl3.SelectedColor = System.Drawing.Color.White;
			this.colorControl3.ShowSelected = true;
			this.colorControl3.ColorSelected += new System.EventHandler(this.colorControl_ColorSelected);
			// 
			// tpEndColor
			// 
			this.tpEndColor.Controls.Add(this.colorControl2);
			resources.ApplyResources(this.tpEndColor, "tpEndColor");
			this.tpEndColor.Name = "tpEndColor";
			this.tpEndColor.UseVisualStyleBackColor = true;
			// 
			// colorControl2
			// 
			resources.ApplyResources(this.colorControl2, "colorControl2");
			this.colorControl2.BackColor = System.Drawing.SystemColors.Control;
			this.colorControl2.ButtonSize = 14;
			this.colorControl2.Name = "colorControl2";
			this.colorControl2.SelectedColor = System.Drawing.Color.White;
			this.colorControl2.ShowSelected = true;
			this.colorControl2.ColorSelected += new System.EventHandler(this.colorControl_ColorSelected);
			// 
			// pnlPreview
			// 
			this.pnlPreview.BackColor = System.Drawing.Color.White;
			this.pnlPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.pnlPreview, "pnlPreview");
			this.pnlPreview.Name = "pnlPreview";
			this.pnlPreview.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlPreview_Paint);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			// 
			// rbHLS
			// 
			resources.ApplyResources(this.rbHLS, "rbHLS");
			this.rbHLS.Name = "rbHLS";
			this.rbHLS.CheckedChanged += new System.EventHandler(this.rbHLS_CheckedChanged);
			// 
			// rbRGB
			// 
			resources.ApplyResources(this.rbRGB, "rbRGB");
			this.rbRGB.Checked = true;
			this.rbRGB.Name = "rbRGB";
			this.rbRGB.TabStop = true;
			this.rbRGB.CheckedChanged += new System.EventHandler(this.rbRGB_CheckedChanged);
			// 
			// checkBox1
			// 
			resources.ApplyResources(this.checkBox1, "checkBox1");
			this.checkBox1.Checked = true;
			this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			// 
			// frmColorGradient
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.rbRGB);
			this.Controls.Add(this.rbHLS);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.pnlPreview);
			this.Controls.Add(this.tabControl1);
			this.Name = "frmColorGradient";
			this.Load += new System.EventHandler(this.frmColorGradient_Load);
			this.tabControl1.ResumeLayout(false);
			this.tpStartColor.ResumeLayout(false);
			this.tpIntermediateColor.ResumeLayout(false);
			this.tpEndColor.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void checkBox1_CheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				if(checkBox1.Checked)
				{
					// Index 1 puts the page back between start and end. This branch runs only on a
					// change to checked, after the page was removed on the previous change to
					// unchecked.
					this.tabControl1.TabPages.Insert(1, this.tpIntermediateColor);
					this.tabControl1.SelectedTab = this.tpIntermediateColor;
				}else
				{
					this.tabControl1.TabPages.Remove(this.tpIntermediateColor);
				}

				// The new checkbox state decides whether the three-anchor or two-anchor path runs.
				this.calculateColors();
				this.pnlPreview.Refresh();
			}
			catch(Exception x)
			{
				// Exceptions are reported through GuiTools instead of escaping the event handler.
				GuiTools.HandleUnexpectedException(this, x);
			}
		}

		//# Diese Methode nur innerhalb des GUI-Shell Namespaces verwenden.
		private void calculateColors()
		{
			// The three-anchor version returns a new array that replaces _Colors. The two-anchor
			// version fills the existing _Colors in place.
			if(checkBox1.Checked)
			{
				try
				{
					// An ArgumentException, which Color.FromArgb raises for a component outside 0
					// to 255, is swallowed here. _Colors then keeps its previous array and the
					// preview still repaints.
					this._Colors = this.calculateThreeColors(this._StartColor, this._IntermediateColor, this._EndColor);
				}catch(System.ArgumentException)
				{

				}

				this.pnlPreview.Refresh();
				return;
			}

			try
			{
				// If an ArgumentException stops this midway, _Colors stays partly overwritten:
				// entries written so far hold new colours and the rest keep the old ones.
				this.calculateTwoColors(this._StartColor, this._EndColor);
			}catch(System.ArgumentException)
			{
				
			}

			this.pnlPreview.Refresh();
		}
		//# Diese Methode nur innerhalb des GUI-Shell Namespaces verwenden.
		public System.Drawing.Color[] calculateTwoColors(int colorCount, bool useHLS, System.Drawing.Color start, System.Drawing.Color end)
		{
			// This standalone two-anchor gradient uses the given count and mode and reads no
			// dialog state. A count of zero yields an empty array and a count of one yields only
			// the start colour.
			if(colorCount == 0)
				return new Color[0];

			System.Drawing.Color[] co = new Color[colorCount];
			// steps is the number of gaps between entries. For colorCount 5, start.R 0 and end.R
			// 255, steps is 4 and rSteps is 63.75, so entries 1 to 3 get 63, 127 and 191 after
			// truncation.
			double steps = (double) (colorCount-1);

			if(steps == 0)
			{
				co[0] = start;
				return co;
			}

			if(!useHLS)
			{
				// rgb....

				double rSteps = (double)((end.R - start.R))/ steps;
				double gSteps = (double)((end.G - start.G))/ steps;
				double bSteps = (double)((end.B - start.B))/ steps;
				double aSteps = (double)((end.A - start.A))/ steps;

				// The ends are assigned exactly, so truncation in the loop never moves the
				// anchors.
				co[0]= start;

				co[co.Length-1] = end;
				for (int i = 1; i < (co.Length-1); i ++)
				{
					int red = (int)(start.R + i * rSteps);
					int green =(int)( start.G + i * gSteps);
					int blue =  (int)(start.B + i * bSteps);
					int alpha = (int)(start.A + i * aSteps);
					co[i] = Color.FromArgb(alpha, red, green, blue);
				}
				
			}else if(useHLS)
			{
				// hls.... 
				int downH, downL, downS;

				// H, L and S are interpolated linearly between the integers Tools.RGBToHLS
				// returns, so hue follows their plain numeric difference. Alpha is still
				// interpolated from the ARGB values.
				Tools.RGBToHLS(start,  out downH, out downL, out downS);
            
				int upH, upL, upS;

				Tools.RGBToHLS(end,  out upH, out upL, out upS);
		
				double hSteps = ((double)(upH-downH))/steps;
				double lSteps = ((double)(upL-downL))/steps;
				double sSteps = ((double)(upS-downS))/steps;
				double aSteps = ((double)(end.A-start.A))/steps;

				co[0] = start;
				co[co.Length- 1] = end;

				Color tempColor = start;

				for (int i= 1; i < (co.Length-1); i ++)
				{
					// Each component is truncated toward zero before Tools.HLSToRGB converts it
					// back with the interpolated alpha.
					int h = (int)(downH + i * hSteps);
					int l = (int)(downL + i * lSteps);
					int s = (int)(downS + i * sSteps);
					int alpha = (int)(start.A + i * aSteps);

					tempColor = Tools.HLSToRGB(h, l, s, alpha);

					co[i] = tempColor;
				}
			}

			return co;
		}

		//# Diese Methode nur innerhalb des GUI-Shell Namespaces verwenden.
		private void calculateTwoColors(System.Drawing.Color start, System.Drawing.Color end)
		{
			// Uses the same algorithm as the public overload but sizes by _Colors and writes into
			// it, with the mode taken from the radio buttons. An empty array is left alone and a
			// single entry becomes the start colour.
			if(this._Colors.Length == 0)
				return;
			
			double steps = (double) (this._Colors.Length-1);

			if(steps == 0)
			{
				this._Colors[0] = start;
				return;
			}

			// If neither radio button is checked, neither branch runs and _Colors keeps its old
			// contents.
			if(this.rbRGB.Checked)
			{
				// rgb....

				double rSteps = (double)((end.R - start.R))/ steps;
				double gSteps = (double)((end.G - start.G))/ steps;
				double bSteps = (double)((end.B - start.B))/ steps;
				double aSteps = (double)((end.A - start.A))/ steps;

				this._Colors[0]= start;

				this._Colors[this._Colors.Length-1] = end;
				for (int i = 1; i < (this._Colors.Length-1); i ++)
				{
					int red = (int)(start.R + i * rSteps);
					int green =(int)( start.G + i * gSteps);
					int blue =  (int)(start.B + i * bSteps);
					int alpha = (int)(start.A + i * aSteps);
					this._Colors[i] = Color.FromArgb(alpha, red, green, blue);
				}
				
			}else if(this.rbHLS.Checked)
			{
				// hls.... 
				int downH, downL, downS;

				Tools.RGBToHLS(start,  out downH, out downL, out downS);
            
				int upH, upL, upS;

				Tools.RGBToHLS(end,  out upH, out upL, out upS);
		
				double hSteps = ((double)(upH-downH))/steps;
				double lSteps = ((double)(upL-downL))/steps;
				double sSteps = ((double)(upS-downS))/steps;
				double aSteps = ((double)(end.A-start.A))/steps;

				this._Colors[0] = start;
				this._Colors[this._Colors.Length- 1] = end;

				Color tempColor = start;

				for (int i= 1; i < (this._Colors.Length-1); i ++)
				{
					int h = (int)(downH + i * hSteps);
					int l = (int)(downL + i * lSteps);
					int s = (int)(downS + i * sSteps);
					int alpha = (int)(start.A + i * aSteps);

					tempColor = Tools.HLSToRGB(h, l, s, alpha);

					this._Colors[i] = tempColor;
				}
			}
		}
		/// <summary>
		/// Builds the three-anchor gradient sized by _Colors.Length, with the mode taken from the
		/// radio buttons, and returns a new array without touching _Colors. An odd length places
		/// the intermediate in the exact middle slot. An even length has no middle slot: the
		/// intermediate lies at a virtual midpoint between the two centre entries and does not
		/// appear itself. For length 6, entries 1 and 2 sit at 0.4 and 0.8 of the way from start to
		/// intermediate, and entries 3 and 4 at 0.2 and 0.6 of the way from intermediate to end.
		/// </summary>
		public System.Drawing.Color[] calculateThreeColors(System.Drawing.Color start, System.Drawing.Color intermediate, System.Drawing.Color end)
		{
			if(this._Colors.Length == 0)
				return new Color[0];

			System.Drawing.Color[] co = new Color[this._Colors.Length];
			
			co[0] = start;

			if(this._Colors.Length == 1)
				return co;

			// With two entries only start and end are set, and both loops below run zero times.
			co[this._Colors.Length-1] = end;

			// Floor of length/2 is the centre index, for example 2 for length 5.
			if(this._Colors.Length % 2 == 1)
			{
				//ungerade:
				//es gibt eine mitte
				co[(int)System.Math.Floor(((double)this._Colors.Length/2))] = intermediate;
			}

			double steps = 1.0;

			// If neither radio button is checked, only the anchors set above are filled and every
			// other entry stays a default Color.
			if(this.rbRGB.Checked)
			{
				//rgb
				if(this._Colors.Length % 2 == 1)
				{
					// Integer division gives the gaps per half. For length 5, steps is 2. The
					// first loop fills index 1 halfway to the intermediate, the second fills index
					// 3 halfway to the end, and indices 0, 2 and 4 hold the anchors.
					steps = this._Colors.Length / 2;
					double rSteps = (double)((intermediate.R - start.R))/ steps;
					double gSteps = (double)((intermediate.G - start.G))/ steps;
					double bSteps = (double)((intermediate.B - start.B))/ steps;
					double aSteps = (double)((intermediate.A - start.A))/ steps;

					for (int i = 1; i < (this._Colors.Length/2); i ++)
					{
						int red = (int)(start.R + i * rSteps);
						int green =(int)( start.G + i * gSteps);
						int blue =  (int)(start.B + i * bSteps);
						int alpha = (int)(start.A + i * aSteps);
						co[i] = Color.FromArgb(alpha, red, green, blue);
					}

					rSteps = (double)((end.R - intermediate.R))/ steps;
					gSteps = (double)((end.G - intermediate.G))/ steps;
					bSteps = (double)((end.B - intermediate.B))/ steps;
					aSteps = (double)((end.A - intermediate.A))/ steps;

					for (int i = 1; i < (this._Colors.Length/2); i ++)
					{
						int red = (int)(intermediate.R + i * rSteps);
						int green =(int)( intermediate.G + i * gSteps);
						int blue =  (int)(intermediate.B + i * bSteps);
						int alpha = (int)(intermediate.A + i * aSteps);
						// Adding Length/2 starts the upper half right after the centre slot.
						co[i + this._Colors.Length/2] = Color.FromArgb(alpha, red, green, blue);
					}
				}else
				{
					// Half the length minus 0.5 is the distance from either end to the virtual
					// midpoint, for example 1.5 for length 4.
					steps = (double) this._Colors.Length / 2-0.5;
					double rSteps = (double)((intermediate.R - start.R))/ steps;
					double gSteps = (double)((intermediate.G - start.G))/ steps;
					double bSteps = (double)((intermediate.B - start.B))/ steps;
					double aSteps = (double)((intermediate.A - start.A))/ steps;

					for (int i = 1; i < (this._Colors.Length/2); i ++)
					{
						int red = (int)(start.R + i * rSteps);
						int green =(int)( start.G + i * gSteps);
						int blue =  (int)(start.B + i * bSteps);
						int alpha = (int)(start.A + i * aSteps);
						co[i] = Color.FromArgb(alpha, red, green, blue);
					}

					rSteps = (double)((end.R - intermediate.R))/ steps;
					gSteps = (double)((end.G - intermediate.G))/ steps;
					bSteps = (double)((end.B - intermediate.B))/ steps;
					aSteps = (double)((end.A - intermediate.A))/ steps;

					for (int i = 1; i < (this._Colors.Length/2); i ++)
					{
						// The first upper entry lies half a gap past the virtual midpoint, hence
						// i-0.5. For length 4, co[2] is 0.5/1.5 of the way from intermediate to
						// end, matching co[1] at 1/1.5 of the way from start.
						int red = (int)(intermediate.R + (i-0.5) * rSteps);
						int green =(int)( intermediate.G + (i-0.5) * gSteps);
						int blue =  (int)(intermediate.B + (i-0.5) * bSteps);
						int alpha = (int)(intermediate.A + (i-0.5) * aSteps);
						// i + Length/2 - 1 begins at the first entry after the virtual midpoint,
						// which is index 2 for length 4.
						co[i + this._Colors.Length/2 -1] = Color.FromArgb(alpha, red, green, blue);
					}
				}
			}else if(this.rbHLS.Checked)
			{
				// hls....
            
				int downH, downL, downS;
				// Each anchor is converted once. Both halves then interpolate H, L and S from
				// these integers and convert back through Tools.HLSToRGB.
				Tools.RGBToHLS(start,  out downH, out downL, out downS);
				int midH, midL, midS;
				Tools.RGBToHLS(intermediate,  out midH, out midL, out midS);
				int upH, upL, upS;
				Tools.RGBToHLS(end,  out upH, out upL, out upS);
            
				if(this._Colors.Length % 2 == 1)
				{
					steps = this._Colors.Length / 2;
					double hSteps = ((double)(midH-downH))/steps;
					double lSteps = ((double)(midL-downL))/steps;
					double sSteps = ((double)(midS-downS))/steps;
					double aSteps = ((double)(intermediate.A-start.A))/steps;

					for (int i= 1; i < (this._Colors.Length/2); i ++)
					{
						int h = (int)(downH + i * hSteps);
						int l = (int)(downL + i * lSteps);
						int s = (int)(downS + i * sSteps);
						int alpha = (int)(start.A + i * aSteps);

						co[i] = Tools.HLSToRGB(h, l, s, alpha);
					}

					hSteps = ((double)(upH-midH))/steps;
					lSteps = ((double)(upL-midL))/steps;
					sSteps = ((double)(upS-midS))/steps;
					aSteps = ((double)(end.A-intermediate.A))/steps;

					for (int i= 1; i < (this._Colors.Length/2); i ++)
					{
						int h = (int)(midH + i * hSteps);
						int l = (int)(midL + i * lSteps);
						int s = (int)(midS + i * sSteps);
						int alpha = (int)(intermediate.A + i * aSteps);

						co[i+ this._Colors.Length/2] = Tools.HLSToRGB(h, l, s, alpha);
					}
				}else
				{
					steps = (double) this._Colors.Length / 2-0.5;
				
					double hSteps = ((double)(midH-downH))/steps;
					double lSteps = ((double)(midL-downL))/steps;
					double sSteps = ((double)(midS-downS))/steps;
					double aSteps = ((double)(intermediate.A-start.A))/steps;
				
					for (int i= 1; i < (this._Colors.Length/2); i ++)
					{
						int h = (int)(downH + i * hSteps);
						int l = (int)(downL + i * lSteps);
						int s = (int)(downS + i * sSteps);
						int alpha = (int)(start.A + i * aSteps);

						co[i] = Tools.HLSToRGB(h, l, s, alpha);
					}

					hSteps = ((double)(upH-midH))/steps;
					lSteps = ((double)(upL-midL))/steps;
					sSteps = ((double)(upS-midS))/steps;
					aSteps = ((double)(end.A-intermediate.A))/steps;

					for (int i= 1; i < (this._Colors.Length/2); i ++)
					{
						int h = (int)(midH + (i-0.5) * hSteps);
						int l = (int)(midL + (i-0.5) * lSteps);
						int s = (int)(midS + (i-0.5) * sSteps);
						int alpha = (int)(intermediate.A + (i-0.5) * aSteps);

						co[i+ this._Colors.Length/2 -1] = Tools.HLSToRGB(h, l, s, alpha);
					}
				}
			}

			return co;
		}

		/// <summary>
		/// This standalone three-anchor gradient takes an explicit count and mode, with hls false
		/// selecting RGB. It uses the same odd/even placement as the instance overload and reads no
		/// dialog state.
		/// </summary>
		public System.Drawing.Color[] calculateThreeColors(int count, bool hls, System.Drawing.Color start, System.Drawing.Color intermediate, System.Drawing.Color end)
		{
			if(count == 0)
				return new Color[0];

			System.Drawing.Color[] co = new Color[count];
			
			co[0] = start;

			if(co.Length == 1)
				return co;

			// For count 2 only the ends are filled. For count 3 the intermediate goes to index 1
			// and the loops do not iterate.
			co[count-1] = end;

			if(count % 2 == 1)
			{
				//ungerade:
				//es gibt eine mitte
				co[(int)System.Math.Floor(((double)count/2))] = intermediate;
			}

			double steps = 1.0;

			if(!hls)
			{
				//rgb
				if(count % 2 == 1)
				{
					// For count 7, steps is 3. The loops fill indices 1 and 2, and 4 and 5, around
					// the intermediate at index 3.
					steps = count / 2;
					double rSteps = (double)((intermediate.R - start.R))/ steps;
					double gSteps = (double)((intermediate.G - start.G))/ steps;
					double bSteps = (double)((intermediate.B - start.B))/ steps;
					double aSteps = (double)((intermediate.A - start.A))/ steps;

					for (int i = 1; i < (count/2); i ++)
					{
						int red = (int)(start.R + i * rSteps);
						int green =(int)( start.G + i * gSteps);
						int blue =  (int)(start.B + i * bSteps);
						int alpha = (int)(start.A + i * aSteps);
						co[i] = Color.FromArgb(alpha, red, green, blue);
					}

					rSteps = (double)((end.R - intermediate.R))/ steps;
					gSteps = (double)((end.G - intermediate.G))/ steps;
					bSteps = (double)((end.B - intermediate.B))/ steps;
					aSteps = (double)((end.A - intermediate.A))/ steps;

					for (int i = 1; i < (count/2); i ++)
					{
						int red = (int)(intermediate.R + i * rSteps);
						int green =(int)( intermediate.G + i * gSteps);
						int blue =  (int)(intermediate.B + i * bSteps);
						int alpha = (int)(intermediate.A + i * aSteps);
						co[i + count/2] = Color.FromArgb(alpha, red, green, blue);
					}
				}else
				{
					// For count 6, steps is 2.5. Indices 1 and 2 take 0.4 and 0.8 of the first
					// half, and indices 3 and 4 take 0.2 and 0.6 of the second.
					steps = (double) count / 2-0.5;
					double rSteps = (double)((intermediate.R - start.R))/ steps;
					double gSteps = (double)((intermediate.G - start.G))/ steps;
					double bSteps = (double)((intermediate.B - start.B))/ steps;
					double aSteps = (double)((intermediate.A - start.A))/ steps;

					for (int i = 1; i < (count/2); i ++)
					{
						int red = (int)(start.R + i * rSteps);
						int green =(int)( start.G + i * gSteps);
						int blue =  (int)(start.B + i * bSteps);
						int alpha = (int)(start.A + i * aSteps);
						co[i] = Color.FromArgb(alpha, red, green, blue);
					}

					rSteps = (double)((end.R - intermediate.R))/ steps;
					gSteps = (double)((end.G - intermediate.G))/ steps;
					bSteps = (double)((end.B - intermediate.B))/ steps;
					aSteps = (double)((end.A - intermediate.A))/ steps;

					for (int i = 1; i < (count/2); i ++)
					{
						int red = (int)(intermediate.R + (i-0.5) * rSteps);
						int green =(int)( intermediate.G + (i-0.5) * gSteps);
						int blue =  (int)(intermediate.B + (i-0.5) * bSteps);
						int alpha = (int)(intermediate.A + (i-0.5) * aSteps);
						co[i + count/2 -1] = Color.FromArgb(alpha, red, green, blue);
					}
				}
			}else
			{
				// hls....
            
				int downH, downL, downS;
				Tools.RGBToHLS(start,  out downH, out downL, out downS);
				int midH, midL, midS;
				Tools.RGBToHLS(intermediate,  out midH, out midL, out midS);
				int upH, upL, upS;
				Tools.RGBToHLS(end,  out upH, out upL, out upS);
            
				if(count % 2 == 1)
				{
					steps = count / 2;
					double hSteps = ((double)(midH-downH))/steps;
					double lSteps = ((double)(midL-downL))/steps;
					double sSteps = ((double)(midS-downS))/steps;
					double aSteps = ((double)(intermediate.A-start.A))/steps;

					for (int i= 1; i < (count/2); i ++)
					{
						int h = (int)(downH + i * hSteps);
						int l = (int)(downL + i * lSteps);
						int s = (int)(downS + i * sSteps);
						int alpha = (int)(start.A + i * aSteps);

						co[i] = Tools.HLSToRGB(h, l, s, alpha);
					}

					hSteps = ((double)(upH-midH))/steps;
					lSteps = ((double)(upL-midL))/steps;
					sSteps = ((double)(upS-midS))/steps;
					aSteps = ((double)(end.A-intermediate.A))/steps;

					for (int i= 1; i < (count/2); i ++)
					{
						int h = (int)(midH + i * hSteps);
						int l = (int)(midL + i * lSteps);
						int s = (int)(midS + i * sSteps);
						int alpha = (int)(intermediate.A + i * aSteps);

						co[i+ count/2] = Tools.HLSToRGB(h, l, s, alpha);
					}
				}else
				{
					steps = (double) count / 2 -0.5;
					double hSteps = ((double)(midH-downH))/steps;
					double lSteps = ((double)(midL-downL))/steps;
					double sSteps = ((double)(midS-downS))/steps;
					double aSteps = ((double)(intermediate.A-start.A))/steps;

					for (int i= 1; i < (count/2); i ++)
					{
						int h = (int)(downH + i * hSteps);
						int l = (int)(downL + i * lSteps);
						int s = (int)(downS + i * sSteps);
						int alpha = (int)(start.A + i * aSteps);

						co[i] = Tools.HLSToRGB(h, l, s, alpha);
					}

					hSteps = ((double)(upH-midH))/steps;
					lSteps = ((double)(upL-midL))/steps;
					sSteps = ((double)(upS-midS))/steps;
					aSteps = ((double)(end.A-intermediate.A))/steps;

					for (int i= 1; i < (count/2); i ++)
					{
						int h = (int)(midH + (i-0.5) * hSteps);
						int l = (int)(midL + (i-0.5) * lSteps);
						int s = (int)(midS + (i-0.5) * sSteps);
						int alpha = (int)(intermediate.A + (i-0.5) * aSteps);

						co[i+ count/2 -1] = Tools.HLSToRGB(h, l, s, alpha);
					}
				}
			}

			return co;
		}

		//# Diese Methode nur innerhalb des GUI-Shell Namespaces verwenden.
		private void pnlPreview_Paint (object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				// Each entry gets an equal share of the panel width minus 6 pixels, drawn from x =
				// 2 and y = 2. A 206-pixel panel with 5 colours gives 40-pixel strips, and an
				// empty array skips the loop.
				float height =(float)( this.pnlPreview.Height - 6);
				float width = ((float)(this.pnlPreview.Width - 6))/ this._Colors.Length;
    
				// The white brush only gives the first loop pass something to dispose.
				Brush b = new SolidBrush(Color.White);

				for (int i = 0; i < this._Colors.Length; i ++)
				{
					// Creates a brush for each colour slot. The previously held brush is disposed
					// first; the brush still held after the loop is disposed there.
					b.Dispose();
					b = new SolidBrush(this._Colors[i]);
					if(i < this._Colors.Length)
						e.Graphics.FillRectangle(b, 2 + width*i, 2, width, height);
				}
				b.Dispose();
			}
			catch(Exception x)
			{
				GuiTools.HandleUnexpectedException(this, x);
			}
		}

		//# Diese Methode nur innerhalb des GUI-Shell Namespaces verwenden.
		private void colorControl_ColorSelected(object sender, System.EventArgs e)
		{
			try
			{
				// The sender decides which anchor the picked colour replaces. An unknown sender
				// only triggers the recalculation.
				if(sender == this.colorControl1)
				{
					this._StartColor = this.colorControl1.SelectedColor;
				}else if(sender == this.colorControl2)
				{
					this._EndColor = this.colorControl2.SelectedColor;
				}else if(sender == this.colorControl3)
				{
					this._IntermediateColor = this.colorControl3.SelectedColor;
				}

				this.calculateColors();

				this.pnlPreview.Refresh();
			}
			catch(Exception x)
			{
				GuiTools.HandleUnexpectedException(this, x);
			}
		}

		//# Diese Methode nur innerhalb des GUI-Shell Namespaces verwenden.
		private void rbRGB_CheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				// Recomputes in whichever mode the radio buttons now show and repaints the
				// preview.
				this.calculateColors();

				this.pnlPreview.Refresh();
			}
			catch(Exception x)
			{
				GuiTools.HandleUnexpectedException(this, x);
			}
		}

		//# Diese Methode nur innerhalb des GUI-Shell Namespaces verwenden.
		private void rbHLS_CheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				this.calculateColors();

				this.pnlPreview.Refresh();
			}
			catch(Exception x)
			{
				GuiTools.HandleUnexpectedException(this, x);
			}
		}

		//# Diese Methode nur innerhalb des GUI-Shell Namespaces verwenden.
		private void frmColorGradient_Load(object sender, System.EventArgs e)
		{
			try
			{
				// Computes the initial gradient when the form loads, after any ColorCount or init
				// calls the owner made beforehand.
				this.calculateColors();

                Graphics thisGraphics = this.CreateGraphics();
                // Above the standard 96 DPI the pickers resize their buttons through
                // SetButtonSize.
                if (thisGraphics.DpiX > 96)
                {
                    this.colorControl1.SetButtonSize();
                    this.colorControl2.SetButtonSize();
                    this.colorControl3.SetButtonSize();
                }
                thisGraphics.Dispose();
			}
			catch(Exception x)
			{
				GuiTools.HandleUnexpectedException(this, x);
			}
		}

		//# Diese Methode nur innerhalb des GUI-Shell Namespaces verwenden.
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Persists the anchors and both flags so the next dialog's constructor reloads
				// them. Cancel skips this, and the OK button's DialogResult closes the form after
				// the click.
				DialogManager.Instance.SetColorGradientOptions(this._StartColor, this._EndColor, this._IntermediateColor,
					this.rbHLS.Checked, this.checkBox1.Checked);
			}
			catch(Exception x)
			{
				GuiTools.HandleUnexpectedException(this, x);
			}
		}
	}
}
