/*
 * Export wizard step that shows the project's layouts in a checkable tree, grouped under the
 * project's layout folders, and yields the checked layouts. On the first show it builds the tree:
 * all folders first, recursively, then each layout under its folder node, with the wizard's
 * current layout pre-checked. Clicking a layout row to the right toggles its check, and clicking a
 * folder checks or unchecks every layout below it. The "all" checkbox and the tree's AfterCheck
 * event keep each other in sync. Validation refuses to continue while nothing is checked. The tree
 * is sorted by ExportSortComparer, which calls back into IsRootFolderKey, IsFolderNode and
 * IsLayoutNode to classify nodes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Infragistics.Win.UltraWinTree;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;
	internal class ChooseLayouts : BaseInteriorStep
	{
		private Label label7;
		private CheckBox cbAll;
		private MyUltraTree tvDocuments;
		/// <summary>
		/// Holds the three node icons; the int fields below hold their indices, which InitImageList
		/// sets.
		/// </summary>
		private ImageList _ImageList = new ImageList();
		private ExportSortComparer _MySortComparer;
		private int FolderOpen;
		private int FolderClosed;
		private int LayoutDocumentIcon;
		/// <summary>
		/// Set after the first show so that the tree is built once per step instance and later
		/// visits keep the user's checks.
		/// </summary>
		private bool _Initialized = false;
		private System.ComponentModel.IContainer components = null;
		
		public ChooseLayouts()
		{
			InitializeComponent();
			
			InitStrings();
			InitImageList();
			// The comparer gets this control so it can classify nodes; combined with ascending
			// sort, folders come before layouts.
			_MySortComparer				 	= new ExportSortComparer( this );

			tvDocuments.ImageList			= _ImageList;
			tvDocuments.HideSelection		= false;
			tvDocuments.Override.Sort 		= SortType.Ascending;
			tvDocuments.Override.SortComparer	= _MySortComparer;
		}

		/// <summary>
		/// Recomputed on every read by walking the whole tree, so callers such as validation and
		/// AfterCheck always see the current check states.
		/// </summary>
		public Layout[] Layouts
		{
			get
			{
				List<Layout>	layouts = new List<Layout>();
				
				AddDocumentsToList(layouts, tvDocuments.Nodes);
				
				return layouts.ToArray();
			}
		}

		/// <summary>
		/// LayoutRootKey is null without a project, in which case only a null key matches.
		/// </summary>
		internal bool IsRootFolderKey( string Key )
		{
			return Key == LayoutRootKey;
		}

		internal bool IsFolderNode( UltraTreeNode node )
		{
			return ( node.Tag is ProjectFolder || IsRootFolderKey( node.Key )  );
		}

		/// <summary>
		/// Returns false and sets layout to null for any node whose Tag is not a Layout, including
		/// folder nodes.
		/// </summary>
		internal bool IsLayoutNode( UltraTreeNode node, out Layout layout )
		{
			layout = null;
			
			if( node.Tag is Layout )
			{
				layout = (Layout)node.Tag;
                return true;
			}
			
			return false;
		}
		
		private void RebuildTree()
		{
			// Without a project the tree stays empty; the caller still marks the step as
			// initialized.
			if( GuiComponentAccessor.Instance.RegioApplication.Project == null )
				return;

            tvDocuments.BeginUpdate();
			ProjectFolderTree folderTree = GuiComponentAccessor.Instance.RegioApplication.Project.ProjectFolderRoot( ProjectResourceType.Layouts );
			ProjectFolderCollection	folders = folderTree.Folders;

			// Folders must exist before layouts are added, because AddLayout finds its parent by
			// folder key.
			AddFolders( folderTree.RootFolder.Key, folders );

			for( int i = 0; i < GuiComponentAccessor.Instance.RegioApplication.Project.Layouts.Count; i++ )
			{
				Layout layout = GuiComponentAccessor.Instance.RegioApplication.Project.Layouts[ i ];
				AddLayout( layout );
			}
			
			tvDocuments.ExpandAll();
            tvDocuments.EndUpdate();
		}
		
		/// <summary>
		/// Depth-first: each folder node is created before its children, so CreateFolder can look
		/// up the parent by key.
		/// </summary>
		private void AddFolders( string ParentKey, ProjectFolderCollection pfc )
		{
			for( int i = 0; i < pfc.Count; i++ )
			{
				ProjectFolder folder = pfc[ i ];
				CreateFolder( folder, ParentKey );
				ProjectFolderCollection projectFolderCollection = folder.Folders;
					
				if( projectFolderCollection.Count > 0 )
				{
					AddFolders( folder.Key, projectFolderCollection );
				}
			}
		}
		
		private void AddLayout( Layout layout )
		{
			UltraTreeNode	node			= new UltraTreeNode( layout.Key, layout.Name );
			
			node.Override.NodeStyle			= NodeStyle.Standard;
			node.Tag						= layout;
			node.Override.NodeAppearance.Image		= LayoutDocumentIcon;
			node.Override.SelectionType		= SelectType.Extended;
			node.Override.ReserveImageSpace = Infragistics.Win.DefaultableBoolean.True;
			
			// A layout whose folder has no node in the tree, for example one in the root folder,
			// is placed at top level.
			UltraTreeNode	folderNode		= tvDocuments.GetNodeByKey( layout.Folder.Key );
			if( folderNode != null )
			{
				folderNode.Nodes.Add( node );
			}
			else
			{
				tvDocuments.Nodes.Add( node );
			}
			
			// The step must be hosted by an ExportWizard; the layout that wizard is working on
			// starts out checked.
			if( ((ExportWizard)Wizard).CurrentLayout == layout )
				node.CheckedState = CheckState.Checked;
		}
		
		private void CreateFolder( ProjectFolder folder, string ParentKey )
		{
			UltraTreeNode	node	= new UltraTreeNode( folder.Key, folder.Name );
			node.Tag				= folder;
			node.Override.SelectionType	= SelectType.Extended;
			node.Override.ExpandedNodeAppearance.Image = FolderOpen;
			node.Override.NodeAppearance.Image = FolderClosed;
			node.Override.ReserveImageSpace = Infragistics.Win.DefaultableBoolean.True;
			
			UltraTreeNode parentNode = tvDocuments.GetNodeByKey( ParentKey );
			if( parentNode != null )
			{
				// Folders are inserted ahead of the parent's first non-folder child, keeping
				// folders before layouts even before sorting.
				int index = GetFolderInsertIndex( parentNode );
				parentNode.Nodes.Insert( index, node );
			}
			else
			{
                tvDocuments.Nodes.Add( node );
			}
		}
		
		/// <summary>
		/// Examples: children [Folder, Folder, Layout] give 2, [Folder] gives 1, and no children
		/// give 0.
		/// </summary>
		private int GetFolderInsertIndex( UltraTreeNode node )
		{
			if( node.Nodes.Count == 0 )
				return 0;
			
			for( int i = 0; i < node.Nodes.Count; i++ )
			{
				if( ! (node.Nodes[i].Tag is ProjectFolder) && ! IsRootFolderKey( node.Nodes[i].Key ) )
					return i;
			}
			
			return node.Nodes.Count;
		}

		/// <summary>
		/// Descends only into nodes tagged with a ProjectFolder, and collects layout nodes whose
		/// state is exactly Checked.
		/// </summary>
		private void AddDocumentsToList( List<Layout> list, TreeNodesCollection nodes )
		{
			foreach( object node in nodes )
			{
				if( node is UltraTreeNode && (node as UltraTreeNode).Tag is ProjectFolder )
				{
					AddDocumentsToList( list, (node as UltraTreeNode).Nodes );
				}
				
				if( node is UltraTreeNode && (node as UltraTreeNode).Tag is Layout )
				{
					if( (node as UltraTreeNode).CheckedState == CheckState.Checked )
					{
						list.Add( (node as UltraTreeNode).Tag as Layout );
					}
				}
			}
		}
		
		/// <summary>
		/// Any node that is not a layout is treated as a container and recursed into, so folder
		/// subtrees are changed as a whole.
		/// </summary>
		private void CheckDocuments( bool check, TreeNodesCollection nodes )
		{
			foreach( object node in nodes )
			{
				if( node is UltraTreeNode && (node as UltraTreeNode).Tag is Layout )
				{
					if( check )
					{
						(node as UltraTreeNode).CheckedState = CheckState.Checked;
					}
					else
					{
						(node as UltraTreeNode).CheckedState = CheckState.Unchecked;
					}
				}
				else
				{
					CheckDocuments( check, (node as UltraTreeNode).Nodes );
				}
			}
		}
		
		
		private string LayoutRootKey
		{
			get
			{
				if( GuiComponentAccessor.Instance.RegioApplication.Project != null )
					return GuiComponentAccessor.Instance.RegioApplication.Project.ProjectFolderRoot( ProjectResourceType.Layouts ).RootFolder.Key;
				return null;
			}
		}
		
		private void InitStrings()
		{
			StepTitle = GuiManager.StringTable.Get( "ChooseLayoutsStepTitle" );
			StepDescription = GuiManager.StringTable.Get( "ChooseLayoutsStepDescription" );
		}
		
		/// <summary>
		/// The indices match the Add order: open folder 0, closed folder 1, layout 2.
		/// </summary>
		private void InitImageList()
		{
			_ImageList.ColorDepth = ColorDepth.Depth32Bit;
			_ImageList.ImageSize = new Size( 16, 16 );
			
			_ImageList.Images.Add( IconResources.folder_open_16 );
			FolderOpen = 0;
			_ImageList.Images.Add( IconResources.folder_16 );
			FolderClosed = 1;
			_ImageList.Images.Add( IconResources.document_earth_16 );
			LayoutDocumentIcon = 2;
		}

		private void Handle_ChooseLayouts_ShowStep( object sender, Gui.Wizard.ShowStepEventArgs e )
		{
			try
			{
		        // Re-enabled on every show, not only the first.
		        Wizard.CancelEnabled = true;
	
				if( !_Initialized )
				{
					RebuildTree();
					_Initialized = true;
				}
			}
			catch( Exception exc )
			{
				GuiTools.HandleUnexpectedException( this, exc );
			}
		}
		
		private void Handle_ChooseLayouts_ValidateStep( object sender, CancelEventArgs e )
		{
			// Blocks the Next step while no layout is checked, and tells the user why.
			if( Layouts.Length == 0 )
			{
				e.Cancel = true;
				MessageBox.Show( this,
								 GuiManager.StringTable.Get( "ExportWizardNoLayoutSelected" ),
								 GuiManager.StringTable.Get( "ExportWizardCannotExport" ),
								 MessageBoxButtons.OK,
								 MessageBoxIcon.Warning );
			}
		}

		private void tvDocuments_MouseDown( object sender, MouseEventArgs e )
		{
			UltraTreeNode min = tvDocuments.GetNodeFromPoint( e.X, e.Y );
            if( min != null && min.Tag is Layout )
			{				
				Rectangle boundsWithoutText = min.Bounds;
				
				// Toggles when the click point, shifted right by text and image width, falls
				// outside the node bounds. With bounds from 0 to 200, text width 80 and image
				// width 16, only clicks beyond x = 104 toggle.
				if( !boundsWithoutText.Contains( e.X + min.TextWidth + min.ImageSizeResolved.Width, e.Y ) )
				{
					if( min.CheckedState == CheckState.Checked )
					{
						min.CheckedState = CheckState.Unchecked;
					}
					else
					{
						min.CheckedState = CheckState.Checked;
					}
					// Returning skips the folder branch after a manual toggle.
					return;
				}
			}
			
			if( min != null && min.Tag is ProjectFolder )
			{
				// If any layout below the folder is checked, all are unchecked; otherwise all are
				// checked.
				CheckDocuments( !IsAnyDocChecked( min.Nodes ), min.Nodes );
			}
		}
		
		private bool IsAnyDocChecked( TreeNodesCollection nodes )
		{
			foreach( object node in nodes )
			{
				if( node is UltraTreeNode && (node as UltraTreeNode).Tag is Layout )
				{
					if( (node as UltraTreeNode).CheckedState == CheckState.Checked )
					{
						return true;
					}
				}
				else
				{
					if( IsAnyDocChecked( (node as UltraTreeNode).Nodes ) )
						return true;
				}
			}
			
			return false;
		}
		
		private void Handle_cbAll_CheckedChanged( object sender, EventArgs e )
		{
			// Indeterminate, which AfterCheck sets for a partial selection, is ignored so it does
			// not mass-check or mass-uncheck the tree.
			if( cbAll.CheckState == CheckState.Checked || cbAll.CheckState == CheckState.Unchecked )
			{
				this.tvDocuments.SuspendLayout();
				
				CheckDocuments( cbAll.Checked, tvDocuments.Nodes );
				
				this.tvDocuments.ResumeLayout();
			}
		}
		
		private void Handle_tvDocuments_AfterCheck( object sender, NodeEventArgs e )
		{
			// Compares the checked count with all layouts in the project: none gives Unchecked,
			// all gives Checked, and anything between gives Indeterminate.
			if( Layouts.Length == 0 )
			{
				cbAll.CheckState = CheckState.Unchecked;
			}
			else if( Layouts.Length == GuiComponentAccessor.Instance.RegioApplication.Project.Layouts.Count )
			{
				cbAll.CheckState = CheckState.Checked;
			}
			else
			{
				cbAll.CheckState = CheckState.Indeterminate;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ChooseLayouts ) );
			Infragistics.Win.UltraWinTree.Override _tvDocuments_Override = new Infragistics.Win.UltraWinTree.Override();
			this.label7 = new System.Windows.Forms.Label();
			this.cbAll = new System.Windows.Forms.CheckBox();
			this.tvDocuments = new MyUltraTree();
			((System.ComponentModel.ISupportInitialize)(this.tvDocuments)).BeginInit();
			this.SuspendLayout();
			// 
			// label7
			// 
			resources.ApplyResources( this.label7, "label7" );
			this.label7.Name = "label7";
			// 
			// cbAll
			// 
			resources.ApplyResources( this.cbAll, "cbAll" );
			this.cbAll.Name = "cbAll";
			this.cbAll.UseVisualStyleBackColor = true;
			this.cbAll.CheckedChanged += new System.EventHandler( this.Handle_cbAll_CheckedChanged );
			// 
			// tvDocuments
			// 
			this.tvDocuments.AllowDrop = true;
			this.tvDocuments.BorderStyle = Infragistics.Win.UIElementBorderStyle.Solid;
			resources.ApplyResources( this.tvDocuments, "tvDocuments" );
			this.tvDocuments.Name = "tvDocuments";
			_tvDocuments_Override.ReserveImageSpace = Infragistics.Win.DefaultableBoolean.True;
			_tvDocuments_Override.SelectionType = Infragistics.Win.UltraWinTree.SelectType.Extended;
			this.tvDocuments.Override = _tvDocuments_Override;
			this.tvDocuments.Scrollable = Infragistics.Win.UltraWinTree.Scrollbar.Automatic;
			this.tvDocuments.ScrollBounds = Infragistics.Win.UltraWinTree.ScrollBounds.ScrollToFill;
			this.tvDocuments.AfterCheck += new Infragistics.Win.UltraWinTree.AfterNodeChangedEventHandler( this.Handle_tvDocuments_AfterCheck );
			this.tvDocuments.MouseDown += new System.Windows.Forms.MouseEventHandler( this.tvDocuments_MouseDown );
			// 
			// ChooseLayouts
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add( this.tvDocuments );
			this.Controls.Add( this.label7 );
			this.Controls.Add( this.cbAll );
			this.Logo = ((System.Drawing.Image)(resources.GetObject( "$this.Logo" )));
			this.Name = "ChooseLayouts";
			this.NextStep = "ExportLayoutAsGraphic";
			this.PreviousStep = "ChooseAction";
			this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler( this.Handle_ChooseLayouts_ShowStep );
			this.ValidateStep += new System.ComponentModel.CancelEventHandler( this.Handle_ChooseLayouts_ValidateStep );
			this.Controls.SetChildIndex( this.cbAll, 0 );
			this.Controls.SetChildIndex( this.Description, 0 );
			this.Controls.SetChildIndex( this.label7, 0 );
			this.Controls.SetChildIndex( this.tvDocuments, 0 );
			((System.ComponentModel.ISupportInitialize)(this.tvDocuments)).EndInit();
			this.ResumeLayout( false );
			this.PerformLayout();
		}
		#endregion
	}
}
