/*
 * Asks which changed layouts and layer structures should be saved, listing each one as a checked
 * checkbox node in a tree. Init must be called with the lists before the dialog is shown. Yes
 * collects the Tag of every checked top-level node into DocumentsToSave. Yes, No and Cancel each
 * close the dialog by setting its DialogResult. The J and N keys act as Yes and No on the form and
 * on each of its controls.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Shared;

using Infragistics.Win.UltraWinTree;
using System.Drawing;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Summary description for frmSaveDocuments.
	/// </summary>
	internal class frmSaveDocuments : SymeLor.GeoMarketing.Shared.DefaultModalFormBase
	{
		private System.Windows.Forms.Button btnYes;
		private System.Windows.Forms.Button btnNo;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;
		private Infragistics.Win.UltraWinTree.UltraTree ultraTree1;
		/// <summary>
		/// Stays null unless Yes is clicked, so after No or Cancel it is null rather than empty.
		/// </summary>
		private ProjectResource[] _DocumentsToSave;
		private System.Windows.Forms.Label label2;

		public frmSaveDocuments()
		{
			InitializeComponent();
			this.HelpTopic = "projekt_schliessen.htm";
			// Click handlers are wired here, not in InitializeComponent; Cancel also has its
			// DialogResult property set.
			btnYes.Click		+= new EventHandler(btnYes_Click);
			btnNo.Click			+= new EventHandler(btnNo_Click);
			btnCancel.Click		+= new EventHandler(btnCancel_Click);
			InitStrings();
		}

		private void InitStrings()
		{
			btnYes.Text				= GuiManager.StringTable.Get("ButtonText_Yes");			
			btnNo.Text				= GuiManager.StringTable.Get("ButtonText_No");			
			btnCancel.Text			= GuiManager.StringTable.Get("ButtonText_Cancel");			
		}

		/// <summary>
		/// Either argument may be null. Each inner array of DirtyLayerStructures must hold at least
		/// one layer, because element 0 becomes the checkable node and any further elements become
		/// its children.
		/// </summary>
		public void Init(Layout[] DirtyLayouts, Layer[][] DirtyLayerStructures)
		{
			ultraTree1.ImageTransparentColor = Color.Teal;
			ultraTree1.ShowRootLines        = false;
			ultraTree1.Override.SelectionType   = SelectType.ExtendedAutoDrag;
			ultraTree1.Override.NodeDoubleClickAction = NodeDoubleClickAction.ToggleExpansion;
			ultraTree1.Override.NodeSpacingBefore = 4;
			// Add space for CheckboxNodes
			ultraTree1.Override.ReserveCheckBoxSpace	= Infragistics.Win.DefaultableBoolean.True;

			UltraTreeNode newNode;
			if (DirtyLayouts != null)
			{
				for(int i=0; i<DirtyLayouts.Length; i++)
				{
					newNode = new UltraTreeNode(DirtyLayouts[i].Key, DirtyLayouts[i].Name);
					newNode.Override.NodeStyle = Infragistics.Win.UltraWinTree.NodeStyle.CheckBox;
					newNode.Override.NodeAppearance.Image = IconResources.document_earth_16;
					newNode.CheckedState = System.Windows.Forms.CheckState.Checked;
					newNode.Tag = DirtyLayouts[i];
					ultraTree1.Nodes.Add(newNode);
				}
			}
			if (DirtyLayerStructures != null)
			{
				for(int i=0; i<DirtyLayerStructures.Length; i++)
				{
					newNode = new UltraTreeNode(DirtyLayerStructures[i][0].Key, DirtyLayerStructures[i][0].Name);
					newNode.Override.NodeStyle = Infragistics.Win.UltraWinTree.NodeStyle.CheckBox;
					// Layer types other than these four get no icon.
					switch (DirtyLayerStructures[i][0].Type)
					{
						case LayerType.MapPoints:
							newNode.Override.NodeAppearance.Image = IconResources.LayerTypePoint_16;
							break;
						case LayerType.MapLines:
							newNode.Override.NodeAppearance.Image = IconResources.LayerTypeLine_16;
							break;
						case LayerType.MapAreas:
							if (DirtyLayerStructures[i][0].IsSegmented)
							{
								newNode.Override.NodeAppearance.Image = IconResources.LayerTypeRegion_16;
							}
							else
							{
								newNode.Override.NodeAppearance.Image = IconResources.LayerTypeArea_16;
							}
							break;
						case LayerType.MapObjects:
							newNode.Override.NodeAppearance.Image = IconResources.LayerTypeObject_16;
							break;
					}
					newNode.CheckedState = System.Windows.Forms.CheckState.Checked;
					newNode.Tag = DirtyLayerStructures[i][0];
					ultraTree1.Nodes.Add(newNode);
					// Child nodes have no checkbox and no Tag, and btnYes_Click only looks at
					// top-level nodes, so children are listed for information only.
					for(int j=1; j<DirtyLayerStructures[i].Length; j++)
					{
						UltraTreeNode childNode = new UltraTreeNode(DirtyLayerStructures[i][j].Key,   DirtyLayerStructures[i][j].Name);
						childNode.Override.NodeStyle = Infragistics.Win.UltraWinTree.NodeStyle.Standard;
						childNode.Override.NodeSpacingBefore = 0;
						newNode.Nodes.Add(childNode);
					}
					if (newNode.Nodes.Count > 0)
					{
						// Structures with children start collapsed; a double click toggles them.
						newNode.Expanded = false;
					}
				}
			}
		}

		public ProjectResource[] DocumentsToSave
		{
			get{return _DocumentsToSave;}
		}
		/// <summary>
		/// Clean up any resources being used.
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

		#region Event-Funtionen für die Buttons
		private void btnYes_Click(object sender, System.EventArgs e)
		{
			try
			{
				System.Collections.ArrayList resources = new System.Collections.ArrayList();

				// save all checked documents
				foreach (UltraTreeNode n in ultraTree1.Nodes)
				{
					// Only checked top-level nodes are collected; the user can uncheck any of them
					// before confirming.
					if (n.Tag != null && n.CheckedState == CheckState.Checked)
					{
						resources.Add(n.Tag);
					}
				}
				// Every collected Tag must be a ProjectResource or ToArray throws. If nothing is
				// checked, the result is an empty array rather than null.
				_DocumentsToSave = (ProjectResource[])resources.ToArray(typeof(ProjectResource));
				// Setting DialogResult on a modal form closes it.
				this.DialogResult = DialogResult.Yes;
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void btnNo_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.DialogResult = DialogResult.No;
			}
			catch(Exception ex)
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
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		#endregion

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSaveDocuments));
			this.btnYes = new System.Windows.Forms.Button();
			this.btnNo = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.ultraTree1 = new Infragistics.Win.UltraWinTree.UltraTree();
			this.label2 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.ultraTree1)).BeginInit();
			this.SuspendLayout();
			// 
			// btnYes
			// 
			resources.ApplyResources(this.btnYes, "btnYes");
			this.btnYes.Name = "btnYes";
			this.btnYes.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// btnNo
			// 
			resources.ApplyResources(this.btnNo, "btnNo");
			this.btnNo.Name = "btnNo";
			this.btnNo.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// ultraTree1
			// 
			this.ultraTree1.BorderStyle = Infragistics.Win.UIElementBorderStyle.None;
			resources.ApplyResources(this.ultraTree1, "ultraTree1");
            this.ultraTree1.Name = "ultraTree1";
			this.ultraTree1.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// label2
			// 
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			this.label2.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			// 
			// frmSaveDocuments
			// 
			this.AcceptButton = this.btnYes;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.ultraTree1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnNo);
			this.Controls.Add(this.btnYes);
			this.Name = "frmSaveDocuments";
			this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
			((System.ComponentModel.ISupportInitialize)(this.ultraTree1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		// Dieser Handler belegt die Tasten J und N mit Ja bzw. Nein
		private void handle_KeyDown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e)
		{
			// KeyCode ignores modifiers, so Shift+J also counts as Yes. The click handlers are
			// passed null arguments because they do not use them.
			if (e.KeyCode == Keys.J)
			{
				this.btnYes_Click(this, null);
			}
			else if (e.KeyCode == Keys.N) {
				this.btnNo_Click(this, null);
			}
		
		}
	}
}
