/*
 * Input to ISerializer.SerializeToken: a fingerprint and the token text to encode.
 */
using Zalritro.RemoteProcess.Data;

namespace Zalritro.RemoteProcess.Server
{
    public class SerializeTokenRequest
    {
        public Fingerprint Fingerprint { get; set; }

        public string Token { get; set; }
    }
}
