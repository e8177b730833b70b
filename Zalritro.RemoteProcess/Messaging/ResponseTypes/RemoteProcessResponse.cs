/*
 * Reply to a remote method call, holding its result bytes in R, which JsonProperty exposes to
 * Json.NET.
 */
using Newtonsoft.Json;
using Zalritro.RemoteProcess.Data;
using System;

namespace Zalritro.RemoteProcess.Messaging.ResponseTypes
{
    [System.Serializable]
    public class RemoteProcessResponse : RpcResponse
    {
        #region CONSTRUCTORS

        public RemoteProcessResponse() : base()
        {
        }

        public RemoteProcessResponse(Guid trackId) : base(trackId)
        {
        }

        /// <summary>
        /// Through this() and RpcResponse, a result response starts successful with code 0; the
        /// trackId form instead starts failed with no result.
        /// </summary>
        public RemoteProcessResponse(byte[] result)
            : this()
        {
            Result = result;
        }

        #endregion

        #region PROPERTIES

        public byte[] Result
        {
            get { return R; }
            set { R = value; }
        }

        [JsonProperty]
        private byte[] R { get; set; }

        #endregion
    }
}
