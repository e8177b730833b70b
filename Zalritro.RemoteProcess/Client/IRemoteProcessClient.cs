/*
 * Client contract for invoking a named, versioned remote method with raw byte parameters under a
 * binary fingerprint, synchronously or as a Task yielding a RemoteProcessResponse.
 */
using Zalritro.RemoteProcess.Data;
using Zalritro.RemoteProcess.Messaging;
using Zalritro.RemoteProcess.Messaging.ResponseTypes;
using System.Threading.Tasks;

namespace Zalritro.RemoteProcess.Client
{
    public interface IRemoteProcessClient
    {
        RemoteProcessResponse Execute(BinaryFingerprint fingerprint, string methodName, string version, byte[] @params);
        Task<RemoteProcessResponse> ExecuteAsync(BinaryFingerprint fingerprint, string methodName, string version, byte[] @params);
    }
}
