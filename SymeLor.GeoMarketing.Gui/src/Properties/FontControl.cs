/*
 * Provides a WinForms user control for editing an RgFont (family, face, size, effect, underline,
 * strikeout and colours), with a live preview and optional alignment and heading-level combos.
 * Init() fills the family, face and size lists once; Init(font) or the SelectedFont setter then
 * write a font into the controls while _initializing holds the change handlers back. Each user
 * edit changes _SelectedFont in place and goes through selectedFontChanged. That method re-derives
 * the heading level from the report settings, reports a FontControlData snapshot to DirtyChecker
 * when _callDirtyChecker is set, and raises SelectedFontChanged. Init() must run before
 * Init(font), because size matching needs all twenty preset sizes in cbFontSize.
 */
#region using
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Drawing.Text;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using System.Globalization;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
#endregion using

namespace SymeLor.GeoMarketing.Gui.Properties
{
	/// <summary>
	/// Summary description for FontControl.
	/// </summary>
	internal class FontControl : UserControl
	{
		#region methods and properties for the dirty checker

		// Liefert die im Control visualisierte Parameter für den StringAlignment
		public AlignmentParams AlignmentParameters
		{
			get
			{
				return _alignmentParams;
			}
		}

		// Liefert true, wenn die HeadingLevel-ComboBox im Control sichtbar ist, false ansonsten
		public bool HeadingLevelVisible
		{
			get
			{
				return _headingLevelVisible;
			}
		}

		// Setzt und liefert den Status des Dirty-Check-Flags.
		// Das Flag wird gesetzt, wenn Änderungen am Control von außen stattfinden
		// (außer durch das setzen der SelectedFont-Property).
		// Bei gesetztem Flag funktioniert das Dirty-Checking.
		public bool CallDirtyChecker
		{
			get
			{
				return _callDirtyChecker;
			}
			// When true, Init overloads, SetStringAlignment, SetContentAlignment,
			// InitExtraControls and the user-driven handlers push the _fontControlData snapshot to
			// DirtyChecker. When false, none of them touch DirtyChecker.
			set
			{
				_callDirtyChecker = value;
			}
		}

		// Setzt mittels Init den in das Control von der Außenwelt plazierten Font ein.
		private void setSelectedFontFromInside(RgFont font)
		{
			// With this flag cleared, Init(font) neither switches DirtyChecker off nor records a
			// new baseline. A font loaded from a map layer or a label column therefore does not
			// replace the initial dirty-check data.
			_callDirtyCheckerWhileInit = false;
			SelectedFont = font;
			_callDirtyCheckerWhileInit = true;
		}

		#endregion methods and properties for the dirty checker


		/// <summary>
		/// Raised with null EventArgs after a user edit, a committed alignment change or a
		/// committed heading-level change. It is not raised by Init(font) itself.
		/// </summary>
		public event System.EventHandler SelectedFontChanged;

		// Setzt und liefert das Flag, ob die Schriftgroessen-ComboBox verfuegbar sein soll oder nicht.
		[Browsable(false)]
		public bool SizeSelectionEnabled
		{
			get
			{
				// No backing field; the state is read from and written to the size combo directly.
				return this.cbFontSize.Enabled;
			}
			set
			{
				this.cbFontSize.Enabled = value;
			}
		}

		// Setzt und liefert das Flag, ob die Schrifteffekt-ComboBox verfuegbar sein soll oder nicht.
		[Browsable(false)]
		public bool EnableEffect
		{
			get
			{
				return this.cbFontEffect.Enabled;
			}
			set
			{
				this.cbFontEffect.Enabled = value;
			}
		}

		// Setzt und liefert die Schrift, die mit dem Control eingestellt wird.
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SymeLor.GeoMarketing.Api.RgFont SelectedFont
		{
			get
			{
				// Returns the stored instance itself. The change handlers modify this same object
				// in place, so a caller that keeps the reference sees later edits.
				return _SelectedFont;
			}
			set
			{
				// Null is ignored by Init(font). Otherwise a new RgFont instance is built from the
				// argument, so the stored object is never the caller's reference.
				Init(value);
			}
		}

		/// <summary>
		/// Starts as a default RgFont; the constructor sets its size to 10 only when
		/// GuiManager.Instance exists.
		/// </summary>
		[NonSerialized]
		private SymeLor.GeoMarketing.Api.RgFont _SelectedFont = new SymeLor.GeoMarketing.Api.RgFont();

		#region private

		/// <summary>
		/// Localized face names, looked up once per instance. cbFontFace items are built from these
		/// strings, and the face and family handlers compare combo text against them, so the four
		/// strings must differ from each other.
		/// </summary>
		private string FONTSTYLEREGULAR = GuiManager.StringTable.Get("FontStyleRegular");
		private string FONTSTYLEITALIC = GuiManager.StringTable.Get("FontStyleItalic");
		private string FONTSTYLEBOLD = GuiManager.StringTable.Get("FontStyleBold");
		private string FONTSTYLEBOLDITALIC = GuiManager.StringTable.Get("FontStyleBoldItalic");
		/// <summary>
		/// Replaced by GetFontFamily in Init() and by the family handler. It holds the family whose
		/// style availability drives the face list and the underline/strikeout checkboxes.
		/// </summary>
		private System.Drawing.FontFamily _FF = new FontFamily("Arial");

		/// <summary>
		/// Preset sizes. Init() adds them to cbFontSize in this order, so a combo index equals an
		/// index here. Init(font) relies on that when it selects a size by position, for example
		/// size 12 is index 8.
		/// </summary>
		private float[] _Sizes = new float[] {4,5,6,7,8,9,10,11,12,14,16,18,20,22,24,26,28,36,48,72};
		/// <summary>
		/// Snapshot of installed families taken in Init(); its names fill cbFontFamily.
		/// </summary>
		private FontFamily[] _Fonts;

		/// <summary>
		/// Set while code writes into the combos and checkboxes. Every change handler except the
		/// size KeyUp handler returns early while it is true, so programmatic writes do not alter
		/// _SelectedFont or notify anyone.
		/// </summary>
		private bool _initializing = false;

		// Beinhaltet die Parameter fuer StringAlignment-Behandlung.
		private AlignmentParams _alignmentParams;

		// Beinhaltet Steuerung fuer Ja/Nein-Anzeige der HeadingLevel-Combobox.
		private bool _headingLevelVisible = false;


		// In diesem Feld wird das letzte gesetze HeadingLevel gespeichert. Es wird nachgehalten,
		// um in der UI eine entsprechende Combo mit HeadingLevels darzustellen.
		TextElementCategory _headingLevel = (TextElementCategory)Constants.INVALIDTEXTELEMENTCATEGORY;

		/// <summary>
		/// Supplies the Default and Heading1 to Heading5 fonts. checkAndUpdateHeadingLevel compares
		/// against them and the heading-level handler applies them; ReportSettingsChanged refreshes
		/// them.
		/// </summary>
		private ReportSettings _reportSettings;

		// Beinhaltet alle Werte fuer das Dirty-Check. Muss immer auf den letzten aktuellen Stand gebracht
		// werden, wenn das DirtyCheck-Flag gesetzt ist.
		FontControlData _fontControlData;
		// Dieses Flag laesst die Behandlung eines durch das Control ausgeloesten SelectionChanged-Events
		// (zB FontFamily) zu oder verwirft sie. Muss immer dann zurueckgesetzt werden, wenn Aenderungen
		// am Control von aussen vorgenommen werden. Ohne dieses Flag wurden bei einer programmgesteuerten
		// Aenderung am Control ein SelectionChanged-Event ausgeloest, wodurch wiederum die Dirty-Checking-Daten
		// verstellt werden, was aber wiederum als programmgesteuerte Aenderung zu verstehen waere.
		// Man kann auch sagen, dass das Control zurueckgesetzt wird.
		bool _callDirtyChecker = false;

		// Dieses Flag laesst zu, dass waehrend der Control-Init nichts im Dirty-Checking bzw. im
		// Control-Init geaendert wird.
		bool _callDirtyCheckerWhileInit = true;

		#endregion private

		public FontControl()
		{
			//
			// Required Designer code.
			//
			InitializeComponent();

			// Ohne diesen Check werden die Fonts im DesignMode ausgehebelt !!!
			if (GuiManager.Instance == null)
			{
				// In the designer there is no GuiManager, so the control keeps its
				// resource-defined items and gets no event handlers.
				return;
			}

			_SelectedFont.Size = 10;
			// Testweise da in .Net2005 bzw im Designer vom .Net2003 ein Fehler ist, der dafuer sorgt, dass
			// der im Designer eingegebene Text im Designer / und wahrscheinlich auch im Ergebnislauf verworfen wird.
			cbFontEffect.Items.Clear();
			// The effect handler and both Init methods translate by position, with index 0 meaning
			// no effect, so the order of these three entries must stay as added here.
			cbFontEffect.Items.AddRange(new object[] {GuiManager.StringTable.Get("FontEffectNone"), GuiManager.StringTable.Get("FontEffectSquare"), GuiManager.StringTable.Get("FontEffectKontur")});

			// Reporting-Defaults holen
			this._reportSettings = GuiManager.RegioApplication.Settings.GetReportSettings();

			// Event Handlers
			this.fbcsFont.ForegroundChanged += new System.EventHandler(this.handle_fbcsFont_ForegroundChanged);
			// Handlers are attached only after InitializeComponent has filled the controls from
			// resources, so the designer's initial values do not reach _SelectedFont.
			this.fbcsFont.BackgroundChanged += new System.EventHandler(this.handle_fbcsFont_BackgroundChanged);

			this.pnlFontPreview.Paint += new PaintEventHandler(this.handle_pnlFontPreview_Paint);

			this.cbFontEffect.SelectedIndexChanged += new System.EventHandler(this.handle_cbFontEffect_SelectedIndexChanged);
			this.ckbStrikeout.CheckedChanged += new System.EventHandler(this.handle_ckbStrikeout_CheckedChanged);
			this.ckbUnderline.CheckedChanged += new System.EventHandler(this.handle_ckbUnderline_CheckedChanged);
			this.cbFontSize.SelectedIndexChanged += new System.EventHandler(this.handle_cbFontSize_SelectedIndexChanged);
			this.cbFontSize.KeyPress += new KeyPressEventHandler(this.handle_cbFontSize_KeyPress);
			this.cbFontSize.KeyUp += new KeyEventHandler(this.handle_cbFontSize_KeyUp);
			this.cbFontFace.SelectedIndexChanged += new System.EventHandler(this.handle_cbFontFace_SelectedIndexChanged);
			this.cbFontFamily.SelectedIndexChanged +=new EventHandler(this.handle_cbFontFamily_SelectedIndexChanged);
			this.VisibleChanged += new System.EventHandler(this.handle_FontControl_VisibleChanged);

			this.SizeChanged +=new System.EventHandler(this.handle_FontControl_SizeChanged);

			cbLayerLabelColumns.SelectedIndexChanged +=new System.EventHandler(this.handle_cbLayerLabelColumns_SelectedIndexChanged);
			// SelectionChangeCommitted fires only for user selections, not for programmatic
			// SelectedIndex writes. SetStringAlignment, SetContentAlignment and InitExtraControls
			// can therefore move cbAlignment without triggering a dirty-check update.
			cbAlignment.SelectionChangeCommitted+=new System.EventHandler(this.handle_cbAlignment_SelectionChangeCommitted);
			cbHeadingLevel.SelectionChangeCommitted += new System.EventHandler(this.handle_cbHeadingLevel_SelectionChangeCommitted);
			
			// Starts with the label-column combo and its label hidden.
			InitLayerColumnSelection(null);
		}

		/// <summary>
		/// Loads a font together with an alignment as one baseline. Both flags are saved and
		/// cleared so that Init(font) and SetContentAlignment do not each record their own initial
		/// data, then both are restored. When CallDirtyChecker is true, only the block at the end
		/// sends one SetInitialData call with the font, alignment parameters, heading level and the
		/// alignment read back from cbAlignment.
		/// </summary>
		public void Init(SymeLor.GeoMarketing.Api.RgFont font, System.Drawing.ContentAlignment contentAlignment, TextElementCategory headingLevel)
		{
			// Die Daten fuers Dirty-Check sind im Init-Call zwingend mit anzugeben, d.h. zwei Init-Methoden.
			// Wird das Init aufgerufen, dann darf das Dirty-Check nicht aktiv sein, d.h. der SelectedFont-Setter
			// darf dieses Dirty-Check nicht ausloesen. Wenn das Control von Aussen ausgeloest wird, dann ist
			// das Flag CallDirtyChecker true.
			// Daher wird das gesetzte Flag hier aufgehoben und im gleichlaufenden Init(font)-Call nachgehalten.

			// Zwischenspeicher fuer das Dirty-Flag-Merkfeld
			bool callDirtyChecker = _callDirtyChecker;
			bool callDirtyCheckerWhileInit = _callDirtyCheckerWhileInit;

			// Flag im Dirty-Check daneben setzen (wird im Init(font)-Call gesetzt), weil der Setter des SelectedFont
			// (in init(font) benutzung findet) ein Change-Ereignis ausloesen und so fuer das Dirty-Check stoeren kann.
			// Waehrend des Init-Calls auch nichts am Dirty-Check vorgenommen werden.
			_callDirtyChecker = false;
			_callDirtyCheckerWhileInit = false;
			// Control initialisieren
			Init(font);

			// With the flags cleared, this call only moves cbAlignment to the index for the given
			// alignment, for example BottomRight to 8 in content mode or to 2 in string mode.
			SetContentAlignment(contentAlignment);
			_headingLevel = headingLevel;
			// Derives the heading level by comparing the loaded font with the report-settings
			// fonts, and selects the matching cbHeadingLevel entry while _initializing blocks the
			// heading handler.
			checkAndUpdateHeadingLevel();

			// Flag im Dirty-Check zurueck setzen
			_callDirtyChecker = callDirtyChecker;
			_callDirtyCheckerWhileInit = callDirtyCheckerWhileInit;

			// Dirty-Check-Bereich fuer das Control nachhalten
			if (_callDirtyChecker && _callDirtyCheckerWhileInit)
			{
				// Baseline snapshot. The alignment stored matches the alignment type, so a later
				// comparison sees the same kind of value that the alignment handler writes.
				_fontControlData.Font = _SelectedFont;
				_fontControlData.AlignmentParams = _alignmentParams;
				_fontControlData.HeadingLevel = _headingLevel;
				if (_alignmentParams.Type == AlignmentType.StringAlignment)
				{
					_fontControlData.Alignment = GetStringAlignment();
				}
				else if (_alignmentParams.Type == AlignmentType.ContentAlignment)
				{
					_fontControlData.Alignment = GetContentAlignment();
				}
				DirtyChecker.SetInitialData(_fontControlData);
			}
		}

		/// <summary>
		/// Writes a font into all controls. It expects Init() to have filled cbFontFamily and
		/// cbFontSize already. A null font returns at once and leaves everything as it was.
		/// </summary>
		public void Init(SymeLor.GeoMarketing.Api.RgFont font)
		{
			// Wenn der Font null ist, sofort raus (avoid crashes)
			if (font == null)
			{
				return;
			}

			try
			{				
				// Do not run dirty check from inside while initialisation
				if (_callDirtyChecker && _callDirtyCheckerWhileInit)
				{
					// DirtyChecker is switched off while the controls are rewritten and switched
					// on again at the end of the try block, under the same condition.
					DirtyChecker.IsActive = false;
				}
				_initializing = true; // dieses Flag muss gesetzt werden, da bei der Ereignisauswertung auf Index-Aenderung in den 
				// ComboBoxes Such- und Vergleichslogiken laufen, die bei unzulaessigen Werten mit der Exception abbrechen.

				font = new SymeLor.GeoMarketing.Api.RgFont(font);

				cbFontFace.Items.Clear();
				// Default-Font durch eine mögliche Exception ersetzen.
				FontFamily fontFamily = null;
				try
				{
					// The FontFamily constructor throws for a name that is not installed. The
					// catch falls back to Arial only for building the face list; font.FontFamily
					// itself keeps the original name.
					fontFamily = new FontFamily(font.FontFamily);
				}
				catch
				{
					fontFamily = new FontFamily("Arial");
				}
				// The face list is rebuilt in the fixed order Regular, Italic, Bold, BoldItalic,
				// leaving out styles the family lacks. The family handler treats the first entry
				// as the first available face.
				if (fontFamily.IsStyleAvailable(FontStyle.Regular))
				{
					cbFontFace.Items.Add(FONTSTYLEREGULAR);
				}
				if (fontFamily.IsStyleAvailable(FontStyle.Italic))
				{
					cbFontFace.Items.Add(FONTSTYLEITALIC);
				}
				if (fontFamily.IsStyleAvailable(FontStyle.Bold))
				{
					cbFontFace.Items.Add(FONTSTYLEBOLD);
				}
				if (fontFamily.IsStyleAvailable(FontStyle.Bold | FontStyle.Italic))
				{
					cbFontFace.Items.Add(FONTSTYLEBOLDITALIC);
				}
				fontFamily.Dispose();

				fbcsFont.Foreground = font.ForeColor;
				fbcsFont.Background = font.BackColor;

				// Exact, case-sensitive match against the installed names. If none matches,
				// cbFontFamily keeps its previous selection.
				for (int i = 0; i < cbFontFamily.Items.Count; i++)
				{
					if (font.FontFamily == cbFontFamily.Items[i].ToString())
					{
						cbFontFamily.SelectedIndex = i;
						break;
					}
				}

				bool m_SizeFound = false;
				// Cleared first so that a size outside the presets does not leave an earlier
				// preset highlighted.
				cbFontSize.SelectedIndex = -1;

				for (int i = 0; i < _Sizes.Length; i++)
				{
					// A preset is selected only when the list holds all twenty sizes. Example: 14
					// selects index 9. A size of 13 or 10.456 is not found and is shown as free
					// text, "13" or "10.46", formatted with the current culture.
					if (cbFontSize.Items.Count == _Sizes.Length && font.Size == _Sizes[i])
					{
						cbFontSize.SelectedIndex = i;
						m_SizeFound = true;
						break;
					}
				}

				// Not found, user defined size
				if (!m_SizeFound)
				{
					cbFontSize.Text = System.Math.Round(font.Size, 2).ToString(NumberFormatInfo.CurrentInfo);
				}

				// Bold plus Italic is tested first, because a bold-italic font would also pass the
				// separate Bold test.
				if ((font.Style & (FontStyle.Bold|FontStyle.Italic)) == (FontStyle.Bold|FontStyle.Italic))
				{
					cbFontFace.Text = FONTSTYLEBOLDITALIC;
				}
				else if ((font.Style & FontStyle.Bold) == FontStyle.Bold)
				{
					cbFontFace.Text = FONTSTYLEBOLD;
				}
				else if ((font.Style & FontStyle.Italic) == FontStyle.Italic)
				{
					cbFontFace.Text = FONTSTYLEITALIC;
				}
				else
				{
					cbFontFace.Text = FONTSTYLEREGULAR;
				}

				// Effect to index: Rectangle is 2, Halo is 1, anything else 0, the same mapping
				// the effect handler uses in reverse.
				if (font.Effect == RegioFontEffect.Rectangle)
				{                   
					cbFontEffect.SelectedIndex = 2;
				}
				else if (font.Effect == RegioFontEffect.Halo)
				{
					cbFontEffect.SelectedIndex=1;
				}
				else
				{
					cbFontEffect.SelectedIndex = 0;
				}

				if ((font.Style & FontStyle.Underline) == FontStyle.Underline)
				{
					ckbUnderline.Checked = true;
				}
				else
				{
					ckbUnderline.Checked = false;
				}

				if ((font.Style & FontStyle.Strikeout)  == FontStyle.Strikeout)
				{
					ckbStrikeout.Checked = true;
				}
				else
				{
					ckbStrikeout.Checked = false;
				}

				// Stored only after all controls are set, so the preview and the getter never show
				// a half-loaded font.
				_SelectedFont = font;

				// Nachhalten der Init-Daten
				if (_callDirtyChecker && _callDirtyCheckerWhileInit)
				{
					_fontControlData.Font = _SelectedFont;
					_fontControlData.AlignmentParams = _alignmentParams;
					if (_alignmentParams.Type == AlignmentType.StringAlignment)
					{
						_fontControlData.Alignment = StringAlignment.Near;
					}
					else
					{
						_fontControlData.Alignment = ContentAlignment.TopLeft;
					}
					DirtyChecker.IsActive = true;
					DirtyChecker.SetInitialData(_fontControlData);
				}

				// update the preview field
				pnlFontPreview.Refresh();

			}
			catch
			{
			}
			finally
			{
				_initializing = false;
			}
		}


		// Die Methode sorgt dafuer, dass das Dirty-Check entsprechen die aktuelle Werte der textuellen/strukturellen 
		// Zeichenfolge nachhaelt. Muss nach dem Setzen der Font, StringAlignment sowie ContentAlignment aufgerufen werden.
		public void UpdateDirtyState()
		{
			// Only the font part of the snapshot is refreshed here. Alignment and heading level
			// keep whatever the alignment and heading handlers or checkAndUpdateHeadingLevel last
			// wrote.
			if (_callDirtyChecker)
			{
				updateFontControlData();
				DirtyChecker.DataChanged(_fontControlData);
			}
		}

		// Das Control erhaelt komplette/neue Settings-Objekte. Die Methode initiiert die
		// Aktualisierung im DirtyChecker bezuglich der initialen Daten.
		public void SettingsAssigned()
		{
			// Makes the snapshot as it currently stands the new baseline, without refreshing it
			// from the controls first.
			if (_callDirtyChecker)
			{
				DirtyChecker.SetInitialData(_fontControlData);
			}
		}

		// Das Control erhaelt ein neues gueltiges Reporting-Settings-Objekt. Die Methode
		// initiiert die Aktualisierung verschiedener Objekte, die auf dem Reporting-Settings-
		// Objekt beruhen.
		public void ReportSettingsChanged()
		{
			this._reportSettings = GuiManager.RegioApplication.Settings.GetReportSettings();
		}

		/// <summary>
		/// One-time setup of list contents. It resets alignment to visible ContentAlignment with
		/// heading level hidden, which refills cbAlignment with nine entries. Unlike Init(font), it
		/// does not set _initializing, so the control writes below can run the change handlers.
		/// Each of those handlers updates _SelectedFont from its control and calls
		/// selectedFontChanged.
		/// </summary>
		public void Init()
		{
			//Fonts fuellen

			_alignmentParams = new AlignmentParams(true, AlignmentType.ContentAlignment);
			InitExtraControls(_alignmentParams, false);// Init ohne Dirty-Implementierung

			fbcsFont.init();

			// Init Font and Style
			_Fonts = System.Drawing.FontFamily.Families;

			cbFontFamily.Items.Clear();
			foreach (FontFamily FF in _Fonts)
			{
				cbFontFamily.Items.Add(FF.Name);
			}

			cbFontFace.Items.Clear();
			// Falls back to Arial, or to the first installed family, when the stored family name
			// is not installed.
			_FF = GetFontFamily(_SelectedFont.FontFamily);
			if (_FF.IsStyleAvailable(FontStyle.Regular))
			{
				cbFontFace.Items.Add(FONTSTYLEREGULAR);
			}
			if (_FF.IsStyleAvailable(FontStyle.Italic))
			{
				cbFontFace.Items.Add(FONTSTYLEITALIC);
			}
			if (_FF.IsStyleAvailable(FontStyle.Bold))
			{
				cbFontFace.Items.Add(FONTSTYLEBOLD);
			}
			if (_FF.IsStyleAvailable(FontStyle.Bold | FontStyle.Italic))
			{
				cbFontFace.Items.Add(FONTSTYLEBOLDITALIC);
			}

			//AuszeichnungDurchstreichen und Unterstreichen aktivieren und deaktivieren
			if (!_FF.IsStyleAvailable(FontStyle.Strikeout))
			{
				ckbStrikeout.Enabled = false;
			}
			else
			{
				ckbStrikeout.Enabled = true;
			}

			if (!_FF.IsStyleAvailable(FontStyle.Underline))
			{
				ckbUnderline.Enabled= false;
			}
			else
			{
				ckbUnderline.Enabled = true;
			}

			//Die Fonsize auffüllen;
			if(cbFontSize.Items.Count==0)
			{
				for (int i = 0 ; i < _Sizes.Length; i++)
				{
					cbFontSize.Items.Add(_Sizes[i].ToString());
				}
			}

			//Den aktuellen Schriftschnitt einstellen
			if ((_SelectedFont.Style & FontStyle.Bold) == FontStyle.Bold && (_SelectedFont.Style & FontStyle.Italic) == FontStyle.Italic)
			{
				cbFontFace.Text = FONTSTYLEBOLDITALIC;
			}
			else if ((_SelectedFont.Style & FontStyle.Bold) == FontStyle.Bold && (_SelectedFont.Style & FontStyle.Italic) != FontStyle.Italic)
			{
				cbFontFace.Text = FONTSTYLEBOLD;
			}
			else if ((_SelectedFont.Style & FontStyle.Bold) != FontStyle.Bold && (_SelectedFont.Style & FontStyle.Italic) == FontStyle.Italic)
			{
				cbFontFace.Text = FONTSTYLEITALIC;
			}
			else if ((_SelectedFont.Style & FontStyle.Bold) != FontStyle.Bold && (_SelectedFont.Style & FontStyle.Italic) != FontStyle.Italic)
			{
				cbFontFace.Text = FONTSTYLEREGULAR;
			}

			//Schriftart setzen
			cbFontFamily.Text = _SelectedFont.FontFamily;

			//Schriftgroesse setzen
			if (_SelectedFont.Size == 0)
			{
				// A size of 0 is raised to 1 before it is shown.
				_SelectedFont.Size = 1;
			}
			// Rounded to two decimals; the parameterless ToString uses the current culture, which
			// is the same culture the size handlers parse with.
			cbFontSize.Text = System.Math.Round(_SelectedFont.Size, 2).ToString();

			//Auszeichnung durchstreichen
			if ((_SelectedFont.Style & FontStyle.Strikeout)  == FontStyle.Strikeout)
			{
				ckbStrikeout.Checked = true;
			}
			else
			{
				ckbStrikeout.Checked = false;
			}

			if ((_SelectedFont.Style & FontStyle.Underline) == FontStyle.Underline)
			{
				ckbUnderline.Checked = true;
			}
			else
			{
				ckbUnderline.Checked = false;
			}

			if (_SelectedFont.Effect == RegioFontEffect.Rectangle)
			{                   
				cbFontEffect.SelectedIndex = 2;
			}
			else if (_SelectedFont.Effect == RegioFontEffect.Halo)
			{
				cbFontEffect.SelectedIndex=1;
			}
			else
			{
				cbFontEffect.SelectedIndex = 0;
			}

			fbcsFont.Foreground = _SelectedFont.ForeColor;
			fbcsFont.Background = _SelectedFont.BackColor;

			// The focus goes to the colour selector so the mouse wheel does not change the size
			// combo.
			fbcsFont.Focus(); // prevents that mouse-wheel changes the size of the label!
		}

		/// <summary>
		/// Picks a representative label font: the first selected object's key, otherwise the first
		/// object's key, otherwise none. It takes the first font for that key and loads it without
		/// resetting the dirty-check baseline. With no key or no fonts, the control is left
		/// unchanged.
		/// </summary>
		public void InitFont(MapLayer mapLayer)
		{
			//try for setting of the control
			int[] keys = mapLayer.Layer.SelectedKeys;
			int key = -1 ;
			RgFont theFont = null;
			if (keys != null && keys.Length > 0) key = keys[0];
			else if (mapLayer.Layer.ObjectCount > 0) key = mapLayer.Layer.GetObjectKey(0);
			if (key != -1) 
			{
				RgFont[] fonts = mapLayer.GetLabelFonts(key);
				if (fonts != null && fonts.Length > 0) theFont = fonts[0];
			}
			if (theFont != null) setSelectedFontFromInside(theFont);			
		}

		public void InitLayerColumnSelection(MapLayer mapLayer)
		{
			mapLayer = null;

			if (mapLayer == null || mapLayer.Layer.Type == LayerType.Object)
			{
				lblLayerColumns.Visible = false;
				cbLayerLabelColumns.Visible = false;
				return;
			}

			RgFont[] fonts = null;
			int[] keys = mapLayer.Layer.SelectedKeys;
			if (keys != null && keys.Length > 0)
			{
				fonts = mapLayer.GetLabelFonts(keys[0]);
			}
			else
			{
				if (mapLayer.Layer.ObjectCount > 0)
				{
					int key = mapLayer.Layer.GetObjectKey(0);
					fonts = mapLayer.GetLabelFonts(key);
				}
				else if (mapLayer.LabelColumns.Length > 0)
				{
					fonts = new RgFont[mapLayer.LabelColumns.Length];
					for (int i=0; i<fonts.Length; i++)
					{
						fonts[i] = mapLayer.LastUsedLabelFont;
					}
				}
				else
				{
					fonts = new RgFont[1];
					fonts[0] = mapLayer.LastUsedLabelFont;
				}
				pnlFontPreview.Size = new Size(pnlFontPreview.Width, cbLayerLabelColumns.Top - pnlFontPreview.Top - 5);
			}

			if (fonts == null || fonts.Length == 0) return;
			bool allLabelFontsEqual = true;
			RgFont firstFont = fonts[0];

			for (int i=1; i<fonts.Length; i++)
			{
				if (!firstFont.Equals(fonts[i]))
				{
					allLabelFontsEqual = false;
					break;
				}
			}

			cbLayerLabelColumns.Items.Clear();
			cbLayerLabelColumns.Items.Add(new LabelColumnsComboBoxEntry(null, "", null));

			for (int i=0; i<mapLayer.LabelColumns.Length; i++)
			{
				string c = mapLayer.LabelColumns[i];
				firstFont = null;
				if (fonts != null && i<fonts.Length)
				{
					firstFont= fonts[i];
				}
				cbLayerLabelColumns.Items.Add(new LabelColumnsComboBoxEntry(mapLayer.Layer, mapLayer.LabelColumns[i], firstFont));
			}
			if (allLabelFontsEqual || fonts == null || fonts.Length == 0)
			{
				cbLayerLabelColumns.SelectedIndex = 0;
				setSelectedFontFromInside(fonts[0]);
			}
			else if (cbLayerLabelColumns.Items.Count > 1)
			{
				cbLayerLabelColumns.SelectedIndex = 1;
			}

			lblLayerColumns.Visible = true;
			cbLayerLabelColumns.Visible = true;
		}

		/// <summary>
		/// Index 0 is the blank entry that stands for all label columns together.
		/// </summary>
		public bool ApplyLabelFontToAllLabelColumnsSelected
		{
			get
			{
				return cbLayerLabelColumns.SelectedIndex == 0;
			}
		}

		/// <summary>
		/// Returns one font per label column, skipping the blank entry at index 0. A combo with
		/// only the blank entry yields just the selected font. With index 0 selected, every column
		/// gets the selected font. Otherwise only the selected column gets it and the others keep
		/// their entry's font. Example: three columns with index 2 selected gives entry 1's font,
		/// SelectedFont, entry 3's font.
		/// </summary>
		public RgFont[] LabelFonts
		{
			get
			{				
				RgFont[] fonts = null;

				if (cbLayerLabelColumns.Items.Count == 1)
				{
					fonts = new RgFont[1];
					fonts[0] = SelectedFont;
					return fonts;
				}

				if (cbLayerLabelColumns.SelectedIndex == 0)
				{
					fonts = new RgFont[cbLayerLabelColumns.Items.Count-1];
					for (int i=0; i<fonts.Length; i++)
					{
						fonts[i] = SelectedFont;
					}
					return fonts;
				}

				fonts = new RgFont[cbLayerLabelColumns.Items.Count-1];
				for (int i=1; i<cbLayerLabelColumns.Items.Count; i++)
				{
					if (i == cbLayerLabelColumns.SelectedIndex)
					{
						fonts[i-1] = SelectedFont;
					}
					else
					{
						LabelColumnsComboBoxEntry entry = (LabelColumnsComboBoxEntry)cbLayerLabelColumns.Items[i];
						fonts[i-1] = entry.Font;
					}
				}
				return fonts;
			}
		}

		public TextElementCategory HeadingLevel
		{
			get
			{
				// Reads the snapshot value, which checkAndUpdateHeadingLevel and the heading
				// handler keep equal to _headingLevel; InitExtraControls resets only the snapshot
				// value.
				return _fontControlData.HeadingLevel;
			}
		}
		
		/// <summary>
		/// In content mode the nine entries form a grid: indices 0 to 2 are the left column, 3 to 5
		/// the centre, 6 to 8 the right, so only the column is returned. Example: index 5 (bottom
		/// centre) gives Center. No selection or an unknown type gives Near.
		/// </summary>
		public System.Drawing.StringAlignment GetStringAlignment()
		{
			if (_alignmentParams.Type == AlignmentType.StringAlignment)
			{
				switch (cbAlignment.SelectedIndex)
				{
					case 0:			    
						return System.Drawing.StringAlignment.Near; 					
					case 1:
						return System.Drawing.StringAlignment.Center;
					case 2:
						return System.Drawing.StringAlignment.Far;
					default:
						return System.Drawing.StringAlignment.Near;
				}
			}
			else if (_alignmentParams.Type == AlignmentType.ContentAlignment)
			{
				switch (cbAlignment.SelectedIndex)
				{
					case 0:			    
					case 1:			    
					case 2:			    
					return System.Drawing.StringAlignment.Near; 					
					
					case 3:
					case 4:
					case 5:
					return System.Drawing.StringAlignment.Center;
					
					case 6:
					case 7:
					case 8:
					return System.Drawing.StringAlignment.Far;
					
					default:
					return System.Drawing.StringAlignment.Near;
				}
			}
			else
			{
				return System.Drawing.StringAlignment.Near;
			}
		}

		/// <summary>
		/// In content mode a string alignment maps to the middle row: Near to 1 (MiddleLeft),
		/// Center to 4, Far to 7. If CallDirtyChecker is set, the result becomes the new baseline
		/// through SetInitialData, so a programmatic alignment change is not reported as dirty.
		/// </summary>
		public void SetStringAlignment(System.Drawing.StringAlignment alignment)
		{
			StringAlignment sal = alignment;
			ContentAlignment cal = ContentAlignment.TopLeft;

			if (_alignmentParams.Type == AlignmentType.StringAlignment)
			{
				switch(alignment)
				{					
					case StringAlignment.Center:
						cbAlignment.SelectedIndex = 1;
						break;					
					case StringAlignment.Far:
						cbAlignment.SelectedIndex = 2;
						break;
					case StringAlignment.Near:
						cbAlignment.SelectedIndex = 0;
						break;					
				}
			}
			else if (_alignmentParams.Type == AlignmentType.ContentAlignment)
			{
				switch(alignment)
				{
					case StringAlignment.Center:						
						cbAlignment.SelectedIndex = 4; 
						cal = ContentAlignment.MiddleCenter;
						break;
					
					case StringAlignment.Far:
						cbAlignment.SelectedIndex = 7; 
						cal = ContentAlignment.MiddleRight;
						break;
					
					case StringAlignment.Near:
						cbAlignment.SelectedIndex = 1; 
						cal = ContentAlignment.MiddleLeft;
						break;
				}
			}

			if (_callDirtyChecker)
			{
				_fontControlData.Font = _SelectedFont;
				_fontControlData.AlignmentParams = _alignmentParams;
				_fontControlData.HeadingLevel = _headingLevel;
				if (_alignmentParams.Type == AlignmentType.StringAlignment)
				{
					_fontControlData.Alignment = sal;
				}
				else if (_alignmentParams.Type == AlignmentType.ContentAlignment)
				{
					_fontControlData.Alignment = cal;
				}
				DirtyChecker.SetInitialData(_fontControlData);
			}
		}

		/// <summary>
		/// In string mode the three entries map to the middle row: 0 gives MiddleLeft, 1
		/// MiddleCenter, 2 MiddleRight. The fallback differs by mode: MiddleLeft for string
		/// entries, MiddleCenter for content entries or an unknown type.
		/// </summary>
		public System.Drawing.ContentAlignment GetContentAlignment()
		{
			if (_alignmentParams.Type == AlignmentType.StringAlignment)
			{
				switch (cbAlignment.SelectedIndex)
				{
					case 0:
					return System.Drawing.ContentAlignment.MiddleLeft;					

					case 1:
					return System.Drawing.ContentAlignment.MiddleCenter;						
					
					case 2:
					return System.Drawing.ContentAlignment.MiddleRight;						
				
					default:
					return System.Drawing.ContentAlignment.MiddleLeft;
				}
			}
			else if (_alignmentParams.Type == AlignmentType.ContentAlignment)
			{
				switch (cbAlignment.SelectedIndex)
				{
					case 0:
					return System.Drawing.ContentAlignment.TopLeft;					

					case 1:
					return System.Drawing.ContentAlignment.MiddleLeft;					
					
					case 2:
					return System.Drawing.ContentAlignment.BottomLeft;						
					
					case 3:
					return System.Drawing.ContentAlignment.TopCenter;						
					
					case 4:
					return System.Drawing.ContentAlignment.MiddleCenter;						
					
					case 5:
					return System.Drawing.ContentAlignment.BottomCenter;						
					
					case 6:
					return System.Drawing.ContentAlignment.TopRight;						
					
					case 7:
					return System.Drawing.ContentAlignment.MiddleRight;						
					
					case 8:
					return  System.Drawing.ContentAlignment.BottomRight;						
				
					default:
					return System.Drawing.ContentAlignment.MiddleCenter;
				}
			}
			else
			{
				return System.Drawing.ContentAlignment.MiddleCenter;
			}
		}

		/// <summary>
		/// In content mode the index is column times three plus row, with columns left, centre,
		/// right and rows top, middle, bottom. Example: TopCenter is 1*3+0 = 3. In string mode the
		/// row is dropped, so TopRight, MiddleRight and BottomRight all select index 2 and Far. The
		/// baseline is then updated just as in SetStringAlignment.
		/// </summary>
		public void SetContentAlignment(System.Drawing.ContentAlignment alignment)
		{
			StringAlignment sal = StringAlignment.Near;
			ContentAlignment cal = alignment;

			if (_alignmentParams.Type == AlignmentType.StringAlignment)
			{
				switch(alignment)
				{
					case ContentAlignment.BottomCenter:						
						cbAlignment.SelectedIndex = 1; 
						sal = StringAlignment.Center;
						break;
					
					case ContentAlignment.BottomLeft:						
						cbAlignment.SelectedIndex = 0; 
						sal = StringAlignment.Near;
						break;
					
					case ContentAlignment.BottomRight:						
						cbAlignment.SelectedIndex = 2; 
						sal = StringAlignment.Far;
						break;
					
					case ContentAlignment.MiddleCenter:						
						cbAlignment.SelectedIndex = 1; 
						sal = StringAlignment.Center;
						break;
					
					case ContentAlignment.MiddleLeft:						
						cbAlignment.SelectedIndex = 0; 
						sal = StringAlignment.Near;
						break;
					
					case ContentAlignment.MiddleRight:						
						cbAlignment.SelectedIndex = 2; 
						sal = StringAlignment.Far;
						break;
					
					case ContentAlignment.TopCenter:						
						cbAlignment.SelectedIndex = 1; 
						sal = StringAlignment.Center;
						break;
					
					case ContentAlignment.TopLeft:						
						cbAlignment.SelectedIndex = 0; 
						sal = StringAlignment.Near;
						break;
					
					case ContentAlignment.TopRight:						
						cbAlignment.SelectedIndex = 2; 
						sal = StringAlignment.Far;
						break;					
				}
			}
			else if (_alignmentParams.Type == AlignmentType.ContentAlignment)
			{
				switch(alignment)
				{
					case ContentAlignment.BottomCenter:						
						cbAlignment.SelectedIndex = 5; 						
						break;
					
					case ContentAlignment.BottomLeft:						
						cbAlignment.SelectedIndex = 2;						
						break;
					
					case ContentAlignment.BottomRight:						
						cbAlignment.SelectedIndex = 8;						
						break;
					
					case ContentAlignment.MiddleCenter:						
						cbAlignment.SelectedIndex = 4;						
						break;
					
					case ContentAlignment.MiddleLeft:						
						cbAlignment.SelectedIndex = 1;						
						break;
					
					case ContentAlignment.MiddleRight:						
						cbAlignment.SelectedIndex = 7;						
						break;
					
					case ContentAlignment.TopCenter:						
						cbAlignment.SelectedIndex = 3;						
						break;
					
					case ContentAlignment.TopLeft:						
						cbAlignment.SelectedIndex = 0;						
						break;
					
					case ContentAlignment.TopRight:
						cbAlignment.SelectedIndex = 6;						
						break;					
				}
			}

			if (_callDirtyChecker)
			{
				_fontControlData.Font = _SelectedFont;
				_fontControlData.AlignmentParams = _alignmentParams;
				_fontControlData.HeadingLevel = _headingLevel;
				if (_alignmentParams.Type == AlignmentType.StringAlignment)
				{
					_fontControlData.Alignment = sal;
				}
				else if (_alignmentParams.Type == AlignmentType.ContentAlignment)
				{
					_fontControlData.Alignment = cal;
				}
				DirtyChecker.SetInitialData(_fontControlData);
			}
		}



		// Diese Methode enthaelt alle enthaltenen Controlelemente fuer StringAlignment, ContentAlignment
		// und TextElementCategory und stellt sicher, dass nur relevante Felder zu sehen sind. Kann
		// bis im 8er Script vorkommen!!!! Erst aufrufen, NACHDEM die Init-Methode aufgerufen wurde,
		// da letztere u.A. die Font-Einstellungen zuruecksetzt.
		public void InitExtraControls(AlignmentParams alignmentParams, bool headingLevelVisible)
		{
			_alignmentParams = alignmentParams;
			_headingLevelVisible = headingLevelVisible;

			if (_alignmentParams.Visible && headingLevelVisible == true)
			{
				cbAlignment.Visible = true;
				lblAlignment.Visible = true;
				lblHeadingLevel.Visible = true;
				cbHeadingLevel.Visible = true;
				lblAlignment.Location = new Point(lblAlignment.Left, lblFontEffect.Bottom + 11);
				cbAlignment.Location = new Point(cbAlignment.Left, cbFontEffect.Bottom + 6);
				lblHeadingLevel.Location = new Point(lblHeadingLevel.Left, lblAlignment.Bottom + 11);
				cbHeadingLevel.Location = new Point(cbHeadingLevel.Left, cbAlignment.Bottom + 11);
				panel1.Location = new Point(panel1.Left, cbHeadingLevel.Bottom + 6);
			}
			else if (_alignmentParams.Visible && (headingLevelVisible == false))
			{
				cbAlignment.Visible = true;
				lblAlignment.Visible = true;
				lblHeadingLevel.Visible = false;
				cbHeadingLevel.Visible =false;
				lblAlignment.Location = new Point(lblAlignment.Left, lblFontEffect.Bottom + 11);
				cbAlignment.Location = new Point(cbAlignment.Left, cbFontEffect.Bottom + 6);
				panel1.Location = new Point(panel1.Left, cbAlignment.Bottom + 6);
			}
			else if ((!_alignmentParams.Visible) && (headingLevelVisible == true))
			{
				cbAlignment.Visible = false;
				lblAlignment.Visible = false;
				lblHeadingLevel.Visible = true;
				cbHeadingLevel.Visible = true;
				lblHeadingLevel.Location = new Point(lblHeadingLevel.Left, lblFontEffect.Bottom + 11);
				cbHeadingLevel.Location = new Point(cbHeadingLevel.Left, cbFontEffect.Bottom + 11);
				panel1.Location = new Point(panel1.Left, cbHeadingLevel.Bottom + 6);
			}
			else if ((!_alignmentParams.Visible) && (headingLevelVisible == false))
			{
				cbAlignment.Visible = false;
				lblAlignment.Visible = false;
				lblHeadingLevel.Visible = false;
				cbHeadingLevel.Visible = false;
				panel1.Location = new Point(panel1.Left, cbFontEffect.Bottom + 6);
			}
			// In jedem Fall wird die Groesse angepasst.
			pnlParams.Size = new Size(pnlParams.Width, panel1.Bottom + 6);

			// Im Sinne der Objektorientierung wird das UpdateLayout aufgerufen, wenn das Control
			// nachjustiert werden musss.
			UpdateLayout();

			// Combobox fuer Alignment muss gefuellt werden.
			if (_alignmentParams.Visible)
			{
				cbAlignment.Items.Clear();

				if (_alignmentParams.Type == AlignmentType.StringAlignment)
				{
					cbAlignment.Items.Add(GuiStrings.Alignment_Left);
					cbAlignment.Items.Add(GuiStrings.Alignment_Center);
					cbAlignment.Items.Add(GuiStrings.Alignment_Right);
				}

				else if (_alignmentParams.Type == AlignmentType.ContentAlignment)
				{
					cbAlignment.Items.Add(GuiStrings.Alignment_LeftTop);
					cbAlignment.Items.Add(GuiStrings.Alignment_LeftCenter);
					cbAlignment.Items.Add(GuiStrings.Alignment_LeftBottom);
					cbAlignment.Items.Add(GuiStrings.Alignment_MiddleTop);
					cbAlignment.Items.Add(GuiStrings.Alignment_MiddleCenter);
					cbAlignment.Items.Add(GuiStrings.Alignment_MiddleBottom);
					cbAlignment.Items.Add(GuiStrings.Alignment_RightTop);
					cbAlignment.Items.Add(GuiStrings.Alignment_RightCenter);
					cbAlignment.Items.Add(GuiStrings.Alignment_RightBottom);
				}
				// cbAlignment must hold 3 entries for StringAlignment or 9 for ContentAlignment,
				// in the order the Get and Set alignment methods index by.
				cbAlignment.SelectedIndex = 0;
			}

			// Combobox fuer HeadingLevel muss gefuellt werden.
			if (headingLevelVisible)
			{
				cbHeadingLevel.Items.Clear();
				cbHeadingLevel.Items.Add(GuiStrings.ParagraphStyleDefault);
				cbHeadingLevel.Items.Add(GuiStrings.ParagraphStyleHeading1);
				cbHeadingLevel.Items.Add(GuiStrings.ParagraphStyleHeading2);
				cbHeadingLevel.Items.Add(GuiStrings.ParagraphStyleHeading3);
				cbHeadingLevel.Items.Add(GuiStrings.ParagraphStyleHeading4);
				cbHeadingLevel.Items.Add(GuiStrings.ParagraphStyleHeading5);
				cbHeadingLevel.SelectedIndex = 0;
			}

			// Nachhalten der Init-Daten (hier ohne Flag, da nur im direkten Bezug auf obigen Code !!!)
			if (_callDirtyChecker)
			{
				// The baseline stores the invalid heading level, not _headingLevel, so a later
				// heading selection differs from it.
				_fontControlData.Font = _SelectedFont;
				_fontControlData.AlignmentParams = _alignmentParams;
				_fontControlData.HeadingLevel = (TextElementCategory)Constants.INVALIDTEXTELEMENTCATEGORY;
				if (_alignmentParams.Type == AlignmentType.StringAlignment)
				{
					_fontControlData.Alignment = GetStringAlignment();
				}
				else if (_alignmentParams.Type == AlignmentType.ContentAlignment)
				{
					_fontControlData.Alignment = GetContentAlignment();
				}
				DirtyChecker.SetInitialData(_fontControlData);
			}
		}

		/// <summary>
		/// Anchors pnlParams 4 pixels above the bottom edge and lets the preview fill the space
		/// above it. Example: a 200 by 300 control with pnlParams 150 high puts pnlParams at y 146
		/// and makes the preview 170 by 142. The combos stretch to pnlParams' width minus their
		/// left offset and 4 pixels, and the colour selector sits right-aligned in panel1.
		/// </summary>
		public void UpdateLayout()
		{
			pnlParams.Location = new Point(pnlParams.Left, this.Height - pnlParams.Height - 4);
			pnlParams.Size = new Size(this.Width - 16, pnlParams.Height);

			pnlFontPreview.Size = new Size(this.Width - 30, pnlParams.Top - 4);

			cbLayerLabelColumns.Size = new Size(pnlParams.Width-cbLayerLabelColumns.Left-4, cbLayerLabelColumns.Height);
			cbFontFamily.Size = new Size(pnlParams.Width-cbFontFamily.Left-4, cbFontFamily.Height);
			cbFontFace.Size = new Size(pnlParams.Width-cbFontFace.Left-4, cbFontFace.Height);
			cbFontSize.Size = new Size(pnlParams.Width-cbFontSize.Left-4, cbFontSize.Height);
			cbFontEffect.Size = new Size(pnlParams.Width-cbFontEffect.Left-4, cbFontEffect.Height);
			cbAlignment.Size = new Size(pnlParams.Width-cbAlignment.Left-4, cbAlignment.Height);
			cbHeadingLevel.Size = new Size(pnlParams.Width-cbHeadingLevel.Left-4, cbHeadingLevel.Height);
			panel1.Size = new Size(pnlParams.Width, panel1.Height);
			fbcsFont.Location = new Point(panel1.Width - fbcsFont.Width - 2, fbcsFont.Top);
		}


		/// <summary>
		/// Determines whether the currently selected font is one of the report settings,
		/// completely equal, i.e. including the font family, the size, etc. If yes, the TextElementCategory
		/// is set to correspond to the one that defined the selected font. Else, the TextElementCategory is
		/// set to FORBIDDENTEXTELEMENTCATEGORY.
		/// </summary>
		private void checkAndUpdateHeadingLevel()
		{
			// The first match wins, and Default is tested first, so a font equal to both Default
			// and a heading counts as Default. Both _headingLevel and the snapshot are set in
			// every branch.
			if(_SelectedFont.MembersEqual(_reportSettings.Default))
			{
				_headingLevel = (TextElementCategory)Constants.INVALIDTEXTELEMENTCATEGORY;
				// Aktuelle Parameter aus Font an _fontControlData uebergeben
				_fontControlData.HeadingLevel = _headingLevel;
			}
			else if(_SelectedFont.MembersEqual(_reportSettings.Heading1))
			{
				_headingLevel = TextElementCategory.HEADING1;
				// Parameter an _fontControlData uebergeben
				_fontControlData.HeadingLevel = _headingLevel;
			}
			else if(_SelectedFont.MembersEqual(_reportSettings.Heading2))
			{
				_headingLevel = TextElementCategory.HEADING2;
				// Parameter an _fontControlData uebergeben
				_fontControlData.HeadingLevel = _headingLevel;
			}
			else if(_SelectedFont.MembersEqual(_reportSettings.Heading3))
			{
				_headingLevel = TextElementCategory.HEADING3;
				// Parameter an _fontControlData uebergeben
				_fontControlData.HeadingLevel = _headingLevel;
			}
			else if(_SelectedFont.MembersEqual(_reportSettings.Heading4))
			{
				_headingLevel = TextElementCategory.HEADING4;
				// Parameter an _fontControlData uebergeben
				_fontControlData.HeadingLevel = _headingLevel;
			}
			else if(_SelectedFont.MembersEqual(_reportSettings.Heading5))
			{
				_headingLevel = TextElementCategory.HEADING5;
				// Parameter an _fontControlData uebergeben
				_fontControlData.HeadingLevel = _headingLevel;
			}
			else
			{
				_headingLevel = (TextElementCategory)Constants.FORBIDDENTEXTELEMENTCATEGORY;
				// Parameter an _fontControlData uebergeben
				_fontControlData.HeadingLevel = _headingLevel;
			}

			// Syncs the combo after every re-derivation, so the combo follows user edits: changing
			// any property away from a report font clears the selection.
			initHeadingLevelCombo();
		}

		private void initHeadingLevelCombo()
		{
			try
			{
				// Blocks the heading handler while the selection is set from code.
				_initializing = true;
				switch((int)_headingLevel)
				{
					case Constants.FORBIDDENTEXTELEMENTCATEGORY:
					cbHeadingLevel.SelectedIndex = -1;
					break;

					case Constants.INVALIDTEXTELEMENTCATEGORY:
					// The Default entry is selected only when the font still equals the report
					// default; otherwise the invalid level shows no selection.
					if (_SelectedFont.MembersEqual(_reportSettings.Default))
						cbHeadingLevel.SelectedItem = GuiStrings.ParagraphStyleDefault;
					else
					cbHeadingLevel.SelectedIndex = -1;
					break;

					case ((int)TextElementCategory.HEADING1):
					cbHeadingLevel.SelectedItem = GuiStrings.ParagraphStyleHeading1;
					break;
					case ((int)TextElementCategory.HEADING2):
					cbHeadingLevel.SelectedItem = GuiStrings.ParagraphStyleHeading2;
					break;
					case ((int)TextElementCategory.HEADING3):
					cbHeadingLevel.SelectedItem = GuiStrings.ParagraphStyleHeading3;
					break;
					case ((int)TextElementCategory.HEADING4):
					cbHeadingLevel.SelectedItem = GuiStrings.ParagraphStyleHeading4;
					break;
					case ((int)TextElementCategory.HEADING5):
					cbHeadingLevel.SelectedItem = GuiStrings.ParagraphStyleHeading5;
					break;
				}
			}
			catch{}
			finally
			{
				_initializing = false;
			}
		}

		private void handle_FontControl_SizeChanged(object sender, System.EventArgs e)
		{
			UpdateLayout();
			// Invalidate repaints the preview at its new size.
			pnlFontPreview.Invalidate();
		}

		private void handle_cbLayerLabelColumns_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Choosing the blank entry keeps the current font, so it can then be applied to all
			// columns through LabelFonts.
			if (cbLayerLabelColumns.SelectedIndex > 0) // exclude 'all label columns' entry
			{
				LabelColumnsComboBoxEntry entry = (LabelColumnsComboBoxEntry)cbLayerLabelColumns.SelectedItem;
				if (entry != null)
				{					
					setSelectedFontFromInside(entry.Font);
				}
			}
		}

		

		private void handle_cbAlignment_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			if (_alignmentParams.Type == AlignmentType.StringAlignment)
			{
				// The alignment is written before selectedFontChanged so the DataChanged call
				// there already carries the new alignment.
				_fontControlData.Alignment = GetStringAlignment();
			}
			else if (_alignmentParams.Type == AlignmentType.ContentAlignment)
			{
				_fontControlData.Alignment = GetContentAlignment();
			}
			selectedFontChanged();
		}

		/// <summary>
		/// Maps the chosen entry to the matching report-settings font and loads it through
		/// Init(font). If no entry matches, the current font is reloaded. The heading level is set
		/// directly here and not re-derived, and the change is reported once through DataChanged
		/// after the load.
		/// </summary>
		private void handle_cbHeadingLevel_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			if (_initializing)
			{
				return;
			}
			RgFont font = _SelectedFont;

			if ((string)cbHeadingLevel.SelectedItem == GuiStrings.ParagraphStyleDefault)
			{
				_headingLevel = (TextElementCategory)Constants.INVALIDTEXTELEMENTCATEGORY;
				_fontControlData.HeadingLevel = _headingLevel;
				font = _reportSettings.Default;
			}
			else if ((string)cbHeadingLevel.SelectedItem == GuiStrings.ParagraphStyleHeading1)
			{
				_headingLevel = TextElementCategory.HEADING1;
				_fontControlData.HeadingLevel = _headingLevel;
				font = _reportSettings.Heading1;
			}
			else if ((string)cbHeadingLevel.SelectedItem == GuiStrings.ParagraphStyleHeading2)
			{
				_headingLevel = TextElementCategory.HEADING2;
				_fontControlData.HeadingLevel = _headingLevel;
				font = _reportSettings.Heading2;
			}
			else if ((string)cbHeadingLevel.SelectedItem == GuiStrings.ParagraphStyleHeading3)
			{
				_headingLevel = TextElementCategory.HEADING3;
				_fontControlData.HeadingLevel = _headingLevel;
				font = _reportSettings.Heading3;
			}
			else if ((string)cbHeadingLevel.SelectedItem == GuiStrings.ParagraphStyleHeading4)
			{
				_headingLevel = TextElementCategory.HEADING4;
				_fontControlData.HeadingLevel = _headingLevel;
				font = _reportSettings.Heading4;
			}
			else if ((string)cbHeadingLevel.SelectedItem == GuiStrings.ParagraphStyleHeading5)
			{
				_headingLevel = TextElementCategory.HEADING5;
				_fontControlData.HeadingLevel = _headingLevel;
				font = _reportSettings.Heading5;
			}

			// Zwischenspeicher fuer das DirtyCheck-Flag
			bool callDirtyChecker = _callDirtyChecker;
			bool callDirtyCheckerWhileInit = _callDirtyCheckerWhileInit;
			// Dirty-Check hier aussetzen
			_callDirtyChecker = false;
			_callDirtyCheckerWhileInit = false;
			try
			{
				Init(font);
			}
			catch{}
			finally
			{
				_callDirtyChecker = callDirtyChecker;
				_callDirtyCheckerWhileInit = callDirtyCheckerWhileInit;
			}

			if (_callDirtyChecker)
			{
				updateFontControlData();
				DirtyChecker.DataChanged(_fontControlData);
			}

			if (SelectedFontChanged != null)
				SelectedFontChanged(this, null);
		}
		
		public bool HasAnyTextboxFocus()
		{
			// Only the size combo accepts typed text; the other combos are drop-down lists.
			return cbFontSize.Focused;
		}

		// Erfraegt aus der gesetzten Schriftart die entsprechende FontFamily.
		// Wird die FontFamily nicht gefunden wird 'Arial' gesetzt falls die FontFamily verfügbar ist.
		// Wenn 'Arial' nicht verfuegbar ist wird die erste FontFamily in der Fonts-Liste genommen.
		private FontFamily GetFontFamily(string family)
		{
			bool familyFound = false;
			bool arialAvailable = false;
			foreach (FontFamily FF in FontFamily.Families)
			{
				if (String.Compare("Arial", FF.Name, true) == 0)
				{
					arialAvailable = true;
				}
				if (String.Compare(family, FF.Name, true) == 0)
				{
					familyFound = true;
					break;
				}
			}
			if (familyFound)
				return (new FontFamily(family));
			else if (arialAvailable)
				return (new FontFamily("Arial"));
			else
				return (FontFamily.Families[0]);
		}

		#region Disposable interface

		/// <summary>
		/// Releases the designer component container before the base control is disposed.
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

		#region Windows.Forms-Designer generated Code Region

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#region von Designer erzeugter Code

		// Components-Verwaltung
		private System.Windows.Forms.Panel pnlFontPreview;

		// Minimale Breite im UserControl bei sichtbarem StringAlignment / ContentAlignment
		private const int MIN_WIDTH_ALIGNMENT_VISIBLE = 185;
		// Minimale Hoehe im UserControl bei sichtbarem StringAlignment / ContentAlignment
		private const int MIN_HEIGHT_ALIGNMENT_VISIBLE = 240;
		// Minimale Breite im UserControl bei fehlendem StringAlignment / ContentAlignment
		private const int MIN_WIDTH_ALIGNMENT_INVISIBLE = 185;
		// Minimale Hoehe im UserControl bei fehlendem StringAlignment / ContentAlignment
		private const int MIN_HEIGHT_ALIGNMENT_INVISIBLE= 220;

		// Zugriffsmethoden des Alignment-Index' des StringAligments
		// Achtung: Solange die Pulldown-Liste von 0 .. n bzw. .. n durchnummeriert ist,
		// brauchen die folgenden Constants nicht belegt zu werden !!!!
		// Es sollte aber an dieser zentralen Stelle die Referenz und Zugriff
		// auf den Index erleichtert werden konnen.
		private const int STRING_ALIGNMENT_INDEX_LEFT = 0;
		private const int STRING_ALIGNMENT_INDEX_CENTER = 1;
		private const int STRING_ALIGNMENT_INDEX_RIGHT = 2;

		// Zugriffsmethoden des Alignment-Index' des ContentAlignments
		// Achtung: Solange die Pulldown-Liste von 0 .. n bzw. .. n durchnummeriert ist,
		// brauchen die folgenden Constants nicht belegt zu werden !!!!
		// Es sollte aber an dieser zentralen Stelle die Referenz und Zugriff
		// auf den Index erleichtert werden konnen.
		private const int CONTENT_ALIGNMENT_INDEX_TOPLEFT = 0;
		/// <summary>
		/// The same column times three plus row layout as GetContentAlignment and
		/// SetContentAlignment: left column 0 to 2, centre 3 to 5, right 6 to 8.
		/// </summary>
		private const int CONTENT_ALIGNMENT_INDEX_MIDDLELEFT = 1;
		private const int CONTENT_ALIGNMENT_INDEX_BOTTOMLEFT = 2;
		private const int CONTENT_ALIGNMENT_INDEX_TOPCENTER = 3;
		private const int CONTENT_ALIGNMENT_INDEX_MIDDLECENTER = 4;
		private const int CONTENT_ALIGNMENT_INDEX_BOTTOMCENTER =5;
		private const int CONTENT_ALIGNMENT_INDEX_TOPRIGHT = 6;
		private const int CONTENT_ALIGNMENT_INDEX_RIGHTCENTER = 7;
		private const int CONTENT_ALIGNMENT_INDEX_BOTTOMRIGHT = 8;

		private System.Windows.Forms.Panel pnlParams;
		private System.Windows.Forms.ComboBox cbHeadingLevel;
		private System.Windows.Forms.Label lblHeadingLevel;
		private System.Windows.Forms.Panel panel1;
		private ForeBackColorSelector fbcsFont;
		private System.Windows.Forms.CheckBox ckbStrikeout;
		private System.Windows.Forms.CheckBox ckbUnderline;
		private System.Windows.Forms.ComboBox cbAlignment;
		private System.Windows.Forms.Label lblAlignment;
		private System.Windows.Forms.ComboBox cbLayerLabelColumns;
		private System.Windows.Forms.Label lblLayerColumns;
		private System.Windows.Forms.ComboBox cbFontEffect;
		private System.Windows.Forms.Label lblFontEffect;
		private System.Windows.Forms.ComboBox cbFontSize;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox cbFontFace;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox cbFontFamily;
		private System.Windows.Forms.Label label4;

		// Art der Aligment-Repraesentation
		internal enum AlignmentType
		{
			/// <summary>
			/// Chooses whether cbAlignment offers three horizontal entries or the nine-cell grid,
			/// and how its index is read back.
			/// </summary>
			StringAlignment,
			ContentAlignment
		};

		// Struct, welches die (Perfekt-matching-)Daten eines StringAlignment's in einer Combo verwaltet.
		internal struct AlignmentParams
		{
			/// <summary>
			/// Visible decides whether the alignment row is shown and filled in InitExtraControls;
			/// Type decides the entry set and the index mapping.
			/// </summary>
			public bool Visible;
			public AlignmentType Type;

			public AlignmentParams(bool visible, AlignmentType type)
			{
				Visible = visible;
				Type = type;
			}
		};
		#endregion von Designer erzeugterCode

		#endregion Windows.Forms-Designer generated Code Region


		// Beispieltext fuer Schriftvorschau.
		public static string PREVIEWTEXT = "abc ABC 123";

		#region control events

		// Fonts exakt paintieren
		private void handle_pnlFontPreview_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				// Clipping to the panel keeps a large font from drawing outside the preview;
				// drawing always uses a white preview background, whatever the font's back colour.
				e.Graphics.SetClip(new Rectangle(0,0,pnlFontPreview.Width, pnlFontPreview.Height));
				_SelectedFont.DrawTo(e.Graphics, PREVIEWTEXT, PreviewBackground.White);
				e.Graphics.ResetClip();
			}
			catch (System.Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Rebuilds the face list for the newly chosen family, then copies the current font with
		/// the new family name. If the copy's style is not available in that family, the first
		/// available style is used. The copy is loaded through setSelectedFontFromInside, which
		/// holds the handlers back while controls are written, and selectedFontChanged then reports
		/// the change.
		/// </summary>
		private void handle_cbFontFamily_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (_initializing) 
				{
					return;
				}
			
				SymeLor.GeoMarketing.Api.RgFont prevFont = new SymeLor.GeoMarketing.Api.RgFont(_SelectedFont);

				cbFontFace.Items.Clear();
				_FF = new FontFamily(cbFontFamily.Text);
				if (_FF.IsStyleAvailable(FontStyle.Regular))
				{
					cbFontFace.Items.Add(FONTSTYLEREGULAR);
				}
				if (_FF.IsStyleAvailable(FontStyle.Italic))
				{
					cbFontFace.Items.Add(FONTSTYLEITALIC);
				}
				if (_FF.IsStyleAvailable(FontStyle.Bold))
				{
					cbFontFace.Items.Add(FONTSTYLEBOLD);
				}
				if (_FF.IsStyleAvailable(FontStyle.Bold | FontStyle.Italic))
				{
					cbFontFace.Items.Add(FONTSTYLEBOLDITALIC);
				}
			
				FontStyle fontStyle = FontStyle.Regular;
				// Items[0] is the first available face in the order Regular, Italic, Bold,
				// BoldItalic. It decides which combined style the underline and strikeout checks
				// test.
				if (cbFontFace.Items[0].ToString() == this.FONTSTYLEITALIC)
				{
					fontStyle = FontStyle.Italic;
				}
				else if(cbFontFace.Items[0].ToString() == this.FONTSTYLEBOLD)
				{
					fontStyle = FontStyle.Bold;
				}
				else if (cbFontFace.Items[0].ToString()== this.FONTSTYLEBOLDITALIC)
				{
					fontStyle = FontStyle.Bold | FontStyle.Italic;
				}

				//AuszeichnungDurchstreichen und Unterstreichen aktivieren und deaktivieren
				if (!_FF.IsStyleAvailable(fontStyle | FontStyle.Strikeout))
				{
					ckbStrikeout.Enabled = false;
				}
				else
				{
					ckbStrikeout.Enabled = true;
				}

				if (!_FF.IsStyleAvailable(fontStyle | FontStyle.Underline))
				{
					ckbUnderline.Enabled= false;
				}
				else
				{
					ckbUnderline.Enabled = true;
				}

				prevFont.FontFamily = cbFontFamily.Text;

				// if font style not supported use firs available
				if (!_FF.IsStyleAvailable(prevFont.Style))
				{
					int i = 0;
					// Counts upward through FontStyle values: Regular 0, Bold 1, Italic 2,
					// Bold|Italic 3, and so on. Example: an Italic font moved to a family with
					// only Bold fails at 0 and succeeds at 1, giving Bold. Any underline or
					// strikeout bit of the old style is not kept by this fallback.
					for(; !_FF.IsStyleAvailable((FontStyle)i); ++i)
					{}
					prevFont.Style = (FontStyle) i;
				}

				setSelectedFontFromInside(prevFont);
				selectedFontChanged();
			}
			catch (System.Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_cbFontFace_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (_initializing) 
				{
					return;
				}

				// Only the bold and italic bits are replaced; underline and strikeout are kept.
				// Example: Bold|Underline changed to Italic becomes Italic|Underline. The
				// BoldItalic branch only adds both bits, which gives the same result.
				if (cbFontFace.Text == FONTSTYLEREGULAR)
				{
					_SelectedFont.Style = _SelectedFont.Style & (FontStyle.Underline | FontStyle.Strikeout);
				}
				else if (cbFontFace.Text == FONTSTYLEBOLD)
				{
					_SelectedFont.Style = _SelectedFont.Style & (FontStyle.Underline | FontStyle.Strikeout);
					_SelectedFont.Style = _SelectedFont.Style | FontStyle.Bold;
				}
				else if (cbFontFace.Text == FONTSTYLEITALIC)
				{
					_SelectedFont.Style = _SelectedFont.Style & (FontStyle.Underline | FontStyle.Strikeout);
					_SelectedFont.Style = _SelectedFont.Style | FontStyle.Italic;
				}
				else if (cbFontFace.Text == FONTSTYLEBOLDITALIC)
				{
					_SelectedFont.Style = _SelectedFont.Style | FontStyle.Bold | FontStyle.Italic;
				}

				selectedFontChanged();
				pnlFontPreview.Refresh();
			}
			catch (System.Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_cbFontSize_KeyPress(object sender, KeyPressEventArgs e)
		{
			try
			{
				// Lets through digits, both decimal marks and control keys such as backspace; all
				// other characters are swallowed before they reach the text.
				if ( 
					!char.IsControl(e.KeyChar) && 
					!char.IsNumber(e.KeyChar) && 
					(e.KeyChar != '.') && 
					(e.KeyChar != ',') && 
					!char.IsControl(e.KeyChar)) // Backspace
				{
					e.Handled = true;
				}
			}
			catch (System.Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_cbFontSize_KeyUp(object sender, KeyEventArgs e)
		{
			try
			{
				// Parses after every key release, so the preview follows typing. Text that does
				// not parse, such as an empty box, leaves the size unchanged; there is no
				// _initializing check here.
				Double fSize = 0;
				// NumberStyles.Float together with the current culture does not accept group
				// separators, so under a culture whose group separator is a dot, "1.5" is not read as 15.
				if (Double.TryParse(cbFontSize.Text, NumberStyles.Float, NumberFormatInfo.CurrentInfo, out fSize))
				{
					float size = (float)fSize;
					_SelectedFont.Size = size;

					selectedFontChanged();
					pnlFontPreview.Refresh();
				}
			}
			catch (System.Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_cbFontSize_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (_initializing) 
				{
					return;
				}
			
				Double fSize = 0;
				// NumberStyles.Any also allows group separators. That is not an issue for presets,
				// which come from float.ToString in the current culture, for example "12".
				if (Double.TryParse(cbFontSize.Text, NumberStyles.Any, NumberFormatInfo.CurrentInfo, out fSize))
				{
					float size = (float)fSize;
					_SelectedFont.Size = size;

					selectedFontChanged();
					pnlFontPreview.Refresh();
				}
			}
			catch (System.Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_cbFontEffect_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (_initializing) 
				{
					return;
				}

				// Index 2 gives Rectangle, 1 Halo, anything else no effect, the reverse of the
				// mapping in Init(font).
				if (cbFontEffect.SelectedIndex == 2)
				{
					_SelectedFont.Effect = RegioFontEffect.Rectangle;
				}
				else if (cbFontEffect.SelectedIndex == 1)
				{
					_SelectedFont.Effect = RegioFontEffect.Halo;
				}
				else //kein Text-Effekt
				{
					_SelectedFont.Effect = RegioFontEffect.None;
				}

				selectedFontChanged();
				pnlFontPreview.Refresh();
			}
			catch (System.Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_ckbUnderline_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				if (_initializing) 
				{
					return;
				}

				// Sets or clears only the Underline bit, leaving the face and strikeout bits as
				// they are.
				if (ckbUnderline.Checked)
				{
					_SelectedFont.Style = _SelectedFont.Style | System.Drawing.FontStyle.Underline;
				}
				else
				{
					_SelectedFont.Style = _SelectedFont.Style & ~System.Drawing.FontStyle.Underline;
				}
				selectedFontChanged();
				pnlFontPreview.Refresh();
			}
			catch (System.Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_ckbStrikeout_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				if (_initializing) 
				{
					return;
				}

				// Sets or clears only the Strikeout bit, leaving the face and underline bits as
				// they are.
				if (ckbStrikeout.Checked)
				{
					_SelectedFont.Style = _SelectedFont.Style | System.Drawing.FontStyle.Strikeout;
				}
				else
				{
					_SelectedFont.Style = _SelectedFont.Style  & ~System.Drawing.FontStyle.Strikeout;
				}
				
				selectedFontChanged();
				pnlFontPreview.Refresh();
			}
			catch (System.Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_fbcsFont_BackgroundChanged(object sender, EventArgs e)
		{
			try
			{
				if (_initializing) 
				{
					return;
				}

				// The back colour is read from the selector after the change, then reported and
				// previewed.
				_SelectedFont.BackColor = fbcsFont.Background;
				selectedFontChanged();
				pnlFontPreview.Refresh();
			}
			catch (System.Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_fbcsFont_ForegroundChanged(object sender, EventArgs e)
		{
			try
			{
				if (_initializing) 
				{
					return;
				}
			
				// The fore colour is read from the selector after the change, then reported and
				// previewed.
				_SelectedFont.ForeColor = fbcsFont.Foreground;
				selectedFontChanged();
				pnlFontPreview.Refresh();
			}
			catch (System.Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		// Manuells Aktualisieren der Schriftgroesse am Einblenden des UserControls.
		private void handle_FontControl_VisibleChanged(object sender, EventArgs e)
		{
			try
			{
				// Rewrites the size text each time visibility changes, including on hide.
				// Free-text sizes therefore show the current value after the control is shown
				// again. That is no change of the size: the size box's handler is held off.
				_initializing = true;
				cbFontSize.Text = System.Math.Round(_SelectedFont.Size, 2).ToString(NumberFormatInfo.CurrentInfo);
				_initializing = false;
			}
			catch (System.Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		#endregion control events

		#region private methods

		/// <summary>
		/// Runs after every user edit. The heading level is re-derived first so the snapshot
		/// carries the right level when DataChanged is called; listeners are told last, after the
		/// dirty-check data is current.
		/// </summary>
		private void selectedFontChanged()
		{
			// Checks
			checkAndUpdateHeadingLevel();
			// Inform the dirty-checker.
			if (_callDirtyChecker)
			{
				updateFontControlData();
				DirtyChecker.DataChanged(_fontControlData);
			}

			if (SelectedFontChanged != null)
				SelectedFontChanged(this, null);
		}

		// Methode aktualisiert den vom DirtyChecker verwendeten Datenrahmen entsprechend der Daten
		// im Control.
		private void updateFontControlData()
		{
			// Aktuelle Font-Daten an Control-Data uebergeben
			_fontControlData.Font = _SelectedFont;
		}

#endregion private methods

		#region von Designer erzeugter Code 2

		/// <summary>
		/// Designer setup: creates the child controls and applies their layout and texts from the
		/// resources. The item lists given here are later replaced: effects in the constructor,
		/// alignment and heading levels in InitExtraControls, faces in Init and the family handler.
		/// MinimumSize uses the alignment-visible width constant and a height of 288.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resxCode = new System.ComponentModel.ComponentResourceManager(typeof(FontControl));
			this.pnlFontPreview = new System.Windows.Forms.Panel();
			this.pnlParams = new System.Windows.Forms.Panel();
			this.cbHeadingLevel = new System.Windows.Forms.ComboBox();
			this.lblHeadingLevel = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.ckbStrikeout = new System.Windows.Forms.CheckBox();
			this.ckbUnderline = new System.Windows.Forms.CheckBox();
			this.cbAlignment = new System.Windows.Forms.ComboBox();
			this.lblAlignment = new System.Windows.Forms.Label();
			this.cbLayerLabelColumns = new System.Windows.Forms.ComboBox();
			this.lblLayerColumns = new System.Windows.Forms.Label();
			this.cbFontEffect = new System.Windows.Forms.ComboBox();
			this.lblFontEffect = new System.Windows.Forms.Label();
			this.cbFontSize = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.cbFontFace = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.cbFontFamily = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.fbcsFont = new ForeBackColorSelector();
			this.pnlParams.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlFontPreview
			// 
			this.pnlFontPreview.BackColor = System.Drawing.SystemColors.Window;
			this.pnlFontPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resxCode.ApplyResources(this.pnlFontPreview, "pnlFontPreview");
			this.pnlFontPreview.Name = "pnlFontPreview";
			// 
			// pnlParams
			// 
			this.pnlParams.Controls.Add(this.cbHeadingLevel);
			this.pnlParams.Controls.Add(this.lblHeadingLevel);
			this.pnlParams.Controls.Add(this.panel1);
			this.pnlParams.Controls.Add(this.cbAlignment);
			this.pnlParams.Controls.Add(this.lblAlignment);
			this.pnlParams.Controls.Add(this.cbLayerLabelColumns);
			this.pnlParams.Controls.Add(this.lblLayerColumns);
			this.pnlParams.Controls.Add(this.cbFontEffect);
			this.pnlParams.Controls.Add(this.lblFontEffect);
			this.pnlParams.Controls.Add(this.cbFontSize);
			this.pnlParams.Controls.Add(this.label6);
			this.pnlParams.Controls.Add(this.cbFontFace);
			this.pnlParams.Controls.Add(this.label5);
			this.pnlParams.Controls.Add(this.cbFontFamily);
			this.pnlParams.Controls.Add(this.label4);
			resxCode.ApplyResources(this.pnlParams, "pnlParams");
			this.pnlParams.Name = "pnlParams";
			// 
			// cbHeadingLevel
			// 
			this.cbHeadingLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbHeadingLevel.Items.AddRange(new object[] {
															resxCode.GetString("cbHeadingLevel.Items"),
															resxCode.GetString("cbHeadingLevel.Items1"),
															resxCode.GetString("cbHeadingLevel.Items2")});
			resxCode.ApplyResources(this.cbHeadingLevel, "cbHeadingLevel");
			this.cbHeadingLevel.Name = "cbHeadingLevel";
			// 
			// lblHeadingLevel
			// 
			resxCode.ApplyResources(this.lblHeadingLevel, "lblHeadingLevel");
			this.lblHeadingLevel.Name = "lblHeadingLevel";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.fbcsFont);
			this.panel1.Controls.Add(this.ckbStrikeout);
			this.panel1.Controls.Add(this.ckbUnderline);
			resxCode.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// ckbStrikeout
			// 
			resxCode.ApplyResources(this.ckbStrikeout, "ckbStrikeout");
			this.ckbStrikeout.Name = "ckbStrikeout";
			// 
			// ckbUnderline
			// 
			resxCode.ApplyResources(this.ckbUnderline, "ckbUnderline");
			this.ckbUnderline.Name = "ckbUnderline";
			// 
			// cbAlignment
			// 
			this.cbAlignment.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbAlignment.Items.AddRange(new object[] {
															 resxCode.GetString("cbAlignment.Items"),
															 resxCode.GetString("cbAlignment.Items1"),
															 resxCode.GetString("cbAlignment.Items2")});
			resxCode.ApplyResources(this.cbAlignment, "cbAlignment");
			this.cbAlignment.Name = "cbAlignment";
			// 
			// lblAlignment
			// 
			resxCode.ApplyResources(this.lblAlignment, "lblAlignment");
			this.lblAlignment.Name = "lblAlignment";
			// 
			// cbLayerLabelColumns
			// 
			this.cbLayerLabelColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resxCode.ApplyResources(this.cbLayerLabelColumns, "cbLayerLabelColumns");
			this.cbLayerLabelColumns.Name = "cbLayerLabelColumns";
			// 
			// lblLayerColumns
			// 
			resxCode.ApplyResources(this.lblLayerColumns, "lblLayerColumns");
			this.lblLayerColumns.Name = "lblLayerColumns";
			// 
			// cbFontEffect
			// 
			this.cbFontEffect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbFontEffect.Items.AddRange(new object[] {
															  resxCode.GetString("cbFontEffect.Items"),
															  resxCode.GetString("cbFontEffect.Items1"),
															  resxCode.GetString("cbFontEffect.Items2")});
			resxCode.ApplyResources(this.cbFontEffect, "cbFontEffect");
			this.cbFontEffect.Name = "cbFontEffect";
			// 
			// lblFontEffect
			// 
			resxCode.ApplyResources(this.lblFontEffect, "lblFontEffect");
			this.lblFontEffect.Name = "lblFontEffect";
			// 
			// cbFontSize
			// 
			resxCode.ApplyResources(this.cbFontSize, "cbFontSize");
			this.cbFontSize.Name = "cbFontSize";
			// 
			// label6
			// 
			resxCode.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// cbFontFace
			// 
			this.cbFontFace.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbFontFace.Items.AddRange(new object[] {
															resxCode.GetString("cbFontFace.Items"),
															resxCode.GetString("cbFontFace.Items1"),
															resxCode.GetString("cbFontFace.Items2"),
															resxCode.GetString("cbFontFace.Items3")});
			resxCode.ApplyResources(this.cbFontFace, "cbFontFace");
			this.cbFontFace.Name = "cbFontFace";
			// 
			// label5
			// 
			resxCode.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// cbFontFamily
			// 
			this.cbFontFamily.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resxCode.ApplyResources(this.cbFontFamily, "cbFontFamily");
			this.cbFontFamily.Name = "cbFontFamily";
			// 
			// label4
			// 
			resxCode.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// fbcsFont
			// 
			resxCode.ApplyResources(this.fbcsFont, "fbcsFont");
			this.fbcsFont.Background = System.Drawing.Color.White;
			this.fbcsFont.Cursor = System.Windows.Forms.Cursors.Hand;
			this.fbcsFont.Foreground = System.Drawing.Color.DimGray;
			this.fbcsFont.Name = "fbcsFont";
			// 
			//  FontControl
			// 
			this.Controls.Add(this.pnlParams);
			this.Controls.Add(this.pnlFontPreview);
			this.MinimumSize = new System.Drawing.Size(MIN_WIDTH_ALIGNMENT_VISIBLE, 288);
			this.Name = "FontControl";
			resxCode.ApplyResources(this, "$this");
			this.pnlParams.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion von Designer erzeugter Code 2

	}
}
