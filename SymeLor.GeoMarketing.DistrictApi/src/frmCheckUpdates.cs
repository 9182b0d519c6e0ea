/*
 * Runs an update check on a background thread as soon as the form is built, then reports the
 * result in a link label. The constructor shows localized "searching" text and wires the worker so
 * that DoWork calls the checker and RunWorkerCompleted reads its results back on the UI thread.
 * The completion handler picks one of five outcomes: error, nothing available, update only,
 * upgrade only, or both. For each available version it turns the place where that version appears
 * in the message into a link to its URI, and clicking a link passes that URI to Process.Start.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.DistrictApi
{
	/// <summary>
	/// Checks whether an update or an upgrade is available and links to it.
	/// </summary>
	internal class frmCheckUpdates : DefaultModalFormBase
	{
		/// <summary>
		/// Written by DoCheck on the worker thread and read by the completion handler only after
		/// the worker has finished.
		/// </summary>
		private UpdateChecker _updateChecker;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.LinkLabel label;
		private System.ComponentModel.BackgroundWorker backgroundWorker1;

		public frmCheckUpdates()
		{
			InitializeComponent();

			InitStrings();

			_updateChecker = new UpdateChecker();
			backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundWorker1_DoWork);
			backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);
			// Started last, after both handlers are attached, so the completion event cannot fire
			// before its handler exists.
			backgroundWorker1.RunWorkerAsync();
		}

		private void InitStrings()
		{
			btnCancel.Text = DistrictManager.StringTable.Get("ButtonText_Close");
			label.Text = DistrictManager.StringTable.Get("UpdateSearching");
			Text = DistrictManager.StringTable.Get("UpdateSearchingCaption");
		}

		private void backgroundWorker1_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			// The user may close the form before the check ends, so this returns without touching
			// disposed controls.
			if (IsDisposed)
				return;
			// An exception thrown in DoCheck arrives here as e.Error instead of being rethrown,
			// and the checker's results are then not read.
			if (e.Error != null)
			{
				label.Text = DistrictManager.StringTable.Get("UpdateLoadError");
				Text = DistrictManager.StringTable.Get("UpdateLoadErrorCaption");
				return;
			}

			if (!_updateChecker.UpdatePossible && !_updateChecker.UpgradePossible)
			{
				label.Text = DistrictManager.StringTable.Get("UpdatesUnavailable");
				Text = DistrictManager.StringTable.Get("UpdatesUnavailableCaption");
				return;
			}

			Text = DistrictManager.StringTable.Get("UpdatesAvailableCaption");

			if (_updateChecker.UpdatePossible && _updateChecker.UpgradePossible)
			{
				string txt = DistrictManager.StringTable.Get("UpdateAndUpgradeAvailable", _updateChecker.ExternalUpdateVersion, _updateChecker.ExternalUpgradeVersion);
				int updatePos;
				int upgradePos;
				// Example: with update "2.10" and upgrade "2.1" in "Update 2.10, upgrade 2.1",
				// "2.10" is found at 7. A plain search for "2.1" would also hit 7, inside it, but
				// IndexOfOutside skips that match and returns 21. Equal lengths take this branch.
				if (_updateChecker.ExternalUpdateVersion.Length >= _updateChecker.ExternalUpgradeVersion.Length)
				{
					updatePos = txt.IndexOf(_updateChecker.ExternalUpdateVersion);
					upgradePos = IndexOfOutside(txt, _updateChecker.ExternalUpgradeVersion, updatePos, _updateChecker.ExternalUpdateVersion.Length);
				}
				else
				{
					upgradePos = txt.IndexOf(_updateChecker.ExternalUpgradeVersion);
					updatePos = IndexOfOutside(txt, _updateChecker.ExternalUpdateVersion, upgradePos, _updateChecker.ExternalUpgradeVersion.Length);
				}
				label.Text = txt;
				// Adds one link per version over the span where that version appears in the text.
				// The longer version is located first and the other is searched outside its span,
				// so the two links do not overlap.
				label.Links.Add(updatePos, _updateChecker.ExternalUpdateVersion.Length, _updateChecker.UpdateUri);
				label.Links.Add(upgradePos, _updateChecker.ExternalUpgradeVersion.Length, _updateChecker.UpgradeUri);
			}
			else if (_updateChecker.UpdatePossible)
			{
				string txt = DistrictManager.StringTable.Get("UpdateAvailable", _updateChecker.ExternalUpdateVersion);
				int updatePos = txt.IndexOf(_updateChecker.ExternalUpdateVersion);
				label.Text = txt;
				label.Links.Add(updatePos, _updateChecker.ExternalUpdateVersion.Length, _updateChecker.UpdateUri);
			}
			else
			{
				string txt = DistrictManager.StringTable.Get("UpgradeAvailable", _updateChecker.ExternalUpgradeVersion);
				int upgradePos = txt.IndexOf(_updateChecker.ExternalUpgradeVersion);
				label.Text = txt;
				label.Links.Add(upgradePos, _updateChecker.ExternalUpgradeVersion.Length, _updateChecker.UpgradeUri);
			}
		}
	
		/// <summary>
		/// Returns the first index of value whose span does not overlap the span starting at
		/// otherPos, or -1 if there is none. A negative otherPos disables the check. Each retry
		/// starts one character later, so matches that overlap each other are still tried.
		/// </summary>
		private static int IndexOfOutside(string text, string value, int otherPos, int otherLength)
		{
			int pos = text.IndexOf(value);
			while (pos >= 0 && otherPos >= 0 && pos < otherPos + otherLength && otherPos < pos + value.Length)
				pos = text.IndexOf(value, pos + 1);
			return pos;
		}

		private void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			_updateChecker.DoCheck();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void label_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// LinkData holds the URI object given to Links.Add, and its string form is what gets
			// started.
			System.Diagnostics.Process.Start(e.Link.LinkData.ToString());
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Components are released only on an explicit Dispose, not when called from a
			// finalizer.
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
		private void InitializeComponent() {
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
	}
}
