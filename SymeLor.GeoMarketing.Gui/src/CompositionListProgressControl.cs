using System;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Gui
{
	internal partial class CompositionListProgressControl : UserControl
	{
		#region Members

		/// <summary>
		/// Holds what IgnoreProgressEvents(true) returned in Start, so Stop can pass it back.
		/// </summary>
		bool _GuiIgnoresProgressEvents;

		#endregion

		#region Construction and destruction

		public CompositionListProgressControl()
		{
			InitializeComponent();
		}

		#endregion


		#region Properties

		public ProgressControl ProgressControl
		{
			get
			{
				return progressControl1;
			}
		}

		#endregion


		#region Invocation / Visualization

		public void Start()
		{
			pnlCreateListOkImage.Visible = false;
			pnlCreateMapOkImage.Visible = false;
			pnlCreateReportOkImage.Visible = false;
			pnlCurrentJobImage.Visible = false;

            _GuiIgnoresProgressEvents = GuiComponentAccessor.Instance.IgnoreProgressEvents(true);

			GuiComponentAccessor.Instance.RegioApplication.ProgressStart += new ProgressHandler(Handle_RegioApplication_ProgressStart);
		}

		public void Stop()
		{
			// A new delegate for the same method and target is equal to the one added, so this
			// removes the subscription. Without it, the application keeps a reference to this
			// control.
			GuiComponentAccessor.Instance.RegioApplication.ProgressStart -= new ProgressHandler(Handle_RegioApplication_ProgressStart);

			GuiComponentAccessor.Instance.IgnoreProgressEvents(this._GuiIgnoresProgressEvents);
		}

		internal void StartCreateList()
		{
			// The check icon and the arrow have different parents (the step panel vs. groupBox1),
			// so the point goes through screen coordinates. Only its Y is copied to the arrow.
			Point p = this.pnlCreateListOkImage.Parent.PointToScreen(this.pnlCreateListOkImage.Location);
			this.pnlCurrentJobImage.Top = this.pnlCurrentJobImage.Parent.PointToClient(p).Y;
			this.pnlCurrentJobImage.Visible = true;

			// Processes pending messages so the moved arrow is painted before the caller
			// continues.
			Application.DoEvents();
		}

		internal void FinishCreateList()
		{
			this.pnlCurrentJobImage.Visible = false;
			this.pnlCreateListOkImage.Visible = true;
			Application.DoEvents();
		}

		internal void StartCreateMap()
		{
			Point p = this.pnlCreateMapOkImage.Parent.PointToScreen(this.pnlCreateMapOkImage.Location);
			this.pnlCurrentJobImage.Top = this.pnlCurrentJobImage.Parent.PointToClient(p).Y;
			this.pnlCurrentJobImage.Visible = true;

			Application.DoEvents();
		}

		internal void FinishCreateMap()
		{
			this.pnlCurrentJobImage.Visible = false;
			this.pnlCreateMapOkImage.Visible = true;
			Application.DoEvents();
		}

		internal void StartCreateReport()
		{
			Point p = this.pnlCreateReportOkImage.Parent.PointToScreen(this.pnlCreateReportOkImage.Location);
			this.pnlCurrentJobImage.Top = this.pnlCurrentJobImage.Parent.PointToClient(p).Y;
			this.pnlCurrentJobImage.Visible = true;

			Application.DoEvents();
		}

		internal void FinishCreateReport()
		{
			this.pnlCurrentJobImage.Visible = false;
			this.pnlCreateReportOkImage.Visible = true;
			Application.DoEvents();
		}

		#endregion


		#region Event handling

		/// <param name="p"></param>
		void Handle_RegioApplication_ProgressStart(Progress p)
		{
			this.progressControl1.Init(p, false);
		}

		#endregion
	}
}
