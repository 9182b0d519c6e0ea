/*
 * A Windows Forms user control for editing a portfolio legend's title, subtitle, two axis captions
 * and two check-box options. Init and InitTextFromDescription copy values from a
 * PortfolioPresentationDescription into the controls while _initializing is set, so no
 * notifications fire; GetSettings writes the current values back. A typed edit in a focused text
 * box sets _textChanged and unchecks the default-text box, and LegendChanged is raised only when
 * Return is pressed or focus leaves after such an edit. Toggling the object-count box raises
 * LegendChanged at once, and checking the default-text box raises SetDefaultTextClicked.
 */
namespace SymeLor.GeoMarketing.Gui.Presentations
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

    using SymeLor.GeoMarketing.Api;

    internal class PortfolioLegendControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// A public delegate field rather than an event, so outside code can assign or invoke it
		/// directly; raiseLegendChanged passes null as the EventArgs.
		/// </summary>
		public EventHandler	LegendChanged;

		private System.Windows.Forms.TextBox tbSubTitle;
		private System.Windows.Forms.TextBox tbTitle;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.CheckBox ckbObjectCount;
		private System.Windows.Forms.TextBox tbYAxis;
		private System.Windows.Forms.ToolTip toolTip1;


		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;


		/// <summary>
		/// The font settings live only in these fields; no control in this class reads or edits
		/// them.
		/// </summary>
		[NonSerialized] private RgFont	_titleFont = new RgFont();						
		[NonSerialized] private RgFont	_subTitleFont = new RgFont();						
		[NonSerialized] private RgFont	_legendTextFont = new RgFont();
		[NonSerialized] private RgFont	_axisTextFont = new RgFont();
		private System.Windows.Forms.TextBox tbXAxis;
		private CheckBox ckbDefaultText;

		/// <summary>
		/// True while Init or InitTextFromDescription copy values in; it suppresses LegendChanged
		/// and SetDefaultTextClicked and stops TextChanged from marking an edit.
		/// </summary>
		private bool	_initializing;
		/// <summary>
		/// Set by an edit in a focused text box; cleared when a text box gains focus and after the
		/// pending change has been raised.
		/// </summary>
		private bool	_textChanged = false;

		public event EventHandler SetDefaultTextClicked;  


		public PortfolioLegendControl()
        {
            this.InitializeComponent();
            // When GuiManager.Instance is null, the control keeps its resource-loaded text and no
            // handlers are attached, so it never raises LegendChanged or SetDefaultTextClicked.
            if (GuiManager.Instance == null)
            {
                return;
            }
            this.tbTitle.Text = GuiManager.StringTable.Get("DefaultTitle");
            this.tbSubTitle.Text = GuiManager.StringTable.Get("DefaultSubTitle");
            this.tbXAxis.Text = GuiManager.StringTable.Get("DefaultXAxis");
            this.tbYAxis.Text = GuiManager.StringTable.Get("DefaultYAxis");

            // Handle Events
            this.ckbDefaultText.CheckedChanged += new System.EventHandler(this.handle_ckbDefaultText_CheckedChanged);
            this.ckbObjectCount.CheckedChanged += new System.EventHandler(this.handle_ckbObjectCount_CheckedChanged);

            // The same four handlers serve all four text boxes, so _textChanged is one flag shared
            // by the whole group.
            this.tbTitle.GotFocus += new EventHandler(handle_textbox_GotFocus);
            this.tbTitle.LostFocus += new EventHandler(handle_textbox_LostFocus);
            this.tbTitle.KeyDown += new KeyEventHandler(handle_textbox_KeyDown);
            this.tbTitle.TextChanged += new EventHandler(handle_textbox_TextChanged);

            this.tbSubTitle.GotFocus += new EventHandler(handle_textbox_GotFocus);
            this.tbSubTitle.LostFocus += new EventHandler(handle_textbox_LostFocus);
            this.tbSubTitle.KeyDown += new KeyEventHandler(handle_textbox_KeyDown);
            this.tbSubTitle.TextChanged += new EventHandler(handle_textbox_TextChanged);

            this.tbXAxis.GotFocus += new EventHandler(handle_textbox_GotFocus);
            this.tbXAxis.LostFocus += new EventHandler(handle_textbox_LostFocus);
            this.tbXAxis.KeyDown += new KeyEventHandler(handle_textbox_KeyDown);
            this.tbXAxis.TextChanged += new EventHandler(handle_textbox_TextChanged);

            this.tbYAxis.GotFocus += new EventHandler(handle_textbox_GotFocus);
            this.tbYAxis.LostFocus += new EventHandler(handle_textbox_LostFocus);
            this.tbYAxis.KeyDown += new KeyEventHandler(handle_textbox_KeyDown);
            this.tbYAxis.TextChanged += new EventHandler(handle_textbox_TextChanged);
        }

		public void Init(PortfolioPresentationDescription description)
		{
			// Setting the check boxes below fires their CheckedChanged handlers, which skip
			// raising anything while this flag is set.
			_initializing = true;

			// Any exception from the description is swallowed, which leaves the remaining
			// properties unassigned; finally still clears the flag.
			try
			{
				Title				= description.LegendTitle;
				SubTitle			= description.LegendSubtitle;
				XAxisText			= description.xLegendAxisCaption;
				YAxisText			= description.yLegendAxisCaption;
                UseDefaultText      = description.UseDefaultLegendText;
                ShowObjectCounts    = description.ShowLegendObjectCounts;
			}
			catch {}
			finally
			{
				_initializing = false;
			}
		}

		public PortfolioPresentationDescription GetSettings(PortfolioPresentationDescription description)
		{
			// The passed description is filled in and returned; whether the caller's own instance
			// changes depends on whether the type is a class or a struct.
			PortfolioPresentationDescription fields = description;

			fields.LegendTitle				= Title;
			fields.LegendSubtitle			= SubTitle;
			fields.xLegendAxisCaption		= XAxisText;
			fields.yLegendAxisCaption		= YAxisText;
			fields.ShowLegendObjectCounts	= ShowObjectCounts;
            fields.UseDefaultLegendText     = UseDefaultText;
		
			return fields;
		}

        /// <summary>
        /// Unlike Init, this leaves both check boxes as they are and copies only the four texts.
        /// </summary>
        public void InitTextFromDescription(PortfolioPresentationDescription description)
        {
            _initializing = true;

            try
            {
                Title = description.LegendTitle;
                SubTitle = description.LegendSubtitle;
                XAxisText = description.xLegendAxisCaption;
                YAxisText = description.yLegendAxisCaption;
            }
            catch { }
            finally
            {
                _initializing = false;
            }
        }

        /// <summary>
        /// Always reads false and ignores any assignment.
        /// </summary>
        public bool ShowLegend
		{
			get { return false; }
			set
			{
				return;
			}
		}

		public string Title
		{
			get
			{
				return tbTitle.Text;
			}
			set
			{
				tbTitle.Text = value;
			}
		}

		public string SubTitle
		{
			get
			{
				return tbSubTitle.Text;
			}
			set
			{
				tbSubTitle.Text = value;			
			}
		}

		[Browsable(false),
			DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public RgFont TitleFont
		{
			get
			{
				return _titleFont;
			}
			set
			{
				_titleFont = value;			
			}
		}

		[Browsable(false),
			DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public RgFont SubTitleFont
		{
			get
			{
				return _subTitleFont;
			}
			set
			{
				_subTitleFont = value;			
			}
		}

		[Browsable(false),
			DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public RgFont LegendTextFont
		{
			get
			{
				return _legendTextFont;
			}
			set
			{
				_legendTextFont = value;			
			}
		}
		
		
		[Browsable(false),
			DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public RgFont AxisTextFont
		{
			get
			{
				return _axisTextFont;
			}
			set
			{
				_axisTextFont = value;			
			}
		}

        public string XAxisText {
            get
            {
                return this.tbXAxis.Text;
            }
            set
            {
                this.tbXAxis.Text = value;
            }
        }

		public string YAxisText
		{
			get
			{
				return this.tbYAxis.Text;
			}
			set
			{
				this.tbYAxis.Text = value;
			}
		}

        public bool UseDefaultText
        {
            get
            {
                return this.ckbDefaultText.Checked;
            }
            set
            {
                this.ckbDefaultText.Checked = value;
            }
        }

		public bool ShowObjectCounts
		{
			get
			{
				return this.ckbObjectCount.Checked;
			}
			set
			{
				this.ckbObjectCount.Checked = value;			
			}
		}

        public bool HasAnyTextboxFocus()
        {
            return ((this.tbTitle.Focused || this.tbSubTitle.Focused || this.tbXAxis.Focused || this.tbYAxis.Focused));
        }

		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}


		/// <summary>
		/// Starts from the mouse position in screen coordinates and pulls it back if c would run
		/// past the right or bottom edge of this control's screen. For example, with a right edge
		/// of 1920, a width of 300 and a mouse X of 1800, 2100 exceeds 1920, so X becomes 1920 -
		/// 350 = 1570.
		/// </summary>
		private Point getLocation(Control c)
		{
			Point p = System.Windows.Forms.Control.MousePosition;
			if (p.X + c.Width > Screen.FromControl(this).Bounds.Right)
			{
				p.X = Screen.FromControl(this).Bounds.Right - (c.Width + 50);
			}
			if (p.Y + c.Height > Screen.FromControl(this).Bounds.Bottom)
			{
				p.Y = Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);
			}
			return p;
		}

		
		// NOTE: The following procedure is required by the Designer
		// It can be modified using the Designer.	
		// Do not modify it using the code editor.
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PortfolioLegendControl));
            this.tbSubTitle = new System.Windows.Forms.TextBox();
            this.tbTitle = new System.Windows.Forms.TextBox();
            this.tbYAxis = new System.Windows.Forms.TextBox();
            this.tbXAxis = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.ckbObjectCount = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.ckbDefaultText = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // tbSubTitle
            // 
            resources.ApplyResources(this.tbSubTitle, "tbSubTitle");
            this.tbSubTitle.BackColor = System.Drawing.Color.White;
            this.tbSubTitle.Name = "tbSubTitle";
            this.toolTip1.SetToolTip(this.tbSubTitle, resources.GetString("tbSubTitle.ToolTip"));
            // 
            // tbTitle
            // 
            resources.ApplyResources(this.tbTitle, "tbTitle");
            this.tbTitle.BackColor = System.Drawing.Color.White;
            this.tbTitle.Name = "tbTitle";
            this.toolTip1.SetToolTip(this.tbTitle, resources.GetString("tbTitle.ToolTip"));
            // 
            // tbYAxis
            // 
            resources.ApplyResources(this.tbYAxis, "tbYAxis");
            this.tbYAxis.BackColor = System.Drawing.Color.White;
            this.tbYAxis.Name = "tbYAxis";
            this.toolTip1.SetToolTip(this.tbYAxis, resources.GetString("tbYAxis.ToolTip"));
            // 
            // tbXAxis
            // 
            resources.ApplyResources(this.tbXAxis, "tbXAxis");
            this.tbXAxis.BackColor = System.Drawing.Color.White;
            this.tbXAxis.Name = "tbXAxis";
            this.toolTip1.SetToolTip(this.tbXAxis, resources.GetString("tbXAxis.ToolTip"));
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
            // ckbObjectCount
            // 
            resources.ApplyResources(this.ckbObjectCount, "ckbObjectCount");
            this.ckbObjectCount.Checked = true;
            this.ckbObjectCount.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckbObjectCount.Name = "ckbObjectCount";
            // 
            // ckbDefaultText
            // 
            resources.ApplyResources(this.ckbDefaultText, "ckbDefaultText");
            this.ckbDefaultText.Checked = true;
            this.ckbDefaultText.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckbDefaultText.Name = "ckbDefaultText";
            // 
            // PortfolioLegendControl
            // 
            this.Controls.Add(this.ckbDefaultText);
            this.Controls.Add(this.ckbObjectCount);
            this.Controls.Add(this.tbYAxis);
            this.Controls.Add(this.tbXAxis);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.tbSubTitle);
            this.Controls.Add(this.tbTitle);
            this.MinimumSize = new System.Drawing.Size(180, 170);
            this.Name = "PortfolioLegendControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		private void raiseLegendChanged()
		{
			// Nothing is raised without a subscriber or during initialization.
			if (LegendChanged != null && !_initializing)
			{
				LegendChanged(this, null);
			}
		}
      
		/// <summary>
		/// Toggling object counts raises at once, unlike text edits, which wait for Return or loss
		/// of focus.
		/// </summary>
		private void handle_ckbObjectCount_CheckedChanged(object sender, EventArgs e)
		{
			this.raiseLegendChanged();
		}

        private void handle_ckbDefaultText_CheckedChanged(object sender, EventArgs e)
        {
            if (this._initializing)
            {
                return;
            }
            // Only the change to checked notifies; unchecking, including the automatic uncheck
            // caused by a text edit, raises nothing.
            if (this.ckbDefaultText.Checked == true && this.SetDefaultTextClicked != null)
            {
                this.SetDefaultTextClicked(this, null);
            }
        }

        private void handle_textbox_KeyDown(object sender, KeyEventArgs e)
        {
            // Return with no pending edit does nothing, so repeated Return presses raise only once
            // per edit.
            if (e.KeyCode == Keys.Return && this._textChanged) 
            {
                this.raiseLegendChanged();
                this._textChanged = false;
            }
        }

        private void handle_textbox_GotFocus(object sender, EventArgs e)
        {
            // Clearing on entry means only edits made during the current focus visit count.
            this._textChanged = false;
        }

        private void handle_textbox_LostFocus(object sender, EventArgs e)
        {
            if (this._textChanged)
            {
                this.raiseLegendChanged();
                this._textChanged = false;
            }
        }

        private void handle_textbox_TextChanged(object sender, EventArgs e)
        {
            if (this._initializing)
            {
                return;
            }
            // Only edits made while the box has focus count, so Text assignments through the
            // properties neither mark a change nor uncheck default text. The uncheck below fires
            // handle_ckbDefaultText_CheckedChanged, which ignores the unchecked state.
            if (sender is TextBox && ((TextBox) sender).Focused)
            {
                this._textChanged = true;
                this.ckbDefaultText.Checked = false;
            }
        }
	}
}
