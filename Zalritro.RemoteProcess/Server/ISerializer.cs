/*
 * Disposable service, tagged with an application and version, that decodes binary fingerprints and
 * encodes tokens into bytes.
 */
using System;

namespace Zalritro.RemoteProcess.Server
{
    public interface ISerializer : IDisposable
    {
        string Version { get; }
        string Application { get; }

        DeserializeFingerprintResponse DeserializeFingerprint(DeserializeFingerprintRequest request); 

        SerializeTokenResponse SerializeToken(SerializeTokenRequest request);
    }
}
