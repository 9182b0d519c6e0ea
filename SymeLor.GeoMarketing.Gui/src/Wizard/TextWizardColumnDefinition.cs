/*
 * A wizard step where the user sets the name, data type and number separators of each column of a
 * text import, shown over a preview of the file. On ShowStep it restores the preview from the
 * wizard's DataHandler, builds one SourceColumnWrapper per preview column and guesses each
 * column's type and separators from the preview lines. Selecting columns in the preview loads the
 * first selected wrapper into the edit controls, and edits in those controls are written back to
 * the selected wrappers. On ValidateStep the next step is chosen by transfer mode, and the
 * wrappers and headers go back to the DataHandler if anything changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Globalization;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using System.Text; 
using FarPoint.Win.Spread;
using SymeLor.GeoMarketing.RegioControls;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	///<summary>
	/// Description for TextWizardColumnDefinition.
	///</summary>
	internal class TextWizardColumnDefinition : BaseInteriorStep
	{
		private TextImportFilePreview textImportFilePreview1;
		private Label label1;
		private Label label2;
		private Label label4;
		private Label label5;
		private System.ComponentModel.IContainer components;

		private TextBox tbColName;
		private ComboBox cbColType;

		private ComboBox cbDecimal;
		private ComboBox cbGroup;
		private Label lblDecimal;
		private Label lblGroup;

		#region Private Member
		
		/// <summary>
		/// Wrappers of the columns currently selected in the preview; element 0 is the one whose
		/// values fill the edit controls and whose separators are checked.
		/// </summary>
		private ArrayList _CurrentColumns = new ArrayList();
		/// <summary>
		/// One wrapper per preview column, indexed by column position; kept across visits so edits
		/// survive unless the column count changes.
		/// </summary>
		private SourceColumnWrapper[] _ImportColumns;

		/// <summary>
		/// Starts true so the first validation always hands the columns to the DataHandler.
		/// </summary>
		private bool _SourceColumnsChanged = true;
		private ToolTip toolTip1;

		/// <summary>
		/// Gibt an, ob längeres Einstellung im Steering sind. Wird benutzt um die Greignisse aus zu setzen
		/// </summary>
		private bool _Initializing;

		#endregion Private Member

		#region Construct

		public TextWizardColumnDefinition()
		{
			InitializeComponent();

			// The designer items are replaced by localized names; their order gives SelectedIndex
			// 0, 1 and 2 the meaning text, integer and floating point, as used in changeColumn and
			// cbColType_SelectedIndexChanged.
			cbColType.Items.Clear();
			cbColType.Items.AddRange(new string[] { GuiManager.StringTable.Get("TextColumn"),
				                                      GuiManager.StringTable.Get("IntegerColumn"),
				                                      GuiManager.StringTable.Get("FloatingpointColumn") });

			InitStrings();
		}

		private void InitStrings()
		{
			StepTitle 			= GuiManager.StringTable.Get("TextWizardColumnDefinitionStepTitle");
			StepDescription 	= GuiManager.StringTable.Get("TextWizardColumnDefinitionStepDescription");
		}

		#endregion Construct

		private void TextWizardColumnDefinition_ShowStep(object sender, SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventArgs e)
		{
			try
			{
				// While set, the control handlers update only the first selected column and do not
				// mark the columns as changed, so loading values into the controls is not taken as
				// a user edit.
				_Initializing = true;

				InitializeCombos();

				//
				// read parameter from DataHandler
				//
				DataHandler dh = ((DataHandlerWizard)this.Wizard).DataHandler;

				// if a previously selected column has been de-selected these columns need to be initialized again
				if ((dh.TransferMode == DataTransferMode.Matching && dh.MatchingInvalid) ||
				    (dh.TransferMode == DataTransferMode.Geocode && dh.GeocodeInvalid))
				{
					// Forces ValidateStep to pass the columns to the DataHandler again even if
					// nothing is edited on this step.
					this._SourceColumnsChanged = true;
				}

				// assign previously settings back
				textImportFilePreview1.UseFixedWidth = dh.UseFixedWidth;
				textImportFilePreview1.PreviewLines = dh.PreviewLines;
				textImportFilePreview1.Separator = dh.Separator;
				textImportFilePreview1.TextMarker = dh.TextMarker;
				textImportFilePreview1.FirstLineIsColumnHeader = dh.FirstLineIsColumnHeader;

				// Without stored indices the preview keeps its own fixed-width column boundaries.
				if (dh.ColumnIndices != null)
				{
					textImportFilePreview1.ColumnIndices = dh.ColumnIndices;
				}
				// The header length check below compares against the preview's headers as they are
				// after this Reset.
				textImportFilePreview1.Reset();

				// import column headers from previous selection and use them as displayed header
				if (dh.ColumnHeaders != null &&
				    textImportFilePreview1.ColumnHeaders != null &&
				    dh.ColumnHeaders.Length == textImportFilePreview1.ColumnHeaders.Length)
				{
					textImportFilePreview1.ColumnHeaders = dh.ColumnHeaders;	
				}
				
				textImportFilePreview1.Refresh();

				// create column informations
				if (this._ImportColumns == null)
				{
					// A rebuild replaces all wrappers and drops earlier edits, so it only happens
					// when there are none yet or the column count differs.
					this.createImportColumns();
				}
				else if (this._ImportColumns.Length != textImportFilePreview1.ColumnCount)
				{
					// number of columns has changed
					this.createImportColumns();
				}

				// update column descriptors
				if (this._ImportColumns != null)
				{
					// Names are refreshed from the preview for every wrapper, including those kept
					// from an earlier visit.
					for (int i = 0; i < this._ImportColumns.Length; i++)
					{
						this._ImportColumns[i].SourceColumnName = textImportFilePreview1.GetColumnName(i);
					}
				}

				// render columns again
				if (textImportFilePreview1.ColumnCount > 0)
				{
					// Selecting column 0 and calling changeColumn fills the edit controls; the
					// combo changes this causes reach their handlers while _Initializing is still
					// set.
					ArrayList selectedIndices = new ArrayList();
					selectedIndices.Add(0);
					textImportFilePreview1.SelectedColumns = selectedIndices;
					this.changeColumn(selectedIndices);
				}

				_Initializing = false;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Item positions are what the SelectedIndexChanged handlers map back to characters:
		/// cbGroup 0 to 3 are point, comma, blank, apostrophe and cbDecimal 0 to 2 are comma,
		/// point, blank, so both lists must stay in this order.
		/// </summary>
		private void InitializeCombos()
		{
			//
			// Group
			//
			this.cbGroup.Items.Clear();
			cbGroup.Items.Add(".");
			cbGroup.Items.Add(",");
			cbGroup.Items.Add(" ");
			cbGroup.Items.Add("'");

			//
			// Decimal
			//
			this.cbDecimal.Items.Clear();
			cbDecimal.Items.Add(",");
			cbDecimal.Items.Add(".");
			cbDecimal.Items.Add(" ");
		}

		private void createImportColumns()
		{
			// create one info for each column of the preview table
			this._ImportColumns = new SourceColumnWrapper[textImportFilePreview1.ColumnCount];

			// Try to recognizes the file layout ...
			NumberFormatInfo[] _NumberFormatInfos;
			// _ImportColumns must already be allocated here, because guessLayerColumnTypes sizes
			// its result arrays from its length.
			SymeLor.GeoMarketing.Api.LayerColumnType[] typ = this.guessLayerColumnTypes(out _NumberFormatInfos);

		
			for (int i = 0; i < this._ImportColumns.Length; i++)
			{
				SourceColumnWrapper colInfo = new SourceColumnWrapper();
				colInfo.SourceColumnName = "";
				colInfo.ColumnType = typ[i];
				// Separators are taken from the guessed format only for numeric columns; text
				// columns keep whatever the wrapper starts with.
				if (typ[i] != SymeLor.GeoMarketing.Api.LayerColumnType.STRING)
				{
					// Only the first character of each separator string is kept.
					colInfo.DecimalChar = _NumberFormatInfos[i].NumberDecimalSeparator[0];
					colInfo.GroupChar = _NumberFormatInfos[i].NumberGroupSeparator[0];
				}
				colInfo.SourceColumnIndex = i;

				// add column descriptor
				this._ImportColumns[i] = colInfo;
			}
		}

		/// <summary>
		/// Returns one type per column and fills numberFormats with its format, testing each
		/// preview row that splits into exactly the column count. Across rows a type is only
		/// widened: text becomes integer or floating point at the first row that parses as a
		/// number, and integer becomes floating point, never back. Example: a column with rows
		/// "12", "abc" ends as INTEGER; adding a row "3.5" that parses with '.' as decimal makes it
		/// FLOATINGPOINT.
		/// </summary>
		private LayerColumnType[] guessLayerColumnTypes(out NumberFormatInfo[] numberFormats)
		{
			//
			// NumberFormatInfo
			//
			numberFormats = new NumberFormatInfo[_ImportColumns.Length];
			
			LayerColumnType[] retValues = new LayerColumnType[numberFormats.Length];
			for (int i = 0; i < numberFormats.Length; i++)
			{
				// Columns that never parse as a number keep this default format and STRING.
				numberFormats[i] = new NumberFormatInfo();
				retValues[i] = LayerColumnType.STRING;
			}


			// get number of lines to be parsed
			List<string[]> farPointViewList = new List<string[]>();
			for (int i = 0; i < textImportFilePreview1.PreviewLines.Length; i++)
			{
				string[] availValues  = null;
				string line = textImportFilePreview1.PreviewLines[i];

				// first line could be columns descriptions
				if ((textImportFilePreview1.FirstLineIsColumnHeader && i == 0))
				{
					continue;
				}
				
				DataHandler dh = ((DataHandlerWizard)this.Wizard).DataHandler;
				// Splits the line the same way the preview does, by fixed column positions or by
				// separator and text marker.
				if (textImportFilePreview1.UseFixedWidth)
				{
					availValues = dh.splitLineFixed(line, textImportFilePreview1.TextMarker, textImportFilePreview1.ColumnIndices);
				}
				else
				{
					availValues = dh.splitLine(line, textImportFilePreview1.Separator, textImportFilePreview1.TextMarker);
				}
				
				// count or number of columns in a line must match number of columns in importdata
				if (availValues.Length == numberFormats.Length)
				{
					// Rows with another field count are ignored, so short or malformed lines
					// cannot shift values into the wrong column.
					farPointViewList.Add(availValues);
				}
			}

			for (int i = 0; i < farPointViewList.Count; i++)
			{
				NumberFormatInfo[] numberTemp = new NumberFormatInfo[retValues.Length];
				LayerColumnType[] temp = GetLayerColumnTypes(farPointViewList[i], numberTemp);
				for (int j = 0; j < temp.Length; j++)
				{
					if (retValues[j] == LayerColumnType.STRING)
					{
						if (temp[j] != LayerColumnType.STRING)
						{
							retValues[j] = temp[j];
							numberFormats[j] = numberTemp[j];
						}
					}
					else
					{
						if (retValues[j] == LayerColumnType.INTEGER &&
							temp[j] == LayerColumnType.FLOATINGPOINT)
						{
							retValues[j] = temp[j];
							numberFormats[j] = numberTemp[j];
						}
					}

				}
			}
			return retValues;
		}


		/// <summary>
		/// Types one split row. Each field is first parsed with a clone of the current culture's
		/// format; if that fails, every pair of differing group and decimal characters is tried, 9
		/// of the 12 pairs. A double that fails as int gives FLOATINGPOINT and overwrites any
		/// earlier pair, while an int gives INTEGER only if nothing matched before, so the last
		/// floating-point pair wins. Example: "1'234" fails in a culture without an apostrophe
		/// group separator, then parses as int with group '\'' and becomes INTEGER.
		/// </summary>
		private LayerColumnType[] GetLayerColumnTypes(string[] strings, NumberFormatInfo[] numberFormats)
		{
			LayerColumnType[] typeArray = new LayerColumnType[numberFormats.Length];
			for (int i = 0; i < typeArray.Length; i++)
			{
				if (strings.Length > i)
				{
					double value;
					numberFormats[i] = null;
					typeArray[i] = LayerColumnType.STRING;
					NumberFormatInfo numberFormat = (NumberFormatInfo)NumberFormatInfo.CurrentInfo.Clone();

					//
					// First check default format !!!
					// 
					if (double.TryParse(strings[i], NumberStyles.Number, numberFormat, out value))
					{
						int temp;
						//
						// Return floatingpoint or integer
						//
						if (!int.TryParse(strings[i], NumberStyles.Number, numberFormat, out temp))
						{
							numberFormats[i] = (NumberFormatInfo)numberFormat.Clone();

							typeArray[i] = LayerColumnType.FLOATINGPOINT;
						}
						else
						{
							numberFormats[i] = (NumberFormatInfo)numberFormat.Clone();
							typeArray[i] = LayerColumnType.INTEGER;
						}
					}
					else
					{
						//
						// Check all other formats !!!
						// 
						
						List<char> groupSeperator = new List<char>();
						groupSeperator.Add(' ');               // blank
						groupSeperator.Add('\'');
						groupSeperator.Add(',');
						groupSeperator.Add('.');

						List<char> decimalSeparator = new List<char>();
						decimalSeparator.Add('.');
						decimalSeparator.Add(',');
						decimalSeparator.Add(' ');              // blank

						NumberFormatInfo temp2 = null;

						for (int j = 0; j < groupSeperator.Count; j++)
						{
							for (int k = 0; k < decimalSeparator.Count; k++)
							{
								// can't be ..
								if (groupSeperator[j] != decimalSeparator[k])
								{
									temp2 = (NumberFormatInfo)NumberFormatInfo.CurrentInfo.Clone();
									
									temp2.NumberGroupSeparator = groupSeperator[j].ToString();
									temp2.NumberDecimalSeparator = decimalSeparator[k].ToString();
									
									int temp;
									if (double.TryParse(strings[i], NumberStyles.Number, temp2, out value))
									{
										if (!int.TryParse(strings[i], NumberStyles.Number, temp2, out temp))
										{
											numberFormats[i] = (NumberFormatInfo)temp2.Clone();
											typeArray[i] = LayerColumnType.FLOATINGPOINT;
										}
										else
										{
											if (typeArray[i] == LayerColumnType.STRING)
											{
												numberFormats[i] = (NumberFormatInfo)temp2.Clone();
												typeArray[i] = LayerColumnType.INTEGER;
											}
										}
									}
								}
							}	
						}
					}
				}
				else
				{
					// Reached only when the row has fewer fields than requested formats.
					numberFormats[i] = null;
					typeArray[i] = LayerColumnType.STRING;
				}
			}
			return typeArray;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The container holds the tooltip, so it is released only on managed disposal.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		#region Vorschauspalten

		private void textImportFilePreview1_SelectedColumnChanged(object sender, EventArgs e)
		{
			try
			{
				// Set so the values loaded for the new selection are not counted as edits.
				_Initializing = true;

				changeColumn(textImportFilePreview1.SelectedColumns);

				_Initializing = false;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		#endregion Vorschauspalten

		/// <summary>
		/// Before switching, the previous first column is checked: a numeric column with equal
		/// decimal and group characters shows a message and stops, leaving the old wrappers in
		/// _CurrentColumns. Otherwise the wrappers for valid indices are collected and the first
		/// one's name, separators and type are shown.
		/// </summary>
		private void changeColumn(ArrayList indices)
		{
			if (this._CurrentColumns.Count > 0)
			{
				// check for valid data !!!!!!!
				if (((SourceColumnWrapper)this._CurrentColumns[0]).DecimalChar == ((SourceColumnWrapper)this._CurrentColumns[0]).GroupChar &&
				    ((SourceColumnWrapper)this._CurrentColumns[0]).ColumnType != SymeLor.GeoMarketing.Api.LayerColumnType.STRING)
				{
					MessageBox.Show(this, GuiManager.StringTable.Get("TextWizardWrongNumberFormat"), GuiManager.StringTable.Get("TextWizardWrongNumberFormatCaption"), MessageBoxButtons.OK);
					return;
				}
			}

			// The name box edits exactly one column, so it is disabled for a multi-selection.
			if (indices.Count > 1)
			{
				// mehr als eine Spalte ausgewählt
				tbColName.Enabled = false;
			}
			else
			{
				tbColName.Enabled = true;
			}

			if (this._ImportColumns != null)
			{
				// relevante Spalteninformation holen
				this._CurrentColumns.Clear();

				foreach (int currentIndex in indices)
				{
					// Indices outside the import columns are skipped.
					if (0 <= currentIndex && currentIndex < this._ImportColumns.Length)
					{
						this._CurrentColumns.Add(this._ImportColumns[currentIndex]);
					}
				}
				
				if (this._CurrentColumns.Count == 1)
				{
					// Spaltenname
					this.tbColName.Text = ((SourceColumnWrapper)this._CurrentColumns[0]).SourceColumnName;
				}

				// Spaltentyp
				this.cbDecimal.Text = ((SourceColumnWrapper)this._CurrentColumns[0]).DecimalChar.ToString();
				this.cbGroup.Text = ((SourceColumnWrapper)this._CurrentColumns[0]).GroupChar.ToString();
			
				// When the index changes, this raises cbColType_SelectedIndexChanged, which shows
				// or hides the separator controls for this type.
				switch (((SourceColumnWrapper)this._CurrentColumns[0]).ColumnType)
				{
					case SymeLor.GeoMarketing.Api.LayerColumnType.STRING:
						this.cbColType.SelectedIndex = 0;
						break;
					case SymeLor.GeoMarketing.Api.LayerColumnType.INTEGER:
						this.cbColType.SelectedIndex = 1;
						break;
					case SymeLor.GeoMarketing.Api.LayerColumnType.FLOATINGPOINT:
						this.cbColType.SelectedIndex = 2;
						break;
				}
			}
		}

		private void tbColName_TextChanged(object sender, EventArgs e)
		{
			try
			{
				// A name applies only when exactly one column is selected; it updates both the
				// wrapper and the preview header.
				if (this._CurrentColumns.Count == 1)
				{
					((SourceColumnWrapper)this._CurrentColumns[0]).SourceColumnName = tbColName.Text;
					this.textImportFilePreview1.SetColumnName(((SourceColumnWrapper)this._CurrentColumns[0]).SourceColumnIndex, tbColName.Text);

					if (!this._Initializing)
					{
						this._SourceColumnsChanged = true;
					}
				}
				// The tooltip mirrors the box text in every case.
				toolTip1.SetToolTip(tbColName, tbColName.Text);
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void cbColType_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (this._CurrentColumns.Count > 0)
				{
					foreach (SourceColumnWrapper colInfo in this._CurrentColumns)
					{
						// During initialization only the first selected column takes the loaded
						// value; afterwards a choice applies to every selected column.
						if (this._Initializing && colInfo != this._CurrentColumns[0]) continue;
						switch (this.cbColType.SelectedIndex)
						{
							case 0:
								// String-Spalte
								colInfo.ColumnType = LayerColumnType.STRING;
								// Separators matter only for numeric columns, so their controls
								// are hidden for text.
								cbDecimal.Visible = false;
								cbGroup.Visible = false;
								lblDecimal.Visible = false;
								lblGroup.Visible = false;
								break;
							case 1:
								// Integer-Spalte
								colInfo.ColumnType = LayerColumnType.INTEGER;
								cbDecimal.Visible = true;
								cbGroup.Visible = true;
								lblDecimal.Visible = true;
								lblGroup.Visible = true;
								break;
							case 2:
								// Floatingpoint-Spalte
								colInfo.ColumnType = LayerColumnType.FLOATINGPOINT;
								cbDecimal.Visible = true;
								cbGroup.Visible = true;
								lblDecimal.Visible = true;
								lblGroup.Visible = true;
								break;

						}
					}

					if (!this._Initializing)
					{
						this._SourceColumnsChanged = true;
					}
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void cbDecimal_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (this._CurrentColumns.Count > 0)
				{
					foreach (SourceColumnWrapper colInfo in this._CurrentColumns)
					{
						if (this._Initializing && colInfo != this._CurrentColumns[0]) continue;
						// first element - comma as decimal separator
						if (cbDecimal.SelectedIndex == 0)
						{
							colInfo.DecimalChar = ',';
						}
						// second - point as decimal separator
						else if (cbDecimal.SelectedIndex == 1)
						{
							colInfo.DecimalChar = '.';
						}
						// space as decimal delimter
						else if (cbDecimal.SelectedIndex == 2)
						{
							colInfo.DecimalChar = ' ';
						}
					}

					if (!_Initializing)
					{
						_SourceColumnsChanged = true;
					}
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void cbGroup_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (this._CurrentColumns.Count > 0)
				{
					foreach (SourceColumnWrapper colInfo in this._CurrentColumns)
					{
						if (this._Initializing && colInfo != this._CurrentColumns[0]) continue;
						switch (cbGroup.SelectedIndex)
						{
							case 0:
								// point as group delimiter
								colInfo.GroupChar = '.';
								break;
							case 1:
								// comma as group delimiter
								colInfo.GroupChar = ',';
								break;
							case 2:
								// blank
								colInfo.GroupChar = ' ';
								break;
							// Index 3 is the apostrophe added last in InitializeCombos.
							case 3:
								colInfo.GroupChar = '\'';
								break;

						}
					}

					if (!_Initializing)
					{
						_SourceColumnsChanged = true;
					}
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Keeps the wizard on this step while the first selected numeric column has equal decimal
		/// and group characters; otherwise routes to geocode configuration or column matching by
		/// transfer mode and publishes the columns if they changed.
		/// </summary>
		private void TextWizardColumnDefinition_ValidateStep(object sender, CancelEventArgs e)
		{
			try
			{
				// read parameter from DataHandler
				DataHandler dh = ((DataHandlerWizard)this.Wizard).DataHandler;
				
				if (_CurrentColumns.Count > 0)
				{
					// check for valid data !!!!!!!
					if (((SourceColumnWrapper)_CurrentColumns[0]).DecimalChar == ((SourceColumnWrapper)_CurrentColumns[0]).GroupChar &&
					    ((SourceColumnWrapper)_CurrentColumns[0]).ColumnType != SymeLor.GeoMarketing.Api.LayerColumnType.STRING)
					{
						MessageBox.Show(this, GuiManager.StringTable.Get("TextWizardWrongNumberFormat"), GuiManager.StringTable.Get("TextWizardWrongNumberFormatCaption"), MessageBoxButtons.OK);
						e.Cancel = true;
						return;
					}
				}

				// get data
				if (dh.TransferMode == DataTransferMode.Geocode)
				{
					this.NextStep = "ConfigurateGeocode";
					// The target step's PreviousStep is set so going back from it returns here.
					this.Wizard.GetStep("ConfigurateGeocode").PreviousStep = "TextWizardColumnDefinition";
				}
				else
				{
					this.NextStep = "MatchColumns";
					this.Wizard.GetStep("MatchColumns").PreviousStep = "TextWizardColumnDefinition";
				}

				// have column descriptions been changed ?
				if (this._SourceColumnsChanged)
				{
					// The array handed over is new, but its elements are the same wrapper objects
					// as in _ImportColumns.
					SourceColumnWrapper[] sourceArray = new SourceColumnWrapper[this._ImportColumns.Length];
					for (int i = 0 ;  i < sourceArray.Length; i++)
					{
						sourceArray[i] = this._ImportColumns[i];
					}
					dh.SourceColumns = sourceArray;
					dh.ColumnHeaders = textImportFilePreview1.ColumnHeaders;
					// Cleared so validating again without edits does not publish the columns a
					// second time.
					this._SourceColumnsChanged = false;
				}
				
			}
			catch (Exception ex)
			{
				// Any failure keeps the wizard on this step.
				e.Cancel = true;
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymeLor.GeoMarketing.Gui.Wizard.TextWizardColumnDefinition));
			this.textImportFilePreview1 = new TextImportFilePreview();
			this.tbColName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.cbColType = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.lblDecimal = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.lblGroup = new System.Windows.Forms.Label();
			this.cbDecimal = new System.Windows.Forms.ComboBox();
			this.cbGroup = new System.Windows.Forms.ComboBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// Description
			// 
			resources.ApplyResources(this.Description, "Description");
			// 
			// textImportFilePreview1
			// 
			this.textImportFilePreview1.ColumnHeaders = null;
			this.textImportFilePreview1.ColumnIndices = ((System.Collections.SortedList)(resources.GetObject("textImportFilePreview1.ColumnIndices")));
			this.textImportFilePreview1.DrawRuler = false;
			this.textImportFilePreview1.DrawSelection = true;
			this.textImportFilePreview1.FirstLineIsColumnHeader = false;
			resources.ApplyResources(this.textImportFilePreview1, "textImportFilePreview1");
			this.textImportFilePreview1.Name = "textImportFilePreview1";
			this.textImportFilePreview1.OnlyText = false;
			this.textImportFilePreview1.PreviewLines = new string[] {
        "Regio.NET;Regio.NET;Regio.NET;Regio.NET",
        "Regio.NET;Regio.NET;Regio.NETRegio.NET;Regio.NET;",
        "Regio.NET;Regio.NET;Regio.NETRegio.NETRegio.NET;Regio.NET;"};
			this.textImportFilePreview1.SelectColumns = true;
			this.textImportFilePreview1.SelectedColumns = ((System.Collections.ArrayList)(resources.GetObject("textImportFilePreview1.SelectedColumns")));
			this.textImportFilePreview1.SelectionColor = System.Drawing.Color.LightBlue;
			this.textImportFilePreview1.Separator = ';';
			this.textImportFilePreview1.TextMarker = '\0';
			this.textImportFilePreview1.UseFixedWidth = true;
			this.textImportFilePreview1.SelectedColumnChanged += new System.EventHandler(this.textImportFilePreview1_SelectedColumnChanged);
			// 
			// tbColName
			// 
			resources.ApplyResources(this.tbColName, "tbColName");
			this.tbColName.Name = "tbColName";
			this.tbColName.TextChanged += new System.EventHandler(this.tbColName_TextChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// cbColType
			// 
			this.cbColType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbColType.Items.AddRange(new object[] {
            resources.GetString("cbColType.Items"),
            resources.GetString("cbColType.Items1"),
            resources.GetString("cbColType.Items2")});
			resources.ApplyResources(this.cbColType, "cbColType");
			this.cbColType.Name = "cbColType";
			this.cbColType.SelectedIndexChanged += new System.EventHandler(this.cbColType_SelectedIndexChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// lblDecimal
			// 
			resources.ApplyResources(this.lblDecimal, "lblDecimal");
			this.lblDecimal.Name = "lblDecimal";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// lblGroup
			// 
			resources.ApplyResources(this.lblGroup, "lblGroup");
			this.lblGroup.Name = "lblGroup";
			// 
			// cbDecimal
			// 
			this.cbDecimal.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbDecimal.Items.AddRange(new object[] {
            resources.GetString("cbDecimal.Items"),
            resources.GetString("cbDecimal.Items1")});
			resources.ApplyResources(this.cbDecimal, "cbDecimal");
			this.cbDecimal.Name = "cbDecimal";
			this.cbDecimal.SelectedIndexChanged += new System.EventHandler(this.cbDecimal_SelectedIndexChanged);
			// 
			// cbGroup
			// 
			this.cbGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbGroup.Items.AddRange(new object[] {
            resources.GetString("cbGroup.Items"),
            resources.GetString("cbGroup.Items1"),
            SymeLor.GeoMarketing.Gui.GuiStrings.CategoryControlCategoryFormat,
            resources.GetString("cbGroup.Items2")});
			resources.ApplyResources(this.cbGroup, "cbGroup");
			this.cbGroup.Name = "cbGroup";
			this.cbGroup.SelectedIndexChanged += new System.EventHandler(this.cbGroup_SelectedIndexChanged);
			// 
			// TextWizardColumnDefinition
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.cbGroup);
			this.Controls.Add(this.cbDecimal);
			this.Controls.Add(this.lblGroup);
			this.Controls.Add(this.lblDecimal);
			this.Controls.Add(this.cbColType);
			this.Controls.Add(this.tbColName);
			this.Controls.Add(this.textImportFilePreview1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label5);
			this.Name = "TextWizardColumnDefinition";
			this.NextStep = "MatchColumns";
			this.StepDescription = "Bestimmen Sie für jede Spalte den Spaltennamen und den Datentyp.";
			this.StepTitle = "Welches Format haben die einzelnen Spalten?";
			this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.TextWizardColumnDefinition_ShowStep);
			this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.TextWizardColumnDefinition_ValidateStep);
			this.Controls.SetChildIndex(this.label5, 0);
			this.Controls.SetChildIndex(this.label4, 0);
			this.Controls.SetChildIndex(this.label2, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.textImportFilePreview1, 0);
			this.Controls.SetChildIndex(this.tbColName, 0);
			this.Controls.SetChildIndex(this.cbColType, 0);
			this.Controls.SetChildIndex(this.Description, 0);
			this.Controls.SetChildIndex(this.lblDecimal, 0);
			this.Controls.SetChildIndex(this.lblGroup, 0);
			this.Controls.SetChildIndex(this.cbDecimal, 0);
			this.Controls.SetChildIndex(this.cbGroup, 0);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
