namespace Zalritro.RemoteProcess.SDD.Interfaces.Models
{
    /// <summary>
    /// Identifies which stored SDD definition to fetch by application name and version.
    /// </summary>
    public class GetTemplateRequest
    {
        /// <summary>
        /// The application name
        /// </summary>
        public string Application { get; set; }

        /// <summary>
        /// The application version
        /// </summary>
        public string Version { get; set; }
    }
}
