namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Thrown when a transaction cannot be completed and has been rolled back.
    /// </summary>
    public class TransactionFailedException : System.Exception
    {
        public TransactionFailedException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
