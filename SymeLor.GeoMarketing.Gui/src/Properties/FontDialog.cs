/*
 * A modal dialog around one FontControl with OK and Cancel buttons. Every property and method
 * forwards straight to that control, so the dialog keeps no font state of its own. Callers set
 * ChooseSize and EnableEffect, seed the control with Init and optionally InitExtraControls, show
 * the dialog, and then read SelectedFont.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Properties
{
	internal class FontDialog : SymeLor.GeoMarketing.Shared.DefaultModalFormBase
	{
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private FontControl fontControl1;

		private System.ComponentModel.IContainer components = null;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SymeLor.GeoMarketing.Api.RgFont SelectedFont
		{
			// Returns whatever the embedded control holds at the time of the call, not a copy kept
			// by the dialog.
			get { return fontControl1.SelectedFont;  }
		}

		[Browsable(false)]
		public bool ChooseSize
		{
			get { return fontControl1.SizeSelectionEnabled;  }
			set { fontControl1.SizeSelectionEnabled=value;  }
		}

		[Browsable(false)]
		public bool EnableEffect
		{
			get { return fontControl1.EnableEffect;  }
			set { fontControl1.EnableEffect=value;  }
		}

		public FontDialog()
		{
			InitializeComponent();
			this.HelpTopic = "schrift_formatieren.htm";
		}

		public void Init(SymeLor.GeoMarketing.Api.RgFont selectedFont)
		{
			// Assigns the font before calling the control's Init, so that Init runs with this font
			// already set.
			fontControl1.SelectedFont=selectedFont;
			fontControl1.Init();
		}

		public void InitExtraControls(FontControl.AlignmentParams alignmentParams, bool headingLevelVisible)
		{
			fontControl1.InitExtraControls(alignmentParams, headingLevelVisible);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The container is disposed only when disposing is true, while base.Dispose runs in
			// both cases.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FontDialog));
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.fontControl1 = new SymeLor.GeoMarketing.Gui.Properties.FontControl();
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
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Name = "btnOK";
			// 
			// fontControl1
			// 
			this.fontControl1.EnableEffect = true;
			resources.ApplyResources(this.fontControl1, "fontControl1");
			this.fontControl1.Name = "fontControl1";
			this.fontControl1.SizeSelectionEnabled = true;
			// 
			// FontDialog
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.fontControl1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Name = "FontDialog";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
