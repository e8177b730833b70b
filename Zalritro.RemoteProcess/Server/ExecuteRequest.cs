/*
 * Input to IRemoteProcess.Execute: a decoded fingerprint and raw parameter bytes.
 */
using Zalritro.RemoteProcess.Data;

namespace Zalritro.RemoteProcess.Server
{
    public class ExecuteRequest
    {
        public Fingerprint Fingerprint { get; set; }
        public byte[] Parameters { get; set; }
    }
}
