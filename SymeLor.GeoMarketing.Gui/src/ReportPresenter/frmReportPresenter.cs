/*
 * Shows a generated report in a window and shows the progress of creating it. Inititalize must run
 * before Show. It stores the report creator and the progress ID that the IProgressSink members
 * filter on. Show then registers the form with GuiManager as a progress sink, passes the report
 * data to the embedded presenter control and opens the window. Closing asks whether to save when
 * the control is dirty. Once the form has closed, it uninitializes the control, tells the creator
 * and unregisters itself as a sink.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Gui.ReportPresenter
{
	/// <summary>
	/// Summary description for ReportPresenter.
	/// </summary>
	internal class frmReportPresenter : System.Windows.Forms.Form, IProgressSink
	{
		private System.Windows.Forms.Panel panel1;
		private SymeLor.GeoMarketing.Gui.ReportPresenter.ReportPresenterControl reportPresenterControl1;
		private System.Windows.Forms.Button btnClose;
		private ProgressBar progressBar1;
		private Label lblProgress;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Set by Inititalize; Show and the closed handler both dereference it, so Inititalize has
		/// to be called first.
		/// </summary>
		private IReportCreator _reportCreator;
		/// <summary>
		/// Stays null until Inititalize runs; while it is null no progress matches, so the bar and
		/// label stay hidden.
		/// </summary>
		private string _createReportProgressID = null;
		/// <summary>
		/// Holds the result of the latest FormClosing pass for FormClosingIsCanceled and is reset
		/// to false once the form has closed.
		/// </summary>
		private bool _formClosingIsCanceled = false;

		public frmReportPresenter()
		{
			InitializeComponent();

			this.Activated += new EventHandler( this.handle_frmReportPresenter_Activated );
			this.Deactivate += new EventHandler( this.handle_frmReportPresenter_Deactivate );
			this.FormClosing += new FormClosingEventHandler( Handle_frmReportPresenter_FormClosing );
			this.FormClosed += new FormClosedEventHandler( Handle_frmReportPresenter_FormClosed );
			this.btnClose.Click += new EventHandler( this.Handle_btnClose_Click );

			// Both stay hidden until IProgressSink.Start receives the matching progress.
			this.progressBar1.Visible = false;
			this.lblProgress.Visible = false;
		}

		public void Inititalize( IReportCreator reportCreator )
		{
			this._reportCreator = reportCreator;
			this._createReportProgressID = this._reportCreator.GetCreateReportProgressID();
		}

		public void Show( System.Windows.Forms.IWin32Window owner, MemoryStream reportData )
		{
			// The sink is registered before the control is initialized, so progress raised while
			// the report loads can already reach this form.
			GuiManager.Instance.AddProgressSink( this );

			this.PresenterControl.Initialize( _reportCreator, reportData );

			base.Show( owner );
		}

		public ReportPresenterControl PresenterControl
		{
			get { return this.reportPresenterControl1; }
		}

		public bool FormClosingIsCanceled
		{
			get { return _formClosingIsCanceled; }
		}

		private SymeLor.GeoMarketing.Api.Layer[][] getDirtyLayers( SymeLor.GeoMarketing.Api.Layout[] layouts )
		{
			Collection<string> dirtyLayerKeys = new Collection<string>();
			for( int layoutIndex = 0; layoutIndex < layouts.Length; layoutIndex++ )
			{
				string[] layerKeys = layouts[ layoutIndex ].GetLayersToSaveBeforeClose( null );

				// Ergebnisliste zusammenbauen
				for( int l = 0; l < layerKeys.Length; l++ )
				{
					if( !dirtyLayerKeys.Contains( layerKeys[ l ] ) )
					{
						dirtyLayerKeys.Add( layerKeys[ l ] );
					}
				}
			}


			// Ergebnis Liste für jeden Layer erstellen
			SymeLor.GeoMarketing.Api.Layer[][] ret = new SymeLor.GeoMarketing.Api.Layer[ dirtyLayerKeys.Count ][];
			for( int l = 0; l < dirtyLayerKeys.Count; l++ )
			{
				SymeLor.GeoMarketing.Api.Layer lay = GuiComponentAccessor.Instance.RegioApplication.Project.Layers[ dirtyLayerKeys[ l ] ];
				ret[ l ] = lay.CreateStructure();
			}

			return ret;
		}

		private bool continueClosingAfterAskingForSavingLayers()
		{
			return true;
		}

		/// <summary>
		/// Returns true when closing may go on: the control is not dirty, the user answers No, or
		/// the user answers Yes and SaveReport succeeds. Cancel, or Yes followed by a failed save,
		/// returns false and keeps the form open.
		/// </summary>
		private bool continueClosingIfDirty()
		{
			if( !continueClosingAfterAskingForSavingLayers() )
				return false;

			if( !this.reportPresenterControl1.IsDirty )
				return true;

			DialogResult dr = MessageBox.Show(
				GuiManager.StringTable.Get( "ReportPresenter_AskSave_Text" ),
				 GuiManager.StringTable.Get( "ReportPresenter_AskSave_Caption" ),
				 MessageBoxButtons.YesNoCancel );

			if( dr == DialogResult.Yes )
				if( this.reportPresenterControl1.SaveReport() )
					return true;

			if( dr == DialogResult.No )
				return true;

			return false;
		}

		#region	event handlers

		private void Handle_btnClose_Click( object sender, EventArgs e )
		{
			this.Close();
		}

		private void handle_frmReportPresenter_Activated( object sender, EventArgs e )
		{
			this.reportPresenterControl1.ActivationChanged( true );
		}

		private void handle_frmReportPresenter_Deactivate( object sender, EventArgs e )
		{
			this.reportPresenterControl1.ActivationChanged( false );
		}

		/// <summary>
		/// Runs only when FormClosing did not cancel. It undoes what Show set up and removes the
		/// sink, so later progress events no longer reach the closed form.
		/// </summary>
		private void Handle_frmReportPresenter_FormClosed( object sender, FormClosedEventArgs e )
		{
			this.reportPresenterControl1.Uninitialize();
			this._reportCreator.ReportPresenterClosed();
			GuiManager.Instance.RemoveProgressSink( this );
			GuiManager.Instance.OnResourceActivated();
			this._formClosingIsCanceled = false;
		}
		private void Handle_frmReportPresenter_FormClosing( object sender, FormClosingEventArgs e )
		{
			this._formClosingIsCanceled = false;
			// BeforeClose is called only when the close goes ahead, so a cancelled close leaves
			// the control untouched.
			if( this.continueClosingIfDirty() )
			{
				this.PresenterControl.BeforeClose();
				e.Cancel = false;
			}
			else
			{
				e.Cancel = true;
			}
			this._formClosingIsCanceled = e.Cancel;
		}

		#endregion

		#region IProgressSink Members

		/// <summary>
		/// Equals is called on the stored ID, so a null prg.ID simply does not match.
		/// </summary>
		private bool isCreateReportProgress( Progress prg )
		{
			return ( this._createReportProgressID != null ) && this._createReportProgressID.Equals( prg.ID );
		}

		void IProgressSink.Start( Progress prg )
		{
			if( isCreateReportProgress( prg ) )
			{
				// Minimum and Maximum are set before Value so that the value falls inside the new
				// range; ProgressBar throws when Value lies outside it.
				this.progressBar1.Minimum = prg.Minimum;
				this.progressBar1.Maximum = prg.Maximum;
				this.progressBar1.Value = prg.Value;
				this.lblProgress.Text = prg.Text;

				this.progressBar1.Visible = true;
				this.lblProgress.Visible = true;

				// Refresh repaints the label immediately instead of waiting for the next paint
				// message.
				this.lblProgress.Refresh();
			}

		}

		void IProgressSink.Step( Progress prg )
		{
			if( this.isCreateReportProgress( prg ) )
			{
				this.progressBar1.Value = prg.Value;
			}
		}

		/// <summary>
		/// Hides both controls again, which ends the visible progress for this report.
		/// </summary>
		void IProgressSink.Reset( Progress prg )
		{
			if( this.isCreateReportProgress( prg ) )
			{
				this.progressBar1.Value = prg.Value;
				this.progressBar1.Visible = false;
				this.lblProgress.Visible = false;
			}
		}

		/// <summary>
		/// Only the report-creation progress identified by the ID from Inititalize is accepted.
		/// </summary>
		bool IProgressSink.IsAcceptable( Progress prg )
		{
			return this.isCreateReportProgress( prg );
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if ( components != null ) 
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmReportPresenter));
			this.panel1 = new System.Windows.Forms.Panel();
			this.reportPresenterControl1 = new SymeLor.GeoMarketing.Gui.ReportPresenter.ReportPresenterControl();
			this.btnClose = new System.Windows.Forms.Button();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.lblProgress = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.reportPresenterControl1);
			this.panel1.Name = "panel1";
			// 
			// reportPresenterControl1
			// 
			resources.ApplyResources(this.reportPresenterControl1, "reportPresenterControl1");
			this.reportPresenterControl1.Name = "reportPresenterControl1";
			// 
			// btnClose
			// 
			resources.ApplyResources(this.btnClose, "btnClose");
			this.btnClose.Name = "btnClose";
			this.btnClose.UseVisualStyleBackColor = true;
			// 
			// progressBar1
			// 
			resources.ApplyResources(this.progressBar1, "progressBar1");
			this.progressBar1.Name = "progressBar1";
			// 
			// lblProgress
			// 
			resources.ApplyResources(this.lblProgress, "lblProgress");
			this.lblProgress.Name = "lblProgress";
			// 
			// frmReportPresenter
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.lblProgress);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.panel1);
			this.MinimizeBox = false;
			this.Name = "frmReportPresenter";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
