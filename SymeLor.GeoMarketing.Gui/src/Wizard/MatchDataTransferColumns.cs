/*
 * Runs one wizard step that maps source-layer columns onto target-layer columns for a data
 * transfer. Outside MatchCol mode, leaving the step also runs the transfer. ShowStep reads the
 * shared DataTransferHandler and does four things: fills both column controls on the first visit,
 * sets control modes and counter visibility from TransferMode, and rewires NextStep and the
 * finished step's PreviousStep. ValidateStep checks the mapping and writes the column configs and
 * counter settings back into the handler. It then either stores the match column or calls Execute
 * behind a temporary progress overlay. That overlay's start and end events attach and detach the
 * wizard's Cancel button.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	/// <summary>
	/// Column-matching step: source columns are dragged onto target-layer columns. In every mode
	/// except Normal, leaving the step also runs the transfer itself.
	/// </summary>
	internal class MatchDataTransferColumns : BaseInteriorStep 
	{
		#region windows
		private System.ComponentModel.IContainer components;
		private LayerImportControl	layerImportControl1;
		private MatchColumnControl	matchColumnControl1;
		private System.Windows.Forms.Label lblSource;
		private System.Windows.Forms.Label lblLayerName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.TextBox tbCounterColumn;
		private System.Windows.Forms.CheckBox ckbCounter;
		private System.Windows.Forms.Label lbCounterColumn;
		#endregion
		#region constructor
		public MatchDataTransferColumns()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			InitStrings();
		}
		#endregion
		#region dispose

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows-Designer
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MatchDataTransferColumns));
			this.layerImportControl1 = new SymeLor.GeoMarketing.Gui.LayerImportControl();
			this.matchColumnControl1 = new SymeLor.GeoMarketing.Gui.MatchColumnControl();
			this.lblSource = new System.Windows.Forms.Label();
			this.lblLayerName = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.tbCounterColumn = new System.Windows.Forms.TextBox();
			this.ckbCounter = new System.Windows.Forms.CheckBox();
			this.lbCounterColumn = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// Description
			// 
			resources.ApplyResources(this.Description, "Description");
			// 
			// layerImportControl1
			// 
			this.layerImportControl1.BackColor = System.Drawing.Color.White;
			this.layerImportControl1.CompareColumnWrapper = null;
			this.layerImportControl1.Geocode = false;
			this.layerImportControl1.ImportLayer = null;
			resources.ApplyResources(this.layerImportControl1, "layerImportControl1");
			this.layerImportControl1.MatchColVisible = true;
			this.layerImportControl1.MatchList = ((System.Collections.ArrayList)(resources.GetObject("layerImportControl1.MatchList")));
			this.layerImportControl1.Name = "layerImportControl1";
			this.layerImportControl1.TransferMode = false;
			// 
			// matchColumnControl1
			// 
			this.matchColumnControl1.Columns = null;
			this.matchColumnControl1.EnableSelect = true;
			resources.ApplyResources(this.matchColumnControl1, "matchColumnControl1");
			this.matchColumnControl1.Name = "matchColumnControl1";
			this.matchColumnControl1.ShowAllCols = false;
			this.matchColumnControl1.ColumnsSelectedForAdd += new System.EventHandler(this.matchColumnControl1_ColumnsSelectedForAdd);
			// 
			// lblSource
			// 
			this.lblSource.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this.lblSource, "lblSource");
			this.lblSource.Name = "lblSource";
			// 
			// lblLayerName
			// 
			this.lblLayerName.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this.lblLayerName, "lblLayerName");
			this.lblLayerName.Name = "lblLayerName";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// tbCounterColumn
			// 
			resources.ApplyResources(this.tbCounterColumn, "tbCounterColumn");
			this.tbCounterColumn.Name = "tbCounterColumn";
			// 
			// ckbCounter
			// 
			resources.ApplyResources(this.ckbCounter, "ckbCounter");
			this.ckbCounter.Name = "ckbCounter";
			this.ckbCounter.UseVisualStyleBackColor = true;
			// 
			// lbCounterColumn
			// 
			resources.ApplyResources(this.lbCounterColumn, "lbCounterColumn");
			this.lbCounterColumn.Name = "lbCounterColumn";
			// 
			// MatchDataTransferColumns
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tbCounterColumn);
			this.Controls.Add(this.ckbCounter);
			this.Controls.Add(this.lbCounterColumn);
			this.Controls.Add(this.lblSource);
			this.Controls.Add(this.lblLayerName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.layerImportControl1);
			this.Controls.Add(this.matchColumnControl1);
			this.Name = "MatchDataTransferColumns";
			this.NextStep = "ConfigureDataTransferMatching";
			this.PreviousStep = "ConfigureDataTransferCalculation";
			this.StepDescription = "Schieben Sie gegebenenfalls die Abgleich-Spalten nebeneinander und markieren Sie di" +
				"ese.";
			this.StepTitle = "Übertragen Sie die Daten per Drag and Drop vom Quell- auf den Ziel-Layer.";
			this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.MatchDataTransferColumns_ShowStep);
			this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.MatchDataTransferColumns_ValidateStep);
			this.Controls.SetChildIndex(this.Description, 0);
			this.Controls.SetChildIndex(this.matchColumnControl1, 0);
			this.Controls.SetChildIndex(this.layerImportControl1, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.label2, 0);
			this.Controls.SetChildIndex(this.lblLayerName, 0);
			this.Controls.SetChildIndex(this.lblSource, 0);
			this.Controls.SetChildIndex(this.lbCounterColumn, 0);
			this.Controls.SetChildIndex(this.ckbCounter, 0);
			this.Controls.SetChildIndex(this.tbCounterColumn, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#region properties
		/// <summary>
		/// The same handler instance is read and written by both ShowStep and ValidateStep, neither
		/// of which checks it for null, so it has to be assigned before the step is first shown.
		/// </summary>
		public DataTransferHandler DataTransferHandler
		{
			get
			{
				return _DataTransferHandler;
			}
			set
			{
				_DataTransferHandler = value;
			}
		}
		#endregion
		#region fields
		private DataTransferHandler _DataTransferHandler;
		/// <summary>
		/// Non-null only while ValidateStep runs a transfer; it is created there and removed,
		/// disposed and nulled in that method's finally block.
		/// </summary>
		private ProgressControl		_ProgressControl;
		#endregion
		#region methods
		/// <summary>
		/// Runs after InitializeComponent, so these string-table texts replace the fixed title and
		/// description the designer assigns.
		/// </summary>
		private void InitStrings()
		{
			StepTitle		= GuiManager.StringTable.Get("MatchDataTransferColumnsStepTitle");
			StepDescription	= GuiManager.StringTable.Get("MatchDataTransferColumnsStepDescription");
		}
		#endregion
		#region event handlers
		private void MatchDataTransferColumns_ShowStep(object sender, ShowStepEventArgs e)
		{
			try
			{
				// set columns to layerImportControl
				if (_DataTransferHandler.ImportColumnConfigs == null)
				{
					// Both controls and both name labels are filled only on this first pass, while
					// the handler still has no stored column configs.
					layerImportControl1.ImportLayer = _DataTransferHandler.TargetLayer;
					layerImportControl1.init();

					matchColumnControl1.Columns = _DataTransferHandler.SourceColumnWrappers;
					matchColumnControl1.init();

					this.lblLayerName.Text = _DataTransferHandler.TargetLayer.Name;
					this.lblSource.Text = _DataTransferHandler.SourceLayer.Name;

					this.toolTip1.SetToolTip(this.lblLayerName, this.lblLayerName.Text);
					this.toolTip1.SetToolTip(this.lblSource, this.lblSource.Text);
				}

				// Bezeichnerspalte anzeigen?
				if (_DataTransferHandler.DataTransferMode == TransferMode.MatchCol)
				{
					// Only MatchCol shows the match column and only DistributeData switches the
					// control into transfer mode; the NextLocation branch and the final else set
					// identical values.
					layerImportControl1.MatchColVisible = true;
					layerImportControl1.TransferMode = false;
				}
				else 
					if (_DataTransferHandler.DataTransferMode == TransferMode.NextLocation)
				{
					layerImportControl1.MatchColVisible = false;
					layerImportControl1.TransferMode = false;

				}
				else
					if (_DataTransferHandler.DataTransferMode == TransferMode.DistributeData)
				{
					layerImportControl1.MatchColVisible = false;
					layerImportControl1.TransferMode = true;
				}
				else
				{
					layerImportControl1.MatchColVisible = false;
					layerImportControl1.TransferMode = false;
				}
				// In Hierarchy mode, when the source owns the target layer, the owner column is
				// locked so it cannot be overwritten.
				if (_DataTransferHandler.SourceLayer.IsOwnerLayerOf(_DataTransferHandler.TargetLayer.Key)
					&& _DataTransferHandler.DataTransferMode == TransferMode.Hierarchy)
				{
					layerImportControl1.DisableOwnerColumn(true);
				}
				else
				{
					layerImportControl1.DisableOwnerColumn(false);
				}

				// Naechsten Schritt konfigurieren
				if (_DataTransferHandler.DataTransferMode == TransferMode.MatchCol)
				{
					// MatchCol continues to the matching configuration step. Every other mode
					// jumps straight to DataTransferFinished and relabels Next as the calculate
					// button, because ValidateStep then runs the transfer itself. The finished
					// step's PreviousStep is rewired so that Back from it returns to whichever
					// step actually preceded it.
					NextStep = "ConfigureDataTransferMatching";
					Wizard.GetStep("DataTransferFinished").PreviousStep = "ConfigureDataTransferMatching";
					Wizard.NextButtonText = GuiManager.StringTable.Get("WizardNext");
				}
				else
				{
					NextStep = "DataTransferFinished";
					Wizard.GetStep("DataTransferFinished").PreviousStep = "MatchDataTransferColumns";
					Wizard.NextButtonText = GuiManager.StringTable.Get("WizardCalculate");
				}

				// Optional Anzahlspalte anzeigen
				if (_DataTransferHandler.DataTransferMode == TransferMode.MatchCol
					|| _DataTransferHandler.DataTransferMode == TransferMode.ObjectsContained
					|| _DataTransferHandler.DataTransferMode == TransferMode.ContainingObjects
					|| _DataTransferHandler.DataTransferMode == TransferMode.Hierarchy)
				{
					// The counter column is offered only for these four modes, the same four for
					// which ValidateStep copies the counter settings back into the handler.
					ckbCounter.Visible	= true;
					lbCounterColumn.Visible	= true;
					tbCounterColumn.Visible	= true;

					ckbCounter.Checked				= _DataTransferHandler.CreateCounterColumn;
					tbCounterColumn.Text			= _DataTransferHandler.CounterColumnName;
					}
				else
				{
					ckbCounter.Visible	= false;
					lbCounterColumn.Visible	= false;
					tbCounterColumn.Visible	= false; 
				}

				// Runs for every mode and overrides the assignments above. The counter name is
				// always made unique against the target layer's columns.
				ckbCounter.Checked				= _DataTransferHandler.CreateCounterColumn;
				tbCounterColumn.Text			= GetUniqueColumnName(_DataTransferHandler.CounterColumnName);
			}
			catch (Exception ex)
			{
				// Errors are reported but not rethrown, so any control settings made before the
				// failure keep their values.
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Adds " (n)" until the name matches no column in the target layer. For example, with
		/// columns "Count" and "Count (1)", "Count" becomes "Count (2)". The comparison is
		/// case-sensitive.
		/// </summary>
		private string GetUniqueColumnName(string colName)
		{
			Layer targetLayer = _DataTransferHandler.TargetLayer;
			
			// nameIndex only grows, so each restart tries the next suffix; the loop ends after a
			// full pass over the columns finds no clash, returning colName unchanged when it was
			// already free.
			int nameIndex = 0;
			string newColumnName = colName;

			for (int n = 0; n<targetLayer.Columns.Count;n++)
			{
				if (targetLayer.Columns[n].Name == newColumnName)
				{
					nameIndex += 1;
					newColumnName = colName + " (" + nameIndex + ")";
					// Setting n to -1 restarts the scan from column 0 after the loop increment,
					// because a renamed candidate may clash with a column already checked.
					n = -1;
				}
			}

			return newColumnName;
		}

		private void MatchDataTransferColumns_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				// The checks run in this order, and the first one that fails shows its hint and
				// cancels the step before anything is written into the handler.
				if (!layerImportControl1.CheckIdColumn())
				{
					GuiMessages.ShowHint(GuiManager.StringTable.Get("LayerTransferDontImportInIDColumn"));
					e.Cancel = true;
					return;
				}

				if (!layerImportControl1.CheckOwnerColumn())
				{
					GuiMessages.ShowHint(GuiManager.StringTable.Get("LayerTransferDontImportInOwnerColumn"));
					e.Cancel = true;
					return;
				}

				// A TargetColumnKey equal to the text of Int32.MinValue is treated as no match
				// column chosen, which MatchCol mode cannot proceed without.
				if (_DataTransferHandler.DataTransferMode == TransferMode.MatchCol 
					&& layerImportControl1.CompareColumn.TargetColumnKey == Int32.MinValue.ToString())
				{
					GuiMessages.ShowHint(GuiManager.StringTable.Get("LayerTransferNoMatchColumn"));
					e.Cancel = true;
					return;
				}

				if (layerImportControl1.ImportColumnConfigs.Length == 0)
				{
					GuiMessages.ShowHint(GuiManager.StringTable.Get("LayerTransferNoColumnsSelected"));
					e.Cancel = true;
					return;
				}
				
				// Storing this marks the step as initialised, so ShowStep will not reset the
				// controls on the next visit.
				_DataTransferHandler.ImportColumnConfigs = layerImportControl1.ImportColumnConfigs;

				// Optional Anzahlspalte
				if (_DataTransferHandler.DataTransferMode == TransferMode.MatchCol
					|| _DataTransferHandler.DataTransferMode == TransferMode.ObjectsContained
					|| _DataTransferHandler.DataTransferMode == TransferMode.ContainingObjects
					|| _DataTransferHandler.DataTransferMode == TransferMode.Hierarchy)
				{
					// The other modes store false and an empty name, so Execute never receives
					// counter settings those modes do not offer.
					_DataTransferHandler.CreateCounterColumn = ckbCounter.Checked;
					_DataTransferHandler.CounterColumnName	= tbCounterColumn.Text;
				}
				else
				{
					_DataTransferHandler.CreateCounterColumn = false;
					_DataTransferHandler.CounterColumnName	= "";
				}

				// Transfer alleiniger Bezeichner
				if (_DataTransferHandler.DataTransferMode == TransferMode.MatchCol)
				{
					// No transfer runs here in MatchCol mode; the handler keeps the compare column
					// for the matching configuration step that follows.
					_DataTransferHandler.MatchColumn = layerImportControl1.CompareColumn;
				}
				else
				{
					// Layout is suspended while the overlay is added and resumed just before
					// Execute, so the progress control is already sized and in front when the
					// transfer starts.
					this.SuspendLayout();

					// Global progress events are muted during the transfer; the finally block
					// restores the previous state even if Execute throws.
					bool restoreProgressIgnore = _DataTransferHandler.GuiManager.IgnoreProgressEvents(true);
					try
					{
						// Docked to fill the step and brought to the front, the overlay covers
						// both column controls for the duration of the transfer.
						_ProgressControl = new ProgressControl();
						_ProgressControl.Dock = DockStyle.Fill;
						_ProgressControl.Location = new Point(0, 0);
						_ProgressControl.Name = "progressControl1";
						_ProgressControl.Size = this.Size;
						this.Controls.Add(_ProgressControl);
						_ProgressControl.BringToFront();
						_ProgressControl.ProgressStarted += new ProgressHandler(progressControl_ProgressStarted);
						_ProgressControl.ProgressEnd += new ProgressHandler(progressControl_ProgressEnd);	

						string oldStepTitle = StepTitle;
						string oldStepDescription = StepDescription;

						StepTitle = GuiManager.StringTable.Get("TransferingLayerData");
						StepDescription = "";

						this.ResumeLayout();
						try
						{
							// A failed or cancelled transfer keeps the wizard on this step.
							if (!_DataTransferHandler.Execute(_ProgressControl))
							{
								e.Cancel = true;
							}
						}
						finally
						{
							// This cleanup also runs if Execute throws; the outer catch then
							// cancels the step.
							Wizard.CancelClicked -= new System.EventHandler(Wizard_CancelClicked);
							_ProgressControl.ProgressStarted -= new ProgressHandler(progressControl_ProgressStarted);
							_ProgressControl.ProgressEnd -= new ProgressHandler(progressControl_ProgressEnd);	
							this.Controls.Remove(_ProgressControl);
							_ProgressControl.Dispose();
							_ProgressControl = null;

							// Title and description return to the values saved before the
							// transfer, whether it succeeded, returned false or threw.
							StepTitle = oldStepTitle;
							StepDescription = oldStepDescription;
						}
					}
					finally
					{
						_DataTransferHandler.GuiManager.IgnoreProgressEvents(restoreProgressIgnore);
					}
				}

				// Also reached when Execute returned false; only the early validation returns and
				// the catch below leave the calculate text in place.
				Wizard.NextButtonText = GuiManager.StringTable.Get("WizardNext");
			}
			catch (Exception ex)
			{
				// Any exception during validation or transfer keeps the wizard on this step.
				e.Cancel = true;
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void matchColumnControl1_ColumnsSelectedForAdd(object sender, System.EventArgs e)
		{
			try
			{
				// Source columns picked in the match control are handed to the import control,
				// where they become target column assignments.
				layerImportControl1.AddColumns(matchColumnControl1.ColumnsToAdd);
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		
		private void progressControl_ProgressStarted(Progress prg)
		{
			try
			{
				// Raised by the progress control once Execute starts reporting, which is what
				// switches the wizard into its progress state.
				Wizard.EnableProgress();
				// Cancel is routed to the progress control only while a transfer runs; ProgressEnd
				// unsubscribes it again.
				Wizard.CancelClicked += new System.EventHandler(Wizard_CancelClicked);
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void Wizard_CancelClicked(object sender, EventArgs e)
		{
			try
			{
				// Checked because Cancel may arrive after the progress control has been disposed
				// and set to null.
				if (_ProgressControl != null)
				{
					_ProgressControl.Cancel();
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void progressControl_ProgressEnd(Progress prg)
		{
			try
			{
				// Undoes ProgressStarted. The finally block in ValidateStep detaches the Cancel
				// handler again in case this event is never raised, and detaching a handler that
				// is not attached has no effect.
				Wizard.DisableProgress();
				Wizard.CancelClicked -= new System.EventHandler(Wizard_CancelClicked);
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		#endregion
	}
}
