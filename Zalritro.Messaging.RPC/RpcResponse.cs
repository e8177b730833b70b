using System;

namespace Zalritro.Messaging.RPC
{
    /// <summary>
    /// A json response for RPC communication
    /// </summary>
    [Serializable]
    public class RpcResponse : RpcResponseBase
    {
        /// <summary>
        /// Rpc header
        /// </summary>
        public new RpcHeader Header { get { return (RpcHeader)base.Header; } set { base.Header = value; } }

        /// <summary>
        /// Rpc response
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// Rpc result
        /// </summary>
        public RpcResult Result { get; set; }

        /// <summary>
        /// Length is taken from a null-safe helper so a missing body prints 0 rather than throwing.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Header={{{0}}}, Result={{{1}}}, Body={2}, Length={3}", Header, Result, Body, GetBodyLength());
        }

        private int GetBodyLength()
        {
            if (Body != null)
                return Body.Length;
            else
                return 0;
        }
    }
}
