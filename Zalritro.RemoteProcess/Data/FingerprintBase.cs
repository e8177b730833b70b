/*
 * Base for both fingerprint kinds, carrying an application name and version; the public properties
 * forward to internal V and A, which JsonProperty marks so Json.NET includes these non-public
 * members.
 */
using Newtonsoft.Json;

namespace Zalritro.RemoteProcess.Data
{
    public abstract class FingerprintBase
    {
        #region CONSTRUCTORS

        #endregion

        #region PROPERTIES

        public string Version
        {
            get { return V; }
            set { V = value; }
        }

        public string Application
        {
            get { return A; }
            set { A = value; }
        }

        [JsonProperty]
        internal string V
        {
            get;
            set;
        }

        [JsonProperty]
        internal string A
        {
            get;
            set;
        }


        #endregion
    }
}
