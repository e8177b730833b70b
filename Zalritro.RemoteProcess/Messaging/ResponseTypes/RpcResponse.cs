/*
 * Base reply with a tracking id, a numeric code and a success flag, set by a chain of
 * constructors.
 */
using Newtonsoft.Json;
using System;

namespace Zalritro.RemoteProcess.Messaging.ResponseTypes
{
    [System.Serializable]
    public class RpcResponse
    {
        #region CONSTRUCTORS

        public RpcResponse()
        {
            IsSuccessful = true;
            Code = 0;
        }

        /// <summary>
        /// Runs the parameterless constructor first, then sets IsSuccessful to false; e.g.
        /// RpcResponse(id, 5) ends with TrackId=id, Code=5, IsSuccessful=false.
        /// </summary>
        public RpcResponse(Guid trackId) : this()
        {
            TrackId = trackId;
            IsSuccessful = false;
        }

        public RpcResponse(Guid trackId, int code) : this(trackId)
        {
            Code = code;
        }

        #endregion

        #region PROPERTIES

        public Guid TrackId { get; set; }

        public int Code { get; set; }

        public bool IsSuccessful { get; set; }

        #endregion
    }
}
