using System;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// The change handlers one user has subscribed to an object; kept per user in the
	/// MultiUserManager under the key of the object, so each user gets his own list.
	/// </summary>
	internal class UserEventData
	{
		public ChangeEventHandler ChangedDelegate = null;
	}
}
