namespace Zalritro.RemoteProcess.SDD.Interfaces.Models
{
    /// <summary>
    /// Result of a save; reports success without returning any stored data.
    /// </summary>
    public class PutResponse
    {
        /// <summary>
        /// Whether or not the request succeeded
        /// </summary>
        public bool IsSuccessful { get; set; }

        /// <summary>
        /// The error message
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
