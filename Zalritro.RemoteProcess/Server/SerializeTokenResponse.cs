/*
 * Output of ISerializer.SerializeToken: status, encoded bytes and an audit map; an unset Status is
 * 0, matching neither enum value.
 */
using System.Collections.Generic;

namespace Zalritro.RemoteProcess.Server
{
    public class SerializeTokenResponse
    {
        public enum StatusEnum
        {
            Success = 1,
            Fail = 2
        }

        public StatusEnum Status { get; set; }

        public byte[] Result { get; set; }

        public Dictionary<string, object> AuditMessage { get; set; }
    }
}
