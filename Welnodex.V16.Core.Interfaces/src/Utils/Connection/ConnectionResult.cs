namespace Welnodex.V16.Core.Interfaces.Utils.Connection
{
    /// <summary>
    /// The outcome of a connection call: whether it succeeded, a message for the user and the
    /// object it returned, if any.
    /// </summary>
    public class ConnectionResult
    {
        public ConnectionResult()
        {
        }

        public ConnectionResult(bool successful)
        {
            Successful = successful;
        }

        public bool Successful { get; set; }

        public string Message { get; set; }

        public object Result { get; set; }
    }
}
