/*
 * Output of ISerializer.DeserializeFingerprint: a status, the decoded Fingerprint and an audit
 * map.
 */
using Zalritro.RemoteProcess.Data;
using System.Collections.Generic;

namespace Zalritro.RemoteProcess.Server
{
    public class DeserializeFingerprintResponse
    {
        public enum StatusEnum
        {
            /// <summary>
            /// Numbered from 1, so an unset Status is 0, neither value.
            /// </summary>
            Success = 1,
            Fail = 2
        }

        public StatusEnum Status { get; set; }
        public Fingerprint Result { get; set; }
        public Dictionary<string, object> AuditMessage { get; set; }
    }
}
