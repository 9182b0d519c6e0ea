using System;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// An access to the project file outside the block it is meant for (the access check of the
	/// project refused it); the details are in the log file written before.
	/// </summary>
	public class ProjectOutOfBoundsException : InvalidOperationException
	{
		private readonly bool _forWriting;
		private readonly string _logPath;

		public ProjectOutOfBoundsException(string message, bool forWriting, string logPath)
			: base(message)
		{
			_forWriting = forWriting;
			_logPath = logPath;
		}

		/// <summary>
		/// Was the refused access a write?
		/// </summary>
		public bool ForWriting
		{
			get { return _forWriting; }
		}

		/// <summary>
		/// The log file with the access and the project structure (null if it could not be written).
		/// </summary>
		public string LogPath
		{
			get { return _logPath; }
		}
	}

	/// <summary>
	/// A lock was requested outside of a transaction.
	/// </summary>
	public class MissingTransactionException : InvalidOperationException
	{
		public MissingTransactionException()
			: base("Err_MissingTransaction")
		{
		}
	}
}
