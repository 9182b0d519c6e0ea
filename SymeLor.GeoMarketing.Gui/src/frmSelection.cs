/*
 * Shows a modal dialog that builds a selection expression for one layer. The expression comes
 * either from a stack of condition rows, joined into AND(...) or OR(...), or is typed directly
 * into the advanced text box. Each row raises SelectionStringChanged, which rebuilds
 * _ClickSelection and, outside advanced mode, copies it into the text box. On OK the layer tests
 * the active expression; if it passes and _DoSelection is set, the layer runs the selection and
 * the result is exposed through SelectedObjects. Saved settings are loaded into the dialog through
 * InitializeDialog and captured by GetSelectionSettings. SelectedObjectKeys only reaches rows
 * created after it is set, including the first row made on Load.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// The constructor sets HelpTopic, which comes from DefaultModalFormBase.
	/// </summary>
	internal class frmSelection : SymeLor.GeoMarketing.Shared.DefaultModalFormBase
	{
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.TextBox tbSelection;
		private System.Windows.Forms.Button btnLess;
		private System.Windows.Forms.Button btnMore;
		private System.Windows.Forms.Panel pnlSelection;
		private System.Windows.Forms.ListView lvColumns;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ImageList ilTypes;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnCheck;
		/// <summary>
		/// Scratch value rebuilt by conc_SelectionStringChanged and copied into _ClickSelection
		/// and, outside advanced mode, into the text box.
		/// </summary>
		private string _SelectionString = "";
		/// <summary>
		/// Expression assembled from the condition rows; OK tests it in default mode, and
		/// SelectionString returns it when advanced mode is off.
		/// </summary>
		private string _ClickSelection = "";
		/// <summary>
		/// When non-null, each ConditionControl created afterwards receives these keys through its
		/// two-argument constructor.
		/// </summary>
		private int[] _SelectedObjectKeys;
		private Layer _Layer;
		/// <summary>
		/// Condition rows in display order; the last entry is the bottom row, and the order sets
		/// both the number labels and the join order.
		/// </summary>
		private ArrayList _ConditionControls = new ArrayList();
		/// <summary>
		/// When false, OK only validates and closes, so SelectedObjects stays null.
		/// </summary>
		private bool _DoSelection = true;
		private System.Windows.Forms.RadioButton rbOr;
		private System.Windows.Forms.RadioButton rbAnd;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox ckbAdvanced;
		private System.Windows.Forms.CheckBox ckbSelectInMap;
		private System.Windows.Forms.CheckBox ckbShowInInfoBrowser;
		private System.Windows.Forms.RadioButton rbReplaceSelection;
		private System.Windows.Forms.RadioButton rbAddToSelection;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Panel pnlDefault;
		private System.Windows.Forms.Panel pnlAdvanced;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.ComboBox cbSavedSelections;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Panel pnlHide;
		private System.Windows.Forms.Button button1;
		/// <summary>
		/// Filled by Layer.DoSelection on a successful OK; null after Cancel or when _DoSelection
		/// is false.
		/// </summary>
		private int[] _SelectedObjects;
		#region Properties

		public int[] SelectedObjectKeys
		{
			get
			{
				return _SelectedObjectKeys;
			}
			set
			{
				_SelectedObjectKeys = value;
			}
		}

		#endregion

		/// <summary>
		/// layer must be non-null, since its Name is read before anything else.
		/// </summary>
		public frmSelection(Layer layer)
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();

			this.Text = GuiManager.StringTable.Get("frmSelectionTitle", layer.Name);

			_Layer = layer;
			cbSavedSelections.Items.AddRange(DialogManager.Instance.GetAllFittingSelectionSettings(_Layer));

			// Clears the placeholder items loaded from resources before the layer's real columns
			// are listed.
			lvColumns.Items.Clear();
			foreach (Column aColumn in _Layer.Columns)
			{
				// The index picks from ilTypes: 0 for integer, 1 for double, and 2 for every other
				// column type.
				int imageIndex = 0;
				if (aColumn.Type == LayerColumnType.Integer) imageIndex = 0;
				else if (aColumn.Type == LayerColumnType.Double) imageIndex = 1;
				else imageIndex = 2;

				// The second subitem holds the column code alone, which lvColumns_DoubleClick
				// appends to the advanced text.
				ListViewItem item = new ListViewItem(new string[] { aColumn.Name + " (" + Tools.ColumnIndexToCode(aColumn.Index) + ")", Tools.ColumnIndexToCode(aColumn.Index) }, imageIndex);
				item.BackColor = Color.Transparent;
				lvColumns.Items.Add(item);
			}
			// Runs after filling the list, because the width depends on how many items there are.
			resizeColumn();
			ckbSelectInMap.Checked = true;
			// Called directly because no CheckedChanged event is raised when the checkbox keeps
			// its state, and the panels must still match it.
			ckbAdvanced_CheckedChanged(this, null);

			HelpTopic = "selektion.htm";
		}

		public int[] SelectedObjects
		{
			get { return _SelectedObjects; }
		}

		/// <summary>
		/// Call before the dialog is shown. The map and browser options are cleared and locked, and
		/// the form shrinks by 100 pixels. OK then only validates the expression.
		/// </summary>
		public void SetSelectionPropertiesInvisible()
		{
			ckbSelectInMap.Enabled = false;
			ckbSelectInMap.Checked = false;
			ckbShowInInfoBrowser.Enabled = false;
			ckbShowInInfoBrowser.Checked = false;
			rbAddToSelection.Enabled = false;
			rbReplaceSelection.Enabled = false;
			_DoSelection = false;
			Height -= 100;
		}

		/// <summary>
		/// Both branches give the same text after a rebuild in default mode, because the text box
		/// mirrors _ClickSelection there.
		/// </summary>
		public string SelectionString
		{
			get
			{
				if (ckbAdvanced.Checked)
				{
					return tbSelection.Text;
				}
				else
				{
					return _ClickSelection;
				}
			}
		}

		/// <summary>
		/// Stores both the condition rows and the advanced text, whichever mode is active. Browser
		/// type is Nothing whenever the checkbox is off, whatever the radio buttons show.
		/// </summary>
		public SelectionSettings GetSelectionSettings()
		{
			SelectionSettings settings = new SelectionSettings();
			settings.Conditions = new ConditionWrapper[_ConditionControls.Count];
			for (int i = 0; i < _ConditionControls.Count; i++)
			{
				settings.Conditions[i] = ((ConditionControl)_ConditionControls[i]).GetConditionWrapper();
			}
			settings.LayerKey = _Layer.Key;
			settings.AllConditions = rbAnd.Checked;
			settings.ShowAdvanced = ckbAdvanced.Checked;
			settings.ExtendedSelectionText = tbSelection.Text;
			settings.SelectObjects = ckbSelectInMap.Checked;
			if (!ckbShowInInfoBrowser.Checked)
			{
				settings.ShowInBrowserType = ShowSelectionInBrowserType.Nothing;
			}
			else
			{
				if (rbAddToSelection.Checked)
				{
					settings.ShowInBrowserType = ShowSelectionInBrowserType.Add;
				}
				else
				{
					settings.ShowInBrowserType = ShowSelectionInBrowserType.Replace;
				}
			}
			return settings;
		}

		/// <summary>
		/// The two branches differ only in the flag passed to ConditionControl.Init: false when the
		/// settings belong to this layer, true when their LayerKey differs.
		/// </summary>
		public void InitializeDialog(SelectionSettings ss)
		{
			try
			{
				// Suspend shows pnlHide and pauses layout; the finally block makes sure Resume
				// runs even if loading throws.
				Suspend();
				if (_Layer.Key == ss.LayerKey)
				{
					//alle bisher vorhandenen conditioncontrols entfernen
					int iCC = _ConditionControls.Count;
					// The count is captured first because each removal shrinks _ConditionControls.
					for (int i = 0; i < iCC; i++)
					{
						removeLastConditionControl();
					}

					//alle angelegten ConditionControls dem dialog hinzufügen
					ckbAdvanced.Checked = ss.ShowAdvanced;
					ArrayList al = new ArrayList();
					if (ss.Conditions != null)
					{
						for (int i = 0; i < ss.Conditions.Length; i++)
						{
							ConditionControl cc;
							if (_SelectedObjectKeys != null)
							{
								// Numbering uses al.Count, so rejected conditions leave no gaps.
								// For example, if three conditions are saved and Init rejects the
								// second, the labels are "1." and "2.".
								cc = new ConditionControl((al.Count + 1) + ".", _SelectedObjectKeys);
							}
							else
							{
								cc = new ConditionControl((al.Count + 1) + ".");
							}
							cc.Columns = _Layer.Columns.ToArray();

							// Kept hidden until Resume makes every child of pnlSelection visible.
							cc.Visible = false;
							if (cc.Init(ss.Conditions[i], false))
								al.Add(cc);
						}
					}
					foreach (ConditionControl cc in al)
					{
						addConditionControl(cc);
					}
					// Setting rbAnd raises its CheckedChanged, which rebuilds the expression.
					if (ss.AllConditions)
						rbAnd.Checked = true;
					else
						rbOr.Checked = true;
					// Replace and Add set both the checkbox and the radio button; Nothing clears
					// the checkbox and leaves the radios as they are.
					switch (ss.ShowInBrowserType)
					{
						case ShowSelectionInBrowserType.Replace:
							ckbShowInInfoBrowser.Checked = true;
							rbReplaceSelection.Checked = true;
							break;
						case ShowSelectionInBrowserType.Add:
							ckbShowInInfoBrowser.Checked = true;
							rbAddToSelection.Checked = true;
							break;
						case ShowSelectionInBrowserType.Nothing:
							ckbShowInInfoBrowser.Checked = false;
							break;
					}
					ckbSelectInMap.Checked = ss.SelectObjects;
					// In default mode this text is overwritten by the rebuild at the end, so the
					// saved advanced text survives only when ShowAdvanced is true.
					tbSelection.Text = ss.ExtendedSelectionText;
				}
				else
				{
					//alle bisher vorhandenen conditioncontrols entfernen
					int iCC = _ConditionControls.Count;
					for (int i = 0; i < iCC; i++)
					{
						removeLastConditionControl();
					}

					//alle angelegten ConditionControls dem dialog hinzufügen
					ckbAdvanced.Checked = ss.ShowAdvanced;
					ArrayList al = new ArrayList();
					if (ss.Conditions != null)
					{
						for (int i = 0; i < ss.Conditions.Length; i++)
						{
							ConditionControl cc;
							if (_SelectedObjectKeys != null)
							{
								cc = new ConditionControl((al.Count + 1) + ".", _SelectedObjectKeys);
							}
							else
							{
								cc = new ConditionControl((al.Count + 1) + ".");
							}
							cc.Columns = _Layer.Columns.ToArray();

							cc.Visible = false;
							// true here, since the settings came from a different layer key.
							if (cc.Init(ss.Conditions[i], true))
								al.Add(cc);
						}
					}
					foreach (ConditionControl cc in al)
					{
						addConditionControl(cc);
					}
					if (ss.AllConditions)
						rbAnd.Checked = true;
					else
						rbOr.Checked = true;
					switch (ss.ShowInBrowserType)
					{
						case ShowSelectionInBrowserType.Replace:
							ckbShowInInfoBrowser.Checked = true;
							rbReplaceSelection.Checked = true;
							break;
						case ShowSelectionInBrowserType.Add:
							ckbShowInInfoBrowser.Checked = true;
							rbAddToSelection.Checked = true;
							break;
						case ShowSelectionInBrowserType.Nothing:
							ckbShowInInfoBrowser.Checked = false;
							break;
					}
					ckbSelectInMap.Checked = ss.SelectObjects;
					tbSelection.Text = ss.ExtendedSelectionText;
				}
				// One rebuild after all rows are in place, so the expression matches the loaded
				// rows.
				conc_SelectionStringChanged(this, null);
			}
			finally
			{
				Resume();
			}
		}

		/// <summary>
		/// Appends rows after any existing ones without clearing them, numbering from the current
		/// count. The result of Init is not checked, and conditions must be non-null.
		/// </summary>
		public void InitializeDialog(SelectionCondition[] conditions, bool allConditions)
		{
			if (allConditions)
				rbAnd.Checked = true;
			else
				rbOr.Checked = true;
			for (int i = 0; i < conditions.Length; i++)
			{
				SelectionCondition condition = conditions[i];
                ConditionControl cc;
                if (_SelectedObjectKeys != null)
				{
                    cc = new ConditionControl((_ConditionControls.Count + 1) + ".", _SelectedObjectKeys);
				}
				else
				{
                    cc = new ConditionControl((_ConditionControls.Count + 1) + ".");
				}
                cc.Columns = _Layer.Columns.ToArray();
				cc.Init(condition);
				addConditionControl(cc);
			}
			conc_SelectionStringChanged(this, null);
		}

		/// <summary>
		/// Switches to advanced mode and fills the text; the condition rows are left untouched.
		/// </summary>
		public void InitializeDialog(string selection)
		{
			ckbAdvanced.Checked = true;
			tbSelection.Text = selection;
		}

		public bool ShowAdvanced
		{
			get { return ckbAdvanced.Checked; }
			set { ckbAdvanced.Checked = value; }
		}

		private void resizeColumn()
		{
			// With more than seven items, the column is narrowed by the vertical scroll bar width.
			if (lvColumns.Items.Count > 7)
			{
				lvColumns.Columns[0].Width = lvColumns.Width - 2 * SystemInformation.Border3DSize.Width - SystemInformation.VerticalScrollBarWidth;
			}
			else
			{
				lvColumns.Columns[0].Width = lvColumns.Width - 2 * SystemInformation.Border3DSize.Width;
			}
		}

		/// <summary>
		/// Rows are stacked at x = 0, each placed one row height below the previous one. With a
		/// height of 30, rows sit at y = 0, 30, 60.
		/// </summary>
		private void addConditionControl(ConditionControl conc)
		{
			_ConditionControls.Add(conc);
			if (_ConditionControls.Count == 1)
			{
				conc.Location = new Point(0, 0);
			}
			else
			{
				Point lastLocation = ((ConditionControl)_ConditionControls[_ConditionControls.Count - 2]).Location;
				conc.Location = new Point(0, lastLocation.Y + conc.Height);
			}
			conc.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);

			// Reserves scroll bar width once earlier rows overflow the panel. With a height of 30
			// and a panel 100 high, the fifth row (4 × 30 = 120 > 100) is narrower; rows already
			// added keep their width.
			if ((_ConditionControls.Count - 1) * conc.Height > pnlSelection.Height)
			{
				conc.Width = pnlSelection.Width - 2 * SystemInformation.Border3DSize.Width - SystemInformation.VerticalScrollBarWidth;
			}
			else
			{
				conc.Width = pnlSelection.Width - 2 * SystemInformation.Border3DSize.Width;
			}

			pnlSelection.Controls.Add(conc);
			// Edits inside the row now trigger a rebuild of the combined expression.
			conc.SelectionStringChanged += new EventHandler(conc_SelectionStringChanged);
		}

		/// <summary>
		/// Indexing fails on an empty list, so callers check the count first. The handler is
		/// unsubscribed and the row disposed once it leaves the panel.
		/// </summary>
		private void removeLastConditionControl()
		{
			ConditionControl lastControl = (ConditionControl)_ConditionControls[_ConditionControls.Count - 1];
			pnlSelection.Controls.Remove(lastControl);
			_ConditionControls.RemoveAt(_ConditionControls.Count - 1);
			lastControl.SelectionStringChanged -= new EventHandler(conc_SelectionStringChanged);
			lastControl.Dispose();
		}

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSelection));
			this.tbSelection = new System.Windows.Forms.TextBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.lvColumns = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.ilTypes = new System.Windows.Forms.ImageList(this.components);
			this.pnlSelection = new System.Windows.Forms.Panel();
			this.btnLess = new System.Windows.Forms.Button();
			this.btnMore = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.ckbAdvanced = new System.Windows.Forms.CheckBox();
			this.btnCheck = new System.Windows.Forms.Button();
			this.rbOr = new System.Windows.Forms.RadioButton();
			this.rbAnd = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.ckbSelectInMap = new System.Windows.Forms.CheckBox();
			this.ckbShowInInfoBrowser = new System.Windows.Forms.CheckBox();
			this.rbReplaceSelection = new System.Windows.Forms.RadioButton();
			this.rbAddToSelection = new System.Windows.Forms.RadioButton();
			this.panel3 = new System.Windows.Forms.Panel();
			this.pnlDefault = new System.Windows.Forms.Panel();
			this.pnlHide = new System.Windows.Forms.Panel();
			this.cbSavedSelections = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.pnlAdvanced = new System.Windows.Forms.Panel();
			this.label5 = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.panel3.SuspendLayout();
			this.pnlDefault.SuspendLayout();
			this.pnlAdvanced.SuspendLayout();
			this.SuspendLayout();
			// 
			// tbSelection
			// 
			resources.ApplyResources(this.tbSelection, "tbSelection");
			this.tbSelection.Name = "tbSelection";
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
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// lvColumns
			// 
			this.lvColumns.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
						this.columnHeader1});
			this.lvColumns.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.lvColumns, "lvColumns");
			this.lvColumns.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lvColumns.HideSelection = false;
			this.lvColumns.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
						((System.Windows.Forms.ListViewItem)(resources.GetObject("lvColumns.Items"))),
						((System.Windows.Forms.ListViewItem)(resources.GetObject("lvColumns.Items1"))),
						((System.Windows.Forms.ListViewItem)(resources.GetObject("lvColumns.Items2"))),
						((System.Windows.Forms.ListViewItem)(resources.GetObject("lvColumns.Items3"))),
						((System.Windows.Forms.ListViewItem)(resources.GetObject("lvColumns.Items4"))),
						((System.Windows.Forms.ListViewItem)(resources.GetObject("lvColumns.Items5"))),
						((System.Windows.Forms.ListViewItem)(resources.GetObject("lvColumns.Items6"))),
						((System.Windows.Forms.ListViewItem)(resources.GetObject("lvColumns.Items7"))),
						((System.Windows.Forms.ListViewItem)(resources.GetObject("lvColumns.Items8")))});
			this.lvColumns.MultiSelect = false;
			this.lvColumns.Name = "lvColumns";
			this.lvColumns.SmallImageList = this.ilTypes;
			this.lvColumns.UseCompatibleStateImageBehavior = false;
			this.lvColumns.View = System.Windows.Forms.View.Details;
			this.lvColumns.DoubleClick += new System.EventHandler(this.lvColumns_DoubleClick);
			// 
			// ilTypes
			// 
			this.ilTypes.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilTypes.ImageStream")));
			this.ilTypes.TransparentColor = System.Drawing.Color.Transparent;
			this.ilTypes.Images.SetKeyName(0, "import_ganzzahl.png");
			this.ilTypes.Images.SetKeyName(1, "import_dezimalzahl.png");
			this.ilTypes.Images.SetKeyName(2, "import_text.png");
			// 
			// pnlSelection
			// 
			resources.ApplyResources(this.pnlSelection, "pnlSelection");
			this.pnlSelection.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlSelection.Name = "pnlSelection";
			// 
			// btnLess
			// 
			resources.ApplyResources(this.btnLess, "btnLess");
			this.btnLess.Name = "btnLess";
			this.btnLess.Click += new System.EventHandler(this.btnLess_Click);
			// 
			// btnMore
			// 
			resources.ApplyResources(this.btnMore, "btnMore");
			this.btnMore.Name = "btnMore";
			this.btnMore.Click += new System.EventHandler(this.btnMore_Click);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.ckbAdvanced);
			this.panel1.Controls.Add(this.btnCheck);
			this.panel1.Controls.Add(this.btnCancel);
			this.panel1.Controls.Add(this.btnOK);
			this.panel1.Name = "panel1";
			// 
			// ckbAdvanced
			// 
			resources.ApplyResources(this.ckbAdvanced, "ckbAdvanced");
			this.ckbAdvanced.Name = "ckbAdvanced";
			this.ckbAdvanced.CheckedChanged += new System.EventHandler(this.ckbAdvanced_CheckedChanged);
			// 
			// btnCheck
			// 
			resources.ApplyResources(this.btnCheck, "btnCheck");
			this.btnCheck.Name = "btnCheck";
			this.btnCheck.Click += new System.EventHandler(this.btnCheck_Click);
			// 
			// rbOr
			// 
			resources.ApplyResources(this.rbOr, "rbOr");
			this.rbOr.Name = "rbOr";
			// 
			// rbAnd
			// 
			this.rbAnd.Checked = true;
			resources.ApplyResources(this.rbAnd, "rbAnd");
			this.rbAnd.Name = "rbAnd";
			this.rbAnd.TabStop = true;
			this.rbAnd.CheckedChanged += new System.EventHandler(this.rbAnd_CheckedChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// ckbSelectInMap
			// 
			resources.ApplyResources(this.ckbSelectInMap, "ckbSelectInMap");
			this.ckbSelectInMap.Name = "ckbSelectInMap";
			this.ckbSelectInMap.UseVisualStyleBackColor = true;
			// 
			// ckbShowInInfoBrowser
			// 
			resources.ApplyResources(this.ckbShowInInfoBrowser, "ckbShowInInfoBrowser");
			this.ckbShowInInfoBrowser.Name = "ckbShowInInfoBrowser";
			this.ckbShowInInfoBrowser.UseVisualStyleBackColor = true;
			// 
			// rbReplaceSelection
			// 
			resources.ApplyResources(this.rbReplaceSelection, "rbReplaceSelection");
			this.rbReplaceSelection.Checked = true;
			this.rbReplaceSelection.Name = "rbReplaceSelection";
			this.rbReplaceSelection.TabStop = true;
			this.rbReplaceSelection.UseVisualStyleBackColor = true;
			// 
			// rbAddToSelection
			// 
			resources.ApplyResources(this.rbAddToSelection, "rbAddToSelection");
			this.rbAddToSelection.Name = "rbAddToSelection";
			this.rbAddToSelection.UseVisualStyleBackColor = true;
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.rbReplaceSelection);
			this.panel3.Controls.Add(this.rbAddToSelection);
			resources.ApplyResources(this.panel3, "panel3");
			this.panel3.Name = "panel3";
			// 
			// pnlDefault
			// 
			this.pnlDefault.Controls.Add(this.button1);
			this.pnlDefault.Controls.Add(this.pnlHide);
			this.pnlDefault.Controls.Add(this.button2);
			this.pnlDefault.Controls.Add(this.cbSavedSelections);
			this.pnlDefault.Controls.Add(this.rbOr);
			this.pnlDefault.Controls.Add(this.pnlSelection);
			this.pnlDefault.Controls.Add(this.rbAnd);
			this.pnlDefault.Controls.Add(this.btnMore);
			this.pnlDefault.Controls.Add(this.label1);
			this.pnlDefault.Controls.Add(this.btnLess);
			this.pnlDefault.Controls.Add(this.label4);
			resources.ApplyResources(this.pnlDefault, "pnlDefault");
			this.pnlDefault.Name = "pnlDefault";
			// 
			// pnlHide
			// 
			resources.ApplyResources(this.pnlHide, "pnlHide");
			this.pnlHide.Name = "pnlHide";
			// 
			// cbSavedSelections
			// 
			this.cbSavedSelections.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSavedSelections.FormattingEnabled = true;
			resources.ApplyResources(this.cbSavedSelections, "cbSavedSelections");
			this.cbSavedSelections.Name = "cbSavedSelections";
			this.cbSavedSelections.SelectedIndexChanged += new System.EventHandler(this.cbSavedSelections_SelectedIndexChanged);
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// pnlAdvanced
			// 
			this.pnlAdvanced.Controls.Add(this.label5);
			this.pnlAdvanced.Controls.Add(this.tbSelection);
			this.pnlAdvanced.Controls.Add(this.lvColumns);
			this.pnlAdvanced.Controls.Add(this.label3);
			this.pnlAdvanced.Controls.Add(this.label2);
			resources.ApplyResources(this.pnlAdvanced, "pnlAdvanced");
			this.pnlAdvanced.Name = "pnlAdvanced";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// button1
			// 
			resources.ApplyResources(this.button1, "button1");
			this.button1.Image = global::SymeLor.GeoMarketing.Gui.IconResources.delete_16;
			this.button1.Name = "button1";
			this.toolTip1.SetToolTip(this.button1, resources.GetString("button1.ToolTip"));
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			resources.ApplyResources(this.button2, "button2");
			this.button2.Image = global::SymeLor.GeoMarketing.Gui.IconResources.star_16;
			this.button2.Name = "button2";
			this.toolTip1.SetToolTip(this.button2, resources.GetString("button2.ToolTip"));
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// frmSelection
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.ckbShowInInfoBrowser);
			this.Controls.Add(this.ckbSelectInMap);
			this.Controls.Add(this.pnlDefault);
			this.Controls.Add(this.pnlAdvanced);
			this.Name = "frmSelection";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.frmSelection_Load);
			this.panel1.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			this.pnlDefault.ResumeLayout(false);
			this.pnlDefault.PerformLayout();
			this.pnlAdvanced.ResumeLayout(false);
			this.pnlAdvanced.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Advanced mode shows the text editor and column list; default mode shows the rows and the
		/// saved-selection controls. btnCheck is visible only in advanced mode.
		/// </summary>
		private void ckbAdvanced_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				if (ckbAdvanced.Checked)
				{
					pnlDefault.Visible = false;
					pnlAdvanced.Visible = true;
					tbSelection.Enabled = true;
					lvColumns.Enabled = true;
					pnlSelection.Enabled = false;
					rbAnd.Enabled = false;
					rbOr.Enabled = false;
					btnLess.Enabled = false;
					btnMore.Enabled = false;
					btnCheck.Visible = true;
					ckbAdvanced.Text = GuiManager.StringTable.Get("frmSelectionDefault");
				}
				else
				{
					pnlDefault.Visible = true;
					pnlAdvanced.Visible = false;
					lvColumns.Enabled = false;
					tbSelection.Enabled = false;
					pnlSelection.Enabled = true;
					rbAnd.Enabled = true;
					rbOr.Enabled = true;
					btnLess.Enabled = true;
					btnMore.Enabled = true;
					// Switching back to default overwrites any hand-typed text with the expression
					// built from the rows.
					conc_SelectionStringChanged(this, null);
					btnCheck.Visible = false;
					ckbAdvanced.Text = GuiManager.StringTable.Get("frmSelectionAdvanced");
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// pnlHide covers the form while rows are rebuilt; it must be paired with Resume.
		/// </summary>
		private void Suspend()
		{
			pnlHide.Visible = true;
			panel1.SuspendLayout();
			panel3.SuspendLayout();
			pnlDefault.SuspendLayout();
			pnlAdvanced.SuspendLayout();
			pnlSelection.SuspendLayout();
			SuspendLayout();
		}

		private void Resume()
		{
			panel1.ResumeLayout(false);
			panel3.ResumeLayout(false);
			pnlDefault.ResumeLayout(false);
			pnlAdvanced.ResumeLayout(false);
			pnlSelection.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();

			// Also reveals rows that InitializeDialog created hidden.
			foreach (Control control in pnlSelection.Controls)
			{
				control.Visible = true;
			}
			pnlHide.Visible = false;
		}

		private void btnMore_Click(object sender, EventArgs e)
		{
			try
			{
				// Caps the list at 99 rows, so labels run from "1." to "99.".
				if (_ConditionControls.Count < 99)
				{
					if (_Layer != null)
					{
						ConditionControl conc;
						if (_SelectedObjectKeys != null)
						{
							conc = new ConditionControl((_ConditionControls.Count + 1) + ".", _SelectedObjectKeys);
						}
						else
						{
							conc = new ConditionControl((_ConditionControls.Count + 1) + ".");
						}
						conc.Columns = _Layer.Columns.ToArray();
						addConditionControl(conc);
						conc_SelectionStringChanged(this, null);
					}
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void btnLess_Click(object sender, EventArgs e)
		{
			try
			{
				// The last remaining row is never removed.
				if (_ConditionControls.Count > 1)
				{
					removeLastConditionControl();
					conc_SelectionStringChanged(this, null);
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Skips rows whose string is empty. No strings gives "", one gives that string alone, and
		/// more are joined. For example, "X", "" and "Y" with Or selected give "OR(X, Y)".
		/// </summary>
		private void conc_SelectionStringChanged(object sender, EventArgs e)
		{
			try
			{
				ArrayList strings = new ArrayList();

				for (int i = 0; i < _ConditionControls.Count; i++)
				{
					string currentString = ((ConditionControl)_ConditionControls[i]).GetSelectionString();
					if (currentString != "")
					{
						strings.Add(currentString);
					}
				}

				if (strings.Count == 0)
				{
					// In advanced mode the typed text is kept; only the stored values are cleared.
					if (ckbAdvanced.Checked)
					{
						_SelectionString = "";
						_ClickSelection = _SelectionString;
					}
					else
					{
						_SelectionString = "";
						tbSelection.Text = _SelectionString;
						_ClickSelection = _SelectionString;
					}
				}
				else if (strings.Count == 1)
				{
					_SelectionString = (string)strings[0];
					if (!ckbAdvanced.Checked)
						tbSelection.Text = _SelectionString;
					_ClickSelection = _SelectionString;
				}
				else if (strings.Count > 1)
				{
					string newText = "";
					if (rbAnd.Checked)
						newText += "AND(";
					else
						newText += "OR(";
					for (int i = 0; i < strings.Count - 1; i++)
					{
						newText += (string)strings[i] + ", ";
					}
					newText += (string)strings[strings.Count - 1] + ")";

					_SelectionString = newText;
					if (!ckbAdvanced.Checked)
						tbSelection.Text = _SelectionString;
					_ClickSelection = _SelectionString;
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// rbOr has no handler of its own, but both buttons share pnlDefault, so choosing either
		/// one changes rbAnd and lands here.
		/// </summary>
		private void rbAnd_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				conc_SelectionStringChanged(this, null);
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void lvColumns_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				if (lvColumns.SelectedItems.Count > 0)
				{
					// Appends the column code after a space at the end of the text, not at the
					// caret.
					tbSelection.Text += " " + lvColumns.SelectedItems[0].SubItems[1].Text;
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// The form is disabled while testing to block repeat clicks, and every failure path
		/// re-enables it.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			try
			{
				Enabled = false;
				if (ckbAdvanced.Checked)
				{
					if (tbSelection.Text.Trim().Length == 0)
					{
						MessageBox.Show(this, GuiManager.StringTable.Get("frmSelectionEmpty"), GuiManager.StringTable.Get("frmSelectionErrorCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
						tbSelection.Focus();
						Enabled = true;
						return;
					}
					else
					{
						string message = "";
						int position = -1;

						if (!_Layer.TestSelection(tbSelection.Text, out message, out position))
						{
							MessageBox.Show(this, GuiManager.StringTable.Get("frmSelectionError", message), GuiManager.StringTable.Get("frmSelectionErrorCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
							tbSelection.Focus();
							// Puts the caret at the position reported by TestSelection, with
							// nothing selected.
							tbSelection.SelectionStart = position;
							tbSelection.SelectionLength = 0;
							Enabled = true;
						}
						else
						{
							if (_DoSelection)
							{
								_SelectedObjects = _Layer.DoSelection(tbSelection.Text);
							}
							DialogResult = DialogResult.OK;
							Close();
						}
					}
				}
				else
				{
					string message = "";
					int position = -1;

					// Default mode has no empty-text check, so an empty expression goes straight
					// to TestSelection and fails with a generic message.
					if (!_Layer.TestSelection(_ClickSelection, out message, out position))
					{
						MessageBox.Show(this, GuiManager.StringTable.Get("frmSelectionError_Click"), GuiManager.StringTable.Get("frmSelectionErrorCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
						Enabled = true;
					}
					else
					{
						if (_DoSelection)
						{
							_SelectedObjects = _Layer.DoSelection(_ClickSelection);
						}
						DialogResult = DialogResult.OK;
						Close();
					}
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
				// Re-enabled here too, otherwise an unexpected error would leave the dialog
				// locked.
				Enabled = true;
			}
		}

		/// <summary>
		/// Runs the same validation as OK in advanced mode, but never selects or closes.
		/// </summary>
		private void btnCheck_Click(object sender, EventArgs e)
		{
			try
			{
				if (tbSelection.Text.Trim().Length == 0)
				{
					MessageBox.Show(this, GuiManager.StringTable.Get("frmSelectionEmpty"), GuiManager.StringTable.Get("frmSelectionErrorCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					tbSelection.Focus();
					return;
				}
				else
				{
					string message = "";
					int position = -1;

					if (!_Layer.TestSelection(tbSelection.Text, out message, out position))
					{
						MessageBox.Show(this, GuiManager.StringTable.Get("frmSelectionError", message), GuiManager.StringTable.Get("frmSelectionErrorCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
						tbSelection.Focus();
						tbSelection.SelectionStart = position;
						tbSelection.SelectionLength = 0;
					}
					else
					{
						MessageBox.Show(this, GuiManager.StringTable.Get("frmSelectionOK", message), GuiManager.StringTable.Get("frmSelectionOKCaption"), MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Adds the first row only if InitializeDialog added none before the form loaded.
		/// </summary>
		private void frmSelection_Load(object sender, EventArgs e)
		{
			if (_Layer != null)
			{
				if (_ConditionControls.Count == 0)
				{
					ConditionControl conc;
					if (_SelectedObjectKeys == null)
					{
						conc = new ConditionControl("1.");
					}
					else
					{
						conc = new ConditionControl("1.", _SelectedObjectKeys);
					}
					conc.Columns = _Layer.Columns.ToArray();
					addConditionControl(conc);
				}
			}
			// Owner drawing lets DrawItem show a tooltip for the highlighted entry while the list
			// is open.
			cbSavedSelections.DrawMode = DrawMode.OwnerDrawFixed;
			cbSavedSelections.DrawItem += new DrawItemEventHandler(cbSavedSelections_DrawItem);
			cbSavedSelections.DropDownClosed +=new EventHandler(cbSavedSelections_DropDownClosed);
		}


		/// <summary>
		/// The list is rebuilt after toggling Pinned and the same object is reselected. If its
		/// index changes, SelectedIndexChanged reloads it into the dialog.
		/// </summary>
		private void button2_Click(object sender, EventArgs e)
		{
			// invert pinned state of selected settings and reload list
			SelectionSettings ss = (SelectionSettings)cbSavedSelections.SelectedItem;
			if (ss != null)
			{
				ss.Pinned = !ss.Pinned;
				cbSavedSelections.Items.Clear();
				cbSavedSelections.Items.AddRange(DialogManager.Instance.GetAllFittingSelectionSettings(_Layer));
				cbSavedSelections.SelectedItem = ss;
			}
		}

		/// <summary>
		/// Selecting index 0 after deletion raises SelectedIndexChanged, which loads that setting
		/// into the dialog.
		/// </summary>
		private void button1_Click(object sender, EventArgs e)
		{
			// delete selected setting from list
			if (cbSavedSelections.SelectedItem != null)
			{
				DialogManager.Instance.DeleteSelectionSettings((SelectionSettings)cbSavedSelections.SelectedItem);
				cbSavedSelections.Items.Clear();
				cbSavedSelections.Items.AddRange(DialogManager.Instance.GetAllFittingSelectionSettings(_Layer));
				if (cbSavedSelections.Items.Count > 0)
				{
					cbSavedSelections.SelectedIndex = 0;
				}
			}
		}

		private void cbSavedSelections_SelectedIndexChanged(object sender, EventArgs e)
		{
			// SelectedItem is null while the list is cleared or empty.
			if (cbSavedSelections.SelectedItem == null)
			{
				return;
			}
			// Choosing a saved setting immediately replaces the current rows and options.
			this.InitializeDialog((SelectionSettings)cbSavedSelections.SelectedItem);
			toolTip1.SetToolTip(cbSavedSelections, cbSavedSelections.Text);
		}

		private void cbSavedSelections_DrawItem(object sender, DrawItemEventArgs e)
		{
			string itemText = "";
			// Index is -1 when there is no item to draw, so empty text is drawn.
			if (e.Index >= 0)
			{
				itemText = cbSavedSelections.GetItemText(cbSavedSelections.Items[e.Index]);
			}
			e.DrawBackground();
			using (SolidBrush br = new SolidBrush(e.ForeColor))
			{
				e.Graphics.DrawString(itemText, e.Font, br, e.Bounds);
			}

			// The tooltip follows the highlighted entry only while the list is open;
			// DropDownClosed hides it.
			if (((e.State & DrawItemState.Selected) == DrawItemState.Selected) && cbSavedSelections.DroppedDown)
			{
				toolTip1.Show(itemText, cbSavedSelections, e.Bounds.Right, e.Bounds.Bottom);
			}

			e.DrawFocusRectangle();
		}	

		private void cbSavedSelections_DropDownClosed(object sender, EventArgs e)
		{
			toolTip1.Hide(cbSavedSelections);
		}
	}
}
