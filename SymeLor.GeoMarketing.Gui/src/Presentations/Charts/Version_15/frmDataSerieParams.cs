/*
 * Modal dialog for choosing a data series type from an image list, optionally together with a line
 * or area brush picked by clicking a preview panel. The caller calls Init with labels, image keys,
 * an image list and the preselected index. It may then call SetExtControlVisibility(LineAreaColor)
 * and set LineAreaColor before showing the dialog. Afterwards it reads SelectedIndex or
 * SelectedItem and LineAreaColor. The constructor hides the colour panel by default.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using SymeLor.GeoMarketing.Api;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Presentations.Charts.Version_15
{
	/// <summary>
	/// Summary description for frmDataSerieParams.
	/// </summary>
	internal class frmDataSerieParams : SymeLor.GeoMarketing.Shared.DefaultModalFormBase
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Variablen
    /// <summary>
    /// Flag values can be combined. None hides every extra control.
    /// </summary>
    [Flags]
    internal enum ExtControlVisibility
    {
      None             = 0,
      LineAreaColor    = 1,
    }

		private ChooseDataSeriesTypeControl chooseDataSeriesTypeControl1;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Label label1;
    /// <summary>
    /// Starts as a new brush so the preview has something to paint. If it is set to null, both
    /// painting and picking in the preview are skipped.
    /// </summary>
    private RgBrush _lineAreaColor = new RgBrush();
    private System.Windows.Forms.Panel pnlLineAreaColorSelection;
    private System.Windows.Forms.Panel pnlLineAreaColorPreview;
    private System.Windows.Forms.Label label2;
		#endregion // Variablen

		public frmDataSerieParams()
		{
			InitializeComponent();

			// Without a GuiManager instance the constructor stops here: no strings, help topic or
			// event handlers are set up, and the colour panel keeps its designer visibility.
			if (GuiManager.Instance == null) return;

			this.HelpTopic = "diagramme.htm#datenreihen_einstellen";

			initStrings();

			btnOk.Click +=new EventHandler(handle_btnOk_Click);
			btnCancel.Click +=new EventHandler(handle_btnCancel_Click);

      pnlLineAreaColorPreview.Paint += new PaintEventHandler(handle_pnlLineAreaColorPreview_Paint);
      pnlLineAreaColorPreview.Click += new EventHandler(handle_pnlLineAreaColorPreview_Click);

      SetExtControlVisibility(ExtControlVisibility.None);
		}

    /// <summary>
    /// Shows or hides the colour panel, moves both buttons 4 px below the last visible control, and
    /// sets the form height to 4 px below the OK button. Flags other than LineAreaColor have no
    /// effect.
    /// </summary>
    public void SetExtControlVisibility(ExtControlVisibility ecVisibility)
    {
      if (ecVisibility == ExtControlVisibility.None)
      { // standard
        this.pnlLineAreaColorSelection.Visible = false;
        this.btnOk.Location = new Point(this.btnOk.Left, this.chooseDataSeriesTypeControl1.Bottom + 4);
        this.btnCancel.Location = new Point(this.btnCancel.Left, this.chooseDataSeriesTypeControl1.Bottom + 4);
        this.Size = new Size(this.Width, this.btnOk.Bottom + 4);

        return;
      }
      if ((ecVisibility & ExtControlVisibility.LineAreaColor) != ExtControlVisibility.None)
      {
        this.pnlLineAreaColorSelection.Visible = true;
        this.btnOk.Location = new Point(this.btnOk.Left, this.pnlLineAreaColorSelection.Bottom + 4);
        this.btnCancel.Location = new Point(this.btnCancel.Left, this.pnlLineAreaColorSelection.Bottom + 4);
        this.Size = new Size(this.Width, this.btnOk.Bottom + 4);
      }
    }

		public void Init(string[] displayStrings, string[] imageKeys, ImageList imageList, int indexOfSelected)
		{
			chooseDataSeriesTypeControl1.Init(displayStrings, imageKeys, imageList, indexOfSelected);
		}

		public System.Windows.Forms.ListViewItem SelectedItem
		{
			get{ return chooseDataSeriesTypeControl1.SelectedItem; }
		}

		public int SelectedIndex
		{
			get{ return chooseDataSeriesTypeControl1.SelectedIndex; }
		}

    public RgBrush LineAreaColor
    {
      get { return _lineAreaColor; }
      set { _lineAreaColor = value; }
    }

		public void Clear()
		{
			chooseDataSeriesTypeControl1.Clear();
		}

		private void initStrings()
		{
			btnOk.Text = GuiStrings.ButtonText_OK;
			btnCancel.Text = GuiStrings.ButtonText_Cancel;
		}

		private void handle_btnOk_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		private void handle_btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

    private void handle_pnlLineAreaColorPreview_Click(object sender, EventArgs e)
    {
      if (_lineAreaColor == null) return;

      // A null result leaves the current brush unchanged. A new brush replaces it and the preview
      // is repainted at once.
      RgBrush br = Dialogs.PickBrush(this.ParentForm, this, _lineAreaColor);
      if (br != null)
      {
        _lineAreaColor = br;
        this.pnlLineAreaColorPreview.Refresh();
      }
    }

    private void handle_pnlLineAreaColorPreview_Paint(object sender, PaintEventArgs e)
    {
      const PreviewBackground mode =
        PreviewBackground.None;

      if (_lineAreaColor == null) return;

      // Clipping to the panel bounds keeps DrawTo from painting outside the preview area.
      e.Graphics.SetClip(new Rectangle(0, 0, this.pnlLineAreaColorPreview.Width, this.pnlLineAreaColorPreview.Height));
      try
      {
        _lineAreaColor.DrawTo(e.Graphics, mode);
      }
      catch
      {
      }
      finally
      {
        // Runs in finally so the clip is restored even when drawing fails.
        e.Graphics.ResetClip();
      }
    }

		#region Vom Windows Form-Designer generierter Code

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
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDataSerieParams));
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.pnlLineAreaColorSelection = new System.Windows.Forms.Panel();
      this.pnlLineAreaColorPreview = new System.Windows.Forms.Panel();
      this.label2 = new System.Windows.Forms.Label();
      this.chooseDataSeriesTypeControl1 = new SymeLor.GeoMarketing.Gui.Presentations.Charts.Version_15.ChooseDataSeriesTypeControl();
      this.pnlLineAreaColorSelection.SuspendLayout();
      this.SuspendLayout();
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      resources.ApplyResources(this.btnCancel, "btnCancel");
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // btnOk
      // 
      resources.ApplyResources(this.btnOk, "btnOk");
      this.btnOk.Name = "btnOk";
      this.btnOk.UseVisualStyleBackColor = true;
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // pnlLineAreaColorSelection
      // 
      this.pnlLineAreaColorSelection.Controls.Add(this.pnlLineAreaColorPreview);
      this.pnlLineAreaColorSelection.Controls.Add(this.label2);
      resources.ApplyResources(this.pnlLineAreaColorSelection, "pnlLineAreaColorSelection");
      this.pnlLineAreaColorSelection.Name = "pnlLineAreaColorSelection";
      // 
      // pnlLineAreaColorPreview
      // 
      this.pnlLineAreaColorPreview.BackColor = System.Drawing.SystemColors.Window;
      this.pnlLineAreaColorPreview.Cursor = System.Windows.Forms.Cursors.Hand;
      resources.ApplyResources(this.pnlLineAreaColorPreview, "pnlLineAreaColorPreview");
      this.pnlLineAreaColorPreview.Name = "pnlLineAreaColorPreview";
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // chooseDataSeriesTypeControl1
      // 
      resources.ApplyResources(this.chooseDataSeriesTypeControl1, "chooseDataSeriesTypeControl1");
      this.chooseDataSeriesTypeControl1.Name = "chooseDataSeriesTypeControl1";
      // 
      // frmDataSerieParams
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.pnlLineAreaColorSelection);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOk);
      this.Controls.Add(this.chooseDataSeriesTypeControl1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Name = "frmDataSerieParams";
      this.pnlLineAreaColorSelection.ResumeLayout(false);
      this.pnlLineAreaColorSelection.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

		}
		#endregion
	}
}
