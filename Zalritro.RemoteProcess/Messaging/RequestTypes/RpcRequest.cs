/*
 * Abstract base for the request types here, holding a binary fingerprint and an action string.
 * Fingerprint and the private F read and write the same _f field; F and A carry JsonProperty so
 * Json.NET reaches them.
 */
using Newtonsoft.Json;
using Zalritro.RemoteProcess.Data;

namespace Zalritro.RemoteProcess.Messaging.RequestTypes
{
    [System.Serializable]
    public abstract class RpcRequest
    {
        #region FIELDS

        private BinaryFingerprint _f;

        #endregion

        #region PROPERTIES

        public BinaryFingerprint Fingerprint
        {
            get { return _f; }
            set { _f = value; }
        }

        public string Action
        {
            get { return A; }
            set { A = value; }
        }

        [JsonProperty]
        private BinaryFingerprint F
        {
            get { return _f; }
            set { _f = value; }
        }

        [JsonProperty]
        private string A { get; set; }

        #endregion
    }
}
