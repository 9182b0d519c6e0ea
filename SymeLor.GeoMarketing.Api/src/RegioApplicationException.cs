using System;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Exception thrown by the API. The reason tells what went wrong; the message is the string
    /// table entry "Except_" + reason, formatted with the arguments given.
    /// </summary>
    public class RegioApplicationException : Exception
    {
        ExceptionReason _Reason;

        /// <summary>
        /// Creates an exception whose message is the string table text of the reason.
        /// </summary>
        public RegioApplicationException(ExceptionReason reason)
            : this(reason, new object[0])
        {
        }

        /// <summary>
        /// Creates an exception whose message is the string table text of the reason, formatted
        /// with the given arguments.
        /// </summary>
        public RegioApplicationException(ExceptionReason reason, params object[] args)
            : base(GetMessage(reason, args))
        {
            _Reason = reason;
        }

        /// <summary>
        /// Creates an exception with the given message that wraps another exception.
        /// </summary>
        public RegioApplicationException(ExceptionReason reason, string message, Exception inner)
            : base(message, inner)
        {
            _Reason = reason;
        }

        /// <summary>
        /// Gets the reason of the failure.
        /// </summary>
        public ExceptionReason Reason
        {
            get { return _Reason; }
        }

        static string GetMessage(ExceptionReason reason, object[] args)
        {
            string key = "Except_" + reason.ToString();
            if (!RegioApplication.StringTable.Contains(key))
            {
                // Reasons without a text of their own report their name and the arguments.
                if (args == null || args.Length == 0)
                    return reason.ToString();
                return reason.ToString() + ": " + string.Join(", ", Array.ConvertAll(args, a => Convert.ToString(a)));
            }
            return RegioApplication.StringTable.Get(key, args);
        }
    }
}
