/*
 * Authentication request with no members of its own; it sends only RpcRequest's fingerprint and
 * action.
 */
using Newtonsoft.Json;
using Zalritro.RemoteProcess.Data;

namespace Zalritro.RemoteProcess.Messaging.RequestTypes
{
    [System.Serializable]
    public class AuthenticationRequest : RpcRequest
    {
        #region FIELDS

        #endregion

        #region PROPERTIES

        #endregion
    }
}
