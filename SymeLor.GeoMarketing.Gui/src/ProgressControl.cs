/*
 * A WinForms user control that shows one label and one progress bar for each nesting level of a
 * hierarchical Progress object. Init subscribes to the application's progress start, step and
 * reset events, optionally disables the rest of the GUI, and starts the given progress; after that
 * the event handlers drive Start, Step and Reset. A root Start rebuilds the bars, Step moves a
 * level's bar only when its value crosses the next refresh threshold, and Reset clears a level and
 * its children. Cancel only sets a flag, which the next Step turns into CancelAll on the progress.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.CommonControls;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Gui;

namespace SymeLor.GeoMarketing.Gui
{
	public class ProgressControl : System.Windows.Forms.UserControl
	{
		#region Members

		/// <summary>
		/// Indexed by Progress.Level and sized by InitControls; levels at or beyond the array
		/// length are ignored everywhere.
		/// </summary>
		private ProgressBar[] _ProgressBars;
		private Label[] _Labels;
		private bool _Cancelled = false;
		private bool _Disposed = false;
		/// <summary>
		/// Per level, the value the progress must reach before its bar is redrawn again.
		/// </summary>
		private double[] _StepSums;
		/// <summary>
		/// Per level, how far the threshold in _StepSums advances after each redraw.
		/// </summary>
		private double[] _Steps;
		private bool _ProgressListenersAttached;
		/// <summary>
		/// Fraction of a level's range between redraws; 0.05 gives about 20 bar updates per level.
		/// </summary>
		private float _RefreshStep = 0.05F;
		/// <summary>
		/// Whether the final root Reset may set GuiEnabled back to true.
		/// </summary>
		private bool _EnableGui = true;
		/// <summary>
		/// Holds what IgnoreProgressEvents(true) returned in Init, so the final root Reset can pass
		/// it back.
		/// </summary>
		private bool _GuiIgnoresProgressEvents;
		private System.ComponentModel.IContainer components;

		public event ProgressHandler ProgressStarted;
		public event ProgressHandler ProgressEnd;

		private const int LABEL_PROGRESS_DIST = 4;
		private const int LABEL_HEIGHT = 16;
		private const int PROGRESS_HEIGHT = 24;
		private const int ELEMENT_LEFT_POS = 8;
		#endregion

		#region Construction

		public ProgressControl()
		{
			InitializeComponent();
		}

		#endregion

		#region Public methods

		/// <summary>
		/// This overload always disables the GUI and re-enables it when the last root progress
		/// resets.
		/// </summary>
		public void Init(SymeLor.GeoMarketing.Shared.Progress p)
		{
			AttachProgressListeners();
			GuiComponentAccessor.Instance.GuiEnabled = false;
			_EnableGui = true;
			_GuiIgnoresProgressEvents = GuiComponentAccessor.Instance.IgnoreProgressEvents(true);
			this.Start(p);
		}

		public void Init(SymeLor.GeoMarketing.Shared.Progress p, bool DisableGui)
		{
			AttachProgressListeners();
			if (DisableGui)
			{
				GuiComponentAccessor.Instance.GuiEnabled = false;
				_EnableGui = true;
			}
			else
			{
				// With DisableGui false, the GUI state is neither changed here nor restored in
				// Reset.
				_EnableGui = false; //Nobody else should enable the gui
			}
			_GuiIgnoresProgressEvents = GuiComponentAccessor.Instance.IgnoreProgressEvents(true);
			this.Start(p);
		}
		
		public void Cancel()
		{
			_Cancelled = true;
		}
		
		public bool Cancelled
		{
			get { return _Cancelled; }
		}

		#endregion

		#region Handlers
		private void AttachProgressListeners()
		{
			// The flag keeps the handlers from being subscribed twice, which would process every
			// event twice.
			if (!_ProgressListenersAttached)
			{
				GuiManager.RegioApplication.ProgressStart += new ProgressHandler(Handle_RegioApplication_ProgressStart);
				GuiManager.RegioApplication.ProgressStep += new ProgressHandler(Handle_RegioApplication_ProgressStep);
				GuiManager.RegioApplication.ProgressReset += new ProgressHandler(Handle_RegioApplication_ProgressReset);
				_ProgressListenersAttached = true;
			}
		}
		private void DetachProgressListeners()
		{
			if (_ProgressListenersAttached)
			{
				GuiManager.RegioApplication.ProgressStart -= new ProgressHandler(Handle_RegioApplication_ProgressStart);
				GuiManager.RegioApplication.ProgressStep -= new ProgressHandler(Handle_RegioApplication_ProgressStep);
				GuiManager.RegioApplication.ProgressReset -= new ProgressHandler(Handle_RegioApplication_ProgressReset);
				_ProgressListenersAttached = false;
			}
		}

		private void Handle_RegioApplication_ProgressStart(SymeLor.GeoMarketing.Shared.Progress prg)
		{
			Start(prg);
		}

		private void Handle_RegioApplication_ProgressStep(SymeLor.GeoMarketing.Shared.Progress prg)
		{
			Step(prg);
		}

		private void Handle_RegioApplication_ProgressReset(SymeLor.GeoMarketing.Shared.Progress prg)
		{
			Reset(prg);

			// After a root reset the control stops listening until Init or a new InitControls
			// attaches the handlers again.
			if (prg.IsRoot)
				DetachProgressListeners();
		}
		#endregion

		#region Progress update methods
		
		private void Start(SymeLor.GeoMarketing.Shared.Progress prg)
		{
		
			try
			{
				if (ProgressStarted != null) ProgressStarted(prg);

				// Only a root progress rebuilds the controls, using the deepest level count it
				// reports, and clears a previous cancel.
				if (prg.IsRoot)
				{
					InitControls(prg.MaxLevelCount);
					_Cancelled = false;
				}

				int level = prg.Level;
				if (level >= _ProgressBars.Length) return;

				_ProgressBars[level].Minimum = prg.Minimum;
				_ProgressBars[level].Maximum = prg.Maximum;

				_Labels[level].Text = GuiManager.CreateProgressText(prg);
				_Labels[level].Refresh();

				//Refresh the Label and ProgressBar every 5%
				_Steps[level] = (prg.Maximum - prg.Minimum) * _RefreshStep;
				// Example: Minimum 0 and Maximum 200 give a step of 10, so the first redraw
				// happens at value 10.
				_StepSums[level] = prg.Minimum + _Steps[level];
				// Pumps the message loop so the new label and range are painted while the caller
				// keeps working on this thread.
				Application.DoEvents();
			}
			catch
			{
				Trace.WriteLine("StartProgress failed");
			}
		}



		private void Step(SymeLor.GeoMarketing.Shared.Progress prg)
		{
			
			try
			{
				//Let the form process the repaint events since the progress bar is refreshed
				System.Windows.Forms.Application.DoEvents();

				//If the user pressed the cancel button, cancel all progress levels
				if (_Cancelled) prg.CancelAll();
				
				int level = prg.Level;
				if (level >= _ProgressBars.Length) return;

				if (_Labels[level].Text != GuiManager.CreateProgressText(prg))
				{
					_Labels[level].Text = GuiManager.CreateProgressText(prg);
					_Labels[level].Refresh();
				}
				// Example with step 10: value 9 returns early; value 10 sets the bar and moves the
				// threshold to 20. The threshold advances one step per redraw, so after a jump it
				// redraws on each call until it catches up.
				if (prg.Value < _StepSums[level]) return;
				_StepSums[level] += _Steps[level];
				_ProgressBars[level].Value = prg.Value;

			}
			catch
			{
				Trace.WriteLine("StepProgress failed");
			}
		}



		private void Reset(SymeLor.GeoMarketing.Shared.Progress prg)
		{
			// Resets every nested level below this one first, then this level itself.
			for(SymeLor.GeoMarketing.Shared.Progress curr = prg.Child; curr != null; curr = curr.Child) ResetLevel(curr);
			ResetLevel(prg);

			// GUI state is restored only once, when the root progress reports that it is the last.
			if (prg.IsRoot && prg.IsLast)
			{
				if(_EnableGui)
					GuiComponentAccessor.Instance.GuiEnabled = true;
				GuiComponentAccessor.Instance.IgnoreProgressEvents(_GuiIgnoresProgressEvents);
			}

			Application.DoEvents();
			if (ProgressEnd != null) ProgressEnd(prg);
		}



		
		private void ResetLevel(SymeLor.GeoMarketing.Shared.Progress prg)
		{
			try
			{
				int level = prg.Level;
				if (level >= _ProgressBars.Length) return;
				_ProgressBars[level].Value = prg.Minimum;
				_Labels[level].Text = "";
				//Let the form process the repaint events since the progress bar is refreshed
				Application.DoEvents();

			}
			catch
			{
				Trace.WriteLine("ResetProgress failed");
			}
		}



		#endregion

		#region Control handling methods

		private void InitControls(int count)
		{
			// A count of zero or less keeps the existing controls and arrays.
			if (count <= 0) return;

			int AreaWidth = this.Width - ELEMENT_LEFT_POS*2;
			int AreaHeight = count * (LABEL_HEIGHT + LABEL_PROGRESS_DIST + PROGRESS_HEIGHT + LABEL_PROGRESS_DIST);

			// CleanUp also detaches the listeners, so they are attached again straight away.
			if (_ProgressBars != null)
			{
				CleanUp();
				AttachProgressListeners();
			}
			//
			// create the progressbars and the labels
			//
			_ProgressBars = new ProgressBar[count];
			_Labels = new Label[count];
			_StepSums = new double[count];
			_Steps = new double[count];

			//Place the controls in the upper part of the area
			int ypos = (int)((this.Height - AreaHeight) * 0.3);

			for (int i = 0; i < count; i++)
			{
				_ProgressBars[i] = new System.Windows.Forms.ProgressBar();
				_Labels[i] = new System.Windows.Forms.Label();

				this.Controls.Add(_ProgressBars[i]);
				this.Controls.Add(_Labels[i]);

				// Keeps the new controls above any other children of this control.
				_ProgressBars[i].BringToFront();
				_Labels[i].BringToFront();


				_Labels[i].Location = new Point(ELEMENT_LEFT_POS, ypos);
				_Labels[i].Size = new Size(AreaWidth, LABEL_HEIGHT);
				ypos += LABEL_HEIGHT + LABEL_PROGRESS_DIST;
				_ProgressBars[i].Location = new Point(ELEMENT_LEFT_POS, ypos);
				_ProgressBars[i].Size = new Size(AreaWidth, PROGRESS_HEIGHT);
				ypos += PROGRESS_HEIGHT + LABEL_PROGRESS_DIST;
				_StepSums[i] = 0;
				_Steps[i] = 0;
			}
			this.Refresh();
			
		}

		/// <summary>
		/// Disposes the generated bars and labels, nulls the arrays so InitControls builds fresh
		/// ones, and detaches the progress listeners.
		/// </summary>
		private void CleanUp()
		{
			if (_ProgressBars != null)
			{
				for (int i = 0; i < _ProgressBars.Length; i++)
				{
					_ProgressBars[i].Dispose();
				}
				_ProgressBars = null;
			}
			if (_Labels != null)
			{
				for (int i = 0; i < _Labels.Length; i++)
				{
					_Labels[i].Dispose();
				}
				_Labels = null;
			}
			if (_ProgressListenersAttached) DetachProgressListeners();
		}

		#endregion


		#region IDisposable implementation
		protected override void Dispose(bool disposing)
		{
			//
			// The control may be disposed twice, that's okay
			//
			if (_Disposed) return;
			//
			// Clean up custom components
			//
			CleanUp();
			//
			// Clean up typical components
			//
			if (disposing && components != null) components.Dispose();
			//
			// Call base
			//
			base.Dispose(disposing);
			_Disposed = true;

		}
		#endregion

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ProgressControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Name = "ProgressControl";
			this.Size = new System.Drawing.Size(426, 195);
			this.ResumeLayout(false);
		}

		#endregion

	}

}
