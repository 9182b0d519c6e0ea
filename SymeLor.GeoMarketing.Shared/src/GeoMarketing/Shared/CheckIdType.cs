/*
 * Whether an ID check applies and, if so, whether the ID must exist or must not.
 */
namespace SymeLor.GeoMarketing.Shared
{
	public enum CheckIdType
	{
		None,
		MustExist,
		MustNotExist
	}
}
