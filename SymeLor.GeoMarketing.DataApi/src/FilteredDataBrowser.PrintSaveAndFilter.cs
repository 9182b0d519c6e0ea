/*
 * Handles the toolbar's print, save, filter, transfer and group actions by switching on the
 * selected tab of ultraTabControl1. Index 0 works on the objects sheet fpObjects, index 1 on the
 * statistics sheet fpStatistics and index 3 on the PDF report; Print and Save do nothing for any
 * other index. The filter methods edit the target filter when LayerCombo's index is above 0 and
 * the info filter otherwise, then call LayerCombo_ValueChanged to refresh the views.
 * TransferObjects copies the target objects into a new project layer, and RemoveSelectedObjects
 * and UpdateGroupsInToolbar keep the info key list and the group combo in step.
 */
namespace SymeLor.GeoMarketing.DataApi
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Drawing;
    using System.Drawing.Printing;
	using System.Windows.Forms;
	using Infragistics.Win;
	using Infragistics.Win.UltraWinTabControl;
	using Infragistics.Win.UltraWinToolbars;

	using O2S.Components.PDFView4NET;
	using O2S.Components.PDFView4NET.Printing;
	using FarPoint.Excel;
	using FarPoint.Win.Spread;
	using FarPoint.Win.Spread.CellType;
	using FarPoint.Win.Spread.Model;

	using SymeLor.GeoMarketing.Api;
	using SymeLor.GeoMarketing.Interfaces;
	using SymeLor.GeoMarketing.Shared;
	using SymeLor.GeoMarketing.Gui;
	using SymeLor.GeoMarketing.Reporting;

	/// <summary>
	/// Summary description for FilteredDataBrowser.
	/// </summary>
	internal partial class FilteredDataBrowser : System.Windows.Forms.UserControl
	{
		#region methods

		#region Print

		/// <summary>
		/// For tabs 0 and 1 a new PrintDialog is always shown, whatever showDialog says, and its
		/// page settings are copied onto the sheet before printing. For tab 3 pdfDocument1 is
		/// printed, and the dialog appears only when showDialog is true.
		/// </summary>
		private void Print(System.Drawing.Printing.PrintDocument document, bool showDialog)
		{
		
			if (this.ultraTabControl1.SelectedTab.Index == 0)
			{
				// Only a SelectionSheetView is printed; any other sheet type makes this tab a
				// no-op.
				if (fpObjects.Sheets[0] is SelectionSheetView)
				{
					using (System.Windows.Forms.PrintDialog newDialog = new System.Windows.Forms.PrintDialog())
					{
						newDialog.PrinterSettings = document.PrinterSettings;
						if (newDialog.ShowDialog(GuiComponentAccessor.Instance.MdiParent) == DialogResult.OK)
						{
							SelectionSheetView view = fpObjects.Sheets[0] as SelectionSheetView;
							// This runs only after OK, so cancelling the dialog leaves the view
							// untouched.
							view.CacheForPrinting();

							System.Drawing.Printing.PageSettings pageSettings = newDialog.PrinterSettings.DefaultPageSettings;

							// The four page margins are passed on; the last two arguments are
							// given as 0.
							PrintMargin margin = new PrintMargin(pageSettings.Margins.Left, pageSettings.Margins.Top,
								pageSettings.Margins.Right, pageSettings.Margins.Bottom, 0, 0);

							FarPoint.Win.Spread.PrintOrientation orientation = FarPoint.Win.Spread.PrintOrientation.Portrait;
								
							if (pageSettings.Landscape)
							{
								orientation = FarPoint.Win.Spread.PrintOrientation.Landscape;
							}

							// A fresh PrintInfo replaces the previous one, so no setting from an
							// earlier print carries over.
							fpObjects.Sheets[0].PrintInfo = new PrintInfo();
							fpObjects.Sheets[0].PrintInfo.Printer = pageSettings.PrinterSettings.PrinterName;
							fpObjects.Sheets[0].PrintInfo.Margin = margin;
							fpObjects.Sheets[0].PrintInfo.PaperSize = (System.Drawing.Printing.PaperSize)pageSettings.PaperSize;
							fpObjects.Sheets[0].PrintInfo.PaperSource = pageSettings.PaperSource;
							fpObjects.Sheets[0].PrintInfo.Orientation = orientation;
							fpObjects.Sheets[0].PrintInfo.ShowColor = pageSettings.Color;
							fpObjects.Sheets[0].PrintInfo.PageOrder = FarPoint.Win.Spread.PrintPageOrder.OverThenDown;
							fpObjects.Sheets[0].PrintInfo.BestFitCols = true;
							fpObjects.Sheets[0].PrintInfo.BestFitRows = true;
							fpObjects.Sheets[0].PrintInfo.JobName = (view.Layer as ProjectResource).Name;
							fpObjects.Sheets[0].PrintInfo.ShowBorder = false;
							fpObjects.Sheets[0].PrintInfo.ShowColor = pageSettings.Color;

							// Copies are made by repeating the print call, e.g. Copies = 3 gives
							// three PrintSheet calls.
							for(int i = 0; i < newDialog.PrinterSettings.Copies ;i +=1)
							{
								fpObjects.PrintSheet(0);
							}
						}
					}
				}
			}
			else if (this.ultraTabControl1.SelectedTab.Index == 1)
			{
				if (fpStatistics.Sheets[0] is SummarySheetView)
				{
					using (System.Windows.Forms.PrintDialog newDialog = new System.Windows.Forms.PrintDialog())
					{
  						newDialog.PrinterSettings = document.PrinterSettings;
						if (newDialog.ShowDialog(GuiComponentAccessor.Instance.MdiParent) == DialogResult.OK)
						{
							System.Drawing.Printing.PageSettings pageSettings = newDialog.PrinterSettings.DefaultPageSettings;

							PrintMargin margin = new PrintMargin(pageSettings.Margins.Left, pageSettings.Margins.Top,
								pageSettings.Margins.Right, pageSettings.Margins.Bottom, 0, 0);

							FarPoint.Win.Spread.PrintOrientation orientation = FarPoint.Win.Spread.PrintOrientation.Portrait;
							
							if (pageSettings.Landscape)
							{
								orientation = FarPoint.Win.Spread.PrintOrientation.Landscape;
							}

							fpStatistics.Sheets[0].PrintInfo = new PrintInfo();
							fpStatistics.Sheets[0].PrintInfo.Printer = pageSettings.PrinterSettings.PrinterName;
							fpStatistics.Sheets[0].PrintInfo.Margin = margin;
							fpStatistics.Sheets[0].PrintInfo.PaperSize = (System.Drawing.Printing.PaperSize)pageSettings.PaperSize;
							fpStatistics.Sheets[0].PrintInfo.PaperSource = pageSettings.PaperSource;
							fpStatistics.Sheets[0].PrintInfo.Orientation = orientation;
							fpStatistics.Sheets[0].PrintInfo.ShowColor = pageSettings.Color;
							fpStatistics.Sheets[0].PrintInfo.PageOrder = FarPoint.Win.Spread.PrintPageOrder.OverThenDown;
							fpStatistics.Sheets[0].PrintInfo.BestFitCols = true;
							fpStatistics.Sheets[0].PrintInfo.BestFitRows = true;
							// The job name is taken from the objects sheet, so this requires
							// fpObjects.Sheets[0] to be a SelectionSheetView whose Layer is a
							// ProjectResource.
							fpStatistics.Sheets[0].PrintInfo.JobName = ((fpObjects.Sheets[0] as SelectionSheetView).Layer as ProjectResource).Name;
							fpStatistics.Sheets[0].PrintInfo.ShowBorder = false;
							fpStatistics.Sheets[0].PrintInfo.ShowColor = pageSettings.Color;

							for(int i = 0; i < newDialog.PrinterSettings.Copies;i +=1)
							{
								fpStatistics.PrintSheet(0);
							}
						}
					}
				}
			}
			else if (this.ultraTabControl1.SelectedTab.Index == 3)
			{
				//reports
				printDialog1.Document = document;

				// When showDialog is false, the document's current printer settings are used as
				// they are.
				if (showDialog)
				{
					DialogResult result = printDialog1.ShowDialog(this);
					if (result != DialogResult.OK)
					{
						return;
					}
				}

				// printDialog1.Document is the passed document, assigned above, so its printer
				// settings drive the PDF print.
				PDFPrintSettings settings = new PDFPrintSettings(printDialog1.Document.PrinterSettings);

				pdfDocument1.Print(settings);
			}
		}

		#endregion

		#region Save

		/// <summary>
		/// Exports the visible sheet to the file chosen in saveFileDialog2 with the SaveAsFiltered
		/// flag, then tries to open that file; the report tab is handed to SaveReport.
		/// </summary>
		private void Save()
		{
			if (this.ultraTabControl1.SelectedTab.Index == 0)
			{
				//objects
				if (fpObjects.Sheets[0] is SelectionSheetView)
				{
					if (saveFileDialog2.ShowDialog(GuiComponentAccessor.Instance.MdiParent) == DialogResult.OK)
					{
						SelectionSheetView view = fpObjects.Sheets[0] as SelectionSheetView;

						// The objects view is refilled just before export; the statistics branch
						// has no such step.
						view.FillWithData(false,true,true);

						fpObjects.SaveExcel(saveFileDialog2.FileName, FarPoint.Excel.ExcelSaveFlags.SaveAsFiltered);

						try
						{
		                    // Process.Start opens the file with its associated program. Any
		                    // failure, such as no program registered for the extension, is
		                    // swallowed, and the saved file stays in place.
		                    System.Diagnostics.Process.Start( saveFileDialog2.FileName ); 
                        } 
						catch
						{
						}
					}
				}
			}
			else if (this.ultraTabControl1.SelectedTab.Index == 1)
			{
				//statistics
				if (fpStatistics.Sheets[0] is SummarySheetView)
				{
					if (saveFileDialog2.ShowDialog(GuiComponentAccessor.Instance.MdiParent) == DialogResult.OK)
					{
						fpStatistics.SaveExcel(saveFileDialog2.FileName, FarPoint.Excel.ExcelSaveFlags.SaveAsFiltered);

						try
						{
		                    System.Diagnostics.Process.Start( saveFileDialog2.FileName ); 
                        } 
						catch
						{
						}
					}
				}
			}
			else if (this.ultraTabControl1.SelectedTab.Index == 3)
			{
				//reports
				this.SaveReport();
			}
		}

		#endregion

		#region DeleteFilter

		/// <summary>
		/// A LayerCombo index above 0 means the target layer; 0, or -1 when nothing is selected,
		/// means the info layer. Clearing the info filter resets _FilteredInfoObjectKeys to an
		/// empty array rather than null, so UpdateGroupsInToolbar can still pass it on.
		/// </summary>
		private void DeleteFilter()
		{
			Infragistics.Win.UltraWinToolbars.ComboBoxTool tool2 = this.ultraToolbarsManager1.Tools["LayerCombo"] as Infragistics.Win.UltraWinToolbars.ComboBoxTool;

			if (tool2.SelectedIndex > 0)
			{
				this._ReportTargetConfiguration.FilterActive = false;
			}
			else
			{
				this._ReportConfiguration.InfoFilterActive = false;
				this._FilteredInfoObjectKeys = new int[0];
			}

			this.LayerCombo_ValueChanged();
		}

		#endregion

		#region SetFilter

		/// <summary>
		/// Opens the selection dialog seeded with the active filter, or with DialogManager's
		/// default settings for the layer key when no filter is active. The target branch requires
		/// _TargetLayer to be set; the info branch assumes _InfoLayer is set.
		/// </summary>
		private void SetFilter()
		{
			Infragistics.Win.UltraWinToolbars.ComboBoxTool tool2 = this.ultraToolbarsManager1.Tools["LayerCombo"] as Infragistics.Win.UltraWinToolbars.ComboBoxTool;

			if (tool2.SelectedIndex > 0)
			{
				//target layer
				if (this._TargetLayer != null)
				{
					SelectionSettings defaultSettings = DialogManager.Instance.GetSelectionSettings(this._TargetLayer.Key);
					SelectionSettings newSettings = new SelectionSettings();

					if (this._ReportTargetConfiguration.FilterActive)
					{
						newSettings = GuiComponentAccessor.Instance.GetSelectionSettings(GuiComponentAccessor.Instance.MdiParent,
							this._ReportTargetConfiguration.Filter, this._TargetLayer,
							this._TargetObjectKeys);
					}
					else
					{
						newSettings = GuiComponentAccessor.Instance.GetSelectionSettings(GuiComponentAccessor.Instance.MdiParent,
							defaultSettings, this._TargetLayer,
							this._TargetObjectKeys);
					}

					// Only a result with a non-empty LayerKey is stored and activates the filter;
					// otherwise the configuration stays as it was and no refresh happens.
					if (newSettings.LayerKey != "")
					{
						this._ReportTargetConfiguration.Filter = newSettings;
						this._ReportTargetConfiguration.FilterActive = true;
						this.LayerCombo_ValueChanged();
					}
				}
			}
			else
			{
				//info layer
				SelectionSettings defaultSettings = DialogManager.Instance.GetSelectionSettings(this._InfoLayer.Key);
				SelectionSettings newSettings = new SelectionSettings();

				if (this._ReportConfiguration.InfoFilterActive)
				{
					newSettings = GuiComponentAccessor.Instance.GetSelectionSettings(GuiComponentAccessor.Instance.MdiParent,
						this._ReportConfiguration.InfoFilter, this._InfoLayer,
						this._InfoObjectKeys);
				}
				else
				{
					newSettings = GuiComponentAccessor.Instance.GetSelectionSettings(GuiComponentAccessor.Instance.MdiParent, 
						defaultSettings, this._InfoLayer, this._InfoObjectKeys);
				}

				// Same rule as the target branch: an empty LayerKey leaves the info filter
				// unchanged.
				if (newSettings.LayerKey != "")
				{
					this._ReportConfiguration.InfoFilter = newSettings;
					this._ReportConfiguration.InfoFilterActive = true;
					this.LayerCombo_ValueChanged();
				}
			}
		}
		#endregion

		#region TransferObjects

		/// <summary>
		/// Creates a layer of the target layer's type, named from the "TransferLayerName" string
		/// plus the target name and made unique among the project's layers. It then copies
		/// _TargetObjectKeys into it, saves it and closes it. Any exception deletes the partly
		/// built layer and is swallowed, so callers see no error.
		/// </summary>
		private void TransferObjects()
		{
			Project project = GuiComponentAccessor.Instance.RegioApplication.Project;

			string prefix = DataManager.StringTable.Get("TransferLayerName", this._TargetLayer.Name);
			prefix = project.GetUniqueResourceName(prefix, SymeLor.GeoMarketing.Api.ProjectResourceType.Layer);

			Layer newLayer = null;

			try
			{
				newLayer = project.NewLayer(prefix, this._TargetLayer.Type, null);

				// The new layer must be open locally before objects can be copied into it.
				if (!newLayer.IsLocalOpen)
				{
					newLayer.Project.LoadResource(newLayer);
				}

				if (newLayer.Type == SymeLor.GeoMarketing.Api.LayerType.Polygon)
				{
					// For polygon layers, segmentation is matched before copying, so the copied
					// objects meet the same segmentation as their source.
					if (newLayer.IsSegmented != this._TargetLayer.IsSegmented)
					{
						newLayer.SetSegmentation(this._TargetLayer.IsSegmented);
					}
				}

				this._TargetLayer.CopyObjectsTo(newLayer, this._TargetObjectKeys);
				newLayer.IdColumn.Name = this._TargetLayer.IdColumn.Name;

				try
				{
					// Metadata is written in a transaction. On failure it is rolled back and
					// rethrown to the outer catch, which removes the layer.
					newLayer.StartTransaction("TA_SetMetaData");

					// copy metadata
					this.CopyMetaData(this._TargetLayer, newLayer);
					// This runs after CopyMetaData, so the filter text replaces any LayerComment
					// copied from the source.
					this.SetFilterInMetaData(newLayer);

					newLayer.CommitTransaction();
				}
				catch
				{
					newLayer.RollbackTransaction();
					throw;
				}

				newLayer.Save();

				newLayer.Project.CloseResource(newLayer);
			}
			catch
			{
				// newLayer is null when NewLayer itself threw, so there is nothing to close or
				// delete.
				if (newLayer != null)
				{
					newLayer.Project.CloseResource(newLayer);
					newLayer.Project.DeleteResource(newLayer);
					newLayer = null;
				}
			}
		}

		#endregion

		#region SetFilterInMetaData

		/// <summary>
		/// When the target filter is active, its ExtendedSelectionText is written to LayerComment,
		/// replacing any existing value. When it is inactive, the metadata is left as it is.
		/// </summary>
		private void SetFilterInMetaData(Layer layer)
		{
			if (this._ReportTargetConfiguration.FilterActive)
			{
				if (layer.Metadata.ContainsKey("LayerComment"))
				{
					layer.Metadata["LayerComment"] = this._ReportTargetConfiguration.Filter.ExtendedSelectionText;
				}
				else
				{
					layer.Metadata.Add("LayerComment", this._ReportTargetConfiguration.Filter.ExtendedSelectionText);
				}
			}
		}

		#endregion

		#region CopyMetaData

		/// <summary>
		/// Merges source keys into target: matching keys are overwritten and target-only keys are
		/// kept. For example, source {A:1} and target {A:0,B:2} give {A:1,B:2}.
		/// </summary>
		private void CopyMetaData(Layer source, Layer target)
		{
			IDictionary<string, string> sourceMetaData = source.Metadata;
			IDictionary<string, string> targetMetaData = target.Metadata;

			foreach (string key in sourceMetaData.Keys)
			{
				if (targetMetaData.ContainsKey(key))
				{
					targetMetaData[key] = sourceMetaData[key];
				}
				else
				{
					targetMetaData.Add(key, sourceMetaData[key]);
				}
			}
		}

		#endregion

		#region RemoveSelectedObjects

		/// <summary>
		/// Removes the grid's selected objects from the info key list and reapplies it. An empty
		/// selection returns at once without touching the layer.
		/// </summary>
		private void RemoveSelectedObjects()
		{
			if (this.fpObjects.Sheets[0] is SelectionSheetView)
			{
				int[] selectedObjectKeys = (this.fpObjects.Sheets[0] as SelectionSheetView).SelectedObjectKeys;

				if (selectedObjectKeys.Length == 0)
				{
					return;
				}

				// The size is the difference of the lengths, which holds when each selected key
				// occurs exactly once in _InfoObjectKeys. For example, 5 keys with 2 selected
				// gives 3 kept.
				int[] newObjectKeys = new int[this._InfoObjectKeys.Length - selectedObjectKeys.Length];
				int counter = 0;

				for (int i = 0; i < this._InfoObjectKeys.Length; i += 1)
				{
					// This is a linear search per key, so the cost grows with info keys times
					// selected keys.
					if (Array.IndexOf(selectedObjectKeys, this._InfoObjectKeys[i], 0) < 0)
					{
						newObjectKeys[counter] = this._InfoObjectKeys[i];
						counter += 1;
					}
				}

				this.SetInfoObjects(this._InfoLayer, newObjectKeys, false);
			}
		}

		#endregion

		#region UpdateGroupsInToolbar

		/// <summary>
		/// Rebuilds GroupCombo from the report target's group properties. Each group is refilled
		/// with keys first: info-layer groups get the filtered keys while the info filter is active
		/// and all info keys otherwise, and other groups get the target keys. If LayerCombo does
		/// not hold a Layer, the combo is only cleared.
		/// </summary>
		private void UpdateGroupsInToolbar()
		{
			Infragistics.Win.UltraWinToolbars.ComboBoxTool layerCombo = this.ultraToolbarsManager1.Tools["LayerCombo"] as Infragistics.Win.UltraWinToolbars.ComboBoxTool;
			Infragistics.Win.UltraWinToolbars.ComboBoxTool combo = this.ultraToolbarsManager1.Tools["GroupCombo"] as Infragistics.Win.UltraWinToolbars.ComboBoxTool;
			if ((layerCombo.Value is Layer) == false)
			{
				combo.ValueList.ValueListItems.Clear();
				return;
			}

			// The old text is read before Clear so the previous choice can be found again by its
			// display text.
			string oldValue = combo.Text;
			int selectedIndex = -1;

			combo.ValueList.ValueListItems.Clear();

			if (this._ReportTargetConfiguration != null)
			{
				for (int i = 0; i < this._ReportTargetConfiguration.GroupProperties.Count; i += 1)
				{
					ColumnGroupProperties groupProperties = this._ReportTargetConfiguration.GroupProperties[i];

					if (groupProperties.Layer == this._InfoLayer)
					{
						groupProperties.FillWithData(this._ReportConfiguration.InfoFilterActive ? this._FilteredInfoObjectKeys : this._InfoObjectKeys);
					}
					else
					{
						groupProperties.FillWithData(this._TargetObjectKeys);
					}

					// If several groups match the old text, the last one wins. For example, items
					// "A","B","A" with old text "A" give index 2.
					if (groupProperties.ToString() == oldValue)
					{
						selectedIndex = i;
					}

					combo.ValueList.ValueListItems.Add(groupProperties);
				}

				if (combo.ValueList.ValueListItems.Count > 0)
				{
					// selectedIndex stays -1 when nothing matched, so the first item is selected
					// instead.
					if (combo.ValueList.ValueListItems.Count > selectedIndex && selectedIndex >= 0)
					{
						combo.SelectedIndex = selectedIndex;
					}
					else
					{
						combo.SelectedIndex = 0;
					}
				}

				// These run whenever the configuration exists, even if the combo ended up empty.
				this.FillReportConfigTools();
				this.GroupCombo_ValueChanged();
			}
		}

		#endregion

		#endregion
	}
}
