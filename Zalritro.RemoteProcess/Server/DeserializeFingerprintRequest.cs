/*
 * Input to ISerializer.DeserializeFingerprint: the raw binary fingerprint to decode.
 */
using Zalritro.RemoteProcess.Data;

namespace Zalritro.RemoteProcess.Server
{
    public class DeserializeFingerprintRequest
    {
        public BinaryFingerprint BinaryFingerprint { get; set; }
    }
}
