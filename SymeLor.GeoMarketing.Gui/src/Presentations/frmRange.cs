/*
 * Shows a modal dialog for editing the value classes (ranges) of one attribute column of a map
 * layer, with the style mode given as a string such as "Size", "RgSymbol" or "SolidBrush". The
 * constructor lays out the controls for that mode, and Init must then be called to load the
 * caller's ranges or build defaults through initRanges. Toolbar, grid, color combo box and sizing
 * manager events rebuild or restyle the ranges held by rangeGridControl1, and most of them recount
 * objects per class with CountObjectsInRanges before refreshing the grid with InitRanges. The
 * _Initializing flag mutes the class-count and range-changed handlers while the form rewrites
 * ranges itself. Callers read the outcome through Ranges, Symbols, Colors, Sizes, RangeStats and
 * RangeBoundsMode.
 */
using System;
using System.Windows;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.Presentations;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// Summary description for Range.
	/// </summary>
	internal class frmRange : DefaultModalFormBase
	{
		/// <summary>
		/// Set by Init; initRanges and every handler that creates or counts ranges use it, so Init
		/// must run before the dialog is shown.
		/// </summary>
		private MapLayer _MapLayer = null;
		/// <summary>
		/// While true, changeRangeCount does nothing, rangeGridControl1_RangeChanged skips its
		/// recount and rangeGridControl1_PropertyChanged skips recoloring; Init, changeRangeCount,
		/// rangeGridControl1_RangesLoaded and rangeGridControl1_PropertyChanged set it around their
		/// own edits.
		/// </summary>
		private bool _Initializing = false;
		private SizingManager _sizingManager = new SizingManager();
		/// <summary>
		/// Buffer shared with the sizing manager: getSymbolsForSizingManager refills it, and
		/// sizingManager_AfterSetSizes reads the sizes back from it by class index.
		/// </summary>
		private RgSymbol[] _symbolsForSizingManager = null;
		/// <summary>
		/// Kept only so the load handler can tell Size mode apart; the other mode checks read
		/// rangeGridControl1.LayerMode.
		/// </summary>
		private string _mode = null;
		/// <summary>
		/// Distribution used whenever ranges are created; the toolbar's DistributionChanged event
		/// replaces it.
		/// </summary>
		private RangeCalcMode _DistMode = RangeCalcMode.EqualNumber;
		/// <summary>
		/// These three scaler values are passed to the sizing dialog and read back from it when the
		/// DefineSizes button is clicked, and they can be exchanged with callers through
		/// SetScalerValues and GetScalerValues.
		/// </summary>
		private float _defScalerEqualSize = 3;
		private float _defScalerFromScale = 2;
		private float _defScalerToScale = 5;
		/// <summary>
		/// Replaced by Init; used as the key into the layer's columns and for every range creation
		/// and object count.
		/// </summary>
		private string _ColumnKey = int.MinValue.ToString();

		private System.ComponentModel.IContainer components = null;
		private RangeGridControl rangeGridControl1;
		private SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar _toolbar;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox cbColorCombinations;


		public frmRange( string mode)
		{
			InitializeComponent();

			_mode = mode;

			// Toolbar and combo box events are wired here rather than in InitializeComponent; the
			// grid's own events are wired there.
			this._toolbar.LoadClicked += new System.EventHandler(this.handle_toolbar_LoadRangesClicked);
			this._toolbar.SaveClicked += new System.EventHandler(this.handle_toolbar_SaveRangesClicked);
			this._toolbar.DistributionChanged += new PresentationToolbar.DistModeEventHandler(handle_toolbar_DistributionChanged);
			this._toolbar.ClassCountChanged += new PresentationToolbar.ValueEventHandler(handle_toolbar_ClassCountChanged);
			this._toolbar.RangeBoundsModeChanged += new PresentationToolbar.BoundsEventHandler(handle_toolbar_RangeBoundsModeChanged);
			this._toolbar.DefineSizesClicked += new System.EventHandler(handle__toolbar_DefineSizesClicked);
			this.cbColorCombinations.SelectionChangeCommitted += new System.EventHandler(this.handle_cbColorCombinations_SelectionChangeCommitted);
			this.cbColorCombinations.SelectedColorsReverted += new System.EventHandler(this.handle_cbColorCombinations_SelectedColorsReverted);
			this.cbColorCombinations.TransparencyChanged += new System.EventHandler(this.handle_cbColorCombinations_TransparencyChanged);


			// The grid keeps the mode string, and initStrings and getRangeBrushes switch on it
			// later.
			this.rangeGridControl1.LayerMode = mode;
			this._toolbar.ButtonVisible_DefineSizes = false;
            // Size and RgSymbol modes hide the color combo box and let the grid reach down to the
            // toolbar; all other modes end the grid above the combo box.
            if (mode == "Size" || mode == "RgSymbol")
            {
                cbColorCombinations.Visible = false;

                // Anchoring is dropped while the height changes and restored afterwards, so the
                // anchors take the new height as their base.
                rangeGridControl1.Anchor = AnchorStyles.None;
                // The new height stops 4 pixels above the toolbar.
                rangeGridControl1.Size = new System.Drawing.Size(rangeGridControl1.Width, this._toolbar.Top - rangeGridControl1.Top - 4);
                rangeGridControl1.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                if (mode == "Size")
                {
                    // The delegates are set before CreateControls, and the sizing controls take
                    // the position and size of the hidden combo box.
                    this._sizingManager.BeforeSetSizesToSymbols = new SizingManager.BeforeSetSizesToSymbolsDelegate(sizingManager_BeforeSetSizesToSymbols);
                    this._sizingManager.AfterSetSizes = new SizingManager.AfterSetSizesDelegate(sizingManager_AfterSetSizes);
                    this._sizingManager.CreateControls(this, new System.Drawing.Point(cbColorCombinations.Left, cbColorCombinations.Top), cbColorCombinations.Size);
                    // The sizing controls stay hidden; sizes are set through the dialog opened by
                    // the DefineSizes button, which only Size mode shows.
                    this._sizingManager.Visible = false;
                    this._toolbar.ButtonVisible_DefineSizes = true;
                }
            }
			else
			{
				cbColorCombinations.Visible = true;
                rangeGridControl1.Anchor = AnchorStyles.None;
                rangeGridControl1.Size = new System.Drawing.Size(rangeGridControl1.Width, cbColorCombinations.Top - rangeGridControl1.Top - 4);
                rangeGridControl1.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
			}


			//
			// initialize toolbar
			//
			this._toolbar.SetMaxClasses(50);
			this._toolbar.SetLoadSaveMode(PresentationToolbar.LoadSaveMode.Ranges);
			this.initStrings();

            // Help page shown for this dialog.
            HelpTopic = "multidimensionale_symbole.htm";
		}
	
		#region Properties

		[System.ComponentModel.Browsable(false)]
		public Range[] Ranges
		{
			get
			{
				// Neighbouring bounds are aligned first, so callers always receive classes that
				// share their inner bounds.
				checkRanges();
				return this.rangeGridControl1.Ranges;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public RgSymbol[] Symbols
		{
			get
			{
				// Unlike Ranges, this getter does not call checkRanges.
				Range[] ranges = this.rangeGridControl1.Ranges;
				RgSymbol[] symbols = new RgSymbol[ranges.Length];
				for (int i = 0; i < symbols.Length; i++)
				{
					// Each symbol is passed through Clone, while Colors and Sizes only read values
					// out of the ranges.
					symbols[i] = (RgSymbol)ranges[i].Symbol.Clone();
				}
				return symbols;
			}
		}
		
		[System.ComponentModel.Browsable(false)]
		public System.Drawing.Color[] Colors
		{
			get
			{
				Range[] ranges = this.rangeGridControl1.Ranges;
				System.Drawing.Color[] colors = new System.Drawing.Color[ranges.Length];
				for (int i = 0; i < colors.Length; i++)
				{
					// The brush's ForeColor stands for the class color;
					// setSelectedColorCombinationToRanges gives symbols and pens the same color.
					colors[i] = ranges[i].Brush.ForeColor;
				}
				return colors;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public float[] Sizes
		{
			get
			{
				Range[] ranges = this.rangeGridControl1.Ranges;
				float[] sizes = new float[ranges.Length];
				for (int i = 0; i < sizes.Length; i++)
				{
					sizes[i] = ranges[i].Size;
				}
				return sizes;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public int[] RangeStats
		{
			get
			{
				// Counts stored on the grid by the most recent CountObjectsInRanges call.
				return this.rangeGridControl1.RangeStats;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public RangeBoundsMode RangeBoundsMode
		{
			get { return this.rangeGridControl1.RangeBoundsMode; }
		}

		#endregion
		
		#region public methods

		/// <summary>
		/// Loads the dialog state in this order: layer and column key first, because initRanges
		/// needs both, then the grid, the sizing manager and finally the toolbar. _Initializing is
		/// set for the whole call so that changeRangeCount ignores any class-count change raised
		/// while the toolbar is updated.
		/// </summary>
		public void Init(MapLayer maplayer, Range[] ranges, RangeBoundsMode rbm, string columnkey)
		{
			_Initializing = true;
			_MapLayer = maplayer;
			_ColumnKey = columnkey;

			initRanges(ranges, rbm);
			this.rangeGridControl1.UnitString="";

			//sizingManager init
            if (_sizingManager.ControlsCreated)
            {
                // The sizing manager starts with EqualScaling and zero values, and only the Equal
                // and Scaled modes are offered.
                AttributeSizingInfo attSizingInfo = new AttributeSizingInfo(AttributeSizingMode.EqualScaling, 0.0f, 0.0f);
                _sizingManager.Init(getSymbolsForSizingManager(), new AttributeSizingMode[] { AttributeSizingMode.Equal, AttributeSizingMode.Scaled }, attSizingInfo);
            }
			//toolbar init
			_toolbar.SetClasses(rangeGridControl1.Ranges.Length);
			_toolbar.SetRangeBoundsMode(rangeGridControl1.RangeBoundsMode);
			_Initializing = false;
		}

		/// <summary>
		/// Only stores the values; they are handed to the sizing manager when the DefineSizes
		/// button is clicked.
		/// </summary>
		public void SetScalerValues(float equalSize, float fromScale, float toScale)
		{
			this._defScalerEqualSize = equalSize;
			this._defScalerFromScale = fromScale;
			this._defScalerToScale = toScale;
		}

		/// <summary>
		/// Returns the stored values, including any the user changed in the size dialog.
		/// </summary>
		public void GetScalerValues(out float equalSize, out float fromScale, out float toScale)
		{
			equalSize = _defScalerEqualSize;
			fromScale = _defScalerFromScale;
			toScale = _defScalerToScale;
		}

		#endregion
	
		#region protected methods

		/// <summary>
		/// Button texts and the window title come from the string table; modes other than
		/// SolidBrush, RgSymbol and Size keep the title from the form's resources.
		/// </summary>
		private void initStrings()
		{
			this.btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			this.btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
			if (this.rangeGridControl1.LayerMode == "SolidBrush")
			{
				this.Text = GuiManager.StringTable.Get("Symbol3DPortfolio_ColorRanges");
			}
			else if (this.rangeGridControl1.LayerMode == "RgSymbol")
			{
				this.Text = GuiManager.StringTable.Get("Symbol3DPortfolio_SymbolRanges");
			}
			else if (this.rangeGridControl1.LayerMode == "Size")
			{
				this.Text = GuiManager.StringTable.Get("Symbol3DPortfolio_SizeRanges");
			}
		}

		#endregion

		#region private methods

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
            // The color combo box is disposed here in addition to the designer container.
            if (disposing) cbColorCombinations.Dispose();

			base.Dispose( disposing );
		}

		/// <summary>
		/// Fills the grid in one of two ways and then sets decimal places, object counts and the
		/// combo box the same way for both. With no ranges it builds default classes: the class
		/// count comes from the layer's object count, each class gets a ramp color, a brush, a pen
		/// and a symbol, and CreateRanges works on the result. Given ranges are cloned into a new
		/// array with the given bounds mode. The method returns true on every path.
		/// </summary>
		private bool initRanges(Range[] ranges, RangeBoundsMode rbm)
		{
			if (ranges == null || ranges.Length == 0)
			{
				// Default classes always use OnlyLowerBounds, whatever rbm is.
				rangeGridControl1.RangeBoundsMode = RangeBoundsMode.OnlyLowerBounds;
				rangeGridControl1.Ranges = new Range[GuiTools.GetPresentationClassCount(this._MapLayer.Layer.ObjectCount)];
				System.Drawing.Color[] colors = ColorCombinationPalette.GetDefaultColorRampColors(rangeGridControl1.Ranges.Length, ColorRampType.CalcRgb);
				RgBrush rgBrush;
                RgSymbol rgSymbol;
                RgPen rgPen;

                System.Collections.ArrayList palette = PaletteManager.GetManager().GetSymbolPalette();

				for (int l = 0; l < rangeGridControl1.Ranges.Length; l++)
				{
					rgBrush = new RgBrush();
                    rgBrush.Type = RegioBrushType.Solid;
					rgBrush.ForeColor = colors[l];
					if (palette != null && palette.Count > 0)
					{
                        // take a symbol from palette -> choosen "part" defines current symbol
                        rgSymbol = ((RgSymbol)palette[l % palette.Count]).Clone() as RgSymbol;
                        rgSymbol.UsesOriginalColor = false;
                        rgSymbol.Color = System.Drawing.Color.Gray;
                        rgSymbol.Size = 3f;
					}
					else
					{
                        // Without a palette, each class gets a plain symbol in its ramp color.
                        rgSymbol = new RgSymbol();
                        rgSymbol.UsesOriginalColor = false;
                        rgSymbol.Color = colors[l];
                        rgSymbol.Size = 3f;
					}
					rgPen = new RgPen();
					rgPen.Color = colors[l];
					rgPen.Size = 0.6f;

					rangeGridControl1.Ranges[l] = new Range();
					rangeGridControl1.Ranges[l].Brush = rgBrush;
					rangeGridControl1.Ranges[l].Pen = rgPen;
					rangeGridControl1.Ranges[l].Symbol = rgSymbol;
					// Default sizes grow by 0.5 per class: class 0 gets 3, class 4 gets 5.
					rangeGridControl1.Ranges[l].Size = 3f + (0.5f * l);
				}
				
				// The styled array is passed to CreateRanges with the column key, the current
				// distribution mode and the bounds mode chosen above.
				_MapLayer.CreateRanges
					(this._ColumnKey, 
					this._DistMode, 
					rangeGridControl1.RangeBoundsMode,
					rangeGridControl1.Ranges);
			}
			else
			{
				rangeGridControl1.Ranges = new Range[ranges.Length];
				for(int i=0;i<rangeGridControl1.Ranges.Length;i++)
				{
					// The grid receives a new array of clones, not the caller's array.
					rangeGridControl1.Ranges[i] = (Range)ranges[i].Clone();
				}
				rangeGridControl1.RangeBoundsMode = rbm;
			}
			// Integer columns are shown without decimals; other columns use the column's own
			// decimal places.
			if (_MapLayer.Layer.Columns[_ColumnKey].Type == LayerColumnType.Integer)
			{
				rangeGridControl1.DecimalPlaces = 0;
			}
			else
			{
				rangeGridControl1.DecimalPlaces = _MapLayer.Layer.Columns[_ColumnKey].DecimalPlaces;
			}

			// Counts are computed with the current bounds mode and stored before InitRanges
			// refreshes the grid; most handlers below repeat this pair of calls.
			rangeGridControl1.RangeStats = _MapLayer.CountObjectsInRanges(_ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
			rangeGridControl1.InitRanges(); 
			
            // The combo box shows one color per class and starts from the current class brushes.
            this.cbColorCombinations.DisplayColorCount = this.rangeGridControl1.Ranges.Length;
            this.cbColorCombinations.SelectedObject = getRangeBrushes();

			return true;
		}

		/// <summary>
		/// Makes neighbouring classes share a bound before the ranges are read out. In the
		/// upper-bound modes each upper bound is copied to the next class's lower bound. In the
		/// lower-bound modes each lower bound is copied to the previous class's upper bound. The
		/// outer ends stay as they are.
		/// </summary>
		private void checkRanges()
		{
            if (rangeGridControl1.RangeBoundsMode == RangeBoundsMode.UppperBoundsAreIncluded
                || rangeGridControl1.RangeBoundsMode == RangeBoundsMode.OnlyUpperbounds)
			{
				// Example in an upper-bound mode: classes [0–10] and [12–20] become [0–10] and
				// [10–20].
				for (int i = 0; i < rangeGridControl1.Ranges.Length - 1; i++)
				{
					rangeGridControl1.Ranges[i + 1].LowValue = rangeGridControl1.Ranges[i].HighValue;
				}
			}
			else if (rangeGridControl1.RangeBoundsMode == RangeBoundsMode.LowerBoundsAreIncluded
                    || rangeGridControl1.RangeBoundsMode == RangeBoundsMode.OnlyLowerBounds)
			{
				// Example in a lower-bound mode: classes [0–10] and [12–20] become [0–12] and
				// [12–20]; any other bounds mode leaves the ranges as they are.
				for (int i = 1; i < rangeGridControl1.Ranges.Length; i++)
				{
					rangeGridControl1.Ranges[i - 1].HighValue = rangeGridControl1.Ranges[i].LowValue;
				}
			}
		}
		#endregion

		#region eventhandler definitions

		/// <summary>
		/// pos is the new class count chosen on the toolbar.
		/// </summary>
		private void handle_toolbar_ClassCountChanged(int pos)
		{
			try
			{
				changeRangeCount(pos);
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_toolbar_DistributionChanged(RangeCalcMode rcm)
		{
			try
			{
				// The mode is stored first because createRanges reads it from the field.
				_DistMode = rcm;
				createRanges();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		
		private void handle_toolbar_RangeBoundsModeChanged(RangeBoundsMode rbm)
		{
			try
			{
				// Only the bounds mode changes; bound values are kept, and the objects are
				// recounted under the new mode.
				rangeGridControl1.RangeBoundsMode = rbm;
				rangeGridControl1.RangeStats = _MapLayer.CountObjectsInRanges(_ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
				rangeGridControl1.InitRanges();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_toolbar_LoadRangesClicked(object sender, System.EventArgs e)
		{
			try
			{
				// The stream returned by the grid is closed here, and any error from closing is
				// ignored.
				System.IO.FileStream stream = this.rangeGridControl1.LoadRangesFromFile();
                if (_mode == "Size")
                {
                    // In Size mode the sizing manager is told the sizes changed, using the sizes
                    // the grid holds after the load.
                    sizingManager_AttributesChanged(true);
                }
                if (stream != null)
                {
                    try
                    {
                        stream.Close();
                    }
                    catch { }
                }
            }
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_toolbar_SaveRangesClicked(object sender, System.EventArgs e)
		{
			try
			{
				// The stream returned by the grid is closed here, and any error from closing is
				// ignored.
				System.IO.FileStream stream = this.rangeGridControl1.SaveRangesToFile();
                if (stream != null)
                {
                    try
                    {
                        stream.Close();
                    }
                    catch { }
                }
            }
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		#region sizingmanager stuff

		#region sizingmanager delegates

		private void sizingManager_SetAttributes()
		{
			// Hands the sizing manager the current class sizes; changeRangeCount calls this after
			// the class count changes.
			this._sizingManager.SetAttributes(this.getSymbolsForSizingManager());
		}

		private void sizingManager_AttributesChanged(bool sizeChanged)
		{
			this._sizingManager.AttributesChanged(this.getSymbolsForSizingManager(), sizeChanged);
		}

		private RgSymbol[] sizingManager_BeforeSetSizesToSymbols()
		{
			return this.getSymbolsForSizingManager();
		}

		/// <summary>
		/// Writes each size from the shared buffer into both the range and its symbol, then
		/// rebuilds the grid. It relies on the buffer having one entry per class, which holds as
		/// long as the class count has not changed since getSymbolsForSizingManager last filled it.
		/// </summary>
		private void sizingManager_AfterSetSizes()
		{
			for (int i = 0; i < this.rangeGridControl1.Ranges.Length; i++)
			{
				this.rangeGridControl1.Ranges[i].Size = this._symbolsForSizingManager[i].Size;
				this.rangeGridControl1.Ranges[i].Symbol.Size = this._symbolsForSizingManager[i].Size;
			}
			this.rangeGridControl1.InitRanges();
		}

		private RgSymbol[] getSymbolsForSizingManager()
		{
            // The array is reused when its length still matches the class count, but every entry
            // is replaced with a new symbol that carries only the class size.
            if (_symbolsForSizingManager == null || _symbolsForSizingManager.Length != rangeGridControl1.Ranges.Length)
            {
                _symbolsForSizingManager = new RgSymbol[rangeGridControl1.Ranges.Length];
            }
            for (int i = 0; i < rangeGridControl1.Ranges.Length; i++)
            {
                _symbolsForSizingManager[i] = new RgSymbol();
                _symbolsForSizingManager[i].Size = rangeGridControl1.Ranges[i].Size;
            }
			return this._symbolsForSizingManager;
		}

		#endregion
		#endregion

		/// <summary>
		/// Changes the class count around the grid's current row, which is clamped to the new last
		/// index. Growing inserts diff classes after that row, styled like it, and splits the gap
		/// between its upper bound and the next row's upper bound evenly. Shrinking keeps the rows
		/// before the current one, drops |diff| rows starting at it, and stretches the next kept
		/// row down so that no gap is left.
		/// </summary>
		private void changeRangeCount(int newRangeCount)
		{
			if (!this._Initializing)
			{
				int diff = newRangeCount - this.rangeGridControl1.Ranges.Length;

				Range[] ranges = new Range[newRangeCount];
				int pos = this.rangeGridControl1.CurrentRow;
				if (pos > newRangeCount - 1)
				{
					pos = newRangeCount - 1;
				}

				if (diff > 0)
				{
					for (int i = 0; i <= pos; i++)
					{
						ranges[i] = this.rangeGridControl1.Ranges[i];
					}
					decimal frame;
					if (pos != this.rangeGridControl1.Ranges.Length - 1)
					{
						// Example: classes [0–10], [10–20], [20–30] with row 0 current and a new
						// count of 5 give diff 2 and frame (20 − 10) / 3 ≈ 3.33.
						frame = (this.rangeGridControl1.Ranges[pos + 1].HighValue - this.rangeGridControl1.Ranges[pos].HighValue) / (diff + 1);
					}
					else
					{
						// When the current row is the last class there is no next bound, so every
						// inserted class gets the same low and high value.
						frame = 0;
					}
					for (int i = pos + 1; i <= pos + diff; i++)
					{
						Range myrange;
						// In the example the inserted classes are [10–13.33] and [13.33–16.67].
						myrange = new Range(this.rangeGridControl1.Ranges[pos].HighValue + (i - 1 - pos) * frame,
							this.rangeGridControl1.Ranges[pos].HighValue + (i - pos) * frame);
						myrange.Brush = new RgBrush(	this.rangeGridControl1.Ranges[pos].Brush);
						myrange.Symbol =  (RgSymbol)this.rangeGridControl1.Ranges[pos].Symbol.Clone() ;
						myrange.Pen = new RgPen(this.rangeGridControl1.Ranges[pos].Pen);
						ranges[i] = myrange;
					}
					if (pos + 1 + diff < newRangeCount)
					{
						// The old next row is reused as the same object, moved diff places down,
						// and starts where the inserted classes end: 10 + 2 × 3.33 = 16.67 in the
						// example.
						Range myrange = this.rangeGridControl1.Ranges[pos + 1];
						myrange.LowValue = this.rangeGridControl1.Ranges[pos].HighValue + diff * frame;
						ranges[pos + 1 + diff] = myrange;
					}
					// The remaining rows move down by diff unchanged.
					for (int i = pos + diff + 2; i < newRangeCount; i++)
					{
						ranges[i] = this.rangeGridControl1.Ranges[i - diff];
					}
				}
				else
				{
					if (diff < 0)
					{
						decimal belowLow = (decimal)this.rangeGridControl1.Ranges[0].LowValue;
						int jj;
						for (jj = 0; jj < pos; jj++)
						{
							ranges[jj] = this.rangeGridControl1.Ranges[jj];
						}
						// jj now points at the first row kept after the cut. Example: 5 classes,
						// row 1 current, new count 3: diff is −2, row 0 is kept, rows 1 and 2 are
						// dropped, and jj becomes 3.
						jj = jj - diff;
						if (jj < this.rangeGridControl1.Ranges.Length)
						{
							// If the cut starts at the first class, the kept row takes over the
							// original lowest bound, so the whole value span is still covered.
							if (jj + diff == 0)
							{
								ranges[jj + diff] = this.rangeGridControl1.Ranges[jj];
								ranges[jj + diff].LowValue = belowLow;
							}
							else
							{
								ranges[jj + diff] = this.rangeGridControl1.Ranges[jj];
								// The first class after the cut starts at the upper bound of the
								// last class kept before it, so it takes over the dropped classes'
								// values and no gap is left.
								ranges[jj + diff].LowValue = ranges[jj + diff - 1].HighValue;
							}

							jj++;

							// In the example, old row 4 moves to index 2.
							for (; jj < this.rangeGridControl1.Ranges.Length; jj++)
							{
								ranges[jj + diff] = this.rangeGridControl1.Ranges[jj];
							}
						}
					}
				}
                // _Initializing stays set while the new array is installed, so grid events raised
                // meanwhile do not recount or recolor.
                this._Initializing = true;
                // The combo box must show one color per new class before its brushes are applied,
                // because setSelectedColorCombinationToRanges walks the brush array.
                this.cbColorCombinations.DisplayColorCount = ranges.Length;
				this.setSelectedColorCombinationToRanges(ranges);
				this.rangeGridControl1.Ranges = ranges;
				this.rangeGridControl1.RangeStats = this._MapLayer.CountObjectsInRanges(this._ColumnKey, this.rangeGridControl1.Ranges, this.rangeGridControl1.RangeBoundsMode);
				this.rangeGridControl1.InitRanges();
				this.sizingManager_SetAttributes();
				this._Initializing = false;
			}
		}	
		
		/// <summary>
		/// Starts from the mouse position and moves the point left or up when control c would cross
		/// the right or bottom edge of the screen, leaving a margin of 50 pixels horizontally and
		/// 75 pixels vertically.
		/// </summary>
		private System.Drawing.Point getLocation(System.Windows.Forms. Control c)
		{
			System.Drawing.Point p = System.Windows.Forms. Control.MousePosition;
			if (p.X + c.Width > System.Windows.Forms.Screen.FromControl(this).Bounds.Right)
			{
				p.X = System.Windows.Forms.Screen.FromControl(this).Bounds.Right -(c.Width + 50);
			}
			if (p.Y + c.Height > System.Windows.Forms.Screen.FromControl(this).Bounds.Bottom)
			{
				p.Y = System.Windows.Forms.Screen.FromControl(this).Bounds.Bottom -(c.Height + 75);
			}
			return p;
		}

		/// <summary>
		/// Recomputes the classes with the current distribution mode. The parent is disabled and
		/// shows a wait cursor during the work. The current ranges are cloned so that their styles
		/// go into CreateRanges, and the grid is then given the new array and fresh counts.
		/// </summary>
		private void createRanges()
		{
			if (this.Parent != null)
			{
				this.Parent.Enabled = false;
				this.Parent.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			}
			Range[] ranges = new Range[rangeGridControl1.Ranges.Length];
			for (int i = 0; i < ranges.Length; i++)
			{
				ranges[i] = (Range)rangeGridControl1.Ranges[i].Clone();
			}
			_MapLayer.CreateRanges(_ColumnKey, _DistMode, rangeGridControl1.RangeBoundsMode, ranges);
			rangeGridControl1.Ranges = ranges;
			rangeGridControl1.RangeStats = _MapLayer.CountObjectsInRanges(_ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
			rangeGridControl1.InitRanges();
			if (this.Parent != null)
			{
				this.Parent.Enabled = true;
				this.Parent.Cursor = System.Windows.Forms.Cursors.Default;
			}
		}

		private void rangeGridControl1_PropertyChanged(object sender, System.EventArgs e)
		{
			// In RgSymbol mode every symbol is reset to gray; the flag keeps this block from
			// running again if InitRanges raises PropertyChanged. InitRanges is called once per
			// class.
			if ((this.rangeGridControl1.LayerMode == "RgSymbol") && !this._Initializing)
			{
				this._Initializing = true;
				for(int i=0;i<this.rangeGridControl1.Ranges.Length;i++)
				{
					this.rangeGridControl1.Ranges[i].Symbol.Color = System.Drawing.Color.Gray;
					this.rangeGridControl1.InitRanges();
				}
				this._Initializing = false;
			}
			// The combo box is resynchronized with the class colors in every mode.
			this.cbColorCombinations.SelectedObject = this.getRangeBrushes();
		}

		/// <summary>
		/// Builds one brush per class for the combo box: RgBrush and SolidBrush modes use the
		/// range's own brush, while RgPen and RgSymbol modes wrap the pen or symbol color in a new
		/// brush. In any other mode, such as Size, the entries stay null.
		/// </summary>
		private RgBrush[] getRangeBrushes()
		{
			RgBrush[] brushes = new RgBrush[this.rangeGridControl1.Ranges.Length];
			for (int i = 0; i < brushes.Length; i++)
			{
				if (this.rangeGridControl1.LayerMode == "RgBrush")
				{
					brushes[i] = this.rangeGridControl1.Ranges[i].Brush;
				}
				else if (this.rangeGridControl1.LayerMode == "RgPen")
				{
					brushes[i] = new RgBrush(this.rangeGridControl1.Ranges[i].Pen.Color);
				}
				else if (this.rangeGridControl1.LayerMode == "RgSymbol")
				{
					brushes[i] = new RgBrush(this.rangeGridControl1.Ranges[i].Symbol.Color);
				}
				else if (this.rangeGridControl1.LayerMode == "SolidBrush")
				{
					brushes[i] = this.rangeGridControl1.Ranges[i].Brush;
				}
			}
			return brushes;
		}

		/// <summary>
		/// Only colors change, so the objects are not recounted; the grid is rebuilt and repainted.
		/// </summary>
		private void colorCombinationChanged()
		{
			setSelectedColorCombinationToRanges(this.rangeGridControl1.Ranges);
			this.rangeGridControl1.InitRanges();
			this.rangeGridControl1.Refresh();
		}

		/// <summary>
		/// Raised when the user edits a class; only the counts are refreshed, through
		/// InitRangeStats instead of a full InitRanges.
		/// </summary>
		private void rangeGridControl1_RangeChanged(object sender, System.EventArgs e)
		{
			try
			{
				if (!_Initializing)
				{
                    rangeGridControl1.RangeStats = _MapLayer.CountObjectsInRanges(_ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
                    rangeGridControl1.InitRangeStats();
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Takes ranges that were loaded from a file. In RgSymbol mode every loaded symbol is
		/// replaced just as initRanges does it: palette symbols in gray, or without a palette,
		/// plain symbols in ramp colors. The ramp colors are computed in every mode but only used
		/// in that fallback.
		/// </summary>
		private void rangeGridControl1_RangesLoaded(RangeBoundsMode rbm, Range[] ranges)
		{
			try
			{
				System.Drawing.Color[] colors = ColorCombinationPalette.GetDefaultColorRampColors(ranges.Length, ColorRampType.CalcRgb);
				System.Collections.ArrayList palette = PaletteManager.GetManager().GetSymbolPalette();
				if (rangeGridControl1.LayerMode == "RgSymbol")
				{
					for (int i = 0; i < ranges.Length; i++)
					{
						RgSymbol rgSymbol;
						if (palette != null && palette.Count > 0)
						{
							// take a symbol from palette -> choosen "part" defines current symbol
							rgSymbol =((RgSymbol)palette[i % palette.Count]).Clone() as RgSymbol;
							rgSymbol.UsesOriginalColor = false;
							rgSymbol.Color = System.Drawing.Color.Gray;
							rgSymbol.Size = 3f;
						}
						else
						{
							rgSymbol = new RgSymbol();
							rgSymbol.UsesOriginalColor = false;
							rgSymbol.Color = colors[i];
							rgSymbol.Size = 3;
						}
						ranges[i].Symbol = rgSymbol;
					}
				}
				// The flag keeps the toolbar's class-count update from reaching changeRangeCount
				// while the loaded array is installed.
				_Initializing = true;
				rangeGridControl1.RangeBoundsMode = rbm;
				_toolbar.SetClasses(ranges.Length);
				rangeGridControl1.Ranges = ranges;
				rangeGridControl1.RangeStats =
					_MapLayer.CountObjectsInRanges(_ColumnKey, rangeGridControl1.Ranges, rangeGridControl1.RangeBoundsMode);
				this.rangeGridControl1.InitRanges();
                this.cbColorCombinations.DisplayColorCount = ranges.Length;
                cbColorCombinations.SelectedObject = getRangeBrushes();
				_Initializing = false;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_cbColorCombinations_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			this.colorCombinationChanged();
		}
		
		private void handle_cbColorCombinations_SelectedColorsReverted(object sender, System.EventArgs e)
		{
			this.colorCombinationChanged();
		}

		private void handle_cbColorCombinations_TransparencyChanged(object sender, System.EventArgs e)
		{
			this.colorCombinationChanged();
		}
		
		/// <summary>
		/// Applies the combo box's selected brushes to the given ranges by index, so ranges needs
		/// at least as many entries as there are brushes. Each brush's ForeColor also becomes the
		/// symbol color, with UsesOriginalColor cleared, and the pen color.
		/// </summary>
		private void setSelectedColorCombinationToRanges(Range[] ranges)
		{
			RgBrush[] brushes = this.cbColorCombinations.GetSelectedBrushes();
			for (int i = 0; i < brushes.Length; i++)
			{
				ranges[i].Brush = brushes[i];

				RgSymbol symbol = ranges[i].Symbol;
                symbol.UsesOriginalColor = false;
				symbol.Color = brushes[i].ForeColor;
				// The changed symbol and pen are assigned back through the range's properties.
				ranges[i].Symbol = symbol;

				RgPen pen = ranges[i].Pen;
				pen.Color = brushes[i].ForeColor;
				ranges[i].Pen = pen;
			}
		}

		private void rangeGridControl1_ToggleColorRampDirection(object sender, System.EventArgs e)
		{
			// Only the combo box selection is reversed here; the class colors change once the
			// combo box raises one of the events handled above.
			this.cbColorCombinations.ReverseSelection();
		}

		/// <summary>
		/// The stored scaler values are passed to the sizing manager, its dialog is shown, and the
		/// values it ends with are read back into the fields, so the next opening and
		/// GetScalerValues both see the user's choice.
		/// </summary>
		private void handle__toolbar_DefineSizesClicked(object sender, System.EventArgs e)
		{
			this._sizingManager.SetScalerValues(
				this._defScalerEqualSize,
				this._defScalerFromScale,
				this._defScalerToScale);
			this._sizingManager.ShowSizeScalingDialog(true);
			this._sizingManager.GetScalerValues(
				out this._defScalerEqualSize,
				out this._defScalerFromScale,
				out this._defScalerToScale);
		}


		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmRange));
            this.rangeGridControl1 = new RangeGridControl();
            this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.cbColorCombinations = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
            this.SuspendLayout();
            // 
            // rangeGridControl1
            // 
            this.rangeGridControl1.DecimalPlaces = 0;
            this.rangeGridControl1.LayerMode = "RgBrush";
            resources.ApplyResources(this.rangeGridControl1, "rangeGridControl1");
            this.rangeGridControl1.Name = "rangeGridControl1";
            this.rangeGridControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.UppperBoundsAreIncluded;
            this.rangeGridControl1.Ranges = new SymeLor.GeoMarketing.Api.Range[0];
            this.rangeGridControl1.RangeStats = new int[0];
            this.rangeGridControl1.ShowContextMenu = false;
            this.rangeGridControl1.UnitString = SymeLor.GeoMarketing.Gui.GuiStrings.CreateCirclesFinishedStepTitle;
            this.rangeGridControl1.RangeChanged += new System.EventHandler(this.rangeGridControl1_RangeChanged);
            this.rangeGridControl1.PropertyChanged += new System.EventHandler(this.rangeGridControl1_PropertyChanged);
            this.rangeGridControl1.RangesLoaded += rangeGridControl1_RangesLoaded;
            this.rangeGridControl1.ToggleColorRampDirection += new System.EventHandler(this.rangeGridControl1_ToggleColorRampDirection);
            // 
            // presentationOptions1
            // 
            resources.ApplyResources(this._toolbar, "presentationOptions1");
            this._toolbar.Name = "presentationOptions1";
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
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Name = "btnOK";
            // 
            // cbColorCombinations
            // 
            this.cbColorCombinations.AddToPaletteEntryAvailable = true;
            resources.ApplyResources(this.cbColorCombinations, "cbColorCombinations");
            this.cbColorCombinations.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cbColorCombinations.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbColorCombinations.FormattingEnabled = true;
            this.cbColorCombinations.Name = "cbColorCombinations";
            this.cbColorCombinations.SelectedItem = null;
            this.cbColorCombinations.SelectedObject = null;
            // 
            // frmRange
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.cbColorCombinations);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this._toolbar);
            this.Controls.Add(this.rangeGridControl1);
            this.Name = "frmRange";
            this.ResumeLayout(false);

		}
		#endregion
        #endregion
	}
}
