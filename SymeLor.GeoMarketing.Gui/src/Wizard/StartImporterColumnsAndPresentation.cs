/*
 * Runs one import wizard step where the user picks a source column to match on, a presentation
 * kind (simple colour map, symbol or chart) and the columns to present. When the step is shown, it
 * restores the presentation choice from the wizard and, if the data handler's matching is flagged
 * invalid, refills the match combo and the checklist from the import layer's columns and the
 * source columns. When the step is validated, it writes the checked layer column keys and the
 * count of checked source columns back to the wizard, builds column matchings on the data handler
 * and, if any source column is checked, runs the import with a progress display and a cancel hook.
 * Returned error codes are turned into messages. For the simple and symbol kinds, the checklist
 * handlers clear other checks, and they share _Checking and _LastCheckedIndex to do so.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using Layer = SymeLor.GeoMarketing.Api.Layer;
using ProjectResource = SymeLor.GeoMarketing.Api.ProjectResource;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	internal class StartImporterColumnsAndPresentation : BaseInteriorStep
	{
		public StartImporterColumnsAndPresentation()
		{
			InitializeComponent();

			// Initialize the strings
			InitStrings();
		}

		/// <summary>
		/// Called after InitializeComponent, so these string-table values replace the fixed title
		/// and description text that the designer code assigns.
		/// </summary>
		private void InitStrings()
		{
			StepTitle = GuiManager.StringTable.Get("StartImporterColumnsAndPresentationStepTitle");
			StepDescription = GuiManager.StringTable.Get("StartImporterColumnsAndPresentationStepDescription");
		}

		private void StartImporterColumnsAndPresentation_ShowStep(object sender, ShowStepEventArgs e)
		{
            //Set the selection to the presentation type.
            switch (((StartImporterWizard)Wizard).Presentation)
            {
                // The index mapping (0 Simple, 1 Symbol, 2 Chart) must match
                // cbPresentation_SelectedIndexChanged. Changing SelectedIndex raises that handler,
                // which writes Presentation back and swaps the preview picture.
                case StartImporterWizard.WizardPresentation.Chart:
                    cbPresentation.SelectedIndex = 2;
                    break;
                case StartImporterWizard.WizardPresentation.Simple:
                    cbPresentation.SelectedIndex = 0;
                    break;
                case StartImporterWizard.WizardPresentation.Symbol:
                    cbPresentation.SelectedIndex = 1;
                    break;
            }

			// The lists are rebuilt only while the matching is flagged invalid; otherwise the
			// match column and checks the user set earlier stay in the controls.
			if (((DataHandlerWizard)Wizard).DataHandler.MatchingInvalid)
			{
				//Set the CompareColumns that are stored in the DataHandler
				cbMatchColumn.Items.Clear();
				// A null SourceColumns means there is no external source; the match combo is
				// disabled and ValidateStep takes its layer-only branch.
				if (((DataHandlerWizard)Wizard).DataHandler.SourceColumns != null)
				{
					cbMatchColumn.Enabled = true;

					cbMatchColumn.Items.AddRange(((DataHandlerWizard)Wizard).DataHandler.SourceColumns);
					if (cbMatchColumn.Items.Count > 0)
					{
						cbMatchColumn.SelectedIndex = 0;
					}
				}
				else
				{
					cbMatchColumn.Enabled = false;
				}

				//Set the presentation columns
				clbPresentationColumns.Items.Clear();
				FillPresentationColumns();
				if (clbPresentationColumns.Items.Count > 0)
				{
					clbPresentationColumns.SelectedIndex = 0;
				}

                // Overrides the selection restored by the switch above whenever the lists are
                // rebuilt. If the index actually changes, the handler also sets the wizard's
                // Presentation to Simple and trims the checklist to one item.
                cbPresentation.SelectedIndex = 0; // Simple Color Map Presentation is the default
			}
			// Despite its name, this holds the import layer's id column name; it is passed as a
			// format argument to each label text below.
			string layerName = ((DataHandlerWizard)Wizard).DataHandler.ImportLayer.IdColumn.Name;
			if (((DataHandlerWizard)Wizard).DataHandler.DataSourceType ==
				DataSourceType.Clipboard)
			{
				lbMatchColumn.Text = GuiManager.StringTable.Get("MatchColumnInClipboard", layerName);
			}
			else
			{
				// The FileInfo constructor throws for a null, empty or malformed path, so the
				// catch falls back to the same generic text used for a missing file.
				try
				{
					//Set the source text
					System.IO.FileInfo sourceFile = new System.IO.FileInfo(((DataHandlerWizard)Wizard).DataHandler.DataSourceFileName);
					if (sourceFile.Exists)
					{
						lbMatchColumn.Text = GuiManager.StringTable.Get("MatchColumnInFile", sourceFile.Name, layerName);
					}
					else
					{
						lbMatchColumn.Text = GuiManager.StringTable.Get("MatchColumn", layerName);
					}
				}
				catch
				{
					//Probably the DataSourceFileName was empty. Ignore it.
					lbMatchColumn.Text = GuiManager.StringTable.Get("MatchColumn", layerName);
				}
			}
		}

		/// <summary>
		/// Guard set while the handlers call SetItemChecked themselves, so the ItemCheck events
		/// those calls raise return at once instead of recursing.
		/// </summary>
		private bool _Checking = false;
		/// <summary>
		/// Index of the item the user most recently checked, or -1 when none; it is the one item
		/// kept when switching to a single-column presentation.
		/// </summary>
		private int _LastCheckedIndex = -1;

		/// <summary>
		/// Loads the import layer if it is not locally open, then adds its columns and then the
		/// source columns. The items are thus Column and SourceColumnWrapper objects, which
		/// ValidateStep tells apart by type.
		/// </summary>
		private void FillPresentationColumns()
		{
			Layer mapLayer = ((DataHandlerWizard)Wizard).DataHandler.ImportLayer;
			if (!mapLayer.IsLocalOpen)
			{
				mapLayer.Project.LoadResource(mapLayer);
			}

			for (int i = 0; i < mapLayer.Columns.Count; i++)
			{
                // Columns of no valid type are left out of both lists, so the user cannot pick them
                // for presentation.
                if (mapLayer.Columns[i].Type != (LayerColumnType)Shared.ColumnType.Invalid)
                {
					clbPresentationColumns.Items.Add(mapLayer.Columns[i]);
				}
			}

			if (((DataHandlerWizard)Wizard).DataHandler.SourceColumns != null)
			{
				SourceColumnWrapper[] sourceColumns = ((DataHandlerWizard)Wizard).DataHandler.SourceColumns;
				for (int i = 0; i < sourceColumns.Length; i++)
				{
                    if (sourceColumns[i].ColumnType != (LayerColumnType)Shared.ColumnType.Invalid)
                    {
						clbPresentationColumns.Items.Add(sourceColumns[i]);
					}
				}
			}
		}

		/// <summary>
		/// On cancel, the wizard stays on this step. Without a source, only layer column keys are
		/// stored and no import runs; with a source, matchings are built and the import executes.
		/// </summary>
		private void StartImporterColumnsAndPresentation_ValidateStep(object sender, CancelEventArgs e)
		{
			try
			{
				List<string> colList;
				int i;

				// The ExternalColumns count of 0 and the early return skip the match column,
				// LoadResource and Execute entirely.
				if (((DataHandlerWizard)Wizard).DataHandler.SourceColumns == null)
				{
					//No DataSource, so only check the internal columns
					colList = new List<string>();
					for (i = 0; i < clbPresentationColumns.CheckedItems.Count; i++)
					{
						if (clbPresentationColumns.CheckedItems[i] is Column)
						{
							colList.Add(((Column)clbPresentationColumns.CheckedItems[i]).Key);
						}
					}

					((StartImporterWizard)Wizard).InternalColumnKeys = colList.ToArray();
					((StartImporterWizard)Wizard).ExternalColumns = 0;
					return;
				}

				// Stays empty if no import runs; handleErrorString is reached only after Execute.
				string errorString = "";

				((DataHandlerWizard)Wizard).DataHandler.Project.LoadResource(((DataHandlerWizard)Wizard).DataHandler.ImportLayer);

				((DataHandlerWizard)Wizard).DataHandler.MatchType = LayerImportMatching.Exact;

				//- Save the compare(match) column -//
				Column tmpCompareCol = ((DataHandlerWizard)Wizard).DataHandler.ImportLayer.IdColumn;

				//Get the define ComboBox (The CompareColumns are stored in it's Items)
				SourceColumnWrapper tmpDefineSourceCol = (SourceColumnWrapper)cbMatchColumn.SelectedItem;
				// Pairs the layer's id column with the source column chosen in cbMatchColumn. If
				// nothing is selected, the cast yields null and reading its properties throws,
				// which the general catch reports as an unknown error, cancelling the step.
				ImportColumnMatching tmpCompareCM = new ImportColumnMatching(tmpCompareCol.Name,
					tmpCompareCol.Key, tmpDefineSourceCol.SourceColumnName,
					tmpCompareCol.Type, ColumnImportAction.Overwrite,
					tmpDefineSourceCol.SourceColumnIndex, false, null);

				((DataHandlerWizard)Wizard).DataHandler.CompareColumn = tmpCompareCM;

				//Get the presentation columns
				List<ImportColumnMatching> tmpExternalMatchings = new List<ImportColumnMatching>();
				colList = new List<string>();
				for (i = 0; i < clbPresentationColumns.CheckedItems.Count; i++)
				{
					if (clbPresentationColumns.CheckedItems[i] is SourceColumnWrapper)
					{
						SourceColumnWrapper source = (SourceColumnWrapper)clbPresentationColumns.CheckedItems[i];
						// Each checked source column becomes a matching built from its own name,
						// type, action, index and number format. Checked layer columns contribute
						// only their keys to colList.
						tmpExternalMatchings.Add(new ImportColumnMatching(source.SourceColumnName, "-2147483648",
							source.SourceColumnName, source.ColumnType, source.Action,
							source.SourceColumnIndex, true, source.NumberFormat));
					}
					else
					{
						// Any item that is not a SourceColumnWrapper came from the layer's Columns
						// in FillPresentationColumns, so the cast to Column holds for the items
						// that list adds.
						colList.Add(((Column)clbPresentationColumns.CheckedItems[i]).Key);
					}
				}

				((StartImporterWizard)Wizard).ExternalColumns = tmpExternalMatchings.Count;
				((StartImporterWizard)Wizard).InternalColumnKeys = colList.ToArray();

				//Create array with all presentaion columns
				ImportColumnMatching[] matchArr = new ImportColumnMatching[tmpExternalMatchings.Count];
				// CopyTo is skipped for an empty list; Matching then receives a zero-length array
				// rather than null.
				if (matchArr.Length > 0)
				{
					tmpExternalMatchings.CopyTo(matchArr);
				}

				((DataHandlerWizard)Wizard).DataHandler.Matching = matchArr;

				// Execute runs only if at least one source column was checked. With only layer
				// columns checked, the step passes without importing.
				if (matchArr.Length > 0)
				{
					// The progress display and the cancel hook are set up right before Execute
					// and undone in the finally block around it.
					Wizard.EnableProgress();
					// The finally block unsubscribes this handler even if Execute throws, so a
					// later cancel click does not set the flag and a repeated validation does not
					// subscribe it twice.
					Wizard.CancelClicked += Wizard_CancelClicked;
					try
					{
						errorString = ((DataHandlerWizard)Wizard).DataHandler.Execute(Wizard);
					}
					finally
					{
						Wizard.DisableProgress();
						Wizard.CancelClicked -= Wizard_CancelClicked;
					}

					// handleErrorString returns true for every recognised error code, keeping the
					// user on this step; an empty or unknown code lets the wizard advance.
					e.Cancel = handleErrorString(errorString);
				}
			}
			catch (RegioApplicationException)
			{
				// Both catches keep the wizard on this step; RegioApplicationException gets the
				// resource-loading message and any other exception gets a generic one.
				MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizardUnableToLoadResource"),
					GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				e.Cancel = true;
			}
			catch
			{
				MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizardUnknownError"),
					GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Subscribed only while Execute runs. It sets the data handler's Cancelled flag rather
		/// than stopping the work itself.
		/// </summary>
		private void Wizard_CancelClicked(object sender, EventArgs e)
		{
			try
			{
				DataHandler import = ((DataHandlerWizard)Wizard).DataHandler;
				import.Cancelled = true;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Maps each known error code to a warning message and returns true to cancel the step. For
		/// example, "ErrorAccessDB" shows the same text as "ErrorOpenDB", and "ErrorInternal" shows
		/// the cancel text.
		/// </summary>
		private bool handleErrorString(string error)
		{
			switch (error)
			{
				case "ErrorFileNotFound":
					MessageBox.Show(this, GuiManager.StringTable.Get("FileDoesNotExist"),
						GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case "ErrorIllegalFileName":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_IllegalFilename"),
						GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case "ErrorOpenDB":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorOpenDB"),
						GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case "ErrorAccessDB":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorOpenDB"),
						GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case "ErrorNoTablePresent":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWzrd_Msg_NoTables"),
						GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case "ErrorNoDataPresent":
					MessageBox.Show(this, GuiManager.StringTable.Get("NoStringPresent"),
						 GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case "ErrorCantImportInColumn":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_CantImportInColumn"),
						GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case "ErrorNoMatchCol":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_NoMatchCol"),
						GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case "ErrorNoCols":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_NoCols"),
						GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case "ErrorCancel":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_Cancel"),
						GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case "ErrorSavedImportDoesNotExist":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_SavedImportDoesNotExist"),
						GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case "ErrorAccessFile":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorRead"),
						GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case "ErrorInternal":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_Cancel"),
						GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case "ErrorConcurrency":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_Concurrency"),
						GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case "ErrorXml":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_XML"),
						GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case "ErrorLayerNotFound":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_LayerNotFound"),
						GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case "ErrorColumnNotFound":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_ColumnNotFound"),
						GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case "ErrorInvalidConfiguration":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_InvalidConfiguration"),
						GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case "ErrorPluginInterrupt":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_PluginInterrupt"),
						GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				// Cancels the step without showing any message.
				case "ErrorUserInterrupt":
					return true;
				// Covers the empty string and unrecognised codes; no message appears and the step
				// is not cancelled.
				default:
					return false;
			}
			return true;
		}


		/// <summary>
		/// Chart (index 2) allows several checked columns. Simple and Symbol keep only
		/// _LastCheckedIndex checked.
		/// </summary>
		private void cbPresentation_SelectedIndexChanged(object sender, EventArgs e)
		{
			switch (cbPresentation.SelectedIndex)
			{
				case 2:
					((StartImporterWizard)Wizard).Presentation = StartImporterWizard.WizardPresentation.Chart;
					pictureBox1.BackgroundImage = _Diagram;
					break;
				case 0:
					((StartImporterWizard)Wizard).Presentation = StartImporterWizard.WizardPresentation.Simple;
					pictureBox1.BackgroundImage = _Simple;
					break;
				case 1:
					((StartImporterWizard)Wizard).Presentation = StartImporterWizard.WizardPresentation.Symbol;
					pictureBox1.BackgroundImage = _Symbol;
					break;

			}
			pictureBox1.Refresh();

			//otherwise, we have to see that only 1 item can be checked at once
			if (cbPresentation.SelectedIndex < 2)
			{
				_Checking = true;
				try
				{
					clbPresentationColumns.BeginUpdate();
					// Walks CheckedIndices backwards so that unchecking an entry does not shift
					// the ones still to visit. Example: checked {1, 3, 4} with last index 3
					// unchecks 4, then 1, leaving 3; with last index -1, all are unchecked.
					for (int i = clbPresentationColumns.CheckedIndices.Count - 1; i >= 0; i--)
					{
						if (clbPresentationColumns.CheckedIndices[i] != _LastCheckedIndex)
						{
							clbPresentationColumns.SetItemChecked(clbPresentationColumns.CheckedIndices[i], false);
						}
					}
					clbPresentationColumns.EndUpdate();
				}
				finally
				{
					_Checking = false;
				}
			}
		}

		/// <summary>
		/// ItemCheck fires before the item's state changes, so e.Index is not yet in CheckedIndices
		/// when it is being checked.
		/// </summary>
		private void clbPresentationColumns_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			if (_Checking)
			{
				return;
			}
			_Checking = true;
			try
			{
				//otherwise, we have to see that only 1 item can be checked at once
				if (cbPresentation.SelectedIndex < 2)
				{
					// For Simple and Symbol, clears the current checks before the new one is
					// applied; the nested ItemCheck events return early because _Checking is set.
					clbPresentationColumns.BeginUpdate();
					for (int i = 0; i < clbPresentationColumns.CheckedIndices.Count; i++)
					{
						clbPresentationColumns.SetItemChecked(clbPresentationColumns.CheckedIndices[i], false);
					}
					clbPresentationColumns.EndUpdate();
				}

				 // The index of the item being checked is recorded; when that item is unchecked,
				 // another still-checked item takes its place. cbPresentation_SelectedIndexChanged
				 // keeps this index checked when it reduces the list to one item.
				 if (e.NewValue == CheckState.Checked)
				 {
					 _LastCheckedIndex = e.Index ;
				 }
				 else if (e.Index == _LastCheckedIndex)
				 {
					 _LastCheckedIndex = -1;
					 // Takes the last other index still in CheckedIndices, or leaves -1 if none
					 // remains.
					 foreach (int checkedIndex in clbPresentationColumns.CheckedIndices)
					 {
						 if (checkedIndex != e.Index) _LastCheckedIndex = checkedIndex;
					 }
				 }
			}
			finally
			{
				_Checking = false;
			}

		}

		#region Designer Code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The three preview bitmaps are created in field initializers rather than added to
			// components, so they are disposed separately.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			if (disposing)
			{
				_Diagram.Dispose();
				_Simple.Dispose();
				_Symbol.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. The three cbPresentation items are added in the order that both
		/// handlers read as 0 Simple, 1 Symbol and 2 Chart, and the fixed title and description set
		/// here are replaced by InitStrings.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartImporterColumnsAndPresentation));
			this.clbPresentationColumns = new System.Windows.Forms.CheckedListBox();
			this.cbMatchColumn = new System.Windows.Forms.ComboBox();
			this.lbMatchColumn = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.cbPresentation = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			this.SuspendLayout();
			// 
			// Description
			// 
			resources.ApplyResources(this.Description, "Description");
			// 
			// clbPresentationColumns
			// 
			this.clbPresentationColumns.CheckOnClick = true;
			this.clbPresentationColumns.FormattingEnabled = true;
			resources.ApplyResources(this.clbPresentationColumns, "clbPresentationColumns");
			this.clbPresentationColumns.Name = "clbPresentationColumns";
			this.clbPresentationColumns.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.clbPresentationColumns_ItemCheck);
			// 
			// cbMatchColumn
			// 
			this.cbMatchColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbMatchColumn.FormattingEnabled = true;
			resources.ApplyResources(this.cbMatchColumn, "cbMatchColumn");
			this.cbMatchColumn.Name = "cbMatchColumn";
			// 
			// lbMatchColumn
			// 
			resources.ApplyResources(this.lbMatchColumn, "lbMatchColumn");
			this.lbMatchColumn.Name = "lbMatchColumn";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// cbPresentation
			// 
			this.cbPresentation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPresentation.FormattingEnabled = true;
            this.cbPresentation.Items.AddRange(new object[] { resources.GetString("cbPresentation.Items"), resources.GetString("cbPresentation.Items1"), resources.GetString("cbPresentation.Items2") });
			resources.ApplyResources(this.cbPresentation, "cbPresentation");
            this.cbPresentation.Name = "cbPresentation";            
			this.cbPresentation.SelectedIndexChanged += new System.EventHandler(this.cbPresentation_SelectedIndexChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// pictureBox2
			// 
			resources.ApplyResources(this.pictureBox2, "pictureBox2");
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.TabStop = false;
			this.toolTip1.SetToolTip(this.pictureBox2, resources.GetString("pictureBox2.ToolTip"));
			// 
			// StartImporterColumnsAndPresentation
			// 
			this.Controls.Add(this.pictureBox2);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.cbPresentation);
			this.Controls.Add(this.cbMatchColumn);
			this.Controls.Add(this.clbPresentationColumns);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lbMatchColumn);
			this.Name = "StartImporterColumnsAndPresentation";
			this.StepDescription = "Wählen Sie eine Abgleichspalte, die gewünschte Analyse und die zu analysierenden D" +
					"atenspalten aus.";
			this.StepTitle = "Wie sollen Ihre Daten analysiert werden?";
			this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.StartImporterColumnsAndPresentation_ShowStep);
			this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.StartImporterColumnsAndPresentation_ValidateStep);
			this.Controls.SetChildIndex(this.lbMatchColumn, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.label2, 0);
			this.Controls.SetChildIndex(this.clbPresentationColumns, 0);
			this.Controls.SetChildIndex(this.Description, 0);
			this.Controls.SetChildIndex(this.cbMatchColumn, 0);
			this.Controls.SetChildIndex(this.cbPresentation, 0);
			this.Controls.SetChildIndex(this.pictureBox1, 0);
			this.Controls.SetChildIndex(this.pictureBox2, 0);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Loaded as embedded resources scoped to the ImportWizard type's namespace; shown as
		/// pictureBox1's background for the selected presentation and disposed in Dispose.
		/// </summary>
		private System.Drawing.Bitmap _Diagram = new System.Drawing.Bitmap(typeof(ImportWizard), "Diagramme.png");
		private Bitmap _Simple = new Bitmap(typeof(ImportWizard), "flächeneinfärbung.png");
		private Bitmap _Symbol = new Bitmap(typeof(ImportWizard), "Symboldarstellung.png");

		private System.ComponentModel.IContainer components;
		private CheckedListBox clbPresentationColumns;
		private ComboBox cbMatchColumn;
		private Label lbMatchColumn;
		private Label label1;
		private ComboBox cbPresentation;
		private Label label2;
		private PictureBox pictureBox1;
		private PictureBox pictureBox2;
		private ToolTip toolTip1;

		#endregion
	}
}
