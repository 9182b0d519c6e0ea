/*
 * Restricts a Windows Forms text box to integer or decimal input and keeps the last accepted
 * number. KeyDown decides for each key whether the typed character may pass and stores that
 * verdict in a flag. KeyPress then reads the flag to suppress or allow the character, and turns
 * '.' or ',' into the current culture's decimal separator. On Return or loss of focus the text is
 * parsed and range-checked. An accepted value replaces the stored one and raises ValueChanged if
 * it differs; otherwise an optional message is shown and the text is restored from the stored
 * value.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;

namespace SymeLor.GeoMarketing.Gui
{
	public class NumericTextBox : TextBox
	{

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Selects which of the two value and limit pairs is used for parsing, range checks and the
		/// value setters.
		/// </summary>
		public enum NumericType { Integer, Double };
		private enum NumberValidationResult { Ok, OutOfRange, Invalid };
		private NumericType _numericType;
		/// <summary>
		/// When false, MinDouble/MaxDouble and MinInt/MaxInt play no part in validation.
		/// </summary>
		private bool _checkMinMax;

		private double _minDouble = Double.MinValue;
		private double _maxDouble = Double.MaxValue;

		private int _minInt = Int32.MinValue;
		private int _maxInt = Int32.MaxValue;

		/// <summary>
		/// Last accepted values: validation updates only the one matching Type, and on failure the
		/// text is rebuilt from it.
		/// </summary>
		private double _dblValue;
		private int _intValue;

		/// <summary>
		/// Set by Handle_KeyDown for each key and read by Handle_KeyPress, which fires after it for
		/// the same keystroke; false means the character is swallowed.
		/// </summary>
		private bool _numberKeyValid;
		private String _messageInvalidInput = "Invalid Input";
		private String _messageOutOfLimit = "Out of limit";
		private bool _showInvalidInputMessage = true;
		private bool _emptyTextAllowed = false;
		/// <summary>
		/// When null, formatValue trims trailing zeros itself instead of using a format string.
		/// </summary>
		private String _formatStringForDoubles = null;

		public NumericTextBox()
		{
			InitializeComponent();
			this.TextAlign = HorizontalAlignment.Right;

			// Keys are filtered as they are typed, but the text is only parsed and stored on
			// Return or when focus leaves the box.
			this.KeyDown += new KeyEventHandler(Handle_KeyDown);
			this.KeyPress += new KeyPressEventHandler(Handle_KeyPress);
			this.LostFocus += new EventHandler(handle_LostFocus);
		}

		public NumericType Type
		{
			set { _numericType = value; }
			get { return _numericType; }
		}
		public bool CheckMinMax
		{
			set { _checkMinMax = value; }
			get { return _checkMinMax; }
		}

		public double MinDouble
		{
			set { _minDouble = value; }
			get { return _minDouble; }
		}

		public double MaxDouble
		{
			set { _maxDouble = value; }
			get { return _maxDouble; }
		}

		public int MinInt
		{
			set { _minInt = value; }
			get { return _minInt; }
		}

		public int MaxInt
		{
			set { _maxInt = value; }
			get { return _maxInt; }
		}

		public double DoubleValue
		{
			set
			{
				// In Integer mode this setter changes neither the field nor the text, and it never
				// checks limits or raises ValueChanged; IntValue behaves the same way in Double
				// mode.
				if (Type == NumericType.Double)
				{
					_dblValue = value;
					this.Text = formatValue(value);
				}
			}
			get { return _dblValue; }
		}

		public int IntValue
		{
			set
			{
				if (Type == NumericType.Integer)
				{
					_intValue = value;
					this.Text = value.ToString();
				}
			}
			get { return _intValue; }
		}

		public bool ShowInvalidInputMessage
		{
			set { _showInvalidInputMessage = value; }
			get { return _showInvalidInputMessage; }
		}
		public String MessageInvalidInput
		{
			set { _messageInvalidInput = value; }
			get { return _messageInvalidInput; }
		}
		public String MessageOutOfLimit
		{
			set { _messageOutOfLimit = value; }
			get { return _messageOutOfLimit; }
		}
		public bool EmptyTextAllowed
		{
			set { _emptyTextAllowed = value; }
			get { return _emptyTextAllowed; }
		}

		public String FormatStringForDoubles {
			get { return _formatStringForDoubles; }
			set { _formatStringForDoubles = value; }
		}

		/// <summary>
		/// Without a format string, writes the value with 99 fixed decimals and cuts after the last
		/// non-zero digit behind the separator, e.g. 2.5 gives "2.5000…" and then "2.5", while 3.0
		/// has no such digit and gives "3".
		/// </summary>
		private String formatValue(double dbl)
		{
			if (_formatStringForDoubles != null)
				return dbl.ToString(_formatStringForDoubles);

			if (dbl == 0) return "0";
			String text = dbl.ToString("f99");
			var decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
			if (text.Contains(decimalSeparator))
			{
				int iSep = text.IndexOf(decimalSeparator);
				// Only digits 1 to 9 count, so trailing zeros are dropped; a hit at or before the
				// separator means the fraction is all zeros.
				int lastNumberIndex = text.LastIndexOfAny(new char[]{'1', '2', '3', '4', '5',
																	 '6', '7', '8', '9'});
				if (lastNumberIndex > iSep)
					return text.Substring(0, lastNumberIndex + 1);
				return text.Substring(0,iSep);
				
				
			}
			return text;
		}
		
		/// <summary>
		/// Returns Invalid when culture-dependent parsing fails, OutOfRange when CheckMinMax is on
		/// and the number lies outside the active limits (the bounds themselves pass), and Ok
		/// otherwise; value stays NaN unless the result is Ok.
		/// </summary>
		private NumberValidationResult isValidNumber(String text, out double value)
		{
			value = Double.NaN;
			if (Type == NumericType.Double)
			{
				double dbl = 0;
				if (!Double.TryParse(this.Text, out dbl))
					return NumberValidationResult.Invalid;
				if (_checkMinMax)
				{
					if (dbl < _minDouble || dbl > _maxDouble)
						return NumberValidationResult.OutOfRange;
				}
				value = dbl;
				return NumberValidationResult.Ok;
			}
			else
			{
				int intVal = 0;
				if (!Int32.TryParse(this.Text, out intVal))
					return NumberValidationResult.Invalid;
				if (_checkMinMax)
				{
					if (intVal < _minInt || intVal > _maxInt)
						return NumberValidationResult.OutOfRange;
				}
				value = intVal;
				return NumberValidationResult.Ok;
			}
		}

		private void validateValueString()
		{
			// Empty text in this mode keeps the stored value as it was and raises no event.
			if (_emptyTextAllowed && String.IsNullOrEmpty(this.Text))
				return;
			double number = Double.NaN;
			NumberValidationResult result = isValidNumber(this.Text, out number);
			if (result == NumberValidationResult.Invalid)
			{
				if (_showInvalidInputMessage)
					MessageBox.Show(_messageInvalidInput);
			}
			else  if (result == NumberValidationResult.OutOfRange)
			{
				if (_showInvalidInputMessage)
					MessageBox.Show(_messageOutOfLimit);
			}

			// An accepted number becomes the stored value; a rejected one leaves it alone and puts
			// its formatted text back, discarding what was typed.
			if (Type == NumericType.Double)
			{
				if (result == NumberValidationResult.Ok)
				{
					bool changed = (_dblValue != number);
					_dblValue = number;
					// Fires with null event args, and only on a real change, e.g. re-entering 5
					// over a stored 5 stays silent.
					if(changed && ValueChanged != null)
						ValueChanged(this, null);
				}
				else
				{
					this.Text = formatValue(_dblValue);
				}
			}
			else
			{
				if (result == NumberValidationResult.Ok)
				{
					// The cast is exact because in Integer mode the number comes from an Int32
					// parse.
					bool changed = (_intValue != (int)number);
					_intValue = (int)number;
					if(changed && ValueChanged != null)
						ValueChanged(this, null);
				}
				else
				{
					this.Text = formatValue(_intValue);
				}	
			}
		}


		private void Handle_KeyPress(object sender, KeyPressEventArgs e)
		{
			// KeyDown ran first for this keystroke and left the flag false unless the key was
			// allowed.
			if (!_numberKeyValid)
				e.Handled = true;
			// Either separator key yields the culture's separator, so the text stays parseable by
			// Double.TryParse.
			if (e.KeyChar == '.' && CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
			{
				e.KeyChar = ',';
				return;
			}
			if (e.KeyChar == ',' && CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ".")
			{
				e.KeyChar = '.';
				return;
			}
		}

		private void handle_LostFocus(object sender, EventArgs e)
		{
			validateValueString();
		}

		private void Handle_KeyDown(object sender, KeyEventArgs e)
		{
			// Every key starts as rejected; the checks below only ever switch the flag on.
			_numberKeyValid = false;
			// Return validates, then falls through with the flag still false, so it inserts no
			// character.
			if (e.KeyCode == Keys.Return)
			{
				validateValueString();
			}

			// With Shift held nothing is accepted, which also blocks shifted digits and symbols.
			if (ModifierKeys == Keys.Shift) return;
			//number keys
			if (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9)
			{
				if (NumberPositionValid())
				{
					_numberKeyValid = true;
					return;
				}
			}
			//numbers on keypad
			if (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9)
			{
				if (NumberPositionValid())
				{
					_numberKeyValid = true;
					return;
				}
			}
			//backspace, delete
			if (e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete)
			{
				_numberKeyValid = true;

			}
			//dot
			if (e.KeyCode == Keys.Oemcomma || e.KeyCode == Keys.OemPeriod | e.KeyCode == Keys.Decimal)
			{
				// A separator is allowed only in Double mode and only once.
				if (Type == NumericType.Double && !IsDecimalSeparatorInText())
				{
					_numberKeyValid = true;
				}
			}
			//sign
			if (e.KeyCode == Keys.OemMinus || e.KeyCode == Keys.Oemplus || e.KeyCode == Keys.Subtract || e.KeyCode == Keys.Add)
			{
				if (CanInsertSign())
				{
					_numberKeyValid = true;
				}
			}
		}

		private bool IsDecimalSeparatorInText()
		{
			return this.Text.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
		}

		private bool CanInsertSign()
		{
			// A sign fits only at the very start with no selection, and only if the text has none
			// yet, e.g. caret at 0 in "12" allows "-", in "-12" it does not.
			if (SelectionStart == 0 && SelectionLength == 0)
			{
				if (this.Text.Contains("+") || this.Text.Contains("-"))
					return false;
				return true;
			}
			return false;
		}

		private bool NumberPositionValid()
		{
			//if number sign exists number insertion only after it
			if (this.Text.Contains("+") || this.Text.Contains("-"))
			{
				// With a sign present, a caret at position 0 would put a digit in front of it, so
				// that is refused.
				if (SelectionStart == 0 && SelectionLength == 0)
				{
					return false;
				}
			}
			return true;

		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		/// <summary>
		/// Raised only from validateValueString; setting DoubleValue or IntValue in code does not
		/// raise it.
		/// </summary>
		public event System.EventHandler ValueChanged;
	}
}
