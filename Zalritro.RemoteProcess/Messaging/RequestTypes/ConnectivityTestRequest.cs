/*
 * Connectivity-test request adding a numeric machine id and a text customer id to RpcRequest's
 * fingerprint and action, both marked for Json.NET.
 */
using Newtonsoft.Json;
using Zalritro.RemoteProcess.Data;

namespace Zalritro.RemoteProcess.Messaging.RequestTypes
{
    /// <summary>
    /// Used to preform connectivity Test.
    /// </summary>
    [System.Serializable]
    public class ConnectivityTestRequest : RpcRequest
    {
        #region FIELDS

        #endregion

        #region PROPERTIES

        [JsonProperty]
        public int MachineID { get; set; }

        [JsonProperty]
        public string CustomerID { get; set; }

        #endregion
    }
}
