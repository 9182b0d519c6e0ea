using System;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Marks a member whose string literals are not user texts and are not to be translated.
	/// </summary>
	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, Inherited = false)]
	internal sealed class NonLocalizableAttribute : Attribute
	{
	}
}
