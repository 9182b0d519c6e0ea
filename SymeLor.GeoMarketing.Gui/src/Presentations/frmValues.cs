/*
 * Modal dialog that lets the user assign a brush, symbol or size to each distinct value of a map
 * layer column, with the editing mode fixed by the constructor argument. The constructor lays out
 * the controls for that mode. Init then loads the caller's values and styles into the
 * characteristics control, fetching the layer's values and building default styles when none are
 * given. checkValues lines the values up with the layer's current values so each layer value gets
 * a row, with new ones getting a white brush and a gray symbol. The color combination box writes
 * its brushes into the characteristics control, and in size mode a SizingManager edits sizes
 * through scratch symbols that are copied back afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui.ColorCombinations;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	internal partial class frmValues : DefaultModalFormBase
	{
		#region Felder

		/// <summary>
		/// Layer queried for its distinct values and per-value object counts; it is set by Init
		/// before initCharacteristics and SetCounts use it.
		/// </summary>
		private MapLayer _MapLayer;

		public object[] Values
		{
			get { return this.characteristicsControl1.Values; }
		}

		public RgSymbol[] Symbols
		{
			get { return this.characteristicsControl1.Symbols; }
		}

		/// <summary>
		/// Reads each brush's ForeColor, so only the foreground color of each brush reaches the
		/// caller.
		/// </summary>
		public Color[] Colors
		{
			get
			{
				RgBrush[] returnBrushes = this.characteristicsControl1.Brushes;
				Color[] returnColors = new Color[returnBrushes.Length];

				for (int i = 0; i < returnBrushes.Length; ++i)
				{
					returnColors[i] = returnBrushes[i].ForeColor;
				}
				
				return returnColors;
			}
		}
		public float[] Sizes
		{
			get { return this.characteristicsControl1.Sizes; }
		}

		/// <summary>
		/// Gets controls only in SIZE mode; its ControlsCreated flag is what Init checks before
		/// initializing it.
		/// </summary>
		private SizingManager _sizingManager = new SizingManager();
		/// <summary>
		/// Starting values for the size scaling dialog: each DefineSizes click passes them in and
		/// stores what comes back, and SetScalerValues and GetScalerValues let the caller seed and
		/// read them.
		/// </summary>
		private float _defScalerEqualSize = 3;
		private float _defScalerFromScale = 2;
		private float _defScalerToScale = 5;
		/// <summary>
		/// Scratch array shared by the two sizing callbacks: the sizing manager changes sizes on
		/// these objects and AfterSetSizes reads them back.
		/// </summary>
		private RgSymbol[] _symbolsForSizingManager;

		private CharacteristicsControl characteristicsControl1;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Label lblTooManyObjects;
		private SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox cbColorCombinations;
		private PresentationToolbar _toolbar;
		/// <summary>
		/// int.MinValue as text marks "no column chosen"; SetCounts skips the count query while it
		/// holds this value.
		/// </summary>
		private string _SelectedColumnKey = int.MinValue.ToString();
		#endregion

		#region Konstruktor, Destruktor
		public frmValues(int mode)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			#region assign events
			this.cbColorCombinations.SelectionChangeCommitted += new EventHandler(this.handle_cbColorCombinations_SelectionChangeCommitted);
			this.cbColorCombinations.SelectedColorsReverted += new EventHandler(this.handle_cbColorCombinations_SelectedColorsReverted);
			this.cbColorCombinations.TransparencyChanged += new EventHandler(this.handle_cbColorCombinations_TransparencyChanged);
			this._toolbar.DefineSizesClicked += new EventHandler(this.handle__toolbar_DefineSizesClicked);
			#endregion

			// Set before the layout branch and before Init, since initCharacteristics and
			// checkValues pick which array to keep by this mode.
			this.characteristicsControl1.ControlMode = mode;

			this._toolbar.Visible = false;
			if (mode == (int)CharacteristicsControl.SIZE ||
				mode == (int)CharacteristicsControl.SYMBOL)
			{
				this.cbColorCombinations.Visible = false;
				// Anchor is cleared while resizing and restored afterwards so the anchored edge
				// distances come from the new height, which ends 4 pixels above the toolbar.
				this.characteristicsControl1.Anchor = AnchorStyles.None;
				this.characteristicsControl1.Size = new Size(this.characteristicsControl1.Width, this._toolbar.Top - this.characteristicsControl1.Top - 4);
				this.characteristicsControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

				if (mode == (int)CharacteristicsControl.SIZE)
				{
					this._sizingManager.BeforeSetSizesToSymbols = sizingManager_BeforeSetSizesToSymbols;
					this._sizingManager.AfterSetSizes = sizingManager_AfterSetSizes;
					// The sizing controls take the position and size of the hidden color box.
					this._sizingManager.CreateControls(this, new Point(this.cbColorCombinations.Left, this.cbColorCombinations.Top), this.cbColorCombinations.Size);
					this._sizingManager.Visible = false;
					this._toolbar.Visible = true;
				}
			}
			else
			{
				this.cbColorCombinations.Visible = true;
				this.characteristicsControl1.Anchor = AnchorStyles.None;
				this.characteristicsControl1.Size = new Size(this.characteristicsControl1.Width, this.cbColorCombinations.Top - this.characteristicsControl1.Top - 4);
				this.characteristicsControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			}

			initStrings();
			this.HelpTopic = "multidimensionale_symbole.htm";
		}

		/// <summary> 
		/// Clean up any resources being used.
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
			// The color combination box is disposed explicitly in addition to the designer
			// container.
			if (disposing) this.cbColorCombinations.Dispose();
			base.Dispose( disposing );
		}
		#endregion

		#region Init
		private void initStrings()
		{

			this.btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			this.btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
		}


		/// <summary>
		/// Colors are wrapped into brushes one to one; null or empty values make
		/// initCharacteristics build defaults. Returns true in every case.
		/// </summary>
		public bool Init(MapLayer maplayer, string columnKey, object[] values, RgSymbol[] symbols, Color[] colors, float[] sizes)
		{
			this.characteristicsControl1.AddCounterColumn();
			this._MapLayer = maplayer;

			this._SelectedColumnKey = columnKey;

			RgBrush[] brushes = new RgBrush[colors.Length];
			for (int i = 0; i < brushes.Length; ++i)
			{
				brushes[i] = new RgBrush(colors[i]);
			}
			
			initCharacteristics(values, symbols, brushes, sizes);
			// True only in SIZE mode, where the constructor created the sizing controls; the
			// manager starts in constant mode with zero bounds on symbols built from the current
			// sizes.
			if ( this._sizingManager.ControlsCreated )
			{
				AttributeSizingInfo ils = new AttributeSizingInfo(AttributeSizingMode.CONSTANT,0.0F,0.0F);
				this._sizingManager.Init(this.getSymbolsForSizingManager(), new AttributeSizingMode[]{AttributeSizingMode.CONSTANT},ils);
			}

			return true;
		}

		public void SetScalerValues(float equalSize, float fromScale, float toScale)
		{
			this._defScalerEqualSize = equalSize;
			this._defScalerFromScale = fromScale;
			this._defScalerToScale = toScale;
		}

		public void GetScalerValues(out float equalSize, out float fromScale, out float toScale)
		{
			equalSize = this._defScalerEqualSize;
			fromScale = this._defScalerFromScale;
			toScale = this._defScalerToScale;
		}

		/// <summary>
		/// Starts at the mouse position and pulls the point back when c would run past this form's
		/// screen: right edge 1920, width 300 and mouse X 1800 give 2100 &gt; 1920, so X becomes
		/// 1920 - 350 = 1570. The vertical case uses a 75 pixel margin instead of 50.
		/// </summary>
		private Point getLocation(Control c)
		{
			Point showPoint = Control.MousePosition;
			if ((showPoint.X + c.Width) > Screen.FromControl(this).Bounds.Right)
			{
				showPoint.X = Screen.FromControl(this).Bounds.Right - (c.Width + 50);
			}
			if ((showPoint.Y + c.Height) > Screen.FromControl(this).Bounds.Bottom)
			{
				showPoint.Y = Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);
			}

			return showPoint;
		}

		/// <summary>
		/// Hier werden die Eigenschaften gecheckt
		/// </summary>
		private bool initCharacteristics(object[] values, RgSymbol[] symbols, RgBrush[] brushes, float[] sizes)
		{
			// Without caller values, the layer's values are fetched up to the configured category
			// limit and get default styles; tooMany reports that the limit cut the list.
			if ((values == null) || ( values.Length == 0 ))
			{
				bool tooMany = false;
				this.Cursor = Cursors.WaitCursor;
				int numberOfValues = GuiManager.RegioApplication.Settings.LimitOfCategories_3DSymbols;
				values = _MapLayer.GetCharacteristicValues(this._SelectedColumnKey, numberOfValues, true, out tooMany);
				this.Cursor = Cursors.Default;
				
				brushes = new RgBrush[values.Length];
				symbols = new RgSymbol[values.Length];
				sizes = new float[values.Length];

				Color[] rampColors = ColorCombinationPalette.GetDefaultColorRampColors(values.Length, ColorRampType.CalcHls);
				
				int iNumberOfSymbols = PaletteManager.GetManager().GetSymbolPalette().Count;
				for (int i = 0; i < values.Length; ++i)
				{
					brushes[i] = new RgBrush(rampColors[i]);
					// Sizes rise evenly from 2 toward 5: with three values they are 2, 3 and 4.
					sizes[i] = 2 + i * (3f / sizes.Length);
					// Symbols cycle through the palette, so with four palette symbols the fifth
					// value gets a clone of the first.
					symbols[i] = (RgSymbol)PaletteManager.GetManager().GetRgSymbol(i % iNumberOfSymbols).Clone();
					symbols[i].UsesVariableColor = true;
					symbols[i].UsesOriginalColor = false;
					symbols[i].Color = Color.Gray;
					symbols[i].Size = 3;
				}
				
				this.characteristicsControl1.Values = values;
				this.characteristicsControl1.Brushes = brushes;
				this.characteristicsControl1.Symbols = symbols;

				if (tooMany == true)
				{
					this.lblTooManyObjects.Visible = true;
					this.lblTooManyObjects.Text = GuiManager.StringTable.Get("TooManyCharacteristics50", GuiManager.RegioApplication.Settings.LimitOfCategories_3DSymbols);
				}
				else
				{
					this.lblTooManyObjects.Visible = false;
				}
			}

			// Caller-supplied values are also lined up with the layer's current values here, so
			// the final list follows the layer.
			values = checkValues(values, ref symbols, ref brushes, ref sizes);

			this.characteristicsControl1.Values = values;
			// Only the array matching the mode is pushed back to the control.
			if (this.characteristicsControl1.ControlMode == (int)CharacteristicsControl.BRUSH)
			{
				this.characteristicsControl1.Brushes = brushes;
			}
			else if (this.characteristicsControl1.ControlMode == (int)CharacteristicsControl.SYMBOL)
			{
				this.characteristicsControl1.Symbols = symbols;
			}
			else if (this.characteristicsControl1.ControlMode == (int)CharacteristicsControl.SIZE)
			{
				this.characteristicsControl1.Sizes = sizes;
			}
			
			// The color box shows one color per value; getCharacteristicsBrushs needs Brushes to
			// hold at least Values.Length entries.
			this.cbColorCombinations.DisplayColorCount = values.Length;
			this.cbColorCombinations.SelectedObject = getCharacteristicsBrushs();
			
			this.SetCounts(this.characteristicsControl1.Values, this._SelectedColumnKey);
			
			return true;
		}

		private void SetCounts(object[] values, string columnKey)
		{
			if (columnKey == int.MinValue.ToString())
			{
				return;
			}
			// One count per value, in the order of values, shown in the counter column that Init
			// adds.
			int[] counts = this._MapLayer.CountObjectsWithValues(columnKey, values);
			this.characteristicsControl1.SetCounts(counts);
		}

		#endregion

		#region Eventhandler

		/// <summary>
		/// Hole die Farben der Charakteristiken.
		/// </summary>
		private RgBrush[] getCharacteristicsBrushs()
		{
			RgBrush[] characteristicBrushes = new RgBrush[this.characteristicsControl1.Values.Length];

			for (int i = 0; i < characteristicBrushes.Length; ++i)
			{
				characteristicBrushes[i] = this.characteristicsControl1.Brushes[i];
			}

			return characteristicBrushes;
		}

		/// <summary>
		/// Prüfe, ob alle vorhandenen Werte in maplayer.GetCharacteristicValues durch die übergebenen Werte beschrieben sind.
		/// Wenn nicht, zuweisen von weißer Farbe und grauem Symbol.
		/// </summary>
		private object[] checkValues(object[] values, ref RgSymbol[] symbols, ref RgBrush[] brushes, ref float[] sizes)
		{
			// Merges the caller's values with the layer's current values; both must share one
			// ascending order under IComparable.CompareTo. Example: caller A, C and layer A, B, C,
			// D give A (caller entry), B (defaults), C (caller entry), D (defaults). A caller
			// value missing from the layer is dropped. The ref arrays are replaced by the merged
			// ones.
			bool tooMany = false;
			ArrayList valueList = new ArrayList();

			this.Cursor = Cursors.WaitCursor;
			// Repeats the layer query of initCharacteristics and sets the too-many label again
			// from its result.
			valueList.AddRange((Array)_MapLayer.GetCharacteristicValues(this._SelectedColumnKey, GuiManager.RegioApplication.Settings.LimitOfCategories_3DSymbols, true, out tooMany));
			this.Cursor = Cursors.Default;
			
			if (tooMany == true)
			{
				this.lblTooManyObjects.Visible = true;
				this.lblTooManyObjects.Text = GuiManager.StringTable.Get("TooManyCharacteristics50", GuiManager.RegioApplication.Settings.LimitOfCategories_3DSymbols);
			}
			else
			{
				this.lblTooManyObjects.Visible = false;
			}

			ArrayList valueArrayList = new ArrayList();
			ArrayList brushArrayList = new ArrayList();
			ArrayList symbolArrayList = new ArrayList();
			ArrayList sizeArrayList = new ArrayList();

			ArrayList retValueList = new ArrayList();
			ArrayList retBrushList = new ArrayList();
			ArrayList retSymbolList = new ArrayList();
			ArrayList retSizeList = new ArrayList();

			valueArrayList.AddRange(values);
			brushArrayList.AddRange(brushes);
			symbolArrayList.AddRange(symbols);
			sizeArrayList.AddRange(sizes);

			bool ending = false;
			int valIdx = 0;
			int cmpIdx = 0;

			while (!ending)
			{
				if (valIdx >= valueArrayList.Count)
				{
					// Caller list used up: every remaining layer value is appended with a white
					// brush, a gray size-3 symbol and size 3.
					for (int i = cmpIdx; i < valueList.Count; ++i)
					{
						retValueList.Add(valueList[i]);
						retBrushList.Add(new RgBrush(Color.White));
						
						RgSymbol s = new RgSymbol();
						s.UsesVariableColor = true;
						s.UsesOriginalColor = false;
						s.Size = 3;
						s.Color = Color.Gray;

						retSymbolList.Add(s);
						retSizeList.Add(3F);
					}
					ending = true;
					continue;
				}
				
				// Layer list used up: the remaining caller values are dropped.
				if (cmpIdx >= valueList.Count)
				{
					ending = true;
					continue;
				}

				// A matching value keeps the caller's value and, for the current mode only, the
				// caller's brush, symbol or size.
				if (((IComparable)valueArrayList[valIdx]).CompareTo(valueList[cmpIdx]) == 0)
				{
					retValueList.Add(valueArrayList[valIdx]);
					if (this.characteristicsControl1.ControlMode == (int)CharacteristicsControl.BRUSH)
					{
						retBrushList.Add(brushArrayList[valIdx]);
					}
					else if (this.characteristicsControl1.ControlMode == (int)CharacteristicsControl.SYMBOL)
					{
						retSymbolList.Add(symbolArrayList[valIdx]);
					}
					else if (this.characteristicsControl1.ControlMode == (int)CharacteristicsControl.SIZE)
					{
						retSizeList.Add(sizeArrayList[valIdx]);
					}

					valIdx++;
					cmpIdx++;
					continue;
				}

				// The layer value sorts before the caller value, so it is new and gets default
				// styles; only cmpIdx advances, so the same caller value is compared again.
				if (((IComparable)valueArrayList[valIdx]).CompareTo(valueList[cmpIdx]) > 0)
				{
					retValueList.Add(valueList[cmpIdx]);
					retBrushList.Add(new RgBrush(Color.White));
					
					RgSymbol s = new RgSymbol();
					s.UsesVariableColor = true;
					s.UsesOriginalColor = false;
					s.Size = 3;
					s.Color = Color.Gray;

					retSymbolList.Add(s);
					retSizeList.Add(3F);

					cmpIdx++;
					continue;
				}
				// The caller value sorts before the layer value, so the layer no longer has it and
				// it is skipped.
				if (((IComparable)valueArrayList[valIdx]).CompareTo(valueList[cmpIdx]) < 0)
				{
					valIdx++;
					continue;
				}
			}
			values = retValueList.ToArray();
			brushes = (RgBrush[])retBrushList.ToArray(typeof(RgBrush));
			symbols = (RgSymbol[])retSymbolList.ToArray(typeof(RgSymbol));
			sizes = (float[])retSizeList.ToArray(typeof(float));

			return values;
		}

		private void characteristicsControl1_CharacteristicsChanged(object sender, System.EventArgs e)
		{
			// Any change in the control resets every symbol to gray with variable coloring, then
			// refreshes the control and resyncs the color box; with no symbols the color box is
			// left as it is.
			for (int i = 0; i < this.characteristicsControl1.Symbols.Length; ++i)
			{
				this.characteristicsControl1.Symbols[i].UsesOriginalColor = false;
				this.characteristicsControl1.Symbols[i].Color = Color.Gray;
				this.characteristicsControl1.Refresh();
				this.cbColorCombinations.SelectedObject = getCharacteristicsBrushs();
			}
		}

		private void handle_cbColorCombinations_SelectionChangeCommitted(object sender, EventArgs e)
		{
			this.setSelectedColorCombinationToCharacteristics();
		}

		private void handle_cbColorCombinations_SelectedColorsReverted(object sender, EventArgs e)
		{
			this.setSelectedColorCombinationToCharacteristics();
		}

		private void handle_cbColorCombinations_TransparencyChanged(object sender, EventArgs e)
		{
			this.setSelectedColorCombinationToCharacteristics();
		}

		/// <summary>
		/// Copies the first Values.Length brushes of the box's selection into the control's brush
		/// array and assigns it back so the control takes the change; the box needs at least that
		/// many brushes, and initCharacteristics sets DisplayColorCount to that count.
		/// </summary>
		private void setSelectedColorCombinationToCharacteristics()
		{
			RgBrush[] selectedBrushes = this.cbColorCombinations.GetSelectedBrushes();
			RgBrush[] charactBrushes = this.characteristicsControl1.Brushes;
			
			for (int i = 0; i < this.characteristicsControl1.Values.Length; ++i)
			{
				charactBrushes[i] = selectedBrushes[i];
			}

			this.characteristicsControl1.Brushes = charactBrushes;
			this.characteristicsControl1.Refresh();
		}


		#endregion

		#region Size Manager interaction

		private RgSymbol[] sizingManager_BeforeSetSizesToSymbols()
		{
			return this.getSymbolsForSizingManager();
		}

		/// <summary>
		/// Copies the sizes the manager wrote onto the scratch symbols back into the control; this
		/// relies on _symbolsForSizingManager being the array handed out by
		/// getSymbolsForSizingManager and at least as long as Sizes.
		/// </summary>
		private void sizingManager_AfterSetSizes()
		{
			float[] newSizes = new float[characteristicsControl1.Sizes.Length];
			for ( int i=0; i<characteristicsControl1.Sizes.Length; i++ )
			{
				newSizes[i] = this._symbolsForSizingManager[i].Size;
			}

			this.characteristicsControl1.Sizes = newSizes;
		}

		/// <summary>
		/// The array is reallocated only when the value count changed, but each call fills it with
		/// new symbols that carry only the current sizes.
		/// </summary>
		private RgSymbol[] getSymbolsForSizingManager()
		{
			if ( this._symbolsForSizingManager == null || this._symbolsForSizingManager.Length != this.characteristicsControl1.Values.Length )
			{
				this._symbolsForSizingManager = new RgSymbol[this.characteristicsControl1.Values.Length];
			}

			for (int i = 0; i < this.characteristicsControl1.Values.Length; ++i)
			{
				this._symbolsForSizingManager[i] = new RgSymbol();
				this._symbolsForSizingManager[i].Size = characteristicsControl1.Sizes[i];
			}

			return this._symbolsForSizingManager;
		}

		#endregion

		private void characteristicsControl1_ToggleColorRampDirection(object sender, System.EventArgs e)
		{
			// Passes the control's ramp-direction toggle on to the color box.
			this.cbColorCombinations.ReverseSelection();
		}

		private void handle__toolbar_DefineSizesClicked(object sender, EventArgs e)
		{
			// Seeds the dialog with the stored scaler values and stores whatever it returns, so
			// the settings carry over between openings and can be read through GetScalerValues.
			_sizingManager.SetScalerValues(_defScalerEqualSize, _defScalerFromScale, _defScalerToScale);
			_sizingManager.ShowSizeScalingDialog(true);
			_sizingManager.GetScalerValues(out _defScalerEqualSize, out _defScalerFromScale, out _defScalerToScale);		
		}
	}
}
