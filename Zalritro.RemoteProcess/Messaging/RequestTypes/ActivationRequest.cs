/*
 * Activation request adding credentials and a serial to the fingerprint and action in RpcRequest.
 * Credentials and the private C share the _c field, so either name reads and writes the same
 * object.
 */
using Newtonsoft.Json;
using Zalritro.RemoteProcess.Data;

namespace Zalritro.RemoteProcess.Messaging.RequestTypes
{
    [System.Serializable]
    public class ActivationRequest : RpcRequest
    {
        #region FIELDS

        private Credentials _c;

        #endregion

        #region PROPERTIES

        public Credentials Credentials
        {
            get { return _c; }
            set { _c = value; }
        }

        public string Serial
        {
            get { return S; }
            set { S = value; }
        }

        [JsonProperty]
        private Credentials C
        {
            get { return _c; }
            set { _c = value; }
        }

        [JsonProperty]
        private string S { get; set; }

        #endregion
    }
}
