namespace SymeLor.GeoMarketing.Gui
{
	partial class frmSetFormula
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ComboBox cb2;
		private System.Windows.Forms.ComboBox cb1;
		private System.Windows.Forms.Label lb2;
		private System.Windows.Forms.Label lb1;
		private System.Windows.Forms.TextBox tbFormula;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox cb4;
		private System.Windows.Forms.Label lb4;
		private System.Windows.Forms.ComboBox cb5;
		private System.Windows.Forms.Label lb5;
		private System.Windows.Forms.ComboBox cb3;
		private System.Windows.Forms.Label lb3;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		///  Required method for Designer support - do not modify
		///  the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSetFormula));
			this.label1 = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.button5 = new System.Windows.Forms.Button();
			this.button4 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.cb4 = new System.Windows.Forms.ComboBox();
			this.cb5 = new System.Windows.Forms.ComboBox();
			this.cb3 = new System.Windows.Forms.ComboBox();
			this.cb2 = new System.Windows.Forms.ComboBox();
			this.cb1 = new System.Windows.Forms.ComboBox();
			this.lb4 = new System.Windows.Forms.Label();
			this.lb5 = new System.Windows.Forms.Label();
			this.lb3 = new System.Windows.Forms.Label();
			this.lb2 = new System.Windows.Forms.Label();
			this.lb1 = new System.Windows.Forms.Label();
			this.tbFormula = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.label2 = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.CausesValidation = false;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Name = "btnOK";
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.button5);
			this.panel1.Controls.Add(this.button4);
			this.panel1.Controls.Add(this.button3);
			this.panel1.Controls.Add(this.button2);
			this.panel1.Controls.Add(this.button1);
			this.panel1.Controls.Add(this.cb4);
			this.panel1.Controls.Add(this.cb5);
			this.panel1.Controls.Add(this.cb3);
			this.panel1.Controls.Add(this.cb2);
			this.panel1.Controls.Add(this.cb1);
			this.panel1.Controls.Add(this.lb4);
			this.panel1.Controls.Add(this.lb5);
			this.panel1.Controls.Add(this.lb3);
			this.panel1.Controls.Add(this.lb2);
			this.panel1.Controls.Add(this.lb1);
			this.panel1.Name = "panel1";
			// 
			// button5
			// 
			resources.ApplyResources(this.button5, "button5");
			this.button5.Name = "button5";
			this.button5.UseVisualStyleBackColor = true;
			this.button5.Click += new System.EventHandler(this.btn_Clicked);
			// 
			// button4
			// 
			resources.ApplyResources(this.button4, "button4");
			this.button4.Name = "button4";
			this.button4.UseVisualStyleBackColor = true;
			this.button4.Click += new System.EventHandler(this.btn_Clicked);
			// 
			// button3
			// 
			resources.ApplyResources(this.button3, "button3");
			this.button3.Name = "button3";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += new System.EventHandler(this.btn_Clicked);
			// 
			// button2
			// 
			resources.ApplyResources(this.button2, "button2");
			this.button2.Name = "button2";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.btn_Clicked);
			// 
			// button1
			// 
			resources.ApplyResources(this.button1, "button1");
			this.button1.Name = "button1";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.btn_Clicked);
			// 
			// cb4
			// 
			resources.ApplyResources(this.cb4, "cb4");
			this.cb4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb4.FormattingEnabled = true;
			this.cb4.Name = "cb4";
			this.cb4.SelectedIndexChanged += new System.EventHandler(this.cb_SelectedIndexChanged);
			// 
			// cb5
			// 
			resources.ApplyResources(this.cb5, "cb5");
			this.cb5.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb5.FormattingEnabled = true;
			this.cb5.Name = "cb5";
			this.cb5.SelectedIndexChanged += new System.EventHandler(this.cb_SelectedIndexChanged);
			// 
			// cb3
			// 
			resources.ApplyResources(this.cb3, "cb3");
			this.cb3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb3.FormattingEnabled = true;
			this.cb3.Name = "cb3";
			this.cb3.SelectedIndexChanged += new System.EventHandler(this.cb_SelectedIndexChanged);
			// 
			// cb2
			// 
			resources.ApplyResources(this.cb2, "cb2");
			this.cb2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb2.FormattingEnabled = true;
			this.cb2.Name = "cb2";
			this.cb2.SelectedIndexChanged += new System.EventHandler(this.cb_SelectedIndexChanged);
			// 
			// cb1
			// 
			resources.ApplyResources(this.cb1, "cb1");
			this.cb1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb1.FormattingEnabled = true;
			this.cb1.Name = "cb1";
			this.cb1.SelectedIndexChanged += new System.EventHandler(this.cb_SelectedIndexChanged);
			// 
			// lb4
			// 
			resources.ApplyResources(this.lb4, "lb4");
			this.lb4.Name = "lb4";
			// 
			// lb5
			// 
			resources.ApplyResources(this.lb5, "lb5");
			this.lb5.Name = "lb5";
			// 
			// lb3
			// 
			resources.ApplyResources(this.lb3, "lb3");
			this.lb3.Name = "lb3";
			// 
			// lb2
			// 
			resources.ApplyResources(this.lb2, "lb2");
			this.lb2.Name = "lb2";
			// 
			// lb1
			// 
			resources.ApplyResources(this.lb1, "lb1");
			this.lb1.Name = "lb1";
			// 
			// tbFormula
			// 
			resources.ApplyResources(this.tbFormula, "tbFormula");
			this.tbFormula.BackColor = System.Drawing.SystemColors.Window;
			this.tbFormula.Name = "tbFormula";
			this.tbFormula.Validating += new System.ComponentModel.CancelEventHandler(this.tbFormula_Validating);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// listView1
			// 
			resources.ApplyResources(this.listView1, "listView1");
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
			this.listView1.FullRowSelect = true;
			this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.listView1.HideSelection = false;
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// columnHeader2
			// 
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// frmSetFormula
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.label2);
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.tbFormula);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label3);
			this.Name = "frmSetFormula";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmSetFormula_FormClosing);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.Button button5;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Label label2;
	}
}
