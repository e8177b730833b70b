/*
 * Activation reply adding nothing to RpcResponse; built without arguments it starts successful,
 * with a trackId unsuccessful.
 */
using Newtonsoft.Json;
using System;

namespace Zalritro.RemoteProcess.Messaging.ResponseTypes
{
    [System.Serializable]
    public class ActivationResponse : RpcResponse
    {
        #region CONSTRUCTORS

        public ActivationResponse() : base()
        {
        }

        public ActivationResponse(Guid trackId) : base(trackId)
        {
        }

        #endregion
    }
}
