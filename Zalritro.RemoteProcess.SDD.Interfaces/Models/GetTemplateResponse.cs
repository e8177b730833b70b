namespace Zalritro.RemoteProcess.SDD.Interfaces.Models
{
    /// <summary>
    /// Result of a template fetch; Data holds the definition text, ErrorMessage the failure reason
    /// when IsSuccessful is false.
    /// </summary>
    public class GetTemplateResponse
    {
        /// <summary>
        /// Whether or not the request was successful
        /// </summary>
        public bool IsSuccessful { get; set; }

        /// <summary>
        /// The SDD definition
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// The error message
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
