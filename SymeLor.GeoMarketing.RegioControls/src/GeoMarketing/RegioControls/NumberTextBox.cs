/*
 * Text box that filters keystrokes so that only numeric input gets through. KeyDown decides
 * whether the pending key is acceptable and stores that in a flag, and the KeyPress that follows
 * suppresses the character when the flag is false. Separators are converted to the current
 * culture's decimal separator, and a sign is only accepted at the very start of the text.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.RegioControls
{
    /// <summary>
    /// Internal class
    /// </summary>
	public class NumberTextBox : TextBox
	{
		/// <summary>
		/// Set by each KeyDown and read by the KeyPress it raises. Keys with no matching rule leave
		/// it false, so their characters are dropped.
		/// </summary>
		bool _numberKeyValid;
		bool _isDecimalSignAllowed = true;

		public NumberTextBox()
		{
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(Handle_KeyDown);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(Handle_KeyPress);
		}

		public bool IsDecimalSignAllowed
		{
			get{return _isDecimalSignAllowed;}
			set{_isDecimalSignAllowed = value;}
		}

		private void Handle_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Suppression does not stop the separator swap below. The swap only matters for
			// accepted keys, because a handled key inserts nothing.
			if (!_numberKeyValid)
				e.Handled = true;

			// Dezimaltrennzeichen an das Trennzeichen der aktuellen Kultur anpassen
			if (e.KeyChar=='.' && CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
			{
				// With a comma culture a typed '.' is inserted as ','. The text therefore only
				// ever holds the culture separator, which isDecimalSeparatorInText relies on.
				e.KeyChar=',';
				return;
			}

			if (e.KeyChar==',' && CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ".")
			{
				e.KeyChar='.';
				return;
			}
		}

		private void Handle_KeyDown(object sender, KeyEventArgs e)
		{
			_numberKeyValid = false;

			// Only when Shift is the sole modifier does the method return with the flag still
			// false, so shifted characters are rejected.
			if (Control.ModifierKeys == Keys.Shift)
				return;

			// Ziffern und Ziffern vom Keypad
			if (e.KeyCode>=Keys.D0 && e.KeyCode<=Keys.D9)
			{
				if (numberPositionValid())
					_numberKeyValid = true;

				return;
			}

			if (e.KeyCode>=Keys.NumPad0 && e.KeyCode<=Keys.NumPad9)
			{
				if (numberPositionValid())
					_numberKeyValid = true;

				return;
			}

			// Backspace, Delete sind immer valid
			if (e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete)
			{
				_numberKeyValid=true;
				return;
			}

			// Dezimaltrennzeichen
			if (e.KeyCode == Keys.Oemcomma || e.KeyCode == Keys.OemPeriod || e.KeyCode == Keys.Decimal)
			{
				// At most one separator is allowed. In a comma culture with Text "12,5", pressing
				// '.' finds "," already present and the key is suppressed.
				if (_isDecimalSignAllowed && !isDecimalSeparatorInText())
					_numberKeyValid = true;

				return;
			}

			if (e.KeyCode == Keys.OemMinus || e.KeyCode == Keys.Oemplus || e.KeyCode == Keys.Subtract || e.KeyCode == Keys.Add)
			{
				if (canInsertSign())
					_numberKeyValid = true;

				return;
			}
		}

		private bool isDecimalSeparatorInText()
		{
			return this.Text.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
		}

		private bool canInsertSign()
		{
			// A sign is accepted only with the caret at position 0, no selection and no '+' or '-'
			// anywhere in the text. Example: Text "5" with the caret at 0 accepts '-' and becomes
			// "-5".
			if (this.SelectionStart == 0 && this.SelectionLength == 0)
			{
				if (this.Text.Contains("+") || this.Text.Contains("-"))
                    return false;

				return true;
			}

			return false;
		}

		private bool numberPositionValid()
		{
			// Wenn + bzw. - an erster Position im Text und Selektion am Anfang, dann keine Zahl an dieser Position erlaubt
			if (this.Text.Contains("+") || this.Text.Contains("-"))
			{
				// After "-5", a digit typed with the caret at 0 is rejected so that nothing can
				// precede the sign. Any sign anywhere in the text triggers this check.
				if (this.SelectionStart == 0 && this.SelectionLength == 0)
					return false;
			}

			return true;
		}
	}
}
