/*
 * Parse error exception that carries, along with its message, the position supplied by the
 * thrower.
 */
using System;

namespace SymeLor.GeoMarketing.Shared
{
	public class ParseException: ApplicationException
	{
		private int _position;

		public ParseException(string message, int position): base(message)
		{
			_position = position;
		}

		public int Position
		{
			get {return _position;}
		}
	}
}
