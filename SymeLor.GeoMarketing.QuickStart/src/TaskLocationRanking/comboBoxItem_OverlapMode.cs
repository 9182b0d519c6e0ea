/*
 * Wraps an IsochronOverlapMode so it can be listed in a combo box: the constructor stores the
 * mode, the OverlapMode property returns it for the selected entry, and ToString supplies the
 * localized text the list displays.
 */
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.QuickStart.TaskLocationRanking
{
	internal class ComboBoxItem_OverlapMode
	{
		#region Variablen
		#region private

		/// <summary>
		/// Set only in the constructor; no member changes it afterwards.
		/// </summary>
		private IsochronOverlapMode _overlapMode;

		#endregion

		#endregion

    	#region constructor/destructor
    	public ComboBoxItem_OverlapMode(IsochronOverlapMode overlapMode)
    	{
    		_overlapMode = overlapMode;
    	}
    	#endregion

    	#region public

    	public IsochronOverlapMode OverlapMode
    	{
    		get { return _overlapMode; }
    	}
    	#region Overrides
    	/// <summary>
    	/// for ComboBox Item-Overview 
    	/// (localized description of the overlap mode)
    	/// </summary>
    	/// <returns>Overlap-Mode as string</returns>
    	public override string ToString()
    	{
    		switch (this._overlapMode)
    		{
    			case IsochronOverlapMode.NearestCenter:
    				return QuickStartTools.GetLocalString("Task_LocationRanking_ZoneOverlapMode_Neighboring");

    			case IsochronOverlapMode.Overlapping:
    				return QuickStartTools.GetLocalString("Task_LocationRanking_ZoneOverlapMode_Overlap");

    			case IsochronOverlapMode.AsOverlap:
    				return QuickStartTools.GetLocalString("Task_LocationRanking_ZoneOverlapMode_Intersect");
    			
				// Any mode without a case here shows as an empty entry instead of throwing.
				default:
    				return string.Empty;
    		}
    	} 
		#endregion
		#endregion
	}
}
