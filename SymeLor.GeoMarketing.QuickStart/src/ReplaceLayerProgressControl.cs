/*
 * Shows the progress of a multi-step layer replacement: five step rows, each with a check image, a
 * shared marker panel that moves to the row being worked on, and a progress bar fed by the
 * application's progress events. Start hides all checks and the marker, subscribes to the progress
 * events and tells the GUI accessor to ignore progress events, saving its previous setting; Stop
 * undoes both, so every Start needs a matching Stop. Each Start step method moves the marker
 * beside its row, and each end method hides the marker and shows that row's check. The Cancelled
 * flag is passed back to the running operation on every progress step.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;
using Progress=SymeLor.GeoMarketing.Shared.Progress;

namespace SymeLor.GeoMarketing.QuickStart
{
    internal partial class ReplaceLayerProgressControl : UserControl, IReplaceLayerSteps
    {
		/// <summary>
		/// Holds the accessor's ignore setting as it was before Start, so Stop can restore it
		/// rather than forcing it off.
		/// </summary>
		private bool _guiIgnoresProgressEvents;
		/// <summary>
		/// Set through Cancelled and cleared whenever a progress run starts or resets.
		/// </summary>
		private bool _cancelled;

		public ReplaceLayerProgressControl()
        {
            InitializeComponent();
        }

		public void Start()
		{
			pnlBackupOkImage.Visible = false;
			pnlUpdateLayerOkImage.Visible = false;
			pnlUpdateRelationsOkImage.Visible = false;
			pnlReplaceMapLayersOkImage.Visible = false;
			pnlSaveLayoutsOkImage.Visible = false;
			
			pnlCurrentJobImage.Visible = false;
			QuickStartManager.RegioApplication.ProgressStart += Handle_RegioApplication_ProgressStart;
			QuickStartManager.RegioApplication.ProgressStep += Handle_RegioApplication_ProgressStep;
			QuickStartManager.RegioApplication.ProgressReset += Handle_RegioApplication_ProgressReset;
			// Must be read before the next call sets the flag to true, or Stop would restore true.
			_guiIgnoresProgressEvents = GuiComponentAccessor.Instance.ProgressEventsIgnored;

			GuiComponentAccessor.Instance.IgnoreProgressEvents(true);
		}

		public void Stop()
		{
			QuickStartManager.RegioApplication.ProgressStart -= Handle_RegioApplication_ProgressStart;
			QuickStartManager.RegioApplication.ProgressStep -= Handle_RegioApplication_ProgressStep;
			QuickStartManager.RegioApplication.ProgressReset -= Handle_RegioApplication_ProgressReset;

			GuiComponentAccessor.Instance.IgnoreProgressEvents(_guiIgnoresProgressEvents);
		}

		public bool Cancelled
		{
			get {return _cancelled;}
			set {_cancelled = value;}
		}

		private void Handle_RegioApplication_ProgressStart(Progress p)
		{
			// A new progress run discards any earlier cancel request.
			_cancelled = false;

			progressBar1.Minimum = p.Minimum;
			progressBar1.Maximum = p.Maximum;
			progressBar1.Value = progressBar1.Minimum;

			lblProgress.Text = createProgressText(p);
			// Processes pending window messages so the bar and label repaint before control
			// returns to the caller.
			Application.DoEvents();
		}

		private void Handle_RegioApplication_ProgressStep(Progress p)
		{
			// Value must lie between the Minimum and Maximum set in ProgressStart, or ProgressBar
			// throws ArgumentOutOfRangeException.
			progressBar1.Value = p.Value;
			// Hands the cancel request back to the progress object, which is how the running
			// operation learns of it.
			p.Cancelled = _cancelled;
			Application.DoEvents();
		}

		private void Handle_RegioApplication_ProgressReset(Progress p)
		{
			_cancelled = false;
			progressBar1.Value = progressBar1.Minimum;
			Application.DoEvents();
		}

		private string createProgressText(Shared.Progress p)
		{
			// Only this ID passes a format argument; FormatArgs must then be an object array with
			// at least one element.
			if(p.ID == "Progress_Import")
				return QuickStartTools.GetLocalString(p.ID, ((object[]) p.FormatArgs)[0]);
			return QuickStartTools.GetLocalString(p.ID);
		}

		#region IReplaceLayerSteps Member

		internal void StartBackup()
		{
			// The check image and the marker sit in different parents, so the point goes through
			// screen coordinates: a check at Y=4 in a row panel at Y=40 gives the marker Top 44 in
			// the group box, borders aside.
			Point p = pnlBackupOkImage.Parent.PointToScreen(pnlBackupOkImage.Location);
			pnlCurrentJobImage.Top = pnlCurrentJobImage.Parent.PointToClient(p).Y;

			pnlCurrentJobImage.Visible = true;
			Application.DoEvents();
		}

		internal void FinishBackup()
		{
			pnlCurrentJobImage.Visible = false;
			pnlBackupOkImage.Visible = true;
			Application.DoEvents();
		}

		/// <summary>
		/// Marks backup as skipped: the label is greyed and no check is shown.
		/// </summary>
		internal void DisableBackup()
		{
			pnlCurrentJobImage.Visible = false;
			lblBackup.Enabled = false;
			pnlBackupOkImage.Visible = false;
			Application.DoEvents();
		}

		void IReplaceLayerSteps.StartUpdateLayer()
		{
			Point p = pnlUpdateLayerOkImage.Parent.PointToScreen(pnlUpdateLayerOkImage.Location);
			pnlCurrentJobImage.Top = pnlCurrentJobImage.Parent.PointToClient(p).Y;

			pnlCurrentJobImage.Visible = true;
			Application.DoEvents();

		}

		void IReplaceLayerSteps.EndUpdateLayer()
		{
			pnlCurrentJobImage.Visible = false;
			pnlUpdateLayerOkImage.Visible = true;
			Application.DoEvents();
		}

		void IReplaceLayerSteps.StartUpdateRelations()
		{
			Point p = pnlUpdateRelationsOkImage.Parent.PointToScreen(pnlUpdateRelationsOkImage.Location);
			pnlCurrentJobImage.Top = pnlCurrentJobImage.Parent.PointToClient(p).Y;

			pnlCurrentJobImage.Visible = true;
			Application.DoEvents();
		}

		void IReplaceLayerSteps.EndUpdateRelations()
		{
			pnlCurrentJobImage.Visible = false;
			pnlUpdateRelationsOkImage.Visible = true;
			Application.DoEvents();
		}

		void IReplaceLayerSteps.StartReplaceMapLayers()
		{
			Point p = pnlReplaceMapLayersOkImage.Parent.PointToScreen(pnlReplaceMapLayersOkImage.Location);
			pnlCurrentJobImage.Top = pnlCurrentJobImage.Parent.PointToClient(p).Y;

			pnlCurrentJobImage.Visible = true;
			Application.DoEvents();
		}

		void IReplaceLayerSteps.EndReplaceMapLayers()
		{
			pnlCurrentJobImage.Visible = false;
			pnlReplaceMapLayersOkImage.Visible = true;
			Application.DoEvents();
		}

		void IReplaceLayerSteps.StartSaveLayouts()
		{
			Point p = pnlSaveLayoutsOkImage.Parent.PointToScreen(pnlSaveLayoutsOkImage.Location);
			pnlCurrentJobImage.Top = pnlCurrentJobImage.Parent.PointToClient(p).Y;

			pnlCurrentJobImage.Visible = true;
			Application.DoEvents();
		}

		void IReplaceLayerSteps.EndSaveLayouts()
		{
			pnlCurrentJobImage.Visible = false;
			pnlSaveLayoutsOkImage.Visible = true;
			Application.DoEvents();
		}
		#endregion

    }
}
