/*
 * Lets the user build one row of an attribute filter from three inputs: a column taken from
 * Columns, an operator whose list depends on the column's type, and a typed value with
 * autocomplete suggestions or a min/max tooltip. Picking a column rebuilds the operator list,
 * clears the value and raises SelectionStringChanged. Changing the operator or leaving the value
 * box raises it too, and GetSelectionString turns the current state into expression text. Every
 * keystroke parses the value box into a shared numeric field, which is read back when the
 * expression is built. ConditionWrapper stores a row as column key, name, type, operator position
 * and raw text so Init can restore it, and those positions must match the per-type list order that
 * GetOperatorIndex and ConditionWrapper.ToString rely on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    internal partial class ConditionControl : UserControl
    {
        /// <summary>
        /// Operator labels are read from the string table once, when the class is first used.
        /// Operators are recognised everywhere by comparing the combo text or selected item with
        /// these strings.
        /// </summary>
        internal static string EQUAL = GuiManager.StringTable.Get("SelectionEqual");
        internal static string NOTEQUAL = GuiManager.StringTable.Get("SelectionNotEqual");
        internal static string GREATER = GuiManager.StringTable.Get("SelectionGreater");
        internal static string SMALLER = GuiManager.StringTable.Get("SelectionSmaller");
        internal static string GREATEREQUAL = GuiManager.StringTable.Get("SelectionGreaterEqual");
        internal static string SMALLEREQUAL = GuiManager.StringTable.Get("SelectionSmallerEqual");
        internal static string STARTSWITH = GuiManager.StringTable.Get("SelectionStartsWith");
        internal static string STARTSNOTWITH = GuiManager.StringTable.Get("SelectionStartsNotWith");
        internal static string ENDSWITH = GuiManager.StringTable.Get("SelectionEndsWith");
        internal static string ENDSNOTWITH = GuiManager.StringTable.Get("SelectionEndsNotWith");
        internal static string CONTAINS = GuiManager.StringTable.Get("SelectionContains");
        internal static string CONTAINSNOT = GuiManager.StringTable.Get("SelectionContainsNot");
        internal static string ISEMPTY = GuiManager.StringTable.Get("SelectionIsEmpty");
        internal static string ISNOTEMPTY = GuiManager.StringTable.Get("SelectionIsNotEmpty");

        /// <summary>
        /// Empty until Columns is set. Every handler reads the column at cbColumn.SelectedIndex
        /// from this array, so combo position and array position must stay in step.
        /// </summary>
        private GeoMarketing.Api.Column[] _Columns = new GeoMarketing.Api.Column[0];
        [System.ComponentModel.Browsable(false)]
        public Api.Column[] Columns
        {
            get
            {
                return _Columns;
            }
            // Rebuilds the combo from each column's ToString text in array order, so combo
            // position i is column i. Selecting index 0 runs cbColumn_SelectedIndexChanged for the
            // first column; an empty array leaves nothing selected. The value must not be null,
            // since its Length is read.
            set
            {
                _Columns = value;
                cbColumn.Items.Clear();
                for (int i=0;i<value.Length;i++)
                    cbColumn.Items.Add(value[i].ToString());
                if (cbColumn.Items.Count > 0)
                    cbColumn.SelectedIndex = 0;
                GuiTools.SetDropDownWidth(cbColumn);
            }
        }
		/// <summary>
		/// Set only by the third constructor. While it is null, FillComboValues fetches suggestions
		/// without a key restriction.
		/// </summary>
		private int[] _SelectedObjectKeys;
		/// <summary>
		/// Raised after a column change, an operator change and when focus leaves the value box,
		/// but not on each keystroke.
		/// </summary>
		public event EventHandler SelectionStringChanged;
		/// <summary>
		/// Value box text parsed with the current culture by cbValue_TextChanged and cbValue_Leave,
		/// and formatted invariantly by GetSelectionString for FloatingPoint and Integer columns. A
		/// failed parse leaves it at 0.
		/// </summary>
		private double _NumericValue = 0;

		public ConditionControl()
		{
			InitializeComponent();
            // The full operator list added below is replaced as soon as a column is selected, and
            // the positions used by GetOperatorIndex and ConditionWrapper come from that
            // replacement list.
            lblHeader.Text = "1.";
			cbOperator.Items.Add(EQUAL);
			cbOperator.Items.Add(NOTEQUAL);
			cbOperator.Items.Add(GREATER);
			cbOperator.Items.Add(SMALLER);
			cbOperator.Items.Add(SMALLEREQUAL);
			cbOperator.Items.Add(GREATEREQUAL);
			cbOperator.Items.Add(STARTSWITH);
            cbOperator.Items.Add(STARTSNOTWITH);
			cbOperator.Items.Add(ENDSWITH);
            cbOperator.Items.Add(ENDSNOTWITH);
			cbOperator.Items.Add(CONTAINS);
            cbOperator.Items.Add(CONTAINSNOT);
			cbOperator.Items.Add(ISEMPTY);
			cbOperator.Items.Add(ISNOTEMPTY);
		}

        public ConditionControl(string rowheader)
        {
            InitializeComponent();
            lblHeader.Text = rowheader;
            cbOperator.Items.Add(EQUAL);
            cbOperator.Items.Add(NOTEQUAL);
            cbOperator.Items.Add(GREATER);
            cbOperator.Items.Add(SMALLER);
            cbOperator.Items.Add(SMALLEREQUAL);
            cbOperator.Items.Add(GREATEREQUAL);
            cbOperator.Items.Add(STARTSWITH);
            cbOperator.Items.Add(STARTSNOTWITH);
            cbOperator.Items.Add(ENDSWITH);
            cbOperator.Items.Add(ENDSNOTWITH);
            cbOperator.Items.Add(CONTAINS);
            cbOperator.Items.Add(CONTAINSNOT);
            cbOperator.Items.Add(ISEMPTY);
            cbOperator.Items.Add(ISNOTEMPTY);
        }

        /// <summary>
        /// restrict autocomplete to object keys
        /// </summary>
        public ConditionControl(string rowheader, int[] selectedObjectKeys)
		{
			InitializeComponent();
			// The array reference is stored, not copied; FillComboValues passes it to the
			// key-restricted GetCharacteristicValues overload.
			_SelectedObjectKeys = selectedObjectKeys;
            lblHeader.Text = rowheader;
			cbOperator.Items.Add(EQUAL);
			cbOperator.Items.Add(NOTEQUAL);
			cbOperator.Items.Add(GREATER);
			cbOperator.Items.Add(SMALLER);
			cbOperator.Items.Add(SMALLEREQUAL);
			cbOperator.Items.Add(GREATEREQUAL);
			cbOperator.Items.Add(STARTSWITH);
            cbOperator.Items.Add(STARTSNOTWITH);
			cbOperator.Items.Add(ENDSWITH);
            cbOperator.Items.Add(ENDSNOTWITH);
			cbOperator.Items.Add(CONTAINS);
            cbOperator.Items.Add(CONTAINSNOT);
			cbOperator.Items.Add(ISEMPTY);
			cbOperator.Items.Add(ISNOTEMPTY);
		}

		private void cbColumn_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				// Clearing happens before the switch so a stale number or text from the previous
				// column never reaches GetSelectionString. Clearing the text also runs
				// cbValue_TextChanged, which sets the number to 0 again.
				_NumericValue = 0;
				cbValue.Text = "";
				cbOperator.Items.Clear();
				// List order fixes operator positions. For Boolean and FloatingPoint, 0–5 are
				// comparisons, 6 is the empty test and 7 the not-empty test. For Characteristic,
				// 6–11 are text tests and 12–13 the empty tests. Any other column type, Integer
				// included, gets no operators.
				switch (_Columns[cbColumn.SelectedIndex].Type)
				{
					case LayerColumnType.Boolean :
					case LayerColumnType.FloatingPoint :
						cbOperator.Items.Add(EQUAL);
						cbOperator.Items.Add(NOTEQUAL);
						cbOperator.Items.Add(GREATER);
						cbOperator.Items.Add(SMALLER);
						cbOperator.Items.Add(GREATEREQUAL);
						cbOperator.Items.Add(SMALLEREQUAL);
						cbOperator.Items.Add(ISEMPTY);
						cbOperator.Items.Add(ISNOTEMPTY);
						break;

					case LayerColumnType.Characteristic :
						cbOperator.Items.Add(EQUAL);
						cbOperator.Items.Add(NOTEQUAL);
						cbOperator.Items.Add(GREATER);
						cbOperator.Items.Add(SMALLER);
						cbOperator.Items.Add(GREATEREQUAL);
						cbOperator.Items.Add(SMALLEREQUAL);
						cbOperator.Items.Add(STARTSWITH);
						cbOperator.Items.Add(STARTSNOTWITH);
						cbOperator.Items.Add(ENDSWITH);
						cbOperator.Items.Add(ENDSNOTWITH);
						cbOperator.Items.Add(CONTAINS);
						cbOperator.Items.Add(CONTAINSNOT);
						cbOperator.Items.Add(ISEMPTY);
						cbOperator.Items.Add(ISNOTEMPTY);
						break;
				}

				// Suggestions and tooltip are refreshed for the new column before the event is
				// raised, so handlers see the cleared value.
				FillComboValues(_Columns[cbColumn.SelectedIndex]);
				fireSelectionChanged();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void FillComboValues(Column selectedColumn)
		{
			// Characteristic columns get their distinct values as autocomplete entries. Other
			// types get a range tooltip instead: Minimum 3.14159, Maximum 10 and DecimalPlaces 2
			// give "3.14" and "10.00".
			bool valuesTruncated = false;
			cbValue.AutoCompleteCustomSource.Clear();
			if (selectedColumn.Type == LayerColumnType.Characteristic)
			{
				object[] values = null;
                // The count argument is capped at both 20000 and the layer's object count.
                if (_SelectedObjectKeys == null)
                    values = selectedColumn.Layer.GetCharacteristicValues(selectedColumn.Key, Math.Min(20000, selectedColumn.Layer.ObjectCount), 50000, false, out valuesTruncated);
                else
					values = selectedColumn.Layer.GetCharacteristicValues(selectedColumn.Key, Math.Min(20000, selectedColumn.Layer.ObjectCount), 50000, out valuesTruncated, false, _SelectedObjectKeys);
					
				// Each returned value is cast to string, so the layer must return strings or null
				// here or the cast throws.
				string[] distinctArray = new string[values.Length];
				for (int i=0;i<values.Length;i++)
				{
					distinctArray[i] = (string)values[i];
				}
				cbValue.AutoCompleteCustomSource.AddRange(distinctArray);
                // Only cbValue uses this ToolTip, so RemoveAll just drops the range hint left by a
                // numeric column.
                toolTip1.RemoveAll();
            }
			else
			{
			    toolTip1.SetToolTip(cbValue, GuiManager.StringTable.Get("ConditionControlMinMax", selectedColumn.Minimum.ToString("F" + selectedColumn.DecimalPlaces), selectedColumn.Maximum.ToString("F" + selectedColumn.DecimalPlaces)));
			}
		}
			
		public string GetSelectionString()
		{
			// An empty value yields "" unless the operator is one of the empty tests, so an
			// unfilled row contributes no condition.
			if (cbValue.Text == "" && cbOperator.Text != ISEMPTY && cbOperator.Text != ISNOTEMPTY)
				return "";
			string toCompare = "";
			// FloatingPoint and Integer columns use the parsed number in invariant form, so "1,5"
			// typed under a German culture becomes 1.5. Other types use the raw text with each
			// double quote doubled, so a"b becomes a""b inside the quoted literal.
			if (_Columns[cbColumn.SelectedIndex].Type == LayerColumnType.FloatingPoint || _Columns[cbColumn.SelectedIndex].Type == LayerColumnType.Integer)
				toCompare = _NumericValue.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
			else
				toCompare = cbValue.Text.Replace("\"","\"\"");

			// Characteristic comparisons wrap both sides in TOUPPER and so ignore case. EQUAL on
			// text Ab gives MATCHES(TOUPPER(code), TOUPPER("Ab")). Comparisons on other types
			// write the value unquoted.
			if (cbOperator.Text == EQUAL)
			{
				if (_Columns[cbColumn.SelectedIndex].Type == LayerColumnType.Characteristic)
					return "MATCHES(TOUPPER(" + Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + "), TOUPPER(\"" + toCompare + "\"))";
				else
					return Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + " = " + toCompare;
			}
			else if (cbOperator.Text == NOTEQUAL)
			{
				if (_Columns[cbColumn.SelectedIndex].Type == LayerColumnType.Characteristic)
					return "NOT(MATCHES(TOUPPER(" +Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + "), TOUPPER(\"" + toCompare + "\")))";
				else
					return Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + " <> " + toCompare;
			}
			else if (cbOperator.Text == GREATER)
			{
				if (_Columns[cbColumn.SelectedIndex].Type == LayerColumnType.Characteristic)
					return "TOUPPER(" + Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + ") > TOUPPER(\"" + toCompare+ "\")";
				else
					return Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + " > " + toCompare;
			}
			else if (cbOperator.Text == SMALLER)
			{
				if (_Columns[cbColumn.SelectedIndex].Type == LayerColumnType.Characteristic)
					return "TOUPPER(" + Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + ") < TOUPPER(\"" + toCompare + "\")";
				else
					return Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + " < " + toCompare;
			}
			else if (cbOperator.Text == GREATEREQUAL)
			{
				if (_Columns[cbColumn.SelectedIndex].Type == LayerColumnType.Characteristic)
					return "TOUPPER(" + Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + ") >= TOUPPER(\"" + toCompare + "\")";
				else
					return Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + " >= " + toCompare;
			}
			else if (cbOperator.Text == SMALLEREQUAL)
			{
				if (_Columns[cbColumn.SelectedIndex].Type == LayerColumnType.Characteristic)
					return "TOUPPER(" + Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + ") <= TOUPPER(\"" + toCompare + "\")";
				else
					return Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + " <= " + toCompare;
			}
			
			else if (cbOperator.Text == STARTSWITH)
			{
				// The text tests place * after, before or around the value, so starts-with Ab
				// becomes TOUPPER("Ab*") inside MATCHES.
				return "MATCHES(TOUPPER(" + Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + "), TOUPPER(\"" + toCompare + "*\"))";
			}
			else if (cbOperator.Text == STARTSNOTWITH)
			{
				return "NOT(MATCHES(TOUPPER(" + Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + "), TOUPPER(\"" + toCompare + "*\")))";
			}
			else if (cbOperator.Text == ENDSWITH)
			{
				return "MATCHES(TOUPPER(" + Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + "), TOUPPER(\"*" + toCompare + "\"))";
			}
            else if (cbOperator.Text == ENDSNOTWITH)
			{
                return "NOT(MATCHES(TOUPPER(" + Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + "), TOUPPER(\"*" + toCompare + "\")))";
			}
			else if (cbOperator.Text == CONTAINS)
			{
				return "MATCHES(TOUPPER(" + Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + "), TOUPPER(\"*" + toCompare + "*\"))";
			}
            else if (cbOperator.Text == CONTAINSNOT)
			{
				return "NOT(MATCHES(TOUPPER(" + Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + "), TOUPPER(\"*" + toCompare + "*\")))";
			}

			else if (cbOperator.Text == ISEMPTY)
			{
				// Text columns treat the empty string as empty, while other types test with
				// ISNULL.
				if (_Columns[cbColumn.SelectedIndex].Type == LayerColumnType.Characteristic)
					return Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + " = \"\"";
				else
					return "ISNULL(" + Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + ")";
			}
			else if (cbOperator.Text == ISNOTEMPTY)
			{
				if (_Columns[cbColumn.SelectedIndex].Type == LayerColumnType.Characteristic)
					return Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + " <> \"\"";
				else
					return "NOT(ISNULL(" + Shared.Tools.ColumnIndexToCode(_Columns[cbColumn.SelectedIndex].Index) + "))";
			}

			// Reached when no label matches, for example when no operator is selected.
			return "";
		}

		private void fireSelectionChanged()
		{
			if (SelectionStringChanged != null)
				SelectionStringChanged(this, new EventArgs());
		}

		private void cbOperator_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				// The value box is disabled only for the two empty tests, whose expressions ignore
				// the value.
				if (ISEMPTY.Equals(cbOperator.SelectedItem) || ISNOTEMPTY.Equals(cbOperator.SelectedItem))
					cbValue.Enabled = false;
				else
					cbValue.Enabled = true;
				fireSelectionChanged();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
				return;
			}
		}

		private void cbValue_TextChanged(object sender, EventArgs e)
		{
			// Runs on every keystroke, so _NumericValue tracks the text. A failed parse, including
			// empty text, sets it to 0. No event is raised here; that waits for cbValue_Leave.
			double.TryParse(cbValue.Text, NumberStyles.Float, NumberFormatInfo.CurrentInfo, out _NumericValue);
		}

		public ConditionWrapper GetConditionWrapper()
		{
			ConditionWrapper cw = new ConditionWrapper();
			// Requires a selected column. The raw text is stored, not the parsed number.
			cw.ColumnKey = _Columns[cbColumn.SelectedIndex].Key;
			cw.ColumnName = _Columns[cbColumn.SelectedIndex].Name;
			cw.ColumnType = _Columns[cbColumn.SelectedIndex].Type;
			cw.OperatorIndex = cbOperator.SelectedIndex;
			// In a numeric column, a lone minus sign, even with spaces as in " - ", is stored as
			// "-1".
			if ((_Columns[cbColumn.SelectedIndex].Type == LayerColumnType.FloatingPoint || _Columns[cbColumn.SelectedIndex].Type == LayerColumnType.Integer) && cbValue.Text.Trim() == "-")
				cw.Condition = "-1";
			else
				cw.Condition = cbValue.Text;
			return cw;
		}
		
		/// <summary>
		/// Initialisiert das Control, wenn der ConditionWrapper aus dem Auswahlmanager kommt
		/// </summary>
		public bool Init(ConditionWrapper cw, bool adaptColumn)
		{
			bool columnFound = false;
			// With adaptColumn, columns are matched by name, otherwise by key, and the first match
			// wins. Moving SelectedIndex to a new position rebuilds the operator list and clears
			// the value, so operator and text are set only afterwards.
			for (int index = 0; index < _Columns.Length; index++)
			{
				if (adaptColumn)
				{
					if (cw.ColumnName == _Columns[index].Name)
					{
						cbColumn.SelectedIndex = index;
						columnFound = true;
						break;
					}
				}
				else
				{
					if (cw.ColumnKey == _Columns[index].Key)
					{
						cbColumn.SelectedIndex = index;
						columnFound = true;
						break;
					}
				}
			}
			if (columnFound)
			{
				// The stored position is checked against the rebuilt list. A wrapper from a
				// Characteristic column with position 10, applied by name to a FloatingPoint
				// column with 8 operators, fails here and returns false, yet the column stays
				// changed.
				if (cw.OperatorIndex >= 0 && cw.OperatorIndex < cbOperator.Items.Count)
				{
					cbOperator.SelectedIndex = cw.OperatorIndex;
					cbValue.Text = cw.Condition;
					return true;
				}
			}
			return false;
		}

		internal void Init(Shared.SelectionCondition sc)
		{
			// Order matters. The column goes first because GetOperatorIndex reads the selected
			// column's type, and the text goes last because the column change clears it. A null
			// compare value gives an empty box.
			cbColumn.SelectedIndex = sc.ColumnIndex;
			cbOperator.SelectedIndex = GetOperatorIndex(sc.Operator);
			cbValue.Text = sc.CompareValue == null ? "" : sc.CompareValue.ToString();
		}

		private int GetOperatorIndex(Shared.SelectionOperator selectionOperator)
		{
			// Translates the operator to its position in the list built for the selected column
			// type. Operators missing from that list, such as Contains on a FloatingPoint column,
			// fall back to 0, the equality test.
			if (_Columns[cbColumn.SelectedIndex].Type == LayerColumnType.Characteristic)
			{
				switch (selectionOperator)
				{
					case GeoMarketing.Shared.SelectionOperator.Equal:
						return 0;
					case GeoMarketing.Shared.SelectionOperator.NotEqual:
						return 1;
					case GeoMarketing.Shared.SelectionOperator.Greater:
						return 2;
					case GeoMarketing.Shared.SelectionOperator.Smaller:
						return 3;
					case GeoMarketing.Shared.SelectionOperator.GreaterEqual:
						return 4;
					case GeoMarketing.Shared.SelectionOperator.SmallerEqual:
						return 5;
					case GeoMarketing.Shared.SelectionOperator.StartsWith:
						return 6;
					case GeoMarketing.Shared.SelectionOperator.StartsNotWith:
						return 7;
					case GeoMarketing.Shared.SelectionOperator.EndsWith:
						return 8;
					case GeoMarketing.Shared.SelectionOperator.EndsNotWith:
						return 9;
					case GeoMarketing.Shared.SelectionOperator.Contains:
						return 10;
					case GeoMarketing.Shared.SelectionOperator.ContainsNot:
						return 11;
					case GeoMarketing.Shared.SelectionOperator.IsEmpty:
						return 12;
					case GeoMarketing.Shared.SelectionOperator.IsNotEmpty:
						return 13;
					default:
						return 0;
				}
			}
			else
			{
				switch (selectionOperator)
				{
					case GeoMarketing.Shared.SelectionOperator.Equal:
						return 0;
					case GeoMarketing.Shared.SelectionOperator.NotEqual:
						return 1;
					case GeoMarketing.Shared.SelectionOperator.Greater:
						return 2;
					case GeoMarketing.Shared.SelectionOperator.Smaller:
						return 3;
					case GeoMarketing.Shared.SelectionOperator.GreaterEqual:
						return 4;
					case GeoMarketing.Shared.SelectionOperator.SmallerEqual:
						return 5;
					case GeoMarketing.Shared.SelectionOperator.IsEmpty:
						return 6;
					case GeoMarketing.Shared.SelectionOperator.IsNotEmpty:
						return 7;
					default:
						return 0;
				}
			}
		}

		private void cbValue_Leave(object sender, EventArgs e)
		{
			try
			{
				// Only FloatingPoint and Integer text is checked. A lone minus sign is left as
				// typed and returns without raising the event. Unparseable text such as "abc" is
				// replaced with "0", the value TryParse leaves behind; valid text is kept as
				// typed.
				if (_Columns[cbColumn.SelectedIndex].Type == LayerColumnType.FloatingPoint || _Columns[cbColumn.SelectedIndex].Type == LayerColumnType.Integer)
				{
					if (cbValue.Text.Trim() == "-")
						return;
					if (!double.TryParse(cbValue.Text, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.CurrentInfo, out _NumericValue))
						// Benutzereingabe entsprechend der in der Region ist korrigieren - ggf. auch falsche entfernen
						cbValue.Text = _NumericValue.ToString(System.Globalization.NumberFormatInfo.CurrentInfo);
				}
				fireSelectionChanged();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
				return;
			}		
		}
	}

	/// <summary>
	/// Snapshot of one row, restored by ConditionControl.Init. OperatorIndex is a position in the
	/// per-type operator list, not a SelectionOperator value.
	/// </summary>
	[Serializable]
	public struct ConditionWrapper
	{
		public string ColumnKey;
		public string ColumnName;
		public LayerColumnType ColumnType;
		public int OperatorIndex;
		public string Condition;

		public override string ToString()
		{
			// Positions 6 and 7 mean starts-with tests for Characteristic columns but empty tests
			// for other types, matching the per-type lists. An unknown position leaves the
			// operator text empty.
			string desc = "";
			switch (OperatorIndex)
			{
				case 0:
					desc =  "=";
					break;

				case 1:
					desc =  "<>";
					break;

				case 2:
					desc =  ">";
					break;

				case 3:
					desc =  "<";
					break;

				case 4:
					desc =  ">=";
					break;

				case 5:
					desc =  "<=";
					break;

				case 6:
					if (ColumnType == LayerColumnType.Characteristic)
						desc =  ConditionControl.STARTSWITH;
					else
						desc =  ConditionControl.ISEMPTY;
					break;

				case 7:
					if (ColumnType == LayerColumnType.Characteristic)
						desc =  ConditionControl.STARTSNOTWITH;
					else
						desc =  ConditionControl.ISNOTEMPTY;
					break;

				case 8:
					desc =  ConditionControl.ENDSWITH;
					break;

				case 9:
					desc =  ConditionControl.ENDSNOTWITH;
					break;

				case 10:
					desc =  ConditionControl.CONTAINS;
					break;

				case 11:
					desc =  ConditionControl.CONTAINSNOT;
					break;

				case 12:
					desc =  ConditionControl.ISEMPTY;
					break;

				case 13:
					desc =  ConditionControl.ISNOTEMPTY;
					break;
			}
			// Keeps at most the first 15 characters and always appends "... ", even to short
			// names; a null ColumnName throws here.
			string name = ColumnName.Substring(0, Math.Min(ColumnName.Length, 15)) + "... ";
			// Empty tests omit the value: a Characteristic column "Street" with position 12 gives
			// "Street... " followed by the is-empty label.
			if (ColumnType == LayerColumnType.Characteristic)
			{
				switch (OperatorIndex)
				{
					case 12:
					case 13:
						return name + desc;
				}
			}
			else
			{
				switch (OperatorIndex)
				{
					case 6:
					case 7:
						return name + desc;
				}
			}
			return name + desc + " " + Condition;
		}

		public override bool Equals(object obj)
		{
			// ColumnKey is not compared, so two rows with the same name, type, operator position
			// and value text are equal even when their keys differ.
			if (obj is ConditionWrapper)
			{
				ConditionWrapper cw = (ConditionWrapper)obj;
				if (this.ColumnName == cw.ColumnName && this.ColumnType == cw.ColumnType && this.OperatorIndex == cw.OperatorIndex && this.Condition == cw.Condition)
					return true;
				else
					return false;
			}
			else
				return false;
		}
	}
}

namespace SymeLor.GeoMarketing.Gui
{
	class DoubleBufferedPanel : Panel
	{
		public DoubleBufferedPanel()
		{
			// Together with the two styles below, the panel is drawn off screen and shown at once,
			// which reduces flicker.
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		}
	}
}
