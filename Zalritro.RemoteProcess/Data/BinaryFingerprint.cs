using Newtonsoft.Json;

namespace Zalritro.RemoteProcess.Data
{
    /// <summary>
    /// Carries the undecoded fingerprint bytes that an ISerializer turns into a Fingerprint.
    /// </summary>
    public class BinaryFingerprint : FingerprintBase
    {
        #region PROPERTIES

        public byte[] Fingerprint
        {
            get { return F; }
            set { F = value; }
        }

        #endregion

        /// <summary>
        /// The bytes go on the wire as "F", base64 encoded.
        /// </summary>
        [JsonProperty]
        internal byte[] F { get; set; }

        #region OVERRIDES

        public override string ToString()
        {
            // The bytes as they go on the wire, base64 encoded; empty when none were set.
            return Fingerprint == null ? string.Empty : System.Convert.ToBase64String(Fingerprint);
        }

        #endregion
    }
}
