/*
 * Shows a modal dialog with a tree of project folders and project files, used either to pick an
 * existing project file or to name a new one inside a chosen folder. Init must run before the
 * dialog is shown: it sets the mode and builds the tree by walking the folder hierarchy. When a
 * file node is selected, its name is copied into the text box, and double-clicking a file node
 * runs the same checks as OK. After OK, the caller reads SelectedFile in open mode or calls
 * GetNewProjectFile in create mode.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Gui
{
	internal class frmCSOpenProject : DefaultModalFormBase
	{
		private Infragistics.Win.UltraWinTree.UltraTree ultraTree1;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtFilename;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// True when the dialog names a new project, false when it opens an existing one; Init sets
		/// it, and btnOK_Click and the text box's read-only state depend on it.
		/// </summary>
		private bool _CreateProject;
		private Infragistics.Win.UltraWinTree.UltraTreeNode _MouseDownNode;	// used to check for doubleclick on project file

		public frmCSOpenProject()
		{
			InitializeComponent();
		
			// Extended selection allows several nodes to be selected, but every reader of the
			// selection looks only at SelectedNodes[0].
			this.ultraTree1.Override.SelectionType = Infragistics.Win.UltraWinTree.SelectType.Extended;
			this.ultraTree1.AfterSelect += new Infragistics.Win.UltraWinTree.AfterNodeSelectEventHandler(ultraTree1_AfterSelect);
			this.ultraTree1.MouseDown += new MouseEventHandler(ultraTree1_MouseDown);
			this.ultraTree1.DoubleClick += new EventHandler(ultraTree1_DoubleClick);

			InitStrings();

			base.HelpTopic = "CSOpenProject.htm";
		}

		public void Init(CSProjectFolder fldr, bool CreateProject)
		{
			this._CreateProject = CreateProject;
			// The text box is cleared here because the designer fills it with placeholder text.
			this.txtFilename.Text = "";

			if (!this._CreateProject)
			{
				txtFilename.ReadOnly = true;
				this.Text = GuiManager.StringTable.Get("DlgCaption_OpenProject");
			}
			else
			{
				this.Text = GuiManager.StringTable.Get("DlgCaption_NewProject");
			}

			// Passing null makes AddFolderToTree create the root node for fldr, so the tree always
			// has a root at Nodes[0] after this call.
			AddFolderToTree(fldr, null);
		}

		/// <summary>
		/// Returns null when nothing is selected or when the first selected node is a folder.
		/// </summary>
		public CSProjectFile SelectedFile
		{
			get 
			{
				if (this.ultraTree1.SelectedNodes.Count == 0)
					return null;

				if (this.ultraTree1.SelectedNodes[0].Tag is CSProjectFile)
					return (CSProjectFile)this.ultraTree1.SelectedNodes[0].Tag;
				else
					return null;
			}
		}

		/// <summary>
		/// Expects Init to have run, because Nodes[0] must exist. If nothing is selected, the root
		/// folder is used. If a folder is selected, that folder is used. If a file is selected, its
		/// parent folder is used. The file name is the raw text-box text, which is not checked
		/// here.
		/// </summary>
		public void GetNewProjectFile(out CSProjectFolder cspf, out string Filename)
		{
			cspf		= null;
			Filename	= "";

			Infragistics.Win.UltraWinTree.UltraTreeNode utParentNode = this.ultraTree1.Nodes[0];

			if (this.ultraTree1.SelectedNodes.Count == 0)
			{
				cspf = (CSProjectFolder)utParentNode.Tag;
			}
			else
			{
				if (this.ultraTree1.SelectedNodes[0].Tag is CSProjectFolder)
					cspf = (CSProjectFolder)this.ultraTree1.SelectedNodes[0].Tag;
				else if (this.ultraTree1.SelectedNodes[0].Tag is CSProjectFile)
					cspf = (CSProjectFolder)this.ultraTree1.SelectedNodes[0].Parent.Tag;
			}

			Filename = this.txtFilename.Text;
		}

		/// <summary>
		/// Recursive: for each subfolder it adds a node and descends into it before adding that
		/// folder's files, so subfolders come before files at every level. Every node's Tag holds
		/// its CSProjectFolder or CSProjectFile, and the tree's other methods rely on this.
		/// </summary>
		private void AddFolderToTree(CSProjectFolder fldr, Infragistics.Win.UltraWinTree.UltraTreeNode utParentNode)
		{
			if (utParentNode == null)
			{
				utParentNode = new Infragistics.Win.UltraWinTree.UltraTreeNode(GuiManager.StringTable.Get("str_Projects"),
																	GuiManager.StringTable.Get("str_Projects"));
				utParentNode.Tag = fldr;
				utParentNode.Override.NodeAppearance.Image		= Properties.Resources.FolderClosed;
				utParentNode.Override.ExpandedNodeAppearance.Image		= Properties.Resources.FolderOpen;

				this.ultraTree1.Nodes.Add(utParentNode);
			}

			for (int i = 0; i < fldr.Folders.Length; i++)
			{
				Infragistics.Win.UltraWinTree.UltraTreeNode newnode = new Infragistics.Win.UltraWinTree.UltraTreeNode(fldr.Folders[i].Name, fldr.Folders[i].Name);
				newnode.Tag = fldr.Folders[i];
				newnode.Override.NodeAppearance.Image = Properties.Resources.FolderClosed;
				newnode.Override.ExpandedNodeAppearance.Image = Properties.Resources.FolderOpen;
				
				utParentNode.Nodes.Add(newnode);
				this.AddFolderToTree(fldr.Folders[i], newnode);
			}

			// add the files to the tree
			for (int i = 0; i < fldr.ProjectFiles.Length; i++)
			{
				Infragistics.Win.UltraWinTree.UltraTreeNode newnode = new Infragistics.Win.UltraWinTree.UltraTreeNode(fldr.ProjectFiles[i].Filename, fldr.ProjectFiles[i].Filename);
				newnode.Tag = fldr.ProjectFiles[i];

				utParentNode.Nodes.Add(newnode);
			}
		}

		/// <summary>
		/// Create mode needs a non-empty file name, and open mode needs a selected file. If a check
		/// fails, a message is shown and the dialog stays open.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (this._CreateProject)
				{
					if (this.txtFilename.Text == string.Empty)
					{
						GuiMessages.ShowMessage(GuiManager.StringTable.Get("Msg_ProjectFilenameRequired"));
						return;
					}
				}
				else
				{
					if (this.SelectedFile == null)
					{
						GuiMessages.ShowMessage(GuiManager.StringTable.Get("Msg_SelectProjectFile"));
						return;
					}
				}

				// Setting DialogResult closes the modal dialog.
				this.DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.DialogResult = DialogResult.Cancel;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void InitStrings()
		{
			this.btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			this.btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
		}

		private void ultraTree1_MouseDown(object sender, MouseEventArgs e)
		{
			try
			{
				// DoubleClick carries no coordinates, so the node under the pointer is recorded
				// here. It is null when the press lands on empty space.
				this._MouseDownNode	= this.ultraTree1.GetNodeFromPoint(e.X, e.Y);
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void ultraTree1_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				if (this._MouseDownNode != null && this._MouseDownNode.Tag is CSProjectFile)			// only open the dialog if a project file was double clicked
				{
					// Goes through the OK validation, so the dialog closes only when that
					// validation passes.
					this.btnOK_Click(this, new EventArgs());
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void ultraTree1_AfterSelect(object sender, Infragistics.Win.UltraWinTree.SelectEventArgs e)
		{
			try
			{
				CSProjectFile cspf = this.SelectedFile;
				// In create mode, picking a file overwrites any typed name with that file's name,
				// for example a file named "Nord" puts "Nord" in the box. Picking a folder clears
				// the box.
				this.txtFilename.Text = (cspf == null) ? "" : cspf.Filename;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Releases the designer's components container before the base form is disposed.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            Infragistics.Win.UltraWinTree.UltraTreeColumnSet ultraTreeColumnSet1 = new Infragistics.Win.UltraWinTree.UltraTreeColumnSet();
            this.ultraTree1 = new Infragistics.Win.UltraWinTree.UltraTree();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.txtFilename = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTree1)).BeginInit();
            this.SuspendLayout();
            // 
            // ultraTree1
            // 
            this.ultraTree1.ColumnSettings.RootColumnSet = ultraTreeColumnSet1;
            this.ultraTree1.Location = new System.Drawing.Point(2, 3);
            this.ultraTree1.Name = "ultraTree1";
            this.ultraTree1.Size = new System.Drawing.Size(294, 168);
            this.ultraTree1.TabIndex = 0;
            // 
            // btnOK
            // 
            this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnOK.Location = new System.Drawing.Point(139, 196);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnCancel.Location = new System.Drawing.Point(220, 196);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Abbrechen";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(2, 177);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 16);
            this.label1.TabIndex = 3;
            this.label1.Text = "Projektname:";
            // 
            // txtFilename
            // 
            this.txtFilename.Location = new System.Drawing.Point(76, 174);
            this.txtFilename.Name = "txtFilename";
            this.txtFilename.Size = new System.Drawing.Size(219, 20);
            this.txtFilename.TabIndex = 4;
            this.txtFilename.Text = "textBox1";
            // 
            // frmCSOpenProject
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(298, 222);
            this.Controls.Add(this.txtFilename);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.ultraTree1);
            this.Name = "frmCSOpenProject";
            this.Text = "Projekt öffnen";
            ((System.ComponentModel.ISupportInitialize)(this.ultraTree1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
