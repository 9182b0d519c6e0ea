/*
 * Extends a string-to-string dictionary with snapshots that can be restored, and with reading,
 * writing and sizing its state in binary form.
 */
using System.Collections.Generic;
using System.IO;

namespace SymeLor.GeoMarketing.Interfaces
{
	public interface IMetadataDictionary : IDictionary<string, string>
	{
		bool Empty { get; }

		KeyValuePair<string, string>[] GetSnapshot();
		void RestoreState(KeyValuePair<string, string>[] snapshot);

		void ReadState( BinaryReader src );
		void WriteState( BinaryWriter dst );
		int GetStateSize();
	}
}
