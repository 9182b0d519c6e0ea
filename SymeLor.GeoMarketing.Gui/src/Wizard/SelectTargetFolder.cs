/*
 * A wizard step for choosing, creating, renaming and deleting the layout project folders that a
 * Generator writes into. When the step is entered going forward, the tree is rebuilt: a root node
 * whose Tag is null, and below it one node per ProjectFolder, with that folder as the Tag, built
 * by recursion. A new node carries a string Tag until its label edit finishes, and only then is a
 * ProjectFolder created under the parent folder or the root collection. Deletion is limited to
 * folders without subnodes or resources. Validation writes the selected folder, or null, into
 * Generator.Folder.
 */
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Infragistics.Win.UltraWinTree;
using System.ComponentModel;
using Infragistics.Win;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    using ToolTip = System.Windows.Forms.ToolTip;
	class SelectTargetFolder : BaseInteriorStep
	{
        #region Properties
        /// <summary>
        /// Must be set before the step is shown going forward, because ShowStep, the label-edit,
        /// delete and select handlers, and validation all read its Project or Folder.
        /// </summary>
        private Generator _Generator;
        public Generator Generator
        {
            get { return _Generator; }
            set { _Generator = value; }
        }
        #endregion

        #region Instance variables
        /// <summary>
        /// Key of the root tree node. Handlers recognise the root by its null Tag, not by this key.
        /// </summary>
        private string ID_LAYOUT_ROOT = ApiTools.CreateRootFolderKey(ProjectResourceType.Layout);
        #endregion

		#region Konstruktoren und Destruktoren
		public SelectTargetFolder()
		{
			InitializeComponent();
            // Sibling nodes are kept in ascending order, and this also applies to nodes added
            // later by button1_Click.
            this.tvLayouts.Override.Sort = SortType.Ascending;
            InitStrings();
		}

		#endregion

        /// <summary>
        /// Runs after InitializeComponent, so these string-table texts replace the fixed title and
        /// description set there.
        /// </summary>
        void InitStrings()
        {
            StepTitle = GuiManager.StringTable.Get("SelectTargetFolderStepTitle");
            StepDescription = GuiManager.StringTable.Get("SelectTargetFolderStepDescription");        
        }

        private void SelectTargetFolder_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                // Set each time the step is shown, whatever the direction.
                this.Wizard.NextButtonText =
                    GuiManager.StringTable.Get("WizardNext");

                // Returning with Back keeps the existing tree, its selection and any pending new
                // nodes.
                if (e.Direction == BaseWizard.StepDirection.NextStep)
                {
                    tvLayouts.Nodes.Clear();

                    // den Layoutordner einfügen                                        
                    string layoutPath = ID_LAYOUT_ROOT;
                    string caption = GuiManager.StringTable.Get("PrjExpl_TabCaption_Layout"); 
                    UltraTreeNode tnLayout = new UltraTreeNode(layoutPath, caption);
                    // The null Tag marks the root. AfterLabelEdit and button2_Click test
                    // Parent.Tag == null to work on the root folder collection instead of a parent
                    // ProjectFolder.
                    tnLayout.Tag = null;
                    tnLayout.Override.ExpandedNodeAppearance.Image = IconResources.folder_open_16;
                    tnLayout.Override.NodeAppearance.Image = IconResources.folder_16;
                    // The root itself cannot be renamed.
                    tnLayout.Override.LabelEdit = Infragistics.Win.DefaultableBoolean.False;
                    tnLayout.Expanded = true;                    

                    this.tvLayouts.Nodes.Clear();
                    this.tvLayouts.Nodes.Add(tnLayout);

                    // Builds the whole folder hierarchy under the root node in one depth-first
                    // pass.
                    FillWithFolders(tnLayout, _Generator.Project.ProjectFolderRoot(ProjectResourceType.Layout).Folders);
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Adds one node per folder of pfc under node and recurses into each folder's subfolders,
        /// so the tree mirrors the project hierarchy. An empty collection adds nothing. Each node
        /// keeps its ProjectFolder in Tag, which the other handlers cast back.
        /// </summary>
        private void FillWithFolders( UltraTreeNode node, ProjectFolderCollection pfc)
        {
            for (int i = 0; i < pfc.Count; i ++)
            {
                string newId = pfc[i].Key;
                string newText = pfc[i].Name;
                UltraTreeNode tnNew = new UltraTreeNode(newId, newText);
                tnNew.Tag = pfc[i];
                tnNew.Override.ExpandedNodeAppearance.Image = IconResources.folder_open_16;
                tnNew.Override.NodeAppearance.Image = IconResources.folder_16;                
                tnNew.Override.LabelEdit = Infragistics.Win.DefaultableBoolean.False;
                tnNew.Expanded = true;
                node.Nodes.Add(tnNew);

                if (pfc[i].Folders.Count > 0)
                {
                    FillWithFolders(tnNew, pfc[i].Folders);
                }
            }
        }

        /// <summary>
        /// Creates a pending folder node under the selected node, or under Nodes[0] (the layout
        /// root) when nothing is selected, and starts editing its label right away.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                UltraTreeNode selectedNode = null;

                if (this.tvLayouts.SelectedNodes.Count > 0)
                {
                    selectedNode = this.tvLayouts.SelectedNodes[0];
                }
                else
                {
                    selectedNode = this.tvLayouts.Nodes[0];
                }

                UltraTreeNode newNode = selectedNode.Nodes.Add();
                newNode.Text = GuiManager.StringTable.Get("LayoutGeneratorNewFolder");
                // A string Tag marks the node as having no ProjectFolder yet. AfterLabelEdit turns
                // it into a real folder, and button2_Click may drop it from the tree alone.
                newNode.Tag = "NewNode";
                newNode.Override.ExpandedNodeAppearance.Image = IconResources.folder_open_16;
                newNode.Override.NodeAppearance.Image = IconResources.folder_16;                
                // This node stays editable after it has been committed, so editing it again goes
                // through the rename branch of AfterLabelEdit.
                newNode.Override.LabelEdit = Infragistics.Win.DefaultableBoolean.True;
                newNode.BeginEdit();
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        /// <summary>
        /// Turns a finished label edit into a project change: a pending node gets a new
        /// ProjectFolder named after its text, and a folder node gets its Name updated.
        /// </summary>
        private void tvLayouts_AfterLabelEdit(object sender, NodeEventArgs e)
        {
            try
            {
                // Pending node created by button1_Click.
                if (e.TreeNode.Tag is string)
                {                    
                    // The parent is the root, so the folder is added to the root layout
                    // collection.
                    if (e.TreeNode.Parent.Tag == null)
                    {
                        ProjectFolder newPf = _Generator.Project.ProjectFolderRoot(ProjectResourceType.Layout).Folders.Add (e.TreeNode.Text);
                        // Replacing the string Tag means a later edit of the same node renames the
                        // folder instead of creating a second one.
                        e.TreeNode.Tag = newPf;
                    }
                    else
                    {
                        ProjectFolder parentPf = (ProjectFolder)e.TreeNode.Parent.Tag;
                        ProjectFolder newPf = parentPf.Folders.Add(e.TreeNode.Text);
                        e.TreeNode.Tag = newPf;
                    }                    
                }                
                else
                {
                    ProjectFolder currentPf = (ProjectFolder)e.TreeNode.Tag;
                    currentPf.Name = e.TreeNode.Text;
                }

                // Makes the edited node the single selection, which is what ValidateStep reads.
                tvLayouts.SelectedNodes.Clear();
                e.TreeNode.Selected = true;                
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        /// <summary>
        /// Deletes the selected node. The root is never removed, a pending leaf node is removed
        /// from the tree only, and a real folder is removed only when it has no child nodes and no
        /// resources.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.tvLayouts.SelectedNodes.Count > 0)
                {
                    UltraTreeNode selectedNode = this.tvLayouts.SelectedNodes[0];

                    // Root
                    if (selectedNode.IsRootLevelNode)
                    {
                        return;
                    }
                    // A pending new node has no ProjectFolder yet, so only the tree node is removed.
                    if (selectedNode.Tag is string && selectedNode.Nodes.Count == 0)
                    {
                        selectedNode.Remove();
                        return;
                    }
                    // Ordner mit Unterordnern oder Inhalt kann nicht gelöscht werden
                    if (selectedNode.Nodes.Count > 0 ||
                        this._Generator.Project.GetFolderResources((ProjectFolder)selectedNode.Tag).Length > 0)
                    {
                        // Reached when the node has child tree nodes (pending new ones count too)
                        // or its folder holds resources. Because || short-circuits, resources are
                        // only queried when there are no children.
                        GuiMessages.ShowHint(GuiManager.StringTable.Get("LayoutGeneratorCantDeleteFolder"));
                    }
                    else
                    {
                        if (selectedNode.Parent.Tag == null)   // Ordner unter dem Layout
                        {
                            ProjectFolder pf = (ProjectFolder)selectedNode.Tag;
                            _Generator.Project.ProjectFolderRoot(ProjectResourceType.Layout).Folders.Remove (pf);
                            // The folder leaves the project before the node leaves the tree, so if
                            // Remove throws, the node stays and the tree still matches the
                            // project.
                            selectedNode.Remove();
                        }
                        else
                        {
                            ProjectFolder pParentFolder = (ProjectFolder)selectedNode.Parent.Tag;
                            ProjectFolder pf = (ProjectFolder)selectedNode.Tag;
                            pParentFolder.Folders.Remove(pf);
                            selectedNode.Remove();                            
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        /// <summary>
        /// Marks the key press as suppressed when the tree receives Enter, so its KeyPress and
        /// KeyUp are not raised.
        /// </summary>
        private void tvLayouts_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return)
                {
                    e.SuppressKeyPress = true;
                }
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        /// <summary>
        /// Ends any label edit still in progress before the selection is read. Folder becomes null
        /// when nothing is selected or when the root or a pending node is selected. Any exception
        /// cancels leaving the step.
        /// </summary>
        private void SelectTargetFolder_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                this.tvLayouts.EndEdit();

                ProjectFolder pf = null;
                if (this.tvLayouts.SelectedNodes.Count > 0 && this.tvLayouts.SelectedNodes[0].Tag is ProjectFolder)
                {
                    pf = (ProjectFolder)this.tvLayouts.SelectedNodes[0].Tag;
                }
                this._Generator.Folder = pf;
            }
            catch (Exception exc)
            {
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        /// <summary>
        /// Updates the delete button's enabled state for the new selection. A folder enables it
        /// only with no subfolders in the project and no resources. Any other Tag, which means the
        /// root or a pending node, enables it, though for the root button2_Click then returns
        /// without change.
        /// </summary>
        private void tvLayouts_AfterSelect(object sender, SelectEventArgs e)
        {
            try
            {
                if (tvLayouts.SelectedNodes.Count > 0)
                {
                    bool isDeletable = false;
                    if (tvLayouts.SelectedNodes[0].Tag is ProjectFolder)
                    {
                        ProjectFolder pf = (ProjectFolder)tvLayouts.SelectedNodes[0].Tag;
                        if (pf.Folders.Count == 0 && this._Generator.Project.GetFolderResources(pf).Length == 0)
                        {
                            isDeletable = true;
                        }
                        else
                        {
                            isDeletable = false;
                        }
                    }
                    else
                    {
                        isDeletable = true;
                    }
                    if (isDeletable) { this.button2.Enabled = true; }
                    else { this.button2.Enabled = false; }
                }
            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        #region von der Basisklasse überschrieben: Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Vom Designer verwaltete Elemente
                
        /// <summary>
        /// Owns toolTip1 and is disposed with the control.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private MyUltraTree tvLayouts;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private ToolTip toolTip1;

		/// <summary>
		/// Designer setup: builds the single-selection, label-editable tree and the two folder
		/// buttons, and wires every event handler above. It also names the neighbouring wizard
		/// steps and sets fixed title and description texts, which InitStrings later replaces.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectTargetFolder));
            Infragistics.Win.UltraWinTree.Override Override1 = new Infragistics.Win.UltraWinTree.Override();
            this.tvLayouts = new SymeLor.GeoMarketing.Gui.MyUltraTree();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.button2 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.tvLayouts)).BeginInit();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // tvLayouts
            // 
            this.tvLayouts.BorderStyle = Infragistics.Win.UIElementBorderStyle.Solid;
            this.tvLayouts.HideSelection = false;
            resources.ApplyResources(this.tvLayouts, "tvLayouts");
            this.tvLayouts.Name = "tvLayouts";
            Override1.AllowAutoDragExpand = Infragistics.Win.UltraWinTree.AllowAutoDragExpand.Yes;
            Override1.AllowCut = Infragistics.Win.DefaultableBoolean.False;
            Override1.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
            Override1.AllowPaste = Infragistics.Win.DefaultableBoolean.False;
            Override1.LabelEdit = Infragistics.Win.DefaultableBoolean.True;
            Override1.SelectionType = Infragistics.Win.UltraWinTree.SelectType.Single;
            this.tvLayouts.Override = Override1;
            this.tvLayouts.AfterLabelEdit += new Infragistics.Win.UltraWinTree.AfterNodeChangedEventHandler(this.tvLayouts_AfterLabelEdit);
            this.tvLayouts.AfterSelect += new Infragistics.Win.UltraWinTree.AfterNodeSelectEventHandler(this.tvLayouts_AfterSelect);
            this.tvLayouts.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tvLayouts_KeyDown);
            // 
            // button2
            // 
            this.button2.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.button2, "button2");
            this.button2.ForeColor = System.Drawing.SystemColors.Control;
            this.button2.Image = IconResources.folder_delete_16;
            this.button2.Name = "button2";
            this.toolTip1.SetToolTip(this.button2, resources.GetString("button2.ToolTip"));
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button1
            // 
            this.button1.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.button1, "button1");
            this.button1.ForeColor = System.Drawing.SystemColors.Control;
            this.button1.Image = IconResources.folder_new_16;
            this.button1.Name = "button1";
            this.toolTip1.SetToolTip(this.button1, resources.GetString("button1.ToolTip"));
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // SelectTargetFolder
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.button2);
            this.Controls.Add(this.tvLayouts);
            this.Controls.Add(this.button1);
            this.Name = "SelectTargetFolder";
            this.NextStep = "ConfigurePointLayers";
            this.PreviousStep = "ChooseActions";
            this.StepDescription = "Wählen Sie einen Projektordner, in dem die neuen Dokumente gespeichert werden.";
            this.StepTitle = "Wo sollen die Dokumente gespeichert werden?";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.SelectTargetFolder_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.SelectTargetFolder_ValidateStep);
            this.Controls.SetChildIndex(this.button1, 0);
            this.Controls.SetChildIndex(this.tvLayouts, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.button2, 0);
            ((System.ComponentModel.ISupportInitialize)(this.tvLayouts)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

	}
}
