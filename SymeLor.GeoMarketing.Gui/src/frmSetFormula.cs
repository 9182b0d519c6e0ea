/*
 * Builds the formula for one layer column from "bricks", the functions and operators listed in
 * listView1, without typing it. Each brick that GetFormulaItem builds carries parameter types,
 * labels and a String.Format pattern. Choosing a brick makes InitDialog enable up to five combo
 * slots, and FillCombo fills each slot with columns, constants or nested-formula entries.
 * RefreshFormula writes the pattern, filled with the chosen codes, into tbFormula. Nested formulas
 * open another frmSetFormula for the same layer and column. The constructor must run
 * InitializeComponent, InitializeBricks and Initialize in that order, since Initialize parses an
 * existing formula and preselects the brick and slots. On OK, Layer.CheckFormula must accept the
 * text or the dialog stays open.
 */
using SymeLor.GeoMarketing.Shared;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using System.Reflection;

namespace SymeLor.GeoMarketing.Gui
{
	internal partial class frmSetFormula : DefaultModalFormBase
	{
		/// <summary>
		/// Parameter types of the brick shown now, set by InitDialog. Its length is the number of
		/// active slots, and RefreshFormula, FillCombo and btn_Clicked all read it.
		/// </summary>
		private FormulaParameterType[] _Parameters;
		/// <summary>
		/// Layer whose columns fill the combos and which parses (AnalyseFormula) and checks
		/// (CheckFormula) formulas; nested dialogs get the same layer.
		/// </summary>
		private Layer _Layer;
		/// <summary>
		/// Column whose formula is being edited; FillCombo leaves it out of every column list, and
		/// nested dialogs receive it too.
		/// </summary>
		private SymeLor.GeoMarketing.Api.Column _Column;
		/// <summary>
		/// True only while InitDialog runs. It makes cb_SelectedIndexChanged skip opening an editor
		/// when FillCombo's default selection lands on a formula or constant entry that has no code
		/// yet.
		/// </summary>
		private bool _Initializing;
		/// <summary>
		/// True while btn_Clicked removes and reinserts an edited entry. btn_Clicked returns at
		/// once while it is set, so the selection change caused by the reinsert cannot open a
		/// second editor.
		/// </summary>
		private bool _ComboChanging;

		/// <summary>
		/// Type the whole formula must have. It picks the brick set in InitializeBricks, types the
		/// IF branches and maps to the data type given to CheckFormula; the constructor always
		/// overwrites this initial value.
		/// </summary>
		private FormulaParameterType _OutputType = FormulaParameterType.Numeric;
		/// <summary>
		/// Format pattern of the current brick with {0}, {1}... placeholders, taken by InitDialog
		/// from FormulaItem.Formula and filled by RefreshFormula.
		/// </summary>
		private string _FormulaPattern = "";
		/// <summary>
		/// Parameter type each slot's combo was last filled for, so InitDialog refills only the
		/// combos whose type changes. Entries start at the enum's default value, and only indices 0
		/// to 4 are used because there are five combos.
		/// </summary>
		private FormulaParameterType[] _ParameterTypes = new FormulaParameterType[6];

		/// <summary>
		/// Current text of the formula box. RefreshFormula builds it and the user may also edit it;
		/// btn_Clicked reads it from a nested dialog after OK.
		/// </summary>
		public string Formula
		{
			get
			{
				return this.tbFormula.Text;
			}
		}

		/// <summary>
		/// Rejects NumericColumn and the enum's default as output type, because those are parameter
		/// kinds, not formula results. The fields must be set before InitializeBricks and
		/// Initialize, which read _OutputType and _Layer. InitializeComponent comes first because
		/// it creates listView1 and the combos.
		/// </summary>
		public frmSetFormula(FormulaParameterType outputType, Layer layer, SymeLor.GeoMarketing.Api.Column column, string formula)
		{
			if (outputType == FormulaParameterType.NumericColumn || outputType == default(FormulaParameterType))
			{
				throw new ArgumentException("NumericColumn not allowed");
			}

			this._OutputType = outputType;
			this._Layer = layer;
			this._Column = column;

			InitializeComponent();
			InitializeBricks();

			Initialize(formula);
		}

		/// <summary>
		/// Makes the dialog show an existing formula. AnalyseFormula classifies it as a literal, a
		/// column reference or an expression whose pattern names a brick. For an expression,
		/// Initialize selects that brick and tries to set each parameter's slot to a matching
		/// entry. If analysis fails or any step throws, the first brick of the list is selected
		/// instead.
		/// </summary>
		private void Initialize(string formula)
		{
			// A null or empty formula preselects the first brick, but the method still goes on to
			// analyse the formula.
			if (formula == "" || formula == null)
			{
				this.listView1.Items[0].Selected = true;
			}

			// These initial values are only placeholders for the out parameters of AnalyseFormula.
			ApiFormulaType type = ApiFormulaType.Expression;
			ApiFormulaDataType dataType = ApiFormulaDataType.Boolean;
			string[] parameters = null;
			string resultPattern = "";
			bool result = this._Layer.AnalyseFormula(formula, out type, out dataType, out resultPattern, out parameters);
			
			if (result)
			{
				if (type == ApiFormulaType.Literal)
				{
					// Literal and column-reference items are not part of InitializeBricks and are
					// appended here. Their pattern becomes the analysed text itself, and with no
					// parameter types InitDialog enables no slot, so RefreshFormula formats that
					// text with no arguments.
					FormulaItem item = GetFormulaItem(FormulaBricks.LITERAL, this._OutputType);
					item.Formula = resultPattern;
					this.listView1.Items.Add(item);
					item.Selected = true;
					this.InitDialog(item);
					return;
				}
				else if (type == ApiFormulaType.ColumnReference)
				{
					// A bare column reference is shown the same way as a literal: one appended
					// item whose pattern is the reference text.
					FormulaItem item = GetFormulaItem(FormulaBricks.COLREF, this._OutputType);
					item.Formula = resultPattern;
					this.listView1.Items.Add(item);
					item.Selected = true;
					this.InitDialog(item);
					return;
				}
				else
				{
					try
					{
						// For expressions the result pattern is read as a brick name, for example
						// "IF" gives FormulaBricks.IF. A name that is no FormulaBricks member
						// makes Enum.Parse throw, and the catch below then selects the first
						// brick.
						FormulaBricks brick = (FormulaBricks)Enum.Parse(typeof(FormulaBricks), resultPattern);
						FormulaItem item = null;
						// Reuses the listed item for that brick, so a brick already in the list is
						// not added twice; InitDialog then sets up its slots.
						for (int i = 0; i < this.listView1.Items.Count; i++)
						{
							FormulaItem candidate = (FormulaItem)this.listView1.Items[i];
							if (candidate.Type == brick)
							{
								candidate.Selected = true;
								this.listView1.EnsureVisible(i);
								item = candidate;
								InitDialog(candidate);
								break;
							}
						}
						// The brick is valid but not in this output type's list, for example TRUE
						// or FALSE, which InitializeBricks never adds. It is appended, scrolled
						// into view and selected.
						if (item == null)
						{
							item = GetFormulaItem(brick, _OutputType);
							this.listView1.Items.Add(item);
							this.listView1.EnsureVisible(this.listView1.Items.Count - 1);
							item.Selected = true;
							this.InitDialog(item);
						}

						// Matches parameter i to slot i. A formula with more than five parameters
						// makes GetCombo throw, and the catch falls back to the first brick. A
						// parameter that matches nothing leaves its slot on whatever InitDialog
						// and FillCombo chose.
						for (int i = 0; i < parameters.Length; i++)
						{
							ComboBox combo = this.GetCombo(i);
							bool comboMatched = false;
							// The first try is a direct match of an entry's code against the
							// parameter in upper case. This finds column codes and the fixed
							// TRUE() and FALSE() entries whatever the case of the parameter text.
							for (int j = 0; j < combo.Items.Count; j++)
							{
								// The cast holds because FillCombo puts only ColumnDataWrapper
								// entries into the slot combos.
								ColumnDataWrapper cdw = (ColumnDataWrapper)combo.Items[j];
								if (cdw.CodeInternal == parameters[i].ToUpper())
								{
									combo.SelectedIndex = j;
									comboMatched = true;
									break;
								}
							}
							if (!comboMatched)
							{
								// No direct match, so the parameter is analysed on its own. This
								// reuses the outer type and dataType variables, which are not read
								// again afterwards.
								string[] parameters2 = null;
								string resultPattern2 = "";
								bool subResult = this._Layer.AnalyseFormula(parameters[i], out type, out dataType, out resultPattern2, out parameters2);
								if (subResult)
								{
									// A literal goes into the slot's first constant entry of its
									// data type, keeping the parameter's own text and case as the
									// entry's code. Bool and column-only slots have no constant
									// entries, so such a literal stays unmatched.
									if (type == ApiFormulaType.Literal)
									{
										for (int j = 0; j < combo.Items.Count; j++)
										{
											ColumnDataWrapper cdw = (ColumnDataWrapper)combo.Items[j];
											if (dataType == ApiFormulaDataType.Numeric && cdw.NumericConstant)
											{
												cdw.CodeInternal = parameters[i];
												combo.SelectedIndex = j;
												comboMatched = true;
												break;
											}
											else if (dataType == ApiFormulaDataType.String && cdw.TextConstant)
											{
												cdw.CodeInternal = parameters[i];
												combo.SelectedIndex = j;
												comboMatched = true;
												break;
											}
										}
									}
									else if (type == ApiFormulaType.Expression)
									{
										// A nested expression goes into the slot's first formula
										// entry whose kind matches the analysed data type
										// (boolean, numeric or text). That entry's code becomes
										// the parameter text, so the edit button can reopen it
										// later.
										for (int j = 0; j < combo.Items.Count; j++)
										{
											ColumnDataWrapper cdw = (ColumnDataWrapper)combo.Items[j];
											if (cdw.BoolFormula && dataType == ApiFormulaDataType.Boolean)
											{
												cdw.CodeInternal = parameters[i];
												combo.SelectedIndex = j;
												Type t = typeof(ComboBox);
												// Changing an entry's property does not tell the
												// combo, so ComboBox's non-public RefreshItems is
												// called by reflection to make it re-read its items.
												t.InvokeMember("RefreshItems", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null, combo, new object[] { });
												comboMatched = true;
												break;
											}
											else if (cdw.NumericFormula && dataType == ApiFormulaDataType.Numeric)
											{
												cdw.CodeInternal = parameters[i];
												combo.SelectedIndex = j;
												comboMatched = true;
												Type t = typeof(ComboBox);
												t.InvokeMember("RefreshItems", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null, combo, new object[] { });
												break;
											}
											else if (cdw.TextFormula && dataType == ApiFormulaDataType.String)
											{
												cdw.CodeInternal = parameters[i];
												combo.SelectedIndex = j;
												comboMatched = true;
												Type t = typeof(ComboBox);
												t.InvokeMember("RefreshItems", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null, combo, new object[] { });
												break;
											}
										}

									}
								}
							}
						}
					}
					catch
					{
						// Any exception in matching the brick or its parameters ends with the
						// first brick selected, on top of whatever was selected before.
						this.listView1.Items[0].Selected = true;
					}
				}
			}
			else
			{
				// AnalyseFormula could not parse the text, so the first brick is preselected.
				this.listView1.Items[0].Selected = true;
			}
		}

		/// <summary>
		/// Rebuilds the brick list for the output type: text bricks for Text, numeric bricks for
		/// Numeric, boolean bricks for anything else. The first brick added becomes the fallback
		/// selection in Initialize: OP_CONCAT for text, GEOAREA for numbers, OP_EQ otherwise. IF
		/// appears in all three lists, and GetFormulaItem types its two branches with the output
		/// type.
		/// </summary>
		private void InitializeBricks()
		{
			this.listView1.Items.Clear();
			FormulaItem item = null;
			if (this._OutputType == FormulaParameterType.Text)
			{
				item = GetFormulaItem(FormulaBricks.OP_CONCAT, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.IF, this._OutputType);
				this.listView1.Items.Add(item);
				
				item = GetFormulaItem(FormulaBricks.LEFT, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.RIGHT, this._OutputType);
				this.listView1.Items.Add(item);
				
				item = GetFormulaItem(FormulaBricks.SUBSTRING, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.TOLOWER, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.TOMIXED, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.TOUPPER, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.FORMATVALUE, this._OutputType);
				this.listView1.Items.Add(item);
			}
			else if (this._OutputType == FormulaParameterType.Numeric)
			{
				item = GetFormulaItem(FormulaBricks.GEOAREA, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.GEOLENGTH, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.OP_PLUS, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.OP_MINUS, this._OutputType);
				this.listView1.Items.Add(item);
				
				item = GetFormulaItem(FormulaBricks.OP_TIMES, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.OP_DIV, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.ABS, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.LOG, this._OutputType);
				this.listView1.Items.Add(item);
				
				item = GetFormulaItem(FormulaBricks.POW, this._OutputType);
				this.listView1.Items.Add(item);
				
				item = GetFormulaItem(FormulaBricks.SQRT, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.ROUND, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.FLOOR, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.CEILING, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.SUM, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.AVERAGE, this._OutputType);
				this.listView1.Items.Add(item);
				
				item = GetFormulaItem(FormulaBricks.EXPTREND, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.LINEARTREND, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.MAXIMUM, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.MEDIAN, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.MINIMUM, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.TONUMBER, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.PARSENUMBER, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.FIRSTINDEX, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.STRINGLENGTH, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.IF, this._OutputType);
				this.listView1.Items.Add(item);
				
				item = GetFormulaItem(FormulaBricks.COLSTAT_ABSAVGDIST, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.COLSTAT_AVERAGE, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.COLSTAT_INDEX, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.COLSTAT_MAXIMUM, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.COLSTAT_MINIMUM, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.COLSTAT_PERCENTAVGDIST, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.COLSTAT_PERCENTMAX, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.COLSTAT_PERCENTSUM, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.COLSTAT_PERMILLESUM, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.COLSTAT_SUM, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.PI, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.E, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.NULL, this._OutputType);
				this.listView1.Items.Add(item);
			}
			else
			{
				item = GetFormulaItem(FormulaBricks.OP_EQ, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.OP_GREATER, this._OutputType);
				this.listView1.Items.Add(item);
				
				item = GetFormulaItem(FormulaBricks.OP_GEQ, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.OP_LESS, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.OP_LEQ, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.OP_NEQ, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.AND, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.OR, this._OutputType);
				this.listView1.Items.Add(item);
				
				item = GetFormulaItem(FormulaBricks.NOT, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.IF, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.MATCHES, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.CONTAINS, this._OutputType);
				this.listView1.Items.Add(item);

				item = GetFormulaItem(FormulaBricks.ISNULL, this._OutputType);
				this.listView1.Items.Add(item);
			}
		}

		/// <summary>
		/// Builds one list item for a brick. Each resource name string is split on '|': the text
		/// before it becomes the first column and the text after it the second. Every brick that
		/// reads parts[1] therefore needs a '|' in its resource string, or indexing throws.
		/// ParameterNames must have at least as many entries as ParameterTypes, because InitDialog
		/// labels each active slot from it. A brick with no case here comes back with none of these
		/// properties set.
		/// </summary>
		private FormulaItem GetFormulaItem(FormulaBricks type, FormulaParameterType pType)
		{
			FormulaItem result = new FormulaItem();
			string[] parts = null;
			switch (type)
			{
				case FormulaBricks.OP_CONCAT:
					result.Type = FormulaBricks.OP_CONCAT;
					// Has the same pattern as OP_PLUS; only the brick type tells them apart. Its
					// first operand may be number or text, and its second is text.
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.NumericAndText, FormulaParameterType.Text };
					parts = FormulaResources.OP_CONCAT_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.OP_CONCAT_Param1, FormulaResources.OP_CONCAT_Param2 };
					result.Formula = "({0} + {1})";
					break;
				case FormulaBricks.IF:
					result.Type = FormulaBricks.IF;
					// The condition is boolean and both branches take pType, so an IF in a numeric
					// list offers numeric choices for its branches.
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Bool, pType, pType };
					parts = FormulaResources.IF_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.IF_Param1, FormulaResources.IF_Param2, FormulaResources.IF_Param3 };
					result.Formula = "IF({0}, {1}, {2})";
					break;
				case FormulaBricks.LEFT:
					result.Type = FormulaBricks.LEFT;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Text, FormulaParameterType.Numeric };
					parts = FormulaResources.LEFT_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.LEFT_Param1, FormulaResources.LEFT_Param2 };
					result.Formula = "LEFT({0}, {1})";
					break;
				case FormulaBricks.RIGHT:
					result.Type = FormulaBricks.RIGHT;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Text, FormulaParameterType.Numeric };
					parts = FormulaResources.RIGHT_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.RIGHT_Param1, FormulaResources.RIGHT_Param2 };
					result.Formula = "RIGHT({0}, {1})";
					break;
				case FormulaBricks.SUBSTRING:
					result.Type = FormulaBricks.SUBSTRING;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Text, FormulaParameterType.Numeric, FormulaParameterType.Numeric };
					parts = FormulaResources.SUBSTRING_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.SUBSTRING_Param1, FormulaResources.SUBSTRING_Param2, FormulaResources.SUBSTRING_Param3 };
					result.Formula = "SUBSTRING({0}, {1}, {2})";
					break;
				case FormulaBricks.TOLOWER:
					result.Type = FormulaBricks.TOLOWER;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Text };
					parts = FormulaResources.TOLOWER_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.TOLOWER_Param1 };
					result.Formula = "TOLOWER({0})";
					break;
				case FormulaBricks.TOMIXED:
					result.Type = FormulaBricks.TOMIXED;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Text };
					parts = FormulaResources.TOMIXED_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.TOMIXED_Param1 };
					result.Formula = "TOMIXED({0})";
					break;
				case FormulaBricks.TOUPPER:
					result.Type = FormulaBricks.TOUPPER;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Text };
					parts = FormulaResources.TOUPPER_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.TOUPPER_Param1 };
					result.Formula = "TOUPPER({0})";
					break;
				case FormulaBricks.GEOAREA:
					result.Type = FormulaBricks.GEOAREA;
					// Takes no parameters, so InitDialog enables no slot and never reads
					// ParameterNames, which stays unset here.
					result.ParameterTypes = new FormulaParameterType[] { };
					parts = FormulaResources.GEOAREA_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.Formula = "GEOAREA()";
					break;
				case FormulaBricks.GEOLENGTH:
					result.Type = FormulaBricks.GEOLENGTH;
					result.ParameterTypes = new FormulaParameterType[] { };
					parts = FormulaResources.GEOLENGTH_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.Formula = "GEOLENGTH()";
					break;
				case FormulaBricks.OP_PLUS:
					result.Type = FormulaBricks.OP_PLUS;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Numeric, FormulaParameterType.Numeric };
					parts = FormulaResources.OP_PLUS_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.OP_PLUS_Param1, FormulaResources.OP_PLUS_Param2 };
					result.Formula = "({0} + {1})";
					break;
				case FormulaBricks.OP_MINUS:
					result.Type = FormulaBricks.OP_MINUS;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Numeric, FormulaParameterType.Numeric };
					parts = FormulaResources.OP_MINUS_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.OP_MINUS_Param1, FormulaResources.OP_MINUS_Param2 };
					result.Formula = "({0} - {1})";
					break;
				case FormulaBricks.OP_TIMES:
					result.Type = FormulaBricks.OP_TIMES;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Numeric, FormulaParameterType.Numeric };
					parts = FormulaResources.OP_TIMES_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.OP_TIMES_Param1, FormulaResources.OP_TIMES_Param2 };
					result.Formula = "({0} * {1})";
					break;
				case FormulaBricks.OP_DIV:
					result.Type = FormulaBricks.OP_DIV;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Numeric, FormulaParameterType.Numeric };
					parts = FormulaResources.OP_DIV_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.OP_DIV_Param1, FormulaResources.OP_DIV_Param2 };
					result.Formula = "({0} / {1})";
					break;
				case FormulaBricks.ABS:
					result.Type = FormulaBricks.ABS;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Numeric };
					parts = FormulaResources.ABS_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.ABS_Param1 };
					result.Formula = "ABS({0})";
					break;
				case FormulaBricks.LOG:
					result.Type = FormulaBricks.LOG;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Numeric, FormulaParameterType.Numeric };
					parts = FormulaResources.LOG_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.LOG_Param1, FormulaResources.LOG_Param2 };
					result.Formula = "LOG({0}, {1})";
					break;
				case FormulaBricks.POW:
					result.Type = FormulaBricks.POW;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Numeric, FormulaParameterType.Numeric };
					parts = FormulaResources.POW_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.POW_Param1, FormulaResources.POW_Param2 };
					result.Formula = "POW({0}, {1})";
					break;
				case FormulaBricks.SQRT:
					result.Type = FormulaBricks.SQRT;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Numeric };
					parts = FormulaResources.SQRT_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.SQRT_Param1 };
					result.Formula = "SQRT({0})";
					break;
				case FormulaBricks.ROUND:
					result.Type = FormulaBricks.ROUND;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Numeric, FormulaParameterType.Numeric };
					parts = FormulaResources.ROUND_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.ROUND_Param1, FormulaResources.ROUND_Param2 };
					result.Formula = "ROUND({0}, {1})";
					break;
				case FormulaBricks.FLOOR:
					result.Type = FormulaBricks.FLOOR;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Numeric, FormulaParameterType.Numeric };
					parts = FormulaResources.FLOOR_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.FLOOR_Param1, FormulaResources.FLOOR_Param2 };
					result.Formula = "FLOOR({0}, {1})";
					break;
				case FormulaBricks.CEILING:
					result.Type = FormulaBricks.CEILING;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Numeric, FormulaParameterType.Numeric };
					parts = FormulaResources.CEILING_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.CEILING_Param1, FormulaResources.CEILING_Param2 };
					result.Formula = "CEILING({0}, {1})";
					break;
				case FormulaBricks.SUM:
					result.Type = FormulaBricks.SUM;
					// Variadic bricks declare five slots of one type and a single {0} placeholder.
					// RefreshFormula joins the slots in use into it, for example two numeric
					// choices a and b give "SUM(a, b)".
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Numeric, FormulaParameterType.Numeric,
					FormulaParameterType.Numeric, FormulaParameterType.Numeric, FormulaParameterType.Numeric };
					parts = FormulaResources.SUM_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.SUM_Param1, FormulaResources.SUM_Param2, FormulaResources.SUM_Param3,
					FormulaResources.SUM_Param4, FormulaResources.SUM_Param5 };
					result.Formula = "SUM({0})";
					// Makes RefreshFormula join the chosen slots into {0} instead of formatting
					// one placeholder per slot. FillCombo also offers "not used" because the brick
					// has five slots.
					result.ParameterCountVariable = true;
					break;
				case FormulaBricks.AVERAGE:
					result.Type = FormulaBricks.AVERAGE;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Numeric, FormulaParameterType.Numeric,
					FormulaParameterType.Numeric, FormulaParameterType.Numeric, FormulaParameterType.Numeric };
					parts = FormulaResources.AVERAGE_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.AVERAGE_Param1, FormulaResources.AVERAGE_Param2, FormulaResources.AVERAGE_Param3,
					FormulaResources.AVERAGE_Param4, FormulaResources.AVERAGE_Param5 };
					result.Formula = "AVERAGE({0})";
					result.ParameterCountVariable = true;
					break;
				case FormulaBricks.EXPTREND:
					result.Type = FormulaBricks.EXPTREND;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Numeric, FormulaParameterType.Numeric,
					FormulaParameterType.Numeric, FormulaParameterType.Numeric, FormulaParameterType.Numeric };
					parts = FormulaResources.EXPTREND_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.EXPTREND_Param1, FormulaResources.EXPTREND_Param2, FormulaResources.EXPTREND_Param3,
					FormulaResources.EXPTREND_Param4, FormulaResources.EXPTREND_Param5 };
					result.Formula = "EXPTREND({0})";
					result.ParameterCountVariable = true;
					break;
				case FormulaBricks.LINEARTREND:
					result.Type = FormulaBricks.LINEARTREND;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Numeric, FormulaParameterType.Numeric,
					FormulaParameterType.Numeric, FormulaParameterType.Numeric, FormulaParameterType.Numeric };
					parts = FormulaResources.LINEARTREND_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.LINEARTREND_Param1, FormulaResources.LINEARTREND_Param2, FormulaResources.LINEARTREND_Param3,
					FormulaResources.LINEARTREND_Param4, FormulaResources.LINEARTREND_Param5 };
					result.Formula = "LINEARTREND({0})";
					result.ParameterCountVariable = true;
					break;
				case FormulaBricks.MAXIMUM:
					result.Type = FormulaBricks.MAXIMUM;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Numeric, FormulaParameterType.Numeric,
					FormulaParameterType.Numeric, FormulaParameterType.Numeric, FormulaParameterType.Numeric };
					parts = FormulaResources.MAXIMUM_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.MAXIMUM_Param1, FormulaResources.MAXIMUM_Param2, FormulaResources.MAXIMUM_Param3,
					FormulaResources.MAXIMUM_Param4, FormulaResources.MAXIMUM_Param5 };
					result.Formula = "MAXIMUM({0})";
					result.ParameterCountVariable = true;
					break;
				case FormulaBricks.MEDIAN:
					result.Type = FormulaBricks.MEDIAN;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Numeric, FormulaParameterType.Numeric,
					FormulaParameterType.Numeric, FormulaParameterType.Numeric, FormulaParameterType.Numeric };
					parts = FormulaResources.MEDIAN_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.MEDIAN_Param1, FormulaResources.MEDIAN_Param2, FormulaResources.MEDIAN_Param3,
					FormulaResources.MEDIAN_Param4, FormulaResources.MEDIAN_Param5 };
					result.Formula = "MEDIAN({0})";
					result.ParameterCountVariable = true;
					break;
				case FormulaBricks.MINIMUM:
					result.Type = FormulaBricks.MINIMUM;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Numeric, FormulaParameterType.Numeric,
					FormulaParameterType.Numeric, FormulaParameterType.Numeric, FormulaParameterType.Numeric };
					parts = FormulaResources.MINIMUM_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.MINIMUM_Param1, FormulaResources.MINIMUM_Param2, FormulaResources.MINIMUM_Param3,
					FormulaResources.MINIMUM_Param4, FormulaResources.MINIMUM_Param5 };
					result.Formula = "MINIMUM({0})";
					result.ParameterCountVariable = true;
					break;
				case FormulaBricks.TONUMBER:
					result.Type = FormulaBricks.TONUMBER;
					// Converts text to a number, so this numeric brick's only slot lists text
					// columns and text formula and constant entries.
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Text };
					parts = FormulaResources.TONUMBER_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.TONUMBER_Param1 };
					result.Formula = "TONUMBER({0})";
					break;
				case FormulaBricks.PARSENUMBER:
					result.Type = FormulaBricks.PARSENUMBER;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Text, FormulaParameterType.Text };
					parts = FormulaResources.PARSENUMBER_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.PARSENUMBER_Param1, FormulaResources.PARSENUMBER_Param2 };
					result.Formula = "PARSENUMBER({0}, {1})";
					break;
				case FormulaBricks.FORMATVALUE:
					result.Type = FormulaBricks.FORMATVALUE;
					// Appears in the text list but takes a numeric first argument, so that slot
					// offers numeric columns and nested numeric formulas.
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Numeric, FormulaParameterType.Text };
					parts = FormulaResources.FORMATVALUE_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.FORMATVALUE_Param1, FormulaResources.FORMATVALUE_Param2 };
					result.Formula = "FORMATVALUE({0}, {1})";
					break;
				case FormulaBricks.FIRSTINDEX:
					result.Type = FormulaBricks.FIRSTINDEX;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Text, FormulaParameterType.Text };
					parts = FormulaResources.FIRSTINDEX_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.FIRSTINDEX_Param1, FormulaResources.FIRSTINDEX_Param2 };
					result.Formula = "FIRSTINDEX({0}, {1})";
					break;
				case FormulaBricks.STRINGLENGTH:
					result.Type = FormulaBricks.STRINGLENGTH;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Text };
					parts = FormulaResources.STRINGLENGTH_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.STRINGLENGTH_Param1 };
					result.Formula = "STRINGLENGTH({0})";
					break;
				case FormulaBricks.COLSTAT_ABSAVGDIST:
					result.Type = FormulaBricks.COLSTAT_ABSAVGDIST;
					// NumericColumn slots list only non-text columns, with no constant or formula
					// entries. The pattern appends a property to the column code, as in
					// "{0}.ABSAVGDIST".
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.NumericColumn };
					parts = FormulaResources.COLSTAT_ABSAVGDIST_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.COLSTAT_ABSAVGDIST_Param1 };
					result.Formula = "{0}.ABSAVGDIST";
					break;
				case FormulaBricks.COLSTAT_AVERAGE:
					result.Type = FormulaBricks.COLSTAT_AVERAGE;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.NumericColumn };
					parts = FormulaResources.COLSTAT_AVERAGE_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.COLSTAT_AVERAGE_Param1 };
					result.Formula = "{0}.AVERAGE";
					break;
				case FormulaBricks.COLSTAT_INDEX:
					result.Type = FormulaBricks.COLSTAT_INDEX;
					// Both operands are column slots, and the pattern puts the second column in
					// parentheses after the first column's INDEX.
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.NumericColumn, FormulaParameterType.NumericColumn };
					parts = FormulaResources.COLSTAT_INDEX_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.COLSTAT_INDEX_Param1, FormulaResources.COLSTAT_INDEX_Param2 };
					result.Formula = "{0}.INDEX({1})";
					break;
				case FormulaBricks.COLSTAT_MAXIMUM:
					result.Type = FormulaBricks.COLSTAT_MAXIMUM;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.NumericColumn };
					parts = FormulaResources.COLSTAT_MAXIMUM_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.COLSTAT_MAXIMUM_Param1 };
					result.Formula = "{0}.MAXIMUM";
					break;
				case FormulaBricks.COLSTAT_MINIMUM:
					result.Type = FormulaBricks.COLSTAT_MINIMUM;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.NumericColumn };
					parts = FormulaResources.COLSTAT_MINIMUM_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.COLSTAT_MINIMUM_Param1 };
					result.Formula = "{0}.MINIMUM";
					break;
				case FormulaBricks.COLSTAT_PERCENTAVGDIST:
					result.Type = FormulaBricks.COLSTAT_PERCENTAVGDIST;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.NumericColumn };
					parts = FormulaResources.COLSTAT_PERCENTAVGDIST_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.COLSTAT_PERCENTAVGDIST_Param1 };
					result.Formula = "{0}.PERCENTAVGDIST";
					break;
				case FormulaBricks.COLSTAT_PERCENTMAX:
					result.Type = FormulaBricks.COLSTAT_PERCENTMAX;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.NumericColumn };
					parts = FormulaResources.COLSTAT_PERCENTMAX_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.COLSTAT_PERCENTMAX_Param1 };
					result.Formula = "{0}.PERCENTMAX";
					break;
				case FormulaBricks.COLSTAT_PERCENTSUM:
					result.Type = FormulaBricks.COLSTAT_PERCENTSUM;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.NumericColumn };
					parts = FormulaResources.COLSTAT_PERCENTSUM_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.COLSTAT_PERCENTSUM_Param1 };
					result.Formula = "{0}.PERCENTSUM";
					break;
				case FormulaBricks.COLSTAT_PERMILLESUM:
					result.Type = FormulaBricks.COLSTAT_PERMILLESUM;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.NumericColumn };
					parts = FormulaResources.COLSTAT_PERMILLESUM_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.COLSTAT_PERMILLESUM_Param1 };
					result.Formula = "{0}.PERMILLESUM";
					break;
				case FormulaBricks.COLSTAT_SUM:
					result.Type = FormulaBricks.COLSTAT_SUM;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.NumericColumn };
					parts = FormulaResources.COLSTAT_SUM_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.COLSTAT_SUM_Param1 };
					result.Formula = "{0}.SUM";
					break;
				case FormulaBricks.PI:
					result.Type = FormulaBricks.PI;
					result.ParameterTypes = new FormulaParameterType[] { };
					parts = FormulaResources.PI_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.Formula = "PI()";
					break;
				case FormulaBricks.E:
					result.Type = FormulaBricks.E;
					result.ParameterTypes = new FormulaParameterType[] { };
					parts = FormulaResources.E_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.Formula = "E()";
					break;
				case FormulaBricks.NULL:
					result.Type = FormulaBricks.NULL;
					result.ParameterTypes = new FormulaParameterType[] { };
					parts = FormulaResources.NULL_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.Formula = "NULL()";
					break;
				case FormulaBricks.OP_EQ:
					result.Type = FormulaBricks.OP_EQ;
					// Comparison bricks take NumericAndText on both sides, so each slot lists
					// every column except the edited one plus numeric and text formulas and
					// constants.
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.NumericAndText, FormulaParameterType.NumericAndText };
					parts = FormulaResources.OP_EQ_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.OP_EQ_Param1, FormulaResources.OP_EQ_Param2 };
					result.Formula = "({0} == {1})";
					break;
				case FormulaBricks.OP_GREATER:
					result.Type = FormulaBricks.OP_GREATER;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.NumericAndText, FormulaParameterType.NumericAndText };
					parts = FormulaResources.OP_GREATER_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.OP_GREATER_Param1, FormulaResources.OP_GREATER_Param2 };
					result.Formula = "({0} > {1})";
					break;
				case FormulaBricks.OP_GEQ:
					result.Type = FormulaBricks.OP_GEQ;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.NumericAndText, FormulaParameterType.NumericAndText };
					parts = FormulaResources.OP_GEQ_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.OP_GEQ_Param1, FormulaResources.OP_GEQ_Param2 };
					result.Formula = "({0} >= {1})";
					break;
				case FormulaBricks.OP_LESS:
					result.Type = FormulaBricks.OP_LESS;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.NumericAndText, FormulaParameterType.NumericAndText };
					parts = FormulaResources.OP_LESS_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.OP_LESS_Param1, FormulaResources.OP_LESS_Param2 };
					result.Formula = "({0} < {1})";
					break;
				case FormulaBricks.OP_LEQ:
					result.Type = FormulaBricks.OP_LEQ;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.NumericAndText, FormulaParameterType.NumericAndText };
					parts = FormulaResources.OP_LEQ_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.OP_LEQ_Param1, FormulaResources.OP_LEQ_Param2 };
					result.Formula = "({0} <= {1})";
					break;
				case FormulaBricks.OP_NEQ:
					result.Type = FormulaBricks.OP_NEQ;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.NumericAndText, FormulaParameterType.NumericAndText };
					parts = FormulaResources.OP_NEQ_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.OP_NEQ_Param1, FormulaResources.OP_NEQ_Param2 };
					// Inequality is written with "<>" in the formula syntax, while equality uses
					// "==".
					result.Formula = "({0} <> {1})";
					break;
				case FormulaBricks.AND:
					result.Type = FormulaBricks.AND;
					// Like the numeric variadic bricks, AND and OR take five boolean slots, each
					// of which can be TRUE(), FALSE(), a nested boolean formula or not used.
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Bool, FormulaParameterType.Bool, FormulaParameterType.Bool,
					FormulaParameterType.Bool, FormulaParameterType.Bool };
					parts = FormulaResources.AND_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.AND_Param1, FormulaResources.AND_Param2, FormulaResources.AND_Param3,
					FormulaResources.AND_Param4, FormulaResources.AND_Param5 };
					result.Formula = "AND({0})";
					result.ParameterCountVariable = true;
					break;
				case FormulaBricks.OR:
					result.Type = FormulaBricks.OR;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Bool, FormulaParameterType.Bool, FormulaParameterType.Bool,
					FormulaParameterType.Bool, FormulaParameterType.Bool};
					parts = FormulaResources.OR_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.OR_Param1, FormulaResources.OR_Param2, FormulaResources.OR_Param3,
					FormulaResources.OR_Param4, FormulaResources.OR_Param5 };
					result.Formula = "OR({0})";
					result.ParameterCountVariable = true;
					break;
				case FormulaBricks.NOT:
					result.Type = FormulaBricks.NOT;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Bool };
					parts = FormulaResources.NOT_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.NOT_Param1 };
					result.Formula = "NOT({0})";
					break;
				case FormulaBricks.ISNULL:
					result.Type = FormulaBricks.ISNULL;
					// Its single slot is a column-only slot, so only non-text columns can be
					// tested here.
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.NumericColumn };
					parts = FormulaResources.ISNULL_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.ISNULL_Param1 };
					result.Formula = "ISNULL({0})";
					break;
				case FormulaBricks.MATCHES:
					result.Type = FormulaBricks.MATCHES;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Text, FormulaParameterType.Text };
					parts = FormulaResources.MATCHES_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.MATCHES_Param1, FormulaResources.MATCHES_Param2 };
					result.Formula = "MATCHES({0}, {1})";
					break;
				case FormulaBricks.CONTAINS:
					result.Type = FormulaBricks.CONTAINS;
					result.ParameterTypes = new FormulaParameterType[] { FormulaParameterType.Text, FormulaParameterType.Text };
					parts = FormulaResources.CONTAINS_Name.Split('|');
					result.Text = parts[0];
					result.SubItems.Add(parts[1]);
					result.ParameterNames = new string[] { FormulaResources.CONTAINS_Param1, FormulaResources.CONTAINS_Param2 };
					result.Formula = "CONTAINS({0}, {1})";
					break;
				// No parameters and an empty pattern here. Initialize sets the pattern to the
				// analysed literal text before showing the item, and this item has no
				// second-column text.
				case FormulaBricks.LITERAL:
					result.Type = FormulaBricks.LITERAL;
					result.ParameterTypes = new FormulaParameterType[] { };
					parts = FormulaResources.LITERAL_Name.Split('|');
					result.Text = parts[0];
					result.ParameterNames = new string[] { FormulaResources.LITERAL_Param1 };
					result.Formula = "";
					break;
				// Built like LITERAL; Initialize supplies the column reference text as the
				// pattern.
				case FormulaBricks.COLREF:
					result.Type = FormulaBricks.COLREF;
					result.ParameterTypes = new FormulaParameterType[] { };
					parts = FormulaResources.COLREF_Name.Split('|');
					result.Text = parts[0];
					result.ParameterNames = new string[] { FormulaResources.COLREF_Param1 };
					result.Formula = "";
					break;

				// TRUE and FALSE use fixed English text instead of resource strings and are never
				// listed by InitializeBricks. They show up only when Initialize finds them as the
				// brick of an existing formula.
				case FormulaBricks.TRUE:
					result.Type = FormulaBricks.TRUE;
					result.ParameterTypes = new FormulaParameterType[] { };
					result.Text = "True";
					result.SubItems.Add("TRUE()");
					result.Formula = "TRUE()";
					break;

				case FormulaBricks.FALSE:
					result.Type = FormulaBricks.FALSE;
					result.ParameterTypes = new FormulaParameterType[] { };
					result.Text = "False";
					result.SubItems.Add("FALSE()");
					result.Formula = "FALSE()";
					break;
			}
			return result;
		}

		/// <summary>
		/// Runs on every selection change. The event also fires when a selection is cleared; then
		/// there is no selected item and nothing happens. Choosing a brick rebuilds the slots and
		/// overwrites tbFormula, so edits typed by hand are replaced.
		/// </summary>
		private void listView1_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.listView1.SelectedItems.Count > 0)
			{
				FormulaItem item = (FormulaItem)this.listView1.SelectedItems[0];
				this.listView1.EnsureVisible(this.listView1.SelectedIndices[0]);
				InitDialog(item);
				RefreshFormula();
			}
		}

		/// <summary>
		/// Sets up the five slots for a brick. It first disables every slot, hides every button and
		/// resets every label, then re-enables and relabels the first _Parameters.Length slots. A
		/// combo keeps its entries and selection when its slot type is unchanged, so switching from
		/// OP_PLUS to OP_MINUS keeps both choices. Any other slot is refilled by FillCombo.
		/// </summary>
		private void InitDialog(FormulaItem fi)
		{
			this._Initializing = true;
			// Pattern and parameter types must be stored before the refill loop, because FillCombo
			// reads _Parameters.Length to decide whether to offer "not used".
			this._FormulaPattern = fi.Formula;
			this._Parameters = fi.ParameterTypes;
			this.SuspendLayout();
			this.lb1.Enabled = false;
			this.cb1.Enabled = false;
			this.lb2.Enabled = false;
			this.cb2.Enabled = false;
			this.lb3.Enabled = false;
			this.cb3.Enabled = false;
			this.lb4.Enabled = false;
			this.cb4.Enabled = false;
			this.lb5.Enabled = false;
			this.cb5.Enabled = false;

			this.button1.Visible = false;
			this.button2.Visible = false;
			this.button3.Visible = false;
			this.button4.Visible = false;
			this.button5.Visible = false;

			// Slots beyond the brick's parameter count keep this generic label and stay disabled;
			// their old entries remain but RefreshFormula does not read them.
			this.lb1.Text = FormulaResources.DEFAULT_Param + ":";
			this.lb2.Text = FormulaResources.DEFAULT_Param + ":";
			this.lb3.Text = FormulaResources.DEFAULT_Param + ":";
			this.lb4.Text = FormulaResources.DEFAULT_Param + ":";
			this.lb5.Text = FormulaResources.DEFAULT_Param + ":";
			// Each enabled slot needs a name at the same index in ParameterNames; a shorter array
			// would throw here.
			if (_Parameters.Length > 0)
			{
				this.lb1.Enabled = true;
				this.cb1.Enabled = true;
				this.lb1.Text = fi.ParameterNames[0] + ":";
			}
			if (_Parameters.Length > 1)
			{
				this.lb2.Enabled = true;
				this.cb2.Enabled = true;
				this.lb2.Text = fi.ParameterNames[1] + ":";
			}
			if (_Parameters.Length > 2)
			{
				this.lb3.Enabled = true;
				this.cb3.Enabled = true;
				this.lb3.Text = fi.ParameterNames[2] + ":";
			}
			if (_Parameters.Length > 3)
			{
				this.lb4.Enabled = true;
				this.cb4.Enabled = true;
				this.lb4.Text = fi.ParameterNames[3] + ":";
			}
			if (_Parameters.Length > 4)
			{
				this.lb5.Enabled = true;
				this.cb5.Enabled = true;
				this.lb5.Text = fi.ParameterNames[4] + ":";
			}


			for (int i = 0; i < _Parameters.Length; i++)
			{
				// A slot's list offers "not used" for a brick of five slots only (FillCombo), so it is
				// also made anew when that changes.
				ComboBox cmb = this.GetCombo(i);
				// True when the combo's first entry is the "not used" one. Example: after SUM a
				// numeric slot starts with "not used"; switching to OP_PLUS (two numeric slots)
				// keeps the type the same but no longer wants that entry, so the combo is
				// refilled.
				bool notUsedOffered = cmb.Items.Count > 0 && ((ColumnDataWrapper)cmb.Items[0]).Empty;
				if (_ParameterTypes[i] != _Parameters[i] || notUsedOffered != (_Parameters.Length == 5 && (_Parameters[i] == FormulaParameterType.Bool || _Parameters[i] == FormulaParameterType.Numeric)))
				{
					FillCombo(cmb, _Parameters[i]);
					// Records the type the combo now holds; slots that were not refilled keep
					// their earlier record.
					_ParameterTypes[i] = _Parameters[i];
				}
			}
			// Shows the edit button of every active slot whose current choice is a formula or
			// constant entry, so a kept selection stays editable. Plain columns, TRUE(), FALSE()
			// and "not used" keep their buttons hidden.
			for (int i = 0; i < _Parameters.Length; i++)
			{
				ComboBox cmb = this.GetCombo(i);
				if (cmb.SelectedItem != null)
				{
					ColumnDataWrapper cdw = (ColumnDataWrapper)cmb.SelectedItem;
					if (cdw.BoolFormula || cdw.NumericConstant || cdw.NumericFormula || cdw.TextConstant || cdw.TextFormula)
					{
						this.GetButton(i).Visible = true;
					}
				}
			}

			this.ResumeLayout();
			// Cleared only after the layout resumes, so every selection event raised during the
			// refill has seen the flag set.
			this._Initializing = false;
		}

		/// <summary>
		/// Replaces the combo's entries with the choices for one parameter type and selects the
		/// first entry. Column entries get their code from Tools.ColumnIndexToCode with the
		/// column's index in the layer, skipped columns included, so codes follow layer positions
		/// rather than combo positions. A type with no case here throws ArgumentException.
		/// </summary>
		private void FillCombo(ComboBox cmb, FormulaParameterType formulaParameterType)
		{
			cmb.Items.Clear();
			switch (formulaParameterType)
			{
				case FormulaParameterType.Bool:
					// Only a brick with five slots gets a leading "not used" entry, and since
					// index 0 is selected at the end, such slots start unused. Choosing SUM fresh
					// therefore gives "SUM()" until a slot is set.
					if (_Parameters.Length == 5)
					{
						ColumnDataWrapper cdw0 = new ColumnDataWrapper();
						cdw0.Name = FormulaResources.NOT_USED;
						cdw0.CodeInternal = "";
						cdw0.Empty = true;
						cmb.Items.Add(cdw0);
					}
					{
						ColumnDataWrapper cdw = new ColumnDataWrapper();
						// Fixed codes that Initialize matches directly against a parameter's
						// upper-cased text.
						cdw.CodeInternal = "TRUE()";
						cdw.Name = GuiManager.StringTable.Get("FormulaTrue");
						cmb.Items.Add(cdw);
					}
					{
						ColumnDataWrapper cdw = new ColumnDataWrapper();
						cdw.CodeInternal = "FALSE()";
						cdw.Name = GuiManager.StringTable.Get("FormulaFalse");
						cmb.Items.Add(cdw);
					}
					{
						ColumnDataWrapper cdw = new ColumnDataWrapper();
						// Nested boolean formula entry with no code yet; selecting it outside
						// InitDialog opens a Bool-typed frmSetFormula through
						// cb_SelectedIndexChanged.
						cdw.BoolFormula = true;
						cdw.CodeInternal = "";
						cdw.Name = GuiManager.StringTable.Get("FormulaBoolean");
						cmb.Items.Add(cdw);
					}

					break;
				case FormulaParameterType.Numeric:
					if (_Parameters.Length == 5)
					{
						ColumnDataWrapper cdw0 = new ColumnDataWrapper();
						cdw0.Name = FormulaResources.NOT_USED;
						cdw0.CodeInternal = "";
						cdw0.Empty = true;
						cmb.Items.Add(cdw0);
					}
					// The layer resource is opened only while its Columns are read and is closed
					// again after the loop.
					this._Layer.Project.LoadResource(this._Layer);
					for (int i = 0; i < this._Layer.Columns.Count; i++)
					{
						// Numeric slots list every non-text column except the edited one.
						if (this._Layer.Columns[i] != this._Column && this._Layer.Columns[i].Type != LayerColumnType.Text)
						{
							ColumnDataWrapper cdw = new ColumnDataWrapper();
							cdw.CodeInternal = Tools.ColumnIndexToCode(i);
							cdw.Name = this._Layer.Columns[i].Name;
							cmb.Items.Add(cdw);
						}
					}
					this._Layer.Project.CloseResource(this._Layer);

					{
						// The formula entry goes after the columns, so it is the first entry only
						// when the layer has no other non-text column. During InitDialog,
						// _Initializing stops that first selection from opening an editor.
						ColumnDataWrapper cdw = new ColumnDataWrapper();
						cdw.CodeInternal = "";
						cdw.Name = GuiManager.StringTable.Get("FormulaNumeric");
						cdw.NumericFormula = true;
						cmb.Items.Add(cdw);
					}
					{
						ColumnDataWrapper cdw = new ColumnDataWrapper();
						cdw.CodeInternal = "";
						cdw.Name = GuiManager.StringTable.Get("FormulaConstant");
						cdw.NumericConstant = true;
						cmb.Items.Add(cdw);
					}
					break;
				// Column-only slots: non-text columns except the edited one, and nothing else. On
				// a layer with no such column the combo stays empty and has no selection.
				case FormulaParameterType.NumericColumn:
					this._Layer.Project.LoadResource(this._Layer);
					for (int i = 0; i < this._Layer.Columns.Count; i++)
					{
						if (this._Layer.Columns[i] != this._Column && this._Layer.Columns[i].Type != LayerColumnType.Text)
						{
							ColumnDataWrapper cdw = new ColumnDataWrapper();
							cdw.CodeInternal = Tools.ColumnIndexToCode(i);
							cdw.Name = this._Layer.Columns[i].Name;
							cmb.Items.Add(cdw);
						}
					}
					this._Layer.Project.CloseResource(this._Layer);
					break;
				case FormulaParameterType.Text:
					this._Layer.Project.LoadResource(this._Layer);
					for (int i = 0; i < this._Layer.Columns.Count; i++)
					{
						// Text slots list only text-typed columns, followed by a nested text
						// formula entry and a text constant entry.
						if (this._Layer.Columns[i] != this._Column && this._Layer.Columns[i].Type == LayerColumnType.Text)
						{
							ColumnDataWrapper cdw = new ColumnDataWrapper();
							cdw.CodeInternal = Tools.ColumnIndexToCode(i);
							cdw.Name = this._Layer.Columns[i].Name;
							cmb.Items.Add(cdw);
						}
					}
					this._Layer.Project.CloseResource(this._Layer);
					{
						{
							ColumnDataWrapper cdw = new ColumnDataWrapper();
							cdw.CodeInternal = "";
							cdw.Name = GuiManager.StringTable.Get("FormulaString");
							cdw.TextFormula = true;
							cmb.Items.Add(cdw);
						}
						{
							ColumnDataWrapper cdw = new ColumnDataWrapper();
							cdw.CodeInternal = "";
							cdw.Name = GuiManager.StringTable.Get("FormulaConstant");
							cdw.TextConstant = true;
							cmb.Items.Add(cdw);
						}
					}
					break;
				case FormulaParameterType.NumericAndText:
					this._Layer.Project.LoadResource(this._Layer);
					for (int i = 0; i < this._Layer.Columns.Count; i++)
					{
						// Mixed slots list every column except the edited one, whatever its type,
						// followed by four entries: numeric formula, text formula, numeric
						// constant and text constant.
						if (this._Layer.Columns[i] != this._Column)
						{
							ColumnDataWrapper cdw = new ColumnDataWrapper();
							cdw.CodeInternal = Tools.ColumnIndexToCode(i);
							cdw.Name = this._Layer.Columns[i].Name;
							cmb.Items.Add(cdw);
						}
					}
					this._Layer.Project.CloseResource(this._Layer);
					{
						ColumnDataWrapper cdw = new ColumnDataWrapper();
						cdw.CodeInternal = "";
						cdw.Name = GuiManager.StringTable.Get("FormulaNumeric");
						cdw.NumericFormula = true;
						cmb.Items.Add(cdw);
					}
					{
						ColumnDataWrapper cdw = new ColumnDataWrapper();
						cdw.CodeInternal = "";
						cdw.Name = GuiManager.StringTable.Get("FormulaString");
						cdw.TextFormula = true;
						cmb.Items.Add(cdw);
					}
					{
						ColumnDataWrapper cdw = new ColumnDataWrapper();
						cdw.CodeInternal = "";
						cdw.Name = GuiManager.StringTable.Get("FormulaNumericConstant");
						cdw.NumericConstant = true;
						cmb.Items.Add(cdw);
					}
					{
						ColumnDataWrapper cdw = new ColumnDataWrapper();
						cdw.CodeInternal = "";
						cdw.Name = GuiManager.StringTable.Get("FormulaStringConstant");
						cdw.TextConstant = true;
						cmb.Items.Add(cdw);
					}
					break;
				default:
					throw new ArgumentException("Illegal formulaParameterType");

			}
			// Selecting index 0 raises cb_SelectedIndexChanged, which sets the slot's button and
			// tooltip for that entry.
			if (cmb.Items.Count > 0)
			{
				cmb.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Maps slot index 0 to 4 onto cb1 to cb5. Any other index throws, and in Initialize that
		/// throw ends in its catch.
		/// </summary>
		private ComboBox GetCombo(int i)
		{
			if (i == 0)
				return this.cb1;
			if (i == 1)
				return this.cb2;
			if (i == 2)
				return this.cb3;
			if (i == 3)
				return this.cb4;
			if (i == 4)
				return this.cb5;
			throw new ArgumentException("Invalid ComboBox Index");
		}

		/// <summary>
		/// Maps slot index 0 to 4 onto the edit buttons button1 to button5, in the same order as
		/// GetCombo.
		/// </summary>
		private Button GetButton(int i)
		{
			if (i == 0)
				return this.button1;
			if (i == 1)
				return this.button2;
			if (i == 2)
				return this.button3;
			if (i == 3)
				return this.button4;
			if (i == 4)
				return this.button5;
			throw new ArgumentException("Invalid ComboBox Index");
		}

		/// <summary>
		/// Reverse of GetCombo, used by cb_SelectedIndexChanged because all five combos share that
		/// handler.
		/// </summary>
		private int GetComboIndex(ComboBox cmb)
		{
			if (cmb == this.cb1)
				return 0;
			if (cmb == this.cb2)
				return 1;
			if (cmb == this.cb3)
				return 2;
			if (cmb == this.cb4)
				return 3;
			if (cmb == this.cb5)
				return 4;
			throw new ArgumentException("Invalid ComboBox Control");
		}

		/// <summary>
		/// Reverse of GetButton, used by btn_Clicked because all five buttons share that handler.
		/// </summary>
		private int GetButtonIndex(Button button)
		{
			if (button == this.button1)
				return 0;
			if (button == this.button2)
				return 1;
			if (button == this.button3)
				return 2;
			if (button == this.button4)
				return 3;
			if (button == this.button5)
				return 4;
			throw new ArgumentException("Invalid ComboBox Control");
		}

		/// <summary>
		/// Rebuilds tbFormula from the selected brick's pattern and the CodeExternal of each active
		/// slot's choice. Nothing happens when no brick is selected.
		/// </summary>
		private void RefreshFormula()
		{
			if (this.listView1.SelectedItems.Count > 0)
			{
				FormulaItem fi = (FormulaItem)this.listView1.SelectedItems[0];
				if (fi.ParameterCountVariable)
				{
					List<string> pars = new List<string>();
					for (int i = 0; i < this._Parameters.Length; i++)
					{
						// Slots without a selection or set to "not used" are skipped, so gaps
						// close up: for AVERAGE with a, not used, b the text is "AVERAGE(a, b)".
						if (this.GetCombo(i).SelectedItem != null && !((ColumnDataWrapper)this.GetCombo(i).SelectedItem).Empty)
						{
							pars.Add(((ColumnDataWrapper)this.GetCombo(i).SelectedItem).CodeExternal);
						}
					}
					string newPat = "";
					for (int i = 0; i < pars.Count; i++)
					{
						newPat += pars[i];
						if (i < pars.Count - 1)
						{
							newPat += ", ";
						}
					}
					// The whole comma-joined list fills the single {0} of a variadic pattern; with
					// no slot in use the result is, for example, "SUM()".
					this.tbFormula.Text = String.Format(this._FormulaPattern, newPat);
				}
				else
				{
					// One argument per slot, passed as the format's argument array. A slot with no
					// selection stays null, which String.Format writes as empty text; "ROUND({0},
					// {1})" with only the first slot set to a gives "ROUND(a, )".
					object[] pars = new object[this._Parameters.Length];
					for (int i = 0; i < this._Parameters.Length; i++)
					{
						if (this.GetCombo(i).SelectedItem != null)
						{
							pars[i] = ((ColumnDataWrapper)this.GetCombo(i).SelectedItem).CodeExternal;
						}
					}
					this.tbFormula.Text = String.Format(this._FormulaPattern, pars);
				}
			}
		}

		/// <summary>
		/// Shared by all five combos. A formula or constant entry chosen while its code is still
		/// empty opens its editor at once, except during InitDialog. The slot's edit button is then
		/// shown with a tooltip for the entry's kind, or hidden for plain entries. Finally the
		/// formula text is rebuilt.
		/// </summary>
		private void cb_SelectedIndexChanged(object sender, EventArgs e)
		{
			ColumnDataWrapper cdw = (ColumnDataWrapper)((ComboBox)sender).SelectedItem;
			// Mono raises the event with no selection while btn_Clicked swaps the selected item.
			if (cdw == null)
				return;
			Button button = this.GetButton(GetComboIndex((ComboBox)sender));
			if ((cdw.BoolFormula || cdw.NumericFormula || cdw.TextFormula || cdw.NumericConstant || cdw.TextConstant) &&
				(cdw.CodeInternal == null || cdw.CodeInternal == ""))
			{
				if (!this._Initializing)
				{
					// Passes the slot's button as sender, since btn_Clicked finds the slot only
					// from it. If the editor is cancelled the entry stays selected with an empty
					// code.
					this.btn_Clicked(button, null);
				}
			}

			if (cdw.BoolFormula)
			{
				button.Visible = true;
				this.toolTip1.SetToolTip(button, GuiManager.StringTable.Get("GetBooleanFormula"));
			}
			else if (cdw.NumericFormula)
			{
				button.Visible = true;
				this.toolTip1.SetToolTip(button, GuiManager.StringTable.Get("GetNumericFormula"));
			}
			else if (cdw.TextFormula)
			{
				button.Visible = true;
				this.toolTip1.SetToolTip(button, GuiManager.StringTable.Get("GetTextFormula"));
			}
			else if (cdw.NumericConstant)
			{
				button.Visible = true;
				this.toolTip1.SetToolTip(button, GuiManager.StringTable.Get("GetNumericConstant"));
			}
			else if (cdw.TextConstant)
			{
				button.Visible = true;
				this.toolTip1.SetToolTip(button, GuiManager.StringTable.Get("GetTextConstant"));
			}
			else
			{
				button.Visible = false;
			}

			this.RefreshFormula();
		}

		/// <summary>
		/// Edits the value behind a slot's formula or constant entry. Formula entries open a nested
		/// frmSetFormula typed for the entry's kind and seeded with its current code. Constant
		/// entries open a numeric or text constant dialog. On OK the new code is stored in the
		/// entry and the formula text is rebuilt; a cancelled editor changes nothing but the text
		/// is rebuilt anyway.
		/// </summary>
		private void btn_Clicked(object sender, EventArgs e)
		{
			if (this._ComboChanging)
				return;

			int index = GetButtonIndex((Button)sender);
			ComboBox cmb = this.GetCombo(index);
			FormulaParameterType pType = this._Parameters[index];

			if (cmb.SelectedItem != null)
			{
				ColumnDataWrapper cdw = (ColumnDataWrapper)cmb.SelectedItem;
				// Position is kept so the entry returns to the same place after the remove and
				// reinsert below.
				int cdwIndex = cmb.Items.IndexOf(cdw);
				if (cdw.NumericFormula)
				{
					// The nested dialog uses the same layer and edited column, so its lists leave
					// out that column too, and its own slots can nest further.
					frmSetFormula dlg = new frmSetFormula(FormulaParameterType.Numeric, this._Layer, this._Column, cdw.CodeInternal);
					dlg.StartPosition = FormStartPosition.WindowsDefaultLocation;
					if (dlg.ShowDialog(this) == DialogResult.OK)
					{
						this._ComboChanging = true;
						cmb.SuspendLayout();
						// The entry is removed, changed and put back, which makes the combo show
						// it with its new value. _ComboChanging keeps the selection events this
						// raises from opening another editor.
						cmb.Items.Remove(cdw);
						cdw.CodeInternal = dlg.Formula;
						// After removal the count has dropped by one, so an entry that was last
						// fails this test and is appended. Example: index 4 of 5 items gives Count
						// 4, so Add places it last again.
						if (cdwIndex < cmb.Items.Count)
						{
							cmb.Items.Insert(cdwIndex, cdw);
						}
						else
						{
							cmb.Items.Add(cdw);
						}
						// Reselecting raises cb_SelectedIndexChanged; the code is no longer empty,
						// so it only updates the button and the formula text.
						cmb.SelectedItem = cdw;
						cmb.ResumeLayout();
						this._ComboChanging = false;
					}
				}
				// Separate tests instead of else-if; entries from FillCombo carry at most one kind
				// flag, so at most one of these editors opens.
				if (cdw.TextFormula)
				{
					frmSetFormula dlg = new frmSetFormula(FormulaParameterType.Text, this._Layer, this._Column, cdw.CodeInternal);
					dlg.StartPosition = FormStartPosition.WindowsDefaultLocation;
					if (dlg.ShowDialog(this) == DialogResult.OK)
					{
						this._ComboChanging = true;
						cmb.SuspendLayout();
						cmb.Items.Remove(cdw);
						cdw.CodeInternal = dlg.Formula;
						if (cdwIndex < cmb.Items.Count)
						{
							cmb.Items.Insert(cdwIndex, cdw);
						}
						else
						{
							cmb.Items.Add(cdw);
						}
						cmb.SelectedItem = cdw;
						cmb.ResumeLayout();
						this._ComboChanging = false;
					}
				}
				if (cdw.BoolFormula)
				{
					frmSetFormula dlg = new frmSetFormula(FormulaParameterType.Bool, this._Layer, this._Column, cdw.CodeInternal);
					dlg.StartPosition = FormStartPosition.WindowsDefaultLocation;
					if (dlg.ShowDialog(this) == DialogResult.OK)
					{
						this._ComboChanging = true;
						cmb.SuspendLayout();
						cmb.Items.Remove(cdw);
						cdw.CodeInternal = dlg.Formula;
						if (cdwIndex < cmb.Items.Count)
						{
							cmb.Items.Insert(cdwIndex, cdw);
						}
						else
						{
							cmb.Items.Add(cdw);
						}
						cmb.SelectedItem = cdw;
						cmb.ResumeLayout();
						this._ComboChanging = false;
					}
				}
				string newValue = null;
				if (cdw.NumericConstant)
				{
					newValue = GetNewNumericConstant(cdw.CodeInternal);
				}
				else if (cdw.TextConstant)
				{
					newValue = GetNewTextConstant(cdw.CodeInternal);
				}
				// Null means the constant dialog was cancelled or the entry is no constant, and
				// the entry is left as it was.
				if (newValue != null)
				{
					this._ComboChanging = true;
					cmb.SuspendLayout();
					cmb.Items.Remove(cdw);
					cdw.CodeInternal = newValue;
					if (cdwIndex < cmb.Items.Count)
					{
						cmb.Items.Insert(cdwIndex, cdw);
					}
					else
					{
						cmb.Items.Add(cdw);
					}
					cmb.SelectedItem = cdw;
					cmb.ResumeLayout();
					this._ComboChanging = false;
				}
			}
			this.RefreshFormula();
		}

		/// <summary>
		/// Shows the numeric constant dialog prefilled with the current code and returns its text
		/// on OK, or null when cancelled.
		/// </summary>
		private string GetNewNumericConstant(string oldValue)
		{
			frmGetNumericConstant dlg = new frmGetNumericConstant();
			dlg.NumericConstant = oldValue;
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				return dlg.NumericConstant;
			}
			return null;
		}

		/// <summary>
		/// Shows the text constant dialog and returns its text on OK, or null when cancelled. A
		/// value wrapped in double quotes, as formula text from Initialize can be, loses one pair
		/// before editing: "\"abc\"" is shown as abc.
		/// </summary>
		private string GetNewTextConstant(string oldValue)
		{
			frmGetStringConstant dlg = new frmGetStringConstant();
			if (oldValue.StartsWith("\"") && oldValue.EndsWith("\""))
			{
				oldValue = oldValue.Substring(1, oldValue.Length - 2);
			}
			dlg.StringConstant = oldValue;
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				return dlg.StringConstant;
			}
			return null;
		}

		/// <summary>
		/// Checks the formula only when the dialog closes with OK. An invalid formula cancels the
		/// closing and shows an error, so the user stays in the dialog. Output types other than
		/// Bool, Numeric and Text close without a check; Cancel closes with no check at all.
		/// </summary>
		private void frmSetFormula_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (this.DialogResult == DialogResult.OK)
			{
				ApiFormulaDataType apiType = ApiFormulaDataType.Boolean;
				switch (this._OutputType)
				{
					case FormulaParameterType.Bool:
						apiType = ApiFormulaDataType.Boolean;
						break;
					case FormulaParameterType.Numeric:
						apiType = ApiFormulaDataType.Numeric;
						break;
					case FormulaParameterType.Text:
						apiType = ApiFormulaDataType.String;
						break;
					default:
						return;
				}
				String messages = "";
				int errorPos = -1;
				// The error messages and position from CheckFormula are not shown; the user sees
				// only the generic invalid-formula message.
				bool check = this._Layer.CheckFormula(this.tbFormula.Text, apiType, out messages, out errorPos);
				if (check == false)
				{
					e.Cancel = true;
					GuiMessages.ShowError(GuiManager.StringTable.Get("FormulaInvalid"), GuiManager.StringTable.Get("FormulaInvalidCaption"));
				}
			}
		}

		/// <summary>
		/// Runs when the formula box loses focus; the Cancel button has CausesValidation off, so
		/// clicking it does not trigger this. An invalid formula only shows an error, since
		/// e.Cancel is never set and focus may still leave. A valid formula is re-parsed by
		/// Initialize so the brick and slots follow text typed by hand.
		/// </summary>
		private void tbFormula_Validating(object sender, CancelEventArgs e)
		{
			ApiFormulaDataType apiType = ApiFormulaDataType.Boolean;
			switch (this._OutputType)
			{
				case FormulaParameterType.Bool:
					apiType = ApiFormulaDataType.Boolean;
					break;
				case FormulaParameterType.Numeric:
					apiType = ApiFormulaDataType.Numeric;
					break;
				case FormulaParameterType.Text:
					apiType = ApiFormulaDataType.String;
					break;
				default:
					return;
			}
			String messages = "";
			int errorPos = -1;
			bool check = this._Layer.CheckFormula(this.tbFormula.Text, apiType, out messages, out errorPos);
			if (check == false)
			{
				GuiMessages.ShowError(GuiManager.StringTable.Get("FormulaInvalid"), GuiManager.StringTable.Get("FormulaInvalidCaption"));
			}
			else
			{
				// Initialize does not clear the list first. An expression reuses its brick's
				// listed item, while a literal, a column reference or an unlisted brick is
				// appended as a new item.
				this.Initialize(this.tbFormula.Text);
			}
		}
	}
}
