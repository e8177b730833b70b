namespace Zalritro.RemoteProcess.SDD.Interfaces.Models
{
    /// <summary>
    /// Carries the SDD definition text to be saved; it holds no application or version fields.
    /// </summary>
    public class PutRequest
    {
        /// <summary>
        /// The SDD definition
        /// </summary>
        public string Data { get; set; }
    }
}
