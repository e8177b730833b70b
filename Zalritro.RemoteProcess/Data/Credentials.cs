/*
 * Holds a username and password; the public properties forward to internal U and P, whose
 * JsonProperty marks let Json.NET include these non-public members.
 */
using Newtonsoft.Json;

namespace Zalritro.RemoteProcess.Data
{
    public class Credentials
    {
        #region PROPERTIES

        public string Username
        {
            get { return U; }
            set { U = value; }
        }

        public string Password
        {
            get { return P; }
            set { P = value; }
        }

        [JsonProperty]
        internal string U { get; set; }

        [JsonProperty]
        internal string P { get; set; }

        #endregion
    }
}
