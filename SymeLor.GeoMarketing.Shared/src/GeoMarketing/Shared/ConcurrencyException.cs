namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Thrown when another user or thread holds the lock a transaction needs. The message is a
    /// string table key.
    /// </summary>
    public class ConcurrencyException : System.Exception
    {
        public ConcurrencyException(string message)
            : base(message)
        {
        }
    }
}
