using System.Windows.Forms;

namespace SymeLor.GeoMarketing.RegioControls
{
	/// <summary>
	/// Displays error and warning message boxes
	/// </summary>
	internal class Messages
	{
		public Messages()
		{

		}

        /// <summary>
		/// Displays an error message
		/// </summary>
		/// <param name="msg">Message to be displayed</param>
		public static void ShowError(string msg)
		{
            // The caption comes from the string table, so it follows the UI culture.
            MessageBox.Show(msg,
            Strings.Get("MsgTitle_Error"),
            MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Displays a hint
		/// </summary>
        /// <param name="msg">Message to be displayed</param>
		public static void ShowHint(string msg)
		{
            // Shown with a warning icon and an OK button only; the call blocks until the user
            // closes the box.
            MessageBox.Show(msg,
            Strings.Get("MsgTitle_Warning"),
            MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
	}
}
