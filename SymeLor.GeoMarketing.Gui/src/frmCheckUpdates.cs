/*
 * Shows a modal dialog that looks for updates on a background worker started in the constructor,
 * then reports the result. The worker only runs the checker's DoCheck. The completion handler
 * picks a message for an error, nothing available, an update, an upgrade or both, and turns each
 * version number in that message into a link carrying its address. Clicking a link opens that
 * address; the close button dismisses the dialog.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace SymeLor.GeoMarketing.Gui
{
	internal class frmCheckUpdates: SymeLor.GeoMarketing.Shared.DefaultModalFormBase
	{
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.LinkLabel label;
		private UpdateChecker _updateChecker;
		private System.ComponentModel.BackgroundWorker backgroundWorker1;
		private System.ComponentModel.IContainer components;

		public frmCheckUpdates()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Must follow InitializeComponent, because it sets text on controls created there.
			InitStrings();

			// The checker must exist before RunWorkerAsync, since DoWork calls it at once on
			// another thread.
			_updateChecker =  new UpdateChecker();

			backgroundWorker1.DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
			backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);

			// Both handlers are attached before the start, so the completion is never missed.
			backgroundWorker1.RunWorkerAsync();

			base.HelpTopic = @"CheckForUpdates.htm";
		}

		private void InitStrings()
		{
			this.btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Close");
			this.label.Text = GuiManager.StringTable.Get("UpdateSearching");
			this.Text = GuiManager.StringTable.Get("UpdateSearchingCaption");
		}

		private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// The dialog may be closed while the check still runs, so disposed controls are left
			// alone.
			if(this.IsDisposed)
				return;

			// An exception thrown by DoCheck arrives here as e.Error instead of being rethrown.
			if(e.Error != null)
			{
				this.label.Text = GuiManager.StringTable.Get("UpdateLoadError");
				this.Text = GuiManager.StringTable.Get("UpdateLoadErrorCaption");

				return;
			}


			if(!_updateChecker.UpdatePossible && !_updateChecker.UpgradePossible)
			{
				this.label.Text = GuiManager.StringTable.Get("UpdatesUnavailable");
				this.Text = GuiManager.StringTable.Get("UpdatesUnavailableCaption");
				
				return;
			}

			// From here on at least one of update or upgrade is possible.
			this.Text = GuiManager.StringTable.Get("UpdatesAvailableCaption");

			if (_updateChecker.UpdatePossible && _updateChecker.UpgradePossible)
			{
				string text;
				int indexUpdate, indexUpgrade;

				text = GuiManager.StringTable.Get("UpdateAndUpgradeAvailable",
				   _updateChecker.ExternalUpdateVersion, _updateChecker.ExternalUpgradeVersion);

				// Locates each version inside the formatted message so the link covers just those
				// characters, e.g. "2.1" found at index 20 gives a link from 20 with length 3.
				indexUpdate = text.IndexOf(_updateChecker.ExternalUpdateVersion);
				indexUpgrade = text.IndexOf(_updateChecker.ExternalUpgradeVersion);



				this.label.Text = text;

				// The URI is stored as LinkData and opened later by label_LinkClicked.
				this.label.Links.Add(indexUpdate, _updateChecker.ExternalUpdateVersion.Length, _updateChecker.UpdateUri);
				this.label.Links.Add(indexUpgrade, _updateChecker.ExternalUpgradeVersion.Length, _updateChecker.UpgradeUri);
			}
			else if(_updateChecker.UpdatePossible)
			{
				string text;
				int indexUpdate;
				text = GuiManager.StringTable.Get("UpdateAvailable", 
					_updateChecker.ExternalUpdateVersion);

				indexUpdate = text.IndexOf(_updateChecker.ExternalUpdateVersion);

				this.label.Text = text;

				this.label.Links.Add(indexUpdate, _updateChecker.ExternalUpdateVersion.Length, _updateChecker.UpdateUri);
			}
			else
			{
				string text;
				int indexUpgrade;

				text = GuiManager.StringTable.Get("UpgradeAvailable", 
				   _updateChecker.ExternalUpgradeVersion);
				indexUpgrade = text.IndexOf(_updateChecker.ExternalUpgradeVersion);

				this.label.Text = text;

				this.label.Links.Add(indexUpgrade, _updateChecker.ExternalUpgradeVersion.Length, _updateChecker.UpgradeUri);
			}
		}

		private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			// Runs off the UI thread; the checker's results are read only after completion.
			_updateChecker.DoCheck();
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCheckUpdates));
			this.btnCancel = new System.Windows.Forms.Button();
			this.label = new System.Windows.Forms.LinkLabel();
			this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// label
			// 
			resources.ApplyResources(this.label, "label");
			this.label.Name = "label";
			this.label.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.label_LinkClicked);
			// 
			// frmCheckUpdates
			// 
			this.CancelButton = this.btnCancel;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.label);
			this.Controls.Add(this.btnCancel);
			this.Name = "frmCheckUpdates";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void label_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Opens the link's address with the shell's default handler.
			System.Diagnostics.Process.Start(e.Link.LinkData.ToString());
		}
	}
}
