using System;
using System.Linq;

namespace Zalritro.Messaging.RPC
{
    /// <summary>
    /// A json request object for RPC communications
    /// This object can be sent in HTTP POST request body using rest rpc
    /// </summary>
    [Serializable]
    public class RpcRequest : RpcRequestBase
    {
        /// <summary>
        /// Originating host where this request was created on 
        /// Since different services would run on different machines, it is easy to track 
        /// original source of the request.
        /// </summary>
        private readonly string _source;

        /// <summary>
        /// Source is fixed at construction from local DNS, so every new request does lookups and
        /// may throw if name resolution fails.
        /// </summary>
        public RpcRequest()
        {
            // The IPv4 entry is null when the host has no InterNetwork address, and then prints as
            // empty.
            var ip4 = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList.FirstOrDefault(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            // Index 0 throws when the lookup returns no addresses; the first entry is not filtered
            // by family.
            var ip6 = System.Net.Dns.GetHostAddresses(System.Environment.MachineName)[0];
            _source = string.Format("Host Name={0}, IP6={1}, IP4={2}", System.Environment.MachineName, ip6, ip4);
        }

        /// <summary>
        /// Rpc header
        /// </summary>
        public new RpcHeader Header { get { return (RpcHeader)base.Header; } set { base.Header = value; } }

        /// <summary>
        /// Rpc request
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// Source of RPC request 
        /// </summary>
        public string Source { get { return _source; } }

        public override string ToString()
        {
            // Header may be null here, since this constructor never creates one; it then formats
            // as empty.
            return string.Format("Header={{{0}}}, Body={1}, Length={2}, Source={{{3}}}", Header, Body, GetBodyLength(), _source);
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
