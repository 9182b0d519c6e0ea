/*
 * Provides a modal search-and-replace dialog that only collects options and raises an event for
 * each button. It does not search by itself. A subscriber reads SearchValue, ReplaceValue,
 * SearchColumnIndices, CompareType, MatchCase and SearchForward from the form when Search, Replace
 * or Replace All fires. Initialize must fill the two combo boxes first, because the column and
 * compare-type properties work from their selected indexes. An expand/collapse button switches
 * between the full options panel and a collapsed box, moving the buttons and resizing the form to
 * match.
 */
using System;
using System.Windows.Forms;

using System.Drawing;

namespace SymeLor.GeoMarketing.QuickStart
{
  internal class frmSearchReplace : SymeLor.GeoMarketing.Shared.DefaultModalFormBase
  {
    /// <summary>
    /// Each event is raised with empty EventArgs, so a handler gets the search options from the
    /// form's properties, not from the arguments.
    /// </summary>
    public event EventHandler SearchClicked;
    public event EventHandler ReplaceClicked;
    public event EventHandler ReplaceAllClicked;

    private Label label1;
    private Label label2;
    private TextBox txtSearchValue;
    private TextBox txtReplaceValue;
    private Button btnSearchNext;
    private Button btnReplace;
    private Button btnReplaceAll;
    private Button btnExpandCollapseOptions;
    private Label lblOptions;
    private GroupBox grpBoxCollapsedOptions;
    private Panel pnlOptions;
    private ComboBox cmbCompareType;
    private Label label6;
    private ComboBox cmbColumns;
    private Label label7;
    private CheckBox chkMatchCase;
    private CheckBox chkForward;

    /// <summary>
    /// optionsExpandedChanged has to run after InitializeComponent because it moves controls
    /// created there. With _optionsExpanded false, the form opens with the options collapsed.
    /// </summary>
    public frmSearchReplace()
    {
      //
      // This call is required by the Windows Form Designer.
      //
      InitializeComponent();
      initDialog();
      optionsExpandedChanged();

      btnExpandCollapseOptions.Click += new EventHandler(this.Handle_btnExpandCollapseOptions_Click);
      btnSearchNext.Click += new EventHandler(this.Handle_btnSearchNext_Click);
      btnReplace.Click += new EventHandler(this.Handle_btnReplace_Click);
      btnReplaceAll.Click += new EventHandler(this.Handle_btnReplaceAll_Click);

      chkForward.Checked = true;
    }

    /// <summary>
    /// Zusätzliche Initialisierung
    /// </summary>
    private void initDialog()
    {
      //Taskleiste ausblenden
      this.ShowInTaskbar = false;
      HelpTopic = "SearchReplaceDialog.htm";

    }

    /// <summary>
    /// Item 0 of the column list is the "all columns" entry, so column titles start at index 1. The
    /// order of the compare items must match the cases in CompareType. Contains is preselected.
    /// Calling this again clears and rebuilds both lists.
    /// </summary>
    public void Initialize(string[] columnTitles)
    {
      cmbColumns.Items.Clear();
      cmbColumns.Items.Add(QuickStartTools.GetLocalString("frmSearchReplace_SearchInAllColumns"));
      foreach (string columnTitle in columnTitles)
      {
        cmbColumns.Items.Add(columnTitle);
      }
      cmbColumns.SelectedIndex = 0;

      cmbCompareType.Items.Clear();
      cmbCompareType.Items.Add(QuickStartTools.GetLocalString("frmSearchReplace_Compare_Exact"));
      cmbCompareType.Items.Add(QuickStartTools.GetLocalString("frmSearchReplace_Compare_StartsWith"));
      cmbCompareType.Items.Add(QuickStartTools.GetLocalString("frmSearchReplace_Compare_Contains"));
      cmbCompareType.SelectedIndex = 2;
    }

    public void SetSearchValue(string searchValue)
    {
      txtSearchValue.Text = searchValue;
    }

    #region public properties -------------------------------------
    public string SearchValue
    {
      get
      {
        return txtSearchValue.Text;
      }
      set
      {
        txtSearchValue.Text = value;
      }
    }
    public string ReplaceValue
    {
      get
      {
        return txtReplaceValue.Text;
      }
      set
      {
        txtReplaceValue.Text = value;
      }
    }

    /// <summary>
    /// Returns null for "all columns". Otherwise it returns one index, reduced by one to skip the
    /// "all columns" entry. For example, with titles {"Name","City"}, choosing City (index 2) gives
    /// {1}.
    /// </summary>
    public int[] SearchColumnIndices
    {
      get
      {
        if (cmbColumns.SelectedIndex == 0)
          // selected all columns
          return null;
        else
        {
          int[] searchColumnIndices = new int[1];
          searchColumnIndices[0] = cmbColumns.SelectedIndex - 1;
          return searchColumnIndices;
        }
      }
    }

    /// <summary>
    /// The index follows the item order added in Initialize. Any other index, including -1 when
    /// nothing is selected, gives Exact.
    /// </summary>
    public SearchReplaceCompareType CompareType
    {
      get
      {
        switch (cmbCompareType.SelectedIndex)
        {
          case 0: return SearchReplaceCompareType.Exact;
          case 1: return SearchReplaceCompareType.StartsWith;
          case 2: return SearchReplaceCompareType.Contains;
          default: return SearchReplaceCompareType.Exact;
        }
      }
    }
    public bool MatchCase
    {
      get
      {
        return chkMatchCase.Checked;
      }
    }
    public bool SearchForward
    {
      get
      {
        return chkForward.Checked;
      }
    }
    #endregion

    /// <summary>
    /// False at start, so the dialog opens collapsed; each click on the toggle button flips it.
    /// </summary>
    private bool _optionsExpanded = false;
    private void Handle_btnExpandCollapseOptions_Click(object sender, System.EventArgs e)
    {
      _optionsExpanded = !_optionsExpanded;
      optionsExpandedChanged();
    }

    private void Handle_btnSearchNext_Click(object sender, System.EventArgs e)
    {
      // The null check means a click with no subscriber does nothing.
      if (this.SearchClicked != null)
        SearchClicked(this, new EventArgs());
    }

    private void Handle_btnReplace_Click(object sender, System.EventArgs e)
    {
      if (this.ReplaceClicked != null)
        ReplaceClicked(this, new EventArgs());
    }

    private void Handle_btnReplaceAll_Click(object sender, System.EventArgs e)
    {
      if (this.ReplaceAllClicked != null)
        ReplaceAllClicked(this, new EventArgs());
    }

    /// <summary>
    /// The three buttons are placed 5 pixels below the visible options area: the panel when
    /// expanded, lblOptions when collapsed. The client height is then set to 5 pixels below Replace
    /// All, while the width stays the same. The toggle text shows "-" when expanded and "+" when
    /// collapsed.
    /// </summary>
    private void optionsExpandedChanged()
    {
      if (_optionsExpanded)
      {
        pnlOptions.Visible = true;
        grpBoxCollapsedOptions.Visible = false;
				btnSearchNext.Top = pnlOptions.Bottom + 5;
				btnReplace.Top = pnlOptions.Bottom + 5;
				btnReplaceAll.Top = pnlOptions.Bottom + 5;
        this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, btnReplaceAll.Bottom + 5);
        btnExpandCollapseOptions.Text = "-";
      }
      else
      {
        pnlOptions.Visible = false;
        grpBoxCollapsedOptions.Visible = true;
        btnSearchNext.Top = lblOptions.Bottom + 5;
        btnReplace.Top = lblOptions.Bottom + 5;
        btnReplaceAll.Top = lblOptions.Bottom + 5;
        this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, btnReplaceAll.Bottom + 5);
        btnExpandCollapseOptions.Text = "+";
      }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // The designer container is disposed only on an explicit Dispose, not during finalization.
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSearchReplace));
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.txtSearchValue = new System.Windows.Forms.TextBox();
			this.txtReplaceValue = new System.Windows.Forms.TextBox();
			this.btnSearchNext = new System.Windows.Forms.Button();
			this.btnReplace = new System.Windows.Forms.Button();
			this.btnReplaceAll = new System.Windows.Forms.Button();
			this.btnExpandCollapseOptions = new System.Windows.Forms.Button();
			this.lblOptions = new System.Windows.Forms.Label();
			this.grpBoxCollapsedOptions = new System.Windows.Forms.GroupBox();
			this.pnlOptions = new System.Windows.Forms.Panel();
			this.chkForward = new System.Windows.Forms.CheckBox();
			this.cmbCompareType = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.cmbColumns = new System.Windows.Forms.ComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.chkMatchCase = new System.Windows.Forms.CheckBox();
			this.pnlOptions.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// txtSearchValue
			// 
			resources.ApplyResources(this.txtSearchValue, "txtSearchValue");
			this.txtSearchValue.Name = "txtSearchValue";
			// 
			// txtReplaceValue
			// 
			resources.ApplyResources(this.txtReplaceValue, "txtReplaceValue");
			this.txtReplaceValue.Name = "txtReplaceValue";
			// 
			// btnSearchNext
			// 
			resources.ApplyResources(this.btnSearchNext, "btnSearchNext");
			this.btnSearchNext.Name = "btnSearchNext";
			this.btnSearchNext.UseVisualStyleBackColor = true;
			// 
			// btnReplace
			// 
			resources.ApplyResources(this.btnReplace, "btnReplace");
			this.btnReplace.Name = "btnReplace";
			this.btnReplace.UseVisualStyleBackColor = true;
			// 
			// btnReplaceAll
			// 
			resources.ApplyResources(this.btnReplaceAll, "btnReplaceAll");
			this.btnReplaceAll.Name = "btnReplaceAll";
			this.btnReplaceAll.UseVisualStyleBackColor = true;
			// 
			// btnExpandCollapseOptions
			// 
			resources.ApplyResources(this.btnExpandCollapseOptions, "btnExpandCollapseOptions");
			this.btnExpandCollapseOptions.Name = "btnExpandCollapseOptions";
			this.btnExpandCollapseOptions.UseVisualStyleBackColor = true;
			// 
			// lblOptions
			// 
			resources.ApplyResources(this.lblOptions, "lblOptions");
			this.lblOptions.ForeColor = System.Drawing.Color.Blue;
			this.lblOptions.Name = "lblOptions";
			// 
			// grpBoxCollapsedOptions
			// 
			resources.ApplyResources(this.grpBoxCollapsedOptions, "grpBoxCollapsedOptions");
			this.grpBoxCollapsedOptions.Name = "grpBoxCollapsedOptions";
			this.grpBoxCollapsedOptions.TabStop = false;
			// 
			// pnlOptions
			// 
			this.pnlOptions.Controls.Add(this.chkForward);
			this.pnlOptions.Controls.Add(this.cmbCompareType);
			this.pnlOptions.Controls.Add(this.label6);
			this.pnlOptions.Controls.Add(this.cmbColumns);
			this.pnlOptions.Controls.Add(this.label7);
			this.pnlOptions.Controls.Add(this.chkMatchCase);
			resources.ApplyResources(this.pnlOptions, "pnlOptions");
			this.pnlOptions.Name = "pnlOptions";
			// 
			// chkForward
			// 
			resources.ApplyResources(this.chkForward, "chkForward");
			this.chkForward.Name = "chkForward";
			this.chkForward.UseVisualStyleBackColor = true;
			// 
			// cmbCompareType
			// 
			this.cmbCompareType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbCompareType.FormattingEnabled = true;
			resources.ApplyResources(this.cmbCompareType, "cmbCompareType");
			this.cmbCompareType.Name = "cmbCompareType";
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// cmbColumns
			// 
			this.cmbColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbColumns.FormattingEnabled = true;
			resources.ApplyResources(this.cmbColumns, "cmbColumns");
			this.cmbColumns.Name = "cmbColumns";
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// chkMatchCase
			// 
			resources.ApplyResources(this.chkMatchCase, "chkMatchCase");
			this.chkMatchCase.Name = "chkMatchCase";
			this.chkMatchCase.UseVisualStyleBackColor = true;
			// 
			// frmSearchReplace
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.pnlOptions);
			this.Controls.Add(this.grpBoxCollapsedOptions);
			this.Controls.Add(this.lblOptions);
			this.Controls.Add(this.btnExpandCollapseOptions);
			this.Controls.Add(this.btnReplaceAll);
			this.Controls.Add(this.btnReplace);
			this.Controls.Add(this.btnSearchNext);
			this.Controls.Add(this.txtReplaceValue);
			this.Controls.Add(this.txtSearchValue);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Name = "frmSearchReplace";
			this.pnlOptions.ResumeLayout(false);
			this.pnlOptions.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
