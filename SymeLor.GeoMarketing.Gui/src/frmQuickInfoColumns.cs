/*
 * Shows a modal dialog for choosing which layer columns appear in a quick info, and for editing
 * the prefix and suffix text shown with each one. Init passes the layer, the usable columns and
 * their current QuickInfoDescription objects to a ColumnSelectorControl, which keeps each
 * description as the tag of its column. Selecting a column loads its prefix and suffix into the
 * text boxes. Editing those boxes, or using the two column-name buttons, writes an updated
 * description back as the selected column's tag. After the dialog closes, GetQuickInfos turns the
 * checked columns and their tags into the result array.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Summary description for frmQuickInfoColumns.
	/// </summary>
	internal class frmQuickInfoColumns : DefaultModalFormBase
	{
		#region stuff required by the Windows Form Designer

		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Holds the column list, the checked state and the per-column tag in which edited
		/// descriptions are stored.
		/// </summary>
		private ColumnSelectorControl columnSelectorControl1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox txtPrefix;
		private System.Windows.Forms.Button btnColNameToPrefix;
		private System.Windows.Forms.Button btnColNameToSuffix;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.TextBox txtSuffix;

		#endregion

		#region c'tor, d'tor

		public frmQuickInfoColumns()
		{
            // Creates the controls, so the string setup and the event hookups below must come
            // after it.
            InitializeComponent();

            // Init
            initStrings();

            // default help topic for this window
            this.HelpTopic = "weitere_einstellungen.htm#quickinfo";

			// hook up event handlers
			this.txtPrefix.TextChanged += new EventHandler(this.handle_txtPrefix_TextChanged);
			this.txtSuffix.TextChanged += new EventHandler(this.handle_txtSuffix_TextChanged);
			this.btnOK.Click += new EventHandler(this.handle_btnOK_Click);
			this.btnCancel.Click += new EventHandler(this.handle_btnCancel_Click);
			// Selecting a column fills the prefix and suffix boxes from that column's tag or, when
			// there is no tag, from the column itself.
			this.columnSelectorControl1.ColumnSelected += new
				SymeLor.GeoMarketing.Gui.Presentations.CommonControls.ColumnSelectorControl.ColumnSelectedHandler(
				this.handle_columnSelectorControl1_SelectionChanged);
		}

		#endregion

		#region public methods

		/// <summary>
		/// Keeps only descriptions whose column key exists in the layer and whose column is not
		/// disposed; Exist is checked before the indexer is used. The two lists grow together, so
		/// index i of columns belongs to index i of qiInfos. Example: three descriptions, one of
		/// them naming a missing key, give two columns and two tags.
		/// </summary>
		public void Init( Layer layer, QuickInfoDescription[] qiDescriptions )
		{
			List<SymeLor.GeoMarketing.Api.Column> columns = new List<Column>();
			List<object> qiInfos = new List<object>();
            for( int i = 0; i < qiDescriptions.Length; i++ )
            {
				if ( layer.Columns.Exist( qiDescriptions[ i ].ColumnKey ) &&
					!layer.Columns[ qiDescriptions[ i ].ColumnKey ].IsDisposed )
				{
					columns.Add( layer.Columns[ qiDescriptions[ i ].ColumnKey ] );
					qiInfos.Add( qiDescriptions[ i ] );
				}
            }
			this.columnSelectorControl1.Init( layer, columns, qiInfos );
		}

		public QuickInfoDescription[] GetQuickInfos()
		{
			List<object> tags = new List<object>();
			// GetCheckedColumns fills tags alongside the returned columns. The loop reads
			// columns[i] for each tag index, so both lists must line up one to one.
			List<SymeLor.GeoMarketing.Api.Column> columns = this.columnSelectorControl1.GetCheckedColumns(
				tags );
			QuickInfoDescription[] qiDescriptions = new QuickInfoDescription[ tags.Count ];
			for ( int i = 0; i < tags.Count; i++ )
			{
                // missing quick info data?
				if ( tags[ i ] == null)
				{
					// A checked column with no stored description gets one built from the column's
					// own key, prefix and suffix.
					qiDescriptions[ i ] = new QuickInfoDescription( columns[ i ].Key,
                        columns[i].Prefix, columns[i].Suffix);
                }
                // yes, there are quick info data
				else
				{
					// Stored descriptions are returned as they are, including any prefix or suffix
					// edits.
					qiDescriptions[ i ] = (QuickInfoDescription)tags[ i ];
				}
			}
			return qiDescriptions;
		}

		#endregion

		#region private stuff

		// init stringtable
		private void initStrings()
		{
			// buttons
			btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
		}

		#region columnSelectorControl1 - event handlers

		/// <summary>
		/// Event handler for event ColumnSelectorControl.ColumnSelected
		/// </summary>
		/// <param name="column"></param>
		/// <param name="tag"></param>
		/// <param name="isChecked"></param>
		private void handle_columnSelectorControl1_SelectionChanged( Column column, object tag,
            bool isChecked)
		{
			// Apply values from column-object and tag
			QuickInfoDescription qiDescrription;
			// Same fallback as in GetQuickInfos: without a tag, the column's own values are shown.
			if ( tag == null )
			{
				qiDescrription = new QuickInfoDescription( column.Key, column.Prefix, column.Suffix );
			}
			else
			{
				qiDescrription = (QuickInfoDescription)tag;
			}
			this.txtPrefix.Enabled = true;
			this.txtSuffix.Enabled = true;
			// Setting Text raises the TextChanged handlers when the text differs. Those handlers
			// write a description to the selected column's tag, so a column without a tag may
			// receive one here.
			this.txtPrefix.Text = qiDescrription.Prefix;
			this.txtSuffix.Text = qiDescrription.Suffix;
		}

		/// <summary>
		/// Event handler for txtSufix.TextChanged
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>                     
		private void handle_txtSuffix_TextChanged( object sender, System.EventArgs e )
		{
			try
			{
				// Writes the new suffix into the selected column's description. An existing tag is
				// updated and stored again; otherwise a description is built from the column and
				// then stored. With no selected column, nothing changes.
				object tag = this.columnSelectorControl1.GetTagOfSelectedColumn();
				if ( tag != null )
				{
					QuickInfoDescription qiDescrription = (QuickInfoDescription)tag;
					qiDescrription.Suffix = this.txtSuffix.Text;
					this.columnSelectorControl1.SetTagOfSelectedColumn( qiDescrription );
				}
				else
				{
					Column column = this.columnSelectorControl1.GetSelectedColumn();
					if ( column != null )
					{
						QuickInfoDescription qiDescrription = new QuickInfoDescription(
							column.Key, column.Prefix, column.Suffix );
						qiDescrription.Suffix = this.txtSuffix.Text;
						this.columnSelectorControl1.SetTagOfSelectedColumn( qiDescrription );
					}
				}
			}
			catch ( Exception ex )
			{
				GuiTools.HandleUnexpectedException( this, ex );
			}
		}

		/// <summary>
		/// Event handler for txtPrefix.TextChanged
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>                     
		private void handle_txtPrefix_TextChanged( object sender, System.EventArgs e )
		{
			try
			{
				// Same steps as the suffix handler, but for the prefix.
				object tag = this.columnSelectorControl1.GetTagOfSelectedColumn();
				if ( tag != null )
				{
					QuickInfoDescription qiDescrription = (QuickInfoDescription)tag;
					qiDescrription.Prefix = this.txtPrefix.Text;
					this.columnSelectorControl1.SetTagOfSelectedColumn( qiDescrription );
				}
				else
				{
					Column column = this.columnSelectorControl1.GetSelectedColumn();
					if ( column != null )
					{
						QuickInfoDescription qiDescrription = new QuickInfoDescription(
							column.Key, column.Prefix, column.Suffix );
						qiDescrription.Prefix = this.txtPrefix.Text;
						this.columnSelectorControl1.SetTagOfSelectedColumn( qiDescrription );
					}
				}
			}
			catch ( Exception ex )
			{
				GuiTools.HandleUnexpectedException( this, ex );
			}
		}

		#endregion

		#region btnOk and btnCancel - event handlers

		/// <summary>
		/// Event handler for btnOK.Clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void handle_btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Setting DialogResult closes the modal dialog with OK.
				this.DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Event handler for btnCancel.Clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void handle_btnCancel_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The designer also gives btnCancel DialogResult.Cancel; this handler sets the
				// same value.
				this.DialogResult = DialogResult.Cancel;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		#endregion

		#endregion

		#region DefaultModalFormBase's overridenm

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposes the container that owns the tooltip only on an explicit Dispose, then
			// always calls the base class.
			if( disposing ) 
			{
				if(this.components != null) 
				{
					this.components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( frmQuickInfoColumns ) );
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.columnSelectorControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.ColumnSelectorControl();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.txtPrefix = new System.Windows.Forms.TextBox();
			this.txtSuffix = new System.Windows.Forms.TextBox();
			this.btnColNameToPrefix = new System.Windows.Forms.Button();
			this.btnColNameToSuffix = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip( this.components );
			this.SuspendLayout();
			// 
			// btnOK
			// 
			resources.ApplyResources( this.btnOK, "btnOK" );
			this.btnOK.Name = "btnOK";
			// 
			// btnCancel
			// 
			resources.ApplyResources( this.btnCancel, "btnCancel" );
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			// 
			// columnSelectorControl1
			// 
			resources.ApplyResources( this.columnSelectorControl1, "columnSelectorControl1" );
			this.columnSelectorControl1.Name = "columnSelectorControl1";
			// 
			// label3
			// 
			resources.ApplyResources( this.label3, "label3" );
			this.label3.Name = "label3";
			// 
			// label4
			// 
			resources.ApplyResources( this.label4, "label4" );
			this.label4.Name = "label4";
			// 
			// txtPrefix
			// 
			resources.ApplyResources( this.txtPrefix, "txtPrefix" );
			this.txtPrefix.Name = "txtPrefix";
			// 
			// txtSuffix
			// 
			resources.ApplyResources( this.txtSuffix, "txtSuffix" );
			this.txtSuffix.Name = "txtSuffix";
			// 
			// btnColNameToPrefix
			// 
			resources.ApplyResources( this.btnColNameToPrefix, "btnColNameToPrefix" );
			this.btnColNameToPrefix.FlatAppearance.BorderSize = 0;
			this.btnColNameToPrefix.Image = global::SymeLor.GeoMarketing.Gui.IconResources.settings_save_16;
			this.btnColNameToPrefix.Name = "btnColNameToPrefix";
			this.toolTip1.SetToolTip( this.btnColNameToPrefix, resources.GetString( "btnColNameToPrefix.ToolTip" ) );
			this.btnColNameToPrefix.UseVisualStyleBackColor = true;
			this.btnColNameToPrefix.Click += new System.EventHandler( this.btnColNameToPrefix_Click );
			// 
			// btnColNameToSuffix
			// 
			resources.ApplyResources( this.btnColNameToSuffix, "btnColNameToSuffix" );
			this.btnColNameToSuffix.FlatAppearance.BorderSize = 0;
			this.btnColNameToSuffix.Image = global::SymeLor.GeoMarketing.Gui.IconResources.settings_save_16;
			this.btnColNameToSuffix.Name = "btnColNameToSuffix";
			this.toolTip1.SetToolTip( this.btnColNameToSuffix, resources.GetString( "btnColNameToSuffix.ToolTip" ) );
			this.btnColNameToSuffix.UseVisualStyleBackColor = true;
			this.btnColNameToSuffix.Click += new System.EventHandler( this.btnColNameToSuffix_Click );
			// 
			// frmQuickInfoColumns
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources( this, "$this" );
			this.CancelButton = this.btnCancel;
			this.Controls.Add( this.btnColNameToSuffix );
			this.Controls.Add( this.btnColNameToPrefix );
			this.Controls.Add( this.columnSelectorControl1 );
			this.Controls.Add( this.txtSuffix );
			this.Controls.Add( this.txtPrefix );
			this.Controls.Add( this.label4 );
			this.Controls.Add( this.label3 );
			this.Controls.Add( this.btnCancel );
			this.Controls.Add( this.btnOK );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "frmQuickInfoColumns";
			this.ResumeLayout( false );
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Puts the selected column's name followed by ": " into the prefix box, so a column named
		/// "Sales" gives "Sales: ". The TextChanged handler then stores it in the column's
		/// description. Without a selected column, the click does nothing.
		/// </summary>
		private void btnColNameToPrefix_Click( object sender, EventArgs e )
		{
			if ( this.columnSelectorControl1.GetSelectedColumn() != null )
			{
				this.txtPrefix.Text = this.columnSelectorControl1.GetSelectedColumn().Name + ": ";
			}
		}

		/// <summary>
		/// Suffix counterpart of the prefix button: "Sales" gives " (Sales)", which the suffix
		/// TextChanged handler stores.
		/// </summary>
		private void btnColNameToSuffix_Click( object sender, EventArgs e )
		{
			if ( this.columnSelectorControl1.GetSelectedColumn() != null )
			{
				this.txtSuffix.Text = " (" + this.columnSelectorControl1.GetSelectedColumn().Name + ")";
			}
		}
	}
}
