/*
 * Pairs an IP address range with a map position and orders ranges by their end address only.
 * StartIP plays no part in the order. Compare wraps CompareTo in the two-argument form that a
 * Comparison<IPRange> delegate expects.
 */
using System;
using System.Drawing;

using System.Net;
using System.Net.Sockets;

namespace SymeLor.GeoMarketing.Interfaces
{
	public struct IPRange : IComparable<IPRange>
	{
		public Point Position;
		public System.Net.IPAddress StartIP;
		public System.Net.IPAddress EndIP;

		public IPRange( System.Net.IPAddress startIP, System.Net.IPAddress endIP, Point coords ) {
			this.StartIP=startIP;
			this.EndIP=endIP;
			this.Position=coords;
		}

		public int CompareTo( IPRange other ) {
			if( EndIP.AddressFamily != other.EndIP.AddressFamily )
				throw new ArgumentException( "Incompatible IP address formats" );
			if( EndIP.AddressFamily != AddressFamily.InterNetwork && EndIP.AddressFamily != AddressFamily.InterNetworkV6 )
				throw new ArgumentException( "Address format not supported" );

			byte[] thisBytes=EndIP.GetAddressBytes();
			byte[] otherBytes=other.EndIP.GetAddressBytes();
			for( int i=0;i < thisBytes.Length;i++ ) {
				if( thisBytes[i] != otherBytes[i] )
					return thisBytes[i].CompareTo( otherBytes[i] );
			}
			return 0;
		}

		public static int Compare( IPRange a, IPRange b ) {
			return a.CompareTo( b );
		}
	}
}
