using System;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.DistrictApi
{
	/// <summary>
	/// Message boxes of the district plug-in, titled from its string table.
	/// </summary>
	internal class Messages
	{
		public static void ShowInformation(String msg)
		{
			MessageBox.Show(msg, DistrictManager.StringTable.Get("MsgTitle_Hint"), MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}
