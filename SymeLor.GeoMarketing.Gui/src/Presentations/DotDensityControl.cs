/*
 * Edits a dot-density description for one map layer. Init reads the layer's current description,
 * lists only the numeric columns and falls back to the first of them when the stored column is
 * missing or not numeric. showDescription writes the description into the controls, and the change
 * handlers write edits back and report them to DirtyChecker. The _initializing flag mutes those
 * handlers while the code itself sets control values, so only user edits count as changes. Init
 * must run before the other members, because they read _mapLayer.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
	/// <summary>
	/// Data page of the Dot density presentation: a numeric column, the units one dot stands for,
	/// the size and colour of the dots and whether the object outlines are drawn.
	/// </summary>
	internal class DotDensityControl : System.Windows.Forms.UserControl
	{
		private const string NullColumnKey = "-2147483648";

		/// <summary>
		/// Fired when the column changed, so that the legend can be shown anew.
		/// </summary>
		public event EventHandler LegendChanged;

		private System.Windows.Forms.Label lblColumn;
		private System.Windows.Forms.ComboBox cbColumns;
		private System.Windows.Forms.Label lblUnitsPerDot;
		private System.Windows.Forms.NumericUpDown nudUnitsPerDot;
		private System.Windows.Forms.Label lblDotSize;
		private System.Windows.Forms.NumericUpDown nudDotSize;
		private System.Windows.Forms.Button btnDotColor;
		private System.Windows.Forms.CheckBox chkDrawObjectOutlines;

		private MapLayer _mapLayer;
		private PresentationToolbar _toolbar;
		private DotDensityPresentationDescription _presentationDescription = DotDensityPresentationDescription.CreateDefault();
		/// <summary>
		/// Keys appear in the same order as the cbColumns items, so a combo index maps to a key by
		/// position.
		/// </summary>
		private ArrayList _columnKeys = new ArrayList();
		/// <summary>
		/// True until init finishes. While it is set, the handlers and the
		/// DotDensityPresentationDescription setter leave the description and the controls alone.
		/// </summary>
		private bool _initializing = true;
		private string _initializationErrorMessage = "";

		public DotDensityControl()
		{
			InitializeComponent();

			// Without a GuiManager instance, the toolbar buttons keep their default visibility.
			if (GuiManager.Instance != null)
			{
				_toolbar.ButtonVisible_RangeCount = false;
				_toolbar.ButtonVisible_RangeBounds = false;
				_toolbar.ButtonVisible_Distribution = false;
				_toolbar.ButtonVisible_LoadSaveRanges = false;
				_toolbar.ButtonVisible_LegendSettings = true;
			}

			cbColumns.SelectedIndexChanged += new EventHandler(handle_cbColumns_SelectedIndexChanged);
			nudUnitsPerDot.ValueChanged += new EventHandler(handle_value_Changed);
			nudDotSize.ValueChanged += new EventHandler(handle_value_Changed);
			chkDrawObjectOutlines.CheckedChanged += new EventHandler(handle_value_Changed);
			btnDotColor.Click += new EventHandler(handle_btnDotColor_Click);
		}

		#region properties

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public MapLayer MapLayer
		{
			get { return _mapLayer; }
			set { _mapLayer = value; }
		}

		public string InitializationErrorMessage
		{
			get { return _initializationErrorMessage; }
		}

		public PresentationToolbar Toolbar
		{
			get { return _toolbar; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public DotDensityPresentationDescription DotDensityPresentationDescription
		{
			get { return _presentationDescription; }
			set
			{
				_presentationDescription = value;
				// Before init this only stores the value, and init then replaces it with the
				// layer's own description.
				if (_mapLayer != null && !_initializing)
					showDescription();
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public DotDensityPresentationDescription PresentationDescription
		{
			get { return _presentationDescription; }
		}

		#endregion

		#region initialization

		public bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			_mapLayer = mapLayer;
			return init(showErrorMessage);
		}

		/// <summary>
		/// Reads the presentation of the map layer; a layer without a numeric column cannot get one.
		/// </summary>
		public bool init(bool showErrorMessage)
		{
			// The checker stays off while reading, so nothing is reported until the loaded
			// description is set as the baseline below.
			DirtyChecker.IsActive = false;
			_initializing = true;
			_initializationErrorMessage = "";

			_presentationDescription = _mapLayer.Presentations.DotDensity.GetDescription();
			initColumns();

			if (!_mapLayer.Layer.Columns.Exist(_presentationDescription.ColumnKey)
				|| !_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].IsNumeric)
			{
				// Init fails only when the layer has no numeric column at all.
				if (_columnKeys.Count == 0)
				{
					_initializationErrorMessage = GuiManager.StringTable.Get("NoNumericColumnFound", _mapLayer.Layer.Name);
					if (showErrorMessage)
						MessageBox.Show(this, _initializationErrorMessage, GuiManager.StringTable.Get("NoNumericColumnFoundHeader"));
					_initializing = false;
					return false;
				}
				// Otherwise the first numeric column, in layer order, is taken.
				setColumn((string)_columnKeys[0]);
			}

			showDescription();
			_initializing = false;

			DirtyChecker.IsActive = true;
			DirtyChecker.SetInitialData(_mapLayer, _presentationDescription);
			return true;
		}

		private void initColumns()
		{
			_columnKeys.Clear();
			cbColumns.Items.Clear();
			for (int i = 0; i < _mapLayer.Layer.Columns.Count; ++i)
			{
				if (_mapLayer.Layer.Columns[i].IsNumeric)
				{
					_columnKeys.Add(_mapLayer.Layer.Columns[i].Key);
					cbColumns.Items.Add(_mapLayer.Layer.Columns[i].ToString());
				}
			}
		}

		/// <summary>
		/// Takes a stored description of the column, else one dot for a twentieth of the greatest value.
		/// </summary>
		private void setColumn(string columnKey)
		{
			// A stored description is reused only when it belongs to this column. Otherwise the
			// current description gets the new key and a derived UnitsPerDot of Maximum/20,
			// rounded, but at least 1. Example: a maximum of 1234 gives 61.7, which becomes 62. A
			// maximum of 10 gives 0.5, which rounds to even 0 and is raised to 1.
			DotDensityPresentationDescription stored = DialogManager.Instance.GetDotDensityPresentationDescription(_mapLayer.Layer.Key, columnKey);
			if (stored.ColumnKey == columnKey)
			{
				_presentationDescription = stored;
				return;
			}
			_presentationDescription.ColumnKey = columnKey;
			_presentationDescription.UnitsPerDot = (float)Math.Max(1m, Math.Round(_mapLayer.Layer.Columns[columnKey].Maximum / 20m));
		}

		private void showDescription()
		{
			// The flag is saved and restored so this works inside init and from a handler, and
			// setting SelectedIndex does not re-enter setColumn. An unknown ColumnKey gives -1,
			// which clears the selection.
			bool initializing = _initializing;
			_initializing = true;
			cbColumns.SelectedIndex = _columnKeys.IndexOf(_presentationDescription.ColumnKey);
			nudUnitsPerDot.Value = clamp(nudUnitsPerDot, (decimal)_presentationDescription.UnitsPerDot);
			nudDotSize.Value = clamp(nudDotSize, (decimal)_presentationDescription.DotSize);
			btnDotColor.BackColor = _presentationDescription.DotColor;
			chkDrawObjectOutlines.Checked = _presentationDescription.DrawObjectOutlines;
			_initializing = initializing;
		}

		/// <summary>
		/// Setting a NumericUpDown Value outside Minimum..Maximum throws, so out-of-range values
		/// are pulled to the nearest bound. Example: a UnitsPerDot of 0 becomes 0.01.
		/// </summary>
		private static decimal clamp(NumericUpDown nud, decimal value)
		{
			return Math.Max(nud.Minimum, Math.Min(nud.Maximum, value));
		}

		#endregion

		#region updates

		/// <summary>
		/// A number typed into a field counts only when the field is left; this takes it over at once.
		/// </summary>
		public void WorkAroundNumericUpDownEventBug()
		{
			// Copies both numbers straight from the fields, without touching DrawObjectOutlines or
			// the dirty state.
			_presentationDescription.UnitsPerDot = (float)nudUnitsPerDot.Value;
			_presentationDescription.DotSize = (float)nudDotSize.Value;
		}

		public void UpdateDirtyState()
		{
			DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
		}

		public bool HasAnyTextboxFocus()
		{
			return nudUnitsPerDot.Focused || nudDotSize.Focused;
		}

		public bool UpdateAfterColumnsChanged(Layer layer)
		{
			// Changes to other layers keep this control valid. A lost or no longer numeric column
			// triggers a full init, whose result decides validity. Otherwise the list is rebuilt
			// and the selection restored with the handlers muted.
			if (!_mapLayer.Layer.Equals(layer))
				return true;

			if (!_mapLayer.Layer.Columns.Exist(_presentationDescription.ColumnKey) ||
				!_mapLayer.Layer.Columns[_presentationDescription.ColumnKey].IsNumeric)
				return init(false);

			_initializing = true;
			initColumns();
			cbColumns.SelectedIndex = _columnKeys.IndexOf(_presentationDescription.ColumnKey);
			_initializing = false;
			return true;
		}

		private void descriptionChanged()
		{
			// Nothing is reported while init has the checker switched off.
			if (DirtyChecker.IsActive)
				UpdateDirtyState();
		}

		#endregion

		#region event handling

		private void handle_cbColumns_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_initializing || cbColumns.SelectedIndex < 0)
				return;
			try
			{
				// A column change can replace the whole description, so all controls are refreshed
				// and the legend is notified before the dirty state.
				setColumn((string)_columnKeys[cbColumns.SelectedIndex]);
				showDescription();
				if (LegendChanged != null)
					LegendChanged(this, EventArgs.Empty);
				descriptionChanged();
			}
			catch (Exception ex) { GuiTools.HandleUnexpectedException(this, ex); }
		}

		private void handle_value_Changed(object sender, EventArgs e)
		{
			if (_initializing)
				return;
			// One handler serves all three controls, so every change rereads all three values.
			_presentationDescription.UnitsPerDot = (float)nudUnitsPerDot.Value;
			_presentationDescription.DotSize = (float)nudDotSize.Value;
			_presentationDescription.DrawObjectOutlines = chkDrawObjectOutlines.Checked;
			descriptionChanged();
		}

		private void handle_btnDotColor_Click(object sender, EventArgs e)
		{
			using (ColorDialog dialog = new ColorDialog())
			{
				dialog.Color = _presentationDescription.DotColor;
				// Cancelling the dialog leaves the description, the button colour and the dirty
				// state unchanged.
				if (dialog.ShowDialog(this) != DialogResult.OK)
					return;
				_presentationDescription.DotColor = dialog.Color;
				btnDotColor.BackColor = dialog.Color;
				descriptionChanged();
			}
		}

		#endregion

		#region designer code

		/// <summary>
		/// The NumericUpDown limits set here are the bounds that clamp enforces: units per dot from
		/// 0.01 to 1,000,000,000 with two decimals, and dot size from 0.1 to 100 with one decimal.
		/// The toolbar is docked at the bottom.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblColumn = new System.Windows.Forms.Label();
			this.cbColumns = new System.Windows.Forms.ComboBox();
			this.lblUnitsPerDot = new System.Windows.Forms.Label();
			this.nudUnitsPerDot = new System.Windows.Forms.NumericUpDown();
			this.lblDotSize = new System.Windows.Forms.Label();
			this.nudDotSize = new System.Windows.Forms.NumericUpDown();
			this.btnDotColor = new System.Windows.Forms.Button();
			this.chkDrawObjectOutlines = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.nudUnitsPerDot)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudDotSize)).BeginInit();
			this.SuspendLayout();
			this.Size = new System.Drawing.Size(241, 244);
			this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
			this._toolbar.Dock = DockStyle.Bottom;
			this._toolbar.Size = new System.Drawing.Size(241, 28);
			this._toolbar.Name = "_toolbar";
			this.Controls.Add(this._toolbar);
			this.lblColumn.Location = new System.Drawing.Point(4, 8);
			this.lblColumn.Size = new System.Drawing.Size(80, 16);
			this.lblColumn.Text = "Column:";
			this.cbColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbColumns.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.cbColumns.Location = new System.Drawing.Point(88, 4);
			this.cbColumns.Size = new System.Drawing.Size(148, 21);
			this.cbColumns.Name = "cbColumns";
			this.lblUnitsPerDot.Location = new System.Drawing.Point(4, 36);
			this.lblUnitsPerDot.Size = new System.Drawing.Size(80, 16);
			this.lblUnitsPerDot.Text = "Units per dot:";
			this.nudUnitsPerDot.DecimalPlaces = 2;
			this.nudUnitsPerDot.Minimum = 0.01m;
			this.nudUnitsPerDot.Maximum = 1000000000;
			this.nudUnitsPerDot.Value = 1;
			this.nudUnitsPerDot.Location = new System.Drawing.Point(88, 32);
			this.nudUnitsPerDot.Size = new System.Drawing.Size(100, 20);
			this.nudUnitsPerDot.Name = "nudUnitsPerDot";
			this.lblDotSize.Location = new System.Drawing.Point(4, 64);
			this.lblDotSize.Size = new System.Drawing.Size(80, 16);
			this.lblDotSize.Text = "Dot size:";
			this.nudDotSize.DecimalPlaces = 1;
			this.nudDotSize.Minimum = 0.1m;
			this.nudDotSize.Maximum = 100;
			this.nudDotSize.Value = 1;
			this.nudDotSize.Location = new System.Drawing.Point(88, 60);
			this.nudDotSize.Size = new System.Drawing.Size(60, 20);
			this.nudDotSize.Name = "nudDotSize";
			this.btnDotColor.Location = new System.Drawing.Point(154, 58);
			this.btnDotColor.Size = new System.Drawing.Size(34, 23);
			this.btnDotColor.Name = "btnDotColor";
			this.chkDrawObjectOutlines.Location = new System.Drawing.Point(4, 90);
			this.chkDrawObjectOutlines.Size = new System.Drawing.Size(200, 20);
			this.chkDrawObjectOutlines.Text = "Draw object outlines";
			this.chkDrawObjectOutlines.Name = "chkDrawObjectOutlines";
			this.Controls.Add(this.lblColumn);
			this.Controls.Add(this.cbColumns);
			this.Controls.Add(this.lblUnitsPerDot);
			this.Controls.Add(this.nudUnitsPerDot);
			this.Controls.Add(this.lblDotSize);
			this.Controls.Add(this.nudDotSize);
			this.Controls.Add(this.btnDotColor);
			this.Controls.Add(this.chkDrawObjectOutlines);
			this.MinimumSize = new System.Drawing.Size(241, 120);
			this.Size = new System.Drawing.Size(241, 244);
			this.Name = "DotDensityControl";
			((System.ComponentModel.ISupportInitialize)(this.nudUnitsPerDot)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudDotSize)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
