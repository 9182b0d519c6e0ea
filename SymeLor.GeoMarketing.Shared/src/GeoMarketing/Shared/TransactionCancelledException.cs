namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Thrown when the user cancels a running operation (its Progress was cancelled); the
    /// transaction it ran in is rolled back.
    /// </summary>
    public class TransactionCancelledException : System.Exception
    {
        public TransactionCancelledException()
            : base("Err_TransactionCancelled")
        {
        }
    }
}
