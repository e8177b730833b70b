/*
 * Request to run a named, versioned remote method with a byte argument. Each public property
 * forwards to a private auto-property (Mn, Mv, Ma) carrying JsonProperty, which lets Json.NET
 * reach these private members.
 */
using Newtonsoft.Json;

namespace Zalritro.RemoteProcess.Messaging.RequestTypes
{
    [System.Serializable]
    public class RemoteProcessRequest : RpcRequest
    {
        #region PROPERTIES

        public string MethodName
        {
            get { return Mn; }
            set { Mn = value; }
        }

        public string MethodVersion
        {
            get { return Mv; }
            set { Mv = value; }
        }

        public byte[] MethodArgument
        {
            get { return Ma; }
            set { Ma = value; }
        }

        [JsonProperty]
        private string Mn { get; set; }

        [JsonProperty]
        private string Mv { get; set; }

        [JsonProperty]
        private byte[] Ma { get; set; }

        #endregion
    }
}
