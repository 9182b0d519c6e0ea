/*
 * Declares begin, end and cancel calls for keyed metadata access, each flagged as reading or
 * writing.
 */
namespace SymeLor.GeoMarketing.Backend
{
	public interface IMetadataOwner
	{
		void BeginMetadataAccess(string key, bool writing);
		void EndMetadataAccess(string key, bool writing);
		void CancelMetadataAccess(string key, bool writing);
	}
}
